// Stand-in for DevExpress ASP.NET (DevExpress.Web, DevExpress.Utils, DevExpress.Data; commercial, not served):
// the enums, styles, uploaded file and shared rendering pieces that WFM's web controls and data services use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Web
{
    public enum GridViewSelectAllCheckBoxMode { None, Page, AllPages }
    public enum GridViewStatusBarMode { Hidden, Visible }
    public enum GridViewFilterRowMode { Auto, OnClick }
    public enum GridViewLoadingPanelMode { ShowOnStatusBar }
    public enum ClientLayoutMode { Loading, Saving }
    public enum CloseAction { CloseButton }
    public enum AnimationType { Fade }
    public enum PopupHorizontalAlign { WindowCenter }
    public enum PopupVerticalAlign { WindowCenter }
    public enum FileListView { Thumbnails }

    /// <summary>A file posted through an upload control.</summary>
    public class UploadedFile
    {
        public UploadedFile(string fileName, string contentType, byte[] fileBytes)
        {
            FileName = Path.GetFileName(fileName ?? string.Empty);
            ContentType = contentType;
            FileBytes = fileBytes ?? new byte[0];
        }

        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] FileBytes { get; private set; }
    }

    /// <summary>A style's paddings. WFM only resets them (to NullPaddings); the plain HTML here sets none, so there is nothing to copy.</summary>
    public class Paddings
    {
        public static readonly Paddings NullPaddings = new Paddings();
        public void Assign(Paddings source) { }
    }

    public class AppearanceStyle
    {
        private readonly Paddings m_Paddings = new Paddings();
        public string CssClass { get; set; }
        public Paddings Paddings { get { return m_Paddings; } }

        internal void ApplyTo(TagBuilder tag)
        {
            if (!string.IsNullOrWhiteSpace(CssClass)) tag.AddCssClass(CssClass.Trim());
        }
    }

    /// <summary>Named styles of a control, created on first use.</summary>
    public class StylesBase
    {
        private readonly Dictionary<string, AppearanceStyle> m_Styles = new Dictionary<string, AppearanceStyle>();
        protected AppearanceStyle Get(string name)
        {
            AppearanceStyle s;
            if (!m_Styles.TryGetValue(name, out s)) m_Styles[name] = s = new AppearanceStyle();
            return s;
        }
    }

    /// <summary>Client-side event handlers (JavaScript), emitted with the control's markup.</summary>
    public class ClientSideEventsBase
    {
        protected readonly Dictionary<string, string> Handlers = new Dictionary<string, string>();
        protected string Get(string name) { string v; return Handlers.TryGetValue(name, out v) ? v : null; }
        protected void Set(string name, string value) { Handlers[name] = value; }
        internal string ToJson() { return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(Handlers.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value)); }
    }

    public class CustomJSPropertiesEventArgs : EventArgs
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        public Dictionary<string, object> Properties { get { return m_Properties; } }
    }
}
