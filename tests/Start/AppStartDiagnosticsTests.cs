/*
 * Runs the start-up checks once: the database check reports the release year, while the licence
 * check fails the overall result.
 */
using AdminStudio.Web;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.Start
{
    /// <summary>Start-up checks: the database answers with its release year, the licence check refuses.</summary>
    [Collection("Database")]
    public class AppStartDiagnosticsTests
    {
        public AppStartDiagnosticsTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void S1_DoChecks_DatabasePassesLicenceRefuses()
        {
            string results = null, releaseYear = null;
            // DoChecks returns the overall result and fills the report text and the release year
            // through ref; the year is set even when the result is false.
            bool ok = AppStartDignostics.Instance.DoChecks(ref results, ref releaseYear);
            Assert.Equal("2023", releaseYear);
            Assert.False(ok);
            Assert.Contains("Invalid License!!!", results);
        }
    }
}
