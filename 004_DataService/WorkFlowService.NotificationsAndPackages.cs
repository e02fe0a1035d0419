/*
 * Serves workflow notification settings and the integration that records uploaded, published and
 * property-tagged packages for an application. Each method builds SQL text by concatenation or
 * interpolation, escaping text values with SqlQuote, and runs it through dbProvider. Notification
 * work is handed to a PersistNotifications helper that each method creates from dbProvider and
 * CurrentUser. Package methods write to AMS_ASIntegrationReferencePath, AMS_AsIntegrationStatus
 * and AMS_PackagePublish. GetFileListfromUNCpath impersonates a configured user before reading the
 * share, then calls GetUploadfilesforApplication to mark files that are already recorded;
 * UpdatePackageUploadTable calls GetExistingPackageName to turn a package row id into a file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WFM.Data.ViewModels;
using System.Data;
using System.Web.Script.Serialization;
using AMSBusinessLayer;
using System.IO;
using System.Security.Principal;
using AdminStudio.Trace;
using WFM.Data;
using System.Xml.Serialization;

namespace WFM.DataService
{
	public partial class WorkFlowService : LogicServiceBase<IWorkFlowService>, IWorkFlowService
	{

		#region functions

		/// <summary>
		/// Escapes single quotes so a value can be embedded in a SQL string literal.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The escaped text, or null when the value is null.</returns>
		private static string SqlQuote(object value)
		{
			// Doubling each quote keeps the value inside its literal, so O'Neil becomes O''Neil; a
			// null result interpolates as nothing, giving an empty literal.
			return value == null ? null : value.ToString().Replace("'", "''");
		}

		/// <summary>
		/// Creates the project for workflow step.
		/// </summary>
		/// <param name="appplicationId">The appplicationid.</param>
		/// <param name="itemId">The item identifier.</param>
		/// <returns>System.Int32.</returns>
		public int CreateProjectForWorkflowStep(string appplicationId, string itemId)
		{
			string strSql;
			string wfMajorItemGuid = string.Empty;
			string asProjctID = string.Empty;
			int asWorkflowID = 0, projectId = 0;

			// A null or empty application id returns 0 without touching the database;
			// IsNullOrEmpty already covers the length test.
			if (string.IsNullOrEmpty(appplicationId) || appplicationId.Length <= 0)
				return 0;

			// Joins the application, its items and the major item templates of type 40, limited to
			// one application and one item, so a match yields at most the row that describes this
			// workflow step.
			strSql = "select a.asusername, ai.itemid, w.asworkflowid, ai.asprojectid " +
                " from ams_application a, ams_applicationitem ai, ams_wfmajoritemtpl w " +
                " where(a.applicationid = ai.applicationid) " +
                "and ai.itemid = w.wfmajoritemid and w.wfmajoritemtype=40 " +
                "and a.applicationid='" + SqlQuote(appplicationId) + "' and ai.itemid = '" + SqlQuote(itemId) + "'";

			DataSet ds = new DataSet();
			ds = dbProvider.ExecuteDataset(CommandType.Text, strSql);
			// Only the first row is read; with no rows the method returns the initial 0.
			if (ds.Tables[0].Rows.Count > 0)
			{
				// A null asprojectid becomes an empty string, which Convert.ToInt32 rejects with a
				// FormatException.
				projectId = Convert.ToInt32(ds.Tables[0].Rows[0]["asprojectid"].ToString());
				// A project is created only while the stored id is 0; after the update below has
				// run, later calls for the same pair return the stored id without creating
				// another.
				if (projectId == 0)
				{
					wfMajorItemGuid = ds.Tables[0].Rows[0]["itemid"].ToString();
					asWorkflowID = Convert.ToInt32(ds.Tables[0].Rows[0]["asworkflowid"].ToString());
					// Despite its name, this variable holds the asusername column and is sent as
					// the UserName element.
					asProjctID = ds.Tables[0].Rows[0]["asusername"].ToString();

					// Request document for CreateProject, carrying the workflow id, the
					// application id, the item id and the user name as element text.
					var requestString = "<NewProject>" +
						"<WorkflowID>" + asWorkflowID + "</WorkflowID>" +
						"<AppGUID>" + appplicationId + "</AppGUID>" +
						"<WFMajorItemGUID>" + wfMajorItemGuid + "</WFMajorItemGUID>" +
						"<UserName>" + asProjctID + "</UserName>" +
						"</NewProject>";

					projectId = this.CreateProject(requestString);

					// Stores the new id on the item row; this write is what lets a repeat call
					// take the short path above.
					strSql = "Update AMS_ApplicationItem Set ASProjectID=" + projectId +
						" where itemid='" + SqlQuote(wfMajorItemGuid) + "' and applicationid='" + SqlQuote(appplicationId) + "'";

					this.dbProvider.ExecuteNonQuery(CommandType.Text, strSql);

				}
			}
			return projectId;
		}

		/// <summary>
		/// Gets the workflow notifications.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="parentId">The parent identifier.</param>
		/// <param name="nodeType">Type of the node.</param>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="companyId">The company identifier.</param>
		/// <returns>WFM.Data.ViewModels.Notifications.</returns>
		public Notifications GetWorkflowNotifications(string id, string parentId, string nodeType, string applicationId, string companyId)
		{
			var notifications = new Notifications();
			var workflowNotifications = new WFM.DataService.PersistenceHelper.PersistNotifications(dbProvider, CurrentUser);
			notifications.ApplicationID = applicationId;
			// Companies and the override flag are filled for every node type; the flag is also
			// passed to each helper query below.
			notifications.Companies = workflowNotifications.PopulateApplicationCompanies(applicationId);
			notifications.IsNotificationOverridden = ApplicationEmail.IsNotificationsOverridden(dbProvider, applicationId);

			// With no company given, the navigation tree is also loaded and the first listed
			// company is used for the lookups below.
			if (string.IsNullOrEmpty(companyId))
			{
				notifications.WorkflowNavigation = GetWorkflowNavigationItems(applicationId);
				companyId = notifications.Companies.FirstOrDefault().Value;
			}

			// R loads root notifications, P a phase's and S a step's; any other value leaves both
			// notification lists unset.
			switch (nodeType)
			{
				case "R":
					notifications.WorkflowRootNotifications = workflowNotifications.GetWorkflowRootNotifications(applicationId, companyId, notifications.IsNotificationOverridden);
					break;
				case "P":
					notifications.WorkflowChildNotifications = workflowNotifications.GetObjectPhaseNotifications(id, applicationId, parentId, companyId, notifications.IsNotificationOverridden);
					break;
				case "S":
					notifications.WorkflowChildNotifications = workflowNotifications.GetObjectStepNotifications(id, applicationId, parentId, companyId, notifications.IsNotificationOverridden);
					break;
			}
			return notifications;
		}

		/// <summary>
		/// Gets objects from database query.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <returns>Objects from database.</returns>
		public IEnumerable<WorkflowNode> GetWorkflowNavigationItems(string applicationId)
		{
			var objectsSql = string.Empty;

			// strSqlWorkflowNavTree is a format string whose {0} receives the escaped application
			// id.
			objectsSql = String.Format(this.strSqlWorkflowNavTree, SqlQuote(applicationId));

			return base.GetGridResults<WorkflowNode>(objectsSql);
		}

		/// <summary>
		/// Updates the workflow notifications.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns>Always <c>true</c>.</returns>
		public bool UpdateWorkflowNotifications(string applicationId, string permissions)
		{
			var workflowNotifications = new WFM.DataService.PersistenceHelper.PersistNotifications(dbProvider, CurrentUser);
			IEnumerable<TemplateRootNotification> notificationSettings = null;

			// An empty string skips deserialization and passes null settings to the helper; a null
			// string throws here before the helper runs. The method returns true whatever the
			// helper does.
			if (permissions.Length > 0)
			{
				var jsSerializer = new JavaScriptSerializer();
				notificationSettings = jsSerializer.Deserialize<IEnumerable<TemplateRootNotification>>(permissions);
			}

			workflowNotifications.UpdateWorkflowRootNotifications(notificationSettings, applicationId);

			return true;
		}

		/// <summary>
		/// Updates the workflow child notifications.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="itemId">The item identifier.</param>
		/// <param name="sourceType">Type of the source.</param>
		/// <param name="permissions">The permissions.</param>
		/// <returns>Always <c>true</c>.</returns>
		public bool UpdateWorkflowChildNotifications(string applicationId, string itemId, string sourceType, string permissions)
		{
			var workflowNotifications = new WFM.DataService.PersistenceHelper.PersistNotifications(dbProvider, CurrentUser);
			IDictionary<string, TemplateObjectPermission> notificationSettings = null;

			// Same rule as the root update: empty text sends null settings, otherwise the JSON is
			// read as a map from string keys to permissions.
			if (permissions.Length > 0)
			{
				var jsSerializer = new JavaScriptSerializer();
				notificationSettings = jsSerializer.Deserialize<IDictionary<string, TemplateObjectPermission>>(permissions);
			}

			workflowNotifications.UpdateWorkflowChildNotifications(notificationSettings, applicationId, itemId, sourceType);

			return true;
		}

		/// <summary>
		/// Inserts the notificationfor user.
		/// </summary>
		/// <param name="objectNotifications">The object notifications.</param>
		/// <returns>The result reported by the notification persistence helper.</returns>
		public bool InsertNotificationforUser(WorkflowObjectNotification objectNotifications)
		{
			var workflowNotifications = new WFM.DataService.PersistenceHelper.PersistNotifications(this.dbProvider, this.CurrentUser);
			return workflowNotifications.InsertNotificationforUser(objectNotifications);
		}

		/// <summary>
		/// Overrides the notifications.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="isInherit">if set to <c>true</c> [is inherit].</param>
		public void OverrideNotifications(string applicationId, bool isInherit)
		{
			// True runs the two Override calls with the application's project id; false runs the
			// two Inherit calls. Application-level email settings are handled before item-level
			// ones in both branches.
			if (isInherit)
			{
				// Loaded only to read its ProjectID for the override calls.
				var application = new AMSBusinessLayer.Application(dbProvider, applicationId);

				//Override Email settings at Application Level.
				ApplicationEmail.OverrideProjectNotifications(dbProvider, application.ProjectID, applicationId);

				ApplicationItemEmail.OverrideProjectNotifications(dbProvider, application.ProjectID, applicationId);
			}
			else
			{
				//Inherit from Project/Workflow.
				ApplicationEmail.InheritProjectNotifications(dbProvider, applicationId);
				ApplicationItemEmail.InheritProjectNotifications(dbProvider, applicationId);
			}
		}

		/// <summary>
		/// Gets the external email address.
		/// </summary>
		/// <returns>IEnumerable&lt;SelectListItem&gt;.</returns>
		public IEnumerable<System.Web.Mvc.SelectListItem> GetExternalEmailAddress()
		{
			// Columns are aliased to Value and Text, the SelectListItem property names.
			string strSql = "select ExternalEmailId as Value, ExternalEmailAddress as Text from ams_EmailRepository";
			return base.GetGridResults<System.Web.Mvc.SelectListItem>(strSql);
		}

		/// <summary>
		/// Emails the notification inheritance.
		/// </summary>
		/// <param name="notifications">The notifications.</param>
		/// <returns>The result reported by the notification persistence helper.</returns>
		public bool EmailNotificationInheritance(WorkflowObjectNotification notifications)
		{
			var lookups = new WFM.DataService.PersistenceHelper.PersistNotifications(this.dbProvider, this.CurrentUser);
			return lookups.EmailNotificationInheritance(notifications);
		}

		/// <summary>
		/// Removes the subscriber item notification.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <param name="subscriberId">The subscriber identifier.</param>
		/// <param name="itemId">The item identifier.</param>
		/// <param name="sourceType">Type of the source.</param>
		/// <returns>The result reported by the notification persistence helper.</returns>
		public bool RemoveSubscriberItemNotification(string applicationId, string subscriberId, string itemId, string sourceType)
		{
			var lookups = new WFM.DataService.PersistenceHelper.PersistNotifications(this.dbProvider, this.CurrentUser);
			return lookups.RemoveSubscriberItemNotification(applicationId, subscriberId, itemId, sourceType);
		}

		/// <summary>
		/// Gets the step.
		/// </summary>
		/// <param name="stepID">The step identifier.</param>
		/// <returns>WFSteps.</returns>
		public WFSteps GetStep(string stepID)
		{
			// Joins the step template to its phase template. LimitToAssingedUsers, RiskPeriod and
			// DuePeriod default to 0 through ISNULL; the other converted columns have no default.
			var strSql = "Select Phases.WFMajorItemId,Phases.TemplateID," +
				"Steps.WFMinorItemId,Steps.WFMinorItemDesc,Phases.WFMajorItemName,ISNULL(Steps.LimitToAssingedUsers,0) LimitToAssingedUsers, " +
				" Steps.SortOrder,Steps.WFMinorItemType,Steps.ConditionStatus,Steps.ConditionItemID,Steps.TrackSLA, ISNUll(Steps.RiskPeriod,0) RiskPeriod,ISNULL(Steps.DuePeriod,0) DuePeriod,Steps.SelectionValue ,Steps.Required,Steps.TrackStepSLA " +
				" from [dbo].[AMS_WFMinorItemTpl] Steps with (nolock) " +
				"inner join [dbo].[AMS_WFMajorItemTpl] phases with (nolock) on Steps.WFMajorItemID = phases.WFMajorItemID " +
				" Where Steps.WFMinorItemId = '" + SqlQuote(stepID) + "'";

			// The step id is matched exactly, so the list holds at most the rows of that one step.
			var wfSteps = dbProvider.ExecuteDataset(CommandType.Text, strSql).Tables[0].AsEnumerable()
					.Select(item => new WFSteps
					{
						PhaseID = item["WFMajorItemId"].ToString(),
						PhaseName = item["WFMajorItemName"].ToString(),
						TemplateID = item["TemplateId"].ToString(),
						SortOrder = Convert.ToInt32(item["SortOrder"]),
						StepType = Convert.ToInt32(item["WFMinorItemType"]),
						StepName = item["WFMinorItemDesc"].ToString(),
						StepID = item["WFMinorItemId"].ToString(),
						IsRequired = Convert.ToBoolean(item["Required"]),
						HasConditionStatus = Convert.ToBoolean(item["ConditionStatus"]),
						HasSelectionValue = item["SelectionValue"].ToString(),
						TrackSLA = Convert.ToBoolean(item["TrackSLA"]),
						TrackStepSLA = Convert.ToBoolean(item["TrackStepSLA"]),
						DuePeriodDays = Convert.ToInt32(item["DuePeriod"]),
						RiskPeriodDays = Convert.ToInt32(item["RiskPeriod"]),
                        LimitToAssingedUsers = Convert.ToBoolean(item["LimitToAssingedUsers"])
					}).ToList();

			// Returns null when no step has this id.
			return wfSteps.FirstOrDefault();
		}

		#region ASpackager integration



		/// <summary>
		/// Gets the name of the existing package.
		/// </summary>
		/// <param name="packageRowId">The package row identifier.</param>
		/// <returns>System.String.</returns>
		private string GetExistingPackageName(int packageRowId)
		{
			string packageName = string.Empty;

			// Package rows whose Flags value is in the listed set are named by ProductName plus
			// the package type's FileExtension; any other row uses OriginalMsiFileName. The row id
			// is an int, so it is interpolated without SqlQuote.
			var strSql = $@"select CASE WHEN cp.Flags IN (65536,131072,262144,524288,8388608,1024) THEN Convert(nvarchar(250),cp.ProductName)+'.'+ Convert(nvarchar(250),spt.FileExtension)   ELSE cp.OriginalMsiFileName END as PackageName from cstblPackage cp inner join ASCMSupportedPackageTypes spt on spt.OID = cp.PkgType where cp.RowID='{packageRowId}'";
			var result = dbProvider.ExecuteScalar(CommandType.Text, strSql);

			// No row, a null value or an empty name all give an empty string.
			if (result != null && !string.IsNullOrEmpty(result.ToString()))
			{
				packageName = result.ToString();
			}
			return packageName;
		}

		/// <summary>
		/// Gets the uploadfilesfor application.
		/// </summary>
		/// <param name="ApplicationId">The application identifier.</param>
		/// <returns>IEnumerable&lt;ASUploadPackage&gt;.</returns>
		public IEnumerable<ASUploadPackage> GetUploadfilesforApplication(string ApplicationId)
		{
			// Returns every recorded upload path for the application; GetFileListfromUNCpath
			// compares these paths with the files it finds.
			var strSql = $@"SELECT ASIntRefId,ApplicationID,ApplicationItemID,UploadPath,Reftype FROM AMS_ASIntegrationReferencePath  WHERE  ApplicationID = '{SqlQuote(ApplicationId)}'";
			return base.GetGridResults<ASUploadPackage>(strSql);
		}


		/// <summary>
		/// Updates the package upload table.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <param name="existingPackages">The existing packages.</param>
		/// <param name="appId">The application identifier.</param>
		/// <param name="transformFiles">The transform files.</param>
		public void UpdatePackageUploadTable(WFM.Data.ViewModels.DataItem field, IEnumerable<ASUploadPackage> existingPackages, string appId, TransfomrFileList[] transformFiles = null)
		{
			// The single quote character, used to decide whether the package name needs its quotes
			// doubled.
			char sinquote = '\x27';

			// Existing rows are matched by exact UploadPath; for type "19" the match is redone
			// below once the value holds a name instead of a row id.
			var package = existingPackages.Where(m => m.UploadPath.Equals(field.Value)).FirstOrDefault();


			// Stored in Reftype: 1 for a plain upload path, 2 for a package picked by row id.
			int fileType = 1;
			int packageTypeId = 0;

			// For MinorType "19", field.Value holds a package row id: int.Parse throws on
			// non-numeric text, and the value is then replaced by the package name, so the
			// caller's field keeps the name afterwards.
			if (field.MinorType == "19")
			{
				fileType = 2;
				packageTypeId = int.Parse(field.Value);
				field.Value = this.GetExistingPackageName(packageTypeId);
				package = existingPackages.Where(m => m.UploadPath.Equals(field.Value)).FirstOrDefault();

				// Quotes are doubled here by hand, so the next line does not escape type "19"
				// values a second time; O'Brien.msi is stored as O''Brien.msi once.
				if (!string.IsNullOrEmpty(field.Value) && field.Value.IndexOf(sinquote) > -1)
				{
					field.Value = field.Value.Replace("'", "''");
				}
			}
			// Other types are escaped through SqlQuote at this point, leaving field.Value
			// unchanged for them.
			var uploadPath = field.MinorType == "19" ? field.Value : SqlQuote(field.Value);
			// No matching row means a new reference row with a fresh id; packageTypeId stays 0 for
			// types other than "19".
			if (package == null)
			{
				// This id links the reference row to its transform rows and, for type "19", to its
				// status row.
				var guid = Guid.NewGuid().ToString();
				var strSql =
					$@"INSERT INTO  [dbo].[AMS_ASIntegrationReferencePath]   ([ASIntRefId],[ApplicationID],[ApplicationItemID],[UploadPath],[Reftype],[PackageRowId]) VALUES('{guid}','{SqlQuote(appId)}','{SqlQuote(field.AppItemID)}','{uploadPath}','{fileType}',{packageTypeId})";
				var result = dbProvider.ExecuteScalar(CommandType.Text, strSql);

				//Add Transform files

				if (transformFiles != null)
				{
					var strTransformSql = string.Empty;

					// The transform entry is picked by FileName equal to the current field value,
					// which for type "19" is the escaped package name; each of its files gets its
					// own row that carries the new reference id.
					var transForm = transformFiles.Where(m => m.FileName.Equals(field.Value) && !string.IsNullOrEmpty(m.FileName)).FirstOrDefault();

					if (transForm != null && transForm.TransformFiles != null)
					{
						foreach (var item in transForm.TransformFiles)
						{
							strTransformSql = $"insert into AMS_AsIntegrationTransformFiles values(NEWID(),'{guid}','{SqlQuote(appId)}','{SqlQuote(field.AppItemID)}','{SqlQuote(item)}')";
							result = dbProvider.ExecuteScalar(CommandType.Text, strTransformSql);
						}
					}

				}
				// Package selections also get a status row that uses the new id as both ProcessID
				// and ASIntRefId, an all-zero ExecMethodID, and 0 for PackageStatus and
				// ASFunction.
				if (field.MinorType == "19")
				{
					strSql = "insert into AMS_AsIntegrationStatus ([ProcessID],ASIntRefId,ApplicationId,ApplicationItemID,WFMMIniorId,ExecMethodID,PackageStatus,PackageRowID,ASFunction)  values('{0}','{1}','{2}','{3}','{4}','{5}',{6},{7},{8})";
					strSql = string.Format(strSql, guid, guid, SqlQuote(appId), SqlQuote(field.AppItemID), SqlQuote(field.WFMMIniorId), Guid.Empty.ToString(), 0, packageTypeId, 0);
					result = dbProvider.ExecuteScalar(CommandType.Text, strSql);
				}
			}
			else
			{
				// An existing row changes its path and package id only while ImportStatus is null
				// or 0, so rows already imported keep their values.
				var strSql = $@"update [AMS_ASIntegrationReferencePath] set [UploadPath]='{uploadPath}',PackageRowId={packageTypeId} where [ASIntRefId] ='{SqlQuote(package.ASIntRefId)}' and (ImportStatus is null or ImportStatus = 0)";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSql);
				// The status row receives the package id only when it has none yet; a package id
				// already set is kept.
				strSql = $@"update [AMS_AsIntegrationStatus] set PackageRowId={packageTypeId} where [ASIntRefId] ='{SqlQuote(package.ASIntRefId)}' and (PackageRowId is null or PackageRowId =0) ";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSql);
			}



		}
		/// <summary>
		/// Updates the publish package.
		/// </summary>
		/// <param name="field">The field.</param>
		/// <param name="appId">The application identifier.</param>
		public void UpdatePublishPackage(WFM.Data.ViewModels.DataItem field, string appId)
		{

			// A nonzero PackagerRowId adds a publish row flagged ToPublish = 1, naming the
			// distribution after the field value.
			if (field.PackagerRowId != 0)   // Add and Edit Cases
			{
				var strSql = $"Insert into AMS_PackagePublish (PublishId,ApplicationId,PackageId,DistributionItemId,ToPublish,DistributioName,ApplicationItemId)  values (Newid(),'{SqlQuote(appId)}',{field.PackagerRowId},'{SqlQuote(field.ASIntRefId)}',1,'{SqlQuote(field.Value)}','{SqlQuote(field.AppItemID)}')";
				dbProvider.ExecuteScalar(CommandType.Text, strSql);
			}
			else   // Delete Case
			{
				// With no package id, the method first counts the application's reference rows
				// that have a Distributeconid.
				var strqCount = $"Select Count(*) from AMS_ASIntegrationReferencePath where ApplicationID='{SqlQuote(appId)}' and Distributeconid is not null";

				var countResult = dbProvider.ExecuteScalar(CommandType.Text, strqCount);
				int res = 0;
				// Text that fails to parse leaves res at 0, which skips the copy below.
				int.TryParse(countResult.ToString(), out res);
				if (res > 0)  // There are packages
				{

					// Copies every reference row of the application, not only those counted above,
					// into new rows with new ids, the field's AppItemID and PublishStatus reset to
					// 0.
					var strSql = $@" insert into AMS_ASIntegrationReferencePath (ASIntRefId,ApplicationID,ApplicationItemID,UploadPath,Reftype,PackageRowId,ImportStatus,PublishStatus,DestinationPath, SubFolder,CreateDate)  SELECT NewiD(), ApplicationID, '{SqlQuote(field.AppItemID)}', UploadPath, Reftype, PackageRowId, ImportStatus, 0 PublishStatus, DestinationPath, SubFolder, CreateDate  FROM AMS_ASIntegrationReferencePath where ApplicationID = '{SqlQuote(appId)}'";
					var result = dbProvider.ExecuteScalar(CommandType.Text, strSql);


				}

			}
		}


		/// <summary>
		/// Gets the existing packagefor application.
		/// </summary>
		/// <param name="applicationId">The application identifier.</param>
		/// <returns>IEnumerable&lt;ASUploadPackage&gt;.</returns>
		public IEnumerable<ASUploadPackage> GetExistingPackageforApplication(string applicationId)
		{
			// Names follow the same Flags rule as GetExistingPackageName. The inner join on the
			// package type drops rows that have no matching package even though the package join
			// is an outer join.
			var strSql =
				$"SELECT ASIntRefId, RowId  PackageRowID,CASE WHEN p.Flags IN (65536,131072,262144,524288,8388608,1024) THEN Convert(nvarchar(250),p.ProductName)+'.'+ Convert(nvarchar(250),spt.FileExtension)   ELSE p.OriginalMsiFileName END as ProductName from dbo.AMS_ASIntegrationReferencePath left outer join dbo.cstblPackage p on p.rowid=PackageRowID inner join ASCMSupportedPackageTypes spt on spt.OID = p.PkgType where PackageRowID is not null and ApplicationId = '{SqlQuote(applicationId)}' ";
			return base.GetGridResults<ASUploadPackage>(strSql);
		}

		/// <summary>
		/// Gets the file listin UNCPATH.
		/// </summary>
		/// <param name="appId">The application identifier.</param>
		/// <returns>FilesListinUncpath.</returns>
		public FilesListinUncpath GetFileListfromUNCpath(string appId)
		{

			var filesList = new FilesListinUncpath();
			// Impersonation is attempted first; if it fails, only the error text and an empty list
			// are returned.
			var user = new ImpersonateUser(dbProvider);

			if (user.Impersonate())
			{
				// Its return value is not used; the call comes before GetTargetFolder.
				GetWorkflowModel(appId);
				var targetUUID = GetTargetFolder(appId);
				if (!string.IsNullOrEmpty(targetUUID))
				{
					// UncPath first holds the configured share root, which must exist; it is then
					// replaced by the target folder.
					filesList.UncPath = GetConfigurationValue("UNCSharePath");

					if (Directory.Exists(filesList.UncPath))
					{
						if (Directory.Exists(targetUUID))
						{
							filesList.UncPath = targetUUID;
							var strSupportedFormat = GetConfigurationValue("ASImportFormats");
							if (!string.IsNullOrEmpty(strSupportedFormat))
							{
								// ASImportFormats is a comma list, trimmed and lowercased; a file
								// is kept when its lowercased full path ends with any entry, so
								// "msi, .mst" keeps setup.MSI and also any name ending in the
								// letters msi.
								var allowedExtensions = strSupportedFormat.Split(',').Select(m => m.Trim().ToLower()).ToArray();
								try
								{
									filesList.FilesList = Directory.EnumerateFiles(targetUUID).Where(file => allowedExtensions.Any(file.ToLower().EndsWith)).Select(m => new UncFileProerties { FineName = m, Status = WFMEnums.FileImportStatus.New, FilePath = m }).ToList();

								}
								catch (Exception ex)
								{
									WebTrace.Instance.LogError(ex);
									// An enumeration failure is logged and leaves an error text
									// and an empty list, so the completion marking below is
									// skipped.
									filesList.ErrorText = string.Format("Failed to impersonate user {0}", user.UserName);
									filesList.FilesList = new List<UncFileProerties>();
								}
							}
							else
							{
								// With no configured formats, every file in the folder is listed.
								filesList.FilesList = Directory.EnumerateFiles(targetUUID).Select(m => new UncFileProerties { FineName = m, Status = WFMEnums.FileImportStatus.New, FilePath = m }).ToList();
							}
						}
						else
						{
							filesList.UncPath = targetUUID;
							filesList.ErrorText = $@"Folder [{filesList.UncPath}] doesnot exists please verify";
							filesList.FilesList = new List<UncFileProerties>();
						}

						// Files start as New; a file whose full path equals a stored UploadPath is
						// marked Completed and carries that row's ASIntRefId.
						if (filesList.FilesList.Any())
						{
							filesList.FilesUploadedForApplications = GetUploadfilesforApplication(appId);

							if (filesList.FilesUploadedForApplications.Any())
							{
								// Items already exists in the udpload table
								foreach (var packageItem in filesList.FilesUploadedForApplications)
								{
									var item = filesList.FilesList.Where(m => m.FilePath.Equals(packageItem.UploadPath)).FirstOrDefault();
									if (item != null)
									{
										item.Status = WFMEnums.FileImportStatus.Completed;
										item.ASIntRefId = packageItem.ASIntRefId;
									}
								}
							}
						}
						else if (string.IsNullOrEmpty(filesList.ErrorText))//Display the reason for no visible files
						{
							filesList.ErrorText = $@"There are no supported files in the folder<br/>Copy files to be uploaded to {targetUUID}";
						}

					}
					else
					{
						// Reached when the configured share root does not exist, including when no
						// value is configured.
						filesList.ErrorText = string.Format("UNC Share path not defined Please define under Company Preferences");
						filesList.FilesList = new List<UncFileProerties>();
					}
				}
				else
				{
					// An empty target folder stops before the share is checked.
					filesList.ErrorText = string.Format("UNC Base folder not defined");
					filesList.FilesList = new List<UncFileProerties>();
				}
			}
			else
			{
				filesList.ErrorText = string.Format("Failed to impersonate user {0}", user.UserName);
				filesList.FilesList = new List<UncFileProerties>();
			}


			return filesList;
		}

		/// <summary>
		/// Gets the supported extensions.
		/// </summary>
		/// <returns>data.</returns>
		private data GetSupportedExtensions()
		{
			// Reads App_Data/SupportExtensions.xml under the application base directory; a missing
			// file makes the StreamReader constructor throw.
			var path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SupportExtensions.xml");
			var localdata = new data();

			XmlSerializer serializer = new XmlSerializer(typeof(data));
			StreamReader reader = new StreamReader(path);

			localdata = (data)serializer.Deserialize(reader);
			return localdata;
		}
		/// <summary>
		/// Gets the transform files.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="appid">The appid.</param>
		/// <returns>FilesListinUncpath.</returns>
		public FilesListinUncpath GetTransformFiles(string fileName, string appid)
		{
			var filesList = new FilesListinUncpath();
			var user = new ImpersonateUser(dbProvider);
			var suppList = GetSupportedExtensions();


			// The dot is removed, so setup.msi gives msi; a name without an extension gives an
			// empty string and skips the replace.
			var ext = Path.GetExtension(fileName);
			if (ext.IndexOf('.') != -1)
				ext = ext.Replace('.', ' ').Trim();

			var allowedExtensions = new string[] { };

			// Mainext must match exactly, including case; with no match the allowed list stays
			// empty and no files are returned.
			if (suppList.SupportedExt.Where(m => m.Mainext.Equals(ext)).FirstOrDefault() != null)
			{
				allowedExtensions = suppList.SupportedExt.Where(m => m.Mainext.Equals(ext)).FirstOrDefault().SupportFormat;
			}


			// Uses the same impersonation and target-folder steps as GetFileListfromUNCpath, but
			// checks no folder for existence; failed impersonation or an empty target leaves
			// FilesList unset.
			if (user.Impersonate())
			{
				GetWorkflowModel(appid);
				var targetUUID = GetTargetFolder(appid);
				if (!string.IsNullOrEmpty(targetUUID))
				{
					filesList.UncPath = GetConfigurationValue("UNCSharePath");

					// Unlike the main listing, extensions are not lowercased here, so only
					// lowercase entries in SupportFormat can match.
					filesList.FilesList = Directory.EnumerateFiles(targetUUID).Where(file => allowedExtensions.Any(file.ToLower().EndsWith)).Select(m => new UncFileProerties { FineName = m, Status = WFMEnums.FileImportStatus.New, FilePath = m }).ToList();
				}
			}
			return filesList;
		}


		/// <summary>
		/// Gets the name of the as property.
		/// </summary>
		/// <param name="propertyId">The property identifier.</param>
		/// <returns>System.String.</returns>
		public string GetAsPropertyName(string propertyId)
		{
			// An empty string is returned when the id has no row or its name is null or empty.
			string propertyName = string.Empty;
			var strSql = $@"select PropertyName from dbo.AMS_AsIntegrationProperties where PropertyId='{SqlQuote(propertyId)}'";
			var result = dbProvider.ExecuteScalar(CommandType.Text, strSql);

			if (result != null && !string.IsNullOrEmpty(result.ToString()))
			{
				propertyName = result.ToString();
			}

			return propertyName;


		}

		/// <summary>
		/// Checks the and get package properties forstep.
		/// </summary>
		/// <param name="applicationItemId">The application item identifier.</param>
		/// <param name="applicationId">The application identifier.</param>
		/// <returns>IEnumerable&lt;AsPackageProperty&gt;.</returns>
		public IEnumerable<AsPackageProperty> CheckandGetPackagePropertiesforStep(string applicationItemId, string applicationId)
		{
			// Walks from the application item to a data template of DataType 21, then to its text
			// template, whose MinorItemText holds a property id; the property name comes from that
			// id and the value from the item's DataText.
			var strSql =
				$"SELECT AIP.PropertyName,AI.DataText as PropertyValue FROM AMS_ApplicationItem  AI INNER JOIN AMS_DataMinorItemTpl DMI ON DMI.DataMinorItemID = AI.ItemID AND DMI.DataType = 21 INNER JOIN  AMS_DataMinorItemTextTpl DTX ON dtx.DataMinorItemID = DMI.DataMinorItemID INNER JOIN  AMS_AsIntegrationProperties AIP ON AIP.PropertyId = DTX.MinorItemText WHERE AI.ApplicationID = '{SqlQuote(applicationId)}' AND AI.ApplicationItemID = '{SqlQuote(applicationItemId)}' ";
			return base.GetGridResults<AsPackageProperty>(strSql);
		}




	

		/// <summary>
		/// Sets the AS package propery.
		/// </summary>
		/// <param name="propertyNameValues">The property name values.</param>
		/// <param name="PackageRowId">The package row identifier.</param>
		/// <returns>ASResponseResults.</returns>
		public ASResponseResults SetASPackagePropery(IEnumerable<KeyValuePair<string, string>> propertyNameValues, string PackageRowId)
		{

			// One executor is reused for every pair, run under the current user's PersonID with
			// the API method set from GetASMethod(4).
			ASApiExecutor ase = new ASApiExecutor(this.dbProvider, this.CurrentUser.PersonID);
			ase.ApiMethods = GetASMethod(4); // set property

			// Stays null when no pairs are given.
			ASResponseResults result = null;

			// Each pair makes one API call with parameter 0 the package row id, 1 the property
			// name and 2 its value; the parameter list is replaced on each pass.
			foreach (var item in propertyNameValues)
			{
				List<AsApiParameters> parameters = new List<AsApiParameters>();
				AsApiParameters param = new AsApiParameters { ParameterIndex = 0, ParameterValue = PackageRowId };
				parameters.Add(param);

				param = new AsApiParameters { ParameterIndex = 1, ParameterValue = item.Key };
				parameters.Add(param);

				param = new AsApiParameters { ParameterIndex = 2, ParameterValue = item.Value };
				parameters.Add(param);

				ase.ApiParameters = parameters;

				result = ase.ExecuteApi();

			}
			// Only the last call's result is returned, so with two pairs the first result is
			// discarded.
			return result;
		}

		#endregion
		#endregion functions










	}
}
