using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace WFM.Tests.Infrastructure
{
    [CollectionDefinition("Directory")]
    public class DirectoryCollection : ICollectionFixture<DirectoryFixture> { }

    /// <summary>A throwaway slapd (ldap/slapd.sh, Active Directory's stand-in) on a free port with ldap/directory.ldif loaded.</summary>
    public sealed class DirectoryFixture : IDisposable
    {
        public const string BaseDN = "dc=wfm,dc=local";
        public const string AdminDN = "cn=ldapadmin,ou=Users,dc=wfm,dc=local";
        public const string Password = "Passw0rd!";
        public int Port { get; }
        readonly string dir, script;

        public DirectoryFixture()
        {
            script = Path.Combine(DatabaseFixture.RepoRoot(), "ldap", "slapd.sh");
            dir = Path.Combine(Path.GetTempPath(), "wfm-slapd-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Port = FreePort();
            Run("start \"" + dir + "\" " + Port);
        }

        public void Dispose()
        {
            try { Run("stop \"" + dir + "\""); Directory.Delete(dir, true); } catch (Exception) { }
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
