using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using AdminStudio.Trace;
using Autofac.Integration.Mvc;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using static WFM.Data.WFMEnums;

namespace WFM.Tests.Administration
{
    /// <summary>Administration jobs (A1-A17) as the web application joins them: IBLogic per request from WFMWeb's container.</summary>
    public abstract class AdminTestBase
    {
        protected const string SystemCompanyID = "00000000-0000-0000-0000-000000000001";
        protected const string AdminPersonID = "00000000-0000-0000-0000-000000000003";
        protected readonly DatabaseFixture Db;

        protected AdminTestBase(DatabaseFixture db)
        {
            Db = db;
            WebTrace t = WebTrace.Instance;   // Mono's HttpRuntime re-reads the configuration on first use
            DatabaseFixture.SetConnectionString("DefaultConnectionString", db.ConnectionString, DatabaseFixture.ProviderName);
            UseAppSettings();
            DependencyResolver.SetResolver(new AutofacDependencyResolver(WFMWeb.ContainerConfig.BuildContainer()));
        }

        /// <summary>The signed-in administrator of the system (service) company, holding every UI permission.</summary>
        protected static WFMUser Admin => new WFMUser
        {
            PersonID = AdminPersonID, CompanyId = SystemCompanyID, CompanyName = "AMS_SYSTEM", UserName = "admin",
            IsServicerCompanyUser = true, ClientOffset = "0",
            UserPermissions = System.Enum.GetValues(typeof(WFM_UI_Permission)).Cast<WFM_UI_Permission>()
                .Select(p => new KeyValuePair<int, string>((int)p, p.ToString())).ToList()
        };

        /// <summary>A name no other test of the shared database uses.</summary>
        protected static string Unique(string name) => name + "-" + System.Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>A new request's IBLogic.</summary>
        protected static IBLogic NewRequest()
        {
            AutofacDependencyResolver.Current.EndRequestLifetimeScope();
            return DependencyResolver.Current.GetService<IBLogic>();
        }

        /// <summary>A service of a new request, acting for the given user (default: the administrator).</summary>
        protected static T Service<T>(System.Func<IBLogic, T> pick, WFMUser user = null) where T : ILogicService
        {
            T svc = pick(NewRequest());
            svc.CurrentUser = user ?? Admin;
            return svc;
        }

        /// <summary>As WFMWeb/Web.config: the attribute LdapUtil's user/group look-up matches besides the name (Mono's test host
        /// drops appSettings). Inside a request Mono reads another (the web application's) configuration, so set there too.</summary>
        static void UseAppSettings()
        {
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            if (settings["GetDisplayName"] == null)
            {
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(settings, false);
                settings["GetDisplayName"] = "displayName";
            }
        }

        /// <summary>Runs an action inside a web request (HttpContext with session and cache), as a controller would.</summary>
        protected static void InRequest(System.Action action)
        {
            WFM.Tests.SignIn.TestHost.EnterRequest();
            UseAppSettings();
            try { action(); }
            finally { WFM.Tests.SignIn.TestHost.LeaveRequest(); }
        }

        protected object Scalar(string sql)
        {
            using (var c = Db.Open())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }
    }
}
