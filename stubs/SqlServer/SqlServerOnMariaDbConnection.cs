// Stands in for System.Data.SqlClient.SqlConnection: a connection to the MariaDB that stands in for WFM's SQL Server database.
// The connection string is MySqlConnector's (or SQL Server's, Data Source=host,port;Initial Catalog=db); user variables (@x of rewritten T-SQL batches) are allowed.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace WFM.Stubs.SqlServer
{
    public sealed class SqlServerOnMariaDbConnection : DbConnection
    {
        string connectionString = "";
        internal readonly MySqlConnection Inner = new MySqlConnection();

        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                connectionString = value ?? "";
                // NoBackslashEscapes: the server runs NO_BACKSLASH_ESCAPES (T-SQL's literals), so parameters must keep their backslashes
                var b = new MySqlConnectionStringBuilder(FromSqlServerForm(connectionString)) { AllowUserVariables = true, IgnoreCommandTransaction = true, ConvertZeroDateTime = true, NoBackslashEscapes = true, GuidFormat = MySqlGuidFormat.None }; // CHAR(36) read as text: the data reader gives Guids
                Inner.ConnectionString = b.ConnectionString;
            }
        }
        /// <summary>SQL Server's own form (Data Source=host,port; Initial Catalog=db) is taken too: the form SqlConnection also parses.</summary>
        static string FromSqlServerForm(string cs)
        {
            var g = new DbConnectionStringBuilder { ConnectionString = cs };
            if (!g.ContainsKey("Initial Catalog") && !(g.TryGetValue("Data Source", out object ds) && ds.ToString().Contains(","))) return cs;
            var m = new DbConnectionStringBuilder();
            foreach (string key in g.Keys)
            {
                string v = g[key].ToString();
                if (key.Equals("Data Source", System.StringComparison.OrdinalIgnoreCase) && v.Contains(","))
                { m["Server"] = v.Substring(0, v.IndexOf(',')).Replace("tcp:", ""); m["Port"] = v.Substring(v.IndexOf(',') + 1); }
                else m[key.Equals("Initial Catalog", System.StringComparison.OrdinalIgnoreCase) ? "Database" : key] = v;
            }
            return m.ConnectionString;
        }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override int ConnectionTimeout => Inner.ConnectionTimeout;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        protected override DbProviderFactory DbProviderFactory => SqlServerOnMariaDbFactory.Instance;
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new SqlServerOnMariaDbTransaction(this, Inner.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel));
        protected override DbCommand CreateDbCommand() => new SqlServerOnMariaDbCommand { Connection = this };
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class SqlServerOnMariaDbTransaction : DbTransaction
    {
        readonly SqlServerOnMariaDbConnection connection;
        internal readonly MySqlTransaction Inner;
        internal SqlServerOnMariaDbTransaction(SqlServerOnMariaDbConnection c, MySqlTransaction t) { connection = c; Inner = t; }
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }
}
