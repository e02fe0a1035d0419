/*
 * Builds the view models a template designer edits: data groups and data elements, workflow steps
 * with settings that depend on the step type, condition branch options, web service methods and
 * their parameters, and role and person permission grids. Most methods format a SQL string, pass
 * ids through EscapeSqlLiteral or EscapeSqlValue, and read rows with GetGridResults or
 * ExecuteScalar on the shared dbProvider. CurrentUser supplies the company that filters roles.
 * Public readers take a ModelAction or an id, load stored values for an existing record or
 * defaults for a new one, then add sort orders, permissions and conditions.
 */
using AdminStudio.Data;
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Reporting.Definition.Reader;
using AMSBusinessLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using WFM.Data;
using WFM.Data.ViewModels;
using WFMEnums = WFM.Data.WFMEnums;

namespace WFM.DataService
{
    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {
        /// <summary>
        /// Builds the data group model for the add or edit form. For Add, itemID is the template
        /// id. For Update, itemID is the data group's own id and the record is loaded from
        /// DataMajorItemTpl. Both paths then fill ADSI type filtering, permissions, condition
        /// options and the selected item type, in that order.
        /// </summary>
        public TemplateDataMajorItem GetTemplateDataGroup(string itemID, WFMEnums.ModelAction actionType)
        {
            // These defaults serve the Add path. On Update the variable is replaced by the object
            // GetDataGroupFromNativeObject returns, so the SortOrder, IsFirstGroup and
            // InitialCollectionCount set here do not carry over.
            TemplateDataMajorItem aSDataGroupinfo = new TemplateDataMajorItem()
            {
                TemplateID = itemID,
                SortOrder = GetNextSortOrder(WFMEnums.TemplateObjectType.Template, itemID)
            };

            // GetNextSortOrder returns the stored scalar plus 10. A result of exactly 10 therefore
            // means the scalar was 0, and the new group is flagged as the first one.
            if (aSDataGroupinfo.SortOrder == 10)
            {
                aSDataGroupinfo.IsFirstGroup = 1;
            }
            else
            {
                aSDataGroupinfo.IsFirstGroup = 0;
            }
            // A new group starts with a collection count of 2. On Update this value is replaced
            // further down by the count read through InitialCollectionCount for the template.
            aSDataGroupinfo.InitialCollectionCount = 2;
            aSDataGroupinfo.TemplateInUse = false;

            // Only Update loads the stored group. Any other ModelAction value takes the Add
            // branch, which uses the empty GUID as the group id.
            if (actionType == WFMEnums.ModelAction.Update)
            {
                DataMajorItemTpl dataProperty = DataMajorItemTpl.get_Instance(dbProvider, itemID);
                // The mapped model replaces the Add defaults completely. Every flag below that
                // must hold for an existing group is set again after this line.
                aSDataGroupinfo = GetDataGroupFromNativeObject(dataProperty);

                aSDataGroupinfo.IsSytemTemplate = IsSystemTemplate(dataProperty.TemplateID);
                // "D" selects the data group branch of GetObjectSortOrders. It returns the sort
                // orders of the template's other data groups as a comma list, with this group
                // excluded.
                aSDataGroupinfo.SortOrders = GetObjectSortOrders(dataProperty.TemplateID, dataProperty.DataMajorItemID, "",
                    "D");

                // The template counts as in use only when it has both projects and applications.
                // If either count is zero, TemplateInUse keeps the false it was given earlier.
                AMSBusinessLayer.Template aSTemplate = GetTemplateStatus(aSDataGroupinfo.TemplateID);
                if (aSTemplate.ProjectCount > 0 && aSTemplate.ApplicationCount > 0)
                {
                    aSDataGroupinfo.TemplateInUse = true;
                }

                aSDataGroupinfo.InitialCollectionCount = AdminStudio.Data.RelationalObjects.DataMajorItemTpl.InitialCollectionCount(dbProvider, aSDataGroupinfo.TemplateID);
            }
            else
            {
                // A new group has no id yet, so the empty GUID stands in. Because of that, the
                // sort order query excludes nothing and lists every existing group of the
                // template.
                aSDataGroupinfo.DataMajorItemID = Guid.Empty.ToString();
                aSDataGroupinfo.SortOrders = GetObjectSortOrders(itemID, aSDataGroupinfo.DataMajorItemID, "",
                    "D");
            }

            // When the type count query finds a match for this template and itemID, the ADSI entry
            // is taken out of the ItemType dropdown. The entry is found by comparing its Value
            // with the name of the ADSI enum member.
            if (IsASTypeExists(dbProvider, aSDataGroupinfo.TemplateID, itemID, sqlGetASTypeCountForDataGroup))
            {
                aSDataGroupinfo.ItemType.Remove(aSDataGroupinfo.ItemType.Where(m => m.Value.Equals(WFMEnums.TemplateDataGroupType.ADSI.ToString())).FirstOrDefault());
            }

            // Group permissions are loaded with the empty GUID as the parent id. The second half
            // of the permission query therefore joins stored rows for that parent rather than for
            // a real phase.
            aSDataGroupinfo.DataGroupPermissions = GetObjectDataPermissions(aSDataGroupinfo.DataMajorItemID, aSDataGroupinfo.TemplateID, Guid.Empty.ToString(),
                CurrentUser.CompanyId);

            // GetTemplateCondition inserts EmptyKey at index 0, so Conditions always holds at
            // least one entry. When no ConditionItemID is stored, the default options are read for
            // the first entry, which is that placeholder.
            aSDataGroupinfo.Conditions = GetTemplateCondition(aSDataGroupinfo.TemplateID, null);
            if (aSDataGroupinfo.Conditions.Any())
            {
                // For a stored condition, the pipe-separated SelectionValue marks the matching
                // options as selected. Their values become the multi-select list, and the raw
                // SelectionValue is kept as OptionValue.
                if (!string.IsNullOrEmpty(aSDataGroupinfo.ConditionItemID))
                {
                    aSDataGroupinfo.ConditionOptions.BranchToList = GetConditonOptions(aSDataGroupinfo.ConditionItemID);
                    aSDataGroupinfo.ConditionOptions.MultiSelectList = GetSelectdList(aSDataGroupinfo.SelectionValue, aSDataGroupinfo.ConditionOptions.BranchToList);
                    aSDataGroupinfo.ConditionOptions.OptionValue = aSDataGroupinfo.SelectionValue;
                }
                else
                {
                    // With no stored condition, the first option returned for the first Conditions
                    // entry is pre-selected and its value is used as OptionValue. An empty option
                    // list leaves OptionValue unset.
                    aSDataGroupinfo.ConditionOptions.BranchToList = GetConditonOptions((aSDataGroupinfo.Conditions.FirstOrDefault().Value));
                    if (aSDataGroupinfo.ConditionOptions.BranchToList.Any())
                    {
                        aSDataGroupinfo.ConditionOptions.BranchToList.FirstOrDefault().Selected = true;
                        aSDataGroupinfo.ConditionOptions.OptionValue = aSDataGroupinfo.ConditionOptions.BranchToList.FirstOrDefault().Value;
                    }
                }
            }

            // The item type dropdown is matched by the string form of DataMajorItemType. Every
            // entry whose Value equals that string is marked selected. If no entry matches,
            // nothing is selected.
            string strType = Convert.ToString(aSDataGroupinfo.DataMajorItemType);
            foreach (SelectListItem item in aSDataGroupinfo.ItemType)
            {
                if (item.Value == strType)
                {
                    item.Selected = true;
                }
            }


            return aSDataGroupinfo;
        }

        /// <summary>
        /// Runs a caller-supplied count query whose {0} and {1} placeholders receive the escaped
        /// template id and item id. It returns true only when the scalar converts to an integer
        /// greater than zero. A null scalar converts to 0 and gives false.
        /// </summary>
        private bool IsASTypeExists(DBProvider dbProvider, string templateID, string dataMajotItemId, string sqlQuery)
        {
            bool isCountExists = false;
            string sqlcnt = string.Format(sqlQuery, EscapeSqlLiteral(templateID), EscapeSqlLiteral(dataMajotItemId));
            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sqlcnt)) > 0)
            {
                isCountExists = true;
            }
            return isCountExists;
        }

        /// <summary>
        /// Builds the data element model. For Update, dataelemtnId is the element's own id. For
        /// Add, dataelemtnId is the id of the parent data group. The rest of the method then layers
        /// permissions, content, validation, conditions and child template flags onto the model.
        /// </summary>
        public TemplateDataMiniorItem GetTemplateDataElement(string dataelemtnId, string templateId, WFMEnums.ModelAction actionType)
        {
            TemplateDataMiniorItem aSDataElenetInfo = null;

            // Update loads the stored element and asks for the parent group's DataMajorItemType.
            // It also evaluates system template status and the in-use rule, which needs a project
            // count and an application count both above zero.
            if (actionType == WFMEnums.ModelAction.Update)
            {
                DataMinorItemTpl dataElementProp = DataMinorItemTpl.get_Instance(dbProvider, dataelemtnId);
                aSDataElenetInfo = GetDataElementFromDBObject(dataElementProp);
                aSDataElenetInfo.ParentDataType = GetParentDataType(dataElementProp.DataMajorItemID);
                aSDataElenetInfo.IsSytemTemplate = IsSystemTemplate(templateId);
                aSDataElenetInfo.SortOrders = GetObjectSortOrders(templateId, aSDataElenetInfo.DataMajorItemID,
                    aSDataElenetInfo.DataMinorItemID, "E");
                AMSBusinessLayer.Template aSTemplate = GetTemplateStatus(templateId);
                if (aSTemplate.ProjectCount > 0 && aSTemplate.ApplicationCount > 0)
                {
                    aSDataElenetInfo.TemplateInUse = true;
                }
            }
            else
            {
                // A new element defaults to Required = 1 and Short_Text, and uses the empty GUID
                // as its id. Its sort order comes from GetNextSortOrder, scoped to the parent
                // group id.
                aSDataElenetInfo = new TemplateDataMiniorItem();
                aSDataElenetInfo.DataMajorItemID = dataelemtnId;
                aSDataElenetInfo.TemplateID = templateId;
                aSDataElenetInfo.DataMinorItemID = Guid.Empty.ToString();
                aSDataElenetInfo.Required = 1;
                aSDataElenetInfo.SortOrder = GetNextSortOrder(WFMEnums.TemplateObjectType.TemplateData, aSDataElenetInfo.DataMajorItemID);
                aSDataElenetInfo.SortOrders = GetObjectSortOrders(templateId, aSDataElenetInfo.DataMajorItemID,
                    aSDataElenetInfo.DataMinorItemID, "E");
                aSDataElenetInfo.DataType = WFMEnums.TemplateElementType.Short_Text;
            }

            // The element's permissions use the parent data group as the comparison parent. This
            // lets the query's second half show inherited permissions for roles that have no row
            // on the element itself.
            aSDataElenetInfo.DateElementPermissions = GetObjectDataPermissions(aSDataElenetInfo.DataMinorItemID, templateId,
            aSDataElenetInfo.DataMajorItemID, CurrentUser.CompanyId);
            // GetParamsForDataElement copies the element fields into a DataElementParams.
            // TemplateId is then set from the templateId argument, so the caller's value wins over
            // whatever the model holds.
            DataElementParams dataElenetDetails = GetParamsForDataElement(aSDataElenetInfo);
            dataElenetDetails.TemplateId = templateId;
            aSDataElenetInfo.DataElementContent = GetDataElementContent(dataElenetDetails);

            // For ADSI person and group elements, the stored column name and selection text are
            // copied into the content model as the AS property value and the property id.
            if (aSDataElenetInfo.DataType == WFMEnums.TemplateElementType.ADSI_Person || aSDataElenetInfo.DataType == WFMEnums.TemplateElementType.ADSI_Group)
            {
                aSDataElenetInfo.DataElementContent.AsPropertyValue = aSDataElenetInfo.ColumnValueName;
                aSDataElenetInfo.DataElementContent.ASPropertiesId = aSDataElenetInfo.SelectionText;
            }

            aSDataElenetInfo.DataElementContent.IsCondition = aSDataElenetInfo.IsCondition;

            // Validation details are looked up only when a validation id is stored. With no id,
            // ValidationDetails and Validation on the content stay at whatever
            // GetDataElementContent produced.
            if (!string.IsNullOrEmpty(aSDataElenetInfo.Validation))
            {
                aSDataElenetInfo.DataElementContent.ValidationDetails = GetDataElementValidationDetails(aSDataElenetInfo.Validation);
                aSDataElenetInfo.DataElementContent.Validation = aSDataElenetInfo.Validation;
            }

            // The element's own id is passed so that the condition list leaves out the element
            // itself. For a new element the id is the empty GUID, so nothing is left out.
            aSDataElenetInfo.Conditions = GetTemplateCondition(templateId, aSDataElenetInfo.DataMinorItemID);
            if (!string.IsNullOrEmpty(aSDataElenetInfo.ConditionItemID))
            {
                aSDataElenetInfo.ConditionOptions.BranchToList = GetConditonOptions(aSDataElenetInfo.ConditionItemID);
                aSDataElenetInfo.ConditionOptions.MultiSelectList = GetSelectdList(aSDataElenetInfo.SelectionText, aSDataElenetInfo.ConditionOptions.BranchToList);
            }
            else
            {
                // Unlike the group path, this branch has no Any() guard. It relies on the EmptyKey
                // entry that GetTemplateCondition always inserts first, and pre-selects the first
                // option returned for that entry.
                aSDataElenetInfo.ConditionOptions.BranchToList = GetConditonOptions(aSDataElenetInfo.Conditions.FirstOrDefault().Value);
                if (aSDataElenetInfo.ConditionOptions.BranchToList.Any())
                {
                    aSDataElenetInfo.ConditionOptions.BranchToList.FirstOrDefault().Selected = true;
                }
            }

            // IsCopiedElement is false by default and is evaluated only for child templates,
            // through IsNewElement on the element's internal description.
            aSDataElenetInfo.HasChildTemplates = GetChildTemplateInfo(templateId);
            aSDataElenetInfo.IsChildTemplate = IsChildTemplate(templateId);
            aSDataElenetInfo.IsCopiedElement = false;
            if (aSDataElenetInfo.IsChildTemplate)
            {
                aSDataElenetInfo.IsCopiedElement = IsNewElement(aSDataElenetInfo.DataMinorItemInternalDesc);
            }
            return aSDataElenetInfo;
        }

        /// <summary>
        /// Counts elements that have this internal description in a template and also appear, by
        /// the same internal description, in the template that template was copied from
        /// (CopiedTemplateID). It returns true when at least one such pair exists. The (int) cast
        /// needs ExecuteScalar to return a boxed Int32.
        /// </summary>
        private bool IsNewElement(string DataElementInterNalName)
        {
            // The joins go from the element to its group and its template, then to the source
            // template, its groups and its elements. The match is on DataMinorItemInternalDesc
            // only, not on id.
            string sqlDataelementCheck = string.Format("select count(*)from AMS_DataMinorItemTpl cdmn" +
                " inner join AMS_DataMajorItemTpl cdmj on cdmj.DataMajorItemID = cdmn.DataMajorItemID " +
                "inner join AMS_Templates ctmp on ctmp.TemplateID = cdmj.TemplateID " +
                "inner join AMS_Templates orgtmp on orgtmp.TemplateID = ctmp.CopiedTemplateID " +
                "inner join AMS_DataMajorItemTpl orgdmj on orgdmj.TemplateID = orgtmp.TemplateID  " +
                "inner join AMS_DataMinorItemTpl orgdmn on orgdmn.DataMajorItemID = orgdmj.DataMajorItemID" +
                " and cdmn.DataMinorItemInternalDesc = orgdmn.DataMinorItemInternalDesc where cdmn.DataMinorItemInternalDesc = '{0}'",
                EscapeSqlLiteral(DataElementInterNalName));

            int newEleExists = (int)dbProvider.ExecuteScalar(CommandType.Text, sqlDataelementCheck);

            if (newEleExists > 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. A null input returns null, and string.Format then renders it as
        /// empty text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns true when the sqlChildTemplateInfo count for this template is above zero. The
        /// direct (int) cast means the query must produce an Int32 scalar.
        /// </summary>
        private bool GetChildTemplateInfo(string templateId)
        {
            if ((int)dbProvider.ExecuteScalar(CommandType.Text, string.Format(sqlChildTemplateInfo, EscapeSqlLiteral(templateId))) > 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Same count-greater-than-zero pattern as above, using sqlIsChildTemplate. The result
        /// decides whether GetTemplateDataElement checks for copied elements.
        /// </summary>
        private bool IsChildTemplate(string templateID)
        {
            if ((int)dbProvider.ExecuteScalar(CommandType.Text, string.Format(sqlIsChildTemplate, EscapeSqlLiteral(templateID))) > 0)
            {
                return true;
            }
            else return false;
        }


        /// <summary>
        /// Splits selectionValue on '|' and, for each piece, finds the first list item whose Text
        /// is equal to it. Each match is marked Selected, which changes the caller's items, and its
        /// Value is collected. For example, "Yes|No" against items Yes=1 and No=2 returns
        /// ["1","2"]. An empty or null selection returns an empty list.
        /// </summary>
        private IEnumerable<string> GetSelectdList(string selectionValue, IEnumerable<SelectListItem> selectionList)
        {
            string[] arr = null;
            List<string> retList = new List<string>();
            if (!string.IsNullOrEmpty(selectionValue))
            {
                arr = selectionValue.Split('|');
            }

            if (!string.IsNullOrEmpty(selectionValue))
            {
                foreach (string selText in arr)
                {
                    SelectListItem result = selectionList.Where(m => m.Text.Equals(selText)).FirstOrDefault();
                    if (result != null)
                    {
                        result.Selected = true;
                        retList.Add(result.Value);
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns the template tree nodes read by strSqlTemplateTree for the given template,
        /// mapped straight onto TemplateNode.
        /// </summary>
        public IEnumerable<TemplateNode> GetTemplatePhaseItems(string templateId)
        {
            string strSql = string.Empty;
            strSql = string.Format(strSqlTemplateTree, EscapeSqlLiteral(templateId));
            return GetGridResults<TemplateNode>(strSql);
        }

        /// <summary>
        /// Builds the step editor model for one step type. An existing step is loaded when
        /// wfmMiniorId is neither null nor the empty GUID. The switch then fills fields specific to
        /// that type, and for most types falls back to default URLs when no matching stored step
        /// exists.
        /// </summary>
        public StepDetails GetTemplateStepDetails(string wfmMiniorId, string templateid, WFMEnums.WFMinorStepType stepType, string appCatalogXMLPath)
        {
            StepDetails stepdetails = new StepDetails();
            WFMinorItemTpl tempWfmTemplate = null;
            TemplateStep stepItem = null;
            stepdetails.StepType = stepType;
            bool StepExists = false;
            // Literal placeholder prefix for the default custom workflow page URLs built below. It
            // is kept as this text in the result.
            string customSiteURL = "{server}";
            if (wfmMiniorId != null && wfmMiniorId != Guid.Empty.ToString())
            {
                tempWfmTemplate = WFMinorItemTpl.get_Instance(dbProvider, wfmMiniorId);
                stepItem = GetStepItem(tempWfmTemplate);
                // StepExists is true only when the stored step's WFMinorItemType equals the
                // requested stepType. Switching an existing step to another type therefore takes
                // the new-step defaults in the cases below.
                if (stepItem != null && stepItem.WFMinorItemType == (int)stepType)
                {
                    StepExists = true;
                    stepdetails.CollectDGForStep = stepItem.CollectDGForStep;
                    stepdetails.WFDataMajorItemId = stepItem.WFDataMajorItemId;
                    stepdetails.DataItemToCollect = GetDataMajorItemsList(templateid);
                }
            }

            // The data group list is loaded for the template on every call, whether or not a
            // stored step was found.
            stepdetails.DataItemToCollect = GetDataMajorItemsList(templateid);
            switch (stepType)
            {
                case WFMEnums.WFMinorStepType.Task:
                    // The Task case offers every role returned for companies associated with the
                    // current user's company. It copies id, name and description into RolesList
                    // entries.
                    ArrayList allRolesIds = DependencyResolver.Current.GetService<IRolesService>().GetRolesForAssociatedCopanies(CurrentUser.CompanyId);
                    List<RolesList> allSubmittedRoles = new List<RolesList>();
                    foreach (Role rolesItem in allRolesIds)
                    {
                        RolesList itemRole = new RolesList();
                        itemRole.RoleId = rolesItem.RoleID;
                        itemRole.RoleName = rolesItem.RoleName;
                        itemRole.RoleDesc = rolesItem.RoleDescription;
                        allSubmittedRoles.Add(itemRole);
                    }
                    stepdetails.StepRoles = allSubmittedRoles;

                    AMS_WfMinorStepRoles minorSepRoles = new AMS_WfMinorStepRoles(dbProvider);
                    // The roles already assigned to the step are read only when the id is not the
                    // empty GUID. Their RoleIDs are added to RolesForStep.
                    if (wfmMiniorId != Guid.Empty.ToString())
                    {
                        foreach (AMS_WfMinorStepRoles minorItem in minorSepRoles.GetRolesByStepID(wfmMiniorId))
                        {
                            stepdetails.RolesForStep.Add(minorItem.RoleID);
                        }
                    }
                    break;
                case WFMEnums.WFMinorStepType.CustomADSI:
                    // The AS method settings are filled only when an AS root server is configured.
                    // Otherwise ASRootAvailable is false and the method list, URL and parameters
                    // are left unset.
                    if (!string.IsNullOrEmpty(GetASRootServer()))
                    {
                        IEnumerable<ASWebApiMethods> webAPIMethods = GetASMethods();
                        DataElementParams MethodParams = new DataElementParams();
                        // Every AS web API method becomes a dropdown item, with WebAPIName as Text
                        // and WebAPIId as Value. The fallbacks below take the first item, so they
                        // need at least one method.
                        stepdetails.ASWebApiMethods = webAPIMethods.Select(m => new SelectListItem() { Text = m.WebAPIName, Value = m.WebAPIId }).ToList();
                        ASWebApiMethods selectedMethodItem;
                        // A stored step that points to a real phase loads its saved method
                        // selection. A new step, or one whose major id is empty, takes the else
                        // branch and starts from the first listed method.
                        if (stepItem != null && !string.IsNullOrEmpty(stepItem.WFMajorItemID) && stepItem.WFMajorItemID != Guid.Empty.ToString())
                        {
                            selectedMethodItem = GetSelectedAPIMethod(stepItem.WFMajorItemID, stepItem.WFMinorItemID);
                            MethodParams.TemplateId = templateid;
                            stepdetails.ASAPIParams = GetDataElementList(MethodParams);
                            if (selectedMethodItem != null)
                            {
                                stepdetails.AsAPIMethodParams = GetApiParamDetails(stepItem.WFMajorItemID, stepItem.WFMinorItemID, selectedMethodItem.WebAPIId);
                                // A saved method with an empty WebAPIId falls back to the first
                                // listed method. The API URL and CustomSiteUrl are both set from
                                // the saved method's id.
                                stepdetails.SelectedApiMethodId = string.IsNullOrEmpty(selectedMethodItem.WebAPIId) ? stepdetails.ASWebApiMethods.FirstOrDefault().Value : selectedMethodItem.WebAPIId;
                                stepdetails.ApIURl = stepdetails.CustomSiteUrl = GetApiUrl(selectedMethodItem.WebAPIId);
                            }
                            else
                            {
                                // No saved method was found for the step. If SelectedApiMethodId
                                // is empty, the first listed method is used, and its parameters
                                // are read with this step's id so that any stored values still
                                // appear.
                                string seltedApiId = string.IsNullOrEmpty(stepdetails.SelectedApiMethodId) ? stepdetails.ASWebApiMethods.FirstOrDefault().Value : stepdetails.SelectedApiMethodId;
                                stepdetails.ApIURl = stepdetails.CustomSiteUrl = GetApiUrl(seltedApiId);
                                stepdetails.AsAPIMethodParams = GetMethodParams(seltedApiId, stepItem.WFMinorItemID);
                            }
                        }
                        else
                        {
                            // For a new step the parameter values are read with the empty GUID.
                            // The parameter query's left join then finds no saved values, and each
                            // parameter comes back with only its definition.
                            string seltedApiId = string.IsNullOrEmpty(stepdetails.SelectedApiMethodId) ? stepdetails.ASWebApiMethods.FirstOrDefault().Value : stepdetails.SelectedApiMethodId;
                            stepdetails.ApIURl = stepdetails.CustomSiteUrl = GetApiUrl(seltedApiId);
                            stepdetails.AsAPIMethodParams = GetMethodParams(seltedApiId, Guid.Empty.ToString());
                            MethodParams.TemplateId = templateid;
                            stepdetails.ASAPIParams = GetDataElementList(MethodParams);
                        }
                        stepdetails.ASRootAvailable = true;
                    }
                    else
                    {
                        stepdetails.ASRootAvailable = false;
                    }
                    // With a stored step, the collect flag, the data group id and the popup file
                    // come from it, and an empty popup name falls back to SampleTemplatePopup.htm.
                    // Note that this branch tests tempWfmTemplate, not StepExists.
                    if (tempWfmTemplate != null)
                    {
                        stepdetails.CollectDGForStep = stepItem.CollectDGForStep;
                        stepdetails.WFDataMajorItemId = tempWfmTemplate.WFDataMajorItem;
                        stepdetails.PopupFileNameURL = string.IsNullOrEmpty(tempWfmTemplate.PopupFileNameURL) ? "SampleTemplatePopup.htm" : tempWfmTemplate.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "SampleTemplatePopup.htm";
                    }
                    break;
                case WFMEnums.WFMinorStepType.CustomADSIGroup:
                    if (tempWfmTemplate != null)
                    {
                        stepdetails.CollectDGForStep = stepItem.CollectDGForStep;
                        stepdetails.WFDataMajorItemId = tempWfmTemplate.WFDataMajorItem;
                        stepdetails.PopupFileNameURL = string.IsNullOrEmpty(tempWfmTemplate.PopupFileNameURL) ? "SampleTemplatePopup.htm" : tempWfmTemplate.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "SampleTemplatePopup.htm";
                    }
                    break;
                case WFMEnums.WFMinorStepType.CustomSite:
                    // The custom page cases share one pattern. An existing step of the same type
                    // reuses its stored PopupFileNameURL as both popup and site URL. A new step
                    // gets an empty popup and a default page path under the placeholder prefix.
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/TestCustomWorkflow.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.ImportRecord:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/AutomatedImportStep.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.Validation:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/AutomatedValidationStep.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.ConflictCheck:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/AutomatedConflictCheckStep.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.Package:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/AllocateSoftware.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.Deallocate:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/DeallocateSoftware.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.AutomatedTask:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/CustomAutomatedTaskStatus.aspx";
                    }
                    break;
                case WFMEnums.WFMinorStepType.ApprovalRequest:
                    // The approval list id is read from the approval step record for an existing
                    // id. It is left unset when no record exists, and set to the empty GUID for a
                    // new step.
                    if (wfmMiniorId != null && wfmMiniorId != Guid.Empty.ToString())
                    {
                        AMS_ApprovalWFStep apprSt = AMS_ApprovalWFStep.GetInstanceByMinorItemID(dbProvider, wfmMiniorId);
                        if (apprSt != null)
                        {
                            stepdetails.ApprovalListId = apprSt.ApprovalTemplateID_;
                        }
                    }
                    else
                    {
                        stepdetails.ApprovalListId = Guid.Empty.ToString();
                    }
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = customSiteURL + "/CustomWorkflow/ApprovalStep.aspx";
                    }
                    stepdetails.ApprovalList = GetApprovalTemplates();
                    break;
                case WFMEnums.WFMinorStepType.UploadFile:
                    if (StepExists)
                    {
                        stepdetails.PopupFileNameURL = stepItem.PopupFileNameURL;
                        stepdetails.CustomSiteUrl = stepItem.PopupFileNameURL;
                    }
                    else
                    {
                        stepdetails.PopupFileNameURL = "";
                        stepdetails.CustomSiteUrl = "";
                    }
                    List<SelectListItem> lstscriptfiles = new List<SelectListItem>();
                    stepdetails.ScriptFiles = lstscriptfiles;
                    // Lists the files in the ScriptFiles folder as dropdown items, using the file
                    // name for both text and value. The folder must exist, because
                    // DirectoryInfo.GetFiles throws DirectoryNotFoundException otherwise.
                    System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(GetScriptFilePath());
                    if (directoryInfo.GetFiles().Length > 0)
                    {
                        foreach (System.IO.FileInfo fileinfo in directoryInfo.GetFiles())
                        {
                            lstscriptfiles.Add(new SelectListItem { Text = fileinfo.Name, Value = fileinfo.Name });
                        }
                        stepdetails.ScriptFiles = lstscriptfiles;
                    }
                    break;
                case WFMEnums.WFMinorStepType.ASCompatibility:
                    // Offers every ASCompatibilityReportType member. The text comes from the enum
                    // resource, looked up by member name, and the value is the member name.
                    stepdetails.MinorItemDetails = Enum.GetValues(typeof(WFMEnums.ASCompatibilityReportType)).Cast<WFMEnums.ASCompatibilityReportType>().Select(e => new SelectListItem
                    {
                        Text = WFM.Data.Resources.WFMEnums.WFMEnumResource.ResourceManager.GetString(e.ToString()),
                        Value = e.ToString()
                    }).ToList();
                    if (stepItem != null)
                    {
                        IList<SelectListItem> lstMinorDetails = new List<SelectListItem>();
                        string strSql = @"select WFDetailValue as Value, WFDetailValue as Text from AMS_WFMinorItemDetails where WFMinorItemID = '" + EscapeSqlLiteral(stepItem.WFMinorItemID) + @"'";
                        lstMinorDetails = GetGridResults<SelectListItem>(strSql);
                        // A report type is marked selected when a stored WFDetailValue for this
                        // step equals its enum name.
                        stepdetails.MinorItemDetails.ForEach(x => x.Selected = lstMinorDetails.Any(t => t.Text == x.Value));
                    }
                    break;
                case WFMEnums.WFMinorStepType.ASReport:
                    if (!string.IsNullOrEmpty(appCatalogXMLPath))
                    {
                        stepdetails.MinorItemDetails = new List<SelectListItem>();

                        // Reports come from the report definition file at appCatalogXMLPath. When
                        // the path is empty, MinorItemDetails is left as the model's default.
                        AdminStudioReportDefinitionReader reportDefinitionReader = new AdminStudioReportDefinitionReader(appCatalogXMLPath, "");
                        IEnumerable<AdminStudioReport> allReports = reportDefinitionReader.GetTopLevelReports();

                        foreach (var report in allReports.Distinct())
                        {
                            // Top-level entries whose name equals their SubGroup, ignoring case,
                            // are skipped. Only the remaining report names are offered.
                            if (!report.ReportName.Equals(report.SubGroup, StringComparison.InvariantCultureIgnoreCase))
                            {
                                stepdetails.MinorItemDetails.Add(new SelectListItem { Value = report.ReportName, Text = report.ReportName });
                            }
                        }

                        if (stepItem != null)
                        {
                            IList<SelectListItem> lstMinorDetails = new List<SelectListItem>();
                            string strSql = @"select WFDetailValue as Value, WFDetailValue as Text from AMS_WFMinorItemDetails where WFMinorItemID = '" + EscapeSqlLiteral(stepItem.WFMinorItemID) + @"'";
                            lstMinorDetails = GetGridResults<SelectListItem>(strSql);
                            // Unlike the compatibility case, stored values are matched against the
                            // item Text. For these items Text and Value are the same report name.
                            stepdetails.MinorItemDetails.ForEach(x => x.Selected = lstMinorDetails.Any(t => t.Text == x.Text));
                        }
                    }
                    break;
            }
            return stepdetails;
        }

        /// <summary>
        /// The script folder sits under the application base directory. It is joined with a forward
        /// slash.
        /// </summary>
        private string GetScriptFilePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "/ScriptFiles";
        }

        /// <summary>
        /// Returns one option per ConditionOption of the condition. Each OptionID is set to the
        /// condition's id, and all options share one branch list. That list holds the condition
        /// template's phases except majorItemId, with EmptyKey first. An unknown condition returns
        /// an empty list.
        /// </summary>
        public IEnumerable<WFMConditionOptions> GetCoditionPhaseOptions(string conditionId, string majorItemId)
        {
            AdminStudio.Data.RelationalObjects.Condition aSCondition = AdminStudio.Data.RelationalObjects.Condition.get_Instance(dbProvider, conditionId);
            List<WFMConditionOptions> conditonOptions = new List<WFMConditionOptions>();
            if (aSCondition != null)
            {
                IEnumerable<SelectListItem> branchoptions = GetMajorItemTobRanch(aSCondition.TemplateID, majorItemId);
                foreach (var item in AdminStudio.Data.RelationalObjects.ConditionOption.get_All_In_Condition(dbProvider, conditionId))
                {
                    WFMConditionOptions condOptions = new WFMConditionOptions();
                    condOptions.OptionValue = item.OptionContent;
                    condOptions.OptionID = item.ConditionID;
                    condOptions.BranchToList = branchoptions;
                    conditonOptions.Add(condOptions);
                }
            }
            return conditonOptions;
        }

        /// <summary>
        /// Reads the dropdown options of a condition through sqlConditionOptions, with the
        /// condition id escaped into placeholder {0}.
        /// </summary>
        public IEnumerable<SelectListItem> GetConditonOptions(string condtionId)
        {
            string strSql = string.Format(sqlConditionOptions, EscapeSqlLiteral(condtionId));
            return GetGridResults<SelectListItem>(strSql);
        }
    }
}

namespace WFM.DataService
{
    using AdminStudio.Data;
    using AdminStudio.Data.Model.RelationalObjects;
    using AdminStudio.Global;
    using AdminStudio.Web.Services;
    using AMSBusinessLayer;
    using Autofac;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Web.Mvc;
    using WFM.Data;
    using WFM.Data.ViewModels;

    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {
        /// <summary>
        /// Returns the data element navigation nodes for a template through sqlDataelemntNav.
        /// </summary>
        public IEnumerable<TemplateNode> GetTemplateDataItems(string templateId)
        {
            string sqlQuery = string.Empty;
            sqlQuery = string.Format(sqlDataelemntNav, EscapeSqlValue(templateId));
            return GetGridResults<TemplateNode>(sqlQuery);
        }

        /// <summary>
        /// Lists every external web service source as a dropdown item, with the name as Text and
        /// the id as Value. When webserviceId is given, the first item with an equal Value is
        /// marked selected. An unknown id selects nothing.
        /// </summary>
        public IEnumerable<SelectListItem> GetAllwebservices(string webserviceId = null)
        {
            List<SelectListItem> selectList = new List<SelectListItem>();

            foreach (ExternalWebServiceSources row in ExternalWebServiceSources.get_All(dbProvider))
            {
                SelectListItem listitem = new SelectListItem()
                {
                    Text = row.ExternalWebServiceName,
                    Value = row.ID,
                    Selected = false
                };

                selectList.Add(listitem);
            }

            if (!string.IsNullOrEmpty(webserviceId) && selectList.Any())
            {
                SelectListItem selectedItem = selectList.Where(m => m.Value.Equals(webserviceId)).FirstOrDefault();
                if (selectedItem != null)
                {
                    selectedItem.Selected = true;
                }
            }

            return selectList;
        }

        /// <summary>
        /// Counts the steps of type 0 in all phases of the template. int.Parse on the scalar's
        /// string form turns the count into an int.
        /// </summary>
        private int GetDatEntryStepsCount(string templateid)
        {
            string datEntryStepsQry = string.Format(@"SELECT count(*) FROM AMS_WFMinorItemTpl mnr inner join AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID=mnr.WFMajorItemID and mjr.TemplateID='{0}' and mnr.WFMinorItemType =0",
                 EscapeSqlValue(templateid));
            return int.Parse(dbProvider.ExecuteScalar(CommandType.Text, datEntryStepsQry).ToString());
        }

        /// <summary>
        /// Resolves the web service connection for a data element and returns null when no
        /// WebServiceId is set. A stored element config may redirect the source and fill in the
        /// method and details URL. Credentials come from the source record, or from the system user
        /// when the source's authentication maps to System impersonation.
        /// </summary>
        private WebServiceInvoker GetWebService(DataElementParams dataParams)
        {
            WebServiceInvoker _wsi = null;
            ExternalWebServiceSources web = null;
            string Username = string.Empty;
            string Password = string.Empty;
            string Domain = string.Empty;

            if (dataParams.WebServiceId != null)
            {
                // A stored element is consulted only for a real minor item id. A new element, with
                // an empty GUID or null id, uses the requested WebServiceId directly.
                if (dataParams.DataMinorItemID != null && dataParams.DataMinorItemID != Guid.Empty.ToString())
                {
                    ExternalWebService_DataItem dataItem = ExternalWebService_DataItem.get_Instance_By_MinorID(dbProvider, dataParams.DataMinorItemID);

                    if (dataItem != null)
                    { 
                        if (dataItem.SOURCE_DATA != null)
                        {
                            // If the caller picked a different service than the one stored, the
                            // caller's choice wins and the stored method is ignored. Otherwise the
                            // stored ids are written back into dataParams. WebMethodId is kept
                            // only if the caller already supplied one.
                            if (dataItem.ExternalWebServiceID_ != dataParams.WebServiceId)
                            {
                                web = ExternalWebServiceSources.get_Instance(dbProvider, dataParams.WebServiceId);
                            }
                            else
                            {
                                web = ExternalWebServiceSources.get_Instance(dbProvider, dataItem.ExternalWebServiceID_);
                                dataParams.WebServiceId = dataItem.ExternalWebServiceID_;
                                dataParams.WebMethodId = string.IsNullOrEmpty(dataParams.WebMethodId) ? dataItem.WebMethod : dataParams.WebMethodId;
                                dataParams.DetailsURL = dataItem.DetailsURL;
                            }

                            Username = web.UserName;
                            Password = web.Password;
                            Domain = web.Domain;
                            // For System impersonation the configured credentials are replaced by
                            // the system user's, with each single quote doubled.
                            if (ImpersonateUser.GetImpersonationType(web.AuthenticationType) == ImpersonationType.System)
                            {
                                SystemUser sysUser = new SystemUser(dbProvider);
                                Username = sysUser.UserName.Replace("'", "''");
                                Password = sysUser.Password.Replace("'", "''");
                                Domain = sysUser.Domain.Replace("'", "''");
                            }

                            _wsi = new WebServiceInvoker(web.URL, Username, Password, Domain, ImpersonateUser.GetImpersonationType(web.AuthenticationType));
                        }
                        else if (dataParams.WebServiceId != null)
                        {
                            // The stored config exists but has no SOURCE_DATA, so the requested
                            // service is used exactly as when no config exists.
                            web = ExternalWebServiceSources.get_Instance(dbProvider, dataParams.WebServiceId);
                            Username = web.UserName;
                            Password = web.Password;
                            Domain = web.Domain;
                            if (ImpersonateUser.GetImpersonationType(web.AuthenticationType) == ImpersonationType.System)
                            {
                                SystemUser sysUser = new SystemUser(dbProvider);
                                Username = sysUser.UserName.Replace("'", "''");
                                Password = sysUser.Password.Replace("'", "''");
                                Domain = sysUser.Domain.Replace("'", "''");
                            }
                            _wsi = new WebServiceInvoker(web.URL, Username, Password, Domain, ImpersonateUser.GetImpersonationType(web.AuthenticationType));
                        }
                    }
                    else if (dataParams.WebServiceId != null)
                    {
                        web = ExternalWebServiceSources.get_Instance(dbProvider, dataParams.WebServiceId);
                        Username = web.UserName;
                        Password = web.Password;
                        Domain = web.Domain;
                        if (ImpersonateUser.GetImpersonationType(web.AuthenticationType) == ImpersonationType.System)
                        {
                            SystemUser sysUser = new SystemUser(dbProvider);
                            Username = sysUser.UserName.Replace("'", "''");
                            Password = sysUser.Password.Replace("'", "''");
                            Domain = sysUser.Domain.Replace("'", "''");
                        }
                        _wsi = new WebServiceInvoker(web.URL, Username, Password, Domain, ImpersonateUser.GetImpersonationType(web.AuthenticationType));
                    }
                }
                else
                {
                    web = ExternalWebServiceSources.get_Instance(dbProvider, dataParams.WebServiceId);
                    Username = web.UserName;
                    Password = web.Password;
                    Domain = web.Domain;
                    if (ImpersonateUser.GetImpersonationType(web.AuthenticationType) == ImpersonationType.System)
                    {
                        SystemUser sysUser = new SystemUser(dbProvider);
                        Username = sysUser.UserName.Replace("'", "''");
                        Password = sysUser.Password.Replace("'", "''");
                        Domain = sysUser.Domain.Replace("'", "''");
                    }
                    _wsi = new WebServiceInvoker(web.URL, Username, Password, Domain, ImpersonateUser.GetImpersonationType(web.AuthenticationType));
                }
            }

            return _wsi;
        }

        /// <summary>
        /// Lists the methods a web service exposes that can feed a dropdown. It connects first, and
        /// returns an empty list if the invoker is null or Connect fails. EmptyKey leads the list
        /// only when the service has methods.
        /// </summary>
        private IEnumerable<SelectListItem> GetAllwebserviceMethods(DataElementParams dataParams, WebServiceInvoker _wsi)
        {
            int paramCount = 0;
            bool isDropdownListSource = false;
            List<SelectListItem> selectList = new List<SelectListItem>();
            if (_wsi != null && _wsi.Connect())
            {
                if (_wsi.WebMethods.Count > 0)
                    selectList.Add(WFMEnums.EmptyKey);

                foreach (System.Reflection.MethodInfo m in _wsi.WebMethods)
                {
                    isDropdownListSource = false;
                    // An array return is accepted only when its element type's base class is named
                    // DropDownListDataSourceBase. Any other array method is skipped.
                    if (m.ReturnType.IsArray)
                    {
                        Type arrayElementType = AMS_FUNCTION.GetEncompassedReferredOrCollectedType(m.ReturnType);
                        if (arrayElementType.BaseType == null ||
                            arrayElementType.BaseType.Name != "DropDownListDataSourceBase")
                            continue;
                        isDropdownListSource = true;
                    }

                    paramCount = 0;

                    // Methods returning DataSet or string, or an accepted array, are listed only
                    // when every parameter is an int, a string or a nullable int. For example,
                    // (string name, int? id) is listed, while (DateTime from) is skipped.
                    if ((m.ReturnType.Equals(typeof(DataSet)) || m.ReturnType.Equals(typeof(string))) || isDropdownListSource)
                    {
                        foreach (var x in m.GetParameters())
                        {
                            if (!x.ParameterType.Equals(typeof(Int32)) && !x.ParameterType.Equals(typeof(string)))
                            {
                                // Nullable.GetUnderlyingType returns null for types that are not
                                // Nullable<T>. Such a parameter therefore fails both comparisons
                                // and is counted.
                                var type = Nullable.GetUnderlyingType(x.ParameterType);

                                if (type != typeof(Int32) && type != typeof(string))
                                {
                                    paramCount++;
                                }
                            }
                        }

                        if (paramCount == 0)
                        {
                            SelectListItem listitem = new SelectListItem()
                            {
                                Text = m.Name,
                                Value = m.Name,
                                Selected = false
                            };
                            selectList.Add(listitem);
                        }
                    }
                }
            }

            return selectList;
        }

        /// <summary>
        /// Reads DataMajorItemType of the given data group and parses it to int. The row must
        /// exist, because the scalar's ToString is parsed directly.
        /// </summary>
        private int GetParentDataType(string majorItemId)
        {
            string parentTypeQry = string.Format("select DataMajorItemType from AMS_DataMajorItemTpl WHERE DataMajorItemID ='{0}'",
                EscapeSqlValue(majorItemId));
            return int.Parse(dbProvider.ExecuteScalar(CommandType.Text, parentTypeQry).ToString());
        }

        /// <summary>
        /// Builds one option row per parameter of the method named by WebMethodId, compared without
        /// regard to case. It also reports the method's return type name. Each row offers the
        /// built-ins, then User Defined, then the template's data elements. Saved values for an
        /// existing element set the row's OptionID and ParameterValue.
        /// </summary>
        private IEnumerable<WFMConditionOptions> GetMethodParameterInfo(DataElementParams dataParams, WebServiceInvoker _wsi, out string paramReturnType, out IEnumerable<WebserviceParam> serviceParamValues)
        {
            paramReturnType = string.Empty;

            WFMConditionOptions option = null;
            List<WFMConditionOptions> optionList = new List<WFMConditionOptions>();

            serviceParamValues = null;

            // A null invoker returns an empty list, with paramReturnType empty and
            // serviceParamValues null.
            if (_wsi != null)
            {
                if (!_wsi.IsConnected)
                {
                    _wsi.Connect();
                }

                // Saved parameter values exist only for stored elements. For a new element
                // serviceParamValues stays null, and each row keeps OptionID "1" (User Defined).
                if (!string.IsNullOrEmpty(dataParams.DataMinorItemID) && dataParams.DataMinorItemID != Guid.Empty.ToString())
                {
                    serviceParamValues = GetWebserviceParamValues(dataParams);
                }

                if (_wsi != null && _wsi.WebMethods.Count > 0)
                {
                    IEnumerable<SelectListItem> dataElements = GetDataElementList(dataParams);

                    foreach (System.Reflection.MethodInfo methodInfo in _wsi.WebMethods)
                    {
                        if (methodInfo.Name.Equals(dataParams.WebMethodId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            paramReturnType = methodInfo.ReturnType.Name;
                            foreach (ParameterInfo pi in methodInfo.GetParameters())
                            {
                                option = new WFMConditionOptions();
                                option.OptionValue = pi.Name;
                                option.OptionID = "1";
                                // A new list is passed each time, so every row gets its own three
                                // built-in items before the shared data element items are
                                // appended.
                                option.BranchToList = GetDefaultParametertems(new List<SelectListItem>());
                                option.BranchToList = option.BranchToList.Concat(dataElements);
                                if (serviceParamValues != null && serviceParamValues.Any() && serviceParamValues.Any())
                                {
                                    WebserviceParam paramvalues = serviceParamValues.Where(m => m.WebMethod.Equals(methodInfo.Name) && m.ParameterName.Equals(pi.Name)).FirstOrDefault();

                                    if (paramvalues != null)
                                    {
                                        // A saved ParameterType of 1 means a literal value, which
                                        // is copied into ParameterValue. Other types below 1000,
                                        // such as 101 to 103, select that built-in. From 1000 up,
                                        // OptionID takes the stored ParameterValue, selecting the
                                        // BranchToList entry with that value.
                                        if (paramvalues.ParameterType < 1000)
                                        {
                                            if (paramvalues.ParameterType == 1)
                                            {
                                                option.ParameterValue = paramvalues.ParameterValue;
                                                option.OptionID = paramvalues.ParameterType.ToString();
                                            }
                                            else
                                            {
                                                option.OptionID = paramvalues.ParameterType.ToString();
                                            }
                                        }
                                        else
                                            option.OptionID = paramvalues.ParameterValue;
                                    }
                                }
                                optionList.Add(option);
                            }
                        }
                    }
                }
            }
            return optionList;
        }

        /// <summary>
        /// Returns the sort orders of an item's siblings as a comma list, with the item itself
        /// excluded. The codes are "P" for phases in a template, "S" for steps in a phase, "D" for
        /// data groups in a template and "E" for elements in a group. For example, siblings with
        /// 10, 20 and 30 give "10,20,30".
        /// </summary>
        private string GetObjectSortOrders(string templateid, string itemid, string miniorItem, string objecttype)
        {
            string qry = string.Empty;
            StringBuilder query = new StringBuilder();
            switch (objecttype)
            {
                case "P":
                    query.AppendFormat("select mjr.SortOrder as Value, mjr.SortOrder  as Text from AMS_WFMajorItemTpl as mjr where TemplateID ='{0}' and mjr.WFMajorItemID !='{1}'",
                        EscapeSqlValue(templateid), EscapeSqlValue(itemid));
                    break;
                case "S":
                    query.AppendFormat("SELECT mnr.SortOrder as Value, mnr.SortOrder as Text FROM AMS_WFMinorItemTpl mnr inner join AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID=mnr.WFMajorItemID and mjr.TemplateID='{0}' and mjr.WFMajorItemID='{1}' and  mnr.WFMinorItemID !='{2}'",
                        EscapeSqlValue(templateid), EscapeSqlValue(itemid), EscapeSqlValue(miniorItem));
                    break;
                case "D":
                    query.AppendFormat("select mjr.SortOrder as Value, mjr.SortOrder  as Text from AMS_DataMajorItemTpl as mjr where TemplateID ='{0}' and mjr.DataMajorItemID !='{1}'",
                        EscapeSqlValue(templateid), EscapeSqlValue(itemid));
                    break;
                case "E":
                    query.AppendFormat("SELECT mnr.SortOrder as Value, mnr.SortOrder as Text  FROM AMS_DataMinorItemTpl mnr inner join AMS_DataMajorItemTpl mjr " +
                                @"on mjr.DataMajorItemID=mnr.DataMajorItemID and mjr.TemplateID='{0}' and mjr.DataMajorItemID='{1}' and mnr.DataMinorItemID != '{2}'",
                        EscapeSqlValue(templateid), EscapeSqlValue(itemid), EscapeSqlValue(miniorItem));
                    break;
            }

            qry = query.ToString();

            IEnumerable<SelectListItem> _result = GetGridResults<SelectListItem>(qry);

            // No siblings give an empty string.
            return string.Join(",", _result.Select(m => m.Value).ToArray());
        }

        /// <summary>
        /// Returns the first stored web method, UI type, search parameter and details URL for the
        /// element. It returns null for the empty GUID or when no row exists.
        /// </summary>
        private WebserviceParam GetWebServiceParmsType(DataElementParams dataParams)
        {
            WebserviceParam param = null;
            if (dataParams.DataMinorItemID != Guid.Empty.ToString())
            {
                StringBuilder sqlquery = new StringBuilder();
                sqlquery.AppendFormat(@"SELECT di.WebMethod,di.UiType,di.SearchParameterName,di.DetailsURL FROM AMS_ExternalWebService_DataItem di WHERE di.DataMinorItemID_ = '{0}'",
                    EscapeSqlValue(dataParams.DataMinorItemID));
                param = GetGridResults<WebserviceParam>(sqlquery.ToString()).FirstOrDefault();
            }
            return param;
        }

        private IEnumerable<WebserviceParam> GetWebserviceParamValues(DataElementParams dataParams)
        {
            string Qry = string.Format(sqlwebServiceParamValue, EscapeSqlValue(dataParams.WebServiceId), EscapeSqlValue(dataParams.DataMinorItemID));
            return GetGridResults<WebserviceParam>(Qry);
        }

        /// <summary>
        /// Prepends a User Defined item with value "1" to the template's data elements.
        /// GetMethodParameterInfo relies on that value as its default OptionID.
        /// </summary>
        private IEnumerable<SelectListItem> GetDataElementList(DataElementParams dataParams)
        {
            string sqlQuery = string.Format(sqlDataElements, EscapeSqlValue(dataParams.TemplateId));
            IEnumerable<SelectListItem> dataElements = GetGridResults<SelectListItem>(sqlQuery);
            return new List<SelectListItem> { new SelectListItem() { Text = "User Defined", Value = "1" } }.Concat(dataElements);
        }

        /// <summary>
        /// Appends three built-in choices to the list passed in and returns the same list: 101
        /// Username, 102 Domain, 103 Domain\Username. These are the codes GetMethodParameterInfo
        /// matches against saved ParameterType values below 1000.
        /// </summary>
        private IEnumerable<SelectListItem> GetDefaultParametertems(List<SelectListItem> selectList)
        {
            selectList.Add(new SelectListItem() { Text = "Built-in: Username", Value = "101" });
            selectList.Add(new SelectListItem() { Text = "Built-in: Domain", Value = "102" });
            selectList.Add(new SelectListItem() { Text = "Built-in: Domain\\Username", Value = "103" });

            return selectList;
        }

        private IEnumerable<SelectListItem> PopulateASWorkflowList(string nASWorkFlowID)
        {
            // The parse result is discarded. The call only throws ArgumentException when
            // nASWorkFlowID is neither a WFMajorItemType name nor a number.
            Enum.Parse(typeof(WFMEnums.WFMajorItemType), nASWorkFlowID, true);

            List<SelectListItem> selectList = new List<SelectListItem>();

            // Only the first table of the workflow list is read. An item is selected when its
            // TemplateID text equals nASWorkFlowID.
            DataSet dsProcess = ASDataServiceHelper.GetWorkflowList();
            if (dsProcess != null)
            {
                foreach (DataRow row in dsProcess.Tables[0].Rows)
                {
                    SelectListItem item = new SelectListItem();
                    item.Text = row["Name"].ToString();
                    item.Value = row["TemplateID"].ToString();
                    if (nASWorkFlowID == row["TemplateID"].ToString())
                    {
                        item.Selected = true;
                    }
                    selectList.Add(item);
                }
            }
            return selectList;
        }

        /// <summary>
        /// Copies the element fields that the content and web service lookups need. The view
        /// model's WebServiceListId becomes WebServiceId.
        /// </summary>
        private DataElementParams GetParamsForDataElement(TemplateDataMiniorItem dataElement)
        {
            return new DataElementParams
            {
                DataType = dataElement.DataType,
                DataMinorItemID = dataElement.DataMinorItemID,
                TemplateId = dataElement.TemplateID,
                ColumnValueName = dataElement.ColumnValueName,
                InputFileName = dataElement.InputFileName,
                DirecotryServiceID = dataElement.DirecotryServiceID,
                SQLDataSourceID = dataElement.SQLDataSourceID,
                WebServiceId = dataElement.WebServiceListId,
                DataMajorId = dataElement.DataMajorItemID,
                IsCondition = dataElement.IsCondition,
                SupportAutoRollback = dataElement.SupportAutoRollback
            };
        }

        /// <summary>
        /// Chooses the table and parent column for the next sort order query. Workflow and data
        /// entry template objects use TemplateID. Workflow steps use WFMajorItemID, and data entry
        /// steps use DataMajorItemID. Any other object type leaves the query empty.
        /// </summary>
        private string GetNextSororderQuery(WFMEnums.TemplateObjectType objectFor, string itemId)
        {
            string qry = string.Empty;
            switch (objectFor)
            {
                case WFMEnums.TemplateObjectType.WorkflowTemplate:
                    qry = string.Format(sqlSortOrderQury, "AMS_WFMajorItemTpl", "TemplateID", EscapeSqlValue(itemId));
                    break;

                case WFMEnums.TemplateObjectType.WorkflowStep:
                    qry = string.Format(sqlSortOrderQury, "AMS_WFMinorItemTpl", "WFMajorItemID", EscapeSqlValue(itemId));
                    break;

                case WFMEnums.TemplateObjectType.DataEntrytemplate:
                    qry = string.Format(sqlSortOrderQury, "AMS_DataMajorItemTpl", "TemplateID", EscapeSqlValue(itemId));
                    break;

                case WFMEnums.TemplateObjectType.DataEntryStep:
                    qry = string.Format(sqlSortOrderQury, "AMS_DataMinorItemTpl", "DataMajorItemID", EscapeSqlValue(itemId));
                    break;

            }
            return qry;
        }

        private int GetNextSortOrder(WFMEnums.TemplateObjectType objectFor, string itemId)
        {
            string nextsortorderqry = GetNextSororderQuery(objectFor, itemId);
            // Spaces sort orders by 10. For example, a stored scalar of 30 gives 40. The scalar
            // must be non-null, because its ToString result is parsed as an int.
            return int.Parse(dbProvider.ExecuteScalar(CommandType.Text, nextsortorderqry).ToString()) + 10;
        }

        private IEnumerable<SelectListItem> GetPhaseConditionBranchs(string wfmajorItem)
        {
            // Reads the steps of the phase that follows the given phase. Value is each step's
            // SelectionValue and Text is its NextItemID. The private GetCoditionPhaseOptions
            // matches option contents against these values.
            string datasourceQuery = string.Format(@" select SelectionValue as Value,NextItemID as Text from AMS_WFMinorItemTpl where WFMajorItemID in 
                (select NextItemID from AMS_WFMajorItemTpl where WFMajorItemID ='{0}')", EscapeSqlValue(wfmajorItem));

            return GetGridResults<SelectListItem>(datasourceQuery);
        }

        private IEnumerable<SelectListItem> GetApprovalTemplates()
        {
            return GetGridResults<SelectListItem>(sqlApprovalTemplates);
        }

        /// <summary>
        /// Returns the Value of the first row from sqlPhaseConditionId, or the empty GUID when
        /// there are no rows.
        /// </summary>
        private string GetPhaseConditionId(string wfmajorItemId)
        {
            string conditionId = Guid.Empty.ToString();
            string sqlQuery = string.Format(sqlPhaseConditionId, EscapeSqlValue(wfmajorItemId));
            IEnumerable<SelectListItem> conditionList = GetGridResults<SelectListItem>(sqlQuery);
            conditionList.ToList().Add(WFMEnums.EmptyKey);

            if (conditionList.Count() > 0)
                conditionId = conditionList.FirstOrDefault().Value;

            return conditionId;
        }

    }
}

namespace WFM.DataService
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Web.Mvc;
  using AdminStudio.Data.RelationalObjects;
  using WFM.Data.ViewModels;
  using static WFM.Data.WFMEnums;
  using WFMEnums = WFM.Data.WFMEnums;

  #region Template service class methods.
  /// <summary>
  /// Represents  Template service .
  /// </summary>
  public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
  {

    #region Template Phase Methods

    /// <summary>
    /// Method to get the template object permissions
    /// </summary>
    /// <param name="objectId">Phase or step id</param>
    /// <param name="templateid">Workflowid</param>
    /// <param name="parentid">phase id whose permission has to be compared.</param>
    /// <returns>List<TemplateObjectPermission></returns>
    public IEnumerable<WFM.Data.ViewModels.TemplateObjectPermission> GetObjectPermissions(string objectId, string templateid, string parentid)
    {

      // Roles are filtered by company. Servicer company users match on SCompanyID when the
      // DataServicer or ReportingOnly feature is available. Everyone else matches on CompanyID.
      var companyWhere = string.Empty;
      var andquery = string.Empty;
      var isPhasePermission = false;

      if (this.CurrentUser.IsServicerCompanyUser)
      {
        if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.DataServicer)
             || AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.ReportingOnly))
        {

          companyWhere = string.Format("rls.SCompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
        else
        {

          companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
      }
      else
      {

        companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
      }



      andquery = string.Empty;

      // A step (parentid is not templateid) combines four groups of rows. The first is roles with
      // a permission on the step. The second is roles with none, joined to the parent phase's
      // permission. The third is persons on the phase who do not hold rows with differing
      // EventType on both phase and step. The fourth is persons on the step who do hold such rows.
      if (templateid != parentid)
      {
        andquery = "SELECT  " +
                      "tmpl.ItemID as ItemId, " +
                      "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                      "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                      "tmpl.Permission  AS PermissionValue, " +
                      "tmpl.EventType as NotificationEvent," +
                      "subroles.SubCount as SubCount, " +
                      "0 as IsPersonPermission,TMPL.MajorMinorType MajorMinorType," +
                      "NULL AS PersonId " +
                      "FROM AMS_Roles as rls" +
                      "  INNER JOIN AMS_COMPANY cmp " +
                      " on cmp.CompanyID = rls.CompanyID " +
                      " and {2}" +
                      " INNER JOIN AMS_TEMPLATEROLE tmpl " +
                      "on tmpl.RoleID = rls.RoleID " +
                      "and " +
                      "tmpl.ItemID ='{1}' " +
                      "and tmpl.TemplateID ='{0}' " +
                      " LEFT JOIN " +
                      " (SELECT " +
                      " mjr.WFMajorItemID, " +
                      " mjr.TemplateID,tr1.roleid as RoleID,count(*) as SubCount" +
                      " FROM AMS_WFMinorItemTpl mnr " +
                      " INNER JOIN AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID = mnr.WFMajorItemID " +
                      " INNER JOIN ams_templaterole tr1 on tr1.ItemID = mnr.WFMinorItemID " +
                      " INNER JOIN ams_templaterole tr2 on tr2.ItemID = mjr.WFMajorItemID " +
                      "WHERE tr1.RoleID = tr2.RoleID " +
                      " GROUP BY mjr.WFMajorItemID ,mjr.TemplateID,tr1.roleid " +
                      " ) as subroles on subroles.RoleID = rls.RoleID " +
                      " and tmpl.ItemID = subroles.WFMajorItemID and tmpl.TemplateID= subroles.TemplateId " +
                      "UNION ALL " +
                      "SELECT " +
                      " tmpl.ItemID as ItemId, " +
                      " cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                      " rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                      " tmpl.Permission  AS PermissionValue, " +
                      " tmpl.EventType as NotificationEvent,0 as SubCount,0 as IsPersonPermission,TMPL.MajorMinorType MajorMiniorType,NULL AS PersonId " +
                      " FROM AMS_Roles as rls" +
                      " INNER JOIN AMS_Company cmp " +
                      " on cmp.CompanyID = rls.CompanyID " +
                      "  and {2} " +
                      "AND rls.RoleID NOT IN " +
                      " (SELECT " +
                      " RoleID FROM ams_templaterole  " +
                      "where ItemID ='{1}' AND RoleID IS NOT NULL " +
                      " ) " +
                      " LEFT OUTER JOIN ams_templaterole tmpl on tmpl.RoleID = rls.RoleID and tmpl.ItemID ='{3}' " +
                      "UNION ALL " +
                      " SELECT " +
                      "  TMPL.PersonID_ ItemId, " +
                      " pr.PersonID AS CompanyId,'Add User/Group' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName  " +
                      " AS RoleName, " +
                      " tmpl.Permission  AS PermissionValue,tmpl.EventType as NotificationEvent,0 SubCount, " +
                      " 1 as IsPersonPermission, " +
                      " tmpl.MajorMinorType MajorMiniorType, " +
                      " TMPL.PersonID_ " +
                      " FROM AMS_TemplateRole tmpl " +
                      " inner join AMS_Person pr on pr.PersonID = tmpl.PersonID_  " +
                      "  and tmpl.TemplateID  = '{0}' AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{3}'  " +
                      "  and tmpl.PersonID_ not in ( select tmpl1.PersonID_ as PersonId from AMS_TemplateRole tmpl1 " +
                      " inner join  AMS_TemplateRole tmpl2 on tmpl1.TemplateID = tmpl2.TemplateID and tmpl1.PersonID_ = tmpl2.PersonID_ and tmpl1.EventType != tmpl2.EventType  " +
                      "where tmpl1.TemplateID= '{0}' and tmpl2.TemplateID ='{0}' " +
                      " and tmpl1.ItemID = '{1}'  " +
                      " and tmpl1.PersonID_ = tmpl2.PersonID_ " +
                      " and tmpl2.ItemID = '{3}' " +
                      " and tmpl1.RoleID is null)" +
                      " UNION ALL  " +
                      "  SELECT  " +
                      "  TMPL.PersonID_ ItemId,  " +
                      "  pr.PersonID AS CompanyId,'Add User/Group' AS CompanyName,tmpl.PersonID_ AS RoleId,pr.UserName AS RoleName, " +
                      " tmpl.Permission " +
                      "     AS PermissionValue, " +
                      " tmpl.EventType as NotificationEvent,0 SubCount, " +
                      " 1 as IsPersonPermission, " +
                      " tmpl.MajorMinorType " +
                      "    MajorMiniorType, " +
                      "TMPL.PersonID_ " +
                      "    FROM AMS_TemplateRole tmpl " +
                      " INNER JOIN AMS_Person pr on pr.PersonID = tmpl.PersonID_ and tmpl.TemplateID  = '{0}'  " +
                      "  AND tmpl.RoleID IS NULL AND tmpl.ItemID = '{1}' and tmpl.PersonID_  in " +
                      " ( select tmpl1.PersonID_ as PersonId from AMS_TemplateRole tmpl1 inner join " +
                      " AMS_TemplateRole tmpl2 on tmpl1.TemplateID = tmpl2.TemplateID and tmpl1.PersonID_ = tmpl2.PersonID_ and tmpl1.EventType != tmpl2.EventType " +
                      " where tmpl1.TemplateID= '{0}' and tmpl2.TemplateID ='{0}' " +
                      " and tmpl1.ItemID = '{1}'  " +
                      " and tmpl1.PersonID_ = tmpl2.PersonID_ " +
                      " and tmpl2.ItemID = '{3}' " +
                      " and tmpl1.RoleID is null)" +
                      " order by RoleName,CompanyName";
      }
      else
      {
        // At phase level (parentid equals templateid), persons are grouped by person, user name
        // and EventType. They get a fixed 'W' permission and a MajorMiniorType of 2. SubCount is
        // then recalculated from the phase's overridden roles.
        isPhasePermission = true;
        andquery = "SELECT  " +
                    "tmpl.ItemID as ItemId, " +
                    "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    "tmpl.Permission  AS PermissionValue, " +
                    "tmpl.EventType as NotificationEvent," +
                    "subroles.SubCount as SubCount, " +
                    "0 as IsPersonPermission,TMPL.MajorMinorType MajorMinorType," +
                    "NULL AS PersonId " +
                    "FROM AMS_Roles as rls" +
                    "  INNER JOIN AMS_COMPANY cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    " and {2}" +
                    " INNER JOIN AMS_TEMPLATEROLE tmpl " +
                    "on tmpl.RoleID = rls.RoleID " +
                    "and " +
                    "tmpl.ItemID ='{1}' " +
                    "and tmpl.TemplateID ='{0}' " +
                    " LEFT JOIN " +
                    " (SELECT " +
                    " mjr.WFMajorItemID, " +
                    " mjr.TemplateID,tr1.roleid as RoleID,count(*) as SubCount" +
                    " FROM AMS_WFMinorItemTpl mnr " +
                    " INNER JOIN AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID = mnr.WFMajorItemID " +
                    " INNER JOIN ams_templaterole tr1 on tr1.ItemID = mnr.WFMinorItemID " +
                    " INNER JOIN ams_templaterole tr2 on tr2.ItemID = mjr.WFMajorItemID " +
                    "WHERE tr1.RoleID = tr2.RoleID " +
                    " GROUP BY mjr.WFMajorItemID ,mjr.TemplateID,tr1.roleid " +
                    " ) as subroles on subroles.RoleID = rls.RoleID " +
                    " and tmpl.ItemID = subroles.WFMajorItemID and tmpl.TemplateID= subroles.TemplateId " +
                    "UNION ALL " +
                    "SELECT " +
                    " tmpl.ItemID as ItemId, " +
                    " cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    " rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    " tmpl.Permission  AS PermissionValue, " +
                    " tmpl.EventType as NotificationEvent,0 as SubCount,0 as IsPersonPermission,TMPL.MajorMinorType MajorMiniorType,NULL AS PersonId " +
                    " FROM AMS_Roles as rls" +
                    " INNER JOIN AMS_Company cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    "  and {2} " +
                    "AND rls.RoleID NOT IN " +
                    " (SELECT " +
                    " RoleID FROM ams_templaterole  " +
                    "where ItemID ='{1}' AND RoleID IS NOT NULL " +
                    " ) " +
                    " LEFT OUTER JOIN ams_templaterole tmpl on tmpl.RoleID = rls.RoleID and tmpl.ItemID ='{3}' " +
                    " UNION ALL  " +
                    "   SELECT allrls.PersonID_ ItemId, allrls.PersonID_ AS CompanyId,'Add User/Group' AS CompanyName, allrls.PersonID_ AS RoleId, " +
                     " allrls.UserName AS RoleName,  'W' as PermissionValue,allrls.EventType as NotificationEvent,0 SubCount,  1 as IsPersonPermission,  2 as MajorMiniorType, allrls.PersonID_ " +
                    " from (select  tr.PersonID_, pr.UserName,tr.EventType from AMS_TemplateRole tr" +
                    " inner join AMS_Person pr on pr.PersonID = tr.PersonID_ and tr.TemplateID = '{0}' and ItemID = '{1}' and tr.PersonID_ is not null" +
                    " group by PersonID_, pr.UserName,tr.EventType) allrls" +
                    " where allrls.PersonID_ is not null " +
                    " order by RoleName,CompanyName";
      }

      var query = string.Empty;

      // The placeholders are {0} template id, {1} object id, {2} the company filter and {3} parent
      // id. The same template is reused for both step and phase queries.
      query = string.Format(andquery, EscapeSqlValue(templateid), EscapeSqlValue(objectId), companyWhere, EscapeSqlValue(parentid));
      var result = this.GetGridResults<WFM.Data.ViewModels.TemplateObjectPermission>(query);

      if (isPhasePermission)
      {
        var phaseRoles = GetOverRiddenRolesforPhase(objectId);
        result = GetPhaseRoles(result, phaseRoles).ToList();
      }

      return result;

    }

    /// <summary>
    /// For each overridden child role, the first phase row with the same RoleId gets SubCount set
    /// to int.Parse of the role's Text. For example, Value R1 and Text "3" give SubCount 3. Child
    /// roles with no matching row are skipped.
    /// </summary>
    private IEnumerable<TemplateObjectPermission> GetPhaseRoles(IEnumerable<TemplateObjectPermission> phaseRoles, IEnumerable<SelectListItem> chieldRoles)
    {
      foreach (var roleItme in chieldRoles)
      {
        var hasrole = phaseRoles.Where(m => m.RoleId.Equals(roleItme.Value)).FirstOrDefault();
        if (hasrole != null)
        {
          phaseRoles.Where(m => m.RoleId.Equals(roleItme.Value)).FirstOrDefault().SubCount = int.Parse(roleItme.Text);
        }
      }

      return phaseRoles;
    }


    /// <summary>
    /// Method to get data dictionary details.
    /// </summary>
    /// <param name="objectId">Phase or step id</param>
    /// <param name="templateid">Workflowid</param>
    /// <param name="parentid">phase id whose permission has to be compared.</param>
    ///  <param name="companyId">company in which users needs to search.</param>
    /// <returns>List<TemplateObjectPermission></returns>
    private IEnumerable<TemplateObjectPermission> GetObjectDataPermissions(string objectId, string templateid, string parentid, string companyId)
    {

      // Uses the same company filter rule as GetObjectPermissions. The filter is built from
      // CurrentUser, not from the companyId argument.
      var companyWhere = string.Empty;
      if (this.CurrentUser.IsServicerCompanyUser)
      {
        if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.DataServicer)
              || AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.ReportingOnly))
        {

          companyWhere = string.Format("rls.SCompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
        else
        {

          companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
        }
      }
      else
      {

        companyWhere = string.Format("rls.CompanyID = '{0}'", this.CurrentUser.CompanyId);
      }

      // The first half lists roles that have a row on the object, plus a SubCount of the elements
      // in the data group that carry the same role. The second half lists every other role in the
      // company, left-joined to the parent's permission. A role with no row on either appears with
      // a null permission.
      string query = "SELECT  " +
                    "tmpl.ItemID as ItemId, " +
                    "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    "tmpl.Permission  AS PermissionValue, " +
                    "tmpl.EventType as NotificationEvent," +
                    "subroles.SubCount " +
                    "FROM AMS_Roles as rls" +
                    "  INNER JOIN AMS_Company cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    "  and {2} " +
                    "inner join ams_templaterole tmpl " +
                    "on tmpl.RoleID = rls.RoleID " +
                    "and " +
                    "tmpl.ItemID ='{1}' " +
                    "   and tmpl.TemplateID ='{0}' " +
                    "left join " +
                    " ( select mjr.DataMajorItemID,tr1.templateid, tr1.roleid as RoleID,count(*) as SubCount" +
                    "  from AMS_DataMinorItemTpl mnr " +
                    "  inner join AMS_DataMajorItemTpl mjr on mjr.DataMajorItemID = mnr.DataMajorItemID" +
                    "  join ams_templaterole tr1 on tr1.ItemID = mnr.DataMinorItemID" +
                    "  inner join ams_templaterole tr2 on tr2.ItemID = mjr.DataMajorItemID" +
                    "  where tr1.RoleID = tr2.RoleID" +
                    "  Group by mjr.DataMajorItemID ,tr1.templateid,tr1.roleid      " +
                    "  ) " +
                    "as subroles on subroles.RoleID = rls.RoleID " +
                    "and tmpl.ItemID = subroles.DataMajorItemID and tmpl.TemplateID = subroles.TemplateID " +
                    " UNION all " +
                    "    SELECT  " +
                    "tmpl.ItemID as ItemId, " +
                    "cmp.CompanyID AS CompanyId,cmp.CompanyName AS CompanyName, " +
                    "rls.RoleID AS RoleId,rls.RoleName AS RoleName, " +
                    "tmpl.Permission  AS PermissionValue, " +
                    "tmpl.EventType as NotificationEvent,0 as SubCount" +
                    "    FROM AMS_Roles as rls" +
                    "    INNER JOIN AMS_Company cmp " +
                    " on cmp.CompanyID = rls.CompanyID " +
                    "  and {2} " +
                    "and " +
                    "  rls.RoleID not in (select  RoleID from ams_templaterole  where ItemID ='{1}' and RoleID is not null)" +
                    "    left outer join ams_templaterole tmpl on tmpl.RoleID = rls.RoleID and " +
                    "tmpl.ItemID ='{3}' " +
                    "    and tmpl.TemplateID ='{0}' ORDER BY  " +
                    " cmp.CompanyName, " +
                    "rls.RoleName ";

      query = string.Format(query, EscapeSqlValue(templateid), EscapeSqlValue(objectId), companyWhere, EscapeSqlValue(parentid));

      var result = this.GetGridResults<WFM.Data.ViewModels.TemplateObjectPermission>(query);
      return result;

    }
    #endregion
    #region Template Work flow methodss

    /// <summary>
    /// Method to get the cooditioned phase options. 
    /// </summary>
    /// <param name="conditionId">Condtion ID</param>
    /// <param name="branchOptions">Possible Phases to conditions will bring to from this Phase</param>
    /// <returns></returns>
    private IEnumerable<WFMConditionOptions> GetCoditionPhaseOptions(string conditionId, IEnumerable<SelectListItem> branchOptions, string majorItemId)
    {
      // Builds one option per condition option. Each option holds its own copy of branchOptions.
      // OptionID starts as the condition id and is then replaced by the linked phase for a
      // matching branch step, or by EmptyKey's value when there is none.
      var conditionBrachOptions = new List<WFMConditionOptions>();
      var options = ConditionOption.get_All_In_Condition(this.dbProvider, conditionId);
      var conditions = this.GetPhaseConditionBranchs(majorItemId);
      foreach (ConditionOption Coption in options)
      {
        var Option = new WFMConditionOptions();
        Option.OptionValue = Coption.OptionContent;
        Option.OptionID = Coption.ConditionID;
        Option.BranchToList = branchOptions.ToList();

        var emptyValue = WFMEnums.EmptyKey.Value;

        if (conditions.Any())
        {
          // A branch step matches when its SelectionValue equals the option content. Its
          // NextItemID is resolved through GetLinkedPhase, so a target above type 1000 is followed
          // one step on.
          var sCondition = conditions.Where<SelectListItem>(m => m.Value.Equals(Option.OptionValue)).FirstOrDefault<SelectListItem>();
          if (sCondition != null)
          {

            string link = GetLinkedPhase(sCondition.Text);
            Option.OptionID = link;
          }
          else
          {
            Option.OptionID = emptyValue;
          }
        }
        else
        {
          Option.OptionID = emptyValue;
        }

        conditionBrachOptions.Add(Option);
      }

      return conditionBrachOptions;
    }

    /// <summary>
    /// Gets phases in the workflow except mentioned phase. 
    /// </summary>
    /// <param name="TemplateId">Workflow id</param>
    /// <param name="MajorItemId">Phase to be excluded</param>
    /// <returns>Dropdownlist</returns>
    private IEnumerable<SelectListItem> GetMajorItemTobRanch(string TemplateId, string MajorItemId)
    {
      // The phases of the template, except MajorItemId, read through SqlBranchPhase. EmptyKey is
      // inserted first so that "no branch" can be chosen.
      string strBrachs = string.Empty;
      strBrachs = string.Format(SqlBranchPhase, EscapeSqlValue(TemplateId), EscapeSqlValue(MajorItemId));
      var branchList = this.GetGridResults<SelectListItem>(strBrachs).ToList();
      branchList.Insert(0, WFMEnums.EmptyKey);
      return branchList;
    }

    /// <summary>
    /// Prepares the template phase model using Database values.
    /// </summary>
    /// <param name="phaseItem"></param>
    /// <returns></returns>
    private TemplatePhase GetPhaseItem(WFMajorItemTpl phaseItem)
    {
      var model = new TemplatePhase();
      model.WFMajorItemID = phaseItem.WFMajorItemID;
      model.TemplateID = phaseItem.TemplateID;
      model.WFMajorItemName = phaseItem.WFMajorItemName;
      // The stored integer is converted to WFMajorItemType through Enum.ToObject. A number with no
      // named member still converts.
      model.WFMajorItemType = (WFMajorItemType)Enum.ToObject(typeof(WFMajorItemType), phaseItem.WFMajorItemType);
      model.WFMinorCnt = phaseItem.WFMinorCnt;
      model.SortOrder = phaseItem.SortOrder;
      model.ASWorkflowID = phaseItem.ASWorkflowID;
      model.PreviousItemID = phaseItem.PreviousItemID;
      model.NextItemID = phaseItem.NextItemID;

      // NextItemID is resolved through GetLinkedPhase whenever the phase links to a branch or has
      // a next id. An item above type 1000 is replaced by the phase it points to.
      if (phaseItem.nLinkToBranch == 1)
      {
        model.NextItemID = GetLinkedPhase(phaseItem.NextItemID);
      }
      else if (!string.IsNullOrEmpty(phaseItem.NextItemID))
      {
        model.NextItemID = GetLinkedPhase(phaseItem.NextItemID);
      }
      model.nLinkToBranch = phaseItem.nLinkToBranch;
      model.nLinkToMerge = phaseItem.nLinkToMerge;
      return model;
    }

    /// <summary>
    /// Gets linked phase id. 
    /// </summary>
    /// <param name="nextitemid">Linked next id</param>
    /// <returns>Phaseitem ID</returns>
    private string GetLinkedPhase(string nextitemid)
    {
      // Returns the given id when its phase type is 1000 or less. For a higher type it returns the
      // NextItemID of that item, following a single hop. For example, id X of type 1001 with next
      // Y returns Y. An unknown id returns an empty string.
      var nextMajorItemId = string.Empty;
      string NextPhaseFormat = string.Format("select WFMajorItemID as Value,WFMajorItemType as Text from AMS_WFMAJORITEMTPL where WFMajorItemID = '{0}'", EscapeSqlValue(nextitemid));
      var phase = GetGridResultsObject<SelectListItem>(NextPhaseFormat);
      if (phase != null && !string.IsNullOrEmpty(phase.Text))
      {
        if ((int.Parse(phase.Text)) <= 1000)
        {
          nextMajorItemId = phase.Value.ToString();
        }
        else
        {
          // The inner select takes the NextItemID of the first matching row, and the outer query
          // re-reads that row so its id is returned.
          NextPhaseFormat = string.Format("SELECT WFMajorItemID as Value,wfmajorItemType as Text FROM AMS_WFMajorItemTpl WHERE WFMajorItemID in (SELECT top 1 NextItemID FROM AMS_WFMajorItemTpl WHERE WFMajorItemID ='{0}')", EscapeSqlValue(nextitemid));
          phase = GetGridResultsObject<SelectListItem>(NextPhaseFormat);
          nextMajorItemId = phase.Value.ToString();
        }
      }

      return nextMajorItemId;
    }

    /// <summary>
    /// Lists the template's data groups through sqldataMjorItems. Step details use it for the data
    /// group to collect.
    /// </summary>
    private IEnumerable<SelectListItem> GetDataMajorItemsList(string templateid)
    {
      string getDataMajorItems = string.Empty;
      getDataMajorItems = string.Format(sqldataMjorItems, EscapeSqlValue(templateid));
      return this.GetGridResults<SelectListItem>(getDataMajorItems);
    }

    /// <summary>
    /// Gets Condition to List.
    /// </summary>
    /// <param name="TemplateId">Workflow id</param>
    /// <param name="dataElementId">data element id</param>
    /// <returns></returns>
    private IEnumerable<SelectListItem> GetTemplateCondition(string TemplateId, string dataElementId = null)
    {
      // The template id is formatted into slqTemplateCondition first. The exclusion clause is then
      // appended and formatted a second time, so the text produced by the first format must
      // contain no braces.
      var getTemplateConditionFormat = string.Format(slqTemplateCondition, EscapeSqlValue(TemplateId));
      if (!string.IsNullOrEmpty(dataElementId))
      {
        getTemplateConditionFormat = getTemplateConditionFormat + " AND MinorItemID !='{0}'";
        getTemplateConditionFormat = string.Format(getTemplateConditionFormat, EscapeSqlValue(dataElementId));
      }

      getTemplateConditionFormat = getTemplateConditionFormat + " order by ItemName asc";
      var conditionList = this.GetGridResults<SelectListItem>(getTemplateConditionFormat).ToList();
      // EmptyKey always takes index 0, after sorting by ItemName. Callers that take FirstOrDefault
      // get this placeholder unless a selection is stored.
      conditionList.Insert(0, WFMEnums.EmptyKey);
      return conditionList;
    }

    /// <summary>
    /// Returns the raw options of a condition from ConditionOption, without mapping.
    /// </summary>
    private IList GetTemplateConditionOptions(string conditionId)
    {
      return ConditionOption.get_All_In_Condition(this.dbProvider, conditionId);
    }


    /// <summary>
    /// Prepares the template Step model using Database values.
    /// </summary>
    /// <param name="PhaseItem"></param>
    /// <returns></returns>
    private WFM.Data.ViewModels.TemplateStep GetStepItem(WFMinorItemTpl PhaseItem)
    {
      // Maps a stored step onto the view model. The StepDetails casts set members declared on
      // StepDetails, including StepType, which is converted from the stored integer, and both
      // popup and site URL from PopupFileNameURL.
      var model = new WFM.Data.ViewModels.TemplateStep();
      model.WFMinorItemID = PhaseItem.WFMinorItemID;
      model.WFMajorItemID = PhaseItem.WFMajorItemID;
      model.WFMinorItemDesc = PhaseItem.WFMinorItemDesc;
      model.WFMinorItemType = PhaseItem.WFMinorItemType;
      ((StepDetails)model).StepType = (WFMinorStepType)model.WFMinorItemType;
      ((StepDetails)model).PopupFileNameURL = PhaseItem.PopupFileNameURL;
      ((StepDetails)model).CustomSiteUrl = PhaseItem.PopupFileNameURL;
      model.PopupWindowHeight = PhaseItem.PopupWindowHeight;
      model.PopupWindowWidth = PhaseItem.PopupWindowWidth;
      model.Required = PhaseItem.Required;
      model.SortOrder = PhaseItem.SortOrder;
      model.TimeSpentIncrement = PhaseItem.TimeSpentIncrement;
      model.SendNoticeSC = PhaseItem.SendNoticeSC;
      model.SendNoticeCustomer = PhaseItem.SendNoticeCustomer;
      ((StepDetails)model).WFDataMajorItemId = PhaseItem.WFDataMajorItem;
      model.TrackforWFSLA = PhaseItem.TrackSLA;
      model.TrackStepSLA = PhaseItem.TrackStepSLA;
      model.DuePeriod = PhaseItem.DuePeriod;
      model.RiskPeriod = PhaseItem.RiskPeriod;
      model.EmailStepInitialized = PhaseItem.EmailStepComplete;
      model.EmailTemplateIdInitialized = PhaseItem.EmailTemplateIdStepComplete;
      model.EmailRollback = PhaseItem.EmailRollback;
      model.EmailTemplateIdRollback = PhaseItem.EmailTemplateIdRollback;
      model.EmailEdit = PhaseItem.EmailEdit;
      model.EmailTemplateIdEdit = PhaseItem.EmailTemplateIdEdit;
      model.EmailStepCompleted = PhaseItem.EmailStepCompleted;
      model.EmailTemplateIdStepCompleted = PhaseItem.EmailTemplateIdStepCompleted;
      model.PreviousItemID = PhaseItem.PreviousItemID;
      model.NextItemID = PhaseItem.NextItemID;
      ((StepDetails)model).ConditionItemID = PhaseItem.ConditionItemID;
      ((StepDetails)model).ConditionSelectionValue = PhaseItem.SelectionValue;
      ((StepDetails)model).ConditionStatus = PhaseItem.ConditionStatus;
      model.SelectionText = PhaseItem.SelectionValue;
      model.LimitToAssingedUsers = PhaseItem.LimitToAssingedUsers;
      model.PreferredRoleToNotify = PhaseItem.PreferredRoleToNotify;

      // CollectDGForStep is 1 only when the step names a data group that is neither empty nor the
      // empty GUID. Otherwise it is 0.
      if (!string.IsNullOrEmpty(PhaseItem.WFDataMajorItem) && PhaseItem.WFDataMajorItem != Guid.Empty.ToString())
      {
        ((StepDetails)model).CollectDGForStep = 1;
      }
      else
      {
        ((StepDetails)model).CollectDGForStep = 0;
      }

      return model;
    }


    /// <summary>
    /// Builds the WFMajorInfo record for a phase from the stored phase, its template and the posted
    /// model. The previous and next ids start as the zero GUID and are then replaced by the stored
    /// values.
    /// </summary>
    private WFMajorInfo GetTemplateInfor(TemplatePhase templatePhase)
    {
      var sysetnCompanyId = new AMSWebApplication.TemplateItemInfo();
      var sysWFMajorInfo = WFMajorItemTpl.get_Instance(this.dbProvider, templatePhase.WFMajorItemID);

      var model = new WFMajorInfo();
      var thisTemplate = Template.get_Instance(this.dbProvider, templatePhase.TemplateID);
      model.strNextItemID = this.dbProvider.GetZeroGuid().ToString();
      model.strPreviousItemID = this.dbProvider.GetZeroGuid().ToString();
      model.strItemID = templatePhase.WFMajorItemID;
      model.strTemplateID = templatePhase.TemplateID;
      model.strTemplateName = thisTemplate.TemplateName;
      model.strTemplateFileURL = thisTemplate.TemplateFilePathURL;
      model.strItemName = templatePhase.WFMajorItemName;
      model.nItemType = (int)templatePhase.WFMajorItemType;
      model.nSortOrder = templatePhase.SortOrder;
      model.nAsWorkflowID = templatePhase.ASWorkflowID;
      model.nAppCount = thisTemplate.ApplicationCount;
      model.strConditionID = string.Empty;
      // A condition id is recorded only for a phase that links to a branch and has conditions. The
      // condition status is then set to 1.
      if (templatePhase.nLinkToBranch == 1 && templatePhase.Conditions.Any())
      {
        model.strConditionID = templatePhase.PhaseConditionId;
        model.nConditionStatus = 1;
      }

      model.strPreviousItemID = sysWFMajorInfo.PreviousItemID;
      model.strNextItemID = sysWFMajorInfo.NextItemID;
      model.nLinkToBranch = sysWFMajorInfo.nLinkToBranch;
      model.nLinkToMerge = sysWFMajorInfo.nLinkToMerge;

      // The add-new fields start as "None" with the zero GUID. SetPropertiesForBranching sets them
      // for callers that add after this phase.
      model.strPrevItemTypeForAddNew = "None";
      model.strPrevItemIDForAddNew = this.dbProvider.GetZeroGuid().ToString();
      return model;
    }

    /// <summary>
    /// Gets Phase item type.
    /// </summary>
    /// <param name="majorItemId">phase item id.</param>
    /// <returns>int</returns>
    private int GetMajorItemType(string majorItemId)
    {
      // Reads the type of one phase through sqlMajotItemType. The phase must exist, because the
      // scalar is parsed directly.
      var query = string.Format(sqlMajotItemType, EscapeSqlValue(majorItemId));
      return int.Parse(this.dbProvider.ExecuteScalar(CommandType.Text, query).ToString());
    }

    /// <summary>
    /// Returns the single scalar read by sqlsuamsCompanyId as a string. A null result would throw
    /// on ToString.
    /// </summary>
    private string GetSystemCompanyId()
    {
      var sCompanyId = this.dbProvider.ExecuteScalar(CommandType.Text, sqlsuamsCompanyId).ToString();
      return sCompanyId;
    }

    /// <summary>
    /// Sets the item that a newly added phase follows. When the current phase links to a branch,
    /// that item is the branch phase. For a Branch, it is the step under it whose condition id and
    /// description match. Otherwise it is the current phase.
    /// </summary>
    private void SetPropertiesForBranching(WFMajorItemTpl currentMajor, WFMajorInfo wfMajorInfoForBranching, string conditionID, string conditionValue)
    {
      int type = 0;
      if (1 == currentMajor.nLinkToBranch)
      {
        // For a branch link, the next phase is the anchor. If that phase cannot be loaded, the
        // type becomes 0 and the name becomes a non-breaking space.
        wfMajorInfoForBranching.strPrevItemIDForAddNew = currentMajor.NextItemID;
        WFMajorItemTpl nextItemIn = WFMajorItemTpl.get_Instance(this.dbProvider, currentMajor.NextItemID);
        if (nextItemIn != null)
        {
          type = nextItemIn.WFMajorItemType;
          wfMajorInfoForBranching.strPrevItemNameForAddNew = nextItemIn.WFMajorItemName;
        }
        else
        {
          type = 0;
          wfMajorInfoForBranching.strPrevItemNameForAddNew = "&nbsp;";
        }
      }
      else
      {
        wfMajorInfoForBranching.strPrevItemIDForAddNew = currentMajor.WFMajorItemID;
        type = currentMajor.WFMajorItemType;
        wfMajorInfoForBranching.strPrevItemNameForAddNew = currentMajor.WFMajorItemName;
      }

      // An empty anchor id gives "None" and the zero GUID. A Branch anchor looks for its condition
      // value step.
      if (wfMajorInfoForBranching.strPrevItemIDForAddNew != string.Empty)
      {
        if (type == (int)WFMajorItemType.Branch)
        {
          wfMajorInfoForBranching.strPrevItemTypeForAddNew = "Branch";

          // The filter matches the step under the branch whose ConditionItemID and description
          // equal the condition and value passed in. The first match replaces the anchor id. With
          // no match, the branch phase id stays.
          var ht1 = new System.Collections.Hashtable();
          ht1.Add("WFMajorItemID", wfMajorInfoForBranching.strPrevItemIDForAddNew);
          ht1.Add("ConditionItemID", conditionID);
          ht1.Add("WFMinorItemDesc", conditionValue);
          var wfMinorItems = WFMinorItemTpl.get_All_By_Filter(this.dbProvider, ht1);
          if (wfMinorItems != null && wfMinorItems.Count > 0)
          {
            WFMinorItemTpl conditionValuesItem = (WFMinorItemTpl)wfMinorItems[0];
            wfMajorInfoForBranching.strPrevItemIDForAddNew = conditionValuesItem.WFMinorItemID;
          }
        }
        else
        {
          wfMajorInfoForBranching.strPrevItemTypeForAddNew = "Regular";
        }
      }
      else
      {
        wfMajorInfoForBranching.strPrevItemTypeForAddNew = "None";
        wfMajorInfoForBranching.strPrevItemIDForAddNew = this.dbProvider.GetZeroGuid().ToString();
      }
    }

    /// <summary>
    /// Returns an empty string whatever clientID is passed.
    /// </summary>
    protected string GetValueFromFormKeys(string clientID)
    {
      return string.Empty;
    }

    /// <summary>
    /// Returns the first validation row for the id from sqlDataElementValidation, or null when
    /// there is none.
    /// </summary>
    private DataElimentValidation GetDataElementValidationDetails(string validationId)
    {
      string dataElementValidationQueryFormat = string.Empty;
      dataElementValidationQueryFormat = string.Format(sqlDataElementValidation, EscapeSqlValue(validationId));
      return this.GetGridResults<DataElimentValidation>(dataElementValidationQueryFormat).FirstOrDefault();
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted SQL literal.
    /// </summary>
    /// <param name="value">Value to escape.</param>
    /// <returns>Escaped value.</returns>
    #endregion
    #region OPENAPI
    public IEnumerable<WFM.Data.ViewModels.AsApiParameters> GetMethodParams(string methodId, string WFMinorItemID)
    {
      // Lists every parameter of an AS API method with its definition, index and URL. Saved values
      // come only from parameterType 1 rows for this step, so parameters without one come back
      // with null values. The DataType comes from the data element whose id equals the saved
      // value.
      var getParameters = string.Format("select me.ParameterId,me.ParameterName,params.ParamValue ParameterValue, me.ParameterIndex, me.WebAPIId WebApiId, params.parameterType ParameterType, MultivalueReference,mt.WebAPIUrl as ApiUrl ,me.ParameterDescription as  ParameterDescription ,dm.DataType  as DataType from AMS_AsIntegrationMethodParams me inner join  AMS_AsIntegrationMethods mt on mt.WebAPIId = me.WebAPIId " +
          " left outer join AMS_ASINTEGRATIONMETHOD_DATAITEM_PARAMS params " +
          " on mt.WebAPIId = params.WebAPIId and me.ParameterIndex = params.ParameterIndex " +
          " and params.parameterType=1 and params.WFMinorItemID = '{1}' left outer join AMS_DataMinorItemTpl dm on dm.DataMinorItemID = params.ParamValue  " +
          "where mt.WebAPIId = '{0}' ", EscapeSqlValue(methodId), EscapeSqlValue(WFMinorItemID));
      return this.GetGridResults<WFM.Data.ViewModels.AsApiParameters>(getParameters);
    }
    #endregion


  }
  #endregion
}
