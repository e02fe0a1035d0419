using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>A grid is first sorted by this column: direction and position among the sorted columns.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SortByAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        /// <summary>Present on a sorted column; holds <see cref="Ascending"/>.</summary>
        public const string MetadataKey_SortAscending = "Model_SortBy_Ascending";
        public const string MetadataKey_SortIndex = "Model_SortBy_Index";

        public SortByAttribute(bool ascending, int sortIndex)
        {
            // Both values are stored as given. SortIndex is not checked for range or for clashes
            // with another column's index.
            Ascending = ascending;
            SortIndex = sortIndex;
        }

        public bool Ascending { get; set; }
        public int SortIndex { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            // Both keys are written together, so a sorted column always carries an index.
            metadata.AdditionalValues[MetadataKey_SortAscending] = Ascending;
            metadata.AdditionalValues[MetadataKey_SortIndex] = SortIndex;
        }
    }
}
