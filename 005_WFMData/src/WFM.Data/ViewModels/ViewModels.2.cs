using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Web.Mvc;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;
using static WFM.CommonHelper.WFMEnums;

namespace WFM.Data.ViewModels
{
    public class NewProjectDetails
    {
        public string WorkflowID { get; set;}

        public string AMSAppGUID { get; set; }

        public string AMSWfMjrItemGUID { get; set; }

        public string UserName { get; set; }

        public string ProjectName { get; set; }

        public string ProjectDesc { get; set; }

        public string SrcPackage { get; set; }

        public string TargetDir { get; set; }

        public string TargetFileName { get; set; }
        
        public string Children { get; set; }
    }

    public class Notifications
    {
        public string ApplicationID { get; set; }
        public string SelectedCompany { get; set; }
        public IEnumerable<SelectListItem> Companies { get; set; }

        [TreeListSettings(false, "ApplicationID", false)]
        public IEnumerable<WorkflowNode> WorkflowNavigation { get; set; }
        public IEnumerable<TemplateRootNotification> WorkflowRootNotifications { get; set; }
        public IEnumerable<TemplateObjectPermission> WorkflowChildNotifications { get; set; }
        public bool IsNotificationOverridden { get; set; }
    }

    public class WorkflowNode
    {
        [Key]
        public string ItemId { get; set; }
        [TreeListParentField]
        public string ItemParent { get; set; }
        [Link("GetItem", "WFProgress", "ItemId", "ItemParent", true, false)]
        public string ItemName { get; set; }

        [InternalField()]
        public int PhaseSortOrder { get; set; }
        [InternalField()]
        public int StepSortOrder { get; set; }

        [InternalField()]
        public string NodeType { get; set; }
    }
    public class WorkflowObjectNotification
    {
        public string ApplicationId { get; set; }
        public string ParentId { get; set; }
        public string Id { get; set; }
        public string PersonID { get; set; }
        public string EmailID { get; set; }
        public int Notification { get; set; }
        public string NotificaitonStatus { get; set; }
        public string NodeType { get; set; }
        public string SubscriberType { get; set; }
        public string companyId { get; set; }
        public string RoleId { get; set; }
        public string actionType { get; set; }
        public string SubscriberId { get; set; }
        public string UserName { get; set; }
    }

    public class WorkflowTemplateDetails
    {
        public string ApplicationId { get; set; }
        public string ParentId { get; set; }
        public string ItemId { get; set; }
        public string TemplateId { get; set; }

    }

    public class RelatedWorkflows
    {
        public RelatedWorkflows()
        {
            RelatedWFList = new List<RelatedWFList>();
        }

        public string WorkflowName { get; set; }
        public string SelectedKeys { get; set; }
        public IEnumerable<RelatedWFList> RelatedWFList { get; set; }
    }

    public class RelatedWFList
    {
        [GridKeyColumn()]
        public string ApplicationID { get; set; }

        public string ApplicationLName { get; set; }

        public string CompanyAppSeqNo { get; set; }

        public string CompanyName { get; set; }
        
        public string ContractName { get; set; }

        public string ApplicationStatus { get; set; }

        public string ProjectStatus { get; set; }

        public string WorkFlowPhase { get; set; }

        [InternalField(value: false)]
        public string SiteName { get; set; }
    }

    public class RollBack
    {
        public string ApplID { get; set; }

        public string ItemID { get; set; }

        public string ItemType { get; set; }

        public string RollbackComment { get; set; }

        public string Emails { get; set; }

        public string EmailComment { get; set; }
    }

    public class StepComments
    {
        public string CommentId { get; set; }
		
		public string WFMinorItemID { get; set; }

        public string Comment { get; set; }

        public DateTime CreateDate { get; set; }

        public string EmailRecipients { get; set; }

        public string EmailComments { get; set; }
    }

    public class UpdateHistory
    {
        public string AppID { get; set; }

