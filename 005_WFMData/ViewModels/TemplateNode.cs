/*
 * Tree-list node for a template, overriding TreeNodeItem members. ItemId is the key, ItemParent is
 * the parent field for the tree, and ItemName renders as a link to GetItem on Template with both
 * ids. The sort orders, node type and branch type are kept as internal fields.
 */
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class TemplateNode : TreeNodeItem
    {

        [Key]
        public override string ItemId { get; set; }
        [TreeListParentField]
        public override string ItemParent { get; set; }
        /// <summary>
        /// The link passes ItemId and ItemParent as route values.
        /// </summary>
        [Link("GetItem", "Template", "ItemId", "ItemParent", true, false)]
        public override string ItemName { get; set; }
        [InternalField]
        public int PhaseSortOrder { get; set; }
        [InternalField]
        public int StepSortOrder { get; set; }
        [InternalField]
        public override string NodeType { get; set; }
        [InternalField]
        public int BranchType { get; set; }
    }
}
