/*
 * Stores and relinks workflow template phases in the database. Each phase is a row in
 * AMS_WFMajorItemTpl, chained to its neighbours through PreviousItemID and NextItemID, while
 * branch point rows (type 1000) and merge point rows (type 1010) keep one AMS_WFMinorItemTpl row
 * per outgoing or incoming link. The public InsertWFMajor, UpdateWFMajor and DeleteTemplatePhase
 * turn a TemplatePhase or a stored row into a WFMajorInfo, save it through WFMajorUpdate or the
 * Add/Update methods here, then call HandleBranching once per successor. HandleBranching picks one
 * of four link helpers, and those helpers insert merge points when a target already has a
 * predecessor. The SQL here is built as text, and the helpers share the sqlQuery and recordSet
 * fields, closing each reader in a finally block before the next statement runs.
 */
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using AMSWebApplication;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.SessionState;
using WFM.Data.ViewModels;

namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Passes the same provider and user to the PersistsTemplatePermission base that it keeps for
    /// itself. The SQL text and the open reader live in instance fields reused by the helper
    /// methods below.
    /// </summary>
    public class WFMTemplatePhase: PersistsTemplatePermission
    {
        /// <summary>
        /// Used for every query and for GetNewID, and supplies the zero GUID that marks an absent
        /// link throughout this class.
        /// </summary>
        private DBProvider dbProvider;
        WFMajorInfo _majorWFInfo;
        /// <summary>
        /// Shared reader reused by every lookup helper; each helper closes it in finally. This is
        /// why loops such as DeleteMergePoint first copy IDs into an array and only then issue
        /// further statements.
        /// </summary>
        private IDataReader recordSet;
        /// <summary>
        /// Its PersonID is stamped on template-change records, and its company decides which roles
        /// receive permissions on a new phase.
        /// </summary>
        private WFMUser CurrentUser;
        /// <summary>
        /// Format template where {0} is a major item ID and {1} a selection value. It follows {0}'s
        /// NextItemID one step and returns WFMinorItemID values in a column named Value.
        /// UnlinkPhaseBranch runs it with ExecuteScalar, so only the first row's ID is used.
        /// </summary>
        private const string sqlminiorItemIdforoptions = @"SELECT WFMinorItemID AS Value 
                        FROM AMS_WFMinorItemTpl 
                        WHERE WFMajorItemID =   (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl 
                        WHERE WFMajorItemID=  (SELECT NextItemID FROM AMS_WFMajorItemTpl 
                        WHERE WFMajorItemID='{0}')   and selectionValue ='{1}')  ";

        /// <summary>
        /// Delete counterpart of the query above with the same two placeholders; it removes
        /// AMS_WFMinorItemTpl rows matched on both WFMinorItemID and SelectionValue from the joined
        /// subquery.
        /// </summary>
        private const string SqlPhaseConditionunlink = @"DELETE AMS_WFMinorItemTpl FROM AMS_WFMinorItemTpl  
                            AS tblmin inner join 
                            (SELECT WFMinorItemID  ,SelectionValue 
                            FROM AMS_WFMinorItemTpl 
                            WHERE WFMajorItemID =   (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl 
                            WHERE WFMajorItemID= (SELECT NextItemID FROM AMS_WFMajorItemTpl 
                            WHERE WFMajorItemID='{0}')  
                            AND selectionValue ='{1}')  ) AS Tbl ON 
                             tblmin.WFMinorItemID = tbl.WFMinorItemID and tblmin.SelectionValue = tbl.SelectionValue";
            
        /// <summary>
        /// Text of the statement about to run; each helper overwrites it just before execution, so
        /// after a call it holds only the last statement issued.
        /// </summary>
        private string sqlQuery = string.Empty;

        /// <summary>
        /// The base class receives the same provider and user that are stored in the fields here.
        /// </summary>
        public WFMTemplatePhase(DBProvider provider,WFMUser currentUser)
            :base(provider,currentUser)
        {
            dbProvider = provider;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal, and turns null
        /// into an empty string. For example it's becomes it''s, and null becomes '' in the
        /// statement.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
        /// <summary>
        /// Creates a phase from a TemplatePhase and returns its new WFMajorItemID. It builds a
        /// WFMajorInfo with no links and saves it through WFMajorUpdate.Add, then reloads the
        /// stored row. It then connects the row to its successor, or to each branch option target,
        /// through HandleBranching, and finally grants role permissions on the new item.
        /// </summary>
        public string InsertWFMajor(TemplatePhase phaseItem)
        {
            string strWFMajorItemID= string.Empty ;
            int majortype = (int)phaseItem.WFMajorItemType;
            int nSortOrder = phaseItem.SortOrder;
            int asworkflowid = 0;

            // Only major type 40 carries an ASWorkflowID; every other type stores 0.
            if (majortype == 40)
            {
                asworkflowid = phaseItem.ASWorkflowID;
            }

            // The template is loaded for its name, file URL and application count, which travel
            // with the info into Add.
            WFMajorInfo wFMajorInfo = new WFMajorInfo();
            Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(dbProvider, phaseItem.TemplateID);
            // Both neighbour links start as the zero GUID, meaning unlinked; linking happens
            // afterwards through HandleBranching.
            wFMajorInfo.strNextItemID = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strPreviousItemID = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strItemID = string.Empty;
            wFMajorInfo.strTemplateID = phaseItem.TemplateID;
            wFMajorInfo.strTemplateName = template.TemplateName;
            wFMajorInfo.strTemplateFileURL = template.TemplateFilePathURL;
            wFMajorInfo.strItemName = phaseItem.WFMajorItemName;
            wFMajorInfo.nItemType = majortype;
            wFMajorInfo.nSortOrder = nSortOrder;
            wFMajorInfo.nAsWorkflowID = asworkflowid;
            wFMajorInfo.nAppCount = template.ApplicationCount;
            wFMajorInfo.strConditionID = string.Empty;
            // A branch condition is attached only when the phase links to a branch and supplies a
            // condition ID. nConditionStatus = 1 is the flag that the WFMajorInfo insert and
            // update in this class test before adding a branch point after a phase.
            if (phaseItem.nLinkToBranch==1 && phaseItem.PhaseConditionId!=null)
            {
                wFMajorInfo.strConditionID = phaseItem.PhaseConditionId;
                wFMajorInfo.nConditionStatus = 1;
            }
            // Previous-item type "New" with a zero ID means no predecessor is linked during the
            // insert; in the private InsertWFMajor a zero strPrevItemIDForAddNew skips the
            // predecessor step entirely.
            string text = "New";
            string strPrevItemIDForAddNew = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strPrevItemTypeForAddNew = text;
            wFMajorInfo.strPrevItemIDForAddNew = strPrevItemIDForAddNew;
            // Describes the change for completed-application handling; nMajorMinorType is 1 here,
            // whereas UpdateWFMajor sends 2.
            TemplateItemInfo templateInfo = new TemplateItemInfo();
            templateInfo.strTemplateID = wFMajorInfo.strTemplateID;
            templateInfo.strTemplateName = wFMajorInfo.strTemplateName;
            templateInfo.strMajorItemID = wFMajorInfo.strItemID;
            templateInfo.nDataWFType = 2;
            templateInfo.nMajorMinorType = 1;
            WFMajorUpdate wfMajorItemManager2 = new WFMajorUpdate(dbProvider, CurrentUser);
            wfMajorItemManager2.Add(wFMajorInfo, templateInfo);
            // strItemID was set empty above, so the ID returned is whatever Add writes back into
            // wFMajorInfo.strItemID.
            strWFMajorItemID = wFMajorInfo.strItemID;
            // The row is reloaded after Add so SetPropertiesForBranching sees the stored
            // NextItemID and nLinkToBranch, including any branch point created during Add.
            AdminStudio.Data.RelationalObjects.WFMajorItemTpl major = AdminStudio.Data.RelationalObjects.WFMajorItemTpl.get_Instance(dbProvider, wFMajorInfo.strItemID);
            // A non-zero NextItemID names an explicit successor, and the value "-1" is turned into
            // Guid.Empty's string. HandleBranching then breaks the source's right link if the
            // resulting ID equals the provider's zero GUID; otherwise it links to the given item.
            if (phaseItem.NextItemID != dbProvider.GetZeroGuid().ToString())
            {               
                string nextitemid;
                WFMajorInfo wFMajorInfo2 = new WFMajorInfo();
                if (phaseItem.NextItemID == "-1")
                                {
                                    
                                         nextitemid=Guid.Empty.ToString();
                                }
                                else
                                {
                                    
                                                nextitemid = phaseItem.NextItemID;
                                }
                wFMajorInfo2.strItemID = nextitemid;
                wFMajorInfo2.strTemplateID = major.TemplateID;
                
                wFMajorInfo.nAppCount = template.ApplicationCount;
                // With empty condition and value, SetPropertiesForBranching picks the new phase as
                // the link source, or its branch point when it links to one.
                this.SetPropertiesForBranching(major, wFMajorInfo2, string.Empty, string.Empty);
                wfMajorItemManager2.HandleBranching(wFMajorInfo2);
            }
            // For a branching phase, each condition option that has a target in
            // BranchConditionsList gets its own HandleBranching call, which links that option's
            // minor row to the chosen phase. Options with no entry in the dictionary are left
            // unlinked.
            if (phaseItem.nLinkToBranch == 1 && !string.IsNullOrEmpty(phaseItem.PhaseConditionId))
            {
                ConditionValueWorkflow conditionValueWorkflow = this.GetConditionValueWorflow(phaseItem.PhaseConditionId,phaseItem.BranchConditionsList);
                string conditionID = conditionValueWorkflow.ConditionID;
                foreach (ValueWorkflow current in conditionValueWorkflow.ValueWorkflowList)
                {
                    string value = current.Value;
                    string nextWorkFlowID = current.NextWorkFlowID;
                    WFMajorInfo wFMajorInfo3 = new WFMajorInfo();
                    wFMajorInfo3.strItemID = nextWorkFlowID;
                    wFMajorInfo3.strTemplateID = phaseItem.TemplateID;
                    wFMajorInfo.nAppCount = template.ApplicationCount;
                    this.SetPropertiesForBranching(major, wFMajorInfo3, conditionID, value);
                    wfMajorItemManager2.HandleBranching(wFMajorInfo3);
                }
            }
            else if (phaseItem.NextItemID == dbProvider.GetZeroGuid().ToString())
            {
                WFMajorInfo wFMajorInfo4 = new WFMajorInfo();
                wFMajorInfo4.strItemID = phaseItem.NextItemID;
                wFMajorInfo4.strTemplateID = phaseItem.TemplateID;
                wFMajorInfo.nAppCount = template.ApplicationCount;
                this.SetPropertiesForBranching(major, wFMajorInfo4, string.Empty, string.Empty);
                wfMajorItemManager2.HandleBranching(wFMajorInfo4);
            }
            // Runs last because the INSERT...SELECT joins on the new AMS_WFMajorItemTpl row;
            // before that row exists it would insert nothing.
            InserObjectPermissions(phaseItem.TemplateID, strWFMajorItemID);
            return strWFMajorItemID;            
        }

        /// <summary>
        /// Grants write permission ('W') on a major item by inserting one AMS_TemplateRole row,
        /// each with a fresh newid(), for every role that passes the company filter.
        /// </summary>
        private void InserObjectPermissions(string TemplateId,string wfmMajorId)
        {

            string strwhere = string.Empty;
            // Servicer company users are matched on rls.SCompanyID when either feature is
            // activated; every other case filters on rls.CompanyID.
            if (CurrentUser.IsServicerCompanyUser)
            {
                if (Activation.Instance.IsAvailable(Activation.Feature.UseFSCWForSC) || Activation.Instance.IsAvailable(Activation.Feature.UseToolFSCWForST))
                {
                    strwhere = string.Format(@"rls.SCompanyID = '{0}'", CurrentUser.CompanyId);

                }
                else
                {
                    strwhere = string.Format(@"rls.CompanyID = '{0}'", CurrentUser.CompanyId);
                }
            }
            else
            { 
                strwhere = string.Format(@"rls.CompanyID = '{0}'",CurrentUser.CompanyId);
            }
            // The company filter sits inside the company join, and the template item join requires
            // both the template ID and the item ID, so no rows are inserted when the item row is
            // absent.
            string strSql = string.Format(@"INSERT INTO AMS_TemplateRole 
                       SELECT newid() ,  tmpl.WFMajorItemID as ItemId, tmpl.TemplateID as TemplateID,1,2,rls.RoleID AS RoleId,'W' 
                       AS PermissionValue, 0 as EventType,null,null  
                        FROM AMS_Roles as rls 
                        INNER JOIN AMS_COMPANY cmp  on cmp.CompanyID = rls.CompanyID and {2}
                        INNER JOIN AMS_WFMajorItemTpl tmpl on tmpl.TemplateID = '{0}' and tmpl.WFMajorItemID ='{1}'"
                   , SqlText(TemplateId), SqlText(wfmMajorId), strwhere);


            dbProvider.ExecuteNonQuery(CommandType.Text, strSql);
        }

        /// <summary>
        /// Records a template edit. It resets the template's update time for the current person;
        /// when the template has completed applications, it calls HandleCompletedApp with a
        /// TemplateItemInfo holding only the template ID and name, and an empty third argument.
        /// </summary>
        private void UpdateTemplateChangesForCompletedApplications(string templateId)
        {
            AdminStudio.Data.RelationalObjects.Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(this.dbProvider, templateId);
            
            AMS_TEMPLATE.ResetTemplateUpdateTime(template.TemplateID, this.dbProvider, CurrentUser.PersonID);
           
            if (template.CompletedApplicationCount > 0)
            {
                AMSWebApplication.AMS_APP.HandleCompletedApp(new AMSWebApplication.TemplateItemInfo
                {
                    strTemplateID = template.TemplateID,
                    strTemplateName = template.TemplateName                    
                },this.dbProvider,"", CurrentUser.PersonID);
            }
        }

        /// <summary>
        /// Deletes a phase by ID and returns true; errors from the database calls propagate as
        /// exceptions rather than as a false result. The template change is recorded first, then
        /// per-minor-item cleanup runs, then WFMajorUpdate.DeleteWFMajor removes the phase, and the
        /// phase's own permission rows are deleted last.
        /// </summary>
        public bool DeleteTemplatePhase(string wfmajorTemplteId)
        {
            
            WFMajorItemTpl major = AdminStudio.Data.RelationalObjects.WFMajorItemTpl.get_Instance(dbProvider, wfmajorTemplteId);
            UpdateTemplateChangesForCompletedApplications(major.TemplateID);
            
            int majortype = (int)major.WFMajorItemType;
            int nSortOrder = major.SortOrder;
            int asworkflowid = 0;

            // Same type-40 rule as in InsertWFMajor, here read from the stored row.
            if (major.WFMajorItemType == 40)
            {
                asworkflowid = major.ASWorkflowID;
            }

            WFMajorInfo wFMajorInfo = new WFMajorInfo();
            Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(dbProvider, major.TemplateID);
            wFMajorInfo.strNextItemID = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strPreviousItemID = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strItemID = major.WFMajorItemID;
            wFMajorInfo.strTemplateID = major.TemplateID;
            wFMajorInfo.strTemplateName = template.TemplateName;
            wFMajorInfo.strTemplateFileURL = template.TemplateFilePathURL;
            wFMajorInfo.strItemName = major.WFMajorItemName;
            wFMajorInfo.nItemType = majortype;
            wFMajorInfo.nSortOrder = nSortOrder;
            wFMajorInfo.nAsWorkflowID = asworkflowid;
            wFMajorInfo.nAppCount = template.ApplicationCount;
            wFMajorInfo.strConditionID = string.Empty;
            // A phase already linked to a branch gets nConditionStatus 1 with an empty condition
            // ID.
            if (major.nLinkToBranch > 0)
            {
                wFMajorInfo.strConditionID = "";
                wFMajorInfo.nConditionStatus = 1;
            }
            // Unlike the insert, the info carries the stored neighbours and link flags so the
            // delete can detach the phase from both sides.
            wFMajorInfo.strPreviousItemID = major.PreviousItemID;
            wFMajorInfo.strNextItemID = major.NextItemID;
            wFMajorInfo.nLinkToBranch = major.nLinkToBranch;
            wFMajorInfo.nLinkToMerge = major.nLinkToMerge; 
            wFMajorInfo.strPrevItemTypeForAddNew = "None";
            wFMajorInfo.strPrevItemIDForAddNew = dbProvider.GetZeroGuid().ToString();
            
            // Minor items are listed and cleaned before DeleteWFMajor runs. Each loses its
            // AMS_TemplateRole rows, and types 24 and 25 also lose their AMS_WFMinorItemDetails
            // rows. Type 11 removes the approval data element of its data major item when that
            // item loads.
            foreach (WFMinorItemTpl current in WFMinorItemTpl.get_All_In_MajorItem(dbProvider, wfmajorTemplteId))
            {                
                string strSql = @"DELETE FROM AMS_TemplateRole WHERE ItemID = '" + SqlText(current.WFMinorItemID) + "'";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSql);
                if (current.WFMinorItemType == 24 || current.WFMinorItemType == 25)
                {
                    string strSql1 = @"Delete from AMS_WFMinorItemDetails where WFMinorItemID='" + SqlText(current.WFMinorItemID) + "'";
                    dbProvider.ExecuteNonQuery(CommandType.Text, strSql1);
                }
                if (current.WFMinorItemType == 11)
                {
                    AdminStudio.Data.RelationalObjects.DataMajorItemTpl dataMajorItemTpl = AdminStudio.Data.RelationalObjects.DataMajorItemTpl.get_Instance(dbProvider, current.WFDataMajorItem);
                    // get_Instance can return null here, in which case there is nothing to remove.
                    if (dataMajorItemTpl != null)
                    {
                        AdminStudio.Data.RelationalObjects.DataMajorItemTpl.DeleteSupportingApprovalDataElement(dbProvider, dataMajorItemTpl.DataMajorItemID);
                    }
                }
            }
            WFMajorUpdate wfMajorItemManager = new WFMajorUpdate(dbProvider,CurrentUser);
            wfMajorItemManager.DeleteWFMajor(wFMajorInfo);
            // Same quote doubling as SqlText, done inline.
            string strSql2 = @"DELETE FROM AMS_TemplateRole WHERE ItemID = '" + (wfmajorTemplteId ?? string.Empty).Replace("'", "''") + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSql2);
            return true;            
        }
        /// <summary>
        /// Detaches a phase from both neighbours, deletes its minor and major rows, and lowers the
        /// template's WFMajorCnt. On the right it deletes a linked branch point, clears a plain
        /// link when the next item's type is below 1000, or else removes this phase's incoming row
        /// from the next item. On the left it deletes a merge point in front, clears a plain link,
        /// or breaks the branch-to-regular link.
        /// </summary>
        private void DeleteWFMajor(WFMajorInfo info)
        {
            int wFMajorCnt = 0;
            if (info.strNextItemID != dbProvider.GetZeroGuid().ToString())
            {
                if (info.nLinkToBranch == 1)
                {
                    AMS_WORKFLOW.DeleteBranchPoint(info.strNextItemID, dbProvider);
                }
                else if (AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, dbProvider) < 1000)
                {
                    this.BreakRegularLink(info.strItemID, info.strNextItemID);
                }
                else
                {
                    this.BreakRegularToMergeLink(info.strItemID, info.strNextItemID);
                }
            }
            if (info.strPreviousItemID != dbProvider.GetZeroGuid().ToString())
            {
                if (info.nLinkToMerge == 1)
                {
                    this.DeleteMergePoint(info.strPreviousItemID);
                }
                else if (AMS_WORKFLOW.GetWFMajorItemType(info.strPreviousItemID, dbProvider) < 1000)
                {
                    this.BreakRegularLink(info.strPreviousItemID, info.strItemID);
                }
                else
                {
                    AMS_WORKFLOW.BreakBranchToRegularLink(info.strPreviousItemID, info.strItemID, dbProvider);
                }
            }
            // Rows are deleted only after unlinking, because the link helpers above look up and
            // update this item's neighbours by ID.
            this.sqlQuery = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(info.strItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "DELETE FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(info.strItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            // Worked case: WFMajorCnt 5 becomes 4. When no template row is found the count stays
            // 0, and 0 is written.
            this.sqlQuery = "SELECT WFMajorCnt FROM AMS_Templates WHERE TemplateID = '" + SqlText(info.strTemplateID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    wFMajorCnt = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("WFMajorCnt")).ToString());
                    wFMajorCnt--;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = "UPDATE AMS_Templates SET WFMajorCnt = " + wFMajorCnt + "WHERE TemplateID = '" + SqlText(info.strTemplateID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }

        /// <summary>
        /// Saves edits to an existing phase and relinks its successors. Names, type and sort order
        /// come from the TemplatePhase, while neighbours and link flags come from the stored row,
        /// so Update can compare the old link state with the requested condition.
        /// </summary>
        public void UpdateWFMajor(TemplatePhase templatephase)
        {
            var major = AdminStudio.Data.RelationalObjects.WFMajorItemTpl.get_Instance(dbProvider, templatephase.WFMajorItemID);
            int majortype = Convert.ToInt32(templatephase.WFMajorItemType);
            int nSortOrder = Convert.ToInt32(templatephase.SortOrder);
            int asworkflowid = 0;
            // Here the enum value PhaseBranch decides whether ASWorkflowID is kept.
            if (templatephase.WFMajorItemType==WFM.Data.WFMEnums.WFMajorItemType.PhaseBranch)
            {
                asworkflowid = templatephase.ASWorkflowID;
            }
            WFMajorInfo wFMajorInfo = new WFMajorInfo();
            AdminStudio.Data.RelationalObjects.Template template = AdminStudio.Data.RelationalObjects.Template.get_Instance(dbProvider, templatephase.TemplateID);
            wFMajorInfo.strNextItemID = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strPreviousItemID = dbProvider.GetZeroGuid().ToString();
            wFMajorInfo.strItemID = major.WFMajorItemID;
            wFMajorInfo.strTemplateID = templatephase.TemplateID;
            wFMajorInfo.strTemplateName = template.TemplateName;
            wFMajorInfo.strTemplateFileURL = template.TemplateFilePathURL;
            wFMajorInfo.strItemName = templatephase.WFMajorItemName;
            wFMajorInfo.nItemType = majortype;
            wFMajorInfo.nSortOrder = nSortOrder;
            wFMajorInfo.nAsWorkflowID = asworkflowid;
            wFMajorInfo.nAppCount = template.ApplicationCount;
            wFMajorInfo.strConditionID = string.Empty;
            // A condition that is null, empty or the Guid.Empty string is not applied. For the
            // Guid.Empty string, nLinkToBranch is cleared on the TemplatePhase so the successor
            // step below takes the non-branch path.
            if(templatephase.nLinkToBranch == 1 && !string.IsNullOrEmpty(templatephase.PhaseConditionId))
            { 
                if (templatephase.PhaseConditionId != null && templatephase.PhaseConditionId != Guid.Empty.ToString())
                    {
                        wFMajorInfo.strConditionID = templatephase.PhaseConditionId;
                        wFMajorInfo.nConditionStatus = 1;
                    }
                    else
                    {
                        templatephase.nLinkToBranch = 0;
                    }
            }
            wFMajorInfo.strPreviousItemID = major.PreviousItemID;
            wFMajorInfo.strNextItemID = major.NextItemID;
            wFMajorInfo.nLinkToBranch = major.nLinkToBranch;
            wFMajorInfo.nLinkToMerge = major.nLinkToMerge;
            wFMajorInfo.strPrevItemTypeForAddNew = "None";
            wFMajorInfo.strPrevItemIDForAddNew = dbProvider.GetZeroGuid().ToString();

            TemplateItemInfo templateInfo = new TemplateItemInfo();
            templateInfo.strTemplateID = wFMajorInfo.strTemplateID;
            templateInfo.strTemplateName = wFMajorInfo.strTemplateName;
            templateInfo.strMajorItemID = wFMajorInfo.strItemID;
            templateInfo.nDataWFType = 2;
            templateInfo.nMajorMinorType = 2;
            // Update runs on a fresh instance that shares the same provider and user.
            WFMTemplatePhase wfProcessTemplateManager3 = new WFMTemplatePhase(this.dbProvider,CurrentUser);
            wfProcessTemplateManager3.Update(wFMajorInfo,templateInfo,CurrentUser.PersonID);

            // Reloaded because Update may have inserted, replaced or deleted the branch point,
            // changing the NextItemID and nLinkToBranch that SetPropertiesForBranching reads.
            major = AdminStudio.Data.RelationalObjects.WFMajorItemTpl.get_Instance(dbProvider, templatephase.WFMajorItemID);

            if (templatephase.nLinkToBranch == 1 && !string.IsNullOrEmpty(templatephase.PhaseConditionId))
            {
                ConditionValueWorkflow conditionValueWorkflow = this.GetConditionValueWorflow(templatephase.PhaseConditionId,templatephase.BranchConditionsList);
                string conditionID = conditionValueWorkflow.ConditionID;
                foreach (ValueWorkflow curWorkflow in conditionValueWorkflow.ValueWorkflowList)
                {
                    string value = curWorkflow.Value;
                    string nextWorkFlowID = curWorkflow.NextWorkFlowID;
                    WFMajorInfo wFMajorInfo3 = new WFMajorInfo();
                    wFMajorInfo3.strItemID = nextWorkFlowID;
                    wFMajorInfo3.strTemplateID = templatephase.TemplateID;
                    wFMajorInfo.nAppCount = template.ApplicationCount;
                    this.SetPropertiesForBranching(major, wFMajorInfo3, conditionID, value);
                    wfProcessTemplateManager3.HandleBranching(wFMajorInfo3);
                }
            }
            else
            {
                // Without a branch, the phase's NextItemID goes through HandleBranching even when
                // it is the zero GUID; in that case the existing right link is broken.
                WFMajorInfo wFMajorInfo4 = new WFMajorInfo();
                wFMajorInfo4.strItemID = templatephase.NextItemID;
                wFMajorInfo4.strTemplateID = templatephase.TemplateID;
                wFMajorInfo.nAppCount = template.ApplicationCount;
                this.SetPropertiesForBranching(major, wFMajorInfo4, string.Empty, string.Empty);
                wfProcessTemplateManager3.HandleBranching(wFMajorInfo4);
            }
        }


        /// <summary>
        /// Works in two steps: the first query finds a minor item ID for the given item and
        /// selection value, and that ID becomes {0} in the delete. When the scalar is null,
        /// Convert.ToString returns an empty string and the delete runs with ''.
        /// </summary>
        private void UnlinkPhaseBranch(string wfmajorItem, string selectionValue)
        {
            string selStmt = string.Format(sqlminiorItemIdforoptions, SqlText(wfmajorItem), SqlText(selectionValue) );
            object obj = dbProvider.ExecuteScalar(CommandType.Text, selStmt);

            selStmt = string.Format(SqlPhaseConditionunlink, SqlText(Convert.ToString(obj)),SqlText(selectionValue));
            dbProvider.ExecuteNonQuery(CommandType.Text, selStmt);
        }

  
        /// <summary>
        /// Pairs each option of the condition with its target phase. Each option read from the
        /// database whose OptionContent is a key in branchConditionslist is added with that entry's
        /// WFMajorItemId; other options and unmatched keys are dropped. Example: options Yes and No
        /// with a dictionary holding only Yes→X give one pair (Yes, X). An empty conditionID
        /// returns null.
        /// </summary>
        private ConditionValueWorkflow GetConditionValueWorflow(string conditionID, IDictionary<string, PhaseBranchOptions> branchConditionslist)
        {
            if (conditionID.Length == 0) return null;
            ConditionValueWorkflow conditionValueWorkflow = new ConditionValueWorkflow(conditionID);
            foreach (ConditionOption current in ConditionOption.get_All_In_Condition(dbProvider, conditionID))
            {
                string optionContent = current.OptionContent;

                if (branchConditionslist.ContainsKey(optionContent))
                {
                    string phaseId = branchConditionslist[optionContent].WFMajorItemId;
                    conditionValueWorkflow.Add( optionContent,phaseId);
                }
            }
            return conditionValueWorkflow;
        }


        /// <summary>
        /// Works out the link source for HandleBranching and writes it into
        /// wfMajorInfoForBranching. If the current phase links to a branch, the source is that
        /// branch point, with type and name taken from its row; otherwise the source is the phase
        /// itself.
        /// </summary>
        private void SetPropertiesForBranching(WFMajorItemTpl currentMajor, WFMajorInfo wfMajorInfoForBranching, string conditionID, string conditionValue)
        {
            int num = 0;
            if (1 == currentMajor.nLinkToBranch)
            {
                wfMajorInfoForBranching.strPrevItemIDForAddNew = currentMajor.NextItemID;
                WFMajorItemTpl wFMajorItemTpl = WFMajorItemTpl.get_Instance(dbProvider, currentMajor.NextItemID);
                if (wFMajorItemTpl != null)
                {
                    num = wFMajorItemTpl.WFMajorItemType;
                    wfMajorInfoForBranching.strPrevItemNameForAddNew = wFMajorItemTpl.WFMajorItemName;
                }
                else
                {
                    num = 0;
                    // A missing branch row leaves type 0 and the HTML non-breaking space entity as
                    // the display name, which leads to the "Regular" case below.
                    wfMajorInfoForBranching.strPrevItemNameForAddNew = "&nbsp;";
                }
            }
            else
            {
                wfMajorInfoForBranching.strPrevItemIDForAddNew = currentMajor.WFMajorItemID;
                num = currentMajor.WFMajorItemType;
                wfMajorInfoForBranching.strPrevItemNameForAddNew = currentMajor.WFMajorItemName;
            }
            // Type 1000, the type InsertBranchPoint writes, marks the source as "Branch" and
            // narrows the ID to the minor row matching the condition and selection value. If no
            // row matches, the type stays "Branch" while the ID remains the branch point's major
            // ID. Any other type is "Regular", and an empty ID becomes "None" with the zero GUID.
            if (wfMajorInfoForBranching.strPrevItemIDForAddNew != string.Empty)
            {
                if (num == 1000)
                {
                    wfMajorInfoForBranching.strPrevItemTypeForAddNew = "Branch";    
                    Hashtable hashtable = new Hashtable();
                    hashtable.Add("WFMajorItemID", wfMajorInfoForBranching.strPrevItemIDForAddNew);
                    hashtable.Add("ConditionItemID", conditionID);
                    hashtable.Add("SelectionValue", conditionValue);
                    IList list = WFMinorItemTpl.get_All_By_Filter(dbProvider, hashtable);
                    if (list != null && list.Count > 0)
                    {
                        WFMinorItemTpl wFMinorItemTpl = (WFMinorItemTpl)list[0];
                        wfMajorInfoForBranching.strPrevItemIDForAddNew = wFMinorItemTpl.WFMinorItemID;
                        return;
                    }
                }
                else
                {
                    wfMajorInfoForBranching.strPrevItemTypeForAddNew = "Regular";
                    return;
                }
            }
            else
            {
                wfMajorInfoForBranching.strPrevItemTypeForAddNew = "None";
                wfMajorInfoForBranching.strPrevItemIDForAddNew = dbProvider.GetZeroGuid().ToString();
            }
        }

        /// <summary>
        /// Records the template change and runs completed-application handling when nAppCount is
        /// above 0. It then inserts through the private InsertWFMajor, which fills info.strItemID
        /// and the link fields.
        /// </summary>
        public void Add(WFMajorInfo info,TemplateItemInfo templateInfo,string PersonId)
        {
            AMS_TEMPLATE.ResetTemplateUpdateTime(info.strTemplateID, dbProvider, PersonId);
            if (info.nAppCount > 0)
            {
               
                AMS_APP.HandleCompletedApp(templateInfo, dbProvider, "", PersonId);
            }
            InsertWFMajor(info);
        }


        /// <summary>
        /// Same sequence as Add, ending in the private UpdateWFMajor instead of the insert.
        /// </summary>
        public void Update(WFMajorInfo info, TemplateItemInfo templateInfo, string PersonId)
        {
            AMS_TEMPLATE.ResetTemplateUpdateTime(info.strTemplateID, this.dbProvider, PersonId);
            if (info.nAppCount > 0)
            {
                AMS_APP.HandleCompletedApp(templateInfo, dbProvider, "", PersonId);
            }
            UpdateWFMajor(info);
        }

        /// <summary>
        /// Decides on two facts. A zero-GUID target breaks the source's right link, while a real
        /// item sets it; a "Branch" source is treated as a branch option row, and any other type as
        /// a major item. Example: a "Regular" source with a real target goes to
        /// SetRegularRightLink.
        /// </summary>
        public void HandleBranching(WFMajorInfo wfMajorInfo)
        {
            if (wfMajorInfo.strItemID == dbProvider.GetZeroGuid().ToString())
            {
                if (wfMajorInfo.strPrevItemTypeForAddNew == "Branch")
                {
                    this.BreakBranchRightLink(wfMajorInfo.strPrevItemIDForAddNew);
                    return;
                }
                this.BreakRegularRightLink(wfMajorInfo.strPrevItemIDForAddNew);
                return;
            }
            else
            {
                if (wfMajorInfo.strPrevItemTypeForAddNew == "Branch")
                {
                    this.SetBranchRightLink(wfMajorInfo.strPrevItemIDForAddNew, wfMajorInfo.strItemID);
                    return;
                }
                this.SetRegularRightLink(wfMajorInfo.strPrevItemIDForAddNew, wfMajorInfo.strItemID);
            }
        }

        /// <summary>
        /// Inserts the major row with a new ID and zero links, optionally adds a branch point after
        /// it, links it to the chosen predecessor, and increments the template's WFMajorCnt. info
        /// is updated in place: strItemID always, strNextItemID when a branch point is made, and
        /// strPreviousItemID when a predecessor is linked.
        /// </summary>
        private void InsertWFMajor(WFMajorInfo info)
        {
            int wFMajorCnt = 0;
            string text = "";
            int num = 0;
            // Only "Branch" takes the branch-option path; "Regular", "None" and "New" all use the
            // regular path when a predecessor ID is given.
            if (info.strPrevItemTypeForAddNew == "Branch")
            {
                num = 1;
            }
            info.strItemID = this.dbProvider.GetNewID().ToString();
            // Type 40 rows also store AsWorkflowID and start with WFMinorCnt 1, matching the
            // single type-3 minor row inserted next, whose description names the phase. Other
            // types start with WFMinorCnt 0.
            if (info.nItemType == 40)
            {
                this.sqlQuery = string.Concat(new object[]{
                    "INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, AsWorkflowID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) VALUES ('", 
                    info.strItemID, "','", 
                    SqlText(info.strTemplateID), "', ", 
                    info.nAsWorkflowID, ", N'", 
                    info.strItemName.Replace("'", "''"), "', ", 
                    info.nItemType, ", 1, ", 
                    info.nSortOrder, ", '", 
                    this.dbProvider.GetZeroGuid().ToString(), "', '", 
                    this.dbProvider.GetZeroGuid().ToString(), "', 0, 0)"});
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
                string text2 = "All the items in " + AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE") + " \"" + info.strItemName.Replace("'", "''") + "\"";
                text = this.dbProvider.GetNewID().ToString();
                this.sqlQuery = "INSERT INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, Required, SortOrder, TimeSpentIncrement) VALUES ('" + text + "','" + info.strItemID + "', N'" + text2.Replace("'", "''") + "', 3, '" + "', 0, 0, 1, 10, 0)";
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            }
            else
            {
                this.sqlQuery = string.Concat(new object[]{
                    "INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) VALUES ('", 
                    info.strItemID, "','", 
                    SqlText(info.strTemplateID), "', N'", 
                    info.strItemName.Replace("'", "''"), "', ", 
                    info.nItemType, ", 0, ", 
                    info.nSortOrder, ", '", 
                    this.dbProvider.GetZeroGuid().ToString(), "', '", 
                    this.dbProvider.GetZeroGuid().ToString(), "', 0, 0)"});
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            }
            // With nConditionStatus 1, a branch point gets a fresh ID and a sort order one above
            // the phase, and the phase's NextItemID and nLinkToBranch are pointed at it.
            if (info.nConditionStatus == 1)
            {
                info.strNextItemID = this.dbProvider.GetNewID().ToString();
                this.InsertBranchPoint(info.strItemID, info.strNextItemID, info.strConditionID, info.nSortOrder + 1);
                this.RegularLinkToBranch(info.strItemID, info.strNextItemID);
            }
            // A regular predecessor first drops its current right link, then links both ways to
            // the new phase. A branch option first drops its current target; its owning branch
            // point is then recorded as the new phase's PreviousItemID, and the option row points
            // to the new phase. Example: with A→B, inserting C after A breaks A→B and leaves A→C.
            if (info.strPrevItemIDForAddNew != this.dbProvider.GetZeroGuid().ToString())
            {
                if (num == 0)
                {
                    if (this.GetRightItemID(info.strPrevItemIDForAddNew) != dbProvider.GetZeroGuid().ToString())
                    {
                        this.BreakRegularRightLink(info.strPrevItemIDForAddNew);
                    }
                    this.LinkRegularToRegular(info.strPrevItemIDForAddNew, info.strItemID);
                    info.strPreviousItemID = info.strPrevItemIDForAddNew;
                }
                else
                {
                    string strBranchMajorItemID = "";
                    if (GetBranchRightItemID(info.strPrevItemIDForAddNew) != dbProvider.GetZeroGuid().ToString())
                    {
                        this.BreakBranchRightLink(info.strPrevItemIDForAddNew);
                    }
                    this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMinorItemID = '" + SqlText(info.strPrevItemIDForAddNew) + "'";
                    this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
                    try
                    {
                        if (this.recordSet.Read())
                        {
                            strBranchMajorItemID = this.recordSet.GetValue(this.recordSet.GetOrdinal("WFMajorItemID")).ToString();
                        }
                    }
                    finally
                    {
                        if (this.recordSet != null)
                        {
                            this.recordSet.Close();
                        }
                    }
                    this.LinkBranchToRegular(strBranchMajorItemID, info.strPrevItemIDForAddNew, info.strItemID, info.strItemName);
                    info.strPreviousItemID = strBranchMajorItemID;
                }
            }
            // Worked case: WFMajorCnt 3 becomes 4; with no template row, 0 is written.
            this.sqlQuery = "SELECT WFMajorCnt FROM AMS_Templates WHERE TemplateID = '" + SqlText(info.strTemplateID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    wFMajorCnt = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("WFMajorCnt")).ToString());
                    wFMajorCnt++;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = "UPDATE AMS_Templates SET WFMajorCnt = " + wFMajorCnt + "WHERE TemplateID = '" + SqlText(info.strTemplateID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }

        /// <summary>
        /// Writes the edited name, type and sort order, then reconciles the branch point with the
        /// requested condition. Finally it refreshes the names that neighbouring branch and merge
        /// rows hold for this phase.
        /// </summary>
        private void UpdateWFMajor(WFMajorInfo info)
        {
            bool flag = false;
            // For type 40 the ASWorkflowID is rewritten too, and the description of its minor rows
            // is rebuilt from the new name.
            if (info.nItemType == 40)
            {
                this.sqlQuery = string.Concat(new object[]{
                    "UPDATE AMS_WFMajorItemTpl SET WFMajorItemName=N'", 
                    info.strItemName.Replace("'", "''"), "', WFMajorItemType =", 
                    info.nItemType, ", ASWorkflowID = ", 
                    info.nAsWorkflowID, ", SortOrder = ", 
                    info.nSortOrder, " WHERE WFMajorItemID = '", 
                    SqlText(info.strItemID), "'"});
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
                string text = "All the items in " + AdminStudio.Globalization.Language.GetString("ADMINSTUDIO_PHASE") + " \"" + info.strItemName.Replace("'", "''") + "\"";
                this.sqlQuery = string.Format("UPDATE AMS_WFMinorItemTpl SET WFMinorItemDesc =N'{0}' Where WFMajorItemID ='{1}'", text, SqlText(info.strItemID));
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            }
            else
            {
                this.sqlQuery = string.Concat(new object[]{
                    "UPDATE AMS_WFMajorItemTpl SET WFMajorItemName=N'", 
                    info.strItemName.Replace("'", "''"), "', WFMajorItemType = ", 
                    info.nItemType, ", SortOrder = ", 
                    info.nSortOrder, " WHERE WFMajorItemID = '", 
                    SqlText(info.strItemID), "'"});
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            }
            // With no branch yet, the current right link is cut (a plain link, or the incoming row
            // of a merge), and a new branch point is created and linked. With a branch present,
            // the first minor row gives its ConditionItemID. Only if it differs, compared
            // case-insensitively, is the branch point deleted and, for a non-empty condition,
            // recreated. With the flag off but a branch linked, the branch point is deleted.
            if (info.nConditionStatus == 1)
            {
                if (info.nLinkToBranch == 0)
                {
                    if (info.strNextItemID != dbProvider.GetZeroGuid().ToString())
                    {
                        if (AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, this.dbProvider) < 1000)
                        {
                            this.BreakRegularLink(info.strItemID, info.strNextItemID);
                        }
                        else
                        {
                            this.BreakRegularToMergeLink(info.strItemID, info.strNextItemID);
                        }
                    }
                    info.strNextItemID = this.dbProvider.GetNewID().ToString();
                    this.InsertBranchPoint(info.strItemID, info.strNextItemID, info.strConditionID, info.nSortOrder + 1);
                    this.RegularLinkToBranch(info.strItemID, info.strNextItemID);
                }
                else
                {
                    this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(info.strNextItemID) + "'";
                    this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
                    try
                    {
                        if (this.recordSet.Read())
                        {
                            string text2 = this.recordSet.GetValue(this.recordSet.GetOrdinal("ConditionItemID")).ToString();
                            if (info.strConditionID.ToUpper() != text2.ToUpper())
                            {
                                flag = true;
                            }
                        }
                    }
                    finally
                    {
                        if (this.recordSet != null)
                        {
                            this.recordSet.Close();
                        }
                    }
                    if (flag)
                    {
                        AMS_WORKFLOW.DeleteBranchPoint(info.strNextItemID, this.dbProvider);
                        if (info.strConditionID != "")
                        {
                            info.strNextItemID = this.dbProvider.GetNewID().ToString();
                            this.InsertBranchPoint(info.strItemID, info.strNextItemID, info.strConditionID, info.nSortOrder + 1);
                            this.RegularLinkToBranch(info.strItemID, info.strNextItemID);
                        }
                    }
                }
            }
            else if (info.nLinkToBranch == 1)
            {
                AMS_WORKFLOW.DeleteBranchPoint(info.strNextItemID, this.dbProvider);
            }
            // Four independent name refreshes. A branch predecessor (type 1000) updates the option
            // row pointing here, and a merge predecessor (1010) renames the merge point and the
            // branch links into it. A merge successor updates this phase's incoming merge row, and
            // a branch successor updates the merge rows its options feed. Names arrive with quotes
            // already doubled.
            if (info.strPreviousItemID != this.dbProvider.GetZeroGuid().ToString() && info.nLinkToMerge == 0 && AMS_WORKFLOW.GetWFMajorItemType(info.strPreviousItemID, this.dbProvider) == 1000)
            {
                this.UpdateBranchLinkName(info.strPreviousItemID, info.strItemID, info.strItemName.Replace("'", "''"));
            }
            if (info.strPreviousItemID != this.dbProvider.GetZeroGuid().ToString() && info.nLinkToMerge == 1 && AMS_WORKFLOW.GetWFMajorItemType(info.strPreviousItemID, this.dbProvider) == 1010)
            {
                this.UpdateMergePointName(info.strPreviousItemID, info.strItemName.Replace("'", "''"));
            }
            if (info.strNextItemID != this.dbProvider.GetZeroGuid().ToString() && info.nLinkToBranch == 0 && AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, this.dbProvider) == 1010)
            {
                this.UpdateMergeLinkName(info.strItemID, info.strNextItemID, info.strItemName.Replace("'", "''"));
            }
            if (info.strNextItemID != this.dbProvider.GetZeroGuid().ToString() && info.nLinkToBranch == 1 && AMS_WORKFLOW.GetWFMajorItemType(info.strNextItemID, this.dbProvider) == 1000)
            {
                this.UpdateBranchPointName(info.strNextItemID, info.strItemName.Replace("'", "''"));
            }
        }
        /// <summary>
        /// Creates a branch point row of type 1000 after strPrevItemID, named after the condition's
        /// ItemName, with one type-4 minor row per condition option. Options are read in nIndex
        /// order into a fixed array of 512 entries. Their count i becomes both WFMinorCnt and the
        /// number of minor rows.
        /// </summary>
        private void InsertBranchPoint(string strPrevItemID, string strBranchID, string strConditionID, int nSortOrder)
        {
            string strTemplateID = "";
            string strItemName = "";
            string text = "";
            int i = 0;
            int num = 0;
            string[] array = new string[512];
            // A missing condition leaves the template ID and name empty; with no options, the
            // result is a branch row with WFMinorCnt 0 and no minor rows.
            this.sqlQuery = "SELECT * FROM AMS_Condition WHERE ConditionID = '" + SqlText(strConditionID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    strTemplateID = this.recordSet.GetValue(this.recordSet.GetOrdinal("TemplateID")).ToString();
                    strItemName = this.recordSet.GetString(this.recordSet.GetOrdinal("ItemName"));
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            i = 0;
            this.sqlQuery = "SELECT * FROM AMS_ConditionOption WHERE ConditionID = '" + SqlText(strConditionID) + "' ORDER BY nIndex";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                while (this.recordSet.Read())
                {
                    array[i] = this.recordSet.GetString(this.recordSet.GetOrdinal("OptionContent")).Replace("'", "''");
                    i++;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = string.Concat(new object[]{
                "INSERT INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) VALUES ('", 
                SqlText(strBranchID), "','", 
                SqlText(strTemplateID), "', N'", 
                strItemName.Replace("'", "''"), "', ", 
                1000, ", ", 
                i, ", ", 
                nSortOrder, ", '", 
                SqlText(strPrevItemID), "', '", 
                this.dbProvider.GetZeroGuid().ToString(), "', 0, 0)"});
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            // Sort orders step by 10, so three options give 10, 20 and 30. Each option row starts
            // with NextItemID at the zero GUID, ConditionStatus 1 and PreviousItemID set to the
            // phase before the branch, with the option text as both description and
            // SelectionValue.
            for (int j = 0; j < i; j++)
            {
                num += 10;
                text = this.dbProvider.GetNewID().ToString();
                this.sqlQuery = string.Concat(new object[]{
                    "INSERT INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, Required, " + " SortOrder, TimeSpentIncrement, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue) VALUES ('", 
                    text, "','", 
                    SqlText(strBranchID), "', N'", 
                    array[j], "', 4, '", 
                    "', 0, 0, 1, ", 
                    num, ", 0, 1, '", 
                    SqlText(strPrevItemID), "', '", 
                    this.dbProvider.GetZeroGuid().ToString(), "', '", 
                    SqlText(strConditionID), "', '", 
                    array[j], "')"});
                this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            }
        }
        /// <summary>
        /// Only the phase row changes; the branch point's PreviousItemID was already written when
        /// InsertBranchPoint created it.
        /// </summary>
        private void RegularLinkToBranch(string strItemID, string strBranchID)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlText(strBranchID) + "', nLinkToBranch = 1 WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Clears the link on both sides by writing the zero GUID to NextItemID on the left row and
        /// PreviousItemID on the right row.
        /// </summary>
        private void BreakRegularLink(string strLeftItemID, string strRightItemID)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + this.dbProvider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + this.dbProvider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Like BreakRegularLink, but also clears nLinkToMerge on the right row, whose predecessor
        /// was a merge point.
        /// </summary>
        private void BreakMergeToRegularLink(string strLeftItemID, string strRightItemID)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + this.dbProvider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + this.dbProvider.GetZeroGuid().ToString() + "', nLinkToMerge = 0 WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// A merge point records each incoming link as a minor row whose PreviousItemID is the
        /// source. Breaking one clears the source's NextItemID, deletes that row and lowers the
        /// merge's WFMinorCnt by one.
        /// </summary>
        private void BreakRegularToMergeLink(string strLeftItemID, string strRightItemID)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + this.dbProvider.GetZeroGuid().ToString() + "' WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "' AND PreviousItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt - 1) WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Returns the stored name, or an empty string when no row matches.
        /// </summary>
        private string GetWFMajorItemName(string strItemID)
        {
            string result = "";
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    result = this.recordSet.GetString(this.recordSet.GetOrdinal("WFMajorItemName"));
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Removes a merge point entirely: it unlinks the point from its successor, detaches every
        /// incoming link, then deletes its minor rows and its own row.
        /// </summary>
        private void DeleteMergePoint(string strItemID)
        {
            string strNextItemID = "";
            string strBranchMinorItemID = "";
            string[] array = new string[512];
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    strNextItemID = this.recordSet.GetValue(this.recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            if (strNextItemID != "" && strNextItemID != this.dbProvider.GetZeroGuid().ToString())
            {
                this.BreakMergeToRegularLink(strItemID, strNextItemID);
            }
            // Incoming PreviousItemIDs are copied to the array first because the loop below opens
            // new readers through the same recordSet field; the array holds at most 512 entries.
            this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            int num;
            int num2 = 0;
            try
            {
                while (this.recordSet.Read())
                {
                    array[num2] = this.recordSet.GetValue(this.recordSet.GetOrdinal("PreviousItemID")).ToString();
                    num2++;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            for (num = 0; num < num2; num++)
            {
                if (array[num] != this.dbProvider.GetZeroGuid().ToString())
                {
                    // Regular sources (type below 1000) go through BreakRegularToMergeLink. Branch
                    // sources first need the option row that points at this merge, found by
                    // NextItemID, before AMS_WORKFLOW.BreakBranchToMergeLink can unlink it.
                    if (AMS_WORKFLOW.GetWFMajorItemType(array[num], this.dbProvider) < 1000)
                    {
                        this.BreakRegularToMergeLink(array[num], strItemID);
                    }
                    else
                    {
                        this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(array[num]) + "' AND NextItemID = '" + SqlText(strItemID) + "'";
                        this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
                        try
                        {
                            if (this.recordSet.Read())
                            {
                                strBranchMinorItemID = this.recordSet.GetValue(this.recordSet.GetOrdinal("WFMinorItemID")).ToString();
                            }
                        }
                        finally
                        {
                            if (this.recordSet != null)
                            {
                                this.recordSet.Close();
                            }
                        }
                        AMS_WORKFLOW.BreakBranchToMergeLink(array[num], strBranchMinorItemID, strItemID, this.dbProvider);
                    }
                }
            }
            // The final deletes remove any minor rows still left and the merge's major row.
            this.sqlQuery = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "DELETE FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Sets both directions of a plain link: the left row's NextItemID and the right row's
        /// PreviousItemID.
        /// </summary>
        private void LinkRegularToRegular(string strPrevItemID, string strItemID)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlText(strItemID) + "' WHERE WFMajorItemID = '" + SqlText(strPrevItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + SqlText(strPrevItemID) + "' WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// The successor's PreviousItemID points at the branch point's major row, while the option
        /// row's NextItemID and description take the successor's ID and name.
        /// </summary>
        private void LinkBranchToRegular(string strBranchMajorItemID, string strBranchMinorItemID, string strNextItemID, string strNextItemName)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemtpl SET PreviousItemID = '" + SqlText(strBranchMajorItemID) + "' WHERE WFMajorItemID = '" + SqlText(strNextItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMinorItemtpl SET NextItemID = '" + SqlText(strNextItemID) + "', WFMinorItemDesc = N'" + SqlText(strNextItemName) + "' WHERE WFMinorItemID = '" + SqlText(strBranchMinorItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// This lookup and the three below return the zero GUID when no row matches, so callers can
        /// compare against it directly. This one returns a major row's PreviousItemID.
        /// </summary>
        private string GetLeftItemID(string strItemID)
        {
            string result = this.dbProvider.GetZeroGuid().ToString();
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    result = this.recordSet.GetValue(this.recordSet.GetOrdinal("PreviousItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a major row's NextItemID, or the zero GUID.
        /// </summary>
        private string GetRightItemID(string strItemID)
        {
            string result = this.dbProvider.GetZeroGuid().ToString();
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    result = this.recordSet.GetValue(this.recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns where a branch option leads: the NextItemID of the minor row.
        /// </summary>
        private string GetBranchRightItemID(string strMinorItemID)
        {
            string result = this.dbProvider.GetZeroGuid().ToString();
            this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMinorItemID = '" + SqlText(strMinorItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    result = this.recordSet.GetValue(this.recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the branch point that owns an option: the WFMajorItemID of the minor row.
        /// </summary>
        private string GetBranchMajorItemID(string strMinorItemID)
        {
            string result = this.dbProvider.GetZeroGuid().ToString();
            this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMinorItemID = '" + SqlText(strMinorItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    result = this.recordSet.GetValue(this.recordSet.GetOrdinal("WFMajorItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// The next item's type decides the unlink: 1010, the type InsertMergePoint writes, removes
        /// the incoming merge row, and anything else clears both plain links.
        /// </summary>
        private void BreakRegularRightLink(string strItemID)
        {
            string rightItemID = this.GetRightItemID(strItemID);
            if (AMS_WORKFLOW.GetWFMajorItemType(rightItemID, this.dbProvider) == 1010)
            {
                this.BreakRegularToMergeLink(strItemID, rightItemID);
                return;
            }
            this.BreakRegularLink(strItemID, rightItemID);
        }
        /// <summary>
        /// Same choice for a branch option, using its owning branch point and its current target.
        /// </summary>
        private void BreakBranchRightLink(string strMinorItemID)
        {
            string branchMajorItemID = this.GetBranchMajorItemID(strMinorItemID);
            string branchRightItemID = this.GetBranchRightItemID(strMinorItemID);
            if (AMS_WORKFLOW.GetWFMajorItemType(branchRightItemID, this.dbProvider) == 1010)
            {
                AMS_WORKFLOW.BreakBranchToMergeLink(branchMajorItemID, strMinorItemID, branchRightItemID, this.dbProvider);
                return;
            }
            AMS_WORKFLOW.BreakBranchToRegularLink(branchMajorItemID, branchRightItemID, this.dbProvider);
        }
        /// <summary>
        /// Same two updates as LinkRegularToRegular.
        /// </summary>
        private void SetRegularLink(string strLeftItemID, string strRightItemID)
        {
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlText(strRightItemID) + "' WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + SqlText(strLeftItemID) + "' WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Adds an incoming link from strLeftItemID to the merge point strRightItemID. The left
        /// row's NextItemID points at the merge, and a type-5 minor row is appended carrying the
        /// left item's name, the left item as PreviousItemID and the merge's own successor as
        /// NextItemID. WFMinorCnt rises by one.
        /// </summary>
        private void LinkRegularToMerge(string strLeftItemID, string strRightItemID)
        {
            string text = this.dbProvider.GetNewID().ToString();
            string text2 = "";
            string strNextItemID = this.dbProvider.GetZeroGuid().ToString();
            int num = 0;
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET NextItemID = '" + SqlText(strRightItemID) + "' WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    text2 = this.recordSet.GetString(this.recordSet.GetOrdinal("WFMajorItemName"));
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    strNextItemID = this.recordSet.GetValue(this.recordSet.GetOrdinal("NextItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            // The new sort order is the highest existing one plus 10, or 10 for the first row;
            // existing 10 and 20 give 30.
            this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "' ORDER By SortOrder DESC";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    num = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("SortOrder")).ToString()) + 10;
                }
                else
                {
                    num = 10;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = "Insert INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, Required, SortOrder, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, TimeSpentIncrement) VALUES ('" + text + "', '" + SqlText(strRightItemID) + "', N'" + text2.Replace("'", "''") + "', 5, 1, " + num.ToString() + ", 0, '" + SqlText(strLeftItemID) + "', '" + SqlText(strNextItemID) + "', NULL, N'', N'', 0, 0, 0 )";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt + 1) WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Puts a new merge point of type 1010 in front of strNextItemID. The successor is updated
        /// first (PreviousItemID and nLinkToMerge = 1), then its template, name and sort order are
        /// read. The merge row is named "*" plus that name and sorted one below it; a successor
        /// named Review at 50 gives "*Review" at 49. It starts with no incoming rows.
        /// </summary>
        private void InsertMergePoint(string strMergePointID, string strNextItemID)
        {
            string strTemplateID = "";
            string text = "";
            int num = 0;
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET PreviousItemID = '" + SqlText(strMergePointID) + "', nLinkToMerge = 1 WHERE WFMajorItemID = '" + SqlText(strNextItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strNextItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    strTemplateID = this.recordSet.GetValue(this.recordSet.GetOrdinal("TemplateID")).ToString();
                    text = this.recordSet.GetString(this.recordSet.GetOrdinal("WFMajorItemName")).ToString();
                    text = "*" + text;
                    num = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("SortOrder")).ToString());
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = string.Concat(new object[]{
                "Insert INTO AMS_WFMajorItemTpl (WFMajorItemID, TemplateID, WFMajorItemName, WFMajorItemType, WFMinorCnt, SortOrder, PreviousItemID, NextItemID, nLinkToBranch, nLinkToMerge) VALUES ('", 
                SqlText(strMergePointID), "', '", 
                SqlText(strTemplateID), "', N'", 
                text.Replace("'", "''"), "', 1010, 0, ", 
                num - 1, ", '", 
                this.dbProvider.GetZeroGuid().ToString(), "', '", 
                SqlText(strNextItemID), "', 0, 0  )"});
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Points a regular item at strNextItemID after breaking any existing right link. If the
        /// target has no predecessor, the two are linked plainly; if it is merge-linked, the item
        /// joins that merge. Any other predecessor gets a new merge point in front of the target,
        /// its link moved onto it, and this item as a second input. Example: with A→C, linking B to
        /// C gives merge M with inputs A and B, and M→C.
        /// </summary>
        private void SetRegularRightLink(string strItemID, string strNextItemID)
        {
            string text = "";
            int num = 0;
            string text2 = "";
            string rightItemID = this.GetRightItemID(strItemID);
            if (rightItemID != dbProvider.GetZeroGuid().ToString())
            {
                if (AMS_WORKFLOW.GetWFMajorItemType(rightItemID, this.dbProvider) == 1010)
                {
                    this.BreakRegularToMergeLink(strItemID, rightItemID);
                }
                else
                {
                    this.BreakRegularLink(strItemID, rightItemID);
                }
            }
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strNextItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    text = this.recordSet.GetValue(this.recordSet.GetOrdinal("PreviousItemID")).ToString();
                    num = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("nLinkToMerge")).ToString());
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            if (text == dbProvider.GetZeroGuid().ToString())
            {
                this.SetRegularLink(strItemID, strNextItemID);
                return;
            }
            // When nLinkToMerge is 1, the target's PreviousItemID is the merge point itself, so
            // text names the merge to join.
            if (num == 1)
            {
                this.LinkRegularToMerge(strItemID, text);
                return;
            }
            text2 = this.dbProvider.GetNewID().ToString();
            this.InsertMergePoint(text2, strNextItemID);
            // The old predecessor is moved onto the merge according to its type. For a branch
            // point, the option row that pointed at the target is redirected; any other row gets
            // an incoming regular row.
            if (AMS_WORKFLOW.GetWFMajorItemType(text, this.dbProvider) == 1000)
            {
                this.LinkOldBranchToMerge(text, strNextItemID, text2);
            }
            else
            {
                this.LinkRegularToMerge(text, text2);
            }
            this.LinkRegularToMerge(strItemID, text2);
        }
        /// <summary>
        /// Branch-option counterpart of SetRegularRightLink, where strMinorItemID is the option row
        /// and text its branch point. The option's current target is detached first. The option
        /// then links plainly, joins an existing merge, or triggers a new merge point exactly as in
        /// the regular case.
        /// </summary>
        private void SetBranchRightLink(string strMinorItemID, string strNextItemID)
        {
            string text = this.GetBranchMajorItemID(strMinorItemID);
            string text2 = "";
            int num = 0;
            string text3 = "";
            string strWFMajorItemName = "";
            string branchRightItemID = this.GetBranchRightItemID(strMinorItemID);
            if (branchRightItemID != dbProvider.GetZeroGuid().ToString())
            {
                if (AMS_WORKFLOW.GetWFMajorItemType(branchRightItemID, this.dbProvider) == 1010)
                {
                    AMS_WORKFLOW.BreakBranchToMergeLink(text, strMinorItemID, branchRightItemID, this.dbProvider);
                }
                else
                {
                    AMS_WORKFLOW.BreakBranchToRegularLink(text, branchRightItemID, this.dbProvider);
                }
            }
            this.sqlQuery = "SELECT * FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + SqlText(strNextItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    text2 = this.recordSet.GetValue(this.recordSet.GetOrdinal("PreviousItemID")).ToString();
                    num = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("nLinkToMerge")).ToString());
                    strWFMajorItemName = this.recordSet.GetString(this.recordSet.GetOrdinal("WFMajorItemName"));
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            if (text2 == this.dbProvider.GetZeroGuid().ToString())
            {
                this.LinkBranchToRegular(text, strMinorItemID, strNextItemID, strWFMajorItemName);
                return;
            }
            if (num == 1)
            {
                this.LinkBranchToMerge(text, strMinorItemID, text2);
                return;
            }
            text3 = this.dbProvider.GetNewID().ToString();
            this.InsertMergePoint(text3, strNextItemID);
            if (AMS_WORKFLOW.GetWFMajorItemType(text2, this.dbProvider) == 1000)
            {
                this.LinkOldBranchToMerge(text2, strNextItemID, text3);
            }
            else
            {
                this.LinkRegularToMerge(text2, text3);
            }
            this.LinkBranchToMerge(text, strMinorItemID, text3);
        }
        /// <summary>
        /// Inserts a merge point before strNextItemID and moves the link from strPrevItemIDOfNext
        /// onto it according to that item's type. It then links the branch option strMinorItemID
        /// into it, the same three steps SetBranchRightLink ends with.
        /// </summary>
        private void InsertMergePointValue(string strNextItemID, string strPrevItemIDOfNext, string strBranchMajorItem, string strMinorItemID)
        {
            string text = string.Empty;
            text = this.dbProvider.GetNewID().ToString();
            this.InsertMergePoint(text, strNextItemID);
            if (AMS_WORKFLOW.GetWFMajorItemType(strPrevItemIDOfNext, this.dbProvider) == 1000)
            {
                this.LinkOldBranchToMerge(strPrevItemIDOfNext, strNextItemID, text);
            }
            else
            {
                this.LinkRegularToMerge(strPrevItemIDOfNext, text);
            }
            this.LinkBranchToMerge(strBranchMajorItem, strMinorItemID, text);
        }
        /// <summary>
        /// Finds the option row of the branch point that currently leads to strItemID and redirects
        /// it into the merge point; if no option leads there, nothing changes.
        /// </summary>
        private void LinkOldBranchToMerge(string strBranchMajorItem, string strItemID, string strMergePointID)
        {
            string text = "";
            this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strBranchMajorItem) + "' AND NextItemID = '" + SqlText(strItemID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    text = this.recordSet.GetValue(this.recordSet.GetOrdinal("WFMinorItemID")).ToString();
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            if (text != "")
            {
                this.LinkBranchToMerge(strBranchMajorItem, text, strMergePointID);
            }
        }
        /// <summary>
        /// Routes a branch option into a merge point. The option's NextItemID becomes the merge and
        /// its description the name of the merge's successor, and a type-5 incoming row naming the
        /// phase before the branch point is added to the merge. The merge's successor must already
        /// be set, as InsertMergePoint does, because it supplies the name and the new row's
        /// NextItemID. WFMinorCnt rises by one.
        /// </summary>
        private void LinkBranchToMerge(string strBranchMajorItem, string strMinorItemID, string strMergePointID)
        {
            string leftItemID = this.GetLeftItemID(strBranchMajorItem);
            string wFMajorItemName = this.GetWFMajorItemName(leftItemID);
            string rightItemID = this.GetRightItemID(strMergePointID);
            string wFMajorItemName2 = this.GetWFMajorItemName(rightItemID);
            string newID = this.dbProvider.GetNewID().ToString();
            int num = 0;
            this.sqlQuery = "UPDATE AMS_WFMinorItemTpl Set WFMinorItemDesc = N'" + wFMajorItemName2.Replace("'", "''") + "', NextItemID = '" + SqlText(strMergePointID) + "' WHERE WFMinorItemID = '" + SqlText(strMinorItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strMergePointID) + "' ORDER By SortOrder DESC";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                if (this.recordSet.Read())
                {
                    num = System.Convert.ToInt32(this.recordSet.GetValue(this.recordSet.GetOrdinal("SortOrder")).ToString()) + 10;
                }
                else
                {
                    num = 10;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            this.sqlQuery = "Insert INTO AMS_WFMinorItemTpl (WFMinorItemID, WFMajorItemID, WFMinorItemDesc, WFMinorItemType, Required, SortOrder, ConditionStatus, PreviousItemID, NextItemID, ConditionItemID, SelectionValue, PopupFileNameURL, PopupWindowHeight, PopupWindowWidth, TimeSpentIncrement) VALUES ('" + newID + "', '" + SqlText(strMergePointID) + "', N'" + wFMajorItemName.Replace("'", "''") + "', 5, 1, " + num.ToString() + ", 0, '" + SqlText(strBranchMajorItem) + "', '" + SqlText(rightItemID) + "', NULL, N'', N'', 0, 0, 0 )";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMinorCnt = (WFMinorCnt + 1) WHERE WFMajorItemID = '" + SqlText(strMergePointID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Updates the option rows of branch point strLeftItemID that lead to strRightItemID.
        /// strItemName is inserted as given, and callers pass it with quotes already doubled.
        /// </summary>
        private void UpdateBranchLinkName(string strLeftItemID, string strRightItemID, string strItemName)
        {
            this.sqlQuery = "UPDATE AMS_WFMinorItemTpl SET WFMinorItemDesc = N'" + strItemName + "' WHERE WFMajorItemID = '" + SqlText(strLeftItemID) + "' AND NextItemID = '" + SqlText(strRightItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Updates the incoming rows of merge strRightItemID that come from strLeftItemID; the name
        /// arrives already quote-doubled.
        /// </summary>
        private void UpdateMergeLinkName(string strLeftItemID, string strRightItemID, string strItemName)
        {
            this.sqlQuery = "UPDATE AMS_WFMinorItemTpl SET WFMinorItemDesc = N'" + strItemName + "' WHERE WFMajorItemID = '" + SqlText(strRightItemID) + "' AND PreviousItemID = '" + SqlText(strLeftItemID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
        }
        /// <summary>
        /// Renames the merge point to "*" plus the name, then updates every branch option that
        /// feeds this merge so its description carries the same name. Incoming sources are buffered
        /// in an array of up to 512 entries before the updates run.
        /// </summary>
        private void UpdateMergePointName(string strMergePointID, string strItemName)
        {
            string[] array = new string[512];
            int num = 0;
            this.sqlQuery = "UPDATE AMS_WFMajorItemTpl SET WFMajorItemName = N'*" + strItemName + "' WHERE WFMajorItemID = '" + SqlText(strMergePointID) + "'";
            this.dbProvider.ExecuteNonQuery(CommandType.Text, this.sqlQuery);
            this.sqlQuery = "SELECT * FROM  AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strMergePointID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                while (this.recordSet.Read())
                {
                    array[num] = this.recordSet.GetValue(this.recordSet.GetOrdinal("PreviousItemID")).ToString();
                    num++;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            for (int i = 0; i < num; i++)
            {
                if (AMS_WORKFLOW.GetWFMajorItemType(array[i], this.dbProvider) == 1000)
                {
                    this.UpdateBranchLinkName(array[i], strMergePointID, strItemName);
                }
            }
        }
        /// <summary>
        /// For each option of the branch point whose target is a merge point, updates that merge's
        /// incoming row from this branch point to the new name. LinkBranchToMerge first set that
        /// description to the phase before the branch. Targets are buffered, up to 512, before the
        /// updates run.
        /// </summary>
        private void UpdateBranchPointName(string strBranchPointID, string strItemName)
        {
            string[] array = new string[512];
            int num = 0;
            this.sqlQuery = "SELECT * FROM  AMS_WFMinorItemTpl WHERE WFMajorItemID = '" + SqlText(strBranchPointID) + "'";
            this.recordSet = this.dbProvider.ExecuteDatareader(CommandType.Text, this.sqlQuery);
            try
            {
                while (this.recordSet.Read())
                {
                    array[num] = this.recordSet.GetValue(this.recordSet.GetOrdinal("NextItemID")).ToString();
                    num++;
                }
            }
            finally
            {
                if (this.recordSet != null)
                {
                    this.recordSet.Close();
                }
            }
            for (int i = 0; i < num; i++)
            {
                if (AMS_WORKFLOW.GetWFMajorItemType(array[i], this.dbProvider) == 1010)
                {
                    this.UpdateMergeLinkName(strBranchPointID, array[i], strItemName);
                }
            }
        }        
    }
}
