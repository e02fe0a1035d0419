/*
 * Static helpers that edit workflow templates and application items with SQL text built by
 * concatenation, passing every value through SqlEscape. ResetWFDataCondition clears the items that
 * depend on an application's conditions. DeleteBranchPoint, with the Break helpers and
 * GetWFMajorItemType, removes a branch point from a workflow template. CallSP_WF_StepForward
 * completes one workflow step and notifies the plug-ins. RollBackAdminStudio and
 * DeleteAdminStudioProject reset or remove the workflow projects linked to an application's major
 * item. No instance state is kept: each method either takes a DBProvider or creates its own
 * through DbProviderFactory.
 */
using System;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;
using System.Data;
using System.Collections.Generic;

using AdminStudio.Data;
using AdminStudio.Trace;
using AdminStudio.Data.RelationalObjects;

namespace AMSWebApplication
{
	/// <summary>
	/// Holds only static members and an enum, so the empty public constructor produces an object
	/// with nothing to use.
	/// </summary>
	public class AMS_WORKFLOW
	{
		/// <summary>WFMajorItemType / WFMinorItemType of the items that branch and merge a workflow (types from 1000 up).</summary>
		public enum WorkFlowItemType
		{
			BRANCHPOINT = 1000,
			MERGEPOINT = 1010,
			MERGEPOINTLINK = 1011
		}

		public AMS_WORKFLOW()
		{

		}

		/// <summary>
		/// Finds the condition minor items (IsCondition = 1) of the data major item. For each one
		/// it looks up its ConditionID, collects the data minor items and workflow minor items
		/// gated by that ID, clears those items for this application, and then nulls the
		/// condition's own DataText.
		/// </summary>
		public static void ResetWFDataCondition(string strAppID, string strWFDataItemID)
		{
            // The whole reset is skipped when WFRollbackKeepCondition equals "true" in any letter
            // case; ToLower is called directly on the setting's value.
            if (ConfigurationManager.AppSettings["WFRollbackKeepCondition"].ToLower() != "true")
            {
                // Each counter is the filled length of its matching fixed 256-slot array; a 257th
                // row would throw IndexOutOfRangeException.
                int iConditionCounter = 0;
                int iWFConditionCounter = 0;
                int iMinorCounter = 0;

                // 存放Condition的ItemID（DataMinorItemID）
                string[] ConditionList = new string[256];
                // 存放WorkFlow的ItemID（WFMinorItemID）;
                string[] WFConditionList = new string[256];
                // 存放受Condition影响的Minor Item
                string[] MinorItemList = new string[256];

                // 定义临时变量用于调出Condition
                string strConditionID = "";
                string strSQL = "";
                IDataReader dr;
                DBProvider dbProvider = DbProviderFactory.Create(WebTrace.Instance); 

                // 检查该业务表单对应的的条件列表
                strSQL = "SELECT * FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = '" + SqlEscape(strWFDataItemID) + "'";
                // Only rows whose IsCondition converts to 1 are kept; all other minor items of the
                // form are ignored.
                dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
                while (dr.Read())
                {
                    if (Convert.ToInt32(dr[dr.GetOrdinal("IsCondition")]) == 1)
                    {
                        ConditionList[iConditionCounter] = Convert.ToString(dr[dr.GetOrdinal("DataMinorItemID")]);
                        iConditionCounter++;
                    }
                }
                // Each reader is closed before the provider runs its next command.
                dr.Close();

                //对每一个Condition
                for (int i = 0; i < iConditionCounter; i++)
                {	// 查找Condition的ID

                    strSQL = "SELECT ConditionID FROM AMS_Condition WHERE MinorItemID = '" + SqlEscape(ConditionList[i]) + "'";
                    // Takes the first ConditionID the scalar query returns and uses it as the key
                    // for both dependent-item lookups below.
                    strConditionID = dbProvider.ExecuteScalar(CommandType.Text, strSQL).ToString();

                    strSQL = "SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE ConditionItemID = '" + SqlEscape(strConditionID) + "'";
                    dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
                    // Reset for every condition, so the arrays are reused and entries past the
                    // counter from an earlier condition are never read.
                    iMinorCounter = 0;
                    while (dr.Read())
                    {
                        MinorItemList[iMinorCounter] = Convert.ToString(dr[dr.GetOrdinal("DataMinorItemID")]);
                        iMinorCounter++;
                    }
                    dr.Close();

                    strSQL = "SELECT WFMinorItemID FROM AMS_WFMinorItemTpl WHERE ConditionItemID = '" + SqlEscape(strConditionID) + "'";
                    dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
                    iWFConditionCounter = 0;
                    while (dr.Read())
                    {
                        WFConditionList[iWFConditionCounter] = Convert.ToString(dr[dr.GetOrdinal("WFMinorItemID")]);
                        iWFConditionCounter++;
                    }
                    dr.Close();

                    //对每一个受Condition影响的数据项目
                    for (int j = 0; j < iMinorCounter; j++)
                    {
                        // Condition影响到数据项目
                        strSQL = "UPDATE AMS_ApplicationItem SET SelectedValue = N'', ConditionStatus = 1 WHERE ApplicationID = '" + SqlEscape(strAppID) + "' AND ItemID = '" + SqlEscape(MinorItemList[j]) + "' AND (DataWFType = 1 OR DataWFType = 3) AND (MajorMinorType = 2 OR MajorMinorType = 3)";
                        // Dependent data items are only touched when DataWFType is 1 or 3 and
                        // MajorMinorType is 2 or 3; each gets an empty SelectedValue and
                        // ConditionStatus 1.
                        dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
                    }

                    //对每一个条件设置工作项目
                    for (int j = 0; j < iWFConditionCounter; j++)
                    {
                        // Condition影响到工作项目
                        strSQL = "UPDATE AMS_ApplicationItem SET SelectedValue = N'', ConditionStatus = 1 WHERE ApplicationID = '" + SqlEscape(strAppID) + "' AND ItemID = '" + SqlEscape(WFConditionList[j]) + "' AND DataWFType = 2 AND MajorMinorType = 2";
                        // Dependent workflow items use a narrower filter, DataWFType 2 and
                        // MajorMinorType 2, with the same reset values.
                        dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
                    }

                    // 重置Condition的值
                    strSQL = "UPDATE AMS_ApplicationItem SET DataText = NULL WHERE ApplicationID = '" + SqlEscape(strAppID) + "' AND ItemID = '" + SqlEscape(ConditionList[i]) + "'";
                    // Runs after the dependents are cleared, and targets the condition item itself
                    // by its DataMinorItemID.
                    dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);


                }
            }

		}

