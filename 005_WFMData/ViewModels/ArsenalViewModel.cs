/*
 * Describes one row of an application readiness report for a group identified by ASGroupID and
 * ASGroupName. Each readiness check is carried twice: as a WFMEnums.AppReadinessStatus value
 * marked InternalField(false), and as a status string rendered through the shared
 * Templates/ShowARStatus value template, with an IncludeIf key for each column. Nothing here turns
 * an enum into its string, so whoever fills a row must set both members of each pair.
 */
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace WFM.Data.ViewModels
{
    public class ARReportsModel
    {
        //This attr and property are provided for Row Formatting 
         [InternalField(false)]
         public int ASGroupID { get; set; }

        public string ASGroupName { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus VirtReady { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        [IncludeIf("VirtReadyStatus", true)]
        public string VirtReadyStatus { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus AppCompat { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        [IncludeIf("AppCompatStatus", true)]
        public string AppCompatStatus { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus RemoteDesktop { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        [IncludeIf("RemoteDesktopStatus", true)]
        public string RemoteDesktopStatus { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus IdentifyRiskyBehaviors { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        [IncludeIf("IdentifyRiskyBehaviors", true)]
        public string RiskyBehaviorsStatus { get; set; }

        [InternalField(false)]
        public WFMEnums.AppReadinessStatus ComplianceWithMobilePolicies { get; set; }

        [ValueTemplate("Templates/ShowARStatus")]
        [IncludeIf("CompliancewithMobilePolicies", true)]
        public string MobilePoliciesStatus { get; set; }

        /// <summary>
        /// Marked InternalField(false) like the enum members; this model neither reads nor
        /// interprets the integer.
        /// </summary>
        [InternalField(false)]
        public int PackageFlags { get; set; }
    }
}
