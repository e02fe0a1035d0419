/*
 * Gathers the stored settings and selectable options for one template data element and returns
 * them as view models built from MVC SelectListItem lists. GetDataElementContent is the entry
 * point: it switches on the element type and, for each type, combines rows from the minor item's
 * selection list with lookups from integration tables, directory services, external data sources,
 * web services or XML pick-list files in the DataSourceFiles folder. All database reads go through
 * the inherited dbProvider, usually via GetGridResults over SQL text. String arguments placed into
 * SQL literals have their single quotes doubled first. A separate group of methods returns
 * integration API URLs, parameters and the configured root server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Linq;
using System.DirectoryServices;
using AdminStudio.Data.RelationalObjects;
using AdminStudio;
using AdminStudio.Data.Model.RelationalObjects;
using System.Web.Mvc;
using static WFM.Data.WFMEnums;
using WFM.Data.ViewModels;
using AdminStudio.Global;
using WFM.Data;

namespace WFM.DataService
{
    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {
        /// <summary>
        /// Get API parameter details
        /// </summary>
        /// <param name="dataMajorId"></param>
        /// <param name="DataMiniorId"></param>
        /// <param name="MethodId"></param>
        /// <returns></returns>
        public IEnumerable<AsApiParameters> GetApiParamDetails(string dataMajorId, string DataMiniorId, string MethodId)
        {
            // Parameters are looked up by method and minor item only; dataMajorId plays no part in
            // the result.
            var asApiParameters = this.GetMethodParams(MethodId, DataMiniorId);
            // Callers always get an enumerable back: a null from the lookup becomes an empty list.
            if (asApiParameters == null)
            {
                asApiParameters = new List<AsApiParameters>();
            }
            return asApiParameters;
        }

        /// <summary>
        /// Get all api Methods
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ASWebApiMethods> GetASMethods()
        {
            // Only rows with IsInternal=0 are listed, so internal integration methods never appear
            // here.
            var query = "select WebAPIId , WebAPIName ,WebAPIUrl from AMS_ASINTEGRATIONMETHODS WHERE IsInternal=0";

            return this.GetGridResults<ASWebApiMethods>(query);
        }

        /// <summary>
        /// Get API URL
        /// </summary>
        /// <param name="selectedId"></param>
        /// <returns></returns>
        public string GetApiUrl(string selectedId)
        {
            // Doubling each single quote keeps the id inside the quoted SQL literal, e.g. O'Brien
            // becomes O''Brien.
            var query = string.Format("select WebAPIUrl from AMS_ASINTEGRATIONMETHODS where WebAPIId ='{0}'", selectedId?.Replace("'", "''"));

            var urlResult = dbProvider.ExecuteScalar(CommandType.Text, query);

            // The scalar is cast directly to string, so the column value must be text.
            return (string)urlResult;
        }

        /// <summary>
        /// Get WebAPI Properties
        /// </summary>
        /// <param name="MethodId"></param>
        /// <returns></returns>
        public ASAPIProperties GetWebApiProperties(string MethodId, string TemplateID, string WFMinorItemID)
        {
            // A null or empty minor item id is replaced by the empty GUID string before it is used
            // in the parameter lookup.
            if (string.IsNullOrEmpty(WFMinorItemID))
            {
                WFMinorItemID = Guid.Empty.ToString();
            }
            var apiproperties = new ASAPIProperties
            {
                WebAPiId = MethodId
            };
            // The custom site URL starts out equal to the method's API URL and can be changed
            // separately later.
            apiproperties.CustomSiteUrl = apiproperties.APIUrl = this.GetApiUrl(MethodId);
            apiproperties.ParamsList = this.GetMethodParams(MethodId, WFMinorItemID);
            var dataParam = new DataElementParams();
            dataParam.TemplateId = TemplateID;
            // Only the template id is set on the filter, so the data element list covers the whole
            // template.
            apiproperties.ASAPIParams = this.GetDataElementList(dataParam);
            return apiproperties;

        }

        /// <summary>
        /// Get Selected api Method
        /// </summary>
        /// <param name="dataMajorId"></param>
        /// <param name="DataMiniorId"></param>
        /// <returns></returns>
        private ASWebApiMethods GetSelectedAPIMethod(string dataMajorId, string DataMiniorId)
        {
            ASWebApiMethods selectedAPI = null;

            // The join keeps methods linked to this major and minor item pair; both ids are
            // quote-doubled before formatting.
            var qurey = string.Format("select mthd.WebAPIId , mthd.WebAPIName ,mthd.WebAPIUrl from AMS_ASINTEGRATIONMETHOD_DATAITEM mthditem " +
                                        " inner join AMS_ASINTEGRATIONMETHODS mthd on mthd.WebAPIId = mthditem.WebAPIId" +
                                        " and mthditem.WFMajorItemID = '{0}'" +
                                        " and WFMinorItemID = '{1}'"
                                        , dataMajorId?.Replace("'", "''"), DataMiniorId?.Replace("'", "''"));
            var availableAPISelect = this.GetGridResults<ASWebApiMethods>(qurey);

            // When no row matches, selectedAPI stays null; otherwise the first joined row is
            // returned.
            if (availableAPISelect.Any())
            {
                selectedAPI = availableAPISelect.FirstOrDefault();
            }
            return selectedAPI;
        }

        /// <summary>
        /// Get ROOT Server URL
        /// </summary>
        /// <returns></returns>
        public string GetASRootServer()
        {
            string serverRootUrl = string.Empty;
            // The root server URL is read from the ARAPIServer configuration value only when
            // activation reports AS integration; otherwise an empty string is returned.
            if (AdminStudio.Global.Activation.Instance.IsASIntegration)
            {
                serverRootUrl = this.GetConfigurationValue("ARAPIServer");
            }
            return serverRootUrl;
        }

        /// <summary>
        /// Get Data Element Content
        /// </summary>
        /// <returns></returns>
        public DataElementDetails GetDataElementContent(DataElementParams dataParams)
        {
            var details = new DataElementDetails();
            // DataType is copied first, but cases that replace details with a new object (pick
            // list, directory service) rely on the helper setting DataType itself.
            details.DataType = dataParams.DataType;
            switch (dataParams.DataType)
            {
                case TemplateElementType.TextField:
                case TemplateElementType.TextArea:
                    var records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);
                    details.SelectionList = string.Join(",", records.ToList());
                    // Text fields take their value from the first selection row flagged Selected;
                    // if none is flagged, TextValue is left unset.
                    var resultTextdata = records.Where(m => m.Selected.Equals(true)).FirstOrDefault();
                    if (resultTextdata != null)
                    {
                        details.TextValue = resultTextdata.Text;
                    }
                    break;
                case TemplateElementType.Date:
                    records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);

                    var resultdata = records.Where(m => m.Selected.Equals(true)).FirstOrDefault();
                    DateTime dateTimValue;
                    if (resultdata != null)
                    {
                        // When the selected row does not parse as a date, and also when no row is
                        // selected, the field falls back to the current local time.
                        if (DateTime.TryParse(resultdata.Text, out dateTimValue))
                        {
                            details.DateTimeField = dateTimValue;
                        }
                        else
                        {
                            details.DateTimeField = DateTime.Now;
                        }
                    }
                    else
                    {
                        details.DateTimeField = DateTime.Now;
                    }
                    break;
                case TemplateElementType.DropDown:
                case TemplateElementType.RadioButton:
                case TemplateElementType.CheckBox:
                case TemplateElementType.ListBox:
                    var isCondition = 0;
                    var supportAutoRollback = 0;
                    records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);
                    // Options are newline-separated for the list, while default values are the
                    // selected texts joined by commas, e.g. rows A, B(selected), C(selected) give
                    // "A\nB\nC" and "B,C".
                    details.SelectionList = string.Join("\n", records.Select(m => m.Text).ToArray());
                    details.DefaultValues = string.Join(@",", records.Where(m => m.Selected.Equals(true)).Select(sel => sel.Text).ToList());
                    // UsedByWF starts at 0 and is only read from the major item for radio buttons
                    // and list boxes whose major id is neither empty nor the empty GUID.
                    details.UsedByWF = 0;
                    if (dataParams.DataType == TemplateElementType.RadioButton || dataParams.DataType == TemplateElementType.ListBox)
                    {
                        if (!string.IsNullOrEmpty(dataParams.DataMajorId))
                        {
                            if (dataParams.DataMajorId != Guid.Empty.ToString())
                            {
                                var wfData = DataMajorItemTpl.get_Instance(dbProvider, dataParams.DataMajorId);
                                details.UsedByWF = wfData.UsedByWF;
                            }
                        }
                        // The rollback row carries IsCondition in Text and SupportAutoRollback in
                        // Value, so Text must parse as an int and Value as a bool.
                        var conditionData = this.GetDataMiniorSupportRollback(dataParams.DataMinorItemID);
                        if (conditionData != null)
                        {
                            details.IsCondition = int.Parse(conditionData.Text);
                            if (conditionData.Value != null)
                            {
                                details.SupportAutoRollback = bool.Parse(conditionData.Value) ? 1 : 0;
                                // Auto rollback is forced off unless the major item reports
                                // UsedByWF equal to 1.
                                if (details.UsedByWF != 1)
                                {
                                    details.SupportAutoRollback = 0;
                                }
                            }
                            // Either branch yields the caller's value: when the two differ the
                            // caller's is taken, and when they are equal the stored value is the
                            // same. For example, stored 0 and caller 1 gives 1.
                            isCondition = (dataParams.IsCondition != details.IsCondition ? dataParams.IsCondition : details.IsCondition);
                            supportAutoRollback = (dataParams.SupportAutoRollback != details.SupportAutoRollback ? dataParams.SupportAutoRollback : details.SupportAutoRollback);
                            details.IsCondition = isCondition;
                            details.SupportAutoRollback = supportAutoRollback;

                            // Rollback options are built only when both the condition flag and
                            // auto rollback end up as 1; otherwise AutoRollBackOptions stays
                            // unset.
                            if (isCondition == 1 && supportAutoRollback == 1)
                            {
                                // The condition is loaded by template, major and minor ids, and
                                // its options are then read by that condition's id.
                                var condition = AdminStudio.Data.RelationalObjects.Condition.get_Instance(dbProvider: this.dbProvider, TemplateID: dataParams.TemplateId, WFMajorItemId: dataParams.DataMajorId, WFMinorItemID: dataParams.DataMinorItemID);
                                var options = AdminStudio.Data.RelationalObjects.ConditionOption.get_All_In_Condition(dbProvider: this.dbProvider, ConditionID: condition.ConditionID);
                                // Every option gets the same list of rollback target steps for the
                                // template.
                                var branctTolist = this.GetRollbackToSteps(templateid: dataParams.TemplateId);
                                var dataMinorTextResults = AdminStudio.Data.RelationalObjects.DataMinorItemTextTpl.get_All_In_MinorItem(dbProvider: this.dbProvider, DataMinorItemID: dataParams.DataMinorItemID).Cast<AdminStudio.Data.RelationalObjects.DataMinorItemTextTpl>().ToList();
                                var optionList = new List<WFMConditionOptions>();
                                foreach (ConditionOption option in options)
                                {
                                    var conditionOption = new WFMConditionOptions();
                                    conditionOption.BranchToList = branctTolist;
                                    // Each condition option is matched to a minor item text by
                                    // exact content, and that text's rollback minor id becomes the
                                    // option id. When there is no match or the id is empty,
                                    // OptionID is left unset while OptionValue is still filled in.
                                    var rollbackResult = dataMinorTextResults.Where(m => m.MinorItemText.Equals(option.OptionContent)).FirstOrDefault();
                                    if (rollbackResult != null)
                                    {
                                        if (!string.IsNullOrEmpty(rollbackResult.RollbackWFMinorId))
                                        {
                                            conditionOption.OptionID = rollbackResult.RollbackWFMinorId;
                                        }
                                    }
                                    conditionOption.OptionValue = option.OptionContent;
                                    optionList.Add(conditionOption);
                                }
                                details.AutoRollBackOptions = optionList;
                            }
                        }
                    }
                    break;
                case TemplateElementType.ASBox:
                    // Asset variable properties are marked Selected when their Value equals the
                    // text of any stored selection row.
                    details.ASProperties = this.GetAsProperties(ASPropertyType.AssetVariable);
                    records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);
                    if (records.Any() && details.ASProperties.Any())
                    {
                        foreach (var asProperties in records)
                        {
                            var resultdata1 = details.ASProperties.Where(m => m.Value.Equals((asProperties.Text))).FirstOrDefault();
                            if (resultdata1 != null)
                            {
                                resultdata1.Selected = true;
                            }
                        }
                    }
                    break;
                case TemplateElementType.AdditionalProperties:
                    // Additional properties only get the property list; no stored selection is
                    // applied.
                    details.ASProperties = this.GetAsProperties(ASPropertyType.Properties);
                    break;
                case TemplateElementType.DropDownPickList:
                    string personationDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataSourceFiles");
                    // The whole details object is replaced by the pick-list result, which reads
                    // XML files from the DataSourceFiles folder under the application base
                    // directory.
                    details = GetDataElementPickList(dataParams.DataMinorItemID, personationDirectory, dataParams.InputFileName, dataParams.ColumnValueName);
                    break;
                case TemplateElementType.DirectoryService:
                    var directoryTemp = LDAPAttributes_DataItem.get_Instance(dbProvider: this.dbProvider, DataMinorItemID: dataParams.DataMinorItemID);
                    // With a stored LDAP attribute row, the saved directory service and attribute
                    // are reloaded. Otherwise the first available service is used, with a null
                    // service id and attribute id 0.
                    if (directoryTemp != null && directoryTemp.SOURCE_ATTRIBUTES != null)
                    {
                        details = this.DirectoryService(directoryServiceId: directoryTemp.SOURCE_ATTRIBUTES.DirectoryServiceID);
                        details.DirecotryServiceID = directoryTemp.SOURCE_ATTRIBUTES.DirectoryServiceID;
                        details.DirectoryDataElementId = directoryTemp.SOURCE_ATTRIBUTES.AttributeID;
                    }
                    else
                    {
                        details = this.DirectoryService();
                        details.DirecotryServiceID = null;
                        details.DirectoryDataElementId = 0;
                    }

                    break;
                case TemplateElementType.SQLDataSource:
                    // The data source list is marked using the id from the request, while the id,
                    // query and persisted column shown come from the minor item's stored
                    // attributes.
                    details.SQLDataSource = this.GetExterNalDataSources(dataParams.SQLDataSourceID);
                    var sourceData = this.GetSqlAttributes(dataParams.DataMinorItemID);
                    details.SQLDataSourceID = sourceData.SQLDataSourceID;
                    // Double quotes in the stored SQL string are converted to single quotes before
                    // display.
                    details.SqlQuery = this.ReplaceDoubleQuotestoSingle(sourceData.SqlString);
                    details.PersisteColumnName = sourceData.PersisteColumnName;
                    break;
                case TemplateElementType.SOAPConfiguration:
                    details.WebServiceList = this.GetAllwebservices();
                    // When the caller gives no web service but there is a minor item, the stored
                    // service and method for that item are loaded into dataParams, which later
                    // calls read.
                    if (dataParams.WebServiceId == null && dataParams.DataMinorItemID != null)
                    {
                        var objectResult = AdminStudio.Data.Model.RelationalObjects.ExternalWebService_DataItem.get_Instance_By_MinorID(this.dbProvider, dataParams.DataMinorItemID);
                        if (objectResult != null)
                        {
                            dataParams.WebServiceId = objectResult.ExternalWebServiceID_;
                            dataParams.WebMethodId = objectResult.WebMethod;
                        }
                    }
                    // With still no service id, the first web service in the list is selected, and
                    // that choice is written back into dataParams for the calls below.
                    var selectedId = dataParams.WebServiceId == null
                        ? details.WebServiceList.FirstOrDefault().Value
                        : dataParams.WebServiceId;
                    dataParams.WebServiceId = selectedId;
                    if (dataParams.WebServiceId == null)
                    {
                        if (dataParams.DataMinorItemID == Guid.Empty.ToString())
                        {
                            dataParams.WebServiceId = details.WebServiceList.FirstOrDefault().Value;
                        }
                    }
                    var webServiceResult = this.GetWebService(dataParams);
                    details.WebServiceMethods = this.GetAllwebserviceMethods(dataParams, webServiceResult);
                    details.WebServiceMethodId = dataParams.WebMethodId;
                    // Method details, UI type and search parameters are filled in only when the
                    // selected web service can be resolved.
                    if (webServiceResult != null)
                    {
                        details.WebServiceListId = selectedId;
                        IEnumerable<WebserviceParam> param = null;
                        var type = this.GetWebServiceParmsType(dataParams);
                        if (type != null)
                        {
                            details.DetailsURL = type.DetailsURL;
                            details.UiType = type.UiType;
                        }
                        var paramType = string.Empty;
                        details.ServiceMethodOptions = this.GetMethodParameterInfo(dataParams, webServiceResult, out paramType, out param);
                        // When the method's parameter type is not string, the UI type entry with
                        // value "2" is removed from the choices.
                        if (paramType != typeof(string).Name)
                        {
                            var dropdown = details.UiTypes.Where(m => m.Value.Equals("2")).FirstOrDefault();
                            if (dropdown != null)
                            {
                                details.UiTypes.Remove(dropdown);
                            }
                        }
                        // The first search parameter's name becomes the preselected search
                        // parameter.
                        if (param != null)
                        {
                            if (param.Any())
                            {
                                details.SearchParamListId = param.FirstOrDefault().SearchParameterName;
                            }
                        }
                        var searchParamlist = details.ServiceMethodOptions.Select(m => new SelectListItem()
                        {
                            Text = m.OptionValue,
                            Value = m.OptionValue

                        }).ToList();
                        // WFMEnums.EmptyKey is put at index 0 so it comes before the option
                        // values.
                        searchParamlist.Insert(0, WFMEnums.EmptyKey);
                        details.SearchParamList = searchParamlist;
                    }
                    break;
                case TemplateElementType.DistributionPackageEnvironment:
                    // Deployment environments are marked Selected when their Value matches a
                    // stored selection text, in the same way as the target environment and package
                    // format cases below.
                    details.DistributionEnvironments = this.GetDeploymentEnvironments();
                    records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);
                    if (records.Any() && details.DistributionEnvironments.Any())
                    {
                        foreach (var item in records)
                        {
                            var resultdata1 = details.DistributionEnvironments.Where(m => m.Value.Equals((item.Text))).FirstOrDefault();
                            if (resultdata1 != null)
                            {
                                resultdata1.Selected = true;
                            }
                        }
                    }
                    break;
                case TemplateElementType.ValidateTargetEnvironment:
                    details.TargetEnvironments = this.GetTargetEnvironments();
                    records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);
                    if (records.Any() && details.TargetEnvironments.Any())
                    {
                        foreach (var item in records)
                        {
                            var resultdata1 = details.TargetEnvironments.Where(m => m.Value.Equals((item.Text))).FirstOrDefault();
                            if (resultdata1 != null)
                            {
                                resultdata1.Selected = true;
                            }
                        }
                    }
                    break;
                case TemplateElementType.PackageFormat:
                    details.PackageFormats = this.GetPackageFormats();
                    records = this.GetDataMiniorSelectionList(dataParams.DataMinorItemID);
                    if (records.Any() && details.PackageFormats.Any())
                    {
                        foreach (var pkgformats in records)
                        {
                            var resultdata1 = details.PackageFormats.Where(m => m.Value.Equals((pkgformats.Text))).FirstOrDefault();
                            if (resultdata1 != null)
                            {
                                resultdata1.Selected = true;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            // Joining a one-element array returns that element unchanged, so SelectionValue
            // becomes a copy of a non-empty DefaultValues, e.g. "B,C" stays "B,C".
            if (details.DefaultValues != null)
            {
                if (details.DefaultValues.Any())
                {
                    details.SelectionValue = string.Join(",", new string[] { details.DefaultValues });
                }
            }
            // The minor item id is set after the switch, so it is kept even when a case replaced
            // the details object.
            details.DataMinorItemID = dataParams.DataMinorItemID;

            return details;

        }

        /// <summary>
        /// Get As Properties
        /// </summary>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        private IEnumerable<SelectListItem> GetAsProperties(ASPropertyType propertyType)
        {
            var query = string.Empty;
            // The enum's integer value is placed into the query, and the columns are aliased to
            // Value and Text to match SelectListItem.
            var type = (int)propertyType;
            query = string.Format("SELECT PropertyId as Value,PropertyName as Text,PropertyType FROM AMS_AsIntegrationProperties WHERE PropertyType={0}", type);
            return this.GetGridResults<SelectListItem>(query);
        }

        /// <summary>
        /// Get Supports Rollback Option
        /// </summary>
        /// <param name="dataminiorId"></param>
        /// <returns></returns>
        public SelectListItem GetDataMiniorSupportRollback(string dataminiorId)
        {
            // Returns null when the minor item has no row; GetDataElementContent checks for that
            // before parsing.
            var query = string.Format("select IsCondition as Text,SupportAutoRollback as Value from AMS_DataMinorItemTpl where DataMinorItemID='{0}'", dataminiorId?.Replace("'", "''"));
            return this.GetGridResults<SelectListItem>(query).FirstOrDefault();
        }

        /// <summary>
        /// Get DataElement PickList
        /// </summary>
        /// <returns></returns>
        public DataElementDetails GetDataElementPickList(string DataMinorItemID, string dirPath, string inputFileName, string columnName)
        {
            var details = new DataElementDetails() { DataType = WFMEnums.TemplateElementType.DropDownPickList };
            // With an empty directory path, no files are read and only the input file and column
            // names are echoed back.
            if (!string.IsNullOrEmpty(dirPath))
            {
                var dirInfo = new DirectoryInfo(dirPath);
                // Only .xml files directly in the folder are listed, with the file name used as
                // both value and text.
                var inputFileInfos = dirInfo.GetFiles("*.xml", SearchOption.TopDirectoryOnly).ToList();
                details.PickListFiles = inputFileInfos.Select(f => new SelectListItem { Value = f.Name, Text = f.Name });
                if (details.PickListFiles.Any())
                {
                    var filePath = dirPath;
                    // With no file name requested, the first listed file is read and
                    // PickListFilesId stays unset. A requested name that is not in the list leaves
                    // filePath pointing at the folder, so the existence check fails and no columns
                    // are loaded.
                    if (string.IsNullOrEmpty(inputFileName))
                    {
                        filePath = Path.Combine(filePath, details.PickListFiles.FirstOrDefault().Text);
                    }
                    else
                    {
                        // SingleOrDefault compares names exactly, so the requested name must match
                        // the listed file name in case as well.
                        var result = details.PickListFiles.SingleOrDefault(m => m.Text.Equals(inputFileName));
                        if (result != null)
                        {
                            filePath = Path.Combine(filePath, result.Text);
                            details.PickListFilesId = result.Value;
                        }
                    }
                    if (System.IO.File.Exists(filePath))
                    {
                        var doc = new XmlDocument();
                        // A null resolver stops the loader from fetching external DTDs or entities
                        // that the file references.
                        doc.XmlResolver = null;

                        doc.Load(filePath);
                        // Column names are the inner texts of the child elements of the first Row
                        // element; later rows are ignored.
                        XmlNodeList rowNodes = doc.GetElementsByTagName("Row");
                        if (rowNodes.Count > 0)
                        {
                            var listItems = new List<SelectListItem>();
                            foreach (XmlNode item in rowNodes[0].ChildNodes)
                            {
                                var newItem = new SelectListItem() { Text = item.InnerText, Value = item.InnerText };
                                // A column is preselected when its text equals the requested
                                // column name under string.Compare's culture-sensitive,
                                // case-sensitive comparison.
                                newItem.Selected = (string.Compare(columnName, item.InnerText) == 0 ? true : false);
                                listItems.Add(newItem);
                            }
                            details.PickListColumns = listItems;
                        }
                    }
                }
            }
            details.InputFileName = inputFileName;
            details.ColumnValueName = columnName;
            return details;
        }

        /// <summary>
        /// Get DropDownpicklist Columns
        /// </summary>
        /// <returns></returns>
        public List<SelectListItem> GetPickListColumns(string dataMinorItemID, string inputFileName)
        {
            var pickListColumns = new List<SelectListItem>();
            // Path.GetFileName strips any directory part from the input, so the file is always
            // looked up directly in DataSourceFiles under the application base directory.
            var filePath = AppDomain.CurrentDomain.BaseDirectory + @"/DataSourceFiles/" + Path.GetFileName(inputFileName);
            if (System.IO.File.Exists(filePath))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.Load(filePath);
                XmlNodeList rowNodes = doc.GetElementsByTagName("Row");
                // When the file is missing or has no Row element, an empty list is returned.
                if (rowNodes.Count > 0)
                {
                    var listItems = new List<SelectListItem>();
                    foreach (XmlNode item in rowNodes[0].ChildNodes)
                    {
                        var newItem = new SelectListItem() { Text = item.InnerText, Value = item.InnerText };
                        listItems.Add(newItem);
                    }
                    pickListColumns = listItems;
                }
            }
            return pickListColumns;
        }

        /// <summary>
        /// Get DirectoryService
        /// </summary>
        /// <returns></returns>
        public DataElementDetails DirectoryService(string directoryServiceId = null)
        {
            var details = new DataElementDetails() { DataType = WFMEnums.TemplateElementType.DirectoryService };
            var query = string.Empty;

            // The directory service query is a class-level SQL string used as-is, since no format
            // arguments are passed.
            query = string.Format(sqlDirecotryService);
            var directoryServices = this.GetGridResults<SelectListItem>(query);
            details.DirecotryService = directoryServices;
            // Without a service id, attributes are loaded for the first listed service; if no
            // services exist, DirectoryDataElement stays unset.
            if (directoryServiceId == null)
            {
                if (details.DirecotryService.Any())
                {
                    details.DirectoryDataElement = this.GetDirectoryServiceAttributes(details.DirecotryService.FirstOrDefault().Value);
                }
            }
            else
            {
                details.DirectoryDataElement = this.GetDirectoryServiceAttributes(directoryServiceId);
            }
            return details;
        }

        /// <summary>
        /// Get DirectoryServiceAttributes
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SelectListItem> GetDirectoryServiceAttributes(string directoryServiceId)
        {
            var query = string.Empty;
            // The service id is quote-doubled and formatted into the class-level attribute query.
            query = string.Format(sqlDirecotryServiceAttributes, directoryServiceId?.Replace("'", "''"));
            return this.GetGridResults<SelectListItem>(query);
        }

        /// <summary>
        /// GetExternalDataSources
        /// </summary>
        ///<param name="SqlDataSourceId"></param>        
        /// <returns></returns>
        public IEnumerable<SelectListItem> GetExterNalDataSources(string SqlDataSourceId)
        {
            var query = string.Empty;
            query = string.Format(sqlExtDataSources);
            IEnumerable<SelectListItem> results = this.GetGridResults<SelectListItem>(query);
            // When a source id is given, the matching source is marked Selected; an unknown id
            // leaves every source unselected.
            if (!string.IsNullOrEmpty(SqlDataSourceId))
            {
                var selectedSource = results.Where(m => m.Value.Equals(SqlDataSourceId)).FirstOrDefault();
                if (selectedSource != null)
                {
                    selectedSource.Selected = true;
                }
            }
            return results;
        }

        /// <summary>
        /// Get ExternalDataSource
        /// </summary>
        /// <param name="dataMiniorId"></param>
        /// <returns></returns>
        public ExternalDataSourceAttribues GetSqlAttributes(string dataMiniorId)
        {
            var query = string.Empty;

            query = string.Format(sqlDataSourceAttributes, dataMiniorId?.Replace("'", "''"));
            // Only the first matching row is used; with no row an empty attributes object is
            // returned, so callers can read its properties without a null check.
            var results = this.GetGridResults<ExternalDataSourceAttribues>(query).FirstOrDefault();
            if (results == null)
            {
                results = new ExternalDataSourceAttribues();
            }
            return results;

        }

        /// <summary>
        /// Get Data Minor Selection List
        /// </summary>
        /// <param name="dataMiniorId"></param>
        /// <returns></returns>
        private IEnumerable<SelectListItem> GetDataMiniorSelectionList(string dataMiniorId)
        {
            var query = string.Empty;
            // Each selection row maps onto a SelectListItem, and callers rely on its Text and
            // Selected values to rebuild stored choices.
            query = string.Format(sqlDataElementSelectionList, dataMiniorId?.Replace("'", "''"));
            return this.GetGridResults<SelectListItem>(query);
        }
    }
}
