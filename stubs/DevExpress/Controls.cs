// Stand-in for the DevExpress ASP.NET MVC PopupControl, FileManager and NavBar (commercial, not served):
// a popup div around the caller's content, a list of the files of a folder, a nav list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using DevExpress.Web;

namespace DevExpress.Web
{
    public class PopupControlStyles : StylesBase
    {
        public AppearanceStyle Content { get { return Get("Content"); } }
        public AppearanceStyle ModalBackground { get { return Get("ModalBackground"); } }
    }

    public class FileManagerSettingsToolbar { public bool ShowDownloadButton { get; set; } }
    public class FileManagerSettingsView { public string ThumbnailFolder { get; set; } }
    public class FileManagerSettingsEditing
    {
        public bool AllowCreate { get; set; }
        public bool AllowRename { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowDelete { get; set; }
    }
    public class UploadAdvancedModeSettings { public bool EnableMultiSelect { get; set; } }
    public class FileManagerSettingsUpload
    {
        private readonly UploadAdvancedModeSettings m_Advanced = new UploadAdvancedModeSettings();
        public bool Enabled { get; set; }
        public bool UseAdvancedUploadMode { get; set; }
        public UploadAdvancedModeSettings AdvancedModeSettings { get { return m_Advanced; } }
    }
    public class FileManagerSettingsFileList { public FileListView View { get; set; } }
}

namespace DevExpress.Web.Mvc
{
    public class PopupControlSettings : SettingsBase
    {
        private readonly Dictionary<string, string> m_Attributes = new Dictionary<string, string>();
        private readonly PopupControlStyles m_Styles = new PopupControlStyles();
        public PopupControlSettings() { ShowHeader = true; ShowShadow = true; }
        public Dictionary<string, string> Attributes { get { return m_Attributes; } }
        public PopupControlStyles Styles { get { return m_Styles; } }
        public bool AllowDragging { get; set; }
        public CloseAction CloseAction { get; set; }
        public AnimationType PopupAnimationType { get; set; }
        public bool ShowShadow { get; set; }
        public bool ShowHeader { get; set; }
        public bool Modal { get; set; }
        public PopupHorizontalAlign PopupHorizontalAlign { get; set; }
        public PopupVerticalAlign PopupVerticalAlign { get; set; }
        public bool EnableClientSideAPI { get; set; }
        public bool ShowPageScrollbarWhenModal { get; set; }
        internal Action Content { get; private set; }
        public void SetContent(Action contentMethod) { Content = contentMethod; }
    }

    public class PopupControlExtension : ExtensionBase
    {
        private readonly PopupControlSettings m_Settings;
        public PopupControlExtension(PopupControlSettings settings, HtmlHelper html) : base(html) { m_Settings = settings; }

        protected override void Render()
        {
            var s = m_Settings;
            var root = Root("div", s, "PopupControl", "dxpc");
            string id = root.Attributes["id"];
            if (s.Modal)
            {
                var bg = Styled("div", s.Styles.ModalBackground);
                bg.MergeAttribute("data-popup-background", id);
                bg.MergeAttribute("style", "display:none");
                Write(bg);
            }
            string style; root.Attributes.TryGetValue("style", out style);
            root.MergeAttribute("style", "display:none" + (string.IsNullOrEmpty(style) ? "" : ";" + style), true);
            foreach (var a in s.Attributes) root.MergeAttribute(a.Key, a.Value, true);
            root.MergeAttribute("data-modal", s.Modal ? "true" : "false");
            root.MergeAttribute("data-allow-dragging", s.AllowDragging ? "true" : "false");
            root.MergeAttribute("data-close-action", s.CloseAction.ToString());
            root.MergeAttribute("data-animation", s.PopupAnimationType.ToString());
            root.MergeAttribute("data-align", s.PopupHorizontalAlign + " " + s.PopupVerticalAlign);
            if (s.ShowShadow) root.AddCssClass("shadow");
            Open(root);
            // The header holds only a close button and no caption text, unlike the DevExpress
            // popup, whose header shows the HeaderText it is given.
            if (s.ShowHeader) Writer.Write("<div class=\"dxpc-header\"><button type=\"button\" class=\"dxpc-close\">&times;</button></div>");
            var content = Styled("div", s.Styles.Content);
            Open(content);
            if (s.Content != null) s.Content();
            Close(content);
            Close(root);
        }
    }

