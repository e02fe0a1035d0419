using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WFM.CommonHelper.DataAnotation;

namespace AdminStudio.Data.RelationalObjects
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// The rows of a table as objects: each column fills the property of its name, or the one whose DataRowKey names it.
        /// With searchText only the rows with a value containing it (ignoring case); with a client offset (minutes, as
        /// the browser reports it) date values, which the database keeps in UTC, are turned into the client's time.
        /// </summary>
        public static List<T> ToGenericList<T>(this DataTable table, string searchText = null, int clientTimeZoneOffset = 0) where T : new()
        {
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
            var map = new List<KeyValuePair<DataColumn, PropertyInfo>>();
            foreach (DataColumn column in table.Columns)
            {
                PropertyInfo property = props.FirstOrDefault(p => p.GetCustomAttributes(typeof(DataRowKeyAttribute), true)
                        .Cast<DataRowKeyAttribute>().Any(k => string.Equals(k.Key, column.ColumnName, StringComparison.OrdinalIgnoreCase)))
                    ?? props.FirstOrDefault(p => string.Equals(p.Name, column.ColumnName, StringComparison.OrdinalIgnoreCase)
                        && !p.IsDefined(typeof(DataRowKeyAttribute), true));
                if (property != null) map.Add(new KeyValuePair<DataColumn, PropertyInfo>(column, property));
            }

            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                if (!string.IsNullOrEmpty(searchText) && !row.ItemArray.Any(v => System.Convert.ToString(v, CultureInfo.CurrentCulture)
                        .IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    continue;
                var item = new T();
                foreach (var m in map)
                {
                    object value = row[m.Key];
                    if (value == DBNull.Value) continue;
                    if (value is DateTime && clientTimeZoneOffset != 0)
                        value = ((DateTime)value).AddMinutes(-clientTimeZoneOffset);
                    m.Value.SetValue(item, ConvertValue(value, m.Value.PropertyType), null);
                }
                list.Add(item);
            }
            return list;
        }

        private static object ConvertValue(object value, Type target)
        {
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            if (t.IsInstanceOfType(value)) return value;
            if (t == typeof(string)) return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (t == typeof(Guid)) return new Guid(System.Convert.ToString(value));
            if (t.IsEnum) return value is string ? Enum.Parse(t, (string)value, true) : Enum.ToObject(t, System.Convert.ToInt64(value));
            if (t == typeof(bool) && value is string) return (string)value == "1" || ((string)value).Equals("true", StringComparison.OrdinalIgnoreCase);
            return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
