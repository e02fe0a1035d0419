/*
 * Lists, loads, saves and deletes email templates stored in AMS_EmailTemplates. Grid and dropdown
 * reads use GetGridResults, and a single template is loaded through RelationFactory. Saving and
 * deleting go through the EmailTemplates object: get_Instance for an existing row, get_New for a
 * new one. Template names must be unique. A template that any workflow minor item template refers
 * to is flagged as used when edited and can't be deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AdminStudio.Data.RelationalObjects;
using WFM.Data.ViewModels;
using System.Web.Mvc;
using WFM.Data;


namespace WFM.DataService
{
    public class EmailTemplateService : LogicServiceBase<IEmailTemplateService>, IEmailTemplateService
    {
        string sqlEmailTemplates = "select * from AMS_EmailTemplates";

        /// <summary>
        /// get all the email templates
        /// </summary>
        public IEnumerable<EmailTemplatesList> GetEmailTemplateList()
        {
            return GetGridResults<EmailTemplatesList>(sqlEmailTemplates);
        }

        /// <summary>
        /// The Value and Text aliases match the SelectListItem property names, so GetGridResults
        /// can map the columns.
        /// </summary>
        string sqlEmailTemplatesFroDrodown = "SELECT ID AS Value, EmailTemplateName AS Text from AMS_EmailTemplates";

        /// <summary>
        /// get all the email templates for dropdown
        /// </summary>
        public IEnumerable<SelectListItem> GetEmailTemplates()
        {
            return GetGridResults<SelectListItem>(sqlEmailTemplatesFroDrodown);
        }

        string sqlEmailTemplateEdit = "select * from AMS_EmailTemplates where id='{0}'";

        /// <summary>
        /// Gets the email template for edit
        /// </summary>
        /// <param name="id">Email template to edit</param>
        /// <returns>email template edit objSave</returns>
        public EmailTemplateEdit EmailTemplateEdit(string id)
        {
            EmailTemplateEdit emailTemplate = new EmailTemplateEdit();

            if (!string.IsNullOrEmpty(id))
            {
                string strSql = string.Format(sqlEmailTemplateEdit, id.Replace("'", "''"));

                emailTemplate = AdminStudio.Data.RelationalObjects.RelationFactory.GetObjectResults<EmailTemplateEdit>(dbProvider, typeof(EmailTemplateEdit), strSql);
                emailTemplate.IsEmailTemplateUsed = EamilTemplateExistsForMinorStep(id);
            }
            return emailTemplate;
        }

        /// <summary>
        /// Generic save email template.
        /// </summary>
        /// <param name="emailTemplateEdit">object of type <see cref="EmailTemplateEdit"/></param>
        /// <returns>bool</returns>
        public bool SaveEmailTemplate(EmailTemplateEdit emailTemplateEdit)
        {
            if (Guid.Empty != emailTemplateEdit.EmailTemplateId)
            {
                EmailTemplates emailaddress = EmailTemplates.get_Instance(dbProvider, emailTemplateEdit.EmailTemplateId.ToString());
                
                // The name check runs only when the name changed, so saving without renaming never
                // clashes with the template's own name.
                if( emailaddress.EmailTemplateName !=emailTemplateEdit.EmailTemplateName && EamilTemplateNameExists( emailTemplateEdit.EmailTemplateName))
                {
                    return false;
                }

                emailaddress.EmailTemplateName = emailTemplateEdit.EmailTemplateName;
                emailaddress.EmailTemplateSubject = emailTemplateEdit.EmailtemplateSubject;
                emailaddress.Remarks = emailTemplateEdit.Remarks;
                // LastUpdate is set on every save, CreateDate only on insert.
                emailaddress.LastUpdate = DateTime.Now;
                emailaddress.Notification = emailTemplateEdit.BodyContent;
                emailaddress.Update();
            }
            else
            {
                EmailTemplates emailaddress = EmailTemplates.get_New(dbProvider);

                if (EamilTemplateNameExists(emailTemplateEdit.EmailTemplateName))
                {
                   return false;
                }

                emailaddress.EmailTemplateName = emailTemplateEdit.EmailTemplateName;
                emailaddress.EmailTemplateSubject = emailTemplateEdit.EmailtemplateSubject;
                emailaddress.Remarks = emailTemplateEdit.Remarks;
                emailaddress.CreateDate = DateTime.Now;
                emailaddress.LastUpdate = DateTime.Now;
                emailaddress.Notification = emailTemplateEdit.BodyContent;
                emailaddress.Insert();
                                
            }
            return true;
        }

        /// <summary>
        /// Delete the email template
        /// </summary>
        /// <param name="emailTemplateId">Selected email template id</param>
        /// <returns>boolean true or false</returns>
        public bool DeleteEmailTemplate(string emailTemplateId)
        {            
            if (!string.IsNullOrEmpty(emailTemplateId))
            {
                EmailTemplates emailaddress = EmailTemplates.get_Instance(dbProvider, emailTemplateId);
                       
                if (emailaddress != null && !EamilTemplateExistsForMinorStep(emailaddress.id))
                {
                    emailaddress.Delete();
                    return true;
                }
                else
                {                             
                    return false;
                }
            }
            else
            {             
                return false;
            }
        }

        /// <summary>
        /// Parses the id as a Guid first, so only a well-formed Guid reaches the SQL text, and a
        /// malformed id throws FormatException. It counts rows where any of four template columns
        /// holds that id; a template used only for rollback gives 1, so the result is true.
        /// </summary>
        private bool EamilTemplateExistsForMinorStep(string EmailTemplateId)
        {
            Guid etId = new Guid(EmailTemplateId);
           
            string strSQL = string.Format("SELECT COUNT(*) FROM  AMS_WFMinorItemTpl WHERE EmailTemplateIdStepComplete = '{0}' or EmailTemplateIdRollback='{0}' or EmailTemplateIdEdit='{0}' or EmailTemplateIdStepCompleted='{0}'", etId);

            object oEmailTemplates = dbProvider.ExecuteScalar(CommandType.Text, strSQL);
            int cnt = 0;
            if (oEmailTemplates != null)
            {
                cnt = Convert.ToInt32(oEmailTemplates.ToString());
            }
            return cnt > 0;

        }

        /// <summary>
        /// Counts templates with exactly this name, with quotes doubled. A null name throws on
        /// Replace.
        /// </summary>
        private bool EamilTemplateNameExists(string templateName)
        {

            string strSQL = string.Format("SELECT COUNT(*) FROM AMS_EmailTemplates WHERE EmailTemplateName = '{0}'", templateName.Replace("'","''"));
            object oEmailTemplates = dbProvider.ExecuteScalar(CommandType.Text, strSQL);
            int cnt = 0;

            if (oEmailTemplates != null)
            {
                cnt = Convert.ToInt32(oEmailTemplates.ToString());
            }
            return cnt > 0;

        }
    }
}
