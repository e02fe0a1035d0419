using AdminStudio.Configuration;
using AdminStudio.Data;
using AdminStudio.Data.Model;
using AdminStudio.Data.Model.DataElement.Repository;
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

namespace WFM.DataService
{
    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {
        public IEnumerable<TemplateNode> GetTemplateDataItems(string templateId)
        {
            string sqlQuery = string.Empty;
            sqlQuery = string.Format(sqlDataelemntNav, EscapeSqlValue(templateId));
            return GetGridResults<TemplateNode>(sqlQuery);
        }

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
                selectList.Where(m => m.Value.Equals(webserviceId)).FirstOrDefault().Selected = true;
            }

            return selectList;
        }

        private int GetDatEntryStepsCount(string templateid)
        {
            string datEntryStepsQry = string.Format(@"SELECT count(*) FROM AMS_WFMinorItemTpl mnr inner join AMS_WFMajorItemTpl mjr on mjr.WFMajorItemID=mnr.WFMajorItemID and mjr.TemplateID='{0}' and mnr.WFMinorItemType =0",
                 EscapeSqlValue(templateid));
            return int.Parse(dbProvider.ExecuteScalar(CommandType.Text, datEntryStepsQry).ToString());
        }

        private WebServiceInvoker GetWebService(DataElementParams dataParams)
        {
            WebServiceInvoker _wsi = null;
            ExternalWebServiceSources web = null;
            string Username = string.Empty;
            string Password = string.Empty;
            string Domain = string.Empty;

            if (dataParams.WebServiceId != null)
            {
                if (dataParams.DataMinorItemID != null && dataParams.DataMinorItemID != Guid.Empty.ToString())
                {
                    ExternalWebService_DataItem dataItem = ExternalWebService_DataItem.get_Instance_By_MinorID(dbProvider, dataParams.DataMinorItemID);

                    if (dataItem != null)
                    { 
                        if (dataItem.SOURCE_DATA != null)
                        {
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
                    if (m.ReturnType.IsArray)
                    {
                        Type arrayElementType = AMS_FUNCTION.GetEncompassedReferredOrCollectedType(m.ReturnType);
                        if (arrayElementType.BaseType == null ||
                            arrayElementType.BaseType.Name != "DropDownListDataSourceBase")
                            continue;
                        isDropdownListSource = true;
                    }

                    paramCount = 0;

                    if ((m.ReturnType.Equals(typeof(DataSet)) || m.ReturnType.Equals(typeof(string))) || isDropdownListSource)
                    {
                        foreach (var x in m.GetParameters())
                        {
                            if (!x.ParameterType.Equals(typeof(Int32)) && !x.ParameterType.Equals(typeof(string)))
                            {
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

        private int GetParentDataType(string majorItemId)
        {
            string parentTypeQry = string.Format("select DataMajorItemType from AMS_DataMajorItemTpl WHERE DataMajorItemID ='{0}'",
                EscapeSqlValue(majorItemId));
            return int.Parse(dbProvider.ExecuteScalar(CommandType.Text, parentTypeQry).ToString());
        }

        private IEnumerable<WFMConditionOptions> GetMethodParameterInfo(DataElementParams dataParams, WebServiceInvoker _wsi, out string paramReturnType, out IEnumerable<WebserviceParam> serviceParamValues)
        {
            paramReturnType = string.Empty;

            WFMConditionOptions option = null;
            List<WFMConditionOptions> optionList = new List<WFMConditionOptions>();

            serviceParamValues = null;

            if (_wsi != null)
            {
                if (!_wsi.IsConnected)
                {
                    _wsi.Connect();
                }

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
                                option.BranchToList = GetDefaultParametertems(new List<SelectListItem>());
                                option.BranchToList = option.BranchToList.Concat(dataElements);
                                if (serviceParamValues != null && serviceParamValues.Any() && serviceParamValues.Any())
                                {
                                    WebserviceParam paramvalues = serviceParamValues.Where(m => m.WebMethod.Equals(methodInfo.Name) && m.ParameterName.Equals(pi.Name)).FirstOrDefault();

                                    if (paramvalues != null)
                                    {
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

            return string.Join(",", _result.Select(m => m.Value).ToArray());
        }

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

        private IEnumerable<SelectListItem> GetDataElementList(DataElementParams dataParams)
        {
            string sqlQuery = string.Format(sqlDataElements, EscapeSqlValue(dataParams.TemplateId));
            IEnumerable<SelectListItem> dataElements = GetGridResults<SelectListItem>(sqlQuery);
            return new List<SelectListItem> { new SelectListItem() { Text = "User Defined", Value = "1" } }.Concat(dataElements);
        }

        private IEnumerable<SelectListItem> GetDefaultParametertems(List<SelectListItem> selectList)
        {
            selectList.Add(new SelectListItem() { Text = "Built-in: Username", Value = "101" });
            selectList.Add(new SelectListItem() { Text = "Built-in: Domain", Value = "102" });
            selectList.Add(new SelectListItem() { Text = "Built-in: Domain\\Username", Value = "103" });

            return selectList;
        }

        private IEnumerable<SelectListItem> PopulateASWorkflowList(string nASWorkFlowID)
        {
            Enum.Parse(typeof(WFMEnums.WFMajorItemType), nASWorkFlowID, true);

            List<SelectListItem> selectList = new List<SelectListItem>();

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
            return int.Parse(dbProvider.ExecuteScalar(CommandType.Text, nextsortorderqry).ToString()) + 10;
        }

        private IEnumerable<SelectListItem> GetPhaseConditionBranchs(string wfmajorItem)
        {
            string datasourceQuery = string.Format(@" select SelectionValue as Value,NextItemID as Text from AMS_WFMinorItemTpl where WFMajorItemID in 
                (select NextItemID from AMS_WFMajorItemTpl where WFMajorItemID ='{0}')", EscapeSqlValue(wfmajorItem));

            return GetGridResults<SelectListItem>(datasourceQuery);
        }

        private IEnumerable<SelectListItem> GetApprovalTemplates()
        {
            return GetGridResults<SelectListItem>(sqlApprovalTemplates);
        }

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

        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
