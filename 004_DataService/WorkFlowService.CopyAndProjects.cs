/*
 * Copies one application's workflow to a new application: its folders and uploaded files on the
 * file share, its rows in the item, issue, assignment, container and related-application tables,
 * and its AdminStudio projects and registrations. Most copy methods read shared fields.
 * m_arAppIDList holds string arrays whose element 2 is used as the source application id and
 * element 0 as the new id. m_NewAppId, m_bCopyWF, m_bLinkApp and m_bServicer steer the
 * single-target and optional steps. Project creation runs as a chain: ASCreateProject builds an
 * XML description, CreateProject parses it through GetNewProjectDetails (which pulls template data
 * from GetWorkflowDetails), and AddProject writes the project, its tasks and its link row.
 * ClearAdminStudioProjectAssociations works on the new application's item rows, so it only has an
 * effect after CopyApplicationData has inserted them.
 */
using System;
using System.IO;
using WFM.Data.ViewModels;
using System.Xml;
using System.Data;
using AdminStudio.Web.FileShare;
using System.Data.Common;
using AdminStudio.Data;
using AMSBusinessLayer;
using AdminStudio.Data.RelationalObjects;

namespace WFM.DataService
{
    public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
    {
        /// <summary>
        /// Copies the whole folder of each application in m_arAppIDList. Element 5 with element 2
        /// gives the source folder, and element 4 with element 0 gives the destination, both
        /// resolved through FileShareHelper for the current servicer and customer companies.
        /// </summary>
        private void CopyAllFiles()
        {
            int i;
            for (i = 0; i < m_arAppIDList.Count; i++)
            {
                string sSrcAppPath;
                string sDestAppPath;
                sSrcAppPath = FileShareHelper.GetAppFolderPath(m_ServicerCompany, m_CustomerCompany, ((string[])m_arAppIDList[i])[5], Convert.ToString(((string[])m_arAppIDList[i])[2]));
                sDestAppPath = FileShareHelper.GetAppFolderPath(m_ServicerCompany, m_CustomerCompany, ((string[])m_arAppIDList[i])[4], Convert.ToString(((string[])m_arAppIDList[i])[0]));
                // A missing source folder makes GetDirectories in CopyDirectory throw
                // DirectoryNotFoundException, which leaves this method and skips the remaining
                // entries.
                var directorySource = new System.IO.DirectoryInfo(sSrcAppPath);
                var directoryTarget = new System.IO.DirectoryInfo(sDestAppPath);
                CopyDirectory(directorySource, directoryTarget);
            }
        }

        /// <summary>
        /// Copies only the source application's uploaded files whose owning item has DataWFType 1,
        /// rather than whole folders. Unlike CopyAllFiles it has one target: element 4 of the first
        /// m_arAppIDList entry together with m_NewAppId. Each file goes into the subfolder that its
        /// FileType selects.
        /// </summary>
        private void CopySelectiveFiles(CopyWorkflow copyWorkflow)
        {
            string sDestAppPath;
            string SQL;
            sDestAppPath = FileShareHelper.GetAppFolderPath(m_ServicerCompany, m_CustomerCompany, ((string[])m_arAppIDList[0])[4], m_NewAppId);
            // The join keeps only files whose Dataminoritemid matches an item of the same
            // application, so uploads not tied to such an item are not copied.
            SQL = "Select A.serverfilePath ,A.FileType from AMS_UploadedFiles A,AMS_ApplicationItem B Where A.ApplicationId=@ApplicationId and A.ApplicationId=B.applicationId  and A.Dataminoritemid=B.itemId and B.DataWFType=1";
            DataSet dsFilePath = new DataSet();

            dsFilePath = this.dbProvider.ExecuteDataset(CommandType.Text, SQL, this.dbProvider.CreateParameter("@ApplicationId", copyWorkflow.ApplicationId));

            int intRowCount = dsFilePath.Tables[0].Rows.Count;
            for (int i = 0; i < intRowCount; i++)
            {
                // ServerfilePath is the stored full path of the source file. Wrapping it in
                // FileInfo does not require the file to exist, because missing files are skipped
                // later in CopyFileToFolder.
                FileInfo fileinfo = new FileInfo(dsFilePath.Tables[0].Rows[i]["ServerfilePath"].ToString());
                int intfiletype = Convert.ToInt32(dsFilePath.Tables[0].Rows[i]["FileType"]);
                CopyFileToFolder(fileinfo, intfiletype, ((string[])m_arAppIDList[0])[4], m_NewAppId.ToString());
            }

            //placing notes only required. copying with copy directory may cause issue(file locking)
        }
        /// <summary>
        /// Copies one file into its type-specific folder for the destination application. The copy
        /// only happens when the source exists and nothing is at the target yet, so a rerun neither
        /// overwrites files nor fails on a source that has vanished.
        /// </summary>
        private void CopyFileToFolder(FileInfo srcfileInfo, int iFileType, string sDestAppName, string sDestAppId)
        {
            string destpath = GetCopyLocation(srcfileInfo, iFileType, sDestAppName, sDestAppId);
            FileInfo copiedfile = new System.IO.FileInfo(destpath);
            if ((!copiedfile.Exists) && (srcfileInfo.Exists))
            {
                srcfileInfo.CopyTo(destpath, true);
            }

        }
        /// <summary>
        /// Maps a file type code to an upload folder through FileShareHelper and appends the source
        /// file name. Codes 1, 2, 3 and 6 each pick their own folder. Any other code leaves
        /// destpath empty, so the result is the bare file name, a path relative to the process's
        /// current directory.
        /// </summary>
        private string GetCopyLocation(FileInfo srcfileInfo, int iFileType, string sDestAppName, string sDestAppId)
        {
            string destpath = "";
            string appGuid = sDestAppId;

            switch (iFileType)
            {
                case 3://documents
                    destpath = FileShareHelper.GetDocUploadPath(m_ServicerCompany, m_CustomerCompany, sDestAppName, appGuid);
                    break;
                case 1://Supporting applications
                    destpath = FileShareHelper.GetAppUploadPath(m_ServicerCompany, m_CustomerCompany, sDestAppName, appGuid);
                    break;
                case 2://Supporting agreements
                    destpath = FileShareHelper.GetDepUploadPath(m_ServicerCompany, m_CustomerCompany, sDestAppName, appGuid);
                    break;
                case 6:
                    destpath = FileShareHelper.GetIssueFileUploadPath(m_ServicerCompany, m_CustomerCompany, sDestAppName, appGuid);
                    break;

            }

            // Only the file name is kept, not the source folder structure. Two sources with the
            // same name and type map to one target, and CopyFileToFolder skips the second because
            // the target already exists.
            destpath = Path.Combine(destpath, srcfileInfo.Name);
            return destpath;
        }

        /// <summary>
        /// Recursively copies a directory tree, creating each subdirectory under dst before
        /// descending into it. Files that already exist at the destination are not overwritten, so
        /// running it again completes a partly copied tree.
        /// </summary>
        private void CopyDirectory(DirectoryInfo src, DirectoryInfo dst)
        {
            foreach (DirectoryInfo subDir in src.GetDirectories())
                CopyDirectory(subDir, dst.CreateSubdirectory(subDir.Name));
            foreach (FileInfo file in src.GetFiles())
            {

                FileInfo newfile = new System.IO.FileInfo(Path.Combine(dst.FullName, file.Name));
                // Because of this existence check, the overwrite flag on CopyTo never takes
                // effect; existing target files are always kept.
                if (!newfile.Exists)
                {
                    file.CopyTo(newfile.FullName, true);
                }
            }
        }
        /// <summary>
        /// For each entry in m_arAppIDList, duplicates every AMS_ContainerEntries row that holds
        /// the source application (element 2), so the same containers also hold the new application
        /// (element 0). A source with no container rows inserts nothing.
        /// </summary>
        private void CopyDeploymentSites()
        {
            int i;
            string SQL;

            for (i = 0; i < m_arAppIDList.Count; i++)
            {
                SQL = "Insert into AMS_ContainerEntries (ContainerGUID,ContainerObjectTypeGuid,ContainedObjectGUID) Select ContainerGUID,ContainerObjectTypeGUID,@NewAppId from AMS_ContainerEntries where ContainedObjectGUID=@SourceAppId";
                this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                    this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]),
                    this.dbProvider.CreateParameter("@SourceAppId", ((string[])m_arAppIDList[i])[2]));
            }
        }
        /// <summary>
        /// Runs only when m_bLinkApp is set, and ties the new application (m_NewAppId) into the
        /// source application's relations with three inserts.
        /// </summary>
        private void CopyRelatedApplications(CopyWorkflow copyWorkflow)
        {
            string SQL;

            if (m_bLinkApp)
            {
                // First insert: every application that the source points to also gets a row
                // pointing from the new application.
                SQL = "Insert into AMS_RelatedApplications (ApplicationID,Related_ApplicationId) select @NewAppId,Related_ApplicationId from AMS_RelatedApplications A where A.applicationid=@ApplicationId";
                dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                    dbProvider.CreateParameter("@NewAppId", m_NewAppId),
                    dbProvider.CreateParameter("@ApplicationId", copyWorkflow.ApplicationId));

                // Second insert: every application that points to the source is recorded as
                // related from the new application, so the source's inbound links become outbound
                // rows of the copy.
                SQL = "Insert into AMS_RelatedApplications (ApplicationID,Related_ApplicationId)  select @NewAppId,A.ApplicationId from AMS_RelatedApplications A where A.Related_ApplicationID=@ApplicationId";
                dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                    dbProvider.CreateParameter("@NewAppId", m_NewAppId),
                    dbProvider.CreateParameter("@ApplicationId", copyWorkflow.ApplicationId));

                // Third insert: links the copy directly to its source. Example: if A relates to B
                // and C relates to A, copying A to N adds N-B, N-C and N-A.
                SQL = "Insert into AMS_RelatedApplications  (ApplicationID,Related_ApplicationId)  values (@NewAppId,@ApplicationId)";
                dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                    dbProvider.CreateParameter("@NewAppId", m_NewAppId),
                    dbProvider.CreateParameter("@ApplicationId", copyWorkflow.ApplicationId));

            }
        }
        /// <summary>
        /// For each AdminStudio project linked to the source application, creates a project for the
        /// new application's matching workflow major item. It then copies each task's Status by
        /// TaskID and the project's user name. Finally it copies ASUsername from the source
        /// application record to the new one.
        /// </summary>
        private void CopyAdminStudioProject(CopyWorkflow copyWorkflow)
        {
            
            asAMSWorkflowProjects[] wfProjects;
            wfProjects = asAMSWorkflowProjects.get_All_AmsApp_Instance(this.dbProvider, copyWorkflow.ApplicationId);
            foreach (asAMSWorkflowProjects wfProject in wfProjects)
            {
                //create new project in admin studio
                int asProjectID = wfProject.ASProjectID_;
                // A result of zero skips the task status copy, but the user name lookup still runs
                // with that id.
                int newasProjectId =
                    CreateProjectForWorkflowStep(m_NewAppId, wfProject.AMSWFMjrItemGUID_);

                //update task status
                if (newasProjectId != 0)
                {
                    wftblWorkflowTasks[] workflowTasks;

                    // Tasks are paired by TaskID between the old and the new project. Only tasks
                    // whose status differs are written back, which saves an Update for each task
                    // that already matches.
                    workflowTasks = wftblWorkflowTasks.get_All(this.dbProvider, asProjectID);
                    foreach (wftblWorkflowTasks task in workflowTasks)
                    {
                        wftblWorkflowTasks newProjecttask;
                        newProjecttask = wftblWorkflowTasks.get_Instance(this.dbProvider, newasProjectId, task.TaskID);
                        if (newProjecttask.Status != task.Status)
                        {
                            newProjecttask.Status = task.Status;
                            newProjecttask.Update();
                        }

                    }               
                }

                //update related user name
                wftblUserWorkflows asProject, newasProject;
                // Both lookups are null-checked, so a missing source or new project row only skips
                // the user name copy.
                asProject = wftblUserWorkflows.get_Instance(this.dbProvider, asProjectID);
                newasProject = wftblUserWorkflows.get_Instance(this.dbProvider, newasProjectId);
                if (asProject!=null
                    && newasProject!=null)
                {
                    newasProject.UserName = asProject.UserName;
                    newasProject.Update();
                }
            }

            //update username of project
            AMS_Application sourceApp = AMS_Application.get_Instance(this.dbProvider, copyWorkflow.ApplicationId);
            // The application-level user name is copied once, after the loop. The copy is skipped
            // when either application row is missing.
            AMS_Application newapp = AMS_Application.get_Instance(this.dbProvider, m_NewAppId);
            if (newapp != null
                && sourceApp!=null)
            {
                newapp.ASUsername = sourceApp.ASUsername;
                newapp.Update();
            }
        }

        /// <summary>
        /// For each registration of the source application, adds one asAMSAppRegistrations row for
        /// the new application. The new row keeps the source's package row, version and other
        /// details, but takes the trimmed workflow name as the application name and the current
        /// universal time as the registration date. A failed Insert is logged, and the loop
        /// continues with the next registration.
        /// </summary>
        private void RegisterNewApplicationWithAdminStudio(CopyWorkflow copyWorkflow)
        {
            //when package is copied asAMSAppRegistration needs new entry
            asAMSAppRegistrations[] appRegistrations;
            appRegistrations = asAMSAppRegistrations.get_All_For_Ams_App(this.dbProvider, copyWorkflow.ApplicationId);
            foreach (asAMSAppRegistrations ObjappRegistrations in appRegistrations)
            {
                asAMSAppRegistrations newAppRegistrations;
                newAppRegistrations = asAMSAppRegistrations.get_New(this.dbProvider);
                newAppRegistrations.AMSAppGUID = m_NewAppId;
                // Trim is called on WorkFlowName for each row, so a null name throws
                // NullReferenceException here.
                newAppRegistrations.AMSAppName = copyWorkflow.WorkFlowName.Trim();
                newAppRegistrations.AMSAppOtherDetails = ObjappRegistrations.AMSAppOtherDetails;
                newAppRegistrations.AMSAppVersion = ObjappRegistrations.AMSAppVersion;
                newAppRegistrations.DateRegistered = DateTimeHelper.GetUniversalDateTimeEx();
                newAppRegistrations.PkgRowID_ = ObjappRegistrations.PkgRowID_;
                if (!newAppRegistrations.Insert())
                {
                    this.dbProvider.GetTraceObject().LogError(String.Format("Could not insert record into asAMSAppRegistrations for the copied app {0} - {1}", m_NewAppId, copyWorkflow.WorkFlowName.Trim()));
                }
            }
        }

        /// <summary>
        /// Like CopyAdminStudioProject, it creates a project for each source workflow step and
        /// copies the project user name, but it copies no task statuses. Afterwards it resets
        /// ASProjectID to 0 on every item of the new application.
        /// </summary>
        private void ClearAdminStudioProjectAssociations(CopyWorkflow copyWorkflow)
        {
            asAMSWorkflowProjects[] wfProjects;
            wfProjects = asAMSWorkflowProjects.get_All_AmsApp_Instance(this.dbProvider, copyWorkflow.ApplicationId);
            foreach (asAMSWorkflowProjects wfProject in wfProjects)
            {
                //create new project in admin studio
                int asProjectID = wfProject.ASProjectID_;
                int newasProjectId =
                    CreateProjectForWorkflowStep(m_NewAppId, wfProject.AMSWFMjrItemGUID_);

               //update related user name
                wftblUserWorkflows asProject, newasProject;
                asProject = wftblUserWorkflows.get_Instance(this.dbProvider, asProjectID);
                newasProject = wftblUserWorkflows.get_Instance(this.dbProvider, newasProjectId);
                if (asProject != null
                    && newasProject != null)
                {
                    newasProject.UserName = asProject.UserName;
                    newasProject.Update();
                }
            }

            //this project id will point to a project on another app
            //this should be cleared -> this will be set when copied app will run web workflow on fresh start
            AMS_ApplicationItem[] wfMajorItems = AMS_ApplicationItem.get_All_For_Application(this.dbProvider, m_NewAppId);
            foreach (AMS_ApplicationItem wfMajorItem in wfMajorItems)
            {
                // Only rows with a nonzero project id are updated, which avoids a write for each
                // item that is already clear.
                if (wfMajorItem.ASProjectID != 0)
                {
                    wfMajorItem.ASProjectID = 0;
                    wfMajorItem.Update();
                }
            }

        }

        /// <summary>
        /// Runs only when m_bCopyWF is set. Each issue of the source application is cloned under an
        /// IssueID generated by the provider and attached to m_NewAppId. CreateDate becomes the
        /// current universal time, and every other listed column, including OriginalIssueID and
        /// UploadedFileID, is copied unchanged.
        /// </summary>
        private void CopyIssues(CopyWorkflow copyWorkflow)
        {
            if (m_bCopyWF)
            {
                string SQL = "Select IssueID From AMS_Issues where applicationid=@ApplicationId";
                DataSet dsIssues = this.dbProvider.ExecuteDataset(CommandType.Text, SQL, this.dbProvider.CreateParameter("@ApplicationId", copyWorkflow.ApplicationId));
                // The null and table-count checks make an empty or missing query result copy
                // nothing instead of throwing.
                if (dsIssues != null)
                {
                    if (dsIssues.Tables.Count > 0)
                    {
                        foreach (DataRow rowIssues in dsIssues.Tables[0].Rows)
                        {
                            // A fresh id for each row gives every copy an IssueID distinct from
                            // its source row's.
                            string sIssueID = this.dbProvider.GetNewID().ToString();
                            string sCopyIssueID = Convert.ToString(rowIssues["IssueID"]);
                            SQL = "Insert into AMS_Issues(IssueID, ApplicationID, CreateDate, CreatedBy, ReadDate, AssignedTo, IssueType, IssueText, ReadBy, Status, OriginalIssueID, UploadedFileID,CloseDate, ClosedBy, IssueAbstract, WFMajorItemId, WFMinorItemId,PersonID) Select @IssueID,@NewAppId,@CreateDate" +
                                ", CreatedBy,readdate,AssignedTo,IssueType,IssueText,ReadBy,Status,OriginalIssueID,UploadedFileId,CloseDate,ClosedBy,IssueAbstract,WFMajorItemId,WFMinorItemId,PersonID From AMS_Issues where IssueID =@CopyIssueID";
                            this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                                this.dbProvider.CreateParameter("@IssueID", sIssueID),
                                this.dbProvider.CreateParameter("@NewAppId", m_NewAppId),
                                this.dbProvider.CreateParameter("@CreateDate", DateTimeHelper.GetUniversalDateTime()),
                                this.dbProvider.CreateParameter("@CopyIssueID", sCopyIssueID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when m_bServicer is set. For each entry in m_arAppIDList, every assignment of
        /// the source application (element 2) is duplicated under a new AppAssID onto the new
        /// application (element 0), keeping PersonID, RoleID and Priority.
        /// </summary>
        private void CopyAssignments()
        {
            int i;
            if (m_bServicer)
            {
                for (i = 0; i < m_arAppIDList.Count; i++)
                {
                    string SQL = "Select AppAssID from AMS_AppAssignments where  ApplicationId =@SourceAppId";
                    DataSet dsAssignments = this.dbProvider.ExecuteDataset(CommandType.Text, SQL, this.dbProvider.CreateParameter("@SourceAppId", ((string[])m_arAppIDList[i])[2]));
                    if (dsAssignments != null)
                    {
                        if (dsAssignments.Tables.Count > 0)
                        {
                            foreach (DataRow rowAssignment in dsAssignments.Tables[0].Rows)
                            {
                                // A new id is drawn for every assignment row, so one source with
                                // several assignments yields the same number of distinct copies.
                                string sUniqueId = this.dbProvider.GetNewID().ToString();
                                string copyAssignId = Convert.ToString(rowAssignment["AppAssID"]);
                                SQL = "Insert into AMS_AppAssignments(AppAssID,ApplicationID,PersonID,RoleID,Priority) Select @AppAssID" +
                                    ", @NewAppId,PersonID,RoleID,Priority from AMS_AppAssignments where AppAssID =@CopyAssignId";
                                this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                                    this.dbProvider.CreateParameter("@AppAssID", sUniqueId),
                                    this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]),
                                    this.dbProvider.CreateParameter("@CopyAssignId", copyAssignId));

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies all application item rows of each source application to its new application in
        /// two passes. When m_bCopyWF is off, it then resets progress data on the copies. Pass one
        /// clones rows under fresh ApplicationItemIDs, so the copies' ParentId values still hold
        /// the source's ids; pass two rewrites them.
        /// </summary>
        private void CopyApplicationData()
        {
            string SQL;
            int i;
            for (i = 0; i < m_arAppIDList.Count; i++)
            {
                // Rows are inserted one at a time in this order: descending sortorder, then
                // datawftype, then majorminortype.
                SQL = " Select ApplicationItemID  from AMS_ApplicationItem  where ApplicationId=@SourceAppId order by sortorder desc,datawftype,majorminortype";

                DataSet dsApplicationItem = this.dbProvider.ExecuteDataset(CommandType.Text, SQL, this.dbProvider.CreateParameter("@SourceAppId", ((string[])m_arAppIDList[i])[2]));
                if (dsApplicationItem != null)
                {
                    if (dsApplicationItem.Tables.Count > 0)
                    {
                        foreach (DataRow rowApplicationItem in dsApplicationItem.Tables[0].Rows)
                        {
                            string sUniqueId = this.dbProvider.GetNewID().ToString();
                            string copyApplicationItemId = Convert.ToString(rowApplicationItem["ApplicationItemID"]);
                            // Submit and accept timestamps are set to the current universal time.
                            // Every other column, including ParentId and ASProjectID, is taken
                            // from the source row.
                            SQL = " Insert Into AMS_ApplicationItem (ApplicationItemID, ApplicationID,ItemID,ParentId,MajorMinorType,DataWFType,SortOrder,CreateDate,UpdatedBySubmit,LastUpdateSubmit,UpdatedByAccept,LastUpdateAccept,SubmitBool,AcceptBool,DataText,TotalTimeSpent,MinorItemsRequired,MinorItemsOptional,MinorItemsRequiredDone,MinorItemsOptionalDone,ASProjectID,WFDataID,IsCondition,UseCondition,SelectedValue,ConditionStatus) " +
                                  "Select @ApplicationItemID,@NewAppId,ItemID,ParentId,MajorMinorType,DataWFType,SortOrder,CreateDate,UpdatedBySubmit,@LastUpdateSubmit, UpdatedByAccept,@LastUpdateAccept, SubmitBool,AcceptBool,DataText,TotalTimeSpent,MinorItemsRequired,MinorItemsOptional,MinorItemsRequiredDone,MinorItemsOptionalDone,ASProjectID,WFDataID,IsCondition,UseCondition,SelectedValue,ConditionStatus from AMS_ApplicationItem  where ApplicationItemID =@CopyApplicationItemId order by sortorder desc,datawftype,majorminortype";
                            this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                                this.dbProvider.CreateParameter("@ApplicationItemID", sUniqueId),
                                this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]),
                                this.dbProvider.CreateParameter("@LastUpdateSubmit", DateTimeHelper.GetUniversalDateTime()),
                                this.dbProvider.CreateParameter("@LastUpdateAccept", DateTimeHelper.GetUniversalDateTime()),
                                this.dbProvider.CreateParameter("@CopyApplicationItemId", copyApplicationItemId));

                        }
                    }
                }
            }
            // The second pass must follow the first, because its subquery finds the new rows by
            // ItemId under the new application id.
            for (i = 0; i < m_arAppIDList.Count; i++)
            {
                // Only items without a parent in the source act as parents to remap, so a copied
                // row's ParentId is rewritten only when it points at a root item.
                SQL = "Select ApplicationItemId,ItemId from AMS_ApplicationItem where Applicationid=@SourceAppId and ParentId is null";
                DataSet dsApps = new DataSet();

                dsApps = this.dbProvider.ExecuteDataset(CommandType.Text, SQL, this.dbProvider.CreateParameter("@SourceAppId", ((string[])m_arAppIDList[i])[2]));
                Int32 icnt = dsApps.Tables[0].Rows.Count;
                for (Int32 j = 0; j < icnt; j++)
                {
                    // Example: a source root has ApplicationItemId S1 and ItemId 7. A copied child
                    // still has ParentId S1, and this update sets it to the ApplicationItemId of
                    // the new application's row with ItemId 7. The subquery must return a single
                    // row, so each ItemId may appear only once among the new application's items.
                    SQL = "Update AMS_ApplicationItem set ParentId=(select applicationitemid from ams_applicationitem where itemid=@ItemId" +
                      "  and applicationid=@NewAppId) where parentid=@ParentId and applicationid=@NewAppId";
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                        this.dbProvider.CreateParameter("@ItemId", dsApps.Tables[0].Rows[j]["ItemId"]),
                        this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]),
                        this.dbProvider.CreateParameter("@ParentId", dsApps.Tables[0].Rows[j]["applicationitemid"]));
                }

                // Without m_bCopyWF the copy starts fresh: user entries, timestamps and
                // submit/accept flags are cleared on the new rows.
                if (!m_bCopyWF)
                {
                    // Rows with DataWFType 2 lose their time spent, audit fields, text and both
                    // flags, and MINORITEMSREQUIREDDONE returns to 0.
                    SQL = "Update AMS_ApplicationItem Set TotalTimeSpent=NULL,UpdatedBySubmit=NULL,LastUpdateSubmit=NULL,UpdatedByAccept=NULL,LastUpdateAccept=NULL,MINORITEMSREQUIREDDONE=0,Datatext=NULL,AcceptBool=0,Submitbool=0 where  applicationid=@NewAppId and (DataWFType=2)";
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL, this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]));

                    // The query text is fetched by name from the provider's XML query file, and
                    // both format placeholders are filled with the new application id.
                    SQL = this.dbProvider.GetQueryFromXmlFile("UpdateMajorItems");
                    SQL = string.Format(SQL, ((string[])m_arAppIDList[i])[0], ((string[])m_arAppIDList[i])[0]);
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL);

                    SQL = this.dbProvider.GetQueryFromXmlFile("UpdateMinorItems");
                    SQL = string.Format(SQL, ((string[])m_arAppIDList[i])[0], ((string[])m_arAppIDList[i])[0]);
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL);

                    // Element 6 of the entry is parsed as an integer. When it equals 3, minor
                    // items (MajorMinorType 2) with DataWFType 1 or 3 are also cleared, and
                    // ConditionStatus is reset to UseCondition. A non-numeric element 6 throws
                    // FormatException.
                    if (Convert.ToInt32(((string[])m_arAppIDList[i])[6]) == 3)
                    {
                        SQL = "Update AMS_ApplicationItem SET Submitbool=0,Acceptbool=0, UpdatedBySubmit=NULL,LastUpdateSubmit=NULL,UpdatedByAccept=NULL,LastUpdateAccept=NULL,DataText=NULL,Selectedvalue='',Conditionstatus=UseCondition where applicationid=@NewAppId and MajorminorType=2 and DataWFtype in (1,3)";
                        this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL, this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]));
                    }

                    // Major items (MajorMinorType 1) with DataWFType 1 or 3 end up unsubmitted but
                    // accepted.
                    SQL = "Update AMS_ApplicationItem SET Submitbool=0,Acceptbool=1  where applicationid=@NewAppId and MajorminorType=1 and DataWFtype in (1,3)";
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL, this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]));

                    // Minor items with DataWFType 3 are cleared whatever element 6 holds, and here
                    // DataText becomes an empty string rather than NULL.
                    SQL = "Update AMS_ApplicationItem SET Submitbool=0,Acceptbool=0 ,DataText='', Selectedvalue='',Conditionstatus=UseCondition where applicationid=@NewAppId and MajorminorType=2 and DataWFtype =3";
                    this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL, this.dbProvider.CreateParameter("@NewAppId", ((string[])m_arAppIDList[i])[0]));
                }
            }
        }



        /// <summary>
        /// This method creates a new admin studio project. 
        /// The WorkflowID and AMSAppGUID(applicationId) are in the project table.
        /// These are used to fetch app name and desc, workflow details etc 
        /// for providing a default project name and desc.
        /// </summary>
        /// <param name="applicationId"></param>
        public void ASCreateProject(string applicationId)
        {
            string SQL;
            string AMSWFMjrItemGUID = string.Empty;
            string userName = string.Empty;
            int asWorkflowId = 0;

            // A null or empty id returns at once, without any query or project creation.
            if (string.IsNullOrEmpty(applicationId) 
                || applicationId.Length <= 0)
                return;


            // Get the currentwfmajoritemid from Application table
            SQL = "select a.asusername, a.currentwfmajoritemid, w.asworkflowid, ai.asprojectid from ams_application a, ams_applicationitem ai, ams_wfmajoritemtpl w where(a.applicationid = ai.applicationid) and a.currentwfmajoritemid = ai.itemid and a.currentwfmajoritemid = w.wfmajoritemid and w.wfmajoritemtype=40 and a.applicationid=@ApplicationId";
            int newprojectId;
            DataSet dsItemDetails = new DataSet();

            // The query follows the application's current major item to its item row and to its
            // template. Only templates whose wfmajoritemtype is 40 match, so when the current step
            // is of another type no rows come back and nothing is created.
            dsItemDetails = this.dbProvider.ExecuteDataset(CommandType.Text, SQL, this.dbProvider.CreateParameter("@ApplicationId", applicationId));

            //new project should be created only when project doesnot exits for a particular step of a login
            if (dsItemDetails.Tables[0].Rows.Count > 0)
            {
                // An asprojectid of 0 means no project is recorded for this item yet. Only then
                // are the item id, template workflow id and user name read for the XML; otherwise
                // they keep their empty or zero defaults.
                newprojectId = Convert.ToInt32(dsItemDetails.Tables[0].Rows[0]["asprojectid"].ToString());
                if (newprojectId == 0)
                {
                    AMSWFMjrItemGUID = dsItemDetails.Tables[0].Rows[0]["currentwfmajoritemid"].ToString();
                    asWorkflowId = Convert.ToInt32(dsItemDetails.Tables[0].Rows[0]["asworkflowid"].ToString());
                    userName = dsItemDetails.Tables[0].Rows[0]["asusername"].ToString();
                }

                // Include the userName to the New Project XML 
                string NewProjectInfo = "<NewProject><WorkflowID>" + asWorkflowId + "</WorkflowID><AppGUID>" + applicationId + "</AppGUID><WFMajorItemGUID>" + AMSWFMjrItemGUID + "</WFMajorItemGUID><UserName>" + userName + "</UserName></NewProject>";

                // CreateProject returns the new or already linked project id, or -1 on any
                // failure. That value is written into the item's ASProjectID.
                newprojectId = CreateProject(NewProjectInfo);
                SQL = "Update AMS_ApplicationItem Set ASProjectID=" + newprojectId + " where itemid=@ItemId and applicationid=@ApplicationId";
                this.dbProvider.ExecuteNonQuery(CommandType.Text, SQL,
                    this.dbProvider.CreateParameter("@ItemId", AMSWFMjrItemGUID),
                    this.dbProvider.CreateParameter("@ApplicationId", applicationId));
            }

        }

        /// <summary>
        /// Admin Studio Project is created here
        /// </summary>
        /// <param name="NewProjectInfo"></param>
        /// <returns></returns>
        public int CreateProject(string NewProjectInfo)
        {
            // retval stays -1 when GetNewProjectDetails returns false. Any exception from parsing
            // or from AddProject also yields -1.
            int retval = -1;

            try
            {
                NewProjectDetails objProjDetails = new NewProjectDetails();
                if (GetNewProjectDetails(NewProjectInfo, objProjDetails))
                {
                    retval = AddProject(objProjDetails);
                }
            }
            catch (Exception)
            {
                retval = -1;
            }

            return retval;
        }

        /// <summary> gets the new project details for admin studio project from the project xml
        /// 
        /// </summary>
        /// <param name="NewProjectInfo"></param>
        /// <param name="ObjProjDetails">object of NewProjectDetails class</param>
        /// <returns></returns>
        private bool GetNewProjectDetails(string NewProjectInfo, NewProjectDetails ObjProjDetails)
        {
            // Returns false only from the outer catch, after logging. A failure part-way through
            // therefore leaves ObjProjDetails partly filled.
            bool retval = true;

            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.LoadXml(NewProjectInfo);

                // These three nodes are required. A missing one makes SelectSingleNode return
                // null, the InnerText access throws NullReferenceException, and the outer catch
                // turns that into false.
                ObjProjDetails.WorkflowID = XmlDoc.SelectSingleNode("/NewProject/WorkflowID").InnerText;
                ObjProjDetails.AMSAppGUID = XmlDoc.SelectSingleNode("/NewProject/AppGUID").InnerText;
                ObjProjDetails.AMSWfMjrItemGUID = XmlDoc.SelectSingleNode("/NewProject/WFMajorItemGUID").InnerText;

                // WorkflowID must parse as an integer. The Templates row at index 0 is read later,
                // so a template id with no row ends in the outer catch.
                DataSet dsWorkflow = GetWorkflowDetails(System.Convert.ToInt32(ObjProjDetails.WorkflowID));
                
                string AMSAppLName = "";
                string AMSAppSName = "";

                // If the Project creator HAS NOT specified the Project Name and Desc,
                // then create the ProjectName from the Application Name and Desc.

                // This is the part where un-planned errors will occur if the XML tags are changed

                AMSBusinessLayer.Application amsapp;
             
               try
                {
                    // ProjectName and ProjectDesc are optional. When a node is absent, the
                    // exception from reading it selects the fallback.
                    ObjProjDetails.ProjectName = XmlDoc.SelectSingleNode("/NewProject/ProjectName").InnerText;
                }
                catch (Exception)
                {

                    try
                    {
                        DataSet dsApplication;

                        dsApplication = this.dbProvider.ExecuteDataset(CommandType.Text, "SELECT ApplicationLName, ApplicationSName FROM AMS_Application WHERE ApplicationID = @ApplicationID ", this.dbProvider.CreateParameter("@ApplicationID", ObjProjDetails.AMSAppGUID));
                        if (dsApplication != null && dsApplication.Tables.Count > 0 && dsApplication.Tables[0].Rows.Count > 0)
                        {
                            AMSAppLName = dsApplication.Tables[0].Rows[0]["ApplicationLName"].ToString();
                            AMSAppSName = dsApplication.Tables[0].Rows[0]["ApplicationSName"].ToString();

                            // Fallback name: short application name, a dash, the template's Name,
                            // and today's long date in brackets. If the application row is absent,
                            // no name is assigned here.
                            ObjProjDetails.ProjectName = AMSAppSName + "-" + dsWorkflow.Tables[0].Rows[0]["Name"].ToString() + " [" + DateTime.Now.ToLongDateString() + "]";
                        }
                    }
                    catch (Exception)
                    {
                        // Reached when the application query or the template lookup throws. If the
                        // template row itself is missing, this throws again and the outer catch
                        // returns false.
                        ObjProjDetails.ProjectName = dsWorkflow.Tables[0].Rows[0]["Name"].ToString() + " [" + DateTime.Now.ToLongDateString() + "]";
                    }
                }

                amsapp = new AMSBusinessLayer.Application(this.dbProvider, ObjProjDetails.AMSAppGUID);

                // Format: ProjectName = [MRNumber] ProjectName
                if (amsapp != null)
                {
                    // Example: MRNumber 12 and name "X" give "[12] X". The prefix is added whether
                    // the name came from the XML or from a fallback.
                    ObjProjDetails.ProjectName = String.Format("[{0}] {1}", amsapp.MRNumber, ObjProjDetails.ProjectName);
                }
                try
                {
                    ObjProjDetails.ProjectDesc = XmlDoc.SelectSingleNode("/NewProject/ProjectDesc").InnerText;
                }
                catch (Exception)
                {
                    try
                    {
                        // AMSAppLName is still empty here when the name came from the XML, because
                        // it is only filled on the fallback name path.
                        ObjProjDetails.ProjectDesc = "Project for AMS Application: " + AMSAppLName + ". " + dsWorkflow.Tables[0].Rows[0]["Description"].ToString();
                    }
                    catch (Exception)
                    {
                        ObjProjDetails.ProjectDesc = "  ";
                    }
                }

                // These fields are not required
                ObjProjDetails.SrcPackage = "   ";
                ObjProjDetails.TargetDir = "  ";
                ObjProjDetails.TargetFileName = "  ";

                try
                {

                    ObjProjDetails.UserName = XmlDoc.SelectSingleNode("/NewProject/UserName").InnerText;

                }
                catch (Exception)
                {
                    // ASCreateProject always writes a UserName element, so for its projects an
                    // empty user name is kept rather than replaced by this default.
                    ObjProjDetails.UserName = "admin@provider.example";
                }

                // Children comes from the template row and is stored with the new project by
                // AddProject.
                ObjProjDetails.Children = dsWorkflow.Tables[0].Rows[0]["Children"].ToString();

            }
            catch (Exception ex)
            {
                // Formatting the exception into the message includes its type, message and stack
                // trace in the log.
                this.dbProvider.GetTraceObject().LogError(String.Format("Could not read new project details: {0}", ex));
                retval = false;
            }
            return retval;
        }

        /// <summary>  Get the workflow details frm the workflow template tables
        /// 
        /// </summary>
        /// <param name="WorkflowID"></param>
        /// <returns></returns>
        public System.Data.DataSet GetWorkflowDetails(int WorkflowID)
        {
            // Builds a new DataSet with four tables named Templates, TemplateTasks, CommandLines
            // and TemplateWorkflow, each filtered by the template id. GetNewProjectDetails reads
            // the template row at index 0 of the first table.
            DataSet retDataset = new DataSet();
            // The same parameter object is passed to all four queries.
            var workflowIDparam = this.dbProvider.CreateParameter("@WorkflowID", WorkflowID);

            string SQLStmt = "SELECT * FROM wftblTemplates WHERE TemplateID = @WorkflowID";
            // Copy detaches the result from the provider's DataSet. A DataTable that already
            // belongs to one DataSet cannot be added to another, so Tables.Add would throw without
            // it.
            DataTable workflowTable = this.dbProvider.ExecuteDataset(CommandType.Text, SQLStmt, workflowIDparam).Tables[0].Copy();
            workflowTable.TableName = "Templates";
            retDataset.Tables.Add(workflowTable);
            SQLStmt = "SELECT * FROM wftblTemplateTasks WHERE TemplateID = @WorkflowID";
            DataTable templateTasksTable = this.dbProvider.ExecuteDataset(CommandType.Text, SQLStmt, workflowIDparam).Tables[0].Copy();
            templateTasksTable.TableName = "TemplateTasks";
            retDataset.Tables.Add(templateTasksTable);
            // Command lines are selected through the template's tasks, because they are referenced
            // from task rows rather than from the template.
            SQLStmt = "SELECT * FROM wftblCommandLines WHERE CommandLineID IN (SELECT CommandLineID FROM wftblTemplateTasks WHERE TemplateID = @WorkflowID)";
            DataTable commandLinesTable = this.dbProvider.ExecuteDataset(CommandType.Text, SQLStmt, workflowIDparam).Tables[0].Copy();
            commandLinesTable.TableName = "CommandLines";
            retDataset.Tables.Add(commandLinesTable);
            SQLStmt = "SELECT * FROM wftblTemplateWorkflow WHERE TemplateID = @WorkflowID";
            DataTable templateWorkflowTable = this.dbProvider.ExecuteDataset(CommandType.Text, SQLStmt, workflowIDparam).Tables[0].Copy();
            templateWorkflowTable.TableName = "TemplateWorkflow";
            retDataset.Tables.Add(templateWorkflowTable);

            return retDataset;
        }

        /// <summary>
        /// gets the data set from the database.
        /// </summary>
        /// <param name="SQLStmt">SQL statement</param>
        /// <param name="datasetName">Dataset name</param>
        /// <returns></returns>
        public System.Data.DataSet GetDataSet(string SQLStmt, string datasetName)
        {
            DataSet XMLDataSet = new DataSet(datasetName);
            // Runs the statement as plain text and returns the provider's result.
            return this.dbProvider.ExecuteDataset(CommandType.Text, SQLStmt);
        }

        /// <summary>
        /// Creates new Project in asAMSWorkflowProjects called from WebWorkflow
        /// </summary>
        /// <param name="ObjProjDetails"></param>
        /// <returns></returns>
        public int AddProject(NewProjectDetails ObjProjDetails)
        {
            // Returns the project id linked to the given application and major item, creating the
            // project when no link exists. -1 means creation failed.
            int retVal = -1;
            DBConnection conn = null;
            IDbTransaction objTrans = null;

            try
            {
                var appguidParam = this.dbProvider.CreateParameter("@AMSAppGUID", ObjProjDetails.AMSAppGUID);
                var wfmjriditemguidParam = this.dbProvider.CreateParameter("@AMSWFMjrItemGUID", ObjProjDetails.AMSWfMjrItemGUID);

                string SQLStmt = "SELECT ASProjectID_ FROM asAMSWorkflowProjects WHERE AMSAppGUID_ = @AMSAppGUID AND AMSWFMjrItemGUID_ = @AMSWFMjrItemGUID";
                // An existing link short-circuits: the stored ASProjectID_ is returned without
                // opening a connection or transaction, so repeated calls for the same step reuse
                // one project. ExecuteScalar gives null when no row matches.
                object objAMSProjIDDr = this.dbProvider.ExecuteScalar(CommandType.Text, SQLStmt, appguidParam, wfmjriditemguidParam);
                if (objAMSProjIDDr != null)
                {
                    retVal = Convert.ToInt32(objAMSProjIDDr);
                    return retVal;
                }
                else
                {
                    // A transaction is started only when the connection has none. Otherwise
                    // objTrans stays null, and the commit and rollbacks below are skipped, leaving
                    // the outer transaction to its owner.
                    conn = this.dbProvider.GetConnection();
                    if (conn.State != ConnectionState.Open)
                        conn.Open();

                    if (conn.Transaction == null)
                        objTrans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    SQLStmt = "INSERT INTO wftblUserWorkflows (UserID, Name, Description, DateCreated, Children, SourcePackage, OutputDir, OutputFileName, UserName ) VALUES (0, @ProjectName, @ProjectDesc, @DateCreated, @Children, @SrcPkg, @OutputDir, @OutputFileName, @UserName )";
                    IDataParameter[] parameters = new IDataParameter[8];
                    // DateCreated is stored as a whole OLE Automation day number: the int cast
                    // drops the time of day, so for example 45000.75 becomes 45000.
                    double dDate = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx().ToOADate();
                    parameters[0] = this.dbProvider.CreateParameter("@ProjectName", ObjProjDetails.ProjectName);
                    parameters[1] = this.dbProvider.CreateParameter("@ProjectDesc", ObjProjDetails.ProjectDesc);
                    parameters[2] = this.dbProvider.CreateParameter("@DateCreated", (int)dDate);
                    parameters[3] = this.dbProvider.CreateParameter("@Children", ObjProjDetails.Children);
                    parameters[4] = this.dbProvider.CreateParameter("@SrcPkg", ObjProjDetails.SrcPackage);
                    parameters[5] = this.dbProvider.CreateParameter("@OutputDir", ObjProjDetails.TargetDir);
                    parameters[6] = this.dbProvider.CreateParameter("@OutputFileName", ObjProjDetails.TargetFileName);
                    parameters[7] = this.dbProvider.CreateParameter("@UserName", ObjProjDetails.UserName);
                    // The provider returns the new identity value. Null means no id was produced,
                    // so the transaction is rolled back and -1 is returned.
                    object objIdentity = this.dbProvider.InsertRowinTableWithIdentityColumn(CommandType.Text, SQLStmt, parameters);
                    if (objIdentity != null)
                    {
                        int identity = Convert.ToInt32(objIdentity);
                        var identityParam = this.dbProvider.CreateParameter("@NewProjectID", identity);
                        var workflowIDParam = this.dbProvider.CreateParameter("@WorkflowID", ObjProjDetails.WorkflowID);

                        // Template tasks become the project's tasks. Status and DateCompleted are
                        // set to 0, and TemplateTaskID takes the template's TaskID. TaskID and
                        // ParentTaskID are kept, so the task tree keeps its shape.
                        SQLStmt = "INSERT INTO wftblWorkflowTasks (WorkflowID, TaskID, Description, ParentTaskID, TaskType, ToolID, HelpFile, Arguments, Notes, Status, DateCompleted, TemplateTaskID, Children, CommandLineID ) SELECT @NewProjectID,  TaskID, Description, ParentTaskID, TaskType, ToolID, HelpFile, Arguments, Notes, 0, 0, TaskID, Children, CommandLineID FROM wftblTemplateTasks WHERE TemplateID = @WorkflowID";
                        this.dbProvider.ExecuteNonQuery(CommandType.Text, SQLStmt, identityParam, workflowIDParam);

                        // The link row is written last, reusing the lookup parameters, so the
                        // check at the top finds this project on later calls.
                        SQLStmt = "INSERT INTO asAMSWorkflowProjects  ( AMSAppGUID_, AMSWFMjrItemGUID_, ASProjectID_) VALUES (@AMSAppGUID, @AMSWFMjrItemGUID, @NewProjectID)";
                        this.dbProvider.ExecuteNonQuery(CommandType.Text, SQLStmt, appguidParam, wfmjriditemguidParam, identityParam);

                        if (objTrans != null)
                            objTrans.Commit();

                        retVal = identity;


                    }
                    else
                    {
                        if (objTrans != null)
                            objTrans.Rollback();
                    }

                }
            }
            catch (System.Exception ex)
            {
                // The error is logged with the application id, then a rollback is attempted. An
                // exception from the rollback is swallowed, so the method still returns -1.
                this.dbProvider.GetTraceObject().LogError(String.Format("Could not add project for app {0}: {1}", ObjProjDetails.AMSAppGUID, ex));
                try
                {
                    if (objTrans != null)
                        objTrans.Rollback();
                }
                catch (System.Exception)
                {
                }
            }
            finally
            {
                // The connection is closed on every path that obtained it; on the early return
                // conn is still null and nothing is closed.
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }


    }
}
