/*
 * One row of the external e-mail list; its link attribute refers to the ExternalEmailId property
 * by name.
 */
using System;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class EmailAddressList
    {
        [InternalField(false)]
        public Guid ExternalEmailId { get; set; }
        [GridLinkColumn("Edit", "EmailAddress", "ExternalEmailId")]
        public string ExternalEmailAddress { get; set; }
    }
}
