using System;
using System.Collections;
using System.Collections.Generic;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Search.People;

namespace AMSBusinessLayer
{
    /// <summary>
    /// A concreate implementation of the _AppAssignments class
    /// </summary>
    public class AppAssignments : _AppAssignments
    {
        /// <summary>
        /// Overriden ctor
        /// </summary>
        public AppAssignments(DBProvider provider): base(provider)
        {
        }

        /// <summary>
        /// Each read builds a new Person from the current PersonID, so the result follows any later
        /// change to PersonID.
        /// </summary>
        public Person AssignedPerson
        {
            get { return new Person(this.Provider, this.PersonID); }
        }

        public Role AssignedRole
        {
            get { return new Role(this.Provider, this.RoleID); }
        }


        public Application AssignedApplication
        {
            get { return new Application(this.Provider, this.ApplicationID); }
        }

        public static AppAssignments get_New(DBProvider provider)
        {
            return new AppAssignments(provider);
        }

        /// <summary>
        /// Returns null unless exactly one row matches the application and role, so callers treat
        /// both "no assignment" and "several matches" as no assignment.
        /// </summary>
        public static AppAssignments get_Instance_For_Role(DBProvider provider, string applicationID, string roleID)
        {
            Hashtable wherePairs = new Hashtable();
            wherePairs.Add("ApplicationID", applicationID);
            wherePairs.Add("RoleID", roleID);
            IList list = RelationFactory.Load(provider, typeof(AppAssignments), wherePairs, null);
            if (1 == list.Count)
                return list[0] as AppAssignments;

            return null;
        }

        /// <summary>
        /// Assigns an Application to a Person. A work assignment consists of a 3-part
        /// composite key to ensure uniqueness of the assignment.
        /// 
        /// Application can only be assigned to one Person for a role.
        /// Person must belong to the role for which the assignment is being made.
        /// </summary>
        /// <param name="applicationID">The assigned Application ID</param>
        /// <param name="roleID">The Role for which this assignment is made</param>
        /// <param name="personID">The Person doing the work</param>
        /// <returns>True is successfull</returns>
        public static bool AddNewAssignment(DBProvider provider, string loggedInPersonID, string applicationID, string roleID, string personID)
        {
            // Stays false when the person is not in the role, so nothing is created in that case.
            bool bResult = false;

            // Make sure the person belongs to this role
            if (RoleManager.CheckUserInRole(provider, personID, roleID))
            {
                // An application holds one assignment per role, so an existing one is redirected
                // to UpdateAssignment, which checks role membership again.
                AppAssignments appAssignment = AppAssignments.get_Instance_For_Role(provider, applicationID, roleID);
                if (null != appAssignment)
                {
                    // If we already have an assignment for this role, Update it instead
                    return AppAssignments.UpdateAssignment(provider, loggedInPersonID, applicationID, roleID, personID);
                }

                // Create a new assignment
                AppAssignments assign = AppAssignments.get_New(provider);
                assign.ApplicationID = applicationID;        // setting FKs available to PK_s
                assign.PersonID = personID;
                assign.RoleID = roleID;
                assign.Priority = 10;

                // The audit entry is written only when the insert succeeds; a failed insert
                // returns false with no trail.
                bResult = assign.Insert();

                if (bResult)
                {
                    AddAuditTrail(provider, loggedInPersonID, applicationID, string.Format("ADDED new work assignment for Application: {0}, User: {1} and Role: {2}", assign.AssignedApplication.ApplicationName, assign.AssignedPerson.UserNameEx, assign.AssignedRole.RoleName));
                }
            }

            return bResult;
        }

        /// <summary>
        /// Removes a Work Assignment.
        /// </summary>
        /// <param name="applicationID">Application ID of the Work Assignment</param>
        /// <param name="roleID">Role ID of the Work Assignment</param>
        /// <returns></returns>
        public static bool RemoveAssignment(DBProvider provider, string loggedInPersonID, string applicationID, string roleID)
        {
            AppAssignments appAssignment = AppAssignments.get_Instance_For_Role(provider, applicationID, roleID);
            if (null == appAssignment)
            {
                // No single matching assignment means nothing to delete and no audit entry.
                return false;
            }

            // The audit text below is built after the delete, from the IDs still held on this
            // in-memory object.
            bool bResult = appAssignment.Delete();

            if (bResult)
            {
                AddAuditTrail(provider, loggedInPersonID, applicationID, string.Format("REMOVED work assignment for Application: {0}, User: {1} and Role: {2}", appAssignment.AssignedApplication.ApplicationName, appAssignment.AssignedPerson.UserNameEx, appAssignment.AssignedRole.RoleName));
            }

            return bResult;
        }


