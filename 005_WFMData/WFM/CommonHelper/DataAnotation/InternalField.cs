using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Marks a model property the grids and trees carry but do not show (ids, flags, keys of links).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InternalFieldAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        /// <summary>Present when the property is internal; holds <see cref="Value"/>.</summary>
        public const string MetadataKey_Internal = "Model_Internal";

        public InternalFieldAttribute(bool value = false)
        {
            Value = value;
        }

        /// <summary>The flag the model gives with the mark.</summary>
        public bool Value { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // The key is written even when Value is false, so [InternalField(false)] still marks
            // the property internal. The flag is stored as the key's value.
            metadata.AdditionalValues[MetadataKey_Internal] = Value;
        }
    }
}
