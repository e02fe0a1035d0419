-- Administration jobs (A1-A17): keys SQL Server's tables give by default (newid()) that the code leaves out of its INSERTs.
ALTER TABLE ams_containers MODIFY `ContainerGUID` CHAR(36) NOT NULL DEFAULT (UUID());
ALTER TABLE ams_containertypes MODIFY `ContainerTypeGUID` CHAR(36) NOT NULL DEFAULT (UUID());
-- The message panel (UserNotifications) reads MessageID as a uniqueidentifier.
ALTER TABLE ams_messages MODIFY `MessageID` CHAR(36) NOT NULL DEFAULT (UUID());
-- Directory attribute mapping (DirectoryServiceAttribute): AttributeID is an int identity.
ALTER TABLE ams_ldap_attributes MODIFY `AttributeID` INT NOT NULL AUTO_INCREMENT, ADD PRIMARY KEY IF NOT EXISTS (`AttributeID`);
ALTER TABLE ams_ldapattributes_dataitem MODIFY `AttributeID` INT;
-- External data sources (ExternalDataSource service): inserted positionally as (ID, SourceName, ServerName, Username, Password,
-- DBName, DBType); the ID (a uniqueidentifier) is what AMS_ExternalSources_DataItem.SourceID points at.
ALTER TABLE ams_externalsources DROP COLUMN IF EXISTS `SourceID`, DROP COLUMN IF EXISTS `Text`;
ALTER TABLE ams_externalsources MODIFY `ID` CHAR(36) NOT NULL FIRST, ADD PRIMARY KEY IF NOT EXISTS (`ID`);
-- Roles: IsSystem is an int flag (Role reads it with Convert.ToInt32 of its text).
ALTER TABLE ams_roles MODIFY `IsSystem` INT;
