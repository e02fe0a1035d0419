/*
 * Reads package properties from an integration API and serves the workflow's data queries and a
 * few writes. GetAsPackageProperty runs one stored API method for a package row and pulls each
 * requested property out of the returned markup with GetToken. It then fetches any property still
 * empty one at a time and reads it with GetProperiValue. GetASPackagePropertyValuesForstep merges
 * property values saved as JSON with these live lookups, package by package. Most other methods
 * build SQL text, pass string arguments through EscapeSqlLiteral, and map the rows through
 * GetGridResults, GetGridResultsObject, RelationFactory or dbProvider. HasASUploadElements also
 * creates the application's folder on a share while impersonating a user.
 */
using AMSBusinessLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using WFM.Data;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using WFM.Data.ViewModels;
using System.Web.Mvc;
using System.IO;
using System.Web.Hosting;
using Newtonsoft.Json;
using System.Xml;
using System.Collections;
using System.Web.Script.Serialization;

namespace WFM.DataService
{
    public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
    {
        #region : \\ Methods declaration converted to public, From WFM.API to WFM.DataService //......
        /// <summary>
        /// Returns one entry per requested property name, in input order, for the package row. One
        /// bulk API call fills whatever tags it can. Each property left empty then gets its own
        /// GET, and a failed GET leaves "Not found" with a status text instead of an empty value.
        /// </summary>
        public IEnumerable<AsPackageProperty> GetAsPackageProperty(IEnumerable<AsPackageProperty> propertyNames, string PackageRowId, string PackageName = "")
        {
            // The same executor serves the bulk call and every later per-property GET.
            var asapiexecutor = new ASApiExecutor(dbProvider, CurrentUser.PersonID);
            var apiparameters = new List<AsApiParameters>();
            // The package row id is the only API parameter and sits at index 0.
            var apiparams = new AsApiParameters { ParameterIndex = 0, ParameterValue = PackageRowId };
            apiparameters.Add(apiparams);
            // The API to call is the method definition stored under MethodId 7, loaded by
            // GetASMethod.
            asapiexecutor.ApiMethods = GetASMethod(7);
            asapiexecutor.ApiParameters = apiparameters;
            var results = asapiexecutor.ExecuteApi();
            // A property whose tag is absent from the result content comes back with an empty
            // PropertyValue, which is what triggers the per-property fallback below.
            var propertyList = GetPropertyvalueFromResults(propertyNames, results.ResultContent, PackageRowId, PackageName);

            if (propertyList.Any())
            {
                // The fallback runs only when at least one value is empty, so a complete bulk
                // result costs a single API call.
                if (propertyList.Where(m => string.IsNullOrEmpty(m.PropertyValue)).Any())
                {
                    // Placeholder {0} takes the package row id and {1} the property name; row "12"
                    // and property "P" give "catalog/deploymenttypes/12/properties/P".
                    string propertyUrl = "catalog/deploymenttypes/{0}/properties/{1}";
                    string rowurl = string.Empty;

                    // The list is a concrete List of new objects, so re-filtering it yields the
                    // same instances and setting PropertyValue here changes the entries that are
                    // returned.
                    foreach (var item in propertyList.Where(m => string.IsNullOrEmpty(m.PropertyValue)))
                    {
                        rowurl = string.Format(propertyUrl, PackageRowId, item.PropertyName);
                        results = asapiexecutor.ExecuteGet(rowurl);
                        if (!results.IssError)
                        {
                            // The value is the text between the first <data> and the last </data>
                            // of the response.
                            var propertyvalue = GetProperiValue(results.ResultContent);
                            item.PropertyValue = propertyvalue;
                           
                        }
                        else
                        {
                            // A non-empty sentinel marks the failure, so callers that test for
                            // empty values do not treat it as unfetched.
                            item.StatusText = "Error while retrieving value";
                            item.PropertyValue = "Not found";
                        }
                    }                   
                }
            }
            return propertyList;
        }

        /// <summary>
        /// Builds new objects that carry only the property name from the input, plus the parsed
        /// value, the package row id and the product name. Any other fields of the input items are
        /// not copied.
        /// </summary>
        private IEnumerable<AsPackageProperty> GetPropertyvalueFromResults(IEnumerable<AsPackageProperty> propertyNames, string results, string PackageRowId, string PackageName = "")
        {

            var propertyvalues = new List<AsPackageProperty>();
            foreach (var property in propertyNames)
            {
                var propertyvalue = string.Empty;
                propertyvalue = GetToken(property.PropertyName, results);
                propertyvalues.Add(new AsPackageProperty { PropertyName = property.PropertyName, PropertyValue = propertyvalue, PackageId = PackageRowId, ProductName = PackageName });
            }
            return propertyvalues;
        }


        /// <summary>
        /// Returns the text between the first "&lt;data&gt;" and the last "&lt;/data&gt;", or ""
        /// when data is null or empty or the end tag is not after the start.
        /// "&lt;r&gt;&lt;data&gt;abc&lt;/data&gt;&lt;/r&gt;" gives "abc". Because the first opening
        /// and last closing tags are used, "&lt;data&gt;&lt;data&gt;x&lt;/data&gt;&lt;/data&gt;"
        /// gives "&lt;data&gt;x&lt;/data&gt;".
        /// </summary>
        public static string GetProperiValue(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                string startToken = string.Format("<{0}>", "data");
                string endToken = string.Format("</{0}>", "data");
                // startIndex points just past the opening tag, where the content begins.
                int startIndex = data.IndexOf(startToken) + startToken.Length;
                int endIndex = data.LastIndexOf(endToken);
                //check validity
                if (endIndex > startIndex)
                {
                    // The length is the gap between the end of the opening tag and the start of
                    // the closing tag.
                    return data.Substring(startIndex, endIndex - startIndex);
                }
            }
            return "";
        }

