/*
 * Declares the service contracts of the data-service layer, each interface listing the operations
 * one area offers; all of them except IASIntegrator and IBLogic extend ILogicService. IBLogic
 * gathers one instance of each service behind get-only properties, so callers reach every area
 * through a single object. IASIntegrator differs from the rest in carrying state: callers set its
 * context properties (user, API method, template step, parameters, package) and call its step
 * methods, and StartTime and LapsTime can only be set. No implementation is given here, so
 * behaviour on null or failing input rests with the implementing classes.
 */
using System.Collections.Generic;
using System;
using WFM.Data.ViewModels;
using WFM.DataService;

namespace WFM.DataService
{
    /// <summary>
    /// Contract for AS integration steps. The two step methods take the same id, phase, step, step
    /// type and template type and return ASIntegrationResults. The two reset methods take an
    /// application id and the AS integration reference id and report success as a bool.
    /// </summary>
    public interface IASIntegration : ILogicService
    {
        ASIntegrationResults RunAsIntegrationStep(String id, String phaseID,String stepID, String stepType, int templateType); 
        ASIntegrationResults ARGetMinorItemDetails(String id, String phaseID, String stepID, String stepType, int templateType);
        bool ResetAsImportForPackage(string applicationId, string ASIntRefId);
        bool ResetPublishForPackage(string applicationId, string ASIntRefId);
    }
    /// <summary>
    /// Holds one integration request's context as settable properties, exposes three processing
    /// step methods, and yields an ASResponseResults from EecuteApiResults.
    /// </summary>
    public interface IASIntegrator
    {
        string ProcessID { get; set; }
        bool IsClosedReceipt { get; set; }
        WFMUser CurrentUser { get; set; }
        ASWebApiMethods ApiMethod { get; set; }
        TemplateStep TemplateStep { get; set; }
        IEnumerable<AsApiParameters> ParametersList { get; set; }
        ApplicationItem ApplicationItem { get; set; }
        ASApiExecutor RequestExecutor { get; set; }
        ASUploadPackage UploadPackage { get; set; }
        string ASIntRefId { get; set; }
        /// <summary>
        /// Returns several ASUploadPackage values, the same type as the single UploadPackage
        /// property above.
        /// </summary>
        IEnumerable<ASUploadPackage> GetPackageIds();
        bool IsUpdateElement { get; set; }
        void PreProcess();
        void ProcessRequest();
        void PostProcess();
        ASResponseResults EecuteApiResults();
        /// <summary>
        /// StartTime and LapsTime have setters only, so callers can hand timing values in but
        /// cannot read them back through this interface.
        /// </summary>
        DateTime StartTime { set; }
        int LapsTime { set; }
    }

    /// <summary>
    /// Package reports. SearhPackagesApi is the one member returning a non-generic ArrayList, so
    /// its items come back typed as object.
    /// </summary>
    public interface IASReportsService : ILogicService
    {
        IEnumerable<SearchPackagesList> List();
        IEnumerable<CategoryList> SearhPackages();
        System.Collections.ArrayList SearhPackagesApi();
        /// <summary>
        /// Both package-list methods take SearchUnit, a type nested in the ASReportsService class,
        /// as their filter list.
        /// </summary>
        IEnumerable<SearchPackagesList> GetPackagesList(List<ASReportsService.SearchUnit> subCategory);
        IEnumerable<PackageNode> GetApplicationPackages(List<ASReportsService.SearchUnit> subCategory);
        bool UpdateSelectedPackage(string pkgId,string AppId);
        PkgGroupSummary GetPkgGroupSummary(string pkgId, string parentId, bool isPackage);
    }
}

