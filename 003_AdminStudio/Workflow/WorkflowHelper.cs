using System;
using System.Linq;
using System.Web;
using AdminStudio.Data;
using AdminStudio.Global;
using AdminStudio.Web;
using System.Data;

namespace AdminStudio.Workflow
{
    public static class WorkflowHelper
    {
        /// <summary>
        /// Takes the first matching application row from the cached table; empty string when none.
        /// </summary>
        public static string GetContractID(DataSet AppDataSet, string ApplicationID)
        {
            string dbItemValue = "";

            DataRow[] drAppRecords = AppDataSet.Tables["AMS_Application"].Select("ApplicationID = '" + ApplicationID + "'");

            if (drAppRecords.Length > 0)
            {
                dbItemValue = drAppRecords[0]["ContractID"].ToString();
            }
            return dbItemValue;
        }        


        /// <summary>
        /// Reads the current minor item from the cached application row, not the database; empty
        /// string when the application is missing.
        /// </summary>
        public static string GetCurrentWFStep(DataSet AppDataSet, string ApplicationID)
        {
            string dbItemValue = "";

            DataRow[] drAppRecords = AppDataSet.Tables["AMS_Application"].Select("ApplicationID = '" + ApplicationID + "'");

            if (drAppRecords.Length > 0)
            {
                dbItemValue = drAppRecords[0]["CurrentWFMinorItemID"].ToString();
            }

            return dbItemValue;
        }
         
        /// <summary>
        /// Maps the current step to its application item row, whose ItemID holds the minor item ID;
        /// returns empty unless exactly one row matches.
        /// </summary>
        public static string GetAppItemCurrentWFStep(DataSet AppDataSet, string ApplicationID)
        {
            string AppItemID = "";
            string WFMinorItemID = GetCurrentWFStep(AppDataSet, ApplicationID);

            DataRow[] drAppItemRecords = AppDataSet.Tables["AMS_ApplicationItem"].Select("ItemID = '" + WFMinorItemID + "'");

            // Zero or duplicate matches both give an empty ID.
            if (drAppItemRecords.Length == 1)
            {
                AppItemID = drAppItemRecords[0]["ApplicationItemID"].ToString();
            }

            return AppItemID;
        }

        /// <summary>
        /// Finds the entry step (minor item type 0) of the application's template from the
        /// database. ExecuteScalar takes the first row, so with several entry items only one is
        /// returned. Any error, including no application row, gives an empty string.
        /// </summary>
        public static string GetEntryWFStep(DBProvider Provider, DataSet AppDataSet, string ApplicationID)
        {
            string entryWfStepID = "";
            string tplID = "";
            try
            {
                // Indexing [0] throws when the application is not in the table; the catch turns
                // that into an empty result.
                tplID = AppDataSet.Tables["AMS_Application"].Select("ApplicationID = '" + ApplicationID + "'")[0]["TemplateID"].ToString();
                string sSQLQuery = string.Format("Select a.WFMinorItemID from AMS_WFMinorItemTPl a, AMS_WFMajorItemTpl b " +
                    " Where a.WFMajorItemID = b.WFMajorItemID AND b.TemplateID ='{0}' " +
                    " AND a.WFMinorItemType =0", EscapeSqlLiteral(tplID));


                object objWfMinorItemID = Provider.ExecuteScalar(CommandType.Text, sSQLQuery);
                if ((objWfMinorItemID != null) && (objWfMinorItemID != DBNull.Value))
                {
                    entryWfStepID = objWfMinorItemID.ToString();
                }
            }
            catch { }
            return entryWfStepID;
        }

        public static string GetAppItemEntryWFStep(DBProvider Provider, DataSet AppDataSet, string ApplicationID)
        {
            string entryWfStepID = "";
            string entryAppItemID = "";

            entryWfStepID = GetEntryWFStep(Provider, AppDataSet, ApplicationID);
            DataRow[] drAppItemRecords = AppDataSet.Tables["AMS_ApplicationItem"].Select("ItemID = '" + entryWfStepID + "'");
            // Zero or duplicate matches give an empty ID, as does an empty entry step.
            if (drAppItemRecords.Length == 1)
            {
                entryAppItemID = drAppItemRecords[0]["ApplicationItemID"].ToString();
            }

            return entryAppItemID;
        }

