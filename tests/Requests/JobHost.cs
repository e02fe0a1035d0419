using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using AdminStudio.Trace;
using Autofac.Integration.Mvc;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DataService;
using WFM.Tests.Infrastructure;

namespace WFM.Tests.Requests
{
    /// <summary>The services as the web application's start joins them (WFMWeb.ContainerConfig), for the request and integration jobs.</summary>
    static class JobHost
    {
        public const string SystemCompany = "00000000-0000-0000-0000-000000000001", Admin = "00000000-0000-0000-0000-000000000003",
            Project = "00000003-0000-0000-0000-000000000002", Customer = "00000003-0000-0000-0000-000000000001", Phase = "00000002-0000-0000-0000-000000000020",
            Step1 = "00000002-0000-0000-0000-000000000021", NameItem = "00000002-0000-0000-0000-000000000011";
        static DatabaseFixture started;

        public static void Use(DatabaseFixture db)
        {
            WebTrace t = WebTrace.Instance;   // Mono's HttpRuntime re-reads the configuration on first use
            DatabaseFixture.SetConnectionString("DefaultConnectionString", db.ConnectionString, DatabaseFixture.ProviderName);
            if (started == db) return;
            DependencyResolver.SetResolver(new AutofacDependencyResolver(WFMWeb.ContainerConfig.BuildContainer()));
            started = db;
        }

        /// <summary>The administrator with every UI permission, as the login puts him in the session.</summary>
        public static WFMUser AdminUser() => new WFMUser
        {
            PersonID = Admin, CompanyId = SystemCompany, ServicerCompanyID = SystemCompany, IsServicerCompanyUser = true, UserName = "admin", ClientOffset = "0",
            UserPermissions = Enum.GetValues(typeof(WFMEnums.WFM_UI_Permission)).Cast<int>().Distinct().Select(p => new KeyValuePair<int, string>(p, p.ToString())).ToList()
        };

        /// <summary>IBLogic of a new request; a service taken from it works for the administrator.</summary>
        public static IBLogic NewRequest()
        {
            AutofacDependencyResolver.Current.EndRequestLifetimeScope();
            return DependencyResolver.Current.GetService<IBLogic>();
        }

        public static T As<T>(this T service, WFMUser user) where T : ILogicService { service.CurrentUser = user; return service; }

        /// <summary>A new request (default: on the seeded customer project), made by WorkFlowService.AddInternalWorkFlow.</summary>
        public static string NewApplication(string name = null, string project = Project)
        {
            var user = AdminUser();
            return NewRequest().Workflows.As(user).AddInternalWorkFlow(new WorkFlow { Name = name ?? "Req " + Guid.NewGuid().ToString("N").Substring(0, 8), ProjectID = project }, user);
        }

        /// <summary>Runs body inside a web request (session) with appSetting FileShareRoot on a fresh share made by fileshare/make-share.sh.</summary>
        public static void InRequestWithFileShare(Action<string> body)
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wfm-share-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            System.Diagnostics.Process.Start("sh", "\"" + System.IO.Path.Combine(DatabaseFixture.RepoRoot(), "fileshare", "make-share.sh") + "\" \"" + root + "\"").WaitForExit();
            WFM.Tests.SignIn.TestHost.EnterRequest();
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(settings, false);
            string previous = settings["FileShareRoot"];
            settings["FileShareRoot"] = root;
            try { body(root); }
            finally
            {
                settings["FileShareRoot"] = previous;
                WFM.Tests.SignIn.TestHost.LeaveRequest();
                System.IO.Directory.Delete(root, true);
            }
        }

        public static object Scalar(DatabaseFixture db, string sql)
        {
            using (var c = db.Open())
            using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; return cmd.ExecuteScalar(); }
        }

        public static void Exec(DatabaseFixture db, string sql)
        {
            using (var c = db.Open())
            using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }
    }
}
