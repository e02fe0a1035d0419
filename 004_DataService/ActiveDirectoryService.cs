/*
 * Manages stored directory service (LDAP) connection records and related lookups for a settings
 * screen. Grid and lookup reads query tables through dbProvider, while loading, testing and saving
 * one record go through a DirectoryServiceConnection whose fields are copied to or from the
 * DirectoryServiceEdit view model. Save and the public TestConnection both reject a new record
 * whose name already exists, then hand over to the private TestConnection. That method connects
 * with the submitted settings and writes the record only when saving and the connection succeeded.
 * The private field m_sErrorMessage is shared by these steps and returned by GetLastError, so a
 * caller reads it right after Save or TestConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AdminStudio.Search.People;
using System.Web.Mvc;
using WFM.Data.ViewModels;
using LDAPDirectoryServices;
using AMSBusinessLayer;

namespace WFM.DataService
{
    public class ActiveDirectoryService : LogicServiceBase<IActiveDirectoryService>, IActiveDirectoryService
    {
        /// <summary>
        /// Finds the attribute name mapped to a minor data item through a nested lookup via
        /// AMS_LDAPAttributes_DataItem, and returns an empty string when no row matches. A null id
        /// becomes an empty string, and single quotes are doubled before the value is placed in the
        /// literal, so a'b is sent as a''b.
        /// </summary>
        public string GetLDAPAttributeForMinorItemID(string minorItemID)
        {
            string ldapAttribute = "";
            string strSql = string.Format("SELECT AttributeName FROM AMS_LDAP_Attributes WHERE AttributeID = (SELECT AttributeID FROM AMS_LDAPAttributes_DataItem WHERE DataMinorItemID = '{0}')", (minorItemID ?? string.Empty).Replace("'", "''"));            
            DataSet retDS = dbProvider.ExecuteDataset(CommandType.Text, strSql);
            // Only the first column of the first row is read; the count checks keep an empty
            // result from throwing.
            if (retDS.Tables.Count > 0 && retDS.Tables[0].Rows.Count > 0)
            {
                ldapAttribute = retDS.Tables[0].Rows[0][0].ToString();
            }
            return ldapAttribute;
        }

        /// <summary>
        /// Loads the connection settings stored under directorySeviceID and asks LdapUtil to fetch
        /// the entry with the given distinguished name from that directory.
        /// </summary>
        public LdapEntry GetLDAPUser(string directorySeviceID, string userDistinguishedName)
        { 
            DirectoryServiceConnection dsc = new DirectoryServiceConnection(dbProvider, directorySeviceID);
            LdapUtil adi = new LdapUtil(dsc);
            LdapEntry user = adi.GetUserObject(userDistinguishedName);            
            return user;
        }

        /// <summary>
        /// Gets all the directory services for settings grid
        /// </summary>
        /// <returns>List of DirectoryServiceList items viewmodel</returns>
        public IEnumerable<DirectoryServiceList> GetDirectoryServices()
        {
            string sql = "SELECT DirectoryServiceID,DirectoryServiceName,Description,DirectoryServiceType,HostName FROM AMS_DirectoryServices";
            return GetGridResults<DirectoryServiceList>(sql);
        }

        /// <summary>
        /// A null or empty id builds a connection from a type, giving defaults for a new Active
        /// Directory record; any other id loads the stored record.
        /// </summary>
        public DirectoryServiceEdit DirectoryServiceEdit(string id)
        {
            DirectoryServiceConnection dsc = null;
            LDAPDirectoryServices.EDirectoryServiceType dsType = LDAPDirectoryServices.EDirectoryServiceType.eActiveDirectory;
            dsType = EDirectoryServiceType.eActiveDirectory;
            if (string.IsNullOrEmpty(id))
            {                
                dsc = new DirectoryServiceConnection(dbProvider, dsType);                
            }
            else
            {             
                dsc = new DirectoryServiceConnection(dbProvider,id);
            }

            DirectoryServiceEdit model = new DirectoryServiceEdit()
            {
                DirectoryServiceID = dsc.DirectoryServiceID,
                DirectoryServiceName = dsc.DirectoryServiceName,
                Description = dsc.Description,
                DomainName = dsc.DomainName,
                HostName = dsc.HostName,
                HostPort = dsc.HostPort,
                BaseDN = dsc.DistinguishedName,
                SSLFlag = dsc.SSLFlag,
                AuthenticateFlag = dsc.AuthenticateFlag,
                DirectoryServiceType = (Data.WFMEnums.EDirectoryServiceType)dsc.DirectoryServiceType,
                SelectedDirectoryService = dsc.DirectoryServiceType.ToString(),
                AdminUserName = dsc.AdminUserName,
                AdminPassword = dsc.AdminPassword,
                GroupClass = dsc.GroupClass,
                GroupNameAttribute = dsc.GroupNameAttribute,
                GroupMemberAttribute = dsc.GroupMemberAttribute,
                UserClass = dsc.UserClass,
                UserNameAttribute = dsc.UserNameAttribute
            };

            // A new record is never deletable; an existing one is deletable only when nothing
            // refers to it (see CanDirectoryServiceDelete).
            if (string.IsNullOrEmpty(id))
            {
                model.IsDeleteAllowed = false;
            }
            else {
                model.IsDeleteAllowed = CanDirectoryServiceDelete(id);
            }
            
            // Reports whether any directory service row exists at all, whatever id was asked for.
            model.isDirectoryServicesExists = isDirectoryServicesExists();
            return model;
        }        

        /// <summary>
        /// An empty DirectoryServiceID means an add, which first needs a unique name. False can
        /// mean a duplicate name, a failed connection or a failed Update; GetLastError holds the
        /// message.
        /// </summary>
        public bool Save(DirectoryServiceEdit directoryServiceEdit)
        {
            if (string.IsNullOrEmpty(directoryServiceEdit.DirectoryServiceID) && CheckDuplicateNameOnAdd(directoryServiceEdit.DirectoryServiceName))
            {
                return false;
            }
            return TestConnection(directoryServiceEdit,true);
        }        

        /// <summary>
        /// Same duplicate-name rule as Save, but it only tries the connection and never writes.
        /// </summary>
        public bool TestConnection(DirectoryServiceEdit directoryServiceEdit)
        {
            if (string.IsNullOrEmpty(directoryServiceEdit.DirectoryServiceID) && CheckDuplicateNameOnAdd(directoryServiceEdit.DirectoryServiceName))
            {
                return false;
            }
            return TestConnection(directoryServiceEdit, false);
        }

        /// <summary>
        /// Returns the message left by the last duplicate check or connection attempt on this
        /// instance.
        /// </summary>
        public string GetLastError() {
            return m_sErrorMessage;
        }

        /// <summary>
        /// Copies every view-model field onto a DirectoryServiceConnection, either loaded by id or
        /// new, so the same object is both tested and, when isSave is true, persisted.
        /// </summary>
        private bool TestConnection(DirectoryServiceEdit directoryServiceEdit, bool isSave = false)
        {

            // The message is cleared first so text from an earlier call doesn't leak into this
            // result.
            m_sErrorMessage = "";
            bool bRetVal = false;            
            
            DirectoryServiceConnection dsc = null;   

            if (!string.IsNullOrEmpty(directoryServiceEdit.DirectoryServiceID))
            {
                dsc = new DirectoryServiceConnection(dbProvider, directoryServiceEdit.DirectoryServiceID);
            }
            else
            {
                // The string cast picks the id-taking constructor with a null id, not the
                // type-taking one used in DirectoryServiceEdit.
                dsc = new DirectoryServiceConnection(dbProvider, (string)null);
            }
            dsc.DirectoryServiceName = directoryServiceEdit.DirectoryServiceName;
            dsc.Description = directoryServiceEdit.Description;
            dsc.DomainName = directoryServiceEdit.DomainName;
            dsc.HostName = directoryServiceEdit.HostName;
            dsc.HostPort = directoryServiceEdit.HostPort;
            dsc.DistinguishedName = directoryServiceEdit.BaseDN;
            dsc.SSLFlag = directoryServiceEdit.SSLFlag;
            dsc.AuthenticateFlag = directoryServiceEdit.AuthenticateFlag;
            dsc.DirectoryServiceType = (LDAPDirectoryServices.EDirectoryServiceType)directoryServiceEdit.DirectoryServiceType;
            dsc.AdminUserName = directoryServiceEdit.AdminUserName;
            dsc.AdminPassword = directoryServiceEdit.AdminPassword;
            dsc.GroupClass = directoryServiceEdit.GroupClass;
            dsc.GroupNameAttribute = directoryServiceEdit.GroupNameAttribute;
            dsc.GroupMemberAttribute = directoryServiceEdit.GroupMemberAttribute;
            dsc.UserClass = directoryServiceEdit.UserClass;
            dsc.UserNameAttribute = directoryServiceEdit.UserNameAttribute;

            // With AnonymousFlag set to 0 here, the check below takes the branch that connects
            // with the admin credentials and AuthenticationMode.
            dsc.AnonymousFlag = 0;
            LdapConnection adc = null;
            if (dsc.AnonymousFlag > 0)
            {
                adc = new LdapConnection(dsc.HostName, dsc.HostPort);
            }
            else
            {
                adc = new LdapConnection(dsc.HostName, dsc.HostPort, dsc.AdminUserName, dsc.AdminPassword, dsc.AuthenticationMode);
            }

            adc.DistinguishedName = dsc.DistinguishedName;

            bRetVal = adc.Connect();
            // The connection's error text is kept whether or not Connect succeeded; each CR LF
            // pair is removed so the message stays on one line.
            m_sErrorMessage = adc.ErrorMessage;
            if (m_sErrorMessage != null) 
            {
                m_sErrorMessage = m_sErrorMessage.Replace("\r\n", "");
            }

            // The single & on two bools gives the same result as && here. The record is written
            // only when both are true, and Update's result then becomes the return value.
            if ((bRetVal == true) & (isSave == true))
            {
                return dsc.Update();
            }

            return bRetVal;
        }

        /// <summary>
        /// Delete the selected directory service id
        /// </summary>
        /// <param name="id">selected directory service ID to Delete</param>
        /// <returns>boolean True or False</returns>
        public bool Delete(string id)
        {
            DirectoryServiceConnection dsc = new DirectoryServiceConnection(dbProvider, id);
            if (dsc.Delete())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true and sets the error message when a row already has this name. The name is
        /// trimmed first, so " AD " matches "AD"; it must not be null, or Trim throws.
        /// </summary>
        private bool CheckDuplicateNameOnAdd(string strDirectoryServiceName)
        {
            // NOLOCK reads without waiting on locks, so a row being added at the same moment may
            // not be counted.
            string strDSName = "SELECT count(*) FROM AMS_DirectoryServices WITH (NOLOCK) WHERE DirectoryServiceName = @DirectoryServiceName";
            IDataParameter parm = dbProvider.CreateParameter("@DirectoryServiceName", strDirectoryServiceName.Trim());
            
            int nRows = (int)dbProvider.ExecuteScalar(CommandType.Text, strDSName, parm);
            if (nRows > 0) 
            {
                m_sErrorMessage = "This Directory service name already exists. Enter a different name.";
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when AMS_DirectoryServices has at least one row; the cast assumes COUNT returns an
        /// int.
        /// </summary>
        public bool isDirectoryServicesExists() {

            object obj =  dbProvider.ExecuteScalar(CommandType.Text, "select count(*) from AMS_DirectoryServices");

            if ((int)obj  > 0) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletion is allowed only when no AMS_Person row uses the service and none of its
        /// attributes is mapped to a data item. ExecuteScalar returning null means the query found
        /// no row. Any exception makes the answer false.
        /// </summary>
        private bool CanDirectoryServiceDelete(string directoryServiceID)
        {
            if (string.IsNullOrEmpty(directoryServiceID))
            {
                return false;
            }

            try
            {
                string sSQL = "SELECT PersonID FROM AMS_Person WHERE DirectoryServiceID=@DirectoryServiceID";
                IDataParameter parm = dbProvider.CreateParameter("@DirectoryServiceID", directoryServiceID);
                object oReturn = dbProvider.ExecuteScalar(CommandType.Text, sSQL, parm);
                if (oReturn == null)
                {
                    sSQL = "SELECT ALA.AttributeID FROM AMS_LDAP_Attributes ALA, AMS_LDAPAttributes_DataItem ALD WHERE ALA.AttributeID = ALD.AttributeID AND ALA.DirectoryServiceID=@DirectoryServiceID";
                    // The same parameter object is reused for the second query.
                    oReturn = dbProvider.ExecuteScalar(CommandType.Text, sSQL, parm);
                    if (oReturn == null) return true;
                }
            }
            catch 
            {
                // Data errors are ignored here; deletion is then not allowed.
            }
            return false;
        }

        /// <summary>
        /// Finds the roles linked to group persons of the current user's company, then runs a
        /// people search for searchText in each role and maps the rows into AccountsGroupsList
        /// items. The role query filters by CurrentUser.CompanyId, while the searches use the
        /// companyId argument.
        /// </summary>
        public IEnumerable<AccountsGroupsList> GetAdusersByRoes(string companyId, string searchText)
        {   
            string strAccountsByGroupSql = string.Format("select aro.RoleID as Value,aro.RoleName as Text from AMS_Person ap  inner join AMS_PersonRole ar on ar.PersonID = ap.PersonID and ap.IsGroup = 1 and ap.CompanyID = '{0}' inner join AMS_Roles aro on aro.RoleID = ar.RoleID", (CurrentUser.CompanyId + string.Empty).Replace("'", "''"));
            GetGridResults<SelectListItem>(strAccountsByGroupSql);
            DataSet groups = dbProvider.ExecuteDataset(CommandType.Text, strAccountsByGroupSql);
            string roleId = string.Empty;
            IEnumerable<AccountsGroupsList> fetchedPeople = new List<AccountsGroupsList>();

            DBPeopleSearcher dependenciesOnADUsers = new DBPeopleSearcher(dbProvider, InformationLevel.NamePlusEmailPlusUserIdentifier, false, false);

            dependenciesOnADUsers.Search(searchText, companyId, "");

            foreach (DataRow dr in groups.Tables[0].Rows)
            {
                roleId = dr[0].ToString();
            
                // The select lambda captures roleId, which is declared outside the loop. ToList
                // runs it at once so each item keeps the current role's id; left deferred, every
                // item would see the last role.
                DataSet peopleWithGroupsDataset = PeopleSearch.ExecuteSearchForRoleEx(dbProvider, companyId, roleId, searchText, SearchType.Anywhere, true, InformationLevel.NamePlusEmail, false, false);

                IEnumerable<AccountsGroupsList> people = (from drow in peopleWithGroupsDataset.Tables[0].AsEnumerable()
                               select new AccountsGroupsList()
                               {
                                   AccountName = drow.Field<string>("UserName"),
                                   PersonId = Guid.NewGuid(),
                                   DistinguishedName = drow.Field<string>("PersonID"),
                                   CompanyName = CurrentUser.CompanyName,
                                   RoleId = roleId,
                                   UserType=drow.Field<int>("UserType")
                               }).ToList();

                fetchedPeople = fetchedPeople.Concat(people);
            }

            // The per-role lists are chained lazily by Concat and gathered here into one list,
            // which is empty when the company has no group roles.
            return fetchedPeople.ToList();

        }

        private string m_sErrorMessage = "";
    }
}
