// Stand-in for the DevExpress ASP.NET MVC TreeList (commercial, not served): settings, columns, nodes and events;
// renders the bound rows as a nested HTML list built from the key and parent fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;

namespace DevExpress.Web.ASPxTreeList.Internal
{
    /// <summary>The tree list's main element; callers add attributes to it before it renders.</summary>
    public class TreeListMainTable : Table { }
}

namespace DevExpress.Web.ASPxTreeList
{
    /// <summary>
    /// Rendering starts in TreeListExtension.Render, which builds an MVCxTreeList from the bound
    /// rows. A row is a root when its parent field is empty, equals RootValue or names no key in
    /// the data, and children are gathered recursively by matching parent to key, with a path set
    /// stopping cycles. PreRender and CustomJSProperties then see the tree, and the outer div takes
    /// the settings, the client events and the main-table attributes. RenderNodes then writes
    /// nested lists with one span per visible column, filled by the column's template or the
    /// encoded field value.
    /// </summary>
    public enum TreeListExpandCollapseAction { NodeClick }

    public class TreeListNode
    {
        private readonly List<TreeListNode> m_Children = new List<TreeListNode>();
        internal TreeListNode(string key, object dataItem, int level)
        {
            Key = key; DataItem = dataItem; Level = level;
        }
        public string Key { get; private set; }
        public object DataItem { get; private set; }
        public int Level { get; private set; }
        public bool Selected { get; set; }
        internal bool Expanded { get; set; }
        public bool HasChildren { get { return m_Children.Count > 0; } }
        internal IList<TreeListNode> ChildNodes { get { return m_Children; } }
    }

    public class TreeListSettingsSelection
    {
        public bool Enabled { get; set; }
        public bool Recursive { get; set; }
        public bool AllowSelectAll { get; set; }
    }

    public class TreeListSettingsBehavior
    {
        public bool AllowFocusedNode { get; set; }
        public TreeListExpandCollapseAction ExpandCollapseAction { get; set; }
    }

    public class TreeListSettingsView
    {
        public TreeListSettingsView() { ShowColumnHeaders = true; }
        public bool ShowTreeLines { get; set; }
        public bool SuppressOuterGridLines { get; set; }
        public bool ShowColumnHeaders { get; set; }
    }

    public class TreeListSettingsCookies
    {
        public bool StoreExpandedNodes { get; set; }
    }

    public class TreeListClientSideEvents : ClientSideEventsBase
    {
        public string Init { get { return Get("Init"); } set { Set("Init", value); } }
        public string SelectionChanged { get { return Get("SelectionChanged"); } set { Set("SelectionChanged", value); } }
        public string BeginCallback { get { return Get("BeginCallback"); } set { Set("BeginCallback", value); } }
        public string EndCallback { get { return Get("EndCallback"); } set { Set("EndCallback", value); } }
        public string NodeClick { get { return Get("NodeClick"); } set { Set("NodeClick", value); } }
    }

    public class TreeListStyles : StylesBase
    {
        public AppearanceStyle Node { get { return Get("Node"); } }
        public AppearanceStyle AlternatingNode { get { return Get("AlternatingNode"); } }
        public AppearanceStyle SelectedNode { get { return Get("SelectedNode"); } }
        public AppearanceStyle FocusedNode { get { return Get("FocusedNode"); } }
        public AppearanceStyle Header { get { return Get("Header"); } }
        public AppearanceStyle Indent { get { return Get("Indent"); } }
        public AppearanceStyle IndentWithButton { get { return Get("IndentWithButton"); } }
    }

    public class TreeListDataCellTemplateContainer
    {
        internal TreeListDataCellTemplateContainer(TreeListNode node) { DataItem = node.DataItem; }
        public object DataItem { get; private set; }
    }

    public class TreeListHtmlRowEventArgs : EventArgs
    {
        internal TreeListHtmlRowEventArgs(TreeListNode node, TableRow row) { NodeKey = node.Key; Row = row; }
        public string NodeKey { get; private set; }
        public TableRow Row { get; private set; }
    }
    public delegate void TreeListHtmlRowEventHandler(object sender, TreeListHtmlRowEventArgs e);

    public class TreeListCustomJSPropertiesEventArgs : CustomJSPropertiesEventArgs { }
    public delegate void TreeListCustomJSPropertiesEventHandler(object sender, TreeListCustomJSPropertiesEventArgs e);
}

