/*
 * Builds people-search results from the database and expands directory groups into their members.
 * One query collects each person row with a non-empty distinguished name into a map keyed by that
 * name. A second query joins person roles to persons, narrowed by role, company and a CN or
 * user-name pattern. Each joined row becomes a PersonInfo whose directory connection is cached per
 * directory service ID. Enabled, non-auto-imported users that pass MatchesFilter go through
 * AddPersonToList, and groups are expanded by ProcessLDAPGroup, which uses the first query's map
 * to tell stored members from unstored ones. Results are keyed by display name, so the first entry
 * added for a name is the one kept.
 */
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSBusinessLayer;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Text;

namespace AdminStudio.Search.People
{
    public class DBPeopleSearcher
    {
        /// <summary>
        /// Database provider used for both search queries and for loading Person and
        /// DirectoryServiceConnection records while results are built.
        /// </summary>
        private DBProvider _provider;
        /// <summary>
        /// Only eilDetailed makes AddPersonToList report the real assigned-application count; any
        /// other level reports "0".
        /// </summary>
        private InformationLevel _eilCurrent;
        /// <summary>
        /// When true, group members that already have a stored person row are listed only if that
        /// row is auto-imported; members with no stored row are listed either way.
        /// </summary>
        private bool _filterImportedADUsers;
        /// <summary>
        /// When true, matching groups are listed themselves; their members are expanded whether or
        /// not this is set.
        /// </summary>
        private bool _showGroups;

        /// <summary> 
        /// Initialize the DBPeopleSearcher class.
        /// </summary>
        /// <param name="provider">Database connection.</param>
        public DBPeopleSearcher(DBProvider provider, InformationLevel eilCurrent, bool filterImportedADUsers, bool showGroups)
        {
            _provider = provider;
            _eilCurrent = eilCurrent;

            _filterImportedADUsers = filterImportedADUsers;
            _showGroups = showGroups;
        }

