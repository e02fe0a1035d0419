/*
 * Stores, lists, builds and runs user-defined reports against a SQL Server database, mostly
 * through SQL text assembled as strings. Saved report rows are read by GetAllReports,
 * EditCustomReports and ViewCustomReports, and written by SaveReport, SaveReportRoleList,
 * UpdateStatus and Delete. Entity-based reports go through GetSqlQueryForEntity, which fills the
 * instance hashtables of tables, joins and fields; SerializeToSQL turns those into a SELECT, and
 * GetResultsCount adds the WHERE text built from the same joins. Viewing branches on ReportTypeId:
 * stored SQL runs directly, procedure parameters are derived from the server, or metadata XML is
 * pivoted into extra columns matched by ApplicationId. Several query-template fields are
 * reassigned with their own formatted text, and the join hashtables persist between calls on one
 * instance.
 */
#region Using Derivatives

using AdminStudio.Trace;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Xml;
using System.Xml.Linq;
using WFM.Data;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;
using WFM.DataService.PersistenceHelper;
using System.Diagnostics;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Data;
using AdminStudio.Globalization;
using System.Text;
#endregion Using Derivatives

namespace WFM.DataService
{
    /// <summary>
    /// Contains code for Performing Report Services functionalities
    /// </summary>
    public class ReportService : LogicServiceBase<IReportService>, IReportService
    {
        #region Private Constants

        /// <summary>
        /// Fallback prefix for GetSPQueryWithPrefix, used when the ReportStoredProcPrefix app
        /// setting is missing or empty; the procedure list then holds only procedures whose names
        /// start with this text.
        /// </summary>
        private const string SPPrefixName = "usp_";

        #endregion Private Constants

        #region Private variables

        //For Virtual Joins
        private Hashtable hashVirtualFields = new Hashtable();

        /// <summary>
        /// Virtual table names, stored as both key and value. addSelectFields fills it, and
        /// SerializeToSQL appends each non-empty key to the FROM list after a comma.
        /// </summary>
        private Hashtable hashVirtualDataObjects = new Hashtable();
        /// <summary>
        /// Keyed by the join condition text of a virtual field, with the field ID as value.
        /// GetJoinConditions ANDs the keys. GetSqlQueryForEntity hands this table out, and
        /// GetResultsCount puts it back so the count query uses the same joins.
        /// </summary>
        private Hashtable hashVirtualJoins = new Hashtable();

        /// <summary>
        /// Filter order number, as a string such as "0", mapped to that filter's default value.
        /// CreateQuery copies it from the report model, and getDefaultValue reads it.
        /// </summary>
        private Hashtable hashOrderDefaultValue;
        /// <summary>
        /// Keys have the form "order:logicalop", such as "0:=", and map to a field ID.
        /// getOrderFromFieldID splits the key on ':' and returns either the order part or the
        /// operator part.
        /// </summary>
        private Hashtable hashOrderFieldID;

        //For normal Joins
        private Hashtable hashDataObjects = new Hashtable();

        /// <summary>
        /// Base column name mapped to display name for non-virtual selected fields. SerializeToSQL
        /// builds the column list from it in Hashtable enumeration order, which is not insertion
        /// order.
        /// </summary>
        private Hashtable hashSelectedFields = new Hashtable();
        /// <summary>
        /// Entity GUID mapped to base table name. CreateDataObjectJoins also adds alias entries.
        /// GetDataObjects lists every value as a FROM table, so the entries and the join list must
        /// stay consistent.
        /// </summary>
        private Hashtable hashDataObjectBase = new Hashtable();
        /// <summary>
        /// Base column name mapped to its table. GetBaseTableFromField reads it so SerializeToSQL
        /// can qualify each column, as in AMS_Application.ApplicationName.
        /// </summary>
        private Hashtable hashFieldDataObject = new Hashtable();
        /// <summary>
        /// Collects aliased table entries that GetForeignKeys finds while hashDataObjectBase is
        /// being enumerated. CreateDataObjectJoins copies them over afterwards, because adding to a
        /// Hashtable during its own enumeration makes the enumerator throw.
        /// </summary>
        private Hashtable hashDataObjectBaseTemp = new Hashtable();

        /// <summary>
        /// Plain join conditions of the form "A.col = B.col". CreateDataObjectJoins clears it,
        /// GetForeignKeys fills it, and GetJoinConditions joins the entries with AND.
        /// </summary>
        private ArrayList alstJoins = new ArrayList();
        /// <summary>
        /// Comma-separated display names of the selected columns, written by SerializeToSQL and
        /// exposed through SelectedFields.
        /// </summary>
        private string sSelectedFields = "";

        /// <summary>
        /// Holds the trimmed filter text that FillGrid last received.
        /// </summary>
        private string sConditions = "";
        /// <summary>
        /// Get selected fileds.
        /// </summary>
        public string SelectedFields
        {
            get
            { return sSelectedFields; }
            set
            { sSelectedFields = value; }
        }

        /// <summary>
        /// FillGrid assigns the trimmed WHERE filter here on every count run.
        /// </summary>
        public string Conditions
        { get { return sConditions; } set { sConditions = value; } }

        #region Query Declarations

        /// <summary>
        /// {0} receives a list of quoted role IDs. GetAllReports formats this field in place and
        /// appends to it a UNION or a published-only condition, followed by an ORDER BY.
        /// </summary>
        private string sqlGetReports = @"Select DISTINCT reports.guidreportid 'ReportId' , reports.chReportName 'ReportName',reports.chReportDesc 'ReportDescription','Status' = CASE nPublished WHEN 1 THEN 'Published' ELSE 'Not Published' END, reporttype.IsSystem IsSystem, reporttype.reportTypeId reportTypeId, reports.CurrentDate,CAST(reports.lobReportData AS NVARCHAR(max)) as ReportData FROM AMS_CVIEWS_REPORTS reports, 
                                                        AMS_ReportType reporttype 
                                                        ,AMS_ReportRoles WHERE reports.reporttypeid=reporttype.reporttypeid 
                                                         AND reports.guidReportID = AMS_ReportRoles.guidReportID AND AMS_ReportRoles.RoleID IN({0})";
        /// <summary>
        /// Lists every report whose type has IsSystem '1', with no role filter. It is appended
        /// after UNION in GetAllReports, so its column list must match sqlGetReports column for
        /// column.
        /// </summary>
        private string sqlGetAdminReports = @"Select DISTINCT reports.guidreportid 'ReportId' , reports.chReportName 'ReportName',reports.chReportDesc 'ReportDescription', 'Status' = CASE nPublished WHEN 1 THEN 'Published'ELSE 'Not Published' END, reporttype.IsSystem IsSystem, reporttype.reportTypeId reportTypeId, reports.CurrentDate,CAST(reports.lobReportData AS NVARCHAR(max)) as ReportData from ams_cviews_reports reports, AMS_ReportType reporttype where reports.reporttypeid=reporttype.reporttypeid AND IsSystem = '1'";

        /// <summary>
        /// Returns a role tree in four UNION parts. Companies where CompanyID equals SCompanyID sit
        /// under parent '1' (ItemType '1'), and the other companies sit under '2' (ItemType '0');
        /// each company's roles sit under its CompanyID. Roles with SecLevel 1 are left out.
        /// isChecked is 'true' when AMS_ReportRoles links the role to report {0}, and NULL when the
        /// subquery finds no row.
        /// </summary>
        private string sqlAdministratorRoles = @"SELECT distinct Convert(Nvarchar(255),A.CompanyID) as ItemId ,B.CompanyName as ItemName,'1' as ParentItem , null as isChecked,'1' as ItemType 
FROM AMS_Roles A,AMS_Company B
WHERE A.CompanyID=A.SCompanyID 
AND A.SecLevel <> 1
AND A.companyId=B.CompanyId

union select Convert(Nvarchar(255),RoleID),RoleName,Convert(Nvarchar(255),CompanyID),(SELECT Case RoleID when null then 'false' else 'true' end from AMS_ReportRoles RR
WHERE RR.guidReportID like '{0}' and RR.RoleID=A.RoleID) as isChecked,'1' as ItemType from AMS_Roles as A where A.CompanyID=A.SCompanyID  AND A.SecLevel <> 1 UNION SELECT distinct Convert(Nvarchar(255),A.CompanyID) as ItemId ,B.CompanyName as ItemName,'2' as ParentItem , null as isChecked,'0' as ItemType 
FROM AMS_Roles A,AMS_Company B
WHERE A.CompanyID<>A.SCompanyID 
AND A.SecLevel <> 1
AND A.companyId=B.CompanyId

union select Convert(Nvarchar(255),RoleID),RoleName,Convert(Nvarchar(255),CompanyID),(SELECT Case RoleID when null then 'false' else 'true' end from AMS_ReportRoles RR
WHERE RR.guidReportID like '{0}' and RR.RoleID=A.RoleID) as isChecked,'0' as ItemType from AMS_Roles as A where A.CompanyID<>A.SCompanyID AND A.SecLevel <> 1  order by ItemName";

        /// <summary>
        /// Value and Text both hold the procedure name, so a dropdown bound to this list posts the
        /// name itself. {0} is the name prefix that GetSPQueryWithPrefix supplies.
        /// </summary>
        private string sqlStoredprcList = @"select name as Value,name as Text from sys.procedures where name like '{0}%' order by name";

        /// <summary>
        /// Loads one report by its GUID, together with IsSystem from its type. EditCustomReports,
        /// ViewCustomReports and GetCustomReports format this field with the ID after doubling any
        /// single quotes.
        /// </summary>
        private string sqlGetReportEdit = @"SELECT reports.guidReportID ReportID,reports.chReportName ReportName, reports.chReportDesc ReportDescription,reports.lobReportData ReportData,reports.ReportTypeId,reports.lobMetaDataInfo,reports.lobParams,reports.lobParamReportData,reporttype.IsSystem,reports.nPublished FROM AMS_CViews_Reports reports,AMS_ReportType reporttype 
                                                    WHERE reports.reporttypeid=reporttype.reporttypeid and guidReportID='{0}'";

        /// <summary>
        /// Parameterized. Delete runs it before sqlDeleteReports, so role links are removed before
        /// the report row.
        /// </summary>
        private string sqlDeleteRoles = @"DELETE FROM AMS_ReportRoles WHERE guidReportID=@guidReportID";
        private string sqlDeleteReports = @"DELETE FROM AMS_CViews_Reports WHERE guidReportID=@guidReportID";

        /// <summary>
        /// Visible entities other than the activity view. GetEntityData and CreateCustomReport use
        /// it for any type other than "1".
        /// </summary>
        private string sqlCustomReports = @"SELECT guidEntityID as ItemId,chEntityName as ItemName, chEntityName as ParentItem FROM AMS_CViews_Entity WHERE nVisible=1 and chBaseTable <> 'AMS_VACTIVITY'";

        /// <summary>
        /// Visible entities whose base table is AMS_VACTIVITY. They are chosen when the report type
        /// argument is "1".
        /// </summary>
        private string sqlActivityReports = @"SELECT guidEntityID as ItemId,chEntityName as ItemName, chEntityName as ParentItem FROM AMS_CViews_Entity WHERE nVisible=1 and chBaseTable = 'AMS_VACTIVITY'";

        /// <summary>
        /// Two-level tree: entity rows with a NULL parent, then their visible fields with the
        /// entity GUID as parent, plus table and column names. The template supplies the outer
        /// quotes, so {0} must be a body such as a','b, which GetFieldsForEntity builds.
        /// </summary>
        private string sqlEntityChild = @"SELECT distinct E.guidEntityID as ItemId,E.chEntityName as ItemName,NULL as ParentItem,NULL as TableName,NULL as ParentDesc,NULL as ColumnName FROM AMS_CViews_Entity E where E.nVisible=1 and E.guidEntityID IN ('{0}') UNION SELECT F.guidFieldID as ItemId,F.chFieldName as ItemName,EE.guidEntityID as ParentItem,EE.chBaseTable as TableName,EE.chEntityName as ParentDesc,F.chBaseField as ColumnName FROM 
                                  AMS_CViews_Fields F Inner Join AMS_CViews_Entity EE ON EE.guidEntityID=f.guidEntityID and F.nVisible=1  and F.guidEntityID IN ('{0}') order by ItemName";

        private string sqlTemplateData = @"DECLARE 
                                     @TempTree TABLE
                                    (
                                    ItemId uniqueidentifier,ItemName NVARCHAR(4000),ParentItem uniqueidentifier,PhaseSortOrder INT,StepSortOrder INT,NodeType NVARCHAR(10)
                                    )
                                        INSERT INTO @TempTree 
                                                    SELECT tmpl.TemplateID AS ItemId,tmpl.TemplateName AS Name,
                                                    null AS ParentId,null AS PhaseSortOrder,0 AS StepSortOrder,'R' AS NodeType 
                                                    FROM AMS_Templates AS tmpl 
                                                    {0}
                                
                                        INSERT into @TempTree 
                                                    SELECT 
                                                    mjrtmp.DataMajorItemID AS ItemId,mjrtmp.DataMajorItemName  AS Name,
                                                    mjrtmp.TemplateID AS ParentId ,mjrtmp.SortOrder,0,'D' FROM 
                                                    AMS_DataMajorItemTpl AS mjrtmp INNER JOIN @TempTree AS tmpl ON mjrtmp.TemplateID = tmpl.ItemId and mjrtmp.DataMajorItemType < 1000
                                                    
                                        INSERT into @TempTree 
                                                    SELECT mnirtmp.DataMinorItemID AS ItemId,mnirtmp.DataMinorItemInternalDesc   AS Name,
                                                    mnirtmp.DataMajorItemID  AS ParentId ,tmpl.PhaseSortOrder ,mnirtmp.SortOrder,'E' FROM 
                                                    AMS_DataMinorItemTpl AS mnirtmp INNER JOIN 
                                                    @TempTree AS tmpl ON   mnirtmp.DataMajorItemID = tmpl.ItemId 
 
                                        SELECT * FROM @TempTree order by ItemName";

        #endregion Query Declarations

        #endregion Private variables

        #region Public methods

