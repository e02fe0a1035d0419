/*
 * Wraps a single application record that AMS_Application loads, and exposes its workflow position,
 * SLA dates and status. It also runs the database work that creates, links and deletes the
 * application's rows. Both constructors store the provider, the application ID and the logged-in
 * person, then call InitValues, which copies the loaded record into fields and works out the
 * status summary, request number and package. Due and risk dates come from getNewDate, which steps
 * day by day and skips holidays and, unless weekends are included, Saturdays and Sundays.
 * GetSLACompliance compares the current UTC time, or the end date, against those dates. Property
 * setters change m_Application first and call UpdateApplication, and refresh cached fields or
 * write audit entries only when that call returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using AdminStudio.Data;
using AdminStudio.Trace;
using AdminStudio.Global;
using System.Data.SqlTypes;
using System.Collections;
using AdminStudio.Globalization;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Web.FileShare;
using AdminStudio.Mail;


namespace AMSBusinessLayer
{
    [Serializable]
    public class Application
    {
        private string m_strApplicationID;
        private string m_ApplicationName;
        /// <summary>
        /// MinValue marks a date that is not set yet; the DueDate and RiskDate getters test the
        /// copies held in m_Application against it to decide whether to compute the date.
        /// </summary>
        private DateTime m_dtStart = DateTime.MinValue;
        private DateTime m_dueDate = DateTime.MinValue;
        private int m_DuePeriod;
        private DateTime m_riskDate = DateTime.MinValue;
        private int m_RiskPeriod;
        /// <summary>
        /// Read only by getNewDate: when true, only holidays are skipped while counting days; when
        /// false, Saturdays and Sundays are skipped as well. InitValues sets it from
        /// IncludeWeekends &gt; 0.
        /// </summary>
        private bool m_bIncludeWeekends;
        private TimeSpan m_dtTotalTimeSpent = TimeSpan.Zero;
        /// <summary>
        /// Cache for TotalUserEnteredTimeSpent, where TimeSpan.Zero means not loaded yet, so a real
        /// total of zero is queried again on every read.
        /// </summary>
        private TimeSpan m_dtTotalUserEnteredTimeSpent = TimeSpan.Zero;
        private bool m_bSendRiskEmails;
        private int m_nIterationCount;
        private int m_nCompanyAppSeqNo;
        private string m_strCurrentMajorItemID;
        private string m_strCurrentMinorItemID;
        private string m_ProjectID;
        private string m_CompanyID;
        private string m_PersonID;
        private string m_TemplateID;
        private string m_strLoggedPersonID;
        private DBProvider m_oDbProvider;
        /// <summary>
        /// Two indexes over the same ApplicationItem objects for the workflow phase rows, one keyed
        /// by ApplicationItemID and one by template ItemID; InitWFPhaseItems fills both together.
        /// </summary>
        private Hashlist m_hlWFMajorAppItems;
        private Hashlist m_hlWFMajorWFItems;
        private Package m_Package;
        private int m_nStatusID;
        private DateTime m_EndDate = DateTime.MinValue;
        /// <summary>
        /// Values are powers of two, and the last two names are aliases equal to AT_RISK and LATE.
        /// GetSLACompliance returns exactly one of the first five.
        /// </summary>
        public enum enSLAStatus { AT_RISK = 1, LATE = 2, COMPLETED_ON_TIME = 4, COMPLETED_LATE = 8, ON_TIME = 16, stNearingSLARisk = AT_RISK, stPastSLADueDate = LATE };
        /// <summary>
        /// Built in InitValues as "&lt;project RequestPrefix&gt; &lt;CompanyAppSeqNo&gt;" and empty
        /// until then.
        /// </summary>
        private string m_mrNumber = string.Empty;
        /// <summary>
        /// Empty means the path is not resolved yet; UploadPath fills it on the first read that
        /// gets a non-empty result.
        /// </summary>
        private string m_AppUploadPath = string.Empty;
        private enSLAStatus m_SLACompliance;
        private string m_ApplicationSName = string.Empty;
        private AMS_ENUM.AppStatusSummary m_stsSummary;
        /// <summary>
        /// Written as a side effect of reading ISSLAClockStopped, from the ChangedDate of the
        /// latest clock audit row.
        /// </summary>
        private string m_strSLAClockStopTime;
        /// <summary>
        /// Backing record that most properties read and write through. InitValues assigns it first,
        /// so it stays null if get_Instance throws, and members that touch it would then throw.
        /// </summary>
        private AMS_Application m_Application;

        /// <summary>
        /// Takes the logged-in person from the web session when a request, a session and a
        /// "PersonID" entry all exist. Otherwise the person stays null, and audit entries, emails
        /// and ApplicationItem objects built later receive null.
        /// </summary>
        public Application(DBProvider dbProvider, string strApplicationID)
        {
            m_oDbProvider = dbProvider;
            m_strApplicationID = strApplicationID;
            if (HttpContext.Current != null && HttpContext.Current.Session != null &&
                HttpContext.Current.Session["PersonID"] != null)
            {
                m_strLoggedPersonID = Convert.ToString(HttpContext.Current.Session["PersonID"]);
            }
            InitValues();
        }

        /// <summary>
        /// Same as the session-based constructor, but the caller passes the logged-in person, so it
        /// does not depend on HttpContext.
        /// </summary>
        public Application(DBProvider dbProvider, string strApplicationID, string LoggedPersonID)
        {
            m_oDbProvider = dbProvider;
            m_strApplicationID = strApplicationID;
            m_strLoggedPersonID = LoggedPersonID;
            InitValues();
        }

        /// <summary>
        /// Returns the ID stored in the loaded record, not the constructor argument
        /// m_strApplicationID; some queries below use one and some the other.
        /// </summary>
        public string ApplicationID
        {
            get
            {
                return m_Application.ApplicationID;
            }
        }

        /// <summary>
        /// The getter returns ApplicationLName untrimmed, while InitValues stores a trimmed copy in
        /// m_ApplicationName.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return m_Application.ApplicationLName;
            }
            set
            {
                string oldAppName = m_Application.ApplicationLName;
                m_Application.ApplicationLName = value;

                // An audit entry and the cached name depend on the update succeeding. The
                // comparison uses StringComparison.CurrentCulture, which is case-sensitive, so
                // renaming "Report" to "report" is audited as a change.
                if (UpdateApplication())
                {
                    if (!oldAppName.Equals(m_Application.ApplicationLName, StringComparison.CurrentCulture))
                    {
                        AddAuditEntry(AuditTypeCode.AppNameChange, oldAppName, m_Application.ApplicationLName);
                    }
                    m_ApplicationName = value;
                }
            }
        }

        public string ApplicationSName
        {
            get
            {
                return m_Application.ApplicationSName;
            }
        }

        /// <summary>
        /// The setter changes only the in-memory record; it neither saves it nor recomputes due and
        /// risk dates that are already set.
        /// </summary>
        public DateTime StartDate
        {
            set
            {
                m_Application.UploadDate = value;
            }
            get
            {
                return m_Application.UploadDate;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return m_Application.ApplicationEndDate;
            }
        }

        /// <summary>
        /// Computes the due date lazily when the record has none: DuePeriod working days after
        /// StartDate. The result is stored in memory only, with no UpdateApplication call.
        /// </summary>
        public DateTime DueDate
        {
            get
            {
                if (m_Application.DueDate == DateTime.MinValue)
                {
                    m_dueDate = m_Application.DueDate = getNewDate(StartDate, DuePeriod, false);
                }

                return m_Application.DueDate;
            }
        }

        /// <summary>
        /// Computes the risk date lazily: RiskPeriod working days counted back from DueDate, which
        /// may itself be computed on this read.
        /// </summary>
        public DateTime RiskDate
        {
            get
            {
                if (m_Application.RiskDate == DateTime.MinValue)
                {
                    m_riskDate = m_Application.RiskDate = getNewDate(DueDate, RiskPeriod, true);

                    // Clamps the risk date so it never falls before the start. Example: start on
                    // Monday, a due period of 2 (Wednesday) and a risk period of 5 would land in
                    // the previous week, so the risk date becomes Monday.
                    if (DateTime.Compare(StartDate, m_riskDate) > 0)
                    {
                        m_riskDate = m_Application.RiskDate = StartDate;
                    }
                }

                return m_Application.RiskDate;
            }
        }

        /// <summary>
        /// Stored as an integer flag: any nonzero value reads as true, and the setter writes 1 or
        /// 0.
        /// </summary>
        public bool SendRiskEmail
        {
            get
            {
                if (m_Application.SendEmailsAtAppRisk != 0)
                    return true;
                else
                    return false;
            }
            set
            {
                m_Application.SendEmailsAtAppRisk = value ? 1 : 0;

                if (UpdateApplication())
                {
                    m_bSendRiskEmails = value;
                }
            }
        }

        /// <summary>
        /// Setting the period recomputes both dates from StartDate. Example with weekends excluded
        /// and no holidays: start on Friday with a period of 2 skips Saturday and Sunday and gives
        /// Tuesday; a risk period of 1 then gives Monday.
        /// </summary>
        public int DuePeriod
        {
            set
            {
                // Zero and negative values are ignored without an error, and nothing is written.
                if (value > 0)
                {
                    DateTime dtDueDate = getNewDate(StartDate, value, false);
                    // Reuses the current RiskPeriod, so the risk date keeps the same working-day
                    // distance before the new due date.
                    DateTime dtRiskDate = getNewDate(dtDueDate, RiskPeriod, true);

                    m_Application.DueDate = dtDueDate;
                    m_Application.ApplicationDuePeriod = value;
                    m_Application.RiskDate = dtRiskDate;

                    // The cached copies change only when the save succeeds.
                    if (UpdateApplication())
                    {
                        m_DuePeriod = value;
                        m_dueDate = dtDueDate;
                        m_riskDate = dtRiskDate;
                    }
                }
            }
            get
            {
                return m_Application.ApplicationDuePeriod;
            }
        }

        public string MRNumber
        {
            get
            {
                return m_mrNumber;
            }
        }

        public int RiskPeriod
        {
            set
            {
                // Like DuePeriod, values of zero or less are ignored. The new risk date counts
                // back from the current DueDate, and the due date itself is left unchanged.
                if (value > 0)
                {
                    DateTime dtRiskDate = getNewDate(DueDate, value, true);

                    m_Application.RiskDate = dtRiskDate;
                    m_Application.ApplicationRiskPeriod = value;

                    if (UpdateApplication())
                    {
                        m_riskDate = dtRiskDate;
                        m_RiskPeriod = value;
                    }
                }
            }
            get
            {
                return m_Application.ApplicationRiskPeriod;
            }
        }

        /// <summary>
        /// Set once by InitValues from the loaded StatusSummary and not refreshed when the record
        /// changes later.
        /// </summary>
        public AMS_ENUM.AppStatusSummary ProgressStatus
        {
            get
            {
                return m_stsSummary;
            }
        }

        public bool IsComplete()
        {
            if (ProgressStatus == AMS_ENUM.AppStatusSummary.Completed)
            {
                return true;
            }
            return false;
        }

        public string ProjectID
        {
            get
            {
                return m_ProjectID;
            }
        }

        public string CompanyID
        {
            get
            {
                return m_CompanyID;
            }
        }

        public string TemplateID
        {
            get
            {
                return m_TemplateID;
            }
        }

        /// <summary>
        /// Recomputed on every read against the current time, so two reads can differ.
        /// </summary>
        public enSLAStatus SLACompliance
        {
            get
            {
                m_SLACompliance = GetSLACompliance();
                return m_SLACompliance;
            }
        }

        public string SLAStatusSummary
        {
            get
            {
                // Maps the compliance value to a localized string. The default branch covers any
                // value other than the five listed.
                switch (SLACompliance)
                {
                    case enSLAStatus.AT_RISK:
                        return Language.GetString("SLA_Status_AtRisk");
                       
                    case enSLAStatus.LATE:
                        return Language.GetString("SLA_Status_Late");
                       
                    case enSLAStatus.COMPLETED_ON_TIME:
                        return Language.GetString("SLA_Status_CompletedOnTime");
                       
                    case enSLAStatus.COMPLETED_LATE:
                        return Language.GetString("SLA_Status_CompletedLate");
                       
                    case enSLAStatus.ON_TIME:
                        return Language.GetString("SLA_Status_OnTime");
                       
                    default:
                        return Language.GetString("SLA_Status_InProgress");
                }
                
            }
        }

        /// <summary>
        /// Recomputed on every read; see GetTotalTimeSpent for the clock it uses.
        /// </summary>
        public TimeSpan TotalTimeSpent
        {
            get
            {
                m_dtTotalTimeSpent = GetTotalTimeSpent();
                return m_dtTotalTimeSpent;
            }
        }

        /// <summary>
        /// The key is the template major item ID (the ItemID column), not the ApplicationItemID;
        /// the index is built on the first call.
        /// </summary>
        public ApplicationItem GetWorkflowPhase(string strWorkflowPhaseID)
        {
            InitWFPhaseItems();
            if (m_hlWFMajorWFItems != null)
            {
                return m_hlWFMajorWFItems[strWorkflowPhaseID] as ApplicationItem;
            }

            return null;
        }

        public TimeSpan TotalUserEnteredTimeSpent
        {
            get
            {
                if (m_dtTotalUserEnteredTimeSpent != TimeSpan.Zero)
                {
                    return m_dtTotalUserEnteredTimeSpent;
                }

                // Sums the minutes that users entered on this application's items, skipping NULL
                // values.
                string strQuery = "SELECT SUM(TotalTimeSpent) FROM AMS_ApplicationItem ai WHERE ai.ApplicationID = @ApplicationID AND TotalTimeSpent IS NOT NULL";
                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);
                object oMinutes = m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, oParam1);

                if (oMinutes != null && !Convert.IsDBNull(oMinutes))
                {
                    // The sum is read as minutes. Example: a SUM of 90 becomes a TimeSpan of 1
                    // hour 30 minutes. A NULL sum, when no values are entered, leaves the cache at
                    // zero.
                    m_dtTotalUserEnteredTimeSpent = new TimeSpan(0, 0, Convert.ToInt32(oMinutes), 0, 0);
                }

                return m_dtTotalUserEnteredTimeSpent;
            }
        }

        public int IterationCount
        {
            get
            {
                return m_nIterationCount;
            }
        }

        public int CompanyAppSeqNo
        {
            get
            {
                return m_nCompanyAppSeqNo;
            }
        }

        public string CurrentMajorItemID
        {
            get
            {
                return m_strCurrentMajorItemID;
            }
        }

        /// <summary>
        /// Builds a new MajorWorkflowItem from CurrentMajorItemID on every read.
        /// </summary>
        public string CurrentMajorItemName
        {
            get
            {
                MajorWorkflowItem oMajorWorkflowItem = new MajorWorkflowItem(CurrentMajorItemID, m_oDbProvider);
                if (oMajorWorkflowItem != null)
                {
                    return oMajorWorkflowItem.Name;
                }

                return "";
            }
        }

        public string CurrentMinorItemID
        {
            get
            {
                return m_strCurrentMinorItemID;
            }
        }


        /// <summary>
        /// Returns the minor item's Description, built from CurrentMinorItemID on every read.
        /// </summary>
        public string CurrentMinorItemName
        {
            get
            {
                MinorWorkflowItem oMinorWorkflowItem = new MinorWorkflowItem(m_oDbProvider, CurrentMinorItemID);
                if (oMinorWorkflowItem != null)
                {
                    return oMinorWorkflowItem.Description;
                }

                return "";
            }
        }

        /// <summary>
        /// Looks up the application item for the current minor workflow item and reads the latest
        /// clock audit row for it. The clock counts as stopped only when that row's code is 401.
        /// </summary>
        public bool ISSLAClockStopped
        {
            get
            {
                ApplicationItem oAppItem = new ApplicationItem(m_oDbProvider, ApplicationID, CurrentMinorItemID, m_strLoggedPersonID);
                if (oAppItem != null)
                {
                    string strAppItemID = oAppItem.ApplicationItemID;
                    // The query text is loaded by name, and string.Format fills its placeholders
                    // {0} to {3} with the two audit codes, the item ID and the application ID.
                    string strQuery = m_oDbProvider.GetQueryFromXmlFile("GetSLAClockCurrentStatus");
                    strQuery = string.Format(strQuery, 401, 400, strAppItemID, ApplicationID);

                    DataSet dsAudit = m_oDbProvider.ExecuteDataset(CommandType.Text, strQuery);

                    if (dsAudit != null && dsAudit.Tables.Count > 0 && dsAudit.Tables[0].Rows.Count > 0)
                    {
                        DataRow oRow = dsAudit.Tables[0].Rows[0];
                        int nAuditType = Convert.ToInt32(oRow["AuditTypeCode"]);
                        // The stop time is captured from the row even when the code is not 401;
                        // SLAClockStopTime blanks it in that case.
                        m_strSLAClockStopTime = Convert.ToString(oRow["ChangedDate"]);

                        //If Last Audit Code was 401 - Clock Stop Code, We file the Application Clock status as Stopped.
                        if (nAuditType == 401)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Each read runs the ISSLAClockStopped query first, so the value reflects the database at
        /// the time of the read.
        /// </summary>
        public string SLAClockStopTime
        {
            get
            {
                //If current status is start then set time to blank.
                if (!ISSLAClockStopped)
                {
                    m_strSLAClockStopTime = "";
                }
                return m_strSLAClockStopTime;
            }
        }


        public Package Package
        {
            get
            {
                return m_Package;
            }
            set
            {
                // Writes the package's RowID into the registration row, or -1 when the value is
                // null, and then caches the value whether or not a row matched.
                string strQuery = string.Format("UPDATE asAMSAppRegistrations SET PkgRowID_ = {0} WHERE AMSAppGUID = @ApplicationID", value != null ? value.RowID : -1);
                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID ?? string.Empty);
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strQuery, oParam1);
                m_Package = value;
            }
        }

        /// <summary>
        /// Status changes go through UpdateApplication; an audit entry and the notification email
        /// follow only when the save succeeds and the ID actually changed.
        /// </summary>
        public int ApplicationStatus
        {
            set
            {
                int nOldValue = m_Application.AppStatusID;
                m_Application.AppStatusID = value;

                if (UpdateApplication())
                {
                    if (nOldValue != m_Application.AppStatusID)
                    {
                        AddAuditEntry(AuditTypeCode.DataEdit, nOldValue.ToString(), m_Application.AppStatusID.ToString(), "AMS_Application", "Change Application Status");

                        //EMail the company administrators about the change in status
                        SendAppStatusChangeEmail();
                    }
                    m_nStatusID = value;
                }

            }

            get
            {
                return m_Application.AppStatusID;
            }
        }

        /// <summary>
        /// Sends the status-change notification for this application's contract as the logged-in
        /// person, using the Person loaded for that ID.
        /// </summary>
        private void SendAppStatusChangeEmail()
        {        
            Person oLoggedPerson = new Person(m_oDbProvider, m_strLoggedPersonID);

            AMSEmailer oEmailer = new AMSEmailer(m_oDbProvider, oLoggedPerson.PersonID);
            oEmailer.SendAppStatusChangeEmail(m_Application.ContractID, m_Application.ApplicationID, 1, 1);
        }

        /// <summary>
        /// Builds both phase indexes lazily and only while both are still null, so the index is
        /// built once per instance and does not pick up rows created later.
        /// </summary>
        private void InitWFPhaseItems()
        {
            if(m_hlWFMajorAppItems == null && m_hlWFMajorWFItems == null)
            {
                m_hlWFMajorAppItems = new Hashlist();
                m_hlWFMajorWFItems = new Hashlist();

                // Selects major rows (MajorMinorType 1) with DataWFType 2, joined to their
                // template major items and ordered by SortOrder.
                string strQuery = "SELECT * FROM AMS_ApplicationItem ai, AMS_WFMajorItemTpl aw WHERE ai.ApplicationID = @ApplicationID AND ai.MajorMinorType = 1 "
                                + "AND ai.DataWFType = 2 AND ai.ItemID = aw.WFMajorItemID AND aw.WFMajorItemType < 1000 ORDER BY ai.SortOrder";

                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);
                using (IDataReader oDataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, oParam1))
                {
                    while (oDataReader != null && oDataReader.Read())
                    {
                        string strApplicationItemID = Convert.ToString(oDataReader["ApplicationItemID"]);
                        string strWFItemID = Convert.ToString(oDataReader["ItemID"]);
                        ApplicationItem oApplicationItem = new ApplicationItem(m_oDbProvider, oDataReader, m_strLoggedPersonID);
                        // When a key repeats, the first row read wins; because rows come in
                        // SortOrder order, that is the one with the lowest SortOrder.
                        if (!m_hlWFMajorAppItems.ContainsKey(strApplicationItemID))
                        {
                            m_hlWFMajorAppItems.Add(strApplicationItemID, oApplicationItem);
                        }
                        if (!m_hlWFMajorWFItems.ContainsKey(strWFItemID))
                        {
                            m_hlWFMajorWFItems.Add(strWFItemID, oApplicationItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh index on every call: minor rows (MajorMinorType 2) with DataWFType 2,
        /// ordered by their parent row's SortOrder through a join of the table to itself.
        /// </summary>
        public Hashlist GetMinorWFApplicationItems()
        {
            Hashlist hlWFMinorAppTasks = new Hashlist();

            string strQuery = "SELECT ai.*,pa.SortOrder FROM AMS_ApplicationItem ai, AMS_ApplicationItem pa WHERE ai.ApplicationID = @ApplicationID AND ai.ParentID = pa.ApplicationItemID AND ai.MajorMinorType = 2 AND ai.DataWFType = 2 ORDER BY pa.SortOrder";
            
            IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);
            using (IDataReader oDataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, oParam1))
            {
                while (oDataReader != null && oDataReader.Read())
                {
                    string strWFItemID = Convert.ToString(oDataReader["ApplicationItemID"]);
                    ApplicationItem oApplicationItem = new ApplicationItem(m_oDbProvider, oDataReader, m_strLoggedPersonID);
                    hlWFMinorAppTasks.Add(strWFItemID, oApplicationItem);
                }
            }
            return hlWFMinorAppTasks;
        }

        /// <summary>
        /// Returns the cached index itself, not a copy, so changes a caller makes to it are seen by
        /// later calls.
        /// </summary>
        public Hashlist GetMajorWFApplicationItems()
        {
            InitWFPhaseItems();
            return m_hlWFMajorAppItems;
        }

        /// <summary>
        /// Finds this application's item whose template minor item has no predecessor and belongs
        /// to a template major item that also has no predecessor. The zero GUID marks the missing
        /// predecessor, and NULL also counts for the minor.
        /// </summary>
        public ApplicationItem FirstItem
        {
            get
            {
                string strQuery = "SELECT ApplicationItemID FROM AMS_ApplicationItem " 
                                + "WHERE ApplicationID = @ApplicationID "
                                    + "AND ItemID IN (SELECT wminor.wfminoritemid FROM AMS_WFMinorItemTpl wminor, AMS_WFMajorItemTpl wmajor, AMS_Templates wtemplate "
						                        + "WHERE wtemplate.templateid = @TemplateID AND wmajor.templateid = wtemplate.templateid "
						                        + "AND wmajor.previousitemid = @ZeroGuid AND wmajor.wfmajoritemid = wminor.wfmajoritemid "
						                        + "AND (wminor.previousitemid = @ZeroGuid OR wminor.previousitemid IS NULL)) "
                                + "ORDER BY SortOrder ASC";
                
                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", ApplicationID);
                IDataParameter oParam2 = m_oDbProvider.CreateParameter("@TemplateID", TemplateID);
                IDataParameter oParam3 = m_oDbProvider.CreateParameter("@ZeroGuid", m_oDbProvider.GetZeroGuid());
                // ExecuteScalar takes the first column of the first row, so when more than one
                // item matches, the one with the lowest SortOrder is used.
                object oFirstItemID = m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, oParam1, oParam2, oParam3);

                // Returns null when the query gives no row.
                if (oFirstItemID != null)
                {
                    string nFirstItemID = Convert.ToString(oFirstItemID);
                    return new ApplicationItem(m_oDbProvider, nFirstItemID, m_strLoggedPersonID);
                }

                return null;
            }
        }

        /// <summary>
        /// Cached once non-empty; an empty result, for example when impersonation fails, is
        /// resolved again on the next read.
        /// </summary>
        public string UploadPath
        {
            get
            {
                if (m_AppUploadPath.Length == 0)
                {
                    m_AppUploadPath = GetApplicationUploadPath();
                }

                return m_AppUploadPath;
            }
        }

        /// <summary>
        /// Runs InternalDelete inside a transaction opened on the provider's connection, and
        /// returns true only when the commit succeeds.
        /// </summary>
        public bool Delete()
        {
            bool bRetVal = false;
            DBConnection conn = null;
            IDbTransaction transaction = null;

            try
            {
                conn = m_oDbProvider.GetConnection();
                // Opens the connection only when it is not already open.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                transaction = conn.BeginTransaction();

                InternalDelete();

                transaction.Commit();
                bRetVal = true;
            }
            catch (Exception)
            {
                // Any exception leads to a rollback attempt and a false return; errors from the
                // rollback itself are swallowed.
                try
                {
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // The connection is closed on every path, including success.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Has no error handling of its own: the first failing statement throws to the caller, and
        /// the statements before it have already run.
        /// </summary>
        internal bool InternalDelete()
        {
            IDataParameter oParam = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID);
            string strQuery = "SELECT ASProjectID FROM AMS_ApplicationItem WHERE ApplicationID = @ApplicationID and ASProjectID IS NOT NULL";
            DataSet oWorkflows = m_oDbProvider.ExecuteDataset(CommandType.Text, strQuery, oParam);

            // Workflow rows are cleared for each nonzero ASProjectID attached to the application's
            // items.
            if (oWorkflows.Tables.Count > 0)
            {
                foreach (DataRow oRow in oWorkflows.Tables[0].Rows)
                {
                    int nWorkflowID = Convert.ToInt32(oRow["ASProjectID"]);
                    //For enterprise its 0. not needed.
                    if (nWorkflowID != 0)
                    {
                        IDataParameter oWFParam = m_oDbProvider.CreateParameter("@WorkflowID", nWorkflowID);

                        string sqlDeleteWorkFlowTasks = "DELETE wftblWorkflowTasks WHERE WorkflowID = @WorkflowID";
                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteWorkFlowTasks, oWFParam);

                        sqlDeleteWorkFlowTasks = "DELETE wftblUserWorkflows WHERE WorkflowID = @WorkflowID";
                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteWorkFlowTasks, oWFParam);

                        //Whenever data in asAMSWorkflowProjects gets deleted then triggers on the table deletes application wrokflow from other tables
                        sqlDeleteWorkFlowTasks = "DELETE asAMSWorkflowProjects WHERE ASProjectID_ = @WorkflowID";
                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteWorkFlowTasks, oWFParam);

                        //As delete from asAMSWorkflowProjects does not delete rows from asAMSAppRegistrations. Do a separate delete
                        sqlDeleteWorkFlowTasks = "DELETE asAMSAppRegistrations WHERE AMSAppGUID = @ApplicationID";
                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteWorkFlowTasks, oParam);
                    }
                }
            }

            // Each statement also removes rows of child applications found through
            // ParentApplicationID. These deletes must run before AMS_Application is cleared,
            // because their subqueries read AMS_Application to find the children.
            string sqlDeleteAppCoreItems = "DELETE AMS_ContainerEntries WHERE ContainedObjectGUID = @ApplicationID OR ContainedObjectGUID IN (SELECT ApplicationID FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_AppAsgnRpt WHERE ApplicationId = @ApplicationID OR ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_AppAssignments WHERE ApplicationId = @ApplicationID OR ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_ApplicationItem WHERE ApplicationId = @ApplicationID OR ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_Issues WHERE ApplicationId = @ApplicationID OR ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_UploadedFiles WHERE ApplicationId = @ApplicationID OR ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_RelatedApplications WHERE ApplicationId = @ApplicationID or ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            // Relations are removed from both sides, where the application is the source and where
            // it is the target.
            sqlDeleteAppCoreItems = "DELETE AMS_RelatedApplications WHERE Related_ApplicationID = @ApplicationID or Related_ApplicationID in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_Audittrail WHERE ApplicationId = @ApplicationID or ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "DELETE AMS_KnowledgeCore WHERE ApplicationId = @ApplicationID or ApplicationId in (SELECT ApplicationId FROM AMS_Application WHERE ParentApplicationID = @ApplicationID)";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            // Removes the application together with its child applications after all dependent
            // rows are gone.
            sqlDeleteAppCoreItems = "DELETE AMS_Application WHERE ApplicationId = @ApplicationID OR ParentApplicationID = @ApplicationID";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);
            
            // These two integration tables are matched on this application's ID only, not on child
            // applications.
            sqlDeleteAppCoreItems = "Delete from  dbo.AMS_AsIntegrationStatus where ApplicationId= @ApplicationID";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            sqlDeleteAppCoreItems = "Delete from dbo.AMS_ASIntegrationReferencePath where ApplicationID = @ApplicationID";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteAppCoreItems, oParam);

            // Returns true whenever no statement throws; a failure shows up only as an exception.
            return true;
        }

        private void InitValues()
        {
            IDataReader oDataReader = null;

            try
            {
                // Loads the record; if this throws, every field stays at its initial value and
                // m_Application remains null.
                m_Application = AMS_Application.get_Instance(m_oDbProvider, m_strApplicationID);

                m_ApplicationName = m_Application.ApplicationLName.Trim();
                m_ProjectID = m_Application.ContractID;
                m_CompanyID = m_Application.CompanyID;
                m_dtStart = m_Application.UploadDate;
                m_PersonID = m_Application.UploadBy;
                m_TemplateID = m_Application.TemplateID;
                m_dueDate = m_Application.DueDate;
                m_riskDate = m_Application.RiskDate;
                m_EndDate = m_Application.ApplicationEndDate;
                // Integer flags are read as true only when greater than zero.
                m_bIncludeWeekends = m_Application.IncludeWeekends > 0 ? true : false;
                m_DuePeriod = m_Application.ApplicationDuePeriod;
                m_RiskPeriod = m_Application.ApplicationRiskPeriod;
                m_bSendRiskEmails = m_Application.SendEmailsAtAppRisk > 0 ? true : false;
                m_nIterationCount = m_Application.WFIterationCount;
                m_nCompanyAppSeqNo = m_Application.CompanyAppSeqNo;
                m_nStatusID = m_Application.AppStatusID;
                m_strCurrentMajorItemID = m_Application.CurrentWFMajorItemID;
                m_strCurrentMinorItemID = m_Application.CurrentWFMinorItemID;

                int stsSummaryID = m_Application.StatusSummary;

                // A StatusSummary value that matches no case leaves m_stsSummary at its enum
                // default.
                switch (stsSummaryID)
                {
                    case (int)AMS_Application.StatusSummaryType.DataEntryPhase:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.DataEntryPhase;
                        break;

                    case (int)AMS_Application.StatusSummaryType.WorkPhase:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.WorkPhase;
                        break;

                    case (int)AMS_Application.StatusSummaryType.AcceptancePhase:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.AcceptancePhase;
                        break;

                    case (int)AMS_Application.StatusSummaryType.CloseOutPhase:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.CloseOutPhase;
                        break;

                    case (int)AMS_Application.StatusSummaryType.AdminStudioStep:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.AdminStudioStep;
                        break;

                    case (int)AMS_Application.StatusSummaryType.Completed:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.Completed;
                        break;

                    case (int)AMS_Application.StatusSummaryType.MergingWorkflowStep:
                        m_stsSummary = AMS_ENUM.AppStatusSummary.MergingWorkflowStep;
                        break;
                }

                Project oProject = new Project(m_oDbProvider, m_ProjectID);
                if (oProject != null)
                {
                    // Example: a RequestPrefix of "REQ" and a sequence number of 42 give "REQ 42".
                    m_mrNumber = string.Format("{0} {1}", oProject.RequestPrefix, m_nCompanyAppSeqNo);
                }

                string strQuery = "SELECT PkgRowID_ FROM asAMSAppregistrations WHERE AMSAppGUID=@ApplicationID";
                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID ?? string.Empty);
                // Reads the package row ID registered for this application; when there is no
                // registration row, m_Package stays null.
                oDataReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, oParam1);
                if (oDataReader != null && oDataReader.Read())
                {
                    string strPackageID = oDataReader[0].ToString();
                    // The reader is closed before Package.get_Instance runs; the finally block
                    // closes it on the other paths.
                    oDataReader.Close();

                    m_Package = Package.get_Instance(m_oDbProvider, Convert.ToInt32(strPackageID));
                }
            }
            catch (Exception oException)
            {
                // Errors are logged and swallowed, so the constructor returns even when loading
                // stopped partway.
                WebTrace.Instance.LogError("AMSBusinessLayer.Application InitValues() generated an exception :" + oException.Message);
            }
            finally
            {
                if (oDataReader != null)
                {
                    oDataReader.Close();
                }
            }
        }

        /// <summary>
        /// Open applications compare UTC now with the dates. Example: risk on day 8 and due on day
        /// 10 gives ON_TIME on day 7, AT_RISK on days 8 to 10, and LATE after day 10.
        /// </summary>
        private enSLAStatus GetSLACompliance()
        {
            // LATE is only the starting value; every branch below replaces it.
            enSLAStatus nSLAStatus = enSLAStatus.LATE;
            
            if (m_stsSummary != AMS_ENUM.AppStatusSummary.Completed)
            {
                DateTime currentTime = DateTimeHelper.GetUniversalDateTimeEx();
                if (DateTime.Compare(currentTime, this.DueDate) > 0)
                {
                    nSLAStatus = enSLAStatus.LATE;
                }
                else if ((DateTime.Compare(currentTime, this.RiskDate) >= 0))
                {
                    nSLAStatus = enSLAStatus.AT_RISK;
                }
                else if(DateTime.Compare(currentTime, RiskDate) < 0)
                {
                    nSLAStatus = enSLAStatus.ON_TIME;
                }
            }
            else
            {
                // Completed applications compare EndDate with DueDate, and finishing exactly on
                // the due date counts as on time.
                if (DateTime.Compare(EndDate, DueDate) > 0)
                {
                    nSLAStatus = enSLAStatus.COMPLETED_LATE;
                }
                else 
                {
                    nSLAStatus = enSLAStatus.COMPLETED_ON_TIME;
                }
            }

            return nSLAStatus;
        }

        /// <summary>
        /// Elapsed wall-clock time since StartDate, up to EndDate for completed applications or up
        /// to now for the rest; it returns zero when StartDate is unset.
        /// </summary>
        private TimeSpan GetTotalTimeSpent()
        {
            TimeSpan dtTotalTimeSpent = TimeSpan.Zero;

            // DueDate is computed on demand if missing, so in practice this tests mostly that
            // StartDate is set.
            if (StartDate > DateTime.MinValue && DueDate > DateTime.MinValue)
            {
                DateTime endDate;
                if (m_stsSummary == AMS_ENUM.AppStatusSummary.Completed && EndDate > DateTime.MinValue)
                {
                    endDate = EndDate;
                    dtTotalTimeSpent = endDate.Subtract(StartDate);
                }
                else
                {
                    // Reads the session directly, so this branch needs an active web request with
                    // a session. A missing "ClientOffset" converts to 0, which means no offset.
                    int nClientOffset = Convert.ToInt32(HttpContext.Current.Session["ClientOffset"]);
                    DateTime time = DateTimeHelper.GetUniversalDateTimeEx();
                    // Converts UTC now to the client's local time through a formatted string and
                    // parses it back before subtracting StartDate.
                    endDate = DateTime.Parse(DateTimeHelper.GetLocalDateTime(time.ToString(), nClientOffset, DateTimeHelper.WMDateTime.Submitted));
                    dtTotalTimeSpent = endDate.Subtract(StartDate);
                }
            }

            return dtTotalTimeSpent;
        }

        /// <summary>
        /// Steps one calendar day at a time and counts a day only when it is a working day. A
        /// period of zero or less returns the input date unchanged. Example with weekends excluded:
        /// Thursday plus 3 counts Friday, skips Saturday and Sunday, and counts Monday and Tuesday,
        /// giving Tuesday.
        /// </summary>
        private DateTime getNewDate(DateTime dtStartDate, int nPeriod, bool bSubtractDays)
        {
            DateTime dtNewDate = dtStartDate;
            // Holidays are looked up for this application's project.
            SLAHolidays oHolidays = new SLAHolidays(this.ProjectID, m_oDbProvider);

            while (nPeriod > 0)
            {
                if (bSubtractDays)
                {
                    dtNewDate = dtNewDate.Subtract(new TimeSpan(1, 0, 0, 0));
                }
                else
                {
                    dtNewDate = dtNewDate.AddDays(1);
                }

                // When weekends are included, only holidays are skipped; otherwise Saturdays,
                // Sundays and holidays are all skipped.
                if (m_bIncludeWeekends)
                {
                    if (!(oHolidays.IsHoliday(dtNewDate)))
                    {
                        nPeriod--;
                    }

                }
                else
                {
                    if (dtNewDate.DayOfWeek != DayOfWeek.Saturday &&
                        dtNewDate.DayOfWeek != DayOfWeek.Sunday &&
                        !(oHolidays.IsHoliday(dtNewDate)))
                    {
                        nPeriod--;
                    }
                }
            }

            return dtNewDate;
        }

        /// <summary>
        /// Accumulates one INSERT ... SELECT ... UNION ALL SELECT ... statement for every item row,
        /// so all rows go to the database in one command. Neither this builder nor firstPass is
        /// reset in this class.
        /// </summary>
        private StringBuilder insertStatement = new StringBuilder("INSERT INTO AMS_ApplicationItem(ApplicationItemID,ApplicationID,ItemID,ParentID,MajorMinorType,DataWFType,SortOrder,CreateDate,SubmitBool,AcceptBool,MinorItemsRequired,MinorItemsOptional,MinorItemsRequiredDone,MinorItemsOptionalDone,ASProjectID,WFDataID,IsCondition,UseCondition,SelectedValue,ConditionStatus) ");
        /// <summary>
        /// True until the first SELECT is appended, so UNION ALL goes only between SELECTs.
        /// </summary>
        private bool firstPass = true;

        /// <summary>
        /// Expands the template into application items: data majors with their minors first, then
        /// workflow phases with their tasks. It then runs the batched insert, sets the current
        /// workflow position and copies the minor periods.
        /// </summary>
        public void CreateApplicationItems()
        {
            Template oTemplate = new Template(m_oDbProvider, m_TemplateID);
            // Recreated on every call, so GetMinorApprovalSteps returns only the steps from the
            // latest run.
            approvalStepList = new List<MinorWorkflowItem>();
            //Add the data major and minor items
            foreach (DataMajorItem oDataMajor in oTemplate.GetDataMajorItems2())
            {
                // The major row's ID is generated before its minors, so each minor can use it as
                // its ParentID.
                string nMajorID = m_oDbProvider.GetNewID().ToString();
                int nDataWFType = 1;
                int nRequired = 0;
                int nOptional = 0;
                // Data majors flagged UsedByWF get DataWFType 3 and the others get 1; all their
                // minors share the same value.
                if (oDataMajor.UsedByWF == 1)
                {
                    nDataWFType = 3;
                }
                else
                {
                    nDataWFType = 1;
                }
                foreach (DataMinorItem oDataMinor in oDataMajor.GetDataMinorItems2())
                {
                    string minorID = m_oDbProvider.GetNewID().ToString();

                    // The counts become the major row's MinorItemsRequired and MinorItemsOptional,
                    // so the major row is prepared only after its minors.
                    if (oDataMinor.Required == 1)
                    {
                        nRequired++;
                    }
                    else
                    {
                        nOptional++;
                    }

                    PrepareInsertStatement(minorID, m_strApplicationID, oDataMinor.DataMinorItemID, nMajorID, 2, nDataWFType, oDataMinor.MinorSortOrder, 0, 0, 0, 0, 0, null, oDataMinor.IsCondition, oDataMinor.MinorConditionStatus, oDataMinor.MinorConditionStatus);
                }

                PrepareInsertStatement(nMajorID, m_strApplicationID, oDataMajor.DataMajorItemID, null, 1, nDataWFType, oDataMajor.SortOrder, 0, nRequired, nOptional, 0, 0, null, 0, oDataMajor.ConditionStatus, oDataMajor.ConditionStatus);
            }

            //Add the Workflow major and minor items
            ArrayList oArrMajors = oTemplate.GetWorkflowMajorItems();
            // Passed as SubmitBool for workflow rows: only the first workflow phase, and only the
            // first workflow task overall, get 1.
            int IsFirstItem = 1;
            int IsFirstTaskInPhase = 1;

            string strCurrentMajorItemID = null;
            string strCurrentMinorItemID = null;
            foreach (string strMajorID in oArrMajors)
            {
                // The first phase in the template list becomes the current major item.
                if (strCurrentMajorItemID == null)
                {
                    strCurrentMajorItemID = strMajorID;
                }
                MajorWorkflowItem oMajor = new MajorWorkflowItem(strMajorID, m_oDbProvider);
                string nMajorID = m_oDbProvider.GetNewID().ToString();

                int nWFMinorItemsRequired = 0;
                int nWFMinorItemsOptional = 0;
                foreach (string strMinorID in oMajor.GetWorkFlowMinorItems())
                {
                    // The first task met becomes the current minor item; a phase with no tasks
                    // passes this on to the next phase that has one.
                    if (strCurrentMinorItemID == null)
                    {
                        strCurrentMinorItemID = strMinorID;
                    }
                    MinorWorkflowItem oMinor = new MinorWorkflowItem(m_oDbProvider, strMinorID);
                    string minorID = m_oDbProvider.GetNewID().ToString();

                    if (oMinor.Required == 1)
                    {
                        nWFMinorItemsRequired++;
                    }
                    else
                    {
                        nWFMinorItemsOptional++;
                    }

                    PrepareInsertStatement(minorID, m_strApplicationID, oMinor.MinorWorkflowItemID, nMajorID, 2, 2, oMinor.SortOrder, IsFirstTaskInPhase, 0, 0, 0, 0, oMinor.DataMajorItemID, 0, oMinor.ConditionStatus, oMinor.ConditionStatus);
                    // Cleared after the first workflow task and never set back, so later phases'
                    // first tasks get 0.
                    IsFirstTaskInPhase = 0;

                    //if step type is Approval add MinorWorkflowItems to list
                    if (oMinor.StepType == 11)
                    {
                        approvalStepList.Add(oMinor);
                    }
                }

                //Add the wfphase
                PrepareInsertStatement(nMajorID, m_strApplicationID, oMajor.MajorWorkflowItemID, null, 1, 2, oMajor.SortOrder, IsFirstItem, nWFMinorItemsRequired, nWFMinorItemsOptional, 0, 0, null, 0, 0, 0);
                IsFirstItem = 0;
            }
            //inserts processing statement for application items
            CommitInsertStatement();

            //Upate the current Major and Minor Item for the Application
            string strQuery = "UPDATE AMS_Application SET CurrentWFMajorItemID = @MajorItemID, CurrentWFMinorItemID = @MinorItemID, WFIterationCount=1 WHERE ApplicationID = @ApplicationID";
            // When the template has no workflow phases or tasks, empty strings are written instead
            // of NULL.
            IDataParameter oParam1 = m_oDbProvider.CreateParameter("@MajorItemID", strCurrentMajorItemID ?? string.Empty);
            IDataParameter oParam2 = m_oDbProvider.CreateParameter("@MinorItemID", strCurrentMinorItemID ?? string.Empty);
            IDataParameter oParam3 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID ?? string.Empty);
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, strQuery, oParam1, oParam2, oParam3);

            // Runs after the insert because the update joins on the new item rows.
            CopyMinorDueAndRiskPeriods();
        }

        /// <summary>
        /// Copies DuePeriod and RiskPeriod from each template minor item onto this application's
        /// items whose ItemID matches it; rows with no matching template minor keep their values.
        /// </summary>
        private void CopyMinorDueAndRiskPeriods()
        {
            try
            {

                //Template Minor Items DuePeriod and RiskPeriod contain hours and Application Item contains days. Converting into Days, At the time of SLA calculation in WEB side.
                string query = @"Update AMS_ApplicationItem
                                   Set AMS_ApplicationItem.MinorDuePeriod = Minor.DuePeriod,
	                                   AMS_ApplicationItem.MinorRiskPeriod = Minor.RiskPeriod
                                   From AMS_WfminorItemtpl Minor ,AMS_ApplicationItem Item,AMS_application App
                                   Where Minor.WFMinorItemID = Item.ItemID And
                                   App.ApplicationID=Item.ApplicationID
                                   And Item.ApplicationID = @ApplicationID";

                IDataParameter oParam1 = m_oDbProvider.CreateParameter("@ApplicationID", m_strApplicationID ?? string.Empty);
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, query, oParam1);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so CreateApplicationItems finishes even when
                // this copy fails.
                WebTrace.Instance.LogError(ex);
            }
        }

        public void CreateApprovalTask(List<MinorWorkflowItem> approvalStepList)
        {
        }

        /// <summary>
        /// Null until CreateApplicationItems runs; after that it holds the workflow minor items
        /// whose StepType is 11.
        /// </summary>
        List<MinorWorkflowItem> approvalStepList;
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<MinorWorkflowItem> GetMinorApprovalSteps()
        {
            return approvalStepList;
        }

        public void UpdateApplicationStatus()
        {
        }

        /// <summary>
        /// The single save point for m_Application; setters treat false as "not saved" and skip
        /// cache updates and audits.
        /// </summary>
        private bool UpdateApplication()
        {
            return m_Application.Update(true);
        }

        #region Insert Application Items methods
        /// <summary>
        /// Appends one SELECT row to insertStatement. Null or empty ParentItemID and WFDataID
        /// become SQL NULL; other values are wrapped in single quotes.
        /// </summary>
        private void PrepareInsertStatement(string ApplicationItemID, string ApplicationID, string ItemID, string ParentItemID, int MajorMinorType, int DataWFType, int SortOrder, int SubmitBool, int MinorItemsRequired, int MinorItemsOptional, int MinorItemsRequiredDone, int MinorItemsOptionalDone, string WFDataID, int IsCondition, int UseCondition, int ConditionStatus)
        {
            string strWFDataID = "";
            string strParentID = "";

            if (WFDataID != null && WFDataID != string.Empty)
            {
                strWFDataID = "'" + WFDataID + "'";
            }

            if (ParentItemID != null && ParentItemID != string.Empty)
            {
                strParentID = "'" + ParentItemID + "'";
            }

            if (!firstPass)
            {
                insertStatement.Append(" UNION ALL ");
            }
            else
                firstPass = false;

            // Matches the 20 columns of the INSERT in order: AcceptBool and ASProjectID are fixed
            // at 0, SelectedValue is N'', and CreateDate is the current UTC time formatted into
            // the text.
            insertStatement.AppendFormat("SELECT '{0}','{1}','{2}',{3},{4},{5},{6},'{7}',{8},0,{9},{10},{11},{12},0,{13},{14},{15},N'',{16}",
                ApplicationItemID, ApplicationID, ItemID, strParentID.Length > 0 ? strParentID : "NULL", MajorMinorType, DataWFType,
                SortOrder, DateTimeHelper.GetUniversalDateTime(), SubmitBool, MinorItemsRequired, MinorItemsOptional, MinorItemsRequiredDone,
                MinorItemsOptionalDone, strWFDataID.Length > 0 ? strWFDataID : "NULL", IsCondition, UseCondition, ConditionStatus);
        }

        /// <summary>
        /// Sends the whole accumulated statement in one call.
        /// </summary>
        private void CommitInsertStatement()
        {
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, this.insertStatement.ToString());
        }
        #endregion

        /// <summary>
        /// Looks up the service provider's company name, the application's own company name and its
        /// short name, then asks FileShareHelper for the folder while impersonating.
        /// </summary>
        private string GetApplicationUploadPath()
        {
            string strUploadPath = string.Empty;
            string strEnterpriseName = "";
            string strServiceProvider = "";
            string strApplicationName = "";

            // The service provider is the company that AMS_ServiceCompanyJoin links to this
            // application's company.
            string strQuery = "Select c.CompanyName from AMS_Company c, AMS_ServiceCompanyJoin s where c.CompanyID = s.ServiceCompanyID and s.CompanyID = @CompanyID";
            IDataParameter oCompanyParam = m_oDbProvider.CreateParameter("@CompanyID", this.CompanyID ?? string.Empty);
            strServiceProvider = Convert.ToString(m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, oCompanyParam));

            IDataParameter oAppParam = m_oDbProvider.CreateParameter("@ApplicationID", this.ApplicationID ?? string.Empty);
            strQuery = "Select c.CompanyName from AMS_Application a, AMS_Company c where a.CompanyID = c.CompanyID and a.ApplicationID = @ApplicationID";
            strEnterpriseName = Convert.ToString(m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, oAppParam));

            strQuery = "Select ApplicationSName from AMS_Application where ApplicationID = @ApplicationID";
            strApplicationName = Convert.ToString(m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, oAppParam));

            ImpersonateUser oImpersonateUser = null;

            try
            {
                oImpersonateUser = new ImpersonateUser(m_oDbProvider);
                // The path is resolved only when impersonation succeeds; otherwise the result
                // stays empty.
                if (oImpersonateUser.Impersonate())
                {
                    strUploadPath = FileShareHelper.GetAppFolderPath(strServiceProvider, strEnterpriseName, strApplicationName, ApplicationID);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Impersonation is undone on every path once the helper object exists.
                if (oImpersonateUser != null)
                {
                    oImpersonateUser.UndoImpersonation();
                }
            }

            return strUploadPath;
        }

        /// <summary>
        /// Short form that leaves the audit table and field empty.
        /// </summary>
        private bool AddAuditEntry(AuditTypeCode AuditCode, string OldValue, string NewValue)
        {
            return AddAuditEntry(AuditCode, OldValue, NewValue, string.Empty, string.Empty);
        }

        /// <summary>
        /// Records the change against this application, using its ID for both ID arguments, as the
        /// logged-in person. It returns the save result, which the setters above do not check.
        /// </summary>
        private bool AddAuditEntry(AuditTypeCode AuditCode, string OldValue, string NewValue, string AuditTable, string AuditField)
        {
            AuditTrail oAudit = new AuditTrail(m_oDbProvider, AuditCode, ApplicationID, ApplicationID, m_strLoggedPersonID);
            oAudit.OldValue = OldValue;
            oAudit.NewValue = NewValue;
            oAudit.AuditTable = AuditTable;
            oAudit.AuditField = AuditField;
            return oAudit.Update(true);
        }
    }
}
