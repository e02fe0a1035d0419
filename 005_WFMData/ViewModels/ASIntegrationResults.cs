/*
 * Plain data classes with public auto-properties and no logic of their own. ASIntegrationResults
 * bundles string and integer identifiers, two AsStepStatus values and a step type, an
 * ASResponseResults, and sequences of ASUploadPackage, ASTestResults, ARReportsModel and
 * SelectListItem entries for an MVC view. ApplicationActiveStatus, SupportedFile, ASTestResults
 * and ASGroupStatus are separate small records. Nothing here links these classes to each other or
 * requires any order of use.
 */
using System.Collections.Generic;
using System.Web;
using System;
using System.Web.Mvc;
using WFM.Data.Resources.WFMEnums;

namespace WFM.Data.ViewModels
{
    public class ASIntegrationResults
    {
        public int PackageRowId { get; set; }

        public ASResponseResults ExecResults { get; set; }

        public string ASMethodId { get; set; }

        public string StepID { get; set; }

        public string ApplicationId { get; set; }

        public string ApplicationItemID { get; set; }

        /// <summary>
        /// Independent of ExecResults.ErrorText; nothing copies one into the other.
        /// </summary>
        public string ErrorText { get; set; }

        public string PhaseID { get; set; }

        public int MethodId { get; set; }
        public WFMEnums.AsStepStatus Status { get; set; }

        /// <summary>
        /// Collection properties are not initialised, so they stay null until assigned and must be
        /// checked before enumeration.
        /// </summary>
        public IEnumerable<SelectListItem> SelectedMinorDetails { get; set; }

        public IEnumerable<ARReportsModel> ARReportsModel { get; set; }

        public WFMEnums.WFMinorStepType StepType { get; set; }

        public IEnumerable<ASUploadPackage> PackageProcessStatus { get; set; }

        public IEnumerable<ASTestResults> PackageTestResults { get; set; }

        public string CurrentPhase { get; set; }

        public string CurrentStep { get; set; }

        /// <summary>
        /// Shares its enum type with Status, but the two are separate properties and nothing keeps
        /// them equal.
        /// </summary>
        public WFMEnums.AsStepStatus StepStatus { get; set; }
    }
    public class ApplicationActiveStatus
    {
        public string CurrentWFMajorItemID { get; set; }

        public string CurrentWFMinorItemID { get; set; }
    }
    public class ASResponseResults
    {
        public string ResponseStatus { get; set; }

        public string ResultContent { get; set; }

        public string ErrorText { get; set; }

        /// <summary>
        /// A standalone flag; nothing here derives it from ResponseStatus or ErrorText.
        /// </summary>
        public bool IssError { get; set; }

    }
    public class SupportedFile
    {
        public string ASIntRefId { get; set; }
        public string FileName { get; set; }
    }

    public class ASTestResults
    {
        public string Name { get; set; }
        /// <summary>
        /// Counts default to 0 when unset, so 0 cannot be told apart from a missing value.
        /// </summary>
        public int Executed { get; set; }
        public int Errors { get; set; }
        public int Warnings { get; set; }
        public int AutoFixable { get; set; }
        public int Suppressed { get; set; }
        public int OverallAssessment { get; set; }
        public string CategoryId { get; set; }
        /// <summary>
        /// Held as a string rather than a bool, so any text value is accepted.
        /// </summary>
        public string IsVirtualized { get; set; }
        public string TestType { get; set; }
        public string Recommendation { get; set; }
        public string ParentCategory { get; set; }
        public string ParentCategoryId { get; set; }
        public string FileExtension { get; set; }
    }

    public class ASGroupStatus
    {
        public string GroupID { get; set; }
        public string AppCompatStatus { get; set; }
        public string VirtReadyStatus { get; set; }
        public string RemoteDesktopStatus { get; set; }
        public string QualityStatus { get; set; }
        public string WebAppStatus { get; set; }
        public string ConflictsStatus { get; set; }
    }
}
