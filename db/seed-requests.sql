-- Request jobs (R, I): a customer company served by AMS_SYSTEM with a project on the Public API template (db/seed-public.sql).
INSERT IGNORE INTO ams_company (CompanyID, CompanyName, IsServiceCompany, CompanyAppSeqNext, IsAppFamilyOwner, CreatedDate, UpdatedDate)
  VALUES ('00000003-0000-0000-0000-000000000001', 'Contoso', 0, 1, 0, UTC_TIMESTAMP(), UTC_TIMESTAMP());
INSERT INTO ams_servicecompanyjoin (CompanyID, ServiceCompanyID) SELECT '00000003-0000-0000-0000-000000000001', '00000000-0000-0000-0000-000000000001' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM ams_servicecompanyjoin WHERE CompanyID = '00000003-0000-0000-0000-000000000001');
INSERT IGNORE INTO ams_contracts (ContractID, ContractName, CompanyID, TemplateID, Disabled, EnabledForNewWorkFlows, IsTestContract, RequestPrefix, DefaultDuePeriod, StartDate)
  VALUES ('00000003-0000-0000-0000-000000000002', 'Contoso Packaging', '00000003-0000-0000-0000-000000000001', '00000002-0000-0000-0000-000000000001', 0, 1, 0, 'CON', '5', UTC_TIMESTAMP());
