/*
 * Backs the approval-template screens and approvers added by a requester. List, Edit, Save and
 * DeleteApproval manage templates: they read grid rows through formatted SQL and write through the
 * Approval and ApproversInTemplate objects. AddAccountOrRole, UpdateApprover and
 * GetApproverForEdit change an in-memory approver list without writing it to the database.
 * AddLdapUser first checks a picked user through ResolveUser and VerifyUser, then maps a directory
 * entry to an AMS person, importing it if needed. For a running application item,
 * AddAccountToApprover loads its approvers into the shared _approvers field, appends the person at
 * a new last level and may notify that level; the fields it fills are then read by PrepareLevel,
 * GetCurrentLevel and IsLevelCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using AdminStudio.Data;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Mail;
using AdminStudio.Trace;
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using Person = AMSBusinessLayer.Person;

namespace WFM.DataService
{
    public class ApprovalsService : LogicServiceBase<IApprovalsService>, IApprovalsService
    {
        /// <summary>
        /// Grid query for all templates. Type values 0 to 3 become Linear, Pool, Linear In Pool and
        /// Parallel, and any other value becomes an empty label; AllowOverride 0 shows No and every
        /// other value shows Yes.
        /// </summary>
        private const string sqlApprovalsList = "SELECT ApprovalTemplateID,Name,case AT.Type when 0 then 'Linear' when 1 then 'Pool' when 2 then 'Linear In Pool'  when 3 then 'Parallel' else '' end as ApprovalType,case AllowOverride when 0 then 'No' else 'Yes' end as AllowOverride  FROM AMS_ApprovalTemplate AT";
        /// <summary>
        /// Approvers of one template, with {0} as its ID. Approver is the user name for person rows
        /// and the role name for role rows. ApproverType is Role when no person is set, Database
        /// User when the person has no directory service, LDAP Group when IsGroup is 1, and LDAP
        /// User otherwise. The company join matches either the role's or the person's company.
        /// </summary>
        private string sqlApproversList = "select *, case  when ait.RoleID_ IS NULL then ap.UserName when ait.PersonID_ IS NULL then AR.RoleName  end as Approver,  case when ait.PersonID_ IS NULL THEN 'Role' when ap.DirectoryServiceID is null then 'Database User' when ap.IsGroup = 1 then 'LDAP Group' else 'LDAP User' end as ApproverType  from AMS_ApproversInTemplate ait left outer join AMS_Person ap on ap.PersonID=ait.PersonID_  left outer join AMS_Roles ar on ar.RoleID = ait.RoleID_  left outer join AMS_Company ac on ac.CompanyID in (ar.CompanyID ,ap.CompanyID)  where ait.ApprovalTemplateID_='{0}'";
        /// <summary>
        /// Loads one template for editing; AllowOverride is folded to an int 0 or 1, so any nonzero
        /// stored value reads as 1.
        /// </summary>
        private string sqlApprovelsList = "select ApprovalTemplateID,Name,Type,CAST( CASE AllowOverride WHEN 0 THEN 0 ELSE 1 END AS INT) AS AllowOverride from AMS_ApprovalTemplate where ApprovalTemplateID = '{0}'";
        /// <summary>
        /// Removes a single approver row by its own ID, which is passed as a SQL parameter rather
        /// than formatted into the text.
        /// </summary>
        private string sqlDeleteApprover = "Delete FROM AMS_ApproversInTemplate WHERE ApproversInTemplateID=@ApproverId";
        
        /// <summary>
        /// Approval of the application item being changed. HandleApprovalForUserAddedByRequester
        /// sets it, and PrepareLevel, GetCurrentLevel and IsLevelCompleted read it on the
        /// assumption that it is set.
        /// </summary>
        private ApplicationItemApproval _approval;
        /// <summary>
        /// Approvers of that approval, scanned by UserExists. AddLdapUser therefore sees whatever
        /// list an earlier AddAccountToApprover call on this instance left, or an empty list.
        /// </summary>
        private List<ApplicationItemApprover> _approvers = new List<ApplicationItemApprover>();
        
        /// <summary>
        /// Item and application IDs copied from the approval's item; they are used only to address
        /// the approval emails sent by PrepareLevel.
        /// </summary>
        private string _applicationItemID;
        private string _applicationID;
        private string _loggedInPersonID = string.Empty;

        /// <summary>
        /// Returns one grid row per template from the fixed query; no filter or paging is applied.
        /// </summary>
        public IEnumerable<ApprovalsList> List()
        {

            var approvalsList = new List<ApprovalsList>();
            return GetGridResults<ApprovalsList>(sqlApprovalsList);

        }

        /// <summary>
        /// A null or empty ID returns a blank model for a new template. Otherwise the template row
        /// and its approvers are loaded, with single quotes doubled so the ID stays inside the SQL
        /// string literal.
        /// </summary>
        public ApprovalsEditModel Edit(string approvalId)
        {
            var approvalsEditModels = new ApprovalsEditModel();
            if (!string.IsNullOrEmpty(approvalId))
            {
                var approvalSql = string.Format(sqlApprovelsList, approvalId.Replace("'", "''"));
                approvalsEditModels = RelationFactory.GetObjectResults<ApprovalsEditModel>(dbProvider, typeof(ApprovalsEditModel), approvalSql);
                var approversSql = string.Format(sqlApproversList, approvalId.Replace("'", "''"));
                approvalsEditModels.ApproverList = GetGridResults<ApproversList>(approversSql);
            }
            return approvalsEditModels;

        }

        /// <summary>
        /// True when the template and its approvers were written. False when another template
        /// already has the name or the template to update did not load.
        /// </summary>
        public Boolean Save(ApprovalsEditModel approvalsEditModel)
        {

            return SaveApproval(approvalsEditModel);

        }

        /// <summary>
        /// Deletes the template if it loads; a missing template is not an error, and the result is
        /// true either way.
        /// </summary>
        public Boolean DeleteApproval(string approvalId)
        {
            Approval approval = Approval.Instance(dbProvider, approvalId);
            if (approval != null)
            {
                approval.Delete();
            }
            
            return true;
        }

        /// <summary>
        /// Counts templates whose Name equals the given one, with null counted as empty; any match
        /// means the name is taken. NOLOCK lets the count run without waiting on locks held by
        /// other writers.
        /// </summary>
        private Boolean CheckDuplicateNameOnAdd(string strApprovalName)
        {
            bool isDuplicate = false;
            var sql = "SELECT count(*) FROM AMS_ApprovalTemplate WITH (NOLOCK) WHERE Name = '" + (strApprovalName ?? string.Empty).Replace("'", "''") + "'";
            var cnt = (int)dbProvider.ExecuteScalar(CommandType.Text, sql);
            if (cnt > 0)
            {
                isDuplicate = true;
            }
            return isDuplicate;
        }

        /// <summary>
        /// Works like the add check but ignores the template being edited, so a template may keep
        /// its own name. Here both the name and the ID are trimmed before comparison.
        /// </summary>
        private bool CheckDuplicateNameOnUpdate(string strApprovalName, string approvalId)
        {
            var isDuplicate = false;
            var sql = "SELECT count(*) FROM AMS_ApprovalTemplate WITH (NOLOCK) WHERE Name = '" + strApprovalName.Replace("'", "''").Trim() + "' AND ApprovalTemplateID <> '" + approvalId.Replace("'", "''").Trim() + "'";
            var cnt = (int)dbProvider.ExecuteScalar(CommandType.Text, sql);
            if (cnt > 0)
            {
                isDuplicate = true;
            }
            return isDuplicate;
        }

        /// <summary>
        /// An empty ApprovalTemplateID means insert, otherwise update. The template row is handled
        /// first, then each approver in the model list is inserted or has its level synced;
        /// approvers missing from the list are not removed here.
        /// </summary>
        private Boolean SaveApproval(ApprovalsEditModel approvalsEditModel)
        {
            Approval approval;
            if (string.IsNullOrEmpty(approvalsEditModel.ApprovalTemplateID))
            {
                approval = Approval.New(dbProvider);
                approval.Name = approvalsEditModel.Name;                
                approval.Type = Convert.ToInt16(approvalsEditModel.Type);
                approval.AllowOverride = !(approvalsEditModel.AllowOverride == 0);

                // Checked after the new object is filled but before Insert, so a duplicate name
                // leaves nothing written.
                if (CheckDuplicateNameOnAdd(approvalsEditModel.Name))
                {
                    return false;
                }                

                approval.Insert();
            }
            else
            {
                approval = Approval.Instance(dbProvider, approvalsEditModel.ApprovalTemplateID);
                if (approval != null)
                {
                    // Only changed fields mark the object dirty, and Update runs once at the end
                    // if any field changed.
                    var dirtry = false;
                    if (!approval.Name.Equals(approvalsEditModel.Name))
                    {
                        approval.Name = approvalsEditModel.Name;
                        dirtry = true;                        
                        // A name clash returns before Update, so other field changes made in this
                        // call are not saved either.
                        if (CheckDuplicateNameOnUpdate(approvalsEditModel.Name, approvalsEditModel.ApprovalTemplateID))
                        {
                            return false;
                        }
                    }
                    
                    if (approval.Type != Convert.ToInt16(approvalsEditModel.Type))
                    {
                        approval.Type = Convert.ToInt16(approvalsEditModel.Type);
                        dirtry = true;
                    }

                    if (approval.AllowOverride.ToString() != approvalsEditModel.AllowOverride.ToString())
                    {
                        // The model's numeric flag becomes a bool: 0 gives false and any other
                        // value gives true.
                        approval.AllowOverride = !(approvalsEditModel.AllowOverride == 0);
                        dirtry = true;
                    }
                    


                    if (dirtry)
                    {
                        approval.Update();
                    }
                }
            }

            // Null only when an existing ID did not load; the new-template path always leaves an
            // object.
            if (approval == null) return false;
            var approvalId = approval.ApprovalTemplateID;
            // With no approvers, saving the template alone counts as success.
            if (approvalsEditModel.ApproverList == null || approvalsEditModel.ApproverList.Count < 1) return true;
            foreach (var item in approvalsEditModel.ApproverList)
            {
                // The role and person branches are independent, so an item carrying both IDs goes
                // through both.
                if (!string.IsNullOrEmpty(item.RoleID))
                {
                    // A role already present in this template is not inserted again; a new role
                    // row gets the item's level and no person.
                    if (!ApproversInTemplate.RoleExists(dbProvider, approvalId, item.RoleID))
                    {
                        var approversInTemplate = ApproversInTemplate.New(dbProvider);
                        approversInTemplate.ApprovalTemplateID_ = approvalId;
                        approversInTemplate.Level = Convert.ToInt16(item.Level);
                        approversInTemplate.PersonID_ = null;
                        approversInTemplate.RoleID_ = item.RoleID;
                        approversInTemplate.Insert();
                    }
                    else
                    {
                        // The existing row is loaded by the item's ApproversInTemplateID, not by
                        // role. It is updated only when the level text differs and parses as a
                        // short: an item level of 3 against a stored 2 saves 3, and an unchanged
                        // level causes no write.
                        ApproversInTemplate approvers = ApproversInTemplate.Instance(dbProvider, item.ApproversInTemplateID);
                        if (approvers != null)
                        {
                            string strLevel = item.Level.ToString();
                            if (!string.IsNullOrEmpty(strLevel))
                            {
                                if (strLevel != approvers.Level.ToString())
                                {
                                    short level;
                                    if (short.TryParse(strLevel, out level))
                                    {
                                        approvers.Level = level;
                                        approvers.Update();
                                    }
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(item.PersonID))
                {
                    // Accounts follow the same rule: a person-only row is inserted unless the
                    // person is already in this template; otherwise the level of the row named by
                    // the item is synced.
                    if (!ApproversInTemplate.AccountExists(dbProvider, approvalId, item.PersonID))
                    {
                        var approversInTemplate = ApproversInTemplate.New(dbProvider);
                        approversInTemplate.ApprovalTemplateID_ = approvalId;
                        approversInTemplate.Level = Convert.ToInt16(item.Level);
                        approversInTemplate.PersonID_ = item.PersonID;
                        approversInTemplate.RoleID_ = null;
                        approversInTemplate.Insert();
                    }
                    else
                    {
                        ApproversInTemplate approvers = ApproversInTemplate.Instance(dbProvider, item.ApproversInTemplateID);
                        if (approvers != null)
                        {
                            var strLevel = item.Level.ToString();
                            if (!string.IsNullOrEmpty(strLevel))
                            {
                                if (strLevel != approvers.Level.ToString())
                                {
                                    short level;
                                    if (short.TryParse(strLevel, out level))
                                    {
                                        approvers.Level = level;
                                        approvers.Update();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Appends an unsaved row to the caller's list, which is changed in place and returned. The
        /// row ID gets a temp_ prefix, and the level is one past the current count, so a list of 2
        /// rows gives level 3.
        /// </summary>
        public IList<ApproversList> AddAccountOrRole(List<ApproversList> approversList, string approverId, string mode)
        {
            List<ApproversList> appsList = approversList;
            ApproversList newItem = new ApproversList();
            newItem.ApproversInTemplateID = string.Format("temp_{0}", approverId);
            newItem.Level = appsList.Count + 1;
            
            // Only the exact text Role selects a role; any other mode treats approverId as a
            // person ID.
            if (mode == "Role")
            {
                newItem.PersonID = "";
                newItem.RoleID = approverId;
                Roles roles =Roles.Instance(dbProvider, approverId);
                // If the role does not load, the row is still added, but without name, company or
                // type.
                if (roles != null)
                {
                    newItem.Approver = roles.RoleName;
                    newItem.CompanyName = roles.CompanyName;
                    newItem.ApproverType = "Role";
                }
            }
            else
            {
                
                newItem.PersonID = approverId;
                newItem.RoleID = "";
                
                
                Person person = new Person(dbProvider, newItem.PersonID);
                if (person != null)
                {
                    newItem.Approver = person.UserNameEx2;
                    newItem.CompanyName = person.CompanyName;
                    newItem.ApproverType = person.UserType;
                }
                
            }
            

            appsList.Add(newItem);
            return approversList;
        }

        /// <summary>
        /// Resolves the typed user, then turns a directory selection into an AMS person ID. A
        /// directory selection is an ID containing CN, made of three ~-separated parts:
        /// distinguished name, directory service ID and company ID. The person ID is returned only
        /// if it is not already in _approvers. A resolution failure, a non-directory ID or an
        /// existing approver each give an empty string.
        /// </summary>
        public string AddLdapUser(string personID, string userName, bool validateEmail, out string errorText)
        {
            var returnMessage = string.Empty;            
            
            if (!ResolveUser(userName, personID, validateEmail, out errorText))
            {
                return "";
            }

            if (personID.IndexOf("CN") >= 0)
            {
                string[] tokens = personID.Split(new String[] { "~" },
                    StringSplitOptions.RemoveEmptyEntries);

                // Fewer than three tokens makes this indexing throw.
                string distinguishedName = tokens[0];
                string selectedDSId = tokens[1];
                var companyID = tokens[2];

                String Sql = string.Format("SELECT UserName,PersonID FROM AMS_Person WHERE DistinguishedName = '{0}'", distinguishedName.Replace("'", "''"));
                IDataReader rdr = dbProvider.ExecuteDatareader(CommandType.Text, Sql);

                // A person already imported with this distinguished name is reused as is.
                if (rdr.Read())
                {
                    personID = Convert.ToString(rdr[rdr.GetOrdinal("PersonID")]);
                }
                else
                {
                    // The reader is closed and cleared before the directory lookup, so the
                    // clean-up below does not close it a second time.
                    rdr.Close();
                    rdr = null;

                    DirectoryServiceConnection connection = new DirectoryServiceConnection(dbProvider, selectedDSId);
                    var ldapUtil = new LdapUtil(connection);

                    //Get the actual Logon Name from AD so that we can compare it against what the user has typed
                    //For example using cn=a or cn=A will both resolve to the same record ???
                    var ldapUser = ldapUtil.GetLdapUserInfo(userName);
                    // Only an entry with both a distinguished name and an account name is
                    // imported, recorded as imported by the current user into the selected company
                    // and directory service. Otherwise personID stays the raw directory selection.
                    if (!(string.IsNullOrEmpty(ldapUser.DistinguishedName)) && !(string.IsNullOrEmpty(ldapUser.SamAccountName)))
                    {
                        var newPersonId = Person.AutoImportLDAPUser(dbProvider, CurrentUser.PersonID.ToString(), companyID,
                            ldapUser.SamAccountName, ldapUser.DistinguishedName, selectedDSId);

                        var person = new Person(dbProvider, newPersonId);
                        if (person != null)
                        {
                            personID = person.PersonID;
                        }
                    }
                }

                if (rdr != null)
                {
                    //clean up
                    rdr.Close();
                }

                // Returns the resolved ID only when this person is not already among the cached
                // approvers.
                if (!UserExists(personID))
                {
                    returnMessage = personID;
                }

            }

            return returnMessage;
        }

        /// <summary>
        /// Deletes every span from begin to the nearest following end, both included. The lazy .*?
        /// keeps spans separate, so a[b]c[d] becomes ac; null or empty input is returned unchanged.
        /// </summary>
        private string RemoveBetween(string s, char begin, char end)
        {
            if (!string.IsNullOrEmpty(s))
            {
                // Both characters are escaped with a backslash so that brackets are matched
                // literally.
                Regex regex = new Regex(string.Format("\\{0}.*?\\{1}", begin, end));
                return regex.Replace(s, string.Empty);
            }

            return s;
        }

        /// <summary>
        /// Decides whether a picked user may be added. A name with a backslash after its first
        /// character is treated as a domain account: with a CN-style PersonID the directory is
        /// queried, otherwise VerifyUser checks the imported person record. Only the directory
        /// email check returns false; every other failure sets or logs a reason and falls through
        /// to return true, as does an empty PersonID.
        /// </summary>
        public bool ResolveUser(string userName, string PersonID, bool _emailIsRequired, out string errorText)
        {
            WebTrace.Instance.LogVerbose("Verigying selected User");
            errorText = string.Empty;
            var returnValue = true;

            userName = RemoveBetween(userName, '[', ']').Trim();    //data may include OU of AD user


            //WE'RE ASSUMING THAT IF USERNAME CONTAIN A "\" THEN IT'S AN AD SINCE NO ONE CAN USER A "\" CHARACTER
            //EVEN IF WDS ALLOWS IT
            if (userName.IndexOf("\\") > 0)
            {
                WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' is an AD User. Getting the username from AD to verify an exact match", userName));
                var parts = userName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                userName = (parts[1] != null && parts[1].Length > 0 ) ? parts[1] : userName;

                if (PersonID.Length > 0)
                {
                    if (PersonID.IndexOf("CN") >= 0)
                    {
                        string[] tokens = PersonID.Split(new String[] { "~" }, StringSplitOptions.RemoveEmptyEntries);

                        string distinguishedName = tokens[0];
                        string selectedDSId = tokens[1];
                        var companyID = tokens[2];

                        DirectoryServiceConnection connection = new DirectoryServiceConnection(dbProvider, selectedDSId);
                        var ldapUtil = new LdapUtil(connection);

                        //Get the actual Logon Name from AD so that we can compare it against what the user has typed
                        //For example using cn=a or cn=A will both resolve to the same record ???
                        var ldapUser = ldapUtil.GetLdapUserInfo(userName);
                        if (!(string.IsNullOrEmpty(ldapUser.DistinguishedName)))
                        {
                            //The user is valid so return TRUE
                            //Make sure the user has an Email Id if its required
                            
                            if (_emailIsRequired)
                            {
                                WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' ({1}) a VALID AD User. Resolution succeeded.", ldapUser.SamAccountName, ldapUser.DisplayName));

                                // With email required, success depends only on the directory entry
                                // having an email address; otherwise errorText names the user.
                                var returnVal = string.IsNullOrEmpty(ldapUser.EmailAddress) ? 0 : 1;

                                if (returnVal == 0)
                                {
                                    errorText = string.Format("Selected User '{0}' doesn't have a valid Email Id", ldapUser.DisplayName);
                                }

                                return returnVal > 0;
                            }
                            
                            WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' a VALID AD User. Resolution succeeded.", userName));

                            return true;
                            
                        }
                        
                        // Reached when the directory returns no distinguished name for the
                        // account.
                        WebTrace.Instance.LogVerbose(string.Format("Selected UserName '{0}' DN: '{1}', DirectoryService: {2}, CompanyID: {3} and the one retrieve from AD '{4}' does NOT MATCH.", userName, distinguishedName, selectedDSId, companyID, ldapUser == null ? "NULL" : ldapUser.SamAccountName));
                    }
                    else
                    {
                        //The user might have been imported from the directory service
                        //Verify the user in verified AD user in the database.
                        
                        if (VerifyUser(userName, PersonID, _emailIsRequired, out errorText))
                        {
                            WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' a VALID AD User that was previously imported in the database. Resolution succeeded.", userName));

                            return true;
                        }
                        
                        WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' a NOT_A_VALID AD User that was previously imported in the database. Resolution FAILED", userName));
                    }

                }

            }
            else   //User's not an AD user (No OU)
            {
                //The user might have been imported from the directory service
                //Verify the user in verified AD user in the database.
                if (VerifyUser(userName, PersonID, _emailIsRequired, out errorText))
                {
                    WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' a VALID NON-AD User. Resolution succeeded.", userName));

                    return true;
                }

                WebTrace.Instance.LogVerbose(string.Format("Selected User '{0}' a NOT_A_VALID NON-AD User. Resolution FAILED.", userName));
            }

            WebTrace.Instance.LogVerbose(string.Format("Could not resolve the selected user: {0}. Searching again",userName));

            return returnValue;
        }
        
        /// <summary>
        /// PersonID must parse as a GUID and load a person whose UserName matches userName,
        /// ignoring case. Email is needed only when required and the person is not a group (IsGroup
        /// 1). On success errorText is overwritten with a confirmation message, so a non-empty
        /// errorText does not by itself mean failure.
        /// </summary>
        private bool VerifyUser(string userName, string personID, bool _emailIsRequired, out string errorText)
        {
            var personVerified = false;
            errorText = string.Empty;

            WebTrace.Instance.LogVerbose(string.Format("Verifying Selected User: '{0}' with Person ID {1}",userName,personID));

            if (!(string.IsNullOrEmpty(personID)))
            {
                //Make sure the person ID is valid
                bool isGuid;
                // new Guid throws on malformed text, and the catch turns any exception into isGuid
                // false.
                try
                {
                    var guid = new Guid(personID);
                    isGuid = true;
                }
                catch
                {
                    isGuid = false;                    
                    
                }

                if (isGuid)
                {
                    //check if person exist in the database
                    AdminStudio.Data.RelationalObjects.Person person = AdminStudio.Data.RelationalObjects.Person.Instance(dbProvider, personID);
                    if(person != null && string.Compare(person.UserName, userName, true ) == 0)
                    {
                        //Make sure the user has an Email Id if its required

                        if (_emailIsRequired && 1 != person.IsGroup)
                        {
                            personVerified = !String.IsNullOrEmpty(person.Email);

                            if (!personVerified)
                            {
                                errorText = string.Format("User: '{0}' does not have an Email. NOT a valid user", userName);

                                WebTrace.Instance.LogVerbose(errorText);
                            }

                        }
                        else
                        {
                           personVerified = true;
                        }
                    }
                    else
                    {
                        errorText = string.Format("PersonID {0} is not in the database. NOT a VALID GUID for User: '{1}'. NOT a valid user",personID, userName);

                        WebTrace.Instance.LogVerbose(errorText);
                    }
                    
                }
                else
                {
                    errorText = string.Format("PersonID {0} is NOT a VALID GUID for User: '{1}'. NOT a valid user",personID, userName);

                    WebTrace.Instance.LogVerbose(errorText);
                }

            }
            else
            {
                errorText = string.Format("PersonID is NULL for User: '{0}'. NOT a valid user",userName);

                WebTrace.Instance.LogVerbose(errorText);
            }

            if (personVerified)
            {
                errorText = string.Format("User '{0}' (ID: {1}) IS VALID USER!!!", userName, personID);

                WebTrace.Instance.LogVerbose(errorText);
            }

            return personVerified;
        }

        /// <summary>
        /// Returns the level of the first row with this ID, or 0 when no row matches.
        /// </summary>
        public int GetApproverForEdit(List<ApproversList> approversList, string approverId)
        {            
            return approversList.Where(r => r.ApproversInTemplateID.Equals(approverId)).Select(r => r.Level).FirstOrDefault();

        }

        /// <summary>
        /// Sets the level on every row with this ID, in place. Level must be numeric text; a null
        /// string gives 0.
        /// </summary>
        public IEnumerable<ApproversList> UpdateApprover(List<ApproversList> approversList, string approverId, string Level)
        {
            foreach (ApproversList item in approversList)
            {
                if (item.ApproversInTemplateID.Equals(approverId))
                {
                    item.Level = Convert.ToInt32(Level);
                }
            }

            return approversList;
        }

        /// <summary>
        /// Deletes the row in the database at once, unlike the in-memory edits above, then returns
        /// the template's refreshed approver grid. A null approvalId is treated as empty.
        /// </summary>
        public IEnumerable<ApproversList> DeleteApprover(string approvalId, string approverId)
        {
            SqlParameter[] param = new[]
            {
                new SqlParameter("@ApproverId", approverId)
            };
            dbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteApprover, param);

            var approversSql = string.Format(sqlApproversList, (approvalId ?? string.Empty).Replace("'", "''"));
            return GetGridResults<ApproversList>(approversSql);

        }

        /// <summary>
        /// Builds dropdown items for a company's roles, each shown as RoleName [CompanyName] with
        /// the role ID as its value.
        /// </summary>
        public IList<SelectListItem> GetRolesForCompany(string companyId)
        {
            IList<SelectListItem> roleSelectItems = new List<SelectListItem>();
            Role[] roles = (Role[])RoleManager.GetCompanyRoles(dbProvider, companyId).ToArray(typeof(Role));
            foreach (Role role in roles)
            {
                roleSelectItems.Add(new SelectListItem
                {
                    Text = string.Format("{0} [{1}]", role.RoleName, role.CompanyName),
                    Value = role.RoleID
                });
            }
            
            return roleSelectItems;
        }


        /// <summary>
        /// Adds a person as approver to the running approval of an application's WFMinor item.
        /// _approvers is loaded first so that UserExists checks against this item's current
        /// approvers. Returns false for an empty ID, a person already approving, a person who does
        /// not load, or any exception while adding; only the exception's message is traced.
        /// </summary>
        public bool AddAccountToApprover(string applicationId, string wfMinorItemId, string selectedPersonID)
        {
            var returnValue = false;
            // Each lookup in this chain is used without a null check, so a missing item or
            // approval throws here, outside the try below.
            _approvers = ApplicationItemApprover.Instance_By_ApplicationItemApproval(dbProvider, ApplicationItemApproval.Instance_By_ApplicationItem(dbProvider, AMS_ApplicationItem.WFMinor_For_Application(dbProvider, applicationId, wfMinorItemId).ApplicationItemID).ApplicationItemApprovalID).Cast<ApplicationItemApprover>().ToList();
            if (!string.IsNullOrEmpty(selectedPersonID) && !(UserExists(selectedPersonID)))
            {
                var user = AdminStudio.Data.RelationalObjects.Person.Instance(dbProvider, selectedPersonID);
                if (user != null)
                {
                    try
                    {
                        HandleApprovalForUserAddedByRequester(applicationId, wfMinorItemId, selectedPersonID);
                        returnValue = true;
                    }
                    catch (Exception err)
                    {
                        System.Diagnostics.Trace.Write(err.Message);
                        returnValue = false;
                    }

                }
            }
            return returnValue;
        }

        /// <summary>
        /// Matches PersonID_ against the cached list, ignoring case, with no database read.
        /// </summary>
        private bool UserExists(string personID)
        {
            foreach (ApplicationItemApprover item in _approvers)
            {
                if (item.PersonID_.Equals(personID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the person at a new last level and marks the row as added by the current user. It
        /// then refreshes _approvers and, depending on template type, starts that level by sending
        /// emails.
        /// </summary>
        private void HandleApprovalForUserAddedByRequester(string applicationId, string wfMinorItemId, string selectedPersonID)
        {
            //get application item in order to find ApplicationItemApprovalID field
            AMS_ApplicationItem applicationItem = AMS_ApplicationItem.WFMinor_For_Application(dbProvider, applicationId, wfMinorItemId);


            ApplicationItemApproval.Instance_By_ApplicationItem(dbProvider, applicationItem.ApplicationItemID);

            // Also fills the application and item IDs that PrepareLevel puts into the emails.
            _approval = ApplicationItemApproval.Instance_By_ApplicationItem(dbProvider, applicationItem.ApplicationItemID);
            if (_approval != null)
            {
                IList list = ApplicationItemApprover.Instance_By_ApplicationItemApproval(dbProvider, _approval.ApplicationItemApprovalID);
                _approvers = list.Cast<ApplicationItemApprover>().ToList();

                AMS_ApplicationItem wfMinorItem = AMS_ApplicationItem.Instance(dbProvider, _approval.ApplicationItemID_);
                if (wfMinorItem != null)
                {
                    _applicationID = wfMinorItem.ApplicationID;
                    _applicationItemID = wfMinorItem.ApplicationItemID;
                }
            }

            //find the current level for approval of this package
            var currentLevel = GetCurrentLevel();
            List<int> levels = ApplicationItemApprover.Levels_By_ApplicationItemApproval(dbProvider, _approval.ApplicationItemApprovalID);
            // currentLevel was taken before the new row exists. The new level is one past the last
            // entry, which is the highest because levels come sorted ascending: levels 1 and 2
            // give 3, and no levels give 1.
            var newLevel = 1;
            if (levels.Count > 0)
            {
                newLevel = levels[levels.Count - 1] + 1;
            }

            // Adds the approver row at newLevel. The row is then fetched by approval, person and
            // level so the requester flags can be set on it.
            ApplicationItemApprovalManager.HandleApprovalForUser(dbProvider, CurrentUser.PersonID, _approval, selectedPersonID, newLevel);
               
            ApplicationItemApprover approver = ApplicationItemApprover.Instance_By_Person_Level(dbProvider, _approval.ApplicationItemApprovalID, selectedPersonID, newLevel);
            if (approver != null)
            {
                approver.AddedByRequester = true;
                approver.AddedByRequester_PersonID_ = CurrentUser.PersonID;
                approver.Update();
            }

            //get the updated list
            var listAfterAdd = ApplicationItemApprover.Instance_By_ApplicationItemApproval(dbProvider, _approval.ApplicationItemApprovalID);
            _approvers = listAfterAdd.Cast<ApplicationItemApprover>().ToList();


            //Since any change to applicationItemApprover table goes under constrains (status of the user to be requested, levels...),
            //we only need to do the below
            if (_approval.TemplateApprovalType == ApprovalType.Linear
                || _approval.TemplateApprovalType == ApprovalType.LinearInPool)
            {
                // In linear types the new level starts only if the current level is complete and
                // the new one directly follows it. With no earlier levels, currentLevel is 0 and
                // level 0 has no rows; a Linear template counts that as complete and starts level
                // 1. Linear In Pool never counts an empty level as complete, so nothing is sent.
                if (IsLevelCompleted(currentLevel) && (currentLevel + 1) == newLevel)
                {
                    PrepareLevel(newLevel);
                }
            }
            else
            {
                //for parallel and pool, we send out notifications of the most recently added approver
                PrepareLevel(newLevel);
            }
        }

        /// <summary>
        /// Starts one level. Each approver on it gets StartDate and EmailSent stamped with local
        /// time and saved, then receives an approval email if the person has an address; the flags
        /// are saved whether or not an email goes out.
        /// </summary>
        private void PrepareLevel(int level)
        {
            //get approvers of the input level
            IList approvers = ApplicationItemApprover.Instances_By_Level(dbProvider, _approval.ApplicationItemApprovalID, level);
            foreach (ApplicationItemApprover approver in approvers)
            {
                approver.StartDate = DateTime.Now;
                approver.EmailSent = true;
                approver.EmailSentDate = DateTime.Now;
                approver.Update();

                //send notification email to the person
                Person person = new Person(dbProvider, approver.PersonID_);
                if (!String.IsNullOrEmpty(person.Email))
                {
                    var emailer = new AMSEmailer(dbProvider, _loggedInPersonID);
                    emailer.SendApprovalEmail(approver.ApplicationItemApproverID, approver.PersonID_, level, _applicationID, _applicationItemID,
                        person.Email);
                }
            }
        }


        /// <summary>
        /// Returns the lowest level that is not complete, or 0 when every level is complete or
        /// there are none. For example, levels 1, 2 and 3 with only level 1 complete give 2.
        /// </summary>
        private int GetCurrentLevel()
        {
            var levels = ApplicationItemApprover.Levels_By_ApplicationItemApproval(dbProvider, _approval.ApplicationItemApprovalID);

            //levels come in ascending order already
            var currentLevel = 0;
            foreach (int level in levels)
            {
                if (!IsLevelCompleted(level))
                {
                    currentLevel = level;
                    break;
                }
            }
            return currentLevel;
        }


        /// <summary>
        /// Linear: complete when no approver at the level is still InProcess, so an empty level
        /// counts as complete. Pool and Linear In Pool: complete once any approver has Approved, so
        /// an empty level never is. Any other type, Parallel included, is never complete here.
        /// </summary>
        private bool IsLevelCompleted(int level)
        {
            bool approvalsAtLevelCompleted;            
            
            IList approvalsAtLevel = ApplicationItemApprover.Instances_By_Level(dbProvider, _approval.ApplicationItemApprovalID, level);            
            
            if (_approval.TemplateApprovalType == ApprovalType.Linear)
            {
                approvalsAtLevelCompleted = true;

                foreach (ApplicationItemApprover approval in approvalsAtLevel)
                {
                    if (approval.StatusOfApproval == UserApprovalStatus.InProcess)
                    {
                        approvalsAtLevelCompleted = false;
                        break;
                    }
                }
            }

            else if (_approval.TemplateApprovalType == ApprovalType.Pool
                || _approval.TemplateApprovalType == ApprovalType.LinearInPool)
            {
                approvalsAtLevelCompleted = false;

                foreach (ApplicationItemApprover approval in approvalsAtLevel)
                {
                    //at least one must be approved
                    if (approval.StatusOfApproval == UserApprovalStatus.Approved)
                    {
                        approvalsAtLevelCompleted = true;
                        break;
                    }
                }
            }

            else
            {
                approvalsAtLevelCompleted = false;
            }

            return approvalsAtLevelCompleted;
        }
    }
}
