/*
 * Backs the account and group administration screens. It lists persons for a grid, fills an edit
 * model for one person or directory group with its company list and role checkboxes, saves or
 * deletes a person, and lists directory services with their users or groups. The edit, role, save
 * and delete paths each build a Person through CreatePersonObject and store it in the shared
 * m_oPerson field, which later steps read. SaveData therefore relies on SaveAccountsGroupsSite
 * having set that field just before. Persons come from the AMS business layer, and directory
 * entries come through LdapUtil over a DirectoryServiceConnection.
 */
namespace WFM.DataService
{
    using AdminStudio.Data.RelationalObjects;
    using AMSBusinessLayer;
    using Person = AMSBusinessLayer.Person;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.Mvc;
    using WFM.Data;
    using WFM.Data.ViewModels;
    using WFM.DataService.DomainHelper;

    public class AccountsGroupsService : LogicServiceBase<IAccountsGroupsService>, IAccountsGroupsService
    {
        #region Private Fields
        /// <summary>
        /// Query template whose one placeholder takes the person id; AccountsGroupsForEdit fills it
        /// after doubling any single quotes in the id.
        /// </summary>
        private  string strAccountsgroupsEdit = "select * from ams_person where personid ='{0}'";
        private string strUpdatePerson = string.Format(@"UPDATE AMS_PERSON SET CompanyID = @CompanyID, UserName = @UserName, Password = @Password, Location = @Location, email = @Email, Disabled = @Disabled, DistinguishedName = @DistinguishedName, DirectoryServiceID = @DirectoryServiceID, IsGroup = @IsGroup, IsAutoImported=@IsAutoImported WHERE PersonID = @PersonID");
        private string strInsertPerson = string.Format(@"INSERT INTO AMS_PERSON (PersonID, CompanyID, UserName, Password, Location, email, Disabled, DistinguishedName, DirectoryServiceID, IsGroup, IsAutoImported ) VALUES (@PersonID, @CompanyID, @UserName, @Password, @Location, @Email, @Disabled, @DistinguishedName, @DirectoryServiceID, @IsGroup, @IsAutoImported)");
        /// <summary>
        /// Role query template whose only placeholder is the company id.
        /// </summary>
        private string strRoles = @"SELECT RoleID, RoleName FROM AMS_Roles WHERE CompanyID='{0}'"; 
        /// <summary>
        /// Person for the current operation, shared between methods; each public edit, role, save
        /// or delete call overwrites it through CreatePersonObject, so it holds whatever the last
        /// such call built.
        /// </summary>
        private AMSBusinessLayer.Person m_oPerson;
        #endregion
        #region Public Methods
        /// <summary>
        /// Users with the global-setup permission get persons from every company, while others are
        /// limited to companyId. The status text is mapped by GetSelectedPersonStatusFilter, and
        /// rows from the first table are converted and filtered by GridSearchText.
        /// </summary>
        public IEnumerable<AccountsGroupsList> GetAccountsGroupsList(WFMUser LoggedInUser, string companyId, string status)
        {           
            DataSet dataSet = null;
            PersonManager.EPersonStatusFilter ePersonStatusFilter = GetSelectedPersonStatusFilter(status);           
            if (LoggedInUser.HasPermission(WFMEnums.WFM_UI_Permission.AccountGroupsAdministrateGlobalSetup))
            {
                dataSet = AMSBusinessLayer.PersonManager.GetUsersForDisplay(dbProvider, ePersonStatusFilter);
            }
            else
            {
                dataSet = AMSBusinessLayer.PersonManager.GetUsersForDisplay(dbProvider, companyId, ePersonStatusFilter);
            }
            return dataSet.Tables[0].ToGenericList<AccountsGroupsList>(GridSearchText);
        }
            
