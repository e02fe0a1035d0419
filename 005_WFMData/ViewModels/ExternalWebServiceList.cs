/*
 * Row of the external web services grid, whose name column links through Edit and
 * ExternalWebService using WebServiceSourceId.
 */
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class ExternalWebServiceList
    {
        /// <summary>
        /// Filled from the ID row key and marked InternalField(false).
        /// </summary>
        [DataRowKey("ID")]
        [InternalField(false)]
        public string WebServiceSourceId { get; set; }

        [GridLinkColumn("Edit", "ExternalWebService", "WebServiceSourceId")]
        public string ExternalWebServiceName { get; set; }

        public string URL { get; set; }
    }
}
