using DevExpress.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Reflection;
using System.Web.Mvc;
using WFM.CommonHelper;
using WFM.CommonHelper.Helperclasses;
using WFM.CommonHelper.Interface;
using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.WebControls
{
    /// <summary>
    /// Base for the app's views. TResource only picks the namespace and assembly where a view's
    /// resources are looked up. The static resource-name sets below are built once for each
    /// TModel/TResource pair.
    /// </summary>
    public abstract class WfmWebViewBase<TModel, TResource> : System.Web.Mvc.WebViewPage<TModel>, IWebView, ILocalizedResources
    {
        #region IWebView Implementation

        /// <summary>
        /// Allows Ui helper use with default extensions.
        /// </summary>
        public UiHelper<TModel> Ui { get; private set; }

        UiHelper IWebView.Ui { get { return Ui; } }

        /// <summary>
        /// Gets the parent model, i.e. the current model of the parent (see <see cref="ParentView"/>).
        /// </summary>
        /// <value>
        /// The parent model, or <code>null</code> if the view has no parent.
        /// </value>
        public object ParentModel
        {
            get
            {
                if (ParentView == null)
                    return null;
                return ParentView.Model;
            }
        }

        /// <summary>
        /// Get the view's parent view, if it exists.
        /// </summary>
        /// <value>
        /// The parent view, or <code>null</code> if the view has no parent.
        /// </value>
        public IWebView ParentView { get; private set; }

        /// <summary>
        /// Initializes the standard helpers and the Ui helper.
        /// </summary>
        public override void InitHelpers()
        {
            base.InitHelpers();
            // This must run after base.InitHelpers, which sets Html and Url; before that call both
            // are null.
            Ui = new UiHelper<TModel>(Html, Url);
        }

        /// <summary>
        /// Returns <code>true</code> if the logged-in user has the specified permission.
        /// </summary>
        /// <param name="permission">The permission being tested.</param>
        public bool HasAccess(WFMEnums.WFM_UI_Permission permission)
        {
            // Expects a WFMUser under the route value LoggedInuser. A missing value gives a
            // NullReferenceException, and a value of another type gives an InvalidCastException.
            return ((WFMUser)Ui.Html.ViewContext.RouteData.Values["LoggedInuser"]).HasPermission(permission);
        }

        #endregion

        #region Chain-of-Responsibility pattern

        //  The abstract WebViewPage base class has no inherent ability to access the current "parent view" (i.e. the MVC view surrounding this partial view).
        //
        //  Nor can the model be accessed (as the model type cannot be specified without a compile-time type definition, so is defaulted to 'dynamic').
        //  To allow views to visibly render their parent view's model data (in a strongly-typed manner) we implement a chain-of-responsibility pattern:
        //  here, the current view's model is stored in HttpContext.Current.Items for the lifetime of this view only, then restored when the view pops.
        //  As chained views are executed in a 'stack' (even though the method bodies themselves do not recurse), the pushing and popping operations
        //  correspond to the view's depth within the partial view call chain.  Subclasses can access the current parent view's model with the ParentModel property.

        private object m_PreviousParentModel;

        public void PushContextData()
        {
            // Save layout parent context data on the current stack.
            ParentView = Context.GetWebView();
            // This is the parent's own ParentModel, i.e. the grandparent's model. PopContextData
            // writes it back as the request's ParentModel.
            m_PreviousParentModel = ParentView != null ? ParentView.ParentModel : null;

            // Replace context data with the current view.
            Context.SetRequestItem(items => items.Model, (object)Model);
            // ParentModel reads ParentView, so ParentView must be assigned before this line.
            Context.SetRequestItem(items => items.ParentModel, ParentModel);
            Context.SetRequestItem(items => items.CurrentWebView, (IWebView)this);

            // Since partial views assume the same context as parent views, ensure the ViewDataContainer is updated with the current view.
            ViewDataDictionary viewData = Html.ViewDataContainer.ViewData;
            // A partial view shares its parent's ViewData, so the parent's name and path are saved
            // before SetViewDetails overwrites them.
            m_ParentViewName = viewData.GetViewName();
            m_ParentViewPath = viewData.GetViewPath();
            viewData.SetViewDetails(VirtualPath);
        }

        private string m_ParentViewName;
        private string m_ParentViewPath;

        /// <summary>
        /// Provides an entry point for the page execution stack, to manage contextual chains-of-responsibility.
        /// </summary>
        public override void ExecutePageHierarchy()
        {
            // Save notional parent view (i.e. layout page/parent partial) on the current (stack) frame, and load the current (child) views context items.
            PushContextData();

            // Actually execute the view (as before): while executing, context is replaced in case any other partial views are called before execution completes...
            base.ExecutePageHierarchy();

            // Restore context for the current stack execution frame (i.e. loaded partial view), and again ensure the ViewDataContainer is updated.
            PopContextData();
        }

        private void PopContextData()
        {
            // Load layout parent context data on the current stack.
            Context.SetRequestItem(items => items.Model, ParentModel);
            Context.SetRequestItem(items => items.ParentModel, m_PreviousParentModel);
            Context.SetRequestItem(items => items.CurrentWebView, ParentView);
            // In this class only Pop sets LastWebView, so it holds the most recently finished
            // view, not the one now running.
            Context.SetRequestItem(items => items.LastWebView, (IWebView)this);

            // Since partial view assume the same context as parent views, ensure the ViewDataContainer is updated with the parent view.
            ViewDataDictionary viewData = Html.ViewDataContainer.ViewData;
            viewData.SetViewName(m_ParentViewName);
            viewData.SetViewPath(m_ParentViewPath);
        }

        object IWebView.Model { get { return Model; } }

        object IWebView.ViewBag { get { return ViewBag; } }

        #endregion

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        protected WfmWebViewBase()
        {
        }

        #region Localized Resources

        /// <summary>
        /// The localized resources to use (lazily initialized).
        /// </summary>
        private ILocalizedResources m_Resources;

        /// <summary>
        /// Returns <code>true</code> if a resource with the specified name exists; else, returns <code>false</code>.
        /// </summary>
        /// <param name="resourceName">The name of the resource being tested.</param>
        public bool HasResource(string resourceName)
        {
            return Resources != null && Resources.HasResource(resourceName);
        }

        /// <summary>
        /// When called with a resource whose type is a string, returns the string text; else, returns <code>null</code>.
        /// </summary>
        /// <param name="resourceName">The name of the resource being retrieved.</param>
        /// <returns>
        /// When called with a resource whose type is a string, returns the string text; else, returns <code>null</code>
        /// </returns>
        public string GetResourceString(string resourceName)
        {
            ILocalizedResources resources = Resources;
            return resources != null ? resources.GetResourceString(resourceName) : null;
        }

        /// <summary>
        /// When called with a resource whose type matches <code>T</code>, returns the resource object.
        /// </summary>
        /// <typeparam name="T">The System.Type of the resource.</typeparam>
        /// <param name="resourceName">The name of the resource being retrieved.</param>
        public T GetResourceObject<T>(string resourceName)
        {
            return Resources.GetResourceObject<T>(resourceName);
        }

        /// <summary>
        /// Returns the localized resources for the current page.
        /// </summary>
        /// <remarks>
        /// The resources are looked up under the view's path (with "/Views/" replaced by "/Resources/") in the assembly defining <code>TResource</code>,
        /// or else in the external resources assembly. They are chained with the model (if it implements <code>ILocalizedResources</code>)
        /// and either unlocalized resources (for top-level views) or the parent view (for partial views).
        /// </remarks>
        private ILocalizedResources Resources
        {
            get
            {
                if (m_Resources == null)
                {
                    Type resourceType = typeof(TResource);
                    String resourceNamespace = resourceType.Namespace;
                    // With a view path of /Views/Home/Index, this gives Resources.Home.Index, and
                    // the type name becomes the namespace of TResource followed by
                    // .Resources.Home.Index.
                    String resourceClassPath = Html.GetViewPath().Replace("/Views/", "/Resources/").Replace('/', '.').Trim('.');
                    String resourceClassTypeName = resourceNamespace + "." + resourceClassPath;
                    ResourceManager ownResources = null;
                    // Compiled .resx files appear as manifest resources named after their type
                    // plus .resources. The assembly of TResource is checked first, and the
                    // external assembly only when that has no match. Matching is case-sensitive.
                    if (s_ResourceNames.Contains(resourceClassTypeName + ".resources"))
                        ownResources = new ResourceManager(resourceClassTypeName, resourceType.Assembly);
                    else if(s_ResourceNamesFromExt.Contains(resourceClassTypeName + ".resources"))
                    {
                        // This is the same file the static constructor loads.
                        var client = Assembly.LoadFile(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "bin", "WFMWebUI.Resources.dll"));
                        ownResources = new ResourceManager(resourceClassTypeName, client);
                    }
                        
                    //localized resources.
                    var localResources = Model as ILocalizedResources;
                    var ownLocalResources = ownResources != null ? new AssemblyLocalizedResources(ownResources, "Model") : null;

                    //combine: this view model; this own resources; current resources ; unlocalized resource accessor.
                    if(this.ParentView==null)  // only partial views must return parent resource properties (which for viewpages is null).
                        m_Resources = new ChainedLocalizedResources(localResources, ownLocalResources , new UnlocalizedResources());
                    else if(localResources == null && ownLocalResources == null)  // only return parent resources when viewPage does not have resource bundle defined.
                        m_Resources = this.ParentView;
                    else
                        m_Resources = new ChainedLocalizedResources(localResources, ownLocalResources , this.ParentView);
                }
                // Never null after the branches above. The value is cached on first use and
                // depends on ParentView at that moment. If it is read before PushContextData, a
                // partial view keeps a top-level chain.
                return m_Resources;
            }
        }

        /// <summary>
        /// Set of resource names included in the assembly with which T is defined.
        /// </summary>
        private static readonly HashSet<string> s_ResourceNames;

        /// <summary>
        /// Static constructor: caches the names of the resources contained in the assembly with which T is defined, and in the external resources assembly.
        /// </summary>
        static WfmWebViewBase()
        {
            // Runs once per closed generic type.
            s_ResourceNames = new HashSet<string>();
            foreach (var resource in typeof(TResource).Assembly.GetManifestResourceNames())
                s_ResourceNames.Add(resource);

            s_ResourceNamesFromExt = new HashSet<string>();
            // If WFMWebUI.Resources.dll is missing from bin, LoadFile throws here. Every later use
            // of this generic type then fails with TypeInitializationException.
            var resourcePath = Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "bin", "WFMWebUI.Resources.dll");
            var client = Assembly.LoadFile(resourcePath);
            foreach (var resource in client.GetManifestResourceNames())
                s_ResourceNamesFromExt.Add(resource);
        }
        private static readonly HashSet<string> s_ResourceNamesFromExt;
        #endregion
    }
}
