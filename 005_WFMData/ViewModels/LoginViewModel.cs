/*
 * Holds the login form's data and the resulting user. LoginViewModel carries the domain choices,
 * the plain password, the scrambled password and the seed used to scramble it. ApplicationUser
 * describes who signed in: identity, directory entry, roles and company. IsAuthenticated and
 * ErrorStatus report the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;

namespace WFM.Data.ViewModels
{
    public class LoginViewModel
    {
        public LoginViewModel()
        {
            // Domains starts as an empty list, so the view can render it before any domain is
            // added.
            this.Domains = new List<SelectListItem>();
        }

        public IList<SelectListItem> Domains { get; set; }

        public string Password { get; set; }

        /// <summary>The password as the login page XOR-scrambled it with SeedValue.</summary>
        public string EncriptedPwd { get; set; }

        public string SeedValue { get; set; }
    }

    public class ApplicationUser
    {
        public string Id { get; set; }
        public string PersonID { get; set; }
        public string UserName { get; set; }
        public string DirectoryServiceID { get; set; }
        public string DistinguishedName { get; set; }
        /// <summary>
        /// Untyped ArrayList, so the element type is not fixed here.
        /// </summary>
        public ArrayList Roles { get; set; }
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string CompanyLogo { get; set; }
        public string CompanyUrl { get; set; }
        public bool IsServiceCompany { get; set; }
        public string ServicerCompanyID { get; set; }
        public bool IsAuthenticated { get; set; }
        public string ErrorStatus { get; set; }
    }
}
