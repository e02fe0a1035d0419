/*
 * One row of the e-mail template list: a linked name, subject and remarks tagged internal, and
 * creation and update times.
 */
using System;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class EmailTemplatesList
    {
        [InternalField(false)]
        public string id { get; set; }

        /// <summary>
        /// "id" must match the lowercase property name above.
        /// </summary>
        [GridLinkColumn("Edit", "EmailTemplate", "id")]
        public string EmailTemplateName { get; set; }

        [InternalField(false)]
        public string EmailtemplateSubject { get; set; }

        [InternalField(false)]
        public string Remarks { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
