using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using AdminStudio.Global;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;
using WFM.Data.Resources.WFMEnums;

namespace WFM.Data.ViewModels
{
    public class TemplatePermissions
    {

        public string JsonPermissions { get; set; }

        public string JsonNotifications { get; set; }
    }
    public class TemplateCondition
    {
        public Guid ConditionID { get; set; }

        public Guid TemplateID { get; set; }

        public int DataOrWF { get; set; }

        public Guid MajorItemID { get; set; }

        public int MajorSortOrder { get; set; }

        public Guid MinorItemID { get; set; }

        public int MinorSortOrder { get; set; }

        public string ItemName { get; set; }

    }

    public class TemplateMain : TemplatePermissions
    {
        public TemplateMain()
        {
            // WFEnums resource helper
            ComponentResourceManager enumRsm = new ComponentResourceManager(typeof(WFMEnumResource));

            TemplateTypes = ((WFMEnums.TemplateType[])Enum.GetValues(typeof(WFMEnums.TemplateType))).Where(vallue => vallue != WFMEnums.TemplateType.Deployment).Select(value => new System.Web.Mvc.SelectListItem
            {
                Value = ((int)Enum.Parse(typeof(WFMEnums.TemplateType), value.ToString(), true)).ToString(),
                Text = enumRsm.GetString("TemplateType_" + value.ToString())
            }).ToList();
        }

        public string TemplateID
        {
            get;
            set;
        }

        [Required]
        public string TemplateName
        {
            get;
            set;
        }

        public int DataMajorCnt
        {
            get;
            set;
        }

        public int WFMajorCnt
        {
            get;
            set;
        }

        public DateTime CreateDate
        {
            get;
            set;
        }

        public DateTime LastUpdate
        {
            get;
            set;
        }

        public string UpdatedBy
        {
            get;
            set;
        }

        public string TemplateFilePathURL
        {
            get;
            set;
        }

        public string SCompanyID
        {
            get;
            set;
        }

        public int? IsInUse
        {
            get;
            set;
        }

        public int TemplateType
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> TemplateTypes
        {
            get;
            set;
        }

        public WFMEnums.TemplateStatus Status
        {
            get;
            set;
        }


        public string OriginalTemplateID
        {
            get;
            set;
        }

        public bool IsGlobal
        {
            get;
            set;
        }

        public bool IsSystemTemplate
        {
            get;
            set;
        }

        public string FolderName
        {
            get;
            set;
        }

        public int ProjectCount
        {
            get;
            set;
        }
        public int ApplicationCount
        {
            get;
            set;
        }

        public string StatusMessage
        {
            get;
            set;
        }


        public IEnumerable<TemplateRootNotification> TemplateNotifications { get; set; }

        public bool IsAirIntegrated { get; set; }
    }

    public class TemplatePhase : TemplatePermissions
    {
        public TemplatePhase()
        {
            ASWorkflowID = 0;
            ItemType = new List<System.Web.Mvc.SelectListItem>();
            // WFEnums resource helper
            ComponentResourceManager enumRsm = new ComponentResourceManager(typeof(WFMEnumResource));

            WFMEnums.WFMajorItemType[] arr = (WFMEnums.WFMajorItemType[])Enum.GetValues(typeof(WFMEnums.WFMajorItemType));
            ItemType = arr.Select(value => new System.Web.Mvc.SelectListItem
            {
                Value = value.ToString(),
                Text = enumRsm.GetString("WFMajorItemType_" + value.ToString())

            }).ToList();
        }

        public string WFMajorItemID
        {
            get;
            set;
        }

        public string TemplateID
        {
            get;
            set;
        }

        [Required]
        public string WFMajorItemName
        {
            get;
            set;
        }

        public WFMEnums.WFMajorItemType WFMajorItemType
        {
        
            get;
            set;
        }

        public int WFMinorCnt
        {
            get;
            set;
        }

        public int SortOrder
        {
            get;
            set;
        }

        public int ASWorkflowID
        {
            get;
            set;
        }

        public string PreviousItemID
        {
            get;
            set;
        }
        public string NextItemID
        {
            get;
            set;
        }
        public int nLinkToBranch
        {
            get;
            set;
        }
        public int nLinkToMerge
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> AdminStudioWF { get; set; }

        public string PhaseConditionId { get; set; }

        public IEnumerable<System.Web.Mvc.SelectListItem> BranchToList { get; set; }

