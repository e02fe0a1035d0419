/*
 * Backs the data side of an application rationalization workflow. Each method builds SQL text
 * against DAR views and tables, runs it through the inherited dbProvider, and maps the rows to
 * view models with GetGridResults or RelationFactory. Read methods feed project, filter,
 * black-list, usage and workflow screens. Write methods change project application state, black
 * lists, notes and owners, and several of them move DAR_ProjectStatus.RationalizationStatus
 * between numeric values. Locking, storing and filtering are handed to a DarServiceLayer built per
 * call. Values enter the SQL through EscapeSqlLiteral, which doubles single quotes, or
 * ToSqlInteger, which reparses numbers. An application is always addressed by the pair
 * SoftwareTitleID and EvidenceID.
 */
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WFM.Data;
using WFM.Data.ViewModels;
using WFM.DARIntegration;
using System.Data.SqlClient;
using System.Data.OleDb;
using static WFM.Data.WFMEnums;

namespace WFM.DataService
{
    /// <summary>
    /// dbProvider, CurrentUser and GetGridResults are not declared in this class, so they come from
    /// LogicServiceBase. Every query and update below goes through that shared dbProvider, one
    /// ExecuteScalar or ExecuteDataset call per statement.
    /// </summary>
    public class DARIntegrationService : LogicServiceBase<IDARIntegration>, IDARIntegration
    {
        /// <summary>
        /// Uses {0} twice, so a single string.Format argument matches both the company itself and
        /// every company joined to it as a service company in AMS_ServiceCompanyJoin.
        /// </summary>
        private const string serviceCompanyCondition = "A.CompanyID='{0}' OR A.CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin with (nolock) WHERE ServiceCompanyID='{0}') ";

        /// <summary>
        /// This base query and the ones after it end in an open WHERE clause, so
        /// GetFnmsAppsbyFilterType can append " and … like 'prefix%'" without adding its own WHERE.
        /// This one keeps only rows that have a username.
        /// </summary>
        private const string sqlGetFnmsUsers = "Select distinct SoftwareTitleID,EvidenceID,username,AppName Name,Publisher,Category,ClassificationLocalized,Version,Product,Edition,VersionAge from [dbo].[DAR_FnmsApplicationBlacklistView] with (nolock)  where username is not null ";

        /// <summary>
        /// Same view as the user query, restricted to rows that have both a machine name and an
        /// application name. GetFnmsAppsbyFilterType appends a machinename prefix filter to it.
        /// </summary>
        private const string sqlGetFnmsMachines = "Select distinct SoftwareTitleID,EvidenceID,MachineName,AppName Name,Publisher,Category,ClassificationLocalized,Version,Product,Edition,VersionAge from [dbo].[DAR_FnmsApplicationBlacklistView] with (nolock) where MachineName is not null and AppName is not null ";

        /// <summary>
        /// Application-only view of the black-list source. GetFnmsAppsbyFilterType returns every
        /// row when no prefix is given and adds an AppName prefix filter when one is.
        /// </summary>
        private const string sqlGetFnmsApps = "Select distinct SoftwareTitleID,EvidenceID,AppName Name,Publisher,Category,ClassificationLocalized,Version,Product,Edition,VersionAge from [dbo].[DAR_FnmsApplicationBlacklistView] with (nolock)  where AppName is not null ";

        /// <summary>
        /// Joins black lists to the person in UpdatedBy so the grid shows a username instead of an
        /// ID. Because of the inner join, a black list whose updater has no AMS_Person row is left
        /// out. GetBlackList appends an Active filter to this text.
        /// </summary>
        private string sqlGetBlackList = "select bl.BlackListId,bl.Name,p.username as UpdatedBy, bl.CreatedDate,bl.LastUpdated,bl.Active from DAR_BlackLists bl,AMS_Person p with (nolock) where bl.updatedby=p.PersonID ";

        /// <summary>
        /// Same projection as sqlGetBlackList, narrowed to one BlackListId through {0}. It is read
        /// as a single object by GetBlackListForEdit.
        /// </summary>
        private string sqlGetBlackForEdit = "select bl.BlackListId,bl.Name,p.username as UpdatedBy, bl.CreatedDate,bl.LastUpdated,bl.Active from DAR_BlackLists bl,AMS_Person p with (nolock) where bl.updatedby=p.PersonID and bl.BlackListId='{0}'";

        /// <summary>
        /// Matches stored black-list entries to view rows on both SoftwareTitleID and EvidenceID.
        /// An entry whose pair no longer appears in DAR_FnmsApplicationBlacklistView does not
        /// appear in the result.
        /// </summary>
        private string sqlGetAppsByBlackList = "select distinct blaps.BlackListId,blaps.SoftwareTitleID,blaps.EvidenceID,fnmsapps.AppName Name,fnmsapps.Publisher,fnmsapps.Category,fnmsapps.ClassificationLocalized,fnmsapps.Version,fnmsapps.VersionAge,fnmsapps.VersionWeight,fnmsapps.Product,fnmsapps.Edition from DAR_BlackListApps as blaps,DAR_FnmsApplicationBlacklistView as fnmsapps where blaps.SoftwareTitleID = fnmsapps.SoftwareTitleID and blaps.EvidenceID=fnmsapps.EvidenceID and blaps.BlackListId='{0}'";

        /// <summary>
        /// Name-count template for a new black list. CheckBLDuplicateName builds the same test
        /// inline.
        /// </summary>
        private string sqlBlackListAdd = "select count(*) from DAR_BlackLists where Name='{0}'";

        /// <summary>
        /// Name-count template that excludes the list being edited ({1}). It mirrors the edit
        /// branch of CheckBLDuplicateName.
        /// </summary>
        private string sqlBlackListEdit = "select count(*) from DAR_BlackLists where Name='{0}' and BlackListId <>'{1}'";

        /// <summary>
        /// Corporate-unit source for the UniqueAppEvidence filter type. Only rows with a GroupName
        /// are kept, and GetFnmsAppsbyFilterType may append a GroupName prefix filter.
        /// </summary>
        private string sqlGetCorporateUnits = "Select distinct SoftwareTitleID,EvidenceID,GroupName,AppName Name,Publisher,Category,GroupTypeLocalized,Product,Version,Edition,VersionAge from [dbo].[DAR_FnmsApplicationBlacklistView]  with (nolock) where GroupName is not null";

        #region Apps Maintenance

        /// <summary>
        /// Builds the company-wide rationalization grid. Derived table B holds, for each FamilyID,
        /// the smallest VersionAge among rows with machine usage above 0. The outer WHERE keeps
        /// versions whose age is at least that value. For example, if a family has ages 1, 3 and 5
        /// and only 3 and 5 have usage, the minimum is 3 and rows 3 and 5 are returned. A family
        /// with no used version has no B row, so the inner join drops it entirely.
        /// </summary>
        public IEnumerable<DarApplicationsToRationalize> GetApplicationsToRationalize()
        {
           // A NULL AppCompat, VirtReady or RemoteDesktop is replaced by 8 both in the output and
           // in the join condition, so the row still picks up an ARTestStatus description.
           // ProjectStatus is a constant 0 here. SUBSTRING starting at 0 with length 102 yields at
           // most the first 101 characters of Comments.
           var sql = "Select A.[SoftwareTitleID],A.[EvidenceID],A.[WelrotecID],A.[Product],A.[Publisher],A.[Name],A.Version,A.VersionWeight,A.VersionAge," +
                "A.[MachinesUsageInAllData] MachinesUsageInAllData,A.GroupID ASGroupID,A.[UserUsageInAllData] UsersUsageInAllData,A.[Licensed],A.[Classification],A.[FamilyID]" +
                      ",AppCompatStatus,ISNULL(A.[AppCompat],8) AppCompat,VirtReadyStatus,ISNULL(A.[VirtReady],8) VirtReady,A.[Notes],RemoteDesktopStatus,ISNULL(A.[RemoteDesktop],8) RemoteDesktop,A.Category as ApplicationCategory" +
                      ",A.ReleaseDate,A.ExtendedSupportUntil,A.SupportedUntil,0 ProjectStatus" +
                      ",substring(isnull(A.Comments,''),0,102) as Information from [dbo].[DAR_ApplicationsView] A with (nolock) " +
                      " inner join " +
                      " (Select FamilyID,Min(VersionAge) VersionAge from DAR_ApplicationsView with (nolock) " +
                      " Where MachinesUsageInAllData >0 " +
                      "Group By FamilyID) B on A.FamilyID=B.FamilyID " +
                    " left join (SELECT EnumCode,EnumDescription AppCompatStatus FROM Dar_Enums with (nolock) WHERE EnumType='ARTestStatus') AppCompatEnum" +
                    " on ISNULL(A.[AppCompat],8) = AppCompatEnum.EnumCode " +
                    " left join (SELECT EnumCode,EnumDescription VirtReadyStatus FROM Dar_Enums with (nolock) WHERE EnumType='ARTestStatus') VirtReadyEnum" +
                 " on ISNULL(A.[VirtReady],8) = VirtReadyEnum.EnumCode " +
                    " left join (SELECT EnumCode,EnumDescription RemoteDesktopStatus FROM Dar_Enums with (nolock) WHERE EnumType='ARTestStatus') RemoteDesktopEnum" +
                 " on ISNULL(A.[RemoteDesktop],8) = RemoteDesktopEnum.EnumCode " +
                      " Where A.VersionAge >=B.VersionAge"; 

            return GetGridResults<DarApplicationsToRationalize>(sql);
        }

