/*
 * Loads one row of AMS_ApplicationItem into an ApplicationItem and moves the application's
 * workflow forward when that item is completed. Each constructor ends in
 * InitApplicationItemObject, which reads the row. Several properties run their own lookups on
 * first use and keep the result in fields. Complete marks the item done, raises its parent's done
 * count, writes an audit entry and asks MarkNextMinorItemReady for a later sibling. When no
 * sibling qualifies, it closes the parent phase, and MarkNextMajorItemReady either starts the next
 * phase, following branch and decision templates, or completes the application. All SQL runs
 * through the DBProvider held by the item, which is passed on to every item it creates.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using AdminStudio.Data;

namespace AMSBusinessLayer
{
    /// <summary>
    /// One application item row, found either by its own ApplicationItemID or by the pair of
    /// application ID and template ItemID. Rows with a ParentID are the minor items of that parent,
    /// and rows without one are major items. The workflow code moves between them by SortOrder and
    /// by the previous and next links in the template tables.
    /// </summary>
    public class ApplicationItem
    {
        private string m_strApplicationID;
        private string m_strItemID;
        private string m_strApplicationItemID;
        /// <summary>
        /// Stays null when the row's ParentID is DBNull. GetRemainingApplicationItems uses this to
        /// decide what to search: an item with a parent searches its later siblings, and an item
        /// without one searches its own children.
        /// </summary>
        private string m_strParentApplicationItemID = null;
        /// <summary>
        /// Written into the UpdatedBy columns and the audit entries, and passed to every
        /// ApplicationItem this object creates.
        /// </summary>
        private string m_strLoggedPersonID;
        /// <summary>
        /// Lazy caches for PreviousItemID and NextItemID. Null means the value has not been looked
        /// up yet or was not found, so a lookup that found nothing runs again on the next read.
        /// </summary>
        private string m_strPreviousItemID;
        private string m_strNextItemID;
        private string m_strDataText;
        /// <summary>
        /// Raw person ID from UpdatedByAccept. AcceptedByUser turns it into a user name with a new
        /// query on every read.
        /// </summary>
        private string m_strAcceptedUserID;
        private string m_strSelectedValue;
        /// <summary>
        /// IsTrackSLA replaces this with 1 or 0 once the template value has been read; it stays -1
        /// while the lookup finds nothing.
        /// </summary>
        private int m_nTrackSLA = -1; // Initialized to values that are not set in DB
		
		/// <summary>
		/// Set from the MajorMinorType and DataWFType columns. A combination that is not mapped
		/// there leaves the enum's default value.
		/// </summary>
		private EAppItemType m_eAppItemType;
        /// <summary>
        /// Position among siblings. GetRemainingApplicationItems returns only siblings with a
        /// greater value.
        /// </summary>
        private int m_nSortOrder;
        /// <summary>
        /// GetNextMinorItem only picks items where this is 0 or 3. The branch lookup in
        /// MarkNextBranchingMajorItemReady searches for 3 in the database.
        /// </summary>
        private int m_nConditionStatus;
        private int m_nAcceptBool;
        private int m_nRequiredItems;
        private int m_nRequiredItemsDone;
        /// <summary>
        /// MinValue stands for a date column that was DBNull.
        /// </summary>
        private DateTime m_dtAccept    = DateTime.MinValue;
        private DateTime m_dtSubmit    = DateTime.MinValue;
        private TimeSpan m_dtElapsed   = TimeSpan.Zero;
        /// <summary>
        /// Holds minutes from TotalTimeSpent. TimeSpan.Zero also means "not loaded", so
        /// UserEnteredTime runs its query again for major items whose children add up to zero.
        /// </summary>
        private TimeSpan m_dtUserEntered = TimeSpan.Zero;
        /// <summary>
        /// Cache for GetDataMinorApplicationItems. It stays null for items that are not data major
        /// items.
        /// </summary>
        private Hashlist m_hlDataMinorAppItems = null;
        private DBProvider m_oDbProvider = null;
        /*
        ** Constructors
        */
        public ApplicationItem(DBProvider dbProvider, IDataReader dbReader, string strLoggedPersonID)
        {
            // The caller must already have moved the reader onto a row. This constructor reads
            // that row's columns and does not advance the reader, which lets
            // GetDataMinorApplicationItems build one item per row without a second query.
            m_oDbProvider = dbProvider;
            m_strLoggedPersonID = strLoggedPersonID;

            // now get the remaining parameters
            InitApplicationItemObject(dbReader);
        }

        /// <summary>
        /// Finds the row by application ID and template ItemID. PreviousItem, NextItem and the
        /// workflow steps use this form because the template tables link items by template ID.
        /// </summary>
        public ApplicationItem(DBProvider dbProvider, string strApplicationID, string strItemID, string strLoggedPersonID)
        {
            m_oDbProvider = dbProvider;
            m_strApplicationID = strApplicationID;
            m_strItemID = strItemID;
            m_strLoggedPersonID = strLoggedPersonID;

            // now get the remaining parameters
            InitApplicationItemObject();
        }

        /// <summary>
        /// Finds the row by its own ApplicationItemID. ParentItem and Complete use this form.
        /// </summary>
        public ApplicationItem(DBProvider dbProvider, string strApplicationItemID, string strLoggedPersonID)
        {
            m_oDbProvider = dbProvider;
            m_strApplicationItemID = strApplicationItemID;
            m_strLoggedPersonID = strLoggedPersonID;

            // now get the remaining parameters
            InitApplicationItemObject();
        }

        /// <summary>
        /// Gets a value indicating whether [track SLA].
        /// </summary>
        /// <value><c>true</c> if [track SLA]; otherwise, <c>false</c>.</value>
        public bool IsTrackSLA
        {
            // Any item that is not a workflow minor item reports true without a query. For a minor
            // item, the TrackSLA flag of its template is read once and cached as 1 or 0. For
            // example, a stored 2 becomes 1 and gives true, while a stored 0 gives false. When the
            // query returns null or DBNull, the field stays -1, the result is false, and the next
            // read queries again.
            get
            {
                // If the WF Item is not Minor , no need to go to DB, send default result
                if (this.ItemType != EAppItemType.eaitWFMinor)
                {
                    return true;
                }

                // If value is already fetched, use it , else query to get it from backend
                if (m_nTrackSLA == -1)
                {
                    string strQuery = "SELECT TrackSLA FROM AMS_WFMinorItemTpl aw, AMS_ApplicationItem ai WHERE aw.WFMinorItemID = ai.ItemID AND ai.ApplicationItemID = @ApplicationItemID";
                    IDataParameter oParam = m_oDbProvider.CreateParameter("@ApplicationItemID", this.ApplicationItemID );

                    object objTrackSLA = m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, oParam);
                    if (objTrackSLA != null && !Convert.IsDBNull(objTrackSLA))
                    {
                        // When this value is set, it branches 3 ways
                        // if 0 , do not track , else track
                        // -1 is in case when no value set it it
                        m_nTrackSLA = Convert.ToInt32(objTrackSLA) > 0 ? 1 : 0;
                    }
                }

                if (m_nTrackSLA <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        public string ApplicationID
        {
            get
            {
                return m_strApplicationID;
            }
        }

        public string ApplicationItemID
        {
            get
            {
                return m_strApplicationItemID;
            }
        }

        public string ItemID
        {
            get
            {
                return m_strItemID;
            }
        }

        public string Name
        {
            get
            {
                // Calls GetItemName on every read, so each access is a database round trip. The
                // result is an empty string when no template matches.
                return GetItemName(this.ItemID);
            }
        }

        public EAppItemType ItemType
        {
            get
            {
                return m_eAppItemType;
            }
        }

        public int ConditionStatus
        {
            get
            {
                return m_nConditionStatus;
            }
        }

        public string DataText
        {
            get
            {
                return m_strDataText;
            }

            set
            {
                m_strDataText = value;
            }
        }

        public string SelectedValue
        {
            get
            {
                return m_strSelectedValue;
            }
        }

        /*
        ** Links
        */
        public string ParentItemID
        {
            get
            {
                return m_strParentApplicationItemID;
            }
        }

        public ApplicationItem ParentItem
        {
            get
            {
                // Builds a new ApplicationItem, with its own query, on every read. The result is
                // null for items without a ParentID.
                string strParentItemID = this.ParentItemID;
                if (strParentItemID != null)
                {
                    return new ApplicationItem(m_oDbProvider, strParentItemID, m_strLoggedPersonID);
                }
                else
                {
                    return null;
                }
            }
        }

        public string PreviousItemID
        {
            // Only workflow major items are looked up; for any other type the field is never
            // filled and the result is null. The previous template item is read from
            // AMS_WFMajorItemTpl. If that item is a branch, the branch's own application item is
            // loaded and its PreviousItemID is returned, which can step back through several
            // branches. If it is a decision, the decision item's SelectedValue is returned, which
            // MarkNextMajorItemReady sets to the template ID of the phase that led into the
            // decision.
            get
            {
                Object objRes = null;

                if (m_strPreviousItemID == null)
                {
                    if (this.ItemType == EAppItemType.eaitWFMajor)
                    {
                        string strSql = @"SELECT WF.PreviousItemID FROM AMS_ApplicationItem AI, AMS_WFMajorItemTpl WF " +
                                        @"WHERE AI.ApplicationItemID = @ApplicationItemID AND AI.ItemID = WF.WFMajorItemID " +
                                        @"AND AI.ApplicationID = @ApplicationID";

                        IDataParameter odaAppItemID = m_oDbProvider.CreateParameter("@ApplicationItemID", this.ApplicationItemID);
                        IDataParameter odaAppID     = m_oDbProvider.CreateParameter("@ApplicationID",     this.ApplicationID);

                        objRes = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, odaAppItemID, odaAppID);

                        if (objRes != null && !Convert.IsDBNull(objRes))
                        {
                            m_strPreviousItemID = Convert.ToString(objRes);
                            MajorWorkflowItem majorItemTmp = new MajorWorkflowItem(m_strPreviousItemID, m_oDbProvider);

                            if (majorItemTmp != null)
                            {
                                // The template's ItemType is an int compared with cast
                                // EAppItemType members. The template types therefore have to use
                                // the same numbers as the enum for these cases to match.
                                switch (majorItemTmp.ItemType)
                                {
                                    case (int)EAppItemType.eaitBranchWF:
                                        // we hit a workflow item of the app's tpl, so to set the 
                                        // workflow to a meaningful position determine the previous
                                        // workflow item from this item and return it. 
                                        ApplicationItem previousItemTmp = new ApplicationItem(m_oDbProvider, this.ApplicationID, m_strPreviousItemID, m_strLoggedPersonID);
                                        return previousItemTmp.PreviousItemID;

                                    case (int)EAppItemType.eaitDecisionWF:
                                        // return the previous decision
                                        ApplicationItem decisionItemTmp = new ApplicationItem(m_oDbProvider, this.ApplicationID, m_strPreviousItemID, m_strLoggedPersonID);
                                        return decisionItemTmp.SelectedValue;
                                }
                            }
                        }
                    }
                }
                return m_strPreviousItemID;
            }
        }

        public string NextItemID
        {
            // Only workflow minor items are looked up. The NextItemID comes from the template of
            // the parent major item, found through m_strParentApplicationItemID. All minor items
            // of one phase therefore get the same answer: the template ID of the phase that
            // follows. Every other type returns null.
            get
            {
                Object objRes = null;
                if (m_strNextItemID == null)
                {
                    if (this.ItemType == EAppItemType.eaitWFMinor)
                    {
                        string strSql = @"SELECT WF.NextItemID FROM AMS_ApplicationItem AI, AMS_WFMajorItemTpl WF " +
                                        @"WHERE AI.ApplicationItemID = @ApplicationItemID AND AI.ItemID = WF.WFMajorItemID " +
                                        @"AND AI.ApplicationID = @ApplicationID";

                        IDataParameter odaAppItemID = m_oDbProvider.CreateParameter("@ApplicationItemID", m_strParentApplicationItemID);
                        IDataParameter odaAppID = m_oDbProvider.CreateParameter("@ApplicationID", this.ApplicationID);

                        objRes = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, odaAppItemID, odaAppID);

                        if (objRes != null && !Convert.IsDBNull(objRes))
                        {
                            m_strNextItemID = Convert.ToString(objRes);
                        }
                    }
                }
                return (m_strNextItemID);
            }
        }

        public ApplicationItem PreviousItem
        {
            get
            {
                string strPreviousItemID = this.PreviousItemID;
                // A null ID and the provider's zero GUID both mean there is no previous item.
                // Otherwise the item is loaded by application ID and template ID.
                if (strPreviousItemID != null && strPreviousItemID != m_oDbProvider.GetZeroGuid().ToString())
                {
                    return new ApplicationItem(m_oDbProvider, m_strApplicationID, strPreviousItemID, m_strLoggedPersonID);
                }
                else
                {
                    return null;
                }
            }
        }

        public ApplicationItem NextItem
        {
            get
            {
                string strNextItemID = this.NextItemID;

                // Same rule as PreviousItem. MarkNextMajorItemReady takes a null result here as
                // the end of the workflow and completes the application.
                if (strNextItemID != null && strNextItemID != m_oDbProvider.GetZeroGuid().ToString())
                {
                    return new ApplicationItem(m_oDbProvider, m_strApplicationID, strNextItemID, m_strLoggedPersonID);
                }
                else
                {
                    return null;
                }
            }
        }

        public int AcceptBool
        {
            get
            {
                return m_nAcceptBool;
            }
        }

        public DateTime AcceptDate
        {
            get
            {
                return m_dtAccept;
            }
        }

        public string AcceptedByUser
        {
            get
            {
                return GetUserName(m_strAcceptedUserID);
            }
        }

        public DateTime SubmitDate
        {
            get
            {
                return m_dtSubmit;
            }
        }

        public int RequiredItems
        {
            get
            {
                return m_nRequiredItems;
            }
        }

        public int RequiredItemsDone
        {
            get
            {
                return m_nRequiredItemsDone;
            }
        }

        public TimeSpan UserEnteredTime
        {
            get
            {
                // A major item works this out on first read as the sum of its children's
                // TotalTimeSpent in minutes; for example, children with 15 and 30 give 45 minutes.
                // Other types only have the value InitApplicationItemObject read from their own
                // row.
                if(m_dtUserEntered == TimeSpan.Zero)
                {
                    if(this.ItemType == EAppItemType.eaitWFMajor)
                    {
                        string strSQL = "SELECT SUM(TotalTimeSpent) FROM AMS_ApplicationItem WHERE ParentID = @ParentID AND TotalTimeSpent IS NOT NULL";
                        IDataParameter odaParentID = m_oDbProvider.CreateParameter("@ParentID", this.ApplicationItemID);
                        object objRes = m_oDbProvider.ExecuteScalar(CommandType.Text, strSQL, odaParentID);
                        if(objRes != null && !Convert.IsDBNull(objRes))
                        {
                            m_dtUserEntered = new TimeSpan(0, 0, Convert.ToInt32(objRes), 0, 0);
                        }
                    }
                }

                return m_dtUserEntered;
            }
        }

        /// <summary>
        /// After the first call, the cached list is returned. For data major items, every child row
        /// with MajorMinorType 2 and DataWFType 1 or 3 is read in SortOrder. Those are exactly the
        /// two combinations InitApplicationItemObject maps to eaitDataMinor, and each child is
        /// keyed by ApplicationItemID. Any other item type gets null.
        /// </summary>
        public Hashlist GetDataMinorApplicationItems()
        {
            if (m_hlDataMinorAppItems != null)
            {
                return m_hlDataMinorAppItems;
            }

            if (this.ItemType == EAppItemType.eaitDataMajor || this.ItemType == EAppItemType.eaitDataMajorInWF)
            {
                m_hlDataMinorAppItems = new Hashlist();
                string strQuery = "SELECT * FROM AMS_ApplicationItem WHERE ApplicationID = @ApplicationID AND ParentID = @ParentID AND MajorMinorType = 2 AND (DataWFType = 1 OR DataWFType = 3) ORDER BY SortOrder";

                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ParentID", m_strApplicationItemID);
                IDataParameter oParam2 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);

                using (IDataReader dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, oParam1, oParam2))
                {
                    while (dbReader != null && dbReader.Read())
                    {
                        // The ID is read before the item is built because it is the key. If the
                        // same ID appears twice, the first row is kept.
                        String appItemID = Convert.ToString(dbReader["ApplicationItemID"]);
                        //try to create appItem
                        ApplicationItem appItem = new ApplicationItem(m_oDbProvider, dbReader, m_strLoggedPersonID);

                        //add item to hashlist
                        if (!m_hlDataMinorAppItems.ContainsKey(appItemID))
                        {
                            m_hlDataMinorAppItems.Add(appItemID, appItem);
                        }
                    }
                }
            }

            return m_hlDataMinorAppItems;
        }

        /*
        ** ApplicationItemID is completed, update this ApplicationItemID and
        ** determine the next workflow minor item that needs to be started.
        ** The minor items are either marked as pending or if all are completed,
        ** the major item is marked as completed and activated. If all major
        ** workflow items are completed the application itself is marked as
        ** completed 
        */
        public bool Complete()
        {
            // Returns false if anything fails before the next step has been chosen, and true once
            // it has. An exception after that point, such as when starting an approval, is logged
            // and the method still returns true.
            DBConnection conn = null;
            IDbTransaction tran = null;
            bool flag = false;
            try
            {
                /*
                ** First step is to mark the ApplicationItemID as being completed
                */
                conn = m_oDbProvider.GetConnection();
                // The connection may already be open, so it is only opened when needed. The
                // finally block closes it either way.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                tran = conn.BeginTransaction();

                //First update the current item
                string strSql = @"UPDATE AMS_ApplicationItem SET UpdatedBySubmit = @PersonID, LastUpdateSubmit = @CurrentDateTime, " +
                                @"AcceptBool = 1, submitBool = 1,LastUpdateAccept = @CurrentDateTime, UpdatedByAccept = @PersonID, " +
                                @"DataText = @DataText, MinorItemsRequiredDone = 1 WHERE ApplicationItemID = @ApplicationItemID";

                // The current row is marked both submitted and accepted with the same UTC time and
                // person, and its own MinorItemsRequiredDone is set to 1.
                IDataParameter odaPersonID          = m_oDbProvider.CreateParameter("@PersonID", m_strLoggedPersonID);
                IDataParameter odaCurrentDateTime   = m_oDbProvider.CreateParameter("@CurrentDateTime", AdminStudio.Data.DateTimeHelper.GetUniversalDateTime());
                IDataParameter odaApplicationItemID = m_oDbProvider.CreateParameter("@ApplicationItemID", m_strApplicationItemID);
                IDataParameter odaDataText = null;
                // A null or empty DataText is stored as DBNull, so completing with an empty string
                // clears the column.
                if (this.DataText == null || this.DataText.Length <= 0)
                {
                    odaDataText = m_oDbProvider.CreateParameter("@DataText", DBNull.Value);
                }
                else
                {
                    odaDataText = m_oDbProvider.CreateParameter("@DataText", this.DataText);
                }
                
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaPersonID, odaCurrentDateTime, odaApplicationItemID, odaDataText);

                // The parent's counter only rises while it is below MinorItemsRequired. With 3
                // required and 2 done it becomes 3, and a further completion leaves it at 3. The
                // returned row count is not checked.
                if (m_strParentApplicationItemID != null)
                {
                    strSql = @"UPDATE AMS_ApplicationItem SET UpdatedBySubmit = @PersonID, LastUpdateSubmit = @CurrentDateTime, " +
                             @"LastUpdateAccept = @CurrentDateTime, UpdatedByAccept = @PersonID, " +
                             @"MinorItemsRequiredDone = MinorItemsRequiredDone + 1 WHERE ApplicationItemID = @ParentApplicationID " +
                             @"AND MinorItemsRequiredDone < MinorItemsRequired";

                    odaCurrentDateTime = m_oDbProvider.CreateParameter("@CurrentDateTime", AdminStudio.Data.DateTimeHelper.GetUniversalDateTime());
                    odaApplicationItemID = m_oDbProvider.CreateParameter("@ParentApplicationID", m_strParentApplicationItemID);
                    odaPersonID = m_oDbProvider.CreateParameter("@PersonID", m_strLoggedPersonID);

                    int nRet = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaPersonID, odaCurrentDateTime, odaApplicationItemID);
                }

                // tran is cleared right after Commit. A failure in the audit, mail or next-item
                // steps below is then only logged and never tries to roll back the committed work.
                tran.Commit();
                tran = null;

                /*
                ** Now notify the xml audit trail keeper
                */
                AuditTrail auditTrail = new AuditTrail(m_oDbProvider, AuditTypeCode.WFStep_Complete, this.ApplicationItemID,
                    this.ApplicationID, m_strLoggedPersonID);

                // NewValue is first set to the entered minutes and then replaced whenever DataText
                // is not null. The minutes therefore survive only when DataText is null. Both
                // values come from this object's memory, not from the row just updated.
                if (this.UserEnteredTime != TimeSpan.Zero)
                {
                    auditTrail.NewValue = Convert.ToString(this.UserEnteredTime.TotalMinutes);
                }

                if (this.DataText != null)
                {
                    auditTrail.NewValue = DataText;
                }

                auditTrail.Update(false);

                // Only workflow minor steps send the step-completed mail. It carries the same
                // entered minutes as the audit.
                if (m_eAppItemType == EAppItemType.eaitWFMinor)
                {
                    AdminStudio.Mail.AMSEmailer mailer = new AdminStudio.Mail.AMSEmailer(m_oDbProvider, m_strLoggedPersonID);
                    mailer.SendWFStepCompletedEmail(this.ApplicationID, m_strItemID, Convert.ToString(this.UserEnteredTime.TotalMinutes));
                }

                /*
                ** Determine the next ApplicationItemID to be marked complete and mark it as current
                ** or complete the application
                */
                if (!MarkNextMinorItemReady(out string nextApplicationItemID))
                {
                    // MarkNextMinorItemReady found no later sibling with ConditionStatus 0 or 3.
                    // The parent phase is therefore marked accepted, and then the next phase or
                    // the end of the application is handled.
                    CompleteMajorItem();
                    nextApplicationItemID = string.Empty;
                    // If the application is completed instead of a new phase starting, the out
                    // value stays empty.
                    this.MarkNextMajorItemReady(out nextApplicationItemID);
                }

                flag = true;

                // The returned ID is loaded as an item. If it is a workflow minor item and its
                // template has an approval step, the approval process is started for it.
                ApplicationItem nextAppItem = new ApplicationItem(m_oDbProvider, nextApplicationItemID, m_strLoggedPersonID);
                if (nextAppItem.m_eAppItemType == EAppItemType.eaitWFMinor)
                {
                    AdminStudio.Data.Model.RelationalObjects.AMS_ApprovalWFStep appStep = AdminStudio.Data.Model.RelationalObjects.AMS_ApprovalWFStep.GetInstanceByMinorItemID(m_oDbProvider, nextAppItem.ItemID );

                    if (appStep != null)
                    {
                        AdminStudio.Data.BusinessLayer.ApplicationItemApprovalManager.StartApprovalProcess(m_oDbProvider, nextAppItem.m_strApplicationItemID, m_strLoggedPersonID);
                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    // tran is still set only when the failure happened before the commit.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }

                    string sMessage = "AMBusinessLayer.ApplicationItem.Complete:CommitError: " + ex.Message;
                    m_oDbProvider.GetTraceObject().LogError(sMessage);
                }
                catch(Exception eX)
                {
                    IDbConnection dbConnection = tran.Connection;
                    string sMessage = "AMBusinessLayer.ApplicationItem.Complete::RollbackError: " + eX.Message;
                    m_oDbProvider.GetTraceObject().LogError(sMessage);
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return flag;

        }
	
        /// <summary>
        /// Writes only the DataText column of this item. Unlike Complete, it stores null as DBNull
        /// but writes an empty string unchanged. The transaction is committed when at least one row
        /// changed and rolled back otherwise, and the return value says whether a row changed.
        /// </summary>
        public bool UpdateDataText()
        {
            bool flag = false;

            DBConnection conn = null;
            IDbTransaction tran = null;
            try
            {
                //Get db connection
                conn = m_oDbProvider.GetConnection();
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                //Start transaction
                tran = conn.BeginTransaction();

                string sqlQuery = string.Format("UPDATE AMS_ApplicationItem SET DataText = @DataText WHERE ApplicationItemID = @ApplicationItemID");

                IDataParameter odaDataText = null;
                if (this.DataText == null)
                {
                    odaDataText = m_oDbProvider.CreateParameter("@DataText", DBNull.Value);
                }
                else
                {
                    odaDataText = m_oDbProvider.CreateParameter("@DataText", this.DataText);
                }
                IDataParameter odaApplicationItemID = m_oDbProvider.CreateParameter("@ApplicationItemID", this.ApplicationItemID);


                flag = m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlQuery, odaDataText, odaApplicationItemID) > 0;

                //Commit Transaction
                if (flag)
                    tran.Commit();
                else
                    tran.Rollback();
                
                    
            }
            catch (Exception ex)
            {
                
                try
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }

                    string sMessage = "AMBusinessLayer.ApplicationItem.Complete:CommitError: " + ex.Message;
                    m_oDbProvider.GetTraceObject().LogError(sMessage);
                }
                catch (Exception eX)
                {
                    IDbConnection dbConnection = tran.Connection;
                    string sMessage = "AMBusinessLayer.ApplicationItem.Complete:CommitError: " + eX.Message;
                    m_oDbProvider.GetTraceObject().LogError(sMessage);
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return flag;
        }
	
        /*
        ** Returns the next minor item in this workflow or null
        */
        private ApplicationItem GetNextMinorItem()
        {
            //1. Get the next item for the same parent
            //2. Get the next sortitem for the parent item
            //3. Get all children for this next item
            //4. reloop if we didn't found anything.

            ArrayList alItemIDs = GetRemainingApplicationItems();
            // Each candidate ID is loaded as a full item, one query each, in SortOrder. The first
            // item with ConditionStatus 0 or 3 is returned and all other statuses are skipped. For
            // example, with candidates of status 1, 3 and 0, the second is chosen. Null means no
            // candidate qualifies.
            foreach (string strApplicationItemID in alItemIDs)
            {
                ApplicationItem item = new ApplicationItem(m_oDbProvider, strApplicationItemID, m_strLoggedPersonID);
                if (item != null)
                {
                    int nConditionStatus = item.ConditionStatus;

                    //inconditional required or condition not fired which is ready
                    if (nConditionStatus == 0 || nConditionStatus == 3)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the next minor item, records its start through InitNewItem, and points the
        /// application's CurrentWFMinorItemID at that item's template ID. Called on a minor item,
        /// it searches the item's later siblings. Called on a major item, as the major-step methods
        /// do, it searches that item's children from the first one. It returns false with an empty
        /// ID when nothing qualifies.
        /// </summary>
        internal bool MarkNextMinorItemReady(out string nextApplicationItemID)
        {
            nextApplicationItemID = string.Empty;
            bool flag = false;

            ApplicationItem nextItem = this.GetNextMinorItem();
            if (nextItem != null)
            {
                this.InitNewItem(nextItem);

                //update application & parent state
                this.UpdateApplicationStatus(nextItem, false, 0);

                nextApplicationItemID = nextItem.ApplicationItemID;
                flag = true;
            }

            return flag;
        }

        private void RaiseWFMinorItemInitiated()
        {
        }

        /*
        ** InitNewItem records the start time of the workflow item.
        */
        private bool InitNewItem(ApplicationItem oAppItem)
        {
            // Marks the item submitted with the current time and person, which records when the
            // step started. The audit entry is written only when a row was updated: WFStep_Begin
            // for an item with a parent and WFPhase_Begin for one without.
            string strSql = "UPDATE AMS_ApplicationItem SET SubmitBool = 1, UpdatedBySubmit = @PersonID, LastUpdateSubmit = @CurrentDateTime WHERE ApplicationItemID = @ApplicationItemID";

            IDataParameter odaPersonID = m_oDbProvider.CreateParameter("@PersonID", m_strLoggedPersonID);
            IDataParameter odaCurrentDateTime = m_oDbProvider.CreateParameter("@CurrentDateTime", AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx());
            IDataParameter odaApplicationItemID = m_oDbProvider.CreateParameter("@ApplicationItemID", oAppItem.ApplicationItemID);

            int nRet = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaPersonID, odaCurrentDateTime, odaApplicationItemID);

            if (nRet > 0)
            {

                /*
                ** Now notify the xml audit trail keeper
                */
                AuditTrail oAuditTrail = null;

                if (oAppItem.ParentItemID != null)
                {
                    oAuditTrail = new AuditTrail(m_oDbProvider, AuditTypeCode.WFStep_Begin, oAppItem.ApplicationItemID,
                        oAppItem.ApplicationID, m_strLoggedPersonID);
                }
                else
                {
                    oAuditTrail = new AuditTrail(m_oDbProvider, AuditTypeCode.WFPhase_Begin, oAppItem.ApplicationItemID,
                        oAppItem.ApplicationID, m_strLoggedPersonID);
                }

                oAuditTrail.Update(false);


            }

            return nRet > 0;
        }

        /// <summary>
        /// When bUpdateMajorItem is false, only CurrentWFMinorItemID is set to the item's template
        /// ID and nStatusSummary is ignored. When it is true, StatusSummary and
        /// CurrentWFMajorItemID are set together. Callers in this class pass the major template's
        /// ItemType as the status summary. Returns whether an AMS_Application row changed.
        /// </summary>
        private bool UpdateApplicationStatus(ApplicationItem oAppItem, bool bUpdateMajorItem, int nStatusSummary)
        {
            bool flag = false;
            string strSql = null;

            if (bUpdateMajorItem == false)
            {
                strSql = "UPDATE AMS_Application SET CurrentWFMinorItemID = @CurrentItemID WHERE ApplicationID = @ApplicationID";
                IDataParameter odaCurrentItemID = m_oDbProvider.CreateParameter("@CurrentItemID", oAppItem.ItemID);
                IDataParameter odaApplicationID = m_oDbProvider.CreateParameter("@ApplicationID", oAppItem.ApplicationID);
                flag = (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaCurrentItemID, odaApplicationID) > 0);
            }
            else
            {
                strSql = "UPDATE AMS_Application SET StatusSummary = @StatusSummary, CurrentWFMajorItemID = @CurrentItemID WHERE ApplicationID = @ApplicationID";
                IDataParameter odaStatusSummary = m_oDbProvider.CreateParameter("@StatusSummary", nStatusSummary);
                IDataParameter odaCurrentItemID = m_oDbProvider.CreateParameter("@CurrentItemID", oAppItem.ItemID);
                IDataParameter odaApplicationID = m_oDbProvider.CreateParameter("@ApplicationID", oAppItem.ApplicationID);
                flag = (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaStatusSummary, odaCurrentItemID, odaApplicationID) > 0);
            }

            return flag;
        }

        /*
        ** Mark the current workflow item as done. This means we are at the end.
        */
        private bool CompleteApplication()
        {
            // The current item's template is loaded as a minor workflow item so that its
            // MajorWorkflowItemID can be saved as the current major item. StatusSummary is set to
            // the fixed value 90 and the end date to the current UTC time. The result says whether
            // the application row changed.
            MinorWorkflowItem majorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, m_strItemID);

            string strSql = "UPDATE AMS_Application SET StatusSummary = 90, ApplicationEndDate = @CurrentDateTime, CurrentWFMajorItemID = @CurrentItemID WHERE ApplicationID = @ApplicationID";
            IDataParameter odaCUrrentDateTime   = m_oDbProvider.CreateParameter("@CurrentDateTime",  AdminStudio.Data.DateTimeHelper.GetUniversalDateTime());
            IDataParameter odaApplicationID     = m_oDbProvider.CreateParameter("@ApplicationID",    m_strApplicationID);
            IDataParameter odaCurrentItemID     = m_oDbProvider.CreateParameter("@CurrentItemID",    majorWorkflowItem.MajorWorkflowItemID);

            int result = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaCUrrentDateTime, odaCurrentItemID, odaApplicationID);

            if (result > 0)
            {
                return true;
            }

            return false;
        }

        private bool CompleteMajorItem()
        {
            // Marks this item's parent as accepted, not this item, so the update depends on this
            // item having a ParentID. The WFPhase_Complete audit entry for the parent is written
            // only when the update changed a row.
            string strSql = "UPDATE AMS_ApplicationItem SET AcceptBool = 1, LastUpdateAccept = @CurrentDateTime, UpdatedByAccept = @PersonID WHERE ApplicationItemID = @ParentApplicationItemID";

            IDataParameter odaPersonID                  = m_oDbProvider.CreateParameter("@PersonID", m_strLoggedPersonID);
            IDataParameter odaCurrentDateTime           = m_oDbProvider.CreateParameter("@CurrentDateTime", AdminStudio.Data.DateTimeHelper.GetUniversalDateTime());
            IDataParameter odaParentApplicationItemID   = m_oDbProvider.CreateParameter("@ParentApplicationItemID", m_strParentApplicationItemID);

            int nRet = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaPersonID, odaCurrentDateTime, odaParentApplicationItemID);

            if (nRet > 0)
            {
                AuditTrail auditTrail;
                auditTrail = new AuditTrail(m_oDbProvider, AuditTypeCode.WFPhase_Complete, ParentItemID, ApplicationID, m_strLoggedPersonID);
                auditTrail.Update(false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts the phase after this item's parent phase. NextItem is found through the parent's
        /// template, and that next phase's template type picks the route. A branch goes to
        /// MarkNextBranchingMajorItemReady, a decision is skipped in favour of the item after it,
        /// and anything else is started directly along with its first eligible child. With no next
        /// item, the application is completed. The method always returns true, and callers learn
        /// what was started only through the out ID.
        /// </summary>
        private bool MarkNextMajorItemReady(out string nextApplicationItemID)
        {
            nextApplicationItemID = string.Empty;
            ApplicationItem nextItem = this.NextItem;
            if (nextItem != null && nextItem.ApplicationItemID != null)
            {
                MajorWorkflowItem majorWorkflowItem = new MajorWorkflowItem(nextItem.ItemID, m_oDbProvider);
                if (majorWorkflowItem != null)
                {
                    switch (majorWorkflowItem.ItemType)
                    {
                        case (int)EAppItemType.eaitBranchWF:
                            this.MarkNextBranchingMajorItemReady(nextItem, out nextApplicationItemID);
                            break;

                        case (int)EAppItemType.eaitDecisionWF:
                            // The decision's minor template row supplies NextItemID, the template
                            // ID of the item that follows the decision. ExecuteScalar keeps only
                            // the first row.
                            String strSql = "SELECT NextItemID FROM AMS_WFMinorItemTpl WHERE WfMajorItemID = @CurrentItemID";

                            IDataParameter odaCurrentItemID = m_oDbProvider.CreateParameter("@CurrentItemID", majorWorkflowItem.MajorWorkflowItemID);
                            string currentItemID = null;

                            Object objRes = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, odaCurrentItemID);

                            if (objRes != null)
                            {
                                currentItemID = Convert.ToString(objRes);
                            }

                            if (currentItemID != null)
                            {
                                ApplicationItem currentItem = new ApplicationItem(m_oDbProvider, m_strApplicationID, currentItemID, m_strLoggedPersonID);
                                // The item after the decision is not yet accepted. So the decision
                                // row, whose ItemID equals nextItem.ItemID, gets SelectedValue set
                                // to the template ID of this item's parent phase. PreviousItemID
                                // returns this value later when it steps back over the decision.
                                if (currentItem != null && currentItem.AcceptBool <= 0)
                                {
                                    // this path was not taken, so we mark the selected value so that
                                    // we can hide this item on the client display
                                    strSql = @"UPDATE AMS_ApplicationItem SET SelectedValue = (SELECT ItemID FROM " +
                                             @"AMS_ApplicationItem WHERE ApplicationItemID = @ParentApplicationID) WHERE " +
                                             @"ApplicationID = @ApplicationID AND ItemID = @CurrentItemID";

                                    IDataParameter odaParentApplicationID = m_oDbProvider.CreateParameter("@ParentApplicationID", this.ParentItemID);
                                    IDataParameter odaApplicationID = m_oDbProvider.CreateParameter("@ApplicationID", nextItem.ApplicationID);
                                    odaCurrentItemID = m_oDbProvider.CreateParameter("@CurrentItemID", nextItem.ItemID);

                                    m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql,odaParentApplicationID, odaApplicationID, odaCurrentItemID);
                                }

                                // The decision item itself is never submitted. The item after it
                                // is submitted and saved as the current major item with the
                                // decision's template type as status summary, and then its first
                                // eligible child is started.
                                this.InitNewItem(currentItem);

                                //update application & parent state
                                this.UpdateApplicationStatus(currentItem, true, majorWorkflowItem.ItemType);

                                //mark next minor item ready
                                currentItem.MarkNextMinorItemReady(out nextApplicationItemID);
                            }
                            break;

                        default:
                            // For a plain next phase, the item is submitted and saved as the
                            // current major item with its template type. Its children are then
                            // searched for the first one with ConditionStatus 0 or 3.
                            this.InitNewItem(nextItem);

                            //update application & parent state
                            this.UpdateApplicationStatus(nextItem, true, majorWorkflowItem.ItemType);

                            //mark next minor item ready
                            nextItem.MarkNextMinorItemReady(out nextApplicationItemID);
                            break;
                    }
                }
            }
            else
            {
                //complete application
                this.CompleteApplication();
            }

            return true;
        }

        /// <summary>
        /// Searches the branch item's children for one with ConditionStatus 3 and takes its
        /// template ItemID. That minor template's NextWorkflowItemID names the phase to start. The
        /// branch item itself is never submitted. If no child has status 3, ExecuteScalar finds
        /// nothing, nothing is started, and the out ID stays empty.
        /// </summary>
        private bool MarkNextBranchingMajorItemReady(ApplicationItem oApplicationItem, out string nextApplicationItemID)
        {
            nextApplicationItemID = string.Empty;

            string strSql = @"SELECT ItemID FROM AMS_ApplicationItem WHERE ApplicationID = @ApplicationID AND ParentID = @ParentApplicationID AND ConditionStatus=3";

            IDataParameter odaApplicationID = m_oDbProvider.CreateParameter("@ApplicationID", oApplicationItem.m_strApplicationID);
            IDataParameter odaParentApplicationID = m_oDbProvider.CreateParameter("@ParentApplicationID", oApplicationItem.m_strApplicationItemID);

            Object objRes = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, odaApplicationID, odaParentApplicationID);

            if(objRes != null)
            {
                String strMinorWorkflowItemID = Convert.ToString(objRes);

                MinorWorkflowItem minorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, strMinorWorkflowItemID);
                if (minorWorkflowItem != null)
                {
                    MajorWorkflowItem majorWorkflowItem = new MajorWorkflowItem(minorWorkflowItem.NextWorkflowItemID, m_oDbProvider);
                    if (majorWorkflowItem != null)
                    {
                        switch (majorWorkflowItem.ItemType)
                        {
                            // A branch that leads into a decision is handled as in
                            // MarkNextMajorItemReady. The decision is skipped, its SelectedValue
                            // is set when the item after it is not yet accepted, and that
                            // following item is started.
                            case (int)EAppItemType.eaitDecisionWF:
                                ApplicationItem currentItem = new ApplicationItem(m_oDbProvider, m_strApplicationID, minorWorkflowItem.NextWorkflowItemID, m_strLoggedPersonID);
                                strSql = "SELECT NextItemID FROM AMS_WFMinorItemTpl WHERE WfMajorItemID = @CurrentItemID";

                                IDataParameter odaCurrentItemID = m_oDbProvider.CreateParameter("@CurrentItemID", minorWorkflowItem.NextWorkflowItemID);

                                string strCurrentItemID = null;

                                objRes = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, odaCurrentItemID);
                                if (objRes != null)
                                {
                                    strCurrentItemID = Convert.ToString(objRes);
                                }

                                if (strCurrentItemID != null)
                                {
                                    ApplicationItem nextItem = new ApplicationItem(m_oDbProvider, m_strApplicationID, strCurrentItemID, m_strLoggedPersonID);
                                    if (nextItem != null && nextItem.AcceptBool <= 0)
                                    {
                                        // this path was not taken, so we mark the selected value so that
                                        // we can hide this item on the client display
                                        strSql = "UPDATE AMS_ApplicationItem SET SelectedValue = "
                                            + "(SELECT ItemID FROM AMS_ApplicationItem WHERE ApplicationItemID = @ParentApplicationID) "
                                            + "WHERE ApplicationID = @ApplicationID AND ItemID = @CurrentItemID";

                                        // Here currentItem is the decision row that receives
                                        // SelectedValue, while nextItem is the item after the
                                        // decision, which is started below.
                                        IDataParameter odaParentApplicationItemID   = m_oDbProvider.CreateParameter("@ParentApplicationID", this.ParentItemID);
                                        odaApplicationID = m_oDbProvider.CreateParameter("@ApplicationID", currentItem.ApplicationID);
                                        odaCurrentItemID = m_oDbProvider.CreateParameter("@CurrentItemID", currentItem.ItemID);

                                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, odaParentApplicationItemID, odaApplicationID, odaCurrentItemID);
                                    }

                                    this.InitNewItem(nextItem);

                                    //update application & parent state
                                    this.UpdateApplicationStatus(nextItem, true, majorWorkflowItem.ItemType);

                                    //mark next minor item ready
                                    nextItem.MarkNextMinorItemReady(out nextApplicationItemID);
                                }
                                break;

                            default:
                                // Any other target type is started directly, with the target
                                // template's type as status summary, and then its first eligible
                                // child is started.
                                ApplicationItem nextItemTemp = new ApplicationItem(m_oDbProvider, m_strApplicationID, minorWorkflowItem.NextWorkflowItemID, m_strLoggedPersonID);

                                this.InitNewItem(nextItemTemp);

                                //update application & parent state
                                this.UpdateApplicationStatus(nextItemTemp, true, majorWorkflowItem.ItemType);

                                //mark next minor item ready
                                nextItemTemp.MarkNextMinorItemReady(out nextApplicationItemID);
                                break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For an item with a parent, it lists the later siblings in SortOrder order. For example,
        /// with siblings at 1, 2, 3 and 4 and this item at 2, it returns the ones at 3 and 4 in
        /// that order. For an item without a parent, it lists all of its children in this
        /// application. The finally block closes the reader even when the query fails, and the
        /// exception then reaches the caller.
        /// </summary>
        private ArrayList GetRemainingApplicationItems()
        {
            ArrayList alItemIDs = new ArrayList();

            IDataReader dbReader = null;
            try
            {
                string strSql = null;
                if (m_strParentApplicationItemID != null && m_strParentApplicationItemID.Length > 0)
                {
                    strSql = "SELECT ApplicationItemID FROM AMS_ApplicationItem WHERE ParentID = @ParentID AND SortOrder > @SortOrder ORDER BY SortOrder";

                    IDataParameter odaParentID = m_oDbProvider.CreateParameter("@ParentID", m_strParentApplicationItemID);
                    IDataParameter odaSortOrder = m_oDbProvider.CreateParameter("@SortOrder", m_nSortOrder);

                    dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSql, odaParentID, odaSortOrder);

                }
                else
                {
                    strSql = "SELECT ApplicationItemID FROM AMS_ApplicationItem WHERE ParentID = @ParentID AND ApplicationID = @ApplicationID ORDER BY SortOrder";

                    IDataParameter odaParentID      = m_oDbProvider.CreateParameter("@ParentID",     m_strApplicationItemID);
                    IDataParameter odaApplicationID = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);

                    dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSql, odaParentID, odaApplicationID);
                }

                while (dbReader != null && dbReader.Read())
                {
                    //Add the ApplicationItemID Item to the List
                    alItemIDs.Add(Convert.ToString(dbReader["ApplicationItemID"]));
                }
            }
            finally
            {
                if (dbReader != null)
                    dbReader.Close();
            }

            return alItemIDs;
        }

        /// <summary>
        /// Fills the Data Object Fields from the given data reader.
        /// </summary>
        /// <param name="dbReader"></param>
        private void InitApplicationItemObject(IDataReader dbReader)
        {
            //Required fields
            m_strApplicationItemID  = Convert.ToString(dbReader["ApplicationItemID"]);
            // The three identifying columns are read without a DBNull check. The optional columns
            // below keep their field defaults when DBNull.
            m_strApplicationID      = Convert.ToString(dbReader["ApplicationID"]);
            m_strItemID             = Convert.ToString(dbReader["ItemID"]);

            object obj = dbReader["UpdatedByAccept"];
            //optional fields
            if (!Convert.IsDBNull(obj))
            {
                m_strAcceptedUserID = Convert.ToString(obj);
            }

            obj = dbReader["LastUpdateAccept"];
            if (!Convert.IsDBNull(obj))
            {
                // Dates are converted with the invariant culture, which matters when the provider
                // returns them as strings.
                m_dtAccept = Convert.ToDateTime(obj, System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }

            obj = dbReader["LastUpdateSubmit"];
            if(!Convert.IsDBNull(obj))
            {
                m_dtSubmit = Convert.ToDateTime(obj, System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }

            obj = dbReader["MinorItemsRequired"];
            if(!Convert.IsDBNull(obj))
            {
                m_nRequiredItems = Convert.ToInt32(obj);
            }

            obj = dbReader["MinorItemsRequiredDone"];
            if(!Convert.IsDBNull(obj))
            {
                m_nRequiredItemsDone = Convert.ToInt32(obj);
            }

            //Links
            obj = dbReader["ParentID"];
            if (!Convert.IsDBNull(obj))
            {
                m_strParentApplicationItemID = Convert.ToString(obj);
            }

            obj = dbReader["DataText"];
            if(!Convert.IsDBNull(obj))
            {
                m_strDataText = Convert.ToString(obj);
            }

            obj = dbReader["TotalTimeSpent"];
            if(!Convert.IsDBNull(obj))
            {
                // TotalTimeSpent is taken as minutes, so a stored 90 becomes one hour and thirty
                // minutes.
                m_dtUserEntered = new TimeSpan(0, Convert.ToInt32(obj), 0);
            }

            int nMajorMinorType = Convert.ToInt32(dbReader["MajorMinorType"]);
            int nDataWFType = Convert.ToInt32(dbReader["DataWFType"]);

            // Six combinations are mapped. MajorMinorType 1 with DataWFType 1, 3 or 2 gives data
            // major, data major in workflow or workflow major. MajorMinorType 2 with DataWFType 1
            // or 3 gives data minor, and with 2 gives workflow minor.
            if(nMajorMinorType == 1 && nDataWFType == 1)
            {
                m_eAppItemType = EAppItemType.eaitDataMajor;
            }
            else if (nMajorMinorType == 2 && nDataWFType == 1)
            {
                m_eAppItemType = EAppItemType.eaitDataMinor;
            }
            else if (nMajorMinorType == 2 && nDataWFType == 3)
            {
                m_eAppItemType = EAppItemType.eaitDataMinor;
            }
            else if (nMajorMinorType == 1 && nDataWFType == 3)
            {
                m_eAppItemType = EAppItemType.eaitDataMajorInWF;
            }
            else if (nMajorMinorType == 1 && nDataWFType == 2)
            {
                m_eAppItemType = EAppItemType.eaitWFMajor;
            }
            else if(nMajorMinorType == 2 && nDataWFType == 2)
            {
                m_eAppItemType = EAppItemType.eaitWFMinor;
            }

            // These three columns are converted without a DBNull check, so a DBNull in any of them
            // throws.
            m_nSortOrder        = Convert.ToInt32(dbReader["SortOrder"]);
            m_nConditionStatus  = Convert.ToInt32(dbReader["ConditionStatus"]);
            m_nAcceptBool       = Convert.ToInt32(dbReader["AcceptBool"]);

            obj = dbReader["SelectedValue"];
            if(!Convert.IsDBNull(obj))
            {
                m_strSelectedValue = Convert.ToString(obj);
            }
        }

       	/// <summary>
       	/// Chooses the query by whether the constructor set ApplicationItemID, then copies every
       	/// returned row into the fields. With several matches the last row wins, and with none the
       	/// object keeps only the constructor's values. Any exception is caught and not rethrown, so
       	/// construction never fails on a database error and leaves whatever fields were read so
       	/// far.
       	/// </summary>
       	private void InitApplicationItemObject()
        {
            IDataReader dbReader = null;
            try
            {
                string strQuery = null;
                if (m_strApplicationItemID == null)
                {
                    strQuery = "SELECT ai.* FROM ams_applicationitem ai WHERE ai.ApplicationID = @ApplicationID AND ai.ItemID = @ItemID";

                    IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);
                    IDataParameter oParan2 = m_oDbProvider.CreateParameter("@ItemID", m_strItemID);
                    dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, oParam1, oParan2);
                }
                else
                {
                    strQuery = "SELECT ai.* FROM ams_applicationitem ai WHERE ai.ApplicationItemID = @ApplicationItemID";

                    IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationItemID", m_strApplicationItemID);

                    dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, oParam1);

                }

                while (dbReader != null && dbReader.Read())
                {
                    //Required fields
                    InitApplicationItemObject(dbReader);
                }
            }
            catch (Exception ex)
            {
                String strMessage = ex.Message;
            }
            finally
            {
                if (dbReader != null)
                    dbReader.Close();
            }
        }

        private string GetItemName(string itemID)
        {
            string itemName = "";
            // Looks up the same ID in the four template tables (workflow major, workflow minor,
            // data minor, data major) in one UNION ALL query. The last row read wins, and no match
            // or any error gives an empty string.
            string strSql =
                "SELECT aw.WFMajorItemName AS ItemName FROM ams_wfmajoritemtpl aw "
                +"WHERE aw.WFMajorItemID = @ItemID "
                +"UNION ALL "
                +"SELECT aw.WFMinorItemDesc AS ItemName FROM ams_wfminoritemtpl aw "
                +"WHERE aw.WFMinorItemID = @ItemID "
                +"UNION ALL "
                +"SELECT aw.DataMinorItemDesc AS ItemName FROM ams_dataminoritemtpl aw "
                +"WHERE aw.DataMinorItemID = @ItemID "
                +"UNION ALL "
                +"SELECT aw.DataMajorItemName AS ItemName FROM ams_datamajoritemtpl aw "
                +"WHERE aw.DataMajorItemID = @ItemID";

            try
            {
                IDataParameter dParam1 = m_oDbProvider.CreateParameter("@ItemID", itemID);
                using (IDataReader dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSql, dParam1))
                {
                    while (dbReader != null && dbReader.Read())
                    {
                        //Required fields
                        itemName = dbReader[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            
            return itemName;
        }

        private string GetUserName(string personID)
        {
            string personName = "";
            String strSql = "SELECT UserName FROM ams_person WHERE PersonID=@PersonID";

            // A null or empty ID returns an empty string without a query. Otherwise the last
            // UserName read is returned, or an empty string when nothing matches or the query
            // fails.
            if (!String.IsNullOrEmpty(personID))
            {
                try
                {
                    IDataParameter dParam1 = m_oDbProvider.CreateParameter("@personID", personID);
                    using (IDataReader dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSql, dParam1))
                    {
                        while (dbReader != null && dbReader.Read())
                        {
                            //Required fields
                            personName = dbReader[0].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            return personName;
        }
	}
}
