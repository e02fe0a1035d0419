-- Seed rows the template, project, approval and request jobs need.
-- The built-in super user 'suams' (TemplateServices reads the system company off it); it cannot sign in (disabled, no password).
INSERT IGNORE INTO ams_person (PersonID, UserName, FName, LName, Password, CompanyID, Disabled, IsGroup, IsAutoImported)
  VALUES ('00000000-0000-0000-0000-0000000000a1', 'suams', 'Super', 'AMS', NULL, '00000000-0000-0000-0000-000000000001', 1, 0, 0);
-- The step mail templates the web application's appSettings name (WFAdvancedTemplate, WFRollbackTemplate, WFCompletedTemplate, WFStepEditTemplate).
INSERT IGNORE INTO ams_emailtemplates (ID, EmailTemplateName, EmailTemplateSubject, Notification, CreateDate, LastUpdate) VALUES
  ('00000000-0000-0000-0000-0000000000e1', 'Workflow Step Advanced', 'Request %%#Application Name#%% advanced', '<p>Request %%#Application Name#%% has advanced to the next step.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e2', 'Workflow Step Rolled Back', 'Request %%#Application Name#%% rolled back', '<p>Request %%#Application Name#%% has been rolled back.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e3', 'Workflow Step Completed', 'Request %%#Application Name#%% step completed', '<p>A step of request %%#Application Name#%% is complete.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e4', 'Workflow Step Edited', 'Request %%#Application Name#%% step edited', '<p>A step of request %%#Application Name#%% was edited.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP());
