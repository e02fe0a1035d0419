/*
 * Grid row for a user's notification message. MessageID is the key, and Subject and Message render
 * through templates. CreatedOn carries the SortBy attribute. The sender, update and type fields
 * are marked as internal fields.
 */
using System;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class UserNotificationsList
    {


        [ValueTemplate("Templates/ShowNotification")]
        public string Subject { get; set; }

        [InternalField(false)]
        public Guid PersonID { get; set; }

        [OptionalField]
        public WFMEnums.NotificationMessageStatus MessageStatus { get; set; }

        /// <summary>
        /// SortBy is set with the arguments false and 1.
        /// </summary>
        [SortBy(false, 1)]
        public DateTime CreatedOn { get; set; }
        [InternalField(false)]
        public DateTime UpdatedOn { get; set; }
        [InternalField(false)]
        public Guid UpdatedBy { get; set; }
        [GridKeyColumn(null, null, null)]
        public Guid MessageID { get; set; }
        [InternalField(false)]
        public WFMEnums.NotificationMessageType MessageType { get; set; }
        [InternalField(false)]
        public WFMEnums.NotificationMessagePriority MessagePriority { get; set; }
        [ValueTemplate("Templates/ShowMessageText")]
        public string Message { get; set; }
        [InternalField(false)]
        public Guid MessageFrom { get; set; }

        /// <summary>
        /// SentBy is a display string, separate from the MessageFrom Guid.
        /// </summary>
        public string SentBy { get; set; }

    }
}
