/*
 * Renders a dropdown for an enum-typed model property. Every enum value becomes an option, and the
 * current value is preselected. Option texts are looked up in the WFMEnumResource resources,
 * falling back to the value name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;
using System.Web.Mvc.Html;
using WFM.Data.Resources.WFMEnums;
namespace WFM.WebControls
{
    public static class UiHelper_DropDownForEnum
    {
        //Populates dropdown with enums values(enums are added in the language resources)
        public static MvcHtmlString DropDownforEnum<Tmodel, Tproperty>(this CommonHelper.Helperclasses.UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, object htmlattributes = null) where Tmodel : class
        {
            // The expression is compiled on each call to read the current value. A null model
            // yields the default of Tproperty, so nothing is preselected.
            Tproperty CurrentModelvalue = Ui.Html.ViewData.Model != null ? expression.Compile().Invoke(Ui.Html.ViewData.Model) : default(Tproperty);

            string CurrentValue = CurrentModelvalue == null ? string.Empty : CurrentModelvalue.ToString();
            // The expression's return type supplies the enum whose values become options.
            return Ui.Html.DropDownListFor(expression, CreateSelectList(expression.ReturnType, CurrentValue), htmlattributes);

        }
        private static IEnumerable<SelectListItem> CreateSelectList(Type enumType, string selectedValue)
        {
            ComponentResourceManager rm = new ComponentResourceManager(typeof(WFMEnumResource));
            // Resource keys combine the enum type name and value name. For value Active of enum
            // Status, the key is "Status_Active". If that key is missing, the option text is
            // "Active".
            String EnumName = enumType.Name + "_";
            return Enum.GetValues(enumType).Cast<object>().Select(item => new SelectListItem
            {
                Text = rm.GetString(EnumName + item.ToString()) == null ? item.ToString() : rm.GetString(EnumName + item.ToString()),
                Value = item.ToString(),
                Selected = selectedValue == item.ToString()
            }).ToList();
        }
    }
}
