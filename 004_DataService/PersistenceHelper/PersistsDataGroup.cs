/*
 * Saves a template's data groups to SQL Server through the shared dbProvider, using text SQL. It
 * can insert a group, update one, or delete one together with its data items, conditions, workflow
 * branch points, role rows and linked external records. Each public method first calls
 * UpdateTemplateChangesForCompletedApplications, which stamps the template's update time and
 * passes templates with completed applications to AMS_APP.HandleCompletedApp. Inserts and deletes
 * also adjust the template's DataMajorCnt. When the template has applications, every public method
 * ends by sending an "Add", "Update" or "Delete" item to AMS_APP.HandleAppItem. String values
 * placed in the SQL have each quote doubled so that they stay inside their literal, and N'…' marks
 * them as Unicode.
 */
using System;
using System.Data;
using AdminStudio.Global;
using AdminStudio.Data;
using AdminStudio.Trace;
using WFM.Data;
using ASInterfaceBridge;
using WFM.Data.ViewModels;
using AMSWebApplication;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using System.Data.SqlClient;
using GlobalFunctions = AdminStudio.Global.AMS_FUNCTION;

namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Builds on PersistsTemplatePermission and hands it the same provider and user that it keeps
    /// in its own fields.
    /// </summary>
    public class PersistsDataGroup : PersistsTemplatePermission
    {
        /// <summary>
        /// Provider that every query and helper call in this class runs through.
        /// </summary>
        private DBProvider dbProvider;
        /// <summary>
        /// Supplies PersonID when the template update time is stamped and completed applications
        /// are handled, and CompanyId when the company filter for default group permissions is
        /// chosen.
        /// </summary>
        private WFMUser CurrentUser;

        /// <summary>
        /// Stores both arguments after passing them to the base constructor. No null checks are
        /// made here.
        /// </summary>
        public PersistsDataGroup(DBProvider provider, WFMUser currentUser):base(provider,currentUser)
        {
            this.dbProvider = provider;
            this.CurrentUser = currentUser;
        }

        /// <summary>
        /// Inser DataGroup into DB
        /// </summary>
        /// <param name="dataGroupItem">UI model</param>
        public TemplateDataMajorItem InserDataGroup(TemplateDataMajorItem dataGroupItem)
        {
            // Create AMS item

            int u_usedByWF = dataGroupItem.UsedByWF;
            string strSQL = "";
            // Runs before any row is written, so the template's update time and its completed
            // applications are handled even if a later statement throws.
            this.UpdateTemplateChangesForCompletedApplications(dataGroupItem);
            // The loaded template supplies the name, ID and file URL that are copied into the AMS
            // item and the SQL. It also supplies ApplicationCount, which decides the final
            // HandleAppItem call.
            AMSBusinessLayer.Template template = new AMSBusinessLayer.Template(this.dbProvider, dataGroupItem.TemplateID);
            AMSWebApplication.TemplateItemInfo amsMajorItem = new AMSWebApplication.TemplateItemInfo();
            amsMajorItem.strTemplateName = template.TemplateName;
            amsMajorItem.strTemplateID = template.TemplateID;
            amsMajorItem.strMajorItemID = dataGroupItem.DataMajorItemID;
            amsMajorItem.strMajorItemName = dataGroupItem.DataMajorItemName;
            amsMajorItem.nMajorMinorType = (int)AMSWebApplication.AMSNodeType.MajorItem;
            // UsedByWF of 1 gives nDataWFType 3, and any other value (for example 0) gives 1.
            amsMajorItem.nDataWFType = u_usedByWF == 1 ? 3 : 1;
            amsMajorItem.nSortOrder = dataGroupItem.SortOrder;

            // The enum's integer value is switched on as text. Only "10" and "20" write a group
            // row. Any other type falls to default and writes no group row, but the count
            // increment, the permission insert and the application notification below still run,
            // using the caller's DataMajorItemID unchanged.
            switch (((int)dataGroupItem.DataMajorItemType).ToString())
            {

                case "10":
                    // Any ID sent by the caller is replaced by a fresh one from the provider. That
                    // new ID is the one inserted and later returned.
                    amsMajorItem.strMajorItemID = this.dbProvider.GetNewID().ToString();
                    string strWorkflowEventType = "";
                    int nConditionStatus = 0;

                    // A condition counts as set only when ConditionItemID is neither null nor
                    // Guid.Empty's text. In that case ConditionStatus becomes 1 and the condition
                    // ID and selection value are stored with the row.
                    if (dataGroupItem.ConditionItemID != null && dataGroupItem.ConditionItemID != Guid.Empty.ToString())
                    {
                        nConditionStatus = 1;
                        strSQL = "INSERT INTO AMS_DataMajorItemTpl " +
                            "(DataMajorItemID, TemplateID, DataMajorItemName, DataMajorItemSampleFileURL, DataMajorItemType, DataMinorCnt, SortOrder, ConditionStatus, ConditionItemID, SelectionValue, UsedByWF) " +
                            "VALUES ('" + amsMajorItem.strMajorItemID + "','" + dataGroupItem.TemplateID.Replace("'", "''") + "',N'" +
                            dataGroupItem.DataMajorItemName.Replace("'", "''").Trim() + "',N'" +
                            template.TemplateFilePathUrl.Replace("'", "''") + "'," + (int)dataGroupItem.DataMajorItemType + ", 0, " + dataGroupItem.SortOrder + ", " + nConditionStatus + ", '" + dataGroupItem.ConditionItemID.Replace("'", "''") + "', N'" + dataGroupItem.SelectionValue.Replace("'", "''") + "', " + u_usedByWF + ")";
                    }
                    else
                    {
                        // Without a condition, the ConditionItemID column is left out,
                        // ConditionStatus stays 0 and SelectionValue is written as the empty
                        // strWorkflowEventType. DataMinorCnt starts at 0 in both inserts.
                        strSQL = "INSERT INTO AMS_DataMajorItemTpl " +
                            "(DataMajorItemID, TemplateID, DataMajorItemName, DataMajorItemSampleFileURL, DataMajorItemType, DataMinorCnt, SortOrder, ConditionStatus, SelectionValue, UsedByWF) " +
                            "VALUES ('" + amsMajorItem.strMajorItemID + "','" + dataGroupItem.TemplateID.Replace("'", "''") + "',N'" +
                            dataGroupItem.DataMajorItemName.Replace("'", "''").Trim() + "',N'" +
                            template.TemplateFilePathUrl.Replace("'", "''") + "'," + (int)dataGroupItem.DataMajorItemType + ", 0, " + dataGroupItem.SortOrder + ", " + nConditionStatus + ", N'" + strWorkflowEventType + "', " + u_usedByWF + ")";
                    }

                    // After this insert, the new ID is copied back onto the model, so the count
                    // update, the permissions and the returned item all refer to the new row.
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                    // Update WFM item ID
                    dataGroupItem.DataMajorItemID = amsMajorItem.strMajorItemID;
                    break;

                case "20":

                    //Call new AS GUID
                    ASInterfaceBridge.AttributeBridge asDataItem = new AttributeBridge();

                    // AttributeBridge.CreateDataFromAS creates the row from the template ID and
                    // the sort order, converted to int, and returns the row's ID. The UPDATE below
                    // then sets the name, trimmed, and the template's sample file URL on that row.
                    string strASMajorItemID = asDataItem.CreateDataFromAS(dataGroupItem.TemplateID, Convert.ToInt32(dataGroupItem.SortOrder));
                    // Update special columns to specific value
                    strSQL = "UPDATE AMS_DataMajorItemTpl SET DataMajorItemName = N'" + amsMajorItem.strMajorItemName.Replace("'", "''").Trim() +
                            "', DataMajorItemSampleFileURL = N'" + template.TemplateFilePathUrl.Replace("'", "''") +
                             "' WHERE DataMajorItemID = '" + strASMajorItemID + "'";
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                    // The ID returned by AttributeBridge becomes the model's ID for the rest of
                    // the method and for the caller.
                    dataGroupItem.DataMajorItemID = strASMajorItemID;
                    break;

                default:
                    break;
            }

            // Update template data major item count
            amsMajorItem.strMajorItemID = dataGroupItem.DataMajorItemID;
            // Runs on every path through the switch, including default, and adds one to the
            // template's data group count.
            strSQL = "UPDATE AMS_Templates SET DataMajorCnt = DataMajorCnt + 1 WHERE TemplateID = '" + dataGroupItem.TemplateID.Replace("'", "''") + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

            //Data Group default permissions
            this.InserObjectPermissions(dataGroupItem.TemplateID, dataGroupItem.DataMajorItemID);

            //Update ADDLs if Data Group added to a template in the PUBLISHED status
            if (template.ApplicationCount > 0)
            {
                // Sends the AMS item, with its ID now refreshed from the model, as an "Add" to
                // applications already built on this template.
                AMS_APP.HandleAppItem(amsMajorItem, this.dbProvider, "Add");
            }

            return dataGroupItem;
        }

        /// <summary>
        /// Gives every role in the user's company scope a 'W' permission on the new group, one
        /// AMS_TemplateRole row per role. The join on AMS_DataMajorItemTpl limits this to the given
        /// template and group. If that group row is missing, the SELECT returns nothing and no row
        /// is inserted.
        /// </summary>
        private void InserObjectPermissions(string TemplateId, string DataMajorId)
        {
            string strCondition = string.Empty;
            // A servicer-company user, with either the MultipleCompanyLevels or the
            // ThreeLevelPartnerPreferences feature active, matches roles on SCompanyID. Every
            // other user matches on CompanyID.
            if (CurrentUser.IsServicerCompanyUser && (Activation.Instance.IsAvailable(Activation.Feature.MultipleCompanyLevels) || Activation.Instance.IsAvailable(Activation.Feature.ThreeLevelPartnerPreferences)))
            {
                strCondition = string.Format("rls.SCompanyID = '{0}'", CurrentUser.CompanyId);
            }
            else
            {
                strCondition = string.Format("rls.CompanyID = '{0}'", CurrentUser.CompanyId);
            }
            // Each selected row gets its own newid() key, along with the group ID, the template ID
            // and fixed values for the remaining columns. Placeholder {2} holds the company filter
            // chosen above.
            string strSQL = string.Format("INSERT INTO AMS_TemplateRole " +
                                            " SELECT newid() , " +
                                            " tmpl.DataMajorItemID as ItemId, tmpl.TemplateID as TemplateID,1,1,rls.RoleID AS RoleId,'W'  AS PermissionValue, 0 as EventType,null,null " +

                                            "  FROM AMS_Roles as rls  " +
                                            "  INNER JOIN AMS_COMPANY cmp" +
                                            " on cmp.CompanyID = rls.CompanyID and {2}"+
                                            "  INNER JOIN AMS_DataMajorItemTpl " +
                                            " tmpl on tmpl.TemplateID = '{0}' and tmpl.DataMajorItemID ='{1}' "
                                            , TemplateId, DataMajorId, strCondition);
            this.dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
        }



        /// <summary>
        /// Delete whole data group item by Id
        /// </summary>
        /// <param name="templateId">template id</param>
        /// <param name="wfmDataMajorId">DataMajorId</param>
        public void DeleteDataGroupItem(string templateId, string wfmDataMajorId)
        {
            // Runs the whole cascade in order: data items and their conditions first, then group
            // roles, linked records, data items, the workflow link, the group row, the count, and
            // finally the application notification. Any exception is logged and thrown again.
            try
            {
                var provider = this.dbProvider;
                // Uses the overload that takes IDs, because no model object is available here.
                this.UpdateTemplateChangesForCompletedApplications(templateId, wfmDataMajorId);
                AMSBusinessLayer.Template template = new AMSBusinessLayer.Template(provider, templateId);
                // The trimmed forms of the IDs go into every SQL statement below. The untrimmed
                // wfmDataMajorId is used only for the get_All_In_MajorItem lookup.
                var dataMajorItemGuid = GlobalFunctions.TrimGuid(wfmDataMajorId);
                var templateGuid = GlobalFunctions.TrimGuid(templateId);

                //  Get all of the Data Items in this Data Group
                var strSQL = "SELECT * From AMS_DataMinorItemTpl WHERE DataMajorItemID = '" + dataMajorItemGuid + "'";
                // Reads each data item's ID and its IsCondition flag into arrays, then closes the
                // reader before any delete is issued. x ends as the number of rows read, and only
                // the first x entries are used later.
                var reader = provider.ExecuteDatareader(CommandType.Text, strSQL);

                var strDataMinorItems = new string[512];
                var nConditionFlag = new int[512];
                var workflowEvent = new string[1024];
                int x = 0;
                try
                {
                    while (reader.Read())
                    {
                        strDataMinorItems[x] = reader.GetValue(reader.GetOrdinal("DataMinorItemID")).ToString();
                        nConditionFlag[x] = Convert.ToInt32(reader.GetValue(reader.GetOrdinal("IsCondition")));
                        x++;
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
                // delete the DataItem, conditions, conditionoptions, roles and branch points associated with each item in the data group
                for (int i = 0; i < x; i++)
                {
                    var dataMinorItemId = GlobalFunctions.TrimGuid(strDataMinorItems[i]);

                    // Deletes each data item's text rows and role rows before any condition
                    // cleanup for that item.
                    strSQL = "DELETE FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID = '" + dataMinorItemId + "'";
                    provider.ExecuteNonQuery(CommandType.Text, strSQL);

                    strSQL = "DELETE FROM AMS_TemplateRole WHERE ItemID = '" + dataMinorItemId + "'";
                    provider.ExecuteNonQuery(CommandType.Text, strSQL);

                    // For a condition item, looks up its condition. It clears every group and data
                    // item that points to that condition, deletes workflow branch points that use
                    // it, and then deletes the condition's options and the condition itself.
                    if (nConditionFlag[i] == 1)
                    {
                        strSQL = "SELECT ConditionID FROM AMS_Condition WHERE MinorItemID = '" + dataMinorItemId + "'";
                        // ExecuteScalar yields the first ConditionID. If there is none, the item
                        // is flagged as a condition but owns no condition row, and its cleanup is
                        // skipped.
                        var result = provider.ExecuteScalar(CommandType.Text, strSQL);
                        if (result != null)
                        {
                            var strConditionID = result.ToString();

                            // Resets ConditionStatus to 0, ConditionItemID to NULL and
                            // SelectionValue to empty on rows in any group or data item that
                            // depended on this condition.
                            strSQL = "UPDATE AMS_DataMajorItemTpl SET ConditionStatus = 0, ConditionItemID = NULL, SelectionValue = ''  WHERE ConditionItemID = '" + strConditionID + "'";
                            provider.ExecuteNonQuery(CommandType.Text, strSQL);

                            strSQL = "UPDATE AMS_DataMinorItemTpl SET ConditionStatus = 0, ConditionItemID = NULL, SelectionValue = ''  WHERE ConditionItemID = '" + strConditionID + "'";
                            provider.ExecuteNonQuery(CommandType.Text, strSQL);

                            // Collects each distinct workflow major item that has a type 4 minor
                            // item using this condition, and closes the reader before deleting
                            // them.
                            strSQL = "SELECT DISTINCT WFMajorItemID FROM AMS_WFMinorItemTpl WHERE ConditionItemID = '" + strConditionID + "' AND WFMinorItemType = 4";
                            reader = provider.ExecuteDatareader(CommandType.Text, strSQL);
                            int j = 0;
                            try
                            {
                                while (reader.Read())
                                {
                                    workflowEvent[j] = reader.GetGuid(reader.GetOrdinal("WFMajorItemID")).ToString();
                                    j += 1;
                                }
                            }
                            finally
                            {
                                if (reader != null)
                                    reader.Close();
                            }

                            for (int v = 0; v < j; v++)
                            {
                                // Each branch point is deleted by AMS_WORKFLOW using the same
                                // provider.
                                AMSWebApplication.AMS_WORKFLOW.DeleteBranchPoint(workflowEvent[v], provider);
                            }
                            // finally delete conditions and condoptions for the item
                            strSQL = "DELETE FROM AMS_ConditionOption WHERE ConditionID = '" + strConditionID + "'";
                            provider.ExecuteNonQuery(CommandType.Text, strSQL);

                            strSQL = "DELETE FROM AMS_Condition WHERE ConditionID = '" + strConditionID + "'";
                            provider.ExecuteNonQuery(CommandType.Text, strSQL);
                        }
                    }
                }

                // Delete Roles and Webservice links for Data Group
                strSQL = "DELETE FROM AMS_TemplateRole WHERE ItemID = '" + dataMajorItemGuid + "'";
                provider.ExecuteNonQuery(CommandType.Text, strSQL);

                // delete all of the data items for the group
                foreach (var item in DataMinorItemTpl.get_All_In_MajorItem(provider, wfmDataMajorId))
                {
                    // Deletes the web service, LDAP and external source records linked to each
                    // data item. This happens while the data item rows still exist, because they
                    // are only deleted on the next statement.
                    ClearMinorElement(item.DataMinorItemID);
                }

                strSQL = "DELETE FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = '" + dataMajorItemGuid + "'";
                provider.ExecuteNonQuery(CommandType.Text, strSQL);

                //We need to clear the Workflow data item link if we are deleting the Workflow data item
                strSQL = "SELECT UsedByWF FROM AMS_DataMajorItemTpl WHERE DataMajorItemID = '" + dataMajorItemGuid + "'";
                var rs = provider.ExecuteScalar(CommandType.Text, strSQL);
                if ((rs != null) && (rs.ToString() == "1"))
                {
                    strSQL = "UPDATE AMS_WFMinorItemTpl SET WFDataMajorItem = NULL WHERE WFDataMajorItem = '" + dataMajorItemGuid + "'";
                    provider.ExecuteNonQuery(CommandType.Text, strSQL);
                }

                strSQL = "DELETE FROM AMS_DataMajorItemTpl WHERE DataMajorItemID = '" + dataMajorItemGuid + "'";
                provider.ExecuteNonQuery(CommandType.Text, strSQL);

                // Update template count
                strSQL = "UPDATE AMS_Templates SET DataMajorCnt = DataMajorCnt - 1 WHERE TemplateID = '" + templateGuid + "'";
                provider.ExecuteNonQuery(CommandType.Text, strSQL);

                // AMSWebApplication Handle
                if (template.ApplicationCount > 0)
                {
                    // The "Delete" item carries only the template ID and name, with no group ID.
                    TemplateItemInfo templateItemDeleted = new TemplateItemInfo();
                    templateItemDeleted.strTemplateID = template.TemplateID;
                    templateItemDeleted.strTemplateName = template.TemplateName;
                    AMS_APP.HandleAppItem(templateItemDeleted, provider, "Delete");
                }
            }
            catch (Exception e)
            {
                // The error is logged through WebTrace before it is rethrown to the caller.
                WebTrace.Instance.LogError(e);
                throw e;
            }
        }

        /// <summary>
        /// Looks up each of the three linked record kinds by data item ID and deletes it only when
        /// it is found. Items with no links are left unchanged.
        /// </summary>
        private void ClearMinorElement(string DataMiniorId)
        {
            var provider = this.dbProvider;
            var webserviceDataItem = ExternalWebService_DataItem.get_Instance_By_MinorID(provider,DataMiniorId);
            if (webserviceDataItem != null)
                webserviceDataItem.Delete();

            var ldapAttribute = LDAPAttributes_DataItem.get_Instance(provider, DataMiniorId);
            if (ldapAttribute != null)
                ldapAttribute.Delete();
            var datasources = ExternalSources_DataItem.get_Instance(provider, DataMiniorId);
            if(datasources!= null)
                datasources.Delete();
        }


        /// <summary>
        /// Eddit the exist data group in DB
        /// </summary>
        /// <param name="dataGroupItem">The new class</param>
        public void UpdateDataGroup(TemplateDataMajorItem dataGroupItem)
        {
            // Rewrites the group's name, sample URL, sort order, condition fields and UsedByWF. It
            // does not change the group's data items or the template count.
            try
            {
                int u_usedByWF = dataGroupItem.UsedByWF;
                string sql = "";
                var provider = this.dbProvider;
                this.UpdateTemplateChangesForCompletedApplications(dataGroupItem);
                AMSBusinessLayer.Template template = new AMSBusinessLayer.Template(provider, dataGroupItem.TemplateID);
                AMSWebApplication.TemplateItemInfo amsMajorItem = new AMSWebApplication.TemplateItemInfo();
                amsMajorItem.strTemplateName = template.TemplateName;
                amsMajorItem.strTemplateID = template.TemplateID;
                amsMajorItem.strMajorItemID = dataGroupItem.DataMajorItemID;
                amsMajorItem.strMajorItemName = dataGroupItem.DataMajorItemName;
                amsMajorItem.nMajorMinorType = (int)AMSWebApplication.AMSNodeType.MajorItem;
                amsMajorItem.nSortOrder = dataGroupItem.SortOrder;

                // When UsedByWF is 0, clears any workflow minor item that still points at this
                // group. Any other value leaves those pointers as they are.
                if (u_usedByWF == 0)
                {
                    // Reset the Workflow datagroup pointer if it is checked off (in case the pointer is still set)
                    sql = "UPDATE AMS_WFMinorItemTpl SET WFDataMajorItem= NULL WHERE WFDataMajorItem = '" + dataGroupItem.DataMajorItemID.Replace("'", "''") + "'";
                    provider.ExecuteNonQuery(CommandType.Text, sql);
                }

                string strWorkflowEventType = "";
                int nConditionStatus = 0;

                // The condition test is the same as in InserDataGroup. With a condition, a null
                // name is written as empty and the name is not trimmed. The other branch trims the
                // name.
                if (dataGroupItem.ConditionItemID != null && dataGroupItem.ConditionItemID != Guid.Empty.ToString())
                {
                    nConditionStatus = 1;

                    sql = "UPDATE AMS_DataMajorItemTpl SET DataMajorItemName=N'" + (dataGroupItem.DataMajorItemName ?? string.Empty).Replace("'", "''") +
                        "', DataMajorItemSampleFileURL=N'" + template.TemplateFilePathUrl.Replace("'", "''") +
                        "', SortOrder = " + dataGroupItem.SortOrder +
                        ",  ConditionStatus = " + nConditionStatus + ", ConditionItemID = '" + dataGroupItem.ConditionItemID.Replace("'", "''") + "'" +
                        ",  SelectionValue = N'" + dataGroupItem.SelectionValue.Replace("'", "''") + "', UsedByWF = " + u_usedByWF + " WHERE DataMajorItemID = '" + dataGroupItem.DataMajorItemID.Replace("'", "''") + "'";
                }
                else
                {
                    // Without a condition, ConditionItemID is set to NULL and SelectionValue to an
                    // empty string, so any earlier condition link is removed from the row.
                    sql = "UPDATE AMS_DataMajorItemTpl SET DataMajorItemName=N'" + dataGroupItem.DataMajorItemName.Replace("'", "''").Trim() +
                        "', DataMajorItemSampleFileURL=N'" + template.TemplateFilePathUrl.Replace("'", "''") +
                        "', SortOrder = " + dataGroupItem.SortOrder +
                        ",  ConditionStatus = " + nConditionStatus + ", ConditionItemID = NULL" +
                        ",  SelectionValue = N'" + strWorkflowEventType + "', UsedByWF = " + u_usedByWF + " WHERE DataMajorItemID = '" + dataGroupItem.DataMajorItemID.Replace("'", "''") + "'";

                }


                // The template's current file URL replaces the stored sample URL on every update,
                // in both branches.
                provider.ExecuteNonQuery(CommandType.Text, sql);

                //Update ADDLs if Data Group added to a template in the PUBLISHED status
                if (template.ApplicationCount > 0)
                {
                    // Sends the refreshed item as an "Update" to applications built on this
                    // template.
                    AMS_APP.HandleAppItem(amsMajorItem, provider, "Update");
                }

            }
            catch (Exception ex)
            {
                // Passes the exception on to the caller without logging it.
                throw ex;
            }
        }



        /// <summary>
        /// All the object permission need update
        /// </summary>
        /// <param name="dataGroupItem">RUI model</param>
        private void UpdateTemplateChangesForCompletedApplications(TemplateDataMajorItem dataGroupItem)
        {
            // Stamps the template's update time with the current user's PersonID. When the
            // template has completed applications, passes its ID and name, an empty string and the
            // PersonID to HandleCompletedApp.
            AdminStudio.Data.RelationalObjects.Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(this.dbProvider, dataGroupItem.TemplateID);
            AMS_TEMPLATE.ResetTemplateUpdateTime(dataGroupItem.TemplateID, this.dbProvider, this.CurrentUser.PersonID);
            if (template.CompletedApplicationCount > 0)
            {
                TemplateItemInfo tItem = new TemplateItemInfo();
                tItem.strTemplateID = template.TemplateID;
                tItem.strTemplateName = template.TemplateName;
                AMSWebApplication.AMS_APP.HandleCompletedApp(tItem, this.dbProvider, "", this.CurrentUser.PersonID);
            }
        }
        /// <summary>
        /// Performs the same steps as the model-based overload, but keyed by the template ID
        /// string. The delete path uses it because it has no model object.
        /// </summary>
        private void UpdateTemplateChangesForCompletedApplications(string templateId, string wfmMajorItemId)
        {
            AdminStudio.Data.RelationalObjects.Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(this.dbProvider, templateId);
            AMS_TEMPLATE.ResetTemplateUpdateTime(templateId, this.dbProvider, this.CurrentUser.PersonID);
            if (template.CompletedApplicationCount > 0)
            {
                TemplateItemInfo tItem = new TemplateItemInfo();
                tItem.strTemplateID = template.TemplateID;
                tItem.strTemplateName = template.TemplateName;
                AMSWebApplication.AMS_APP.HandleCompletedApp(tItem, this.dbProvider, "", this.CurrentUser.PersonID);
            }
        }
    }
}
