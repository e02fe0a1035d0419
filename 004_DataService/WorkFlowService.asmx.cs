/*
 * Exposes web service operations that read policy and document rows by building SQL text with
 * single quotes doubled, that store uploaded documents, that list uploaded and downloadable files
 * from a file share, and that copy an application together with its child rows. The copy path
 * starts in CopyWorkFlowInfo, which fills instance fields with the caller's flags and the contract
 * and company names. CopyApplication then runs CreateApplication, whose CopyWithWorkFlow fills
 * m_arAppIDList and m_NewAppId. SetCurrentWF, CopyUploadedFiles and the later steps read those
 * fields, so CreateApplication has to run first. Reading files on the share is wrapped in
 * ImpersonateUser calls.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using DevExpress.Web;
using AdminStudio.Data;
using AdminStudio.Global;
using AdminStudio.Web.FileShare;
using AMSBusinessLayer;
using WFM.Data;
using WFM.Data.ViewModels;
using WFMCompanyPreferences;
using static AdminStudio.Globalization.Language;

#endregion Using Directives

namespace WFM.DataService
{
    public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
    {
        #region PolicyDocument

        /// <summary>
        /// Returns the Policy Document Information associated with Current contract
        /// </summary>
        /// <param name="contractID"></param>
        /// <returns></returns>
        public IEnumerable<WFPolicy> GetWFPolicies(string contractID)
        {
            // Selects every column of AMS_policy for one contract; EscapeSqlLiteral doubles single
            // quotes, so a contract ID of A'B is sent as 'A''B' and stays inside the literal.
            string Q = string.Format(@"select * from AMS_policy where contractid = '{0}'", EscapeSqlLiteral(contractID));

            // Only the first table of the returned DataSet is read.
            DataSet dsPolicy = dbProvider.ExecuteDataset(System.Data.CommandType.Text, Q);

            // Each row becomes a WFPolicy holding three columns; ToString turns a DBNull value
            // into an empty string, and ToList builds the whole list before the method returns.
            return dsPolicy.Tables[0].AsEnumerable().Select(
                item => new WFPolicy
                {
                    PolicyDocID = item["PolicyDocID"].ToString(),
                    PolicyFileNameUNC = item["PolicyFileNameUNC"].ToString(),
                    PolicyDocName = item["PolicyDocName"].ToString()
                }
            ).ToList();
        }

        #endregion PolicyDocument

        #region DocumentsAndReferences

        /// <summary>
        /// Returns Application Documents
        /// </summary>
        /// <param name="applicaitonId"></param>
        /// <returns></returns>
        public IEnumerable<DocumentList> GetApplicatinDocuments(string applicaitonId)
        {
            // The subquery keeps only top-level documents (ParentFileID = -1) of the application,
            // and the join back on DocumentID returns their details; the inner join with
            // AMS_Person drops any document whose UploadedBy has no person row and puts the user
            // name in place of the ID.
            string query = string.Format(@"SELECT  DocumentID,doc.Name,Size,doc.FileVersion,prs.UserName as UploadedBy ,UploadedDate  FROM AMS_Documents doc 
INNER JOIN  
    (SELECT ApplicationID, DocumentID as Docid FROM AMS_Documents 
     WHERE ApplicationID ='{0}' and  ParentFileID=-1) as pdocs 
		ON pdocs.ApplicationID = doc.ApplicationID and doc.DocumentID = pdocs.Docid 
INNER JOIN AMS_Person prs ON prs.PersonID = doc.UploadedBy ", EscapeSqlLiteral(applicaitonId));

            // GetGridResults runs the query and yields DocumentList items from its columns.
            return GetGridResults<DocumentList>(query);
        }

        /// <summary>
        /// Stores each uploaded file through DBDataServer and returns pairs of file name and new
        /// file ID; a file for which StoreFile returns null or empty is left out of the result, so
        /// the result can be shorter than the input.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> UpdateDocuments(UploadedFile[] files, string applicationId, bool addNewVersion)
        {
            // The context values below are assigned through the type name, so they are static
            // members of DBDataServer and are set before any StoreFile call.
            PersistenceHelper.DBDataServer dbServer = new PersistenceHelper.DBDataServer(dbProvider);
            PersistenceHelper.DBDataServer.ApplicationID = applicationId;
            PersistenceHelper.DBDataServer.PersonID = CurrentUser.PersonID;
            PersistenceHelper.DBDataServer.CheckBoxIDForNewVersion = "cbForNewVersion";
            PersistenceHelper.DBDataServer.CheckBoxIDForNewVersion = "cbForNewVersion";

            List<KeyValuePair<string, string>> m_addDocList = new List<KeyValuePair<string, string>>();

            var selectedFileID = string.Empty;

            foreach (UploadedFile ul in files)
            {
                // The folder path and parent file name are reset for every file so that StoreFile
                // sees the current file; an upload named report.pdf gives Documents/report.pdf.
                PersistenceHelper.DBDataServer.CurrentFolderPath = @"Documents/" + ul.FileName;
                PersistenceHelper.DBDataServer.SelectedParentFileName = ul.FileName;
                // addNewVersion is passed unchanged for every file in the batch.
                selectedFileID = dbServer.StoreFile(ul.FileName, @"Documents", ul.ContentType, ul.FileBytes, addNewVersion);

                if (!string.IsNullOrEmpty(selectedFileID))
                {
                    var item = new KeyValuePair<string, string>(ul.FileName, selectedFileID);
                    m_addDocList.Add(item);
                }
            }
            return m_addDocList;
        }

        /// <summary>
        /// Checks for Document existence in Database
        /// </summary>
        /// <param name="documentName"></param>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public bool IsDocumentExists(string documentName, string applicationId)
        {
            // Returns true when at least one document of the application has the given name,
            // compared case-insensitively because both sides go through LOWER.
            var doesExists = false;
            var query = string.Format(@"select COUNT(*) from AMS_Documents where LOWER(Name) =lOWER('{0}') and ApplicationID ='{1}'", EscapeSqlLiteral(documentName), EscapeSqlLiteral(applicationId));
            // The direct cast unboxes the scalar, so the provider must return an Int32 for
            // COUNT(*).
            var recordCount = (Int32)dbProvider.ExecuteScalar(System.Data.CommandType.Text, query);
            if (recordCount > 0)
            {
                doesExists = true;
            }
            return doesExists;
        }

        /// <summary>
        /// Returns Previous document versions
        /// </summary>
        /// <param name="applicaitonId"></param>
        /// <param name="DocumentId"></param>
        /// <returns></returns>
        public IEnumerable<DocumentList> GetPreviousVersions(string applicaitonId, int DocumentId)
        {
            // Lists the versions stored under a document, that is rows whose ParentFileID equals
            // DocumentId, excluding rows named Documents; DocumentId is an int and is formatted
            // into the SQL as a number.
            string query = string.Format(@"SELECT  DocumentID,doc.Name,Size,doc.FileVersion,prs.UserName as UploadedBy ,UploadedDate  
FROM AMS_Documents doc  
INNER JOIN AMS_Person prs ON prs.PersonID = doc.UploadedBy 
WHERE ApplicationID ='{0}' and ParentFileID= {1} 
and Name !='Documents' ", EscapeSqlLiteral(applicaitonId), DocumentId);

            return GetGridResults<DocumentList>(query);
        }

        public DocumentList GetDocumentById(int docId)
        {
            DocumentList ret = null;

            // Returns an empty UploadedBy literal instead of joining AMS_Person, and also returns
            // the stored Content as FileContent.
            string query = string.Format(@"select  DocumentID,Name,Size,FileVersion,'' UploadedBy ,UploadedDate,Content as FileContent from AMS_Documents where DocumentID = {0}", docId);

            var result = GetGridResults<DocumentList>(query);

            // With no matching row the method returns null, so callers must check for it.
            if (result.Any())
                ret = result.FirstOrDefault();

            return ret;
        }

        public int DeleteDocument(int docId)
        {
            string query = string.Empty;

            // Child versions (ParentFileID = docId) are deleted first, then the document itself;
            // only the second count is returned, so deleting a document that has two older
            // versions returns 1.
            query = string.Format(@"delete AMS_Documents where ParentFileID = {0}", docId);

            dbProvider.ExecuteNonQuery(CommandType.Text, query);

            query = string.Format(@"delete AMS_Documents where DocumentID = {0}", docId);

            return dbProvider.ExecuteNonQuery(CommandType.Text, query);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal or a
        /// DataTable.Select filter; null stays null, and string.Format writes it as empty text, so
        /// '{0}' becomes ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion DocumentsAndReferences

        #region Uploaded and DownLoadable Functionalities

        public IEnumerable<WFUploadFileList> GetDownLoadableFiles(string Appid, string searchText = null)
        {
            // The application dataset is loaded with the Deployment file type, and the listing
            // comes from the file share, not from the AMS_UploadedFiles table.
            DataSet dsApp = AMS_FUNCTION.GetRightAppSet(Appid, Convert.ToInt32(AMS_ENUM.FILE_TYPE.Deployment));

            //Select Customer/Deployment Files
            IEnumerable<WFUploadFileList> downLoadableList = GetDownloadableFilesList(dsApp, Appid, searchText);

            return downLoadableList;
        }

        public IEnumerable<WFUploadFileList> GetUploadedFiles(string Appid, string searchText = null)
        {
            // Uses the AMS_UploadedFiles table from the same kind of dataset and leaves filtering
            // and link building to SelectCopy.
            DataSet dsApp = AMS_FUNCTION.GetRightAppSet(Appid, Convert.ToInt32(AMS_ENUM.FILE_TYPE.Deployment));

            //Select Customer/Deployment Files
            return SelectCopy(dsApp.Tables["AMS_UploadedFiles"], Appid, searchText);
        }

        /// <summary>
        /// Walks the uploaded-file rows, checks each file on disk under impersonation, and returns
        /// list items with a download link for files that exist and match the search text.
        /// </summary>
        private IEnumerable<WFUploadFileList> SelectCopy(DataTable dtSource, string strAppID, string searchText = null)
        {
            List<WFUploadFileList> partList = new List<WFUploadFileList>();

            ImpersonateUser iu = null;
            // File.Exists runs under the impersonated identity; when Impersonate returns false,
            // showInUi stays false for every row.
            iu = new ImpersonateUser(dbProvider);
            bool bImpersonated = iu.Impersonate();

            bool showIt = false;

            foreach (DataRow row in dtSource.Rows)
            {
                WFUploadFileList wfItem = new WFUploadFileList();

                Trace.Write("*** File ID:" + row["FileID"].ToString());
                string sfilepath = row["ServerFilePath"].ToString();

                bool showInUi = false;

                //UNC impersonated user
                if(bImpersonated)
                {
                    // A path that does not exist under the impersonated identity is never given a
                    // download link.
                    if (!File.Exists(sfilepath))
                    {
                        showInUi = false;

                        // The ShowInValidFiles app setting is compared to "false" ignoring case; a
                        // missing or empty setting leaves showIt as it is.
                        string invalidFileFoundFlag = ConfigurationManager.AppSettings["ShowInValidFiles"];
                        if (!string.IsNullOrEmpty(invalidFileFoundFlag) && invalidFileFoundFlag.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                          showIt = false;
                    }
                    else
                    {
                        // The search is a case-sensitive substring test on the file name only, so
                        // "setup" matches setup.msi but not Setup.msi.
                        string filnameFromRow = GetFileName(row["ServerFilePath"].ToString());

                        if (!string.IsNullOrEmpty(searchText))
                        {
                            if (filnameFromRow.Contains(searchText))
                                showInUi = true;
                            else
                                showInUi = false;
                        }
                        else
                        {
                            showInUi = true;
                        }
                    }

                }
                

                int fType = Convert.ToInt32(row["FileType"]);

                AMS_ENUM.FILE_STATUS fStatus = (AMS_ENUM.FILE_STATUS)Convert.ToInt32(row["Status"]);

                // Rows uploaded by the customer and purged rows are dropped whether the file
                // exists or not.
                if (fType != (int)AMS_ENUM.FILE_TYPE.UploadedByCust && fStatus != AMS_ENUM.FILE_STATUS.Purged)
                {
                    string sDownloadLink = String.Empty;
                    string strFileName = row["ServerFilePath"].ToString();
                    if (showInUi)
                    {
                        // File name and full path are URL-encoded, so a file named a b.msi is sent
                        // as FileName=a+b.msi; the application ID is inserted as is.
                        sDownloadLink = String.Format("/AMSUploadEx/TriggerDownload.aspx?FullFileName={3}&FileName={0}&FileType={1}&AppID={2}",
                            HttpContext.Current.Server.UrlEncode(GetFileName(sfilepath)), row["FileType"].ToString(), strAppID, HttpContext.Current.Server.UrlEncode(sfilepath));
                    }
                    else
                    {
                        // A row with no download link is left out while showIt is false.
                        if (!showIt)
                            continue;
                    }

                    wfItem.DownloadLink = sDownloadLink;
                    wfItem.ServerFileName = GetFileName(row["ServerFilePath"].ToString());
                    // The client path shown is not the stored client path but "...." plus the
                    // separator and the server file name, for example ....\setup.msi on Windows.
                    wfItem.ClientFilePath = "...." + Path.DirectorySeparatorChar + wfItem.ServerFileName;
                    // The stored upload date is shifted by the current user's ClientOffset, so
                    // CurrentUser must be set when this runs.
                    wfItem.UploadDate = DateTimeHelper.GetLocalDateTime(row["UploadDate"].ToString(), Convert.ToInt32(CurrentUser.ClientOffset), DateTimeHelper.WMDateTime.Date);
                    wfItem.FileSize = row["FileSize"].ToString();
                    // FileType starts as the file extension and is replaced by the switch below
                    // for the listed types; any other type keeps the extension.
                    wfItem.FileType = Path.GetExtension(strFileName);

                    // Statuses other than Deleted, External and Uploaded give an empty status
                    // label.
                    switch ((AMS_ENUM.FILE_STATUS)Convert.ToInt32(row["Status"].ToString()))
                    {
                        case AMS_ENUM.FILE_STATUS.Deleted:
                            wfItem.FileStatus = GetString("Deleted");
                            break;

                        case AMS_ENUM.FILE_STATUS.External:
                            wfItem.FileStatus = GetString("External");
                            break;

                        case AMS_ENUM.FILE_STATUS.Uploaded:
                            wfItem.FileStatus = GetString("Uploaded");
                            break;

                        default:
                            wfItem.FileStatus = "";
                            break;
                    }
                    switch ((AMS_ENUM.FILE_TYPE)Convert.ToInt32(row["FileType"].ToString()))
                    {
                        case AMS_ENUM.FILE_TYPE.Application:
                            wfItem.FileType = GetString("App");
                            break;

                        case AMS_ENUM.FILE_TYPE.Deployment:
                            wfItem.FileType = GetString("Dep");
                            break;

                        case AMS_ENUM.FILE_TYPE.Document:
                            wfItem.FileType = GetString("Doc");
                            break;

                        case AMS_ENUM.FILE_TYPE.Unknown4:
                            wfItem.FileType = GetString("Unknown4");
                            break;

                        case AMS_ENUM.FILE_TYPE.UploadedForIssue:
                            // This case uses fixed English text, while the other cases look up a
                            // localized string with GetString.
                            wfItem.FileType = "Issue Uploaded File";
                            break;

                        case AMS_ENUM.FILE_TYPE.Downloadable:
                            wfItem.FileType = GetString("Downloadable");
                            break;

                        case AMS_ENUM.FILE_TYPE.UploadedByCust:
                            wfItem.FileType = GetString("CustDownload");
                            break;
                    }

                    partList.Add(wfItem);
                }
            }
            // Impersonation is undone once, after every row has been checked.
            if (iu != null)
                iu.UndoImpersonation();

            return partList;
        }

        protected string GetFileName(string strFullPath)
        {
            // Returns the part after the last directory separator, or an empty string when the
            // path ends with one.
            return Path.GetFileName(strFullPath);
        }

        /// <summary>
        /// Works out the service company, customer and application names that locate the
        /// application's folder on the share, then lists that folder's files with download links.
        /// </summary>
        private IEnumerable<WFUploadFileList> GetDownloadableFilesList(DataSet dsApp, string strAppID, string searchText = null)
        {
            string strCompanyName;
            string strCustomerName;
            string strAppName = "";
            string strCustomerCompID = "";

            DataRow[] drApp;
            // The application ID is escaped for the filter expression; anything other than exactly
            // one match gives the name Unknown and writes a trace warning.
            drApp = dsApp.Tables["AMS_Application"].Select("ApplicationID = '" + EscapeSqlLiteral(strAppID) + "'");

            List<WFUploadFileList> lsFile = new List<WFUploadFileList>();
            if (drApp.Length != 1)
            {
                strAppName = "Unknown";
                Trace.TraceWarning("*** Error find application " + strAppID);
            }
            else
            {
                strAppName = drApp[0]["ApplicationSName"].ToString();
                strCustomerCompID = drApp[0]["CompanyID"].ToString();
            }

            // The service company is the single row with IsServiceCompany = 1; zero or several
            // such rows give Unknown.
            DataRow[] drCompany = dsApp.Tables["AMS_Company"].Select("IsServiceCompany = 1");

            if (drCompany.Length != 1)
            {
                strCompanyName = "Unknown";
            }
            else
            {
                strCompanyName = drCompany[0]["CompanyName"].ToString();
            }

            // The check compares text, so an application whose short name is literally Unknown is
            // also given the customer Unknown.
            if (!strAppName.Equals("Unknown"))
            {
                DataRow[] drCustomer = dsApp.Tables["AMS_Company"].Select("CompanyID = '" + EscapeSqlLiteral(strCustomerCompID) + "'");
                if (drCustomer.Length != 1)
                {
                    strCustomerName = "Unknown";
                }
                else
                {
                    strCustomerName = drCustomer[0]["CompanyName"].ToString();
                }
            }
            else
            {
                strCustomerName = "Unknown";
            }
            ImpersonateUser iu = new ImpersonateUser(dbProvider);
            // Without a signed-in user the permission check is skipped; a user without the
            // file-sharing permission gets an empty list.
            if (CurrentUser != null)
            {
                if (!CurrentUser.HasPermission(WFMEnums.WFM_UI_Permission.APP_PERMISSION_FILE_SHARING))
                    return lsFile;
            }

            // GetDownloadFiles receives the names worked out above, including any Unknown values.
            FileInfo[] fileDeployInfo = FileShareHelper.GetDownloadFiles(strCompanyName,
                                                                         strCustomerName,
                                                                         strAppName, strAppID);

            bool bFilter = false;
            if (!string.IsNullOrEmpty(searchText))
                bFilter = true;

            foreach (FileInfo newFile in fileDeployInfo)
            {
                bool addThisFile = true;
                // Same case-sensitive substring filter as in SelectCopy, applied to the file name.
                if (bFilter && !newFile.Name.Contains(searchText))
                    addThisFile = false;

                if (addThisFile)
                {
                    var wfListItem = new WFUploadFileList();

                    // Unlike SelectCopy, the file name is not URL-encoded here; the enum argument
                    // is formatted as its name, so the link carries FileType=Downloadable.
                    string sDownloadLink = string.Format("/AMSUploadEx/TriggerDownload.aspx?FileName={0}&FileType={1}&AppID={2}",
                        newFile.Name, AMS_ENUM.FILE_TYPE.Downloadable, strAppID);

                    wfListItem.DownloadLink = sDownloadLink;
                    wfListItem.ClientFilePath = GetString("NA");
                    wfListItem.ServerFileName = newFile.Name;
                    // The file's creation time serves as its upload date, shifted by the user's
                    // ClientOffset.
                    wfListItem.UploadDate = DateTimeHelper.GetLocalDateTime(newFile.CreationTime.ToString(), Convert.ToInt32(CurrentUser.ClientOffset), DateTimeHelper.WMDateTime.Date);
                    // Size is the file length in bytes, written as text.
                    wfListItem.FileSize = newFile.Length.ToString();

                    lsFile.Add(wfListItem);
                }
            }

            return lsFile;
        }

        public string GetApplicationDownloadbleFileLocation(string appId)
        {
            // Returns the share folder path of the application, resolved by GetAppDocumentFolder.
            return GetAppDocumentFolder(appId);
        }
        /// <summary>
        /// Resolves the company, customer and application names in the same way as
        /// GetDownloadableFilesList and passes them to FileShareHelper.GetDownloadPath instead of
        /// listing files.
        /// </summary>
        private string GetAppDocumentFolder(string strAppID)
        {
            string strCompanyName;
            string strCustomerName;
            string strAppName = "";
            string strAppSN = "";
            string strCustomerCompID = "";

            DataSet dsApp = AMS_FUNCTION.GetRightAppSet(strAppID, Convert.ToInt32(AMS_ENUM.FILE_TYPE.Deployment));

            DataRow[] drApp;
            drApp = dsApp.Tables["AMS_Application"].Select("ApplicationID = '" + EscapeSqlLiteral(strAppID) + "'");

            List<WFUploadFileList> lsFile = new List<WFUploadFileList>();
            if (drApp.Length != 1)
            {
                strAppName = "Unknown";
                Trace.TraceWarning("*** Error find application " + strAppID);
            }
            else
            {
                strAppName = drApp[0]["ApplicationSName"].ToString();
                strCustomerCompID = drApp[0]["CompanyID"].ToString();
            }
            DataRow[] drCompany = dsApp.Tables["AMS_Company"].Select("IsServiceCompany = 1");

            if (drCompany.Length != 1)
            {
                strCompanyName = "Unknown";
            }
            else
            {
                strCompanyName = drCompany[0]["CompanyName"].ToString();
            }

            if (!strAppName.Equals("Unknown"))
            {
                DataRow[] drCustomer = dsApp.Tables["AMS_Company"].Select("CompanyID = '" + EscapeSqlLiteral(strCustomerCompID) + "'");
                if (drCustomer.Length != 1)
                {
                    strCustomerName = "Unknown";
                }
                else
                {
                    strCustomerName = drCustomer[0]["CompanyName"].ToString();
                }
            }
            else
            {
                strCustomerName = "Unknown";
            }

            dsApp = null;

            return FileShareHelper.GetDownloadPath(strCompanyName, strCustomerName, strAppName, strAppID);
        }

        #endregion Uploaded and DownLoadable Functionalities

        #region CopyMethods

        /// <summary>
        /// Copy Application workflow
        /// </summary>
        /// <param name="copyworkFlow"></param>
        /// <returns></returns>
        public string CopyWorkFlowInfo(CopyWorkflow copyworkFlow)
        {
            // m_bCopyWF is taken from the request for every caller; the servicer branch assigns it
            // again together with the link flag.
            m_bCopyWF = copyworkFlow.CopyWorkFlowProgress;

            // Joins the source application with its contract to get the company, contract ID,
            // contract name and long name.
            string SQL =
                "Select A.CompanyId,A.ContractId,B.contractName,A.ApplicationLName from AMS_Application A,AMS_Contracts B where ApplicationId='" +
                EscapeSqlLiteral(copyworkFlow.ApplicationId) + "'  and A.ContractId=B.ContractId";

            // The caller text is compared upper-cased, so servicer, Servicer and SERVICER all
            // match; only servicer callers choose whether to link to the source workflow, and all
            // other callers always link.
            if (copyworkFlow.SCaller.ToString().ToUpper() == "SERVICER")
            {
                m_bServicer = true;
                m_bCopyWF = copyworkFlow.CopyWorkFlowProgress;
                m_bLinkApp = copyworkFlow.LinkToSourceWorkFlow;
            }
            else
            {
                m_bLinkApp = true;
            }

            DataSet dsContractCompanyJoin = new DataSet();

            dsContractCompanyJoin = dbProvider.ExecuteDataset(CommandType.Text, SQL);
            // When the source application is not found these fields are not assigned, and the copy
            // still goes on to CopyApplication.
            if (dsContractCompanyJoin.Tables[0].Rows.Count > 0)
            {
                string strComapnyId = Convert.ToString(dsContractCompanyJoin.Tables[0].Rows[0]["CompanyId"]).ToString();
                m_SrcAppName = dsContractCompanyJoin.Tables[0].Rows[0]["ApplicationLName"].ToString();
                m_ContractId = Convert.ToString(dsContractCompanyJoin.Tables[0].Rows[0]["ContractId"]);
                // The direct cast needs contractName to be non-null; a DBNull value would throw
                // InvalidCastException.
                m_ContractName = (string)dsContractCompanyJoin.Tables[0].Rows[0]["contractName"];

                SQL =
                    "Select c.CompanyName from AMS_Company c, AMS_ServiceCompanyJoin s where c.CompanyID = s.ServiceCompanyID and s.CompanyID = '" +
                    EscapeSqlLiteral(strComapnyId) + "'";
                // Convert.ToString turns a null or DBNull scalar into an empty string, so a
                // company without a service company gives an empty name.
                m_ServicerCompany = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, SQL));

                SQL =
                    "Select c.CompanyName from AMS_Application a, AMS_Company c where a.CompanyID = c.CompanyID and a.ApplicationID = '" +
                    EscapeSqlLiteral(copyworkFlow.ApplicationId) + "'";
                m_CustomerCompany = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, SQL));
            }

            return CopyApplication(copyworkFlow);
        }

        /// <summary>
        /// Begins a transaction on the provider's connection, runs the database copy steps in
        /// order, commits, and only then registers the new application and copies or clears its
        /// project data.
        /// </summary>
        private string CopyApplication(CopyWorkflow copyworkFlow)
        {
            DBConnection dbCon = null;
            IDbTransaction dbTrans = null;

            try
            {
                dbCon = dbProvider.GetConnection();
                if (dbCon.State != ConnectionState.Open)
                {
                    dbCon.Open();
                }
                dbTrans = dbCon.BeginTransaction();

                // Must come first, because it fills m_arAppIDList and m_NewAppId, which the next
                // steps read.
                string val = CreateApplication(copyworkFlow);

                CopyUploadedFiles(copyworkFlow);
                CopyApplicationData();
                CopyAssignments();
                CopyDeploymentSites();
                CopyRelatedApplications(copyworkFlow);

                dbTrans.Commit();

                RegisterNewApplicationWithAdminStudio(copyworkFlow);

                // FolderFileCopy can clear m_bCopyWF when copying all files fails, in which case
                // project associations are cleared instead of copied.
                if (m_bCopyWF)
                {
                    CopyAdminStudioProject(copyworkFlow);
                }
                else
                {
                    ClearAdminStudioProjectAssociations(copyworkFlow);
                }
                // Returns the ID from CopyWithWorkFlow, which is the new ID of the latest
                // Application-type row copied.
                return val;

            }
            catch (Exception Ex)
            {
                // Rollback runs only when the transaction was begun; the exception is logged when
                // a trace object exists and then thrown again.
                if (dbTrans != null)
                    dbTrans.Rollback();

                if (dbProvider.GetTraceObject() != null)
                {
                    dbProvider.GetTraceObject().LogError(
                        string.Format("Exception:{0} in btnUpdate_Click() of CopyapplicationRequest.aspx.cs",
                            Ex.Message));
                }
                throw Ex;
            }
        }
        private string CreateApplication(CopyWorkflow copyWorkflow)
        {
            var newAppid = string.Empty;

            // Application rows are always copied; when the workflow is not copied,
            // CopyWithoutWorkFlow then resets the new rows to the start of their workflow.
            newAppid = CopyWithWorkFlow(copyWorkflow);

            if (!m_bCopyWF)
            {
                CopyWithoutWorkFlow();
            }
            return newAppid;
        }

        private string CopyWithWorkFlow(CopyWorkflow copyWorkflow)
        {
            string[] strRowValue;
            string strSQL;
            string lprogramType = string.Empty;

            // Reads the source application and all rows whose parent it is; non-Application rows
            // take m_NewAppId as their parent, so the Application-type row has to come before them
            // in this ApplicationType order.
            strSQL = "Select ApplicationID,ApplicationType,ApplicationLName,ApplicationSName, " +
                "ApplicationDuePeriod,ApplicationRiskPeriod, IncludeWeekends," +
                "SendEmailsAtAppRisk,CompanyID,ContractID " +
                "from AMS_Application where ApplicationId='" + EscapeSqlLiteral(copyWorkflow.ApplicationId) +
                "'  OR ParentApplicationID='" + EscapeSqlLiteral(copyWorkflow.ApplicationId) + "' order by ApplicationType";

            System.Data.DataSet dsApp = new System.Data.DataSet();

            dsApp = dbProvider.ExecuteDataset(CommandType.Text, strSQL);

            Object strNewParentId = null;
            // The list is rebuilt on every copy and is shared with SetCurrentWF and
            // CopyUploadedFiles.
            m_arAppIDList = new ArrayList();

            string newLongName = "";
            string newShortName = "";

            for (int i = 0, iCount = dsApp.Tables[0].Rows.Count; i < iCount; i++)
            {
                int iAppType = Convert.ToInt32(dsApp.Tables[0].Rows[i]["ApplicationType"]);

                // Each copied row gets its own new ID from the provider.
                string strNewAppId = dbProvider.GetNewID().ToString();

                newLongName = GetLongName(iAppType, copyWorkflow.WorkFlowName);
                newShortName = GetShortName(iAppType, copyWorkflow.WorkFlowName);

                if (iAppType == (int)AMS_ENUM.APPLICATION_TYPE.Application)
                {
                    m_NewAppId = strNewAppId;
                    lprogramType = strNewAppId;
                }
                else
                {
                    strNewParentId = m_NewAppId;
                    lprogramType = m_NewAppId;
                }
                //Adding value in Arraylist
                //i.e. New appid, newAppLongName, old AppId,Old App Long Name, new shortname,old short name
                strRowValue = new string[7];
                // Index 6 holds the application type; later code reads index 0 for the new ID, 2
                // for the source ID and 4 for the new short name, whose quotes are already doubled
                // by GetShortName.
                strRowValue[0] = strNewAppId.ToString();
                strRowValue[1] = newLongName;
                strRowValue[4] = newShortName;
                strRowValue[2] = dsApp.Tables[0].Rows[i]["ApplicationId"].ToString();
                strRowValue[3] = dsApp.Tables[0].Rows[i]["ApplicationLName"].ToString();
                strRowValue[5] = dsApp.Tables[0].Rows[i]["ApplicationSName"].ToString();
                strRowValue[6] = iAppType.ToString();
                m_arAppIDList.Add(strRowValue);

                //Company id at which it is to be copied
                string companyId = Convert.ToString(dsApp.Tables[0].Rows[i]["CompanyID"]);
                string contractId = Convert.ToString(dsApp.Tables[0].Rows[i]["ContractID"]);
                int duePeriod = Convert.ToInt32(dsApp.Tables[0].Rows[i]["ApplicationDuePeriod"]);
                int riskPeriod = Convert.ToInt32(dsApp.Tables[0].Rows[i]["ApplicationRiskPeriod"]);
                bool includeWeekends = Convert.ToInt32(dsApp.Tables[0].Rows[i]["IncludeWeekends"]) == 1;

                // The due date is counted from now over the contract's calendar for
                // ApplicationDuePeriod days, and the risk date is counted on from that due date
                // over ApplicationRiskPeriod.
                var dueDate = DateTimeHelper.GetUniversalDateTime(AMSWebApplication.AMS_APP.GetDueDate(dbProvider, DateTime.Now, contractId, duePeriod, includeWeekends, false));
                var riskDate = DateTimeHelper.GetUniversalDateTime(AMSWebApplication.AMS_APP.GetDueDate(dbProvider, Convert.ToDateTime(dueDate, DateTimeFormatInfo.InvariantInfo), contractId, riskPeriod, includeWeekends, true));

                //Increment the appseqnext
                int iDepShift = iAppType == (int)AMS_ENUM.APPLICATION_TYPE.Deployment ? 0 : 1;
                // The new row takes the current counter as its CompanyAppSeqNo; only
                // non-Deployment rows move it on. With a counter of 41, an application gets 41 and
                // leaves 42, and its deployment then gets 42 and leaves 42.
                strSQL = string.Format("Select CompanyAppSeqNext from AMS_Company Where CompanyID = '{0}'", companyId);
                int iCompAppSeqNext = Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, strSQL));
                strSQL = "UPDATE AMS_Company SET " +
                    "CompanyAppSeqNext = " + iCompAppSeqNext + "+" + iDepShift +
                    " WHERE CompanyID='" + companyId + "'";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                // INSERT ... SELECT copies most columns from the source row and replaces the ID,
                // long name, parent, upload date, due and risk dates, short name and sequence
                // number; UploadFileArea, MRNumber and ASUsername are set to NULL.
                strSQL = @"INSERT INTO AMS_Application
            (ApplicationID,ApplicationLName,CompanyID,ContractID,ParentApplicationID,
            UploadDate,UploadBy,DueDate ,TotalIssues,NewIssues,StatusSummary,UploadFileArea ,
            ApplicationType ,ApplicationSName, CompanyAppSeqNo, BUID,
            CurrentWFMajorItemID ,CurrentWFMinorItemID,WFIterationCount,IsWorkflowFrozen,
            MRNumber,ASUsername,TemplateID, IsTestApplication, AppStatusID, ApplicationDuePeriod, ApplicationRiskPeriod,
             IncludeWeekends , SendEmailsAtAppRisk, RiskDate)
            select '" + strNewAppId + "','" + newLongName + "',CompanyID, ContractID, ";

                // Until a non-Application row has been processed the parent is NULL; after that
                // every row gets the new Application ID as its parent.
                if (strNewParentId == null)
                {
                    strSQL += "NULL,";
                }
                else
                {
                    strSQL += "'" + strNewParentId + "', ";
                }

                strSQL += "'" + DateTimeHelper.GetUniversalDateTime()
                    + "', UploadBy, '" + dueDate + "', TotalIssues,NewIssues,StatusSummary,NULL," +
                    "ApplicationType, N'" + newShortName + "', " + iCompAppSeqNext +
                    ",BUID, CurrentWFMajorItemID,CurrentWFMinorItemID," +
                    "WFIterationCount,IsWorkflowFrozen,NULL,NULL,TemplateID," +
                    "IsTestApplication,AppStatusID,ApplicationDuePeriod,ApplicationRiskPeriod," +
                    "IncludeWeekends,SendEmailsAtAppRisk,'" + riskDate +
                    "' From AMS_Application A Where A.ApplicationId='" +
                   Convert.ToString(dsApp.Tables[0].Rows[i]["ApplicationId"]) + "'";

                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

            }
            // Returns the new ID of the latest Application-type row, or that row's own new ID when
            // it is that type.
            return lprogramType;
        }

        private void CopyWithoutWorkFlow()
        {
            string strSQL = string.Empty;
            // The workflow position of every copied application is reset first.
            SetCurrentWF();

            //Set the new AS userName for application
            if (!m_bServicer)
            {
                string strusername = "admin@servicer.example";

                // The query text is loaded from the provider's XML query file by key; placeholder
                // 0 takes the user name and placeholder 1 the new application ID.
                strSQL = dbProvider.GetQueryFromXmlFile("UpdateAppASUserNameAndSequenceNumber");
                strSQL = string.Format(strSQL, strusername, m_NewAppId);
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
            }
        }

        //Sets the deployment workflow and base application workflow to starting workflow
        private void SetCurrentWF()
        {
            string strSQL = string.Empty;

            // For each copied application, picks the first major item of its template by
            // SortOrder, then that item's first minor item, because ExecuteScalar returns the
            // first column of the first row.
            for (int i = 0; i < m_arAppIDList.Count; i++)
            {
                string strNewAppId = Convert.ToString(((string[])m_arAppIDList[i])[0]);

                strSQL =
                    "Select WFMajorItemId from AMS_WFMajorItemTpl A,AMS_Application B where ApplicationId='" +
                    strNewAppId + "' and A.TemplateId=B.TemplateId order by A.SortOrder";
                string strMajorItemId = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, strSQL));
                strSQL =
                    "Select WFMinorItemId from AMS_WFMinorItemTpl  where WFMajorItemId='" +
                    strMajorItemId + "' order by sortorder";

                // With no template rows both IDs become empty strings, since Convert.ToString of a
                // null scalar gives an empty string.
                string strMinorItemId = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, strSQL));
                // Issue counters and StatusSummary go back to 0, and WFIterationCount is set to
                // the InProgress value.
                strSQL = @" UPDATE AMS_Application 
                  SET TotalIssues = " + 0 + ", NewIssues=" + 0 + ", StatusSummary = " + 0 + ", WFIterationCount= "
                    + (int)AMS_ENUM.WFSTATUS.InProgress +
                    ", CurrentWFMajorItemID = '" + strMajorItemId + "', CurrentWFMinorItemID = '" + strMinorItemId +
                    "' WHERE ApplicationID = '" + strNewAppId + "'";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
            }
        }

        private string GetLongName(int iAppType, string applicationName)
        {
            // Deployment names are cut to 69 characters before the 11-character suffix is added,
            // so a 75-character name becomes 69 + 11 = 80 characters.
            string DepSuffix = "_deployment";
            string newLongName = applicationName.Trim();
            if (iAppType == (int)AMS_ENUM.APPLICATION_TYPE.Deployment)
            {
                if (newLongName.Length > 80 - DepSuffix.Length)
                    newLongName = newLongName.Substring(0, 80 - DepSuffix.Length);
                newLongName = newLongName + DepSuffix;
            }

            //Replace ' by '' so that it is accepted to insert into database
            newLongName = newLongName.Replace("'", "''");

            return newLongName;
        }

        private string GetShortName(int iAppType, string applicationName)
        {
            string newShortName = "";
            string strName = applicationName.Trim();

            newShortName = strName;
            // Short names keep at most 10 characters, and deployments add _dep, for up to 14;
            // "Accounting Suite" gives Accounting or Accounting_dep.
            if (strName.Length > 10)
            {
                newShortName = strName.Substring(0, 10);
            }

            if (iAppType == (int)AMS_ENUM.APPLICATION_TYPE.Deployment)
            {
                newShortName = newShortName + "_dep";
            }
            //Replace ' by '' so that it is accepted to insert into database
            newShortName = newShortName.Replace("'", "''");

            return newShortName;
        }

        /// <summary>
        /// Copies files and issues under impersonation, then adds an AMS_UploadedFiles row for each
        /// source file under the new application; when Impersonate returns false nothing is copied
        /// and no error is raised.
        /// </summary>
        private void CopyUploadedFiles(CopyWorkflow copyWorkflow)
        {
            ImpersonateUser iu = null;
            try
            {
                iu = new ImpersonateUser(dbProvider);
                if (iu.Impersonate())
                {
                    FolderFileCopy(copyWorkflow);
                    //Copy Issue
                    CopyIssues(copyWorkflow);
                    //Copy Uploaded Files Entry
                    string strSQL;
                    string newFileId;
                    for (int i = 0; i < m_arAppIDList.Count; i++)
                    {
                        // With the workflow copied, every copied application reads the files of
                        // its own source ID (index 2); without it, only the source application's
                        // rows tied to items with DataWFType = 1 are read, and the loop stops
                        // after the first entry.
                        if (m_bCopyWF)
                        {
                            strSQL = "Select * from AMS_UploadedFiles where  ApplicationId='" +
                                ((string[])m_arAppIDList[i])[2] + "'";
                        }
                        else
                        {
                            strSQL = "Select A.* from AMS_UploadedFiles A,AMS_ApplicationItem B Where A.ApplicationId='" +
                                EscapeSqlLiteral(copyWorkflow.ApplicationId) + "' and A.ApplicationId=B.applicationId " +
                                " and A.Dataminoritemid=B.itemId and B.DataWFType=1";
                            if (i > 0)
                                break;
                        }
                        System.Data.DataSet dsUpladedFiles = new System.Data.DataSet();

                        dsUpladedFiles = dbProvider.ExecuteDataset(CommandType.Text, strSQL);
                        for (int j = dsUpladedFiles.Tables[0].Rows.Count, k = 0; k < j; k++)
                        {
                            newFileId = dbProvider.GetNewID().ToString();
                            FileInfo file = new FileInfo(dsUpladedFiles.Tables[0].Rows[k]["ServerfilePath"].ToString());
                            int iFileType = Convert.ToInt32(dsUpladedFiles.Tables[0].Rows[k]["FileType"]);
                            // The new storage location comes from GetCopyLocation, using the new
                            // short name and the new application ID.
                            string copyLocation = GetCopyLocation(file, iFileType, (string)((string[])m_arAppIDList[i])[4], ((string[])m_arAppIDList[i])[0]);
                            // The VALUES list is positional: new file ID, new application ID,
                            // client path, copy location, current UTC date, size, user, status,
                            // file type and minor item, so it must follow the table's column
                            // order.
                            strSQL = "INSERT into AMS_UploadedFiles Values('" + newFileId + "','"
                                + ((string[])m_arAppIDList[i])[0] + "',N'" +
                                EscapeSqlLiteral(Convert.ToString(dsUpladedFiles.Tables[0].Rows[k]["ClientFilePath"])) + "',N'"
                                + EscapeSqlLiteral(copyLocation)
                                + "','"
                                + AdminStudio.Data.DateTimeHelper.GetUniversalDateTime()
                                + "', " + Convert.ToInt64(dsUpladedFiles.Tables[0].Rows[k]["FileSize"]) + ",'"
                                + Convert.ToString(dsUpladedFiles.Tables[0].Rows[k]["UserID"])
                                + "'," + Convert.ToInt32(dsUpladedFiles.Tables[0].Rows[k]["Status"]) + "," + Convert.ToInt32(dsUpladedFiles.Tables[0].Rows[k]["FileType"]);

                            // An empty DataMinorItemId is written as NULL rather than as an empty
                            // string.
                            if (dsUpladedFiles.Tables[0].Rows[k]["DataMinorItemId"].ToString() != "")
                            {
                                strSQL = strSQL + ",'" + Convert.ToString(dsUpladedFiles.Tables[0].Rows[k]["DataMinorItemId"]) + "'";
                            }
                            else
                            {
                                strSQL = strSQL + ",NULL ";
                            }
                            strSQL = strSQL + " )";
                            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

                            //Update Issues Entry

                            strSQL = "Update AMS_Issues Set UploadedFileID='" + newFileId +
                                "' WHERE UploadedFileID='" + Convert.ToString(dsUpladedFiles.Tables[0].Rows[k]["FileID"])
                                + "' AND ApplicationId='" + ((string[])m_arAppIDList[i])[0] + "'";
                            // Issue rows of the new application that still point at the old file
                            // ID are moved to the new file ID.
                            dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
                        }
                    }
                }
            }

            catch (Exception Ex)
            {
                // The bare throw keeps the original stack trace, and the finally block undoes
                // impersonation in every case.
                throw;
            }
            finally
            {
                if (iu != null)
                    iu.UndoImpersonation();
            }
        }

        private void FolderFileCopy(CopyWorkflow copyWorkflow)
        {
            //If there are no uploaded file then return
            string strSQL =
                "Select count(*) from AMS_UploadedFiles  Where  ApplicationId in(select Applicationid from AMS_Application where ApplicationId='" +
                EscapeSqlLiteral(copyWorkflow.ApplicationId) + "' Or ParentApplicationId='" + EscapeSqlLiteral(copyWorkflow.ApplicationId) + "')";

            // When neither the source application nor any of its children has uploaded files,
            // nothing is copied on disk.
            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, strSQL)) == 0)
            {
                return;
            }
            try
            {
                // A full copy takes every file, while a copy without workflow takes only the
                // selected files.
                if (m_bCopyWF)
                {
                    CopyAllFiles();
                }
                else
                {
                    CopySelectiveFiles(copyWorkflow);
                }
            }
            catch
            {
                // A failed full copy is not thrown on: the copy is switched to a non-workflow copy
                // and the new applications are reset to their first workflow item; a failed
                // selective copy is ignored.
                if (m_bCopyWF)
                {
                    m_bCopyWF = false;
                    SetCurrentWF();
                }
            }
        }
        #endregion CopyMethods

    }
}
