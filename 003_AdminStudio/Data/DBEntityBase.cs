using System;
using AdminStudio.Trace;

namespace AdminStudio.Data
{
    /// <summary>A data source (kind, connection string, trace) that hands out its DBProvider.</summary>
    public class DBEntityBase
    {
        public enum enDataSourceType
        {
            None = 0,
            SqlServer = 1,
            Oracle = 2
        }

        private readonly enDataSourceType m_eType;
        private readonly string m_strConnection;
        private readonly TraceLog m_oTrace;

        public DBEntityBase(enDataSourceType dsType, string strConnection, TraceLog trace)
        {
            m_eType = dsType;
            m_strConnection = strConnection;
            m_oTrace = trace;
        }

        public static bool IsValidDataSource(enDataSourceType dsType)
        {
            return dsType == enDataSourceType.SqlServer || dsType == enDataSourceType.Oracle;
        }

        /// <summary>The kind of data source an ADO.NET provider name stands for.</summary>
        public static enDataSourceType GetDataSourceType(string providerName)
        {
            // Any name containing "Oracle", in any case, means Oracle. Everything else, including
            // null and empty, is treated as SQL Server.
            if (!string.IsNullOrEmpty(providerName) && providerName.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0)
                return enDataSourceType.Oracle;
            return enDataSourceType.SqlServer;
        }

        /// <summary>
        /// A provider over this entity's connection string (a "Provider=" part is dropped), on the configured
        /// default provider when that serves this kind of data source.
        /// </summary>
        public DBProvider GetDBProvider()
        {
            // None, or any value outside the enum, gets no provider.
            if (!IsValidDataSource(m_eType))
                return null;
            // An empty connection string falls back to the factory's default configuration.
            if (string.IsNullOrEmpty(m_strConnection))
                return DbProviderFactory.Create(m_oTrace);
            var builder = new System.Data.Common.DbConnectionStringBuilder();
            builder.ConnectionString = m_strConnection;
            // "Provider" is an OLE DB key that the ADO.NET clients reject as unsupported, so it is
            // removed.
            builder.Remove("Provider");
            var settings = System.Configuration.ConfigurationManager.ConnectionStrings[DbProviderFactory.DefaultConnectionStringName];
            // The configured default provider is reused only when it serves the same kind of data
            // source; otherwise the built-in client is used. Example: an Oracle entity with a
            // SqlClient default gets "System.Data.OracleClient".
            string providerName = settings != null && GetDataSourceType(settings.ProviderName) == m_eType ? settings.ProviderName
                : (m_eType == enDataSourceType.Oracle ? "System.Data.OracleClient" : "System.Data.SqlClient");
            return DbProviderFactory.Create(builder.ConnectionString, providerName, m_oTrace);
        }
    }
}
