using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using AdminStudio.Globalization;
using AdminStudio.Trace;

namespace AdminStudio.Data.BusinessLayer
{
	/// <summary>
	/// Serves one person, whose ID is fixed at construction; the view settings are overwritten by
	/// each GetMyNotifications call, and _MyNotifications is the working list that every Populate
	/// and Create method appends to and that the two dataset builders clear.
	/// </summary>
	public class MyNotifications
	{
		DBProvider			_Provider = null;
		string				_PersonID = string.Empty;
		string				_PersonName = string.Empty;
		string				_Email = string.Empty;
		/// <summary>
		/// _ShowAssignedOnly and _ProjectID are set by GetMyNotifications. SomethingTotallyNew
		/// reads the first to leave out applications that have no assignment for this person, and
		/// GetUniqueProjects(DataSet) reads the second to narrow the projects to that one ID
		/// whenever it is non-empty.
		/// </summary>
		bool				_ShowAssignedOnly = true;
		string				_ProjectID = string.Empty;

		// this collection is used to build the data table that will be returned to caller.
		List<Notification>		_MyNotifications = new List<Notification>();

		/// <summary>
		/// Events that a stored EventType bitmask can hold. GetSubscriptionEvents walks this array
		/// from its last entry to its first, subtracting each entry that still fits, so the entries
		/// must stay in rising order and each must be a separate flag for the split to come out
		/// exact. Every entry also has a matching case in both switch blocks of the Populate
		/// methods.
		/// </summary>
		int[]					aEventTypeList = { 
													(int)AMS_ENUM.EventTypeID.AppStatusChanged, 
													(int)AMS_ENUM.EventTypeID.AppSubmission, 
													(int)AMS_ENUM.EventTypeID.IssueRespond, 
													(int)AMS_ENUM.EventTypeID.IssueSubmission, 
													(int)AMS_ENUM.EventTypeID.SLABroken};

		// *************************************************************************
		// Constructor
		// *************************************************************************
		public MyNotifications(DBProvider provider, string PersonID)
		{
			// The provider and the person ID are stored before InitObject runs, because InitObject
			// loads the person through them; every later query in this class reuses the same
			// provider and person ID.
			_Provider = provider;
			_PersonID = PersonID;

			InitObject();
		}

		private void InitObject()
		{
            // Reads the person's email and extended user name once, at construction time.
            AMSBusinessLayer.Person person = new AMSBusinessLayer.Person(_Provider, _PersonID);
			_Email = person.Email;
			_PersonName = person.UserNameEx;
		}

		// *************************************************************************
		public  string PersonID
		// *************************************************************************
		{
			get { return _PersonID; }
		}

		// *************************************************************************
		public DataSet GetMyNotifications(string mode, bool ShowAssignedOnly, string ProjectID)
		// *************************************************************************
		{
			// Stores the view settings for this call, then builds the result. Mode "0" gathers
			// only the project-level lists (direct, then via role, then via group) and converts
			// them; any other mode returns the merged per-application view from
			// SomethingTotallyNew. A null mode throws inside the try, the exception is logged, and
			// the method still returns whatever _MyNotifications holds at that point, converted to
			// a dataset.
			_ShowAssignedOnly = ShowAssignedOnly;
			_ProjectID = ProjectID;

			try
			{
				// Equals is an exact text comparison, so any other value, such as "00" or " 0",
				// takes the merged path.
				if( mode.Equals( "0" ) )
				{					
					// All three passes append to the same list. Because ConvertListToDataSet keeps
					// the first row it sees for each key, this order means a direct subscription
					// wins over a role one for the same event and object, and a role one wins over
					// a group one.
					GetExplicitProjectNotifications();
					GetRoleInheritedProjectNotifications();
					GetGroupInheritedProjectNotifications();
				}
				else
				{
                    // The merged view builds and returns its own dataset, so the conversion at the
                    // end of this method is skipped on this path.
                    return SomethingTotallyNew();
				}
			}
			catch (Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError(ex.ToString());
			}

			// Reached after mode "0", or after an exception in either path; converts whatever the
			// list holds by then.
			return ConvertListToDataSet(_MyNotifications);
		}

		/// <summary>
		/// Build the 3 notification lists for Projects
		/// </summary>
		/// <returns></returns>
		private DataSet GetProjectDefaultDataSet()
		{
			// Clearing first is what lets this method and GetOverridenApplicationDataSet share one
			// list: each pass starts empty and is turned into its own DataSet before the other
			// pass clears it again. SomethingTotallyNew and the public GetUniqueProjects both
			// start from this result.
			_MyNotifications.Clear();

			GetExplicitProjectNotifications();
            GetRoleInheritedProjectNotifications();
			GetGroupInheritedProjectNotifications();

			return ConvertListToDataSet(_MyNotifications);
		}

		/// <summary>
		/// Build the 3 notification lists for Applications
		/// </summary>
		/// <returns></returns>
		private DataSet GetOverridenApplicationDataSet()
		{
			// Application counterpart of GetProjectDefaultDataSet: explicit subscriptions found
			// through the person's subscriber ID, then those inherited through each role, then
			// through directory groups. SomethingTotallyNew later looks up the resulting rows by
			// their ObjectID column against each application's ID.
			_MyNotifications.Clear();

			GetExplicitApplicationNotifications();
			GetRoleInheritedApplicationNotifications();
			GetGroupInheritedApplicationNotifications();

			return ConvertListToDataSet(_MyNotifications);
		}

		/// <summary>
		/// New Combiner Logic for new subscriptions-notification framework
		/// </summary>
		/// <returns></returns>
		private DataSet SomethingTotallyNew()
		{
			// Builds the merged per-application view. The project pass must run before the
			// application pass, because the second one clears the shared list; the first result is
			// already a separate DataSet by then and is not affected. Then, for every project
			// found in the defaults and every application in that project, the application
			// contributes either its own override rows or virtual rows cloned from its project's
			// enabled defaults, never both.
			bool				bOverriden = true;

			// build project defaults
			DataSet dsProjectDefault = GetProjectDefaultDataSet();

			// get application overriddens
			DataSet dsApplicationOverrides = GetOverridenApplicationDataSet();

			// This will become the new dataset that the grid gets bound with
			DataSet FinalDataSet = dsApplicationOverrides.Clone();
			// Clone copies only the table schema of the override dataset, with no rows.
			// Constraints are switched off and the key array is emptied so that imported and
			// cloned rows which repeat an ID or an event can be added without a constraint error.
			FinalDataSet.EnforceConstraints = false;

			// primary key for the final dataset. No longer required.
			DataColumn[] primaryKeys = new DataColumn[ 0 ];
			FinalDataSet.Tables[ 0 ].PrimaryKey = primaryKeys;

			// get unique project IDs from the project-defaults dataset
			// shouldn't ever have less than one, but just in case.
			ArrayList UniqueProjectIDs = GetUniqueProjects(dsProjectDefault);

            // One filter table is reused for every project; it is cleared before ContractID is
            // added, because Hashtable.Add throws when the key is already present.
            Hashtable filter = new Hashtable();

			// for each project
			foreach(string id in UniqueProjectIDs)
			{
				// A project ID that no longer resolves to a Contract is skipped together with all
				// its applications.
				Contract project = Contract.get_Instance( _Provider , id);
				if (project != null)
				{
                    filter.Clear();
                    filter.Add("ContractID", id);

                    // get all apps in that project
					ArrayList      appsList    = (ArrayList)AMS_Application.get_by_filter(_Provider, filter);

					if (appsList.Count == 0)
						continue;

					// for each application
					foreach(AMS_Application app in appsList)
					{
						// Applications whose StatusSummary is 90 are left out of the view
						// altogether, before the assignment check runs.
						if (app.StatusSummary == 90)
							continue;

						// With ShowAssignedOnly off every application passes; with it on,
						// IsAppAssignedToMe runs one assignment query per application, so the cost
						// grows with the number of applications in the project.
						if(!_ShowAssignedOnly || IsAppAssignedToMe(app.ApplicationID))
						{
                            DataRow[]   overrides = null;

                            // Override rows are matched on ObjectID alone, so any override row for
                            // this application, of any event or object kind, moves the whole
                            // application onto the override path and none of its project defaults
                            // are cloned.
                            overrides = dsApplicationOverrides.Tables[0].Select("ObjectID = '" + app.ApplicationID + "'");

							if(overrides.Length > 0)
							{
								bOverriden = true;
							}
							else
							{
								bOverriden = false;
							}

							// If there is no overrides for app, use project default path
							// Otherwise, use app override path
							if (bOverriden == true)
							{
								// Append that new solution-dataset for this app, to the final dataset
								foreach( DataRow row in overrides )
								{
									// ProjectName is written on the source row in
									// dsApplicationOverrides before ImportRow copies its values,
									// so the imported copy shows the contract name in place of the
									// value ConvertListToDataSet gave it, which for application
									// rows is the application name.
									row["ProjectName"]	= project.ContractName;
									FinalDataSet.Tables[0].ImportRow( row );
								}
							}
							else
							{
								// The stopwatch times only the cloning call and writes the elapsed
								// time to the trace log as a PROFILE line; it has no effect on the
								// data.
								System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
								stopWatch.Start();

								// clone defaults from project and add to solution-dataset for this app
								this.CloneProjectDefaultsForApp(app.ApplicationID, ref FinalDataSet, dsProjectDefault, project.ContractID);

								stopWatch.Stop();
								((TraceLog)WebTrace.Instance).LogInfo("PROFILE:: SomethingTotallyNew Cloning took "+stopWatch.Elapsed.ToString());
							}
						}
					}
				}
			}

			// Rows come out grouped by project, in first-seen order from the defaults, and within
			// each project in the order the applications were returned.
			return FinalDataSet;
		}
		// *************************************************************************
		private bool IsAppAssignedToMe(string ApplicationID)
		// *************************************************************************
		{
			// Asks _AppAssignments for rows that match both this person and the application; one
			// or more rows means the application is assigned to the person, none means it is not.
			Hashtable	filter = new Hashtable();
			filter.Add("PersonID", _PersonID);
			filter.Add("ApplicationID", ApplicationID);

			ArrayList	assignments = (ArrayList)_AppAssignments.get_by_filter(_Provider, filter);

			((TraceLog)WebTrace.Instance).LogInfo("PROFILE:: Testing App " + ApplicationID + " resulted in " + assignments.Count.ToString() );
			
			if (assignments == null)
				return false;

			if (assignments.Count > 0)
				return true;

			return false;
		}
		// *************************************************************************
		private void CloneProjectDefaultsForApp(string ApplicationID, ref DataSet FinalDataSet, DataSet dsProjectDefault, string ProjectID)
		// *************************************************************************
		{
            // Uses a row filter instead of recalculating the SIDE values.
            // This also means that these values are not stored in the database, only purely virtual.

            foreach (DataRow row in dsProjectDefault.Tables[0].Select("ObjectID = '" + ProjectID + "'"))
			{
                // We are only interrested in the rows which are on
                if (Convert.ToBoolean(row["State"]) == true)
                {
                    // Only project-default rows whose ObjectID is this project and whose State is
                    // true get here, and each becomes at most one new row in FinalDataSet;
                    // disabled defaults therefore never show up for applications without
                    // overrides.
                    DataRow newRow = FinalDataSet.Tables[0].NewRow();

                    // Change the Object type
                    NotificationObject objType = Notification.GetNotificationObjectTpye(Convert.ToInt32(row["ObjectType"]));
                    // The object kind is kept for project-global and project-item defaults, and
                    // any other kind becomes Application_Global. Keeping the project kinds is what
                    // IsExcludedInternal and MarkAsExclusion rely on to pick the ApplicationID_ or
                    // ApplicationItemID_ column for virtual rows.
                    NotificationObject newObjType = NotificationObject.Application_Global;
                    if (objType == NotificationObject.Project_Global)
                        newObjType = NotificationObject.Project_Global;
                    if (objType == NotificationObject.Project_Item)
                        newObjType = NotificationObject.Project_Item;

                    // get a notification cloned from project side default
                    Notification notification = GetAppNotificationClonedFromProjectDefaults(ApplicationID, newObjType, Convert.ToInt32(row["EventType"]), Convert.ToBoolean(row["State"]));
                    
                    // The project and the application are loaded again for every cloned row; only
                    // their names and the application ID are read from them.
                    AMSBusinessLayer.Project    project = new AMSBusinessLayer.Project(_Provider, ProjectID);
                    AMSBusinessLayer.Application app = new AMSBusinessLayer.Application(_Provider, ApplicationID);

                    // NotificationObject shows the application name and ProjectName the contract
                    // name, which is the same layout as the override rows imported on the other
                    // path.
                    newRow["NotificationObject"] = app.ApplicationName;
                    newRow["ProjectName"] = project.ContractName;
                    // The event text follows the new kind: item kinds get workflow labels and
                    // global kinds get event labels, as GetEventDisplayString decides.
                    newRow["Event"]	= GetEventDisplayString(notification);
                    newRow["ObjectID"] = notification.ObjectID;
                    // ObjectType stores the enum's integer value, the same conversion
                    // ConvertListToDataSet uses, so both kinds of row read the same way.
                    newRow["ObjectType"] = Convert.ToInt32(notification.EventOn);
                    newRow["EventType"] = notification.EventType;
                    newRow["Inherited"] = notification.IsInherited;

                    // Application-global clones get the fixed label "Application Root"; other
                    // kinds keep the default row's comment, which for a project-global default is
                    // already "Project Root" from ConvertListToDataSet.
                    if ( notification.EventOn == NotificationObject.Application_Global )
                    {
                        newRow["Comment"] = "Application Root";
                    }
                    else
                        newRow["Comment"] = row["Comment"];

                    // SourceRowID names the record a later exclusion is keyed on: the application
                    // ID for a project-global clone, or the application's own item for the
                    // default's minor item template when it is a project-item clone.
                    if (notification.EventOn == NotificationObject.Project_Global)
                        newRow["SourceRowID"] = app.ApplicationID;
                    else if (notification.EventOn == NotificationObject.Project_Item)
                    {
                        // The default's SourceRowID is read as a minor item template ID.
                        // GetApplicationItemID returns an empty string when no template has that
                        // ID, or when the application has zero or several items for it, and the
                        // continue then drops the row before it is added to the table.
                        string itemID = row["SourceRowID"].ToString();
                        newRow["SourceRowID"] = GetApplicationItemID(app.ApplicationID, itemID);

                        // This mean that this item is not a part of this application, so skip this row
                        if (newRow["SourceRowID"].ToString().Length == 0)
                            continue;
                    }

                    // Virtual clones are flagged both on the Notification and in the row, with
                    // IsVirtual 1 here against 0 for rows built by ConvertListToDataSet;
                    // MarkAsExclusion and RemoveAsExclusion branch on this flag.
                    notification.IsVirtual = true;
                    newRow["IsVirtual"] = 1;

                    //check if notification has been excluded at the application level
                    if (IsVirtualExcluded(newRow["SourceRowID"].ToString(), newObjType, notification.EventType, notification.IsInherited))
                    {
                        // An exclusion stored with IsVirtual set for this application or
                        // application item, event and person switches the clone off; otherwise it
                        // takes the default's State, which is always true here, since only enabled
                        // defaults get past the check above.
                        newRow["State"]  = false;
                    }
                    else
                        newRow["State"] = row["State"];

                    FinalDataSet.Tables[0].Rows.Add(newRow);
                }
			} // foreach( DataRow row in dsProjectDefault.Tables[0].Select("ObjectID = '" + ProjectID + "'") )
		}

