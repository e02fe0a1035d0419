/*
 * Holds the shared enumerations and two placeholder list items that the WFM data layer and its
 * callers use to pass codes around as integers. Everything is nested inside one class, so callers
 * write WFMEnums.X. Many enums give a second name to an existing value, so both names compare
 * equal and convert to the same integer. Other members get implicit values that count up by one
 * from the member before them. GetEnumfor is the only method and turns a one-letter code into a
 * TemplateObjectType. The DataAnnotations Display and ComponentModel Description attributes attach
 * text to some members, and System.Web.Mvc supplies SelectListItem.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace WFM.Data
{
    /// <summary>
    /// Acts only as a container: it has no instance members, and its enums, fields and method are
    /// all reached through the class name.
    /// </summary>
    public class WFMEnums
    {

        /// <summary>
        /// One static instance is shared by every caller and the field is not readonly. Any change
        /// to its Text, Value or Selected, or a reassignment of the field, is seen wherever it is
        /// used afterwards. Unlike EmptyProjectDeploymentTemplate, it is not created as selected.
        /// </summary>
        public static SelectListItem EmptyKey = new SelectListItem { Text = "--Select a Value--", Value = Guid.Empty.ToString() };

        /// <summary>
        /// Follows the same shared-instance rule as EmptyKey, but this one is created with Selected
        /// set, so it is marked as chosen when it is placed in a list.
        /// </summary>
        public static SelectListItem EmptyProjectDeploymentTemplate = new SelectListItem { Text = "No deployment templates were found", Value = Guid.Empty.ToString(), Selected = true };

		/// <summary>
		/// Maps a one-letter code to its TemplateObjectType by an exact, case-sensitive comparison
		/// after trimming. value must not be null, because Trim is called on it directly. Example:
		/// " S " trims to "S" and returns TemplatePhaseStep, while "s", "X" or an empty string
		/// match no branch and fall back to Template. Because "T" and an unknown code give the same
		/// result, a caller cannot tell them apart from the return value.
		/// </summary>
		public static WFMEnums.TemplateObjectType GetEnumfor(string value)
		{
			// Starts as Template so that a code with no branch of its own still returns a value;
			// the T branch then sets the same value again.
			WFMEnums.TemplateObjectType templateobjecttype = WFMEnums.TemplateObjectType.Template;
			string str = value.Trim();
			// Only these five letters are tested, and at most one branch runs. The aliases
			// declared later in TemplateObjectType are never returned by name, but they compare
			// equal to these results, so GetEnumfor("P") == TemplateObjectType.WorkFlow is true.
			if (str == "T")
			{
				templateobjecttype = WFMEnums.TemplateObjectType.Template;
			}
			else if (str == "P")
			{
				templateobjecttype = WFMEnums.TemplateObjectType.TemplatePhase;
			}
			else if (str == "S")
			{
				templateobjecttype = WFMEnums.TemplateObjectType.TemplatePhaseStep;
			}
			else if (str == "D")
			{
				templateobjecttype = WFMEnums.TemplateObjectType.TemplateDataGroup;
			}
			else if (str == "E")
			{
				templateobjecttype = WFMEnums.TemplateObjectType.TemplateDataElement;
			}
			return templateobjecttype;
		}

		/// <summary>
		/// Values are explicit, 1 to 5, so a stored 0 converts to a value with no named member.
		/// </summary>
		public enum ASCompatibilityReportType
		{
			AppCompatStatus = 1,
			RemoteDesktopStatus = 2,
			VirtReadyStatus = 3,
			IdentifyRiskyBehaviors = 4,
			CompliancewithMobilePolicies = 5
		}

		/// <summary>
		/// Values run Others 0 and ImportMethodId 1, then RunTest 2 through PublishPackage 6 by
		/// implicit counting. The later aliases add no new numbers: ImportPackage and
		/// WFM_INTEGRATE_APP_COMPARE_RESULT are 1, and PublishApplication and
		/// WFM_INTEGRATE_APP_PUBLISH are 6. When a value has more than one name, which name
		/// ToString or Enum.GetName returns is not fixed, so compare values rather than names.
		/// </summary>
		public enum ASMethod
		{
			Others = 0,
			ImportMethodId = 1,
			RunTest,
			GetTestResults,
			SetPackageProperty,
			GetApplicationID,
			PublishPackage,
			// names used by 004 (WFM.DataService)
			ImportPackage = ImportMethodId,
			PublishApplication = PublishPackage,
			WFM_INTEGRATE_APP_COMPARE_RESULT = ImportMethodId,
			WFM_INTEGRATE_APP_PUBLISH = PublishPackage
		}

		/// <summary>
		/// Set 1 and Get 2 are explicit, and AssetVariable and Properties continue implicitly as 3
		/// and 4.
		/// </summary>
		public enum ASPropertyType
		{
			Set = 1,
			Get = 2,
			// names used by 004 (WFM.DataService)
			AssetVariable,
			Properties
		}

		/// <summary>
		/// All values are implicit from 0: Post 0, Get 1, Put 2 and Patch 3. Adding a member before
		/// Patch would shift its number.
		/// </summary>
		public enum ASRequestType
		{
			Post,
			Get,
			Put,
			// names used by 004 (WFM.DataService)
			Patch
		}

		/// <summary>
		/// Values are Add 1, Delete 2, None 3 and GetAll 4. No member is 0, so default(ActionType)
		/// has no name.
		/// </summary>
		public enum ActionType
		{
			Add = 1,
			Delete = 2,
			None = 3,
			// names used by 004 (WFM.DataService)
			GetAll
		}

		public enum AllOperator
		{
			Equals,
			contains,
			StartsWith,
			endsWith
		}

		/// <summary>
		/// Members are implicit, 0 to 8 in declaration order, with Not_Tested last at 8. The
		/// Display names hold the text for each status, and reading them takes reflection on the
		/// member field.
		/// </summary>
		public enum AppReadinessStatus
		{
			[Display(Name="Test set is not applicable to deployment type")]
			TestSetNotApplicable,
			[Display(Name="Tests were run and there are no errors or warnings")]
			NoErrorsOrWarnings,
			[Display(Name="Warnings exist but they were all suppressed")]
			WarningsButSuppressed,
			[Display(Name="Errors exist but they were all suppressed")]
			ErrorsButSuppressed,
			[Display(Name="Warnings exist")]
			WarningsExsits,
			[Display(Name="Warnings exist and auto-fixes are available")]
			WarningsExsistsButAutofixAvailable,
			[Display(Name="Errors exist")]
			ErrorsExsits,
			[Display(Name="Errors exist and auto-fixes are available")]
			ErrorsExsitsButAutofixAvailable,
			[Display(Name="Not Tested")]
			Not_Tested
		}

		/// <summary>
		/// Declaration order differs from numeric order: AdminStudioStep (40) is declared after
		/// Completed (90), so sorting by value and listing by declaration give different sequences.
		/// The numbers 0, 10, 20, 30, 40, 90 and 1010 match WorkFlowStatus member for member, and
		/// the first five also match WFMajorItemType.
		/// </summary>
		public enum AppStatusSummary
		{
			DataEntryPhase,
			WorkPhase = 10,
			AcceptancePhase = 20,
			CloseOutPhase = 30,
			Completed = 90,
			AdminStudioStep = 40,
			MergingWorkflowStep = 1010
		}

		public enum ApplicationType
		{
			CommerciallyAvailable = 1,
			Internal = 2,
			Deployment = 3,
			// names used by 004 (WFM.DataService)
			Admin = CommerciallyAvailable   // AMS_Application.ApplicationType 1, a request of its own (the copy and AMS code take other types as deployments under a parent)
		}

		public enum AsPackageUploadType
		{
			AsPackageUpload,
			PackageFromUncPath,
			ASPackage
		}

		/// <summary>
		/// Values are mixed. InProgress 0, Completed 1, ErrorOut 3 and Skipped 2 are explicit,
		/// while Success, SUCCESSFULL, FAILED and NeedsPolling count on from ErrorOut as 4, 5, 6
		/// and 7. Skipped fills the gap at 2, so no two names share a value here.
		/// </summary>
		public enum AsStepStatus
		{
			InProgress,
			Completed = 1,
			ErrorOut = 3,
			// names used by 004 (WFM.DataService)
			Success,
			SUCCESSFULL,
			FAILED,
			NeedsPolling,
			Skipped = 2
		}

		/// <summary>
		/// Values are Static 0, Dynamic 1, JsonType 2 and Constant 3, and Direct is another name
		/// for 3.
		/// </summary>
		public enum AsWebApivalType
		{
			Static,
			Dynamic,
			JsonType,
			// names used by 004 (WFM.DataService)
			Constant,
			Direct = Constant
		}

		/// <summary>
		/// Every alias reuses an existing number: None and Anonymous are 0, Basic and
		/// LoggedInUserCredentials are 1, Integrated and CredentialsProvidedExplicitly are 2, and
		/// Impersonate and SystemAccount are 3. The two names in each pair are worded differently,
		/// so the integer, not the name, is what two parts of the program agree on.
		/// </summary>
		public enum AuthenticationType
		{
			Anonymous,
			LoggedInUserCredentials,
			CredentialsProvidedExplicitly,
			SystemAccount,
			// names used by 004 (WFM.DataService)
			None = Anonymous,
			Basic = LoggedInUserCredentials,
			Integrated = CredentialsProvidedExplicitly,
			Impersonate = SystemAccount
		}

		public enum Caller
		{
			Servicer,
			Customer
		}

		public enum ConditionOperator
		{
			AND = 0,
			OR = 1
		}

		/// <summary>
		/// The four base members are 0 to 3 and each has a Display name; the aliases reuse those
		/// numbers. Attributes belong to the declared member, so looking up Display by an alias
		/// name such as User finds none, while the base name Users does.
		/// </summary>
		public enum DARFnmsFilterType
		{
			[Display(Name="Corporate Units")]
			CorporateUnit,
			[Display(Name="Machine Names")]
			MachineName,
			[Display(Name="Users")]
			Users,
			[Display(Name="Applications")]
			Applications,
			// names used by 004 (WFM.DataService)
			UniqueAppEvidence = CorporateUnit,
			MachineDevice = MachineName,
			User = Users,
			Application = Applications
		}

		/// <summary>
		/// Values are Analyze 0, Sync 1, InProgress 2 and Complete 3. Only the first three carry a
		/// Display name, so code that reads Display text must handle Complete without one.
		/// </summary>
		public enum DarProjectStatus
		{
			[Display(Name="Analyze")]
			Analyze,
			[Display(Name="Sync")]
			Sync,
			[Display(Name="In Progress")]
			InProgress,
			Complete
		}

		public enum DataElementValidationType
		{
			None,
			Mask,
			RegularExpression
		}

		public enum EDirectoryServiceType
		{
			edstActiveDirectory = 1,
			edstEDirectory = 2
		}

		public enum ErrorType
		{
			Error,
			Warning,
			Information
		}

		/// <summary>
		/// dbTypeOracle is implicitly 0 and dbTypeSQLServer is set to 1.
		/// </summary>
		public enum ExternalDBType
		{
			dbTypeOracle,
			dbTypeSQLServer = 1
		}

		/// <summary>
		/// Values are New 1, Existing 2, Errored 3 and Completed 4; 0 has no name.
		/// </summary>
		public enum FileImportStatus
		{
			New = 1,
			Existing,
			Errored,
			// names used by 004 (WFM.DataService)
			Completed
		}

		public enum GenericOperator
		{
			Equals = 0
		}

		/// <summary>
		/// H1 through H11 are 1 through 11, so each integer is the hour count itself.
		/// </summary>
		public enum Hours
		{
			H1 = 1,
			H2,
			H3,
			H4,
			H5,
			H6,
			H7,
			H8,
			H9,
			H10,
			H11
		}

		public enum IntOperator
		{
			Equals,
			GreaterThan,
			LessThan,
			GreaterThanorEquals,
			LessThanorEquals
		}

		/// <summary>
		/// Values run from Note 1 through Unknown 9. UpdateHistory 4, Response 7 and Critical 8
		/// have the same numbers as the members of the same names in IssueType.
		/// </summary>
		public enum IssueListType
		{
			Note = 1,
			EmailText,
			Email,
			UpdateHistory,
			DataIssue,
			WorkflowRollback,
			Response,
			Critical,
			Unknown
		}

		public enum IssueStatus
		{
			New,
			Read,
			Responded,
			Closed
		}

		/// <summary>
		/// Values run from RepackagerNote 1 through Critical 8, counted implicitly.
		/// </summary>
		public enum IssueType
		{
			RepackagerNote = 1,
			IssueForCustomer,
			IssueForServicer,
			UpdateHistory,
			RejectData,
			RollbackWorkflow,
			Response,
			Critical
		}

		public enum IssueTypes
		{
			OpenIssues,
			RecentIssues,
			RecentCriticalIssues,
			RecentRespondIssues,
			ClosedIssues,
			RecentlyClosedIssues
		}

		/// <summary>
		/// Each value equals its minute count, so M30 converts to 30; only quarter hours are named.
		/// </summary>
		public enum Minutes
		{
			M00 = 0,
			M15 = 15,
			M30 = 30,
			M45 = 45
		}

		/// <summary>
		/// Values are Add 0, Edit 1, Delete 2 and New 3. Update and edit are both 1, equal to Edit;
		/// enum member names are case-sensitive, so edit and Edit can both exist.
		/// </summary>
		public enum ModelAction
		{
			Add,
			Edit,
			Delete,
			// names used by 004 (WFM.DataService)
			New,
			Update = Edit,
			edit = Edit
		}

		public enum NotificationMessagePriority
		{
			Highest,
			ResponseNeeded,
			Information
		}

		public enum NotificationMessageStatus
		{
			New,
			Read,
			Deleted
		}

		public enum NotificationMessageType
		{
			Notification,
			Email,
			Reminder
		}

		/// <summary>
		/// Each Description string gives one or more lowercase tokens, with several separated by
		/// commas as in eptAppV. There is no Flags attribute, and the values 5, 24, 40, 72, 520 and
		/// 1032 are not single bits. Declaration order is not numeric order: eptWebApp (1024) comes
		/// after eptThinApp5 (1032).
		/// </summary>
		public enum PackageType
		{
			/// <summary>
			/// eptUnknown is the only negative value, at -1.
			/// </summary>
			[Description("Unknown")]
			eptUnknown = -1,
			[Description("msi")]
			eptMSI = 0,
			[Description("osc")]
			eptOSC = 1,
			[Description("exe")]
			eptEXE = 2,
			[Description("ncp")]
			eptNCP = 4,
			[Description("msu")]
			eptMSU = 5,
			[Description("sft,osd,appv")]
			eptAppV = 24,
			[Description("profile")]
			eptCitrix = 40,
			[Description("thinapp")]
			eptThinApp = 72,
			[Description("xpf")]
			eptSymantec = 520,
			[Description("thinapp 5")]
			eptThinApp5 = 1032,
			[Description("html")]
			eptWebApp = 1024,
			[Description("appx")]
			eptAppx = 2048,
			[Description("ipa")]
			eptIOS = 4096,
			[Description("ipsw")]
			eptIPSW = 8192,
			[Description("apk")]
			eptAPK = 16384,
			[Description("plist,mobileconfig")]
			eptEnterprisePolicy = 32768,
			[Description("ipadl")]
			eptIOSDL = 65536,
			[Description("apkdl")]
			eptAPKDL = 131072,
			[Description("appxdl")]
			eptAPPXDL = 262144,
			[Description("xapdl")]
			eptXAPDL = 524288,
			[Description("zip")]
			eptWebDeploy = 1048576,
			[Description("pkg")]
			eptPKG = 2097152,
			[Description("dmg")]
			eptDMG = 4194304,
			[Description("appdl")]
			eptAppDL = 8388608
		}

		/// <summary>
		/// Values are grouped by area in blocks with gaps between them, for example Company 101 to
		/// 104 and Role 121 to 124; People_Delete is 115, not 114. Every value is distinct. Each
		/// name that also appears in WFM_UI_Permission has the same number there, so casting a
		/// value from one enum to the other keeps its name for those members.
		/// </summary>
		public enum Permission
		{
			ServicerCompany_View = 11,
			ServicerCompany_Add = 12,
			Terminology_View = 21,
			Company_View = 101,
			Company_Add = 102,
			Company_Edit = 103,
			Company_Delete = 104,
			People_View = 111,
			People_Add = 112,
			People_Edit = 113,
			People_Delete = 115,
			Role_View = 121,
			Role_Add = 122,
			Role_Copy = 123,
			Role_Edit = 124,
			Template_View = 131,
			Template_Add = 132,
			Template_Copy = 133,
			Template_Edit = 134,
			Template_Delete = 135,
			Software_Distribution_Operate = 141,
			Directory_Configuration_View = 151,
			Directory_Configuration_Add = 152,
			Directory_Configuration_Delete = 153,
			Directory_Configuration_Update = 154,
			Project_View = 161,
			Project_Add = 162,
			Project_Edit = 163,
			Project_Delete = 164,
			Project_Permissions_View = 171,
			Project_Permissions_Edit = 172,
			DeploymentSites_View = 181,
			DeploymentSites_Add = 182,
			DeploymentSites_Edit = 183,
			Application_Status_View = 191,
			Application_Status_Add = 192,
			Application_Status_Edit = 193,
			Application_Status_Delete = 194,
			Global_Email_Settings_View = 201,
			Global_Email_Settings_Edit = 202,
			ApplicationRequest_View = 1001,
			ApplicationRequest_Add = 1002,
			ApplicationRequest_Edit = 1003,
			ApplicationRequest_Copy = 1004,
			ApplicationRequest_Delete = 1005,
			ApplicationRequest_Monitor_Progress = 1006,
			ApplicationRequest_RelatedApplication_View = 1007,
			ApplicationRequest_RelatedApplication_Add = 1008,
			ApplicationRequest_RelatedApplication_Delete = 1009,
			ApplicationRequest_Edit_Due_Period = 1010,
			WorkAssignment_View = 1201,
			WorkAssignment_Assign = 1202,
			Issues_View = 1211,
			Issues_Add = 1212,
			Issues_Respond = 1213,
			Issues_Close = 1214,
			Issues_Critical_Add_Close = 1215,
			Search_Simple = 1221,
			Search_Advance = 1222,
			Reports_Add = 1231,
			Reports_Edit = 1232,
			Reports_Delete = 1233,
			Package_Reports_View = 1234,
			System_Settings_View = 1301,
			System_Settings_Edit = 1302,
			SLA_Settings_View = 1303,
			SLA_Settings_Edit = 1304,
			JobManager_View = 1305,
			JobManager_ManageTemplates = 1306,
			JobManager_ManageJobs = 1307,
			JobManager_ManageJobsForAllOwners = 1308,
			ASClientIde_WorkflowTab_Assign = 1309,
			ASClientIde_WorkflowTab_Edit = 1310,
			ASClientIde_WorkflowTab_Delete = 1311,
			ASClientIde_WorkflowTab_Create = 1312,
			ASClientIde_TemplateTab_Edit = 1313,
			ASClientIde_TemplateTab_Delete = 1314,
			ASClientIde_TemplateTab_Create = 1315,
			ASClientIde_TemplateTab_View = 1316,
			ASClientIde_ToolsTab_Add = 1317,
			ASClientIde_ToolsTab_Edit = 1318,
			ASClientIde_ToolsTab_Delete = 1319,
			ASClientIde_General_ModifyOptions = 1320,
			ASClientIde_General_ChangeCatalog = 1321,
			ConflictSolver_Conflicts_RunAnalysis = 1322,
			ConflictSolver_Conflicts_Resolve = 1323,
			ConflictSolver_Conflicts_ModifyRules = 1324,
			ConflictSolver_Conflicts_ModifyData = 1325,
			ConflictSolver_Package_Delete = 1326,
			ConflictSolver_Package_Import = 1327,
			ConflictSolver_Package_ModifyExtendedAttribute = 1328,
			ConflictSolver_Package_DeleteHistory = 1329,
			ConflictSolver_Other_ModifyOptions = 1330,
			ConflictSolver_Other_ChangeCatalog = 1331,
			ConflictSolver_Other_RunMergeWizard = 1332,
			ConflictSolver_Other_RunValidation = 1333,
			ConflictSolver_Other_ScanForDependencies = 1334,
			ConflictSolver_Other_RunDirectoryMonitoring = 1335,
			ConflictSolver_Other_RunBestPractices = 1336,
			SoftwareRepository_View = 1337,
			SoftwareRepository_Add = 1338,
			SoftwareRepository_Overwrite = 1339,
			PatchImpactManager_RunAnalysis = 1340,
			PatchImpactManager_ImportPatch = 1341,
			JobManager_Configuration = 1342,
			JobManager_Edit = 1343,
			ExternalDataSources_Edit = 1344,
			MyNotifications_View = 1381,
			MyNotifications_Edit = 1382,
			ApplicationRequest_Properties_View = 1383,
			ApplicationRequest_UploadedFiles_View = 1384,
			ApplicationRequest_DownloadableFiles_View = 1385,
			Approval_Add = 1386,
			Approval_Edit = 1387,
			Approval_View = 1388,
			Task_Approval_Approve_On_Behalf = 1389,
			ApplicationRequest_Documents_View = 1390,
			ApplicationRequest_Documents_Upload = 1391,
			ApplicationRequest_Documents_Delete = 1392,
			ApplicationRequest_Documents_Download = 1393,
			EmailTemplate_Edit = 1394
		}

		/// <summary>
		/// Values run from TemplateAvgSLA 0 to WFSLA 3. RequestSLAReport also has a WFSLA, but
		/// there it is 0, so the two cannot be swapped as integers.
		/// </summary>
		public enum ProjectSLAReport
		{
			TemplateAvgSLA,
			ProjectAvgSLA,
			StepsAvgSLA,
			WFSLA
		}

		/// <summary>
		/// Regular 0 through RationalizeCurEnv 3 carry Display names; AppAuditOnly is implicitly 4
		/// and has none.
		/// </summary>
		public enum ProjectType
		{
			[Display(Name="Regular")]
			Regular,
			[Display(Name="Applications")]
			RationalizeApp,
			[Display(Name="New Environment")]
			RationalizeNewEnv,
			[Display(Name="Current Environment")]
			RationalizeCurEnv,
			// names used by 004 (WFM.DataService)
			AppAuditOnly
		}

		public enum PublishStatus
		{
			NotPublished,
			Published
		}

		/// <summary>
		/// Only No_Action (0) has a Display name. The others are 1 to 4, and their member names are
		/// their only text.
		/// </summary>
		public enum RecommendedAction
		{
			[Display(Name="No Action")]
			No_Action,
			Research,
			Retire,
			Upgrade,
			Retain
		}

		/// <summary>
		/// Values run from DefaultProjectReport 1 to RequestDetailReport 9, then External 10
		/// through LoadSummary 15 by implicit counting. A member inserted in that run would
		/// renumber every member after it.
		/// </summary>
		public enum ReportType
		{
			DefaultProjectReport = 1,
			DefaultApplicationReport,
			DefaultWorkflowManagerReport,
			StandardReports,
			AdvancedReports,
			WorkflowStepsSLAReport,
			DynamicReports,
			ProjectSLAReport,
			RequestDetailReport,
			// names used by 004 (WFM.DataService)
			External,
			StoreProcedure,
			CustomSQL,
			SLAStepsWithStatus,
			WindSummary,
			LoadSummary
		}

		public enum RequestSLAReport
		{
			WFSLA,
			WFPhaseDetails,
			WFStepDetails
		}

		public enum SLALegends
		{
			Late,
			CompletedLate,
			OnTime,
			AtRisk,
			CompletedOnTime,
			InProgress
		}

		/// <summary>
		/// Base members run from All 0 to Workflow_Issue_Text 12. Every later name is an alias and
		/// adds no number: for example, Tasks equals Issues (3) and ScriptLibrary equals
		/// Workflow_Issue_Text (12). All, Project and Uploaded_Files have no second name.
		/// </summary>
		public enum SearchEntity
		{
			All,
			Workflow,
			Project,
			Issues,
			Completed_Workflows,
			In_Progress_Workflows,
			Email_Templates,
			Workflow_Families,
			Uploaded_Files,
			Issues_Open,
			Issues_Completed,
			Workflow_Metadata,
			Workflow_Issue_Text,
			// names used by 004 (WFM.DataService)
			General = Workflow,
			WorkflowTemplate = Completed_Workflows,
			UserLibrary = In_Progress_Workflows,
			Tasks = Issues,
			StepTemplate = Issues_Open,
			WFStorePackage = Issues_Completed,
			EmailTemplate = Email_Templates,
			Families = Workflow_Families,
			ScriptLibrary = Workflow_Issue_Text,
			Metadata = Workflow_Metadata
		}

		public enum StringOperator
		{
			Equals,
			Contains
		}

		/// <summary>
		/// Values are the single bits 1, 2, 4 and 8, so one value can hold several events, such as
		/// 5 for WFInitiated with WFEdited. There is no Flags attribute, so ToString of such a
		/// combined value prints the number.
		/// </summary>
		public enum TempalteNotificationEventType
		{
			WFInitiated = 1,
			WFRolledBack = 2,
			WFEdited = 4,
			WFCompleted = 8
		}

		public enum TemplateActionType
		{
			Add,
			Edit,
			Delete
		}

		/// <summary>
		/// WFM is 10 and AS is 20; ADSI is another name for 20.
		/// </summary>
		public enum TemplateDataGroupType
		{
			WFM = 10,
			AS = 20,
			// names used by 004 (WFM.DataService)
			ADSI = AS
		}

		/// <summary>
		/// The explicit values 1 to 25 are not in numeric order (Date is 10, placed after
		/// RadioButton 6), and 16 is unused. The names after Contact count on implicitly, from
		/// Short_Text 26 through DistributionPackageEnvironment 38. The remaining names are
		/// aliases; for example, WEBSERVICE and WebServiceList equal WebServiceCall (15).
		/// </summary>
		public enum TemplateElementType
		{
			TextEntryBox = 1,
			TextArea = 2,
			SingleSelection = 3,
			MultipleSelection = 4,
			CheckBox = 5,
			RadioButton = 6,
			Date = 10,
			DocumentUpload = 7,
			ApplicationUpload = 8,
			DependencyUpload = 9,
			DownloadableFileUpload = 11,
			DirectoryService = 12,
			DynamicPickList = 13,
			DBDrivenType = 14,
			WebServiceCall = 15,
			PackageUpload = 17,
			UncPath = 18,
			PackageID = 19,
			ASSetProperty = 20,
			ASGetProperty = 21,
			ASPackageFormats = 22,
			ASTargetEnvironments = 23,
			ASDistributionConnections = 24,
			Contact = 25,
			// names used by 004 (WFM.DataService)
			Short_Text,
			Hidden,
			DropDown,
			CheckBoxList,
			ASBox,
			DataProcedures,
			ADSI_Person,
			AdditionalProperties,
			CommonUsed,
			ADSI_Group,
			PackageFormat,
			ValidateTargetEnvironment,
			DistributionPackageEnvironment,
			/// <summary>
			/// Every name from here on is an alias. PackageFormatList, EnvironmentType and
			/// DistributionEnvironmentList point at implicit members (36, 37, 38), so adding a
			/// member before PackageFormat would change their numbers as well.
			/// </summary>
			TextField = TextEntryBox,
			TextBlock = TextEntryBox,
			Dropdownlistbox = SingleSelection,
			ListBox = SingleSelection,
			RadioButtonList = RadioButton,
			DatePickler = Date,
			ActiveDirectorySource = DirectoryService,
			DropDownPickList = DynamicPickList,
			PickList = DynamicPickList,
			SQLDataSource = DBDrivenType,
			DropdownlistDBSource = DBDrivenType,
			SOAPConfiguration = WebServiceCall,
			WEBSERVICE = WebServiceCall,
			WebServiceList = WebServiceCall,
			PackageFormatList = PackageFormat,
			EnvironmentType = ValidateTargetEnvironment,
			DistributionEnvironmentList = DistributionPackageEnvironment
		}

		/// <summary>
		/// The first five names are the values GetEnumfor returns. WorkflowTemplate is 85, and
		/// WorkflowStep and DataEntryStep follow as 86 and 87. Every other name reuses one of these
		/// eight values; for example, Pod is TemplatePhaseStep (83) and Event is
		/// TemplateDataElement (69).
		/// </summary>
		public enum TemplateObjectType
		{
			Template = 84,
			TemplatePhase = 80,
			TemplatePhaseStep = 83,
			TemplateDataGroup = 68,
			TemplateDataElement = 69,
			// names used by 004 (WFM.DataService)
			WorkflowTemplate = 85,
			WorkflowStep,
			DataEntryStep,
			Phase = WorkflowTemplate,
			Step = WorkflowStep,
			TemplateData = DataEntryStep,
			WorkFlow = TemplatePhase,
			Pod = TemplatePhaseStep,
			DataEntrytemplate = Template,
			Documnet = TemplateDataGroup,
			Event = TemplateDataElement
		}

		/// <summary>
		/// Values are Read 82, Write 87 and None 78. 0 has no name, so default(TemplatePermission)
		/// matches none of them.
		/// </summary>
		public enum TemplatePermission
		{
			Read = 82,
			Write = 87,
			None = 78
		}

		/// <summary>
		/// Inactive is 0, so default(TemplateStatus) and a zero read from storage both come out as
		/// Inactive, not Active. Retired is 2.
		/// </summary>
		public enum TemplateStatus
		{
			Active = 1,
			Inactive = 0,
			// names used by 004 (WFM.DataService)
			Retired = 2
		}

		public enum TemplateType
		{
			Workflow,
			Deployment,
			AirTemplate
		}

		/// <summary>
		/// Values run from Phase 0 to DataElement 3, counted implicitly.
		/// </summary>
		public enum TeplateItemType
		{
			Phase,
			Step,
			DataGroup,
			DataElement
		}

		/// <summary>
		/// Each value equals the month count in its Display name, so Six converts to 6. The values
		/// 4, 5, 7, 8, 10 and 11 are not named.
		/// </summary>
		public enum TimePeriod
		{
			[Display(Name="1 Month")]
			One = 1,
			[Display(Name="2 Months")]
			Two = 2,
			[Display(Name="3 Months")]
			Three = 3,
			[Display(Name="6 Months")]
			Six = 6,
			[Display(Name="9 Months")]
			Nine = 9,
			[Display(Name="12 Months")]
			Twelve = 12
		}

		/// <summary>
		/// Values run from ApplicationCount 0 to ApprovalGroupMember 9, then AppItem 10 through
		/// ApprovalsGroupMember 18. None of the later names is an alias, so each one is a distinct
		/// value.
		/// </summary>
		public enum UserUtilization
		{
			ApplicationCount,
			AuditCount,
			AssignmentCount,
			ProjectCount,
			TemplateCount,
			ASProjectCount,
			ApprovalCount,
			ApprovalOnBehalfCount,
			AddedApprovers,
			ApprovalGroupMember,
			// names used by 004 (WFM.DataService)
			AppItem,
			AuditTrail,
			AppAssignment,
			Contracts,
			Templates,
			ASProject,
			Approvals,
			ApprovalsOnBehalf,
			ApprovalsGroupMember
		}

		/// <summary>
		/// Shares every common name and number with Permission. It lacks some members of
		/// Permission, such as Template_Edit, Template_Delete and the JobManager, ASClientIde and
		/// ConflictSolver ones, and adds the AIR members, TIMEOFF_ADMIN and the names below. All
		/// values are explicit and distinct.
		/// </summary>
		public enum WFM_UI_Permission
		{
			ServicerCompany_View = 11,
			ServicerCompany_Add = 12,
			Terminology_View = 21,
			Company_View = 101,
			Company_Add = 102,
			Company_Edit = 103,
			Company_Delete = 104,
			People_View = 111,
			People_Add = 112,
			People_Edit = 113,
			People_Delete = 115,
			Role_View = 121,
			Role_Add = 122,
			Role_Copy = 123,
			Role_Edit = 124,
			Template_View = 131,
			Template_Add = 132,
			Template_Copy = 133,
			Directory_Configuration_View = 151,
			Directory_Configuration_Add = 152,
			Directory_Configuration_Delete = 153,
			Directory_Configuration_Update = 154,
			Project_View = 161,
			Project_Add = 162,
			Project_Edit = 163,
			Project_Delete = 164,
			Project_Permissions_View = 171,
			Project_Permissions_Edit = 172,
			DeploymentSites_View = 181,
			DeploymentSites_Add = 182,
			DeploymentSites_Edit = 183,
			Application_Status_View = 191,
			Application_Status_Add = 192,
			Application_Status_Edit = 193,
			Application_Status_Delete = 194,
			Global_Email_Settings_View = 201,
			Global_Email_Settings_Edit = 202,
			ApplicationRequest_View = 1001,
			ApplicationRequest_Add = 1002,
			ApplicationRequest_Edit = 1003,
			ApplicationRequest_Copy = 1004,
			ApplicationRequest_Delete = 1005,
			ApplicationRequest_Monitor_Progress = 1006,
			ApplicationRequest_RelatedApplication_View = 1007,
			ApplicationRequest_RelatedApplication_Add = 1008,
			ApplicationRequest_RelatedApplication_Delete = 1009,
			ApplicationRequest_Edit_Due_Period = 1010,
			WorkAssignment_View = 1201,
			WorkAssignment_Assign = 1202,
			Issues_View = 1211,
			Issues_Add = 1212,
			Issues_Respond = 1213,
			Issues_Close = 1214,
			Issues_Critical_Add_Close = 1215,
			Search_Simple = 1221,
			Search_Advance = 1222,
			Reports_Add = 1231,
			Reports_Edit = 1232,
			Reports_Delete = 1233,
			Package_Reports_View = 1234,
			System_Settings_View = 1301,
			System_Settings_Edit = 1302,
			SLA_Settings_View = 1303,
			SLA_Settings_Edit = 1304,
			ExternalDataSources_Edit = 1344,
			MyNotifications_View = 1381,
			MyNotifications_Edit = 1382,
			ApplicationRequest_Properties_View = 1383,
			ApplicationRequest_UploadedFiles_View = 1384,
			ApplicationRequest_DownloadableFiles_View = 1385,
			Approval_Add = 1386,
			Approval_Edit = 1387,
			Approval_View = 1388,
			Task_Approval_Approve_On_Behalf = 1389,
			ApplicationRequest_Documents_View = 1390,
			ApplicationRequest_Documents_Upload = 1391,
			ApplicationRequest_Documents_Delete = 1392,
			ApplicationRequest_Documents_Download = 1393,
			EmailTemplate_Edit = 1394,
			AIR_Projects_View = 3011,
			AIR_Projects_Edit = 3012,
			AIR_Blacklist_View = 3021,
			AIR_Blacklist_Edit = 3022,
			AIR_Reports_View = 3031,
			AIR_Reports_Edit = 3032,
			TIMEOFF_ADMIN = 4001,
			// names used by 004 (WFM.DataService)
			WFM_UI_CompanyViewAll = 105,
			/// <summary>
			/// The added numbers sit in gaps of the existing blocks, for example 105 to 108 after
			/// Company_Delete 104 and 1235 after Package_Reports_View 1234.
			/// </summary>
			Edit_Company = 106,
			MANAGE_ALL_COMPANIES = 107,
			Manage_Companies = 108,
			AccountGroupsAdministrateGlobalSetup = 116,
			AdministerRoleAccess = 125,
			ADMIN_Tpl_ManageProjects = 165,
			EditWF = 1011,
			APP_PERMISSION_FILE_SHARING = 1395,
			AdminReportAccess = 1235,
			UPLOAD_SHIFT = 4002
		}

		/// <summary>
		/// DataEntryPhase 0 and the values 10 to 40 are explicit. NormalPhase counts on from
		/// ADMINSTUDIO_PHASE as 41, PhaseBranch is another name for 40, and BaseLanguage_en follows
		/// Branch as 1001.
		/// </summary>
		public enum WFMajorItemType
		{
			DataEntryPhase,
			WorkPhase = 10,
			CustomerAcceptancePhase = 20,
			LastPhase = 30,
			ADMINSTUDIO_PHASE = 40,
			// names used by 004 (WFM.DataService)
			NormalPhase,
			PhaseBranch = ADMINSTUDIO_PHASE,
			Branch = 1000,
			BaseLanguage_en
		}

		/// <summary>
		/// The explicit values 0 to 25 leave gaps at 3 to 5, 7, 9, 13, 15, 17, 19 and 21. The
		/// aliases map onto these values, and some values carry three names, such as ApprovalTask,
		/// Approval and ApprovalRequest at 11. CustomADSIGroup sets 26 explicitly, and NormalStep,
		/// Task and URI continue as 27, 28 and 29.
		/// </summary>
		public enum WFMinorStepType
		{
			DataEntryEdit,
			Normal = 1,
			UpdateHistory = 2,
			WorkAssignment = 6,
			ScriptExecution = 8,
			CustomWebPage = 10,
			ApprovalTask = 11,
			AutomatedImport = 12,
			AutomatedValidation = 14,
			AutomatedConflictAnalysis = 16,
			AllocateSoftwareLicense = 18,
			DeallocateSoftwareLicense = 20,
			CustomAutomatedTask = 22,
			ASIntegrationStep = 23,
			ASReportType = 24,
			ApplicationCatalogReports = 25,
			// names used by 004 (WFM.DataService)
			DataEntryStep = DataEntryEdit,
			/// <summary>
			/// NativeInventoryStep, DataEntryStep and DataEntryEdit are all 0, which is also
			/// default(WFMinorStepType).
			/// </summary>
			NativeInventoryStep = DataEntryEdit,
			UploadFile = ScriptExecution,
			CustomSite = CustomWebPage,
			Approval = ApprovalTask,
			ApprovalRequest = ApprovalTask,
			ImportRecord = AutomatedImport,
			Validation = AutomatedValidation,
			ConflictCheck = AutomatedConflictAnalysis,
			Package = AllocateSoftwareLicense,
			Deallocate = DeallocateSoftwareLicense,
			AutomatedTask = CustomAutomatedTask,
			CustomADSI = ASIntegrationStep,
			structured_Data = ASReportType,
			ASCompatibility = ASReportType,
			Repository = ApplicationCatalogReports,
			ASReport = ApplicationCatalogReports,
			CustomADSIGroup = 26,
			NormalStep,
			Task,
			URI
		}

		public enum WebServiceUiType
		{
			ComboBox = 1,
			TextBox,
			Grid
		}

		/// <summary>
		/// Uses the same numbers as AppStatusSummary, with Admin_Studio_Workflow (40) declared
		/// after Completed (90).
		/// </summary>
		public enum WorkFlowStatus
		{
			First_Phase,
			Work_Phase = 10,
			Customer_Acceptance_Phase = 20,
			Last_Phase = 30,
			Completed = 90,
			Admin_Studio_Workflow = 40,
			Merging_WorkFlow_Step = 1010
		}

		/// <summary>
		/// Values are InheritFromParent 0, CopyFromParent 1 and DeleteChildren 2.
		/// </summary>
		public enum WorkflowEmailNotification
		{
			InheritFromParent,
			CopyFromParent,
			DeleteChildren,
			// names used by 004 (WFM.DataService)
			Remove = InheritFromParent,
			/// <summary>
			/// Inherit equals CopyFromParent (1), not InheritFromParent, and Remove is the name for
			/// 0. The name pairs here must be matched by value, not by their wording.
			/// </summary>
			Inherit = CopyFromParent,
			Dont_Inherit = DeleteChildren
		}

		// Used by 004 (WFM.DataService) under these names.
		public enum ASDataType
		{
			/// <summary>
			/// Each of these small enums names only one or two values, all with explicit numbers;
			/// any other integer converts to an unnamed value.
			/// </summary>
			DDLPackageType = 24
		}

		/// <summary>
		/// Values are Processing 1 and Failed 3; 2 has no name here.
		/// </summary>
		public enum ASProcessStatus
		{
			Processing = 1,
			Failed = 3
		}

		public enum AsImportStatus
		{
			ImportCompleted = 2
		}

		public enum ASDataTypes
		{
			ProcessCategory = 26
		}

		/// <summary>
		/// SLAClockStarted and SLAClockStopped are the consecutive values 400 and 401.
		/// </summary>
		public enum AuditTrailEnum
		{
			SLAClockStarted = 400,
			SLAClockStopped = 401
		}

		public enum ExpectedStepType
		{
			AutomatedAdminStudioImportAnalysis = 23
		}

		public enum AuditTypeEnum
		{
			BeginStep = 90
		}

		public enum DataType
		{
			TABLE_REF = 13,
			TABLE_REF_MULTI_DIALOG = 14,
			TABLE_REF_MULTI_LIST = 15,
			TABLE_REF_MULTI_CHECK = 16
		}

		/// <summary>
		/// These three status enums all start at 0, so their default values are Minornotavailable,
		/// HaveNoPermission and NotPresent.
		/// </summary>
		public enum MajorMinorAvailibilityStatus
		{
			Minornotavailable = 0,
			BothAvailable = 1
		}

		public enum PermissionStatus
		{
			HaveNoPermission = 0,
			HavePermission = 1,
			UIModelNnotify = 2
		}

		public enum RootAvaililityStatus
		{
			NotPresent = 0,
			Present = 1
		}
	}
}
