/*
 * Builds the data sets behind a dashboard: project names, open requests, request assignments,
 * completed requests, issues and DAR applications for one company. Most methods look up the
 * company, then pick one of two query variants. A service company whose user holds
 * ADMIN_Tpl_ManageProjects gets the admin variant, and everyone else gets the user variant. Each
 * variant first loads a named query from the XML store through dbProvider, falls back to inline
 * SQL when that lookup is empty, and fills in quote-escaped ids. The final SQL string goes to
 * GetGridResults, which returns typed rows. GetDARAppsData skips the branching and the XML lookup
 * and uses inline SQL only.
 */
using System;
using System.Collections.Generic;
using System.Data; // Needed to import: IDataReader, IDataParameter, IDbCommand, DataTable, SQLDataTable, DataRow, DataView, DataSet, etc.
using AMSBusinessLayer;
using WFM.Data.ViewModels.Dashboard;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;


namespace WFM.DataService
{
    /// <summary>
    /// Every query here is built by string concatenation or string.Format, so every caller-supplied
    /// value must pass through EscapeSqlLiteral before it reaches the SQL text.
    /// </summary>
    public class DashboardService : LogicServiceBase<IDashboardService>, IDashboardService
    {

		/// <summary>
		/// fetch project names based on company type
		/// </summary>
		/// <param name="LoggedInUser"></param>
		/// <param name="strUserCompanyID"></param>
		/// <returns></returns>
		public IEnumerable<DBModel> GetCompanyProjectNames(WFMUser LoggedInUser, string strUserCompanyID)
		{
		
			string strQuery = string.Empty;
			List<DBModel> dbData = new List<DBModel>();

            // The Company is loaded from the database on each call and is not cached, so each
            // dashboard method pays for its own lookup.
            Company oActiveCompany = new Company(dbProvider, strUserCompanyID);
			// Both tests must pass for the admin branch. A non-service company whose user holds
			// the permission still gets the user branch, and a service company user without it
			// does too.
			if (oActiveCompany.IsServiceCompany && LoggedInUser.HasPermission(WFM_UI_Permission.ADMIN_Tpl_ManageProjects))
			{
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetCompanyProjectAdmin");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// Only one format argument is passed, so the admin XML template may use {0}
					// alone. A {1}, or an undoubled literal brace, would make string.Format throw
					// FormatException. The template itself must supply the quotes around {0}.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID));
				}
				else
				{
                    // Rows come from companies served by the user's company through
                    // AMS_ServiceCompanyJoin, or from the user's company itself. The sc join is an
                    // inner join, so a company contributes rows only when it has at least one join
                    // row. distinct collapses the repeats produced when a company has several join
                    // rows.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName " +
                        "from  AMS_Company as cmpy " +
                            "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                            "inner join AMS_ServiceCompanyJoin as sc on sc.CompanyID = cmpy.CompanyID " +
                        "where  " +
                            "((cmpy.CompanyID = sc.CompanyID and sc.ServiceCompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') OR (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "')) " +
                            "AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                            "and proj.IsTestContract = 0";
                }
			}
			else
			{
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetCompanyProjectUser");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// The user template receives two arguments: {0} is the company id and {1} is
					// the logged-in person's id.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID), EscapeSqlLiteral(LoggedInUser.PersonID));
				}
				else
				{
                    // Unlike the XML variant, this inline SQL does not use PersonID. It returns
                    // every non-test project of the user's company.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName " +
                        "from  AMS_Company as cmpy " +
                            "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                        "where  " +
                            "(cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') " +
                            "AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                            "and proj.IsTestContract = 0";
                }
			}
		
