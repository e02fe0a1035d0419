using System.Collections.Generic;
using WFM.Data.ViewModels.Dashboard;
using WFM.Data.ViewModels;
using WFM.Data;

namespace WFM.DataService
{
    /// <summary>
    /// Dashboard queries. Every method takes the logged-in user and the company ID as a pair, and
    /// none of them is optional.
    /// </summary>
    public interface IDashboardService : ILogicService
    {
        /// <summary>
        /// Gets the list of Companies projects.
        /// </summary>
        /// <returns>Gets the List of project details.</returns>
        IEnumerable<DBModel> GetCompanyProjectNames(WFMUser LoggedInUser, string strUserCompanyID);

        /// <summary>
        /// Existing Modern Apps setup in FNMS
        /// </summary>
        IEnumerable<DBRequestModel> GetRequestData(WFMUser LoggedInUser, string strUserCompanyID);
        
        /// <summary>
        /// Packages awaiting assignment (blank WorkflowSteps.Assigned field)
        /// </summary>
        IEnumerable<DBRequestAssignmentModel> GetRequestAssignmentData(WFMUser LoggedInUser, string strUserCompanyID);

        /// <summary>
        /// Show list of Completed Modern Apps to Date
        /// </summary>
        IEnumerable<DBCompletedRequestModel> GetCompletedRequestData(WFMUser LoggedInUser, string strUserCompanyID);

        /// <summary>
        /// Dashboard Issues
        /// </summary>
        IEnumerable<DBIssueModel> GetIssueData(WFMUser LoggedInUser, string strUserCompanyID);
        /// <summary>
        /// Takes the same user and company pair as the other dashboard queries.
        /// </summary>
        IEnumerable<DBDARAppsModel> GetDARAppsData(WFMUser LoggedInUser, string strUserCompanyID);
    }
}
