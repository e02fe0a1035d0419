/*
 * Publishes a column-exclusion condition into ModelMetadata.AdditionalValues. When MVC builds the
 * property's metadata it calls OnMetadataCreated, which stores the setting's name and the value to
 * compare under the two keys below.
 */
using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>The column is left out when the named setting (view data or model field) has the given value.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IncludeIfNotAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        public const string MetadataKey_IncludeIfNotField = "Model_IncludeIfNot_Field";
        public const string MetadataKey_IncludeIfNotValue = "Model_IncludeIfNot_Value";

        public IncludeIfNotAttribute(string field, object value)
        {
            Field = field;
            Value = value;
        }

        public string Field { get; set; }
        public object Value { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // Both keys are written on every call, null values included, so a reader that finds
            // one key also finds the other.
            metadata.AdditionalValues[MetadataKey_IncludeIfNotField] = Field;
            metadata.AdditionalValues[MetadataKey_IncludeIfNotValue] = Value;
        }
    }
}
