/*
 * Loads, edits, saves and deletes one user or directory group record in the AMS_Person table, and
 * works out which roles it holds. The constructor that takes an ID fills the fields from the
 * database; the other two start a new record that Update inserts. Property setters raise a dirty
 * flag. Update then writes the person row and rebuilds its role links inside a transaction, and
 * Delete removes them. Some getters reach the directory service through LdapUtil, and email,
 * distinguished name and role names are cached in fields after the first successful lookup. Roles
 * come from direct assignments plus the roles of directory groups whose security token appears in
 * the user's token groups.
 */
using System;
using System.Data;
using System.Collections;

using AdminStudio.Data;
using AdminStudio.Trace;

namespace AMSBusinessLayer
{
	/// <summary>
	/// To maintain the Person Information to the database
	/// </summary>
	public class Person
	{
		#region Objects

		private string 		m_strPersonID;
		private string 		m_strCompanyID;
		private string 		m_strCompanyName;
		private string		m_strRoleNames;
		private string 		m_strUserName;
		private string 		m_strPassword;
		private string 		m_strLocation;
        private string 		m_strEmail = "";
		private string 		m_strDirectoryServiceID;
		private bool 		m_bIsGroup;
		private bool		m_bIsDisabled;
        private string      m_strDistinguishedName = "";
        /// <summary>
        /// Set by the two constructors that start a new record and by any setter that changes a
        /// value; Update does nothing while it is false.
        /// </summary>
        private bool        m_bIsDirty;
		/// <summary>
		/// Holds role IDs as strings, either from GetCompleteRoles or from the Roles setter.
		/// UpdatePersonRoleData writes role links only when this is non-null.
		/// </summary>
		private ArrayList	m_oRoleList;
		/// <summary>
		/// True only when the list was filled from the database and directory. In that case it also
		/// holds group-inherited roles, which UpdatePersonRoleData must not save as explicit
		/// assignments.
		/// </summary>
		private bool		m_bRolesLoaded;
		private string 		m_strErrorMessage = "";
        private bool        m_bIsAutoImported;

        private DBProvider  m_oDbProvider;
        #endregion
		#region Constructor

        /// <summary>
        /// The record starts dirty, so a later Update inserts it under a new ID even if no setter
        /// is called.
        /// </summary>
        public Person( DBProvider dbProvider )
        {
            this.m_oDbProvider = dbProvider;
            m_bIsDirty = true;
        }

        /// <summary>
        /// Builds an unsaved record from directory data, as AutoImportLDAPUser does. PersonID stays
        /// null until Update inserts the row.
        /// </summary>
        public Person( DBProvider dbProvider,  string strUserName, string strDistinguishedName, string strDirectoryServiceID, bool bIsGroup )
		{
            this.m_oDbProvider = dbProvider;
            this.m_strUserName = strUserName;
            this.m_strDistinguishedName = strDistinguishedName;
            this.m_strDirectoryServiceID = strDirectoryServiceID;
            this.m_bIsGroup = bIsGroup;
            this.m_bIsDirty = true;
		}
	
        public Person( DBProvider dbProvider,  string strPersonID )
		{
            // With a null or empty ID the constructor returns before storing the provider, so
            // every field keeps its default, including the provider.
            if( strPersonID == null || strPersonID.Length == 0 )
                return;

            this.m_oDbProvider = dbProvider;
            this.m_strPersonID = strPersonID;
            
			// A record loaded here is not dirty, so Update returns false until some setter changes
			// a value.
			InitPersonObject();
		}

		#endregion 
        
		#region Properties

        public  string PersonID
        {
            get { return this.m_strPersonID; }
        }

        public string Name
        {
            // Filled only by InitPersonObject; on a record that was not loaded from the database
            // this is an empty string.
            get { return fullName; }
        }

        public string CompanyID
        {
            get { return this.m_strCompanyID; }
            set
            {
                if (value != this.m_strCompanyID)
                {
                    this.m_strCompanyID = value;
                    m_bIsDirty = true;
                }
            }
        }

        public  string CompanyName
		{
            get { return this.m_strCompanyName; }
		}

        public Company Company
        {
            get 
            {
                // Builds a new Company from the database on every read rather than caching one.
                if (this.m_strCompanyID != null)
                    return new Company(this.m_oDbProvider, this.m_strCompanyID);

                return null;
            }
        }

        private string fullName = string.Empty;
        private string loggedInUserID = string.Empty;

        public string LoggedInUserID
        {
            // Write-only. AddAuditTrail records this value as the acting user, and it stays empty
            // unless a caller sets it.
            set { loggedInUserID = value; }
        }
		
