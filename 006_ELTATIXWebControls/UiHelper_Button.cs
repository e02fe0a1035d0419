namespace WFM.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Mvc.Html;
    using System.Web.Routing;
    using WFM.CommonHelper.Helperclasses;

    /// <summary>
    /// Extension methods on UiHelper that render buttons, links, icon buttons and toggle buttons.
    /// The Primary, Secondary and Tertiary variants differ only in the CSS class they pass to the
    /// shared private helpers. Action-based buttons render empty markup when the user has no access
    /// to the target action.
    /// </summary>
    public static class UiHelper_Button
    {
        /// <summary>
        /// TempData key used to store the name of a ToggleButton setting that should be loaded with the next page load.
        /// The value is the selected button ID.
        /// </summary>
        private const string c_SelectToggleButton = "SelectToggleButton_";

        internal const string c_PrimaryButtonCssClass = "default";
        internal const string c_SecondaryButtonCssClass = "btn md";
        internal const string c_TertiaryButtonCssClass = "button-tertiary";
        internal const string c_SaveButtonCssClass = "btn md";

        /// <summary>
        /// CSS class for open buttons in grids
        /// </summary>
        internal const string c_GridOpenButtonCssClass = "grid-open";

        /// <summary>
        /// CSS class for an <see cref="IconButton"/>.
        /// This is a button just containing an icon.
        /// </summary>
        internal const string c_IconButtonCssClass = "button-icon";

        /// <summary>
        /// CSS class for the text of an <see cref="IconActionButton"/>.
        /// This is a button containing an icon and some text.
        /// </summary>
        internal const string c_IconButtonTextCssClass = "button-icon-text";

        #region SubmitButton

        /// <summary>
        /// Renders a HTML submit button.
        /// </summary>
        /// <param name="name">Name and ID of the button</param>
        /// <param name="text">Display text of the button</param>
        /// <param name="htmlAttributes">Further HTML attributes for the button</param>
        /// <param name="forceRender">When set true, the button is rendered even without access rights for the current request</param>
        /// <returns>HTML markup for the button</returns>
        public static MvcHtmlString PrimarySubmitSaveButton(this UiHelper ui, string name, string text, object htmlAttributes = null, bool forceRender = false)
        {
            // Yields the class string "btn md default".
            return ui.SubmitButton(name, text, htmlAttributes, c_SaveButtonCssClass + " " + c_PrimaryButtonCssClass, forceRender);
        }

        public static MvcHtmlString SecondarySubmitSaveButton(this UiHelper ui, string name, string text, object htmlAttributes = null, bool forceRender = false)
        {
            return ui.SubmitButton(name, text, htmlAttributes, c_SaveButtonCssClass + " " + c_SecondaryButtonCssClass, forceRender);
        }

        public static MvcHtmlString PrimarySaveButton(this UiHelper ui, string name, string text, string onClick = null, object htmlAttributes = null)
        {
            return ui.Button(name, text, onClick, htmlAttributes, c_SaveButtonCssClass + " " + c_PrimaryButtonCssClass);
        }
        /// <summary>
        /// Renders a cancel button for nearby forms
        ///
        /// The button gets hidden if the user has no access to the current view
        /// </summary>
        public static MvcHtmlString CancelButton(this UiHelper ui, string name, string text, string action, string controller = null,
            object routeValues = null, object htmlAttributes = null)
        {
            string originUrl = ui.Url.GetCurrentOriginUrl();
            if (!String.IsNullOrEmpty(originUrl))
            {

                // Prefer a dedicated cancel action of the current action, if one exists.
                string cancelActionName = String.Format("{0}_Cancel", ui.Html.ViewContext.RouteData.GetActionName());
                // The cancel action name comes from the current action, so "Edit" gives
                // "Edit_Cancel". When that action exists, it is used on the current controller and
                // the action and controller arguments are ignored.
                if (AccessRightHelper.DoesActionExist(cancelActionName))
                {
                    return ui.ActionButton(name, text, cancelActionName, null, routeValues, htmlAttributes, c_SecondaryButtonCssClass, false);
                }
                else
                {
                    // The origin URL is placed inside a single-quoted JavaScript string. Encoding
                    // it keeps quotes and backslashes in the URL from ending the literal.
                    return ui.Button(name, text, String.Format("UtilCore.navigateTo('{0}')", HttpUtility.JavaScriptStringEncode(originUrl)),
                        htmlAttributes, c_SecondaryButtonCssClass);
                }
            }
            else
            {
                // Without an origin URL the given action and controller are used. No branch of
                // this method adds the origin to the target URL.
                return ui.ActionButton(name, text, action, controller, routeValues, htmlAttributes, c_SecondaryButtonCssClass, false);
            }
        }

        #endregion

        #region Button
        /// <summary>
        /// Renders a primary HTML submit button.
        /// </summary>
        /// <param name="name">Name and ID of the button</param>
        /// <param name="text">Display text of the button</param>
        /// <param name="htmlAttributes">Further HTML attributes for the button tag</param>
        /// <param name="forceRender">When set true, the button is rendered even without access rights for the current request</param>
        /// <returns>HTML markup for the button</returns>
        public static MvcHtmlString PrimarySubmitButton(this UiHelper ui, string name, string text, object htmlAttributes = null, bool forceRender = false)
        {
            return ui.SubmitButton(name, text, htmlAttributes, c_PrimaryButtonCssClass, forceRender);
        }

        public static MvcHtmlString SecondarySubmitButton(this UiHelper ui, string name, string text, object htmlAttributes = null)
        {
            return ui.SubmitButton(name, text, htmlAttributes, c_SecondaryButtonCssClass, false);
        }

        public static MvcHtmlString PrimaryActionButton(this UiHelper ui, string name, string text, string action,
            object routeValues = null, object htmlAttributes = null, bool includeOrigin = false)
        {
            // The named controller: null argument selects the overload that takes a controller.
            // That overload has no default for controller, so without it this call would bind back
            // to this same method and recurse. The two overloads below rely on the same rule.
            return PrimaryActionButton(ui, name, text, action, controller: null, routeValues: routeValues, htmlAttributes: htmlAttributes, includeOrigin: includeOrigin);
        }

        public static MvcHtmlString SecondaryActionButton(this UiHelper ui, string name, string text, string action,
            object routeValues = null, object htmlAttributes = null, bool includeOrigin = false)
        {
            return SecondaryActionButton(ui, name, text, action, controller: null, routeValues: routeValues, htmlAttributes: htmlAttributes, includeOrigin: includeOrigin);
        }

        public static MvcHtmlString TertiaryActionButton(this UiHelper ui, string name, string text, string action,
            object routeValues = null, object htmlAttributes = null, bool includeOrigin = false)
        {
            return TertiaryActionButton(ui, name, text, action, controller: null, routeValues: routeValues, htmlAttributes: htmlAttributes, includeOrigin: includeOrigin);
        }

        public static MvcHtmlString PrimaryActionButton(this UiHelper ui, string name, string text, string action, string controller,
              object routeValues = null, object htmlAttributes = null, bool includeOrigin = false)
        {

            return ui.ActionButton(name, text, action, controller, routeValues, htmlAttributes, c_PrimaryButtonCssClass, includeOrigin);
        }

        public static MvcHtmlString SecondaryActionButton(this UiHelper ui, string name, string text, string action, string controller,
            object routeValues = null, object htmlAttributes = null, bool includeOrigin = false)
        {

            return ui.ActionButton(name, text, action, controller, routeValues, htmlAttributes, c_SecondaryButtonCssClass, includeOrigin);
        }

        public static MvcHtmlString TertiaryActionButton(this UiHelper ui, string name, string text, string action, string controller,
            object routeValues = null, object htmlAttributes = null, bool includeOrigin = false)
        {

            return ui.ActionButton(name, text, action, controller, routeValues, htmlAttributes, c_TertiaryButtonCssClass, includeOrigin);
        }

        public static MvcHtmlString PrimaryButton(this UiHelper ui, string name, string text, string onClick = null, object htmlAttributes = null)
        {
            return ui.Button(name, text, onClick, htmlAttributes, c_PrimaryButtonCssClass);
        }

        public static MvcHtmlString SecondaryButton(this UiHelper ui, string name, string text, string onClick = null, object htmlAttributes = null)
        {
            return ui.Button(name, text, onClick, htmlAttributes, c_SecondaryButtonCssClass);
        }

        public static MvcHtmlString TertiaryButton(this UiHelper ui, string name, string text, string onClick = null, object htmlAttributes = null)
        {
            return ui.Button(name, text, onClick, htmlAttributes, c_TertiaryButtonCssClass);
        }

        /// <summary>
        /// Render a primary button with primary action
        /// </summary>
        /// <param name="ui">UiHelper</param>
        /// <param name="name">The name attribute to assign to the button</param>
        /// <param name="text">The button's text content</param>
        /// <param name="action">The action to link the button to</param>
        /// <param name="controller">The controller to link the button to</param>
        /// <param name="additionalCssClasses">Additional CSS classes</param>
        /// <param name="onClick">JavaScript code to execute on click.</param>
        /// <param name="multiEditCommonTypePropertyName">The name of the object property governing common type on multi-edit</param>
        public static MvcHtmlString PrimaryOpenButtonWithAction(this UiHelper ui, string name, string text,
            string action, string controller, string additionalCssClasses = null, string onClick = null, string multiEditCommonTypePropertyName = null)
        {
            object htmlAttributes = CalculateOpenButtonHtmlAttributes(ui, action, controller, additionalCssClasses, multiEditCommonTypePropertyName);

            // Without access to the target action the open button is left out entirely.
            return AccessRightHelper.HasAccessToAction(action, controller, true)
                ? ui.PrimaryButton(name, text, onClick, htmlAttributes)
                : new MvcHtmlString(String.Empty);
        }

        /// <summary>
        /// Render a secondary button with primary action
        /// </summary>
        /// <param name="ui">UiHelper</param>
        /// <param name="name">The name attribute to assign to the button</param>
        /// <param name="text">The button's text content</param>
        /// <param name="action">The action to link the button to</param>
        /// <param name="controller">The controller to link the button to</param>
        /// <param name="additionalCssClasses">Additional CSS classes</param>
        /// <param name="onClick">JavaScript code to execute on click.</param>
        /// <param name="multiEditCommonTypePropertyName">The name of the object property governing common type on multi-edit</param>
        public static MvcHtmlString SecondaryOpenButtonWithAction(this UiHelper ui, string name, string text,
            string action, string controller, string additionalCssClasses = null, string onClick = null, string multiEditCommonTypePropertyName = null)
        {
            object htmlAttributes = CalculateOpenButtonHtmlAttributes(ui, action, controller, additionalCssClasses, multiEditCommonTypePropertyName);

            return AccessRightHelper.HasAccessToAction(action, controller, true)
                ? ui.SecondaryButton(name, text, onClick, htmlAttributes)
                : new MvcHtmlString(String.Empty);
        }

        public static MvcHtmlString BasicButton(this UiHelper ui, string name, string text, string onClick = null, object htmlAttributes = null)
        {
            return ui.Button(name, text, onClick, htmlAttributes, null);
        }

        public static MvcHtmlString BasicButton(this UiHelper ui, string name, string text, bool selected, string onClick = null, object htmlAttributes = null)
        {
            return ui.SelectButton(name, text, selected, onClick, htmlAttributes, null);
        }

        /// <summary>
        /// Returns a link that leads back to the start of the page content.
        /// </summary>
        /// <param name="ui"></param>
        /// <returns>A link showing an upward arrow.</returns>
        public static IHtmlString ScrollTop(this UiHelper ui)
        {
            TagBuilder tag = new TagBuilder("a").Classes("scroll-top");
            // Jumps to the element with id page-content, without any script.
            tag.MergeAttribute("href", "#page-content");
            tag.Content("▲");
            return MvcHtmlString.Create(tag.ToString());
        }

        /// <summary>
        /// Renders a link button without the default primary button class
        /// </summary>
        public static MvcHtmlString BasicLinkButton(this UiHelper ui, string name, string text, string href, string onClick = null, object htmlAttributes = null)
        {
            return ui.Link(name, text, href, onClick, htmlAttributes, null);
        }

        public static MvcHtmlString PrimaryLinkButton(this UiHelper ui, string name, string text, string href, string onClick = null, object htmlAttributes = null)
        {
            return ui.Link(name, text, href, onClick, htmlAttributes, c_PrimaryButtonCssClass);
        }

        #endregion

        #region ToggleButton

        /// <summary>
        /// Renders two or more grouped buttons to form a ToggleButton.
        /// The ToggleButton acts as a combobox having one element selected.
        /// </summary>
        /// <param name="name">Name of the toggle button used to assignment to a field</param>
        /// <param name="defaultSelectedIndex">Default selected button (starting with 1)</param>
        /// <param name="buttonTexts">Display text of the buttons</param>
        /// <returns>Markup of the ToggleButton</returns>
        public static MvcHtmlString ToggleButton(this UiHelper ui, string name, int defaultSelectedIndex, params string[] buttonTexts)
        {
            Ensure.ArgumentNotNull("ui", ui);
            Ensure.ArgumentNotNull("buttonTexts", buttonTexts);

            // Get programmatic override, otherwise use default.
            int? toggleButtonSelectionOnNextLoad = GetToggleButtonSelectionOnNextLoad(ui, name);
            // The override beats defaultSelectedIndex only for the first render after
            // SetToggleButtonSelectionOnNextLoad, because reading it removes it from TempData.
            int selectedIndex = toggleButtonSelectionOnNextLoad.HasValue ? toggleButtonSelectionOnNextLoad.Value : defaultSelectedIndex;

            HtmlHelper html = ui.Html;
            string result = String.Empty;
            result += "<div class='button-toggle'>";
            // Buttons are numbered from 1, matching defaultSelectedIndex and the value posted
            // back. With no texts, only the wrapper div and the hidden field are rendered.
            for (int i = 1; i <= buttonTexts.Length; i++)
            {
                string additionalCssClasses = String.Empty;
                // The checks run in this order, so a single button is marked only as left and
                // never as right.
                if (i == 1)
                {
                    additionalCssClasses = "button-toggle-left";
                }
                else if (i == buttonTexts.Length)
                {
                    additionalCssClasses = "button-toggle-right";
                }
                else if (buttonTexts.Length > 1)
                {
                    additionalCssClasses = "button-toggle-middle";
                }

                // An index outside 1..Length selects no button, but the hidden field still carries
                // that index.
                if (i == selectedIndex)
                {
                    additionalCssClasses += " button-toggle-selected";
                }

                // For name "Mode" and i = 2 this gives "ToggleButton2.Mode.ToggleButton", which
                // then passes through the current name scope. The value attribute holds the
                // 1-based index.
                result += ui.TertiaryButton("ToggleButton" + i + "." + name + ".ToggleButton",
                    buttonTexts[i - 1], htmlAttributes: new { @class = additionalCssClasses, value = i.ToString() });
            }

            // This hidden field posts the selected index. SetToggleButtonSelectionOnNextLoad reads
            // it back from the request under the same name.
            result += html.Hidden(name, Conversion.ConvertTo<string>(selectedIndex), htmlAttributes: new { @class = "button-toggle-value" }).ToHtmlString();
            result += "</div>";
            return new MvcHtmlString(result);
        }

        public static void SetToggleButtonSelectionOnNextLoad(ControllerContext context, string toggleSetName)
        {
            int overrideIndex = 0;
            // Only a value that parses as an integer is stored. A missing or non-numeric request
            // value leaves any earlier override in TempData untouched. Rendering must use the same
            // name, because the TempData key is c_SelectToggleButton followed by it.
            if (Int32.TryParse(context.HttpContext.Request[toggleSetName], out overrideIndex))
            {
                context.Controller.TempData[c_SelectToggleButton + toggleSetName] = overrideIndex;
            }
        }

        private static int? GetToggleButtonSelectionOnNextLoad(UiHelper ui, string toggleSetName)
        {
            // A boxed int in TempData converts to int?. Any other type, or no entry at all, gives
            // null, and the default index is used.
            int? result = ui.Html.ViewContext.TempData[c_SelectToggleButton + toggleSetName] as int?;
            if (result != null)
            {
                // Removed once read so that the override applies to one render only.
                ui.Html.ViewContext.TempData.Remove(c_SelectToggleButton + toggleSetName);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Renders a <see cref="Button"/> containing the given icon and optional text.
        /// Text may be omitted for icon-only buttons.
        /// Button styling can be additionally changed using the <see cref="c_IconButtonCssClass"/> CSS class
        /// </summary>
        /// <param name="name">The button name</param>
        /// <param name="text">The text to display</param>
        /// <param name="icon">The icon to display</param>
        /// <param name="iconSize">Size of the rendered icon</param>
        /// <param name="title">Description of the button, shown as a tooltip</param>
        /// <param name="htmlAttributes">Additional HTML attributes</param>
        /// <returns></returns>
        public static MvcHtmlString IconButton(this UiHelper ui, string name, string text, Icons icon, IconSize iconSize, string title = null, object htmlAttributes = null)
        {
            // Text is required here. It goes into a hide-text span placed before the icon.
            Ensure.ArgumentNotEmpty("text", text);

            TagBuilder textElement = new TagBuilder("span").Content(text);
            textElement.AddCssClass("hide-text");

            string innerContent =
                new StringBuilder()
                    .Append(textElement)
                    .Append(ui.Icon(icon, iconSize))
                    .ToString();

            TagBuilder tag =
                ui.CreateInputElement("button", name, text: text, htmlAttributes: htmlAttributes, cssClass: c_IconButtonCssClass).
                    AddAttribute("title", title);

            // Replaces the text content that CreateInputElement set, so the button holds only the
            // hidden-text span and the icon.
            tag.InnerHtml = innerContent;
            // With no argument, OnClick supplies the default handler
            // FieldsCore.buttonOnClick(this).
            tag.MergeAttribute("onclick", ui.OnClick());
            return new MvcHtmlString(tag.ToString());
        }

        /// <summary>
        /// Renders a <see cref="Button"/> containing the given icon and optional text.
        /// Text may be omitted for icon-only buttons.
        /// Links to the given action.
        /// </summary>
        /// <param name="name">The button name</param>
        /// <param name="text">The text to display</param>
        /// <param name="icon">The icon to display</param>
        /// <param name="iconSize">Size of the rendered icon</param>
        /// <param name="cssClass">A CSS class for styling the button</param>
        /// <param name="title">Description of the button, shown as a tooltip</param>
        /// <param name="htmlAttributes">Additional HTML attributes</param>
        /// <returns></returns>
        public static MvcHtmlString IconActionButton(this UiHelper ui, string name, string text, Icons icon, IconSize iconSize, string cssClass, string action,
            string controller, object routeValues, bool includeOrigin, bool showText = false, string title = null, object htmlAttributes = null)
        {
            // The access check runs before the text is validated and the URL is built. A button
            // the user may not use therefore renders nothing, even when text is empty.
            if (!AccessRightHelper.HasAccessToAction(action, controller, true))
            {
                return new MvcHtmlString(String.Empty);
            }

            string href = ui.GetHref(action, controller, routeValues, includeOrigin);

            Ensure.ArgumentNotEmpty("text", text);

            TagBuilder textElement = new TagBuilder("span").Content(text);

            string buttonCssClass = "";

            // Make an Icon button or an icon button with text written beside it
            if (!showText)
            {
                // Icon-only mode hides the text and leaves the button without
                // c_IconButtonCssClass. In text mode, the span gets c_IconButtonTextCssClass and
                // the button gets c_IconButtonCssClass.
                textElement.AddCssClass("hide-text");
            }
            else
            {
                textElement.AddCssClass(c_IconButtonTextCssClass);
                buttonCssClass = c_IconButtonCssClass;
            }

            // Unlike IconButton, the icon comes before the text here.
            string innerContent =
                new StringBuilder()
                .Append(ui.Icon(icon, iconSize))
                .Append(textElement)
                .ToString();
            TagBuilder tag =
                ui.CreateInputElement("button", name, text: text, htmlAttributes: htmlAttributes, cssClass: buttonCssClass).
                    AddAttribute("title", title);

            tag.AddCssClass(cssClass);
            // Overwrites the text content that CreateInputElement set.
            tag.InnerHtml = innerContent;
            tag.MergeAttribute("onclick", ui.OnClick(String.Format("UtilCore.navigateTo('{0}')", HttpUtility.JavaScriptStringEncode(href))));
            return new MvcHtmlString(tag.ToString());
        }

        /// <summary>
        /// Method prepares an OnClick JavaScript string for buttons.
        /// JavaScript used is looked up based on the following rules:
        ///     1) If onClick passed use that as the string
        ///     2) If no onClick default to FieldsCore.buttonOnClick(this); as onClick string.
        /// </summary>
        /// <param name="onClick">String representing the onClick to return.</param>
        /// <returns>OnClick string prefixed with "javascript:".</returns>
        public static string OnClick(this UiHelper ui, string onClick = null)
        {
            // Null, empty and whitespace-only input all fall back to the default handler, so every
            // button built here gets an onclick.
            if (String.IsNullOrWhiteSpace(onClick))
            {
                onClick = "FieldsCore.buttonOnClick(this);";
            }

            // Surrounding whitespace and trailing semicolons are stripped before exactly one
            // semicolon is appended. For example, " save();; " becomes "javascript: save();". Trim
            // runs first so that a trailing space does not stop TrimEnd. Semicolons inside the
            // script are kept.
            return String.Format("javascript: {0};", onClick.Trim().TrimEnd(';'));
        }

        #region Helper methods

        /// <summary>
        /// Renders a button with submit behavior.
        /// </summary>
        /// <param name="name">Name and ID of the button</param>
        /// <param name="text">Display text of the button</param>
        /// <param name="htmlAttributes">Further HTML attributes for the button</param>
        /// <param name="cssClass">CSS class to use for differing button designs</param>
        /// <param name="forceRender">When set true, the button is rendered even without access rights for the current request</param>
        /// <returns>HTML markup for the button</returns>
        private static MvcHtmlString SubmitButton(this UiHelper ui, string name, string text, object htmlAttributes, string cssClass, bool forceRender = false)
        {
            // The button is left out when the current request is not permitted for the view model,
            // unless forceRender is set.
            if (!AccessRightHelper.HasAccessToCurrentRequest(ui.Html.ViewData.Model) && !forceRender)
            {
                return new MvcHtmlString(String.Empty);
            }

            // "submit" is not "button", so this renders a self-closing input with the text in its
            // value attribute.
            return new MvcHtmlString(ui.CreateInputElement("submit", name, text, htmlAttributes, cssClass).ToString());
        }

        /// <summary>
        /// Generates button which navigates to the specified Controller/Action. 
        /// </summary>
        /// <param name="name">Name of the button.</param>
        /// <param name="text">Text button's text content.</param>
        /// <param name="action">Action to link button to.</param>
        /// <param name="controller">Controller to link to, if none is specified it defaults to the current controller.</param>
        /// <param name="routeValues">Values used to build the URL such as object, keys e.g. new { Id = 12 }, new { Param1 = "asd", otherParam = "asd" }</param>
        /// <param name="htmlAttributes">HTML attributes for the button</param>
        /// <param name="cssClass">CSS class for submit button</param>
        /// <param name="includeOrigin">Add the current URL as a URL parameter.</param>
        private static MvcHtmlString ActionButton(this UiHelper ui, string name, string text, string action, string controller,
            object routeValues, object htmlAttributes, string cssClass, bool includeOrigin)
        {
            // No access to the target action gives empty markup, not a disabled button.
            if (!AccessRightHelper.HasAccessToAction(action, controller, true))
            {
                return new MvcHtmlString(String.Empty);
            }

            string href = ui.GetHref(action, controller, routeValues, includeOrigin);
            // The href ends up inside a single-quoted JavaScript string, so it is encoded for that
            // context.
            return ui.Button(name, text: text, onClick: String.Format("UtilCore.navigateTo('{0}')", HttpUtility.JavaScriptStringEncode(href)),
                htmlAttributes: htmlAttributes, cssClass: cssClass);
        }

        /// <summary>
        /// Renders a HTML Button tag with the given properties.
        /// </summary>
        /// <param name="name">Name of the button</param>
        /// <param name="text">Btext of the button</param>
        /// <param name="onClick">JavaScript code to execute on click</param>
        /// <param name="htmlAttributes">Further HTML attributes for the button</param>
        /// <param name="cssClass"></param>
        /// <returns>HTML markup for the button</returns>
        private static MvcHtmlString Button(this UiHelper ui, string name, string text, string onClick, object htmlAttributes, string cssClass)
        {
            TagBuilder tag = ui.CreateInputElement("button", name, text, htmlAttributes, cssClass);
            tag.MergeAttribute("onclick", ui.OnClick(onClick));

            return new MvcHtmlString(tag.ToString());
        }

        /// <summary>
        /// Renders a HTML Button tag serving as a form toggle with the given properties.
        /// </summary>
        /// <param name="name">Name of the button</param>
        /// <param name="text">Display text of the button</param>
        /// <param name="selected">Boolean flag indicating whether ui.button is selected or not</param>
        /// <param name="onClick">JavaScript code to execute on click</param>
        /// <param name="htmlAttributes">Further HTML attributes for the button</param>
        /// <param name="cssClass"></param>
        /// <returns>HTML markup for the button</returns>
        private static MvcHtmlString SelectButton(this UiHelper ui, string name, string text,
            bool selected, string onClick, object htmlAttributes, string cssClass)
        {
            string result = String.Empty;

            TagBuilder buttonTag = null;

            // Add a FormNameScope so that the button can configure its ID as "Button.{0}".
            using (ui.Html.BeginNameScope("Button", false, false))
            {
                // Created inside the "Button" scope so the button gets the scoped name. The hidden
                // field below is written after the scope ends, under the plain name.
                buttonTag = ui.CreateInputElement("button", name, text, htmlAttributes, cssClass);
            }

            // Selection shows both in the button-selected class and in the hidden field value that
            // posts with the form.
            if (selected)
            {
                buttonTag.AddCssClass("button-selected");
            }

            ui.AddAttributes(new { type = ui.Html.GetNameFromScope(name) }, buttonTag);
            buttonTag.MergeAttribute("onclick", ui.OnClick(onClick));

            result += buttonTag.ToString();

            // Add hidden field "selected" to post the button selection back to the server
            result += ui.Html.Hidden(name, Conversion.ConvertTo<string>(selected)).ToHtmlString();

            return new MvcHtmlString(result);
        }

        /// <summary>
        /// Renders an anchor tag styled as a button with the given properties.
        /// </summary>
        /// <param name="name">Name and ID of the button</param>
        /// <param name="text">Display text of the button</param>
        /// <param name="href">URL this link points to if clicked</param>
        /// <param name="onClick">JavaScript code to execute on click</param>
        /// <param name="htmlAttributes">Further HTML attributes for the button</param>
        /// <param name="cssClass">Base CSS class of the button</param>
        /// <returns>HTML markup for the button</returns>
        private static MvcHtmlString Link(this UiHelper ui, string name, string text, string href, string onClick, object htmlAttributes, string cssClass)
        {
            TagBuilder tag = ui.CreateLinkElement(name, text, href, htmlAttributes, cssClass);
            tag.MergeAttribute("onclick", ui.OnClick(onClick));

            return new MvcHtmlString(tag.ToString());
        }

        private static TagBuilder CreateInputElement(this UiHelper ui, string type, string name, string text,
            object htmlAttributes, string cssClass)
        {
            TagBuilder tag = null;
            // Only "button" produces a button element with text content. Any other type becomes a
            // self-closing input with the text as its value.
            if (type == "button")
            {
                tag = new TagBuilder("button").Content(text);
            }
            else
            {
                tag = new SelfClosingTagBuilder("input").AddAttribute("value", text);
            }

            string scopedName = ui.Html.GetNameFromScope(name);
            // id and name both come from the scoped name. htmlAttributes are applied after them.
            tag.Id(scopedName).AddAttribute("name", scopedName).AddAttribute("type", type);
            ui.AddAttributes(htmlAttributes, tag);

            // Added last so that AddCssClass merges with any class already set from htmlAttributes
            // instead of replacing it.
            tag.AddCssClass(cssClass);
            return tag;
        }

        private static TagBuilder CreateLinkElement(this UiHelper ui, string name, string text, string href,
            object htmlAttributes, string cssClass)
        {
            string scopedName = ui.Html.GetNameFromScope(name);
            TagBuilder linkTag = new TagBuilder("a");
            // GenerateId sanitizes the name, so characters not valid in an id, such as dots, are
            // replaced. Unlike input elements, the link gets no name attribute.
            linkTag.GenerateId(scopedName);
            // The text is HTML-encoded here because it is assigned as raw inner HTML.
            linkTag.InnerHtml = HttpUtility.HtmlEncode(text);
            // A null href leaves the attribute out, while an empty string still renders href="".
            if (href != null)
            {
                linkTag.MergeAttribute("href", href);
            }

            ui.AddAttributes(htmlAttributes, linkTag);

            linkTag.AddCssClass(cssClass);
            return linkTag;
        }

        /// <summary>
        /// Adds the given HTML attributes to the given tag.
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="htmlAttributes">The HTML attributes to set to the tag</param>
        /// <param name="tag">The HTML tag to set the attributes to</param>
        private static void AddAttributes(this UiHelper ui, object htmlAttributes, TagBuilder tag)
        {
            foreach (KeyValuePair<string, object> htmlAttribute in
                Conversion.GetObjectValues(htmlAttributes))
            {
                // HTML treats disabled as a boolean attribute, so its mere presence disables the
                // element whatever its value. A false value is therefore dropped rather than
                // rendered as disabled="False".
                if (htmlAttribute.Key == "disabled" && Object.Equals(htmlAttribute.Value, false))
                {
                    continue;
                }

                // A null value is written as an empty attribute value rather than being skipped.
                tag.AddAttribute(tag.FilterAttributeName(htmlAttribute.Key), (htmlAttribute.Value ?? String.Empty).ToString());
            }
        }

        private static object CalculateOpenButtonHtmlAttributes(this UiHelper ui, string action, string controller, string additionalCssClasses, string multiEditCommonTypePropertyName = null)
        {
            UrlHelper urlHelper = new UrlHelper(ui.Html.ViewContext.HttpContext.Request.RequestContext);
            // With additionalCssClasses null, String.Join still adds the separator, which gives
            // "grid-open ". The href holds the URL of action on controller as a plain attribute,
            // and onclick is set separately.
            return new
            {
                @class = String.Join(" ", c_GridOpenButtonCssClass, additionalCssClasses),
                IsOpenButton = "true",
                href = urlHelper.Action(action, controller),
                CommonTypePropertyName = multiEditCommonTypePropertyName
            };
        }

        #endregion

        /// <summary>
        /// Renders void elements such as input as "&lt;input ... /&gt;". The default
        /// TagBuilder.ToString would emit "&lt;input ...&gt;&lt;/input&gt;".
        /// </summary>
        private class SelfClosingTagBuilder : TagBuilder
        {
            public SelfClosingTagBuilder(string tagName)
                : base(tagName)
            {
            }

            public override string ToString()
            {
                return ToString(TagRenderMode.SelfClosing);
            }
        }
    }
}