        /// <summary>
        /// Same extraction as GetProperiValue but for any tag name and without the empty-input
        /// check. With sToken "Name" and data "&lt;Name&gt;Foo&lt;/Name&gt;", startIndex is 6 and
        /// endIndex is 9, so "Foo" is returned. For "&lt;Name&gt;&lt;/Name&gt;" both indexes are 6
        /// and the result is "".
        /// </summary>
        public static string GetToken(string sToken, string data)
        {
            string startToken = string.Format("<{0}>", sToken);
            string endToken = string.Format("</{0}>", sToken);
            // Uses the first occurrence of the opening tag and the last occurrence of the closing
            // tag, so repeated tags return everything between the outermost pair.
            int startIndex = data.IndexOf(startToken) + startToken.Length;
            int endIndex = data.LastIndexOf(endToken);
            //check validity
            if (endIndex > startIndex)
            {
                // The substring runs from just after the opening tag up to the closing tag.
                return data.Substring(startIndex, endIndex - startIndex);
            }
            return "";
        }

        /// <summary>
        /// Loads the single method definition row for MethodId from AMS_AsIntegrationMethods. The
        /// id is an int, so it is formatted straight into the query.
        /// </summary>
        public ASWebApiMethods GetASMethod(int MethodId)
            {
                var query = ("select [WebAPIId],[WebAPIName],[WebAPIUrl],[RequestType],[NeedtoPoll],[MethodId] from AMS_AsIntegrationMethods WHERE MethodId={0}");
                query = string.Format(query, MethodId);
                return RelationFactory.GetObjectResults<ASWebApiMethods>(dbProvider, typeof(ASWebApiMethods), query);
            }

        /// <summary>
        /// Produces property values for every existing package of the application. The first entry
        /// from CheckandGetPackagePropertiesforStep holds, in its PropertyValue, a JSON list of
        /// values saved earlier. A package with saved entries uses them as stored. Any other
        /// package is looked up live through GetAsPackageProperty. Results are concatenated in the
        /// order the packages are returned.
        /// </summary>
        public IEnumerable<AsPackageProperty> GetASPackagePropertyValuesForstep(string applicationItemId, string applicaitonId)
        {
            var TempList1 = new List<AsPackageProperty>();

            IEnumerable<AsPackageProperty> propertynames = CheckandGetPackagePropertiesforStep(applicationItemId, applicaitonId);

            if (propertynames.Any())
            {
                // FirstOrDefault cannot be null here because Any was checked just above.
                string propertviewModel = propertynames.FirstOrDefault().PropertyValue;
                IEnumerable<AsPackageProperty> TempList2 = null;

                if (!string.IsNullOrEmpty(propertviewModel))
                {
                    JavaScriptSerializer javascript = new JavaScriptSerializer();
                    // The JSON is expected to be an array of AsPackageProperty objects, each
                    // tagged with its PackageId.
                    TempList2 = javascript.Deserialize<IEnumerable<AsPackageProperty>>(propertviewModel);
                }

                IEnumerable<ASUploadPackage> existingPackages = GetExistingPackageforApplication(applicaitonId);

                foreach (var packageItem in existingPackages)
                {
                    IEnumerable<AsPackageProperty> TempList3 = null;
                    if (TempList2 != null && TempList2.Any())
                    {
                        // Saved entries are matched to a package by PackageId equal to the
                        // package's PackageRowID.
                        TempList3 = TempList2.Where(m => m.PackageId.Equals(packageItem.PackageRowID)).ToList();
                    }

                    if (TempList3 != null && TempList3.Any())
                    {
                        TempList1 = TempList1.Concat(TempList3).ToList();
                        // Saved values take precedence: a package with any saved entries skips the
                        // live API lookup entirely, even if fewer properties were saved than are
                        // configured.
                        continue;
                    }

                    var tempproperties = (IEnumerable<AsPackageProperty>)null;
                    // The full name list is passed on, including the first entry that carries the
                    // JSON. GetPropertyvalueFromResults reads only PropertyName from each entry,
                    // so that JSON is not forwarded.
                    tempproperties = GetAsPackageProperty(propertynames, packageItem.PackageRowID, packageItem.ProductName);
                    if (tempproperties != null)
                    {
                        TempList1 = TempList1.Concat(tempproperties).ToList();
                    }


                }
            }
            return TempList1;
        }

