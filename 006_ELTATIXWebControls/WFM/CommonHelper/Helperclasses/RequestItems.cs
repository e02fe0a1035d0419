using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using WFM.CommonHelper.Interface;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>The values the views share during one request (kept in HttpContext.Items).</summary>
    public class RequestItems
    {
        public object Model { get; set; }
        public object ParentModel { get; set; }
        public IWebView CurrentWebView { get; set; }
        public IWebView LastWebView { get; set; }
        public bool IsMultiEditRenderMode { get; set; }
        public bool AlwaysAllowEditOnControls { get; set; }
    }

    /// <summary>Request items, form values and the current view of an HTTP context.</summary>
    public static class HttpContextExtensions
    {
        private static string Key<T>(Expression<Func<RequestItems, T>> item)
        {
            // A boxed property, e.g. i => (object)i.IsMultiEditRenderMode, arrives wrapped in a
            // Convert node, so the member is read from its operand.
            var member = item.Body as MemberExpression ?? (item.Body as UnaryExpression)?.Operand as MemberExpression;
            if (member == null) throw new ArgumentException("Expected a RequestItems property.", "item");
            // The key uses only the member name, e.g. "WFM.RequestItem.CurrentWebView".
            return "WFM.RequestItem." + member.Member.Name;
        }

        public static T GetRequestItem<T>(this HttpContextBase context, Expression<Func<RequestItems, T>> item)
        {
            object value = context.Items[Key(item)];
            // A missing item or one of another type gives default(T).
            return value is T ? (T)value : default(T);
        }

        public static void SetRequestItem<T>(this HttpContextBase context, Expression<Func<RequestItems, T>> item, T value)
        {
            context.Items[Key(item)] = value;
        }

        /// <summary>Sets a request item until the returned scope is disposed, then restores the previous value.</summary>
        public static IDisposable BeginPushRequestItem<T>(this HttpContextBase context, Expression<Func<RequestItems, T>> item, T value)
        {
            string key = Key(item);
            object previous = context.Items[key];
            context.Items[key] = value;
            // The previous value, null included, is captured now and written back on dispose.
            // Pushes must be disposed in reverse order.
            return new Restore(() => context.Items[key] = previous);
        }

        private sealed class Restore : IDisposable
        {
            private Action m_Action;
            public Restore(Action action) { m_Action = action; }
            /// <summary>
            /// The action is cleared after the first Dispose, so disposing again does nothing.
            /// </summary>
            public void Dispose() { if (m_Action != null) m_Action(); m_Action = null; }
        }

        /// <summary>The view being rendered.</summary>
        public static IWebView GetWebView(this HttpContextBase context)
        {
            return context.GetRequestItem(i => i.CurrentWebView);
        }

        /// <summary>True when the page is requested, not posted back.</summary>
        public static bool IsFirstLoad(this HttpContextBase context)
        {
            // Any method other than POST (GET, HEAD, etc.) counts as a first load.
            return !string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The posted form; for a request that is not a post (a link, e.g. a grid's pager or header), its query.</summary>
        public static NameValueCollection GetForm(this HttpContextBase context)
        {
            // Pagers and column headers request by link, so for those requests the values are read
            // from the query string.
            return (context.IsFirstLoad() ? context.Request.QueryString : context.Request.Form) ?? new NameValueCollection();
        }

        public static string GetFormValue(this HttpContextBase context, string name, string defaultValue = null)
        {
            return context.GetForm()[name] ?? defaultValue;
        }

        public static T GetFormValue<T>(this HttpContextBase context, string name, T defaultValue = default(T))
        {
            string value = context.GetForm()[name];
            // A present but empty value is still converted, so a nullable T gets null rather than
            // defaultValue. A value that cannot be converted throws.
            return value == null ? defaultValue : Conversion.ConvertTo<T>(value);
        }
    }

    /// <summary>The current view's name and path, kept in the view data.</summary>
    public static class ViewDataDictionaryExtensions
    {
        private const string c_ViewName = "WFM.ViewName";
        private const string c_ViewPath = "WFM.ViewPath";

        public static string GetViewName(this ViewDataDictionary viewData) { return viewData[c_ViewName] as string; }
        public static string GetViewPath(this ViewDataDictionary viewData) { return viewData[c_ViewPath] as string; }
        public static void SetViewName(this ViewDataDictionary viewData, string name) { viewData[c_ViewName] = name; }
        public static void SetViewPath(this ViewDataDictionary viewData, string path) { viewData[c_ViewPath] = path; }

        /// <summary>Records a view from its virtual path ("~/Views/Issues/IssueEdit.cshtml": name "IssueEdit", path "/Views/Issues/IssueEdit").</summary>
        public static void SetViewDetails(this ViewDataDictionary viewData, string virtualPath)
        {
            viewData.SetViewPath(NormalizeViewPath(virtualPath));
            // For example, "~/Views/Issues/IssueEdit.cshtml" gives the name "IssueEdit".
            viewData.SetViewName(virtualPath == null ? null : Path.GetFileNameWithoutExtension(virtualPath));
        }

        internal static string NormalizeViewPath(string virtualPath)
        {
            if (virtualPath == null) return null;
            // Only the leading "~" and the file's extension are removed. A path without an
            // extension is kept as it is.
            string path = virtualPath.TrimStart('~');
            string ext = Path.GetExtension(path);
            return string.IsNullOrEmpty(ext) ? path : path.Substring(0, path.Length - ext.Length);
        }
    }

    /// <summary>Controller and action of the route.</summary>
    public static class RouteDataExtensions
    {
        /// <summary>
        /// A route value that is missing or not a string gives null.
        /// </summary>
        public static string GetControllerName(this RouteData routeData) { return routeData.Values["controller"] as string; }
        public static string GetActionName(this RouteData routeData) { return routeData.Values["action"] as string; }
    }

    /// <summary>The origin of a page: the address a page returns to (query value "origin").</summary>
    public static class UrlHelperExtensions
    {
        public const string c_OriginKey = "origin";

        public static string GetCurrentOriginUrl(this UrlHelper url)
        {
            return url.RequestContext.HttpContext.Request.QueryString[c_OriginKey];
        }

        /// <summary>Hands on the origin the current page was given.</summary>
        public static void AddCurrentOrigin(this UrlHelper url, RouteValueDictionary routeValues)
        {
            string origin = url.GetCurrentOriginUrl();
            // An empty origin is not handed on.
            if (!string.IsNullOrEmpty(origin)) routeValues[c_OriginKey] = origin;
        }

        /// <summary>Makes the current page the origin.</summary>
        public static void AddExplicitOrigin(this UrlHelper url, RouteValueDictionary routeValues)
        {
            // RawUrl keeps the query string, including this page's own origin, so returning here
            // restores that origin too.
            routeValues[c_OriginKey] = url.RequestContext.HttpContext.Request.RawUrl;
        }
    }
}
