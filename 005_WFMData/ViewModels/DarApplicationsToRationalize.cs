/*
 * Describes one application row in a rationalization list: publisher, product, version, usage
 * counts, readiness states and support dates. Each row is identified by a software title and an
 * evidence id, which are combined into one string key. Numeric and enum values tagged internal sit
 * beside display fields, and several fields name a template that renders them.
 */
using System;
using WFM.CommonHelper.DataAnotation;
using System.ComponentModel.DataAnnotations;


namespace WFM.Data.ViewModels
{
    public class DarApplicationsToRationalize
    {
        /// <summary>
        /// Built from the two ids below in "title_evidence" form, so SoftwareTitleID 12 and
        /// EvidenceID 5 give "12_5". It has no setter and follows any change to either id.
        /// </summary>
        [Key]
        public string ApptoRationalization { get { return this.SoftwareTitleID.ToString() + "_" + this.EvidenceID.ToString(); } }
        [Key]
        [InternalField(false)]
        public int SoftwareTitleID { get; set; }
        [Key]
        [InternalField(false)]
        public int EvidenceID { get; set; }
        [InternalField(false)]
        public int ASGroupID { get; set; }
        public string Publisher { get; set; }
        [ValueTemplate("Templates/ShowProduct")]
        public string Product { get; set; }
        [InternalField(false)]
        public double VersionWeight { get; set; }
        [OptionalField]
        [GridColumnAttributes(false, true)]
        public string Version { get; set; }
        /// <summary>
        /// Read-only mirror of VersionWeight, so the ShowVersion template receives the numeric
        /// weight while VersionWeight itself stays tagged internal.
        /// </summary>
        [ValueTemplate("Templates/ShowVersion", true, false)]
        public double VersionNo { get { return this.VersionWeight; } }
        public int VersionAge { get; set; }
        public string Name { get; set; }
        public string ApplicationCategory { get; set; }
        public string Classification { get; set; }
        [ValueTemplate("Templates/ShowDetRpt")]
        public int MachinesUsageInAllData { get; set; }
        [ValueTemplate("Templates/ShowDetRpt")]
        public int UsersUsageInAllData { get; set; }
        [ValueTemplate("Templates/ShowUsage")]
        public string Usage { get; set; }
        public string Licensed { get; set; }
        /// <summary>
        /// Each readiness check is held twice: as an AppReadinessStatus value tagged internal, and
        /// as a status string rendered by ShowARStatus. Nothing here keeps the pair in step, so
        /// both must be set.
        /// </summary>
        [InternalField(false)]
        public WFMEnums.AppReadinessStatus VirtReady { get; set; }
        [ValueTemplate("Templates/ShowARStatus")]
        public string VirtReadyStatus { get; set; }
        [InternalField(false)]
        public WFMEnums.AppReadinessStatus AppCompat { get; set; }
        [ValueTemplate("Templates/ShowARStatus")]
        public string AppCompatStatus { get; set; }
        [InternalField(false)]
        public WFMEnums.AppReadinessStatus RemoteDesktop { get; set; }
        [ValueTemplate("Templates/ShowARStatus")]
        public string RemoteDesktopStatus { get; set; }
        [ValueTemplate("Templates/ShowNotes")]
        public string Notes { get; set; }
        /// <summary>
        /// The date fields are non-nullable, so an unset one holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime ReleaseDate { get; set; }
        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime ExtendedSupportUntil { get; set; }
        [OptionalField]
        [ValueTemplate("Templates/ShowInfomation")]
        public string Information { get; set; }
        [OptionalField]
        [ValueTemplate("Templates/ShowDates")]
        public DateTime SupportedUntil { get; set; }
        [InternalField(false)]
        public WFMEnums.DarProjectStatus ProjectStatus { get; set; }
    }
}
