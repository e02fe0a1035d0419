/*
 * Builds a split button: a display button plus a ul of option links, wrapped in a div whose id
 * comes from the field name. Callers get an instance from the internal constructor, add items with
 * Options, optionally switch styling with AsGridOptionButton, and finish with Render. Each option
 * link carries its list position, key and optional URL as data attributes. The container carries a
 * target URL and parameter name only when an action was given. In icon mode the text goes into a
 * span marked hide-text next to the icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using WFM.CommonHelper.Helperclasses;

namespace WFM.WebControls
{
    public class SelectButtonBuilder
    {
        private const string c_PrimaryCssClass = "primary";
        private const string c_SecondaryCssClass = "secondary";
        private const string c_TertiaryCssClass = "tertiary";
        private const string c_IconButtonCssClass = "button-icon";
        private const string c_GridOptionButtonCssClass = "button-grid-option";
        private const string c_GridOptionCssClass = "grid-option";

        private UiHelper m_Ui;

        private string m_FieldName;
        private string m_DisplayText;
        /// <summary>
        /// Default classes, replaced together by AsGridOptionButton.
        /// </summary>
        private string m_ButtonClass = "btn md";
        private string m_OptionClass = "secondary";
        private string m_Action;
        private string m_Controller;
        private string m_ParameterName;
        private object m_RouteValues;
        private object m_HtmlAttributes;
        private bool m_IsIconButton;
        private Icons m_Icon;
        private IconSize m_IconSize;

        private List<ButtonOption> m_Options = new List<ButtonOption>();

        internal SelectButtonBuilder(UiHelper ui, string fieldName, string displayText, string action, string controller,
            object routeValues, string parameterName, object htmlAttributes, bool includeOrigin, bool isIconButton = false, 
            Icons icon = Icons.ArrowCurved, IconSize iconSize = IconSize.Small)
        {
            this.m_Ui = ui;

            this.m_FieldName = fieldName;
            this.m_DisplayText = displayText;
            this.m_Action = action;
            this.m_Controller = controller;
            this.m_ParameterName = parameterName;
            this.m_RouteValues = routeValues;
            this.m_HtmlAttributes = htmlAttributes;
            this.m_IsIconButton = isIconButton;
            this.m_Icon = icon;
            this.m_IconSize = iconSize;
        }

        public SelectButtonBuilder Options(IEnumerable<SelectListItem> options)
        {
            if (options != null)
            {
                // A null argument is ignored, and duplicates are kept. Items are appended in
                // order, so repeated calls accumulate: two items and then three give data-index 0
                // to 4. Only key and text are set, so action stays null.
                this.m_Options.AddRange(options.Select(o => new ButtonOption(o)));
            }

            return this;
        }
        
        public SelectButtonBuilder AsGridOptionButton()
        {
            // Replaces rather than adds, so "btn md" and "secondary" no longer appear.
            m_ButtonClass = c_GridOptionButtonCssClass;
            m_OptionClass = c_GridOptionCssClass;
            return this;
        }
        
        public IHtmlString Render()
        {
            // Rendering with an empty option list is an error, not an empty menu.
            if (this.m_Options.Count == 0)
            {
                throw new InvalidOperationException("The select button has no options configured: use the 'Option(s)' methods to add some");
            }

            string outid = m_Ui.Html.GetNameFromScope(this.m_FieldName);

            var displayButton = new TagBuilder("button")
                .AddAttributes(this.m_HtmlAttributes)
                .Classes(m_ButtonClass, "select-button-act");

            // The text stays in the markup inside a span with hide-text, while the icon is the
            // visible content; InnerHtml is used because both parts are already HTML.
            if (m_IsIconButton)
            {
                var displayText = new TagBuilder("span").Content(this.m_DisplayText);
                displayText.AddCssClass("hide-text");

                var content = new StringBuilder()
                    .Append(displayText)
                    .Append(UiHelper_Icon.Icon(m_Ui, this.m_Icon, this.m_IconSize, null));

                displayButton.AddCssClass(SelectButtonBuilder.c_IconButtonCssClass);
                displayButton.InnerHtml = content.ToString();
            }
            else
            {
                displayButton.Content(this.m_DisplayText);
            }

            var options = new TagBuilder("ul")
                .Classes("select-button-options", m_OptionClass)
                .AppendElements(RenderListOptions());

            TagBuilder container = new TagBuilder("div")
                .Id(outid)
                .Classes("select-button select-button-download")
                .AppendElements(displayButton, options);

            // data-target-url and data-parameter-name are added together and only for a non-empty
            // action; otherwise the container carries neither.
            if (!string.IsNullOrEmpty(this.m_Action))
            {
                container
                    .AddAttribute("data-target-url", this.CreateUrl(this.m_Action, this.m_Controller, this.m_RouteValues))
                    .AddAttribute("data-parameter-name", this.m_ParameterName);
            }

            return container
                .AsHtmlString();
        }

        private IEnumerable<TagBuilder> RenderListOptions()
        {
            // The Select is deferred, so it runs when AppendElements enumerates it. The index is
            // the option's position in m_Options.
            return this.m_Options.Select((o, index) =>
                new TagBuilder("li").AppendElements(
                    new TagBuilder("a")
                        .Content(o.displayText)
                        .AddAttributes(o.htmlAttributes)
                        .AddAttribute("data-index", index.ToString())
                        .AddAttribute("data-key", o.key.ConvertTo<string>())
                        .AddAttribute("data-url", CreateUrl(o.action, o.controller, o.routeValues))
                        .AddAttribute("href", "#")));
        }

        private string CreateUrl(string action, string controller, object routeValues)
        {
            // Options built from SelectListItem have no action, so their data-url comes from this
            // null return.
            if (string.IsNullOrEmpty(action))
            {
                return null;
            }

            RouteValueDictionary routeValuesDictionary = new RouteValueDictionary(routeValues);

            return this.m_Ui.Url.Action(action, controller, routeValues);
        }

        /// <summary>
        /// Holds one menu entry. The parameterless constructor leaves every property null.
        /// </summary>
        private class ButtonOption
        {
            public ButtonOption()
            {
            }

            public ButtonOption(SelectListItem pair)
            {
                this.key = pair.Value;
                this.displayText = pair.Text;
            }

            public object key { get; set; }
            public string displayText { get; set; }
            public string action { get; set; }
            public string controller { get; set; }
            public object htmlAttributes { get; set; }
            public object routeValues { get; set; }
        }
    }
}
