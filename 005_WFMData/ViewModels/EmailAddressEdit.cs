/*
 * Backs the form that adds or edits one external e-mail address, which must be present and pass
 * the EmailAddress format check.
 */
using System;
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class EmailAddressEdit
    {
        public Guid ExternalEmailId { get; set; }

        [EmailAddress(ErrorMessage = "Enter a valid E-Mail in the format user@server.com..")]
        [Required]
        [DataType(DataType.EmailAddress)]
        public string ExternalEmailAddress { get; set; }

        /// <summary>
        /// Tagged with the ExternalEmailAddress column name, and carries no validation of its own.
        /// </summary>
        [DataRowKey("ExternalEmailAddress")]
        public string OldEmailAddress { get; set; }
    }
}