		// *************************************************************************
        private Notification GetAppNotificationClonedFromProjectDefaults(string ApplicationID, NotificationObject Object, int EventType, bool State)
		// *************************************************************************
		{
            // The project default's event and state are carried over, but the application ID takes
            // the place of the project ID, so the clone is attributed to the application.
            Notification newNotification = new Notification ( Object, EventType, ApplicationID, State );

            return newNotification;
		}

        // *************************************************************************
        private string GetApplicationItemID(string ApplicationID, string MinorItemID)
        // *************************************************************************
        {
			// Maps a minor item template ID to this application's own item for that template. An
			// empty result means either no template has the ID, or the application has no item or
			// more than one item with that ItemID; CloneProjectDefaultsForApp treats empty as "not
			// part of this application".
			WFMinorItemTpl	minorItem = WFMinorItemTpl.get_Instance( _Provider , MinorItemID);
            if (minorItem == null)
                return string.Empty;

            Hashtable filter = new Hashtable();
            filter.Add("ApplicationID", ApplicationID);
            filter.Add("ItemID", MinorItemID);

            ArrayList appItems = (ArrayList)AMS_ApplicationItem.get_All_By_Filter ( _Provider , filter );

            if (appItems == null || appItems.Count > 1 || appItems.Count == 0)
                return string.Empty;

            AMS_ApplicationItem appItem = appItems[0] as AMS_ApplicationItem;
			if ( minorItem == null )
				return string.Empty;

            return appItem.ApplicationItemID;
        }

        // *************************************************************************
        private ArrayList GetUniqueProjects(DataSet dsProjectDefaults)
        // *************************************************************************
        {
            // Collects each distinct ObjectID from the project-default rows in first-seen order.
            // When _ProjectID is set, every other ID is skipped, so the result holds that project
            // alone if it has defaults, or nothing if it has none. For example, rows with
            // ObjectIDs A, B, A and _ProjectID "B" give [B]; with _ProjectID empty they give [A,
            // B].
            ArrayList uniqueProjects = new ArrayList();

            // get unique project IDs from the project-defaults dataset
            foreach (DataRow row in dsProjectDefaults.Tables[0].Rows)
            {
                string contractID = row["ObjectID"].ToString();
                if (!uniqueProjects.Contains(contractID))
                {
                    if (contractID != _ProjectID && _ProjectID.Length > 0)
                        continue;

                    uniqueProjects.Add(contractID);
                }
            } //foreach( DataRow row in dsProjectDefaults.Tables[0].Rows )

            return uniqueProjects;
        }

        // *************************************************************************
        public SortedList GetUniqueProjects()
        // *************************************************************************
        {
            // Rebuilds the project defaults, which clears and refills _MyNotifications, then maps
            // each project ID to the NotificationObject column, which ConvertListToDataSet fills
            // with the project name for project rows. Unlike the private overload it ignores
            // _ProjectID; the SortedList orders the result by ID rather than name, and the first
            // name seen for an ID is kept.
            DataSet dsProjectDefaults = GetProjectDefaultDataSet();

            SortedList uniqueProjects = new SortedList();

            // get unique project IDs from the project-defaults dataset
            foreach (DataRow row in dsProjectDefaults.Tables[0].Rows)
            {
                string contractID = row["ObjectID"].ToString();
                string contractName = row["NotificationObject"].ToString();
                if (!uniqueProjects.ContainsKey(contractID))
                {
                    uniqueProjects.Add(contractID, contractName);
                }
            } //foreach( DataRow row in dsProjectDefaults.Tables[0].Rows )

            return uniqueProjects;
        }


		// *************************************************************************
		private DataSet ConvertListToDataSet(List<Notification> List)
		// *************************************************************************
		{
            // Builds a one-table DataSet from the list; the columns defined here are the schema
            // every view shares, and SomethingTotallyNew clones it for its merged table. Any
            // exception is logged and a DataSet is still returned, without the table if the
            // failure happened before the table was added.
            DataSet dsMyNotification = new DataSet("MyNotifications");

			try
			{
				DataTable dtNotifications = new DataTable("NotificationsTable");
				dtNotifications.Columns.Add("NotificationObject", System.Type.GetType("System.String"));
				dtNotifications.Columns.Add("Event", System.Type.GetType("System.String"));
				dtNotifications.Columns.Add("State", System.Type.GetType("System.Boolean"));
				dtNotifications.Columns.Add("Comment", System.Type.GetType("System.String"));

				dtNotifications.Columns.Add("ObjectID", System.Type.GetType("System.String"));
				dtNotifications.Columns.Add("ObjectType", System.Type.GetType("System.Int32"));
				dtNotifications.Columns.Add("EventType", System.Type.GetType("System.Int32"));
				dtNotifications.Columns.Add("SourceRowID", System.Type.GetType("System.String"));
                dtNotifications.Columns.Add("Inherited", System.Type.GetType("System.Boolean"));

                dtNotifications.Columns.Add("ProjectName", System.Type.GetType("System.String"));
                // IsVirtual is a Boolean column; the 0 and 1 written into it here and in
                // CloneProjectDefaultsForApp are converted to false and true when the row is set.
                dtNotifications.Columns.Add("IsVirtual", System.Type.GetType("System.Boolean"));

                // primary key for the final dataset. No longer required.
                DataColumn[] primaryKeys = new DataColumn[0];
                dtNotifications.PrimaryKey = primaryKeys;

                // With constraints off and no key, duplicate rows never raise an error; repeats
                // are removed by the Select check further down.
                dsMyNotification.EnforceConstraints = false;

				foreach (Notification notification in List)
				{
					// Null entries are skipped without leaving a row.
					if (notification == null)
						continue;

					DataRow		dr = dtNotifications.NewRow();

                    // State comes from SubscriptionState, which the Populate and Create methods
                    // set to false when a matching exclusion exists.
                    dr["State"] = notification.SubscriptionState;
                    dr["NotificationObject"] = GetNotificationObjectDisplayString(notification);
                    // ProjectName gets the same display string as NotificationObject: the project
                    // name for project rows and the application name for application rows.
                    // SomethingTotallyNew overwrites it with the contract name on the rows it
                    // imports.
                    dr["ProjectName"] = GetNotificationObjectDisplayString(notification);
                    dr["Event"] = GetEventDisplayString(notification);
                    dr["ObjectID"] = notification.ObjectID;
                    dr["ObjectType"] = Convert.ToInt32(notification.EventOn);
                    dr["EventType"] = notification.EventType;
                    dr["SourceRowID"] = notification.SourceRowID;
                    dr["Inherited"] = notification.IsInherited;
                    // Rows built from real subscriptions are never virtual; only
                    // CloneProjectDefaultsForApp writes 1.
                    dr["IsVirtual"] = 0;


                    // Item rows keep their stored comment, while global rows get a fixed root
                    // label; for example, a Project_Global notification whose Comment was the
                    // project name shows "Project Root".
                    dr["Comment"] = notification.Comment;
                    if (notification.EventOn == NotificationObject.Project_Global)
                        dr["Comment"] = "Project Root"; 
                    if (notification.EventOn == NotificationObject.Application_Global)
                        dr["Comment"] = "Application Root"; 

                    DataRow[]   dUpdatesRow = null;

                    // look for an item that is already in the table
                    if (dtNotifications.Rows.Count > 0)
                    {
                        // The duplicate key depends on the kind: global rows match on event plus
                        // ObjectID, project items on event plus SourceRowID, and application items
                        // on event plus ObjectID when inherited or event plus SourceRowID
                        // otherwise. Example: a project-global subscription to one event on
                        // project P, held directly and again through a role, builds a filter on
                        // the same EventType and on ObjectID P, so the second one finds the first
                        // and is dropped.
                        string  strFilterCriteria = string.Empty;

                        if (notification.EventOn == NotificationObject.Project_Global 
                            || notification.EventOn == NotificationObject.Application_Global)
                        {
                            strFilterCriteria = string.Format("EventType = {0} AND ObjectID = '{1}'", 
                                                                notification.EventType, notification.ObjectID);
                        }
                        else if (notification.EventOn == NotificationObject.Project_Item)
                        {
                            // For inherited project items SourceRowID is the minor item template
                            // ID, which carries no project, so the same template and event reached
                            // through two projects counts as one row here.
                            strFilterCriteria = string.Format("EventType = {0} AND SourceRowID = '{1}'", 
                                                                notification.EventType, notification.SourceRowID);
                        }

                        if (notification.EventOn == NotificationObject.Application_Item)
                        {
                            if (notification.IsInherited) // Only when the Application Item is inherited from the Project Item
                            {
                                // Keying on ObjectID means that inherited item rows for different
                                // minor items of the same application and event collapse into the
                                // first one added.
                                strFilterCriteria = string.Format("EventType = {0} AND ObjectID = '{1}'",
                                    notification.EventType, notification.ObjectID);
                            }
                            else
                            {
                                strFilterCriteria = string.Format("EventType = {0} AND SourceRowID = '{1}'",
                                    notification.EventType, notification.SourceRowID);
                            }
                        }

                        // Select only sees rows already added, so the check builds up as the loop
                        // goes: whatever reached the table first for a key stays, and list order
                        // decides which row that is. A kind matched by none of the branches leaves
                        // the filter empty, and Select with an empty filter returns every row, so
                        // such a row is kept only while the table is still empty.
                        dUpdatesRow = dtNotifications.Select(strFilterCriteria);
                    }

                    // skip duplicates
                    if (dUpdatesRow == null || dUpdatesRow.Length == 0)
					    dtNotifications.Rows.Add(dr);
				}

				// The table is attached to the set only after all rows are in.
				dsMyNotification.Tables.Add(dtNotifications);
			}
			catch (Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError(ex.ToString());
			}

			return dsMyNotification;
		}