        /// <summary>
        /// Updates a Person assigned to a Role.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="loggedInPersonID"></param>
        /// <param name="applicationID"></param>
        /// <param name="roleID"></param>
        /// <param name="personID"></param>
        /// <returns></returns>
        public static bool UpdateAssignment(DBProvider provider, string loggedInPersonID, string applicationID, string roleID, string personID)
        {
            bool bResult = false;

            // Make sure the person belongs to this role
            if (RoleManager.CheckUserInRole(provider, personID, roleID))
            {
                // Find the assignment
                AppAssignments appAssignment = AppAssignments.get_Instance_For_Role(provider, applicationID, roleID);
                if (appAssignment == null)
                {
                    return false;
                }

                // When the same person is already assigned, nothing is written and no audit entry
                // is added, yet the call still reports success.
                bResult = true; // assume no save here

                // If the old assignment is not the same as the new one, update it
                if (appAssignment.PersonID != personID)
                {
                    // Read the old user name before PersonID is overwritten; afterwards
                    // AssignedPerson resolves to the new person.
                    string oldUser = appAssignment.AssignedPerson.UserNameEx;

                    appAssignment.PersonID = personID;
                    bResult = appAssignment.Update();

                    if (bResult)
                    {
                        AddAuditTrail(provider, loggedInPersonID, applicationID, string.Format("UPDATED work assignment for Application: {0}, OLD User: {1}, NEW User: {2} and Role: {3}", appAssignment.AssignedApplication.ApplicationName, oldUser, appAssignment.AssignedPerson.UserNameEx, appAssignment.AssignedRole.RoleName));
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Static method that retreives list of current Roles and the person (if any) currently assigned to the role.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="companyID"></param>
        /// <param name="applicationID"></param>
        /// <returns></returns>
        public static IList GetCurrentWorkAssignments(DBProvider provider, string companyID, string applicationID)
        {
            ArrayList list = new ArrayList();

            // Yields one detail per role of the company, including roles with no users or no
            // assignment.
            foreach (AdminStudio.Data.RelationalObjects.Roles r in AdminStudio.Data.RelationalObjects.Roles.get_InstanceByCompany(provider, companyID))
            {
                UserWorkAssignmentDetail detail = new UserWorkAssignmentDetail();
                detail.roleID = r.RoleID;
                detail.roleName = r.RoleName;

                if (!PersonRole.UsersExistInRole(provider, detail.roleID))
                {
                    // Roles without users skip the lookup, leaving the person fields of the detail
                    // at their defaults.
                    detail.usersExistInRole = false;
                }
                else
                {
                    detail.usersExistInRole = true;

                    // look for the person assigned to this role
                    AppAssignments assign = AppAssignments.get_Instance_For_Role(provider, applicationID, detail.roleID);
                    if (null != assign)
                    {
                        Person person = new Person(provider, assign.PersonID);
                        if(null != person)
                        {
                            detail.personID  = person.PersonID;
                            detail.userName = string.Format("{0} ({1})", person.UserNameEx, person.FullNameOfLDAPUser);

                            //Load the number of applications assigned to that user for that role
                            DBPeopleSearcher ps = new DBPeopleSearcher(provider, InformationLevel.eilDetailed, true, true);
                            // Counts the applications this person holds for this role, not for all
                            // roles.
                            detail.applicationCount = ps.GetAssignedAppsCount(detail.personID, detail.roleID);
                        }

                    }
                    else
                    {
                        // Users exist but nobody is assigned: the fields are cleared explicitly
                        // and the count is zero.
                        detail.personID = string.Empty;
                        detail.userName = string.Empty;
                        detail.applicationCount = 0;
                    }
                }
                list.Add(detail);
            }
            return list;
        }

        /// <summary>
        /// primaryKey receives the logged-in person's ID and is passed twice, so the entry is keyed
        /// to the acting user, not the assigned one.
        /// </summary>
        private static void AddAuditTrail(DBProvider provider, string primaryKey, string applicationID, string action)
        {
            AuditTrail auditItem = new AuditTrail(
                                                    provider,
                                                    AuditTypeCode.WorkAssignment,
                                                    primaryKey,
                                                    applicationID,
                                                    primaryKey
                                                );
            // Every work assignment entry is recorded against the PersonID field of AMS_Person,
            // whether it adds, updates or removes.
            auditItem.AuditField = "PersonID";
            auditItem.AuditTable = "AMS_Person";
            auditItem.Comment = action;
            auditItem.Update(true);
        }

    }
}
