/*
 * A flat row for a list of reports: its id, name, description and status, whether it is
 * system-defined, its numeric type, a current-date string, cart-view and activity-report flags,
 * and raw report data.
 */
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class AllReportsList
    {
        public string ReportId { get; set; }
        public string ReportName { get; set; }
        public string ReportDescription { get; set; }
        public string Status { get; set; }
        public bool IsSystem { get; set; }
        public int ReportTypeId { get; set; }
        public string CurrentDate { get; set; }
        public bool isCartView { get; set; }
        public bool IsActivityReport { get; set; }
        public string ReportData { get; set; }
    }
}
