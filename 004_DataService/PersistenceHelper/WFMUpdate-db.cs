/*
 * Keeps a workflow template's step graph in the database by building SQL text and running it
 * through the provider. The graph is stored as major rows in AMS_WFMajorItemTpl, linked both ways
 * by PreviousItemID and NextItemID, and minor rows in AMS_WFMinorItemTpl, which carry the
 * individual outgoing links of branch points and the incoming links of merge points. The public
 * entry points are Add, Update, HandleBranching and DeleteWFMajor. They call private helpers that
 * break, set and rename links, and the zero GUID serves as the "no link" marker throughout. Every
 * method writes the shared sqlQuery and recordSet fields, so each reader is closed in a finally
 * block before the next helper runs its own query.
 */
using System;
using System.Data;

using AdminStudio.Data;
using AdminStudio.Globalization;
using WFM.Data.ViewModels;

namespace WFM.DataService.PersistenceHelper
{
    public class WFMajorUpdate
    {
        /// <summary>
        /// Runs every SQL command and supplies both the new IDs and the zero GUID that this class
        /// compares against, as strings, to mean "no neighbour".
        /// </summary>
        private DBProvider _provider;
        /// <summary>
        /// Only PersonID is read from this user, and only by Add and Update, which pass it to the
        /// template and app bookkeeping calls.
        /// </summary>
        private WFMUser CurrentUser;
        /// <summary>
        /// Reader shared by all queries. Each method closes it in a finally block before any later
        /// command, because nested helpers overwrite this field with their own reader.
        /// </summary>
        private IDataReader recordSet;
        /// <summary>
        /// Scratch buffer for the command text. Every statement overwrites it, so it carries
        /// nothing between calls.
        /// </summary>
        private string sqlQuery = String.Empty;

        /// <summary>
        /// Stores both references without checking them. A null user only fails later, when Add or
        /// Update reads PersonID.
        /// </summary>
        public WFMajorUpdate(DBProvider provider, WFMUser currentUser)
        {
            this._provider = provider;
            this.CurrentUser = currentUser;
        }

        /// <summary>
        /// Runs the template and app bookkeeping first and then inserts the item, so those two
        /// calls happen even if the insert later throws. InsertWFMajor writes the new ID, and any
        /// new branch point ID, back into info.
        /// </summary>
        public void Add(WFMajorInfo info, AMSWebApplication.TemplateItemInfo templateInfo)
        {
            AMSWebApplication.AMS_TEMPLATE.ResetTemplateUpdateTime(info.strTemplateID, _provider, CurrentUser.PersonID);
            // Completed-app handling runs only for a positive nAppCount; zero or a negative count
            // skips it. An empty string is passed as its third argument.
            if (info.nAppCount > 0)
            {
                AMSWebApplication.AMS_APP.HandleCompletedApp(templateInfo, _provider, "", CurrentUser.PersonID);
            }

            InsertWFMajor(info);
        }

        /// <summary>
        /// Same bookkeeping sequence as Add, ending in UpdateWFMajor instead of an insert, so the
        /// template update time is reset on every edit.
        /// </summary>
        public void Update(WFMajorInfo info, AMSWebApplication.TemplateItemInfo templateInfo)
        {
            AMSWebApplication.AMS_TEMPLATE.ResetTemplateUpdateTime(info.strTemplateID, _provider, CurrentUser.PersonID);
            if (info.nAppCount > 0)
            {
                AMSWebApplication.AMS_APP.HandleCompletedApp(templateInfo, _provider, "", CurrentUser.PersonID);
            }

            UpdateWFMajor(info);
        }

        /// <summary>
        /// Re-points the outgoing link of the item named by strPrevItemIDForAddNew. A zero-GUID
        /// strItemID only cuts that link, and any other value connects it to strItemID. The type
        /// text "Branch" means the previous ID is a branch minor row ID; any other text treats it
        /// as a major row ID.
        /// </summary>
        public void HandleBranching(WFMajorInfo wfMajorInfo)
        {
            // The comparison is an exact string match against the provider's zero GUID text, so
            // strItemID must use the same GUID format and letter case to count as empty.
            if (wfMajorInfo.strItemID == _provider.GetZeroGuid().ToString())
            {
                if (wfMajorInfo.strPrevItemTypeForAddNew == "Branch")
                {
                    this.BreakBranchRightLink(wfMajorInfo.strPrevItemIDForAddNew);
                }
                else
                {
                    this.BreakRegularRightLink(wfMajorInfo.strPrevItemIDForAddNew);
                }
            }
            else
            {
                if (wfMajorInfo.strPrevItemTypeForAddNew == "Branch")
                {
                    this.SetBranchRightLink(wfMajorInfo.strPrevItemIDForAddNew, wfMajorInfo.strItemID);
                }
                else
                {
                    this.SetRegularRightLink(wfMajorInfo.strPrevItemIDForAddNew, wfMajorInfo.strItemID);
                }
            }
        }

