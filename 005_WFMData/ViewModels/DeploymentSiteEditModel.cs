/*
 * Backs the edit form for one deployment site: a required name, a company, and two int choices,
 * each paired with a list of dropdown items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;


namespace WFM.Data.ViewModels
{
    public class DeploymentSiteEditModel
    {
        /// <summary>
        /// Builds the fixed choices: Status maps "0" to Active and "1" to Inactive, and
        /// ReadyToDeploy maps "0" to Yes and "1" to No. An unset int is 0, which matches Active and
        /// Yes. CompaniesList starts empty because the constructor adds no companies.
        /// </summary>
        public DeploymentSiteEditModel()
        {
            CompaniesList = new List<SelectListItem>();
         
            ReadyToDeployList = new List<SelectListItem>();

            StatusList = new List<SelectListItem>();
            StatusList.Add(new SelectListItem { Value = "0", Text = "Active" });
            StatusList.Add(new SelectListItem { Value = "1", Text = "Inactive" });

            ReadyToDeployList.Add(new SelectListItem { Value = "0", Text = "Yes" });
            ReadyToDeployList.Add(new SelectListItem { Value = "1", Text = "No" });

        }

        [DataRowKey("ContainerGUID")]
        public Guid DeploymentSiteId { get; set; }

        [DataRowKey("ContainerName")]
        [Display(Name = "Deployment Site Name")]
        [Required]
        public string DeploymentSiteName { get; set; }

        [DataRowKey("CompanyName")]
        [Display(Name = "Company Name")]
        public string Companies { get; set; }
        public IList<SelectListItem> CompaniesList { get; set; }

        /// <summary>
        /// ReadyToDeploy and Status hold the chosen item's Value as an int, so only 0 and 1 match
        /// an entry.
        /// </summary>
        [DataRowKey("Deployed")]
        [Display(Name = "Ready to Deploy")]
        public int ReadyToDeploy { get; set; }
        public IList<SelectListItem> ReadyToDeployList { get; set; }

        [DataRowKey("Disabled")]
        [Display(Name = "Status")]
        public int Status { get; set; }
        public IList<SelectListItem> StatusList { get; set; }

    }
}
