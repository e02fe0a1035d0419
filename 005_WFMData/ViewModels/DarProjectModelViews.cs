/*
 * Groups the view models for rationalization projects: usage counts, parent-to-subproject
 * associations with a template choice, a project list row and a migrating-application row.
 * DarProjectAssociation nests a sequence of DarSubProjectAssociation items, each with its own
 * template dropdown. Grid rows identify themselves by keys composed from their ids, and some
 * attributes name other properties as strings.
 */
using System;
using WFM.CommonHelper.DataAnotation;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Web.Mvc;


namespace WFM.Data.ViewModels
{
    /// <summary>
    /// Usage counts for one project over the last three, six and twelve months, each a plain int.
    /// </summary>
    public class DarProjectUsageData
    {
        public string ProjectID { get; set; }
        public int UsageLastThreeMonths { get; set; }
        public int UsageLastSixMonths { get; set; }
        public int UsageLastTwelveMonths { get; set; }
    }
    public class DarSubProjectAssociation
    {
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string TemplateId { get; set; }
        /// <summary>
        /// TemplateList supplies the dropdown choices and TemplateId holds the chosen Value string.
        /// No list is created here, so TemplateList stays null until assigned.
        /// </summary>
        public IEnumerable<SelectListItem> TemplateList { get; set; }
        public string AirAction { get; set; }
        public int WorkflowCount { get; set; }
    }
    public class DarProjectAssociation
    {
        public string ParentProjectID { get; set; }
        public string ParentProjectName { get; set; }
        public IEnumerable<DarSubProjectAssociation> SubProjectList { get; set; }

    }
    public class DARProjectList
    {
        [DataRowKey("ContractID")]
        [Key]
        [InternalField(false)]
        public string ContractID { get; set; }
        /// <summary>
        /// The third GridLinkColumn argument is the ContractID property name as a string, so
        /// renaming that property means changing this text too.
        /// </summary>
        [DataRowKey("ContractName")]
        [GridLinkColumn("Edit", "AppRationalize", "ContractID")]
        public string ProjectName { get; set; }
        [ValueTemplate("Templates/ShowProjectType")]
        public WFMEnums.ProjectType Rationalize { get; set; }
        public DateTime Created { get; set; }
        [ValueTemplate("Templates/ShowFilterType")]
        public WFMEnums.DARFnmsFilterType FilterType { get; set; }
        public string BlackList { get; set; }
        public WFMEnums.DarProjectStatus Status { get; set; }
        public int AppsToRationalize { get; set; }
        public int NoOfAppsUnderReview { get; set; }
        [ValueTemplate("Templates/ShowPrjActions", false, false)]
        public string UpdateStatus { get; set; }
    }
    public class MigrateApps
    {
        /// <summary>
        /// Composed as "SoftwareTitleID_EvidenceID", so title 12 and evidence 5 give "12_5".
        /// ProjectID and WorkflowID are also marked Key but are left out of this string, so rows
        /// differing only in project or workflow share this value.
        /// </summary>
        [Key]
        public string MigratAppKey { get { return (this.SoftwareTitleID + "_" + this.EvidenceID).ToString(); } }
        [Key]
        [InternalField(false)]
        public int EvidenceID { get; set; }
        [Key]
        [InternalField(false)]
        public int SoftwareTitleID { get; set; }
        [Key]
        [InternalField(false)]
        public string ProjectID { get; set; }
        [InternalField(false)]
        public string ProjectStatus { get; set; }
        public string Publisher { get; set; }
        [ValueTemplate("Templates/ShowProduct")]
        public string Product { get; set; }
        [InternalField(false)]
        public double VersionWeight { get; set; }
        [OptionalField]
        [GridColumnAttributes(false, true)]
        public string Version { get; set; }
        /// <summary>
        /// Read-only copy of VersionWeight for the ShowVersion template, as in
        /// DarApplicationsToRationalize.
        /// </summary>
        [ValueTemplate("Templates/ShowVersion", true, false)]
        public double VersionNo { get { return this.VersionWeight; } }
        public int VersionAge { get; set; }
        public string Name { get; set; }
        public string Classification { get; set; }
        public string SelectedAction { get; set; }
        [InternalField(false)]
        public int SelectedActionID { get; set; }
        [ValueTemplate("Templates/ShowWorkflow", false, false)]
        public string WorkFlowStatus { get; set; }
        [ValueTemplate("Templates/ShowWFProgress", false, false)]
        public int ProgressPercent { get; set; }

        [Key]
        [InternalField(false)]
        public string WorkflowID { get; set; }

    }
}
