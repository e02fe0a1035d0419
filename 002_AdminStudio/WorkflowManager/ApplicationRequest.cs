using AdminStudio.Data.RelationalObjects;
using AdminStudio.Public.Session;
using AdminStudio.Public.WorkflowManager.Exceptions;
using AdminStudio.Web.FileShare;
using AdminStudio.Workflow;
using AMSBusinessLayer;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web.UI;

namespace AdminStudio.Public.WorkflowManager
{
    /// <summary>
    /// This Class is used to manage a Application Request object. This will create or
    /// load an Application with all of its data. This will also let you set data to 
    /// the Application
    /// </summary>
    [Serializable]
    public class ApplicationRequest
    {
        private string _arid;
        private string _appname;
        private Global.AMS_ENUM.AppStatusSummary _stsSummary;
        private AesSession _session;

        /// <summary>
        /// Gets the ID of the Application.
        /// </summary>
        public string ID
        {
            get { return _arid; }
        }

        /// <summary>
        /// Gets the Name of the Application.
        /// </summary>
        public string Name
        {
            get { return _appname; }
        }

        /// <summary>
        /// Gets the progress status of the Application.
        /// </summary>
        public Global.AMS_ENUM.AppStatusSummary ProgressStatus
        {
            get { return _stsSummary; }
        }

        /// <summary>
        /// Returns true if the Application is complete.
        /// </summary>
        /// <returns></returns>
        public bool IsComplete()
        {
            if (ProgressStatus == Global.AMS_ENUM.AppStatusSummary.Completed)
                return true;

            return false;
        }

        /// <summary>
        /// Constructor: Creates a new ApplicationRequest.
        /// </summary>
        /// <param name="arid">ID of the Application.</param>
        /// <param name="aesSession">Session Object</param>
        /// <param name="Name">Application Name</param>
        /// <param name="status">Progress status of the Application.</param>
        private ApplicationRequest(string arid, AesSession aesSession, string Name, Global.AMS_ENUM.AppStatusSummary status)
        {
            // _arid and _session must be set before the Attach that follows, because
            // WFDataSubmission builds its DataSubmission from ID and Session on first use. With a
            // null ID it creates nothing. _dsMediator is already non-null here, because field
            // initializers run before the constructor body.
            _arid = arid;
            _session = aesSession;
            ((WorkflowSubject)WFDataSubmission.i_DataSubmission).Attach(_dsMediator);
            _appname = Name;
            _stsSummary = status;
        }

        /// <summary>
        /// Gets or sets the Session Object.
        /// </summary>
        public AesSession Session
        {
            get { return _session; }
            // Replacing the Session changes the provider used by later queries, but it does not
            // rebuild an existing DataSubmission.
            set { _session = value; }
        }

        /// <summary>
        /// Submit changes in the Application.
        /// </summary>
        public void Save()
        {
            Submit(false);
        }

        /// <summary>
        /// Deletes the current Application form the database.
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            bool bDeleted = false;

            try
            {
                Application app = new Application(_session.Provider, _arid);

                bDeleted = app.Delete();

                // With _arid cleared, CurrentWorkflowStepID, CurrentWorkflowStepName and
                // AdvanceWorkflow throw ArgumentNullException afterwards. Any exception in this
                // block leaves the result false.
                this._arid = null;
                this._dsMediator.ApplicationDataSet = null;
                this._wfDataSubmission = null;
            }
            catch { }

            return bDeleted;
        }

        /// <summary>
        /// Creates a new ApplicationId and loads its DataSet
        /// </summary>
        /// <param name="aesSession">Session Object</param>
        /// <param name="ProjectName">Project Name</param>
        /// <param name="ApplicationName">Application Name</param>
        /// <returns>ApplicationRequest</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when a parameter is null.</exception>
        /// <exception cref="System.Web.Services.Protocols.SoapException">Thrown when a Soap Exception occurs.</exception> 
        public static ApplicationRequest Create(AesSession aesSession,
                                                string ProjectName,
                                                string ApplicationName)
        {
            #region Validate
            if (aesSession == null)
                throw new ArgumentNullException(StringResources.ERR_NO_SESSION);

            if (ProjectName == null || ProjectName.Trim().Length == 0)
                throw new ArgumentNullException(StringResources.ERR_NO_PROJECTNAME);

            if (ApplicationName == null || ApplicationName.Trim().Length == 0)
                throw new ArgumentNullException(StringResources.ERR_NO_APPNAME);
             #endregion

            aesSession.ValidateAuthentication();

            string ProjectID = GetProjectID(aesSession, ProjectName);
            string CustomerCompanyID = GetCustomerCompanyID(aesSession.Provider, aesSession.PersonId, ProjectID);
            int applicationType = (int)Global.AMS_ENUM.ApplicationType.Defined;
            string ApplicationID = string.Empty;

            ApplicationName = ApplicationName.Replace("'", "''");
            ApplicationName = ApplicationName.Trim();

            ApplicationID = AMSWebApplication.AMS_APP.CreateNewApplicationInDB(
                aesSession.Provider, CustomerCompanyID, ProjectID, aesSession.PersonId, applicationType, ApplicationName);

            // A null or empty id from the insert means no application row was created.
            if (ApplicationID == null || ApplicationID.Length <= 0)
                throw new ApplicationRequestFailed(StringResources.ERR_AR_CREATE_FAILED);

            // The progress status is read back from the stored application rather than assumed for
            // a new one.
            Application application = new Application(aesSession.Provider, ApplicationID);

            if (application != null)
                return new ApplicationRequest(ApplicationID, aesSession, ApplicationName.Replace("''", "'"), application.ProgressStatus);

            return null;
        }

