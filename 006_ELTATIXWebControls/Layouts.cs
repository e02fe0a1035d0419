/*
 * Builds a tabbed HTML layout from a model object by reflection. GetTabCollection groups the
 * model's properties into named tabs marked by TabSectionAttribute. RenderTabs turns each group
 * into a tab link plus a panel holding one label and editor row per property, taken from
 * UiHelper_Field by property name. RenderLayoutFor is the public entry point and hands straight
 * off to RenderTabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using WFM.CommonHelper.Helperclasses;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace WFM.WebControls
{

    public class ELTATIXHelper_Layout
    {
        #region Public Functions

        
        public static MvcHtmlString RenderLayoutFor(UiHelper Ui, object Model, int columns)
        {
            return RenderTabs(Ui, Model, columns);
        }

        private static MvcHtmlString RenderTabs(UiHelper Ui, object model, int columns)
        {
            StringBuilder sb = new StringBuilder();
            TagBuilder SectionBuilder = new TagBuilder("section");            
            // A null model throws here, because GetTabCollection calls GetType on it.
            var Tabs = GetTabCollection(model);

            // With no tab markers the method skips all building and returns the section created
            // above, rendered as an empty <section></section>.
            if (Tabs.Any())
            {
                SectionBuilder = new TagBuilder("section");
                SectionBuilder.AddAttribute("class", "page-content");

                TagBuilder tabSection = new TagBuilder("div");
                tabSection.AddAttribute("class", "tab-section vertical clearfix");
                TagBuilder tabContainer = new TagBuilder("div");
                tabContainer.AddAttribute("class", "tab-container clearfix");
                TagBuilder ulGroup = new TagBuilder("ul");
                ulGroup.AddAttribute("class", "tab-group clearfix");

                TagBuilder ListItem = null;
                // Numbering starts at 1, so the first named tab gets id tab1, class "tab current"
                // and aria-selected true, and later tabs get "tab " and false. Empty names produce
                // no link and do not advance the counter.
                int tabcount = 1;

                foreach (var key in Tabs.Keys)
                {
                    TagBuilder a = null;

                    if (!string.IsNullOrEmpty(key))
                    {
                        a = new TagBuilder("a");

                        ListItem = new TagBuilder("li");
                        ListItem.AddAttribute("role", "presentation");

                        a.AddAttribute("id", $"tab{tabcount}");
                        a.AddAttribute("href", "#");
                        a.AddAttribute("role", "tab");
                        a.AddAttribute("aria-controls", $"panel{tabcount}");

                        if (tabcount == 1)
                        {
                            a.AddAttribute("aria-selected", "true");
                            ListItem.AddAttribute("class", "tab current");
                        }
                        else
                        {
                            ListItem.AddAttribute("class", "tab ");
                            a.AddAttribute("aria-selected", "false");
                        }
                        
                        a.SetInnerText(key);
                        tabcount = tabcount + 1;

                        ListItem.AppendElements(a);
                        ulGroup.AppendElements(ListItem);
                    }
                }
                tabContainer.AppendElements(ulGroup);
                tabSection.AppendElements(tabContainer);
                
                TagBuilder contentSection = null;                

                StringBuilder sbContent = new StringBuilder();

                var Model = model.GetType();
                // The counter restarts for the panels, and every key advances it. For keys General
                // and Address this yields panel1 (class tab-content, visible) and panel2 (class
                // "tab-content hidden"), labelled by tab1 and tab2.
                tabcount = 1;
                foreach (var tabitem in Tabs.Keys)
                {
                    contentSection = new TagBuilder("div");
                    if (tabcount == 1)
                    {
                        contentSection.AddAttribute("class", "tab-content");
                    }
                    else
                    {
                        contentSection.AddAttribute("class", "tab-content hidden");
                    }


                    contentSection.AddAttribute("id", $"panel{tabcount}");
                    contentSection.AddAttribute("role", "tabpanel");
                    contentSection.AddAttribute("aria-labelledby", $"tab{tabcount}");
                    contentSection.InnerHtml = "<h2>" + tabitem + "</h2>";

                    tabcount = tabcount + 1;

                    IEnumerable<PropertyInfo> tabPropertyGet = Tabs[tabitem];
                    StringBuilder TabContent = new StringBuilder();

                    List<TagBuilder> divCollection = new List<TagBuilder>();
                    // Each property becomes one row: the label and editor HTML for that property
                    // name, concatenated inside a nested div.
                    foreach (var property in tabPropertyGet)
                    {
                        var label = UiHelper_Field.FieldLabel(Ui, property.Name);                        
                        var editor = UiHelper_Field.FieldEditor(Ui, property.Name, false);
                        TagBuilder div = new TagBuilder("div");
                        div.InnerHtml = "<div>" + label + editor.ToHtmlString() + "</div>";
                        divCollection.Add(div);                        
                    }
                    contentSection.AppendElements(divCollection);
                    
                    // Panels are appended to the same tab-section div as the tab container, so
                    // they are its siblings and appear in key order.
                    tabSection.AppendElements(contentSection);                    
                }

                SectionBuilder.AppendElements(tabSection);
            }

            // MvcHtmlString marks the markup as already encoded, so Razor writes it out verbatim.
            return new MvcHtmlString(SectionBuilder.ToString());
        }
        
        /// <summary>
        /// Groups properties by tab. A property with TabSectionAttribute opens a new group named by
        /// its DisplayName and is that group's first member. Each following unmarked property joins
        /// the most recent group. Example: A, B[General], C, D[Address], E gives General = {B, C}
        /// and Address = {D, E}, and A is dropped. Grouping follows the order in which reflection
        /// returns the properties.
        /// </summary>
        private static Dictionary<string, IEnumerable<PropertyInfo>> GetTabCollection(object Model)
        {
            var props = Model.GetType().GetProperties();

            var TabPropertCollection = new Dictionary<string, IEnumerable<PropertyInfo>>();

            props.Where(p => p.GetCustomAttributes(false).Any(a => a.GetType() == typeof(TabSectionAttribute))).ToList();

            // TabName starts empty, so properties met before the first marker find no group in the
            // TryGetValue lookup and are skipped.
            String TabName = string.Empty;
            List<PropertyInfo> propP = null;

            foreach (PropertyInfo part in props)
            {
                TabSectionAttribute TabAttribute = part.GetCustomAttributes(typeof(TabSectionAttribute), true).FirstOrDefault() as TabSectionAttribute;                
                if (TabAttribute != null)
                {
                    TabName = TabAttribute.DisplayName;
                    propP = new List<PropertyInfo>();
                    propP.Add(part);
                    // Add throws ArgumentException if two markers share a DisplayName, and
                    // ArgumentNullException if DisplayName is null.
                    TabPropertCollection.Add(TabName, propP);
                }
                else
                {
                    IEnumerable<PropertyInfo> existingTab;
                    // The cast back to List succeeds because every value stored above is a
                    // List<PropertyInfo>, which lets the group grow in place.
                    propP = TabPropertCollection.TryGetValue(TabName, out existingTab) ? existingTab as List<PropertyInfo> : null;
                    if (propP != null)
                    {
                        propP.Add(part);
                    }
                }
            }
           

            return TabPropertCollection;
        }
        #endregion
    }
}
