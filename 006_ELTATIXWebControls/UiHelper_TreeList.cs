/*
 * Builds DevExpress MVC tree lists from a model collection and returns their HTML. The two public
 * tree entry points and the navigation variant fill one TreeListSettings object through a fixed
 * sequence of Configuer* steps, then bind the model and render. Columns come from the metadata of
 * the collection's element type. The key and parent-key properties link nodes into a hierarchy,
 * internal properties are dropped, link properties render as anchors or clickable divs, and the
 * rest render as plain columns. Client events go to the treeListCore script, and server-side
 * handlers select and expand nodes and pass selection data to the client. ConfiguerBehaviour must
 * run first, because later steps read settings.Name.
 */
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web.Mvc;
using DevExpress.Web.Mvc.UI;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using WFM.CommonHelper.Helperclasses;
using WFM.Data.ViewModels;
using TreeListSettings = DevExpress.Web.Mvc.TreeListSettings;

namespace WFM.WebControls
{
    public static class UiHelper_TreeList
    {
        #region public methods
        /// <summary>
        /// Tree with optional checkbox selection and preselected keys; forwards to TreeList with
        /// showIndent true, no root value, and tree lines and headers left at their default of
        /// true.
        /// </summary>
        public static IHtmlString WFMTreeList(this UiHelper Ui, IEnumerable model, IEnumerable<KeyValuePair<string, string>> selectedList = null, string prefix = null, string controlName = null, string entityId = null, string customCallback = null, bool showCeckbox = false, int expandToLevel = 0)
        {
            return TreeList(Ui, model, selectedList, prefix, controlName, entityId, customCallback, showCeckbox, true, null, expandToLevel);
        }

        /// <summary>
        /// Tree without preselection. With no prefix, the control is named "treeList", and with no
        /// customCallback, callbacks go to the current action.
        /// </summary>
        public static IHtmlString WFMTreeList(this UiHelper Ui, IEnumerable model, bool showIndent, object rootVal, int expandToLevel = 0)
        {
            return TreeList(Ui, model, showIndent: showIndent, rootVal: rootVal, expandToLevel: expandToLevel);
        }

        /// <summary>
        /// Navigation-style tree with no checkboxes, tree lines or column headers. It differs from
        /// TreeList by using the navigation CSS classes and the per-row leaf styling enabled by
        /// navbar true, and it writes no empty-data wrapper.
        /// </summary>
        public static IHtmlString WFMVNav(this UiHelper Ui, IEnumerable model, object rootVal, int expandToLevel = 0, string Name = null)
        {
            // Example: Name "Menu" gives "Menu_treeList", and null gives "treeList", so several
            // trees on one page need distinct names.
            string prefix = Name != null ? Name + "_" : string.Empty;
            string treeName = prefix + "treeList";
            TreeListSettings settings = new TreeListSettings();
            // An empty customCallback makes ConfiguerBehaviour fall back to the current route's
            // action.
            ConfiguerBehaviour(settings, Ui, treeName, "", false, false, false, rootVal);
            ConfiguerColumns(Ui, settings, model);
            ConfiguerNavrStyle(settings);
            ConfiguerClientEvents(settings, Ui);
            // With no selection list, the PreRender handler only expands nodes, and only when
            // expandToLevel is above zero.
            ConfiguerPreRenderEvents(settings, null, expandToLevel, "", true, model);
            return Ui.Html
                      .DevExpress()
                      .TreeList(settings)
                      .Bind(model)
                      .GetHtml();
        }
        #endregion

        #region model base functions

        /// <summary>
        /// Shared rendering path for WFMTreeList: configure the settings, then render, adding an
        /// empty-data wrapper when the model has no items.
        /// </summary>
        private static IHtmlString TreeList(this UiHelper Ui, 
            IEnumerable model,
            IEnumerable<KeyValuePair<string, string>> selectedList = null,
            string prefix = null,
            string controlName = null,
            string entityId = null,
            string customCallback = null,
            bool showCeckbox = false,
            bool showIndent = true, 
            object rootVal = null, 
            int expandToLevel = 0,
            bool showTreeLines = true,
            bool showHeader = true)

