using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using AdminStudio.Trace;
using AdminStudio.Web;

namespace WFMWeb
{
    public class MvcApplication : HttpApplication
    {
        /// <summary>What AppStartDignostics found at the start (shown on the home page).</summary>
        public static string StartChecks { get; private set; }

        protected void Application_Start()
        {
            string results = string.Empty, releaseYear = string.Empty;
            bool passed = AppStartDignostics.Instance.DoChecks(ref results, ref releaseYear);
            StartChecks = string.Format("Start checks {0}; release year {1}. {2}", passed ? "passed" : "failed", releaseYear, results);
            WebTrace.Instance.LogAlways(StartChecks);

            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
