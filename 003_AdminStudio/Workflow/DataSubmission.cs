/*
 * Tracks data entry, submission and acceptance for one application, working on an in-memory
 * DataSet whose AMS_ApplicationItem rows hold major and minor items told apart by MajorMinorType
 * and DataWFType. Edits go through UpdateRecord, which stamps submit fields, writes audit entries
 * and hands the DataSet to the shared State before notifying the observers attached to the
 * WorkflowSubject base. IsAppReqDataDone checks that required minor items are filled before a
 * submission. SubmitApplicationRequestEx marks data major items submitted, writes pending changes
 * table by table, can run AcceptApplication, and sends a submission email. AcceptApplication
 * advances the workflow, closes open data-item issues and auto-assigns roles by resolving user
 * names against stored people and directory groups.
 */
using System;
using System.Data;
using System.Collections;

using AMSWebApplication;
using AdminStudio.Data;
using AdminStudio.Global;
using AdminStudio.Mail;
using AdminStudio.Trace;
using AMSBusinessLayer;
using AdminStudio.Data.Model.RelationalObjects;

namespace AdminStudio.Workflow 
{
	// BELOW IS THE SUBJECT 
	[Serializable]
	public class DataSubmission : WorkflowSubject, IDataSubmission
	{
		/// <summary>
		/// Every query, audit entry, stored procedure call and email in this class is scoped to
		/// this application ID, which is fixed at construction.
		/// </summary>
		private string m_ApplicationID = string.Empty;
		/// <summary>
		/// Loads the application DataSet and writes changed tables back through CallUpdateTable.
		/// </summary>
		DataAccess m_DataService;
		/// <summary>
		/// Shared provider used for ID conversion, the zero GUID, raw SQL, connections and building
		/// other data objects.
		/// </summary>
		DBProvider m_Provider;
		/// <summary>
		/// Trace log used by DoUserAssignment to record each step of its user search.
		/// </summary>
		TraceLog m_Trace;

		/// <summary>
		/// Instances are bound to one application; to work on another application, construct a new
		/// instance.
		/// </summary>
		public DataSubmission(DBProvider Provider, string ApplicationID) 
		{
			m_Provider = Provider;
             
			// Data access instantiation
			m_DataService		= new DataAccess(m_Provider);	
			// The trace object comes from the same provider, so tracing follows that provider's
			// settings.
			m_Trace				= Provider.GetTraceObject();

            m_ApplicationID = ApplicationID;
		} // constructor

		/// <summary>
		/// Loads the application's DataSet and stores it in the shared State without calling
		/// Notify, so attached observers are not told about this load.
		/// </summary>
		public DataSet GetApplicationDataSet() 
		{
			State.ApplicationDataSet = m_DataService.GetApplicationDataSet(m_ApplicationID, 1);
			return State.ApplicationDataSet;
		}

		// TO CHECK IF REQUIRED DATA ITEMS ARE ALL SUBMITTED
		public bool IsAppReqDataDone(
			DataSet AppDataSet, 
			bool Finished,
			ref ArrayList MissingSummary,
			ref string PreMajor	)
		{
			// Both counters are passed by ref and reset inside GetMajorFinishedReqCount for each
			// major, so they only ever hold the counts of the major checked last.
			int iReqCount = 0;
			int iFinishedCount = 0;
			bool retValue = true;

			// The summary is rebuilt on every call; PreMajor is not reset, so a value left over
			// from an earlier call can suppress the first header line.
			MissingSummary.Clear();
			string strAppItemID;
			
			// query for the required major items 
            DataRow[] drMajors = AppDataSet.Tables["AMS_ApplicationItem"].Select("DataWFType = 1 AND MajorMinorType = 1 AND (ConditionStatus = 0 OR ConditionStatus = 3)");
            // Only data major items that are required and whose ConditionStatus is 0 or 3 are
            // checked; the same two status values decide which minor items count in
            // GetMajorFinishedReqCount.
            for(int iStart = 0; iStart < drMajors.Length; iStart++)
			{
				strAppItemID = drMajors[iStart]["ApplicationItemID"].ToString();
				string strItemID = drMajors[iStart]["ItemID"].ToString();

				DataView MajorItemsDataView = new DataView(AppDataSet.Tables["AMS_DataMajorItemTpl"], "DataMajorItemID='" + strItemID + "'", "SortOrder ASC", DataViewRowState.CurrentRows);
				// Indexing [0] expects at least one template row for the major's ItemID; its name
				// is used as the heading of the missing-items summary.
				string strMajorItemName = MajorItemsDataView[0]["DataMajorItemName"].ToString();

				// The loop stops at the first incomplete major, so the summary lists missing items
				// for that major only, and later majors are never examined.
				if(GetMajorFinishedReqCount(strAppItemID, AppDataSet, strMajorItemName, strItemID, Finished, ref iFinishedCount, ref iReqCount, ref MissingSummary, ref PreMajor) == false)
				{
					retValue = false;
					break;
				}
			} // end for


			return retValue;
		}

