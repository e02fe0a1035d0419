/*
 * Builds SLA report view models for an MVC front end. GetSLAReportsForEdit fills dropdown lists
 * from inline SQL, while GetSLAReports and ViewSLAReports run stored procedures through
 * GridQueryHelper and filter the rows in memory. ReportType chooses between the project-SLA filler
 * and the request-detail filler, and inside each filler RequestType chooses the procedure, the row
 * type and the key field name returned with the rows. The requestID field is sent in place of
 * every "*ALL*" choice, and comparing against it decides how FillRequestDetailReports reads its
 * input. ViewSLAReports calls FillRequestDetailReports twice, feeding an ApplicationID from the
 * first result into the second call.
 */
using AdminStudio.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using WFM.Data.ViewModels;
using System.Data.SqlClient;

namespace WFM.DataService.PersistenceHelper
{
    public class ReportsHelper
    {
        /// <summary>
        /// Supplied by the caller and passed to every GridQueryHelper call; the class never opens
        /// connections itself.
        /// </summary>
        private DBProvider dbProvider;

        // Service company sqls
        private string sqlGetTemplates = "SELECT TemplateID Value, TemplateName Text FROM AMS_Templates ORDER BY CreateDate Desc";
        /// <summary>
        /// Columns are aliased Value and Text so the rows map onto SelectListItem; {0} is filled by
        /// string.Format after EscapeSqlLiteral, so these templates rely on that quoting rather
        /// than on parameters.
        /// </summary>
        private string sqlGetCmpyForServicer = "SELECT c.CompanyID as Value, c.CompanyName as Text FROM AMS_Company c, AMS_ServiceCompanyJoin sc WHERE c.CompanyID=sc.CompanyID AND sc.ServiceCompanyID='{0}' AND  c.CompanyName <> 'AMS_SYSTEM' order by c.CompanyName ASC";
        private string sqlGetCompanies = "SELECT CompanyID as Value, CompanyName as Text FROM AMS_Company WHERE CompanyID='{0}' AND CompanyName <> 'AMS_SYSTEM' ORDER BY CompanyName ASC";
        /// <summary>
        /// Returns the enabled contracts of every company joined to the servicer, not only those
        /// owned by the servicer's own company.
        /// </summary>
        private string sqlGetProjectsForServicer = "Select ContractID as Value,ContractName as Text from AMS_CONTRACTS WHERE disabled=0 and EnabledForNewWorkFlows=1 AND CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID = '{0}' ) ORDER BY ContractName";
        private string sqlGetAllProjects = "Select ContractID as Value,ContractName as Text from AMS_CONTRACTS WHERE CompanyID='{0}' and disabled=0 and EnabledForNewWorkFlows=1 ORDER BY ContractName";
        /// <summary>
        /// Sent as the parameter value whenever a selection is "*ALL*". FillRequestDetailReports
        /// also compares the incoming RequestID against it to choose between a single-request
        /// lookup and a search built from the UI filters.
        /// </summary>
        private string requestID = "00000000-0000-0000-0000-000000000000";
        public ReportsHelper(DBProvider provider)
        {
            this.dbProvider = provider;
        }

        /// <summary>
        /// loggedInuser may only be omitted for report types other than RequestDetail, because it
        /// is dereferenced at once in that branch. The default range runs from one year before
        /// today to one day after it.
        /// </summary>
        public SLAReports GetSLAReportsForEdit(int reportType, WFMUser loggedInuser = null)
        {
            SLAReports ret = new SLAReports();
            ret.TemplatesList = this.GetItemsList(this.sqlGetTemplates, true, true, 1, 0);
            if (reportType == (int)SLAReports.ReportTypes.RequestDetail)
            {
                string sqlCompaniesList = string.Empty;
                string sqlProjectsList = string.Empty;
                // Quotes are doubled before the id is formatted into the SQL text, so a value such
                // as O'B becomes O''B and stays inside the literal.
                string companyId = this.EscapeSqlLiteral(loggedInuser.CompanyId);
                // Servicer users get every company linked to them, excluding AMS_SYSTEM; other
                // users get only their own company and its contracts.
                if (loggedInuser.IsServicerCompanyUser)
                {
                    sqlCompaniesList = string.Format(sqlGetCmpyForServicer, companyId);
                    sqlProjectsList = string.Format(sqlGetProjectsForServicer, companyId);
                }
                else
                {
                    sqlCompaniesList = string.Format(sqlGetCompanies, companyId);
                    sqlProjectsList = string.Format(sqlGetAllProjects, companyId);
                }
                ret.CompaniesList = this.GetItemsList(sqlCompaniesList, true, true, 1, 0);
                ret.ProjectsList = this.GetItemsList(sqlProjectsList, true, true, 1, 0);
            }

            ret.ReportType = reportType;

            ret.DateFrom = DateTime.Today.AddYears(-1);
            ret.DateTo = DateTime.Today.AddDays(1);

            return ret;
        }