        public string PhaseID { get; set; }

        public string StepID { get; set; }

        public string Comments { get; set; }

        public string AdditionalEmails { get; set; }

        public string AdditionalComments { get; set; }

    }

    public class WFContact: WFContactData
    {
        public string ApplicationId { get; set; }
        public string CompanyId { get; set; }
        public string ApplicationItemId { get; set; }
        public string ContactJson { get; set; }
    }

    public class WFContactData
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Username { get; set; }
    }


    public class WFControl
    {
        public int ControlType { get; set; }

        public string ApplicationItemID { get; set; }

        public string Name { get; set; }

        public string ApplicationID { get; set; }

        public string MinorDataID { get; set; }

        public string Value { get; set; }

        public bool Submitted { get; set; }

        public bool Accepted { get; set; }

        public bool UpdateRecord { get; set; }

        public int Conditional { get; set; }

        public bool Cancelled { get; set; }

        public string ValueSaved { get; set; }

        public string ControlID { get; set; }

        public bool Disabled { get; set; }

        public DataView DataMinorSet { get; set; }

        public int ControlIndex { get; set; }

        public int MinorPanelIndex { get; set; }

        public string SortOrder { get; set; }

        public List<KeyValuePair<string, string>> ValidationExpression { get; set; }

        public int Required { get; set; }

        public string AutoRollback { get; set; }
        public IEnumerable<ASUploadPackage> UploadFilesList { get; set; }
        public string DataMajorItemId { get; set; }
        public string AsPropertyValue { get; set; }
        public string AsPropertyName { get; set; }
        public string ASPropertiesId { get; set; }
        public List<WFContact> WFContact { get; set; }
    }

    public class WFPhases
    {
        [DataRowKeyAttribute("WFMajorItemId")]
        public string PhaseID { get; set; }
        [DataRowKeyAttribute("ApplicationID")]
        public string ApplicationID { get; set; }
        [DataRowKeyAttribute("WFMajorItemName")]
        public string PhaseName { get; set; }
        [DataRowKeyAttribute("TemplateId")]
        public string TemplateID { get; set; }
        [DataRowKeyAttribute("SortOrder")]
        public int SortOrder { get; set; }
        [DataRowKeyAttribute("PreviousItemId")]
        public string PreviousPhaseID { get; set; }
        [DataRowKeyAttribute("NextItemId")]
        public string NextPhaseID { get; set; }
        [DataRowKeyAttribute("nLinkToBranch")]
        public bool LinkToBranch { get; set; }
        [DataRowKeyAttribute("nLinkToMerge")]
        public bool LinkToMerge { get; set; }
        [DataRowKeyAttribute("WFMajorItemType")]
        public int PhaseType { get; set; }
        [DataRowKeyAttribute("WFMinorCnt")]
        public int CountOfSteps { get; set; }
        [DataRowKeyAttribute("CurrentPhase")]
        public bool CurrentPhase { get; set; }
        [DataRowKeyAttribute("DataText")]
        public string Comments { get; set; }
        [DataRowKeyAttribute("ContractID")]
        public string ContractID { get; set; }
        public bool Complete { get; set; }
        public String ApplicationItemID { get; set; }
        public string ParentId { get; set; }

        public AppStatusSummary ApplicationStatus { get; set; }
        public bool AppActive { get; set; }
        public bool CurrentStepEditable { get; set; }
        public string CurrentWFMajorItemID { get; set; }
        public string CurrentWFMinorItemID { get; set; }
    }

    public class WFList
    {
        [IncludeIf("ShowCopy", 1)]
        [ValueTemplate("CopyCommandView")]
        public bool IsCopy { get; set; }

        [GridLinkColumn("Main", "WFProgress", "ApplicationID", null)]
        [DataRowKeyAttribute("ApplicationLName")]
        public string Name { get; set; }

        [DataRowKeyAttribute("ApplicationID")]
        [InternalField(value: false)]
        [Key]
        public Guid ApplicationID { get; set; }

        [DataRowKeyAttribute("WFNumber")]
        public string WFNumber { get; set; }

        [DataRowKeyAttribute("ContractID")]
        [InternalField(value: false)]
        public Guid ProjectID { get; set; }
        
        [DataRowKeyAttribute("ContractName")]
        public string ProjectName { get; set; }

        [DataRowKeyAttribute("CompanyName")]
        public string CompanyName { get; set; }
        
        [DataRowKeyAttribute("StatusText")]
        public string Status { get; set; }

        [DataRowKeyAttribute("StatusNotes")]
        public string StatusNotes { get; set; }

        [DataRowKeyAttribute("WorkFlowPhase")]
        public string CurrentPhase { get; set; }

        [DataRowKeyAttribute("Assigned")]
        public string Assigned { get; set; }

        [DataRowKeyAttribute("UploadDate")]
        public DateTime  DateUploaded { get; set; }

        public int DaysInphase { get; set; }

        public string AssignedUser { get; set; }

        public string Submitter { get; set; }
    }

    public class WFDetails
    {
        [GridLinkColumn("Main", "WFProgress", "ApplicationID", null)]
        [DataRowKeyAttribute("ApplicationLName")]
        public string Name { get; set; }

        public string ApplicationType { get; set; }

        [DataRowKeyAttribute("ApplicationID")]
        [InternalField(value: false)]
        [Key]
        public Guid ApplicationID { get; set; }

        [DataRowKeyAttribute("WFNumber")]
        public string WFNumber { get; set; }

        [DataRowKeyAttribute("ContractID")]
        [InternalField(value: false)]
        public Guid ProjectID { get; set; }

        [DataRowKeyAttribute("ContractName")]
        public string ProjectName { get; set; }

        public string StatusSummary { get; set; }
        public bool CtriticalIssue { get; set; }
        public bool SLAClockStopped { get; set; }

    }

    public class WFPhasesComment
    {
        public string ApplID { get; set; }

        public string ItemID { get; set; }

        public string Comment { get; set; }
    }

    public  class WFPolicy
    {
        public string PolicyDocID { get; set; }
        public string PolicyFileNameUNC { get; set; }
        public string PolicyDocName { get; set; }
    }
    [Serializable]
    public class WorkFlowCustomLinks
    {
        public string LinkText { get; set; }
        public string LinkTarget { get; set; }
        public string LinkUrl { get; set; }
        public string LinkParameter { get; set; }
        public string ControllName { get; set; }
        public string ActionName { get; set; }
    }

    public class WFProperties
    {
        public WFProperties()
        {
            StatusList = new List<SelectListItem>();
            WFFamilyList = new List<SelectListItem>();
        }

        [Required]
        [DataRowKeyAttribute("ApplicationLName")]
        public string ApplicationName { get; set; }

        public string ContractName { get; set; }

        public string ApplicationID { get; set; }

        public string CompanyID { get; set; }

        [InternalField()]
        public Guid ContractID { get; set; }

        public string FolderLocation { get; set; }

        public bool IsFolderPathError { get; set; }

        public int CompanyAppSeqNo { get; set; }

        public string CompanyName { get; set; }

        public int StatusSummary { get; set; }

        public int AppStatusID { get; set; }

        public int ApplicationDuePeriod { get; set; }

        public int ApplicationRiskPeriod { get; set; }

        public int IncludeWeekends { get; set; }

        public int SendEmailsAtAppRisk { get; set; }

        public string DueDate { get; set; }

        public string ApplicationEndDate { get; set; }

        public string UploadBy { get; set; }

        public string Comment { get; set; }

        public string Status { get; set; }

        public IList<SelectListItem> StatusList { get; set; }
        
        public string WFFamily
        {
            get;
            set;
        }

        public IList<SelectListItem> WFFamilyList { get; set; }

        public string AssociatedPackageId { get; set; }

        public string AssociatedPackage { get; set; }

        public string AssociatedFamily { get; set; }

        public string CurMajorItemId { get; set; }
    }

    public class WFStepData
    {
        public string AppID { get; set; }

        public string StepID { get; set; }

        public string PhaseID { get; set; }

        public int PageIndx { get; set; }

        public IList<DataItem> Fields { get; set; }

        public int ActionType { get; set; }
        public string EditComment { get; set; }
        public string AdditionalComment { get; set; }
        public string AddEmailRecipients { get; set; }
    }

    public class WFSLAStepData
    {
        public string AppID { get; set; }

        public string StepID { get; set; }

        public string PhaseID { get; set; }

        public IList<DataItem> Fields { get; set; }

        public bool EditComments { get; set; }

        public string Comments { get; set; }

        public string AdditionalEmails { get; set; }

        public string AdditionalComments { get; set; }

        public bool EditTime { get; set; }

        public int TimeUnit { get; set; }

        public string TimeSpent { get; set; }

        public string AddTimeSpent { get; set; }

        public bool bNoEditMode { get; set; }

        public int ActionType { get; set; }

        public string RollbackMinorID { get; set; }

    }

    public class WFDataRequiredItems
    {
        public string DataMajorName { get; set; }

        public string DataMinorName { get; set; }

        public string DataValue { get; set; }

        public string ApplicationID { get; set; }

        public string StepID { get; set; }

        public bool IsDataRequest { get; set; }

        public int DataItemSortOrder { get; set; }

        public int DataGroupSortOrder { get; set; }

        public int ConditionStatus { get; set; }
    }
    public class DataItem
    {
        public string MinorType { get; set; }

        public string AppItemID { get; set; }

        public string Value { get; set; }
        public string IsCond { get; set; }

        public string ASPropertyName { get; set; }

        public string ASIntRefId { get; set; }

        public string AppId { get; set; }

        public string SetStatusResponse { get; set; }

        public int PackagerRowId { get; set; }

        public string WFMMIniorId { get; set; }
    }

    public class WFNormalStepData
    {
        public string AppID { get; set; }

        public string StepID { get; set; }

        public string PhaseID { get; set; }

        public IList<DataItem> Fields { get; set; }

        public bool EditComments { get; set; }

        public string Comments { get; set; }

        public string OldComments { get; set; }

        public string AdditionalEmails { get; set; }

        public string AdditionalComments { get; set; }

        public bool EditTime { get; set; }

        public int TimeUnit { get; set; }

        public string TimeSpent { get; set; }

        public string AddTimeSpent { get; set; }

        public bool bNoEditMode { get; set; }

        public int ActionType { get; set; }

        public string RollbackMinorID { get; set; }
    }


    public class ASUploadPackage
    {
        /// <summary>
        /// Gets/Sets ASIntRefId 
        /// Corresponds to AS DB table PackageProperty field RefValue,  
        /// uses parent ApplicationItemProperties.ApplicationItemID as RefValue.  Must be unique in DB
        /// </summary>
        public string ASIntRefId { get; set; }

        /// <summary>
        /// Gets/Sets ApplicationID 
        /// </summary>
        public string ApplicationID { get; set; }
        
        /// <summary>
        /// Gets/Sets ApplicationItemID 
        /// </summary>
        public string ApplicationItemID { get; set; }

        /// <summary>
        /// Gets/Sets UploadPath 
        /// temp file used when a file is uploaded for deployment to AMS.
        /// Set to sourceFilePath then sourceFileName (no slashes)  
        /// </summary>
        public string UploadPath { get; set; }

        /// <summary>
        /// Gets/Sets PackageRowID 
        /// Corresponds to AS DB table Package PathRowItr
        /// </summary>
        public string PackageRowID { get; set; }

        /// <summary>
        /// Gets/Sets Reftype 
        /// Corresponds to AS DB table PackageProperty field Reftype.  Reftype = 3
        /// </summary>
        public int Reftype { get; set; }

        /// <summary>
        /// Gets/Sets PackageStatus 
        /// Corresponds to AS DB table Package field Status
        /// 1 - waiting to be processed, 2 - being processed, 3 - done, 4 - error
        /// </summary>
        public int PackageStatus { get; set; }

        /// <summary>
        /// Gets/Sets ASApplicationID 
        /// Corresponds to AS DB table Application field ApplicationID
        /// </summary>
        public int ASApplicationID { get; set; }

        /// <summary>
        /// Gets/Sets ProcessStatus 
        /// Corresponds to AS DB table Package field ProcessStatus
        /// 0 - created, 1 - added
        /// </summary>
        public int ProcessStatus { get; set; }

        /// <summary>
        /// Gets/Sets ProductName 
        /// The name of the product (a name for .msi projects))
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets/Sets DestiNationPath 
        /// the directory to locate the package (where ever the file is).
        /// This can be a UNC path; it cannot be a mapped drive.
        /// </summary>
        public string DestiNationPath { get; set; }

        /// <summary>
        /// Gets/Sets ErrorText 
        /// error description
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// Gets/Sets Distributeconid 
        /// Corresponds to AS DB table Package field DistributeconId
        /// </summary>
        public string Distributeconid { get; set; }

        /// <summary>
        /// Gets/Sets PublishTo 
        /// Corresponds to AS DB table Package field PublishTo
        /// </summary>
        public string PublishTo { get; set; }
    }



    public class AsPackageProperty
    {
        /// <summary>
        /// Gets/Sets PropertyName 
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets/Sets PropertyValue 
        /// </summary>
        public string PropertyValue { get; set; }

        /// <summary>
        /// Gets/Sets PackageId 
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Gets/Sets ProductName 
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets/Sets DataMiniorItemId 
        /// this is the Minor Object Id from the condition, control, data request etc
        /// </summary>
        public string DataMiniorItemId { get; set; }

        /// <summary>
        /// Gets/Sets StatusText 
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Gets/Sets SetStatus 
        /// this flag decides if the status text needs to be uploaded
        /// </summary>
        public bool SetStatus { get; set; }
    }
    public class DataGroups
    {
        public DataGroups()
        {
            DataElements = new List<DataElements>();
        }
        public string GroupName { get; set; }
        public IList<DataElements> DataElements { get; set; }
    }

    public class DataElements
    {
        public string ElementName { get; set; }
    }

    public class TransfomrFileList
    {
        public string FileName { get; set; }

        public string[] TransformFiles{ get; set; }
    }

    public class TransformFile
    {
        public string AsTransformId { get; set; }

        public string ASIntRefId { get; set; }

        public string UploadPath { get; set; }
    }
    public class WFSteps
    {
        [DataRowKeyAttribute("WFMinorItemDesc")]
        public string StepName { get; set; }

        [DataRowKeyAttribute("WFMinorItemId")]
        public string StepID { get; set; }

        [DataRowKeyAttribute("SortOrder")]
        public int SortOrder { get; set; }

        [DataRowKeyAttribute("WFMinorItemType")]
        public int StepType { get; set; }

        [DataRowKeyAttribute("PopupFileNameUrl")]
        public string PopupFileNameUrl { get; set; }

        [DataRowKeyAttribute("WFMajorItemName")]
        public string PhaseName { get; set; }

        [DataRowKeyAttribute("WFMajorItemId")]
        public string PhaseID { get; set; }

        [DataRowKeyAttribute("ApplicationID")]
        public string ApplicationID { get; set; }

        [DataRowKeyAttribute("TemplateId")]
        public string TemplateID { get; set; }

        [DataRowKeyAttribute("TemplateType")]
        public int TemplateType { get; set; }

        [DataRowKeyAttribute("PreviousItemId")]
        public string PreviousStepID { get; set; }

        [DataRowKeyAttribute("NextItemId")]
        public string NextStepID { get; set; }

        public bool CurrentStep { get; set; }

        [DataRowKeyAttribute("EmailTemplateIdStepComplete")]
        public string StepCompleteEmailTemplateID { get; set; }

        [DataRowKeyAttribute("EmailTemplateIdStepRollback")]
        public string RollbackCompleteEmailTemplateID { get; set; }

        [DataRowKeyAttribute("EmailTemplateIdStepEdit")]
        public string EditCompleteEmailTemplateID { get; set; }

        [DataRowKeyAttribute("EmailTemplateIdStepCompleted")]
        public string CompletedStepEmailTemplateID { get; set; }

        [DataRowKeyAttribute("TemplateFilePathURL")]
        public string TemplateFilePathURL { get; set; }

        [DataRowKeyAttribute("LastUpdateSubmit")]
        public string LastUpdateSubmit { get; set; }

        [DataRowKeyAttribute("SLAPeriod")]
        public string SLAPeriod { get; set; }

        [DataRowKeyAttribute("Required")]
        public bool IsRequired = false;

        [DataRowKeyAttribute("ConditionStatus")]
        public bool HasConditionStatus = false;

        [DataRowKeyAttribute("TrackSLA")]
        public bool TrackSLA = false;

        [DataRowKeyAttribute("TrackStepSLA")]
        public bool TrackStepSLA = false;

        [DataRowKeyAttribute("SelectionValue")]
        public string HasSelectionValue;

        [DataRowKeyAttribute("DuePeriod")]
        public int DuePeriodDays = 0;

        [DataRowKeyAttribute("RiskPeriod")]
        public int RiskPeriodDays = 0;

        [DataRowKeyAttribute("Name")]
        public string Name { get; set; }

        [DataRowKeyAttribute("DistinguishedName")]
        public string DistinguishedName { get; set; }

       
        public string UserName { get; set; }
        public bool Complete { get; set; }
        public AppStatusSummary ApplicationStatus { get; set; }
        public string ProjectID { get; set; }
        public bool StepEditable { get; set; }
        public bool LimitToAssingedUsers { get; set; }
        public int ItemConditionStatus { get; set; }
	}

    public class WFUploadFileList
    {
        [ValueTemplate("Templates/DownloadFile")]
        public string DownloadLink { get; set; }

        public string ClientFilePath { get; set; }

        public string ServerFileName { get; set; }

        public string UploadDate { get; set; }

        public string FileSize { get; set; }

        [IncludeIf("ShowStatus", true)]
        public string FileStatus { get; set; }

        [IncludeIf("ShowStatus", true)]
        public string FileType { get; set; }
    }


    public class WorkFlow
    {
        [DataRowKeyAttribute("ApplicationLName")]
        [Required(AllowEmptyStrings = false, ErrorMessage = "The Workflow Name field is required.")]
        public string Name { get; set; }

        /// <summary>
        /// Worflow Id
        /// </summary>
        [DataRowKeyAttribute("ApplicationID")]
        public string ApplicationID { get; set; }

        [Required]
        [DataRowKeyAttribute("ContractID")]
        public string ProjectID { get; set; }

        public int CompanyAppSeqNo { get; set; }

        [DataRowKeyAttribute("ContainerID")]
        public string WFFamilyID { get; set; }

        public string DeploymentSiteFamilyID { get; set; }
        /// <summary>
        /// Company Id
        /// </summary>
        [DataRowKeyAttribute("CompanyID")]
        public string CompanyID { get; set; }

        public string ProjectsWithDeployTmplt { get; set; }

        public IList<SelectListItem> ProjectList { get; set; }

        public IList<SelectListItem> WFFamilyList { get; set; }

        public IList<SelectListItem> DeploymentFamilyList { get; set; }

        [DataRowKeyAttribute("UploadBy")]
        public string UploadBy { get; set; }
    }
}
