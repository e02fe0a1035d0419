using System;
using System.Collections;
using System.DirectoryServices;
using System.Configuration;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using AdminStudio.Global;

namespace AMSBusinessLayer
{
	public class AuthenticateSingleSignonUser : IAuthenticateUser
	{
		#region Private Class Member Variables.

		private string m_strUserName;
		private string m_strDomainName;
		private string m_strActualUserName;
		/// <summary>
		/// Filled from the first usable group, so an auto-imported user is tied to that group's
		/// directory service and to the user's distinguished name in it.
		/// </summary>
		private string m_strDefaultUserDistinguishedName;
		private string m_strDefaultDirectoryServiceID;
		private ArrayList m_arrDirectoryServiceID;
		private string m_strCompanyID;

		private ArrayList m_arrGroupIDList;

		private Person m_oPerson;
		private DBProvider m_oDbProvider = null;

		/// <summary>
		/// When set, Authenticate first requires TokenManager to accept it as a certificate token.
		/// </summary>
		private string cert;
		#endregion

		#region Constructors / Initializer

		public AuthenticateSingleSignonUser(DBProvider dbProvider, string strUserName, string cert)
		{
            this.Initialize(dbProvider, strUserName);
			this.cert = cert;
		}
		
        public AuthenticateSingleSignonUser(DBProvider dbProvider, string strUserName)
        {
            Initialize(dbProvider, strUserName);
        }

		/// <summary>
		/// Exceptions are swallowed, so a failure leaves the remaining fields at their defaults.
		/// Lookup order: the bare user name in each authenticating directory service, where the
		/// first match wins, and then the full name with no directory service. With no directory
		/// service defined, only the full name is tried.
		/// </summary>
		private void Initialize(DBProvider dbProvider, string strUserName)
		{
			try
			{
				m_oDbProvider = dbProvider;
				m_strUserName = strUserName;

				// extract the actual username, if its qualified domain\username
				int pos = strUserName.IndexOf(@"\");
				if (pos > 0)
				{
					m_strDomainName = m_strUserName.Substring(0, pos);      // save domain name in case we need it
					m_strActualUserName = m_strUserName.Substring(pos + 1);
				}

				m_arrDirectoryServiceID = this.GetDirectoryServiceID();
				if (m_arrDirectoryServiceID == null || m_arrDirectoryServiceID.Count == 0)
				{
					// no ADSI Directory Service defined.
					// So the user, if logged in should be defined 
					// in the SecurityProvider

					// use the full name, in case it is not found.
					// GetUser() function will take care of auto importing an LDAP user, if required
					m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strUserName, null);
				}
				else
				{
					// ADSIConnect is defined. 
					// Now check the user database for the user

					if (m_strActualUserName != null)
					{		
						foreach (string strDirectoryServiceID in m_arrDirectoryServiceID)
						{
							m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strActualUserName, strDirectoryServiceID);
							if (m_oPerson != null)
							{
								break;
							}
						}

                        // if we cannot find the actual username
                        // maybe the full-username is already imported into our database
                        if (m_oPerson == null)
                        {
                            m_oPerson = PersonManager.GetUser(m_oDbProvider, m_strUserName, null);
                        }
                    }
                }
            }
            catch
            {
                // ignore exceptions
            }
		}

		#endregion 

		#region Public functions