        /// <summary>
        /// Same query as GetEntryWFStep but returns the entry step's major item, with the same
        /// empty result on any error.
        /// </summary>
        public static string GetEntryWFPhase(DBProvider Provider, DataSet AppDataSet, string ApplicationID)
        {
            string entryWfPhaseID = "";
            string tplID = "";
            try
            {
                tplID = AppDataSet.Tables["AMS_Application"].Select("ApplicationID = '" + ApplicationID + "'")[0]["TemplateID"].ToString();

                //retrieve the workflow major item ID for the Entry WF Step, we CANNOT use AppDataSet.Tables["AMS_Application"].Select( as it is NOT up to date
                string sSQLQuery = string.Format("Select a.WFMajorItemID from AMS_WFMinorItemTPl a, AMS_WFMajorItemTpl b " +
                    " Where a.WFMajorItemID = b.WFMajorItemID AND b.TemplateID ='{0}' " +
                    " AND a.WFMinorItemType =0", EscapeSqlLiteral(tplID));

                object objWFMajorItemID = Provider.ExecuteScalar(CommandType.Text, sSQLQuery);
                if ((objWFMajorItemID != null) && (objWFMajorItemID != DBNull.Value))
                {
                    entryWfPhaseID = objWFMajorItemID.ToString();
                }
                
            }
            catch { }

            return entryWfPhaseID;
        }