        /// <summary>
        /// Loads an existing ApplicationRequest.
        /// </summary>
        /// <param name="aesSession">Session Object</param>
        /// <param name="ApplicationID">ID of the AR to Be Loaded</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">Thrown when a parameter is null.</exception>
        /// <exception cref="System.Web.Services.Protocols.SoapException">Thrown when a Soap Exception occurs.</exception> 
        public static ApplicationRequest Load(AesSession aesSession, string ApplicationID)
        {
            #region Validate
            if (aesSession == null)
                throw new ArgumentNullException(StringResources.ERR_NO_SESSION);

            if (ApplicationID == null || ApplicationID.Trim().Length == 0)
                throw new ArgumentNullException("A valid Application ID is needed.");
            #endregion
            
            aesSession.ValidateAuthentication();

            Application application = new Application(aesSession.Provider, ApplicationID);

            if (application != null)
                return new ApplicationRequest(ApplicationID, aesSession, application.ApplicationName, application.ProgressStatus);

            return null;
        }

        /// <summary>
        /// Returns the MSI files uploaded by the user.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetMSIFiles()
        {
            ArrayList alReturnFilesArray = new ArrayList();

            try
            {
                Application objApp = new Application(_session.Provider, _arid);

                string strCompanyName = "";
                string strServicerName = "";

                // The servicer name comes from the service company joined to the application's
                // company, and the customer name comes from the application row. Convert.ToString
                // turns a null or DBNull scalar into an empty string.
                string strSQLQuery = "Select c.CompanyName from AMS_Company c, AMS_ServiceCompanyJoin s where c.CompanyID = s.ServiceCompanyID " +
                                    "and s.CompanyID = '" + EscapeSqlLiteral(objApp.CompanyID) + "'";

                strServicerName = Convert.ToString(_session.Provider.ExecuteScalar(CommandType.Text, strSQLQuery));

                strSQLQuery = "Select c.CompanyName from AMS_Application a, AMS_Company c where a.CompanyID = " +
                                "c.CompanyID and a.ApplicationID = '" + EscapeSqlLiteral(objApp.ApplicationID) + "'";

                strCompanyName = Convert.ToString(_session.Provider.ExecuteScalar(CommandType.Text, strSQLQuery));

                ImpersonateUser objImpUser = new ImpersonateUser(_session.Provider);

                // The file share is read under the impersonated account. A failed impersonation
                // throws, and the catch below replaces that and every other error with the generic
                // "Failed to read" exception.
                if (objImpUser.Impersonate())
                {
                    // The two names, plus the application's short name and ID, make up the upload
                    // folder path. AllDirectories includes subfolders.
                    foreach (string fileName in Directory.GetFiles(FileShareHelper.GetAppUploadPath(
                    strServicerName, strCompanyName, objApp.ApplicationSName, objApp.ApplicationID), "*.msi", SearchOption.AllDirectories))
                    {
                        alReturnFilesArray.Add(fileName);
                    }
                }
                else
                {
                    throw new BaseException("Could not Impersonate System User to read the Application Files");
                }
            }
            catch (Exception)
            {
                throw new BaseException("Failed to read the Application Files");
            }

            return alReturnFilesArray;
        }

        /// <summary>
        /// Returns the Completed packages for the app.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetCompletedPackageFiles(string wildCardSearch = "*.msi")
        {
            ArrayList alReturnFilesArray = new ArrayList();

            try
            {
                Application objApp = new Application(_session.Provider, _arid);

                string strCompanyName = "";
                string strServicerName = "";

                string strSQLQuery = "Select c.CompanyName from AMS_Company c, AMS_ServiceCompanyJoin s where c.CompanyID = s.ServiceCompanyID " +
                                    "and s.CompanyID = '" + EscapeSqlLiteral(objApp.CompanyID) + "'";

                strServicerName = Convert.ToString(_session.Provider.ExecuteScalar(CommandType.Text, strSQLQuery));

                strSQLQuery = "Select c.CompanyName from AMS_Application a, AMS_Company c where a.CompanyID = " +
                                "c.CompanyID and a.ApplicationID = '" + EscapeSqlLiteral(objApp.ApplicationID) + "'";

                strCompanyName = Convert.ToString(_session.Provider.ExecuteScalar(CommandType.Text, strSQLQuery));

                ImpersonateUser objImpUser = new ImpersonateUser(_session.Provider);

                if (objImpUser.Impersonate())
                {
                    // Works like GetMSIFiles, but under the download path and with a
                    // caller-supplied pattern that defaults to "*.msi".
                    foreach (string fileName in Directory.GetFiles(FileShareHelper.GetDownloadPath(
                    strServicerName, strCompanyName, objApp.ApplicationSName, objApp.ApplicationID), wildCardSearch, SearchOption.AllDirectories))
                    {
                        alReturnFilesArray.Add(fileName);
                    }
                }
                else
                {
                    throw new BaseException("Could not Impersonate System User to read the Application Files");
                }
            }
            catch (Exception)
            {
                throw new BaseException("Failed to read the Application Files");
            }

            return alReturnFilesArray;
        }

        /// <summary>
        /// Sets an item in the DataSet.
        /// </summary>
        /// <param name="DataItemName">Item Name of the Item to be Set.</param>
        /// <param name="DataGroupName">Group Name of the Item to be Set.</param>
        /// <param name="Value">Item Value.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when a parameter is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when a value is invalid.</exception>
        /// <exception cref="System.Web.Services.Protocols.SoapException">Thrown when a Soap Exception occurs.</exception> 
        public void SetDataItem(string DataItemName, string DataGroupName, string Value)
        {
            #region Validate
            if (String.IsNullOrEmpty(DataItemName))
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);

            if (String.IsNullOrEmpty(DataGroupName))
                throw new ArgumentNullException(StringResources.EXP_NO_DATAGROUP);
            #endregion

            this.Session.ValidateAuthentication();

            string DataMajorItemID = GetDataMajorItemID(DataGroupName);
            string DataMinorItemID = GetDataMinorItemID(DataMajorItemID, DataItemName);

            // Selection types (SingleSelection, MultiSelection, CheckBox, Radio) accept only
            // '~'-separated values that are all among the item's possible values. For these types
            // Value must be non-null, because it is split.
            if (IsRangeValidatedDataItem(DataMinorItemID))
            {
                if (!DataInRange(DataMinorItemID, Value))
                    throw new ArgumentOutOfRangeException(StringResources.ERR_VALUE_OORANGE);
            }

