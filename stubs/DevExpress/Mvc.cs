// Stand-in for DevExpress ASP.NET MVC extensions (DevExpress.Web.Mvc; commercial, not served): Html.DevExpress(),
// the settings base and the extension base. An extension writes plain HTML, built from its settings and bound data,
// to the view's writer (as the real extensions do), so that templates written by the callers land in place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.UI.WebControls;
using DevExpress.Web;

namespace DevExpress.Web.Mvc
{
    /// <summary>
    /// Html.DevExpress() gives a factory that turns a settings object or a configure action into an
    /// extension. Calling GetHtml on that extension runs its Render, which writes markup straight
    /// to the view's writer through the Open, Close, Write and Text helpers, and then returns an
    /// empty string. Root builds each control's outer element from the shared settings: the Name or
    /// a default id, the control style, the inline style pairs and width, and a URL made from the
    /// callback route values.
    /// </summary>
    public static class DevExpressHelper
    {
        /// <summary>True when the current request is a callback of a DevExpress control (it posts the control's name).</summary>
        public static bool IsCallback
        {
            get
            {
                HttpContext ctx = HttpContext.Current;
                return ctx != null && !string.IsNullOrEmpty(ctx.Request.Params["DXCallbackName"]);
            }
        }
    }

    public abstract class SettingsBase
    {
        private readonly AppearanceStyle m_ControlStyle = new AppearanceStyle();
        private readonly Dictionary<string, string> m_Style = new Dictionary<string, string>();
        public string Name { get; set; }
        public object CallbackRouteValues { get; set; }
        public Unit Width { get; set; }
        public AppearanceStyle ControlStyle { get { return m_ControlStyle; } }
        public Dictionary<string, string> Style { get { return m_Style; } }
        public EventHandler PreRender { get; set; }
    }

    public abstract class ExtensionBase
    {
        protected ExtensionBase(HtmlHelper html) { Html = html; }
        protected HtmlHelper Html { get; private set; }
        protected TextWriter Writer { get { return Html.ViewContext.Writer; } }

        /// <summary>Writes the control to the view's writer; returns nothing more to write.</summary>
        public MvcHtmlString GetHtml()
        {
            Render();
            return MvcHtmlString.Empty;
        }

        protected abstract void Render();

        /// <summary>The outer element of a control: id, css class, inline style, width, callback url.</summary>
        protected TagBuilder Root(string tagName, SettingsBase settings, string defaultName, string kindClass)
        {
            var tag = new TagBuilder(tagName);
            tag.MergeAttribute("id", string.IsNullOrEmpty(settings.Name) ? defaultName : settings.Name);
            tag.AddCssClass(kindClass);
            settings.ControlStyle.ApplyTo(tag);
            var style = new List<string>();
            foreach (var p in settings.Style) style.Add(p.Key + ":" + p.Value);
            if (!settings.Width.IsEmpty) style.Add("width:" + settings.Width);
            if (style.Count > 0) tag.MergeAttribute("style", string.Join(";", style), true);
            string url = CallbackUrl(settings.CallbackRouteValues);
            if (url != null) tag.MergeAttribute("data-callback-url", url);
            return tag;
        }

        protected string CallbackUrl(object routeValues)
        {
            if (routeValues == null) return null;
            var dict = routeValues as IDictionary<string, object>;
            var rvd = dict != null ? new RouteValueDictionary(dict) : new RouteValueDictionary(routeValues);
            return new UrlHelper(Html.ViewContext.RequestContext).RouteUrl(rvd);
        }

        protected static TagBuilder Styled(string tagName, AppearanceStyle style) { var t = new TagBuilder(tagName); style.ApplyTo(t); return t; }
        protected void Open(TagBuilder tag) { Writer.Write(tag.ToString(TagRenderMode.StartTag)); }
        protected void Close(TagBuilder tag) { Writer.Write(tag.ToString(TagRenderMode.EndTag)); }
        protected void Write(TagBuilder tag) { Writer.Write(tag.ToString()); }
        protected void Text(object value) { Writer.Write(HttpUtility.HtmlEncode(Convert.ToString(value))); }
    }
}

namespace DevExpress.Web.Mvc.UI
{
    public static class HtmlHelperExtension
    {
        public static ExtensionsFactory DevExpress(this HtmlHelper html) { return new ExtensionsFactory(html); }
    }

    public class ExtensionsFactory
    {
        private readonly HtmlHelper m_Html;
        public ExtensionsFactory(HtmlHelper html) { m_Html = html; }

        public GridViewExtension GridView(GridViewSettings settings) { return new GridViewExtension(settings, m_Html); }
        public GridViewExtension GridView(Action<GridViewSettings> method) { return GridView(Configure(new GridViewSettings(), method)); }
        public TreeListExtension TreeList(TreeListSettings settings) { return new TreeListExtension(settings, m_Html); }
        public PopupControlExtension PopupControl(Action<PopupControlSettings> method) { return new PopupControlExtension(Configure(new PopupControlSettings(), method), m_Html); }
        public FileManagerExtension FileManager(Action<FileManagerSettings> method) { return new FileManagerExtension(Configure(new FileManagerSettings(), method), m_Html); }
        public NavBarExtension NavBar(Action<NavBarSettings> method) { return new NavBarExtension(Configure(new NavBarSettings(), method), m_Html); }

        static T Configure<T>(T settings, Action<T> method) { if (method != null) method(settings); return settings; }
    }
}