        public string UserNameEx
		{
			get 
            { 
                string strUser = this.m_strUserName;
                // Without a directory service the plain stored user name is returned.
                if(this.m_strDirectoryServiceID != null && this.m_strDirectoryServiceID.Length > 0 )
                {
                    DirectoryServiceConnection oDirectoryService = null;
                    // If the connection cannot be built, the error is logged and the plain user
                    // name is returned instead of throwing.
                    try
                    {
                        oDirectoryService = new DirectoryServiceConnection(this.m_oDbProvider, this.m_strDirectoryServiceID );
                    }
                    catch(Exception e)
                    {
                        WebTrace.Instance.LogError( e.ToString() );
                    }

                    if( oDirectoryService != null )
                    {
                        string strDomainName = oDirectoryService.DomainName;
                        if( oDirectoryService.DirectoryServiceName.Length > 0 )
                            strDomainName = oDirectoryService.DirectoryServiceName;

                        strUser = string.Format( "{0}\\{1}", strDomainName, this.m_strUserName );
                    }
                }

                return strUser;
			}
		}

        public string UserNameEx2
        {
            get
            {
                string strUser = this.m_strUserName;
                if (this.m_strDirectoryServiceID != null && this.m_strDirectoryServiceID.Length > 0)
                {
                    // This first connection, built for the full-name lookup, sits outside the try
                    // block, so an exception from it reaches the caller instead of being logged.
                    LdapUtil o = new LdapUtil(new DirectoryServiceConnection(this.m_oDbProvider, this.m_strDirectoryServiceID));
                    string fullname = o.GetFullNameForLDAPUser(this.m_strDistinguishedName);

                    DirectoryServiceConnection oDirectoryService = null;
                    try
                    {
                        oDirectoryService = new DirectoryServiceConnection(this.m_oDbProvider, this.m_strDirectoryServiceID);
                    }
                    catch (Exception e)
                    {
                        WebTrace.Instance.LogError(e.ToString());
                    }

                    if (oDirectoryService != null)
                    {
                        string strDomainName = oDirectoryService.DomainName;
                        if (oDirectoryService.DirectoryServiceName.Length > 0)
                            strDomainName = oDirectoryService.DirectoryServiceName;

                        strUser = string.Format("{0}\\{1} ({2})", strDomainName, this.m_strUserName, fullname);
                    }
                }
               
                return strUser;
            }
        }

        public string UserType
        {
            get 
            { 
                string xUserType = string.Empty;
                // Null and empty directory IDs both count as database users here, whereas
                // IsAMSUser treats only null that way.
                if ( string.IsNullOrEmpty(this.m_strDirectoryServiceID) )
                    xUserType = "Database User";
                else
                {
                    if (this.m_bIsGroup)
                        xUserType = "LDAP Group";
                    else
                        xUserType = "LDAP User";
                }

                return xUserType;
            }
        }

		public string UserName
		{
			get { return this.m_strUserName; }
			set
            {
                // Each setter below marks the record dirty only when the value actually changes,
                // so assigning the same value does not force a save.
                if (value != this.m_strUserName)
                {
                    this.m_strUserName = value;
                    m_bIsDirty = true;
                }
            }
		}

		public string Password
		{
			get { return this.m_strPassword; }
			set
            {
                if (m_strPassword != value)
                {
                    this.m_strPassword = value;
                    m_bIsDirty = true;
                }
			}
		}
		
		public string Email
		{
			get 
            { 
                // The directory is queried only when no email is stored and a directory ID is set.
                // A non-empty result is cached, but an empty result leads to a new lookup on the
                // next read.
                if( m_strEmail.Length <= 0 && this.m_strDirectoryServiceID != null )
                {
                    LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(this.m_oDbProvider, this.m_strDirectoryServiceID) );
                    string strEmail = ldapUtil.GetEmailAddress( this.m_strDistinguishedName );
                    if( strEmail != null && strEmail.Length > 0 )
                        m_strEmail = strEmail;
                }

                return this.m_strEmail;
			}
            set 
			{ 
                if( m_strEmail != value )
                {
                    m_strEmail = value;
                    m_bIsDirty = true; 
                }
			}
		}

        public string Location
		{
			get { return this.m_strLocation; }
            set 
			{ 
				if( value != this.m_strLocation )
                {
                    this.m_strLocation = value;
                    m_bIsDirty = true; 
                }
			}
		}

