-- The mail templates web.config's appSettings name for the notification mails (AMSEmailer).
INSERT IGNORE INTO ams_emailtemplates (ID, EmailTemplateName, EmailTemplateSubject, Notification, CreateDate, LastUpdate) VALUES
  ('00000000-0000-0000-0000-0000000000e5', 'Request Status Changed', 'Request %%#Application Name#%% status changed', '<p>The status of request %%#Application Name#%% has changed.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e6', 'Issue Created', 'New issue on request %%#Application Name#%%', '<p>An issue was raised on request %%#Application Name#%%.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e7', 'Issue Response', 'Issue answered on request %%#Application Name#%%', '<p>An issue on request %%#Application Name#%% was answered.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e8', 'Request Data Changed', 'Data of request %%#Application Name#%% changed', '<p>The data of request %%#Application Name#%% has changed.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000e9', 'New Request', 'New request %%#Application Name#%%', '<p>Request %%#Application Name#%% was created.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000ea', 'SLA At Risk', 'Request %%#Application Name#%% is at risk of missing its SLA', '<p>Request %%#Application Name#%% is nearing its due date.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP()),
  ('00000000-0000-0000-0000-0000000000eb', 'SLA Broken', 'Request %%#Application Name#%% is past its SLA', '<p>Request %%#Application Name#%% is past its due date.</p>', UTC_TIMESTAMP(), UTC_TIMESTAMP());
-- The approval mail's template (AMSEmailer.SendApprovalEmail asks for it by this name); the mailer fills its tokens.
INSERT IGNORE INTO ams_emailtemplates (ID, EmailTemplateName, EmailTemplateSubject, Notification, CreateDate, LastUpdate) VALUES
  ('00000000-0000-0000-0000-0000000000ec', 'ApprovalTask.txt', 'Request [ApplicationName]', '<p>Request [ApplicationName] waits for your approval.</p><p><a href="[Approve]">Approve</a> | <a href="[Reject]">Reject</a></p><p><a href="[Workflow Progress]">Workflow Progress</a></p>', UTC_TIMESTAMP(), UTC_TIMESTAMP());