        /// <summary>
        /// Reads one project's applications along with contract type and rationalization status.
        /// The same ISNULL(…,8) rule maps the three test columns onto ARTestStatus descriptions.
        /// </summary>
        public IEnumerable<AppListToRationalize> GetApplicationsToRationalize(string projectId)
        {
                var sql = string.Format("SELECT A.[ProjectID],A.[Product],A.[SelectedActionID] Action,A.Version,A.VersionWeight,A.VersionAge,A.[SoftwareTitleID],A.[EvidenceID],[WelrotecID],[Publisher],[Name],[ApplicationID],GroupID ASGroupID," +
                      "ReleaseDate,ExtendedSupportUntil,SupportedUntil,[MachinesUsageInSampleGroup],[MachinesUsageInAllData],[UsersUsageInSampleGroup],[UsersUsageInAllData],[Usage], " +
                      "b.contracttype ProjectType,Category as ApplicationCategory ,[Licensed],[Classification],[Owner],AppCompatStatus,ISNULL([AppCompat],8) AppCompat," +
                      "VirtReadyStatus,ISNULL([VirtReady],8) VirtReady,RemoteDesktopStatus,ISNULL([RemoteDesktop],8) RemoteDesktop," +
                      "Notes,SelectedAction, C.RationalizationStatus ProjectStatus FROM [dbo].[DAR_ProjectApplicationsView] A with (nolock)" +
                      " inner join dbo.dar_projectstatus C with (nolock) on C.projectiD = A.projectId" +
                      " left join (SELECT EnumCode,EnumDescription AppCompatStatus FROM Dar_Enums with (nolock) WHERE EnumType='ARTestStatus') AppCompatEnum" +
                    " on ISNULL(A.[AppCompat],8) = AppCompatEnum.EnumCode " +
                    " left join (SELECT EnumCode,EnumDescription VirtReadyStatus FROM Dar_Enums with (nolock) WHERE EnumType='ARTestStatus') VirtReadyEnum" +
                 " on ISNULL(A.[VirtReady],8) = VirtReadyEnum.EnumCode " +
                    " left join (SELECT EnumCode,EnumDescription RemoteDesktopStatus FROM Dar_Enums with (nolock) WHERE EnumType='ARTestStatus') RemoteDesktopEnum" +
                 " on ISNULL(A.[RemoteDesktop],8) = RemoteDesktopEnum.EnumCode " +
                      "inner join [dbo].[ams_contracts] B with (nolock) on a.projectId = b.contractid Where A.projectid='{0}'", EscapeSqlLiteral(projectId));
                // The grid is read before the status reset below, so the ProjectStatus values
                // returned are the ones stored before this call.
                var results = GetGridResults<AppListToRationalize>(sql);
                // Opening the list sets the project's status to 0 unless it is already 0, 2 or 3.
                // For example, a stored status of 1 becomes 0, while 2 and 3 are kept.
                sql = string.Format("Update DAR_ProjectStatus set RationalizationStatus=0 where ProjectID='{0}' and RationalizationStatus not in (0,2,3)", EscapeSqlLiteral(projectId));
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                return results;
        }

        /// <summary>
        /// Lists only applications that have an action selected. The inner join to the AIR_Actions
        /// enum turns SelectedActionID into its description, and the ApplicationID is returned as
        /// WorkflowID.
        /// </summary>
        public IEnumerable<MigrateApps> GetApplicationsToMigrate(string projectId)
        {
            // ProgressPercent is computed per row by dbo.fn_workflowprogress on the linked
            // ApplicationID. The inner join with dar_projectstatus drops applications whose
            // project has no status row.
            var sql = string.Format("SELECT A.[ProjectID],A.[SoftwareTitleID],A.[Name],A.[EvidenceID],[Product],[Publisher],[Classification],Version,VersionWeight,VersionAge,C.RationalizationStatus ProjectStatus, B.EnumDescription SelectedAction,A.SelectedActionID SelectedActionID,ApplicationID as WorkflowID, dbo.fn_workflowprogress(applicationid) ProgressPercent " +
                "FROM [dbo].[DAR_ProjectApplicationsView] A with (nolock) inner join [dbo].[Dar_Enums] B with (nolock) on A.selectedActionID=B.EnumCode " +
                " inner join dar_projectstatus C with (nolock) on A.projectID = C.projectID " +
                "Where selectedActionID is not null and A.projectid='{0}' and B.Enumtype='AIR_Actions' ", EscapeSqlLiteral(projectId));
            var results = GetGridResults<MigrateApps>(sql);
            return results;
        }
        #endregion

        #region Project Maintenance

        /// <summary>
        /// Returns non-test contracts of type 2 or 3 that have both a status row and a filter-type
        /// row, since both are inner joins. The query uses only companyID and isServiceCompany.
        /// </summary>
        public IEnumerable<DARProjectList> GetAllDarProjects(WFMUser loggedInUser, string companyID, bool isServiceCompany = false)
        {
            // The two subqueries count all applications in the project and those still without a
            // SelectedActionID. For example, 10 applications with 4 undecided give
            // AppsToRationalize 10 and NoOfAppsUnderReview 4. The left join to the black-list name
            // keeps projects that have no black list, with BlackList set to NULL.
            string sql = "SELECT A.ContractID,A.ContractName,A.ContractType Rationalize,A.StartDate [Created],C.Name BlackList, isnull(b.rationalizationstatus,0) Status, D.UID as FilterType,  (Select count(*) from DAR_ProjectApplicationsView with (nolock) where projectId = A.ContractId) AppsToRationalize,  (Select count(*) from DAR_ProjectApplicationsView with (nolock) where SelectedActionID is null and projectId = A.ContractId) NoOfAppsUnderReview from ams_contracts a with (nolock)  inner join dar_projectstatus B with (nolock) On A.ContractID = b.ProjectID AND A.ContractType IN (2,3)" +
                " inner join DAR_ProjectFilterType D with (nolock) on A.ContractID = D.ProjectID" +
                " left join ( Select Name,ProjectID from DAR_ProjectBlackListID Z with (nolock) " +
                " inner join DAR_BlackLists Y with (nolock) on Z.BlacklistID = Y.BlackListId) C " +
                " on A.ContractID=c.ProjectID WHERE A.IsTestContract=0 AND (A.CompanyID='{0}'" +
                (isServiceCompany ? " OR A.CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}')" : "") + ")";

            // In the service-company variant {0} appears twice, so one escaped companyID fills
            // both the direct match and the AMS_ServiceCompanyJoin lookup.
            var list = GetGridResults<DARProjectList>(string.Format(sql, EscapeSqlLiteral(companyID)));
            return list;
        }

        /// <summary>
        /// Loads one project by contract ID. Unlike GetAllDarProjects, it does not restrict
        /// ContractType or IsTestContract. Status is read without ISNULL.
        /// </summary>
        public DARProjectList GetDarProject(string projectID)
        {
            string sql = "SELECT A.ContractID,A.ContractName,A.ContractType Rationalize,C.Name BlackList, b.rationalizationstatus Status, D.UID as FilterType,  (Select count(*) from DAR_ProjectApplicationsView with (nolock) where projectId = A.ContractId) AppsToRationalize,  (Select count(*) from DAR_ProjectApplicationsView with (nolock) where SelectedActionID is null and projectId = A.ContractId) NoOfAppsUnderReview from ams_contracts a with (nolock)  inner join dar_projectstatus B with (nolock) On A.ContractID = b.ProjectID " +
                " inner join DAR_ProjectFilterType D with (nolock) on A.ContractID = D.ProjectID " +
                " left join ( Select Name,ProjectID from DAR_ProjectBlackListID Z with (nolock) " +
                " inner join DAR_BlackLists Y with (nolock) on Z.BlacklistID = Y.BlackListId) C " +
            " on A.ContractID=c.ProjectID where a.contractId = '{0}'";

            sql = string.Format(sql, EscapeSqlLiteral(projectID));
            var list = GetGridResults<DARProjectList>(sql);
            DARProjectList project = null;

            // If the contract has no status row or no filter-type row, the inner joins return
            // nothing and the method returns null, so callers must check for it.
            if (list != null && list.Count() > 0)
            {
                project = list.First();
            }

            return project;
        }

