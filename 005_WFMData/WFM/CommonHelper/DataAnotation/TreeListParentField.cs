using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Marks the property holding a tree node's parent key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TreeListParentFieldAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        /// <summary>Present on the parent field; holds the property's name.</summary>
        public const string MetadataKey_TreeListParentField = "Model_TreeList_ParentField";

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // The name comes from the metadata itself, so renaming the property changes the stored
            // field name along with it.
            metadata.AdditionalValues[MetadataKey_TreeListParentField] = metadata.PropertyName;
        }
    }
}
