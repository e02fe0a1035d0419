/*
 * Answers account-screen questions against the database through the DBProvider given at
 * construction. It checks whether a user name or distinguished name is already taken within a set
 * of companies, reduces a domain-qualified login to its bare user name, counts the records in
 * other tables that refer to a person, and lists the permission values a person holds through
 * roles. IsDuplicateUser calls GetUserName when the edited name carries a domain prefix. The
 * instance methods share the stored provider, while the static GetUserPermission runs the
 * strQuryPermission query through GridQueryHelper with a provider the caller passes in.
 */
namespace WFM.DataService.DomainHelper
{
    #region NameSpaces

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web.Mvc;
    using AdminStudio.Data;
    using AMSBusinessLayer;
    using WFM.Data.ViewModels;
    using static WFM.Data.WFMEnums;
    using WFM.DataService.PersistenceHelper;

    #endregion NameSpaces

    /// <summary>
    /// Class AccountsHelper.
    /// </summary>
    public class AccountsHelper
    {
        /// <summary>
        /// DB provider.
        /// </summary>
        private DBProvider dbProvider;
        /// <summary>
        /// Permission values reached from one person through the person-role, role and
        /// role-permission links. DISTINCT collapses a value granted by several roles into a single
        /// row. The {0} slot receives the PersonID after GetUserPermission has doubled any quotes
        /// in it.
        /// </summary>
        private const string strQuryPermission =
          "SELECT Distinct AMS_Permission.PermissionValue AS PermissionValue "
          + " FROM AMS_Roles INNER JOIN " + " AMS_RolePermission ON AMS_Roles.RoleID = AMS_RolePermission.RoleID INNER JOIN "
          + " AMS_Permission ON AMS_RolePermission.PermissionID = AMS_Permission.PermissionID INNER JOIN "
          + " AMS_PersonRole ON AMS_Roles.RoleID = AMS_PersonRole.RoleID INNER JOIN  "
          + " AMS_Person ON AMS_PersonRole.PersonID = AMS_Person.PersonID "
          + " WHERE " + " ams_person.PersonID ='{0}'"
          ;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountsHelper"/> class.
        /// </summary>
        /// <param name="Provider">The provider.</param>
        public AccountsHelper(DBProvider Provider)
        {
            // Kept for the queries that every instance method runs.
            dbProvider = Provider;
        }

