/*
 * View models for SLA reporting. SLAReports is both the filter form and the report holder: the
 * selected template, company and project with their drop-down lists, a date range, the report kind
 * in ReportType, the drill level in RequestType with a key field and an id, an export choice, and
 * the rows in DisplayReport. The other classes are row shapes carrying averaged SLA figures per
 * project, phase and step, and per-request figures with phase and step details. DataRowKey
 * attributes give their properties spaced, readable column keys. ViewSLAReports extends a request
 * row with report settings.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    [Serializable()]
    public class SLAReports
    {
        /// <summary>The SLA reports (values of WFMEnums.ReportType).</summary>
        public enum ReportTypes { ProjectSla = (int)WFMEnums.ReportType.ProjectSLAReport, RequestDetail = (int)WFMEnums.ReportType.RequestDetailReport }

        /// <summary>What an SLA report shows: a project report drills from templates to projects, phases and tasks; a request report from the request to its phases' tasks.
        /// Each report numbers its levels from 0, its default (RequestType unset): the template, the request.</summary>
        public enum RequestTypes { Template = 0, Project, Phase, Tasks, Request = 0, TasksInPhaseStep, AllTasksInPhase }

        /// <summary>
        /// Only the three drop-down lists are created; the Selected* strings stay null until bound.
        /// </summary>
        public SLAReports()
        {
            TemplatesList = new List<SelectListItem>();
            CompaniesList = new List<SelectListItem>();
            ProjectsList = new List<SelectListItem>();
        }
        
        public string SelectedTemplate { get; set; }
        public IList<SelectListItem> TemplatesList { get; set; }

        public string SelectedCompany { get; set; }
        public IList<SelectListItem> CompaniesList { get; set; }
        
        public string SelectedProject { get; set; }
        public IList<SelectListItem> ProjectsList { get; set; }
        
        /// <summary>
        /// These are non-nullable, so a form that posts no dates leaves both at DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        /// <summary>
        /// Typed as dynamic so it can hold any row collection, with its members resolved at run
        /// time.
        /// </summary>
        public dynamic DisplayReport { get; set; }
        /// <summary>
        /// Holds a RequestTypes value as an int. The enum reuses numbers: Template and Request are
        /// 0, Project and TasksInPhaseStep are 1, Phase and AllTasksInPhase are 2, and Tasks is 3.
        /// So the level is known only together with ReportType; for example, 1 means Project under
        /// ProjectSla and TasksInPhaseStep under RequestDetail.
        /// </summary>
        public int RequestType { get; set; }
        public string RequestTypeId { get; set; }

        public string RequestKeyField { get; set; }

        public int ReportType { get; set; }

        public string RequestID { get; set; }

        /// <summary>
        /// ExportType is a string here but an int on ViewSLAReports, so the value cannot be copied
        /// straight between the two.
        /// </summary>
        public string ExportType { get; set; }
    }
    /// <summary>
    /// Project and ProjectID carry no DataRowKey. SLA days and average actual days are strings, so
    /// any arithmetic on them needs parsing first.
    /// </summary>
    public class TemplateAvgSLA
    {
        public string Project { get; set; }

        [InternalField(false)]
        public string Template { get; set; }

        [DataRowKey("Include Weekened for SLA")]
        public string IncludeWeekendForSLA { get; set; }

        [DataRowKey("Request Count")]
        public int RequestCount { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Average Actual Days")]
        public string ActualDays { get; set; }

        public string ProjectID { get; set; }

        [DataRowKey("Start Date")]
        public DateTime StartDate { get; set; }

        [DataRowKey("End Date")]
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// ProjectAvgSLA and StepsAvgSLA both carry ProjectPhaseID, the value shared between
    /// phase-level and step-level rows.
    /// </summary>
    public class ProjectAvgSLA
    {
        public string Phase { get; set; }

        [DataRowKey("Sort Order")]
        public int SortOrder { get; set; }

        [DataRowKey("Steps Count")]
        public int StepsCount { get; set; }

        [DataRowKey("Request Count")]
        public int RequestCount { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Average Actual Days")]
        public string ActualDays { get; set; }

        public string ProjectID { get; set; }

        public string ProjectPhaseID { get; set; }
    }

    /// <summary>
    /// Adds Track SLA and Risk Period to the columns of the phase row, both kept as strings.
    /// </summary>
    public class StepsAvgSLA
    {
        public string Step { get; set; }

        [DataRowKey("Sort Order")]
        public int SortOrder { get; set; }

        [DataRowKey("Track SLA")]
        public string TrackSLA { get; set; }

        [DataRowKey("Request Count")]
        public int RequestCount { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Risk Period")]
        public string RiskPeriod { get; set; }

        [DataRowKey("Average Actual Days")]
        public string AverageActualDays { get; set; }

        public string StepID { get; set; }

        public string PhaseID { get; set; }

        public string ProjectPhaseID { get; set; }

    }

    /// <summary>
    /// DueDate and CompletedDate are non-nullable DateTime values, so an unset date reads as
    /// DateTime.MinValue. RiskPeriod is an int here but a string in the step rows.
    /// </summary>
    public class WFSLA
    {
        [DataRowKey("Request Name")]
        public string RequestName { get; set; }

        [DataRowKey("Created Date")]
        public DateTime CreatedDate { get; set; }

        [DataRowKey("Due Date")]
        public DateTime DueDate { get; set; }

        [DataRowKey("Completed Date")]
        public DateTime CompletedDate { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Risk Period")]
        public int RiskPeriod { get; set; }

        [DataRowKey("Actual Days")]
        public string ActualDays { get; set; }

        public string TemplateID { get; set; }

        public string RequestID { get; set; }

        public string ProjectPhaseStepID { get; set; }

        public string RequestItemID { get; set; }
    }
    /// <summary>
    /// A per-request row; it shares ApplicationID with RequestWFPhaseDetails.
    /// </summary>
    public class RequestWFSLA
    {
        [DataRowKey("Request Name")]
        public string RequestName { get; set; }

        public string Project { get; set; }

        public string Template { get; set; }

        [DataRowKey("Created Date")]
        public DateTime CreatedDate { get; set; }

        [DataRowKey("Created By")]
        public string CreatedBy { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Actual Days")]
        public string ActualDays { get; set; }

        [DataRowKey("Due Date")]
        public DateTime DueDate { get; set; }

        [DataRowKey("Request Status")]
        public string RequestStatus { get; set; }

        public string ApplicationID { get; set; }

        public string RequestID { get; set; }
    }

    public class RequestWFPhaseDetails
    {
        public string Phase { get; set; }

        [DataRowKey("Sort Order")]
        public int SortOrder { get; set; }

        [DataRowKey("Steps Count")]
        public int StepsCount { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Actual Days")]
        public string ActualDays { get; set; }

        [DataRowKey("Completed On")]
        public string CompletedOn { get; set; }

        [DataRowKey("Completed By")]
        public string CompletedBy { get; set; }

        public string PhaseID { get; set; }

        public string ApplicationID { get; set; }

    }
    /// <summary>
    /// CompletedOn is a string here, while the request rows keep their dates as DateTime.
    /// </summary>
    public class RequestWFStepDetails
    {
        public string Step { get; set; }

        [DataRowKey("Sort Order")]
        public int SortOrder { get; set; }

        [DataRowKey("Track SLA")]
        public string TrackSLA { get; set; }

        [DataRowKey("SLA Days")]
        public string SLADays { get; set; }

        [DataRowKey("Risk Period")]
        public string RiskPeriod { get; set; }

        [DataRowKey("Actual Days")]
        public string ActualDays { get; set; }

        [DataRowKey("Completed On")]
        public string CompletedOn { get; set; }

        [DataRowKey("Completed By")]
        public string CompletedBy { get; set; }

        public string StepID { get; set; }

        public string PhaseID { get; set; }
    }


    /// <summary>
    /// Reuses the request row's fields and adds report settings. The constructor starts ReportType
    /// at 9 instead of 0. RequestKeyField, DisplayReport and ReportType repeat the SLAReports
    /// properties of the same names on a separate type.
    /// </summary>
    public class ViewSLAReports : RequestWFSLA
    {
        public ViewSLAReports()
        {
            ReportType = 9;
        }
        public string RequestKeyField { get; set; }

        public dynamic DisplayReport { get; set; }

        public int ReportType { get; set; }

        public int ExportType { get; set; }
    }


}
