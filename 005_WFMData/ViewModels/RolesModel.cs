/*
 * View models for role administration. RolesCopyModel carries a role name and drop-downs for the
 * source company, target company and role. RolesEditModel carries one role with three permission
 * trees, each with a matching selection string. RolesItemList is a node in those trees, and
 * RolesList is a grid row whose RoleType is derived from IsSystem.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{

    public class RolesCopyModel
    {
        public RolesCopyModel() 
        {
            CompaniesFromList = new List<SelectListItem>();
            CompaniesToList = new List<SelectListItem>();
            RolesList = new List<SelectListItem>();
        }
        
        /// <summary>
        /// RoleName is the only field model binding requires when copying.
        /// </summary>
        [Required]
        public string RoleName { get; set; }

        public string CompaniesFromId { get; set; }
        public IList<SelectListItem> CompaniesFromList { get; set; }

        public string CompaniesToId { get; set; }
        public IList<SelectListItem> CompaniesToList { get; set; }

        public string RoleId { get; set; }
        public IList<SelectListItem> RolesList { get; set; }

    }

    public class RolesEditModel
    {
        /// <summary>
        /// The lists start empty and the WFM and AS selection strings start as empty strings.
        /// AIRSelectRolesList has no initializer and stays null until assigned.
        /// </summary>
        public RolesEditModel()
        {
            CompaniesList = new List<SelectListItem>();
            WFMrolesItemList = new List<RolesItemList>();
            ASrolesItemList = new List<RolesItemList>();
            AIRrolesItemList = new List<RolesItemList>();

            WFMSelectRolesList = string.Empty;
            ASSelectRolesList = string.Empty;
        }

        public string RoleId { get; set; }

        /// <summary>
        /// Model binding rejects a missing role name; the Display names supply the labels shown for
        /// these fields.
        /// </summary>
        [Required]
        [Display(Name = "Role name")]
        public string RoleName { get; set; }

        [Display(Name = "Company name")]
        public string CompanyId { get; set; }
        public IList<SelectListItem> CompaniesList { get; set; }

        [Display(Name = "Role Description")]
        public string RoleDesc { get; set; }

        public bool IsSystem { get; set; }

        public string WFMSelectRolesList { get; set; }

        public string ASSelectRolesList { get; set; }
        public string AIRSelectRolesList { get; set; }

        [Display(Name = "Role Permissions")]
        public IEnumerable<RolesItemList>  WFMrolesItemList { get; set; }
        public IEnumerable<RolesItemList> ASrolesItemList { get; set; }
        public IEnumerable<RolesItemList> AIRrolesItemList { get; set; }

        public bool IsCompanyEdit { get; set; }
        public bool IsAdminCompany { get; set; }
    }

    public class RolesItemList
    {
        /// <summary>
        /// [Key] marks ID as the node identifier and [TreeListParentField] marks Parent as its
        /// parent link.
        /// </summary>
        [Key]
        public string ID { get; set; }

        [TreeListParentField]
        public string Parent { get; set; }

        [Internal]
        public string TaskName { get; set; }

        [Internal]
        public string PermissionID { get; set; }

        public string Description { get; set; }

        [Internal]
        public bool IsChecked { get; set; }

    }

    public class RolesList
    {
        [OptionalField]
        [InternalField(false)]
        public string  RoleId { get; set; }

        [Link("Edit", "Roles", "RoleId", false)]
        public string RoleName { get; set; }

        public string CompanyName { get; set; }

        public string RoleDesc { get; set; }

        [InternalField(false)]
        public bool IsSystem { get; set; }

        /// <summary>
        /// True gives "System" and false gives "Account".
        /// </summary>
        public string RoleType 
        {
            get
            {
                if (IsSystem == true) 
                {
                    return "System";
                }
                return "Account";
            }
        }
    }

    
}
