namespace WFM.DataService
{
    using DevExpress.Web;
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Mvc;
    using WFM.Data.ViewModels;

    /// <summary>
    /// Workflow Service Contract
    /// </summary>
    public interface IWorkFlowService : ILogicService
    {
        /// <summary>
        /// To return list of Workflows based on User Login role.
        /// </summary>
        /// <param name="user">WFMUser Object</param>
        /// <param name="strUserCompanyID">Company ID in String Format</param>
        /// <param name="assigned">Returns Workflows that are assigned</param>        
        /// <param name="metadataText">Metadata Text</param>
        /// <param name="issueText">Issue Text</param>
        /// <param name="isCopy">Return true, if workflow is for copying workflow</param>        
        /// <returns>Enumerable List of WFList</returns>
        IEnumerable<WFList> GetWorkFlow(WFMUser user, string strUserCompanyID, bool assigned = false, string metadataText = "", string issueText = "", bool isCopy=false);

        /// <summary>
        /// To return list of Workflows based on Status.
        /// </summary>
        /// <param name="companyId">Unique Id of company to which the workflow blongs.</param>
        /// <param name="projectId">Unique Id of project to which the workflow blongs.</param>        
        /// <param name="status">
        /// 0 = All, 1=Active, 2=Completed, 3=Canceled
        /// </param>        
        /// <returns>Enumerable List of WFList</returns>
        IEnumerable<WFList> WorkflowListByStatus(string companyId, string projectId, int status = 0);
    
        /// <summary>
        /// To Insert New Workflow from a Internal Company.
        /// </summary>
        /// <param name="wf">Workflow Model Instance</param>
        /// <param name="user">MWFMUser instance containg the session details.</param>
        /// <returns>Error Message, if any exception occurs</returns>
        string AddInternalWorkFlow(WorkFlow wf, WFMUser user);

        /// <summary>
        /// To checks if WorkFlow already exists.
        /// </summary>
        /// <param name="wfName">Workflow name</param>
        /// <param name="user">Workflow user</param>
        /// <returns>Returns true, if exists else false</returns>
        bool DoesWFNameExits(string wfName, WFMUser user);

        /// <summary>
        /// To get the Application Properties based on Application ID.
        /// </summary>
        /// <param name="applicationID">Application ID (Not to be confused with Application Property ID)</param>
        /// <param name="user">WFMUser instance containg the session details.</param>
        /// <returns>WFProperties Model instance on success, else NULL</returns>
        WFProperties GetAppProperties(string applicationID, WFMUser user);

        /// <summary>
        /// To save the Application Properties.
        /// </summary>
        /// <param name="wfProperties">WFProperties Model instance</param>
        /// <param name="user">WFMUser instance containg the session details.</param>
        /// <returns>WFProperties Model instance on success, else NULL</returns>
        WFProperties SaveAppProperties(WFProperties wfProperties, WFMUser user);

        /// <summary>
        /// To get the Phases of an Application.
        /// </summary>
        /// <param name="applicationID">Application Id</param>
        /// <param name="user">WFMUser instance containg the session details.</param>
        /// <returns>Enumerable List of WFPhases</returns>
        IEnumerable<WFPhases> GetApplicationPhases(string applicationID, WFMUser user);

        /// <summary>
        /// To get Enumerable List of Steps for a particular Application and Phase as per selection in the UI
        /// </summary>
        /// <param name="applicationID">Application ID</param>
        /// <param name="phaseID">Phase ID</param>
        /// <param name="user">WFMUser instance containg the session details.</param>
        /// <returns>Enumerable List of WFSteps</returns>
        IEnumerable<WFSteps> GetStepsForPhase(string applicationID, string phaseID, WFMUser user);

        /// <summary>
        /// To Check for Critical issues
        /// </summary>
        /// <param name="applicaionID">Application ID</param>        
        /// <param name="user">WFMUser instance containg the session details.</param>
        bool AreThereCriticalIssues(string applicaionID, WFMUser user);

        /// <summary>
        /// To Delete a Workflow
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <returns>True/False</returns>
        bool Delete(string applicationId);

