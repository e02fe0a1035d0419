-- Administration jobs (A1-A17): keys SQL Server's tables give by default (newid()) that the code leaves out of its INSERTs.
ALTER TABLE ams_containers MODIFY `ContainerGUID` CHAR(36) NOT NULL DEFAULT (UUID());
ALTER TABLE ams_containertypes MODIFY `ContainerTypeGUID` CHAR(36) NOT NULL DEFAULT (UUID());
-- The message panel (UserNotifications) reads MessageID as a uniqueidentifier.
ALTER TABLE ams_messages MODIFY `MessageID` CHAR(36) NOT NULL DEFAULT (UUID());
