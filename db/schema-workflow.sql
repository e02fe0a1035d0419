-- Defaults and objects the template, project, approval and request jobs (T1-T10, R1-R6) need beyond schema.sql.
ALTER TABLE ams_templates ALTER COLUMN `status` SET DEFAULT 0;
-- SQL Server's defaults of the test flags the lists filter on (IsTestContract != 1, IsTestApplication = 0)
ALTER TABLE ams_contracts ALTER COLUMN `IsTestContract` SET DEFAULT 0;
ALTER TABLE ams_application ALTER COLUMN `IsTestApplication` SET DEFAULT 0;
-- AMS_Application has no ItemID in SQL Server (CheckStepPermission joins it with AMS_ItemRole and filters on a bare ItemID)
ALTER TABLE ams_application DROP COLUMN IF EXISTS `ItemId`;
-- AMS_ApplicationItemApproval: the request's approval step it runs on (schema.sql's first CREATE lacks these columns)
ALTER TABLE ams_applicationitemapproval ADD COLUMN IF NOT EXISTS `ApplicationItemID_` CHAR(36), ADD COLUMN IF NOT EXISTS `ApprovalTemplateID_` CHAR(36),
  ADD COLUMN IF NOT EXISTS `CreatedDate` DATETIME;
