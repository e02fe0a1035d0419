/*
 * Links an application GUID and a workflow item GUID to a workflow project, creating the project
 * the first time the pair is seen. AddProject looks the pair up in asAMSWorkflowProjects and
 * returns the stored project ID if it is found. Otherwise it inserts a wftblUserWorkflows row,
 * copies the chosen template's tasks into wftblWorkflowTasks under the new ID and records the
 * pair. The result is -1 whenever no ID was found or created.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Security;

using AdminStudio.Data;
using AdminStudio.Global;
using AdminStudio.Web.Services;
using AdminStudio.Web.FileShare;
using AdminStudio.Web;

namespace AdminStudio.Web.Services
{
    /// <summary>
    /// WFDataAccess class inherits DataAccess
    /// </summary>
    public class WFDataAccess : DataAccess
    {
        #region Constructor/ Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public WFDataAccess()
        {

        }

        /// <summary>
        /// Destructor 
        /// </summary>
        ~WFDataAccess()
        {

        }

        #endregion Constructor/ Destructor
        #region Public Method(s)

        /// <summary>
        /// To add Project
        /// </summary>
        /// <param name="ObjProjDetails"></param>
        /// <returns></returns>
        public int AddProject(clsNewProjectDetails ObjProjDetails)
        {
            // Opened only on the create path and closed in the finally block.
            DBConnection openConnection = null;
            int nNewProjectID = -1;
            IDbTransaction dbtransaction = null;
            try
            {
                // These two parameters are reused by the mapping insert at the end, so the lookup
                // and the stored mapping use the same values.
                IDataParameter[] oleDBParamAppGUID = new IDataParameter[] { m_oDbProvider.CreateParameter("@AMSAppGUID", ObjProjDetails.AMSAppGUID), m_oDbProvider.CreateParameter("@AMSWFMjrItemGUID", ObjProjDetails.AMSWfMjrItemGUID) };
                string strSql = "SELECT ASProjectID_ FROM asAMSWorkflowProjects WHERE AMSAppGUID_ = @AMSAppGUID AND AMSWFMjrItemGUID_ = @AMSWFMjrItemGUID";
                object objPrjID = m_oDbProvider.ExecuteScalar(CommandType.Text, strSql, oleDBParamAppGUID);

                // An existing mapping skips creation entirely, and its scalar is returned as the
                // project ID.
                if (objPrjID != null)
                {
                    nNewProjectID = Convert.ToInt32(objPrjID);
                }
                else
                {
                    openConnection = m_oDbProvider.GetConnection();
                    if (openConnection.State != ConnectionState.Open)
                    {
                        openConnection.Open();
                    }
                    // A transaction is begun only when the connection has none. Otherwise
                    // dbtransaction stays null, and the commit and rollbacks below are skipped.
                    // ReadUncommitted lets reads see rows other transactions have not yet
                    // committed.
                    if (openConnection.Transaction == null)
                    {
                        dbtransaction = openConnection.BeginTransaction(IsolationLevel.ReadUncommitted);
                    }

                    strSql = "INSERT " +
                            "INTO wftblUserWorkflows " +
                            "(UserID, Name, Description, DateCreated, Children, SourcePackage, OutputDir, OutputFileName, UserName ) " +
                            "VALUES (0, @ProjectName, @ProjectDesc, @DateCreated, @Children, @SrcPkg, @OutputDir, @OutputFileName, @UserName )";

                    IDataParameter[] oleDbParamProjDetails = new IDataParameter[8];

                    // The creation date is stored as a whole OLE Automation day number in UTC.
                    // Casting to int drops the time of day, so 100.75 becomes 100.
                    double dDateCreated = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx().ToOADate();

                    oleDbParamProjDetails[0] = m_oDbProvider.CreateParameter("@ProjectName", ObjProjDetails.ProjectName);
                    oleDbParamProjDetails[1] = m_oDbProvider.CreateParameter("@ProjectDesc", ObjProjDetails.ProjectDesc);
                    oleDbParamProjDetails[2] = m_oDbProvider.CreateParameter("@DateCreated", (int)dDateCreated);
                    oleDbParamProjDetails[3] = m_oDbProvider.CreateParameter("@Children", ObjProjDetails.Children);
                    oleDbParamProjDetails[4] = m_oDbProvider.CreateParameter("@SrcPkg", ObjProjDetails.SrcPackage);
                    oleDbParamProjDetails[5] = m_oDbProvider.CreateParameter("@OutputDir", ObjProjDetails.TargetDir);
                    oleDbParamProjDetails[6] = m_oDbProvider.CreateParameter("@OutputFileName", ObjProjDetails.TargetFileName);
                    oleDbParamProjDetails[7] = m_oDbProvider.CreateParameter("@UserName", ObjProjDetails.UserName);
                    object objProjID = m_oDbProvider.InsertRowinTableWithIdentityColumn(CommandType.Text, strSql, oleDbParamProjDetails);
                    // A null result takes the rollback path and leaves the return value at -1.
                    if (objProjID != null)
                    {
                        int nProjectID = Convert.ToInt32(objProjID);

                        IDataParameter oleDbParamProjID = m_oDbProvider.CreateParameter("@NewProjectID", nProjectID);
                        IDataParameter oleDbParamWorkflowID = m_oDbProvider.CreateParameter("@WorkflowID", ObjProjDetails.WorkflowID);
                        // Copies every task of template WorkflowID into the new project. TaskID is
                        // kept both as the task ID and as TemplateTaskID, and Status and
                        // DateCompleted are reset to 0.
                        strSql = "INSERT " +
                                "INTO wftblWorkflowTasks " +
                                "(WorkflowID, TaskID, Description, ParentTaskID, TaskType, ToolID, HelpFile, Arguments, Notes, Status, DateCompleted, TemplateTaskID, Children, CommandLineID ) " +
                                "SELECT @NewProjectID,  " +
                                "TaskID, " +
                                "Description, " +
                                "ParentTaskID, " +
                                "TaskType, " +
                                "ToolID, " +
                                "HelpFile, " +
                                "Arguments, " +
                                "Notes, " +
                                "0, " +
                                "0, " +
                                "TaskID, " +
                                "Children, " +
                                "CommandLineID " +
                            "FROM wftblTemplateTasks " +
                                "WHERE TemplateID = @WorkflowID";

                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, oleDbParamProjID, oleDbParamWorkflowID);

                        // The mapping row is written last, so later calls find this project
                        // instead of creating another one.
                        strSql = "INSERT INTO asAMSWorkflowProjects " +
                                " ( AMSAppGUID_, AMSWFMjrItemGUID_, ASProjectID_) VALUES (@AMSAppGUID, @AMSWFMjrItemGUID, @NewProjectID)";
                        m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSql, oleDBParamAppGUID[0], oleDBParamAppGUID[1], oleDbParamProjID);
                        if (dbtransaction != null)
                        {
                            dbtransaction.Commit();
                        }

                        // Set only after the commit succeeds, so a failed commit still returns -1.
                        nNewProjectID = nProjectID;
                    }
                    else
                    {
                        if (dbtransaction != null)
                        {
                            dbtransaction.Rollback();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Failures are not rethrown: a rollback is attempted, any error from it is
                // ignored, and -1 is returned.
                try
                {
                    if (dbtransaction != null)
                    {
                        dbtransaction.Rollback();
                    }
                }
                catch (Exception)
                {
                }
            }

            finally
            {
                // Runs on every path. The lookup-only path never opened a connection, so nothing
                // is closed there.
                if (openConnection != null)
                {
                    openConnection.Close();
                }
            }
            return nNewProjectID;
        }
        #endregion  Public Method name

        #region Private Method(s)

        #endregion Private Method(s)
    }
}