            // The XML query and the inline SQL both feed the same DBModel result, so their
            // selected column names should stay in step.
            return GetGridResults<DBModel>(strQuery);            
        }

        /// <summary>
        /// fetch request data based on company type
        /// </summary>
        /// <param name="LoggedInUser"></param>
        /// <param name="strUserCompanyID"></param>
        /// <returns></returns>
        public IEnumerable<DBRequestModel> GetRequestData(WFMUser LoggedInUser, string strUserCompanyID)
        {
			string strQuery = string.Empty;
			List<DBRequestModel> dbData = new List<DBRequestModel>();
            Company oActiveCompany = new Company(dbProvider, strUserCompanyID);
			// This is the same admin gate as in GetCompanyProjectNames. Keeping the conditions
			// identical keeps the dashboard panels consistent for a given user.
			if (oActiveCompany.IsServiceCompany && LoggedInUser.HasPermission(WFM_UI_Permission.ADMIN_Tpl_ManageProjects))
			{
				// Result for Service Company Admin
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetRequestDataAdmin");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// As with the other admin templates, only {0} (the escaped company id) is
					// available to the XML text.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID));
				}
				else
				{
                    // RequestStatus is computed in SQL from the database clock, not the web server
                    // clock. For example, with RiskDate on Monday and DueDate on Friday, a
                    // Wednesday read gives 'At Risk' and a Saturday read gives 'Late'. A NULL
                    // DueDate makes the first test unknown, so the RiskDate test decides. If both
                    // dates are NULL the result is 'On Time'. Requests with StatusSummary 90,
                    // which GetCompletedRequestData selects, are excluded here.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, req.ApplicationLName as RequestName, " +
                            "case when (Current_Timestamp > req.DueDate) then 'Late' " +
                                 "when (Current_Timestamp >= req.RiskDate) then 'At Risk' " +
                                 "else 'On Time'" +
                            "end as RequestStatus, " +
                            "majit.WFMajorItemName as RequestPhase, majit.SortOrder as SortOrder " +
                            "from  AMS_Company as cmpy " +
                                "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_ServiceCompanyJoin as sc on sc.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_Application as req on (req.CompanyID = cmpy.CompanyID and req.ContractID = proj.ContractID) " +
                                "inner join AMS_WFMajorItemTpl as majit on majit.WFMajorItemID = req.CurrentWFMajorItemID " +
                             "where " +
                                "((cmpy.CompanyID = sc.CompanyID and sc.ServiceCompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') OR (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "')) " +
                                "AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary <> 90 and req.IsTestApplication = 0 and proj.IsTestContract = 0" +
                             " order by majit.SortOrder";
                }
				
			}
			else
			{
				// Result for Normal Company Admin
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetRequestDataUser");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// {0} is the company id and {1} is the person id, the same order as the other
					// user templates.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID), EscapeSqlLiteral(LoggedInUser.PersonID));
				}
				else
				{
                    // The inline user query limits requests to those whose UploadBy equals the
                    // logged-in person, so a user sees only requests they uploaded. Rows are
                    // ordered by the phase SortOrder.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, req.ApplicationLName as RequestName, " +
                            "case when (Current_Timestamp > req.DueDate) then 'Late'  " +
                                 "when (Current_Timestamp >= req.RiskDate) then 'At Risk'  " +
                                 "else 'On Time'" +
                            "end as RequestStatus, " +
                            "majit.WFMajorItemName as RequestPhase, majit.SortOrder as SortOrder" +
                            " from  AMS_Company as cmpy " +
                                "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_Application as req on (req.CompanyID = cmpy.CompanyID and req.ContractID = proj.ContractID) " +
                                "inner join AMS_WFMajorItemTpl as majit on majit.WFMajorItemID = req.CurrentWFMajorItemID " +
                            "where cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "' and cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary <> 90 and req.IsTestApplication = 0 and proj.IsTestContract = 0 " +
                                "and req.UploadBy='" + EscapeSqlLiteral(LoggedInUser.PersonID) + "' " +
                            " order by majit.SortOrder ";
                }
			}
			
            // When the phase sort order matters to the caller, the XML templates must also keep
            // the order by SortOrder clause.
            return GetGridResults<DBRequestModel>(strQuery);
        }

        /// <summary>
        /// fetch request assignment data for service companies
        /// </summary>
        /// <param name="LoggedInUser"></param>
        /// <param name="strUserCompanyID"></param>
        /// <returns></returns>
        public IEnumerable<DBRequestAssignmentModel> GetRequestAssignmentData(WFMUser LoggedInUser, string strUserCompanyID)
        {
			string strQuery = string.Empty;
			// This empty list is the result for callers who fail the admin gate, because no query
			// runs for them.
			IEnumerable<DBRequestAssignmentModel> dbData = new List<DBRequestAssignmentModel>();
			
            Company oActiveCompany = new Company(dbProvider, strUserCompanyID);
            // Assignment data exists only for service-company admins. There is no user variant,
            // unlike the other dashboard methods.
            if (oActiveCompany.IsServiceCompany && LoggedInUser.HasPermission(WFM_UI_Permission.ADMIN_Tpl_ManageProjects))
            {
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetAssignment");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// Only {0}, the company id, is supplied to this template.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID));
				}
				else
				{
                    // Requests without an AMS_AppAssignments row drop out because of the inner
                    // join. The left join to AMS_PersonRole yields 'Unassigned' when the assigned
                    // person has no role row. A person with two roles produces two joined rows,
                    // but RoleID is not selected, so distinct reduces them to one.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, req.ApplicationLName as RequestName, " +
                            "case when (Current_Timestamp > req.DueDate) then 'Late'  " +
                                 "when (Current_Timestamp >= req.RiskDate) then 'At Risk'  " +
                                 "else 'On Time'" +
                            "end as RequestStatus, " +
                            "majit.WFMajorItemName as RequestPhase, " +
                            "case when (prole.RoleID is null) then 'Unassigned' " +
                                 "else prsn.UserName " +
                            "end as UserName " +
                            "from  AMS_Company as cmpy " +
                                "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_ServiceCompanyJoin as sc on sc.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_Application as req on (req.CompanyID = cmpy.CompanyID and req.ContractID = proj.ContractID) " +
                                "inner join AMS_WFMajorItemTpl as majit on majit.WFMajorItemID = req.CurrentWFMajorItemID " +
                                "inner join AMS_AppAssignments as appass on appass.ApplicationID = req.ApplicationID " +
                                "inner join AMS_Person as prsn on prsn.PersonID = appass.PersonID " +
                                "left outer join AMS_PersonRole as prole on prole.PersonID = prsn.PersonID " +
                            "where ((cmpy.CompanyID = sc.CompanyID and sc.ServiceCompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') OR (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "')) AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary <> 90 and req.IsTestApplication = 0 and proj.IsTestContract = 0";
                } 
				
				// The query runs only inside the admin branch, so non-admin calls never touch the
				// database beyond loading the Company.
				dbData = GetGridResults<DBRequestAssignmentModel>(strQuery);
			}
			                
			return dbData;
		}

		/// <summary>
		/// fetch completed request data based on company type
		/// </summary>
		/// <param name="LoggedInUser"></param>
		/// <param name="strUserCompanyID"></param>
		/// <returns></returns>
		public IEnumerable<DBCompletedRequestModel> GetCompletedRequestData(WFMUser LoggedInUser, string strUserCompanyID)
		{
			string strQuery = string.Empty;
			List<DBCompletedRequestModel> dbData = new List<DBCompletedRequestModel>();
		
            Company oActiveCompany = new Company(dbProvider, strUserCompanyID);

            // This is the same admin gate as the other methods. Completed data follows the same
            // service-company visibility rules as open requests.
            if (oActiveCompany.IsServiceCompany && LoggedInUser.HasPermission(WFM_UI_Permission.ADMIN_Tpl_ManageProjects))
            {
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetCompletedRequestAdmin");
				if (!string.IsNullOrEmpty(strQuery))
				{
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID));
				}
				else
				{
                    // Completed requests are those with StatusSummary = 90 and a non-null
                    // ApplicationEndDate. The open-request queries use StatusSummary <> 90, so the
                    // two sets never overlap.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, req.ApplicationLName as RequestName, " +
                            "req.ApplicationEndDate as RequestEndDate " +
                            "from  AMS_Company as cmpy " +
                                "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_ServiceCompanyJoin as sc on sc.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_Application as req on (req.CompanyID = cmpy.CompanyID and req.ContractID = proj.ContractID) " +
                             "where ((cmpy.CompanyID = sc.CompanyID and sc.ServiceCompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') OR (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "')) " +
                                "AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary = 90 and req.ApplicationEndDate is not null " +
                                "and req.IsTestApplication = 0 and proj.IsTestContract = 0";
                } 					
			}
			else
			{
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetCompletedRequestUser");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// The person id is passed as {1}, although the inline fallback below does not
					// use it.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID), EscapeSqlLiteral(LoggedInUser.PersonID));
				}
				else
				{
                    // This fallback returns every completed non-test request of the user's
                    // company, with no filter by uploader.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, req.ApplicationLName as RequestName, " +
                            "req.ApplicationEndDate as RequestEndDate " +
                            "from  AMS_Company as cmpy " +
                                "inner join AMS_Contracts as proj on proj.CompanyID = cmpy.CompanyID " +
                                "inner join AMS_Application as req on (req.CompanyID = cmpy.CompanyID and req.ContractID = proj.ContractID) " +
                             "where (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary = 90 and req.ApplicationEndDate is not null " +
                                "and req.IsTestApplication = 0 and proj.IsTestContract = 0";
                }						
			}
		
			// RequestEndDate is selected from ApplicationEndDate, so the DBCompletedRequestModel
			// consumer depends on that alias.
			return GetGridResults<DBCompletedRequestModel>(strQuery);
		}

        /// <summary>
        /// Fetch Issue dashboard data
        /// </summary>
        /// <param name="LoggedInUser"></param>
        /// <param name="strUserCompanyID"></param>
        /// <returns></returns>
        public IEnumerable<DBIssueModel> GetIssueData(WFMUser LoggedInUser, string strUserCompanyID)
        {
			string strQuery = string.Empty;
			List<DBIssueModel> dbData = new List<DBIssueModel>();
			
            Company oActiveCompany = new Company(dbProvider, strUserCompanyID);
			// This is the same admin gate as above. It decides whether issues from served
			// companies are included.
			if (oActiveCompany.IsServiceCompany && LoggedInUser.HasPermission(WFM_UI_Permission.ADMIN_Tpl_ManageProjects))
			{
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetIssueAdmin");
				if (!string.IsNullOrEmpty(strQuery))
				{
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID));
				}
				else
				{
                    // Comma-style joins behave as inner joins, so an issue whose person has no
                    // AMS_PersonRole row is dropped. A person with two roles yields two rows that
                    // differ in RoleName. Issues with status 3, and issues on requests with
                    // StatusSummary 90, are excluded.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, iss.IssueAbstract as Issue, prsn.UserName, roles.RoleName " +
                            "from AMS_Issues as iss, AMS_Person as prsn, AMS_Application as req, AMS_Contracts as proj, AMS_Company as cmpy, " +
                                "AMS_PersonRole as proles, AMS_Roles as roles, AMS_ServiceCompanyJoin as sc " +
                            "where iss.status <> 3 and iss.PersonID = prsn.PersonID and iss.ApplicationID = req.ApplicationID and req.ContractID = proj.ContractID " +
                                "and req.CompanyID = cmpy.CompanyID " +
                                "and proles.PersonID = prsn.PersonID and proles.RoleID = roles.RoleID " +
                                "and ((cmpy.CompanyID = sc.CompanyID and sc.ServiceCompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') OR (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "')) AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary <> 90 " +
                                "and req.IsTestApplication = 0 and proj.IsTestContract = 0";
                } 
				
			}
			else
			{
				strQuery = dbProvider.GetQueryFromXmlFile("DashBoard_GetIssueUser");
				if (!string.IsNullOrEmpty(strQuery))
				{
					// {0} is the company id and {1} is the person id.
					strQuery = string.Format(strQuery, EscapeSqlLiteral(strUserCompanyID), EscapeSqlLiteral(LoggedInUser.PersonID));
				}
				else
				{
                    // The user fallback keeps only issues whose PersonID is the logged-in user.
                    // Each of that user's roles still adds its own row.
                    strQuery = "select distinct cmpy.CompanyName as CompanyName, proj.ContractName as ProjectName, iss.IssueAbstract as Issue, prsn.UserName, roles.RoleName " +
                            "from AMS_Issues as iss, AMS_Person as prsn, AMS_Application as req, AMS_Contracts as proj, AMS_Company as cmpy, " +
                                "AMS_PersonRole as proles, AMS_Roles as roles " +
                            "where iss.status <> 3 and iss.PersonID = prsn.PersonID and iss.ApplicationID = req.ApplicationID and req.ContractID = proj.ContractID " +
                                "and req.CompanyID = cmpy.CompanyID " +
                                "and proles.PersonID = prsn.PersonID and proles.RoleID = roles.RoleID " +
                                "and (cmpy.CompanyID='" + EscapeSqlLiteral(strUserCompanyID) + "') AND cmpy.CompanyName<>'AMS_SYSTEM' " +
                                "and req.StatusSummary <> 90 " +
                                "and req.IsTestApplication = 0 and proj.IsTestContract = 0 " +
                                "and prsn.PersonID='" + EscapeSqlLiteral(LoggedInUser.PersonID) + "' ";
                }						
			}
            return GetGridResults<DBIssueModel>(strQuery);
		}	

        /// <summary>
        /// fetch dar apps of the company
        /// </summary>
        /// <param name="LoggedInUser"></param>
        /// <param name="strUserCompanyID"></param>
        /// <returns></returns>
        public IEnumerable<DBDARAppsModel> GetDARAppsData(WFMUser LoggedInUser, string strUserCompanyID)
        {
            // No admin gate or XML query is used here. Only the company id filters the rows.
            string strQuery = string.Empty;
			List<DBDARAppsModel> dbData = new List<DBDARAppsModel>();
			
			// The left joins keep view rows that have no matching AMS_Application. For those rows,
			// IsTestApplication is null, which the OR clause lets through, and WFPhase and
			// SortOrder come back null. A null SelectedActionID is reported as -1 through
			// COALESCE.
			strQuery = "select projects.ContractName as ProjectName, darview.Name as ApplicationName, " +
			           "COALESCE(darview.SelectedActionID, -1) as ApplicationState, step.WFMajorItemName as WFPhase " +
					   " , step.SortOrder as SortOrder " +
				       "from DAR_ProjectApplicationsView darview " +
					   "inner join AMS_Contracts projects on darview.ProjectID = projects.ContractID " +
					   "left outer join AMS_Application requests on (requests.ApplicationID = darview.ApplicationID) " +
					   "left outer join AMS_WFMajorItemTpl step on requests.CurrentWFMajorItemID = step.WFMajorItemID " +
					   "where (requests.IsTestApplication = 0 OR requests.IsTestApplication is null) " +
					   "and projects.IsTestContract = 0 and projects.CompanyID = '"+ EscapeSqlLiteral(strUserCompanyID) + "' ";
			
			// The rows are returned in whatever order the database produces, because this query
			// has no order by clause.
			return GetGridResults<DBDARAppsModel>(strQuery);
		}

        /// <summary>
        /// escapes a value for use inside a quoted SQL literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlLiteral(object value)
        {
            // Only single quotes are doubled. For example, O'Brien becomes O''Brien, which stays
            // inside a quoted literal. Convert.ToString turns a null argument into an empty string
            // rather than throwing. Braces are left as they are, which is safe here only because
            // values are escaped before being passed as string.Format arguments, not as part of
            // the template.
            return Convert.ToString(value).Replace("'", "''");
        }

    }
}
