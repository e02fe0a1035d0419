using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using WFM.CommonHelper.Helperclasses;
using ELTATIX.WebControls.Properties;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;

namespace WFM.WebControls
{
    /// <summary>
    /// Razor helpers that render a model field as label, editor, read-only text, original value or
    /// hidden input, driven by ModelMetadata.
    /// </summary>
    public static class UiHelper_Field
    {
        #region Field
        /// <summary>
        ///     HTML ViewData key to keep track of current field binding.
        /// </summary>
        private const string viewDataPrefix = "FieldTemplate_";

        /// <summary>
        ///     Renders the label and editor of the specified field.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">The field expression.</param>
        /// <returns>The HTML render of the label and editor of the field </returns>
        public static IHtmlString Field(this UiHelper ui, string expression)
        {
            // The key marks that the field template for this expression is being rendered. A
            // template that calls Field again for the same expression finds the key, skips the
            // template and gets the plain label and editor instead of recursing into itself.
            var dictionaryKey = viewDataPrefix + expression;

            var existingFieldTemplate = ui.Html.ViewData.ContainsKey(dictionaryKey);
            if (!existingFieldTemplate)
            {
                // Just put anything as value, we are only interested in the key.
                ui.Html.ViewData[dictionaryKey] = true;
            }

            var modelData = ModelMetadata.FromStringExpression(expression, ui.Html.ViewData);
            MvcHtmlString result;
            // The template is used only on the outermost call for this expression.
            if (!string.IsNullOrEmpty(modelData.GetFieldTemplate()) && !existingFieldTemplate)
            {
                // When promoted, the template gets the property's value as its own model in a
                // nested context, with the outer model passed as parentModel; otherwise it sees
                // the outer view model.
                if (modelData.ShouldPromoteFieldTemplateModel())
                {
                    result = ui.Html.CreateTemplateContext(modelData, modelData.PropertyName).Ui
                               .PartialWithParams(modelData.GetFieldTemplate(),
                                                  modelData.Model,
                                                  new { modelMetadata = modelData, model = modelData.Model, parentModel = ui.Html.ViewData.Model });
                }
                else
                {
                    result = ui.PartialWithParams(modelData.GetFieldTemplate(), ui.Html.ViewData.Model, new { modelMetadata = modelData, model = modelData.Model });
                }
            }
            else if (modelData.HasCustomEditorLayout())
            {
                // customEditor = false is passed to the editor as additional view data.
                result = ui.Html.Editor(expression, new { customEditor = false });
            }
            else
            {
                // Fallback: label, then editor and validation message.
                result = new MvcHtmlString(FieldLabel(ui, expression).ToHtmlString() + FieldEditor(ui, expression));
            }

            // Only the call that added the key removes it, so nested calls leave the outer guard
            // in place.
            if (!existingFieldTemplate)
            {
                ui.Html.ViewData.Remove(dictionaryKey);
            }
            return result;
        }

        /// <summary>
        /// Determines whether determines whether a field template is being displayed.
        /// </summary>
        /// <param name="ui">The ui.</param>
        /// <param name="expression">The expression.</param>
        /// <returns>
        ///   <c>true</c> if field template is present; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFieldTemplateInUse(this UiHelper ui, string expression)
        {
            // True while Field is rendering the field template for this expression.
            string dictionaryKey = viewDataPrefix + expression;
            return ui.Html.ViewData.ContainsKey(dictionaryKey);
        }


        /// <summary>
        /// The field.
        /// </summary>
        /// <param name="ui">
        /// The ui.
        /// </param>
        /// <param name="expression">
        /// The expression.
        /// </param>
        /// <param name="editorRazor">
        /// The editor razor.
        /// </param>
        /// <returns>
        /// The result is a combination of the rendering of the label and the specified editor template.
        /// </returns>
        public static IHtmlString Field<TModel>(this UiHelper ui, string expression, Func<TModel, IHtmlString> editorRazor)
        {
            // Without a razor delegate this is exactly Field, including the template lookup.
            if (editorRazor == null)
            {
                return ui.Field(expression);
            }

            // A supplied razor editor bypasses field templates entirely.
            return new MvcHtmlString(ui.FieldLabel(expression).ToHtmlString() + ui.FieldEditor(expression, editorRazor));

        }