            bool bSuccessful = false;
            string ApplicationItemID = GetApplicationItemID(DataMinorItemID);
            
            // Multi-select values are translated only after the range check, so every piece has a
            // position in the choice list.
            if (IsMutliSelectDataItem(DataMinorItemID))
                Value = TranslateMultiSelectData(DataMinorItemID, Value);

            _wfDataSubmission.UpdateRecord(ApplicationDataSet, ApplicationItemID, Value, ref bSuccessful);
        }

        /// <summary>
        /// This function sets the workflow step with a new value.
        /// </summary>
        /// <param name="stepName">Step Name of the Item to be Set.</param>
        /// <param name="phaseName">Phase Name of the Item to be Set.</param>
        /// <param name="value">Item Value.</param>
        public void SetWorkflowItem(string stepName, string phaseName, string value)
        {
            if (String.IsNullOrEmpty(stepName))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);
            }

            if (String.IsNullOrEmpty(phaseName))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAGROUP);
            }


            this.Session.ValidateAuthentication();

            // The phase and step names resolve to a WFMinorItemID, which must then map to exactly
            // one application item.
            string wfMajorItemId = GetWFMajorItemID(phaseName);
            string wfMinorItemId = GetWFMinorItemID(wfMajorItemId, stepName);

            bool bSuccessful = false;
            string ApplicationItemID = GetApplicationItemID(wfMinorItemId);


            //update now
            _wfDataSubmission.UpdateWFRecord(ApplicationDataSet, ApplicationItemID, value, ref bSuccessful);
        }

        /// <summary>
        /// This function sets the workflow step with a new value.
        /// </summary>
        /// <param name="stepID">Step ID of the Item to be Set.</param>
        /// <param name="value">Item Value.</param>
        public void SetWorkflowItem(string stepID, string value)
        {
            if (String.IsNullOrEmpty(stepID))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);
            }

            this.Session.ValidateAuthentication();
            
            bool bSuccessful = false;
            // stepID is a WFMinorItemID, such as the value returned by GetWFStepID.
            string ApplicationItemID = GetApplicationItemID(stepID);
            
            //update now
            _wfDataSubmission.UpdateWFRecord(ApplicationDataSet, ApplicationItemID, value, ref bSuccessful);
        }

        /// <summary>
        /// Gets Item Value.
        /// </summary>
        /// <param name="DataItemName">Item Name of the Item.</param>
        /// <param name="DataGroupName">Group Name of the Item.</param>
        /// <returns>Value of the Item.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when a parameter is null.</exception>
        /// <exception cref="System.Web.Services.Protocols.SoapException">Thrown when a Soap Exception occurs.</exception> 
        public string GetDataItem(string DataItemName, string DataGroupName)
        {
            #region Validate
            if (String.IsNullOrEmpty(DataItemName))
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);

            if (String.IsNullOrEmpty(DataGroupName))
                throw new ArgumentNullException(StringResources.EXP_NO_DATAGROUP);
            #endregion

            this.Session.ValidateAuthentication();
            // Resolution goes from group name to item name to application item, and each level
            // throws if it finds zero or several matches.
            string ApplicationItemID = GetApplicationItemID(DataGroupName, DataItemName);
            return GetDataItemValueFromDS(ApplicationItemID);
        }

        /// <summary>
        /// This function returns the value for the workflow step.
        /// </summary>
        /// <param name="stepName">Step Name of the Item.</param>
        /// <param name="phaseName">Phase Name of the Item.</param>
        /// <returns>Value of the Workflow item.</returns>
        public string GetWFItem(string stepName, string phaseName)
        {
            if (String.IsNullOrEmpty(stepName))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);
            }

            if (String.IsNullOrEmpty(phaseName))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAGROUP);
            }

            this.Session.ValidateAuthentication();

            string wfMajorItemId = GetWFMajorItemID(phaseName);

            string wfMinorItemId = GetWFMinorItemID(wfMajorItemId, stepName);

            string ApplicationItemID = GetApplicationItemID(wfMinorItemId);

            return GetDataItemValueFromDS(ApplicationItemID);
        }

        /// <summary>
        /// Gets the Step ID for a workflow step based on Name.
        /// </summary>
        /// <param name="stepName"></param>
        /// <param name="phaseName"></param>
        /// <returns></returns>
        public string GetWFStepID(string stepName, string phaseName)
        {
            if (String.IsNullOrEmpty(stepName))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);
            }

            if (String.IsNullOrEmpty(phaseName))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAGROUP);
            }

            this.Session.ValidateAuthentication();

            string wfMajorItemId = GetWFMajorItemID(phaseName);

            return GetWFMinorItemID(wfMajorItemId, stepName);
        }

        /// <summary>
        /// This function returns the value for the workflow step.
        /// </summary>
        /// <param name="stepID">Step ID of the Item.</param>
        /// <returns>Value of the Workflow item.</returns>
        public string GetWFItem(string stepID)
        {
            if (String.IsNullOrEmpty(stepID))
            {
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);
            }

            this.Session.ValidateAuthentication();

            string ApplicationItemID = GetApplicationItemID(stepID);

            return GetDataItemValueFromDS(ApplicationItemID);
        }

        /// <summary>
        /// Returns the Choices for a DataItem that is marked as a 
        /// SingleSelection, MultiSelection, or otherwise Pre-Defined.
        /// </summary>
        /// <param name="DataItemName">Name of the Data Item e.g. "End User License Agreement".</param>
        /// <param name="DataGroupName">Name of the Data Group e.g. "Company Profile".</param>
        /// <returns>List of available choices for the specified DataItem.</returns>
        public ArrayList GetAvailableChoices(string DataItemName, string DataGroupName)
        {
            #region Validate
            if (DataItemName == null || DataItemName.Length == 0)
                throw new ArgumentNullException(StringResources.EXP_NO_DATAITEM);

            if (DataGroupName == null || DataGroupName.Length == 0)
                throw new ArgumentNullException(StringResources.EXP_NO_DATAGROUP);
            #endregion

            this.Session.ValidateAuthentication();

            string DataMajorItemID = GetDataMajorItemID(DataGroupName);
            string DataMinorItemID = GetDataMinorItemID(DataMajorItemID, DataItemName);

            ArrayList choices = new ArrayList();

            // Unlike Create, this validation does not reject whitespace-only names; they reach the
            // template lookups as they are.
            choices = _wfDataSubmission.GetPossibleValues(DataMinorItemID);

            return choices;
        }

        /// <summary>
        /// Takes a DataSet representing a new Application Request Record
        /// and inserts it in the database.
        /// </summary>
        /// <param name="AutoAccept">Specifies if the Application Request should be auto-accepted (not currently supported).</param>
        /// <exception cref="System.Web.Services.Protocols.SoapException">Thrown when a Soap Exception occurs.</exception> 
        public void Submit(bool AutoAccept)
        {
            this.Session.ValidateAuthentication();
            // Submits the DataSet held by the mediator, which is the same one SetDataItem and
            // SetWorkflowItem pass to their updates.
            this._wfDataSubmission.SubmitApplicationRequestEx(this.ApplicationDataSet, AutoAccept);
        }

        /// <summary>
        /// Gets the Current workflow step ID.
        /// </summary>
        public string CurrentWorkflowStepID
        {
            get
            {
                #region Validate
                if (_arid == null || _arid.Trim().Length == 0)
                    throw new ArgumentNullException("ApplicationID is missing or invalid.");
                #endregion

                // Reads the stored application on each call rather than the cached DataSet, so the
                // result reflects workflow moves made elsewhere.
                this.Session.ValidateAuthentication();

                Application application = new Application(_session.Provider, _arid);
                
                return application.CurrentMinorItemID;
            }
        }

        /// <summary>
        /// Gets the Name of the Current workflow step.
        /// </summary>
        public string CurrentWorkflowStepName
        {
            get
            {
                #region Validate
                if (_arid == null || _arid.Trim().Length == 0)
                    throw new ArgumentNullException("ApplicationID is missing or invalid.");
                #endregion
                
                this.Session.ValidateAuthentication();

                Application application = new Application(_session.Provider, _arid);

                return application.CurrentMinorItemName;
            }
        }

        /// <summary>
        /// This method will advance the workflow and send send notifications if requested.
        /// </summary>
        public bool AdvanceWorkflow( bool sendNotification = true)
        {
            #region Validate
            if (_arid == null || _arid.Trim().Length == 0)
                throw new ArgumentNullException("ApplicationID is missing or invalid.");
            #endregion

            this.Session.ValidateAuthentication();
            // The current phase, step and step type are read fresh from the database, so the
            // advance starts from the stored position.
            Application application = new Application(_session.Provider, _arid);
            WFMinorItemTpl objMinorState = WFMinorItemTpl.get_Instance(_session.Provider, application.CurrentMinorItemID);
            return WorkflowHelper.AdvanceWorkflowStep(
                _session.Provider, _arid, application.CurrentMajorItemID, application.CurrentMinorItemID,
                _session.PersonId, objMinorState.WFMinorItemType, sendNotification);
        }

        /// <summary>
        /// This method returns a Hashtable of existing work assignments of the
        /// current Application.
        /// </summary>
        /// <param name="eCompanyType">Type of the company, customer or servicer.</param>
        /// <returns>Returns Hashtable of existing work assignments. RoleName (Key) UserName(Value)</returns>
        /// <exception cref="System.Web.Services.Protocols.SoapException">Thrown when a Soap Exception occurs.</exception> 
        public Hashtable GetWorkAssignments(CompanyType eCompanyType)
        {
            Hashtable htAssignments = null;

            try
            {
                this.Session.ValidateAuthentication();
                Application objApp = new Application(
                    _session.Provider, _arid);

                Project objProject = new Project(
                    _session.Provider, objApp.ProjectID);

                string CompanyID = objProject.CustomerCompanyID;

                if (eCompanyType == CompanyType.Servicer)
                {
                    CompanyID = objProject.ServicerCompany.CompanyID;
                }

                ArrayList alAppAssignments = (ArrayList)AppAssignments.GetCurrentWorkAssignments(
                    _session.Provider, CompanyID, this._arid);

                htAssignments = new Hashtable(alAppAssignments.Count);

                foreach (UserWorkAssignmentDetail objWorkAssignments in alAppAssignments)
                {
                    // Hashtable.Add throws ArgumentException when two current assignments share a
                    // role name, so each role maps to one user in the result.
                    htAssignments.Add(objWorkAssignments.roleName, objWorkAssignments.userName);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return htAssignments;
        }

        /// <summary>
        /// This method sets a Role and User pair as work assignment to the AR
        /// with the specified ARID, for user:currentUser and personId.
        /// </summary>
        /// <param name="eCompanyType">Type of the company, customer or servicer.</param>
        /// <param name="RoleName"></param>
        /// <param name="UserName"></param>
        public void SetWorkAssignments(CompanyType eCompanyType, string RoleName, string UserName)
        {
            #region Validate
            if (RoleName == null || RoleName.Trim().Length == 0)
                throw new ArgumentNullException(StringResources.ERR_NO_ROLENAME);

            if (UserName == null || UserName.Trim().Length == 0)
                throw new ArgumentNullException(StringResources.ERR_NO_USERNAME);
            #endregion

            this.Session.ValidateAuthentication();
            Application objApp = new Application(
                _session.Provider, _arid);

            Project objProject = new Project(
                _session.Provider, objApp.ProjectID);

            // CompanyID is the project's customer company unless eCompanyType is Servicer.
            string CompanyID = objProject.CustomerCompanyID;

            if (eCompanyType == CompanyType.Servicer)
            {
                CompanyID = objProject.ServicerCompany.CompanyID;
            }

            Hashtable htFilter = new Hashtable(2);

            #region role
            htFilter.Add("RoleName", RoleName);
            htFilter.Add("CompanyId", CompanyID);

            ArrayList alRoles = Roles.get_InstanceByName(_session.Provider, htFilter);

            // The role name must match exactly one role of CompanyID. Zero matches throw
            // RoleNotFound, and several throw AmbiguousMatchException.
            if (alRoles.Count == 0)
                throw new RoleNotFound(
                    String.Format(StringResources.ERR_ROLE_NOTFOUND, RoleName));

            if (alRoles.Count > 1)
                throw new AmbiguousMatchException(
                    String.Format(StringResources.ERR_ROLE_NOT_UNQ, RoleName));

            AdminStudio.Data.RelationalObjects.Roles objRole = alRoles[0] as Roles;
            if (objRole == null)
                throw new RoleNotFound(String.Format(
                    "Could not cast Role collection '{0}'.", RoleName));

            string RoleID = objRole.RoleID;
            #endregion

            string UserID = string.Empty;
            string UserCompanyID = string.Empty;
            string DirectoryServiceID = string.Empty;
            string userNameWithoutDomain = string.Empty;
            htFilter.Clear();
            bool bHasDSIde = false;

            #region User
            if (UserName.IndexOf("\\") > 0)
            {
                string[] aUsername = UserName.Split(@"\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                string DirectoryServiceName = aUsername[0];
                userNameWithoutDomain = aUsername[1];

                AdminStudio.Data.RelationalObjects.DirectoryServices objDS = AdminStudio.Data.RelationalObjects.DirectoryServices.get_ByName(_session.Provider, DirectoryServiceName);
                if (objDS == null)
                {
                    throw new NullReferenceException(string.Format(
                        "Could not find a Directory Service connection for Domain '{0}'", DirectoryServiceName));
                }
                DirectoryServiceID = objDS.DirectoryServiceID;
                bHasDSIde = true;
            }

            // Lookup order is CompanyID first (customer or servicer, per eCompanyType), then the
            // project's servicer company, then LDAP groups, but only for domain-qualified names.
            // Domain-qualified lookups match the bare name together with DirectoryServiceID, so
            // the same user name under another directory service does not match.
            htFilter = new Hashtable(2);
            htFilter.Add("UserName", UserName);
            htFilter.Add("CompanyID", CompanyID);

            if (bHasDSIde)
            {
                htFilter.Clear();
                htFilter.Add("UserName", userNameWithoutDomain);
                htFilter.Add("CompanyID", CompanyID);
                htFilter.Add("DirectoryServiceID", DirectoryServiceID);
            }
            #endregion

            ArrayList alUsers = AdminStudio.Data.RelationalObjects.Person.get_by_filter(_session.Provider, htFilter);

            //Let's see if we are imporoting from Service Company
            if (alUsers.Count == 0)
            {
                // The second lookup changes only CompanyID, to the project's servicer company.
                // When eCompanyType is Servicer it repeats the first query.
                htFilter.Clear();
                if (bHasDSIde)
                {
                    htFilter.Add("UserName", userNameWithoutDomain);
                    htFilter.Add("CompanyID", objProject.ServicerCompany.CompanyID);
                    htFilter.Add("DirectoryServiceID", DirectoryServiceID);
                }
                else
                {
                    htFilter.Add("UserName", UserName);
                    htFilter.Add("CompanyID", objProject.ServicerCompany.CompanyID);
                }
                alUsers = AdminStudio.Data.RelationalObjects.Person.get_by_filter(_session.Provider, htFilter);
            }

            ///If we couldn't find the user maybe it is LDAP group, let's try to get its users
            if (alUsers.Count == 0)
            {
                // This fallback applies only to domain-qualified names. A plain name that matched
                // nothing ends in UserNotFound. The groups are Person rows flagged IsGroup under
                // the same directory service.
                if (bHasDSIde)
                {
                    htFilter.Clear();
                    htFilter.Add("DirectoryServiceID", DirectoryServiceID);
                    htFilter.Add("IsGroup", "1");

                    ArrayList alGroups = AdminStudio.Data.RelationalObjects.Person.get_by_filter(_session.Provider, htFilter);

                    if (alGroups.Count > 0)
                    {
                        LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(_session.Provider, DirectoryServiceID));

                        string strNewPersonID = "";
                     
                        foreach (AdminStudio.Data.RelationalObjects.Person objThisGroup in alGroups)
                        {
                            // The loop stops at the first enabled group whose member search
                            // returns a non-null DN for the user, and imports that member into
                            // CompanyID. If the import returns an empty id, the next group is
                            // tried.
                            if (strNewPersonID != "")
                                break;

                            if (objThisGroup != null && objThisGroup.Disabled == false)
                            {
                                string strGroupDN = objThisGroup.DistinguishedName;

                                string[] lstGroupsMembers = ldapUtil.GetGroupMembers(
                                    strGroupDN, userNameWithoutDomain, true, true);

                                if (lstGroupsMembers != null && lstGroupsMembers.Length > 0)
                                {
                                    foreach (string strThisMemberDN in lstGroupsMembers)
                                    {
                                        if (strThisMemberDN != null)
                                        {
                                            strNewPersonID = AMSBusinessLayer.Person.AutoImportLDAPUser(_session.Provider,
                                                _session.Provider.GetZeroGuid().ToString(), CompanyID,
                                                userNameWithoutDomain, strThisMemberDN, DirectoryServiceID);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        //We need to get the user for which we just created the person, hence this query
                        htFilter.Clear();
                        // The imported person is read back with the same filter as the first
                        // lookup. If no group produced a member, the query still runs and ends in
                        // UserNotFound.
                        htFilter.Add("UserName", userNameWithoutDomain);
                        htFilter.Add("CompanyID", CompanyID);
                        htFilter.Add("DirectoryServiceID", DirectoryServiceID);

                        alUsers = AdminStudio.Data.RelationalObjects.Person.get_by_filter(_session.Provider, htFilter);

                        if (alUsers.Count == 0)
                        {
                            throw new UserNotFound(String.Format("Failed to Add {0}, {1}, {2}, {3})", UserName, userNameWithoutDomain, CompanyID, DirectoryServiceID));
                        }
                    }
                    else
                    {
                        throw new UserNotFound(
                    String.Format("User with UserName '{0}' not found. (LDAP Users not implemented yet. {1}, {2}, {3})", UserName, userNameWithoutDomain, CompanyID, DirectoryServiceID));
                    }
                }
                else
                {
                    throw new UserNotFound(
                        String.Format("User with UserName '{0}' not found.", UserName));
                }
            }

            // A user name must resolve to exactly one person, and a disabled person is rejected
            // rather than assigned.
            if (alUsers.Count > 1)
                throw new AmbiguousMatchException(
                    String.Format("More than one User with same UserName ('{0}') found.", UserName));


            AdminStudio.Data.RelationalObjects.Person objPerson = alUsers[0] as AdminStudio.Data.RelationalObjects.Person;
            if (objPerson.Disabled)
            {
                throw new UserNotFound(string.Format(
                    "User with UserName '{0}' is Disabled from the system.", UserName));
            }
            UserID = objPerson.PersonID;

            // The assignment is recorded with the session's person as the actor and the resolved
            // RoleID and UserID.
            AppAssignments.AddNewAssignment(_session.Provider, _session.PersonId, _arid, RoleID, UserID);
        }

        

        bool SearchGroups(string GroupDN, string UserNameFilter, string DirectoryServiceID)
        {
            LdapUtil ldapUtil = new LdapUtil(new DirectoryServiceConnection(_session.Provider, DirectoryServiceID));
            string[] lstGroupsMembers = ldapUtil.GetGroupMembers(GroupDN, UserNameFilter, true, false);

            foreach (string strThisMemberDN in lstGroupsMembers)
            {
                if (strThisMemberDN != null)
                {
                    string strName = strThisMemberDN.Substring(0, strThisMemberDN.IndexOf(","));
                    strName = strName.Replace(" ", "");
                    if (String.Format("CN={0}", UserNameFilter).Equals(strName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// This is a wrapper around the SetWorkAssignments().
        /// An overloaded method for SetWorkAssignments().
        /// </summary>
        /// <param name="eCompanyType">Type of the company, customer or servicer.</param>
        /// <param name="AssignmentTable">List of work assignments.</param>
        public void SetWorkAssignments(CompanyType eCompanyType, Hashtable AssignmentTable)
        {
            #region Validate
            if (AssignmentTable == null || AssignmentTable.Count == 0)
                throw new ArgumentNullException(StringResources.ERR_NO_WORKASSIGNMENTS);
            #endregion

            // Pairs are processed in the Hashtable's key order, which is unspecified. The first
            // failing pair throws, and pairs already processed stay assigned.
            string[] aryRoleNames = new string[AssignmentTable.Keys.Count];
            AssignmentTable.Keys.CopyTo(aryRoleNames, 0);

            for (int i = 0; i < aryRoleNames.Length; i++)
            {
                string RoleName = aryRoleNames[i];
                string UserName = (string)AssignmentTable[RoleName];

                SetWorkAssignments(eCompanyType, RoleName, UserName);
            }
        }

        #region Private utilities

        /// <summary>
        /// Doubles single quotes so the value can be used inside a SQL string literal.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Null passes through as null. For example, "O'Neil" becomes "O''Neil".
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Translates multi select data from a ~ separated Value.
        /// i.e If we have ("Action","adventure","love") values is ("~action~adventure") 
        /// then by translation we get ("~action|adventure|")
        /// </summary>
        /// <param name="DataMinorItemID"></param>
        /// <param name="Value"></param>
        /// <returns>Translated String representation and the position of each word.</returns>
        private string TranslateMultiSelectData(string DataMinorItemID, string Value)
        {
            ArrayList choices = _wfDataSubmission.GetPossibleValues(DataMinorItemID);
            int cCount = choices.Count;

            string[] data = Value.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
            string retString = string.Empty;
            // Builds cCount + data.Length - 1 slots, all "|" at first. Each chosen value is then
            // written at its choice index plus the number of values placed before it. With choices
            // ("action","adventure","love") and Value "~action~love", data has 2 entries and there
            // are 4 slots. "action" goes to slot 0+0 and "love" to slot 2+1, giving
            // "action||love". With the same choices and no values, the result is "||".
            string[] arrChar = new string[cCount + data.Length - 1];
            int i;

            for (int x = 0; x < arrChar.Length; x++)
            {
                arrChar[x] = "|";
            }

            i = 0;
            for (int x = 0; x < data.Length; x++)
            {
                // IndexOf returns -1 for a value that is not a choice. SetDataItem only calls this
                // after DataInRange has accepted every value, because MultiSelection and CheckBox
                // are both range-validated types. The highest index reached is then (cCount - 1) +
                // (data.Length - 1), which is the last slot.
                int position = choices.IndexOf(data.GetValue(x).ToString());
                position += i;
                arrChar[position] = data.GetValue(x).ToString();
                i++;
            }

            for (int x = 0; x < arrChar.Length; x++)
            {
                retString += arrChar[x];
            }

            return retString;
        }

        /// <summary>
        /// Gets a boolean to specify whether the user needs to do a multiple selection.
        /// </summary>
        /// <param name="DataMinorItemID"></param>
        /// <returns></returns>
        private bool IsMutliSelectDataItem(string DataMinorItemID)
        {
            DataType type = _wfDataSubmission.GetDataType(DataMinorItemID);

            if (type == DataType.MultiSelection || type == DataType.CheckBox)
                return true;

            return false;
        }

        /// <summary>
        /// Gets a boolean to determine if the Data Item requires validation.
        /// </summary>
        /// <param name="DataMinorItemID"></param>
        /// <returns></returns>
        private bool IsRangeValidatedDataItem(string DataMinorItemID)
        {
            DataType type = _wfDataSubmission.GetDataType(DataMinorItemID);

            if (type == DataType.SingleSelection || type == DataType.MultiSelection || type == DataType.CheckBox || type == DataType.Radio)
                return true;

            return false;
        }

        /// <summary>
        /// Returns a boolean to determine if the DataItem is Expression based or not.
        /// </summary>
        /// <param name="DataMinorItemID">Minor Item ID of the DataItem in question.</param>
        /// <returns></returns>
        private bool IsExpressionValidatedItem(string DataMinorItemID)
        {
            return false;
        }

        /// <summary>
        /// Gets a boolean to see if the given value is withing the range stated
        /// in the DataItem.
        /// </summary>
        /// <param name="DataMinorItemID"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private bool DataInRange(string DataMinorItemID, string Value)
        {
            ArrayList choices = _wfDataSubmission.GetPossibleValues(DataMinorItemID);
            // Empty entries are dropped, so "" or "~~" passes with no values. Matching uses string
            // Equals, so the case must agree with the choice text.
            string[] data = Value.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);

            for (int x = 0; x < data.Length; x++)
            {
                if (!choices.Contains(data[x]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieves a Data item's value from the DataSet.
        /// </summary>
        /// <param name="DataMinorItemID"></param>
        /// <returns></returns>
        private string GetDataItemValueFromDS(string DataMinorItemID)
        {
            System.Text.StringBuilder strBldrFilter = new System.Text.StringBuilder();

            // Callers pass an ApplicationItemID. The first row by SortOrder is returned, and a
            // missing row makes dv[0] throw.
            strBldrFilter.AppendFormat("ApplicationID='{0}' AND ApplicationItemID = '{1}'", _arid, DataMinorItemID);

            DataView dv = new DataView(
                this.ApplicationDataSet.Tables["AMS_ApplicationItem"],
                strBldrFilter.ToString(), "SortOrder ASC", DataViewRowState.CurrentRows);

            return dv[0]["DataText"].ToString();
        }

        /// <summary>
        /// Returns the ApplicationItemID for the specified item based on
        /// it's WfMinorItemID.
        /// </summary>
        /// <param name="DataGroupName"></param>
        /// <param name="DataItemName"></param>
        /// <returns>ApplicationItemID</returns>
        private string GetApplicationItemID(string DataGroupName, string DataItemName)
        {
            string DataMajorItemID = GetDataMajorItemID(DataGroupName);
            string DataMinorItemID = GetDataMinorItemID(DataMajorItemID, DataItemName);
            return GetApplicationItemID(DataMinorItemID);
        }

        /// <summary>
        /// Returns the DataMajorItemID from a given Major Item's Name.
        /// </summary>
        /// <param name="DataGroupName"></param>
        /// <returns></returns>
        private string GetDataMajorItemID(string DataGroupName)
        {
            System.Text.StringBuilder strBldrFilter = new System.Text.StringBuilder();

            strBldrFilter.AppendFormat("DataMajorItemName='{0}'", DataGroupName);

            DataView dv = new DataView(
                this.ApplicationDataSet.Tables["AMS_DataMajorItemTpl"],
                strBldrFilter.ToString(), "SortOrder ASC", DataViewRowState.CurrentRows);

            // Group names must be unique in the template table. Matching follows DataView
            // RowFilter rules, including the table's CaseSensitive setting.
            if (dv.Count > 1)
                throw new AmbiguousMatchException(StringResources.EXP_UNIQUE_DG);

            if (dv.Count == 0)
                throw new DataGroupNotFound(StringResources.EXP_NO_DG_FOUND);

            return dv[0]["DataMajorItemID"].ToString();
        }

        /// <summary>
        /// Returns the ID of the WF Major item for the given name.
        /// </summary>
        /// <param name="WFMajorName">Name of the Major.</param>
        /// <returns>Guid for the ID</returns>
        private string GetWFMajorItemID(string WFMajorName)
        {
            System.Text.StringBuilder strBldrFilter = new System.Text.StringBuilder();

            strBldrFilter.AppendFormat("WFMajorItemName='{0}'", WFMajorName);

            DataView dv = new DataView(
                this.ApplicationDataSet.Tables["AMS_WFMajorItemTpl"],
                strBldrFilter.ToString(), "SortOrder ASC", DataViewRowState.CurrentRows);

            // WF phases reuse the data-group messages for their ambiguous and not-found errors.
            if (dv.Count > 1)
                throw new AmbiguousMatchException(StringResources.EXP_UNIQUE_DG);

            if (dv.Count == 0)
                throw new DataGroupNotFound(StringResources.EXP_NO_DG_FOUND);

            return dv[0]["WFMajorItemID"].ToString();
        }

        /// <summary>
        /// Returns the ID of the WF Minor item for the descript and Major ID given.
        /// </summary>
        /// <param name="MajorItemID">GUID of the Major ID.</param>
        /// <param name="MinorItemDesc">Description of the Minor ID.</param>
        /// <returns></returns>
        private string GetWFMinorItemID(string MajorItemID, string MinorItemDesc)
        {
            System.Text.StringBuilder strBldrFilter = new System.Text.StringBuilder();

            strBldrFilter.AppendFormat("WFMinorItemDesc='{0}' AND WFMajorItemID='{1}'", MinorItemDesc, MajorItemID);

            DataView dv = new DataView(
                this.ApplicationDataSet.Tables["AMS_WFMinorItemTpl"],
                strBldrFilter.ToString(), "SortOrder ASC", DataViewRowState.CurrentRows);

            if (dv.Count > 1)
                throw new AmbiguousMatchException(StringResources.EXP_UNIQUE_DATAITEM_NOT_FOUND);

            if (dv.Count == 0)
                throw new DataItemNotFound(StringResources.EXP_NO_DI_FOUND);

            return dv[0]["WFMinorItemID"].ToString();
        }

        /// <summary>
        /// Returns the DataMinorItemID for the given Major/Minor Item combination.
        /// </summary>
        /// <param name="MajorItemID">Major Item.</param>
        /// <param name="DataItemName">Name of the DataMinorItem.</param>
        /// <returns>DataMinorItemID</returns>
        private string GetDataMinorItemID(string MajorItemID, string DataItemName)
        {
            System.Text.StringBuilder strBldrFilter = new System.Text.StringBuilder();

            strBldrFilter.AppendFormat("DataMinorItemDesc='{0}' AND DataMajorItemID='{1}'", DataItemName, MajorItemID);

            DataView dv = new DataView(
                this.ApplicationDataSet.Tables["AMS_DataMinorItemTpl"],
                strBldrFilter.ToString(), "SortOrder ASC", DataViewRowState.CurrentRows);

            if (dv.Count > 1)
                throw new AmbiguousMatchException(StringResources.EXP_UNIQUE_DATAITEM_NOT_FOUND);

            if (dv.Count == 0)
                throw new DataItemNotFound(StringResources.EXP_NO_DI_FOUND);

            return dv[0]["DataMinorItemID"].ToString();
        }

        /// <summary>
        /// Returns the ApplicationItemID for the specified item based on
        /// it's WfMinorItemID.
        /// </summary>
        /// <param name="MinorItemID">WfMinorItemID</param>
        /// <returns></returns>
        private string GetApplicationItemID(string MinorItemID)
        {
            System.Text.StringBuilder strBldrFilter = new System.Text.StringBuilder();

            // Exactly one application item must exist per ApplicationID and minor item ID.
            // Duplicates are reported as not found, just like a missing row.
            strBldrFilter.AppendFormat("ApplicationID='{0}' AND ItemID='{1}'", _arid, MinorItemID);

            DataView dv = new DataView(
                this.ApplicationDataSet.Tables["AMS_ApplicationItem"],
                strBldrFilter.ToString(), "SortOrder ASC", DataViewRowState.CurrentRows);

            if (dv.Count != 1)
                throw new DataItemNotFound(StringResources.EXP_DATAITEM_NOT_FOUND);

            return dv[0]["ApplicationItemID"].ToString();
        }
        #endregion

        #region Private properties

        /// <summary>
        /// Field initializers run before the constructor body, so the constructor's Attach always
        /// receives this instance.
        /// </summary>
        private DataSetMediator _dsMediator = new DataSetMediator();

        /// <summary>
        /// Gets a DataSubmission item with a valid ArID. The DataSubmission contains
        /// the DataSet with a valid Application. 
        /// </summary>
        private DataSubmission WFDataSubmission
        {
            get
            {
                // The DataSubmission is created once, on first use, and only when ID is set. A
                // Session assigned afterwards is not passed to a DataSubmission that already
                // exists.
                if (_wfDataSubmission == null)
                {
                    if (this.ID != null)
                    {
                        _wfDataSubmission = new DataSubmission(this.Session, this.ID);
                    }
                }
                return _wfDataSubmission;
            }
        }

        /// <summary>
        /// Gets the Application DataSet for the currently loaded Application.
        /// </summary>
        private DataSet ApplicationDataSet
        {
            get
            {
                // The DataSet is loaded from the DataSubmission only when the mediator holds none.
                // After the attach in the constructor, the mediator's Update can replace it with
                // the workflow state's DataSet.
                if (_dsMediator.ApplicationDataSet == null)
                {
                    _dsMediator.ApplicationDataSet = WFDataSubmission.GetApplicationDataSet();
                }

                return _dsMediator.ApplicationDataSet;
            }
        }
        
        private DataSubmission _wfDataSubmission = null;

        #endregion

        #region Private static methods

        private static string GetProjectID(AesSession session, string ProjectName)
        {
            ArrayList alProjects = AdminStudio.Data.RelationalObjects.Contract.get_InstanceByName(session.Provider, ProjectName);

            // The project name must match exactly one contract, and its ContractID serves as the
            // project ID.
            if (alProjects.Count == 0)
                throw new ProjectNotFound(String.Format(
                    StringResources.EXP_PRJ_NOT_FOUND, ProjectName));

            if (alProjects.Count > 1)
                throw new AmbiguousMatchException(String.Format(
                    StringResources.EXP_PRJ_NOT_UNQ, ProjectName));
            
            Contract Contract = alProjects[0] as Contract;
            return Contract.ContractID;
        }
        
        /// <summary>
        /// Determines the Customer Company ID based on the user's company
        /// and the project in question. The Customer Company does not equal
        /// the user's company if the user's company is a Service company.
        /// </summary>
        /// <param name="personId">User in question.</param>
        /// <param name="ProjectID">Prject in question.</param>
        /// <returns>An Identifier of the Customer Company.</returns>
        private static string GetCustomerCompanyID(AdminStudio.Data.DBProvider dbProvider, string personId, string ProjectID)
        {
            AMSBusinessLayer.Person Person = new AMSBusinessLayer.Person(dbProvider, personId);

            string CustomerCompanyID = Person.CompanyID;

            // A user of a service company gets the project contract's company as the customer. Any
            // other user gets their own company, and so does a service-company user whose contract
            // is not found.
            if (Person.Company.IsServiceCompany)
            {
                Contract Contract = AdminStudio.Data.RelationalObjects.Contract.get_Instance(dbProvider, ProjectID);

                if (Contract != null)
                {
                    CustomerCompanyID = Contract.CompanyID;
                }
            }

            return CustomerCompanyID;
        }

        #endregion
    }

    /// <summary>
    /// Our Unique Mediator for all DataSets.
    /// </summary>
    [Serializable]
    public class DataSetMediator : IWorkflowObserver
    {
        internal DataSet ApplicationDataSet
        {
            set { m_applicationDataSet = value; }
            get { return m_applicationDataSet; }
        }

        #region IWorkflowObserver Members

        public void Update(WorkflowSubject workflow, WokflowState State)
        {
            // Replaces the held DataSet with the one carried by the notification, so
            // ApplicationRequest reads whatever the workflow subject last pushed.
            m_applicationDataSet = State.ApplicationDataSet;
        }

        #endregion

        private DataSet m_applicationDataSet;
    }
}
