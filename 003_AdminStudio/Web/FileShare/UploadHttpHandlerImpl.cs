using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

using AdminStudio.Trace;
using AdminStudio.Data;
using AMSBusinessLayer;

namespace AdminStudio.Web.FileShare
{
    /// <summary>
    /// All per-request parse and database state lives in instance fields, which is why IsReusable
    /// returns false; one instance serves one upload from the first read to the redirect.
    /// </summary>
    public class UploadHttpHandlerImpl : IHttpHandler
    {
        /// <summary>
        /// Shared trace sink; every step logs through it, and each DataAccess and DbProviderFactory
        /// call receives it as well.
        /// </summary>
        WebTrace _traceLog = WebTrace.Instance;

        /// <summary>
        /// Passed unchanged to FileShareHelperEx.BuildFileList in PostUploadProcess; nothing in
        /// this class sets it.
        /// </summary>
        public bool AMSSyncFolderStructure { set; get; }

        /// <summary>
        /// Progress record that is stored again in Application[_uploadID] after each change, so
        /// other requests carrying the same upload ID can read bytes done, file count, errors and
        /// the done flag.
        /// </summary>
        private UploadProgress _uploadProgress = new UploadProgress();

        public string UploadLocation { get { return _uploadLocation; } set { _uploadLocation = value; } }
        /// <summary>
        /// ProcessRequest clamps this before any read. The field's 64 kB default, or any set value
        /// in the range above zero up to 5 MB, becomes the maximum size of each read in
        /// ProcessRemainingChunks.
        /// </summary>
        public long BufferSize { get { return _bufferSize; } set { _bufferSize = value; } }
        /// <summary>
        /// FinishUpload overwrites this with the progress page URL just before redirecting, so a
        /// value set from outside is not where the client ends up.
        /// </summary>
        public string RedirectUrl { get { return _redirectUrl; } set { _redirectUrl = value; } }

        /// <summary>
        /// Registers a file already placed at UploadLocation plus uploadFileName, without reading
        /// any request body. It loads the application type and dataset, fills the same fields the
        /// multipart parser would, resolves the application and company names, and then runs
        /// AddEntryToAMSDB. _httpContext is not set on this path.
        /// </summary>
        public void ProcessRequest(string UploadLocation, string applicaitonId, string UploadId, string UploadType, string ItemID, string uploadFileName, string personId)
        {
            _uploadLocation = UploadLocation;
            _amsApplicationID = applicaitonId;
            _uploadID = UploadId;
            _uploadFileType = UploadType;

            // Needs _amsApplicationID from the previous line; the type it returns selects which
            // application dataset GetApplicationDataSet loads.
            _amsAppType = GetAMSAppType();

            DataAccess dbAccess = new DataAccess(_traceLog);
            _amsAppDS = dbAccess.GetApplicationDataSet(_amsApplicationID, _amsAppType);

            _amsPersonID = personId;
            _amsItemID = ItemID;

            // Example: D:\Files and spec.doc give D:\Files\spec.doc. This path has no .pending
            // suffix, so ProcessUploadedEntry leaves the file in place, and its DELETE matches
            // only a pending row whose client path equals this same server path.
            _uploadPathWithFileName = Path.Combine(UploadLocation, uploadFileName);
            _clientFileWithFullPath = _uploadPathWithFileName;
            _fileName = uploadFileName;
            // The item ID doubles as the issue key that PostUploadProcess uses for IssueUpload
            // (type 6) files.
            _amsIssueID = _amsItemID;
            // This provider does the DELETE in ProcessUploadedEntry and the ID conversions and
            // inserts in PostUploadProcess.
            _dbProvider = DbProviderFactory.Create(_traceLog);

            DataAccess dataAccess = new DataAccess(_traceLog);
            DataSet includedAppsDS = dataAccess.GetDataSet("SELECT a.ApplicationSName, a.CompanyID, c.CompanyName " +
                                                              "FROM AMS_Application a, AMS_Company c WHERE a.CompanyID = c.CompanyID AND a.ApplicationID = '" + EscapeSql(_amsApplicationID) + "'");
            // Row 0 is read after checking only that a table came back, so the application ID is
            // expected to match a row. Unlike AMSDBPreProcessing, this lookup leaves
            // UploadLocation as passed in.
            if (includedAppsDS.Tables.Count > 0)
            {
                _amsAppName = includedAppsDS.Tables[0].Rows[0][0].ToString();
                string customer = includedAppsDS.Tables[0].Rows[0][1].ToString();
                _amsCustCompName = includedAppsDS.Tables[0].Rows[0][2].ToString();
                // The service company name defaults to the customer's own name and is replaced
                // only when AMS_ServiceCompanyJoin links the customer to a service company; with
                // several links the first returned row wins.
                _amsSvcCompName = _amsCustCompName;
                DataSet serviceDS = dataAccess.GetDataSet("SELECT c.CompanyName FROM AMS_Company c WHERE c.CompanyID IN " +
                                                              "(SELECT ServiceCompanyID FROM AMS_ServiceCompanyJoin WHERE CompanyID = '" + EscapeSql(customer) + "')");
                if (serviceDS.Tables.Count > 0 && serviceDS.Tables[0].Rows.Count > 0)
                {
                    _amsSvcCompName = serviceDS.Tables[0].Rows[0][0].ToString();
                }
            }

            AddEntryToAMSDB();
        }

        /// <summary>
        /// HTTP entry point. Any exception inside is logged and copied into the progress error. The
        /// finally block then undoes impersonation and calls FinishUpload, which redirects to the
        /// progress page even for requests that are not uploads.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                _httpContext = context;
                _httpApp = context.ApplicationInstance;

                _traceLog.LogVerbose("Inside ProcessRequest. Getting HttpWorkerRequest");

                _dbProvider = DbProviderFactory.Create(_traceLog);

                // Both names start as fresh database IDs with a .txt suffix. The upload path is
                // replaced once a file part's header is parsed; the raw name becomes the target
                // file when Raw=1 is given.
                _uploadPathWithFileName = _dbProvider.GetNewID().ToString() + ".txt";
                _rawTextFileName = _dbProvider.GetNewID().ToString() + ".txt";

                // The worker request gives direct access to the preloaded body and to
                // ReadEntityBody, so the body can be read and parsed in pieces as it arrives.
                _httpWorkerReq = (HttpWorkerRequest)((IServiceProvider)_httpApp.Context).GetService(typeof(HttpWorkerRequest));

                _traceLog.LogVerbose("Checking if it is a 'multipart/form-data' POST request");