        /// <summary>
        /// Unlike the other overload there is no permission check here; the company scope is the
        /// set of ids accessible from CurrentUser's company, not the companyId or LoggedInUser
        /// arguments, and grdsearchText is passed to the business layer.
        /// </summary>
        public IEnumerable<AccountsGroupsList> GetAccountsGroupsList(WFMUser LoggedInUser, string companyId, string status, string grdsearchText)
        {
            DataSet dataSet = null;
            PersonManager.EPersonStatusFilter ePersonStatusFilter = GetSelectedPersonStatusFilter(status);
           
            List<string> companyids = (DependencyResolver.Current.GetService(typeof(ICompanyService)) as ICompanyService).
                                      GetAccessibleCompanyIds(CurrentUser.CompanyId);
            // Each id is wrapped in single quotes before joining, so ids X and Y become the single
            // string 'X','Y'.
            companyids=companyids.Select(s => s = "'" + s + "'").ToList();
            var allCompanyIds = string.Join(",", companyids);

            dataSet = AMSBusinessLayer.PersonManager.GetUsersForDisplay(dbProvider, allCompanyIds, 
                    ePersonStatusFilter,grdsearchText);
  
            return dataSet.Tables[0].ToGenericList<AccountsGroupsList>();       
        }

        /// <summary>
        /// Builds m_oPerson from the posted model. When personId is given, the model is reloaded
        /// from the database and PersonReference is filled. The company list, email, user name,
        /// location and role checkboxes are then copied onto the model. With an empty personId the
        /// incoming model is kept and filled for a new entry.
        /// </summary>
        public AccountsGroupsEditModel AccountsGroupsForEdit(AccountsGroupsEditModel accountsGroupsEditModel, WFMUser LoggedInUser, string personId, string companyId, string loggedInPersonId)
        {
              m_oPerson = CreatePersonObject(accountsGroupsEditModel.DistinguishedName, accountsGroupsEditModel.DirectoryServiceID.ToString(), accountsGroupsEditModel.UserName, personId, loggedInPersonId, Convert.ToBoolean(accountsGroupsEditModel.IsGroup));
              CompaniesHelper companiesHelper = null;
              if (!string.IsNullOrEmpty(personId))
              {
                  AccountsHelper accountsHelper = new AccountsHelper(this.dbProvider);
                  // Single quotes in the id are doubled before it goes inside the literal, so
                  // O'Neil becomes O''Neil.
                  string accountsgroupsEditQuery = string.Format(this.strAccountsgroupsEdit, EscapeSqlLiteral(personId));
                  // The incoming model is replaced by the one loaded from the row, so posted
                  // values survive past here only through m_oPerson.
                  accountsGroupsEditModel = RelationFactory.GetObjectResults<AccountsGroupsEditModel>(dbProvider, typeof(AccountsGroupsEditModel), accountsgroupsEditQuery);
                  // For a group, each comma-separated part of its distinguished name that starts
                  // with "CN" becomes a LIKE condition, and the conditions are joined with OR. For
                  // example, "CN=Sales,OU=Groups" yields DistinguishedName like '%CN=Sales%'.
                  // Non-group persons in the same directory service that match are then checked
                  // for references.
                  if (m_oPerson.IsGroup)
                  {
                      var personRFP = accountsGroupsEditModel.DistinguishedName.Split(',');
                      var personRFPValue = string.Empty;
                      foreach (var item in personRFP)
                      {
                          if (item.StartsWith("CN"))
                          {
                              // The first condition gets a leading space and each later one is
                              // prefixed with " OR ".
                              personRFPValue = !string.IsNullOrEmpty(personRFPValue) ? personRFPValue + " OR " : " "; 
                              personRFPValue = personRFPValue + " DistinguishedName like '%" + EscapeSqlLiteral(item) + "%' ";
                          }
                      }
                      var personFetchQuery = "select PersonID from AMS_Person where {0} and DirectoryServiceID='{1}' and IsGroup=0";
                      string person_query = string.Format(personFetchQuery, personRFPValue, EscapeSqlLiteral(m_oPerson.DirectoryServiceID));                      
                      var personGroupList_ = GetGridResults<PersonListModel>(person_query);
                      foreach(var item in personGroupList_)
                      {
                          var personGroup = new Person(this.dbProvider, Convert.ToString(item.PersonId)); 
                          accountsGroupsEditModel.PersonReference = accountsHelper.GetPersonReferenceString(personGroup);
                          if (accountsGroupsEditModel.PersonReference.Count > 0)
                          {
                              // Stops at the first matching person whose reference list is
                              // non-empty; otherwise PersonReference ends up as the last person's
                              // list, or keeps its loaded value when no rows matched.
                              break;
                          }
                      }                    
                  }
                  else
                  {
                      accountsGroupsEditModel.PersonReference = accountsHelper.GetPersonReferenceString(m_oPerson); 
                  }
              }
              bool isAdmMode = LoggedInUser.HasPermission(WFMEnums.WFM_UI_Permission.AccountGroupsAdministrateGlobalSetup);
              companiesHelper = new CompaniesHelper(dbProvider);
              if (!string.IsNullOrEmpty(personId))
              {
                  // For an existing person, the stored company replaces the companyId argument, so
                  // the company list and the roles below use the person's own company.
                  companyId = m_oPerson.CompanyID;
              }
              accountsGroupsEditModel.CompanyId = companyId;
              accountsGroupsEditModel.CompanyList = companiesHelper.GetCompanies(LoggedInUser, companyId);
              accountsGroupsEditModel.CompanyName = m_oPerson.CompanyName;
              accountsGroupsEditModel.Email = m_oPerson.Email;
              accountsGroupsEditModel.ConfirmEmail = m_oPerson.Email;
              accountsGroupsEditModel.DirectoryServiceID = m_oPerson.DirectoryServiceID;
              // Directory-backed persons (both a distinguished name and a service id set) show
              // UserNameEx; all others show the plain UserName.
              if (string.IsNullOrEmpty(m_oPerson.DistinguishedName) || string.IsNullOrEmpty(m_oPerson.DirectoryServiceID))
              {
                  accountsGroupsEditModel.UserName = m_oPerson.UserName;
              }
              else
              {
                  accountsGroupsEditModel.UserName = m_oPerson.UserNameEx;
              }
              accountsGroupsEditModel.Location = m_oPerson.Location;
              // PersonId is refreshed from m_oPerson only when it is already non-empty, so a new
              // entry keeps Guid.Empty.
              if (accountsGroupsEditModel.PersonId != Guid.Empty)
              {
                  accountsGroupsEditModel.PersonId = new Guid(m_oPerson.PersonID);
              }
              string strRoles = string.Format(this.strRoles, companyId);
              // GetRolesForCompany builds another Person and replaces m_oPerson. It is given the
              // model's values, which for an existing person were just reloaded from the database.
              accountsGroupsEditModel.Roles = GetRolesForCompany(accountsGroupsEditModel.DistinguishedName, accountsGroupsEditModel.DirectoryServiceID.ToString(), accountsGroupsEditModel.UserName, personId, loggedInPersonId, Convert.ToBoolean(accountsGroupsEditModel.IsGroup), companyId);
              return  accountsGroupsEditModel;   
        }
        /// <summary>
        /// Get the list of roles available for the company associated with the selected person
        /// </summary>
        /// <param name="distinguishedName"></param>
        /// <param name="directoryServiceId"></param>
        /// <param name="userName"></param>
        /// <param name="personId"></param>
        /// <param name="loggedInPersonId"></param>
        /// <param name="isGroup"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public IList<SelectListItem> GetRolesForCompany(string distinguishedName, string directoryServiceId,
        string userName, string personId, string loggedInPersonId, bool isGroup, string companyId)
        {
            IList<SelectListItem> selectRoles = new List<SelectListItem>();
            Company company = new Company(dbProvider, companyId);
            // Each element of the company's role list is turned into a string and used as the role
            // id when constructing Role below.
            ArrayList companyRoles = company.GetRoles();
            m_oPerson = CreatePersonObject(distinguishedName,
                directoryServiceId, userName, personId, loggedInPersonId, isGroup);
            ArrayList myRoles = null;
            if (m_oPerson != null)
            {
                myRoles = m_oPerson.ExplicitRoles;
                if (myRoles != null)
                {
                    myRoles.Sort(); // need to do this to use the binary search method...
                }
            }
            if (null != companyRoles)
            {
                foreach (object oRole in companyRoles)
                {
                    // Find each role.
                    string strRole = Convert.ToString(oRole);
                    Role role = new Role(dbProvider, strRole);
                    bool isDisabled;
                    // Only this one name pair is locked; AMSSuper stays editable for any other
                    // user, and every other role stays editable for "suams".
                    if (role.RoleName == "AMSSuper" && userName == "suams")
                    {
                        // Can't edit the super roledue to security implications.
                        isDisabled = true;
                    }
                    else
                    {
                        isDisabled = false;
                    }
                    // Is user a member of this role?
                    bool isChecked = false;
                    // ArrayList.BinarySearch returns a non-negative index when found and the
                    // bitwise complement of the insertion point otherwise. For example, searching
                    // "b" in sorted ["a","c"] gives -2, so membership is index >= 0.
                    int index = myRoles.BinarySearch(oRole);
                    if (0 <= index)
                    {
                        isChecked = true;
                    }
                    // Add the role checkbox to the collection.
                    selectRoles.Add(new SelectListItem { Text = role.RoleName, Value = role.RoleID, Disabled = isDisabled, Selected = isChecked});
                }
            }
            // Holds one item per company role, or is empty when the company returned no role list.
            return selectRoles;
        }

