using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using WFM.Data.ViewModels;
using WFM.DataService;
using Xunit;

namespace WFM.Tests.Infrastructure
{
    /// <summary>
    /// Classes in the "Directory" collection share one fixture instance.
    /// </summary>
    [CollectionDefinition("Directory")]
    public class DirectoryCollection : ICollectionFixture<DirectoryFixture> { }

    /// <summary>A throwaway slapd (ldap/slapd.sh, Active Directory's stand-in) on a free port with ldap/directory.ldif loaded.
    /// One per run, shared by every class that takes it: the directory services the tests save stay in the database for the
    /// whole run and are all searched (e.g. by the people search), so their server must live as long as the database.</summary>
    public sealed class DirectoryFixture : IDisposable
    {
        public const string BaseDN = "DC=wfm,DC=local";
        public const string AdminDN = "CN=ldapadmin,OU=Users,DC=wfm,DC=local";
        public const string Password = "Passw0rd!";
        public int Port { get; }
        /// <summary>
        /// The server is held in statics, not per instance, so fixtures built for other collections
        /// reuse the one server. The lock keeps two constructors from both starting one.
        /// </summary>
        static readonly object gate = new object();
        static string s_dir;
        static int s_port;

        public DirectoryFixture()
        {
            lock (gate)
            {
                // The server is started once per process. Later instances only copy the port.
                if (s_dir == null)
                {
                    string dir = Path.Combine(Path.GetTempPath(), "wfm-slapd-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                    int port = FreePort();
                    Run("start \"" + dir + "\" " + port);
                    // The statics are set only after a successful start, so a failed start is
                    // retried by the next instance.
                    s_dir = dir;
                    s_port = port;
                    // the test host may end without running ProcessExit: a detached watcher stops slapd once this process is gone
                    string script = Path.Combine(DatabaseFixture.RepoRoot(), "ldap", "slapd.sh");
                    // setsid puts the watcher in its own session so it outlives this process. kill
                    // -0 checks every 2 seconds; once the process is gone, the watcher stops slapd
                    // and deletes its directory.
                    Process.Start(new ProcessStartInfo("setsid", "sh -c \"while kill -0 " + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 2; done; sh '"
                        + script + "' stop '" + dir + "'; rm -rf '" + dir + "'\"") { UseShellExecute = false }).Dispose();
                }
                Port = s_port;
            }
        }

        /// <summary>The "new directory service" form (Active Directory defaults for classes and attributes), filled in for this directory.</summary>
        public DirectoryServiceEdit NewDirectoryService(string name, string password = Password)
        {
            // A null id gives the add form with its defaults.
            DirectoryServiceEdit ds = TestHost.Service(l => l.DirectoryService).DirectoryServiceEdit(null);
            ds.DirectoryServiceName = name;
            ds.HostName = "127.0.0.1";
            ds.HostPort = Port;
            ds.BaseDN = BaseDN;
            ds.DomainName = "wfm.local";
            ds.AdminUserName = AdminDN;
            ds.AdminPassword = password;
            return ds;
        }

        /// <summary>Saves the form through the settings page's service; returns the directory service's id.</summary>
        public string SaveDirectoryService(string name)
        {
            DirectoryServiceEdit ds = NewDirectoryService(name);
            IActiveDirectoryService svc = TestHost.Service(l => l.DirectoryService);
            Assert.True(svc.Save(ds), svc.GetLastError());
            // The service is found by name, so the name must be used by exactly one directory
            // service in the run; Single throws otherwise.
            return TestHost.Service(l => l.DirectoryService).GetDirectoryServices().Single(d => d.DirectoryServiceName == name).DirectoryServiceID.ToString();
        }

        /// <summary>Kept running for the next class; stopped once the test process is gone (stopping it earlier would break the open LDAP connections).</summary>
        public void Dispose() { }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static void Run(string args)
        {
            string script = Path.Combine(DatabaseFixture.RepoRoot(), "ldap", "slapd.sh");
            var psi = new ProcessStartInfo("sh", "\"" + script + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd(), outp = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("ldap/slapd.sh " + args + " failed: " + outp + err);
            }
        }
    }
}