namespace DevExpress.Web.Mvc
{
    public class MVCxTreeListColumn
    {
        public MVCxTreeListColumn() { Visible = true; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public bool ShowInCustomizationForm { get; set; }
        internal Action<TreeListDataCellTemplateContainer> DataCellTemplate { get; private set; }
        public void SetDataCellTemplateContent(Action<TreeListDataCellTemplateContainer> contentMethod) { DataCellTemplate = contentMethod; }
    }

    public class MVCxTreeListColumnCollection : IEnumerable<MVCxTreeListColumn>
    {
        private readonly List<MVCxTreeListColumn> m_Columns = new List<MVCxTreeListColumn>();
        public MVCxTreeListColumn Add(Action<MVCxTreeListColumn> method)
        {
            var column = new MVCxTreeListColumn();
            if (method != null) method(column);
            m_Columns.Add(column);
            return column;
        }
        public IEnumerator<MVCxTreeListColumn> GetEnumerator() { return m_Columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class TreeListSettings : SettingsBase
    {
        private readonly MVCxTreeListColumnCollection m_Columns = new MVCxTreeListColumnCollection();
        private readonly TreeListSettingsSelection m_Selection = new TreeListSettingsSelection();
        private readonly TreeListSettingsBehavior m_Behavior = new TreeListSettingsBehavior();
        private readonly TreeListSettingsView m_Settings = new TreeListSettingsView();
        private readonly TreeListSettingsCookies m_Cookies = new TreeListSettingsCookies();
        private readonly TreeListClientSideEvents m_Events = new TreeListClientSideEvents();
        private readonly TreeListStyles m_Styles = new TreeListStyles();

        public string KeyFieldName { get; set; }
        public string ParentFieldName { get; set; }
        public object RootValue { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public MVCxTreeListColumnCollection Columns { get { return m_Columns; } }
        public TreeListSettingsSelection SettingsSelection { get { return m_Selection; } }
        public TreeListSettingsBehavior SettingsBehavior { get { return m_Behavior; } }
        public TreeListSettingsView Settings { get { return m_Settings; } }
        public TreeListSettingsCookies SettingsCookies { get { return m_Cookies; } }
        public TreeListClientSideEvents ClientSideEvents { get { return m_Events; } }
        public TreeListStyles Styles { get { return m_Styles; } }
        public TreeListHtmlRowEventHandler HtmlRowPrepared { get; set; }
        public TreeListCustomJSPropertiesEventHandler CustomJSProperties { get; set; }
    }

    /// <summary>The tree at render time: nodes built from the key and parent fields of the bound rows.</summary>
    public class MVCxTreeList
    {
        private readonly List<TreeListNode> m_Roots = new List<TreeListNode>();
        private readonly List<TreeListNode> m_All = new List<TreeListNode>();
        private readonly List<Control> m_Controls = new List<Control> { new TreeListMainTable() };

        internal MVCxTreeList(TreeListSettings settings, object data)
        {
            var rows = MVCxGridView.ToRows(data);
            Func<object, string, string> get = (r, f) => string.IsNullOrEmpty(f) ? null : Convert.ToString(DataBinder.Eval(r, f));
            var keys = new HashSet<string>(rows.Select(r => get(r, settings.KeyFieldName)));
            string root = settings.RootValue == null ? null : Convert.ToString(settings.RootValue);
            Func<object, bool> isRoot = r =>
            {
                string p = get(r, settings.ParentFieldName);
                return string.IsNullOrEmpty(p) || p == root || !keys.Contains(p);
            };
            foreach (var r in rows.Where(isRoot)) m_Roots.Add(Build(settings, rows, r, 1, get, new HashSet<string>()));
        }

        private TreeListNode Build(TreeListSettings s, List<object> rows, object row, int level, Func<object, string, string> get, HashSet<string> path)
        {
            var node = new TreeListNode(get(row, s.KeyFieldName), row, level);
            m_All.Add(node);
            if (node.Key == null || !path.Add(node.Key)) return node;
            foreach (var child in rows.Where(r => get(r, s.ParentFieldName) == node.Key && !ReferenceEquals(r, row)))
                node.ChildNodes.Add(Build(s, rows, child, level + 1, get, path));
            path.Remove(node.Key);
            return node;
        }

        internal IList<TreeListNode> RootNodes { get { return m_Roots; } }
        public IEnumerable<Control> Controls { get { return m_Controls; } }
        public ICollection<TreeListNode> GetAllNodes() { return m_All.ToList(); }
        public List<TreeListNode> GetSelectedNodes() { return m_All.Where(n => n.Selected).ToList(); }
        public void ExpandToLevel(int level) { foreach (var n in m_All) n.Expanded = n.Level < level; }
    }

    public class TreeListExtension : ExtensionBase
    {
        private readonly TreeListSettings m_Settings;
        private object m_Data;

        public TreeListExtension(TreeListSettings settings, HtmlHelper html) : base(html) { m_Settings = settings; }

        public TreeListExtension Bind(object dataObject) { m_Data = dataObject; return this; }

        protected override void Render()
        {
            var s = m_Settings;
            var tree = new MVCxTreeList(s, m_Data);
            if (s.PreRender != null) s.PreRender(tree, EventArgs.Empty);
            var js = new TreeListCustomJSPropertiesEventArgs();
            if (s.CustomJSProperties != null) s.CustomJSProperties(tree, js);

            var root = Root("div", s, "TreeList", "dxtl");
            if (!string.IsNullOrEmpty(s.KeyFieldName)) root.MergeAttribute("data-key-field", s.KeyFieldName);
            root.MergeAttribute("data-client-events", s.ClientSideEvents.ToJson());
            root.MergeAttribute("data-properties", new JavaScriptSerializer().Serialize(js.Properties));
            // Only the attributes added to the main table carry over, and they are moved onto the
            // outer div, whereas in DevExpress the main table is itself the rendered table
            // element.
            foreach (string key in tree.Controls.OfType<TreeListMainTable>().First().Attributes.Keys)
                root.MergeAttribute(key, tree.Controls.OfType<TreeListMainTable>().First().Attributes[key], true);
            Open(root);
            var cols = s.Columns.Where(c => c.Visible).ToList();
            if (s.Settings.ShowColumnHeaders)
            {
                var head = Styled("div", s.Styles.Header); Open(head);
                foreach (var c in cols) { var span = new TagBuilder("span"); span.MergeAttribute("data-field", c.FieldName ?? ""); span.SetInnerText(c.Caption ?? c.FieldName); Write(span); }
                Close(head);
            }
            int counter = 0;
            RenderNodes(tree, tree.RootNodes, cols, ref counter);
            Close(root);
        }

        private void RenderNodes(MVCxTreeList tree, IList<TreeListNode> nodes, List<MVCxTreeListColumn> cols, ref int counter)
        {
            var s = m_Settings;
            // Nodes are written as nested ul and li elements, unlike DevExpress, which renders the
            // tree list as table rows.
            Writer.Write(s.Settings.ShowTreeLines ? "<ul class=\"tree-lines\">" : "<ul>");
            foreach (var node in nodes)
            {
                // A fresh TableRow is handed to HtmlRowPrepared, and only its CssClass and
                // attributes are copied to the li, so style, cells or other changes to it are
                // dropped, unlike DevExpress, where e.Row is the row that is rendered.
                var row = new TableRow();
                if (s.HtmlRowPrepared != null) s.HtmlRowPrepared(tree, new TreeListHtmlRowEventArgs(node, row));
                var li = Styled("li", counter++ % 2 == 1 ? s.Styles.AlternatingNode : s.Styles.Node);
                if (node.Selected) s.Styles.SelectedNode.ApplyTo(li);
                if (!string.IsNullOrEmpty(row.CssClass)) li.AddCssClass(row.CssClass);
                foreach (string key in row.Attributes.Keys) li.MergeAttribute(key, row.Attributes[key]);
                li.MergeAttribute("data-key", node.Key ?? "");
                li.MergeAttribute("data-level", node.Level.ToString());
                if (node.HasChildren) li.MergeAttribute("data-expanded", node.Expanded ? "true" : "false");
                Open(li);
                if (s.SettingsSelection.Enabled) Writer.Write("<input type=\"checkbox\"" + (node.Selected ? " checked=\"checked\"" : "") + " />");
                foreach (var c in cols)
                {
                    Writer.Write("<span class=\"cell\">");
                    if (c.DataCellTemplate != null) c.DataCellTemplate(new TreeListDataCellTemplateContainer(node));
                    else Text(string.IsNullOrEmpty(c.FieldName) ? null : DataBinder.Eval(node.DataItem, c.FieldName));
                    Writer.Write("</span>");
                }
                if (node.HasChildren) RenderNodes(tree, node.ChildNodes, cols, ref counter);
                Writer.Write("</li>");
            }
            Writer.Write("</ul>");
        }
    }
}
