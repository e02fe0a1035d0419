-- Seed rows every WFM job needs: the release year (start-up check), the system company, the administrator.
-- The administrator signs in as admin / admin: AMS_Person.Password holds 'SHA1' + sha1(password), as AuthenticateAMSUser checks it.
INSERT INTO ams_enums (EnumType, Enumcode) SELECT 'ReleaseYear', 2023 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM ams_enums WHERE EnumType = 'ReleaseYear');
INSERT IGNORE INTO ams_company (CompanyID, CompanyName, IsServiceCompany, CompanyAppSeqNext, IsAppFamilyOwner, CreatedDate, UpdatedDate)
  VALUES ('00000000-0000-0000-0000-000000000001', 'AMS_SYSTEM', 1, 1, 1, UTC_TIMESTAMP(), UTC_TIMESTAMP());
INSERT IGNORE INTO ams_roles (RoleID, RoleName, CompanyID, SCompanyID, RoleDesc, SecLevel, IsSystem)
  VALUES ('00000000-0000-0000-0000-000000000002', 'Administrators', '00000000-0000-0000-0000-000000000001', '00000000-0000-0000-0000-000000000001', 'System administrators', 1, 1);
INSERT IGNORE INTO ams_person (PersonID, UserName, FName, LName, Password, CompanyID, email, Disabled, IsGroup, IsAutoImported)
  VALUES ('00000000-0000-0000-0000-000000000003', 'admin', 'System', 'Administrator', 'SHA1d033e22ae348aeb5660fc2140aec35850c4da997',
          '00000000-0000-0000-0000-000000000001', 'admin@localhost', 0, 0, 0);
INSERT INTO ams_personrole (PersonID, RoleID) SELECT '00000000-0000-0000-0000-000000000003', '00000000-0000-0000-0000-000000000002' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM ams_personrole WHERE PersonID = '00000000-0000-0000-0000-000000000003');
-- Company preferences (global defaults, copied to each company by the named queries Insert_*Preferences) the mail code reads as 0/1.
INSERT INTO wfm_enums (EnumType, EnumCode, EnumDescription) SELECT 'YesNo', 0, 'No' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM wfm_enums WHERE EnumType = 'YesNo');
INSERT INTO wfm_enums (EnumType, EnumCode, EnumDescription) SELECT 'YesNo', 1, 'Yes' FROM DUAL WHERE (SELECT COUNT(*) FROM wfm_enums WHERE EnumType = 'YesNo') = 1;
INSERT INTO ams_globalcompanypreferences (PreferenceName, PreferenceValue, ValueType, EnumType, UpdatedDate)
  SELECT n, '1', 'E', 'YesNo', UTC_TIMESTAMP() FROM (SELECT 'SendEmailToAutoImportedUsers' AS n UNION ALL SELECT 'SendEmailToUsersWithEditPriveleges') x
  WHERE NOT EXISTS (SELECT 1 FROM ams_globalcompanypreferences g WHERE g.PreferenceName = x.n);
-- The request status new requests get (AMS_APP.CreateNewApplicationInDB: AppStatusID 1).
INSERT IGNORE INTO ams_applicationstatus (StatusID, Status_Text, IsActive, IsSystem, Description) VALUES (1, 'Active', 1, 1, 'Request in progress');
-- The permission catalogue (WFMEnums.WFM_UI_Permission: a task per block of ten values), all granted to the Administrators role.
INSERT IGNORE INTO ams_tasks (TaskID, Parent, TaskName) VALUES
  (1, NULL, 'ServicerCompany'),
  (2, NULL, 'Terminology'),
  (3, NULL, 'Company'),
  (4, NULL, 'People'),
  (5, NULL, 'Role'),
  (6, NULL, 'Template'),
  (7, NULL, 'Directory Configuration'),
  (8, NULL, 'Project'),
  (9, NULL, 'Project Permissions'),
  (10, NULL, 'DeploymentSites'),
  (11, NULL, 'Application Status'),
  (12, NULL, 'Global Email Settings'),
  (13, NULL, 'ApplicationRequest'),
  (14, NULL, 'ApplicationRequest Edit Due'),
  (15, NULL, 'WorkAssignment'),
  (16, NULL, 'Issues'),
  (17, NULL, 'Search'),
  (18, NULL, 'Reports'),
  (19, NULL, 'System Settings'),
  (20, NULL, 'ExternalDataSources'),
  (21, NULL, 'MyNotifications'),
  (22, NULL, 'ApplicationRequest Documents'),
  (23, NULL, 'AIR Projects'),
  (24, NULL, 'AIR Blacklist'),
  (25, NULL, 'AIR Reports'),
  (26, NULL, 'TIMEOFF');
