/*
 * Builds a plug-in assembly at run time into a temporary application's bin/Plugins folder, then
 * checks that PlugInManager finds it and relays a request-submitted event. The plug-in appends
 * each event it receives to a log beside its own assembly, and the test reads that log to confirm
 * the event name, the application id and the XML describing the application, its company and the
 * user. The run happens inside InRequest with the temporary folder as the application path, which
 * is where the manager looks.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using AMSWebApplication;
using Microsoft.CSharp;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.PlugIns
{
    /// <summary>Plug-ins: PlugInManager loads an ISAMS plug-in from bin/Plugins and raises its events.</summary>
    [Collection("Database")]
    public class PlugInManagerTests
    {
        /// <summary>
        /// Each event is written as one line of "event|id|xml" to events.log, in the folder the
        /// plug-in assembly was loaded from.
        /// </summary>
        const string PluginSource = @"
using System.IO;
public class RecordingPlugin : ISAMS.IPlugin
{
    static void Log(string evt, string id, string xml) { File.AppendAllText(Path.Combine(Path.GetDirectoryName(typeof(RecordingPlugin).Assembly.Location), ""events.log""), evt + ""|"" + id + ""|"" + xml + ""\n""); }
    public void AppBinariesSubmitted(string id, string xml) { Log(""BinariesSubmitted"", id, xml); }
    public void AppRequestSubmitted(string id, string xml) { Log(""RequestSubmitted"", id, xml); }
    public void AppWorkflowStepComplete(string id, string xml) { Log(""StepComplete"", id, xml); }
    public void AppMetaDataChanged(string id, string xml) { Log(""MetaDataChanged"", id, xml); }
    public void AppRepackageApproved(string id, string xml) { Log(""RepackageApproved"", id, xml); }
}";
        public PlugInManagerTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void I15_PlugInManager_LoadsPluginFromBinPluginsAndRaisesEvent()
        {
            // The trailing separator matters because EnterRequest stores this string as the
            // application path.
            string app = Path.Combine(Path.GetTempPath(), "wfm-app-" + Guid.NewGuid().ToString("N").Substring(0, 8)) + Path.DirectorySeparatorChar;
            string plugins = Path.Combine(app, "bin", "Plugins");
            Directory.CreateDirectory(plugins);
            // The plug-in references only System.dll and the assembly that defines ISAMS.IPlugin,
            // and is written straight into bin/Plugins.
            var options = new CompilerParameters(new[] { "System.dll", typeof(ISAMS.IPlugin).Assembly.Location }, Path.Combine(plugins, "RecordingPlugin.dll"));
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, PluginSource);
            Assert.False(built.Errors.HasErrors, built.Errors.Count > 0 ? built.Errors[0].ToString() : "");

            string appId = Guid.NewGuid().ToString();
            // The company id is the same as TestHost.SystemCompanyID, so the event XML is expected
            // to carry that company's name.
            Exec("INSERT INTO ams_application (ApplicationID, CompanyID, ApplicationSName, ApplicationLName) VALUES ('" + appId +
                "', '00000000-0000-0000-0000-000000000001', 'ACRO11', 'Acrobat Reader 11')");

            InRequest(() =>
            {
                // A fresh manager (the Instance singleton loads once per process, maybe before this test).
                var manager = (PlugInManager)Activator.CreateInstance(typeof(PlugInManager), true);
                // Only the one compiled plug-in type should be found in the folder.
                Assert.Equal(1, manager.TypeCount);

                manager.RunAppRequestSubmitted(appId, "ACRO11", "admin");

                // The log exists only if the manager loaded the plug-in and called it
                // synchronously within this request.
                string log = File.ReadAllText(Path.Combine(plugins, "events.log"));
                Assert.StartsWith("RequestSubmitted|" + appId + "|<ApplicationInfo>", log);
                Assert.Contains("<CompanyName>AMS_SYSTEM</CompanyName>", log);
                Assert.Contains("<AppLName>Acrobat Reader 11</AppLName>", log);
                Assert.Contains("<UserName>admin</UserName>", log);
            }, app);
        }
    }
}
