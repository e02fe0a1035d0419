/*
 * Carries a note, with its update time and user, for one application identified by SoftwareTitleID
 * and EvidenceID.
 */
using System;
using WFM.CommonHelper.DataAnotation;
using System.ComponentModel.DataAnnotations;

namespace WFM.Data.ViewModels
{
    public class DarApplicationNote
    {
        /// <summary>
        /// Joins the two ids with an underscore, so title 12 and evidence 5 give "12_5", the same
        /// form DarApplicationsToRationalize builds.
        /// </summary>
        [Key]
        public string ApptoRationalization { get { return (this.SoftwareTitleID + "_" + this.EvidenceID).ToString(); } }
        [Key]
        [InternalField(false)]
        public int SoftwareTitleID { get; set; }
        [Key]
        [InternalField(false)]
        public int EvidenceID { get; set; }
        public string Notes { get; set; }
        public DateTime Updated { get; set; }
        public string UserName { get; set; }
    }
}
