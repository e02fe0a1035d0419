/*
 * Options for condition and branching choices on templates. WFMConditionOptions holds one option's
 * value and id, a multi-select list, the branch targets as dropdown items and a parameter value.
 * TemplateBranchingOptions wraps a set of these, and PhaseBranchOptions ties branch content to a
 * major item.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace WFM.Data.ViewModels
{
    public class TemplateBranchingOptions
    {
        public IEnumerable<WFMConditionOptions> BranchningOptions { get; set; }
    }

    public class WFMConditionOptions
    {
        /// <summary>
        /// Only BranchToList starts as an empty list; MultiSelectList stays null until it is
        /// assigned.
        /// </summary>
        public WFMConditionOptions()
        {
            BranchToList = new List<SelectListItem>();
        }
        public string OptionValue { get; set; }
        public string OptionID { get; set; }
        public IEnumerable<string> MultiSelectList { get; set; }
        public IEnumerable<SelectListItem> BranchToList { get; set; }
        public string ParameterValue { get; set; }
    }

    public class PhaseBranchOptions
    {
        public string BranchContent { get; set; }
        public string BranchContentId { get; set; }
        public string WFMajorItemId { get; set; }
    }
}
