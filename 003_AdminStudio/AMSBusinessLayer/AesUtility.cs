/*
 * Turns names into record IDs and IDs back into names for people, projects, companies, roles,
 * tasks, permissions, workflow items and applications. It also creates, reads and deletes users,
 * auto-imports directory (LDAP) users, and updates directory service connections. Every call works
 * through the one DBProvider handed to the constructor. Many lookups catch any exception and
 * return string.Empty or null, while the task, permission, template, application and role-filter
 * methods let exceptions reach the caller. Name lookups that scan a record list compare names
 * case-insensitively and take the first match, and GetPermissionID builds on GetTaskID.
 */
using System;
using System.Collections;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using LDAPDirectoryServices;

namespace AMSBusinessLayer
{
    public class AesUtility
    {
        /// <summary>
        /// Set once by the constructor and used by every method; nothing in this class reassigns
        /// it.
        /// </summary>
        private DBProvider _provider;

        public AesUtility(DBProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Passes a null directory service ID and an empty string, so the user is looked up without
        /// a directory scope. If GetUser returns null, reading PersonID throws, and the catch turns
        /// that into string.Empty.
        /// </summary>
        public string GetPersonID(string UserName)
        {
            try
            {
                return PersonManager.GetUser(_provider, UserName, null, string.Empty).PersonID;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as GetPersonID but scoped to one directory service; any failure yields
        /// string.Empty.
        /// </summary>
        public string GetLDAPPersonID(string UserName, string DirectoryServiceID)
        {
            try
            {
                return PersonManager.GetUser(_provider, UserName, DirectoryServiceID, string.Empty).PersonID;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike most lookups here, this returns null rather than string.Empty when the name is
        /// unknown or the lookup throws, so callers must test for null.
        /// </summary>
        public string GetDirectoryServiceID(string DirectoryServiceName)
        {
            string directoryServiceID = null;
            try
            {
                directoryServiceID = DirectoryServices.get_ByName(_provider, DirectoryServiceName).DirectoryServiceID;
            }
            catch (Exception)
            {
                return null;
            }

            return directoryServiceID;
        }

        /// <summary>
        /// Loads the Person by ID and returns its UserName; any failure while loading or reading
        /// yields string.Empty.
        /// </summary>
        public string GetUserName(string PersonID)
        {
            try
            {
                Person person = new Person(_provider, PersonID);
                return person.UserName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as GetUserName, but returns the UserNameEx property.
        /// </summary>
        public string GetUserNameEx(string PersonID)
        {
            try
            {
                Person person = new Person(_provider, PersonID);
                return person.UserNameEx;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as GetUserName, but returns the stored Email.
        /// </summary>
        public string GetPersonEmail(string PersonID)
        {
            try
            {
                Person person = new Person(_provider, PersonID);
                return person.Email;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The project name returned is the Project record's ContractName. The empty catch falls
        /// through, so any failure yields string.Empty.
        /// </summary>
        public string GetProjectName(string ProjectID)
        {
            try
            {
                Project project = new Project(_provider, ProjectID);
                return project.ContractName;
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Loads every company and walks the list; "acme" matches "ACME" because Compare ignores
        /// case. Returns string.Empty when nothing matches or the load fails.
        /// </summary>
        public string GetCompanyID(string companyName)
        {
            string m_CompanyID = string.Empty;

            try
            {
                foreach (AMS_Company company in AMS_Company.get_All(_provider))
                {
                    if (string.Compare(company.CompanyName, companyName, true) == 0)
                    {
                        m_CompanyID = company.CompanyID;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Returns whatever was recorded before the exception, which is string.Empty unless
                // a match was already stored.
                return m_CompanyID;
            }

            return m_CompanyID;
        }

        public string GetExternalEmailID(string emailAddress)
        {
            string m_ExternalEmailId = string.Empty;

            try
            {
                // The repository query already narrows by address, but the loop compares again and
                // keeps the first record whose external address matches without regard to case.
                foreach (EmailRepository emailRepository in EmailRepository.get_Instance_ByEmail(_provider, emailAddress))
                {
                    // External emails can contain capital letters, so make case insensitive.
                    if (string.Compare(emailRepository.ExternalEmailAddress, emailAddress, true) == 0)
                    {
                        m_ExternalEmailId = emailRepository.ExternalEmailId;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                m_ExternalEmailId = string.Empty;
            }

            return m_ExternalEmailId;
        }

        /// <summary>
        /// Projects are stored as Contract records, so ContractName is compared and ContractID
        /// returned. No match or any exception gives string.Empty.
        /// </summary>
        public string GetProjectID(string projectName)
        {
            string m_ProjectID = string.Empty;
            try
            {
                foreach (Contract contract in Contract.get_All(_provider))
                {
                    if (string.Compare(contract.ContractName, projectName, true) == 0)
                    {
                        m_ProjectID = contract.ContractID;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                m_ProjectID = string.Empty;
            }
            return m_ProjectID;
        }

        /// <summary>
        /// If no role has this name, reading RoleID off the result throws, and the catch maps that
        /// to string.Empty.
        /// </summary>
        public string GetRoleID(string roleName)
        {
            string roleID = string.Empty;

            try
            {
                roleID = Roles.get_InstanceByName(_provider, roleName).RoleID;
            }
            catch (Exception)
            {
                roleID = string.Empty;
            }

            return roleID;
        }

        /// <summary>
        /// Filters by both role name and company, so equal role names in different companies stay
        /// apart. Only the first returned role is used; null means none was found. Nothing is
        /// caught here.
        /// </summary>
        public string GetRoleIDEx(string RoleName, string CompanyID)
        {
            Hashtable filters = new Hashtable(2);
            filters.Add("RoleName", RoleName);
            filters.Add("CompanyId", CompanyID);

            // The result must be an ArrayList; any other non-null type makes this cast throw to
            // the caller.
            ArrayList roles = (ArrayList)Roles.get_InstanceByName(_provider, filters);
            if (roles != null && roles.Count > 0)
            {
                Roles aRole = roles[0] as Roles;
                if (aRole != null)
                {
                    return aRole.RoleID;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the numeric TaskID as a string, or null when no task has this name. Exceptions
        /// from the lookup are not caught.
        /// </summary>
        public string GetTaskID(string TaskName)
        {
            string taskID = null;
            Task aTask = Task.get_InstanceByName(_provider, TaskName);
            if (aTask != null)
            {
                taskID = aTask.TaskID.ToString();
            }

            return taskID;
        }

        /// <summary>
        /// The task ID is turned back into an Int32 for the permission query. The method returns
        /// null when either the task or the permission under it is missing.
        /// </summary>
        public string GetPermissionID(string TaskName, string PermissionName)
        {
            string taskID = GetTaskID(TaskName);
            if (taskID == null)
            {
                return null;
            }

            // Convert.ToInt32 parses the string GetTaskID produced, so the two methods must keep
            // agreeing on that format.
            Permission aPermission = Permission.get_InstanceByTask(_provider, Convert.ToInt32(taskID), PermissionName);
            if (aPermission != null)
            {
                return aPermission.PermissionID.ToString();
            }

            return null;
        }

        /// <summary>
        /// Searches only the major items of one workflow template; GetProjectTemplateID supplies
        /// that template ID for a project.
        /// </summary>
        public string GetMajorItemID(string majorItemName, string templateID)
        {
            string mItemID = string.Empty;
            try
            {
                foreach (WFMajorItemTpl majorItem in WFMajorItemTpl.get_All_In_Template(_provider, templateID))
                {
                    if (string.Compare(majorItem.WFMajorItemName, majorItemName, true) == 0)
                    {
                        mItemID = majorItem.WFMajorItemID;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                mItemID = string.Empty;
            }
            return mItemID;
        }

        /// <summary>
        /// Any failure, including a missing item, gives string.Empty.
        /// </summary>
        public string GetWFMajorItemName(string majorItemID)
        {
            try
            {
                WFMajorItemTpl majorItem = WFMajorItemTpl.get_Instance(_provider, majorItemID);
                return majorItem.WFMajorItemName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A minor item's display name is its WFMinorItemDesc field.
        /// </summary>
        public string GetWFMinorItemName(string minorItemID)
        {
            try
            {
                WFMinorItemTpl minorItem = WFMinorItemTpl.get_Instance(_provider, minorItemID);
                return minorItem.WFMinorItemDesc;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Matches by description within a single major item, case-insensitively, first match wins;
        /// string.Empty on no match or error.
        /// </summary>
        public string GetMinorItemID(string minorItemName, string majorItemID)
        {
            string mItemID = string.Empty;
            try
            {
                foreach (WFMinorItemTpl minorItem in WFMinorItemTpl.get_All_In_MajorItem(_provider, majorItemID))
                {
                    if (string.Compare(minorItem.WFMinorItemDesc, minorItemName, true) == 0)
                    {
                        mItemID = minorItem.WFMinorItemID;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                mItemID = string.Empty;
            }
            return mItemID;
        }

        /// <summary>
        /// Gives string.Empty unless the project is found and has a non-empty TemplateID. Nothing
        /// is caught here.
        /// </summary>
        public string GetProjectTemplateID(string projectID)
        {
            string m_TemplateID = string.Empty;
            Contract aProject = Contract.get_Instance(_provider, projectID);
            if (aProject != null && aProject.TemplateID.Length > 0)
            {
                m_TemplateID = aProject.TemplateID;
            }
            return m_TemplateID;
        }

        public string GetApplicationProjectID(string applicationID)
        {
            string m_ProjectID = string.Empty;
            Application aApplication = new Application(_provider, applicationID);
            // A non-empty ApplicationID is the test that the record really loaded; otherwise
            // string.Empty is returned.
            if (aApplication != null && aApplication.ApplicationID.Length > 0)
            {
                m_ProjectID = aApplication.ProjectID;
            }
            return m_ProjectID;
        }

        /// <summary>
        /// Returns the Delete result directly; exceptions are not caught.
        /// </summary>
        public bool DeleteApplicationRequest(string applicationID)
        {
            Application myApplication = new Application(_provider, applicationID);
            return myApplication.Delete();
        }

        public string GetMajorApplicationItemID(string applicationID, string wfMajorItemID)
        {
            // No catch here, so exceptions from the lookup reach the caller.
            return AMS_ApplicationItem.get_WFMajor_For_Application_Sorted(_provider, applicationID, wfMajorItemID).ApplicationItemID;
        }

        public string GetMinorApplicationItemID(string applicationID, string wfMinorItemID)
        {
            return AMS_ApplicationItem.get_WFMinor_For_Application(_provider, applicationID, wfMinorItemID).ApplicationItemID;
        }

        // Takes the person id (split may be required) to AutoImport LDAP user
        #region "Code to read Directory Services - from AMS"

        public string AutoImportLDAPUser(string personIDString)
        {
            // Uses the provider's GetZeroGuid() value, as a string, as the logged-in user for the
            // import.
            return AutoImportLDAPUser(personIDString, _provider.GetZeroGuid().ToString());
        }

        /// <summary>
        /// The input is either a plain PersonID or a string starting with "CN" holding
        /// distinguished name, directory service name and email, separated by "~".
        /// </summary>
        private string AutoImportLDAPUser(string personIDString, string loggedInUserID)
        {
            string sLdapUserID = string.Empty;

            // Input without the "CN" prefix is treated as an existing PersonID, and that Person's
            // ID is returned without touching LDAP.
            if (!personIDString.StartsWith("CN"))
            {
                Person person = new Person(_provider, personIDString);
                if (person != null)
                {
                    sLdapUserID = person.PersonID;
                }

                return sLdapUserID;
            }

            // Empty segments are dropped, so three non-empty parts are needed. For example,
            // "CN=Jo~Dir1~mail" gives split[0]="CN=Jo", split[1]="Dir1", split[2]="mail".
            string[] split = personIDString.Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);

            string distinguishedname = split[0];
            string directoryServiceName = split[1];
            string userEmailAddress = split[2];

            //see if a Person with this DistinguishedName already exists
            string sql = string.Format("SELECT UserName,PersonID FROM AMS_Person WHERE DistinguishedName = '{0}'", distinguishedname.Replace("'", "''"));
            // Single quotes in the name are doubled so it stays inside the SQL string literal.
            IDataReader reader = _provider.ExecuteDatareader(System.Data.CommandType.Text, sql);

            // A Person already holding this distinguished name is reused, so the directory is not
            // contacted and no duplicate is imported.
            if (reader.Read())
            {
                sLdapUserID = Convert.ToString(reader[reader.GetOrdinal("PersonID")]);
            }
            else
            {
                // Closed and nulled here so the check after the if/else closes the reader only on
                // the found branch.
                reader.Close();
                reader = null;

                // Asks the named directory service for the account name behind the distinguished
                // name, then creates the Person with it.
                LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(_provider, directoryServiceName));
                string userName = ldapUtil.GetUserName(distinguishedname);
                sLdapUserID = Person.AutoImportLDAPUser(_provider, loggedInUserID, userEmailAddress, userName, distinguishedname, directoryServiceName);
            }

            if (reader != null)
            {
                reader.Close();
            }

            return sLdapUserID;
        }

        #endregion "Code to read Directory Services - from AMS"

        #region "Code to Add/Delete Database Users

        /// <summary>
        /// Builds a database (non-LDAP) user from AsUser, including password and email. It returns
        /// the new PersonID if Update succeeds, else string.Empty.
        /// </summary>
        public string AddDatabaseUser(AsUser user, ArrayList roleIDs, string loggedInPersonID)
        {
            Person person = new Person(_provider);

            person.CompanyID = user.companyID;
            person.UserName = user.userName;
            person.Password = user.password;
            person.Email = user.email;

            person.Location = user.location;
            person.IsDisabled = user.isDisabled;
            person.IsAutoImported = false; //For Database User

            // The roles go into a fresh ArrayList, so the Person does not hold the caller's list.
            ArrayList tempRoles = new ArrayList();
            tempRoles.AddRange(roleIDs);

            person.Roles = tempRoles;
            // Set before Update so the save is recorded against the acting user.
            person.LoggedInUserID = loggedInPersonID;

            if (!person.Update())
            {
                return string.Empty;
            }
            else
            {
                return person.PersonID;
            }
        }

        /// <summary>
        /// LDAP user: the Person is made from name, distinguished name, directory service and group
        /// flag; no password or email is set. Returns PersonID on success, else string.Empty.
        /// </summary>
        public string AddLDAPUser(AsUser user, ArrayList roleIDs, string loggedInPersonID)
        {
            Person person = new Person(_provider, user.userName, user.distinguishedName, user.directoryServiceID, user.isGroup);

            person.CompanyID = user.companyID;
            person.UserName = user.userName;
            person.Location = user.location;
            person.IsDisabled = user.isDisabled;
            person.IsAutoImported = false;

            person.DirectoryServiceID = user.directoryServiceID;
            person.DistinguishedName = user.distinguishedName;

            ArrayList tempRoles = new ArrayList();
            tempRoles.AddRange(roleIDs);

            person.Roles = tempRoles;
            person.LoggedInUserID = loggedInPersonID;

            if (!person.Update())
            {
                return string.Empty;
            }
            else
            {
                return person.PersonID;
            }
        }

        /// <summary>
        /// Copies the Person's fields, password included, into a new AsUser.
        /// </summary>
        public AsUser GetUser(string personID)
        {
            Person person = new Person(_provider, personID);
            if (person == null)
            {
                return null;
            }

            AsUser user = new AsUser
            {
                personID = person.PersonID,
                companyID = person.CompanyID,
                userName = person.UserName,
                password = person.Password,
                email = person.Email,
                location = person.Location,
                isDisabled = person.IsDisabled,
                isAutoImported = person.IsAutoImported,
                directoryServiceID = person.DirectoryServiceID,
                distinguishedName = person.DistinguishedName
            };

            return user;
        }

        /// <summary>
        /// Returns the Person's own Roles list, not a copy.
        /// </summary>
        public ArrayList GetUserRoles(string personID)
        {
            Person person = new Person(_provider, personID);
            if (person == null)
            {
                return null;
            }

            return person.Roles;
        }

        public bool DeleteUser(string personID, string loggedInPersonID)
        {
            Person person = new Person(_provider, personID);
            if (person == null)
            {
                return false;
            }
            // Set before Delete so the removal is attributed to the acting user.
            person.LoggedInUserID = loggedInPersonID;

            return person.Delete();
        }

        #endregion "Code to Add/Delete Database Users

        #region Code to Update Directory Service Information

        /// <summary>
        /// Puts the new host, port and SSL flag on the in-memory connection, test-connects with
        /// them and the stored admin credentials, and saves only if that connect succeeds.
        /// Otherwise it returns false and nothing is stored.
        /// </summary>
        public bool UpdateDirectoryServiceConnection(string directoryServiceID, string hostName, int portNumber, bool useSSL)
        {
            bool retVal = false;

            DirectoryServiceConnection directoryService = new DirectoryServiceConnection(_provider, directoryServiceID);
            if (directoryService == null)
            {
                return retVal;
            }

            directoryService.HostName = hostName;
            directoryService.HostPort = portNumber;

            // useSSL is stored as 1 or 0 in SSLFlag.
            if (useSSL)
            {
                directoryService.SSLFlag = 1;
            }
            else
            {
                directoryService.SSLFlag = 0;
            }

            // Built from the values just assigned, so the new host and port are what get tested.
            LdapConnection ldapConnection = new LdapConnection(directoryService.HostName, directoryService.HostPort, directoryService.AdminUserName, directoryService.AdminPassword, directoryService.AuthenticationMode);

            if (ldapConnection == null)
            {
                return retVal;
            }
            // A failed connect returns false before Update, leaving the stored connection
            // unchanged.
            if (!ldapConnection.Connect())
            {
                return retVal;
            }

            return directoryService.Update();
        }

        #endregion
    }
}
