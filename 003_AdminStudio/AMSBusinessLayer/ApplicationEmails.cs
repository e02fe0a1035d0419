using System;
using System.Data;
using System.Collections;
using System.Text;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Trace;

namespace AMSBusinessLayer
{
	/// <summary>
	/// A Application has many Notifications (that notify users about changes)
	/// </summary>
	[Serializable()]
	public class ApplicationEmail : _ApplicationEmails
	{
		public ApplicationEmail(DBProvider provider)
			:base(provider)
		{
		}

		/// <summary>
		/// The person that will be notified
		/// </summary>
		public Subscriber Subscriber {
			get {
				return Subscriber.get_Instance(this.Provider, this.SubscriberID_);
			}
		}

		#region __notification

		/// <summary>
		/// These flags are in-memory fields only. Setting them does not change EventType, so a
		/// change is persisted only by assigning EventType, for example from GetEventType.
		/// </summary>
		private bool _notifyOnAppSubmittedRejected;
		// This is a fake TINYINT (from PERSON) that will give a flag
		// to notify when notifications are submitted or rejected for a application
		public bool NotifyOnAppSubmittedRejected
		{
			get
			{
				return _notifyOnAppSubmittedRejected;
			}
			set
			{
				_notifyOnAppSubmittedRejected = value;
			}
		}

		private bool _notifyOnIssueSubmitted;
		// This is a fake TINYINT (from PERSON) that will give a flag to
		// notify when notification issues are submitted for a application
		public bool NotifyOnIssueSubmitted
		{
			get
			{
				return _notifyOnIssueSubmitted;
			}
			set
			{
				_notifyOnIssueSubmitted = value;
			}
		}

		private bool _notifyOnIssueResponded;
		// This is a fake TINYINT (from PERSON) that will give a flag
		// to notify when notifications issues are responded for a application
		public bool NotifyOnIssueResponded
		{
			get
			{
				return _notifyOnIssueResponded;
			}
			set
			{
				_notifyOnIssueResponded = value;
			}
		}

		private bool _notifyOnAppStatusChanged;
		// This is a fake TINYINT (from PERSON) that will give a flag to
		// notify when notifications status are set for a application
		public bool NotifyOnAppStatusChanged
		{
			get
			{
				return _notifyOnAppStatusChanged;
			}
			set
			{
				_notifyOnAppStatusChanged = value;
			}
		}

		private bool _notifyOnSLABroken;
		// This is a fake TINYINT (from PERSON) that will give a flag to notify when SLA is
		// broken for a application
		public bool NotifyOnSLABroken
		{
			get
			{
				return _notifyOnSLABroken;
			}
			set
			{
				_notifyOnSLABroken = value;
			}
		}

		#endregion

		/// <summary>
		/// This derives the five booleans from the stored EventType mask. It has to be called after
		/// loading a record or after assigning EventType, because nothing else refreshes them. A
		/// bit counts as set when its AND with the mask is non-zero.
		/// </summary>
		public void SetNotificationFlags()
		{
			// Notify when notifications are submitted or rejected for a application
			if ((EventType & (int)WorkflowEventType.ApplicationSubmittedRejected) > 0)
                _notifyOnAppSubmittedRejected = true;
			else
                _notifyOnAppSubmittedRejected = false;
			
			// Notify when notification issues are submitted for a application
			if ((EventType & (int)WorkflowEventType.IssueSubmitted) > 0)
                _notifyOnIssueSubmitted = true;
			else
                _notifyOnIssueSubmitted = false;
			
			// Notify when notifications issues are responded for a application
			if ((EventType & (int)WorkflowEventType.IssueResponded) > 0)
                _notifyOnIssueResponded = true;
			else
                _notifyOnIssueResponded = false;

			// Notify when notifications status are set for a application
			if ((EventType & (int)WorkflowEventType.ApplicationStatusChanged) > 0)
                _notifyOnAppStatusChanged = true;
			else
                _notifyOnAppStatusChanged = false;

			// Notify when SLA is broken for a application
			if ((EventType & (int)WorkflowEventType.SLABroken) > 0)
                _notifyOnSLABroken = true;
			else
                _notifyOnSLABroken = false;
		}

