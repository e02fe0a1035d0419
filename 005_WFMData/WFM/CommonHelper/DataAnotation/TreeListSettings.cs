/*
 * Publishes a tree's display settings into ModelMetadata.AdditionalValues. MVC calls
 * OnMetadataCreated while building the property's metadata, and the three constructor arguments
 * are copied there under the keys below.
 */
using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>How a model's tree (a list of nodes) is shown: check boxes, the field whose value is the tree's root, column headers.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TreeListSettingsAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        public const string MetadataKey_TreeListShowCheckbox = "Model_TreeList_ShowCheckbox";
        public const string MetadataKey_TreeListRootValueField = "Model_TreeList_RootValueField";
        public const string MetadataKey_TreeListShowHeader = "Model_TreeList_ShowHeader";

        public TreeListSettingsAttribute(bool showCheckbox, string rootValueField, bool showHeader)
        {
            ShowCheckbox = showCheckbox;
            // RootValueField is the name of a field, not the root value itself, and it is stored
            // as given, null included.
            RootValueField = rootValueField;
            ShowHeader = showHeader;
        }

        public bool ShowCheckbox { get; set; }
        public string RootValueField { get; set; }
        public bool ShowHeader { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // All three keys are written together each time, so the two flags are present even
            // when false and must be read by their value, not by whether the key exists.
            metadata.AdditionalValues[MetadataKey_TreeListShowCheckbox] = ShowCheckbox;
            metadata.AdditionalValues[MetadataKey_TreeListRootValueField] = RootValueField;
            metadata.AdditionalValues[MetadataKey_TreeListShowHeader] = ShowHeader;
        }
    }
}
