/*
 * Offers data-access helpers to web services over the catalog and workflow tables.
 * ASDataServiceHelper holds two static data-access objects. CSDataAccess, built on DataAccess,
 * takes one provider from DbProviderFactory and runs raw SQL text through it. The static helpers
 * read the extended-attribute schema, the schema version and workflow data, register applications,
 * and create workflow projects. CreateProject parses an XML request into a clsNewProjectDetails,
 * fills missing optional fields with generated names or whitespace placeholders, and passes it to
 * WFDataHelper.AddProject. Many helpers catch exceptions and return a default such as false, -1 or
 * the version 1.0.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Xsl;
using AdminStudio.Data;
using System.ComponentModel;
using AdminStudio.Trace;
using AMSBusinessLayer;

namespace AdminStudio.Web.Services
{
    #region class clsNewProjectDetails
    /// <summary>
    /// Carries the values parsed from a new-project XML request to WFDataHelper.AddProject; every
    /// field is a string, including the numeric WorkflowID.
    /// </summary>
    public class clsNewProjectDetails
    {
        public string WorkflowID;
        public string AMSAppGUID;
        public string AMSWfMjrItemGUID;
        public string UserName;
        public string ProjectName;
        public string ProjectDesc;
        public string SrcPackage;
        public string TargetDir;
        public string TargetFileName;
        public string Children;

    }
    #endregion

    public class ASDataServiceHelper
    {
        /// <summary>
        /// Static, so every call in the application domain reuses the provider this instance's
        /// constructor fetched when the type was first used.
        /// </summary>
        private static CSDataAccess CSDataHelper = new CSDataAccess();
        private static WFDataAccess WFDataHelper = new WFDataAccess();

        public static DataSet GetEASchema()
        {
            DataSet ds = CSDataHelper.GetDataSet("SELECT Type, Name, DefaultValue, FileFilter, DefaultFileExtension, Caption, HelpText FROM cssysExtendedAttributeSchema", "EASchema");

            // An empty schema table falls back to the default schema XML under the site's
            // webservicesroot folder; MapPath needs a current HTTP request.
            if (ds.Tables[0].Rows.Count < 1)
            {
                DataSet dsDefaultSchema = new DataSet();
                dsDefaultSchema.ReadXml(HttpContext.Current.Server.MapPath("/webservicesroot/EADefaultSchema.xml"));
                return dsDefaultSchema;
            }

            return ds;
        }

        public static bool RegisterApplicationWithAS(string AppGUID, string AppName, string AppVersion, string AppDetailsXML)
        {
            return CSDataHelper.RegisterApplicationWithAS(AppGUID, AppName, AppVersion, AppDetailsXML);
        }

        public static string GetVersion()
        {
            // Stays 1.0 when the query throws or cssysSchemaInfo has no rows; otherwise it is the
            // first column of the first row.
            string strVersion = "1.0";
            try
            {
                DataSet ds = new DataSet();
                ds = CSDataHelper.GetDataSet("SELECT SchemaVersion FROM cssysSchemaInfo ", "SchemaVersion");
                if (ds.Tables[0].Rows.Count > 0)
                    strVersion = ds.Tables[0].Rows[0][0].ToString();
            }
            catch (Exception) { }
            return strVersion;
        }

        /// <summary>
        /// Installation is judged only by cssysSchemaInfo returning at least one row; any error,
        /// such as the table not existing, counts as not installed.
        /// </summary>
        public static bool IsASInstalled()
        {
            //get the version of the data

            bool bInstalled = false;
            try
            {
                DataSet ds = new DataSet();
                ds = CSDataHelper.GetDataSet("SELECT SchemaVersion FROM cssysSchemaInfo", "SchemaVersion");
                if (ds.Tables[0].Rows.Count > 0)
                    bInstalled = true;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                bInstalled = false;
            }
            return bInstalled;
        }
        public static DataSet GetWorkflowList()
        {
            return WFDataHelper.GetDataSet("SELECT * FROM wftblTemplates", "WorkflowList");
        }

        public static DataSet GetProjectList()
        {
            return WFDataHelper.GetDataSet("SELECT * FROM wftblUserWorkflows", "ProjectList");
        }
        public static DataSet GetWorkflowDetails(int WorkflowID)
        {
            DBProvider objDBProvider = WFDataHelper.GetDbProvider();
            DataSet ds = new DataSet();
            // The same parameter object is passed to all four queries below, so each one filters
            // on this WorkflowID.
            System.Data.IDataParameter param = objDBProvider.CreateParameter("@WorkflowID", WorkflowID);

            string SQL = "SELECT * FROM wftblTemplates WHERE TemplateID = @WorkflowID";
            // Copy detaches the table from the provider's DataSet, because a DataTable can belong
            // to only one DataSet before it is added to ds.
            DataTable dtTable = objDBProvider.ExecuteDataset(CommandType.Text, SQL, param).Tables[0].Copy();
            dtTable.TableName = "Templates";
            ds.Tables.Add(dtTable);
            
            SQL = "SELECT * FROM wftblTemplateTasks WHERE TemplateID = @WorkflowID";
            dtTable = objDBProvider.ExecuteDataset(CommandType.Text, SQL, param).Tables[0].Copy();
            dtTable.TableName = "TemplateTasks";
            ds.Tables.Add(dtTable);

            // Command lines are reached through the template's tasks, since they are not keyed by
            // TemplateID themselves.
            SQL = "SELECT * FROM wftblCommandLines WHERE CommandLineID IN (SELECT CommandLineID FROM wftblTemplateTasks WHERE TemplateID = @WorkflowID)";
            dtTable = objDBProvider.ExecuteDataset(CommandType.Text, SQL, param).Tables[0].Copy();
            dtTable.TableName = "CommandLines";
            ds.Tables.Add(dtTable);

            SQL = "SELECT * FROM wftblTemplateWorkflow WHERE TemplateID = @WorkflowID";
            dtTable = objDBProvider.ExecuteDataset(CommandType.Text, SQL, param).Tables[0].Copy();
            dtTable.TableName = "TemplateWorkflow";
            ds.Tables.Add(dtTable);

            return ds;
        }

        /// <summary>
        /// Returns -1 if parsing fails or anything throws; otherwise it returns the value from
        /// AddProject.
        /// </summary>
        public static int CreateProject(string NewProjectInfo)
        {
            //Generates a new project in the My Projects part of workflow using the command defined for that template

            int ProjectID = -1;
            try
            {                
                clsNewProjectDetails PrjDetails = new clsNewProjectDetails();
                if (GetNewProjectDetails(NewProjectInfo, PrjDetails) == true)
                    ProjectID = WFDataHelper.AddProject(PrjDetails);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                ProjectID = -1;
            }
            return ProjectID;
        }

        public static bool IsProjectComplete(int ProjectID)
        {
            try
            {
                DataSet ds = new DataSet();
                // Counts this project's tasks with Status 0 and yields TRUE when there are none,
                // so a project with no task rows also counts as complete; any error returns false.
                ds = WFDataHelper.GetDataSet("SELECT CASE COUNT(WorkflowID) WHEN 0 THEN 'TRUE' ELSE 'FALSE' END IsCompleted FROM wftblWorkflowTasks WHERE Status = 0 AND WorkflowID=  " + ProjectID, "IsProjectComplete");
                if (ds.Tables[0].Rows[0][0].ToString().ToUpper().CompareTo("TRUE") == 0)
                    return true;
                else
                    return false;

            }
            catch (Exception e)
            {
                string msg = e.Message;
                return false;
            }
        }
        #region Extractor
        /// <summary>
        /// WorkflowID, AppGUID and WFMajorItemGUID are mandatory: a missing node makes
        /// SelectSingleNode return null, InnerText throws, and the outer catch returns false,
        /// leaving ObjProjDetails partly filled.
        /// </summary>
        private static bool GetNewProjectDetails(string NewProjectInfo, clsNewProjectDetails ObjProjDetails)
        {
            bool bFlag = true;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(NewProjectInfo);

                //mandatory fields
                ObjProjDetails.WorkflowID = doc.SelectSingleNode("/NewProject/WorkflowID").InnerText;
                ObjProjDetails.AMSAppGUID = doc.SelectSingleNode("/NewProject/AppGUID").InnerText;
                ObjProjDetails.AMSWfMjrItemGUID = doc.SelectSingleNode("/NewProject/WFMajorItemGUID").InnerText;

                //workflow info
                DataSet dsTemplate = GetWorkflowDetails(Convert.ToInt32(ObjProjDetails.WorkflowID));

                //AMS Application
                string AppLName = "";
                // Both names stay empty unless ProjectName was absent and the AMS_Application row
                // was found, which also affects the description built below.
                string AppSName = "";
                try
                {
                    // A missing ProjectName node is detected through the exception from InnerText,
                    // and the catch then generates a name.
                    ObjProjDetails.ProjectName = doc.SelectSingleNode("/NewProject/ProjectName").InnerText;
                }
                catch (Exception e)
                {
                    //not mandatory , generate it
                    try
                    {
                        //get the AMS App name and wf process name to make the workflow project name
                        DataSet dsAMSApp = WFDataHelper.GetDataSet("SELECT ApplicationLName, ApplicationSName FROM AMS_Application WHERE ApplicationID = '" + DataAccess.EscapeSqlLiteral(ObjProjDetails.AMSAppGUID) + "' ", "AMSAppDetails");
                        if (dsAMSApp != null && dsAMSApp.Tables.Count > 0 && dsAMSApp.Tables[0].Rows.Count > 0)
                        {
                            // For a short name App1 and a template named Std, the generated name
                            // is App1-Std [<long date>]; if this lookup throws, the inner catch
                            // uses only the template name and date.
                            AppLName = dsAMSApp.Tables[0].Rows[0]["ApplicationLName"].ToString();
                            AppSName = dsAMSApp.Tables[0].Rows[0]["ApplicationSName"].ToString();

                            //construct project name
                            ObjProjDetails.ProjectName = AppSName + "-" + dsTemplate.Tables[0].Rows[0]["Name"].ToString() +
                                " [" + System.DateTime.Now.ToLongDateString() + "]";
                        }

                    }
                    catch (Exception e1)
                    {
                        //construct project name
                        ObjProjDetails.ProjectName = dsTemplate.Tables[0].Rows[0]["Name"].ToString() + " [" + System.DateTime.Now.ToLongDateString() + "]";
                    }

                }

                //add the MR Number to the name
                AMSBusinessLayer.Application application = new AMSBusinessLayer.Application(WFDataHelper.GetDbProvider(), ObjProjDetails.AMSAppGUID);
                // Prefixes the MR number to either the supplied or the generated name, so the
                // example above becomes [<MRNumber>] App1-Std [<long date>].
                if (application != null)
                {
                    ObjProjDetails.ProjectName = string.Format("[{0}] {1}", application.MRNumber, ObjProjDetails.ProjectName);
                }


                //optional fields
                try
                {
                    ObjProjDetails.ProjectDesc = doc.SelectSingleNode("/NewProject/ProjectDesc").InnerText;
                }
                catch (Exception e)
                {
                    try
                    {
                        // Joins the application's long name, empty unless a name was generated
                        // above, with the template's Description; if this throws, the two-space
                        // placeholder is used.
                        ObjProjDetails.ProjectDesc = "Project for AMS Application: " + AppLName + ". " + dsTemplate.Tables[0].Rows[0]["Description"].ToString();
                    }
                    catch (Exception e1)
                    {
                        //not mandatory so just add stuff
                        ObjProjDetails.ProjectDesc = "  "; //has to be a 2 white space for WF
                    }
                }

                // Package and target fields are not read from the request; they get
                // whitespace-only placeholders, three spaces for SrcPackage and two for the
                // others.
                ObjProjDetails.SrcPackage = "   ";
                ObjProjDetails.TargetDir = "  ";
                ObjProjDetails.TargetFileName = "  ";
                try
                {
                    // If the node is absent, the catch substitutes a fixed account name as the
                    // user.
                    ObjProjDetails.UserName = doc.SelectSingleNode("/NewProject/UserName").InnerText;
                }
                catch (Exception e)
                {
                    //not mandatory so just add stuff
                    ObjProjDetails.UserName = "admin@provider.example";
                }

                //Workflows Related Data
                //Set child info if available
                ObjProjDetails.Children = dsTemplate.Tables[0].Rows[0]["Children"].ToString();
            }
            catch (Exception e)
            {
                string strExceptionMessage = e.Message;
                bFlag = false;
            }
            return bFlag;
        }
        #endregion

    }

    //Data Access class for AdminStudio
    public class CSDataAccess : DataAccess
    {
        public CSDataAccess()
            : base()
        { }

        ~CSDataAccess()
        { }
        /// <summary>
        /// Each value is embedded as an N'...' Unicode literal after its single quotes are doubled;
        /// any database error is swallowed and reported as false.
        /// </summary>
        public bool RegisterApplicationWithAS(string AppGUID, string AppName, string AppVersion, string AppDetailsXML)
        {
            bool bFlag = true;
            try
            {
                string sSQLQuery = string.Format("INSERT INTO asAMSAppRegistrations (AMSAppGUID, AMSAppName, AMSAppVersion,  AMSAppOtherDetails) VALUES (N'{0}', N'{1}', N'{2}', N'{3}')",
                    EscapeSqlLiteral(AppGUID), EscapeSqlLiteral(AppName), EscapeSqlLiteral(AppVersion), EscapeSqlLiteral(AppDetailsXML));

                m_oDbProvider.ExecuteNonQuery(CommandType.Text, sSQLQuery);
            }
            catch (Exception ex)
            {
                bFlag = false;
            }

            return bFlag;
        }
    }

    //base Data Access class for AdminStudio & AdminStudio-Publisher
    public class DataAccess
    {
        // Database provider class to communicate with the database
        protected AdminStudio.Data.DBProvider m_oDbProvider;
        protected WebTrace m_traceObj;

        /// <summary>
        /// Each instance asks the factory for its own provider, passing the web trace instance.
        /// </summary>
        public DataAccess()
        {
            // Get the generic provider.
            m_oDbProvider = DbProviderFactory.Create(WebTrace.Instance);            
        }

        public DBProvider GetDbProvider()
        { return this.m_oDbProvider; }

        public DataSet GetDataSet(string SQLStmt, string datasetName)
        {
            DataSet ds = new DataSet(datasetName);
            // The DataSet returned is the provider's own; the one created with datasetName is
            // replaced before anything uses it.
            ds = m_oDbProvider.ExecuteDataset(System.Data.CommandType.Text, SQLStmt);
            return ds;
        }

        public int ExecuteSQL(string SQLStmt)
        {
            return m_oDbProvider.ExecuteNonQuery(System.Data.CommandType.Text, SQLStmt);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. it's becomes
        /// it''s; null passes through as null.
        /// </summary>
        internal static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
