using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Marks a column that is hidden at first but can be shown from the grid's column chooser.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionalFieldAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        public const string MetadataKey_OptionalField = "Model_OptionalField";

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // Stores only true. The key's presence alone marks the column as optional.
            metadata.AdditionalValues[MetadataKey_OptionalField] = true;
        }
    }
}
