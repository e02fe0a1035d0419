// Stand-in for the DevExpress ASP.NET MVC GridView (commercial, not served): settings, columns, events and a grid
// that renders the bound rows as a plain HTML table (sorted, grouped, paged, with selection and the callers' templates).
// Its pager and column headers are plain links back to the page carrying what the grid's callback posts
// (DXCallbackName, the pager's "PN<page>" argument, WFM's cp_SortColumn), so paging and sorting need no script.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Web.Mvc;
using DevExpress.Web.Rendering;

namespace DevExpress.Web.Rendering
{
    /// <summary>The grid's main table; callers add attributes to it before it renders.</summary>
    public class GridViewHtmlTable : Table { }
}

namespace DevExpress.Web
{
    public class GridViewColumn
    {
        public GridViewColumn() { Visible = true; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public bool ShowInCustomizationForm { get; set; }
    }

    public class GridViewDataColumnSettings
    {
        public DefaultBoolean AllowAutoFilter { get; set; }
        public DefaultBoolean AllowHeaderFilter { get; set; }
        public DefaultBoolean AllowSort { get; set; }
        public DefaultBoolean ShowInFilterControl { get; set; }
    }

    public class EditPropertiesBase
    {
        public string DisplayFormatString { get; set; }
    }

    public class GridViewCommandColumn
    {
        public bool Visible { get; set; }
        public bool ShowSelectCheckbox { get; set; }
        public GridViewSelectAllCheckBoxMode SelectAllCheckboxMode { get; set; }
    }

    public class ASPxGridViewBehaviorSettings
    {
        public bool AllowSelectSingleRowOnly { get; set; }
        public bool AllowSelectByRowClick { get; set; }
        public bool EnableCustomizationWindow { get; set; }
        public GridViewFilterRowMode FilterRowMode { get; set; }
    }

    public class ASPxGridViewSettings
    {
        public bool ShowGroupPanel { get; set; }
        public bool ShowFilterRow { get; set; }
        public bool ShowFilterRowMenu { get; set; }
        public bool ShowGroupButtons { get; set; }
        public bool ShowHeaderFilterButton { get; set; }
        public bool ShowTitlePanel { get; set; }
        public GridViewStatusBarMode ShowFilterBar { get; set; }
    }

