-- Defaults and objects the template, project, approval and request jobs (T1-T10, R1-R6) need beyond schema.sql.
ALTER TABLE ams_templates ALTER COLUMN `status` SET DEFAULT 0;
-- SQL Server's defaults of the test flags the lists filter on (IsTestContract != 1, IsTestApplication = 0)
ALTER TABLE ams_contracts ALTER COLUMN `IsTestContract` SET DEFAULT 0;
ALTER TABLE ams_application ALTER COLUMN `IsTestApplication` SET DEFAULT 0;
