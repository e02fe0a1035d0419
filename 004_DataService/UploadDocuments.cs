/*
 * Works out the file-share folder for an application's uploads and passes upload requests to an
 * upload handler. GetFileLocationfor looks up the application's short name and company, then the
 * name of a joined service company, and picks a path builder by upload type. ProcessRequest reads
 * a company preference to configure a new handler and passes every argument on unchanged. The two
 * methods share no state.
 */
using AdminStudio.Trace;
using System;
using WFM.Data;
using System.Web;
using System.Data;
using AdminStudio.Data;
using AdminStudio.Web.FileShare;


namespace WFM.DataService
{
    /// <summary>
    /// Upload Documents Data Service
    /// </summary>
    public class UploadDocument : LogicServiceBase<IUploadDocuments>, IUploadDocuments
    {
        public String GetFileLocationfor(String _amsApplicationID, String _uploadFileType)
        {
            String uploadLocation = "";
            // find location path for app 
            WebTrace trace = WebTrace.Instance;
            trace.LogVerbose("Inside AMSDBPreProcessing()");
            DataAccess objDa = new DataAccess(trace);
            string sql = "SELECT a.ApplicationSName, a.CompanyID, c.CompanyName "
                       + "FROM AMS_Application a, AMS_Company c "
                       + "WHERE a.CompanyID = c.CompanyID AND a.ApplicationID = '" + WFMUtilities.EscapeSqlValue(_amsApplicationID) + "'";
            DataSet ds = objDa.GetDataSet(sql);
            String strAppSName = "";
            String strCompanyId = "";
            String strCompanyName = "";
            String strParentCompanyName = "";
            // If no application row matches, all three names stay empty strings and the path
            // builders below are still called with them.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                strAppSName = ds.Tables[0].Rows[0][0].ToString();
                strCompanyId = ds.Tables[0].Rows[0][1].ToString();
                strCompanyName = ds.Tables[0].Rows[0][2].ToString();
                // The company's own name is the default parent, so a company with no
                // service-company join uses its own name at both levels of the path.
                strParentCompanyName = strCompanyName;

                String sqlParentCompany = "SELECT c.CompanyName "
                                        + "FROM AMS_Company c "
                                        + "WHERE c.CompanyID IN ("
                                        + "SELECT ServiceCompanyID FROM AMS_ServiceCompanyJoin WHERE CompanyID = '" + WFMUtilities.EscapeSqlValue(strCompanyId) + "')";
                DataSet dsParentCompany = objDa.GetDataSet(sqlParentCompany);
                // Only the first returned row is used, so if several service companies are joined,
                // the one chosen depends on the database's row order.
                if (dsParentCompany.Tables.Count > 0 && dsParentCompany.Tables[0].Rows.Count > 0)
                {
                    strParentCompanyName = dsParentCompany.Tables[0].Rows[0][0].ToString();
                }
            }
            // The match is exact and case-sensitive; for example "pkg" or an unknown type falls to
            // the default and yields an empty location.
            switch (_uploadFileType)
            {
                case "Pkg":
                    uploadLocation = FileShareHelper.GetPkgUploadPath(strParentCompanyName, strCompanyName, strAppSName, _amsApplicationID);
                    break;
                case "Doc":
                    uploadLocation = FileShareHelper.GetDocUploadPath(strParentCompanyName, strCompanyName, strAppSName, _amsApplicationID);
                    break;
                case "App":
                    uploadLocation = FileShareHelper.GetAppUploadPath(strParentCompanyName, strCompanyName, strAppSName, _amsApplicationID);
                    break;
                case "Dep":
                    uploadLocation = FileShareHelper.GetDepUploadPath(strParentCompanyName, strCompanyName, strAppSName, _amsApplicationID);
                    break;
                case "IssueUpload":
                    uploadLocation = FileShareHelper.GetIssueFileUploadPath(strParentCompanyName, strCompanyName, strAppSName, _amsApplicationID);
                    break;
                case "CustDownload":
                    uploadLocation = FileShareHelper.GetDownloadPath(strParentCompanyName, strCompanyName, strAppSName, _amsApplicationID);
                    break;
                default:
                    uploadLocation = "";
                    break;
            }

            return uploadLocation;
        }

        public void ProcessRequest(string UploadLocation, string applicaitonId, string UploadId, string UploadType, string ItemID, string uploadFileName, string personId)
        {


            // CurrentUser is set before the lookup so the configuration value is read for the
            // current user's company.
            CompanyPreferences objPrefs = new CompanyPreferences();
            objPrefs.CurrentUser = CurrentUser;
            // Only the exact string "0" turns syncing off; any other value, including a missing
            // one, turns it on.
            bool AMSSyncFolderStructure = (objPrefs.GetConfigurationValue("AMSSyncFolderStructure") == "0" ? false : true);
            UploadHttpHandlerImpl uploadHandler = new UploadHttpHandlerImpl();
            uploadHandler.AMSSyncFolderStructure = AMSSyncFolderStructure;

            uploadHandler.ProcessRequest(UploadLocation, applicaitonId, UploadId, UploadType, ItemID, uploadFileName, personId);
        }
    }
}
