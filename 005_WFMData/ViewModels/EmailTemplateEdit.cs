/*
 * Backs the form for one e-mail template: name, subject, remarks and a required body, plus a
 * dropdown of bracketed placeholder tokens for the body. The token list is built in the
 * constructor, and IsEmailTemplateUsed is a separate flag tagged internal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class EmailTemplateEdit
    {
        /// <summary>
        /// Adds 19 tokens whose Value is their position, from "0" for [CompanyName] to "18" for
        /// [ProductName]. A selection is identified by its Value string, so inserting a token in
        /// the middle shifts every later number; a new token goes at the end as "19". Some entries
        /// join two tokens, such as [Changed][Rejected] and [Major]/[Minor], and [Workflow
        /// Progress] contains a space.
        /// </summary>
        public EmailTemplateEdit()
        {
            NotificationList = new List<SelectListItem>();
            NotificationList.Add(new SelectListItem() { Text = "[CompanyName]", Value = "0" });
            NotificationList.Add(new SelectListItem() { Text = "[AppUploadPath]", Value = "1" });
            NotificationList.Add(new SelectListItem() { Text = "[CustomerName]", Value = "2" });
            NotificationList.Add(new SelectListItem() { Text = "[ApplicationName]", Value = "3" });
            NotificationList.Add(new SelectListItem() { Text = "[Changed][Rejected]", Value = "4" });
            NotificationList.Add(new SelectListItem() { Text = "[Major]/[Minor]", Value = "5" });
            NotificationList.Add(new SelectListItem() { Text = "[IssueText]", Value = "6" });
            NotificationList.Add(new SelectListItem() { Text = "[RollbackText]", Value = "7" });
            NotificationList.Add(new SelectListItem() { Text = "[TimeSpent]", Value = "8" });
            NotificationList.Add(new SelectListItem() { Text = "[ApplicationDataItem]", Value = "9" });
            NotificationList.Add(new SelectListItem() { Text = "[EditStepText]", Value = "10" });
            NotificationList.Add(new SelectListItem() { Text = "[Destination]", Value = "11" });
            NotificationList.Add(new SelectListItem() { Text = "[Workflow Progress]", Value = "12" });
            NotificationList.Add(new SelectListItem() { Text = "[Ok]", Value = "13" });
            NotificationList.Add(new SelectListItem() { Text = "[ProjectName]", Value = "14" });
            NotificationList.Add(new SelectListItem() { Text = "[Approve]", Value = "15" });
            NotificationList.Add(new SelectListItem() { Text = "[Reject]", Value = "16" });
            NotificationList.Add(new SelectListItem() { Text = "[AssignedUser]", Value = "17" });
            NotificationList.Add(new SelectListItem() { Text = "[ProductName]", Value = "18" });
        }

        [DataRowKey("Id")]
        public Guid EmailTemplateId { get; set; }

        [Required]
        public string EmailTemplateName { get; set; }

        [Required]
        public string EmailtemplateSubject { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Holds the chosen item's Value; nothing here copies the token into BodyContent.
        /// </summary>
        public string NotificationSelected { get; set; }
        public IList<SelectListItem> NotificationList { get; set; }

        /// <summary>
        /// The body is required, tagged with the Notification column name and labelled Body.
        /// </summary>
        [DataRowKey("Notification")]
        [DisplayName(@"Body")]
        [Required]
        public string BodyContent { get; set; }

        [InternalField]
        public bool IsEmailTemplateUsed { get; set; }
    }
}
