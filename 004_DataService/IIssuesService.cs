using System.Collections.Generic;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    ///<summary>
    ///Interface for issues data service.
    ///</summary>
    public interface IIssuesService : ILogicService
    {
        /// <summary>
        /// Gets the list of all issues.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="personId">The person id.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>List of all issues.</returns>
        IEnumerable<IssuesList> GetAllIssues(int issueType, bool isShowData, string companyId, string personId, string searchText = null, string applicationId = null);

        /// <summary>
        /// Gets the single issue detail for the company
        /// </summary>
        /// <param name="issueId">The issue id.</param>
        /// <returns>Single issue detail.</returns>
        IssueEdit GetIssueForEdit(string issueId);

        /// <summary>
        /// Gets the assign contracts.
        /// </summary>
        /// <param name="CompanyID">The company id.</param>
        /// <returns>Assign contracts data model.</returns>
        IssuesAssignContracts GetAssignContracts(string CompanyID);

        /// <summary>
        /// Saves the issue details.
        /// </summary>
        /// <param name="issueEdit">The issue edit model.</param>
        /// <param name="issueId">The issue id.</param>
        /// <returns>Returns true if saved else false.</returns>
        bool Save(IssueEdit issueEdit, string personId, ref string issueId);

        /// <summary>
        /// Closes the issue.
        /// </summary>
        /// <param name="issueId">The issue id.</param>
        bool CloseIssue(string issueId, string applicationId);

        /// <summary>
        /// Gets the issue count.
        /// </summary>
        /// <returns>Total count of all issues.</returns>
        int GetIssueCount(string id, bool getIssuesCountForWFs);

        /// <summary>
        /// Checks for duplicate issue.
        /// </summary>
        /// <param name="issueAbstract">The issue abstract.</param>
        /// <param name="applicationid">The applicationid.</param>
        /// <returns>Returns true if issue is duplicate else false.</returns>
        bool CheckForDuplicateIssue(string issueAbstract, string applicationid);
    }
}
