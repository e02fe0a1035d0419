using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Xml.Linq;
using AdminStudio.Trace;
using WFM.Stubs.Smtp;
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

        /// <summary>Runs body with these appSettings as the web application has them (WFMWeb/Web.config, which the test process does not read).</summary>
        public static void WithWebSettings(Action body, params string[] keys)
        {
            var web = XDocument.Load(Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb", "Web.config")).Root.Element("appSettings").Elements("add")
                .ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"));
            NameValueCollection settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            string[] previous = keys.Select(k => settings[k]).ToArray();
            foreach (string key in keys)
                settings[key] = web.TryGetValue(key, out string value) ? value : null;
            try { body(); }
            finally { for (int i = 0; i < keys.Length; i++) settings[keys[i]] = previous[i]; }
        }

        /// <summary>Runs body as the web application sends mail (its AMSSMTPServer, AMSWebServer and the given appSettings), with the
        /// mail server's stand-in on a free port; returns the mails written.</summary>
        public static string[] Mails(Action body, params string[] keys)
        {
            string pickup = Path.Combine(Path.GetTempPath(), "wfm-pickup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            int port = section.Network.Port;
            try
            {
                using (var smtp = new PickupSmtpServer(0, pickup))
                {
                    section.Network.Port = smtp.Port;
                    WithWebSettings(body, keys.Concat(new[] { "AMSSMTPServer", "AMSWebServer" }).ToArray());
                }
                return Directory.GetFiles(pickup, "*.eml").Select(File.ReadAllText).ToArray();
            }
            finally
            {
                section.Network.Port = port;
                Directory.Delete(pickup, true);
            }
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
