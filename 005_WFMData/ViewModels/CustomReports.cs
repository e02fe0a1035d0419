/*
 * View models for defining a custom report. CustomReports holds the report's name, SQL,
 * stored-procedure choice, entity and child-entity trees, template, roles, filters and lob
 * metadata, mostly as a selected-value string next to its option list. FieldDetails describes one
 * field with its operator choices and value options, and FilterDetails holds one default filter
 * value. RolesForReport is the tree node shared by the entity, template and role lists.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class CustomReports
    {
        /// <summary>
        /// Gives the list properties, the lob lists and FieldDetails empty instances, so a view can
        /// enumerate them without null checks. StoreprocedureList is not set here and stays null
        /// until assigned.
        /// </summary>
        public CustomReports()
        {
            EntityList = new List<RolesForReport>();
            EntityChildList = new List<RolesForReport>();
            TemplateData = new List<RolesForReport>();
            Roles = new List<RolesForReport>();
            FieldDetails = new FieldDetails();
            lobMetaDataInfo = new List<System.Collections.DictionaryEntry>();
            lobParamsList = new List<System.Collections.DictionaryEntry>();
            IsActivityReport = false;
        }

        public string ReportId { get; set; }

        /// <summary>
        /// Model binding flags a missing name, or one over 95 characters, as invalid. The
        /// description below allows up to 500 characters and may be left empty.
        /// </summary>
        [Required]
        [StringLength(95)]
        public string ReportName { get; set; }

        [StringLength(500)]
        public string ReportDescription { get; set; }

        public string CustomSQLQuery { get; set; }

        public string SlectedStoreprocedureList { get; set; }
        public IEnumerable<SelectListItem> StoreprocedureList { get; set; }

        public string SelectedEntityList { get; set; }
        public IEnumerable<RolesForReport> EntityList { get; set; }

        public string SelectedEntityChildList { get; set; }

        public IEnumerable<RolesForReport> EntityChildList { get; set; }

        public string QueryResult { get; set; }

        public string DefaultQueryResult { get; set; }

        public string Filters { get; set; }

        public string SelectedTemplateData { get; set; }
        public IEnumerable<RolesForReport> TemplateData { get; set; }

        public string SelectedRoles { get; set; }

        public IEnumerable<RolesForReport> Roles { get; set; }

        public string RoleNames { get; set; }

        public bool IsReportEditable { get; set; }

        public bool Published { get; set; }

        public int ReportTypeId { get; set; }

        public string ReportFields { get; set; }
        public string TemplateFields { get; set; }

        /// <summary>
        /// Holds one WFMEnums.ConditionOperator value; if it is never bound, it keeps the default
        /// underlying value 0.
        /// </summary>
        public WFMEnums.ConditionOperator ConditionOperator { get; set; }

        public FieldDetails FieldDetails { get; set; }

        /// <summary>
        /// The lob metadata comes in two forms here: a single string and a list of DictionaryEntry
        /// key/value pairs. The params come the same way, as lobParams and lobParamsList.
        /// </summary>
        public string lobMetaInfo { get; set; }
        public IList<System.Collections.DictionaryEntry> lobMetaDataInfo { get; set; }

        public string lobParams { get; set; }
        public IEnumerable<System.Collections.DictionaryEntry> lobParamsList { get; set; }

        public string lobParamReportData { get; set; }

        public bool TemplateInUse { get; set; }

        public string ReportType { get; set; }

        public bool IsSystem { get; set; }

        public bool IsActivityReport { get; set; }

        public string ReportData { get; set; }

    }

    /// <summary>
    /// Four operator properties of different enum types sit side by side, and a field uses
    /// whichever one fits its kind. FieldData has no initializer, so it is null until a caller
    /// assigns options.
    /// </summary>
    public class FieldDetails
    {
        public string FieldId { get; set; }
        public string FieldType { get; set; }

        public string FieldBase { get; set; }
        public string FieldName { get; set; }
        public string EntityBase { get; set; }
        public bool isVirtual { get; set; }

        public string chVirtualTable { get; set; }
        public string chVirtualField { get; set; }
        public string chJoin { get; set; }

        public WFMEnums.GenericOperator GenericOperator { get; set; }
        public WFMEnums.StringOperator StringOperator { get; set; }
        public WFMEnums.IntOperator IntOperator { get; set; }
        public WFMEnums.AllOperator AllOperator { get; set; }

        public List<SelectListItem> FieldData { get; set; }

        public bool IsPredefinedValue { get; set; }

        public bool IsReadOnly { get; set; }


        public string SelectedClause { get; set; }
    }

    public class FilterDetails
    {
        public string FieldId { get; set; }
        public string FieldName { get; set; }
        public string DefaultValue { get; set; }
        public string LogicalOp { get; set; }
        public string DefaultDisplayValue { get; set; }
    }


    /// <summary>
    /// Serializable lets the runtime serializers persist these nodes. [Key] marks ItemId as the
    /// node identifier, and [TreeListParentField] marks ParentItem as the parent field for tree
    /// lists.
    /// </summary>
    [Serializable()]
    public class RolesForReport
    {

        [Key]

        public string ItemId { get; set; }

        [TreeListParentField]
        public string ParentItem { get; set; }

        public string ItemName { get; set; }

        [Internal]
        public bool IsChecked { get; set; }

        [Internal]
        public string ItemType { get; set; }

        [Internal]
        public string TableName { get; set; }

        [Internal]
        public string ParentDesc { get; set; }

        [Internal]
        public string ColumnName { get; set; }
    }
}
