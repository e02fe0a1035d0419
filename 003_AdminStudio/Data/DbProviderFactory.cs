using System;
using System.Configuration;
using System.Data.Common;
using AdminStudio.Trace;

namespace AdminStudio.Data
{
    /// <summary>
    /// Makes DBProviders over the ADO.NET provider named by a connection string's providerName
    /// (connection string "DefaultConnectionString" unless one is given).
    /// </summary>
    public static class DbProviderFactory
    {
        public const string DefaultConnectionStringName = "DefaultConnectionString";

        public static DBProvider Create(TraceLog trace)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[DefaultConnectionStringName];
            if (settings == null)
                throw new ConfigurationErrorsException("The connection string '" + DefaultConnectionStringName + "' is not configured.");
            return Create(settings.ConnectionString, settings.ProviderName, trace);
        }

        public static DBProvider Create(string connectionString, string providerName, TraceLog trace)
        {
            // A connection string with no providerName is taken as SQL Server's client.
            if (string.IsNullOrEmpty(providerName))
                providerName = "System.Data.SqlClient";
            // Code that names SQL Server's own client (AesSession) gets the provider DefaultConnectionString is
            // configured with: SQL Server's stand-in here (a config file can't re-register System.Data.SqlClient).
            ConnectionStringSettings configured = ConfigurationManager.ConnectionStrings[DefaultConnectionStringName];
            // Only that one name is replaced, and only when DefaultConnectionString names a
            // provider. Any other name is used as given.
            if (providerName == "System.Data.SqlClient" && configured != null && !string.IsNullOrEmpty(configured.ProviderName))
                providerName = configured.ProviderName;
            // GetFactory throws ArgumentException when no provider is registered under the name.
            System.Data.Common.DbProviderFactory factory = DbProviderFactories.GetFactory(providerName);
            return new DBProvider(factory, connectionString, providerName, trace);
        }
    }
}