        /// <summary>
        /// Report types matching neither branch come back unchanged, with DisplayReport untouched.
        /// </summary>
        public SLAReports GetSLAReports(SLAReports slaReports)
        {
            if (slaReports.ReportType == (int)SLAReports.ReportTypes.ProjectSla)
            {
                // this is parent report

                slaReports = this.FillProjectSLAReports(slaReports);
            }
            else if (slaReports.ReportType == (int)SLAReports.ReportTypes.RequestDetail)
            {
                // this is child report
                slaReports = this.FillRequestDetailReports(slaReports);
            }

            return slaReports;
        }

        /// <summary>
        /// The first pass looks up the single request by RequestID. The cast below succeeds only if
        /// that pass produced the List&lt;RequestWFSLA&gt; from the Request case, and indexing [0]
        /// throws if no row came back.
        /// </summary>
        public ViewSLAReports ViewSLAReports(string requestId, string templateId)
        {
            SLAReports slaReportsInit = new SLAReports();
            slaReportsInit.RequestID = requestId;

            ViewSLAReports viewSLAReports = new ViewSLAReports();

            slaReportsInit = this.FillRequestDetailReports(slaReportsInit);
            List<RequestWFSLA> SLAReports = (List<RequestWFSLA>)slaReportsInit.DisplayReport;
            
            viewSLAReports.RequestName = SLAReports[0].RequestName;
            viewSLAReports.CreatedBy = SLAReports[0].CreatedBy;
            viewSLAReports.Template = SLAReports[0].Template;
            viewSLAReports.Project = SLAReports[0].Project;
            viewSLAReports.SLADays = SLAReports[0].SLADays;
            viewSLAReports.ActualDays = SLAReports[0].ActualDays;
            viewSLAReports.RequestStatus = SLAReports[0].RequestStatus;
            viewSLAReports.CreatedDate = SLAReports[0].CreatedDate;
            // The request's ApplicationID becomes both the view's RequestID and the RequestTypeId
            // that filters the second pass.
            viewSLAReports.RequestID = slaReportsInit.RequestTypeId = SLAReports[0].ApplicationID;

            // RequestID is still set on the same object, so the second call stays in
            // single-request mode and returns the phase rows of this request. Those rows are a
            // deferred Where query that reads RequestTypeId when the view enumerates it.
            slaReportsInit.RequestType = (int)WFM.Data.ViewModels.SLAReports.RequestTypes.TasksInPhaseStep;
            slaReportsInit = this.FillRequestDetailReports(slaReportsInit);
            viewSLAReports.DisplayReport = slaReportsInit.DisplayReport;
            viewSLAReports.RequestKeyField = slaReportsInit.RequestKeyField;

            return viewSLAReports;
        }

        #region Private Helper Methods 

