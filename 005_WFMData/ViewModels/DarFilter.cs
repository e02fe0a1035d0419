/*
 * Carries the filter settings for one project: the filter type as an enum, and the key, evidence
 * id and group id, all held as strings.
 */
#region Default Namespace
using WFM.CommonHelper;
#endregion

#region Default Namespace
namespace WFM.Data.ViewModels
{
    public class DarFilters
    {
        public string ProjectId { get; set; }
        public WFMEnums.DARFnmsFilterType FilterType { get; set; }
        public string FilterKey { get; set; }
        public string EvidenceId { get; set; }
        public string GroupID { get; set; }
    }

    #endregion
}
