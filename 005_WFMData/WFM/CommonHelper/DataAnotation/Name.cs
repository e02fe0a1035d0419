using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Marks the property that names a row (the text a selection grid hands back with the key).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NameAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        public const string MetadataKey_Name = "Model_Name";

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // Stores only true. The mark has no settings, so its presence is the whole signal.
            metadata.AdditionalValues[MetadataKey_Name] = true;
        }
    }
}
