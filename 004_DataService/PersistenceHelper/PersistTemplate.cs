/*
 * Stores and edits workflow template records and their email notification settings by building SQL
 * text and passing it to the shared DBProvider, with some work done through AMSBusinessLayer and
 * relational object helpers. Each write stamps the current user's PersonID and CompanyId held by
 * the instance. Inserts first check the name against existing templates of the same company.
 * Notification changes are written to the template email rows and then copied or propagated to the
 * project email rows of contracts built from that template.
 */
using AdminStudio.Data;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;


namespace WFM.DataService.PersistenceHelper
{
    public class PersistTemplate
    {
        /// <summary>
        /// Provider and user are set once in the constructor and shared by every method; the user
        /// supplies UpdatedBy, SCompanyID and the company for duplicate checks.
        /// </summary>
        DBProvider dbProvider;
        WFMUser CurrentUser;

        public PersistTemplate(DBProvider provider, WFMUser currentUser)
        {
            dbProvider = provider;
            CurrentUser = currentUser;
        }
        /// <summary>
        /// When the name already exists for the user's company, no row is written and the template
        /// comes back with its TemplateID left as it was given; otherwise TemplateID is set to the
        /// new id.
        /// </summary>
        public TemplateMain InsertTemplate(TemplateMain template)
        {
            if(!ValidateName(template.TemplateName, CurrentUser.CompanyId))
            {
                return template;
            }

            string id = dbProvider.GetNewID().ToString();
            string str = string.Empty;
            // Both counters start at 0, CreateDate and LastUpdate come from two separate
            // GetUniversalDateTime calls, and IsGlobal is written as 0 or 1; TemplateType is
            // concatenated without quotes as a number.
            str = "INSERT INTO AMS_Templates "
                + "(TemplateID, TemplateName, DataMajorCnt, WFMajorCnt, CreateDate, LastUpdate, UpdatedBy, TemplateFilePathURL, TemplateType, SCompanyID, IsGlobal) "
                + "VALUES "
                + "('" + id + "',N'" + template.TemplateName.Replace("'", "''")
                + "', 0, 0 ,'"
                + DateTimeHelper.GetUniversalDateTime() + "' ,'"
                + DateTimeHelper.GetUniversalDateTime() + "' , '"
                + EscapeSql(CurrentUser.PersonID) + "', N'"
                + EscapeSql(template.FolderName) + "', "
                + template.TemplateType + ", '"
                + EscapeSql(CurrentUser.CompanyId)
                + "', "
                + Convert.ToInt32(template.IsGlobal)
                + ")";
            dbProvider.ExecuteNonQuery(CommandType.Text, str);

            template.TemplateID = id;
            return template;
        }
        /// <summary>
        /// Always returns true; the row update runs before the contract flag is changed, so the
        /// flag follows the status just saved.
        /// </summary>
        public bool EditTemplate(TemplateMain template)
        {

            string str = string.Empty;
            str = "UPDATE AMS_Templates SET TemplateName = N'" 
                + template.TemplateName.Replace("'","''") 
                + "', LastUpdate = '"
                + DateTimeHelper.GetUniversalDateTime()
                + "' , UpdatedBy = '" 
                + EscapeSql(CurrentUser.PersonID)
                + "', TemplateFilePathURL = N'" 
                + EscapeSql(template.FolderName) 
                + "', TemplateType = " 
                + template.TemplateType 
                + ", Status = " + (int)template.Status
                + ", IsGlobal = " 
                + Convert.ToInt32(template.IsGlobal)
                + " WHERE TemplateID = '" 
                + EscapeSql(template.TemplateID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, str);

            TemplateStatus status = template.Status;
            // A status of 0 or below sets the contract disable flag to 1, any positive status
            // clears it to 0; for example a status cast to 0 gives SetContractDisableFlag(1).
            if((int)status <= 0)
            {
                var  templ = new AMSBusinessLayer.Template(dbProvider, template.TemplateID);
                templ.SetContractDisableFlag(1);
            }
            else
            {
                int flag = 0;
                var t1=new AMSBusinessLayer.Template(dbProvider, template.TemplateID); 
                t1.SetContractDisableFlag(flag);
            }

            return true;
        }

        /// <summary>
        /// Items with IsPerson equal to 0 go through the role path together with the user's
        /// company; any other value sends RoleId on as a person id. Always returns true.
        /// </summary>
        public bool UpdateTemplateRootNotifications(IEnumerable<TemplateRootNotification> notifications, string templateid)
        {
            foreach(var item in notifications)
            {
                //RootRole
                if(item.IsPerson == 0)
                {
                    UpdateRootNotification(templateid, item.RoleId, CurrentUser.CompanyId, item.EventType);
                }
                else
                {
                    UpdateRootUserNotification(templateid, item.RoleId, item.EventType);
                }
            }
           

            return true;
        }

        /// <summary>
        /// Sends every notification of the template through the role path, using the template's own
        /// id.
        /// </summary>
        private void UpdateTemplateNOtification(TemplateMain template)
        {
            foreach(var item in template.TemplateNotifications)
            {
                UpdateRootNotification(template.TemplateID, item.RoleId, CurrentUser.CompanyId, item.EventType);
            }
        }