namespace WFM.DataService
{
    /// <summary>
    /// Account and group administration: listing, editing, saving and deleting accounts, plus
    /// drop-down data for roles and directory accounts.
    /// </summary>
    public interface IAccountsGroupsService : ILogicService
    {
        IEnumerable<AccountsGroupsList> GetAccountsGroupsList(WFMUser LoggedInUser,string companyId, string filterStatus);
        /// <summary>
        /// Overload of the listing above that adds a grid search text to the company and status
        /// filter.
        /// </summary>
        IEnumerable<AccountsGroupsList> GetAccountsGroupsList(WFMUser LoggedInUser, string companyId, string status, string grdsearchText);
        AccountsGroupsEditModel AccountsGroupsForEdit(AccountsGroupsEditModel accountsGroupsEditModel, WFMUser LoggedInUser, string personId, string companyId, string loggedInPersonId);
        bool SaveAccountsGroupsSite(AccountsGroupsEditModel accountsGroupsEditModel, WFMUser LoggedInUser, string loggedInPersonId);
        /// <summary>
        /// Drop-down data is returned as MVC SelectListItem values, so this contract depends on
        /// System.Web.Mvc.
        /// </summary>
        IList<System.Web.Mvc.SelectListItem> GetRolesForCompany(string distinguishedName, string directoryServiceId, string userName, string personId, string loggedInPersonId, bool isGroup, string companyId);
        DirectoryServiceEditModel GetDirectoryServices();
        IList<System.Web.Mvc.SelectListItem> GetAccountsByDirectoryService(string directoryServiceId, bool isGroupChecked, bool isShowAllChecked,string filtertext);
        bool DeleteAccount(AccountsGroupsEditModel accountsGroupsEditModel);
    }
}

namespace WFM.DataService
{
    /// <summary>
    /// Directory-service (LDAP) operations: reading attributes and users, and listing, editing,
    /// saving, testing and deleting directory-service settings.
    /// </summary>
    public interface IActiveDirectoryService : ILogicService
    {
        string GetLDAPAttributeForMinorItemID(string minorItemID);
        LDAPDirectoryServices.LdapEntry GetLDAPUser(string directorySeviceID, string userDistinguishedName);
        IEnumerable<DirectoryServiceList> GetDirectoryServices();
        DirectoryServiceEdit DirectoryServiceEdit(string id);
        bool Save(DirectoryServiceEdit directoryServiceEdit);
        /// <summary>
        /// Save, TestConnection and Delete return only a bool; GetLastError is the member here that
        /// returns text.
        /// </summary>
        string GetLastError();
        bool TestConnection(DirectoryServiceEdit directoryServiceEdit);
        bool Delete(string id);
        bool isDirectoryServicesExists();
        IEnumerable<AccountsGroupsList> GetAdusersByRoes(string companyId, string searchText);
    }
}

namespace WFM.DataService
{
    public interface IAdminStudioService:ILogicService
    {
        void CheckForASStepToSetApplicationASUser(WorkFlow wf, WFMUser user);
        bool CheckASWorkflow(string contractId);
        void SetAdminStudioUserName(string sAppID, string sASUserName);
    }
}

namespace WFM.DataService
{
    /// <summary>
    /// Approval definitions and their approver lists.
    /// </summary>
    public interface IApprovalsService : ILogicService
    {
        IEnumerable<ApprovalsList> List();
        ApprovalsEditModel Edit(string approvalId);
        int GetApproverForEdit(List<ApproversList> approversList, string approverId);
        /// <summary>
        /// UpdateApprover and AddAccountOrRole take the current approver list and return a list,
        /// while DeleteApprover takes only ids.
        /// </summary>
        IEnumerable<ApproversList> UpdateApprover(List<ApproversList> approversList, string approverId,string Level);
        IEnumerable<ApproversList> DeleteApprover(string approvalId, string approverId);
        IList<System.Web.Mvc.SelectListItem> GetRolesForCompany(string companyId);
        bool Save(ApprovalsEditModel approvalsEditModel);
        bool DeleteApproval(string approvalId);
        IList<ApproversList> AddAccountOrRole(List<ApproversList> approversList, string approverId, string mode);
        bool AddAccountToApprover(string applicationId, string wfMinorItemId, string selectedPersonID);
        /// <summary>
        /// Returns a string and also hands back errorText as an out parameter, which every
        /// implementation must assign on every return path.
        /// </summary>
        string AddLdapUser(string personID, string userName, bool validateEmail, out string errorText);
    }
}

