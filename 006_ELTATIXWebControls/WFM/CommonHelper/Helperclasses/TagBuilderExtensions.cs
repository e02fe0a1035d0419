/*
 * Extension methods on the MVC TagBuilder that return the same tag, so a caller can chain
 * attribute, class, id, content and child calls and finish with AsHtmlString. Attributes with a
 * null value are skipped. Content and HtmlContent replace the inner HTML, while AppendElements
 * adds rendered children after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>Chainable TagBuilder helpers.</summary>
    public static class TagBuilderExtensions
    {
        public static TagBuilder AddAttribute(this TagBuilder tag, string name, string value)
        {
            // A null value leaves any existing attribute as it is; a non-null value replaces it.
            if (value != null) tag.MergeAttribute(name, value, true);
            return tag;
        }

        /// <summary>Adds the name/value pairs of an attribute object ('_' in names becomes '-').</summary>
        public static TagBuilder AddAttributes(this TagBuilder tag, object htmlAttributes)
        {
            foreach (var pair in Conversion.GetObjectValues(htmlAttributes))
            {
                // "class" goes through AddCssClass so it adds to the existing classes; any other
                // name is filtered, so new { data_id = 5 } becomes data-id="5".
                if (pair.Key == "class") tag.AddCssClass(System.Convert.ToString(pair.Value));
                else tag.AddAttribute(tag.FilterAttributeName(pair.Key), pair.Value == null ? null : pair.Value.ToString());
            }
            return tag;
        }

        public static string FilterAttributeName(this TagBuilder tag, string name) { return name.Replace('_', '-'); }

        public static TagBuilder Classes(this TagBuilder tag, params string[] cssClasses)
        {
            // AddCssClass puts each class in front of the existing ones, so walking the list in
            // reverse keeps the given order: Classes("a", "b") gives class="a b".
            foreach (var css in cssClasses.Where(c => !string.IsNullOrWhiteSpace(c)).Reverse()) tag.AddCssClass(css.Trim());
            return tag;
        }

        public static TagBuilder Id(this TagBuilder tag, string id)
        {
            if (!string.IsNullOrEmpty(id)) tag.MergeAttribute("id", id, true);
            return tag;
        }

        /// <summary>Sets the (encoded) text content.</summary>
        public static TagBuilder Content(this TagBuilder tag, string text)
        {
            // SetInnerText HTML-encodes the text and replaces whatever inner HTML was there.
            tag.SetInnerText(text);
            return tag;
        }

        public static TagBuilder HtmlContent(this TagBuilder tag, IHtmlString html)
        {
            tag.InnerHtml = html == null ? string.Empty : html.ToHtmlString();
            return tag;
        }

        public static TagBuilder AppendElements(this TagBuilder tag, params TagBuilder[] children)
        {
            return tag.AppendElements((IEnumerable<TagBuilder>)children);
        }

        public static TagBuilder AppendElements(this TagBuilder tag, IEnumerable<TagBuilder> children)
        {
            // Each child is rendered to a string now, so later changes to a child do not show;
            // null children are skipped.
            tag.InnerHtml += string.Concat(children.Where(c => c != null).Select(c => c.ToString()));
            return tag;
        }

        public static IHtmlString AsHtmlString(this TagBuilder tag) { return new MvcHtmlString(tag.ToString()); }
    }
}
