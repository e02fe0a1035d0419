/*
 * Builds an MVC view context in-process so the web UI's helpers can run outside a web server and
 * their HTML can be captured. The constructor changes several pieces of process-wide state:
 * app-domain path data, the hosting flag, the static HttpContext.Current and the global view
 * engine list. It also loads the web application's bin assemblies and wraps an
 * HtmlHelper/UrlHelper pair in UiHelper. Dispose reverts that global state, so each harness must
 * be disposed before the next one is built. Render joins what a helper wrote to Writer with what
 * it returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using WFM.CommonHelper.Helperclasses;

namespace WFM.Tests.WebControls
{
    /// <summary>A view's helpers over a plain HttpContext (GET /Test/Index?query), with partial views written as their names;
    /// hosted and holding the web application's bin assemblies, as a view of the running web application is.</summary>
    public sealed class ViewHarness<TModel> : IDisposable
    {
        /// <summary>
        /// Receives everything helpers and partial views write. Render reads it but never clears
        /// it, so later Render calls on the same harness repeat any earlier written output.
        /// </summary>
        public readonly StringWriter Writer = new StringWriter();
        public readonly UiHelper<TModel> Ui;
        public readonly ViewContext ViewContext;
        /// <summary>
        /// The engines that were registered before construction, kept so Dispose can put them back.
        /// </summary>
        private readonly List<IViewEngine> m_Engines;
        /// <summary>
        /// Root of the temporary application folder, deleted in Dispose.
        /// </summary>
        private readonly string m_App;

        public ViewHarness(TModel model, string query = "")
        {
            // Outside a host, System.Web reads its configuration only when the app domain has an application path (reset on Dispose).
            string app = m_App = Path.Combine(Path.GetTempPath(), "wfm-app-" + Guid.NewGuid().ToString("N"));
            // Tests can copy assemblies into this bin folder through HttpRuntime.AppDomainAppPath.
            Directory.CreateDirectory(Path.Combine(app, "bin"));
            AppDomain.CurrentDomain.SetData(".appPath", app + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The property is static, so the reflection call passes a null target.
            s_IsHosted.SetValue(null, true);
            // Each DLL is loaded by its assembly name, so type lookups over the loaded assemblies
            // also see the web application's types.
            foreach (string dll in Directory.GetFiles(Path.Combine(Infrastructure.DatabaseFixture.RepoRoot(), "WFMWeb", "bin"), "*.dll"))
                Assembly.Load(AssemblyName.GetAssemblyName(dll));
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Test/Index", query), new HttpResponse(new StringWriter()));
            // Wrapped so that URL generation sees "/" as the application path.
            var http = new RootedContext(HttpContext.Current);
            var route = new RouteData();
            route.Values["controller"] = "Test";
            route.Values["action"] = "Index";
            var routes = new RouteCollection();
            // With this route, generated URLs take the form /Company/Edit/{id}. An action equal to
            // the default "Index" is dropped from the path, so the current route gives "/Test".
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            var viewData = new ViewDataDictionary<TModel>(model);
            // The current view is named "Test/Index", so rendering it writes "[Test/Index]".
            ViewContext = new ViewContext { HttpContext = http, RouteData = route, ViewData = viewData, TempData = new TempDataDictionary(), Writer = Writer, View = new Named("Test/Index") };
            var html = new HtmlHelper<TModel>(ViewContext, new HtmlHelperExtensions.ViewDataContainer(viewData), routes);
            Ui = new UiHelper<TModel>(html, new UrlHelper(new RequestContext(http, route), routes));
            m_Engines = ViewEngines.Engines.ToList();
            // Clearing the list first leaves NamedPartials as the only engine that answers
            // lookups.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new NamedPartials());
        }

        public void Dispose()
        {
            ViewEngines.Engines.Clear();
            foreach (var engine in m_Engines) ViewEngines.Engines.Add(engine);
            HttpContext.Current = null;
            s_IsHosted.SetValue(null, false);
            AppDomain.CurrentDomain.SetData(".appPath", null);
            AppDomain.CurrentDomain.SetData(".appVPath", null);
            // If a file in the folder is still in use, the IOException is ignored and the folder
            // stays in the temp directory.
            try { Directory.Delete(m_App, true); } catch (IOException) { }
        }

        /// <summary>Mono's HostingEnvironment.IsHosted (set by the ASP.NET host; its setter is internal).</summary>
        private static readonly PropertyInfo s_IsHosted = typeof(HostingEnvironment).GetProperty("IsHosted");

        /// <summary>What the helper returned after what it wrote to the view.</summary>
        public string Render(Func<UiHelper<TModel>, IHtmlString> helper)
        {
            IHtmlString result = helper(Ui);
            // For example, a helper that writes "[GridOptions]" and returns "<table>" yields
            // "[GridOptions]<table>". A null result adds nothing.
            return Writer + (result == null ? "" : result.ToHtmlString());
        }

        /// <summary>The request of an application at "/".</summary>
        private sealed class RootedContext : HttpContextWrapper
        {
            private readonly HttpRequestBase m_Request;
            /// <summary>
            /// The request wrapper is built once, so every call to Request returns the same object.
            /// </summary>
            public RootedContext(HttpContext context) : base(context) { m_Request = new RootedRequest(context.Request); }
            public override HttpRequestBase Request { get { return m_Request; } }
        }

        private sealed class RootedRequest : HttpRequestWrapper
        {
            public RootedRequest(HttpRequest request) : base(request) { }
            public override string ApplicationPath { get { return "/"; } }
        }

        private sealed class NamedPartials : IViewEngine
        {
            public ViewEngineResult FindPartialView(ControllerContext c, string name, bool useCache)
            {
                // A name that contains "Templates/" anywhere but at its start gets a not-found
                // result with no searched locations. For example, "Shared/Templates/X" is not
                // found, while "Templates/ShowNotification" renders as its own name.
                return name.Contains("Templates/") && !name.StartsWith("Templates/") ? new ViewEngineResult(new string[0]) : new ViewEngineResult(new Named(name), this);
            }
            /// <summary>
            /// Full views are resolved exactly like partials, and the master name is ignored.
            /// </summary>
            public ViewEngineResult FindView(ControllerContext c, string name, string master, bool useCache) { return FindPartialView(c, name, useCache); }
            public void ReleaseView(ControllerContext c, IView view) { }
        }

        private sealed class Named : IView
        {
            private readonly string m_Name;
            public Named(string name) { m_Name = name; }
            /// <summary>
            /// For example, the name "Dialogs/ConfirmDialog" writes "[Dialogs/ConfirmDialog]".
            /// </summary>
            public void Render(ViewContext viewContext, TextWriter writer) { writer.Write("[" + m_Name + "]"); }
        }
    }
}