		/// <summary>
		/// Counts the required minor items under one major and how many of them are filled, and
		/// returns true when the filled count reaches the required count. Example: 3 required
		/// minors, one empty and one a LabelText item with no text, gives ReqCount 3 and
		/// FinishedCount 2, so the result is false.
		/// </summary>
		public bool GetMajorFinishedReqCount(
			string ApplicationItemID, 
			DataSet AppDataSet,
			string MajorItem,
			string MajorItemId,
			bool bFinished,
			ref int FinishedCount, 
			ref int ReqCount,
			ref ArrayList MissingSummary,
			ref string PreMajor
			)
		{
			// The counters are reset here, so totals never carry over between majors.
			ReqCount = 0;
			FinishedCount = 0;
			int iConditionStatus;
			string  strDataText;
			
			// query for the minor items 
            DataRow[] drMinors = AppDataSet.Tables["AMS_ApplicationItem"].Select("ParentID = '" + ApplicationItemID + "'");
			for(int iStart = 0; iStart < drMinors.Length; iStart ++)
			{
                // Minors are matched to their major through ParentID equal to the major's
                // ApplicationItemID, not through the template.
                iConditionStatus = Convert.ToInt32(drMinors[iStart]["ConditionStatus"].ToString());
                //see if application item is active and not conditionally displayed
                if (iConditionStatus == 0 || iConditionStatus == 3)  
                { 
                    // Each minor is joined to its template row by ItemID; index [0] below expects
                    // that row to exist.
                    DataRow[] drMinorItemTplID = AppDataSet.Tables["AMS_DataMinorItemTpl"].Select("DataMinorItemID = '" + drMinors[iStart]["ItemID"].ToString() + "'");

                    // Minors whose template Required value is 0 or less are skipped entirely and
                    // affect neither count.
                    if (Convert.ToInt32(drMinorItemTplID[0]["Required"]) > 0)
                    {
                        ReqCount = ReqCount + 1;

                        // A DBNull DataText is treated as an empty string, and the Trim below
                        // makes whitespace-only values count as empty.
                        if (!drMinors[iStart].IsNull("DataText"))
                        {
                            strDataText = drMinors[iStart]["DataText"].ToString();
                        }
                        else
                        {
                            strDataText = "";
                        }
                        strDataText = strDataText.Trim();

                        // LabelText items only display text, so they count as finished even when
                        // nothing was entered.
                        if (strDataText.Length > 0 || Convert.ToInt32(drMinorItemTplID[0]["DataType"].ToString()) == (int)DataItem.DataItemType.LabelText)
                        {
                            FinishedCount = FinishedCount + 1;
                        }
                        else
                        {
                            // Missing items are listed only when bFinished is true and the major
                            // ID is not blank; otherwise the counts are still computed but nothing
                            // is added to the summary.
                            if (bFinished && MajorItemId.Trim() != "")
                            {
                                // PreMajor remembers the last major that produced a line, so the
                                // header is written once per major even though one line is added
                                // for each missing minor.
                                if (PreMajor != MajorItemId)
                                {
                                    MissingSummary.Add(MajorItem + " has following items missing:");
                                }

                                // Each missing item is written as the third column of its template
                                // row, indented with non-breaking spaces so it shows under the
                                // header in HTML.
                                MissingSummary.Add("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + drMinorItemTplID[0].ItemArray[2].ToString());
                                PreMajor = MajorItemId;
                            }
                        }
                    }
                }
			} // end for

			// FinishedCount can never exceed ReqCount, so this returns true only when every
			// required item is filled, including when there are none.
			if(FinishedCount < ReqCount)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Audit overload for events that have no old or new value; both are passed on as null.
		/// </summary>
		public bool CreateAuditTrail(
			AuditTypeCode TypeCode,
			string CurrentAppItemID,
			string LoggedPersonID

			)
		{
			return CreateAuditTrail(TypeCode, CurrentAppItemID, LoggedPersonID, null, null);
		}

		public bool CreateAuditTrail(
			AuditTypeCode TypeCode,
			string CurrentAppItemID,
			string LoggedPersonID,
			string OldValue,
			string NewValue
						)
		{
            // The audit entry records the event type, the changed item, this application and the
            // acting person; Update(true) saves it and its result is returned.
            AuditTrail auditTrail = new AuditTrail(m_Provider, TypeCode,
				CurrentAppItemID, m_ApplicationID,
				LoggedPersonID);

			auditTrail.OldValue = OldValue;
			auditTrail.NewValue = NewValue;

			return auditTrail.Update(true);
		}

		/// <summary>
		/// AND binds tighter than OR in this filter, so the view holds data minor items (type 2
		/// with DataWFType 1) plus every row with DataWFType 3, whatever its MajorMinorType.
		/// </summary>
		public DataView GetDataMinorItemsView(DataSet dsLocal,
			bool SortByID)
		{
			DataView MinorItemsDataView = new DataView(
				dsLocal.Tables["AMS_ApplicationItem"],
				"MajorMinorType = 2 AND DataWFType = 1 OR DataWFType = 3",
				"SortOrder ASC", 
				DataViewRowState.CurrentRows);

			// Sorting by ApplicationItemID replaces the SortOrder sort; UpdateRecord needs this
			// because DataView.Find searches on the sort key.
			if(SortByID)
				MinorItemsDataView.Sort = "ApplicationItemID ASC";		
		
			return MinorItemsDataView;
		}

		/// <summary>
		/// Same view shape as GetDataMinorItemsView, but for workflow minor items (DataWFType 2).
		/// </summary>
		public DataView GetWFMinorItemsView(DataSet dsLocal,
			bool SortByID)
		{
			DataView MinorItemsView = new DataView(
				dsLocal.Tables["AMS_ApplicationItem"],
				"MajorMinorType = 2 AND DataWFType = 2",
				"SortOrder ASC", 
				DataViewRowState.CurrentRows);

			if(SortByID)
				MinorItemsView.Sort = "ApplicationItemID ASC";		
		
			return MinorItemsView;
		}

		/// <summary>
		/// Data major items only; callers pass SortByID when they need to look up rows with
		/// DataView.Find.
		/// </summary>
		public DataView GetDataMajorItemsView(DataSet dsLocal,
			bool SortByID
			)
		{
			DataView MajorItemsDataView = new DataView(
				dsLocal.Tables["AMS_ApplicationItem"], 
				"MajorMinorType = 1 AND DataWFType = 1", 
				"SortOrder ASC", 
				DataViewRowState.CurrentRows);

			if(SortByID)
				MajorItemsDataView.Sort = "ApplicationItemID ASC";		
		
			return MajorItemsDataView;
		}

        /// <summary>
        /// Finds a data minor item by its ApplicationItemID and applies the new value through the
        /// DataRowView overload.
        /// </summary>
        public bool UpdateRecord(
            DataSet AppDataSet,
            string MinorItemID,
            string LoggedPersonID,
            string sValue,
            ref bool ChangesConditions

            )
        {
            // The view must be sorted by ApplicationItemID, because Find below looks up
            // MinorItemID in the sort column.
            DataView dv = GetDataMinorItemsView(AppDataSet, true);
            object[] KeyVals = new object[] { MinorItemID };
            int idx = dv.Find(KeyVals);
            if (idx >= 0)
            {
                DataRowView myDataRowView = dv[idx];
                return UpdateRecord(AppDataSet, LoggedPersonID, sValue, myDataRowView, ref ChangesConditions);
            }

            // An ID not found in the view changes nothing and returns false; ChangesConditions is
            // left untouched.
            return false;
        }
        /// <summary>
        /// Same lookup as UpdateRecord, but over workflow minor items, so an ID of a data item
        /// returns false here.
        /// </summary>
        public bool UpdateWFRecord(
            DataSet AppDataSet,
            string MinorItemID,
            string LoggedPersonID,
            string sValue,
            ref bool ChangesConditions
            
            )
		{
			DataView dv = GetWFMinorItemsView(AppDataSet, true);
			object[] KeyVals = new object[] {MinorItemID};
			int idx = dv.Find(KeyVals);
			if(idx >= 0)
			{
				DataRowView myDataRowView = dv[idx];
				return UpdateRecord(AppDataSet, LoggedPersonID, sValue, myDataRowView, ref ChangesConditions);
			}

			return false;
		}

        /// <summary>
        /// Writes a value into one item row, marks it submitted, stamps who changed it and when,
        /// refreshes condition users when the item is a condition, writes an audit entry, and
        /// notifies observers. Always returns true once called.
        /// </summary>
        public bool UpdateRecord(
            DataSet dsApp, 

            string LoggedPersonID,
			string sValue,
            DataRowView dr,
            ref bool ChangesConditions
            )
		{
            // The previous value is kept for the audit entry; DBNull becomes null.
            string OldValue = null;
            if (!Convert.IsDBNull(dr["DataText"]))
            {
                OldValue = Convert.ToString(dr["DataText"]);
            }

			dr["DataText"] = sValue;
			// The earlier submit state is taken before the row is changed; it decides below
			// whether a blank first value is audited.
			int submit = Convert.ToInt32(dr["SubmitBool"]) > 0 ? 1:0;
			if (submit == 0)
				dr["SubmitBool"] = true;
			// Every update restamps the submit time in UTC and the submitter, even when the item
			// was already submitted.
			dr["LastUpdateSubmit"] = DateTimeHelper.GetUniversalDateTimeEx();
			dr["UpdatedBySubmit"] = m_Provider.ConvertExistingID(LoggedPersonID);

			// This data minor item can change the conditions
			if((Convert.ToInt32(dr["IsCondition"].ToString())) == 1 )
			{
				// Condition items can change which items are shown, so condition users are
				// refreshed from the new value; ChangesConditions is only ever set to true here,
				// never reset, so callers should start it as false.
				AMS_APP.UpdataConditionUsers(dsApp, dr["ApplicationItemID"].ToString(), sValue);
				ChangesConditions = true;
			}

			// The audit is skipped only when the item had not been submitted before and the new
			// value is null or blank. Example: clearing an already submitted item to "" is still
			// audited with its old value.
			bool bDoAudit = true;
			if (submit == 0)
			{
				if (sValue == null)
					bDoAudit = false;
				else if (sValue.Trim().Length <= 0)
					bDoAudit = false;
			}
			if (bDoAudit) CreateAuditTrail(AuditTypeCode.DataChange, dr["ApplicationItemID"].ToString(), LoggedPersonID, OldValue, sValue);

			// The changed DataSet is handed to observers; nothing is written to the database here.
			NotifyObservers(dsApp);

			return true;		
		}

		/// <summary>
		/// Submits the whole application and returns the AcceptBool text of the data major items,
		/// which also picks the email sent.
		/// </summary>
		public string SubmitApplicationRequestEx(
			DataSet AppDataSet, 
			string strLoggedPersonID,
			bool AutoAccept)
		{
			// update the data major items
			DataRow[] DataMajorItemsDataRedSave = AppDataSet.Tables["AMS_ApplicationItem"].Select("DataWFType = 1 AND MajorMinorType = 1");
			// Stays empty when there are no data major items; SendApplicationSubmissionEMail then
			// takes its else branch.
			string IsAccepted = String.Empty;
			if(DataMajorItemsDataRedSave.Length != 0)
			{
				foreach(DataRow drTmp in DataMajorItemsDataRedSave)
				{
					drTmp["SubmitBool"]		 = 1;
					// Each pass overwrites IsAccepted, so the result is the AcceptBool of the last
					// major row visited, read before any accept step runs.
					IsAccepted = drTmp["AcceptBool"].ToString();
					drTmp["UpdatedBySubmit"] = m_Provider.ConvertExistingID(strLoggedPersonID);
					drTmp["LastUpdateSubmit"] = DateTimeHelper.GetUniversalDateTimeEx();
				}
			}

			// Accepting the AMS_Application table first removes its pending edits from the change
			// set, so right after this the table normally reports no changes and is not written in
			// this pass.
			AppDataSet.Tables["AMS_Application"].AcceptChanges();	
            			
			// 2) Submit the change systematically.
			DataSet DSChange = AppDataSet.GetChanges();

			// GetDataTableChanges returns null when a table has no changes, so each table is
			// written only when it has pending rows; DSChange holds the changes of the whole
			// DataSet.
			if(GetDataTableChanges("AMS_Application", AppDataSet) != null)
				CallUpdateTable("AMS_Application", DSChange);

			if(GetDataTableChanges("AMS_ApplicationItem", AppDataSet) != null)
				CallUpdateTable("AMS_ApplicationItem", DSChange);

			// With AutoAccept the acceptance runs right after submission and its changes,
			// including issues and audit rows, are written in a second pass.
			if (AutoAccept)
			{
				// AcceptApplication may call MarkEntryWFStepAcceptedInDataSetOnly, which accepts
				// all changes in the DataSet; edits made before that call then no longer show up
				// in the GetChanges below.
				AppDataSet = AcceptApplication(AppDataSet, strLoggedPersonID);

                // 2) Submit the change systematically.
				DSChange = AppDataSet.GetChanges();

				if(GetDataTableChanges("AMS_Application", AppDataSet) != null)
					CallUpdateTable("AMS_Application", DSChange);

				if(GetDataTableChanges("AMS_ApplicationItem", AppDataSet) != null)
					CallUpdateTable("AMS_ApplicationItem", DSChange);

				if(GetDataTableChanges("AMS_Issues", AppDataSet) != null)
					CallUpdateTable("AMS_Issues", DSChange);

				if(GetDataTableChanges("AMS_AuditTrail", AppDataSet) != null)
					CallUpdateTable("AMS_AuditTrail", DSChange);

				// Only AMS_Application is marked saved here; rows of the other tables written
				// above stay marked as changed in the DataSet.
				AppDataSet.Tables["AMS_Application"].AcceptChanges();	
			}

			// The email is chosen from the accept state read before AutoAccept ran, so an
			// auto-accepted submission is mailed as not yet accepted.
			SendApplicationSubmissionEMail(IsAccepted, strLoggedPersonID);

			NotifyObservers(AppDataSet);
			return IsAccepted;
		}

        /// <summary>
        /// Submit without auto-accept.
        /// </summary>
        public string SubmitApplicationRequestEx(DataSet AppDataSet, string strLoggedPersonID)
        {
            return SubmitApplicationRequestEx(AppDataSet, strLoggedPersonID, false);
        }

		/// <summary>
		/// Accepts the submitted data: moves the workflow on or marks the entry step accepted, sets
		/// AcceptBool on all data items, closes open data-item issues, runs auto assignment,
		/// notifies observers and emails the workflow advance. Returns the same DataSet it was
		/// given.
		/// </summary>
		public DataSet AcceptApplication(DataSet AppDataSet, string strLoggedPersonID)
		{
			// The current step is captured before any stepping, so the advance email below names
			// the step the application was on when acceptance began.
			string strCurrentWFStep =WorkflowHelper.GetCurrentWFStep(AppDataSet, m_ApplicationID);

			// A result of 1 runs the step-forward branch; any other value only marks the entry
			// step, and within that a result above 1 also stores an increased iteration count.
			if(WorkflowHelper.IsCurrentStepOnOrAfterEntry(AppDataSet, m_ApplicationID) == 1)
			{
				// Audit Trail
				CreateAuditTrail(
					AuditTypeCode.DataAccept_Complete,
					WorkflowHelper.GetAppItemCurrentWFStep(AppDataSet, m_ApplicationID),
					strLoggedPersonID);

                // The stored procedure moves the step forward in the database, so the DataSet is
                // updated by hand just after.
                CallSP_WF_StepForward(strCurrentWFStep, strLoggedPersonID);
				// This overload calls AcceptChanges on the whole DataSet, so the entry flag and
				// every earlier pending edit are treated as already saved.
				MarkEntryWFStepAcceptedInDataSetOnly(AppDataSet, WorkflowHelper.GetEntryWFStep(m_Provider, AppDataSet, m_ApplicationID), true);

                // With false the iteration count is only read, never written, and the returned
                // value is not used here.
                IncreaseAppIterationCount(AppDataSet, false);

				AMS_FUNCTION.UpdatedAppInfo(m_ApplicationID);
			}
			else
			{
				// mark the entry data minor item
				MarkEntryWFStepAccepted(AppDataSet, strLoggedPersonID, WorkflowHelper.GetEntryWFStep(m_Provider, AppDataSet, m_ApplicationID), true);

				// Increment the WFIterationCount if the application is already on or after the Entry WF Step.
				if (WorkflowHelper.IsCurrentStepOnOrAfterEntry(AppDataSet, m_ApplicationID) > 1)
				{
                    // The new count is stored in the AMS_Application row and the DataSet is sent
                    // to observers.
                    IncreaseAppIterationCount(AppDataSet, true);
				}
				else
				{
                    IncreaseAppIterationCount(AppDataSet, false);
				}
			}

			// update the data major items
			DataRow[] DataMajorItemsDataRedSave = AppDataSet.Tables["AMS_ApplicationItem"].Select("DataWFType = 1");
			// The select has no MajorMinorType filter, so every data item, major and minor, is
			// marked accepted by this person at the current UTC time.
			if(DataMajorItemsDataRedSave.Length != 0)
			{
				foreach(DataRow drTmp in DataMajorItemsDataRedSave)
				{
					drTmp["AcceptBool"]		 = 1;
					drTmp["UpdatedByAccept"] = m_Provider.ConvertExistingID(strLoggedPersonID);
					drTmp["LastUpdateAccept"] = DateTimeHelper.GetUniversalDateTimeEx();
				}
			}

            // query for the latest iteration count
            int WFIterationCount = 0;
            // The count is only read when exactly one application row matches; otherwise it stays
            // 0 for the issue closing below.
            DataRow[] drApp = AppDataSet.Tables["AMS_Application"].Select("ApplicationID = '" + m_ApplicationID + "'");
            if (drApp.Length == 1)
            {
                WFIterationCount = Convert.ToInt32(drApp[0]["WFIterationCount"].ToString());
            }

            // close the issues attached to AMS_Data/AMS_WFMinorItemTpl's which are now closed
            DataRow[] drIssueDataItems = AppDataSet.Tables["AMS_Issues"].Select("ApplicationID = '" + m_ApplicationID + "' AND IssueType = " + (int)AMSWebApplication.AMS_Issues.IssueTypeValue.DataItem + " AND (Status <> " + (int)AMSWebApplication.AMS_Issues.IssueStatusValue.Closed + " OR Status IS NULL)");
            // Closes each issue of this application that is of the data-item type and not yet
            // closed, including those with a null Status.
            foreach (DataRow row in drIssueDataItems)
            {
                AMS_FUNCTION.CloseIssue(AppDataSet, row["IssueID"].ToString(), WFIterationCount, true);
            }

            //do auto assignment
            DoAutoAssignment(AppDataSet, strLoggedPersonID);

            // Observers are notified before the email is sent, so they see the accepted state even
            // if mailing fails.
            NotifyObservers(AppDataSet);

            AMSBusinessLayer.Person submitter = new AMSBusinessLayer.Person(m_Provider, strLoggedPersonID);

            AdminStudio.Mail.AMSEmailer mailer = new AdminStudio.Mail.AMSEmailer(m_Provider, submitter.PersonID);

            // The email names the step captured at the start, before the step forward.
            mailer.SendWFAdvanceEmail(m_ApplicationID, strCurrentWFStep, "0");

			return AppDataSet;
		}

        /// <summary>
        /// Resolves a user name to a person and assigns the role to them on the application, trying
        /// four ways in order and stopping at the first that works: an exact UserName match among
        /// stored people, an exact match in each enabled directory group, a distinguished-name
        /// pattern match among stored people, and a substring match over each enabled group's full
        /// member list. Returns false when all four fail.
        /// </summary>
        private bool DoUserAssignment(string User, string loggedInPersonID, string appID, string roleID)
        {
            //Check the DB users system first
            Hashtable h = new Hashtable();
            // The filter holds only UserName; when several people match, the first one in the
            // returned list is assigned.
            h.Add("UserName", User);
            m_Trace.LogAlways("Searching for user " + User);
            IList Users = AdminStudio.Data.RelationalObjects.Person.get_by_filter(m_Provider, h);

            //if we find the user we can stop here.
            if (Users.Count >= 1)
            {
                m_Trace.LogAlways("AddNewAssignment to User " + User);
                //assign to the user and we are done.
                AppAssignments.AddNewAssignment(m_Provider, loggedInPersonID, appID, roleID,
                (Users[0] as AdminStudio.Data.RelationalObjects.Person).PersonID);
                return true;
            }
            else              
                m_Trace.LogAlways("User not found" + User);

            // The same hashtable is reused for the group search, so it is cleared first to drop
            // the UserName filter.
            h.Clear();
            h.Add("IsGroup", "1");

            // The result is cast to ArrayList, so get_by_filter must return that type here or the
            // cast throws.
            ArrayList Groups = (ArrayList)AdminStudio.Data.RelationalObjects.Person.get_by_filter(m_Provider, h);

            m_Trace.LogAlways("Searching groups");

             //if not, we have to look into all the groups, load the list of people, and find the givern (by login name) user
            foreach (AdminStudio.Data.RelationalObjects.Person p in Groups)
            {
                // Null and disabled groups are skipped; each other group is searched in its own
                // directory service.
                if (p != null && !p.Disabled)
                {
                    m_Trace.LogAlways("Searching Directory Service Group ID: " + p.DistinguishedName);
                    LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(m_Provider ,p.DirectoryServiceID));
                    string PersonID = "";

                    // Asks the group's directory for members matching the user name; the first
                    // non-null member is imported and the rest are ignored.
                    string[] Members = ldapUtil.GetGroupMembers(p.DistinguishedName, User, true, false);

                    //if we found anything for the user name with exact match.
                    if (Members != null && Members.Length > 0)
                    {
                        foreach (string Member in Members)
                        {
                            if (Member != null)
                            {
                                m_Trace.LogVerbose("Found User: " + Member);
                                // A directory member found this way is added as a stored person,
                                // and the returned ID is used for the assignment.
                                PersonID = AdminStudio.Data.RelationalObjects.Person.AutoImportLDAPUser(m_Provider, m_Provider.GetZeroGuid().ToString(), p.CompanyID, User, Member, p.DirectoryServiceID);
                                break;       
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(PersonID))
                    {
                        m_Trace.LogAlways("AddNewAssignment to User " + PersonID);
                        //assign to the user and we are done.
                        AppAssignments.AddNewAssignment(m_Provider, loggedInPersonID, appID, roleID,
                        PersonID);
                        return true;
                    }

                }
            }

            // Commas are escaped as in a distinguished name. Example: "Smith, John" becomes
            // "Smith\, John" and the pattern "%CN=Smith\, John%".
            string UserLookup = User;
            UserLookup = UserLookup.Replace(",", "\\,");

            string userPattern = String.Format("%CN={0}%", UserLookup);    

            m_Trace.LogAlways("Assigning to " + userPattern);

            // Looks up a stored person whose distinguished name matches the LIKE pattern, so any
            // DN that contains the CN anywhere can match.
            AdminStudio.Data.RelationalObjects.Person p2 = AdminStudio.Data.RelationalObjects.Person.get_Instance_By_DistinguishedNameLike(m_Provider, userPattern);
            if (p2 != null)
            {
                m_Trace.LogAlways("AddNewAssignment Pattern Match: " + userPattern);
                AppAssignments.AddNewAssignment(m_Provider, loggedInPersonID, appID, roleID, p2.PersonID);
                return true;
            }
            else
                m_Trace.LogAlways("User not found by pattern match: " + userPattern);

            // The last attempt loads every group again and scans all of its members, which can be
            // slow for large directories.
            h.Clear();
            h.Add("IsGroup", "1");

            ArrayList Groups2 = (ArrayList)AdminStudio.Data.RelationalObjects.Person.get_by_filter(m_Provider, h);

            m_Trace.LogAlways("Searching groups");

            foreach (AdminStudio.Data.RelationalObjects.Person p in Groups2)
            {
                if (p != null && !p.Disabled)
                {
                    m_Trace.LogAlways("Searching Directory Service Group ID: " + p.DistinguishedName);
                    LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(m_Provider, p.DirectoryServiceID));

                    string personID = "";

                    // An empty filter returns every member of the group, which is then matched by
                    // substring below.
                    string[] Members = ldapUtil.GetGroupMembers(p.DistinguishedName, "", true, false);

                    //if we found anything for the user name with exact match.
                    if (Members != null && Members.Length > 0)
                    {
                        foreach (string Member in Members)
                        {
                            if (Member != null)
                            {
                                m_Trace.LogVerbose("Found User: " + Member);

                                // The match uses the comma-escaped name against the member string,
                                // so it can also match a longer CN that contains it.
                                if (Member.Contains(UserLookup))
                                {
                                    m_Trace.LogAlways("Found User Match: " + Member);
                                    // The member string here is a directory entry, so the login
                                    // name is looked up from it before the person is imported.
                                    string UserName = ldapUtil.GetUserName(Member);
                                    personID = AdminStudio.Data.RelationalObjects.Person.AutoImportLDAPUser(m_Provider, m_Provider.GetZeroGuid().ToString(), p.CompanyID, UserName, Member, p.DirectoryServiceID);
                                    break;
                                }
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(personID))
                    {
                        m_Trace.LogAlways("AddNewAssignment to User " + personID);
                        //assign to the user and we are done.
                        AppAssignments.AddNewAssignment(m_Provider, loggedInPersonID, appID, roleID,
                        personID);
                        return true;
                    }

                }
            }

            // Reached only when no step produced an assignment; nothing has been written.
            return false;
        }

        /// <summary>
        /// For each auto-assignment rule of the application's contract and template, reads the
        /// person named in the linked item and assigns the rule's role to them.
        /// </summary>
        private void DoAutoAssignment(DataSet appDataSet, string loggedInPersonID)
        {
            // Contract, application and template IDs come from the first AMS_Application row, so
            // the DataSet must hold that row.
            string contractID = appDataSet.Tables["AMS_Application"].Rows[0]["ContractID"].ToString();
            string appID = appDataSet.Tables["AMS_Application"].Rows[0]["ApplicationID"].ToString();
            string templateID = appDataSet.Tables["AMS_Application"].Rows[0]["TemplateID"].ToString();

            //grab the contract auto assignments
            IList autoAssignments = AdminStudio.Data.RelationalObjects.ContractAutoAssignments.get_By_Contract_And_Template(m_Provider, contractID, templateID);

            
            //iterate the contract auto assignments
            foreach (AdminStudio.Data.RelationalObjects.ContractAutoAssignments item in autoAssignments)
            {
                //get the ID we'll use for the assignment
                string roleID = item.RoleID_;

                //look up the related major item in the dataset (passed in)
                DataRow[] dataRows = appDataSet.Tables["AMS_ApplicationItem"].Select(string.Format("ItemID = '{0}'", item.DataMinorItemID_));

                //look up the related item type for this item
                DataRow[] jobRows = appDataSet.Tables["AMS_DataMinorItemTpl"].Select(string.Format("DataMinorItemID = '{0}'", item.DataMinorItemID_));

                //verify we were able to find a user and an item (we should)
                if (dataRows.Length > 0 && dataRows[0]["DataText"] != null && jobRows.Length > 0 && jobRows[0]["DataType"] != null)
                {
                    //grab the persons data (UserID)
                    string uid = dataRows[0]["DataText"].ToString();

                    //grab the type of the item (DataType)
                    string dataType = jobRows[0]["DataType"].ToString();

                    // The DataRow indexer returns DBNull rather than null, so the null checks
                    // above always pass; an empty or DBNull DataText turns into an empty string
                    // and the rule is skipped here.
                    if (string.IsNullOrEmpty(uid))
                        continue;

                    // Does the user want to look for by WS DataItem?  This will override the data type stuff below.
                    if (dataType == ((int)DataItem.DataItemType.WebService).ToString())
                    {
                        // Web-service items are read by UIType. For "1" the text is split on "|"
                        // and needs exactly two parts, the second being the user name; for "2" the
                        // whole text is the user name; for "3" it is parsed as key and value
                        // pairs. Other UI types, or no matching web-service item, lead to no
                        // assignment.
                        ExternalWebService_DataItem dataItem = AdminStudio.Data.Model.RelationalObjects.ExternalWebService_DataItem.get_Instance_By_MinorID(m_Provider, item.DataMinorItemID_);
                        // Check to see if we found a web service item that matches this one
                        if (dataItem != null && !String.IsNullOrEmpty(dataItem.UIType))
                        {
                            // This is a text field item
                            if (dataItem.UIType == "1")
                            {
                                // First value is the Key, 2nd value is the user value
                                string[] values = uid.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                                // User Value *should* be 2nd value
                                if (values.Length != 2 || DoUserAssignment(values[1], loggedInPersonID, appID, roleID))
                                    continue;
                                
                            }
                            // Choice List, No Key
                            else if (dataItem.UIType == "2")
                            {
                                // The continue is only a shortcut; the loop goes on to the next
                                // rule whether or not the assignment works.
                                if (DoUserAssignment(uid, loggedInPersonID, appID, roleID))
                                    continue;
                            }
                            // Multiple Selections
                            else if (dataItem.UIType == "3")
                            {
                                // Look for a UserName/Account by Key and Selections should just have 1 value.
                                string UserName = string.Empty;

                                // Each "|"-separated pair is read as "Key~Value" or, if it has no
                                // "~", as "Key=Value". Example: "Name~Jane|Account=jd01" gives
                                // UserName "jd01", because a key holding ACCOUNT wins.
                                foreach (string pair in uid.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    // UserName should just be a single value.  First look for 'Key~Value'
                                    string[] values = pair.Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                                    // A "~" split that gives one part can mean either "=" is the
                                    // separator or the pair is a bare value; the "=" split decides
                                    // which.
                                    if (values.Length == 1) // No split by ~, try with =
                                        values = pair.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                                    // Pairs that split into more than two parts are ignored.
                                    if (values.Length == 2)
                                    {
                                        // Keys are compared in upper case, so "User Name",
                                        // "username" and "ACCOUNT" all match.
                                        string Key = values[0].ToUpper();
                                        // if a key has "User Name" we'll take it as is (because it seems to have priority over an "Account")
                                        if (Key.Contains("USER NAME") || Key.Contains("USERNAME"))
                                        {
                                            if (string.IsNullOrEmpty(UserName))
                                                UserName = values[1];
                                        }
                                        // if a key has "Account" we'll take it with priority - this is a more specific Active Directory value
                                        if (Key.Contains("ACCOUNT"))
                                        {
                                            // An ACCOUNT key always overwrites, so the last
                                            // account pair wins over any user name pair.
                                            UserName = values[1];
                                        }

                                    }
                                    else if (values.Length == 1 && string.IsNullOrEmpty(UserName))
                                    {
                                        // A bare value is used only while no user name is set yet,
                                        // so any later keyed pair can replace it.
                                        UserName = values[0];
                                    }
                                }

                                // The result of this assignment attempt is ignored; the rule is
                                // over either way.
                                if (!String.IsNullOrEmpty(UserName))
                                {
                                    DoUserAssignment(UserName, loggedInPersonID, appID, roleID);
                                }
                            }
                        }
                    }
                    else if (dataType == ((int)DataItem.DataItemType.UserInformation).ToString())
                    {
                        //lookup down to the flat file db of users
                        //(does a 'like' search to grab all the users)

                        Hashtable h = new Hashtable();
                        // UserInformation items are matched against stored people only; unlike
                        // DoUserAssignment, the directory is not searched.
                        h.Add("UserName", uid);
                        IList Users = AdminStudio.Data.RelationalObjects.Person.get_by_filter(m_Provider, h);

                        //if we find the user we can stop here.
                        if (Users.Count >= 1)
                        {
                            //assign to the user and we are done.
                            AppAssignments.AddNewAssignment(m_Provider, loggedInPersonID, appID, roleID,
                            (Users[0] as AdminStudio.Data.RelationalObjects.Person).PersonID);
                        }

                    }

                    
                }
            }
        }


        /// <summary>
        /// Accepted IterationCount  
        /// </summary>
        public int  IncreaseAppIterationCount(DataSet AppDataSet, bool IncrementCount)
        {
            // Returns the iteration count being accepted and, when IncrementCount is true, stores
            // that count plus one. Example: stored 3 gives a return of 3 and stores 4; no matching
            // application row returns 1 and changes nothing.
            int prevIterationCount = 1, WFIterationCount = 1;

            DataRow[] drApp = AppDataSet.Tables["AMS_Application"].Select("ApplicationID = '" + m_ApplicationID + "'");
            if (drApp.Length != 0)
            {
                // A null stored count is treated as 1 with no increase, so IncrementCount then
                // stores 1.
                if (drApp[0].IsNull("WFIterationCount"))
                // Previous version of Upgraded application data can have a null value.
                {
                    prevIterationCount = WFIterationCount = 1;
                }
                else
                {
                    WFIterationCount = Convert.ToInt32(drApp[0]["WFIterationCount"].ToString());
                    // IterationCount used for this amendment.
                    prevIterationCount = WFIterationCount;
                    // New IterationCount to be used for further Amendements
                    WFIterationCount++;
                }
                
                // With IncrementCount false the row is left as it is and observers are not
                // notified.
                if (IncrementCount)
                {
                    // Store new count in the application table
                    drApp[0]["WFIterationCount"] = WFIterationCount;
                    NotifyObservers(AppDataSet);
                }
            }
            // Return the iteration count being Accepted.
            return prevIterationCount;
        }


        /// <summary>
        /// Marks the item with the entry step's ItemID as accepted by this person at the current
        /// UTC time; the row is changed only when exactly one item matches.
        /// </summary>
        public void MarkEntryWFStepAccepted(DataSet AppDataSet, string LoggedInPerson, 
								string strEntryStep, bool bMark)
		{
			// query for the Entry WF Step data minor item
			DataRow[] EntryMinorItem = AppDataSet.Tables["AMS_ApplicationItem"].Select("ItemID = '" + strEntryStep + "'");
			// No match or several matches leave the DataSet unchanged and observers are not
			// notified.
			if(EntryMinorItem.Length == 1)
			{
				EntryMinorItem[0]["AcceptBool"]			= bMark;
				EntryMinorItem[0]["UpdatedByAccept"]	= m_Provider.ConvertExistingID(LoggedInPerson);
				EntryMinorItem[0]["LastUpdateAccept"]	= DateTimeHelper.GetUniversalDateTimeEx();

				NotifyObservers(AppDataSet);			
			}
		}

		/// <summary>
		/// Sets only AcceptBool, with no person or time, and is used after the stored procedure has
		/// already changed the database.
		/// </summary>
		public void MarkEntryWFStepAcceptedInDataSetOnly(DataSet AppDataSet, string strEntryStep, bool bMark)
		{
			// query for the Entry WF Step data minor item
			DataRow[] EntryMinorItem = AppDataSet.Tables["AMS_ApplicationItem"].Select("ItemID = '" + strEntryStep + "'");
			if(EntryMinorItem.Length == 1)
			{
				EntryMinorItem[0]["AcceptBool"]	= bMark;
				// AcceptChanges on the whole DataSet marks every pending row as saved, so later
				// GetChanges calls skip all of them, not just this flag.
				AppDataSet.AcceptChanges();
				NotifyObservers(AppDataSet);			
			}
		}

		/// <summary>
		/// Passes this application, the step and the acting person to the workflow stored procedure
		/// call and returns its result.
		/// </summary>
		public bool CallSP_WF_StepForward(string WFMinorID, string LoggedInPerson)
		{			
			return AMSWebApplication.AMS_WORKFLOW.CallSP_WF_StepForward(m_ApplicationID, WFMinorID, LoggedInPerson, m_Provider);
		}

		/// <summary>
		/// Returns the changed rows of one table, or null when nothing changed; any exception, such
		/// as a table missing from the DataSet, also gives null, so callers skip the write.
		/// </summary>
		public DataTable GetDataTableChanges(string TableName, DataSet AppDS)
		{
			DataTable dt = null;
			try
			{
				dt = AppDS.Tables[TableName].GetChanges();
			}
			catch
			{
			}
			
			return dt;
		}

		/// <summary>
		/// The whole change set is passed together with the table name, and the update picks out
		/// that table.
		/// </summary>
		public void CallUpdateTable(string TableName, DataSet dsChange)
		{
			AMS_FUNCTION.UpdateTable(m_DataService , m_ApplicationID, dsChange, TableName);			
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a SQL string literal. Example:
		/// O'Brien becomes O''Brien; null stays null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Resets the application's workflow position in the database to the template's first step:
		/// every other workflow item is cleared, the first major and minor are marked submitted but
		/// not accepted, and the application's current pointers are set to them.
		/// </summary>
		public void UpdateFields()
		{
			// get the wfminor 
			// get the wfmajor id 
			// get the application item
			// enable and disable them 

			string strWfMajorID = ""; 
			string strWfMinorID = "";
			string strSQLQuery = "";
			string strSQLData = "";
			string strInitialItem = "";
			// IDs are escaped before they are placed into the SQL strings below.
			string strAppID = EscapeSql(m_ApplicationID);

			AdminStudio.Data.DBConnection myConnection = null;
			System.Data.IDbTransaction iDbTran = null;
			// The connection is opened only when it is not already open, and it is left open
			// afterwards.
			myConnection = m_Provider.GetConnection();
			if (myConnection.State != ConnectionState.Open)
				myConnection.Open();
			

			try
			{
				iDbTran = myConnection.BeginTransaction();

				// The zero GUID fills {0} as the PreviousItemId of the first major step, and the
				// application ID fills {1}; the order puts the lowest SortOrder major and minor
				// first.
				strInitialItem =String.Format("Select A.WFMajorItemID,A.WFMinorItemID from ams_wfminoritemtpl A ,ams_wfmajoritemtpl B,AMS_application C  where ApplicationID='{1}' and B.TemplateId=C.TemplateId  and B.WFMajorItemType=0  and B.PreviousItemId='{0}'  and B.WFMajorItemID=A.WFMajorItemID  order by B.sortorder ,  A.sortorder ",
					m_Provider.GetZeroGuid(), strAppID);

				
				System.Data.IDataReader dr =				  
				  m_Provider.ExecuteDatareader(System.Data.CommandType.Text, strInitialItem);

				// Only the first row is read. With no row both IDs stay empty, so every workflow
				// item is cleared and the current pointers are written as empty strings.
				if (dr.Read())
				{
					strWfMajorID = EscapeSql(dr["WFMajorItemID"].ToString());
					strWfMinorID = EscapeSql(dr["WFMinorItemID"].ToString());
				}
				dr.Close();			


				// Clears the submit and accept flags on this application's workflow minor items
				// except the first.
				strSQLQuery = "update ams_applicationitem set submitbool=0, AcceptBool=0 where applicationitemid in  (select applicationitemid  from  "
					+"ams_applicationitem ai inner join ams_wfminoritemtpl awf  on ai.itemid=awf.wfminoritemid where itemid not in ('" + strWfMinorID + "')) and applicationid='" + strAppID + "'";
				m_Provider.ExecuteNonQuery(System.Data.CommandType.Text, strSQLQuery);

				// Does the same for workflow major items except the first.
				strSQLQuery = "update ams_applicationitem set submitbool=0, AcceptBool=0 where applicationitemid in  (select applicationitemid  from  "
					+"ams_applicationitem ai inner join ams_wfmajoritemtpl   awf on ai.itemid=awf.wfmajoritemid where itemid not in ('" + strWfMajorID + "')) and applicationid='" + strAppID + "'";
				m_Provider.ExecuteNonQuery(System.Data.CommandType.Text, strSQLQuery);



				// The first major and minor are marked submitted and not accepted, so the workflow
				// starts over from its first step.
				strSQLData = "update ams_applicationitem set submitbool=1, AcceptBool=0 where itemid in ('" + strWfMajorID + "','" + strWfMinorID + "') and applicationid='" + strAppID + "'";
				m_Provider.ExecuteNonQuery(System.Data.CommandType.Text, strSQLData);

				strSQLData = " update ams_application set currentwfminoritemid='" + strWfMinorID + "' ,currentwfmajoritemid = '" + strWfMajorID + "' where applicationid='" + strAppID + "'";

				m_Provider.ExecuteNonQuery(System.Data.CommandType.Text, strSQLData);
				// All four updates are committed together; any exception above rolls back and is
				// rethrown to the caller.
				iDbTran.Commit();		
			}
			catch (Exception)
			{	
				if(iDbTran != null)	iDbTran.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Value is the AcceptBool text from SubmitApplicationRequestEx; "false" or "0", in any
		/// case, sends the new-request email, and any other value, including empty, sends the
		/// data-change email.
		/// </summary>
		public void SendApplicationSubmissionEMail(string Value, string LoggedPersonID)
		{
			AdminStudio.Mail.AMSEmailer AMSEmailerObj = new AdminStudio.Mail.AMSEmailer(m_Provider, LoggedPersonID);
			// The zero GUID is passed as the major item ID, so both emails are sent without naming
			// a specific major item.
			string DataMajorItemIDTemp = Convert.ToString(m_Provider.GetZeroGuid());

            string projectId = "";

            Application app = new Application(m_Provider, this.m_ApplicationID);

            if (app != null)
                projectId = app.ProjectID;


			if(Value.ToLower() == "false" || Value.ToLower() == "0")
			{
				// Regular resubmitted email
				AMSEmailerObj.SendDataChangeEmailNewRequest(
					projectId, 
					m_ApplicationID, 
					DataMajorItemIDTemp, 
					(int)AMSEmailer.EmailSubmissionStatus.Submit,
					(int)AMSEmailer.EmailToType.EmailToTypeBusinessUser);
			}
			else
			{
				// Evaluations email by group changes and some fields changed.
				AMSEmailerObj.SendDataChangeEmail(
					projectId, 
					m_ApplicationID, 
					DataMajorItemIDTemp, 
					(int)AMSEmailer.EmailSubmissionStatus.Submit,
					(int)AMSEmailer.EmailToType.EmailToTypeBusinessUser);
			}
		}

        #region Notify Observers
        /// <summary>
        /// Every change notice goes through here so that observers always read the latest DataSet
        /// from State.
        /// </summary>
        private void NotifyObservers(DataSet LocalDataSet)
		{
			// State is shared with the base class, and Notify passes it to each attached
			// observer's Update.
			State.ApplicationDataSet = LocalDataSet;

			Notify();
		} 
		#endregion
	}
}
