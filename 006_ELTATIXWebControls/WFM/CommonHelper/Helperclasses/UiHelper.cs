using System.Web.Mvc;
using System.Web.Routing;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>The context the WFM view helpers extend: the view's HtmlHelper and UrlHelper.</summary>
    public class UiHelper
    {
        public UiHelper(HtmlHelper html, UrlHelper url)
        {
            Html = html;
            Url = url;
        }

        public HtmlHelper Html { get; private set; }
        public UrlHelper Url { get; private set; }

        /// <summary>URL of a controller action, with the current page as origin when asked.</summary>
        public string GetHref(string action, string controller, object routeValues, bool includeOrigin)
        {
            // A RouteValueDictionary is used as given, so AddExplicitOrigin writes into the
            // caller's dictionary. Any other object has its properties copied into a new
            // dictionary.
            var values = routeValues as RouteValueDictionary ?? new RouteValueDictionary(routeValues);
            if (includeOrigin) Url.AddExplicitOrigin(values);
            return Url.Action(action, controller, values);
        }
    }

    /// <summary>The Ui helper of a strongly typed view.</summary>
    public class UiHelper<TModel> : UiHelper
    {
        public UiHelper(HtmlHelper<TModel> html, UrlHelper url) : base(html, url)
        {
            // The base constructor sets the untyped Html. This line sets the typed property that
            // hides it, and both hold the same helper.
            Html = html;
        }

        public new HtmlHelper<TModel> Html { get; private set; }
    }
}
