-- Public API (002) example and tests: a project of the customer company Contoso (db/seed-requests.sql) on a small template:
-- data group "Application Details" (items "Application Name", text, and "Package Type", single selection)
-- and workflow phase "Packaging" (steps "Package Application", "Test Package"), whose columns are set as the template service sets a
-- new phase's and step's (no branch or merge, no step SLA, the step mail templates of db/seed-workflow.sql).
INSERT INTO ams_applicationstatus (StatusID, Status, Status_Text, Description, IsActive, IsSystem)
  SELECT 1, 1, 'In Progress', 'The request is being worked on', 1, 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM ams_applicationstatus WHERE IsActive = 1);
INSERT IGNORE INTO ams_templates (TemplateID, TemplateName, SCompanyID, status, TemplateType, IsGlobal, IsInUse, CreateDate, LastUpdate, DataMajorCnt, WFMajorCnt)
  VALUES ('00000002-0000-0000-0000-000000000001', 'Public API Template', '00000000-0000-0000-0000-000000000001', 1, 1, 0, 1, UTC_TIMESTAMP(), UTC_TIMESTAMP(), 1, 1);
INSERT IGNORE INTO ams_contracts (ContractID, ContractName, CompanyID, TemplateID, Disabled, EnabledForNewWorkFlows, IsTestContract, RequestPrefix, DefaultDuePeriod, StartDate)
  VALUES ('00000002-0000-0000-0000-000000000002', 'Public API Project', '00000003-0000-0000-0000-000000000001', '00000002-0000-0000-0000-000000000001', 0, 1, 0, 'PUB', '5', UTC_TIMESTAMP());
INSERT IGNORE INTO ams_datamajoritemtpl (DataMajorItemID, TemplateID, DataMajorItemName, DataMajorItemSampleFileURL, DataMajorItemType, DataMinorCnt, SortOrder, ConditionStatus, UsedByWF)
  VALUES ('00000002-0000-0000-0000-000000000010', '00000002-0000-0000-0000-000000000001', 'Application Details', '', 1, 2, 1, 0, 0);
INSERT IGNORE INTO ams_dataminoritemtpl (DataMinorItemID, DataMajorItemID, DataMinorItemDesc, DataType, Required, SortOrder, IsCondition, ConditionStatus, Validate)
  VALUES ('00000002-0000-0000-0000-000000000011', '00000002-0000-0000-0000-000000000010', 'Application Name', 1, 1, 1, 0, 0, 0),
         ('00000002-0000-0000-0000-000000000012', '00000002-0000-0000-0000-000000000010', 'Package Type', 3, 0, 2, 0, 0, 0);
INSERT INTO ams_dataminoritemtexttpl (MinorItemID, DataMinorItemID, MinorItemText, SortOrder, DefaultItem)
  SELECT * FROM (SELECT '00000002-0000-0000-0000-000000000013', '00000002-0000-0000-0000-000000000012', 'MSI', 1, '' UNION ALL
                 SELECT '00000002-0000-0000-0000-000000000014', '00000002-0000-0000-0000-000000000012', 'App-V', 2, '') t
  WHERE NOT EXISTS (SELECT 1 FROM ams_dataminoritemtexttpl WHERE DataMinorItemID = '00000002-0000-0000-0000-000000000012');
INSERT IGNORE INTO ams_wfmajoritemtpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, nLinkToBranch, nLinkToMerge)
  VALUES ('00000002-0000-0000-0000-000000000020', '00000002-0000-0000-0000-000000000001', 'Packaging', 1, 2, 1, 0, 0);
INSERT IGNORE INTO ams_wfminoritemtpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, Required, SortOrder, ConditionStatus, TrackSLA, TrackStepSLA,
    EmailTemplateIdStepComplete, EmailTemplateIdRollback, EmailTemplateIdStepCompleted, EmailTemplateIdEdit)
  VALUES ('00000002-0000-0000-0000-000000000021', '00000002-0000-0000-0000-000000000020', 'Package Application', 1, 1, 1, 0, 0, 0,
          '00000000-0000-0000-0000-0000000000e1', '00000000-0000-0000-0000-0000000000e2', '00000000-0000-0000-0000-0000000000e3', '00000000-0000-0000-0000-0000000000e4'),
         ('00000002-0000-0000-0000-000000000022', '00000002-0000-0000-0000-000000000020', 'Test Package', 1, 1, 2, 0, 0, 0,
          '00000000-0000-0000-0000-0000000000e1', '00000000-0000-0000-0000-0000000000e2', '00000000-0000-0000-0000-0000000000e3', '00000000-0000-0000-0000-0000000000e4');
-- The Administrators' W on the group and the phase, as the template service gives them (ams_templaterole), and the project's copy,
-- as ProjectService.Save writes it (Project.SetRolePermissions: ams_itemrole).
INSERT IGNORE INTO ams_templaterole (TemplateRoleID, ItemID, TemplateID, MajorMinorType, DataWFType, RoleID, Permission, EventType)
  VALUES ('00000002-0000-0000-0000-000000000030', '00000002-0000-0000-0000-000000000010', '00000002-0000-0000-0000-000000000001', 1, 1, '00000000-0000-0000-0000-000000000002', 'W', 0),
         ('00000002-0000-0000-0000-000000000031', '00000002-0000-0000-0000-000000000020', '00000002-0000-0000-0000-000000000001', 1, 2, '00000000-0000-0000-0000-000000000002', 'W', 0);
INSERT IGNORE INTO ams_itemrole (ItemRoleID, ContractID, ItemID, RoleID, Permission, EventType, MajorMinorType, DataWFType)
  VALUES ('00000002-0000-0000-0000-000000000032', '00000002-0000-0000-0000-000000000002', '00000002-0000-0000-0000-000000000010', '00000000-0000-0000-0000-000000000002', 'W', 0, 1, 1),
         ('00000002-0000-0000-0000-000000000033', '00000002-0000-0000-0000-000000000002', '00000002-0000-0000-0000-000000000020', '00000000-0000-0000-0000-000000000002', 'W', 0, 1, 2);
