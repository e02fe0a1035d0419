using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using AdminStudio.Trace;
using WFM.Tests.Infrastructure;

namespace WFM.Tests.SignIn
{
    static class TestHost
    {
        /// <summary>Mono's HttpRuntime, first touched by WebTrace, swaps in the web configuration and so drops the
        /// connection string the fixture set in memory: touch it first, then point DefaultConnectionString again.</summary>
        public static void UseDatabase(DatabaseFixture db)
        {
            WebTrace t = WebTrace.Instance;
            DatabaseFixture.SetConnectionString("DefaultConnectionString", db.ConnectionString, DatabaseFixture.ProviderName);
        }

        /// <summary>Makes the current thread look like a request of a web application in appPath (default: a temp folder):
        /// Mono's configuration then reads web settings without a hosting environment.</summary>
        public static HttpContext EnterRequest(string appPath = null)
        {
            appPath = appPath ?? Path.Combine(Path.GetTempPath(), "wfm-app") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(appPath);
            System.AppDomain.CurrentDomain.SetData(".appPath", appPath);
            System.AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = NewContext();
            // the session begins as the web application begins each one (Global.asax Session_Start, called by name as ASP.NET calls it)
            typeof(WFMWeb.MvcApplication).GetMethod("Session_Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new WFMWeb.MvcApplication(), null);
            return HttpContext.Current;
        }

        public static void LeaveRequest()
        {
            HttpContext.Current = null;
            System.AppDomain.CurrentDomain.SetData(".appPath", null);
            System.AppDomain.CurrentDomain.SetData(".appVPath", null);
        }

        /// <summary>An HttpContext with an in-process session, as the web application gives each request.</summary>
        public static HttpContext NewContext()
        {
            var ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return ctx;
        }
    }
}
