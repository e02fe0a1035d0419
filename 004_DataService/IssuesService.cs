/*
 * Handles issues raised against applications: listing them, loading one for editing, checking for
 * duplicates, creating new issues and replies, closing issue threads and counting issues. Creation
 * goes through the Issue business object. A reply marks the issue it answers as denied and copies
 * its workflow position, while a new issue takes the application's current workflow items. Closing
 * loads the application's data set, then walks from the chosen issue down through every issue
 * whose OriginalIssueID points at it, updating both the data set and the database. Lookups build
 * SQL text with single quotes doubled; the close update uses parameters.
 */
using AdminStudio.Data;
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using AdminStudio.Trace;
using AMSBusinessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WFM.Data.ViewModels;
using System.Web.Mvc;
using System.Web;
using DataService.PersistenceHelper;

namespace WFM.DataService
{
    public class IssuesService : LogicServiceBase<IIssuesService>, IIssuesService
    {
        /// <summary>
        /// Edit query for one issue, with {0} as the issue id. Only applications of type 1 or 2
        /// match, and the inner joins drop any issue whose creator, owner or application status row
        /// is missing.
        /// </summary>
        private string strQryEditIssue = "SELECT P.UserName, A.ApplicationID,A.ApplicationLName, I.IssueType, I.CreateDate, I.CreatedBy, I.IssueText, I.IssueAbstract, I.IssueID," +
                             "I.OriginalIssueID, I.ApplicationID, I.Status, A.ApplicationType, u.ServerFilePath,I.DueDate,I.PersonID,P1.UserName Owner ,A.CurrentWFMajorItemID"
                             + ",A.CurrentWFMinorItemID,ContractID,TotalIssues,NewIssues " +
                             " FROM AMS_Issues I " +
                             " INNER JOIN AMS_Application A ON I.ApplicationID = A.ApplicationID " +
                             " INNER JOIN AMS_Person P ON I.CreatedBy = P.PersonID " +
                             " INNER JOIN AMS_PERSON P1 ON I.PersonID = P1.PersonID " +
                             " INNER JOIN AMS_ApplicationStatus AST ON A.AppStatusID = AST.StatusID " +
                             " LEFT OUTER JOIN AMS_UploadedFiles u ON I.UploadedFileID = u.FileID " +
                             " WHERE (A.ApplicationType = 1 OR A.ApplicationType = 2) " +
                          " AND I.IssueId='{0}'";
        /// <summary>
        /// Never reassigned, so in Save the issue type "1" always becomes Question.
        /// </summary>
        private string strCaller = "servicer";

        public IEnumerable<IssuesList> GetAllIssues(int issueType, bool isShowData,
            string companyId, string personId, string searchText = null, string applicationId = null)
        {
            // Delegates all filtering, including searchText and applicationId, to IssuesHelper.
            return IssuesHelper.GetAllIssues(dbProvider,issueType, isShowData,companyId, personId, searchText, applicationId);

        }


        public IssueEdit GetIssueForEdit(string issueId)
        {
            IssueEdit issueEdit = new IssueEdit();


            // A null or empty id returns an empty model.
            if (string.IsNullOrEmpty(issueId)) return issueEdit;


            string sqlGetApp = string.Format(strQryEditIssue, issueId.Replace("'", "''"));

           issueEdit = RelationFactory.GetObjectResults<IssueEdit>(dbProvider, typeof(IssueEdit), sqlGetApp);

            // Adds whether the creator belongs to a service company.
            issueEdit.IsCreaterAServicerUser = IsCreatorAServicer(issueEdit.CreatedBy.ToString());

            return issueEdit;




        }

        /// <summary>
        /// True only when the person's company row has a positive IsServiceCompany; no row, or a
        /// NULL value, gives false.
        /// </summary>
        private bool IsCreatorAServicer(string createdBy)
        {
            bool isServiceCompany = false;
            string sqlQry = " SELECT CMP.IsServiceCompany FROM AMS_Company CMP WITH(NOLOCK) INNER JOIN "  +
                            " AMS_Person PER ON PER.CompanyID = CMP.CompanyID WHERE PER.PersonID = '{0}'";
            sqlQry = string.Format(sqlQry, (createdBy ?? string.Empty).Replace("'", "''"));
            object scalarValue = dbProvider.ExecuteScalar(CommandType.Text, sqlQry);
            if (scalarValue != null && scalarValue != DBNull.Value )
            {
                if(Convert.ToInt32(scalarValue) > 0)
                { 
                    isServiceCompany = true;
                }
            }
           return isServiceCompany;
        }

