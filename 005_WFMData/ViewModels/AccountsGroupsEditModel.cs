/*
 * Holds the form data for creating or editing an account or group. The constructor fills empty
 * dropdown lists and a two-item status list. Attributes mark which properties map to data row
 * columns, which are required and which must match another field. The DirectoryServiceID string
 * wraps a private Guid, so the view works with text while the row key sits on the Guid.
 * PersonListModel is a separate pair of strings for a person's id and name.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;
using System.Web.Mvc;

namespace WFM.Data.ViewModels
{
    public class AccountsGroupsEditModel
    {
        public AccountsGroupsEditModel()
        {
            // Every list and the dictionary start empty rather than null, so a view can enumerate
            // them before a controller fills them.
            CompanyList = new List<SelectListItem>();
            Roles = new List<SelectListItem>();
            SelectedRoles = new List<string>();
            StatusList = new List<SelectListItem>();
            PersonReference = new Dictionary<string, Int32>();

            // Status maps to the Disabled column, so the values are reversed: picking Active posts
            // false, and picking InActive posts true, which binds Status to true.
            StatusList.Add(new SelectListItem { Text = "Active", Value = "false" });//Making status to true inverse logic
            StatusList.Add(new SelectListItem { Text = "InActive", Value = "true" });
        }

        // Identifiers
        [DataRowKey("PersonID")]
        public Guid PersonId { get; set; }
        public string CompanyId { get; set; }

        // Data fields
        [System.ComponentModel.DataAnnotations.Display(Name ="Company")]
        public string CompanyName { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public IList<SelectListItem> CompanyList { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.Display(Name = "Account Name")]
        [DataRowKey("UserName")]
        public string UserName { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Password")]
        [System.ComponentModel.DataAnnotations.Required]
        [DataRowKey("Password")]
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Password)]
        public string Password { get; set; }


        /// <summary>
        /// Validation fails when this differs from Password. It carries the same Password row key
        /// as Password and EncriptedPwd.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Compare("Password", ErrorMessage = "Passwords must match")]
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Confirm password is required")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Confirm password")]
        [DataRowKey("Password")]
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Password)]
        public string ConfirmPassword { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Status")]
        [DataRowKey("Disabled")]
        public Boolean Status { get; set; }
        public IList<SelectListItem> StatusList { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Email")]
        [DataRowKey("Email")]
        [System.ComponentModel.DataAnnotations.EmailAddress(ErrorMessage = "Invalid Email Address")]
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.EmailAddress)]
        public string Email { get; set; }

        /// <summary>
        /// Validation fails when this differs from Email, and it shares the Email row key with
        /// Email.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Compare("Email", ErrorMessage = "Email and Confirm email must match")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Confirm email")]
        [DataRowKey("Email")]
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Password)]
        public string ConfirmEmail { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name ="Location")]
        [DataRowKey("Location")]
        public string Location { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Roles")]
        [System.ComponentModel.DataAnnotations.Required]
        public IList<SelectListItem> Roles { get; set; }

        /// <summary>
        /// Holds the chosen role values, separate from Roles, which holds the choices offered.
        /// </summary>
        public List<string> SelectedRoles { get; set; }

        [WFM.CommonHelper.DataAnotation.OptionalFieldAttribute]
        [DataRowKey("DistinguishedName")]
        public string DistinguishedName { get; set; }

        [WFM.CommonHelper.DataAnotation.OptionalFieldAttribute]
        public String DirectoryServiceID
        {
            // Returns the Guid as text, so when nothing valid was set this is the text of
            // Guid.Empty, not null.
            get
            {
                return directoryServiceID.ToString();
            }
            set
            {
                // Null or empty text resets the Guid to Guid.Empty. Any other text must parse as a
                // Guid, or the Guid constructor throws FormatException.
                if (value == null || value.Length == 0)
                {
                    directoryServiceID = System.Guid.Empty;
                }
                else
                {
                    directoryServiceID = new System.Guid(value);
                }
            }
        }
        /// <summary>
        /// The DirectoryServiceID row key is attached here, to the Guid, rather than to the public
        /// string wrapper above.
        /// </summary>
        [DataRowKey("DirectoryServiceID")]
        private Guid directoryServiceID { get; set; }

        [WFM.CommonHelper.DataAnotation.OptionalFieldAttribute]
        public Int32 IsGroup { get; set; }

        [WFM.CommonHelper.DataAnotation.OptionalFieldAttribute]
        public String loggedInPersonId { get; set; }

        public IDictionary<String, Int32> PersonReference { get; set; }

        //To validate hidenly set password based on differenet conditions
        public String HiddenPwd { get; set; }

        //To escape the Modification at Controller level
        [DataRowKey("Password")]
        public string EncriptedPwd { get; set; }

        

    }


    public class PersonListModel {
      public String PersonId { get; set; }
      public String PersonName { get; set; }
    }

    
}
