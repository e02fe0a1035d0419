// Stands in for System.Data.SqlClient.SqlCommand/SqlParameter: rewrites the T-SQL command text (TSqlRewriter),
// turns stored procedure calls into CALL name(...) with the parameters in order, and runs it on MySqlConnector.
// Parameters of any ADO.NET provider (e.g. SqlParameter made by the calling code) are accepted by name (@Name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySqlConnector;

namespace WFM.Stubs.SqlServer
{
    public sealed class SqlServerOnMariaDbCommand : DbCommand
    {
        readonly SqlServerOnMariaDbParameterCollection parameters = new SqlServerOnMariaDbParameterCollection();
        SqlServerOnMariaDbConnection connection;
        SqlServerOnMariaDbTransaction transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => connection; set => connection = (SqlServerOnMariaDbConnection)value; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get => transaction; set => transaction = (SqlServerOnMariaDbTransaction)value; }
        /// <summary>
        /// Does nothing here, while SqlCommand.Cancel tries to stop a command that is running on
        /// the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlServerOnMariaDbParameter();

        /// <summary>The MariaDB SQL this command sends.</summary>
        string MariaDbText
        {
            get
            {
                if (CommandType != CommandType.StoredProcedure) return TSqlRewriter.Rewrite(CommandText);
                string name = CommandText.Trim().Replace("[", "").Replace("]", "");
                if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
                return "CALL " + name + "(" + string.Join(", ", parameters.Items.Where(p => p.Direction != ParameterDirection.ReturnValue).Select((p, i) => "@" + Name(p, i))) + ")";
            }
        }

        static string Name(DbParameter p, int i) => string.IsNullOrEmpty(p.ParameterName) ? "p__" + i : p.ParameterName.TrimStart('@', '?', ':');

        MySqlCommand Build()
        {
            if (connection == null) throw new InvalidOperationException("Connection property has not been initialized.");
            string text = MariaDbText;
            if (text.Contains("/*cols:")) text = TSqlRewriter.ResolveColumnLists(text, Columns);
            if (text.Contains("/*blank:")) text = TSqlRewriter.ResolveBlanks(text, (t, col) => numericCache.GetOrAdd(connection.Inner.Database + "." + t + "." + col, k =>
            {
                using (var q = new MySqlCommand("SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND LOWER(TABLE_NAME) = LOWER(@t) AND LOWER(COLUMN_NAME) = LOWER(@c) AND DATA_TYPE IN ('tinyint','smallint','mediumint','int','bigint','decimal','float','double','bit')", connection.Inner, transaction?.Inner))
                { q.Parameters.AddWithValue("@t", t); q.Parameters.AddWithValue("@c", col); return Convert.ToInt64(q.ExecuteScalar()) > 0; }
            }));
            var c = new MySqlCommand(text, connection.Inner, transaction?.Inner) { CommandTimeout = CommandTimeout };
            int i = 0;
            foreach (var p in parameters.Items)
            {
                var v = p.Value ?? DBNull.Value;
                // Every parameter goes to MariaDB as input, output and return-value ones included,
                // and no value is written back into them after the call, unlike SqlCommand, which
                // fills Output, InputOutput and ReturnValue parameters.
                var mp = new MySqlParameter("@" + Name(p, i++), v is Enum ? Convert.ToInt32(v) : v) { Direction = ParameterDirection.Input };
                c.Parameters.Add(mp);
            }
            return c;
        }

        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> numericCache = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, IList<string>> columnCache = new System.Collections.Concurrent.ConcurrentDictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);

        // the table's columns in order, less the AUTO_INCREMENT (identity) one
        IList<string> Columns(string table) => columnCache.GetOrAdd(connection.Inner.Database + "." + table, k =>
        {
            var list = new List<string>();
            using (var q = new MySqlCommand("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t AND EXTRA NOT LIKE '%auto_increment%' ORDER BY ORDINAL_POSITION", connection.Inner, transaction?.Inner))
            {
                q.Parameters.AddWithValue("@t", table);
                using (var r = q.ExecuteReader()) while (r.Read()) list.Add(r.GetString(0));
            }
            return list;
        });

        public override int ExecuteNonQuery() { using (var c = Build()) return c.ExecuteNonQuery(); }
        public override object ExecuteScalar()
        {
            using (var r = ExecuteDbDataReader(CommandBehavior.Default))
                do { if (r.FieldCount > 0) return r.Read() ? r.GetValue(0) : null; } while (r.NextResult());
            return null;
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqlServerOnMariaDbDataReader(Build().ExecuteReader(behavior));
    }

    public sealed class SqlServerOnMariaDbParameter : DbParameter
    {
        public SqlServerOnMariaDbParameter() { }
        public SqlServerOnMariaDbParameter(string name, object value) { ParameterName = name; Value = value; }
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        /// <summary>
        /// Resets to String in this stub, whereas SqlParameter goes back to inferring the type from
        /// Value; here setting Value never changes DbType either.
        /// </summary>
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class SqlServerOnMariaDbParameterCollection : DbParameterCollection
    {
        internal readonly List<DbParameter> Items = new List<DbParameter>();

        static DbParameter Of(object value)
        {
            if (value is DbParameter p) return p;
            // A parameter of another provider is copied, so later changes to the caller's object
            // don't reach this command; SqlParameterCollection.Add throws InvalidCastException for
            // anything but a SqlParameter.
            if (value is IDataParameter d) return new SqlServerOnMariaDbParameter(d.ParameterName, d.Value) { Direction = d.Direction, DbType = d.DbType };
            throw new ArgumentException("Not a parameter: " + value);
        }
        int Find(string name) => Items.FindIndex(p => string.Equals((p.ParameterName ?? "").TrimStart('@'), (name ?? "").TrimStart('@'), StringComparison.OrdinalIgnoreCase));

        public override int Count => Items.Count;
        public override object SyncRoot => Items;
        public override int Add(object value) { Items.Add(Of(value)); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => Items.Clear();
        public override bool Contains(object value) => value is DbParameter p && Items.Contains(p);
        public override bool Contains(string value) => Find(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => Items.GetEnumerator();
        public override int IndexOf(object value) => value is DbParameter p ? Items.IndexOf(p) : -1;
        public override int IndexOf(string parameterName) => Find(parameterName);
        public override void Insert(int index, object value) => Items.Insert(index, Of(value));
        public override void Remove(object value) { if (value is DbParameter p) Items.Remove(p); }
        public override void RemoveAt(int index) => Items.RemoveAt(index);
        public override void RemoveAt(string parameterName) { int i = Find(parameterName); if (i >= 0) Items.RemoveAt(i); }
        protected override DbParameter GetParameter(int index) => Items[index];
        /// <summary>
        /// An unknown name gives index -1 and so ArgumentOutOfRangeException from the list, where
        /// SqlParameterCollection throws IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName) => Items[Find(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => Items[index] = value;
        /// <summary>
        /// An unknown name adds the parameter here, where SqlParameterCollection throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected override void SetParameter(string parameterName, DbParameter value) { int i = Find(parameterName); if (i >= 0) Items[i] = value; else Items.Add(value); }
    }
}
