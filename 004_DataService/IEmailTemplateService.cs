using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data.ViewModels;
using WFM.Data;

namespace WFM.DataService
{
    /// <summary>
    /// Deletion here is by template ID string. GetEmailTemplates returns select-list items,
    /// separate from the grid list.
    /// </summary>
    public interface IEmailTemplateService : ILogicService
    {
        /// <summary>
        /// Gets list of all email templates with name, subject and sender address.
        /// </summary>
        IEnumerable<EmailTemplatesList> GetEmailTemplateList();

        /// <summary>
        /// Gets single email template with the given template id.
        /// </summary>
        EmailTemplateEdit EmailTemplateEdit(string id);

        /// <summary>
        /// Saves the email template details.
        /// </summary>
        bool SaveEmailTemplate(EmailTemplateEdit emailTemplateEdit);

        /// <summary>
        /// Deletes the email template.
        /// </summary>
        bool DeleteEmailTemplate(string emailTemplateId);

        /// <summary>
        /// Gets email templates.
        /// </summary>
        IEnumerable<SelectListItem> GetEmailTemplates();
    }
}
