using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using AdminStudio.Trace;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// This class implements the workflow email setting functionality
	/// </summary>
	public class AMSEmailSettingsManager
	{
		private DBProvider		m_oDbProvider = null;
		private TraceLog		m_oTraceLog = null;
		private string			m_LoggedPersonId = string.Empty;

		/// <summary>
		/// getEventType walks this array from last to first and subtracts greedily. Entries must
		/// therefore stay in ascending value order, and each must exceed the sum of all earlier
		/// ones, for a stored total to split back into its parts.
		/// </summary>
		private int[]  aEventTypeList = {
											(int)SettingValue.stApplication , 
											(int)SettingValue.stApplicationSubmission , 
											(int)SettingValue.stIssueRespond ,
											(int)SettingValue.stIssueSubmission, 
											(int)SettingValue.stSLABroken };	
		
		
		/// <summary>
		/// dbProvider must be non-null because the trace object is fetched from it immediately.
		/// LoggedPersonID is handed to every GlobalEmail and ProjectEmail built here.
		/// </summary>
		public AMSEmailSettingsManager(DBProvider dbProvider,string LoggedPersonID)
		{
			this.m_oDbProvider = dbProvider;
			this.m_oTraceLog = this.m_oDbProvider.GetTraceObject();
			this.m_LoggedPersonId  = LoggedPersonID;
		}

		#region Global Email Settings
		/// <summary>
		/// For the given company ID, retrieves the global email setting information
		/// </summary>
		/// <param name="strCompanyID">Company Id for which the email settings needs to be retrieved</param>
		/// <returns>List containing settings</returns>
		public ArrayList GetGlobalEmailSettings(string strCompanyID)
		{
			ArrayList NotificationList = null; 
	
			try
			{
				// Each helper catches and logs its own query errors, so one failing query does not
				// stop the next. The caller gets the entries added so far rather than null.
				NotificationList = new ArrayList();

				// Fill order is roles, then custom addresses, then persons. The loop at the end of
				// GetPersonsToNotify visits every entry already in the list, so moving that call
				// changes which entries get a Person lookup.
				GetRolesToNotify(strCompanyID	, ref NotificationList);
				GetCustomGlobalEmailsToNotify(strCompanyID,ref NotificationList);
				GetPersonsToNotify(strCompanyID	, ref NotificationList);
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetGlobalEmailSettings Exception raised: {0}", ex.Message));
			}

			return NotificationList;
		}

		/// <summary>
		/// Sets the EventType notification properites into the passed global email srrting object.
		/// </summary>
		/// <param name="iEventType">EventType value</param>
		/// <param name="objGlobalEmail">Global Email Setting object</param>
		private void SetGlobalEmailNotification(int iEventType, GlobalEmail objGlobalEmail)
		{
			// Flags are only ever set to true. Flags for event types not contained in iEventType
			// keep whatever the object already holds, and parts the switch does not recognise are
			// ignored.
			ArrayList arrEvent = null;         
			
			//get the EventType as array list, that makes up the iEventType 
			arrEvent = getEventType(iEventType);
			
			//Set the properites for the notification list 
			for(int i = 0 ; i < arrEvent.Count ; i++)
			{
				switch((int)arrEvent[i])
				{
					case (int)SettingValue.stApplication:
						objGlobalEmail.NotifyOnAppStatusChanged = true;
						break;
					case (int)SettingValue.stApplicationSubmission:
						objGlobalEmail.NotifyOnAppSubmission = true;
						break;
					case (int)SettingValue.stIssueRespond:
						objGlobalEmail.NotifyOnIssueRespond = true;
						break;
					case (int)SettingValue.stIssueSubmission:
						objGlobalEmail.NotifyOnIssueSubmission = true;
						break;
					case (int)SettingValue.stSLABroken :
						objGlobalEmail.NotifyOnSLABroken = true;
						break;
				}			
			}
		}

        
		/// <summary>
		/// Retrieves the Roles settings from the database, for notification
		/// </summary>
        /// <param name="strCompanyID">CompanyID</param>
		/// <param name="NotificationList">Antribute to this list, the Role email settings </param>
		/// <returns>Success or Fail</returns>
		private bool GetRolesToNotify(string strCompanyID  , ref ArrayList NotificationList)
		{
			IDataReader dr = null;
			bool returnValue = false;

			try
			{
                // The RIGHT OUTER JOIN keeps every role of the company even when it has no
                // AMS_GlobalEmails row. Such a row has a NULL EventType, so the role is listed
                // with no flags set. A role with several global email rows appears once per row.
                string strSQL = "SELECT  AMS_Roles.RoleID, AMS_Roles.RoleName, AMS_GlobalEmails.CompanyID, AMS_GlobalEmails.EventType" + " FROM " +
                    " AMS_GlobalEmails RIGHT OUTER JOIN AMS_Roles ON AMS_GlobalEmails.RoleID = AMS_Roles.RoleID" +
                    " WHERE AMS_Roles.CompanyID='" + SqlEscape(strCompanyID) + "' order by AMS_Roles.RoleName";
				dr = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				while (dr.Read())
				{
					GlobalEmail objGlobalMail;
					string strRoleId = Convert.ToString(dr[dr.GetOrdinal("RoleID")]);

					//Create the global email setting object  
					objGlobalMail = new GlobalEmail(this.m_oDbProvider,GlobalSubscriberType.gstRole, this.m_LoggedPersonId);

					objGlobalMail.RoleID = strRoleId;					
					objGlobalMail.RoleName = dr.GetString(dr.GetOrdinal("RoleName"));
					objGlobalMail.SubscriberType = GlobalSubscriberType.gstRole;

					//if retrived EventType has some value, then make the properties accordingly set
					if(!dr.IsDBNull(dr.GetOrdinal("EventType")) )
					{
						int iEventType = dr.GetInt32(dr.GetOrdinal("EventType")); 
						SetGlobalEmailNotification(iEventType, objGlobalMail);
					}
					//add this object into the list class
					NotificationList.Add(objGlobalMail);
				}
				returnValue = true ;
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetRolesToNotify Exception raised: {0}", ex.Message));
				returnValue = false;
			}
			finally
			{
				if(dr != null && !dr.IsClosed)
				{
					dr.Close();
				}

				if(dr != null)
				{
					dr.Dispose();
				}
			}

			return returnValue;
		}

		/// <summary>
		///  Retrieves the Global EMail settings based on the Custom Emails
		/// </summary>
		/// <param name="strCompanyID">Company Id</param>
		/// <param name="NotificationList">List to attribute the resultant global email settings</param>
		/// <returns>Success or Fail</returns>
		private bool GetCustomGlobalEmailsToNotify(string strCompanyID  ,ref ArrayList NotificationList)
		{
			IDataReader dr = null;
			bool returnValue = false  ;


			try
			{
				// The inner join returns only repository addresses referenced by this company's
				// global rows. DISTINCT includes EventType, so one address stored with two
				// different EventType values yields two entries.
				string strSQL = "SELECT DISTINCT EventType ,e.ExternalEmailId, e.ExternalEmailAddress FROM AMS_GlobalEmails g " +
					"INNER JOIN ams_EmailRepository e ON " +
					"e.ExternalEmailId = g.ExternalEmailId WHERE g.CompanyID='" + SqlEscape(strCompanyID) + "' ORDER BY e.ExternalEMailID";
				dr = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				while (dr.Read())
				{
					GlobalEmail objGlobalMail  = new GlobalEmail(m_oDbProvider , GlobalSubscriberType.gstExternal , this.m_LoggedPersonId);
					objGlobalMail.CustomEmail = dr.GetString(dr.GetOrdinal("ExternalEmailAddress"));
					
					object oidEmailID = dr[ dr.GetOrdinal("ExternalEmailID")];

					if ( !Convert.IsDBNull(oidEmailID) )
						objGlobalMail.CustomEmailID= Convert.ToString(oidEmailID);

					if(!dr.IsDBNull(dr.GetOrdinal("EventType")) )
					{
						int iEventType = dr.GetInt32(dr.GetOrdinal("EventType")); 
						SetGlobalEmailNotification(iEventType , objGlobalMail);
					}
					objGlobalMail.SubscriberType= GlobalSubscriberType.gstExternal;
					NotificationList.Add(objGlobalMail );
				}
				returnValue = true ;
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetCustomGlobalEmailsToNotify Exception raised: {0}", ex.Message));
				
				returnValue = false;
			}
			finally
			{
				if(dr != null && !dr.IsClosed)
				{
					dr.Close();
				}

				if(dr != null)
				{
					dr.Dispose();
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Retrieves the person email settings for the given Company ID and
		/// fills in the email address of each person.
		/// </summary>
		/// <param name="strCompanyID">Company ID to which the person belongs to</param>
		/// <param name="NotificationList">List to which the person email settings are added</param>
		/// <returns>Success or Fail</returns>
		private bool GetPersonsToNotify(string strCompanyID  ,ref ArrayList NotificationList)
		{
			IDataReader dr = null ;
			bool returnValue = false;
			try
			{
				// The plain join on PersonID_ lists only persons that have a global email row,
				// once per row.
				string strSQL = string.Format(
					"SELECT AMS_Person.PersonID, AMS_Person.UserName, AMS_GlobalEmails.CompanyID, AMS_GlobalEmails.EventType FROM "+
					" AMS_GlobalEmails, AMS_Person "+
					" WHERE AMS_GlobalEmails.PersonID_ = AMS_Person.PersonID AND AMS_Person.CompanyID='{0}' order by AMS_Person.UserName"
					, SqlEscape(strCompanyID));
				
				dr = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				while (dr.Read())
				{
					GlobalEmail objGlobalMail;

					string strPersonId = Convert.ToString(dr[dr.GetOrdinal("PersonID")]);

					//Create a new email setting object, pass the person ID to it
					objGlobalMail = new GlobalEmail(this.m_oDbProvider, GlobalSubscriberType.gstPerson, this.m_LoggedPersonId );
					
					objGlobalMail.PersonID = strPersonId ;
					objGlobalMail.PersonEmail = dr.GetString(dr.GetOrdinal("UserName"));
					objGlobalMail.SubscriberType = GlobalSubscriberType.gstPerson;

					//if the retrieved value is not null then set the eventtype property to the email setting object
					if(!dr.IsDBNull(dr.GetOrdinal("EventType")) )
					{
						int iEventType = dr.GetInt32(dr.GetOrdinal("EventType")); 
						SetGlobalEmailNotification(iEventType, objGlobalMail);
					}
					//store this object in the list class
					NotificationList.Add(objGlobalMail);
				}
				returnValue = true ;
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetPersonsToNotify Exception raised: {0}", ex.Message));
				returnValue = false;
			}
			finally
			{
				if(dr != null &&  !dr.IsClosed)
				{
					dr.Close();
				}

				if(dr != null)
				{
					dr.Dispose();
				}
			}
			
			//Get Email address for the person Name
			foreach( GlobalEmail objMail in  NotificationList )
			{
				// This loop is outside the try, so an exception here reaches
				// GetGlobalEmailSettings and is logged there. It runs even when the query failed.
				// It visits every entry in the list, including the role and custom entries added
				// before, and replaces the UserName read above with UserNameEx.
				Person personObj = new Person(this.m_oDbProvider , objMail.PersonID);
				
				if ( personObj != null )
					objMail.PersonEmail =  personObj.UserNameEx;			
			}		
			return returnValue ;
		}

		/// <summary>
		/// Update the Given Global Email Settings, into the database 
		/// </summary>
		/// <param name="strCompanyID">Company Id to for which this is updated</param>
		/// <param name="GlobalEmailList">List containing the Settings to be updated</param>
		/// <returns>success or failure</returns>
		public bool UpdateEmailSettings(string strCompanyID , ArrayList GlobalEmailList)
		{
			// Starts true so that an empty list reports success.
			bool returnValue = true;

			if ( GlobalEmailList.Count > 0)
			{
				for(int i = 0 ; i< GlobalEmailList.Count ; i++)
				{
					GlobalEmail objGlobalMail = (GlobalEmail) GlobalEmailList[i];

					// Update is evaluated before returnValue, so every item is saved even after an
					// earlier failure, and the result is true only if all updates succeed.
					// Swapping the operands would short-circuit and skip the remaining saves.
					returnValue = objGlobalMail.Update(strCompanyID) && returnValue;
				}
			}
			return returnValue ; 

		}
	#endregion 

		#region Project Email Settings
		/// <summary>
		/// For the given project, retrieves the project email setting information
		/// </summary>
		/// <param name="strProjectID">Project Id for which the email settings needs to be retrieved</param>
		/// <returns>List containing settings</returns>
		public ArrayList  GetProjectEmailSettings(string strCompanyID  , string strProjectID)
		{
			ArrayList NotificationList = null;
			
			try
			{
				NotificationList  = new ArrayList();

				// Fill order is roles, persons, then custom addresses. The name lookup at the end
				// of GetPersonsToNotifyForProject therefore sees the role entries but not the
				// custom ones, and it skips entries without a PersonID.
				GetProjectRolesToNotify(strCompanyID, strProjectID , ref NotificationList);
				GetPersonsToNotifyForProject(strCompanyID , strProjectID , ref NotificationList);
				GetCustomProjectEmailsToNotify(strProjectID , ref NotificationList);

		
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetProjectEmailSettings Exception raised: {0}", ex.Message));
			}
			return NotificationList;
		}

		/// <summary>
		/// Sets the EventType notification properites into the passed project email srrting object.
		/// </summary>
		/// <param name="iEventType">EventType value</param>
		/// <param name="objProjectEmail">Project Email Setting object, where the properties needs to be set.</param>
		public void SetProjectEmailNotification(int iEventType, ProjectEmail  objProjectEmail)
		{
			// As in SetGlobalEmailNotification, flags are only set to true, and parts of
			// iEventType outside the five listed types are dropped.
			ArrayList arrEvent = null;         
			
			//get the EventType as array list, that makes up the iEventType 
			arrEvent = this.getEventType(iEventType);

			//set the properties
			for(int i = 0 ; i < arrEvent.Count ; i++)
			{
				switch((int)arrEvent[i])
				{	
					case (int)SettingValue.stApplication :
						objProjectEmail.NotifyOnAppStatusChanged = true;
						break;		
					case (int)SettingValue.stApplicationSubmission :
						objProjectEmail.NotifyOnAppSubmission = true;
						break;
					case (int)SettingValue.stIssueRespond :
						objProjectEmail.NotifyOnIssueRespond = true;
						break;
					case (int)SettingValue.stIssueSubmission :
						objProjectEmail.NotifyOnIssueSubmission = true;
						break;
					case (int)SettingValue.stSLABroken :
						objProjectEmail.NotifyOnSLABroken = true ;
						break;
				}			
			}
		}

		/// <summary>
		///  This method returns the project specific role based notification settings.
		/// </summary>
		/// <param name="strCompanyID">Company Id</param>
		/// <param name="strProjectID">Project Id</param>
		/// <param name="ProjectNotificationList">List to which the "ProjectEmail" object instances are added 
		///                                       containing project notification settings</param>
		/// <returns>success or failure</returns>
		private bool  GetProjectRolesToNotify(string strCompanyID , string strProjectID, ref ArrayList  ProjectNotificationList)
		{
			IDataReader dr = null ;
			bool returnValue = false;
			try
			{
				// The first SELECT lists roles that have a row for this project. The UNION adds
				// every other company role with a NULL EventType, so each company role appears at
				// least once. UNION also removes rows that are exact duplicates.
				string strSQL =  
					" SELECT  AMS_Roles.RoleID, AMS_Roles.RoleName,  AMS_ProjectEmails.EventType " + 
					" FROM  AMS_ProjectEmails INNER JOIN AMS_Roles ON " + 
					" AMS_ProjectEmails.RoleID_ = AMS_Roles.RoleID" +
					" WHERE AMS_ProjectEmails.ContractID_ = '" + SqlEscape(strProjectID) + "' and  CompanyID= '" + SqlEscape(strCompanyID) + "' UNION " +
					" SELECT AMS_Roles.RoleID, AMS_Roles.RoleName,  null  FROM ams_roles where roleid not in " +
					" (SELECT  AMS_Roles.RoleID " + 
					" FROM  AMS_ProjectEmails INNER JOIN AMS_Roles ON " +
					" AMS_ProjectEmails.RoleID_ = AMS_Roles.RoleID" +
					" WHERE AMS_ProjectEmails.ContractID_ = '" + SqlEscape(strProjectID) + "') and  CompanyID= '" + SqlEscape(strCompanyID) + "' order by RoleName";
					

				dr = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);
				
				ProjectEmail objProjectEmail = null;
				while (dr.Read())
				{
					string strRoleId = Convert.ToString(dr[dr.GetOrdinal("RoleID")]);

					//Create the email setting object 
					objProjectEmail  = new ProjectEmail(this.m_oDbProvider,GlobalSubscriberType.gstRole, this.m_LoggedPersonId);

					objProjectEmail.RoleID = strRoleId;					
					objProjectEmail.RoleName = dr.GetString(dr.GetOrdinal("RoleName"));

					//if the retrieved data is not null then set the properties accordingly.
					if(!dr.IsDBNull(dr.GetOrdinal("EventType")) )
					{
						int iEventType = dr.GetInt32(dr.GetOrdinal("EventType")); 
						SetProjectEmailNotification(iEventType, objProjectEmail);
					}
					//Add it to the given list class.
					ProjectNotificationList.Add(objProjectEmail);
				}
				returnValue = true;
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetProjectRolesToNotify Exception raised: {0}", ex.Message));
				returnValue = false;
			}
			if( dr != null)
			{
				dr.Close();
			}
			
			return returnValue;
		}
	
		/// <summary>
		/// Get the specific project custom email settings
		/// </summary>
		/// <param name="strContractID">Project ID</param>
		/// <param name="ProjectNotificationList">List to which properties of email settings will be attributed</param>
		/// <returns>Success or failure</returns>
		private bool GetCustomProjectEmailsToNotify( string strContractID , ref ArrayList  ProjectNotificationList)
		{

			IDataReader dr = null;
			ProjectEmail objProjectEmail = null ;
			bool returnValue = false;
			
			try
			{
				// The WHERE on ContractID_ discards repository rows that the outer join left
				// unmatched, so only addresses linked to this project are returned, once per
				// distinct EventType.
				string strSQL = String.Format(
					"SELECT DISTINCT ContractID_, EventType ,e.ExternalEmailId,e.ExternalEmailAddress FROM AMS_ProjectEmails g "+
					"RIGHT OUTER JOIN ams_EmailRepository e ON e.ExternalEmailId = g.ExternalEmailId WHERE ContractID_='{0}' "+
					"ORDER BY e.ExternalEMailID",SqlEscape(strContractID));                       
				
				dr = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				while (dr.Read())
				{
					objProjectEmail = new ProjectEmail(this.m_oDbProvider , GlobalSubscriberType.gstExternal , this.m_LoggedPersonId);
					objProjectEmail.CustomEmail = dr.GetString(dr.GetOrdinal("ExternalEmailAddress"));
					object oidEmailID = dr[ dr.GetOrdinal("ExternalEmailID")];

					if ( !Convert.IsDBNull(oidEmailID) )
						objProjectEmail.CustomEmailID= Convert.ToString(oidEmailID);

					if(!dr.IsDBNull(dr.GetOrdinal("EventType")) )
					{
						int iEventType = dr.GetInt32(dr.GetOrdinal("EventType")); 
						SetProjectEmailNotification(iEventType , objProjectEmail);
					}
					ProjectNotificationList.Add(objProjectEmail );
				}
				returnValue = true ;
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetCustomProjectEmailsToNotify Exception raised: {0}", ex.Message));
				returnValue = false;
			}
			finally
			{
				if(dr != null &&  !dr.IsClosed)
				{
					dr.Close();
				}
			}
			return returnValue ;
		}

		/// <summary>
		/// Gets the Person notification settings for the given project
		/// </summary>
		/// <param name="strCompanyID">Company Id</param>
		/// <param name="projectID">Project Id</param>
		/// <param name="NotificationList"> List to which properties of email settings will be attributed</param>
		/// <returns>Success or failure</returns>
		private bool GetPersonsToNotifyForProject(string strCompanyID , string projectID  ,ref ArrayList NotificationList)
		{
			IDataReader dr = null;
			bool returnValue = false ;

			try
			{
				// Only persons with a row for this project are returned, once per row.
				string strSQL =   string.Format(
					"SELECT AMS_Person.PersonID, AMS_Person.UserName, AMS_ProjectEmails.EventType FROM "+
					"AMS_ProjectEmails, AMS_Person "+
					"WHERE AMS_ProjectEmails.PersonID_ = AMS_Person.PersonID AND AMS_Person.CompanyID='{0}' AND "+
					"AMS_ProjectEmails.ContractID_ = '{1}' order by AMS_Person.UserName"
					,SqlEscape(strCompanyID),SqlEscape(projectID));

				dr = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);
				
				while (dr.Read())
				{
					ProjectEmail objProjectEmail;

					string strPersonId = Convert.ToString(dr[dr.GetOrdinal("PersonID")]);

					objProjectEmail = new ProjectEmail(this.m_oDbProvider , GlobalSubscriberType.gstPerson , this.m_LoggedPersonId );

					objProjectEmail.PersonID = strPersonId ;
					objProjectEmail.SubscriberType = GlobalSubscriberType.gstPerson;
					
					if(!dr.IsDBNull(dr.GetOrdinal("EventType")) )
					{
						int iEventType = dr.GetInt32(dr.GetOrdinal("EventType")); 
						SetProjectEmailNotification(iEventType,objProjectEmail);
					}
				
					NotificationList.Add(objProjectEmail);
				}
				returnValue = true;
			}
			catch (Exception ex)
			{
				this.m_oTraceLog.LogError(string.Format("AMSEmailSettingsManager::GetPersonsToNotifyForProject Exception raised: {0}", ex.Message));
				returnValue = false ;
			}
			finally
			{
				if(dr != null &&  !dr.IsClosed)
				{
					dr.Close();
				}

				if(dr != null)
				{
					dr.Dispose();
				}
				
				//Get the Person name
				foreach( ProjectEmail objMail in  NotificationList )
				{
					// This runs in finally after the reader is closed, so it also runs when the
					// query failed, and exceptions thrown here escape the method. The PersonID
					// check skips the role entries added earlier.
					if ( objMail.PersonID != null && objMail.PersonID.Length > 0 )
					{					
						Person personObj = new Person(this.m_oDbProvider ,objMail.PersonID);					
						objMail.PersonEmail =  personObj.UserNameEx;
					}
				}		
			
			}
			return returnValue;
		}

		/// <summary>
		/// Using this method the project email settings are updated in to the database
		/// </summary>
		/// <param name="strProjectID">Project ID</param>
		/// <param name="ProjectEmailList">List containing Project email settings</param>
		public void UpdateProjectEmailSettings(string strProjectID , ArrayList ProjectEmailList)
		{
			// Update results are ignored. Every element must be a ProjectEmail, or the cast
			// throws.
			if ( ProjectEmailList.Count > 0)
			{
				for(int i = 0 ; i< ProjectEmailList.Count ; i++)
				{
					ProjectEmail objProjectMail = (ProjectEmail) ProjectEmailList[i];
					objProjectMail.Update(strProjectID);
				}
			}
		}
	#endregion

		#region Common functions used for both project and global settings


		/// <summary>
		/// This method returns the list containing the enum EmialEventType Value
		/// </summary>
		/// <param name="iEventTypeVal">Event Type Value</param>
		/// <returns>List of the event type values that make up the given value</returns>
		private ArrayList getEventType(int iEventTypeVal)
		{
			// Splits a stored EventType total into the aEventTypeList values that make it up,
			// largest first. Example with a hypothetical list of 1, 2, 4: input 5 takes 4, leaves
			// 1, takes 1, then stops. If all entries are positive, 0 returns an empty list. A
			// remainder smaller than every entry is dropped.
			int i;
			ArrayList arrEvent = null;
			
			arrEvent = new ArrayList();			
			
			for (i = this.aEventTypeList.GetUpperBound(0); i >=  this.aEventTypeList.GetLowerBound(0); i--)
			{
				if (iEventTypeVal >= this.aEventTypeList[i])
				{
					arrEvent.Add(this.aEventTypeList[i]);
					iEventTypeVal -=  this.aEventTypeList[i];
				}
				if (iEventTypeVal <= 0)
					break;
			}
			return arrEvent;
		}

		/// <summary>
		/// Doubles single quotes so that a value can be placed inside a SQL string literal
		/// </summary>
		private static string SqlEscape(string value)
		{
			// null passes through unchanged. String concatenation and string.Format then emit it
			// as an empty string.
			return value == null ? null : value.Replace("'", "''");
		}
		#endregion 
	}
}