        public IEnumerable<AsPackageProperty> GetAsSetPropertiesList(string applicationId)
        {
               // Selects, for the application's template, the minor items of DataType 20 with a
               // non-null ColumnValueName. Each is joined through SelectionValue to an integration
               // property of PropertyType 1 and reached from the application by way of contract
               // and template. Rows map to property name, value and minor item id.
               var query = string.Format(@"select ap.PropertyName as PropertyName,am.ColumnValueName as PropertyValue,am.DataMinorItemID as DataMiniorItemId from AMS_DataMinorItemTpl am  inner join AMS_AsIntegrationProperties ap on ap.PropertyId = am.SelectionValue and ap.PropertyType = 1  inner join AMS_DataMajorItemTpl ad on ad.DataMajorItemID = am.DataMajorItemID and am.DataType = 20 and am.ColumnValueName is not null  inner join AMS_Templates at on at.TemplateID = ad.TemplateID  inner join AMS_Contracts ac on ac.TemplateID = at.TemplateID  inner join AMS_Application app on app.ContractID = ac.ContractID  and ApplicationID = '{0}' ", EscapeSqlLiteral(applicationId));
                return GetGridResults<AsPackageProperty>(query);

        }
        


        /// <summary>
        /// Builds the data-entry checklist for an application. Minor item rows carry their entered
        /// text, and rows with ConditionStatus 2 are excluded. One header row per major item has
        /// SortOrder -1, an empty description and Required 0. Ordering by PageIdx then SortOrder
        /// puts each group's header before its items; a group at PageIdx 2 with items at 1 and 3
        /// yields header, item 1, item 3. Only groups with UsedByWF = 0 are included.
        /// </summary>
        public IEnumerable<WFDataRequiredItems> GetRequiredDataItems(string applicationId, string stepId, bool isDataEntry)
        {
            var query = "Select * from ( Select  B.ConditionStatus,DataMinorItemDesc, DataMajorItemName, D.SortOrder,C.SortOrder PageIdx, isnull(cast(DataText as nvarchar(max)),'') DataText,[Required]    from AMS_DataMinorItemTpl D with (nolock)     inner join AMS_DataMajorItemTpl C with (nolock) on D.datamajoritemid = C.datamajoritemid      inner join ams_applicationitem B with (nolock) on  B.itemID = D.dataminoritemid Where B.ApplicationID = '" + EscapeSqlLiteral(applicationId) + "' and C.UsedByWF=0 and ISNULL(B.ConditionStatus,0) <>2  " +
                        "Union  " +
                        "Select B.ConditionStatus,'' DataMinorItemDesc, DataMajorItemName, -1 SortOrder, D.SortOrder PageIdx, '' DataText, 0 [Required]    FROM AMS_DataMajorItemTpl D with (nolock)     inner join AMS_Application A with (nolock) on D.TemplateID = A.TemplateID    inner join ams_applicationitem B with (nolock) on  B.itemID = D.datamajoritemid and B.ApplicationID = A.ApplicationID    Where A.ApplicationID = '" + EscapeSqlLiteral(applicationId) + "'  and D.UsedByWF=0 ) Z Order by PageIdx,SortOrder";

            // Only the first result table is read. Required "1" becomes true and anything else
            // false, and a NULL ConditionStatus becomes 0.
            var dataitems = dbProvider.ExecuteDataset(CommandType.Text, query).Tables[0].AsEnumerable()
                .Select(item => new WFDataRequiredItems
                {
                    ApplicationID = applicationId,
                    DataMajorName = item["DataMajorItemName"].ToString(),
                    DataMinorName = item["DataMinorItemDesc"].ToString(),
                    DataValue = item["DataText"].ToString(),
                    StepID = stepId,
                    IsDataRequest = item["Required"].ToString() == "1" ? true : false,
                    DataItemSortOrder = Convert.ToInt32(item["SortOrder"].ToString()),
                    DataGroupSortOrder = Convert.ToInt32(item["PageIdx"].ToString()),
                    ConditionStatus = item.IsNull("ConditionStatus") ? 0 : Convert.ToInt32(item["ConditionStatus"].ToString())
                }).ToList();

            return dataitems;
        }
        /// <summary>
        /// Lists the supported OS entries linked to the minor item as dropdown options, with the
        /// OID as Value and "Name (Architecture)" as Text. The union with an empty row adds a blank
        /// option, and ordering by Text puts that empty string first.
        /// </summary>
        public IEnumerable<SelectListItem> GetTargetEnvironments(string ApplicationItemId, string DataMinorId)
        {
            var query = string.Format(@"Select  Value, Text from (Select '' Value, '' Text Union Select CAST(OID as varchar) as Value,Name + ' (' + Architecture + ')' as Text from  [dbo].ASSupportedOS A with (nolock) Inner join [dbo].[AMS_DataMinorItemTextTpl] B with (nolock) ON A.OID = B.MinorItemText Where B.DataMinorItemID = '{0}') A Order by [Text]", EscapeSqlLiteral(DataMinorId));
            return GetGridResults<SelectListItem>(query);
        }

