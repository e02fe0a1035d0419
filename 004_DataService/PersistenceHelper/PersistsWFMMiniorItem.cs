/*
 * Saves workflow template steps, held as WFMinorItemTpl records, to the database by creating,
 * updating and deleting them from a TemplateStep view model. Each public method copies the step's
 * type, URL, condition, e-mail template and SLA settings onto the record and persists it. It then
 * rewrites the dependent rows: the approval step row and its generated branching data element,
 * step roles, report-detail rows and integration API rows. Before any change, the template's
 * update time is reset and completed applications are told about it. After a successful save, live
 * applications get an "Add", "Update" or "Delete" through HandleAppItem. All work goes through the
 * shared dbProvider and is stamped with CurrentUser.PersonID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WFM.Data.ViewModels;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using System.Data;
using WFM.Data;
using static WFM.Data.WFMEnums;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using AdminStudio.Data;

namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Persists workflow minor items on top of PersistsTemplatePermission, which receives the same
    /// provider and user.
    /// </summary>
    public class PersistsWFMMiniorItem : PersistsTemplatePermission
    {
        /// <summary>
        /// The provider is kept here as well as in the base class, and every query and record load
        /// in this class goes through it.
        /// </summary>
        private DBProvider dbProvider;
        /// <summary>
        /// Only PersonID is read, to stamp the template update time in each Reset call.
        /// </summary>
        private WFM.Data.ViewModels.WFMUser CurrentUser;

        public PersistsWFMMiniorItem(DBProvider provider, WFM.Data.ViewModels.WFMUser currentUser)
            : base(provider, currentUser)
        {
            dbProvider = provider;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal, e.g.
        /// it's becomes it''s. A null value passes through as null and then formats as an empty
        /// literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Overwrites an existing minor item from templateStep, cleans up approval rows when the
        /// step type changes, and then refreshes roles, report details and integration parameters.
        /// Steps whose major item type is BaseLanguage_en skip the record save and all approval and
        /// application work. For those steps only roles and integration parameters are rewritten.
        /// </summary>
        public void UpdateMinorItem(TemplateStep templateStep)
        {
            if (templateStep.WFMajorItemType != WFMEnums.WFMajorItemType.BaseLanguage_en)
            {
                WFMinorItemTpl wfMinor = WFMinorItemTpl.get_Instance(dbProvider, templateStep.WFMinorItemID);
                // The old type, data-major link and description are captured before they are
                // overwritten, because the post-save cleanup compares against them.
                int OldMinorType = wfMinor.WFMinorItemType;
                string OldWFDataMajorItem = wfMinor.WFDataMajorItem;
                string OldMinorDesc = wfMinor.WFMinorItemDesc;

                // Runs before any field changes, so completed applications are handled even if the
                // later Update fails.
                UpdateTemplateChangesForCompletedApplications(templateStep);
                wfMinor.WFMinorItemDesc = templateStep.WFMinorItemDesc.Trim();
                wfMinor.WFMinorItemType = (int)templateStep.StepType;
                // URI steps store PopupFileNameURL, and every other step type stores CustomSiteUrl
                // in the same column.
                wfMinor.PopupFileNameURL = templateStep.StepType == WFMEnums.WFMinorStepType.URI ? templateStep.PopupFileNameURL : templateStep.CustomSiteUrl;
                // Popup size, Required and TimeSpentIncrement are forced to fixed values on every
                // save, whatever the record held before.
                wfMinor.PopupWindowHeight = 0;
                wfMinor.PopupWindowWidth =0;
                wfMinor.Required = 1;
                wfMinor.SortOrder = templateStep.SortOrder;
                wfMinor.TimeSpentIncrement = 0;
                wfMinor.LimitToAssingedUsers = templateStep.LimitToAssingedUsers;
                // A collected data group links its own data major item. Non-approval steps without
                // one get the zero GUID. Approval steps without one keep their current link, which
                // points at the generated approval tracker element.
                if (1 == templateStep.CollectDGForStep)
                {
                    wfMinor.WFDataMajorItem = templateStep.WFDataMajorItemId;
                }
                else if (templateStep.StepType != WFMEnums.WFMinorStepType.Approval)
                {
                    wfMinor.WFDataMajorItem = dbProvider.GetZeroGuid().ToString();
                }

                wfMinor.ConditionStatus = 0;
                // A condition counts as set only when the ID is non-null and not the Guid.Empty
                // text. Otherwise ConditionStatus stays 0.
                if (templateStep.ConditionItemID != null && templateStep.ConditionItemID != Guid.Empty.ToString())
                {
                    wfMinor.ConditionStatus = 1;
                    wfMinor.ConditionItemID = templateStep.ConditionItemID;
                    wfMinor.SelectionValue = string.IsNullOrEmpty(templateStep.SelectionText) ? string.Empty : templateStep.SelectionText;
                }
                else
                {
                    wfMinor.ConditionStatus = 0;
                    // The raw ID, null or Guid.Empty text, is copied here. The empty-GUID text is
                    // turned into null before saving.
                    wfMinor.ConditionItemID = templateStep.ConditionItemID;
                    wfMinor.SelectionValue = string.IsNullOrEmpty(templateStep.SelectionText) ? string.Empty : templateStep.SelectionText;
                }

                // E-mail settings are copied only when the step type is nonzero. The ?. operator
                // makes a template ID with no match in EmailTemplates yield a null name instead of
                // an exception.
                if (wfMinor.WFMinorItemType != 0)
                {

                    wfMinor.EmailStepComplete = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdInitialized)).FirstOrDefault()?.Text;
                    wfMinor.EmailRollback = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdRollback)).FirstOrDefault()?.Text;
                    wfMinor.EmailEdit = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdEdit)).FirstOrDefault()?.Text;
                    wfMinor.EmailStepCompleted = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdStepCompleted)).FirstOrDefault()?.Text;
                     // The template IDs are stored even when no display text was found for them.
                     wfMinor.EmailTemplateIdStepComplete = templateStep.EmailTemplateIdInitialized;
                     wfMinor.EmailTemplateIdRollback = templateStep.EmailTemplateIdRollback;
                     wfMinor.EmailTemplateIdEdit = templateStep.EmailTemplateIdEdit;
                     wfMinor.EmailTemplateIdStepCompleted = templateStep.EmailTemplateIdStepCompleted;
                }

                #region Edited Section for SLA
                // Normalises the flag, so any value other than 1 is stored as 0.
                if (templateStep.TrackforWFSLA == 1)
                {
                    wfMinor.TrackSLA = 1;
                }
                else
                {
                    wfMinor.TrackSLA = 0;
                }

                // When step SLA tracking is off, the due and risk periods are zeroed, so earlier
                // periods do not survive in the record.
                if (templateStep.TrackStepSLA == 1)
                {
                    wfMinor.TrackStepSLA = 1;
                    wfMinor.DuePeriod = templateStep.DuePeriod;
                    wfMinor.RiskPeriod = templateStep.RiskPeriod;

                }
                else
                {
                    wfMinor.TrackStepSLA = 0;
                    wfMinor.DuePeriod = 0;
                    wfMinor.RiskPeriod = 0;
                }
                #endregion
                // Turns Guid.Empty text from the no-condition branch into a database null.
                if (wfMinor.ConditionItemID == Guid.Empty.ToString())
                {
                    wfMinor.ConditionItemID = null;
                }

                // A failed save is only logged. The roles, integration and, for non-base-language
                // steps, application and report-detail updates after this block still run.
                if (!wfMinor.Update())
                {
                    WebTrace.Instance.LogError(string.Format("Could not update minor item {0} for major item {1}", templateStep.WFMinorItemDesc, templateStep.WFMajorItemID));
                }
                else
                {
                    // If the type of the minor has changed then clean up all of the associated tables 
                    // Test for usage of approvals 
                    if ((OldMinorType != (int)templateStep.StepType) && OldMinorType == (int)WFMEnums.WFMinorStepType.Approval)
                    {
                        // The step used to be an approval and no longer is, so its approval row is
                        // removed. The tracker element is removed through OldWFDataMajorItem,
                        // because WFDataMajorItem may already hold the zero GUID or a new data
                        // group.
                        AMS_ApprovalWFStep approval = AMS_ApprovalWFStep.GetInstanceByMinorItemID(dbProvider, templateStep.WFMinorItemID);
                        if (approval != null)
                        {
                            approval.Delete();
                        }

                        DataMajorItemTpl.DeleteSupportingApprovalDataElement(dbProvider, OldWFDataMajorItem);
                    }

                    // If the type of the minor is an approval 
                    if (wfMinor.WFMinorItemType == (int)WFMEnums.WFMinorStepType.Approval)
                    {
                        // This branch covers a step that is an approval after the save, whether it
                        // just became one or already was. An existing approval row means the
                        // generated tracker element only needs to follow a rename or a list
                        // change.
                        AMS_ApprovalWFStep approval = AMS_ApprovalWFStep.GetInstanceByMinorItemID(dbProvider, wfMinor.WFMinorItemID);
                        if (approval != null)
                        {
                            // The comparison uses the trimmed new description, so renaming
                            // "Review" to "Final Review" renames the element to "Approval Tracker
                            // - Final Review" and its field to "Approval Status - Final Review".
                            if(!OldMinorDesc.Equals(wfMinor.WFMinorItemDesc))
                            {
                                DataMajorItemTpl dataMajorItem = DataMajorItemTpl.get_Instance(dbProvider, wfMinor.WFDataMajorItem);
                                if (dataMajorItem != null)
                                {
                                    dataMajorItem.DataMajorItemName = string.Format("Approval Tracker - {0}", wfMinor.WFMinorItemDesc);
                                    dataMajorItem.Update();

                                    // Only the first data minor is renamed.
                                    // InsertDataElementForApprovalTask creates exactly one data
                                    // minor under each tracker element.
                                    IList dataMinors = DataMinorItemTpl.get_All_In_MajorItem(dbProvider, dataMajorItem.DataMajorItemID);
                                    if (dataMinors.Count > 0)
                                    {
                                        DataMinorItemTpl dataMinor = dataMinors[0] as DataMinorItemTpl;
                                        if (dataMinor != null)
                                        {
                                            dataMinor.DataMinorItemDesc = string.Format("Approval Status - {0}", wfMinor.WFMinorItemDesc);
                                            dataMinor.Update();
                                        }
                                    }
                                }
                            }

                            // The approval list is written only when it differs from the stored
                            // one, which avoids a needless update.
                            if((templateStep.ApprovalListId != approval.ApprovalTemplateID_))
                            {
                                approval.ApprovalTemplateID_ = templateStep.ApprovalListId;
                                approval.Update();
                            }
                        }
                        else
                        {
                            // Create a data element for use in branching 
                            InsertDataElementForApprovalTask(wfMinor, templateStep.TemplateID);

                            // No approval row exists, so the step has just become an approval. The
                            // tracker element is built first, and that call also relinks and
                            // re-saves wfMinor before the approval row is inserted.
                            approval = AMS_ApprovalWFStep.get_New(dbProvider);
                            approval.WFMinorItemID_ = wfMinor.WFMinorItemID;
                            approval.ApprovalTemplateID_ = templateStep.ApprovalListId;
                            approval.Insert();
                        }
                    }
                }
                // This runs even when the save failed, so applications receive an "Update" built
                // from whatever the database currently holds.
                UpdateTemplateChangesForApplicationItem("Update", templateStep.TemplateID, templateStep.WFMajorItemID, templateStep.WFMinorItemID);
                UpdateARReportTypesForMinorId(templateStep.WFMinorItemID,templateStep.SeletcedMinorItemDetails);
            }
            // Roles are refreshed for every step, base-language steps included.
            RefereshRolesForStep(templateStep.SelectedRolesForStep, templateStep.WFMajorItemID, templateStep.WFMinorItemID);

            // Clearing comes first: all integration rows for the major/minor pair are deleted,
            // then recreated from APIParamsJson. An empty JSON therefore leaves the step with no
            // integration rows.
            ClearWebApiParams(templateStep);
            CommitWebApiParams(templateStep);
        }


        /// <summary>
        /// Replaces the step's role rows with the JSON array in selectedRolesForStep. For example,
        /// ["r1","r2"] deletes the existing rows, then inserts two rows. A null or empty string
        /// only deletes. One AMS_WfMinorStepRoles object is reused, changing only RoleID between
        /// Insert calls. Each array element, duplicates included, triggers its own Insert.
        /// </summary>
        private void RefereshRolesForStep(string selectedRolesForStep, string WFMajorItemID, string WFMinorItemID)
        {
            AMS_WfMinorStepRoles wfMinorStepRole = new AMS_WfMinorStepRoles(dbProvider);
            if (!string.IsNullOrEmpty(selectedRolesForStep))
            {
                List<string> roles = JsonConvert.DeserializeObject<List<string>>(selectedRolesForStep);
                //DELETE Step Roles
                wfMinorStepRole.DeleteRoles(WFMinorItemID);

                // INSERT Step Roles
                foreach (string roleId in roles)
                {
                    wfMinorStepRole.WFMajorItemID = WFMajorItemID;
                    wfMinorStepRole.WFMinorItemID = WFMinorItemID;
                    wfMinorStepRole.RoleID = roleId;
                    wfMinorStepRole.Insert();
                }
            }
            else
            {
                wfMinorStepRole.DeleteRoles(WFMinorItemID);
            }
        }

        /// <summary>
        /// Deletes both the method link rows and their parameter rows for this major/minor pair.
        /// ExecuteScalar is used and its result is ignored.
        /// </summary>
        private void ClearWebApiParams(TemplateStep templateStep)
        {
            string DeleteQuery = string.Format("delete from AMS_ASINTEGRATIONMETHOD_DATAITEM  where WFMajorItemID = '{0}' and WFMinorItemID = '{1}'", EscapeSql(templateStep.WFMajorItemID), EscapeSql(templateStep.WFMinorItemID));
            dbProvider.ExecuteScalar(CommandType.Text, DeleteQuery);

            string DeleteQuery1 = string.Format("delete from AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS where WFMajorItemID ='{0}' and WFMinorItemID ='{1}'", EscapeSql(templateStep.WFMajorItemID), EscapeSql(templateStep.WFMinorItemID));
            dbProvider.ExecuteScalar(CommandType.Text, DeleteQuery1);
        }
        /// <summary>
        /// Adds one link row, with a fresh GUID key, between the step and its selected web API
        /// method, storing CustomSiteUrl as APIURL. Nothing is written when no method is selected.
        /// </summary>
        private void AssociateAPiMethodToElement(TemplateStep dmElmnt)
        {
            if (!string.IsNullOrEmpty(dmElmnt.SelectedApiMethodId))
            {
                string AssociateApimethod = string.Format("INSERT INTO dbo.AMS_ASINTEGRATIONMETHOD_DATAITEM  (IntegrationID,WFMajorItemID,WFMinorItemID, WebAPIId, APIURL)  VALUES('{0}','{1}','{2}','{3}','{4}')", Guid.NewGuid(), EscapeSql(dmElmnt.WFMajorItemID), EscapeSql(dmElmnt.WFMinorItemID), EscapeSql(dmElmnt.SelectedApiMethodId), EscapeSql(dmElmnt.CustomSiteUrl));
                dbProvider.ExecuteScalar(CommandType.Text, AssociateApimethod);
            }


        }

        /// <summary>
        /// Reads the DataType of the given data minor item and returns true for the four
        /// table-reference types. A null result, meaning no matching row, returns false.
        /// </summary>
        private bool IsMultivalueReference(string dataMiniorItemId)
        {
            bool IsMultivalueReference = false;
            string GetReferenceType = string.Format("select DataType from AMS_DataMinorItemTpl where DataMinorItemID ='{0}'", EscapeSql(dataMiniorItemId));
            object ObjType = dbProvider.ExecuteScalar(CommandType.Text, GetReferenceType);
            if (ObjType != null)
            {
                int dataType = 0;
                // The stored value is parsed from its text form before comparison with the enum
                // values. For example, a stored TABLE_REF_MULTI_CHECK code yields true.
                dataType = int.Parse(ObjType.ToString());
                switch (dataType)
                {
                    case (int)WFMEnums.DataType.TABLE_REF:
                    case (int)WFMEnums.DataType.TABLE_REF_MULTI_DIALOG:
                    case (int)WFMEnums.DataType.TABLE_REF_MULTI_LIST:
                    case (int)WFMEnums.DataType.TABLE_REF_MULTI_CHECK:
                        IsMultivalueReference = true;
                        break;
                    default:
                        break;

                }
            }
            return IsMultivalueReference;
        }

        /// <summary>
        /// Rebuilds the integration parameters from APIParamsJson, a JSON array of ASParams parsed
        /// with JavaScriptSerializer. Nothing happens for an empty string. Otherwise the method
        /// link row is written first, even if the array turns out empty.
        /// </summary>
        private void CommitWebApiParams(TemplateStep DataMiniotElement)
        {
            string insertQuery = string.Empty;
            if (!string.IsNullOrEmpty(DataMiniotElement.APIParamsJson))
            {
                AssociateAPiMethodToElement(DataMiniotElement);
                var jss = new JavaScriptSerializer();
                var ParamData = jss.Deserialize<IEnumerable<ASParams>>(DataMiniotElement.APIParamsJson);
                if (ParamData != null && ParamData.Any())
                {
                    foreach (var data in ParamData)
                    {
                       int  IsMultiVal = 0;
                        // Only non-constant parameters are checked, because their ParamValue is
                        // treated as a data minor item ID. Constant parameters keep
                        // MultivalueReference 0.
                        if (data.ParameterType != WFMEnums.AsWebApivalType.Constant)
                        {
                            IsMultiVal = IsMultivalueReference(data.ParamValue) == true ? 1 : 0;
                        }
                        int sortOrder = 0;
                        int paramType = (int)data.ParameterType;
                        // The index text serves twice: it becomes ParameterName and is parsed into
                        // ParameterIndex. Index 3 stores name '3' and index 3. Entries whose index
                        // text is empty are skipped.
                        string strNo = data.ParamIndex.ToString();
                        if (!string.IsNullOrEmpty(strNo))
                        {
                            sortOrder = int.Parse(strNo);
                            // MultivalueReference is written without quotes as the number 0 or 1.
                            // Every other value is quoted, with string values passed through
                            // EscapeSql.
                            insertQuery = string.Format("INSERT INTO [dbo].[AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS]  (ParamId, WFMajorItemID, WFMinorItemID, WebAPIId, ParameterName, ParameterIndex, parameterType, ParamValue,MultivalueReference) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})", Guid.NewGuid(), EscapeSql(DataMiniotElement.WFMajorItemID), EscapeSql(DataMiniotElement.WFMinorItemID), EscapeSql(DataMiniotElement.SelectedApiMethodId),
EscapeSql(strNo), sortOrder, paramType, EscapeSql(data.ParamValue), IsMultiVal);

                            dbProvider.ExecuteScalar(CommandType.Text, insertQuery);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Creates a new minor item from templateStep and returns the same TemplateStep, with
        /// WFMinorItemID and the e-mail display names filled in. Unlike the update path, the
        /// description is stored without trimming, and no old values exist to clean up.
        /// </summary>
        public TemplateStep InsertMinorItem(TemplateStep templateStep)
        {
            // Completed applications are handled before the insert is attempted.
            UpdateTemplateChangesForCompletedApplications(templateStep);
            WFMinorItemTpl wfMinor = new WFMinorItemTpl(dbProvider);
            wfMinor.WFMajorItemID = templateStep.WFMajorItemID;
            wfMinor.WFMinorItemDesc = templateStep.WFMinorItemDesc;
            wfMinor.WFMinorItemType = (int)templateStep.StepType;
            wfMinor.PopupFileNameURL = templateStep.StepType == WFMEnums.WFMinorStepType.URI ? templateStep.PopupFileNameURL : templateStep.CustomSiteUrl;
            wfMinor.PopupWindowHeight = 0;
            wfMinor.PopupWindowWidth = 0;
            wfMinor.Required = 1;
            wfMinor.SortOrder = templateStep.SortOrder;
            wfMinor.TimeSpentIncrement = 0;
            wfMinor.SelectionValue = string.Empty;
            wfMinor.ConditionStatus = 0;
            wfMinor.LimitToAssingedUsers = templateStep.LimitToAssingedUsers;
            if (1 == templateStep.CollectDGForStep)
            {
                wfMinor.WFDataMajorItem = templateStep.WFDataMajorItemId;
            }
            else if (templateStep.StepType != WFMEnums.WFMinorStepType.Approval) // Let the WF approval insert create the WFDataMajorItem
            {
                wfMinor.WFDataMajorItem = dbProvider.GetZeroGuid().ToString();

            }

            // No else branch is needed, because ConditionStatus 0 and an empty SelectionValue were
            // set just above.
            if (templateStep.ConditionItemID != null && templateStep.ConditionItemID != Guid.Empty.ToString())
            {
                wfMinor.ConditionStatus = 1;
                wfMinor.ConditionItemID = templateStep.ConditionItemID;
                wfMinor.SelectionValue = string.IsNullOrEmpty(templateStep.SelectionText) ? string.Empty : templateStep.SelectionText;
            }

            // Unlike the update path, each e-mail kind is copied only when its template ID has
            // length > 0. The matched Text is written both back onto templateStep and onto
            // wfMinor.
            if (wfMinor.WFMinorItemType != 0)
            {
                if (templateStep.EmailTemplateIdInitialized.Length > 0)
                {
                    templateStep.EmailStepCompleted = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdInitialized)).FirstOrDefault().Text;
                    wfMinor.EmailStepComplete = templateStep.EmailStepCompleted;
                    wfMinor.EmailTemplateIdStepComplete = templateStep.EmailTemplateIdInitialized;
                }
                if (templateStep.EmailTemplateIdRollback.Length > 0)
                {
                    templateStep.EmailRollback = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdRollback)).FirstOrDefault().Text;
                    wfMinor.EmailRollback = templateStep.EmailRollback;
                    wfMinor.EmailTemplateIdRollback = templateStep.EmailTemplateIdRollback;
                }
                if (templateStep.EmailTemplateIdEdit.Length > 0)
                {
                    templateStep.EmailEdit = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdEdit)).FirstOrDefault().Text;
                    wfMinor.EmailEdit = templateStep.EmailEdit;
                    wfMinor.EmailTemplateIdEdit = templateStep.EmailTemplateIdEdit;
                }
                if (templateStep.EmailTemplateIdStepCompleted.Length > 0)
                {
                    templateStep.EmailStepCompleted = templateStep.EmailTemplates.Where(m => m.Value.Equals(templateStep.EmailTemplateIdStepCompleted)).FirstOrDefault().Text;
                    wfMinor.EmailStepCompleted = templateStep.EmailStepCompleted;
                    wfMinor.EmailTemplateIdStepCompleted = templateStep.EmailTemplateIdStepCompleted;
                }
            }
            #region Edited Section for SLA
            if (templateStep.TrackforWFSLA == 1)
            {
                wfMinor.TrackSLA = 1;
            }
            else
            {
                wfMinor.TrackSLA = 0;
            }

            if (templateStep.TrackStepSLA == 1)
            {
                wfMinor.TrackStepSLA = 1;
                wfMinor.DuePeriod = templateStep.DuePeriod;
                wfMinor.RiskPeriod = templateStep.RiskPeriod;

            }
            else
            {
                wfMinor.TrackStepSLA = 0;
                wfMinor.DuePeriod = 0;
                wfMinor.RiskPeriod = 0;
            }
            #endregion
            // wfMinor.WFMinorItemID is read only after this insert succeeds. Approval setup, the
            // roles refresh and the application notice all need it.
            if (!wfMinor.InsertMinorItem())
            {
                WebTrace.Instance.LogError(string.Format("Could not insert a new minor item {0} for major item {1}", templateStep.WFMinorItemDesc, templateStep.WFMajorItemID));
            }
            else
            {
                // A new approval step gets its tracker data element and then its approval row. The
                // data element call also saves the new WFDataMajorItem link on wfMinor.
                if (wfMinor.WFMinorItemType == (int)WFMEnums.WFMinorStepType.Approval)
                {
                    // Create a data element for use in branching 
                    InsertDataElementForApprovalTask(wfMinor, templateStep.TemplateID);

                    AMS_ApprovalWFStep approval = AMS_ApprovalWFStep.get_New(dbProvider);
                    approval.WFMinorItemID_ = wfMinor.WFMinorItemID;
                    approval.ApprovalTemplateID_ = templateStep.ApprovalListId;
                    approval.Insert();
                }
                // The new ID is copied onto templateStep before roles, application notices and
                // report details, all of which key on it.
                templateStep.WFMinorItemID = wfMinor.WFMinorItemID;
                RefereshRolesForStep(templateStep.SelectedRolesForStep, templateStep.WFMajorItemID, templateStep.WFMinorItemID);
                UpdateTemplateChangesForApplicationItem("Add", templateStep.TemplateID, templateStep.WFMajorItemID, templateStep.WFMinorItemID);
                
                UpdateARReportTypesForMinorId(templateStep.WFMinorItemID, templateStep.SeletcedMinorItemDetails);

            }
            // Integration parameters are rewritten whether or not the insert succeeded, using
            // whatever WFMinorItemID templateStep carries at this point.
            ClearWebApiParams(templateStep);
            CommitWebApiParams(templateStep);
            return templateStep;
        }

        /// <summary>
        /// Removes a minor item and its dependent rows in order. First completed applications are
        /// handled. Next come the approval rows and tracker element for approval steps, and the
        /// detail rows for structured-data and repository steps. Last the record itself is deleted,
        /// and on success its template role rows are removed and applications are told.
        /// </summary>
        public void DeleteMiniorItem(TemplateStep templateStep)
        {
            UpdateTemplateChangesForCompletedApplications(templateStep);
            WFMinorItemTpl wfMinor = WFMinorItemTpl.get_Instance(dbProvider, templateStep.WFMinorItemID);
            // The step type is read from the stored record, not from templateStep, so cleanup
            // follows what is actually saved.
            if (wfMinor.WFMinorItemType == (int)WFMEnums.WFMinorStepType.Approval)
            {
                AMS_ApprovalWFStep approval = AMS_ApprovalWFStep.GetInstanceByMinorItemID(dbProvider, wfMinor.WFMinorItemID);
                if(approval != null)
                {
                    approval.Delete();
                }

                DataMajorItemTpl.DeleteSupportingApprovalDataElement(dbProvider, wfMinor.WFDataMajorItem);
            }

            // Detail rows are cleared here only for structured_Data and Repository steps, the two
            // types whose details are removed before the record is deleted.
            if (wfMinor.WFMinorItemType == (int)WFMEnums.WFMinorStepType.structured_Data || wfMinor.WFMinorItemType == (int)WFMEnums.WFMinorStepType.Repository)
            {
                string deleteQuery = "Delete from AMS_WFMinorItemDetails where WFMinorItemID='{0}'";
                deleteQuery = string.Format(deleteQuery, EscapeSql(wfMinor.WFMinorItemID));
                dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, deleteQuery);
            }
            if (!wfMinor.DeleteMinorItem())
            {
                WebTrace.Instance.LogError(string.Format("Could not delete the minor item {0} for major id {1}", templateStep.WFMinorItemDesc, templateStep.WFMajorItemID));
            }
            else
            {
                // Remove any role level secuitry for the minor item
                string query = "DELETE FROM AMS_TemplateRole WHERE ItemID = '" + EscapeSql(wfMinor.WFMinorItemID) + "'";
                // Role-level security rows are keyed by the item ID alone.
                this.dbProvider.ExecuteNonQuery(CommandType.Text, query);

                // The template's update time is reset again after the delete. The application
                // notice is built from IDs in templateStep, without reloading the minor item that
                // was just deleted.
                Template template = Template.get_Instance(dbProvider, templateStep.TemplateID);
                AMSWebApplication.AMS_TEMPLATE.ResetTemplateUpdateTime(template.TemplateID, dbProvider, CurrentUser.PersonID);
                if (template.ApplicationCount > 0)
                {
                    WFMajorItemTpl majorItem = WFMajorItemTpl.get_Instance(dbProvider, templateStep.WFMajorItemID);
                    AMSWebApplication.AMS_APP.HandleAppItem(new AMSWebApplication.TemplateItemInfo() { strTemplateID = template.TemplateID,
                        strTemplateName = template.TemplateName, strMajorItemID = majorItem.WFMajorItemID, strMinorItemID = templateStep.WFMinorItemID, nDataWFType = 2, nMajorMinorType = 2 }, dbProvider, "Delete");
                }
            }
        }

        /// <summary>
        /// Loads the template fresh, resets its update time for CurrentUser, and calls
        /// HandleCompletedApp with an empty operation only when the template has completed
        /// applications.
        /// </summary>
        private void UpdateTemplateChangesForCompletedApplications(TemplateStep templateStep)
        {
            Template template = Template.get_Instance(dbProvider, templateStep.TemplateID);
            AMSWebApplication.AMS_TEMPLATE.ResetTemplateUpdateTime(template.TemplateID, dbProvider, CurrentUser.PersonID);
            if (template.CompletedApplicationCount > 0)
            {
                AMSWebApplication.AMS_APP.HandleCompletedApp(new AMSWebApplication.TemplateItemInfo() { strTemplateID = template.TemplateID, strTemplateName = template.TemplateName }, dbProvider, "",CurrentUser.PersonID);
            }
        }

        /// <summary>
        /// Builds a data element that exposes an approval step's outcome for branching. It holds
        /// one data major item with one list-style data minor offering "Approved" and "Rejected",
        /// plus a Condition with two options carrying the same texts. Each insert supplies the ID
        /// that the next row references, so the order of these blocks matters. wfMinor is relinked
        /// to the new data major item and saved.
        /// </summary>
        private void InsertDataElementForApprovalTask(WFMinorItemTpl wfMinor, string TemplateID)
        {
            DataMajorItemTpl dataMajorItem = new DataMajorItemTpl(dbProvider);
            dataMajorItem.TemplateID = TemplateID;
            dataMajorItem.DataMajorItemName = string.Format("Approval Tracker - {0}", wfMinor.WFMinorItemDesc);
            dataMajorItem.DataMajorItemSampleFileURL = "TemplateDocs";
            dataMajorItem.DataMajorItemType = 10;
            dataMajorItem.DataMinorCnt = 1;
            // The sort value is taken before the insert, so the new element sorts after the
            // template's existing data major items.
            dataMajorItem.SortOrder = dataMajorItem.NextSortValue(TemplateID);
            dataMajorItem.ConditionStatus = 0;
            dataMajorItem.ConditionItemID = null;
            dataMajorItem.SelectionValue = "";
            dataMajorItem.UsedByWF = 1;
            dataMajorItem.InsertMajorItem();

            // This is a second save of wfMinor, which callers have already persisted. It stores
            // the link to the tracker element just created.
            wfMinor.WFDataMajorItem = dataMajorItem.DataMajorItemID;
            wfMinor.Update();

            DataMinorItemTpl dataMinorItem = new DataMinorItemTpl(dbProvider);
            dataMinorItem.DataMajorItemID = dataMajorItem.DataMajorItemID;
            dataMinorItem.DataMinorItemDesc = string.Format("Approval Status - {0}", wfMinor.WFMinorItemDesc);
            dataMinorItem.DataType = 3;
            dataMinorItem.Required = 0;
            // The sort value is scoped to the new data major item, which holds no other minors
            // yet.
            dataMinorItem.SortOrder = dataMinorItem.NextSortValue(dataMajorItem.DataMajorItemID);
            dataMinorItem.IsCondition = 1;
            dataMinorItem.ConditionStatus = 0;
            dataMinorItem.ConditionItemID = null;
            dataMinorItem.SelectionValue = "";
            dataMinorItem.Validate = 0;
            dataMinorItem.ValidationExpression = null;
            dataMinorItem.InputFileName = null;
            dataMinorItem.ColumnValueName = null;
            dataMinorItem.HelpText = "Used by approval process to allow branching depending on the approval status";
            dataMinorItem.Validation = null;
            dataMinorItem.InsertMinorItem();

            DataMinorItemTextTpl listOption = new DataMinorItemTextTpl(dbProvider); // Approved
            listOption.DataMinorItemID = dataMinorItem.DataMinorItemID;
            listOption.MinorItemText = "Approved";
            // The list options use sort orders 10 and 20, so Approved is listed before Rejected.
            // Neither option is the default.
            listOption.SortOrder = 10;
            listOption.DefaultItem = "0";
            listOption.Insert();

            DataMinorItemTextTpl listOption2 = new DataMinorItemTextTpl(dbProvider); // Rejected
            listOption2.DataMinorItemID = dataMinorItem.DataMinorItemID;
            listOption2.MinorItemText = "Rejected";
            listOption2.SortOrder = 20;
            listOption2.DefaultItem = "0";
            listOption2.Insert();

            // The condition ties the template to the new data minor. For a step named Manager
            // Review, its ItemName becomes "Approval Tracker - Manager Review - Approval Status -
            // Manager Review".
            Condition condition = new Condition(dbProvider);  // Branch rule 
            condition.TemplateID = TemplateID;
            condition.DataOrWF = 1;
            condition.MajorItemID = dataMajorItem.DataMajorItemID;
            condition.MajorSortOrder = dataMajorItem.SortOrder;
            condition.MinorItemID = dataMinorItem.DataMinorItemID;
            condition.MinorSortOrder = dataMinorItem.SortOrder;
            condition.ItemName = string.Format("{0} - {1}", dataMajorItem.DataMajorItemName, dataMinorItem.DataMinorItemDesc);
            condition.Insert();

            // The condition options repeat the list option texts in the same order, with nIndex 1
            // for Approved and 2 for Rejected.
            ConditionOption conditionOption = ConditionOption.get_New(dbProvider);
            conditionOption.ConditionID = condition.ConditionID;
            conditionOption.nIndex = 1;
            conditionOption.OptionContent = "Approved";
            conditionOption.Insert();

            ConditionOption conditionOption2 = ConditionOption.get_New(dbProvider);
            conditionOption2.ConditionID = condition.ConditionID;
            conditionOption2.nIndex = 2;
            conditionOption2.OptionContent = "Rejected";
            conditionOption2.Insert();
        }

        /// <summary>
        /// Resets the template update time. When the template has applications, it reloads the
        /// major and minor items so HandleAppItem receives their names, sort order and data-major
        /// link along with the given operation.
        /// </summary>
        private void UpdateTemplateChangesForApplicationItem(string operation, string TemplateID, string MajorID, string MinorID)
        {
            Template template = Template.get_Instance(dbProvider, TemplateID);
            AMSWebApplication.AMS_TEMPLATE.ResetTemplateUpdateTime(template.TemplateID, dbProvider, CurrentUser.PersonID);
            if (template.ApplicationCount > 0)
            {
                WFMajorItemTpl majorItem = WFMajorItemTpl.get_Instance(dbProvider, MajorID);
                WFMinorItemTpl minorItem = WFMinorItemTpl.get_Instance(dbProvider, MinorID);
                AMSWebApplication.AMS_APP.HandleAppItem(new AMSWebApplication.TemplateItemInfo() { strTemplateID = template.TemplateID, strTemplateName = template.TemplateName, strMajorItemID = majorItem.WFMajorItemID, strMinorItemID = minorItem.WFMinorItemID, nDataWFType = 2, nMajorMinorType = 2, strMajorItemName = majorItem.WFMajorItemName, strMinorItemName = minorItem.WFMinorItemDesc, nSortOrder = minorItem.SortOrder, strWFDataMajorItem = minorItem.WFDataMajorItem }, dbProvider, operation);
            }
        }


        /// <summary>
        /// Replaces every report-detail row of the minor item with one row per comma-separated
        /// value. For example, "A,B" deletes all existing rows and inserts two. "A,,B" inserts
        /// three, one of them empty, and values are stored untrimmed. A null or empty string leaves
        /// the item with no rows.
        /// </summary>
        private void UpdateARReportTypesForMinorId(string minorId, string selectedDetails)
        {

            string deleteQuery = "Delete from AMS_WFMinorItemDetails where WFMinorItemID='{0}'";
            deleteQuery = string.Format(deleteQuery, EscapeSql(minorId));
            dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, deleteQuery);

            if (!string.IsNullOrEmpty(selectedDetails) && selectedDetails.Length>0)
            {
                var selectedDetailsIds = selectedDetails.Split(',').Select(item => item);
                foreach (var item in selectedDetailsIds)
                {
                    // Each row gets a fresh GUID key. The value and minor ID are escaped before
                    // being placed in the quoted literals.
                    string insertQuery = "Insert Into AMS_WFMinorItemDetails([WFMinorDetailId],[WFDetailValue],[WFMinorItemID]) Values('{0}','{1}','{2}')";
                    insertQuery = string.Format(insertQuery, Guid.NewGuid(), EscapeSql(item), EscapeSql(minorId));
                    dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, insertQuery);
                }
            }
        }
    }
}