        /// <summary>
        /// Checks the exclusions of a virtual notification
        /// </summary>
        /// <param name="SourceRowID"></param>
        /// <param name="EventSource"></param>
        /// <param name="EventType"></param>
        /// <param name="IsInherited"></param>
        /// <returns></returns>
        private bool IsVirtualExcluded(string SourceRowID, NotificationObject EventSource, int EventType, bool IsInherited)
        {
            // Virtual check: project kinds are routed to the ApplicationID_ and ApplicationItemID_
            // columns, and IsVirtual 1 is added to the filter.
            return IsExcludedInternal(SourceRowID, EventSource, EventType, IsInherited, true);
        }

        private bool IsExcluded(string SourceRowID, NotificationObject EventSource, int EventType, bool IsInherited)
        {
            // Non-virtual check, used by every Populate and Create method for the real
            // subscription rows.
            return IsExcludedInternal(SourceRowID, EventSource, EventType, IsInherited, false);
        }

		// *************************************************************************
        private bool IsExcludedInternal(string SourceRowID, NotificationObject EventSource, int EventType, bool IsInherited, bool IsVirtual)
		// *************************************************************************
		{
			try
			{
				// Picks the exclusion column from the kind and the virtual flag, then asks
				// NotificationExclusions for a record with that column equal to SourceRowID, the
				// same EventSource and EventType, and this person; any match means excluded. The
				// mapping must stay in step with MarkAsExclusion, which writes the records read
				// here. Example: a non-virtual inherited Project_Item with SourceRowID T checks
				// WFMinorItemID_ = T, while a non-inherited one checks ItemRolesID_ = T.
				string		TableField = string.Empty;
				Hashtable	hFilter = new Hashtable(4);

				if(EventSource == NotificationObject.Project_Global && !IsVirtual)
				{
					TableField = "ProjectEmailsID_";
				}

				if(EventSource == NotificationObject.Project_Item && !IsVirtual)
				{
					if(IsInherited)
					{
						TableField = "WFMinorItemID_";
					}
					else
					{
						TableField = "ItemRolesID_";
					}
				}

				if(EventSource == NotificationObject.Application_Global && !IsVirtual)
				{
					TableField = "ApplicationEmailID_";
				}
                
                if (EventSource == NotificationObject.Application_Item && !IsVirtual)
                {
                    TableField = "ApplicationItemEmailID_";
                }

                if (EventSource == NotificationObject.Project_Global && IsVirtual)
                {
                    TableField = "ApplicationID_";
                }

                if (EventSource == NotificationObject.Project_Item && IsVirtual)
                {
                    TableField = "ApplicationItemID_";
                }

				hFilter.Add(TableField, SourceRowID);
				hFilter.Add("EventSource", Convert.ToInt32(EventSource));
				hFilter.Add("EventType", Convert.ToInt32(EventType));
				hFilter.Add("PersonID_", _PersonID);
                
                // Non-virtual checks leave IsVirtual out of the filter rather than asking for 0.
                if (IsVirtual)
                    hFilter.Add("IsVirtual", Convert.ToInt32(IsVirtual));

				ArrayList		eList = (ArrayList)NotificationExclusions.get_All_By_Filter(_Provider, hFilter);
				if(eList != null)
				{
					if(eList.Count > 0)
						return true;
				}
			}
			catch(Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError("MyNotifications::IsExcluded: " + ex.Message);
			}

			// Reached when nothing matched or the lookup threw; in both cases the notification
			// keeps its current state.
			return false;
		}

        // *************************************************************************
        public bool MarkAsExclusion(Notification Notification)
        // *************************************************************************
        {
			// Writes one exclusion record for this person, filling the same column
			// IsExcludedInternal would query for the notification's kind, inherited flag and
			// virtual flag, and returns what Insert(true) reports. Virtual notifications store the
			// application ID or the application item ID together with IsVirtual 1.
			NotificationExclusions nExclusions = new NotificationExclusions(_Provider);

			if(Notification.EventOn == NotificationObject.Project_Global && !Notification.IsVirtual)
			{
				nExclusions.ProjectEmailsID_ = Notification.SourceRowID;
			}

			if(Notification.EventOn == NotificationObject.Project_Item && !Notification.IsVirtual)
			{
				if(Notification.IsInherited)
				{
					nExclusions.WFMinorItemID_ = Notification.SourceRowID;
				}
				else
				{
					nExclusions.ItemRolesID_ = Notification.SourceRowID;
				}
			}

			if(Notification.EventOn == NotificationObject.Application_Global && !Notification.IsVirtual)
			{
				nExclusions.ApplicationEmailID_ = Notification.SourceRowID;
			}

            if (Notification.EventOn == NotificationObject.Application_Item && !Notification.IsVirtual)
            {
                nExclusions.ApplicationItemEmailID_ = Notification.SourceRowID;
            }

            if (Notification.IsVirtual)
            {
                if (Notification.EventOn == NotificationObject.Project_Global)
                    nExclusions.ApplicationID_ = Notification.SourceRowID;
                if (Notification.EventOn == NotificationObject.Project_Item)
                    nExclusions.ApplicationItemID_ = Notification.SourceRowID;

                // IsVirtual 1 is what the virtual branch of IsExcludedInternal filters on when it
                // looks for this record.
                nExclusions.IsVirtual = 1;
            }

			// EventSource stores the kind's integer value, the same conversion IsExcludedInternal
			// uses in its filter, so a record written here is found by that check as long as the
			// column choice agrees too.
			nExclusions.EventSource = Convert.ToInt32(Notification.EventOn);
			nExclusions.EventType = Notification.EventType;
			nExclusions.PersonID_ = _PersonID;

			return ((Relation)nExclusions).Insert(true);
        } // public bool MarkAsExclusion(Notification Notification)

		// *************************************************************************
		public bool RemoveAsExclusion(Notification Notification)
		// *************************************************************************
		{
			// Deletes every exclusion record that matches the notification's column, event and
			// person, and returns the AND of the Delete results, so one failed delete makes the
			// result false. It returns true when nothing matched, and after an exception it
			// returns the value built up so far.
			bool	bStatus = true;
			try
			{
				string		TableField = string.Empty;
				Hashtable	hFilter = new Hashtable(4);

				if(Notification.EventOn == NotificationObject.Project_Global && !Notification.IsVirtual)
				{
					TableField = "ProjectEmailsID_";
				}

				if(Notification.EventOn == NotificationObject.Project_Item && !Notification.IsVirtual)
				{
					if(Notification.IsInherited)
					{
						TableField = "WFMinorItemID_";
					}
					else
					{
						TableField = "ItemRolesID_";
					}
				}

				if(Notification.EventOn == NotificationObject.Application_Global)
				{
					TableField = "ApplicationEmailID_";
				}
                
                if (Notification.EventOn == NotificationObject.Application_Item)
                {
                    TableField = "ApplicationItemEmailID_";
                }
                

                if (Notification.IsVirtual)
                {
                    if (Notification.EventOn == NotificationObject.Project_Global)
                        TableField = "ApplicationID_";
                    if (Notification.EventOn == NotificationObject.Project_Item)
                        TableField = "ApplicationItemID_";

                    hFilter.Add("IsVirtual", 1);
                }
				hFilter.Add(TableField, Notification.SourceRowID);
				hFilter.Add("EventSource", Convert.ToInt32(Notification.EventOn));
				hFilter.Add("EventType", Convert.ToInt32(Notification.EventType));
				hFilter.Add("PersonID_", _PersonID);

				ArrayList		eList = (ArrayList)NotificationExclusions.get_All_By_Filter ( _Provider , hFilter);
				if(eList != null)
				{
					if(eList.Count > 0)
					{
						foreach( object item in eList)
						{
							NotificationExclusions	ex = item as NotificationExclusions;
							if ( ex == null ) 
								continue;

							// Each Delete(true) result is ANDed in, so the loop goes on after a
							// failure and still reports it at the end.
							bStatus &= ((Relation)ex).Delete(true);
						}
					}
				}
			}
			catch(Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError("MyNotifications::RemoveAsExclusion: " + ex.Message);
			}

			return bStatus;
		}

