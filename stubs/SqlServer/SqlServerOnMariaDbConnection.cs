// Stands in for System.Data.SqlClient.SqlConnection: a connection to the MariaDB that stands in for WFM's SQL Server database.
// The connection string is MySqlConnector's; user variables (@x of rewritten T-SQL batches) are allowed.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace WFM.Stubs.SqlServer
{
    public sealed class SqlServerOnMariaDbConnection : DbConnection
    {
        string connectionString = "";
        internal readonly MySqlConnection Inner = new MySqlConnection();

        public SqlServerOnMariaDbConnection() { }
        public SqlServerOnMariaDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                connectionString = value ?? "";
                var b = new MySqlConnectionStringBuilder(connectionString) { AllowUserVariables = true, IgnoreCommandTransaction = true, ConvertZeroDateTime = true };
                Inner.ConnectionString = b.ConnectionString;
            }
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