        /// <summary>
        /// Builds the project edit model. The black-list dropdown comes from GetBlackLists, and the
        /// status and filter selections are filled in for anything other than a new project.
        /// </summary>
        public DarProject GetArProjectForEdit(ModelAction action, string projectId = "")
        {

            var model = new DarProject
            {
                BlackList = this.GetBlackLists(projectId)
            };

            if (action == ModelAction.New)
            {
                // GetBlackLists always puts the blank "-1" placeholder at index 0, so a new
                // project starts with the empty choice selected rather than a real black list.
                model.BlackList.First().Selected = true;
            }
            else
            {
                var sql1 = string.Format("Select RationalizationStatus from DAR_ProjectStatus with (nolock) where ProjectID='{0}'", EscapeSqlLiteral(projectId));
                // The scalar is parsed with Enum.Parse, which accepts a numeric string such as "2"
                // as well as a member name. A project with no DAR_ProjectStatus row has no value
                // to parse here.
                var status = dbProvider.ExecuteScalar(CommandType.Text, sql1).ToString();
                model.Status = (DarProjectStatus)Enum.Parse(typeof(DarProjectStatus), status);
                model.ProjectFilters = this.GetProjectFilters(projectId);
                model.FilterType = model.ProjectFilters.FirstOrDefault().FilterType;
                if (model.Status == DarProjectStatus.InProgress)
                {
                    // "?" is a sentinel, not a filter list. SaveProject skips the black-list,
                    // status and StoreARProject steps when it sees it, so the filters of an
                    // in-progress project are left as they are.
                    model.SelectedFilterKeys = "?";
                }
                else if (model.ProjectFilters.Any())
                {
                    // The key format depends on the filter type. UniqueAppEvidence uses GroupIDs,
                    // Application uses "FilterKey_EvidenceId", and every other type uses the
                    // FilterKey alone. For example, application filters (101, 7) and (102, 9) give
                    // "101_7,102_9".
                    if (model.FilterType == DARFnmsFilterType.UniqueAppEvidence)
                        model.SelectedFilterKeys = string.Join(",", model.ProjectFilters.Select(m => string.Format("{0}", m.GroupID)).ToArray());
                    else if (model.FilterType == DARFnmsFilterType.Application)
                        model.SelectedFilterKeys = string.Join(",", model.ProjectFilters.Select(m => string.Format("{0}_{1}", m.FilterKey,m.EvidenceId)).ToArray());
                    else
                        model.SelectedFilterKeys = string.Join(",", model.ProjectFilters.Select(m => string.Format("{0}", m.FilterKey)).ToArray());
                }
                else
                {
                    // When a project has no filter rows, the model falls back to the MachineDevice
                    // filter type and leaves SelectedFilterKeys unset.
                    model.FilterType = DARFnmsFilterType.MachineDevice;

                }
            }

            return model;
        }
        /// <summary>
        /// Returns the project's package types as list items whose Value is PackageType and whose
        /// Text is empty. The stored projectId is lower-cased before it is compared with the
        /// argument.
        /// </summary>
        private IEnumerable<SelectListItem> GetProjectPackageTargetPlatform(string projectId)
        {
            var sql = string.Format("select PackageType as Value, '' as Text from DAR_ProjectPackageType where lower(projectId) = '{0}'", EscapeSqlLiteral(projectId));
            var list = GetGridResults<SelectListItem>(sql);
            return list;
        }

        /// <summary>
        /// Returns the first OSType stored for the project, or 0 when there is no row or the value
        /// is empty. int.Parse throws if the stored value is not an integer.
        /// </summary>
        private int GetProjectTargetOsType(string projectId)
        {
            var sql = string.Format(@"select top 1 OSType from DAR_ProjectOSType ost where ProjectID ='{0}'"
                , EscapeSqlLiteral(projectId));
            var targetOs = 0;
            var scalarResult = dbProvider.ExecuteScalar(CommandType.Text, sql);
            if (scalarResult != null && !string.IsNullOrEmpty(scalarResult.ToString()))
            {
                targetOs = int.Parse(scalarResult.ToString());
            }
            return targetOs;
        }

        /// <summary>
        /// Pairs each DAR_ProjectFilterID row with the project's filter-type row. UID1 becomes
        /// FilterKey and GroupID is carried for group filters, which is the data
        /// GetArProjectForEdit turns into SelectedFilterKeys.
        /// </summary>
        private IEnumerable<DarFilters> GetProjectFilters(string projectId)
        {
            string sql = string.Format("SELECT pf.ProjectID as ProjectId,pf.UID as FilterType,pid.UID1 as FilterKey,pid.EvidenceID,pid.GroupID " +
                " FROM [dbo].[DAR_ProjectFilterType] pf INNER JOIN [DAR_ProjectFilterID] pid ON pid.ProjectID = pf.ProjectID " +
                " AND pf.ProjectID ='{0}'", EscapeSqlLiteral(projectId));

            var list = GetGridResults<DarFilters>(sql);
            return list;

        }

        /// <summary>
        /// Without a project, this lists every OS test set. With a project, a left join flags with
        /// Selected 1 the sets stored in DAR_ProjectOSType and gives 0 to the rest. Only an empty
        /// string selects the first branch.
        /// </summary>
        public IEnumerable<SelectListItem> GetTargetPlatForms(string projectID = "")
        {
            var sql = "select [TestSet] as Value, Name as Text from [DAR_OsCompatTestsView] with (nolock)";
            if (projectID != "")
            {
                sql = string.Format("Select ISNULL(Selected,0) as Selected, TestSet AS Value,Name as Text from ( " +
                                "(select [TestSet], Name from [DAR_OsCompatTestsView] with (nolock)) A LEFT JOIN " +
                              " (SELECT OSType,1 as Selected from [dbo].[DAR_ProjectOSType] Where projectID = '{0}') B" +
                                " ON A.TestSet = B.OSType)", EscapeSqlLiteral(projectID));
            }
            var list = GetGridResults<SelectListItem>(sql);
            // A blank item with Value "-1" is inserted first so the dropdown can show "nothing
            // chosen". Callers treat "-1" as no selection.
            list.Insert(0, new SelectListItem() { Value = "-1", Text = "" });
            return list;

        }

        /// <summary>
        /// Builds the per-project query first and replaces it when projectID is empty, so only one
        /// of the two is ever executed. The Text column joins description and extension, for
        /// example a description D with extension E shows as "D(E)".
        /// </summary>
        public IEnumerable<SelectListItem> GetPackagingformts(string projectID = "")
        {
            var sql = string.Format("Select ISNULL(Selected,0) as Selected, Flag as Value,LongDescription+'('+ FileExtension+ ')' as Text " +
                    " from ( (select Flag,LongDescription,FileExtension from [dbo].[DAR_PackageTypesView])" +
                    " A LEFT JOIN  (SELECT PackageType,1 as Selected from [dbo].[DAR_ProjectPackageType] Where projectID = '{0}') B" +
                    " ON A.Flag = B.PackageType)", EscapeSqlLiteral(projectID));
            if (projectID == "")
            {
                sql = "SELECT  Flag as Value,LongDescription+'('+ FileExtension+ ')' as Text FROM [dbo].[DAR_PackageTypesView]";
            }
            var list = GetGridResults<SelectListItem>(sql);
            // Same "-1" blank first entry as the other dropdown loaders.
            list.Insert(0, new SelectListItem() { Value = "-1", Text = "" });
            return list;
        }

        /// <summary>
        /// The plain list shows only active black lists. The per-project list shows all of them,
        /// including inactive ones, so a project tied to a retired list still finds its own entry
        /// with Selected 1.
        /// </summary>
        public IEnumerable<SelectListItem> GetBlackLists(string projectID = "")
        {
            var sql = "Select [BlackListId] AS Value,[Name] as Text from DAR_BlackLists with (nolock) where Active = 1";
            if (projectID != "")
            {
                sql = string.Format("Select ISNULL(Selected,0) as Selected, A.BlackListId as Value,Name as Text " +
                                  " from ( (select BlackListId,Name from [dbo].[DAR_BlackLists] with (nolock) )" +
                                  " A LEFT JOIN  (SELECT BlackListId,1 as Selected from [dbo].[DAR_ProjectBlackListID] Where projectID = '{0}') B" +
                                  " ON A.BlackListId = B.BlackListId)", EscapeSqlLiteral(projectID));
            }
            var list = GetGridResults<SelectListItem>(sql);
            // Because of this blank first entry, GetArProjectForEdit selects the placeholder for
            // new projects, and SaveProject ignores a BlackListId of "-1".
            list.Insert(0, new SelectListItem() { Value = "-1", Text = "" });
            return list;

        }

        /// <summary>
        /// When showRows is false and a project is given, only users whose UserID appears as UID1
        /// in the project's filter IDs are returned. Otherwise every row of DAR_FnmsUserView is
        /// returned.
        /// </summary>
        public IEnumerable<DarUsers> GetAllUsers(bool showRows, string projectID = "")
        {
            string sql = "";
            if (!showRows && projectID != "")
            {
                sql = string.Format("SELECT UserID,FullName,AccountName,DomainName,Email,Location,EmployeeID,JobTitle " +
                 "FROM [dbo].[DAR_FnmsUserView] A with (nolock) " +
                         "INNER JOIN [dbo].[DAR_ProjectFilterID] B with (nolock) " +
                         "ON A.USerID=B.UID1 " +
                         " WHERE  projectID = '{0}'", EscapeSqlLiteral(projectID));
            }
            else
            {
                sql = "SELECT UserID,FullName,AccountName,DomainName,Email,Location,EmployeeID,JobTitle " +
                    " FROM [dbo].[DAR_FnmsUserView] with (nolock) ";
            }

            return GetGridResults<DarUsers>(sql);
        }

        /// <summary>
        /// Both IDs are ints and are formatted straight into the SQL. The method returns null when
        /// no application matches the pair.
        /// </summary>
        public DarApplications GetApplicationInfo(int softwareTitleID, int evidenceID)
        {
            String sql = String.Format("select A.SoftwareTitleID,A.EvidenceID,Product,Version," +
                                       "Name,isnull(Comments,'') as Information from [DAR_ApplicationsView] A with (nolock) where  " +
                                       "softwaretitleID ={0} and evidenceId={1}", softwareTitleID, evidenceID);

            return GetGridResults<DarApplications>(sql).FirstOrDefault();
        }

