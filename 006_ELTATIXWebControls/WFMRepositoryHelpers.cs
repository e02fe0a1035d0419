/*
 * Builds DevExpress MVC grid settings and grid HTML for typed view-model collections and DataSets,
 * as extension methods on UiHelper. A public entry point reads callback fields posted by the
 * client grid, rebuilds the per-request GridExtendedSettings from them, creates a base
 * GridViewSettings with one of the behavior builders, adds columns from ModelMetadata, then
 * attaches styles, the title panel, client script hooks and server-side grid event handlers. State
 * shared between these steps (the extended options, the search-grid options and the record count)
 * lives in HttpContext.Current.Items, so it lasts for one request only, and settingOptions must be
 * assigned before any builder reads it. The pre-render handlers send those options back to the
 * client as custom JS properties, so they return on the next callback and close the loop. Saved
 * grid layouts are kept per user in the session, keyed by controller, action and grid name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Web.Mvc;
using DevExpress.Web.Mvc.UI;
using DevExpress.Web.Rendering;
using Newtonsoft.Json;
using WFM.CommonHelper.Helperclasses;
using WFM.CommonHelper.Interface;
using WFM.Data.ViewModels;
using UiHelper = WFM.CommonHelper.Helperclasses.UiHelper;

namespace WFM.WebControls
{
    public static class WFMHelper_Grid
    {
        /// <summary>
        /// Separator used by ConfiguerPreRender to join caller-supplied selected keys into the
        /// single string kept in settingOptions.SelectedKeys, so ["3","7"] becomes "3,7".
        /// </summary>
        public const string c_StringListDelimiter = ",";
        /// <summary>
        /// Per-request extended options, held in HttpContext.Current.Items rather than a static
        /// field so concurrent requests never share them. The value is null until
        /// ConfiguerGridSettings assigns it, and ConfiguerObjectGridBehavior,
        /// ConfiguerGridBehavior, ConfiguerColumns and the pre-render handlers all dereference it,
        /// so that call has to come first in each request.
        /// </summary>
        private static GridExtendedSettings settingOptions
        {
            get { return (GridExtendedSettings)HttpContext.Current.Items["WFMHelper_Grid.settingOptions"]; }
            set { HttpContext.Current.Items["WFMHelper_Grid.settingOptions"] = value; }
        }
        /// <summary>
        /// Search-grid options for the current request. Only SingleSelectGrid assigns them, from
        /// the posted cpSearchOptions JSON. When nothing assigns them they stay null, which
        /// BindGridSettings and the CustomJSProperties handler check before reading them.
        /// </summary>
        private static SearchGridOptions searchGridoptions
        {
            get { return (SearchGridOptions)HttpContext.Current.Items["WFMHelper_Grid.searchGridoptions"]; }
            set { HttpContext.Current.Items["WFMHelper_Grid.searchGridoptions"] = value; }
        }
        private static int TotalRecords
        {
            // Returns 0 when nothing has stored a count yet in this request. Otherwise it returns
            // the last value written, which is either the full collection count set by a settings
            // builder or the visible row count set later by the CustomJSProperties handler.
            get { object v = HttpContext.Current.Items["WFMHelper_Grid.TotalRecords"]; return v == null ? 0 : (int)v; }
            set { HttpContext.Current.Items["WFMHelper_Grid.TotalRecords"] = value; }
        }

        /// <summary>
        /// Main multi-purpose grid renderer. It gets its settings from GridSettings, can limit
        /// select-all to the current page, reorders the data in memory when the client posts a sort
        /// column, keeps the settings in the session for an export request, and then binds and
        /// renders the grid. On a full page load with the title panel it wraps the grid in the
        /// GridExport container.
        /// </summary>
        public static IHtmlString WFMGrid(this UiHelper Ui, object model, bool allowSelection = true,
            bool showFilter = false, bool showRowCheckbox = false, string selectedKeysControl = null,
            string gridName = null, bool showTitlePanel = true,
            Dictionary<string, string> clientSideFunctions = null, string[] selectedKeys = null,
            bool singleSelectGrid = false, bool showExport = true, bool persistFilter = true,bool pageSelectionOnly = false)
        {
            IHtmlString HtmlString = MvcHtmlString.Empty;
            GridViewSettings objectSettings = null;
            // This converted collection is what gets bound. GridSettings converts the model again
            // on its own to count the records.
            var modelAsCollection = Conversion.GetObjectAsCollection(model);
            objectSettings = GridSettings(Ui, model, showFilter, showRowCheckbox, selectedKeysControl,
                gridName, showTitlePanel, clientSideFunctions, selectedKeys, singleSelectGrid, showExport, persistFilter);

            // in case we want to show pagewise selection
            if (pageSelectionOnly)
            {
                // Runs after GridSettings, so it overrides the AllPages select-all mode that
                // ConfiguerGridBehavior picks when no filter or search is posted. Select-all then
                // only affects rows on the current page.
                objectSettings.CommandColumn.SelectAllCheckboxMode = GridViewSelectAllCheckBoxMode.Page;
            }

            // cp_SortColumn is posted by the client grid script and echoed back to it by the
            // CustomJSProperties handler. It is only applied when the element type has a public
            // property with exactly that name; any other value is ignored and the data keeps its
            // original order.
            var sortColumn = Ui.GetForm()["cp_SortColumn"];
            if (!string.IsNullOrEmpty(sortColumn))
            {
                var ModelType = GetItemType(model);
                var sortcolumn = ModelType.GetProperty(sortColumn);
                if (sortcolumn != null)
                {
                    // Sorts ascending by reading the named property through reflection on each
                    // row. For example, cp_SortColumn "Name" orders the rows by their Name values.
                    // BeforeGetCallbackResult clears the grid's own sort whenever this field is
                    // posted, so on callbacks this in-memory order is the one shown.
                    modelAsCollection = ((IEnumerable<object>)modelAsCollection).OrderBy(a => ModelType.InvokeMember(sortColumn, BindingFlags.GetProperty, null, a, null)).ToList();
                }
            }

            // When the client posts the export action, the fully configured settings are stored in
            // the session under Grid_Export_settings so a later export request can rebuild the
            // same grid. HttpSessionState.Add overwrites an existing entry with the same name.
            if (HttpContext.Current.Request.Params["cpCallbackAction"] == "export")
            {
                HttpContext.Current.Session.Add("Grid_Export_settings", objectSettings);
            }

            // A DevExpress callback gets only the grid markup. A full page render optionally adds
            // the GridExport wrapper div.
            if (DevExpressHelper.IsCallback)
            {
                HtmlString = Ui.Html.DevExpress().GridView(objectSettings).Bind(modelAsCollection).GetHtml();
            }
            else if (showTitlePanel)
            {
                Ui.WriteUnsafe("<div id='GridExport' class='gridscroll'>");
                HtmlString = Ui.Html.DevExpress().GridView(objectSettings).Bind(modelAsCollection).GetHtml();
                Ui.WriteUnsafe("</div>");
            }
            else
            {
                HtmlString = Ui.Html.DevExpress().GridView(objectSettings).Bind(modelAsCollection).GetHtml();
            }

            return HtmlString;
           
        }

        /// <summary>
        /// Renderer for DataSets and typed collections whose settings come from BindGridSettings.
        /// The model is bound as passed, without converting it to a collection first. By default it
        /// also stores the settings in the session for a later export.
        /// </summary>
        public static IHtmlString WFMBindGrid(this UiHelper Ui, object model,
           bool showTitlePanel = true, bool showFilter = true, string keyFieldName = null,
           string selectedKeysControl = null, string gridName = null, bool singleSelect = false, bool persistFilter = true, bool setExportGrid=true
        )
        {
            IHtmlString HtmlString = MvcHtmlString.Empty;
            GridViewSettings objectSettings = BindGridSettings(Ui, model, showTitlePanel, showFilter, keyFieldName,
                selectedKeysControl, gridName, singleSelect, persistFilter);

            // The settings are stored only when the request is not itself an export callback and
            // setExportGrid is true. Both operands of the non-short-circuit & are evaluated.
            if (Ui.GetForm()["cpCallbackAction"] != "export" & setExportGrid)
            {
                HttpContext.Current.Session.Add("Grid_Export_settings", objectSettings);
            }

            if (DevExpressHelper.IsCallback)
            {
                HtmlString = Ui.Html.DevExpress().GridView(objectSettings).Bind(model).GetHtml();
            }
            else
            {
                Ui.WriteUnsafe("<div id='GridExport'>");
                HtmlString = Ui.Html.DevExpress().GridView(objectSettings).Bind(model).GetHtml();
                Ui.WriteUnsafe("</div>");
            }

            return HtmlString;
        }

        /// <summary>
        /// Settings builder for WFMBindGrid. In order it counts the rows, rebuilds settingOptions
        /// from the form, resolves the key field (a posted cp_KeyFieldName wins over the argument),
        /// creates the base behavior, adds columns (from the first DataTable for a DataSet,
        /// otherwise from model metadata), names the grid, and attaches styles, the title panel,
        /// client events and pre-render handlers. ConfiguerGridSettings must run before
        /// ConfiguerObjectGridBehavior because that reads settingOptions.GridPageCount.
        /// </summary>
        private static GridViewSettings BindGridSettings(this UiHelper Ui, object model,
            bool showTitlePanel = true, bool showFilter = true, string keyFieldName = null,
            string selectedKeysControl = null, string gridName = null, bool singleSelect = false,
            bool persistFilter = true)
        {
            string KeyField = string.Empty;
            DataSet Dset = null;
            if (model is DataSet)
            {
                Dset = (DataSet)model;
                // The DataSet path counts rows through the same Conversion helper as the
                // collection path, and the result feeds the record count shown in the title panel.
                TotalRecords = ((ICollection)Conversion.GetObjectAsCollection(model)).Count;
            }
            else
            {
                var modelAsCollection = Conversion.GetObjectAsCollection(model);
                TotalRecords = ((ICollection)modelAsCollection).Count;
            }

            ConfiguerGridSettings(Ui);
            KeyField = GetKeyField(Ui, keyFieldName);

            // First built with the caller's showFilter. When a key field is known, the settings
            // are rebuilt below with showFilter false, so the filter bar and header filter buttons
            // are hidden whenever a key exists. For example, keyFieldName "Id" hides the filter
            // bar even when showFilter is true.
            GridViewSettings settings = ConfiguerObjectGridBehavior(Ui, true, singleSelect, showFilter, KeyField);

            // Assign Keyfields
            if (!string.IsNullOrEmpty(KeyField))
            {
                settings = ConfiguerObjectGridBehavior(Ui, true, singleSelect, false, KeyField);
                settings.KeyFieldName = KeyField;
            }

            // if data set then dynamically attach columns
            if (model is DataSet)
                BindColumns(settings, Dset);
            else
            {
                var ModelType = GetItemType(model);
                IEnumerable<ModelMetadata> Columns = ModelMetadataProviders.Current.GetMetadataForProperties(null, ModelType);
                // For typed models, the first metadata property marked as primary key replaces any
                // key field resolved above, using its PropertyName.
                if (Columns.Where(m => m.IsPrimaryKeyProperty()).Any())
                {
                    ModelMetadata KeyFieldproperty = Columns.Where(m => m.IsPrimaryKeyProperty()).FirstOrDefault();
                    settings.KeyFieldName = KeyFieldproperty.PropertyName;
                }
                ConfiguerColumns(Ui, settings.Columns, Columns, model);
            }

            // Set after the behavior builder, so a grid built here always shows the group panel.
            settings.Settings.ShowGroupPanel = true;

            if (!string.IsNullOrEmpty(gridName))
            {
                // The grid name is the prefix plus the caller's name. It also feeds the
                // saved-layout key built in GetGridLayoutKey, so changing it disconnects existing
                // saved layouts.
                settings.Name = "Reportgrid" + gridName;
            }
            else
            {
                settings.Name = "Reportgrid";
            }

            // When search-grid options with a non-empty SearchGridName were set earlier in this
            // request, the name is replaced by "GridView_" plus the current action route value.
            // For example, action "Search" gives "GridView_Search".
            if (searchGridoptions != null && searchGridoptions.SearchGridName != string.Empty)
            {
                settings.Name = "GridView_" + Ui.GetRouteValues()["action"].ToString();
            }


            GetStyleSettings(Ui, settings, true);

            if (showTitlePanel)
            {
                // The title panel here is rendered without the search box and with export enabled.
                ConfiguerTitlePannel(Ui, model, settings, false, true);
            }
            ConfiguerClientEvents(Ui, settings);
            // No preselected keys are passed, so selection comes only from keys posted back in
            // cp_selectedkeys.
            ConfiguerPreRender(Ui, settings, selectedKeysControl, null, persistFilter);
            return settings;
        }

        /// <summary>
        /// Renders a single-row lookup grid. The posted cpSearchOptions JSON becomes
        /// searchGridoptions, which supplies the grid name suffix, the value field copied into
        /// settingOptions.FieldControl, and the control that receives the selected keys. The filter
        /// bar is hidden, and the key comes from the primary-key metadata's GetKeyProperty.
        /// </summary>
        public static IHtmlString SingleSelectGrid(this UiHelper Ui, object Model, Dictionary<string, string> clientSideFunctions = null,
            bool persistFilter = true)
        {
            Type ModelType = GetItemType(Model);
            string searchOption = Ui.GetForm()["cpSearchOptions"];
            string GridSelectedRowsControl = string.Empty;
            if (searchOption != null)
            {
                // Only deserialized when the field is posted. Otherwise any value set earlier in
                // the same request, or null, is used.
                searchGridoptions = JsonConvert.DeserializeObject<SearchGridOptions>(searchOption);
            }


            var modelAsCollection = Conversion.GetObjectAsCollection(Model);
            var Columns = GetColumns(ModelType);

            TotalRecords = ((ICollection)modelAsCollection).Count;
            ConfiguerGridSettings(Ui);
            if (searchGridoptions != null)
            {
                // Copied after ConfiguerGridSettings because that call replaces settingOptions
                // with a new object.
                settingOptions.FieldControl = searchGridoptions.ValueField;
            }

            // singleSelect true takes the single-select branch, which shows the selection checkbox
            // and allows row-click selection of one row. The customization window, group panel and
            // filter row options of the other branch are not applied.
            GridViewSettings settings = ConfiguerGridBehavior(Ui, true, true, true);

            settings.Name = "GridView";

            if (searchGridoptions != null)
            {
                if (searchGridoptions.SearchGridName != string.Empty)
                {
                    // For example, SearchGridName "Customer" names the grid "GridView_Customer".
                    // An empty name keeps "GridView".
                    settings.Name = "GridView_" + searchGridoptions.SearchGridName;
                }

                GridSelectedRowsControl = searchGridoptions.SelectedKeysControl;
            }
            // Setting SearchBar

            if (Ui.Html.ViewBag.SearchBarOptions != null)
            {
                SearchBarOptions options = Ui.Html.ViewBag.SearchBarOptions;
            }

            GetStyleSettings(Ui, settings, true);
            settings.SettingsBehavior.AllowSelectSingleRowOnly = true;
            // Hides the filter bar. The filter row itself is left at the defaults chosen by
            // ConfiguerGridBehavior's single-select branch.
            settings.Settings.ShowFilterBar = GridViewStatusBarMode.Hidden;

            IEnumerable<ModelMetadata> AllColumns = ModelMetadataProviders.Current.GetMetadataForProperties(null, ModelType);
            if (AllColumns.Where(m => m.IsPrimaryKeyProperty()).Any())
            {
                // The key is taken from GetKeyProperty on the first primary-key metadata, not from
                // its PropertyName as in GridSettings and BindGridSettings.
                string primarykey = AllColumns.Where(m => m.IsPrimaryKeyProperty()).FirstOrDefault().GetKeyProperty();
                settings.KeyFieldName = primarykey;
            }

            ConfiguerColumns(Ui, settings.Columns, AllColumns, modelAsCollection);

            ConfiguerClientEvents(Ui, settings, clientSideFunctions);
            ConfiguerPreRender(Ui, settings, GridSelectedRowsControl, null, persistFilter);
            // Unlike WFMGrid, the HTML is returned directly without a wrapper div, whether or not
            // this is a callback.
            return Ui.Html.DevExpress().GridView(settings).Bind(modelAsCollection).GetHtml();
        }

        /// <summary>
        /// Renders a single-select picker over ViewData.Model. Its client behavior is wired to
        /// window.selectGrid handlers, and each keyed row carries its name-field value in a
        /// clientData attribute for the client script.
        /// </summary>
        public static IHtmlString SelectGrid(this UiHelper Ui)
        {
            object Model = Ui.Html.ViewData.Model;
            var ModelType = GetItemType(Model);
            var ModelList = Conversion.GetObjectAsCollection(Model);
            var PropInfos = ModelType.GetProperties();
            int Count = ((ICollection)ModelList).Count;
            string NameField = string.Empty;
            NameValueCollection Form = Ui.GetForm();
            string prefix = Form["gridprefix"];
            // The configuration lambda runs when the DevExpress GridView extension builds its
            // settings, so the form values and locals captured above are read at that time.
            return Ui.Html.DevExpress().GridView(settings =>
            {
                // A posted gridprefix of "emp" names the grid "SelectGrid_emp", which lets several
                // pickers on one page be told apart in callbacks.
                if (!String.IsNullOrEmpty(prefix))
                {
                    settings.Name = "SelectGrid_" + prefix;
                }
                else
                {
                    settings.Name = "SelectGrid";
                }
                IDictionary<string, object> RouteValues = Ui.GetRouteValues();
                settings.CallbackRouteValues = RouteValues;
                IEnumerable<ModelMetadata> Columns = ModelMetadataProviders.Current.GetMetadataForProperties(null, ModelType);
                if (Columns.Where(m => m.IsPrimaryKeyProperty()).Any())
                {
                    string keyfield = Columns.Where(m => m.IsPrimaryKeyProperty()).FirstOrDefault().GetKeyProperty();
                    settings.KeyFieldName = keyfield;
                }
                GetStyleSettings(Ui, settings);
                // The first metadata property marked as a name field becomes NameField, which the
                // row handler below captures to decide whether rows get client data at all.
                if (Columns.Where(m => m.IsName()).Any())
                {
                    string namefield = Columns.Where(m => m.IsName()).FirstOrDefault().PropertyName;
                    NameField = namefield;
                }
                // Must run before ConfiguerColumns, which writes settingOptions.NameField into the
                // options object created here.
                ConfiguerGridSettings(Ui);
                ConfiguerColumns(Ui, settings.Columns, Columns, ModelList);
                settings.SettingsBehavior.AllowSelectSingleRowOnly = true;
                settings.CommandColumn.Visible = true;
                settings.CommandColumn.ShowSelectCheckbox = true;
                settings.SettingsPager.Visible = true;
                settings.Settings.ShowGroupPanel = false;
                settings.Settings.ShowFilterRow = true;
                settings.SettingsBehavior.AllowSelectByRowClick = true;
                settings.ClientSideEvents.SelectionChanged = Ui.HookScriptEventDevExpress("window.selectGrid.selectionChange(s,e)");
                settings.ClientSideEvents.BeginCallback = Ui.HookScriptEventDevExpress("window.selectGrid.onBeginCallback(s,e)");
                settings.ClientSideEvents.EndCallback = Ui.HookScriptEventDevExpress("window.selectGrid.onEndCallback(s,e)");

                // Runs once per rendered row. Rows without a key value, such as group rows, are
                // skipped, and so are all rows when no name field was found.
                settings.HtmlRowPrepared = delegate (object source, ASPxGridViewTableRowEventArgs e)
                {
                    MVCxGridView GridSource = (MVCxGridView)source;
                    if (e.KeyValue != null)
                    {
                        if (!string.IsNullOrEmpty(NameField))
                        {
                            var value = GridSource.GetRowValuesByKeyValue(e.KeyValue, NameField);
                            // The pair's key is settingOptions.NameField as set by
                            // ConfiguerColumns. Serialized by JavaScriptSerializer it looks like
                            // {"Key":"Name","Value":"Smith"}.
                            KeyValuePair<string, object> NameIdPair = new KeyValuePair<string, object>(settingOptions.NameField, value);
                            if (string.IsNullOrEmpty((string)value))
                            {
                                value = string.Empty;

                            }
                            e.Row.Attributes.Add("clientData", new JavaScriptSerializer().Serialize(NameIdPair));
                            e.Row.Attributes.Add("KeyValue", e.KeyValue.ToString());
                        }
                    }
                };
            }).Bind(Model).GetHtml();
        }

        /// <summary>
        /// Returns T for the first IEnumerable&lt;T&gt; interface found by name on the object's
        /// runtime type. List&lt;Foo&gt; gives Foo, a DataSet gives null because it implements no
        /// generic IEnumerable, and a string gives char. A null argument throws at GetType, and a
        /// type implementing IEnumerable&lt;T&gt; for two different T makes GetInterface throw
        /// AmbiguousMatchException.
        /// </summary>
        public static Type GetItemType(object someCollection)
        {
            Type type = someCollection.GetType().GetInterface(typeof(IEnumerable<>).Name);
            if (type == null)
            {
                return null;
            }

            return type.GetGenericArguments()[0];
        }

        /// <summary>
        /// Returns the public instance properties of the type as PropertyInfo objects.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetColumns(Type type)
        {
            var c = type.GetProperties();
            return c;
        }

        /// <summary>
        /// Builds metadata for one cell from the row object itself, so a row implementing
        /// IViewModel can adjust it per row through AugmentModelMetadata, for example to give each
        /// row its own link target. Rows that are not IViewModel produce null, and
        /// ConfiguerLinkColumn then falls back to the column's metadata.
        /// </summary>
        private static ModelMetadata GetRowModelMetadata(GridViewDataItemTemplateContainer container)
        {
            ModelMetadata rowModelMetadata = null;

            IViewModel rowModel = container.Grid.GetRow(container.VisibleIndex) as IViewModel;
            if (rowModel != null)
            {
                rowModelMetadata = ModelMetadataProviders.Current.GetMetadataForProperty
                    (() => DataBinder.Eval(container.DataItem, container.Column.FieldName),
                    rowModel.GetType(),
                    container.Column.FieldName);
                rowModel.AugmentModelMetadata(rowModelMetadata);
            }
            return rowModelMetadata;
        }

        /// <summary>
        /// Creates a Grid Settings object
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="Model"></param>
        /// <returns></returns>
        public static GridViewSettings GridSettings(WFM.CommonHelper.Helperclasses.UiHelper ui, object Model, bool showFilter, bool showRowCheckbox = false,
            string selectedKeysControl = null, string gridName = null,
            bool showTitlePanel = true,
            Dictionary<string, string> clientSideFunctions = null, string[] selectedKeys = null, bool singleSelect = false,
            bool showExport = true, bool persistFilter = true)
        {
            // Grid Initialization & coloumn collections
            Type ModelType = GetItemType(Model);
            // The model is converted to a collection only to count records here; the caller binds
            // its own converted copy.
            var modelAsCollection = Conversion.GetObjectAsCollection(Model);
            var Columns = GetColumns(ModelType);
            // Holds the count of the whole collection before paging or filtering. The
            // CustomJSProperties handler later overwrites it with the visible row count.
            TotalRecords = ((ICollection)modelAsCollection).Count;
            ConfiguerGridSettings(ui);
            // A posted cp_gridUnselectAll of "1" drops the caller's preselected keys, so
            // ConfiguerPreRender gets null and selects nothing.
            if (ui.GetForm()["cp_gridUnselectAll"] == "1")
            {
                selectedKeys = null;
            }
            GridViewSettings settings = ConfiguerGridBehavior(ui, showRowCheckbox, singleSelect, showFilter);

            settings.Name = "GridView";
            if (gridName != null)
            {
                settings.Name = "GridView_" + gridName;
            }

            // During an export callback the posted grid name is used verbatim, without the
            // "GridView_" prefix, so the exported grid carries the same name the client sent.
            if (ui.GetForm()["cpgridName"] != null && ui.GetForm()["cpCallbackAction"] == "export")
            {
                gridName = ui.GetForm()["cpgridName"];
                settings.Name = gridName;
            }

            if (showTitlePanel)
            {
                // The title panel shows the search box here; showExport controls the export
                // options.
                ConfiguerTitlePannel(ui, Model, settings, true, showExport);
            }
            else
            {
                // Without a title panel, select-all is limited to the current page.
                settings.CommandColumn.SelectAllCheckboxMode = GridViewSelectAllCheckBoxMode.Page;
            }

            // Style Sheet Classes
            GetStyleSettings(ui, settings, showRowCheckbox);

            IEnumerable<ModelMetadata> AllColumns = ModelMetadataProviders.Current.GetMetadataForProperties(null, ModelType);
            if (AllColumns.Where(m => m.IsPrimaryKeyProperty()).Any())
            {
                ModelMetadata keyproperty = AllColumns.Where(m => m.IsPrimaryKeyProperty()).FirstOrDefault();
                settings.KeyFieldName = keyproperty.PropertyName;
            }

            // Adds the visible, templated, link and grouped columns from metadata, skipping
            // primary-key properties that are not links.
            ConfiguerColumns(ui, settings.Columns, AllColumns, modelAsCollection);
            // Events
            ConfiguerClientEvents(ui, settings, clientSideFunctions);
            // The caller's selectedKeys are joined into settingOptions only when no keys were
            // posted, and are also reselected on data binding and callbacks.
            ConfiguerPreRender(ui, settings, selectedKeysControl, selectedKeys, persistFilter);

            return settings;
        }

        /// <summary>
        /// Exports with the settings in the format posted as cpExportFormat. The file name comes
        /// from ViewBag.ExportFileName with its ".xlsx" part swapped for the chosen extension, so
        /// "Report.xlsx" becomes "Report.csv" for CSV. The PDF, RTF and XLS results go into
        /// ViewBag.ExportActionResult.
        /// </summary>
        private static IHtmlString ExportGrid(this UiHelper ui, GridViewSettings settings, IEnumerable modelList)
        {
            IHtmlString html = MvcHtmlString.Empty;
            string exportFile = ui.Html.ViewBag.ExportFileName;
            // A missing or unrecognized format falls to the default branch, which exports XLSX
            // with the file name unchanged.
            switch (ui.GetForm()["cpExportFormat"])
            {
                case "CSV":
                    exportFile = exportFile.Replace(".xlsx", ".csv");
                    settings.ExportToCsv(modelList, exportFile);
                    break;
                case "PDF":
                    exportFile = exportFile.Replace(".xlsx", ".pdf");
                    ui.Html.ViewBag.ExportActionResult = settings.ExportToPdf(modelList, exportFile);
                    break;
                case "RTF":
                    exportFile = exportFile.Replace(".xlsx", ".rtf");
                    ui.Html.ViewBag.ExportActionResult = settings.ExportToRtf(modelList, exportFile);
                    break;
                case "XLS":
                    ui.Html.ViewBag.ExportActionResult = settings.ExportToXlsx(modelList, exportFile);
                    break;
                default:
                    settings.ExportToXlsx(modelList, exportFile);
                    break;
            }

            return html;
        }

        /// <summary>
        /// A posted cp_KeyFieldName, which the CustomJSProperties handler sends to the client on
        /// each render, takes precedence. The argument is used only when the form field is absent.
        /// A posted empty string is returned as is, and BindGridSettings then treats it as having
        /// no key field.
        /// </summary>
        private static string GetKeyField(UiHelper Ui, string keyfieldName)
        {
            string primarykeyfield = string.Empty;
            NameValueCollection Form = Ui.GetForm();
            if (Form["cp_KeyFieldName"] == null)
                return keyfieldName;

            return Form["cp_KeyFieldName"];
        }

        /// <summary>
        /// Adds one unconfigured column per DataColumn of the first table, using the column name as
        /// the field name. Other tables in the DataSet are ignored.
        /// </summary>
        private static void BindColumns(GridViewSettings settings, DataSet Dset)
        {
            foreach (DataColumn column in Dset.Tables[0].Columns)
            {
                settings.Columns.Add(column.ColumnName);
            }
        }

        /// <summary>
        /// Builds display-only settings with no row checkboxes, the filter bar shown, and a title
        /// panel with search but no export. ConfiguerGridBehavior reads
        /// settingOptions.GridPageCount, and this method never calls ConfiguerGridSettings, so an
        /// earlier call in the same request must already have set settingOptions.
        /// </summary>
        public static GridViewSettings GetGridSettings(WFM.CommonHelper.Helperclasses.UiHelper ui, object Model, bool persistFilter)
        {
            GridViewSettings settings = ConfiguerGridBehavior(ui, false, false, true);
            settings.Name = "GridView";

            Type ModelType = GetItemType(Model);
            var modelAsCollection = Conversion.GetObjectAsCollection(Model);
            if (ModelType != null)
            {
                GetColumns(ModelType);
            }
            ConfiguerTitlePannel(ui, Model, settings, true, false);
            GetStyleSettings(ui, settings);
            // When no IEnumerable<T> element type is found, the grid gets no columns and none of
            // the pre-render handlers, so no layout persistence applies.
            if (ModelType != null)
            {
                IEnumerable<ModelMetadata> allColumns = ModelMetadataProviders.Current.GetMetadataForProperties(null, ModelType);
                ConfiguerColumns(ui, settings.Columns, allColumns, modelAsCollection);
                ConfiguerPreRender(ui, settings, null, null, persistFilter);
            }

            return settings;
        }

        /// <summary>
        /// Rebuilds settingOptions from the posted cp_options JSON, which the CustomJSProperties
        /// handler sent to the client on the previous render. Without it, default options are
        /// created. The posted selected keys, reset flag and unselect-all flag are then applied on
        /// top, in that order.
        /// </summary>
        static void ConfiguerGridSettings(WFM.CommonHelper.Helperclasses.UiHelper ui)
        {
            NameValueCollection Form = ui.GetForm();
            if (Form["cp_options"] == null)
            {
                settingOptions = new GridExtendedSettings();
            }
            else
            {
                settingOptions = (GridExtendedSettings)Conversion.FromJSON(Form["cp_options"].ToString(), typeof(GridExtendedSettings), true);
            }
            // Posted selected keys override those restored from cp_options, except when
            // unselect-all is posted.
            if (Form["cp_selectedkeys"] != null && Form["cp_gridUnselectAll"] != "1")
            {
                settingOptions.SelectedKeys = Form["cp_selectedkeys"].ToString();
            }
            if (Form["cpCallbackAction"] != null)
            {
                // ResetGrid is true only when cpCallbackAction is exactly "reset". Any other
                // action, or none, clears it, so a reset never carries over to the next callback.
                settingOptions.ResetGrid = (Form["cpCallbackAction"] == "reset") ? true : false;
            }
            else
            {
                settingOptions.ResetGrid = false;
            }
            //To unselect the grid rows
            if (Form["cp_gridUnselectAll"] == "1")
            {
                // Unselect-all wins over everything above and leaves SelectedKeys empty.
                settingOptions.SelectedKeys = string.Empty;
            }
        }

        /// <summary>
        /// The template runs when the title panel renders, so TotalRecords and
        /// settingOptions.GridPageCount are read at that time, not when this method is called. It
        /// renders the GridOptions partial with the current route values plus the record count,
        /// page size and the search and export flags, inside the toolbar div.
        /// </summary>
        public static void ConfiguerTitlePannel(WFM.CommonHelper.Helperclasses.UiHelper ui, object Model, GridViewSettings extensionSettings,
            bool showSearch = true, bool showExport = false)
        {
            extensionSettings.SetTitlePanelTemplateContent(container =>
            {
                IDictionary<string, object> RouteValues = ui.GetRouteValues();
                RouteValues.Add("GridRecords", TotalRecords);
                RouteValues.Add("GridPageCount", settingOptions.GridPageCount);
                RouteValues.Add("ShowSearch", showSearch);
                RouteValues.Add("showExport", showExport);

                ui.WriteUnsafe("<div class='grid-toolbar-bottom' data=''>" + ui.PartialWithParams("GridOptions", ui.Html.ViewData.Model, RouteValues) + "</div>");
            });
        }

        /// <summary>
        /// Behavior builder used by BindGridSettings. Selection is configured only when a key field
        /// name is given; without one, rows cannot be selected. Like ConfiguerGridBehavior, it
        /// reads the page size from settingOptions, so that object must already be set.
        /// </summary>
        static GridViewSettings ConfiguerObjectGridBehavior(WFM.CommonHelper.Helperclasses.UiHelper Ui, bool showRowCheckbox = false, bool singleSelect = false,
            bool showFilter = true, string keyfieldName = null)
        {
            GridViewSettings settings = new GridViewSettings();
            IDictionary<string, object> RouteValues = Ui.GetRouteValues();
            settings.CallbackRouteValues = RouteValues;
            if (!string.IsNullOrEmpty(keyfieldName))
            {
                // The command column appears for checkbox or single-select grids, but the checkbox
                // only for showRowCheckbox. For example, key "Id" with singleSelect true and
                // showRowCheckbox false gives a command column without a checkbox, and one row at
                // a time is selected by clicking.
                if (showRowCheckbox || singleSelect)
                {
                    settings.CommandColumn.Visible = true;
                    settings.CommandColumn.ShowSelectCheckbox = showRowCheckbox;
                }
                settings.SettingsBehavior.AllowSelectByRowClick = true;
                if (singleSelect)
                {
                    settings.SettingsBehavior.AllowSelectSingleRowOnly = true;
                }
            }
            settings.SettingsBehavior.EnableCustomizationWindow = true;
            settings.Settings.ShowGroupPanel = false;
            settings.SettingsPager.Visible = true;
            settings.SettingsPager.PageSize = settingOptions.GridPageCount;
            settings.Settings.ShowGroupButtons = true;
            settings.Settings.ShowHeaderFilterButton = false;
            settings.Settings.ShowFilterRow = true;
            settings.Settings.ShowFilterRowMenu = true;
            settings.Settings.ShowFilterBar = showFilter ? GridViewStatusBarMode.Visible : GridViewStatusBarMode.Hidden;
            settings.Settings.ShowTitlePanel = true;
            // This later assignment decides the header filter button, so it follows showFilter.
            settings.Settings.ShowHeaderFilterButton = showFilter;

            return settings;
        }


        /// <summary>
        /// Behavior builder used by GridSettings, SingleSelectGrid, SelectGrid and GetGridSettings.
        /// Single-select grids get a visible checkbox column and one-row selection only. Other
        /// grids get the customization window, group panel, filter row and optional multi-select
        /// checkboxes. Both get paging with the page size from settingOptions and a filter row mode
        /// read from configuration.
        /// </summary>
        static GridViewSettings ConfiguerGridBehavior(WFM.CommonHelper.Helperclasses.UiHelper Ui, bool showRowCheckbox = false, bool singleSelect = false,
            bool showFilter = true)
        {
            GridViewSettings settings = new GridViewSettings();
            IDictionary<string, object> RouteValues = Ui.GetRouteValues();
            settings.CallbackRouteValues = RouteValues;
            settings.CommandColumn.Visible = false;
            if (singleSelect)
            {
                settings.CommandColumn.Visible = true;
                settings.SettingsBehavior.AllowSelectByRowClick = true;
                settings.SettingsBehavior.AllowSelectSingleRowOnly = true;
                settings.CommandColumn.ShowSelectCheckbox = true;
            }
            else
            {
                settings.SettingsBehavior.EnableCustomizationWindow = true;
                settings.Settings.ShowGroupPanel = true;
                if (showRowCheckbox)
                {
                    settings.CommandColumn.Visible = showRowCheckbox;
                    settings.CommandColumn.ShowSelectCheckbox = showRowCheckbox;

                    // Select-all covers all pages only when no filter values or search text are
                    // posted. Otherwise it is limited to the current page.
                    bool isFilterOrSearchApplied = IsFilterOrSearchApplied(Ui);

                    settings.CommandColumn.SelectAllCheckboxMode = isFilterOrSearchApplied ?
                         GridViewSelectAllCheckBoxMode.Page : GridViewSelectAllCheckBoxMode.AllPages;
                }

                settings.Settings.ShowGroupButtons = true;
                settings.Settings.ShowHeaderFilterButton = false;
                // This branch runs only when singleSelect is false, so the filter row and its menu
                // are always shown here.
                settings.Settings.ShowFilterRow = !singleSelect;
                settings.Settings.ShowFilterRowMenu = !singleSelect;
                settings.Settings.ShowFilterBar = showFilter ? GridViewStatusBarMode.Visible : GridViewStatusBarMode.Hidden;
                settings.Settings.ShowTitlePanel = true;
                settings.Settings.ShowHeaderFilterButton = showFilter;

            }
            settings.SettingsPager.Visible = true;
            settings.SettingsPager.PageSize = settingOptions.GridPageCount;

            // Auto is the fallback. The app setting GridViewFilterRowMode holds an integer cast
            // straight to the enum, so "1" selects the member numbered 1. A missing key throws at
            // ToString and a non-numeric value throws at int.Parse; both are swallowed and leave
            // Auto.
            settings.SettingsBehavior.FilterRowMode = GridViewFilterRowMode.Auto;
            try
            {
                string filterMode = ConfigurationManager.AppSettings["GridViewFilterRowMode"].ToString();
                if (!string.IsNullOrEmpty(filterMode))
                {
                    int mode = int.Parse(filterMode);
                    settings.SettingsBehavior.FilterRowMode = (GridViewFilterRowMode)mode;
                }
            }
            catch
            {

            }



            return settings;
        }

        /// <summary>
        /// Assigns the fixed CSS classes that the grid stylesheet and client script rely on. The
        /// loading panel shows on the status bar with no image and empty text.
        /// </summary>
        static void GetStyleSettings(WFM.CommonHelper.Helperclasses.UiHelper uIhlper, GridViewSettings settings, bool showRowCheckbox = false)
        {
            settings.ControlStyle.CssClass = "grid grid-table";
            settings.Styles.Table.CssClass = "grid-table";
            settings.Styles.Header.CssClass = "grid-column-header";
            settings.Styles.Cell.CssClass = "grid-cell";
            settings.Styles.InlineEditCell.CssClass = "icon-small icon-grid-edit";
            settings.Styles.CommandColumn.CssClass = "grid-command-cell";
            settings.Styles.SelectedRow.CssClass = "selected";
            settings.Styles.GroupPanel.CssClass = "grid-group-panel";
            settings.Styles.GroupRow.CssClass = "grid-group-row";
            settings.Styles.TitlePanel.CssClass = "grid-toolbar";
            settings.Styles.FilterRow.CssClass = "grid-filter-row ignore-changes";
            settings.Styles.FilterCell.CssClass = "grid-filter-cell";
            settings.Styles.EmptyDataRow.CssClass = "grid-empty-row";
            settings.Styles.LoadingPanel.CssClass = "grid-loading-panel";
            settings.SettingsLoadingPanel.Mode = GridViewLoadingPanelMode.ShowOnStatusBar;
            settings.SettingsLoadingPanel.ShowImage = false;
            settings.SettingsLoadingPanel.Text = "";
            settings.Styles.LoadingDiv.CssClass = "grid-legacy-loading-div";
            settings.Styles.Footer.CssClass = "grid-footer";
            settings.Styles.GroupFooter.CssClass = "grid-groupfooter";
            settings.Styles.DetailRow.CssClass = "grid-detail-row";
        }

        /// <summary>
        /// Replaces the column's cell rendering with the partial view named by the metadata value
        /// template. The partial gets the row object as its model, plus the cell's value, the row's
        /// visible index and the property name, and its output is written straight to the view's
        /// writer.
        /// </summary>
        private static void ConfiguerItemTemplate(WFM.CommonHelper.Helperclasses.UiHelper Ui, MVCxGridViewColumn column, ModelMetadata columnProperty, string partialViewName)
        {
            column.SetDataItemTemplateContent(container =>
            {
                object rowObject = container.Grid.GetRow(container.VisibleIndex);
                object CellValue = DataBinder.Eval(container.DataItem, container.Column.FieldName);
                Ui.Html.ViewContext.Writer.Write(Ui.PartialWithParams(partialViewName, rowObject, new { CellValue = DataBinder.Eval(container.DataItem, columnProperty.PropertyName), rowVisibleIndex = container.VisibleIndex, propertyName = columnProperty.PropertyName }));
            });
        }

        /// <summary>
        /// Adds one grid column per metadata entry, in metadata order. Link properties go to
        /// ConfiguerLinkColumn; other primary-key properties get no column; grouped properties get
        /// increasing group indexes; optional and internal flags control visibility; value
        /// templates replace cell rendering. The last property marked as a name field is recorded
        /// in settingOptions.NameField.
        /// </summary>
        public static void ConfiguerColumns(WFM.CommonHelper.Helperclasses.UiHelper Ui, MVCxGridViewColumnCollection gridcolumns, IEnumerable<ModelMetadata> columns, object Model)
        {
            int groupindex = 0;
            foreach (ModelMetadata columnProperty in columns)
            {
                // The caption comes from metadata, or from UnlocalizedResources looked up by
                // property name. "{br}" becomes a space in the plain caption and a line break in
                // the header template, so "Start{br}Date" gives the caption "Start Date" and the
                // header "Start<br/>Date".
                string diplayName = columnProperty.DisplayName ?? new UnlocalizedResources().GetResourceString(columnProperty.PropertyName);
                string columnName = !string.IsNullOrEmpty(diplayName) ? diplayName.Replace("{br}", " ") : "";
                string columnCaption = !string.IsNullOrEmpty(diplayName) ? diplayName.Replace("{br}", "<br/>") : "";

                if (columnProperty.IsName())
                {
                    // Stored in the options that go to the client as cp_options, and used by
                    // SelectGrid as the key of each row's clientData pair.
                    settingOptions.NameField = columnProperty.PropertyName;
                }

                // The link check comes before the primary-key check, so a primary-key property
                // marked as a link still gets a column.
                if (columnProperty.IsLink())
                {
                    ConfiguerLinkColumn(Ui, gridcolumns, columnProperty, diplayName);
                }
                else
                {
                    if (!columnProperty.IsPrimaryKeyProperty())
                    {
                        if (columnProperty.HasGroupBy())
                        {
                            gridcolumns.Add(column =>
                            {
                                column.FieldName = columnProperty.PropertyName;
                                column.Caption = columnName;
                                column.SetHeaderCaptionTemplateContent(template =>
                                {
                                    Ui.WriteUnsafe(columnCaption);
                                });

                                // Optional columns start hidden but can be turned on from the
                                // customization window.
                                if (columnProperty.IsOptionalField())
                                {
                                    column.Visible = false;
                                    column.ShowInCustomizationForm = true;
                                }
                                // Checked after the optional flag, so a grouped internal column
                                // stays hidden and out of the customization window even when it is
                                // also optional.
                                if (columnProperty.IsInternal())
                                {
                                    column.Visible = false;
                                    column.ShowInCustomizationForm = false;
                                }
                                // Grouped columns get group indexes in the order they appear: the
                                // first 0, the second 1, and so on.
                                column.GroupIndex = groupindex++;
                                var ValueTemplate = columnProperty.GetValueTemplate();
                                // Use Column Template
                                if (!string.IsNullOrEmpty(ValueTemplate))
                                {
                                    ConfiguerItemTemplate(Ui, column, columnProperty, ValueTemplate);
                                    // With a value template, sorting and filtering follow the
                                    // metadata flags; SetColumnSorting then adds the initial sort
                                    // and can only switch them off.
                                    ShowSortAndFilter(columnProperty, column);
                                }
                                SetColumnSorting(columnProperty, column);
                            });
                        }
                        else
                        {
                                gridcolumns.Add(column =>
                                {
                                    // In the non-grouped path, an internal column is hidden but
                                    // still listed in the customization window, unlike the grouped
                                    // path above.
                                    if (columnProperty.IsInternal())
                                    {
                                        column.Visible = false;
                                        column.ShowInCustomizationForm = true;
                                    }
                                    column.FieldName = columnProperty.PropertyName;
                                    column.Caption = columnName;
                                    // The type's short name is compared, so only DateTime matches;
                                    // DateTime? has the name "Nullable`1" and keeps default
                                    // rendering.
                                    if (typeof(DateTime).Name == columnProperty.ModelType.Name)
                                    {
                                        column.PropertiesEdit.DisplayFormatString = "g";
                                        column.ColumnType = MVCxGridViewColumnType.DateEdit;
                                        // The date column shows the value's ToString output
                                        // through this template, not the "g" display format set on
                                        // its edit properties.
                                        column.SetDataItemTemplateContent(c =>
                                        {
                                            object cellValue = DataBinder.Eval(c.DataItem, columnProperty.PropertyName);
                                            Ui.WriteUnsafe(cellValue.ToString());
                                        });
                                    }

                                    column.SetHeaderCaptionTemplateContent(template =>
                                    {
                                        Ui.WriteUnsafe(columnCaption);
                                    });

                                    if (columnProperty.IsOptionalField())
                                    {
                                        column.Visible = false;
                                        column.ShowInCustomizationForm = true;
                                    }

                                    var ValueTemplate = columnProperty.GetValueTemplate();
                                    // Use Column Template
                                    if (!string.IsNullOrEmpty(ValueTemplate))
                                    {
                                        ConfiguerItemTemplate(Ui, column, columnProperty, ValueTemplate);
                                        ShowSortAndFilter(columnProperty, column);
                                    }
                                    SetColumnSorting(columnProperty, column);
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the metadata's show-filter and show-sorting flags into DevExpress tri-state
        /// settings, setting each explicitly to True or False. The filter-control entry follows the
        /// auto-filter setting.
        /// </summary>
        private static void ShowSortAndFilter(ModelMetadata columnProperty, MVCxGridViewColumn column)
        {
            bool showFilter = columnProperty.GetShowFilter();
            bool showSorting = columnProperty.GetShowSorting();

            column.Settings.AllowAutoFilter = showFilter ? DefaultBoolean.True : DefaultBoolean.False;
            column.Settings.AllowHeaderFilter = showFilter ? DefaultBoolean.True : DefaultBoolean.False;

            column.Settings.AllowSort = showSorting ? DefaultBoolean.True : DefaultBoolean.False;
            column.Settings.ShowInFilterControl = column.Settings.AllowAutoFilter;
        }

        /// <summary>
        /// Applies the metadata's initial sort index and direction when the property has a sort.
        /// For example, a sort index of 0 with ascending false makes it the first sort column,
        /// descending. It can then only switch sorting or the auto filter off, never on.
        /// </summary>
        private static void SetColumnSorting(ModelMetadata columnProperty, MVCxGridViewColumn column)
        {
            if (columnProperty.HasSortBy())
            {
                column.SortIndex = columnProperty.GetSortIndex();
                if (columnProperty.IsSortAscending())
                {
                    column.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                }
                else
                {
                    column.SortOrder = DevExpress.Data.ColumnSortOrder.Descending;
                }
            }

            if (!columnProperty.GetShowSorting())
            {
                column.Settings.AllowSort = DefaultBoolean.False;
            }

            if (!columnProperty.GetShowFilter())
            {
                column.Settings.AllowAutoFilter = DefaultBoolean.False;
            }
        }

        private static void ConfiguerLinkColumn(WFM.CommonHelper.Helperclasses.UiHelper ui, MVCxGridViewColumnCollection gridcolumns, ModelMetadata columnProperty, string displayName)
        {
            HtmlHelper html = ui.Html;
            // The link column's group index is one more than the grid's current group count when
            // the collection already has columns and a grid, so the first grouped link column gets
            // 1.
            int groupindex = (gridcolumns.Count > 0 && gridcolumns.Grid != null ? gridcolumns.Grid.GroupCount : 0);
            string columnName = !string.IsNullOrEmpty(displayName) ? displayName.Replace("{br}", " ") : "";
            string columnCaption = !string.IsNullOrEmpty(displayName) ? displayName.Replace("{br}", "<br>") : "";
            gridcolumns.Add(columns =>
            {
                columns.FieldName = columnProperty.PropertyName;
                columns.Caption = columnName;
                columns.SetHeaderCaptionTemplateContent(template =>
                {
                    ui.WriteUnsafe(columnCaption);
                });
                if (columnProperty.HasGroupBy())
                {
                    columns.GroupIndex = groupindex + 1;
                }
                if (columnProperty.IsOptionalField())
                {
                    columns.Visible = false;
                    columns.ShowInCustomizationForm = true;
                }

                SetColumnSorting(columnProperty, columns);

                var ValueTemplate = columnProperty.GetValueTemplate();
                // Use Column Template
                if (!string.IsNullOrEmpty(ValueTemplate))
                {
                    ConfiguerItemTemplate(ui, columns, columnProperty, ValueTemplate);
                    // A value template wins over link rendering; the column then shows the partial
                    // view instead of an anchor.
                    return;
                }

                // Render Link
                columns.SetDataItemTemplateContent(c =>
                {
                    // Per-row metadata lets each IViewModel row choose its own link action,
                    // controller and id fields.
                    ModelMetadata rowMetadata = GetRowModelMetadata(c);
                    //in case of dynamic columns no row meta data is created, need to use column metadata
                    if (rowMetadata == null)
                    {
                        rowMetadata = columnProperty;
                    }

                    // Only string cell values are used as link text; any other type becomes null,
                    // and the ActionLink branch then shows "-".
                    string value = DataBinder.Eval(c.DataItem, rowMetadata.PropertyName) as string;

                    string id = string.Empty;
                    string id2 = string.Empty;
                    string lineIDField = rowMetadata.GetLinkIDField();
                    string lineIDField2 = rowMetadata.GetLinkIDField2();

                    if (!string.IsNullOrEmpty(lineIDField))
                    {
                        // The link id comes from the metadata's link id field, or from the key
                        // property when none is set. A null value becomes an empty string.
                        id = (DataBinder.Eval(c.DataItem, lineIDField) ?? string.Empty).ToString();
                    }
                    else
                    {
                        id = (DataBinder.Eval(c.DataItem, columnProperty.GetKeyProperty()) ?? string.Empty).ToString();
                    }

                    if (!string.IsNullOrEmpty(lineIDField2))
                    {
                        id2 = (DataBinder.Eval(c.DataItem, lineIDField2) ?? string.Empty).ToString();
                    }
                    else
                    {
                        id2 = string.Empty;
                    }
                    string action = rowMetadata.GetLinkAction();
                    string controller = rowMetadata.GetLinkController();
                    var routeValues = new RouteValueDictionary();
                    // "id" is always in the route values, even when empty; "id2" is added only
                    // when non-empty.
                    routeValues["id"] = id;
                    if (!string.IsNullOrEmpty(id2))
                    {
                        routeValues["id2"] = id2;
                    }

                    // For "RedirectToAspx", the controller string is a format pattern whose {0}
                    // receives the id, so "Page.aspx?id={0}" with id "42" gives href
                    // "Page.aspx?id=42". The onclick opens it in a sized popup window and returns
                    // false to cancel normal navigation. SetInnerText HTML-encodes the text.
                    if (action == "RedirectToAspx")
                    {
                        TagBuilder linkTag = new TagBuilder("a");
                        linkTag.MergeAttribute("href", string.Format(controller, id));
                        linkTag.AddAttribute("onclick", "window.open(this.href, '_blank', 'toolbar=no, location=yes,directories=no, status=yes, menubar=no, scrollbars=yes, resizable=yes, copyhistory=yes, width=800, height=400');return false;");
                        linkTag.SetInnerText(value);
                        ui.Write(linkTag);
                    }
                    else
                    {
                        // Otherwise a normal MVC action link is built from action, controller and
                        // the id route values. Empty or whitespace text is shown as "-" so the
                        // cell still has a clickable link.
                        MvcHtmlString linkHtml = html.ActionLink(string.IsNullOrWhiteSpace(value) ? "-" : value, action, controller, routeValues, null);
                        ui.Write(linkHtml);
                    }
                });
            });
        }

        /// <summary>
        /// Configure Client Events and defalutmethod for script files
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="settings"></param>
        private static void ConfiguerClientEvents(WFM.CommonHelper.Helperclasses.UiHelper ui, GridViewSettings settings, Dictionary<string, string> clientSideFunctions = null)
        {
            // Each grid event first calls its GridCore handler, then any caller script registered
            // under the matching key, matched with the dictionary's own comparer. For example,
            // {"Init":"myInit(s,e);"} makes the init script "GridCore.onInit(s,e);myInit(s,e);".
            // Sorting and grouping always call only GridCore.
            string initFunc = "GridCore.onInit(s,e);";
            string endCallback = "GridCore.onEndCallback(s,e);";
            string beginCallback = "GridCore.onBeginCallBack(s,e);";
            string customizationClose = "GridCore.onCustomizationWindowCloseUp(s, e);";
            string selectedChange = "GridCore.selectionChanged(s,e);";
            string rowClick = "GridCore.RowClick(s,e);";
            if (clientSideFunctions != null)
            {
                initFunc += clientSideFunctions.ContainsKey("Init") ? clientSideFunctions["Init"] : "";
                endCallback += clientSideFunctions.ContainsKey("EndCallback") ? clientSideFunctions["EndCallback"] : "";
                beginCallback += clientSideFunctions.ContainsKey("BeginCallback") ? clientSideFunctions["BeginCallback"] : "";
                customizationClose += clientSideFunctions.ContainsKey("CustomizationWindowCloseUp") ? clientSideFunctions["CustomizationWindowCloseUp"] : "";
                selectedChange += clientSideFunctions.ContainsKey("SelectionChanged") ? clientSideFunctions["SelectionChanged"] : "";
                rowClick += clientSideFunctions.ContainsKey("RowClick") ? clientSideFunctions["RowClick"] : "";
            }
            settings.ClientSideEvents.Init = ui.HookScriptEventDevExpress(initFunc);
            settings.ClientSideEvents.ColumnSorting = ui.HookScriptEventDevExpress("GridCore.onBeginSort(s,e);");
            settings.ClientSideEvents.EndCallback = ui.HookScriptEventDevExpress(endCallback);
            settings.ClientSideEvents.BeginCallback = ui.HookScriptEventDevExpress(beginCallback);
            settings.ClientSideEvents.CustomizationWindowCloseUp = ui.HookScriptEventDevExpress(customizationClose);
            settings.ClientSideEvents.ColumnGrouping = ui.HookScriptEventDevExpress("GridCore.onGroupColumn(s, e);");
            settings.ClientSideEvents.RowClick = ui.HookScriptEventDevExpress(rowClick);
        }

        /// <summary>
        /// Check Whether Grid has Filter or Search Applied.
        /// </summary>
        /// <param name="Ui"></param>
        /// <returns></returns>
        static bool IsFilterOrSearchApplied(WFM.CommonHelper.Helperclasses.UiHelper Ui)
        {
            bool result = false;

            //Filter*
            if (Ui.GetForm()["DXMVCEditorsValues"] != null)
            {
                // DXMVCEditorsValues is JSON of editor values posted by the DevExpress editors.
                // Any entry with a non-null value counts as a filter, so {"col":null} gives false
                // and {"col":"a"} gives true. JSON that fails to parse is treated as no filter.
                string filterCollection = Ui.GetForm()["DXMVCEditorsValues"].ToString();
                IDictionary<string, object> columns = null;
                try
                {
                    columns = (IDictionary<string, object>)Conversion.FromJSON(filterCollection, typeof(IDictionary<string, object>), true);
                }
                catch { }


                if (columns != null)
                {
                    result = columns.Where(m => m.Value != null).ToList().Count > 0 ? true : false;
                }
                else
                {
                    result = false;
                }
            }

            //Search Text
            if (result == false)
            {
                // A non-empty posted searchText also counts as applied.
                result = string.IsNullOrEmpty(Ui.GetForm()["searchText"]) ? false : true;
            }

            else if (result == false && Ui.GetForm()["cp_grouped"] != null)
            {
                result = Ui.GetForm()["cp_grouped"] == "True" ? true : false; ;
            }
            return result;
        }

        /// <summary>
        /// Wires the server-side grid events that run during rendering and callbacks.
        /// CustomJSProperties sends the options, selected keys, key field, sort column and filter
        /// back to the client. HtmlRowPrepared attaches each row's data as JSON.
        /// BeforeGetCallbackResult and DataBound restore the selection, and callbacks also handle
        /// grid reset. When persistFilter is set, it finally hooks up per-user layout persistence.
        /// </summary>
        private static void ConfiguerPreRender(WFM.CommonHelper.Helperclasses.UiHelper ui, GridViewSettings settings, string selectedKeysControl = null,
            string[] SelectedKeys = null, bool persistFilter = true)
        {
            // Caller keys are used only when no keys were posted or restored, so posted selections
            // take precedence.
            if (string.IsNullOrEmpty(settingOptions.SelectedKeys) && SelectedKeys != null)
            {
                settingOptions.SelectedKeys = string.Join(WFMHelper_Grid.c_StringListDelimiter, SelectedKeys);
            }
            // Customproperties are used to send additional parameter's during callback
            settings.CustomJSProperties = delegate (object source, ASPxGridViewClientJSPropertiesEventArgs eventArgs)
            {
                // Runs when the grid renders. Everything written to eventArgs.Properties reaches
                // the client and comes back on the next callback as form fields read by
                // ConfiguerGridSettings, GetKeyField and WFMGrid.
                MVCxGridView grid = (MVCxGridView)source;
                DevExpress.Web.Rendering.GridViewHtmlTable maintable = (GridViewHtmlTable)grid.FindControl("DXMainTable"); // FindControl uses id to find table any time you change this this needs update when id changes.
                if (string.IsNullOrEmpty(settingOptions.SelectedKeys))
                {
                    settingOptions.SelectedKeys = string.Empty;
                }
                // From here on TotalRecords holds the filtered visible row count instead of the
                // full collection count.
                TotalRecords = grid.VisibleRowCount;
                eventArgs.Properties["cpVisibleRowCount"] = grid.VisibleRowCount;
                maintable.Attributes.Add("data-selectedkeys", settingOptions.SelectedKeys);
                // A null control name is sent as an empty string, both as a custom property and as
                // the data-selectedkeyscontrol attribute on the main table.
                if (selectedKeysControl == null)
                {
                    selectedKeysControl = string.Empty;
                    eventArgs.Properties["cp_SelectedKeyscntrol"] = selectedKeysControl;
                }
                else
                {
                    eventArgs.Properties["cp_SelectedKeyscntrol"] = selectedKeysControl;
                }

                maintable.Attributes.Add("data-selectedkeyscontrol", selectedKeysControl);

                if (searchGridoptions != null)
                {
                    if (string.IsNullOrEmpty(searchGridoptions.ValueField))
                    {
                        searchGridoptions.ValueField = string.Empty;
                    }
                    // The lookup's value field is exposed on the main table for the client
                    // selection script, with null turned into empty.
                    maintable.Attributes.Add("data-selectedfield", searchGridoptions.ValueField);
                }

                // The group panel is hidden by CSS when grouping is off or the grid is being
                // reset. The filter row is hidden the same way when disabled in the options.
                if (!settingOptions.ShowGroup || settingOptions.ResetGrid)
                {
                    grid.Styles.GroupPanel.CssClass += " hide";
                }
                if (!settingOptions.ShowFilterRow)
                {
                    grid.Styles.FilterRow.CssClass += " hide";
                }
                // The whole options object goes back to the client and returns as cp_options,
                // which keeps page size, name field and flags across callbacks.
                eventArgs.Properties["cp_options"] = Conversion.ToJSON(settingOptions, true);

                eventArgs.Properties["cp_selectedkeys"] = settingOptions.SelectedKeys;

                // Adding Coloum Sort Order  DataSort Direction
                string sortColumn = ui.GetForm()["cp_SortColumn"];
                if (!string.IsNullOrEmpty(sortColumn))
                {
                    eventArgs.Properties["cp_SortColumn"] = sortColumn;
                }

                if (settings.SettingsBehavior.AllowSelectSingleRowOnly)
                {
                    eventArgs.Properties["cp_GridSingleSelect"] = true;
                }
                else
                {
                    eventArgs.Properties["cp_GridSingleSelect"] = false;
                }
                if (!string.IsNullOrEmpty(settings.KeyFieldName))
                {
                    eventArgs.Properties["cp_KeyFieldName"] = settings.KeyFieldName;
                }

                // The grid's current filter expression is echoed both as a custom property and as
                // a filterArgs attribute on the main table.
                if (!string.IsNullOrEmpty(grid.FilterExpression))
                {
                    eventArgs.Properties["cpFilterExpr"] = grid.FilterExpression;
                    maintable.Attributes.Add("filterArgs", grid.FilterExpression);
                }

                // A posted cpFilterExpr is assigned after the current expression has been echoed
                // above.
                if (ui.GetForm()["cpFilterExpr"] != null)
                {
                    grid.FilterExpression = ui.GetForm()["cpFilterExpr"];
                }

                // Reapplies the options' page size to the live grid, so the value coming back from
                // the client takes effect.
                grid.SettingsPager.PageSize = settingOptions.GridPageCount;
            };


            // For each keyed row, reads the values of every configured column's field and builds a
            // fieldName-to-text map, with nulls as empty strings. That map is serialized to JSON
            // and wrapped with the key in a second JSON pair. For key 5 with fields Id and Name
            // holding 5 and null, clientData is
            // {"Key":"5","Value":"{\"Id\":\"5\",\"Name\":\"\"}"}. Two columns with the same field
            // name make Dictionary.Add throw.
            settings.HtmlRowPrepared = new ASPxGridViewTableRowEventHandler(delegate (object source, ASPxGridViewTableRowEventArgs e)
            {
                MVCxGridView GridSource = (MVCxGridView)source;
                if (e.KeyValue != null)
                {
                    IEnumerable<MVCxGridViewColumn> columns = settings.Columns.Cast<MVCxGridViewColumn>();
                    MVCxGridViewColumn item = new MVCxGridViewColumn(); //There is a bug in Resharper that casts to string[] even if the Select isn't the last function call.
                    string[] fieldNames = columns.Select(m => m.FieldName).ToArray();
                    var value = GridSource.GetRowValuesByKeyValue(e.KeyValue, fieldNames);

                    if (value != null)
                    {
                        Dictionary<string, object> NameIdDictionary = new Dictionary<string, object>();
                        if (value is Array)
                        {
                            // With several field names the grid returns an object array in the
                            // same order as fieldNames; a single field returns a plain value and
                            // takes the else branch.
                            object[] arrayItems = (object[])value;
                            for (int i = 0; i < arrayItems.Length; i++)
                            {
                                if (arrayItems[i] == null)
                                {
                                    arrayItems[i] = string.Empty;
                                }
                                NameIdDictionary.Add(fieldNames[i].ToString(), arrayItems[i].ToString());
                            }
                        }
                        else
                        {
                            var valueOBject = (object)value;
                            NameIdDictionary.Add(fieldNames[0].ToString(), valueOBject.ToString());
                        }
                        string jsonSerializedData = new JavaScriptSerializer().Serialize(NameIdDictionary);
                        KeyValuePair<string, string> keyIdPair = new KeyValuePair<string, string>(e.KeyValue.ToString(), jsonSerializedData);
                        e.Row.Attributes.Add("clientData", new JavaScriptSerializer().Serialize(keyIdPair));
                        e.Row.Attributes.Add("KeyValue", e.KeyValue.ToString());
                    }
                }
            });

            // Runs before a callback result is produced. It clears the grid sort when
            // cp_SortColumn is posted so WFMGrid's in-memory order shows, reselects the caller's
            // keys unless unselect-all or the "*" marker is present, applies a reset, and narrows
            // select-all when the grid is filtered or grouped.
            settings.BeforeGetCallbackResult = delegate (object source, EventArgs e)
            {
                MVCxGridView GridSource = (MVCxGridView)source;

                // clear the sort when a sort column is posted
                if (!string.IsNullOrEmpty(ui.GetForm()["cp_SortColumn"]))
                {
                    GridSource.ClearSort();
                }

                // This is the place to retain the saved SelectedKeys instead of settings.selectedkeys instance
                if (HttpContext.Current.Request.Params["cp_gridUnselectAll"] != "1")
                {
                    // A stored SelectedKeys of "*", or a caller array of just ["*"], skips
                    // selecting rows by key.
                    if (settingOptions.SelectedKeys != "*")
                    {
                        if (SelectedKeys != null)
                        {
                            if (!(SelectedKeys.Length == 1 && SelectedKeys[0] == "*"))
                            {
                                foreach (string value in SelectedKeys)
                                {
                                    GridSource.Selection.SelectRowByKey(value);
                                }
                            }
                        }
                    }
                }
                // Grid Reset Behavior ungroups the grid and restores the column visibility
                if (settingOptions.ResetGrid)
                {
                    foreach (var column in GridSource.GetGroupedColumns())
                    {
                        if (GridSource.GroupCount > 0)
                        {
                            GridSource.UnGroup(column);
                        }
                    }

                    foreach (GridViewColumn colmn in settings.Columns)
                    {
                        if (colmn.Visible == false)
                        {
                            var resetColumn = GridSource.AllColumns.Where(m => m.Caption.Equals(colmn.Caption)).FirstOrDefault();
                            if (resetColumn != null)
                            {
                                resetColumn.Visible = false;
                                resetColumn.ShowInCustomizationForm = true;
                            }
                        }
                        else
                        {
                            var resetColumn = GridSource.AllColumns.Where(m => m.Caption.Equals(colmn.Caption)).FirstOrDefault();
                            if (resetColumn != null)
                            {
                                // Configured-visible columns are shown again and removed from the
                                // customization window.
                                resetColumn.Visible = colmn.Visible = true;
                                resetColumn.ShowInCustomizationForm = false;
                            }
                        }
                    }
                    // Reset to unFilter the Grid
                    if (!string.IsNullOrEmpty(GridSource.FilterExpression))
                    {
                        GridSource.FilterExpression = "";
                    }
                }

                // When a filter or grouping is active, select-all is limited to the current page.
                if ((!string.IsNullOrEmpty(GridSource.FilterExpression)) || GridSource.GroupCount > 0)
                {
                    settings.CommandColumn.SelectAllCheckboxMode = GridViewSelectAllCheckBoxMode.Page;
                }
            };

            // Runs after data binding, so the same selection rules as in BeforeGetCallbackResult
            // also apply on the first render, not only on callbacks.
            settings.DataBound = (object source, EventArgs e) =>
            {
                MVCxGridView GridSource = (MVCxGridView)source;

                if (HttpContext.Current.Request.Params["cp_gridUnselectAll"] != "1")
                {
                    if (settingOptions.SelectedKeys != "*")
                    {
                        if (SelectedKeys != null)
                        {
                            if (!(SelectedKeys.Length == 1 && SelectedKeys[0] == "*"))
                            {
                                foreach (string value in SelectedKeys)
                                {
                                    GridSource.Selection.SelectRowByKey(value);
                                }
                            }
                        }
                    }
                }
            };

            settings.ClientSideEvents.SelectionChanged = ui.HookScriptEventDevExpress(@"GridCore.selectionChanged(s,e);");

            //if applicable apply grid persistence from the user session
            string controllerName = ui.GetRouteValues()["controller"].ToString();
            // Both route values must be present, or ToString throws. They form the saved-layout
            // key together with the grid name.
            string actionMehod = ui.GetRouteValues()["action"].ToString();

            if (persistFilter)
            {
                ApplyGridFilters(controllerName, actionMehod, settings,persistFilter);
            }
        }

        /// <summary>
        /// remove grid persistence for a particular grid layout
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="settings"></param>
        private static void ClearGridPersistence(WFM.CommonHelper.Helperclasses.UiHelper ui, GridViewSettings settings, bool persistFilter)
        {
            // Removes the first saved layout whose key matches this grid's controller, action and
            // name, then stores the user object back in the session. Session["User"] must hold a
            // WFMUser whose UserGridSettings is not null.
            string controllerName = ui.GetRouteValues()["controller"].ToString();
            string actionMehod = ui.GetRouteValues()["action"].ToString();

            string gridLayoutKey = GetGridLayoutKey(controllerName, actionMehod, settings);

            WFMUser UserObject = (WFMUser)HttpContext.Current.Session["User"];

            // A default pair, with a null key, means no matching layout was found, and nothing is
            // removed.
            var settingstobeRemoved = UserObject.UserGridSettings.Any() ? UserObject.UserGridSettings.Where(m => m.Key.Equals(gridLayoutKey)).FirstOrDefault() : default(KeyValuePair<string, string>);
            if (!settingstobeRemoved.Equals(default(KeyValuePair<string, string>)))
            {
                var list = UserObject.UserGridSettings.ToList();
                list.Remove(settingstobeRemoved);
                UserObject.UserGridSettings = list;
                HttpContext.Current.Session["User"] = UserObject;
            }
        }
        /// <summary>
        /// Applys the Grid Persistance based on the ActionMethod,Controller and gridname.. 
        /// fetches the Grid Settings From Session object
        /// </summary>
        /// <param name="ControllerName"></param>
        /// <param name="actionMehod"></param>
        /// <param name="settings"></param>
        public static void ApplyGridFilters(string ControllerName, string actionMehod, GridViewSettings settings,bool persistFilter)
        {
            // Attaches a ClientLayout handler that loads and saves this grid's layout string in
            // the user's UserGridSettings list in the session. The key is built when the event
            // fires, so it uses the grid name at that time. Session["User"] must hold a WFMUser.
            if (persistFilter)
            {
                settings.ClientLayout = (s, e) =>
                {
                    string gridLayoutKey = GetGridLayoutKey(ControllerName, actionMehod, settings);

                    WFMUser UserObject = (WFMUser)HttpContext.Current.Session["User"];

                    // A null settings list yields a default pair, which both branches treat as no
                    // saved layout.
                    var keyValuePair = (UserObject.UserGridSettings != null) ? UserObject.UserGridSettings.Where(m =>
                                                m.Key != null && m.Key.Equals(gridLayoutKey)).FirstOrDefault() : default(KeyValuePair<string, string>);
                    switch (e.LayoutMode)
                    {
                        case ClientLayoutMode.Loading:

                            if (!keyValuePair.Equals(default(KeyValuePair<string, string>)))
                            {
                                // The stored layout has double quotes replaced with single quotes
                                // before it is handed to the grid.
                                e.LayoutData = keyValuePair.Value.Replace("\"", "'");
                            }

                            // A layout mentioning grouping limits select-all to the current page,
                            // matching the grouped case in BeforeGetCallbackResult.
                            if (e.LayoutData.Contains("group"))
                            {
                                settings.CommandColumn.SelectAllCheckboxMode = GridViewSelectAllCheckBoxMode.Page;
                            }

                            break;
                        case ClientLayoutMode.Saving:

                            // First save for this key: either start a new list or copy the
                            // existing entries and append the new pair.
                            if (keyValuePair.Equals(default(KeyValuePair<string, string>)))
                            {
                                if (UserObject.UserGridSettings == null)
                                {
                                    var listUserGridNew = new List<KeyValuePair<string, string>>();
                                    listUserGridNew.Add(new KeyValuePair<string, string>(gridLayoutKey, e.LayoutData));
                                    UserObject.UserGridSettings = listUserGridNew;
                                }
                                else
                                {
                                    var list = UserObject.UserGridSettings.ToList();
                                    list.Add(new KeyValuePair<string, string>(gridLayoutKey, e.LayoutData));
                                    UserObject.UserGridSettings = list;
                                }

                                // The user object is written back so the session holds the updated
                                // list.
                                HttpContext.Current.Session["User"] = UserObject;
                            }
                            else
                            {
                                var currentvalue = UserObject.UserGridSettings.Where(mbox => mbox.Key.Equals(gridLayoutKey)).FirstOrDefault();
                                var list = UserObject.UserGridSettings.ToList();
                                // An existing entry is replaced by removing the old pair (matched
                                // on both key and value) and appending the new one, so the updated
                                // layout moves to the end of the list.
                                list.Remove(keyValuePair);
                                list.Add(new KeyValuePair<string, string>(gridLayoutKey, e.LayoutData));
                                UserObject.UserGridSettings = list;
                                HttpContext.Current.Session["User"] = UserObject;
                            }
                            break;
                    }
                };
            }
        }

        /// <summary>
        /// Construct the Grid Layout Key flag
        /// </summary>
        public static string GetGridLayoutKey(string controllerName, string ActionMethod, GridViewSettings settings)
        {
            // For example, controller "Orders", action "Index" and grid name "GridView_Open" give
            // "Orders_Index_GridView_Open". Renaming a grid changes the key, and its earlier saved
            // layout is no longer found.
            return controllerName + "_" + ActionMethod + "_" + settings.Name;
        }
    }
}
