/*
 * Runs start-up diagnostics and collects their messages in a shared buffer. A single instance is
 * created on first access. DoChecks runs the database check and then the license check, combining
 * the results with a bitwise AND so both checks always run. The database check reads the
 * configured connection, refuses Oracle sources, opens the connection and hands a release-year
 * value back to the caller. The license check passes when any one of three activation features is
 * available. FileShareCheck tests the archived reports folder by writing a test file into it, and
 * it appends to the same buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using AdminStudio.Trace;
using AdminStudio.Data;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using AdminStudio.Global;
using AdminStudio.Web.FileShare;

namespace AdminStudio.Web
{
    /// <summary> Checks that the Web Application can reach the database
    /// </summary>
    public class AppStartDignostics
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that, so every caller shares the
        /// same _Results buffer and trace level.
        /// </summary>
        private static AppStartDignostics _Instance;
        /// <summary>
        /// Replaced from WebTrace at the start of each DoChecks run; only Verbose adds the progress
        /// banners around each check.
        /// </summary>
        private System.Diagnostics.TraceLevel _TraceLevel = System.Diagnostics.TraceLevel.Info;
        /// <summary>
        /// All check methods append to this buffer, which is why they must run between the reset in
        /// DoChecks and the final ToString.
        /// </summary>
        private StringBuilder _Results = new StringBuilder();

        /// <summary>
        /// Private, so callers can only get the object through Instance.
        /// </summary>
        private AppStartDignostics()
        {
        }

        public static AppStartDignostics Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AppStartDignostics();
                }
                return _Instance;
            }
        }

        #region Checks

        /// <summary>
        /// Performs different checks
        /// </summary>
        /// <param name="Results"></param>
        /// <returns></returns>
        public bool DoChecks(ref string Results, ref string releaseYear)
        {
            // A fresh buffer makes Results hold only this run's messages, not text from an earlier
            // call on the shared instance.
            _Results = new StringBuilder();
            // Cleared up front so a failed or refused database check leaves the caller an empty
            // string rather than the value passed in.
            releaseYear = string.Empty;
            bool lRet = true;
            _TraceLevel = WebTrace.Instance.TraceLevel;

            //start database checks 
            bool bDBVerbose = (_TraceLevel == System.Diagnostics.TraceLevel.Verbose);

            if (bDBVerbose)
            {
                _Results.AppendLine("Testing Database Connectivity...");
                _Results.AppendLine("");
            }

            // Uses &= rather than && so LicenseFileCheck still runs and reports when the database
            // check failed; lRet ends true only if both checks pass.
            lRet &= DatabaseCheck(ref releaseYear);

            if (bDBVerbose)
            {
                _Results.AppendLine("");
                _Results.AppendLine("Done.");
            }

            //License
            bool bLicenseVerbose = (_TraceLevel == System.Diagnostics.TraceLevel.Verbose);

            if (bLicenseVerbose)
            {
                _Results.AppendLine("Testing License file...");
                _Results.AppendLine("");
            }

            lRet &= LicenseFileCheck();

            if (bLicenseVerbose)
            {
                _Results.AppendLine("");
                _Results.AppendLine("Done.");
            }

            // Results gets the whole buffer, including error text, and it is logged at info level
            // whatever the trace level is.
            Results = _Results.ToString();
            WebTrace.Instance.LogInfo(Results);
            return lRet;

        }

        private bool LicenseFileCheck()
        {
            // Passes if at least one feature is available; || stops at the first feature found, so
            // the later features are not queried.
            bool bLicense = Activation.Instance.IsAvailable(Activation.Feature.AdminStudioConsole) ||
                Activation.Instance.IsAvailable(Activation.Feature.PackageExpert) ||
                Activation.Instance.IsAvailable(Activation.Feature.ESBase);

            if(!bLicense)
                _Results.AppendLine("Invalid License!!!");

            return bLicense;
        }

        /// <summary>
        /// Returns false for an Oracle source or any exception; releaseYear changes only when the
        /// scalar query is reached.
        /// </summary>
        private bool DatabaseCheck(ref string releaseYear)
        {
            string strConnectionString = "";
            try
            {
                // If the DefaultConnectionString entry is missing, the indexer yields null and
                // this line throws, so the catch reports failure with strConnectionString still
                // empty.
                strConnectionString = WebConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString;
                string strSectionName = WebConfigurationManager.ConnectionStrings["DefaultConnectionString"].ProviderName;

                DBProvider anyDbSource = DbProviderFactory.Create(strConnectionString, strSectionName, WebTrace.Instance);

                // Oracle is refused before any connection is opened, and the explanation goes into
                // the results.
                if (anyDbSource.getDataSourceType() == DBEntityBase.enDataSourceType.Oracle)
                {
                    _Results.AppendLine("AdminStudio Enterprise Server/Workflow Manager no longer supports Oracle Application Catalog databases. Please either create a new SQL Server Application Catalog database or connect to an existing one. The connection location of the SQL Server database can be specified in the application web.config file.");
                    return false;
                }

                // Opening explicitly makes a connectivity failure surface here as an exception,
                // before the query runs.
                anyDbSource.GetConnection().Open();
                const string KeyStmt = "select Enumcode from ams_enums where EnumType='ReleaseYear'";
                // Convert.ToString maps a null scalar to an empty string, so a missing ReleaseYear
                // row gives "" instead of throwing.
                releaseYear = Convert.ToString(anyDbSource.ExecuteScalar(CommandType.Text, KeyStmt));
               
            }
            catch (Exception e)
            {
                string sErrorMessage = e.Message;
                _Results.AppendLine(e.Message);

                // The Windows Authentication hint is added only when a connection string was read
                // before the failure and it contains SSPI or Integrated Security; Contains is
                // case-sensitive.
                if (strConnectionString != null && strConnectionString != "")
                {
                    if (strConnectionString.Contains("SSPI") || strConnectionString.Contains("Integrated Security"))
                    {
                        _Results.AppendLine("When database connection is configured to use Windows Authentication (in web.config), you will need to perform some manual steps after the installation is finished.");
                        _Results.AppendLine("For instructions on how to manually set up Windows Authentication for an SQL Server database, see 'Configuring Windows Authentication for an SQL Server Database' section in the Help.");
                    }
                }
                return false;
            }
            return true;
        }

        private bool FileShareCheck()
        {
            string ReportFolderpath = FileShareHelper.GetArchivedReportsFolder();
           
            // An empty path, or a path whose directory does not exist, fails the check.
            if (ReportFolderpath != "" && Directory.Exists(ReportFolderpath))
            {
                _Results.AppendLine(string.Format("'{0}' exists.", ReportFolderpath)); 
                // Write access is probed by creating and at once deleting a file with a fixed name
                // in the folder.
                string testFile = Path.Combine(ReportFolderpath, "TempFile.temp");
                try {
                    File.Create(testFile.ToString()).Close();
                    File.Delete(testFile.ToString()); 
                }
                catch (Exception e)
                {
                    _Results.AppendLine(string.Format("Failed to create a test file at the location: '{0}'", ReportFolderpath));
                    _Results.AppendLine(e.Message);
                }
                // Returns true once the folder exists, even if the write probe threw; that failure
                // only shows up in the results text.
                return true;
            }
            else
            {
                if (ReportFolderpath == "")
                {
                    _Results.AppendLine(string.Format("Share path not configured.", ReportFolderpath));
                }
                else
                {
                    _Results.AppendLine(string.Format("'{0}' does not exists", ReportFolderpath));
                }

                return false;
            }            
        }
        #endregion
    }
}
