/*
 * Builds and runs SQL text for workflow lists, single-workflow details, workflow creation, name
 * checks, step begin times, step permissions and the phases of a workflow. Each method assembles a
 * SQL string by concatenation or string.Format, with many inserted values first passed through
 * EscapeSql or having single quotes doubled. It then either runs the string through dbProvider for
 * a scalar or dataset, or passes it to GetGridResults to map rows onto view models. The user
 * decides which query shape a listing uses: assignments matched to the user's roles, a servicer
 * company plus the companies it services, or only workflows the user uploaded. Role lists reach
 * the SQL through GetRolesASString, and a DAR-only activation narrows listings to some contract
 * types and grants step permission outright.
 */
using AdminStudio.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using WFM.DARIntegration;
using AMSWebApplication;
using WFM.Data.ViewModels;
using WFM.Data;

namespace WFM.DataService
{
    public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
    {
        private string m_NewAppId;
        private string m_ContractId;
        private string m_ContractName;
        private string m_ServicerCompany;
        private string m_CustomerCompany;
        private string m_SrcAppName;
        private bool m_bCopyWF;
        private bool m_bLinkApp;
        private bool m_bServicer;
        private ArrayList m_arAppIDList;

        /// <summary>
        /// Chooses one of three queries. If assigned is true, the XML query "WFList_AssignedToMe"
        /// gets PersonID as {0}, the role list as {1} and seven localized phase labels as {2} to
        /// {8}, whatever company the user belongs to. Otherwise servicer users get an inline query,
        /// and all other users get "WFList_Consumer" with PersonID as {0} and the labels as {1} to
        /// {7}. companyID, metadataText, issueText, isCopy and the contract-type filter are used
        /// only by the servicer query.
        /// </summary>
        public IEnumerable<WFList> GetWorkFlow(WFMUser LoggedInUser, string companyID, bool assigned = false, string metadataText = "", string issueText = "", bool isCopy = false)
        {
            #region "Filter sql's and parameters."

            string WFListSql = string.Empty;
            string strContractTypeFilter = string.Empty;
            bool bSourceAssigned = assigned;

            // When DAR is activated without WFM, the list is limited to contracts of type 2 or 3.
            // The filter string is substituted only into the servicer query, at its {1} slot.
            if (Activation.Instance.IsDARActivated && !Activation.Instance.IsWFMActivated)
            {
                strContractTypeFilter = string.Format("AND c.ContractType IN (2,3)");
            }
            else
            {
                strContractTypeFilter = string.Empty;
            }
            #endregion

            // The assigned flag is tested first, so it takes precedence over the user's servicer
            // status.
            if (bSourceAssigned)
            {
                WFListSql = string.Format(dbProvider.GetQueryFromXmlFile("WFList_AssignedToMe")
                                        , LoggedInUser.PersonID
                                        , GetRolesASString(LoggedInUser.UserRoles)
                                        , AdminStudio.Globalization.Language.GetString("DATA_ENTRY_PHASE")
                                        , AdminStudio.Globalization.Language.GetString("WORK_PHASE")
                                        , AdminStudio.Globalization.Language.GetString("CUSTOMER_ACCEPTANCE_PHASE")
                                        , AdminStudio.Globalization.Language.GetString("LAST_PHASE")
                                        , AdminStudio.Globalization.Language.GetString("COMPLETED_PHASE")
                                        , AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE")
                                        , AdminStudio.Globalization.Language.GetString("MERGE_PHASE")
                                        );
            }
            else if (LoggedInUser.IsServicerCompanyUser)
            {
                // All optional fragments start as empty strings, so a search term that was not
                // supplied adds nothing to the concatenated SQL.
                string sKeyWordSql = string.Empty;
                string sMetadataJoinTable = sKeyWordSql;
                string sMetadataJoinCond = sKeyWordSql;
                string sKeyWordJoinTable = sKeyWordSql;
                string sKeyWordJoinCond = sKeyWordSql;


                if (!string.IsNullOrEmpty(metadataText))
                {
                    // The extra table is joined comma-style through the FROM list, with its join
                    // condition in the WHERE fragment. Braces are doubled because the finished
                    // text goes through string.Format at the end: "a{b}" becomes "a{{b}}" here and
                    // comes back out as "a{b}".
                    sMetadataJoinTable = " AMS_ApplicationItem AI WITH (NOLOCK) , ";
                    sMetadataJoinCond = " AND AI.DataText LIKE '%" + (EscapeSql(metadataText).Replace("{", "{{").Replace("}", "}}")) + "%' and AI.ApplicationID = a.applicationId  ";
                }

                if (!string.IsNullOrEmpty(issueText))
                {
                    // The issue search works like the metadata one: AMS_Issues joins on
                    // ApplicationID, and the text is matched with LIKE '%...%'. Its braces are
                    // doubled for the same string.Format pass.
                    sKeyWordJoinTable = " AMS_Issues I WITH (NOLOCK) , ";
                    sKeyWordSql = "AND I.IssueText LIKE '%" + (EscapeSql(issueText).Replace("{", "{{").Replace("}", "}}")) + "%' and I.ApplicationID = a.applicationId";
                }

                // The CASE turns the StatusSummary codes 0, 10, 20, 30, 40, 90 and 1010 into
                // localized labels placed between quotes; any other code gives a null StatusNotes.
                // The Comp derived table holds the company given as {0} plus every company whose
                // AMS_ServiceCompanyJoin row names {0} as ServiceCompanyID. isCopy becomes a
                // literal 1 or 0 column. DaysInphase counts whole days from the phase start to the
                // current UTC time.
                WFListSql = "select distinct a.ApplicationID, a.ApplicationLName, a.ApplicationType, a.ContractID, a.StatusSummary, "
                            + "AW.WFMajorItemName as WorkFlowPhase, CASE WHEN StatusSummary= 0 THEN '"
                            + AdminStudio.Globalization.Language.GetString("DATA_ENTRY_PHASE")
                            + "' WHEN a.StatusSummary= 10 THEN '"
                            + AdminStudio.Globalization.Language.GetString("WORK_PHASE")
                            + "' WHEN a.StatusSummary= 20 THEN '"
                            + AdminStudio.Globalization.Language.GetString("CUSTOMER_ACCEPTANCE_PHASE")
                            + "' WHEN a.StatusSummary= 30 THEN '"
                            + AdminStudio.Globalization.Language.GetString("LAST_PHASE")
                            + "' WHEN a.StatusSummary= 90 THEN '"
                            + AdminStudio.Globalization.Language.GetString("COMPLETED_PHASE")
                            + "' WHEN a.StatusSummary= 40 THEN '"
                            + AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE")
                            + "' WHEN a.StatusSummary= 1010 THEN '"
                            + AdminStudio.Globalization.Language.GetString("MERGE_PHASE")
                            + "' END as StatusNotes, (Isnull(RequestPrefix,'') + ' '+ ltrim(a.CompanyAppSeqNo)) WFNumber, a.CompanyAppSeqNo,"
                            + "a.CurrentWFMajorItemID, UploadDate,  cc.CompanyName, aas.Status_Text StatusText  "
                            + ", ContractName , case when exists (select top 1 applicationid from AMS_AppAssignments t WITH (NOLOCK) where t.ApplicationID=a.ApplicationID) THEN 'Yes' ELSE 'No' End Assigned"
                            + ", c.ContractType, "
                            + (isCopy ? 1 : 0)
                             + " as IsCopy, ap.UserName Submitter"
                             + ",DateDiff(DAY ,phst.StartTime,GETUTCDATE()) DaysInphase "
                             + ",uai.UserName AssignedUser "
                            + "FROM AMS_Application a WITH (NOLOCK), AMS_WFMajorItemTpl AW WITH (NOLOCK), AMS_Company cc WITH (NOLOCK)"                           
                            + ", AMS_applicationstatus aas WITH (NOLOCK)  "
                            + ", AMS_Contracts c with (nolock)"
                             + ", " + sMetadataJoinTable + sKeyWordJoinTable
                            + " (SELECT DISTINCT sc.CompanyID FROM AMS_Company sc WITH (NOLOCK), AMS_ServiceCompanyJoin scj WITH (NOLOCK) WHERE sc.CompanyID = '{0}' OR (sc.CompanyID = scj.CompanyID AND scj.ServiceCompanyID = '{0}')) Comp "
                             + " ,AMS_Person ap WITH (NOLOCK) "
                             + " ,vwApplicationPhaseState phst, vwAppAssignedUsers uai "
                            + " WHERE a.IsTestApplication=0 and cc.CompanyID=Comp.CompanyID "
                            + "   AND a.CurrentWFMajorItemID= AW.WFMajorItemId "
                            + "   and a.appStatusID=aas.StatusID"
                            + " and a.contractid = c.contractid "
                            + " and phst.ApplicationID = a.ApplicationID " + " and AW.WFMajorItemId= phst.WFMajorItemID " + " and uai.ApplicationId=a.ApplicationID " 
                             + "   and ap.PersonID=a.UploadBy "
                            + "   AND a.CompanyID = comp.CompanyID {1} " + sMetadataJoinCond + sKeyWordSql;

                // {0} fills both company placeholders inside Comp with the escaped companyID, and
                // {1} takes the contract-type filter. This single Format pass is why the search
                // text had its braces doubled earlier.
                WFListSql = string.Format(WFListSql, EscapeSql(companyID), strContractTypeFilter);
            }
            else
            {
                WFListSql = string.Format(dbProvider.GetQueryFromXmlFile("WFList_Consumer")
                                         , LoggedInUser.PersonID
                                         , AdminStudio.Globalization.Language.GetString("DATA_ENTRY_PHASE")
                                         , AdminStudio.Globalization.Language.GetString("WORK_PHASE")
                                         , AdminStudio.Globalization.Language.GetString("CUSTOMER_ACCEPTANCE_PHASE")
                                         , AdminStudio.Globalization.Language.GetString("LAST_PHASE")
                                         , AdminStudio.Globalization.Language.GetString("COMPLETED_PHASE")
                                         , AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE")
                                         , AdminStudio.Globalization.Language.GetString("MERGE_PHASE")
                                         );
            }

            // GetGridResults maps each row of the chosen query onto a WFList; the empty list
            // assigned first is simply replaced by that result.
            IEnumerable<WFList> listGrid = new List<WFList>();
            string sWFListSql = WFListSql;
            listGrid = GetGridResults<WFList>(sWFListSql);
            return listGrid;
        }
        /// <summary>
        /// Lists workflows that are not complete (StatusSummary &lt;&gt; 90), optionally narrowed
        /// by due-date status and project. An empty companyId falls back to the current user's
        /// company. Status 1 means now is past DueDate; 2 means now is on or after RiskDate but
        /// before DueDate; 3 means now is on or before RiskDate and before DueDate. Example: with
        /// RiskDate the 7th, DueDate the 10th and now the 8th, only status 2 matches. At exactly
        /// RiskDate, both 2 and 3 match.
        /// </summary>
        public IEnumerable<WFList> WorkflowListByStatus(string companyId, string projectId, int status = 0)
        {
            string strRequestorID = string.IsNullOrEmpty(companyId)?CurrentUser.CompanyId : companyId;

            IEnumerable<WFList> listGrid = new List<WFList>();

            string statusFilter = string.Empty;

            // Any status other than 1, 2 or 3, including the default 0, leaves the filter empty,
            // so no date condition is applied.
            switch (status)
            {
                case 1:
                    statusFilter = " And (Current_Timestamp > a.DueDate) ";
                    break;
                case 2:
                    statusFilter = " and  (Current_Timestamp >= a.RiskDate) and (Current_Timestamp < a.DueDate)  ";
                    break;
                case 3:                    
                    statusFilter = " and (Current_Timestamp <= a.RiskDate) and (Current_Timestamp < a.DueDate)  ";
                    break;
                default:                    
                    break;
            }

            if(!String.IsNullOrEmpty(projectId))
            {
                // The project condition is appended after any date condition, so both travel
                // together into the single filter slot of either query.
                statusFilter = $" {statusFilter} and c.ContractID = '{EscapeSql(projectId)}'";
            }

            string WFListSql = string.Empty;

            // Servicer users see workflows of their own company and of every company they service,
            // through the same Comp derived table that GetWorkFlow uses. In this query the phase
            // labels are fixed English text and IsCopy is always 0.
            if (CurrentUser.IsServicerCompanyUser)
            {

                WFListSql = $"select distinct a.ApplicationID, a.ApplicationLName, a.ApplicationType, a.ContractID, a.StatusSummary, AW.WFMajorItemName as WorkFlowPhase, CASE WHEN StatusSummary= 0 THEN 'Data Entry Phase' WHEN a.StatusSummary= 10 THEN 'Work Phase' WHEN a.StatusSummary= 20 THEN 'Customer Acceptance Phase' WHEN a.StatusSummary= 30 THEN 'Last Phase' WHEN a.StatusSummary= 90 THEN 'Workflow Complete' WHEN a.StatusSummary= 40 THEN 'AdminStudio Phase' WHEN a.StatusSummary= 1010 THEN 'Merging Workflow Steps' END as StatusNotes, (Isnull(RequestPrefix,'') + ' '+ ltrim(a.CompanyAppSeqNo)) WFNumber, a.CompanyAppSeqNo,a.CurrentWFMajorItemID, UploadDate,  cc.CompanyName, aas.Status_Text StatusText  , ContractName , case when exists (select top 1 applicationid from AMS_AppAssignments t WITH (NOLOCK) where t.ApplicationID=a.ApplicationID) THEN 'Yes' ELSE 'No' End Assigned, c.ContractType, 0 as IsCopy "
                + " ,ap.UserName Submitter"
                + " ,DateDiff(DAY ,phst.StartTime,GETUTCDATE()) DaysInphase "
                + " ,uai.UserName AssignedUser "
                + " FROM AMS_Application a WITH (NOLOCK), AMS_WFMajorItemTpl AW WITH (NOLOCK), AMS_Company cc WITH (NOLOCK)"
                + ", AMS_applicationstatus aas WITH (NOLOCK)  "
                + ", AMS_Contracts c with (nolock)"
                + ", (SELECT DISTINCT sc.CompanyID FROM AMS_Company sc WITH (NOLOCK), AMS_ServiceCompanyJoin scj WITH (NOLOCK) WHERE sc.CompanyID = '{0}' OR (sc.CompanyID = scj.CompanyID AND scj.ServiceCompanyID = '{0}')) Comp "
                + " ,AMS_Person ap WITH (NOLOCK) "
                + " ,vwApplicationPhaseState phst, vwAppAssignedUsers uai "
                + " WHERE a.IsTestApplication=0 and cc.CompanyID=Comp.CompanyID "
                + "   AND a.CurrentWFMajorItemID= AW.WFMajorItemId "
                + "   and a.appStatusID=aas.StatusID"
                + " and a.contractid = c.contractid "
                + " AND a.CompanyID = comp.CompanyID "
                + " and a.StatusSummary <> 90 "
                + " and ap.PersonID=a.UploadBy "
                + " and phst.ApplicationID = a.ApplicationID "
                + " and AW.WFMajorItemId= phst.WFMajorItemID "
                + " and uai.ApplicationId=a.ApplicationID {1}";
                // {0} takes the escaped company id in both Comp placeholders, and {1} takes the
                // combined status and project filter. Because the filter is passed as an argument,
                // braces inside it are not read as format items.
                WFListSql = string.Format(WFListSql, EscapeSql(strRequestorID), statusFilter);
            }
            else
            {
                WFListSql = dbProvider.GetQueryFromXmlFile("WFList_Consumer");

                // Non-servicer users see only workflows they uploaded, through AND a.uploadBy =
                // {0}. Labels {1} to {7} are localized, and {8} is the status and project filter,
                // inserted before the uploader test.
                WFListSql = string.Format("select distinct a.ApplicationID, a.ApplicationLName, a.ApplicationType, a.ContractID, a.StatusSummary, AW.WFMajorItemName as WorkFlowPhase, CASE WHEN StatusSummary= 0 THEN '{1}' WHEN a.StatusSummary= 10 THEN '{2}' WHEN a.StatusSummary= 20 THEN '{3}' WHEN a.StatusSummary= 30 THEN '{4}' WHEN a.StatusSummary= 90 THEN '{5}' WHEN a.StatusSummary= 40 THEN '{6}'  WHEN a.StatusSummary= 1010 THEN '{7}' END as StatusNotes,  (Isnull(RequestPrefix,'') + ' '+ ltrim(a.CompanyAppSeqNo)) WFNumber, a.CompanyAppSeqNo,a.CurrentWFMajorItemID, UploadDate, cc.CompanyName, aas.Status_Text StatusText  , ContractName , case when exists (select top 1 applicationid from AMS_AppAssignments t WITH (NOLOCK) where t.ApplicationID=a.ApplicationID) THEN 'Yes' ELSE 'No' End Assigned, c.ContractType "
                + ",  ap.UserName Submitter"
                + ", DateDiff(DAY ,phst.StartTime,GETUTCDATE()) DaysInphase "
                + ",uai.UserName AssignedUser "
                + "FROM AMS_Application a WITH (NOLOCK), AMS_WFMajorItemTpl AW WITH (NOLOCK), AMS_Company cc WITH (NOLOCK)"
                + ", AMS_applicationstatus aas WITH (NOLOCK)  "
                + ", AMS_Contracts c with (nolock)"
                + ", AMS_Person ap WITH (NOLOCK) "
                + " ,vwApplicationPhaseState phst, vwAppAssignedUsers uai "
                + "WHERE a.IsTestApplication=0 AND a.CurrentWFMajorItemID= AW.WFMajorItemId "
                + "and a.appStatusID=aas.StatusID"
                + " and a.contractid = c.contractid "
                + "AND a.CompanyID = cc.CompanyID "
                + " and a.StatusSummary <> 90 "
                + " and phst.ApplicationID = a.ApplicationID "
                + " and AW.WFMajorItemId= phst.WFMajorItemID "
                + " and uai.ApplicationId=a.ApplicationID " 
                + "and ap.personId = a.uploadBy  {8}  AND a.uploadBy = '{0}' "
               
                , new object[] { CurrentUser.PersonID
                                        ,AdminStudio.Globalization.Language.GetString("DATA_ENTRY_PHASE")
                                        ,AdminStudio.Globalization.Language.GetString("WORK_PHASE")
                                        ,AdminStudio.Globalization.Language.GetString("CUSTOMER_ACCEPTANCE_PHASE")
                                        ,AdminStudio.Globalization.Language.GetString("LAST_PHASE")
                                        ,AdminStudio.Globalization.Language.GetString("COMPLETED_PHASE")
                                        ,AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE")
                                        ,AdminStudio.Globalization.Language.GetString("MERGE_PHASE")
                                        ,statusFilter
                });
            }

            // Rows are mapped onto WFList in the same way as in GetWorkFlow.
            return GetGridResults<WFList>(WFListSql);
        }

        /// <summary>
        /// Fetches the id, name, type, contract, status, display number and contract name of one
        /// workflow. Because of the inner join on AMS_Contracts, an application without a matching
        /// contract row also yields no row. In that case FirstOrDefault returns the default value
        /// of WFDetails.
        /// </summary>
        public WFDetails GetWorkFlowInfo(string appID)
        {
            string WFListSql = string.Format("select "
                                + " a.ApplicationID, a.ApplicationLName, a.ApplicationType, a.ContractID"
                                + ", a.StatusSummary, (Isnull(RequestPrefix,'') + ' '+ ltrim(a.CompanyAppSeqNo)) WFNumber"
                                + ",  ContractName "
                            + " FROM AMS_Application a WITH (NOLOCK)  "
                            + ", AMS_Contracts c with (nolock)"
                            + " WHERE a.contractid = c.contractid "
                            + "and a.ApplicationID = '{0}'", EscapeSql(appID));

            WFDetails details = GetGridResults<WFDetails>(WFListSql).ToList().FirstOrDefault();
            return details;
        }

        /// <summary>
        /// Creates an Admin-type application named after the workflow and returns its id, or an
        /// empty string when the user lacks the EditWF permission; in that case nothing is written.
        /// The name is cut to 80 characters before quotes are doubled, so an 85-character name
        /// keeps its first 80 and every doubled quote stays whole. A null Name throws at the Length
        /// test.
        /// </summary>
        public string AddInternalWorkFlow(WorkFlow wf, WFM.Data.ViewModels.WFMUser user)
        {
            string wfName = wf.Name;
            if(wfName.Length > 80)
            {
                wfName = wf.Name.Substring(0, 80);
            }
            wfName = wfName.Replace("'", "''");
            string strNewAppId = "";
            if (user.HasPermission(WFMEnums.WFM_UI_Permission.EditWF))
            {
                strNewAppId = AMS_APP.CreateNewApplicationInDB(user.CompanyId
                                              , wf.ProjectID
                                              , user.PersonID
                                              , Convert.ToInt32(WFM.Data.WFMEnums.ApplicationType.Admin)
                                              , wfName);

                // When a family id is present, the new application is recorded in
                // AMS_ContainerEntries under that container. The object type GUID comes from
                // AMS_AMSObjectTypes by the name 'AMS_Application'. The insert runs through
                // ExecuteScalar and its result is ignored.
                if (wf.WFFamilyID != null && wf.WFFamilyID.Length > 0)
                {
                    string sSql = string.Format("INSERT INTO AMS_ContainerEntries ( ContainerGUID, ContainerObjectTypeGUID, ContainedObjectGUID ) "
                     + "VALUES ('{0}',"
                     + "(SELECT TOP 1 ObjectGUID FROM AMS_AMSObjectTypes WHERE ObjectName='AMS_Application'),'{1}')", EscapeSql(wf.WFFamilyID), strNewAppId);
                    dbProvider.ExecuteScalar(CommandType.Text, sSql);
                }
            }

            return strNewAppId;
        }
        /// <summary>
        /// Returns true when at least one application already has exactly this name. Servicer users
        /// are checked across all companies, while other users are checked only within their own
        /// CompanyId.
        /// </summary>
        public bool DoesWFNameExits(string wfName, WFM.Data.ViewModels.WFMUser user )
        {
            string sSql = "";
            if (user.IsServicerCompanyUser)
            {
                sSql = string.Format("SELECT Count(*)  FROM AMS_Application with (nolock) WHERE ApplicationLName = '{0}'", wfName.Replace("'", "''"));
            }
            else
            {
                sSql = string.Format("SELECT Count(*)  FROM AMS_Application with (nolock) WHERE ApplicationLName = '{0}' and CompanyID ='{1}'", wfName.Replace("'", "''"), user.CompanyId);
            }
           
            return Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sSql)) > 0;
        }


        /// <summary>
        /// Returns the time of the most recent BeginStep audit entry for the application item that
        /// holds this step. Ordering by ChangedDate DESC with TOP 1 picks the latest start when a
        /// step was begun more than once. If the scalar comes back null, Convert.ToDateTime yields
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetStepBeginDateTime(string applicationID, string stepID)
        {
            string sSql = string.Format("SELECT TOP 1 att.ChangedDate FROM AMS_Audittrail att with (nolock) "
                         + ", AMS_Applicationitem ai WHERE att.ApplicationID = '{0}' "
                         + "AND att.AuditTablePK = ai.ApplicationItemID "
                         + "AND ai.ItemID = '{1}' AND att.AuditTypeCode = {2} ORDER BY ChangedDate DESC"
                        , EscapeSql(applicationID), EscapeSql(stepID), (int)WFM.Data.WFMEnums.AuditTypeEnum.BeginStep);

            return Convert.ToDateTime(dbProvider.ExecuteScalar(CommandType.Text, sSql));
        }

        /// <summary>
        /// Returns whether any of the user's roles may read ("R") or write (any other permType) the
        /// given step. WSet holds roles granted on either the phase or the step; NonWSet holds
        /// roles whose row for the step itself denies the access, and roles in NonWSet are dropped.
        /// So a step-level denial overrides a phase-level grant, while a role with no row for the
        /// step keeps its phase grant.
        /// </summary>
        public bool CheckStepPermission(string applicationID, string stepID, string phaseID, string permType,WFMUser user,bool usrLmt)
        {
            // With DAR activated and WFM not activated, every permission check passes before any
            // query runs.
            if (Activation.Instance.IsDARActivated && !Activation.Instance.IsWFMActivated)
            {
                return true;
            }

            applicationID = EscapeSql(applicationID);
            stepID = EscapeSql(stepID);
            phaseID = EscapeSql(phaseID);

            bool bRetVal = false;

            string strSql = "";
            if (permType == "R")
            {
                // For read access, a role qualifies with any permission other than 'N' (a null
                // counts as 'N'). Example: role X has 'W' on the phase and 'N' on the step, so it
                // is excluded; role Y has 'R' on the phase and no step row, so it is included.
                strSql = @"SELECT ISNULL(A,0) HasReadOnly FROM 
                         (   SELECT TOP 1 1 A FROM    
                                 (       Select WSet.RoleID,WSet.Col1,NonWSet.Col2        FROM
									    (          
                                            SELECT DISTINCT RoleID,1 as Col1 FROM AMS_ItemRole X  WITH (NOLOCK) 
                                            INNER JOIN Ams_application App WITH (NOLOCK) 
                                            ON x.ContractID = App.ContractID 
	                                        WHERE ItemID in ('" + phaseID + "','" + stepID + "') AND ISNULL(Permission,'N') <> 'N' " + @"
                                            AND App.ApplicationID='" + applicationID + @"'
									    ) WSet 
                                    LEFT JOIN 
									    (
										    SELECT DISTINCT RoleID,2 as Col2 FROM AMS_ItemRole X  WITH (NOLOCK)
                                            INNER JOIN Ams_application App1 WITH (NOLOCK)
                                            ON x.ContractID = App1.ContractID
                                            WHERE ItemID ='" + stepID + "'  AND ISNULL(Permission,'N') = 'N' AND App1.ApplicationID='" + applicationID + @"'
									    ) NonWSet ON WSet.RoleID= NonWSet.RoleID
                                    WHERE Col2 IS NULL
                                 ) MinorEditRoles
                        WHERE MinorEditRoles.RoleID IN ('" + GetRolesASString(user.UserRoles) + @"')) UserAccess ";
            }
            else
            {
                // For write access, only 'W' grants. A step row with any other permission,
                // including null, removes the role even when it has 'W' on the phase.
                strSql = @"SELECT ISNULL(A,0) HasWrite FROM 
                     (      SELECT TOP 1 1 A FROM 		
                             (			Select WSet.RoleID,WSet.Col1,NonWSet.Col2 			FROM 			
							    (				
                                    SELECT DISTINCT RoleID,1 as Col1 FROM AMS_ItemRole X  WITH (NOLOCK)
                                    INNER JOIN Ams_application App WITH (NOLOCK) 
                                    ON x.ContractID = App.ContractID 
	                                WHERE ItemID in ('" + phaseID + "','" + stepID + "') AND Permission = 'W' " + @" 
                                    AND App.ApplicationID='" + applicationID + @"' 
							    ) WSet 
                             LEFT JOIN 
							    (				
                                    SELECT DISTINCT RoleID,2 as Col2 FROM AMS_ItemRole X  WITH (NOLOCK)
                                    INNER JOIN Ams_application App1 WITH (NOLOCK) 
                                    ON x.ContractID = App1.ContractID 
	                                WHERE ItemID ='" + stepID + "' AND ISNULL(Permission,'') <> 'W' AND App1.ApplicationID='" + applicationID + @"'
							    ) NonWSet ON WSet.RoleID= NonWSet.RoleID 			
                                WHERE Col2 IS NULL 		
                            ) MinorEditRoles WHERE MinorEditRoles.RoleID in ('" + GetRolesASString(user.UserRoles) + "')) UserAccess ";
            }

            // Tabs come only from the indentation of the verbatim strings and are removed; the SQL
            // meaning is unchanged.
            strSql = strSql.Replace("\t", "");

            // When no role qualifies, UserAccess has no row, so ISNULL never applies and the
            // scalar is null. Both null and any value other than "1" leave the result false.
            object objRes = dbProvider.ExecuteScalar(CommandType.Text, strSql);
            if (objRes != null)
            {
                bRetVal = objRes.ToString() == "1";
            }

            //If there is any limit on number of users then   
            if (bRetVal && usrLmt && permType == "W")
            {
                // With a user limit on a write check, a role-based grant is not enough. The user
                // must also hold an AMS_AppAssignments row on this application under a role that
                // has 'W' on the step. The result is reset first, so only a positive count
                // restores it.
                bRetVal = false;
                strSql = 
                    "SELECT Count(*) Records FROM AMS_AppAssignments Assign with (nolock) " 
                    + "inner join AMS_Application App with (nolock) on App.ApplicationID = Assign.ApplicationID " 
                    + " inner join Ams_ItemRole Ar with (nolock) on App.ContractID=Ar.ContractID "
                    + " WHERE App.ApplicationID ='" + applicationID + "' and Ar.ItemID = '" + stepID + "'" 
                    + " and Ar.Permission='W' and Assign.RoleId = Ar.RoleID " 
                    + " AND Assign.personid = '" + user.PersonID + "'";

                objRes = dbProvider.ExecuteScalar(CommandType.Text, strSql);

                if (objRes != null && Convert.ToInt32(objRes.ToString()) > 0)
                {
                    bRetVal = true;
                } 
                else
                {
                    bRetVal = false;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Joins the roles with "','", so callers wrap the result in IN ('...'). Example: {"A","B"}
        /// gives "A','B", which becomes IN ('A','B'). A null array makes string.Join throw
        /// ArgumentNullException.
        /// </summary>
        private string GetRolesASString(string[] roles)
        {
            return string.Join("','", roles);
        }

        /// <summary>
        /// Returns one WFPhases per phase of the application's template that has a matching
        /// AMS_ApplicationItem row, ordered by SortOrder; the inner join drops phases without such
        /// a row. For phase type 1000, the next item is the NextItemId of the child item whose
        /// ConditionStatus is 3, and the outer ISNULL falls back to the template's NextItemId. That
        /// subquery must return at most one row.
        /// </summary>
        public IEnumerable<WFPhases> GetApplicationPhases(string applicationID, WFMUser user)
        {
            string sSql = " SELECT TemplateID,WFMajorItemId,WFMajorItemName,ApplicationID,AppActive,ISNULL(CurrentStepEditable,0) CurrentStepEditable,CurrentWFMajorItemID,CurrentWFMinorItemID,"
                        + "ISNULL(BranchNextItemId,NextItemId) NextItemId,StatusSummary,WFMajorItemType,WFMinorCnt,SortOrder," 
                        + "DataText,PreviousItemId,nLinkToBranch,nLinkToMerge,ApplicationItemID,ParentId,ConditionStatus,CurrentPhase,ContractID,Complete" 
                        + " FROM (" 
                        + " SELECT app.ApplicationID,App.TemplateID,Phases.WFMajorItemId,Phases.WFMajorItemName," 
                        + " CASE WHEN Phases.WFMajorItemType=1000 THEN " 
                        + "	( " 
                        + "	SELECT minorItems.NextItemId " 
                        + "	FROM AMS_ApplicationItem AIItems with (nolock)  " 
                        + "		INNER JOIN AMS_ApplicationItem AIItems2 with (nolock) on AIItems2.ParentID = AIItems.ApplicationItemID AND AIItems2.ConditionStatus=3 " 
                        + "		INNER JOIN AMS_WFMinorItemTpl minorItems with (nolock) on AIItems2.ItemID = minorItems.WFMinorItemID " 
                        + "		WHERE AIItems.ItemID = Phases.WFMajorItemId AND AIItems.ApplicationID =app.ApplicationID"
                        + "		" 
                        + "	) END BranchNextItemId,  "
                        + " NextItemId, App.CurrentWFMajorItemID,App.CurrentWFMinorItemID,  "
                        + " ISNULL(App.StatusSummary,0) StatusSummary, ";

            // With DAR activated, every phase reports CurrentStepEditable as 1. Otherwise only the
            // current phase is tested, using the same write rule as CheckStepPermission on the
            // current major and minor items; other phases get 0. A current phase with no
            // qualifying role gives null, which the outer ISNULL turns into 0.
            if (Activation.Instance.IsDARActivated)
            {
                sSql += "1 as CurrentStepEditable, ";
            }
            else
            {
                sSql += " CASE WHEN Phases.WFMajorItemId=App.CurrentWFMajorItemID THEN "
                     + "     ( "
                     + "       SELECT TOP 1 1 FROM " + @" 
		             (
			         Select WSet.RoleID,WSet.Col1,NonWSet.Col2 
			         FROM 
			            (
				            SELECT DISTINCT RoleID,1 as Col1 FROM AMS_ItemRole X  WITH (NOLOCK) 
				            WHERE ContractID = App.ContractID AND (ItemID =App.CurrentWFMajorItemID OR ItemID =App.CurrentWFMinorItemID) AND Permission = 'W' 
			            ) WSet 
             	        LEFT JOIN 
			            (
				            SELECT RoleID,2 as Col2 FROM AMS_ItemRole X  WITH (NOLOCK) 
				            WHERE ContractID = App.ContractID AND ItemID =App.CurrentWFMinorItemID AND ISNULL(Permission,'') <> 'W' 
			            ) NonWSet ON WSet.RoleID= NonWSet.RoleID 
			            WHERE Col2 IS NULL 
		             ) MinorEditRoles WHERE MinorEditRoles.RoleID in ('" + GetRolesASString(user.UserRoles) + @"') 
                     ) "
                     + "ELSE 0 END CurrentStepEditable,  ";
            }

            // CurrentPhase marks the row whose phase id equals App.CurrentWFMajorItemID. Complete
            // comes from the application item's AcceptBool, and AppActive from the status row's
            // IsActive, defaulting to 0.
            sSql = sSql + " Phases.WFMajorItemType,Phases.WFMinorCnt, Phases.SortOrder, ISNULL(AppItem.DataText,'') DataText,  " 
                    + " Phases.PreviousItemId,Phases.nLinkToBranch,Phases.nLinkToMerge, AppItem.ApplicationItemID,AppItem.ParentId,   "
                    + " AppItem.ConditionStatus,    "
                    + " CASE WHEN Phases.WFMajorItemId=App.CurrentWFMajorItemID THEN 1 ELSE 0 END CurrentPhase,   "
                    + " App.ContractID,AppItem.AcceptBool Complete, isnull(AAS.IsActive,0) AppActive  "
                    + "FROM Ams_application App with (nolock)   "
                    + "	inner join ams_wfmajoritemtpl Phases with (nolock)  on App.TemplateID = Phases.TemplateID   "
                    + "     inner join AMS_applicationstatus AAS with (nolock) on AAS.StatusID = App.appStatusID "
                    + "	inner join AMS_ApplicationItem AppItem with (nolock)  on AppItem.ApplicationID = App.ApplicationID  "
                    + "		and AppItem.ItemId = Phases.WFMajorItemId"
                    + " WHERE app.ApplicationID ='" + EscapeSql(applicationID) + "' " + "	" +
                    "		) PhasesA ORDER BY SortOrder";

            // Tabs are stripped here as in CheckStepPermission, which leaves the query unchanged.
            sSql = sSql.Replace("\t", "");

            // Each row becomes a WFPhases, with StatusSummary cast to AppStatusSummary and the
            // flag columns read through Convert.ToBoolean. ToList builds the whole list before
            // returning, so callers do not depend on the dataset afterwards.
            return dbProvider.ExecuteDataset(CommandType.Text, sSql).Tables[0].AsEnumerable().Select(item => new WFPhases
            {
                PhaseID = item["WFMajorItemId"].ToString(),
                ApplicationID = item["ApplicationID"].ToString(),
                PhaseName = item["WFMajorItemName"].ToString(),
                TemplateID = item["TemplateId"].ToString(),
                SortOrder = Convert.ToInt32(item["SortOrder"]),
                PreviousPhaseID = item["PreviousItemId"].ToString(),
                NextPhaseID = item["NextItemId"].ToString(),
                LinkToBranch = Convert.ToBoolean(item["nLinkToBranch"]),
                LinkToMerge = Convert.ToBoolean(item["nLinkToMerge"]),
                PhaseType = Convert.ToInt32(item["WFMajorItemType"]),
                CountOfSteps = Convert.ToInt32(item["WFMinorCnt"]),
                CurrentPhase = Convert.ToBoolean(item["CurrentPhase"]),
                Comments = item["DataText"].ToString(),
                ContractID = item["ContractID"].ToString(),
                Complete = Convert.ToBoolean(item["Complete"]),
                ApplicationItemID = item["ApplicationItemID"].ToString(),
                ParentId = item["ParentId"].ToString(),
                ApplicationStatus = (WFM.Data.WFMEnums.AppStatusSummary)Convert.ToInt32(item["StatusSummary"]),
                AppActive = Convert.ToBoolean(item["AppActive"]),
                CurrentStepEditable = Convert.ToBoolean(item["CurrentStepEditable"]),
                CurrentWFMajorItemID = item["CurrentWFMajorItemID"].ToString(),
                CurrentWFMinorItemID = item["CurrentWFMinorItemID"].ToString()
            }).ToList();

        }

    }
}
