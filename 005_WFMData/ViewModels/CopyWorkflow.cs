/*
 * Input model for copying a workflow. It holds a required new name, flags for copying progress and
 * linking to the source, the source ApplicationId, the calling context and whether the call came
 * from a list page.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;
using WFM.Data;


namespace WFM.Data.ViewModels
{
    public class CopyWorkflow
    {

        [Required]
        public string WorkFlowName { get; set; }

        public bool CopyWorkFlowProgress { get; set; }

        public bool LinkToSourceWorkFlow { get; set; }

        public string ApplicationId { get; set; }

        public WFMEnums.Caller SCaller
        {
            get;
            set;
        }
        public bool IsListPage { get; set; }

    }
}