        /// <summary>
        /// False when the entry step is not found or does not match exactly one application item.
        /// </summary>
        public static bool IsEntryStepAccepted(DBProvider Provider, DataSet AppDataSet, string ApplicationID)
        {
            bool bResult = false;

            string entryWfStepID = GetEntryWFStep(Provider, AppDataSet, ApplicationID);

            DataRow[] drAppItemStepRecords = AppDataSet.Tables["AMS_ApplicationItem"].Select("ItemID = '" + entryWfStepID + "'");
            if (drAppItemStepRecords.Length == 1)
            {
                bResult = (Convert.ToInt32(drAppItemStepRecords[0]["AcceptBool"]) > 0) ? true : false;
            }

            return bResult;
        }
        /// <summary>
        /// check whether the current step is ON EQUAL TO, AFTER THE Entry step
        /// </summary>
        /// <returns>0=before entry 1=Equal 2=AFTER</returns>
        public static int IsCurrentStepOnOrAfterEntry(DataSet AppDataSet, string ApplicationID)
        {
            int result = 0;

            string wfItemType = "0"; //Entry steps have an item type = 0 WFMINORITEM_TYPE_ENTRY

            string WFMajorID_current = "";
            string WFMajorID_entry = "";
            int sortOrder_WFMajor_current = -1;
            int sortOrder_WFMajor_entry = -1;
            int sortOrder_WFMinor_current = -1;
            int sortOrder_WFMinor_entry = -1;
            string wfStepCurrent = "";

            wfStepCurrent = GetCurrentWFStep(AppDataSet, ApplicationID);

            // With no current step the result stays 0.
            if(!wfStepCurrent.Equals(""))
            {
                //retrieve the workflow major item ID for the Current WF Step
                DataRow[] drMinorRecords = AppDataSet.Tables["AMS_WFMinorItemTpl"].Select("WFMinorItemID = '" + wfStepCurrent + "'");
                if (drMinorRecords.Length == 1)
                {
                    sortOrder_WFMinor_current = Convert.ToInt32(drMinorRecords[0]["SortOrder"].ToString());
                    WFMajorID_current = drMinorRecords[0]["WFMajorItemID"].ToString();

                    DataRow[] drMajorRecords = AppDataSet.Tables["AMS_WFMajorItemTpl"].Select("WFMajorItemID = '" + WFMajorID_current + "'");
                    if (drMajorRecords.Length > 0)
                    {
                        sortOrder_WFMajor_current = Convert.ToInt32(drMajorRecords[0]["SortOrder"].ToString());
                    }
                }

                //retrieve the workflow major item ID for the Entry WF Step, we CANNOT use AppDataSet.Tables["AMS_Application"].Select( as it is NOT up to date
                DataRow[] drMinorEntryItemRecords = AppDataSet.Tables["AMS_WFMinorItemTpl"].Select("WFMinorItemType = " + wfItemType + "" ?? "");
                // The entry step is found only when exactly one minor item of type 0 exists in the
                // cached table; with none or several the result stays 0.
                if (drMinorEntryItemRecords.Length == 1)
                {
                    sortOrder_WFMinor_entry = Convert.ToInt32(drMinorEntryItemRecords[0]["SortOrder"].ToString()); ;
                    WFMajorID_entry = drMinorEntryItemRecords[0]["WFMajorItemID"].ToString();

                    DataRow[] drMajorEntryItemRecords = AppDataSet.Tables["AMS_WFMajorItemTpl"].Select("WFMajorItemID = '" + WFMajorID_entry + "'");
                    if (drMajorEntryItemRecords.Length > 0)
                    {
                        sortOrder_WFMajor_entry = Convert.ToInt32(drMajorEntryItemRecords[0]["SortOrder"].ToString());
                    }

                }

                //  compare the sortOrder first on the Major to get the first item. if they are the same, then we compare on the minor    
                if (sortOrder_WFMajor_current != -1 && sortOrder_WFMinor_current != -1 &&
                   sortOrder_WFMajor_entry != -1 && sortOrder_WFMinor_entry != -1)
                {
                    // Major sort order decides first; minor order only breaks ties. Current major
                    // 2 minor 1 against entry major 1 minor 5 gives 2.
                    if (sortOrder_WFMajor_current > sortOrder_WFMajor_entry)
                    {
                        //The Current step ID has a sortOrder Bigger than the entry step, current step is after the entry
                        result = 2;
                    }
                    else if (sortOrder_WFMajor_current < sortOrder_WFMajor_entry)
                    {
                        //The Current step ID has a sortOrder Smaller than the entry step, current step is before the entry
                        result = 0;
                    }
                    else if (sortOrder_WFMajor_current == sortOrder_WFMajor_entry)
                    {
                        //lets check for the minor step
                        if (sortOrder_WFMinor_current > sortOrder_WFMinor_entry)
                        {
                            //The Current step ID has a sortOrder Bigger than the entry step, current step is after the entry
                            result = 2;
                        }
                        else if (sortOrder_WFMinor_current == sortOrder_WFMinor_entry)
                        {
                            //The Current step equal to the entry
                            result = 1;
                        }
                        else if (sortOrder_WFMinor_current < sortOrder_WFMinor_entry)
                        {
                            //The Current step ID has a sortOrder Smaller than the entry step, current step is before the entry
                            result = 0;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the person through the session's provider, then the company in the cached
        /// AMS_Company table; false when the person has no company or the company is not in the
        /// table.
        /// </summary>
        public static bool IsUserAPackager(DataSet AppDataSet, string PersonID)
        {
            bool isPackager = false;
            string servCoID = "";
            AMSBusinessLayer.Person PersonRecord = new AMSBusinessLayer.Person(SessionManager.DBProvider, PersonID);
            if (PersonRecord != null)
            {
                servCoID = PersonRecord.CompanyID;
            }

            //Get Company Information
            if (!servCoID.Equals(""))
            {
                DataRow[] drRecords = AppDataSet.Tables["AMS_Company"].Select("CompanyID = '" + servCoID + "'");
                
                if (drRecords.Length > 0)
                {
                    // Any IsServiceCompany value above zero marks the company as a packager.
                    isPackager = (Convert.ToInt32(drRecords[0]["IsServiceCompany"]) > 0) ? true : false;
                }
            }

            return isPackager;
        }

        /// <summary>
        /// Workflow Step forward, submit this step to next step
        /// </summary>
        /// <param name="AppID">application id</param>
        /// <param name="WFMinorItemID">minor item id</param>
        /// <param name="PersonID">personid</param>
        /// <returns> true:Success ; false : Failed</returns>
        public static bool AdvanceWorkflowStep(DBProvider Provider, string AppID, string WFMajorItemID, string WFMinorItemID, string PersonID, int MinorType, bool sendNotification = true)
        {
            bool blnResult = false;

       
            // Any null or empty argument returns false before the database is touched.
            if (AppID == null || AppID.Length <= 0)
                return blnResult;

            if (WFMajorItemID == null || WFMajorItemID.Length <= 0)
                return blnResult;

            if (WFMinorItemID == null || WFMinorItemID.Length <= 0)
                return blnResult;

            if (PersonID == null || PersonID.Length <= 0)
                return blnResult;

            // Check that the current package or minor item is unlocked.
            if (CheckWFMinorItemComplete(Provider, AppID,  WFMinorItemID))
                return blnResult;

            //Modified the code beginning in AMS 5.1 to be able to use SP for step forward
            string strSQL = "";
            string strAppName = null;

            string strCompanyEmailList = null;  // Comma separated list of emails
            string strAdditionalComments = null;

            int intAppStatus = 0;
            int nTotalTime = 0; // this must be 0 for now
            bool stepCommitted = false;

            try
            {
                // Only minor items of type 1 get TotalTimeSpent written, and always with 0, before
                // the step is moved forward.
                if (MinorType == 1)
                {
                    // Set the Total time	
                    strSQL = string.Format("UPDATE AMS_ApplicationItem SET TotalTimeSpent={0} WHERE ApplicationID='{1}' AND ItemID='{2}'",
                        nTotalTime.ToString(), EscapeSqlLiteral(AppID), EscapeSqlLiteral(WFMinorItemID));
                    Provider.ExecuteNonQuery(System.Data.CommandType.Text, strSQL);
                }

                // Call Works flow step forward 
                if (!AMSWebApplication.AMS_WORKFLOW.CallSP_WF_StepForward(AppID, WFMinorItemID, PersonID, Provider))
                    return blnResult;
                // Set only after the step forward stored procedure reports success, so the catch
                // block can tell a committed step from a failed one.
                stepCommitted = true;

                // Read back after the stored procedure so that the status and name reflect the
                // state after the step.
                AMSBusinessLayer.Application appRecord = new AMSBusinessLayer.Application(Provider, AppID);
                if (appRecord != null)
                {
                    strAppName = appRecord.ApplicationName;
                    intAppStatus = appRecord.ApplicationStatus;
                    string currentMajorItemID = appRecord.CurrentMajorItemID;
                    string currentMinorItemID = appRecord.CurrentMinorItemID;
                }

                // The repackage approved plugin runs only when the status read back after the step
                // is 90.
                if (intAppStatus == 90)
                {
                    //Added plugin for app repackaged approved
                    AMSBusinessLayer.Person person = new AMSBusinessLayer.Person(Provider, PersonID);
                    if (person != null)
                    {
                        string username = person.UserName;
                        try
                        {
                            // A plugin failure is swallowed so the step still counts as advanced
                            // and the email still goes out.
                            AMSWebApplication.PlugInManager.Instance.RunAppRepackageApproved(AppID, strAppName, username);
                        }
                        catch { }    // Catch in case no plugins exist
                    }
                }

                // Update the application information in AMS_Application table
                AMS_FUNCTION.UpdatedAppInfo(AppID);

                AdminStudio.Mail.AMSEmailer objMailer = new AdminStudio.Mail.AMSEmailer(Provider, PersonID);
                if (strCompanyEmailList != null && strCompanyEmailList.Length > 0) {
                    objMailer.AdditionalRecepients = strCompanyEmailList;
                }
                if (strAdditionalComments != null && strAdditionalComments.Length > 0) {
                    objMailer.AdditionalComments = strAdditionalComments;
                }
                
                if (sendNotification)
                {
                    // Send WF Advance email
                    objMailer.SendWFAdvanceEmail(AppID, WFMinorItemID, nTotalTime.ToString());
                }

                // Now we're done
                blnResult = true;


            }
            catch (Exception e)
            {
                string errMsg = e.Message;
                // Once the stored procedure has moved the step, a later failure (reload, plugin,
                // app info update, email) still returns true, because the step cannot be undone
                // here; a failure before that point returns false.
                blnResult = stepCommitted;
            }

            return blnResult;
        }

        /// <summary>
        /// Returns true only when the item's AcceptBool converts to a value above zero; a missing
        /// row, a database error or a value that cannot be converted all give false.
        /// </summary>
        private static bool CheckWFMinorItemComplete(DBProvider Provider, string strAppID, string strWFMinorItemID)
        {
            bool blnResult = false;

            try
            {
                // Retrieve the accept status of the current minor item

                string strSQLQuery = string.Format("SELECT AcceptBool FROM AMS_ApplicationItem WHERE ItemID='{0}' AND ApplicationID='{1}'",  EscapeSqlLiteral(strWFMinorItemID), EscapeSqlLiteral(strAppID));
                object objResult = Provider.ExecuteScalar(CommandType.Text, strSQLQuery);
                
                if (objResult != null)
                {
                    blnResult = Convert.ToInt32(objResult) > 0 ? true : false;
                }
            }
            catch (Exception e)
            { // Catch anything that might prevent the lock
                string errMsg = e.Message;
            }

            return blnResult;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so the value stays inside a '...' SQL literal, e.g. a'b
            // becomes a''b; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
