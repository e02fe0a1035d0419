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
        public TemplateDataMajorItem GetTemplateDataGroup(string itemID, WFMEnums.ModelAction actionType)
        {
            TemplateDataMajorItem aSDataGroupinfo = new TemplateDataMajorItem()
            {
                TemplateID = itemID,
                SortOrder = GetNextSortOrder(WFMEnums.TemplateObjectType.Template, itemID)
            };

            if (aSDataGroupinfo.SortOrder == 10)
            {
                aSDataGroupinfo.IsFirstGroup = 1;
            }
            else
            {
                aSDataGroupinfo.IsFirstGroup = 0;
            }
            aSDataGroupinfo.InitialCollectionCount = 2;
            aSDataGroupinfo.TemplateInUse = false;

            if (actionType == WFMEnums.ModelAction.Update)
            {
                DataMajorItemTpl dataProperty = DataMajorItemTpl.get_Instance(dbProvider, itemID);
                aSDataGroupinfo = GetDataGroupFromNativeObject(dataProperty);

                aSDataGroupinfo.IsSytemTemplate = IsSystemTemplate(dataProperty.TemplateID);
                aSDataGroupinfo.SortOrders = GetObjectSortOrders(dataProperty.TemplateID, dataProperty.DataMajorItemID, "",
                    "D");

                AMSBusinessLayer.Template aSTemplate = GetTemplateStatus(aSDataGroupinfo.TemplateID);
                if (aSTemplate.ProjectCount > 0 && aSTemplate.ApplicationCount > 0)
                {
                    aSDataGroupinfo.TemplateInUse = true;
                }

                aSDataGroupinfo.InitialCollectionCount = AdminStudio.Data.RelationalObjects.DataMajorItemTpl.InitialCollectionCount(dbProvider, aSDataGroupinfo.TemplateID);
            }
            else
            {
                aSDataGroupinfo.DataMajorItemID = Guid.Empty.ToString();
                aSDataGroupinfo.SortOrders = GetObjectSortOrders(itemID, aSDataGroupinfo.DataMajorItemID, "",
                    "D");
            }

            if (IsASTypeExists(dbProvider, aSDataGroupinfo.TemplateID, itemID, sqlGetASTypeCountForDataGroup))
            {
                aSDataGroupinfo.ItemType.Remove(aSDataGroupinfo.ItemType.Where(m => m.Value.Equals(WFMEnums.TemplateDataGroupType.ADSI.ToString())).FirstOrDefault());
            }

            aSDataGroupinfo.DataGroupPermissions = GetObjectDataPermissions(aSDataGroupinfo.DataMajorItemID, aSDataGroupinfo.TemplateID, Guid.Empty.ToString(),
                CurrentUser.CompanyId);

            aSDataGroupinfo.Conditions = GetTemplateCondition(aSDataGroupinfo.TemplateID, null);
            if (aSDataGroupinfo.Conditions.Any())
            {
                if (!string.IsNullOrEmpty(aSDataGroupinfo.ConditionItemID))
                {
                    aSDataGroupinfo.ConditionOptions.BranchToList = GetConditonOptions(aSDataGroupinfo.ConditionItemID);
                    aSDataGroupinfo.ConditionOptions.MultiSelectList = GetSelectdList(aSDataGroupinfo.SelectionValue, aSDataGroupinfo.ConditionOptions.BranchToList);
                    aSDataGroupinfo.ConditionOptions.OptionValue = aSDataGroupinfo.SelectionValue;
                }
                else
                {
                    aSDataGroupinfo.ConditionOptions.BranchToList = GetConditonOptions((aSDataGroupinfo.Conditions.FirstOrDefault().Value));
                    if (aSDataGroupinfo.ConditionOptions.BranchToList.Any())
                    {
                        aSDataGroupinfo.ConditionOptions.BranchToList.FirstOrDefault().Selected = true;
                        aSDataGroupinfo.ConditionOptions.OptionValue = aSDataGroupinfo.ConditionOptions.BranchToList.FirstOrDefault().Value;
                    }
                }
            }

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

        public TemplateDataMiniorItem GetTemplateDataElement(string dataelemtnId, string templateId, WFMEnums.ModelAction actionType)
        {
            TemplateDataMiniorItem aSDataElenetInfo = null;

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

            aSDataElenetInfo.DateElementPermissions = GetObjectDataPermissions(aSDataElenetInfo.DataMinorItemID, templateId,
            aSDataElenetInfo.DataMajorItemID, CurrentUser.CompanyId);
            DataElementParams dataElenetDetails = GetParamsForDataElement(aSDataElenetInfo);
            dataElenetDetails.TemplateId = templateId;
            aSDataElenetInfo.DataElementContent = GetDataElementContent(dataElenetDetails);

            if (aSDataElenetInfo.DataType == WFMEnums.TemplateElementType.ADSI_Person || aSDataElenetInfo.DataType == WFMEnums.TemplateElementType.ADSI_Group)
            {
                aSDataElenetInfo.DataElementContent.AsPropertyValue = aSDataElenetInfo.ColumnValueName;
                aSDataElenetInfo.DataElementContent.ASPropertiesId = aSDataElenetInfo.SelectionText;
            }

            aSDataElenetInfo.DataElementContent.IsCondition = aSDataElenetInfo.IsCondition;

            if (!string.IsNullOrEmpty(aSDataElenetInfo.Validation))
            {
                aSDataElenetInfo.DataElementContent.ValidationDetails = GetDataElementValidationDetails(aSDataElenetInfo.Validation);
                aSDataElenetInfo.DataElementContent.Validation = aSDataElenetInfo.Validation;
            }

            aSDataElenetInfo.Conditions = GetTemplateCondition(templateId, aSDataElenetInfo.DataMinorItemID);
            if (!string.IsNullOrEmpty(aSDataElenetInfo.ConditionItemID))
            {
                aSDataElenetInfo.ConditionOptions.BranchToList = GetConditonOptions(aSDataElenetInfo.ConditionItemID);
                aSDataElenetInfo.ConditionOptions.MultiSelectList = GetSelectdList(aSDataElenetInfo.SelectionText, aSDataElenetInfo.ConditionOptions.BranchToList);
            }
            else
            {
                aSDataElenetInfo.ConditionOptions.BranchToList = GetConditonOptions(aSDataElenetInfo.Conditions.FirstOrDefault().Value);
                if (aSDataElenetInfo.ConditionOptions.BranchToList.Any())
                {
                    aSDataElenetInfo.ConditionOptions.BranchToList.FirstOrDefault().Selected = true;
                }
            }

            aSDataElenetInfo.HasChildTemplates = GetChildTemplateInfo(templateId);
            aSDataElenetInfo.IsChildTemplate = IsChildTemplate(templateId);
            aSDataElenetInfo.IsCopiedElement = false;
            if (aSDataElenetInfo.IsChildTemplate)
            {
                aSDataElenetInfo.IsCopiedElement = IsNewElement(aSDataElenetInfo.DataMinorItemInternalDesc);
            }
            return aSDataElenetInfo;
        }

        private bool IsNewElement(string DataElementInterNalName)
        {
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

        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private bool GetChildTemplateInfo(string templateId)
        {
            if ((int)dbProvider.ExecuteScalar(CommandType.Text, string.Format(sqlChildTemplateInfo, EscapeSqlLiteral(templateId))) > 0)
            {
                return true;
            }
            else return false;
        }

        private bool IsChildTemplate(string templateID)
        {
            if ((int)dbProvider.ExecuteScalar(CommandType.Text, string.Format(sqlIsChildTemplate, EscapeSqlLiteral(templateID))) > 0)
            {
                return true;
            }
            else return false;
        }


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

        public IEnumerable<TemplateNode> GetTemplatePhaseItems(string templateId)
        {
            string strSql = string.Empty;
            strSql = string.Format(strSqlTemplateTree, EscapeSqlLiteral(templateId));
            return GetGridResults<TemplateNode>(strSql);
        }

        public StepDetails GetTemplateStepDetails(string wfmMiniorId, string templateid, WFMEnums.WFMinorStepType stepType, string appCatalogXMLPath)
        {
            StepDetails stepdetails = new StepDetails();
            WFMinorItemTpl tempWfmTemplate = null;
            TemplateStep stepItem = null;
            stepdetails.StepType = stepType;
            bool StepExists = false;
            string customSiteURL = "{server}";
            if (wfmMiniorId != null && wfmMiniorId != Guid.Empty.ToString())
            {
                tempWfmTemplate = WFMinorItemTpl.get_Instance(dbProvider, wfmMiniorId);
                stepItem = GetStepItem(tempWfmTemplate);
                if (stepItem != null && stepItem.WFMinorItemType == (int)stepType)
                {
                    StepExists = true;
                    stepdetails.CollectDGForStep = stepItem.CollectDGForStep;
                    stepdetails.WFDataMajorItemId = stepItem.WFDataMajorItemId;
                    stepdetails.DataItemToCollect = GetDataMajorItemsList(templateid);
                }
            }

            stepdetails.DataItemToCollect = GetDataMajorItemsList(templateid);
            switch (stepType)
            {
                case WFMEnums.WFMinorStepType.Task:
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
                    if (wfmMiniorId != Guid.Empty.ToString())
                    {
                        foreach (AMS_WfMinorStepRoles minorItem in minorSepRoles.GetRolesByStepID(wfmMiniorId))
                        {
                            stepdetails.RolesForStep.Add(minorItem.RoleID);
                        }
                    }
                    break;
                case WFMEnums.WFMinorStepType.CustomADSI:
                    if (!string.IsNullOrEmpty(GetASRootServer()))
                    {
                        IEnumerable<ASWebApiMethods> webAPIMethods = GetASMethods();
                        DataElementParams MethodParams = new DataElementParams();
                        stepdetails.ASWebApiMethods = webAPIMethods.Select(m => new SelectListItem() { Text = m.WebAPIName, Value = m.WebAPIId }).ToList();
                        ASWebApiMethods selectedMethodItem;
                        if (stepItem != null && !string.IsNullOrEmpty(stepItem.WFMajorItemID) && stepItem.WFMajorItemID != Guid.Empty.ToString())
                        {
                            selectedMethodItem = GetSelectedAPIMethod(stepItem.WFMajorItemID, stepItem.WFMinorItemID);
                            MethodParams.TemplateId = templateid;
                            stepdetails.ASAPIParams = GetDataElementList(MethodParams);
                            if (selectedMethodItem != null)
                            {
                                stepdetails.AsAPIMethodParams = GetApiParamDetails(stepItem.WFMajorItemID, stepItem.WFMinorItemID, selectedMethodItem.WebAPIId);
                                stepdetails.SelectedApiMethodId = string.IsNullOrEmpty(selectedMethodItem.WebAPIId) ? stepItem.ASWebApiMethods.FirstOrDefault().Value : selectedMethodItem.WebAPIId;
                                stepdetails.ApIURl = stepdetails.CustomSiteUrl = GetApiUrl(selectedMethodItem.WebAPIId);
                            }
                            else
                            {
                                string seltedApiId = string.IsNullOrEmpty(stepdetails.SelectedApiMethodId) ? stepdetails.ASWebApiMethods.FirstOrDefault().Value : stepdetails.SelectedApiMethodId;
                                stepdetails.ApIURl = stepdetails.CustomSiteUrl = GetApiUrl(seltedApiId);
                                stepdetails.AsAPIMethodParams = GetMethodParams(seltedApiId, stepItem.WFMinorItemID);
                            }
                        }
                        else
                        {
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
                        stepdetails.MinorItemDetails.ForEach(x => x.Selected = lstMinorDetails.Any(t => t.Text == x.Value));
                    }
                    break;
                case WFMEnums.WFMinorStepType.ASReport:
                    if (!string.IsNullOrEmpty(appCatalogXMLPath))
                    {
                        stepdetails.MinorItemDetails = new List<SelectListItem>();

                        AdminStudioReportDefinitionReader reportDefinitionReader = new AdminStudioReportDefinitionReader(appCatalogXMLPath, "");
                        IEnumerable<AdminStudioReport> allReports = reportDefinitionReader.GetTopLevelReports();

                        foreach (var report in allReports.Distinct())
                        {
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
                            stepdetails.MinorItemDetails.ForEach(x => x.Selected = lstMinorDetails.Any(t => t.Text == x.Text));
                        }
                    }
                    break;
            }
            return stepdetails;
        }

        private string GetScriptFilePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "/ScriptFiles";
        }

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

        public IEnumerable<SelectListItem> GetConditonOptions(string condtionId)
        {
            string strSql = string.Format(sqlConditionOptions, EscapeSqlLiteral(condtionId));
            return GetGridResults<SelectListItem>(strSql);
        }
    }
}
