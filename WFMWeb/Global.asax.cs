using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac.Integration.Mvc;
using AdminStudio.Data;
using AdminStudio.Trace;
using AdminStudio.Web;

namespace WFMWeb
{
    public class MvcApplication : HttpApplication
    {
        /// <summary>What AppStartDignostics found at the start (shown on the home page).</summary>
        public static string StartChecks { get; private set; }

        /// <summary>The mail server's stand-in (stubs/Smtp), when web.config names a pickup folder.</summary>
        static WFM.Stubs.Smtp.PickupSmtpServer s_smtp;

        protected void Application_Start()
        {
            DependencyResolver.SetResolver(new AutofacDependencyResolver(ContainerConfig.BuildContainer()));

            string results = string.Empty, releaseYear = string.Empty;
            bool passed = AppStartDignostics.Instance.DoChecks(ref results, ref releaseYear);
            StartChecks = string.Format("Start checks {0}; release year {1}. {2}", passed ? "passed" : "failed", releaseYear, results);
            WebTrace.Instance.LogAlways(StartChecks);

            s_smtp = WFM.Stubs.Smtp.PickupSmtpServer.StartConfigured(HttpRuntime.AppDomainAppPath);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>Every session holds the web application's database provider, its connection string and the AMS mark,
        /// which the first commit's code reads from the session; the sign-in adds the user's own keys.</summary>
        protected void Session_Start()
        {
            DBProvider provider = DbProviderFactory.Create(WebTrace.Instance);
            HttpContext.Current.Session["DbProvider"] = provider;
            HttpContext.Current.Session["ConnectionString"] = provider.GetConnectionString();
            HttpContext.Current.Session["AMS"] = "true";
        }
    }
}