        /// <summary>
        /// To Get Related Workflows
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        ///  <param name="companyId">Company ID (to reduce the lines of code written for readability)</param>
        ///  <param name="strFrom">"strFrom" to avoid code repetition in service layer</param>
        /// <returns>View model for Related Workflows</returns>
        RelatedWorkflows RelatedWorkflows(string applicationId, string companyId, string strFrom);

        /// <summary>
        /// To Add Workflows from Add Related Workflow form
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="ids">Values are comma seperated</param>
        /// ///  <param name="companyId">Company ID (to reduce the lines of code written for readability)</param>
        /// <param name="strFrom">"strFrom" to avoid code repetition in service layer</param>
        /// <returns>Response model for Related Workflows</returns>
        IEnumerable<RelatedWFList> AddRelatedWorkflows(string applicationId, string ids, string companyId, string strFrom);

        /// <summary>
        /// To Delete Workflows from Related Workflow list.
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="ids">Values are comma seperated</param>
        /// <param name="companyId">Company ID (to reduce the lines of code written for readability)</param>
        /// <param name="strFrom">"strFrom" to avoid code repetition in service layer</param>
        /// <returns>Response model for Related Workflows</returns>
        IEnumerable<RelatedWFList> DeleteRelatedWorkflows(string applicationId, string ids, string companyId, string strFrom);
        
        /// <summary>
        /// To Get Related Workflows
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        ///  <param name="companyId">Company ID (to reduce the lines of code written for readability)</param>
        ///  <param name="strFrom">"strFrom" to avoid code repetition in service layer</param>
        /// <returns>Response model for Related Workflows</returns>
        IEnumerable<RelatedWFList> GetRelatedWorkflows(string applicationId, string companyId, string strFrom);

        /// <summary>
        /// To Get Related Workflows
        /// </summary>
        /// <param name="applicationId">Application ID</param>
        /// <param name="personId">Person ID</param>
        /// <param name="companyId">Company ID (to reduce the lines of code written for readability)</param>
        /// <param name="strFrom">"strFrom" to avoid code repetition in service layer</param>
        /// <returns>Response model for Related Workflows</returns>
        IEnumerable<RelatedWFList> GetRelatedWorkflows(string applicationId, string personId, string companyId, string strFrom);
        
        /// <summary>
        /// To Get Application Items
        /// </summary>
        /// <param name="applicaionID">Application ID</param>
        ///<param name="itemID">Item ID</param>
        ///  <param name="phaseID">Phase ID</param>
        /// <param name="stepID">Step ID</param>
        /// <returns>Application Item details</returns>
        ApplicationItem GetAppItemDetails(string applicaionID, string itemID, string phaseID, string stepID);

        /// <summary>
        /// To Update Comments based on Phases
        /// </summary>
        /// <param name="comment">WFPhasesComment model</param>
        bool UpdatePhaseComments(WFPhasesComment comment);

        /// <summary>
        /// This takes only the application id and no WFMUser, so the caller passes no user or
        /// session details.
        /// </summary>
        WFDetails GetWorkFlowInfo(string appID);

        /// <summary>
        /// This returns a string, not a bool. AddInternalWorkFlow also returns a string, documented
        /// there as an error message.
        /// </summary>
        string CopyWorkFlowInfo(CopyWorkflow copyworkFlow);

        IEnumerable<WFPolicy> GetWFPolicies(string contractID);

        /// <summary>
        /// permType is a plain string, so the compiler cannot check its values. Callers must pass
        /// exactly the text the implementation compares against. usrLmt has no default, so each
        /// caller must choose it.
        /// </summary>
        bool CheckStepPermission(string applicationID, string stepID, string phaseID, string permType, WFMUser user, bool usrLmt);

        IEnumerable<DocumentList> GetApplicatinDocuments(string applicaitonId);

        /// <summary>
        /// This takes DevExpress UploadedFile objects, which ties the contract to DevExpress.Web.
        /// Results come back as string pairs rather than a single success flag.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> UpdateDocuments(UploadedFile[] files,string applicationId,bool addNewVersion);