    public class ASPxGridViewPagerSettings
    {
        public ASPxGridViewPagerSettings() { Visible = true; PageSize = 10; }
        public bool Visible { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>
    /// Nothing in this file reads these settings, so no loading panel is ever shown, unlike
    /// DevExpress, which shows one while a callback runs.
    /// </summary>
    public class ASPxGridViewLoadingPanelSettings
    {
        public GridViewLoadingPanelMode Mode { get; set; }
        public bool ShowImage { get; set; }
        public string Text { get; set; }
    }

    public class GridViewClientSideEvents : ClientSideEventsBase
    {
        public string Init { get { return Get("Init"); } set { Set("Init", value); } }
        public string BeginCallback { get { return Get("BeginCallback"); } set { Set("BeginCallback", value); } }
        public string EndCallback { get { return Get("EndCallback"); } set { Set("EndCallback", value); } }
        public string SelectionChanged { get { return Get("SelectionChanged"); } set { Set("SelectionChanged", value); } }
        public string ColumnSorting { get { return Get("ColumnSorting"); } set { Set("ColumnSorting", value); } }
        public string ColumnGrouping { get { return Get("ColumnGrouping"); } set { Set("ColumnGrouping", value); } }
        public string CustomizationWindowCloseUp { get { return Get("CustomizationWindowCloseUp"); } set { Set("CustomizationWindowCloseUp", value); } }
        public string RowClick { get { return Get("RowClick"); } set { Set("RowClick", value); } }
    }

    public class GridViewStyles : StylesBase
    {
        public AppearanceStyle Table { get { return Get("Table"); } }
        public AppearanceStyle Header { get { return Get("Header"); } }
        public AppearanceStyle Cell { get { return Get("Cell"); } }
        public AppearanceStyle InlineEditCell { get { return Get("InlineEditCell"); } }
        public AppearanceStyle CommandColumn { get { return Get("CommandColumn"); } }
        public AppearanceStyle SelectedRow { get { return Get("SelectedRow"); } }
        public AppearanceStyle GroupPanel { get { return Get("GroupPanel"); } }
        public AppearanceStyle GroupRow { get { return Get("GroupRow"); } }
        public AppearanceStyle TitlePanel { get { return Get("TitlePanel"); } }
        public AppearanceStyle FilterRow { get { return Get("FilterRow"); } }
        public AppearanceStyle FilterCell { get { return Get("FilterCell"); } }
        public AppearanceStyle EmptyDataRow { get { return Get("EmptyDataRow"); } }
        public AppearanceStyle LoadingPanel { get { return Get("LoadingPanel"); } }
        /// <summary>
        /// Footer, GroupFooter, DetailRow, InlineEditCell, LoadingPanel and LoadingDiv are stored
        /// but never applied here, because no footer, detail row, inline editor or loading panel is
        /// rendered, whereas DevExpress styles those parts with them.
        /// </summary>
        public AppearanceStyle LoadingDiv { get { return Get("LoadingDiv"); } }
        public AppearanceStyle Footer { get { return Get("Footer"); } }
        public AppearanceStyle GroupFooter { get { return Get("GroupFooter"); } }
        public AppearanceStyle DetailRow { get { return Get("DetailRow"); } }
    }

    public class GridViewDataItemTemplateContainer
    {
        internal GridViewDataItemTemplateContainer(MVCxGridView grid, MVCxGridViewColumn column, int visibleIndex)
        {
            Grid = grid; Column = column; VisibleIndex = visibleIndex; DataItem = grid.GetRow(visibleIndex);
        }
        public MVCxGridView Grid { get; private set; }
        public MVCxGridViewColumn Column { get; private set; }
        public int VisibleIndex { get; private set; }
        public object DataItem { get; private set; }
    }

    public class GridViewHeaderTemplateContainer { internal GridViewHeaderTemplateContainer() { } }

    public class GridViewTitleTemplateContainer { internal GridViewTitleTemplateContainer() { } }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        internal ASPxGridViewTableRowEventArgs(TableRow row, object keyValue) { Row = row; KeyValue = keyValue; }
        public TableRow Row { get; private set; }
        public object KeyValue { get; private set; }
    }
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);

    public class ASPxGridViewClientJSPropertiesEventArgs : CustomJSPropertiesEventArgs { }
    public delegate void ASPxGridViewClientJSPropertiesEventHandler(object sender, ASPxGridViewClientJSPropertiesEventArgs e);

    public class ASPxClientLayoutArgs : EventArgs
    {
        public ASPxClientLayoutArgs(ClientLayoutMode mode, string layoutData) { LayoutMode = mode; LayoutData = layoutData; }
        public ClientLayoutMode LayoutMode { get; private set; }
        public string LayoutData { get; set; }
    }
    public delegate void ASPxClientLayoutHandler(object sender, ASPxClientLayoutArgs e);

    /// <summary>Selected rows of a grid, by key.</summary>
    public class GridViewSelection
    {
        private readonly HashSet<string> m_Keys = new HashSet<string>();
        public void SelectRowByKey(object key) { if (key != null) m_Keys.Add(key.ToString()); }
        internal bool IsRowSelectedByKey(object key) { return key != null && m_Keys.Contains(key.ToString()); }
    }
}

namespace DevExpress.Web.Mvc
{
    public enum MVCxGridViewColumnType { DateEdit }

    public class MVCxGridViewColumn : GridViewColumn
    {
        private readonly GridViewDataColumnSettings m_Settings = new GridViewDataColumnSettings();
        private readonly EditPropertiesBase m_PropertiesEdit = new EditPropertiesBase();
        public MVCxGridViewColumn() { GroupIndex = -1; SortIndex = -1; }
        public string FieldName { get; set; }
        public int GroupIndex { get; set; }
        public int SortIndex { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
        public MVCxGridViewColumnType ColumnType { get; set; }
        public GridViewDataColumnSettings Settings { get { return m_Settings; } }
        public EditPropertiesBase PropertiesEdit { get { return m_PropertiesEdit; } }
        internal Action<GridViewDataItemTemplateContainer> DataItemTemplate { get; private set; }
        internal Action<GridViewHeaderTemplateContainer> HeaderCaptionTemplate { get; private set; }
        public void SetDataItemTemplateContent(Action<GridViewDataItemTemplateContainer> contentMethod) { DataItemTemplate = contentMethod; }
        public void SetHeaderCaptionTemplateContent(Action<GridViewHeaderTemplateContainer> contentMethod) { HeaderCaptionTemplate = contentMethod; }
    }

