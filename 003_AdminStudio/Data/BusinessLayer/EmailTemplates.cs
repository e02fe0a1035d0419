/*
 * Holds the text fields and timestamps of one email template as plain get/set values, with no
 * database or mail logic of its own.
 */
using System;
using System.Web;

namespace AdminStudio.Data.BusinessLayer
{
    public class EmailTemplates
    {
        /// <summary>
        /// ID has only a getter and nothing in the class assigns it, so it stays an empty string
        /// for every instance.
        /// </summary>
        private string _id = string.Empty;
        private string _emailTemplateName = string.Empty;
        private string _emailTemplateSubject = string.Empty;
        private string _emailTemplateNotification = string.Empty;
        private string _emailRemarks = string.Empty;
        /// <summary>
        /// Both dates default to the moment the object is constructed until a caller sets them.
        /// </summary>
        private DateTime _emailCreateDate = DateTime.Now;
        private DateTime _emailLastUpdate = DateTime.Now;

        public string ID
        {
            get { return _id; }
        }

        public string TemplateName
        {
            get { return _emailTemplateName; }
            set { _emailTemplateName = value; }
        }

        public string EmailTemplateSubject
        {
            get { return _emailTemplateSubject; }
            set { _emailTemplateSubject = value; }
        }

        public string EmailTemplateNotification
        {
            get { return _emailTemplateNotification; }
            set { _emailTemplateNotification = value; }
        }

        public string EmailRemarks
        {
            get { return _emailRemarks; }
            set { _emailRemarks = value; }
        }

        public DateTime CreateDate
        {
            get { return _emailCreateDate; }
            set { _emailCreateDate = value; }
        }

        public DateTime LastUpdateDate
        {
            get { return _emailLastUpdate; }
            set { _emailLastUpdate = value; }
        }
    }
}
