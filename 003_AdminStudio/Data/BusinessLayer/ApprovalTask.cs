/*
 * Wraps approval-related stored procedures and queries on a DBProvider given at construction. They
 * create approval templates and template approvers, read approvers, find the approval task of an
 * application item, and update approval status by task or by approver. GetLdapPersonID maps a
 * directory reference string to a stored person, importing the directory user when none exists.
 * The properties are plain values set and read by callers, and none of the methods here reads or
 * writes them.
 */
using System;
using AdminStudio;
using AdminStudio.Web;
using System.Data;
using AMSBusinessLayer;
using AdminStudio.Mail;

namespace AdminStudio.Data.BusinessLayer
{
    public class ApprovalTask
    {
        /// <summary>
        /// Supplied by the constructor and used by every database call, so a null provider fails at
        /// the first method call.
        /// </summary>
        private DBProvider m_oDbProvider;
        private AMSEmailer ApprovalEmailer;
        #region Properties
        public string ApplicationItemID
        {
            get;
            set;
        }
        //[ApprovalTaskID..]
        public string ApprovalTaskID
        {
            get;
            set;
        }
        //[ApprovalTemplateID]
        public string ApprovalTemplateID
        {
            get;
            set;
        }
        //[AssignedPersonID]
        public string AssignedPersonID
        {
            get;
            set;
        }
        //[ApprovedPersonID]
        public string ApprovedPersonID
        {
            get;
            set;
        }
        //AssignedRoleId
        public string AssignedRoleID
        {
            get;
            set;
        }
        public bool AnyoneFromRole
        {
            get;
            set;
        }
        public int MinimumCountRequired
        {
            get;
            set;
        }
        //[ApprovalStatus]
        public ApprovalStatus ApprovalStatus
        {
            get;
            set;
        }
        //[CreatedDate]
        public DateTime CreatedDate
        {
            get;
            set;
        }
        //[ApprovedDate]
        public DateTime ApprovedDate
        {
            get;
            set;
        }
        #endregion
        public ApprovalTask(DBProvider provider)
        {
            m_oDbProvider = provider;
        }
        /// <summary>
        /// The template ID is generated here as a new GUID string and passed to the procedure, so
        /// the caller gets the key back without a second query.
        /// </summary>
        public string InsertIntoApprovalTemplate(string taskName, int type, bool allowOverride)
        {
            //---------------Insert in ApprovalTemplateID------------
            string templateId = Guid.NewGuid().ToString();
            IDataParameter TemplateId = m_oDbProvider.CreateParameter("@ApprovalTemplateID", templateId);
            IDataParameter TaskName = m_oDbProvider.CreateParameter("@TaskName", taskName);
            IDataParameter Type = m_oDbProvider.CreateParameter("@Type", type);
            IDataParameter AllowOverride = m_oDbProvider.CreateParameter("@AllowOverride", allowOverride);
            m_oDbProvider.ExecuteNonQuery(CommandType.StoredProcedure, "sp_ams_InsertApprovalTemplate", TemplateId, TaskName, Type, AllowOverride);
            return templateId;
        }
        public DataSet GetApproversByStep(string ApprovalTaskID)
        {
            IDataParameter approvalTaskID = m_oDbProvider.CreateParameter("@ApprovalTaskID", ApprovalTaskID);
            return m_oDbProvider.ExecuteDataset(CommandType.StoredProcedure, "sp_ams_GetApprovers", approvalTaskID);
        }
        /// <summary>
        /// Returns null when the procedure yields no value; otherwise returns the scalar's string
        /// form.
        /// </summary>
        public string GetApprovalTaskByApplicationItem(string ApplicationItemID)
        {
            object obj = null;
            IDataParameter applicationItemID = m_oDbProvider.CreateParameter("@ApplicationItemID", ApplicationItemID);
            obj = m_oDbProvider.ExecuteScalar(CommandType.StoredProcedure, "sp_ams_GetApprovalTaskByApplicationItem", applicationItemID);

            if (obj == null)
                return null;
            return obj.ToString();
        }
        /// <summary>
        /// Both status updates pass the status as a plain int and return whatever the provider's
        /// ExecuteNonQuery reports. This one targets a whole approval task; the next targets a
        /// single approver.
        /// </summary>
        public int UpdateStatusByApprovalTask(int ApprovalStatus, string personID, string approvalTaskID)
        {
            IDataParameter approvalTaskId = m_oDbProvider.CreateParameter("@ApprovalTaskID", approvalTaskID);
            IDataParameter personId = m_oDbProvider.CreateParameter("@PersonID", personID);
            IDataParameter status = m_oDbProvider.CreateParameter("@Status", ApprovalStatus);
            return m_oDbProvider.ExecuteNonQuery(CommandType.StoredProcedure, "dbo.sp_ams_UpdateApprovalStatus", approvalTaskId, personId, status);
        }

