/*
 * Backs the work-assignment screens by filling SQL format templates with quote-doubled ids,
 * running them through the inherited dbProvider, and mapping the rows to grid, dropdown and popup
 * view models. The edit-popup builders chain several lookups: workflow details, then the
 * application's companies, then roles for the first company (or for all related companies), then
 * user accounts with time off for the first role. Role lists can gain a synthetic workflow-owner
 * row with an empty role id, which SaveUserAssignmentDetails later recognises. Time-off and
 * AdminStudio services are resolved from the MVC DependencyResolver on each call rather than
 * stored.
 */
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Globalization;
using AdminStudio.Search.People;
using AdminStudio.Trace;
using AMSBusinessLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Inherits dbProvider and GetGridResults from LogicServiceBase; the only per-instance state is
    /// the SQL template strings below.
    /// </summary>
    public class WorkAssignmentService : LogicServiceBase<IWorkAssignmentService>, IWorkAssignmentService
    {
        /// <summary>
        /// The application id fills {0} in both halves. The first half yields the company that owns
        /// the application's contract, tagged CmpOrder '2'. The second half yields every service
        /// company linked to that company through AMS_ServiceCompanyJoin, tagged '1'. UNION drops
        /// duplicate rows, and nothing here sorts by CmpOrder.
        /// </summary>
        string sqlGetCompanies = @"SELECT CMP.CompanyName,CMP.CompanyID,'2'as CmpOrder FROM AMS_company CMP
                    INNER JOIN ams_application ap on ap.ApplicationID = '{0}'
                    INNER JOIN AMS_Contracts CT ON  CMP.CompanyID =CT.CompanyID AND CT.ContractID = ap.ContractID
                    UNION
                    select c2.companyname, c2.CompanyID ,'1' as CmpOrder from AMS_company c1, AMS_ServiceCompanyJoin sc, AMS_company c2 
                    where c1.companyid in (SELECT CMP.CompanyID FROM AMS_company CMP
                    INNER JOIN ams_application ap on ap.ApplicationID = '{0}'
                    INNER JOIN AMS_Contracts CT ON  CMP.CompanyID =CT.CompanyID AND CT.ContractID = ap.ContractID)
                    and c1.CompanyID=sc.CompanyID  
                    and c2.CompanyID=sc.ServiceCompanyID";
        /// <summary>
        /// Inner joins mean an application with no matching current major item, contract or company
        /// returns no row at all.
        /// </summary>
        string sqlGetWorkflowDetails = "SELECT ap.ApplicationLName, wfm.WFMajorItemName,ac.ContractName,ac.ContractId,acmp.CompanyName,ap.CompanyID From AMS_Application ap INNER JOIN AMS_WFMajorItemTpl wfm ON ap.ApplicationID='{0}' and ap.CurrentWFMajorItemID = wfm.WFMajorItemID INNER JOIN AMS_Contracts ac ON ac.ContractID=ap.ContractID INNER JOIN AMS_Company acmp ON acmp.CompanyID=ap.CompanyID ";
        /// <summary>
        /// SaveUserAssignmentDetails only checks whether this count is zero, to choose between
        /// adding a new assignment and updating or removing the existing one.
        /// </summary>
        string sqlGetAppCount = "SELECT count(*) as cnt from AMS_AppAssignments where ApplicationID='{0}' and RoleID='{1}'";

        /// <summary>
        /// Field initializers run once per service instance, so the phase labels are localized with
        /// Language.GetString at construction and baked into the SQL as literals. StatusSummary
        /// codes not listed yield a NULL StatusSummaryText. Status compares assigned (ascnt) with
        /// required (rlcnt) role counts, for example rlcnt 3 with ascnt 1 gives 'Partial', ascnt 3
        /// gives 'Yes', ascnt 0 gives 'No', and rlcnt 0 gives 'NA'. The left outer join adds
        /// WorkflowFamily from 'Application Families' containers owned by company {0} or its
        /// customer companies; an application with several such containers appears once per
        /// container.
        /// </summary>
        string sqlAssignWorksList = @"Select * FROM (SELECT ApplicationID,ApplicationLName,ContractID,"
                                  + "CompanyID,rlcnt, CASE WHEN StatusSummary= 0 THEN '" + AdminStudio.Globalization.Language.GetString("DATA_ENTRY_PHASE") + "'"
                                  + " WHEN StatusSummary= 10 THEN '" + AdminStudio.Globalization.Language.GetString("WORK_PHASE") + "'"
                                  + " WHEN StatusSummary= 20 THEN '" + AdminStudio.Globalization.Language.GetString("CUSTOMER_ACCEPTANCE_PHASE") + "'"
                                  + " WHEN StatusSummary= 30 THEN '" + AdminStudio.Globalization.Language.GetString("LAST_PHASE") + "'"
                                  + " WHEN StatusSummary= 90 THEN '" + AdminStudio.Globalization.Language.GetString("COMPLETED_PHASE") + "'"
                                  + " WHEN StatusSummary= 40 THEN '" + AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE") + "'"
                                  + " WHEN StatusSummary= 1010 THEN '" + AdminStudio.Globalization.Language.GetString("MERGE_PHASE") + "' END as StatusSummaryText, "
                                  + " CompanyAppSeqNo,CurrentWFMajorItemID,CurrentWFMinorItemID,UploadDate,"
                                  + " ParentApplicationID,CompanyName,ContractName,RequestPrefix,"
                                  + " ascnt,MajorItem,MinorItemDesc,ContainerName,"
                                  + " CASE WHEN rlcnt > 0 AND ascnt > 0 AND ascnt < rlcnt THEN 'Partial'" 
                                  + "      WHEN rlcnt > 0 AND ascnt > 0 THEN 'Yes'"
                                  + "      WHEN rlcnt > 0 THEN 'No'" 
                                  + "      ELSE 'NA' END as Status "
                                  + " FROM fn_GetWorkAssignments('{0}','{1}')) a left outer join (SELECT CT.ContainerTypeName, CE.ContainedObjectGUID, "
                                  + " CC.ContainerName as WorkflowFamily FROM AMS_ContainerEntries CE INNER JOIN "
                                  + " AMS_Containers CC ON CE.ContainerGUID = CC.ContainerGUID "
                                  + " INNER JOIN AMS_ContainerTypes CT ON CC.ContainerTypeGUID = "
                                  + " CT.ContainerTypeGUID WHERE (CT.ContainerTypeName = 'Application Families') "
                                  + " AND (CT.CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin " 
                                  + " WHERE ServiceCompanyID = '{0}') OR CT.CompanyID = '{0}')) b on a.ApplicationID=b.ContainedObjectGUID ";

        /// <summary>
        /// Uses the same Status and phase-text rules and the same WorkflowFamily join as
        /// sqlAssignWorksList. Its rows come from fn_GetWorkAssignmentsbyAccount, which takes only
        /// the company id and returns all of that function's columns.
        /// </summary>
        string sqlAssignWorksbyAccount = "select * FROM (Select *, CASE WHEN rlcnt > 0 AND ascnt > 0 AND ascnt < rlcnt THEN 'Partial'" 
                                       + "      WHEN rlcnt > 0 AND ascnt > 0 THEN 'Yes'" 
                                       + "      WHEN rlcnt > 0 THEN 'No'" 
                                       + "      ELSE 'NA' END as Status " 
                                       + " ,CASE WHEN StatusSummary = 0 THEN '" + AdminStudio.Globalization.Language.GetString("DATA_ENTRY_PHASE") + "'" 
                                       + " WHEN StatusSummary= 10 THEN '" + AdminStudio.Globalization.Language.GetString("WORK_PHASE") + "'" 
                                       + " WHEN StatusSummary= 20 THEN '" + AdminStudio.Globalization.Language.GetString("CUSTOMER_ACCEPTANCE_PHASE") + "'" 
                                       + " WHEN StatusSummary= 30 THEN '" + AdminStudio.Globalization.Language.GetString("LAST_PHASE") + "'" 
                                       + " WHEN StatusSummary= 90 THEN '" + AdminStudio.Globalization.Language.GetString("COMPLETED_PHASE") + "'" 
                                       + " WHEN StatusSummary= 40 THEN '" + AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE") + "'" 
                                       + " WHEN StatusSummary= 1010 THEN '" + AdminStudio.Globalization.Language.GetString("MERGE_PHASE") + "' END as StatusSummaryText " 
                                       + " FROM fn_GetWorkAssignmentsbyAccount('{0}')) a left outer join (SELECT CT.ContainerTypeName, CE.ContainedObjectGUID, "
                                      + " CC.ContainerName as WorkflowFamily FROM AMS_ContainerEntries CE INNER JOIN "
                                      + " AMS_Containers CC ON CE.ContainerGUID = CC.ContainerGUID "
                                      + " INNER JOIN AMS_ContainerTypes CT ON CC.ContainerTypeGUID = "
                                      + " CT.ContainerTypeGUID WHERE (CT.ContainerTypeName = 'Application Families') "
                                      + " AND (CT.CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin "
                                      + " WHERE ServiceCompanyID = '{0}') OR CT.CompanyID = '{0}')) b on a.ApplicationID=b.ContainedObjectGUID ";

        /// <summary>
        /// Placeholder order is role, person, application; RemoveAssignment passes its arguments in
        /// that order.
        /// </summary>
        string sqlRemoveAssignment = "DELETE FROM AMS_APPASSIGNMENTS WHERE RoleID = '{0}' AND PersonID = '{1}' AND ApplicationID = '{2}'";
        /// <summary>
        /// Returns the role ids attached to one workflow minor step;
        /// getFilteredRolesListForWorkFlowAssignment uses this to narrow role lists.
        /// </summary>
        string sqlGetWFStepAssignRoles = "select roleid from AMS_WfMinorStepRoles where WFMinorItemID = '{0}'";

        /// <summary>
        /// escapes a value for use inside a quoted SQL or filter literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns>string</returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Brien becomes O''Brien inside a '...' literal, both
            // in SQL text and in DataTable.Select filters. A null input stays null, and
            // string.Format renders it as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        ///<inheritdoc/>
        public IEnumerable<AssignWorksListModel> GetAssignWorksList(string companyId, string status, string mode)
        {
            // Starts with no tables, so in mode "0" GetAssignedRoles returns an empty string for
            // every row.
            DataSet dsAssignValues = new DataSet();
            string sqlQuery;
            // Only the exact string "0" picks the company-and-status list; any other mode, null
            // included, uses the by-account query and preloads role names.
            if (mode == "0")
            {
                sqlQuery = string.Format(sqlAssignWorksList, EscapeSql(companyId), EscapeSql(status));
            }
            else
            {
                // Reads every assignment with its role name, for all applications, so that role
                // names can be looked up in memory per grid row instead of querying once per row.
                string sqlIsAdministrator = @"select t.Personid ,c.rolename as RoleName ,t.applicationid from AMS_AppAssignments t ,ams_roles c ,ams_personrole ar  where ar.personid=t.personid and ar.roleid=t.roleid   and ar.roleid=c.roleid   ";

                // This dataset is read only by GetAssignedRoles in the loop below.
                dsAssignValues = dbProvider.ExecuteDataset(CommandType.Text, sqlIsAdministrator);
                sqlQuery = string.Format(sqlAssignWorksbyAccount, EscapeSql(companyId));
            }

            // Maps each result row onto AssignWorksListModel by column name.
            IList<AssignWorksListModel> appList = GetGridResults<AssignWorksListModel>(sqlQuery);
            foreach (AssignWorksListModel wk in appList.AsEnumerable())
            {
                // Fills Roles with the comma-joined names of all roles the row's person holds on
                // the row's application.
                wk.Roles = GetAssignedRoles(dsAssignValues, Convert.ToString(wk.ApplicationID), Convert.ToString(wk.PersonId));
            }

            return appList;
        }
        /// <summary>
        /// returns list of all the  roles assigned against an appplication
        /// </summary>
        /// <param name="dsAssignValues"></param>
        /// <param name="uiApplicationID"></param>
        /// <returns></returns>
        private string GetAssignedRoles(DataSet dsAssignValues, string uiApplicationID, string uiAssignedPersonID)
        {
            // Builds a comma-separated role list from the preloaded assignment table and returns
            // an empty string when there is no table or no matching row.
            int rowCount = 0;
            string strRoleName = string.Empty;

            // Mode "0" in GetAssignWorksList passes a DataSet with no tables, which ends here.
            if (dsAssignValues.Tables.Count == 0)
            {
                return strRoleName;
            }

            // Matches on both application and person; quotes in either value are doubled so the
            // filter expression stays well formed.
            DataRow[] dRow = dsAssignValues.Tables[0].Select("ApplicationId='" + EscapeSql(uiApplicationID.ToString()) + "' and Personid='" + EscapeSql(uiAssignedPersonID) + "'");
            if (dRow.Length > 0)
            {
                for (rowCount = 0; rowCount <= dRow.GetLength(0) - 1; rowCount++)
                {
                    // Each name is followed by a comma, so rows Reviewer and Approver build
                    // "Reviewer,Approver,".
                    strRoleName = strRoleName + Convert.ToString(dRow[rowCount]["Rolename"]) + ",";
                }
            }
            // Trim(',') removes the trailing comma from the example above, giving
            // "Reviewer,Approver".
            return strRoleName.Trim(',');
        }

        /// <summary>
        /// To get a list of Companies to populate the dropdown
        /// </summary>
        /// <param name="appId"></param>
        /// <returns>IList<SelectListItem></returns>
        public IList<SelectListItem> GetCompaniesByAppId(string appId)
        {
            // A null appId throws at ToString. The dropdown order is the row order from the UNION,
            // since the query has no ORDER BY.
            string sqlCompanies = string.Format(sqlGetCompanies, EscapeSql(appId.ToString()));
            //DS used to firl teh Company ComboBox  id should be Company ID and  text  should be Company Name
            return dbProvider.ExecuteDataset(CommandType.Text, sqlCompanies).Tables[0].AsEnumerable().Select(rd => new SelectListItem
            {
                Text = rd["CompanyName"].ToString(),
                Value = rd["CompanyId"].ToString()
            }).ToList();
        }

        /// <summary>
        /// to fill the modal popup  gettting values based on application id 
        /// </summary>
        /// <param name="appId"></param>
        /// <returns>AssignWorksViewModel</returns>
        public AssignWorksViewModel GetAssingEditModel(string appId, string wfstepminoritemid = null)
        {
            // When appId is null or empty, a blank model is returned without touching the
            // database.
            AssignWorksViewModel model = new AssignWorksViewModel();
            if (!string.IsNullOrEmpty(appId))
            {

                string sqlWorkflowDetails = string.Format(sqlGetWorkflowDetails, EscapeSql(appId));
                // Loads application name, workflow item, contract and company from the single
                // workflow-details row.
                model = RelationFactory.GetObjectResults<AssignWorksViewModel>(dbProvider, typeof(AssignWorksViewModel), sqlWorkflowDetails);
                // Set after loading because the details query does not return the application id.
                model.ApplicationId = appId.ToString();
                model.CompaniesList = GetCompaniesByAppId(appId);
                // Expects the companies query to return at least one row; the first company
                // becomes the default selection for the popup.
                model.CompanyID = model.CompaniesList.FirstOrDefault().Value.ToString();
                // Roles are loaded for the default company only, and are filtered by the workflow
                // step when one is given.
                model.rolesModel = GetRolesByCompany(model.CompaniesList.FirstOrDefault().Value.ToString(), appId, Convert.ToString(model.ContractId), wfstepminoritemid);
                // Users are listed for the first role with an empty search and groups shown; with
                // no roles, usersModel keeps whatever the new model held.
                if (model.rolesModel.Count() > 0)
                    model.usersModel = GetTimeOffUserAccountsByRoles(model.CompaniesList.FirstOrDefault().Value.ToString(), model.rolesModel.FirstOrDefault().RoleId.ToString(), "", true);
            }

            return model;
        }

        /// <summary>
        ///  to fill the modal popup  gettting values based on application id
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public AssignWorksViewModel GetAssingEditModelWithAllRoles(string appId, string wfstepminoritemid = null)
        {
            // Same steps as GetAssingEditModel, except that roles are gathered across all
            // companies related to the default company.
            AssignWorksViewModel model = new AssignWorksViewModel();
            if (!string.IsNullOrEmpty(appId))
            {

                string sqlWorkflowDetails = string.Format(sqlGetWorkflowDetails, EscapeSql(appId));
                model = RelationFactory.GetObjectResults<AssignWorksViewModel>(dbProvider, typeof(AssignWorksViewModel), sqlWorkflowDetails);
                model.ApplicationId = appId.ToString();
                model.CompaniesList = GetCompaniesByAppId(appId);
                model.CompanyID = model.CompaniesList.FirstOrDefault().Value.ToString();

                // This is the only step that differs from GetAssingEditModel; the users list still
                // uses the first role in the combined list.
                model.rolesModel = GetRolesforAllCompanys(model.CompaniesList.FirstOrDefault().Value.ToString(), appId, Convert.ToString(model.ContractId), wfstepminoritemid);
                if (model.rolesModel.Count() > 0)
                    model.usersModel = GetTimeOffUserAccountsByRoles(model.CompaniesList.FirstOrDefault().Value.ToString(), model.rolesModel.FirstOrDefault().RoleId.ToString(), "", true);
            }

            return model;

        }

        /// <summary>
        /// gets the filtered roles based on workflow step
        /// </summary>
        /// <param name="wfstepminoritemid"></param>
        /// <returns></returns>
        public List<string> getFilteredRolesListForWorkFlowAssignment(string wfstepminoritemid)
        {
            // Returns an empty list both when the step has no roles and when the query fails, and
            // callers treat both as "no step filter".
            List<string> outRolesList = new List<string>();

            DataSet dsAssignValues = new DataSet();
            // A null step id is formatted as an empty string, giving WFMinorItemID = ''.
            string sqlGetFilteredRolesFrmStep = string.Format(sqlGetWFStepAssignRoles, EscapeSql(wfstepminoritemid));
            //gets the Filtered user roles here by workflow step
            try
            {
                // Role ids are copied as strings in row order.
                dsAssignValues = dbProvider.ExecuteDataset(CommandType.Text, sqlGetFilteredRolesFrmStep);

                if (dsAssignValues != null && dsAssignValues.Tables.Count > 0)
                {
                    foreach (DataRow item in dsAssignValues.Tables[0].Rows)
                    {
                        outRolesList.Add(item["RoleID"].ToString());
                    }

                }
                return outRolesList;
            }
            catch
            {
                // Swallows any database error, so a failing lookup leaves the role list
                // unfiltered.
                return outRolesList;
            }
        }

        /// <summary>
        /// returns viewmodel for roles of all the related companies,
        /// filtered by the workflow step and with the next time off
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="appId"></param>
        /// <param name="contractId"></param>
        /// <param name="wfstepminoritemid"></param>
        /// <returns>IList<RolesViewModel></returns>
        public IList<RolesViewModel> GetRolesforAllCompanys(string companyId, string appId, string contractId = null, string wfstepminoritemid = null, int timeFilter = 3)
        {
            // Builds one role list across a service company and its customer companies, optionally
            // narrowed to the roles of a workflow step, and sets the next time off on each
            // assigned person.
            Company cmp = new Company(dbProvider, companyId);
            ArrayList companyIds = null;
            // A service company contributes its customers plus itself. Any other company is
            // replaced by its servicer, which contributes the servicer's customers plus the
            // servicer.
            if (cmp.IsServiceCompany)
            {
                companyIds = cmp.GetCustomerCompanies();
                companyIds.Add(cmp.CompanyID);
            }
            else
            {
                Company cmpServicer = new Company(dbProvider, cmp.ServicerCompanyID);
                ArrayList arrayList = cmpServicer.GetCustomerCompanies();
                companyIds = arrayList;
                companyIds.Add(cmp.ServicerCompanyID);
            }
            IList<RolesViewModel> rolesList = new List<RolesViewModel>();

            // Every entry in companyIds must be a string, or the cast in foreach throws. Roles are
            // appended in company order.
            foreach (string company in companyIds)
            {
                var rolesbyCompany = GetRolesByCompany(company, appId, contractId, wfstepminoritemid);
                if (rolesbyCompany != null && rolesbyCompany.Count > 0)
                {
                    rolesList = rolesList.Concat(rolesbyCompany).ToList();
                }
            }
            IList<RolesViewModel> filteredRolesList = new List<RolesViewModel>();
            // A null step id gives an empty list here, which skips the filter below.
            List<string> filteredRolesIds = getFilteredRolesListForWorkFlowAssignment(wfstepminoritemid);
            if (filteredRolesIds.Count > 0)
            {
                foreach (string roleId in filteredRolesIds)
                {
                    // Matches role ids case-insensitively and keeps only the first role row per
                    // id. A role that appears once per assigned person therefore contributes one
                    // row.
                    var filteredRole = rolesList.Where(m => m.RoleId.Equals(roleId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (filteredRole != null)
                    {
                        filteredRolesList.Add(filteredRole);
                    }
                }
            }
            // When the step filter matched nothing, the full unfiltered list is kept.
            if (filteredRolesList.Count > 0)
            {

                // The workflow-owner row is found before rolesList is replaced, because the
                // filtered list cannot contain it: its RoleId is empty.
                var workflowOwner = rolesList.Where(m => m.IsAdminstudioRole.Equals(true)).FirstOrDefault();
                // From here rolesList and filteredRolesList are the same list object, so the owner
                // row added next also ends up in the returned list, after the step roles.
                rolesList = filteredRolesList;
                if (workflowOwner != null)
                {
                    filteredRolesList.Add(workflowOwner);
                }

            }

            ITimeOffService timeOffService = DependencyResolver.Current.GetService(typeof(ITimeOffService)) as ITimeOffService;
            foreach (RolesViewModel viewModel in rolesList)
            {
                // Skips placeholder rows such as "Not Assigned" and rows without a person id,
                // which includes the owner row.
                if (!String.IsNullOrEmpty(viewModel.UserName) && !viewModel.UserName.Equals("Not Assigned") && !String.IsNullOrEmpty(viewModel.PersonId))
                {
                    // timeFilter defaults to 3 and is passed unchanged to the time-off service.
                    viewModel.NextTimeOff = timeOffService.GetTimeOff(viewModel.PersonId, timeFilter);
                }
            }
            return rolesList;
        }

        /// <summary>
        /// to get the roles based by company
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="appId"></param>
        /// <param name="contractId"></param>
        /// <returns>IList<RolesViewModel></returns>
        public IList<RolesViewModel> GetRolesByCompany(string companyId, string appId, string contractId = null, string wfstepminoritemid = null, bool getRetRols = false)
        {
            // Builds one row per current role assignment for a company and application. It then
            // appends a workflow-owner row when the contract runs the AdminStudio workflow and the
            // company is the current user's company.
            IList<RolesViewModel> rolesList = new List<RolesViewModel>();
            List<RolesViewModel> outRolesList = new List<RolesViewModel>();
            //get asssignments list by Company ID and app id
            UserWorkAssignmentDetail userWorkDtl = new UserWorkAssignmentDetail();
            // Each returned entry is cast to UserWorkAssignmentDetail in the loop below.
            IList dwUsrAs = AppAssignments.GetCurrentWorkAssignments(dbProvider, companyId, appId);

            ITimeOffService timeOffService = DependencyResolver.Current.GetService(typeof(ITimeOffService)) as ITimeOffService;

            // loading all the roles of the company and creating not assigned options if the user assignment is not present
            RolesViewModel model = null;
            foreach (UserWorkAssignmentDetail usr in dwUsrAs)
            {
                model = new RolesViewModel();
                model.RoleId = usr.roleID;
                model.RoleName = usr.roleName;
                model.PersonId = usr.personID;
                // Only an empty string becomes "Not Assigned"; a null userName passes through
                // unchanged.
                model.UserName = (usr.userName == string.Empty) ? "Not Assigned" : usr.userName;
                // Catches the null case left by the line above, so a null name becomes "(No
                // resources found in this role)" and an empty one stays "Not Assigned".
                model.UserName = (string.IsNullOrEmpty(model.UserName)) ? "(No resources found in this role)" : model.UserName;

                rolesList.Add(model);

            }

            #region "AST Assignment"

            // The && order means the AdminStudio service is resolved and queried only when a
            // contract id is given. The company must equal CurrentUser.CompanyId exactly, which is
            // a case-sensitive string comparison.
            if (!string.IsNullOrEmpty(contractId) && (DependencyResolver.Current.GetService(typeof(IAdminStudioService)) as IAdminStudioService).CheckASWorkflow(contractId) && companyId.Equals(CurrentUser.CompanyId))
            {
                string sqlcmd = "Select ISNULL(ASUserName,'') from AMS_APPLICATION WHERE APPLICATIONID ='{0}'";
                sqlcmd = string.Format(sqlcmd, EscapeSql(appId));
                // ISNULL turns a null ASUserName into an empty string. With no application row,
                // however, the scalar is null and the Length check throws, so the application must
                // exist.
                string asUserName = (string)dbProvider.ExecuteScalar(CommandType.Text, sqlcmd);
                if (asUserName.Length <= 0)
                {
                    asUserName = "Not Assigned";
                }

                // Strips one trailing colon from the localized label, so a label such as "Owner:"
                // becomes "Owner".
                string asdRoleName = Language.GetString("AdminStudio_Workflow_Owner_");
                if (asdRoleName.EndsWith(":"))
                {
                    asdRoleName = asdRoleName.Remove(asdRoleName.Length - 1, 1);
                }

                // The empty RoleId and IsAdminstudioRole mark this as the owner row.
                // GetRolesforAllCompanys finds it by the flag, and SaveUserAssignmentDetails
                // treats an empty role id as an owner assignment.
                rolesList.Add(new RolesViewModel { RoleId = "", RoleName = asdRoleName, UserName = asUserName, IsAdminstudioRole = true });

            }
            #endregion

            return rolesList;
        }

        /// <summary>
        /// to get the roles for populating roles combobox
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="appId"></param>
        /// <param name="contractId"></param>
        /// <returns>IList<SelectListItem></returns>
        public IList<SelectListItem> GetRolesForCompany(string companyId, string appId, string contractId = null)
        {
            IList<SelectListItem> rolesList = new List<SelectListItem>();

            // {0} is the company and {1} the contract. The Text and Value aliases let
            // GetGridResults map the rows straight onto SelectListItem. DISTINCT and ORDER BY give
            // each role once, sorted by name.
            string sqlGetRolesForCompany = "select distinct r.RoleName as Text, r.RoleID as Value  from AMS_Roles r, AMS_ItemRole i where r.RoleID=i.RoleID  and i.ContractID='{1}'   and r.CompanyID='{0}' and i.DataWFType=2 order by r.RoleName";


            //get asssignments list by Company ID and app id
            AMSBusinessLayer.UserWorkAssignmentDetail userWorkDtl = new AMSBusinessLayer.UserWorkAssignmentDetail();

            sqlGetRolesForCompany = string.Format(sqlGetRolesForCompany, EscapeSql(companyId), EscapeSql(contractId));

            rolesList = GetGridResults<SelectListItem>(sqlGetRolesForCompany);

            #region "AST Assignment"
            // Uses the same owner-row conditions as GetRolesByCompany, so the dropdown and the
            // role grid offer the owner entry in the same cases.
            if (!string.IsNullOrEmpty(contractId) && (DependencyResolver.Current.GetService(typeof(IAdminStudioService)) as IAdminStudioService).CheckASWorkflow(contractId) && companyId.Equals(CurrentUser.CompanyId))
            {
                string sqlcmd = "Select  ISNULL(ASUserName,'') as ASUserName from AMS_APPLICATION WHERE APPLICATIONID ='{0}'";

                sqlcmd = string.Format(sqlcmd, EscapeSql(appId));
                string asUserName = (string)dbProvider.ExecuteScalar(CommandType.Text, sqlcmd);

                string asdRoleName = Language.GetString("AdminStudio_Workflow_Owner_");
                if (asdRoleName.EndsWith(":"))
                {
                    asdRoleName = asdRoleName.Remove(asdRoleName.Length - 1, 1);
                }
                // Appended after the sorted roles, with an empty Value so that saving the
                // selection follows the owner path in SaveUserAssignmentDetails.
                rolesList.Add(new SelectListItem { Value = "", Text = asdRoleName });

            }

            #endregion

            return rolesList;
        }

        /// <summary>
        /// to get the user accounts list based on roles 
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="roleId"></param>
        /// <param name="searchText"></param>
        /// <param name="showGroups"></param>
        /// <returns>IList<UserAccounts></returns>
        public IList<UserAccounts> GetUserAccountsByRoles(string companyId, string roleId, string searchText, bool showGroups, bool isEmailExists = false)
        {
            // Finds people in the role whose names start with searchText, returning names and
            // email, and including groups when showGroups is set.
            DataSet roleUsers = AdminStudio.Search.People.PeopleSearch.ExecuteSearchForRoleEx(dbProvider, companyId, roleId, searchText, SearchType.StartsWith, true, InformationLevel.NamesAndEmail, false, showGroups);

            // Counts each person's assignments on applications that are not in StatusSummary 90
            // and whose status is active. A role filter is added only when roleId is given, so an
            // empty roleId counts assignments across all roles.
            string sqlGetApps = string.Format(@"select cast(asg.personid as varchar(36)) personid,count(asg.applicationid) as AssignedAppCount  from ams_appAssignments asg with (nolock), AMS_ApplicationStatus apps  with (nolock), AMS_Application app  with (nolock) where app.applicationid=asg.applicationid and 
app.statussummary<>90 and 
app.AppStatusID=apps.StatusID and 
apps.IsActive=1 {0} Group by asg.personid ", string.IsNullOrEmpty(roleId) ? string.Empty : string.Format("and asg.RoleID = '{0}'", EscapeSql(roleId)));
            DataSet assignedApps = dbProvider.ExecuteDataset(CommandType.Text, sqlGetApps);

            // Both tables are joined on lower-cased PersonID as a left outer join, so a person
            // with no counted assignments still appears with AppAssignedCount "0".
            var persons = roleUsers.Tables[0];
            var appAsg = assignedApps.Tables[0];
            IList<UserAccounts> personlist = new List<UserAccounts>();
            // With isEmailExists set, only people who have an email or a UserType of 2 are kept.
            if (isEmailExists)
            {
                personlist = (from person in persons.AsEnumerable()
                              join appAssigned in appAsg.AsEnumerable()
                              on person.Field<string>("PersonID").ToLower() equals appAssigned.Field<string>("PersonID").ToLower()
                              into gj
                              from subset in gj.DefaultIfEmpty()
                              where !String.IsNullOrEmpty(person.Field<string>("email")) || person.Field<int>("UserType") == 2
                              select new UserAccounts
                              {
                                  PersonID = person.Field<string>("PersonID").ToString(),
                                  UserName = person.Field<string>("UserName").ToString(),
                                  Email = Convert.ToString(person.Field<string>("email")),
                                  AppAssignedCount = Convert.ToString(subset == null ? 0 : subset.Field<int>("AssignedAppCount")),
                                  FullName = Convert.ToString(person.Field<string>("FullName")),
                                  UserType = GetUserTypeString(Convert.ToString(person.Field<int>("UserType")))
                              }).ToList();
            }
            else
            {
                personlist = (from person in persons.AsEnumerable()
                              join appAssigned in appAsg.AsEnumerable()
                              on person.Field<string>("PersonID").ToLower() equals appAssigned.Field<string>("PersonID").ToLower()
                              into gj
                              from subset in gj.DefaultIfEmpty()
                              select new UserAccounts
                              {
                                  PersonID = person.Field<string>("PersonID").ToString(),
                                  UserName = person.Field<string>("UserName").ToString(),
                                  Email = Convert.ToString(person.Field<string>("email")),
                                  AppAssignedCount = Convert.ToString(subset == null ? 0 : subset.Field<int>("AssignedAppCount")),
                                  FullName = Convert.ToString(person.Field<string>("FullName")),
                                  UserType = GetUserTypeString(Convert.ToString(person.Field<int>("UserType"))),
                              }).ToList();
            }


            return personlist;
        }
        ///<inheritdoc/>
        public IList<TimeOffUserAccounts> GetTimeOffUserAccountsByRoles(string companyId, string roleId, string searchText, bool showGroups, bool isEmailExists = false, int timePeriod = 0)
        {
            // Wraps the plain account list with each person's next time off.
            List<UserAccounts> userList = GetUserAccountsByRoles(companyId, roleId, searchText, showGroups).ToList();
            ITimeOffService timeOffService = DependencyResolver.Current.GetService(typeof(ITimeOffService)) as ITimeOffService;
            List<TimeOffUserAccounts> retList = new List<TimeOffUserAccounts>();
            foreach (UserAccounts accnt in userList)
            {
                Guid inGuid = Guid.Empty;
                // Accounts whose PersonID does not parse as a Guid are dropped from the result
                // rather than passed to the time-off service.
                if (Guid.TryParse(accnt.PersonID, out inGuid))
                {
                    TimeOffUserAccounts acc = new TimeOffUserAccounts();
                    acc.AppAssignedCount = accnt.AppAssignedCount;
                    acc.Email = accnt.Email;
                    acc.FullName = accnt.FullName;
                    acc.PersonID = accnt.PersonID;
                    acc.UserName = accnt.UserName;
                    acc.UserType = accnt.UserType;
                    // timePeriod defaults to 0 here, while GetRolesforAllCompanys passes 3 by
                    // default.
                    acc.NextTimeOff = timeOffService.GetTimeOff(acc.PersonID,timePeriod);
                    retList.Add(acc);
                }

            }
            return retList;
        }

        /// <summary>
        /// Maps a numeric user-type string to a display label; any value not matching the three
        /// handled members gives "Unknown".
        /// </summary>
        private string GetUserTypeString(string userType)
        {
            AdminStudio.Search.People.PersonType pt;
            // The return value is ignored. A failed parse leaves pt at the enum's zero value, and
            // a numeric string for an undefined member still parses, so for example "7" reaches
            // the default branch unless 7 is one of the three cases.
            Enum.TryParse<AdminStudio.Search.People.PersonType>(userType, out pt);
            switch (pt)
            {
                case PersonType.DatabaseUser:
                    userType = "Database";
                    break;
                case PersonType.LdapGroup:
                    userType = "LDAP Group";
                    break;
                case PersonType.LdapUser:
                    userType = "LDAP User";
                    break;
                default:
                    userType = "Unknown";
                    break;
            }
            return userType;
        }

        /// <summary>
        /// to save the user assignment
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="loggedInUserId"></param>
        /// <param name="roleId"></param>
        /// <param name="roleSelectPersonId"></param>
        /// <param name="contractId"></param>
        /// <param name="selectedPerson"></param>
        /// <returns>bool</returns>
        public bool SaveUserAssignmentDetails(string appId, string loggedInUserId, string roleId, string roleSelectPersonId, string contractId, string selectedPerson)
        {


            // Saves one role assignment for an application. An empty roleId on an
            // AdminStudio-workflow contract sets the owner name instead.
            var adminstudioService = DependencyResolver.Current.GetService(typeof(IAdminStudioService)) as IAdminStudioService;

            // This owner path is the only one that accepts an empty roleId; it stores
            // selectedPerson and ignores roleSelectPersonId.
            if (adminstudioService.CheckASWorkflow(contractId) && string.IsNullOrEmpty(roleId))
            {
                adminstudioService.SetAdminStudioUserName(appId, selectedPerson);
                return true;
            }


            // A null roleId throws here when the owner path did not apply. An empty roleId returns
            // false.
            if (roleId.Length > 0)
            {
                string asignedPersons = string.Empty;

                string sqlAppCount = string.Format(sqlGetAppCount, EscapeSql(appId), EscapeSql(roleId));
                // The scalar's string form is compared with "0" below, so any other count,
                // including values above 1, takes the update or remove branch.
                object appCount = dbProvider.ExecuteScalar(CommandType.Text, sqlAppCount);

                #region Trace Log

                TraceLog tl = dbProvider.GetTraceObject();

                #endregion

                // With no existing assignment, "NONE" means there is nothing to do, yet the method
                // still returns true.
                if (appCount.ToString() == "0")
                {
                    if (roleSelectPersonId != "NONE")
                    {
                        AMSBusinessLayer.AppAssignments.AddNewAssignment(dbProvider, loggedInUserId, appId.ToString(), roleId.ToString(), roleSelectPersonId);
                        tl.LogInfo("WorkAssignment: Add new assignment");
                    }
                }
                else
                {
                    // With an existing assignment, "NONE" removes it and any other person id
                    // replaces it; for example a count of 1 and "NONE" leads to RemoveAssignment.
                    if (roleSelectPersonId == "NONE")
                    {
                        AMSBusinessLayer.AppAssignments.RemoveAssignment(dbProvider, loggedInUserId, appId.ToString(), roleId.ToString());
                        tl.LogInfo("WorkAssignment: Add remove assignment");
                    }
                    else
                    {
                        AMSBusinessLayer.AppAssignments.UpdateAssignment(dbProvider, loggedInUserId, appId.ToString(), roleId.ToString(), roleSelectPersonId);
                        tl.LogInfo("WorkAssignment: UpdateAssignment");
                    }
                }
                // True means a role id was supplied, not that a row changed.
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// to delete the sleected usre assigment
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="personId"></param>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public bool RemoveAssignment(string roleId, string personId, string applicationId)
        {
            // Argument order must match the role, person, application placeholders of
            // sqlRemoveAssignment.
            string sqlRemove = string.Format(sqlRemoveAssignment, EscapeSql(roleId), EscapeSql(personId), EscapeSql(applicationId));
            try
            {
                // Runs the DELETE through ExecuteScalar. The method returns true even when no row
                // matched, and false only when the call throws.
                dbProvider.ExecuteScalar(CommandType.Text, sqlRemove);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