		/// <summary>
		/// This is the inverse of SetNotificationFlags. Each selected flag's enum value is added
		/// once, so if the values are distinct bits the sum equals a bitwise OR. Using the values
		/// listed in UpdateApplicationNotification, ticking AppSubmittedRejected (2) and
		/// AppStatusChanged (1) gives 3. No boxes ticked gives 0.
		/// </summary>
		public static int GetEventType(bool notifyOnAppSubmittedRejected, 
											bool notifyOnIssueSubmitted,
											bool notifyOnIssueResponded,
											bool notifyOnAppStatusChanged,
											bool notifyOnSLABroken)
		{
			int retVal = 0;

			// Notify when notifications are submitted or rejected
			// for a application
			if (notifyOnAppSubmittedRejected)
				retVal += (int)WorkflowEventType.ApplicationSubmittedRejected;

			// Notify when notification issues are submitted for a application
			if (notifyOnIssueSubmitted)
				retVal += (int)WorkflowEventType.IssueSubmitted;

			// Notify when notifications issues are responded
			// for a application
			if (notifyOnIssueResponded)
				retVal += (int)WorkflowEventType.IssueResponded;
			
			// Notify when notification status are set for a application
			if (notifyOnAppStatusChanged)
				retVal += (int)WorkflowEventType.ApplicationStatusChanged;

			// Notify when SLA is broken for a application
			if (notifyOnSLABroken)
				retVal += (int)WorkflowEventType.SLABroken;

			return retVal;
		}

		/// <summary>
		/// Create a brand new notification (WORKFLOW)
		/// </summary>
		/// <param name="provider">WORKFLOW database connection</param>
		/// <returns>A new notification that has no unique ID</returns>
		public static ApplicationEmail get_New(DBProvider provider)
		{
			return new ApplicationEmail(provider);
		}

		/// <summary>
		/// Get all issue notifications for a application
		/// </summary>
		/// <param name="provider">User's data connection</param>
		/// <param name="applicationID">unique id of a application</param>
		/// <returns>A list of all notifications for an application</returns>
		public static IList get_All_ForApplication(DBProvider provider, string applicationID)
		{
			// Every loaded record has its flags derived before return. An application with no
			// notifications yields an empty list.
			IList theAppEmailList = RelationFactory.Load(provider, typeof(ApplicationEmail), "ApplicationID_", applicationID);
			foreach (ApplicationEmail appEmail in theAppEmailList)
				appEmail.SetNotificationFlags();

			return theAppEmailList;
		}

		/// <summary>
		/// Gets all email notifications in the system for the specified application for a single
		/// company. This does not include the notifications that are not associated with a subscriber. Such as notes
		/// that are simple email address records.
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="applicationID">application under which all notififications needs to be fetched</param>
		/// <param name="companyID">company for which all notifications needs to be filtered</param>
		/// <returns>a list of Email type objects associated with the specified application and the company</returns>
		public static IList get_All_ForCompany(DBProvider provider, string applicationID, string companyID)
		{
			IList compAppEmails = new ArrayList();

			IList appEmails = RelationFactory.Load(provider, typeof(ApplicationEmail), "ApplicationID_", applicationID);

			foreach (ApplicationEmail appEmail in appEmails)
			{
				string subscriberCompanyID = appEmail.Subscriber.CompanyID;
				// A subscriber with a null or empty company matches every company. Otherwise the
				// company IDs are compared case-insensitively. Each record loads its subscriber,
				// so the cost grows with the number of notifications.
				if (subscriberCompanyID == null || subscriberCompanyID.Length <= 0 || 
					string.Compare(subscriberCompanyID, companyID, true) == 0)
				{
					// The subscriber is associated with no company (or person that doesn't have an explicit company)
					// or the company is the same company
					appEmail.SetNotificationFlags();
					compAppEmails.Add(appEmail);
				}
			}

			return compAppEmails;
		}