        /// <summary>
        /// Convert.ToString turns non-string values into text before the quotes are doubled.
        /// </summary>
        private string EscapeSqlLiteral(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Prepends a selected placeholder and appends an "*ALL*" entry. If the query throws, only
        /// the message is traced, and the list comes back empty without either extra item.
        /// </summary>
        private IList<SelectListItem> GetItemsList(string strQuery, bool addEmpty, bool addAll, int textFieldCol, int valueFieldIndex)
        {
            IList<SelectListItem> result = new List<SelectListItem>();
            try
            {
                result = GridQueryHelper.GetGridResults<SelectListItem>(this.dbProvider, strQuery, string.Empty);

                if (addEmpty)
                {
                    SelectListItem selectListItem = new SelectListItem()
                    {
                        Text = "---- SELECT ----",
                        Value = "00000000-0000-0000-0000-000000000000",
                        Selected = true
                    };

                    result.Insert(0, selectListItem);
                }

                if (addAll)
                {
                    SelectListItem selectListItem = new SelectListItem()
                    {
                        Text = "** View for all **",
                        Value = "*ALL*",
                    };

                    result.Add(selectListItem);
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the input unchanged when no template is chosen or either date still holds
        /// DateTime.MinValue. Unlike the request-detail report, EndDate gets no extra day. Each
        /// RequestType case goes one level deeper (template, project, phase, steps), filtering rows
        /// by the RequestTypeId of the level above.
        /// </summary>
        private SLAReports FillProjectSLAReports(SLAReports slaReports)
        {
            if (string.IsNullOrEmpty(slaReports.SelectedTemplate) || slaReports.DateFrom == DateTime.MinValue || 
                slaReports.DateTo == DateTime.MinValue)
            {
                return slaReports;
            }

            string strQuery = string.Empty;
            string requestKeyField = string.Empty;

           
            IDataParameter[] parameters = new IDataParameter[3]
            {
                new SqlParameter { ParameterName="@TemplateID", Value= slaReports.SelectedTemplate=="*ALL*" ? requestID: slaReports.SelectedTemplate },
                new SqlParameter { ParameterName="@StartDate", Value=DateTimeHelper.GetUniversalDateTime(slaReports.DateFrom) },
                new SqlParameter { ParameterName="@EndDate", Value=DateTimeHelper.GetUniversalDateTime(slaReports.DateTo) },
            };

            switch (slaReports.RequestType)
            {
                case (int)SLAReports.RequestTypes.Template:
                    {
                        strQuery = "[dbo].[ams_template_avg_deliverytime]";
                        requestKeyField = "ProjectID";
                        var displayReport = GridQueryHelper.GetGridResults<TemplateAvgSLA>(this.dbProvider, strQuery, parameters, string.Empty);
                        slaReports.DisplayReport = displayReport;
                        break;
                    }
                case (int)SLAReports.RequestTypes.Project:
                    {
                        strQuery = "[dbo].[ams_phase_avg_deliverytime]";
                        requestKeyField = "ProjectPhaseID";
                        var luPhas = GridQueryHelper.GetGridResults<ProjectAvgSLA>(this.dbProvider, strQuery, parameters, string.Empty);
                        // Only RequestTypeId is lowercased and the comparison is ordinal, so rows
                        // match only when the procedure returns ProjectID in lowercase. The filter
                        // is deferred and runs when DisplayReport is enumerated.
                        slaReports.DisplayReport = luPhas.Where(m => m.ProjectID == slaReports.RequestTypeId.ToLower());
                        break;
                    }
                case (int)SLAReports.RequestTypes.Phase:
                    {
                        strQuery = "[dbo].[ams_step_avg_deliverytime]";
                        requestKeyField = "StepID";
                        var luPhaseSteps = GridQueryHelper.GetGridResults<StepsAvgSLA>(this.dbProvider, strQuery, parameters, string.Empty);

                        // Exact, case-sensitive match on ProjectPhaseID, with no lowercasing here.
                        slaReports.DisplayReport = luPhaseSteps.Where(m => m.ProjectPhaseID == slaReports.RequestTypeId);
                        break;
                    }
                case (int)SLAReports.RequestTypes.Tasks:
                    {
                        strQuery = "[dbo].[ams_StepWF_deliverytime]";
                        requestKeyField = "RequestID";

                        var taskAvgSLA = GridQueryHelper.GetGridResults<WFSLA>(this.dbProvider, strQuery, parameters, string.Empty);
                        // Substring match ignoring case: a RequestTypeId of "ab" keeps a row whose
                        // ProjectPhaseStepID is "XAB1". A null ProjectPhaseStepID or RequestTypeId
                        // throws when the sequence is enumerated.
                        slaReports.DisplayReport = taskAvgSLA.Where(m => m.ProjectPhaseStepID.ToLower().Contains(slaReports.RequestTypeId.ToLower()));
                        break;
                    }
            }

            // Stays empty when RequestType matched no case, while DisplayReport keeps whatever it
            // held before.
            slaReports.RequestKeyField = requestKeyField;
            return slaReports;
        }

        /// <summary>
        /// Runs in one of two modes. A RequestID other than the requestID field looks up that
        /// single request. Otherwise template, project, company and both dates are all required,
        /// and RequestID is overwritten with the requestID field, so calling again on the same
        /// object stays in search mode.
        /// </summary>
        private SLAReports FillRequestDetailReports(SLAReports slaReports)
        {
            string dateFrom = string.Empty;
            string dateTo = string.Empty;

            // setup up from/to date only if user searches from UI
            if (!string.IsNullOrEmpty(slaReports.RequestID) && slaReports.RequestID != this.requestID)
            {
                // The values are null rather than DBNull.Value, and ADO.NET does not send a
                // SqlParameter whose Value is null. The procedures therefore fall back to their
                // own defaults for the dates.
                dateFrom = null;
                dateTo = null;

                // run report based on Top Header RequestID
                slaReports.SelectedCompany = slaReports.SelectedProject = slaReports.SelectedTemplate = this.requestID;
            }
            else
            {
                if (string.IsNullOrEmpty(slaReports.SelectedTemplate) || string.IsNullOrEmpty(slaReports.SelectedProject) || string.IsNullOrEmpty(slaReports.SelectedCompany) || slaReports.DateFrom == DateTime.MinValue ||
                                    slaReports.DateTo == DateTime.MinValue)
                {
                    return slaReports;
                }

                dateFrom = DateTimeHelper.GetUniversalDateTime(slaReports.DateFrom);
                // For example, a DateTo at midnight on day D becomes day D+1 at midnight, so rows
                // stamped any time during day D fall before EndDate.
                dateTo = DateTimeHelper.GetUniversalDateTime(slaReports.DateTo.AddDays(1));// add 1 here to include end date. Db handles upt to time here

                slaReports.RequestID = this.requestID;
            }

            string strQuery = string.Empty;
            string requestKeyField = string.Empty;

            IDataParameter[] parameters = new IDataParameter[6]
            {
                new SqlParameter { ParameterName="@TemplateID", Value= slaReports.SelectedTemplate=="*ALL*" ? requestID: slaReports.SelectedTemplate },
                new SqlParameter { ParameterName="@StartDate", Value=dateFrom },
                new SqlParameter { ParameterName="@EndDate", Value=dateTo },
                new SqlParameter { ParameterName="@ApplicationID", Value=slaReports.RequestID },
                new SqlParameter { ParameterName="@CompanyID", Value=slaReports.SelectedCompany=="*ALL*" ? requestID: slaReports.SelectedCompany },
                new SqlParameter { ParameterName="@ProjectID", Value=slaReports.SelectedProject=="*ALL*" ? requestID: slaReports.SelectedProject }
            }; 

            // RequestType values outside these three cases leave DisplayReport unchanged and the
            // key field empty.
            switch (slaReports.RequestType)
            {
                case (int)SLAReports.RequestTypes.Request:
                    {
                        strQuery = "[dbo].[ams_wf_status]";
                        requestKeyField = "ApplicationID";
                        var gridResults = GridQueryHelper.GetGridResults<RequestWFSLA>(this.dbProvider, strQuery, parameters, string.Empty);
                        slaReports.DisplayReport = gridResults;
                        break;
                    }
                case (int)SLAReports.RequestTypes.TasksInPhaseStep:
                    {
                        strQuery = "[dbo].[ams_wf_phase_status]";
                        requestKeyField = "PhaseID";
                        var requestWFPhases = GridQueryHelper.GetGridResults<RequestWFPhaseDetails>(this.dbProvider, strQuery, parameters, string.Empty);
                        // Deferred, case-sensitive filter on the RequestTypeId held in slaReports.
                        // Changing that property before enumeration changes which phases are
                        // returned.
                        slaReports.DisplayReport = requestWFPhases.Where(m => m.ApplicationID == slaReports.RequestTypeId);
                        break;
                    }
                case (int)SLAReports.RequestTypes.AllTasksInPhase:
                    {
                        strQuery = "[dbo].[ams_wf_Step_status]";
                        requestKeyField = "StepID";
                        var requestWFSteps = GridQueryHelper.GetGridResults<RequestWFStepDetails>(this.dbProvider, strQuery, parameters, string.Empty);

                        // Keeps only the steps of the phase named by RequestTypeId, again
                        // evaluated lazily against the same object.
                        slaReports.DisplayReport = requestWFSteps.Where(m => m.PhaseID == slaReports.RequestTypeId);
                        break;
                    }
            }

            slaReports.RequestKeyField = requestKeyField;
            return slaReports;
        }

        #endregion
    }
}
