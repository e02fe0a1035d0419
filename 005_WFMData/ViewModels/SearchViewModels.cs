/*
 * Enums used to shape a search: status scope, comparison operator and criterion input kind.
 */
using System;

namespace WFM.Data.ViewModels
{
    /// <summary>
    /// No explicit values are given, so Active is 0 and is the default.
    /// </summary>
    public enum ProjectStatus { Active, Disabled, All };
    public enum Comparison { Like, LessThan, GreaterThan, Equals, IN };
    public enum CriteriaType { Text, Date, DropDownList, CheckBox, CheckBoxList };
}
