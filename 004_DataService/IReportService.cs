/*
 * Declares the contract for custom, SQL and SLA reports and for AIR project summaries: listing,
 * creating, editing, saving and deleting reports, building SQL for selected entities, counting and
 * viewing results, and role lookups. It extends ILogicService, so every implementation also
 * carries CurrentUser and GridSearchText and must be disposed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public interface IReportService : ILogicService
    {
        IEnumerable<AllReportsList> GetAllReports(WFMUser loggedInuser);
        IEnumerable<RolesForReport> GetRolesForReport(string ReportId);
        CustomReports GetSummarySPReports(CustomReports customSqlReports);
        string SaveReport(CustomReports customSqlReports);
        string GetSchemaForSQL(string sqlQuery, int reportType);
        bool Delete(string reportId);
        ViewCustomReports ViewCustomReports(string reportId, string storedProcParams = null);
        ViewCustomReports GetReport(ViewCustomReports parametersForSql);
        CustomReports CreateCustomReport(int reportTypeId, string type);
        CustomReports EditCustomReports(string ReportId);
        IEnumerable<RolesForReport> GetEntityData(string type);
        IEnumerable<RolesForReport> GetFieldsForEntity(string entityIds);
        IEnumerable<RolesForReport> GetTemplatesData(bool isTemplatesinUse);
        FieldDetails GetFieldDetails(string FieldId, Hashtable hashOrderFieldID = null);
        /// <summary>
        /// strQuery is passed by ref, so the caller's query string can be replaced by the
        /// implementation; the Hashtable and ArrayList join arguments match the types that
        /// GetSqlQueryForEntity hands back.
        /// </summary>
        int GetResultsCount(ref string strQuery, string Filters, Hashtable hashVirtuallocJoins, ArrayList alstlocJoins);
        ViewCustomReports GetCustomReports(string reportId, string fieldId, string value, string operatorType);
        bool UpdateStatus(string reportId, string status);
        /// <summary>
        /// Both join outputs are out parameters, so an implementation must assign them on every
        /// path that returns normally.
        /// </summary>
        string GetSqlQueryForEntity(string entityIds, string objectIds, out Hashtable hashVirtualJoins, out ArrayList alstJoins);
        string GetReportIdbyType(string reportType);
        IEnumerable<WorkflowStepsSLAList> GetWorkflowSLAStepsReport(bool status);
        SLAReports GetSLAReports(SLAReports slaReports);
        SLAReports GetSLAReportsForEdit(int reportType, WFMUser loggedInuser);
        ViewSLAReports ViewSLAReports(string requestId, string templateId);        
        IEnumerable<SelectListItem> GetAIRProjectsList();
        /// <summary>
        /// These three return untyped objects, so callers must know the row shape the
        /// implementation builds.
        /// </summary>
        IEnumerable<object> ProjectDetailsByPublisher(string projectID);
        IEnumerable<object> ProjectDetailsByCategory(string projectID);
        IEnumerable<object> ProjectDetailsByAction(string projectID, int actionId = -1);
        IEnumerable<AirProjectOverView> ProjectsOVerView();
        IEnumerable<object> ProjectMetrics(string projectID);
    }
}
