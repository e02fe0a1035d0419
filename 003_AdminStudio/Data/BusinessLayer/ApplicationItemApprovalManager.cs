/*
 * Starts or restarts the approval workflow for one application item. It finds the item's workflow
 * step and approval template, creates or resets the item's approval record, fills or resets its
 * approver rows, then marks approvers as started and emails them. StartApprovalProcess is the
 * entry point. HandleApprovalForUser and HandleApprovalForRole turn each template entry into
 * approver rows keyed by approval, person and level, and HandleLDAPGroupMembers expands a
 * directory group into one approver per member user, importing unknown directory users as persons
 * first. All reads and writes go through the passed DBProvider, and failures inside the main block
 * are logged through WebTrace rather than thrown to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;

using AMSBusinessLayer;
using AdminStudio;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Web;
using AdminStudio.Mail;
using AdminStudio.Trace;
using Person = AdminStudio.Data.RelationalObjects.Person;

namespace AdminStudio.Data.BusinessLayer
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls, so every call reads current rows
    /// through the provider it is given.
    /// </summary>
    public class ApplicationItemApprovalManager
    {
        /// <summary>
        /// Starts the approval process.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="applicationItemID">The application item ID.</param>
        public static void StartApprovalProcess(DBProvider provider, string applicationItemID, string loggedInPersonID)
        {
            // Get the ApplicationItem and Application
            AMS_ApplicationItem applicationItem = AMS_ApplicationItem.get_Instance(provider, applicationItemID);
            // A missing item, workflow step or template ends the call with nothing written and
            // nothing logged, because these checks sit before the try block.
            if (applicationItem == null)
                return;

            string applicationID = applicationItem.ApplicationID;

            // Get the associated Approval Workflow
            var approvalWFStep = AMS_ApprovalWFStep.GetInstanceByMinorItemID(provider, applicationItem.ItemID);
            // The step is looked up by the item's ItemID, not by the application item ID, so
            // application items with the same ItemID resolve to the same step and template.
            if (approvalWFStep == null)
                return;

            var approvalTemplate = Approval.get_Instance(provider, approvalWFStep.ApprovalTemplateID_);
            if (approvalTemplate == null)
                return;

            // Any exception from here on is logged with the template name and request number and
            // then swallowed, so the caller gets no signal that the process stopped partway.
            try
            {
                // Get the ApplicationItemApproval
                // Create only if it does not exist yet
                var applicationItemApproval = ApplicationItemApproval.get_Instance_By_ApplicationItem(provider, applicationItem.ApplicationItemID);
                // Set only when an approval record already existed; it decides between copying
                // approvers from the template and resetting the existing approver rows.
                bool existingApproval = false;

                if (applicationItemApproval == null)
                {
                    applicationItemApproval = ApplicationItemApproval.get_New(provider);
                    applicationItemApproval.ApplicationItemID_ = applicationItem.ApplicationItemID;
                    applicationItemApproval.Name = approvalTemplate.Name;
                    applicationItemApproval.Type = (int)approvalTemplate.Type;
                    applicationItemApproval.AllowOverride = approvalTemplate.AllowOverride;
                    applicationItemApproval.Insert();

                    // The record is re-read after Insert so the object used below, including its
                    // ApplicationItemApprovalID and TemplateApprovalType, comes from the stored
                    // row.
                    applicationItemApproval = ApplicationItemApproval.get_Instance_By_ApplicationItem(provider, applicationItem.ApplicationItemID);
                }
                else
                {
                    // A restart sets the overall status back to -1 and clears the end date and
                    // override person. Name, type and override flag keep their stored values and
                    // are not re-copied from the template.
                    String resetStatus = "update AMS_ApplicationItemApproval set ApprovalStatus = -1, EndDate = null, OverrideByPersonID_ = null where ApplicationItemApprovalID = @ApplicationItemApprovalID";
                    IDataParameter approvalIDParameter = provider.CreateParameter("@ApplicationItemApprovalID", applicationItemApproval.ApplicationItemApprovalID);
                    provider.ExecuteNonQuery(CommandType.Text, resetStatus, approvalIDParameter);
                    // Re-read after the raw update so the in-memory object matches the reset row.
                    applicationItemApproval = ApplicationItemApproval.get_Instance_By_ApplicationItem(provider, applicationItem.ApplicationItemID);
                    existingApproval = true;
                }

                // Approvers are copied from the template only for a new approval. On a restart the
                // existing approver rows are reused, so template approvers added or removed since
                // the first start are not picked up.
                if (existingApproval == false)
                {
                    // Copy the Approvers
                    foreach (ApproversInTemplate ait in Enumerable.ToList(Enumerable.Cast<ApproversInTemplate>((System.Collections.IEnumerable)ApproversInTemplate.get_All_In_Approval_TemplateID(provider, approvalTemplate.ApprovalTemplateID))))
                    {
                        // Each template entry has its own try block, so one failing approver is
                        // logged and the remaining entries are still added.
                        try
                        {
                            // An entry can carry a person, a role or both. When both IDs are set,
                            // both handlers run at the entry's level.
                            if (!string.IsNullOrEmpty(ait.PersonID_))
                            {
                                HandleApprovalForUser(provider, loggedInPersonID, applicationItemApproval, ait.PersonID_, ait.Level);
                            }
                            if (!string.IsNullOrEmpty(ait.RoleID_))
                            {
                                HandleApprovalForRole(provider, loggedInPersonID, applicationItemApproval, ait.RoleID_, ait.Level);
                            }
                        }
                        catch (Exception ex1)
                        {
                            // The request number is formatted as 'name [number]' for the log
                            // message and stays empty if the application can't be found.
                            string requestNumber = string.Empty;
                            AMS_Application Application = AMS_Application.get_Instance(provider, applicationItem.ApplicationID);
                            if (Application != null)
                                requestNumber = string.Format("{0} [{1}]", Application.ApplicationLName, Application.RequestNumber);

                            WebTrace.Instance.LogError(string.Format("Exception occured in adding Approver '{0}' for Approval Template '{1}' in Application: {2}", ait.Approver, approvalTemplate.Name, requestNumber));
                            WebTrace.Instance.LogError(ex1);
                        }
                    }
                }
                else
                {
                    // On restart each approver row is reset to status -1, with start, end,
                    // approver and email fields cleared, so the start logic below handles it like
                    // a row that was never sent.
                    foreach (ApplicationItemApprover aia in Enumerable.ToList(Enumerable.Cast<ApplicationItemApprover>((System.Collections.IEnumerable)ApplicationItemApprover.get_Instance_By_ApplicationItemApproval(provider, applicationItemApproval.ApplicationItemApprovalID))))
                    {
                        String resetStatus = "update AMS_ApplicationItemApprover set ApprovalStatus = -1, StartDate = null, EndDate = null, ApprovedByPersonID_ = null, EmailSent = 0, EmailSentDate = null where ApplicationItemApproverID = @ApplicationItemApproverID";
                        IDataParameter approverIDParameter = provider.CreateParameter("@ApplicationItemApproverID", aia.ApplicationItemApproverID);
                        provider.ExecuteNonQuery(CommandType.Text, resetStatus, approverIDParameter);
                    }
                }


                // Sequential types start only the first level in the returned list and leave later
                // levels untouched here. Parallel types start every level at once. Any other type
                // starts no approver.
                if (applicationItemApproval.TemplateApprovalType == AdminStudio.Data.Model.RelationalObjects.ApprovalType.Sequential || applicationItemApproval.TemplateApprovalType == AdminStudio.Data.Model.RelationalObjects.ApprovalType.SequentialGroup)
                {
                    // An approval with no approver rows yields no levels, so nothing is started or
                    // emailed.
                    List<int> levels = ApplicationItemApprover.get_Levels_By_ApplicationItemApproval(provider, applicationItemApproval.ApplicationItemApprovalID);
                    if (levels.Count > 0)
                    {
                        foreach (ApplicationItemApprover aia in ApplicationItemApprover.get_Instances_By_Level(provider, applicationItemApproval.ApplicationItemApprovalID, levels[0]))
                        {
                            // Start time, sent flag and send time are set and saved before the
                            // email address is checked below.
                            aia.StartDate = DateTime.Now;
                            aia.EmailSent = true;
                            aia.EmailSentDate = DateTime.Now;
                            aia.Update();

                            AMSBusinessLayer.Person p = new AMSBusinessLayer.Person(provider, aia.PersonID_);
                            // Persons without an email address get no message. A new AMSEmailer is
                            // created for each recipient with the logged-in person ID, and the
                            // message carries the approver row, the level and both application
                            // IDs.
                            if(!string.IsNullOrEmpty(p.Email))
                            {
                                AMSEmailer ae = new AMSEmailer(provider, loggedInPersonID);
                                ae.SendApprovalEmail(aia.ApplicationItemApproverID, aia.PersonID_, levels[0], applicationID,  applicationItemID, p.Email);
                            }
                        }
                    }
                }
                else if (applicationItemApproval.TemplateApprovalType == AdminStudio.Data.Model.RelationalObjects.ApprovalType.Parallel || applicationItemApproval.TemplateApprovalType == AdminStudio.Data.Model.RelationalObjects.ApprovalType.ParallelGroup)
                {
                    // Every level is started in the same pass, so all approvers get their emails
                    // together, each tagged with that approver's own level.
                    foreach (int level in ApplicationItemApprover.get_Levels_By_ApplicationItemApproval(provider, applicationItemApproval.ApplicationItemApprovalID))
                    {
                        foreach (ApplicationItemApprover aia in ApplicationItemApprover.get_Instances_By_Level(provider, applicationItemApproval.ApplicationItemApprovalID, level))
                        {
                            aia.StartDate = DateTime.Now;
                            aia.EmailSent = true;
                            aia.EmailSentDate = DateTime.Now;
                            aia.Update();

                            // email should be sent
                            AMSBusinessLayer.Person p = new AMSBusinessLayer.Person(provider, aia.PersonID_);
                            if (!string.IsNullOrEmpty(p.Email))
                            {
                                AMSEmailer ae = new AMSEmailer(provider, loggedInPersonID);
                                ae.SendApprovalEmail(aia.ApplicationItemApproverID, aia.PersonID_, level, applicationID, applicationItemID, p.Email);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // approvalTemplate was checked before the try block, so its name can always be
                // read for this message.
                string requestNumber = string.Empty;
                AMS_Application Application = AMS_Application.get_Instance(provider, applicationItem.ApplicationID);
                if (Application != null)
                    requestNumber = string.Format("{0} [{1}]", Application.ApplicationLName, Application.RequestNumber);

                WebTrace.Instance.LogError(string.Format("Exception occured in adding Approvers for Approval Template '{0}' in Application: {1}", approvalTemplate.Name, requestNumber));
                WebTrace.Instance.LogError(ex);
            }

        }

        /// <summary>
        /// Resolves each user returned for the role to a person ID and adds one approver row per
        /// person at the given level, plus a member row linking that person. An unknown role ID
        /// adds nothing.
        /// </summary>
        public static void HandleApprovalForRole(DBProvider provider, string loggedInPersonID, ApplicationItemApproval aiap, string roleID, int level )
        {
            Roles role = Roles.get_Instance(provider, roleID);
            if (role == null)
                return;

            // Each entry's value is either a plain person ID or, when it contains "CN", a
            // directory reference of the form dn~directory-service-ID. Entries with a null value
            // are skipped.
            var displayNamesDN = PersonManager.GetAllUsersMatching(provider, roleID, null, true);
            foreach (DictionaryEntry sourceControlsDE in displayNamesDN)
            {
                if (sourceControlsDE.Value != null)
                {
                    string personID = sourceControlsDE.Value.ToString();

                    // This is a case-sensitive substring test, so any value containing "CN"
                    // anywhere takes the directory path.
                    if (personID.IndexOf("CN") >= 0)
                    {
                        // Empty pieces are dropped by the split, so "dn~id" gives two parts. A
                        // value with more than two parts skips the lookup, and the raw value is
                        // used as the person ID below.
                        string[] sArray = personID.Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                        if (sArray.Length <= 2)
                        {
                            string dn = sArray[0];
                            string ldapGuid = sArray[1];

                            if (!string.IsNullOrEmpty(dn))
                            {
                                // A person already stored with this distinguished name is reused.
                                // Otherwise the user is read from the directory service named by
                                // the second part and imported into the role's company.
                                Person nurPerson = Person.get_Instance_By_DistinguishedName(provider, dn);
                                if (nurPerson == null)
                                {
                                    LdapUtil luTemp = new LdapUtil(new DirectoryServiceConnection(provider, ldapGuid));
                                    LdapUser luTemp2 = luTemp.GetLdapUserInfo(luTemp.GetUserName(dn));
                                    // Import needs both a distinguished name and an account name.
                                    // If either is missing, personID keeps the raw directory
                                    // value.
                                    if(!string.IsNullOrEmpty(luTemp2.DistinguishedName) && !string.IsNullOrEmpty(luTemp2.SamAccountName))
                                    {
                                        string personInsertedDN = AMSBusinessLayer.Person.AutoImportLDAPUser(provider, loggedInPersonID, role.CompanyID, luTemp2.SamAccountName, luTemp2.DistinguishedName, ldapGuid);
                                        Person nurPerson1 = Person.get_Instance(provider, personInsertedDN);
                                        // The import result is looked up as a person ID. When no
                                        // person comes back, the whole entry is skipped and no
                                        // approver row is made for it.
                                        if (nurPerson1 == null)
                                            continue;

                                        personID = nurPerson1.PersonID;
                                    }
                                }
                                else
                                {
                                    personID = nurPerson.PersonID;
                                }
                            }
                        }
                    }

                    // This lookup keeps one approver row per approval, person and level. An
                    // existing row is reused; otherwise one is inserted and re-read so its
                    // ApplicationItemApproverID is available for the member row.
                    ApplicationItemApprover applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                    if (applicationItemApprover == null)
                    {
                        applicationItemApprover = ApplicationItemApprover.get_New(provider);
                        applicationItemApprover.ApplicationItemApprovalID_ = aiap.ApplicationItemApprovalID;
                        applicationItemApprover.PersonID_ = personID;
                        applicationItemApprover.Level = level;
                        applicationItemApprover.EmailSent = false;
                        applicationItemApprover.Insert();

                        applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                    }

                    // The member row is added only once per approver and person, so calling this
                    // again for the same role adds no duplicates.
                    if(!ApplicationItemApproverMember.MemberExists(provider, applicationItemApprover.ApplicationItemApproverID, personID))
                    {
                        ApplicationItemApproverMember applicationItemApproverMember = ApplicationItemApproverMember.get_New(provider);
                        applicationItemApproverMember.ApplicationItemApproverID_ = applicationItemApprover.ApplicationItemApproverID;
                        applicationItemApproverMember.PersonID_ = personID;
                        applicationItemApproverMember.Insert();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the person directly as an approver at the given level, or, for a directory group,
        /// one approver per member user. Unlike the role path, a directly added user gets no member
        /// row. An unknown person ID adds nothing, and so does a directory person whose IsGroup is
        /// neither 0 nor 1.
        /// </summary>
        public static void HandleApprovalForUser(DBProvider provider, string loggedInPersonID, ApplicationItemApproval aiap, string personID, int level)
        {
            Person p = Person.get_Instance(provider, personID);
            if (p == null)
                return;

            // A person not tied to a directory service is added as an individual approver whatever
            // its IsGroup value.
            if (string.IsNullOrEmpty(p.DirectoryServiceID))
            {
                ApplicationItemApprover applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                if (applicationItemApprover == null)
                {
                    applicationItemApprover = ApplicationItemApprover.get_New(provider);
                    applicationItemApprover.ApplicationItemApprovalID_ = aiap.ApplicationItemApprovalID;
                    applicationItemApprover.PersonID_ = personID;
                    applicationItemApprover.Level = level;
                    applicationItemApprover.EmailSent = false;
                    applicationItemApprover.Insert();

                    applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                }
            }
            else if (p.IsGroup == 0)
            {
                // A directory user who is not a group goes through the same get-or-create path as
                // a local person.
                ApplicationItemApprover applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                if (applicationItemApprover == null)
                {
                    applicationItemApprover = ApplicationItemApprover.get_New(provider);
                    applicationItemApprover.ApplicationItemApprovalID_ = aiap.ApplicationItemApprovalID;
                    applicationItemApprover.PersonID_ = personID;
                    applicationItemApprover.Level = level;
                    applicationItemApprover.EmailSent = false;
                    applicationItemApprover.Insert();

                    applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                }
            }
            else if (p.IsGroup == 1)
            {
                // Retrieve members
                HandleLDAPGroupMembers(provider, loggedInPersonID, aiap, level, p);
            }
        }

        /// <summary>
        /// Reads the group's members from the directory service stored on the group person and
        /// turns each member user into an approver at the group's level. Imported members are
        /// placed in the group's company.
        /// </summary>
        private static void HandleLDAPGroupMembers(DBProvider provider, string loggedInPersonID, ApplicationItemApproval aiap, int level, Person p)
        {
            LdapUtil lu = new LdapUtil(new DirectoryServiceConnection(provider, p.DirectoryServiceID));
            foreach (Principal principal in lu.GetGroupMembersR2(p.DistinguishedName, string.Empty, false))
            {
                UserPrincipal up = principal as UserPrincipal;
                // Any member that is not a UserPrincipal, or that lacks a distinguished name or
                // account name, is skipped.
                if (up != null && !string.IsNullOrEmpty(up.DistinguishedName) && !string.IsNullOrEmpty(up.SamAccountName))
                {
                    string personID = string.Empty;
                    Person nuPerson = Person.get_Instance_By_DistinguishedName(provider, up.DistinguishedName);
                    if (nuPerson == null)
                    {
                        // An unknown member is imported first. If the imported person can't be
                        // read back, that member is skipped.
                        string personInsertedDN = AMSBusinessLayer.Person.AutoImportLDAPUser(provider, loggedInPersonID, p.CompanyID, up.SamAccountName, up.DistinguishedName, p.DirectoryServiceID);
                        Person nuPerson1 = Person.get_Instance(provider, personInsertedDN);
                        if (nuPerson1 == null)
                            continue;

                        personID = nuPerson1.PersonID;
                    }
                    else
                    {
                        personID = nuPerson.PersonID;
                    }

                    // Each member becomes its own approver row. For example, a group of five users
                    // at level 2 yields five level-2 rows, each with one member row for that user.
                    ApplicationItemApprover applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                    if (applicationItemApprover == null)
                    {
                        applicationItemApprover = ApplicationItemApprover.get_New(provider);
                        applicationItemApprover.ApplicationItemApprovalID_ = aiap.ApplicationItemApprovalID;
                        applicationItemApprover.PersonID_ = personID;
                        applicationItemApprover.Level = level;
                        applicationItemApprover.EmailSent = false;
                        applicationItemApprover.Insert();

                        applicationItemApprover = ApplicationItemApprover.get_Instance_By_Person_Level(provider, aiap.ApplicationItemApprovalID, personID, level);
                    }

                    // The member check stops a repeat call for the same group from adding a second
                    // member row.
                    if (!ApplicationItemApproverMember.MemberExists(provider, applicationItemApprover.ApplicationItemApproverID, personID))
                    {
                        ApplicationItemApproverMember applicationItemApproverMember = ApplicationItemApproverMember.get_New(provider);
                        applicationItemApproverMember.ApplicationItemApproverID_ = applicationItemApprover.ApplicationItemApproverID;
                        applicationItemApproverMember.PersonID_ = personID;
                        applicationItemApproverMember.Insert();
                    }
                }
            }
        }
    }
}