INSERT IGNORE INTO ams_permission (PermissionID, Description, PermissionValue, TaskID) VALUES
  (11, 'ServicerCompany View', 11, 1),
  (12, 'ServicerCompany Add', 12, 1),
  (21, 'Terminology View', 21, 2),
  (101, 'Company View', 101, 3),
  (102, 'Company Add', 102, 3),
  (103, 'Company Edit', 103, 3),
  (104, 'Company Delete', 104, 3),
  (111, 'People View', 111, 4),
  (112, 'People Add', 112, 4),
  (113, 'People Edit', 113, 4),
  (115, 'People Delete', 115, 4),
  (121, 'Role View', 121, 5),
  (122, 'Role Add', 122, 5),
  (123, 'Role Copy', 123, 5),
  (124, 'Role Edit', 124, 5),
  (131, 'Template View', 131, 6),
  (132, 'Template Add', 132, 6),
  (133, 'Template Copy', 133, 6),
  (151, 'Directory Configuration View', 151, 7),
  (152, 'Directory Configuration Add', 152, 7),
  (153, 'Directory Configuration Delete', 153, 7),
  (154, 'Directory Configuration Update', 154, 7),
  (161, 'Project View', 161, 8),
  (162, 'Project Add', 162, 8),
  (163, 'Project Edit', 163, 8),
  (164, 'Project Delete', 164, 8),
  (171, 'Project Permissions View', 171, 9),
  (172, 'Project Permissions Edit', 172, 9),
  (181, 'DeploymentSites View', 181, 10),
  (182, 'DeploymentSites Add', 182, 10),
  (183, 'DeploymentSites Edit', 183, 10),
  (191, 'Application Status View', 191, 11),
  (192, 'Application Status Add', 192, 11),
  (193, 'Application Status Edit', 193, 11),
  (194, 'Application Status Delete', 194, 11),
  (201, 'Global Email Settings View', 201, 12),
  (202, 'Global Email Settings Edit', 202, 12),
  (1001, 'ApplicationRequest View', 1001, 13),
  (1002, 'ApplicationRequest Add', 1002, 13),
  (1003, 'ApplicationRequest Edit', 1003, 13),
  (1004, 'ApplicationRequest Copy', 1004, 13),
  (1005, 'ApplicationRequest Delete', 1005, 13),
  (1006, 'ApplicationRequest Monitor Progress', 1006, 13),
  (1007, 'ApplicationRequest RelatedApplication View', 1007, 13),
  (1008, 'ApplicationRequest RelatedApplication Add', 1008, 13),
  (1009, 'ApplicationRequest RelatedApplication Delete', 1009, 13),
  (1010, 'ApplicationRequest Edit Due Period', 1010, 14),
  (1201, 'WorkAssignment View', 1201, 15),
  (1202, 'WorkAssignment Assign', 1202, 15),
  (1211, 'Issues View', 1211, 16),
  (1212, 'Issues Add', 1212, 16),
  (1213, 'Issues Respond', 1213, 16),
  (1214, 'Issues Close', 1214, 16),
  (1215, 'Issues Critical Add Close', 1215, 16),
  (1221, 'Search Simple', 1221, 17),
  (1222, 'Search Advance', 1222, 17),
  (1231, 'Reports Add', 1231, 18),
  (1232, 'Reports Edit', 1232, 18),
  (1233, 'Reports Delete', 1233, 18),
  (1234, 'Package Reports View', 1234, 18),
  (1301, 'System Settings View', 1301, 19),
  (1302, 'System Settings Edit', 1302, 19),
  (1303, 'SLA Settings View', 1303, 19),
  (1304, 'SLA Settings Edit', 1304, 19),
  (1344, 'ExternalDataSources Edit', 1344, 20),
  (1381, 'MyNotifications View', 1381, 21),
  (1382, 'MyNotifications Edit', 1382, 21),
  (1383, 'ApplicationRequest Properties View', 1383, 21),
  (1384, 'ApplicationRequest UploadedFiles View', 1384, 21),
  (1385, 'ApplicationRequest DownloadableFiles View', 1385, 21),
  (1386, 'Approval Add', 1386, 21),
  (1387, 'Approval Edit', 1387, 21),
  (1388, 'Approval View', 1388, 21),
  (1389, 'Task Approval Approve On Behalf', 1389, 21),
  (1390, 'ApplicationRequest Documents View', 1390, 22),
  (1391, 'ApplicationRequest Documents Upload', 1391, 22),
  (1392, 'ApplicationRequest Documents Delete', 1392, 22),
  (1393, 'ApplicationRequest Documents Download', 1393, 22),
  (1394, 'EmailTemplate Edit', 1394, 22),
  (3011, 'AIR Projects View', 3011, 23),
  (3012, 'AIR Projects Edit', 3012, 23),
  (3021, 'AIR Blacklist View', 3021, 24),
  (3022, 'AIR Blacklist Edit', 3022, 24),
  (3031, 'AIR Reports View', 3031, 25),
  (3032, 'AIR Reports Edit', 3032, 25),
  (4001, 'TIMEOFF ADMIN', 4001, 26);
INSERT INTO ams_rolepermission (RoleID, PermissionID)
  SELECT '00000000-0000-0000-0000-000000000002', p.PermissionID FROM ams_permission p
  WHERE NOT EXISTS (SELECT 1 FROM ams_rolepermission rp WHERE rp.RoleID = '00000000-0000-0000-0000-000000000002' AND rp.PermissionID = p.PermissionID);
