/*
 * Plain data carrier for one application row: project and application names, numeric
 * ApplicationState, WFPhase and SortOrder.
 */
using System;

namespace WFM.Data.ViewModels.Dashboard
{
    public class DBDARAppsModel
    {
        public string ProjectName { get; set; }
        public string ApplicationName { get; set; }
        public Int32 ApplicationState { get; set; }
        public string WFPhase { get; set; }
        public int SortOrder { get; set; }
    }
}