		/// <summary>
		/// With directory services defined: disabled and not auto-imported fails, enabled and not
		/// auto-imported passes, and otherwise group membership decides. Without them, only an
		/// enabled, non-auto-imported database person passes, and groups are never consulted.
		/// </summary>
		public bool Authenticate()
		{
			if (cert!=null && !TokenManager.IsValidCertToken(cert))
				return false;
			// If any active directory services are found for authentication
			if (m_arrDirectoryServiceID.Count > 0)
			{
				if (m_oPerson != null && m_oPerson.IsDisabled == true && m_oPerson.IsAutoImported == false)
				{
					WebTrace.Instance.LogVerbose(string.Format("AuthenticateSingleSignOn::Authenticate: Returning FALSE '{0}' is DISABLED AND NOT AutoImported", m_oPerson.UserName));
					return false;
				}

				if (m_oPerson != null && m_oPerson.IsDisabled == false && m_oPerson.IsAutoImported == false)
				{
					WebTrace.Instance.LogVerbose(string.Format("AuthenticateSingleSignOn::Authenticate: Returning TRUE '{0}' is NOT DISABLED AND NOT AutoImported", m_oPerson.UserName));
					return true;
				}

				// Since we haven't found the user in the database (or the person is AutoImported)
				// check if the username is present in any of the System groups in the database.

				if (m_arrGroupIDList == null || m_arrGroupIDList.Count <= 0)
				{
					// get the user groups
					m_arrGroupIDList = this.GetUserGroups();
					// The group list is cached. Once it is non-empty it is not recomputed on later
					// calls.
					if (m_arrGroupIDList.Count > 0)
					{
						WebTrace.Instance.LogVerbose(string.Format("AuthenticateSingleSignOn::Authenticate: Returning TRUE Logged User is a member of '{0}' groups", m_arrGroupIDList.Count));
						return true;
					}
				}

				return (m_arrGroupIDList.Count > 0);
			}

			// No active directory services are defined.

			// Check if user is present in the database
			if (m_oPerson != null && m_oPerson.IsDisabled == false && m_oPerson.IsAutoImported == false)
			{
				WebTrace.Instance.LogVerbose(string.Format("AuthenticateSingleSignOn::Authenticate: Returning TRUE"));
				return true;
			}

			WebTrace.Instance.LogVerbose(string.Format("AuthenticateSingleSignOn::Authenticate: Returning FALSE"));
			return false;
		}

		/// <summary>
		/// Roles from the person and from all matched groups are joined and then deduplicated. A
		/// person with no directory service gets only their own roles. Groups are looked up when
		/// the person is missing or belongs to a directory service.
		/// </summary>
		public string GetRoles()
		{
			// user is not allowed to login.
			if (m_oPerson != null && m_oPerson.IsDisabled == true && m_oPerson.IsAutoImported == false)
			{
				return "";
			}

			// we did not find the user in our database, no roles returned.
			string strRole = "";

			if (m_oPerson != null && m_oPerson.IsDisabled == false && m_oPerson.IsAutoImported == false)
			{
				WebTrace.Instance.LogVerbose(string.Format("Getting explicit roles for user {0}",m_oPerson.UserName));
				strRole = GetRole(m_oPerson);
				WebTrace.Instance.LogVerbose(string.Format("Finished getting explicit roles for user {0}",m_oPerson.UserName));
			}
				
			if (m_oPerson != null && m_oPerson.DirectoryServiceID == null)
			{
				// since we found a matching user, and the user is not part of any Directory Service,
				// no need to check groups

				// return the role
				return strRole;
			}

			// Since the user is part of a directory service, get the group roles

			if (m_arrGroupIDList == null || m_arrGroupIDList.Count <= 0)
			{
				// get the user groups
				WebTrace.Instance.LogVerbose(string.Format("Getting groups for user"));
				m_arrGroupIDList = this.GetUserGroups();
				WebTrace.Instance.LogVerbose(string.Format("Finished Getting groups for user"));

			}

			foreach (string strGroupID in m_arrGroupIDList)
			{
				Person oPerson = new Person(m_oDbProvider, strGroupID);
				WebTrace.Instance.LogVerbose(string.Format("Getting roles assigned to the group {0}", strGroupID));
				string strGroupRole = this.GetRole(oPerson);
				WebTrace.Instance.LogVerbose(string.Format("Done getting roles assigned to the group {0}", strGroupID));

				// compare the Role with each other.
				if (strGroupRole.Length > 0)
				{
					if (strRole.Length > 0)
					{
						strRole += ",";
					}

					strRole += strGroupRole.ToString();
				}
			}

			// duplicate entries for the role might happen
			// Remove the duplicates.
			string[] strTempRoleArray = strRole.Split(',');
			// Split never returns null, so the list is always rebuilt. The first occurrence of
			// each role is kept in its original order, with exact, case-sensitive matching.
			// Example: "A,B,A,C" becomes "A,B,C". An empty input stays empty.
			if (strTempRoleArray != null)
			{
				strRole = "";
				foreach (string strTmpRole in strTempRoleArray)
				{
					if (Array.IndexOf(strRole.Split(','), strTmpRole) < 0)
					{
						if (strRole.Length > 0)
						{
							strRole += ",";
						}
						strRole += strTmpRole.ToString();
					}
				}
			}

			WebTrace.Instance.LogVerbose(string.Format("Role discovery completed '{0}'",strRole));

			return strRole;
		}

