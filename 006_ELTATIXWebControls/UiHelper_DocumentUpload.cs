/*
 * Razor helpers that render the "UploadFile" partial view. Its model is a DocumentSettings built
 * from the control name, target controller and action, and reference id, or one supplied by the
 * caller.
 */
using System;
using WFM.CommonHelper.Helperclasses;
using System.Web.Mvc;
using System.Web;
using WFM.Data;
namespace WFM.WebControls
{
    public static class UiHelper_DocumentUpload
    {

        //Populates the document settings and passes them to the "UploadFile" partial view
        public static MvcHtmlString FileUpload(this UiHelper Ui,string name,string controller, string action, string referenceId)
        {
            DocumentSettings docSett = new DocumentSettings { UploadControlName = name, DocumentRefId =referenceId, Controller = controller, Action = action };
            return Ui.WFMUploadFile(docSett);
        }
        public static MvcHtmlString WFMUploadFile(this UiHelper Ui, DocumentSettings docSett)
        {
            
            // The settings are passed as the partial's model, with no extra parameters.
            return Ui.PartialWithParams("UploadFile", docSett, null);

        }

    }
}