        /// <summary>
        /// Same showRows/project switch as GetAllUsers. The filtered branch matches UID1 to
        /// SoftwareTitleID and also requires the EvidenceID to match, because an application is
        /// identified by the pair.
        /// </summary>
        public IEnumerable<DarApplications> GetApplicationInfo(bool showRows, string projectID = "")
        {
            string sql = "";
            if (!showRows && projectID != "")
            {
                sql = string.Format("select A.SoftwareTitleID,A.EvidenceID,Product,Publisher,Version,VersionWeight,VersionAge,Edition," +
                         "AppName Name,ClassificationLocalized,Category as ApplicationCategory,ReleaseDate,ExtendedSupportUntil,SupportedUntil," +
                         "substring(isnull(Comments,''),0,102) as Information from [DAR_FnmsApplicationView] A with (nolock) INNER JOIN [dbo].[DAR_ProjectFilterID] B with (nolock) " +
                         "ON  A.SoftwareTitleID=B.UID1 and A.EvidenceID=B.EvidenceID " +
                         " WHERE  projectID = '{0}'", EscapeSqlLiteral(projectID));
            }
            else
            {
                sql = "select SoftwareTitleID,EvidenceID, Product,Publisher,Version,VersionWeight,VersionAge,Edition,AppName Name,ClassificationLocalized,Category as ApplicationCategory,ReleaseDate,ExtendedSupportUntil,SupportedUntil,substring(isnull(Comments,''),0,102) as Information from [DAR_FnmsApplicationView] with (nolock)";
            }
            return GetGridResults<DarApplications>(sql);
        }

        /// <summary>
        /// Same switch, with devices keyed by UID1 equal to DeviceID. Both branches select
        /// identical columns so the grid shape does not change between them.
        /// </summary>
        public IEnumerable<DarDevices> GetAllInventory(bool showRows, string projectID = "")
        {
            string sql = "";
            if (!showRows && projectID != "")
            {
                sql = string.Format("SELECT A.DeviceID,A.DeviceName,DeviceType " +
                    " ,LinkedAsset,Manufacturer,Model " +
                        ",Status,SerialNumber,LastInventoryDate " +
                       ",AssignedUser,CalculatedUser " +
                      ",OperatingSystem,RAM_GB,ServicePack " +
                      ",VMName,VMType " +
                 " FROM [dbo].[DAR_FnmsDeviceView] A with (nolock)" +
                 "INNER JOIN [dbo].[DAR_ProjectFilterID] B with (nolock)" +
                 "ON A.DeviceID=B.UID1 " +
                 " WHERE  projectID = '{0}'", EscapeSqlLiteral(projectID));

            }
            else
            {
                sql = "SELECT DeviceID,DeviceName,DeviceType " +
                    " ,LinkedAsset,Manufacturer,Model " +
                        ",Status,SerialNumber,LastInventoryDate " +
                       ",AssignedUser,CalculatedUser " +
                      ",OperatingSystem,RAM_GB,ServicePack " +
                      ",VMName,VMType " +
                 " FROM [dbo].[DAR_FnmsDeviceView] with (nolock) ";

            }
            return GetGridResults<DarDevices>(sql);
        }

        /// <summary>
        /// Unlike the other filtered loaders, this one joins on the filter row's GroupID column
        /// rather than on UID1.
        /// </summary>
        public IEnumerable<DarCorporateUnit> GetAllCorporateUnit(bool showRows, string projectID = "")
        {
            string sql = "";
            if (!showRows && projectID != "")
            {
                sql = string.Format("SELECT A.[GroupID],A.[GroupType],[GroupTypeLocalized],[GroupName] " +
                    " FROM [dbo].[DAR_FnmsGroupView] A with (nolock)" +
                    " INNER JOIN [dbo].[DAR_ProjectFilterID] B with (nolock)" +
                    " ON A.GroupID=B.GroupID " +
                    " WHERE  projectID = '{0}'", EscapeSqlLiteral(projectID));
            }
            else
            {
                sql = "SELECT [GroupID],[GroupType],[GroupTypeLocalized],[GroupName] "+
                    " FROM [dbo].[DAR_FnmsGroupView] with (nolock) ";

            }

            return GetGridResults<DarCorporateUnit>(sql);
        }

