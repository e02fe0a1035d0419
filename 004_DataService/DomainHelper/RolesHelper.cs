/*
 * Manages roles and their permission grants through direct SQL against the role, permission and
 * template tables, using the one DBProvider given at construction. CreateNewRole and UpdateRole
 * turn comma-separated permission ids from the edit model into a role object and save it. A new
 * role, or a role whose company changed, then goes through UpdateProjectRoles, which writes
 * template-level grants for every template and then project-level grants for each project whose
 * customer company or servicer matches the role's company. GetAllRoles formats a recursive query
 * into the permission tree shown for editing. Each grant is written as "W" or "R", depending on
 * whether the role's company is a service company or feature S4 is available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using WFM.Data.ViewModels;
using WFM.DataService.PersistenceHelper;

namespace WFM.DataService.DomainHelper
{
    public class RolesHelper
    {
        /// <summary>
        /// Source of every connection, parameter and query in this class.
        /// </summary>
        private DBProvider _dbProvider;
        /// <summary>
        /// Role loaded by the latest UpdateRole call; each call replaces it.
        /// </summary>
        private AMSBusinessLayer.Role m_EditRole;
        /// <summary>
        /// Grants the role PermissionType on every workflow major item (DataWFType 2,
        /// MajorMinorType 1) of a project's template or deployment template, one AMS_ItemRole row
        /// per item; runs once per matching project.
        /// </summary>
        private const string strQueryInsertRole = "INSERT INTO AMS_ItemRole (ItemID, ContractID, MajorMinorType, DataWFType, RoleID, Permission) SELECT WFMajorItemID, @ProjectID, 1, 2, @RoleID, @PermissionType FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID OR TemplateID = @DeploymentTemplateID";

        /// <summary>
        /// Same as strQueryInsertRole but for data major items, stored with DataWFType 1.
        /// </summary>
        private const string strQueryInsertItemRole = "INSERT INTO AMS_ItemRole (ItemID, ContractID, MajorMinorType, DataWFType, RoleID, Permission) SELECT DataMajorItemID, @ProjectID, 1, 1, @RoleID, @PermissionType FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID OR TemplateID = @DeploymentTemplateID";

        /// <summary>
        /// Template-level counterpart of strQueryInsertRole: one AMS_TemplateRole row, keyed by a
        /// fresh NEWID(), per workflow major item of a single template.
        /// </summary>
        private const string strQueryInsertTemplateRole = "INSERT INTO AMS_TemplateRole (TemplateRoleID,ItemID, TemplateID, MajorMinorType, DataWFType, RoleID, Permission) SELECT Newid(), WFMajorItemID, @TemplateID, 1, 2, @RoleID, @PermissionType FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID";

        /// <summary>
        /// Template-level counterpart of strQueryInsertItemRole for data major items of a single
        /// template.
        /// </summary>
        private const string strQueryInsertItemTemplateRole = "INSERT INTO AMS_TemplateRole (TemplateRoleID,ItemID, TemplateID, MajorMinorType, DataWFType, RoleID, Permission) SELECT Newid(),DataMajorItemID, @TemplateID, 1, 1, @RoleID, @PermissionType FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID";

        /// <summary>
        /// Lists every task plus each permission of a task that has a parent, as one tree. Task
        /// rows keep their TaskID; permission rows get their PermissionID with a P suffix
        /// (permission 42 becomes 42P) and the TaskID as parent. isChecked is 'True' when any
        /// AMS_RolePermission row holds that permission, for any role.
        /// </summary>
        private const string strQueryRollesCategories =
            "select t.ID, t.Parent,t.TaskName,t.Description, isChecked=(CASE WHEN arp.PermissionID is not null THEN 'True' ELSE 'False' END) from(SELECT cast(at.TaskID AS NVARCHAR) AS ID,cast(Isnull(at.Parent,0) as Nvarchar) as Parent,at.TaskName,at.TaskName as Description FROM AMS_Tasks at UNION  SELECT (cast(amp.PermissionID as varchar) + 'P') AS ID,cast(Isnull(at.TaskID,0) as Nvarchar) as Parent,at.TaskName,amp.Description FROM AMS_Tasks at Inner Join AMS_Permission amp ON amp.TaskID= at.TaskID  WHERE at.Parent is not null ) as t left outer join AMS_RolePermission arp ON t.ID= (cast(arp.PermissionID as varchar) + 'P')";

        /// <summary>
        /// Format template: {0} is the role-type number, {1} the role id matched with LIKE against
        /// AMS_RolePermission, {2} an extra filter on the root tasks and {3} an extra filter on the
        /// permission join. The recursive CTE starts at the tasks listed for the role type and
        /// walks down their child tasks. The result mixes task rows (ID = TaskID) with permission
        /// rows (ID = PermissionID plus P, Parent = TaskID, IsChecked 1 when the role holds the
        /// permission).
        /// </summary>
        private const string strQuryGetSpecificRoles = "DECLARE @rootval NVARCHAR SET @rootval='{0}' ; WITH roleTree AS (SELECT CAST(at.TaskID AS NVARCHAR) AS TaskID ,at.TaskName COLLATE DATABASE_DEFAULT AS TaskName,  CAST(at.Parent AS NVARCHAR) AS Parent FROM AMS_Tasks at  WHERE  TaskID in (select TaskID from AMS_RoleTypeTasks where RoleTypeID = @rootval) {2}  UNION ALL    SELECT CAST(c.TaskID AS NVARCHAR),c.TaskName,CAST(c.Parent AS nvarchar)    FROM AMS_Tasks c  JOIN roleTree p ON p.TaskID = c.Parent)    SELECT rt.TaskID AS ID,rt.TaskName as Description,rt.Parent, '' AS IsChecked,'' PermissionID    FROM roleTree  rt left outer join AMS_Permission ap ON ap.TaskID = rt.TaskID     UNION   SELECT (cast(ap.PermissionID as varchar) + 'P'), ap.Description ,rt.TaskID ,CASE WHEN amr.PermissionID is not null THEN 1 ELSE 0 END,ap.PermissionValue   FROM roleTree rt join AMS_Permission ap ON ap.TaskID = rt.TaskID {3}  LEFT OUTER JOIN AMS_RolePermission amr ON  amr.PermissionID = ap.PermissionID and amr.RoleID like '{1}'";




        public RolesHelper(DBProvider Provider)
        {
            _dbProvider = Provider;
        }

        /// <summary>
        /// Returns the permission tree for a role type, with the given role's held permissions
        /// marked, filtered by searchText through GridQueryHelper. roleId may be null and rolesFor
        /// defaults to None.
        /// </summary>
        public IEnumerable<RolesItemList> GetAllRoles(string searchText, RolesType rolesFor = RolesType.None, string roleId = null)
        {
            IEnumerable<RolesItemList> Result;
            string strQuryGetRoles = string.Empty;
            // Single quotes are doubled because the id is pasted into the SQL text inside quotes,
            // so o'x becomes o''x. A null id stays null, and string.Format renders it as empty
            // text.
            string safeRoleId = roleId == null ? null : roleId.Replace("'", "''");
            // Only when AES is activated, neither WFM nor DAR is, and WFM roles are requested, is
            // the tree narrowed to root tasks 4 and 123 and to permissions of tasks 11, 12, 133
            // and 15.
            if (AdminStudio.Global.Activation.Instance.IsAESActivated && !AdminStudio.Global.Activation.Instance.IsWFMActivated && rolesFor == RolesType.WFM && !AdminStudio.Global.Activation.Instance.IsDARActivated)
            {
                strQuryGetRoles = string.Format(strQuryGetSpecificRoles, (int)rolesFor, safeRoleId, "and TaskID in (4,123)", "and  ap.TaskID in(11,12,133,15)");
            }
            else
            {
                // In every other case {2} and {3} format as empty, so no extra filters apply.
                strQuryGetRoles = string.Format(strQuryGetSpecificRoles, (int)rolesFor, safeRoleId, string.Empty, string.Empty);
            }

            if ((int)rolesFor == (int)RolesType.None)
            {
                Result = GridQueryHelper.GetGridResults<RolesItemList>(_dbProvider, strQuryGetRoles,
                                                                        searchText);
            }
            else
                Result = GridQueryHelper.GetGridResults<RolesItemList>(_dbProvider, strQuryGetRoles,
                                                                       searchText);

            return Result;
        }

        /// <summary>
        /// Loads the role by RoleId, replaces its permission list with the ids from the WFM, AS and
        /// AIR selection strings, copies name, description and company, and saves it. Returns true
        /// only if the save succeeds and, when the company changed, the project grants are rebuilt
        /// too. An empty name or company id skips all work and returns false.
        /// </summary>
        public bool UpdateRole(RolesEditModel rolesEditModel)
        {
            m_EditRole = new AMSBusinessLayer.Role(_dbProvider, rolesEditModel.RoleId);
            bool IsSuccess = false;
            string strName = rolesEditModel.RoleName;
            string strDesc = rolesEditModel.RoleDesc;
            string strCompanyId = rolesEditModel.CompanyId;
            string strTaskList = "";
            // Selection strings carry P-suffixed ids; each P becomes a space and the parts are
            // joined with commas. WFM "42P,43P" with AS "7P" becomes "42 ,43 ,7 ".
            strTaskList = string.IsNullOrEmpty(rolesEditModel.WFMSelectRolesList) ? string.Empty : rolesEditModel.WFMSelectRolesList.Replace('P', ' ');
            if (!string.IsNullOrEmpty(rolesEditModel.ASSelectRolesList))
            {
                strTaskList = strTaskList + (string.IsNullOrEmpty(strTaskList) ? string.Empty : ",") +
                              (string.IsNullOrEmpty(rolesEditModel.ASSelectRolesList) ? string.Empty : rolesEditModel.ASSelectRolesList.Replace('P', ' '));
            }

            //integrate reports roles checkbox values.
            if (!string.IsNullOrEmpty(rolesEditModel.AIRSelectRolesList))
            {
                strTaskList = strTaskList + (string.IsNullOrEmpty(strTaskList) ? string.Empty : ",") +
                              (string.IsNullOrEmpty(rolesEditModel.AIRSelectRolesList) ? string.Empty : rolesEditModel.AIRSelectRolesList.Replace('P', ' '));
            }

            if (strName != string.Empty && strCompanyId != string.Empty)
            {
                // Cleared before re-adding, so the saved role holds exactly the selected ids; with
                // nothing selected it is saved with none.
                m_EditRole.PermmissionList.Clear();
                if (strTaskList != string.Empty)
                {
                    string[] arr = strTaskList.Split(',');
                    if (arr != null && arr.Length > 0)
                    {
                        for (int i = 0; i <= arr.Length - 1; i++)
                        {
                            // Trim drops the space left where the P was. A part that is not an
                            // integer throws FormatException out of this method.
                            int iPermissionId = Convert.ToInt32(arr[i].Trim());
                            m_EditRole.AddPermision(iPermissionId);
                        }
                    }
                }

                m_EditRole.RoleName = strName;
                m_EditRole.RoleDescription = strDesc;
                bool resetRolePermissions = false;
                // Compared case-insensitively and before CompanyID is overwritten, so only a real
                // change of company triggers the grant rebuild below.
                if (String.Compare(strCompanyId, m_EditRole.CompanyID, true) != 0)
                {
                    resetRolePermissions = true;
                }
                m_EditRole.CompanyID = strCompanyId;
                if (m_EditRole.Update())
                {
                    IsSuccess = true;
                }

                if (resetRolePermissions == true)
                {
                    // UpdateProjectRoles is evaluated first, so grants are rebuilt even when
                    // Update returned false, though the result then stays false.
                    IsSuccess = UpdateProjectRoles(m_EditRole, resetRolePermissions) && IsSuccess;
                }
            }
            return IsSuccess;
        }

        /// <summary>
        /// Writes the role's grants, template-level first; if that step fails, it returns false
        /// without touching any project. It then walks every contract and, for each project whose
        /// customer company or that company's servicer matches the role's company
        /// (case-insensitive), writes project-level grants. A failing project makes the result
        /// false, but the loop keeps going.
        /// </summary>
        public bool UpdateProjectRoles(AMSBusinessLayer.Role newRole, bool resetPermissions)
        {
            bool bResult = true;
            // IsServiceCompany of the role's company decides between W and R grants in both helper
            // calls below.
            AMSBusinessLayer.Company roleCompany = new AMSBusinessLayer.Company(_dbProvider, newRole.CompanyID);

            bResult = SetTemplatePermissionForNewRole(newRole, roleCompany.IsServiceCompany);
            if (!bResult)
                return bResult;

            foreach (
                AdminStudio.Data.RelationalObjects.Contract contract in
                    AdminStudio.Data.RelationalObjects.Contract.get_All(_dbProvider))
            {
                AMSBusinessLayer.Project dependentProject = new AMSBusinessLayer.Project(_dbProvider,
                    contract.ContractID);
                if (
                    String.Compare(newRole.CompanyID, dependentProject.CustomerCompany.CompanyID, true) == 0
                    ||
                    String.Compare(newRole.CompanyID, dependentProject.CustomerCompany.ServicerCompanyID, true) ==
                    0)
                {
                    bResult = SetProjectPermissionsForNewRole(dependentProject, newRole, roleCompany.IsServiceCompany,
                        resetPermissions) && bResult;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Writes the project's item grants for the role, optionally first deleting its
        /// AMS_ItemRole rows, and returns true only if every statement runs without an exception.
        /// On an exception the transaction is rolled back if it was started and the method returns
        /// false. The connection is closed in every case.
        /// </summary>
        public bool SetProjectPermissionsForNewRole(AMSBusinessLayer.Project project, AMSBusinessLayer.Role role,
            bool isServicerCompanyRole, bool resetPermissions)
        {
            DBConnection cn = null;
            IDbTransaction trans = null;
            bool functionReturnValue = false;
            try
            {
                cn = _dbProvider.GetConnection();
                // Opens only if the provider returns a connection that is not already open.
                if ((cn.State != ConnectionState.Open))
                {
                    cn.Open();
                }

                trans = cn.BeginTransaction();

                IDataParameter roleIdParameter = _dbProvider.CreateParameter("@RoleID", role.RoleID);
                IDataParameter projectIdParameter = _dbProvider.CreateParameter("@ProjectID", project.ProjectID);
                IDataParameter templateIdParameter = _dbProvider.CreateParameter("@TemplateID",
                    project.Template.TemplateID);
                IDataParameter deploymentTemplateIdParameter = _dbProvider.CreateParameter("@DeploymentTemplateID",
                    project.DeploymentTemplate.TemplateID);

                // The delete is keyed on RoleID alone, so it clears every AMS_ItemRole row of the
                // role, not only those for this project.
                if (resetPermissions)
                {
                    string strQueryResetAMS_ItemRole = "DELETE AMS_ItemRole WHERE RoleID = @RoleID";
                    _dbProvider.ExecuteNonQuery(CommandType.Text, strQueryResetAMS_ItemRole,
                        new IDataParameter[] {roleIdParameter});
                }

                IDataParameter permissionTypeIdParameter = null;

                // Service-company roles, and every role where feature S4 is available, get "W";
                // all others get "R". The same rule appears in SetTemplatePermissionForNewRole.
                if (isServicerCompanyRole)
                {
                    permissionTypeIdParameter = _dbProvider.CreateParameter("@PermissionType", "W");
                }
                else if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.S4))
                {
                    permissionTypeIdParameter = _dbProvider.CreateParameter("@PermissionType", "W");
                }
                else
                {
                    permissionTypeIdParameter = _dbProvider.CreateParameter("@PermissionType", "R");
                }
                // Workflow items first, then data items, both drawn from the project's template
                // and its deployment template.
                _dbProvider.ExecuteNonQuery(CommandType.Text, strQueryInsertRole,
                    new IDataParameter[]
                        {
                            projectIdParameter, roleIdParameter, permissionTypeIdParameter, templateIdParameter,
                            deploymentTemplateIdParameter
                        });
                _dbProvider.ExecuteNonQuery(CommandType.Text, strQueryInsertItemRole,
                    new IDataParameter[]
                        {
                            projectIdParameter, roleIdParameter, permissionTypeIdParameter, templateIdParameter,
                            deploymentTemplateIdParameter
                        });

                // Reached only when both inserts, and the optional delete, ran without throwing.
                trans.Commit();
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                // Rollback errors are caught as well, so no exception leaves the method and the
                // caller sees only false.
                try
                {
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                }
                catch (Exception ex1)
                {
                    IDbConnection con = trans.Connection;
                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Creates a new Role, given the desired Names and Description
        /// Returns true for success, false for failure
        /// </summary>
        /// <param name="rolesEditModel">Name, description, company and permissions of the new Role</param>
        public bool CreateNewRole(RolesEditModel rolesEditModel)
        {
            bool IsSuccess = false;
            string strName = rolesEditModel.RoleName;
            string strDesc = rolesEditModel.RoleDesc;
            string strCompanyId = rolesEditModel.CompanyId;
            string strTaskList = "";
            // Same P-to-space join as in UpdateRole. Convert.ToInt32 accepts trailing white space,
            // so "42 " parses to 42 without Trim.
            strTaskList = string.IsNullOrEmpty(rolesEditModel.WFMSelectRolesList) ? string.Empty : rolesEditModel.WFMSelectRolesList.Replace('P', ' ');
            if (!string.IsNullOrEmpty(rolesEditModel.ASSelectRolesList))
            {
                strTaskList = strTaskList + (string.IsNullOrEmpty(strTaskList) ? string.Empty : ",") +
                              (string.IsNullOrEmpty(rolesEditModel.ASSelectRolesList) ? string.Empty : rolesEditModel.ASSelectRolesList.Replace('P', ' '));
            }

            //integrate reports roles checkbox values.
            if (!string.IsNullOrEmpty(rolesEditModel.AIRSelectRolesList))
            {
                strTaskList = strTaskList + (string.IsNullOrEmpty(strTaskList) ? string.Empty : ",") +
                              (string.IsNullOrEmpty(rolesEditModel.AIRSelectRolesList) ? string.Empty : rolesEditModel.AIRSelectRolesList.Replace('P', ' '));
            }

            if (strName != string.Empty && strCompanyId != string.Empty)
            {
                // Stays null when no ids are selected, and the role is then built with a null
                // permission table.
                Hashtable hashtable = null;
                if (strTaskList != string.Empty)
                {
                    hashtable = new Hashtable();
                    string[] arr = strTaskList.Split(',');
                    if (arr != null && arr.Length > 0)
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {

                            // Ids must be distinct, because Hashtable.Add throws on a repeated key
                            // and nothing here catches it. A non-numeric part throws
                            // FormatException the same way.
                            int iPermissionId = Convert.ToInt32(arr[i]);
                            Permission permission = Permission.get_Instance(_dbProvider, iPermissionId);
                            // An id for which get_Instance returns null is skipped, so it never
                            // reaches the role.
                            if (permission != null)
                            {
                                hashtable.Add(iPermissionId, permission);
                            }
                        }
                    }
                }

                AMSBusinessLayer.Role role = new AMSBusinessLayer.Role(_dbProvider, strName, strCompanyId, strDesc,
                    hashtable);
                // Grants are written only after Update succeeds. resetPermissions is false, so no
                // existing AMS_ItemRole rows are deleted for this role.
                if (role.Update())
                {
                    if (UpdateProjectRoles(role, false))
                    {
                        IsSuccess = true;
                    }
                }
            }
            return IsSuccess;
        }

        /// <summary>
        /// Inserts template-level grants for the role into every template, taking a connection and
        /// transaction per template. Returns true only when at least one template exists and none
        /// throws. With no templates it returns false, which makes UpdateProjectRoles stop before
        /// any project.
        /// </summary>
        private bool SetTemplatePermissionForNewRole(AMSBusinessLayer.Role role, bool isServicerCompanyRole)
        {
            DBConnection cn = null;
            IDbTransaction trans = null;
            bool functionReturnValue = false;
            try
            {
                IDataParameter roleIdParameter = _dbProvider.CreateParameter("@RoleID", role.RoleID);
                IDataParameter permissionTypeIdParameter = null;

                if (isServicerCompanyRole)
                {
                    permissionTypeIdParameter = _dbProvider.CreateParameter("@PermissionType", "W");
                }
                else if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.S4))
                {
                    permissionTypeIdParameter = _dbProvider.CreateParameter("@PermissionType", "W");
                }
                else
                {
                    permissionTypeIdParameter = _dbProvider.CreateParameter("@PermissionType", "R");
                }

                foreach (var template in AdminStudio.Data.RelationalObjects.Template.get_All(_dbProvider))
                {
                    // A connection and a transaction are taken afresh for each template.
                    cn = _dbProvider.GetConnection();
                    if ((cn.State != ConnectionState.Open))
                    {
                        cn.Open();
                    }
                    IDataParameter templateIdParameter = _dbProvider.CreateParameter("@TemplateID", template.TemplateID);
                    trans = cn.BeginTransaction();

                    _dbProvider.ExecuteNonQuery(CommandType.Text, strQueryInsertTemplateRole,
                        new IDataParameter[] {templateIdParameter, roleIdParameter, permissionTypeIdParameter});
                    _dbProvider.ExecuteNonQuery(CommandType.Text, strQueryInsertItemTemplateRole,
                        new IDataParameter[] {templateIdParameter, roleIdParameter, permissionTypeIdParameter});

                    trans.Commit();
                    functionReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one on a later template, makes the whole result false.
                functionReturnValue = false;
                try
                {
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                }
                catch (Exception ex1)
                {
                    IDbConnection con = trans.Connection;
                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }

            return functionReturnValue;
        }
    }
}
