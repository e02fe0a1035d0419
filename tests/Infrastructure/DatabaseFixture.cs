/*
 * Starts a throwaway MariaDB through db/mariadb.sh, in a temp directory on a free port, and points
 * DefaultConnectionString at it for the "Database" collection. The running configuration is
 * read-only and can be swapped out by System.Web. So SetConnectionString installs Pinned as the
 * configuration system, unlocks the connection string objects by reflection and adds the provider
 * row to the factory tables. Stop runs from Dispose or at process exit.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace WFM.Tests.Infrastructure
{
    /// <summary>
    /// xUnit gives every class in the "Database" collection one shared DatabaseFixture, created
    /// before the first of them and disposed after the last.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }

    /// <summary>A throwaway MariaDB (db/mariadb.sh) on a free port, with WFM's schema and seed; DefaultConnectionString points at it.</summary>
    public sealed class DatabaseFixture : IDisposable
    {
        /// <summary>
        /// The invariant name that SetConnectionString registers and Open uses to find the factory.
        /// </summary>
        public const string ProviderName = "WFM.SqlServerOnMariaDB";
        public string ConnectionString { get; }
        readonly string dir, script;

        public DatabaseFixture()
        {
            script = Path.Combine(RepoRoot(), "db", "mariadb.sh");
            dir = Path.Combine(Path.GetTempPath(), "wfm-mariadb-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            int port = FreePort();
            Run("start \"" + dir + "\" " + port);
            // Stop may run twice, here and from Dispose; once the directory has been deleted, the
            // later call returns at once.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop(); // also when the runner ends without disposing
            ConnectionString = "Server=127.0.0.1;Port=" + port + ";Database=wfm;User ID=root;Pooling=true;Default Command Timeout=60";
            SetConnectionString("DefaultConnectionString", ConnectionString, ProviderName);
        }

        public DbConnection Open()
        {
            var c = DbProviderFactories.GetFactory(ProviderName).CreateConnection();
            c.ConnectionString = ConnectionString;
            c.Open();
            return c;
        }

        public void Dispose() => Stop();

        void Stop()
        {
            if (!Directory.Exists(dir)) return;
            // Pooled connections are cleared before the server is stopped.
            MySqlConnector.MySqlConnection.ClearAllPools();
            // Failures while stopping or deleting are ignored, so cleanup does not throw.
            try { Run("stop \"" + dir + "\""); Directory.Delete(dir, true); } catch (Exception) { }
        }

        /// <summary>The work tree: WFM_ROOT, else above the test binaries or above this source file (builds may sit outside the tree).</summary>
        public static string RepoRoot([CallerFilePath] string source = "")
        {
            var env = Environment.GetEnvironmentVariable("WFM_ROOT");
            if (!string.IsNullOrEmpty(env)) return env;
            // The base directory is tried before the source file's directory, and each walk climbs
            // up to the file system root.
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(source) })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "db", "mariadb.sh"))) return d.FullName;
            throw new InvalidOperationException("db/mariadb.sh not found (set WFM_ROOT)");
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        void Run(string args)
        {
            var psi = new ProcessStartInfo("bash", "\"" + script + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                // Both outputs are read to the end before waiting, and they go into the exception
                // text when the exit code is not zero.
                string err = p.StandardError.ReadToEnd(), outp = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("db/mariadb.sh " + args + " failed: " + outp + err);
            }
        }

        /// <summary>Sets a connection string of the running configuration in memory (the config file stays as it is) and
        /// registers the provider. Both are pinned: Mono's System.Web reads the configuration of whichever application path
        /// the current request has (tests fake several), where neither would be found.</summary>
        public static void SetConnectionString(string name, string connectionString, string providerName)
        {
            // Later calls get the same wrapper back, so every call edits the one set of pinned
            // sections.
            var pinned = Pinned.Install();
            var all = pinned.ConnectionStrings.ConnectionStrings;
            // Sections read from file are read-only, so the section, the collection and the
            // element are each unlocked before they are changed.
            Writable(pinned.ConnectionStrings);
            Writable(all);
            var cs = all[name];
            // An existing entry of that name is updated in place; otherwise a new entry is added.
            if (cs == null) all.Add(cs = new ConnectionStringSettings(name, connectionString, providerName));
            Writable(cs);
            cs.ConnectionString = connectionString;
            cs.ProviderName = providerName;
            var aqn = typeof(WFM.Stubs.SqlServer.SqlServerOnMariaDbFactory).AssemblyQualifiedName;
            var tables = new System.Collections.Generic.List<DataTable>();
            if (pinned.Data?.Tables["DbProviderFactories"] is DataTable dt) tables.Add(dt);
            // DbProviderFactories keeps the provider table it built in a private static field. The
            // row goes into that cached copy as well as the pinned system.data section, so it is
            // found whichever table GetFactory reads.
            foreach (var f in typeof(DbProviderFactories).GetFields(BindingFlags.Static | BindingFlags.NonPublic)) // the table it read once
                if (f.GetValue(null) is DataTable cached) tables.Add(cached);
            foreach (var t in tables)
                if (t.Select("InvariantName = '" + providerName + "'").Length == 0)
                    t.Rows.Add("SQL Server on MariaDB", "SQL Server stand-in", providerName, aqn);
            // Looking the provider up here makes a failed registration throw at once rather than
            // at the first Open.
            DbProviderFactories.GetFactory(providerName);
        }

        /// <summary>The running configuration with its connection strings and data providers held fixed.</summary>
        sealed class Pinned : System.Configuration.Internal.IInternalConfigSystem
        {
            readonly System.Configuration.Internal.IInternalConfigSystem inner;
            public readonly ConnectionStringsSection ConnectionStrings;
            public readonly DataSet Data;

            Pinned(System.Configuration.Internal.IInternalConfigSystem inner)
            {
                this.inner = inner;
                ConnectionStrings = (ConnectionStringsSection)inner.GetSection("connectionStrings");
                Data = inner.GetSection("system.data") as DataSet;
            }

            public static Pinned Install()
            {
                // Mono's System.Web swaps in the web configuration the first time HttpRuntime is touched: have it done first
                var appPath = System.Web.HttpRuntime.AppDomainAppPath;
                // Either of two private field names is tried for the current configuration system.
                var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic)
                    ?? typeof(ConfigurationManager).GetField("s_configSystem", BindingFlags.Static | BindingFlags.NonPublic);
                var current = (System.Configuration.Internal.IInternalConfigSystem)field.GetValue(null);
                // Installing twice keeps the first wrapper instead of wrapping it again.
                if (current is Pinned p) return p;
                p = new Pinned(current);
                field.SetValue(null, p);
                return p;
            }

            /// <summary>
            /// system.data falls through to the inner system when it had no such section, and every
            /// other key always does.
            /// </summary>
            public object GetSection(string configKey) =>
                configKey == "connectionStrings" ? ConnectionStrings : configKey == "system.data" && Data != null ? Data : inner.GetSection(configKey);
            public void RefreshConfig(string sectionName) => inner.RefreshConfig(sectionName);
            public bool SupportsUserConfig => inner.SupportsUserConfig;
        }

        static void Writable(object element)
        {
            // Every type up the hierarchy is searched for private bool fields with these names,
            // and any that are found are cleared.
            for (var t = element.GetType(); t != null; t = t.BaseType)
                foreach (var f in new[] { "_bReadOnly", "readOnly", "_readOnly" })
                {
                    var fi = t.GetField(f, BindingFlags.Instance | BindingFlags.NonPublic);
                    if (fi != null && fi.FieldType == typeof(bool)) fi.SetValue(element, false);
                }
        }
    }
}
