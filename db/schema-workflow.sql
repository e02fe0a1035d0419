-- Defaults and objects the template, project, approval and request jobs (T1-T10, R1-R6) need beyond schema.sql.
ALTER TABLE ams_templates ALTER COLUMN `status` SET DEFAULT 0;
