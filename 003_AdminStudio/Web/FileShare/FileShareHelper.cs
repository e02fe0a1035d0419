/*
 * Finds and prepares per-application folders on a configured file share, and also provides a small
 * byte-level line and token reader. FileShareHelper builds each application's folder from the
 * FileShareRoot setting joined with a relative path from GetAppPath. On first use it creates that
 * folder by copying a sample folder tree, then reads subfolder names from the DirectoryConfig.xml
 * inside it. GetAppPath uses a cleaned service\customer\app__ID path, or, when the
 * UploadFolderStructure setting is present, a path that FileShareFolderHelper assembles from
 * tokens, some of them looked up in the database. ByteString is a window over a shared byte array,
 * which ByteParser hands out one line at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Xml;
using System.IO;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

using AdminStudio.Data;
using AdminStudio.Web;
using AdminStudio.Global;

namespace AdminStudio.Web.FileShare
{
    /// <summary>
    /// Reads a byte array forward one line at a time. _pos is the index of the next unread byte and
    /// only ever moves forward, so each byte is returned in exactly one line.
    /// </summary>
    internal class ByteParser
    {
        private byte[] _bytes;
        private int _pos;

        public ByteParser( byte[] bytes )
        {
            _bytes = bytes;
            _pos = 0;
        }

        public int CurrentOffset
        {
            get { return _pos; }
        }

        /// <summary>
        /// Returns the bytes from the current position through the next newline byte (10),
        /// including that newline, and moves past it. Bytes after the last newline come back as a
        /// final line without a terminator, and once the end is reached the method returns null.
        /// For the bytes of "ab\ncd", calls give "ab\n", then "cd", then null.
        /// </summary>
        public ByteString ReadLine()
        {
            ByteString line = null;
            for ( int i = _pos; i < _bytes.Length; i++ )
            {
                if ( _bytes[i] == 10 ) // newline  
                {
                    // The count includes the newline itself: a newline at i = 5 with _pos = 3
                    // gives a 3-byte line.
                    int count = i - _pos + 1;
                    line = new ByteString( _bytes, _pos, count );
                    _pos = i + 1;
                    return line;
                }
            }

            // Reached only when no newline remains; an empty tail leaves line null.
            if ( _pos < _bytes.Length )
            {
                line = new ByteString( _bytes, _pos, _bytes.Length - _pos );
            }
            // Moving to the end makes every later call return null.
            _pos = _bytes.Length;
            return line;
        }
    }

    /// <summary>
    /// A window (offset, length) onto a byte array that is held by reference, not copied. Substring
    /// and Split return new windows onto the same array, so a change to the array shows through
    /// every ByteString built from it.
    /// </summary>
    internal class ByteString
    {
        private byte[] _bytes;
        private int _offset;
        private int _length;

        public ByteString( byte[] bytes, int offset, int length )
        {
            _bytes = bytes;
            _offset = offset;
            _length = length;
        }

        public byte[] Bytes
        {
            get { return _bytes; }
        }

        public bool IsEmpty
        {
            // A null array counts as empty even when the length is nonzero, so GetString returns
            // an empty string instead of decoding.
            get { return _bytes == null || _length == 0; }
        }

        public int Length
        {
            get { return _length; }
        }

        public int Offset
        {
            get { return _offset; }
        }

        /// <summary>
        /// The index is relative to the window: this[0] is _bytes[_offset].
        /// </summary>
        public byte this[int index]
        {
            get { return _bytes[_offset + index]; }
        }

        public string GetString()
        {
            return GetString( System.Text.Encoding.UTF8 );
        }

        public string GetString( System.Text.Encoding enc )
        {
            if ( IsEmpty )
            {
                return String.Empty;
            }
            else
            {
                return enc.GetString( _bytes, _offset, _length );
            }
        }

        /// <summary>
        /// Unlike Substring, this copies the window into a new array of exactly Length bytes. A
        /// zero length yields an empty array without reading _bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] bytes = new byte[_length];
            if ( _length > 0 )
            {
                System.Buffer.BlockCopy( _bytes, _offset, bytes, 0, _length );
            }
            return bytes;
        }

        public int IndexOf( char ch )
        {
            return IndexOf( ch, 0 );
        }

        /// <summary>
        /// Scans from offset to the end of the window and returns a window-relative index, or -1.
        /// The char is cast to byte, so only its low 8 bits are compared.
        /// </summary>
        public int IndexOf( char ch, int offset )
        {
            for ( int i = offset; i < _length; i++ )
            {
                if ( this[i] == (byte)ch ) return i;
            }
            return -1;
        }

        /// <summary>
        /// Takes everything from offset to the end of the window.
        /// </summary>
        public ByteString Substring( int offset )
        {
            return Substring( offset, _length - offset );
        }

        /// <summary>
        /// Offsets add up, so a substring of a substring still points into the original array at
        /// the right place.
        /// </summary>
        public ByteString Substring( int offset, int len )
        {
            return new ByteString( _bytes, _offset + offset, len );
        }

        /// <summary>
        /// Splits on sep and treats a run of separators as one. A leading separator gives an empty
        /// first piece, but a trailing one adds nothing: "a,,b," gives ["a","b"], and ",a" gives
        /// ["","a"]. An empty window gives no pieces.
        /// </summary>
        public ByteString[] Split( char sep )
        {
            System.Collections.ArrayList pieces = new System.Collections.ArrayList();

            int start = 0;
            while ( start < _length )
            {
                int end = IndexOf( sep, start );
                if ( end < 0 ) break;

                pieces.Add( this.Substring( start, end - start ) );

                start = end + 1;
                // Skips any further separators right after this one, which is what merges runs
                // into a single split.
                while ( start < _length && this[start] == (byte)sep )
                {
                    start++;
                }
            }
            // Text after the last separator, if any, becomes the final piece.
            if ( start < _length )
            {
                pieces.Add( this.Substring( start ) );
            }

            int n = pieces.Count;
            ByteString[] arr = new ByteString[n];
            for ( int i = 0; i < n; i++ )
            {
                arr[i] = (ByteString)pieces[i];
            }
            return arr;
        }
    }

    /// <summary>
    /// Static helpers that locate, create and list an application's folders under the file share
    /// root.
    /// </summary>
    public class FileShareHelper
    {
        private FileShareHelper() { }

        /// <summary>
        /// Parses locationType as a FILE_TYPE name and calls the matching path helper. Enum.Parse
        /// throws for a name that is not a member, and a member without a case here returns an
        /// empty string.
        /// </summary>
        public string GetFileLocationfor( string svcCompanyName, string custCompanyName, string amsAppName, string _amsApplicationID, string locationType )
        {
            string _uploadPath = string.Empty;

            AMS_ENUM.FILE_TYPE fileType = (AMS_ENUM.FILE_TYPE)Enum.Parse( typeof( AMS_ENUM.FILE_TYPE ), locationType );
            switch ( fileType )
            {
                case AMS_ENUM.FILE_TYPE.APP:
                    _uploadPath = GetAppUploadPath( svcCompanyName, custCompanyName, amsAppName, _amsApplicationID );
                    break;
                case AMS_ENUM.FILE_TYPE.DEP:
                    _uploadPath = GetDepUploadPath( svcCompanyName, custCompanyName, amsAppName, _amsApplicationID );
                    break;
                case AMS_ENUM.FILE_TYPE.CustDownload:
                    _uploadPath = GetDownloadPath( svcCompanyName, custCompanyName, amsAppName, _amsApplicationID );
                    break;
                case AMS_ENUM.FILE_TYPE.DOC:
                    _uploadPath = GetDocUploadPath( svcCompanyName, custCompanyName, amsAppName, _amsApplicationID );
                    break;
                case AMS_ENUM.FILE_TYPE.IssueUpload:
                    _uploadPath = GetIssueFileUploadPath( svcCompanyName, custCompanyName, amsAppName, _amsApplicationID );
                    break;
            }

            return _uploadPath;
        }


        /// <summary>
        /// Returns the application's root folder, creating it from the sample structure if it is
        /// missing. The path is built before the check, so it is the same whether or not creation
        /// happened.
        /// </summary>
        public static string GetAppFolderPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string _appPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dirPath = new DirectoryInfo( _appPath );
            if ( !dirPath.Exists )
            {
                //If doesn't exist it should create folders
                CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
            }
            return _appPath;
        }

        /// <summary>
        /// Returns the app folder joined with the InstallationUploadDirectory value from the app's
        /// DirectoryConfig.xml. The folder has to exist before the XML is read, which is why
        /// creation comes first. A missing node yields the app folder plus a trailing separator.
        /// </summary>
        public static string GetAppUploadPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string _appPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            string dirConfigFile = _appPath + Path.DirectorySeparatorChar + "DirectoryConfig.xml";
            DirectoryInfo dirPath = new DirectoryInfo( _appPath );
            if ( !dirPath.Exists )
            {
                //If doesn't exist it should create folders
                CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
            }
            return _appPath + Path.DirectorySeparatorChar + GetNodeValue( dirConfigFile, "InstallationUploadDirectory" );
        }

        /// <summary>
        /// Same steps as GetAppUploadPath, reading the DependencyUploadDirectory node instead.
        /// </summary>
        public static string GetDepUploadPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string _appPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            string dirConfigFile = _appPath + Path.DirectorySeparatorChar + "DirectoryConfig.xml";
            DirectoryInfo dirPath = new DirectoryInfo( _appPath );
            if ( !dirPath.Exists )
            {
                //If doesn't exist it should create folders
                CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
            }
            return _appPath + Path.DirectorySeparatorChar + GetNodeValue( dirConfigFile, "DependencyUploadDirectory" );
        }

        /// <summary>
        /// Works like GetAppUploadPath for the PackageUploadDirectory node. When that node is
        /// missing or empty, it falls back to a "9_ASFiles" subfolder. In both cases it creates the
        /// subfolder if it does not exist, so the returned folder can be listed right away.
        /// </summary>
        public static string GetPkgUploadPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string _appPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            string dirConfigFile = _appPath + Path.DirectorySeparatorChar + "DirectoryConfig.xml";
            DirectoryInfo dirPath = new DirectoryInfo( _appPath );
            if ( !dirPath.Exists )
            {
                //If doesn't exist it should create folders
                CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
            }

            string _uploadPath = GetNodeValue( dirConfigFile, "PackageUploadDirectory" );
            if ( string.IsNullOrEmpty( _uploadPath ) )
            {
                _uploadPath = "9_ASFiles";
                if ( !Directory.Exists( _appPath + Path.DirectorySeparatorChar + _uploadPath ) )
                    Directory.CreateDirectory( _appPath + Path.DirectorySeparatorChar + _uploadPath );
            }
            else
            {
                if ( !Directory.Exists( _appPath + Path.DirectorySeparatorChar + _uploadPath ) )
                    Directory.CreateDirectory( _appPath + Path.DirectorySeparatorChar + _uploadPath );
            }

            return _appPath + Path.DirectorySeparatorChar + _uploadPath;
        }

        /// <summary>
        /// Same steps as GetAppUploadPath, reading the DocumentUploadDirectory node instead.
        /// </summary>
        public static string GetDocUploadPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string _appPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            string dirConfigFile = _appPath + Path.DirectorySeparatorChar + "DirectoryConfig.xml";
            DirectoryInfo dirPath = new DirectoryInfo( _appPath );
            if ( !dirPath.Exists )
            {
                //If doesn't exist it should create folders
                CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
            }
            return _appPath + Path.DirectorySeparatorChar + GetNodeValue( dirConfigFile, "DocumentUploadDirectory" );
        }


        /// <summary>
        /// Resolves the CustomerDownloadDirectory subfolder, then collapses doubled backslashes in
        /// the result.
        /// </summary>
        public static string GetDownloadPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string _appPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            string dirConfigFile = _appPath + Path.DirectorySeparatorChar + "DirectoryConfig.xml";
            DirectoryInfo dirPath = new DirectoryInfo( _appPath );
            if ( !dirPath.Exists )
            {
                //If doesn't exist it should create folders
                CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
            }
            string nodeXPath = GetNodeValue( dirConfigFile, "CustomerDownloadDirectory" );
            string downloadPath = _appPath + Path.DirectorySeparatorChar + nodeXPath;
            // The first character is kept, and each "\\" pair after it becomes one backslash, so a
            // UNC prefix survives: \\srv\root\\dl becomes \\srv\root\dl. Doubled separators appear
            // when a joined piece already ends in a backslash, as paths from a custom folder
            // structure do.
            downloadPath = downloadPath.Substring( 0, 1 ) + downloadPath.Substring( 1 ).Replace( @"\\", @"\" ); ;
            return downloadPath;
        }

        /// <summary>
        /// This method is used to get IssuesFolder_FileUpload path of APP
        /// </summary>
        /// <param name="sServiceCompany"></param>
        /// <param name="sCustomerCompany"></param>
        /// <param name="sApp"></param>
        /// <param name="strAppID"></param>
        /// <returns></returns>
        public static string GetIssueFileUploadPath( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string sPath = GetBasePath() + Path.DirectorySeparatorChar + GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );

            string dirConfigFile = sPath + Path.DirectorySeparatorChar + "DirectoryConfig.xml";
            
            // Any failure here is caught, such as a missing or unreadable DirectoryConfig.xml or a
            // failed sample copy. The result then falls back to an existing "5_INC_Files" folder
            // under the app path, and the caught exception is rethrown only if that folder is
            // absent.
            try {
                DirectoryInfo dirPath = new DirectoryInfo( sPath );
                if ( !dirPath.Exists )
                {
                    CreateFolders( sServiceCompany, sCustomerCompany, sApp, strAppID );
                }
                return sPath + Path.DirectorySeparatorChar + GetNodeValue( dirConfigFile, "IssueFileUploadDirectory" );
            }
            catch ( Exception ex )
            {
                if ( !new DirectoryInfo( Path.Combine( sPath, "5_INC_Files" ) ).Exists )
                    throw ex;

                return Path.Combine( sPath, "5_INC_Files" );
            }
        }

        /// <summary>
        /// This method is used to get archived reports saved in app data folder
        /// </summary>
        /// <returns></returns>
        public static string GetArchivedReportsFolder()
        {
            // GetBasePath throws when FileShareRoot is missing or empty. So this empty return
            // happens only when the setting is a lone backslash, which GetBasePath trims to
            // nothing.
            if ( GetBasePath() == "" )
            {
                return "";
            }
            else
            {
                //if APP data does not have Archived folder create one and return it back
                string path = Path.Combine( GetBasePath(), "ArchivedReports" );
                // Created on first request, so later calls just return the existing folder.
                if (!Directory.Exists( path ) ) 
                    Directory.CreateDirectory( path );

                return path;
            }
        }

        /// <summary>
        /// Lists only the files directly in the install upload folder, not those in subfolders.
        /// GetFiles throws DirectoryNotFoundException if the resolved subfolder does not exist.
        /// </summary>
        public static FileInfo[] GetAppUploadFiles( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string path = GetAppUploadPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dir = new DirectoryInfo( path );

            return dir.GetFiles();
        }

        /// <summary>
        /// Top-level files of the dependency upload folder; it throws the same way if that folder
        /// is absent.
        /// </summary>
        public static FileInfo[] GetDepUploadFiles( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string path = GetDepUploadPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dir = new DirectoryInfo( path );

            return dir.GetFiles();
        }

        /// <summary>
        /// Top-level files of the document upload folder.
        /// </summary>
        public static FileInfo[] GetDocUploadFiles( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string path = GetDocUploadPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dir = new DirectoryInfo( path );

            return dir.GetFiles();
        }

        /// <summary>
        /// Top-level files of the customer download folder, after the backslash collapsing in
        /// GetDownloadPath.
        /// </summary>
        public static FileInfo[] GetDownloadFiles( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            string path = GetDownloadPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dir = new DirectoryInfo( path );

            return dir.GetFiles();
        }

        /// <summary>
        /// GetPkgUploadPath creates its folder, so this returns an empty array, not an exception,
        /// when nothing has been uploaded yet.
        /// </summary>
        public static FileInfo[] GetPackageFiles(string sServiceCompany, string sCustomerCompany, string sApp, string strAppID)
        {
            string path = GetPkgUploadPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dir = new DirectoryInfo( path );

            return dir.GetFiles();
        }

        /// <summary>
        /// This method is used to get IssueUploaded files from IssuesFolder_FileUpload folder of APP
        /// </summary>
        /// <param name="sServiceCompany"></param>
        /// <param name="sCustomerCompany"></param>
        /// <param name="sApp"></param>
        /// <param name="strAppID"></param>
        /// <returns></returns>
        public static FileInfo[] GetIssueUploaddFiles( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            // Uses the "5_INC_Files" fallback of GetIssueFileUploadPath when the config lookup
            // fails.
            string path = GetIssueFileUploadPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            DirectoryInfo dir = new DirectoryInfo( path );

            return dir.GetFiles();
        }

        /// <summary>
        /// Creates the app folder, with any missing parents, under the share root and fills it with
        /// a recursive copy of the sample tree kept there. The upload-path helpers read
        /// DirectoryConfig.xml from the app folder right after calling this, so the sample tree has
        /// to supply that file.
        /// </summary>
        private static void CreateFolders(string sServiceCompany, string sCustomerCompany, string sApp, string strAppID)
        {
            string fileServerAppPath = GetAppPath( sServiceCompany, sCustomerCompany, sApp, strAppID );
            string sampleFldrStrPath = Path.Combine( GetBasePath(), "_____AMS_System_Uses_This_Folder_Do_Not_Modify", "_____Sample_Folder_Structure" );

            DirectoryInfo source = new DirectoryInfo( sampleFldrStrPath );
            DirectoryInfo target = new DirectoryInfo(GetBasePath());

            // CreateSubdirectory accepts a multi-level relative path, creates every missing level
            // and returns the deepest folder, which becomes the copy target.
            target = target.CreateSubdirectory(fileServerAppPath);

            CopyDirectory(source, target);
        }

        /// <summary>
        /// This method is used to get base app file share path
        /// </summary>
        /// <returns></returns>
        private static string GetBasePath()
        {
            string fileshareRoot = "";
            try
            {
                // A missing setting makes ToString throw NullReferenceException, which the general
                // catch rethrows. Only one trailing backslash is removed, so D:\Share\ becomes
                // D:\Share, and every caller adds its own separator.
                fileshareRoot = ConfigurationManager.AppSettings["FileShareRoot"].ToString();

                //If File Share Root has trailing slash, get rid of it...
                if ( string.Equals( fileshareRoot.Substring( fileshareRoot.Length - 1, 1), @"\" ) ) 
                    fileshareRoot = fileshareRoot.Substring( 0, fileshareRoot.Length - 1 );
            }
            catch ( ArgumentOutOfRangeException ex )
            {
                // An empty setting makes Substring(-1, 1) throw ArgumentOutOfRangeException, which
                // is reported as an unconfigured root.
                if ( fileshareRoot == "" )
                    throw new Exception( "File Share Root not configured." );

                throw ex;
            }
            catch ( Exception ex )
            {
                throw ex;
            }

            return fileshareRoot;
        }


        /// <summary>
        /// Builds the app folder path relative to the share root. When UploadFolderStructure yields
        /// a path, that path is used as is. Otherwise the path is service\customer\app__ID: the
        /// characters \ / : * ? " &lt; &gt; | in the three names become underscores, and hyphens
        /// and spaces anywhere in the joined result do too. For example, "My Svc", "C/1", "App" and
        /// "ab-12" give My_Svc\C_1\App__AB_12.
        /// </summary>
        private static string GetAppPath(string sServiceCompany, string sCustomerCompany, string sApp, string strAppID)
        {
            string sReturnAppPath = String.Empty;

            string sCustomUploadFolderPath = FileShareFolderHelper.IsUploadFolderStructureDefined(sServiceCompany, sCustomerCompany, sApp, strAppID);
            if (String.IsNullOrEmpty(sCustomUploadFolderPath))
            {
                string strGUID = ("__" + strAppID).ToUpper();

                char[] invalid = new char[] { '\\', '/', ':', '*', '?', '\"', '<', '>', '|' };
                for (int i = 0; i < invalid.GetLength( 0 ); i++)
                {
                    sApp = sApp.Replace(invalid[i], '_');
                    sServiceCompany = sServiceCompany.Replace(invalid[i], '_');
                    sCustomerCompany = sCustomerCompany.Replace(invalid[i], '_');
                }

                sReturnAppPath = Path.Combine(sServiceCompany, sCustomerCompany, sApp + strGUID).Replace('-', '_').Replace(' ', '_');
            }
            else
            {
                sReturnAppPath = sCustomUploadFolderPath;
            }
            return sReturnAppPath;
        }


        /// <summary>
        /// This method is used to copy directories
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        private static void CopyDirectory(DirectoryInfo src, DirectoryInfo dst)
        {
            // Files are copied with overwrite, so copying into an existing target replaces files
            // of the same name and leaves other files in place.
            FileInfo[] files = src.GetFiles();
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(dst.FullName, file.Name), true);
            }

            DirectoryInfo[] dirs = src.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                // CreateSubdirectory returns the existing folder when there is one, so the
                // recursion merges into an existing tree.
                CopyDirectory(dir, dst.CreateSubdirectory(dir.Name));
            }
        }

        /// <summary>
        /// Loads the whole XML file and returns the inner text of the first node matching
        /// sNodeName, evaluated as an XPath relative to the root element. It returns an empty
        /// string when nothing matches, and Load throws if the file is missing.
        /// </summary>
        private static string GetNodeValue(string sXmlFilePath, string sNodeName)
        {
            string fileShareConfigFileUploadDir = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sXmlFilePath);
            if (xmlDoc.DocumentElement.SelectSingleNode(sNodeName) != null)
                fileShareConfigFileUploadDir = xmlDoc.DocumentElement.SelectSingleNode(sNodeName).InnerText;
            xmlDoc = null;
            return fileShareConfigFileUploadDir;
        }


        /// <summary>
        /// Finds the folder holding an application's install files. An ID of 32 or more characters
        /// is looked up as an application: its short name and customer company are read, then the
        /// first service company joined to that customer, and the customer download path is built
        /// from these. A shorter ID is parsed as a package row number, and the folder of its stored
        /// FileName is used. Failures are swallowed, and whatever filePath holds at that point is
        /// returned.
        /// </summary>
        public static string GetAppInstallFilesFolder(string ApplicationID, DBProvider dbProvider)
        {
            string filePath = string.Empty;

            try
            {
                bool bGUID;
                // Only the length decides the branch; the content is not checked.
                if (ApplicationID.Length < 32)
                {
                    bGUID = false;
                }
                else
                {
                    bGUID = true;
                }

                string strID = dbProvider.GetNewID().ToString();

                string appSql = null;

                if (bGUID)
                {
                    string strDataSql = "SELECT a.ApplicationSName, " +
                                                "a.CompanyID, " +
                                                "c.CompanyName " +
                                        "FROM AMS_Application a, AMS_Company c " +
                                        "WHERE a.CompanyID = c.CompanyID AND a.ApplicationID = '" + ApplicationID.Replace("'", "''") + "'";

                    DataSet ds = new DataSet();
                    ds = dbProvider.ExecuteDataset(CommandType.Text, strDataSql);

                    string svrSql = null;

                    // Only the first row of each result is read. A result with no rows throws
                    // inside the try, which ends with an empty return.
                    if (ds.Tables.Count > 0)
                    {
                        string sAppSName = ds.Tables[0].Rows[0][0].ToString();
                        string sCustomerID = ds.Tables[0].Rows[0][1].ToString();
                        string sCustomerName = ds.Tables[0].Rows[0][2].ToString();

                        svrSql = "SELECT c.CompanyName FROM AMS_Company c WHERE c.CompanyID IN " +
                                        "(SELECT ServiceCompanyID FROM AMS_ServiceCompanyJoin WHERE CompanyID = '" + sCustomerID.Replace("'", "''") + "')";

                        DataSet svrdataset = new DataSet();
                        svrdataset = dbProvider.ExecuteDataset(CommandType.Text, svrSql);
                        filePath = GetDownloadPath(svrdataset.Tables[0].Rows[0][0].ToString(), sCustomerName, sAppSName, ApplicationID);
                    }

                }
                else
                {
                    long nRowID;
                    // A non-numeric short ID skips the lookup and leaves filePath empty.
                    if (long.TryParse(ApplicationID, out nRowID))
                    {
                        appSql = "SELECT FileName FROM cstblPackage WHERE RowID = " + nRowID;
                        filePath = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, appSql));
                        filePath = Path.GetDirectoryName(filePath);
                    }
                }
                // Collapses doubled backslashes the same way GetDownloadPath does. An empty
                // filePath makes Substring(0, 1) throw, which the catch below turns into an empty
                // return.
                filePath = filePath.Substring(0, 1) + filePath.Substring(1).Replace(@"\\", @"\");
            }
            catch (Exception) { }

            return filePath;
        }

        #region Logo fileupload methods
        /// <summary>
        /// Subfolder name placed under whatever basePath is passed to GetCompanyLogoPath.
        /// </summary>
        public static string CUSTOM_LOGO_FOLDER_NAME = "CustomLogo";
        /// <summary>
        /// Returns basePath\CustomLogo and creates that folder if it is missing. Creation errors
        /// are ignored, so the path is returned even when the folder could not be made.
        /// </summary>
        public static string GetCompanyLogoPath( string basePath ) 
        {
            string custurl = System.IO.Path.Combine(basePath, CUSTOM_LOGO_FOLDER_NAME);

            try
            {
                DirectoryInfo folder = new DirectoryInfo(custurl);
                if (!folder.Exists)
                {
                    folder.Create();
                }
            }
            catch (Exception)
            {

            }

            return custurl;
        }
        #endregion
    }


    /// <summary>
    /// Builds an app folder path from the UploadFolderStructure setting, in place of the fixed
    /// service\customer\app layout.
    /// </summary>
    public class FileShareFolderHelper
    {
        /// <summary>
        /// Returns an empty string when the setting is absent or empty, which GetAppPath treats as
        /// the default layout. Otherwise each backslash-separated segment goes through
        /// GetFolderName, gets underscores for spaces and has a backslash appended, so the result
        /// ends in a backslash. Trace: "SPC\ALN:4", for service "Svc A" and an app whose long name
        /// is "Inventory", gives "Svc A\" from GetFolderName, then "Svc_A\\", then "Inve\"
        /// appended: Svc_A\\Inve\.
        /// </summary>
        public static string IsUploadFolderStructureDefined( string sServiceCompany, string sCustomerCompany, string sApp, string strAppID )
        {
            String sURL = string.Empty;
            if ( ConfigurationManager.AppSettings["UploadFolderStructure"] != null )
            {
                StringBuilder strBuild = new StringBuilder();

                String strStructure = ConfigurationManager.AppSettings["UploadFolderStructure"].ToString();
                if ( !string.IsNullOrEmpty( strStructure ) )
                {
                    String[] arStructure = strStructure.Split( '\\' );
                    string folderName = string.Empty;
                    foreach ( string entry in arStructure )
                    {
                        folderName = string.Empty;
                        // Enum.IsDefined matches names exactly, so only a bare, correctly cased
                        // item name takes this branch. Compound segments such as "SPC_CCN" or
                        // "ALN:4" go to the else branch and are parsed in GetFolderName.
                        if ( Enum.IsDefined( typeof( FolderStructureItems ), entry ) )
                        {
                            // Get the value of the current enum item
                            FolderStructureItems sructItem;
                            Enum.TryParse( entry, true, out sructItem );

                            // The third argument is the text GetFolderName falls back to when a
                            // single item's value comes out empty. WFN, CTN and CTC pass an empty
                            // fallback.
                            switch ( sructItem )
                            {
                                case FolderStructureItems.SPC:
                                    folderName = GetFolderName( entry, strAppID, sServiceCompany, sServiceCompany, sCustomerCompany, sApp );
                                    break;
                                case FolderStructureItems.CCN:
                                    folderName = GetFolderName( entry, strAppID, sCustomerCompany, sServiceCompany, sCustomerCompany, sApp );
                                    break;
                                case FolderStructureItems.ALN:
                                    folderName = GetFolderName( entry, strAppID, sApp, sServiceCompany, sCustomerCompany, sApp );
                                    break;
                                case FolderStructureItems.WFN:
                                    folderName = GetFolderName( entry, strAppID, "", sServiceCompany, sCustomerCompany, sApp );
                                    break;
                                case FolderStructureItems.CTN:
                                    folderName = GetFolderName( entry, strAppID, "", sServiceCompany, sCustomerCompany, sApp );
                                    break;
                                case FolderStructureItems.CTC:
                                    folderName = GetFolderName( entry, strAppID, "", sServiceCompany, sCustomerCompany, sApp );
                                    break;
                                case FolderStructureItems.AID:
                                    folderName = GetFolderName( entry, strAppID, strAppID, sServiceCompany, sCustomerCompany, sApp );
                                    break;
                            }
                        }
                        else
                        {
                            // A segment that is neither an item name, a name:length pair nor
                            // underscore-joined item names comes out as "Unknown". So a literal
                            // folder name such as "Apps" is not kept.
                            folderName = GetFolderName( entry, strAppID, entry, sServiceCompany, sCustomerCompany, sApp );
                        }

                        folderName = folderName.Replace( ' ', '_' );
                        strBuild.Append( folderName + "\\" );
                    }
                }

                sURL = strBuild.ToString();
            }

            return sURL;
        }

        /// <summary>
        /// Turns one structure segment into text. The segment is split on underscores. Each piece
        /// is either name:length, giving that item's value cut to length characters, or a bare item
        /// name, giving its value; any other piece adds "Unknown". A lone bare item ends with a
        /// backslash and falls back to folderItem when empty. For example, "SPC_CCN" gives "Svc
        /// A_Cust B".
        /// </summary>
        private static string GetFolderName( string sructItem, string appId, string folderItem, string sServiceCompany, string sCustomerCompany, string sApp )
        {
            String returnValue = folderItem;
            StringBuilder strBuild = new StringBuilder();

            if ( !string.IsNullOrEmpty( sructItem ) )
            {
                String[]query = System.Text.RegularExpressions.Regex.Split( sructItem, "_" );
                string itemValue = string.Empty;
                int index = 0;
                foreach ( string queryItem in query )
                {
                    // Check for [:] splitter, if exits then considered as a piece of text from file name
                    String[] item = queryItem.Split(':');
                    if ( item.Length > 1 )
                    {
                        string enumV = item[0];
                        string oldFileName = item[1];

                        int length = 0;
                        try
                        {
                            // A non-numeric length leaves 0, which GetValue treats as no
                            // truncation.
                            int.TryParse( oldFileName, out length );
                        }
                        catch { }

                        FolderStructureItems sItemyV = FolderStructureItems.ALN;
                        // The part before ':' is parsed ignoring case, so "aln:4" works too.
                        Enum.TryParse( enumV, true, out sItemyV );

                        // The looked-up text is cut to length characters, and an underscore is
                        // added after it, to be trimmed at the end if it is last.
                        returnValue = GetValue( sItemyV, appId, queryItem, sServiceCompany, sCustomerCompany, sApp, length );
                        strBuild.Append( returnValue + "_" );
                    }
                    else if ( Enum.IsDefined( typeof( FolderStructureItems ), queryItem ) )
                    {
                        itemValue = GetValue( ( FolderStructureItems )Enum.Parse( typeof( FolderStructureItems ), queryItem, true ), appId, queryItem, sServiceCompany, sCustomerCompany, sApp, 0 );

                        // If we have underscore(_) with in it we should not add "\"
                        if ( query.Length > 1 )
                        {
                            // Every bare item except the last one in the segment gets a joining
                            // underscore.
                            if ( index < query.Length - 1 )
                            {
                                strBuild.Append( itemValue + "_" );
                            }
                            else
                            {
                                strBuild.Append( itemValue );
                            }
                        }
                        else
                        {
                            // For a single-item segment, an empty value, such as from a missing
                            // database row, falls back to folderItem.
                            if ( !string.IsNullOrEmpty( itemValue ) )
                            {
                                strBuild.Append( itemValue + "\\" );
                            }
                            else
                            {
                                strBuild.Append( folderItem + "\\" );
                            }
                        }

                        index++;
                    }
                    else
                    {
                        // Unrecognized pieces are appended without a separator.
                        strBuild.Append( "Unknown" );
                    }

                    // returnValue follows the text built so far, so the trailing-underscore check
                    // below sees the full result.
                    returnValue = strBuild.ToString();
                }
            }

            // Drops the underscore added after a final name:length piece: "ALN:4" builds "Inve_"
            // and returns "Inve".
            if ( returnValue.EndsWith( "_" ) )
            {
                returnValue = returnValue.Substring( 0, returnValue.Length - 1 );
            }

            return returnValue;
        }


        /// <summary>
        /// Gets the text for one structure item. Items that have a query in GetSQL are read as a
        /// scalar through DefaultConnectionString; the others come from the arguments (SPC service
        /// company, CCN customer company, AID the ID). A nonzero textLength smaller than the
        /// value's length truncates it: 4 on "Inventory" gives "Inve".
        /// </summary>
        private static string GetValue( FolderStructureItems sructItem, string appId, string folderName, string sServiceCompany, string sCustomerCompany, string sApp, int textLength = 0 )
        {
            string strVal = string.Empty;

            string sSql = GetSQL( sructItem, appId );
            if ( !string.IsNullOrEmpty( sSql ) )
            {
                string connString = ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ToString();
                SqlConnection connection = null;
                SqlCommand command = null;
                object result;
                // The command and the connection are disposed whether or not the query succeeds. A
                // query error still reaches the caller.
                try
                {
                    if ( !string.IsNullOrEmpty( connString ) )
                    {
                        connection = new SqlConnection( connString );
                        connection.Open();
                    }

                    command = new SqlCommand();
                    command.Connection = connection;
                    command.CommandText = sSql;

                    result = command.ExecuteScalar();
                }
                finally
                {
                    if ( command != null )
                        command.Dispose();
                    if ( connection != null )
                        connection.Dispose();
                }
                // No matching row gives null and leaves the value empty. A database NULL comes
                // back as DBNull, whose text is empty.
                if ( result != null )
                {
                    string str = result.ToString();
                    if ( textLength != 0 )
                    {
                        if ( textLength < str.Length )
                        {
                            strVal = str.Substring( 0, textLength );
                        }
                        else
                        {
                            strVal = result.ToString();
                        }
                    }
                    else
                    {
                        strVal = result.ToString();
                    }
                }
            }
            else
            {
                switch ( sructItem )
                {
                    case FolderStructureItems.SPC:
                        strVal = sServiceCompany.ToString();
                        break;
                    case FolderStructureItems.CCN:
                        strVal = sCustomerCompany.ToString();
                        break;
                    case FolderStructureItems.ALN:
                        strVal = sApp.ToString();
                        break;
                    case FolderStructureItems.AID:
                        strVal = appId;
                        break;
                }

                if ( textLength != 0 )
                {
                    if ( !string.IsNullOrEmpty( strVal ) && strVal.Length > textLength )
                        strVal = strVal.Substring( 0, textLength );
                }
            }

            return strVal;
        }

        /// <summary>
        /// Returns the scalar query for items stored in the database, or an empty string for items
        /// GetValue takes from its arguments. The ID has its single quotes doubled before it goes
        /// inside the quoted literal. WFN joins the contract's request prefix to the application's
        /// sequence number: prefix REQ and number 42 give REQ42.
        /// </summary>
        private static string GetSQL( FolderStructureItems sructItem, string appId )
        {
            string sqlStr = string.Empty;
            string sqlAppId = appId == null ? null : appId.Replace( "'", "''" );

            switch ( sructItem )
            {
                case FolderStructureItems.WFN:
                    sqlStr = string.Format( "SELECT ISNULL(C.RequestPrefix, '') +  CAST(ISNULL(A.CompanyAppSeqNo, '') AS NVARCHAR) AS WorkFlowNumber FROM AMS_Application A WITH (NOLOCK) JOIN AMS_Contracts C WITH (NOLOCK) ON C.ContractId = A.ContractId WHERE A.ApplicationID = '{0}'", sqlAppId );
                    break;
                case FolderStructureItems.CTN:
                    sqlStr = string.Format( "SELECT\tAMS_Contracts.ContractName FROM    AMS_Application INNER JOIN  AMS_Contracts ON AMS_Application.ContractID = AMS_Contracts.ContractID  AND AMS_Application.ApplicationID = '{0}'", sqlAppId );
                    break;
                case FolderStructureItems.CTC:
                    sqlStr = string.Format( "SELECT\tAMS_Contracts.ContractID FROM    AMS_Application INNER JOIN  AMS_Contracts ON AMS_Application.ContractID = AMS_Contracts.ContractID  AND AMS_Application.ApplicationID = '{0}'", sqlAppId );
                    break;
                case FolderStructureItems.ALN:
                    sqlStr = string.Format( "select ApplicationLName from AMS_Application where ApplicationID='{0}'", sqlAppId );
                    break;
            }

            return sqlStr;

        }
    }

    /// <summary>
    /// Pairs a FileInfo with a free-form upload-type label. The two are set independently, and
    /// neither is checked.
    /// </summary>
    public class UploadFileInfo
    {
        /// <summary>
        /// Backing field for UploadType; it stays null until set.
        /// </summary>
        string strType = null;
        
		#region Instance Methods
		/// <summary>
		/// This method is used to set the file info.
		/// </summary>
		/// <param name="file_info"></param>
		public UploadFileInfo( FileInfo file_info)	
		{
			info	=	file_info;
		}
		#endregion

		#region Instance Properties
		/// <summary>
		/// This property controlls the upload type for the specific file_info
		/// </summary>
		public string UploadType
		{
			get
			{
                return strType;
			}
			set
			{
                strType = value;
			}
		}
		#endregion
        /// <summary>
        /// The wrapped file, set by the constructor and also writable directly.
        /// </summary>
        public FileInfo info;
    }


}