namespace WFM.DataService
{
    /// <summary>
    /// Facade that gives get-only access to each service; GridSearchText is its one settable
    /// member.
    /// </summary>
    public interface IBLogic
    {
        IAdministration Administrator { get; }
        ILoginService LoginService { get; }
        IHomeService HomeService { get; }
        ICompanyService CompanyServices { get; }
        IDashboardService DashboardServices { get; }
        IWorkFlowService Workflows { get; }
        IReportService Reports { get; }
        IIssuesService Issues { get; }
        IDeploymentSiteService DeploymentServices { get; }
        IAccountsGroupsService AccountsGroupsServices { get; }
        IRolesService RolesServices { get; }
        INotificationsService NotificationsServices { get; }
        IProjectService ProjectServices { get; }
        IWorkAssignmentService WorkAssignmentServices { get; }
        IApprovalsService ApprovalServices { get; }
        string GridSearchText { get; set; }
        ISearch SearchService { get; }
        IASReportsService ASReportsService { get; }
        IEmailTemplateService EmailTemplateService { get; }
        ITemplate TemplateService { get; }
        /// <summary>
        /// Typed IWorkFlowService like Workflows above, so the workflow service can be reached
        /// under two property names.
        /// </summary>
        IWorkFlowService WorkFlowService { get; }
        ICalenderSettingService CalenderSettingService { get; }
        IEmailAddressService EmailAddressService { get; }
        IWorkflowStatusService WorkflowStatusService { get; }
        IActiveDirectoryService DirectoryService { get; }
        IDARIntegration DarServices { get; }
        IExternalWebService ExternalWebService { get; }
        IExternalDataSource ExternalDataService { get; }
        IDirectoryServiceAttribute DirectoryAttributeService { get; }
        IGridHelper GridHelperService { get; }
        IUploadDocuments DocumentUploads { get; }
        ICompanyPreferences CompanyPreferences { get; }
        IUserNotifications UserNotifications { get; }
        IASIntegration ASIntegration { get; }
        ITimeOffService TimeOffService { get; }
    }
}

namespace WFM.DataService
{
    public interface ICalenderSettingService : ILogicService
    {
        bool Save(CalenderSettingsModel calenderSettingsModel);
        CalenderSettingsModel EditCalenderSettings();
    }
}

namespace WFM.DataService
{
    public interface ICompanyPreferences : ILogicService
    {
        IEnumerable<AccountCompanyList> GetAccountCompanyList(WFMUser LoggedInUser);
        IList<CompanyPreferencesList> GetPreferencesByCompany(WFMUser LoggedInUser, string companyId);
        bool SavePreferences(List<CompanyPreferencesList> companyPreferences,string companyId);
        /// <summary>
        /// Reads one configuration value by key as a string.
        /// </summary>
        string GetConfigurationValue(String key);
    }
}

namespace WFM.DataService
{
    public interface ICompanyService : ILogicService
    {
        IEnumerable<CompanyList> GetCompanies(WFMUser LoggedInUser, string strUserCompanyID);
        CompanyList GetServiceCompany(WFMUser User);
        CompanyEditModel GetCompanyForEdit(string companyId);
        /// <summary>
        /// Saving a company takes an uploaded file and a file path alongside the edit model and the
        /// caller's company id.
        /// </summary>
        bool SaveCompany(WFMUser User, CompanyEditModel wFMCompanies, string uiUserCompanyId, System.Web.HttpPostedFileBase fileContent, string filePath);
        WorkflowFamiliesStatus GetWorkflowFamilies(string companyId, string containerTypeId, string familyName);
        bool DeleteCompany(string companyId);
        IList<WorkflowFamilies> DeleteWorkflowFamilies(string companyId, string containerIds);
        bool IsAdminCompany(string companyId);
        string GetCompanyURL(string companyId);
        /// <summary>
        /// Returns company ids as a concrete List&lt;string&gt;.
        /// </summary>
        List<string> GetAccessibleCompanyIds(string companyId);
    }
}
