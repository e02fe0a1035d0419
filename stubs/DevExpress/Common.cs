// Stand-in for DevExpress ASP.NET (DevExpress.Web, DevExpress.Utils, DevExpress.Data; commercial, not served):
// the enums, styles, uploaded file and shared rendering pieces that WFM's web controls and data services use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Web
{
    public enum GridViewSelectAllCheckBoxMode { None, Page, AllPages }
    public enum GridViewStatusBarMode { Auto, Hidden, Visible }
    public enum GridViewFilterRowMode { Auto, OnClick }
    public enum GridViewLoadingPanelMode { Default, ShowAsPopup, ShowOnStatusBar, Disabled }
    public enum ClientLayoutMode { Loading, Saving }
    public enum CloseAction { OuterMouseClick, CloseButton, MouseOut, None }
    public enum AnimationType { Auto, None, Fade, Slide }
    public enum PopupHorizontalAlign { NotSet, LeftSides, Center, RightSides, WindowCenter }
    public enum PopupVerticalAlign { NotSet, TopSides, Middle, BottomSides, WindowCenter }
    public enum FileListView { Thumbnails, Details }

    /// <summary>A file posted through an upload control.</summary>
    public class UploadedFile
    {
        public UploadedFile(string fileName, string contentType, byte[] fileBytes)
        {
            FileName = Path.GetFileName(fileName ?? string.Empty);
            ContentType = contentType;
            FileBytes = fileBytes ?? new byte[0];
        }

        public UploadedFile(HttpPostedFileBase file) : this(file.FileName, file.ContentType, ReadAll(file.InputStream)) { }

        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] FileBytes { get; private set; }
        public long ContentLength { get { return FileBytes.LongLength; } }
        public bool IsValid { get { return FileName.Length > 0; } }
        public void SaveAs(string path) { File.WriteAllBytes(path, FileBytes); }

        static byte[] ReadAll(Stream s) { var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); }
    }

    public class Paddings
    {
        public static readonly Paddings NullPaddings = new Paddings();
        public Unit Padding { get; set; }
        public Unit PaddingLeft { get; set; }
        public Unit PaddingTop { get; set; }
        public Unit PaddingRight { get; set; }
        public Unit PaddingBottom { get; set; }

        public void Assign(Paddings source)
        {
            Padding = source.Padding; PaddingLeft = source.PaddingLeft; PaddingTop = source.PaddingTop;
            PaddingRight = source.PaddingRight; PaddingBottom = source.PaddingBottom;
        }

        internal string ToCss()
        {
            var parts = new List<string>();
            Action<string, Unit> add = (n, u) => { if (!u.IsEmpty) parts.Add(n + ":" + u); };
            add("padding", Padding); add("padding-left", PaddingLeft); add("padding-top", PaddingTop);
            add("padding-right", PaddingRight); add("padding-bottom", PaddingBottom);
            return string.Join(";", parts);
        }
    }

    public class AppearanceStyle
    {
        private Paddings m_Paddings;
        public string CssClass { get; set; }
        public Paddings Paddings { get { return m_Paddings ?? (m_Paddings = new Paddings()); } }

        internal void ApplyTo(TagBuilder tag)
        {
            if (!string.IsNullOrWhiteSpace(CssClass)) tag.AddCssClass(CssClass.Trim());
            string css = m_Paddings == null ? "" : m_Paddings.ToCss();
            if (css.Length > 0) tag.MergeAttribute("style", css);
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
        internal string Css(string name) { AppearanceStyle s; return m_Styles.TryGetValue(name, out s) ? s.CssClass : null; }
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