        /// <summary>
        /// Same pattern as GetTargetEnvironments for package formats, with the OID as Value and
        /// "ShortDescription (FileExtension)" as Text, led by a blank option.
        /// </summary>
        public IEnumerable<SelectListItem> GetPackageFormats(string ApplicationItemId , string DataMinorId)
        {
            var query = string.Format(@"Select  Value, Text from (Select '' Value, '' Text Union Select CAST(OID as varchar) as Value,ShortDescription + ' (' + FileExtension+ ')' as Text from  [dbo].ASCMPackageFlags A with (nolock) Inner join [dbo].[AMS_DataMinorItemTextTpl] B with (nolock) ON A.OID = B.MinorItemText Where B.DataMinorItemID = '{0}')A Order by [Text]", EscapeSqlLiteral(DataMinorId));
            return GetGridResults<SelectListItem>(query);
        }

        /// <summary>
        /// Lists connections whose Name appears as MinorItemText for the minor item and whose
        /// linked plugin has PluginType 'Deploy'. Value and Text are both the connection name, with
        /// extra Type and Server Name columns. A blank row sorts first.
        /// </summary>
        public IEnumerable<SelectListItem> GetDeploymentEnvironments(string ApplicationItemId, string DataMinorId)
        {
            var query = string.Format(@"Select  * from (Select '' Value, '' Text,'' Type, '' [Server Name] Union Select [Name] as Value,[Name] as Text,c.PluginType as Type,[Server] as 'Server Name'  FROM [dbo].[cssysConnectionInfo] as a  with (nolock), [dbo].[cssysConnectionPlugin] as b  with (nolock), [dbo].[ASCMSupportedPackageTypes] as c  with (nolock) , [dbo].[AMS_DataMinorItemTextTpl] d with (nolock) Where d.DataMinorItemID = '{0}' and a.Name = d.MinorItemText   and c.oid = b.PluginRowID and b.ConnectionRowID = a.RowID and c.PluginType = 'Deploy') A order by [Text]", EscapeSqlLiteral(DataMinorId));
            return GetGridResults<SelectListItem>(query);
        }

        public IEnumerable<ASPackageList> GetExistingPackagesFromAS()
        {
            // Returns packages in groups with Properties = 16. For the listed Flags values the
            // display name is ProductName plus "." plus the type's FileExtension; otherwise it is
            // OriginalMsiFileName.
            string query = "SELECT cp.RowID as PackageId, CASE WHEN cp.Flags IN (65536,131072,262144,524288,8388608,1024) THEN Convert(nvarchar(250),cp.ProductName)+'.'+ Convert(nvarchar(250),spt.FileExtension)   ELSE cp.OriginalMsiFileName END as PackageName,cg.GroupName as GroupName FROM cstblpackage cp JOIN cstblgrouppackages cgp ON cp.RowID = cgp.PkgRowID_ JOIN cstblGroups cg ON cgp.ParentGroupCOde = cg.RowID  JOIN ASCMSupportedPackageTypes spt ON spt.OID = cp.PkgType WHERE cg.Properties = 16";

            return GetGridResults<ASPackageList>(query);
        }