        /// <summary>
        /// Picks one of three cases. A missing or Guid.Empty id with a null distinguished name
        /// gives a blank Person. A missing id with a distinguished name looks up an existing
        /// directory user by name, service and name, and otherwise creates a new directory Person.
        /// Any other id loads that person. LoggedInUserID is set on the result.
        /// </summary>
        private Person CreatePersonObject(string distinguishedName,string directoryServiceId,string userName,
           string personId, string loggedInPersonId, bool isGroup)
        {
            Person person = null;

            // A null or empty id and the Guid.Empty text are both treated as a new person, here
            // and in the check below.
            if (string.IsNullOrEmpty(personId) || personId.ToString() == Guid.Empty.ToString())
            {
                if (null == distinguishedName)
                {
                    // We are adding a person other than via directory service.
                    person = new Person(dbProvider);
                }
            }

            if (string.IsNullOrEmpty(personId) || personId.ToString() == Guid.Empty.ToString())
            {
                if (null != distinguishedName)
                {
                    // A new person that has been retrieved from the directory service.
                    // ASSUMPTION: The username retrieved from the directory service will be unique. Otherwise,
                    // we'd have a lot of trouble...
                    person = PersonManager.GetUser(dbProvider, userName,
                        directoryServiceId, distinguishedName);
                    if (null == person)
                    {
                        // Not found.
                        person = new Person(dbProvider, userName,
                            distinguishedName, directoryServiceId, isGroup);
                    }
                }
            }
            else
            {
                // Grab the info for the person we are editing.
                person = new Person(dbProvider, personId.ToString());
            }
            // Runs after every branch, so the id of the acting user travels with the Person into
            // Update and Delete.
            person.LoggedInUserID = loggedInPersonId;
            return person;
        }

