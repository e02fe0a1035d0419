/*
 * Holds the navigation bar as read by XmlSerializer and renders it as a nav holding a ul of
 * groups, each group a name span over a ul of links. Entries with a blank permission are shown to
 * everyone; the others need the user to satisfy the permission expression. Names are looked up in
 * the view's resources, and links are made by its Url helper or built from the application's root
 * path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Xml.Serialization;
using WFM.CommonHelper.Helperclasses;
using WFM.CommonHelper.Interface;

namespace WFM.WebControls
{
    /// <summary>The navigation bar (App_Data/NavBar.xml, root "WFM.Nav"): main entries with sub items.</summary>
    [XmlRoot("WFM.Nav")]
    public class WFMNav
    {
        /// <summary>
        /// XmlElement makes each &lt;Main&gt; a direct child of the root with no wrapping list
        /// element; SubItem works the same way.
        /// </summary>
        [XmlElement("Main")]
        public List<WFMNavMain> Main { get; set; } = new List<WFMNavMain>();

        /// <summary>Draws the entries the user may see: names localized by the view, links made by its Url helper.</summary>
        public IHtmlString GetNavBar(IWebView webView, UserAccessPermissions userRights)
        {
            var nav = new TagBuilder("ul").Classes("nav-main");
            foreach (var main in Main.Where(m => Allowed(m.Permission, userRights)))
            {
                var subs = main.SubItem.Where(s => Allowed(s.Permission, userRights)).ToList();
                // A group with no permitted sub items is left out, even when its main entry is
                // allowed.
                if (subs.Count == 0) continue;
                var list = new TagBuilder("ul").Classes("nav-sub")
                    .AppendElements(subs.Select(s => new TagBuilder("li").AppendElements(
                        new TagBuilder("a").AddAttribute("href", s.GetUrl(webView)).Content(Text(webView, s.Name)))));
                nav.AppendElements(new TagBuilder("li").Classes("nav-group").AppendElements(
                    new TagBuilder("span").Classes("nav-group-name").Content(Text(webView, main.Name)), list));
            }
            return new TagBuilder("nav").Classes("wfm-nav").AppendElements(nav).AsHtmlString();
        }

        private static bool Allowed(string permission, UserAccessPermissions rights)
        {
            // With no rights object, only entries with a blank permission pass.
            return string.IsNullOrWhiteSpace(permission) || (rights != null && rights.HasPermission(permission));
        }

        private static string Text(IWebView view, string name)
        {
            // The name doubles as the resource key; without a view or a matching resource the raw
            // name is shown.
            return view != null && view.HasResource(name) ? view.GetResourceString(name) : name;
        }
    }

    public class WFMNavMain
    {
        public string Name { get; set; }
        /// <summary>Permission expression the user must satisfy; empty for everyone.</summary>
        public string Permission { get; set; }
        [XmlElement("SubItem")]
        public List<WFMNavItem> SubItem { get; set; } = new List<WFMNavItem>();
    }

    public class WFMNavItem
    {
        public string Name { get; set; }
        public string Controller { get; set; }
        public string Action { get; set; }
        /// <summary>A plain address, used when no controller is given.</summary>
        public string Url { get; set; }
        public string Permission { get; set; }

        internal string GetUrl(IWebView view)
        {
            // The Url may be null, in which case AddAttribute leaves the link without an href.
            if (string.IsNullOrEmpty(Controller)) return Url;
            UrlHelper url = view != null && view.Ui != null ? view.Ui.Url : null;
            // Without a Url helper the path is built by hand: with an application at "/wfm",
            // Controller "Issues" and no Action, it gives "/wfm/Issues/Index"; at the site root,
            // "/" trims to "" and the result is "/Issues/Index".
            return url != null ? url.Action(Action ?? "Index", Controller) : (HttpRuntime.AppDomainAppVirtualPath ?? "").TrimEnd('/') + "/" + Controller + "/" + (Action ?? "Index");
        }
    }
}