        {
            // Example: prefix "Orders" names the control "Orders_treeList". The same name is used
            // in the wrapper div ids below.
            string prefix1 = prefix != null ? prefix + "_" : string.Empty;
            string treeName = prefix1 + "treeList";
            TreeListSettings settings = new TreeListSettings();
            ConfiguerBehaviour(settings, Ui, treeName, customCallback, showCeckbox, showTreeLines, showHeader, rootVal);
            ConfiguerColumns(Ui, settings, model);
            ConfiguerRenderStyle(settings);
            ConfiguerClientEvents(settings, Ui);
            ConfiguerPreRenderEvents(settings, selectedList, expandToLevel, controlName, false, model);

            // A model that does not convert to an ICollection counts as empty, the same as a
            // zero-count one.
            ICollection source = Conversion.GetObjectAsCollection(model) as ICollection;
            var treelistExten = Ui.Html
                      .DevExpress()
                      .TreeList(settings);
            IHtmlString tmp = null;
            //for render error message when no data is feched
            if (source == null || source.Count == 0)
            {
                // The wrapper and the "No data to display" div are written only on full page
                // requests. DevExpress callback requests get the bare tree markup.
                if (!DevExpressHelper.IsCallback)
                {
                    // The ids "TreeList_" + name and "DivnoData_" + name, plus the treelistNodata
                    // class, let page script and CSS find the empty-data message for a given tree.
                    Ui.WriteUnsafe("<div id='TreeList_" + treeName + "'>");
                    tmp = treelistExten.Bind(model).GetHtml();
                    Ui.WriteUnsafe("<div id='DivnoData_" + treeName + "' class='treelistNodata'> No data to display</div>");
                    Ui.WriteUnsafe("</div>");
                }
                else
                {
                    tmp = treelistExten.Bind(model).GetHtml();
                }
            }
            else
            {
                tmp = treelistExten.Bind(model).GetHtml();
            }

            return tmp;
        }
        #endregion

