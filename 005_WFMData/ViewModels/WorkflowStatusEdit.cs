/*
 * Edit model for a workflow status. The constructor fills the status dropdown with two choices,
 * Active ("1", selected by default) and Inactive ("0"). The int Status is read from the "IsActive"
 * column, and OldStatusName from the "StatusName" column.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
   public class WorkflowStatusEdit
    {
       public WorkflowStatusEdit()
        {
            // Each new instance builds its own list, so changes to one model's dropdown do not
            // affect another.
            StatusList = new List<SelectListItem>();

            StatusList.Add(new SelectListItem { Value = "1", Text = "Active", Selected = true });
            StatusList.Add(new SelectListItem { Value = "0", Text = "Inactive" });
        }

        public int StatusId { get; set; }
        /// <summary>
        /// Only StatusName is validated as required.
        /// </summary>
        [Required]
        public string StatusName { get; set; }
        [DataRowKey("StatusName")]
        public string OldStatusName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// IsSystem is held as an int.
        /// </summary>
        public int IsSystem { get; set; }
        [DataRowKey("IsActive")]
        public int Status { get; set; }
        public IList<SelectListItem> StatusList { get; set; }
    }
}