        /// <summary>
        /// This will create a a strongly typed html version of the specified expression.
        /// It will work like the Field method.
        /// </summary>
        public static IHtmlString FieldFor<TModel, TValue>(this UiHelper<TModel> ui, Expression<Func<TModel, TValue>> expression)
        {
            // Turns the lambda into its dotted path, e.g. m => m.Address.City gives
            // "Address.City".
            var expressionText = ExpressionHelper.GetExpressionText(expression);
            return ui.Field(expressionText);
        }

        /// <summary>
        /// This will create a strongly typed html version of the specified expression.
        /// </summary>
        public static IHtmlString FieldFor<TModel, TValue>(this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression, Func<TModel, IHtmlString> editorRazor)
        {
            var expressionText = ExpressionHelper.GetExpressionText(expression);
            return ui.Field(expressionText, editorRazor);
        }
        #endregion


        #region FieldLabel

        /// <summary>
        /// Render a label for the specified expression
        /// </summary>
        /// <param name="ui">The Ui helper.</param>
        /// <param name="expression">The expression to make a label from.</param>
        /// <returns>A Html render of a label.</returns>
        /// <remarks>
        /// <para>The label is extracted from the ModelMetaData contained in the expression passed in. The
        /// ModelMetaData is normally supplied using the DisplayName attribute.</para>
        /// </remarks>
        public static MvcHtmlString FieldLabel(this UiHelper ui, string expression)
        {
            // Metadata must be read before the dots are removed, because the stripped name, e.g.
            // "AddressCity" from "Address.City", no longer names the nested path.
            ModelMetadata metadata = ModelMetadata.FromStringExpression(expression, ui.Html.ViewData);

            expression = expression.Replace(".", "");
            MvcHtmlString lableHtml = MvcHtmlString.Empty;
            // Booleans without a value range get the label and colon but never the mandatory
            // marker.
            if (metadata.ModelType == typeof(bool) && !metadata.HasValueRange())
            {
                return lableHtml = MvcHtmlString.Create(ui.Html.Label(expression) + ":");
            }

            if (metadata.IsRequired == true)
            {
                // Required fields render as marker span, then label, then colon.
                lableHtml = MvcHtmlString.Create(ui.Html.Label(expression) + ":");
                lableHtml = MvcHtmlString.Create(GetMandatoryFieldSymbol() + lableHtml);
            }
            else
            {
                lableHtml = MvcHtmlString.Create((ui.Html.Label(expression) + ":"));
            }


            return lableHtml;
        }

        private static string GetMandatoryFieldSymbol()
        {
            return "<span class='wfmmanditoryfield-symbol'>*</span>";
        }

        /// <summary>
        /// This will create a strongly typed html label of the specified expression.
        /// </summary>
        public static IHtmlString FieldLabelFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression)
        {
            var expressionText = ExpressionHelper.GetExpressionText(expression);
            return ui.FieldLabel(expressionText);
        }

