/*
 * Normalizes loosely typed values for the view helpers. Attribute objects become name/value pairs,
 * models become row collections, posted values are converted to a target type, values become
 * display text, and objects go to and from JSON through Json.NET. The methods are static and keep
 * no state. ToFriendlyString calls itself for each item of a list, so nested lists are flattened
 * into joined text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json;
using Res = ELTATIX.WebControls.Properties.Resources;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>Conversions between models, attribute objects, strings and JSON used by the view helpers.</summary>
    public static class Conversion
    {
        /// <summary>The name/value pairs of an attribute object: a dictionary, or the properties of an (anonymous) object.</summary>
        public static IEnumerable<KeyValuePair<string, object>> GetObjectValues(this object values)
        {
            // A null attribute object gives an empty sequence, so callers can enumerate the result
            // without checking it.
            if (values == null) return Enumerable.Empty<KeyValuePair<string, object>>();
            var dict = values as IDictionary<string, object>;
            // A generic string dictionary is returned as the same instance, not copied.
            if (dict != null) return dict;
            var plain = values as IDictionary;
            // Non-generic dictionary keys are turned into strings with Convert.ToString, and the
            // pairs are read into a list once.
            if (plain != null) return plain.Keys.Cast<object>().Select(k => new KeyValuePair<string, object>(Convert.ToString(k), plain[k])).ToList();
            // Any other object is read through its public properties, e.g. new { id = 5 } gives
            // the pair ("id", 5).
            return new RouteValueDictionary(values);
        }

        /// <summary>The rows of a model as a collection: a list stays as it is, a data set gives the rows of its first table.</summary>
        public static IEnumerable GetObjectAsCollection(object model)
        {
            if (model == null) return new object[0];
            // A data set with no tables becomes null here; null then matches none of the checks
            // below and comes back as a one-item array holding null.
            if (model is DataSet) model = ((DataSet)model).Tables.Count > 0 ? ((DataSet)model).Tables[0] : null;
            // The rows come out as the DataRowView items of the table's default view.
            if (model is DataTable) return ((DataTable)model).DefaultView;
            if (model is ICollection) return (IEnumerable)model;
            // A string is kept out so that text is not split into characters; other sequences are
            // read into a list once.
            if (model is IEnumerable && !(model is string)) return ((IEnumerable)model).Cast<object>().ToList();
            // A single object becomes a collection of one row.
            return new[] { model };
        }

        public static string GetExpressionText(LambdaExpression expression)
        {
            return ExpressionHelper.GetExpressionText(expression);
        }

        /// <summary>Converts a value (typically a posted string) to T; null gives default(T).</summary>
        public static T ConvertTo<T>(this object value)
        {
            // DBNull counts as null, so database nulls give default(T) as well.
            if (value == null || value is DBNull) return default(T);
            if (value is T) return (T)value;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Invariant culture is used, so 1.5 gives "1.5" whatever the current culture is.
            if (target == typeof(string)) return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            string text = value as string;
            if (text != null)
            {
                // Empty text gives null only for a nullable T; for a non-nullable target the empty
                // text still goes on to the type converter.
                if (text.Length == 0 && Nullable.GetUnderlyingType(typeof(T)) != null) return default(T);
                if (target == typeof(bool) && text.Contains(",")) text = text.Split(',')[0];    // check box + hidden field post "true,false"
                // The converter is looked up for the underlying type, so "42" converted to int?
                // gives 42.
                return (T)TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
            }
            // A number converted to an enum goes through Enum.ToObject, e.g. 2 gives the member
            // whose value is 2.
            if (target.IsEnum) return (T)Enum.ToObject(target, value);
            // Any other value is converted with ChangeType under invariant culture, e.g. a long 5
            // converted to int? gives 5.
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>A value as a user reads it: Yes/No, dates, spans, lists joined.</summary>
        public static string ToFriendlyString(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (value is string) return (string)value;
            if (value is bool) return (bool)value ? Res.UiHelper_Grid_Column_Yes : Res.UiHelper_Grid_Column_No;
            // The "g" format is the short date followed by the short time, in the current culture.
            if (value is DateTime) return ((DateTime)value).ToString("g", CultureInfo.CurrentCulture);
            if (value is TimeSpan)
            {
                var t = (TimeSpan)value;
                var parts = new List<string>();
                if (t.Days != 0) parts.Add(t.Days + " " + Res.Conversion_TimeSpan_Days);
                if (t.Hours != 0) parts.Add(t.Hours + " " + Res.Conversion_TimeSpan_Hours);
                if (t.Minutes != 0) parts.Add(t.Minutes + " " + Res.Conversion_TimeSpan_Minutes);
                // Seconds are added when they are non-zero or when no other part was added, so a
                // zero span gives "0" plus the seconds word, and 1 day 5 minutes gives the day
                // part and the minute part with no hours.
                if (t.Seconds != 0 || parts.Count == 0) parts.Add(t.Seconds + " " + Res.Conversion_TimeSpan_Seconds);
                return string.Join(" ", parts);
            }
            // Strings were handled earlier, so only real lists reach this line; each item is
            // converted recursively and the results are joined with the resource separator.
            if (value is IEnumerable) return string.Join(Res.UiHelper_MultiLink_Separator, ((IEnumerable)value).Cast<object>().Select(ToFriendlyString));
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public static string ToJSON(object value, bool ignoreNullValues)
        {
            // When ignoreNullValues is true, null members are left out of the JSON entirely.
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include });
        }

        public static object FromJSON(string json, Type type, bool ignoreMissingMembers)
        {
            // A requested IDictionary<K,V> interface is replaced by the concrete Dictionary<K,V>
            // before deserializing.
            if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                type = typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments());
            // When ignoreMissingMembers is false, a JSON member with no matching property makes
            // deserialization fail.
            return JsonConvert.DeserializeObject(json, type, new JsonSerializerSettings { MissingMemberHandling = ignoreMissingMembers ? MissingMemberHandling.Ignore : MissingMemberHandling.Error });
        }
    }
}