        public IEnumerable<ASPackageList> GetExistingPackagesByAppId(string applicationId)
        {
            // Same naming rule as GetExistingPackagesFromAS, limited to packages that have a
            // reference-path row for the application and marked IsSelected. DISTINCT collapses the
            // repeats the joins can produce when a package has several reference rows.
            string query = "SELECT distinct cp.RowID as PackageId, CASE WHEN cp.Flags IN (65536,131072,262144,524288,8388608,1024) THEN Convert(nvarchar(250),cp.ProductName)+'.'+ Convert(nvarchar(250),spt.FileExtension)   ELSE cp.OriginalMsiFileName END as PackageName,Convert(bit,1) as IsSelected   FROM cstblpackage cp JOIN cstblgrouppackages cgp ON cp.RowID = cgp.PkgRowID_ JOIN cstblGroups cg ON cgp.ParentGroupCOde = cg.RowID  JOIN ASCMSupportedPackageTypes spt ON spt.OID = cp.PkgType inner join  AMS_ASIntegrationReferencePath as ASPath on ASPath.PackageRowId = cp.RowID where ApplicationID = '{0}' AND cg.Properties = 16";

            // The application id goes into the {0} placeholder only after escaping.
            query = string.Format(query, EscapeSqlLiteral(applicationId));
            return GetGridResults<ASPackageList>(query);
        }
        public IEnumerable<ASPackageList> GetSelectedPackagesFromAS(string applicationId, string selectedFilterKeys, string existingFilterKeys)
        {
            // Each package also gets IsEditable, which is 0 when a reference-path row already ties
            // it to the application and 1 otherwise. The {0} placeholder is filled at the end of
            // the method.
            string query = "SELECT cp.RowID as PackageId, CASE WHEN cp.Flags IN (65536,131072,262144,524288,8388608,1024) THEN Convert(nvarchar(250),cp.ProductName)+'.'+ Convert(nvarchar(250),spt.FileExtension)   ELSE cp.OriginalMsiFileName END as PackageName, Convert(bit,1) as IsSelected,  CASE WHEN EXISTS (select top 1 PackageRowId  from AMS_ASIntegrationReferencePath ap where ap.ApplicationID='{0}' and ap.PackageRowId=cp.rowid) THEN 0 ELSE 1  END AS IsEditable  FROM cstblpackage cp JOIN cstblgrouppackages cgp ON cp.RowID = cgp.PkgRowID_ JOIN cstblGroups cg ON cgp.ParentGroupCOde = cg.RowID  JOIN ASCMSupportedPackageTypes spt ON spt.OID = cp.PkgType WHERE cg.Properties = 16";
                
            // Existing keys become a quoted, escaped IN list with any "*" entries dropped. The ''
            // fallback keeps the IN list from ever being empty, which SQL Server would reject, and
            // matches no row.
            if (!string.IsNullOrEmpty(existingFilterKeys))
            {
                // Only the "*" test trims; other values are quoted exactly as split, so "3, 4"
                // yields '3' and ' 4'.
                existingFilterKeys = string.Join(", ", existingFilterKeys.Split(',')
                                    .Where(val => val.Trim() != "*")
                                    .Select(val => "'" + EscapeSqlLiteral(val) + "'"));
                if (string.IsNullOrEmpty(existingFilterKeys))
                {
                    existingFilterKeys = "''";
                }
            }
            else
            {
                //for empty filter key passed
                existingFilterKeys = "''";
            }


            // A "*" among the selected keys switches to exclusion mode: every package except the
            // listed ones, plus the existing ones. With selected "*,5,7" and existing "3" the
            // filter is "AND (cp.RowID not in ('5', '7') OR cp.RowID in ('3'))".
            if (selectedFilterKeys.Contains('*'))
            {
                string selfilterKeys = string.Empty;
                if (!string.IsNullOrEmpty(selectedFilterKeys))
                {
                    selfilterKeys = string.Join(", ", selectedFilterKeys.Split(',')
                                        .Where(val => val.Trim() != "*")
                                        .Select(val => "'" + EscapeSqlLiteral(val) + "'"));
                    // When only "*" was given, the NOT IN list is '' and excludes nothing, so
                    // every package in the groups is returned.
                    if (string.IsNullOrEmpty(selfilterKeys))
                    {
                        selfilterKeys = "''";
                    }
                }
                query = query + " AND (cp.RowID not in (" + selfilterKeys + ") OR cp.RowID in (" + existingFilterKeys + ")) ";
            }
            else
            {
                // Without "*" it is inclusion mode, selected or existing. An empty selection
                // becomes '' and matches nothing, leaving only the existing packages.
                if (!string.IsNullOrEmpty(selectedFilterKeys))
                {
                    selectedFilterKeys = string.Join(", ", selectedFilterKeys.Split(',')
                                    .Where(val => val.Trim() != "*")
                                    .Select(val => "'" + EscapeSqlLiteral(val) + "'"));
                }
                else
                {
                    selectedFilterKeys = "''";
                }
                query = query + " AND (cp.RowID in (" + selectedFilterKeys + ") OR cp.RowID in (" + existingFilterKeys + ")) ";
            }

            // The application id is inserted after the filters are appended, and it fills both {0}
            // references inside the IsEditable subquery.
            query = string.Format(query, EscapeSqlLiteral(applicationId));

                return GetGridResults<ASPackageList>(query);
        }

        public IEnumerable<ASTestResults> GetASTestResultsByPackage(int packageId)
        {
            var param = dbProvider.CreateParameter("@RowID", packageId);
            return dbProvider.ExecuteDataset(CommandType.StoredProcedure, "AMS_GetPackageTestSummary", param).Tables[0].ToGenericList<ASTestResults>();
           
        }

