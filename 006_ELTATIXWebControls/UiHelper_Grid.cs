/*
 * Renders selection UIs bound to the current view model. WFMSelectionGrid builds SearchBarOptions
 * from the key and value expressions, stores them in ViewBag and writes the "GridSearchButton"
 * partial directly to the output. SelectGrid builds a DevExpress GridView over the model's item
 * type. It sets the grid's key field when a primary-key property exists and leaves column setup to
 * WFMHelper_Grid.ConfiguerColumns. Only one row can be selected unless multiSelect is true.
 */
namespace WFM.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;
    using System.Web.Mvc;
    using DevExpress.Web.Mvc;
    using DevExpress.Web.Mvc.UI;
    using WFM.CommonHelper.Helperclasses;

    public static class UiHelper_SelectionGrid
    {
        #region WFM Selection Grid renderer

        public static IHtmlString WFMSelectionGrid<TModel, TKey, TValue>(this UiHelper<TModel> ui, Expression<Func<TModel, TKey>> keyExpression,
            Expression<Func<TModel, TValue>> valueExpression, string controller, string action, object objectForParams = null)
        {
            SearchBarOptions searchBarOptions = new SearchBarOptions
            {
                OpenController = controller,
                OpenAction = action,
                KeyFieldExpression = ui.GetExpressionText(keyExpression),
                ValueFieldExpression = ui.GetExpressionText(valueExpression)
            };

            ui.Html.ViewBag.SearchBarOptions = searchBarOptions;
            searchBarOptions.RootValues = objectForParams;

            ui.Write(ui.PartialWithParams("GridSearchButton", ui.Html.ViewData.Model, new { SearchBarOptions = searchBarOptions }));
            // The partial was already written through ui.Write, so the return value is empty and
            // only satisfies the IHtmlString signature.
            return MvcHtmlString.Empty;
        }

        public static IHtmlString SelectGrid(UiHelper Ui, bool multiSelect)
        {
            object model = Ui.Html.ViewData.Model;
            // The item type drives column metadata, while modelList supplies the row values to the
            // column configuration.
            Type ModelType = WFMHelper_Grid.GetItemType(model);
            IEnumerable modelList = Conversion.GetObjectAsCollection(model);


            return Ui.Html.DevExpress().GridView(settings =>
              {
                  settings.Name = "GridView";
                  // Callbacks go to GridViewPartial on the Test controller, whatever model is
                  // shown.
                  settings.CallbackRouteValues = new { Controller = "Test", Action = "GridViewPartial" };

                  var allProperties = ModelMetadataProviders.Current.GetMetadataForProperties(null,
                      ModelType);
                  if (allProperties.Where(m => m.IsPrimaryKeyProperty()).Any())
                  {
                      // Only the first primary-key property becomes the key field; without one,
                      // KeyFieldName stays unset.
                      string Key = allProperties.Where(m => m.IsPrimaryKeyProperty()).FirstOrDefault().GetKeyProperty();
                      settings.KeyFieldName = Key;
                  }

                  // This method handles the columns
                  WFMHelper_Grid.ConfiguerColumns(Ui, settings.Columns, allProperties, modelList);

                  // For example, multiSelect false gives AllowSelectSingleRowOnly true, so
                  // checking another row replaces the selection.
                  settings.SettingsBehavior.AllowSelectSingleRowOnly = multiSelect ? false : true;
                  settings.CommandColumn.Visible = true;
                  settings.CommandColumn.ShowSelectCheckbox = true;                  
                  settings.SettingsPager.Visible = true;
                  settings.Settings.ShowGroupPanel = false;                  
                  settings.Settings.ShowFilterRow = false;
                  settings.SettingsBehavior.AllowSelectByRowClick = true;

                  // Each selection change calls window.testCore.selectionChange with the
                  // DevExpress sender and event arguments.
                  settings.ClientSideEvents.SelectionChanged = Ui.HookScriptEventDevExpress("window.testCore.selectionChange(s,e)");
              }).Bind(model).GetHtml();
        }

        #endregion
    }
}
