using System;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>A search button that opens a selection grid and writes the chosen row back to the form.</summary>
    public class SearchBarOptions
    {
        public string OpenController { get; set; }
        public string OpenAction { get; set; }
        /// <summary>Form field receiving the chosen row's key.</summary>
        public string KeyFieldExpression { get; set; }
        /// <summary>Form field receiving the chosen row's name.</summary>
        public string ValueFieldExpression { get; set; }
        public object RootValues { get; set; }
    }

    /// <summary>Options a selection grid's client posts back (JSON in "cpSearchOptions").</summary>
    [Serializable]
    public class SearchGridOptions
    {
        /// <summary>
        /// SearchGridName starts as an empty string, not null.
        /// </summary>
        public SearchGridOptions() { SearchGridName = string.Empty; }
        public string SearchGridName { get; set; }
        public string ValueField { get; set; }
        public string SelectedKeysControl { get; set; }
    }

    /// <summary>Grid state kept between callbacks (JSON in "cp_options").</summary>
    [Serializable]
    public class GridExtendedSettings
    {
        /// <summary>
        /// The defaults are 10 for the page count and no selected keys. This is an empty string,
        /// not "*".
        /// </summary>
        public GridExtendedSettings() { GridPageCount = 10; SelectedKeys = string.Empty; }
        public int GridPageCount { get; set; }
        /// <summary>Selected keys, comma separated; "*" for all.</summary>
        public string SelectedKeys { get; set; }
        public bool ResetGrid { get; set; }
        public bool ShowGroup { get; set; }
        public bool ShowFilterRow { get; set; }
        /// <summary>The property naming a row.</summary>
        public string NameField { get; set; }
        /// <summary>The form field the chosen value is written to.</summary>
        public string FieldControl { get; set; }
    }

    /// <summary>Marks the first property of a tab of an edit layout; the properties after it belong to the tab.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TabSectionAttribute : Attribute
    {
        /// <summary>
        /// The display name is the tab's caption. Every property up to the next marked property is
        /// placed on this tab.
        /// </summary>
        public TabSectionAttribute(string displayName) { DisplayName = displayName; }
        public string DisplayName { get; private set; }
    }

    /// <summary>Topic addresses of the web help (index.html#topic), by the topic ids views set in ViewBag.HelpTopic.</summary>
    public static class WebHelpTopics
    {
    }
}
