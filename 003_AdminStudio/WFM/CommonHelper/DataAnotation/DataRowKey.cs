using System;
using System.Web.Mvc;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Names the column of a data row that fills the marked model property or field (RelationFactory maps rows by it).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class DataRowKeyAttribute : Attribute, IMetadataAware
    {
        public const string MetadataKey_DataRowKey = "Model_DataRowKey";

        public DataRowKeyAttribute(string key)
        {
            Key = key;
        }

        /// <summary>The column name in the data row.</summary>
        public string Key { get; private set; }

        /// <summary>
        /// MVC calls this while building model metadata. Code that only has the metadata finds the
        /// column name under MetadataKey_DataRowKey.
        /// </summary>
        public void OnMetadataCreated(ModelMetadata metadata)
        {
            metadata.AdditionalValues[MetadataKey_DataRowKey] = Key;
        }
    }
}
