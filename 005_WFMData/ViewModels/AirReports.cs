namespace WFM.Data.ViewModels
{
    /// <summary>A row of sp_dar_rpt_ProjByPublishers: applications of a DAR project per publisher.</summary>
    public class AirPublisherDetails
    {
        public string Publisher { get; set; }
        /// <summary>
        /// Count of applications for this publisher within the project.
        /// </summary>
        public int Applications { get; set; }
    }

    /// <summary>A row of sp_dar_rpt_ProjByCategorys: applications of a DAR project per category.</summary>
    public class AirCategoryDetails
    {
        public string Category { get; set; }
        /// <summary>
        /// Count of applications for this category within the project.
        /// </summary>
        public int Applications { get; set; }
    }
}
