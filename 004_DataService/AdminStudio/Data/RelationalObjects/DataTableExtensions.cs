using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace AdminStudio.Data.RelationalObjects
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// The rows of a table as objects: each column fills the properties whose DataRowKey names it and the one of its name.
        /// With searchText only the rows with a value containing it (ignoring case); with a client offset (minutes, as
        /// the browser reports it) date values, which the database keeps in UTC, are turned into the client's time.
        /// </summary>
        public static List<T> ToGenericList<T>(this DataTable table, string searchText = null, int clientTimeZoneOffset = 0) where T : new()
        {
            // The column-to-property map is built once per table, not per row. A column can fill
            // several properties, and a column no property claims is left out.
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var map = new List<KeyValuePair<DataColumn, PropertyInfo>>();
            foreach (DataColumn column in table.Columns)
                foreach (PropertyInfo property in RelationFactory.FindProperties(props, column.ColumnName))
                    map.Add(new KeyValuePair<DataColumn, PropertyInfo>(column, property));

            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                // The search looks at every column of the row, including columns that fill no
                // property. Values are formatted in the current culture, so dates and numbers
                // match as that culture prints them.
                if (!string.IsNullOrEmpty(searchText) && !row.ItemArray.Any(v => System.Convert.ToString(v, CultureInfo.CurrentCulture)
                        .IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    continue;
                var item = new T();
                foreach (var m in map)
                {
                    object value = row[m.Key];
                    // A DBNull leaves the property at the default that new T() gave it.
                    if (value == DBNull.Value) continue;
                    // The browser offset is UTC minus local time. A client at UTC+2 reports -120,
                    // so a stored 12:00 becomes 14:00.
                    if (value is DateTime && clientTimeZoneOffset != 0)
                        value = ((DateTime)value).AddMinutes(-clientTimeZoneOffset);
                    value = RelationFactory.ConvertValue(value, m.Value.PropertyType);
                    // A null from ConvertValue leaves the property at its default instead of
                    // setting it.
                    if (value != null) m.Value.SetValue(item, value, null);
                }
                list.Add(item);
            }
            return list;
        }
    }
}