        /// <summary>
        /// Document ids are ints here, while application ids are strings throughout this interface.
        /// </summary>
        IEnumerable<DocumentList> GetPreviousVersions(string applicaitonId, int DocumentId);

        /// <summary>
        /// The lookup uses only the int document id; no application id is passed.
        /// </summary>
        DocumentList GetDocumentById(int docId);

        /// <summary>
        /// This returns an int rather than a bool, so callers must read the value instead of
        /// testing it for true or false.
        /// </summary>
        int DeleteDocument(int docId);
               
        /// <summary>
        /// searchText is optional and defaults to null when omitted.
        /// </summary>
        IEnumerable<WFUploadFileList> GetDownLoadableFiles(string Aiipid, string searchText = null);

        /// <summary>
        /// As above, searchText defaults to null when omitted.
        /// </summary>
        IEnumerable<WFUploadFileList> GetUploadedFiles(string Appid, string searchText = null);

        /// <summary>
        /// All five string ids are required, since none has a default, and no WFMUser is passed.
        /// </summary>
        Notifications GetWorkflowNotifications(string id, string parentId, string nodeType, string applicationId, string companyId);

        bool UpdateWorkflowNotifications(string applicationId, string permissions);

        IEnumerable<WorkflowNode> GetWorkflowNavigationItems(string applicationId);

        bool InsertNotificationforUser(WorkflowObjectNotification objectNotifications);

        /// <summary>
        /// This returns nothing, so the caller gets no result for the change made by isInherit.
        /// </summary>
        void OverrideNotifications(string applicationId, bool isInherit);

        IEnumerable<SelectListItem> GetExternalEmailAddress();

        bool UpdateWorkflowChildNotifications(string applicationId, string itemId, string sourceType, string permissions);

        bool EmailNotificationInheritance(WorkflowObjectNotification notifications);

        bool RemoveSubscriberItemNotification(string applicationId, string subscriberId, string itemId, string sourceType);

        bool IsDocumentExists(string documentName, string applicationId);

        WFSteps GetStep(string stepID);

        IEnumerable<ASUploadPackage> GetUploadfilesforApplication(string ApplicatinId);

        /// <summary>
        /// DateTime is not nullable, so this signature has no null result for a step without a
        /// begin time.
        /// </summary>
        DateTime GetStepBeginDateTime(string applicationID, string stepID);

        /// <summary>
        /// The stop time comes back as a string, while the begin time above is a DateTime. Callers
        /// comparing the two must convert one of them.
        /// </summary>
        string GetSLAStopTime(string applicationID, string stepID);
        /// <summary>
        /// Unlike the two step-time calls above, this one also takes the WFMUser.
        /// </summary>
        bool IsSLAClockedStopped(string applicaionID, string stepID, WFMUser user);

        /// <summary>
        /// transformFiles is optional and defaults to null, so callers with no transform files can
        /// leave it out. The existing packages are supplied by the caller.
        /// </summary>
        void UpdatePackageUploadTable(DataItem field, IEnumerable<ASUploadPackage> existingPackages, string appId, TransfomrFileList[] transformFiles = null);

        IEnumerable<ASUploadPackage> GetExistingPackageforApplication(string applicationId);

        FilesListinUncpath GetFileListfromUNCpath(string appId);

        FilesListinUncpath GetTransformFiles(string fileNames, string appid);

        string GetAsPropertyName(string propertyId);

        /// <summary>
        /// PackageName is optional; PackageRowId is required and passed as a string.
        /// </summary>
        IEnumerable<AsPackageProperty> GetAsPackageProperty(IEnumerable<AsPackageProperty> propertyNames, string PackageRowId, string PackageName = "");

        IEnumerable<AsPackageProperty> GetASPackagePropertyValuesForstep(string stepId, string applicaitonId);

        /// <summary>
        /// Property names and values arrive as string pairs keyed to one package row.
        /// </summary>
        ASResponseResults SetASPackagePropery(IEnumerable<KeyValuePair<string, string>> propertyNameValues, string PackageRowId);
       
        /// <summary>
        /// isDataEntry has no default, so every caller must pick one of the two cases.
        /// </summary>
        IEnumerable<WFDataRequiredItems> GetRequiredDataItems(string applicationId, string stepId, bool isDataEntry);

