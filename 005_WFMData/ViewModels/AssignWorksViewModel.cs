/*
 * Models for the assign-work screen. AssignWorksViewModel holds the current workflow context, a
 * company dropdown and the selected person. It also holds role and user collections, built as
 * RolesViewModel and TimeOffUserAccounts rows. RolesViewModel is one role row, with a computed
 * RemoveAssignment flag rendered through a template.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class AssignWorksViewModel
    {
        /// <summary>
        /// The constructor creates empty collections, so a new instance never exposes null for the
        /// company list, roles or users.
        /// </summary>
        public AssignWorksViewModel()
        {
            CompaniesList = new List<SelectListItem>();
            rolesModel = new List<RolesViewModel>();
            usersModel = new List<TimeOffUserAccounts>();
        }
        public string ApplicationId { get; set; }
        public string CompanyID { get; set; }
        [Display(Name = "Company")]
        [DataRowKey("CompanyName")]
        public string CompanyName { get; set; }

        [DataRowKey("ContractId")]
        public System.Guid ContractId { get; set; }

        [Display(Name = "Current Workflow")]
        [DataRowKey("ApplicationLName")]
        public string CurrentWorkflow { get; set; }

        [Display(Name = "Current Project")]
        [DataRowKey("ContractName")]
        public string CurrentProject { get; set; }

        [Display(Name = "Current Phase")]
        [DataRowKey("WFMajorItemName")]
        public string CurrentPhase { get; set; }
        public string Companies { get; set; }
        /// <summary>
        /// Required applies to the list itself; since the constructor assigns an empty list, the
        /// value is not null unless it is replaced.
        /// </summary>
        [Required]
        [Display(Name = "Select a Company")]
        public IList<SelectListItem> CompaniesList { set; get; }
        public string Roles { get; set; }
        public string SelectedPerson { get; set; }
        public string SelectedPersonId { get; set; }
        public bool PreviewMode { get; set; }
        public string mode { get; set; }
        public WFMEnums.TimePeriod timePeriod { get; set; }
        /// <summary>
        /// rolesModel and usersModel are public fields, not properties, so attribute-driven code
        /// that reads properties does not see them.
        /// </summary>
        public IEnumerable<RolesViewModel> rolesModel;
        public IEnumerable<TimeOffUserAccounts> usersModel;

    }

    public class RolesViewModel
    {

        [InternalField(false)]
        public string RoleId { get; set; }
        public string RoleName { get; set; }
        [InternalField(false)]
        public string PersonId { get; set; }
        public string UserName { get; set; }
        public string NextTimeOff { get; set; }
        [GridColumnAttributes(false, false)]
        [ValueTemplate("Templates/RemoveAssignment")]
        public bool RemoveAssignment
        {
            get
            {
                if (string.IsNullOrEmpty(PersonId))
                {
                    return true;
                }
                else { return false; }
            }

        }

        /// <summary>
        /// Backing field for IsAdminstudioRole; the property only reads and writes it.
        /// </summary>
        private bool _IsAdminstudioRole;

        [InternalField(false)]
        public bool IsAdminstudioRole
        {
            get { return _IsAdminstudioRole; }
            set { _IsAdminstudioRole = value; }
        }
    }
}
