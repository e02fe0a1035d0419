using System.Collections.Generic;
using WFM.Data.ViewModels;
using WFM.Data;

namespace WFM.DataService
{
    /// <summary>
    /// Edit takes a string ID, while Delete takes the whole edit model rather than an ID.
    /// </summary>
    public interface IEmailAddressService : ILogicService
    {
        /// <summary>
        /// Gets list of email address and email type.
        /// </summary>
        IEnumerable<EmailAddressList> GetEmailAddress();

        /// <summary>
        /// Gets single email with the given email id.
        /// </summary>
        EmailAddressEdit Edit(string EmailAddressId);

        /// <summary>
        /// Saves the email address details.
        /// </summary>
        bool Save(EmailAddressEdit emailAddressEdit);

        /// <summary>
        /// Deletes the email address.
        /// </summary>
        bool Delete(EmailAddressEdit emailAddressEdit);
    }
}