        public ASGroupStatus GetASGroupStatus(int groupId)
        {
            // Collapses every assessment row of the group into one row holding the highest value
            // of each category column.
            var query = "select distinct dbo.ASTestAssessment.GroupID, MAX(dbo.ASTestAssessment.AppCompat) AS AppCompatStatus, MAX(dbo.ASTestAssessment.Virtualization) AS VirtReadyStatus, MAX(dbo.ASTestAssessment.RemoteDesktop)AS RemoteDesktopStatus, MAX(dbo.ASTestAssessment.Quality) AS QualityStatus, MAX(dbo.ASTestAssessment.WebApp) AS WebAppStatus, MAX(dbo.ASTestAssessment.Conflicts) AS ConflictsStatus from ASTestAssessment where GroupID = {0} Group by dbo.ASTestAssessment.GroupID";
            query = string.Format(query, groupId);
            return RelationFactory.GetObjectResults<ASGroupStatus>(dbProvider, typeof(ASGroupStatus), query);
        }

        public ApplicationActiveStatus GetWorkflowCurrentStep(string applicationId)
        {
            // Returns the application's current workflow major and minor item ids.
            var query = string.Format("select CurrentWFMajorItemID ,CurrentWFMinorItemID  from AMS_Application where ApplicationID='{0}'", EscapeSqlLiteral(applicationId));
            return GetGridResultsObject<ApplicationActiveStatus>(query);
        }
        public WorkFlow GetWorkflowModel(string applicationId)
        {
            // ContainerID is the constant 0 in the query rather than a stored column.
            var query = string.Format(@"select ApplicationID,ApplicationLName,CompanyID,ContractID,CompanyAppSeqNo,0 ContainerID,UploadBy from AMS_Application where ApplicationID='{0}'", EscapeSqlLiteral(applicationId));
            return GetGridResultsObject<WorkFlow>(query);
        }

        /// <summary>
        /// Counts the minor items of DataType 18 in the application's template and returns that
        /// count. When it is above zero, it also ensures the application's folder exists under the
        /// configured share while impersonating. The folder is created only if impersonation
        /// succeeds and the share already exists; a missing share or a failed impersonation is
        /// logged, never thrown, and the count is still returned.
        /// </summary>
        public int HasASUploadElements(string applicationId)
        {
            int uploadItemsCount = 0;

            var query = string.Format(@"select COUNT(*) from AMS_Application app with (nolock)  inner join AMS_Templates at  with (nolock) on app.TemplateID = at.TemplateID  inner join AMS_DataMajorItemTpl ad  with (nolock) on ad.TemplateID = at.TemplateID  inner join AMS_DataMinorItemTpl am  with (nolock) on ad.DataMajorItemID = am.DataMajorItemID  where ApplicationID ='{0}' and am.DataType in (18) ", EscapeSqlLiteral(applicationId));
            var response = dbProvider.ExecuteScalar(CommandType.Text, query);
            if (response != null)
            {
                // A non-numeric scalar leaves the count at 0, so no folder work happens.
                int.TryParse(response.ToString(), out uploadItemsCount);
            }

            if (uploadItemsCount > 0)
            {
                // create target folder
                var impersonate = new ImpersonateUser(dbProvider);
                bool valUser = impersonate.Impersonate();
                if (valUser)
                {
                    // An empty UNCSharePath setting skips folder creation without any log entry.
                    var unsPath = GetConfigurationValue("UNCSharePath");
                    if (!string.IsNullOrEmpty(unsPath))
                    {
                        if (System.IO.Directory.Exists(unsPath))
                    {
                            // GetTargetFolder reloads the workflow model and the share path to
                            // build the folder name.
                            var strPath = GetTargetFolder(applicationId);
                            if (!System.IO.Directory.Exists(strPath))
                            {
                               System.IO.Directory.CreateDirectory(strPath);
                            }
                    }
                    else
                    {
                        string exceptionMessage = string.Format("Share path [{0}] doesnot exists ", unsPath);
                        WebTrace.Instance.LogError(exceptionMessage);
                    }
                }
                }

                else
                {
                    WebTrace.Instance.LogError(string.Format("Failed to impersonate user {0}", impersonate.UserName));
                }
            }

            return uploadItemsCount;
        }

        /// <summary>
        /// Builds the folder path as the share path combined with the workflow's Name, "_WF" and
        /// CompanyAppSeqNo; Name "App" and sequence 42 give "App_WF42" under the share.
        /// </summary>
        public string GetTargetFolder(string appid)
        {
            WorkFlow myWorkFlow = this.GetWorkflowModel(appid);
            var unsPath = GetConfigurationValue("UNCSharePath");
            string folderName = myWorkFlow.Name + "_WF" + myWorkFlow.CompanyAppSeqNo.ToString();
            string fileTargetLocation = System.IO.Path.Combine(unsPath, folderName);
            return fileTargetLocation;
        }

        /// <summary>
        /// Returns the template ColumnValueName of the minor item behind the given application
        /// item, or "" when no row matches.
        /// </summary>
        public string GetPropertyDefaultValue(string applicationId, string ApplicationItemId)
        {
            string propertyConfigValue = string.Empty;
            var query = string.Format(@"SELECT  ColumnValueName FROM AMS_ApplicationItem ai  INNER JOIN AMS_DataMinorItemTpl dm on ai.ItemID = dm.DataMinorItemID  WHERE ApplicationID = '{0}' AND ApplicationItemID = '{1}'", EscapeSqlLiteral(applicationId), EscapeSqlLiteral(ApplicationItemId));
            var resp = dbProvider.ExecuteScalar(CommandType.Text, query);
            if (resp != null)
            {
                propertyConfigValue = Convert.ToString(resp);
            }
            return propertyConfigValue;
        }

