/*
 * Reads and updates workflow data for one application: the steps of a phase with per-user edit
 * rights, SLA clock state, single item details, phase comments, application properties and
 * families, related workflows, and removal of a whole application. Most methods build SQL text by
 * concatenating or formatting values, with most string inputs passed through EscapeSql, then run
 * it on the shared dbProvider and map result rows onto view models. GetAppProperties fills
 * CurMajorItemId and AssociatedFamily, and SaveAppProperties reads them back to write the comment
 * and to move, add or remove the family entry. So properties are expected to come from that load
 * before they are saved. Both related-workflow edits end by querying the list again.
 */
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WFM.Data.ViewModels;
using System.Web.Mvc;
using WFM.Data;
using static WFM.Data.WFMEnums;

namespace WFM.DataService
{
    /// <summary>
    /// WorkFlowService Class contains main Workflow related methods
    /// </summary>    
    public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
    {
        /// <summary>
        /// used to get steps based on applicationid, phaseid and user
        /// In a workflow all steps of that phase will be returned along with other properties linked to those steps
        /// </summary>
        public IEnumerable<WFSteps> GetStepsForPhase(string applicationID, string phaseID, WFMUser user)
        {
            #region declarations
            // The zero GUID is the fallback for a step with no next or previous item, so callers
            // get a GUID string instead of an empty value.
            object zero = dbProvider.GetZeroGuid();
            // Inner query, built in three parts: fixed step and phase columns first, then the
            // StepEditable column, which depends on activation, then the rest of the columns with
            // the joins and filter.
            string sqlCommand = @"select Template.TemplateType,App.ContractId,App.ApplicationID,Phases.WFMajorItemId,Steps.WFMinorItemId,Phases.WFMinorCnt,  Steps.WFMinorItemDesc, Steps.SortOrder,Steps.WFMinorItemType,Steps.ConditionStatus,  Steps.ConditionItemID,ISNULL(Steps.LimitToAssingedUsers,0) LimitToAssingedUsers,  ISNUll(Steps.RiskPeriod,0) RiskPeriod,ISNULL(Steps.DuePeriod,0) DuePeriod,Steps.SelectionValue ,Steps.Required,  ISNULL(Template.TemplateFilePathURL,'') TemplateFilePathURL,  ISNULL(Steps.PopupFileNameUrl,'') as PopupFileNameUrl,ISNULL(Steps.NextItemId,'" + zero + @"') NextItemId " +
                                                   @",ISNULL(Steps.PreviousItemId,'" + zero + @"') PreviousItemId, Phases.TemplateId " +
                                                   @",Phases.WFMajorItemName, AppItem.AcceptBool Complete,ISNULL(App.StatusSummary,0) StatusSummary, CASE WHEN Steps.WFMinorItemId=App.CurrentWFMinorItemId THEN 1 ELSE 0 END CurrentStep, CASE WHEN Steps.TrackSLA=0 THEN 1 ELSE 0 END TrackSLA, ";

            // When this activation flag is set, every step is reported as editable and the role
            // check below is not built into the query.
            if (AdminStudio.Global.Activation.Instance.IsDARActivated)
            {
                // The trailing comma is needed because the next fragment continues the same select
                // list.
                sqlCommand += @"1 as StepEditable, "; 
            }
            else
            {
                // Gives 1 when any of the user's roles has 'W' on the phase or on the step, and
                // that same role has no non-'W' entry on the step itself. Example: role R with 'W'
                // on the phase and 'R' on the step is dropped. The TOP 1 subquery yields NULL when
                // no role qualifies, and the outer wrapper turns that into 0.
                sqlCommand += @" (SELECT ISNULL(WriteAccess,0) FROM 
                                      (
                                        SELECT TOP 1 1 as WriteAccess FROM 
										(
											Select WSet.RoleID,WSet.Col1,NonWSet.Col2 
											FROM 
											(
												SELECT DISTINCT RoleID,1 as Col1 FROM AMS_ItemRole X  WITH (NOLOCK) 
												WHERE ContractID = App.ContractID AND (ItemID =Steps.WFMajorItemID OR ItemID =Steps.WFMinorItemID) AND Permission = 'W' 
											) WSet  LEFT JOIN 
											(
												SELECT DISTINCT RoleID,2 as Col2 FROM AMS_ItemRole X  WITH (NOLOCK) 
												WHERE ContractID = App.ContractID AND ItemID =Steps.WFMinorItemID AND ISNULL(Permission,'') <> 'W' 
											) NonWSet ON WSet.RoleID= NonWSet.RoleID 
											WHERE Col2 IS NULL 
										) MinorEditRoles WHERE MinorEditRoles.RoleID in ('" + GetRolesASString(user.UserRoles) + @"')) A
                                      ) as StepEditable, ";
            }
            // The inner joins drop any step that has no AMS_ApplicationItem row for this
            // application. SLAPeriod is always the empty string here. Name is first and last name
            // joined by a space, so a missing person gives a single space.
            sqlCommand += @" CASE WHEN Steps.TrackStepSLA=1 THEN 1 ELSE 0 END TrackStepSLA,
                            ISNULL(CONVERT(varchar(50),Steps.EmailTemplateIdStepComplete),'') EmailTemplateIdStepComplete,ISNULL(CONVERT(varchar(50),Steps.EmailTemplateIdRollback),'') EmailTemplateIdRollback,
                            ISNULL(CONVERT(varchar(50),Steps.EmailTemplateIdEdit),'') EmailTemplateIdEdit, ISNULL(CONVERT(varchar(50),Steps.EmailTemplateIdStepCompleted),'') EmailTemplateIdStepCompleted, ISNULL(AppItem.LastUpdateSubmit,'') LastUpdateSubmit,
                            '' AS SLAPeriod, (ISNULL(person.FName,'') + ' ' +Isnull(person.Lname,'')) as Name,
	                            isnull(person.DistinguishedName,'') DistinguishedName,ISNULL(person.UserName,'') UserName, ISNULL(AppItem.ConditionStatus,0) ItemConditionStatus
                            from AMS_WFMinorItemTpl Steps with (nolock) 
                            inner join ams_wfmajoritemtpl Phases with (nolock) on Steps.WFMajorItemID = Phases.WFMajorItemID 
                            inner join ams_application App with (nolock) on App.TemplateID = Phases.TemplateID 
                            inner join ams_applicationitem AppItem with (nolock) on AppItem.ItemId = Steps.WFMinorItemID and AppItem.ApplicationId = App.ApplicationID
                            left join ams_person person with (nolock) on AppItem.UpdatedBySubmit = person.PersonID
                            inner join ams_templates Template with (nolock) on App.TemplateID = Template.TemplateID 
                            Where Steps.WFMajorItemID= '" + EscapeSql(phaseID) + "' and App.ApplicationID = '" + EscapeSql(applicationID) + "' ";


            // Wraps the inner query so StepEditable can be defaulted to 0 and rows sorted by
            // SortOrder. Tabs are stripped from the inner text first.
            sqlCommand = @"select TemplateType,ApplicationID,ContractId,WFMajorItemId,WFMinorItemId,WFMinorCnt,LimitToAssingedUsers,WFMinorItemDesc,SortOrder,WFMinorItemType,ConditionStatus,ConditionItemID,RiskPeriod,
                            DuePeriod,SelectionValue,Required,TemplateFilePathURL,PopupFileNameUrl,NextItemId,PreviousItemId,TemplateId,WFMajorItemName,Complete,StatusSummary,CurrentStep,TrackSLA,
ISNULL(StepEditable,0) StepEditable,TrackStepSLA,EmailTemplateIdStepComplete,EmailTemplateIdRollback,EmailTemplateIdEdit,EmailTemplateIdStepCompleted,LastUpdateSubmit,SLAPeriod,Name,DistinguishedName,UserName,ItemConditionStatus from (" + sqlCommand.Replace("\t", "") +
                                                   ") Z order by SortOrder";
            #endregion

            // One WFSteps per row, already in SortOrder. Convert.ToInt32 and Convert.ToBoolean
            // throw on DBNull, so the numeric and flag columns rely on the ISNULL and CASE
            // defaults in the query.
            List<WFSteps> output = dbProvider.ExecuteDataset(CommandType.Text, sqlCommand)
                .Tables[0].AsEnumerable().Select(item => new WFSteps
                {
                    PhaseID = item["WFMajorItemId"].ToString(),
                    ApplicationID = item["ApplicationID"].ToString(),
                    PhaseName = item["WFMajorItemName"].ToString(),
                    TemplateID = item["TemplateId"].ToString(),
                    SortOrder = Convert.ToInt32(item["SortOrder"]),
                    PreviousStepID = item["PreviousItemId"].ToString(),
                    NextStepID = item["NextItemId"].ToString(),
                    StepType = Convert.ToInt32(item["WFMinorItemType"]),
                    CurrentStep = Convert.ToBoolean((item["CurrentStep"])),
                    StepName = item["WFMinorItemDesc"].ToString(),
                    StepID = item["WFMinorItemId"].ToString(),
                    TemplateFilePathURL = item["TemplateFilePathURL"].ToString(),
                    PopupFileNameUrl = item["PopupFileNameUrl"].ToString(),
                    IsRequired = Convert.ToBoolean(item["Required"]),
                    StepEditable = Convert.ToBoolean(item["StepEditable"] != null ? item["StepEditable"] : (object)true),
                    HasConditionStatus = Convert.ToBoolean(item["ConditionStatus"]),
                    HasSelectionValue = item["SelectionValue"].ToString(),
                    TrackSLA = Convert.ToBoolean(item["TrackSLA"]),
                    TrackStepSLA = Convert.ToBoolean(item["TrackStepSLA"]),
                    DuePeriodDays = Convert.ToInt32(item["DuePeriod"]),
                    RiskPeriodDays = Convert.ToInt32(item["RiskPeriod"]),
                    StepCompleteEmailTemplateID = item["EmailTemplateIdStepComplete"].ToString(),
                    RollbackCompleteEmailTemplateID = item["EmailTemplateIdRollback"].ToString(),
                    EditCompleteEmailTemplateID = item["EmailTemplateIdEdit"].ToString(),
                    CompletedStepEmailTemplateID = item["EmailTemplateIdStepCompleted"].ToString(),
                    TemplateType = Convert.ToInt32(item["TemplateType"]),
                    LastUpdateSubmit = item["LastUpdateSubmit"].ToString(),
                    Name = item["Name"].ToString(),
                    DistinguishedName = item["DistinguishedName"].ToString(),
                    SLAPeriod = item["SLAPeriod"].ToString(),
                    Complete = Convert.ToBoolean(item["Complete"]),
                    ApplicationStatus=(WFMEnums.AppStatusSummary)Convert.ToInt32(item["StatusSummary"]),
                    UserName=item["UserName"].ToString(),
                    ProjectID=item["ContractID"].ToString(),
                    LimitToAssingedUsers = Convert.ToBoolean(item["LimitToAssingedUsers"]),
                    ItemConditionStatus= Convert.ToInt32(item["ItemConditionStatus"])
                }).ToList();

            //For each of the items where LimitToAssingedUsers is true and has already been marked as editable;
            foreach (WFSteps step in output)
            {
                // Steps limited to assigned users stay editable only when the user is assigned to
                // the application through a role that has 'W' on that step. Steps the role query
                // already made read-only are never re-opened here.
                if (step.LimitToAssingedUsers && step.StepEditable)
                {
                    //Switch the Editable to false at first;
                    step.StepEditable = false;
                    //Then if the user is assigned to work on it, then mark it as editable again;
                    sqlCommand = "SELECT Count(*) Records FROM AMS_AppAssignments with (nolock) WHERE "
                                   + "ApplicationID ='" + EscapeSql(applicationID) + "' "
                                   + "AND roleid in ( select roleId from Ams_itemrole with (nolock) where "
                                   + "permission='W' and contractid = '" + step.ProjectID
                                   + "' and itemid ='" + step.StepID + "') AND personid = '" + EscapeSql(user.PersonID) + "'";
                    // One scalar query per limited step, so the number of round trips grows with
                    // the number of such steps.
                    object foundAssignedUser = dbProvider.ExecuteScalar(CommandType.Text, sqlCommand);
                    // COUNT(*) comes back as a number. The text is parsed, and any count above
                    // zero counts as an assignment.
                    if (foundAssignedUser != null && (Convert.ToInt32(foundAssignedUser.ToString()) > 0))
                    {
                        step.StepEditable = true;
                    }
                }
            }
            // Each returned step carries the edit rights worked out for this user.
            return output;
        }

        /// <summary>
        /// True when at least one AMS_Issues row for the application has IssueType 8 and a Status
        /// other than 3. The user argument takes no part in the query.
        /// </summary>
        public bool AreThereCriticalIssues(string applicaionID, WFMUser user)
        {
            bool output = false;
            // Uses count(*), so the scalar is never NULL and the conversion below always gets a
            // number.
            string command = string.Format("select count(*) as CrticalIssuesCount from AMS_Issues with (nolock) where Applicationid ='{0}' and IssueType = 8 and Status <> 3", EscapeSql(applicaionID));
            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, command)) > 0)
            {
                output = true;
            }
            return output;
        }

        /// <summary>
        /// Returns the time the SLA clock was stopped for a step, but only when the newest start or
        /// stop audit row for that step is a stop. Otherwise it returns "".
        /// </summary>
        public string GetSLAStopTime(string applicaionID, string stepID)
        {
            string DataSetAppItemID = string.Format("select ApplicationItemID from AMS_ApplicationItem AI with (nolock) where ApplicationId='{0}' and itemid='{1}'", EscapeSql(applicaionID), EscapeSql(stepID));

            // Convert.ToString turns a missing row (null) into "", so the audit query then matches
            // AuditTablePK = ''.
            string ApplicationItemID = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, DataSetAppItemID));

            // Only the single newest row of either audit type is read, so a start logged after a
            // stop hides the stop. Example: stop at 10:00, then start at 11:00, gives "".
            DataSetAppItemID = string.Format("SELECT TOP 1 AuditTypeCode, ChangedDate FROM AMS_AuditTrail with (nolock) WHERE (AuditTypeCode = {0} OR AuditTypeCode = {1}) " +
              "AND AuditTablePK = '{2}' AND ApplicationID = '{3}' ORDER BY ChangedDate DESC", (int)AuditTrailEnum.SLAClockStopped, (int)AuditTrailEnum.SLAClockStarted, ApplicationItemID, EscapeSql(applicaionID));


            DataSet SLAInfo = dbProvider.ExecuteDataset(CommandType.Text, DataSetAppItemID);

            // Every guard is needed to reach row 0. An empty result or a newest row that is a
            // start both fall through to "".
            if (SLAInfo != null && SLAInfo.Tables.Count > 0 && SLAInfo.Tables[0].Rows.Count > 0 && Convert.ToInt32(SLAInfo.Tables[0].Rows[0]["AuditTypeCode"]) == ((int)AuditTrailEnum.SLAClockStopped))
            {
                // The date comes back as text in the default format of the current culture, not as
                // a DateTime.
                return Convert.ToString(SLAInfo.Tables[0].Rows[0]["ChangedDate"]);
            }
            return "";

        }

        /// <summary>
        /// Same audit test as GetSLAStopTime but returns a flag. An empty stepID means the
        /// application's current step, and the user argument is not used.
        /// </summary>
        public bool IsSLAClockedStopped(string applicaionID, string stepID, WFMUser user)
        {
            string DataSetAppItemID = string.Empty;
            string ApplicationItemID = string.Empty;
            // Only the exact empty string picks the current step. A null stepID goes to the else
            // branch, where EscapeSql(null) formats as an empty itemid.
            if (stepID == "")
            {
                // Joins the application to its item row for CurrentWFMinorItemID, which gives the
                // ApplicationItemID of the step that is active now.
                DataSetAppItemID = string.Format(@"SELECT ApplicationItemID FROM AMS_Application A with (nolock) INNER JOIN AMS_ApplicationItem AI with (nolock) on A.CurrentWFMinorItemID = AI.ItemID 
                                                AND A.ApplicationId=AI.ApplicationId WHERE A.ApplicationId='{0}'", EscapeSql(applicaionID));
                ApplicationItemID = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, DataSetAppItemID));
            }
            else
            {
                DataSetAppItemID = string.Format("select ApplicationItemID from AMS_ApplicationItem AI with (nolock) where ApplicationId='{0}' and itemid='{1}'", EscapeSql(applicaionID), EscapeSql(stepID));
                ApplicationItemID = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, DataSetAppItemID));
            }
            // Picks the newest stop or start audit row for that item. The clock counts as stopped
            // only when that newest row is a stop.
            DataSetAppItemID = string.Format("SELECT TOP 1 AuditTypeCode, ChangedDate FROM AMS_AuditTrail with (nolock) WHERE (AuditTypeCode = {0} OR AuditTypeCode = {1}) " +
               "AND AuditTablePK = '{2}' AND ApplicationID = '{3}' ORDER BY ChangedDate DESC", (int)AuditTrailEnum.SLAClockStopped, (int)AuditTrailEnum.SLAClockStarted, ApplicationItemID, EscapeSql(applicaionID));


            DataSet SLAInfo = dbProvider.ExecuteDataset(CommandType.Text, DataSetAppItemID);

            // A missing item or an empty audit history returns false.
            if (SLAInfo != null && SLAInfo.Tables.Count > 0 && SLAInfo.Tables[0].Rows.Count > 0 && Convert.ToInt32(SLAInfo.Tables[0].Rows[0]["AuditTypeCode"]) == ((int)AuditTrailEnum.SLAClockStopped))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// used to get particular step details
        /// </summary>
        public WFM.Data.ViewModels.ApplicationItem GetAppItemDetails(string applicaionID, string itemID, string phaseID, string stepID)
        {
            // The item is chosen in order of preference: itemID, then phaseID, then stepID, each
            // used only when the ones before are "". Example: itemID "", phaseID "P", stepID "S"
            // queries ItemId 'P'.
            string command = string.Format(@"select Template.TemplateId, Template.TemplateType,App.ApplicationID,App.ApplicationLName,App.StatusSummary,AppItem.ApplicationItemID, 
                                            AppItem.SubmitBool,AppItem.AcceptBool, AppItem.SortOrder,AppItem.DataText, AppItem.ParentID, AppItem.DataWFType,AppItem.MajorMinorType,ISNull(AppItem.TotalTimeSpent,0) TotalTimeSpent 
                                            from ams_application App with (nolock) 
                                            inner join ams_applicationitem AppItem with (nolock) on App.ApplicationID = AppItem.ApplicationID 
                                            inner join ams_templates Template with (nolock) on App.TemplateID = Template.TemplateID 
                                            Where App.ApplicationID = '{0}' and AppItem.ItemId = '{1}' ", EscapeSql(applicaionID), EscapeSql(itemID == "" ? phaseID == "" ? stepID : phaseID : itemID));

            // First() throws InvalidOperationException when no row matches. The flags are parsed
            // from their text form, such as "True", so a NULL in AcceptBool or SubmitBool would
            // throw FormatException.
            return dbProvider.ExecuteDataset(CommandType.Text, command)
                .Tables[0].AsEnumerable().Select(item => new WFM.Data.ViewModels.ApplicationItem
                {
                    AppItemID = item["ApplicationItemID"].ToString(),
                    AppID = item["ApplicationID"].ToString(),
                    AcceptBool = Convert.ToBoolean(item["AcceptBool"].ToString()),
                    SubmitBool = Convert.ToBoolean(item["SubmitBool"].ToString()),
                    SortOrder = item["SortOrder"].ToString(),
                    DataText = item["DataText"].ToString(),
                    ParentID = item["ParentID"].ToString(),
                    DataWFType = item["DataWFType"].ToString(),
                    MajorMinorType = item["MajorMinorType"].ToString(),
                    ApplicationName = item["ApplicationLName"].ToString(),
                    ApplicationStatus = Convert.ToInt32(item["StatusSummary"].ToString()),
                    TemplateType = item["TemplateType"].ToString(),
                    TemplateId  = item["TemplateId"].ToString(),
                    TotalTimeSpent=Convert.ToDouble(item["TotalTimeSpent"].ToString())
                }).ToList().First();
        }
        /// <summary>
        /// phases comments are phasename agnostic. so no wfminoritemid needs to be part of this query
        /// </summary>
        public bool UpdatePhaseComments(WFPhasesComment data)
        {
            // Writes the comment into the phase item row, matched by MajorMinorType 1 and
            // DataWFType 2, for the given application and ItemID.
            string command = string.Format(@"update AMS_ApplicationItem set DataText='{0}' where ApplicationId='{1}' and MajorMinorType=1 and DataWFType=2 and ItemID='{2}'", EscapeSql(data.Comment), EscapeSql(data.ApplID), EscapeSql(data.ItemID));
            dbProvider.ExecuteScalar(CommandType.Text, command);
            // Returns true whenever the call returns, whether or not any row matched.
            return true;
        }
        /// <summary>
        /// Builds the properties form for an application. It combines application, contract and
        /// company data with the current family, the family and status choice lists, the current
        /// phase comment, the linked package and the document folder.
        /// </summary>
        public WFProperties GetAppProperties(string applicationID, WFMUser user)
        {
            // The old-style joins in the where clause act as inner joins, so an application with
            // no contract or company row gives no data.
            string getApplicationProperties = "select a.applicationlname, a.statussummary,a.ApplicationSName, "
                          + " a.AppStatusID as status, a.ContractID,a.CompanyAppSeqNo,c.contractname, "
                          + " cc.companyname, a.CompanyID,  a.ApplicationDuePeriod, "
                          + " a.ApplicationRiskPeriod,a.IncludeWeekends,a.SendEmailsAtAppRisk,a.DueDate, "
                          + " a.ApplicationEndDate,  CASE WHEN a.ApplicationEndDate IS NULL THEN '' "
                          + " END AS ApplicationEndDate "
                          + " from ams_application a WITH (NOLOCK), ams_contracts c WITH (NOLOCK), ams_company cc WITH (NOLOCK) "
                          + " where a.contractid=c.contractid and c.companyid=cc.companyid "
                          + " and a.applicationid='" + EscapeSql(applicationID) + "'";

            WFProperties wfProperties = RelationFactory.GetObjectResults<WFProperties>(dbProvider,typeof(WFProperties), getApplicationProperties);
            // Inverts the stored value: 1 becomes 0 and any other value becomes 1. Example: stored
            // 0 is shown as 1.
            wfProperties.IncludeWeekends = ((wfProperties.IncludeWeekends == 1 ? 0 : 1));

            string query = "SELECT IsAppFamilyOwner FROM AMS_Company WHERE CompanyID='" + EscapeSql(user.CompanyId) + "'";
            // A NULL or missing company row converts to 0, so the user counts as a family owner
            // only when IsAppFamilyOwner is greater than zero.
            int isApplicationFamilyAdmin = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, query)) > 0 ? 1 : 0;
            string command = string.Empty;
            // Family owners see the enabled 'Application Families' containers under their own
            // company. Other users see those under the application's company.
            if (isApplicationFamilyAdmin != 0)
            {
                command = "SELECT C.ContainerGUID as Value,C.ContainerName as Text,CT.ContainerTypeGUID "
                              + "FROM AMS_Containers C INNER JOIN " +
                              "AMS_ContainerTypes CT ON C.ContainerTypeGUID=CT.ContainerTypeGUID INNER JOIN " +
                              "AMS_AMSObjectTypes O ON " +
                              "CT.ParentObjectTypeGUID=O.ObjectGUID WHERE C.ParentObjectGUID='" + EscapeSql(user.CompanyId) + "' AND CT.ContainerTypeName='Application Families' AND (C.Disabled is null or C.Disabled=0)";
            }
            else
            {
                command = "SELECT C.ContainerGUID as Value,C.ContainerName "
                              + " as Text,CT.ContainerTypeGUID FROM AMS_Containers C INNER JOIN " +
                              " AMS_ContainerTypes CT ON C.ContainerTypeGUID=CT.ContainerTypeGUID INNER JOIN " +
                              " AMS_AMSObjectTypes O " +
                              " ON CT.ParentObjectTypeGUID=O.ObjectGUID WHERE C.ParentObjectGUID='" + wfProperties.CompanyID + "' AND CT.ContainerTypeName='Application Families' AND (C.Disabled is null or C.Disabled=0)";
            }
            wfProperties.ApplicationID = applicationID;
            string sqlAppFamily = "SELECT CE.ContainerGUID FROM AMS_ContainerEntries CE INNER JOIN AMS_Containers CC ON CE.ContainerGuid = CC.ContainerGUID INNER JOIN " +
                "AMS_ContainerTypes CT ON CC.ContainerTypeGUID = CT.ContainerTypeGUID WHERE CE.ContainedObjectGUID = '" + EscapeSql(applicationID) + "' AND CT.ContainerTypeName='Application Families'";
            // Reads which family container, if any, currently holds this application.
            object appFamily = dbProvider.ExecuteScalar(CommandType.Text, sqlAppFamily);
            if (appFamily != null && appFamily != DBNull.Value)
                wfProperties.WFFamily = appFamily.ToString();
            else
                wfProperties.WFFamily = Convert.ToString(dbProvider.GetZeroGuid());

            // Keeps the family as it was at load time. UpdateAppFamilies compares it with the
            // chosen WFFamily to decide between update, insert and delete.
            wfProperties.AssociatedFamily = wfProperties.WFFamily;
            wfProperties.WFFamilyList = GetGridResults<SelectListItem>(command);//Get the list of application families available.
            // The empty choice is added at the top only when at least one family exists, so an
            // empty list stays empty.
            if (wfProperties.WFFamilyList.Count > 0)
            {
                wfProperties.WFFamilyList.Insert(0, WFM.Data.WFMEnums.EmptyKey);
            }
            string statuslistcmd = "Select StatusID as Value,Status_Text as Text from AMS_applicationstatus WITH (NOLOCK) order by Status_Text";
            wfProperties.StatusList = GetGridResults<SelectListItem>(statuslistcmd);

            // Must run before getComments, which reads the comment of this phase item.
            wfProperties.CurMajorItemId = getMajorItemID(wfProperties.ApplicationID);

            wfProperties.Comment = getComments(wfProperties);
            // An application with no package gets empty package name and id instead of null.
            AMSBusinessLayer.Application application = new AMSBusinessLayer.Application(dbProvider, wfProperties.ApplicationID);
            if (application.Package != null)
            {
                wfProperties.AssociatedPackage = application.Package.DisplayedProductName;
                wfProperties.AssociatedPackageId = Convert.ToString(application.Package.RowID);
            }
            else
            {
                wfProperties.AssociatedPackage = "";
                wfProperties.AssociatedPackageId = string.Empty;
            }

            // A failure to resolve the document folder does not abort the load. It sets
            // IsFolderPathError and leaves FolderLocation unset.
            try
            {
                wfProperties.FolderLocation = GetAppDocumentFolder(applicationID);
            }
            catch
            {
                wfProperties.IsFolderPathError = true;
            }
            return wfProperties;
        }

        /// <summary>
        /// Returns the DataText of the current phase item for the application, or "" when there is
        /// no row or the value is NULL. An empty CurMajorItemId matches no row.
        /// </summary>
        private string getComments(WFProperties wfProperties)
        {
            string ret = "";
            string CommentsCmd = "select DataText from AMS_ApplicationItem  where ApplicationID='"
                                                                                 + EscapeSql(wfProperties.ApplicationID) + "'"
                                                                                 + "   and ItemID='" + wfProperties.CurMajorItemId + "'";
            object Comments = dbProvider.ExecuteScalar(CommandType.Text, CommentsCmd);

            if (Comments != null && Comments != DBNull.Value)
            {
                ret = Comments.ToString();
            }

            return ret;
        }

        /// <summary>
        /// To lose the seconds/Milliseconds part to the comparison does not fail because of it.
        /// </summary>
        public DateTime GetServerSupportedDatetime(DateTime dateTime)
        {
            // First converts the value to database local time using the client time zone offset
            // and the DateTimewithMinSecs format, then parses it back.
            string DateCalculationMethod = AdminStudio.Data.DateTimeHelper.GetLocalDbTime(dateTime.ToString(), dbProvider.ClientTimeZoneOffset, AdminStudio.Data.DateTimeHelper.WMDateTime.DateTimewithMinSecs);

            DateTime d1 = Convert.ToDateTime(DateCalculationMethod);
            DateTime d2 = System.DateTime.UtcNow;  //Use UTC time instead of Local server time

            DateTime d3 = System.DateTime.Now;

            // Server offset in whole minutes, UTC minus local. Example: a server at UTC+2 gives
            // about -120. The cast truncates toward zero.
            TimeSpan diff = (d2 - d3);
            int offset = (int)diff.TotalMinutes;

            // The result is parsed from formatted text, so it depends on the current culture's
            // date format.
            return Convert.ToDateTime(AdminStudio.Data.DateTimeHelper.GetLocalDateTime(d1.ToString(), offset, AdminStudio.Data.DateTimeHelper.WMDateTime.DateTimewithMinSecs));
        }

        /// <summary>
        /// Copies the edited fields onto an Application object loaded by id, then writes the
        /// comment and the family membership. The same wfProperties instance is returned.
        /// </summary>
        public WFProperties SaveAppProperties(WFProperties wfProperties, WFMUser user)
        {
            // 
            // update ams_application status and namechange
            // 
            AMSBusinessLayer.Application application = new AMSBusinessLayer.Application(dbProvider, wfProperties.ApplicationID);
            // StartDate goes through the server time conversion before the other fields are set.
            application.StartDate = GetServerSupportedDatetime(application.StartDate);
            application.ApplicationStatus = Convert.ToInt32(wfProperties.Status);
            application.ApplicationName = wfProperties.ApplicationName;
            // Convert.ToInt32 and Convert.ToBoolean throw FormatException on text that does not
            // parse, which stops the save before the comment or families are written.
            application.DuePeriod = Convert.ToInt32(wfProperties.ApplicationDuePeriod);
            application.RiskPeriod = Convert.ToInt32(wfProperties.ApplicationRiskPeriod);
            application.SendRiskEmail = Convert.ToBoolean(wfProperties.SendEmailsAtAppRisk);
            // 
            // update Comments
            // 
            UpdateComments(wfProperties);
            // 
            // Update Application Families
            // 
            UpdateAppFamilies(wfProperties, user);
            return wfProperties;
        }
        //Method to update Comments Property of Application
        void UpdateComments(WFProperties wfProperties)
        {
            string sqlCommands;
            sqlCommands = "update AMS_ApplicationItem set DataText='" + EscapeSql(wfProperties.Comment) + "' where ApplicationId='" + EscapeSql(wfProperties.ApplicationID) + "'"
                                     + "  and MajorMinorType=1"
                                     + "  and DataWFType=2"
                                     + "  and ItemID='" + EscapeSql(wfProperties.CurMajorItemId) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, sqlCommands);
        }
        /// <summary>
        /// Returns the application's CurrentWFMajorItemID as text, or "" when the application is
        /// missing or the column is NULL.
        /// </summary>
        string getMajorItemID(string appId)
        {
            string itemId = string.Empty;

            string sqlGetMajorItemIDCmd = "select CurrentWFMajorItemID from AMS_Application  where ApplicationID='" + EscapeSql(appId) + "'";
            object majItemId = dbProvider.ExecuteScalar(CommandType.Text, sqlGetMajorItemIDCmd);
            if (majItemId != null && majItemId != DBNull.Value)
            {
                itemId = majItemId.ToString();
            }

            return itemId;
        }
        //Method to Update Application Families Property of Application
        void UpdateAppFamilies(WFProperties wfProperties, WFMUser user)
        {
            string _AppID = wfProperties.ApplicationID;
            string _AppFamily = Convert.ToString(dbProvider.GetZeroGuid());
            string actionCmd = string.Empty;
            string sqlGetAppObjectTypeGUID = "";
            // The object type GUID of applications is stored on every container entry and used to
            // match it.
            sqlGetAppObjectTypeGUID = "SELECT ObjectGUID FROM AMS_AMSObjectTypes WHERE ObjectName='AMS_Application'";

            string appObjectTypeGUID = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, sqlGetAppObjectTypeGUID));
            string loginCompanyId;
            loginCompanyId = user.CompanyId;
            if (loginCompanyId == null)
                loginCompanyId = "";
            // An empty choice is treated as "no family", the zero GUID.
            if (string.IsNullOrEmpty(wfProperties.WFFamily))
            {
                wfProperties.WFFamily = Convert.ToString(dbProvider.GetZeroGuid());
            }
            if (!string.IsNullOrEmpty(loginCompanyId))
            {
                // A real family was chosen. Old A and new B updates the entry from A to B. No old
                // family inserts a new entry.
                if (wfProperties.WFFamily != Convert.ToString(dbProvider.GetZeroGuid()))
                {
                    _AppFamily = wfProperties.WFFamily;
                    // A null or zero AssociatedFamily means the application had no family before,
                    // so a row is inserted instead of updated.
                    if (!string.IsNullOrEmpty(wfProperties.AssociatedFamily) && wfProperties.AssociatedFamily != Convert.ToString(dbProvider.GetZeroGuid()))
                    {
                        actionCmd = "UPDATE AMS_ContainerEntries SET ContainerGUID='" + EscapeSql(_AppFamily) + "' WHERE ContainerGUID='" + EscapeSql(wfProperties.AssociatedFamily) + "' AND ContainedObjectGUID='" + EscapeSql(_AppID) + "' AND ContainerObjectTypeGUID='" + appObjectTypeGUID.ToString() + "'";
                    }
                    else
                    {
                        actionCmd = "INSERT INTO AMS_ContainerEntries ( ContainerGUID, ContainerObjectTypeGUID, ContainedObjectGUID ) VALUES ('" + EscapeSql(_AppFamily) + "', '" + appObjectTypeGUID.ToString() + "', '" + EscapeSql(_AppID) + "')";
                    }
                    dbProvider.ExecuteNonQuery(CommandType.Text, actionCmd);
                }
                else if (wfProperties.AssociatedFamily != Convert.ToString(dbProvider.GetZeroGuid()))
                {
                    _AppFamily = wfProperties.AssociatedFamily;
                    if (_AppFamily != null && !_AppFamily.Trim().Equals(""))
                    {
                        string sqlAssociationCmd = "DELETE AMS_ContainerEntries WHERE ContainerGUID = '" + EscapeSql(_AppFamily) + "' AND ContainedObjectGUID='" + EscapeSql(_AppID) + "' AND ContainerObjectTypeGUID='" + appObjectTypeGUID.ToString() + "'";
                        dbProvider.ExecuteNonQuery(CommandType.Text, sqlAssociationCmd);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the upload path of the application, which Delete removes from disk.
        /// </summary>
        string getFolderPath(string applicationId)
        {
            return new AMSBusinessLayer.Application(dbProvider, applicationId).UploadPath;
        }
        /// <summary>
        /// Removes the application's document folder under an impersonated identity and then
        /// deletes the application. Returns true only when application.Delete() reports success.
        /// </summary>
        public bool Delete(string applicationId)
        {

            bool output = false;
            ImpersonateUser objImpersonateUser = null;
            try
            {
                AMSBusinessLayer.Application application = new AMSBusinessLayer.Application(dbProvider, applicationId);
                // Folder errors are traced and swallowed, so the application delete below still
                // runs when the folder cannot be removed.
                try
                {
                    string strDocumentsVirtualFolder = getFolderPath(applicationId);

                    objImpersonateUser = new ImpersonateUser(dbProvider);
                    // The folder is deleted recursively only when impersonation succeeds, the path
                    // is not empty and the directory exists.
                    if (objImpersonateUser.Impersonate())
                    {
                        if ((strDocumentsVirtualFolder.Length > 0) && System.IO.Directory.Exists(strDocumentsVirtualFolder))
                        {
                            System.IO.Directory.Delete(strDocumentsVirtualFolder, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write(ex.Message);
                }

                // Runs after the folder is gone, so a failed delete here leaves the application
                // without its documents.
                if (application.Delete())
                {
                    output = true;
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                output = false;
            }
            finally
            {
                // Undoes impersonation whenever the object was created, even if Impersonate()
                // returned false or an exception was thrown.
                if (objImpersonateUser != null)
                {
                    objImpersonateUser.UndoImpersonation();
                }
            }

            return output;
        }


        /// <summary>
        /// Pairs the current application's name with its related workflow list. strFrom selects how
        /// deployment sites are looked up.
        /// </summary>
        public RelatedWorkflows RelatedWorkflows(string applicationId, string companyId, string strFrom)
        {
           
            RelatedWorkflows Workflow = new RelatedWorkflows()
            {
                WorkflowName = getCurrentAppName(applicationId),
                RelatedWFList = GetRelatedWorkflows(applicationId, companyId, strFrom)

            };
            return Workflow;
        }

        public IEnumerable<RelatedWFList> GetRelatedWorkflows(string applicationId,  string companyId, string strFrom)
        {
            // The application id fills the list template, and the site SQL from GetSiteSet fills
            // the sqlMerge template together with it. GetSiteSet returns SQL text, not rows.
            string relatedWFListCommand = string.Format(sqlGetRelatedWFList, EscapeSql(applicationId));
            var Sites = GetSiteSet(companyId, strFrom);
            
            string mergeCommand = string.Format(sqlMerge, relatedWFListCommand, Sites);
            return GetGridResults<RelatedWFList>(mergeCommand);
        }

        /// <summary>
        /// Inserts one relation row per comma-separated id, with the application as parent, then
        /// returns the refreshed list. A null or empty applicationId or ids skips the inserts.
        /// </summary>
        public IEnumerable<RelatedWFList> AddRelatedWorkflows(string applicationId, string ids, string companyId, string strFrom)
        {
            if (!string.IsNullOrEmpty(ids) && !string.IsNullOrEmpty(applicationId))
            {
                // Split keeps empty pieces, so "a,,b" gives three ids, one of them "". Unlike the
                // delete path, empty ids are not dropped here.
                string[] ParentArray = ids.Split(',');
                foreach (var id in ParentArray)
                {                    
                    var sqlCommand = "insert into AMS_RelatedApplications (ApplicationID,Related_ApplicationID) Values" +
                   "('" + EscapeSql(applicationId) + "','" + EscapeSql(id) + "')";
                    dbProvider.ExecuteNonQuery(CommandType.Text, sqlCommand);
                }
            }
            return GetRelatedWorkflows(applicationId, companyId, strFrom);
        }

        /// <summary>
        /// Removes relations in both directions for each id: rows with the application as parent
        /// and rows with the id as parent. Empty pieces of ids are dropped.
        /// </summary>
        public IEnumerable<RelatedWFList> DeleteRelatedWorkflows(string applicationId, string ids, string companyId, string strFrom)
        {
            if (!string.IsNullOrEmpty(ids) && !string.IsNullOrEmpty(applicationId))
            {
                string[] ParentArray = ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in ParentArray)
                {

                    var sqlCommand = "Delete from AMS_RelatedApplications where ApplicationID ='" + EscapeSql(applicationId) + "' " +
                      "and Related_ApplicationID in ('" + EscapeSql(id) + "')";
                    dbProvider.ExecuteNonQuery(CommandType.Text, sqlCommand);
                }
                // Second pass for the reverse direction. Example: ids "X" deletes (App, X) in the
                // first loop and (X, App) here.
                foreach (var id in ParentArray)
                {
                    var sqlCommand = "Delete from AMS_RelatedApplications where Related_ApplicationID ='" + EscapeSql(applicationId) + "' " +
                                      "and ApplicationID in ('" + EscapeSql(id) + "')";
                    dbProvider.ExecuteNonQuery(CommandType.Text, sqlCommand);
                }
            }
            return GetRelatedWorkflows(applicationId, companyId, strFrom);
        }
       

        /// <summary>
        /// Per-person overload. Only applicationId and personId fill the template, and companyId
        /// and strFrom take no part.
        /// </summary>
        public IEnumerable<RelatedWFList> GetRelatedWorkflows(string applicationId, string personId, string companyId, string strFrom)
        {
            string relatedWFListbyPersonCommand = string.Format(sqlGetRelatedWFListbyPerson, EscapeSql(applicationId), EscapeSql(personId));
            return GetGridResults<RelatedWFList>(relatedWFListbyPersonCommand);
        }

        /// <summary>
        /// Returns "" for an empty id and also when no application matches, because
        /// Convert.ToString turns null into "".
        /// </summary>
        string getCurrentAppName(string applicationId)
        {
            string appName =string.Empty;
            if (!string.IsNullOrEmpty(applicationId))
            {
                string sqlAppName = "Select ApplicationLName from AMS_Application where ApplicationID ='" + EscapeSql(applicationId) + "'";
                appName = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, sqlAppName));
            } 
           return appName;
        }

        /// <summary>
        /// Builds, but does not run, a query that lists application ids with the 'Deployment Sites'
        /// container names that hold them.
        /// </summary>
        public static string GetSiteSet(string strCompanyID, string strFrom)
        {
    
            var sqlCommand = string.Empty;
            // Case-sensitive exact match. "Service" takes containers of every company joined to
            // the given service company. Any other value, including null, takes containers of that
            // company alone.
            if (strFrom == "Service")
            {
                sqlCommand = "SELECT CE.ContainedObjectGUID AS AppID, C.ContainerName AS SiteName FROM AMS_ContainerEntries CE "
                              + " INNER JOIN AMS_Containers C ON CE.ContainerGUID = C.ContainerGUID "
                              + " WHERE C.ParentObjectGUID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = '" + EscapeSql(strCompanyID) + "') "
                              + " AND C.ContainerTypeGUID IN  "
                              + " (SELECT ContainerTypeGUID FROM AMS_ContainerTypes WHERE ContainerTypeName = 'Deployment Sites')";
            }
            else
            {
                sqlCommand = "SELECT CE.ContainedObjectGUID AS AppID, C.ContainerName AS SiteName FROM AMS_ContainerEntries CE "
                              + " INNER JOIN AMS_Containers C ON CE.ContainerGUID = C.ContainerGUID "
                              + " WHERE C.ParentObjectGUID = '" + EscapeSql(strCompanyID) + "'  "
                              + " AND C.ContainerTypeGUID IN  "
                              + " (SELECT ContainerTypeGUID FROM AMS_ContainerTypes WHERE ContainerTypeName = 'Deployment Sites')";
            }               
            return sqlCommand;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL string. Example: it's
        /// becomes it''s. null stays null, which string.Format writes as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
