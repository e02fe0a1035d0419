using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Method to get the available work items for the user.
    /// </summary>
    public interface IWorkAssignmentService : ILogicService
    {
        /// <summary>
        /// Gets the assing edit model.
        /// </summary>
        /// <param name="appId">The application id.</param>
        /// <param name="wfstepminoritemid">The wfstepminoritemid.</param>
        AssignWorksViewModel GetAssingEditModel(string appId, string wfstepminoritemid = null);
        /// <summary>
        /// Same parameters and return type as GetAssingEditModel, with wfstepminoritemid again
        /// optional.
        /// </summary>
        AssignWorksViewModel GetAssingEditModelWithAllRoles(string appId, string wfstepminoritemid = null);

        /// <summary>
        /// Gets the companies by application id.
        /// </summary>
        /// <param name="appId">The application id.</param>
        IList<SelectListItem> GetCompaniesByAppId(string appId);

        /// <summary>
        /// Gets the roles by company.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="appId">The application id.</param>
        /// <param name="contractId">The contract id.</param>
        /// <param name="wfstepminoritemid">The wf step minor item id.</param>
        IList<RolesViewModel> GetRolesByCompany(string companyId, string appId, string contractId = null, string wfstepminoritemid = null, bool getRetRols = false);
        /// <summary>
        /// Unlike GetRolesByCompany, this has no getRetRols flag and instead takes timeFilter,
        /// which defaults to 3.
        /// </summary>
        IList<RolesViewModel> GetRolesforAllCompanys(string companyId, string appId, string contractId = null, string wfstepminoritemid = null, int timeFilter = 3);

        /// <summary>
        /// Gets the roles for company.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="appId">The application id.</param>
        IList<SelectListItem> GetRolesForCompany(string companyId, string appId, string contractId = null);

        /// <summary>
        /// Gets the user accounts by roles.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="roleId">The role id.</param>
        /// <param name="serachText">The serach text.</param>
        /// <param name="showGroups">if set to <c>true</c> [show groups].</param>
        IList<UserAccounts> GetUserAccountsByRoles(string companyId, string roleId, string serachText, bool showGroups, bool isEmailExists = false);

        /// <summary>
        /// Mirrors GetUserAccountsByRoles but returns TimeOffUserAccounts and adds timePeriod,
        /// which defaults to 0.
        /// </summary>
        IList<TimeOffUserAccounts> GetTimeOffUserAccountsByRoles(string companyId, string roleId, string serachText, bool showGroups, bool isEmailExists = false, int timePeriod = 0);
        
        /// <summary>
        /// Gets the assigned works.
        /// </summary>
        /// <param name="companyid">The companyid.</param>
        /// <param name="status">The status.</param>
        /// <param name="mode">The mode.</param>
        IEnumerable<AssignWorksListModel> GetAssignWorksList(string companyid, string status, string mode);

        /// <summary>
        /// Saves the user assignment details.
        /// </summary>
        /// <param name="appId">The application id.</param>
        /// <param name="loggedInUserId">The logged in user id.</param>
        /// <param name="roleId">The role id.</param>
        /// <param name="roleSelectPersonId">The role select person id.</param>
        /// <param name="contractId">The contract id.</param>
        /// <param name="selectedPerson">The selected person.</param>
        bool SaveUserAssignmentDetails(string appId, string loggedInUserId, string roleId, string roleSelectPersonId, string contractId, string selectedPerson);

        /// <summary>
        /// Removes the assignment.
        /// </summary>
        /// <param name="roleId">The role id.</param>
        /// <param name="personId">The person id.</param>
        /// <param name="applicationId">The application id.</param>
        bool RemoveAssignment(string roleId, string personId, string applicationId);
    }
}