		/// <summary>
		/// A missing person is auto-imported when at least one group matches, using the default
		/// distinguished name and directory service from the group lookup. A known person has the
		/// stored distinguished name re-synced with the directory. Disabled, non-auto-imported
		/// persons get null.
		/// </summary>
		public Person GetUser()
		{
			if (m_oPerson != null && m_oPerson.IsDisabled == true && m_oPerson.IsAutoImported == false)
			{
				return null;
			}

			if (m_oPerson == null)
			{
				if (m_arrGroupIDList == null || m_arrGroupIDList.Count <= 0)
				{
					// get the user groups
					m_arrGroupIDList = this.GetUserGroups();
				}

				// check once again to see if we found any groups for the user
				if (m_arrGroupIDList.Count > 0 && m_oPerson == null)
				{
					// auto import the person with default tasks and permissions
					// as this person is a member of atleast one Windows Group
					string strPersonID = Person.AutoImportLDAPUser(m_oDbProvider,m_oDbProvider.GetZeroGuid().ToString(), m_strCompanyID, m_strActualUserName , m_strDefaultUserDistinguishedName, m_strDefaultDirectoryServiceID);
					m_oPerson = new Person(m_oDbProvider, strPersonID);
				}
			}
			else
			{
				DirectoryServiceConnection oConn =new DirectoryServiceConnection(m_oDbProvider, m_oPerson.DirectoryServiceID);

				if ( oConn != null )
				{
					string sNewDN = new LdapUtil(oConn).GetUserDistinguishedName(m_oPerson.UserName );

					if ( sNewDN != m_oPerson.DistinguishedName )
					{
						WebTrace.Instance.LogAlways( string.Format("Synching Distinguished Name for user '{0}'. Old DN: {1}. New DN: {2}" ,
							m_oPerson.UserNameEx , m_oPerson.DistinguishedName , sNewDN) );

						AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.get_Instance( m_oDbProvider , m_oPerson.PersonID );
						person.DistinguishedName = sNewDN;
						person.Update();

						m_oPerson.DistinguishedName = sNewDN;
					}
				}// if connection found
			}

			return m_oPerson;
		}

		#endregion

		#region Private Function

		private string GetRole(Person oPerson)
		{
			string strRole = "";
			if (oPerson != null)
			{
				ArrayList arrRoles = oPerson.Roles;
				if (arrRoles != null)
				{
					foreach (object role in arrRoles)
					{	
						if (strRole.Length > 0)
						{
							strRole += ",";
						}

						strRole += role.ToString();
					}
				}
			}
			return strRole;
		}

		/// <summary>
		/// Only the keys of the authenticating directory services are kept. Hashtable enumeration
		/// order is not defined, so the first-match person lookup in Initialize has no fixed
		/// precedence.
		/// </summary>
		private System.Collections.ArrayList GetDirectoryServiceID()
		{
			Hashtable oDirectoryServices = DirectoryServiceManager.GetDirectoryServicesForAuthentication(m_oDbProvider);

			ArrayList arrDirectoryServiceIDs = new ArrayList();
			foreach (string strID in oDirectoryServices.Keys)
			{
				arrDirectoryServiceIDs.Add(strID);
			}

			return arrDirectoryServiceIDs;
		}


