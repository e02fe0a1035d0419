using System;
using System.Data;
using System.Collections;
using AdminStudio.Public;
using AdminStudio.Public.WorkflowManager.Exceptions;
using AdminStudio.Public.Session;
using AdminStudio.Workflow;
using AdminStudio.Data.RelationalObjects;

namespace AdminStudio.Public.WorkflowManager
{
	#region DataSubmission class

	/// <summary>
	/// Summary description for DataSubmission.
	/// </summary>
    [Serializable()]
	internal class DataSubmission
	{
		internal AdminStudio.Workflow.DataSubmission i_DataSubmission;
        internal AesSession i_AesSession;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="aesSession"></param>
        /// <param name="ApplicationID"></param>
        public DataSubmission(AesSession aesSession, string ApplicationID)
        {
            // aesSession must not be null, because its Provider is read here at once.
            i_DataSubmission = new AdminStudio.Workflow.DataSubmission(aesSession.Provider, ApplicationID);
            i_AesSession = aesSession;
        }


        /// <summary>
        /// Get the Data DataSet View
        /// </summary>
        /// <param name="dsLocal"></param>
        /// <param name="SortByID"></param>
        /// <returns>returns afull view of all the Major Items defined in the Project</returns>
        public DataView GetDataMajorItemsView(DataSet dsLocal, bool SortByID) 
        {
            return i_DataSubmission.GetDataMajorItemsView(dsLocal, SortByID);
        }


        /// <summary>
        /// Get the Minor Items
        /// </summary>
        /// <param name="dsLocal"></param>
        /// <param name="SortByID"></param>
        /// <returns>Returns the Minor Items</returns>
        public DataView GetDataMinorItemsView(DataSet dsLocal, bool SortByID) 
        {
            return i_DataSubmission.GetDataMinorItemsView(dsLocal, false);
        }


        /// <summary>
        /// Retrieves the Application Data associated to the HPDM_MD
        /// </summary>
        /// <returns>Returns a filled DataSet</returns>
        public DataSet GetApplicationDataSet()
        {
            return i_DataSubmission.GetApplicationDataSet();
        }

        /// <summary>
        /// Submits the Application Request.
        /// </summary>
        /// <param name="AppDataSet"></param>
        /// <returns>If it succeded return empty otherwise return the error</returns>
        public string SubmitApplicationRequestEx(DataSet AppDataSet, bool AutoAccept)
        {
            // Validation runs first, and nothing is submitted if it fails. The collected errors
            // travel in the exception's Data["Info"], not in its message.
            ArrayList ErrorList = new ArrayList();
            string ErrorText = string.Empty;

            if  (!i_DataSubmission.IsAppReqDataDone(AppDataSet, true, ref ErrorList, ref ErrorText))
            {
                string errorList = string.Empty;
                for (int i=0; i < ErrorList.Count; i++)
                {
                    // Each error has "&nbsp;" stripped and ". " appended, e.g. "&nbsp;Name
                    // required" becomes "Name required. ".
                    errorList += ErrorList[i].ToString().Replace("&nbsp;","") + ". ";
                }
                throw new BaseException(StringResources.ERR_AR_SUBMIT_FAILED, errorList);
            }

            return i_DataSubmission.SubmitApplicationRequestEx(AppDataSet, i_AesSession.PersonId, AutoAccept);

        }

        public void SaveChanges(DataSet AppDataSet)
        {
            AppDataSet.Tables["AMS_Application"].AcceptChanges();
            DataSet dsChanges = AppDataSet.GetChanges();
            
            if(i_DataSubmission.GetDataTableChanges("AMS_Application", AppDataSet) != null)
                i_DataSubmission.CallUpdateTable("AMS_Application", dsChanges);

            if(i_DataSubmission.GetDataTableChanges("AMS_ApplicationItem", AppDataSet) != null)
                i_DataSubmission.CallUpdateTable("AMS_ApplicationItem", dsChanges);
        }

        /// <summary>
        /// Update the Value contained into the <paramref name="MinorItemID"/> within the DataSet <paramref name="AppDataSet"/>
        /// </summary>
        /// <param name="AppDataSet"> This DataSet is a reference</param>
        /// <param name="MinorItemID"></param>
        /// <param name="sValue"></param>
        /// <param name="ChangesConditions">Returns if there were any conditions deleted due to this update activity</param>
        /// <returns></returns>
        public bool UpdateRecord(DataSet AppDataSet, string MinorItemID, string sValue, ref bool ChangesConditions) 
        {
            // The session's PersonId is always supplied here, so callers cannot pass a different
            // person.
            return i_DataSubmission.UpdateRecord(AppDataSet, MinorItemID, i_AesSession.PersonId, sValue, ref ChangesConditions); 
        }


        /// <summary>
        /// Updates a record and requires no DataSet
        /// </summary>
        /// <param name="MinorItemID">Update the text whithin this ID</param>
        /// <param name="sValue">New Value</param>
        /// <returns>True if Update is Okay, False otherwise</returns>
        public bool UpdateWFRecord(DataSet AppDataSet, string MinorItemID, string sValue, ref bool ChangesConditions) 
        {
            // Any failure, including a null sValue with a non-empty MinorItemID, is swallowed and
            // reported as false. A null or empty MinorItemID skips the update but still returns
            // true. AppDataSet and ChangesConditions are never touched.
            try
            {

                //update the data that is sent in the AMS_ApplicationItem table
                if (!String.IsNullOrEmpty(MinorItemID))
                {
                    // Single quotes are doubled so each value stays inside its SQL string literal,
                    // e.g. O'Brien becomes 'O''Brien'.
                    string sSQL = string.Format("Update AMS_ApplicationItem Set DataText = '{0}' where ApplicationItemID = '{1}'", sValue.Replace("'", "''"), MinorItemID.Replace("'", "''"));
                    i_AesSession.Provider.ExecuteNonQuery(CommandType.Text, sSQL);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Gets the texts of the possible values of a data item.
        /// </summary>
        /// <param name="DataItemID"></param>
        /// <returns></returns>
        public System.Collections.ArrayList GetPossibleValues(string DataItemID) 
        {

            ArrayList arList;
            // If the result is not an ArrayList, arList is null and the Count call below throws.
            arList = (DataMinorItemTextTpl.get_All_In_MinorItem(i_AesSession.Provider, DataItemID) as ArrayList);

            ArrayList arMinorItemTexts = new ArrayList();
            for(int i = 0; i < arList.Count; i++) 
            {
                DataMinorItemTextTpl amsDataMinorItemText = arList[i] as DataMinorItemTextTpl;
                // Entries of any other type are skipped. The remaining texts keep the order
                // returned by the lookup.
                if(amsDataMinorItemText != null) 
                {
                    arMinorItemTexts.Add(amsDataMinorItemText.MinorItemText);
                }

            }
            return arMinorItemTexts;

        }


        /// <summary>
        /// DataType = Supported Data Type as defined by WF.. no mmore 
        /// previous NonConditionalOption
        /// previous EnumTypes
        /// previous Data Property existance... 
        /// </summary>
        /// <param name="MinorItemID"></param>
        /// <returns></returns>
        public DataType GetDataType(string MinorItemID) 
        {
            // An enum cast never checks its range, so a stored number with no matching DataType
            // member comes back unchanged instead of failing.
            return (DataType)DataMinorItemTpl.get_Instance(i_AesSession.Provider, MinorItemID).DataType;
        }
	}
	#endregion

}