        /// <summary>
        /// Determines whether [is duplicate user] [the specified accounts groups edit model].
        /// </summary>
        /// <param name="accountsGroupsEditModel">The accounts groups edit model.</param>
        /// <param name="m_oPerson">The m_o person.</param>
        /// <returns><c>true</c> if [is duplicate user] [the specified accounts groups edit model]; otherwise, <c>false</c>.</returns>
        public bool IsDuplicateUser(AccountsGroupsEditModel accountsGroupsEditModel, Person m_oPerson)
        {
            string strSQLComp = null;
            object objPersonID = null;

            // Builds the company filter shared by each query below. Every company value is quoted,
            // with embedded single quotes doubled, so the values A and O'B produce CompanyID IN
            // ('A', 'O''B', followed by a trailing separator.
            StringBuilder whereClause = new StringBuilder("CompanyID IN (");
            foreach (var oCompData in accountsGroupsEditModel.CompanyList.AsEnumerable())
            {
                whereClause.AppendFormat("'{0}', ", Convert.ToString(oCompData.Value).Replace("'", "''"));
            }

            // Replaces the final ", " with ")", so the example above becomes CompanyID IN ('A',
            // 'O''B'). The search covers only the last two characters, so the separators between
            // values are kept.
            whereClause.Replace(", ", ")", whereClause.Length - 2, 2);

            // A non-null PersonID means the person already exists. The query then excludes that
            // person's own row, so saving an unchanged name does not match itself.
            if (m_oPerson.PersonID != null)
            {
                // This is an update
                strSQLComp = String.Format("SELECT PersonID FROM AMS_Person WHERE UserName = @UserName AND PersonID <> @PersonID AND {0}", whereClause.ToString());
                IDataParameter param = dbProvider.CreateParameter("@PersonID", m_oPerson.PersonID.ToString());
                IDataParameter dsParam = dbProvider.CreateParameter("@UserName", accountsGroupsEditModel.UserName);

                if (accountsGroupsEditModel.UserName.IndexOf("\\") > 0)
                {
                    dsParam = dbProvider.CreateParameter("@UserName", GetUserName(accountsGroupsEditModel.UserName));
                }

                // A non-null result is the PersonID of another person in the same companies who
                // has that user name.
                objPersonID = dbProvider.ExecuteScalar(CommandType.Text, strSQLComp, param, dsParam);
                if (objPersonID != null)
                {
                    // Check if we've found a user with another ds account
                    Person tmpPerson = new Person(dbProvider, objPersonID.ToString());

                    // A name clash counts only when the other person also has the same
                    // distinguished name, compared case-insensitively. Two accounts that share a
                    // user name but have different distinguished names are allowed, so the found
                    // ID is cleared.
                    if (string.Compare(m_oPerson.DistinguishedName, tmpPerson.DistinguishedName, true) != 0)
                    {
                        // Not a duplicate. Reset ID.
                        objPersonID = null;
                    }
                }
            }
            else
            {
                IDataParameter param = null;

                // For a new person, a non-empty distinguished name is the identity that is
                // checked. Only when it is null or empty does the check fall back to the user
                // name.
                if (accountsGroupsEditModel.DistinguishedName != null && accountsGroupsEditModel.DistinguishedName.Length > 0)
                {
                    strSQLComp = String.Format("SELECT PersonID FROM AMS_Person WHERE DistinguishedName = @DistinguishedName AND {0}", whereClause.ToString());
                    param = dbProvider.CreateParameter("@DistinguishedName", accountsGroupsEditModel.DistinguishedName);
                }
                else
                {
                    strSQLComp = String.Format("SELECT PersonID FROM AMS_Person WHERE UserName = @UserName AND {0}", whereClause.ToString());
                    param = dbProvider.CreateParameter("@UserName", accountsGroupsEditModel.UserName);
                }

                objPersonID = dbProvider.ExecuteScalar(CommandType.Text, strSQLComp, param);
            }

            // Any row found in either branch, and not cleared above, marks the user as a
            // duplicate.
            if (objPersonID != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <param name="DomainUserName">Name of the domain user.</param>
        /// <returns>System.String.</returns>
        public string GetUserName(string DomainUserName)
        {
            // A name without a backslash yields null rather than the input, so only the domain
            // form produces a value.
            if (DomainUserName.IndexOf("\\") < 0)
            {
                return null;
            }

            return DomainUserName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries)[1];
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="m_oPerson"> The Person object.</param>
        /// <returns>IDictionary{System.String System.Int32}.</returns>
        public IDictionary<string, int> GetPersonReferenceString(AMSBusinessLayer.Person m_oPerson)
        {
            bool showReferenceString = true;
            Dictionary<string, int> strPersonString = new Dictionary<string, int>();

            // Reference counting is on unless the ShowPersonReferenceString setting is exactly
            // "0". A missing or empty setting, or any other value, leaves it on.
            string confValue = System.Configuration.ConfigurationManager.AppSettings["ShowPersonReferenceString"];

            if (!string.IsNullOrEmpty(confValue) && confValue == "0")
            {
                showReferenceString = false;
            }

            // When counting is disabled or the person has no ID, an empty dictionary is returned
            // and no query runs.
            if (showReferenceString && m_oPerson.PersonID != null)
            {
                string personId = m_oPerson.PersonID.ToString();

                // appItemCount adds three sources under one key: application items the person
                // submitted or accepted, applications they uploaded, and issues they created or
                // are assigned to. For example, 2 items, 1 upload and 4 issues give AppItem = 7.
                string sqlQuery = "SELECT COUNT(*) AS AppItemCount FROM AMS_ApplicationItem ai WHERE ai.UpdatedBySubmit=@PersonID OR ai.UpdatedByAccept=@PersonID";
                int appItemCount = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS AppCount FROM AMS_Application a WHERE a.UploadBy=@PersonID";
                appItemCount += Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS IssueCount FROM AMS_Issues a WHERE a.CreatedBy=@PersonID OR a.AssignedTo=@PersonID";
                appItemCount += Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS AuditCount FROM AMS_AuditTrail a WHERE a.ChangedBy=@PersonID";
                int auditCount = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS AssignmentCount FROM AMS_AppAssignments a WHERE a.PersonID=@PersonID";
                int appAssignCount = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS ContractCount FROM AMS_Contracts c WHERE c.PrimaryClientContact=@PersonID OR c.PrimarySCContact=@PersonID";
                int contractCount = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS TemplateCount FROM AMS_Templates t WHERE t.UpdatedBy=@PersonID";
                int templateCount = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                // Workflow rows are matched on both user name forms rather than on PersonID. A
                // null name becomes the empty string, so each parameter always has a value.
                sqlQuery = "SELECT COUNT(*) AS ASProjectCount FROM wftblUserWorkflows WHERE UserName=@UserName OR UserName=@UserNameEx";
                int aSProjectCount = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery,
                    this.dbProvider.CreateParameter("@UserName", m_oPerson.UserName ?? string.Empty),
                    this.dbProvider.CreateParameter("@UserNameEx", m_oPerson.UserNameEx ?? string.Empty)));

                // The three approver counts read the same table through different columns: the
                // person as approver, the person approving on someone's behalf, and approvers the
                // person added as requester.
                sqlQuery = "SELECT COUNT(*) AS ApprovalCount FROM AMS_ApplicationItemApprover WHERE PersonID_ = @PersonID";
                int approvals = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS ApprovalOnBehalfCount FROM AMS_ApplicationItemApprover WHERE ApprovedByPersonID_ = @PersonID";
                int approvalOnBehalf = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS AddedApprovers FROM AMS_ApplicationItemApprover WHERE AddedByRequester_PersonID_ = @PersonID";
                int addedAppprover = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                sqlQuery = "SELECT COUNT(*) AS ApprovalGroupMember FROM AMS_ApplicationItemApproverMember WHERE PersonID_ = @PersonID";
                int approvergroupmember = Convert.ToInt32(this.dbProvider.ExecuteScalar(CommandType.Text, sqlQuery, this.dbProvider.CreateParameter("@PersonID", personId)));

                // Each count is added under its UserUtilization name only when it is positive. The
                // dictionary therefore holds only the kinds of records that refer to the person,
                // and it stays empty when every count is zero.
                if (
                    (appItemCount + auditCount +
                    appAssignCount + contractCount + templateCount + aSProjectCount + approvals +
                    approvalOnBehalf + addedAppprover + approvergroupmember) > 0)
                {
                    if (appItemCount > 0)
                    {
                        strPersonString.Add(UserUtilization.AppItem.ToString(), appItemCount);
                    }

                    if (auditCount > 0)
                    {
                        strPersonString.Add(UserUtilization.AuditTrail.ToString(), auditCount);
                    }

                    if (appAssignCount > 0)
                    {
                        strPersonString.Add(UserUtilization.AppAssignment.ToString(), appAssignCount);
                    }

                    if (contractCount > 0)
                    {
                        strPersonString.Add(UserUtilization.Contracts.ToString(), contractCount);
                    }

                    if (templateCount > 0)
                    {
                        strPersonString.Add(UserUtilization.Templates.ToString(), templateCount);
                    }

                    if (aSProjectCount > 0)
                    {
                        strPersonString.Add(UserUtilization.ASProject.ToString(), aSProjectCount);
                    }

                    if (approvals > 0)
                    {
                        strPersonString.Add(UserUtilization.Approvals.ToString(), approvals);
                    }

                    if (approvalOnBehalf > 0)
                    {
                        strPersonString.Add(UserUtilization.ApprovalsOnBehalf.ToString(), approvalOnBehalf);
                    }

                    if (addedAppprover > 0)
                    {
                        strPersonString.Add(UserUtilization.AddedApprovers.ToString(), addedAppprover);
                    }

                    if (approvergroupmember > 0)
                    {
                        strPersonString.Add(UserUtilization.ApprovalsGroupMember.ToString(), approvergroupmember);
                    }
                }
            }
            // The result is never null. Callers can check Count to see whether anything refers to
            // the person.
            return strPersonString;
        }

        /// <summary>
        /// Get User permissions.
        /// </summary>
        /// <param name="PersonID">The person identifier.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>List of user permissions.</returns>
        public static IEnumerable<UserPermission> GetUserPermission(ref DBProvider dbProvider, string PersonID, string searchText = null)
        {
            // A null PersonID becomes the empty string, and single quotes are doubled before the
            // value is placed inside the quoted literal of the query. searchText is passed
            // unchanged to GridQueryHelper.
            string permissionQuery = string.Format(strQuryPermission, (PersonID ?? string.Empty).Replace("'", "''"));
            return GridQueryHelper.GetGridResults<UserPermission>(dbProvider, permissionQuery, searchText);
        }
    }
}
