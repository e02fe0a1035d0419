/*
 * Grid row model for the assign-work list. Most properties are filled from data-row columns named
 * by DataRowKey, and columns flagged InternalField carry ids and counts. WorkflowNumber is
 * computed from RequestPrefix and CompanyAppSeqNo. UserName and Roles are included only when the
 * IncludeIf condition "AssignWorksByAccount" is true.
 */
using System;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class AssignWorksListModel
    {

        [DataRowKey("ApplicationID")]
        [InternalField(false)]
        public Guid ApplicationID { get; set; }

        /// <summary>
        /// Joins prefix and sequence number with one space; for example "REQ" and 42 give "REQ 42",
        /// and a null prefix gives " 42", because string concatenation treats null as empty.
        /// </summary>
        public string WorkflowNumber { get { return RequestPrefix + " " + CompanyAppSeqNo; } }
        /// <summary>
        /// The link passes ApplicationID and ContractID to the Edit action of AssignWork.
        /// </summary>
        [LinkAttribute("Edit", "AssignWork", "ApplicationID", "ContractID", false, false)]
        [DataRowKey("ApplicationLName")]
        public string ApplicationName { get; set; }

        [DataRowKey("Status")]
        public string Status { get; set; }

        [DataRowKey("CompanyName")]
        public string CompanyName { get; set; }

        /// <summary>
        /// ProjectName is read from the "ContractName" column.
        /// </summary>
        [DataRowKey("ContractName")]
        public string ProjectName { get; set; }

        /// <summary>
        /// WorkflowFamily has no DataRowKey, unlike its neighbours.
        /// </summary>
        [OptionalField]
        public string WorkflowFamily { get; set; }

        [DataRowKey("StatusSummaryText")]
        public string StatusSummary { get; set; }

        [DataRowKey("MajorItem")]
        public string WorkflowPhase { get; set; }

        [DataRowKey("MinorItemDesc")]
        public string WorkflowStep { get; set; }

        [DataRowKey("UploadDate")]
        public DateTime UploadDate { get; set; }

        [InternalField(false)]
        [DataRowKey("rlcnt")]
        public int RoleCount { get; set; }

        [InternalField(false)]
        [DataRowKey("ascnt")]
        public int AppAssignmentCount { get; set; }

        [InternalField(false)]
        [DataRowKey("CompanyAppSeqNo")]
        public int CompanyAppSeqNo { get; set; }

        [InternalField(false)]
        [DataRowKey("RequestPrefix")]
        public string RequestPrefix { get; set; }

        [InternalField(false)]
        [DataRowKey("ContractID")]
        public Guid ContractId { get; set; }
        [IncludeIf("AssignWorksByAccount", true)]
        public string UserName { get; set; }

        [InternalField(false)]
        public string PersonId { get; set; }

        /// <summary>
        /// Roles reads the same "rlcnt" column as RoleCount, but as a string.
        /// </summary>
        [IncludeIf("AssignWorksByAccount", true)]
        [DataRowKey("rlcnt")]
        public string Roles { get; set; }



    }
}