        /// <summary>
        /// Links an application to a workflow, marks the project as status 2 unless it is already 2
        /// or 3, and then calls LockDarApplication with false. UpdateDeletedWF calls the same
        /// method with true. Any exception is logged and turns into false, and statements that
        /// already ran stay applied.
        /// </summary>
        public bool UpdateWF(WFMUser loggedInUser, string swTitleID, string evID, string prjID, string wfid)
        {
            try
            {
                // ToSqlInteger runs inside the try block, so a non-numeric ID throws before any
                // update and the method returns false.
                var sql = string.Format("update [DAR_ProjectApplicationsState] set applicationid='{0}' where softwareTitleID={1} and EvidenceID ={2} and projectID='{3}'"
                    , EscapeSqlLiteral(wfid), ToSqlInteger(swTitleID), ToSqlInteger(evID), EscapeSqlLiteral(prjID));
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                sql = string.Format("Update DAR_ProjectStatus set RationalizationStatus=2 where ProjectID='{0}' and RationalizationStatus not in (2,3)", EscapeSqlLiteral(prjID));
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                IDAR logic = new DarServiceLayer(this.CurrentUser, dbProvider);
                logic.LockDarApplication(prjID, swTitleID, evID, false);
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} UpdateWF: swTitleID{1}, EvidenceID:{2},wfid:{3},prjID:{4},err:{5}",

                       loggedInUser.PersonID, swTitleID, evID, wfid, prjID, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : "")
                      )));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Upserts the application's current note and then appends a history row attributed to the
        /// user. Quotes in the comment are doubled in every statement that uses it.
        /// </summary>
        public bool EditAppNotes(WFMUser loggedInUser, string softwareTitleID, string evidenceID, string comment = "")
        {
            // The existence check parses both IDs outside the try block, so a non-numeric ID
            // throws to the caller instead of returning false.
            var sql = string.Format("select count(1) from DAR_ApplicationsState with (nolock) where softwareTitleID={1} and EvidenceID ={2}"
                  , comment.Replace("'", "''"), ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID));
            // Only a count of exactly "1" takes the update path. Every other count, including 0,
            // inserts a new state row.
            if (dbProvider.ExecuteScalar(CommandType.Text, sql).ToString() == "1")
            {
                sql = string.Format("update [DAR_ApplicationsState] set notes='{0}' where softwareTitleID={1} and EvidenceID ={2} ", comment.Replace("'", "''"), ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID));
            }
            else
            {
                sql = string.Format("insert into DAR_ApplicationsState (SoftwareTitleID,EvidenceID,Notes) values ({0},{1},'{2}')"
                , ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID), comment.Replace("'", "''"));
            }
            try
            {
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                // The history row is written only after the state write succeeds.
                // GetApplicationNotes reads these rows back newest first.
                sql = string.Format("insert into [DAR_ApplicationNotesHistory] (SoftwareTitleID,EvidenceID,Notes,PersonID) values ({0},{1},'{2}','{3}')"
                    , ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID), comment.Replace("'", "''"), loggedInUser.PersonID);
                dbProvider.ExecuteScalar(CommandType.Text, sql);
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} EditAppNotes: softwareTitleID{1}, EvidenceID:{2},err:{3}",
                      loggedInUser.PersonID, softwareTitleID, evidenceID, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : ""))));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets or clears the selected action for one application in a project. A null migrate
        /// writes SQL NULL, which puts the application back among those under review.
        /// </summary>
        public bool UpdateMigrateFlag(WFMUser loggedInUser, string softwareTitleID, string evidenceID, string projectID, int? migrate = null)
        {
            // The SQL is built before the try block, so a non-numeric ID throws to the caller
            // rather than being logged and returned as false.
            var sql = string.Format("update [DAR_ProjectApplicationsState] set selectedActionID={0} where softwareTitleID={1} and EvidenceID ={2} and projectID='{3}'"
                , (migrate == null ? "null" : migrate.ToString()), ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID), EscapeSqlLiteral(projectID));
            try
            {
                WebTrace.Instance.LogInfo(string.Format("Service: UserId:{0} Migrate: softwareTitleID:{1},EvidenceID:{2},projectID:{3},migrate:{4}",
                                           loggedInUser.PersonID, softwareTitleID, evidenceID, projectID, migrate));
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                // The completion check runs only after action 0 or 2 is chosen. Other actions
                // never move the project to status 3 through this method.
                if (migrate == 0 || migrate == 2)
                {
                    // A project becomes status 3 when every application is counted as ready.
                    // Actions 0 and 2 count 1. Actions 3 and 4 count the integer value of workflow
                    // progress divided by 100, which is 1 only at full progress. Everything else
                    // counts 0. For example, three applications with actions 0, 2 and 4 at
                    // progress 100 give 3 of 3 and complete the project. At progress 80 they give
                    // 2 of 3, and the status is unchanged.
                    sql = string.Format("UPDATE A set A.RationalizationStatus= 3 " +
                    " FROM dar_projectstatus A  INNER JOIN ( SELECT ProjectID from ( SELECT DARP.projectid, " +
                    " count(*) NoOfApps, " +
                     " SUM (CASE WHEN SelectedActionID in (0,2) THEN 1 WHEN  SelectedActionID in (3,4) THEN (Convert(int,[dbo].[fn_workflowprogress](ApplicationID)/100))" +
                        " ElSE 0 END) NoReadyToDeploy " +
                     " FROM DAR_ProjectApplicationsState DARP WITH (NOLOCK) WHERE  " +
                     " DARP.projectid='{0}' " +
                     " GROUP by darp.projectId) A WHERE NoOfApps = NoReadyToDeploy) Complete ON A.ProjectID = Complete.ProjectID"                     
                    , EscapeSqlLiteral(projectID));
                    dbProvider.ExecuteScalar(CommandType.Text, sql);
                }

            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} Migrate: softwareTitleID:{1},EvidenceID:{2},projectID:{3},migrate:{4}, err:{5}",
                   loggedInUser.PersonID, softwareTitleID, evidenceID, projectID, migrate, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : "")
                  )));

                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves project settings. An edit renames the contract first. Unless the filter keys are
        /// the "?" sentinel, the method then replaces the black-list link, makes sure a status row
        /// exists, and hands the model to StoreARProject. Errors are logged and the method returns
        /// false, and earlier statements stay applied.
        /// </summary>
        public bool SaveProject(WFMUser loggedInUser, DarProject darProject)
        {
            var sql = "";
            IDAR logic = new DarServiceLayer(this.CurrentUser, dbProvider);
            try
            {
                if (darProject.ModelAction == ModelAction.Edit)
                {
                    // The rename runs only in edit mode. For a new project, the AMS_Contracts row
                    // is expected to exist already under ProjectId.
                    sql = string.Format("Update AMS_Contracts set contractName='{0}' where contractID='{1}'", darProject.ProjectName.Replace("'", "''"), EscapeSqlLiteral(Convert.ToString(darProject.ProjectId)));
                    dbProvider.ExecuteScalar(CommandType.Text, sql);
                    WebTrace.Instance.LogInfo(string.Format("Service: Dar project Updated UserId:{0} prjID:{1}, name:{2},filterkey:{3},filtertype:{4}",
                   loggedInUser.PersonID, darProject.ProjectId, darProject.ProjectName, darProject.SelectedFilterKeys, darProject.FilterType
                  ));

                }
                // "?" is what GetArProjectForEdit sets for an in-progress project. In that case
                // only the rename above happens, and the project's black list and filters are left
                // unchanged.
                if (darProject.SelectedFilterKeys != "?")
                {
                    // The link is deleted first so that at most one black list remains per save.
                    // If the conditions below fail, the project ends up with no black list.
                    sql = string.Format("delete from [dbo].[DAR_ProjectBlackListID] where projectid ='{0}'", EscapeSqlLiteral(Convert.ToString(darProject.ProjectId)));
                    dbProvider.ExecuteScalar(CommandType.Text, sql);
                    // App-audit-only projects never get a black list. Empty and "-1", the dropdown
                    // placeholder, both mean none was chosen.
                    if (darProject.RationalizationType != ProjectType.AppAuditOnly && darProject.BlackListId != "" && darProject.BlackListId != "-1")
                    {
                        sql = string.Format("insert into DAR_ProjectBlackListID (projectid,blacklistid) values ('{0}','{1}')", EscapeSqlLiteral(Convert.ToString(darProject.ProjectId)), EscapeSqlLiteral(darProject.BlackListId));
                        dbProvider.ExecuteScalar(CommandType.Text, sql);
                    }
                    sql = string.Format("Select count(*) from DAR_ProjectStatus with (nolock) where ProjectID='{0}'", EscapeSqlLiteral(Convert.ToString(darProject.ProjectId)));
                    // A new project's status row starts at 1 with 0 workflows. Existing rows keep
                    // their current status.
                    if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sql)) < 1)
                    {
                        sql = string.Format("insert into DAR_ProjectStatus (ProjectID,RationalizationStatus,NoOfWorkFlows) values ('{0}',1,0)", EscapeSqlLiteral(Convert.ToString(darProject.ProjectId)));
                        dbProvider.ExecuteScalar(CommandType.Text, sql);
                    }
                    // StoreARProject runs last, after the black-list link and status row are in
                    // place.
                    logic.StoreARProject(darProject);
                }
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} Migrate: prjID:{1},name:{2},filterkey:{3},filtertype:{4}, err:{5}",
               loggedInUser.PersonID, darProject.ProjectId, darProject.ProjectName, darProject.SelectedFilterKeys, darProject.FilterType, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : "")
                )));

                return false;
            }
            return true;
        }

        #endregion

        #region  Black List
        /// <summary>
        /// Status 1 or 0 filters on Active. Any other value, for example -1 or 2, leaves the filter
        /// off and returns every black list.
        /// </summary>
        public IEnumerable<BlackLists> GetBlackList(int status = 1, string projectId = "")
        {
            var sqlBlackList = sqlGetBlackList;
            if (status == 1 || status == 0)
            {
                sqlBlackList += " and bl.Active='{0}'";
                sqlBlackList = string.Format(sqlBlackList, status);
            }
            return GetGridResults<BlackLists>(sqlBlackList);
        }

        /// <summary>
        /// With an ID, this loads the header, its applications, a status derived from Active, and
        /// dates converted to the client's time. Without an ID, it returns a new model marked
        /// Active whose date strings are passed through GetLocalDateTime unchanged when empty.
        /// </summary>
        public BlackListEdit GetBlackListForEdit(string blackListId)
        {
            var blackListForEdit = new BlackListEdit();
            if (!string.IsNullOrEmpty(blackListId))
            {
                var sqlBlackForEdit = string.Format(sqlGetBlackForEdit, EscapeSqlLiteral(blackListId));
                blackListForEdit = RelationFactory.GetObjectResults<BlackListEdit>(dbProvider, typeof(BlackListEdit), sqlBlackForEdit);
                // GetAll is neither Add nor Delete, so this call only reads the list's
                // applications and changes nothing.
                blackListForEdit.BlackListApplications = GetBlackListAppsById(blackListId, null, null, ActionType.GetAll, "0");
                blackListForEdit.Status = blackListForEdit.Active ? TemplateStatus.Active : TemplateStatus.Retired;
                blackListForEdit.CreatedDate = GetLocalDateTime(blackListForEdit.CreatedDate);
                blackListForEdit.LastUpdated = GetLocalDateTime(blackListForEdit.LastUpdated);
            }
            else
            {
                blackListForEdit.CreatedDate = GetLocalDateTime(blackListForEdit.CreatedDate);
                blackListForEdit.LastUpdated = GetLocalDateTime(blackListForEdit.LastUpdated);
                blackListForEdit.Status = TemplateStatus.Active;
            }
            return blackListForEdit;
        }

        /// <summary>
        /// Applies the requested add or delete first and then always re-reads the list, so the
        /// caller gets the state after the change. Add and Delete run even for an empty
        /// blackListId, but the read is skipped and an empty list is returned.
        /// </summary>
        public IEnumerable<BlackListApplications> GetBlackListAppsById(string blackListId, string personId, string selectedIds, ActionType actionType, string filterType, string subFilter = "")
        {
            IEnumerable<BlackListApplications> listBlackListApps = new List<BlackListApplications>();
            switch (actionType)
            {
                case ActionType.Add:
                    AddIntoBlackListApps(blackListId, selectedIds, personId, filterType, subFilter);
                    break;
                case ActionType.Delete:
                    DeleteBlackListApps(blackListId, selectedIds);
                    break;
                default:
                    break;

            }
            var sqlAppsByBlackList = string.Format(sqlGetAppsByBlackList, EscapeSqlLiteral(blackListId));
            if (!string.IsNullOrEmpty(blackListId))
                listBlackListApps = GetGridResults<BlackListApplications>(sqlAppsByBlackList);

            return listBlackListApps;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside its quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. Null stays null, and string.Format then renders it as an empty
        /// string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Round-trips the text through long with the invariant culture, so only an integer can
        /// reach the SQL. For example, " 42 " becomes "42" and "-7" stays "-7". Non-numeric text
        /// throws FormatException, a value outside long throws OverflowException, and null throws
        /// ArgumentNullException.
        /// </summary>
        private static string ToSqlInteger(string value)
        {
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds applications to a black list. selectedIds is a comma list of
        /// "SoftwareTitleID_EvidenceID" keys, and "*" means every application matching the filter
        /// type. An empty selectedIds adds nothing and returns false.
        /// </summary>
        private bool AddIntoBlackListApps(string blackListId, string selectedIds, string personId, string filterType, string subfilter = "")
        {
            if (string.IsNullOrEmpty(selectedIds))
                return false;
            bool useSubFilter = false;
            if (!string.IsNullOrEmpty(subfilter))
                useSubFilter = true;
            if (selectedIds.Contains("*"))
            {
                var sql = string.Empty;
                // filterType is parsed with Enum.Parse, so it may be a member name or its numeric
                // value. The chosen fragment opens the WHERE clause, and the User and
                // MachineDevice fragments can narrow it to a name prefix.
                switch ((DARFnmsFilterType)Enum.Parse(typeof(DARFnmsFilterType), filterType))
                {
                    case DARFnmsFilterType.UniqueAppEvidence:
                        sql = "WHERE GROUPNAME IS NOT NULL AND";
                        break;
                    case DARFnmsFilterType.User:
                        sql = (useSubFilter)? " WHERE username like ('" + EscapeSqlLiteral(subfilter) + "%') AND " : " WHERE username is NOT NULL AND ";
                        break;
                    case DARFnmsFilterType.Application:
                        sql = " WHERE AppName is NOT NULL AND ";
                        break;
                    case DARFnmsFilterType.MachineDevice:
                        sql = (useSubFilter) ? " WHERE MachineName like ('" + EscapeSqlLiteral(subfilter) + "%') AND AppName is NOT NULL AND " : " WHERE MachineName is NOT NULL AND AppName is NOT NULL AND ";
                        break;
                }
                // A bulk INSERT…SELECT. Pairs already on the list are skipped by comparing
                // "title_evidence" strings, for example title 12 with evidence 3 compares as
                // '12_3'. Rows are stamped with personId and the server time.
                string sqlString = string.Format("INSERT INTO DAR_BlackListApps (BlackListId, SoftwareTitleID, EvidenceID, UpdatedBy, LastUpdated) " +
                   " SELECT '{0}',SoftwareTitleID,EvidenceID,'{1}', GetDate() from [DAR_FnmsApplicationBlacklistView] dblk with (nolock) " +
               " {2} (convert(nvarchar(20),SoftwareTitleID)+'_'+ convert(nvarchar(20),EvidenceID)) NOT IN " +
               " (select (convert(nvarchar(20),SoftwareTitleID)+'_'+ convert(nvarchar(20),EvidenceID)) as titleId " +
               " FROM DAR_BlackListApps where BlackListId='{0}')", EscapeSqlLiteral(blackListId), EscapeSqlLiteral(personId), sql);
                dbProvider.ExecuteScalar(CommandType.Text, sqlString);
            }

            // This test checks for "*" as a whole element, while the earlier one looked for the
            // character anywhere in the string.
            string[] ids = selectedIds.Split(new char[] { ',' });
            if (!ids.Contains("*"))
            {
                foreach (string id in ids)
                {
                    // Each key must contain "_". A key without one makes ssv[1] throw, and the
                    // count query prevents the same pair being inserted twice.
                    string[] ssv = id.Split(new char[] { '_' });
                    string sqlString = "SELECT COUNT(*) FROM DAR_BlackListApps where BlackListId='{0}' and SoftwareTitleID='{1}' and EvidenceID='{2}'";
                    sqlString = string.Format(sqlString, EscapeSqlLiteral(blackListId), EscapeSqlLiteral(ssv[0]), EscapeSqlLiteral(ssv[1]));
                    if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sqlString)) < 1)
                    {
                        string sql = string.Format("INSERT INTO DAR_BlackListApps(BlackListId,SoftwareTitleID,EvidenceID,UpdatedBy,LastUpdated) values ('{0}','{1}','{2}','{3}',GetDate())", EscapeSqlLiteral(blackListId), EscapeSqlLiteral(ssv[0]), EscapeSqlLiteral(ssv[1]), EscapeSqlLiteral(personId));
                        dbProvider.ExecuteScalar(CommandType.Text, sql);
                    }
                }
            }
            else
            {
                // When "*" was used, the other listed keys act as exclusions from the bulk add.
                // For example, "*,12_3" adds everything and then removes 12_3, but only where
                // UpdatedBy equals personId.
                foreach (string id in ids)
                {
                    if (!string.IsNullOrEmpty(id) && id != "*")
                    {
                        string[] ssv = id.Split(new char[] { '_' });
                        string sqlString = "SELECT COUNT(*) FROM DAR_BlackListApps where BlackListId='{0}' and SoftwareTitleID='{1}' and EvidenceID='{2}'";
                        sqlString = string.Format(sqlString, EscapeSqlLiteral(blackListId), EscapeSqlLiteral(ssv[0]), EscapeSqlLiteral(ssv[1]));
                        if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sqlString)) > 0)
                        {
                            string sql = string.Format("DELETE FROM DAR_BlackListApps WHERE BlackListId ='{0}' AND SoftwareTitleID='{1}' AND EvidenceID='{2}' and UpdatedBy = '{3}'",
                                EscapeSqlLiteral(blackListId), EscapeSqlLiteral(ssv[0]), EscapeSqlLiteral(ssv[1]), EscapeSqlLiteral(personId));
                            dbProvider.ExecuteScalar(CommandType.Text, sql);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes applications from a black list in one of three ways. Exactly "*" clears the
        /// whole list. A list containing "*" keeps only the listed keys. Any other list deletes
        /// just the listed keys. An empty string returns false.
        /// </summary>
        private bool DeleteBlackListApps(string blacklistId, string selectedIds)
        {
            if (selectedIds == "*")
            {
                string sql = string.Format("DELETE from DAR_BlackListApps where BlackListId='{0}'", EscapeSqlLiteral(blacklistId));
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                return true;
            }
            if (string.IsNullOrEmpty(selectedIds))
                return false;

            string[] ids = selectedIds.Split(new char[] { ',' });
            if (ids.Contains("*"))
            {
                // Here the keys are the ones to keep. For example, "*,12_3,15_4" deletes every row
                // on the list except 12_3 and 15_4. The row side is built with ltrim so the
                // numeric columns compare as "title_evidence" text.
                ids = ids.Where(m => m != "*").Select(m => EscapeSqlLiteral(m)).ToArray();
                string updatestring = string.Join("','", ids);
                updatestring = "'" + updatestring + "'";
                if (!string.IsNullOrEmpty(updatestring))
                {
                    string sql = string.Format("DELETE from DAR_BlackListApps where (ltrim(SoftwareTitleID)+'_'+ltrim(EvidenceID)) not in" +
                        "({0}) and BlackListId ='{1}'", updatestring, EscapeSqlLiteral(blacklistId));
                    dbProvider.ExecuteScalar(CommandType.Text, sql);
                }
            }
            else
            {
                // Plain deletion, one key at a time. Empty keys, such as one left by a trailing
                // comma, are skipped, and each key needs "_" to split.
                foreach (string id in ids)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        string[] ssv = id.Split(new char[] { '_' });
                        string sql = string.Format("DELETE from DAR_BlackListApps where SoftwareTitleID='{0}' and EvidenceID='{1}' and BlackListId='{2}'", EscapeSqlLiteral(ssv[0]), EscapeSqlLiteral(ssv[1]), EscapeSqlLiteral(blacklistId));
                        dbProvider.ExecuteScalar(CommandType.Text, sql);
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Returns black-list candidate applications for a filter type, optionally narrowed by a
        /// name prefix. For example, subFilterID "ab" adds "like 'ab%'".
        /// </summary>
        public IEnumerable<BlackListApplications> GetFnmsAppsbyFilterType(DARFnmsFilterType filterType, string subFilterID = "")
        {
            IEnumerable<BlackListApplications> listFnmsApps = new List<BlackListApplications>();
            string str = string.Empty;
            switch (filterType)
            {
                case DARFnmsFilterType.UniqueAppEvidence:
                    str = sqlGetCorporateUnits;
                    if (subFilterID != "" && subFilterID != null)
                    {
                        str = str + " and GroupName like '" + EscapeSqlLiteral(subFilterID) + "%'";
                    }
                    break;
                case DARFnmsFilterType.User:
                    str = sqlGetFnmsUsers;
                    if (subFilterID != "" && subFilterID != null)
                    {
                        str = str + " and username like '" + EscapeSqlLiteral(subFilterID) + "%'";

                    }
                    else
                        str = string.Empty;
                    break;
                case DARFnmsFilterType.Application:
                    str = sqlGetFnmsApps;
                    if (subFilterID != "" && subFilterID != null)
                    {
                        str = str + " and AppName like '" + EscapeSqlLiteral(subFilterID) + "%'";

                    }
                    break;
                case DARFnmsFilterType.MachineDevice:
                    str = sqlGetFnmsMachines;
                    if (subFilterID != "" && subFilterID != null)
                    {
                        str = str + " and machinename like '" + EscapeSqlLiteral(subFilterID) + "%'";

                    }
                    else
                        str = string.Empty;
                    break;
            }

            if (!string.IsNullOrEmpty(str))
            {
                listFnmsApps = GetGridResults<BlackListApplications>(str);
            }
            return listFnmsApps;
        }

        /// <summary>
        /// Creates or updates a black list. A name clash stops the save, sets isDuplicateName and
        /// returns an empty ID. Otherwise the method returns the new or existing ID.
        /// </summary>
        public string SaveBlackList(BlackListEdit blackListForEdit, out bool isDuplicateName)
        {
            var sql = string.Empty;
            string blacklistId = string.Empty;
            isDuplicateName = false;
            // The clash test uses the trimmed name, but both the insert and the update store Name
            // untrimmed. For example, "Core " is checked as "Core" and stored as "Core ".
            if (CheckBLDuplicateName(blackListForEdit.BlackListId, blackListForEdit.Name.Trim()))
            {
                isDuplicateName = true;
                return blacklistId;
            }
            if (string.IsNullOrEmpty(blackListForEdit.BlackListId))
            {
                blacklistId = dbProvider.GetNewID().ToString();
                // The positional VALUES list depends on the table's column order: ID, name, two
                // UTC timestamps, UpdatedBy, and then the active flag as 1 or 0.
                sql = string.Format("INSERT INTO DAR_BlackLists values('{0}','{1}','{2}','{3}','{4}','{5}')",
                    blacklistId,
                    blackListForEdit.Name.Replace("'", "''"),
                    DateTimeHelper.GetUniversalDateTime(),
                    DateTimeHelper.GetUniversalDateTime(),
                   EscapeSqlLiteral(blackListForEdit.UpdatedBy),
                    blackListForEdit.Status == TemplateStatus.Active ? 1 : 0);
            }
            else
            {
                blacklistId = blackListForEdit.BlackListId;
                sql = string.Format("update DAR_BlackLists set name='{0}', Active='{1}',LastUpdated=GetDate() where BlackListId='{2}'",
                     blackListForEdit.Name.Replace("'", "''"),
                     (blackListForEdit.Status == TemplateStatus.Active ? 1 : 0),
                     EscapeSqlLiteral(blackListForEdit.BlackListId));
            }
            dbProvider.ExecuteScalar(CommandType.Text, sql);
            return blacklistId;
        }

        /// <summary>
        /// Counts other black lists with the same name. When editing, the list's own ID is excluded
        /// so saving it unchanged is not reported as a duplicate.
        /// </summary>
        private bool CheckBLDuplicateName(string id, string name)
        {
            bool isDuplicateName = false;
            string sql = string.Empty;
            if (string.IsNullOrEmpty(id))
            {
                sql = "select count(*) from DAR_BlackLists where Name='" + name.Replace("'", "''") + "'";
            }
            else
            {
                sql = "select count(*) from DAR_BlackLists where Name='" + name.Replace("'", "''") + "' and BlackListId <>'" + EscapeSqlLiteral(id) + "'";
            }
            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sql)) > 0)
                isDuplicateName = true;
            return isDuplicateName;
        }
        #endregion

        /// <summary>
        /// Delegates project filtering to DarServiceLayer and then stamps LastSync with the server
        /// time. Exceptions are logged and not rethrown, and LastSync is set only when processing
        /// finishes without one.
        /// </summary>
        public void ProcessFilteredApps(string projectID)
        {
            try
            {
                IDAR logic = new DarServiceLayer(this.CurrentUser, dbProvider);
                WebTrace.Instance.LogInfo(string.Format("RequestDarService: UserId:{0} Migrate: prjID:{1}",
                                           CurrentUser.PersonID, projectID));
                

                logic.ProcessFilteredApps(projectID);
                var sql = string.Format("Update [DAR_ProjectStatus] set [LastSync]=GetDate() where [ProjectID]='{0}'", EscapeSqlLiteral(projectID));
                dbProvider.ExecuteScalar(CommandType.Text, sql);
                                
                
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("RequestDarService: UserId:{0} Migrate: prjID:{1},err:{2}",
                CurrentUser.PersonID, projectID, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : "")
                )));

            }

        }

        /// <summary>
        /// Returns the application's note history newest first. The left join keeps notes whose
        /// PersonID has no AMS_Person row, with UserName left null.
        /// </summary>
        public IEnumerable<DarApplicationNote> GetApplicationNotes(DarApplicationNote notes)
        {
            var sql = string.Format("SELECT A.[Notes],A.[Updated],B.UserName,A.[SoftwareTitleID],A.[EvidenceID] " +
              " FROM [DAR_ApplicationNotesHistory] A with (nolock)" +
              " LEFT JOIN AMS_PERSON B with (nolock) on A.PersonId = B.PersonID " +
              " WHERE A.[SoftwareTitleID]='{0}' and A.[EvidenceID]='{1}' Order by Updated desc", EscapeSqlLiteral(Convert.ToString(notes.SoftwareTitleID)), EscapeSqlLiteral(Convert.ToString(notes.EvidenceID)));

            return GetGridResults<DarApplicationNote>(sql);
        }

        public IEnumerable<DarOwner> GetDarOwners(string search)
        {
            // Returns every owner. The search argument does not affect the query.
            var sql = "SELECT [OwnerID],[OwnerFName],[OwnerLName]  FROM [dbo].[DAR_Owners] with (nolock)";
            return GetGridResults<DarOwner>(sql);
        }

        /// <summary>
        /// Assigns an owner to a project application by first name. A new owner row is created with
        /// a fresh GUID when none matches, and a blank name clears the owner instead.
        /// </summary>
        public bool EditOwner(string projectID, string softwareTitleID = "0", string evidenceID = "0", string name = "")
        {
            name = name.Replace("'", "''");
            var sql = string.Format("Select OwnerID from [DAR_Owners] with (nolock) where OwnerFName='{0}'", name);
            // This lookup runs before the try block, so a database error here reaches the caller
            // rather than returning false. When several owners share a first name, the scalar
            // yields only one of them.
            var ownerID = dbProvider.ExecuteScalar(CommandType.Text, sql);
            try
            {

                // A blank name never creates an owner row and takes the ownerid=null branch below.
                if (ownerID == null && name.Trim() != "")
                {
                    ownerID = Guid.NewGuid().ToString();
                    sql = string.Format("Insert into [DAR_Owners] ([OwnerID],[OwnerFName]) values ('{0}','{1}')", ownerID, name.Trim());
                    dbProvider.ExecuteScalar(CommandType.Text, sql);
                    WebTrace.Instance.LogInfo(string.Format("Service: UserId:{0} Added: owner:{1}",
                   CurrentUser.PersonID, name.Trim()
                  ));
                }
                if (name.Trim() == "")
                {
                    sql = string.Format("Update [DAR_ProjectApplicationsState] set ownerid=null where [SoftwareTitleID]={0} and [EvidenceID]={1} and [ProjectID]='{2}'", ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID), EscapeSqlLiteral(projectID));
                }
                else
                {
                    sql = string.Format("Update [DAR_ProjectApplicationsState] set ownerid='{0}' where [SoftwareTitleID]={1} and [EvidenceID]={2} and [ProjectID]='{3}'", ownerID, ToSqlInteger(softwareTitleID), ToSqlInteger(evidenceID), EscapeSqlLiteral(projectID));
                }


                dbProvider.ExecuteScalar(CommandType.Text, sql);

                WebTrace.Instance.LogInfo(string.Format("Service: UserId:{0} EditOwner: softwareTitleID:{1},EvidenceID:{2},projectID:{3},migrate:{4}",
                                       CurrentUser.PersonID, softwareTitleID, evidenceID, projectID, name));
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} EditOwner: softwareTitleID:{1},EvidenceID:{2},projectID:{3},migrate:{4}, err:{5}",
                   CurrentUser.PersonID, softwareTitleID, evidenceID, projectID, name, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : "")
                  )));

                return false;
            }
            return true;
        }

        public string GetAppNameForWF(string prjID, string sftID = "-1", string evidenceID = "-1")
        {
            // Produces "action_name" for a workflow title, with the name cut to 50 characters and
            // falling back to Product and then Publisher. For example, no action and Name "Editor"
            // give "_Editor". Only applications not yet linked to a workflow (ApplicationID is
            // null) match.
            var sql = string.Format("SELECT ISNULL(selectedAction,'') + '_' + substring(ISNULL(Name,ISNULL(Product,Publisher)),1,50) " +
                   " FROM [dbo].[DAR_ProjectApplicationsView] A with (nolock) " +
                   "Where A.projectid='{0}' and " +
                    " A.SoftwareTitleID={1} and A.EvidenceID={2} and A.ApplicationID is null  "
                   , EscapeSqlLiteral(prjID), ToSqlInteger(sftID), ToSqlInteger(evidenceID));

            var result = dbProvider.ExecuteScalar(CommandType.Text, sql);
            // No matching row, including an application that already has a workflow, yields an
            // empty string.
            if (result == null)
                return "";
            else
                return result.ToString();

        }

        public string GetLastFNMSSyncDateTime(string projectid)
        {
            // The FNMS sync time comes from DarServiceLayer and is not tied to the project
            // argument.
            IDAR logic = new DarServiceLayer(this.CurrentUser, dbProvider);
            return logic.GetLastFNMSSyncDateTime();
        }

        public string GetLastPrjSyncDateTime(string projectid)
        {
            // ISNULL returns the current server time when the project has never been synced, so a
            // missing LastSync looks like a sync just now.
            var sql = string.Format("Select ISNULL([LastSync],GetDate()) from [DAR_ProjectStatus] with (nolock) where projectID='{0}'", EscapeSqlLiteral(projectid));
            return dbProvider.ExecuteScalar(CommandType.Text, sql).ToString();

        }

        /// <summary>
        /// Gathers values to pre-fill a workflow's fields from one project application. The result
        /// is null when the first query returns no dataset or no tables.
        /// </summary>
        public WFStepData GetRequestData(string projectID, string softwareID, string evidenceID, string WFID)
        {

            WFStepData stepInfo = null;
            // Owner is "First Last" when a last name exists and "First" otherwise. Missing owners
            // and notes become empty strings rather than NULL.
            var sql = string.Format("SELECT ISNULL(B.OwnerFname+ ISNULL(' '+ B.OwnerLName,''),'') Owner,ISNULL(A.Notes,'') Notes,A.Name,A.SelectedAction " +
" FROM  DAR_ProjectApplicationsView A WITH (NOLOCK) " +
 " LEFT JOIN DAR_Owners B WITH (NOLOCK) ON A.OwnerID= B.OwnerID " +
 " WHERE A.ProjectID='{0}' AND A.SoftwareTitleID = '{1}' AND A.EvidenceID = '{2}'", EscapeSqlLiteral(projectID), EscapeSqlLiteral(softwareID), EscapeSqlLiteral(evidenceID));
            var requestdata = dbProvider.ExecuteDataset(CommandType.Text, sql);
            if (requestdata != null && requestdata.Tables.Count > 0)
            {
                // Only the first row is used, so the pair is expected to match one application in
                // the project.
                DataRow drDataRow = requestdata.Tables[0].Rows[0];
                // Selects the workflow's items whose major template has SortOrder 10, ordered by
                // the minor template's SortOrder.
                sql = string.Format("select B.SortOrder,A.ApplicationItemID,B.DataType from AMS_ApplicationItem A inner join AMS_DataMinorItemTpl B On A.ItemId = B.DataMinorItemID "
                     + " inner join AMS_DataMajorItemTpl C on B.DataMajorItemID= C.DataMajorItemID " +
                    " Where applicationiD = '{0}' and c.SortOrder=10 order by b.SortOrder ", EscapeSqlLiteral(WFID));

                // Each item's value is chosen by its minor SortOrder. 10 takes Name, 20 takes
                // SelectedAction, 30 takes Notes, and every other order takes Owner. For example,
                // items ordered 10, 20, 30, 40 receive name, action, notes and owner in that
                // order.
                var itemmap = dbProvider.ExecuteDataset(CommandType.Text, sql).Tables[0].AsEnumerable().Select(item => new DataItem
                {
                    MinorType = item["DataType"].ToString(),
                    AppItemID = item["ApplicationItemID"].ToString(),
                    Value = item["SortOrder"].ToString() == "10" ? drDataRow["Name"].ToString() :
                        (item["SortOrder"].ToString() == "20" ? drDataRow["SelectedAction"].ToString()
                            :
                            (item["SortOrder"].ToString() == "30" ? drDataRow["Notes"].ToString() : drDataRow["Owner"].ToString())),
                    IsCond = "0"
                }).ToList();
                stepInfo = new WFStepData()
                                {
                                    AppID = WFID,
                                    StepID = "",
                                    PhaseID = "",
                                    Fields = itemmap
                                };
            }
            return stepInfo;
        }

        /// <summary>
        /// Detaches a deleted workflow from its project application, calls LockDarApplication with
        /// true, and resets the project's status to 0 once no applications in it are linked to a
        /// workflow.
        /// </summary>
        public bool UpdateDeletedWF(string wfid){
            string projectID = "";
            try
            {
                var sql = string.Format("Select projectID,softwareTitleID,EvidenceID from  [DAR_ProjectApplicationsState] with (nolock) where applicationid='{0}'"
                    , EscapeSqlLiteral(wfid));
                var wfmData = dbProvider.ExecuteDataset(CommandType.Text, sql);
                // When no application references the workflow, nothing changes and the method
                // still returns true.
                if (wfmData != null && wfmData.Tables.Count > 0 && wfmData.Tables[0].Rows.Count > 0)
                {
                    projectID = wfmData.Tables[0].Rows[0]["projectID"].ToString();
                    string swTitleID = wfmData.Tables[0].Rows[0]["SoftwareTitleID"].ToString();
                    string evID = wfmData.Tables[0].Rows[0]["evidenceID"].ToString();
                    sql = string.Format("update [DAR_ProjectApplicationsState] set applicationid=null where applicationid='{0}'"
                     , EscapeSqlLiteral(wfid));
                    dbProvider.ExecuteScalar(CommandType.Text, sql);
                    IDAR logic = new DarServiceLayer(this.CurrentUser, dbProvider);
                    logic.LockDarApplication(projectID, swTitleID, evID, true);
                    sql = string.Format("Select count(*) from  [DAR_ProjectApplicationsState] where applicationid is not null and projectid='{0}'"
                     , EscapeSqlLiteral(projectID));
                    // The count runs after the link is cleared, so removing the last linked
                    // workflow sets the project's status back to 0.
                    if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sql)) == 0)
                    {
                        sql = string.Format("Update DAR_ProjectStatus set RationalizationStatus=0 where ProjectID='{0}'", EscapeSqlLiteral(projectID));
                        dbProvider.ExecuteScalar(CommandType.Text, sql);
                    }

                 
                }
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} UpdateDeletedWF: wfid:{1},prjID:{2},err:{3}",
                                              CurrentUser.PersonID,wfid, projectID, string.Format("{0}: {1}", ex.Message, ((ex.InnerException != null) ? ex.InnerException.Message : "")
                   )));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shifts a stored date string by the user's ClientOffset. The value is returned unchanged
        /// when it is null or empty, or when the user has no offset.
        /// </summary>
        private string GetLocalDateTime(string date)
        {
            if (!string.IsNullOrEmpty(date) && CurrentUser.ClientOffset != null)
            {
                return DateTimeHelper.GetLocalDateTime(date, Convert.ToInt32(CurrentUser.ClientOffset),
                    AdminStudio.Data.DateTimeHelper.WMDateTime.Other);
            }
            return date;
        }

        /// <summary>
        /// A non-empty projectId reads project-scoped usage. Otherwise the global usage view is
        /// read, with ProjectID returned as an empty string so both branches yield the same shape.
        /// </summary>
        public IEnumerable<DarProjectUsageData> GetDarProjectUsageData(string projectId, string softwareTitleId, string evidenceID)
        {
            string sql = "";
            if (projectId != null && projectId.Length > 0)
            {
                sql = string.Format("select ProjectID, UsageLastThreeMonths, UsageLastSixMonths, UsageLastTwelveMonths from DAR_ProjectUsageView with (nolock) where ProjectID ='{0}' and SoftwareTitleID = {1} and EvidenceID={2} ", EscapeSqlLiteral(projectId), ToSqlInteger(softwareTitleId), ToSqlInteger(evidenceID));
            }
            else
            {
                sql = string.Format("select '' ProjectID, UsageLastThreeMonths, UsageLastSixMonths, UsageLastTwelveMonths from [DAR_UsageView] with (nolock) where SoftwareTitleID = {0} and EvidenceID={1}", ToSqlInteger(softwareTitleId), ToSqlInteger(evidenceID));
            }
            return GetGridResults<DarProjectUsageData>(sql);
        }

        /// <summary>
        /// With a project, users come from DAR_ProjectUsers for that project. Without one, they
        /// come from all installed software. DISTINCT keeps each user once per application pair.
        /// </summary>
        public IEnumerable<DarUsers> GetUserData(string softwareTitleId, string evidenceID, string projectID)
        {
            string sql = "";
            if (!string.IsNullOrEmpty(projectID))
            {
                sql = string.Format("SELECT A.UserID, [FullName], [AccountName] FROM [dbo].[DAR_FnmsUser] A with (nolock) inner join " +
                              " (SELECT Distinct[UserID] FROM [dbo].[DAR_ProjectUsers] with (nolock) where SoftwareTitleID = {0} and" +
                              " EvidenceID = {1} and projectID = '{2}' ) B on A.UserID =B.UserID  ", ToSqlInteger(softwareTitleId), ToSqlInteger(evidenceID), EscapeSqlLiteral(projectID));
            }
            else
            {
                sql = string.Format("SELECT A.UserID, [FullName], [AccountName] FROM [dbo].[DAR_FnmsUser] A with (nolock) inner join " +
                    " (SELECT Distinct[UserID] FROM [dbo].[DAR_FnmsInstalledSoftware] with (nolock) where SoftwareTitleID = {0} and" +
                    " EvidenceID = {1} ) B on A.UserID =B.UserID  ", ToSqlInteger(softwareTitleId), ToSqlInteger(evidenceID));
            }
            return GetGridResults<DarUsers>(sql);
        }

        /// <summary>
        /// Same project switch as GetUserData, applied to devices through DAR_ProjectDevices or the
        /// installed-software table.
        /// </summary>
        public IEnumerable<DarDevices> GetDeviceData(string softwareTitleId, string evidenceID, string projectID)
        {
            string sql = "";
            if (!string.IsNullOrEmpty(projectID))
            {
                sql = string.Format("SELECT A.DeviceID, [DeviceName],[OperatingSystem],[ServicePack],[CalculatedUser],[ProcessorType],[RAM_GB],[Manufacturer],[LastLoggedInUser],[LastInventoryDate] " +
                          " FROM [dbo].[DAR_FnmsDevice] A with (nolock) inner join " +
                          " (SELECT Distinct[DeviceID] FROM [dbo].[DAR_ProjectDevices] with (nolock) where SoftwareTitleID = {0} and EvidenceID = {1} and projectID = '{2}' ) B " +
                          " on A.DeviceID =B.DeviceID ", ToSqlInteger(softwareTitleId), ToSqlInteger(evidenceID), EscapeSqlLiteral(projectID));
            }
            else
            {
                sql = string.Format("SELECT A.DeviceID, [DeviceName],[OperatingSystem],[ServicePack],[CalculatedUser],[ProcessorType],[RAM_GB],[Manufacturer],[LastLoggedInUser],[LastInventoryDate] " +
                    " FROM [dbo].[DAR_FnmsDevice] A with (nolock) inner join " +
                    " (SELECT Distinct[DeviceID] FROM [dbo].[DAR_FnmsInstalledSoftware] with (nolock) where SoftwareTitleID = {0} and EvidenceID = {1} ) B " +
                    " on A.DeviceID =B.DeviceID ", ToSqlInteger(softwareTitleId), ToSqlInteger(evidenceID));
            }
            return GetGridResults<DarDevices>(sql);
        }

        /// <summary>
        /// Sets the project's status to any integer the caller supplies. A blank projectID is
        /// logged and rejected with false.
        /// </summary>
        public bool UpdateProjectStatus(string projectID, string status)
        {
            if (projectID.Trim() == "")
            {
                WebTrace.Instance.LogError(string.Format("Service: UserId:{0} UpdateProjectStatus:status:{1},err:{2}",
                  CurrentUser.PersonID, status, "No ProjectID Supplied"));
                return false;
            }
            // Passing the status through ToSqlInteger means " 3" is written as 3 and non-numeric
            // text throws before the update runs.
            string sql = string.Format("Update DAR_ProjectStatus set RationalizationStatus={0} where ProjectID='{1}'", ToSqlInteger(status), EscapeSqlLiteral(projectID));
            dbProvider.ExecuteScalar(CommandType.Text, sql);
            WebTrace.Instance.LogAlways(string.Format("Service: UserId:{0} UpdateProjectStatus:status:{1}: ProjectId:{2}",
              CurrentUser.PersonID, status, projectID));
            return true;
        }

    }
}