        public bool SaveAccountsGroupsSite(AccountsGroupsEditModel accountsGroupsEditModel,WFMUser LoggedInUser,
            string loggedInPersonId)
        {
            string strPersonId = null;
            // Guid.Empty becomes a null id so CreatePersonObject takes the new-person branches.
            if (accountsGroupsEditModel.PersonId == Guid.Empty)
                strPersonId = null;
            else
                strPersonId = accountsGroupsEditModel.PersonId.ToString();

            m_oPerson = CreatePersonObject(accountsGroupsEditModel.DistinguishedName,
                accountsGroupsEditModel.DirectoryServiceID.ToString(), accountsGroupsEditModel.UserName,
                strPersonId, loggedInPersonId, Convert.ToBoolean(accountsGroupsEditModel.IsGroup));
            
            return SaveData(accountsGroupsEditModel, LoggedInUser);
        }


        /// <summary>
        /// Refreshes the model's company list first, so it is populated even when false is
        /// returned. A duplicate user returns false before m_oPerson is touched. Otherwise the
        /// posted fields are copied onto m_oPerson and the result of Update is returned.
        /// </summary>
        private bool SaveData(AccountsGroupsEditModel accountsGroupsEditModel, WFMUser LoggedInUser)
        {
            bool isSuccess = false;
            
            CompaniesHelper companiesHelper = new CompaniesHelper(dbProvider);
            accountsGroupsEditModel.CompanyList = companiesHelper.GetCompanies(LoggedInUser, accountsGroupsEditModel.CompanyId);

            AccountsHelper accountsHelper = new AccountsHelper(dbProvider);
            if (accountsHelper.IsDuplicateUser(accountsGroupsEditModel, m_oPerson))
            {
                return false;
            }
            if (null != m_oPerson )
            {
                m_oPerson.CompanyID = accountsGroupsEditModel.CompanyId;

                // A null email is stored as an empty string, and the model is changed too.
                if (accountsGroupsEditModel.Email == null)
                    accountsGroupsEditModel.Email = "";

                m_oPerson.Email = accountsGroupsEditModel.Email;
               
                m_oPerson.Location = accountsGroupsEditModel.Location;
                // A directory-backed person takes the user name that LDAP resolves from its
                // distinguished name, not the posted one.
                if (!string.IsNullOrEmpty(m_oPerson.DirectoryServiceID))
                {
                    DirectoryServiceConnection dsConnection = new DirectoryServiceConnection(dbProvider, m_oPerson.DirectoryServiceID);
                    LdapUtil ldapUtil = new LdapUtil(dsConnection);
                    m_oPerson.UserName = ldapUtil.GetUserName(m_oPerson.DistinguishedName);
                }
                else
                {
                    m_oPerson.UserName = accountsGroupsEditModel.UserName;
                }
                if (accountsGroupsEditModel.UserName.IndexOf(@"\") > 0)
                {
                    m_oPerson.UserName = GetUserName(accountsGroupsEditModel.UserName);
                }
                m_oPerson.IsDisabled = accountsGroupsEditModel.Status;
                // Saving through this screen always clears the auto-import flag.
                if (m_oPerson.IsAutoImported)
                {
                    m_oPerson.IsAutoImported = false;
                }
                // The password is replaced only when the hidden and encrypted values differ as
                // strings.
                if (Convert.ToString(accountsGroupsEditModel.HiddenPwd) != Convert.ToString(accountsGroupsEditModel.EncriptedPwd))
                {
                    m_oPerson.Password = accountsGroupsEditModel.Password;
                }
                // An empty role selection leaves the Person's roles as they were loaded instead of
                // clearing them.
                if (0 != accountsGroupsEditModel.SelectedRoles.Count)
                {
                    m_oPerson.Roles = new ArrayList(accountsGroupsEditModel.SelectedRoles.ToArray());
                }
                isSuccess = m_oPerson.Update();               
            }
          
            return isSuccess;
        }

        /// <summary>
        /// Builds the Person from the model, which loads it by id when PersonId is set, and returns
        /// the result of Delete.
        /// </summary>
        public bool DeleteAccount(AccountsGroupsEditModel accountsGroupsEditModel)
        {
            m_oPerson = CreatePersonObject(accountsGroupsEditModel.DistinguishedName,
                accountsGroupsEditModel.DirectoryServiceID, accountsGroupsEditModel.UserName,
                accountsGroupsEditModel.PersonId.ToString(), accountsGroupsEditModel.loggedInPersonId, Convert.ToBoolean(accountsGroupsEditModel.IsGroup));

            return m_oPerson.Delete();
        }
        #endregion

        #region Privare Methods

        /// <summary>
        /// Doubles every single quote for use inside an SQL string literal; null passes through as
        /// null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetUserName(string DomainUserName)
        {
            if (DomainUserName.IndexOf(@"\") < 0) return null;
            string[] oString = DomainUserName.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
            return oString[1];
        }

        private AMSBusinessLayer.PersonManager.EPersonStatusFilter GetSelectedPersonStatusFilter(string status)
        {
            AMSBusinessLayer.PersonManager.EPersonStatusFilter ePersonStatusFilter = AMSBusinessLayer.PersonManager.EPersonStatusFilter.View_All;
            // Convert.ToInt32 turns a null string into 0, so no status means enabled only;
            // non-numeric text throws FormatException.
            switch (Convert.ToInt32(status))
            {
                // "1" selects disabled persons, "0" enabled ones, and any other number selects all
                // of them.
                case 1:
                    ePersonStatusFilter = AMSBusinessLayer.PersonManager.EPersonStatusFilter.View_Disabled;
                    break;
                case 0:
                    ePersonStatusFilter = AMSBusinessLayer.PersonManager.EPersonStatusFilter.View_Enabled;
                    break;
                default:
                    ePersonStatusFilter = AMSBusinessLayer.PersonManager.EPersonStatusFilter.View_All;
                    break;
            }
            return ePersonStatusFilter;
        }

        /// <summary>
        /// Adds one select item per directory service, with the Hashtable key as Value and its
        /// entry as Text; Hashtable enumeration order is unspecified.
        /// </summary>
        public DirectoryServiceEditModel GetDirectoryServices()
        {
            DirectoryServiceEditModel directoryServiceEditModel = new DirectoryServiceEditModel();
            Hashtable htDirectoryServices = DirectoryServiceManager.GetAllDirectoryServices(dbProvider);

            foreach (string strKey in htDirectoryServices.Keys)
            {
                directoryServiceEditModel.DirectoryServiceList.Add(new SelectListItem { Text = htDirectoryServices[strKey].ToString(), Value = strKey });
            }

            return directoryServiceEditModel;
        }

        /// <summary>
        /// Returns either groups or users from the chosen directory service, all of them or those
        /// matching filterText. A prompt entry is added to the result. Each entry becomes an item
        /// whose Value is the list key and whose Text is the list value.
        /// </summary>
        public IList<SelectListItem> GetAccountsByDirectoryService(string directoryServiceId, bool isGroupChecked, bool isShowAllChecked,string filterText)
        {
            SortedList oItems = new SortedList();
            List<SelectListItem> selectActiveDirEntries = new List<SelectListItem>();
            // A null or empty service id skips the lookup, and the still-empty SortedList produces
            // an empty result.
            if (null != directoryServiceId && 0 < directoryServiceId.Length)
            {
                DirectoryServiceConnection dsConnection = new DirectoryServiceConnection(dbProvider, directoryServiceId);
                LdapUtil ldapUtil = new LdapUtil(dsConnection);
                if (isGroupChecked)
                {
                    if (isShowAllChecked)
                    {
                        oItems = ldapUtil.GetAllGroups();
                    }
                    else
                    {
                        oItems = ldapUtil.GetUserOrGroupFilterDataNew(true, filterText);
                    }
                    if (null != oItems)
                    {
                        // The prompt text is the key and "" the value, so after conversion below
                        // the prompt becomes the item's Value and its Text is empty.
                        oItems.Add(" ------Pick group in the list below------ ", "");
                    }
                }
                else
                {
                    if (isShowAllChecked)
                    {
                        oItems = ldapUtil.GetAllUsersNew();
                    }
                    else
                    {
                        oItems = ldapUtil.GetUserOrGroupFilterDataNew(false, filterText);
                    }
                    if (null != oItems)
                    {
                        oItems.Add(" ------Pick user in the list below------ ", "");
                    }
                }
            }


            if (null != oItems)
            {
                // SortedList enumerates in key order, so items come out sorted by key rather than
                // in LDAP return order.
                IDictionaryEnumerator ide = oItems.GetEnumerator();
                while (ide.MoveNext())
                {
                    selectActiveDirEntries.Add(new SelectListItem { Value = ide.Key.ToString(), Text = ide.Value.ToString() });
                }
            }
            return selectActiveDirEntries;
        }
        #endregion
    }
}
