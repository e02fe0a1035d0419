/*
 * Runs one automation-service step for an application through an injected IASIntegrator and
 * records the outcome in SQL tables, using query text built with string.Format. RunIntegration is
 * the entry point. Methods that don't poll run PreProcess, EecuteApiResults and PostProcess
 * inline. Polled methods (RunTest, PublishPackage, ImportPackage) select pending packages, mark
 * them as processing and hand them to a new thread, which runs the communicator once per package.
 * The calling thread and that worker thread share the PackageReference property and the single
 * Communicator instance. Each call returns an ASIntegrationResults whose Status tells whether the
 * step finished or still needs polling; polled methods also get a per-package progress snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WFM.Data;
using System.Data;
using WFM.Data.ViewModels;
using System.Xml;
using System.Threading;
namespace WFM.DataService
{    
    /// <summary>
    /// Holds one IASIntegrator for its whole life, and every query reads the application, step and
    /// method ids from it. The worker thread started by ExecuteProcessWithPoling keeps reading and
    /// writing this same object after RunIntegration has returned.
    /// </summary>
    public class ProcessASRequest
    {
         /// <summary>
         /// Set once in the constructor. The worker loop writes UploadPackage into it before each
         /// package run, and the failure path in RunPooldProcess casts it to ASBaseIntegrator.
         /// </summary>
         IASIntegrator Communicator;
       
         public ProcessASRequest(IASIntegrator communicator) 
        {
            Communicator = communicator;
        }

         /// <summary>
         /// Prepares a value for a single-quoted SQL literal by doubling each single quote, so it's
         /// becomes it''s. Null becomes an empty string, which gives '' in the query.
         /// </summary>
         private static string SqlText(object value)
         {
             return value == null ? string.Empty : value.ToString().Replace("'", "''");
         }

         /// <summary>
         /// Copies the application, step and method ids into a fresh result, then branches on
         /// NeedToPoll. A value of 1 goes to ExecuteProcessWithPoling and 0 runs the call inline;
         /// any other value skips execution, so the result carries only ids and its default Status.
         /// timeOut is stored in Communicator.LapsTime before either branch runs and is 30 when no
         /// argument is given. After execution, GetTestResults and GetApplicationID results are
         /// written back to the database.
         /// </summary>
         public ASIntegrationResults RunIntegration(int timeOut = 30)
         {
             string resultmessage = string.Format("Request initiated for application Id - {0}",Communicator.ApplicationItem.AppID);
             ASIntegrationLogger.Instance.LogInfo(resultmessage);
             ASIntegrationResults execresults = new ASIntegrationResults();
             execresults.ApplicationId = Communicator.ApplicationItem.AppID;
             execresults.ApplicationItemID =Communicator.ApplicationItem.AppItemID;

             execresults.ASMethodId = Communicator.TemplateStep.Details.SelectedApiMethodId;
             execresults.PhaseID = Communicator.TemplateStep.WFMajorItemID;
             execresults.StepID = Communicator.TemplateStep.WFMinorItemID;
             execresults.MethodId = Communicator.ApiMethod.MethodId;
             Communicator.LapsTime = timeOut;
             if (Communicator.ApiMethod.NeedToPoll == 1)
             {
                 resultmessage = string.Format( "Initiating Polled request for the Application {0}", Communicator.ApplicationItem.AppID);
                 ASIntegrationLogger.Instance.LogInfo(resultmessage);
                 execresults = ExecuteProcessWithPoling(execresults);
             }
             else if (Communicator.ApiMethod.NeedToPoll == 0)
             {
                 string packageId = null;
                 // When any parameter is a multivalue reference, the call needs a package id: the
                 // first id from GetPackageIds goes into the first such parameter. If
                 // GetPackageIds yields nothing, the inline call is skipped and Status keeps its
                 // default.
                 if (Communicator.ParametersList.Where(m => m.MultivalueReference).Any())
                 {
                     if (Communicator.GetPackageIds().FirstOrDefault() != null)
                     {
                         packageId = Communicator.GetPackageIds().FirstOrDefault().PackageRowID;
                         Communicator.ParametersList.Where(m => m.MultivalueReference).FirstOrDefault().ParameterValue = packageId;
                         Communicator.PreProcess();
                         // Clears any earlier package test results before the new GetTestResults
                         // call fills ExecResults.
                         if (Communicator.ApiMethod.MethodId == (int)WFMEnums.ASMethod.GetTestResults)
                             execresults.PackageTestResults = null;
                         execresults.ExecResults = Communicator.EecuteApiResults();
                         Communicator.PostProcess();
                         // MethodId is read again after PostProcess, so a change the communicator
                         // makes to ApiMethod during the call shows up in the result.
                         execresults.MethodId = Communicator.ApiMethod.MethodId;
                         execresults.Status = WFMEnums.AsStepStatus.Success;
                     }
                 }
                 else
                 {
                     // With no multivalue parameter the three communicator stages run in order
                     // with no package id. Nothing here catches their exceptions, so any exception
                     // propagates out of RunIntegration.
                     Communicator.PreProcess();
                     execresults.ExecResults = Communicator.EecuteApiResults();
                     Communicator.PostProcess();
                     execresults.MethodId = Communicator.ApiMethod.MethodId;
                     execresults.Status = WFMEnums.AsStepStatus.Success;
                 }
             }

             string xPath ;
             // Write-back is keyed on the method id rather than on the branch taken above.
             switch ((WFMEnums.ASMethod)Communicator.ApiMethod.MethodId)
             {
                 case WFMEnums.ASMethod.GetTestResults:
                     AddUpdateTestResults(execresults);
                     break;
                 case WFMEnums.ASMethod.GetApplicationID:
                     // For GetApplicationID, the text of the first response/data element in the
                     // XML result is stored as the step's ApplicationID data item. A null
                     // ExecResults, as when no package id was found, skips the write.
                     xPath = "//response/data";
                     if (execresults.ExecResults != null)
                         UpdateDataElement(execresults.ExecResults.ResultContent, Communicator.TemplateStep.WFMinorItemID, "ApplicationID", Communicator.ApplicationItem.AppID, xPath);
                     break;
                 default:
                     break;
             }
             return execresults;

         }

         /// <summary>
         /// Stores a GetTestResults response against the package named by the first parameter's
         /// value. It looks for a status row for this application and package with PackageStatus 0.
         /// If none exists it inserts one with a new ProcessID GUID and the result's Status as
         /// PackageStatus; otherwise it overwrites that row's message, step and method. Nothing is
         /// written when ExecResults is null.
         /// </summary>
         private void AddUpdateTestResults(ASIntegrationResults execresults)
         {
             if (execresults.ExecResults != null)
             {
                 // Commas in the content become spaces before storing, so pass,fail is saved as
                 // pass fail. The change is made on the result object itself, so the caller sees
                 // it too.
                 execresults.ExecResults.ResultContent = execresults.ExecResults.ResultContent.Replace(",", " ");
                 // The package id is taken by position from the first entry of ParametersList, not
                 // looked up by name or type.
                 string pacjageId = Communicator.ParametersList.FirstOrDefault().ParameterValue;
                 string testresultsquery = string.Format("select * from AMS_AsIntegrationStatus where ApplicationId ='{0}' and PackageRowID='{1}' and PackageStatus=0", SqlText(Communicator.ApplicationItem.AppID), SqlText(pacjageId));
                 ASUploadPackage testresult = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), testresultsquery).FirstOrDefault();
                 if (testresult == null)
                 {
                     
                     string newinsertquery = "INSERT INTO [dbo].[AMS_ASINTEGRATIONSTATUS]  ([ApplicationId],[WFMMIniorId],[PackageStatus],[PackageRowID],[ExecMethodID],[ApplicationItemId],[ASIntRefId],[ResultMessage],ProcessID) VALUES ('{0}','{1}',{2},'{3}','{4}','{5}','{6}','{7}','{8}')";

                     string finalinsert = string.Format(newinsertquery, SqlText(Communicator.ApplicationItem.AppID), SqlText(Communicator.TemplateStep.WFMinorItemID),(int) execresults.Status, SqlText(pacjageId), SqlText(Communicator.TemplateStep.Details.SelectedApiMethodId), SqlText(Communicator.ApplicationItem.AppItemID), Guid.Empty.ToString(), SqlText(execresults.ExecResults.ResultContent), Guid.NewGuid().ToString());
                     SQLDbAccess.ExecuteScalar(CommandType.Text, finalinsert);
                 }
                 else {
                     string updatequery = string.Format("update AMS_AsIntegrationStatus set ResultMessage ='{0}',WFMMIniorId='{1}',ExecMethodID='{2}' where ApplicationId='{3}' and PackageStatus=0 and PackageRowID='{4}'", SqlText(execresults.ExecResults.ResultContent), SqlText(Communicator.TemplateStep.WFMinorItemID), SqlText(Communicator.TemplateStep.Details.SelectedApiMethodId), SqlText(Communicator.ApplicationItem.AppID), SqlText(pacjageId));
                     SQLDbAccess.ExecuteScalar(CommandType.Text, updatequery);
                 }
             }

         }
        
        /// <summary>
        /// Pending packages for the current polled run. ExecuteProcessWithPoling assigns it and
        /// RunPooldProcess iterates it on the worker thread. GetPackageIdsForPublish declares a
        /// local of the same name, so its own assignments do not touch this property.
        /// </summary>
        private IEnumerable<ASUploadPackage> PackageReference { get; set; }
        /// <summary>
        /// Builds the progress snapshot returned with polled results. It takes every reference-path
        /// row for the application, left-joined to its status rows for the same function and
        /// ordered by PackageRowId. ProcessStatus comes from ImportStatus, PublishStatus or the
        /// status row's PackageStatus, depending on the method. Any other method type returns null,
        /// which ExecuteProcessWithPoling treats as no snapshot.
        /// </summary>
        private IEnumerable<ASUploadPackage> GetASProgressStatus(string applicatinId, int methodType)
        {
            string query = string.Empty;
            IList<ASUploadPackage> results = null;
            if (methodType == (int)WFMEnums.ASMethod.ImportPackage)
            {
                query = string.Format(@"SELECT     AMS_ASIntegrationReferencePath.ASIntRefId, AMS_ASIntegrationReferencePath.ApplicationID
                                      , AMS_ASIntegrationReferencePath.ApplicationItemID,  AMS_ASIntegrationReferencePath.UploadPath, AMS_ASIntegrationReferencePath.Reftype,
                                      AMS_ASIntegrationReferencePath.PackageRowId,  AMS_ASIntegrationReferencePath.ImportStatus AS ProcessStatus, AMS_AsIntegrationStatus.ErrorText 
                         FROM  AMS_ASIntegrationReferencePath LEFT OUTER JOIN     AMS_AsIntegrationStatus ON AMS_ASIntegrationReferencePath.ASIntRefId = AMS_AsIntegrationStatus.ASIntRefId
                         AND  AMS_ASIntegrationReferencePath.ApplicationID = AMS_AsIntegrationStatus.ApplicationId
                         and AMS_AsIntegrationStatus.ASFunction = {0}
WHERE(AMS_ASIntegrationReferencePath.ApplicationID = '{1}')    ORDER BY AMS_ASIntegrationReferencePath.PackageRowId", (int)WFMEnums.ASMethod.ImportPackage, SqlText(applicatinId));
                results = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), query);
            }
            else if (methodType == (int)WFMEnums.ASMethod.PublishPackage)
            {
                // The DDLPackageType parameter must be present here: if it is missing,
                // packageTypeValue is null and reading ParamRefId in the format call throws.
                AsApiParameters packageTypeValue = Communicator.ParametersList.Where(pm => pm.DataType == (int)WFMEnums.ASDataType.DDLPackageType).FirstOrDefault();
                // PublishTo uses the publish record's distribution name and falls back to the
                // DataText of the application item whose id equals the distribution connection id.
                query = string.Format(@"SELECT     AMS_ASIntegrationReferencePath.ASIntRefId, AMS_ASIntegrationReferencePath.ApplicationID
                                      , AMS_ASIntegrationReferencePath.ApplicationItemID,  AMS_ASIntegrationReferencePath.UploadPath, AMS_ASIntegrationReferencePath.Reftype,
                                        AMS_ASIntegrationReferencePath.PackageRowId,  AMS_ASIntegrationReferencePath.PublishStatus AS ProcessStatus, 
                                       AMS_AsIntegrationStatus.ErrorText,
                        CASE WHEN pb.DistributioName is null then ai.DataText 
                                      else pb.DistributioName 
                                      end PublishTo 

                         FROM  AMS_ASIntegrationReferencePath LEFT OUTER JOIN     AMS_AsIntegrationStatus ON AMS_ASIntegrationReferencePath.ASIntRefId = AMS_AsIntegrationStatus.ASIntRefId
                         AND  AMS_ASIntegrationReferencePath.ApplicationID = AMS_AsIntegrationStatus.ApplicationId and AMS_AsIntegrationStatus.ASFunction = {0} and
AMS_AsIntegrationStatus.PackageRowID =AMS_ASIntegrationReferencePath.PackageRowId and AMS_ASIntegrationReferencePath.Distributeconid = AMS_AsIntegrationStatus.Distributeconid

left join AMS_PackagePublish pb on pb.ApplicationId = AMS_ASIntegrationReferencePath.ApplicationID
and AMS_ASIntegrationReferencePath.PackageRowId= pb.PackageId  and pb.PublishId=AMS_ASIntegrationReferencePath.Distributeconid     
left join AMS_ApplicationItem ai on ai.ApplicationID = AMS_ASIntegrationReferencePath.ApplicationID 
and AMS_ASIntegrationReferencePath.Distributeconid = ai.ApplicationItemID
WHERE AMS_ASIntegrationReferencePath.ApplicationID = '{1}'    ORDER BY AMS_ASIntegrationReferencePath.PackageRowId"
, (int)WFMEnums.ASMethod.PublishPackage, SqlText(applicatinId), packageTypeValue.ParamRefId, packageTypeValue.ParameterValue);
                results = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), query);
            }
            else if (methodType == (int)WFMEnums.ASMethod.RunTest)
            {
                // RunTest joins only status rows with ASFunction 2, and its ProcessStatus comes
                // from that status row, so a package without such a row reports no status.
                query = string.Format("SELECT     AMS_ASIntegrationReferencePath.ASIntRefId, AMS_ASIntegrationReferencePath.ApplicationID " +
                                      ", AMS_ASIntegrationReferencePath.ApplicationItemID,  AMS_ASIntegrationReferencePath.UploadPath, AMS_ASIntegrationReferencePath.Reftype," +
                                     "AMS_ASIntegrationReferencePath.PackageRowId,  AMS_AsIntegrationStatus.PackageStatus AS ProcessStatus, AMS_AsIntegrationStatus.ErrorText" +
                                     " FROM  AMS_ASIntegrationReferencePath LEFT OUTER JOIN    AMS_AsIntegrationStatus ON AMS_ASIntegrationReferencePath.ASIntRefId = AMS_AsIntegrationStatus.ASIntRefId" +
                                     " AND  AMS_ASIntegrationReferencePath.ApplicationID = AMS_AsIntegrationStatus.ApplicationId and AMS_AsIntegrationStatus.ASFunction = 2 " +
                                     " WHERE(AMS_ASIntegrationReferencePath.ApplicationID = '{0}')    ORDER BY AMS_ASIntegrationReferencePath.PackageRowId", SqlText(applicatinId));
                results = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), query);
            }

            return results;
        }


        /// <summary>
        /// Picks the application's reference rows whose PackageRowId has no ASFunction 2 status
        /// row, returning only ASIntRefId and PackageRowID.
        /// </summary>
        private IEnumerable<ASUploadPackage> GetPackageIdsForRunTest()
        {
            string gery = string.Format("SELECT ASIntRefId,PackageRowID from ams_asIntegrationReferencePath WHERE ApplicationId ='{0}' and PackageRowId not in (" +
                                  " SELECT   AMS_ASIntegrationReferencePath.PackageRowId   FROM  AMS_ASIntegrationReferencePath " +
                                  "INNER JOIN AMS_AsIntegrationStatus ON AMS_ASIntegrationReferencePath.ASIntRefId = AMS_AsIntegrationStatus.ASIntRefId" +
                                 " AND  AMS_ASIntegrationReferencePath.ApplicationID = AMS_AsIntegrationStatus.ApplicationId and AMS_AsIntegrationStatus.ASFunction = 2 " +
                                 " WHERE(AMS_ASIntegrationReferencePath.ApplicationID = '{0}'))", SqlText(Communicator.ApplicationItem.AppID));
            return SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), gery);
        }

        /// <summary>
        /// Prepares publish work and returns the packages to publish. Packages come from
        /// AMS_PackagePublish when it has pending entries for the application; otherwise they come
        /// from unpublished reference rows, paired with the DDLPackageType parameter. Either way,
        /// each package gets a reference row bound to a distribution connection and a new
        /// ASFunction 6 status row. The final query returns reference rows with PublishStatus 0
        /// that have an ASFunction 6 status row with ASApplicationID 0.
        /// </summary>
        private IEnumerable<ASUploadPackage> GetPackageIdsForPublish()
        {
            string gery = string.Empty;
            IEnumerable<ASUploadPackage> PackageReference=null;
            // Pending publish records are those with no matching reference row for the same
            // package and distribution id, or whose reference row still has PublishStatus 0 or
            // null.
            gery = string.Format(@"SELECT apb.PackageId PackageRowID,apb.ApplicationID ApplicationID ,apb.PublishId Distributeconid,apb.DistributioName PublishTo 
             
  from AMS_PackagePublish apb 
  Left JOIN AMS_ASIntegrationReferencePath apt 
  on apb.Applicationid = apt.applicationid and apb.PackageId = apt.packageRowid 
  and apb.PublishId = apt.Distributeconid
  where apb.ApplicationId = '{0}' " +
                                      "and (apt.PublishStatus = 0 or apt.PublishStatus is null)", SqlText(Communicator.ApplicationItem.AppID));
            PackageReference = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), gery);
            string query;
            if (PackageReference != null && PackageReference.Any())
            {

                foreach (ASUploadPackage packId in PackageReference)
                {
                    // Counts the package's reference rows that already carry this distribution id
                    // or none at all. Zero means every row for the package is bound to some other
                    // distribution id, or the package has no rows.
                    query = string.Format("Select count(*) from AMS_ASIntegrationReferencePath where (Distributeconid ='{0}' or Distributeconid is null) and ApplicationID='{1}'  and PackageRowID='{2}'", SqlText(packId.Distributeconid), SqlText(packId.ApplicationID), SqlText(packId.PackageRowID));
                    object countValues = SQLDbAccess.ExecuteScalar(CommandType.Text, query);
                    int valueRecords = 0;
                    // This GUID becomes the ProcessID of the status row inserted below and, when a
                    // clone is made, also the clone's ASIntRefId.
                    string AserId = Guid.NewGuid().ToString();
                    // A scalar that doesn't parse as an integer leaves valueRecords at 0, which
                    // takes the clone path.
                    int.TryParse(countValues.ToString(), out valueRecords);
                    if (valueRecords == 0)
                    {
                        // Copies every reference row of the package under the new id and this
                        // distribution id, with an empty PublishStatus. If the package has several
                        // rows, all the copies share AserId.
                        string insertqueryNonDistConId = string.Format(@"insert into AMS_ASIntegrationReferencePath (ASIntRefId,ApplicationID,ApplicationItemID,UploadPath,Reftype,PackageRowId, ImportStatus,PublishStatus,DestinationPath, 
 SubFolder,CreateDate,Distributeconid)
select '{0}', ApplicationID, ApplicationItemID, UploadPath, Reftype, 
 PackageRowId, ImportStatus, ''PublishStatus, DestinationPath, SubFolder,CreateDate,'{1}' 
 from AMS_ASIntegrationReferencePath where ApplicationId = '{2}' and PackageRowID='{3}'", AserId,SqlText(packId.Distributeconid),SqlText(Communicator.ApplicationItem.AppID),SqlText(packId.PackageRowID));

                        SQLDbAccess.ExecuteScalar(CommandType.Text, insertqueryNonDistConId);
                    }
                    else {
                        // Otherwise binds all of the package's reference rows to this distribution
                        // id, including rows already on another one.
                        string insertqueryNonDistConId = string.Format("Update AMS_ASIntegrationReferencePath set Distributeconid ='{0}' where ApplicationID='{1}' and PackageRowID='{2}' ", SqlText(packId.Distributeconid), SqlText(packId.ApplicationID), SqlText(packId.PackageRowID));

                        SQLDbAccess.ExecuteScalar(CommandType.Text, insertqueryNonDistConId);
                    }
                    // Adds one ASFunction 6 status row for each reference row that now has this
                    // package and distribution id. Each row carries the step id, the method's
                    // WebAPIId and empty error and result text.
                    string insertquery = string.Format(@"insert into AMS_AsIntegrationStatus(ProcessID, ApplicationId, WFMMIniorId, PackageStatus, PackageRowID, 
ApplicationItemId, ErrorText, ResultMessage, 
 ASIntRefId, ASApplicationID, 
 ASFunction, CreateDate, Distributeconid,ExecMethodID) 
 select '{2}' as ProcessID, ApplicationId, '{3}' WFMMIniorId, ''PackageStatus, PackageRowID,  
 
 ApplicationItemId, '' ErrorText, ''ResultMessage, ASIntRefId ASIntRefId, '' ASApplicationID, 
 6, GetDate(), '{1}','{5}'

 from AMS_ASIntegrationReferencePath 
 where ApplicationID = '{0}'  
  and PackageRowID='{4}' and Distributeconid='{1}'", SqlText(Communicator.ApplicationItem.AppID), SqlText(packId.Distributeconid), AserId,SqlText(Communicator.TemplateStep.WFMinorItemID), SqlText(packId.PackageRowID),SqlText(Communicator.ApiMethod.WebAPIId));
                    SQLDbAccess.ExecuteScalar(CommandType.Text, insertquery);
                }
            }
            else
            {
                // Fallback when AMS_PackagePublish yields nothing; it only proceeds when some
                // reference row of the application still has PublishStatus 0.
                string packCount = string.Format("  select Count(*) from AMS_ASIntegrationReferencePath where " +
                                " ApplicationID ='{0}' and PublishStatus=0",SqlText(Communicator.ApplicationItem.AppID));
                object countValues = SQLDbAccess.ExecuteScalar(CommandType.Text, packCount);
                int packcountValues = 0;
                int.TryParse(countValues.ToString(), out packcountValues);
                if (packcountValues > 0)
                {
                    // The DDLPackageType parameter supplies the distribution id through ParamRefId
                    // and the PublishTo text through ParameterValue. It must exist once this
                    // branch is reached.
                    AsApiParameters distributeConnection = Communicator.ParametersList.Where(pm => pm.DataType == (int)WFMEnums.ASDataType.DDLPackageType).FirstOrDefault();
                    string distributionConnectioId = distributeConnection.ParamRefId;
                    if (packcountValues > 0)
                    {
                        // Unlike the count above, this selection also takes rows whose
                        // PublishStatus is null.
                        gery = string.Format(@"SELECT apt.ASIntRefId ASIntRefId, apt.PackageRowId PackageRowID,apt.ApplicationID ApplicationID ,apt.Distributeconid Distributeconid,'{1}' PublishTo 
             
  from   AMS_ASIntegrationReferencePath apt 
  where apt.ApplicationId = '{0}'  " +
 "and (apt.PublishStatus = 0 or apt.PublishStatus is null)", SqlText(Communicator.ApplicationItem.AppID), SqlText(distributeConnection.ParameterValue));
                        PackageReference = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), gery);

                        foreach (ASUploadPackage pck in PackageReference)
                        {

                            string newId = Guid.NewGuid().ToString();
                            // Checks whether the package still has a reference row with no
                            // distribution id. If it has none, the package is cloned under the
                            // parameter's id; otherwise the row selected above, matched by its
                            // ASIntRefId, is given that id.
                            string lookquery = string.Format("Select count(*) from AMS_ASIntegrationReferencePath where Distributeconid is null " +
                                                   " and ApplicationID='{1}'  and PackageRowID='{2}'", SqlText(distributionConnectioId), SqlText(pck.ApplicationID), SqlText(pck.PackageRowID));
                            object lookcount = SQLDbAccess.ExecuteScalar(CommandType.Text, lookquery);
                            int lookcountvalues = 0;
                            int.TryParse(lookcount.ToString(), out lookcountvalues);

                            if (lookcountvalues == 0)
                            {
                                string insertqueryNonDistConId = string.Format(@"insert into AMS_ASIntegrationReferencePath (ASIntRefId,ApplicationID,ApplicationItemID,UploadPath,Reftype,PackageRowId, ImportStatus,PublishStatus,DestinationPath, 
 SubFolder,CreateDate,Distributeconid)
select '{0}', ApplicationID, ApplicationItemID, UploadPath, Reftype, 
 PackageRowId, ImportStatus, ''PublishStatus, DestinationPath, SubFolder,CreateDate,'{1}' 
 from AMS_ASIntegrationReferencePath where ApplicationId = '{2}' and PackageRowID='{3}'", newId, SqlText(distributionConnectioId), SqlText(Communicator.ApplicationItem.AppID), SqlText(pck.PackageRowID));

                                SQLDbAccess.ExecuteScalar(CommandType.Text, insertqueryNonDistConId);
                            }
                            else {
                                string insertqueryNonDistConId = string.Format("Update AMS_ASIntegrationReferencePath set Distributeconid ='{0}' where ApplicationID='{1}' and PackageRowID='{2}' and ASIntRefId= '{3}' ",
                                    SqlText(distributionConnectioId), SqlText(pck.ApplicationID), SqlText(pck.PackageRowID),SqlText(pck.ASIntRefId));

                                SQLDbAccess.ExecuteScalar(CommandType.Text, insertqueryNonDistConId);
                            }

                            // Status rows on this path are written with explicit values:
                            // PackageStatus 0, ASApplicationID 0 and ASFunction 6. They use the
                            // selected package's ASIntRefId rather than the clone's.
                            string insertquery = @"insert into AMS_AsIntegrationStatus(ProcessID, ApplicationId, WFMMIniorId, PackageStatus, PackageRowID,ExecMethodID, 
ApplicationItemId, ASIntRefId,  
 ASFunction, CreateDate, Distributeconid,ASApplicationID) 
  Values('{0}','{1}','{2}',0,'{3}' ,'{4}','{4}','{5}',6,GetDate(),'{6}',0)";
                            string insertCompletequery = string.Format(insertquery, newId, SqlText(Communicator.ApplicationItem.AppID), SqlText(Communicator.TemplateStep.WFMinorItemID), SqlText(pck.PackageRowID), Guid.Empty.ToString(), SqlText(pck.ASIntRefId), SqlText(distributionConnectioId));
                            SQLDbAccess.ExecuteScalar(CommandType.Text, insertCompletequery);
                        }
                    }
                }
            }
            // The returned set is re-read from the database rather than taken from the loops
            // above. It therefore also includes packages prepared on earlier calls that are still
            // unpublished and whose ASFunction 6 status row has ASApplicationID 0. A package with
            // several matching status rows appears once per row.
            string checkQuery = string.Format(@"SELECT  apt.ASIntRefId ASIntRefId,apt.ApplicationID ApplicationID,apt.UploadPath UploadPath,apt.PackageRowId PackageRowID,
                                                                    apt.PublishStatus PackageStatus,ast.ASApplicationID ASApplicationID 
                                                                    FROM AMS_ASIntegrationStatus  ast 
                                                                    INNER JOIN  AMS_ASIntegrationReferencePath apt 
                                                                    on apt.ApplicationId = ast.AppliCationId
                                                                    AND apt.PackageRowId = ast.PackageRowId 
                                                                    WHERE ast.ApplicationID = '{0}'
                                                                    AND ast.ASFunction = 6 
                                                                    AND apt.PublishStatus = 0 
                                                                    and ASApplicationID=0", SqlText(Communicator.ApplicationItem.AppID));
            PackageReference = SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), checkQuery);
            return PackageReference;
        }
        /// <summary>
        /// Returns the PublishId of the publish record for this application and package as text, or
        /// an empty string when the query yields a null scalar.
        /// </summary>
        public string GetDistributionConnectionId(string asRefId,string packageRowid,string applicationId) {
            string selectquery = string.Format(" select PublishId from AMS_PackagePublish where ApplicationId = '{0}'  and PackageId='{1}'", SqlText(applicationId), SqlText(packageRowid));
            object connectIdvalue= SQLDbAccess.ExecuteScalar(CommandType.Text,selectquery);
            if (connectIdvalue != null)
                return connectIdvalue.ToString();
            return string.Empty;
        }
        private void CreateorUpdtePackagePath(AsApiParameters distributeConnection) {
            string query = string.Format("select *  from AMS_ASIntegrationReferencePath where ApplicationID ='{0}'  and  Distributeconid is null", Communicator.ApplicationItem.AppID, distributeConnection.ParamRefId,Communicator.TemplateStep.WFMinorItemID);
        }
        /// <summary>
        /// Runs on the worker thread. It first marks the packages as Processing for the three
        /// polled methods. Then, for each package in turn, it sets Communicator.UploadPackage and
        /// runs PreProcess, ProcessRequest and PostProcess. The loop reads the PackageReference
        /// property, which ExecuteProcessWithPoling set to the same sequence it passed in.
        /// </summary>
        private void RunPooldProcess(IEnumerable<ASUploadPackage> packageReferences)
        {
            switch ((WFMEnums.ASMethod)Communicator.ApiMethod.MethodId)
            {
                case WFMEnums.ASMethod.ImportPackage:
                    // Only these three methods get Processing marks; for any other method the
                    // packages run without them.
                    SetProcessStatus(Communicator.ApplicationItem.AppID, WFMEnums.ASMethod.ImportPackage, (int)WFMEnums.ASProcessStatus.Processing, packageReferences);
                    break;
                case WFMEnums.ASMethod.PublishPackage:
                    SetProcessStatus(Communicator.ApplicationItem.AppID, WFMEnums.ASMethod.PublishPackage, (int)WFMEnums.ASProcessStatus.Processing, packageReferences);
                    break;
                case WFMEnums.ASMethod.RunTest:
                    SetProcessStatus(Communicator.ApplicationItem.AppID, WFMEnums.ASMethod.RunTest, (int)WFMEnums.ASProcessStatus.Processing, packageReferences);
                    break;
            }

            foreach (ASUploadPackage asRefData in PackageReference)
            {
                // Each package has its own try block, so a failure is recorded against that
                // package and the loop moves on to the next one.
                try
                {
                    string resultmessage = string.Format("Initiating process for {0} Packages to process for the Application {1}", asRefData.UploadPath, Communicator.ApplicationItem.AppID);
                    ASIntegrationLogger.Instance.LogInfo(resultmessage);
                    Communicator.UploadPackage = asRefData;
                    Communicator.PreProcess();
                    Communicator.ProcessRequest();
                    Communicator.PostProcess();
                    resultmessage = string.Format( "Completed for {0} and Process Id {1}",
                        asRefData.UploadPath, Communicator.ApplicationItem.AppID);
                    ASIntegrationLogger.Instance.LogInfo(resultmessage);
                }
                catch (Exception ex)
                {
                    ASIntegrationLogger.Instance.LogExceptions(ex);
                    // A random number tags both the stored message and the logged stack trace so
                    // the two can be matched. For example, code 12345 yields ID-12345 : followed
                    // by the exception message.
                    Random rand = new Random();
                    int generatecode = rand.Next();
                    string message = "ID-" + generatecode + " : {0}";
                    string resultmessage = string.Format(message, ex.Message);
                    string errortext = string.Format(message, ex.StackTrace);
                    ASIntegrationLogger.Instance.LogError(errortext);
                    // Failure handling needs ASBaseIntegrator members, so the communicator must be
                    // of that type; otherwise this cast throws InvalidCastException.
                    ASBaseIntegrator self = (ASBaseIntegrator)Communicator;
                    int rowId = 0;
                    // An empty PackageRowID, as in import rows selected without one, records the
                    // failure against row id 0.
                    if (!string.IsNullOrEmpty(self.UploadPackage.PackageRowID))
                        rowId = int.Parse(self.UploadPackage.PackageRowID);
                    // The failure is recorded three ways: the package status is set to Failed for
                    // the method, an error result carries the tagged message, and the package
                    // process status is updated.
                    self.UpdatePackageStatus(rowId, (int)WFMEnums.ASProcessStatus.Failed, self.ApiMethod.MethodId);
                    self.UpdateResutls("Error In transaction", true, resultmessage );
                    self.UpdatePackageProcessStatus(self);
                }
            }
        }

        /// <summary>
        /// Chooses the pending packages for the current method. If there are any, it starts a
        /// thread to process them and returns NeedsPolling at once with a progress snapshot. With
        /// nothing pending, it reports Success when the snapshot shows no package still Processing
        /// and NeedsPolling when one is. It leaves Status unchanged when there is no snapshot.
        /// </summary>
        private ASIntegrationResults ExecuteProcessWithPoling(ASIntegrationResults execresults)
        {
            WFMEnums.ASMethod currentmethod = (WFMEnums.ASMethod)Communicator.ApiMethod.MethodId;
            ASIntegrationLogger.Instance.LogInfo("Checking for available packages to process ");
            switch (currentmethod)
            {
                case WFMEnums.ASMethod.RunTest:
                    PackageReference = GetPackageIdsForRunTest();
                    break;
                case WFMEnums.ASMethod.PublishPackage:
                    PackageReference = GetPackageIdsForPublish();
                    break;
                case WFMEnums.ASMethod.ImportPackage:
                    PackageReference = GetReferencePackages(Communicator.ParametersList);
                    break;
            }

          
            // Only RunTest, PublishPackage and ImportPackage assign PackageReference; for any
            // other method, whatever an earlier call on this instance left there is used.
            if (PackageReference.Any())
            {
                string resultmessage = string.Format(@"There are {0} Packages to process for the Application {1}",
                                                        PackageReference.Count().ToString(), Communicator.ApplicationItem.AppID);
                ASIntegrationLogger.Instance.LogInfo(resultmessage);
                // The thread keeps its default settings, so it is a foreground thread and keeps
                // the process alive until all packages finish. Nothing here waits on it or keeps a
                // handle to it.
                Thread thread = new Thread(delegate ()
                {
                    RunPooldProcess(PackageReference);
                });
                ASIntegrationLogger.Instance.LogInfo("Thread Started for " + currentmethod.ToString());
                thread.Start();
               
                execresults.Status = WFMEnums.AsStepStatus.NeedsPolling;
                // This snapshot is read right after the thread starts, so it may show none, some
                // or all of the Processing marks the worker sets.
                execresults.PackageProcessStatus = GetASProgressStatus(Communicator.ApplicationItem.AppID, Communicator.ApiMethod.MethodId);

            }
            else
            {
              ASIntegrationLogger.Instance.LogInfo("No new files to process So getting the existing package status");
                execresults.PackageProcessStatus = GetASProgressStatus(Communicator.ApplicationItem.AppID, Communicator.ApiMethod.MethodId);
                if (execresults.PackageProcessStatus != null)
                {
                    // For example, a snapshot with statuses Failed and Processing keeps the step
                    // at NeedsPolling; once no entry is Processing, the step ends with Success.
                    if (!execresults.PackageProcessStatus.Where(m=>m.ProcessStatus==(int) WFMEnums.ASProcessStatus.Processing ).Any())
                    {
                        ASIntegrationLogger.Instance.LogInfo("No new files to process");
                        execresults.ExecResults = new ASResponseResults();
                        execresults.ExecResults.ResultContent = "No packages to process";
                        execresults.Status = WFMEnums.AsStepStatus.Success;
                    }
                    else
                    {
                        execresults.Status = WFMEnums.AsStepStatus.NeedsPolling;
                    }
                }
             }

            execresults.MethodId = Communicator.ApiMethod.MethodId;
       
            ASIntegrationLogger.Instance.LogInfo("Method ExecuteProcessWithPoling Completed");
            return execresults;
        }

        /// <summary>
        /// Marks each package as in progress for one method. The import and publish updates only
        /// touch rows whose status is still 0, so rows that have moved on keep their status. The
        /// import update also requires PackageRowId 0 or null, and the publish update excludes rows
        /// whose PackageRowId is null.
        /// </summary>
        private void SetProcessStatus(string applicatinID, WFMEnums.ASMethod ProcessType, int processStatus, IEnumerable<ASUploadPackage> packageReferences)
        {
            string query = string.Empty;

            foreach (ASUploadPackage asRefData in packageReferences)
            {
                if (ProcessType == WFMEnums.ASMethod.ImportPackage)
                {
                    query = string.Format("Update AMS_ASIntegrationReferencePath set ImportStatus={0} where ApplicationID='{1}' and ImportStatus=0 and ASIntRefId='{2}' and (PackageRowId = 0 or PackageRowId is null)", processStatus, SqlText(applicatinID), SqlText(asRefData.ASIntRefId));
                    SQLDbAccess.ExecuteScalar(CommandType.Text, query);
                }
                else if (ProcessType == WFMEnums.ASMethod.PublishPackage)
                {

                    query = string.Format("Update AMS_ASIntegrationReferencePath set PublishStatus={0} where ApplicationID='{1}' and PublishStatus=0  and ASIntRefId='{2}' and (PackageRowId != 0 or PackageRowId is not null)", processStatus, SqlText(applicatinID), SqlText(asRefData.ASIntRefId));
                    SQLDbAccess.ExecuteScalar(CommandType.Text, query);
                }
                else if (ProcessType == WFMEnums.ASMethod.RunTest)
                {

                    // For RunTest, the status update is handed to the integrator. It sets
                    // UploadPackage to a minimal package carrying only the row and reference ids,
                    // then updates the status when the row id parses to a non-zero number. An
                    // unparsable or zero row id skips the update. The UploadPackage written here
                    // is replaced later by the loop in RunPooldProcess.
                    ASBaseIntegrator self = (ASBaseIntegrator)Communicator;
                    ASUploadPackage package = new ASUploadPackage();
                    package.PackageRowID = asRefData.PackageRowID;
                    package.ASIntRefId = asRefData.ASIntRefId;
                    int rowId = 0;
                    self.UploadPackage = package;
                    int.TryParse(asRefData.PackageRowID, out rowId);
                    if (rowId != 0)
                        self.UpdatePackageStatus(rowId, (int)WFMEnums.ASProcessStatus.Processing, (int)WFMEnums.ASMethod.RunTest);


                }
            }
        }
        /// <summary>
        /// Builds a notification text and header for a finished package. By default the header is
        /// the Web API name and the text reads Execution of the name followed by Completed or
        /// Failed. Import and publish replace both with package-specific wording that includes
        /// UploadPackage.UploadPath; for example, a failed import of a.zip gives Package Import
        /// Failed for the file a.zip.
        /// </summary>
        private string  GetMessage(IASIntegrator asInterfaceObject, out string headerMsg,bool processstatus) {
            WFMEnums.ASMethod currentmethod = (WFMEnums.ASMethod)asInterfaceObject.ApiMethod.MethodId;
            headerMsg = asInterfaceObject.ApiMethod.WebAPIName;
            string resultmessage = "Execution of " + asInterfaceObject.ApiMethod.WebAPIName + (processstatus ? " Completed " : " Failed");
            switch (currentmethod)
            {
                case WFMEnums.ASMethod.ImportPackage:
                    if (processstatus)
                    {
                        resultmessage = string.Format(" Package Import Completed for the file {0} ", asInterfaceObject.UploadPackage.UploadPath);
                        headerMsg = "Alert- Package Import";
                    }
                    else
                    {
                        resultmessage = string.Format(" Package Import Failed for the file {0} ", asInterfaceObject.UploadPackage.UploadPath);
                        headerMsg = "Alert- Package Import failed";
                    }
                    break;
                case WFMEnums.ASMethod.PublishPackage:
                    if (processstatus)
                    {
                        resultmessage= string.Format("Package {0} Published", asInterfaceObject.UploadPackage.UploadPath);
                        headerMsg = "Alert- Package publish";
                    }
                    else
                    {
                        resultmessage = string.Format("Package {0} Failed to Publish", asInterfaceObject.UploadPackage.UploadPath);
                        headerMsg = "Alert- Package publish failed";
                    }
                    break;
            }
            return resultmessage;
        }

        /// <summary>
        /// Returns the application's reference rows that are not yet imported (ImportStatus 0) and
        /// have no package row id, carrying only ids, path and type. A MultivalueReference
        /// parameter must be present, since its value is read while formatting.
        /// </summary>
        private IEnumerable<ASUploadPackage> GetReferencePackages(IEnumerable<AsApiParameters> ParamList)
        {
            AsApiParameters ParamMethod = ParamList.Where(m => m.MultivalueReference).FirstOrDefault();


            string query = string.Format("select ASIntRefId, asPat.ApplicationID, asPat.ApplicationItemID, " +
                                                 " UploadPath, Reftype from [AMS_ASIntegrationReferencePath] asPat " +
                                                 " where asPat.ApplicationID = '{0}' and (PackageRowId=0 or PackageRowId is null) and asPat.ImportStatus=0", SqlText(Communicator.ApplicationItem.AppID), ParamMethod.ParameterValue);
            return SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), query);
        }

        /// <summary>
        /// Writes a value extracted from an XML response into the application's data. The data
        /// minor item is found by its description (Updatefor) under the data major item linked to
        /// the workflow step. If that lookup returns null nothing is written; otherwise the item's
        /// DataText is set and SubmitBool is set to 1. An empty response, or one without the node,
        /// writes an empty string.
        /// </summary>
        private void UpdateDataElement(string resultCOntent, string WFMinorItemID, string Updatefor, string AppID, string XpathForValue)
        {
            string ApplictionId = string.Empty;
            ApplictionId= ReadNoedeValue(resultCOntent, XpathForValue);
            string noQuery = string.Format("select DataMinorItemID from AMS_DataMinorItemTpl where DataMajorItemID in ( select WFDataMajorItem from AMS_WFMinorItemTpl where WFMinorItemID = '{1}')  and DataMinorItemDesc = '{0}'", SqlText(Updatefor), SqlText(WFMinorItemID));
            object value = SQLDbAccess.ExecuteScalar(CommandType.Text, noQuery);
            if (value != null)
            {
                string UpdateQuery = string.Format("UPDATE AMS_ApplicationItem SET DataText = '{0}',SubmitBool=1 WHERE ItemID = '{1}' and ApplicationID = '{2}'", SqlText(ApplictionId), SqlText(value), SqlText(AppID));
                SQLDbAccess.ExecuteScalar(CommandType.Text, UpdateQuery);
            }
        }

        /// <summary>
        /// Returns the inner text of the first node matching xPath, or an empty string for empty
        /// input or no match. For example, given
        /// &lt;response&gt;&lt;data&gt;42&lt;/data&gt;&lt;/response&gt; and //response/data it
        /// returns 42. A null XmlResolver stops the parser from fetching external DTDs or entities,
        /// and malformed XML makes LoadXml throw.
        /// </summary>
        private string ReadNoedeValue(string results, string xPath)
        {
            string nodeValue = string.Empty;
            if (!string.IsNullOrEmpty(results))
            {
                XmlDocument oDoc = new XmlDocument();
                oDoc.XmlResolver = null;
                oDoc.LoadXml(results);
               XmlNode dataNode = oDoc.SelectSingleNode(xPath);
               if (dataNode != null)
                   nodeValue = dataNode.InnerText;
            }
            return nodeValue;
        }

        /// <summary>
        /// Returns the first status row for the step and application with PackageStatus 3 or higher
        /// and no ASApplicationID, or null when none matches.
        /// </summary>
        internal ASUploadPackage GetPublishStatus(string appId, string WFMMIniorId)
        {
            string insertquery = string.Format("select PackageRowID PackageRowID,PackageStatus PackageStatus,ASApplicationID from AMS_ASINTEGRATIONSTATUS " +
                                        "where WFMMIniorId='{0}' and ApplicationId ='{1}' " +
                                        "  and PackageStatus >= 3 and ASApplicationID is null", SqlText(WFMMIniorId), SqlText(appId));
            return SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), insertquery).FirstOrDefault();
          }
        /// <summary>
        /// Like GetPublishStatus, but for status rows with PackageStatus below 3 and without the
        /// ASApplicationID filter; returns null when none matches.
        /// </summary>
        private ASUploadPackage GetImportStatus(string appId, string WFMMIniorId)
        {
            string insertquery = string.Format("select PackageRowID PackageRowID,PackageStatus PackageStatus,ASApplicationID from AMS_ASINTEGRATIONSTATUS " +
                                        "where WFMMIniorId='{0}' and ApplicationId ='{1}' " +
                                        "  and PackageStatus < 3", SqlText(WFMMIniorId), SqlText(appId));
            return SQLDbAccess.GetResults<ASUploadPackage>(typeof(ASUploadPackage), insertquery).FirstOrDefault();
        }
    }
}
