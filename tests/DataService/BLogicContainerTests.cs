/*
 * Resolves the service layer the way a request would and checks that each ILogicService property
 * of IBLogic holds a Castle proxy. It then redirects the trace log to a temporary file to see one
 * call through a proxy logged as executing and then completed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AdminStudio.Trace;
using Castle.DynamicProxy;
using WFM.DataService;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.DataService
{
    /// <summary>The service layer as the start joins it: IBLogic from the container WFMWeb.ContainerConfig builds from ServiceResolver.</summary>
    [Collection("Database")]
    public class BLogicContainerTests
    {
        public BLogicContainerTests(DatabaseFixture db) { Use(db); }

        [Fact]
        public void S3_EveryServiceResolvesAndItsCallsPassTheLoggingInterceptor()
        {
            IBLogic logic = NewRequest();
            Assert.IsType<BLogicImpl>(logic);
            // Only properties whose type derives from ILogicService are checked; each must
            // resolve, be a proxy and still implement that property's type.
            foreach (PropertyInfo p in typeof(IBLogic).GetProperties().Where(p => typeof(ILogicService).IsAssignableFrom(p.PropertyType)))
            {
                object service = p.GetValue(logic);
                Assert.True(service != null, p.Name + " did not resolve");
                Assert.True(ProxyUtil.IsProxy(service), p.Name + " is not intercepted");
                Assert.IsAssignableFrom(p.PropertyType, service);
            }

            TraceLog trace = WebTrace.Instance;
            // The log file's name sits in a private field, so reflection swaps it for a temporary
            // path; the trace level is raised to Info for the duration.
            FieldInfo logFile = typeof(TraceLog).GetField("m_strLogName", BindingFlags.NonPublic | BindingFlags.Instance);
            object oldFile = logFile.GetValue(trace);
            string log = Path.Combine(Path.GetTempPath(), "wfm-s3-" + Guid.NewGuid().ToString("N") + ".log");
            var oldLevel = trace.TraceLevel;
            logFile.SetValue(trace, log);
            trace.TraceLevel = System.Diagnostics.TraceLevel.Info;
            try
            {
                Assert.Equal(typeof(ICompanyService), logic.CompanyServices.ServiceType);
                string text = File.ReadAllText(log);
                Assert.Contains("Method :CompanyService.get_ServiceType", text);
                // The interceptor's "Executing" message must come before its "Completed" message
                // in the log text.
                int executing = text.IndexOf("Message : Executing"), completed = text.IndexOf("Message : Completed");
                Assert.True(executing >= 0 && completed > executing, text);
            }
            finally
            {
                // The finally puts back the old file and level even when an assertion above fails,
                // so later tests log as before.
                logFile.SetValue(trace, oldFile);
                trace.TraceLevel = oldLevel;
                File.Delete(log);
            }
        }
    }
}