        public bool CheckForDuplicateIssue(string issueAbstract, string applicationid)
        {
            bool isDuplicateIssue = false;

            // Only root issues count. Replies carry a non-zero OriginalIssueID, so a reply with
            // the same abstract is not a duplicate.
            string sqlQry = string.Format("select count(*) from AMS_Issues where IssueAbstract ='{0}' and ApplicationID ='{1}' and OriginalIssueID ='00000000-0000-0000-0000-000000000000'"
            ,(issueAbstract ?? string.Empty).Replace("'", "''"), (applicationid ?? string.Empty).Replace("'", "''"));
            object scalarValue = dbProvider.ExecuteScalar(CommandType.Text, sqlQry);
            if (scalarValue != null && scalarValue != DBNull.Value)
            {
                if (Convert.ToInt32(scalarValue) > 0)
                {
                    isDuplicateIssue = true;
                }
            }
            return isDuplicateIssue;
        }

        /// <summary>
        /// Builds the company, role and user choices for assigning an issue on the application with
        /// this id. Roles and users are always loaded for the project's servicer company; an empty
        /// id leaves that company id as an empty string.
        /// </summary>
        public IssuesAssignContracts GetAssignContracts(string id)
        {

            IssuesAssignContracts issuesAssignContracts = new IssuesAssignContracts();

            string selectedcomapanyId=string.Empty; 

            // Get Data using Application Id
            if (!string.IsNullOrEmpty(id))
            { 
            var application = new AMSBusinessLayer.Application(dbProvider, id);

            if (application == null)
                return issuesAssignContracts;

     
            Project project = new Project(dbProvider, application.ProjectID);

            selectedcomapanyId = project.ServicerCompany.CompanyID;

           var projectId = project.ProjectID.ToString();

           // With no project id, only the servicer company is offered. Otherwise the project id is
           // used as a contract id to find the customer. The customer's servicer company is listed
           // first unless the customer is itself a service company, and the customer follows.
           if(projectId == string.Empty)
           { 

             Company cm = Company.GetInstance(dbProvider, selectedcomapanyId);
             issuesAssignContracts.CompaniesList.Add(new SelectListItem() { Text = cm.CompanyName, Value = cm.CompanyID });
           }
           else if (!String.IsNullOrEmpty(project.ProjectID))
           { 
                Contract c = Contract.GetInstance(dbProvider, project.ProjectID.ToString());
                AMSBusinessLayer.Company Customer = new Company(dbProvider, c.CompanyID);
                AMSBusinessLayer.Company ServiceProvider = new Company(dbProvider, Customer.ServicerCompanyID);
            

              if (Customer != null)
              {
                if (!Customer.IsServiceCompany)
                {
                    issuesAssignContracts.CompaniesList.Add(new SelectListItem() { Text = ServiceProvider.CompanyName, Value = ServiceProvider.CompanyID });
                }
                issuesAssignContracts.CompaniesList.Add(new SelectListItem() { Text = Customer.CompanyName, Value = Customer.CompanyID });
               
              }
          
            }
                
            }


            // Get Roles
            ProjectService projectService = new ProjectService();
            // Users are loaded only for the first role returned, with an empty filter.
            issuesAssignContracts.RolesList = projectService.LoadRolesForCompany(selectedcomapanyId);

            // Get Users
            if (issuesAssignContracts.RolesList.Count() > 0)
                issuesAssignContracts.usersModel = projectService.GetUserAccountsByRoles(selectedcomapanyId, issuesAssignContracts.RolesList.FirstOrDefault().Value, "", true);

            return issuesAssignContracts;
        }


        private DataSet GetCustomerInfo(string strAppID, int AppType)
        {
            return AMS_FUNCTION.GetRightAppSet(strAppID, AppType);
        }


        /// <summary>
        /// Shifts a stored date into the user's zone using CurrentUser.ClientOffset; an empty date
        /// or a missing offset returns the date unchanged.
        /// </summary>
        private string GetLocalDateTime(string date)
        {
            if (!string.IsNullOrEmpty(date) && CurrentUser.ClientOffset != null)
            {
                return AdminStudio.Data.DateTimeHelper.GetLocalDateTime(date, Convert.ToInt32(CurrentUser.ClientOffset), AdminStudio.Data.DateTimeHelper.WMDateTime.DateTimeISO);
            }
            else
            {
                return date;
            }
        }

