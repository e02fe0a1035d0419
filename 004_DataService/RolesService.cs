/*
 * Serves the role administration screens. Roles and companies are loaded through `dbProvider` via
 * `RoleManager`, `Role`, `Company` and the domain helpers, and are mapped into list, edit and copy
 * view models. Edit models carry three permission trees (WFM, AES, DAR), each with its checked IDs
 * also joined into a comma-separated string. The shared `GridSearchText` value is used both to
 * filter the role grid and to load permission trees, so a search active for the grid also narrows
 * the permissions shown when editing. Saving, copying and deleting hand the work to the business
 * objects and return their success flag.
 */
using AMSBusinessLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using WFM.Data.ViewModels;
using WFM.DataService.DomainHelper;
using System.Linq.Expressions;
using WFM.Data;

namespace WFM.DataService
{
    public class RolesService : LogicServiceBase<IRolesService>, IRolesService
    {
        public IList<RolesItemList> tvwData = new List<RolesItemList>();

        /// <summary>
        /// Users with `AdministerRoleAccess` on `loggedinuser` see roles from every company. Anyone
        /// else sees only the roles of `companyId`. When a search text is set, a role is kept if
        /// its company name, role name or description contains it, ignoring case. When the search
        /// text is null or empty, every mapped role is returned.
        /// </summary>
        public IEnumerable<RolesList> GetRolesList(WFMUser LoggedInUser, string companyId, WFMUser loggedinuser)
        {
            ArrayList itemList = null;
            IList<RolesList> rolesList = new List<RolesList>();
            IList<RolesList> filteredRolesList = null;
            if(loggedinuser.HasPermission(WFMEnums.WFM_UI_Permission.AdministerRoleAccess))
            {
                itemList = RoleManager.GetAllRoles(dbProvider);
            }
            else
            {
                itemList = RoleManager.GetCompanyRoles(dbProvider, companyId);
            }
            
            RolesList roleslist = null;
            // Each element is cast to `Role` by the foreach, so an element of any other type
            // throws `InvalidCastException` here.
            foreach(Role role in itemList.ToArray())
            {
                roleslist = new RolesList();
                roleslist.RoleId = role.RoleID;
                roleslist.RoleName = role.RoleName;
                roleslist.RoleDesc = role.RoleDescription;
                roleslist.CompanyName = role.CompanyName;
                roleslist.IsSystem = role.IsSystem;
                rolesList.Add(roleslist);
            }
            if (!string.IsNullOrEmpty(GridSearchText))
            {
                // The lowercased text is written back to the shared `GridSearchText`, so later
                // calls see the lowercased value. For example, "Admin" becomes "admin" and then
                // matches "Site Administrator".
                GridSearchText = GridSearchText.ToLower();
                filteredRolesList = rolesList.Where(r => (!string.IsNullOrEmpty(r.CompanyName) && r.CompanyName.ToLower().Contains(GridSearchText)) ||
                                (!string.IsNullOrEmpty(r.RoleName) && r.RoleName.ToLower().Contains(GridSearchText)) ||
                                (!string.IsNullOrEmpty(r.RoleDesc) && r.RoleDesc.ToLower().Contains(GridSearchText))).ToList();
            }
            else
                filteredRolesList = rolesList;
            return filteredRolesList;
        }