    public class MVCxGridViewColumnCollection : IEnumerable<MVCxGridViewColumn>
    {
        private readonly List<MVCxGridViewColumn> m_Columns = new List<MVCxGridViewColumn>();
        public int Count { get { return m_Columns.Count; } }
        /// <summary>The grid the columns belong to; set while the grid renders.</summary>
        public MVCxGridView Grid { get; internal set; }

        public MVCxGridViewColumn Add(Action<MVCxGridViewColumn> method)
        {
            var column = new MVCxGridViewColumn();
            if (method != null) method(column);
            m_Columns.Add(column);
            return column;
        }

        public MVCxGridViewColumn Add(string fieldName) { return Add(c => { c.FieldName = fieldName; c.Caption = fieldName; }); }
        public IEnumerator<MVCxGridViewColumn> GetEnumerator() { return m_Columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GridViewSettings : SettingsBase
    {
        private readonly MVCxGridViewColumnCollection m_Columns = new MVCxGridViewColumnCollection();
        private readonly GridViewCommandColumn m_CommandColumn = new GridViewCommandColumn();
        private readonly ASPxGridViewBehaviorSettings m_Behavior = new ASPxGridViewBehaviorSettings();
        private readonly ASPxGridViewSettings m_Settings = new ASPxGridViewSettings();
        private readonly ASPxGridViewPagerSettings m_Pager = new ASPxGridViewPagerSettings();
        private readonly ASPxGridViewLoadingPanelSettings m_Loading = new ASPxGridViewLoadingPanelSettings();
        private readonly GridViewClientSideEvents m_Events = new GridViewClientSideEvents();
        private readonly GridViewStyles m_Styles = new GridViewStyles();

        public string KeyFieldName { get; set; }
        public MVCxGridViewColumnCollection Columns { get { return m_Columns; } }
        public GridViewCommandColumn CommandColumn { get { return m_CommandColumn; } }
        public ASPxGridViewBehaviorSettings SettingsBehavior { get { return m_Behavior; } }
        public ASPxGridViewSettings Settings { get { return m_Settings; } }
        public ASPxGridViewPagerSettings SettingsPager { get { return m_Pager; } }
        public ASPxGridViewLoadingPanelSettings SettingsLoadingPanel { get { return m_Loading; } }
        public GridViewClientSideEvents ClientSideEvents { get { return m_Events; } }
        public GridViewStyles Styles { get { return m_Styles; } }

        public ASPxGridViewTableRowEventHandler HtmlRowPrepared { get; set; }
        public ASPxGridViewClientJSPropertiesEventHandler CustomJSProperties { get; set; }
        public ASPxClientLayoutHandler ClientLayout { get; set; }
        public EventHandler BeforeGetCallbackResult { get; set; }
        public EventHandler DataBound { get; set; }

        internal Action<GridViewTitleTemplateContainer> TitlePanelTemplate { get; private set; }
        public void SetTitlePanelTemplateContent(Action<GridViewTitleTemplateContainer> contentMethod) { TitlePanelTemplate = contentMethod; }

        /// <summary>Exports the visible columns of the rows as comma separated values.</summary>
        public ActionResult ExportToCsv(object data, string fileName)
        {
            var grid = new MVCxGridView(this, data);
            var cols = grid.VisibleDataColumns().ToList();
            var sb = new StringBuilder();
            Func<object, string> q = v => "\"" + Convert.ToString(v).Replace("\"", "\"\"") + "\"";
            sb.AppendLine(string.Join(",", cols.Select(c => q(c.Caption ?? c.FieldName))));
            for (int i = 0; i < grid.VisibleRowCount; i++)
                sb.AppendLine(string.Join(",", cols.Select(c => q(grid.GetValue(grid.GetRow(i), c.FieldName)))));
            return new FileContentResult(Encoding.UTF8.GetBytes(sb.ToString()), "text/csv") { FileDownloadName = fileName };
        }

        /// <summary>Exports the visible columns of the rows as an RTF table.</summary>
        public ActionResult ExportToRtf(object data, string fileName)
        {
            var grid = new MVCxGridView(this, data);
            var cols = grid.VisibleDataColumns().ToList();
            Func<object, string> esc = v => Convert.ToString(v).Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
            var sb = new StringBuilder("{\\rtf1\\ansi ");
            Action<IEnumerable<object>> row = vals =>
            {
                sb.Append("\\trowd");
                for (int i = 1; i <= cols.Count; i++) sb.Append("\\cellx").Append(i * 2000);
                foreach (var v in vals) sb.Append(" ").Append(esc(v)).Append("\\cell");
                sb.Append("\\row ");
            };
            row(cols.Select(c => (object)(c.Caption ?? c.FieldName)));
            for (int i = 0; i < grid.VisibleRowCount; i++) { var item = grid.GetRow(i); row(cols.Select(c => grid.GetValue(item, c.FieldName))); }
            sb.Append("}");
            // Encoding.ASCII turns every non-ASCII character into '?', and each cell gets a fixed
            // width of 2000 twips; the DevExpress RTF export keeps such text and sizes its columns
            // itself.
            return new FileContentResult(Encoding.ASCII.GetBytes(sb.ToString()), "application/rtf") { FileDownloadName = fileName };
        }

        /// <summary>
        /// Both methods throw NotSupportedException, whereas the DevExpress grid export produces a
        /// PDF or XLSX file.
        /// </summary>
        public ActionResult ExportToPdf(object data, string fileName) { throw new NotSupportedException("PDF export is not available in the DevExpress stand-in."); }
        public ActionResult ExportToXlsx(object data, string fileName) { throw new NotSupportedException("XLSX export is not available in the DevExpress stand-in."); }
    }

    /// <summary>The grid at render time: the bound rows in display order, selection, grouping, and the main table.</summary>
    public class MVCxGridView
    {
        private readonly GridViewSettings m_Settings;
        private readonly List<object> m_Data;
        private readonly GridViewHtmlTable m_MainTable = new GridViewHtmlTable();
        private readonly GridViewSelection m_Selection = new GridViewSelection();
        private List<object> m_Ordered;

        internal MVCxGridView(GridViewSettings settings, object data)
        {
            m_Settings = settings;
            m_Data = ToRows(data);
            settings.Columns.Grid = this;
        }

        internal static List<object> ToRows(object data)
        {
            if (data is DataSet) data = ((DataSet)data).Tables.Count > 0 ? ((DataSet)data).Tables[0] : null;
            if (data is DataTable) data = ((DataTable)data).DefaultView;
            var list = new List<object>();
            if (data is IEnumerable && !(data is string)) foreach (var o in (IEnumerable)data) list.Add(o);
            return list;
        }

        public GridViewStyles Styles { get { return m_Settings.Styles; } }
        public ASPxGridViewPagerSettings SettingsPager { get { return m_Settings.SettingsPager; } }
        public GridViewSelection Selection { get { return m_Selection; } }
        internal string KeyFieldName { get { return m_Settings.KeyFieldName; } }
        /// <summary>
        /// The value is only copied into a data-filter attribute when the grid renders, and the
        /// rows are never filtered by it, unlike DevExpress, which shows only the rows that match
        /// the filter expression.
        /// </summary>
        public string FilterExpression { get; set; }
        internal int PageIndex { get; set; }
        public IEnumerable<GridViewColumn> AllColumns { get { return m_Settings.Columns.Cast<GridViewColumn>(); } }
        public int VisibleRowCount { get { return Ordered.Count; } }
        public int GroupCount { get { return GetGroupedColumns().Count; } }

        public List<MVCxGridViewColumn> GetGroupedColumns()
        {
            return m_Settings.Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
        }

        public void UnGroup(GridViewColumn column)
        {
            var c = column as MVCxGridViewColumn;
            if (c != null) { c.GroupIndex = -1; m_Ordered = null; }
        }

        public void ClearSort()
        {
            foreach (var c in m_Settings.Columns) { c.SortIndex = -1; c.SortOrder = ColumnSortOrder.None; }
            m_Ordered = null;
        }

        /// <summary>
        /// Only "DXMainTable" is found, and any other id gives null, unlike DevExpress, which
        /// searches the grid's child controls for the id.
        /// </summary>
        public Control FindControl(string id) { return id == "DXMainTable" ? m_MainTable : null; }

        public object GetRow(int visibleIndex) { return visibleIndex >= 0 && visibleIndex < Ordered.Count ? Ordered[visibleIndex] : null; }

        /// <summary>The row's key; a key of several fields ("A;B") gives their values joined by '|'.</summary>
        internal object GetRowKey(object row)
        {
            if (string.IsNullOrEmpty(KeyFieldName) || row == null) return null;
            var fields = KeyFieldName.Split(';');
            return fields.Length == 1 ? GetValue(row, fields[0]) : string.Join("|", fields.Select(f => Convert.ToString(GetValue(row, f.Trim()))));
        }

        /// <summary>Values of the named fields of the row with the key: one value for one field, else an array.</summary>
        public object GetRowValuesByKeyValue(object keyValue, params string[] fieldNames)
        {
            string key = Convert.ToString(keyValue);
            object row = m_Data.FirstOrDefault(r => Convert.ToString(GetRowKey(r)) == key);
            if (row == null) return null;
            if (fieldNames.Length == 1) return GetValue(row, fieldNames[0]);
            return fieldNames.Select(f => GetValue(row, f)).ToArray();
        }

        internal object GetValue(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field)) return null;
            try { return DataBinder.Eval(row, field); } catch (HttpException) { return null; }
        }