		/// <summary>
		/// Find a notification all for a application for a subscriber
		/// </summary>
		/// <param name="provider">WORKFLOW provider</param>
		/// <param name="applicationID">A unique application ID</param>
		/// <param name="subscriberID">A subscriber ID to find the notification for</param>
		/// <returns>The notification for the subscriber and application, or null</returns>
		public static ApplicationEmail get_Instance_For_Subscriber(DBProvider provider, 
																			string applicationID, string subscriberID)
		{
			Hashtable columns = new Hashtable();
			columns.Add("ApplicationID_", applicationID);
			columns.Add("SubscriberID_", subscriberID);
			IList ret = RelationFactory.Load(provider, typeof(ApplicationEmail), columns);

			// Zero matches and more than one match both return null. Only a single row is treated
			// as the subscriber's notification.
			if(ret.Count == 1)
			{
				ApplicationEmail appEmail = ret[0] as ApplicationEmail;
				appEmail.SetNotificationFlags();

				return appEmail;
			}
			return null;
		}

		/// <summary>
		/// Find a notification for a application for all users within a role (utilities will also need this)
		/// </summary>
		/// <param name="provider">WORKFLOW provider</param>
		/// <param name="applicationID">A unique application ID</param>
		/// <param name="roleID">A role ID to find the notification for</param>
		/// <returns>The notification for the role, or null</returns>
		public static ApplicationEmail get_Instance_For_Role(DBProvider provider, 
																		string applicationID, string roleID)
		{
			ApplicationEmail appEmail = null;
			// The role is first resolved to its subscriber record. A role without one yields null
			// without querying application emails.
			Subscriber subscriber = Subscriber.get_Instance_For_Role(provider, roleID);
			if(subscriber != null)
			{
				appEmail = ApplicationEmail.get_Instance_For_Subscriber(provider, applicationID,
					subscriber.SubscriberID);
				if (appEmail != null)
					appEmail.SetNotificationFlags();
				return appEmail;
			}
			return null;		
		}

		/// <summary>
		/// Find a notification for a application for specific user (utilities will also need this)
		/// </summary>
		/// <param name="provider">WORKFLOW provider</param>
		/// <param name="applicationID">A unique application ID</param>
		/// <param name="personID">A person ID</param>
		/// <returns>The notification for the person, or null</returns>
		public static ApplicationEmail get_Instance_For_Person(DBProvider provider, 
																		string applicationID, string personID)
		{
			ApplicationEmail issueNotification = null;
			Subscriber subscriber = Subscriber.get_Instance_For_Person(provider,
				personID);
			if(subscriber != null)
			{
				issueNotification = ApplicationEmail.get_Instance_For_Subscriber(provider, applicationID,
					subscriber.SubscriberID);
				if (issueNotification != null)
					issueNotification.SetNotificationFlags();
				return issueNotification;
			}
			return null;		
		}

		/// <summary>
		/// Find the application notification for the record in the MVC_ExternalEmail table. This is a table meant to allow the entering of
		/// additional, non people, email addresses
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="applicationID"></param>
		/// <param name="externalEmailID">The record in the MVC_ExternalEmail table</param>
		/// <returns></returns>
		public static ApplicationEmail get_Instance_For_ExternalEmail(DBProvider provider, 
		                                                               string applicationID, string externalEmailID)
		{
			ApplicationEmail issueNotification = null;
			
			Subscriber subscriber = Subscriber.get_Instance_For_ExternalEmail(provider, externalEmailID);
			if(subscriber != null)
			{
				issueNotification = get_Instance_For_Subscriber(provider, applicationID, subscriber.SubscriberID);
				if (issueNotification != null)
					issueNotification.SetNotificationFlags();
				return issueNotification;
			}

			return null;		
		}