        /// <summary>
        /// This will create a strongly typed html label of the specified expression.
        /// </summary>
        public static IHtmlString FieldLabelFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression, string label)
        {
            // Metadata comes from the lambda, so stripping dots from the label text below cannot
            // affect it.
            var metaData = ModelMetadata.FromLambdaExpression(expression, ui.Html.ViewData);

            var expressionText = ExpressionHelper.GetExpressionText(expression);
            // An empty label falls back to the expression path; a null label throws
            // NullReferenceException.
            label = label.Length > 0 ? label : expressionText;
            label = label.Replace(".", "");
            // Here a boolean without a value range gets no label at all, whereas FieldLabel still
            // renders one.
            if (metaData.ModelType == typeof(bool) && !metaData.HasValueRange())
            {
                return new MvcHtmlString(string.Empty);
            }

            MvcHtmlString lableHtml = MvcHtmlString.Empty;
            if (metaData.IsRequired == true)
            {
                lableHtml = MvcHtmlString.Create(ui.Html.Label(label) + ":");
                lableHtml = MvcHtmlString.Create(GetMandatoryFieldSymbol() + lableHtml);
            }
            else
            {
                lableHtml = MvcHtmlString.Create(ui.Html.Label(label) + ":");
            }
            return lableHtml;
        }

        #endregion


        #region FieldEditor

        /// <summary>
        /// Renders an editor - <c>&lt;input name="{expression}" type="text" value="{Model.{expression}}" /&gt;</c> - for a given expression.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">An expression to find the editor template for.</param>
        /// <param name="alwaysAllowEdit">alwaysAllowEdit determines if edit is always allowed</param>
        /// <returns>The HTML markup for a field editor.</returns>
        public static IHtmlString FieldEditor( this UiHelper ui, string expression, bool alwaysAllowEdit = false )
        {
            // The flag pushed into the request items is scoped to this using block; the editor is
            // rendered to a string inside it, so the editor templates see the value.
            using ( ui.Html.ViewContext.HttpContext.BeginPushRequestItem(items => items.AlwaysAllowEditOnControls, alwaysAllowEdit) )
            {
                // The validation message follows the editor directly.
                return new MvcHtmlString( ui.Html.Editor( expression ).ToHtmlString() + ui.Html.ValidationMessage( expression ) );
            }
        }

        /// <summary>
        /// Renders an editor - <c>&lt;input name="{expression}" type="text" value="{Model.{expression}}" /&gt;</c> - for a given expression.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">An expression to find the editor template for.</param>
        /// <param name="editorRazor">The function to invoke to render the editor razor part</param>
        /// <param name="alwaysAllowEdit">alwaysAllowEdit determines if edit is always allowed</param>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <returns>The HTML markup for a field editor.</returns>
        public static IHtmlString FieldEditor<TModel>(this UiHelper ui, string expression, Func<TModel, IHtmlString> editorRazor, bool alwaysAllowEdit = false)
        {
            // The alwaysAllowEdit is ignored in no editor razor case as this request will only be sent to controls that don't support the readonly switch.
            if (editorRazor == null)
            {
                return ui.FieldEditor(expression, alwaysAllowEdit);
            }
            // The view model is cast to TModel; a model of another type throws
            // InvalidCastException.
            return new MvcHtmlString(editorRazor((TModel)ui.Html.ViewData.Model).ToHtmlString());
        }

        /// <summary>
        /// This will create a strongly typed version of the specified model expression.
        /// </summary>
        /// <param name="alwaysAllowEdit">alwaysAllowEdit determines if edit is always allowed</param>
        public static IHtmlString FieldEditorFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression, bool alwaysAllowEdit = false)
        {
            // Same scoping as FieldEditor, but no validation message is appended here.
            using (ui.Html.ViewContext.HttpContext.BeginPushRequestItem(items => items.AlwaysAllowEditOnControls, alwaysAllowEdit))
            {
                return new MvcHtmlString(ui.Html.EditorFor(expression).ToHtmlString());
            }
        }

        /// <summary>
        /// This will create a strongly typed version of the html version of a specified expression.
        /// </summary>
        public static IHtmlString FieldEditorFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression, Func<TValue, IHtmlString> editorRazor)
        {
            if (editorRazor == null)
            {
                // Falls back with alwaysAllowEdit false.
                return FieldEditorFor(ui, expression, false);
            }
            var metadata = ModelMetadata.FromLambdaExpression<TModel, TValue>(expression, ui.Html.ViewData);
            // Unboxing a null Model into a value-type TValue throws NullReferenceException.
            return new MvcHtmlString(editorRazor((TValue)metadata.Model).ToHtmlString());
        }
        #endregion

        #region Readonly
        /// <summary>
        /// Renders an empty field.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="emptyText">The text to display in the empty field.</param>
        /// <returns>The element for the empty field.</returns>
        public static IHtmlString EmptyField(this UiHelper ui, string emptyText = null)
        {
            var field = ui.Div();
            // SetInnerText encodes the text; a null emptyText leaves the div empty.
            field.Classes("emptyfield").SetInnerText(emptyText);
            return MvcHtmlString.Create(field.ToString());
        }

        /// <summary>
        /// Renders the read-only text for a given expression.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">The expression to find a value in.</param>
        /// <param name="emptyText">If string.Empty it will display an empty field. Otherwise it will display the text provided</param>
        /// <param name="renderBindingField">Whether or not to render a hidden field with the value. This is mostly for internal purposes and should be set to false when rendering the value of the field.</param>
        /// <returns>The element for the read-only field.</returns>
        public static IHtmlString ReadOnly(this UiHelper ui, string expression, string emptyText = null, bool renderBindingField = true)
        {
            ModelMetadata metadata = ModelMetadata.FromStringExpression(expression, ui.Html.ViewData);
            string fieldName = UiHelper_Utility.GetExpressionText(ui, expression);

            return ui.ReadOnly(metadata, fieldName, emptyText, renderBindingField);
        }

        /// <summary>
        /// Builds a div with id "{name}_Display" holding encoded text, optionally followed by a
        /// hidden input carrying the raw value so the field still posts back.
        /// </summary>
        private static IHtmlString ReadOnly(this UiHelper ui, ModelMetadata metadata, string fieldName, string emptyText, bool renderBindingField = true)
        {
            var html = ui.Html;
            object model = metadata.Model;

            string text = metadata.GetFriendlyString();
            string bindingField = null;

            fieldName = html.GetNameSuffix(fieldName);
            var htmlFieldName = html.GetNameFromScope(fieldName);

            if (metadata.HasValueRange())
            {
                // Range display text replaces the friendly string unless the caller gave emptyText
                // and the model is null or an empty string; then the friendly string stays so the
                // empty branch below can show emptyText.
                if (emptyText == null || (metadata.Model != null && !Equals(metadata.Model, string.Empty))) // isn't set to empty
                {
                    text = metadata.GetDisplayValueForRange();
                }
            }
            // The hidden binding input is skipped when the scoped name is empty.
            if (renderBindingField && !string.IsNullOrEmpty(htmlFieldName))
            {
                bindingField = html.Hidden(fieldName, model.ConvertTo<string>()).ToHtmlString();
            }

            TagBuilder fieldDisplay = ui.Div().Id(html.MakeId(string.Format("{0}_Display", htmlFieldName)));

            // Multi-valued fields show the resource text instead of any value, which also keeps
            // them out of the empty branch.
            if (metadata.IsMultiValued())
            {
                text = ELTATIX.WebControls.Properties.Resources.Model_MultipleValuesText;
                fieldDisplay.Classes("multi-valued");
            }

            IHtmlString textHtml;
            // Empty text gives the emptyfield class and shows emptyText encoded, or a non-breaking
            // space when none is given, so the div is never without content.
            if (string.IsNullOrEmpty(text))
            {
                fieldDisplay.Classes("emptyfield");
                textHtml = new HtmlString(string.IsNullOrEmpty(emptyText) ? "&nbsp;"
                                : html.Encode(emptyText));
            }
            else
            {
                fieldDisplay.Classes("readonlyfield");
                textHtml = new HtmlString(html.Encode(text));
            }

            // The link wraps text that is already encoded, so the anchor content stays encoded.
            if (metadata.IsLink())
            {
                textHtml = CreateLink(ui, metadata, textHtml);
            }

            fieldDisplay.HtmlContent(textHtml);

            // The hidden binding input follows the display div; a null bindingField adds nothing.
            return MvcHtmlString.Create(fieldDisplay.ToString() + bindingField);
        }

        /// <summary>
        /// Wraps the content in a link to the configured action, carrying the parent model's key as
        /// "id". Without access to that action the content is returned unlinked.
        /// </summary>
        private static IHtmlString CreateLink(UiHelper ui, ModelMetadata metadata, IHtmlString displayContent)
        {
            var action = metadata.GetLinkAction();
            var controller = metadata.GetLinkController();
            if (!AccessRightHelper.HasAccessToAction(action, controller))
                return displayContent;

            var parentModel = metadata.GetParentModel();
            Ensure.NotNull("parentModel", parentModel);

            var properties = metadata.ContainerType.GetTypeDescriptor().GetProperties().Cast<PropertyDescriptor>();
            var linkFieldName = metadata.GetLinkIDField();
            PropertyDescriptor keyProp;
            // Without a named id field, the property marked with KeyAttribute is used; First
            // throws InvalidOperationException if no property matches.
            if (string.IsNullOrEmpty(linkFieldName))
                keyProp = properties.First(p => p.HasAttribute<System.ComponentModel.DataAnnotations.KeyAttribute>());
            else
                keyProp = properties.First(p => p.Name == linkFieldName);
            
            var id = keyProp.GetValue(parentModel);
            var counts = new RouteValueDictionary();
            counts["id"] = id;
            // The link flag chooses whether an explicit origin or the current one is added to the
            // route values.
            if (metadata.GetLinkIndicateOrigin())
                ui.Url.AddExplicitOrigin(counts);
            else
                ui.Url.AddCurrentOrigin(counts);

            return new TagBuilder("a")
                .Classes("readonly-link")
                .AddAttribute("href", ui.Url.Action(action, controller, counts))
                .HtmlContent(displayContent)
                .AsHtmlString();
        }

        /// <summary>
        /// This will create a strongly typed version of the read-only text for a specified expression.
        /// </summary>
        public static IHtmlString ReadOnlyFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression, string emptyText = null, bool renderBindingField = true)
        {
            ModelMetadata metadata = ModelMetadata.FromLambdaExpression(expression, ui.Html.ViewData);
            string fieldName = ui.GetExpressionText(expression);

            return ui.ReadOnly(metadata, fieldName, emptyText, renderBindingField);
        }
        #endregion

        #region Display

        /// <summary>
        /// This method is internal, do not use.
        /// </summary>
        internal static IHtmlString Display(this UiHelper ui, ModelMetadata metadata, string emptyText)
        {
            // Plain encoded text with no wrapping element, unlike ReadOnly which renders a div.
            HtmlHelper html = ui.Html;
            string fieldValue = null;

            if (metadata.HasValueRange())
            {
                fieldValue = metadata.GetDisplayValueForRange();
            }
            else
            {
                fieldValue = metadata.GetFriendlyString();
            }

            // Whitespace-only values also count as empty here, while ReadOnly checks only null or
            // empty.
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                fieldValue = emptyText;
            }

            return MvcHtmlString.Create(html.Encode(fieldValue));
        }

        /// <summary>
        /// Renders the display text for a given expression.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">The expression to find a value in.</param>
        /// <param name="emptyText">The text to display if the value is empty.</param>
        /// <returns>The element for the read-only field.</returns>
        public static IHtmlString Display(this UiHelper ui, string expression, string emptyText = null)
        {
            return ui.Display(ModelMetadata.FromStringExpression(expression, ui.Html.ViewData), emptyText);
        }

        /// <summary>
        /// This will create a strongly typed version of the read-only text for a specified expression.
        /// </summary>
        public static IHtmlString DisplayFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression, string emptyText = null)
        {
            return ui.Display(ModelMetadata.FromLambdaExpression(expression, ui.Html.ViewData), emptyText);
        }
        #endregion

        #region Original
        /// <summary>
        /// Renders the original value for a given field.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">The expression to find the value in.</param>
        /// <returns>The element for the read-only display of the original field.</returns>
        /// <remarks>
        /// <para>For this to work properly, The containing form should be keeping track of original values for the field.
        /// </para>
        /// <para>This is normally done by setting the attribute <paramref name="trackWithOriginalValues"/> to true.</para>
        /// <para>If you need to set this on the main Form, you need to use the BeginFormInternal method instead of what ASP.Net MVC
        /// provides which is BeginForm since it has all the parameters.</para>
        /// <para>Notice that most editors will already support non tracked fields because they don't edit the actual value until
        /// they are submitted.</para>
        /// </remarks>
        public static IHtmlString Original(this UiHelper ui, string expression)
        {
            var metadata = ModelMetadata.FromStringExpression(expression, ui.Html.ViewData);
            string fieldName = UiHelper_Utility.GetExpressionText(ui, expression);

            return ui.Original(metadata, fieldName);
        }

        /// <summary>
        /// Renders the original value for a given metadata.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="metadata">The metadata to find the value in. This is normally determined by the c lambda expression.</param>
        /// <param name="htmlFieldName">Name of the HTML field.</param>
        /// <returns>The element for the read-only display of the original field.</returns>
        public static IHtmlString Original(this UiHelper ui, ModelMetadata metadata, string htmlFieldName)
        {
            var html = ui.Html;
            // A multi-valued field has no single original value, so null is serialized.
            object model = metadata.IsMultiValued() ? null : metadata.Model;

            // The "Original." prefix keeps this input apart from the editable input for the same
            // field.
            string fieldName = "Original." + html.GetNameFromScope(htmlFieldName);
            string text = UiHelper_Utility.GetFormValue(ui, fieldName, model.ConvertTo<string>());

            // Render the original value as a serialized hidden field that the client side can consume.
            return new HtmlString(
                new TagBuilder("input")
                    .Id(html.MakeId(fieldName))
                    .AddAttribute("name", fieldName)
                    .AddAttribute("type", "hidden")
                    .AddAttribute("value", text)
                    .ToString(TagRenderMode.SelfClosing) + MultiValuedField(ui, htmlFieldName, metadata.IsMultiValued())
                );
        }

        /// <summary>
        /// Specifies if a value is MultiValued.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="htmlFieldName">The expression name of the variable.</param>
        /// <param name="isMultiValued">string.Empty if false else will add the hidden field.</param>
        public static IHtmlString MultiValuedField(this UiHelper ui, string htmlFieldName, bool isMultiValued)
        {
            // Stays empty when not multi-valued, so callers can always append the result.
            string fieldName = "";
            if (isMultiValued)
            {
                // A hidden "MultiValued."-prefixed input with value "true" marks the field as
                // multi-valued in the posted form.
                fieldName = "MultiValued." + ui.Html.GetNameFromScope(htmlFieldName);
                fieldName = new TagBuilder("input")
                    .Id(ui.Html.MakeId(fieldName))
                    .AddAttribute("name", fieldName)
                    .AddAttribute("type", "hidden")
                    .AddAttribute("value", "true")
                    .ToString(TagRenderMode.SelfClosing);
            }
            return new HtmlString(fieldName);
        }

        /// <summary>
        /// This will create a strongly typed version of the original value for a specified expression.
        /// </summary>
        public static IHtmlString OriginalFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, ui.Html.ViewData);
            var fieldName = ExpressionHelper.GetExpressionText(expression);
            return ui.Original(metadata, fieldName);
        }

        /// <summary>
        /// Renders the original value for the model being rendered by the current context.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <typeparam name="TModel">The type of the model being rendered</typeparam>
        /// <returns>The element for the read-only display of the original field.</returns>
        public static IHtmlString OriginalForModel<TModel>(this UiHelper<TModel> ui)
        {
            // With an empty name, the field name is formed from the current scope alone.
            return ui.Original(ui.Html.ViewData.ModelMetadata, "");
        }
        #endregion

        #region Hidden Field
        /// <summary>
        /// Outputs a hidden field to allow moving data back to editor.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="name">name of the html field to generate</param>
        /// <param name="model">the value to place in the hidden field. If metadata is null all the properties for this model is taken into account.</param>
        /// <param name="metadata">the metadata information to understand more about the model object. This value can be null.</param>
        /// <param name="htmlAttributes">Any additional attributes to set on the element. Object is transformed into a RouteValueDictionary.</param>
        /// <returns>MvcHtmlString for a hidden element or elements.</returns>
        /// <remarks>
        /// <para>This method needs a hidden field factory that allows you to set it up with a dedicated view or simpler template
        /// so it doesn't just output a simple hidden field.</para>
        /// </remarks>
        public static IHtmlString HiddenField(this UiHelper ui, string name, object model, ModelMetadata metadata = null, object htmlAttributes = null)
        {
            Ensure.ArgumentNotNull("ui", ui);
            Ensure.ArgumentNotNull("name", name);

            string result = string.Empty;

            // The attribute object is flattened once and shared by every generated field.
            var htmlAttributeDict = htmlAttributes == null ? null : htmlAttributes.GetObjectValues().ToDictionary(p => p.Key, p => p.Value);
            // Without metadata it is read from the model's runtime type; with neither model nor
            // metadata a single field is rendered below.
            if (metadata == null && model != null)
            {
                metadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType());
            }

            // Inside the scope, names built by GetNameFromScope are placed under the given name,
            // as in the example below.
            using (ui.Html.BeginNameScope(name))
            {
                if ((metadata != null) && (metadata.IsComplexType))
                {
                    // Only one level is handled: nested complex properties are skipped, not
                    // recursed into.
                    foreach (var p in metadata.Properties)
                    {
                        //If we are using complex type and we loop through the properties that is not complex type.
                        //Exemple customer (CustomerId, Name) => Customer.CustomerId, Customer.Name
                        if (!p.IsComplexType)
                        {
                            // Fields are separated by CRLF; the final Trim removes the trailing
                            // one.
                            result += BuildHiddenField(ui, p.PropertyName, p.Model.ConvertTo<string>(), htmlAttributeDict) + "\r\n";
                        }
                    }
                }
                else
                {
                    //We need to set all htmlAttributes on the htmlField when there is no metaData
                    result = BuildHiddenField(ui, string.Empty, model.ConvertTo<string>(), htmlAttributeDict).ToString();
                }
            }

            return new MvcHtmlString(result.Trim());
        }

        private static TagBuilder BuildHiddenField(UiHelper ui, string name, string value, Dictionary<string, object> htmlAttributeDict)
        {
            var result = new TagBuilder("input");
            string fieldName = ui.Html.GetNameFromScope(name);
            result.Id(fieldName).AddAttribute("name", fieldName).AddAttribute("type", "hidden").AddAttribute("value", value);

            // replaceExisting is false, so the id, name, type and value set above win over the
            // same keys in htmlAttributes.
            result.MergeAttributes(htmlAttributeDict, false);
            return result;
        }

        /// <summary>
        /// Outputs a hidden field to allow moving data back to editor.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">name or expression of the html field to generate. If this is used in an editor the value will then be assigned back to the specified expression.</param>
        /// <returns>MvcHtmlString for a all hidden element or elements.</returns>
        /// <remarks>
        /// <para>This method needs a hidden field factory that allows you to set it up with a dedicated view or simpler template
        /// so it doesn't just output a simple hidden field.</para>
        /// </remarks>
        public static IHtmlString HiddenField(this UiHelper ui, string expression)
        {
            var metadata = ModelMetadata.FromStringExpression(expression, ui.Html.ViewData);
            string fieldName = UiHelper_Utility.GetExpressionText(ui, expression);

            // The name may not be null, so a null expression text becomes an empty name.
            return ui.HiddenField(fieldName ?? string.Empty, metadata.Model, metadata);
        }

        /// <summary>
        /// Outputs a hidden field to allow moving data back to editor.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="expression">name or expression of the html field to generate. If this is used in an editor the value will then be assigned back to the specified expression.</param>
        /// <param name="htmlAttributes">Any additional attributes to set on the element. Object is transformed into a RouteValueDictionary.</param>
        /// <returns>MvcHtmlString for a all hidden element or elements.</returns>
        /// <remarks>
        /// <para>This method needs a hidden field factory that allows you to set it up with a dedicated view or simpler template
        /// so it doesn't just output a simple hidden field.</para>
        /// <para>
        /// Notice that this is the same as the HiddenField. We cannot create a strongly typed version because the htmlAttributes will
        /// not work since we cannot specify the type of value to the html attributes.
        /// </para>
        /// </remarks>
        public static IHtmlString HiddenFieldFor<TModel, TValue>(
            this UiHelper<TModel> ui,
            Expression<Func<TModel, TValue>> expression,
            object htmlAttributes = null)
        {
            var metadata = ModelMetadata.FromLambdaExpression(expression, ui.Html.ViewData);
            string fieldName = UiHelper_Utility.GetExpressionText(ui, expression);

            return ui.HiddenField(fieldName, metadata.Model, metadata, htmlAttributes);
        }
        #endregion



        /// <summary>
        /// Allows rendering a div element in razor that fits with the rest of the UI.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        public static TagBuilder Div(this UiHelper ui)
        {
            return new TagBuilder("div");
        }

        /// <summary>
        /// Allows rendering a div element in razor that fits with the rest of the UI.
        /// </summary>
        /// <param name="ui">This UI context.</param>
        /// <param name="cssClasses">The css classes to add to the div.</param>
        /// <returns>Returns a div tag builder <see cref="UiHelper.Div()"/>.</returns>
        public static TagBuilder Div(this UiHelper ui, params string[] cssClasses)
        {
            // Classes are applied to a new div on every call; nothing is shared between calls.
            return ui.Div().Classes(cssClasses);
        }


    }
}