        public int UpdateStatusByApprover(int ApprovalStatus, string personID, string ApproverID)
        {
            IDataParameter approverId = m_oDbProvider.CreateParameter("@ApproverID", ApproverID);
            IDataParameter personId = m_oDbProvider.CreateParameter("@PersonID", personID);
            IDataParameter status = m_oDbProvider.CreateParameter("@Status", ApprovalStatus);
            return m_oDbProvider.ExecuteNonQuery(CommandType.StoredProcedure, "sp_ams_UpdateApprovalStatusByApprover", approverId, personId, status);
        }

        /// <summary>
        /// Writes one template approver through the stored procedure, passing the person and role
        /// IDs exactly as given.
        /// </summary>
        public void InsertIntoApproversInTemplate(string appTemplateID, int level, string personID, string roleID)
        {
            IDataParameter approverTemplateID = m_oDbProvider.CreateParameter("@ApprovalTemplateID", appTemplateID);
            IDataParameter personId = m_oDbProvider.CreateParameter("@PersonID", personID);
            IDataParameter roleId = m_oDbProvider.CreateParameter("@RoleID", roleID);

            m_oDbProvider.ExecuteNonQuery(CommandType.StoredProcedure, "sp_ams_InsertIntoApproverInTemplate", approverTemplateID, personId, roleId);

        }
        /// <summary>
        /// Expects a '~'-separated string whose first part is a distinguished name. If a stored
        /// person has that name, that person ID is returned. Otherwise the second part names the
        /// directory service used to read the account name. The third part goes to
        /// AutoImportLDAPUser in the position where the approval manager passes a company ID, so
        /// the import path needs all three parts.
        /// </summary>
        public string GetLdapPersonID(string personID)
        {
            string PersonID = personID;
            string DNStr = null;
            string[] sArray = PersonID.Split("~".ToCharArray());
            DNStr = "SELECT personID from AMS_Person where DistinguishedName=@DistinguishedName";
            IDataParameter distinguishedName = m_oDbProvider.CreateParameter("@DistinguishedName", sArray[0]);
            object objDN = m_oDbProvider.ExecuteScalar(CommandType.Text, DNStr, distinguishedName);
            // A missing row becomes an empty string, which triggers the import below.
            if (objDN == null)
            {
                PersonID = "";
            }
            else
            {
                PersonID = objDN.ToString();
            }

            if (PersonID == "")
            {
                   LdapUtil lu = new LdapUtil(new DirectoryServiceConnection(m_oDbProvider, sArray[1]));
                   string sn = lu.GetUserName(sArray[0]);
                   // The import runs as the session's logged-in person, and its return value is
                   // returned as the person ID.
                   PersonID = Person.AutoImportLDAPUser(m_oDbProvider, SessionManager.LoggedPersonID, sArray[2], sn, sArray[0], sArray[1]);

            }
            return PersonID;
        }
        
        /// <summary>
        /// Returns the template's approvers as a DataSet straight from the stored procedure.
        /// </summary>
        public DataSet GetApproversInTemplate(string approvalTemplateID)
        {
            IDataParameter _approvalTemplateID = m_oDbProvider.CreateParameter("@ApprovalTemplateID", approvalTemplateID);
            return m_oDbProvider.ExecuteDataset(CommandType.StoredProcedure, "sp_ams_GetApproversInTemplateByApprovalTemplateID", _approvalTemplateID);
        }

    }
}
