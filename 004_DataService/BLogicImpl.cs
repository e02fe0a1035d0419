/*
 * Hands out the application's business services through one property per service interface, so a
 * caller reaches every service from one object built for one user. The constructor stores that
 * user and, through CreateServices, wraps each service in a Lazy that asks the MVC
 * DependencyResolver for an implementation only when the matching property is first read. Each
 * property getter goes through GetService, which unwraps the Lazy and sets the service's
 * CurrentUser to the stored user on every read. Setting GridSearchText copies the text by
 * reflection to each service reachable through a public property.
 */
namespace WFM.DataService
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web;
    using System.Web.Mvc;
    using Data;
    using WFM.Data;
    using WFM.Data.ViewModels;
    /// <summary>
    /// class implements Interface IBLogic and this interface is used to resolve all the available services and exposed through a property.
    /// </summary>
    public class BLogicImpl : IBLogic
    {

        /// <summary>
        /// User handed to every service on each property read; it is set once in the constructor
        /// and never replaced, so one BLogicImpl serves a single user for its lifetime.
        /// </summary>
        private WFMUser _CurrentUser;
        /// <summary>
        /// One Lazy per service; nothing is resolved until the matching property is read, so
        /// building this object creates no service.
        /// </summary>
        private Lazy<IAdministration> m_AdministrationService;
        private Lazy<ILoginService> m_loginService;
        private Lazy<IHomeService> m_homeService;
        /// <summary>
        /// Workflows and WorkFlowService use the same interface but each has its own Lazy (this
        /// field and m_WorkFlowService), so each resolves on its own first read; whether both reads
        /// give one instance depends on how the resolver is set up.
        /// </summary>
        private Lazy<IWorkFlowService> m_WorkflowService;
        private Lazy<IIssuesService> m_IssueService;
        private Lazy<ICompanyService> m_CompanyService;
        private Lazy<IDashboardService> m_DashboardService;
        private Lazy<IReportService> m_ReportService;
        private Lazy<IDeploymentSiteService> m_DeploymentSiteService;
        private Lazy<IAccountsGroupsService> m_AccountsGroupsService;
        private Lazy<IRolesService> m_RolesService;
        private Lazy<INotificationsService> m_NotificationsService;
        private Lazy<IProjectService> m_ProjectService;
        private Lazy<IWorkAssignmentService> m_WorkAssignmentService;
        private Lazy<IApprovalsService> m_ApprovalsService;
        private Lazy<ISearch> m_SearchService;
        private Lazy<IASReportsService> m_ASReportsService;
        private Lazy<IEmailTemplateService> m_EmailTemplateService;
        private Lazy<ITemplate> m_TemplateService;
        private Lazy<IWorkFlowService> m_WorkFlowService;
        private Lazy<ICalenderSettingService> m_CalenderSettingService;
        private Lazy<IEmailAddressService> m_EmailAddressService;
        private Lazy<IWorkflowStatusService> m_WorkflowStatusService;
        private Lazy<IActiveDirectoryService> m_DirectoryService;
        private Lazy<IDARIntegration> m_DarServices;
        private Lazy<IExternalWebService> m_ExternalWebService;
        private Lazy<IExternalDataSource> m_ExternalDataSourceService;
        private Lazy<IDirectoryServiceAttribute> m_DirectoryAttributeService;
        private Lazy<IGridHelper> m_GridHelperService;
        private Lazy<IUploadDocuments> m_UploadDocuments;

        private Lazy<ICompanyPreferences> m_CompanyPreferences;
        private Lazy<IUserNotifications> m_UserNotifications;
        private Lazy<IASIntegration> m_ASIntegration;
        private Lazy<ITimeOffService> m_TimeOffService;

        /// <summary>
        /// Last text given to GridSearchText; starts empty and keeps even a null assignment.
        /// </summary>
        private string _gridSearchText = string.Empty;
        /// <summary>
        /// Only the user is stored and the Lazy wrappers are created here; no resolver call happens
        /// until a service property is read.
        /// </summary>
        public BLogicImpl(WFMUser CurrentUser)
        {
            this._CurrentUser = CurrentUser;
            // Must run before any property is read: GetService reads Value on the field, so a
            // field left unset would make its property throw a NullReferenceException.
            this.CreateServices();
        }

        #region Private Methods
        /// <summary>
        ///  Method to create all the services.
        /// </summary>
        private void CreateServices()
        {
            // Adding a service takes three matching pieces: a Lazy field, a line here and a
            // property that passes that field to GetService.
            this.m_AdministrationService = ResolveService<IAdministration>();
            this.m_loginService = ResolveService<ILoginService>();
            this.m_homeService = ResolveService<IHomeService>();
            this.m_WorkflowService = ResolveService<IWorkFlowService>();
            this.m_IssueService = ResolveService<IIssuesService>();
            this.m_CompanyService = ResolveService<ICompanyService>();
            this.m_ReportService = ResolveService<IReportService>();
            this.m_DeploymentSiteService = ResolveService<IDeploymentSiteService>();
            this.m_AccountsGroupsService = ResolveService<IAccountsGroupsService>();
            this.m_RolesService = ResolveService<IRolesService>();
            this.m_NotificationsService = ResolveService<INotificationsService>();
            this.m_ProjectService = ResolveService<IProjectService>();
            this.m_WorkAssignmentService = ResolveService<IWorkAssignmentService>();
            this.m_ApprovalsService = ResolveService<IApprovalsService>();
            this.m_SearchService = ResolveService<ISearch>();
            this.m_ASReportsService = ResolveService<IASReportsService>();
            this.m_EmailTemplateService = ResolveService<IEmailTemplateService>();
            this.m_TemplateService = ResolveService<ITemplate>();
            this.m_WorkFlowService = ResolveService<IWorkFlowService>();
            this.m_CalenderSettingService = ResolveService<ICalenderSettingService>();
            this.m_EmailAddressService = ResolveService<IEmailAddressService>();
            this.m_WorkflowStatusService = ResolveService<IWorkflowStatusService>();
            this.m_DirectoryService = ResolveService<IActiveDirectoryService>();
            this.m_DarServices = ResolveService<IDARIntegration>();
            this.m_DashboardService = ResolveService<IDashboardService>();
            this.m_ExternalWebService = ResolveService<IExternalWebService>();
            this.m_ExternalDataSourceService = ResolveService<IExternalDataSource>();
            this.m_DirectoryAttributeService = ResolveService<IDirectoryServiceAttribute>();
            this.m_GridHelperService = ResolveService<IGridHelper>();
            this.m_UploadDocuments = ResolveService<IUploadDocuments>();
            this.m_CompanyPreferences=ResolveService<ICompanyPreferences>();
            this.m_UserNotifications = ResolveService<IUserNotifications>();
            this.m_ASIntegration = ResolveService<IASIntegration>();
            // The order of these lines does not matter, because no Lazy is evaluated while they
            // run.
            this.m_TimeOffService = ResolveService<ITimeOffService>();
        }

        /// <summary>
        ///  Method to resolve the service instance using Dependency resolver
        /// </summary>
        /// <typeparam name="TService"></typeparam>
        /// <returns></returns>
        public Lazy<TService> ResolveService<TService>() where TService : class, ILogicService
        {
            // Returns a fresh Lazy on each call, so two calls give two independent wrappers. The
            // resolver result goes through "as TService", so a null from the resolver or an object
            // of another type becomes null, and GetService would then throw when setting
            // CurrentUser. Lazy's default mode runs the factory once even when several threads
            // read Value together, and caches the result.
            return new Lazy<TService>(() => DependencyResolver.Current.GetService(typeof(TService)) as TService);
        }

        /// <summary>
        /// Method to assign search text to all the ILogicService services.
        /// </summary>
        /// <param name="searchText"></param>
        private void AssignSearchText(string searchText)
        {
            // Public properties of the runtime type, found by reflection; this includes
            // GridSearchText, whose string value fails the ILogicService test and is skipped.
            IEnumerable<PropertyInfo> servicelist = this.GetType().GetProperties();
            // A null text is stored by the setter but not passed on, so services keep whatever
            // search text they had.
            if (searchText != null)
            {
                foreach (PropertyInfo p in servicelist)
                {
                    // Reading each property runs its getter, so this loop creates every service
                    // not yet resolved and sets CurrentUser on each as a side effect.
                    object obj = p.GetValue(this, null);
                    // Only values that implement ILogicService receive the text.
                    if (obj is ILogicService)
                    {
                        ILogicService ser = obj as ILogicService;
                        if (ser != null)
                            ser.GridSearchText = searchText;
                    }
                }
            }
        }
        #endregion

        #region IBLogic implementation

        /// <summary>
        /// Gets the service through which all the template genaration activities are performed.
        /// </summary>
        public ITemplate TemplateService
        {
            get
            {
                // Like every property here, each read goes through GetService and so sets
                // CurrentUser again.
                return GetService<ITemplate>(this.m_TemplateService);
            }
        }

        /// <summary>
        /// Same pattern as the other getters: resolve on first read, then reuse the cached
        /// instance.
        /// </summary>
        public IAdministration Administrator
        {
            get { return GetService<IAdministration>(this.m_AdministrationService); }
        }

        #endregion

        /// <summary>
        /// Takes the field as object and casts it to Lazy&lt;TService&gt;; the caller must pass the
        /// field whose type argument matches TService, or the cast throws InvalidCastException at
        /// run time instead of failing to compile.
        /// </summary>
        private TService GetService<TService>(object service) where TService : class, ILogicService
        {
            // Value creates the service on first read and returns the same cached instance
            // afterwards.
            TService svc = ((Lazy<TService>)service).Value;
            // Set on every read, not only on creation, so if the resolver hands one instance to
            // several BLogicImpl objects, the service holds the user of whichever read it last.
            svc.CurrentUser = this._CurrentUser;
            return svc;
        }

        public ILoginService LoginService
        {
            get { return GetService<ILoginService>(this.m_loginService); }
        }

        public IHomeService HomeService
        {
            get { return GetService<IHomeService>(this.m_homeService); }
        }
        public IWorkFlowService Workflows
        {
            get { return GetService<IWorkFlowService>(this.m_WorkflowService); }
        }
        public IIssuesService Issues
        {
            get { return GetService<IIssuesService>(this.m_IssueService); }
        }
        public ICompanyService CompanyServices
        {
            get { return GetService<ICompanyService>(this.m_CompanyService); }
        }
        public IDashboardService DashboardServices
        {
            get { return GetService<IDashboardService>(this.m_DashboardService); }
        }

        public IReportService Reports
        {
            get { return GetService<IReportService>(this.m_ReportService); }
        }
        public IDeploymentSiteService DeploymentServices
        {
            get { return GetService<IDeploymentSiteService>(this.m_DeploymentSiteService); }
        }
        public IAccountsGroupsService AccountsGroupsServices
        {
            get { return GetService<IAccountsGroupsService>(this.m_AccountsGroupsService); }
        }
        public IRolesService RolesServices
        {
            get { return GetService<IRolesService>(this.m_RolesService); }
        }
        public INotificationsService NotificationsServices
        {
            get { return GetService<INotificationsService>(this.m_NotificationsService); }
        }
        public IProjectService ProjectServices
        {
            get { return GetService<IProjectService>(this.m_ProjectService); }
        }
        public IWorkAssignmentService WorkAssignmentServices
        {
            get { return GetService<IWorkAssignmentService>(this.m_WorkAssignmentService); }
        }

        public IApprovalsService ApprovalServices
        {
            get { return GetService<IApprovalsService>(this.m_ApprovalsService); }
        }

        /// <summary>
        /// Search text shared with every service; the setter stores it and then pushes it out.
        /// </summary>
        public string GridSearchText
        {
            get { return this._gridSearchText; }
            // Every assignment, even of unchanged text, walks all public properties and so
            // resolves every service; see AssignSearchText.
            set { this._gridSearchText = value; AssignSearchText(this._gridSearchText); }
        }

        public ISearch SearchService
        {
            get { return GetService<ISearch>(this.m_SearchService); }
        }

        public IASReportsService ASReportsService
        {
            get { return GetService<IASReportsService>(this.m_ASReportsService); }
        }
        public IEmailTemplateService EmailTemplateService
        {
            get { return GetService<IEmailTemplateService>(this.m_EmailTemplateService); }
        }
        /// <summary>
        /// Same interface as Workflows but backed by m_WorkFlowService, a separate Lazy.
        /// </summary>
        public IWorkFlowService WorkFlowService
        {
            get { return GetService<IWorkFlowService>(this.m_WorkFlowService); }
        }
        public ICalenderSettingService CalenderSettingService
        {
            get { return GetService<ICalenderSettingService>(this.m_CalenderSettingService); }
        }
        public IEmailAddressService EmailAddressService
        {
            get { return GetService<IEmailAddressService>(this.m_EmailAddressService); }
        }


        public IWorkflowStatusService WorkflowStatusService
        {
            get { return GetService<IWorkflowStatusService>(this.m_WorkflowStatusService); }
        }


        public IActiveDirectoryService DirectoryService
        {
            get { return GetService<IActiveDirectoryService>(this.m_DirectoryService); }
        }

        public IDARIntegration DarServices
        {
            get { return GetService<IDARIntegration>(this.m_DarServices); }
        }

        public IExternalWebService ExternalWebService
        {
            get { return GetService<IExternalWebService>(this.m_ExternalWebService); }
        }

        public IExternalDataSource ExternalDataService
        {
            get { return GetService<IExternalDataSource>(this.m_ExternalDataSourceService); }
        }

        public IDirectoryServiceAttribute DirectoryAttributeService
        {
            get { return GetService<IDirectoryServiceAttribute>(this.m_DirectoryAttributeService); }
        }

        #region GRID HELPER

        public IGridHelper GridHelperService
        {
            get { return GetService<IGridHelper>(this.m_GridHelperService); }
        }

        #endregion

        public IUploadDocuments DocumentUploads
        {
            get { return GetService<IUploadDocuments>(this.m_UploadDocuments); }
        }

        #region Company Preferences
        public ICompanyPreferences CompanyPreferences
        {
            get { return GetService<ICompanyPreferences>(this.m_CompanyPreferences); }
        }

        #endregion

        #region User Notifications

        public IUserNotifications UserNotifications
        {
            get { return GetService<IUserNotifications>(this.m_UserNotifications); }
        }

        #endregion

        #region AS Integration

        /// <summary>
        /// Read through GetService like the rest, so the integration service always carries this
        /// object's user when handed out.
        /// </summary>
        public IASIntegration ASIntegration
        {
            get { return GetService<IASIntegration>(this.m_ASIntegration); }
        }
        #endregion
        #region Time Off Integration

        public ITimeOffService TimeOffService
        {
            get { return GetService<ITimeOffService>(this.m_TimeOffService); }
        }
        #endregion
    }
}
