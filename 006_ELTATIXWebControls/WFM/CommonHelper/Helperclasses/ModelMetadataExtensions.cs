/*
 * Typed readers for the values that the DataAnotation attributes store in
 * ModelMetadata.AdditionalValues. Everything goes through two helpers. Has tests only whether a
 * key exists, while Get reads a value of the expected type and falls back to a default. Which
 * helper a reader uses decides whether an attribute that stores false or null still counts. The
 * range, multi-value and friendly-text readers turn m.Model into display text through
 * Conversion.ToFriendlyString.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;
using Res = ELTATIX.WebControls.Properties.Resources;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>Reads what the model attributes (WFM.CommonHelper.DataAnotation) published to ModelMetadata.AdditionalValues.</summary>
    public static class ModelMetadataExtensions
    {
        /// <summary>
        /// These keys are defined here rather than on an attribute; the readers below use them the
        /// same way as the attribute keys.
        /// </summary>
        public const string MetadataKey_GroupBy = "Model_GroupBy";
        public const string MetadataKey_FieldTemplate = "Model_FieldTemplate";
        public const string MetadataKey_PromoteFieldTemplateModel = "Model_FieldTemplate_PromoteModel";
        public const string MetadataKey_CustomEditorLayout = "Model_CustomEditorLayout";
        public const string MetadataKey_ValueRange = "Model_ValueRange";
        public const string MetadataKey_MultiValued = "Model_MultiValued";

        private static T Get<T>(ModelMetadata m, string key, T defaultValue = default(T))
        {
            object value;
            // A missing key, or a value of another type, gives defaultValue, e.g. a stored int
            // read as bool gives the default.
            return m.AdditionalValues.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        /// <summary>
        /// Presence alone counts, so [Internal(false)] still makes IsInternal true, because
        /// InternalFieldAttribute always writes its key.
        /// </summary>
        private static bool Has(ModelMetadata m, string key) { return m.AdditionalValues.ContainsKey(key); }

        /// <summary>A grid key column, or a property marked [Key].</summary>
        public static bool IsPrimaryKeyProperty(this ModelMetadata m)
        {
            if (Has(m, GridKeyColumnAttribute.MetadataKey_GridKeyColumn)) return true;
            // The [Key] fallback needs a container type and a property name, so metadata for a
            // root model never counts as a key.
            var property = m.ContainerType == null || m.PropertyName == null ? null : m.ContainerType.GetProperty(m.PropertyName);
            return property != null && property.IsDefined(typeof(KeyAttribute), true);
        }

        /// <summary>The key field name(s) of the row; several are joined by ';'.</summary>
        public static string GetKeyProperty(this ModelMetadata m)
        {
            var fields = Get<string[]>(m, GridKeyColumnAttribute.MetadataKey_GridKeyColumn);
            // GridKeyColumn("Id", "Version") gives "Id;Version". Without the attribute, or with it
            // but no names, the result is the property name.
            return fields != null && fields.Length > 0 ? string.Join(";", fields) : m.PropertyName;
        }

        public static bool IsInternal(this ModelMetadata m) { return Has(m, InternalFieldAttribute.MetadataKey_Internal); }
        public static bool IsOptionalField(this ModelMetadata m) { return Has(m, OptionalFieldAttribute.MetadataKey_OptionalField); }
        public static string GetValueTemplate(this ModelMetadata m) { return Get<string>(m, ValueTemplateAttribute.MetadataKey_ValueTemplate); }
        /// <summary>
        /// Filter and sorting default to true, so columns without a ValueTemplate keep both.
        /// </summary>
        public static bool GetShowFilter(this ModelMetadata m) { return Get(m, GridColumnAttributesAttribute.MetadataKey_ShowFilter, true); }
        public static bool GetShowSorting(this ModelMetadata m) { return Get(m, GridColumnAttributesAttribute.MetadataKey_ShowSorting, true); }
        /// <summary>
        /// SortByAttribute writes the index and the direction together, so the index key stands for
        /// both; a missing direction reads as ascending.
        /// </summary>
        public static bool HasSortBy(this ModelMetadata m) { return Has(m, SortByAttribute.MetadataKey_SortIndex); }
        public static int GetSortIndex(this ModelMetadata m) { return Get(m, SortByAttribute.MetadataKey_SortIndex, 0); }
        public static bool IsSortAscending(this ModelMetadata m) { return Get(m, SortByAttribute.MetadataKey_SortAscending, true); }
        public static bool HasGroupBy(this ModelMetadata m) { return Has(m, MetadataKey_GroupBy); }

        /// <summary>
        /// LinkAttribute always writes the action key, even when the action is null, so IsLink is
        /// true for any property carrying the attribute.
        /// </summary>
        public static bool IsLink(this ModelMetadata m) { return Has(m, LinkAttribute.MetadataKey_LinkAction); }
        public static string GetLinkAction(this ModelMetadata m) { return Get<string>(m, LinkAttribute.MetadataKey_LinkAction); }
        public static string GetLinkController(this ModelMetadata m) { return Get<string>(m, LinkAttribute.MetadataKey_LinkController); }
        public static string GetLinkIDField(this ModelMetadata m) { return Get<string>(m, LinkAttribute.MetadataKey_LinkIDField); }
        public static string GetLinkIDField2(this ModelMetadata m) { return Get<string>(m, LinkAttribute.MetadataKey_LinkIDField2); }
        public static bool GetLinkIndicateOrigin(this ModelMetadata m) { return Get(m, LinkAttribute.MetadataKey_LinkIndicateOrigin, false); }
        public static bool BindOnclick(this ModelMetadata m) { return Get(m, LinkAttribute.MetadataKey_LinkBindOnclick, false); }

        public static bool IsName(this ModelMetadata m) { return Has(m, NameAttribute.MetadataKey_Name); }
        public static bool IsParentKey(this ModelMetadata m) { return Has(m, TreeListParentFieldAttribute.MetadataKey_TreeListParentField); }
        /// <summary>
        /// Without the key the property's own name is returned, which is also the value
        /// TreeListParentFieldAttribute stores.
        /// </summary>
        public static string ParentField(this ModelMetadata m) { return Get(m, TreeListParentFieldAttribute.MetadataKey_TreeListParentField, m.PropertyName); }

        public static string GetFieldTemplate(this ModelMetadata m) { return Get<string>(m, MetadataKey_FieldTemplate); }
        public static bool ShouldPromoteFieldTemplateModel(this ModelMetadata m) { return Get(m, MetadataKey_PromoteFieldTemplateModel, false); }
        /// <summary>
        /// Unlike the Has-based checks, this reads the stored flag, so a key holding false counts
        /// as no custom layout.
        /// </summary>
        public static bool HasCustomEditorLayout(this ModelMetadata m) { return Get(m, MetadataKey_CustomEditorLayout, false); }

        /// <summary>A value given as a range (a two-item list: from, to).</summary>
        public static bool HasValueRange(this ModelMetadata m) { return Get(m, MetadataKey_ValueRange, false); }

        /// <summary>The range written "from . to" (the delimiter is a resource); one end alone when the other is empty.</summary>
        public static string GetDisplayValueForRange(this ModelMetadata m)
        {
            var values = m.Model as IEnumerable;
            // A value that is not a list, or is a string, is shown as a single value.
            if (values == null || m.Model is string) return m.GetFriendlyString();
            // Empty ends are dropped, e.g. [5, null] gives "5", and two empty ends give "".
            var ends = values.Cast<object>().Select(Conversion.ToFriendlyString).Where(s => !string.IsNullOrEmpty(s)).ToArray();
            return string.Join(" " + Res.ModelMetadataExtensions_ValueRange_Delimiter + " ", ends);
        }

        /// <summary>The field stands for several records with differing values (multi-edit).</summary>
        public static bool IsMultiValued(this ModelMetadata m) { return Get(m, MetadataKey_MultiValued, false); }

        public static string GetMultiValuedPlaceholderText(this ModelMetadata m)
        {
            // Null is returned when the field is not multi-valued.
            return m.IsMultiValued() ? Res.Model_MultipleValuesShortText : null;
        }

        /// <summary>The model's value as a user reads it, after the display format if one is set.</summary>
        public static string GetFriendlyString(this ModelMetadata m)
        {
            // The format applies only to a non-null model and uses the current culture, e.g.
            // "{0:N2}" with 3.5 gives "3.50".
            if (m.Model != null && !string.IsNullOrEmpty(m.DisplayFormatString)) return string.Format(m.DisplayFormatString, m.Model);
            return Conversion.ToFriendlyString(m.Model);
        }

        /// <summary>The object holding the property.</summary>
        public static object GetParentModel(this ModelMetadata m) { return m.Container; }

        /// <summary>
        /// int? gives int, and non-nullable types are returned unchanged.
        /// </summary>
        public static Type UnderlyingModelType(this ModelMetadata m) { return Nullable.GetUnderlyingType(m.ModelType) ?? m.ModelType; }
    }
}
