using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using AdminStudio.Data;
using DataModel = WFM.Data;
using WFM.Data;
using WFM.DARIntegration;
using AdminStudio.Data.RelationalObjects;

namespace WFM.DataService
{
    /// <summary>
    /// The Workflow Status Service is exposed to WCF service and the Controllers through the DataService.
    /// </summary>
    public class WorkflowStatusService : LogicServiceBase<IWorkflowStatusService>, IWorkflowStatusService
    {
        // Sql query to select workflow statuses
        private const string sqlGetWorkflowStatus = "select statusid as StatusId, status_text as StatusName," +
         "case IsActive when 1 then 'Active' else 'Inactive' end Status,IsActive from ams_applicationstatus";

        /// <summary>
        /// The id sits between quotes in this query, so Edit doubles any single quote in it before
        /// formatting.
        /// </summary>
        private string sqlEditWorkflowStatus = "select statusid as StatusId, status_text as StatusName,IsActive,IsSystem,Description from ams_applicationstatus WHERE statusid='{0}'";

        /// <summary>
        /// Placeholders are {0} name, {1} the IsActive value and {2} description; rows added here
        /// always get IsSystem 0.
        /// </summary>
        string sqlInsertWorkflowStatus = "INSERT INTO AMS_ApplicationStatus(Status_Text,IsActive,IsSystem,Description) VALUES (N'{0}', '{1}', 0,N'{2}')";

        private string sqlUpdateWorkflowStatus = "update AMS_ApplicationStatus set Status_Text=N'{0}', isActive='{1}', Description=N'{2}' where StatusId='{3}'";

        /// <summary>
        /// Any count above zero marks the name as already taken.
        /// </summary>
        string sqlWorkflowStatusCount = "SELECT count(*) FROM ams_applicationstatus WHERE status_text = '{0}'";

        /// <summary>
        /// To get the list of status
        /// </summary>
        public IEnumerable<WFM.Data.ViewModels.WorkflowStatusList> GetWorkflowStatus()
        {
            // The query turns IsActive into "Active" or "Inactive" text for the Status column and
            // also returns the raw IsActive value.
            return GetGridResults<WFM.Data.ViewModels.WorkflowStatusList>(sqlGetWorkflowStatus);
        }

        /// <summary>
        /// To edit the Status
        /// </summary>
        /// <param name="statusId"></param>
        public WFM.Data.ViewModels.WorkflowStatusEdit Edit(string statusId)
        {
            WFM.Data.ViewModels.WorkflowStatusEdit workflowStatus = new Data.ViewModels.WorkflowStatusEdit();
            // A null or empty id means a new status. StatusId -1 is the marker Save uses to choose
            // an insert, and Status 1 preselects active.
            if (string.IsNullOrEmpty(statusId))
            {
                workflowStatus.StatusId = -1;
                workflowStatus.Status = 1;
                return workflowStatus;
            }

            string sql = string.Format(sqlEditWorkflowStatus, EscapeSqlLiteral(statusId));
            workflowStatus = RelationFactory.GetObjectResults<WFM.Data.ViewModels.WorkflowStatusEdit>(dbProvider, typeof(WFM.Data.ViewModels.WorkflowStatusEdit), sql);
            return workflowStatus;
        }

        /// <summary>
        /// To save the record
        /// </summary>
        /// <param name="workflowStatusEdit"></param>
        public bool Save(WFM.Data.ViewModels.WorkflowStatusEdit workflowStatusEdit)
        {
            bool isDuplicate = false;
            // -1 comes from Edit for a new record; any other id updates that row.
            if (workflowStatusEdit.StatusId == -1)
            {
                isDuplicate = addRecords(workflowStatusEdit);
            }
            else
            {
                isDuplicate = updateRecords(workflowStatusEdit);
            }

            // True means the row was inserted or updated; false means the name already exists and
            // nothing was written.
            return isDuplicate;
        }

        /// <summary>
        /// To delete the status and move its applications to the replacement status
        /// </summary>
        /// <param name="workflowStatusEdit"></param>
        public bool Delete(WFM.Data.ViewModels.WorkflowStatusEdit workflowStatusEdit)
        {
            DeleteRecords(workflowStatusEdit);
            return true;
        }

        /// <summary>
        /// To add a row in to the database by checking for duplicate name.
        /// </summary>
        /// <param name="workflowStatusEdit"></param>
        private bool addRecords(WFM.Data.ViewModels.WorkflowStatusEdit workflowStatusEdit)
        {
            bool isExists = CheckDuplicateName(workflowStatusEdit.StatusName);

            if (!isExists)
            {
                // Status is written as the IsActive value.
                string sql = string.Format(sqlInsertWorkflowStatus, EscapeSqlLiteral(workflowStatusEdit.StatusName), workflowStatusEdit.Status,
                    EscapeSqlLiteral(workflowStatusEdit.Description));
                dbProvider.ExecuteNonQuery(CommandType.Text, sql);

                return true;
            }

            return false;
        }

        /// <summary>
        /// To update a row in to the database by checking for duplicate name.
        /// </summary>
        /// <param name="workflowStatusEdit"></param>
        private bool updateRecords(WFM.Data.ViewModels.WorkflowStatusEdit workflowStatusEdit)
        {
            bool isDupName = false;
            // An unchanged name skips the check, because the row's own name would otherwise count
            // as a duplicate of itself.
            if (workflowStatusEdit.StatusName.Equals(workflowStatusEdit.OldStatusName))
            {
                isDupName = false;
            }
            else
            {
                isDupName = CheckDuplicateName(workflowStatusEdit.StatusName);
            }

            if (!isDupName)
            {
                string sql = string.Format(sqlUpdateWorkflowStatus, EscapeSqlLiteral(workflowStatusEdit.StatusName), workflowStatusEdit.Status,
                    EscapeSqlLiteral(workflowStatusEdit.Description), workflowStatusEdit.StatusId);
                dbProvider.ExecuteNonQuery(CommandType.Text, sql);

                return true;
            }

            return false;
        }

        /// <summary>
        /// To move the applications of the status to the replacement status and delete the status
        /// </summary>
        /// <param name="workflowStatusEdit"></param>
        private void DeleteRecords(WFM.Data.ViewModels.WorkflowStatusEdit workflowStatusEdit)
        {
            // Applications move to the replacement status before the status row is removed, so
            // none still point at the deleted id. Here Status carries the replacement status id,
            // not the active flag.
            string sql = "update ams_application set AppStatusID=" + workflowStatusEdit.Status + " where AppStatusID=" + workflowStatusEdit.StatusId + "";
            dbProvider.ExecuteNonQuery(CommandType.Text, sql);

            sql = "DELETE FROM AMS_ApplicationStatus WHERE StatusID = " + workflowStatusEdit.StatusId + "";
            dbProvider.ExecuteNonQuery(CommandType.Text, sql);
        }

        /// <summary>
        /// To check for the duplicate name.
        /// </summary>
        /// <param name="strStatusName"></param>
        private bool CheckDuplicateName(string strStatusName)
        {
            bool isExists = false;
            string sql = string.Format(sqlWorkflowStatusCount, EscapeSqlLiteral(strStatusName));
            // Convert.ToInt32 turns a null scalar into 0, which reads as no duplicate.
            int tmpCount = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sql));

            if (tmpCount > 0)
            {
                isExists = true;
            }

            return isExists;
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal, e.g. it's becomes
        /// it''s. Null stays null, and string.Format then writes it as empty text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