        /// <summary>
        /// Writes the JSON text into the application item's DataText. It goes through ExecuteScalar
        /// and the result is not read.
        /// </summary>
        public void SavePackagePropertyValues(string packagePropertyJson, string applicationItemId)
        {
            string query = string.Format(@"UPDATE AMS_ApplicationItem SET DataText = '{0}' WHERE ApplicationItemID = '{1}'", EscapeSqlLiteral(packagePropertyJson), EscapeSqlLiteral(applicationItemId));
            dbProvider.ExecuteScalar(CommandType.Text, query);
        }

        /// <summary>
        /// Reads the stored status row for the application, reference id and function. When its
        /// ErrorText is "error in transaction" (case-insensitive), ResultMessage is parsed as XML
        /// and each message text becomes a numbered row sharing the receipt id. A message that is
        /// not XML comes back whole as one row. Any other status yields a single row carrying
        /// ResultMessage, which is null when no status row exists.
        /// </summary>
        public IEnumerable<ASIntegrationErrorDetails> GetASIntegrationErrorDetails(string applicationId, string ASIntRefId, int methodId)
        {
            IList<ASIntegrationErrorDetails> errorDetailslst = new List<ASIntegrationErrorDetails>();

            // get returned Error XML string from StatusTable
            var query = string.Format("SELECT ErrorText, ResultMessage FROM AMS_AsIntegrationStatus with (NOLOCK) WHERE ApplicationId = '{0}' AND ASIntRefId = '{1}' AND ASFunction = {2}", EscapeSqlLiteral(applicationId), EscapeSqlLiteral(ASIntRefId), methodId);
            var asErrorDetails = RelationFactory.GetObjectResults<ASIntegrationErrorDetails>(dbProvider, typeof(ASIntegrationErrorDetails), query);


            var eTextvalue = (asErrorDetails != null && asErrorDetails.ErrorText != null) ? asErrorDetails.ErrorText.ToLower() : string.Empty;
            if (!string.IsNullOrEmpty(eTextvalue) && eTextvalue.Equals("error in transaction"))
            {
                string eMsgValue = string.Empty;
                int sNo = 1;
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // stored text.
                doc.XmlResolver = null;

                if (asErrorDetails.ResultMessage != null)
                {
                    eMsgValue = Convert.ToString(asErrorDetails.ResultMessage);
                }
                try
                {
                    doc.LoadXml(eMsgValue);
                }
                catch
                {
                    // The list is still empty at this point, so unparsable text always returns a
                    // single row with SerialNo 1 and ReceiptId "1".
                    if (errorDetailslst.Count() == 0)
                    {
                        errorDetailslst.Add(new ASIntegrationErrorDetails
                        {
                            ErrorText = eMsgValue,
                            SerialNo = 1,
                            ReceiptId = "1"
                        });
                        return errorDetailslst;
                    }
                }
                // Message texts and the receipt id are read from /response/data/data/Receipt;
                // SerialNo counts 1, 2, 3 in document order.
                XmlNodeList textNode = doc.SelectNodes("/response/data/data/Receipt/Messages/Text");
                var receiptId = doc.SelectSingleNode("/response/data/data/Receipt/ReceiptID").InnerText;
                foreach (XmlNode text in textNode)
                {
                    errorDetailslst.Add(new ASIntegrationErrorDetails
                    {
                        ErrorText = text.InnerText,
                        SerialNo = sNo++,
                        ReceiptId = receiptId
                    });
                }
                doc = null;
            }
            else
            {
                errorDetailslst.Add(new ASIntegrationErrorDetails
                {
                    ErrorText = asErrorDetails != null ? asErrorDetails.ResultMessage : null,
                    SerialNo = 1,
                    ReceiptId = "1"
                });
            }
            return errorDetailslst;
        }

        /// <summary>
        /// Returns the UIType of the minor item's external web service entry, or 0 when there is no
        /// row or the value is not an integer.
        /// </summary>
        public int GetWebserviceControlType(string dataminiorItemID)
        {
            int controlType = 0;
            var query = string.Format("select UIType from AMS_ExternalWebService_DataItem where DataMinorItemID_ ='{0}'", EscapeSqlLiteral(dataminiorItemID));
            var response = dbProvider.ExecuteScalar(CommandType.Text, query);
            if (response != null)
            {
                int.TryParse(response.ToString(), out controlType);
            }

            return controlType;
        }

