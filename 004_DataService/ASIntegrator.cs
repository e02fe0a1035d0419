/*
 * Drives integration steps against the remote API and records their progress in database tables.
 * ASBaseIntegrator holds the shared state a step needs: the application item, template step, API
 * method, parameters, upload package and an ASApiExecutor. It also supplies polling, XML reading
 * and SQL status updates. A caller sets these properties and calls PreProcess, which stamps the
 * start time and hands the parameters to the executor. It then calls ProcessRequest on
 * RequestwithPoling or EecuteApiResults on ExecuteRequest; each subclass throws
 * NotSupportedException for the other entry point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;

namespace WFM.DataService
{
    public abstract class ASBaseIntegrator : IASIntegrator
    {
        /// <summary>
        /// Read by ReleaseAsReceiept: the release request is sent only when this is true.
        /// </summary>
        private bool m_IsClosedReceipt;
        /// <summary>
        /// Start of the current run, set by PreProcess through StartTime; PollForStatus measures
        /// its timeout from here.
        /// </summary>
        internal DateTime _StartTime;
        public ASBaseIntegrator()
        {
           Guid id = System.Guid.Empty;
            // UpdatePackageStatus replaces this with a new GUID when it inserts a status row, and
            // RequestwithPoling resets it after a successful package update.
            ProcessID = id.ToString() ;
        }
        public string ProcessID { get; set; }
        public ApplicationItem ApplicationItem { get; set; }
        public WFMUser CurrentUser { get; set; }
        public bool IsClosedReceipt
        { get
            {
                return m_IsClosedReceipt;
            }
            set
            {
                m_IsClosedReceipt = value;

            }
        }
        public ASApiExecutor RequestExecutor { get; set; }
        public IEnumerable<AsApiParameters> ParametersList { get; set; }
        public ASWebApiMethods ApiMethod { get; set; }
        public TemplateStep TemplateStep { get; set; }
        public string ASIntRefId { get; set; }
        public bool IsUpdateElement { get; set; }

        public ASUploadPackage UploadPackage { get; set; }
        /// <summary>
        /// Timeout in minutes for PollForStatus; it is 30 unless set through LapsTime.
        /// </summary>
        internal int _LapsTime = 30;
        /// <summary>
        /// Write-only; PreProcess sets it to the current time.
        /// </summary>
        public DateTime StartTime
        {
            set
            {
                _StartTime = value;
            }
        }
        public int LapsTime
        {
            set
            {
                _LapsTime = value;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example it's
        /// becomes it''s. Convert.ToString turns a null value into an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? null : text.Replace("'", "''");
        }

        public IEnumerable<ASUploadPackage> GetPackageIds()
        {
            // Selects this application's packages whose PackageStatus is 3 and that have no
            // ASApplicationID yet.
            string strQuery = string.Format("select ASIntRefId,PackageRowID,ASApplicationID  from AMS_AsIntegrationStatus where ApplicationId ='{0}' and PackageStatus={1} and ASApplicationID is null", SqlText(ApplicationItem.AppID), 3);
            return SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), strQuery);
        }
        /// <summary>
        /// Requests the receipt's details every 10 seconds until a final state, an error response
        /// or the timeout. States 3 and 4 end polling and read PackageID. State 5 ends polling as
        /// an error, with StateDescription placed in ErrorText. Any other state, or a missing State
        /// node, keeps the loop going.
        /// </summary>
        public ASResponseResults PollForStatus(string ReceiptId, out int ProcessState)
        {
            string LogMessage = string.Format(" started polling for Receiept Id -{0} ", ReceiptId);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            bool IsCompleted = false;
            ASResponseResults Results = null;
            string PackageId = string.Empty;
            ProcessState = 0;
            // An empty receipt skips polling entirely and returns null, with ProcessState left at
            // 0.
            if (!string.IsNullOrEmpty(ReceiptId))
            {
                while (!IsCompleted)
                {
                    // The sleep comes before each request, so the first status check happens at
                    // least 10 seconds after the call.
                    System.Threading.Thread.Sleep(10000);
                    string Url = "message/transactions/" + ReceiptId + "/details";
                    Results = RequestExecutor.ExecuteApi(Url, ASRequestType.Get);
                    if (!Results.IssError)
                    {
                        string path = @"//response/data/data/Receipt/State";
                        string strState = ReadNoedeValue(Results.ResultContent, path);
                        if (!string.IsNullOrEmpty(strState))
                        {
                            // A non-numeric State makes int.Parse throw, and the exception leaves
                            // this method.
                            ProcessState = int.Parse(strState);
                            if (ProcessState > 2 && ProcessState < 5)
                            {
                                path = @"//response/data/data/Receipt/PackageID";
                                PackageId = ReadNoedeValue(Results.ResultContent, path);
                                ASIntegrationLogger.Instance.LogInfo(string.Format(" Polling Completed with Package Id {1} for {1} - Receiept Id -{0} ", ReceiptId, PackageId));
                                IsCompleted = true;
                            }
                            else if (ProcessState == 5)
                            {
                                LogMessage = string.Format(" Exit polling with status 5 for {0} - Receiept Id -{1} ", ApplicationItem.AppID, ReceiptId);
                                ASIntegrationLogger.Instance.LogError(LogMessage);
                                IsCompleted = true;
                                Results.IssError = true;
                                path = @"//response/data/data/Receipt/StateDescription";
                                ASIntegrationLogger.Instance.LogError(Results.ResultContent);
                                string StateDescription = ReadNoedeValue(Results.ResultContent, path);
                                Results.ErrorText = StateDescription;
                            }
                        }

                    }
                    else
                    {
                        LogMessage = string.Format("Error Occured AS return Error status for Receiept Id {0} ", ReceiptId);
                        ASIntegrationLogger.Instance.LogError(LogMessage);
                        IsCompleted = true;

                    }
                    // This check runs after every poll, even when the state has just reached 3 or
                    // 4, so a success found late is still reported as a timeout. With _LapsTime at
                    // 30, the loop ends at the first check made more than 30 minutes after
                    // _StartTime.
                    var TimeDifference = DateTime.Now;
                    var diff = TimeDifference.Subtract(_StartTime);
                    if (diff.TotalMinutes > _LapsTime)
                    {
                        LogMessage = string.Format("Workflow Manager- Time out for the request", Array.Empty<object>());
                        ASIntegrationLogger.Instance.LogError(LogMessage);
                        IsCompleted = true;
                        Results.ErrorText = "Execution Time out";
                        Results.IssError = true;

                    }
                }
            }
            return Results;
        }

        /// <summary>
        /// Returns the InnerText of the first node matching xPath. It returns an empty string when
        /// the input is empty, is not XML or has no matching node, because the failed load or
        /// lookup throws and the catch clears the result.
        /// </summary>
        internal string ReadNoedeValue(string results, string xPath)
        {
            string ReceiptId = string.Empty;
            if (!string.IsNullOrEmpty(results))
            {
                XmlDocument document = new XmlDocument();
                // A null XmlResolver stops the document from resolving external resources while it
                // loads.
                document.XmlResolver = null;
                try
                {


                    document.LoadXml(results);
                    ReceiptId = document.SelectNodes(xPath)[0].InnerText;
                    document = null;
                }
                catch (Exception ex)
                {
                    ReceiptId = string.Empty;
                }
            }
            return ReceiptId;

        }
        internal string GetReceieptId(string results)
        {
            string xPath = @"//response/data/data/Receipt/ReceiptID";
            return ReadNoedeValue(results, xPath);
        }
        /// <summary>
        /// Writes the outcome of the current API method to AMS_ASINTEGRATIONSTATUS, storing single
        /// quotes as @@. On success only ResultMessage is set, and the row is also matched by
        /// WFMMIniorId. On error, resultContent goes to ErrorText and ResultMessage goes to
        /// ResultMessage.
        /// </summary>
        public void UpdateResutls(string resultContent, bool isError, string ResultMessage = null)
        {
            // A null ResultMessage becomes empty, but resultContent must not be null because
            // Replace is called on it.
            ResultMessage = ResultMessage == null ? string.Empty : ResultMessage;
            //if has ' in the filed
            resultContent = resultContent.Replace("'", "@@");
            string qrUpdateStatus = string.Empty;
            if (!isError)
            {
                qrUpdateStatus = string.Format("update AMS_ASINTEGRATIONSTATUS set ResultMessage ='{0}'  where WFMMIniorId='{1}' and ApplicationId ='{2}'and ASIntRefId='{3}' and ASFunction='{4}'",
                   resultContent, SqlText(TemplateStep.WFMinorItemID), SqlText(ApplicationItem.AppID), SqlText(UploadPackage.ASIntRefId), ApiMethod.MethodId);

            }
            else
            {
                string strResultMessage = ResultMessage.Replace("'", "@@");
                qrUpdateStatus = string.Format("update AMS_ASINTEGRATIONSTATUS set ErrorText ='{0}' ,  ResultMessage ='{4}' where   ApplicationId ='{2}' and ASIntRefId='{3}' and ASFunction='{5}'",
                    resultContent, SqlText(TemplateStep.WFMinorItemID), SqlText(ApplicationItem.AppID), SqlText(UploadPackage.ASIntRefId), strResultMessage, ApiMethod.MethodId);
            }
            SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, qrUpdateStatus);

        }
        /// <summary>
        /// Copies identifiers from the current application item and template step; PhaseID and
        /// StepID both receive WFMinorItemID.
        /// </summary>
        internal ASIntegrationResults FillResultObject(ASIntegrationResults ASexecResults)
        {
            ASexecResults.ApplicationId = ApplicationItem.AppID;
            ASexecResults.ApplicationItemID = ApplicationItem.AppItemID;
            ASexecResults.ASMethodId = TemplateStep.Details.SelectedApiMethodId;
            ASexecResults.PhaseID = TemplateStep.WFMinorItemID;
            ASexecResults.StepID = TemplateStep.WFMinorItemID;
            return ASexecResults;
        }

        /// <summary>
        /// If any row for the application has PKGRowID_ -1, every row for that application is set
        /// to packageRowID. Otherwise the first existing registration is copied into a new row that
        /// carries packageRowID. When the application has no rows at all, the INSERT ... SELECT
        /// adds nothing.
        /// </summary>
        internal void RegisterApplicationInAs(int packageRowID)
        {
            string registrationInfo = string.Format("select count(*) from asAMSAppRegistrations where AMSAppGUID='{0}' and PKGRowID_ =-1", SqlText(ApplicationItem.AppID));
            // The cast to int relies on COUNT(*) coming back as a SQL int.
            int recCount = (int)SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, registrationInfo);
            if (recCount > 0)
            {
                registrationInfo = string.Format("Update asAMSAppRegistrations set PKGRowID_={0} where AMSAppGUID='{1}'", packageRowID, SqlText(ApplicationItem.AppID));
                SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, registrationInfo);
                return;
            }
            registrationInfo = string.Format("INSERT INTO [asAMSAppRegistrations]([AMSAppGUID],[AMSAppName],[AMSAppVersion],[AMSAppOtherDetails],[DateRegistered],[PkgRowID_]) " +
             " SELECT top 1[AMSAppGUID],[AMSAppName],[AMSAppVersion],[AMSAppOtherDetails],[DateRegistered],{0} from asAMSAppRegistrations where AMSAppGUID = '{1}'", packageRowID, SqlText(ApplicationItem.AppID));
            SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, registrationInfo);


        }

        /// <summary>
        /// Inserts or updates the AMS_ASINTEGRATIONSTATUS row for this application, function and
        /// reference id. The existence check matches on ApplicationId, ASFunction and ASIntRefId
        /// only.
        /// </summary>
        public void UpdatePackageStatus(int packageRowID, int PackageStatus, int asFunction)
        {
            //first see whether Process is already there the update 
            string ASRefId, StrCheckRow, MultivalueRefId;
            Guid id = Guid.Empty;
            ASRefId = id.ToString();
            // When UploadPackage is null, ASRefId stays as Guid.Empty text, and rows are matched
            // and inserted under that value.
            if (UploadPackage != null)
            {
                ASRefId = UploadPackage.ASIntRefId;
            }
            StrCheckRow = string.Format("select COUNT(*) from AMS_ASINTEGRATIONSTATUS where  ApplicationId ='{1}' and ASFunction={2} and ASIntRefId ='{4}' ", SqlText(TemplateStep.WFMinorItemID), SqlText(ApplicationItem.AppID), asFunction, SqlText(TemplateStep.WFMinorItemID), SqlText(ASRefId));
            int Rowcount = (int)SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, StrCheckRow);
            MultivalueRefId =string.Empty;
            // For function 6, the ParamRefId of the first parameter whose DataType is
            // ProcessCategory is kept. It is written to Distributeconid on insert, but the update
            // query below does not write it.
            if (asFunction == 6)
            {
                var ProCategoryResult = ParametersList.Where(pr => (pr.DataType.Equals((int)ASDataTypes.ProcessCategory))).FirstOrDefault();
                if (ProCategoryResult != null)
                {
                    MultivalueRefId = ProCategoryResult.ParamRefId;
                }
            }
            if (Rowcount > 0)
            {
                string qrUpdateStatus = string.Empty;
                // Function 1 updates both PackageRowID and PackageStatus, and it also requires the
                // row's Processid to match this.ProcessID.
                if (asFunction == 1)
                {
                    qrUpdateStatus = string.Format("update AMS_ASINTEGRATIONSTATUS set PackageRowID ='{0}' ,PackageStatus='{1}' where WFMMIniorId='{2}' and ApplicationId ='{3}' and ASFunction={4} and WFMMIniorId = '{5}' and Processid='{6}' and ASIntRefId ='{7}'",
                        packageRowID, PackageStatus, SqlText(TemplateStep.WFMinorItemID), SqlText(ApplicationItem.AppID), asFunction, SqlText(TemplateStep.WFMinorItemID), SqlText(this.ProcessID), SqlText(ASRefId));
                    SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, qrUpdateStatus);
                    return;
                    
                }
                else
                {
                    // Other functions locate the row by PackageRowID instead and change only
                    // PackageStatus.
                    qrUpdateStatus = string.Format("update AMS_ASINTEGRATIONSTATUS set  PackageStatus='{1}'  where PackageRowID='{0}' and ApplicationId ='{3}' and ASFunction={4}  and ASIntRefId ='{7}'",
                    packageRowID, PackageStatus, SqlText(TemplateStep.WFMinorItemID), SqlText(ApplicationItem.AppID), asFunction, SqlText(TemplateStep.WFMinorItemID), SqlText(this.ProcessID), SqlText(ASRefId), SqlText(MultivalueRefId));
                    SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, qrUpdateStatus); 
                }
                
            
            }
            else
            {
                // A new ProcessID is generated for each insert and kept on this instance for a
                // later function-1 update.
                this.ProcessID = Guid.NewGuid().ToString();
                // With no ProcessCategory id, Distributeconid is stored as Guid.Empty text.
                MultivalueRefId = MultivalueRefId == string.Empty ? Guid.Empty.ToString() : MultivalueRefId;
                ASIntegrationLogger.Instance.LogInfo(string.Format(" Thread process Id {0}", ProcessID));
                string qrInsertStatus = string.Format("INSERT INTO [dbo].[AMS_ASINTEGRATIONSTATUS] " +
                    " ([ProcessID],[ApplicationId],[WFMMIniorId],[PackageStatus],[PackageRowID],[ExecMethodID],[ApplicationItemId],[ASIntRefId],ASFunction,Distributeconid)" +
                    " VALUES ('{0}','{1}','{2}',{3},{4},'{5}','{6}','{7}',{8},'{9}')", SqlText(ProcessID), SqlText(ApplicationItem.AppID), SqlText(TemplateStep.WFMinorItemID),
                    PackageStatus, packageRowID, SqlText(TemplateStep.Details.SelectedApiMethodId), SqlText(ApplicationItem.AppItemID), SqlText(ASRefId), asFunction, SqlText(MultivalueRefId));
                SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, qrInsertStatus);
            }
        }
        /// <summary>
        /// Sets ImportStatus or PublishStatus to 3 on the reference path row for the compare-result
        /// and publish methods; any other method issues no query.
        /// </summary>
        public void UpdatePackageProcessStatus(IASIntegrator asInterface)
        {
            ASMethod methodId = (ASMethod)asInterface.ApiMethod.MethodId;
            string Query = string.Empty;
            switch (methodId)
            {
                case ASMethod.WFM_INTEGRATE_APP_COMPARE_RESULT:
                    Query = string.Format("Update AMS_ASIntegrationReferencePath set ImportStatus=3 where ASIntRefId='{0}' and ApplicationID='{1}'", SqlText(asInterface.UploadPackage.ASIntRefId),
                        SqlText(asInterface.ApplicationItem.AppID));
                    break;
                case ASMethod.WFM_INTEGRATE_APP_PUBLISH:
                    Query = string.Format("Update AMS_ASIntegrationReferencePath set PublishStatus=3 where ASIntRefId='{0}' and ApplicationID='{1}'", SqlText(asInterface.UploadPackage.ASIntRefId),
                        SqlText(asInterface.ApplicationItem.AppID));
                    break;
            }
            if (!string.IsNullOrEmpty(Query))
            {
                SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, Query);
            }
        }

        /// <summary>
        /// Only rows without a package yet (PackageRowId null or 0) are touched, so a path already
        /// linked to a package keeps its link. packageRowId is inserted unquoted and so must be
        /// numeric text.
        /// </summary>
        internal void UpdateImportStatusfor(string FilePath, string applicationId, string packageRowId)
        {
            string Query = string.Format("Update AMS_ASIntegrationReferencePath set PackageRowId={0},ImportStatus={1} where UploadPath='{2}' and ApplicationID ='{3}' and (PackageRowId is  null or PackageRowId = 0)",
                    packageRowId, (int)AsImportStatus.ImportCompleted, SqlText(FilePath), SqlText(applicationId));
                SQLDbAccess.ExecuteScalar(System.Data.CommandType.Text, Query);
        }

        /// <summary>
        /// When IsClosedReceipt is false nothing is sent. Otherwise a Patch request, which
        /// ExecuteApi sends as an HTTP PUT, releases the receipt, and its result is ignored.
        /// </summary>
        internal void ReleaseAsReceiept(string receiept)
        {
            if (IsClosedReceipt)
            {
                string releaseUrl = string.Format("message/transactions/{0}/release", receiept);
                RequestExecutor.ExecuteApi(releaseUrl, ASRequestType.Patch);


            }
        }


        public abstract void ProcessRequest();
        /// <summary>
        /// Overrides call this first so the polling timeout counts from the start of the step.
        /// </summary>
        public virtual void PreProcess()
        {
            StartTime = DateTime.Now;
        }
        public virtual void PostProcess()
        {

        }
        public abstract ASResponseResults EecuteApiResults();
    }

    /// <summary>
    /// Sends one API call that returns a receipt, polls that receipt until it settles, then records
    /// the package id and status.
    /// </summary>
    public class RequestwithPoling : ASBaseIntegrator
    {
        public override ASResponseResults EecuteApiResults()
        {
            throw new System.NotSupportedException();
        }

        public override void PreProcess()
        {
            base.PreProcess();
            // Puts the upload package's row id into the first parameter flagged
            // MultivalueReference. This throws unless at least one such parameter exists and
            // UploadPackage is set.
            var contentValue = ParametersList.Where(m => m.MultivalueReference);
            contentValue.FirstOrDefault().ParameterValue = this.UploadPackage.PackageRowID;
            // The executor reads ApiParameters when ExecuteApi builds the URL, so this assignment
            // must come before ProcessRequest.
            RequestExecutor.ApiParameters  = ParametersList;
        }
        public override void PostProcess()
        {
            base.PostProcess();
        }
        public override void ProcessRequest()
        {
            ASIntegrationResults ASexecResults = new ASIntegrationResults();
            ASexecResults = FillResultObject(ASexecResults);
            string packageId = string.Empty;
            ASResponseResults asResult = null;
            string receiptId = string.Empty;
            int packageRowId = 0;
            // The receipt id is read from the ReceiptID node of the XML response; if the call
            // failed or the node is missing, the id is empty and PollForStatus returns null.
            ASResponseResults results = RequestExecutor.ExecuteApi();
            receiptId = GetReceieptId(results.ResultContent);
            int methodId = (int)ApiMethod.MethodId;
            int asresult = 0;
            asResult = PollForStatus(receiptId, out asresult);
            ASexecResults.ExecResults = asResult;
            if (!asResult.IssError)
            {
                string path = @"//response/data/data/Receipt/PackageID";
                packageId = ReadNoedeValue(asResult.ResultContent, path);
                // TryParse leaves packageRowId at 0 on failure; the int.Parse below runs only for
                // a non-empty id.
                int.TryParse(packageId, out packageRowId);
                UpdateResutls(asResult.ResultContent, false);
                if (!string.IsNullOrEmpty(packageId))
                {
                    packageRowId = int.Parse(packageId);
                    ASexecResults.PackageRowId = packageRowId;
                    UploadPackage.PackageRowID = packageRowId.ToString();
                    // Status carries the final polled state cast to AsStepStatus, for example 3 or
                    // 4.
                    ASexecResults.Status = (AsStepStatus)asresult;
                    // The status row is recorded as Success, and ProcessID is then reset, so a
                    // later insert generates a fresh id.
                    UpdatePackageStatus(packageRowId, (int)AsStepStatus.Success, methodId);
                    Guid guidid = Guid.Empty;
                    this.ProcessID = guidid.ToString();

                }

            }
            else
            {
                // On failure, ErrorText goes into the ErrorText column and the response content
                // goes into ResultMessage.
                UpdateResutls(asResult.ErrorText, true, asResult.ResultContent);
            }
        }
    }

    /// <summary>
    /// Sends a single request without polling; EecuteApiResults hands the caller the raw
    /// ASResponseResults.
    /// </summary>
    public class ExecuteRequest : ASBaseIntegrator
    {
        public override ASResponseResults EecuteApiResults()
        {
            ASResponseResults results = RequestExecutor.ExecuteApi();
            return results;
        }


        public override void PreProcess()
        {
            base.PreProcess();
            RequestExecutor.ApiParameters = ParametersList;


        }
        public override void PostProcess()
        {
            base.PostProcess();
        }
        public override void ProcessRequest()
        {
            throw new NotSupportedException();
        }
    }
}
