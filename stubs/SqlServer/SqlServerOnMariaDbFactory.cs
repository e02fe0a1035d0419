// Stands in for SQL Server's ADO.NET provider (System.Data.SqlClient): provider invariant name "WFM.SqlServerOnMariaDB".
// Its connections and commands rewrite the T-SQL that WFM sends into MariaDB's dialect (TSqlRewriter) and hand on to MySqlConnector.
using System.Data.Common;

namespace WFM.Stubs.SqlServer
{
    public sealed class SqlServerOnMariaDbFactory : DbProviderFactory
    {
        public static readonly SqlServerOnMariaDbFactory Instance = new SqlServerOnMariaDbFactory();

        public override DbConnection CreateConnection() => new SqlServerOnMariaDbConnection();
        public override DbCommand CreateCommand() => new SqlServerOnMariaDbCommand();
        public override DbParameter CreateParameter() => new SqlServerOnMariaDbParameter();
        public override DbDataAdapter CreateDataAdapter() => new SqlServerOnMariaDbDataAdapter();
    }

    public sealed class SqlServerOnMariaDbDataAdapter : DbDataAdapter
    {
    }
}