        /// <summary>
        /// Returns the reports visible to the user's roles. Admin-report permission adds all system
        /// reports through UNION; other users see only published rows. Type 4 rows whose stored
        /// report text mentions AMS_VACTIVITY are flagged as activity reports.
        /// </summary>
        public IEnumerable<AllReportsList> GetAllReports(WFMUser loggedInuser)
        {
            bool isInstallerOrAdmin = false;

            IEnumerable<AllReportsList> reports = new List<AllReportsList>();
            Array userRoles = null;

            if (loggedInuser != null)
            {
                userRoles = loggedInuser.UserRoles;
            }
            string strRoles = "";

            if (userRoles != null)
            {
                foreach (string role in userRoles)
                {
                    // Empty role strings are skipped, so roles ["A", "", "B"] become 'A','B'.
                    if (role != "")
                    {
                        if (strRoles != "")
                        {
                            strRoles = strRoles + ",";
                        }

                        // Each role is wrapped in single quotes for the IN list of sqlGetReports.
                        strRoles = strRoles + "'" + role + "'";
                    }
                }
            }

            // With no non-empty role the query is never run and an empty list is returned.
            // Reaching this branch also means loggedInuser was not null.
            if (strRoles.Length > 0)
            {
                sqlGetReports = string.Format(sqlGetReports, strRoles);

                if (loggedInuser.HasPermission(WFM_UI_Permission.AdminReportAccess))
                {
                    isInstallerOrAdmin = true;
                }

                if (isInstallerOrAdmin)
                {
                    // The admin query is joined with UNION, so duplicates between role reports and
                    // system reports collapse and the ORDER BY below applies to the combined
                    // result.
                    sqlGetReports += " UNION ";
                    sqlGetReports += sqlGetAdminReports;
                }
                else
                {
                    // Attaches to the WHERE clause of the role query, so non-admin users see only
                    // reports with nPublished = 1.
                    sqlGetReports += " AND nPublished = 1 ";
                }

                // System reports come first, then the newest by CurrentDate.
                sqlGetReports += " order by IsSystem DESC, CurrentDate DESC";

                reports = GetGridResults<AllReportsList>(sqlGetReports);
                foreach (var report in reports.AsEnumerable())
                {
                    // Only ReportTypeId 4 is checked. The flag is true when the stored report text
                    // contains the activity view name used by sqlActivityReports.
                    if (!string.IsNullOrEmpty(report.ReportData) && report.ReportTypeId == 4)
                    {
                        report.IsActivityReport = report.ReportData.Contains("AMS_VACTIVITY");
                    }
                }
            }
            return reports;
        }//End Method GetAllReports

        /// <summary>
        /// EditCustomReport
        /// </summary>
        public CustomReports EditCustomReports(string ReportId)
        {
            // An empty ReportId returns a fresh model that is not marked editable, with every role
            // checked, because GetRolesForReport checks everything for an empty ID.
            CustomReports CustomSqlReports = new CustomReports();

            if (!string.IsNullOrEmpty(ReportId))
            {
                // Single quotes are doubled before the ID is placed inside the quoted literal of
                // the template.
                sqlGetReportEdit = string.Format(sqlGetReportEdit, ReportId.Replace("'", "''"));
                CustomSqlReports = RelationFactory.GetObjectResults<CustomReports>(dbProvider, typeof(CustomReports), sqlGetReportEdit);
                CustomSqlReports.IsReportEditable = true;
            }
            // Roles load even for an empty ID, so a new report form still shows the full tree.
            CustomSqlReports.Roles = GetRolesForReport(ReportId);

            // Collects the IDs of every checked node, including company and root nodes when
            // checked. Unlike CreateCustomReport, no filter on ParentItem is applied here.
            var SelectedRoles = CustomSqlReports.Roles.Where(item => item.IsChecked.Equals(true)).Select(item => item.ItemId).ToList();

            CustomSqlReports.SelectedRoles = string.Join(",", SelectedRoles.Select(x => x.ToString()).ToArray());

            string ReportData = CustomSqlReports.ReportData;

            // Same activity-report test as GetAllReports: type 4 with AMS_VACTIVITY in the stored
            // text.
            if (!string.IsNullOrEmpty(ReportData) && CustomSqlReports.ReportTypeId == 4)
            {
                CustomSqlReports.IsActivityReport = ReportData.Contains("AMS_VACTIVITY");
            }

            return CustomSqlReports;
        }

        /// <summary>
        /// GetRolesForReport
        /// </summary>
        public IEnumerable<RolesForReport> GetRolesForReport(string ReportId)
        {
            // Runs sqlAdministratorRoles for the report and appends two root nodes, "1" and "2",
            // whose ItemIds match the ParentItem values of the company rows. The result forms a
            // tree the UI can nest.
            IEnumerable<RolesForReport> roles = new List<RolesForReport>();
            // A null ID becomes an empty string before quote doubling, so the LIKE pattern is then
            // empty.
            sqlAdministratorRoles = string.Format(sqlAdministratorRoles, (ReportId ?? string.Empty).Replace("'", "''"));
            var result = GetGridResults<RolesForReport>(sqlAdministratorRoles);
            // The result is used only if GetGridResults returns a List; any other enumerable gives
            // null here and the root nodes are not added.
            List<RolesForReport> data = result as List<RolesForReport>;

            RolesForReport item = null;
            if (data != null)
            {
                 item = new RolesForReport();
                item.ItemId = "1";
                // ParentItem holds the text "NULL", not a null reference; CreateCustomReport
                // filters on this exact text.
                item.ParentItem = "NULL";
                item.ItemName = "Administrator(s)";
                item.IsChecked = false;
                data.Add(item);
            }
            if (data != null)
            {
                item = new RolesForReport();
                item.ItemId = "2";
                item.ParentItem = "NULL";
                item.ItemName = "Consumer(s)";
                item.IsChecked = false;
                data.Add(item);
            }
            // For a new report, every node, roots included, starts checked.
            if (string.IsNullOrEmpty(ReportId))
            {
                data.ForEach(role => role.IsChecked = true);
            }

            return data;
        }//End method GetRolesForReport

        /// <summary>
        /// Get SP List from Procedure tables form database
        /// </summary>
        /// <param name="customSqlReports">CustomReports</param>
        /// <returns>returns CustomReports</returns>
        public CustomReports GetSummarySPReports(CustomReports customSqlReports)
        {
            //List Data as Text only to bind
            customSqlReports.StoreprocedureList = this.GetGridResults<SelectListItem>(GetSPQueryWithPrefix());
            // Existing role assignments are loaded for the report's ID; a null ID gets the same
            // all-checked tree as a new report.
            customSqlReports.Roles = GetRolesForReport(customSqlReports.ReportId);
            return customSqlReports;
        }//end method GetSummarySPReports

        /// <summary>
        /// Save Report
        /// </summary>
        /// <param name="customReports">Custom Reports</param>
        /// <returns>String</returns>
        public string SaveReport(CustomReports customReports)
        {
            // Inserts a new report or updates an existing one inside one transaction, then writes
            // its role links. Returns the report GUID, or "-1" after any exception.
            string filterData = string.Empty;
            string MetaData = string.Empty;
            string reportData = string.Empty;
            string DataSetTableName = string.Empty;
            string ReportDescription = string.Empty;
            if (!string.IsNullOrEmpty(customReports.ReportDescription))
            {
                ReportDescription = customReports.ReportDescription;
            }

            // Chooses what goes into lobReportData. External reports store DefaultQueryResult plus
            // metadata and filter XML. StoreProcedure stores the procedure name, and CustomSQL
            // stores the SQL text. Any other type stores an empty string.
            switch (customReports.ReportTypeId)
            {
                case (int)ReportType.External:
                    if (!string.IsNullOrEmpty(customReports.lobMetaInfo))
                    {
                        // lobMetaInfo is JSON for a list of key/value entries; it becomes the
                        // <ReportsMetaData> XML that LoadMetadataXml reads back.
                        customReports.lobMetaDataInfo = JsonConvert.DeserializeObject<List<System.Collections.DictionaryEntry>>(customReports.lobMetaInfo);
                        MetaData = this.SerializeMetaDataToXML(customReports.lobMetaDataInfo);
                    }

                    if (!string.IsNullOrEmpty(customReports.lobParams))
                    {
                        // lobParams JSON becomes <ReportFilters> XML. Each entry's order number
                        // later selects a {n} placeholder in the query that CreateQuery formats.
                        customReports.lobParamsList = JsonConvert.DeserializeObject<List<System.Collections.DictionaryEntry>>(customReports.lobParams);
                        filterData = this.SerializeFiltersToXML(customReports.lobParamsList);
                    }

                    reportData = customReports.DefaultQueryResult;
                    if (!string.IsNullOrEmpty(customReports.lobParamReportData))
                    {
                        // lobParamReportData holds the query template with {n} placeholders that
                        // CreateQuery fills; it is stored unchanged.
                        DataSetTableName = customReports.lobParamReportData;
                    }

                    break;

                case (int)ReportType.StoreProcedure:
                    reportData = customReports.SlectedStoreprocedureList;
                    break;

                case (int)ReportType.CustomSQL:
                    reportData = customReports.CustomSQLQuery;
                    break;
            }

            // The connection and transaction are opened here, but the dbProvider calls below are
            // given neither trans nor conn.
            var conn = dbProvider.GetConnection();
            conn.Open();
            var trans = conn.BeginTransaction();
            string strSQL = "";
            string ReportId = "";
            IDataParameter[] parameters;

            try
            {
                if (string.IsNullOrEmpty(customReports.ReportId))
                {
                    strSQL = "Insert into AMS_CViews_Reports(guidreportid,chReportName,chReportDesc,lobReportData,nPublished,lobMetaDataInfo,lobParamReportData,lobParams,ReportTypeId)  values(@guidreportid,@chReportName,@chReportDesc,@lobReportData,@nPublished,@lobMetaDataInfo,@lobParamReportData,@lobParams,@ReportTypeID)";
                    // A new report gets its GUID from dbProvider and is saved with nPublished = 1,
                    // so it is published as soon as it is created.
                    ReportId = dbProvider.GetNewID().ToString();
                    parameters = new IDataParameter[]
                     {
                                    dbProvider.CreateParameter("@guidreportid",ReportId),
                                    dbProvider.CreateParameter("@chReportName",customReports.ReportName),
                                    dbProvider.CreateParameter("@chReportDesc",ReportDescription),
                                    dbProvider.CreateParameter("@lobReportData",reportData),
                                    dbProvider.CreateParameter("@nPublished",1),
                                    dbProvider.CreateParameter("@lobMetaDataInfo",MetaData),
                                    dbProvider.CreateParameter("@lobParamReportData",DataSetTableName),
                                    dbProvider.CreateParameter("@lobParams",filterData),
                                    dbProvider.CreateParameter("@ReportTypeID",customReports.ReportTypeId)
                     };

                }
                else
                {
                    // For an existing report all role links are deleted first. SaveReportRoleList
                    // then inserts the posted set, so the saved roles replace the old ones rather
                    // than adding to them.
                    var delQuery = "DELETE FROM AMS_ReportRoles WHERE guidReportID=@guidReportID";
                    dbProvider.ExecuteNonQuery(CommandType.Text, delQuery, new IDataParameter[] { dbProvider.CreateParameter("@guidReportID", customReports.ReportId) });
                    // Only the name and description change on update. Report data, metadata,
                    // filters and type stay as first saved.
                    strSQL = "UPDATE AMS_CViews_Reports SET chReportName=@chReportName, " +
                    "chReportDesc=@chReportDesc " +
                    "WHERE guidReportID = @guidReportID";

                    parameters = new IDataParameter[]
                   {
                                    dbProvider.CreateParameter("@chReportName",customReports.ReportName),
                                    dbProvider.CreateParameter("@chReportDesc",ReportDescription),
                                    dbProvider.CreateParameter("@guidReportID",dbProvider.ConvertExistingID(customReports.ReportId))
                   };
                    ReportId = customReports.ReportId;
                }
                //execute the query
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameters);
                // Role rows are written after the report row so they can use the final ReportId,
                // which is new or existing.
                this.SaveReportRoleList(customReports.SelectedRoles, ReportId);
                trans.Commit();
                return ReportId;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                trans.Rollback();
                // Callers detect failure by this "-1" string, not by an exception.
                return "-1";
            }
            finally
            {
                conn.Close();
            }
        }//End method SaveReport

        /// <summary>
        /// Save multiple roles
        /// </summary>
        /// <param name="strReportRoleList">Report role List</param>
        /// <param name="guidReportID>guidReportID</param>
        public void SaveReportRoleList(string strReportRoleList, string guidReportID)
        {
            // Inserts one AMS_REPORTROLES row per comma-separated entry. A null or empty list
            // inserts nothing. Entries are used as split, without trimming, and a repeated ID is
            // inserted once for each time it appears.
            string query = string.Empty;

            if (string.IsNullOrEmpty(strReportRoleList))
            {
                return;
            }

            foreach (string roleid in strReportRoleList.Split(','))
            {
                query = "INSERT INTO AMS_REPORTROLES (guidReportID, RoleID) VALUES " +
                                      "(@guidReportID, @RoleID )";
                dbProvider.ExecuteNonQuery(CommandType.Text, query, new IDataParameter[]
                {
                    dbProvider.CreateParameter("@guidReportID", guidReportID),
                    dbProvider.CreateParameter("@RoleID", roleid)
                });
            }
        }//End method SaveReportRoleList

        /// <summary>
        /// GetSchemaForSQL
        /// </summary>
        /// <param name="sqlQuery">sqlQuery</param>
        /// <param name="reportType">reportType</param>
        /// <returns>string</returns>
        public string GetSchemaForSQL(string sqlQuery, int reportType)
        {
            // Runs the query or procedure once and returns the column names of its first result
            // table, such as "Id, Name". It returns an empty string on failure or when there is no
            // result table. It uses its own connection from DefaultConnectionString, not
            // dbProvider.
            string complexStatus = string.Empty;

            var conn = new SqlConnection();
            conn.ConnectionString = WebConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;
            conn.Open();

            var cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandText = sqlQuery;

            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet dSchema = null;

            cmd.Connection = conn;
            if (reportType == (int)ReportType.StoreProcedure)
            {
                cmd.CommandType = CommandType.StoredProcedure;
                SqlCommandBuilder.DeriveParameters(cmd);
                IList<Parameters> parameterList = new List<Parameters>();

                foreach (SqlParameter parameter in cmd.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                    {
                        // Each input parameter gets a type-based placeholder from GetDefaultValue,
                        // such as 0 or a single space, so the procedure can run just to expose its
                        // result columns.
                        parameterList.Add(new Parameters
                        {
                            Text = parameter.ParameterName.Replace("@", ""),
                            Value = this.GetDefaultValue(parameter.SqlDbType)
                        });
                    }
                }

                // The derived parameters are cleared and replaced by placeholders; output and
                // return-value parameters are dropped this way.
                cmd.Parameters.Clear();
                foreach (var parameterData in parameterList)
                {
                    cmd.Parameters.AddWithValue(parameterData.Text, parameterData.Value);
                }
            }
            else
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sqlQuery;
            }

