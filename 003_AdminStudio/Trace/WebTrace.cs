using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace AdminStudio.Trace
{
    /// <summary>
    /// The web application's trace log. appSettings: "TraceLevel" (Off, Error, Warning, Info, Verbose or 0..4,
    /// default Error) and "TraceLogFile" (path; relative paths are under the application folder;
    /// default App_Data/Logs/WFM.log).
    /// </summary>
    public class WebTrace : TraceLog
    {
        /// <summary>
        /// volatile so that a thread passing the unlocked check sees a fully constructed instance.
        /// </summary>
        private static volatile WebTrace s_instance;
        private static readonly object s_lock = new object();

        protected WebTrace(string strLogFile, TraceLevel level) : base(strLogFile, level) { }

        public static WebTrace Instance
        {
            get
            {
                if (s_instance == null)
                {
                    lock (s_lock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance while this one waited.
                        if (s_instance == null)
                            s_instance = new WebTrace(GetLogFilePath(), ReadTraceLevel(ConfigurationManager.AppSettings["TraceLevel"]));
                    }
                }
                return s_instance;
            }
        }

        private static string GetLogFilePath()
        {
            string strFile = ConfigurationManager.AppSettings["TraceLogFile"];
            if (string.IsNullOrEmpty(strFile))
                strFile = Path.Combine("App_Data", "Logs", "WFM.log");
            if (Path.IsPathRooted(strFile))
                return strFile;
            // the application's folder (a web application's domain has its root as base directory)
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile);
        }
    }
}