        public IEnumerable<WFMConditionOptions> BranchOptions { get; set; }

         public string BranchConditions { get; set; }

        public IDictionary<string,PhaseBranchOptions> BranchConditionsList
        {
            get
            {
                if (string.IsNullOrEmpty(this.BranchConditions))
                {
                    this.BranchConditions = "{}";
                }
                return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<IDictionary<string,PhaseBranchOptions>>(this.BranchConditions);
            }
            
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> Conditions { get; set; }


        public IEnumerable<TemplateObjectPermission> PhasePermissions { get; set; }

        public IEnumerable<IGrouping<string, TemplateObjectPermission>> GetPermissionGroups()
        {
            return PhasePermissions.GroupBy(m => m.CompanyId);
        }

        public bool IsSytemTemplate
        {
            get;
            set;
        }

        public string SortOrders
        {
            get;
            set;
        }

        public bool TemplateInUse
        {
            get;
            set;
        }

        public IEnumerable<string> FollowingPhases
        {
            get;
            set;
        }

        public List<System.Web.Mvc.SelectListItem> ItemType
        {
            get;
            set;
        }

        
    }

    public class StepDetails : TemplatePermissions
    {
        IEnumerable<RolesList> rolesList;

        public StepDetails()
        {
            bool def = Activation.Instance.IsAESActivated;
            System.Web.Mvc.SelectListItem item;
            MinorItemType = new List<System.Web.Mvc.SelectListItem>();
            // WFEnums resource helper
            ComponentResourceManager enumRsm = new ComponentResourceManager(typeof(WFMEnumResource));
            WFMEnums.WFMinorStepType[] minorStepTypes = (WFMEnums.WFMinorStepType[])Enum.GetValues(typeof(WFMEnums.WFMinorStepType));
            MinorItemType = minorStepTypes.Select(value => new System.Web.Mvc.SelectListItem
            {
                Value = value.ToString(),
                Text = enumRsm.GetString("WFMinorStepType_" + value.ToString())

            }).ToList();
            if (!Activation.Instance.IsAvailable(Activation.Feature.ConflictSolver))
            {
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AutomatedConflictAnalysis.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AutomatedImport.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);

                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AutomatedValidation.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
            }

            if (!this.EnabledAllocation())
            {
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AllocateSoftwareLicense.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.DeallocateSoftwareLicense.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
            }


            if (!Activation.Instance.IsASIntegration)
            {
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.ASIntegrationStep.ToString())).FirstOrDefault();
                MinorItemType.Remove(item); 
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.ASReportType.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
            }