		/// <summary>
		/// Checks to see if an application has any notification overrides
		/// </summary>
		/// <param name="applicationID">application id to check for overrides</param>
		/// <returns>true if there are overrides false otherwise</returns>
		public static bool IsNotificationsOverridden(DBProvider provider, string applicationID)
		{
			// The method reports overrides unless both counts come back as 0. A null or
			// non-numeric scalar is parsed as 0.
			bool retVal = true;
			// Escape quotes so the id cannot alter the query
			string escapedApplicationID = applicationID == null ? null : applicationID.Replace("'", "''");
			// Query to get the count of the notifications for the application
			string appQuery = string.Format("select count(*) from AMS_ApplicationEmails where ApplicationID_ = '{0}'",
				escapedApplicationID);
			// Get the count
			object appResult = provider.ExecuteScalar(CommandType.Text, appQuery);

			// Formate the query to get notification count for the application items
			StringBuilder aiQuery = new StringBuilder();
			aiQuery.Append("select count(*) ");
			aiQuery.Append("from AMS_ApplicationItemEmails aie ");
			aiQuery.Append("inner join AMS_ApplicationItem ai on ai.ApplicationItemID = aie.ApplicationItemID_ ");
			aiQuery.Append("inner join AMS_Application a on a.ApplicationID = ai.ApplicationID ");
			// Application item overrides are counted through the item's parent application, so any
			// item email under this application counts as an override.
			aiQuery.AppendFormat("where a.ApplicationID = '{0}'",
				escapedApplicationID);
			// Query to get the notification count for the application items
			object aiResult = provider.ExecuteScalar(CommandType.Text, aiQuery.ToString());

			// Convert the result
			int appCount = 0;
			if (appResult != null)
				int.TryParse(appResult.ToString(), out appCount);

			int aiCount = 0;
			if (aiResult != null)
				int.TryParse(aiResult.ToString(), out aiCount);

			// Check the counts
			// If they counts are 0 then no overrides were found
			if (appCount == 0 && aiCount == 0)
			{
				retVal = false;
				WebTrace.Instance.LogInfo("No notification overrides were detected for this application");
			}
			else
				WebTrace.Instance.LogInfo(string.Format("Notification overrides detected for this application. Appliation Emails: {0}. Application Item Emails: {1}",
					appCount, aiCount));

			return retVal;
		}