		// *************************************************************************
		private string GetSubscriberID(bool BasedOnRole, string RoleID, string PersonID)
		// *************************************************************************
		{
			// Looks up the subscriber record for either a role or a person, chosen by BasedOnRole;
			// the other argument is ignored. Exactly one match is required, so no match and
			// several matches both give an empty string, which callers treat as "no subscriber".
			string						SubscriberID = string.Empty;
			Hashtable					filter = new Hashtable ( 1 );

			if(BasedOnRole)
			{
				filter.Add("RoleID_", RoleID);
			}
			else
			{
				filter.Add("PersonID_", PersonID);
			}

			ArrayList list = null;
			list = (ArrayList)_Subscribers.get_By_Filter ( _Provider , filter );
			if ( list == null || list.Count != 1 )
				return SubscriberID;

			_Subscribers		sub = list[0] as _Subscribers;
			if ( sub == null )
				return SubscriberID;

			SubscriberID = sub.SubscriberID;
			return SubscriberID;
		}

		// *************************************************************************
		private void GetExplicitApplicationNotifications()
		// *************************************************************************
		{
			// Always return the end user's notification - Limitation: We can only show local (new schema) notifications
			string SID = GetSubscriberID(false, string.Empty, PersonID );
			// Without exactly one subscriber record for the person, neither the application-wide
			// pass nor the item pass runs.
			if ( SID == null || SID.Length == 0 ) 
				return;

			Hashtable				filter = new Hashtable();
			filter.Add( "SubscriberID_", SID );

			// now get those app emails, they tell us about global emails
			ArrayList appEmails = null;
			// Application email rows carry application-wide subscriptions, with one event bitmask
			// per row.
			appEmails = (ArrayList)_ApplicationEmails.get_By_Filter ( _Provider , filter );
			if ( appEmails != null && appEmails.Count > 0 )
			{
				PopulateApplicationNotifications(appEmails, SubscriptionMethod.Direct);
			}

			// now lets enagage on app-item emails -- to support per item subscriptions
            DataSet dsItems = GetApplicationMajorItems(SID);
			// The subscribed major items drive the per-item notifications;
			// PopulateApplicationItemNotifications expands each one into its minor items.
			PopulateApplicationItemNotifications(dsItems, SID, SubscriptionMethod.Direct);
		}

        private DataSet GetApplicationMajorItems(string subscriberID)
        {
            // Joins application item emails to their application items and keeps the rows for this
            // subscriber whose item has DATAWFTYPE 2 and MAJORMINORTYPE 1, the same values the
            // project-side ItemRole queries in this class use for major items.
            string sql = @"SELECT * FROM AMS_APPLICATIONITEMEMAILS A, AMS_APPLICATIONITEM AI WHERE SUBSCRIBERID_='{0}' AND A.APPLICATIONITEMID_ = AI.APPLICATIONITEMID AND AI.DATAWFTYPE = 2 AND AI.MAJORMINORTYPE = 1";
            DataSet ds = new DataSet();

            try
            {
                // Single quotes in the ID are doubled before it goes into the SQL literal, and
                // null becomes empty. On any failure the exception is swallowed and the new
                // DataSet, which has no table, is returned.
                sql = string.Format(sql, (subscriberID ?? string.Empty).Replace("'", "''"));
                ds = _Provider.ExecuteDataset(CommandType.Text, sql);
            }
            catch (Exception)
            {
            }

            return ds;
        }

		// *************************************************************************
        private void GetRoleInheritedApplicationNotifications()
		// *************************************************************************
		{
			try
			{
				// For each role the person holds, the role's subscriber ID drives the same two
				// passes as the explicit method, tagged Inherited_Via_Role. An exception on any
				// role is logged and ends the loop, so later roles are not read.
				ArrayList ownedRoles = GetRolesPersonBelongsTo();
				if ( ownedRoles.Count == 0 )
					return;

				ArrayList					list = new ArrayList();
				Hashtable					filter = new Hashtable(1);

				for(int i = 0; i < ownedRoles.Count; i++)
				{
					filter.Clear();
					AMSBusinessLayer.Role role = new AMSBusinessLayer.Role( _Provider , ownedRoles[i].ToString() );
					string InheritedViaRoleLabel = string.Format(Language.GetString("Notification_Inherited_Role"), role.RoleName);

					string roleSubscriberID = GetSubscriberID(true, ownedRoles[i].ToString(), string.Empty);
					if (string.IsNullOrEmpty(roleSubscriberID))
					{
						// A role without exactly one subscriber record is still queried, using the
						// text of Guid.Empty as its subscriber ID.
						Guid g = Guid.Empty;
						roleSubscriberID = g.ToString();
					}
					filter.Add("SubscriberID_", roleSubscriberID);

					list	= (ArrayList)_ApplicationEmails.get_By_Filter ( _Provider , filter );
					if( list != null && list.Count > 0 )
					{
						PopulateApplicationNotifications(list, SubscriptionMethod.Inherited_Via_Role);
					}

                    // Item subscriptions for the role are read with the same subscriber ID,
                    // including the Guid.Empty text when the role had none.
                    DataSet dsItems = GetApplicationMajorItems(roleSubscriberID);
                    PopulateApplicationItemNotifications(dsItems, roleSubscriberID, SubscriptionMethod.Inherited_Via_Role);
				}
			}
			catch(Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError("MyNotifications::GetRoleInheritedApplicationNotifications:" + ex.Message);
			}
		} // GetRoleInheritedApplicationNotifications()

		// *************************************************************************
		private void GetGroupInheritedApplicationNotifications()
		// *************************************************************************
		{
			// Group inheritance needs a directory identity: without a distinguished name the
			// person cannot be matched to directory groups, so nothing is added.
			AMSBusinessLayer.Person Me = new AMSBusinessLayer.Person(_Provider, _PersonID);
			if (Me.DistinguishedName == null || Me.DistinguishedName.Length == 0)
				return;

			string DirectoryServiceID = Me.DirectoryServiceID;

			// wfm groups that might want me
			SortedList roles = GetGroupsGettingNotifications(DirectoryServiceID, true);
			// Only directory groups that hold at least one application subscription remain; when
			// none do, the directory is not asked for the person's memberships at all.
			if(roles.Count == 0)
				return;

			// The person's own memberships come from LDAP; each one is then looked up in the
			// trimmed list, whose keys compare without regard to case.
			string [] strMyGroups = GetUserGroups(DirectoryServiceID, Me.DistinguishedName);

			Hashtable	filter = new Hashtable(1);
			ArrayList	list = new ArrayList();

			string		InheritedViaGroupLabel = string.Empty;
			foreach(object group in strMyGroups)
			{
				list = new ArrayList();
				if(roles.ContainsKey(group))
				{
                    // A group's value in the list is the ID of the group's own person record, so
                    // its subscriber ID is found through the person branch of GetSubscriberID.
                    string subscriberID = GetSubscriberID(false, string.Empty, roles[group].ToString());
                    if (string.IsNullOrEmpty(subscriberID))
                    {
                        Guid g = Guid.Empty;
                        subscriberID = g.ToString();
                    }

                    filter.Clear();
                    filter.Add("SubscriberID_", subscriberID);
					InheritedViaGroupLabel = string.Format(Language.GetString("Notification_Inherited_Group"), GetFriendlyGroupName(roles[group].ToString()));

					list = (ArrayList)_ApplicationEmails.get_By_Filter ( _Provider , filter );
					if(list != null && list.Count > 0)
					{
						PopulateApplicationNotifications(list, SubscriptionMethod.Inherited_Via_Group);
					}

                    DataSet dsItems = GetApplicationMajorItems(subscriberID);
                    PopulateApplicationItemNotifications(dsItems, subscriberID, SubscriptionMethod.Inherited_Via_Group);
				}
			}
		}

		// *************************************************************************
		private void GetExplicitProjectNotifications()
		// *************************************************************************
		{
			// Two sources for the person: ProjectEmails rows under PersonID_ give project-wide
			// subscriptions, and ItemRole rows with MajorMinorType 1 and DataWFType 2 give item
			// subscriptions that PopulateItemNotifications expands into minor items.
			Hashtable					filter = new Hashtable(1);
			filter.Add("PersonID_",_PersonID); 

			ArrayList list = null;
			list = (ArrayList)ProjectEmails.get_All_By_Filter (  _Provider, filter ) ;

			if(list != null && list.Count > 0)
			{
				PopulateProjectNotifications(list, SubscriptionMethod.Direct);
			}

			// A new table avoids adding PersonID_ a second time, which Hashtable.Add would reject
			// with an exception.
			filter = new Hashtable( 3 );
			filter.Add( "PersonID_",_PersonID ); 
			filter.Add( "MajorMinorType","1" ); 
			filter.Add( "DataWFType","2" ); 

			list = null;
			list = (ArrayList)AMSBusinessLayer.ItemRole.get_All_By_Filter(  _Provider , filter ) ;

			if(list != null && list.Count > 0)
			{
				PopulateItemNotifications(list, SubscriptionMethod.Direct);
			}
		}

		// *************************************************************************
		private void GetRoleInheritedProjectNotifications()
		// *************************************************************************
		{
			try
			{
				// For each role the person holds, project emails are matched on RoleID_ and item
				// roles on RoleID, and both results are tagged Inherited_Via_Role. An exception on
				// any role is logged and ends the loop.
				ArrayList	ownedRoles = GetRolesPersonBelongsTo();
				if ( ownedRoles.Count == 0 )
					return;

				ArrayList					list = new ArrayList();
				Hashtable					filter = new Hashtable(1);
				for(int i = 0; i < ownedRoles.Count; i++)
				{
					filter.Clear();
					AMSBusinessLayer.Role role = new AMSBusinessLayer.Role( _Provider , ownedRoles[i].ToString() );
					string InheritedViaRoleLabel = string.Format(Language.GetString("Notification_Inherited_Role"),role.RoleName);

					filter.Add( "RoleID_", ownedRoles[i].ToString() );

					list	= (ArrayList)ProjectEmails.get_All_By_Filter (  _Provider, filter );
					if(list != null && list.Count > 0)
					{
						PopulateProjectNotifications(list, SubscriptionMethod.Inherited_Via_Role);
					}

					filter.Clear();
					filter.Add( "RoleID", ownedRoles[i].ToString() );
					filter.Add( "MajorMinorType","1" ); 
					filter.Add( "DataWFType","2" ); 

					list	= (ArrayList)AMSBusinessLayer.ItemRole.get_All_By_Filter(  _Provider, filter );
					if(list != null && list.Count > 0)
					{
						PopulateItemNotifications(list, SubscriptionMethod.Inherited_Via_Role);
					}
				}
			}
			catch(Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError("MyNotifications::GetRoleInheritedProjectNotifications:" + ex.Message);
			}
		}