        internal IEnumerable<MVCxGridViewColumn> VisibleDataColumns()
        {
            return m_Settings.Columns.Where(c => c.Visible && c.GroupIndex < 0);
        }

        /// <summary>Rows in display order: by the grouped columns, then by the sorted columns.</summary>
        private List<object> Ordered
        {
            get
            {
                if (m_Ordered != null) return m_Ordered;
                var keys = GetGroupedColumns().Select(c => new { c.FieldName, Desc = c.SortOrder == ColumnSortOrder.Descending })
                    .Concat(m_Settings.Columns.Where(c => c.GroupIndex < 0 && c.SortIndex >= 0 && c.SortOrder != ColumnSortOrder.None)
                        .OrderBy(c => c.SortIndex).Select(c => new { c.FieldName, Desc = c.SortOrder == ColumnSortOrder.Descending })).ToList();
                IOrderedEnumerable<object> q = null;
                foreach (var k in keys)
                {
                    var key = k;
                    Func<object, object> sel = r => GetValue(r, key.FieldName);
                    q = q == null ? (key.Desc ? m_Data.OrderByDescending(sel, Comparer<object>.Default) : m_Data.OrderBy(sel, Comparer<object>.Default))
                                  : (key.Desc ? q.ThenByDescending(sel, Comparer<object>.Default) : q.ThenBy(sel, Comparer<object>.Default));
                }
                return m_Ordered = q == null ? m_Data.ToList() : q.ToList();
            }
        }

