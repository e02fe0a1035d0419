/*
 * Helpers on UiHelper<Tmodel> that build form markup for one model property picked by a lambda.
 * Each helper gets a label, an input control and sometimes a validation message from the MVC
 * HtmlHelper in Ui.Html. It stores them in a dictionary under fixed keys such as "label", "Field"
 * and "validation", and renders a named partial view (FieldHelper, WFMHorizontalField,
 * DisplayHelper, WfmFieldEditor or WFMRadioButtonHelper) through
 * UiHelper_PartialView.PartialWithParams, which reads those keys. WFMFieldsfor reflects over a
 * model's properties, builds a lambda for each with GetExpression, and sends each one through
 * WFMFieldfor.
 */
using WFM.CommonHelper.Helperclasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using WFM.Data.Resources.WFMEnums;

namespace WFM.WebControls
{
    public static class UiHelper_FieldEditor
    {
        /// <summary>
        /// Writes one WFMFieldfor block per public property straight to the output through
        /// UiHelper_Utility.Write and then returns MvcHtmlString.Empty, so the caller's return
        /// value adds nothing. Properties come from the runtime model type when a model is present,
        /// otherwise from Tmodel.
        /// </summary>
        public static MvcHtmlString WFMFieldsfor<Tmodel>(this UiHelper<Tmodel> Ui) where Tmodel : class
        {
            MvcHtmlString retStr;
            retStr = MvcHtmlString.Empty;

            foreach (PropertyInfo item in (Ui.Html.ViewData.Model != null ? Ui.Html.ViewData.Model.GetType() : typeof(Tmodel)).GetProperties())
            {
                var Expr = GetExpression<Tmodel>(item.Name);
                // GetExpression wraps the member access in a Convert to object. Here the Convert
                // is stripped and a new lambda is built, so its delegate type carries the real
                // property type. The dynamic cast makes WFMFieldfor bind Tproperty at runtime; for
                // an int property Age this calls WFMFieldfor<Tmodel, int> with x => x.Age.
                UiHelper_Utility.Write(Ui, WFMFieldfor(Ui, (dynamic)Expression.Lambda(((UnaryExpression)Expr.Body).Operand, Expr.Parameters)));

            }
            return retStr;
        }


        /// <summary>
        /// Builds x =&gt; (object)x.PropertyName. Expression.Property throws ArgumentException when
        /// Tmodel has no property of that name, and Expression.Convert always yields a
        /// UnaryExpression, which WFMFieldsfor relies on.
        /// </summary>
        public static Expression<Func<Tmodel, object>> GetExpression<Tmodel>(string propertyName)
        {
            var param = Expression.Parameter(typeof(Tmodel), "x");
            // x.PropertyName
            var member = Expression.Property(param, propertyName);
           
            // <TSource, object>
            return Expression.Lambda<Func<Tmodel, object>>(Expression.Convert(member, typeof(object)), param);
        }

        /// <summary>
        /// Compiles a new delegate on every call; nothing is cached.
        /// </summary>
        public static Func<TSource, object> GetFunc<TSource>(string propertyName)
        {
            return GetExpression<TSource>(propertyName).Compile();
        }




        /// <summary>
        /// Renders a drop-down inside FieldHelper with label, field and validation message.
        /// </summary>
        public static MvcHtmlString WFMDropDownfor<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, IEnumerable<SelectListItem> selectList, string lableText = null, object htmlattributes = null) where Tmodel : class
        {
            IHtmlString lblField = UiHelper_Field.FieldLabelFor(Ui, expression);
            IHtmlString Field = Ui.Html.DropDownListFor(expression, selectList, htmlattributes);
            IDictionary<string, object> parameters = new Dictionary<string, object>();

            if (lableText != null)
            {
                lblField = MvcHtmlString.Create(lableText);
            }

            parameters.Add("label", lblField);
            parameters.Add("Field", Field);
            MvcHtmlString validationMessage = Ui.Html.ValidationMessageFor(expression);
            parameters.Add("validation", validationMessage);
            return UiHelper_PartialView.PartialWithParams(Ui, "FieldHelper", parameters);
        }