		// *************************************************************************
		private void GetGroupInheritedProjectNotifications()
		// *************************************************************************
		{
            // Same shape as the application group pass, but groups are trimmed by project emails
            // or item roles, and the group's ID is used directly as PersonID_ rather than going
            // through a subscriber record.
            AMSBusinessLayer.Person Me = new AMSBusinessLayer.Person(_Provider, _PersonID);
			if (Me.DistinguishedName == null || Me.DistinguishedName.Length == 0)
				return;

			string DirectoryServiceID = Me.DirectoryServiceID;

			// wfm groups that might want me
			SortedList groups = GetGroupsGettingNotifications(DirectoryServiceID, false);
			if(groups.Count == 0)
				return;

			string [] strMyGroups = GetUserGroups(DirectoryServiceID, Me.DistinguishedName);
			Hashtable					filter = new Hashtable( 1 );

			ArrayList					list = new ArrayList();

			string						InheritedViaGroupLabel = string.Empty;
			foreach(object group in strMyGroups)
			{
                list = new ArrayList();

				if(groups.ContainsKey(group))
				{
					filter.Clear();
					filter.Add("PersonID_", groups[group].ToString());
					InheritedViaGroupLabel = string.Format(Language.GetString("Notification_Inherited_Group"),
						GetFriendlyGroupName(groups[group].ToString()));

					list = (ArrayList)AdminStudio.Data.RelationalObjects.ProjectEmails.get_All_By_Filter ( _Provider , filter );
					if(list != null && list.Count > 0)
					{
						PopulateProjectNotifications(list, SubscriptionMethod.Inherited_Via_Group);
					}

					filter.Clear();
					filter.Add("PersonID_", groups[group].ToString());
					filter.Add( "MajorMinorType","1" ); 
					filter.Add( "DataWFType","2" ); 

					list = (ArrayList)AMSBusinessLayer.ItemRole.get_All_By_Filter ( _Provider , filter );
					if(list != null && list.Count > 0)
					{
						PopulateItemNotifications(list, SubscriptionMethod.Inherited_Via_Group);
					}
				}
			}
		}

		// *************************************************************************
		private ArrayList GetRolesPersonBelongsTo()
		// *************************************************************************
		{
			// Returns the Person's Roles list as it is; a failure while loading is logged and
			// gives an empty list, which makes both role passes return at once.
			ArrayList		roles = new ArrayList();
			try 
			{
                AMSBusinessLayer.Person person = new AMSBusinessLayer.Person(_Provider, _PersonID);
				roles = person.Roles;
			}
			catch (Exception	ex)
			{
				((TraceLog)WebTrace.Instance).LogError("MyNotifications::GetRolesPersonBelongsTo:" + ex.Message);
			}

			return roles;
		}

		// *************************************************************************
		private SortedList GetGroupsGettingNotifications(string DirectoryServiceID, bool ApplicationBased)
		// *************************************************************************
		// call global, and trim that list to ones with firstnotis
		// call me back for matching that list
		{
            // Starts from every group the directory service knows and keeps only those holding a
            // subscription of the requested side, so the later membership loop matches against
            // fewer groups.
            SortedList allGroups = AMSBusinessLayer.PersonManager.GetDirectoryServiceGroups(_Provider, DirectoryServiceID);

			if(ApplicationBased)
			{
                allGroups = TrimGroupsListBasedOnApps(allGroups);
			}
			else
			{
                allGroups = TrimGroupsList(allGroups);
			}

			return allGroups;
		}

		// *************************************************************************
		private string[] GetUserGroups(string DirectoryServiceID, string DistinguishedName)
		// *************************************************************************
		{
            // Opens an LDAP helper over the person's directory service connection and returns the
            // groups it reports for the distinguished name.
            AMSBusinessLayer.LdapUtil ldapUtil = new AMSBusinessLayer.LdapUtil(new AMSBusinessLayer.DirectoryServiceConnection(_Provider, DirectoryServiceID));
            return ldapUtil.GetUserGroups(DistinguishedName);
		}

		// *************************************************************************
		private string GetFriendlyGroupName(string GroupID)
		// *************************************************************************
		{
            // Groups are stored as Person records; the extended name is preferred, with the plain
            // user name as the fallback when it is null or empty.
            AMSBusinessLayer.Person group = new AMSBusinessLayer.Person(_Provider, GroupID);
			if(group == null)
				return string.Empty;
			if(group.UserNameEx == null || group.UserNameEx.Length == 0)
				return group.UserName;
			else
				return group.UserNameEx;
		}

		// *************************************************************************
		private SortedList TrimGroupsList(SortedList ListOfGroupsInWFM)
		// *************************************************************************
		{
			// Builds a case-insensitive list of the groups whose ID has any ProjectEmails row or
			// any ItemRole row under PersonID_. Keys and values are copied unchanged, so the
			// result is a subset of the input.
			SortedList FirstNotiGrps = new SortedList(StringComparer.CurrentCultureIgnoreCase);
			Hashtable filter		 = new Hashtable(1);

            for (int i = 0; i < ListOfGroupsInWFM.Count; i++)
            {
                filter.Clear();
                String key = ListOfGroupsInWFM.GetKey(i).ToString();
                // The group's value, not its key, is the ID used as PersonID_ in both queries.
                filter.Add("PersonID_", ListOfGroupsInWFM[key]);

                // check for first notis matching ldap list
                ArrayList list = (ArrayList)AdminStudio.Data.RelationalObjects.ProjectEmails.get_All_By_Filter(_Provider, filter);
                if (list.Count > 0 && !FirstNotiGrps.Contains(key))
                {
                    // we honor first noti here
                    FirstNotiGrps.Add(key, ListOfGroupsInWFM[key]);
                }

                list = (ArrayList)AMSBusinessLayer.ItemRole.get_All_By_Filter(_Provider, filter);

                if (list.Count > 0 && !FirstNotiGrps.Contains(key))
                {
                    // we honor first noti here
                    FirstNotiGrps.Add(key, ListOfGroupsInWFM[key]);
                }
            }

			return FirstNotiGrps;
		}

		// *************************************************************************
		private SortedList TrimGroupsListBasedOnApps(SortedList ListOfGroupsInWFM)
		// *************************************************************************
		{
			// The same trim for the application side: each group's subscriber ID, or the
			// Guid.Empty text when it has none, is checked against application emails and then
			// application item emails, and the group is kept if either returns rows. The Contains
			// checks stop a group with both kinds from being added twice, which SortedList.Add
			// would reject.
			SortedList FirstNotiGrps = new SortedList(StringComparer.CurrentCultureIgnoreCase);
			Hashtable filter		 = new Hashtable(1);

            for (int i = 0; i < ListOfGroupsInWFM.Count; i++)
            {
                filter.Clear();

                String key = ListOfGroupsInWFM.GetKey(i).ToString();
                string subscriberID = GetSubscriberID(false, string.Empty, ListOfGroupsInWFM[key].ToString());
                if (string.IsNullOrEmpty(subscriberID))
                {
                    Guid g = Guid.Empty;
                    subscriberID = g.ToString();
                }

                filter.Add("SubscriberID_", subscriberID);

                // check for first notis matching ldap list
                ArrayList list = (ArrayList)_ApplicationEmails.get_By_Filter ( _Provider , filter );
                if (list.Count > 0 && !FirstNotiGrps.Contains(key))
                {
                    // we honor first noti here
                    FirstNotiGrps.Add(key, ListOfGroupsInWFM[key]);
                }
                list = (ArrayList)_ApplicationItemEmails.get_All_ByFilter ( _Provider , filter );
                if (list.Count > 0 && !FirstNotiGrps.Contains(key))
                {
                    // we honor first noti here
                    FirstNotiGrps.Add(key, ListOfGroupsInWFM[key]);
                }
            }
			return FirstNotiGrps;
		}