                if (IsItUploadRequest())
                {
                    _traceLog.LogVerbose("Processing QueryString Parameters...");

                    if (GetQueryStringParams())
                    {
                        // Impersonation must succeed before any file is written, so that writes to
                        // the upload folder run under that account. On failure the whole body is
                        // skipped and FinishUpload still redirects.
                        if (_oImpersonateUser == null)
                            _oImpersonateUser = new ImpersonateUser(_dbProvider);

                        if (_oImpersonateUser.Impersonate())
                        {
                            _traceLog.LogVerbose(String.Format("Impersonating to user {0}", _oImpersonateUser.UserName));

                            _contentProcessed = 0;
                            // Content-Length sets the stopping point for ProcessRemainingChunks
                            // and the lastPart test in ProcessBodyContent. A missing or
                            // non-numeric header throws here and lands in the outer catch.
                            _contentLength = Convert.ToInt64(_httpWorkerReq.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentLength));
                            _traceLog.LogVerbose(String.Format("Content-Length is: {0}", _contentLength.ToString()));

                            // Example: a BufferSize of 0 or of 8 MB is replaced by 1 MB, while the
                            // 64 kB default passes unchanged.
                            if (BufferSize <= 0 || BufferSize > 5 * 1024 * 1024)
                                BufferSize = 1 * 1024 * 1024; //1MB

                            _traceLog.LogVerbose("Initializing Progress Indicators");

                            _uploadProgress.BytesDone = 0;
                            _uploadProgress.TotalBytes = _contentLength;
                            _uploadProgress.UploadStartedAt = DateTime.Now;
                            // Published before any body is read, so a progress request that
                            // arrives early sees TotalBytes with zero bytes done.
                            _httpContext.Application[_uploadID] = _uploadProgress;

                            _traceLog.LogVerbose("AMS Pre-processing; to get name of the upload folder, creating folder structure if required...");
                            // Must run before the body is parsed. It replaces the query-string
                            // UploadLocation with the folder for this application and file type,
                            // and every file path built in ProcessBodyContent is combined with it.
                            // It rethrows on failure, which skips body processing.
                            AMSDBPreProcessing();
                            _traceLog.LogVerbose(String.Format("Upload Location: {0}", _uploadLocation));

                            _traceLog.LogVerbose("Processing initial body POST content...");
                            // ProcessInitialBody returns false only when ProcessBodyContent
                            // reported a full disk; in that case the remaining chunks are not read
                            // at all.
                            if (ProcessInitialBody())
                            {
                                _traceLog.LogVerbose("Processing remaining chunks (if any)...");
                                ProcessRemainingChunks();
                            }
                        }
                        else
                        {
                            _traceLog.LogError(String.Format("Failed to impersonate user {0}", _oImpersonateUser.UserName));
                        }
                    }
                    else
                    {
                        // Reached only when UploadID is missing or empty, since that is the one
                        // parameter GetQueryStringParams treats as required.
                        _traceLog.LogError("Error while processing QueryString parameters");
                        _httpContext.ApplicationInstance.CompleteRequest();
                        _httpContext.Response.Redirect("uploadError.aspx?code=MissingUploadID");
                    }
                }
            }
            catch (Exception e)
            {
                _traceLog.LogError("ProcessRequest Threw : " + e.Message);
                // FinishUpload tests this text to decide whether to flush the streams before
                // redirecting.
                _uploadProgress.UploadError = e.Message;
            }
            finally
            {
                // Undo runs whenever an impersonator object exists, including when Impersonate
                // returned false.
                if (_oImpersonateUser != null)
                    _oImpersonateUser.UndoImpersonation();

                FinishUpload();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        // private methods
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal, for example
            // O'Neil becomes O''Neil. Null is returned as null, which string concatenation then
            // renders as nothing.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads the query string into fields. Only UploadID is required: the method returns false
        /// just when it is missing or empty. Every other parameter has its own try block, so a
        /// failure there is logged and the remaining parameters are still read. The outer catch
        /// also leaves the result true.
        /// </summary>
        private bool GetQueryStringParams()
        {
            bool success = true;

            try
            {
                try
                {
                    // A missing UploadID makes ToString throw on null; the catch turns that into a
                    // null ID, which the check below rejects.
                    _uploadID = _httpContext.Request.QueryString["UploadID"].ToString();
                }
                catch (Exception e)
                {
                    _traceLog.LogError("GetQueryStringParams: QueryString UploadID Threw: " + e.ToString());
                    _uploadID = null;
                }

                if ((_uploadID != null) && (_uploadID.Length > 0))
                {
                    _traceLog.LogVerbose(String.Format("GetQueryStringParams: Upload ID: {0}", _uploadID.ToString()));
                    try
                    {
                        // Reset first, so a missing or empty value falls through to the request
                        // folder below. AMSDBPreProcessing may replace this path later anyway.
                        UploadLocation = String.Empty;
                        if (_httpContext.Request.QueryString["UploadLocation"] != null)
                        {
                            if (_httpContext.Request.QueryString["UploadLocation"].ToString().Length > 0)
                                UploadLocation = _httpContext.Request.QueryString["UploadLocation"].ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        _traceLog.LogError("GetQueryStringParams: QueryString UploadLocation Threw: " + e.ToString());
                        //uploadLocation remains unchanged...
                    }

                    if ((UploadLocation == null) || (UploadLocation.Length <= 0))
                    {
                        // MapPath(".") resolves to the physical folder of the current request's
                        // path.
                        UploadLocation = _httpContext.Request.MapPath(".");
                    }
                    try
                    {
                        _uploadFileType = String.Empty;
                        if (_httpContext.Request.QueryString["FileType"] != null)
                        {
                            if (_httpContext.Request.QueryString["FileType"].ToString().Length > 0)
                                _uploadFileType = _httpContext.Request.QueryString["FileType"].ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        _traceLog.LogError("GetQueryStringParams: QueryString FileType Threw: " + e.ToString());
                        //Make sure the fileType is not null;
                    }
                    if ((_uploadFileType == null) || (_uploadFileType.Length <= 0))
                    {
                        // Default type when FileType is absent. It has to match one of the
                        // case-sensitive names in ProcessInitialBody's switch, where Doc maps to
                        // code 3.
                        _uploadFileType = "Doc";
                    }

                    // Get the app ID
                    try
                    {
                        _amsApplicationID = String.Empty;
                        if (_httpContext.Request.QueryString["AppID"] != null)
                        {
                            if (_httpContext.Request.QueryString["AppID"].ToString().Length > 0)
                            {
                                _amsApplicationID = _httpContext.Request.QueryString["AppID"].ToString();
                                _uploadProgress.AMSApplicationID = _amsApplicationID;

                                // AppID is the only trigger for loading the application type and
                                // dataset on this path. Without it _amsAppDS stays null, and the
                                // dataset work in PostUploadProcess ends in that method's catch.
                                _amsAppType = GetAMSAppType();

                                DataAccess dbAccess = new DataAccess(_traceLog);
                                _amsAppDS = dbAccess.GetApplicationDataSet(_amsApplicationID, _amsAppType);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _traceLog.LogError("GetQueryStringParams: QueryString Application ID Threw: " + e.ToString());
                    }
                    _traceLog.LogVerbose(String.Format("GetQueryStringParams: File Type: {0}\t\tApplication ID: {1}", _uploadFileType, _amsApplicationID));

                    // Get the PersonID
                    try
                    {
                        _amsPersonID = String.Empty;
                        if (_httpContext.Request.QueryString["PersonID"] != null)
                        {
                            if (_httpContext.Request.QueryString["PersonID"].ToString().Length > 0)
                                _amsPersonID = _httpContext.Request.QueryString["PersonID"].ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        _traceLog.LogError("GetQueryStringParams: QueryString Person ID Threw: " + e.ToString());
                    }

                    //Get the amsItemID (if the upload file is of type Doc)
                    try
                    {
                        // Both IDs are cleared first, so an absent ItemID leaves them empty. The
                        // same value serves as the application item ID and as the issue key for
                        // IssueUpload files.
                        _amsItemID = _amsIssueID = String.Empty;
                        if (_httpContext.Request.QueryString["ItemID"] != null)
                        {
                            if (_httpContext.Request.QueryString["ItemID"].ToString().Length > 0)
                            {
                                _amsItemID = _httpContext.Request.QueryString["ItemID"].ToString();
                                _amsIssueID = _amsItemID;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _traceLog.LogError("GetQueryStringParams: QueryString Item ID Threw: " + e.ToString());
                    }
                    _traceLog.LogVerbose(String.Format("GetQueryStringParams: Person ID: {0}\t\tApplication ITEM ID: {1}", _amsPersonID, _amsItemID));

                    //Get the Raw Flag
                    try
                    {
                        _writeRawText = false;
                        if (_httpContext.Request.QueryString["Raw"] != null)
                        {
                            // Only the exact value 1 turns on raw mode. The target name then comes
                            // from _rawTextFileName, which ProcessRequest sets before this method
                            // runs.
                            if (_httpContext.Request.QueryString["Raw"] == "1")
                            {
                                _fileName = _rawTextFileName;
                                _traceLog.LogVerbose(String.Format("GetQueryStringParams: Raw File Name: {0}", _fileName));
                                _writeRawText = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _traceLog.LogError("GetQueryStringParams: QueryString Raw Threw: " + e.ToString());
                    }
                }
                else
                {
                    _traceLog.LogError("GetQueryStringParams: Required Upload ID is either null or is an empty string.");
                    success = false;
                }
            }
            catch (Exception e)
            {
                _traceLog.LogError(String.Format("GetQueryStringParams: Exception: {0}", e.ToString()));
            }

            return success;
        }

        /// <summary>
        /// Parses one chunk of the request body and appends file bytes to the current target file.
        /// State from earlier chunks (boundary, open file part, carried bytes, target path) lives
        /// in fields, so calls must follow the body's order. The return value feeds the stop
        /// decision in ProcessInitialBody and ProcessRemainingChunks.
        /// </summary>
        private bool ProcessBodyContent(byte[] bodyContent)
        {
            bool success = true;
            try
            {
                long preloadedContentLength = bodyContent.Length;

                if (preloadedContentLength <= 0) return success;

                // what the last part left unread comes first
                bool lastPart = _contentProcessed + preloadedContentLength >= _contentLength;
                // Lines held back by the previous call go in front of the new bytes, so a line
                // split across two reads is parsed whole.
                bodyContent = _carriedBytes.Concat(bodyContent).ToArray();
                _carriedBytes = new byte[0];

                long uploadInfoOffset = 0;
                // Collects file bytes from this chunk only. File data comes from lines of the
                // combined chunk, so it cannot outgrow this buffer. The buffer is flushed to disk
                // at a boundary or at the end of the call.
                byte[] uploadInfoBytes = new byte[bodyContent.Length];

                if (_writeRawText == true)
                {
                    // Raw mode skips multipart parsing and appends every received byte to the raw
                    // text file inside UploadLocation.
                    _uploadPathWithFileName = Path.Combine(UploadLocation, _rawTextFileName);
                    _traceLog.LogVerbose(String.Format("Writing raw upload text into {0}", _uploadPathWithFileName));
                    
                    // Just write the whole file
                    uploadInfoOffset = bodyContent.Length;
                    uploadInfoBytes = bodyContent;
                }

                else
                {
                    ByteString currentLine = null;

                    ByteParser parser = new ByteParser(bodyContent);

                    // a line is read with the two after it: from the third last line end on, the lines wait for the next part
                    int carryFrom = bodyContent.Length + 1;
                    for (int i = 0; i < 3 && !lastPart; i++)
                        carryFrom = carryFrom > 1 ? Array.LastIndexOf(bodyContent, (byte)10, carryFrom - 2) + 1 : 0;

                    do
                    {
                        if ((success == false))
                            break;

                        // Bytes from carryFrom on are saved, not parsed; the next read completes
                        // them. Carried bytes are never added to _contentProcessed, so the
                        // lastPart test still matches the request's real length.
                        if (parser.CurrentOffset >= carryFrom)
                        {
                            _carriedBytes = bodyContent.Skip(parser.CurrentOffset).ToArray();
                            break;
                        }

                        currentLine = parser.ReadLine();

                        if (currentLine == null)
                            break;

                        // The first non-empty line of the body is the opening boundary line. It is
                        // kept in a field for the whole request, and every later line is compared
                        // with it.
                        if ((_boundryStringWithNewLine == null) && (!currentLine.IsEmpty)) // First line of the multipart message body
                        {
                            _boundryStringWithNewLine = currentLine.GetString();
                            _boundryStringWithNewLineLength = _boundryStringWithNewLine.Length;
                        }
                        else
                        {
                            // Lines are compared as strings but copied as bytes, so file content
                            // is written byte for byte even when it is not text.
                            string line = currentLine.GetString();
                            //Look for boundry
                            if (_handlingData && currentLine.Length <= _boundryStringWithNewLineLength && currentLine[0] == (Byte)'-' && line.CompareTo(_boundryStringWithNewLine) == 0)
                            {
                                // Need to remove the CRLF from the content
                                if (uploadInfoOffset > 1 && _fileName.Length > 0 && uploadInfoBytes.Length >= 2 && uploadInfoBytes[uploadInfoOffset - 2] == 13 && uploadInfoBytes[uploadInfoOffset - 1] == 10)
                                {
                                    uploadInfoOffset -= 2;
                                }

                                // A line equal to the opening boundary, seen while file data is
                                // open, ends the current file part. The CRLF before it belongs to
                                // the delimiter and was dropped above; the rest of this chunk's
                                // data is appended to the .pending file, and the file is then
                                // registered. FileMode.Append creates the file when earlier chunks
                                // wrote nothing to it.
                                FileStream _fs = new FileStream(_uploadPathWithFileName, FileMode.Append);
                                _fs.Write(uploadInfoBytes, 0, (int)uploadInfoOffset);
                                _fs.Close();

                                uploadInfoOffset = 0;
                                // Add an entry for this file and insert it into the database
                                try
                                {
                                    _traceLog.LogVerbose(String.Format("Adding an entry for file '{0}' into AMS database", _fileName));
                                    // Registration runs once per completed file part. Its errors
                                    // are logged here, so a database failure does not stop the
                                    // parse of later parts.
                                    AddEntryToAMSDB();
                                }
                                catch (Exception e)
                                {
                                    _traceLog.LogError("Adding an entry for file threw : " + e.ToString());
                                }

                                // Clearing the flag makes the next lines be scanned for the next
                                // part's Content-Disposition header instead of being copied.
                                _handlingData = false;
                            }
                            else if (_handlingData)
                            {
                                // Copies the line's bytes as ReadLine returned them into this
                                // chunk's buffer; only the boundary branch above trims the final
                                // CRLF.
                                foreach (byte b in currentLine.GetBytes())
                                    uploadInfoBytes[uploadInfoOffset++] = b;
                            }
                            //Get file information
                            else if (line.IndexOf("Content-Disposition: form-data;") == 0)
                            {
                                // Example header: Content-Disposition: form-data; name="f";
                                // filename="C:\docs\a.txt" followed by CRLF. After the CRLF is
                                // cut, start + 10 skips filename=" and the trailing quote is
                                // dropped, giving the client path C:\docs\a.txt; the last
                                // backslash then yields a.txt. Without a backslash the name is the
                                // text between the quotes. Parts without filename= are plain form
                                // fields and are ignored.
                                int start = line.IndexOf("filename=");
                                int count;
                                if (start > 0)
                                {
                                    count = line.Length - 2;
                                    line = line.Substring(0, count);
                                    _clientFileWithFullPath = line.Substring(start + 10, count - (start + 10) - 1);
                                    int endpos = line.LastIndexOf("\\");
                                    if (endpos > 0)
                                        _fileName = line.Substring(endpos + 1, count - endpos - 2);
                                    else
                                        _fileName = line.Substring(start + 10, count - (start + 11));

                                    try
                                    {
                                        if (_fileName.Length > 0)
                                        {
                                            // The progress entry uses the name as the client sent
                                            // it, before any _1 or _2 suffix added below.
                                            FileInfo fileInfo =new FileInfo(Path.Combine(UploadLocation, _fileName));

                                            //add fileinfo to progress object
                                            _uploadProgress.UploadFilesDetails.Add(fileInfo);

                                            _uploadProgress.FilesCount++;
                                            _httpContext.Application[_uploadID] = _uploadProgress;
                                            _uploadPathWithFileName = Path.Combine(UploadLocation, _fileName);

                                            //if fileExists -->change it name
                                            try
                                            {
                                                // Example: if a.txt exists the name becomes a_1.txt,
                                                // then a_2.txt if that exists too. The base name is
                                                // taken once, so suffixes never stack; _fileName
                                                // follows the renamed file.
                                                int counter = 0;
                                                string fileNoExt = Path.GetFileNameWithoutExtension(_uploadPathWithFileName);
                                                string dir = Path.GetDirectoryName(_uploadPathWithFileName);
                                                while (File.Exists(_uploadPathWithFileName))
                                                {
                                                    counter++;
                                                    string newName = fileNoExt + "_" + counter.ToString() + Path.GetExtension(_uploadPathWithFileName);
                                                    _fileName = newName;
                                                    _uploadPathWithFileName = Path.Combine(dir, newName);   
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                _traceLog.LogError("ProcessBodyContent : Generating File Name Threw : " + e.ToString());
                                            }

                                            // Data is written under name.pending while the part is
                                            // incomplete. ProcessUploadedEntry removes the suffix
                                            // once the closing boundary arrives, and the pending
                                            // row from ProcessInitialBody stores this suffixed
                                            // path.
                                            _uploadPathWithFileName += ".pending";

                                            _traceLog.LogVerbose(string.Format("_uploadPathWithFileName: {0}", _uploadPathWithFileName));
                                           
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _traceLog.LogError("ProcessBodyContent : Processing File : " + e.ToString());
                                    }
                                  
                                    // Skips the two lines after Content-Disposition, which the
                                    // code takes to be the Content-Type line and the blank line
                                    // before the data; this is why three lines are held back at a
                                    // chunk's end. A part with an empty filename leaves the data
                                    // flag off, so its content is ignored.
                                    currentLine = parser.ReadLine();
                                    currentLine = parser.ReadLine();
                                    if (_fileName.Length > 0)
                                    {
                                        _handlingData = true;
                                    }                                        
                                }
                            }
                        }
                    } while (currentLine != null);
                }

                // Flushes file data collected in this chunk that no boundary has closed yet; in
                // raw mode this writes the whole chunk.
                if (uploadInfoOffset > 0 && _fileName.Length > 0)
                {
                    // Need to remove the CRLF from the content, if a boundary follows: the next part tells
                    if (uploadInfoOffset > 1 && _fileName.Length > 0 && uploadInfoBytes.Length >= 2 && uploadInfoBytes[uploadInfoOffset - 2] == 13 && uploadInfoBytes[uploadInfoOffset - 1] == 10)
                    {
                        uploadInfoOffset -= 2;
                        // A trailing CRLF may belong to the file or to a boundary still to come,
                        // so on non-final parts it is not written but put in front of the carried
                        // bytes. The next call reads it as a line of its own, and it is either
                        // copied back as data or dropped by the boundary branch.
                        if (!lastPart)
                            _carriedBytes = new byte[] { 13, 10 }.Concat(_carriedBytes).ToArray();
                    }

                    FileStream _fs = new FileStream(_uploadPathWithFileName, FileMode.Append);
                    _fs.Write(uploadInfoBytes, 0, (int)uploadInfoOffset);
                    _fs.Close();
                }

                // Only the bytes newly read from the request are counted, so after the last read
                // _contentProcessed equals Content-Length and ProcessRemainingChunks stops.
                _contentProcessed += preloadedContentLength;

                _uploadProgress.BytesDone = _contentProcessed;
            }
            catch (Exception eExc)
            {
                _traceLog.LogError("Prcoess Body Content : Threw : " + eExc.ToString());

                if (_uploadProgress.UploadError.Equals(String.Empty) == true)
                {
                    // Only a disk-full error makes the method return false and records the
                    // message. The first recorded error is kept, because this branch needs
                    // UploadError to be empty. Any other exception is logged only and leaves the
                    // result true.
                    if (eExc.Message.ToLower().StartsWith("there is not enough space on the disk."))
                    {
                        _uploadProgress.UploadError = eExc.Message;
                        _uploadError = eExc.Message;
                        success = false;
                    }
                }
            }
            finally
            {
                // Stored even after an exception, so readers of the progress entry see the latest
                // counts and any error.
                _httpContext.Application[_uploadID] = _uploadProgress;
            }
            return success;

        } // ProcessBodyContent

        /// <summary>
        /// True only for a multipart/form-data request that carries a body. Any exception here is
        /// logged and the request is treated as not an upload.
        /// </summary>
        private bool IsItUploadRequest()
        {
            bool uploadRequest = false;
            try
            {
                if (_httpContext.Request.ContentType.IndexOf("multipart/form-data") > -1)
                {
                    if (_httpWorkerReq.HasEntityBody() || _httpContext.Request.ContentLength > 0) // Mono's HasEntityBody always answers false
                    {
                        uploadRequest = true;
                    }
                    else
                    {
                        uploadRequest = false;
                    }
                }
            }
            catch (Exception e)
            {
                _traceLog.LogError("IsItUploadRequest Threw : " + e.ToString());
            }
            return uploadRequest;
        }

        // Returns TRUE if processing should continue, FALSE otherwise
        private bool ProcessInitialBody()
        {
            bool processSuccess = false;

            try
            {
                // The preloaded body is whatever the server had already read before the handler
                // ran. Its size varies, and the rest comes from ReadEntityBody.
                byte[] preloadedBodyContent = _httpWorkerReq.GetPreloadedEntityBody();
                _traceLog.LogVerbose(String.Format("PreloadedEntityBody size: {0}", preloadedBodyContent.Length.ToString()));

                // Process all the streams, chunk by chunk
                processSuccess = ProcessBodyContent(preloadedBodyContent);

                // Same codes as PostUploadProcess's switch, which also maps Package to 1. An
                // unknown type throws only after the first chunk was parsed and written.
                int amsFileType = 0;
                switch (_uploadFileType)
                {
                    case "App":
                        amsFileType = 1;
                        break;

                    case "Dep":
                        amsFileType = 2;
                        break;

                    case "Doc":
                        amsFileType = 3;
                        break;

                    case "IssueUpload":
                        amsFileType = 6;
                        break;

                    case "CustDownload":
                        amsFileType = 7;
                        break;

                    default:
                        throw new Exception("Unknown File Type: " + _uploadFileType);
                }


                DataAccess dbAccess = new DataAccess(_traceLog);
                // insert the entry with status 4 (pending)
                string strInsert = "INSERT INTO "
                    + "AMS_UPLOADEDFILES (FILEID,APPLICATIONID,CLIENTFILEPATH,SERVERFILEPATH,UPLOADDATE,FILESIZE,USERID,STATUS,FILETYPE)"
                    + " VALUES("
                    + "'" + _dbProvider.GetNewID() + "',"
                    + "'" + EscapeSql(_amsApplicationID) + "', "
                    + "N'" + _clientFileWithFullPath.Replace("'", "''") + "', "
                    + "N'" + _uploadPathWithFileName.Replace("'", "''") + "',"
                    + "'" + DateTimeHelper.GetUniversalDateTime() + "',"
                    + "0,"
                    + "'" + EscapeSql(_amsPersonID) + "',"
                    + 4 + ","
                    + amsFileType + ")";

                // A pending row (status 4, size 0) is inserted only when a file part is still open
                // after the first chunk, or in raw mode. ProcessUploadedEntry deletes it by client
                // path, suffixed server path and status once the part completes. Files finished
                // inside the first chunk were already registered and get no pending row.
                if (_handlingData || _writeRawText)
                    _dbProvider.ExecuteNonQuery(CommandType.Text, strInsert);
            }
            catch (Exception e)
            {
                _traceLog.LogError("ProcessInitialBody threw : " + e.ToString());
                // Rethrowing sends the error to ProcessRequest's catch, which records it as the
                // upload error and skips ProcessRemainingChunks.
                throw e;
            }

            return processSuccess;
        } // ProcessInitialBody

        // Returns TRUE if processing should continue, FALSE otherwise
        private bool ProcessRemainingChunks()
        {
            // Reads the rest of the body in reads of at most BufferSize bytes until
            // _contentProcessed reaches Content-Length. Example: 3,000 kB in total with 200 kB
            // preloaded and a 1,000 kB buffer gives reads of 1,000, 1,000 and 800 kB.
            bool processSuccess = true;

            try
            {
                if (_httpWorkerReq.IsEntireEntityBodyIsPreloaded() == false)
                {
                    do
                    {
                        long remainingBytes = _contentLength - _contentProcessed;
                        byte[] remainingBodyContent = null;

                        if (remainingBytes >= _bufferSize)
                        {
                            remainingBodyContent = new byte[_bufferSize];
                        }
                        else
                        {
                            remainingBodyContent = new byte[remainingBytes];
                        }

                        // Let us want to read out of bounds (user got an error)...
                        if (processSuccess == false)
                        {
                            // After a disk-full result the loop makes one last read of all
                            // remaining bytes without parsing them, then ends because
                            // _contentProcessed is forced to Content-Length.
                            _contentProcessed = _contentLength;
                            remainingBodyContent = new byte[remainingBytes];
                        }

                        int bytesRead = _httpWorkerReq.ReadEntityBody(remainingBodyContent, remainingBodyContent.Length);
                        // A read that returns no bytes ends the loop, since _contentProcessed
                        // would otherwise never advance.
                        if (bytesRead <= 0)
                            break;
                        // Trimming to the bytes actually read keeps ProcessBodyContent from
                        // parsing zero padding and keeps its byte count exact.
                        if (bytesRead < remainingBodyContent.Length)
                            Array.Resize(ref remainingBodyContent, bytesRead);

                        //This also allows us to error out of ReadEntityBody early
                        if (processSuccess == true)
                            processSuccess = ProcessBodyContent(remainingBodyContent);
                    }
                    while (_contentProcessed < _contentLength);
                }
            }
            catch (Exception eProc)
            {
                _traceLog.LogError("ProcessRemainingChunks Threw:" + eProc.ToString());
                processSuccess = false;

                // Rethrown so ProcessRequest records the message as the upload error.
                throw eProc;
            }

            return processSuccess;
        } // ProcessRemainingChunks

        /// <summary>
        /// Runs last on every path of ProcessRequest(HttpContext). It marks the upload done,
        /// publishes the final progress, and sends the client to the progress page with the same
        /// upload ID.
        /// </summary>
        private void FinishUpload()
        {
            _uploadProgress.UploadEndedAt = DateTime.Now;
            _uploadProgress.IsUploadDone = true;
            _httpContext.Application[_uploadID] = _uploadProgress;

            if (_uploadProgress.UploadError.Trim() != "")
                _httpContext.Response.OutputStream.Flush();

            _httpContext.ApplicationInstance.CompleteRequest();
            // UploadLocation goes into the query string with spaces and newlines removed, for
            // example D:\Up Files\x becomes D:\UpFiles\x.
            _redirectUrl = "ProgressBar.aspx?UploadID=" + _uploadID + "&UploadLocation=" + _uploadLocation.Replace(" ", String.Empty).Replace(Environment.NewLine, String.Empty);

            if (_uploadProgress.UploadError.Trim() != "")
                _httpContext.Request.InputStream.Flush();

            // Passing true ends the response once the redirect is issued.
            _httpContext.Response.Redirect(_redirectUrl, true);
        }

        /// <summary>
        /// Falls back to type 2 when the query fails, returns no row or gives a non-numeric value;
        /// the error is only logged.
        /// </summary>
        private int GetAMSAppType()
        {
            int appType = 2;
            try
            {
                _traceLog.LogVerbose("Getting AMS application Type...");
                DataAccess dbAccess = new DataAccess(_traceLog);
                DataSet dsAppType = dbAccess.GetDataSet("SELECT ApplicationType FROM AMS_Application WHERE ApplicationID='" + EscapeSql(_amsApplicationID) + "'");
                appType = Convert.ToInt32(dsAppType.Tables[0].Rows[0][0]);
            }
            catch (Exception e)
            {
                _traceLog.LogError("GetAMSAppType Threw : " + e.ToString());
            }
            return appType;
        }

        /// <summary>
        /// Picks the upload folder from the application short name, the customer company and the
        /// service company (the customer's name when no service company is linked), using the
        /// FileShareHelper path for the file type. When the lookup returns no table, UploadLocation
        /// stays as the query string or request folder set it. Errors are rethrown, so
        /// ProcessRequest skips the body.
        /// </summary>
        private void AMSDBPreProcessing()
        {
            try
            {
                _traceLog.LogVerbose("Inside AMSDBPreProcessing()");
                DataAccess dataAccess = new DataAccess(_traceLog);
                DataSet includedAppsDS = dataAccess.GetDataSet("SELECT a.ApplicationSName, a.CompanyID, c.CompanyName " +
                                                                 "FROM AMS_Application a, AMS_Company c WHERE a.CompanyID = c.CompanyID AND a.ApplicationID = '" + EscapeSql(_amsApplicationID) + "'");
                if (includedAppsDS.Tables.Count > 0)
                {
                    string applicationSName = includedAppsDS.Tables[0].Rows[0][0].ToString();
                    _amsAppName = applicationSName;
                    _uploadProgress.AMSApplicationName = _amsAppName;
                    string customer = includedAppsDS.Tables[0].Rows[0][1].ToString();
                    string custcompname = includedAppsDS.Tables[0].Rows[0][2].ToString();

                    _amsCustCompName = custcompname;

                    string sername = custcompname;
                    DataSet serviceDS = dataAccess.GetDataSet("SELECT c.CompanyName FROM AMS_Company c WHERE c.CompanyID IN " +
                                                                  "(SELECT ServiceCompanyID FROM AMS_ServiceCompanyJoin WHERE CompanyID = '" + EscapeSql(customer) + "')");

                    if (serviceDS.Tables.Count > 0 && serviceDS.Tables[0].Rows.Count > 0)
                    {
                        sername = serviceDS.Tables[0].Rows[0][0].ToString();
                    }

                    _amsSvcCompName = sername;

                    switch (_uploadFileType)
                    {
                        case "Doc":
                            UploadLocation = FileShareHelper.GetDocUploadPath(sername, custcompname, applicationSName, _amsApplicationID);
                            break;
                        case "App":
                            UploadLocation = FileShareHelper.GetAppUploadPath(sername, custcompname, applicationSName, _amsApplicationID);
                            break;
                        case "Dep":
                            UploadLocation = FileShareHelper.GetDepUploadPath(sername, custcompname, applicationSName, _amsApplicationID);
                            break;
                        case "IssueUpload":
                            UploadLocation = FileShareHelper.GetIssueFileUploadPath(sername, custcompname, applicationSName, _amsApplicationID);
                            break;
                        case "CustDownload":
                            UploadLocation = FileShareHelper.GetDownloadPath(sername, custcompname, applicationSName, _amsApplicationID);
                            break;
                        default:
                            // An unrecognised type still gets an application-upload folder, built
                            // from fixed unknown names and a newly generated ID.
                            UploadLocation = FileShareHelper.GetAppUploadPath("Unknown Service Company", // Service company
                                                                         "Unknown Customer Company", // Customer Company
                                                                         "Unknown Application And Unknown Upload Type", // Application Name
                                                                         Convert.ToString(_dbProvider.GetNewID())); // Application ID
                            break;

                    } // switch (_uploadFileType)
                }

                _traceLog.LogVerbose(String.Format("Upload Location for {0} type of file is {1}", _uploadFileType, UploadLocation));
            }
            catch (Exception e)
            {
                _traceLog.LogError("AMSDBPreProcessing Threw : " + e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// Completes registration of one finished file: it renames the file out of .pending,
        /// deletes its pending row, and hands names and IDs to PostUploadProcess. Any failure,
        /// including a MoveTo that throws because the target name exists, is only logged so the
        /// caller can go on.
        /// </summary>
        private void AddEntryToAMSDB()
        {
            try
            {
                ProcessUploadedEntry();

                ProcessInfo info = new ProcessInfo();
                info.guidApp = _amsApplicationID;
                info.strAppItemID = _amsItemID;
                info.strAppName = _amsAppName;
                info.strCustomerCompany = _amsCustCompName;
                info.strNewFileClientPath = _clientFileWithFullPath;
                // Only the file name, with any _1 suffix, is passed as the server path.
                info.strNewFileServerPath = _fileName;
                info.strNewFileType = _uploadFileType;
                info.strServiceCompany = _amsSvcCompName;
                info.strUserID = _amsPersonID;

                _traceLog.LogVerbose(String.Format("Process Info Values: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}",
                    info.strAppItemID, info.strAppName, info.strCustomerCompany, info.strNewFileClientPath, info.strNewFileServerPath, info.strNewFileType, info.strServiceCompany, info.strUserID));

                PostUploadProcess(info);
            }
            catch (Exception e)
            {
                _traceLog.LogError("AddEntryToAMSDB Threw : " + e.ToString());
            }
        }

        /// <summary>
        /// Example: D:\Files\a.txt.pending is moved to D:\Files\a.txt, because Path.ChangeExtension
        /// with null drops only the last extension. The DELETE still uses the suffixed path, since
        /// that is the path stored in the pending row; the field loses the suffix only afterwards.
        /// </summary>
        private void ProcessUploadedEntry()
        {
            //get file is exist with named fileName+pending
            FileInfo fi = new FileInfo(_uploadPathWithFileName);
            
            if (fi.Extension.ToLower().Equals(".pending"))
            {
                string newFileName = Path.ChangeExtension(fi.FullName, null);
                fi.MoveTo(newFileName);
            }
            
            //when client drop box upload file the file name created with .pending 
            string sql = "DELETE FROM AMS_UPLOADEDFILES WHERE CLIENTFILEPATH = '" + _clientFileWithFullPath.Replace("'", "''")
                + "' AND SERVERFILEPATH = '" + _uploadPathWithFileName.Replace("'", "''")  
                + "' AND STATUS =" + 4;

                _dbProvider.ExecuteNonQuery(CommandType.Text, sql);

                // Later steps (DataText, the import-format check and the audit trail) use this
                // final path without .pending.
                _uploadPathWithFileName = _uploadPathWithFileName.Replace(".pending","");
            
        }

        /// <summary>
        /// Syncs the in-memory application dataset with the files BuildFileList reports, then
        /// writes it back. Each listed file that has no AMS_UploadedFiles row with the same name
        /// and type code is added, not only the file just uploaded. It then marks the application
        /// item submitted, stores the path in DataText, handles integration-reference files,
        /// persists both tables, writes an audit entry and links new issue files. An error anywhere
        /// skips the rest and is only logged.
        /// </summary>
        private void PostUploadProcess(ProcessInfo pInfo)
        {
            try
            {
                NameValueCollection uploadedIssueAttachment = new NameValueCollection(); //Stays empty if the file upload type is NOT 'Issue'

                bool bExist = false;

                //building filedetails-> dir path
                List<UploadFileInfo> DictFiles = new List<UploadFileInfo>(FileShareHelperEx.BuildFileList(pInfo.strServiceCompany, pInfo.strCustomerCompany, pInfo.strAppName, pInfo.guidApp, AMSSyncFolderStructure));

                foreach (UploadFileInfo _Kfi in DictFiles)
                {
                    string filename = Path.GetFileName(_Kfi.info.FullName.ToString());
                    int type = 0;
                    switch (_Kfi.UploadType)
                    {
                        case "App":
                            type = 1;
                            break;

                        case "Dep":
                            type = 2;
                            break;

                        case "Doc":
                            type = 3;
                            break;

                        case "IssueUpload":
                            type = 6;
                            break;

                        case "CustDownload":
                            type = 7;
                            break;

                        case "Package":
                            type = 1;
                            break;

                        default:
                            // An unrecognised type jumps to this method's catch and skips all
                            // remaining work, including persisting the dataset.
                            throw new Exception("Unknown upload file type : " + _Kfi.UploadType);
                    }

                    bExist = false;

                    // Matches on bare file name and type code only, so a same-named file of the
                    // same type in another folder counts as already present.
                    foreach (DataRow dr in _amsAppDS.Tables["AMS_UploadedFiles"].Rows)
                    {
                        string savedName = Path.GetFileName(dr["ServerFilePath"].ToString());
                        int savedType = Convert.ToInt32(dr["FileType"]);
                        if (filename.Equals(savedName) && (type == savedType))
                        {
                            bExist = true;
                            break;
                        }
                    }

                    // Same value on every pass: the minor item of the application item named by
                    // _amsItemID, or empty when none matches.
                    pInfo.strMinorItemID = GetMinorItem();

                    if (!bExist)
                    {
                        _traceLog.LogVerbose(String.Format("Entry for file '{0}' not found in the database. Adding an entry.", filename));
                        string fileID = FileShareHelperEx.AddNewOrExternalFile(_Kfi, _amsAppDS.Tables["AMS_UploadedFiles"], pInfo, _dbProvider);

                        if (type == 6) //Issue
                        {
                            string issueId = _amsIssueID; // primary key: issue id
                            // NameValueCollection.Add with an existing key joins the values with
                            // commas, so two new issue files for one issue reach the UPDATE as one
                            // comma-separated value.
                            uploadedIssueAttachment.Add(issueId, fileID);// To be used later to UPDATE the Issue Table by setting this fileID
                        }
                    }
                    else
                    {
                        _traceLog.LogVerbose(String.Format("Entry for file '{0}' already exists in the database. ", filename));
                        continue;
                    }
                }

                // Application item row for the request's item ID. When it is missing, the submit
                // fields, the import-format branch and the audit entry are all skipped.
                DataRow[] drs = _amsAppDS.Tables["AMS_ApplicationItem"].Select("ApplicationItemID = '" + pInfo.strAppItemID + "'");

                string oldValue = null;
                if (drs.Length > 0)
                {
                    // SubmitBool at or below zero means the item was not yet submitted. The first
                    // submit flips it and bumps the parent's finished-item count once; later
                    // uploads only refresh who submitted and when.
                    if (Convert.ToInt32(drs[0]["SubmitBool"]) <= 0)
                    {
                        drs[0]["SubmitBool"] = true; // 1
                        UpdateMajorFinishCount();
                    }

                    drs[0]["UpdatedBySubmit"] = _dbProvider.ConvertExistingID(pInfo.strUserID);
                    drs[0]["LastUpdateSubmit"] = DateTimeHelper.GetUniversalDateTimeEx();
                    if (Convert.IsDBNull(drs[0]["DataText"]) == false)
                    {
                        oldValue = Convert.ToString(drs[0]["DataText"]);
                    }

                    // The old DataText is kept for the audit trail before the new server path
                    // replaces it.
                    drs[0]["DataText"] = _uploadPathWithFileName;

                }
                else
                {
                    _traceLog.LogWarning(String.Format("Can't find application item record {0}", pInfo.strAppItemID));
                }

                //check whether the filename is allowed
                if (CheckAllowedARImportFile(_uploadPathWithFileName) && drs.Length > 0)
                {
                    string itemID = drs[0]["ItemID"].ToString();
                    string appItemID = drs[0]["ApplicationItemID"].ToString();
                    string appId = drs[0]["ApplicationID"].ToString();

                    DataRow[] minorRow = _amsAppDS.Tables["AMS_DataMinorItemTpl"].Select("DataMinorItemID = '" + itemID + "'");

                    if (minorRow.Length > 0)
                    {
                        string majorItemID = minorRow[0]["DataMajorItemID"].ToString();

                        int iDataType = int.Parse(minorRow[0]["DataType"].ToString());

                        if (iDataType == 17) // integration reference
                        {

                            drs[0]["DataText"] = iDataType;
                            string fullpath = Path.GetFullPath(_uploadPathWithFileName);

                            string sql2 = string.Format("INSERT INTO [dbo].[AMS_ASIntegrationReferencePath] "
                                                      + " (ASIntRefId,[ApplicationId],[APPLICATIONITEMID],UploadPath,Reftype) "
                                                      + "VALUES ('{0}','{1}','{2}','{3}','{4}')", Guid.NewGuid(), EscapeSql(appId), EscapeSql(appItemID), EscapeSql(fullpath), 0);
                            _dbProvider.ExecuteScalar(CommandType.Text, sql2);

                        }
                    }
                }

                DataAccess dataAccess = new DataAccess(_traceLog);
                // GetChanges returns null when nothing changed, for example when every listed file
                // already had a row and no item row matched.
                DataSet afDataSetUpdated = _amsAppDS.GetChanges();
                if (afDataSetUpdated != null)
                {
                    _traceLog.LogWarning("Persisting the database changes.");
                    //Update Statement for the DataSet
                    dataAccess.UpdateTable(afDataSetUpdated, "AMS_UploadedFiles");
                    dataAccess.UpdateTable(afDataSetUpdated, "AMS_ApplicationItem");
                    // AcceptChanges matters because _amsAppDS is reused for every file part of the
                    // request; without it the next part would send the same rows again.
                    _amsAppDS.AcceptChanges();

                    if (drs.Length > 0)
                    {
                        // Update audit trail...
                        AuditTrail trail = new AuditTrail(_dbProvider, AuditTypeCode.DataChange, pInfo.strAppItemID, pInfo.guidApp, pInfo.strUserID);
                        trail.OldValue = oldValue;
                        trail.NewValue = _uploadPathWithFileName;
                        trail.Update(true);
                    }
                }
                else
                {
                    _traceLog.LogWarning("No database changes?? !!");
                }

                if (uploadedIssueAttachment.Count > 0)//We should update the issue table by an attachement id..
                    UpdateIssueTableBySettingUploadedFiles(uploadedIssueAttachment);
                 
            }
            catch (Exception e)
            {
                _traceLog.LogError("PostUploadProcess Threw : " + e.ToString());
            }
        }

        /// <summary>
        /// Compares the end of the name, case-insensitively, with each trimmed comma-separated
        /// entry of the ASImportFormats preference. Example: entries xml and .CSV allow report.csv.
        /// An empty entry, as from a trailing comma, matches any name, and a missing preference
        /// allows none.
        /// </summary>
        private bool CheckAllowedARImportFile(string fileName)
        {
            bool bAllowed = false;

            string sqlPref = "select PreferenceValue from ams_companyPreferences where PreferenceName ='ASImportFormats'";

            object outPreference = _dbProvider.ExecuteScalar(CommandType.Text, sqlPref);
            
            string[] aoPreference = null;
            if (outPreference != null)
            {
                aoPreference = outPreference.ToString().Split(',');
            }


            if (aoPreference != null && aoPreference.Length > 0)
            {
                foreach (string fileType in aoPreference)
                {
                    if (fileName.ToLower().EndsWith(fileType.Trim().ToLower()))
                    {
                        bAllowed = true;
                        break;
                    }
                }
            }
            return bAllowed;

        }

        /// <summary>
        /// Each key is an issue ID and its value the uploaded file ID; one parameterised UPDATE
        /// runs per key.
        /// </summary>
        private void UpdateIssueTableBySettingUploadedFiles(NameValueCollection UploadedIssueAttachment)
        {
            foreach (string issueID in UploadedIssueAttachment.AllKeys)
            {
                IDataParameter[] OutParms = new IDataParameter[2];
                OutParms[0] = _dbProvider.CreateParameter("@UploadedFileID", UploadedIssueAttachment[issueID]);
                OutParms[1] = _dbProvider.CreateParameter("@IssueID", issueID);
                _dbProvider.ExecuteNonQuery(CommandType.Text, "UPDATE AMS_Issues SET UploadedFileID = @UploadedFileID WHERE IssueID = @IssueID", OutParms);
            }
        }

        /// <summary>
        /// Returns the ItemID column of the AMS_ApplicationItem row for _amsItemID, or an empty
        /// string when no row matches.
        /// </summary>
        private string GetMinorItem()
        {
            string minorItemID = "";
            DataRow[] drs = _amsAppDS.Tables["AMS_ApplicationItem"].Select("ApplicationItemID = '" + _amsItemID + "'");
            if (drs.Length != 0)
            {
                minorItemID = drs[0]["ItemID"].ToString();
            }

            return minorItemID;
        }

        /// <summary>
        /// Increments a counter on the parent (major) item: MinorItemsRequiredDone when the minor
        /// template is marked required, otherwise MinorItemsOptionalDone, so a missing template
        /// counts as optional. If no parent row matches, nothing changes. The change reaches the
        /// database through PostUploadProcess's UpdateTable call.
        /// </summary>
        private void UpdateMajorFinishCount()
        {
            try
            {
                bool bRequired = false;
                string majorAppItemId = "";
                string minorItemID = "";

                DataRow[] drs = _amsAppDS.Tables["AMS_ApplicationItem"].Select("ApplicationItemID = '" + _amsItemID + "'");
                if (drs.Length != 0)
                {
                    majorAppItemId = drs[0]["ParentID"].ToString();
                    minorItemID = drs[0]["ItemID"].ToString();
                }

                DataRow[] aoTplDRs = _amsAppDS.Tables["AMS_DataMinorItemTpl"].Select("DataMinorItemID = '" + minorItemID + "'");
                if (aoTplDRs.Length != 0)
                {
                    bRequired = (Convert.ToInt32(aoTplDRs[0]["Required"]) > 0) ? true : false;
                }

                drs = _amsAppDS.Tables["AMS_ApplicationItem"].Select("ApplicationItemID = '" + majorAppItemId + "'");
                if (drs.Length != 0)
                {
                    if (bRequired)
                    {
                        int iTmp = Convert.ToInt32(drs[0]["MinorItemsRequiredDone"].ToString());
                        drs[0]["MinorItemsRequiredDone"] = iTmp + 1;
                    }
                    else
                    {
                        int iTmp = Convert.ToInt32(drs[0]["MinorItemsOptionalDone"].ToString());
                        drs[0]["MinorItemsOptionalDone"] = iTmp + 1;
                    }
                }
            }
            catch (Exception e)
            {
                _traceLog.LogError("UpdateMajorFinishCount Threw : " + e.ToString());
            }
        }

        /// <summary>
        /// Target file on the server: it holds the .pending name while a part is being written and
        /// the final name after ProcessUploadedEntry.
        /// </summary>
        private string _uploadPathWithFileName = "";
        private string _clientFileWithFullPath = "";
        private string _rawTextFileName = "";

        private HttpContext _httpContext;
        private HttpApplication _httpApp;
        private HttpWorkerRequest _httpWorkerReq;

        /// <summary>
        /// Multipart parse state kept across chunks: the opening boundary line and its length,
        /// whether file data is being copied, and the current file name.
        /// </summary>
        private int _boundryStringWithNewLineLength = -1;
        private bool _handlingData;
        private string _fileName;
        private string _boundryStringWithNewLine;

        /// <summary>
        /// Byte accounting across reads: Content-Length, the bytes consumed from the request, and
        /// the lines held back for the next call. Carried bytes are not counted in
        /// _contentProcessed.
        /// </summary>
        private long _contentLength;
        private long _bufferSize = 64 * 1024; //64kB
        private long _contentProcessed;
        private byte[] _carriedBytes = new byte[0];

        private bool _writeRawText = false;
        private string _uploadLocation = "";
        /// <summary>
        /// GetQueryStringParams or the string overload of ProcessRequest replaces this initial
        /// value before any type switch runs.
        /// </summary>
        private string _uploadFileType = "DOC";
        private string _amsApplicationID = "";
        private string _amsItemID = "";
        private string _amsPersonID = "";
        private string _amsIssueID = "";
        private string _uploadID;
        private string _uploadError = "";
        private string _redirectUrl = "UploadPage.aspx";

        /// <summary>
        /// Application dataset loaded once per request and reused for every file part;
        /// PostUploadProcess edits and persists it.
        /// </summary>
        private DataSet _amsAppDS;
        /// <summary>
        /// The default 2 matches GetAMSAppType's fallback.
        /// </summary>
        private int _amsAppType = 2;
        private string _amsAppName = "";
        private string _amsCustCompName = "";
        private string _amsSvcCompName = "";

        private ImpersonateUser _oImpersonateUser = null;

        /// <summary>
        /// Created in ProcessRequest and used for new IDs, raw SQL and parameters.
        /// </summary>
        private DBProvider _dbProvider;
    }
}