		/// <summary>
		/// Get a list of email addresses to which notifications may be sent for the specified application
		/// The acutal email notifications should be sent from the SubscriberEmailService class
		/// </summary>
		/// <param name="provider">User's data connection</param>
		/// <param name="applicationID">unique id of the application</param>
		/// <param name="eventType">flag to specify the type of the notification</param>
		/// <returns>a list of email address for this application and specified event type</returns>
		public static ArrayList get_NotificationEmailAddresses(DBProvider provider, 
																		string applicationID, int eventType)
		{
			//Use a Hashtable for the Email Addresses to ensure that no duplicates are sent
			Hashtable hstEmailAddresses = new Hashtable();

			//Use a Hashtable for the PeopleIDs so that we can save the emailaddresses for a person
			//in case they show up more than once
			Hashtable hstPeopleIDs = new Hashtable();

			//Get all the Notifications for the application
			foreach(ApplicationEmail issueNotification in get_All_ForApplication(provider, applicationID))
			{
				// A record matches when it shares any bit with eventType, so a multi-bit eventType
				// selects subscribers to any of those events. An eventType of 0 matches nothing
				// and yields an empty list.
				if ((issueNotification.EventType & eventType) > 0) 
				{
					Subscriber subscriber = issueNotification.Subscriber;

					switch(subscriber.SubscriberType)
					{
						case GlobalSubscriberType.gstRole:
						{
							Role role = new Role(provider, subscriber.RoleID_);
							ArrayList emails = role.GetEmailAddress();
							if(emails != null)
							{
								// Hashtable.Add throws on a duplicate key, so every source checks
								// ContainsKey first. Keys compare case-sensitively by default, so
								// addresses that differ only in case are both returned.
								foreach (string oneEmail in emails)
								{
									if(!hstEmailAddresses.ContainsKey(oneEmail))
										hstEmailAddresses.Add(oneEmail, oneEmail);
								}
							}
							break;
						}
						case GlobalSubscriberType.gstPerson:
						case GlobalSubscriberType.gstGroup:
						{
							string thePersonID = subscriber.PersonID_;
							Person person = new Person(provider, thePersonID);

							if(person != null)
							{
								// Group members are resolved through the directory service, and
								// only when the group has both a directory service ID and a
								// distinguished name. Otherwise the group contributes no
								// addresses.
								if(person.IsGroup)
								{
									if(person.DirectoryServiceID != null && person.DirectoryServiceID.Length > 0 && 
										person.DistinguishedName != null && person.DistinguishedName.Length > 0)
									{
										DirectoryServiceConnection directorySvcConn = new DirectoryServiceConnection(provider, person.DirectoryServiceID);

										// For a Security Group we need to get all the members that are associated with
										// this Security Group and return the email addresses of all of those people
										LdapUtil ldapUtil = new LdapUtil(directorySvcConn);
										ArrayList groupEmails = ldapUtil.GetEmailAddressesOfGroupMembers(person.DistinguishedName);
										if(groupEmails != null)
										{
											foreach (string groupEmail in groupEmails)
											{
												if(!hstEmailAddresses.ContainsKey(groupEmail))
													hstEmailAddresses.Add(groupEmail, groupEmail);
											}
										}
									}
								}
								else
								{
									// For a person we need to return an email if one is set for the person
									if(person.Email!=null && person.Email.Length > 0)
									{
										string email = person.Email;
										if(!hstEmailAddresses.ContainsKey(email))
											hstEmailAddresses.Add(email, email);
									}
								}
							}

							break;
						}
						case GlobalSubscriberType.gstExternal:
						{
							EmailRepository theExternalEmail =
								EmailRepository.get_Instance(provider, subscriber.ExternalEmailID_);
							// Null, empty and whitespace-only external addresses are skipped. A
							// non-blank address is stored as-is, without trimming.
							if (theExternalEmail != null && theExternalEmail.ExternalEmailAddress != null && theExternalEmail.ExternalEmailAddress.Trim().Length != 0)
							{
								string emailAddress = theExternalEmail.ExternalEmailAddress;
								if(emailAddress != null && emailAddress.Length > 0)
								{
									if(!hstEmailAddresses.ContainsKey(emailAddress))
										hstEmailAddresses.Add(emailAddress, emailAddress);
								}
							}
						
							break;
						}
					}
				}
			}
            
			//Take the values out of the Hashtable and put them in an ArrayList to get returned
			ArrayList returnEmailAddresses = new ArrayList();
			// Hashtable enumeration order is unspecified, so callers must not rely on the order of
			// the returned addresses.
			IDictionaryEnumerator myHashtableEnum = hstEmailAddresses.GetEnumerator();
			while(myHashtableEnum.MoveNext())
				returnEmailAddresses.Add(myHashtableEnum.Key.ToString());
			
			return returnEmailAddresses;
		}

		/// <summary>
		/// Creates application notification for the application based on the project notifications
		/// </summary>
		/// <param name="provider">User's data connection</param>
		/// <param name="projectID">uniquie id of the project on which notifications to be inherited</param>
		/// <param name="applicationID">uniquie id of the application on which notifications to be inherited</param>
		public static void OverrideProjectNotifications(DBProvider provider, string projectID, string applicationID)
		{
			IList projNotifications = ProjectEmails.get_All_For_Contract(provider, projectID);
			foreach (ProjectEmails projnotification in projNotifications)
			{
				// Create a new app email object
				ApplicationEmail newNotification = ApplicationEmail.get_New(provider);
				
				// Set the application ID
				newNotification.ApplicationID_ = applicationID;

				// Set the subscriber
				Subscriber sub = Subscriber.GetSubscriberFromProject(provider, projnotification);
				if (sub != null)
					newNotification.SubscriberID_ = sub.SubscriberID;
				else
				{
					sub = Subscriber.GetSubscriberFromProject(provider, projnotification);
					if (sub == null)
						continue;
					newNotification.SubscriberID_ = sub.SubscriberID;
				}

				// Set the flags
				newNotification.EventType = projnotification.EventType;
				newNotification.Insert();
			}			
		}

