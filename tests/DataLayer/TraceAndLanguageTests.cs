using System;
using System.Diagnostics;
using System.IO;
using AdminStudio.Data;
using AdminStudio.Globalization;
using AdminStudio.Trace;
using Xunit;

namespace WFM.Tests.DataLayer
{
    public class TraceAndLanguageTests
    {
        [Fact]
        public void TraceLevel_FiltersLinesBelowIt()
        {
            string file = Path.Combine(Path.GetTempPath(), "wfm-trace-" + Guid.NewGuid().ToString("N") + ".log");
            var log = new TraceLog(file, WebTrace.ReadTraceLevel("Warning"));
            log.LogError("e1");
            log.LogWarning("w1");
            log.LogInfo("i1");
            log.LogVerbose("v1");
            log.LogAlways("a1");
            string text = File.ReadAllText(file);
            File.Delete(file);
            Assert.Contains("e1", text);
            Assert.Contains("w1", text);
            Assert.Contains("a1", text);
            Assert.DoesNotContain("i1", text);
            Assert.DoesNotContain("v1", text);
            Assert.Equal(TraceLevel.Verbose, WebTrace.ReadTraceLevel("4"));
            Assert.Equal(TraceLevel.Error, WebTrace.ReadTraceLevel("bogus"));
        }

        [Fact]
        public void Language_LooksUpStringsAndTerms()
        {
            Assert.Equal("Work Phase", Language.GetString("WORK_PHASE"));
            Assert.Equal("Workflow Steps", Language.GetString("Workflow_Minor_Items", "en-US"));
            Assert.Equal("Application", Language.GetTerm("TERM_Application"));
            Assert.Equal("No_Such_Key", Language.GetString("No_Such_Key"));
        }
    }
}
