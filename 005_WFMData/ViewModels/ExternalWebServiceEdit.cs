/*
 * Backs the form for an external web service. Name and URL are required, the optional user name,
 * password and domain have length caps, and the authentication choice is an int picked from a
 * fixed dropdown.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;


namespace WFM.Data.ViewModels
{
    public class ExternalWebServiceEdit
    {
        /// <summary>
        /// Items appear in display order, not value order: SystemAccount has Value "3" but comes
        /// before CredentialsProvidedExplicitly with "2". AuthenticationId holds the chosen Value,
        /// so changing a number changes what a stored choice means, while reordering entries only
        /// changes the display.
        /// </summary>
        public ExternalWebServiceEdit()
        {
            this.AuthenticationType = new List<SelectListItem>();

            this.AuthenticationType.Add(new SelectListItem() { Text = "Anonymous", Value = "0" });
            this.AuthenticationType.Add(new SelectListItem() { Text = "LoggedInUserCredentials", Value = "1" });
            this.AuthenticationType.Add(new SelectListItem() { Text = "SystemAccount", Value = "3" });
            this.AuthenticationType.Add(new SelectListItem() { Text = "CredentialsProvidedExplicitly", Value = "2" });
        }

        [DataRowKey("ID")]
        public string WebServiceSourceId { get; set; }

        [Required]
        public string ExternalWebServiceName { get; set; }

        [Required]
        public string URL { get; set; }

        [StringLength(100)]
        [DataRowKey("Username")]
        public string WSUsername { get; set; }

        [StringLength(256)]
        [DataRowKey("Password")]
        public string WSPassword { get; set; }

        [StringLength(256)]
        [DataRowKey("Domain")]
        public string WSDomain { get; set; }

        [DataRowKey("AuthenticationType")]
        [Required]
        public int AuthenticationId { get; set; }
        public IList<SelectListItem> AuthenticationType { get; set; }

        public bool IsSourceBeingUsed { get; set; }
    }
}