        /// <summary>
        /// Renders only the bare drop-down in the WfmFieldEditor partial. No "label" key is added
        /// and the validation slot is always empty.
        /// </summary>
        public static MvcHtmlString WFMDropDownEditorfor<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, IEnumerable<SelectListItem> selectList, string lableText = null, object htmlattributes = null) where Tmodel : class
        {
            IHtmlString Field = Ui.Html.DropDownListFor(expression, selectList, htmlattributes);
            IDictionary<string, object> parameters = new Dictionary<string, object>();



            parameters.Add("Field", Field);

            parameters.Add("validation", MvcHtmlString.Empty);


            return UiHelper_PartialView.PartialWithParams(Ui, "WfmFieldEditor", parameters);
        }
        /// <summary>
        /// Same layout as WFMDropDownfor but with a multi-select list box. The validation slot is
        /// always MvcHtmlString.Empty, so no validation message appears.
        /// </summary>
        public static MvcHtmlString WFMListBoxFor<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, IEnumerable<SelectListItem> selectList, string lableText = null, object htmlattributes = null) where Tmodel : class
        {
            IHtmlString lblField = UiHelper_Field.FieldLabelFor(Ui, expression);
            IHtmlString Field = Ui.Html.ListBoxFor(expression, selectList, htmlattributes);

            IDictionary<string, object> parameters = new Dictionary<string, object>();

            if (lableText != null)
            {
                lblField = MvcHtmlString.Create(lableText);
            }

            parameters.Add("label", lblField);
            parameters.Add("Field", Field);
            parameters.Add("validation", MvcHtmlString.Empty);
            return UiHelper_PartialView.PartialWithParams(Ui, "FieldHelper", parameters);
        }

        /// <summary>
        /// Uses the "DateTime" editor template. With this EditorFor overload, htmlattributes is
        /// passed as additional ViewData for the template, not as attributes on an element.
        /// horizontal chooses between WFMHorizontalField and FieldHelper.
        /// </summary>
        public static MvcHtmlString WFMDateTimeFieldfor<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, bool horizontal = false, object htmlattributes = null) where Tmodel : class
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();
            IHtmlString label = UiHelper_Field.FieldLabelFor(Ui, expression);
            IHtmlString Field = MvcHtmlString.Empty;
            Field = Ui.Html.EditorFor(expression, "DateTime", htmlattributes);

            MvcHtmlString validationMessage = Ui.Html.ValidationMessageFor(expression);

            parameters.Add("label", label);
            parameters.Add("Field", Field);
            parameters.Add("validation", validationMessage);
            if (horizontal)
            {
                return UiHelper_PartialView.PartialWithParams(Ui, "WFMHorizontalField", parameters);
            }
            else
            {
                return UiHelper_PartialView.PartialWithParams(Ui, "FieldHelper", parameters);
            }
        }
        /// <summary>
        /// Picks the control from the property: an enum gets a drop-down, any htmlattributes give a
        /// plain TextBoxFor, and otherwise EditorFor uses the type's editor template. With
        /// renderLabel the control is replaced by display output and DisplayHelper is rendered
        /// instead, ignoring horizontal. ControlToAppend is added even when null.
        /// </summary>
        public static MvcHtmlString WFMFieldfor<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, bool horizontal = false, object htmlattributes = null, bool renderLabel = false, IHtmlString ControlToAppend = null) where Tmodel : class
        {
            // make a empty dictionary of parameters
            IDictionary<string, object> parameters = new Dictionary<string, object>();

            // get label
            IHtmlString label = UiHelper_Field.FieldLabelFor(Ui, expression);

            //get field
            IHtmlString Field = MvcHtmlString.Empty;

            // x => x.Name has a MemberExpression body. A lambda whose result is converted, such as
            // an enum typed as object, wraps it in a UnaryExpression, handled below.
            MemberExpression eType = (expression.Body as MemberExpression);

            // A body that is neither shape, such as a method call, makes this lookup throw
            // NullReferenceException, as does a Convert around a non-member operand once Member is
            // read.
            if (eType == null)
            {
                // as enums are assigned to customentity objects as UnaryExpression containing the MemberExpression, not as an MemberExpression as could be expected!!
                eType = (((expression.Body as UnaryExpression).Operand) as MemberExpression);
            }

            string name = eType.Member.Name;

            // eType.Type is the member's own type, so a nullable enum reports IsEnum false and
            // falls through to the text box or editor branch.
            if (eType.Type.IsEnum == true)
            {
                Field = UiHelper_DropDownForEnum.DropDownforEnum<Tmodel, Tproperty>(Ui, expression, htmlattributes);
            }
            else if (htmlattributes != null)
            {
                Field = Ui.Html.TextBoxFor(expression, htmlattributes);
            }
            else
            {
                Field = Ui.Html.EditorFor(expression);
            }


            //get validation message
            MvcHtmlString validationMessage = Ui.Html.ValidationMessageFor(expression);

            // add item to dictionary
            parameters.Add("label", label);

            // The editor built above is discarded here; display markup takes its place in "Field".
            if (renderLabel)
            {
                Field = UiHelper_Field.DisplayFor(Ui, expression);
                parameters.Add("Field", Field);
            }
            else
            {
                parameters.Add("Field", Field);
            }

            parameters.Add("validation", validationMessage);
            parameters.Add("ControlToAppend", ControlToAppend);

            if (renderLabel)
            {
                return UiHelper_PartialView.PartialWithParams(Ui, "DisplayHelper", parameters);
            }
            else
            {
                if (horizontal)
                {
                    return UiHelper_PartialView.PartialWithParams(Ui, "WFMHorizontalField", parameters);
                }
                else
                {
                    return UiHelper_PartialView.PartialWithParams(Ui, "FieldHelper", parameters);
                }
            }
        }

        /// <summary>
        /// Renders a yes/no pair of radio buttons for a property read as a flag, plus a hidden
        /// field bound to the property itself, inside the WFMRadioButtonHelper partial. Both
        /// buttons call FieldsCore.radioChange(this) on click.
        /// </summary>
        public static MvcHtmlString WFMRadioField<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, object ghtmlattributes = null, string YesText = null, string NoText = null) where Tmodel : class
        {
            bool currentRadioValue = false;
            Tproperty currenVal;
            if (Ui.Html.ViewData.Model != null)
            {
                // Compiles the lambda on each call to read the current value from the model. With
                // no model the default is used: 0 or false for value types, null for reference
                // types.
                currenVal = expression.Compile().Invoke(Ui.Html.ViewData.Model);
            }
            else
            {
                currenVal = default(Tproperty);
            }

            // The value counts as yes only when its text is "1" or, ignoring case, "true". An int
            // 1 or a bool true ("True") gives yes; 2, 0, false or null give no.
            if (currenVal != null && (currenVal.ToString() == "1" || currenVal.ToString().ToLower() == "true"))
            {
                currentRadioValue = true;
            }
            // make a empty dictionary of parameters
            IDictionary<string, object> parameters = new Dictionary<string, object>();
            //get name
            MemberExpression eType = (expression.Body as MemberExpression);

            if (eType == null)
            {
                // as enums are assigned to customentity objects as UnaryExpression containing the MemberExpression, not as an MemberExpression as could be expected!!
                eType = (((expression.Body as UnaryExpression).Operand) as MemberExpression);
            }

            string name = eType.Member.Name;

            // The resources only supply default captions when YesText or NoText is not passed.
            System.ComponentModel.ComponentResourceManager WFMResources = new System.ComponentModel.ComponentResourceManager(typeof(WFMEnumResource));


            // get label
            IHtmlString lblField = UiHelper_Field.FieldLabelFor(Ui, expression);

            //get field
            IHtmlString YesField = MvcHtmlString.Empty;
            IHtmlString NoField = MvcHtmlString.Empty;
            IHtmlString HField = MvcHtmlString.Empty;



            IEnumerable<KeyValuePair<string, object>> attributes = Conversion.GetObjectValues(ghtmlattributes);

            string attrib = string.Empty;
            // Any key named exactly "disabled", whatever its value, disables both buttons; the
            // comparison is case-sensitive.
            if (attributes.Where(m => m.Key.Equals("disabled")).Any())
            {
                attrib = "disabled";
            }



            string strid2 = string.Empty;
            if (YesText == null)
            {
                YesText = WFMResources.GetString("Yes");
            }
            if (NoText == null)
            {
                NoText = WFMResources.GetString("No");
            }
            dynamic htmlattributes = null;
            // Exactly one of the two buttons gets checked: yes here when the current value is
            // true, no in the second block when it is false.
            if (currentRadioValue == true)
            {
                if (string.IsNullOrEmpty(attrib) == false)
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)", @checked = true, disabled = "disabled" };
                }
                else
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)", @checked = true };
                }
            }
            else
            {
                if (string.IsNullOrEmpty(attrib) == false)
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)", disabled = "disabled" };
                }
                else
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)" };
                }
            }

            // Both buttons share the name property + "_Option", so the browser groups them and
            // posts 1 or 0 under that name, not under the property name.
            strid2 = name + "_Option";
            YesField = Ui.Html.RadioButton(strid2, 1, (object)htmlattributes);

            if (currentRadioValue == true)
            {
                if (string.IsNullOrEmpty(attrib) == false)
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)", disabled = "disabled" };
                }
                else
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)" };
                }
            }
            else
            {
                if (string.IsNullOrEmpty(attrib) == false)
                {
                    // This branch is only reached with attrib set, so disabled is the boolean true
                    // and renders as disabled="True". The presence of the attribute still disables
                    // the input in HTML.
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)", @checked = true, disabled = string.IsNullOrEmpty(attrib) == false };
                }
                else
                {
                    htmlattributes = new { onclick = "FieldsCore.radioChange(this)", @checked = true };
                }
            }
            strid2 = name + "_Option";
            NoField = Ui.Html.RadioButton(strid2, 0, (object)htmlattributes);
            // The hidden field carries the property name and is the input that binds back to the
            // model on post.
            HField = UiHelper_Field.HiddenFieldFor(Ui, expression);


            // add item to dictionary
            parameters.Add("label", lblField);
            parameters.Add("YesField", YesField);
            parameters.Add("YesText", YesText);
            parameters.Add("NoField", NoField);
            parameters.Add("NoText", NoText);
            parameters.Add("Field", HField);

            return UiHelper_PartialView.PartialWithParams(Ui, "WFMRadioButtonHelper", parameters);
        }

        /// <summary>
        /// Merges two anonymous attribute objects into an ExpandoObject used as a name/value
        /// dictionary. item1 is read through Conversion.GetObjectValues. If that yields nothing,
        /// item1's bool and string properties are read instead, with underscores turned into
        /// hyphens (data_id becomes data-id). item2 then adds only names not already present, so
        /// item1 wins on duplicates.
        /// </summary>
        private static dynamic Combine(dynamic item1, dynamic item2)
        {
            IEnumerable<KeyValuePair<string, Object>> itm1 = Conversion.GetObjectValues(item1);
            dynamic Updated = new ExpandoObject();
            IEnumerable<KeyValuePair<string, Object>> itm2 = Conversion.GetObjectValues(item2);
            Dictionary<string, Object> itmCombined = new Dictionary<string, Object>();




            string extratext = "";

            string name;
            string value = string.Empty;
            if (itm1.Any())
            {
                foreach (KeyValuePair<string, Object> item in itm1)
                {
                    name = item.Key;
                    value = Convert.ToString(item.Value);
                    itmCombined.Add(name, value);
                    extratext += String.Format("{0}=\"{1}\" ", name, value);
                }
            }
            else
            {


                foreach (PropertyDescriptor item in TypeDescriptor.GetProperties(item1))
                {

                    // Type names are compared, so bool matches "Boolean", but bool? has the name
                    // "Nullable`1" and is skipped, as are all other types.
                    if (item.PropertyType.Name == typeof(bool).Name)
                    {
                        name = item.Name.Replace('_', '-').ToString();
                        value = Convert.ToString(item.GetValue(item1));
                        itmCombined.Add(name, value);
                        extratext += String.Format("{0}=\"{1}\" ", name, value);
                    }
                    else if (item.PropertyType.Name == typeof(string).Name)
                    {
                        name = item.Name.Replace('_', '-').ToString();
                        // The value is assigned straight from GetValue, so a null string property
                        // is stored as null, whereas Convert.ToString above turns values into
                        // text.
                        value = item.GetValue(item1);
                        itmCombined.Add(name, value);
                        extratext += String.Format("{0}=\"{1}\" ", name, value);
                    }
                }
            }

            foreach (PropertyDescriptor item in TypeDescriptor.GetProperties(item2))
            {
                name = item.Name.Replace('_', '-').ToString();
                // Names are compared after the hyphen replacement. Keys taken from GetObjectValues
                // in the first loop keep their form unchanged, so an underscored key there does
                // not block a hyphenated one from item2.
                if (!itmCombined.Keys.Contains(name))
                {

                    if (item.PropertyType.Name == typeof(bool).Name)
                    {
                        name = item.Name.Replace('_', '-').ToString();
                        value = Convert.ToString(item.GetValue(item2));
                        itmCombined.Add(name, value);
                        extratext += String.Format("{0}='{1}'", name, value);
                    }
                    else if (item.PropertyType.Name == typeof(string).Name)
                    {
                        name = item.Name.Replace('_', '-').ToString();
                        value = item.GetValue(item2);
                        itmCombined.Add(name, value);
                        extratext += String.Format("{0}='{1}'", name, value);
                    }
                }
            }
            // Copying into an ExpandoObject through IDictionary lets the merged names, including
            // hyphenated ones that are not valid C# identifiers, become members of the returned
            // dynamic object.
            IDictionary<string, Object> expando = new ExpandoObject();
            foreach (KeyValuePair<string, Object> pair in itmCombined)
            {
                expando.Add(pair);
            }
            Updated = expando;
            return Updated;
        }
        /// <summary>
        /// Unlike the DateTime helper, TextAreaFor applies htmlattributes directly as attributes on
        /// the textarea element. horizontal chooses between WFMHorizontalField and FieldHelper.
        /// </summary>
        public static MvcHtmlString WFMTextAreafor<Tmodel, Tproperty>(this UiHelper<Tmodel> Ui, Expression<Func<Tmodel, Tproperty>> expression, bool horizontal = false, object htmlattributes = null) where Tmodel : class
        {
            // make a empty dictionary of parameters
            IDictionary<string, object> parameters = new Dictionary<string, object>();

            // get label
            IHtmlString label = UiHelper_Field.FieldLabelFor(Ui, expression);

            //get field
            IHtmlString Field = MvcHtmlString.Empty;
            Field = Ui.Html.TextAreaFor(expression, htmlattributes);


            //get validation message
            MvcHtmlString validationMessage = Ui.Html.ValidationMessageFor(expression);

            // add item to dictionary
            parameters.Add("label", label);
            parameters.Add("Field", Field);
            parameters.Add("validation", validationMessage);
            if (horizontal)
            {
                return UiHelper_PartialView.PartialWithParams(Ui, "WFMHorizontalField", parameters);
            }
            else
            {
                return UiHelper_PartialView.PartialWithParams(Ui, "FieldHelper", parameters);
            }
        }

    }
}