        /// <summary>
        /// Creates an issue or a reply from the edit model on behalf of personId; CreateIssue
        /// returns the new id through issueId.
        /// </summary>
        public bool Save(IssueEdit issueEdit, string personId, ref string issueId)
        {
            Issue cIssue = new Issue(dbProvider, personId);

            if (issueEdit.DueDate.HasValue)
            {
               var cDate = Convert.ToDateTime(issueEdit.DueDate);

  var ts = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx();
              // The due date is set to the last second of the chosen day, then shifted by
              // DateTime.Now minus the helper's universal time. Example: a due day at 00:00
              // becomes 23:59:59; if Now is two hours ahead of that universal value, it ends as
              // 01:59:59 the next day.
              cIssue.DueDate = cDate.Add(TimeSpan.Parse("23:59:59")).Add(DateTime.Now - ts);
            }
            else
            {
                // DateTime.MinValue stands for no due date.
                cIssue.DueDate = DateTime.MinValue;
            }

            cIssue.ApplicationID = dbProvider.ConvertExistingID(issueEdit.ApplicationID.ToString()).ToString();

            cIssue.CreateDate = DateTime.Now;
            cIssue.Abstract = issueEdit.IssueAbstract;
            cIssue.CreatedBy = dbProvider.ConvertExistingID(personId).ToString();
          
            if (String.IsNullOrEmpty(issueEdit.PersonId))
            { 
                // No assignee is stored as the provider's zero GUID.
                cIssue.PersonID = dbProvider.GetZeroGuid().ToString();
            }
           else
            {
                cIssue.PersonID = issueEdit.PersonId.ToString();
            }

            cIssue.IssueStatus = AMS_ENUM.IssueStatus.RequestIssue_Pending;
            cIssue.Text = issueEdit.IssueText;
            cIssue.OriginalIssueID = dbProvider.ConvertExistingID(issueEdit.IssueID.ToString()).ToString();

            cIssue.ClosedBy = dbProvider.GetZeroGuid().ToString();

            // Reply path: the reply's text comes from Response, and the answered issue is set to
            // RequestIssue_Denied before the reply is created.
            if (!issueEdit.IsNew)
            {
                cIssue.IssueType = AMS_ENUM.IssueType.Reply;
               // Writing the enum name back means the switch below matches no case, so the type
               // stays Reply.
               issueEdit.IssueType =  cIssue.IssueType.ToString();
                cIssue.Text = issueEdit.Response;

                // Old item change status to parent
                Issues iItem = Issues.GetInstance(dbProvider, issueEdit.IssueID.ToString());

                if (iItem != null)
                {
                    iItem.Status = Convert.ToInt32(AMS_ENUM.IssueStatus.RequestIssue_Denied);
                    iItem.Update();
                }
                cIssue.WFMajorItemID = issueEdit.CurrentWFMajorItemID.ToString();
                cIssue.WFMinorItemID = issueEdit.CurrentWFMinorItemID.ToString();

            }
            else
            {
                // New issue: the workflow position comes from the application's current row. This
                // indexes dataRows[0], so the application must be found.
                DataRow[] dataRows = GetCustomerInfo(issueEdit.ApplicationID, 2).Tables["AMS_Application"].Select("ApplicationID = '" + issueEdit.ApplicationID + "'");
                cIssue.WFMajorItemID = dataRows[0]["CurrentWFMajorItemID"].ToString();
                cIssue.WFMinorItemID = dataRows[0]["CurrentWFMinorItemID"].ToString();
            }

            // Maps the form's issue type codes; any other value keeps the type already set.
            switch (issueEdit.IssueType)
            {
                case "1":
                    if (!strCaller.Equals("servicer"))
                        cIssue.IssueType = AMS_ENUM.IssueType.Approval;
                    else
                        cIssue.IssueType = AMS_ENUM.IssueType.Question;
                    break;
                case "2":
                    cIssue.IssueType = AMS_ENUM.IssueType.Problem;
                    break;
                case "3":
                                            cIssue.IssueType = AMS_ENUM.IssueType.Enhancement;
                    break;
                default:
                    break;
            }
            if (!cIssue.CreateIssue(ref issueId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the issue and every descendant reply, and always returns true. WFIterationCount
        /// is read from the application row when exactly one row matches; otherwise it is 0.
        /// </summary>
        public bool CloseIssue(string issueID,string applicationId)
        {
            int iICount;

            DataSet dsApp = GetCustomerInfo(applicationId);
            DataRow[] dataRows = dsApp.Tables["AMS_Application"].Select("ApplicationID = '" + applicationId + "'");
             if (dataRows.Length == 1)
            {
                iICount = Convert.ToInt32(dataRows[0]["WFIterationCount"].ToString());
            }
          else
            {
                iICount = 0;
            }
           bool CloseDownward = true;

            CloseIssuebyApp(dsApp, issueID, iICount, CloseDownward);

            return true;
        }


        /// <summary>
        /// Recursive close; an empty Status is treated as 0. An issue already at RESOLVLED is not
        /// rewritten, but its children are still visited.
        /// </summary>
        private void CloseIssuebyApp(DataSet dsApp, string strCurIssueID, int nICount, bool bCloseDownward)
        {
            // ID conversion and the zero GUID come from the provider kept in the session, so this
            // needs a live HTTP session that holds "DbProvider".
            var data = HttpContext.Current.Session["DbProvider"] as AdminStudio.Data.DBProvider;
            string strCurAppID = dsApp.Tables["AMS_Application"].Rows[0]["ApplicationID"].ToString();

            DataRow[] drIssueRows = dsApp.Tables["AMS_Issues"].Select("IssueID = '" + strCurIssueID + "'");
            if (drIssueRows.Length > 0)
            {
                object obStatus = drIssueRows[0]["Status"].ToString();
                int status;
                if (obStatus.ToString().Equals(""))
                    status = 0;
                else
                    status = Convert.ToInt32(obStatus.ToString());

                if (status != Convert.ToInt32(AMS_ENUM.IssueStatus.RESOLVLED))
                {
                    drIssueRows[0]["Status"] = AMS_ENUM.IssueStatus.RESOLVLED;

                    DateTime closeDate = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx();
                    object closedBy = data.ConvertExistingID(this.CurrentUser.PersonID);
                    
                    drIssueRows[0]["CloseDate"] = closeDate;
                    drIssueRows[0]["ClosedBy"] = closedBy;

                    DBCloseIssue(strCurIssueID, closeDate, closedBy);

                    // An issue still unread, meaning ReadBy is the zero GUID, was counted in
                    // NewIssues. The application's in-memory count therefore drops by one, clamped
                    // at zero: 3 becomes 2 and 0 stays 0.
                    if (AMS_FUNCTION.ToGuidString(drIssueRows[0]["ReadBy"], data) ==
                        Convert.ToString(data.GetZeroGuid()))
                    {
                        DataRow[] appRows = dsApp.Tables["AMS_Application"].Select("ApplicationID = '" + strCurAppID + "'");
                        int newI = Convert.ToInt32(appRows[0]["NewIssues"]);
                        appRows[0]["NewIssues"] = ((newI - 1) < 0) ? 0 : ((newI - 1));
                    }
                }
                if (bCloseDownward)
                {
                    // Children are the issues whose OriginalIssueID is this id. Each is closed the
                    // same way, so a whole thread closes from its root down.
                    DataRow[] drChildRows = dsApp.Tables["AMS_Issues"].Select("OriginalIssueID = '" + strCurIssueID + "'");
                    foreach (DataRow row in drChildRows)
                    {
                        string strQry2 = row["IssueID"].ToString();
                        CloseIssuebyApp(dsApp, strQry2, nICount, bCloseDownward);
                    }
                }
            }
        }

        private void DBCloseIssue(string issueID, DateTime closeDate, object closedBy)
        {
            var dataParameters = new IDataParameter[4];
            dataParameters[0] = this.dbProvider.CreateParameter("@IssueID", issueID);
            dataParameters[1] = this.dbProvider.CreateParameter("@Status", Convert.ToInt32(AMS_ENUM.IssueStatus.RESOLVLED));
            dataParameters[2] = this.dbProvider.CreateParameter("@CloseDate", closeDate);
            dataParameters[3] = this.dbProvider.CreateParameter("@ClosedBy", closedBy);
            // The values are passed as parameters, so they need no quoting.
            string strQry = "UPDATE AMS_Issues SET Status=@Status, CloseDate=@CloseDate, ClosedBy=@ClosedBy WHERE IssueID=@IssueID";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, strQry, dataParameters);
        }


        private DataSet GetCustomerInfo(string strAppID)
        {
            // CloseIssue uses this overload with the application-data set type; Save uses the
            // other overload with type 2.
            return AMS_FUNCTION.GetRightAppSet(strAppID, Convert.ToInt32(AMS_ENUM.GetRightSetType.GetApplicationData));
        }

        public int GetIssueCount(string id,bool getIssuesCountForWFs)
        {
            int count = 0;
            string where = string.Empty;

            // The column name comes only from these two literals. The id is the value compared
            // against it: an application id or a creator's person id.
            if (getIssuesCountForWFs)
                where = "ApplicationID";
            else
                where = "CreatedBy";

            string strQry = " SELECT COUNT(IssueId) FROM Ams_Issues WHERE {0} = '{1}'";
            strQry = string.Format(strQry, where, (id ?? string.Empty).Replace("'", "''"));
            object scalarValue = dbProvider.ExecuteScalar(CommandType.Text, strQry);
            if (scalarValue != null && scalarValue != DBNull.Value)
                count = Convert.ToInt32(scalarValue);
            return count;

        }
    }
}
