/*
 * Grid row for the workflow status list. The StatusId column is internal, and StatusName is shown
 * as an Edit link to WorkflowStatus keyed by StatusId.
 */
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class WorkflowStatusList
    {
        [InternalField(false)]
        public int StatusId { get; set; }

        [GridLinkColumn("Edit", "WorkflowStatus", "StatusId", null)]
        public string StatusName { get; set; }

        public string Status { get; set; }

    }
}
