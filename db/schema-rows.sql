-- Tables and columns the row classes (AdminStudio.Data.RelationalObjects / Model.RelationalObjects) use that schema.sql lacks.
CREATE TABLE IF NOT EXISTS ams_approvalwfstep (
  `ApprovalWFStepID` CHAR(36) NOT NULL PRIMARY KEY,
  `WFMinorItemID_` CHAR(36),
  `ApprovalTemplateID_` CHAR(36)
);
ALTER TABLE ams_approversintemplate ADD COLUMN IF NOT EXISTS `Level` INT;
ALTER TABLE ams_applicationitemapproval ADD COLUMN IF NOT EXISTS `Name` TEXT, ADD COLUMN IF NOT EXISTS `Type` INT,
  ADD COLUMN IF NOT EXISTS `AllowOverride` TINYINT(1), ADD COLUMN IF NOT EXISTS `EndDate` DATETIME, ADD COLUMN IF NOT EXISTS `OverrideByPersonID_` CHAR(36);
ALTER TABLE ams_applicationitemapprover ADD COLUMN IF NOT EXISTS `ApplicationItemApproverID` CHAR(36), ADD COLUMN IF NOT EXISTS `ApplicationItemApprovalID_` CHAR(36),
  ADD COLUMN IF NOT EXISTS `Level` INT, ADD COLUMN IF NOT EXISTS `ApprovalStatus` INT DEFAULT -1, ADD COLUMN IF NOT EXISTS `EmailSent` TINYINT(1),
  ADD COLUMN IF NOT EXISTS `EmailSentDate` DATETIME, ADD COLUMN IF NOT EXISTS `StartDate` DATETIME, ADD COLUMN IF NOT EXISTS `EndDate` DATETIME,
  ADD COLUMN IF NOT EXISTS `AddedByRequester` TINYINT(1);
ALTER TABLE ams_applicationitemapprovermember ADD COLUMN IF NOT EXISTS `ApplicationItemApproverMemberID` CHAR(36), ADD COLUMN IF NOT EXISTS `ApplicationItemApproverID_` CHAR(36);
ALTER TABLE ams_templateemails ADD COLUMN IF NOT EXISTS `TemplateEmailID` CHAR(36);
ALTER TABLE ams_externalwebservice ADD COLUMN IF NOT EXISTS `URL` TEXT, ADD COLUMN IF NOT EXISTS `UserName` TEXT, ADD COLUMN IF NOT EXISTS `Password` TEXT,
  ADD COLUMN IF NOT EXISTS `Domain` TEXT, ADD COLUMN IF NOT EXISTS `AuthenticationType` INT;
ALTER TABLE ams_externalwebservice MODIFY `id` INT NOT NULL AUTO_INCREMENT, ADD UNIQUE INDEX IF NOT EXISTS ux_ams_externalwebservice_id (`id`);
ALTER TABLE ams_externalwebservice_dataitem MODIFY `ID` INT NOT NULL AUTO_INCREMENT, ADD UNIQUE INDEX IF NOT EXISTS ux_ams_externalwebservice_dataitem_id (`ID`);
ALTER TABLE ams_externalwebservice_dataitem_parameters ADD COLUMN IF NOT EXISTS `ID` INT NOT NULL AUTO_INCREMENT UNIQUE, ADD COLUMN IF NOT EXISTS `ParameterIndex` INT;
-- PersonManager.GetUsers reads the first column of SELECT * FROM AMS_Person as the PersonID (as SQL Server's table has it).
ALTER TABLE ams_person MODIFY `PersonID` CHAR(36) NOT NULL DEFAULT (UUID()) FIRST;
