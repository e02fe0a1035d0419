/*
 * Attribute that, when MVC creates model metadata for the marked property, copies its Width and
 * Position into AdditionalValues under two internal keys.
 */
using System;

namespace WFM.WebControls
{
    /// <summary>Used to mark model properties that will consume more than one column width when rendered.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WideFieldAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        internal const string MetadataKey_Width = "Model_WideField_Width";
        internal const string MetadataKey_Position = "Model_WideField_Position";

        public WideFieldAttribute()
        {
            Width = Int32.MaxValue;
        }

        public WideFieldAttribute(int width)
        {
            Width = width;
        }

        public int Width { get; set; }
        public int Position { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            metadata.AdditionalValues[MetadataKey_Width] = Width;
            // Only a positive Position is stored. Zero, including the unset default, and negatives
            // become null. For example, Position = 3 stores 3 and Position = 0 stores null.
            metadata.AdditionalValues[MetadataKey_Position] = (Position > 0) ? new Nullable<int>(Position) : null;
        }
    }
}
