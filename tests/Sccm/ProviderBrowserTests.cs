using System.IO;
using System.Runtime.CompilerServices;
using AdminStudio.ProviderBase;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Sccm
{
    /// <summary>SCCM distribution: ProviderBrowser reads the web application's provider .config files and hands out
    /// the SCCM provider's pages (the SCCM server itself, over WMI, needs Windows).</summary>
    [Collection("Database")]
    public class ProviderBrowserTests
    {
        public ProviderBrowserTests(DatabaseFixture db) { Use(db); }   // the web application's sessions hold its database

        [Fact]
        public void I14_ProviderBrowser_LoadsSccmProviderFromItsConfigFile()
        {
            // The web application root, with a trailing separator, is where ProviderBrowser looks
            // for its provider .config files.
            EnterRequest(Path.Combine(DatabaseFixture.RepoRoot(), "WFMWeb") + Path.DirectorySeparatorChar);
#pragma warning disable 618
            // AppendPrivatePath is obsolete, so warning 618 is switched off around it.
            System.AppDomain.CurrentDomain.AppendPrivatePath("bin"); // HttpRuntime.BinDirectory: <app>/bin, as when hosted
#pragma warning restore 618
            try
            {
                CheckProviders();
            }
            finally
            {
                // Leaving the request in finally keeps a failed assertion from passing the context
                // on to later tests.
                LeaveRequest();
            }
        }

        // Mono runs ProviderBrowser's static initialiser when it compiles a method that names it, so name it only
        // after the request context exists.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void CheckProviders()
        {
            ProviderInfo info = ProviderBrowser.Instance.GetProviderInfo(1);
            Assert.Equal("Microsoft System Center Configuration Manager", info.DisplayName);
            DistributionProvider sccm = ProviderBrowser.Instance.GetProviderObject(1);
            Assert.Equal("/ASDistribution/SMS/SMSMain.aspx", sccm.GetPackageCreationPage());
            Assert.Equal("/ASDistribution/SMS/SMSSettings.aspx", sccm.GetProviderSettingsPage());
            // Only provider 1 is configured, so any other number yields null.
            Assert.Null(ProviderBrowser.Instance.GetProviderInfo(2));
        }
    }
}