		/// <summary>
		/// This method is called when the use wants to inherit notification from
		/// the project. It removes all assocaited subscribers to the application and 
		/// its application items.
		/// </summary>
		/// <param name="provider">User's data connection</param>
		/// <param name="applicationID">uniquie id of the application</param>
		public static void InheritProjectNotifications(DBProvider provider, string applicationID)
		{
			// we need to remove all (if any) application notifications
			// that are associated with the application and its application
			// items.
			IList appEmails = ApplicationEmail.get_All_ForApplication(provider, applicationID);
			// A failed delete is logged and the loop continues. Nothing is rolled back, so a
			// partial failure leaves some overrides in place.
			foreach (_ApplicationEmails appEmail in appEmails)
			{
				if(!appEmail.Delete())
					WebTrace.Instance.LogError("Could not DELETE subscriber ID for application email");
			}

			foreach (AMS_ApplicationItem appItem in 
				AMS_ApplicationItem.get_All_For_Application(provider, applicationID))
			{
				// Items with DataWFType 1 keep their item email records.
				if(appItem.DataWFType == 1)
					continue;
				foreach (Relation relation in 
					ApplicationItemEmail.get_All_For_ApplicationItem(provider, appItem.ApplicationItemID))
				{
					if(!relation.Delete())
						WebTrace.Instance.LogError("Could not DELETE subscriber ID for application item email");
				}
			}
		}