        #region configerTreeList
        /// <summary>
        /// Sets the control name, callback route, sizing, selection, header and expand behaviour on
        /// the shared settings object and returns it.
        /// </summary>
        private static TreeListSettings ConfiguerBehaviour(TreeListSettings settings, UiHelper Ui, string treeName, string customCallback, bool showCeckbox, bool showTreeLines, bool showHeader, object rootVal)
        {

            settings.Name = treeName;
            IDictionary<string, object> routes = UiHelper_Utility.GetRouteValues(Ui);
            // When no custom callback is given, this relies on the current route values containing
            // an "action" entry, so callbacks post back to the action that rendered the page.
            customCallback = string.IsNullOrEmpty(customCallback) ? routes["action"].ToString() : customCallback;
            routes["action"] = customCallback;
            // The tree's own callbacks, such as expanding nodes, are sent to this route.
            settings.CallbackRouteValues = routes;
            settings.Width = Unit.Percentage(100);
            settings.AutoGenerateColumns = false;
            // The single showCeckbox flag turns on checkbox selection, cascading selection from
            // parents to children, and select-all together.
            settings.SettingsSelection.Enabled = showCeckbox;
            settings.SettingsSelection.Recursive = showCeckbox;
            settings.SettingsSelection.AllowSelectAll = showCeckbox;
            settings.SettingsBehavior.AllowFocusedNode = true;
            settings.Settings.ShowTreeLines = showTreeLines;
            // Outer grid lines are suppressed exactly when tree lines are shown.
            settings.Settings.SuppressOuterGridLines = showTreeLines;
            settings.Settings.ShowColumnHeaders = showHeader;
            // The root value is overridden only when one is given; otherwise the control keeps its
            // default root.
            if (rootVal != null)
            {
                settings.RootValue = rootVal;
            }

            // Clicking a node toggles its expansion, and the cookie keeps the expanded nodes
            // across page reloads.
            settings.SettingsBehavior.ExpandCollapseAction = TreeListExpandCollapseAction.NodeClick;
            settings.SettingsCookies.StoreExpandedNodes = true;
            return settings;
        }

        
        /// <summary>
        /// Returns T for a collection that implements IEnumerable&lt;T&gt;, found by the
        /// interface's generic name. Example: List&lt;OrderVm&gt; gives OrderVm. Returns null when
        /// the object has no generic IEnumerable interface.
        /// </summary>
        private static Type GetItemType(object someCollection)
        {
            Type type = someCollection.GetType().GetInterface(typeof(IEnumerable<>).Name);
            if (type == null)
            {
                return null;
            }
            return type.GetGenericArguments()[0];
        }
        /// <summary>
        /// Replaces a column's default cell rendering with a partial view. The view receives the
        /// whole row's data item, not only the column's value, and its output is written straight
        /// to the response while the cell renders.
        /// </summary>
        private static void ConfiguerItemTemplate(UiHelper Ui, MVCxTreeListColumn column, ModelMetadata columnProperty, string partialViewName)
        {
            column.SetDataCellTemplateContent(container =>
            {
                object DataItem = container.DataItem;
                object model = DataBinder.Eval(container.DataItem, column.FieldName);

                Ui.Write(UiHelper_PartialView.PartialWithParams(Ui, partialViewName, DataItem, null));
            });
        }
        /// <summary>
        /// Turns each property of the model's element type into tree settings or a column. The
        /// if/else chain is ordered, so the first matching marker wins: a key property never
        /// becomes a visible column even if it is also marked as a link.
        /// </summary>
        private static TreeListSettings ConfiguerColumns(UiHelper ui, TreeListSettings settings, IEnumerable Model)
        {

            Type itemType = GetItemType(Model);
            IEnumerable<ModelMetadata> Columns = ModelMetadataProviders.Current.GetMetadataForProperties(null, itemType);
            foreach (ModelMetadata columnProperty in Columns)
            {
                // Metadata display names win; otherwise the caption is looked up as a resource
                // keyed by the property name.
                string displayName = columnProperty.DisplayName ?? new UnlocalizedResources().GetResourceString(columnProperty.PropertyName);
                if (columnProperty.IsPrimaryKeyProperty())
                {
                    settings.KeyFieldName = columnProperty.PropertyName;
                    continue;
                }
                else if (columnProperty.IsParentKey())
                {
                    // The parent field name comes from ParentField() on the metadata, not from
                    // this property's own name.
                    settings.ParentFieldName = columnProperty.ParentField();
                    continue;
                }
                else if (columnProperty.IsInternal())
                {
                    continue;
                }
                else if (columnProperty.IsLink())
                {


                    // The column lambda runs later, when DevExpress builds the column. The foreach
                    // variable is scoped per iteration, so each lambda sees its own
                    // columnProperty.
                    settings.Columns.Add(column =>
                    {
                        column.FieldName = columnProperty.PropertyName;
                        column.Caption = displayName;

                        // Optional fields start hidden but can be shown by the user from the
                        // customization form.
                        if (columnProperty.IsOptionalField())
                        {

                            column.Visible = false;
                            column.ShowInCustomizationForm = true;
                        }
                        // A value template takes precedence over link rendering for link columns.
                        string partialViewName = columnProperty.GetValueTemplate();

                        if (!string.IsNullOrEmpty(partialViewName))
                        {

                            ConfiguerItemTemplate(ui, column, columnProperty, partialViewName);
                        }
                        else
                        {

                            // The link cell is built per row from metadata: which action and
                            // controller to target, and which row fields supply the ids.
                            column.SetDataCellTemplateContent(
                                        c =>
                                        {

                                            string actionName = columnProperty.GetLinkAction();
                                            string controllerName = columnProperty.GetLinkController();
                                            // A missing id value becomes an empty string instead
                                            // of null.
                                            string mainVariable = (DataBinder.Eval(c.DataItem, columnProperty.GetLinkIDField()) ?? string.Empty).ToString();
                                            string parentVariable = columnProperty.GetLinkIDField2();
                                            string parentCon = string.Empty;
                                            if (!string.IsNullOrEmpty(parentVariable))
                                            {
                                                parentCon = (DataBinder.Eval(c.DataItem, columnProperty.GetLinkIDField2()) ?? string.Empty).ToString();
                                            }
                                            TagBuilder newTag = null;
                                            dynamic routeVal = null;
                                            // Example: main id "12" and parent "4" give route
                                            // values Id=12 and Id2=4. An empty parent gives Id=12
                                            // only.
                                            if (!string.IsNullOrEmpty(parentCon))
                                                routeVal = new { Id = mainVariable, Id2 = parentCon };
                                            else
                                                routeVal = new { Id = mainVariable };
                                            string NodeType = string.Empty;
                                            // When the model has a NodeType property whose value
                                            // is not null, the route is rebuilt as Id, parentId
                                            // and NodeType. Example: Id=12, parentId=4,
                                            // NodeType=P, which replaces the Id2 key.
                                            if (Columns.Any(m => m.PropertyName.Equals("NodeType")))
                                            {
                                                object nodeTypeValue = DataBinder.Eval(c.DataItem, "NodeType");
                                                NodeType = nodeTypeValue != null ? nodeTypeValue.ToString() : string.Empty;

                                                if (nodeTypeValue != null)
                                                    routeVal = new { Id = mainVariable, parentId = parentCon, NodeType = NodeType };
                                            }
                                          
                                            // Click-bound cells render a div carrying data_
                                            // attributes, and the treeListCore script handles the
                                            // click instead of the browser following an href. The
                                            // action URL here carries no route values, so the ids
                                            // travel only in the data attributes.
                                            if (columnProperty.BindOnclick())
                                            {
                                                newTag = new TagBuilder("div");
                                                newTag.AddAttribute("data_nodetype", NodeType);
                                                newTag.AddAttribute("data_id", mainVariable);
                                                string phaseClass = string.Empty;
                                                if (Columns.Any(m => m.PropertyName.Equals("BranchType")))
                                                {

                                                    // Convert.ToInt32 turns a null BranchType into 0,
                                                    // which falls through to phase_std.
                                                    int BranchType = Convert.ToInt32(DataBinder.Eval(c.DataItem, "BranchType"));
                                                    // Only nodes of type "P" get a phase class: 3 gives
                                                    // phase_merge, 2 gives phase_branch, and any other
                                                    // value gives phase_std.
                                                    if (NodeType != null && NodeType == "P")
                                                    {

                                                        if (BranchType == 3)
                                                            phaseClass = "phase_merge";
                                                        else if (BranchType == 2)
                                                            phaseClass = "phase_branch";
                                                        else
                                                            phaseClass = "phase_std";
                                                        newTag.AddAttribute("class", phaseClass);

                                                    }
                                                }
                                                // AddCssClass merges with the class attribute set
                                                // above, so a phase node ends up with both hypLink
                                                // and its phase class.
                                                newTag.AddCssClass("hypLink");
                                                if (parentCon != null)
                                                    newTag.AddAttribute("data_parentId", parentCon.ToString());
                                                newTag.AddAttribute("data_actionurl", ui.Url.Action(actionName, controllerName ));
                                                newTag.AddAttribute("onclick", "treeListCore.onTreelinkClick(this)");
                                            }
                                            else
                                            {
                                                // Non-click cells become ordinary anchors whose href
                                                // carries the route values chosen above.
                                                newTag = new TagBuilder("a");
                                                newTag.AddAttribute("href", ui.Url.Action(actionName, controllerName, (object)routeVal));
                                            }
                                            // Every cell in this column gets the property name as
                                            // both id and name.
                                            newTag.AddAttribute("id", columnProperty.PropertyName);
                                            newTag.AddAttribute("name", columnProperty.PropertyName);
                                            // SetInnerText HTML-encodes the cell value, and null
                                            // becomes empty text.
                                            newTag.SetInnerText((DataBinder.Eval(c.DataItem, columnProperty.PropertyName) ?? string.Empty).ToString());
                                            ui.Write(newTag);
                                        }
                                    );
                        }
                    });

                }
                else
                {

                    // Plain columns keep the default cell rendering unless the metadata names a
                    // value template.
                    settings.Columns.Add(column =>
                    {
                        column.FieldName = columnProperty.PropertyName;
                        column.Caption = displayName;
                        if (columnProperty.IsOptionalField())
                        {

                            column.Visible = false;
                            column.ShowInCustomizationForm = true;
                        }
                        string partialViewName = columnProperty.GetValueTemplate();

                        if (!string.IsNullOrEmpty(partialViewName))
                        {
                           
                            ConfiguerItemTemplate(ui, column, columnProperty, partialViewName);
                        }
                    });
                }
            }
            return settings;
        }
        /// <summary>
        /// Standard tree styling: CSS classes for the container, rows, header, selection, focus and
        /// indents. Plain indent cells and indent cells with buttons share one class.
        /// </summary>
        private static TreeListSettings ConfiguerRenderStyle(TreeListSettings settings)
        {
            settings.ControlStyle.CssClass = "treelist";
            settings.Styles.AlternatingNode.CssClass = "alternaterow";
            settings.Styles.Header.CssClass = "treeheader";
            settings.Styles.SelectedNode.CssClass = "treeselectnode";
            settings.Styles.Node.CssClass = "treenode";
            settings.Styles.FocusedNode.CssClass = "treefocus";
            settings.Styles.Indent.CssClass = "treeindentbutton";
            settings.Styles.IndentWithButton.CssClass = "treeindentbutton";
            return settings;
        }
        /// <summary>
        /// Navigation styling: clears any inline style, applies the treenav* classes and removes
        /// padding from indent cells so nested items sit tighter.
        /// </summary>
        private static TreeListSettings ConfiguerNavrStyle(TreeListSettings settings)
        {
            settings.Style.Clear();
            settings.ControlStyle.CssClass = "treenav";
            settings.Styles.AlternatingNode.CssClass = "alternaterow";
            settings.Styles.Header.CssClass = "treenavheader";
            settings.Styles.SelectedNode.CssClass = "treenavselectnode";

            settings.Styles.Node.CssClass = "treenavnode";
            settings.Styles.FocusedNode.CssClass = "treenavfocused";
            settings.Styles.Indent.CssClass = "treenavindent";
            settings.Styles.IndentWithButton.CssClass = "treenavindentbutton";
            settings.Styles.Indent.Paddings.Assign(DevExpress.Web.Paddings.NullPaddings);
            return settings;
        }
        /// <summary>
        /// Routes the init, selection, callback and node-click client events to treeListCore,
        /// passing the sender s and event args e.
        /// </summary>
        private static TreeListSettings ConfiguerClientEvents(TreeListSettings settings, UiHelper Ui)
        {
            settings.ClientSideEvents.Init = Ui.HookScriptEventDevExpress("treeListCore.onInit(s,e);");
            settings.ClientSideEvents.SelectionChanged = Ui.HookScriptEventDevExpress("treeListCore.onSelectionChanged(s,e);");
            settings.ClientSideEvents.BeginCallback = Ui.HookScriptEventDevExpress("treeListCore.onBeginCallBack(s,e);");
            settings.ClientSideEvents.EndCallback = Ui.HookScriptEventDevExpress("treeListCore.onEndCallBack(s,e);");
            settings.ClientSideEvents.NodeClick = Ui.HookScriptEventDevExpress("treeListCore.onNodeClick(s,e);");
            return settings;
        }
        /// <summary>
        /// Adds server-side handlers: PreRender for preselection and expansion, CustomJSProperties
        /// for data sent to the client, and HtmlRowPrepared for the navigation variant.
        /// </summary>
        private static TreeListSettings ConfiguerPreRenderEvents(TreeListSettings settings, IEnumerable<KeyValuePair<string, string>> selectedList, int expandToLevel, string controlToBind = null, bool navbar = false, IEnumerable Model = null)
        {
            HiddenField selectedFIelds = new HiddenField();
            // The id is built from settings.Name at call time, so ConfiguerBehaviour must already
            // have set the name.
            selectedFIelds.ID = settings.Name + "_SelectedIds";
            if (selectedList != null)
            {
                // Only one PreRender delegate is assigned, so the selection branch also performs
                // the expansion itself. Keys are matched to node keys by string equality, keys
                // with no matching node are ignored, and the pair values are not used.
                settings.PreRender = (sender, e) =>
                {
                    MVCxTreeList tl = (MVCxTreeList)sender;
                    ICollection<TreeListNode> allNodes = tl.GetAllNodes();
                    foreach (KeyValuePair<string, string> selItem in selectedList)
                    {
                        TreeListNode selNode = allNodes.Where(m => m.Key.Equals(selItem.Key)).FirstOrDefault();
                        if (selNode != null)
                            selNode.Selected = true;
                    }
                    if (expandToLevel > 0)
                    {
                        tl.ExpandToLevel(expandToLevel);
                    }
                };
            }
            else
            {
                // Without preselection, a PreRender handler is attached only when expansion is
                // requested.
                if (expandToLevel > 0)
                {
                    settings.PreRender = (sender, e) =>
                    {
                        MVCxTreeList tl = (MVCxTreeList)sender;
                        tl.ExpandToLevel(expandToLevel);
                    };
                }
            }
            // Runs on each render, including callbacks. It sets data attributes on the main table
            // and the cp* properties that client script reads.
            settings.CustomJSProperties = (sender, e) =>
            {
                MVCxTreeList tl = (MVCxTreeList)sender;

                string objId = string.Empty;
                // Finds the tree's main table among its child controls to attach the data-*
                // attributes.
                TreeListMainTable table = tl.Controls.OfType<TreeListMainTable>().FirstOrDefault();
                table.Attributes.Add("data-selectedIds", "");
                controlToBind = string.IsNullOrEmpty(controlToBind) ? "" : controlToBind;
                table.Attributes.Add("data-controltobind", controlToBind);
                objId = string.IsNullOrEmpty(objId) ? "" : objId;
                table.Attributes.Add("data-objectId", objId);
                List<TreeListNode> selectedNodes = tl.GetSelectedNodes();
                // Data items of the selected nodes at level 3; only the report-template branch
                // below uses them.
                var selectedNodesforviewmodel = selectedNodes.Where(m => m.Level == 3 && m.Selected).Select(m => m.DataItem).ToList();

                if (selectedNodes != null)
                {
                    ICollection source = Conversion.GetObjectAsCollection(Model) as ICollection;
                    // cpRowCount is the total item count of the model, not the number of visible
                    // nodes, and it is 0 when the model is not a collection.
                    e.Properties["cpRowCount"] = source != null ? source.Count : 0;
                }
                //for add user template
                if (settings.Name == "ReportTemplates_treeList")
                {
                    IEnumerable<DictionaryEntry> ParentItem = null;
                    ParentItem = selectedNodesforviewmodel.Cast<RolesForReport>().Select(selnode => new DictionaryEntry
                    {
                        Key = selnode.ItemId,
                        Value = selnode.ItemName
                    }).ToList();
                    e.Properties["cpParentItem"] = new JavaScriptSerializer().Serialize(ParentItem);
                }
                if (selectedNodes.Any())
                {
                    // Only selected leaf nodes contribute keys; selected parents are left out.
                    var selectedKeys = selectedNodes.Where(ndlst => !ndlst.HasChildren && ndlst.Selected).Cast<TreeListNode>().Select(selnode => selnode.Key).ToArray();
                    e.Properties["cpSelectedKeys"] = selectedKeys;
                    selectedFIelds.Value = selectedKeys.ToString();
                }
                else
                {
                    // With no selection, cpSelectedKeys is an empty string rather than an empty
                    // array, so client code sees two different shapes.
                    e.Properties["cpSelectedKeys"] = string.Empty;
                }

                e.Properties["cpObjectId"] = objId;
            };
            if (navbar)
            {
                // Each rendered row of the navigation tree is classed by whether its node has
                // children: leaves get "chieldrow" and parents get "treenavnode". The node is
                // found by scanning all nodes for the row's key.
                settings.HtmlRowPrepared = (sender, e) =>
                {
                    MVCxTreeList tl = (MVCxTreeList)sender;
                    if (!tl.GetAllNodes().Where(m => m.Key.Equals(e.NodeKey)).FirstOrDefault().HasChildren)
                    {
                        e.Row.CssClass = "chieldrow";
                    }
                    else
                    {
                        e.Row.CssClass = "treenavnode";
                    }
                };
            }
            return settings;
        }
        #endregion
    }
}
