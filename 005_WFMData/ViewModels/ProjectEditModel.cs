/*
 * Holds view models for the project (contract) screens. ProjectEditModel backs the edit form;
 * DataRowKey attributes give a column name where it differs from the property name. The form also
 * carries choice lists, SLA calendar values, holidays and auto-assignment rows. ProjectsList and
 * PolicyDocumentList are grid rows whose ids are marked InternalField(false). The remaining
 * classes are small carriers for status, assignment choices, user accounts and policy documents.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class ProjectEditModel
    {
        /// <summary>
        /// Every collection starts empty and non-null, so views can enumerate them before data
        /// arrives.
        /// </summary>
        public ProjectEditModel()
        {
            this.HolidayInfo = new List<HolidayInfo>();
            this.Company = new List<SelectListItem>();
            this.Template = new List<SelectListItem>();
            this.AutoAssignWorkitems = new List<Autoassignment>();
            this.AutoAssignWorkValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// Each DataRowKey gives the row column for its property; for example ProjectName is tied
        /// to ContractName.
        /// </summary>
        [DataRowKey("ContractID")]
        public Guid ContractId { get; set; }

        /// <summary>
        /// ProjectId is the property tied to CPNnumber. The CPNumber property below has no
        /// attribute.
        /// </summary>
        [DataRowKey("CPNnumber")]
        public string ProjectId { get; set; }

        public string CPNumber { get; set; }

        [DataRowKey("ContractName")]
        public string ProjectName { get; set; }

        [DataRowKey("ContractLocator")]
        public string ProjectLocator { get; set; }

        public int ContractType { get; set; }

        [DataRowKey("CompanyID")]
        public Guid CompanyId { get; set; }

        public IList<SelectListItem> Company { get; set; }

        [DataRowKey("TemplateID")]
        public Guid TemplateId { get; set; }

        public IList<SelectListItem> Template { get; set; }

        [DataRowKey("PrimaryClientContact")]
        public string ConsumerContactId { get; set; }

        [DataRowKey("PrimarySCContact")]
        public string AdministratorContactId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>0 active, 1 disabled (AMS_Contracts.Disabled).</summary>
        public int Status { get; set; }

        public int DefaultDuePeriod { get; set; }

        [DataRowKey("DefaultRiskPeriod")]
        public int RiskDuePeriod { get; set; }

        public int AcceptanceTermValue { get; set; }

        public int SendEmailsAtAppRisk { get; set; }

        [DataRowKey("SendEmailWithoutWorkAssignment")]
        public bool EmailToEverybody { get; set; }

        /// <summary>
        /// An int, although the column name reads like a flag.
        /// </summary>
        [DataRowKey("EnabledForNewWorkFlows")]
        public int SelectedNewWorkFlows { get; set; }

        [DataRowKey("RequestPrefix")]
        public string WorkflowRequestPrefix { get; set; }

        /// <summary>
        /// IncludeWeekends is an int and ExcludeWeekends a bool; both are kept as separate values.
        /// </summary>
        public int IncludeWeekends { get; set; }

        public bool ExcludeWeekends { get; set; }

        /// <summary>
        /// Hours and Minutes are enum-typed, so only the defined WFMEnums values can bind.
        /// </summary>
        public WFMEnums.Hours Hours { get; set; }

        public WFMEnums.Minutes Minutes { get; set; }

        public IList<HolidayInfo> HolidayInfo { get; set; }

        public int WorkflowReferences { get; set; }

        public string Workflows { get; set; }

        /// <summary>
        /// Declared as IEnumerable but created as a List by the constructor.
        /// </summary>
        public IEnumerable<Autoassignment> AutoAssignWorkitems { get; set; }

        /// <summary>Data item id to the id of the role its person is chosen from.</summary>
        public IDictionary<string, string> AutoAssignWorkValues { get; set; }
    }

    /// <summary>
    /// One auto-assignment row, showing a major and a minor item with the roles offered for it.
    /// SelectedId holds the chosen role. RolestoAssign is not initialized, so it is null until set.
    /// </summary>
    public class Autoassignment
    {
        public string MajorItme { get; set; }
        public string MinorItme { get; set; }
        public string MinorItmeId { get; set; }
        public IList<SelectListItem> RolestoAssign { get; set; }
        public string SelectedId { get; set; }
    }

    public class ProjectsList
    {
        [InternalField(false)]
        public string ContractID { get; set; }
        /// <summary>
        /// The contract name is shown as a link built from Edit, Projects and ContractID.
        /// </summary>
        [GridLinkColumn("Edit", "Projects", "ContractID")]
        public string ContractName { get; set; }
        public string CompanyName { get; set; }
        public string TemplateName { get; set; }
        public string Customer { get; set; }
        public string Servicer { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// A string here, while ProjectEditModel.Status is an int.
        /// </summary>
        public string Status { get; set; }
    }

    public class ProjectsStatus
    {
        public bool IsAddEnabled { get; set; }
    }

    public class ProjectDetails
    {
        public string ContractID { get; set; }
        public string ContractName { get; set; }
    }

    /// <summary>
    /// Same choice lists as IssuesAssignContracts, without the user accounts.
    /// </summary>
    public class AssignContracts
    {
        public AssignContracts()
        {
            this.CompaniesList = new List<SelectListItem>();
            this.RolesList = new List<SelectListItem>();
        }

        public IList<SelectListItem> CompaniesList { get; set; }
        public IList<SelectListItem> RolesList { get; set; }
    }

    public class UserAccounts
    {
        public string PersonID { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string UserType { get; set; }
        /// <summary>
        /// Count of assigned applications, kept as a string.
        /// </summary>
        public string AppAssignedCount { get; set; }
    }

    public class PolicyDocumentEdit
    {
        public string PolicyDocID { get; set; }
        public string ContractID { get; set; }
        public string PolicyDocName { get; set; }
        public string PolicyFileNameUNC { get; set; }
    }

    public class PolicyDocumentList
    {
        [InternalField(false)]
        public string PolicyDocID { get; set; }
        [InternalField(false)]
        public string ContractID { get; set; }
        public string PolicyDocName { get; set; }
        public string PolicyFileNameUNC { get; set; }
    }
}