		/// <summary>
		/// Update (Insert/Update/Delete) Notification for Application (uncorrelated with application items)
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="appEmail">the notiifcation to save</param>
		/// <param name="loggedInUserID">Who is logged in</param>
		public static void UpdateApplicationNotification(DBProvider provider, 
															ApplicationEmail appEmail, string loggedInUserID)
		{
            string notificationRecordID = string.Empty;
			string primaryKey = string.Empty;
			string userID = loggedInUserID;
			
			// Subscriber is the person who receives notification
			Subscriber subscriber = appEmail.Subscriber;
			
			// Event Type:
			// ApplicationSubmittedRejected		event_l1social = 2, 
			// IssueSubmitted					event_l2social = 8, 
			// IssueResponded					event_l3social = 4,
			// ApplicationStatusChanged		    event_l0temp   = 1
			// SLABroken						event_l4sla	   = 16

			int notificationType = appEmail.EventType;

			// Determine if the notification already exist for the subscriber
			ApplicationEmail originalAppEmail = get_Instance_For_Subscriber(provider, appEmail.ApplicationID_,
                subscriber.SubscriberID);

			// This counts as an existing notification only when exactly one row matches the
			// application and subscriber and it has a non-empty ID. Otherwise a new row is
			// inserted below.
			if (originalAppEmail != null && originalAppEmail.ApplicationEmailID.Length > 0)
			{
                notificationRecordID = originalAppEmail.Subscriber.SubscriberID;
				// The audit entry is keyed on the subscriber (its ID, table and key column), not
				// on the application email row.
				primaryKey = "AMS_Subscribers";
				userID = "SubscriberID_";
				originalAppEmail.SetNotificationFlags();

				// A mask of 0 means every box is cleared. A role subscription keeps its row with
				// mask 0 and is updated. Any other subscriber type has its row deleted. In both
				// cases an audit entry is written and exclusions are removed, and the method
				// returns before the change comparison below.
				if (notificationType == 0)
				{
					// Has no notifications check boxes checked. Look at the subscriber type...
					if (originalAppEmail.Subscriber.SubscriberType == GlobalSubscriberType.gstRole)
					{
						// This was a Role. Change the event type to reflect the change, but leave the
						// record there as it will be overridden later.
						originalAppEmail.EventType = notificationType;
						originalAppEmail.Update();
						AddAuditTrail(provider, notificationRecordID, primaryKey, userID, "General Application Notifications Updated", loggedInUserID);
					}
					else
					{
						// Delete the record since it does not correspond to a Role
						originalAppEmail.Delete();
						AddAuditTrail(provider, notificationRecordID, primaryKey, userID, "General Application Notifications Deleted", loggedInUserID);
					}

					// Remove any stale application notification exclusions.
					MyNotifications myNotifications = new MyNotifications(provider, loggedInUserID);
                    // ApplicationEmailID is read from the in-memory object, so it is still
                    // available after the Delete above has removed the row.
                    myNotifications.RemoveAppGlobalExclusions(originalAppEmail.ApplicationEmailID);
					
					return;
				}

				// This compares appEmail's five booleans, but the value saved below is
				// appEmail.EventType. The caller must keep the two in step, for example by
				// building EventType with GetEventType, or by setting EventType and then calling
				// SetNotificationFlags. If they disagree, a changed mask can go unsaved, or an
				// unchanged one can be rewritten.
				if (originalAppEmail.NotifyOnAppSubmittedRejected != appEmail.NotifyOnAppSubmittedRejected
					|| originalAppEmail.NotifyOnIssueSubmitted != appEmail.NotifyOnIssueSubmitted
					|| originalAppEmail.NotifyOnIssueResponded != appEmail.NotifyOnIssueResponded
					|| originalAppEmail.NotifyOnAppStatusChanged != appEmail.NotifyOnAppStatusChanged
					|| originalAppEmail.NotifyOnSLABroken != appEmail.NotifyOnSLABroken)
				{
					originalAppEmail.EventType = notificationType;
					// Exclusions are trimmed only when the update succeeds, but the audit entry
					// below is written whether or not it did.
					if (originalAppEmail.Update())
					{
						// Remove any stale application notification exclusions.
						MyNotifications myNotifications = new MyNotifications(provider, loggedInUserID);
                        myNotifications.RemoveAppGlobalExclusionsEx(originalAppEmail.ApplicationEmailID, notificationType);
					}
					AddAuditTrail(provider, notificationRecordID, primaryKey, userID, "General Application Notifications Updated", loggedInUserID);
				}
			}
			else 
			{
				// A notification does not yet exist for this subscriber and
				// they have checked one of the notification check boxes
				if (notificationType == 0)
					return;

				// This branch only runs when no single matching row exists and the mask is
				// non-zero. With a mask of 0 it returns above without inserting anything or
				// writing an audit entry.
				notificationRecordID = subscriber.SubscriberID;
				primaryKey = "AMS_Subscribers";
				userID = "SubscriberID_";

				originalAppEmail = get_New(provider);
				originalAppEmail.ApplicationID_ = appEmail.ApplicationID_;
				originalAppEmail.EventType = notificationType;
				originalAppEmail.SubscriberID_ = subscriber.SubscriberID;
				originalAppEmail.Insert();

				AddAuditTrail(provider, notificationRecordID, primaryKey, userID, "General Application Notifications Added", loggedInUserID);
			}
		}

        /// <summary>
        /// Helper method to add an audit record for email changes
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="primaryKey"></param>
        /// <param name="tableName"></param>
        /// <param name="pkFieldName"></param>
        /// <param name="action"></param>
        /// <param name="loggedInUserID"></param>
        private static void AddAuditTrail(DBProvider provider, string primaryKey,
                                            string tableName, string pkFieldName, string action, string loggedInUserID)
        {
            AuditTrail auditTrail = new AuditTrail(provider, AuditTypeCode.FielsChanged, primaryKey, primaryKey, loggedInUserID);
            auditTrail.AuditField = pkFieldName;
            auditTrail.AuditTable = tableName;
            auditTrail.Comment = action;
            auditTrail.Update(true);
        }
    }
}
