/*
 * Plain data carrier for one completed request: company, project and request names, plus end date.
 */
using System;

namespace WFM.Data.ViewModels.Dashboard
{
    public class DBCompletedRequestModel
    {
        public string CompanyName { get; set; }
        public string ProjectName { get; set; }
        public string RequestName { get; set; }
        public DateTime RequestEndDate { get; set; }
    }
}
