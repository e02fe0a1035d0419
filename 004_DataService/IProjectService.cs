using System.Collections.Generic;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Interface containing methods for project data accessor.
    /// </summary>
    public interface IProjectService : ILogicService
    {
        /// <summary>
        /// Gets the lists of available projects for the specified companyId
        /// </summary>
        /// <param name="companyId">The company Id for which projects to be retrieved</param>
        /// <param name="isServiceCompany">IsServiceCompany indicates if the logged in user's company is service company</param>
        /// <returns>List of project model holding all contracts for the the current user and its specified company.</returns>
        IEnumerable<ProjectsList> GetProjects(string companyId, ProjectStatus status, bool isServiceCompany = false, bool activeWFOnly = false);

        /// <summary>
        /// Filter projects by the search text.
        /// </summary>
        /// <param name="companyId">The company id to filter contracts.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>List of project model containing the filtered data based on the search key within a company. </returns>
        IEnumerable<ProjectsList> SearchProjects(string companyId, string searchText);

        /// <summary>
        /// Gets the project for edit.
        /// </summary>
        /// <param name="contractId">The contract id for which the project edit model is to be loaded</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="isServiceCompany">IsServiceCompany indicates if the logged in user's company is service company</param>
        /// <returns>Project edit model for the given contractID.</returns>
        ProjectEditModel GetProjectForEdit(string contractId, string companyId, bool isServiceCompany = false);

        /// <summary>
        /// Saves the project.
        /// </summary>
        /// <param name="projectEditModel">The project edit model.</param>
        /// <returns>Returns true if saved else false.</returns>
        bool Save(ProjectEditModel projectEditModel, string loggedInCompanyId);

        /// <summary>
        /// Gets the assign contracts model for show data.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <returns>Assignments for show data.</returns>
        AssignContracts GetAssignContracts(string companyId);

        /// <summary>
        /// Gets the user accounts by roles.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="roleId">The role id.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="showGroups">if set to <c>true</c> [show groups].</param>
        /// <returns>List of user accounts list model for the given paramters.</returns>
        IList<UserAccounts> GetUserAccountsByRoles(string companyId, string roleId, string searchText, bool showGroups);

        /// <summary>
        /// Deletes the project.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>Returns true if the project deleted else false.</returns>
        bool DeleteProject(string projectId);

        /// <summary>
        /// Gets the autoassignment work items.
        /// </summary>
        /// <param name="companyid">The companyid.</param>
        /// <param name="uiUserCompanyid">The companyid from which current inludesmanagers</param>
        /// <param name="templateId">The template id.</param>
        /// <param name="uiContractID">The ui contract ID.</param>
        /// <returns>Assignments from the company containig the template id.</returns>
        List<Autoassignment> GetAutoassignmentWorkItems(string companyid, string uiUserCompanyid, string templateId, string uiContractID);

        /// <summary>
        /// Gets the project status.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <returns>Model containining project status for the given company.</returns>
        ProjectsStatus GetProjectStatus(string companyId);

        /// <summary>
        /// Method to check if the project has any admin studio steps associated to it.
        /// </summary>
        /// <param name="projectID">The project id.</param>
        /// <returns> Returns true if the project has admin studio steps</returns>
        bool ProjectHasAdminStudioSteps(string projectID);
        /// <summary>
        /// Besides the name, this takes ProjectId and the full WFMUser, and none of these is
        /// optional.
        /// </summary>
        bool DoesProjectNameExits(string projectName, string ProjectId, WFMUser user);

        /// <summary>
        /// Gets the policy documents.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>List of policy docuements for the given project id.</returns>
        IEnumerable<PolicyDocumentList> GetPolicyDocuments(string projectId);

        /// <summary>
        /// Gets the policy document for edit.
        /// </summary>
        /// <param name="policyDocumentId">The policy document id.</param>
        /// <returns>Policy document edit model for the given id.</returns>
        PolicyDocumentEdit GetPolicyDocumentForEdit(string policyDocumentId);

        /// <summary>
        /// Takes a string ID, matching GetPolicyDocumentForEdit, and returns a bool like
        /// DeleteProject.
        /// </summary>
        bool DeletePolicyDocument(string policyDocumentId);
        /// <summary>
        /// Takes the same PolicyDocumentEdit type that GetPolicyDocumentForEdit returns, so a load,
        /// edit and save round trip uses one model.
        /// </summary>
        bool SavePolicyDocument(PolicyDocumentEdit policyDocumentEditModel);
        /// <summary>
        /// Looks up by project ID alone. Unlike GetProjectForEdit, it takes no company ID or
        /// isServiceCompany flag.
        /// </summary>
        ProjectDetails GetProjectDetailsById(string projectId);
    }
}
