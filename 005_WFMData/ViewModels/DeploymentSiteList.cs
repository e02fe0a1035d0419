/*
 * Describes one row of the deployment site list: a Guid id tagged internal, a linked site name,
 * and company, disabled and deployed values as strings.
 */
using System;
using WFM.CommonHelper.DataAnotation;
using System.ComponentModel.DataAnnotations;


namespace WFM.Data.ViewModels
{
    public class DeploymentSiteList
    {
        [DataRowKey("ContainerGuid")]
        [InternalField(false)]     
        public Guid DeploymentSiteId { get; set; }
        /// <summary>
        /// The Link attribute names the DeploymentSiteId property as a string, so the two must be
        /// renamed together.
        /// </summary>
        [Link("Edit", "DeploymentSite", "DeploymentSiteId", false)]
        public string ContainerName { get; set; }
        public string CompanyName { get; set; }  
        public string Disabled { get; set; }
        public string Deployed { get; set; }
    }
}