        /// <summary>
        /// Returns the DetailsURL, or "" when no row exists; a NULL column comes back as DBNull,
        /// whose ToString is also "".
        /// </summary>
        public string GetWebserviceControlDetailUrl(string dataminiorItemID)
        {
            string  controlDetailUrl= string.Empty;
            var query = string.Format("select DetailsURL from AMS_ExternalWebService_DataItem where DataMinorItemID_ ='{0}'", EscapeSqlLiteral(dataminiorItemID));
            var response = dbProvider.ExecuteScalar(CommandType.Text, query);
            if (response != null)
            {
                controlDetailUrl = response.ToString();
            }

            return controlDetailUrl;

        }
        /// <summary>
        /// Inserts a new comment history row with a fresh Guid id and the time from
        /// DateTimeHelper.GetUniversalDateTime. It returns true whenever the insert does not throw;
        /// a database error propagates to the caller.
        /// </summary>
        public bool SavestepComments(string comment, string stepId, string AdditionalEmails, string AdditionalComments, string appId,string OldComment)
        {
            bool Stauts = true;
            
            string EventTime = DateTimeHelper.GetUniversalDateTime();
            string commentId = Guid.NewGuid().ToString();
            var query = string.Format("INSERT INTO  [dbo].[AMS_WFCommentsHistory]  ([CommentId],[WFMinorItemID],[Comment],[CreateDate],[EmailRecipients],[EmailComments],[ApplicationId],[OldComment])  VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')", commentId, EscapeSqlLiteral(stepId), EscapeSqlLiteral(comment), EventTime, EscapeSqlLiteral(AdditionalEmails), EscapeSqlLiteral(AdditionalComments), EscapeSqlLiteral(appId), EscapeSqlLiteral(OldComment));
            dbProvider.ExecuteNonQuery(CommandType.Text, query);
            return Stauts;
        }

        public StepComments GetStepComments(string stepId,string appId)
        {
            // Returns the newest comment for the step and application, by CreateDate descending.
            var query = string.Format("SELECT TOP 1 * from [AMS_WFCommentsHistory] WHERE  WFMinorItemID ='{0}' and ApplicationId='{1}' order by CreateDate desc", EscapeSqlLiteral(stepId), EscapeSqlLiteral(appId));
            return GetGridResultsObject<StepComments>(query);
        }

        /// <summary>
        /// Returns the ApplicationItemID of the row linking the application to the item, or "" when
        /// none exists.
        /// </summary>
        public string GetApplicationItemIdForStep(string stepId, string appId)
        {
            string applicationItemId = string.Empty;
            var query = string.Format("select  ApplicationItemID from AMS_ApplicationItem where ApplicationID='{0}' and ItemID='{1}'", EscapeSqlLiteral(appId), EscapeSqlLiteral(stepId));
         
            object resp = dbProvider.ExecuteScalar(CommandType.Text, query);
            if (resp != null && !string.IsNullOrEmpty(resp.ToString()))
            {
                applicationItemId = resp.ToString();
            }
            return applicationItemId;
        }
        
        public IEnumerable<WorkFlowCustomLinks> GetCompanyLinks(string companyId)
        {
            var query = string.Format(@"select LinkText,LinkUrl,LinkTarget,LinkParameter,ActionName,ControllName from AMS_CustomWorkFlowLink where CompanyID='{0}'", EscapeSqlLiteral(companyId));
                var reader = dbProvider.ExecuteScalar(CommandType.Text, query);
            // The returned links come from this mapped query.
            return RelationFactory.GetResults<WorkFlowCustomLinks>(dbProvider, typeof(WorkFlowCustomLinks), query);
        }

        /// <summary>
        /// Finds the application's last workflow phase. The inner query takes each phase's highest
        /// SortOrder, the outer one takes the largest of those, and the join returns the phase ids
        /// that reach it; phases at 1 and 3 return the phase at 3. ExecuteScalar keeps only the
        /// first row, so on a tie one of the tied ids is returned.
        /// </summary>
        public string GetLastPhaseInworkFlow(string appId)
        {
            string query = string.Format(@"select WFMajorItemID from 
( select Max(maxsortorder)lastOrder from(  SELECT
      pha.WFMajorItemID, MAX(pha.SortOrder) as maxsortorder FROM AMS_ApplicationItem ai  INNER JOIN
      AMS_WFMajorItemTpl pha on pha.WFMajorItemID = ai.ItemID and ai.ApplicationID = '{0}'  group by pha.WFMajorItemID) p ) a
inner join(SELECT
      pha.WFMajorItemID, MAX(pha.SortOrder) as maxsortorder FROM AMS_ApplicationItem ai  INNER JOIN
      AMS_WFMajorItemTpl pha on pha.WFMajorItemID = ai.ItemID and ai.ApplicationID = '{0}'  group by pha.WFMajorItemID) b on a.lastOrder = b.maxsortorder", EscapeSqlLiteral(appId));
            return dbProvider.ExecuteScalar(CommandType.Text, query).ToString();
        }

        #endregion
    }
}
