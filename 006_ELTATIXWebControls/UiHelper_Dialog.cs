/*
 * Razor extension methods that render modal dialogs as DevExpress popup controls. Each preset
 * opens a name scope, packs its texts into an anonymous object and passes Dialog a lambda. That
 * lambda renders a partial view under Dialogs/ with those texts. Dialog then sets fixed popup
 * settings, such as modal, centred, draggable and 300 px wide, and writes the lambda's output as
 * the popup content. The preset's CSS class is added to the "dialog" class.
 */
using System;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web;
using System.Web.UI.WebControls;
using DevExpress.Web.Mvc.UI;
using WFM.CommonHelper.Helperclasses;
using DevExpress.Web;
namespace WFM.WebControls
{
    public static class UiHelper_Dialog
    {
        public static IHtmlString ConfirmDialog<TModel>(this UiHelper<TModel> ui, string name, string title, string message)
        {
            using (ui.Html.BeginNameScope(name))
            {
                var dialogParams = new { Title = title, Message=message };
                return ui.Dialog(name, model => ui.PartialWithParams("Dialogs/ConfirmDialog", null, dialogParams), "dialog-confirm");
            }
        }

        public static IHtmlString ConfirmDialogWithSave<TModel>(this UiHelper<TModel> ui, string name, string title, string message)
        {
            using (ui.Html.BeginNameScope(name))
            {
                var dialogParams = new { Title = title, Message = message };
                return ui.Dialog(name, model => ui.PartialWithParams("Dialogs/ConfirmDialogWithSave", null, dialogParams), "dialog-confirm");
            }
        }

        /// <summary>
        /// This overload takes separate texts for single and multiple selections and renders the
        /// selection variant of the partial.
        /// </summary>
        public static IHtmlString ConfirmDialog<TModel>(this UiHelper<TModel> ui, string name, string title, string messageSingle, string messageMultiple)
        {
            using (ui.Html.BeginNameScope(name))
            {
                var dialogParams = new { Title = title,MessageSingle = messageSingle, MessageMultiple = messageMultiple };
                return ui.Dialog(name, model => ui.PartialWithParams("Dialogs/ConfirmDialogWithSelection", null, dialogParams), "dialog-confirm");
            }
        }

        public static IHtmlString DeleteDialog<TModel>(this UiHelper<TModel> ui, string name,string messageSingle, string messageMultiple)
        {
            using (ui.Html.BeginNameScope(name))
            {
                // The title is fixed, and the popup gets an empty name inside the scope opened for
                // name.
                var dialogParams = new { Title = "Confirmation Message", MessageSingle = messageSingle, MessageMultiple = messageMultiple };
                return ui.Dialog(string.Empty, model => ui.PartialWithParams("Dialogs/ConfirmDialogWithSelection", null, dialogParams), "dialog-delete");
            }
        }

        public static IHtmlString MessageDialog<TModel>(this UiHelper<TModel> ui, string name, string title,string message)
        {
            using (ui.Html.BeginNameScope(name))
            {
                var dialogParams = new { Title = title, Message = message};
                // The popup gets an empty name inside the scope opened for name, as in
                // DeleteDialog.
                return ui.Dialog(string.Empty, model => ui.PartialWithParams("Dialogs/MessageDialog", null, dialogParams), "dialog-message");
            }
        }

        public static IHtmlString Dialog<TModel>(this UiHelper<TModel> ui, string name, Func<TModel, IHtmlString> dialogRazor, string customClass = null)
        {
            // Both checks run before any rendering. An empty name passes, and DeleteDialog and
            // MessageDialog rely on this.
            Ensure.ArgumentNotNull("name", name);
            Ensure.ArgumentNotNull("dialogRazor", dialogRazor);

            HtmlHelper html = ui.Html;
            return ui.Html.DevExpress().PopupControl(settings =>
            {
                // The popup id comes from the current name scope. The data-control attribute below
                // repeats it.
                settings.Name = html.GetIdFromScope(name);
                settings.Width = Unit.Pixel(300);
                settings.Attributes.Add("data-control", settings.Name);
                // The concatenation runs before ??, so a null customClass gives "dialog " and Trim
                // reduces it to "dialog". "dialog-confirm" gives "dialog dialog-confirm".
                settings.ControlStyle.CssClass = ("dialog " + customClass ?? string.Empty).Trim();
                settings.Styles.Content.CssClass = "dialog-frame";
                settings.Styles.ModalBackground.CssClass = "dialog-background";
                settings.AllowDragging = true;
                settings.CloseAction = CloseAction.CloseButton;
                settings.PopupAnimationType = AnimationType.Fade;
                settings.ShowShadow = false;
                settings.ShowHeader = false;
                settings.Modal = true;
                settings.PopupHorizontalAlign = PopupHorizontalAlign.WindowCenter;
                settings.PopupVerticalAlign = PopupVerticalAlign.WindowCenter;
                settings.EnableClientSideAPI = true;
                settings.ShowPageScrollbarWhenModal = true;
                // The content runs when the popup renders. It casts the view's model to TModel,
                // calls the lambda and writes its HTML straight to the view writer.
                settings.SetContent(() => html.ViewContext.Writer.Write(dialogRazor((TModel)html.ViewData.Model).ToHtmlString()));
            }).GetHtml();
        }
    }

}
