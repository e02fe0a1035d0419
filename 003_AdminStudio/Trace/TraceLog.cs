using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace AdminStudio.Trace
{
    /// <summary>
    /// Writes trace lines to a log file; a line is written when its level is at or below TraceLevel
    /// (LogAlways lines are always written). A file grown past m_nMaxSizeinMB is moved aside to *.bak
    /// and a new one begun with a header.
    /// </summary>
    [Serializable]
    public class TraceLog
    {
        /// <summary>
        /// Static, so every TraceLog instance shares this one lock, and writes to different log
        /// files also wait on each other.
        /// </summary>
        private static readonly object s_lock = new object();
        protected string m_strLogName;
        /// <summary>
        /// The limit is in megabytes. At 10 a file is moved aside once it reaches 10 * 1024 * 1024
        /// = 10,485,760 bytes.
        /// </summary>
        protected long m_nMaxSizeinMB = 10;

        /// <summary>A log whose level comes from the "TraceLevel" appSetting; the derived class names the file.</summary>
        protected TraceLog()
        {
            TraceLevel = ReadTraceLevel(ConfigurationManager.AppSettings["TraceLevel"]);
        }

        public TraceLog(string strLogFile, TraceLevel level)
        {
            m_strLogName = strLogFile;
            TraceLevel = level;
        }

        public TraceLevel TraceLevel { get; set; }

        /// <summary>Reads a trace level from its setting text (Off, Error, Warning, Info, Verbose or 0..4); Error when absent or unknown.</summary>
        public static TraceLevel ReadTraceLevel(string setting)
        {
            TraceLevel level;
            // Enum.TryParse accepts any integer text, so IsDefined is what limits numbers to 0..4.
            // For example, "7" falls back to Error.
            if (!string.IsNullOrEmpty(setting) && Enum.TryParse(setting.Trim(), true, out level) && Enum.IsDefined(typeof(TraceLevel), level))
                return level;
            return TraceLevel.Error;
        }

        public virtual void LogError(string message) { Write(TraceLevel.Error, "ERROR", message); }
        public virtual void LogError(Exception ex) { Write(TraceLevel.Error, "ERROR", Convert.ToString(ex)); }
        public virtual void LogError(string message, Exception ex) { Write(TraceLevel.Error, "ERROR", message + " " + ex); }
        public virtual void LogWarning(string message) { Write(TraceLevel.Warning, "WARNING", message); }
        public virtual void LogInfo(string message) { Write(TraceLevel.Info, "INFO", message); }
        public virtual void LogVerbose(string message) { Write(TraceLevel.Verbose, "VERBOSE", message); }
        /// <summary>
        /// Off is the lowest level and IsEnabled always passes it, so these lines are written even
        /// when TraceLevel is Off.
        /// </summary>
        public virtual void LogAlways(string message) { Write(TraceLevel.Off, "ALWAYS", message); }

        /// <summary>True when a line of the given level is written.</summary>
        public bool IsEnabled(TraceLevel level)
        {
            // TraceLevel runs Off=0, Error=1, Warning=2, Info=3, Verbose=4. At Warning, Error and
            // Warning lines pass and Info and Verbose lines do not.
            return level == TraceLevel.Off || level <= TraceLevel;
        }

        /// <summary>The lines that begin a log file: time, machine, process and application.</summary>
        protected string GetBaseHeaderInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Log started: {0:yyyy-MM-dd HH:mm:ss}\r\n", DateTime.Now);
            sb.AppendFormat("Machine: {0}\r\n", Environment.MachineName);
            sb.AppendFormat("Process: {0} ({1})\r\n", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id);
            sb.AppendFormat("Application: {0}\r\n", AppDomain.CurrentDomain.FriendlyName);
            sb.AppendFormat("Version: {0}\r\n", Assembly.GetExecutingAssembly().GetName().Version);
            sb.AppendFormat("Trace level: {0}\r\n", TraceLevel);
            return sb.ToString();
        }

        /// <summary>Moves a log file grown past m_nMaxSizeinMB aside (*.bak); true when a new file begins.</summary>
        protected bool CheckFileSizeandCreateNewFile()
        {
            if (string.IsNullOrEmpty(m_strLogName)) return false;
            var file = new FileInfo(m_strLogName);
            // The product is computed as long because m_nMaxSizeinMB is long, so large limits do
            // not overflow int.
            if (!file.Exists || file.Length < m_nMaxSizeinMB * 1024 * 1024) return false;
            string backup = Path.ChangeExtension(m_strLogName, ".bak");
            // FileInfo.MoveTo throws when the target exists, so the old backup is deleted first.
            // Only one backup is ever kept.
            if (File.Exists(backup)) File.Delete(backup);
            file.MoveTo(backup);
            return true;
        }

        private void Write(TraceLevel level, string strLevelName, string message)
        {
            if (!IsEnabled(level) || string.IsNullOrEmpty(m_strLogName))
                return;
            // The timestamp is taken before waiting on the lock, so lines from concurrent writers
            // can land slightly out of time order.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, strLevelName, message, Environment.NewLine);
            try
            {
                lock (s_lock)
                {
                    string dir = Path.GetDirectoryName(m_strLogName);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    // The header goes first into every new file, whether it was just moved aside
                    // or never existed.
                    if (CheckFileSizeandCreateNewFile() || !File.Exists(m_strLogName))
                        File.AppendAllText(m_strLogName, GetBaseHeaderInfo());
                    File.AppendAllText(m_strLogName, line);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
