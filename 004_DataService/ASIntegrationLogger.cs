/*
 * Provides one process-wide trace log that writes timestamped lines to a text file in a log folder
 * under the application path. The private constructor takes the web application path, or the
 * domain base directory when that lookup yields nothing, and Initialize builds a unique file name
 * and writes a header. Each public Log method takes a lock on a shared object, compares TraceLevel
 * with its own threshold and appends through WritetoFileStream, which swallows I/O errors.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using AdminStudio.Trace;

namespace WFM.DataService
{
    [Serializable]
    public class ASIntegrationLogger : TraceLog
    {
        /// <summary>
        /// Created once by the static initializer; every caller shares this instance and therefore
        /// writes to the same file.
        /// </summary>
        private static readonly ASIntegrationLogger _instance = new ASIntegrationLogger();

        public static ASIntegrationLogger Instance { get { return _instance; } }

        /// <summary>
        /// Lock object shared by every log method. C# locks are re-entrant, so LogError(Exception)
        /// and LogExceptions can call LogError while already holding it.
        /// </summary>
        private object logger = new object();

      
        ASIntegrationLogger()
        {
            string appPath = string.Empty;
            // Any exception from this lookup is ignored, and an empty or null result falls back to
            // the domain's base directory below.
            try
            {
                appPath = System.Web.HttpRuntime.AppDomainAppPath;
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(appPath))
            {
                appPath = System.AppDomain.CurrentDomain.BaseDirectory;
            }
            // Passes 2 as the maximum size in megabytes; Initialize stores it in m_nMaxSizeinMB
            // for the size check.
            Initialize(Path.Combine(appPath, "log", "arInt.log"), 2);
        }
        bool Initialize(string strLogFileName, long nMaxSizeinMB)
        {
            bool bResult = true;
            try
            {
                // With tracing switched off (a level of zero or below) nothing is set up, yet the
                // call still reports success.
                if (TraceLevel <= 0)
                {
                    return true;
                }


                if (strLogFileName == null || nMaxSizeinMB <= 0) return false;
                if (strLogFileName.Length <= 0) return false;

                m_nMaxSizeinMB = nMaxSizeinMB;

                m_strLogName = strLogFileName;

                string strLogPath = Path.GetDirectoryName(m_strLogName);
                if (strLogPath != null && strLogPath.Length > 0 && !Directory.Exists(strLogPath)) Directory.CreateDirectory(strLogPath);
                // A new GUID is inserted between the base name and the extension, so arInt.log
                // becomes arInt, then 36 GUID characters with dashes, then .log. Each logger
                // instance therefore writes to a file of its own.
                string name = string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(m_strLogName),Guid.NewGuid(), Path.GetExtension(m_strLogName));
                m_strLogName = Path.Combine(strLogPath, name);

                // The header is the base header from TraceLog, then session details when a web
                // session exists, then a dashed separator line.
                WritetoFileStream(String.Format("{0}{1}{2}", GetBaseHeaderInfo(), WebHeaderInfo(),"--------------------------------------------------------------\r\n"));

            }
            catch (Exception)
            {
                bResult = false;
            }

            return bResult;
        }
        string WebHeaderInfo()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Outside a request HttpContext.Current is null, so this line throws. The catch
                // swallows the exception and the header section comes back empty.
                if (HttpContext.Current.Session != null)
                {
                    sb.AppendFormat("Session ID: {0}\r\n", HttpContext.Current.Session.SessionID);
                    sb.AppendFormat("TimeOut: {0}\r\n", HttpContext.Current.Session.Timeout);
                    sb.AppendFormat("Virtual path of current request: {0}\r\n\r\n", HttpContext.Current.Request.FilePath);
                }
            }
            catch (Exception e)
            {
            }
            return sb.ToString();
        }
        void WritetoFileStream(string strText)
        {
            try
            {
                if (strText != null)
                {
                    // When the size check starts a new file, the header is written first through a
                    // recursive call, which runs the size check again before appending.
                    if(CheckFileSizeandCreateNewFile())
                    {
                        WritetoFileStream(String.Format("{0}{1}{2}", GetBaseHeaderInfo(), WebHeaderInfo(), "--------------------------------------------------------------\r\n"));

                    }
                    // The file is opened, appended and closed for every line, so nothing stays
                    // buffered between calls.
                    StreamWriter logWriter = File.AppendText(m_strLogName);
                    logWriter.WriteLine(strText);
                    logWriter.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Formats the message, source and target method of the outer exception only; LogExceptions
        /// walks the inner chain.
        /// </summary>
        public override void LogError(Exception e)
        {
            lock (logger)
            {
                String strMessage = string.Format("{0}, {1}, {2}.", e.Message, e.Source, e.TargetSite);
                this.LogError(strMessage);
            }
        }
        public override void LogError(string strMessage)
        {
            lock (logger)
            {
                try
                {
                    // Thresholds rise with severity: errors need level 1, warnings 2, info 3 and
                    // verbose 4. At level 2, for example, errors and warnings are written but
                    // LogInfo calls are dropped.
                    if ((int)TraceLevel >= 1)
                    {
                        this.WritetoFileStream(String.Format("{0} :: Error: {1}", DateTime.Now.ToString("hh:mm:ss:ff tt"), strMessage));
                    }
                    return;
                }
                catch (Exception e)
                {
                    return;
                }
            }
        }
        public override void LogWarning(string strMessage)
        {
            lock (logger)
            {
                try
                {
                    if ((int)TraceLevel >= 2)
                    {
                        this.WritetoFileStream(String.Format("{0} :: Warning: {1}", DateTime.Now.ToString("hh:mm:ss:ff tt"), strMessage));
                    }
                    return;
                }
                catch (Exception e)
                {
                    return;
                }
            }
        }
        public override void LogInfo(string strMessage)
        {
            lock (logger)
            {
                try
                {
                    if ((int)TraceLevel >= 3)
                    {
                        this.WritetoFileStream(String.Format("{0} :: Info: {1}", DateTime.Now.ToString("hh:mm:ss:ff tt"), strMessage));
                    }
                    return;
                }
                catch (Exception e)
                {
                    return;
                }
            }
        }
        public override void LogVerbose(string strMessage)
        {
            lock (logger)
            {
                try
                {
                    if ((int)TraceLevel >= 4)
                    {
                        this.WritetoFileStream(String.Format("{0} :: Verbose: {1}", DateTime.Now.ToString("hh:mm:ss:ff tt"), strMessage));
                    }
                    return;
                }
                catch (Exception e)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Writes regardless of TraceLevel.
        /// </summary>
        public override void LogAlways(string strMessage)
        {
            lock (logger)
            {
                try
                {

                    this.WritetoFileStream(String.Format("{0} :: Always: {1}", DateTime.Now.ToString("hh:mm:ss:ff tt"), strMessage));

                    return;
                }
                catch (Exception e)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Logs the exception and then each inner exception in turn, one error line per level. An
        /// exception wrapping a single inner exception yields two lines, outer first.
        /// </summary>
        public void LogExceptions(Exception ex)
        {
            lock (logger)
            {
                Exception e = ex;
                while (e != null)
                {
                    String strMessage = string.Format("{0}, {1}, {2}.", e.Message, e.Source, e.TargetSite);
                    this.LogError(strMessage);
                    e = e.InnerException;
                }
            }
        }
    }
}
