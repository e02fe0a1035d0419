/*
 * Manages who is notified about template events, mirrors each change into the contracts already
 * created from the template, and supplies SQL lookups for drop-down lists.
 * InsertNotificationforUser and RemovePersonNotification work on workflow items. They add or
 * delete AMS_TemplateRole rows for a person on a major item and all of its minor items, then copy
 * or delete the matching AMS_ItemRole rows for each contract of the template. With no item ids,
 * InsertNotificationforUser instead records a template-level email subscription and copies it to
 * AMS_ProjectEmails, which DeleteRootUserorGroup later removes. Values that these methods place
 * into SQL go through EscapeSqlValue and run on the shared dbProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Globalization;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;
using System.Web.Mvc;

namespace WFM.DataService
{
    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {

        /// <summary>
        /// Format template: {0} is a table and {1} a column, both inserted unquoted, and {2} is a
        /// value compared inside quotes. ISNULL makes the query return 0 rather than NULL when no
        /// row matches.
        /// </summary>
        private string sqlSortOrderQury = "SELECT ISNULL(Max(sortOrder),0) FROM {0} WHERE {1}='{2}'";
        /// <summary>
        /// Lists active templates (status 1) owned by company {0}, plus IsGlobal templates of other
        /// companies, leaving out rows that have an OriginalTemplateID. Each row carries the owning
        /// company name and is sorted by company, then template name. Both {0} placeholders take
        /// the same argument from one string.Format call.
        /// </summary>
        private string sqlCopyTemplate = "SELECT TemplateID, TemplateName,c.companyname FROM AMS_Templates t, AMS_Company c " +
                                 "  WHERE t.status=1 and (SCompanyID='{0}' " +
                                 " OR ( SCompanyID <> '{0}'" +
                                 " AND IsGlobal = 1)) " +
                                 " AND t.SCompanyID = c.CompanyID " +
                                 " AND OriginalTemplateID IS NULL " +
                                 " ORDER BY companyname, templatename";
        string sqlMajotItemType = "SELECT WFMajorItemType " +
                                  " FROM AMS_WFMajorItemTpl " +
                                  " WHERE WFMajorItemID = '{0}'";

        /// <summary>
        /// Returns the CompanyID of any AMS_Person row matching fixed first-name, last-name and
        /// user-name literals; takes no format arguments.
        /// </summary>
        private string sqlsuamsCompanyId = "SELECT CompanyID FROM [dbo].[AMS_Person] WHERE FName='Super' AND LName='AMS' AND UserName='suams'";

        /// <summary>
        /// Counts data major items of type 20 in template {0}, leaving item {1} out of the count;
        /// the next query does the same for workflow major items of type 40.
        /// </summary>
        private string sqlGetASTypeCountForDataGroup = "SELECT COUNT(DATAMAJORITEMID) FROM AMS_DATAMAJORITEMTPL WHERE TEMPLATEID = '{0}' AND DataMajorItemID <> '{1}' AND DATAMAJORITEMTYPE =20";

        private string sqlGetASTypeCountForWFPhase = "SELECT COUNT(WFMAJORITEMID) FROM AMS_WFMAJORITEMTPL WHERE TEMPLATEID = '{0}' AND WFMAJORITEMID <> '{1}' AND WFMAJORITEMTYPE =40";

        /// <summary>
        /// Counts templates whose CopiedTemplateID is {0}.
        /// </summary>
        private string sqlChildTemplateInfo = "select count(*) from AMS_Templates where CopiedTemplateID = '{0}'";
        /// <summary>
        /// COUNT on a column counts only non-null values, so this gives 0 for a template whose
        /// CopiedTemplateID is null.
        /// </summary>
        private string sqlIsChildTemplate = "select count(copiedtemplateid) from AMS_Templates where templateid = '{0}'";

        StringBuilder m_sbError = new StringBuilder();
        #region Notification Section
        /// <summary>
        /// The ids in objNotification pick one of two modes. With a non-empty TemplateID and a
        /// non-empty MajorID or MinorID, it grants item-level roles and returns; otherwise it adds
        /// a template-level email subscription. A null TemplateID throws NullReferenceException at
        /// the Length check, while null MajorID and MinorID are first turned into empty strings.
        /// </summary>
        public void InsertNotificationforUser(ObjectNotification objNotification)
        {
            #region Variable Declaration
            int irecNo = 0;
            int dataWFType = 0;
            int majorminorType = 0;
            string templateId = string.Empty;
            string majorId = string.Empty;
            string minorId = string.Empty;
            string personId = string.Empty;
            #endregion
            templateId = objNotification.TemplateID;
            majorId = string.IsNullOrEmpty(objNotification.MajorID) ? string.Empty : objNotification.MajorID;
            minorId = string.IsNullOrEmpty(objNotification.MinorID) ? string.Empty : objNotification.MinorID;
            personId = objNotification.PersonID;
            int eventId = objNotification.Notification;
            if (templateId.Length > 0)
            {
                if (majorId.Length > 0 || minorId.Length > 0)
                {
                    #region to access all minor items for selected major item
                    // Every role created here gets permission 'W', and DataWFType and
                    // MajorMinorType are both 1, for minor and major items alike.
                    char permission = 'W';
                    // Minor items are found from majorId only; MinorID matters only in the mode
                    // check above.
                    IList lstWFMinorItem = AdminStudio.Data.RelationalObjects.WFMinorItemTpl.get_All_In_MajorItem(dbProvider, majorId);
                    if (lstWFMinorItem.Count > 0)
                    {
                        foreach (AdminStudio.Data.RelationalObjects.WFMinorItemTpl wfItem in lstWFMinorItem)
                        {
                            // irecNo is 1 when the person already has a role on this minor item in
                            // this template; only items without one get a new row.
                            if (AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, wfItem.WFMinorItemID, personId, templateId) == null)
                                irecNo = 0;
                            else
                                irecNo = 1;

                            if (irecNo == 0)
                            {
                                dataWFType = 1;
                                majorminorType = 1;
                                AdminStudio.Data.Model.RelationalObjects.TemplateRole objRole = AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_New(dbProvider);
                                objRole.ItemID = wfItem.WFMinorItemID;
                                objRole.TemplateID = templateId;
                                objRole.PersonID_ = personId;
                                objRole.Permission = permission;
                                objRole.DataWFType = dataWFType;
                                objRole.MajorMinorType = majorminorType;
                                objRole.EventType = eventId;
                                // Insert must come before the contract loop, because each INSERT
                                // ... SELECT below copies the AMS_TemplateRole row just written;
                                // in the other order nothing would be copied.
                                objRole.Insert();
                                //Add this role to all Contracts
                                List<AdminStudio.Data.RelationalObjects.Contract> contracts = AdminStudio.Data.RelationalObjects.Contract.get_All_By_Template(dbProvider, templateId);
                                // One AMS_ItemRole row per contract of the template; with no
                                // contracts the role exists only at template level.
                                foreach (AdminStudio.Data.RelationalObjects.Contract con in contracts)
                                {
                                    StringBuilder sb = new StringBuilder();
                                    sb.AppendFormat("INSERT INTO AMS_ItemRole(ContractID,ItemID,MajorMinorType,DataWFType,Permission,EventType,PersonID_) ");
                                    sb.AppendFormat("SELECT '{0}', ItemID, MajorMinorType, DataWFType, Permission, EventType, PersonID_ FROM AMS_TemplateRole ", EscapeSqlValue(con.ContractID));
                                    sb.AppendFormat("WHERE TemplateID='{0}' and PersonID_='{1}' and ItemID='{2}'", EscapeSqlValue(templateId), EscapeSqlValue(personId), EscapeSqlValue(wfItem.WFMinorItemID));

                                    dbProvider.ExecuteNonQuery(CommandType.Text, sb.ToString());
                                }
                            }
                        }
                    }
                    #endregion

                    #region  to access the parent major item
                    // Handles the major item itself after its minor items. Example: major item M
                    // has minor items A and B, and the person already has a role on A; the call
                    // adds roles for B and M and copies each one to every contract of the
                    // template.
                    if (AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, majorId, personId, templateId) == null)
                        irecNo = 0;
                    else
                        irecNo = 1;
                    if (irecNo == 0)
                    {
                        majorminorType = 1;
                        dataWFType = 1;
                        AdminStudio.Data.Model.RelationalObjects.TemplateRole objRole = AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_New(dbProvider);
                        objRole.ItemID = majorId;
                        objRole.TemplateID = templateId;
                        objRole.PersonID_ = personId;
                        objRole.Permission = permission;
                        objRole.DataWFType = dataWFType;
                        objRole.MajorMinorType = majorminorType;
                        objRole.EventType = eventId;
                        objRole.Insert();
                        //Add this role to all Contracts
                        List<AdminStudio.Data.RelationalObjects.Contract> contracts = AdminStudio.Data.RelationalObjects.Contract.get_All_By_Template(dbProvider, templateId);
                        foreach (AdminStudio.Data.RelationalObjects.Contract con in contracts)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat("INSERT INTO AMS_ItemRole(ContractID,ItemID,MajorMinorType,DataWFType,Permission,EventType,PersonID_) ");
                            sb.AppendFormat("SELECT '{0}', ItemID, MajorMinorType, DataWFType, Permission, EventType, PersonID_ FROM AMS_TemplateRole ", EscapeSqlValue(con.ContractID));
                            sb.AppendFormat("WHERE TemplateID='{0}' and PersonID_='{1}' and ItemID='{2}'", EscapeSqlValue(templateId), EscapeSqlValue(personId), EscapeSqlValue(majorId));

                            dbProvider.ExecuteNonQuery(CommandType.Text, sb.ToString());
                        }
                    }
                    #endregion
                    // Returning here means item-level roles and the template email subscription
                    // are never created by the same call.
                    return;
                }
            }
            // Reached when the template id is empty or both item ids are empty. Adds one
            // AMS_TemplateEmails row for the person unless one already exists for this template,
            // then copies it into AMS_ProjectEmails for every contract, in the same way roles are
            // copied above.
            if (AdminStudio.Data.Model.RelationalObjects.TemplateEmail.get_Instance_By_PersonID(dbProvider, personId, templateId) == null)
            {
                AdminStudio.Data.Model.RelationalObjects.TemplateEmail objTemplateEmail = AdminStudio.Data.Model.RelationalObjects.TemplateEmail.get_New(dbProvider);
                objTemplateEmail.TemplateID_ = templateId;
                objTemplateEmail.EventType = eventId;
                objTemplateEmail.PersonID_ = personId;
                objTemplateEmail.Insert();

                //Add this email to all Project contracts based on this template
                List<AdminStudio.Data.RelationalObjects.Contract> contracts = AdminStudio.Data.RelationalObjects.Contract.get_All_By_Template(dbProvider, templateId);
                foreach (AdminStudio.Data.RelationalObjects.Contract con in contracts)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("INSERT INTO AMS_ProjectEmails(ContractID_,EventType,PersonID_) ");
                    sb.AppendFormat("SELECT '{0}', EventType, PersonID_ FROM AMS_TemplateEmails ", EscapeSqlValue(con.ContractID));
                    sb.AppendFormat("WHERE TemplateID_='{0}' and PersonID_='{1}'", EscapeSqlValue(templateId), EscapeSqlValue(personId));
                    dbProvider.ExecuteNonQuery(CommandType.Text, sb.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the role for item, person and template through the Relation base type. The
        /// lookup result is used without a null check; the callers shown here call this only after
        /// confirming that the role exists.
        /// </summary>
        private void DeleteUserorGroup(string strpersonid, string strtemplateid, string strItemid)
        {
            ((AdminStudio.Data.RelationalObjects.Relation)AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_Instance_By_PersonID(dbProvider, strItemid, strpersonid, strtemplateid)).Delete();
        }

        /// <summary>
        /// Removes a person's roles on a major item and its minor items, both from the template and
        /// from contracts built on it; roleid serves as the person id. Returns true in every case,
        /// including when nothing matched or both ids are empty. Template-level email rows are left
        /// for DeleteRootUserorGroup.
        /// </summary>
        public bool RemovePersonNotification(string TemplateId, string MajorID, string MinorID, string roleid)
        {
            #region Variable Declaration

            bool bPersonDeleted = true;
            string personId = string.Empty;
            string templateId = string.Empty;

            #endregion

            personId = roleid;
            templateId = TemplateId;

            #region To Remove Notification of SU
            if (MajorID.Length > 0 || MinorID.Length > 0)
            {
                #region to access all minor items for selected major item

                int irecNo;
                IList lstWFMinorItem = AdminStudio.Data.RelationalObjects.WFMinorItemTpl.get_All_In_MajorItem(dbProvider, MajorID);
                if (lstWFMinorItem.Count > 0)
                {
                    foreach (AdminStudio.Data.RelationalObjects.WFMinorItemTpl wfItem in lstWFMinorItem)
                    {
                        if (AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, wfItem.WFMinorItemID, personId, templateId) == null)
                            irecNo = 0;
                        else
                            irecNo = 1;
                        // Deletes the template role first, then its contract copies, which are
                        // found by joining AMS_ItemRole to AMS_Contracts on the template id.
                        if (irecNo == 1)
                        {
                            DeleteUserorGroup(personId, templateId, wfItem.WFMinorItemID);
                            //Remove Role from active contracts
                            string sqlDelete = string.Empty;
                            sqlDelete = string.Format("delete from AMS_ItemRole where ItemRoleID in(select t1.ItemRoleID from AMS_ItemRole t1 inner join AMS_Contracts t2 on t1.ContractID =t2.ContractID where t2.TemplateID='{0}' and t1.PersonID_='{1}' and t1.ItemID='{2}')",
                                EscapeSqlValue(templateId), EscapeSqlValue(personId), EscapeSqlValue(wfItem.WFMinorItemID));
                            dbProvider.ExecuteNonQuery(CommandType.Text, sqlDelete);
                        }
                    }
                }
                #endregion

                #region To Remove Notification from Major ID
                if (AdminStudio.Data.Model.RelationalObjects.TemplateRole.get_Instance_By_ItemID_TempID_PersonID(dbProvider, MajorID, personId, templateId) == null)
                    irecNo = 0;
                else
                    irecNo = 1;
                if (irecNo == 1)
                {
                    DeleteUserorGroup(personId, templateId, MajorID);
                    //Remove Role from active contracts
                    string sqlDelete = string.Empty;
                    sqlDelete = string.Format("delete from AMS_ItemRole where ItemRoleID in(select t1.ItemRoleID from AMS_ItemRole t1 inner join AMS_Contracts t2 on t1.ContractID =t2.ContractID where t2.TemplateID='{0}' and t1.PersonID_='{1}' and t1.ItemID='{2}')",
                        EscapeSqlValue(templateId), EscapeSqlValue(personId), EscapeSqlValue(MajorID));
                    dbProvider.ExecuteNonQuery(CommandType.Text, sqlDelete);
                }
                #endregion
            }
            #endregion


            return bPersonDeleted;
        }

        /// <summary>
        /// Returns the first permission from GetObjectPermissions whose RoleId equals roleId, or
        /// null when none matches.
        /// </summary>
        public Data.ViewModels.TemplateObjectPermission GetParentNotificaitonPermission(string objectId, string templateid, string parentid, string roleId)
        {
            return GetObjectPermissions(objectId, templateid, parentid).Where(m => m.RoleId.Equals(roleId)).FirstOrDefault();
        }

        /// <summary>
        /// Summarises AMS_TemplateRole rows on the minor items of one major item, one row per
        /// RoleID/PersonID_ pair. A group row has the RoleID as Value and its row count as Text; a
        /// person row has the person id as Value and the average EventType as Text. Example: a role
        /// on three minor items gives Text 3. The Value and Text aliases match SelectListItem.
        /// </summary>
        public IEnumerable<SelectListItem> GetOverRiddenRolesforPhase(string MajorId)
        {
            string sqlrolecount = string.Format("select case when RoleID is null then PersonID_ else RoleID end as Value,case when RoleID is not null then  Count(*) else avg(EventType) end Text from AMS_TemplateRole " +
              " where ItemID in " +
              "  (select WFMinorItemID from AMS_WFMinorItemTpl where WFMajorItemID = '{0}') " +
              " group by RoleID,PersonID_", EscapeSqlValue(MajorId));

            return GetGridResults<SelectListItem>(sqlrolecount);



        }

        /// <summary>
        /// For each template email subscription of the person, deletes it along with the person's
        /// AMS_ProjectEmails rows in contracts of this template. The delete statement is the same
        /// on every pass, so later passes remove nothing more. Returns true whether or not any row
        /// existed.
        /// </summary>
        public bool DeleteRootUserorGroup(string strpersonid, string strtemplateid)
        {
            foreach (AdminStudio.Data.Model.RelationalObjects.TemplateEmail item in AdminStudio.Data.Model.RelationalObjects.TemplateEmail.get_ListOfInstance_By_PersonID(dbProvider, strpersonid, strtemplateid))
            {
                ((AdminStudio.Data.RelationalObjects.Relation)item).Delete();
                //Remove Email from active Project Contracts
                string sqlDelete = string.Empty;
                sqlDelete = string.Format("delete from AMS_ProjectEmails where ProjectEmailsID in(select t1.ProjectEmailsID from AMS_ProjectEmails t1 inner join AMS_Contracts t2 on t1.ContractID_ =t2.ContractID where t2.TemplateID='{0}' and t1.PersonID_='{1}')", EscapeSqlValue(strtemplateid), EscapeSqlValue(strpersonid));
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlDelete);
            }
            return true;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        #endregion

        #region Drop Downs-Values

        public IEnumerable<SelectListItem> GetTargetEnvironments()
        {
            // Text joins name and architecture; for example, Name X with Architecture x64 shows as
            // "X (x64)". with (nolock) reads without taking shared locks.
            string SQl = @"select OID as Value,Name + ' (' + Architecture + ')' as Text from  ASSupportedOS with (nolock)";
            return GetGridResults<SelectListItem>(SQl);
        }

        public IEnumerable<SelectListItem> GetPackageFormats()
        {
            string SQl = @"select OID as Value,ShortDescription + ' (' + FileExtension+ ')' as Text from  [dbo].ASCMPackageFlags with (nolock)";
            return GetGridResults<SelectListItem>(SQl);
        }

        public IEnumerable<SelectListItem> GetDeploymentEnvironments()
        {
            // Links connection info to its plugins and their supported package types, keeping only
            // PluginType 'Deploy'. The connection name serves as both Value and Text, with Type
            // and 'Server Name' returned alongside.
            string SQl = @"SELECT [Name] as Value,[Name] as Text,c.PluginType as Type,[Server] as 'Server Name'  FROM [dbo].[cssysConnectionInfo] as a  with (nolock), [dbo].[cssysConnectionPlugin] as b  with (nolock), [dbo].[ASCMSupportedPackageTypes]as c  with (nolock)  where c.oid = b.PluginRowID and b.ConnectionRowID = a.RowID and c.PluginType = 'Deploy'";
            return GetGridResults<SelectListItem>(SQl);
        }

        #endregion
    }
}
