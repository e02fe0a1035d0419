/*
 * View models for editing an approval template and for showing templates and their approvers in
 * grids. The ApprovalsEditModel constructor fills the fixed option lists, while ApproverList and
 * Roles start empty but non-null, so they can be enumerated or appended to straight away. Choices
 * made from the lists are held in AllowOverride, Type, SelectedRole and the selected-person
 * fields. ApproversList and ApprovalsList are serializable rows whose properties carry grid and
 * key attributes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class ApprovalsEditModel
    {
        public ApprovalsEditModel()
        {
            ApproverList = new List<ApproversList>();
            AllowOverrideList = new List<SelectListItem>();
            // The Values "1" and "0" are numeric strings matching the int type of AllowOverride.
            AllowOverrideList.Add(new SelectListItem() { Text = "Yes", Value = "1" });
            AllowOverrideList.Add(new SelectListItem() { Text = "No", Value = "0" });            

            ApprovalTypeList = new List<SelectListItem>();
            // Values run from 0 to 3 in list order, for example Pool is "1"; Type is a string, so
            // any of them fits it unchanged.
            ApprovalTypeList.Add(new SelectListItem() { Text = "Linear", Value = "0" });
            ApprovalTypeList.Add(new SelectListItem() { Text = "Pool", Value = "1" });
            ApprovalTypeList.Add(new SelectListItem() { Text = "Linear In Pool", Value = "2" });
            ApprovalTypeList.Add(new SelectListItem() { Text = "Parallel", Value = "3" });

            // Roles starts empty; the constructor adds no options to it.
            Roles = new List<SelectListItem>();
        }
        public string ApprovalTemplateID { get; set; }
        /// <summary>
        /// Validation fails when Name is null, empty or only whitespace, since empty strings are
        /// not allowed by default.
        /// </summary>
        [Required]
        public string Name { get; set; }
        public string Type { get; set; }
        public List<SelectListItem> ApprovalTypeList { get; set; }

        public int AllowOverride { get; set; }

        public List<SelectListItem> AllowOverrideList { get; set; }
        public IList<ApproversList> ApproverList { get; set; }
        public string SelectedKeys { get; set; }

        public int SelectedRole { get; set; }
        public List<SelectListItem> Roles { get; set; }
        public string SelectedPersonId { get; set; }
        public string SelectedPerson { get; set; }
    }
    [System.Serializable]
    public class ApproversList
    {
        [GridKeyColumn()]
        public string ApproversInTemplateID { get; set; }

        [InternalField(false)]
        public string ApprovalTemplateID_ { get; set; }

        public int Level { get; set; }

        [InternalField(false)]
        public string PersonID { get; set; }

        [InternalField(false)]
        public string RoleID { get; set; }

        public string Approver { get; set; }
        public string ApproverType { get; set; }

        public string CompanyName { get; set; }

    }
    [System.Serializable]
    public class ApprovalsList
    {

        [GridLinkColumn("Edit","Approvals","ApprovalTemplateID")]
        [DataRowKey("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Held as a Guid here, while ApprovalsEditModel holds ApprovalTemplateID as a string.
        /// </summary>
        [InternalField(false)]
        [DataRowKey("ApprovalTemplateID")]
        [Key]
        public System.Guid ApprovalTemplateID { get; set; }

        [DataRowKey("ApprovalType")]
        public string Type { get; set; }
        
        [DataRowKey("AllowOverride")]
        public string AllowOverride { get; set; }
    }
}