        public string DistinguishedName
        {
            get 
            {
                // The lookup runs only for a blank stored name, a directory ID, and a non-empty
                // user name.
                if( this.m_strDistinguishedName.Trim().Length <= 0 && this.m_strDirectoryServiceID != null && this.m_strUserName != null && this.m_strUserName.Length > 0 )
                {
                    string strUserName = this.m_strUserName;
                    int iIndex = this.m_strUserName.IndexOf( "\\" );
                    if( iIndex > 0 )
                        strUserName = this.m_strUserName.Substring( iIndex + 1 );

                    LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection( this.m_oDbProvider, this.m_strDirectoryServiceID ) );
                    string distinguishedName = ldapUtil.GetUserDistinguishedName( strUserName );

                    // Only a non-empty result is cached, so a failed lookup is repeated on every
                    // read.
                    if( distinguishedName != null && distinguishedName.Length > 0 )
                        m_strDistinguishedName = distinguishedName;
                }

                return this.m_strDistinguishedName;
            }
            // Unlike the setters above, this one and DirectoryServiceID mark the record dirty even
            // when the value is unchanged.
            set { this.m_strDistinguishedName = value; m_bIsDirty = true; }
        }


        public  string DirectoryServiceID
        {
            get { return this.m_strDirectoryServiceID; }
            set { this.m_strDirectoryServiceID = value; m_bIsDirty = true; }
        }

        public bool IsGroup
		{
			get { return this.m_bIsGroup; }
		}

        public bool IsAutoImported
        {
            get { return this.m_bIsAutoImported; }
            set
            {
                if (this.m_bIsAutoImported != value)
                {
                    this.m_bIsAutoImported = value;
                    m_bIsDirty = true;
                }
            }
        }

		public bool IsDisabled
		{
			get { return this.m_bIsDisabled; }
			set 
			{ 
				if( this.m_bIsDisabled != value )
                {
                    this.m_bIsDisabled = value; 
                    m_bIsDirty = true;
                }
			}
		}

		public bool IsAMSUser
		{
            get 
            {
                // Only a null directory ID makes this true; an empty string still counts as a
                // directory user.
                if (this.m_strDirectoryServiceID != null)
                    return false;

                return true;

            }
		}

        public string RoleNames
        {
            get 
            {
                // Cached after the first successful query. If the person has no roles the field
                // stays null, and the query runs again on the next read.
                if (this.m_strRoleNames != null)
                    return this.m_strRoleNames;

                string strSQL = "SELECT ar.RoleName FROM AMS_Person ap, AMS_Roles ar, AMS_PersonRole apr " +
                                "WHERE ar.RoleID = apr.RoleID AND apr.PersonID = ap.PersonID AND ap.PersonID = @PersonID ";

                IDataParameter oParam = this.m_oDbProvider.CreateParameter("@PersonID", this.PersonID );
                DataSet oDataSet = this.m_oDbProvider.ExecuteDataset(CommandType.Text, strSQL, oParam);
                if (oDataSet != null)
                {
                    if (oDataSet.Tables[0] != null && oDataSet.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow oRow in oDataSet.Tables[0].Rows)
                        {
                            string strRoleName = Convert.ToString(oRow["RoleName"]);
                            // Joins names with a comma, so rows "Admin" and "Reviewer" give
                            // "Admin, Reviewer".
                            if (this.m_strRoleNames != null)
                                this.m_strRoleNames += ", ";

                            this.m_strRoleNames += strRoleName;
                        }
                    }
                }
                return this.m_strRoleNames;
            }
        }

		public ArrayList Roles
		{
			get
			{
				// Loading sets m_bRolesLoaded, so a later save can tell which entries were
				// inherited from groups.
				if( m_oRoleList == null )
				{
					m_oRoleList = GetCompleteRoles();
					m_bRolesLoaded = true;
				}

				return m_oRoleList;
			}
			set
			{
				if( m_oRoleList == null )
					m_oRoleList = new ArrayList();

				// Assigning a different list clears the old list object in place and marks the
				// roles as caller-supplied. A null value leaves an empty list behind, which a save
				// then writes as "no roles".
				if( value != m_oRoleList )
				{
					m_oRoleList.Clear();
					m_bRolesLoaded = false;
				}
				m_bIsDirty = true;
				if( value != null )
					m_oRoleList = value;
			}
		}

		public ArrayList ExplicitRoles
		{
			get
			{
				// Builds a fresh list from the database on every read; nothing is cached.
				ArrayList oRoleList = new ArrayList();
				GetExplicitRoles( ref oRoleList ); 
				return oRoleList;
			}
		}
		public ArrayList InheritedRoles
		{
			get
			{
				ArrayList oRoleList = new ArrayList();
				// Queries the database and the directory on every read.
				GetRolesViaGroups( ref oRoleList ); 
				return oRoleList;
			}
		}

		public string ErrorMessage
		{
			get { return this.m_strErrorMessage; }
		}
		#endregion

		#region PrivateMethods

		/// <summary>
		/// Fetch the Roles for the Person
		/// </summary>
		/// <returns></returns>
        private ArrayList GetCompleteRoles()
        {
            // Explicit roles go in first. GetExplicitRoles skips IDs already present, so a role
            // held both directly and through a group appears once.
            ArrayList oRoleList = new ArrayList();
            GetExplicitRoles(ref oRoleList);
            GetRolesViaGroups(ref oRoleList);
            return oRoleList;
        }

        private void GetRolesViaGroups(ref System.Collections.ArrayList ListORoles)
        {
            // Reading DistinguishedName may itself query the directory; with no name found, no
            // group roles are added.
            if (string.IsNullOrEmpty(this.DistinguishedName))
                return;

            // Get the list of LDAP groups in AMS
            Hashtable o = new Hashtable();
            // Candidate groups are the group records stored for the same directory service as this
            // person.
            o.Add("IsGroup", 1);
            o.Add("DirectoryServiceID", this.DirectoryServiceID);
            ArrayList ALldapGroups = (ArrayList)AdminStudio.Data.RelationalObjects.Person.get_by_filter(m_oDbProvider, o);

            // Get The TokenGroups for the current user that is logging onto AMS
            DirectoryServiceConnection connection = new DirectoryServiceConnection(this.m_oDbProvider, this.DirectoryServiceID);
            LdapUtil ldapUtil = new LdapUtil(connection);


            WebTrace.Instance.LogInfo(string.Format("Determining roles for user '{0}' via AD Groups", this.DistinguishedName));
            // The user is looked up by stored user name with token groups requested. Membership is
            // then decided by SID and not by name, so nested group membership that shows up in the
            // token also counts.
            LdapUser ldapUser = ldapUtil.GetLdapUserInfo(this.UserName,true);

            if (ldapUser != null)
            {
                foreach (object obj in ALldapGroups)
                {
                    AdminStudio.Data.RelationalObjects.Person g = obj as AdminStudio.Data.RelationalObjects.Person;

                    if (g != null)
                    {
                        string strGroupSID = ldapUtil.GetGroupTokenSid(g.DistinguishedName, connection);

                        // When the group's SID is in the user's token, that group's directly
                        // assigned roles are added to the caller's list; a group's own inherited
                        // roles are not followed.
                        if (ldapUser.TokenGroups.Contains(strGroupSID))
                        {
                            Person oPerson = new Person(m_oDbProvider, g.PersonID);
                            oPerson.GetExplicitRoles(ref ListORoles);
                            WebTrace.Instance.LogInfo(string.Format("User {1} IS A MEMBER OF AD Group {0} and will inherit the group role(s)", oPerson.DistinguishedName, this.DistinguishedName));
                        }
                        else
                        {
                            WebTrace.Instance.LogInfo(string.Format("User {1} IS NOT_A_MEMBER OF AD Group {0}", g.DistinguishedName, this.DistinguishedName));
                        }
                    }
                }
            }
            else
            {
                WebTrace.Instance.LogInfo(string.Format("Could not find user {0} in AD {1}", this.DistinguishedName, connection.DistinguishedName));
            }
        }


        private bool ExistsAsMember(string DistinguishedName, string[] ToCheckIn)
        {
            // Compares names case-insensitively with the invariant culture; a null array gives
            // false.
            if (ToCheckIn == null) return false;
            foreach (string i in ToCheckIn)
            {
                if (i.Equals(DistinguishedName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Fetch the Directly assigned roles for the person
		/// </summary>
		/// <param name="ListORoles"></param>
		private void GetExplicitRoles( ref ArrayList ListORoles )
		{
			// An unsaved person has no role rows, so the list is left unchanged.
			if(this.m_strPersonID == null )
				return;

            IDataReader dataReader = null;
            try
            {
                string strSQL = "SELECT RoleID FROM AMS_PersonRole WHERE PersonID = @PersonID";
                IDataParameter oParam = this.m_oDbProvider.CreateParameter("@PersonID", this.m_strPersonID);
                dataReader = this.m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL, oParam);
                while (dataReader != null && dataReader.Read())                
                {
                    string strRoleID = Convert.ToString(dataReader[0]);
                    // Role IDs are compared as strings, and duplicates are skipped.
                    if (!ListORoles.Contains( strRoleID ) )
                        ListORoles.Add( strRoleID );
                }
            }
            finally
            {
                if( dataReader != null )
                    dataReader.Close();
            }
		}

		private void InitPersonObject()
		{
			// The inner join with AMS_Company means a person whose CompanyID has no matching
			// company row reads nothing, and every field keeps its default.
			string strSQL = "SELECT ap.*, ac.CompanyName FROM AMS_Person ap, AMS_Company ac WHERE ap.CompanyID = ac.CompanyID AND ap.PersonID = @PersonID";
            IDataParameter oParam = this.m_oDbProvider.CreateParameter("@PersonID", this.m_strPersonID);
            using( IDataReader dataReader = this.m_oDbProvider.ExecuteDatareader( CommandType.Text, strSQL, oParam) )
            {
                while (dataReader != null && dataReader.Read())                
                {
                    // A database null becomes a null string through the "as" cast.
                    m_strUserName = dataReader["UserName"] as string;

                    m_strCompanyID = Convert.ToString(dataReader["CompanyID"]);
                    m_strCompanyName = Convert.ToString(dataReader["CompanyName"]);

                    m_strPassword = dataReader["Password"] as string;
                    object distinguishedNameValue = dataReader["DistinguishedName"];
                    if (!Convert.IsDBNull(distinguishedNameValue))
                        m_strDistinguishedName = Convert.ToString(distinguishedNameValue);

                    object value = dataReader["Location"];
                    if (!Convert.IsDBNull(value))
                        m_strLocation = Convert.ToString(value);

                    value = dataReader["email"];
                    if (!Convert.IsDBNull(value))                    
                        m_strEmail = Convert.ToString(value);

                    value = dataReader["DirectoryServiceID"];
                    if (!Convert.IsDBNull(value))
                        m_strDirectoryServiceID = Convert.ToString(value);

                    value = dataReader["Disabled"];
                    if (value != null)
                        m_bIsDisabled = Convert.ToInt32(value) > 0 ? true : false;

                    value = dataReader["IsGroup"];
                    if (value != null)
                        m_bIsGroup = Convert.ToInt32(value) > 0 ? true : false;

                    value = dataReader["IsAutoImported"];
                    if (value != null)
                        m_bIsAutoImported = Convert.ToInt32(value) > 0 ? true : false;

                    // Falls back to the user name when neither the distinguished name nor first
                    // and last names give a full name.
                    fullName = m_strUserName;
                    if (!Convert.IsDBNull(distinguishedNameValue))
                    {
                        // Splits on '='. For example, "CN=Lab\, Admin,OU=Staff,DC=corp" gives
                        // parts "CN", "Lab\, Admin,OU", "Staff,DC" and "corp".
                        string[] parts = distinguishedNameValue.ToString().Split(new char[] { '=' });

                        for (int i = 0; i < parts.Length; i++)
                        {
                            if (parts[i].EndsWith("CN"))
                            {
                                // The part after "CN" has its trailing ",OU" or ",DC" and any
                                // escaped comma removed, so the example above yields "Lab Admin".
                                fullName = parts[i + 1].Replace(",OU", "").Replace(",DC", "").Replace("\\,", "");
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Used only when the distinguished name is null, and only when both first
                        // and last names are present.
                        if (!Convert.IsDBNull(dataReader["FName"]) && !Convert.IsDBNull(dataReader["Lname"]))
                            fullName = dataReader["FName"].ToString() + " " + dataReader["Lname"].ToString();
                    }
                }
            }
		}
        #endregion

		#region Public Methods

		/// <summary>
		/// Delete the User data
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			bool retVal = false;
            
            // An unsaved person has nothing to delete, so this counts as success.
            if( this.m_strPersonID == null )
                return true;
			
            DBConnection myConnection = null;
			IDbTransaction myTrans = null;

			try
			{
                myConnection = this.m_oDbProvider.GetConnection();
				if(myConnection.State != ConnectionState.Open)
					myConnection.Open();

				// Role links are removed before the person row. Any exception rolls back, stores
				// its message in ErrorMessage and makes the method return false.
				myTrans = myConnection.BeginTransaction();

				DeletePersonRoleData();
				DeletePersonData();

				myTrans.Commit();
				retVal = true;
			}
			catch( Exception e)
			{
				try
				{
					this.m_strErrorMessage = e.Message;
					if(myTrans != null)
						myTrans.Rollback();
				}//end of inner try
				catch( Exception ex )
				{
					// If the rollback itself fails, its message replaces the original one in
					// ErrorMessage.
					this.m_strErrorMessage = ex.Message;
					IDbConnection conn = myTrans.Connection;//nothing much as such can be done ) : -
				}//end of inner catch
            }
			finally
			{
				if(myConnection != null) 
					myConnection.Close();
			}
			
			return retVal;
			
		}

		/// <summary>
		/// Delete the Person data
		/// </summary>
		/// <returns></returns>
		private bool DeletePersonData()
		{
            if( this.m_strPersonID != null )
            {
                string strSQL = "DELETE FROM AMS_PERSON WHERE PersonID = @PersonID";
                IDataParameter oParam = this.m_oDbProvider.CreateParameter("@PersonID", this.m_strPersonID);
                int iRowsAffected = this.m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, oParam);
                
                // The audit entry is written once the delete statement runs, whatever the row
                // count.
                string auditString = string.Format("User DELETED - Username: {0}", this.m_strUserName);
                AddAuditTrail(auditString);

                if (iRowsAffected > 0)
					return true;
            }

			return false;
		}

		/// <summary>
		/// Delete the person role data
		/// </summary>
		/// <returns></returns>
		private bool DeletePersonRoleData()
		{
            if (this.m_strPersonID != null)
            {
                string strSQL = "DELETE FROM AMS_PERSONROLE WHERE PersonID = @PersonID";
                IDataParameter oParam = this.m_oDbProvider.CreateParameter("@PersonID", this.m_strPersonID);
                int iRowsAffected = this.m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, oParam);
				if(iRowsAffected > 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Update the User data
		/// </summary>
		/// <returns></returns>
		public bool Update()
		{
			bool retVal = false;

			// A record with no changes since loading is not saved, and the method returns false.
			if(!m_bIsDirty)
				return retVal;
			
			DBConnection myConnection = null;
			IDbTransaction myTrans = null;
            
            try
			{
                myConnection = this.m_oDbProvider.GetConnection();
                if(myConnection.State != ConnectionState.Open)
					myConnection.Open();

				myTrans = myConnection.BeginTransaction();
				// The person row is saved first because an insert is what assigns m_strPersonID,
				// which the role rows then use. Any false result rolls back both steps.
				retVal = UpdatePersonData();
				if( retVal)
				{
					retVal = UpdatePersonRoleData();
				}
				if(retVal)
					myTrans.Commit();
				else
					myTrans.Rollback();
			}
			catch( Exception e)
			{
				try
				{
					this.m_strErrorMessage = e.Message;
					if(myTrans != null) myTrans.Rollback();

				}//end of inner try
				catch( Exception ex )
				{
					this.m_strErrorMessage = ex.Message;
					IDbConnection conn = myTrans.Connection;//nothing much as such can be done ) : -
				}//and of inner catch
			}
			finally
			{
				if(myConnection != null)
					myConnection.Close();
			}
			return retVal;
		}

		private bool UpdatePersonData()
		{
            string strSQL = null;
			
            // Primary key
			object oPersonID = null;
            string auditString = string.Empty;
			// A known ID means the row is updated. Otherwise the provider issues a new ID and the
			// row is inserted.
			if(this.m_strPersonID != null )
			{
				oPersonID = m_strPersonID;
                strSQL = string.Format("UPDATE AMS_PERSON SET CompanyID = @CompanyID, UserName = @UserName, Password = @Password, Location = @Location, email = @Email, Disabled = @Disabled, DistinguishedName = @DistinguishedName, DirectoryServiceID = @DirectoryServiceID, IsGroup = @IsGroup, IsAutoImported=@IsAutoImported WHERE PersonID = @PersonID");
                auditString = "User UPDATED - ";
            }
			else
			{
                oPersonID = m_oDbProvider.GetNewID();
                strSQL = string.Format("INSERT INTO AMS_PERSON (PersonID, CompanyID, UserName, Password, Location, email, Disabled, DistinguishedName, DirectoryServiceID, IsGroup, IsAutoImported ) VALUES (@PersonID, @CompanyID, @UserName, @Password, @Location, @Email, @Disabled, @DistinguishedName, @DirectoryServiceID, @IsGroup, @IsAutoImported)");
                auditString = "User INSERTED - ";
			}

			IDataParameter[] oParams = new IDataParameter[11];

            oParams[0] = this.m_oDbProvider.CreateParameter("@CompanyID", this.m_strCompanyID );
            oParams[1] = m_oDbProvider.CreateParameter("@UserName", this.m_strUserName );

			// Only an empty email is stored as database null; password, directory ID and location
			// become null only when the field is null.
			if(m_strEmail == string.Empty)
				oParams[2] = m_oDbProvider.CreateParameter("@Email", DBNull.Value );
			else
                oParams[2] = m_oDbProvider.CreateParameter("@Email", m_strEmail );

            oParams[3] = this.m_oDbProvider.CreateParameter("@Disabled", this.m_bIsDisabled ? 1 : 0);
            oParams[4] = this.m_oDbProvider.CreateParameter("@IsGroup", this.m_bIsGroup ? 1 : 0);
            oParams[5] = m_oDbProvider.CreateParameter("@PersonID", oPersonID );
            oParams[6] = m_oDbProvider.CreateParameter("@DistinguishedName", this.m_strDistinguishedName);
            oParams[7] = m_oDbProvider.CreateParameter("@IsAutoImported", m_bIsAutoImported ? 1 : 0);

			if(m_strPassword == null)
                oParams[8] = m_oDbProvider.CreateParameter("@Password", DBNull.Value);
			else
                oParams[8] = m_oDbProvider.CreateParameter("@Password", m_strPassword);

			if(m_strDirectoryServiceID == null)
                oParams[9] = m_oDbProvider.CreateParameter("@DirectoryServiceID", DBNull.Value);
			else
                oParams[9] = m_oDbProvider.CreateParameter("@DirectoryServiceID", m_strDirectoryServiceID);

			if(m_strLocation == null)
                oParams[10] = m_oDbProvider.CreateParameter("@Location", DBNull.Value );
			else
                oParams[10] = m_oDbProvider.CreateParameter("@Location", m_strLocation);

            int iRowsAffected = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, oParams);
            
            // Add more data to the Audit String
            auditString = string.Format("{0} Username: {1}, State: {2}, Email: {3}, IsGroup: {4}, IsAutoImported: {5}", auditString, m_strUserName, m_bIsDisabled ? 1 : 0, m_strEmail, m_bIsGroup ? 1 : 0, m_bIsAutoImported ? 1 : 0);
            if (iRowsAffected > 0)
            {
                // The ID is stored only after a row was affected, so a failed insert leaves
                // PersonID null.
                this.m_strPersonID = Convert.ToString(oPersonID);

                AddAuditTrail(auditString);
                // Each successful save of a disabled person clears its notification entries and
                // application assignments again.
                if (IsDisabled == true)
                {
                    RemoveFromNotificationLists(m_strPersonID);

                    RemoveAssignments(m_strPersonID);
                }
                return true;
            }

			return false;
		}

        private void RemoveFromNotificationLists(string PersonID)
        {
            // Deletes the person's rows from five notification and subscription tables, which key
            // on the PersonID_ column. Nothing runs for a null or empty ID.
            if (PersonID != null && PersonID.Length > 0)
            {
                string SQL = "DELETE FROM AMS_GLOBALEMAILS WHERE PERSONID_=@PersonID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, SQL, m_oDbProvider.CreateParameter("@PersonID", PersonID));

                SQL = "DELETE FROM AMS_PROJECTEMAILS WHERE PERSONID_=@PersonID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, SQL, m_oDbProvider.CreateParameter("@PersonID", PersonID));

                SQL = "DELETE FROM AMS_ItemRole WHERE PersonID_ = @PersonID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, SQL, m_oDbProvider.CreateParameter("@PersonID", PersonID));

                SQL = "DELETE FROM AMS_Subscribers WHERE PersonID_ = @PersonID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, SQL, m_oDbProvider.CreateParameter("@PersonID", PersonID));

                SQL = "DELETE FROM AMS_NotificationExclusions WHERE PersonID_ = @PersonID";
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, SQL, m_oDbProvider.CreateParameter("@PersonID", PersonID));

            }
        }

		private bool UpdatePersonRoleData( )
		{
            // With no role list loaded or assigned, the existing role links stay untouched.
            if (this.m_oRoleList != null)
            {
                ArrayList oExplicitRoles = this.ExplicitRoles;
                // Inherited roles are computed only when the list came from GetCompleteRoles; a
                // caller-supplied list is written in full. Both lists are read before the delete
                // below.
                ArrayList oInheritedRoles = m_bRolesLoaded ? this.InheritedRoles : new ArrayList();

                //Delete the Exisiting Data
                string strSQL = "DELETE FROM AMS_PERSONROLE WHERE PersonID = @PersonID";
                IDataParameter oDeleteParam = this.m_oDbProvider.CreateParameter("@PersonID", this.m_strPersonID);
                this.m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, oDeleteParam);
                
                strSQL = "INSERT INTO AMS_PERSONROLE (PersonID, RoleID) VALUES (@PersonID, @RoleID)";
                IDataParameter oPersonIDParam = this.m_oDbProvider.CreateParameter("@PersonID", this.m_strPersonID);
                IDataParameter oRoleIDParam = null;
                
                foreach (string strRoleID in this.m_oRoleList)
                {
                    // A role that comes only through a group is skipped so that it is not turned
                    // into a direct assignment. A role held both ways is kept.
                    if (oInheritedRoles.Contains(strRoleID) && !oExplicitRoles.Contains(strRoleID))
                        continue;

                    // One parameter object is created and its value is changed for each role, so
                    // every insert reuses the same two parameters.
                    if (oRoleIDParam == null)
                        oRoleIDParam = this.m_oDbProvider.CreateParameter("@RoleID", strRoleID);
                    else
                        oRoleIDParam.Value = strRoleID;

                    this.m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, oPersonIDParam, oRoleIDParam);
                }

            }
			// Always reports success; errors surface only as exceptions, which Update turns into a
			// rollback.
			return true; 
		}
        #endregion

        #region auto import user
        
        public static string AutoImportLDAPUser( DBProvider provider, string loggedInUserID, string companyID, string userName, string userDN, string userDirectoryServiceID )
		{
			// Creates a non-group person that is dirty from construction, so Update inserts it.
			// The returned ID is null if the insert affected no rows.
			Person myPerson = new Person( provider, userName, userDN, userDirectoryServiceID, false);
			myPerson.CompanyID = companyID;
			myPerson.LoggedInUserID = loggedInUserID;
			myPerson.IsAutoImported = true;
			myPerson.Update();
			return myPerson.PersonID;
        }
        #endregion

        private void AddAuditTrail(string action)
        {
            string Action = action;
            // When the acting user ID equals the provider's zero GUID string, the entry is
            // labelled as a self import and, once the person has an ID, that ID becomes the acting
            // user.
            if (loggedInUserID == m_oDbProvider.GetZeroGuid().ToString())
            {	//Assigns user info, if this is a self auto import
                Action = String.Format("SELF AUTO-IMPORT - {0}", action);
                if (m_strPersonID != null && m_strPersonID.Length > 0)
                {
                    loggedInUserID = m_strPersonID;
                }
            }
            // The acting user is passed as both the first and last identity argument, with the
            // provider's zero GUID string between them.
            AuditTrail oAT = new AuditTrail( m_oDbProvider, AuditTypeCode.UserManagement, loggedInUserID, m_oDbProvider.GetZeroGuid().ToString(), loggedInUserID);
            oAT.AuditField = "PersonID";
            oAT.AuditTable = "AMS_Person";
            oAT.Comment = Action;
            oAT.Update(false);
        }

        private bool RemoveAssignments(string personID)
        {
            string strSQL = "DELETE FROM AMS_AppAssignments WHERE PersonID = @PersonID";
            IDataParameter oParam = m_oDbProvider.CreateParameter("@PersonID", personID);
            int iRowsAffected = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, oParam);

            // Returns true only when at least one assignment row was deleted.
            if (iRowsAffected <= 0)
                return false;

            return true;
        }

        #region Properties

        public string FullNameOfLDAPUser
        {
            get
            {
                string strName = this.fullName;
                // For directory users, this queries the directory on every read using the stored
                // distinguished name, not the lazy DistinguishedName getter, and ignores the name
                // cached at load time.
                if( this.m_strDirectoryServiceID != null && this.m_strDirectoryServiceID.Length > 0 )
                {
                    LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection( this.m_oDbProvider, this.m_strDirectoryServiceID) );
                    strName = ldapUtil.GetFullNameForLDAPUser( this.m_strDistinguishedName );
                }
                return strName;
            }
        }
        #region Public Methods

        public DataSet GetAllPersons()
        {
            // Runs a stored procedure and returns its result set as it is; it does not depend on
            // this instance's fields apart from the provider.
            return this.m_oDbProvider.ExecuteDataset(CommandType.StoredProcedure, "sp_ams_GetAllPerson");
        }

        public DataSet GetAllPersonsByRole(string RoleID)
        {
            // Passes the role ID to the stored procedure as the @RoleID parameter.
            IDataParameter Param = this.m_oDbProvider.CreateParameter("@RoleID", RoleID);
            return this.m_oDbProvider.ExecuteDataset(CommandType.StoredProcedure, "sp_ams_GetAllPersonByRole", Param);
        }
        #endregion
        #endregion
	}
}