		/// <summary>
		/// The "UseNewLdapAuthentication" setting equal to "1" selects the token-group lookup. Any
		/// exception ends the scan and returns the groups collected so far.
		/// </summary>
		private System.Collections.ArrayList GetUserGroups()
		{
			bool useNewLdapAuthF = false;
			string strUseNewLdapAuthentication = ConfigurationManager.AppSettings["UseNewLdapAuthentication"];
			if (!string.IsNullOrEmpty(strUseNewLdapAuthentication) &&
				strUseNewLdapAuthentication.Equals("1", StringComparison.InvariantCultureIgnoreCase))
			{
				useNewLdapAuthF = true;
			}

			if (useNewLdapAuthF)
			{
				return GetUserGroupsR2();
			}

			ArrayList arrGroupIDs = new ArrayList();
			try
			{
				if (m_strActualUserName != null && m_arrDirectoryServiceID != null)
				{					
					foreach (string strDirectoryServiceID in m_arrDirectoryServiceID)
					{
						WebTrace.Instance.LogVerbose(string.Format("Processing groups in '{0}'", strDirectoryServiceID));
						SortedList htGroupIDs = PersonManager.GetDirectoryServiceGroups(m_oDbProvider, strDirectoryServiceID);
						WebTrace.Instance.LogVerbose(string.Format("Found {0} group(s) in '{1}'", htGroupIDs.Count, strDirectoryServiceID));

						if (htGroupIDs != null && htGroupIDs.Count > 0)
						{
							WebTrace.Instance.LogVerbose(string.Format("Initializing DirectoryService Connection for '{0}'", strDirectoryServiceID));
							DirectoryServiceConnection oDBConn = new DirectoryServiceConnection(m_oDbProvider, strDirectoryServiceID);
							LdapUtil oLdapUtil = new LdapUtil(oDBConn);
							WebTrace.Instance.LogVerbose(string.Format("Got LDPAUtil Object '{0}'", oLdapUtil.ToString()));
							if (oLdapUtil != null)
							{
								string strUserDN = oLdapUtil.GetUserDistinguishedName(m_strActualUserName);
								WebTrace.Instance.LogVerbose(string.Format("Got UserDN '{0}'", strUserDN));
								if(strUserDN != null)
								{
									string[] strGroupNames = oLdapUtil.GetUserGroups(strUserDN);
									if (strGroupNames == null)
									{
										WebTrace.Instance.LogVerbose(string.Format("No Groups were found for '{0}'", strUserDN));
										WebTrace.Instance.LogVerbose(string.Format("Error Message was '{0}'", oLdapUtil.ErrorMessage));
										strGroupNames = new string[0];
									}


									WebTrace.Instance.LogVerbose(string.Format("User '{0}' belongs to '{1}' Groups", strUserDN, strGroupNames.Length));
									foreach (string strGroupName in strGroupNames)
									{
										WebTrace.Instance.LogVerbose(string.Format("Processing group '{0}'", strGroupName));
										object groupID = htGroupIDs[strGroupName];
										// Check if the group is present in the User
										// Table
										if (groupID != null)
										{
											// get the person
											Person oPerson = new Person(m_oDbProvider, groupID.ToString());
											WebTrace.Instance.LogVerbose(string.Format("Processing group '{0}'", oPerson.UserName));


											// The company comes from the first group found in the
											// table, even a disabled or auto-imported one, taken
											// from the first directory service that has such a
											// group.
											if(m_strCompanyID == null)
											{
												m_strCompanyID = oPerson.CompanyID;
											}

											// only add if he group is not disabled
											// or is marked as autoimported
											if (oPerson.IsDisabled == false && oPerson.IsAutoImported == false)
											{
												// The default distinguished name and directory
												// service come only from the first usable group.
												// This pairs the auto-imported user with the
												// directory service where that group was found.
												if (m_strDefaultUserDistinguishedName == null)
												{
													m_strDefaultUserDistinguishedName = strUserDN;
												}

												if (m_strDefaultDirectoryServiceID == null)
												{
													m_strDefaultDirectoryServiceID = strDirectoryServiceID;
												}

												arrGroupIDs.Add(groupID.ToString());
											}
											else
											{
												WebTrace.Instance.LogVerbose(string.Format("Group '{0}' is either Disabled '{1}' Or is AutoImported '{2}'", oPerson.UserName,oPerson.IsDisabled, oPerson.IsAutoImported));
											}
										}
										WebTrace.Instance.LogVerbose(string.Format("Finished Processing group '{0}'", strGroupName));
									}
								}
							}
						}
						WebTrace.Instance.LogVerbose(string.Format("Finished Processing groups in '{0}'", strDirectoryServiceID));
					}
				}
			}
			catch(Exception ex)
			{
				WebTrace.Instance.LogVerbose("Exception in AuthenticateSingleSignonUser::GetUserGroups");
				WebTrace.Instance.LogVerbose(ex.Message);
			}

			return arrGroupIDs;
		}

