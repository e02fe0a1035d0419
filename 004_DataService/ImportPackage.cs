/*
 * Imports an uploaded package into the AdminStudio host as one integrator step. PreProcess extends
 * the inherited steps by writing the upload path into the executor's multivalue parameter.
 * ProcessRequest then looks for a host package with the same file name under the application's
 * group. If it finds one, it skips the import; otherwise it adds support-file paths, sends the
 * request, polls the returned receipt and records the package row ID and status. UploadPackage,
 * ApplicationItem and RequestExecutor are not assigned in this class, and PreProcess must run
 * before ProcessRequest because the request uses the parameter list it prepares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using System.IO;
using System.Xml.XPath;
using WFM.Data.ViewModels;
using System.Data.SqlClient;
using static WFM.Data.WFMEnums;
using WFM.Data;
using System.Data;
using AMSBusinessLayer;

namespace WFM.DataService
{
    /// <summary>
    /// Reuses the ExecuteRequest pipeline and overrides only pre-processing and the request step;
    /// PostProcess just defers to the base.
    /// </summary>
    public class ImportPackage : ExecuteRequest
    {
        /// <summary>
        /// Runs the base steps first, then writes the upload path into the first parameter flagged
        /// MultivalueReference; at least one such parameter must exist, or the assignment throws a
        /// NullReferenceException.
        /// </summary>
        public override void PreProcess()
        {
            //base pre process steps
            base.PreProcess();
            //get the upload package parameter value which is needed while importing
            ParametersList
                .Where(m => m.MultivalueReference)
                .FirstOrDefault().ParameterValue = UploadPackage.UploadPath;
            // Hands the updated list to the executor so the request that ExecuteApi builds carries
            // the upload path.
            RequestExecutor.ApiParameters = ParametersList;
        }

        /// <summary>
        /// Post Process 
        /// 
        /// </summary>
        public override void PostProcess()
        {
            base.PostProcess();
        }

        /// <summary>
        /// Loads the extension map from App_Data\SupportExtensions.xml under the application's base
        /// directory; the file must exist and deserialize into data, otherwise the reader or
        /// Deserialize throws.
        /// </summary>
        private data GetSupportedExtensions()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SupportExtensions.xml");
            data info = new data();

            XmlSerializer mySerializer = new XmlSerializer(typeof(data));

            StreamReader fs = new StreamReader(path);
            return (data)mySerializer.Deserialize(fs);
        }

        /// <summary>
        /// Builds the support-file argument for an import. It looks up the companion formats
        /// allowed for the main file's extension, finds the files registered for this upload in
        /// each format, and appends their paths to the value of the parameter whose ParameterIndex
        /// is 1. Nothing changes when impersonation fails, the extension has no entry or no
        /// registered file matches.
        /// </summary>
        private IEnumerable<AsApiParameters> UpdateParamExtensions(IEnumerable<AsApiParameters> paraMeters,string filePath)
        {
            List<AsApiParameters> ASApiParams = new List<AsApiParameters>();

            // The new list holds the same parameter objects, so edits made below also show in the
            // sequence passed in.
            ASApiParams = paraMeters.ToList();
            ImpersonateUser user = new ImpersonateUser(AdminStudio.Data.DbProviderFactory.Create(ASIntegrationLogger.Instance));
            // Everything below, including reading the XML file and building the file paths, runs
            // only when Impersonate reports success.
            if (user.Impersonate())
            {
                data supportData = GetSupportedExtensions();
                var packFolderPath = UploadPackage.UploadPath;
                var extension =  Path.GetExtension(filePath);
               

                // Path.GetExtension keeps the dot, e.g. ".msi"; replacing it with a space and
                // trimming leaves "msi", the form compared with Mainext, and that comparison is
                // case-sensitive.
                if (extension.IndexOf('.')!=-1)
                {
                    extension = extension.Replace('.',' ').Trim();
                }
                

                if (supportData.SupportedExt.Where(m => m.Mainext.Equals(extension)).Any())
                {
                    IEnumerable<string> SupportedExts =
                        supportData.SupportedExt.Where(m => m.Mainext.Equals(extension)).FirstOrDefault().SupportFormat;
                    // Example: for C:\Pkgs\app.msi with an entry msi → [mst, cab] and registered
                    // files a.mst and c.cab, the mst pass appends "&supportfiles=C:\Pkgs\a.mst"
                    // and the cab pass then appends "&supportfiles=C:\Pkgs\c.cab", so each
                    // matching format adds its own segment.
                    foreach (var ext in SupportedExts)
                    {
                        // These values depend only on filePath, so every pass computes the same
                        // folder.
                        var spfileName = Path.GetFileNameWithoutExtension(filePath);
                        var pakfileInfo = new System.IO.FileInfo(filePath);
                        var pakfolder = pakfileInfo.Directory.FullName;
                        // The registered files are queried again on every format pass.
                        IEnumerable<SupportedFile> supportFiles = GetSupportedFiles();

                        if (supportFiles.Any())
                        {
                            string supportFilesStr = string.Empty;
                            foreach (var suppFile in supportFiles)
                            {
                                // Registered names are combined with the main file's folder;
                                // Path.Combine returns the second part unchanged when it is an
                                // absolute path.
                                var filePathForSupport = Path.Combine(pakfolder, suppFile.FileName);
                                var fileInfo = new System.IO.FileInfo(filePathForSupport);
                                var extf = fileInfo.Extension.Replace(".", "");
                                // Only the extension text is compared, case-insensitively;
                                // FileInfo does not require the file to exist.
                                if (ext.ToLower().Equals(extf.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                        // Paths are collected only when a parameter with index 1
                                        // exists, which also keeps the append below from reaching
                                        // a null parameter.
                                        if (ASApiParams.Where(m => m.ParameterIndex.Equals(1)).FirstOrDefault() != null)
                                        {
                                            
                                            if (string.IsNullOrEmpty(supportFilesStr))
                                            {
                                                supportFilesStr = filePathForSupport;
                                            }
                                            else
                                            {
                                               // Paths are joined with semicolons, e.g.
                                               // "C:\Pkgs\a.mst;C:\Pkgs\b.mst".
                                               supportFilesStr = supportFilesStr + ";" + filePathForSupport;
                                            }
                                        }
                                        
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(supportFilesStr))
                            {

                                string Extparam = "&supportfiles=";
                                var existingVal = ASApiParams.Where(m => m.ParameterIndex.Equals(1))
                                    .FirstOrDefault()
                                    .ParameterValue;

                                // The result has the form "<existing value>&supportfiles=<paths>".
                                existingVal = existingVal + Extparam + supportFilesStr;

                                ASApiParams.Where(m => m.ParameterIndex.Equals(1))
                                    .FirstOrDefault()
                                    .ParameterValue = existingVal;

                            }

                            
                        }
                    }
                }
            }
            return ASApiParams;
        }

        /// <summary>
        /// Reads the paths registered for the current upload's ASIntRefId, mapping each UploadPath
        /// onto SupportedFile.FileName. If the query fails, GetResults yields null and the Any()
        /// call in the caller throws.
        /// </summary>
        private IEnumerable<SupportedFile> GetSupportedFiles()
        {
            var ASIntRefId = UploadPackage.ASIntRefId;
            var selectSuppFilesQuery =
                "select ASIntRefId as ASIntRefId, UploadPath as FileName from AMS_AsIntegrationTransformFiles where ASIntRefId=@ASIntRefId";
            return SQLDbAccess.GetResults<SupportedFile>(typeof(SupportedFile),selectSuppFilesQuery,
                SQLDbAccess.CreateParameter("@ASIntRefId", ASIntRefId));
        }

        /// <summary>
        /// Drives one import. It first marks the package with status 0, then either skips a package
        /// already present in the host group or sends the request and polls its receipt. On success
        /// it stores the package row ID read from the poll response in both the result and
        /// UploadPackage.
        /// </summary>
        public override void ProcessRequest()
        {
            var res = new ASIntegrationResults();
            res = FillResultObject(res);

            string receiptID = string.Empty;
            ASResponseResults pollResponse = null;
            string xPath = string.Empty;
            string receiptIdStr = string.Empty;
            int packageRowId = 0;

            int methodId = this.ApiMethod.MethodId;
            // Writes status 0 with row ID 0 before any check or request is made.
            UpdatePackageStatus(0, 0, methodId);
            // The full upload path is matched against the host's package FileName within the
            // application's group.
            var CheckPackageForImport = CheckPackageImported(UploadPackage.UploadPath);
            if (!CheckPackageForImport)
            {
                // Support-file paths are added just before the call, after PreProcess has set the
                // upload path.
                RequestExecutor.ApiParameters = UpdateParamExtensions(RequestExecutor.ApiParameters, UploadPackage.UploadPath);
                string log = string.Format("Making Request to Adminstudio Host for {0} and for Application ID {1}",
                    UploadPackage.UploadPath, this.ApplicationItem.AppID);

                ASIntegrationLogger.Instance.LogInfo(log);
                // ExecuteApi sends the current ApiParameters; on success the response content
                // carries the receipt that PollForStatus waits on.
                var response = RequestExecutor.ExecuteApi();
                if (!response.IssError)
                {
                    receiptID = GetReceieptId(response.ResultContent);
                    log = string.Format("Call successeded Returned for {0} and Receieptid {1}",
                        UploadPackage.UploadPath, receiptID);

                    ASIntegrationLogger.Instance.LogInfo(log);
                    int poolStatus = 0;
                    // PollForStatus returns the final response and reports the host status through
                    // poolStatus, which is later cast to AsStepStatus and stored.
                    pollResponse = PollForStatus(receiptID, out poolStatus);
                    res.ExecResults = pollResponse;
                    if (!pollResponse.IssError)
                    {

                        log = string.Format("Poll for status completed for {0} and Receptid {1}",
                            UploadPackage.UploadPath, receiptID);

                        //Read Package row id and current status from the As Host
                        ASIntegrationLogger.Instance.LogInfo(log);

                        //Get the package row id after the status check loop and set the package row id...
                        xPath = "//response/data/data/Receipt/PackageID";
                        // The PackageID node of the receipt holds the host's package row ID; an
                        // empty value leaves the row ID unset and skips the status and
                        // registration steps below.
                        receiptIdStr = ReadNoedeValue(pollResponse.ResultContent, xPath);

                        UpdateResutls(pollResponse.ResultContent,false,null);
                        if (!string.IsNullOrEmpty(receiptIdStr))
                        {
                            // int.Parse throws if the node holds non-numeric text.
                            packageRowId = int.Parse(receiptIdStr);
                            log = string.Format("Package RowId  for {0} and RowID {1}",
                            UploadPackage.UploadPath, packageRowId);
                            ASIntegrationLogger.Instance.LogInfo(log);
                            res.PackageRowId = packageRowId;
                            UploadPackage.PackageRowID = packageRowId.ToString(); ;
                            res.Status = (AsStepStatus)poolStatus;
                            // MethodId 1 takes the full path: the polled status is stored, the
                            // application is registered against the package and the receipt is
                            // released; any other method ID stores status 0 with the new row ID.
                            if (this.ApiMethod.MethodId == 1)
                            {
                                UpdatePackageStatus(packageRowId, poolStatus, methodId);
                                RegisterApplicationInAs(packageRowId);
                                ReleaseAsReceiept(receiptID);
                            }
                            else
                            {
                                UpdatePackageStatus(packageRowId,0, methodId);
                            }
                            Guid outprocid = Guid.Empty;
                            ProcessID = outprocid.ToString();

                        }


                    }
                    else
                    {
                       log = string.Format("Poll failed for {0} ",
                            UploadPackage.UploadPath);
                        ASIntegrationLogger.Instance.LogError(log);
                        // A failed poll records the poll's error text and content on the results
                        // and updates the package process status; unlike a failed request,
                        // execution continues to the MethodId 1 import-status update.
                        UpdateResutls(res.ExecResults.ErrorText, true, res.ExecResults.ResultContent);
                        UpdatePackageProcessStatus(this);
                    }

                    // Runs after both a successful and a failed poll; after a failed poll,
                    // UploadPackage.PackageRowID keeps whatever value it held before this call.
                    if (this.ApiMethod.MethodId == 1)
                    {
                        UpdateImportStatusfor(UploadPackage.UploadPath, this.ApplicationItem.AppID,
                            UploadPackage.PackageRowID);
                    }

                }
                else
                {
                     log = string.Format("Request failed for {0} and for Application ID {1}",
                        UploadPackage.UploadPath, this.ApplicationItem.AppID);

                    ASIntegrationLogger.Instance.LogInfo(log);
                    UpdateResutls(response.ErrorText, true, response.ResultContent);
                    UpdatePackageProcessStatus(this);
                    // Returns early, so no import-status update is written after a failed request.
                    return;
                }


            }
            else
            {
                // An already imported package is marked Skipped and reuses the existing row ID,
                // and its import status is updated whatever the MethodId.
                res.StepStatus = WFM.Data.WFMEnums.AsStepStatus.Skipped;
                var packageRowID = GetPackageRowIdforExistingPackage(UploadPackage.UploadPath);
                res.PackageRowId = packageRowID;
                UpdateImportStatusfor(UploadPackage.UploadPath, this.ApplicationItem.AppID,
                    packageRowID.ToString());
                string log = string.Format("Pacakge alredyexist in Adminstudio with Package ID {0}", packageRowID);
                ASIntegrationLogger.Instance.LogInfo(log);

            }
        }

        /// <summary>
        /// Counts host packages whose FileName equals packageName and that sit in a member group of
        /// the top-level group (Properties = 0) named for the application; any count above zero
        /// means already imported. A null or non-numeric scalar counts as not imported.
        /// </summary>
        private bool CheckPackageImported(string packageName)
        {
            bool res = false;
            var groupName = GetGroupNameforApplication();
            var selectquery = @"select  Count(*) 
from cstblGroups cg 
 inner join cstblGroupPackages ctpg 
 on ctpg.ParentGroupCode = cg.RowID and cg.Properties = 0 
 inner join cstblGroups cg2 
 on cg2.RowID = ctpg.MemberGroupCode 
 inner join cstblGroupPackages ctpg2 
 on ctpg2.ParentGroupCode = cg2.RowID 
 inner join cstblPackage ctbp on ctbp.RowID = ctpg2.PkgRowID_ 
where cg.GroupName=@GroupName and FileName =@FileName ";
            var result = SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, selectquery,
                SQLDbAccess.CreateParameter("@GroupName", groupName),
                SQLDbAccess.CreateParameter("@FileName", packageName));
            if (result != null)
            {
                int count = 0;
                int.TryParse(result.ToString(), out count);
                if (count > 0)
                {
                    res = true;
                }
            }
            return res;
        }



        /// <summary>
        /// Uses the same join as CheckPackageImported but returns the first row's PkgRowID_; no
        /// row, a non-numeric value or a value of zero or below yields 0.
        /// </summary>
        private int GetPackageRowIdforExistingPackage(string packageName)
        {
            int res = 0;

            var groupName = GetGroupNameforApplication();
            var selectquery = @"select  ctpg2.PkgRowID_ PackageId 
from cstblGroups cg 
 inner join cstblGroupPackages ctpg 
 on ctpg.ParentGroupCode = cg.RowID and cg.Properties = 0 
 inner join cstblGroups cg2 
 on cg2.RowID = ctpg.MemberGroupCode 
 inner join cstblGroupPackages ctpg2 
 on ctpg2.ParentGroupCode = cg2.RowID 
 inner join cstblPackage ctbp on ctbp.RowID = ctpg2.PkgRowID_ 
where cg.GroupName=@GroupName and FileName =@FileName ";
            var result = SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, selectquery,
                SQLDbAccess.CreateParameter("@GroupName", groupName),
                SQLDbAccess.CreateParameter("@FileName", packageName));
            if (result != null)
            {
                int count = 0;
                int.TryParse(result.ToString(), out count);
                if (count > 0)
                {
                    res = count;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the group name from the application's own data items: the item that parameter
        /// index 0 points to, for a MethodId 1 integration method configured on a major item of the
        /// application's template. With no matching row the name falls back to "Applications"; a
        /// NULL DataText comes back as DBNull and yields an empty name instead.
        /// </summary>
        private string GetGroupNameforApplication()
        {
            string groupName = string.Empty;

            var selectquery = @"SELECT  AMS_ApplicationItem.DataText
  FROM AMS_Application INNER JOIN
  AMS_Templates ON AMS_Application.TemplateID = AMS_Templates.TemplateID and AMS_Application.ApplicationID = @ApplicationID 
  
  INNER JOIN
  AMS_WFMajorItemTpl ON AMS_Templates.TemplateID = AMS_WFMajorItemTpl.TemplateID INNER JOIN
  
  AMS_WFMinorItemTpl ON AMS_WFMajorItemTpl.WFMajorItemID = AMS_WFMinorItemTpl.WFMajorItemID INNER JOIN

  AMS_AsintegrationMethod_DataItem ON AMS_WFMajorItemTpl.WFMajorItemID = AMS_AsintegrationMethod_DataItem.WFMajorItemID INNER JOIN
 
  AMS_AsintegrationMethod_DataItem_Params ON AMS_WFMajorItemTpl.WFMajorItemID = AMS_AsintegrationMethod_DataItem_Params.WFMajorItemID and AMS_AsintegrationMethod_DataItem_Params .ParameterIndex = 0 and AMS_AsintegrationMethod_DataItem_Params.paramvalue is not null and AMS_AsintegrationMethod_DataItem_Params.paramvalue <> '' INNER JOIN
 
 AMS_AsIntegrationMethods ON AMS_AsintegrationMethod_DataItem.WebAPIId = AMS_AsIntegrationMethods.WebAPIId and AMS_AsIntegrationMethods.MethodId = 1 INNER JOIN
 AMS_ApplicationItem on AMS_Application.ApplicationID = AMS_ApplicationItem.ApplicationID and AMS_ApplicationItem.ItemID = AMS_AsintegrationMethod_DataItem_Params.ParamValue ";
            var result = SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, selectquery,
                SQLDbAccess.CreateParameter("@ApplicationID", ApplicationItem.AppID));
            if(result!=null)
            {
                groupName = result.ToString();
            }else
            {
                groupName = "Applications";
            }
            return groupName;
        }

    }
}
