/*
 * One row of the workflow steps SLA summary. The ids, risk status, change date and status summary
 * are marked InternalField(false). Project and WorkflowMinorItem carry the data keys ContractName
 * and WFMinorItemDesc. Every period and date is a string, and SLAStatus is shown through the
 * WorkflowSummaryReport/ShowCustomSLA value template.
 */
using WFM.CommonHelper.DataAnotation;
using System.Web.Mvc;
using System;

namespace WFM.Data.ViewModels
{
    public class WorkflowStepsSLAList
    {
        [InternalField(false)]
        public string ApplicationId { get; set; }

        [InternalField(false)]
        public string ApplicationItemID { get; set; }

        [DataRowKey("ContractName")]
        public string Project { get; set; }

        public string Application { get; set; }

        [DataRowKey("WFMinorItemDesc")]
        public string WorkflowMinorItem { get; set; }

        public string DuePeriod { get; set; }

        public string RiskPeriod { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string DueDate { get; set; }

        public string RiskDate { get; set; }

        public string CurrentDate { get; set; }

        [DataRowKey("SLA")]
        [ValueTemplate("WorkflowSummaryReport/ShowCustomSLA")]
        public string SLAStatus { get; set; }

        [InternalField(false)]
        public string RiskStatus { get; set; }
        [InternalField(false)]
        public string ChangedDate { get; set; }

        [InternalField(false)]
        public string StatusSummary { get; set; }
    }
}
