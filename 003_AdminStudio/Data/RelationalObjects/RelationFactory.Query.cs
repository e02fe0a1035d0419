using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using WFM.CommonHelper.DataAnotation;

namespace AdminStudio.Data.RelationalObjects
{
    /// <summary>
    /// Query side: maps the rows of a query onto objects, column by column to the property of the same name
    /// and to every property whose DataRowKey names the column.
    /// </summary>
    public partial class RelationFactory
    {
        public static IEnumerable<T> GetResults<T>(DBProvider provider, Type type, string query) where T : new()
        {
            return GetResults<T>(provider, type, query, null);
        }

        /// <summary>The rows of the query as objects; with searchText, only those with a value containing it.</summary>
        public static IEnumerable<T> GetResults<T>(DBProvider provider, Type type, string query, string searchText) where T : new()
        {
            return Map<T>(provider, type, CommandType.Text, query, null, searchText);
        }

        /// <summary>The rows of a stored procedure as objects; with searchText, only those with a value containing it.</summary>
        public static IEnumerable<T> GetResults<T>(DBProvider provider, Type type, string storedProc, IDataParameter[] commandParameters, string searchText) where T : new()
        {
            return Map<T>(provider, type, CommandType.StoredProcedure, storedProc, commandParameters, searchText);
        }

        /// <summary>The first row of the query as an object (a new, empty object when there is none).</summary>
        public static T GetObjectResults<T>(DBProvider provider, Type type, string query) where T : new()
        {
            List<T> list = Map<T>(provider, type, CommandType.Text, query, null, null);
            // An empty result yields a new T, not null, so callers can't tell it from a row of
            // defaults.
            return list.Count > 0 ? list[0] : new T();
        }

        private static List<T> Map<T>(DBProvider provider, Type type, CommandType commandType, string sql, IDataParameter[] prams, string searchText) where T : new()
        {
            var result = new List<T>();
            // Properties come from type, which may be T or a type derived from it. The cast when
            // adding needs type to be assignable to T.
            PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            using (IDataReader reader = provider.ExecuteDatareader(commandType, sql, prams ?? new IDataParameter[0]))
            {
                // column ordinal -> property
                var map = new List<KeyValuePair<int, PropertyInfo>>();
                // One column may fill several properties, and properties that no column names keep
                // their defaults.
                for (int i = 0; i < reader.FieldCount; i++)
                    foreach (PropertyInfo p in FindProperties(props, reader.GetName(i)))
                        map.Add(new KeyValuePair<int, PropertyInfo>(i, p));
                while (reader.Read())
                {
                    // The search runs on the client after reading, so every row still comes from
                    // the database.
                    if (!string.IsNullOrEmpty(searchText) && !RowContains(reader, searchText))
                        continue;
                    object item = type == typeof(T) ? (object)new T() : Activator.CreateInstance(type);
                    foreach (var m in map)
                    {
                        object value = reader.GetValue(m.Key);
                        // NULL leaves the property at its default.
                        if (value == null || value == DBNull.Value) continue;
                        value = ConvertValue(value, m.Value.PropertyType);
                        if (value != null) m.Value.SetValue(item, value, null);
                    }
                    result.Add((T)item);
                }
            }
            return result;
        }

        /// <summary>The writable properties a column fills: those whose DataRowKey names it and the one of its name without DataRowKey.</summary>
        public static List<PropertyInfo> FindProperties(PropertyInfo[] props, string column)
        {
            var found = new List<PropertyInfo>();
            foreach (PropertyInfo p in props)
            {
                // Read-only properties and indexers are never filled.
                if (!p.CanWrite || p.GetIndexParameters().Length > 0) continue;
                var key = (DataRowKeyAttribute)Attribute.GetCustomAttribute(p, typeof(DataRowKeyAttribute));
                // A property with DataRowKey matches only that key, not its own name. Both
                // comparisons ignore case.
                if (string.Equals(key != null ? key.Key : p.Name, column, StringComparison.OrdinalIgnoreCase))
                    found.Add(p);
            }
            return found;
        }

        private static bool RowContains(IDataReader reader, string searchText)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Every column is searched, mapped or not, as current-culture text. NULL becomes
                // empty text.
                string s = Convert.ToString(reader.GetValue(i), CultureInfo.CurrentCulture);
                if (s.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>Converts a column value to a property's type (Guid, enum, bool, numbers, dates, text, nullables);
        /// null when the type can't take the value (the caller leaves such a property).</summary>
        public static object ConvertValue(object value, Type target)
        {
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            // A value already of the target type is returned as is.
            if (t.IsInstanceOfType(value)) return value;
            if (t == typeof(string))
            {
                // Dates become text in the current culture and everything else in the invariant
                // one, so 1.5 becomes "1.5".
                if (value is DateTime) return ((DateTime)value).ToString(CultureInfo.CurrentCulture);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(Convert.ToString(value));
            if (t.IsEnum)
            {
                // Names match ignoring case. Numbers become the enum value even when no member has
                // that value.
                if (value is string) return Enum.Parse(t, (string)value, true);
                return Enum.ToObject(t, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (t == typeof(bool))
            {
                string s = value as string;
                // Only "1", "true" and "yes" count as true text. A number is true when it is
                // non-zero, so 2 gives true.
                if (s != null) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            if (t == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, CultureInfo.CurrentCulture);
            if (t == typeof(TimeSpan) && value is string)
                return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
            // Types that Convert can't handle get null, which leaves the property unset.
            if (!(value is IConvertible) || !typeof(IConvertible).IsAssignableFrom(t)) return null;
            // Out-of-range values throw: 300 into a byte raises OverflowException.
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