		/// <summary>
		/// Uses Token Groups instead of Group Membership attributes to get user groups
		/// Significantly faster.
		/// </summary>
		/// <returns></returns>
		private ArrayList GetUserGroupsR2()
		{
			ArrayList arrGroupIDs = new ArrayList();
			try
			{
				if (m_strActualUserName != null && m_arrDirectoryServiceID != null)
				{					
					ArrayList lstDSs = new ArrayList();

                    // if we do not find an Directory Service with matchiong domain name
					// just iterate thru all ADSI connections
                    ArrayList dsByDomain = DirectoryServiceManager.GetDirectoryServicesForClientAuthentication(m_oDbProvider, this.m_strDomainName);
					// Only the first directory service matching the login's domain is scanned,
					// even if several match. With no match, every authenticating directory service
					// is scanned.
					if (dsByDomain.Count > 0)
					{
						// Found matching directory service for domain name
						WebTrace.Instance.LogVerbose(string.Format("Found matching directory service for domain '{0}'. Enumerating only one domain", this.m_strDomainName));
						lstDSs.Add(dsByDomain[0]);
					}
					else
					{
						// did not find matching directory service for domain name
						// iterate thru addl ADSI connections
						WebTrace.Instance.LogVerbose(string.Format("Matching directory service NOT FOUND for domain '{0}'. Enumerating all directory services.", this.m_strDomainName));
						lstDSs.AddRange(m_arrDirectoryServiceID);
					}

					foreach (string strDirectoryServiceID in lstDSs)
					{
						WebTrace.Instance.LogVerbose(string.Format("Processing groups in '{0}'", strDirectoryServiceID));
						SortedList htGroupIDs = PersonManager.GetDirectoryServiceGroups(m_oDbProvider, strDirectoryServiceID, false);
						WebTrace.Instance.LogVerbose(string.Format("Found {0} group(s) in '{1}'", htGroupIDs.Count, strDirectoryServiceID));

						if (htGroupIDs != null && htGroupIDs.Count > 0)
						{
							WebTrace.Instance.LogVerbose(string.Format("Initializing DirectoryService Connection for '{0}'", strDirectoryServiceID));
							DirectoryServiceConnection oADSIConn = new DirectoryServiceConnection(m_oDbProvider, strDirectoryServiceID);
							WebTrace.Instance.LogVerbose(string.Format("DirectoryService Connection '{0}' for domain '{1}' ({2}) Initialized", oADSIConn.DirectoryServiceName, oADSIConn.DomainName, oADSIConn.DistinguishedName));
							LdapUtil oLdapUtil = new LdapUtil(oADSIConn);

							

							WebTrace.Instance.LogVerbose(string.Format("Getting LDAP Information for user {0}", this.m_strUserName));
							// Unlike the member-of lookup, this passes the full qualified name to
							// the directory.
							LdapUser di = oLdapUtil.GetLdapUserInfo(this.m_strUserName, true);
							if (di == null)
							{
								WebTrace.Instance.LogInfo(string.Format("Could not find user {0} in AD {1}", this.m_strUserName, oADSIConn.DistinguishedName));
								continue;
							}

                            string strUserDN = di.DistinguishedName;
							
							if (string.IsNullOrEmpty(strUserDN))
							{
								WebTrace.Instance.LogInfo(string.Format("Could not get distubguishedname for user '{0}'", this.m_strUserName));
								continue;
							}
							WebTrace.Instance.LogVerbose(string.Format("Got UserDN '{0}'", strUserDN));
							WebTrace.Instance.LogVerbose(string.Format("Got '{0}' Token Groups for User: {1}", di.TokenGroups.Count, this.m_strUserName));

							foreach (DictionaryEntry lstGroupEntry in htGroupIDs)
							{
								string strGroupSID = oLdapUtil.GetGroupTokenSid(lstGroupEntry.Key.ToString(), oADSIConn);
								WebTrace.Instance.LogVerbose(string.Format("Checking to see if the group token '{0}' exists in token groups for user {1}", strGroupSID, strUserDN));
								if (di.TokenGroups.Contains(strGroupSID))
								{
									WebTrace.Instance.LogVerbose(string.Format("Group token '{0}' FOUND in users token groups", strGroupSID));
									// Get the saved information (Person objcet) for this Group/Security Principal, 
									Person oPerson = new Person(m_oDbProvider, lstGroupEntry.Value.ToString());

									// only add if the group is not disabled
									// or is marked as autoimported
									if (oPerson.IsDisabled == false && oPerson.IsAutoImported == false)
									{
										// Only usable groups set the company, default
										// distinguished name and directory service. Each value is
										// taken from the first such group across all scanned
										// directory services.
										if (string.IsNullOrEmpty(m_strCompanyID))
										{
											m_strCompanyID = oPerson.CompanyID;
										}

										if (string.IsNullOrEmpty(this.m_strDefaultUserDistinguishedName))
										{
											this.m_strDefaultUserDistinguishedName = strUserDN;
										}

										if (string.IsNullOrEmpty(this.m_strDefaultDirectoryServiceID))
										{
											this.m_strDefaultDirectoryServiceID = strDirectoryServiceID;
										}

										// Add to list of groups
										arrGroupIDs.Add(lstGroupEntry.Value.ToString());


										WebTrace.Instance.LogVerbose(string.Format("User '{0}' IS A MEMBER of group {1}", strUserDN, lstGroupEntry.Key ));
									}// is disabled or autoimported
									else
									{
										WebTrace.Instance.LogVerbose(string.Format("Group '{0}' is either Disabled '{1}' Or is AutoImported '{2}'", oPerson.UserName,oPerson.IsDisabled, oPerson.IsAutoImported));
									}
								} // contains(strGroupSID)
								else
                                {
									WebTrace.Instance.LogVerbose(string.Format("User '{0}' IS NOT_A_MEMBER of group {1}", strUserDN, lstGroupEntry.Key ));
								}// !contains(strGroupSID)
							}//foreach ADSI Group
						}// if Names found
						WebTrace.Instance.LogVerbose(string.Format("Finished Processing groups in '{0}'", strDirectoryServiceID));
					}//foreach ADSI connection
				}//if Userame and ADSI connections found
			}//try
			catch(Exception ex)
			{
				WebTrace.Instance.LogError("Exception in AuthenticateSingleSignonUser::GetUserGroups");
				WebTrace.Instance.LogError(ex.Message);
			}//catch

			return arrGroupIDs;
		}//GetUserGroupsR2

		#endregion

		#region Public Properties
		/// <summary>
		/// A missing person is never reported as locked.
		/// </summary>
		public bool IsLocked()
		{
			bool isLocked = false;

			if (m_oPerson == null)
			{
				// if we couldn't find a person
				// by no means he is locked.

				return isLocked;
			}

			// isdisabled returns true, if
			// the person is either "disabled"
			// or "locked out"
			return m_oPerson.IsDisabled;
		}
		#endregion
	}
}