        /// <summary>
        /// Creates one major row and optionally a branch point after it, then splices the row in
        /// after the given predecessor and raises the template's WFMajorCnt by one. It mutates
        /// info: strItemID always, strNextItemID when a branch point is made, and strPreviousItemID
        /// when a predecessor is linked.
        /// </summary>
        private void InsertWFMajor(WFMajorInfo info)
        {
            int nCnt = 0;
            int nBranch = 0;
            string strMinorItemID;

            // nBranch records whether the predecessor ID is a branch minor row rather than a major
            // row. It selects the splicing path further down.
            if (info.strPrevItemTypeForAddNew == "Branch")
            {
                nBranch = 1;
            }

            // The new ID is assigned before any insert, so every later statement and the caller
            // see the same value in info.strItemID.
            info.strItemID = _provider.GetNewID().ToString();

            // Type 40 rows also store nAsWorkflowID and start with WFMinorCnt 1, because exactly
            // one minor row is inserted right after. Every other type starts at 0 with no minor
            // rows.
            if (info.nItemType == 40)
            {
                // The row is inserted unlinked: PreviousItemID and NextItemID are the zero GUID
                // and both link flags are 0. The linking steps below overwrite these fields.
                sqlQuery = "INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, AsWorkflowID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) " +
                        "VALUES ('" + info.strItemID + "','" + SqlLiteral(info.strTemplateID) + "', " + info.nAsWorkflowID + ", N'" + info.strItemName.Replace("'", "''") + "', " + info.nItemType + ", 1, " + info.nSortOrder + ", '" + _provider.GetZeroGuid().ToString() + "', '" + _provider.GetZeroGuid().ToString() + "', 0, 0)";
                // Type 40 rows get their minor row right after this insert. UpdateWFMajor rebuilds
                // the same description text, so a format change here needs the matching change
                // there.
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

                //create a minoritem for mulitstep item

                var wfMinorItemDesc = "All the items in " + Language.GetString("ADMINSTUDIO_PHASE") + " \"" + (info.strItemName.Replace("'", "''")) + "\"";
                strMinorItemID = _provider.GetNewID().ToString();
                // The single minor row is type 3, required, SortOrder 10, with an empty popup URL
                // and zero window sizes.
                sqlQuery = "INSERT INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, Required, SortOrder, TimeSpentIncrement) " +
                    "VALUES ('" + strMinorItemID + "','" + info.strItemID + "', N'" + wfMinorItemDesc.Replace("'", "''") + "', 3, '"
                    + "', 0, 0, 1, 10, 0)";
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }
            else
            {
                // Non-40 items omit AsWorkflowID and get no minor rows, which matches the
                // WFMinorCnt of 0 written here.
                sqlQuery = "INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) " +
                        "VALUES ('" + info.strItemID + "','" + SqlLiteral(info.strTemplateID) + "', N'" + info.strItemName.Replace("'", "''") + "', " + info.nItemType + ", 0, " + info.nSortOrder + ", '" + _provider.GetZeroGuid().ToString() + "', '" + _provider.GetZeroGuid().ToString() + "', 0, 0)";
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }

            // A condition status of 1 attaches a new branch point directly after this item. It
            // gets a fresh ID in strNextItemID and sits one sort step later; for example,
            // nSortOrder 50 puts the branch row at 51. RegularLinkToBranch then points this item
            // at it.
            if (info.nConditionStatus == 1)
            {
                info.strNextItemID = _provider.GetNewID().ToString();
                InsertBranchPoint(info.strItemID, info.strNextItemID, info.strConditionID, info.nSortOrder + 1);
                RegularLinkToBranch(info.strItemID, info.strNextItemID);
            }

            // The item is spliced in only when a predecessor was supplied. With a zero-GUID
            // predecessor it stays a free-standing row.
            if (info.strPrevItemIDForAddNew != _provider.GetZeroGuid().ToString())
            {
                if (nBranch == 0)
                {
                    // The predecessor's current successor is disconnected first, so that
                    // successor's back link, or its merge link row, is cleared before the
                    // predecessor's NextItemID is overwritten.
                    if (GetRightItemID(info.strPrevItemIDForAddNew) != _provider.GetZeroGuid().ToString())
                    {
                        BreakRegularRightLink(info.strPrevItemIDForAddNew);
                    }

                    // Sets both directions: the predecessor's NextItemID and this item's
                    // PreviousItemID.
                    LinkRegularToRegular(info.strPrevItemIDForAddNew, info.strItemID);
                    info.strPreviousItemID = info.strPrevItemIDForAddNew;
                }
                else
                {
                    // The predecessor here is a branch option row. Its old successor is
                    // disconnected, and then the owning branch major row is looked up, because the
                    // new item's PreviousItemID must name that major row, not the option row.
                    string strBranchMajorItemID = "";

                    if (GetBranchRightItemID(info.strPrevItemIDForAddNew) != _provider.GetZeroGuid().ToString())
                    {
                        BreakBranchRightLink(info.strPrevItemIDForAddNew);
                    }

                    sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                        "WHERE WFMinorItemID = '" + SqlLiteral(info.strPrevItemIDForAddNew) + "'";
                    recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
                    try
                    {
                        // If no minor row has that ID, strBranchMajorItemID stays an empty string,
                        // and that empty string is what LinkBranchToRegular writes as
                        // PreviousItemID.
                        if (recordSet.Read())
                        {
                            strBranchMajorItemID = recordSet.GetValue(recordSet.GetOrdinal("WFMajorItemID")).ToString();
                        }
                    }
                    finally
                    {
                        recordSet?.Close();
                    }
                    // Besides setting both link ends, this copies the new item's name (already
                    // quote-doubled) into the option row's description.
                    LinkBranchToRegular(strBranchMajorItemID, info.strPrevItemIDForAddNew, info.strItemID, info.strItemName.Replace("'", "''"));
                    info.strPreviousItemID = strBranchMajorItemID;
                }
            }

            // The count is read and rewritten in two separate statements; for example, WFMajorCnt
            // 7 becomes 8. If no template row matches, nCnt stays 0 and the UPDATE matches no row.
            sqlQuery = "SELECT WFMajorCnt FROM AMS_Templates " +
                        "WHERE TemplateID = '" + SqlLiteral(info.strTemplateID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    nCnt = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("WFMajorCnt")).ToString());
                    nCnt = nCnt + 1;
                }
            }
            finally
            {
                recordSet?.Close();
            }
            sqlQuery = "UPDATE AMS_Templates SET WFMajorCnt = " + nCnt + "WHERE TemplateID = '" + SqlLiteral(info.strTemplateID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Rewrites the item's name, type and sort order, then reconciles any branch point that
        /// follows it, and finally renames the link rows that neighbouring branch and merge points
        /// keep for this item.
        /// </summary>
        private void UpdateWFMajor(WFMajorInfo info)
        {
            bool bChanged = false;
            // For type 40 the ASWorkflowID is updated too, and every minor row under the item gets
            // the rebuilt description, using the same text format as InsertWFMajor.
            if (info.nItemType == 40)
            {
                sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMajorItemName=N'" + info.strItemName.Replace("'", "''") + "', WFMajorItemType =" + info.nItemType + ", ASWorkflowID = " + info.nAsWorkflowID + ", SortOrder = " + info.nSortOrder +
                                " WHERE WFMajorItemID = '" + SqlLiteral(info.strItemID) + "'";
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);


                var wfMinorItemDesc = "All the items in " + Language.GetString("ADMINSTUDIO_PHASE") + " \"" + (info.strItemName.Replace("'", "''")) + "\"";
                sqlQuery = String.Format("UPDATE AMS_WFMinorItemTpl SET WFMinorItemDesc =N'{0}' Where WFMajorItemID ='{1}'",
                wfMinorItemDesc, SqlLiteral(info.strItemID));
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }
            else
            {
                sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMajorItemName=N'" + info.strItemName.Replace("'", "''") + "', WFMajorItemType = " + info.nItemType + ", SortOrder = " + info.nSortOrder + " WHERE WFMajorItemID = '" + SqlLiteral(info.strItemID) + "'";
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }

            // A condition status of 1 means a branch point must follow. With nLinkToBranch 0 none
            // exists yet, so the current successor is disconnected and a new branch point is
            // created. The old successor keeps no predecessor link, and the new options start with
            // no successors.
            if (info.nConditionStatus == 1)
            {
                if (info.nLinkToBranch == 0)
                {
                    if (info.strNextItemID != _provider.GetZeroGuid().ToString())
                    {
                        // Successor types below 1000 are unlinked on both sides. Any other type is
                        // treated as a merge point, and only this item's incoming link row is
                        // removed from it.
                        if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, _provider) < 1000)
                        {
                            BreakRegularLink(info.strItemID, info.strNextItemID);
                        }
                        else
                        {
                            BreakRegularToMergeLink(info.strItemID, info.strNextItemID);
                        }
                    }
                    // Replacing strNextItemID with the new branch ID makes the rename checks at
                    // the end of this method look at the new branch point.
                    info.strNextItemID = _provider.GetNewID().ToString();
                    InsertBranchPoint(info.strItemID, info.strNextItemID, info.strConditionID, info.nSortOrder + 1);
                    RegularLinkToBranch(info.strItemID, info.strNextItemID);
                }
                else
                {
                    // An existing branch point is kept only if its first option row still uses the
                    // same condition. The comparison ignores case, so "abc" and "ABC" count as
                    // unchanged. A branch point with no option rows leaves bChanged false.
                    sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                        "WHERE WFMajorItemID = '" + SqlLiteral(info.strNextItemID) + "'";
                    recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
                    try
                    {
                        if (recordSet.Read())
                        {
                            string strConditionID = recordSet.GetValue(recordSet.GetOrdinal("ConditionItemID")).ToString();
                            if (info.strConditionID.ToUpper() != strConditionID.ToUpper())
                            {
                                bChanged = true;
                            }
                        }
                    }
                    finally
                    {
                        recordSet?.Close();
                    }
                    if (bChanged)
                    {
                        // A changed condition deletes the whole branch point. A new one is built
                        // only when strConditionID is non-empty; otherwise the item is left
                        // without a branch point.
                        AMSWebApplication.AMS_WORKFLOW.DeleteBranchPoint(info.strNextItemID, _provider);
                        if (info.strConditionID != "")
                        {
                            info.strNextItemID = _provider.GetNewID().ToString();
                            InsertBranchPoint(info.strItemID, info.strNextItemID, info.strConditionID, info.nSortOrder + 1);
                            RegularLinkToBranch(info.strItemID, info.strNextItemID);
                        }
                    }
                }
            }
            else
            {
                // Status not 1 but still flagged as linked to a branch: the branch point that
                // follows is deleted through the workflow module.
                if (info.nLinkToBranch == 1)
                {
                    AMSWebApplication.AMS_WORKFLOW.DeleteBranchPoint(info.strNextItemID, _provider);
                }
            }

            // The four checks below keep link captions in step with the new name. They use the
            // nLinkToBranch and nLinkToMerge values the caller supplied, not values re-read after
            // the branch changes above. Because && evaluates left to right, a type lookup only
            // happens for a non-zero ID whose flag matches.
            if (info.strPreviousItemID != _provider.GetZeroGuid().ToString() && info.nLinkToMerge == 0 && AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strPreviousItemID, _provider) == 1000)
            {
                UpdateBranchLinkName(info.strPreviousItemID, info.strItemID, info.strItemName.Replace("'", "''"));
            }
            // When the predecessor is a type 1010 row reached through nLinkToMerge, the merge
            // point is renamed "*" plus this name, and so are any branch options that feed into
            // it.
            if (info.strPreviousItemID != _provider.GetZeroGuid().ToString() && info.nLinkToMerge == 1 && AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strPreviousItemID, _provider) == 1010)
            {
                UpdateMergePointName(info.strPreviousItemID, info.strItemName.Replace("'", "''"));
            }
            // When this item feeds a type 1010 successor, the successor's link row whose
            // PreviousItemID is this item takes the new name.
            if (info.strNextItemID != _provider.GetZeroGuid().ToString() && info.nLinkToBranch == 0 && AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, _provider) == 1010)
            {
                UpdateMergeLinkName(info.strItemID, info.strNextItemID, info.strItemName.Replace("'", "''"));
            }
            // When this item leads into a type 1000 branch point, the branch point's link rows
            // into merge points take this item's name.
            if (info.strNextItemID != _provider.GetZeroGuid().ToString() && info.nLinkToBranch == 1 && AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, _provider) == 1000)
            {
                UpdateBranchPointName(info.strNextItemID, info.strItemName.Replace("'", "''"));
            }
        }

        /// <summary>
        /// Disconnects the item on both sides, deletes its minor rows and then its major row, and
        /// lowers the template's WFMajorCnt by one. A following branch point or preceding merge
        /// point is deleted outright, not just unlinked.
        /// </summary>
        public void DeleteWFMajor(WFMajorInfo info)
        {
            int nCnt = 0;

            if (info.strNextItemID != _provider.GetZeroGuid().ToString())
            {
                // With nLinkToBranch 1 the successor is this item's branch point, so the whole
                // branch point is deleted rather than unlinked.
                if (info.nLinkToBranch == 1)
                {
                    AMSWebApplication.AMS_WORKFLOW.DeleteBranchPoint(info.strNextItemID, _provider);
                }
                else
                {
                    if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, _provider) < 1000)
                    {
                        BreakRegularLink(info.strItemID, info.strNextItemID);
                    }
                    else
                    {
                        BreakRegularToMergeLink(info.strItemID, info.strNextItemID);
                    }
                }
            }

            if (info.strPreviousItemID != _provider.GetZeroGuid().ToString())
            {
                // With nLinkToMerge 1 the predecessor is a merge point. DeleteMergePoint also
                // disconnects every other item feeding that merge point before removing it.
                if (info.nLinkToMerge == 1)
                {
                    DeleteMergePoint(info.strPreviousItemID);
                }
                else
                {
                    // Predecessors of type below 1000 are unlinked on both sides. Other types go
                    // through the workflow module's branch-to-regular unlinking.
                    if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(info.strPreviousItemID, _provider) < 1000)
                    {
                        BreakRegularLink(info.strPreviousItemID, info.strItemID);
                    }
                    else
                    {
                        AMSWebApplication.AMS_WORKFLOW.BreakBranchToRegularLink(info.strPreviousItemID, info.strItemID, _provider);
                    }
                }
            }
            // The minor rows are removed before their major row, so no minor row is left pointing
            // at a deleted major ID.
            sqlQuery = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlLiteral(info.strItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            sqlQuery = "DELETE FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlLiteral(info.strItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            // The count is lowered the same way InsertWFMajor raises it; for example, 8 becomes 7.
            // A missing template row leaves nCnt at 0, and the UPDATE then matches nothing.
            sqlQuery = "SELECT WFMajorCnt FROM AMS_Templates " +
                "WHERE TemplateID = '" + SqlLiteral(info.strTemplateID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    nCnt = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("WFMajorCnt")).ToString());
                    nCnt = nCnt - 1;
                }
            }
            finally
            {
                recordSet?.Close();
            }
            sqlQuery = "UPDATE AMS_Templates SET WFMajorCnt = " + nCnt + "WHERE TemplateID = '" + SqlLiteral(info.strTemplateID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Builds a branch major row named after the condition's ItemName, with one option row per
        /// condition option. Its PreviousItemID is strPrevItemID and its NextItemID is the zero
        /// GUID; each option's successor is set later by the linking code.
        /// </summary>
        private void InsertBranchPoint(string strPrevItemID, string strBranchID, string strConditionID, int nSortOrder)
        {
            string strTemplateID = "";
            string strItemName = "";
            sqlQuery = "SELECT * FROM AMS_Condition " +
                "WHERE ConditionID = '" + SqlLiteral(strConditionID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                // If the condition is not found, the template ID and name stay empty, no options
                // are read, and the branch row is inserted with WFMinorCnt 0.
                if (recordSet.Read())
                {
                    strTemplateID = recordSet.GetValue(recordSet.GetOrdinal("TemplateID")).ToString();
                    strItemName = recordSet.GetString(recordSet.GetOrdinal("ItemName")).Replace("'", "''");
                }
            }
            finally
            {
                recordSet?.Close();
            }
            int nCnt = 0;
            sqlQuery = "SELECT * FROM AMS_ConditionOption " +
                "WHERE ConditionID = '" + SqlLiteral(strConditionID) + "' ORDER BY nIndex";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            // Option texts are read in nIndex order into a buffer with room for 512 entries,
            // already quote-doubled for the inserts below.
            string[] strOption = new string[512];
            try
            {
                while (recordSet.Read())
                {
                    strOption[nCnt] = recordSet.GetString(recordSet.GetOrdinal("OptionContent")).Replace("'", "''");
                    nCnt++;
                }
            }
            finally
            {
                recordSet?.Close();
            }
            // WFMinorCnt is set to the number of options read, so the count matches the option
            // rows inserted by the loop that follows.
            sqlQuery = "INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) " +
                    "VALUES ('" + SqlLiteral(strBranchID) + "','" + SqlLiteral(strTemplateID) + "', N'" + strItemName + "', " + (int)AMSWebApplication.AMS_WORKFLOW.WorkFlowItemType.BRANCHPOINT + ", " + nCnt + ", " + nSortOrder + ", '" + SqlLiteral(strPrevItemID) + "', '" + _provider.GetZeroGuid().ToString() + "', 0, 0)";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            int nNum = 0;
            // Each option row has type 4, ConditionStatus 1, the condition ID, and the option text
            // as both its description and SelectionValue. Sort orders step by 10; for example,
            // three options "Yes", "No" and "Maybe" get 10, 20 and 30.
            for(int i = 0; i < nCnt; i++)
            {
                nNum = nNum + 10;
                string strMinorItemID = _provider.GetNewID().ToString();
                sqlQuery = "INSERT INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, Required,  SortOrder, TimeSpentIncrement, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue) " +
                        "VALUES ('" + strMinorItemID + "','" + SqlLiteral(strBranchID) + "', N'" + strOption[i] + "', 4, '" + "', 0, 0, 1, " + nNum + ", 0, 1, '" + SqlLiteral(strPrevItemID) + "', '" + _provider.GetZeroGuid().ToString() + "', '" + SqlLiteral(strConditionID) + "', '" + strOption[i] + "')";
                _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            }
        }

        /// <summary>
        /// Writes only the item's side: its NextItemID and nLinkToBranch 1. The branch row's
        /// PreviousItemID already holds this item from InsertBranchPoint.
        /// </summary>
        private void RegularLinkToBranch(string strItemID, string strBranchID)
        {
            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlLiteral(strBranchID) + "', nLinkToBranch = 1 WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Clears the left row's NextItemID and the right row's PreviousItemID without checking
        /// that the two rows actually pointed at each other.
        /// </summary>
        private void BreakRegularLink(string strLeftItemID, string strRightItemID)
        {
            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + _provider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + _provider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Like BreakRegularLink, but also resets the right item's nLinkToMerge to 0, because after
        /// this its predecessor is no longer a merge point.
        /// </summary>
        private void BreakMergeToRegularLink(string strLeftItemID, string strRightItemID)
        {
            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + _provider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + _provider.GetZeroGuid().ToString() + "', nLinkToMerge = 0 WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Detaches a regular item from a merge point by clearing its NextItemID and deleting the
        /// merge's link row whose PreviousItemID is that item. It expects exactly one such row,
        /// since WFMinorCnt is lowered by one whatever the DELETE removed.
        /// </summary>
        private void BreakRegularToMergeLink(string strLeftItemID, string strRightItemID)
        {
            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + _provider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "' AND PreviousItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt - 1) WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Returns the item's name, or an empty string when no row matches. Callers quote-double
        /// the result themselves.
        /// </summary>
        private string GetWFMajorItemName(string strItemID)
        {
            string strName = "";
            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strName = recordSet.GetString(recordSet.GetOrdinal("WFMajorItemName"));
                }
            }
            finally
            {
                recordSet?.Close();
            }
            return strName;
        }

        /// <summary>
        /// Removes a merge point completely. It first disconnects the merge point's successor, then
        /// every incoming item, and last deletes its own minor and major rows.
        /// </summary>
        private void DeleteMergePoint(string strItemID)
        {
            string strNextItemID = "";
            string strMinorItemID = "";
            string[] strLeftItemID = new string[512];
            int nCnt = 0;

            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strNextItemID = recordSet.GetValue(recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }
            // The empty-string test covers a missing merge row, and the zero-GUID test covers a
            // merge point with no successor.
            if (strNextItemID != "" && strNextItemID != _provider.GetZeroGuid().ToString())
            {
                BreakMergeToRegularLink(strItemID, strNextItemID);
            }
            // All incoming predecessors are collected and the reader is closed before the loop,
            // because the helpers called in the loop run their own queries through the shared
            // recordSet.
            sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                while (recordSet.Read())
                {
                    strLeftItemID[nCnt] = recordSet.GetValue(recordSet.GetOrdinal("PreviousItemID")).ToString();
                    nCnt++;
                }
            }
            finally
            {
                recordSet?.Close();
            }
            for (int i = 0; i < nCnt; i++)
            {
                if (strLeftItemID[i] != _provider.GetZeroGuid().ToString())
                {
                    // Regular predecessors (type below 1000) are detached through
                    // BreakRegularToMergeLink. For any other type, the branch option row that
                    // points at the merge point is found first and handed to the workflow module
                    // to unlink.
                    if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strLeftItemID[i], _provider) < 1000)
                    {
                        BreakRegularToMergeLink(strLeftItemID[i], strItemID);
                    }
                    else
                    {
                        sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                            "WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID[i]) + "' AND NextItemID = '" + SqlLiteral(strItemID) + "'";
                        recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
                        try
                        {
                            if (recordSet.Read())
                            {
                                strMinorItemID = recordSet.GetValue(recordSet.GetOrdinal("WFMinorItemID")).ToString();
                            }
                        }
                        finally
                        {
                            recordSet?.Close();
                        }
                        AMSWebApplication.AMS_WORKFLOW.BreakBranchToMergeLink(strLeftItemID[i], strMinorItemID, strItemID, _provider);
                    }
                }
            }
            // Link rows still present after the loop, such as those with a zero-GUID predecessor,
            // are removed here together with the merge row.
            sqlQuery = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
            sqlQuery = "DELETE FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Two-way link between two major rows: the left row's NextItemID and the right row's
        /// PreviousItemID.
        /// </summary>
        private void LinkRegularToRegular(string strPrevItemID, string strItemID)
        {
            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlLiteral(strItemID) + "' WHERE WFMajorItemID = '" + SqlLiteral(strPrevItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + SqlLiteral(strPrevItemID) + "' WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Connects a branch option to a following major row. The follower's PreviousItemID names
        /// the branch major row, and the option row's NextItemID and description take the
        /// follower's ID and name. Callers must pass the name already quote-doubled.
        /// </summary>
        private void LinkBranchToRegular(string strBranchMajorItemID, string strBranchMinorItemID, string strNextItemID, string strNextItemName)
        {
            sqlQuery = "UPDATE AMS_WFMajorItemtpl SET PreviousItemID = '" + SqlLiteral(strBranchMajorItemID) + "' WHERE WFMajorItemID = '" + SqlLiteral(strNextItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMinorItemtpl SET NextItemID = '" + SqlLiteral(strNextItemID) + "', WFMinorItemDesc = N'" + strNextItemName + "' WHERE WFMinorItemID = '" + SqlLiteral(strBranchMinorItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Returns the row's PreviousItemID, or the zero GUID when no row matches.
        /// </summary>
        private string GetLeftItemID(string strItemID)
        {
            string strLeftID = _provider.GetZeroGuid().ToString();
            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strLeftID = recordSet.GetValue(recordSet.GetOrdinal("PreviousItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }
            return strLeftID;

        }

        /// <summary>
        /// Returns the row's NextItemID, or the zero GUID when no row matches, which callers read
        /// the same as "no successor".
        /// </summary>
        private string GetRightItemID(string strItemID)
        {
            string strRightItemID = _provider.GetZeroGuid().ToString();
            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strRightItemID = recordSet.GetValue(recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }
            return strRightItemID;
        }

        /// <summary>
        /// Reads NextItemID from a minor row, meaning the successor of one branch option. It falls
        /// back to the zero GUID when the option row is missing.
        /// </summary>
        private string GetBranchRightItemID(string strMinorItemID)
        {
            string strRightItemID = _provider.GetZeroGuid().ToString();
            sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                "WHERE WFMinorItemID = '" + SqlLiteral(strMinorItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strRightItemID = recordSet.GetValue(recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }
            return strRightItemID;
        }

        /// <summary>
        /// Maps a branch option row to its owning major row, or to the zero GUID when no row
        /// matches.
        /// </summary>
        private string GetBranchMajorItemID(string strMinorItemID)
        {
            string strBranchMajorItemID = _provider.GetZeroGuid().ToString();
            sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                "WHERE WFMinorItemID = '" + SqlLiteral(strMinorItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strBranchMajorItemID = recordSet.GetValue(recordSet.GetOrdinal("WFMajorItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }
            return strBranchMajorItemID;
        }

        /// <summary>
        /// Cuts an item's outgoing link according to the successor's type. A type 1010 successor
        /// loses only this item's link row; any other type has both link ends cleared.
        /// </summary>
        private void BreakRegularRightLink(string strItemID)
        {
            string strNextItemID = GetRightItemID(strItemID);
            if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strNextItemID, _provider) == 1010)
            {
                BreakRegularToMergeLink(strItemID, strNextItemID);
            }
            else
            {
                BreakRegularLink(strItemID, strNextItemID);
            }
        }

        /// <summary>
        /// Cuts one branch option's outgoing link. It resolves the owning branch row and the
        /// option's successor, then leaves the work to the workflow module: a type 1010 successor
        /// is treated as a merge point, and anything else as a regular item.
        /// </summary>
        private void BreakBranchRightLink(string strMinorItemID)
        {
            string strBranchMajorItemID = GetBranchMajorItemID(strMinorItemID);
            string strNextItemID = GetBranchRightItemID(strMinorItemID);
            if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strNextItemID, _provider) == 1010)
            {
                AMSWebApplication.AMS_WORKFLOW.BreakBranchToMergeLink(strBranchMajorItemID, strMinorItemID, strNextItemID, _provider);
            }
            else
            {
                AMSWebApplication.AMS_WORKFLOW.BreakBranchToRegularLink(strBranchMajorItemID, strNextItemID, _provider);
            }
        }

        /// <summary>
        /// Writes the same two updates as LinkRegularToRegular: the left row's NextItemID and the
        /// right row's PreviousItemID.
        /// </summary>
        private void SetRegularLink(string strLeftItemID, string strRightItemID)
        {

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlLiteral(strRightItemID) + "' WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + SqlLiteral(strLeftItemID) + "' WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Adds the left item as one more input of a merge point. Its NextItemID is pointed at the
        /// merge point, and a new link row is inserted that is named after the left item and runs
        /// to the merge point's successor. The merge point's WFMinorCnt then rises by one.
        /// </summary>
        private void LinkRegularToMerge(string strLeftItemID, string strRightItemID)
        {
            string strMergePointMinorID = _provider.GetNewID().ToString();
            string strRightMajorName = "";
            string strMergeMajorNextID = _provider.GetZeroGuid().ToString();
            int nSortOrder = 0;

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlLiteral(strRightItemID) + "' WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            // strRightMajorName is filled from the left item's WFMajorItemName, and it becomes the
            // new link row's description.
            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strRightMajorName = recordSet.GetString(recordSet.GetOrdinal("WFMajorItemName")).Replace("'", "''");
                }
            }
            finally
            {
                recordSet?.Close();
            }

            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strMergeMajorNextID = recordSet.GetValue(recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }

            // The new link row sorts after the existing ones: the highest SortOrder plus 10, or 10
            // when there are none; for example, 10 and 20 lead to 30.
            sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "' ORDER By SortOrder DESC";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    nSortOrder = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("SortOrder")).ToString()) + 10;
                }
                else
                {
                    nSortOrder = 10;
                }
            }
            finally
            {
                recordSet?.Close();
            }

            sqlQuery = "Insert INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, Required, SortOrder, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, TimeSpentIncrement) " +
                         "VALUES ('" + strMergePointMinorID + "', '" + SqlLiteral(strRightItemID) + "', N'" + strRightMajorName + "', " + (int)AMSWebApplication.AMS_WORKFLOW.WorkFlowItemType.MERGEPOINTLINK + ", 1, " + nSortOrder.ToString() + ", 0, '" + SqlLiteral(strLeftItemID) + "', '" + SqlLiteral(strMergeMajorNextID) + "', NULL, N'', N'', 0, 0, 0 )";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt + 1) WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Puts a new merge row in front of strNextItemID. That item's PreviousItemID becomes the
        /// merge ID and its nLinkToMerge becomes 1. The merge row is named "*" plus the item's name
        /// and sorted one step earlier; for example, "Review" at 40 yields "*Review" at 39.
        /// </summary>
        private void InsertMergePoint(string strMergePointID, string strNextItemID)
        {
            string strTemplateID = "";
            string strMajorItemName = "";
            int nSortOrder = 0;

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + SqlLiteral(strMergePointID) + "', nLinkToMerge = 1 WHERE WFMajorItemID = '" + SqlLiteral(strNextItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strNextItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strTemplateID = recordSet.GetValue(recordSet.GetOrdinal("TemplateID")).ToString();
                    strMajorItemName = recordSet.GetString(recordSet.GetOrdinal("WFMajorItemName")).ToString().Replace("'", "''");
                    strMajorItemName = "*" + strMajorItemName;
                    nSortOrder = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("SortOrder")).ToString());
                }
            }
            finally
            {
                recordSet?.Close();
            }

            // The merge row starts with WFMinorCnt 0 and no predecessor. Its incoming link rows
            // are added afterwards by LinkRegularToMerge or LinkBranchToMerge.
            sqlQuery = "Insert INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) " +
                       "VALUES ('" + SqlLiteral(strMergePointID) + "', '" + SqlLiteral(strTemplateID) + "', N'" + strMajorItemName + "', " + (int)AMSWebApplication.AMS_WORKFLOW.WorkFlowItemType.MERGEPOINT + ", 0, " + (nSortOrder - 1) + ", '" +
                        _provider.GetZeroGuid().ToString() + "', '" + SqlLiteral(strNextItemID) + "', 0, 0  )";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Links a regular item to strNextItemID. A target without a predecessor gets a plain
        /// two-way link. A target already behind a merge point gets one more input on that merge
        /// point. Otherwise a new merge point is placed in front of the target, and both the old
        /// and the new predecessor feed into it.
        /// </summary>
        private void SetRegularRightLink(string strItemID, string strNextItemID)
        {
            string strLeftItemID = "";
            int nMergePoint = 0;
            string strMergePointID = "";

            string strRightItemID = GetRightItemID(strItemID);
            if (strRightItemID != _provider.GetZeroGuid().ToString())
            {
                if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strRightItemID, _provider) == 1010)
                {
                    BreakRegularToMergeLink(strItemID, strRightItemID);
                }
                else
                {
                    BreakRegularLink(strItemID, strRightItemID);
                }
            }

            // The value "-1" is replaced by Guid.Empty's text before the target row is looked up.
            strNextItemID = strNextItemID == "-1" ? Guid.Empty.ToString() : strNextItemID;

            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strNextItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                // If no row matches, strLeftItemID stays an empty string. That is not the zero
                // GUID, so control continues to the merge handling below.
                if (recordSet.Read())
                {
                    strLeftItemID = recordSet.GetValue(recordSet.GetOrdinal("PreviousItemID")).ToString();
                    nMergePoint = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("nLinkToMerge")).ToString());
                }
            }
            finally
            {
                recordSet?.Close();
            }

            if (strLeftItemID == _provider.GetZeroGuid().ToString())
            {
                SetRegularLink(strItemID, strNextItemID);
                return;
            }
            if (nMergePoint == 1)
            {
                // Here strLeftItemID is the existing merge point itself, so this item simply
                // becomes another input to it.
                LinkRegularToMerge(strItemID, strLeftItemID);
            }
            else
            {
                // The merge row must exist before the links below, because they read its
                // NextItemID to fill each link row's successor. For example, with A→C already
                // present, linking B→C creates merge M with C's predecessor set to M and one link
                // row each for A and B.
                strMergePointID = _provider.GetNewID().ToString();
                InsertMergePoint(strMergePointID, strNextItemID);
                // A type 1000 predecessor is a branch row, so the option pointing at the target is
                // redirected into the merge point. Any other predecessor is linked in as a regular
                // item.
                if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strLeftItemID, _provider) == 1000)
                {
                    LinkOldBranchToMerge(strLeftItemID, strNextItemID, strMergePointID);
                }
                else
                {
                    LinkRegularToMerge(strLeftItemID, strMergePointID);
                }
                LinkRegularToMerge(strItemID, strMergePointID);
            }
        }

        /// <summary>
        /// Branch-option version of SetRegularRightLink. The option's current successor is cut
        /// first. The option then links straight to the target, joins the target's existing merge
        /// point, or joins a new merge point shared with the target's old predecessor.
        /// </summary>
        private void SetBranchRightLink(string strMinorItemID, string strNextItemID)
        {
            string strBranchMajorItemID = GetBranchMajorItemID(strMinorItemID);
            string strLeftItemID = "";
            int nMergePoint = 0;
            string strItemName = "";
            string strMergePointID = "";

            string strRightItemID = GetBranchRightItemID(strMinorItemID);
            if (strRightItemID != _provider.GetZeroGuid().ToString())
            {
                if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strRightItemID, _provider) == 1010)
                {
                    AMSWebApplication.AMS_WORKFLOW.BreakBranchToMergeLink(strBranchMajorItemID, strMinorItemID, strRightItemID, _provider);
                }
                else
                {
                    AMSWebApplication.AMS_WORKFLOW.BreakBranchToRegularLink(strBranchMajorItemID, strRightItemID, _provider);
                }
            }

            sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strNextItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strLeftItemID = recordSet.GetValue(recordSet.GetOrdinal("PreviousItemID")).ToString();
                    nMergePoint = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("nLinkToMerge")).ToString());
                    strItemName = recordSet.GetString(recordSet.GetOrdinal("WFMajorItemName"));
                }
            }
            finally
            {
                recordSet?.Close();
            }


            // With no predecessor on the target, the option is linked directly, but only when its
            // owning row has type 1000. Otherwise nothing is linked, and both cases return here.
            if (strLeftItemID == _provider.GetZeroGuid().ToString())
            {
                if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strBranchMajorItemID, _provider) == 1000)
                {
                    LinkBranchToRegular(strBranchMajorItemID, strMinorItemID, strNextItemID, strItemName.Replace("'", "''"));
                }
                return;
            }
            // The target's predecessor is already a merge point, so the option becomes one more
            // input to it.
            if (nMergePoint == 1)
            {
                LinkBranchToMerge(strBranchMajorItemID, strMinorItemID, strLeftItemID);
                return;
            }
            // Same ordering as in SetRegularRightLink: the merge row is created first, then the
            // target's old predecessor is reconnected, then this option.
            strMergePointID = _provider.GetNewID().ToString();
            InsertMergePoint(strMergePointID, strNextItemID);

            if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strLeftItemID, _provider) == 1000)
            {
                LinkOldBranchToMerge(strLeftItemID, strNextItemID, strMergePointID);
            }
            else
            {
                LinkRegularToMerge(strLeftItemID, strMergePointID);
            }
            LinkBranchToMerge(strBranchMajorItemID, strMinorItemID, strMergePointID);
        }

        /// <summary>
        /// Performs the merge-creation tail of SetBranchRightLink from IDs the caller already has.
        /// It creates the merge point in front of strNextItemID, reconnects that item's old
        /// predecessor, then links the branch option.
        /// </summary>
        private void InsertMergePointValue(string strNextItemID, string strPrevItemIDOfNext, string strBranchMajorItem, string strMinorItemID)
        {
            string strMergePointId = string.Empty;

            //create mergenode
            strMergePointId = _provider.GetNewID().ToString();
            InsertMergePoint(strMergePointId, strNextItemID);

            //create link
            if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strPrevItemIDOfNext, _provider) == 1000)
            {
                LinkOldBranchToMerge(strPrevItemIDOfNext, strNextItemID, strMergePointId);
            }
            else
            {
                LinkRegularToMerge(strPrevItemIDOfNext, strMergePointId);
            }
            LinkBranchToMerge(strBranchMajorItem, strMinorItemID, strMergePointId);
        }

        /// <summary>
        /// Redirects the branch option currently pointing at strItemID into the merge point. If the
        /// branch has no such option, nothing changes.
        /// </summary>
        private void LinkOldBranchToMerge(string strBranchMajorItem, string strItemID, string strMergePointID)
        {
            string strBranchMinorName = "";
            //search for the branch's minor item whose NextItemID = strItemID
            sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strBranchMajorItem) + "' AND NextItemID = '" + SqlLiteral(strItemID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    strBranchMinorName = recordSet.GetValue(recordSet.GetOrdinal("WFMinorItemID")).ToString();
                }
            }
            finally
            {
                recordSet?.Close();
            }
            if (strBranchMinorName != "")
            {
                LinkBranchToMerge(strBranchMajorItem, strBranchMinorName, strMergePointID);
            }
        }

        /// <summary>
        /// Turns a branch option into a merge input. The option row points at the merge point and
        /// shows the name of the merge point's successor. A new link row on the merge point carries
        /// the name of the item before the branch and leads to the merge point's successor.
        /// WFMinorCnt rises by one.
        /// </summary>
        private void LinkBranchToMerge(string strBranchMajorItem, string strMinorItemID, string strMergePointID)
        {
            string strLeftItemID = GetLeftItemID(strBranchMajorItem);
            string strLeftItemName = GetWFMajorItemName(strLeftItemID).Replace("'", "''");

            string strRightItemID = GetRightItemID(strMergePointID);
            string strRightItemName = GetWFMajorItemName(strRightItemID).Replace("'", "''");
            string strMinorMergePointID = _provider.GetNewID().ToString();
            int nSortOrder = 0;

            sqlQuery = "UPDATE AMS_WFMinorItemTpl Set WFMinorItemDesc = N'" + strRightItemName + "', NextItemID = '" + SqlLiteral(strMergePointID) + "' WHERE WFMinorItemID = '" + SqlLiteral(strMinorItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            // The new link row's SortOrder follows the same rule as in LinkRegularToMerge: the
            // highest existing value plus 10, or 10 for the first row.
            sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strMergePointID) + "' ORDER By SortOrder DESC";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                if (recordSet.Read())
                {
                    nSortOrder = System.Convert.ToInt32(recordSet.GetValue(recordSet.GetOrdinal("SortOrder")).ToString()) + 10;
                }
                else
                {
                    nSortOrder = 10;
                }
            }
            finally
            {
                recordSet?.Close();
            }

            sqlQuery = "Insert INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, Required, SortOrder, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, TimeSpentIncrement) " +
                         "VALUES ('" + strMinorMergePointID + "', '" + SqlLiteral(strMergePointID) + "', N'" + strLeftItemName + "', " + (int)AMSWebApplication.AMS_WORKFLOW.WorkFlowItemType.MERGEPOINTLINK + ", 1, " + nSortOrder.ToString() + ", 0, '" + SqlLiteral(strBranchMajorItem) + "', '" + SqlLiteral(strRightItemID) + "', NULL, N'', N'', 0, 0, 0 )";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt + 1) WHERE WFMajorItemID = '" + SqlLiteral(strMergePointID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Renames every option of the left branch row that points at the right item. The caller
        /// passes strItemName already quote-doubled.
        /// </summary>
        private void UpdateBranchLinkName(string strLeftItemID, string strRightItemID, string strItemName)
        {
            sqlQuery = "UPDATE AMS_WFMinorItemTpl SET WFMinorItemDesc = N'" + strItemName + "' WHERE WFMajorItemID = '" + SqlLiteral(strLeftItemID) + "' AND NextItemID = '" + SqlLiteral(strRightItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Renames the right merge point's link rows whose PreviousItemID is the left item, using
        /// the already quote-doubled name.
        /// </summary>
        private void UpdateMergeLinkName(string strLeftItemID, string strRightItemID, string strItemName)
        {
            sqlQuery = "UPDATE AMS_WFMinorItemTpl SET WFMinorItemDesc = N'" + strItemName + "' WHERE WFMajorItemID = '" + SqlLiteral(strRightItemID) + "' AND PreviousItemID = '" + SqlLiteral(strLeftItemID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);
        }

        /// <summary>
        /// Renames a merge point to "*" plus the name, the same prefix InsertMergePoint uses. It
        /// then renames each branch option feeding the merge point; predecessors are collected
        /// before the loop so the reader is closed before the updates run.
        /// </summary>
        private void UpdateMergePointName(string strMergePointID, string strItemName)
        {
            string[] strLeftItemID = new string[512];
            int nCnt = 0;

            sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMajorItemName = N'*" + strItemName + "' WHERE WFMajorItemID = '" + SqlLiteral(strMergePointID) + "'";
            _provider.ExecuteNonQuery(CommandType.Text, sqlQuery);

            sqlQuery = "SELECT * FROM  AMS_WFMinorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strMergePointID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                while (recordSet.Read())
                {
                    strLeftItemID[nCnt] = recordSet.GetValue(recordSet.GetOrdinal("PreviousItemID")).ToString();
                    nCnt++;
                }
            }
            finally
            {
                recordSet?.Close();
            }
            for (int i = 0; i < nCnt; i++)
            {
                if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strLeftItemID[i], _provider) == 1000)
                {
                    UpdateBranchLinkName(strLeftItemID[i], strMergePointID, strItemName);
                }
            }

        }

        /// <summary>
        /// For each successor of the branch point that has type 1010, the link row there whose
        /// predecessor is this branch point takes the given name. Successors are collected first so
        /// the reader is closed before the updates run.
        /// </summary>
        private void UpdateBranchPointName(string strBranchPointID, string strItemName)
        {
            string[] strRightItemID = new string[512];
            int nCnt = 0;

            sqlQuery = "SELECT * FROM  AMS_WFMinorItemTpl " +
                "WHERE WFMajorItemID = '" + SqlLiteral(strBranchPointID) + "'";
            recordSet = _provider.ExecuteDatareader(CommandType.Text, sqlQuery);
            try
            {
                while (recordSet.Read())
                {
                    strRightItemID[nCnt] = recordSet.GetValue(recordSet.GetOrdinal("NextItemID")).ToString();
                    nCnt++;
                }
            }
            finally
            {
                recordSet?.Close();
            }
            for (int i = 0; i < nCnt; i++)
            {
                if (AMSWebApplication.AMS_WORKFLOW.GetWFMajorItemType(strRightItemID[i], _provider) == 1010)
                {
                    UpdateMergeLinkName(strBranchPointID, strRightItemID[i], strItemName);
                }
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so "O'Neil" becomes
        /// "O''Neil". A null input returns null, and concatenating that null adds empty text.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