        /// <summary>The client layout: page, sorted, grouped and hidden columns.</summary>
        internal string SaveLayout()
        {
            var cols = m_Settings.Columns;
            return "page" + PageIndex
                + "|sort" + string.Join(",", cols.Where(c => c.SortIndex >= 0).OrderBy(c => c.SortIndex).Select(c => c.FieldName + ":" + (c.SortOrder == ColumnSortOrder.Descending ? "d" : "a")))
                + (GroupCount > 0 ? "|group" + string.Join(",", GetGroupedColumns().Select(c => c.FieldName)) : "")
                + "|hidden" + string.Join(",", cols.Where(c => !c.Visible).Select(c => c.FieldName));
        }

        internal void LoadLayout(string layout)
        {
            if (string.IsNullOrEmpty(layout)) return;
            foreach (var part in layout.Split('|'))
            {
                Func<string, string[]> items = p => part.Substring(p.Length).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Func<string, MVCxGridViewColumn> col = f => m_Settings.Columns.FirstOrDefault(c => c.FieldName == f);
                int page;
                if (part.StartsWith("page") && int.TryParse(part.Substring(4), out page)) PageIndex = page;
                else if (part.StartsWith("sort"))
                {
                    var sorts = items("sort");
                    if (sorts.Length > 0) foreach (var c in m_Settings.Columns) c.SortIndex = -1;
                    for (int i = 0; i < sorts.Length; i++)
                    {
                        var s = sorts[i].Split(':'); var c = col(s[0]);
                        if (c != null) { c.SortIndex = i; c.SortOrder = s.Length > 1 && s[1] == "d" ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending; }
                    }
                }
                else if (part.StartsWith("group"))
                {
                    var groups = items("group");
                    for (int i = 0; i < groups.Length; i++) { var c = col(groups[i]); if (c != null) c.GroupIndex = i; }
                }
                else if (part.StartsWith("hidden")) foreach (var f in items("hidden")) { var c = col(f); if (c != null) c.Visible = false; }
            }
            m_Ordered = null;
        }

