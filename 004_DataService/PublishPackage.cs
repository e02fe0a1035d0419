/*
 * Publishes the host application behind an imported package through a distribution connection.
 * PreProcess fills the multivalue parameter with the upload path and picks the connection,
 * preferring a name stored for this application and package in AMS_PackagePublish over the
 * configured parameter value. ProcessRequest asks the host for the application ID of the package
 * row. It skips publishing when a status row already links that ID, this application and this
 * connection; otherwise it posts the publish request, polls the receipt and writes the outcome to
 * the status tables. UploadPackage.PackageRowID must already hold a numeric row ID, such as the
 * one ImportPackage stores.
 */
using System;
using System.Linq;
using System.Web;
using WFM.Data.ViewModels;
using System.Data.SqlClient;
using static WFM.Data.WFMEnums;
using System.Data;
using WFM.Data;

namespace WFM.DataService
{
    /// <summary>
    /// The responsibility of this class is to publish the application.
    /// </summary>
    public class PublishPackage : ExecuteRequest
    {
        /// <summary>
        /// The connection name chosen in PreProcess: the stored publish connection when one exists,
        /// otherwise the configured parameter value.
        /// </summary>
        internal string SCMConnection;

        /// <summary>
        /// ParamRefId of the connection parameter; ApplicationProcessed uses it to tell apart
        /// publishes of one application to different connections.
        /// </summary>
        internal string DistributeConnectionRefId;
        /// <summary>
        /// PreProcess 
        /// </summary>
        public override void PreProcess()
        {
            //base pre process steps
            base.PreProcess();
            //get the upload package parameter value which is needed while importing
            ParametersList
                .Where(m => m.MultivalueReference)
                .FirstOrDefault().ParameterValue = UploadPackage.UploadPath;
            // The executor gets the list itself, so the connection-parameter edit made below also
            // reaches the request.
            RequestExecutor.ApiParameters = ParametersList;
            //Get remote connection 
            //If exist modify the post data to add override connection.
            var distConnecvtion = ParametersList.Where(pm => pm.DataType == 24).FirstOrDefault();
            // A parameter with DataType 24 must be in the list; without one this line throws a
            // NullReferenceException.
            DistributeConnectionRefId = distConnecvtion.ParamRefId;
            // Looks up a distribution name saved earlier for this application and package row.
            var conConnection = GetDistributionConnection(ApplicationItem.AppID, UploadPackage.ASIntRefId, UploadPackage.PackageRowID);
            if(string.IsNullOrEmpty(conConnection))
            {
                SCMConnection = distConnecvtion.ParameterValue;
            }else
            {
                // A stored name replaces the parameter value, so the request uses it, and
                // SCMConnection holds the same text.
                distConnecvtion.ParameterValue = SCMConnection = conConnection;
            }
        }

        /// <summary>
        /// Returns DistributioName from the first matching row as text, or an empty string when no
        /// row matches; a NULL column comes back as DBNull and also gives an empty string.
        /// </summary>
        private string GetDistributionConnection(string applicationId, string ASRefId, string packageRowid)
        {
            var queryStr = "select DistributioName from AMS_PackagePublish where ApplicationId=@ApplicationId  and PackageId=@PackageId ";
            var res =  SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, queryStr,
                SQLDbAccess.CreateParameter("@ApplicationId", applicationId),
                SQLDbAccess.CreateParameter("@PackageId", packageRowid));
            if (res != null)
            {
                return res.ToString();
            }
            else
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Post process
        /// </summary>
        public override void PostProcess()
        {
            //Calling BasePostPocess.
            base.PostProcess();
        }

