  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Reflection;
  using System.Web;
  using System.Web.Mvc;
  using System.Web.Mvc.Html;
  using System.Web.Routing;
  using DevExpress.Web.Mvc;
  using WFM.CommonHelper.Helperclasses;
  using WFM.CommonHelper.Interface;

  namespace WFM.WebControls
  {
      public static class UiHelper_Utility
      {
          /// <summary>
          /// Used to join int lists for route data, e.g. {1,2,3} becomes "1,2,3".
          /// </summary>
          public const string c_StringListDelimiter = ",";


          /// <summary>Gets the current route value dictionary, including custom route values and action/controller names.</summary>
          public static IDictionary<string, object> GetRouteValues(this UiHelper ui)
          {
              HtmlHelper html = ui.Html;
              RouteData routeData = html.ViewContext.RouteData;
              string controller = routeData.GetControllerName();
              // The action comes from the callback action rather than route data.
              string action = html.GetCallbackAction();

              IDictionary<string, object> routeValues = routeData.Values
                  .Where(pair => !(pair.Value is DictionaryValueProvider<object>))        // Exclude value providers (causes problems if passed back in by rout as param)
                  .ToDictionary(pair => pair.Key, pair => ConvertValueToRouteData(pair.Value));

              // These overwrite any action and controller already in the route values.
              routeValues["action"] = action;
              routeValues["controller"] = controller;

              // Add querystring params
              NameValueCollection query = html.ViewContext.HttpContext.Request.QueryString;
              // Query-string entries are applied last, so they override route values with the same
              // key, including action and controller.
              foreach (string key in query.AllKeys)
              {
                  string value = query[key];
                  if (key != null)
                  {
                      routeValues[key] = value;
                  }
                  else if (!string.IsNullOrEmpty(value))     // Catch keyless values that come in with bracket syntax (e.g. "?:bob")
                  {
                      // The keyless value becomes a key whose value is "True".
                      routeValues[value] = true.ToString();
                  }
              }

              return routeValues;
          }

          public static string GetExpressionText(this UiHelper ui, string expression)
          {
              return ExpressionHelper.GetExpressionText(expression);
          }

          public static string GetExpressionText<TModel, TProp>(this UiHelper<TModel> ui, Expression<Func<TModel, TProp>> expression)
          {
              return Conversion.GetExpressionText(expression);
          }

          public static string GetExpressionText(this UiHelper ui, LambdaExpression expression)
          {
              return Conversion.GetExpressionText(expression);
          }

          public static bool IsMultiEditMode(this UiHelper ui)
          {
              return ui.Html.ViewContext.HttpContext.GetRequestItem<bool>(i => i.IsMultiEditRenderMode);
          }

          public static string Show(this UiHelper ui, bool shouldShow)
          {
              return shouldShow ? "show" : "hide";
          }

          public static string GetPropertyCssClass(this UiHelper ui, string property)
          {
              if (property == null) { throw new ArgumentNullException("property"); }
              // For example, "Address.Zip_Code" becomes "address-zip-code".
              return property.Replace('.', '-').Replace('_', '-').ToLower();
          }

          /// <summary>
          /// Gets the type class of a ModelMetadata, which for generic types is the type class without the generic type identifier.
          /// Also returns the template hint if present - useful to differentiate different datalist-based controls (i.e. detect the right template)
          /// </summary>
          public static string GetTypeCssClass(this UiHelper ui, ModelMetadata metadata)
          {
              if (metadata == null) { throw new ArgumentNullException("metadata"); }

              Type t = metadata.UnderlyingModelType();

              // A template hint takes precedence over the type name.
              if (!string.IsNullOrWhiteSpace(metadata.TemplateHint)) { return metadata.TemplateHint.ToLower(); }
              // For example, List`1 becomes "list".
              if (t.IsGenericType) { return t.Name.Substring(0, t.Name.IndexOf('`')).ToLower(); }      // Generic types are named like {Typename}`{count}
              return t.Name.ToLower();
          }

          #region UI Writing

          /// <summary>
          /// The string is written without encoding.
          /// </summary>
          public static void WriteUnsafe(this UiHelper ui, string html)
          {
              ui.Html.ViewContext.Writer.Write(html);
          }

          public static void Write(this UiHelper ui, IHtmlString html)
          {
              ui.Html.ViewContext.Writer.Write(html.ToHtmlString());
          }

          public static void Write(this UiHelper ui, TagBuilder htmlTag)
          {
              ui.Html.ViewContext.Writer.Write(htmlTag.AsHtmlString());
          }

          #endregion

          #region Request Access

          public static bool IsFirstLoad(this UiHelper ui)
          {
              return ui.Html.ViewContext.HttpContext.IsFirstLoad();
          }

          public static NameValueCollection GetForm(this UiHelper ui)
          {
              return ui.Html.ViewContext.HttpContext.GetForm();
          }

          /// <summary>
          /// Gets a form value from the current request.  The request could be a post, or a non-post request with data flowing into the ui ViewBag (with a subcontroller)
          /// </summary>
          public static string GetFormValue(this UiHelper ui, string name, string defaultValue = null)
          {
              return ui.Html.ViewContext.HttpContext.GetFormValue(name, defaultValue);
          }

          /// <summary>
          /// Gets a form value from the current request (post).
          /// </summary>
          public static T GetFormValue<T>(this UiHelper ui, string name, T defaultValue = default(T))
          {
              // First tries the plain name, then the name qualified by the current field scope.
              string value = ui.Html.ViewContext.HttpContext.GetFormValue(name);

              if (value == null)
              {
                  value = ui.Html.ViewContext.HttpContext.GetFormValue<string>(ui.Html.GetNameFromScope(name));
              }

              // Only a missing value (null) returns the default. An empty string is still passed
              // to ConvertTo.
              return value == null ? defaultValue : Conversion.ConvertTo<T>(value);
          }

          public static NameValueCollection GetQueryString(this UiHelper ui)
          {
              return ui.Html.ViewContext.HttpContext.Request.QueryString;
          }

          public static string GetQueryStringValue(this UiHelper ui, string name, string defaultValue = null)
          {
              return ui.GetQueryStringValue<string>(name, defaultValue);
          }

          public static T GetQueryStringValue<T>(this UiHelper ui, string name, T defaultValue = default(T))
          {
              string value = ui.GetQueryString()[name];

              // Only an absent key returns the default. An empty value is still converted.
              return value == null ? defaultValue : Conversion.ConvertTo<T>(value);
          }

          public static IEnumerable<string> GetModelNames<TModel>(this UiHelper ui, IEnumerable keys)
          {
              return ui.GetModelNames(typeof(TModel), keys);
          }

          public static IEnumerable<string> GetModelNames(this UiHelper ui, Type modelType, IEnumerable keys)
          {
              // The provider is resolved from the MVC dependency resolver on every call.
              IModelNames modelNamesProvider = Ensure.MustExist("IModelNames", DependencyResolver.Current.GetService<IModelNames>());

              return modelNamesProvider.GetModelNames(modelType, keys);
          }

          #endregion

          /// <summary>Converts the value to something friendly for route data.</summary>
          public static object ConvertValueToRouteData(object value)
          {
              // RouteValueDictionary (via TypeHelperCore.AnonymousObjectToHtmlAttributes) doesn't support IEnumerable
              if (value is IEnumerable<int>)
              {
                  // Other sequences, such as string lists, are returned unchanged.
                  return string.Join(c_StringListDelimiter, ((IEnumerable<int>)value).ToArray());
              }

              return value;
          }

          /// <summary>
          /// Gets the htmlAttributes as a dictionary, adding "placeholder" with the multi-valued placeholder text (if there is one) and
          /// adding "data-default-placeholder" with the watermark from the model.
          /// </summary>
          public static IDictionary<string, object> GetAttributesWithPlaceholders(this UiHelper ui, ModelMetadata metadata, object htmlAttributes = null)
          {
              IEnumerable<KeyValuePair<string, object>> htmlAttrs = Conversion.GetObjectValues(htmlAttributes);
              // If the sequence is already a dictionary, that same instance is modified and
              // returned, so the caller sees the added keys.
              IDictionary<string, object> attributes = htmlAttrs as IDictionary<string, object> ?? htmlAttrs.ToDictionary(p => p.Key, p => p.Value);
              string placeholder = metadata.GetMultiValuedPlaceholderText();
              string defaultPlaceholder = metadata.Watermark;

              // Empty values leave the keys untouched. Non-empty ones overwrite caller-supplied
              // entries.
              if (!string.IsNullOrEmpty(placeholder)) { attributes["placeholder"] = placeholder; }
              if (!string.IsNullOrEmpty(defaultPlaceholder)) { attributes["data-default-placeholder"] = defaultPlaceholder; }

              return attributes;
          }

          #region UiHelper with ModelMetadata

          /// <summary>
          /// Creates a UiHelper with a model (uses the same model as the specified UiHelper).  The new model to be used for metadata creation.
          /// </summary>
          public static UiHelper<TValue> WithModelFor<TModel, TValue>(this UiHelper<TModel> ui, Expression<Func<TModel, TValue>> expression)
          {
              Ensure.ArgumentNotNull("ui", ui);

              // The expression is resolved against the current ViewData, so it is relative to the
              // current model.
              ModelMetadata metadata = ModelMetadata.FromLambdaExpression(expression, ui.Html.ViewData);
              return WithModel<TValue>(ui, metadata);
          }

          /// <summary>
          /// Creates a UiHelper with a model (uses the same model as the specified UiHelper).  The new model to be used for metadata creation.
          /// </summary>
          public static UiHelper WithModel(this UiHelper ui, string expression)
          {
              Ensure.ArgumentNotNull("ui", ui);

              ModelMetadata metadata = ModelMetadata.FromStringExpression(expression, ui.Html.ViewData);
              return WithModel(ui, metadata);
          }

          /// <summary>
          /// Creates a UiHelper with a model (uses the same model as the specified UiHelper).  The new model to be used for metadata creation.
          /// </summary>
          public static UiHelper<TModel> WithModel<TModel>(this UiHelper ui, TModel model)
          {
              // Metadata is built for the declared type TModel, not the runtime type of model.
              ModelMetadata metadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, typeof(TModel));
              return WithModel<TModel>(ui, metadata);
          }

          /// <summary>
          /// Creates a UiHelper with a model (uses the same model as the specified UiHelper).  The new model to be used for metadata creation.
          /// </summary>
          public static UiHelper WithModel(this UiHelper ui, ModelMetadata metadata)
          {
              Ensure.ArgumentNotNull("ui", ui);
              Ensure.ArgumentNotNull("metadata", metadata);

              ViewContext newCtx = CreateViewContext(ui.Html, metadata);
              HtmlHelper tempHtml = new HtmlHelper(newCtx, new HtmlHelperExtensions.ViewDataContainer(newCtx.ViewData));

              // The new helper shares the original UrlHelper.
              return new UiHelper(tempHtml, ui.Url);
          }

          /// <summary>
          /// Creates a UiHelper with a model (uses the same model as the specified UiHelper).  The new model to be used for metadata creation.
          /// </summary>
          public static UiHelper<TModel> WithModel<TModel>(this UiHelper ui, ModelMetadata metadata)
          {
              Ensure.ArgumentNotNull("ui", ui);
              Ensure.ArgumentNotNull("metadata", metadata);

              ViewContext newCtx = CreateViewContext(ui.Html, metadata);
              HtmlHelper<TModel> tempHtml = new HtmlHelper<TModel>(newCtx, new HtmlHelperExtensions.ViewDataContainer(newCtx.ViewData));

              return new UiHelper<TModel>(tempHtml, ui.Url);
          }

          /// <summary>
          /// Creates a new ViewContext with the new model, copying the TemplateInfo instead of assigning a new one.
          /// </summary>
          private static ViewContext CreateViewContext(HtmlHelper html, ModelMetadata metadata)
          {
              // A copy keeps the caller's ViewData unchanged. The TemplateInfo instance is shared
              // rather than new, so the HtmlFieldPrefix carries over and later changes to it
              // affect both helpers.
              ViewDataDictionary newViewData = new ViewDataDictionary(html.ViewDataContainer.ViewData)
              {
                  Model = metadata.Model,
                  ModelMetadata = metadata,
                  TemplateInfo = html.ViewData.TemplateInfo
              };

              // The same writer is reused, so output goes into the current response at the current
              // position.
              return new ViewContext(html.ViewContext, html.ViewContext.View, newViewData, html.ViewContext.TempData, html.ViewContext.Writer);
          }

          #endregion

          public static PropertyInfo[] GetSearchFields(this UiHelper ui, object Model)
          {
              // Looks up the IEnumerable<T> interface by name and returns the public properties of
              // T, e.g. Person's properties for a List<Person>.
              Type model_type = Model.GetType().GetInterface(typeof (IEnumerable<>).Name);
              var parameterType = model_type != null ? model_type.GetGenericArguments()[0] : null;
              var properties = parameterType.GetProperties();
              return properties;
          }

          public static object GetPropValue(this UiHelper ui, object Model, string propName)
          {
              // The property is found by exact name among the public properties of the runtime
              // type.
              return Model.GetType().GetProperty(propName).GetValue(Model, null);
          }
      }
  }
