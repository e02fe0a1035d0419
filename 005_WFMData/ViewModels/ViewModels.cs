/*
 * View models for a workflow manager: the editable parts of a template (header, phase, step, data
 * group, data element and its validation) and views of individual workflows (lists, phases, steps,
 * step submissions, controls, uploads, contacts). Most types are plain property bags. The logic
 * sits in constructors that turn enum values into SelectListItem lists, labelling each item
 * through a ComponentResourceManager over WFMEnumResource, and in two getters that parse stored
 * JSON text into dictionaries. StepDetails then drops step types according to Activation feature
 * checks, and TemplateStep runs that filtering again for its nested Details.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using AdminStudio.Global;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;
using WFM.Data.Resources.WFMEnums;
using System.Data;
using System.Web.Mvc;
using static WFM.Data.WFMEnums;

namespace WFM.Data.ViewModels
{
    /// <summary>
    /// Base of TemplateMain, TemplatePhase, StepDetails (and so TemplateStep),
    /// TemplateDataMajorItem and DataElimentValidation with its subclasses, giving each the same
    /// pair of JSON text properties. Both are kept as raw strings; nothing in these classes parses
    /// them.
    /// </summary>
    public class TemplatePermissions
    {

        public string JsonPermissions { get; set; }

        public string JsonNotifications { get; set; }
    }
    /// <summary>
    /// Flat record of one condition entry tied to a template by TemplateID; the major item id and
    /// the minor item id each carry their own sort order.
    /// </summary>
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

    /// <summary>
    /// Model for a template header: counts, dates, status, ownership flags and the TemplateTypes
    /// choice list that the constructor fills, plus the inherited permission JSON.
    /// </summary>
    public class TemplateMain : TemplatePermissions
    {
        /// <summary>
        /// Fills TemplateTypes once per instance. Every TemplateType member except Deployment
        /// becomes an item whose Value is the member's number as decimal text and whose Text is the
        /// resource string keyed "TemplateType_" plus the member name; a key missing from the
        /// resources leaves Text null. Value holds numbers, matching the int type of the
        /// TemplateType property below.
        /// </summary>
        public TemplateMain()
        {
            // WFEnums resource helper
            ComponentResourceManager enumRsm = new ComponentResourceManager(typeof(WFMEnumResource));

            // Enum.Parse on the member's own name, ignoring case, returns that same member, so the
            // int cast simply yields its numeric value; a member equal to 3 gives Value "3". The
            // Where runs before the Select, so Deployment gets neither an item nor a resource
            // lookup.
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

        /// <summary>
        /// The MVC Required check rejects a null, empty or whitespace-only name by default.
        /// </summary>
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

        /// <summary>
        /// Nullable, so an unset value stays null instead of becoming 0.
        /// </summary>
        public int? IsInUse
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the numeric template type; compare it with the Value strings in TemplateTypes,
        /// which are the same numbers in text form.
        /// </summary>
        public int TemplateType
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by the constructor; assigning a new list replaces the filtered one, so Deployment
        /// would appear only if the new list includes it.
        /// </summary>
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

    /// <summary>
    /// Model for one phase of a template: its name, type, links to neighbouring items, branch
    /// settings, permissions and the ItemType choice list.
    /// </summary>
    public class TemplatePhase : TemplatePermissions
    {
        /// <summary>
        /// Starts ASWorkflowID at 0 and fills ItemType from every WFMajorItemType member. Unlike
        /// TemplateMain, Value here is the member name, not its number, so a selected value has to
        /// be matched back by name; Text comes from the resource key "WFMajorItemType_" plus the
        /// name.
        /// </summary>
        public TemplatePhase()
        {
            ASWorkflowID = 0;
            ItemType = new List<System.Web.Mvc.SelectListItem>();
            // WFEnums resource helper
            ComponentResourceManager enumRsm = new ComponentResourceManager(typeof(WFMEnumResource));

            WFMEnums.WFMajorItemType[] arr = (WFMEnums.WFMajorItemType[])Enum.GetValues(typeof(WFMEnums.WFMajorItemType));
            // The empty list created above is replaced here. Renaming an enum member changes both
            // the Value sent to views and the resource key looked up, so the resource entry has to
            // be renamed with it.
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
        /// <summary>
        /// nLinkToBranch and nLinkToMerge are ints here; WFPhases further down keys bool properties
        /// to the same two names.
        /// </summary>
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

         /// <summary>
         /// Raw JSON text; BranchConditionsList parses it on every read.
         /// </summary>
         public string BranchConditions { get; set; }

        /// <summary>
        /// Parses BranchConditions on every read into a dictionary from string keys to
        /// PhaseBranchOptions. A null or empty string is first replaced by "{}", so the getter
        /// writes to BranchConditions as a side effect and then returns an empty dictionary; later
        /// reads of BranchConditions give "{}", not null. Each call builds a fresh dictionary, so
        /// changes made to the result never reach the string, and text that is not valid JSON for
        /// this shape makes the serializer throw.
        /// </summary>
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

        /// <summary>
        /// Groups PhasePermissions by CompanyId, with the groups in the order in which each company
        /// first appears. PhasePermissions has no default, so it must be assigned first; a null
        /// source makes GroupBy throw ArgumentNullException. For permissions with company ids A, B,
        /// A the result holds a group A with two entries and a group B with one.
        /// </summary>
        public IEnumerable<IGrouping<string, TemplateObjectPermission>> GetPermissionGroups()
        {
            return PhasePermissions.GroupBy(m => m.CompanyId);
        }

        public bool IsSytemTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// A string, separate from the int SortOrder above.
        /// </summary>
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

        /// <summary>
        /// Filled by the constructor with one item per WFMajorItemType member.
        /// </summary>
        public List<System.Web.Mvc.SelectListItem> ItemType
        {
            get;
            set;
        }

        
    }

    /// <summary>
    /// Model for a step's detail settings: step type, roles, API method choices, data to collect
    /// and the MinorItemType choice list, which the constructor filters by licensed features.
    /// TemplateStep derives from this class and also keeps a separate StepDetails in its Details
    /// property.
    /// </summary>
    public class StepDetails : TemplatePermissions
    {
        /// <summary>
        /// Backing field for StepRoles; the constructor sets it to an empty list, so StepRoles is
        /// not null on a new instance.
        /// </summary>
        IEnumerable<RolesList> rolesList;

        /// <summary>
        /// Builds MinorItemType from every WFMinorStepType member, using the member name as Value
        /// and the resource string keyed "WFMinorStepType_" plus that name as Text, then removes
        /// the types whose feature is off. The feature checks are read only here, so a later change
        /// in activation does not alter the list of an instance that already exists.
        /// </summary>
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
            // Without the ConflictSolver feature the three automated types, conflict analysis,
            // import and validation, are removed. Each removal looks the item up by its Value; if
            // nothing matches, FirstOrDefault gives null and List.Remove(null) just returns false,
            // so the list stays as it was.
            if (!Activation.Instance.IsAvailable(Activation.Feature.ConflictSolver))
            {
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AutomatedConflictAnalysis.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AutomatedImport.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);

                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AutomatedValidation.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
            }

            // The two software licence types, allocate and deallocate, stay only when
            // EnabledAllocation reports the AdminStudio feature available.
            if (!this.EnabledAllocation())
            {
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.AllocateSoftwareLicense.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.DeallocateSoftwareLicense.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
            }


            // Without AS integration both ASIntegrationStep and ASReportType are dropped; with all
            // three checks failing, up to seven entries leave the full enum list.
            if (!Activation.Instance.IsASIntegration)
            {
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.ASIntegrationStep.ToString())).FirstOrDefault();
                MinorItemType.Remove(item); 
                item = MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.ASReportType.ToString())).FirstOrDefault();
                MinorItemType.Remove(item);
            }

            // Both role collections start empty rather than null.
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
        /// <summary>
        /// Returns true only when Activation reports the AdminStudio feature available. It reads no
        /// instance state, so the constructor can call it before the role lists exist.
        /// </summary>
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

        /// <summary>
        /// Required with a fixed message: a null, empty or whitespace-only selection fails model
        /// validation.
        /// </summary>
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

    /// <summary>
    /// Step model for the template editor. It inherits every StepDetails member and adds the step's
    /// ids, email template settings, SLA and timing values, sort order, conditions and permissions.
    /// Because it is a StepDetails and also holds a second one in Details, there are two
    /// independent sets of detail values, and code has to pick the right one.
    /// </summary>
    public class TemplateStep : StepDetails
    {
       
        /// <summary>
        /// The base StepDetails constructor runs first and builds this object's MinorItemType;
        /// creating Details runs the same filtering again for the nested instance. DuePeriod
        /// defaults to 5 and RiskPeriod to 2, EmailTemplates starts empty and ConditionOptions is a
        /// fresh object.
        /// </summary>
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
        /// <summary>
        /// An int flag named Required, distinct from the Required validation attribute used on
        /// WFMinorItemDesc.
        /// </summary>
        public int Required
        {
            get;
            set;
        }

        /// <summary>
        /// The Range rejects a negative sort order; 0 and any positive int pass.
        /// </summary>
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

        /// <summary>
        /// Nullable with a non-negative Range: a null value passes RangeAttribute, so an empty
        /// field is accepted, while -1 fails with the message shown. The same holds for RiskPeriod.
        /// </summary>
        [Range(0, Int32.MaxValue, ErrorMessage = "Please enter a valid positive number")]
        public int? DuePeriod { get; set; }

        [Range(0, Int32.MaxValue, ErrorMessage = "Please enter a valid positive number")]
        public int? RiskPeriod { get; set; }

        /// <summary>
        /// The DataRowKey string here is "EmailStepComplete" although the property is named
        /// EmailStepInitialized; the other email properties in this class carry no key.
        /// </summary>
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

        /// <summary>
        /// Created by the constructor, so it is not null on a new step.
        /// </summary>
        public WFMConditionOptions ConditionOptions { get; set; }

        public string ConditionId { get; set; }

        public string SelectionText { get; set; }

        public IEnumerable<System.Web.Mvc.SelectListItem> Conditions { get; set; }


        public IEnumerable<TemplateObjectPermission> StepPermissions { get; set; }


        /// <summary>
        /// A second StepDetails with its own filtered MinorItemType, separate from the members this
        /// class inherits.
        /// </summary>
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

    /// <summary>
    /// Model for a data group of a template: name, sample file, group type, counts, condition
    /// settings, permissions and the ItemType choice list.
    /// </summary>
    public class TemplateDataMajorItem : TemplatePermissions
    {

        /// <summary>
        /// Sets UsedByWF to 0, creates ConditionOptions and fills ItemType from every
        /// TemplateDataGroupType member, with the member name as Value and the resource string
        /// keyed "TemplateDataGroupType_" plus the name as Text.
        /// </summary>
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

    /// <summary>
    /// Flat parameter set for a data element: its type, owning ids, file, directory, SQL and web
    /// service source settings, and condition and rollback flags. Several members share names with
    /// DataElementDetails, but the web service ids differ: WebServiceId and WebMethodId here
    /// against WebServiceListId and WebServiceMethodId there.
    /// </summary>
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

    /// <summary>
    /// Validation rule of a data element; it is the base of ExternalDataSourceAttribues and so of
    /// DataElementDetails, which carry these members beside their own.
    /// </summary>
    public class DataElimentValidation:  TemplatePermissions
    {
        /// <summary>
        /// Backing field for ValidationTypeId; its setter also updates ValidationType.
        /// </summary>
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

        /// <summary>
        /// Setting the id casts it to DataElementValidationType and stores the result in
        /// ValidationType, so binding the number also fills the enum. The cast does no range check:
        /// an int matching no member is stored without error. The link runs one way only; assigning
        /// ValidationType directly leaves this id unchanged, so the two can disagree.
        /// </summary>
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

        /// <summary>
        /// The error text comes from WFMEnumResource under ValidationExpressionRequired rather than
        /// a fixed string, so the message follows that resource file; ValidationMessage below works
        /// the same way.
        /// </summary>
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

    /// <summary>
    /// Adds SQL source settings to the validation model. StringLength caps the query text at 1000
    /// characters and the persisted column name at 250; longer input fails model validation with
    /// the given message.
    /// </summary>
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

    /// <summary>
    /// Full editor model for a data element: value, defaults and selection text, validation,
    /// rollback options and the choice lists for directory, pick list, SQL, web service and AS
    /// sources. It inherits SqlString and PersisteColumnName and also declares SqlQuery and
    /// PsersistColumnName with the same 1000 and 250 limits; these are separate properties.
    /// </summary>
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

        /// <summary>
        /// Creates empty SearchParamList, DirectoryDataElement and WebServiceList and fills UiTypes
        /// with one item per WebServiceUiType member; the other choice lists get no default and
        /// stay null until assigned. Unlike the other enum lists in this file, UiTypes uses the raw
        /// member name as Text, with no resource lookup.
        /// </summary>
        public DataElementDetails()
        {
            this.SearchParamList = new List<System.Web.Mvc.SelectListItem>();
            this.DirectoryDataElement = new List<System.Web.Mvc.SelectListItem>();
            this.WebServiceList = new List<System.Web.Mvc.SelectListItem>();


            this.UiTypes = new List<System.Web.Mvc.SelectListItem>();

            foreach (WFMEnums.WebServiceUiType UiItem in Enum.GetValues(typeof(WFMEnums.WebServiceUiType)))
            {
                // Parsing the member's own name gives back that member, so UiKey is its numeric
                // value; a member equal to 1 yields Value "1", which matches the int UiType
                // property.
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

        /// <summary>
        /// TextValue, DefaultValues and SelectionValue each allow at most 80 characters.
        /// </summary>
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

        /// <summary>
        /// A separate DataElimentValidation, independent of the validation members this class
        /// inherits; the constructor does not create it, so it starts null.
        /// </summary>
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

        /// <summary>
        /// Same pattern as BranchConditionsList in TemplatePhase: a null or empty RollbackOptions
        /// is rewritten to "{}" before parsing, every read returns a new dictionary from string
        /// keys to PhaseBranchOptions, edits to that dictionary do not reach RollbackOptions, and
        /// malformed JSON makes the serializer throw.
        /// </summary>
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

        /// <summary>
        /// Text form next to the typed ServiceMethodOptions list; nothing in this class converts
        /// one into the other.
        /// </summary>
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

    /// <summary>
    /// Abstract shape of a tree node: id, parent id, display name and node type, all strings that
    /// each subclass must implement. WorkflowNode below declares the same four names but does not
    /// derive from this class.
    /// </summary>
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

    /// <summary>
    /// Plain set of strings for a new project; Children is a single string, not a collection.
    /// </summary>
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

    /// <summary>
    /// Notification settings for one workflow: the chosen company, the workflow tree, root-level
    /// and item-level notification entries, and whether notifications are overridden.
    /// </summary>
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

    /// <summary>
    /// Node of the workflow tree: ItemId is marked as key, ItemParent as the parent field, and the
    /// two sort orders and NodeType as internal. The Link attribute on ItemName lists "ItemId" and
    /// "ItemParent" as strings matching these property names, so a rename has to update them as
    /// well.
    /// </summary>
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
    /// <summary>
    /// One notification entry: the application, parent, item id and node type it applies to, the
    /// person, email, role, subscriber and user name it concerns, and its notification value,
    /// status text and action type.
    /// </summary>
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

    /// <summary>
    /// The constructor sets RelatedWFList to an empty list, so it can be enumerated without a null
    /// check; SelectedKeys is a single string.
    /// </summary>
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

    /// <summary>
    /// Grid row for one related workflow; ApplicationID carries GridKeyColumn and SiteName carries
    /// InternalField(value: false).
    /// </summary>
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

    /// <summary>
    /// Rollback request for one item of an application, with the rollback comment, email recipients
    /// and email comment as separate strings.
    /// </summary>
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

    /// <summary>
    /// Contact for one workflow item: the fields of WFContactData plus the owning application,
    /// company and item ids and a ContactJson string.
    /// </summary>
    public class WFContact: WFContactData
    {
        public string ApplicationId { get; set; }
        public string CompanyId { get; set; }
        public string ApplicationItemId { get; set; }
        public string ContactJson { get; set; }
    }

    /// <summary>
    /// Contact fields keyed by the int Id.
    /// </summary>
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


    /// <summary>
    /// State of one data control on a workflow page: its type, ids, current and saved values,
    /// submit, accept, cancel and disable flags, position indexes, validation rules, uploads and
    /// contacts.
    /// </summary>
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

        /// <summary>
        /// A System.Data.DataView, which keeps a reference to the table it views.
        /// </summary>
        public DataView DataMinorSet { get; set; }

        public int ControlIndex { get; set; }

        public int MinorPanelIndex { get; set; }

        public string SortOrder { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so order is kept and the same key may occur
        /// more than once.
        /// </summary>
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

    /// <summary>
    /// Phase of a workflow. Several DataRowKeyAttribute strings differ from the property names:
    /// PhaseID uses "WFMajorItemId", PreviousPhaseID "PreviousItemId", Comments "DataText" and
    /// PhaseType "WFMajorItemType". The members from Complete onward carry no key.
    /// </summary>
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
        /// <summary>
        /// LinkToBranch and LinkToMerge are bools keyed to nLinkToBranch and nLinkToMerge, which
        /// TemplatePhase holds as ints.
        /// </summary>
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

    /// <summary>
    /// Grid row of the workflow list. IsCopy carries IncludeIf("ShowCopy", 1) and the
    /// CopyCommandView value template, Name is a link column keyed to "ApplicationLName", and
    /// ApplicationID is the key. DaysInphase, AssignedUser and Submitter carry no
    /// DataRowKeyAttribute.
    /// </summary>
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

        /// <summary>
        /// DateUploaded is keyed to "UploadDate".
        /// </summary>
        [DataRowKeyAttribute("UploadDate")]
        public DateTime  DateUploaded { get; set; }

        public int DaysInphase { get; set; }

        public string AssignedUser { get; set; }

        public string Submitter { get; set; }
    }

    /// <summary>
    /// Shorter workflow summary that repeats the Name, ApplicationID, WFNumber and project
    /// attributes of WFList and adds the type, a status summary and two flags.
    /// </summary>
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
    /// <summary>
    /// The only class in this file marked Serializable; its six strings describe a custom link by
    /// text, target, URL, parameter, controller and action.
    /// </summary>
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

    /// <summary>
    /// Editable workflow properties. The constructor makes StatusList and WFFamilyList empty lists;
    /// ApplicationName is required and keyed to "ApplicationLName", like Name in WFList and
    /// WorkFlow.
    /// </summary>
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

    /// <summary>
    /// Submission of one step's data: application, step and phase ids, page index, the list of
    /// DataItem fields, an action type and comment and email extras.
    /// </summary>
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

    /// <summary>
    /// Step submission with edit and time-spent settings; WFNormalStepData repeats all these
    /// members and adds OldComments.
    /// </summary>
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

    /// <summary>
    /// One required data value with its group and item names, their sort orders, the owning
    /// application and step, and its condition status.
    /// </summary>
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
    /// <summary>
    /// One posted field value; every member is a string except PackagerRowId, so IsCond and Value
    /// need parsing wherever a flag or number is expected.
    /// </summary>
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

    /// <summary>
    /// Same members as WFSLAStepData plus OldComments.
    /// </summary>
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


    /// <summary>
    /// Upload and status record for one package. PackageRowID is a string here, while
    /// DataItem.PackagerRowId is an int.
    /// </summary>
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



    /// <summary>
    /// Name and value of one package property, with its package id, product name, source minor item
    /// id and a status text governed by SetStatus.
    /// </summary>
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
    /// <summary>
    /// Named group of data elements; the constructor creates an empty list, so elements can be
    /// added straight away. The property DataElements shares its name with its element class
    /// DataElements.
    /// </summary>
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

    /// <summary>
    /// File name with its transform file names as an array, which starts null.
    /// </summary>
    public class TransfomrFileList
    {
        public string FileName { get; set; }

        public string[] TransformFiles{ get; set; }
    }

    /// <summary>
    /// Transform upload entry: the AS transform id, the ASIntRefId it belongs to and its upload
    /// path.
    /// </summary>
    public class TransformFile
    {
        public string AsTransformId { get; set; }

        public string ASIntRefId { get; set; }

        public string UploadPath { get; set; }
    }
    /// <summary>
    /// Step of a workflow, keyed through DataRowKeyAttribute strings. IsRequired,
    /// HasConditionStatus, TrackSLA, TrackStepSLA, HasSelectionValue, DuePeriodDays and
    /// RiskPeriodDays are public fields, not properties, and the members from UserName onward carry
    /// no key.
    /// </summary>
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

        /// <summary>
        /// These fields start at false or 0; DuePeriodDays and RiskPeriodDays start at 0, while a
        /// new TemplateStep starts DuePeriod and RiskPeriod at 5 and 2.
        /// </summary>
        [DataRowKeyAttribute("Required")]
        public bool IsRequired = false;

        [DataRowKeyAttribute("ConditionStatus")]
        public bool HasConditionStatus = false;

        [DataRowKeyAttribute("TrackSLA")]
        public bool TrackSLA = false;

        [DataRowKeyAttribute("TrackStepSLA")]
        public bool TrackStepSLA = false;

        /// <summary>
        /// A string, not a bool, and null until assigned.
        /// </summary>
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

    /// <summary>
    /// Row of an uploaded file list: DownloadLink uses the Templates/DownloadFile value template,
    /// and FileStatus and FileType carry IncludeIf("ShowStatus", true).
    /// </summary>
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


    /// <summary>
    /// Workflow creation model. Name and ProjectID are required, and Name rejects empty strings
    /// with the given message. The keys map ProjectID to "ContractID" and WFFamilyID to
    /// "ContainerID"; CompanyAppSeqNo, DeploymentSiteFamilyID, ProjectsWithDeployTmplt and the
    /// three lists carry none.
    /// </summary>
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
