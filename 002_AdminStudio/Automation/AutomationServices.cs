/*
 * Builds an XML job description for an import, validation or conflict run on an application
 * request, then starts an external job loader with it and does not wait for the job to finish.
 * Each public Run method checks the session's authentication first. One of the Get...Args builders
 * then writes the XML: GenerateHeader opens Entity and Request and fills in the connection,
 * callback and certificate data, and the builder adds the Operation element and closes all three.
 * LaunchAsyncProcess finds the loader through a machine registry value, escapes non-ASCII
 * characters, Base64-encodes the XML and starts the loader under a copy of the current Windows
 * token.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Principal;

using AdminStudio.Public.Data;
using AdminStudio.Public.Session;
using AdminStudio.Public.WorkflowManager;
using AdminStudio.Public.WorkflowManager.Exceptions;

namespace AdminStudio.Public.Automation
{
    public class AutomationServices
    {
        /// <summary>
        /// Session shared by every call: it supplies the authentication check, the database
        /// provider and connection string, the callback address and the client certificate written
        /// into each job.
        /// </summary>
        private AesSession _session;
        public AutomationServices(AesSession aesSession)
        {
            // A null session is refused here, so the later methods use _session without checking
            // it.
            if (aesSession == null)
            {
                throw new ArgumentNullException(StringResources.ERR_NO_SESSION);
            }

            this._session = aesSession;
        }

        /// <summary>
        /// Creates the xml doc to send down to the JobManagerLoader.exe
        /// launches the JobManagerLoader and then returns
        /// </summary>
        /// <param name="ApplicationID">String id for the application to execute this on</param>
        /// <param name="TargetGroupName">String used for the semi-destination file names</param>
        /// <param name="ReplaceIfExists">If we're running this job twice, should we overwrite</param>
        /// <returns>returns true if there were no exceptions</returns>
        public bool RunAsyncImport(string ApplicationID, string TargetGroupName, bool ReplaceIfExists)
        {
            // Authentication is checked before the application request is loaded or any XML or
            // process is made; passing an empty fileToImport makes GetImportArgs list every MSI
            // file of the request.
            _session.ValidateAuthentication();

            // The XML is built before LaunchAsyncProcess runs, so errors from loading the request
            // or generating the certificate reach the caller as exceptions rather than as a false
            // result.
            return this.LaunchAsyncProcess(this.GetImportArgs(ApplicationID, TargetGroupName,
                                                              ReplaceIfExists, string.Empty));
        }

        /// <summary>
        /// Creates the xml doc to send down to the JobManagerLoader.exe
        /// launches the JobManagerLoader and then returns
        /// </summary>
        /// <param name="ApplicationID">String id for the application to execute this on</param>
        /// <param name="TargetGroupName">String used for the semi-destination file names</param>
        /// <param name="ReplaceIfExists">If we're running this job twice, should we overwrite</param>
        /// <param name="fileToImport">The specific file to import</param>
        /// <returns>returns true if there were no exceptions</returns>
        public bool RunAsyncImport(string ApplicationID, string TargetGroupName, bool ReplaceIfExists, string fileToImport)
        {
            // Same as the three-argument overload, except that a non-empty fileToImport becomes
            // the only File entry; null or empty falls back to all MSI files of the request.
            _session.ValidateAuthentication();

            return this.LaunchAsyncProcess(this.GetImportArgs(ApplicationID, TargetGroupName,
                                                              ReplaceIfExists, fileToImport));
        }

        /// <summary>
        /// Creates the xml doc to send down to the JobManagerLoader.exe
        /// launches the JobManagerLoader and then returns
        /// </summary>
        /// <param name="ReplaceIfExists">If we're running this job twice, should we overwrite</param>
        /// <returns>returns true if there were no exceptions</returns>
        public bool RunAsyncValidate(string ApplicationID, bool ReplaceIfExists)
        {
            _session.ValidateAuthentication();

            // Validation jobs carry no file or group list, only the overwrite flag.
            return this.LaunchAsyncProcess(this.GetValidationArgs(ApplicationID, ReplaceIfExists));
        }
        
        /// <summary>
        /// Creates the xml doc to send down to the JobManagerLoader.exe
        /// launches the JobManagerLoader and then returns
        /// </summary>
        /// <param name="GroupsToTestAgainst">ArrayList of group names</param>
        /// <param name="ReplaceIfExists">If we're running this job twice, should we overwrite</param>
        /// <returns>returns true if there were no exceptions</returns>
        public bool RunAsyncConflicts(string ApplicationID, ArrayList GroupsToTestAgainst, bool ReplaceIfExists)
        {
            _session.ValidateAuthentication();

            // Null or blank group names in GroupsToTestAgainst are dropped by GetConflictArgs; a
            // null list throws there.
            return this.LaunchAsyncProcess(this.GetConflictArgs(ApplicationID, GroupsToTestAgainst, ReplaceIfExists));
        }

        /// <summary>
        /// Launches the job loader with the given arguments
        /// </summary>
        /// <param name="arguments">The job description passed to the loader</param>
        /// <returns>true if the loader was started</returns>
        private bool LaunchAsyncProcess(string arguments)
        {
            bool returnValue = false;
            Process proc = new Process();

            // GetEntityPath returns an empty path when the registry value is missing or blank;
            // File.Exists then fails, and the BaseException below names the empty path.
            string appName = this.GetEntityPath();
            if (!File.Exists(appName))
            {
                throw new BaseException(string.Format("Could not launch the Async process using '{0}'", appName));
            }
            // The loader's own folder is used as its working directory, both here and in
            // CreateProcessAsUser.
            string startPath = Directory.GetParent(appName).FullName;

            proc.StartInfo.FileName = appName;
            proc.StartInfo.Arguments = Convert.ToBase64String(Encoding.ASCII.GetBytes(ToAsciiXml(arguments)));
            proc.StartInfo.WorkingDirectory = startPath;
            proc.StartInfo.UseShellExecute = true;
            // Any failure to launch, including a failed token copy or process creation, is
            // swallowed and reported as false.
            try
            {
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Non-ASCII characters are turned into XML character references before ASCII
                // encoding, which would otherwise replace them with '?'. Base64 then yields a
                // single token with no spaces or quotes for the command line.
                this.CreateProcessAsUser(appName, Convert.ToBase64String(Encoding.ASCII.GetBytes(ToAsciiXml(arguments))));
                returnValue = true;
            }
            catch
            {
                return returnValue;
            }
            return returnValue;
        }

        /// <summary>
        /// Copies ASCII characters unchanged and writes every other character as a hexadecimal XML
        /// character reference; for example, 'é' becomes &amp;#xE9;.
        /// </summary>
        private static string ToAsciiXml(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c < 128)
                {
                    sb.Append(c);
                }
                else if (char.IsSurrogatePair(text, i))
                {
                    // A surrogate pair becomes one reference to the full code point, so U+1F600
                    // gives &#x1F600;, and i is moved past the low surrogate.
                    sb.AppendFormat("&#x{0:X};", char.ConvertToUtf32(text, i));
                    i++;
                }
                else
                {
                    // A lone non-ASCII UTF-16 unit, including an unpaired surrogate, is written by
                    // its own numeric value.
                    sb.AppendFormat("&#x{0:X};", (int)c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Starts the loader through the Win32 CreateProcessAsUser call, using a primary token
        /// copied from the current Windows identity. It then releases the process, thread and token
        /// handles without waiting for the new process.
        /// </summary>
        private void CreateProcessAsUser(string ApplicationPath, string Arguments)
        {
            IntPtr hProcess = WindowsIdentity.GetCurrent().Token;
            IntPtr hToken = IntPtr.Zero;
            // Path and argument are each wrapped in double quotes, giving "<path>" "<base64>"; the
            // Base64 text holds no quotes or spaces, so the loader receives it as one argument.
            string sProcessCmd = string.Format("\"{0}\" \"{1}\"", ApplicationPath, Arguments);

            ProcessUtility.PROCESS_INFORMATION pi = new ProcessUtility.PROCESS_INFORMATION(); //The service receives process inform
            try
            {
                ProcessUtility.SECURITY_ATTRIBUTES sa = new ProcessUtility.SECURITY_ATTRIBUTES(); //Set process attributes
                // The structure size must be set before the structure is passed to the native
                // calls.
                sa.Length = Marshal.SizeOf(sa);

                //Copy the access token of the given process and creates a new access token
                if (!ProcessUtility.DuplicateTokenEx(hProcess, 0x10000000, ref sa, 1, 1, ref hToken))
                    throw new ApplicationException("DuplicateTokenEx failed");

                ProcessUtility.STARTUPINFO si = new ProcessUtility.STARTUPINFO();
                // STARTUPINFO also needs its size filled in before CreateProcessAsUser reads it.
                si.cb = Marshal.SizeOf(si);
                si.lpDesktop = string.Empty;

                // Start application in User terminal session
                if (!ProcessUtility.CreateProcessAsUser(hToken, null, sProcessCmd, ref sa, ref sa, false, 0, IntPtr.Zero,
                           Directory.GetParent(ApplicationPath).FullName,
                           ref si, ref pi))
                {
                    // The error code is read right after the failed call, before other calls can
                    // change it, and is placed in the exception text.
                    int dwLastError = Marshal.GetLastWin32Error();
                    throw new ApplicationException(string.Format("CreateProcessAsUser Error: {0}", dwLastError));
                }
            }
            finally
            {
                // Handles are closed in every outcome; pi and hToken stay zero when creation or
                // duplication fails, so only handles that were actually opened get closed.
                if (pi.hProcess != IntPtr.Zero)
                    ProcessUtility.CloseHandle(pi.hProcess);
                if (pi.hThread != IntPtr.Zero)
                    ProcessUtility.CloseHandle(pi.hThread);
                if (hToken != IntPtr.Zero)
                    ProcessUtility.CloseHandle(hToken);
            }

        }
        #region Xml File and XML node generation for file based queuing
        #region Import File Generation
        /// <summary>
        /// Builds the import job: an Operation of type Import with group and overwrite attributes,
        /// a Files list and an empty Results id. It relies on GenerateHeader leaving Entity and
        /// Request open.
        /// </summary>
        private string GetImportArgs(string ApplicationID, string TargetGroupName,
                                                         bool ReplaceIfExists, string fileToImport)
        {
            ApplicationRequest AR = ApplicationRequest.Load(this._session, ApplicationID);

            StringWriter sr = new StringWriter();
            XmlTextWriter xWriter = new XmlTextWriter(sr);

            //Header
            this.GenerateHeader(ApplicationID, ref xWriter);

            xWriter.WriteStartElement("Operation");
            xWriter.WriteStartAttribute("type");
            xWriter.WriteString("Import");
            xWriter.WriteEndAttribute();
            xWriter.WriteStartAttribute("group");
            xWriter.WriteString(TargetGroupName);
            xWriter.WriteEndAttribute();
            xWriter.WriteStartAttribute("overwrite");
            // The overwrite flag is written as the text yes or no.
            xWriter.WriteString((ReplaceIfExists) ? "yes" : "no");
            xWriter.WriteEndAttribute();

            xWriter.WriteStartElement("Files");
            // An empty file name lists the MSI files of the loaded request; otherwise only the
            // given file is written, e.g. <Files><File><MSI>a.msi</MSI></File></Files>.
            if (fileToImport == null || fileToImport.Length == 0)
            {
                this.AddFileNodes(AR, ref xWriter);
            }
            else
            {
                xWriter.WriteStartElement("File");
                xWriter.WriteElementString("MSI", fileToImport);
                xWriter.WriteEndElement();
            }
            xWriter.WriteEndElement();

            // Results is written with an empty id attribute for every job type.
            xWriter.WriteStartElement("Results");
            xWriter.WriteStartAttribute("id");
            xWriter.WriteString(string.Empty);
            xWriter.WriteEndAttribute();
            xWriter.WriteEndElement();
            // These three closes must match Operation and the Request and Entity elements opened
            // by GenerateHeader; dropping one leaves the XML unclosed.
            xWriter.WriteEndElement(); //RequestType Element
            xWriter.WriteEndElement(); //Request Element
            xWriter.WriteEndElement(); //Entity Element

            return sr.ToString();
        }
        #endregion
        #region Validation File Generation
        /// <summary>
        /// Builds the validation job: an Operation of type Validation with only the overwrite
        /// attribute and an empty Results element, wrapped in the common header.
        /// </summary>
        private string GetValidationArgs(string ApplicationID, bool ReplaceResultsIfExists)
        {
            ApplicationRequest AR = ApplicationRequest.Load(this._session, ApplicationID);

            StringWriter sr = new StringWriter();
            XmlTextWriter xWriter = new XmlTextWriter(sr);

            //Header
            this.GenerateHeader(ApplicationID, ref xWriter);

            xWriter.WriteStartElement("Operation");
            xWriter.WriteStartAttribute("type");
            xWriter.WriteString("Validation");
            xWriter.WriteEndAttribute();
            xWriter.WriteStartAttribute("overwrite");
            xWriter.WriteString((ReplaceResultsIfExists) ? "yes" : "no");
            xWriter.WriteEndAttribute();

            xWriter.WriteStartElement("Results");
            xWriter.WriteStartAttribute("id");
            xWriter.WriteString(string.Empty);
            xWriter.WriteEndAttribute();
            xWriter.WriteEndElement();
            xWriter.WriteEndElement(); //RequestType Element
            xWriter.WriteEndElement(); //Request Element
            xWriter.WriteEndElement(); //Entity Element
            return sr.ToString();
        }
        #endregion
        #region Conflict File Generation
        /// <summary>
        /// Builds the conflict job: an Operation of type Conflict with an overwrite attribute, a
        /// Groups list and an empty Results element.
        /// </summary>
        private string GetConflictArgs(string ApplicationID, ArrayList GroupsToTestAgainst, bool ReplaceResultsIfExists)
        {
            ApplicationRequest AR = ApplicationRequest.Load(this._session, ApplicationID);

            StringWriter sr = new StringWriter();
            XmlTextWriter xWriter = new XmlTextWriter(sr);

            //Header
            this.GenerateHeader(ApplicationID, ref xWriter);

            xWriter.WriteStartElement("Operation");
            xWriter.WriteStartAttribute("type");
            xWriter.WriteString("Conflict");
            xWriter.WriteEndAttribute();
            xWriter.WriteStartAttribute("overwrite");
            xWriter.WriteString((ReplaceResultsIfExists) ? "yes" : "no");
            xWriter.WriteEndAttribute();

            xWriter.WriteStartElement("Groups");
            foreach (string s in GroupsToTestAgainst)
            {
                // Null, empty and whitespace-only names are skipped and the others are trimmed, so
                // {" A ", "", null} yields one <Group>A</Group>; a non-string item makes the
                // foreach cast throw.
                if (s == null || s.Trim().Length == 0)
                {
                    continue;
                }
                xWriter.WriteElementString("Group", s.Trim());
            }
            xWriter.WriteEndElement();

            xWriter.WriteStartElement("Results");
            xWriter.WriteStartAttribute("id");
            xWriter.WriteString(string.Empty);
            xWriter.WriteEndAttribute();
            xWriter.WriteEndElement();
            xWriter.WriteEndElement(); //RequestType Element
            xWriter.WriteEndElement(); //Request Element
            xWriter.WriteEndElement(); //Entity Element
            return sr.ToString();
        }
        #endregion



        /// <summary>
        /// Opens Entity and writes the connection string with an SQLOLEDB provider prefix, the
        /// request id, the callback address and a newly generated client certificate with its salt.
        /// It then opens Request and leaves both elements open for the caller to close.
        /// </summary>
        private void GenerateHeader(string ApplicationID, ref XmlTextWriter xWriter)
        {
            xWriter.WriteStartElement("Entity");
            xWriter.WriteElementString("Connection", "PROVIDER=SQLOLEDB.1;" + this._session.Provider.GetConnectionString());
            xWriter.WriteElementString("ApplicationRequestId", ApplicationID);
            xWriter.WriteElementString("Callback", this._session.CallBackWS);
            string retVal = string.Empty;
            string salt = string.Empty;
            // GenerateClientCertificate returns the certificate and fills salt through the ref
            // parameter; both are written as separate elements.
            retVal = _session.GenerateClientCertificate(ref salt);
            xWriter.WriteElementString("UserCert", retVal);
            xWriter.WriteElementString("UserCertSalt", salt);

            xWriter.WriteStartElement("Request");
        }

        /// <summary>
        /// Writes one File/MSI element per file name from the request; a null request leaves the
        /// Files element empty.
        /// </summary>
        private void AddFileNodes(ApplicationRequest AR, ref XmlTextWriter xWriter)
        {
            if (AR == null)
            {
                return;
            }

            // ToArray(typeof(string)) throws InvalidCastException if GetMSIFiles holds anything
            // that is not a string.
            string[] files = (string[])AR.GetMSIFiles().ToArray(typeof(string));
            foreach (string filename in files)
            {
                xWriter.WriteStartElement("File");
                xWriter.WriteElementString("MSI", filename);
                xWriter.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Registry key under HKEY_LOCAL_MACHINE, and the value name under it that holds the
        /// product's install folder.
        /// </summary>
        private const string m_HKLMMainSettingsKey = @"Software\MinoNex\AdminStudio";
        private const string m_ASLocation = "ASLocation";

        /// <summary>
        /// Returns &lt;install folder&gt;\System\JobManagerLoader.exe, so a folder of C:\AS gives
        /// C:\AS\System\JobManagerLoader.exe; returns an empty string when the registry value is
        /// missing or blank.
        /// </summary>
        private string GetEntityPath()
        {
            string baseDir = this.GetRegKeyValue(AutomationServices.m_HKLMMainSettingsKey,
                                                    AutomationServices.m_ASLocation, string.Empty);

            if (baseDir.Trim().Length == 0)
            {
                return string.Empty;
            }
            return Path.Combine(baseDir, @"System\JobManagerLoader.exe");
        }

        /// <summary>
        /// Reads a value from a read-only HKLM subkey; a missing key or value gives defaultValue,
        /// and non-string values are converted with Convert.ToString.
        /// </summary>
        private string GetRegKeyValue(string regKeyName, string regKeyValueName, string defaultValue)
        {
            RegistryKey registryKey = Registry.LocalMachine;
            registryKey = registryKey.OpenSubKey(regKeyName, false);
            if (registryKey == null)
                return defaultValue;
            object result = registryKey.GetValue(regKeyValueName);
            // The key can be closed before the result is converted because the value has already
            // been read.
            registryKey.Close();
            if (result != null)
                return Convert.ToString(result);

            return defaultValue;
        }

    }
}