        internal IList<object> PageRows(out int pageCount)
        {
            int size = SettingsPager.Visible && SettingsPager.PageSize > 0 ? SettingsPager.PageSize : Math.Max(1, Ordered.Count);
            pageCount = Math.Max(1, (Ordered.Count + size - 1) / size);
            PageIndex = Math.Min(Math.Max(0, PageIndex), pageCount - 1);
            return Ordered.Skip(PageIndex * size).Take(size).ToList();
        }

        internal int IndexOf(object row) { return Ordered.IndexOf(row); }
        internal TableRow NewRow() { return new TableRow(); }
    }

    public class GridViewExtension : ExtensionBase
    {
        private readonly GridViewSettings m_Settings;
        private object m_Data;

        public GridViewExtension(GridViewSettings settings, HtmlHelper html) : base(html) { m_Settings = settings; }

        public GridViewExtension Bind(object dataObject) { m_Data = dataObject; return this; }

        protected override void Render()
        {
            var s = m_Settings;
            var grid = new MVCxGridView(s, m_Data);
            string name = string.IsNullOrEmpty(s.Name) ? "GridView" : s.Name;
            var layout = new ASPxClientLayoutArgs(ClientLayoutMode.Loading, string.Empty);
            if (s.ClientLayout != null) { s.ClientLayout(grid, layout); grid.LoadLayout(layout.LayoutData); }
            var request = Html.ViewContext.HttpContext.Request;
            string argument = request.Params["DXCallbackArgument"];
            int page;
            if (request.Params["DXCallbackName"] == name && argument != null && argument.StartsWith("PN") && int.TryParse(argument.Substring(2), out page)) grid.PageIndex = page;
            if (s.DataBound != null) s.DataBound(grid, EventArgs.Empty);
            if (s.PreRender != null) s.PreRender(grid, EventArgs.Empty);
            if (DevExpressHelper.IsCallback && s.BeforeGetCallbackResult != null) s.BeforeGetCallbackResult(grid, EventArgs.Empty);
            var jsArgs = new ASPxGridViewClientJSPropertiesEventArgs();
            if (s.CustomJSProperties != null) s.CustomJSProperties(grid, jsArgs);

            var root = Root("div", s, "GridView", "dxgv");
            if (!string.IsNullOrEmpty(s.KeyFieldName)) root.MergeAttribute("data-key-field", s.KeyFieldName);
            // The handlers are only written into this attribute as JSON and nothing here runs
            // them, whereas the DevExpress client-side grid object raises these events.
            root.MergeAttribute("data-client-events", s.ClientSideEvents.ToJson());
            root.MergeAttribute("data-properties", new JavaScriptSerializer().Serialize(jsArgs.Properties));
            if (!string.IsNullOrEmpty(grid.FilterExpression)) root.MergeAttribute("data-filter", grid.FilterExpression);
            Open(root);

            if (s.Settings.ShowTitlePanel && s.TitlePanelTemplate != null)
            {
                var title = Styled("div", s.Styles.TitlePanel);
                Open(title); s.TitlePanelTemplate(new GridViewTitleTemplateContainer()); Close(title);
            }
            var grouped = grid.GetGroupedColumns();
            if (s.Settings.ShowGroupPanel)
            {
                var panel = Styled("div", s.Styles.GroupPanel);
                Open(panel);
                foreach (var g in grouped) { var span = new TagBuilder("span"); span.MergeAttribute("data-field", g.FieldName); span.SetInnerText(g.Caption ?? g.FieldName); Write(span); }
                Close(panel);
            }

            var cols = grid.VisibleDataColumns().ToList();
            bool check = s.CommandColumn.Visible;
            int span2 = cols.Count + (check ? 1 : 0);
            var table = new TagBuilder("table");
            table.MergeAttribute("id", name + "_DXMainTable");
            s.Styles.Table.ApplyTo(table);
            var mainTable = (Table)grid.FindControl("DXMainTable");
            foreach (string key in mainTable.Attributes.Keys) table.MergeAttribute(key, mainTable.Attributes[key], true);
            Open(table);

            var head = Styled("tr", s.Styles.Header);
            Writer.Write("<thead>"); Open(head);
            if (check)
            {
                var th = Styled("th", s.Styles.CommandColumn); Open(th);
                if (s.CommandColumn.ShowSelectCheckbox && !s.SettingsBehavior.AllowSelectSingleRowOnly && s.CommandColumn.SelectAllCheckboxMode != GridViewSelectAllCheckBoxMode.None)
                    Writer.Write("<input type=\"checkbox\" class=\"select-all\" data-mode=\"" + s.CommandColumn.SelectAllCheckboxMode + "\" />");
                Close(th);
            }
            foreach (var c in cols)
            {
                var th = new TagBuilder("th");
                th.MergeAttribute("data-field", c.FieldName ?? "");
                if (c.SortIndex >= 0 && c.SortOrder != ColumnSortOrder.None) th.MergeAttribute("data-sort", c.SortOrder == ColumnSortOrder.Descending ? "desc" : "asc");
                if (c.Settings.AllowSort == DefaultBoolean.False) th.MergeAttribute("data-allow-sort", "false");
                Open(th);
                bool sortLink = c.Settings.AllowSort != DefaultBoolean.False && !string.IsNullOrEmpty(c.FieldName);
                // The link only carries the field name as cp_SortColumn, and this file never reads
                // that value. The order changes only if the caller sets SortIndex and SortOrder
                // from it, whereas a header click on a DevExpress grid sorts the rows by itself.
                if (sortLink) Writer.Write("<a href=\"" + CallbackLink(name, "cp_SortColumn", c.FieldName) + "\">");
                if (c.HeaderCaptionTemplate != null) c.HeaderCaptionTemplate(new GridViewHeaderTemplateContainer()); else Text(c.Caption ?? c.FieldName);
                if (sortLink) Writer.Write("</a>");
                Close(th);
            }
            Close(head);
            if (s.Settings.ShowFilterRow)
            {
                var fr = Styled("tr", s.Styles.FilterRow); Open(fr);
                if (check) Writer.Write("<td></td>");
                foreach (var c in cols)
                {
                    var td = Styled("td", s.Styles.FilterCell); Open(td);
                    // These inputs are posted back but never read here, so they filter nothing,
                    // unlike the DevExpress auto filter row.
                    if (c.Settings.AllowAutoFilter != DefaultBoolean.False)
                        Writer.Write("<input type=\"text\" name=\"" + HttpUtility.HtmlAttributeEncode(name + "_DXFREditor_" + c.FieldName) + "\" />");
                    Close(td);
                }
                Close(fr);
            }
            Writer.Write("</thead><tbody>");

            int pageCount;
            var rows = grid.PageRows(out pageCount);
            if (rows.Count == 0)
            {
                var tr = Styled("tr", s.Styles.EmptyDataRow);
                tr.InnerHtml = "<td colspan=\"" + span2 + "\">No data to display</td>";
                Write(tr);
            }
            string lastGroup = null;
            foreach (var row in rows)
            {
                // A group row is written whenever the joined group values change from the previous
                // row. It is a plain caption row that cannot expand or collapse, unlike DevExpress
                // group rows.
                if (grouped.Count > 0)
                {
                    string group = string.Join(", ", grouped.Select(g => (g.Caption ?? g.FieldName) + ": " + grid.GetValue(row, g.FieldName)));
                    if (group != lastGroup)
                    {
                        var gr = Styled("tr", s.Styles.GroupRow);
                        gr.InnerHtml = "<td colspan=\"" + span2 + "\">" + HttpUtility.HtmlEncode(group) + "</td>";
                        Write(gr); lastGroup = group;
                    }
                }
                int index = grid.IndexOf(row);
                object keyValue = grid.GetRowKey(row);
                var rowInfo = grid.NewRow();
                if (s.HtmlRowPrepared != null) s.HtmlRowPrepared(grid, new ASPxGridViewTableRowEventArgs(rowInfo, keyValue));
                bool selected = grid.Selection.IsRowSelectedByKey(keyValue);
                var trow = new TagBuilder("tr");
                foreach (string key in rowInfo.Attributes.Keys) trow.MergeAttribute(key, rowInfo.Attributes[key]);
                if (!string.IsNullOrEmpty(rowInfo.CssClass)) trow.AddCssClass(rowInfo.CssClass);
                if (selected) s.Styles.SelectedRow.ApplyTo(trow);
                trow.MergeAttribute("data-visible-index", index.ToString());
                if (keyValue != null) trow.MergeAttribute("data-key", keyValue.ToString());
                Open(trow);
                if (check)
                {
                    var td = Styled("td", s.Styles.CommandColumn); Open(td);
                    if (s.CommandColumn.ShowSelectCheckbox)
                        Writer.Write("<input type=\"" + (s.SettingsBehavior.AllowSelectSingleRowOnly ? "radio" : "checkbox") + "\" name=\"" + HttpUtility.HtmlAttributeEncode(name) + "_DXSelInput\"" + (selected ? " checked=\"checked\"" : "") + " />");
                    Close(td);
                }
                foreach (var c in cols)
                {
                    var td = Styled("td", s.Styles.Cell); Open(td);
                    if (c.DataItemTemplate != null) c.DataItemTemplate(new GridViewDataItemTemplateContainer(grid, c, index));
                    else
                    {
                        object v = grid.GetValue(row, c.FieldName);
                        string f = c.PropertiesEdit.DisplayFormatString;
                        Text(string.IsNullOrEmpty(f) || v == null ? v : string.Format("{0:" + f + "}", v));
                    }
                    Close(td);
                }
                Close(trow);
            }
            Writer.Write("</tbody>");
            Close(table);

            // The pager is a numbered link for each page, with no previous or next buttons such as
            // the DevExpress pager shows.
            if (s.SettingsPager.Visible && pageCount > 1)
            {
                Writer.Write("<div class=\"dxgv-pager\">");
                for (int p = 0; p < pageCount; p++)
                    Writer.Write(p == grid.PageIndex ? "<b class=\"page current\">" + (p + 1) + "</b>" : "<a class=\"page\" href=\"" + CallbackLink(name, "DXCallbackArgument", "PN" + p) + "\">" + (p + 1) + "</a>");
                Writer.Write("</div>");
            }
            Close(root);

            if (s.ClientLayout != null) s.ClientLayout(grid, new ASPxClientLayoutArgs(ClientLayoutMode.Saving, grid.SaveLayout()));
        }

        /// <summary>The current page's address with the grid's callback values set (the rest of its query kept), attribute-encoded.</summary>
        private string CallbackLink(string name, string key, string value)
        {
            var request = Html.ViewContext.HttpContext.Request;
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add(request.QueryString);
            query["DXCallbackName"] = name;
            query[key] = value;
            return HttpUtility.HtmlAttributeEncode(request.Path + "?" + query);
        }
    }
}
