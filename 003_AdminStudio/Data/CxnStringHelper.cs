using System;
using System.Data.Common;

namespace AdminStudio.Data
{
    /// <summary>Builds the connection string of an external SQL Server or Oracle database.</summary>
    public class CxnStringHelper
    {
        private readonly DbConnectionStringBuilder m_oBuilder = new DbConnectionStringBuilder();

        /// <summary>SQL Server; strAuthType "1" signs in with user and password, anything else with Windows.</summary>
        public void InitSqlServer(string strServer, string strDatabase, string strUser, string strPassword, string strAuthType)
        {
            // Clearing first keeps keys from an earlier Init call out of the new string.
            m_oBuilder.Clear();
            m_oBuilder["Data Source"] = strServer;
            m_oBuilder["Initial Catalog"] = strDatabase;
            SetCredentials(strUser, strPassword, strAuthType);
        }

        /// <summary>Oracle: strService is the TNS service; strSchema names the schema to work in.</summary>
        public void InitOracle(string strService, string strUser, string strSchema, string strPassword, string strAuthType)
        {
            m_oBuilder.Clear();
            m_oBuilder["Data Source"] = strService;
            SetCredentials(strUser, strPassword, strAuthType);
        }

        private void SetCredentials(string strUser, string strPassword, string strAuthType)
        {
            // Only the exact string "1" selects user and password. Null, empty or any other value
            // falls back to integrated security.
            if (strAuthType == "1")
            {
                // A null user or password is written as an empty value rather than being left out.
                m_oBuilder["User ID"] = strUser ?? string.Empty;
                m_oBuilder["Password"] = strPassword ?? string.Empty;
            }
            else
            {
                m_oBuilder["Integrated Security"] = "SSPI";
            }
        }

        /// <summary>The connection string for an ADO.NET provider (no "Provider=" part).</summary>
        public string ConnectionWithoutProvider()
        {
            // The builder quotes values that contain separators, so each value stays a single key.
            return m_oBuilder.ConnectionString;
        }
    }
}