		#region Reconstruct WF Proc
		// Delete the Branch Point
		public static void DeleteBranchPoint(string strItemID, DBProvider dbProvider)
		{

			// Order: unlink the predecessor, unlink every branch target, then delete the branch
			// rows and finally the branch point row. The helpers find rows by these IDs, so
			// deleting first would leave links on neighbouring items.
			IDataReader dr;
			string strBranchMajorItem = "";
			string[] tmpNextMajorID = new string[512];
			string[] tmpNextMinorID = new string[512];
			int i, n;
			string strSQL = "";

			strSQL = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlEscape(strItemID) + "'";
			dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
			if(dr.Read())
			{
				// 获得前一项目
				strBranchMajorItem = Convert.ToString(dr[dr.GetOrdinal("PreviousItemID")]);
			}
			dr.Close();

			// 有效？
			if(strBranchMajorItem != "" && strBranchMajorItem != Convert.ToString(dbProvider.GetZeroGuid()))
			{
				// 断开前一个项目
				BreakRegularToBranchLink(strBranchMajorItem, strItemID, dbProvider);
			}

			// 下面将处理该分支点的所有分支
			strSQL = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlEscape(strItemID) + "'";
			dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
			// n counts the branches read; the arrays hold 512 entries, so each minor ID stays
			// paired with its NextItemID at the same index.
			n = 0;
			while(dr.Read())
			{
				// 获得辅助项目ID
				tmpNextMinorID[n] = Convert.ToString(dr[dr.GetOrdinal("WFMinorItemID")]);
				// 获得辅助项目的后续项目
				tmpNextMajorID[n] = Convert.ToString(dr[dr.GetOrdinal("NextItemID")]);
				n++;
			}
			dr.Close();

			// 处理每一个分支
			for(i=0; i<n; i++)
			{
				// 是否有效
				if(tmpNextMajorID[i] != Convert.ToString(dbProvider.GetZeroGuid()))
				{
					// Types below 1000 are regular items. Types at or above 1000 (BRANCHPOINT,
					// MERGEPOINT, MERGEPOINTLINK) take the merge path. A missing target returns -1
					// and is treated as regular.
					if(GetWFMajorItemType(tmpNextMajorID[i], dbProvider) < 1000)
					{
						//处理分支-常规项目连接
						BreakBranchToRegularLink(strItemID, tmpNextMajorID[i], dbProvider);
					}
					else
					{
						// 处理分支-分支合并项目连接
						BreakBranchToMergeLink(strItemID, tmpNextMinorID[i], tmpNextMajorID[i], dbProvider);
					}
				}

			}

			//删除分支项目
			strSQL = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlEscape(strItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			//删除分支点项目
			strSQL = "DELETE FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlEscape(strItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);


		}
		// Break Regular project link with Branch Point
		public static void BreakRegularToBranchLink(string strLeftItemID, string strRightItemID, DBProvider dbProvider)
		{
			string strSQL = "";

			// Cuts the link on both sides: the left item loses NextItemID and its nLinkToBranch
			// flag, and the right item loses PreviousItemID.
			strSQL = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + Convert.ToString(dbProvider.GetZeroGuid()) + "', nLinkToBranch = 0 WHERE WFMajorItemID = '" + SqlEscape(strLeftItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			strSQL = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + Convert.ToString(dbProvider.GetZeroGuid()) + "' WHERE WFMajorItemID = '" + SqlEscape(strRightItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
		}

		// Break Branch Point link with Regular Project
		public static void BreakBranchToRegularLink(string strLeftItemID, string strRightItemID, DBProvider dbProvider)
		{
			string strSQL = "";

			// Matching on both WFMajorItemID and NextItemID resets only the branch rows that point
			// at strRightItemID. Their description is restored from SelectionValue.
			strSQL = "UPDATE AMS_WFMinorItemTpl SET NextItemID = '" + Convert.ToString(dbProvider.GetZeroGuid()) + "', " +
				" WFMinorItemDesc = SelectionValue " +
				" WHERE WFMajorItemID = '" + SqlEscape(strLeftItemID) + "' AND NextItemID = '" + SqlEscape(strRightItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			strSQL = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + Convert.ToString(dbProvider.GetZeroGuid()) + "' WHERE WFMajorItemID = '" + SqlEscape(strRightItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
		}

		// Break Branch Point link which links with a Merge Project
		public static void BreakBranchToMergeLink(string strBranchMajorItem, string strMinorItemID, string strRightItemID, DBProvider dbProvider)
		{
			IDataReader dr;
			string strActualMinorItemID = "";
			string strSQL = "";

			// First clears the branch's own minor row by its ID. Then it removes the matching
			// input row on the merge item and lowers its WFMinorCnt. For example, a merge fed by
			// three branches goes from WFMinorCnt 3 to 2.
			strSQL = "UPDATE AMS_WFMinorItemTpl SET NextItemID = '" + Convert.ToString(dbProvider.GetZeroGuid()) + "', " +
				" WFMinorItemDesc = SelectionValue WHERE WFMinorItemID = '" + SqlEscape(strMinorItemID) + "'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

			// 查找实际的辅助项目ID
			strSQL = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlEscape(strRightItemID) + "' AND PreviousItemID = '" + SqlEscape(strBranchMajorItem) + "'";
			dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
			// Only the first minor row whose PreviousItemID is this branch point is deleted; if
			// none is found, the count is left unchanged.
			if(dr.Read())
			{
				strActualMinorItemID = Convert.ToString(dr[dr.GetOrdinal("WFMinorItemID")]);
			}
			dr.Close();

			// 断开连接
			if(strActualMinorItemID != "")
			{
				strSQL = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMinorItemID = '" + SqlEscape(strActualMinorItemID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
				strSQL = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt - 1) WHERE WFMajorItemID = '" + SqlEscape(strRightItemID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			}
		}

		// Get Major work flow item type
		public static int GetWFMajorItemType(string strItemID, DBProvider dbProvider)
		{
			// -1 is returned when no row has this ID; the finally block closes the reader even
			// though the return is inside try.
			int iResult = -1;
			IDataReader dr = null;
			string strSQL;
			try 
			{
				strSQL = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlEscape(strItemID) + "'";
				dr = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
				if (dr.Read()) 
				{
					iResult = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("WFMajorItemType")));
				}
				return iResult;
			}
			finally
			{
				if(dr != null)
				{
					dr.Close();
				}
			}    
			
		}

		// Complete the workflow step and notify the plug-ins
		public static bool CallSP_WF_StepForward(string strApp, string strWFMinor, string strPerson, DBProvider dbProvider)
		{
			try
			{
				// Any exception, including one from the constructor, makes the method return
				// false. A Complete call that returns false still gives true, just without plug-in
				// calls.
				AMSBusinessLayer.ApplicationItem itemTobeComplete = new AMSBusinessLayer.ApplicationItem(dbProvider, strApp, strWFMinor, strPerson);
				// The item ID is read before Complete runs and passed to the step-complete
				// notification.
				string itemID = itemTobeComplete.ItemID;
				if(itemTobeComplete.Complete())
				{
					// The step-complete notification always runs before the step-initiated
					// notification for the same application and person.
					PlugInManager.Instance.RunAppWorkflowStepComplete(itemTobeComplete.ApplicationID, strPerson, itemID);
					PlugInManager.Instance.RunAppWorkflowStepInitiated(itemTobeComplete.ApplicationID, strPerson);
				}
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}
		#endregion Reconstruct WF Proc 

        /// <summary>
        /// Resolves the project linked to this application and major item, which must also exist in
        /// wftblUserWorkflows, and sets Status 0 on all its tasks. It returns true only if at least
        /// one task row changed; any exception leaves the result false.
        /// </summary>
        public static bool RollBackAdminStudio(string AppID, string WFMajorITemID)
        {
            bool bRollback = false;
            if (AppID != string.Empty && WFMajorITemID != string.Empty) 
            {
                string asProjectID = string.Empty;
                try
                {

                    string sql = string.Format("SELECT a.ASProjectID_ FROM asAMSWorkflowProjects a INNER JOIN wftblUserWorkflows b ON a.ASProjectID_ = b.WorkflowID WHERE a.AMSAppGUID_ = '{0}' AND a.AMSWFMjrItemGUID_ = '{1}'", SqlEscape(AppID), SqlEscape(WFMajorITemID));
                    DBProvider db = DbProviderFactory.Create(WebTrace.Instance); ;
                    object o = db.ExecuteScalar(CommandType.Text, sql);
                    // With no linked project the scalar is null or DBNull, asProjectID stays empty
                    // and no update runs.
                    if (o != null && o != DBNull.Value)
                    {
                        asProjectID = o.ToString();
                    }
                    if (asProjectID != string.Empty)
                    {
                        sql = string.Format("UPDATE wftblWorkflowTasks SET wftblWorkflowTasks.Status = 0 Where wftblWorkflowTasks.WorkflowID = '{0}'", SqlEscape(asProjectID));
                        int rowEffected = db.ExecuteNonQuery(CommandType.Text, sql);
                        if (rowEffected>0)
                        {
                            bRollback = true;
                        }

                    }
                  
                }
                catch (Exception e)
                {

                  string ss=e.Message;
                
                }
                   
            }
            return bRollback;
        }

        /// <summary>
        /// Every link row whose major item matches has its tasks, workflow and link row deleted.
        /// Failed deletes are logged and the loop moves on, and the method returns true whenever
        /// both IDs are non-null.
        /// </summary>
        public static bool DeleteAdminStudioProject(string appID, string wfMajorItemID)
        {
            if (appID == null || (appID != null && appID.Length < 0))
            {
                return false;
            }
            if (wfMajorItemID == null || (wfMajorItemID != null && wfMajorItemID.Length < 0))
            {
                return false;
            }
        

            WebTrace log = WebTrace.Instance;
            DBProvider sqlCnctn = DbProviderFactory.Create(log);
            List<string> deletedProjectIDs = new List<string>();

            foreach (asAMSWorkflowProjects obj in asAMSWorkflowProjects.get_All_AmsApp_Instance(sqlCnctn, appID))
            {
                // string.Compare here is case-sensitive, so the stored major item GUID string must
                // match wfMajorItemID exactly.
                if (string.Compare(obj.AMSWFMjrItemGUID_, wfMajorItemID) == 0)
                {
                    // IDs are kept as strings so the check against ApplicationItem.ASProjectID
                    // below compares the same Convert.ToString form on both sides.
                    deletedProjectIDs.Add(Convert.ToString(obj.ASProjectID_));
                    wftblUserWorkflows workFlow = wftblUserWorkflows.get_Instance(sqlCnctn, obj.ASProjectID_);
                    foreach (wftblWorkflowTasks workItem in wftblWorkflowTasks.get_All(sqlCnctn, workFlow.WorkflowID))
                    {
                        if (!workItem.Delete())
                        {
                            log.LogError(string.Format("Could not delete the task '{0}' for workflow '{1}'", workItem.Description, workFlow.Name));
                        }
                    }
                    if (!workFlow.Delete())
                    {
                        log.LogError(string.Format("Could not delete the workflow '{0}'", workFlow.Name));
                    }
                    if (!obj.Delete())
                    {
                        log.LogError(string.Format("Could not delete the AdminStudio project '{0}' for application '{1}' and worlflow major item", obj.ASProjectID_, appID, wfMajorItemID));
                    }
                }
            }

            // Remove assosiation with the asp project
            foreach (AMS_ApplicationItem item in AMS_ApplicationItem.get_All_For_Application(sqlCnctn, appID))
            {
                // An ASProjectID of 0 means no link; only items pointing at a project deleted
                // above are reset to 0 and saved.
                if (item.ASProjectID != 0 && deletedProjectIDs.Contains(Convert.ToString(item.ASProjectID)))
                {
                    item.ASProjectID = 0;
                    item.Update();
                }
            }

            return true;
        }

        // Doubles single quotes so that a value can be placed inside a SQL string literal
        private static string SqlEscape(string value)
        {
            // Doubles each single quote, so O'Brien becomes O''Brien inside the literal. A null
            // input stays null and concatenates as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
	}
}
