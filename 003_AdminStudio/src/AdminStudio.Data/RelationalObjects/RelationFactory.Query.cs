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
    /// or to the property whose DataRowKey names the column.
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
            return list.Count > 0 ? list[0] : new T();
        }

        private static List<T> Map<T>(DBProvider provider, Type type, CommandType commandType, string sql, IDataParameter[] prams, string searchText) where T : new()
        {
            var result = new List<T>();
            PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            using (IDataReader reader = provider.ExecuteDatareader(commandType, sql, prams ?? new IDataParameter[0]))
            {
                // column ordinal -> property
                var map = new List<KeyValuePair<int, PropertyInfo>>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    PropertyInfo p = FindProperty(props, reader.GetName(i));
                    if (p != null) map.Add(new KeyValuePair<int, PropertyInfo>(i, p));
                }
                while (reader.Read())
                {
                    if (!string.IsNullOrEmpty(searchText) && !RowContains(reader, searchText))
                        continue;
                    object item = type == typeof(T) ? (object)new T() : Activator.CreateInstance(type);
                    foreach (var m in map)
                    {
                        object value = reader.GetValue(m.Key);
                        if (value == null || value == DBNull.Value) continue;
                        m.Value.SetValue(item, ConvertValue(value, m.Value.PropertyType), null);
                    }
                    result.Add((T)item);
                }
            }
            return result;
        }

        /// <summary>The writable property a column fills: the one whose DataRowKey names it, else the one of its name.</summary>
        public static PropertyInfo FindProperty(PropertyInfo[] props, string column)
        {
            PropertyInfo byName = null;
            foreach (PropertyInfo p in props)
            {
                if (!p.CanWrite || p.GetIndexParameters().Length > 0) continue;
                var key = (DataRowKeyAttribute)Attribute.GetCustomAttribute(p, typeof(DataRowKeyAttribute));
                if (key != null && string.Equals(key.Key, column, StringComparison.OrdinalIgnoreCase))
                    return p;
                if (byName == null && key == null && string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase))
                    byName = p;
            }
            return byName;
        }

        private static bool RowContains(IDataReader reader, string searchText)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string s = Convert.ToString(reader.GetValue(i), CultureInfo.CurrentCulture);
                if (s.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>Converts a column value to a property's type (Guid, enum, bool, numbers, dates, text, nullables).</summary>
        public static object ConvertValue(object value, Type target)
        {
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            if (t.IsInstanceOfType(value)) return value;
            if (t == typeof(string))
            {
                if (value is DateTime) return ((DateTime)value).ToString(CultureInfo.CurrentCulture);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(Convert.ToString(value));
            if (t.IsEnum)
            {
                if (value is string) return Enum.Parse(t, (string)value, true);
                return Enum.ToObject(t, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (t == typeof(bool))
            {
                string s = value as string;
                if (s != null) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            if (t == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, CultureInfo.CurrentCulture);
            if (t == typeof(TimeSpan) && value is string)
                return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