            try
            {
                adapter = new SqlDataAdapter(cmd);

                dSchema = new DataSet();

                if (dSchema != null)
                {
                    // Fill actually executes the command, so any side effects of the procedure or
                    // SQL happen here.
                    adapter.Fill(dSchema);
                    if (dSchema.Tables.Count > 0)
                    {
                        foreach (DataColumn dt in dSchema.Tables[0].Columns)
                        {
                            complexStatus = complexStatus + dt.ColumnName+", ";
                        }
                        // Removes the trailing ", ": columns A and B give "A, B, " and then "A,
                        // B".
                        complexStatus = complexStatus.Remove(complexStatus.Length - 2);
                    }
                    
                }
            }
            catch
            {
                // On any error the names collected so far are returned, usually an empty string.
                return complexStatus;
            }
            finally
            {
                cmd.Dispose();
                conn.Close();
            }
            return complexStatus;
        }//end method GetSchemaForSQL

        /// <summary>
        /// Delete the selected report
        /// </summary>
        /// <param name="reportId">Report Id</param>
        /// <returns>boolean result</returns>
        public bool Delete(string reportId)
        {
            // Deletes the report's role links, then the report row, committing both together or
            // rolling back on an exception.
            var conn = dbProvider.GetConnection();
            conn.Open();
            var trans = conn.BeginTransaction();
            try
            {
                //delete roles
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteRoles, new IDataParameter[] { dbProvider.CreateParameter("@guidReportID", reportId) });

                //delete report
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteReports, new IDataParameter[] { dbProvider.CreateParameter("@guidReportID", reportId) });

                trans.Commit();
            }
            catch (Exception)
            {
                trans.Rollback();
            }
            finally
            {
                conn.Close();
            }

            return true;
        }

        /// <summary>
        /// GetCustomReports
        /// </summary>
        /// <param name="viewCustomReports">viewCustomReports</param>
        /// <returns>ViewData</returns>
        private ViewCustomReports GetCustomReports(ViewCustomReports viewCustomReports)
        {
            // Executes the stored report text exactly as saved.
            var dataset = dbProvider.ExecuteDataset(CommandType.Text, viewCustomReports.ReportData);

            viewCustomReports.DisplayReports = dataset;

            return viewCustomReports;
        }

        /// <summary>
        /// ViewCustomReports
        /// </summary>
        /// <param name="reportId">reportId</param>
        /// <returns>ViewData</returns>
        public ViewCustomReports ViewCustomReports(string reportId, string xmlFilePath = null)
        {
            // Loads a report and prepares it for display according to ReportTypeId. Only the
            // StoreProcedure branch leaves the switch and reaches the parameter derivation below;
            // every other branch returns from inside the switch.
            sqlGetReportEdit = string.Format(sqlGetReportEdit, (reportId ?? string.Empty).Replace("'", "''"));

            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = WebConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;
                ViewCustomReports viewCustomReports = new ViewCustomReports();
                // The model created on the line above is replaced by the loaded row.
                viewCustomReports = RelationFactory.GetObjectResults<ViewCustomReports>(dbProvider, typeof(ViewCustomReports), sqlGetReportEdit);

                var cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = viewCustomReports.ReportData;
                Dictionary<string, string> dicSPParameters = new Dictionary<string, string>();

                switch (viewCustomReports.ReportTypeId)
                {
                    case (int)ReportType.External:
                        // External reports run through GetDataSetForCustomReports, which may add a
                        // link column and metadata columns.
                        viewCustomReports.DisplayReports = this.GetDataSetForCustomReports(viewCustomReports);
                        if (!string.IsNullOrEmpty(viewCustomReports.lobParams))
                        {
                            viewCustomReports = LoadFilterFields(viewCustomReports);

                            if (viewCustomReports.FieldData.Count > 0)
                            {
                                // The first filter's details are fetched with the order map, so
                                // its operator is shown and the value list is read-only unless the
                                // operator is "like".
                                viewCustomReports.fieldDetails = GetFieldDetails((viewCustomReports.FieldData.FirstOrDefault().Value).ToString(), viewCustomReports.hashOrderFieldID);
                            }
                        }
                        return viewCustomReports;

                    case (int)ReportType.StoreProcedure:
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The XML file at xmlFilePath lists <Parameter> elements with <Key> and
                        // <Value> children; a repeated Key makes ToDictionary throw. The values
                        // are SQL that GetDefaultValue runs to fill dropdowns.
                        dicSPParameters = XDocument.Load(xmlFilePath)
                                            .Descendants("Parameter")
                                            .ToDictionary(x => x.Element("Key").Value, x => x.Element("Value").Value);
                        break;

                    case (int)ReportType.CustomSQL:
                        viewCustomReports.DisplayReports = dbProvider.ExecuteDataset(CommandType.Text, viewCustomReports.ReportData);
                        return viewCustomReports;

                    case (int)ReportType.WindSummary:
                        return viewCustomReports;

                    case (int)ReportType.LoadSummary:
                        cmd.CommandType = CommandType.Text;
                        return viewCustomReports;

                    case (int)ReportType.SLAStepsWithStatus:
                        return viewCustomReports;

                    default:
                        return viewCustomReports;
                }

                // Only parameter metadata is needed here, so the connection stays open just for
                // DeriveParameters; GetReport runs the procedure later.
                conn.Open();
                SqlCommandBuilder.DeriveParameters(cmd);
                conn.Close();


                var parameterList = new List<Parameters>();

                foreach (SqlParameter parameter in cmd.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                    {
                        // MyParam and Value both come from GetDefaultValue: a SelectListItem list
                        // when the XML has a query for the parameter, otherwise a typed
                        // placeholder. Type holds the DbType name that GetReport checks.
                        parameterList.Add(new Parameters
                        {
                            MyParam = this.GetDefaultValue(parameter.SqlDbType, parameter.ParameterName.Replace("@", ""), dicSPParameters),
                            Text = parameter.ParameterName.Replace("@", ""),
                            Value = this.GetDefaultValue(parameter.SqlDbType, parameter.ParameterName.Replace("@", ""), dicSPParameters),
                            Type = parameter.DbType.ToString()
                        });
                    }
                }

                viewCustomReports.ParametersList = parameterList;

                return viewCustomReports;
            }
        }

        /// <summary>
        /// Runs an External report's SQL. When metadata is configured and the FROM part names
        /// AMS_APPLICATION, it runs the SQL again with ApplicationId added so
        /// ApplyMetaDataInfoFromDB can match rows, then removes that helper column.
        /// </summary>
        private DataSet GetDataSetForCustomReports(ViewCustomReports viewCustomReports)
        {
            string sSql = viewCustomReports.ReportData;
            // May add a LinkColumn before the top-level FROM; every later step works on this
            // changed SQL.
            sSql = createAppLinkCol(sSql);
            DataSet ds = GetDataSet(sSql);
            if (ds != null && ds.Tables.Count > 0)
            {
                // The first table is named "ReportData" so callers can find it by name.
                ds.Tables[0].TableName = "ReportData";
            }                       
            if (!viewCustomReports.lobMetaDataInfo.Trim().Equals(""))
            {
                if (IsApplicationPresent(sSql, "AMS_APPLICATION"))
                {
                    ds.Tables.Clear();
                    // ApplicationId is inserted at character 6, right after a leading "select":
                    // "select a from AMS_Application" becomes "select
                    // AMS_Application.ApplicationId,  a from AMS_Application". The check only
                    // tests that "select" appears somewhere.
                    if (sSql.ToLower().IndexOf("select") != -1)
                        sSql = sSql.Insert("select".Length, " AMS_Application.ApplicationId, ");
                    ds.Dispose();
                    ds = null;
                    ds = GetDataSet(sSql);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        ds.Tables[0].TableName = "ReportData";
                    }
                }
                // Adds one string column per metadata name and fills it for rows whose
                // ApplicationId matches exactly one pivoted metadata row.
                ApplyMetaDataInfoFromDB(ds, viewCustomReports.lobMetaDataInfo);
                if (ds.Tables[0].Columns.Contains("ApplicationId"))
                {
                    // ApplicationId was only needed for matching, so it is removed before display.
                    ds.Tables[0].Columns.Remove("ApplicationId");
                }
            }
            return ds;
        }
        /// <summary>
        /// Get Entity data
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>List of data</returns>
        public IEnumerable<RolesForReport> GetEntityData(string type)
        {
            // Type "1" returns activity entities and anything else returns the other visible
            // entities. Names and parent descriptions are passed through
            // Terminology.HandleTerminology.
            IEnumerable<RolesForReport> result = new List<RolesForReport>();

            if (type == "1")
            {
                result = this.GetGridResults<RolesForReport>(this.sqlActivityReports);
            }
            else
            {
                result = this.GetGridResults<RolesForReport>(this.sqlCustomReports);
            }
            
            result.ToList().ForEach(item =>
            {
                item.ParentDesc = item.ParentDesc != null ? Terminology.HandleTerminology(item.ParentDesc) : item.ParentDesc;
                item.ItemName = item.ItemName != null ? Terminology.HandleTerminology(item.ItemName) : item.ItemName;
            });

            return result;
        }

        /// <summary>
        /// Load filter fields
        /// </summary>
        /// <param name="viewCustomReports">Report Object</param>
        /// <returns>ViewData</returns>
        public ViewCustomReports LoadFilterFields(ViewCustomReports viewCustomReports)
        {
            // Parses the <ReportFilters> XML written by SerializeFiltersToXML into the model. It
            // builds a readable default filter text, a field list for the dropdown, and the two
            // order maps that CreateQuery and GetFieldDetails use.
            XmlDocument doc = new XmlDocument();
            IList<SelectListItem> fieldData = new List<SelectListItem>();

            // Each child node must carry all six attributes; a missing one makes GetNamedItem
            // return null and the Value access throws.
            doc.LoadXml(viewCustomReports.lobParams);
            string order, fieldname, logicalop, fieldID, defaultvalue, defaultDisplayValue;
            string field = "";
            IEnumerator ienum = doc.DocumentElement.GetEnumerator();

            while (ienum.MoveNext())
            {
                XmlNode n = (XmlNode)ienum.Current;
                order = n.Attributes.GetNamedItem("order").Value;
                fieldID = n.Attributes.GetNamedItem("fieldid").Value;
                logicalop = n.Attributes.GetNamedItem("logicalop").Value;
                fieldname = n.Attributes.GetNamedItem("fieldname").Value;
                // Keeps the text after the first dot: "AMS_Application.Status" becomes "Status". A
                // name without a dot stays whole, because IndexOf returns -1.
                field = fieldname.Substring(fieldname.IndexOf(".") + 1);
                defaultvalue = n.Attributes.GetNamedItem("defaultvalue").Value;
                defaultDisplayValue = n.Attributes.GetNamedItem("defaultDisplayValue").Value;

                // Adds one clause per filter. Field "Status", operator "=" and display value
                // "Open" add " Status = Open,".
                viewCustomReports.DefaultFilterText += " " + field + " " + logicalop + " " + defaultDisplayValue + ",";
                var text = new SelectListItem
                {
                    Text = fieldname,
                    Value = fieldID
                };
                fieldData.Add(text);
                viewCustomReports.FieldData = fieldData;
                // Hashtable.Add throws if two filters share an order number, and the model's
                // hashtables must already exist.
                viewCustomReports.hashOrderDefaultValue.Add(order, defaultvalue);
                viewCustomReports.hashOrderFieldID.Add(order + ":" + logicalop, fieldID);
            }

            return viewCustomReports;
        }

        /// <summary>
        /// Gets the report id by type.
        /// </summary>
        /// <param name="reportType">Type of the report.</param>
        /// <returns></returns>
        public string GetReportIdbyType(string reportType)
        {
            // Returns the GUID of the first report with the given ReportTypeId as a string. An
            // empty type, or no matching row, gives an empty string, since Convert.ToString turns
            // null and DBNull into "".
            object reportId = string.Empty;
            string sqlQuery = "select guidReportID from AMS_CViews_Reports where ReportTypeId={0}";
            sqlQuery = string.Format(sqlQuery, reportType);
            if (!string.IsNullOrEmpty(reportType))
            {
                reportId = dbProvider.ExecuteScalar(CommandType.Text, sqlQuery);
            }

            return Convert.ToString(reportId);
        }

        /// <summary>
        /// GetReport
        /// </summary>
        /// <param name="viewCustomReports">viewCustomReports</param>
        /// <returns>ViewCustomReports</returns>
        public ViewCustomReports GetReport(ViewCustomReports viewCustomReports)
        {
            // Executes the procedure named in ReportData with the values in ParametersList and
            // stores the result in DisplayReports. Any failure sets DisplayReports to null instead
            // of throwing.
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = WebConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;

                var cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = viewCustomReports.ReportData;
                cmd.CommandType = CommandType.StoredProcedure;
                conn.Open();

                try
                {
                    foreach (Parameters param in viewCustomReports.ParametersList)
                    {
                        string paramvalue = string.Empty;
                        // Date and datetime parameters pass the string form of their value
                        // unchanged.
                        if (param.Type.ToLower() == "datetime" || param.Type.ToLower() == "date")
                        {
                            paramvalue = param.Value.ToString();
                        }
                        else if (param.Value.GetType().IsGenericType)
                        {
                            paramvalue = string.Empty;
                        }
                        else
                        {
                            paramvalue = param.Value.ToString();
                            // Other values lose their first six and last four characters: a string
                            // form "012345Data6789" is sent as "Data". A string shorter than ten
                            // characters makes Substring throw, and the catch below sets
                            // DisplayReports to null.
                            paramvalue = paramvalue.Substring(6, paramvalue.Length - 6);
                            paramvalue = paramvalue.Substring(0, paramvalue.Length - 4);
                        }
                        // Parameters with empty values are not sent, so the procedure's own
                        // default applies if it has one.
                        if (paramvalue != null && paramvalue != string.Empty)
                            cmd.Parameters.AddWithValue(param.Text, paramvalue);
                    }

                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);

                    viewCustomReports.DisplayReports = ds;
                }
                catch
                {
                    viewCustomReports.DisplayReports = null;
                }

                conn.Close();
                return viewCustomReports;
            }
        }

        /// <summary>
        /// This method is uised to Create custom reports.
        /// </summary>
        /// <param name="reportTypeId">report id</param>
        /// <returns>ViewData</returns>
        public CustomReports CreateCustomReport(int reportTypeId, string type)
        {
            // Builds an empty report model for the chosen type. External gets the template tree
            // and the entity list; StoreProcedure gets the procedure list. Both get an all-checked
            // role tree whose selection keeps only real roles.
            CustomReports customSqlReports = new CustomReports();
            ReportType reportType = (ReportType)reportTypeId;
            customSqlReports.ReportTypeId = reportTypeId;

            switch (reportType)
            {
                case ReportType.External:
                    // false selects templates whose OriginalTemplateID is NULL, ordered by name.
                    customSqlReports.TemplateData = this.GetTemplatesData(false);

                    customSqlReports.ReportType = type;
                    if (type == "1")
                    {
                        customSqlReports.EntityList = this.GetGridResults<RolesForReport>(sqlActivityReports);
                    }
                    else
                    {
                        customSqlReports.EntityList = this.GetGridResults<RolesForReport>(sqlCustomReports);
                    }

                    //localize text
                    customSqlReports.EntityList.OrderBy(m => m.ItemName).ToList().ForEach(i =>
                            {
                                i.ParentDesc = i.ParentDesc != null ? Terminology.HandleTerminology(i.ParentDesc) : i.ParentDesc;
                                i.ItemName = i.ItemName != null ? Terminology.HandleTerminology(i.ItemName) : i.ItemName;
                            });

                    //Order List again
                    customSqlReports.EntityList = customSqlReports.EntityList.OrderBy(m => m.ItemName);
                    break;

                case ReportType.StoreProcedure: 
                    string SPPrefixName = ConfigurationManager.AppSettings["SPPrefixName"];

                    customSqlReports.StoreprocedureList = this.GetGridResults<SelectListItem>(GetSPQueryWithPrefix());
                    break;
            }
            // An empty ID makes GetRolesForReport check every node.
            customSqlReports.Roles = GetRolesForReport(string.Empty);

            // Root nodes have ParentItem "NULL" and company nodes have "1" or "2", so this keeps
            // only role rows, whose parent is a company ID.
            var SelectedRoles = customSqlReports.Roles.Where(item => item.IsChecked.Equals(true) && (item.ParentItem != "1" && item.ParentItem != "2" && item.ParentItem != "NULL")).Select(item => item.ItemId).ToList();

            customSqlReports.SelectedRoles = string.Join(",", SelectedRoles.Select(x => x.ToString()).ToArray());

            return customSqlReports;
        }//end method CreateCustomReport

        /// <summary>
        /// GetFieldsForEntity
        /// </summary>
        /// <param name="entityIds">entityIds</param>
        /// <returns>FieldResults</returns>
        public IEnumerable<RolesForReport> GetFieldsForEntity(string entityIds)
        {
            // Returns the checked entity/field tree for a comma list of entity IDs, with names
            // passed through the terminology handler.
            IEnumerable<RolesForReport> roles = new List<RolesForReport>();
            // Turns "a, b" into "a',' b", and removing spaces on the next line gives "a','b", so
            // the template's ('{0}') becomes ('a','b'). Quotes inside IDs are doubled first.
            entityIds = entityIds.Replace("'", "''").Replace(",", "','");
            sqlEntityChild = string.Format(sqlEntityChild, entityIds.Replace(" ", ""));
            var result = this.GetGridResults<RolesForReport>(sqlEntityChild);
            result.ToList().ForEach(i =>
            {
                i.ParentDesc = i.ParentDesc != null ? Terminology.HandleTerminology(i.ParentDesc) : i.ParentDesc;
                i.ItemName = i.ItemName != null ? Terminology.HandleTerminology(i.ItemName) : i.ItemName;
                // Every entity and field starts checked.
                i.IsChecked = true;
            });
            return result;
        }

        /// <summary>
        /// GetTemplatesData
        /// </summary>
        /// <param name="isTemplatesinUse">isTemplatesinUse</param>
        /// <returns>TemplateResults</returns>
        public IEnumerable<RolesForReport> GetTemplatesData(bool isTemplatesinUse)
        {
            // false lists templates with no OriginalTemplateID; true lists templates referenced by
            // any contract as TemplateID or DeploymentTemplateID. The chosen text fills {0} of
            // sqlTemplateData.
            string subQueryWhere = string.Empty;
            new List<RolesForReport>();

            if (isTemplatesinUse == false)
            {
                subQueryWhere = " WHERE tmpl.OriginalTemplateID Is NULL order by tmpl.TemplateName ";
            }
            else
            {
                subQueryWhere = " WHERE (tmpl.TemplateID IN (SELECT TemplateID FROM AMS_Contracts)) OR (tmpl.TemplateID IN (SELECT DeploymentTemplateID FROM AMS_Contracts)) ORDER BY tmpl.TemplateName ";
            }
            sqlTemplateData = string.Format(sqlTemplateData, subQueryWhere);

            return this.GetGridResults<RolesForReport>(sqlTemplateData);
        }

        /// <summary>
        /// Gets the field details.
        /// </summary>
        /// <param name="fieldId">The field id.</param>
        /// <param name="hashlocOrderFieldID">The hashloc order field identifier.</param>
        /// <returns></returns>
        //Virtual Query Filter
        public FieldDetails GetFieldDetails(string fieldId, Hashtable hashlocOrderFieldID = null)
        {
            // Loads a report field and the distinct values available for filtering on it, with
            // "All" (-1) first. When an order map is given, it also fills the operator label from
            // the saved filter.
            try
            {
                WebTrace.Instance.LogInfo($@"Access method GetFieldDetails.......with parameters fieldId:{fieldId},hashlocOrderFieldID:{hashlocOrderFieldID}");

                FieldDetails fieldDetails = new FieldDetails();
                string sqlQuery = @"SELECT e.chBaseTable as EntityBase,f.chBaseField as FieldBase,f.chFieldName FieldName,f.guidFieldID as FieldId,isVirtual,chVirtualTable,chVirtualField,chJoin FROM AMS_CViews_Fields f,AMS_CViews_Entity e  where e.guidEntityID=f.guidEntityID and f.guidFieldID='{0}'";
                sqlQuery = string.Format(sqlQuery, fieldId.Replace("'", "''"));
                fieldDetails = RelationFactory.GetObjectResults<FieldDetails>(dbProvider, typeof(FieldDetails), sqlQuery);
                WebTrace.Instance.LogInfo($@" fieldDetails object: FieldName:{fieldDetails.FieldName},isVirtual:{fieldDetails.isVirtual}:chVirtualTable:{fieldDetails.chVirtualTable}");

                // A virtual field takes its display text from chVirtualField and its value from
                // the base column, across the base and virtual tables joined by chJoin. Other
                // fields use the base column for both.
                if (fieldDetails.isVirtual && fieldDetails.chVirtualTable != null)
                {
                    sqlQuery = @"Select distinct " + fieldDetails.chVirtualField + " as Text " +
                              " , " + fieldDetails.EntityBase + "." + fieldDetails.FieldBase + " as  Value  from " +
                              fieldDetails.EntityBase + " , " + fieldDetails.chVirtualTable + " where " + fieldDetails.chJoin + " order by 1";
                }
                else
                {
                    sqlQuery = "Select distinct {0} as Value, {0} as Text from {1} order by 1";
                }

                // The virtual query has no placeholders, so Format leaves it as built; the plain
                // query gets the column in {0} and the table in {1}.
                sqlQuery = string.Format(sqlQuery, fieldDetails.FieldBase, fieldDetails.EntityBase);
                WebTrace.Instance.LogInfo($@"sqlQuery:{sqlQuery}");
                var result = this.dbProvider.ExecuteDataset(CommandType.Text, sqlQuery);
                if (result!=null && result.Tables!=null && result.Tables.Count>0)
                {
                    WebTrace.Instance.LogInfo($@"Total rows return:{result.Tables[0].Rows.Count}");

                    // Column 1 is the base column in both query shapes: Text in the plain query
                    // (the same column as Value), Value in the virtual one. FieldType is that
                    // column's .NET type name.
                    fieldDetails.FieldType = result.Tables[0].Columns[1].DataType.ToString();
                }
                else
                {
                    WebTrace.Instance.LogInfo($@"Dataset/table is null");
                    fieldDetails.FieldType = "";
                }
                fieldDetails.FieldData = new List<SelectListItem>();
                fieldDetails.FieldData.Add(new SelectListItem { Text = "--------All--------", Value = "-1" });
                // The same SQL runs a second time to fill the dropdown list.
                var ReportData = new List<SelectListItem>(this.GetGridResults<SelectListItem>(sqlQuery));
                fieldDetails.FieldData.AddRange(ReportData);
                // For a few known columns FillMetaData replaces the whole list, the "All" row
                // included, with fixed options.
                fieldDetails = FillMetaData(fieldDetails);
                fieldDetails.IsReadOnly = false;

                if (hashlocOrderFieldID != null && hashlocOrderFieldID.Count > 0)
                {
                    // Stored on the instance because getOrderFromFieldID reads this field rather
                    // than a parameter.
                    this.hashOrderFieldID = hashlocOrderFieldID;

                    // Get the order number to be used as the key and get the look up result.
                    string order = this.getOrderFromFieldID(fieldId, 1);
                    string fieldValue = string.Empty;
                    fieldDetails.IsReadOnly = true;
                    switch (order.Trim().ToLower())
                    {
                        case "=":
                            fieldDetails.SelectedClause = "Equals";
                            break;
                        case ">":
                            fieldDetails.SelectedClause = "Greater Than";
                            break;
                        case "<":
                            fieldDetails.SelectedClause = "Less Than";
                            break;
                        case ">=":
                            fieldDetails.SelectedClause = "Greater than or equals";
                            break;
                        case "<=":
                            fieldDetails.SelectedClause = "Less than or equals";
                            break;
                        case "like":
                            // "like" filters stay editable, and FieldType "viewAll" marks them as
                            // free-text conditions rather than picks from the list.
                            fieldDetails.SelectedClause = "Contains";
                            //Check for DropDown Filter and set it to false, if it is true.
                            fieldDetails.IsReadOnly = false;
                            // This is used to differentiate between a predefined and value_all condition checks in the serverside
                            fieldDetails.FieldType = "viewAll";
                            break;
                    }
                }

                return fieldDetails;
            }
            catch(Exception ex)
            {
                WebTrace.Instance.LogError("Error accessing method GetFieldDetails", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the results count.
        /// </summary>
        /// <param name="strQuery">The string query.</param>
        /// <param name="Filters">The filters.</param>
        /// <param name="hashVirtuallocJoins">The hash virtualloc joins.</param>
        /// <param name="alstlocJoins">The alstloc joins.</param>
        /// <returns></returns>
        public int GetResultsCount(ref string strQuery, string Filters, Hashtable hashVirtuallocJoins, ArrayList alstlocJoins)
        {
            // The joins from GetSqlQueryForEntity are restored onto this instance because
            // GetJoinConditions reads the fields, not parameters.
            this.hashVirtualJoins = hashVirtuallocJoins;
            this.alstJoins = alstlocJoins;
            int nCount = -1;
            try
            {
                var fQuery = string.Empty;
                // FillGrid returns the row count and also the query with a {0} slot where a later
                // filter can go; strQuery is replaced by that query.
                nCount = this.FillGrid(strQuery, Filters, out fQuery);
                strQuery = fQuery; 
            }
            catch (Exception)
            {
                // Any exception gives -1, the same value FillGrid returns when the query fails.
                return -1;
            }

            return nCount;
        }

        // Added for LOB REPORTS
        #region Custom methods

        /// <summary>
        /// Load and parse the metadata xml and populate the column list in a Hashtable
        /// </summary>
        /// <param name="sMetaData">Metadata format:
        ///                         <ReportsMetaData>
        ///                             <metaColumn id="20" name="Company Name"/>
        ///                             <metaColumn id="21" name="Company Code"/>
        ///                             <metaColumn id="22" name="Focus To Sell"/>
        ///                         </ReportsMetaData>
        /// </param>
        /// <returns></returns>
        private Hashtable LoadMetadataXml(string sMetaData)
        {
            // Maps each metaColumn id to its name. Quotes are turned into spaces because the names
            // end up inside bracketed pivot column lists and are compared with column names. It
            // returns null when the XML does not parse, and a partly filled table if a later node
            // fails.
            Hashtable htMetaData = null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(sMetaData);
                htMetaData = new Hashtable();
                IEnumerator ienum = doc.DocumentElement.GetEnumerator();
                string key, value;
                while (ienum.MoveNext())
                {
                    XmlNode n = (XmlNode)ienum.Current;
                    key = n.Attributes.GetNamedItem("id").Value;
                    value = n.Attributes.GetNamedItem("name").Value;
                    //Replace possible erroneous placeholders
                    value = value.Replace("''", " ");
                    value = value.Replace("'", " ");
                    value = value.Replace("\"", " ");
                    htMetaData.Add(key, value);
                }
            }
            catch
            {
            }
            return htMetaData;
        }

        /// <summary>
        /// Load the metadata using DataMinorItemTpl
        /// </summary>
        /// <param name="ds">Dataset to be append with the loaded metadata</param>
        /// <param name="sMetaData">Metadata format:
        ///                         <ReportsMetaData>
        ///                             <metaColumn id="20" name="Company Name"/>
        ///                             <metaColumn id="21" name="Company Code"/>
        ///                             <metaColumn id="22" name="Focus To Sell"/>
        ///                         </ReportsMetaData>
        /// </param>
        /// <returns></returns>
        private void ApplyMetaDataInfoFromDB(DataSet ds, string sMetaData)
        {
            // Adds one string column per metadata name not already in the first table. It then
            // fills those columns from a pivot query keyed by ApplicationId. Errors are written to
            // Trace and leave the DataSet as far as it got.
            Hashtable metaData = LoadMetadataXml(sMetaData);
            if (metaData != null)
            {
                try
                {
                    StringBuilder metaDataIdIn = new StringBuilder();//ids
                    List<string> metaDataNames = new List<string>();
                    int countMetaData = metaData.Count;
                    int iCount = 0;
                    foreach (DictionaryEntry value in metaData)
                    {
                        // Entries whose name is already a column are skipped, but iCount still
                        // advances so the comma logic counts every entry.
                        if (!ds.Tables[0].Columns.Contains(value.Value.ToString()))
                        {
                            metaDataIdIn.AppendFormat("'{0}'", value.Key.ToString());
                            string sData = string.Format("[{0}]", value.Value.ToString());
                            iCount++;
                            if (!metaDataNames.Contains(sData))
                                metaDataNames.Add(sData);
                            // A comma follows every entry except the last. If the last entries are
                            // skipped, a trailing ", " remains and is cut off below: with 20
                            // "Company Name" added and 21 "Region" skipped, "'20', " becomes
                            // "'20'".
                            if (iCount < countMetaData)
                                metaDataIdIn.Append(", ");
                        }
                        else
                            iCount++;
                    }
                    if (metaDataIdIn.Length >= 2 && metaDataIdIn.ToString().EndsWith(", "))
                        metaDataIdIn.Length -= 2;
                    StringBuilder pivotColumnsIn = new StringBuilder();
                    int ctr = 0;
                    List<string> metaNamesWithoutDuplicate = new List<string>();
                    foreach (string data in metaDataNames)
                    {
                        // A second pass removes names that differ only by letter case, so the
                        // pivot IN list never repeats a column name.
                        if (!metaNamesWithoutDuplicate.Contains(data, StringComparer.InvariantCultureIgnoreCase))
                            metaNamesWithoutDuplicate.Add(data);
                    }
                    countMetaData = metaNamesWithoutDuplicate.Count;
                    foreach (string sData in metaNamesWithoutDuplicate)
                    {
                        pivotColumnsIn.AppendFormat("{0}", sData);
                        ctr++;
                        if (ctr < countMetaData)
                            pivotColumnsIn.Append(", ");
                    }

                    foreach (string selectedMetaData in metaDataNames)
                    {
                        // Strips the brackets: "[Company Name]" becomes the column "Company Name".
                        string columnName = selectedMetaData.Substring(1, selectedMetaData.Length - 2);
                        ds.Tables[0].Columns.Add(new DataColumn(columnName, System.Type.GetType("System.String")));
                    }

                    string metaDataQuery = GetMetadataQuery(metaDataIdIn.ToString(), pivotColumnsIn.ToString());
                    using (DataSet dsMetaData = GetDataSet(metaDataQuery))
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            // Requires an ApplicationId column; without it this throws and the
                            // catch below leaves the new columns empty.
                            String appId = row["ApplicationId"].ToString();
                            if (!String.IsNullOrEmpty(appId))
                            {
                                DataRow[] rows = dsMetaData.Tables[0].Select(String.Format("ApplicationID = '{0}'", appId));
                                // Only an exact single match is copied; zero or several pivot rows
                                // leave the row's new columns empty.
                                if (rows.Length == 1)
                                {
                                    // The added columns are the last metaDataNames.Count columns.
                                    // Pivot column 0 is ApplicationID, so metadata values start at
                                    // index 1, in IN-list order.
                                    int iCtr = ds.Tables[0].Columns.Count - metaDataNames.Count;

                                    int metaDataIndex = 1;
                                    foreach (string sColName in metaDataNames)
                                    {
                                        row[iCtr] = rows[0][metaDataIndex];
                                        iCtr++;
                                        metaDataIndex++;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write(ex.Message);
                }
            }
        }

        /// <summary>
        /// Get the dynamic query for metadata
        /// </summary>
        /// <param name="metaDataIdIn">Metadata string for in operator</param>
        /// <param name="pivotColumnsIn">Metadata name</param>
        /// <returns>string query</returns>
        private string GetMetadataQuery(string metaDataIdIn, string pivotColumnsIn)
        {
            // Builds a PIVOT query with one row per application and one column per metadata name,
            // holding max(DataText). For ids "'20'" and columns "[Company Name]" the result has
            // columns ApplicationID and Company Name.
            StringBuilder metaDataQuery = new StringBuilder();
            metaDataQuery.Append("select * from ");
            metaDataQuery.Append("( ");
            // For DataType 25 the text loses braces and double quotes before pivoting; other types
            // are only cast to nvarchar(4000).
            metaDataQuery.Append("select app.ApplicationID, DataMinorItemInternalDesc, case when minor.DataType = 25 then   REPLACE(REPLACE(REPLACE(cast (DataText as nvarchar(4000)),'{',''),'}',''),'\"','') ELSE cast (DataText as nvarchar(4000)) end as DataText ");
            metaDataQuery.Append("from ams_dataminoritemtpl minor ");
            metaDataQuery.Append("inner join AMS_ApplicationItem ai on ai.ItemID = minor.dataminoritemid ");
            metaDataQuery.Append("inner join AMS_Application app on app.ApplicationID = ai.ApplicationID ");
            metaDataQuery.AppendFormat("where minor.dataminoritemid in ({0})", metaDataIdIn);
            metaDataQuery.Append(") MetaData ");
            metaDataQuery.Append("pivot ");
            metaDataQuery.Append("( ");
            // The pivot list must match DataMinorItemInternalDesc values exactly, which is why the
            // column names come from the metadata name attributes.
            metaDataQuery.AppendFormat("max(DataText) for DataMinorItemInternalDesc in ({0})", pivotColumnsIn);
            metaDataQuery.Append(") as PivotMetaData ");

            return metaDataQuery.ToString();
        }

        /// <summary>
        /// Create the Application link from the 
        /// </summary>
        /// <param name="sSql">the query to execute</param>
        /// <returns>query with additional working Application link</returns>
        private string createAppLinkCol(string sSql)
        {
            // Runs the query once to inspect its columns. If it does not use AMS_VACTIVITY and
            // returns "Application Name" or "ApplicationLName", the link expression from
            // GetAppLinkColumn is inserted just before the top-level FROM.
            using (DataSet ds = GetDataSet(sSql))
            {
                // proceed only if the sql query did not erroneously result in 
                if (ds.Tables.Count > 0 && sSql.ToUpper().IndexOf("AMS_VACTIVITY") <= 0)
                {
                    if (ds.Tables[0].Columns.Contains("Application Name") || ds.Tables[0].Columns.Contains("ApplicationLName"))
                    {
                        var IsSelectAllFromApplication = this.IsSelectAllFromApplication(sSql);
                        var AppLinkColumn = this.GetAppLinkColumn(IsSelectAllFromApplication);
                        sSql.ToUpper();
                        int nIndex = this.getFromIndex(sSql);
                        // For "select a from AMS_Application", getFromIndex returns 9, so the
                        // result reads "select a ,'/...' as LinkColumn from AMS_Application".
                        sSql = sSql.Insert(nIndex, AppLinkColumn);
                    }
                }
            }

            return sSql;
        }

        /// <summary>
        /// Get the first occurrence of the From if encaplulated with select
        /// </summary>
        /// <param name="sSQL">query for select</param>
        /// <returns>index</returns>
        private int getFromIndex(string sSQL)
        {
            // Finds the character offset of the FROM that belongs to the outermost SELECT. It
            // splits on single spaces, counts SELECT tokens up and FROM tokens down, and stops
            // when the count returns to zero. The offset adds each token length plus one, so it is
            // exact only when tokens are separated by one space.
            string[] sSQLSplit = sSQL.Split(' ');
            int nSel = 0;
            int nFindex = 0;

            char[] srSelTrim = "(),[] ".ToCharArray();
            sSQL = sSQL.ToUpper();

            for (int i = 0; i < sSQLSplit.Length; i++)
            {
                // check for select if present than findout, if it is the form
                if (sSQLSplit[i].ToUpper().IndexOf("SELECT") != -1 && sSQLSplit[i].Trim(srSelTrim).Length == 6)
                {
                    nSel++;
                }
                else if (sSQLSplit[i].ToUpper().IndexOf("FROM") != -1 && sSQLSplit[i].Trim(srSelTrim).Length == 4)
                {
                    nSel--;

                    // only the From which is not encaplulated with select will be taken
                    if (nSel == 0)
                    {
                        // Adds the position of FROM inside the token: for "(FROM" the offset lands
                        // on the F, one character after the token start.
                        nFindex = nFindex + (sSQLSplit[i].ToUpper().IndexOf("FROM"));
                        break;
                    }
                }
                nFindex = sSQLSplit[i].Length + nFindex + 1;
            }

            return nFindex;
        }

        /// <summary>
        /// Check if the query data is only from Application to create the application link column
        /// </summary>
        /// <param name="sSQL">Query data</param>
        /// <returns></returns>
        private bool IsSelectAllFromApplication(string sSQL)
        {
            // True only when every space-separated token is SELECT, *, FROM, AMS_APPLICATION or
            // empty, as in "select * from AMS_Application".
            string[] sSQLSplit = sSQL.Split(' ');

            try
            {
                for (int i = 0; i < sSQLSplit.Length; i++)
                {
                    // Check if only the data has only SELECT * FROM AMS_Application
                    if (!sSQLSplit[i].Trim().ToUpper().Equals("SELECT") &&
                        !sSQLSplit[i].Trim().ToUpper().Equals("*") &&
                        !sSQLSplit[i].Trim().ToUpper().Equals("FROM") &&
                        !sSQLSplit[i].Trim().ToUpper().Equals("AMS_APPLICATION") &&
                        !sSQLSplit[i].Trim().ToUpper().Equals(""))
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks only at the text between the top-level FROM and the next WHERE after it, or the
        /// end of the text. It uses a case-insensitive substring test, so a name such as
        /// AMS_ApplicationItem also matches AMS_APPLICATION.
        /// </summary>
        private bool IsApplicationPresent(string sSQL, string sTableName)
        {
            int nFromIndex = getFromIndex(sSQL);

            string sFrom = "";
            int nWhereIndex = sSQL.ToUpper().IndexOf("WHERE", nFromIndex);
            if (nWhereIndex != -1)
                sFrom = sSQL.Substring(nFromIndex, nWhereIndex - nFromIndex).Trim();
            else
                sFrom = sSQL.Substring(nFromIndex).Trim();

            // check if the AMS_Application is used in the query
            return sFrom.ToUpper().IndexOf(sTableName.ToUpper().Trim()) > -1;
        }

        /// <summary>
        /// Gets the default value based on the user parameters
        /// </summary>
        /// <param name="paramtype">The type of the parameter being passed</param>
        /// <returns></returns>
        private object GetDefaultValue(SqlDbType paramtype, string parameter = null, Dictionary<string, string> dicSPParameters = null)
        {
            // When the parameter has an entry in dicSPParameters, the entry's SQL is run and the
            // resulting SelectListItem list is returned as dropdown options. Otherwise it returns
            // a placeholder chosen by the lowercased SqlDbType name.
            object parameterValue = null;
            if (!string.IsNullOrEmpty(parameter) && dicSPParameters.ContainsKey(parameter))
            {
                string source = dicSPParameters.Single(x => x.Key.ToLower() == parameter.ToLower()).Value;
                // Removes "cdata" and fills [CompanyId] and [LoggedInUserId] with the current
                // user's values before running the SQL.
                source = source.Replace("cdata", "");
                source = source.Replace("[CompanyId]", this.CurrentUser.CompanyId);
                source = source.Replace("[LoggedInUserId]", this.CurrentUser.PersonID);

                return this.GetGridResults<SelectListItem>(source);
            }

            switch (paramtype.ToString().ToLower())
            {
                case "int":
                case "float":
                case "double":
                case "time":
                    // Int, Float and Time become 0. Types with no case of their own, such as
                    // Decimal, fall to the default single space.
                    parameterValue = 0;
                    break;

                case "char":
                case "nvarchar":
                case "ntext":
                case "varchar":
                case "string":
                    parameterValue = Convert.ToString(" ");
                    break;

                case "datetime":
                case "date":
                    // Date and DateTime get the current local time; Bit gets true.
                    parameterValue = DateTime.Now;
                    break;

                case "bit":
                    parameterValue = true;
                    break;

                case "uniqueidentifier":
                    // UniqueIdentifier gets the empty GUID as a string.
                    return (Guid.Empty).ToString();

                case "dropdown":
                    return new List<SelectListItem>
                           {
                               new SelectListItem{Text = "Action", Value = "0"},
                               new SelectListItem{Text = "Drama", Value = "1"},
                               new SelectListItem{Text = "Comedy", Value = "2", Selected = true},
                               new SelectListItem{Text = "Science Fiction", Value = "3"}
                           };

                // Default we consider string.
                default:
                    parameterValue = Convert.ToString(" ");
                    break;
            }
            return parameterValue;
        }

        /// <summary>
        /// Fills the grid
        /// </summary>
        /// <param name="sSelectPart">The string query select part.</param>
        /// <param name="whereClause">The where clause</param>
        /// <param name="finalQuery">The final query</param>
        /// <returns></returns>
        private int FillGrid(string sSelectPart, string whereClause, out string finalQuery)
        {
            // Builds the WHERE clause from the filter and the stored joins, runs the query ordered
            // by column 1, and returns its row count, or -1 on failure. finalQuery receives the
            // same SQL with {0} in place of the filter.
            if (String.IsNullOrEmpty(whereClause))
            {
                whereClause = " ";
            }
            // A filter "A.y = 1" becomes " ( A.y = 1 ) "; an empty filter becomes a single space.
            string sWhere = whereClause.Trim().Equals("") ? " " : " ( " + whereClause + " ) ";
            Conditions = whereClause.Trim();
            string sJoins = GetJoinConditions();
            if (!sJoins.Trim().Equals(""))
            {
                if (whereClause.Trim().Equals(""))
                {
                    sJoins = " " + sJoins;
                }
                else
                {
                    // With joins "A.id = B.aid", the SQL ends "WHERE  ( A.y = 1 )  AND A.id =
                    // B.aid"; without a filter the joins follow WHERE directly.
                    sJoins = " AND " + sJoins;
                }
            }

            string sSQL;
            sSQL = finalQuery = sSelectPart;
            string sWfApps = " (AMS_application.parentapplicationId is null or  AMS_application.parentapplicationId in ( select A.applicationId from AMS_application A, AMS_applicationstatus AST where A.AppStatusID=AST.StatusID and AST.isActive=1 )) ";
            if (!sWhere.Trim().Equals("") || !sJoins.Trim().Equals(""))
            {
                sSQL = sSQL + " WHERE " + sWhere + sJoins;
                // The filter text is kept out of finalQuery and left as {0}, so the caller can
                // format a different filter into the same joins.
                finalQuery = finalQuery + " WHERE  {0} " + sJoins;

                //Exclude all the Applications present in the Pending Deletion and Pending Delete Complete Status.
                if (sWhere.ToUpper().IndexOf("APPSTATUSID") != -1)
                {
                    sSQL = sSQL + " AND " + sWfApps;
                    finalQuery = finalQuery + " AND " + sWfApps;
                }
            }
            else
            {
                if (sWhere.ToUpper().IndexOf("APPSTATUSID") != -1)
                {
                    sSQL = sSQL + " WHERE " + sWfApps;
                    finalQuery = finalQuery + " WHERE " + sWfApps;
                }
            }

            string finalSQL = sSQL + " order by 1 ";
            DataSet ds = new DataSet();
            try
            {
                // The count loads the whole result set into memory.
                ds = GetDataSet(finalSQL);
            }
            catch
            {
                ds = null;
                return -1;
            }

            int count = 0;
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                count = ds.Tables[0].Rows.Count;
            }

            return count;
        }

        /// <summary>
        /// ANDs the plain joins, then the non-empty keys of hashVirtualJoins. ["A.id = B.aid"] with
        /// virtual key "B.c = V.c" gives "A.id = B.aid  AND  B.c = V.c".
        /// </summary>
        private string GetJoinConditions()
        {
            string sJoins = "";
            for (int i = 0; i < alstJoins.Count; i++)
            {
                if (i == 0)
                {
                    sJoins += alstJoins[i].ToString();
                }
                else
                {
                    sJoins += " AND " + alstJoins[i].ToString();
                }
            }
            string sVirtualJoins = "";
            bool bFirstVirtual = true;
            foreach (DictionaryEntry hashValue in hashVirtualJoins)
            {
                if (hashValue.Key.ToString() != "")
                {
                    if (bFirstVirtual)
                    {
                        // The first virtual join gets a leading AND only when plain joins exist.
                        sVirtualJoins = sJoins.Trim().Equals("") ? "" : " AND ";
                        sVirtualJoins = sVirtualJoins + " " + hashValue.Key;
                        bFirstVirtual = false;
                    }
                    else
                    {
                        sVirtualJoins = sVirtualJoins + " AND " + hashValue.Key;
                    }
                }
            }
            sJoins += " " + sVirtualJoins;

            return sJoins.Trim();
        }
        /// <summary>
        /// Writes the &lt;ReportsMetaData&gt; format that LoadMetadataXml reads, escaping id and
        /// name. An empty list gives "", which makes GetDataSetForCustomReports skip the metadata
        /// step.
        /// </summary>
        private string SerializeMetaDataToXML(IList<DictionaryEntry> templateData)
        {
            if (templateData.Count <= 0)
                return "";

            StringBuilder lobMetaInfo = new StringBuilder("<ReportsMetaData>");
            foreach (DictionaryEntry entry in templateData)
            {
                lobMetaInfo.Append(@"<metaColumn id=""" + System.Security.SecurityElement.Escape(entry.Key.ToString()) + @""" name=""" + System.Security.SecurityElement.Escape(entry.Value.ToString()) + @""" />");
            }
            lobMetaInfo.Append("</ReportsMetaData>");
            return lobMetaInfo.ToString();
        }
        /// <summary>
        /// Writes one &lt;metaColumn&gt; per filter, numbered from 0 in list order. Order n becomes
        /// the {n} placeholder that CreateQuery fills, so the list order must match the
        /// placeholders in lobParamReportData. Each entry's Value is JSON for FilterDetails.
        /// </summary>
        private string SerializeFiltersToXML(IEnumerable<DictionaryEntry> filterData)
        {
            StringBuilder lobParams = new StringBuilder("<ReportFilters>");
            int orderCounter = 0;
            foreach (DictionaryEntry entry in filterData)
            {
                lobParams.Append(@"<metaColumn order=""" + orderCounter.ToString() + @""" ");
                var fieldDet = JsonConvert.DeserializeObject<FilterDetails>(entry.Value.ToString());
                lobParams.Append(@"fieldid = """ + fieldDet.FieldId + @""" ");
                lobParams.Append(@"fieldname = """ + fieldDet.FieldName + @""" ");
                lobParams.Append(@"defaultvalue = """ + fieldDet.DefaultValue + @""" ");
                lobParams.Append(@"logicalop = """ + fieldDet.LogicalOp + @""" ");
                lobParams.Append(@"defaultDisplayValue = """ + fieldDet.DefaultDisplayValue + @""" ");

                lobParams.Append(@" />");
                orderCounter++;
            }
            lobParams.Append("</ReportFilters>");
            return lobParams.ToString();
        }

        /// <summary>
        /// Runs a stored report with one filter applied. With filter XML and a field ID,
        /// CreateQuery fills the query template; otherwise the saved ReportData runs as is.
        /// </summary>
        public ViewCustomReports GetCustomReports(string reportId, string fieldId, string value, string operatorType)
        {
            ViewCustomReports viewCustomReports = new ViewCustomReports();
            sqlGetReportEdit = string.Format(sqlGetReportEdit, (reportId ?? string.Empty).Replace("'", "''"));
            viewCustomReports = RelationFactory.GetObjectResults<ViewCustomReports>(dbProvider, typeof(ViewCustomReports), sqlGetReportEdit);
            var sQuery = string.Empty;
            if (!string.IsNullOrEmpty(viewCustomReports.lobParams) && !string.IsNullOrEmpty(fieldId))
            {
                viewCustomReports = LoadFilterFields(viewCustomReports);
                sQuery = this.CreateQuery(viewCustomReports, fieldId, value, operatorType);
            }
            else
                sQuery = viewCustomReports.ReportData;
            viewCustomReports.DisplayReports = dbProvider.ExecuteDataset(CommandType.Text, sQuery);
            return viewCustomReports;
        }

        /// <summary>
        /// Get workflow SLA Reports
        /// </summary>
        /// <returns>List of Workflow SLA steps list</returns>
        public IEnumerable<WorkflowStepsSLAList> GetWorkflowSLAStepsReport(bool CurrentSteps)
        {
            //Get only unique app itemId as the result set consists of rows for the same item aplication i.e. the rolledback steps.

            DataTable dtUniqueSet = null;
            // Runs amsrpt_GetSLAStepsStatus and keeps the newest row per ApplicationItemID. It
            // then clears or drops rows by the application's current step, computes SLA, and for
            // the current-steps view removes StatusSummary 90 rows.
            IDataParameter param = dbProvider.CreateParameter("@OnlyCurrentSteps", CurrentSteps);
            DataSet dsSLASteps = dbProvider.ExecuteDataset(CommandType.StoredProcedure, "amsrpt_GetSLAStepsStatus", param);
            // Distinct ApplicationItemID values drive the per-item deduplication in
            // HandleRollBackRows.
            dtUniqueSet = dsSLASteps.Tables[0].DefaultView.ToTable(true, new string[] { "ApplicationItemID" });
            dsSLASteps = this.HandleRollBackRows(dsSLASteps, dtUniqueSet);
            dsSLASteps = this.HandleCurrentSteps(dsSLASteps);

            //Incorporating the change to avoid/delete the completed application.
            if (dsSLASteps != null & CurrentSteps)
                DeleteCompletedApplicationRows(dsSLASteps);

            // ToGenericList is given the provider's client time zone offset.
            return dsSLASteps.Tables[0].ToGenericList<WorkflowStepsSLAList>(null, dbProvider.ClientTimeZoneOffset);
        }

        /// <summary>
        /// Method will delete all the steps that have rolled back with the current step.
        /// </summary>
        /// <param name="dsSLASteps">The ds sla steps.</param>
        /// <returns></returns>
        private DataSet HandleRollBackRows(DataSet dsSLASteps, DataTable dtUniqueSet)
        {
            // Rows are taken newest StartTime first. For each item the first row is kept and the
            // older ones are marked deleted: rows at 10:00 and 09:00 keep only 10:00. Every row is
            // then imported into a fresh clone of the table.
            DataTable dtTempSLASteps = dsSLASteps.Tables[0];
            DataRow[] drSelect = dsSLASteps.Tables[0].Select("", "StartTime desc");
            DataSet dsSLAStepsConsolidated = new DataSet();
            DataTable dtTempClone = dsSLASteps.Tables[0].Clone();
            int counter = 0;

            foreach (DataRow dr in dtUniqueSet.Rows)
            {
                counter = 0;
                foreach (DataRow drTemp in drSelect)
                {
                    if (drTemp.RowState != DataRowState.Deleted && drTemp["ApplicationItemID"].ToString() == dr["ApplicationItemID"].ToString())
                    {
                        counter++;
                        if (counter > 1)
                            drTemp.Delete();
                    }
                }
            }

            foreach (DataRow drTemp in drSelect)
            {
                // ImportRow keeps the row state, so deleted rows travel with it; the later loops
                // skip them, and HandleCurrentSteps' AcceptChanges removes them.
                dtTempClone.ImportRow(drTemp);
            }

            dsSLAStepsConsolidated.Tables.Add(dtTempClone);
            return dsSLAStepsConsolidated;
        }

        /// <summary>
        /// Method handles the return of current steps in the result set.
        /// </summary>
        /// <param name="SLASteps">Contains the SLAData obtained from the database.</param>
        /// <returns></returns>
        private DataSet HandleCurrentSteps(DataSet dsSLASteps)
        {
            // Loads the application and item for each row. A row that is the application's current
            // step, on an application whose StatusSummary is not 90, gets an empty EndTime so it
            // counts as open. A non-current step whose item has SubmitBool 0 is deleted.
            AMS_Application appObj = null;
            AMS_ApplicationItem appItemObj = null;

            foreach (DataRow dr in dsSLASteps.Tables[0].Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    appObj = AMS_Application.get_Instance(dbProvider, dr["ApplicationID"].ToString());
                    appItemObj = AMS_ApplicationItem.get_Instance(dbProvider, dr["ApplicationItemID"].ToString());
                    if (appObj.CurrentWFMinorItemID == dr["WFMinorItemID"].ToString() && appObj.StatusSummary != 90)
                    {
                        dr["EndTime"] = "";
                    }

                    //if the application has rolled back delete the row(s).
                    if (dr.RowState != DataRowState.Deleted && appItemObj.SubmitBool == 0 && appObj.CurrentWFMinorItemID != dr["WFMinorItemID"].ToString())
                    {
                        dr.Delete();
                    }
                }
            }
            // Commits the deletions before the SLA column is added, so later loops see only the
            // remaining rows.
            dsSLASteps.AcceptChanges();
            dsSLASteps = this.CreateAndCalculateSLAColumn(dsSLASteps);
            return dsSLASteps;
        }

        /// <summary>
        /// Method creates the SLA column and calculates it according to the conditions.
        /// </summary>
        /// <param name="dsTemp">Consists of the result of Sproc-amsrpt_GetSLAStepsStatus.</param>
        /// <returns></returns>

        private DataSet CreateAndCalculateSLAColumn(DataSet dsTemp)
        {
            // Adds an SLA text column. Negative SLAStatus gives Late when EndTime is empty and
            // CompletedLate otherwise. Negative RiskStatus with an empty EndTime gives AtRisk; any
            // other empty EndTime gives InProgress, and the rest are OnTime.
            try
            {
                //create the SLA column.
                dsTemp.Tables[0].Columns.Add("SLA", typeof(string));

                //both StartDate and DueDate is available. If StartDate is greater DueDate, 
                //Step is late. It will be shown on the Currents Report
                foreach (DataRow dr in dsTemp.Tables[0].Rows)
                {
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        // int.Parse throws on an empty or non-numeric status, and the catch then
                        // returns the table with the rows done so far.
                        int? SlaStatus = new int?(int.Parse(dr["SLAStatus"].ToString()));
                        int? RiskStatus = new int?(int.Parse(dr["RiskStatus"].ToString()));
                        // EndTime is read before the conversion below so the open/closed test uses
                        // the original value.
                        string endTime = dr["EndTime"].ToString();

                        dr["StartTime"] = GetLocalDateTime(dr["StartTime"].ToString());
                        dr["EndTime"] = GetLocalDateTime(dr["EndTime"].ToString());
                        dr["DueDate"] = GetLocalDateTime(dr["DueDate"].ToString());
                        dr["RiskDate"] = GetLocalDateTime(dr["RiskDate"].ToString());
                        //get the current date in UTC and then convert it based on the offset

                        dr["CurrentDate"] = GetLocalDateTime(DateTime.Now.ToUniversalTime().ToString());
                        if (SlaStatus.HasValue && endTime != null && RiskStatus.HasValue)
                        {
                            if (SlaStatus.Value < 0)
                            {
                                if (string.IsNullOrEmpty(endTime.ToString()))
                                {
                                    dr["SLA"] = "Late";
                                }
                                else
                                {
                                    dr["SLA"] = "CompletedLate";
                                }
                            }
                            else if (RiskStatus.Value < 0 && string.IsNullOrEmpty(endTime.ToString()))
                            {
                                dr["SLA"] = "AtRisk";
                            }
                            else if (string.IsNullOrEmpty(endTime.ToString()))
                            {
                                dr["SLA"] = "InProgress";
                            }
                            else
                            {
                                dr["SLA"] = "OnTime";
                            }
                        }
                    }
                }
                dsTemp.AcceptChanges();
                return dsTemp;
            }
            catch
            {
                return dsTemp;
            }
        }

        /// <summary>
        /// Returns the date unchanged when it is empty or the user has no ClientOffset; otherwise
        /// DateTimeHelper converts it using the offset as an integer.
        /// </summary>
        private string GetLocalDateTime(string date)
        {
            if (!string.IsNullOrEmpty(date) && this.CurrentUser.ClientOffset != null)
            {
                return DateTimeHelper.GetLocalDateTime(date, Convert.ToInt32(this.CurrentUser.ClientOffset), DateTimeHelper.WMDateTime.CompleteStatus);
            }
            else
            {
                return date;
            }
        }

        #endregion

        /// <summary>
        /// The rows are Unchanged after the earlier AcceptChanges, so Delete only marks them and
        /// the foreach is not disturbed; AcceptChanges then removes them. StatusSummary must hold
        /// an int for the cast.
        /// </summary>
        private void DeleteCompletedApplicationRows(DataSet SLAData)
        {
            foreach (DataRow dr in SLAData.Tables[0].Rows)
            {
                if ((int)dr["StatusSummary"] == 90)
                {
                    dr.Delete();
                }
            }
            SLAData.AcceptChanges();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Fills the report's query template with one value per filter. Each order slot gets its
        /// saved default, and the chosen field's slot gets the user value shaped by the operator.
        /// With template "...a = '{0}' and b like '{1}'", defaults "A" and "%", and "ab" with
        /// "contains" on order 1, the result is a = 'A' and b like '%ab%'.
        /// </summary>
        private string CreateQuery(ViewCustomReports viewCustomReports, string fieldId, string value, string operatorType)
        {
            hashOrderDefaultValue = viewCustomReports.hashOrderDefaultValue;
            // The array has one slot per filter, so the order numbers must run from 0 to count -
            // 1.
            string[] strParameters = new string[hashOrderDefaultValue.Count];

            //  default parameters.
            string strFieldID = fieldId;
            string strDefaultVal = "";

            hashOrderFieldID = viewCustomReports.hashOrderFieldID;

            foreach (DictionaryEntry item in viewCustomReports.hashOrderFieldID)
            {
                int order = Convert.ToInt32(item.Key.ToString().Split(':')[0].ToString(), 10);
                strParameters[order] = getDefaultValue(Convert.ToString(order, 10));
            }

            //  user parameters.
            int nLocation = Convert.ToInt32(getOrderFromFieldID(strFieldID, 0), 10);

            if (!value.Equals(""))
            {
                // condition criteria.
                strDefaultVal = value.Trim().Replace("'", "''");
                strDefaultVal = appendCriteria(strDefaultVal, operatorType);

                // add to array.
                strParameters[nLocation] = strDefaultVal;
            }
            else
            {
                strDefaultVal = value;
            }

            string[] strFinalParameters = strParameters.Select(x => x.ToString()).ToArray();

            return string.Format(viewCustomReports.lobParamReportData, strFinalParameters);
        }

        /// <summary>
        /// Throws when no default exists for the order number.
        /// </summary>
        private string getDefaultValue(string sOrder)
        {
            return hashOrderDefaultValue[sOrder].ToString();
        }

        /// <summary>
        /// Scans the map for the field ID and returns the order (nType 0) or the operator (nType 1)
        /// from the "order:logicalop" key of the first match found, or "-1".
        /// </summary>
        private string getOrderFromFieldID(string sFieldID, int nType)
        {
            foreach (DictionaryEntry item in hashOrderFieldID)
            {
                if (item.Value.ToString().Equals(sFieldID))
                {
                    return item.Key.ToString().Split(':')[nType].ToString();
                }
            }
            return "-1";
        }

        /// <summary>
        /// Turns a value into a LIKE pattern: "ab" becomes "ab" for equals, "%ab%" for contains,
        /// "ab%" for startswith and "%ab" for endswith. Any other operator returns "%" and drops
        /// the value.
        /// </summary>
        private string appendCriteria(string sVal, string sCriteria)
        {
            string sFinalVal = "";

            switch (sCriteria.ToLower())
            {
                case "equals": sFinalVal = sVal; break;
                case "contains": sFinalVal = "%" + sVal + "%"; break;
                case "startswith": sFinalVal = sVal + "%"; break;
                case "endswith": sFinalVal = "%" + sVal; break;
                default: sFinalVal = "%"; break;
            }

            return sFinalVal;
        }

        /// <summary>
        /// Update Status
        /// </summary>
        /// <param name="reportId">reportId</param>
        /// <param name="status">status</param>
        /// <returns>boolean</returns>
        public bool UpdateStatus(string reportId, string status)
        {
            // status may be a PublishStatus member name or a number; anything else makes
            // Enum.Parse throw. The parsed value is written as an integer into nPublished.
            PublishStatus? statusType = (PublishStatus)Enum.Parse(typeof(PublishStatus), status);

            if (statusType.HasValue)
            {
                string sQuery = "Update ams_cviews_reports SET nPublished = " + (Int32)statusType.Value + " WHERE guidREportID=@guidReportID";
                dbProvider.ExecuteNonQuery(CommandType.Text, sQuery, new IDataParameter[] { dbProvider.CreateParameter("@guidReportID", reportId) });
                return true;
            }

            return false;
        }

        /// <summary>
        /// objectIds are entity GUIDs and entityIds are field GUIDs. Tables are registered first,
        /// joins built from their foreign keys next, then fields added. The SELECT...FROM is
        /// returned without a WHERE, and the joins go out through the out parameters for
        /// GetResultsCount.
        /// </summary>
        public string GetSqlQueryForEntity(string entityIds, string objectIds, out Hashtable hashlocVirtualJoins, out ArrayList alstlocJoins)
        {
            hashlocVirtualJoins = null;
            alstlocJoins = null;
            string sSQL;

            // Add the selected tables to the hashtable
            foreach (string id in objectIds.Split(','))
            {
                // Entries added here stay on the instance; a repeated GUID is ignored because
                // addDataObject swallows the duplicate-key exception.
                addDataObject(id.Trim());
            }

            // Create the default table joins using the foreign keys
            CreateDataObjectJoins();

            // for each field ID, getting table name
            foreach (string fieldID in entityIds.Split(','))
            {
                string sDataObject = getDataObjectTable(fieldID.Trim());
                addSelectFields(sDataObject, fieldID.Trim());
            }

            string err = string.Empty;
            sSQL = SerializeToSQL();
            hashlocVirtualJoins = hashVirtualJoins;
            alstlocJoins = alstJoins;
            return sSQL;
        }

        /// <summary>
        /// Method to fetch Data for popuplating the SLA Reports Grid.
        /// </summary>
        /// <param name="slaReports">SLA Reports view model.</param>
        /// <returns></returns>

        public SLAReports GetSLAReports(SLAReports slaReports)
        {
            // Passes the model to ReportsHelper with this service's provider and returns its
            // result.
            ReportsHelper reportHelper = new ReportsHelper(dbProvider);
            slaReports = reportHelper.GetSLAReports(slaReports);
            return slaReports;
        }

        /// <summary>
        /// Method provides the details of an SLA Report which has been saved.
        /// </summary>
        /// <param name="reportType">Type of the report in question</param>
        /// <param name="loggedInUser">The user Info</param>
        /// <returns></returns>
        public SLAReports GetSLAReportsForEdit(int reportType, WFMUser loggedInUser)
        {
            // Passes the report type and user to ReportsHelper with this service's provider.
            ReportsHelper reportHelper = new ReportsHelper(dbProvider);
            return reportHelper.GetSLAReportsForEdit(reportType, loggedInUser);
        }

        public ViewSLAReports ViewSLAReports(string requestId, string templateId)
        {
            // Passes the request and template IDs to ReportsHelper with this service's provider.
            ReportsHelper reportHelper = new ReportsHelper(dbProvider);
            return reportHelper.ViewSLAReports(requestId, templateId);
        }

        #region Project - AIR Questionnaire

        private void addDataObject(string sDataObjectGUID)
        {
            // Records the entity's name and base table, keyed by its GUID. An unknown GUID adds
            // nothing, and a repeated one keeps the first entry.
            System.Data.DataSet ds = getDataObjectDetails(sDataObjectGUID);

            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                try
                {
                    string chEntityName = ds.Tables[0].Rows[0]["chEntityName"].ToString();
                    string chBaseTable = ds.Tables[0].Rows[0]["chBaseTable"].ToString();
                    hashDataObjects.Add(sDataObjectGUID, chEntityName);
                    hashDataObjectBase.Add(sDataObjectGUID, chBaseTable);
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Rebuilds the join list from the foreign keys of every selected table. It adds a fixed
        /// link through asAMSAppRegistrations when AMS_Application and cstblPackage are both
        /// selected, then merges the aliased tables found along the way.
        /// </summary>
        private void CreateDataObjectJoins()
        {
            alstJoins.Clear();
            foreach (DictionaryEntry de in hashDataObjectBase)
            {
                GetForeignKeys(de.Value.ToString());
            }

            // Added to provide Virtual relationship between AMS_Application, cstblPackage and AMSPackageRowID_Registrations (in both directions)
            if (hashDataObjectBase.ContainsValue("AMS_Application") && hashDataObjectBase.ContainsValue("cstblPackage"))
            {
                // Adding the link table to hashDataObjectBase makes GetDataObjects list it in
                // FROM, to match the two joins added next.
                hashDataObjectBase.Add("asAMSAppRegistrations", "asAMSAppRegistrations");
                alstJoins.Add("AMS_Application.ApplicationID = asAMSAppRegistrations.AMSAppGuid");
                alstJoins.Add("asAMSAppRegistrations.PkgRowID_ = cstblPackage.RowID");
            }

            // Copy temporary Foreign Keys into Regular List
            foreach (DictionaryEntry de in hashDataObjectBaseTemp)
            {
                hashDataObjectBase.Add(de.Key, de.Value);
            }
        }
        private void GetForeignKeys(string sDataObject)
        {
            // Passes the instance collections by reference so the shared overload below writes
            // straight into them.
            GetForeignKeys(ref alstJoins, ref hashDataObjectBaseTemp, ref hashDataObjectBase, sDataObject);
        }
        private System.Data.DataSet getDataObjectDetails(string sDataObjectGUID)
        {
            // Quotes are doubled before the GUID goes into the quoted literal.
            string sSQL = @"Select chEntityName,chKeyField,chBaseTable from AMS_CViews_Entity where guidEntityID='"
                          + sDataObjectGUID.Replace("'", "''") + "'";
            System.Data.DataSet ds = new System.Data.DataSet();
            ds = dbProvider.FillDataSet(ds, sSQL, "AMS_CViews_Entity");

            return ds;
        }
        private string getDataObjectTable(string sFieldID)
        {
            // Returns the base table of the field's entity, or null when no row matches.
            string sSQL = "SELECT chBaseTable FROM AMS_CViews_Entity e ,AMS_CViews_Fields f where e.guidEntityID = f.guidEntityID and f.guidFieldID='" + sFieldID.Replace("'", "''") + "'";
            System.Data.DataSet ds = new System.Data.DataSet();
            ds = dbProvider.FillDataSet(ds, sSQL, "TABLE");
            try
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0].Rows[0]["chBaseTable"].ToString();
                }
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// Reads the field row. When isVirtual reads "1", it registers the virtual column, table
        /// and join; otherwise it registers the base column and its table. Fields are keyed by
        /// column name, so a second field with the same column or join name hits a duplicate-key
        /// exception, which is caught, and that field is dropped.
        /// </summary>
        private void addSelectFields(string sDataObject, string sFieldID)
        {
            System.Data.DataSet ds = getFieldAndTableName(sFieldID);

            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                string sField, sFieldName, sTableName;
                // The indexes follow the column order of getFieldAndTableName: 0 table, 1 column,
                // 2 display name, 4 isVirtual.
                if (ds.Tables[0].Rows[0][4].ToString().Equals("1"))
                {
                    sField = ds.Tables[0].Rows[0][1].ToString();
                    sFieldName = ds.Tables[0].Rows[0][2].ToString();
                    sTableName = ds.Tables[0].Rows[0][0].ToString();
                    string sVirtualTable = ds.Tables[0].Rows[0]["chVirtualTable"].ToString();
                    string sVirtualField = ds.Tables[0].Rows[0]["chVirtualField"].ToString();
                    string sVirtualJoin = ds.Tables[0].Rows[0]["chJoin"].ToString();
                    try
                    {
                        hashVirtualFields.Add(sVirtualField, sFieldName);
                        hashVirtualDataObjects.Add(sVirtualTable, sVirtualTable);
                        hashVirtualJoins.Add(sVirtualJoin, sFieldID);
                    }
                    catch (Exception) { }
                }
                else
                {
                    sField = ds.Tables[0].Rows[0][1].ToString();
                    sFieldName = ds.Tables[0].Rows[0][2].ToString();
                    sTableName = ds.Tables[0].Rows[0][0].ToString();
                    try
                    {
                        hashSelectedFields.Add(sField, sFieldName);
                        addFieldDataObject(sField, sTableName);
                    }
                    catch (Exception) { }
                }
            }
        }
        private void addFieldDataObject(string sField, string sDataObject)
        {
            hashFieldDataObject.Add(sField, sDataObject);
        }
        private System.Data.DataSet getFieldAndTableName(string sFieldID)
        {
            // Other methods read this result by position, so the column order must not change.
            string sSQL = "SELECT e.chBaseTable,f.chBaseField ,f.chFieldName,f.guidFieldID,isVirtual,chVirtualTable,chVirtualField,chJoin FROM AMS_CViews_Fields f,AMS_CViews_Entity e  where e.guidEntityID=f.guidEntityID and f.guidFieldID='" + sFieldID.Replace("'", "''") + "'";
            System.Data.DataSet ds = new System.Data.DataSet();
            ds = dbProvider.FillDataSet(ds, sSQL, "TABLE");

            return ds;
        }
        /// <summary>
        /// Builds "select &lt;columns&gt; From &lt;tables&gt;" from the hashtables. Plain columns
        /// are qualified and aliased, with CASE expressions for status and type codes; virtual
        /// columns are aliased only. {"ApplicationName": "App Name"} on AMS_Application gives
        /// "select AMS_Application.ApplicationName as [App Name] From  AMS_Application". It also
        /// sets sSelectedFields to the display names.
        /// </summary>
        private string SerializeToSQL()
        {
            StringBuilder query = new StringBuilder();
            StringBuilder fieldsQuery = new StringBuilder("select ");
            string convertedFields = "";
            bool bLoopOnce = true;
            string fieldNm = "";
            string strSQL = string.Empty;
            foreach (DictionaryEntry hashValue in hashSelectedFields)
            {
                strSQL = string.Empty;
                string strTableName = GetBaseTableFromField(hashValue.Key.ToString());
                fieldNm = hashValue.Key.ToString();
                // for the first field
                if (bLoopOnce)
                {
                    // query collects only display names for SelectedFields; convertedFields is the
                    // SQL column list.
                    query.Append((hashValue.Value.ToString()));
                    if (fieldNm.ToLower().Equals("statussummary"))
                    {
                        this.GetStatusSummaryCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = strSQL;
                    }
                    else if (fieldNm.ToLower().Equals("issuetype"))
                    {
                        this.GetIssueTypeCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = strSQL;
                    }
                    else if (strTableName.ToLower().Equals("ams_issues") && fieldNm.ToLower().Equals("status"))
                    {
                        this.GetIssueStatusCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = strSQL;
                    }
                    else if (fieldNm.ToLower().Equals("applicationtype"))
                    {
                        this.GetApplicationTypeCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = strSQL;
                    }
                    else
                    {
                        var columnAlias = GetFormattedColumnAlias(hashValue.Key.ToString(), hashValue.Value.ToString());
                        convertedFields = strTableName + "." + columnAlias;
                    }
                }
                else
                {
                    query.Append(" , " + (hashValue.Value.ToString()));
                    // default select query
                    if (fieldNm.ToLower().Equals("statussummary"))
                    {
                        this.GetStatusSummaryCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = convertedFields + " , " + strSQL;
                    }
                    else if (fieldNm.ToLower().Equals("issuetype"))
                    {
                        this.GetIssueTypeCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = convertedFields + " , " + strSQL;
                    }
                    else if (strTableName.ToLower().Equals("ams_issues") && fieldNm.ToLower().Equals("status"))
                    {
                        this.GetIssueStatusCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = convertedFields + " , " + strSQL;
                    }
                    else if (fieldNm.ToLower().Equals("applicationtype"))
                    {
                        this.GetApplicationTypeCaseStatement(ref strSQL, hashValue.Value.ToString());
                        convertedFields = convertedFields + " , " + strSQL;
                    }
                    else
                    {
                        var columnAlias = GetFormattedColumnAlias(hashValue.Key.ToString(), hashValue.Value.ToString());
                        convertedFields = convertedFields + " , " + strTableName + "." + columnAlias;
                    }
                }
                bLoopOnce = false;
            }

            fieldsQuery.Append(convertedFields);
            string sVirtualFields = "";
            bLoopOnce = true;
            foreach (DictionaryEntry hashValue in hashVirtualFields)
            {
                query.Append(" , " + (hashValue.Value.ToString()));
                // With no plain columns the first virtual column has no leading comma; otherwise
                // each virtual column starts with " , ".
                if (bLoopOnce && convertedFields.Trim().Equals(""))
                {
                    sVirtualFields = GetFormattedColumnAlias(hashValue.Key.ToString(), hashValue.Value.ToString());
                    bLoopOnce = false;
                }
                else
                {
                    sVirtualFields = sVirtualFields + " , " + GetFormattedColumnAlias(hashValue.Key.ToString(), hashValue.Value.ToString());
                }
            }
            fieldsQuery.Append(sVirtualFields);
            fieldsQuery.Append(" From " + GetDataObjects());

            string sVirtualDataObjects = "";
            foreach (DictionaryEntry hashValue in hashVirtualDataObjects)
            {
                if (hashValue.Key.ToString() != "")
                {
                    // Virtual tables are appended after a comma, joined by conditions from
                    // GetJoinConditions rather than explicit JOIN syntax.
                    sVirtualDataObjects = sVirtualDataObjects + "," + hashValue.Key;
                }
            }
            fieldsQuery.Append(sVirtualDataObjects);
            // Export this in a property
            sSelectedFields = query.ToString();

            return fieldsQuery.ToString();
        }
        /// <summary>
        /// Lists every value with a leading space, separated by " , ". Alias entries such as
        /// "AMS_Users AMS_Users1" appear as written, giving the table an alias in FROM.
        /// </summary>
        private string GetDataObjects()
        {
            string sTables = "";
            bool bLoop = true;

            foreach (DictionaryEntry de in hashDataObjectBase)
            {
                if (bLoop)
                {
                    sTables = " " + de.Value.ToString();
                    bLoop = false;
                }
                else
                {
                    sTables = sTables + " , " + de.Value.ToString();
                }
            }
            return sTables;
        }
        /// <summary>
        /// Linear search by column name; returns null when the column was not registered.
        /// </summary>
        private string GetBaseTableFromField(string sFieldName)
        {
            foreach (DictionaryEntry de in hashFieldDataObject)
            {
                if (sFieldName.Equals(de.Key.ToString()))
                {
                    return de.Value.ToString();
                }
            }

            return null;
        }

        //Class related to create joins
        private DataSet GetDataSet(string sSQL)
        {
            return dbProvider.ExecuteDataset(CommandType.Text, sSQL);
        }

        /// <summary>
        /// Reads the table's constraints with sp_helpconstraint. A single result set means there
        /// are none. Each FOREIGN KEY row gives the local column, and the row after it gives the
        /// referenced table and column. A join is added only when the referenced table is one of
        /// the selected tables.
        /// </summary>
        private void GetForeignKeys(ref ArrayList alstJoins, ref Hashtable hashDataObjectBaseTemp, ref Hashtable hashDataObjectBase, string sDataObject)
        {
            System.Data.DataSet ds = GetDataSet("Exec sp_helpconstraint " + sDataObject);
            if (ds.Tables.Count == 1)
                return;
            string sEntityName;
            System.Data.DataRow dr;
            IEnumerator ienum = ds.Tables[1].Rows.GetEnumerator();
            string sPrevRelName = "";
            string sPrevBaseTable = "";
            int count = 1;

            while (ienum.MoveNext())
            {
                dr = (System.Data.DataRow)ienum.Current;
                if (dr["constraint_type"].ToString().Equals("FOREIGN KEY"))
                {
                    string sPKField = dr["constraint_keys"].ToString();

                    // The referencing row comes next, so the enumerator is advanced once more to
                    // read it.
                    ienum.MoveNext();

                    dr = (System.Data.DataRow)ienum.Current;
                    sEntityName = dr["constraint_keys"].ToString();
                    // "REFERENCES db.dbo.AMS_Users (UserID)" keeps "AMS_Users (UserID)" after the
                    // last dot, which gives table "AMS_Users" and, once the closing bracket is
                    // cut, column "UserID".
                    sEntityName = sEntityName.Substring(sEntityName.LastIndexOf(".") + 1);

                    // Filtered out the Table name
                    string sRelationField = sEntityName.Substring(0, sEntityName.IndexOf("(")).Trim();

                    // Filtered out the Field Name
                    string sFKField = sEntityName.Substring((sEntityName.IndexOf("(") + 1)).Trim();
                    sFKField = sFKField.Substring(0, sFKField.Length - 1);
                    string sJoin = "";
                    // if the Hashtable has the relation Table
                    if (hashDataObjectBase.ContainsValue(sRelationField))
                    {
                        // if the base table and relation table is same
                        // ie if Table2 is related twice or more
                        // to Table1, create aliases as Table2,Table3 etc
                        if (sPrevBaseTable.Equals(sDataObject.ToString()) && sPrevRelName.Equals(sRelationField.ToString()))
                        {
                            // A second key from the same table to the same referenced table joins
                            // to an alias such as AMS_Users1, so both relations can be used in one
                            // query.
                            sJoin = sDataObject + "." + sPKField + " = " + sRelationField + count + "." + sFKField;
                            alstJoins.Add(sJoin);
                            // Add the table to the select field table list only if it is not
                            // selected else the table will be selected twice

                            hashDataObjectBaseTemp.Add("virtual" + count, sRelationField + " " + sRelationField + count);
                            count++;
                        }
                        else
                        {
                            sJoin = sDataObject + "." + sPKField + " = " + sRelationField + "." + sFKField;
                            alstJoins.Add(sJoin);
                        }
                        // Previous names are updated only for joins that were added, so only
                        // consecutive matching relations trigger the alias.
                        sPrevRelName = sRelationField;
                        sPrevBaseTable = sDataObject;
                    }
                }
            }
        }

        /// <summary>
        /// Builds "'Alias' = CASE ams_application.StatusSummary ...", using the T-SQL alias =
        /// expression form. The table is fixed to ams_application whatever table the field came
        /// from.
        /// </summary>
        private void GetStatusSummaryCaseStatement(ref string strSQL, string sFieldName)
        {
            strSQL = string.Empty;
            strSQL = "'" + sFieldName + "' =  CASE ams_application.StatusSummary "
                         + " WHEN 0 THEN 'First Phase' "
                         + " WHEN 10 THEN 'Work Phase' "
                         + " WHEN 20 THEN 'Customer Acceptance Phase' "
                         + " WHEN 30 THEN 'Last Phase' "
                         + " WHEN 90 THEN 'Completed' "
                         + " WHEN 40 THEN 'Admin Studio Workflow' "
                         + " WHEN 1010 THEN 'Merging WorkFlow Step' "
                         + " ELSE 'Unknown'"
                         + " END";
        }

        /// <summary>
        /// Maps IssueType codes 1 to 8 to text from Language.GetString, with Unknown for any other
        /// code.
        /// </summary>
        private void GetIssueTypeCaseStatement(ref string strSQL, string sFieldName)
        {
            strSQL = string.Empty;
            strSQL = "'" + sFieldName + "' = CASE AMS_Issues.IssueType"
                         + " WHEN 1 THEN '" + Language.GetString("Note") + "'"
                         + " WHEN 2 THEN '" + Language.GetString("Email") + "'"
                         + " WHEN 3 THEN '" + Language.GetString("Email") + "'"
                         + " WHEN 4 THEN '" + Language.GetString("Update_History") + "'"
                         + " WHEN 5 THEN '" + Language.GetString("Reject_Data") + "'"
                         + " WHEN 6 THEN '" + Language.GetString("_Workflow_Rollback") + "'"
                         + " WHEN 7 THEN '" + Language.GetString("Response") + "'"
                         + " WHEN 8 THEN '" + Language.GetString("Critical") + "'"
                         + " ELSE '" + Language.GetString("Unknown") + "'"
                         + " END";
        }

        /// <summary>
        /// Maps AMS_Issues.Status codes 0 to 3 to text from Language.GetString.
        /// </summary>
        private void GetIssueStatusCaseStatement(ref string strSQL, string sFieldName)
        {
            strSQL = string.Empty;
            strSQL = "'" + sFieldName + "' =  CASE AMS_Issues.Status "
                         + " WHEN 0 THEN '" + Language.GetString("New") + "'"
                         + " WHEN 1 THEN '" + Language.GetString("Read") + "'"
                         + " WHEN 2 THEN '" + Language.GetString("Responded") + "'"
                         + " WHEN 3 THEN '" + Language.GetString("Issues_aspx_Closed") + "'"
                         + " ELSE '" + Language.GetString("Unknown") + "'"
                         + " END";
        }

        /// <summary>
        /// Maps ApplicationType 2 and 3 to text from Language.GetString.
        /// </summary>
        private void GetApplicationTypeCaseStatement(ref string strSQL, string sFieldName)
        {
            strSQL = string.Empty;
            strSQL = "'" + sFieldName + "' =  CASE AMS_Application.ApplicationType"
                         + " WHEN 2 THEN '" + Language.GetString("Application") + "'"
                         + " WHEN 3 THEN '" + Language.GetString("Deployment") + "'"
                         + " ELSE '" + Language.GetString("Unknown") + "'"
                         + " END";
        }

        /// <summary>
        /// ("ApplicationName", "App Name") gives "ApplicationName as [App Name]"; the brackets
        /// allow spaces in the alias.
        /// </summary>
        private string GetFormattedColumnAlias(string strColumnName, string strColumnAlias)
        {
            string formattedColumn = string.Empty;                  
            formattedColumn = strColumnName + " as [" + strColumnAlias + "]";           
            return formattedColumn;
        }

        /// <summary>
        /// Starts with a comma because it is inserted right after the last selected column, before
        /// FROM. Both IDs are converted to varchar(40) so they can be joined into the link text.
        /// </summary>
        private string GetAppLinkColumn(bool bIsSelectAll)
        {
            string appLinkColumn = string.Empty;
                appLinkColumn = ",'/AMSServiceCompany/ServicerWorkflow.aspx?CTID='+convert(varchar(40),AMS_Application.contractid)+'&APID='+convert(varchar(40),AMS_Application.applicationid) as LinkColumn ";

            return appLinkColumn;
        }

        /// <summary>
        /// "x" gives "cast(x as varchar)".
        /// </summary>
        private string GetDateFieldCast(string sFieldName)
        {
            string sCastField = string.Empty;            
            sCastField = "cast(" + sFieldName + " as varchar)";
            return sCastField;
        }
        /// <summary>
        /// A value v gives "(select cast(cast('v' as datetime) as varchar))".
        /// </summary>
        private string GetDateValueCast(string sFieldName)
        {
            string sCast = string.Empty;            
            sCast = "(select cast(cast('" + sFieldName + "' as datetime) as varchar))";
            return sCast;
        }

        #endregion Question Table joins

        /// <summary>
        /// Add the predefined values from application to the filter
        /// </summary>
        /// <param name="fieldDetails">Filter Data</param>
        /// <returns>FilterDetails</returns>
        private FieldDetails FillMetaData(FieldDetails fieldDetails)
        {
            // For a few known table.column pairs it replaces FieldData with fixed options whose
            // values match the codes in the CASE builders, and sets IsPredefinedValue. Other
            // fields keep the list queried by GetFieldDetails.
            string sFieldName = fieldDetails.EntityBase + "." + fieldDetails.FieldBase;
            fieldDetails.IsPredefinedValue = false;

            IList<SelectListItem> items = new List<SelectListItem>();

            if (sFieldName.Trim().ToLower().Equals("ams_application.statussummary"))
            {
                items.Add(new SelectListItem { Text = "Data Entry Phase", Value = "0" });
                items.Add(new SelectListItem { Text = "Work Phase", Value = "10" });
                items.Add(new SelectListItem { Text = "Customer Acceptance Phase", Value = "20" });
                items.Add(new SelectListItem { Text = "Last Phase", Value = "30" });
                items.Add(new SelectListItem { Text = Terminology.ProcessString("Project") + " Complete", Value = "90" });
                items.Add(new SelectListItem { Text = Terminology.ProcessString("AdminStudioWorkflow"), Value = "40" });
                items.Add(new SelectListItem { Text = "Merging " + Terminology.ProcessString("Workflow") + " Steps", Value = "1010" });
            }
            else if (sFieldName.Trim().ToLower().Equals("ams_issues.issuetype"))
            {
                items.Add(new SelectListItem { Text = Language.GetString("Note"), Value = "1" });
                items.Add(new SelectListItem { Text = Language.GetString("Email_for_customer"), Value = "2" });
                items.Add(new SelectListItem { Text = Language.GetString("Email_for_servicer"), Value = "3" });
                items.Add(new SelectListItem { Text = Language.GetString("Update_History"), Value = "4" });
                items.Add(new SelectListItem { Text = Language.GetString("Reject_Data") + " Complete", Value = "5" });
                items.Add(new SelectListItem { Text = Terminology.ProcessString("AdminStudioWorkflow"), Value = "6" });
                items.Add(new SelectListItem { Text = Language.GetString("_Workflow_Rollback"), Value = "7" });
                items.Add(new SelectListItem { Text = Language.GetString("Critical"), Value = "8" });
            }
            else if (sFieldName.Trim().ToLower().Equals("ams_issues.status"))
            {
                items.Add(new SelectListItem { Text = Language.GetString("New"), Value = "0" });
                items.Add(new SelectListItem { Text = Language.GetString("Read"), Value = "1" });
                items.Add(new SelectListItem { Text = Language.GetString("Responded"), Value = "2" });
                items.Add(new SelectListItem { Text = Language.GetString("Issues_aspx_Closed"), Value = "3" });
            }
            else if (sFieldName.Trim().ToLower().Equals("ams_application.applicationtype"))
            {
                items.Add(new SelectListItem { Text = Language.GetString("Application"), Value = "2" });
                items.Add(new SelectListItem { Text = Language.GetString("Deployment"), Value = "3" });
            }
            else if (sFieldName.Trim().ToLower().Equals("ams_company.isservicecompany") || sFieldName.Trim().ToLower().Equals("ams_contracts.disabled"))
            {
                items.Add(new SelectListItem { Text = "True", Value = "1" });
                items.Add(new SelectListItem { Text = "False", Value = "0" });
            }

            if (items.Count() > 0)
            {
                // The fixed list replaces the queried one, including its "All" entry.
                fieldDetails.FieldData = items.ToList();
                fieldDetails.IsPredefinedValue = true;
            }

            return fieldDetails;
        }//End method FillMetaData

        /// <summary>
        /// Gets Project Details By Publisher
        /// </summary>
        /// <param name="projectID">Project Id</param>
        /// <returns>Details</returns>
        public IEnumerable<object> ProjectDetailsByPublisher(string projectID)
        {
            // Runs sp_dar_rpt_ProjByPublishers through GridQueryHelper with @ProjectId.
            IDataParameter[] parameters = new IDataParameter[1];
            SqlParameter sqlparams1 = new SqlParameter("@ProjectId", projectID);
            parameters[0] = sqlparams1;
            return GridQueryHelper.GetGridResults<AirPublisherDetails>(dbProvider, "sp_dar_rpt_ProjByPublishers", parameters);
        }

        /// <summary>
        /// Gets AIR Projects List
        /// </summary>
        /// <returns>List</returns>
        public IEnumerable<SelectListItem> GetAIRProjectsList()
        {
            // Lists contracts with ContractType 2 or 3 as value/text pairs for a dropdown.
            string sqlGetProjectsList = "SELECT ContractID AS Value ,ContractName AS Text FROM AMS_Contracts WHERE ContractType IN (2,3)";
            return GetGridResults<SelectListItem>(sqlGetProjectsList);
        }

        /// <summary>
        /// Gets Project Details By Category
        /// </summary>
        /// <param name="projectID">Project Id</param>
        /// <returns>Details</returns>
        public IEnumerable<object> ProjectDetailsByCategory(string projectID)
        {
            // Runs sp_dar_rpt_ProjByCategorys through GridQueryHelper with @ProjectId.
            IDataParameter[] parameters = new IDataParameter[1];
            SqlParameter sqlparams1 = new SqlParameter("@ProjectId", projectID);
            parameters[0] = sqlparams1;
            return GridQueryHelper.GetGridResults<AirCategoryDetails>(dbProvider, "sp_dar_rpt_ProjByCategorys", parameters);
        }

        /// <summary>
        /// Gets Project Details By Action
        /// </summary>
        /// <param name="projectID">Project Id</param>
        /// <param name="actionId">Action Id</param>
        /// <returns>Details</returns>
        public IEnumerable<object> ProjectDetailsByAction(string projectID, int actionId = -1)
        {
            // actionId goes out as @SelectionId; -1 is sent when the caller gives no action.
            IDataParameter[] parameters = new IDataParameter[2];
            SqlParameter sqlparams1 = new SqlParameter("@ProjectId", projectID);
            parameters[0] = sqlparams1;
            SqlParameter sqlparams2 = new SqlParameter("@SelectionId", actionId);
            parameters[1] = sqlparams2;
            return GridQueryHelper.GetGridResults<AirProjetDetailsByAction>(dbProvider, "sp_dar_rpt_ProjDetails", parameters);
        }

        /// <summary>
        /// Gets Projects Detail Over View
        /// </summary>
        /// <returns>Details</returns>
        public IEnumerable<AirProjectOverView> ProjectsOVerView()
        {
            // sp_dar_rpt_ProjSummary takes no parameters, so an empty array is passed.
            IDataParameter[] parameters = new IDataParameter[0];
            return GridQueryHelper.GetGridResults<AirProjectOverView>(dbProvider, "sp_dar_rpt_ProjSummary", parameters);
        }

        /// <summary>
        /// Gets Project Metrics
        /// </summary>
        /// <param name="projectID">Project Id</param>
        /// <returns>Details</returns>
        public IEnumerable<object> ProjectMetrics(string projectID)
        {
            // Runs sp_dar_rpt_ProjMetrics through GridQueryHelper with @ProjectId.
            IDataParameter[] parameters = new IDataParameter[1];
            SqlParameter sqlparams1 = new SqlParameter("@ProjectId", projectID);
            parameters[0] = sqlparams1;
            return GridQueryHelper.GetGridResults<ProjectMetrics>(dbProvider, "sp_dar_rpt_ProjMetrics", parameters);
        }

        #endregion Private methods

        // Build the stored procedure list query using the configured prefix
        private string GetSPQueryWithPrefix()
        {
            // A non-empty ReportStoredProcPrefix setting takes precedence over the built-in
            // prefix.
            string spPrefix = ConfigurationManager.AppSettings["ReportStoredProcPrefix"];
            if (!String.IsNullOrEmpty(spPrefix))
                return String.Format(this.sqlStoredprcList, spPrefix); // Prefix present in web.config
            else
                return String.Format(this.sqlStoredprcList, SPPrefixName); //Default prefix
        }
    }
}