        /// <summary>
        /// to check the application is already processed
        /// </summary>
        /// <param name="AdminstudionAppid"></param>
        /// <returns></returns>
        private bool ApplicationProcessed(int AdminstudionAppid)
        {
            bool res = false;
            // A publish counts as done when any AMS_ASIntegrationStatus row links this host
            // application ID, this application and the current connection's ParamRefId; a null or
            // non-numeric count means not done.
            var query = "select count(*) from AMS_ASIntegrationStatus where ASApplicationID =@ASApplicationID and ApplicationId=@ApplicationId and Distributeconid=@Distributeconid";
   
            int totalCount = 0;
            var resCount = SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, query,
                SQLDbAccess.CreateParameter("@ASApplicationID", AdminstudionAppid),
                SQLDbAccess.CreateParameter("@ApplicationId", ApplicationItem.AppID),
                SQLDbAccess.CreateParameter("@Distributeconid", DistributeConnectionRefId));
            if (resCount != null)
            {
                int.TryParse(resCount.ToString(), out totalCount);
            }
            if (totalCount > 0)
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Process Request
        /// </summary>
        public override void ProcessRequest()
        {
            // Order of the writes: PublishStatus is set to 1 before the publish call, to 2 after a
            // successful poll or when the application was already processed, and to 3 after any
            // failed step. Package status 3 is written before the call and on failures, and the
            // polled status on success.
            ASIntegrationLogger.Instance.LogInfo("Publish Package ");
            var res = new ASIntegrationResults();
            res = FillResultObject(res);
            string ApplicationId = string.Empty;
            ASResponseResults pollResponse = null;
            string receiptID = string.Empty;
            int pacakgeRowId = 0;
            string xPath = string.Empty;
            int methodId = this.ApiMethod.MethodId;
            // Throws if UploadPackage.PackageRowID is not a number, before any host call is made.
            pacakgeRowId = int.Parse(UploadPackage.PackageRowID);
            ASIntegrationLogger.Instance.LogInfo("Publish Package for package " + pacakgeRowId);
            var appIDUrl = "catalog/deploymenttypes/applicationID/{0}";
            var pacakge = UploadPackage;
            // Example: row ID 42 gives the relative URL
            // "catalog/deploymenttypes/applicationID/42", which ExecuteGet sends to the host.
            var url = string.Format(appIDUrl, pacakge.PackageRowID);
            var response = this.RequestExecutor.ExecuteGet(url);
            string ASApplicationID = string.Empty;
            if (!response.IssError)
            {
                xPath = "//response/data";
                var ApplicationIDStr = ReadNoedeValue(response.ResultContent, xPath);
                // The data node must hold an integer, or int.Parse throws.
                pacakge.ASApplicationID = int.Parse(ApplicationIDStr);
                if (!ApplicationProcessed(pacakge.ASApplicationID))
                {
                    ASIntegrationLogger.Instance.LogInfo("Publish application " + pacakge.ASApplicationID);
                    UpdatePackageStatus(pacakgeRowId, 3, methodId);
                     UpdateAppIdsforPackageId(pacakge, 1);
                    // Overwrites the upload path that PreProcess put into the multivalue
                    // parameter; the publish request takes the host application ID in its place.
                    RequestExecutor.ApiParameters.Where(m => m.MultivalueReference).FirstOrDefault()
                        .ParameterValue = pacakge.ASApplicationID.ToString();
                    var postResult = RequestExecutor.ExecuteApi();
                    if (!postResult.IssError)
                    {
                        receiptID = GetReceieptId(postResult.ResultContent);
                        UpdatePackageStatus(pacakgeRowId, 3, methodId);
                        int pollStatus = 0;
                        pollResponse = PollForStatus(receiptID, out pollStatus);
                        res.ExecResults = pollResponse;
                        if (!pollResponse.IssError)
                        {
                            xPath = "//response/data/data/Receipt/PackageID";
                            // The PackageID node only decides whether the success branch runs; the
                            // row ID used afterwards still comes from UploadPackage.
                            var packageRowID = ReadNoedeValue(pollResponse.ResultContent, xPath);
                            pacakgeRowId = int.Parse(UploadPackage.PackageRowID);
                            UpdateResutls(pollResponse.ResultContent, false, null);
                            // With an empty PackageID node, the method ends after UpdateResutls
                            // and PublishStatus stays at 1.
                            if (!string.IsNullOrEmpty(packageRowID))
                            {
                                pacakgeRowId = int.Parse(UploadPackage.PackageRowID);
                                res.PackageRowId = pacakgeRowId;
                                res.Status = (AsStepStatus)pollStatus;
                                UpdatePackageStatus(pacakgeRowId, pollStatus, methodId);
                                Guid outprocid = Guid.Empty;
                                ProcessID = outprocid.ToString();
                                UpdateAppIdsforPackageId(pacakge, 2);
                                ReleaseAsReceiept(receiptID);
                                ASIntegrationLogger.Instance.LogInfo("Application Published");
                                return;
                            }
                        }
                        else
                        {
                            ASIntegrationLogger.Instance.LogInfo("As Host Return Error status while poling for status -" + postResult.ResultContent);
                            UpdateResutls(pollResponse.ErrorText, true, pollResponse.ResultContent);
                            UpdatePackageStatus(pacakgeRowId, 3, methodId);
                            UpdateAppIdsforPackageId(pacakge, 3);
                            return;
                        }
                    }
                    else
                    {
                        ASIntegrationLogger.Instance.LogInfo("Publish request failed -" + postResult.ResultContent);
                        UpdatePackageStatus(pacakgeRowId, 3, methodId);
                        UpdateAppIdsforPackageId(pacakge, 3);
                        UpdateResutls(postResult.ResultContent, true, postResult.ErrorText);
                        return;
                    }
                }
                else
                {
                    // An already published application gets package status 3 and PublishStatus 2
                    // without a new request, and no results update is written.
                    ASIntegrationLogger.Instance.LogInfo("This applicatin already processed");
                    UpdatePackageStatus(pacakgeRowId, 3, methodId);
                    UpdateAppIdsforPackageId(pacakge, 2);
                    

                }
            }
            else
            {
                ASIntegrationLogger.Instance.LogInfo(response.ErrorText);
                UpdatePackageStatus(pacakgeRowId, 3, methodId);
                UpdateAppIdsforPackageId(pacakge, 3);
                UpdateResutls(response.ResultContent, true,response.ErrorText);
            }
        }

        /// <summary>
        /// Copies the host application ID onto this package's status rows whose PackageStatus is 3
        /// or more and whose asFunction is 6, then sets PublishStatus for the package and
        /// application. Both updates run through ExecuteScalar, and its return value is ignored;
        /// the row ID goes in as NVarChar text, e.g. "42".
        /// </summary>
        internal void UpdateAppIdsforPackageId(ASUploadPackage packageItem,int status)
        {
            var query = "update AMS_AsIntegrationStatus set ASApplicationID=@ASApplicationID where PackageRowID =@PackageRowID and  PackageStatus >=3 and asFunction=6";
            SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, query,
                SQLDbAccess.CreateParameter("@ASApplicationID", packageItem.ASApplicationID),
                SQLDbAccess.CreateParameter("@PackageRowID", packageItem.PackageRowID));

             query = "update AMS_ASIntegrationReferencePath set  PublishStatus=@PublishStatus where PackageRowID =@PackageRowID and ApplicationID=@ApplicationID";
            SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, query,
                SQLDbAccess.CreateParameter("@PublishStatus", status),
                SQLDbAccess.CreateParameter("@PackageRowID", packageItem.PackageRowID),
                SQLDbAccess.CreateParameter("@ApplicationID", this.ApplicationItem.AppID));

        }
    }
}