        /// <summary>
        /// Reorders the arguments for GetAllUsersMatching; a null or empty filter turns off name
        /// filtering in both SQL and MatchesFilter.
        /// </summary>
        public IDictionary<string, PERSON> Search(string strFilter, string companyID, string strRoleID)
        {
            return GetAllUsersMatching(_provider, companyID, strRoleID, strFilter);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a quoted SQL literal, e.g. O'Neil becomes
        /// O''Neil; null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the person query first to fill the DN map, then the role query to build results, so
        /// group expansion can match LDAP members against stored persons.
        /// </summary>
        private IDictionary<string, PERSON> GetAllUsersMatching(DBProvider dbProvider, string companyID, string roleID, string strFilter)
        {
            IDictionary<string, PERSON> oUserList = new Dictionary<string, PERSON>();

            IDataReader ds = null;
            try
            {
                //Link person with roles to get app count for only application having active status 
                StringBuilder sbPeopleQuery = new StringBuilder();
                // Correlated subquery, embedded in both selects, that counts a person's
                // assignments to applications whose status summary is not 90 and whose status row
                // is active.
                sbPeopleQuery.Append("(select count(cast(asg.personid as char(36))) ");
                sbPeopleQuery.Append("from ams_appAssignments asg, AMS_ApplicationStatus apps, AMS_Application app ");
                sbPeopleQuery.Append("where asg.PersonID=p.PersonID and ");
                sbPeopleQuery.Append("app.applicationid=asg.applicationid and ");
                sbPeopleQuery.Append("app.statussummary<>90 and ");
                sbPeopleQuery.Append("app.AppStatusID=apps.StatusID and ");
                // With a role ID, only assignments in that role are counted, e.g. role R1 appends
                // "and asg.RoleID = 'R1'"; without one, every role counts.
                sbPeopleQuery.AppendFormat("apps.IsActive=1 {0}) as AssignedAppCount", string.IsNullOrEmpty(roleID) ? string.Empty : string.Format("and asg.RoleID = '{0}'", EscapeSql(roleID)));

                StringBuilder sbQuery = new StringBuilder();

                // 1 when a filter was given, 0 otherwise; it picks which set of WHERE clauses is
                // appended below.
                int bValidFilter = string.IsNullOrEmpty(strFilter) ? 0 : 1;

                // Default person query over every person with a non-empty DN; it is replaced by a
                // company-restricted version when a company ID is given.
                string peopleQuery = string.Format("select p.PersonID, p.CompanyID, p.DistinguishedName, p.IsAutoImported, {0} from AMS_Person p where p.DistinguishedName <> ''", sbPeopleQuery);

                // Both branches start the same select and join; only the WHERE clauses appended
                // below differ.
                if (bValidFilter == 1)
                {
                    sbQuery.AppendFormat("SELECT PR.PersonID, p.CompanyID, P.IsAutoImported, P.IsGroup, P.Disabled, P.UserName, P.DistinguishedName, P.DirectoryServiceID, {0} from AMS_PersonRole PR ", sbPeopleQuery);
                    sbQuery.Append("inner join AMS_Person P on P.PersonID = PR.PersonID ");
                }
                else
                {
                    sbQuery.AppendFormat("SELECT PR.PersonID, p.CompanyID, P.IsAutoImported, P.IsGroup, P.Disabled, P.UserName, P.DistinguishedName, P.DirectoryServiceID, {0} from AMS_PersonRole PR ", sbPeopleQuery);
                    sbQuery.Append("inner join AMS_Person P on P.PersonID = PR.PersonID ");
                }

                // Filter Based On Role and CN
                if (bValidFilter == 1)
                {
                    // With a filter, rows pass if their DN starts with CN= or their user name
                    // matches the filter as a LIKE pattern, e.g. "jo%" matches "john";
                    // MatchesFilter filters the rows again in memory.
                    sbQuery.AppendFormat(" WHERE (P.DISTINGUISHEDNAME LIKE 'CN=%' OR P.UserName LIKE '{0}') ", EscapeSql(strFilter));

                    // Filter Based On Role
                    if (!string.IsNullOrEmpty(roleID))
                    {
                        sbQuery.AppendFormat(" AND PR.RoleID = '{0}'  ", EscapeSql(roleID));
                    }

                    // Filter Based On Company
                    if (!string.IsNullOrEmpty(companyID))
                    {
                        sbQuery.AppendFormat(" AND P.CompanyID = '{0}'  ", EscapeSql(companyID));

                        // A company ID narrows the DN map to the same company as the role rows, so
                        // group members from other companies are treated as unstored.
                        peopleQuery = string.Format("select p.PersonID, p.CompanyID, p.DistinguishedName, p.IsAutoImported, {0} from AMS_Person p where DistinguishedName <> '' and CompanyID = '{1}'", sbPeopleQuery, EscapeSql(companyID));
                    }
                }
                else
                {
                    // Filter Based On Role
                    if (!string.IsNullOrEmpty(roleID))
                    {
                        // Without a filter, the role clause, if present, opens the WHERE clause,
                        // and the company clause below must use AND or WHERE depending on it.
                        sbQuery.AppendFormat(" WHERE PR.RoleID = '{0}'  ", EscapeSql(roleID));
                    }

                    // Filter Based On Company
                    if (!string.IsNullOrEmpty(companyID))
                    {
                        if (!string.IsNullOrEmpty(roleID))
                        {
                            sbQuery.AppendFormat(" AND P.CompanyID = '{0}'  ", EscapeSql(companyID));
                        }
                        else
                        {
                            sbQuery.AppendFormat(" WHERE P.CompanyID = '{0}'  ", EscapeSql(companyID));
                        }

                        peopleQuery = string.Format("select p.PersonID, p.CompanyID, p.DistinguishedName, p.IsAutoImported, {0} from AMS_Person p where DistinguishedName <> '' and CompanyID = '{1}'", sbPeopleQuery, EscapeSql(companyID));
                    }
                }

                // Connections cached per directory service ID, so each service is loaded once per
                // search; a null connection from a failed load is cached too.
                Dictionary<string, DirectoryServiceConnection> diclstAdComm = new Dictionary<string, DirectoryServiceConnection>();

                // DN => PersonID | IsAutoImported | AppCount
                Dictionary<string, string> allUserDnInDatabase = new Dictionary<string, string>();

                // Get persons
                ds = dbProvider.ExecuteDatareader(CommandType.Text, peopleQuery);
                while (ds.Read())
                {
                    string personID = Convert.ToString(ds[ds.GetOrdinal("PersonID")]);
                    string distinguishedName = Convert.ToString(ds[ds.GetOrdinal("DistinguishedName")]);
                    int isAutoImported = Convert.ToInt32(ds[ds.GetOrdinal("IsAutoImported")]);
                    int assignedAppCount = Convert.ToInt32(ds[ds.GetOrdinal("AssignedAppCount")]);

                    if (!string.IsNullOrEmpty(distinguishedName) && !allUserDnInDatabase.ContainsKey(distinguishedName))
                    {
                        // Pipe-joined so ProcessLDAPGroup can split it back into three parts, e.g.
                        // "abc|0|3" for person abc, not auto-imported, three assigned
                        // applications.
                        allUserDnInDatabase.Add(distinguishedName, personID + "|" + isAutoImported + "|" + assignedAppCount);
                    }
                }
                // The reader is closed before the dataset query runs on the same provider.
                ds.Close();

                // Get roles
                DataTable dataTable = dbProvider.ExecuteDataset(CommandType.Text, sbQuery.ToString()).Tables[0];
                // A person with several role rows appears once per row here; the display-name
                // check in AddPersonToList keeps only one entry.
                foreach (DataRow item in dataTable.Rows)
                {
                    PersonInfo personInfo = new PersonInfo();
                    {
                        // DIRECTORY SERVICE USER
                        personInfo.PersonID = Convert.ToString(item["PersonID"]);
                        // Flag columns are read as integers, and only the value 1 counts as true.
                        int dtbIsGroup = Convert.ToInt32(item["IsGroup"]);
                        personInfo.IsGroup = dtbIsGroup == 1;
                        int IsAutoImported = Convert.ToInt32(item["IsAutoImported"]);
                        personInfo.IsAutoImported = IsAutoImported == 1;
                        object oIsschedule = item["CompanyID"];
                        if (oIsschedule != null)
                        {
                            personInfo.CompanyID = oIsschedule.ToString();
                        }

                        int oDisabled = Convert.ToInt32(item["Disabled"]);
                        personInfo.IsDisabled = oDisabled == 1;

                        personInfo.UserName = Convert.ToString(item["UserName"]);
                        personInfo.DistinguishedName = Convert.ToString(item["DistinguishedName"]);
                        personInfo.DirectoryServiceID = Convert.ToString(item["DirectoryServiceID"]);
                        personInfo.AssignedAppCount = Convert.ToInt32(item["AssignedAppCount"]);

                        // Populate Domain\Fullname
                        // Extract Full name either from DN or from User name
                        if (!string.IsNullOrEmpty(personInfo.DirectoryServiceID))
                        {
                            // Full name is the first comma-separated part of the DN minus its
                            // three-character prefix, e.g. "CN=Jane Doe,OU=Staff" gives "Jane
                            // Doe"; rows without a directory service ID use the user name instead.
                            string[] lstDN = personInfo.DistinguishedName.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            if (lstDN.Length > 0)
                            {
                                personInfo.FullName = lstDN[0].Substring("CN=".Length);
                            }
                        }
                        else
                        {
                            personInfo.FullName = personInfo.UserName;
                        }
                    }

                    // Convert.ToString turns a database null into an empty string, so the key is
                    // never null and rows without a directory service share one cache entry.
                    if (!diclstAdComm.ContainsKey(personInfo.DirectoryServiceID))
                    {
                        diclstAdComm.Add(personInfo.DirectoryServiceID, GetDirectoryServiceConnection(personInfo.DirectoryServiceID));
                    }

                    personInfo.DirectoryServiceConnection = diclstAdComm[personInfo.DirectoryServiceID];

                    // Disabled and auto-imported rows are skipped entirely, including group
                    // expansion.
                    if (!personInfo.IsDisabled && !personInfo.IsAutoImported)
                    {
                        // Do people query
                        if (!personInfo.IsGroup)
                        {
                            if (MatchesFilter(strFilter, personInfo.FullName, personInfo.UserName, personInfo.DistinguishedName))
                            {
                                // A user counts as a directory service user only when both DN and
                                // directory service ID are present; otherwise it is a database
                                // user.
                                PersonType personType = PersonType.eptDatabase;
                                if (!string.IsNullOrEmpty(personInfo.DistinguishedName) && !string.IsNullOrEmpty(personInfo.DirectoryServiceID))
                                {
                                    personType = PersonType.eptDirectoryServiceUser;
                                }
                                AddPersonToList(roleID, oUserList, personInfo, personType);
                            }
                        }
                        else
                        {
                            if (_showGroups)
                            {
                                if (MatchesFilter(strFilter, personInfo.FullName, personInfo.UserName, personInfo.DistinguishedName))
                                {
                                    // The Imported Group which is already imported
                                    AddPersonToList(roleID, oUserList, personInfo, PersonType.eptDirectoryServiceGroup);
                                }
                            }

                            // Enumerate group members
                            if (diclstAdComm.ContainsKey(personInfo.DirectoryServiceID))
                            {
                                // Members found under the group are added straight into oUserList,
                                // using the DN map to reuse stored person IDs and counts.
                                ProcessLDAPGroup(personInfo, strFilter, roleID, ref oUserList, allUserDnInDatabase);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closing here also releases the reader when an exception leaves the try block.
                ds.Close();
            }

            return oUserList;
        }

        /// <summary>
        /// Loads the Person for e-mail and full name. It builds the key
        /// "DirectoryServiceName\UserName", e.g. "CORP\jdoe", or the bare user name when there is
        /// no directory service. It needs a non-null connection whenever a directory service ID is
        /// set, and an existing key leaves the earlier entry unchanged.
        /// </summary>
        private void AddPersonToList(string roleID, IDictionary<string, PERSON> oUserList, PersonInfo personInfo, PersonType personType)
        {
            AMSBusinessLayer.Person person = new AMSBusinessLayer.Person(_provider, personInfo.PersonID);

            string strDisplayName;
            if (String.IsNullOrEmpty(personInfo.DirectoryServiceID))
            {
                strDisplayName = personInfo.UserName;
            }
            else
            {
                strDisplayName = string.Format("{0}\\{1}", personInfo.DirectoryServiceConnection.DirectoryServiceName, personInfo.UserName);
            }

            if (!oUserList.ContainsKey(strDisplayName))
            {
                PERSON foo = new PERSON();
                {
                    // Display Name: Directory service domain\Login Name
                    foo.identifier = personInfo.PersonID;
                    foo.name = strDisplayName;
                    foo.emailAddress = person.Email;
                    foo.type = personType;
                    foo.fullName = person.FullNameOfLDAPUser;

                    // Detailed level shows the per-role count from the query; other levels hide it
                    // as "0".
                    if (_eilCurrent == InformationLevel.eilDetailed)
                    {
                        foo.applicationcount = personInfo.AssignedAppCount.ToString();
                    }
                    else
                    {
                        foo.applicationcount = "0";
                    }
                }
                oUserList.Add(foo.name, foo);
            }
        }

        /// <summary>
        /// Prefixes a user name with its directory's name, using DirectoryServiceName when
        /// non-empty and DomainName otherwise; with no ID or no loadable connection the name is
        /// returned unchanged.
        /// </summary>
        private string GetUserName(string userName, string directoryServiceID)
        {
            // add directory domain name
            if (!String.IsNullOrEmpty(directoryServiceID))
            {
                DirectoryServiceConnection directoryServiceInfo = this.GetDirectoryServiceConnection(directoryServiceID);
                if (directoryServiceInfo != null)
                {
                    string strDirectoryServiceDomainName = directoryServiceInfo.DomainName;
                    if (directoryServiceInfo.DirectoryServiceName.Length > 0)
                    {
                        strDirectoryServiceDomainName = directoryServiceInfo.DirectoryServiceName;
                    }

                    userName = String.Format("{0}\\{1}", strDirectoryServiceDomainName, userName);
                }
            }

            return userName;
        }

        /// <summary>
        /// Expands one group over LDAP. Members already stored keep their person ID and
        /// assigned-app count, while unstored members get a composite identifier and a zero count.
        /// Each member is keyed "DirectoryServiceName\SamAccountName", and existing keys are
        /// skipped.
        /// </summary>
        private void ProcessLDAPGroup(
            PersonInfo personInfo,
            string strFilter,
            string strRoleID,
            ref IDictionary<string, PERSON> oUserList,
            Dictionary<string, string> allUserDnInDatabase
            )
        {
            AMSBusinessLayer.Person person = new AMSBusinessLayer.Person(_provider, personInfo.PersonID);

            Dictionary<string, LdapUser> dictLdapUsers = new Dictionary<string, LdapUser>();

            LdapUtil ldapUtil = new LdapUtil(personInfo.DirectoryServiceConnection);

            try
            {
                int limit;
                // The member limit comes from the LDAPSearchLimit app setting, and a missing or
                // non-numeric value gives 1000.
                if (!int.TryParse(ConfigurationManager.AppSettings["LDAPSearchLimit"], out limit))
                {
                    limit = 1000;
                }

                // Stops expanding once the list exceeds the limit plus the number of stored DNs,
                // e.g. limit 1000 and 200 DNs skips groups after 1200 entries.
                if (oUserList.Count > limit + allUserDnInDatabase.Count)
                {
                    ((TraceLog)WebTrace.Instance).LogVerbose(string.Format("Size Limit Reached for getting LDAP users. Returning!!!"));
                    return;
                }

                // Get all members from ldap
                dictLdapUsers = ldapUtil.FindUsers(person.DistinguishedName, strFilter, limit);
            }
            catch (Exception ex)
            {
                ((TraceLog)WebTrace.Instance).LogError(ex.StackTrace);
                return;
            }

            if (dictLdapUsers.Count <= 0)
            {
                return;
            }

            foreach (KeyValuePair<string, LdapUser> keyValPair in dictLdapUsers)
            {
                string strCommonName = keyValPair.Key;
                LdapUser ldapUser = keyValPair.Value;

                // The account name is read only when a display name exists; entries without one
                // are dropped by the check below.
                string strSamAccountName = string.Empty;
                if (!string.IsNullOrEmpty(ldapUser.DisplayName))
                {
                    strSamAccountName = ldapUser.SamAccountName;
                }

                string strDisplayName = ldapUser.DisplayName;
                if (!string.IsNullOrEmpty(strDisplayName) && strCommonName.Length > 0)
                {
                    string strEmailAddress = ldapUser.EmailAddress;

                    if (allUserDnInDatabase.ContainsKey(strCommonName))
                    {
                        // Splits the stored "PersonID|IsAutoImported|AppCount" value; entries that
                        // do not split into exactly three parts are ignored.
                        string[] lstTemp = allUserDnInDatabase[strCommonName].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        if (lstTemp.Length == 3)
                        {
                            string strPersonID = lstTemp[0];
                            int isAutoImported = Convert.ToInt32(lstTemp[1]);
                            int strAssignedApp = Convert.ToInt32(lstTemp[2]);
                            bool auto = isAutoImported == 1;

                            StringBuilder sb = new StringBuilder();
                            sb.AppendFormat("{0}\\{1}", personInfo.DirectoryServiceConnection.DirectoryServiceName, strSamAccountName);

                            if (!oUserList.ContainsKey(sb.ToString()))
                            {
                                PERSON foo = new PERSON();
                                {
                                    // Display Name: Directory service domain\Login Name
                                    foo.identifier = strPersonID;
                                    foo.name = sb.ToString();
                                    foo.applicationcount = strAssignedApp.ToString();
                                    foo.emailAddress = strEmailAddress;
                                    foo.type = PersonType.eptDirectoryServiceUser;
                                    foo.fullName = strDisplayName;

                                    // With _filterImportedADUsers set, stored members are listed
                                    // only if auto-imported; otherwise every stored member is
                                    // listed.
                                    if (!this._filterImportedADUsers || auto == true)
                                    {
                                        oUserList.Add(sb.ToString(), foo);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("{0}\\{1}", personInfo.DirectoryServiceConnection.DirectoryServiceName, strSamAccountName);
                        if (!oUserList.ContainsKey(sb.ToString()))
                        {
                            PERSON foo = new PERSON();
                            {
                                // Display Name: Directory service domain\Login Name
                                foo.identifier = strCommonName + "~" + person.DirectoryServiceID + "~" + person.CompanyID;
                                foo.name = sb.ToString();
                                foo.applicationcount = "0";
                                foo.type = PersonType.eptDirectoryServiceUser;
                                foo.fullName = strDisplayName;
                                foo.emailAddress = strEmailAddress;
                            }

                            oUserList.Add(sb.ToString(), foo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a PersonID by exact DN. A non-null scalar result loads that Person into the ref
        /// argument and returns true; otherwise the argument is left as it was.
        /// </summary>
        private bool IsPersonImported(string strCommonName, ref Person oPersonImported)
        {
            string strQuery = "SELECT PERSONID FROM AMS_PERSON WHERE DISTINGUISHEDNAME = '{0}'";
            strQuery = string.Format(strQuery, EscapeSql(strCommonName));

            object objValue = _provider.ExecuteScalar(CommandType.Text, strQuery);
            if (objValue != null)
            {
                string strPersonID = Convert.ToString(objValue);
                oPersonImported = new AMSBusinessLayer.Person(_provider, strPersonID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null after logging when the connection cannot be loaded, so callers must allow
        /// for a null connection.
        /// </summary>
        private DirectoryServiceConnection GetDirectoryServiceConnection(string strDirectoryServiceID)
        {
            DirectoryServiceConnection directoryServiceInfo = null;
            try
            {
                directoryServiceInfo = new DirectoryServiceConnection(_provider, strDirectoryServiceID);
            }
            catch (Exception e)
            {
                ((TraceLog)WebTrace.Instance).LogError(e.ToString());
            }

            return directoryServiceInfo;
        }

        /// <summary>
        /// Same active-application count as the search subquery, for one person and optional role.
        /// Braces in the role are doubled because string.Format runs afterwards, e.g. "{x}" becomes
        /// "{{x}}" and formats back to "{x}".
        /// </summary>
        public int GetAssignedAppsCount(string strPersonID, string strRoleID)
        {
            int iAppCount = 0;

            string strQuery = "select count(cast(asg.personid as char(36))) " +
                    " from ams_appAssignments asg, AMS_ApplicationStatus apps, AMS_Application app" +
                    " where asg.PersonID='{0}' " +
                    " and app.applicationid=asg.applicationid" +
                    " and app.statussummary<>90" +
                    " and app.AppStatusID=apps.StatusID" +
                    " and apps.IsActive=1";

            if (strRoleID != null && strRoleID.Length > 0)
            {
                strQuery = strQuery + " and asg.RoleID ='" + EscapeSql(strRoleID).Replace("{", "{{").Replace("}", "}}") + "'";
            }
            strQuery = string.Format(strQuery, EscapeSql(strPersonID));

            object objValue = _provider.ExecuteScalar(CommandType.Text, strQuery);
            if (objValue != null)
            {
                iAppCount = Convert.ToInt32(objValue);
            }
            return iAppCount;
        }

        private bool MatchesFilter(string Filter, string fullName, string userName, string distinguishedName)
        {
            Filter = Filter ?? string.Empty;
            // Strip of trailing "%", if any
            if (Filter.EndsWith("%"))
            {
                Filter = Filter.Replace("%", "");
            }

            // Check whether filter contains domain
            string[] NTFilters = null;
            if (!string.IsNullOrEmpty(Filter) && Filter.Contains("\\"))
            {
                NTFilters = Filter.Split('\\');
            }

            if (Filter.Length == 0 ||
                fullName.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                (NTFilters != null && ((string.IsNullOrEmpty(NTFilters[1]) == false && userName.IndexOf(NTFilters[1], StringComparison.CurrentCultureIgnoreCase) != -1) && (string.IsNullOrEmpty(NTFilters[0]) == false && distinguishedName.IndexOf(NTFilters[0], StringComparison.CurrentCultureIgnoreCase) != -1)))
                )
            {
                return true;
            }

            return false;
        }
    }
}