        IEnumerable<SelectListItem> GetTargetEnvironments(string ApplicationItemId, string DataMiniorId);

        IEnumerable<SelectListItem> GetPackageFormats(string ApplicationItemId, string DataMiniorId);

        IEnumerable<SelectListItem> GetDeploymentEnvironments(string ApplicationItemId, string DataMiniorId);

        IEnumerable<ASPackageList> GetExistingPackagesFromAS();

        IEnumerable<ASPackageList> GetExistingPackagesByAppId(string applicationId);

        /// <summary>
        /// Package ids here are ints, not strings like application ids.
        /// </summary>
        IEnumerable<ASTestResults> GetASTestResultsByPackage(int packageId);

        /// <summary>
        /// Group ids are ints as well.
        /// </summary>
        ASGroupStatus GetASGroupStatus(int groupId);

        ApplicationActiveStatus GetWorkflowCurrentStep(string applicationId);

        WorkFlow GetWorkflowModel(string applicationId);

        /// <summary>
        /// This returns an int rather than a bool, so callers should not assume the result is only
        /// 0 or 1.
        /// </summary>
        int HasASUploadElements(string applicationId);

        string GetTargetFolder(string appid);
        /// <summary>
        /// The selected and existing filter keys each arrive as one string, not a list.
        /// </summary>
        IEnumerable<ASPackageList> GetSelectedPackagesFromAS(string applicationId, string selectedFilterKeys, string existingFilterKeys);

        string GetPropertyDefaultValue(string applicationId, string ApplicationItemId);

        IEnumerable<AsPackageProperty> GetAsSetPropertiesList(string applicationId);

        /// <summary>
        /// All property values arrive as a single JSON string, which the caller must serialize
        /// beforehand.
        /// </summary>
        void SavePackagePropertyValues(string packagePropertyJson, string applicationItemId);

        string GetApplicationDownloadbleFileLocation(string ApplicationId);

        /// <summary>
        /// methodId is a raw int with no enum, so its valid values are fixed only by the
        /// implementation.
        /// </summary>
        IEnumerable<ASIntegrationErrorDetails> GetASIntegrationErrorDetails(string applicationId, string ASIntRefId, int methodId);

        /// <summary>
        /// The control type is returned as a raw int with no enum.
        /// </summary>
        int GetWebserviceControlType(string dataminiorItemID);

        string GetWebserviceControlDetailUrl(string dataminiorItemID);

        bool SavestepComments(string comment, string stepId, string AdditionalEmails, string AdditionalComments, string appId, string OldComment);

        StepComments GetStepComments(string stepId, string appId);

        string GetApplicationItemIdForStep(string stepid, string appId);
        IEnumerable<WorkFlowCustomLinks> GetCompanyLinks(string companyId);

        string GetLastPhaseInworkFlow(string appId);

        string GetLastStepforPhase(string phaseId,string appid);

        /// <summary>
        /// This search is limited to the given company id.
        /// </summary>
        List<WFContact> SearchWFContacts(string CompanyId, string searchText);
        /// <summary>
        /// This takes one int id but returns a List, so callers must handle zero or several
        /// entries.
        /// </summary>
        List<WFContact> GetWFContact(int id);

        /// <summary>
        /// This returns an int, while UpdateWFContact below returns nothing.
        /// </summary>
        int AddWFContact(WFContact wfContact);

        void UpdateWFContact(WFContact wfContact);

        void UpdatePublishPackage(DataItem field, string appId);

        IEnumerable<ASUploadPackage> GetUploadedPackages(string appid);

        bool SaveTransformFile(string asrefId, string appid, string itemid, string mstpath);

        IEnumerable<TransformFile> GetTransformFilesforPackage(string asRefId);

        IEnumerable<TransformFile> GetTransformFilesforAppid(string appid);

        /// <summary>
        /// connections is a list of MVC SelectListItem objects, so a UI list type is passed into
        /// this service.
        /// </summary>
        IEnumerable<ASUploadPackage> GetPackagesToPublish(string applicationId, string applicationItemid, IEnumerable<SelectListItem> connections);
    }
}
