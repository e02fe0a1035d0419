using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>The column is shown only when the named setting (view data or model field) has the given value.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IncludeIfAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        /// <summary>
        /// IncludeIfNotAttribute stores its condition under keys of its own, so a property can
        /// carry both conditions without one overwriting the other.
        /// </summary>
        public const string MetadataKey_IncludeIfField = "Model_IncludeIf_Field";
        public const string MetadataKey_IncludeIfValue = "Model_IncludeIf_Value";

        public IncludeIfAttribute(string field, object value)
        {
            Field = field;
            Value = value;
        }

        public string Field { get; set; }
        public object Value { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // Both keys are written on every marked property, even when Field or Value is null.
            metadata.AdditionalValues[MetadataKey_IncludeIfField] = Field;
            metadata.AdditionalValues[MetadataKey_IncludeIfValue] = Value;
        }
    }
}
