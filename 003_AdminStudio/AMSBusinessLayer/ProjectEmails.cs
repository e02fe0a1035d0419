/*
 * Holds one notification subscriber of a project, identified by a role, a person or group, or an
 * external address, plus five on/off event flags, and saves it to AMS_ProjectEmails. Update first
 * checks that the ID fields required for the subscriber type are set. It then deletes the
 * subscriber's existing row for the project and, when any flag is on, inserts one row whose
 * EventType packs the flags into a bit mask. That mask is the value
 * Project.GetNotificationEmailAddresses tests with a bitwise AND. Each Update that passes the
 * check ends by trying to write an audit trail entry under the logged person.
 */
using System;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{
    [Serializable]
    public class ProjectEmail
    {
        /// <summary>
        /// Taken from the provider in the constructor and used only to log a missing logged person.
        /// </summary>
        private AdminStudio.Trace.TraceLog m_oTraceLog;
        private DBProvider m_oDBProvider;

        private string m_strRoleID;
        private string m_strRoleName;
        private string m_customEmail;
        private string m_customEmailID;
        private string m_PersonID;
        private string m_PersonEmail;

        private bool m_bNotifyOnAppSubmission;
        private bool m_bNotifyOnIssueSubmission;
        private bool m_bNotifyOnIssueRespond;
        private bool m_bNotifyOnAppStatusChanged;
        private bool m_bNotifyOnSLABroken;

        private GlobalSubscriberType m_SubscriberType;
        /// <summary>
        /// Person recorded in the audit trail; when it is empty, no audit entry is written.
        /// </summary>
        private string _loggedPersonID = string.Empty;

        public ProjectEmail(DBProvider Provider, GlobalSubscriberType SubscriberType, string loggedPersonID)
        {
            m_oDBProvider = Provider;
            m_oTraceLog = m_oDBProvider.GetTraceObject();
            this.SubscriberType = SubscriberType;
            this._loggedPersonID = loggedPersonID;
        }

        public GlobalSubscriberType SubscriberType
        {
            get
            {
                return m_SubscriberType;
            }
            set
            {
                m_SubscriberType = value;
            }
        }

        public string CustomEmail
        {
            get
            {
                return m_customEmail;
            }
            set
            {
                m_customEmail = value;
            }
        }

        /// <summary>
        /// ID of the AMS_EmailRepository row; Update stores this, not CustomEmail.
        /// </summary>
        public string CustomEmailID
        {
            get
            {
                return m_customEmailID;
            }
            set
            {
                m_customEmailID = value;
            }
        }

        public string RoleID
        {
            get
            {
                return m_strRoleID;
            }
            set
            {
                m_strRoleID = value;
            }
        }

        /// <summary>
        /// RoleName is only checked for null before an update; it is never written.
        /// </summary>
        public string RoleName
        {
            get
            {
                return m_strRoleName;
            }
            set
            {
                m_strRoleName = value;
            }
        }

        public string PersonID
        {
            get
            {
                return m_PersonID;
            }
            set
            {
                m_PersonID = value;
            }
        }

        public string PersonEmail
        {
            get
            {
                return m_PersonEmail;
            }
            set
            {
                m_PersonEmail = value;
            }
        }

        /// <summary>
        /// Each flag is one bit of the stored EventType; GetEventType gives the values.
        /// </summary>
        public bool NotifyOnAppSubmission
        {
            get { return m_bNotifyOnAppSubmission; }
            set { m_bNotifyOnAppSubmission = value; }
        }

        public bool NotifyOnIssueSubmission
        {
            get { return m_bNotifyOnIssueSubmission; }
            set { m_bNotifyOnIssueSubmission = value; }
        }

        public bool NotifyOnIssueRespond
        {
            get { return m_bNotifyOnIssueRespond; }
            set { m_bNotifyOnIssueRespond = value; }
        }

        public bool NotifyOnAppStatusChanged
        {
            get { return m_bNotifyOnAppStatusChanged; }
            set { m_bNotifyOnAppStatusChanged = value; }
        }

        public bool NotifyOnSLABroken
        {
            get { return m_bNotifyOnSLABroken; }
            set { m_bNotifyOnSLABroken = value; }
        }

        public int Update(string strProjID)
        {
            // 0 means saved; -1 means the required IDs were missing, the type is unknown, or a
            // database call threw.
            int nStatus = -1;
            string strDeleteQry = null;
            string strInsertQry = null;
            string emailKey = string.Empty;
            string emailTable = string.Empty;
            string emailPKField = string.Empty;
            string emailAction = string.Empty;
            if (false == CheckUpdatePossible(this.SubscriberType))
            {
                return -1;
            }

            // The connection opens before the type switch, so the default case's early return
            // still passes through finally, which closes it.
            DBConnection connection = m_oDBProvider.GetConnection();
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
            System.Data.IDbTransaction transaction = connection.BeginTransaction();

            int iEventType = GetEventType();

            try
            {
                // Chooses the subscriber column and the audit target by type; persons and groups
                // share PersonID_ and AMS_Person.
                switch (SubscriberType)
                {
                    case(GlobalSubscriberType.gstRole):
                        strDeleteQry = "DELETE from AMS_ProjectEmails WHERE RoleID_ =@SubscriberID AND ContractID_ = @ContractID";
                        strInsertQry = "INSERT INTO AMS_ProjectEmails (ContractID_, RoleID_, EventType) VALUES (@ContractID,@SubscriberID,@EventType )";
                        emailKey = RoleID;
                        emailTable = "AMS_Roles";
                        emailPKField = "RoleID";
                        break;
                    case(GlobalSubscriberType.gstExternal):
                        strDeleteQry = "DELETE from AMS_ProjectEmails WHERE ExternalEmailId =@SubscriberID AND ContractID_ = @ContractID";
                        strInsertQry = "INSERT INTO AMS_ProjectEmails (ContractID_, ExternalEmailID, EventType) VALUES (@ContractID,@SubscriberID,@EventType )";
                        emailKey = CustomEmailID;
                        emailTable = "AMS_EmailRepository";
                        emailPKField = "ExternalEmailId";
                        break;
                    case(GlobalSubscriberType.gstPerson):
                    case(GlobalSubscriberType.gstGroup):
                        strDeleteQry = "DELETE from AMS_ProjectEmails WHERE PersonID_ =@SubscriberID AND ContractID_ = @ContractID";
                        strInsertQry = "INSERT INTO AMS_ProjectEmails (ContractID_, PersonID_, EventType) VALUES (@ContractID,@SubscriberID,@EventType )";
                        emailKey = PersonID;
                        emailTable = "AMS_Person";
                        emailPKField = "PersonID";
                        break;
                    default:
                        return -1;
                }                
                // The delete always runs, so a flag change replaces the row rather than adding a
                // second one; a null key or project ID is sent as an empty string.
                this.m_oDBProvider.ExecuteNonQuery(System.Data.CommandType.Text, strDeleteQry, new System.Data.IDataParameter[]
                {
                    m_oDBProvider.CreateParameter("@SubscriberID", (object)emailKey ?? string.Empty),
                    m_oDBProvider.CreateParameter("@ContractID", (object)strProjID ?? string.Empty)
                });
                emailAction = "Removed from project email notification";
                
                // With every flag off the mask is 0 and no row is inserted, which leaves the
                // subscriber unsubscribed from the project.
                if(iEventType > 0)
                {
                    m_oDBProvider.ExecuteNonQuery(System.Data.CommandType.Text, strInsertQry, new System.Data.IDataParameter[]
                    {
                        m_oDBProvider.CreateParameter("@ContractID", (object)strProjID ?? string.Empty),
                        m_oDBProvider.CreateParameter("@SubscriberID", (object)emailKey ?? string.Empty),
                        m_oDBProvider.CreateParameter("@EventType", iEventType)
                    });
                    emailAction = "Added/Changed from project email notification";
                }
                transaction.Commit();
                nStatus = 0;
            }
            catch (Exception)
            {
                // The exception ends here after the rollback; callers see only -1.
                if(transaction != null)
                {
                    transaction.Rollback();
                }
            }
            finally
            {
                if ((connection != null))
                {
                    connection.Close();
                }
                // The audit entry is attempted after a failure too, and emailAction records the
                // last step reached: empty if the delete threw, the removal text if the insert
                // threw.
                this.AddAuditTrail(emailKey, emailTable, emailPKField, emailAction);
            }
            return nStatus;
        }

        /// <summary>
        /// Requires the IDs Update will use, plus RoleName for roles and CustomEmail for external
        /// addresses; any other type passes here and is rejected by the switch in Update.
        /// </summary>
        private bool CheckUpdatePossible(GlobalSubscriberType SubscriberType)
        {	
            switch (SubscriberType)
            {
                case(GlobalSubscriberType.gstRole):
                    if(RoleID == null || RoleName == null)
                        return false;
                    break;
                case (GlobalSubscriberType.gstPerson):
                case (GlobalSubscriberType.gstGroup):
                    if(PersonID == null)
                        return false;
                    break;
                case (GlobalSubscriberType.gstExternal):
                    if(CustomEmail == null || CustomEmailID == null)
                        return false;
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Packs the flags into a bit mask: status changed 1, request submission 2, issue response
        /// 4, issue submission 8, SLA broken 16. For example, submission plus SLA broken gives 2 +
        /// 16 = 18, and all five give 31.
        /// </summary>
        private int GetEventType()
        {
            int iEventType = 0;
            if(NotifyOnAppStatusChanged)
                iEventType++;
            if(NotifyOnAppSubmission)
                iEventType += 2;
            if(NotifyOnIssueRespond)
                iEventType = iEventType + 4;
            if(NotifyOnIssueSubmission)
                iEventType = iEventType + 8;
            if(NotifyOnSLABroken)
                iEventType = iEventType + 16;

            return iEventType;
        }

        private void AddAuditTrail(string primaryKey, string tableName, string pkFieldName, string action)
        {
            // Without a logged person the entry is skipped and only an error is logged.
            if (this._loggedPersonID.Length == 0)
            {
                m_oTraceLog.LogError("ProjectEmail::AddAuditTrail : Cannot add Audit Trail. LoggedUser is NULL");
                return;
            }
            AMSBusinessLayer.AuditTrail auditTrail =
                new AuditTrail(m_oDBProvider, AuditTypeCode.FielsChanged, primaryKey, primaryKey, this._loggedPersonID);
            auditTrail.AuditField = pkFieldName;
            auditTrail.AuditTable = tableName;
            auditTrail.Comment = action;
            auditTrail.Update(true);
        }
    }
}
