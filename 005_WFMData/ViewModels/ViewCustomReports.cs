/*
 * View model for running a saved custom report. It holds the stored definition and lob data as
 * strings, the parameters a user fills in, two hashtables for default values and field ids,
 * validation messages as key/value pairs, and the result rows in DisplayReports.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace WFM.Data.ViewModels
{
    public class ViewCustomReports
    {
        /// <summary>
        /// The parameter list, both hashtables and the validation list start empty. FieldData and
        /// fieldDetails are not set and stay null until assigned.
        /// </summary>
        public ViewCustomReports()
        {
            ParametersList = new List<Parameters>();
            hashOrderDefaultValue =new System.Collections.Hashtable();
            hashOrderFieldID =new System.Collections.Hashtable();
            lstModelValidations= new List<KeyValuePair<string, string>>();
        }

        public string ReportId { get; set; }
        public string ReportName { get; set; }
        public string ReportDescription { get; set; }
        public int ReportTypeId { get; set; }
        public string ReportData { get; set; }
        public string lobMetaDataInfo { get; set; }

        public string lobParamReportData { get; set; }

        public string lobParams { get; set; }

        public List<Parameters> ParametersList { get; set; }

        public IList<SelectListItem> FieldData { get; set; }

        public FieldDetails fieldDetails { get; set; }

        public dynamic DisplayReports { get; set; }

        /// <summary>
        /// Hashtable stores keys and values as object, so readers must cast both.
        /// </summary>
        public System.Collections.Hashtable hashOrderDefaultValue { get; set; }

        public System.Collections.Hashtable hashOrderFieldID { get; set; }

        public string hasdOrderField { get; set; }

        public WFMEnums.PublishStatus nPublished { get; set; }

        public bool IsSystem { get; set; }

        public string DefaultFilterText { get; set; }

        public List<KeyValuePair<string,string>> lstModelValidations { get; set; }

        public string hdnParametersList { get; set; }
    }

    /// <summary>
    /// MyParam and Value are dynamic, so member access on them is checked only at run time.
    /// </summary>
    public class Parameters
    {
        public dynamic MyParam { get; set; }
        public string Text { get; set; }

        public dynamic Value { get; set; }

        public string Type { get; set; }

    }
}
