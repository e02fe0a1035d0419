/*
 * Reads and writes project records (rows of AMS_Contracts) by formatting SQL text and running it
 * through dbProvider, and builds the view models used to list, search and edit projects and their
 * policy documents. Save first checks for a duplicate name inside the target company, then calls
 * AddProject or UpdateProject. Each of these writes the contract, then its SLA holidays and
 * work-day length, then its role auto-assignments, which come from the dictionary that
 * GetProjectForEdit builds through GetAutoassignmentWorkItems. Template pick lists pass through
 * IsValidTemplate, which runs several queries for each candidate template. Values from callers are
 * placed inside quoted SQL literals after EscapeSql doubles their single quotes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using AdminStudio.Data;
using AdminStudio.Globalization;
using AdminStudio.Search.People;
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Data.Model.RelationalObjects;
using Holiday = AMSBusinessLayer.Holiday;
using AdminStudio.Global;
using Newtonsoft.Json;

namespace WFM.DataService
{
    /// <summary>
    /// Every query goes through dbProvider, and the edit and list methods return models that pick
    /// lists and grids bind to directly. The only instance state is the sqlTemplateCount text that
    /// GetProjectStatus overwrites and the m_strLastError text written by the policy document
    /// helpers.
    /// </summary>
    public class ProjectService : LogicServiceBase<IProjectService>, IProjectService
    {
        #region Private

        #region sqlQueries

        /// <summary>
        /// Lists projects with their company, template and contact names. Inner joins drop
        /// contracts whose company or template row is missing, and left joins leave Customer or
        /// Servicer null when a contact is absent. Disabled 0 becomes 'Active' and any other value
        /// becomes 'Inactive'. The {0} company condition sits inside parentheses so that the OR in
        /// serviceCompanyCondition stays grouped before test contracts are excluded.
        /// </summary>
        private const string SqlForProjectList = "SELECT A.* ,case A.Disabled when 0 then 'Active' else 'Inactive' end as Status,B.CompanyName,C.TemplateName,D.UserName as Customer,E.UserName as Servicer FROM AMS_Contracts A  with (nolock) inner join AMS_Company B  with (nolock) on A.CompanyID=B.CompanyID inner join AMS_Templates C with (nolock) on A.TemplateID=C.TemplateID left join " +
                                                       "AMS_Person D with (nolock) on A.PrimaryClientContact=D.PersonId left join AMS_Person E with (nolock) on A.PrimarySCContact=E.PersonID  WHERE ({0} and A.IsTestContract!=1)";

        /// <summary>
        /// Appended after the closing parenthesis of the list query's WHERE clause; {0} receives
        /// "0" to keep enabled projects or "1" to keep disabled ones.
        /// </summary>
        private const string sqlProjectListcond = " and A.Disabled = {0} ";

        /// <summary>
        /// Single-project form of the list query. Here Status holds the raw Disabled value instead
        /// of the Active/Inactive text. {0} is the company condition and {1} the quoted contract
        /// id.
        /// </summary>
        private const string SqlForAProject = "SELECT A.* ,A.Disabled as Status,B.CompanyName,C.TemplateName,D.UserName as Customer,E.UserName as Servicer FROM AMS_Contracts A  with (nolock) inner join AMS_Company B  with (nolock) on A.CompanyID=B.CompanyID inner join AMS_Templates C with (nolock) on A.TemplateID=C.TemplateID left join " +
                                                      "AMS_Person D with (nolock) on A.PrimaryClientContact=D.PersonId left join AMS_Person E with (nolock) on A.PrimarySCContact=E.PersonID  WHERE ({0})  and A.contractid='{1}'";

        /// <summary>
        /// Removes a contract's auto-assignment rows that belong to any template other than {1}, so
        /// that after a template change only rows for the current template remain.
        /// </summary>
        private const string sqlCleareContractAutoAssignments = " DELETE FROM AMS_ContractAutoAssignments WHERE ContractId_ = '{0}' AND TemplateID_ <> '{1}'";

        /// <summary>
        /// Placeholder order is reversed compared with the previous query: {0} is the template and
        /// {1} the contract. Item roles of the contract survive only when their item is a workflow
        /// or data major item of that template.
        /// </summary>
        private const string sqlCleareItemRoles = " DELETE FROM AMS_ItemRole WHERE ContractID='{1}' AND ItemId not in " +
                                                   " (SELECT WFMajorItemID ItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = '{0}' " +
                                                   " UNION  SELECT  DataMajorItemID FROM AMS_DataMajorItemTpl  WHERE TemplateID ='{0}') ";

        /// <summary>
        /// Matches the company itself or any company it services through AMS_ServiceCompanyJoin.
        /// Both placeholders receive the same id.
        /// </summary>
        private const string serviceCompanyCondition = "A.CompanyID='{0}' OR A.CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}') ";
        /// <summary>
        /// Restricts results to exactly one company. It is the default scope in GetProjects,
        /// GetProjectForEdit and SearchProjects.
        /// </summary>
        private const string companyCondition = " A.CompanyID='{0}' ";

        /// <summary>
        /// DataType codes of data minor items, compared in the auto-assignment scans. Only the
        /// attribute and web-service types can turn on role selection.
        /// </summary>
        private const int DataTypeLdapAttributes = 12;
        private const int DataTypeLdapGroups = 14;
        private const int DataTypeExternalWebService = 15;

        /// <summary>
        /// Multiplies two counts, so the result is zero whenever either factor is zero. The first
        /// factor counts template, serviced-company and person row combinations, and the second
        /// counts standalone, enabled, type-0 templates that have populated workflow and data
        /// items. GetProjectStatus formats this field in place.
        /// </summary>
        private string sqlTemplateCount = " select ( (SELECT count(*) as totalcount FROM AMS_Templates t, ams_servicecompanyjoin sc,  ams_person p WHERE t.sCompanyID='{0}' and sc.companyid in " +
                                           " (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}') " +
                                           " and sc.companyid=p.companyid) " +
                                           " * (SELECT count(*) FROM AMS_Templates t,  ams_wfmajoritemtpl w, ams_datamajoritemtpl d " +
                                           " WHERE OriginalTemplateID IS NULL AND  t.status=1 and t.templateid=w.templateid and " +
                                           " t.templateid=d.templateid and " +
                                           " t.datamajorcnt>0 and t.wfmajorcnt>0 and w.wfminorcnt>0 and d.dataminorcnt>0 " +
                                           " and t.SCompanyID='{0}' AND (t.TemplateType='0')) )";
        /// <summary>
        /// Counts the cross product of templates owned by the company with person rows of the
        /// companies it services. It is above zero only when the company owns a template and at
        /// least one serviced company has a person.
        /// </summary>
        private string sqlActiveAndNoGlobalTemplateCount = "SELECT count(*) as totalcount FROM AMS_Templates t, ams_servicecompanyjoin sc, ams_person p " +
                                                           "WHERE t.sCompanyID='{0}' and sc.companyid in  " +
                                                           "(SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}') and sc.companyid=p.companyid";

        #region Policy Document Sql

        /// <summary>
        /// Policy document rows for one contract, mapped by column name onto PolicyDocumentList.
        /// </summary>
        private string sqlPolicyDocumentsByProject = "SELECT [PolicyDocID],[ContractID],[PolicyFileNameUNC],[PolicyDocName] FROM [AMS_Policy] WHERE ContractID = '{0}'";

        private string sqlPolicyDocumentEditQuery = "SELECT [PolicyDocID],[ContractID],[PolicyFileNameUNC],[PolicyDocName] FROM [AMS_Policy] WHERE PolicyDocID = '{0}'";

        /// <summary>
        /// A document counts as a duplicate only when name, file path and contract all match. The
        /// same name with a different path is allowed.
        /// </summary>
        private string sqlPolicyDocDuplicateChk = "SELECT COUNT(PolicyDocID) FROM [AMS_Policy] WHERE PolicyDocName = '{0}' AND PolicyFileNameUNC='{1}' AND [ContractID] = '{2}'";

        private string sqlPolicyDocumentDelete = "DELETE FROM AMS_Policy WHERE PolicyDocID = '{0}'";

        /// <summary>
        /// The caller supplies the new PolicyDocID. The values are plain literals, while the update
        /// below uses N-prefixed Unicode literals.
        /// </summary>
        private string sqlPolicyDocumentInsert = "INSERT INTO AMS_Policy (PolicyDocID, ContractID, PolicyFileNameUNC, PolicyDocName) " +
                                                  "VALUES ('{0}','{1}','{2}','{3}')";

        /// <summary>
        /// Only the path and the name change. The contract link of an existing document is never
        /// rewritten.
        /// </summary>
        private string sqlPolicyDocumentUpdate = "UPDATE AMS_Policy SET PolicyFileNameUNC = N'{0}', PolicyDocName = N'{1}' WHERE PolicyDocID = '{2}'";

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Holds the message from the most recent failed policy-document insert or update. A later
        /// success leaves the old text in place.
        /// </summary>
        private string m_strLastError = string.Empty;

        #endregion


        #endregion
        #region Project Service Methods

        /// <summary>
        /// Example: companyId "c1", Active, neither flag set gives "... WHERE ( A.CompanyID='c1'
        /// and A.IsTestContract!=1) and A.Disabled = 0 ". With status All the Disabled filter is
        /// left off entirely.
        /// </summary>
        public IEnumerable<ProjectsList> GetProjects(string companyId, ProjectStatus status, bool isServiceCompany = false, bool activeWFOnly = false)
        {
            string where = string.Empty;
            string newSQL = string.Empty;
            where = status == ProjectStatus.Active ? "0" : "1";
            string condition = string.Format(companyCondition, EscapeSql(companyId));

            if (isServiceCompany)
            {
                // Service-company callers also see projects of every company they service, not
                // just their own.
                condition = string.Format(serviceCompanyCondition, EscapeSql(companyId));
            }
            string sql = string.Format(SqlForProjectList, condition);

            if (activeWFOnly)
            {
                // Added after the closing parenthesis, so it ANDs with the whole company-and-test
                // filter rather than with one side of the OR.
                sql = string.Format("{0} and EnabledForNewWorkFlows=1", sql);
            }

            if (status == ProjectStatus.All)
            {
                newSQL = sql;
            }
            else
            {
                newSQL = sql + string.Format(sqlProjectListcond, where);
            }
            // GetGridResults maps the result columns onto ProjectsList by name, including the
            // computed Status, CompanyName, TemplateName, Customer and Servicer.
            return GetGridResults<ProjectsList>(newSQL);
        }

        /// <summary>
        /// Adding a project is enabled only when the template/person count is above zero and
        /// GetTemplates returns at least one template that also passes IsValidTemplate.
        /// </summary>
        public ProjectsStatus GetProjectStatus(string companyId)
        {
            var projectStatus = new ProjectsStatus();
            // Overwrites the instance field with its formatted text; the returned flag is computed
            // only from the next two lookups.
            sqlTemplateCount = string.Format(sqlTemplateCount, EscapeSql(companyId));
            var activeTemplateCountSql = string.Format(sqlActiveAndNoGlobalTemplateCount, EscapeSql(companyId));

            var templateCount = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, activeTemplateCountSql));
            IList<SelectListItem> templateList = new List<SelectListItem>();
            // GetTemplates runs several validation queries for each candidate template, so this is
            // the costliest step of the status check.
            templateList = GetTemplates(companyId);

            projectStatus.IsAddEnabled = templateCount > 0 && templateList.Count > 0;
            return projectStatus;
        }

        /// <summary>
        /// Builds the assignment choices. The company list holds exactly one entry, the company's
        /// own name and id, and roles are loaded only for a non-null companyId.
        /// </summary>
        public AssignContracts GetAssignContracts(string companyId)
        {
            var assignContract = new AssignContracts();
            AdminStudio.Data.RelationalObjects.AMS_Company company = AdminStudio.Data.RelationalObjects.AMS_Company.get_Instance(this.dbProvider, companyId);
            assignContract.CompaniesList.Add(new SelectListItem { Text = company.CompanyName, Value = companyId });

            if (companyId != null)
            {
                assignContract.RolesList = LoadRolesForCompany(companyId);
            }
            return assignContract;
        }

        /// <summary>
        /// Runs the people search for one role and maps the first result table into UserAccounts.
        /// Columns are read through ToString, so a DBNull value becomes an empty string. The
        /// numeric or named UserType goes through GetUserTypeString to become display text.
        /// </summary>
        public IList<UserAccounts> GetUserAccountsByRoles(string companyId, string roleId, string searchText, bool showGroups)
        {
            DataSet dsUsers = PeopleSearch.ExecuteSearchForRoleEx(this.dbProvider, companyId, roleId, "", SearchType.Users, true, InformationLevel.Append, true, true);


            var useraccldata = dsUsers.Tables[0].AsEnumerable().Select(row => new UserAccounts
            {
                PersonID = row["PersonID"].ToString(),
                UserName = row["UserName"].ToString(),
                Email = row["email"].ToString(),
                AppAssignedCount = row["AppAssignedCount"].ToString(),
                FullName = row["FullName"].ToString(),
                UserType = GetUserTypeString(row["UserType"].ToString())
            });
            return useraccldata.ToList();
        }

        /// <summary>
        /// Inserts one AMS_Holidays row per Holiday with a parameterized command. A null or empty
        /// list returns false at once, and null elements are skipped. The method returns false if
        /// any insert reports zero affected rows, but it keeps inserting the rest. An element that
        /// is not a Holiday makes the cast throw.
        /// </summary>
        public bool SetHolidays(string contractId, ArrayList arrIn)
        {
            if (arrIn == null || arrIn.Count == 0)
            {
                return false;
            }

            bool bRetVal = true;
            string strDelSQL = string.Empty;
            strDelSQL = " INSERT INTO AMS_Holidays(ContractID, HolidayName, HolidayDate) " +
                        "VALUES(@ContractID, @HolidayName, @HolidayDate)";

            for (int i = 0; i < arrIn.Count; i++)
            {
                var holiday = (Holiday)arrIn[i];
                if (holiday != null)
                {
                    var arrParams = new IDataParameter[3];
                    arrParams[0] = dbProvider.CreateParameter("@ContractID", contractId);
                    arrParams[1] = dbProvider.CreateParameter("@HolidayName", holiday.Name);
                    // .Date keeps only the calendar day. For example, 2 March 14:30 is stored as 2
                    // March 00:00, so a time of day never reaches the table.
                    var holidayDate = Convert.ToDateTime(holiday.Date).Date;
                    arrParams[2] = dbProvider.CreateParameter("@HolidayDate", holidayDate);

                    int nRet = dbProvider.ExecuteNonQuery(CommandType.Text, strDelSQL, arrParams);
                    if (nRet <= 0 && arrIn.Count > 0)
                    {
                        bRetVal = false;
                    }
                }
            }
            return bRetVal;

        }

        /// <summary>
        /// Returns true when another contract already has this name. Servicer-company users are
        /// checked across every company, while other users are checked only inside their own
        /// company.
        /// </summary>
        public bool DoesProjectNameExits(string projectName, string projectID, WFMUser user)
        {
            var query = string.Empty;
            if (user.IsServicerCompanyUser)
            {
                query =
    string.Format("SELECT Count(*)  FROM AMS_Contracts with (nolock) WHERE ContractName = '{0}'", projectName.Replace("'", "''"));
            }
            else
            {
                query = string.Format(
                     "SELECT Count(*)  FROM AMS_Contracts with (nolock) WHERE ContractName = '{0}' and CompanyID ='{1}'", projectName.Replace("'", "''"), EscapeSql(Convert.ToString(user.CompanyId)));
            }
            // An empty projectID means a new project. Any other value excludes that contract, so
            // renaming a project to its own current name does not count as a duplicate.
            if (projectID != "")
            {
                query = string.Format("{0} and contractid<>'{1}'", query, EscapeSql(projectID));
            }
            return Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, query)) > 0;

        }

        /// <summary>
        /// Returns false only for a duplicate name inside the target company. Otherwise it adds or
        /// updates and returns true; the add and update helpers return nothing, so their outcome
        /// does not change the result.
        /// </summary>
        public bool Save(ProjectEditModel projectEditModel, string loggedInCompanyId)
        {
            string sqlQuery = string.Empty;
            // An empty ContractId marks a new project. For an existing one, the contract itself is
            // excluded from the duplicate count.
            if (projectEditModel.ContractId == Guid.Empty)
                sqlQuery = "Select count(*) FROM AMS_Contracts with (nolock) WHERE CompanyID = '" + projectEditModel.CompanyId + "' AND ContractName = '" +
                           projectEditModel.ProjectName.Replace("'", "''") + "'";
            else
                sqlQuery = "Select count(*) FROM AMS_Contracts with (nolock) WHERE CompanyID = '" + projectEditModel.CompanyId + "' AND ContractName = '" +
                           projectEditModel.ProjectName.Replace("'", "''") + "' AND ContractID <> '" + projectEditModel.ContractId + "'";
            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sqlQuery)) > 0)
                return false; 

            // The same Guid.Empty test chooses between insert and update, matching the duplicate
            // query chosen above.
            if (projectEditModel.ContractId == Guid.Empty) 
                AddProject(projectEditModel, loggedInCompanyId);
            else 
                UpdateProject(projectEditModel, loggedInCompanyId);

            return true;
        }

        public bool HolidayExists(DateTime dateToAdd)
        {
            return false;
        }

        /// <summary>
        /// With a contractId, loads the stored project, its workflow counts, its SLA hours and its
        /// holidays. Without one, fills defaults for a new project. Both paths then attach company
        /// and template lists and the auto-assignment choices for the chosen template.
        /// </summary>
        public ProjectEditModel GetProjectForEdit(string contractId, string companyId, bool isServiceCompany = false)
        {
            var projectEditModel = new ProjectEditModel();
            string condition = string.Format(companyCondition, EscapeSql(companyId));
            if (isServiceCompany)
            {
                condition = string.Format(serviceCompanyCondition, EscapeSql(companyId));
            }
            // The SQL is built before the null test, but it is only executed in the branch where
            // contractId is set.
            string sql = string.Format(SqlForAProject, condition, EscapeSql(contractId));
            if (contractId != null)
            {
                // If no row matches the company scope and id, ContractId stays empty and the
                // Guid.Empty block below treats the model like a new project.
                projectEditModel = RelationFactory.GetObjectResults<ProjectEditModel>(dbProvider,
                                                            typeof(ProjectEditModel), sql);

                // Applications count as active or inactive through the IsActive flag of their
                // status row. Both counts are summed into WorkflowReferences and also shown as a
                // sentence.
                string clickedContract = string.Format("SELECT COUNT(*) AS CNT FROM AMS_Application A with (nolock) Inner Join AMS_ApplicationStatus AST with (nolock) on A.AppStatusId=AST.StatusID WHERE AST.IsActive=1 and ContractID = '{0}'", EscapeSql(contractId));
                var activeWorkflowCount = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, clickedContract));
                clickedContract = string.Format("SELECT COUNT(*) AS CNT FROM AMS_Application A with (nolock) Inner Join AMS_ApplicationStatus AST with (nolock) on A.AppStatusId=AST.StatusID WHERE AST.IsActive=0 and ContractID = '{0}'", EscapeSql(contractId));
                var inActiveWorkflowCount = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, clickedContract));

                var projectStatus = string.Format("This project contains {0} active workflows. This project contains {1} inactive workflows.", activeWorkflowCount, inActiveWorkflowCount);

                projectEditModel.WorkflowReferences = activeWorkflowCount + inActiveWorkflowCount;
                // Dates round-trip through strings: ToString, then client offset conversion, then
                // DateTime.Parse. Parsing depends on the current culture reading back its own
                // format.
                projectEditModel.StartDate = DateTime.Parse(GetLocalDateTime(projectEditModel.StartDate.ToString()));
                projectEditModel.EndDate = DateTime.Parse(GetLocalDateTime(projectEditModel.EndDate.ToString()));
                projectEditModel.Workflows = projectStatus;

                // Per-contract SLA settings. WorkDayLength is in minutes, and zero or a negative
                // value falls back to the global length.
                var sla = new SLAHolidays(contractId, dbProvider);
                int workingTime = sla.WorkDayLength;

                if (workingTime <= 0)
                    workingTime = sla.GlobalWorkDayLength;
                // Splits minutes into hours and minutes. Example: 510 gives modHours 30 and mins
                // (510-30)/60 = 8, so Hours is 8 and Minutes is 30. The casts succeed even for
                // values that have no named enum member.
                var modHours = workingTime % 60;
                var mins = (workingTime - modHours) / 60;
                projectEditModel.Hours = (Hours)mins;
                projectEditModel.Minutes = (Minutes)modHours;
                // Only a stored IncludeWeekends of 1 shows weekends as included. Any other value,
                // such as 0, sets ExcludeWeekends to true.
                projectEditModel.ExcludeWeekends = projectEditModel.IncludeWeekends == 1 ? false : true;

                if (sla.Holidays.Count > 0)
                {
                    // Holiday records from the SLA are copied field by field into view-model
                    // HolidayInfo entries.
                    foreach (Holiday holidayInfo in sla.Holidays)
                    {
                        var holidayViewModel = new HolidayInfo();
                        holidayViewModel.ID = holidayInfo.ID;
                        holidayViewModel.Name = holidayInfo.Name;
                        holidayViewModel.Date = holidayInfo.Date;
                        projectEditModel.HolidayInfo.Add(holidayViewModel);
                    }
                }
            }
            else
            {
                // Default name is the localized "Project_Starting" text plus today's short date.
                // Start is today and end is 180 days later. The round trip through
                // ToShortDateString drops the time of day.
                projectEditModel.ProjectName = Language.GetString("Project_Starting") + " " + DateTime.Now.ToShortDateString();
                projectEditModel.StartDate = DateTime.Parse(DateTime.Now.ToShortDateString());
                projectEditModel.EndDate = DateTime.Parse(DateTime.Now.AddDays(180).ToShortDateString());
                projectEditModel.WorkflowRequestPrefix = "AR";
                // On a fresh model Workflows is still empty, so this always stores the "not
                // available" text.
                projectEditModel.Workflows = string.IsNullOrEmpty(projectEditModel.Workflows)
                ? "Application information not available!" : projectEditModel.Workflows; 

                //To handle upgrade scenarios where Deployement is not licensed and only Admin Studio is licensed, by default Admin Studio prefix will be set as request prefix
                if (Activation.Instance.IsAvailable(Activation.Feature.Deployment)
                        || Activation.Instance.IsAvailable(Activation.Feature.RemoteControl))
                {
                    // "WF" replaces the default "AR" when either of the first two licensed
                    // features is present. The else branch keeps "AR".
                    projectEditModel.WorkflowRequestPrefix = "WF";
                }
                else if (Activation.Instance.IsAvailable(Activation.Feature.AdminStudio))
                {
                    projectEditModel.WorkflowRequestPrefix = "AR";
                }

                // New projects default to a due period of 5, a risk period of 2, and new workflows
                // allowed.
                projectEditModel.DefaultDuePeriod = 5;
                projectEditModel.RiskDuePeriod = 2;
                projectEditModel.SelectedNewWorkFlows = 1;
                // The "-1" id reads SLA defaults rather than a real contract's settings. Unlike
                // the edit path, ExcludeWeekends comes straight from the SLA object.
                var sla = new SLAHolidays("-1", dbProvider);
                int workingTime = sla.WorkDayLength;

                if (workingTime <= 0)
                    workingTime = sla.GlobalWorkDayLength;
                var modHours = workingTime % 60;
                var mins = (workingTime - modHours) / 60;
                projectEditModel.Hours = (Hours)mins;
                projectEditModel.Minutes = (Minutes)modHours;
                projectEditModel.ExcludeWeekends = sla.ExcludeWeekends;

                if (sla.Holidays.Count > 0)
                {
                    foreach (Holiday holidayInfo in sla.Holidays)
                    {
                        var holidayViewModel = new HolidayInfo();
                        holidayViewModel.ID = holidayInfo.ID;
                        holidayViewModel.Name = holidayInfo.Name;
                        holidayViewModel.Date = holidayInfo.Date;
                        projectEditModel.HolidayInfo.Add(holidayViewModel);
                    }
                }
            }

            // Both branches get the serviced-company list and the validated template list, so the
            // choices are the same for new and existing projects.
            projectEditModel.Company = GetCompanies(companyId);
            projectEditModel.Template = GetTemplates(companyId);

            if (projectEditModel.ContractId == Guid.Empty)
            {
                // With no company set, the first listed company is used. An empty list yields
                // null, TryParse fails, and CompanyId becomes Guid.Empty.
                string companyID = projectEditModel.CompanyId == Guid.Empty ? projectEditModel.Company.FirstOrDefault()?.Value : projectEditModel.CompanyId.ToString();
                var cmpId = Guid.Empty;
                Guid.TryParse(companyID, out cmpId);
                projectEditModel.CompanyId = cmpId;
                string templateId = string.Empty;
                // An explicit TemplateId wins, otherwise the first template in the list. With
                // neither, templateId stays "" and TemplateId ends up Guid.Empty, which later
                // yields no auto-assignments.
                if (projectEditModel.Template.Count > 0 || projectEditModel.TemplateId != Guid.Empty)
                {
                    templateId = projectEditModel.TemplateId == Guid.Empty ? projectEditModel.Template.FirstOrDefault().Value : Convert.ToString(projectEditModel.TemplateId);
                }
                var tempId = Guid.Empty;
                Guid.TryParse(templateId, out tempId);
                projectEditModel.TemplateId = tempId;
            }
            // Role choices combine the logged-in user's company roles with the project company's
            // roles.
            projectEditModel.AutoAssignWorkitems = GetAutoassignmentWorkItems(projectEditModel.CompanyId.ToString(),
                                                                                    CurrentUser.CompanyId.ToString(),
                                                                                    projectEditModel.TemplateId.ToString(),
                                                                                    projectEditModel.ContractId.ToString());

            if (projectEditModel.AutoAssignWorkitems.Any())
            {
                // Flattens the choices into a minor-item-id to role-id map that Save later reads.
                // ToDictionary throws if two entries share a MinorItmeId.
                projectEditModel.AutoAssignWorkValues = projectEditModel.AutoAssignWorkitems.Select(t => new
                {
                    MinorItmeId = t.MinorItmeId,
                    SelectedId = t.SelectedId
                }).ToDictionary(t => t.MinorItmeId, t => t.SelectedId);
            }
            return projectEditModel;

        }

        /// <summary>
        /// Lists data minor items of the template whose values can pick a person, each with role
        /// choices and the currently saved role. The empty-GUID template string returns an empty
        /// list before any object is loaded.
        /// </summary>
        public List<Autoassignment> GetAutoassignmentWorkItems(string companyid, string uiUserCompanyid, string templateId, string uiContractID)
        {
            List<Autoassignment> arrRetVal = new List<Autoassignment>();
            if (templateId == Convert.ToString(Guid.Empty))
            {
                return arrRetVal;
            }

            AdminStudio.Data.RelationalObjects.Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(dbProvider, templateId);
            AMS_Company uiUserCompany = AMS_Company.get_Instance(dbProvider, uiUserCompanyid);
            AMS_Company company = AMS_Company.get_Instance(dbProvider, companyid);
            IList uiUserRoles = Roles.get_InstanceByCompany(dbProvider, uiUserCompanyid);
            IList roles = Roles.get_InstanceByCompany(dbProvider, companyid);

            // Reads a semicolon-separated list from the FNMPUserIDCustomViews app setting. Empty
            // segments are dropped, so "a;;b" gives two entries. When the setting is missing or
            // empty, the list holds the single value "-40000".
            string FNMPRoleCustomViewsRoleId = ConfigurationManager.AppSettings["FNMPUserIDCustomViews"];

            List<string> UserIDListForFNMPCustomViews = new List<string>();

            if (string.IsNullOrEmpty(FNMPRoleCustomViewsRoleId))
            {
                UserIDListForFNMPCustomViews.Add("-40000");
            }
            else
            {
                string[] hashValues = FNMPRoleCustomViewsRoleId.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string userId in hashValues)
                {
                    UserIDListForFNMPCustomViews.Add(userId);
                }
            }

            IList majors = DataMajorItemTpl.get_All_In_Template(dbProvider, template.TemplateID);

            Autoassignment autoAssignment = null;
            // Walks every data major item of the template and every minor item beneath it. Only
            // the LDAP attribute and external web service types are examined.
            foreach (DataMajorItemTpl major in majors)
            {
                IList minors = DataMinorItemTpl.get_All_In_MajorItem(dbProvider, major.DataMajorItemID);

                foreach (DataMinorItemTpl minor in minors)
                {
                    if (minor.DataType == DataTypeLdapAttributes || minor.DataType == DataTypeExternalWebService)
                    {
                        bool isPerosnSelectionEnabled = false;
                        if (minor.DataType == DataTypeLdapAttributes)
                        {
                            LDAPAttributes_DataItem ldapDataItem = LDAPAttributes_DataItem.get_Instance(dbProvider, minor.DataMinorItemID);
                            if (ldapDataItem != null)
                            {
                                // An attribute item enables selection only when its source
                                // attribute is samaccountname, compared ignoring case.
                                if (ldapDataItem.SOURCE_ATTRIBUTES != null && !string.IsNullOrEmpty(ldapDataItem.SOURCE_ATTRIBUTES.AttributeName)
                                    && ldapDataItem.SOURCE_ATTRIBUTES.AttributeName.Equals("samaccountname", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    isPerosnSelectionEnabled = true;
                                }
                            }
                        }
                        else if (minor.DataType == DataTypeExternalWebService)
                        {
                            ExternalWebService_DataItem ra = ExternalWebService_DataItem.get_Instance_By_MinorID(this.dbProvider, minor.DataMinorItemID);
                            if (ra != null)
                            {
                                IList reqa = ExternalWebServiceParameters.get_Instances_By_WebService_Data_Item(this.dbProvider, ra.ID);
                                // A web-service item enables selection when any of its parameter
                                // values appears in the configured list. The first match ends the
                                // scan.
                                foreach (ExternalWebServiceParameters param in reqa)
                                {
                                    if (!string.IsNullOrEmpty(param.ParameterValue) && UserIDListForFNMPCustomViews.Contains(param.ParameterValue))
                                    {
                                        isPerosnSelectionEnabled = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (isPerosnSelectionEnabled)
                        {
                            var selectedId = Guid.Empty.ToString();

                            // A saved ContractAutoAssignments row supplies the current role.
                            // Without one, the selection stays the empty-GUID string.
                            var assignment = ContractAutoAssignments.get_By_Contract_And_DataMinor(this.dbProvider, uiContractID, templateId, minor.DataMinorItemID);
                            if (assignment != null)
                            {
                                selectedId = assignment.RoleID_;
                            }

                            var rolestoassign = new List<SelectListItem>();
                            // Choices list the user company's roles first, then the project
                            // company's, labelled "Company: Role". A role id present in both lists
                            // is marked selected twice.
                            foreach (Roles role in uiUserRoles)
                            {
                                SelectListItem tempslItem = new SelectListItem { Text = string.Format("{0}: {1}", uiUserCompany.CompanyName, role.RoleName), Value = role.RoleID };
                                rolestoassign.Add(tempslItem);
                                if (role.RoleID.Equals(selectedId, StringComparison.InvariantCultureIgnoreCase))
                                    tempslItem.Selected = true;
                            }
                            foreach (Roles role in roles)
                            {
                                SelectListItem tempslItem = new SelectListItem { Text = string.Format("{0}: {1}", company.CompanyName, role.RoleName), Value = role.RoleID };
                                rolestoassign.Add(tempslItem);
                                if (role.RoleID.Equals(selectedId, StringComparison.InvariantCultureIgnoreCase))
                                    tempslItem.Selected = true;
                            }

                            // One Autoassignment per qualifying minor item. The same variable is
                            // reused, and each new instance is appended to the result list.
                            autoAssignment = new Autoassignment();
                            autoAssignment.MajorItme = major.DataMajorItemName;
                            autoAssignment.MinorItme = minor.DataMinorItemDesc;
                            autoAssignment.MinorItmeId = minor.DataMinorItemID;
                            autoAssignment.RolestoAssign = rolestoassign;
                            autoAssignment.SelectedId = selectedId;
                            arrRetVal.Add(autoAssignment);
                        }
                    }
                }
            }

            return arrRetVal;
        }

        /// <summary>
        /// Null or empty id returns false. Otherwise the project object performs its own delete and
        /// true is returned without checking its outcome.
        /// </summary>
        public bool DeleteProject(string projectId)
        {
            if (!string.IsNullOrEmpty(projectId))
            {
                var project = new Project(dbProvider, projectId);
                project.Delete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches only the company's own projects, whatever their status. Only quotes are
        /// doubled, so % and _ in searchText still act as LIKE wildcards.
        /// </summary>
        public IEnumerable<ProjectsList> SearchProjects(string companyId, string searchText)
        {
            string sql = string.Format(SqlForProjectList, string.Format(companyCondition, EscapeSql(companyId)));
            return GetGridResults<ProjectsList>(string.Format("{0} and A.ContractName like '%{1}%'", sql, EscapeSql(searchText)));
        }

        public bool ProjectHasAdminStudioSteps(string projectID)
        {
            // Counts workflow major items of type 40 in either the contract's main template or its
            // deployment template. Any match returns true.
            string strSQL = string.Format("SELECT Count(*)  FROM AMS_Contracts  c with (nolock), AMS_Templates t with (nolock), AMS_WFMajorItemTpl  w with (nolock)WHERE c.contractid='{0}' AND w.templateid=t.templateid AND w.wfmajoritemtype=40 AND (c.templateid=t.templateid or c.deploymenttemplateid=t.templateid)", EscapeSql(projectID));

            return Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, strSQL)) > 0;
        }

        #region Policy Document Methods

        /// <summary>
        /// Returns all policy documents linked to the project, with no paging or ordering.
        /// </summary>
        public IEnumerable<PolicyDocumentList> GetPolicyDocuments(string projectId)
        {
            var query = string.Format(sqlPolicyDocumentsByProject, EscapeSql(projectId));
            return GetGridResults<PolicyDocumentList>(query);
        }

        /// <summary>
        /// An empty id returns a blank PolicyDocumentEdit, which SavePolicyDocument later treats as
        /// a new document.
        /// </summary>
        public PolicyDocumentEdit GetPolicyDocumentForEdit(string policyDocumentId)
        {
            var policyDocumentEditModel = new PolicyDocumentEdit();
            if (!string.IsNullOrEmpty(policyDocumentId))
            {
                var sql = string.Format(sqlPolicyDocumentEditQuery, EscapeSql(policyDocumentId));
                policyDocumentEditModel = RelationFactory.GetObjectResults<PolicyDocumentEdit>(dbProvider, typeof(PolicyDocumentEdit), sql);
            }
            return policyDocumentEditModel;
        }

        /// <summary>
        /// Returns true on every path. A failing delete is rolled back and the exception is
        /// swallowed, and the connection is closed in finally either way.
        /// </summary>
        public bool DeletePolicyDocument(string policyDocumentId)
        {
            var conn = dbProvider.GetConnection();
            conn.Open();
            var transaction = conn.BeginTransaction();
            try
            {
                var deleteSql = string.Format(sqlPolicyDocumentDelete, EscapeSql(policyDocumentId));
                dbProvider.ExecuteNonQuery(CommandType.Text, deleteSql);
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
            }
            finally
            {
                conn.Close();
            }
            return true;
        }

        /// <summary>
        /// The duplicate check always runs but only blocks inserts; an update may produce a
        /// duplicate. An empty or empty-GUID PolicyDocID means insert. The helpers' results are
        /// ignored, so failures show only in m_strLastError.
        /// </summary>
        public bool SavePolicyDocument(PolicyDocumentEdit policyDocumentEditModel)
        {
            var isDuplicate = PolicyDocumentExists(policyDocumentEditModel.PolicyDocName, policyDocumentEditModel.PolicyFileNameUNC,
                                                  policyDocumentEditModel.ContractID);
            if (string.IsNullOrEmpty(policyDocumentEditModel.PolicyDocID) ||
                policyDocumentEditModel.PolicyDocID == Guid.Empty.ToString())
            {
                if (isDuplicate)
                    return false;
                AddPolicyDocument(policyDocumentEditModel);
            }
            else
                UpdatePolicyDocument(policyDocumentEditModel);

            return true;
        }

        /// <summary>
        /// Reads just the id and name of one contract into ProjectDetails.
        /// </summary>
        public ProjectDetails GetProjectDetailsById(string projectId)
        {
            var query = string.Format("SELECT ContractID,ContractName FROM AMS_Contracts WHERE ContractID = '{0}'", EscapeSql(projectId));
            return RelationFactory.GetObjectResults<ProjectDetails>(dbProvider, typeof(ProjectDetails), query);
        }

        #region private routines

        private bool PolicyDocumentExists(string policyName, string documentPath, string projectId)
        {
            // All three values are quote-escaped. A null scalar is treated as a count of zero.
            var query = string.Format(sqlPolicyDocDuplicateChk, EscapeSql(policyName), EscapeSql(documentPath), EscapeSql(projectId));
            var objCount = dbProvider.ExecuteScalar(CommandType.Text, query);
            var totalCount = 0;
            if (objCount != null)
                totalCount = Convert.ToInt32(objCount.ToString());
            return totalCount > 0;
        }

        private bool AddPolicyDocument(PolicyDocumentEdit policyDocumentEditModel)
        {
            // The id comes from dbProvider and is placed into the statement unescaped.
            var polId = dbProvider.GetNewID();
            var sqlQuery = String.Format(sqlPolicyDocumentInsert, polId, EscapeSql(policyDocumentEditModel.ContractID),
                                         EscapeSql(policyDocumentEditModel.PolicyFileNameUNC),
                                         EscapeSql(policyDocumentEditModel.PolicyDocName));

            try
            {
                int nRet = dbProvider.ExecuteNonQuery(CommandType.Text, sqlQuery);

                // Zero affected rows counts as failure, and the full SQL text is kept as the error
                // message.
                if (nRet <= 0)
                {
                    m_strLastError = "SQL Operation failed:" + sqlQuery;
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_strLastError = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports failure through m_strLastError and false when no row matches PolicyDocID or the
        /// command throws.
        /// </summary>
        private bool UpdatePolicyDocument(PolicyDocumentEdit policyDocumentEditModel)
        {
            string sqlQuery = String.Format(sqlPolicyDocumentUpdate, EscapeSql(policyDocumentEditModel.PolicyFileNameUNC),
                                            EscapeSql(policyDocumentEditModel.PolicyDocName), EscapeSql(policyDocumentEditModel.PolicyDocID));
            try
            {
                int nRet = dbProvider.ExecuteNonQuery(CommandType.Text, sqlQuery);

                if (nRet <= 0)
                {
                    m_strLastError = "SQL Operation failed:" + sqlQuery;
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_strLastError = ex.Message;
                return false;
            }

            return true;
        }

        #endregion

        #endregion

        #endregion


        #region private methods

        /// <summary>
        /// Builds a pick list with RoleName as text and RoleID as value, in the order the company
        /// returns its role ids. Each role id costs one more object load.
        /// </summary>
        public IList<SelectListItem> LoadRolesForCompany(string CompanyID)
        {
            IList<SelectListItem> lstRoles = new List<SelectListItem>();

            Company company = new Company(this.dbProvider, CompanyID);
            foreach (string roleID in company.GetRoles())
            {
                Role role = new Role(this.dbProvider, roleID);
                if (role != null)
                {
                    lstRoles.Add(new SelectListItem { Text = role.RoleName, Value = role.RoleID });
                }

            }

            return lstRoles;
        }

        /// <summary>
        /// Maps the stored user type to display text. Names and numeric strings both parse. If
        /// parsing fails, ptype keeps the enum's default value and goes through the same switch.
        /// Example: "LDAPUser" becomes "LDAP User", and any value outside the three cases becomes
        /// "Unknown".
        /// </summary>
        private string GetUserTypeString(string userType)
        {
            PersonType ptype;
            Enum.TryParse<PersonType>(userType, out ptype);

            switch (ptype)
            {
                case PersonType.WindowsUser:
                    userType = "Database";
                    break;
                case PersonType.LDAPGroup:
                    userType = "LDAP Group";
                    break;
                case PersonType.LDAPUser:
                    userType = "LDAP User";
                    break;
                default:
                    userType = "Unknown";
                    break;
            }
            return userType;
        }

        /// <summary>
        /// Returns the companies serviced by companyId, sorted by name. The servicing company
        /// itself appears only if a join row links it to itself.
        /// </summary>
        private IList<SelectListItem> GetCompanies(string companyId)
        {
            string sql = "SELECT c.CompanyName as Text,c.CompanyID as Value " +
                         "  FROM AMS_Company c, AMS_ServiceCompanyJoin sc " +
                         " WHERE c.CompanyID=sc.CompanyID " +
                         " AND sc.ServiceCompanyID='" + EscapeSql(companyId) + "' order by c.CompanyName";
            return GetGridResults<SelectListItem>(sql);
        }


        /// <summary>
        /// Candidates are enabled (status=1), standalone (OriginalTemplateID null), type '0'
        /// templates owned by the company whose workflow and data items all report non-zero counts.
        /// DISTINCT is needed because the joins repeat a template once per major-item pair. One
        /// fixed TemplateID is always excluded.
        /// </summary>
        private IList<SelectListItem> GetTemplates(string companyId)
        {
            string sql = "SELECT distinct t.TemplateName as Text,t.TemplateID as Value " +
                         "FROM AMS_Templates t with (nolock) ,  ams_wfmajoritemtpl w with (nolock) , ams_datamajoritemtpl d  with (nolock) " +
                         "WHERE OriginalTemplateID IS NULL AND  t.status=1 " +
                          "and t.templateid=w.templateid and t.templateid=d.templateid and " +
                         " t.datamajorcnt>0 and t.wfmajorcnt>0 and w.wfminorcnt>0 and d.dataminorcnt>0 " +
                         " and t.SCompanyID='" + EscapeSql(companyId) + "'AND T.TemplateID!='DFC4EC25-B638-4F17-A9AC-9627FE66E6A2' AND (t.TemplateType='0') order by t.templatename";

            var lstTemplates = new List<SelectListItem>();
            var templates = GetGridResults<SelectListItem>(sql);
            foreach (var temp in templates)
            {
                // Each candidate must also pass IsValidTemplate's structural checks. A template
                // that fails any of them is left out silently.
                if (IsValidTemplate(temp.Value))
                {
                    lstTemplates.Add(temp);
                }
            }
            return lstTemplates;
        }

        /// <summary>
        /// Same shape as GetTemplates, but for type '1' templates, with no status or
        /// original-template filter.
        /// </summary>
        private IList<SelectListItem> GetDeploymentTemplates(string companyId)
        {
            string sql = "SELECT distinct t.TemplateName as Text ,t.TemplateID as Value " +
                          "FROM AMS_Templates t with (nolock) ,  ams_wfmajoritemtpl w with (nolock) , ams_datamajoritemtpl d  with (nolock) WHERE  " +
                          "t.templateid=w.templateid and t.templateid=d.templateid and " +
                          " t.datamajorcnt>0 and t.wfmajorcnt>0 and w.wfminorcnt>0 and d.dataminorcnt>0 " +
                           " and t.SCompanyID='" + EscapeSql(companyId) + "'AND (t.TemplateType ='1') " +
                           " order by t.templatename";

            var lstTemplateValues = new List<SelectListItem>();
            var templates = GetGridResults<SelectListItem>(sql);
            foreach (var model in templates)
            {
                if (IsValidTemplate(model.Value) )
                {
                    lstTemplateValues.Add(model);
                }

            }
            // Valid results get EmptyKey at the top. A query with no rows returns only
            // EmptyProjectDeploymentTemplate, and rows that all fail validation give an empty
            // list.
            if (lstTemplateValues.Count > 0)
            {
                lstTemplateValues.Insert(0, EmptyKey);
            }
            else if (!templates.Any())
            {
                lstTemplateValues.Add(EmptyProjectDeploymentTemplate);
            }
            return lstTemplateValues;
        }
        
        /// <summary>
        /// Writes edited fields onto the stored project, then updates holidays, the work-day length
        /// and auto-assignments. Contacts are overwritten only when the model supplies them, while
        /// the deployment template is always reset to the empty GUID.
        /// </summary>
        private void UpdateProject(ProjectEditModel projectEditModel, string loggedInCompanyId)
        {
            var project = new Project(dbProvider, projectEditModel.ContractId.ToString());
            var templateChanged = false;
            var templateDoneFlag = true;

            // A template change is passed on to the project update together with templateDoneFlag.
            // The flag is false when the current template already has applications, and true
            // otherwise or when the template is unchanged.
            if (project.TemplateID != projectEditModel.TemplateId.ToString())
            {
                templateChanged = true;
                if (project.CurrentTemplateHasApplications)
                {
                    templateDoneFlag = false;
                }
                else
                {
                    templateDoneFlag = true;
                }
            }

            project.CustomerCompanyID = projectEditModel.CompanyId.ToString();
            project.ContractName = projectEditModel.ProjectName;
            project.ContractLocator = projectEditModel.ProjectLocator;
            project.TemplateID = projectEditModel.TemplateId.ToString();
            project.DeploymentTemplateID = Guid.Empty.ToString();
            project.StartDate = DateTime.Parse(GetLocalDateTime(Convert.ToString(projectEditModel.StartDate)));
            project.EndDate = DateTime.Parse(GetLocalDateTime(Convert.ToString(projectEditModel.EndDate)));
            project.CPNumber = string.IsNullOrEmpty(projectEditModel.CPNumber) ? string.Empty : projectEditModel.CPNumber;
            project.AcceptanceTermValue = Convert.ToInt32(projectEditModel.AcceptanceTermValue);
            project.OnlyViewAssignments = 0;
            project.DuePeriod = Convert.ToInt32(projectEditModel.DefaultDuePeriod);
            project.RiskPeriod = Convert.ToInt32(projectEditModel.RiskDuePeriod);
            project.IncludeWeekends = !projectEditModel.ExcludeWeekends;
            project.SendRiskEmails = Convert.ToInt32(projectEditModel.SendEmailsAtAppRisk);
            project.SendEmailWithoutWorkAssignment = projectEditModel.EmailToEverybody;
            // Status 0 keeps the project enabled, and any other value disables it. New workflows
            // are allowed for any SelectedNewWorkFlows above zero.
            project.IsDisabled = Convert.ToInt16(projectEditModel.Status) == 0 ? false : true;
            project.AllowNewWorkFlow = Convert.ToInt16(projectEditModel.SelectedNewWorkFlows) > 0 ? true : false;
            project.RequestPrefix = projectEditModel.WorkflowRequestPrefix;

            if (projectEditModel.ConsumerContactId != null)
            {
                project.CustomerContactID = projectEditModel.ConsumerContactId;
            }
            if (projectEditModel.AdministratorContactId != null)
            {
                project.ServicerContactID = projectEditModel.AdministratorContactId;
            }


            var sla = new SLAHolidays(dbProvider);
            // Holidays are replaced only when the project update succeeds and the model carries a
            // holiday list. The work-day length and auto-assignments below are written regardless.
            if (project.UpdateProject(templateChanged, templateDoneFlag))
            {
                if (projectEditModel.HolidayInfo != null)
                {
                    sla.ProjectID = projectEditModel.ContractId.ToString();
                    var holidayArray = new ArrayList();
                    foreach (var holidayInfo in projectEditModel.HolidayInfo)
                    {
                        holidayArray.Add(new Holiday(holidayInfo.Name, Convert.ToDateTime(holidayInfo.Date)));
                    }
                    sla.UpdateHolidays(holidayArray);
                }
            }

            // Set working hours in SLA
            var hour = Convert.ToInt32(projectEditModel.Hours);
            var min = Convert.ToInt32(projectEditModel.Minutes);
            // Inverse of the split in GetProjectForEdit. Hours 8 and Minutes 30 give 8*60+30 = 510
            // minutes. Convert.ToInt32 on the enums yields their underlying numbers.
            var workingHrs = hour * 60 + min;
            sla.WorkDayLength = workingHrs;
            // Stale rows for other templates are removed before the current template's assignments
            // are written, so the upsert below sees only the current template's rows.
            DeleteDuplicateEntries(projectEditModel);
            UpdateAutoAssingWorkItems(projectEditModel.AutoAssignWorkValues, projectEditModel.TemplateId.ToString(), projectEditModel.ContractId.ToString());
        }

        /// <summary>
        /// Runs both cleanup deletes for the model's contract and current template. Arguments are
        /// passed in the order each statement's placeholders expect.
        /// </summary>
        private void DeleteDuplicateEntries(ProjectEditModel projectEditModel)
        {
            string strSql = string.Empty;
            strSql = string.Format(sqlCleareContractAutoAssignments, projectEditModel.ContractId.ToString(), projectEditModel.TemplateId.ToString());
            dbProvider.ExecuteNonQuery(CommandType.Text, strSql);
            strSql = string.Format(sqlCleareItemRoles, projectEditModel.TemplateId.ToString(), projectEditModel.ContractId.ToString());
            dbProvider.ExecuteNonQuery(CommandType.Text, strSql);
        }

        /// <summary>
        /// Upserts one ContractAutoAssignments row per minor item id. An existing row always takes
        /// the new role, even the empty GUID.
        /// </summary>
        private void UpdateAutoAssingWorkItems(IDictionary<string, string> AutoAssignWorkValues, string templateId, string contractId)
        {
            foreach (var key in AutoAssignWorkValues.Keys)
            {
                var assignment = ContractAutoAssignments.get_By_Contract_And_DataMinor(this.dbProvider, contractId.ToString(), templateId.ToString(), key);
                if (assignment == null)
                {
                    // don't create anything if the value is the empty GUID
                    if (AutoAssignWorkValues[key].ToString() != Guid.Empty.ToString())
                    {
                        assignment = ContractAutoAssignments.get_New(this.dbProvider);
                        assignment.RoleID_ = AutoAssignWorkValues[key].ToString();
                        assignment.ContractID_ = contractId;
                        assignment.TemplateID_ = templateId;
                        assignment.DataMinorItemID_ = key;
                        assignment.Update();
                    }
                }
                else
                {
                    assignment.RoleID_ = AutoAssignWorkValues[key].ToString();
                    assignment.Update();
                }
            }
        }

        /// <summary>
        /// Applies auto-assignments for a template using the same qualifying rules as
        /// GetAutoassignmentWorkItems, with LDAP group items never qualifying. Roles are read from
        /// GetValueFromFormKeys.
        /// </summary>
        private void SaveAutoAssignments(string contractId, string templateId, string companyId, string loggedInCompanyId)
        {
            if (string.IsNullOrEmpty(templateId))
            {
                string strTemplateId = templateId;
                AdminStudio.Data.RelationalObjects.Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(dbProvider, strTemplateId);

                if (template != null)
                {
                    List<string> UserIDListForFNMPCustomViews = new List<string>();
                    string strFNMPUserIDCustomViews = ConfigurationManager.AppSettings["FNMPUserIDCustomViews"].ToString();
                    if (string.IsNullOrEmpty(strFNMPUserIDCustomViews))
                    {
                        UserIDListForFNMPCustomViews.Add("-40000");
                    }
                    else
                    {
                        string[] strFNMPUserIDArray = strFNMPUserIDCustomViews.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string userId in strFNMPUserIDArray)
                        {
                            UserIDListForFNMPCustomViews.Add(userId);
                        }
                    }

                    IList majorItems = AdminStudio.Data.RelationalObjects.DataMajorItemTpl.get_All_In_Template(dbProvider, template.TemplateID);
                    foreach (DataMajorItemTpl major in majorItems)
                    {
                        IList minorItems = AdminStudio.Data.RelationalObjects.DataMinorItemTpl.get_All_In_MajorItem(dbProvider, major.DataMajorItemID);

                        foreach (DataMinorItemTpl minor in minorItems)
                        {
                            bool isPerosnSelectionEnabled = false;
                            if (minor.DataType == DataTypeExternalWebService)
                            {
                                ExternalWebService_DataItem ra = ExternalWebService_DataItem.get_Instance_By_MinorID(this.dbProvider, minor.DataMinorItemID);
                                if (ra != null)
                                {
                                    IList reqa = ExternalWebServiceParameters.get_Instances_By_WebService_Data_Item(this.dbProvider, ra.ID);
                                    foreach (ExternalWebServiceParameters param in reqa)
                                    {
                                        if (!string.IsNullOrEmpty(param.ParameterValue) && UserIDListForFNMPCustomViews.Contains(param.ParameterValue))
                                        {
                                            isPerosnSelectionEnabled = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (minor.DataType == DataTypeLdapAttributes)
                            {
                                LDAPAttributes_DataItem ldapDataItem = LDAPAttributes_DataItem.get_Instance(dbProvider, minor.DataMinorItemID);
                                if (ldapDataItem != null)
                                {
                                    if (ldapDataItem.SOURCE_ATTRIBUTES != null && !string.IsNullOrEmpty(ldapDataItem.SOURCE_ATTRIBUTES.AttributeName)
                                        && ldapDataItem.SOURCE_ATTRIBUTES.AttributeName.Equals("samaccountname", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        isPerosnSelectionEnabled = true;
                                    }
                                }
                            }
                            else if (minor.DataType == DataTypeLdapGroups)
                            {
                                isPerosnSelectionEnabled = false;
                            }


                            if (isPerosnSelectionEnabled)
                            {
                                // A non-empty-GUID role updates the saved row only when it
                                // changed, or creates one. The empty GUID deletes any saved row
                                // for that minor item.
                                string strKey = GetValueFromFormKeys(minor.DataMinorItemID);
                                if (strKey != Guid.Empty.ToString())
                                {
                                        ContractAutoAssignments assignment = ContractAutoAssignments.get_By_Contract_And_DataMinor(this.dbProvider, contractId, templateId, minor.DataMinorItemID);
                                        if (assignment != null)
                                        {
                                            if (assignment.RoleID_ != strKey)
                                            {
                                                assignment.RoleID_ = strKey;
                                                assignment.Update();
                                            }
                                        }
                                        else
                                        {
                                            assignment = ContractAutoAssignments.get_New(this.dbProvider);
                                            assignment.RoleID_ = strKey.ToString();
                                            assignment.ContractID_ = contractId;
                                            assignment.TemplateID_ = templateId;
                                            assignment.DataMinorItemID_ = minor.DataMinorItemID;
                                            assignment.Update();
                                        }
                                }
                                else
                                {
                                    ContractAutoAssignments assignment = ContractAutoAssignments.get_By_Contract_And_DataMinor(this.dbProvider, contractId, templateId, minor.DataMinorItemID);
                                    if (assignment != null)
                                    {
                                        assignment.Delete();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private string GetValueFromFormKeys(string clientID)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns false at the first failed structural check, and true only when every check
        /// passes. Each check is a separate query against the template's item tables.
        /// </summary>
        private bool IsValidTemplate(string uiTemplateID)
        {
            bool bRetVal = true;
            string strSQL = string.Empty;


            if (bRetVal)
            {
                // Requires at least one data major item with UsedByWF = 0. ExecuteScalar gives
                // null only when no row matches.
                strSQL = "SELECT DataMajorItemName FROM AMS_DataMajorItemTpl " +
                                 " with (nolock) WHERE UsedByWF = 0 AND TemplateID = '" + EscapeSql(uiTemplateID) + "'";
                if (this.dbProvider.ExecuteScalar(CommandType.Text, strSQL) == null)
                {
                    bRetVal = false;
                    return false;
                }
            }

            if (bRetVal)
            {
                // no information fields in the template
                strSQL = "SELECT DataMajorItemName FROM AMS_DataMajorItemTpl " +
                                 " with (nolock) WHERE DataMinorCnt = 0 AND TemplateID = '" + EscapeSql(uiTemplateID) + "'";
                DataSet resAppsData = dbProvider.ExecuteDataset(CommandType.Text, strSQL);
                if (resAppsData.Tables.Count > 0)
                {
                    if (resAppsData.Tables[0].Rows.Count > 0)
                    {
                        bRetVal = false;
                        return false;
                    }
                }
            }

            if (bRetVal)
            {
                // no steps in the template
                strSQL = "SELECT WFMajorItemName FROM AMS_WFMajorItemTpl " +
                                 " with (nolock) WHERE WFMinorCnt = 0 AND TemplateID = '" + EscapeSql(uiTemplateID) + "'";
                DataSet resAppsData = this.dbProvider.ExecuteDataset(CommandType.Text, strSQL);
                if (resAppsData.Tables.Count > 0)
                {
                    if (resAppsData.Tables[0].Rows.Count > 0)
                    {
                        bRetVal = false;
                        return false;
                    }
                }
            }

            if (bRetVal)
            {
                // no step that starts the workflow
                strSQL = "SELECT * FROM AMS_WFMinorItemTpl " +
                         " with (nolock)  WHERE WFMinorItemType = 0" +
                         " AND WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID ='" + EscapeSql(uiTemplateID) + "')";
                if (this.dbProvider.ExecuteScalar(CommandType.Text, strSQL) == null)
                {
                    bRetVal = false;
                    return false;
                }
            }

            if (bRetVal)
            {
                // Rejects the template if any type-4 workflow minor item has no next item. Both a
                // NULL NextItemID and the provider's GetZeroGuid value count as no next item.
                strSQL = string.Format("SELECT * FROM AMS_WFMinorItemTpl  with (nolock) WHERE WFMinorItemType = 4 " +
                         "AND (NextItemID IS NULL OR NextItemID = '{0}') " +
                         "AND WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl  with (nolock) " +
                         "WHERE TemplateID ='{1}')", dbProvider.GetZeroGuid(), EscapeSql(uiTemplateID));
                DataSet resAppsData = this.dbProvider.ExecuteDataset(CommandType.Text, strSQL);
                if (resAppsData.Tables.Count > 0)
                {
                    if (resAppsData.Tables[0].Rows.Count > 0)
                    {
                        bRetVal = false;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a project from the model, then on success sets its holidays, work-day length and
        /// auto-assignments under the new ProjectID. If CreateProject fails, nothing else is
        /// written.
        /// </summary>
        private void AddProject(ProjectEditModel projectEditModel, string loggedInCompanyId)
        {
            var newGuid = Convert.ToString(dbProvider.GetNewID());
            var project = new Project(dbProvider);
            project.CustomerCompanyID = projectEditModel.CompanyId.ToString();
            project.TemplateID = projectEditModel.TemplateId.ToString();
            project.DeploymentTemplateID = Guid.Empty.ToString();
            // Quotes in CPNumber are doubled before the value is assigned to the project object.
            project.CPNumber = string.IsNullOrEmpty(projectEditModel.CPNumber) ? string.Empty : projectEditModel.CPNumber.Replace("'", "''");
            project.ContractName = projectEditModel.ProjectName;
            project.ContractLocator = projectEditModel.ProjectLocator;
            project.CustomerContactID = projectEditModel.ConsumerContactId;
            project.ServicerContactID = projectEditModel.AdministratorContactId;
            var contractStatrtDate = projectEditModel.StartDate.ToString();
            if (contractStatrtDate.Length <= 0)
            {
                contractStatrtDate = DateTime.Now.ToShortDateString();
            }

            var contractEnddate = projectEditModel.EndDate.ToString();
            if (contractEnddate.Length <= 0)
            {
                contractEnddate = DateTime.Now.ToShortDateString();
            }

            project.StartDate = DateTime.Parse(GetLocalDateTime(contractStatrtDate));
            project.EndDate = DateTime.Parse(GetLocalDateTime(contractEnddate));
            project.CustomerContactID = projectEditModel.ConsumerContactId;
            project.ServicerContactID = projectEditModel.AdministratorContactId;
            project.DuePeriod = Convert.ToInt32(projectEditModel.DefaultDuePeriod);
            project.RiskPeriod = Convert.ToInt32(projectEditModel.RiskDuePeriod);
            project.IncludeWeekends = !projectEditModel.ExcludeWeekends;
            project.SendRiskEmails = Convert.ToInt32(projectEditModel.SendEmailsAtAppRisk);
            project.SendEmailWithoutWorkAssignment = projectEditModel.EmailToEverybody;
            project.IsDisabled = Convert.ToInt16(projectEditModel.Status) == 0 ? false : true;
            // Convert.ToBoolean turns any non-zero SelectedNewWorkFlows into true.
            project.AllowNewWorkFlow = Convert.ToBoolean(projectEditModel.SelectedNewWorkFlows);
            project.ContractType = projectEditModel.ContractType;

            //To handle upgrade scenarios where Deployement is not licensed and only Admin Studio is licensed, by default Admin Studio prefix will be set as request prefix
            if (projectEditModel.WorkflowRequestPrefix == "")
            {
                if (Activation.Instance.IsAvailable(Activation.Feature.Deployment)
                        || Activation.Instance.IsAvailable(Activation.Feature.RemoteControl))
                {
                    projectEditModel.WorkflowRequestPrefix = "WF";

                }
                else if (Activation.Instance.IsAvailable(Activation.Feature.AdminStudio))
                {
                    projectEditModel.WorkflowRequestPrefix = "AR";
                }
            }

            project.RequestPrefix = projectEditModel.WorkflowRequestPrefix;
            project.AcceptanceTermValue = Convert.ToInt32(projectEditModel.AcceptanceTermValue);
            project.OnlyViewAssignments = 0;

            // The logged-in company id is handed to the project so that creation can use it.
            project.LoggedUsersCompanyID = loggedInCompanyId;

            if (project.CreateProject())
            {
                // The new ProjectID is copied back onto the caller's model, so the caller can read
                // it after Save.
                projectEditModel.ProjectId = project.ProjectID;
                var sla = new SLAHolidays(dbProvider);
                sla.ProjectID = project.ProjectID;

                if (projectEditModel.HolidayInfo != null && projectEditModel.HolidayInfo.Count > 0)
                {
                    var holidayArray = new ArrayList();
                    foreach (var holidayInfo in projectEditModel.HolidayInfo)
                    {
                        holidayArray.Add(new Holiday(holidayInfo.Name, Convert.ToDateTime(holidayInfo.Date)));
                    }
                    // Holidays are written only when at least one is supplied, using the SLA
                    // object's insert path rather than UpdateHolidays.
                    sla.SetHolidays(holidayArray);
                }

                // Set working hours in SLA
                var hour = Convert.ToInt32(projectEditModel.Hours);
                var min = Convert.ToInt32(projectEditModel.Minutes);
                var workingHrs = hour * 60 + min;
                sla.WorkDayLength = workingHrs;
                // Auto-assignments use the saved project's template and new id, not the model's
                // ContractId, which is still empty for a new project.
                UpdateAutoAssingWorkItems(projectEditModel.AutoAssignWorkValues, project.TemplateID.ToString(), project.ProjectID.ToString());
            }
        }

        /// <summary>
        /// Returns the contract's RequestPrefix. A missing row or a NULL value gives "".
        /// </summary>
        private string getRequestPrefix(string ContractID)
        {
            string retVal = "";

            var sqlRequestPrefix = "Select RequestPrefix from AMS_Contracts " +
                                    " with (nolock) where ContractID ='" + EscapeSql(ContractID) + "'";

            var result = dbProvider.ExecuteScalar(CommandType.Text, sqlRequestPrefix);
            if (result != null && result != DBNull.Value)
            {
                retVal = result.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Shifts a date string by the current user's client offset when both exist. An empty date
        /// or a missing offset returns the input unchanged.
        /// </summary>
        private string GetLocalDateTime(string date)
        {
            if (!string.IsNullOrEmpty(date) && CurrentUser.ClientOffset != null)
            {
                return DateTimeHelper.GetLocalDateTime(date, Convert.ToInt32(CurrentUser.ClientOffset), DateTimeHelper.WMDateTime.DateTime);
            }
            return date;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a SQL string literal; for example, O'Neil
        /// becomes O''Neil. Null stays null, which string.Format then writes as nothing, giving ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
