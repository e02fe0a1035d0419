/*
 * Loads one minor workflow step from AMS_WFMinorItemTpl, either from an open reader row or by ID,
 * and works out who is emailed when an event hits that step. GetNotificationEmailAddresses merges
 * several sources into one set keyed by address. The first is assigned users of roles with edit
 * permission, when a company preference turns this on. The others are roles configured for the
 * event on the step or its major item, and people, groups and external addresses on item-role
 * rows. The application's role-to-person assignments replace a role's member list with the one
 * assigned person. Copy clones the step row under a new major item and is driven by
 * MajorWorkflowItem.Copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Data;
using AdminStudio;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;

using WFMCompanyPreferences;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for MinorWorkflowItem.
	/// </summary>
	public class MinorWorkflowItem
	{
		/// <summary>
		/// Set by InitMinorWorkflowItemObject. The email methods rely on the step ID and the major
		/// item ID to scope their AMS_ItemRole queries.
		/// </summary>
		private String  m_strItemID;
        private String  m_strMajorItemID;
        private String  m_strDescription;
        private String  m_strDataMajorItemID;
        private String  m_strNextItemID;
        private int     m_nRequired;
        private int     m_nSortOrder;
        private int     m_nConditionStatus;
        private int     m_MinorItemType;

		private DBProvider m_oDbProvider;

		public MinorWorkflowItem(IDataReader rdr, DBProvider dbProvider)
		{
			m_oDbProvider = dbProvider;
			// The reader must be positioned on a row whose columns carry the names read by
			// InitMinorWorkflowItemObject, since each is looked up by name.
			m_strItemID = rdr["WFMinorItemID"].ToString();

				InitMinorWorkflowItemObject(rdr);
		}
		//--------------------------------------------------------
		public MinorWorkflowItem(DBProvider dbProvider, String strItemID)
		{
			m_oDbProvider = dbProvider;
			m_strItemID = strItemID;
			
			// Queries immediately by ID. If no row is found, every field but the ID stays at its
			// default, including a null major item ID.
			InitMinorWorkflowItemObject();
		}

		public String MinorWorkflowItemID
		{
			get	{	return m_strItemID; }
		}

		public String MajorWorkflowItemID
		{
			get	{	return m_strMajorItemID; }
		}

		public String NextWorkflowItemID
		{
			get	{	return m_strNextItemID; }
		}

		public String Description
		{
			get	{   return m_strDescription; }
		}

		public String DataMajorItemID
		{
			get	{   return m_strDataMajorItemID; }
		}

		public int Required
		{
			get	{   return m_nRequired; }
		}

		public int SortOrder
		{
			get	{   return m_nSortOrder; }
		}

		public int ConditionStatus
		{
			get	{   return m_nConditionStatus; }
		}

		public int StepType
		{
			get {  return m_MinorItemType; }
		}

		//--------------------------------------------------------
		public ArrayList GetNotificationEmailAddresses(String strApplicationID, String strContractID, int nEventType)
		{
			// A null step ID returns null rather than an empty list, so callers must handle both.
			if(this.m_strItemID == null)
				return null;

			String strEvent = null;
	
			// The event name is used only in trace messages. The numeric nEventType is what
			// filters role and external-address rows.
			if(nEventType==(int)EmailNotificationLogging.Event.Advance)
				strEvent = "WFAdvance";
			else if(nEventType==(int)EmailNotificationLogging.Event.Rollback)
				strEvent = "WFRollback";
			else if(nEventType==(int)EmailNotificationLogging.Event.RoleUnassigned)
				strEvent = "WFEdited";
			else if (nEventType == (int)EmailNotificationLogging.Event.StepComplete)
				strEvent = "WFCompleted";
			else
				strEvent = "UNKNOWN";

			WebTrace.Instance.LogVerbose(String.Format("Getting email address for WFStep: {0} Event: {1}. ApplicationID: {2}", this.m_strDescription, strEvent, strApplicationID));

			ArrayList emailAddresses = new ArrayList();

			// The table keyed by address is seeded with the edit-privilege users and then checked
			// before each add, so every address is returned once.
			Hashtable hashEmailAddresses = GetUsersEmailAddressWithEditPriveleges(strApplicationID, strContractID);
			ArrayList notificationRoles = GetEmailNotificationRoles(nEventType, strContractID);
			ArrayList userGroupsForExternalEmails = GetUserGroupsExternalEmailNotifications(nEventType, strContractID);
			Hashtable assignments = GetAssignedUsersAndRoles(strApplicationID);

			if(notificationRoles != null)
			{ 
				foreach (string roleId in notificationRoles)
				{
					Role role = new Role(this.m_oDbProvider, roleId);
					// With no assignment for this role, every address the role returns is added.
					// With an assignment, only the assigned person's address is added, through
					// GetUserEmailAddress, which drops disabled users and, unless allowed,
					// auto-imported ones. For example, role R1 with three members and an
					// assignment R1→P7 yields only P7's address.
					if (!assignments.ContainsKey(role.RoleID))
					{
						ArrayList roleEmails = role.GetEmailAddress();
						if (roleEmails != null)
						{
							foreach (string emailAddy in roleEmails)
							{
								if (!hashEmailAddresses.ContainsKey(emailAddy))
								{
									WebTrace.Instance.LogVerbose(String.Format("Adding email address {0} USERS_FROM_ROLE: {1}", emailAddy, role.RoleName));
									hashEmailAddresses.Add(emailAddy, emailAddy);
								}
							}
						}
					}
					else  //work assignment
					{
						string strEmail = GetUserEmailAddress(assignments[role.RoleID].ToString());
						if (!string.IsNullOrEmpty(strEmail) && !hashEmailAddresses.ContainsKey(strEmail))
						{
							WebTrace.Instance.LogVerbose(String.Format("Adding email address {0} WORK_ASSIGNMENT_FROM_ROLE: {1}", strEmail, role.RoleName));
							hashEmailAddresses.Add(strEmail, strEmail);
						}
					}
				}
			}

			// Person, group and external addresses configured for the event are merged last, and
			// blank entries are skipped.
			if(userGroupsForExternalEmails != null)
			{
				foreach(string strExternalEmail in userGroupsForExternalEmails)
				{	
					if(!string.IsNullOrEmpty(strExternalEmail) && !hashEmailAddresses.ContainsKey(strExternalEmail))
					{
						WebTrace.Instance.LogVerbose(String.Format("Adding email address {0} as EXTERNAL_EMAIL_ADDRESS", strExternalEmail));
						hashEmailAddresses.Add(strExternalEmail, strExternalEmail);
					}
				}
			}

			// The returned list follows Hashtable enumeration order, not the order in which
			// addresses were added.
			IDictionaryEnumerator emailEnumerator = hashEmailAddresses.GetEnumerator();
			while (emailEnumerator.MoveNext())
				emailAddresses.Add(emailEnumerator.Key.ToString());

			WebTrace.Instance.LogVerbose(string.Format("DONE Getting {0} email address for WFStep: {1} Event: {2}. ApplicationID: {3}", 
				emailAddresses.Count, this.m_strDescription, strEvent, strApplicationID));

			return emailAddresses;
		}
		//--------------------------------------------------------
		public Hashtable GetRolesWithEditPermission(String strContractID)
		{
			if(this.m_strItemID == null)
				return null;

			Hashtable hashItemRoleIDs = null; //Key = RoleID, Value = RoleID

			DataSet dsResult = null;
			// Match Major Roles and Minor Roles together
			string	strSQL = "SELECT * FROM AMS_ItemRole WHERE (ItemID = @MajorItemID) " +
				             "AND (ContractID = @ContractID) AND (Permission IS NOT NULL AND Permission='W')";

			// The first pass takes roles granted W on the parent major item for this contract.
			IDataParameter parameter = m_oDbProvider.CreateParameter("@MajorItemID", MajorWorkflowItemID );
			IDataParameter parameter2 = m_oDbProvider.CreateParameter("@ContractID", strContractID);

			dsResult = m_oDbProvider.ExecuteDataset(CommandType.Text, strSQL, parameter, parameter2);

			hashItemRoleIDs = new Hashtable();

			if(dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
			{
				foreach (DataRow drowItemRole in dsResult.Tables[0].Rows)
				{
					object objRoleID = drowItemRole["RoleID"];
					if(!Convert.IsDBNull(objRoleID))
					{
						String	strRoleID = Convert.ToString(objRoleID);
							hashItemRoleIDs[strRoleID] = strRoleID;
					}
				}
			}

			// Overwrite the Major Roles with the Minor Roles as per minor assignment

			strSQL = "SELECT * FROM AMS_ItemRole WHERE (ItemID = @MinorItemID) AND (ContractID = @ContractID)";
			// parameter2 (@ContractID) is passed again with the second query. A null permission on
			// a minor row leaves the role as it was. Example: the major item gives R1 and R2 W,
			// and the minor item has R2 'R' and R3 'W', so the result is {R1, R3}.
			parameter = m_oDbProvider.CreateParameter("@MinorItemID", MinorWorkflowItemID);
			dsResult = m_oDbProvider.ExecuteDataset(CommandType.Text, strSQL, parameter, parameter2);

			if(dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
			{
				foreach (DataRow drowItemRole in dsResult.Tables[0].Rows)
				{
					object objRoleID = drowItemRole["RoleID"];
					if(!Convert.IsDBNull(objRoleID))
					{
						String	strRoleID = Convert.ToString(objRoleID);
						object objPermission = drowItemRole["Permission"];
						if(!Convert.IsDBNull(objPermission))
						{
							//Permission other than W gives no privilege to edit
							if(String.Compare(Convert.ToString(objPermission), "W", true)!=0)
							{
								if(hashItemRoleIDs.ContainsKey(strRoleID))
									hashItemRoleIDs.Remove(strRoleID);
							}
							else //Permission = W
							{
								if(!hashItemRoleIDs.ContainsKey(strRoleID))
									hashItemRoleIDs.Add(strRoleID, strRoleID);
							}
						}
					}
				}
			}

			return hashItemRoleIDs;
		}
		//--------------------------------------------------------
		private ArrayList  GetEmailNotificationRoles(int nEventType, String strContractID)
		{
			if(this.m_strItemID == null)
				return null;

			ArrayList arrRoleIDs = null;
			IDataReader rdr = null;

			// The preference is read with an empty application ID and this contract.
			// Convert.ToInt32 turns a null value into 0 and throws on non-numeric text. When the
			// flag is non-zero, only rows with Permission W are taken.
			int personInfoFlag = Convert.ToInt32(this.GetSendEmailToUsersWithEditPrivelegesFlag("", strContractID));
			string strSQL = string.Empty;
			if (personInfoFlag == 0)
			{
				// Both queries take role-only rows, with no person or external email and a
				// non-zero event mask, for the step or its major item. A role set on both can
				// therefore be listed twice; the caller's address table absorbs the repeat.
				strSQL = "SELECT * FROM AMS_ItemRole WHERE (ItemID = @MinorItemID OR ItemID = @MajorItemID) " +
					"AND (ContractID = @ContractID) " +
						 "AND ((EventType <> 0 AND EventType IS NOT NULL) AND (ExternalEmailId IS NULL AND PersonID_ IS NULL))";
			}
			else
			{
				strSQL = "SELECT * FROM AMS_ItemRole WHERE (ItemID = @MinorItemID OR ItemID = @MajorItemID) AND (ContractID = @ContractID) " +
						 "AND ((EventType <> 0 AND EventType IS NOT NULL) AND (ExternalEmailId IS NULL AND PersonID_ IS NULL)) " +
						 "AND (Permission = 'W')";
			}
				


			try
			{
				IDataParameter parameter = m_oDbProvider.CreateParameter("@MinorItemID", m_strItemID );
				IDataParameter parameter3 = m_oDbProvider.CreateParameter("@MajorItemID", m_strMajorItemID );

				IDataParameter parameter2 = m_oDbProvider.CreateParameter("@ContractID", strContractID);

				rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL, parameter, parameter3, parameter2);

				arrRoleIDs = new ArrayList();
				while(rdr != null && rdr.Read())
				{
					object objEventType = rdr["EventType"];
					// EventType is a bit mask tested against nEventType. A stored 5 matches event
					// 4 (5 & 4 = 4) but not event 2 (5 & 2 = 0).
					if(!Convert.IsDBNull(objEventType) && ((Convert.ToInt32(objEventType) & nEventType) > 0))
					{
						object objRoleID = rdr["RoleID"];
						if(objRoleID != null)
							arrRoleIDs.Add(Convert.ToString(objRoleID));
					}
				}
			}
			finally
			{
				if(rdr != null)
					rdr.Close();
			}

			return arrRoleIDs;
		}
		//--------------------------------------------------------
		private ArrayList GetUserGroupsExternalEmailNotifications(int nEventType, String strContractID)
		{
			if(this.m_strItemID == null)
				return null;

			ArrayList emailAddresses = new ArrayList();

			// Item-role rows for the step itself are used first.
			IList itemRoles = ItemRole.get_All_For_Contract_Item(this.m_oDbProvider,strContractID,m_strItemID);

			foreach(ItemRole ir in itemRoles)
			{
				AddItemEmailAddresses(emailAddresses, nEventType, ir);
			}
			
			// If none found for the minor item look for entries for the major item.
			if(itemRoles.Count == 0)
			{
				// The fallback depends on the step having no item-role rows at all, not on none
				// matching the event. Step rows set for other events therefore still block the
				// major item's rows.
				IList majorItemRoles = ItemRole.get_All_For_Contract_Item(this.m_oDbProvider,strContractID,m_strMajorItemID);
				foreach(ItemRole ir in majorItemRoles)
				{
				
					AddItemEmailAddresses(emailAddresses, nEventType, ir);
				}				
			}


			return emailAddresses;
		}

		private void AddItemEmailAddresses(ArrayList emailAddresses, int nEventType, ItemRole itemRole)
		{
			// A row can contribute both a person or group address and an external address, and
			// each part checks the event mask separately. No disabled or auto-import check is made
			// here.
			if(itemRole.PersonID_ != null && itemRole.PersonID_.Length > 0)
			{
				String	strPersonID = itemRole.PersonID_;
				Person	person = new Person(this.m_oDbProvider, strPersonID);
			
				if(person!=null && (itemRole.EventType & nEventType) > 0)
				{				
					// A group is expanded to member addresses through LDAP only when its directory
					// service ID and distinguished name are both set. Otherwise the group adds
					// nothing.
					if(person.IsGroup)
					{
						if(person.DirectoryServiceID != null && person.DirectoryServiceID.Length > 0 &&
							person.DistinguishedName != null && person.DistinguishedName.Length > 0)
						{
							LdapUtil ldpUtil = new LdapUtil(new DirectoryServiceConnection(this.m_oDbProvider, person.DirectoryServiceID));
							ArrayList arrEmailAddresses = ldpUtil.GetEmailAddressesOfGroupMembers(person.DistinguishedName);
							emailAddresses.AddRange(arrEmailAddresses);
						}

					}
					else if(person.Email != null && person.Email.Length > 0)
					{
						emailAddresses.Add(person.Email);
					}
				}
			}

			if(itemRole.ExternalEmailId != null && itemRole.ExternalEmailId.Length > 0)
			{
				String strEmailRepositoryID = itemRole.ExternalEmailId;
				// The external address comes from the email repository entry the row points to.
				EmailRepository emailRep = EmailRepository.get_Instance(m_oDbProvider, strEmailRepositoryID);
				
				if(emailRep != null && (itemRole.EventType & nEventType) > 0)
				{
					emailAddresses.Add(emailRep.ExternalEmailAddress);
				}
			}
		}


		public Hashtable GetUsersEmailAddressWithEditPriveleges(String strApplicationID, String strContractID)
		{
			Hashtable hashEmailAddresses = new Hashtable();

			int sendFlagUserWithEditPriveledges = 0;
			// The flag is read for this application and contract. A null or 0 value returns an
			// empty table, which callers still merge into as usual.
			Object objSendFlag= this.GetSendEmailToUsersWithEditPrivelegesFlag(strApplicationID,strContractID);
			if(objSendFlag != null)
				sendFlagUserWithEditPriveledges = Convert.ToInt32(objSendFlag);

			if(sendFlagUserWithEditPriveledges == 0)
				return hashEmailAddresses;

			// A null application ID also yields an empty table. Otherwise each edit-permitted role
			// that has an assigned person contributes that person's address, filtered through
			// GetUserEmailAddress.
			if(strApplicationID != null)
			{
				Hashtable hashRoleIDsWithEditPermission = GetRolesWithEditPermission(strContractID);
				Hashtable hashAssignedUser_Roles = GetAssignedUsersAndRoles(strApplicationID);
					
				if(hashAssignedUser_Roles != null && hashRoleIDsWithEditPermission != null)
				{
					System.Collections.IDictionaryEnumerator myEnumerator = hashRoleIDsWithEditPermission.GetEnumerator();
					//for each Role with edit permission check if someone is assigned
					while ( myEnumerator.MoveNext() )
					{
						String strRoleID = myEnumerator.Key.ToString();
						if(hashAssignedUser_Roles.ContainsKey(strRoleID))
						{
							String strPersonID = hashAssignedUser_Roles[strRoleID].ToString();
							string strEmail = GetUserEmailAddress(strPersonID);
							if (!string.IsNullOrEmpty(strEmail))
							{
								if (!hashEmailAddresses.ContainsKey(strEmail))
									hashEmailAddresses.Add(strEmail, strEmail);
							}
								
						}
					}

				}
			}

			return hashEmailAddresses;
		}


		public string GetUserEmailAddress(string personID)
		{
			// Returns an empty string for disabled users, and for auto-imported users unless their
			// preference value is non-zero. Otherwise it returns person.Email, which may itself be
			// null or empty, so callers test with IsNullOrEmpty.
			String strFinalEmailAddress = String.Empty; 

			Person person = new Person(this.m_oDbProvider, personID);
			if(!person.IsDisabled) // ignore disabled users
			{
				if (person.IsAutoImported)
				{
					#region Only Send Email to AutoImport people if the preference is set.
					int sendFlagForAutoImportedUsers = 0;
					Object objSendFlag= this.GetSendEmailToAutoImportedUsersFlag(personID);
					if(objSendFlag != null)
						sendFlagForAutoImportedUsers = Convert.ToInt32(objSendFlag);

					if(sendFlagForAutoImportedUsers == 0)
						return strFinalEmailAddress;
					#endregion
				}

				strFinalEmailAddress = person.Email;
			}

			return strFinalEmailAddress;
		}

		//--------------------------------------------------------
		public Hashtable GetAssignedUsersAndRoles(String strApplicationID)
		{
			if(this.m_strItemID == null)
				return null;

			Hashtable hashPersonRoles = null;  //Key = RoleID, Value = PersonID

			IDataReader rdr = null;
			try
			{
				string	strSQL = "SELECT * FROM AMS_AppAssignments WHERE ApplicationID = @ApplicationID";
				
				IDataParameter parameter = m_oDbProvider.CreateParameter("@ApplicationID", strApplicationID );
				rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL, parameter);

				hashPersonRoles = new Hashtable();
				while(rdr != null && rdr.Read())
				{
					object objRoleID = rdr["RoleID"];
					object objPersonID = rdr["PersonID"];
					if(objRoleID!=null && objPersonID!=null)
					{
						// Add throws ArgumentException if the same RoleID appears twice for an
						// application, so the map holds exactly one person per role.
						hashPersonRoles.Add(Convert.ToString(objRoleID), Convert.ToString(objPersonID));
					}
				}
				
			}
			finally
			{
				if(rdr != null)
					rdr.Close();

			}

			return hashPersonRoles;
		}
		//--------------------------------------------------------

		private void InitMinorWorkflowItemObject(IDataReader dbReader)
		{
			// String columns go through Convert.ToString, which turns DBNull into an empty string.
			// Integer columns are skipped on DBNull, so they stay 0.
			Object objMajorItemId = dbReader["WFMajorItemID"];
			if(objMajorItemId!=null)
				m_strMajorItemID = Convert.ToString(objMajorItemId);

			Object objDescription = dbReader["WFMinorItemDesc"];
			if(objDescription!=null)
				m_strDescription = Convert.ToString(objDescription);

			Object objDataMajorItemID = dbReader["WFDataMajorItem"];
			if(objDataMajorItemID!=null)
				m_strDataMajorItemID = Convert.ToString(objDataMajorItemID);

			Object objRequired = dbReader["Required"];
			if(objRequired!=null && !Convert.IsDBNull(objRequired))
				m_nRequired = Convert.ToInt32(objRequired);

			Object objSortOrder = dbReader["SortOrder"];
			if(objSortOrder!=null && !Convert.IsDBNull(objSortOrder))
				m_nSortOrder = Convert.ToInt32(objSortOrder);

			Object objConditionStatus = dbReader["ConditionStatus"];
			if(objConditionStatus!=null && !Convert.IsDBNull(objConditionStatus))
				m_nConditionStatus = Convert.ToInt32(objConditionStatus);

			Object objNextItemID = dbReader["NextItemID"];
			if(objNextItemID!=null)
				m_strNextItemID = Convert.ToString(objNextItemID);

			Object objStepType = dbReader["WFMinorItemType"];
			if(objStepType!=null && !Convert.IsDBNull(objStepType))
				m_MinorItemType = Convert.ToInt32(objStepType);

		}

		//--------------------------------------------------------
		private void InitMinorWorkflowItemObject()
		{
			IDataReader dbReader = null;
			try
			{
				String	cmdText = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMinorItemID = @WFMinorItemID";
				IDataParameter parameter = m_oDbProvider.CreateParameter("@WFMinorItemID", m_strItemID);

				dbReader = m_oDbProvider.ExecuteDatareader(CommandType.Text, cmdText,parameter);
				
				// Only the first matching row is read.
				if(dbReader != null && dbReader.Read())
					InitMinorWorkflowItemObject(dbReader);
			}
			finally
			{
				if(dbReader != null)
					dbReader.Close();
			}
		}

		internal String Copy(String strNewWFMajorItemID)
		{
			// The new ID is created up front so it can be returned to MajorWorkflowItem.Copy.
			String strMinorItemID = m_oDbProvider.GetNewID().ToString();

			// The WHERE clause needs both the loaded major ID and this step's ID. PreviousItemID,
			// NextItemID and ConditionItemID are copied with the source row's values.
			string strSqlQuery = "INSERT Into AMS_WFMinorItemTpl "+ 
				"SELECT @NewMinorItemID, "+ 
				"@NewMajorItemID, "+ 
				"WFMinorItemDesc, WFMinorItemType, "+
				"PopupFileNameURL, "+
				"PopupWindowHeight, PopupWindowWidth, "+
				"Required, "+
				"SortOrder, "+
				"TimeSpentIncrement, "+
				"SendNoticeSC, "+
				"SendNoticeCustomer, "+
				"WFDataMajorItem, "+
				"ConditionStatus, "+
				"PreviousItemID, "+ 
				"NextItemID, "+ 
				"ConditionItemID,  "+
				"SelectionValue, " +
				"EmailStepComplete, "+
				"EmailRollback ,"+
				"EmailEdit, "+
				"EmailStepCompleted, "+
				"TrackSLA "+
				"FROM AMS_WFMinorItemTpl "+
				"WHERE WFMajorItemID = @MajorItemID AND WFMinorItemID = @MinorItemID "; 

			IDataParameter parameter = m_oDbProvider.CreateParameter("@NewMinorItemID", strMinorItemID);
			IDataParameter parameter2 = m_oDbProvider.CreateParameter("@NewMajorItemID", strNewWFMajorItemID);
			IDataParameter parameter3 = m_oDbProvider.CreateParameter("@MajorItemID", m_strMajorItemID);
			IDataParameter parameter4 = m_oDbProvider.CreateParameter("@MinorItemID", this.m_strItemID);

			if(m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlQuery, parameter, parameter2, parameter3, parameter4) > 0)
				return strMinorItemID;

			return null;

		}

		//--------------------------------------------------------
		private String GetSendEmailToAutoImportedUsersFlag(string personId)  
		{
			// The returned string is converted by GetUserEmailAddress, where null or 0 means no
			// email is sent.
			CompanyPreferences companyPref = new CompanyPreferences(this.m_oDbProvider, personId, "" ,"", false);
			return companyPref.GetPreferenceValue("SendEmailToAutoImportedUsers");

		}

		//--------------------------------------------------------
		private String GetSendEmailToUsersWithEditPrivelegesFlag(String applicationId, String ContractId)  
		{
			// Called by GetUsersEmailAddressWithEditPriveleges with an application ID and by
			// GetEmailNotificationRoles with an empty one. Both treat a null or 0 value as off.
			CompanyPreferences companyPref = new CompanyPreferences(this.m_oDbProvider, "", applicationId ,ContractId, false);
			return companyPref.GetPreferenceValue("SendEmailToUsersWithEditPriveleges");
		}

		
	}
}
