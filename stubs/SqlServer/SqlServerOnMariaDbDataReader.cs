// Stands in for System.Data.SqlClient.SqlDataReader: reads MySqlConnector's results with SQL Server's types where they
// differ for computed columns: COUNT(...) and integer arithmetic (BIGINT in MariaDB) and SUM of integers (DECIMAL in MariaDB)
// come back as int, as T-SQL gives them; CHAR(36) (uniqueidentifier) columns come back as Guid, an empty one as NULL
// (SQL Server's uniqueidentifier can't hold ''). Other columns keep their own types.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySqlConnector;

namespace WFM.Stubs.SqlServer
{
    public sealed class SqlServerOnMariaDbDataReader : DbDataReader
    {
        readonly MySqlDataReader inner;
        bool[] asInt, asGuid;

        internal SqlServerOnMariaDbDataReader(MySqlDataReader inner) { this.inner = inner; Map(); }

        void Map()
        {
            asInt = new bool[inner.FieldCount];
            asGuid = new bool[inner.FieldCount];
            if (inner.FieldCount == 0) return;
            var cols = inner.GetColumnSchema();
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                bool computed = string.IsNullOrEmpty(c.BaseTableName);
                asInt[i] = computed && (c.DataType == typeof(long) || (c.DataType == typeof(decimal) && (c.NumericScale ?? 0) == 0));
                asGuid[i] = c.DataType == typeof(string) && c.ColumnSize == 36 && inner.GetDataTypeName(i).StartsWith("CHAR", StringComparison.OrdinalIgnoreCase);
            }
        }

        object Conv(int i, object v)
        {
            if (v is DBNull) return v;
            if (asInt[i]) return Convert.ToInt32(v);
            if (asGuid[i] && v is string g) return g.Length == 0 ? (object)DBNull.Value : Guid.Parse(g);
            return v;
        }

        public override object GetValue(int ordinal) => Conv(ordinal, inner.GetValue(ordinal));
        public override int GetValues(object[] values)
        {
            int n = inner.GetValues(values);
            for (int i = 0; i < n; i++) values[i] = Conv(i, values[i]);
            return n;
        }
        public override Type GetFieldType(int ordinal) => asInt[ordinal] ? typeof(int) : asGuid[ordinal] ? typeof(Guid) : inner.GetFieldType(ordinal);
        public override int GetInt32(int ordinal) => asInt[ordinal] ? Convert.ToInt32(inner.GetValue(ordinal)) : inner.GetInt32(ordinal);
        public override DataTable GetSchemaTable()
        {
            var t = inner.GetSchemaTable();
            if (t != null && (asInt.Any(x => x) || asGuid.Any(x => x)))
                foreach (DataRow r in t.Rows)
                {
                    int o = Convert.ToInt32(r["ColumnOrdinal"]);
                    if (o < asInt.Length && asInt[o]) r["DataType"] = typeof(int);
                    if (o < asGuid.Length && asGuid[o]) r["DataType"] = typeof(Guid);
                }
            return t;
        }
        public override bool NextResult() { bool b = inner.NextResult(); Map(); return b; }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(inner.GetOrdinal(name));
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool Read() => inner.Read();
        public override void Close() => inner.Close();
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        /// <summary>
        /// For a CHAR(36) column holding '', Guid.Parse throws FormatException, though IsDBNull
        /// reports the value as null; SqlDataReader.GetGuid on a null throws SqlNullValueException.
        /// </summary>
        public override Guid GetGuid(int ordinal) => asGuid[ordinal] ? Guid.Parse(inner.GetString(ordinal)) : inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        /// <summary>
        /// Hands back the text even for columns read as Guid, where SqlDataReader.GetString on a
        /// uniqueidentifier column throws InvalidCastException.
        /// </summary>
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal) || asGuid[ordinal] && inner.GetString(ordinal).Length == 0;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this, closeReader: false);
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }
}
