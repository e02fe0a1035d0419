/*
 * Supplies two view models for company preferences. AccountCompanyList is a grid row whose
 * attributes set a link column, a hidden ID, a conditional type column and date templates.
 * CompanyPreferencesList carries one preference with its value, its type and its select lists.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class AccountCompanyList
    {
        /// <summary>
        /// The company name cell links to the Edit action of CompanyPreference and passes the
        /// CompanyID field.
        /// </summary>
        [GridLinkColumn("Edit", "CompanyPreference", "CompanyID")]
        public string CompanyName { get; set; }

        [InternalField(true)]
        public string CompanyID { get; set; }

        [IncludeIfNotAttribute("IsServicerCompany", false)]
        public string CompanyType { get; set; }

        public string CreatedBy { get; set; }

        [ValueTemplate("ShowCreatedDate")]
        public DateTime CreatedDate { get; set; }

        public string UpdatedBy { get; set; }

        [ValueTemplate("ShowUpdatedDate")]
        public DateTime UpdatedDate { get; set; }
    }

    public class CompanyPreferencesList
    {
       public int PreferenceId { get; set; }

       public string PreferenceName { get; set; }

       public string PreferenceValue { get; set; }

       public string ValueType { get; set; }

       public string EnumType { get; set; }

       public IList<SelectListItem> EnumValues { get; set; }

       public IList<SelectListItem> DropDownValues { get; set; }
    }
}
