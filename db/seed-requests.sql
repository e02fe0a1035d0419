-- Request jobs (R, I): a customer company served by AMS_SYSTEM with a project on the Public API template (db/seed-public.sql).
INSERT IGNORE INTO ams_company (CompanyID, CompanyName, IsServiceCompany, CompanyAppSeqNext, IsAppFamilyOwner, CreatedDate, UpdatedDate)
  VALUES ('00000003-0000-0000-0000-000000000001', 'Contoso', 0, 1, 0, UTC_TIMESTAMP(), UTC_TIMESTAMP());
INSERT INTO ams_servicecompanyjoin (CompanyID, ServiceCompanyID) SELECT '00000003-0000-0000-0000-000000000001', '00000000-0000-0000-0000-000000000001' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM ams_servicecompanyjoin WHERE CompanyID = '00000003-0000-0000-0000-000000000001');
INSERT IGNORE INTO ams_contracts (ContractID, ContractName, CompanyID, TemplateID, Disabled, EnabledForNewWorkFlows, IsTestContract, RequestPrefix, DefaultDuePeriod, StartDate)
  VALUES ('00000003-0000-0000-0000-000000000002', 'Contoso Packaging', '00000003-0000-0000-0000-000000000001', '00000002-0000-0000-0000-000000000001', 0, 1, 0, 'CON', '5', UTC_TIMESTAMP());
-- Its copy of the template's role rows (db/seed-public.sql), as ProjectService.Save writes it (Project.SetRolePermissions: ams_itemrole).
INSERT IGNORE INTO ams_itemrole (ItemRoleID, ContractID, ItemID, RoleID, Permission, EventType, MajorMinorType, DataWFType)
  VALUES ('00000003-0000-0000-0000-000000000003', '00000003-0000-0000-0000-000000000002', '00000002-0000-0000-0000-000000000010', '00000000-0000-0000-0000-000000000002', 'W', 0, 1, 1),
         ('00000003-0000-0000-0000-000000000004', '00000003-0000-0000-0000-000000000002', '00000002-0000-0000-0000-000000000020', '00000000-0000-0000-0000-000000000002', 'W', 0, 1, 2);
-- The sender of WFM's notification mails (AMSEmailer.GetSystemEmailAddress).
INSERT INTO ams_globalcompanypreferences (PreferenceName, PreferenceValue, ValueType, UpdatedDate)
  SELECT 'AMSEmailAddress', 'wfm@localhost', 'S', UTC_TIMESTAMP() FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM ams_globalcompanypreferences WHERE PreferenceName = 'AMSEmailAddress');
-- Whether the requester also gets the mails of his request (AMSEmailer.GetEmailIdList reads it as 0/1).
INSERT INTO ams_globalcompanypreferences (PreferenceName, PreferenceValue, ValueType, EnumType, UpdatedDate)
  SELECT 'SendEmailRequester', '0', 'E', 'YesNo', UTC_TIMESTAMP() FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM ams_globalcompanypreferences WHERE PreferenceName = 'SendEmailRequester');
-- Report types (ReportService joins every report to its type): the default and SLA reports are the system's, the others users'.
INSERT INTO ams_reporttype (reporttypeid, IsSystem) SELECT t.id, t.sys FROM (SELECT 1 id, 1 sys UNION ALL SELECT 2, 1 UNION ALL SELECT 3, 1 UNION ALL SELECT 4, 0
  UNION ALL SELECT 5, 0 UNION ALL SELECT 6, 1 UNION ALL SELECT 7, 0 UNION ALL SELECT 8, 1 UNION ALL SELECT 9, 1
  UNION ALL SELECT 10, 0 UNION ALL SELECT 11, 0 UNION ALL SELECT 12, 0 UNION ALL SELECT 13, 1 UNION ALL SELECT 14, 0 UNION ALL SELECT 15, 0) t WHERE NOT EXISTS (SELECT 1 FROM ams_reporttype);
-- DAR: the actions chosen for a rationalization project's applications (Dar_Enums AIR_Actions), numbered as WFMEnums.RecommendedAction.
INSERT INTO dar_enums (EnumType, EnumCode, EnumDescription) SELECT 'AIR_Actions', t.c, t.d FROM (SELECT 0 c, 'No Action' d UNION ALL SELECT 1, 'Research'
  UNION ALL SELECT 2, 'Retire' UNION ALL SELECT 3, 'Upgrade' UNION ALL SELECT 4, 'Retain') t WHERE NOT EXISTS (SELECT 1 FROM dar_enums WHERE EnumType = 'AIR_Actions');