        /// <summary>
        /// With a `roleId`, the existing role is loaded and its permission trees are built for the
        /// role's own company, while the company dropdown still uses the passed `companyId`.
        /// Without one, an empty model for `companyId` is returned, with no company lock.
        /// </summary>
        public RolesEditModel GetRoleForEdit(WFMUser LoggedInUser, string roleId, string companyId)
        {
            RolesEditModel resultModel = new RolesEditModel();
            Role role = null;

            if (roleId != null)
            {
                role = new Role(dbProvider, roleId);
                // `IsCompanyEdit` is true when the role already appears in `AMS_TemplateRole`.
                resultModel = new RolesEditModel
                {
                    RoleId = role.RoleID,
                    RoleName = role.RoleName,
                    IsSystem = role.IsSystem,
                    RoleDesc = role.RoleDescription,
                    CompanyId = role.CompanyID,
                    CompaniesList = GetCompanies(LoggedInUser, companyId),
                    WFMrolesItemList = GetRolePermissions(role.CompanyID, DomainHelper.RolesType.WFM, roleId),
                    ASrolesItemList = GetRolePermissions(role.CompanyID, DomainHelper.RolesType.AES, roleId),
                    AIRrolesItemList = GetRolePermissions(role.CompanyID, DomainHelper.RolesType.DAR, roleId),
                    IsCompanyEdit = RoleHasBeenAssignedToItems(roleId)
                };
            }
            else
            {
                resultModel.CompanyId = companyId;
                resultModel.CompaniesList = GetCompanies(LoggedInUser, companyId);
                resultModel.WFMrolesItemList = GetRolePermissions(companyId, DomainHelper.RolesType.WFM);
                resultModel.ASrolesItemList = GetRolePermissions(companyId, DomainHelper.RolesType.AES);
                resultModel.AIRrolesItemList = GetRolePermissions(companyId, DomainHelper.RolesType.DAR);
                resultModel.IsCompanyEdit = false;
            }

            var selectedCompany = new Company(dbProvider, resultModel.CompanyId);

            resultModel.IsAdminCompany = selectedCompany.IsServiceCompany;

            // `companyId` is reassigned here so that the selection strings below use the role's
            // company rather than the caller's.
            companyId = resultModel.CompanyId;
            // Each permission tree is loaded a second time, and only the IDs of checked entries
            // are kept. For example, checked IDs 3 and 7 become "3,7", and no checked IDs give an
            // empty string.
            var checkedPermissions = GetRolePermissions(companyId, DomainHelper.RolesType.WFM, roleId)
                                        .Where(m => m.IsChecked.Equals(true))
                                        .Select(sl => new List<string> { sl.ID }); //making a list of list
            resultModel.WFMSelectRolesList = String.Join(",", checkedPermissions.Select(x => x[0])); //making the list into cvs strin

            checkedPermissions = GetRolePermissions(companyId, DomainHelper.RolesType.AES, roleId)
                                       .Where(m => m.IsChecked.Equals(true))
                                       .Select(sl => new List<string> { sl.ID }); //making a list of list
            resultModel.ASSelectRolesList = String.Join(",", checkedPermissions.Select(x => x[0])); //making the list into cvs string

            checkedPermissions = GetRolePermissions(companyId, DomainHelper.RolesType.DAR, roleId)
                                      .Where(m => m.IsChecked.Equals(true))
                                      .Select(sl => new List<string> { sl.ID }); //making a list of list
            resultModel.AIRSelectRolesList = String.Join(",", checkedPermissions.Select(x => x[0])); //making the list into cvs string

            return resultModel;
        }

        /// <summary>
        /// Only WFM and AES are matched explicitly. Every other value, including the default
        /// `None`, falls through to the DAR permissions.
        /// </summary>
        public IEnumerable<RolesItemList> GetRolePermissions(string companyId,
            DomainHelper.RolesType rolesFor = DomainHelper.RolesType.None, string roleID = null)
        {

            DomainHelper.RolesHelper roleshelper = new DomainHelper.RolesHelper(dbProvider);
            IEnumerable<RolesItemList> resultRoleItem = null;

            if (rolesFor == DomainHelper.RolesType.WFM)
            {
                resultRoleItem = GetWFMRolePermissions(companyId, GridSearchText, roleID);
            }
            else if (rolesFor == DomainHelper.RolesType.AES)
            {
                resultRoleItem = GetASRolePermissions(companyId, GridSearchText, roleID);
            }
            else
            {
                resultRoleItem = GetAIRRolePermissions(companyId, GridSearchText, roleID);
            }
            return resultRoleItem;

        }

        /// <summary>
        /// Permissions are loaded with the shared `GridSearchText` and then passed through
        /// `FilterLoader` with the company's service-company flag.
        /// </summary>
        private IEnumerable<RolesItemList> GetWFMRolePermissions(string companyId, string searchText, string roleID = null)
        {
            var _helper = new RolesHelper(dbProvider);
            var loadedRolesForFilter = _helper.GetAllRoles(GridSearchText, RolesType.WFM, roleID);

            return FilterLoader.GetFilteredRoles(loadedRolesForFilter, IsServicerCompany(companyId));
        }

        private IEnumerable<RolesItemList> GetASRolePermissions(string companyId, string searchText, string roleID = null)
        {
            var _helper = new RolesHelper(dbProvider);
            var loadedRolesForFilter = _helper.GetAllRoles(GridSearchText, RolesType.AES, roleID);

            return FilterLoader.GetFilteredRoles(loadedRolesForFilter, IsServicerCompany(companyId));
        }

        /// <summary>
        /// Unlike the WFM and AES loaders, DAR permissions are returned without the service-company
        /// filter.
        /// </summary>
        private IEnumerable<RolesItemList> GetAIRRolePermissions(string companyId, string searchText, string roleID = null)
        {
            var _helper = new RolesHelper(dbProvider);
            return _helper.GetAllRoles(GridSearchText, RolesType.DAR, roleID);
        }
        /// <summary>
        /// A new `Company` is constructed from the id on each call. `GetRoleForEdit` therefore
        /// loads the same company several times.
        /// </summary>
        private bool IsServicerCompany(string companyid)
        {
            Company selectedCompany = new Company(dbProvider, companyid);
            return selectedCompany.IsServiceCompany;
        }

