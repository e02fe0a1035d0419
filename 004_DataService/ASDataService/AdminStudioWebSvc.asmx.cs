using System;
using System.Web;
using System.Threading;
using System.ComponentModel;
using System.Data;
using System.Web.Services;

using AdminStudio.Web.Services;

using AdminStudio.Data;
using AdminStudio.Globalization;
using AdminStudio.Trace;


namespace ASDataService
{
    [WebService(   Namespace = "http://WebServices.MinoNex.com/AdminStudio/DataService/ConflictSolver" , 
                   Name = "AdminStudioWebSvc" , 
                   Description = "AdminStudio Data Web service" )]
    public class AdminStudioWebSvc : System.Web.Services.WebService
    {
        /// <summary>
        /// Constructor.
        /// Get the currently-running page's culture and set it on the current thread so that the web service
        /// can use it to display localized messages.
        /// </summary>
        public AdminStudioWebSvc()
        {
            // en-us is used when the browser sends no language, or sends one that is not
            // recognised.
            string cultureName = "en-us";
            // HttpContext.Current must be set, so this service can only be constructed during a
            // request.
            string[] userLanguages = HttpContext.Current.Request.UserLanguages;
            if (userLanguages != null && userLanguages.Length > 0 && !string.IsNullOrEmpty(userLanguages[0]))
                cultureName = userLanguages[0].Split(';')[0].Trim();

            try
            {
                // CreateSpecificCulture turns a neutral name such as "fr" into a specific culture.
                // An unknown name throws an ArgumentException subtype, which is caught below.
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureName);
            }
            catch (ArgumentException)
            {
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-us");
            }

            InitializeComponent();
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region implementation of Web Method()s

        #region EA Schema

        /// <summary>
        /// Gets the Extended Attibutes Schema saved by AS, to simulate the data in the
        /// external load and hence get the EA(s) migrated to InstallFactory.
        /// </summary>
        [WebMethod(Description="Get Extended Attributes XML Schema Document.", EnableSession = true)]
        public DataSet GetEASchema()
        {
            // Each web method passes straight through to ASDataServiceHelper. EnableSession makes
            // ASP.NET session state available during the call.
            return ASDataServiceHelper.GetEASchema();
        }

        #endregion

        #region RegisterApplicationWithAS

        [WebMethod(Description = "AMS Calls this method for each new Migration Request, to register the application with AdminStudio.", EnableSession = true)]
        public bool RegisterApplicationWithAS(string AppGUID, string AppName, string AppVersion, string AppDetailsXML)
        {
            return ASDataServiceHelper.RegisterApplicationWithAS(AppGUID,AppName, AppVersion, AppDetailsXML);

        }

        #endregion

        #region GetVersion

        /// <summary>
        /// Get the Web Service Version Information.
        /// </summary>
        [WebMethod(Description = "Get the Web Service Version Information.", EnableSession = true)]
        public string GetVersion()
        {
            return ASDataServiceHelper.GetVersion();
        }

        #endregion

        [WebMethod(Description = "Check if AdminStudio is available and if Integration features need to be enabled.", EnableSession = true)]
        public bool IsASInstalled()
        {
            return ASDataServiceHelper.IsASInstalled();
        }

        /// <summary>
        /// Get the list of Workflows
        /// </summary>
        [WebMethod(Description = "Get the list of Workflows. Returns a DataSet", EnableSession = true)]
        public DataSet GetWorkflowList()
        {
            return ASDataServiceHelper.GetWorkflowList();
        }

        /// <summary>
        /// Get the list of Projects
        /// </summary>
        [WebMethod(Description = "Get the list of Projects. Returns a DataSet", EnableSession = true)]
        public DataSet GetProjectList()
        {
            return ASDataServiceHelper.GetProjectList();
        }

        /// <summary>
        /// Get the details about specified Workflow
        /// </summary>
        [WebMethod(Description = "Get the details about specified Workflow. Returns a DataSet", EnableSession = true)]
        public DataSet GetWorkflowDetails(int WorkflowID)
        {
            return ASDataServiceHelper.GetWorkflowDetails(WorkflowID);
        }

        /// <summary>
        /// Create a new Project.
        /// </summary>
        [WebMethod(Description = "The input parameter is Project details as a XML string, creates a new project, and returns the new project ID.", EnableSession = true)]
        public int CreateProject(string NewProjectInfo)
        {
            return ASDataServiceHelper.CreateProject(NewProjectInfo);
        }

        /// <summary>
        /// Check if an AdminStudio project is complete (that is all steps are marked complete [checked])
        /// </summary>
        [WebMethod(Description = "Check if an AdminStudio project is complete (that is all steps are marked complete [checked]).", EnableSession = true)]
        public bool IsProjectComplete(int ProjectID)
        {
            return ASDataServiceHelper.IsProjectComplete(ProjectID);
        }

        #endregion
    }
}
