-- WFM database on MariaDB (stand-in for SQL Server): the tables, columns, views, procedures and functions the code uses.
-- Types: uniqueidentifier -> CHAR(36), bit -> TINYINT(1), nvarchar(max)/ntext -> LONGTEXT/TEXT, identity -> AUTO_INCREMENT.
SET sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES');

CREATE TABLE IF NOT EXISTS ams_globalcompanypreferences (`PreferenceId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY, `PreferenceName` VARCHAR(255), `PreferenceValue` LONGTEXT, `ValueType` VARCHAR(50), `EnumType` VARCHAR(100), `UpdatedBy` CHAR(36), `UpdatedDate` DATETIME);
CREATE TABLE IF NOT EXISTS ams_companypreferences (`PreferenceId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY, `CompanyID` CHAR(36), `PreferenceName` VARCHAR(255), `PreferenceValue` LONGTEXT, `ValueType` VARCHAR(50), `EnumType` VARCHAR(100), `UpdatedBy` CHAR(36), `UpdatedDate` DATETIME);
CREATE TABLE IF NOT EXISTS wfm_enums (`EnumType` VARCHAR(100), `EnumCode` INT, `EnumDescription` TEXT);
CREATE TABLE IF NOT EXISTS ams_amsobjecttypes (
  `ObjectGUID` CHAR(36),
  `ObjectName` TEXT
);
CREATE TABLE IF NOT EXISTS ams_appassignments (
  `AppAssID` INT,
  `ApplicationID` CHAR(36),
  `PersonID` CHAR(36),
  `Priority` INT,
  `Records` TEXT,
  `RoleID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_application (
  `ApplicationID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ApplicationDuePeriod` INT,
  `ApplicationEndDate` DATETIME,
  `ApplicationLName` TEXT,
  `ApplicationRiskPeriod` INT,
  `ApplicationSName` TEXT,
  `ApplicationType` INT,
  `AppStatusID` INT,
  `ASUserName` TEXT,
  `BUID` INT,
  `CompanyAppSeqNo` INT,
  `CompanyID` CHAR(36),
  `ContainerID` INT,
  `ContractID` CHAR(36),
  `CurrentWFMajorItemID` CHAR(36),
  `CurrentWFMinorItemID` CHAR(36),
  `DueDate` DATETIME,
  `IncludeWeekends` TINYINT(1),
  `IsTestApplication` TINYINT(1) DEFAULT 0,
  `IsWorkflowFrozen` TINYINT(1),
  `majorid` CHAR(36),
  `MRNumber` INT,
  `NewIssues` INT DEFAULT 0,
  `ParentApplicationID` CHAR(36),
  `PhaseSortOrder` INT,
  `RiskDate` DATETIME,
  `SendEmailsAtAppRisk` TINYINT(1),
  `StatusSummary` INT,
  `TemplateID` CHAR(36),
  `TotalIssues` INT DEFAULT 0,
  `UploadBy` CHAR(36),
  `UploadDate` DATETIME,
  `UploadFileArea` TEXT,
  `WFAdvancedTemplate` TEXT,
  `WFCompletedTemplate` TEXT,
  `WFIterationCount` INT,
  `WFRollbackTemplate` TEXT,
  `WFStepEditTemplate` TEXT,
  PRIMARY KEY (`ApplicationID`)
);
CREATE TABLE IF NOT EXISTS ams_applicationemails (
  `ApplicationEmailID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ApplicationID_` CHAR(36),
  `EventType` INT,
  `SubscriberID_` CHAR(36),
  PRIMARY KEY (`ApplicationEmailID`)
);
CREATE TABLE IF NOT EXISTS ams_applicationitem (
  `ApplicationItemID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `AcceptBool` TINYINT(1),
  `ApplicationID` CHAR(36),
  `ASProjectID` INT,
  `ClientOffset` TEXT,
  `ConditionStatus` INT,
  `CreateDate` DATETIME,
  `DataText` LONGTEXT,
  `DataWFType` INT,
  `Event` TEXT,
  `Inherited` TEXT,
  `IsCondition` INT,
  `IsVirtual` TINYINT(1),
  `ItemID` CHAR(36),
  `LastUpdateAccept` DATETIME,
  `LastUpdateSubmit` DATETIME,
  `MajorMinorType` INT,
  `MinorDuePeriod` TEXT,
  `MinorItemsOptional` TEXT,
  `MinorItemsOptionalDone` TEXT,
  `MinorItemsRequired` TEXT,
  `MinorItemsRequiredDone` INT,
  `MinorRiskPeriod` TEXT,
  `NotificationObject` TEXT,
  `ObjectID` CHAR(36),
  `ObjectType` INT,
  `PageIdx` INT,
  `ParamRefId` INT,
  `ParentID` CHAR(36),
  `ProjectName` TEXT,
  `SelectedValue` LONGTEXT,
  `SortOrder` INT,
  `SourceRowID` CHAR(36),
  `SubmitBool` TINYINT(1),
  `TotalTimeSpent` INT,
  `UpdatedByAccept` CHAR(36),
  `UpdatedBySubmit` CHAR(36),
  `UseCondition` TINYINT(1),
  `WFDataID` INT,
  PRIMARY KEY (`ApplicationItemID`)
);
CREATE TABLE IF NOT EXISTS ams_applicationitemapproval (
  `ApplicationItemApprovalID` CHAR(36),
  `ApplicationItemID_` CHAR(36),
  `ApprovalTemplateID_` CHAR(36),
  `ApprovalStatus` INT,
  `CreatedDate` DATETIME,
  `EndDate` DATETIME,
  `OverrideByPersonID_` CHAR(36),
  `Name` TEXT,
  `Type` INT,
  `AllowOverride` TINYINT(1)
);
CREATE TABLE IF NOT EXISTS ams_applicationitemapprover (
  `ApplicationItemApproverID` CHAR(36),
  `AddedByRequester_PersonID_` CHAR(36),
  `ApplicationItemApprovalID_` CHAR(36),
  `ApprovalStatus` INT,
  `ApprovedByPersonID_` CHAR(36),
  `EmailSent` INT,
  `EmailSentDate` DATETIME,
  `EndDate` DATETIME,
  `PersonID_` CHAR(36),
  `StartDate` DATETIME,
  `ApprovedDate` DATETIME,
  `Level` INT,
  `AddedByRequester` TINYINT(1)
);
CREATE TABLE IF NOT EXISTS ams_applicationitemapprovermember (
  `ApplicationItemApproverID_` CHAR(36),
  `PersonID_` CHAR(36),
  `ApplicationItemApproverMemberID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_applicationitememails (
  `ApplicationItemEmailID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ApplicationItemID_` CHAR(36),
  `Event` TEXT,
  `EventType` INT,
  `Inherited` TEXT,
  `IsVirtual` TINYINT(1),
  `NotificationObject` TEXT,
  `ObjectID` CHAR(36),
  `ObjectType` INT,
  `ProjectName` TEXT,
  `SourceRowID` CHAR(36),
  `SubscriberID_` CHAR(36),
  PRIMARY KEY (`ApplicationItemEmailID`)
);
CREATE TABLE IF NOT EXISTS ams_applicationstatus (
  `StatusID` INT NOT NULL AUTO_INCREMENT,
  `Description` LONGTEXT,
  `IsActive` TINYINT(1),
  `IsSystem` TINYINT(1),
  `Status` INT,
  `Status_Text` LONGTEXT,
  PRIMARY KEY (`StatusID`)
);
CREATE TABLE IF NOT EXISTS ams_approvaltemplate (
  `ApprovalTemplateID` CHAR(36),
  `AllowOverride` TINYINT(1),
  `Name` TEXT,
  `Type` INT,
  `TemplateID_` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_approvalwfstep (
  `ApprovalWFStepID` CHAR(36) NOT NULL,
  `WFMinorItemID_` CHAR(36),
  `ApprovalTemplateID_` CHAR(36),
  PRIMARY KEY (`ApprovalWFStepID`)
);
CREATE TABLE IF NOT EXISTS ams_approversintemplate (
  `ApproversInTemplateID` CHAR(36),
  `ApprovalTemplateID_` CHAR(36),
  `PersonID_` CHAR(36),
  `RoleID_` CHAR(36),
  `Level` INT
);
CREATE TABLE IF NOT EXISTS ams_asintegrationmethod_dataitem (
  `APIURL` LONGTEXT,
  `DataItemId` CHAR(36),
  `DataMajorId` CHAR(36),
  `IntegrationID` CHAR(36),
  `ItemID` CHAR(36),
  `WebAPIId` INT,
  `WFMajorItemID` CHAR(36),
  `WFMinorItemID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_asintegrationmethod_dataitem_params (
  `DataItemId` CHAR(36),
  `DataMajorId` CHAR(36),
  `DataPramId` CHAR(36),
  `MultivalueReference` TEXT,
  `ParameterIndex` INT,
  `ParameterName` TEXT,
  `parameterType` INT,
  `ParamId` CHAR(36),
  `ParamValue` LONGTEXT,
  `WebAPIId` INT,
  `WFMajorItemID` CHAR(36),
  `WFMinorItemID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_asintegrationmethodparams (
  `ParameterDescription` LONGTEXT,
  `ParameterId` INT,
  `ParameterIndex` INT,
  `ParameterName` TEXT,
  `WebAPIId` INT
);
CREATE TABLE IF NOT EXISTS ams_asintegrationmethods (
  `WebAPIId` INT NOT NULL AUTO_INCREMENT,
  `IsInternal` TINYINT(1),
  `MethodId` INT,
  `NeedtoPoll` TINYINT(1),
  `RequestType` INT,
  `WebAPIName` TEXT,
  `WebAPIUrl` LONGTEXT,
  PRIMARY KEY (`WebAPIId`)
);
CREATE TABLE IF NOT EXISTS ams_asintegrationproperties (
  `PropertyId` INT,
  `PropertyName` TEXT,
  `PropertyType` INT
);
CREATE TABLE IF NOT EXISTS ams_asintegrationreferencepath (
  `ApplicationID` CHAR(36),
  `ApplicationItemID` CHAR(36),
  `ASIntRefId` CHAR(36),
  `CreateDate` DATETIME,
  `DestinationPath` LONGTEXT,
  `Distributeconid` CHAR(36),
  `ImportStatus` INT,
  `PackageRowId` INT,
  `packageTypeId` INT,
  `PublishStatus` INT,
  `PublishTo` TEXT,
  `Reftype` INT,
  `SubFolder` TEXT,
  `UploadPath` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_asintegrationstatus (
  `ApplicationId` CHAR(36),
  `ApplicationItemId` CHAR(36),
  `ASApplicationID` INT,
  `ASFunction` INT,
  `ASIntRefId` CHAR(36),
  `CreateDate` DATETIME,
  `Distributeconid` CHAR(36),
  `ErrorText` LONGTEXT,
  `ExecMethodID` INT,
  `PackageRowID` INT,
  `PackageStatus` INT,
  `ProcessID` INT,
  `ResultMessage` LONGTEXT,
  `WFMMIniorId` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_asintegrationtransformfiles (
  `TransformFileID` CHAR(36),
  `ASIntRefID` CHAR(36),
  `ApplicationID` CHAR(36),
  `ApplicationItemID` CHAR(36),
  `TransformFile` TEXT,
  `AsTransformId` CHAR(36),
  `UploadPath` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_audittrail (
  `AuditTrailID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ApplicationID` CHAR(36),
  `AuditField` TEXT,
  `AuditTable` TEXT,
  `AuditTablePK` TEXT,
  `AuditTypeCode` INT,
  `ChangedBy` CHAR(36),
  `ChangedDate` DATETIME,
  `Comment` LONGTEXT,
  `IssueID` CHAR(36),
  `IterationCount` INT,
  `NewValue` LONGTEXT,
  `OldValue` LONGTEXT,
  `RiskStatus` INT,
  `SLAStatus` INT,
  PRIMARY KEY (`AuditTrailID`)
);
CREATE TABLE IF NOT EXISTS ams_company (
  `CompanyID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `CompanyAppSeqNext` INT,
  `CompanyName` VARCHAR(255),
  `CompanyType` INT,
  `CreatedBy` CHAR(36),
  `CreatedDate` DATETIME,
  `CRMID` VARCHAR(255),
  `IsAppFamilyOwner` INT,
  `IsServiceCompany` TINYINT(1),
  `Location` TEXT,
  `logofilePath` LONGTEXT,
  `MypageURL` LONGTEXT,
  `UpdatedBy` CHAR(36),
  `UpdatedDate` DATETIME,
  PRIMARY KEY (`CompanyID`)
);
CREATE TABLE IF NOT EXISTS ams_companybu (
  `BUName` TEXT,
  `CompanyID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_condition (
  `ConditionID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `TemplateID` CHAR(36),
  `DataOrWF` INT,
  `MajorItemID` CHAR(36),
  `MajorSortOrder` INT,
  `MinorItemID` CHAR(36),
  `MinorSortOrder` INT,
  `ItemName` TEXT,
  PRIMARY KEY (`ConditionID`)
);
CREATE TABLE IF NOT EXISTS ams_conditionoption (
  `ConditionID` CHAR(36),
  `nIndex` INT,
  `OptionContent` TEXT
);
CREATE TABLE IF NOT EXISTS ams_contactdata (
  `ID` INT NOT NULL AUTO_INCREMENT,
  `Name` VARCHAR(255),
  `Email` VARCHAR(255),
  `Phone` VARCHAR(100),
  `Mobile` VARCHAR(100),
  `Username` VARCHAR(255),
  `ApplicationID` VARCHAR(36),
  `CompanyID` CHAR(36),
  `ApplicationItemID` VARCHAR(36),
  PRIMARY KEY (`ID`)
);
CREATE TABLE IF NOT EXISTS ams_containerentries (
  `ContainedObjectGUID` CHAR(36),
  `ContainerGUID` CHAR(36),
  `ContainerObjectTypeGUID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_containers (
  `ContainerGUID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ContainerName` TEXT,
  `ContainerTypeGUID` CHAR(36),
  `Deployed` TINYINT(1),
  `Disabled` TINYINT(1),
  `ParentObjectGUID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_containertypes (
  `CompanyID` CHAR(36),
  `ContainerTypeGUID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ContainerTypeName` TEXT,
  `ParentObjectTypeGUID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_contractautoassignments (
  `ContractAutoAssignmentID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ContractID_` CHAR(36),
  `TemplateID_` CHAR(36),
  `DataMinorItemID_` CHAR(36),
  `RoleID_` CHAR(36),
  PRIMARY KEY (`ContractAutoAssignmentID`)
);
CREATE TABLE IF NOT EXISTS ams_contracts (
  `ContractID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `AcceptanceTermValue` INT,
  `AppAssignedCount` INT,
  `ASProjectOwner` TEXT,
  `CompanyID` CHAR(36),
  `ContractLocator` TEXT,
  `ContractName` TEXT,
  `ContractType` INT,
  `CPNnumber` INT,
  `DefaultDuePeriod` INT,
  `DeploymentTemplateID` CHAR(36),
  `Disabled` TINYINT(1),
  `EnabledForNewWorkFlows` TINYINT(1),
  `EndDate` DATETIME,
  `FNMPUserIDCustomViews` TEXT,
  `IsTestContract` TINYINT(1) DEFAULT 0,
  `OnlyViewAssignments` INT,
  `PrimaryClientContact` TEXT,
  `PrimarySCContact` TEXT,
  `RequestPrefix` TEXT,
  `SendEmailWithoutWorkAssignment` TINYINT(1),
  `StartDate` DATETIME,
  `TemplateID` CHAR(36),
  `UserType` INT,
  `WFAdvancedTemplate` TEXT,
  `WFCompletedTemplate` TEXT,
  `WFRollbackTemplate` TEXT,
  `WFStepEditTemplate` TEXT,
  `DefaultRiskPeriod` INT,
  `IncludeWeekends` TINYINT(1),
  `SendEmailsAtAppRisk` INT,
  PRIMARY KEY (`ContractID`)
);
CREATE TABLE IF NOT EXISTS ams_customworkflowlink (
  `ActionName` TEXT,
  `CompanyID` CHAR(36),
  `ControllName` TEXT,
  `LinkParameter` TEXT,
  `LinkTarget` TEXT,
  `LinkText` LONGTEXT,
  `LinkUrl` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_cviews_entity (
  `chBaseTable` TEXT,
  `chEntityName` TEXT,
  `chKeyField` TEXT,
  `guidEntityID` CHAR(36),
  `nVisible` INT
);
CREATE TABLE IF NOT EXISTS ams_cviews_fields (
  `chBaseField` TEXT,
  `chEmailField` TEXT,
  `chEmailQuery` LONGTEXT,
  `chFieldName` TEXT,
  `guidEntityID` CHAR(36),
  `guidFieldID` CHAR(36),
  `nVisible` INT,
  `isVirtual` TINYINT(1),
  `chVirtualTable` TEXT,
  `chVirtualField` TEXT,
  `chJoin` TEXT
);
CREATE TABLE IF NOT EXISTS ams_cviews_reports (
  `chReportDesc` LONGTEXT,
  `chReportName` TEXT,
  `CurrentDate` DATETIME DEFAULT CURRENT_TIMESTAMP,
  `guidReportID` CHAR(36),
  `lobMetaDataInfo` TEXT,
  `lobParamReportData` LONGTEXT,
  `lobParams` LONGTEXT,
  `lobReportData` LONGTEXT,
  `nPublished` INT,
  `ReportTypeId` INT
);
CREATE TABLE IF NOT EXISTS ams_datamajoritemtpl (
  `DataMajorItemID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `TemplateID` CHAR(36),
  `DataMajorItemName` TEXT,
  `DataMajorItemSampleFileURL` LONGTEXT,
  `DataMajorItemType` INT,
  `DataMinorCnt` INT,
  `SortOrder` INT,
  `ConditionStatus` INT,
  `ConditionItemID` CHAR(36),
  `SelectionValue` LONGTEXT,
  `UsedByWF` INT,
  PRIMARY KEY (`DataMajorItemID`)
);
CREATE TABLE IF NOT EXISTS ams_dataminoritemtexttpl (
  `MinorItemID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `DataMinorItemID` CHAR(36),
  `DefaultItem` TEXT,
  `MinorItemText` LONGTEXT,
  `RollbackWFMinorId` CHAR(36),
  `SortOrder` INT,
  PRIMARY KEY (`MinorItemID`)
);
CREATE TABLE IF NOT EXISTS ams_dataminoritemtpl (
  `DataMinorItemID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `DataMajorItemID` CHAR(36),
  `DataMinorItemDesc` LONGTEXT,
  `DataMinorItemExtDesc` LONGTEXT,
  `DataType` INT,
  `Required` INT,
  `SortOrder` INT,
  `IsCondition` INT,
  `ConditionStatus` INT,
  `ConditionItemID` CHAR(36),
  `SelectionValue` LONGTEXT,
  `Validate` INT,
  `ValidationExpression` LONGTEXT,
  `InputFileName` TEXT,
  `ColumnValueName` TEXT,
  `HelpText` LONGTEXT,
  `DataMinorItemInternalDesc` LONGTEXT,
  `SupportAutoRollback` TINYINT(1),
  `Validation` TEXT,
  PRIMARY KEY (`DataMinorItemID`)
);
CREATE TABLE IF NOT EXISTS ams_directoryservices (
  `DirectoryServiceID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `AdminPassword` TEXT,
  `AdminUserName` TEXT,
  `AnonymousFlag` TEXT,
  `AuthenticateFlag` TEXT,
  `BaseDN` TEXT,
  `Description` LONGTEXT,
  `DirectoryServiceName` TEXT,
  `DirectoryServiceType` INT,
  `DomainName` TEXT,
  `GroupClass` TEXT,
  `GroupMemberAttribute` TEXT,
  `GroupNameAttribute` TEXT,
  `HostName` TEXT,
  `HostPort` TEXT,
  `SSLFlag` TEXT,
  `UserClass` TEXT,
  `UserNameAttribute` TEXT,
  PRIMARY KEY (`DirectoryServiceID`)
);
-- Request documents (R7): a document row has ParentFileID -1, its earlier versions point at it; Content holds the file.
CREATE TABLE IF NOT EXISTS ams_documents (
  `DocumentID` INT NOT NULL AUTO_INCREMENT,
  `ApplicationID` CHAR(36),
  `ParentFileID` INT NOT NULL DEFAULT -1,
  `Name` VARCHAR(255),
  `Size` INT,
  `FileVersion` INT NOT NULL DEFAULT 1,
  `Content` LONGBLOB,
  `UploadedBy` CHAR(36),
  `UploadedDate` DATETIME,
  PRIMARY KEY (`DocumentID`)
);
CREATE TABLE IF NOT EXISTS ams_emailrepository (
  `ExternalEmailId` CHAR(36) NOT NULL DEFAULT (UUID()),
  `CompanyID` CHAR(36),
  `ExternalEmailAddress` TEXT,
  `PersonID` CHAR(36),
  `UserName` TEXT,
  PRIMARY KEY (`ExternalEmailId`)
);
CREATE TABLE IF NOT EXISTS ams_emailtemplates (
  `ID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `EmailTemplateName` TEXT,
  `EmailTemplateSubject` TEXT,
  `Notification` TEXT,
  `Remarks` TEXT,
  `CreateDate` DATETIME,
  `LastUpdate` DATETIME,
  PRIMARY KEY (`id`)
);
CREATE TABLE IF NOT EXISTS ams_enums (
  `Enumcode` INT,
  `EnumType` VARCHAR(100)
);
-- Inserted by position (ID, SourceName, ...); AMS_ExternalSources_DataItem.SourceID points at the ID.
CREATE TABLE IF NOT EXISTS ams_externalsources (
  `ID` CHAR(36) NOT NULL,
  `SourceName` TEXT,
  `ServerName` TEXT,
  `Username` TEXT,
  `Password` TEXT,
  `DBName` TEXT,
  `DBType` INT,
  PRIMARY KEY (`ID`)
);
CREATE TABLE IF NOT EXISTS ams_externalsources_dataitem (
  `DATAMINORITEMID` CHAR(36),
  `PersistedColumn` TEXT,
  `SourceID` INT,
  `SQLQuery` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_externalwebservice (
  `ExternalWebServiceName` TEXT,
  `id` INT NOT NULL AUTO_INCREMENT,
  `URL` TEXT,
  `UserName` TEXT,
  `Password` TEXT,
  `Domain` TEXT,
  `AuthenticationType` INT,
  UNIQUE KEY `ux_ams_externalwebservice_id` (`id`)
);
CREATE TABLE IF NOT EXISTS ams_externalwebservice_dataitem (
  `DataMinorItemID_` CHAR(36),
  `DetailsURL` LONGTEXT,
  `ExternalWebServiceID_` CHAR(36),
  `ID` INT NOT NULL AUTO_INCREMENT,
  `SearchParameterName` TEXT,
  `UiType` INT,
  `WebMethod` TEXT,
  UNIQUE KEY `ux_ams_externalwebservice_dataitem_id` (`ID`)
);
CREATE TABLE IF NOT EXISTS ams_externalwebservice_dataitem_parameters (
  `ExternalWebService_DataItem_ID_` CHAR(36),
  `ParameterName` TEXT,
  `ParameterType` INT,
  `ParameterValue` LONGTEXT,
  `ID` INT NOT NULL AUTO_INCREMENT,
  `ParameterIndex` INT,
  UNIQUE KEY `ID` (`ID`)
);
CREATE TABLE IF NOT EXISTS ams_globalemails (
  `CompanyID` CHAR(36),
  `EventType` INT,
  `ExternalEmailId` CHAR(36),
  `PERSONID_` CHAR(36),
  `RoleID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_holidays (
  `ContractID` CHAR(36),
  `HolidayDate` DATETIME,
  `HolidayID` INT,
  `HolidayName` TEXT
);
CREATE TABLE IF NOT EXISTS ams_issues (
  `ApplicationID` CHAR(36),
  `AssignedTo` CHAR(36),
  `CloseDate` DATETIME,
  `ClosedBy` CHAR(36),
  `CreateDate` DATETIME,
  `CreatedBy` CHAR(36),
  `DueDate` DATETIME,
  `IssueAbstract` LONGTEXT,
  `IssueID` CHAR(36),
  `IssueText` LONGTEXT,
  `IssueType` INT,
  `OriginalIssueID` CHAR(36),
  `PersonID` CHAR(36),
  `ReadBy` TEXT,
  `ReadDate` DATETIME,
  `Status` INT,
  `UploadedFileID` CHAR(36),
  `WFMajorItemId` CHAR(36),
  `WFMinorItemId` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_itemrole (
  `ItemRoleID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ContractID` CHAR(36),
  `DataWFType` INT,
  `DbProvider` TEXT,
  `EventType` INT,
  `ExternalEmailId` CHAR(36),
  `ItemID` CHAR(36),
  `MajorMinorType` INT,
  `Permission` VARCHAR(10),
  `PersonID_` CHAR(36),
  `RoleID` CHAR(36),
  PRIMARY KEY (`ItemRoleID`)
);
CREATE TABLE IF NOT EXISTS ams_ldap_attributes (
  `AttributeAlias` TEXT,
  `AttributeID` INT NOT NULL AUTO_INCREMENT,
  `AttributeName` TEXT,
  `DirectoryServiceID` CHAR(36),
  PRIMARY KEY (`AttributeID`)
);
CREATE TABLE IF NOT EXISTS ams_ldapattributes_dataitem (
  `AttributeID` INT,
  `DataMinorItemID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_messages (
  `MessageID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `CreatedOn` DATETIME,
  `Message` LONGTEXT,
  `MessageFrom` CHAR(36),
  `MessagePriority` INT,
  `MessageStatus` INT,
  `MessageType` INT,
  `PersonId` CHAR(36),
  `Subject` TEXT,
  `UpdatedBy` CHAR(36),
  `UpdatedOn` DATETIME,
  PRIMARY KEY (`MessageID`)
);
CREATE TABLE IF NOT EXISTS ams_notificationexclusions (
  `NotificationExclusionID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ApplicationEmailID_` CHAR(36),
  `ApplicationItemEmailID_` CHAR(36),
  `EventSource` INT,
  `EventType` INT,
  `PersonID_` CHAR(36),
  `ProjectEmailsID_` CHAR(36),
  `ItemRolesID_` CHAR(36),
  `ApplicationID_` CHAR(36),
  `ApplicationItemID_` CHAR(36),
  `IsVirtual` INT,
  `WFMinorItemID_` CHAR(36),
  PRIMARY KEY (`NotificationExclusionID`)
);
CREATE TABLE IF NOT EXISTS ams_packagepublish (
  `ApplicationId` CHAR(36),
  `ApplicationItemId` CHAR(36),
  `DistributioName` TEXT,
  `DistributionItemId` INT,
  `PackageId` CHAR(36),
  `PublishId` CHAR(36),
  `ToPublish` TEXT
);
CREATE TABLE IF NOT EXISTS ams_permission (
  `PermissionID` INT NOT NULL AUTO_INCREMENT,
  `Description` LONGTEXT,
  `PermissionValue` INT,
  `TaskID` INT,
  PRIMARY KEY (`PermissionID`)
);
-- PersonManager.GetUsers reads the first column of SELECT * as the PersonID.
CREATE TABLE IF NOT EXISTS ams_person (
  `PersonID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `AppAssignedCount` INT,
  `CompanyID` CHAR(36),
  `DirectoryServiceID` CHAR(36),
  `Disabled` TINYINT(1),
  `DistinguishedName` TEXT,
  `email` TEXT,
  `FName` TEXT,
  `FNMPUserIDCustomViews` TEXT,
  `IsAutoImported` TINYINT(1),
  `IsGroup` TINYINT(1),
  `LName` TEXT,
  `Location` TEXT,
  `Password` VARCHAR(255),
  `UserName` VARCHAR(255),
  `UserType` INT,
  PRIMARY KEY (`PersonID`)
);
CREATE TABLE IF NOT EXISTS ams_personrole (
  `PersonRoleID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `PersonID` CHAR(36),
  `RoleID` CHAR(36),
  PRIMARY KEY (`PersonRoleID`)
);
CREATE TABLE IF NOT EXISTS ams_policy (
  `ContractID` CHAR(36),
  `PolicyDocID` CHAR(36),
  `PolicyDocName` TEXT,
  `PolicyFileNameUNC` TEXT,
  `ShowInValidFiles` TINYINT(1)
);
CREATE TABLE IF NOT EXISTS ams_projectemails (
  `ProjectEmailsID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ContractID_` CHAR(36),
  `EventType` INT,
  `ExternalEmailId` CHAR(36),
  `PersonID_` CHAR(36),
  `RoleID_` CHAR(36),
  PRIMARY KEY (`ProjectEmailsID`)
);
CREATE TABLE IF NOT EXISTS ams_relatedapplications (
  `ApplicationID` CHAR(36),
  `Related_ApplicationId` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_reportroles (
  `guidReportID` CHAR(36),
  `RoleID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_reporttype (
  `reporttypeid` INT,
  `IsSystem` TINYINT(1)
);
CREATE TABLE IF NOT EXISTS ams_rolepermission (
  `PermissionID` INT,
  `RoleID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_roles (
  `RoleID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `CompanyID` CHAR(36),
  `IsSystem` INT,
  `RoleDesc` LONGTEXT,
  `RoleName` TEXT,
  `SCompanyID` CHAR(36),
  `SecLevel` INT,
  `Text` LONGTEXT,
  `Value` LONGTEXT,
  PRIMARY KEY (`RoleID`)
);
CREATE TABLE IF NOT EXISTS ams_servicecompanyjoin (
  `CompanyID` CHAR(36),
  `ServiceCompanyID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_settings (
  `SETTINGCODE` VARCHAR(100),
  `SETTINGOWNER` VARCHAR(100),
  `SETTINGVALUE` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_smsaccessaccounts (
  `AccessAccountInternalID` INT,
  `AdvertFlags` INT,
  `AdvertisementName` TEXT,
  `AdvertisementsFailed` TEXT,
  `AdvertisementsReceived` TEXT,
  `AdvID` CHAR(36),
  `AdvName` TEXT,
  `AssignedScheduleEnabled` TINYINT(1),
  `AssignedScheduleIsGMT` TINYINT(1),
  `AvailableAfter` TEXT,
  `CollectionName` TEXT,
  `ConnectionString` TEXT,
  `DbProvider` TEXT,
  `DisplayQualifiers` TEXT,
  `DistPoint` TEXT,
  `ExpirationTime` DATETIME,
  `ExpirationTimeEnabled` TINYINT(1),
  `ExpirationTimeIsGMT` TINYINT(1),
  `ExpiresAfter` TEXT,
  `Failed` TEXT,
  `Failures` TEXT,
  `IncludeSubCollection` TINYINT(1),
  `Installed` TEXT,
  `IsDirty` TINYINT(1),
  `LastCopied` TEXT,
  `MaxVersion` TEXT,
  `MinVersion` TEXT,
  `NALPath` LONGTEXT,
  `NALType` INT,
  `NetworkConnectionQualifiers` TEXT,
  `NetworkOSPath` LONGTEXT,
  `PackageData` LONGTEXT,
  `PackageInternalID_` INT,
  `Path` LONGTEXT,
  `PDFFile` TEXT,
  `PDFFileName` TEXT,
  `PDFID` CHAR(36),
  `PkgSourceFlag` INT,
  `PkgSourcePath` LONGTEXT,
  `Platform` TEXT,
  `PresentTime` DATETIME,
  `PresentTimeEnabled` TINYINT(1),
  `PresentTimeIsGMT` TINYINT(1),
  `Program` TEXT,
  `ProgramData` LONGTEXT,
  `ProgramErrors` TEXT,
  `ProgramsFailed` TEXT,
  `ProgramsStarted` TEXT,
  `ProgramsSucceeded` TEXT,
  `ProgramSuccess` TEXT,
  `Received` TEXT,
  `RequiredIconNames` TEXT,
  `ResourceType` INT,
  `Retrying` TEXT,
  `Site` TEXT,
  `SiteName` TEXT,
  `SourceNALPath` LONGTEXT,
  `SourceSite` TEXT,
  `SourceVersion` TEXT,
  `SrcVersion` TEXT,
  `subCollectionID` CHAR(36),
  `SummaryDate` DATETIME,
  `SupportedOperatingSystems` TEXT,
  `TargetCollection` TEXT,
  `Targeted` TEXT
);
CREATE TABLE IF NOT EXISTS ams_smsadvertisements (
  `AdvertFlags` INT,
  `AdvertisementName` TEXT,
  `AdvertisementsFailed` TEXT,
  `AdvertisementsReceived` TEXT,
  `AdvID` CHAR(36),
  `AdvName` TEXT,
  `AdvtInternalID` INT,
  `AssignedScheduleEnabled` TINYINT(1),
  `AssignedScheduleIsGMT` TINYINT(1),
  `AvailableAfter` TEXT,
  `CollectionName` TEXT,
  `ConnectionString` TEXT,
  `DbProvider` TEXT,
  `DisplayQualifiers` TEXT,
  `DistPoint` TEXT,
  `ExpirationTime` DATETIME,
  `ExpirationTimeEnabled` TINYINT(1),
  `ExpirationTimeIsGMT` TINYINT(1),
  `ExpiresAfter` TEXT,
  `Failed` TEXT,
  `Failures` TEXT,
  `IncludeSubCollection` TINYINT(1),
  `Installed` TEXT,
  `IsDirty` TINYINT(1),
  `LastCopied` TEXT,
  `MaxVersion` TEXT,
  `MinVersion` TEXT,
  `NALPath` LONGTEXT,
  `NALType` INT,
  `NetworkConnectionQualifiers` TEXT,
  `NetworkOSPath` LONGTEXT,
  `PackageData` LONGTEXT,
  `PackageInternalID_` INT,
  `Path` LONGTEXT,
  `PDFFile` TEXT,
  `PDFFileName` TEXT,
  `PDFID` CHAR(36),
  `PkgSourceFlag` INT,
  `PkgSourcePath` LONGTEXT,
  `Platform` TEXT,
  `PresentTime` DATETIME,
  `PresentTimeEnabled` TINYINT(1),
  `PresentTimeIsGMT` TINYINT(1),
  `Program` TEXT,
  `ProgramData` LONGTEXT,
  `ProgramErrors` TEXT,
  `ProgramsFailed` TEXT,
  `ProgramsStarted` TEXT,
  `ProgramsSucceeded` TEXT,
  `ProgramSuccess` TEXT,
  `Received` TEXT,
  `RequiredIconNames` TEXT,
  `ResourceType` INT,
  `Retrying` TEXT,
  `Site` TEXT,
  `SiteName` TEXT,
  `SMSAdvtID` INT,
  `SourceNALPath` LONGTEXT,
  `SourceSite` TEXT,
  `SourceVersion` TEXT,
  `SrcVersion` TEXT,
  `subCollectionID` CHAR(36),
  `SummaryDate` DATETIME,
  `SupportedOperatingSystems` TEXT,
  `TargetCollection` TEXT,
  `Targeted` TEXT
);
CREATE TABLE IF NOT EXISTS ams_smsdistributionpoints (
  `DistPointInternalID` INT,
  `IsDeleted` TINYINT(1),
  `IsDirty` TINYINT(1),
  `PackageInternalID_` INT,
  `ServerNALPath` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_smspackageproperties (
  `AdvertFlags` INT,
  `AdvertisementName` TEXT,
  `AdvertisementsFailed` TEXT,
  `AdvertisementsReceived` TEXT,
  `AdvID` CHAR(36),
  `AdvName` TEXT,
  `AppCatalogID_` CHAR(36),
  `AssignedScheduleEnabled` TINYINT(1),
  `AssignedScheduleIsGMT` TINYINT(1),
  `AvailableAfter` TEXT,
  `CollectionName` TEXT,
  `ConnectionString` TEXT,
  `DbProvider` TEXT,
  `Description` LONGTEXT,
  `DisplayQualifiers` TEXT,
  `DistPoint` TEXT,
  `ExpirationTime` DATETIME,
  `ExpirationTimeEnabled` TINYINT(1),
  `ExpirationTimeIsGMT` TINYINT(1),
  `ExpiresAfter` TEXT,
  `Failed` TEXT,
  `Failures` TEXT,
  `ForcedDisconnectDelay` INT,
  `ForcedDisconnectEnabled` TINYINT(1),
  `ForcedDisconnectNumRetries` INT,
  `Icon` LONGBLOB,
  `IconSize` INT,
  `IgnoreAddressSchedule` TEXT,
  `IncludeSubCollection` TINYINT(1),
  `Installed` TEXT,
  `Language` TEXT,
  `LastCopied` TEXT,
  `Manufacturer` TEXT,
  `MaxVersion` TEXT,
  `MIFFilename` TEXT,
  `MIFName` TEXT,
  `MIFPublisher` TEXT,
  `MIFVersion` TEXT,
  `MinVersion` TEXT,
  `NALPath` LONGTEXT,
  `NALType` INT,
  `Name` TEXT,
  `NetworkConnectionQualifiers` TEXT,
  `NetworkOSPath` LONGTEXT,
  `PackageData` LONGTEXT,
  `PackageInternalID` INT,
  `Path` LONGTEXT,
  `PDFFile` TEXT,
  `PDFFileName` TEXT,
  `PDFID` CHAR(36),
  `PkgFlags` INT,
  `PkgSourceFlag` INT,
  `PkgSourcePath` LONGTEXT,
  `Platform` TEXT,
  `PreferredAddressType` INT,
  `PresentTime` DATETIME,
  `PresentTimeEnabled` TINYINT(1),
  `PresentTimeIsGMT` TINYINT(1),
  `Priority` INT,
  `Program` TEXT,
  `ProgramData` LONGTEXT,
  `ProgramErrors` TEXT,
  `ProgramsFailed` TEXT,
  `ProgramsStarted` TEXT,
  `ProgramsSucceeded` TEXT,
  `ProgramSuccess` TEXT,
  `Received` TEXT,
  `RefreshPkgSourceFlag` TEXT,
  `RequiredIconNames` TEXT,
  `ResourceType` INT,
  `Retrying` TEXT,
  `ShareName` TEXT,
  `ShareType` INT,
  `Site` TEXT,
  `SiteName` TEXT,
  `SMSPackageID` INT,
  `SourceNALPath` LONGTEXT,
  `SourceSite` TEXT,
  `SourceVersion` TEXT,
  `SrcVersion` TEXT,
  `subCollectionID` CHAR(36),
  `SummaryDate` DATETIME,
  `SupportedOperatingSystems` TEXT,
  `TargetCollection` TEXT,
  `Targeted` TEXT,
  `Version` TEXT
);
CREATE TABLE IF NOT EXISTS ams_smsprogramosdetails (
  `OSDisplayText` LONGTEXT,
  `ProgramInternalID_` INT
);
CREATE TABLE IF NOT EXISTS ams_smsprograms (
  `AdvertFlags` INT,
  `AdvertisementName` TEXT,
  `AdvertisementsFailed` TEXT,
  `AdvertisementsReceived` TEXT,
  `AdvID` CHAR(36),
  `AdvName` TEXT,
  `AssignedScheduleEnabled` TINYINT(1),
  `AssignedScheduleIsGMT` TINYINT(1),
  `AvailableAfter` TEXT,
  `CollectionName` TEXT,
  `CommandLine` TEXT,
  `Comment` LONGTEXT,
  `ConnectionString` TEXT,
  `DbProvider` TEXT,
  `DependentProgram` TEXT,
  `Description` LONGTEXT,
  `DiskSpaceReq` TEXT,
  `DisplayQualifiers` TEXT,
  `DistPoint` TEXT,
  `DriveLetter` TEXT,
  `Duration` INT,
  `ExpirationTime` DATETIME,
  `ExpirationTimeEnabled` TINYINT(1),
  `ExpirationTimeIsGMT` TINYINT(1),
  `ExpiresAfter` TEXT,
  `Failed` TEXT,
  `Failures` TEXT,
  `Icon` LONGBLOB,
  `IconSize` INT,
  `IncludeSubCollection` TINYINT(1),
  `Installed` TEXT,
  `IsDeleted` TINYINT(1),
  `IsDirty` TINYINT(1),
  `LastCopied` TEXT,
  `MaxVersion` TEXT,
  `MinVersion` TEXT,
  `NALPath` LONGTEXT,
  `NALType` INT,
  `NetworkConnectionQualifiers` TEXT,
  `NetworkOSPath` LONGTEXT,
  `PackageData` LONGTEXT,
  `PackageInternalID_` INT,
  `Path` LONGTEXT,
  `PDFFile` TEXT,
  `PDFFileName` TEXT,
  `PDFID` CHAR(36),
  `PkgSourceFlag` INT,
  `PkgSourcePath` LONGTEXT,
  `Platform` TEXT,
  `PresentTime` DATETIME,
  `PresentTimeEnabled` TINYINT(1),
  `PresentTimeIsGMT` TINYINT(1),
  `Program` TEXT,
  `ProgramData` LONGTEXT,
  `ProgramErrors` TEXT,
  `ProgramFlags` INT,
  `ProgramInternalID` INT,
  `ProgramName` TEXT,
  `ProgramsFailed` TEXT,
  `ProgramsStarted` TEXT,
  `ProgramsSucceeded` TEXT,
  `ProgramSuccess` TEXT,
  `Received` TEXT,
  `RemovalKey` TEXT,
  `RequiredIconNames` TEXT,
  `Requirements` TEXT,
  `ResourceType` INT,
  `Retrying` TEXT,
  `Site` TEXT,
  `SiteName` TEXT,
  `SourceNALPath` LONGTEXT,
  `SourceSite` TEXT,
  `SourceVersion` TEXT,
  `SrcVersion` TEXT,
  `subCollectionID` CHAR(36),
  `SummaryDate` DATETIME,
  `SupportedOperatingSystems` TEXT,
  `TargetCollection` TEXT,
  `Targeted` TEXT,
  `WorkingDirectory` TEXT
);
CREATE TABLE IF NOT EXISTS ams_subscribers (
  `SubscriberID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ExternalEmailID_` CHAR(36),
  `PersonID_` CHAR(36),
  `RoleID_` CHAR(36),
  PRIMARY KEY (`SubscriberID`)
);
CREATE TABLE IF NOT EXISTS ams_systemuser (
  `SystemUserID` INT,
  `DomainName` TEXT,
  `Password` TEXT,
  `UserName` TEXT
);
CREATE TABLE IF NOT EXISTS ams_tasks (
  `TaskID` INT NOT NULL AUTO_INCREMENT,
  `Parent` INT,
  `TaskName` TEXT,
  PRIMARY KEY (`TaskID`)
);
CREATE TABLE IF NOT EXISTS ams_templateemails (
  `EventType` INT,
  `ExternalEmailId` CHAR(36),
  `PersonID_` CHAR(36),
  `RoleID_` CHAR(36),
  `TemplateID_` CHAR(36),
  `TemplateEmailID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_templaterole (
  `TemplateRoleID` CHAR(36),
  `ItemID` CHAR(36),
  `TemplateID` CHAR(36),
  `MajorMinorType` INT,
  `DataWFType` INT,
  `RoleID` CHAR(36),
  `Permission` VARCHAR(10),
  `EventType` INT,
  `PersonID_` CHAR(36),
  `NotificationObject` TEXT,
  `PersonID` CHAR(36),
  `Text` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_templates (
  `TemplateID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `AppAssignedCount` INT,
  `chJoin` TEXT,
  `chVirtualField` TEXT,
  `chVirtualTable` TEXT,
  `constraint_keys` TEXT,
  `constraint_type` INT,
  `CopiedTemplateID` CHAR(36),
  `CreateDate` DATETIME,
  `DataMajorCnt` INT,
  `DefaultConnectionString` TEXT,
  `EndTime` DATETIME,
  `FNMPUserIDCustomViews` TEXT,
  `IsGlobal` TINYINT(1),
  `IsInUse` TINYINT(1),
  `ItemId` CHAR(36),
  `LastUpdate` DATETIME,
  `OriginalTemplateID` CHAR(36),
  `PhaseSortOrder` INT,
  `ReportStoredProcPrefix` TEXT,
  `RiskStatus` INT,
  `SCompanyID` CHAR(36),
  `SLA` TEXT,
  `SLAStatus` INT,
  `SPPrefixName` TEXT,
  `status` INT DEFAULT 0,
  `TemplateFilePathURL` LONGTEXT,
  `TemplateName` TEXT,
  `TemplateType` INT,
  `Text` LONGTEXT,
  `UpdatedBy` CHAR(36),
  `UserType` INT,
  `Value` LONGTEXT,
  `WFAdvancedTemplate` TEXT,
  `WFCompletedTemplate` TEXT,
  `WFMajorCnt` INT,
  `WFRollbackTemplate` TEXT,
  `WFStepEditTemplate` TEXT,
  PRIMARY KEY (`TemplateID`)
);
CREATE TABLE IF NOT EXISTS ams_timeoff (
  `TimeOffID` INT NOT NULL AUTO_INCREMENT,
  `PersonID` CHAR(36),
  `BeginDate` DATETIME,
  `EndDate` DATETIME,
  `Description` LONGTEXT,
  `LastUpdatedByID` CHAR(36),
  `LastUpdatedDate` DATETIME,
  PRIMARY KEY (`TimeOffID`)
);
CREATE TABLE IF NOT EXISTS ams_uploadedfiles (
  `FileID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `ApplicationId` CHAR(36),
  `CLIENTFILEPATH` LONGTEXT,
  `Dataminoritemid` CHAR(36),
  `FILESIZE` BIGINT,
  `FILETYPE` INT,
  `ServerFilePath` LONGTEXT,
  `ShowInValidFiles` TINYINT(1),
  `STATUS` INT,
  `UPLOADDATE` DATETIME,
  `USERID` CHAR(36),
  PRIMARY KEY (`FileID`)
);
CREATE TABLE IF NOT EXISTS ams_usergridlayout (
  `ID` CHAR(36),
  `PersonID` CHAR(36),
  `GridName` VARCHAR(255),
  `GridLayout` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ams_validationexpression (
  `ValidationKey` VARCHAR(255) NOT NULL,
  `Expression` LONGTEXT,
  `Message` LONGTEXT,
  `ValidationType` INT,
  `Required` TINYINT(1),
  PRIMARY KEY (`ValidationKey`)
);
CREATE TABLE IF NOT EXISTS ams_wfcommentshistory (
  `ApplicationId` CHAR(36),
  `Comment` LONGTEXT,
  `CommentId` CHAR(36),
  `CreateDate` DATETIME,
  `EmailComments` LONGTEXT,
  `EmailRecipients` TEXT,
  `OldComment` LONGTEXT,
  `PageIdx` INT,
  `WFMinorItemID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_wfmajoritemtpl (
  `WFMajorItemID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `TemplateID` CHAR(36),
  `WFMajorItemName` TEXT,
  `WFMajorItemType` INT,
  `WFMinorCnt` INT,
  `SortOrder` INT,
  `ASWorkflowID` INT,
  `PreviousItemID` CHAR(36),
  `NextItemID` CHAR(36),
  `nLinkToBranch` INT,
  `nLinkToMerge` INT,
  `selectionValue` LONGTEXT,
  PRIMARY KEY (`WFMajorItemID`)
);
CREATE TABLE IF NOT EXISTS ams_wfminoritemdetails (
  `WFDetailValue` LONGTEXT,
  `WFMinorDetailId` CHAR(36),
  `WFMinorItemID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS ams_wfminoritemtpl (
  `WFMinorItemID` CHAR(36) NOT NULL DEFAULT (UUID()),
  `WFMajorItemID` CHAR(36),
  `WFMinorItemDesc` LONGTEXT,
  `WFMinorItemType` INT,
  `PopupFileNameURL` LONGTEXT,
  `PopupWindowHeight` INT,
  `PopupWindowWidth` INT,
  `Required` TINYINT(1),
  `SortOrder` INT,
  `TimeSpentIncrement` INT,
  `SendNoticeSC` TINYINT(1),
  `SendNoticeCustomer` TINYINT(1),
  `WFDataMajorItem` CHAR(36),
  `ConditionStatus` INT,
  `PreviousItemID` CHAR(36),
  `NextItemID` CHAR(36),
  `ConditionItemID` CHAR(36),
  `SelectionValue` LONGTEXT,
  `EmailStepComplete` TINYINT(1),
  `EmailRollback` TINYINT(1),
  `EmailEdit` TINYINT(1),
  `EmailStepCompleted` TINYINT(1),
  `TrackSLA` TINYINT(1),
  `App` TEXT,
  `DuePeriod` INT,
  `EmailTemplateIdEdit` CHAR(36),
  `EmailTemplateIdRollback` CHAR(36),
  `EmailTemplateIdStepComplete` CHAR(36),
  `EmailTemplateIdStepCompleted` CHAR(36),
  `Item` TEXT,
  `LimitToAssingedUsers` TINYINT(1),
  `PreferredRoleToNotify` TEXT,
  `RiskPeriod` INT,
  `TrackStepSLA` TINYINT(1),
  PRIMARY KEY (`WFMinorItemID`)
);
CREATE TABLE IF NOT EXISTS ams_wfminorsteproles (
  `roleid` CHAR(36),
  `WFMinorItemID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS asamsappregistrations (
  `AMSAppGUID` CHAR(36),
  `AMSAppName` TEXT,
  `AMSAppOtherDetails` LONGTEXT,
  `AMSAppVersion` TEXT,
  `DateRegistered` DATETIME DEFAULT CURRENT_TIMESTAMP,
  `PkgRowID_` INT
);
CREATE TABLE IF NOT EXISTS asamsworkflowprojects (
  `AMSAppGUID_` CHAR(36),
  `AMSWFMjrItemGUID_` CHAR(36),
  `ASProjectID_` INT
);
CREATE TABLE IF NOT EXISTS ascmpackageflags (
  `FileExtension` TEXT,
  `OID` INT,
  `ShortDescription` LONGTEXT
);
CREATE TABLE IF NOT EXISTS ascmsupportedpackagetypes (
  `FileExtension` TEXT,
  `OID` INT,
  `PackageTypeDescription` LONGTEXT,
  `PluginType` INT
);
CREATE TABLE IF NOT EXISTS association (
  `UserName` VARCHAR(255)
);
CREATE TABLE IF NOT EXISTS assupportedos (
  `Architecture` TEXT,
  `Name` TEXT,
  `OID` INT
);
CREATE TABLE IF NOT EXISTS astestassessment (
  `AppCompat` TEXT,
  `Conflicts` TEXT,
  `GroupID` INT,
  `Quality` TEXT,
  `RemoteDesktop` TEXT,
  `Virtualization` TEXT,
  `WebApp` TEXT
);
CREATE TABLE IF NOT EXISTS authorization (
  `UserName` VARCHAR(255)
);
CREATE TABLE IF NOT EXISTS cssysconnectioninfo (
  `Name` TEXT,
  `PageIdx` INT,
  `RowID` INT,
  `Server` TEXT
);
CREATE TABLE IF NOT EXISTS cssysconnectionplugin (
  `ConnectionRowID` INT,
  `PluginRowID` INT
);
CREATE TABLE IF NOT EXISTS cssysextendedattributeschema (
  `Caption` TEXT,
  `DefaultFileExtension` TEXT,
  `DefaultValue` LONGTEXT,
  `FileFilter` TEXT,
  `HelpText` LONGTEXT,
  `Name` TEXT,
  `Type` INT
);
CREATE TABLE IF NOT EXISTS cssysschemainfo (
  `SchemaVersion` TEXT
);
CREATE TABLE IF NOT EXISTS cstblconflictresults (
  `ACERule` TEXT,
  `DisplayString` TEXT,
  `PkgRowID_` INT,
  `State` TINYINT(1)
);
CREATE TABLE IF NOT EXISTS cstblgrouppackages (
  `MEMBERGROUPCODE` INT,
  `ParentGroupCode` INT,
  `PkgRowID_` INT
);
CREATE TABLE IF NOT EXISTS cstblgroups (
  `GroupName` TEXT,
  `NumPackages` TEXT,
  `NumPackagesWithConflicts` TEXT,
  `NumSubGroups` TEXT,
  `Properties` INT,
  `RowID` INT
);
CREATE TABLE IF NOT EXISTS cstblpackage (
  `RowID` INT NOT NULL AUTO_INCREMENT,
  `DisplayedProductName` TEXT,
  `FileName` TEXT,
  `Flags` INT,
  `ImportDate` DATETIME,
  `Manufacturer` TEXT,
  `OriginalMsiFileName` TEXT,
  `PkgType` INT,
  `ProductName` TEXT,
  `ProductVersion` TEXT,
  `PackageApplicationName` TEXT,
  `PackageTypeDescription` TEXT,
  `NumConflicts` INT,
  `PackageCode` VARCHAR(64),
  PRIMARY KEY (`RowID`)
);
CREATE TABLE IF NOT EXISTS cstblvalidationresults (
  `ErrorString` TEXT,
  `ICERule` TEXT,
  `PkgRowID_` INT,
  `Severity` INT
);
CREATE TABLE IF NOT EXISTS dar_applicationnoteshistory (
  `EvidenceID` INT,
  `Notes` LONGTEXT,
  `PersonID` CHAR(36),
  `SoftwareTitleID` INT,
  `Updated` DATETIME(3) DEFAULT CURRENT_TIMESTAMP(3)
);
CREATE TABLE IF NOT EXISTS dar_applicationsstate (
  `EvidenceID` INT,
  `Notes` LONGTEXT,
  `SoftwareTitleID` INT,
  `OwnerID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS dar_blacklistapps (
  `BlackListId` CHAR(36),
  `EvidenceID` INT,
  `LastUpdated` DATETIME,
  `SoftwareTitleID` INT,
  `UpdatedBy` CHAR(36)
);
-- DARIntegrationService.SaveBlackList inserts by position in this column order.
CREATE TABLE IF NOT EXISTS dar_blacklists (
  `BlackListId` CHAR(36) NOT NULL,
  `Name` VARCHAR(255),
  `CreatedDate` DATETIME,
  `LastUpdated` DATETIME,
  `UpdatedBy` CHAR(36),
  `Active` TINYINT(1),
  PRIMARY KEY (`BlackListId`)
);
CREATE TABLE IF NOT EXISTS dar_enums (
  `AppCompatStatus` INT,
  `EnumCode` INT,
  `EnumDescription` LONGTEXT,
  `EnumType` VARCHAR(100),
  `RemoteDesktopStatus` INT,
  `VirtReadyStatus` INT
);
CREATE TABLE IF NOT EXISTS dar_fnmsapplicationblacklistview (
  `AppName` TEXT,
  `Category` TEXT,
  `ClassificationLocalized` TEXT,
  `Edition` TEXT,
  `EvidenceID` INT,
  `GroupID` INT,
  `GroupName` TEXT,
  `GroupTypeLocalized` TEXT,
  `MachineName` TEXT,
  `Name` TEXT,
  `Product` TEXT,
  `Publisher` TEXT,
  `SoftwareTitleID` INT,
  `username` TEXT,
  `Version` TEXT,
  `VersionAge` TEXT,
  `VersionWeight` INT
);
CREATE TABLE IF NOT EXISTS dar_fnmsapplicationview (
  `AppName` TEXT,
  `Category` TEXT,
  `ClassificationLocalized` TEXT,
  `Comments` LONGTEXT,
  `Edition` TEXT,
  `EvidenceID` INT,
  `ExtendedSupportUntil` TEXT,
  `Name` TEXT,
  `Product` TEXT,
  `Publisher` TEXT,
  `ReleaseDate` DATETIME,
  `SoftwareTitleID` INT,
  `SupportedUntil` TEXT,
  `Version` TEXT,
  `VersionAge` TEXT,
  `VersionWeight` INT,
  `Classification` TEXT,
  `FamilyID` INT,
  `GroupID` INT,
  `Licensed` TEXT,
  `MachinesUsageInAllData` INT,
  `UserUsageInAllData` INT,
  `WelrotecID` INT,
  `AppCompat` INT,
  `VirtReady` INT,
  `RemoteDesktop` INT
);
CREATE TABLE IF NOT EXISTS dar_fnmsdevice (
  `DeviceID` INT,
  `DeviceName` TEXT,
  `OperatingSystem` TEXT,
  `ServicePack` TEXT,
  `CalculatedUser` TEXT,
  `ProcessorType` TEXT,
  `RAM_GB` DOUBLE,
  `Manufacturer` TEXT,
  `LastLoggedInUser` TEXT,
  `LastInventoryDate` DATETIME
);
CREATE TABLE IF NOT EXISTS dar_fnmsdeviceview (
  `AssignedUser` TEXT,
  `CalculatedUser` TEXT,
  `DeviceID` INT,
  `DeviceName` TEXT,
  `DeviceType` INT,
  `LastInventoryDate` DATETIME,
  `LinkedAsset` TEXT,
  `Manufacturer` TEXT,
  `Model` TEXT,
  `OperatingSystem` TEXT,
  `RAM_GB` TEXT,
  `SerialNumber` INT,
  `ServicePack` TEXT,
  `Status` INT,
  `VMName` TEXT,
  `VMType` INT
);
CREATE TABLE IF NOT EXISTS dar_fnmsgroupview (
  `GroupID` INT,
  `GroupName` TEXT,
  `GroupType` INT,
  `GroupTypeLocalized` TEXT
);
CREATE TABLE IF NOT EXISTS dar_fnmsuser (
  `UserID` INT,
  `FullName` TEXT,
  `AccountName` TEXT
);
CREATE TABLE IF NOT EXISTS dar_fnmsuserview (
  `AccountName` TEXT,
  `DomainName` TEXT,
  `Email` TEXT,
  `EmployeeID` INT,
  `FullName` TEXT,
  `JobTitle` TEXT,
  `Location` TEXT,
  `USerID` INT
);
CREATE TABLE IF NOT EXISTS dar_oscompattestsview (
  `Name` TEXT,
  `TestSet` TEXT
);
CREATE TABLE IF NOT EXISTS dar_owners (
  `OwnerFName` TEXT,
  `OwnerID` CHAR(36),
  `OwnerLName` TEXT
);
CREATE TABLE IF NOT EXISTS dar_packagetypesview (
  `FileExtension` TEXT,
  `Flag` TEXT,
  `LongDescription` LONGTEXT
);
CREATE TABLE IF NOT EXISTS dar_projectapplicationsstate (
  `applicationid` CHAR(36),
  `EvidenceID` INT,
  `Locked` TINYINT(1),
  `ProjectID` CHAR(36),
  `SoftwareTitleID` INT,
  `SelectedActionID` INT,
  `OwnerID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS dar_projectblacklistid (
  `BlacklistID` CHAR(36),
  `projectid` CHAR(36)
);
CREATE TABLE IF NOT EXISTS dar_projectdevices (
  `DeviceID` INT,
  `ProjectID` CHAR(36),
  `SoftwareTitleID` INT,
  `EvidenceID` INT
);
CREATE TABLE IF NOT EXISTS dar_projectfilterid (
  `EvidenceID` INT,
  `GroupID` INT,
  `ProjectID` CHAR(36),
  `UID1` TEXT
);
CREATE TABLE IF NOT EXISTS dar_projectfiltertype (
  `ProjectID` CHAR(36),
  `UID` INT
);
CREATE TABLE IF NOT EXISTS dar_projectostype (
  `OSType` INT,
  `ProjectID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS dar_projectpackagetype (
  `PackageType` INT,
  `ProjectID` CHAR(36)
);
CREATE TABLE IF NOT EXISTS dar_projectstatus (
  `LastSync` TEXT,
  `NoOfWorkFlows` TEXT,
  `ProjectID` CHAR(36),
  `RationalizationStatus` INT
);
CREATE TABLE IF NOT EXISTS dar_projectusageview (
  `EvidenceID` INT,
  `ProjectID` CHAR(36),
  `SoftwareTitleID` INT,
  `UsageLastSixMonths` TEXT,
  `UsageLastThreeMonths` TEXT,
  `UsageLastTwelveMonths` TEXT
);
CREATE TABLE IF NOT EXISTS dar_projectusers (
  `UserID` INT,
  `ProjectID` CHAR(36),
  `SoftwareTitleID` INT,
  `EvidenceID` INT
);
CREATE TABLE IF NOT EXISTS dar_usageview (
  `EvidenceID` INT,
  `ProjectID` CHAR(36),
  `SoftwareTitleID` INT,
  `UsageLastSixMonths` TEXT,
  `UsageLastThreeMonths` TEXT,
  `UsageLastTwelveMonths` TEXT
);
CREATE TABLE IF NOT EXISTS sysmanagedcatalog (
  `Url` LONGTEXT
);
CREATE TABLE IF NOT EXISTS wftbltemplates (
  `TemplateID` INT NOT NULL,
  `Name` VARCHAR(255),
  `Description` LONGTEXT,
  `Children` TEXT
);
CREATE TABLE IF NOT EXISTS wftbltemplatetasks (
  `CommandLineID` INT,
  `TemplateID` INT,
  `TaskID` INT,
  `Description` TEXT,
  `ParentTaskID` INT,
  `TaskType` INT,
  `ToolID` INT,
  `HelpFile` TEXT,
  `Arguments` TEXT,
  `Notes` TEXT,
  `Children` INT
);
CREATE TABLE IF NOT EXISTS wftbltemplateworkflow (
  `TemplateID` INT,
  `TaskID` INT,
  `NextTaskID` INT
);
CREATE TABLE IF NOT EXISTS wftbluserworkflows (
  `WorkflowID` INT NOT NULL AUTO_INCREMENT,
  `Children` TEXT,
  `DateCreated` INT,
  `Description` LONGTEXT,
  `Name` TEXT,
  `OutputDir` TEXT,
  `OutputFileName` TEXT,
  `SourcePackage` TEXT,
  `UserID` INT,
  `UserName` TEXT,
  PRIMARY KEY (`WorkflowID`)
);
CREATE TABLE IF NOT EXISTS wftblworkflowtasks (
  `Arguments` TEXT,
  `Children` TEXT,
  `CommandLineID` INT,
  `DateCompleted` INT,
  `Description` LONGTEXT,
  `HelpFile` TEXT,
  `IsCompleted` TINYINT(1),
  `Notes` LONGTEXT,
  `ParentTaskID` INT,
  `Status` INT,
  `TaskID` INT,
  `TaskType` INT,
  `TemplateTaskID` INT,
  `ToolID` INT,
  `WorkflowID` INT
);

-- Tables the code names that the query scan above did not give columns for.
CREATE TABLE IF NOT EXISTS ams_roletypetasks (`RoleTypeID` VARCHAR(50), `TaskID` INT);
CREATE TABLE IF NOT EXISTS ams_knowledgecore (`ApplicationID` CHAR(36), `KnowledgeText` LONGTEXT);
CREATE TABLE IF NOT EXISTS ams_appasgnrpt (`ApplicationID` CHAR(36), `PersonID` CHAR(36), `RoleID` CHAR(36));
CREATE TABLE IF NOT EXISTS dar_fnmsinstalledsoftware (`SoftwareTitleID` INT, `EvidenceID` INT, `UserID` INT, `DeviceID` INT);
CREATE TABLE IF NOT EXISTS wftblcommandlines (`CommandLineID` INT, `CommandLine` LONGTEXT, `ToolID` INT);

-- Views
-- DAR: the applications of the FlexNet Manager data (dar_fnmsapplicationview holds what FNMS gives) with their DAR notes/owner,
-- and a rationalization project's applications with the project's state of each (action, request, lock),
-- its sample's and the last twelve months' usage, and its owner's name
CREATE OR REPLACE VIEW dar_applicationsview AS
  SELECT f.SoftwareTitleID, f.EvidenceID, f.Name, f.Product, f.Publisher, f.Version, f.VersionWeight, f.VersionAge, f.Category,
         IFNULL(f.Classification, f.ClassificationLocalized) AS Classification, f.Comments, f.ReleaseDate, f.SupportedUntil, f.ExtendedSupportUntil,
         f.FamilyID, f.GroupID, f.Licensed, f.MachinesUsageInAllData, f.UserUsageInAllData, f.WelrotecID, f.AppCompat, f.VirtReady, f.RemoteDesktop,
         st.Notes, st.OwnerID
  FROM dar_fnmsapplicationview f
  LEFT JOIN dar_applicationsstate st ON st.SoftwareTitleID = f.SoftwareTitleID AND st.EvidenceID = f.EvidenceID;
CREATE OR REPLACE VIEW dar_projectapplicationsview AS
  SELECT s.ProjectID, s.SoftwareTitleID, s.EvidenceID, s.ApplicationID, s.SelectedActionID, e.EnumDescription AS SelectedAction, s.Locked,
         a.Name, a.Product, a.Publisher, a.Version, a.VersionWeight, a.VersionAge, a.Classification, a.WelrotecID, a.AppCompat, a.VirtReady,
         a.RemoteDesktop, a.Notes, IFNULL(s.OwnerID, a.OwnerID) AS OwnerID, a.GroupID, a.ReleaseDate, a.SupportedUntil, a.ExtendedSupportUntil,
         a.Category, a.Licensed, a.MachinesUsageInAllData, a.UserUsageInAllData AS UsersUsageInAllData,
         (SELECT COUNT(DISTINCT d.DeviceID) FROM dar_projectdevices d WHERE d.ProjectID = s.ProjectID AND d.SoftwareTitleID = s.SoftwareTitleID AND d.EvidenceID = s.EvidenceID) AS MachinesUsageInSampleGroup,
         (SELECT COUNT(DISTINCT u.UserID) FROM dar_projectusers u WHERE u.ProjectID = s.ProjectID AND u.SoftwareTitleID = s.SoftwareTitleID AND u.EvidenceID = s.EvidenceID) AS UsersUsageInSampleGroup,
         (SELECT MAX(pu.UsageLastTwelveMonths) FROM dar_projectusageview pu WHERE pu.ProjectID = s.ProjectID AND pu.SoftwareTitleID = s.SoftwareTitleID AND pu.EvidenceID = s.EvidenceID) AS `Usage`,
         TRIM(CONCAT(IFNULL(o.OwnerFName, ''), ' ', IFNULL(o.OwnerLName, ''))) AS Owner
  FROM dar_projectapplicationsstate s
  LEFT JOIN dar_applicationsview a ON a.SoftwareTitleID = s.SoftwareTitleID AND a.EvidenceID = s.EvidenceID
  LEFT JOIN dar_enums e ON e.EnumType = 'AIR_Actions' AND e.EnumCode = s.SelectedActionID
  LEFT JOIN dar_owners o ON o.OwnerID = IFNULL(s.OwnerID, a.OwnerID);
-- SQL Server's master.dbo.sysprocesses and DB_NAME(), as AMS_FUNCTION asks them for the current database's name
CREATE OR REPLACE VIEW sysprocesses AS SELECT CONNECTION_ID() AS spid, 1 AS dbid;
-- each phase of a request and when it (last) began: audit WFPhase_Begin (500) of its item, else the item's creation
CREATE OR REPLACE VIEW vwApplicationPhaseState AS
  SELECT ai.ApplicationID, ai.ItemID AS WFMajorItemID,
         COALESCE((SELECT MAX(t.ChangedDate) FROM ams_audittrail t WHERE t.AuditTablePK = ai.ApplicationItemID AND t.AuditTypeCode = 500),
                  MIN(ai.CreateDate), MIN(a.UploadDate)) AS StartTime
  FROM ams_applicationitem ai JOIN ams_application a ON a.ApplicationID = ai.ApplicationID
  JOIN ams_wfmajoritemtpl m ON m.WFMajorItemID = ai.ItemID
  GROUP BY ai.ApplicationID, ai.ItemID;
CREATE OR REPLACE VIEW vwAppAssignedUsers AS
  SELECT a.ApplicationID AS ApplicationId,
    (SELECT GROUP_CONCAT(DISTINCT p.UserName ORDER BY p.UserName SEPARATOR ', ') FROM ams_appassignments t JOIN ams_person p ON p.PersonID = t.PersonID
      WHERE t.ApplicationID = a.ApplicationID) AS UserName
  FROM ams_application a;

DELIMITER $$
CREATE OR REPLACE FUNCTION db_name(p_dbid INT) RETURNS VARCHAR(64) DETERMINISTIC RETURN DATABASE()$$
-- Percent of a request's workflow steps that are done (submitted).
CREATE OR REPLACE FUNCTION fn_workflowprogress(p_ApplicationID CHAR(36)) RETURNS INT READS SQL DATA
BEGIN
  DECLARE total INT; DECLARE done INT;
  SELECT COUNT(*), SUM(IFNULL(ai.SubmitBool, 0) = 1) INTO total, done
    FROM ams_applicationitem ai JOIN ams_wfminoritemtpl s ON s.WFMinorItemID = ai.ItemID WHERE ai.ApplicationID = p_ApplicationID;
  IF total = 0 THEN RETURN 0; END IF;
  RETURN FLOOR(100 * done / total);
END$$

CREATE OR REPLACE PROCEDURE sp_ams_GetAllRoles() SELECT * FROM ams_roles ORDER BY RoleName$$
CREATE OR REPLACE PROCEDURE sp_ams_GetAllPerson() SELECT * FROM ams_person ORDER BY UserName$$
CREATE OR REPLACE PROCEDURE sp_ams_GetAllPersonByRole(p_RoleID CHAR(36))
  SELECT p.* FROM ams_person p JOIN ams_personrole pr ON pr.PersonID = p.PersonID WHERE pr.RoleID = p_RoleID ORDER BY p.UserName$$
CREATE OR REPLACE PROCEDURE sp_ams_InsertApprovalTemplate(p_ApprovalTemplateID CHAR(36), p_TaskName TEXT, p_Type INT, p_AllowOverride TINYINT(1))
  INSERT INTO ams_approvaltemplate (ApprovalTemplateID, Name, Type, AllowOverride) VALUES (p_ApprovalTemplateID, p_TaskName, p_Type, p_AllowOverride)$$
CREATE OR REPLACE PROCEDURE sp_ams_InsertIntoApproverInTemplate(p_ApprovalTemplateID CHAR(36), p_PersonID CHAR(36), p_RoleID CHAR(36))
  INSERT INTO ams_approversintemplate (ApproversInTemplateID, ApprovalTemplateID_, PersonID_, RoleID_)
  VALUES (UUID(), p_ApprovalTemplateID, NULLIF(p_PersonID, ''), NULLIF(p_RoleID, ''))$$
CREATE OR REPLACE PROCEDURE sp_ams_GetApproversInTemplateByApprovalTemplateID(p_ApprovalTemplateID CHAR(36))
  SELECT ait.*, p.UserName, r.RoleName FROM ams_approversintemplate ait
    LEFT JOIN ams_person p ON p.PersonID = ait.PersonID_ LEFT JOIN ams_roles r ON r.RoleID = ait.RoleID_
  WHERE ait.ApprovalTemplateID_ = p_ApprovalTemplateID$$
-- the approval task (ApplicationItemApprovalID) of a request's step
CREATE OR REPLACE PROCEDURE sp_ams_GetApprovalTaskByApplicationItem(p_ApplicationItemID CHAR(36))
  SELECT ApplicationItemApprovalID FROM ams_applicationitemapproval WHERE ApplicationItemID_ = p_ApplicationItemID LIMIT 1$$
CREATE OR REPLACE PROCEDURE sp_ams_GetApprovers(p_ApprovalTaskID CHAR(36))
  SELECT a.*, p.UserName FROM ams_applicationitemapprover a LEFT JOIN ams_person p ON p.PersonID = a.PersonID_
  WHERE a.ApplicationItemApprovalID_ = p_ApprovalTaskID$$
CREATE OR REPLACE PROCEDURE sp_ams_UpdateApprovalStatus(p_ApprovalTaskID CHAR(36), p_PersonID CHAR(36), p_Status INT)
BEGIN
  UPDATE ams_applicationitemapprover SET ApprovalStatus = p_Status, ApprovedByPersonID_ = p_PersonID, ApprovedDate = UTC_TIMESTAMP()
   WHERE ApplicationItemApprovalID_ = p_ApprovalTaskID
     AND (PersonID_ = p_PersonID OR ApplicationItemApproverID IN (SELECT ApplicationItemApproverID_ FROM ams_applicationitemapprovermember WHERE PersonID_ = p_PersonID));
  UPDATE ams_applicationitemapproval SET ApprovalStatus = p_Status WHERE ApplicationItemApprovalID = p_ApprovalTaskID;
END$$
CREATE OR REPLACE PROCEDURE sp_ams_UpdateApprovalStatusByApprover(p_ApproverID CHAR(36), p_PersonID CHAR(36), p_Status INT)
  UPDATE ams_applicationitemapprover SET ApprovalStatus = p_Status, ApprovedByPersonID_ = p_PersonID, ApprovedDate = UTC_TIMESTAMP()
   WHERE ApplicationItemApproverID = p_ApproverID$$
DELIMITER ;

DELIMITER $$
-- Table-valued functions: the stand-in calls the procedure, which fills the temporary table tv_<name>, before the statement reading it.
-- fn_GetWorkAssignments(company, status): the open requests of the company and of the companies it services, with the number of
-- roles of the current step (rlcnt) and of assignments (ascnt); status Yes/No/Partial/NA filters by assignment state, else all.
CREATE OR REPLACE PROCEDURE fn_GetWorkAssignments(p_CompanyID CHAR(36), p_Status VARCHAR(50))
BEGIN
  DROP TEMPORARY TABLE IF EXISTS tv_fn_GetWorkAssignments;
  CREATE TEMPORARY TABLE tv_fn_GetWorkAssignments AS
    SELECT * FROM (
      SELECT a.ApplicationID, a.ApplicationLName, a.ContractID, a.CompanyID, a.StatusSummary, a.CompanyAppSeqNo, a.CurrentWFMajorItemID,
             a.CurrentWFMinorItemID, a.UploadDate, a.ParentApplicationID, c.CompanyName, ct.ContractName, ct.RequestPrefix,
             mj.WFMajorItemName AS MajorItem, mn.WFMinorItemDesc AS MinorItemDesc,
             (SELECT MIN(cc.ContainerName) FROM ams_containerentries ce JOIN ams_containers cc ON cc.ContainerGUID = ce.ContainerGUID
                JOIN ams_containertypes cty ON cty.ContainerTypeGUID = cc.ContainerTypeGUID
               WHERE ce.ContainedObjectGUID = a.ApplicationID AND cty.ContainerTypeName = 'Application Families') AS ContainerName,
             (SELECT COUNT(*) FROM ams_wfminorsteproles sr WHERE sr.WFMinorItemID = a.CurrentWFMinorItemID) AS rlcnt,
             (SELECT COUNT(*) FROM ams_appassignments aa WHERE aa.ApplicationID = a.ApplicationID) AS ascnt
        FROM ams_application a JOIN ams_company c ON c.CompanyID = a.CompanyID JOIN ams_contracts ct ON ct.ContractID = a.ContractID
        LEFT JOIN ams_wfmajoritemtpl mj ON mj.WFMajorItemID = a.CurrentWFMajorItemID LEFT JOIN ams_wfminoritemtpl mn ON mn.WFMinorItemID = a.CurrentWFMinorItemID
       WHERE IFNULL(a.IsTestApplication, 0) = 0 AND IFNULL(a.StatusSummary, 0) <> 90
         AND (a.CompanyID = p_CompanyID OR a.CompanyID IN (SELECT CompanyID FROM ams_servicecompanyjoin WHERE ServiceCompanyID = p_CompanyID))) w
     WHERE IFNULL(p_Status, '') NOT IN ('Yes', 'No', 'Partial', 'NA')
        OR p_Status = CASE WHEN rlcnt > 0 AND ascnt > 0 AND ascnt < rlcnt THEN 'Partial' WHEN rlcnt > 0 AND ascnt > 0 THEN 'Yes' WHEN rlcnt > 0 THEN 'No' ELSE 'NA' END;
END$$
-- fn_GetWorkAssignmentsbyAccount(company): the same requests, one row per assigned account (PersonId, UserName)
CREATE OR REPLACE PROCEDURE fn_GetWorkAssignmentsbyAccount(p_CompanyID CHAR(36))
BEGIN
  CALL fn_GetWorkAssignments(p_CompanyID, NULL);
  DROP TEMPORARY TABLE IF EXISTS tv_fn_GetWorkAssignmentsbyAccount;
  CREATE TEMPORARY TABLE tv_fn_GetWorkAssignmentsbyAccount AS
    SELECT DISTINCT w.*, p.PersonID AS PersonId, p.UserName
      FROM tv_fn_GetWorkAssignments w JOIN ams_appassignments aa ON aa.ApplicationID = w.ApplicationID JOIN ams_person p ON p.PersonID = aa.PersonID;
END$$
DELIMITER ;

DELIMITER $$
-- Test summary of a catalog package (@RowID): one row per test kind, validation (ICE) and conflicts (ACE).
-- ICE severities: 0 failure, 1 error, 2 warning, 3 information. OverallAssessment: 2 errors, 1 warnings only, 0 passed.
CREATE OR REPLACE PROCEDURE AMS_GetPackageTestSummary(p_RowID INT)
  SELECT Name, Executed, Errors, Warnings, 0 AS AutoFixable, 0 AS Suppressed,
         CASE WHEN Errors > 0 THEN 2 WHEN Warnings > 0 THEN 1 ELSE 0 END AS OverallAssessment, Name AS CategoryId,
         'No' AS IsVirtualized, Name AS TestType, '' AS Recommendation, '' AS ParentCategory, '' AS ParentCategoryId, spt.FileExtension
    FROM (SELECT 'Validation' AS Name, COUNT(*) AS Executed, IFNULL(SUM(Severity <= 1), 0) AS Errors, IFNULL(SUM(Severity = 2), 0) AS Warnings
            FROM cstblvalidationresults WHERE PkgRowID_ = p_RowID
          UNION ALL
          SELECT 'Conflicts', COUNT(*), COUNT(*), 0 FROM cstblconflictresults WHERE PkgRowID_ = p_RowID) r
    LEFT JOIN cstblpackage p ON p.RowID = p_RowID LEFT JOIN ascmsupportedpackagetypes spt ON spt.OID = p.PkgType$$

-- SLA of the workflow steps that track it: a row per start of a step (audit 90), its end (100 complete / 110 cancel),
-- due and risk dates (DuePeriod / RiskPeriod hours after the start); SLAStatus / RiskStatus: minutes left (negative: late / at risk).
CREATE OR REPLACE PROCEDURE amsrpt_GetSLAStepsStatus(p_OnlyCurrentSteps TINYINT(1))
  SELECT a.ApplicationID, ai.ApplicationItemID, ct.ContractName, a.ApplicationLName AS Application, s.WFMinorItemID, s.WFMinorItemDesc,
         s.DuePeriod, s.RiskPeriod,
         DATE_FORMAT(st.ChangedDate, '%Y-%m-%d %H:%i:%s') AS StartTime,
         DATE_FORMAT((SELECT MIN(e.ChangedDate) FROM ams_audittrail e WHERE e.AuditTablePK = ai.ApplicationItemID AND e.AuditTypeCode IN (100, 110)
                        AND e.ChangedDate >= st.ChangedDate), '%Y-%m-%d %H:%i:%s') AS EndTime,
         DATE_FORMAT(TIMESTAMPADD(HOUR, IFNULL(s.DuePeriod, 0), st.ChangedDate), '%Y-%m-%d %H:%i:%s') AS DueDate,
         DATE_FORMAT(TIMESTAMPADD(HOUR, IFNULL(s.RiskPeriod, 0), st.ChangedDate), '%Y-%m-%d %H:%i:%s') AS RiskDate,
         DATE_FORMAT(UTC_TIMESTAMP(), '%Y-%m-%d %H:%i:%s') AS CurrentDate,
         CASE WHEN IFNULL(s.DuePeriod, 0) = 0 THEN 0 ELSE TIMESTAMPDIFF(MINUTE, IFNULL((SELECT MIN(e.ChangedDate) FROM ams_audittrail e
              WHERE e.AuditTablePK = ai.ApplicationItemID AND e.AuditTypeCode IN (100, 110) AND e.ChangedDate >= st.ChangedDate), UTC_TIMESTAMP()),
              TIMESTAMPADD(HOUR, s.DuePeriod, st.ChangedDate)) END AS SLAStatus,
         CASE WHEN IFNULL(s.RiskPeriod, 0) = 0 THEN 0 ELSE TIMESTAMPDIFF(MINUTE, UTC_TIMESTAMP(), TIMESTAMPADD(HOUR, s.RiskPeriod, st.ChangedDate)) END AS RiskStatus,
         DATE_FORMAT(st.ChangedDate, '%Y-%m-%d %H:%i:%s') AS ChangedDate, a.StatusSummary
    FROM ams_application a JOIN ams_applicationitem ai ON ai.ApplicationID = a.ApplicationID
    JOIN ams_wfminoritemtpl s ON s.WFMinorItemID = ai.ItemID JOIN ams_contracts ct ON ct.ContractID = a.ContractID
    JOIN ams_audittrail st ON st.AuditTablePK = ai.ApplicationItemID AND st.AuditTypeCode = 90
   WHERE IFNULL(s.TrackSLA, 0) = 1 AND IFNULL(a.IsTestApplication, 0) = 0 AND (p_OnlyCurrentSteps = 0 OR a.CurrentWFMinorItemID = s.WFMinorItemID)
   ORDER BY a.ApplicationID, st.ChangedDate$$
DELIMITER ;

-- SLA reports (ReportsHelper). Each workflow step of each request: first start (audit 90), end (100 complete / 110 cancel) after its
-- last start (else still open), who ended it, the minutes it took (to now while open); DuePeriod / RiskPeriod are the step's hours.
CREATE OR REPLACE VIEW vwSLAStepTimes AS
  SELECT t.*, TIMESTAMPDIFF(MINUTE, t.StartDate, IFNULL(t.EndDate, UTC_TIMESTAMP())) AS ActualMinutes
    FROM (SELECT a.ApplicationID, a.ApplicationLName, a.CompanyID, a.ContractID, a.TemplateID, a.UploadDate, ai.ApplicationItemID, ai.ParentID AS PhaseItemID,
                 s.WFMajorItemID, s.WFMinorItemID, s.WFMinorItemDesc, s.SortOrder, IFNULL(s.TrackSLA, 0) AS TrackSLA,
                 IFNULL(s.DuePeriod, 0) AS DuePeriod, IFNULL(s.RiskPeriod, 0) AS RiskPeriod, b.StartDate,
                 (SELECT MAX(e.ChangedDate) FROM ams_audittrail e WHERE e.AuditTablePK = ai.ApplicationItemID AND e.AuditTypeCode IN (100, 110) AND e.ChangedDate >= b.LastStart) AS EndDate,
                 (SELECT e.ChangedBy FROM ams_audittrail e WHERE e.AuditTablePK = ai.ApplicationItemID AND e.AuditTypeCode IN (100, 110) AND e.ChangedDate >= b.LastStart
                   ORDER BY e.ChangedDate DESC LIMIT 1) AS EndBy
            FROM ams_application a JOIN ams_applicationitem ai ON ai.ApplicationID = a.ApplicationID JOIN ams_wfminoritemtpl s ON s.WFMinorItemID = ai.ItemID
            LEFT JOIN (SELECT AuditTablePK, MIN(ChangedDate) AS StartDate, MAX(ChangedDate) AS LastStart FROM ams_audittrail WHERE AuditTypeCode = 90
                        GROUP BY AuditTablePK) b ON b.AuditTablePK = ai.ApplicationItemID
           WHERE IFNULL(a.IsTestApplication, 0) = 0) t;

DELIMITER $$
-- Project SLA report, drilled down: template -> its projects -> their phases -> steps -> the requests in a step. The requests made
-- between StartDate and EndDate on the template (all-zero ID: every template). Days: step SLA hours / 24, actual minutes / 1440.
CREATE OR REPLACE PROCEDURE ams_template_avg_deliverytime(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME)
  SELECT ct.ContractName AS Project, t.TemplateName AS Template, IF(IFNULL(ct.IncludeWeekends, 0) = 1, 'Yes', 'No') AS `Include Weekened for SLA`,
         COUNT(*) AS `Request Count`, IFNULL(ct.DefaultDuePeriod, 0) AS `SLA Days`,
         ROUND(AVG(TIMESTAMPDIFF(MINUTE, a.UploadDate, IFNULL(a.ApplicationEndDate, UTC_TIMESTAMP()))) / 1440, 2) AS `Average Actual Days`,
         ct.ContractID AS ProjectID, ct.StartDate AS `Start Date`, ct.EndDate AS `End Date`
    FROM ams_application a JOIN ams_contracts ct ON ct.ContractID = a.ContractID LEFT JOIN ams_templates t ON t.TemplateID = a.TemplateID
   WHERE IFNULL(a.IsTestApplication, 0) = 0 AND p_TemplateID IN ('00000000-0000-0000-0000-000000000000', a.TemplateID)
     AND a.UploadDate BETWEEN IFNULL(p_StartDate, a.UploadDate) AND IFNULL(p_EndDate, a.UploadDate)
   GROUP BY ct.ContractID, a.TemplateID ORDER BY ct.ContractName$$
-- a phase of a request lasts from its first step's start to its last step's end (to now while a step is open)
CREATE OR REPLACE PROCEDURE ams_phase_avg_deliverytime(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME)
  SELECT m.WFMajorItemName AS Phase, m.SortOrder AS `Sort Order`, n.Steps AS `Steps Count`, COUNT(p.Minutes) AS `Request Count`,
         ROUND(n.DueHours / 24, 2) AS `SLA Days`, ROUND(AVG(p.Minutes) / 1440, 2) AS `Average Actual Days`,
         p.ContractID AS ProjectID, CONCAT(p.ContractID, p.WFMajorItemID) AS ProjectPhaseID
    FROM (SELECT ContractID, WFMajorItemID, TIMESTAMPDIFF(MINUTE, MIN(StartDate), IF(COUNT(EndDate) = COUNT(*), MAX(EndDate), UTC_TIMESTAMP())) AS Minutes
            FROM vwSLAStepTimes WHERE p_TemplateID IN ('00000000-0000-0000-0000-000000000000', TemplateID)
             AND UploadDate BETWEEN IFNULL(p_StartDate, UploadDate) AND IFNULL(p_EndDate, UploadDate)
           GROUP BY ApplicationID, ContractID, WFMajorItemID) p
    JOIN ams_wfmajoritemtpl m ON m.WFMajorItemID = p.WFMajorItemID
    JOIN (SELECT WFMajorItemID, COUNT(*) AS Steps, SUM(IF(IFNULL(TrackSLA, 0) = 1, IFNULL(DuePeriod, 0), 0)) AS DueHours FROM ams_wfminoritemtpl
           GROUP BY WFMajorItemID) n ON n.WFMajorItemID = p.WFMajorItemID
   GROUP BY p.ContractID, p.WFMajorItemID ORDER BY p.ContractID, m.SortOrder$$
CREATE OR REPLACE PROCEDURE ams_step_avg_deliverytime(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME)
  SELECT WFMinorItemDesc AS Step, SortOrder AS `Sort Order`, IF(TrackSLA = 1, 'Yes', 'No') AS `Track SLA`, COUNT(StartDate) AS `Request Count`,
         ROUND(DuePeriod / 24, 2) AS `SLA Days`, RiskPeriod AS `Risk Period`, ROUND(AVG(ActualMinutes) / 1440, 2) AS `Average Actual Days`,
         CONCAT(ContractID, WFMajorItemID, WFMinorItemID) AS StepID, WFMajorItemID AS PhaseID, CONCAT(ContractID, WFMajorItemID) AS ProjectPhaseID
    FROM vwSLAStepTimes WHERE p_TemplateID IN ('00000000-0000-0000-0000-000000000000', TemplateID)
     AND UploadDate BETWEEN IFNULL(p_StartDate, UploadDate) AND IFNULL(p_EndDate, UploadDate)
   GROUP BY ContractID, WFMajorItemID, WFMinorItemID ORDER BY ContractID, SortOrder$$
CREATE OR REPLACE PROCEDURE ams_StepWF_deliverytime(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME)
  SELECT ApplicationLName AS `Request Name`, UploadDate AS `Created Date`, TIMESTAMPADD(HOUR, DuePeriod, StartDate) AS `Due Date`,
         EndDate AS `Completed Date`, ROUND(DuePeriod / 24, 2) AS `SLA Days`, RiskPeriod AS `Risk Period`, ROUND(ActualMinutes / 1440, 2) AS `Actual Days`,
         TemplateID, ApplicationID AS RequestID, CONCAT(ContractID, WFMajorItemID, WFMinorItemID) AS ProjectPhaseStepID, ApplicationItemID AS RequestItemID
    FROM vwSLAStepTimes WHERE StartDate IS NOT NULL AND p_TemplateID IN ('00000000-0000-0000-0000-000000000000', TemplateID)
     AND UploadDate BETWEEN IFNULL(p_StartDate, UploadDate) AND IFNULL(p_EndDate, UploadDate)
   ORDER BY UploadDate$$

-- Request detail SLA report: the requests (one, or those on the template / company / project made between StartDate and EndDate;
-- all-zero IDs: every one) -> their phases -> the steps of a phase.
CREATE OR REPLACE PROCEDURE ams_wf_status(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME, p_ApplicationID CHAR(36), p_CompanyID CHAR(36), p_ProjectID CHAR(36))
  SELECT a.ApplicationLName AS `Request Name`, ct.ContractName AS Project, t.TemplateName AS Template, a.UploadDate AS `Created Date`, p.UserName AS `Created By`,
         IFNULL(a.ApplicationDuePeriod, 0) AS `SLA Days`, ROUND(TIMESTAMPDIFF(MINUTE, a.UploadDate, IFNULL(a.ApplicationEndDate, UTC_TIMESTAMP())) / 1440, 2) AS `Actual Days`,
         a.DueDate AS `Due Date`, st.Status_Text AS `Request Status`, a.ApplicationID, CONCAT(IFNULL(ct.RequestPrefix, ''), ' ', a.CompanyAppSeqNo) AS RequestID
    FROM ams_application a JOIN ams_contracts ct ON ct.ContractID = a.ContractID LEFT JOIN ams_templates t ON t.TemplateID = a.TemplateID
    LEFT JOIN ams_person p ON p.PersonID = a.UploadBy LEFT JOIN ams_applicationstatus st ON st.StatusID = a.AppStatusID
   WHERE IFNULL(a.IsTestApplication, 0) = 0 AND p_ApplicationID IN ('00000000-0000-0000-0000-000000000000', a.ApplicationID)
     AND p_TemplateID IN ('00000000-0000-0000-0000-000000000000', a.TemplateID) AND p_CompanyID IN ('00000000-0000-0000-0000-000000000000', a.CompanyID)
     AND p_ProjectID IN ('00000000-0000-0000-0000-000000000000', a.ContractID) AND a.UploadDate BETWEEN IFNULL(p_StartDate, a.UploadDate) AND IFNULL(p_EndDate, a.UploadDate)
   ORDER BY a.UploadDate$$
CREATE OR REPLACE PROCEDURE ams_wf_phase_status(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME, p_ApplicationID CHAR(36), p_CompanyID CHAR(36), p_ProjectID CHAR(36))
  SELECT m.WFMajorItemName AS Phase, m.SortOrder AS `Sort Order`, COUNT(*) AS `Steps Count`, ROUND(SUM(IF(v.TrackSLA = 1, v.DuePeriod, 0)) / 24, 2) AS `SLA Days`,
         ROUND(TIMESTAMPDIFF(MINUTE, MIN(v.StartDate), IF(COUNT(v.EndDate) = COUNT(*), MAX(v.EndDate), UTC_TIMESTAMP())) / 1440, 2) AS `Actual Days`,
         c.ChangedDate AS `Completed On`, p.UserName AS `Completed By`, v.PhaseItemID AS PhaseID, v.ApplicationID
    FROM vwSLAStepTimes v JOIN ams_wfmajoritemtpl m ON m.WFMajorItemID = v.WFMajorItemID
    LEFT JOIN ams_audittrail c ON c.AuditTrailID = (SELECT x.AuditTrailID FROM ams_audittrail x WHERE x.AuditTablePK = v.PhaseItemID AND x.AuditTypeCode = 501
                                                     ORDER BY x.ChangedDate DESC LIMIT 1)
    LEFT JOIN ams_person p ON p.PersonID = c.ChangedBy
   WHERE p_ApplicationID IN ('00000000-0000-0000-0000-000000000000', v.ApplicationID)
     AND p_TemplateID IN ('00000000-0000-0000-0000-000000000000', v.TemplateID) AND p_CompanyID IN ('00000000-0000-0000-0000-000000000000', v.CompanyID)
     AND p_ProjectID IN ('00000000-0000-0000-0000-000000000000', v.ContractID) AND v.UploadDate BETWEEN IFNULL(p_StartDate, v.UploadDate) AND IFNULL(p_EndDate, v.UploadDate)
   GROUP BY v.ApplicationID, v.PhaseItemID ORDER BY v.ApplicationID, m.SortOrder$$
CREATE OR REPLACE PROCEDURE ams_wf_Step_status(p_TemplateID CHAR(36), p_StartDate DATETIME, p_EndDate DATETIME, p_ApplicationID CHAR(36), p_CompanyID CHAR(36), p_ProjectID CHAR(36))
  SELECT v.WFMinorItemDesc AS Step, v.SortOrder AS `Sort Order`, IF(v.TrackSLA = 1, 'Yes', 'No') AS `Track SLA`, ROUND(v.DuePeriod / 24, 2) AS `SLA Days`,
         v.RiskPeriod AS `Risk Period`, ROUND(v.ActualMinutes / 1440, 2) AS `Actual Days`, v.EndDate AS `Completed On`, p.UserName AS `Completed By`,
         v.WFMinorItemID AS StepID, v.PhaseItemID AS PhaseID
    FROM vwSLAStepTimes v LEFT JOIN ams_person p ON p.PersonID = v.EndBy
   WHERE p_ApplicationID IN ('00000000-0000-0000-0000-000000000000', v.ApplicationID)
     AND p_TemplateID IN ('00000000-0000-0000-0000-000000000000', v.TemplateID) AND p_CompanyID IN ('00000000-0000-0000-0000-000000000000', v.CompanyID)
     AND p_ProjectID IN ('00000000-0000-0000-0000-000000000000', v.ContractID) AND v.UploadDate BETWEEN IFNULL(p_StartDate, v.UploadDate) AND IFNULL(p_EndDate, v.UploadDate)
   ORDER BY v.ApplicationID, v.SortOrder$$
DELIMITER ;
