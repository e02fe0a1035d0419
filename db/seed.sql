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