        public bool DeleteTemplate(string templateId)
        {
            new AMSBusinessLayer.Template(dbProvider, templateId).Delete();
            return true;
        }
        /// <summary>
        /// True only when no template with this name exists for the company.
        /// </summary>
        protected bool ValidateName(string TemplateName, string companyId)
        {
            if (CheckDuplicateTemplateName(TemplateName, companyId))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        protected bool CheckDuplicateTemplateName(string TemplateName, string CompanyID)
        {
            // The Hashtable holds the column values passed to get_Selections; any returned row
            // counts as a duplicate.
            Hashtable search = new Hashtable();
            search.Add("TemplateName", TemplateName);
            search.Add("SCompanyID", CompanyID);

            var collection = AdminStudio.Data.RelationalObjects.Template.get_Selections(dbProvider, search);

            if (collection.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// With no template email row for this template and role, a row is inserted and then copied
        /// into AMS_ProjectEmails once per contract of the template; otherwise the existing row's
        /// EventType is changed and pushed to those contracts' project emails.
        /// </summary>
        private void UpdateRootNotification(string templateid,string roleid,string companyID,int notification)
        {
            var t = CheckRootAvailability(templateid, roleid);
            if(t == 0)
            {
                //templateemail insert
                TemplateEmail templateemail = TemplateEmail.get_New(dbProvider);
                
                templateemail.TemplateID_ = templateid;
                templateemail.RoleID_ = roleid;
                templateemail.EventType = notification;
                
                templateemail.Insert();

                //update project email table
                var contracts = Contract.get_All_By_Template(dbProvider, templateid);
                foreach (Contract contract in contracts)
                {
                    StringBuilder strEmailInsert = new StringBuilder();
                    strEmailInsert.AppendFormat("INSERT INTO AMS_ProjectEmails(ContractID_,RoleID_,EventType,ExternalEmailId,PersonID_) ");
                    // The contract id is selected as a constant, so each contract receives a copy
                    // of the template email row just inserted for the role.
                    strEmailInsert.AppendFormat("SELECT '{0}', RoleID_, EventType, ExternalEmailId, PersonID_ FROM AMS_TemplateEmails ", EscapeSql(contract.ContractID));
                    strEmailInsert.AppendFormat("WHERE TemplateID_='{0}' and RoleID_='{1}'", EscapeSql(templateid), EscapeSql(roleid));

                    dbProvider.ExecuteNonQuery(CommandType.Text, strEmailInsert.ToString());
                }
            }
            else
            {
                TemplateEmail templateemail = TemplateEmail.get_Instance_By_RoleID(dbProvider, roleid, templateid);
                templateemail.EventType = notification;
                templateemail.Update();

                string updPEmail = string.Empty;
                // The join limits the update to project emails of contracts whose TemplateID
                // matches, taking EventType from the template email row of the same role.
                updPEmail = string.Format("update AMS_ProjectEmails set [EventType]=t.EventType from AMS_TemplateEmails t,AMS_ProjectEmails p,AMS_Contracts c where t.RoleID_=p.RoleID_ and c.ContractID=p.ContractID_ and c.TemplateID=t.TemplateID_ and t.TemplateID_='{0}' and p.RoleID_='{1}'", EscapeSql(templateid), EscapeSql(roleid));
                dbProvider.ExecuteNonQuery(CommandType.Text, updPEmail);
            }
           
        }

        /// <summary>
        /// Returns 0 when no template email row exists for the pair and 1 when one does.
        /// </summary>
        private int CheckRootAvailability(string templateid, string roleid)
        {
            TemplateEmail emailtem = TemplateEmail.get_Instance_By_TemplateID_RoleID(dbProvider, roleid, templateid);
            if(emailtem == null)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Same propagation as the role branch, but rows are matched on PersonID_ instead of
        /// RoleID_; there is no insert path, so the template email row is looked up and updated
        /// directly.
        /// </summary>
        private void UpdateRootUserNotification(string templateid,string personid,int notification )
        {
            TemplateEmail templateemail = TemplateEmail.get_Instance_By_PersonID(dbProvider, personid, templateid);
            templateemail.EventType = notification;
            templateemail.Update();

            string updPEmail = string.Empty;
            updPEmail = string.Format("update AMS_ProjectEmails set [EventType]=t.EventType from AMS_TemplateEmails t,AMS_ProjectEmails p,AMS_Contracts c where t.PersonID_=p.PersonID_ and c.ContractID=p.ContractID_ and c.TemplateID=t.TemplateID_ and t.TemplateID_='{0}' and p.PersonID_='{1}'", EscapeSql(templateid), EscapeSql(personid));
            dbProvider.ExecuteNonQuery(CommandType.Text, updPEmail);
        }

        /// <summary>
        /// Converts the value to text and doubles each single quote so it fits inside a quoted SQL
        /// literal; for example it's becomes it''s.
        /// </summary>
        private static string EscapeSql(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
