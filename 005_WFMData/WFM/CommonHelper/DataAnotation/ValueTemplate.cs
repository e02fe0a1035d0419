using System;

namespace WFM.CommonHelper.DataAnotation
{
    /// <summary>Names the partial view that renders the property's value in a grid or tree cell,
    /// and whether that column still offers filtering and sorting.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValueTemplateAttribute : Attribute, System.Web.Mvc.IMetadataAware
    {
        public const string MetadataKey_ValueTemplate = "Model_ValueTemplate";

        public ValueTemplateAttribute(string template, bool showFilter = true, bool showSorting = true)
        {
            // Filtering and sorting default to on, so giving only a template leaves the column
            // filterable and sortable.
            Template = template;
            ShowFilter = showFilter;
            ShowSorting = showSorting;
        }

        public string Template { get; set; }
        public bool ShowFilter { get; set; }
        public bool ShowSorting { get; set; }

        void System.Web.Mvc.IMetadataAware.OnMetadataCreated(System.Web.Mvc.ModelMetadata metadata)
        {
            metadata.AdditionalValues[MetadataKey_ValueTemplate] = Template;
            // Writes the GridColumnAttributesAttribute keys too, so on a property carrying both
            // attributes, whichever runs last sets the flags.
            metadata.AdditionalValues[GridColumnAttributesAttribute.MetadataKey_ShowFilter] = ShowFilter;
            metadata.AdditionalValues[GridColumnAttributesAttribute.MetadataKey_ShowSorting] = ShowSorting;
        }
    }
}
