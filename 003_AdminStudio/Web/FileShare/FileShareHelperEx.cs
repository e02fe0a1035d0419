/*
 * Gathers the files in an application's share folders into one list, with each file tagged by its
 * category and listed only once. It also records a share file as a row in the uploaded-files
 * table. BuildFileList asks FileShareHelper for each category's files, tags each file with a type
 * string, and keeps the first entry for each full path. AddNewOrExternalFile takes one such entry
 * together with the process info of the current upload. If the entry is that upload, it is stored
 * as uploaded for the user; otherwise it is stored as an external file. MarkFileDeleted and
 * MarkFileExternal only set the Status column of a given row.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;

namespace AdminStudio.Web.FileShare
{
	public class FileShareHelperEx
	{
		public bool AMSSyncFolderStructure { get; set; }

		public static UploadFileInfo[] BuildFileList(string strServicer, string strCustomer, string strAppName, string AppID, bool syncPackageFolder = false)
		{
			UploadFileInfo[]	fileArray	= null;
			ArrayList			list		= new ArrayList();
			string				strType		= "";
			bool				bFound;
			int					index		= 0;

			// Index of the last category scanned. The loop runs while index <= type_count, so 4
			// covers App through CustDownload and 5 adds Package.
			int	type_count = 4;

			FileInfo[] appFileList				= FileShareHelper.GetAppUploadFiles(strServicer, strCustomer, strAppName, AppID);
			FileInfo[] depFileList				= FileShareHelper.GetDepUploadFiles(strServicer, strCustomer, strAppName, AppID);
			FileInfo[] docFileList				= FileShareHelper.GetDocUploadFiles(strServicer, strCustomer, strAppName, AppID);
			FileInfo[] issueUploadFileList		= FileShareHelper.GetIssueUploaddFiles(strServicer, strCustomer, strAppName, AppID);
			FileInfo[] custDownloadFileList		= FileShareHelper.GetDownloadFiles(strServicer, strCustomer, strAppName, AppID);
			FileInfo[] packageFileList			= null;

			if(syncPackageFolder == true)
			{
				packageFileList		= FileShareHelper.GetPackageFiles(strServicer, strCustomer, strAppName, AppID);
				type_count			= 5;
			}

			// The order here must match the switch below, because an array position selects the
			// type string.
			object[] array = { appFileList, depFileList, docFileList, issueUploadFileList, custDownloadFileList, packageFileList};
				
			for(index = 0; index <= type_count; index++)
			{
				switch(index)
				{
					case 0:
						strType = "App";
						break;
					case 1:
						strType = "Dep";
						break;
					case 2:
						strType = "Doc";
						break;
					case 3:
						strType = "IssueUpload";
						break;
					case 4:
						strType = "CustDownload";
						break;
					case 5:
						strType = "Package";
						break;
				}
				foreach(FileInfo info in array[index] as FileInfo[])
				{
					bFound = false;

					// Linear scan over the entries already added, so a path listed under two
					// categories keeps the first one: a file in both the App and Doc lists stays
					// "App". The cost grows with the square of the file count.
					foreach( object go_list in list)
					{
						UploadFileInfo	list_info		= go_list as UploadFileInfo;

						if(info.FullName.ToString().Equals((list_info.info).FullName.ToString()))
						{
							bFound = true;
							break;
						}
					}
					if(bFound == false)
					{
						UploadFileInfo uInfo = new UploadFileInfo(info);
						uInfo.UploadType = strType;
						list.Add(uInfo);
					}
				}
			}
			// When no files are found at all, null is returned rather than an empty array.
			if(list.Count > 0)
			{
				fileArray = new UploadFileInfo[list.Count];
				index = 0;

				foreach( object file in list)
				{
					fileArray[index] = file as UploadFileInfo;
					index ++;
				}
			}

			return fileArray;
		}

		public static void MarkFileDeleted(DataRow drRow)
		{
			// Only sets the column on the row; nothing is written to the database here.
			drRow["Status"] = AMS_ENUM.FILE_STATUS.DELETED;
		}

		public static void MarkFileExternal(DataRow drRow)
		{
			drRow["Status"] = AMS_ENUM.FILE_STATUS.EXTERNAL;
		}

		public static string AddNewOrExternalFile(UploadFileInfo upload_info, DataTable dtTable, ProcessInfo pInfo, DBProvider dbProvider)
		{
			string strFileID = string.Empty;

			try
			{
				bool bEqual = false;

				string strServerFileName	= Path.GetFileName(upload_info.info.FullName);
				string strUploadType		= upload_info.UploadType;

				string strNewFileName		= Path.GetFileName(pInfo.strNewFileServerPath);
				string strNewType			= pInfo.strNewFileType;

				// The entry counts as the file just uploaded only when both the bare file name and
				// the type string match, so a same-named file in another category is treated as
				// external.
				if((strServerFileName.Equals(strNewFileName)) && (strUploadType.Equals(strNewType)))
				{
					bEqual = true;
				}

				UploadedFiles fileList	= UploadedFiles.New(dbProvider);
				fileList.ApplicationID	= dbProvider.ConvertExistingID(pInfo.guidApp).ToString();

				fileList.ServerFilePath = upload_info.info.FullName;
				fileList.UploadDate		= DateTimeHelper.GetUniversalDateTimeEx();
				fileList.FileSize		= upload_info.info.Length;

				// The minor item link is set only when the ID is neither empty nor the provider's
				// zero GUID.
				if((pInfo.strMinorItemID != dbProvider.GetZeroGuid().ToString()) && (pInfo.strMinorItemID != ""))
				{
					fileList.DataMinorItemId = dbProvider.ConvertExistingID(pInfo.strMinorItemID).ToString();
				}

				if(bEqual == true)
				{
					fileList.UserID  = dbProvider.ConvertExistingID(pInfo.strUserID).ToString();
					fileList.ClientFilePath = pInfo.strNewFileClientPath;
					fileList.Status = Convert.ToInt32(AMS_ENUM.FILE_STATUS.UPLOADED);

					switch(pInfo.strNewFileType)
					{
						case "App":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.APP_FILE;
							break;
						case "Dep":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.DEP_FILE;
							break;
						case "Doc":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.DOC_FILE;
							break;
						case "IssueUpload":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.USER_UPLOAD;
							break;
						case "CustDownload":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.CUSTOMER_DOWNLOAD;
							break;
						// Any type string not listed above, including "Package", maps to PACKAGE.
						default:
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.PACKAGE;
							break;
					}
				}
				else
				{
					// External files have no uploading user or client path, so the zero GUID and a
					// single space are stored.
					fileList.UserID			= dbProvider.GetZeroGuid().ToString();
					fileList.ClientFilePath = " ";
					fileList.Status			= (int)AMS_ENUM.FILE_STATUS.EXTERNAL;

					switch(strUploadType)
					{
						case "App":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.APP_FILE;
							break;
						case "Dep":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.DEP_FILE;
							break;
						case "Doc":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.DOC_FILE;
							break;
						case "IssueUpload":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.USER_UPLOAD;
							break;
						case "CustDownload":
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.CUSTOMER_DOWNLOAD;
							break;
						default:
							fileList.FileType = (int)AMS_ENUM.FILE_TYPE.PACKAGE;
							break;
					}
				}

				// The new FileID is returned only when Insert reports success; otherwise the
				// result stays the empty string.
				if(fileList.Insert() == true)
				{
					strFileID = fileList.FileID;
				}
			}
			catch( Exception exp)
			{
				throw exp;
			}

			return strFileID;
		}
	}
}