		// *************************************************************************
        private void PopulateApplicationNotifications(ArrayList LocalList, SubscriptionMethod Method)
		// *************************************************************************
		{
			// Each application email row with a positive EventType bitmask becomes one enabled
			// Application_Global notification per event it holds. For example, with the five flags
			// in aEventTypeList, a row whose EventType combines two of them yields two
			// notifications that share the row's ApplicationEmailID as SourceRowID and exclusion
			// key.
			Notification notification = null;
			for(int i = 0; i < LocalList.Count; i++)
			{
				_ApplicationEmails		appEmails = LocalList[i] as _ApplicationEmails;
				if ( appEmails == null ) 
					continue;
				// Rows with EventType zero or less hold no events and are skipped;
				// GetSubscriptionEvents would return none for them anyway.
				if ( appEmails.EventType <= 0 ) 
					continue;

				// figure out where to place checks in UI, but don't place more than once
				ArrayList eventList = GetSubscriptionEvents( appEmails.EventType );

				// go thr. the fields, be prepared to add more 
				for( int ie = 0; ie < eventList.Count; ie++ )
				{
					// GetSubscriptionEvents only returns members of aEventTypeList, and each of
					// them has a case here, so every pass through the switch assigns a new
					// notification.
					switch( (int)eventList[ie] )
					{
						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.AppStatusChanged ): //1
                            notification = new Notification(NotificationObject.Application_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.AppStatusChanged), appEmails.ApplicationID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.AppSubmission ): //2
                            notification = new Notification(NotificationObject.Application_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.AppSubmission), appEmails.ApplicationID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.IssueRespond ): //4
                            notification = new Notification(NotificationObject.Application_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.IssueRespond), appEmails.ApplicationID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.IssueSubmission ): //8
                            notification = new Notification(NotificationObject.Application_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.IssueSubmission), appEmails.ApplicationID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.SLABroken ): //16
                            notification = new Notification(NotificationObject.Application_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.SLABroken), appEmails.ApplicationID_, true);
							break;

						// case 3 is skipped
					}

                    //check if notification has been excluded
                    if (IsExcluded(appEmails.ApplicationEmailID, NotificationObject.Application_Global, notification.EventType, notification.IsInherited))
                    {
                        // An exclusion recorded against this email row and event keeps the
                        // notification in the list, but with its state false.
                        notification.SubscriptionState  = false;
                    }

                    notification.SourceRowID = appEmails.ApplicationEmailID;
                    notification.SubscriptionMethod = Method;
                    // The comment is the application name, which ConvertListToDataSet later
                    // replaces with "Application Root" for these global rows.
                    notification.Comment = GetNotificationObjectDisplayString(notification);
                    _MyNotifications.Add(notification);
				} // for( int ie = 0; ie < eventList.Count; ie++ )
			} // for ( int i = 0; i < LocalList.Count; i++ )
		} // void PopulateApplicationNotifications(ArrayList LocalList)

        // *************************************************************************
        private void PopulateApplicationItemNotifications(DataSet dsMajorItems, string SubscriberID, SubscriptionMethod Method)
        // *************************************************************************
        {
            // For every subscribed application major item, the minor items under it are found, and
            // each one is emitted either from its own subscription row or, when the major item
            // carries events, as an inherited copy of the major item's flags. An empty table means
            // no subscribed major items, and nothing is added.
            DataRowCollection rows = dsMajorItems.Tables[0].Rows;
            if (rows == null || rows.Count == 0)
                return;

            // for each application major item entry in this table
            foreach (DataRow row in rows)
            {
                string MajorItemID = row["ApplicationItemID_"].ToString();
                string AppID = row["ApplicationID"].ToString();
                string MajorAppEmailID = row["ApplicationItemEmailID"].ToString();
                // The minor items are the application items whose PARENTID is this row's
                // ApplicationItemID_, keyed by template ID, so each template appears once per
                // major item.
                Hashtable minorItems = GetDefaultMinorItemNotificationsForApp(MajorItemID);

                // A positive EventType on the major row makes its flags spread to minors that have
                // no subscription of their own; zero or less means only minors with their own rows
                // appear.
                object obj = row["EventType"];
                if ( obj != null )
                {
                    // loop through all minors -- at this level, all minors are perculating subscriptions to the person
                    // we have in the filter
                    if (Convert.ToInt32(obj) > 0)
                    {
                        foreach (System.Collections.DictionaryEntry de in minorItems)
                        {
                            WFMinorItemTpl minorItem = de.Value as WFMinorItemTpl;
                            if (minorItem == null)
                                continue;

                            // if the entry is available in the application item email table, then we don't need to do anything besides
                            // adding the minor item for the list -- because there are enough logic in the PopulateAppItemNotificationEx
                            // to deal with the application item email entries stuff
                            AMSBusinessLayer.ApplicationItemEmail  appItemEmail = null;
                            if (ApplicationMinorItemAppearsInTable(minorItem.WFMinorItemID, AppID, SubscriberID, out appItemEmail))
                            {
                                // A minor with its own subscription row for this subscriber is
                                // shown from that row's flags and is not treated as inherited.
                                PopulateAppItemNotificationEx(appItemEmail, Method, AppID);
                            }
                            else // creat and populate a new object
                            {
                                // Otherwise the major item's email row is loaded by ID and its
                                // flags are copied to the minor as inherited notifications.
                                AMSBusinessLayer.ApplicationItemEmail parentAppItemEmail = AMSBusinessLayer.ApplicationItemEmail.GetInstance(_Provider, MajorAppEmailID);
                                CreateAppItemNotificationEx (parentAppItemEmail, minorItem.WFMinorItemID, Method, AppID);
                            }
                        }
                    }
                    else 
                    {
                        // loop through all minors -- at this level, all minors are perculating subscriptions to the person
                        // we have in the filter.  only keep existing ones!
                        foreach (System.Collections.DictionaryEntry de in minorItems)
                        {
                            WFMinorItemTpl minorItem = de.Value as WFMinorItemTpl;
                            if (minorItem == null)
                                continue;

                            AMSBusinessLayer.ApplicationItemEmail appItemEmail = null;
                            if (ApplicationMinorItemAppearsInTable(minorItem.WFMinorItemID, AppID, SubscriberID, out appItemEmail))
                            {
                                PopulateAppItemNotificationEx(appItemEmail, Method, AppID);
                            }
                        }
                    }
                }
            } // foreach( DataRow row in rows )

           
        } // void PopulateApplicationItemNotifications(DataSet dsMajorItems)

        // *************************************************************************
        private void CreateAppItemNotificationEx (AMSBusinessLayer.ApplicationItemEmail MajorItem, string MinorItemID, SubscriptionMethod Method, string ApplicationID)
        // *************************************************************************
        {
            // Emits up to four inherited Application_Item notifications, one per enabled flag on
            // the major item's email row, after checking that the application has exactly one
            // minor item for the template under this major item. The minor's own item is used only
            // for the display text; SourceRowID and the exclusion key are the major item's email
            // row, so excluding one event applies to every minor inherited from that major item.
            Notification	notification = null;

            // We nned to find the app item ID for this
            Hashtable filter = new Hashtable();
            filter.Add("ApplicationID", ApplicationID);
            filter.Add("ItemID", MinorItemID);
            filter.Add("MajorMinorType", "2");
            filter.Add("DataWFType", "2");
            filter.Add("ParentID", MajorItem.ApplicationItemID_);

            ArrayList appItems = (ArrayList)AdminStudio.Data.RelationalObjects.AMS_ApplicationItem.get_All_By_Filter(_Provider, filter);
            // No match and several matches both stop here with nothing added.
            if (appItems == null || appItems.Count != 1)
                return;

            string appItemID = (appItems[0] as AdminStudio.Data.RelationalObjects.AMS_ApplicationItem).ApplicationItemID;

            // The display text is worked out once and shared by all four notifications.
            string strDisplayString = GetAppItemDisplayString(appItemID);


            if (MajorItem.NotifyOnEdited)
            {
                // NotifyOnEdited maps to WFEdited, NotifyOnInitiated to WFAdvance,
                // NotifyOnRolledBack to WFRollback and NotifyOnCompleted to WFCompleted;
                // GetEventDisplayString and RemoveAppItemExclusionEx use the same WFType values
                // for item rows.
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFEdited, 
                                                            ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.SourceRowID = MajorItem.ApplicationItemEmailID;
                // IsInherited is set before the exclusion check and before conversion; for
                // Application_Item the exclusion column is ApplicationItemEmailID_ either way, but
                // ConvertListToDataSet keys inherited rows on ObjectID instead of SourceRowID.
                notification.IsInherited = true;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MajorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MajorItem.NotifyOnInitiated)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFAdvance, ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.IsInherited = true;
                notification.SourceRowID = MajorItem.ApplicationItemEmailID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MajorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MajorItem.NotifyOnRolledBack)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFRollback, 
                                                ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.IsInherited = true;
                notification.SourceRowID = MajorItem.ApplicationItemEmailID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MajorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MajorItem.NotifyOnCompleted)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFCompleted, 
                                                ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.IsInherited = true;
                notification.SourceRowID = MajorItem.ApplicationItemEmailID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MajorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }
                _MyNotifications.Add(notification);
            }

        } // private void CreateAppItemNotificationEx(AMSBusinessLayer.ApplicationItemEmail MajorItem, ...)


        // ****************************************************************************
        private void PopulateAppItemNotificationEx(AMSBusinessLayer.ApplicationItemEmail MinorItem, SubscriptionMethod Method, string ApplicationID)
        // ****************************************************************************
        {
            // The same four flag checks, made on a minor item's own email row: SourceRowID and the
            // exclusion key are that row's ID, and IsInherited is not set here, unlike
            // CreateAppItemNotificationEx. The display text is the template description for the
            // row's application item, or the raw ID when that item is missing.
            Notification notification = null;

            string strDisplayString = GetAppItemDisplayString(MinorItem.ApplicationItemID_);
            if (MinorItem.NotifyOnEdited)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFEdited, 
                                                ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.SourceRowID = MinorItem.ApplicationItemEmailID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MinorItem.NotifyOnInitiated)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFAdvance, 
                                                ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.Comment = strDisplayString;
                notification.SourceRowID = MinorItem.ApplicationItemEmailID;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MinorItem.NotifyOnRolledBack)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFRollback, 
                                                ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.Comment = strDisplayString;
                notification.SourceRowID = MinorItem.ApplicationItemEmailID;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MinorItem.NotifyOnCompleted)
            {
                notification = new Notification(NotificationObject.Application_Item, (int)AMS_ENUM.WFType.WFCompleted, 
                                                ApplicationID, true);
                notification.SubscriptionMethod = Method;
                notification.Comment = strDisplayString;
                notification.SourceRowID = MinorItem.ApplicationItemEmailID;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ApplicationItemEmailID, NotificationObject.Application_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }
        } // private void PopulateAppItemNotificationEx(AMSBusinessLayer.ApplicationItemEmail MinorItem, SubscriptionMethod Method, string ApplicationID)

        // *************************************************************************
        private bool ApplicationMinorItemAppearsInTable(string MinorItemID, string ApplicationID, string SubscriberID, out AMSBusinessLayer.ApplicationItemEmail MinorItem)
        // *************************************************************************
		{
            // Two-step lookup: first the application's single minor item for the template
            // (MajorMinorType 2, DataWFType 2), then that item's email row for the subscriber. It
            // returns true only when both exist, and the out value is null whenever it returns
            // false.
            Hashtable filter = new Hashtable();
            filter.Add("ItemId", MinorItemID);
            filter.Add("DataWFType", "2");
            filter.Add("MajorMinorType", "2");
            filter.Add("ApplicationID", ApplicationID);

            ArrayList minorAppItems = (ArrayList)AdminStudio.Data.RelationalObjects.AMS_ApplicationItem.get_All_By_Filter(_Provider, filter);
            if (minorAppItems == null || minorAppItems.Count != 1)
            {
                MinorItem = null;
                return false;
            }

            string ApplicationItemID = (minorAppItems[0] as AdminStudio.Data.RelationalObjects.AMS_ApplicationItem).ApplicationItemID;

            filter.Clear();
            // The subscriber is part of this lookup, so a minor subscribed only by another
            // subscriber counts as absent, and the caller falls back to the major item's inherited
            // flags.
            MinorItem = AMSBusinessLayer.ApplicationItemEmail.get_Instance_For_Subscriber(_Provider, ApplicationItemID, SubscriberID);

            if (MinorItem == null)
                return false;

            return true;
		}

		// *************************************************************************
        private void PopulateProjectNotifications(ArrayList LocalList, SubscriptionMethod Method)
		// *************************************************************************
		{
			// Project counterpart of PopulateApplicationNotifications: each ProjectEmails row with
			// a positive bitmask gives one enabled Project_Global notification per event on the
			// row's ContractID_, with ProjectEmailsID as both SourceRowID and exclusion key, and
			// the project name as its comment.
			Notification notification = null;
			for(int i = 0; i < LocalList.Count; i++)
			{
				ProjectEmails	projectEmails = LocalList[i] as ProjectEmails;
				if ( projectEmails == null ) 
					continue;
				if ( projectEmails.EventType <= 0 ) 
					continue;

				// figure out where to place checks in UI, but don't place more than once
				ArrayList eventList = GetSubscriptionEvents( projectEmails.EventType );
				// go thr. the fields, be prepared to add more 

				// find fields that are o n, and check off the UI ones
				for( int ie = 0; ie < eventList.Count; ie++ )
				{
					switch( (int)eventList[ie] )
					{
						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.AppStatusChanged ): //1
                            notification = new Notification(NotificationObject.Project_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.AppStatusChanged), projectEmails.ContractID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.AppSubmission ): //2
                            notification = new Notification(NotificationObject.Project_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.AppSubmission), projectEmails.ContractID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.IssueRespond ): //4
                            notification = new Notification(NotificationObject.Project_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.IssueRespond), projectEmails.ContractID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.IssueSubmission ): //8
                            notification = new Notification(NotificationObject.Project_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.IssueSubmission), projectEmails.ContractID_, true);
							break;

						case ( (int)AdminStudio.Global.AMS_ENUM.EventTypeID.SLABroken ): //16
                            notification = new Notification(NotificationObject.Project_Global, Convert.ToInt32(AMS_ENUM.EventTypeID.SLABroken), projectEmails.ContractID_, true);
							break;

						// case 3 is skipped
					}

                    //check if notification has been excluded
                    if (IsExcluded(projectEmails.ProjectEmailsID, NotificationObject.Project_Global, notification.EventType, notification.IsInherited))
                    {
                        notification.SubscriptionState = false;
                    }

                    notification.SourceRowID = projectEmails.ProjectEmailsID;
                    notification.SubscriptionMethod = Method;
                    notification.Comment = GetNotificationObjectDisplayString(notification);
                    _MyNotifications.Add(notification);
				} // for( int ie = 0; ie < eventList.Count; ie++ )
			} // for ( int i = 0; i < LocalList.Count; i++ )
		}

		// *************************************************************************
        private void PopulateItemNotifications(ArrayList LocalList, SubscriptionMethod Method)
		// *************************************************************************
		{
            // For each major ItemRole, the template's minor items are listed. When the major
            // carries events, minors without their own ItemRole in the same project inherit its
            // flags and minors with one use their own; when it carries none, only minors with
            // their own ItemRole are shown.
            for (int i = 0; i < LocalList.Count; i++)
            {
                AMSBusinessLayer.ItemRole MajorItem = LocalList[i] as AMSBusinessLayer.ItemRole;

                // do i need to populate any defaults?
                Hashtable minorItems = GetDefaultMinorItemNotifications(MajorItem, Method);

                if (MajorItem.EventType > 0)
                {
                    // loop through all minors -- at this level, all minors are perculating subscriptions to the person
                    // we have in the filter
                    foreach (System.Collections.DictionaryEntry de in minorItems)
                    {
                        WFMinorItemTpl minorItem = de.Value as WFMinorItemTpl;
                        if (minorItem == null)
                            continue;

                        // if the entry is available in the item role table, then we don't need to do anything besides
                        // adding the minor item for the list
                        AMSBusinessLayer.ItemRole itemRole = null;
                        // MinorAppearsInTable matches on the template and the project only, with
                        // no person or role in its filter.
                        if (MinorAppearsInTable(minorItem.WFMinorItemID, MajorItem.ContractID, out itemRole))
                        {
                            PopulateItemNotificationEx(itemRole, Method);
                        }
                        else // creat and populate a new object
                        {
                            // The inherited copy takes the major item's flags and uses the
                            // template ID as its source row.
                            CreateItemNotificationEx(MajorItem, minorItem.WFMinorItemID, Method);
                        }
                    }
                }
                else
                {
                    // loop through all minors -- at this level, all minors are perculating subscriptions to the person
                    // we have in the filter.  only keep existing ones!
                    foreach (System.Collections.DictionaryEntry de in minorItems)
                    {
                        WFMinorItemTpl minorItem = de.Value as WFMinorItemTpl;
                        if (minorItem == null)
                            continue;

                        AMSBusinessLayer.ItemRole itemRole = null;
                        if (MinorAppearsInTable(minorItem.WFMinorItemID, MajorItem.ContractID, out itemRole))
                        {
                            PopulateItemNotificationEx(itemRole, Method);
                        }
                    }
                }
            }
		} // void PopulateItemNotifications
        // *************************************************************************
        private void CreateItemNotificationEx (AMSBusinessLayer.ItemRole MajorItem, string MinorItemID, SubscriptionMethod Method)
        // *************************************************************************
        {
            // Emits inherited Project_Item notifications from the major ItemRole's flags for one
            // minor template. SourceRowID is the template ID, which is why exclusions for these
            // rows use the WFMinorItemID_ column, and why CloneProjectDefaultsForApp can read
            // SourceRowID as a template ID when it maps defaults to application items.
            Notification	notification = null;
            string          strDisplayString = GetItemDisplayStringFromTemplate(MinorItemID);

            if (MajorItem.NotifyOnEdited)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFEdited, 
                                                            MajorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.SourceRowID = MinorItemID;
                notification.IsInherited = true;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MinorItemID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MajorItem.NotifyOnInitiated)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFAdvance, MajorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.IsInherited = true;
                notification.SourceRowID = MinorItemID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MinorItemID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MajorItem.NotifyOnRolledBack)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFRollback, 
                                                MajorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.IsInherited = true;
                notification.SourceRowID = MinorItemID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MinorItemID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MajorItem.NotifyOnCompleted)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFCompleted, 
                                                MajorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.IsInherited = true;
                notification.SourceRowID = MinorItemID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MinorItemID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }
                _MyNotifications.Add(notification);
            }

        } // private void CreateItemNotificationEx(AMSBusinessLayer.ItemRole MajorItem, ...)


        // ****************************************************************************
        private void PopulateItemNotificationEx(AMSBusinessLayer.ItemRole MinorItem, SubscriptionMethod Method)
        // ****************************************************************************
        {
            // Non-inherited path: the minor ItemRole's own flags produce the notifications,
            // SourceRowID is its ItemRoleID, and the comment is the item's template name or
            // description from GetProjectItemDisplayString.
            Notification notification = null;

            string		strDisplayString = GetProjectItemDisplayString(MinorItem.ItemRoleID);
            if (MinorItem.NotifyOnEdited)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFEdited, 
                                                MinorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.SourceRowID = MinorItem.ItemRoleID;
                notification.Comment = strDisplayString;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ItemRoleID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MinorItem.NotifyOnInitiated)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFAdvance, 
                                                MinorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.Comment = strDisplayString;
                notification.SourceRowID = MinorItem.ItemRoleID;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ItemRoleID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MinorItem.NotifyOnRolledBack)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFRollback, 
                                                MinorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.Comment = strDisplayString;
                notification.SourceRowID = MinorItem.ItemRoleID;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ItemRoleID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }

            if (MinorItem.NotifyOnCompleted)
            {
                notification = new Notification(NotificationObject.Project_Item, (int)AMS_ENUM.WFType.WFCompleted, 
                                                MinorItem.ContractID, true);
                notification.SubscriptionMethod = Method;
                notification.Comment = strDisplayString;
                notification.SourceRowID = MinorItem.ItemRoleID;

                //check if notification has been excluded
                if (IsExcluded(MinorItem.ItemRoleID, NotificationObject.Project_Item, notification.EventType, notification.IsInherited))
                {
                    notification.SubscriptionState = false;
                }

                _MyNotifications.Add(notification);
            }
        }

		// *************************************************************************
		private bool MinorAppearsInTable(string MinorItemID, string ContractID, out AMSBusinessLayer.ItemRole MinorItem)
		// *************************************************************************
		{
			// Exactly one matching ItemRole is required; no match, several matches or a null
			// result all give false with a null out value. Example: two item roles for the same
			// minor template in one project make the minor fall back to the major's inherited
			// flags in PopulateItemNotifications when the major carries events.
			Hashtable filter = new Hashtable(4);
			filter.Add("ItemID", MinorItemID);
			filter.Add("ContractID", ContractID);
			filter.Add("MajorMinorType","2");
			filter.Add("DataWFType","2");
            ArrayList list = (ArrayList)AMSBusinessLayer.ItemRole.get_All_By_Filter ( _Provider , filter );
            if (list == null)
			{
				MinorItem = null;
				return false;
			}
			if (list.Count != 1)
			{
				MinorItem = null;
				return false;
			}

            MinorItem = list[0] as AMSBusinessLayer.ItemRole;
			return true;
		}

        // *************************************************************************
        private Hashtable GetDefaultMinorItemNotificationsForApp(string WFMajorItemID)
        // *************************************************************************
        {
            // Only consider WF-type minor items
            string sql = @"SELECT * FROM AMS_APPLICATIONITEM WHERE PARENTID = '{0}' AND MajorMinorType = 2 AND DataWFType = 2";
            // Lists the application's minor items under the given major application item, by
            // PARENTID, and returns their templates keyed by WFMinorItemID. Quotes in the ID are
            // doubled for the SQL literal. Any error, including a repeated template ID that makes
            // Hashtable.Add throw, is swallowed, and the table built up to that point is returned.
            Hashtable filters = new Hashtable();

            try
            {
                sql = string.Format(sql, (WFMajorItemID ?? string.Empty).Replace("'", "''"));

                DataSet ds = _Provider.ExecuteDataset(CommandType.Text, sql);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return filters;

                DataRowCollection rows = ds.Tables[0].Rows;
                filters = new Hashtable(rows.Count);

                foreach (DataRow row in rows)
                {
                    string ItemID = row["ItemID"].ToString();
                    if (ItemID != null)
                    {
                        WFMinorItemTpl minorItem = WFMinorItemTpl.get_Instance(_Provider, ItemID);
                        if (minorItem != null)
                        {
                            filters.Add(minorItem.WFMinorItemID, minorItem);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return filters;
        }

		// *************************************************************************
		private Hashtable GetDefaultMinorItemNotifications(AMSBusinessLayer.ItemRole WFMajorItem, SubscriptionMethod Method)
		// *************************************************************************
        {
			// Returns every minor item template under the major item's template, keyed by
			// WFMinorItemID. Unlike the application variant it reads templates rather than the
			// items a project has, and a repeated ID makes Hashtable.Add throw out of this method.
			ArrayList list = (ArrayList)WFMinorItemTpl.get_All_In_MajorItem(_Provider, WFMajorItem.ItemID);
			
			Hashtable filters = new Hashtable();
			if ( list == null ) 
				return filters;

			foreach(WFMinorItemTpl minorItem in list)
			{
				if(minorItem == null)
					continue;  

				filters.Add(minorItem.WFMinorItemID, minorItem);
			}

			return filters;
        }

        // *************************************************************************
        private ArrayList GetSubscriptionEvents(int iEventTypeVal)
        // *************************************************************************
        {
            // Splits an EventType bitmask into its events by walking aEventTypeList from the
            // largest entry down and subtracting each entry that still fits. Example with entries
            // 1, 2, 4, 8 and 16: 13 skips 16, takes 8 (5 left), takes 4 (1 left), skips 2, takes 1
            // and stops at 0, giving [8, 4, 1]. A value of zero or less returns an empty list.
            int     i;
            ArrayList eventList = null;
            eventList = new ArrayList();

            for (i = aEventTypeList.GetUpperBound(0); i >= aEventTypeList.GetLowerBound(0); i--)
            {
                if (iEventTypeVal >= aEventTypeList[i])
                {
                    eventList.Add(aEventTypeList[i]);
                    iEventTypeVal -= aEventTypeList[i];
                }
                if (iEventTypeVal <= 0)
                    break;
            }

            return eventList;
        }

        // *************************************************************************
        private string GetNotificationObjectDisplayString(Notification Notification)
        // *************************************************************************
        {
            // Names the object a notification is attached to, looked up by ObjectID: the contract
            // name for both project kinds and the application name for both application kinds; any
            // other kind gives an empty string.
            string  strDisplaayValue = string.Empty;

            switch (Notification.EventOn)
            {
                case NotificationObject.Project_Global:
                case NotificationObject.Project_Item:
                    AMSBusinessLayer.Project	project = new AMSBusinessLayer.Project(_Provider, Notification.ObjectID);
                    strDisplaayValue = project.ContractName;
                    break;

                case NotificationObject.Application_Global:
                case NotificationObject.Application_Item:
                    AMSBusinessLayer.Application	application = new AMSBusinessLayer.Application(_Provider, Notification.ObjectID);
                    strDisplaayValue = application.ApplicationName;
                    break;

            }

            return strDisplaayValue;
        }

        // *************************************************************************
        private string GetAppItemDisplayString(string ApplicationItemID)
        // *************************************************************************
        {
            // Starts from the raw application item ID, so a missing item still shows something;
            // when the item exists, its template's description replaces the ID.
            string strDisplayString = ApplicationItemID;

            // Do the same thing as the GetProjectItemDisplayString does for descendant, just a different instance
            AMS_ApplicationItem appItem = AMS_ApplicationItem.get_Instance(_Provider, ApplicationItemID);
            if (appItem != null)
            {
                strDisplayString = GetItemDisplayStringFromTemplate(appItem.ItemID);
            }
            return strDisplayString;
        }

		// *************************************************************************
		private string GetItemDisplayStringFromTemplate(string WFMinorItemID)
		// *************************************************************************
		{
			// Returns the description of the minor item template with this ID;
			// CreateItemNotificationEx and GetAppItemDisplayString both use it for minor item
			// text.
			string							strDisplayString = string.Empty;
			WFMinorItemTpl			minorItem = WFMinorItemTpl.get_Instance( _Provider , WFMinorItemID);
			return minorItem.WFMinorItemDesc;
		}

		// *************************************************************************
		private string GetProjectItemDisplayString(string SourceRowId)
		// *************************************************************************
		{
			// Picks the template table from the ItemRole's two type fields: DataWFType 1 selects
			// the Data templates and 2 the WF templates, while MajorMinorType 1 selects major
			// templates, read by name, and 2 minor ones, read by description. For example,
			// MajorMinorType 2 with DataWFType 2 reads WFMinorItemDesc. A missing ItemRole returns
			// empty, and a failed lookup is logged and returns the text set so far.
			string		strDisplayString = string.Empty;
			try
			{
				AMSBusinessLayer.ItemRole majorItem = AMSBusinessLayer.ItemRole.get_Instance( _Provider , SourceRowId);

				if ( majorItem == null ) 
					return strDisplayString;

				if(majorItem.MajorMinorType == 1 && majorItem.DataWFType == 1)
				{
					DataMajorItemTpl		dtMajorItem = DataMajorItemTpl.get_Instance( _Provider, majorItem.ItemID);
					strDisplayString = dtMajorItem.DataMajorItemName;
				}

				if(majorItem.MajorMinorType == 1 && majorItem.DataWFType == 2)
				{
					WFMajorItemTpl			wfMajorItem = WFMajorItemTpl.get_Instance( _Provider, majorItem.ItemID);
					strDisplayString = wfMajorItem.WFMajorItemName;
				}

				if(majorItem.MajorMinorType == 2 && majorItem.DataWFType == 1)
				{
					DataMinorItemTpl		dtMinorItem = DataMinorItemTpl.get_Instance( _Provider , majorItem.ItemID);
					strDisplayString = dtMinorItem.DataMinorItemDesc;
				}

				if(majorItem.MajorMinorType == 2 && majorItem.DataWFType == 2)
				{
					WFMinorItemTpl			wfMinorItem = WFMinorItemTpl.get_Instance( _Provider , majorItem.ItemID);
					strDisplayString = wfMinorItem.WFMinorItemDesc;
				}
			}
			catch(System.Exception ex)
			{
                ((TraceLog)WebTrace.Instance).LogError("MyNotifications::GetProjectItemDisplayString " + ex.Message);
			}

			return strDisplayString;
		}

        // *************************************************************************
        private string GetEventDisplayString(Notification Notification)
        // *************************************************************************
        {
            // Global kinds translate AMS_ENUM.EventTypeID values and item kinds translate
            // AMS_ENUM.WFType values, each through a localized resource key; an event value the
            // kind does not list gives an empty string.
            string strDisplaayValue = string.Empty;
            if (Notification.EventOn == NotificationObject.Project_Global || Notification.EventOn == NotificationObject.Application_Global)
            {
                switch (Notification.EventType)
                {
                    case (int)AMS_ENUM.EventTypeID.AppStatusChanged:
                        strDisplaayValue = Language.GetString("Application_Status_Changed");
                        break;

                    case (int)AMS_ENUM.EventTypeID.AppSubmission:
                        strDisplaayValue = Language.GetString("Data_is_submitted_or_rejected");
                        break;

                    case (int)AMS_ENUM.EventTypeID.IssueRespond:
                        strDisplaayValue = Language.GetString("Issue_respond");
                        break;

                    case (int)AMS_ENUM.EventTypeID.IssueSubmission:
                        strDisplaayValue = Language.GetString("Issue_submit");
                        break;

                    case (int)AMS_ENUM.EventTypeID.SLABroken:
                        strDisplaayValue = Language.GetString("SLA_Event");
                        break;

                    // case 3 is skipped
                }
            }

            if (Notification.EventOn == NotificationObject.Project_Item || Notification.EventOn == NotificationObject.Application_Item)
            {
                switch (Notification.EventType)
                {
                    case (int)AMS_ENUM.WFType.WFAdvance:
                        strDisplaayValue = Language.GetString("Step_Reached");
                        break;

                    case (int)AMS_ENUM.WFType.WFRollback:
                        strDisplaayValue = Language.GetString("Rolled_Back");
                        break;

                    case (int)AMS_ENUM.WFType.WFEdited:
                        strDisplaayValue = Language.GetString("Edited");
                        break;

                    case (int)AMS_ENUM.WFType.WFCompleted:
                        strDisplaayValue = Language.GetString("Completed");
                        break;
                }
            }
            return strDisplaayValue;
        }

        // *************************************************************************
        private string GetSubscriptionMethodDisplayString(SubscriptionMethod Method)
        // *************************************************************************
        {
            // Returns fixed English labels, not Language resources as the event strings do.
            string strDisplayMethod = string.Empty;

            switch (Method)
            {
                case SubscriptionMethod.Direct:
                    strDisplayMethod = "Direct";
                    break;

                case SubscriptionMethod.Inherited_Via_Role:
                    strDisplayMethod = "Inherited via Role";
                    break;

                case SubscriptionMethod.Inherited_Via_Group:
                    strDisplayMethod = "Inherited via Group";
                    break;
            }
            return strDisplayMethod;
        }

        // *************************************************************************
        public void RemoveAppGlobalExclusions(string ApplicationEmailID)
        // *************************************************************************
        {
            // Deletes every exclusion tied to this application email row, whatever the person,
            // event or virtual flag, since ApplicationEmailID_ is the only filter key. The Delete
            // results are not returned.
            Hashtable filters = new Hashtable(1);
            filters.Add("ApplicationEmailID_", ApplicationEmailID);

            IList exForApps = NotificationExclusions.get_All_By_Filter(_Provider, filters);
            if (exForApps == null)
                return;

            foreach (NotificationExclusions ex in exForApps)
            {
                if (ex == null)
                    continue;

                ((Relation)ex).Delete();
            }
        }

        // *************************************************************************
        public void RemoveAppGlobalExclusionsEx(string ApplicationEmailID, int NewEventType)
        // *************************************************************************
        {
            // For each of the five global events whose flag is clear in NewEventType, deletes the
            // exclusions on this email row for that event; events still set keep theirs. Example:
            // if NewEventType keeps only AppSubmission and SLABroken, the exclusions for
            // AppStatusChanged, IssueRespond and IssueSubmission are removed.
            Hashtable filters = new Hashtable(2);

            // remove the exclusions of every event type that is no longer part of the new event type
            filters.Add("ApplicationEmailID_", ApplicationEmailID);
            if ((NewEventType & (int)AMS_ENUM.EventTypeID.AppStatusChanged) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.EventTypeID.AppStatusChanged);

                IList exForStatusChanged = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForStatusChanged != null)
                {
                    foreach (NotificationExclusions ex in exForStatusChanged)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            // The filter is cleared and rebuilt before each event, because adding EventType again
            // to a Hashtable that still holds it would throw.
            filters.Clear();
            filters.Add("ApplicationEmailID_", ApplicationEmailID);
            if ((NewEventType & (int)AMS_ENUM.EventTypeID.AppSubmission) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.EventTypeID.AppSubmission);

                IList exForAppSub = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForAppSub != null)
                {
                    foreach (NotificationExclusions ex in exForAppSub)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            filters.Clear();
            filters.Add("ApplicationEmailID_", ApplicationEmailID);
            if ((NewEventType & (int)AMS_ENUM.EventTypeID.IssueRespond) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.EventTypeID.IssueRespond);

                IList exForIssueResponce = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForIssueResponce != null)
                {
                    foreach (NotificationExclusions ex in exForIssueResponce)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            filters.Clear();
            filters.Add("ApplicationEmailID_", ApplicationEmailID);
            if ((NewEventType & (int)AMS_ENUM.EventTypeID.IssueSubmission) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.EventTypeID.IssueSubmission);

                IList exForIssueSub = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForIssueSub != null)
                {
                    foreach (NotificationExclusions ex in exForIssueSub)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            filters.Clear();
            filters.Add("ApplicationEmailID_", ApplicationEmailID);
            if ((NewEventType & (int)AMS_ENUM.EventTypeID.SLABroken) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.EventTypeID.SLABroken);

                IList exForSLA = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForSLA != null)
                {
                    foreach (NotificationExclusions ex in exForSLA)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }
        }

        // *************************************************************************
        public bool RemoveAppItemExclusions(string ApplicationItemEmailID)
        // *************************************************************************
        {
            // Deletes every exclusion on this application item email row, for all people. It
            // returns false when the lookup gives null, true when it gives an empty list, and
            // otherwise the AND of the Delete results.
            bool bStatus = true;
            Hashtable filters = new Hashtable(1);
            filters.Add("ApplicationItemEmailID_", ApplicationItemEmailID);

            IList exForAppItems = NotificationExclusions.get_All_By_Filter(_Provider, filters);
            if (exForAppItems == null)
                return false;

            foreach (NotificationExclusions ex in exForAppItems)
            {
                if (ex == null)
                    continue;

                bStatus &= ((Relation)ex).Delete();
            }

            return bStatus;
        }

        // *************************************************************************
        public void RemoveAppItemExclusionEx(string ApplicationItemEmailID, int NewEventType)
        // *************************************************************************
        {
            // Item counterpart of RemoveAppGlobalExclusionsEx: tests NewEventType against the four
            // WFType flags (advance, edited, rollback, completed) and deletes this row's
            // exclusions for each flag that is clear, clearing the filter between events for the
            // same reason.
            Hashtable filters = new Hashtable(2);

            filters.Add("ApplicationItemEmailID_", ApplicationItemEmailID);
            if ((NewEventType & (int)AMS_ENUM.WFType.WFAdvance) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.WFType.WFAdvance);

                IList exForStatusChanged = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForStatusChanged != null)
                {
                    foreach (NotificationExclusions ex in exForStatusChanged)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            filters.Clear();
            filters.Add("ApplicationItemEmailID_", ApplicationItemEmailID);
            if ((NewEventType & (int)AMS_ENUM.WFType.WFEdited) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.WFType.WFEdited);

                IList exForAppSub = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForAppSub != null)
                {
                    foreach (NotificationExclusions ex in exForAppSub)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            filters.Clear();
            filters.Add("ApplicationItemEmailID_", ApplicationItemEmailID);
            if ((NewEventType & (int)AMS_ENUM.WFType.WFRollback) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.WFType.WFRollback);

                IList exForIssueResponce = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForIssueResponce != null)
                {
                    foreach (NotificationExclusions ex in exForIssueResponce)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }

            filters.Clear();
            filters.Add("ApplicationItemEmailID_", ApplicationItemEmailID);
            if ((NewEventType & (int)AMS_ENUM.WFType.WFCompleted) == 0)
            {
                filters.Add("EventType", (int)AMS_ENUM.WFType.WFCompleted);

                IList exForIssueSub = NotificationExclusions.get_All_By_Filter(_Provider, filters);
                if (exForIssueSub != null)
                {
                    foreach (NotificationExclusions ex in exForIssueSub)
                    {
                        if (ex == null)
                            continue;

                        ((Relation)ex).Delete();
                    }
                }
            }
        }
	} // class MyNotifications
} // namespace AdminStudio.Data.BusinessLayer