        /// <summary>
        /// A non-null `RoleId` means an existing role is updated; otherwise a new role is created.
        /// The helper's result is returned unchanged.
        /// </summary>
        public bool SaveRole(RolesEditModel rolesEditModel)
        {
            DomainHelper.RolesHelper _helper = new DomainHelper.RolesHelper(dbProvider);
            if (rolesEditModel.RoleId != null)
            {
                return _helper.UpdateRole(rolesEditModel);
            }
            return _helper.CreateNewRole(rolesEditModel);
        }

        public RolesCopyModel CopyRole(WFMUser LoggedInUser, string companyId)
        {
            RolesCopyModel rolesCopyModel = new RolesCopyModel();
            // Both dropdowns are assigned the same list instance, so changing one changes the
            // other.
            rolesCopyModel.CompaniesFromList = rolesCopyModel.CompaniesToList = GetCompanies(LoggedInUser, companyId);
            // Roles are preloaded for the first company in the list. If `GetCompanies` returns an
            // empty list, `FirstOrDefault` yields null and reading `.Value` throws
            // `NullReferenceException`.
            rolesCopyModel.RolesList = GetRolesForCompany(rolesCopyModel.CompaniesFromList.FirstOrDefault().Value);
            return rolesCopyModel;
        }

        /// <summary>
        /// Walks up the servicer chain until a service company is reached, then returns that
        /// company's roles. For example, non-service company B serviced by service company A yields
        /// A's roles. The recursion has no depth limit and stops only at a service company.
        /// </summary>
        public ArrayList GetRolesForAssociatedCopanies(string companyId)
        {
            string serviceCompanyID = String.Empty;
            ArrayList arrRoleList = null;
            Company company = new Company(dbProvider, companyId);

            if (company.IsServiceCompany)
            {
                arrRoleList = RoleManager.GetCompanyRoles(dbProvider, companyId);
            }
            else
            {
                serviceCompanyID = company.ServicerCompanyID;
                arrRoleList = GetRolesForAssociatedCopanies(serviceCompanyID);

            }

            return arrRoleList;
        }

        /// <summary>
        /// A null `companyId` gives an empty list. Otherwise, each role id returned by the company
        /// is loaded as a `Role` to obtain its display name, and the element's `ToString()` is used
        /// as the id.
        /// </summary>
        public IList<SelectListItem> GetRolesForCompany(string companyId)
        {
            IList<SelectListItem> rolesList = new List<SelectListItem>();

            if(companyId!=null)
            {
                Company selectedCompany = new Company(dbProvider, companyId);
                ArrayList roleList = selectedCompany.GetRoles();
                if (roleList != null && roleList.Count > 0)
                {
                    foreach (object r in roleList)
                    {
                        Role role = new Role(dbProvider, r.ToString());
                        SelectListItem item = new SelectListItem { Text = role.RoleName, Value = role.RoleID };
                        rolesList.Add(item);
                    }
                }
            }
            return rolesList;
        }

        /// <summary>
        /// `CompaniesFromId`, `CompaniesToId` and `RoleName` must all be non-null; `RoleId` is not
        /// checked. The role is copied under the new name into the target company, and the result
        /// of `Update` on the copy becomes the return value.
        /// </summary>
        public bool SaveRoleCopy(RolesCopyModel rolesCopyModel)
        {
            if (rolesCopyModel.CompaniesFromId != null && rolesCopyModel.CompaniesToId != null && rolesCopyModel.RoleName != null)
            {
                Role rolesService = new Role(dbProvider, rolesCopyModel.RoleId);
                Role copyMappingServ = rolesService.CopyTo(rolesCopyModel.RoleName, rolesCopyModel.CompaniesToId);
                if (copyMappingServ.Update())
                    return true;
            else
                    return false;
            }
            else
                return false;
        }

        public IList<SelectListItem> GetCompanies(WFMUser LoggedInUser, string companyId)
        {
            DomainHelper.CompaniesHelper companiesHelper = new DomainHelper.CompaniesHelper(dbProvider);
            return companiesHelper.GetCompanies(LoggedInUser, companyId);
        }

        /// <summary>
        /// The result of `Role.Delete` is returned as is.
        /// </summary>
        public bool DeleteRole(string roleId)
        {
            Role _role = new Role(dbProvider, roleId);

            return _role.Delete();
        }

        private bool RoleHasBeenAssignedToItems(string roleID)
        {
            bool result = false;
            // Single quotes in the id are doubled so that the id stays inside the SQL string
            // literal; for example, O'Brien becomes O''Brien. A null id is treated as an empty
            // string.
            string rStatsQuery = string.Format("SELECT Count(*) FROM AMS_TemplateRole WHERE RoleID = '{0}'", (roleID ?? string.Empty).Replace("'", "''"));
            object countResult = dbProvider.ExecuteScalar(CommandType.Text, rStatsQuery);
            // A null or `DBNull` count counts as not assigned, as does a count of zero.
            if (countResult != null && !Convert.IsDBNull(countResult) && Convert.ToInt32(countResult) > 0)
            {
                result = true;
            }

            return result;
        }
    }
}
