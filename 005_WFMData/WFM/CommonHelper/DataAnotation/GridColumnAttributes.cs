/*
 * Marks a model property with two grid flags, one for filtering and one for sorting. When MVC
 * builds the property's ModelMetadata, it calls OnMetadataCreated. That method copies both flags
 * into AdditionalValues under the two constant keys, where rendering code can read them.
 */
using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Whether a grid column offers filtering and sorting.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GridColumnAttributesAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        public const string MetadataKey_ShowFilter = "Model_Column_ShowFilter";
        public const string MetadataKey_ShowSorting = "Model_Column_ShowSorting";

        public GridColumnAttributesAttribute(bool showFilter, bool showSorting)
        {
            ShowFilter = showFilter;
            ShowSorting = showSorting;
        }

        public bool ShowFilter { get; set; }
        public bool ShowSorting { get; set; }

        /// <summary>
        /// An explicit interface implementation, so it runs only through IMetadataAware. It
        /// overwrites any values already stored under the two keys.
        /// </summary>
        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            metadata.AdditionalValues[MetadataKey_ShowFilter] = ShowFilter;
            metadata.AdditionalValues[MetadataKey_ShowSorting] = ShowSorting;
        }
    }
}
