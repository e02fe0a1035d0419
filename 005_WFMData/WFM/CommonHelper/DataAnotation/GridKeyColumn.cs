using System;
using System.Linq;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Marks the grid's key column. Without names the property itself is the key;
    /// otherwise the named row fields are (first name first).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GridKeyColumnAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        /// <summary>Present on the key column; holds the key field names (string[]), the property's own name when none are given.</summary>
        public const string MetadataKey_GridKeyColumn = "Model_GridKeyColumn";

        public GridKeyColumnAttribute(string keyField = null, string keyField2 = null, string keyField3 = null)
        {
            // Null and empty names are dropped, so (null, "B") gives { "B" } and no names give an
            // empty array.
            KeyFields = new[] { keyField, keyField2, keyField3 }.Where(f => !string.IsNullOrEmpty(f)).ToArray();
        }

        public string[] KeyFields { get; private set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // An empty list falls back to the property's own name, so the stored array is never
            // empty.
            metadata.AdditionalValues[MetadataKey_GridKeyColumn] = KeyFields.Length > 0 ? KeyFields : new[] { metadata.PropertyName };
        }
    }
}
