using System.Collections.Generic;
using WFM.Data.ViewModels;
using WFM.Data;
using System.Web.Mvc;


namespace WFM.DataService
{
    /// <summary>
    /// Contract for DAR project work. As an ILogicService it is also IDisposable and carries
    /// CurrentUser and GridSearchText.
    /// </summary>
    public interface IDARIntegration : ILogicService
    {
        /// <summary>
        /// Gets the Applications To Rationalize for the selected project.
        /// </summary>
        /// <returns>Gets the List of Applications to Rationalize.</returns>
        IEnumerable<AppListToRationalize> GetApplicationsToRationalize(string projectId);
        /// <summary>
        /// Gets the Applications To Migrate for the selected project.
        /// </summary>
        /// <returns>Gets the List of Applications to Migrate.</returns>
        IEnumerable<MigrateApps> GetApplicationsToMigrate(string projectId = null);
        /// <summary>
        /// Gets the list of all Darprojects
        /// </summary>
        /// <param name="isServiceCompany">IsServiceCompany indicates if the logged in user's company is service company</param>
        IEnumerable<DARProjectList> GetAllDarProjects(WFMUser loggedInUser, string companyID, bool isServiceCompany = false);
        DARProjectList GetDarProject(string projectID);
        DarProject GetArProjectForEdit(WFMEnums.ModelAction action, string projectId = null);
        IEnumerable<DarUsers> GetAllUsers(bool showRows, string projectID = "");
        /// <summary>
        /// Overload of GetApplicationInfo that returns a list filtered by showRows and an optional
        /// projectID. The other overload returns a single record keyed by integer IDs.
        /// </summary>
        IEnumerable<DarApplications> GetApplicationInfo(bool showRows, string projectID = "");
        /// <summary>
        /// Gets the app information for the given softwarettile id and evidence id 
        /// </summary>
        DarApplications GetApplicationInfo(int softwareTitleID, int evidenceID);
        IEnumerable<DarDevices> GetAllInventory(bool showRows, string projectID = "");
        IEnumerable<DarCorporateUnit> GetAllCorporateUnit(bool showRows, string projectID = "");
        /// <summary>
        /// appID and evidenceID default to the literal string "-1", not null, so omitted
        /// identifiers reach the implementation as that text.
        /// </summary>
        bool EditAppNotes(WFMUser loggedInUser, string appID = "-1", string evidenceID = "-1", string comment = "");
        /// <summary>
        /// migrate is nullable, so leaving it out passes null rather than zero.
        /// </summary>
        bool UpdateMigrateFlag(WFMUser loggedInUser, string softwareTitleID, string evidenceID, string projectID, int? migrate = null);
        IEnumerable<SelectListItem> GetPackagingformts(string projectid = "");
        IEnumerable<SelectListItem> GetTargetPlatForms(string projectid = "");
        IEnumerable<SelectListItem> GetBlackLists(string projectid = "");
        bool SaveProject(WFMUser loggedInUser, DarProject darProject);
        bool UpdateWF(WFMUser loggedInUser, string swTitleID, string evID, string prjID, string wfid);
        /// <summary>
        /// status defaults to 1 when the caller gives none.
        /// </summary>
        IEnumerable<BlackLists> GetBlackList(int status = 1, string projectid = "");
        BlackListEdit GetBlackListForEdit(string blackListId);
        /// <summary>
        /// filterType is required while subFilter is optional, matching GetFnmsAppsbyFilterType
        /// below.
        /// </summary>
        IEnumerable<BlackListApplications> GetBlackListAppsById(string blackListId, string personId, string selectedIds, WFMEnums.ActionType actionType, string filterType, string subFilter = "");

        /// <summary>
        /// Gets Applications for FNMS
        /// </summary>
        /// <param name="filterType">Current filter type selected by user</param>
        /// <param name="subFilterID">Option to specify specific Publisher/Package Type to filter the results by. Only valid when filterType param is specified.</param>
        IEnumerable<BlackListApplications> GetFnmsAppsbyFilterType(WFMEnums.DARFnmsFilterType filterType, string subFilterID = "");

        /// <summary>
        /// The returned string and the duplicate-name result are separate. Callers must read
        /// isDuplicateName as well as the return value.
        /// </summary>
        string SaveBlackList(BlackListEdit blackLists, out bool isDuplicateName);
        void ProcessFilteredApps(string projectID);
        /// <summary>
        /// This parameterless overload returns DarApplicationsToRationalize, a different type from
        /// the projectId overload.
        /// </summary>
        IEnumerable<DarApplicationsToRationalize> GetApplicationsToRationalize();
        IEnumerable<DarApplicationNote> GetApplicationNotes(DarApplicationNote notes);
        IEnumerable<DarOwner> GetDarOwners(string search);
        /// <summary>
        /// sftID and evidenceID default to "-1" here too, as in GetAppNameForWF.
        /// </summary>
        bool EditOwner(string prjID, string sftID = "-1", string evidenceID = "-1", string name = "");
        string GetAppNameForWF(string prjID, string sftID = "-1", string evidenceID = "-1");
        string GetLastFNMSSyncDateTime(string projectid);
        string GetLastPrjSyncDateTime(string projectid);
        WFStepData GetRequestData(string projectID, string softwareID, string evidenceID, string WFID);
        bool UpdateDeletedWF(string wfid);
        bool UpdateProjectStatus(string projectID, string Status);

        /// <summary>
        /// Gets project usage data for given projectId 
        /// </summary>
        IEnumerable<DarProjectUsageData> GetDarProjectUsageData(string projectId, string softwareTitleId, string evidenceID);

        IEnumerable<DarUsers> GetUserData(string softwareTitleId, string evidenceID, string projectID);
        IEnumerable<DarDevices> GetDeviceData(string softwareTitleId, string evidenceID, string projectID);
        
    }
}
