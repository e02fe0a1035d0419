/*
 * Authenticates a user against a directory service chosen by ID, then decides access from the
 * local person record and from mapped directory groups. The constructor loads the directory
 * connection, the directory helper and the local person. If any of these steps throws, it clears
 * all three so every later check fails. Authenticate first checks the credentials against the
 * directory, then copies the directory's current distinguished name back to the local record. It
 * then decides by the disabled and auto-imported flags, or else by group membership. Group lookup
 * fills a shared cache and also records the user's distinguished name and company ID, which
 * GetUser needs to auto-import an unknown user.
 */
using System;
using System.Collections;
using System.Configuration;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace AMSBusinessLayer
{
	// ---------------------------------------------------------------------
	// AuthenticateLDAPUser :
	// Used in authenticating a LDAP user.
	// ---------------------------------------------------------------------
	public class AuthenticateLdapUser : IAuthenticateUser
	{
		private string m_strUserName;
		private string m_strPassword;
        private string m_strUserDistinguishedName;
		private string m_strDirectoryServiceID;
		private DirectoryServiceConnection m_oDSConnection;
        private string m_strCompanyID;
        private LdapUtil m_oUtil;
        private Person m_oPerson;
        /// <summary>
        /// Cached local IDs of matched groups; a count of zero is treated as not loaded, so every
        /// caller recomputes it then, even when the user truly matches no group.
        /// </summary>
        private ArrayList m_oGroupIDList = new ArrayList();
        private DBProvider m_oDbProvider;

        #region AuthenticateLDAPUser
        public AuthenticateLdapUser(DBProvider dbProvider, string strUserName, string strPassword, string strDirectoryServiceID)
		{
			try
			{
                m_oDbProvider = dbProvider;
				m_strUserName = strUserName;
				m_strPassword = strPassword;
                m_strDirectoryServiceID = strDirectoryServiceID;

				//Create a new DirectoryServiceConnection and get the DN
				m_oDSConnection = new DirectoryServiceConnection(dbProvider, m_strDirectoryServiceID);
				m_oUtil = new LdapUtil(m_oDSConnection);

                // With a null user name no person is looked up, so m_oPerson stays null and later
                // methods treat the user as unknown locally.
                if (m_strUserName != null)
                {
                    // Get the user
                    m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strUserName, m_strDirectoryServiceID, "");
                }
			}
			catch (Exception ex)
			{
                // Clearing these fields makes Authenticate return false and makes GetUser return
                // null, because both require a non-null connection.
                WebTrace.Instance.LogAlways(string.Format("AuthenticateLDAPUser: Failed to initialize for user '{0}': {1}", m_strUserName, ex.Message));
                m_oDSConnection = null;
                m_oUtil = null;
                m_oPerson = null;
			}
		}

        #endregion

        #region Authenticate
        public bool Authenticate()
		{
			// The directory credential check runs last in this condition, so it is skipped when
			// the connection, its service name or the helper is missing.
			if ( (m_oDSConnection != null) && m_oDSConnection.DirectoryServiceName.Length > 0 
                && m_oUtil != null && m_oUtil.AuthenticateUser(m_strUserName, m_strPassword))
			{							

                //Update the distinguished name if the person was found
                if (m_oPerson != null)
                {
                    // This lookup uses the person's own stored directory service ID, which need
                    // not match the ID passed to the constructor.
                    DirectoryServiceConnection directoryServiceConnection = new DirectoryServiceConnection(m_oDbProvider, m_oPerson.DirectoryServiceID);
                    if (directoryServiceConnection != null)
                    {
                        LdapUtil ldapUtil = new LdapUtil(directoryServiceConnection);

                        string strDn = ldapUtil.GetUserDistinguishedName(m_oPerson.UserName);
                        // When the directory DN differs, it is saved to the relational record and
                        // also copied to the in-memory person, so later reads in this object see
                        // the new value.
                        if (strDn != m_oPerson.DistinguishedName)
                        {
                            // Write trace log
                            WebTrace.Instance.LogAlways(string.Format("Synching Distinguished Name for user '{0}'. Old DN: {1}. New DN: {2}",
                                m_oPerson.UserNameEx, m_oPerson.DistinguishedName, strDn));

                            AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.Instance(m_oDbProvider, m_oPerson.PersonID);
                            person.DistinguishedName = strDn;
                            person.Update();
                            m_oPerson.DistinguishedName = strDn;
                        }
                    }
                }

				//If the user is disabled in the people table but has been auto-imported
				//then we need to ignore the disabled flag and get the groups
                if (m_oPerson != null && m_oPerson.IsDisabled && !m_oPerson.IsAutoImported)
				{
                    WebTrace.Instance.LogVerbose(string.Format("AuthenticateLDAPUser::Authenticate: Returning FALSE '{0}' is DISABLED AND NOT AutoImported", m_oPerson.UserName));
					return false;
				}
                else if (m_oPerson != null && !m_oPerson.IsDisabled && !m_oPerson.IsAutoImported)
                {
                    WebTrace.Instance.LogVerbose(string.Format("AuthenticateLDAPUser::Authenticate: Returning TRUE '{0}' is NOT DISABLED AND NOT AutoImported", m_oPerson.UserName));
                    return true;
                }

                //Get the AD groups from this person
                if (m_oGroupIDList.Count <= 0)
                {
                    m_oGroupIDList = GetUserGroups();
                }

                // Users decided by groups are accepted only when at least one enabled,
                // non-auto-imported mapped group matched.
                return m_oGroupIDList.Count > 0;
			}

            WebTrace.Instance.LogVerbose(string.Format("AuthenticateLDAPUser::Authenticate: Returning FALSE", new object[] { }));
            return false;
		}
        #endregion

        #region GetRoles
        /// <summary>
        /// Returns a comma-separated list of the person's own roles, added only for an enabled,
        /// non-auto-imported local user, followed by the roles of each matched group. Duplicate
        /// roles are not removed. For example, person roles A,B and one group with role C give
        /// "A,B,C".
        /// </summary>
        public string GetRoles()
		{
            if (m_oPerson != null && m_oPerson.IsDisabled && !m_oPerson.IsAutoImported)
			{
				return "";
			}

			string sRoles = "";

            if(m_oPerson != null && !m_oPerson.IsDisabled && !m_oPerson.IsAutoImported)
            {
                sRoles += GetRole(m_oPerson);
            }

			// Group roles are appended for every user who gets past the first check, including
			// local users whose own roles were already added.
			if ( (m_oDSConnection != null) && m_oDSConnection.DirectoryServiceName.Length > 0)
			{
				if (m_oGroupIDList.Count <= 0)
				{
                    m_oGroupIDList = GetUserGroups();
				}

				string grousRoles;

                foreach (string sGroupID in m_oGroupIDList)
				{
                    Person oPerson = new Person(m_oDbProvider, sGroupID);
                    grousRoles = GetRole(oPerson);

					if (grousRoles.Length > 0)
					{
						// A comma is added only between non-empty parts, so a group with no roles
						// adds nothing to the list.
						if (sRoles.Length > 0)
						{
							sRoles += ",";
						}

						sRoles += grousRoles.ToString();
					}
				}
			}

			return sRoles;
        }
        #endregion

        #region GetUser
        /// <summary>
        /// Returns null for a disabled local user who was not auto-imported. When no local record
        /// exists but mapped groups match, it imports the user and returns the new record.
        /// </summary>
        public Person GetUser()
        {
            if (m_oPerson != null && m_oPerson.IsDisabled && !m_oPerson.IsAutoImported)
            {
                return null;
            }

            if (m_oPerson == null && m_oDSConnection != null && m_oDSConnection.DirectoryServiceName.Length > 0)
            {
                if (m_oGroupIDList.Count <= 0)
                {
                    m_oGroupIDList = GetUserGroups();
                }

                if (m_oGroupIDList.Count > 0 && m_oPerson == null)
                {
                    string sDevRoleID = m_oDbProvider.GetZeroGuid().ToString();

                    // Auto-import the user
                    string sPersonID = Person.AutoImportLDAPUser(m_oDbProvider, sDevRoleID, m_strCompanyID,
                        m_strUserName, m_strUserDistinguishedName, m_strDirectoryServiceID);

                    m_oPerson = new Person(m_oDbProvider, sPersonID);
                }
            }

            return m_oPerson;
        }
        #endregion

        #region GetRole
        /// <summary>
        /// Joins a person's roles with commas; a null person or a null role list gives an empty
        /// string.
        /// </summary>
        private string GetRole(Person oPerson)
        {
            string sRoles = "";

            if (oPerson != null)
            {
                ArrayList roles = oPerson.Roles;
                if (roles != null)
                {
                    foreach (object role in roles)
                    {
                        if (sRoles.Length > 0)
                        {
                            sRoles += ",";
                        }
                        sRoles += role.ToString();
                    }
                }
            }

            return sRoles;
        }
        #endregion

        #region GetUserGroups
        private ArrayList GetUserGroups()
        {
            bool isR2Version = false;
            // The setting switches group lookup to the token-group method only when it equals "1".
            string setting = System.Configuration.ConfigurationManager.AppSettings["UseNewLdapAuthentication"];
            if (!string.IsNullOrEmpty(setting) && setting.Equals("1", StringComparison.InvariantCultureIgnoreCase))
            {
                isR2Version = true;
            }
            if (isR2Version)
            {
                return GetUserGroupsR2();
            }

            ArrayList groupIDList = new ArrayList();
            if (m_strUserName != null)
            {
                // The sorted list maps a group's directory DN (the key) to its local group ID (the
                // value), as the lookup below uses it.
                SortedList oGroups = PersonManager.GetDirectoryServiceGroups(m_oDbProvider, m_strDirectoryServiceID);

                if (oGroups != null && oGroups.Count > 0 && m_oUtil != null)
                {
                    // Making this even more complex since we need the distinguished name of the user
                    // to be able to call ldapUtil.GetUserGroups, but that isn't returning any values if
                    // it isn't case-sensitive, which the distinguished name that's in the Registry isn't
                    // coming out the way they need it to, so we'll always have to return it from the username
                    // in AD and not directly from the Person table via the UserNameEx property.
                    m_strUserDistinguishedName = m_oUtil.GetUserDistinguishedName(m_strUserName);

                    // A null DN means the user was not resolved, and the list comes back empty.
                    if(m_strUserDistinguishedName != null)
                    {
                        ArrayList alAdGroups = new ArrayList(m_oUtil.GetUserGroups(m_strUserDistinguishedName));
                        foreach (string groupDN in alAdGroups)
                        {
                            object objType = oGroups[groupDN];
                            if (objType != null)
                            {
                                Person oGroup = new Person(m_oDbProvider, objType.ToString());
                                // The company is taken from the first mapped group found, even if
                                // that group is then skipped below as disabled or auto-imported.
                                if (m_strCompanyID == null)
                                {
                                    m_strCompanyID = oGroup.CompanyID;
                                }

                                //Skip the groups that are disabled or auto-imported.
                                if (oGroup.IsDisabled == true || oGroup.IsAutoImported == true)
                                {
                                    continue;
                                }

                                groupIDList.Add(objType.ToString());
                            }
                        }
                    }                        
                }
            }

            return groupIDList;
        }
        #endregion

        #region GetUserGroupsR2
        /// <summary>
        /// Decides membership by converting each configured group's key to a token SID and looking
        /// for it in the user's token groups. This makes one directory call per configured group
        /// instead of listing the user's own groups.
        /// </summary>
        private ArrayList GetUserGroupsR2()        
        {
            ArrayList groupIDList = new ArrayList();
            if (m_strUserName != null)
            {
                // This overload is called with an extra false argument; its keys are passed to the
                // SID conversion and its values are local group IDs.
                SortedList groups = PersonManager.GetDirectoryServiceGroups(m_oDbProvider, m_strDirectoryServiceID, false);

                if (groups != null && groups.Count > 0 && m_oUtil != null)
                {
                    LdapUser user = m_oUtil.GetLdapUserInfo(m_strUserName, true);
                    if (user != null)
                    {
                        m_strUserDistinguishedName = user.DistinguishedName;

                        if(!string.IsNullOrEmpty(m_strUserDistinguishedName))
                        {                            
                            string companyIdInUse = null;
                            foreach (DictionaryEntry de in groups)
                            {                                
                                string grToken = m_oUtil.GetGroupTokenSid(de.Key.ToString(), m_oDSConnection);
                                WebTrace.Instance.LogVerbose(string.Format("Checking to see if the group token '{0}' exists in token groups for user {1}", grToken,m_strUserDistinguishedName));
                                if (user.TokenGroups.Contains(grToken))
                                {
                                    WebTrace.Instance.LogVerbose(string.Format("Group token '{0}' FOUND in users token groups", grToken));
                                    Person oGroup = new Person(m_oDbProvider, de.Value.ToString());

                                    if (oGroup.IsDisabled == false && oGroup.IsAutoImported == false)
                                    {
                                        // The first enabled service-company group sets the
                                        // company. Otherwise the first other company found is used
                                        // after the loop. For example, a normal group in company 1
                                        // followed by a service group in company 2 gives company
                                        // 2; with only the normal group the result is company 1.
                                        if (string.IsNullOrEmpty(m_strCompanyID) && oGroup.Company.IsServiceCompany)
                                        {
                                            m_strCompanyID = oGroup.CompanyID;
                                        }

                                        if (string.IsNullOrEmpty(companyIdInUse) && !oGroup.Company.IsServiceCompany)
                                        {
                                            companyIdInUse = oGroup.CompanyID;
                                        }

                                        groupIDList.Add(de.Value.ToString());
                                        WebTrace.Instance.LogVerbose(string.Format("User '{0}' IS A MEMBER of group {1}", m_strUserDistinguishedName, de.Key));
                                    }
                                    else
                                    {
                                        WebTrace.Instance.LogVerbose(string.Format("Group '{0}' is either Disabled '{1}' Or is AutoImported '{2}'",
                                                                                        oGroup.UserName,
                                                                                        oGroup.IsDisabled,
                                                                                        oGroup.IsAutoImported));
                                    }
                                }
                                else
                                {
                                    WebTrace.Instance.LogVerbose(string.Format("User '{0}' IS NOT_A_MEMBER of group {1}", m_strUserDistinguishedName, de.Key));
                                }
                            }

                            // A company ID set by an earlier call is kept; only an empty one is
                            // replaced.
                            if(string.IsNullOrEmpty(m_strCompanyID))
                            {
                                m_strCompanyID = companyIdInUse;
                            }                                                      
                        }

                    }
                    else
                    {
                        WebTrace.Instance.LogInfo(string.Format("Could not find user {0} in AD {1}", m_strUserDistinguishedName, m_oDSConnection.DistinguishedName));
                    }
                }
            }

            return groupIDList;
        }
        #endregion

        #region IsLocked
        /// <summary>
        /// A user counts as locked only when the local disabled flag is set; an unknown user is
        /// reported as not locked, and the auto-import flag is not considered.
        /// </summary>
        public bool IsLocked()
        {
            const bool bIsLocked = false;

            if (m_oPerson == null)
            {
                return bIsLocked;
            }
            return m_oPerson.IsDisabled;
        }
        #endregion
    }
}
