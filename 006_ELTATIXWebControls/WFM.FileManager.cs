/*
 * Renders a DevExpress MVC file manager for the given folder as HTML, through an extension method
 * on UiHelper. The settings delegate fixes every option: thumbnail list view, a download button,
 * create, rename, move and delete, and advanced upload with multi-select. After configuration,
 * BindToFolder attaches the folder and GetHtml produces the markup.
 */
using System;
using System.Web;
using DevExpress.Web;
using DevExpress.Web.Mvc;
using DevExpress.Web.Mvc.UI;
using WFM.CommonHelper.Helperclasses;

namespace WFM.WebControls
{
    public static class UiHelper_FileManager
    {
        public static IHtmlString WFMFileManager(this UiHelper Ui, string folder)
        {
            var html = new HtmlString(String.Empty);
            return Ui.Html.DevExpress().FileManager(
                settings =>
                {
                    settings.Name = "FileManager";
                    var routeValues = Ui.GetRouteValues();

                    // Callbacks go to the current request's route values, so the action that
                    // rendered the page also receives the control's callbacks.
                    settings.CallbackRouteValues = routeValues;


                    // Toolbar.
                    settings.SettingsToolbar.ShowDownloadButton = true;
                    // Resolved to an application-relative URL, so it works under a virtual
                    // directory.
                    settings.Settings.ThumbnailFolder = Ui.Url.Content("~/Content/Thumbnails");

                    // Editing.
                    settings.SettingsEditing.AllowCreate = true;
                    settings.SettingsEditing.AllowRename = true;
                    settings.SettingsEditing.AllowMove = true;
                    settings.SettingsEditing.AllowDelete = true;

                    // Uploading.
                    settings.SettingsUpload.Enabled = true;
                    settings.SettingsUpload.UseAdvancedUploadMode = true;
                    settings.SettingsUpload.AdvancedModeSettings.EnableMultiSelect = true;

                    // List view.
                    settings.SettingsFileList.View = FileListView.Thumbnails;
                }
                 ).BindToFolder(folder).GetHtml();
        }
    }
}
