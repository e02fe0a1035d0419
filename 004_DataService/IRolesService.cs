using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data.ViewModels;
using WFM.DataService.DomainHelper;

namespace WFM.DataService
{
    /// <summary>
    /// Provides the interface with the methods to be implemeneted in the IRolesService
    /// </summary>
    public interface IRolesService : ILogicService
    {
        /// <summary>
        /// Displays the list of rolles
        /// </summary>
        /// <returns>List of all roles</returns>
        IEnumerable<RolesList> GetRolesList(WFMUser LoggedInUser, string companyId, WFMUser loggedInuser);

        /// <summary>
        /// Gets the specified role for edit.
        /// </summary>
        /// <param name="LoggedInUser">The logged in user.</param>
        /// <param name="roleId">ID of role</param>
        /// <param name="companyId">ID of company</param>
        /// <returns> Role edit model</returns>
        RolesEditModel GetRoleForEdit(WFMUser LoggedInUser, string roleId, string companyId);

        /// <summary>
        /// Saves the role.
        /// </summary>
        /// <param name="rolesEditModel">Instance variable of RolesEditModel</param>
        /// <returns>True on save success else false</returns>
        bool SaveRole(RolesEditModel rolesEditModel);
        
        /// <summary>
        /// Copies the role.
        /// </summary>
        /// <param name="LoggedInUser">The logged in user.</param>
        /// <param name="companyId">ID of Company</param>
        /// <returns> Role copy model</returns>
        RolesCopyModel CopyRole(WFMUser LoggedInUser, string companyId);

        /// <summary>
        /// Gets the roles for company.
        /// </summary>
        /// <param name="companyId">ID of Company</param>
        /// <returns> Role list</returns>
        IList<SelectListItem> GetRolesForCompany(string companyId);

        /// <summary>
        /// Saves the copy of role.
        /// </summary>
        /// <param name="rolesCopyModel">Instance variable of RolesCopyModel</param>
        /// <returns>True on save success else false</returns>
        bool SaveRoleCopy(RolesCopyModel rolesCopyModel);

        /// <summary>
        /// Gets the role permissions data for the specified company.
        /// </summary>
        /// <param name="companyId">ID of Company</param>
        /// <param name="rolesFor">Indicates the if it is a Role or Profile</param>
        /// <param name="roleID">The role you wish to retrieve, specify only for RoleEdit</param>
        /// <returns>Roleslist data model.</returns>
        IEnumerable<RolesItemList> GetRolePermissions(string companyId, RolesType rolesFor = RolesType.None, string roleID = null);

        /// <summary>
        /// Deletes the role.
        /// </summary>
        /// <param name="roleId">ID of role</param>
        /// <returns>True on save success else false</returns>
        bool DeleteRole(string roleId);

        /// <summary>
        /// Gets the roles for associated copanies.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <returns>Role copy.</returns>
        ArrayList GetRolesForAssociatedCopanies(string companyId);
    }
}