    public class FileManagerSettings : SettingsBase
    {
        private readonly FileManagerSettingsToolbar m_Toolbar = new FileManagerSettingsToolbar();
        private readonly FileManagerSettingsView m_Settings = new FileManagerSettingsView();
        private readonly FileManagerSettingsEditing m_Editing = new FileManagerSettingsEditing();
        private readonly FileManagerSettingsUpload m_Upload = new FileManagerSettingsUpload();
        private readonly FileManagerSettingsFileList m_FileList = new FileManagerSettingsFileList();
        public FileManagerSettingsToolbar SettingsToolbar { get { return m_Toolbar; } }
        public FileManagerSettingsView Settings { get { return m_Settings; } }
        public FileManagerSettingsEditing SettingsEditing { get { return m_Editing; } }
        public FileManagerSettingsUpload SettingsUpload { get { return m_Upload; } }
        public FileManagerSettingsFileList SettingsFileList { get { return m_FileList; } }
    }

    public class FileManagerExtension : ExtensionBase
    {
        private readonly FileManagerSettings m_Settings;
        private string m_Folder;
        public FileManagerExtension(FileManagerSettings settings, HtmlHelper html) : base(html) { m_Settings = settings; }

        /// <summary>Binds to a folder: a virtual path (~/...) or a physical one (on Linux, also starting with "/").</summary>
        public FileManagerExtension BindToFolder(string rootFolder) { m_Folder = rootFolder; return this; }

        /// <summary>
        /// Writes a static listing of the folder: the toolbar buttons and the file input are plain
        /// markup with no handler behind them, whereas the DevExpress FileManager carries out
        /// create, rename, move, delete, download and upload through its own callbacks.
        /// </summary>
        protected override void Render()
        {
            var s = m_Settings;
            string folder = m_Folder;
            if (folder != null && folder.StartsWith("~") && HostingEnvironment.IsHosted) folder = HostingEnvironment.MapPath(folder);
            var root = Root("div", s, "FileManager", "dxfm");
            root.AddCssClass(s.SettingsFileList.View.ToString().ToLowerInvariant());
            if (!string.IsNullOrEmpty(s.Settings.ThumbnailFolder)) root.MergeAttribute("data-thumbnail-folder", s.Settings.ThumbnailFolder);
            Open(root);
            Writer.Write("<div class=\"dxfm-toolbar\">");
            var e = s.SettingsEditing;
            foreach (var b in new[] { Tuple.Create(e.AllowCreate, "create"), Tuple.Create(e.AllowRename, "rename"), Tuple.Create(e.AllowMove, "move"), Tuple.Create(e.AllowDelete, "delete"), Tuple.Create(s.SettingsToolbar.ShowDownloadButton, "download") })
                if (b.Item1) Writer.Write("<button type=\"button\" data-command=\"" + b.Item2 + "\">" + b.Item2 + "</button>");
            Writer.Write("</div><ul class=\"dxfm-files\">");
            if (folder != null && Directory.Exists(folder))
            {
                foreach (var d in Directory.GetDirectories(folder).OrderBy(x => x))
                { Writer.Write("<li class=\"folder\">"); Text(Path.GetFileName(d)); Writer.Write("</li>"); }
                foreach (var f in Directory.GetFiles(folder).Select(x => new FileInfo(x)).OrderBy(x => x.Name))
                {
                    Writer.Write("<li class=\"file\" data-size=\"" + f.Length + "\">"); Text(f.Name); Writer.Write("</li>");
                }
            }
            Writer.Write("</ul>");
            if (s.SettingsUpload.Enabled)
                Writer.Write("<input type=\"file\" name=\"" + HttpUtility.HtmlAttributeEncode(root.Attributes["id"]) + "_Upload\"" + (s.SettingsUpload.AdvancedModeSettings.EnableMultiSelect ? " multiple=\"multiple\"" : "") + " />");
            Close(root);
        }
    }

    public class NavBarSettings : SettingsBase
    {
        public bool AutoCollapse { get; set; }
    }

    public class NavBarExtension : ExtensionBase
    {
        private readonly NavBarSettings m_Settings;
        public NavBarExtension(NavBarSettings settings, HtmlHelper html) : base(html) { m_Settings = settings; }

        /// <summary>
        /// Always writes an empty group list, because these settings hold no groups or items,
        /// unlike the DevExpress NavBar, which renders the groups and items defined in its
        /// settings.
        /// </summary>
        protected override void Render()
        {
            var root = Root("div", m_Settings, "NavBar", "dxnb");
            root.MergeAttribute("data-auto-collapse", m_Settings.AutoCollapse ? "true" : "false");
            root.InnerHtml = "<ul class=\"dxnb-groups\"></ul>";
            Write(root);
        }
    }
}