            rolesList = new List<RolesList>();
            RolesForStep = new List<string>();
        }
        public WFMEnums.WFMinorStepType StepType
        {
            get;
            set;
        }

        public IEnumerable<RolesList> StepRoles
        {
            get { return rolesList; }
            set { rolesList = value; }
        }

        public List<string> RolesForStep
        {
            get;
            set;
        }
        public string SelectedRolesForStep
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> ASWebApiMethods
        {
            get;
            set;
        }
        public string SelectedApiMethodId
        {
            get;
            set;
        }

        public string ApIURl
        {
            get;
            set;
        }

        public IEnumerable<AsApiParameters> AsAPIMethodParams
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> ASAPIParams { get; set; }


        public bool ASRootAvailable
        {
            get;
            set;
        }
        private bool EnabledAllocation()
        {
            bool toReturn = false;

            if (Activation.Instance.IsAvailable(Activation.Feature.AdminStudio))
            {
                toReturn = true;
            }

            return toReturn;
        }

        /// <summary>
        /// List of minor item type
        /// </summary>
        public List<System.Web.Mvc.SelectListItem> MinorItemType
        {
            get;
            set;
        }

        public int ConditionStatus
        {
            get;
            set;
        }

        public string ConditionItemID
        {
            get;
            set;
        }

        public string ConditionSelectionValue
        {
            get;
            set;
        }

        public string WFDataMajorItemId
        {
            get;
            set;
        }

        public int CollectDGForStep
        {
            get;
           
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> DataItemToCollect { get; set; }

        public string PopupFileNameURL
        {
            get;
            set;
        }

        public string CustomSiteUrl
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> ApprovalList { get; set; }

        public string ApprovalListId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> ScriptFiles { get; set; }

        public string APIParamsJson { get; set; }

        [Required(ErrorMessage = "Please select atleast one option.")]
        public string SeletcedMinorItemDetails { get; set; }


        public List<System.Web.Mvc.SelectListItem> MinorItemDetails
        {
            get;
            set;
        }

        public string AppCatalogXMLPath
        {
            get;
            set;
        }
    }

    public class TemplateStep : StepDetails
    {
       
        public TemplateStep()
        {
            this.EmailTemplates = new List<System.Web.Mvc.SelectListItem>();
            this.ConditionOptions = new WFMConditionOptions();
            this.Details = new StepDetails();
            this.DuePeriod = 5;
            this.RiskPeriod = 2;
        }

        public string TemplateID
        {
            get;
            set;
        }

        public string WFMinorItemID
        {
            get;
            set;
        }

        public string WFMajorItemID
        {
            get;
            set;
        }

        public WFMEnums.WFMajorItemType WFMajorItemType
        {
            get;
            set;
        }

        public int DataEntryItemCount
        {
            get;
            set;
        }

        [Required]
        public string WFMinorItemDesc
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> EmailTemplates
        {
            get;
            set;
        }
        
        public int WFMinorItemType
        {
            get;
            set;
        }

        public int TrackforWFSLA
        {
            get;
            set;
        }

        public int TrackStepSLA
        {
            get;
            set;
        }

        public int PopupWindowHeight
        {
            get;
            set;
        }

        public int PopupWindowWidth
        {
            get;
            set;
        }
        public int Required
        {
            get;
            set;
        }

        [Range(0, Int32.MaxValue, ErrorMessage = "Value must be a positive number")]
        public int SortOrder
        {
            get;
            set;
        }

        public int TimeSpentIncrement
        {
            get;
            set;
        }

        public int SendNoticeSC
        {
            get;
            set;
        }

        public int SendNoticeCustomer
        {
            get;
            set;
        }

        public string PreviousItemID
        {
            get;
            set;
        }
        public string NextItemID
        {
            get;
            set;
        }

        [Range(0, Int32.MaxValue, ErrorMessage = "Please enter a valid positive number")]
        public int? DuePeriod { get; set; }

        [Range(0, Int32.MaxValue, ErrorMessage = "Please enter a valid positive number")]
        public int? RiskPeriod { get; set; }

        [DataRowKey("EmailStepComplete")]
        public string EmailStepInitialized
        {
            get;
            set;
        }
        public string EmailTemplateIdInitialized
        {
            get;
            set;
        }

        public string EmailEdit
        {
            get;
            set;
        }
        public string EmailTemplateIdEdit
        {
            get;
            set;
        }

        public string EmailRollback
        {
            get;
            set;
        }
        public string EmailTemplateIdRollback
        {
            get;
            set;
        }


        public string EmailTemplateIdStepCompleted
        {
            get;
            set;
        }

        public string EmailStepCompleted
        {
            get;
            set;
        }

        public WFMConditionOptions ConditionOptions { get; set; }

        public string ConditionId { get; set; }

        public string SelectionText { get; set; }

        public IEnumerable<System.Web.Mvc.SelectListItem> Conditions { get; set; }


        public IEnumerable<TemplateObjectPermission> StepPermissions { get; set; }


        public StepDetails Details
        {
            get;
            set;
        }


        public bool IsSytemTemplate
        {
            get;
            set;
        }

        public string SortOrders
        {
            get;
            set;
        }

        public bool TemplateInUse
        {
            get;
            set;
        }


        public bool LimitToAssingedUsers
        {
            get;
            set;
        }

        public string PreferredRoleToNotify
        {
            get;
            set;
        }


    }

    public class TemplateDataMajorItem : TemplatePermissions
    {

        public TemplateDataMajorItem()
        {
            this.ConditionOptions = new WFMConditionOptions();
            this.UsedByWF = 0;
            ItemType = new List<System.Web.Mvc.SelectListItem>();
            // WFEnums resource helper
            ComponentResourceManager enumRsm = new ComponentResourceManager(typeof(WFMEnumResource));

            WFMEnums.TemplateDataGroupType[] obj = (WFMEnums.TemplateDataGroupType[])Enum.GetValues(typeof(WFMEnums.TemplateDataGroupType));
            ItemType = obj.Select(value => new System.Web.Mvc.SelectListItem
            {
                Value = value.ToString(),
                Text = enumRsm.GetString("TemplateDataGroupType_" + value.ToString())

            }).ToList();
        }

        public string DataMajorItemID
        {
            get;
            set;
        }

        public string TemplateID
        {
            get;
            set;
        }

        [Required]
        public string DataMajorItemName
        {
            get;
            set;
        }

        public string DataMajorItemSampleFileURL
        {
            get;
            set;
        }

        public WFMEnums.TemplateDataGroupType DataMajorItemType
        {
            get;
            set;
        }

        public int DataMinorCnt
        {
            get;
            set;
        }

        public int SortOrder
        {
            get;
            set;
        }

        public string SortOrders
        {
            get;
            set;
        }

        public int ConditionStatus
        {
            get;
            set;
        }

        public string ConditionItemID
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> Conditions { get; set; }

        public WFMConditionOptions ConditionOptions { get; set; }

        public string SelectionValue
        {
            get;
            set;
        }

        public int UsedByWF
        {
            get;
            set;
        }

        public IEnumerable<TemplateObjectPermission> DataGroupPermissions { get; set; }

        public bool IsSytemTemplate
        {
            get;
            set;
        }

        public int IsFirstGroup
        {
            get;
            set;
        }

        public int InitialCollectionCount
        {
            get;
            set;
        }

        public bool TemplateInUse
        {
            get;
            set;
        }

        public List<System.Web.Mvc.SelectListItem> ItemType
        {
            get;
            set;
        }

    }

    public class DataElementParams
    {

        public WFMEnums.TemplateElementType DataType
        {
            get;
            set;
        }

        public string TemplateId
        {
            get;
            set;
        }

        public string DataMinorItemID
        {
            get;
            set;
        }

        public string InputFileName
        {
            get;
            set;
        }

        public string ColumnValueName
        {
            get;
            set;
        }

        public string DirecotryServiceID
        {
            get;
            set;
        }

        public string SQLDataSourceID
        {
            get;
            set;
        }

        public string WebServiceId
        {
            get;
            set;
        }

        public string WebMethodId
        {
            get;
            set;
        }

        public int IsCondition
        {
            get;
            set;
        }

        public int SupportAutoRollback
        {
            get;
            set;
        }

        public string ConditionId { get; set; }

        public string DataMajorId { get; set; }

        public string DetailsURL { get; set; }
    }

    public class DataElimentValidation:  TemplatePermissions
    {
        private int _ValidationTypeId;

        public string DataMinorItemID
        {
            get;
            set;
        }

        public string ValidationId
        {
            get;
            set;
        }

        public WFMEnums.DataElementValidationType ValidationType
        {
            get;
            set;
        }

        public int ValidationTypeId
        {

            get
            {
                return this._ValidationTypeId;
            }
            set
            {
                this._ValidationTypeId = value;
                this.ValidationType = (WFMEnums.DataElementValidationType)this._ValidationTypeId;
            }

        }

        [Required(ErrorMessageResourceName = "ValidationExpressionRequired", ErrorMessageResourceType = typeof(WFMEnumResource))]
        public string ValidationExpression
        {
            get;
            set;
        }

        [Required(ErrorMessageResourceName = "ValidationMessageRequired", ErrorMessageResourceType = typeof(WFMEnumResource))]
        public string ValidationMessage
        {
            get;
            set;
        }
    }

    public class ExternalDataSourceAttribues : DataElimentValidation
    {
        [StringLength(1000, ErrorMessage = "Field length can not be more than 1000")]
        public string SqlString
        {
            get;
            set;
        }

        public string SQLDataSourceID
        {
            get;
            set;
        }

        public string DataSourceName
        {
            get;
            set;
        }

        [StringLength(250, ErrorMessage = "Field length can not be more than 250")]
        public string PersisteColumnName
        {
            get;
            set;
        }
    }

    public class DataElementDetails : ExternalDataSourceAttribues
    {

        public IEnumerable<System.Web.Mvc.SelectListItem> ASWebApiMethods
        {
            get;
            set;
        }
        public string SelectedApiMethodId
        {
            get;
            set;
        }

        public string ApIURl
        {
            get;
            set;
        }

        public IEnumerable<AsApiParameters> AsAPIMethodParams
        {
            get;
            set;
        }

        public bool ASRootAvailable
        {
            get;
            set;
        }

        public DataElementDetails()
        {
            this.SearchParamList = new List<System.Web.Mvc.SelectListItem>();
            this.DirectoryDataElement = new List<System.Web.Mvc.SelectListItem>();
            this.WebServiceList = new List<System.Web.Mvc.SelectListItem>();


            this.UiTypes = new List<System.Web.Mvc.SelectListItem>();

            foreach (WFMEnums.WebServiceUiType UiItem in Enum.GetValues(typeof(WFMEnums.WebServiceUiType)))
            {
                int UiKey = (int)Enum.Parse(typeof(WFMEnums.WebServiceUiType), UiItem.ToString());

                var Uieach = new System.Web.Mvc.SelectListItem
                {
                    Value = UiKey.ToString(),
                    Text = UiItem.ToString()
                };
                this.UiTypes.Add(Uieach);
            }

        }

        public WFMEnums.TemplateElementType DataType
        {
            get;
            set;
        }

        [StringLength(80, ErrorMessage = "Field length can not be more than 80")]
        public string TextValue
        {
            get;
            set;
        }

        public DateTime DateTimeField
        {
            get;
            set;
        }

        public int Validate
        {
            get;
            set;
        }

        public string Validation
        {
            get;
            set;
        }

        public DataElimentValidation ValidationDetails
        {
            get;
            set;
        }

        public string SelectionList
        {
            get;
            set;
        }

        [StringLength(80, ErrorMessage = "Field length can not be more than 80")]
        public string DefaultValues
        {
            get;
            set;
        }

        [StringLength(80, ErrorMessage = "Field length can not be more than 80")]
        public string SelectionValue
        {
            get;
            set;
        }

        public int IsCondition
        {
            get;
            set;
        }

        public int SupportAutoRollback
        {
            get;
            set;
        }

        public IEnumerable<WFMConditionOptions> AutoRollBackOptions { get; set; }

        public string RollbackOptions { get; set; }

        public IDictionary<string, PhaseBranchOptions> RollBackOptionList
        {
            get
            {
                if (string.IsNullOrEmpty(this.RollbackOptions))
                {
                    this.RollbackOptions = "{}";
                }
                return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<IDictionary<string, PhaseBranchOptions>>(this.RollbackOptions);
            }
        }

        public int UsedByWF
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> DirecotryService
        {
            get;
            set;
        }

        public string DirecotryServiceID
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> DirectoryDataElement
        {
            get;
            set;
        }

        public int DirectoryDataElementId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> PickListFiles
        {
            get;
            set;
        }

        public string PickListFilesId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> PickListColumns
        {
            get;
            set;
        }

        public string PickListColumnsId
        {
            get;
            set;
        }

        public string InputFileName
        {
            get;
            set;
        }

        public string ColumnValueName
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> SQLDataSource
        {
            get;
            set;
        } 

        [StringLength(1000, ErrorMessage = "Field length can not be more than 1000")]
        public string SqlQuery
        {
            get;
            set;
        }

        [StringLength(250, ErrorMessage = "Field length can not be more than 250")]
        public string PsersistColumnName
        {
            get;
            set;
        }

        public int UiType
        {
            get;
            set;
        }

        public List<System.Web.Mvc.SelectListItem> UiTypes
        {
            get;
            set;
        }

        public string WebServiceListId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> WebServiceList
        {
            get;
            set;
        }

        public string WebServiceMethodId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> WebServiceMethods
        {
            get;
            set;
        }

        public string SearchParamListId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> SearchParamList
        {
            get;
            set;
        }

        public string DetailsURL { get; set; }

        public IEnumerable<WFMConditionOptions> ServiceMethodOptions { get; set; }

        public string StrServiceMethodOptions { get; set; }

        public IEnumerable<WebserviceParam> ServiceParamOptions { get; set; }
        public string ASPropertiesId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> ASProperties
        {
            get;
            set;
        }

  
        public string AsPropertyValue { get; set; }

        public IEnumerable<System.Web.Mvc.SelectListItem> TargetEnvironments
        {
            get;
            set;
        }

        public string TargetEnvironmentsId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> DistributionEnvironments
        {
            get;
            set;
        }

        public string DistributionEnvironmentsId
        {
            get;
            set;
        }

        public IEnumerable<System.Web.Mvc.SelectListItem> PackageFormats
        {
            get;
            set;
        }

        public string PackageFormatsId
        {
            get;
            set;
        }

        public bool IsCopiedElement { get; set; }
    }

    public abstract class TreeNodeItem
    {
        public abstract string ItemId
        {
            get;
            set;
        }

        public abstract string ItemParent
        {
            get;
            set;
        }

        public abstract string ItemName
        {
            get;
            set;
        }

        public abstract string NodeType
        {
            get;
            set;
        }
    }
}
