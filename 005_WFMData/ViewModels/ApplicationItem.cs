/*
 * Flat data holder for one application item. It carries identifiers, accept and submit flags,
 * display text and parent link, template details, a numeric status and total time spent.
 */
namespace WFM.Data.ViewModels
{
    public class ApplicationItem
    {
        public string AppID { get; set; }
        public string AppItemID { get; set; }
        public bool AcceptBool { get; set; }
        public bool SubmitBool { get; set; }
        public string DataText { get; set; }
        public string ParentID { get; set; }
        /// <summary>
        /// SortOrder is held as a string, not a number.
        /// </summary>
        public string SortOrder { get; set; }
        public string DataWFType { get; set; }
        public string MajorMinorType { get; set; }
        public string ApplicationName { get; set; }
        public int ApplicationStatus { get; set; }
        public string TemplateType { get; set; }
        public string TemplateId { get; set; }
        public double TotalTimeSpent { get; set; }
    }
}
