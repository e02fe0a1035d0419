/*
 * Maps stored template data-group and data-element records onto view models and hands template,
 * phase, step, data-group, data-element, permission and notification edits to persistence helpers,
 * building a new helper from dbProvider and CurrentUser on each call. It also lists templates a
 * company can copy, then copies one either into the current database under a new name or into SQL
 * text returned by reference. For test runs, IsTemplateValid checks the template's structure and
 * writes HTML-formatted messages into m_sbError. CreateTestContract then removes old test
 * contracts and inserts a new one, and CreateTestApplication opens an application on that
 * contract, in that order. Most lookups build SQL text by joining in values passed through
 * EscapeSqlValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using WFM.Data;
using WFM.Data.ViewModels;
using AdminStudio.Trace;
using AMSBusinessLayer;
using System.Data;
using CopyTemplate = WFM.Data.ViewModels.CopyTemplate;
using System.Text;
using System.Web;
using AMSWebApplication;
using System.Configuration;

namespace WFM.DataService
{
    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {
        #region [private fuctions]

        /// <summary>
        /// Get Data groups data model from native date model
        /// </summary>
        /// <param name="DataGroupItem">DataMajorItemTpl object</param>
        /// <returns>Data group </returns>
        TemplateDataMajorItem GetDataGroupFromNativeObject(DataMajorItemTpl DataGroupItem)
        {
            // Copies each field one to one. The integer DataMajorItemType is cast straight to the
            // enum, and a C# enum cast does not check range, so a stored value with no named
            // member still converts and reaches the view model as a bare number.
            return new TemplateDataMajorItem
            {
                DataMajorItemID = DataGroupItem.DataMajorItemID,
                TemplateID = DataGroupItem.TemplateID,
                DataMajorItemName = DataGroupItem.DataMajorItemName,
                DataMajorItemSampleFileURL = DataGroupItem.DataMajorItemSampleFileURL,
                DataMajorItemType = (WFMEnums.TemplateDataGroupType)(DataGroupItem.DataMajorItemType),
                DataMinorCnt = DataGroupItem.DataMinorCnt,
                SortOrder = DataGroupItem.SortOrder,
                ConditionStatus = DataGroupItem.ConditionStatus,
                ConditionItemID = DataGroupItem.ConditionItemID,
                SelectionValue = DataGroupItem.SelectionValue,
                UsedByWF = DataGroupItem.UsedByWF
            };
        }

        /// <summary>
        /// Get data element from dbdata model
        /// </summary>
        /// <param name="DbDataElement">DataMinorItemTpl object</param>
        /// <returns>data element</returns>
        TemplateDataMiniorItem GetDataElementFromDBObject(DataMinorItemTpl DbDataElement)
        {
            // A field-by-field copy. Only SelectionValue changes name, becoming SelectionText.
            // DataType is cast to TemplateElementType without a range check, like the data group
            // type above.
            return

                new TemplateDataMiniorItem
                {
                    DataMinorItemID = DbDataElement.DataMinorItemID,
                    DataMajorItemID = DbDataElement.DataMajorItemID,
                    DataMinorItemDesc = DbDataElement.DataMinorItemDesc,
                    DataMajorItemNameEscaped = DbDataElement.DataMajorItemNameEscaped,
                    DataMinorItemDescEscaped = DbDataElement.DataMinorItemDescEscaped,
                    DataMinorItemExtDesc = DbDataElement.DataMinorItemExtDesc,
                    DataType = (WFMEnums.TemplateElementType)(DbDataElement.DataType),
                    Required = DbDataElement.Required,
                    SortOrder = DbDataElement.SortOrder,
                    IsCondition = DbDataElement.IsCondition,
                    ConditionStatus = DbDataElement.ConditionStatus,
                    ConditionItemID = DbDataElement.ConditionItemID,
                    SelectionText = DbDataElement.SelectionValue,
                    Validate = DbDataElement.Validate,
                    ValidationExpression = DbDataElement.ValidationExpression,
                    InputFileName = DbDataElement.InputFileName,
                    ColumnValueName = DbDataElement.ColumnValueName,
                    HelpText = DbDataElement.HelpText,
                    Validation = DbDataElement.Validation,
                    SupportAutoRollback = DbDataElement.SupportAutoRollback,
                    DataMinorItemInternalDesc = DbDataElement.DataMinorItemInternalDesc
                };

        }


        
        /// <summary>
        /// Turns every double quote into a single quote. For example, the text say "hi" becomes say
        /// 'hi'. Null and empty input come back unchanged because of the guard.
        /// </summary>
        string ReplaceDoubleQuotestoSingle(string SQLQuery)
        {
            if (!string.IsNullOrEmpty(SQLQuery))
            {
                SQLQuery = SQLQuery.Replace("\"", "'");
            }

            return SQLQuery;
        }


        #endregion

        /// <summary>
        /// UpdateTemplate
        /// </summary>
        /// <param name="template">template to save</param>
        public bool UpdateTemplate(TemplateMain template)
        {
            // Whatever EditTemplate reports is passed back unchanged. The insert and delete
            // methods below follow the same pattern with their own helper calls.
            var persist = new PersistenceHelper.PersistTemplate(dbProvider, CurrentUser);
            return persist.EditTemplate(template);
        }

        public TemplateMain InsertTemplate(TemplateMain template)
        {
            var persist = new PersistenceHelper.PersistTemplate(dbProvider, CurrentUser);
            return persist.InsertTemplate(template);
        }
        public bool DeleteTemplate(string templateId)
        {
            var persist = new PersistenceHelper.PersistTemplate(dbProvider, CurrentUser);
            return persist.DeleteTemplate(templateId);
        }
        #region Template Phase
        /// <summary>
        /// Reports true whenever UpdateWFMajor returns normally. Any exception from the helper
        /// propagates to the caller rather than producing false.
        /// </summary>
        public bool UpdateTemplatePhase(TemplatePhase templatephase)
        {
            bool datainsertd = false;
            var majorphase = new PersistenceHelper.WFMTemplatePhase(dbProvider, CurrentUser);
            majorphase.UpdateWFMajor(templatephase);
            datainsertd = true;

            return datainsertd;
        }
        public TemplatePhase InsertTemplatePhase(TemplatePhase templatephase)
        {
            // Only WFMajorItemID is filled in on the returned phase, using the id from
            // InsertWFMajor. Every other property keeps the default of a fresh TemplatePhase, so
            // callers needing names or order must keep the object they passed in.
            var responsephase = new TemplatePhase();
            var majorphase = new PersistenceHelper.WFMTemplatePhase(dbProvider, CurrentUser);
            responsephase.WFMajorItemID = majorphase.InsertWFMajor(templatephase);
            return responsephase;
        }
        public bool DeleteTemplatePhase(string wfmMajorId)
        {
            // The result is a fixed true. Failure can only surface as an exception from
            // DeleteTemplatePhase.
            var majorphase = new PersistenceHelper.WFMTemplatePhase(dbProvider, CurrentUser);
            majorphase.DeleteTemplatePhase(wfmMajorId);
            return true;
        }
       
        #endregion
        #region Template Step
        public bool UpdateTemplateStep(TemplateStep templateStep)
        {
            var minorphase = new PersistenceHelper.PersistsWFMMiniorItem(dbProvider, CurrentUser);

            // Before persisting, the step is given the current email template list fetched through
            // BLogicImpl for this user. UpdateMinorItem therefore receives the step with that list
            // already attached.
            var blogic = new BLogicImpl(CurrentUser);
            templateStep.EmailTemplates = blogic.EmailTemplateService.GetEmailTemplates();


            minorphase.UpdateMinorItem(templateStep);
            return true;
        }

        public TemplateStep InsertTemplateStep(TemplateStep templateStep)
        {
            // Same ordering as the update: attach the email templates first, then insert. The step
            // returned by InsertMinorItem is passed straight back.
            var blogic = new BLogicImpl(CurrentUser);
            templateStep.EmailTemplates = blogic.EmailTemplateService.GetEmailTemplates();
            var minorphase = new PersistenceHelper.PersistsWFMMiniorItem(dbProvider, CurrentUser);
            return minorphase.InsertMinorItem(templateStep);
        }

        public bool DeleteTemplateStep(TemplateStep templateStep)
        {
            // Returns true unless DeleteMiniorItem throws.
            var minorphase = new PersistenceHelper.PersistsWFMMiniorItem(dbProvider, CurrentUser);
            minorphase.DeleteMiniorItem(templateStep);
            return true;
        }
        #endregion
        #region DataGroup
        public bool UpdateDataGroup(TemplateDataMajorItem dataGroup)
        {
            var persist = new PersistenceHelper.PersistsDataGroup(dbProvider, CurrentUser);
            // The data group update and delete both return a fixed true. Errors reach the caller
            // only as exceptions.
            persist.UpdateDataGroup(dataGroup);
            return true;
        }

        public TemplateDataMajorItem InsertDataGroup(TemplateDataMajorItem dataGroup)
        {
            var persist = new PersistenceHelper.PersistsDataGroup(dbProvider, CurrentUser);
            return persist.InserDataGroup(dataGroup);
        }

        public bool DeleteDataGroup(TemplateDataMajorItem dataGroup)
        {
            var persist = new PersistenceHelper.PersistsDataGroup(dbProvider, CurrentUser);
            // Only TemplateID and DataMajorItemID are read from the passed group. Every other
            // property is ignored by the delete.
            persist.DeleteDataGroupItem(dataGroup.TemplateID, dataGroup.DataMajorItemID);
            return true;
        }
        #endregion
        #region DataElement
        public bool UpdateDataElement(TemplateDataMiniorItem dataElement)
        {
            PersistenceHelper.TemplateDataElement persist = new PersistenceHelper.TemplateDataElement(dbProvider, CurrentUser);
            // For WEBSERVICE elements, the JSON text in StrServiceMethodOptions is turned into the
            // ServiceParamOptions list before persisting. Elements of other types keep whatever
            // ServiceParamOptions already held. A deserialization error throws before the helper
            // runs.
            if (dataElement.DataType == WFM.Data.WFMEnums.TemplateElementType.WEBSERVICE)
            {
                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                dataElement.ServiceParamOptions = js.Deserialize<IEnumerable<WebserviceParam>>(dataElement.StrServiceMethodOptions);
            }
            return persist.UpdateDataElement(dataElement);
        }

        public TemplateDataMiniorItem InsertDataElement(TemplateDataMiniorItem dataElement)
        {
            PersistenceHelper.TemplateDataElement persist = new PersistenceHelper.TemplateDataElement(dbProvider, CurrentUser);
            
            // Same WEBSERVICE JSON step as the update, applied before the insert.
            if (dataElement.DataType == WFM.Data.WFMEnums.TemplateElementType.WEBSERVICE)
            {
                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                dataElement.ServiceParamOptions = js.Deserialize<IEnumerable<WebserviceParam>>(dataElement.StrServiceMethodOptions);
            }
            return persist.InsertDataElement(dataElement);
        }

        public bool DeleteDataElement(TemplateDataMiniorItem dataElement)
        {
            // Returns true unless DeleteDataMiniorItem throws.
            var persist = new PersistenceHelper.TemplateDataElement(dbProvider, CurrentUser);
            persist.DeleteDataMiniorItem(dataElement);
            return true;
        }
        #endregion

        #region Copy Template
        public CopyTemplate GetCopyTemplate(string companyId)
        {
            var copyTemplate = new CopyTemplate();

            // Fills the {0} placeholder of the sqlCopyTemplate field with the escaped company id
            // and runs it. Only the first result table is read.
            this.sqlCopyTemplate = string.Format(sqlCopyTemplate, EscapeSqlValue(companyId));
            var selectedtemplate = dbProvider.ExecuteDataset(CommandType.Text, sqlCopyTemplate).Tables[0].AsEnumerable();
            foreach (DataRow item in selectedtemplate)
            {
                SelectListItem listItem = new SelectListItem();
                // Builds the option text as owner then template name. For example, a row with
                // companyname North and TemplateName Intake gives "[Owner: North]Intake". When the
                // workflow feature is active it gives "[Owner: WFM]Intake", and the option value
                // is the TemplateID.
                listItem.Text = "[Owner: " + this.ReplaceAMSToFNWFM(item["companyname"].ToString()) + "]" + item["TemplateName"].ToString();
                listItem.Value = item["TemplateID"].ToString();
                copyTemplate.TemplatesFromList.Add(listItem);
            }
            // Target 1 selects the copy-to-name branch of SaveCopyTemplate. The first listed
            // template is preselected, and TemplateFromId stays null when the query returns no
            // rows.
            copyTemplate.Target = 1;
            var firstTemplate = copyTemplate.TemplatesFromList.FirstOrDefault();
            copyTemplate.TemplateFromId = firstTemplate != null ? firstTemplate.Value : null;
            return copyTemplate;
        }


        public bool SaveCopyTemplate(CopyTemplate copyTemplate, string userID, string userCompanyID, ref string fileContents)
        {
            // Without a source template nothing is copied and false is returned.
            if (string.IsNullOrEmpty(copyTemplate.TemplateFromId))
                return false;

            if (copyTemplate.Target == 1) //copy to name
            {
                // A copy name already used in the user's company, compared without regard to case,
                // returns false before any copy starts.
                if (TemplateNameAlreadyExists(userCompanyID, copyTemplate.TemplateCopyName))
                    return false;

                AdminStudio.Global.CopyTemplateEx oCopyTemplate = new AdminStudio.Global.CopyTemplateEx(dbProvider, copyTemplate.TemplateFromId, copyTemplate.TemplateCopyName);
                // Copies the template inside the current database under TemplateCopyName. The
                // permission and notification flags decide what else is copied with it.
                oCopyTemplate.CopyTemplateToCurrentDatabase(userID, userCompanyID, copyTemplate.IsCopyPermissions, copyTemplate.IsCopyNotification);

                return true;
            }
            else
            {
                // The file target requires TargetFileText to be non-empty. That text is only
                // checked here; the generated SQL is returned through fileContents.
                if (string.IsNullOrEmpty(copyTemplate.TargetFileText))
                    return false;

                AdminStudio.Global.CopyTemplateEx oCopyTemplate = new AdminStudio.Global.CopyTemplateEx(dbProvider, copyTemplate.TemplateFromId, copyTemplate.TemplateCopyName);
                fileContents = oCopyTemplate.CopyTemplateToSQLFile(userID, userCompanyID, copyTemplate.IsCopyPermissions, copyTemplate.IsCopyNotification);
            }
            return true;
        }

        private bool TemplateNameAlreadyExists(string companyID, string templateName)
        {
            bool ret = false;

            // Scans every template of the company and stops at the first match. For example, an
            // existing "Intake" matches a requested "INTAKE" because the ignore-case flag is true.
            foreach (AdminStudio.Data.RelationalObjects.Template item in AdminStudio.Data.RelationalObjects.Template.get_All_In_SCompany(this.dbProvider, companyID))
            {
                if (string.Compare(item.TemplateName, templateName, true) == 0)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        #endregion
        #region Copy Template
        private string ReplaceAMSToFNWFM(string strInput)
        {
            // When the Workflow feature is available, the whole input is replaced by "WFM"
            // regardless of its content. Otherwise the input is returned as given.
            if (Activation.Instance.IsAvailable(Activation.Feature.Workflow))
            {
                strInput = "WFM";
            }

            return strInput;
        }

        #endregion


        #region notify and permissions
        public bool UpdatePermissions(string ItemId, string Parentid, string templateid, string Permissions, string sourcetype)
        {
            var persist = new PersistenceHelper.PersistsTemplatePermission(dbProvider, CurrentUser);
            // The helper takes its arguments in a different order from this method: Permissions
            // first, then templateid, Parentid, ItemId and sourcetype.
            persist.UpdatePermissions(Permissions, templateid, Parentid, ItemId, sourcetype);

            return true;
        }

        public bool UpdateNotifications(string ItemId, string Parentid, string templateid, string Permissions,
            string sourcetype, string preferredRole)
        {
            var persist = new PersistenceHelper.PersistsTemplatePermission(dbProvider, CurrentUser);
            // Same reordering as UpdatePermissions, with preferredRole added as the last argument.
            persist.UpdateNotification(Permissions, templateid, Parentid, ItemId, sourcetype, preferredRole);

            return true;
        }

        public bool UpdatePhaseNotification(string templateID, string majorID, string WFMinorItemID, string roleID,
           string companyId, int notificationresult, string personid)
        {
            var persist = new PersistenceHelper.PersistsTemplatePermission(dbProvider, CurrentUser);
            // Applies one notification setting to every step of phase majorID. A non-empty
            // personid records it per user; otherwise it is recorded per role using roleID and
            // companyId. A phase with no steps writes nothing and still returns true.
            var ListWFMinorItems = WFMinorItemTpl.get_All_In_MajorItem(dbProvider, majorID);
            if (ListWFMinorItems.Count > 0)
            {
                foreach (WFMinorItemTpl item in ListWFMinorItems)
                {
                    if (!string.IsNullOrEmpty(personid))
                    {
                        //Per user notification
                        persist.UpdateUserNotification(templateID, majorID, item.WFMinorItemID, personid,
                        notificationresult);
                    }
                    else
                    {
                        //per role notification
                        persist.UpdateNotification(templateID, majorID, item.WFMinorItemID, roleID, companyId, 
                            notificationresult);
                    }
                }
            }

            return true;
        }

        public bool UpdateTemplateNotifications(string templateid, string permissios)
        {
            var persist = new PersistenceHelper.PersistTemplate(dbProvider, CurrentUser);
            IEnumerable<TemplateRootNotification> notifications = null;
            // permissios must not be null, because Length is read directly. An empty string passes
            // null notifications to the helper; any other value is parsed as a JSON array of
            // TemplateRootNotification.
            if (permissios.Length > 0)
            {

                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                notifications = js.Deserialize<IEnumerable<TemplateRootNotification>>(permissios);
            }

            persist.UpdateTemplateRootNotifications(notifications, templateid);
            return true;
        }
        #endregion
        #region Template RollBackto

        IEnumerable<SelectListItem> GetRollbackToSteps(string templateid)
        {
            // Lists every step of the template as value WFMinorItemID and text "Phase-->Step",
            // skipping phases of type 1000 or above and ordering by phase sortOrder. For example,
            // phase " Review" with step " Check" becomes "Review-->Check", because ltrim removes
            // leading spaces.
            string sqlSelect = string.Format(@"SELECT mnr.WFMinorItemID AS Value,(ltrim(Mjr.WFMajorItemName)+'-->'+ltrim(mnr.WFMinorItemDesc)) AS Text FROM AMS_WFMinorItemTpl mnr  inner join AMS_WFMajorItemTpl mjr on mnr.WFMajorItemID = mjr.WFMajorItemID  WHERE TemplateID ='{0}' AND WFMajorItemType<1000 ORDER BY mjr.sortOrder", EscapeSqlValue(templateid));
            var minorItems = GetGridResults<SelectListItem>(sqlSelect).ToList();
            // WFMEnums.EmptyKey is placed first so the list opens with that entry ahead of the
            // real steps.
            minorItems.Insert(0, WFMEnums.EmptyKey);
            return minorItems;
        }
        IEnumerable<string> GetFolowingPhase(TemplatePhase majorItem)
        {
            var folowingSteps = new List<string>();

            // A phase that is not linked to a merge yields the name of the phase before it, so the
            // list holds at most one entry. A previous id equal to the zero GUID yields an empty
            // list.
            if (majorItem.nLinkToMerge == 0)
            {
                //not Merge

                if (majorItem != null)
                {
                    if (majorItem.PreviousItemID != dbProvider.GetZeroGuid().ToString())
                    {
                        WFMajorItemTpl PreviousMajorItem = WFMajorItemTpl.get_Instance(dbProvider, majorItem.PreviousItemID);

                        if (PreviousMajorItem != null)
                        {
                            // Type 1000 is a condition phase, so the name is taken from the phase
                            // before the condition. For example, with phases B, then condition K,
                            // then C, asking for C returns ["B"].
                            if (PreviousMajorItem.WFMajorItemType == 1000)//Condition
                            {
                                WFMajorItemTpl PreviousMajorItemTemp = WFMajorItemTpl.get_Instance(dbProvider, PreviousMajorItem.PreviousItemID);

                                if (PreviousMajorItemTemp != null)
                                {
                                    folowingSteps.Add(PreviousMajorItemTemp.WFMajorItemName);
                                }

                            }

                            else
                            {
                                folowingSteps.Add(PreviousMajorItem.WFMajorItemName);
                            }


                        }
                    }

                }

            }
            else
            {
                //Merge type

                string PreviousItemID = majorItem.PreviousItemID;

                if (PreviousItemID == null || PreviousItemID.Length <= 0)
                {
                    PreviousItemID = dbProvider.GetZeroGuid().ToString();
                }
                // For a merge phase, the result is the non-empty step descriptions of the phase
                // whose id is majorItem.PreviousItemID.
                foreach (WFMinorItemTpl item in WFMinorItemTpl.get_All_In_MajorItem(dbProvider, majorItem.PreviousItemID))
                {
                    if (!string.IsNullOrEmpty(item.WFMinorItemDesc))
                    {
                        folowingSteps.Add(item.WFMinorItemDesc);
                    }
                }
            }

            return folowingSteps;
        }
        #endregion


        #region Test template implementation

        /// <summary>
        /// To create a test workflow
        /// </summary>
        /// <returns> success or error message </returns>
        public string CreateTestWorkflow(string templateId, string templateName, out bool status)
        {
            // status is true only when validation, contract creation and application creation all
            // succeed, and then the application id is returned. A failed validation returns the
            // collected HTML error text. A failed contract step returns an empty string; a failed
            // application step returns whatever id that method produced.
            status = false;
            string applicationID = string.Empty;

            // Passing true makes IsTemplateValid run every check and collect a message for each
            // failure, rather than stopping at the first.
            if (IsTemplateValid(templateId, true))
            {
                string ContractID = "";
                if (CreateTestContract(templateId, templateName, out ContractID))
                {
                    if (CreateTestApplication(ContractID, templateId, templateName, out applicationID))
                    {
                        status = true;
                        return applicationID;
                    }
                }
            }
            else
            {
                status = false;
                return m_sbError.ToString();
            }
            return applicationID;
        }

        /// <summary>
        /// To reset the test workflow
        /// </summary>
        /// <returns> success or error message </returns>
        public string ResetTestTemplate(string templateId, string templateName, out bool status)
        {
            // Existing test contracts are removed before a new test workflow is built.
            // CreateTestContract runs the same cleanup again, so the second pass finds nothing to
            // remove.
            CleanTestData(dbProvider, templateId);
            return CreateTestWorkflow(templateId, templateName, out status);
        }

        /// <summary>
        /// To clear the test workflow
        /// </summary>
        public bool ClearTestTemplate(string templateId)
        {
            CleanTestData(dbProvider, templateId);
            return true;
        }

        /// <summary>
        /// Creating the test Application
        /// </summary>
        private bool CreateTestApplication(string ContractID, string strTemplateId, string templateName, out string ApplicationID)
        {
            bool success = false;

            string strSQLSelect = "Select CompanyID from ams_contracts where ContractID ='" + EscapeSqlValue(ContractID) + "'";
            // The application is opened under the company that owns the test contract, read back
            // from ams_contracts.
            string companyID = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, strSQLSelect));

            // Single quotes are doubled before the name is handed on. For example, the template
            // name Q1's becomes Q1''s_Test_Application.
            string strAppName = templateName.Replace("'", "''") + "_Test_Application";
            string userId = CurrentUser.PersonID;
            string applicationID = AMSWebApplication.AMS_APP.CreateNewApplicationInDB(companyID, ContractID, userId, Convert.ToInt32(AMS_ENUM.ApplicationType.TestApplication), strAppName);

            // Flags the new application as a test application, in addition to the TestApplication
            // type passed when it was created.
            strSQLSelect = "Update AMS_Application set IsTestApplication=1 where Applicationid='" + EscapeSqlValue(applicationID) + "'";
            dbProvider.ExecuteNonQuery(CommandType.Text, strSQLSelect);

            var workFlowService = new WorkFlowService();
            ((ILogicService)workFlowService).CurrentUser = CurrentUser;
            //update HasAsuploadElements for the inserted record
            ((IWorkFlowService)workFlowService).HasASUploadElements(applicationID);
            // Contracts on an AS workflow get an AS project owner from the ASProjectOwner app
            // setting. An empty setting is replaced by a fixed default before SetApplicationASUser
            // runs.
            if (AMSWebApplication.AMS_APP.CheckASWorkflow(ContractID, dbProvider))
            {
                string ASProjectOwner = ConfigurationManager.AppSettings["ASProjectOwner"].ToString();
                if (ASProjectOwner == "")
                    ASProjectOwner = "admin@provider.example";
                AMSWebApplication.AMS_APP.SetApplicationASUser(applicationID, ASProjectOwner, dbProvider);
            }

            //raise the plugin event
            PlugInManager.Instance.RunAppRequestSubmitted(applicationID, strAppName, CurrentUser.PersonID);
            // The plugin event has already fired by this point. Success is decided only by whether
            // the new id differs from the zero GUID.
            if (applicationID != dbProvider.GetZeroGuid().ToString())
            {
                success = true;
            }
            ApplicationID = applicationID;

            return success;
        }

        /// <summary>
        /// To validate the Test project already exists in the database or not
        /// </summary>
        private bool IsTestDataPresent(DBProvider dbProvider, string templateID)
        {
            bool result = false;
            // A template has test data when at least one of its contracts has IsTestContract set
            // to 1.
            string selectSql = "select count(*) as cnt from ams_contracts where templateid ='" + EscapeSqlValue(templateID) +
                               "' and IsTestContract = 1";
            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, selectSql)) > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// To clean the Test data from templatename
        /// </summary>
        public void CleanTestData(DBProvider dbProvider, string templateId)
        {
            // Returns early when there are no test contracts, so the row query below runs only
            // when some exist.
            if (!IsTestDataPresent(dbProvider, templateId))
                return;

            string selectSql = "select * from ams_contracts where templateid ='" + EscapeSqlValue(templateId) +
                               "' and IsTestContract = 1";
            DataSet result = dbProvider.ExecuteDataset(CommandType.Text, selectSql);

            if (result.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow r in result.Tables[0].Rows)
                {
                    // Each test contract is deleted through Project.Delete. An exception on one
                    // row is swallowed so the remaining contracts are still processed.
                    try
                    {
                        Project p = new Project(dbProvider, r["ContractID"].ToString());
                        p.Delete();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// To get the Customer company id
        /// </summary>
        /// <returns>Empty id if the company id is null else returns the company id.</returns>
        private string getCustomerCompanyId()
        {
            string zeroID = dbProvider.GetZeroGuid().ToString();
            string customerCompanyID = zeroID;
            string serviceCompanyId = CurrentUser.CompanyId;
            // Picks the customer company that sorts first by name among those joined to the
            // current user's service company. The zero GUID is returned when there is none.
            string query = "SELECT c.CompanyName,c.CompanyID   FROM AMS_Company c, AMS_ServiceCompanyJoin sc " +
                           " WHERE c.CompanyID=sc.CompanyID  AND sc.ServiceCompanyID='" + EscapeSqlValue(serviceCompanyId) + "' order by c.CompanyName";

            DataSet set = dbProvider.ExecuteDataset(CommandType.Text, query);
            if (set != null && set.Tables.Count > 0 && set.Tables[0].Rows.Count > 0)
                customerCompanyID = set.Tables[0].Rows[0]["CompanyID"].ToString();
            return customerCompanyID;
        }

        /// <summary>
        /// To create the Test Contract
        /// </summary>
        private bool CreateTestContract(string templateId, string templateName, out string ContractID)
        {
            // Old test contracts go first. Start and end are both the current UTC time, and the
            // CPN number and description are empty.
            CleanTestData(dbProvider, templateId);
            bool success = false;
            string newContractID = dbProvider.GetNewID().ToString();
            string zeroID = dbProvider.GetZeroGuid().ToString();
            ContractID = zeroID;
            string Startdate = DateTimeHelper.GetUniversalDateTime();
            string endDate = DateTimeHelper.GetUniversalDateTime();

            string contractName = templateName + "_Test_Project";
            string CPNNumber = "";
            string Description = "";


            //get any customer company
            string customerCompanyID = getCustomerCompanyId();

            // Without a customer company no contract is inserted. The method returns false and
            // ContractID stays the zero GUID.
            if (customerCompanyID != zeroID)
            {


                // By column position, the literals set AcceptanceTermValue 15, OnlyViewAssignments
                // 0, DefaultDuePeriod 5, SendEmailWithoutWorkAssignment 0 and Disabled 1.
                // IsTestContract and EnabledForNewWorkFlows are written as 1 inside the statement
                // itself.
                string insertSql = string.Format("INSERT INTO AMS_Contracts (ContractID, CompanyID, TemplateID, DeploymentTemplateID,CPNnumber, ContractName, ContractLocator, StartDate, EndDate, PrimaryClientContact, PrimarySCContact, AcceptanceTermValue, OnlyViewAssignments, DefaultDuePeriod, SendEmailWithoutWorkAssignment, Disabled,IsTestContract,EnabledForNewWorkFlows) VALUES ('{0}', '{1}', '{2}', '{3}', N'{4}', N'{5}', N'{6}', '{7}', '{8}', '{9}', '{10}', {11}, {12}, {13}, {14}, {15},1,1)",
                    newContractID,
                    customerCompanyID,
                    EscapeSqlValue(templateId),
                    zeroID,
                    Description.Replace("'", "''"),
                    contractName.Replace("'", "''"),
                    CPNNumber.Replace("'", "''"),
                    Startdate,
                    endDate,
                    zeroID,
                    zeroID,
                    15,
                    0,
                    5,
                    0, 1);

                try
                {
                    dbProvider.ExecuteNonQuery(CommandType.Text, insertSql);
                    Project proj = new Project(dbProvider, newContractID);
                    // ContractID receives the new id only after SetRolePermissions succeeds. An
                    // exception from the insert or the permission step is swallowed, and the
                    // method then returns false.
                    if(proj !=null && proj.SetRolePermissions())
                    { 
                        success = true;
                        ContractID = newContractID;
                    }
                    
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// To Validate the template is valid or not
        /// Template should contains at least one normal data group,
        /// Every data group must contains atleast one data elements
        /// Every workflow phase must contains atleast one steps
        /// Every branch should have atleast one data entry step
        /// Every workflow steps in the branch should have next step.
        /// </summary>
        /// <returns>boolean</returns>
        public bool IsTemplateValid(string templateId, bool ErrorMessage)
        {
            // Returns false if any structural rule fails. With ErrorMessage true, every check runs
            // and appends an HTML message per problem. With ErrorMessage false, the checks inside
            // the outer block are skipped once one has failed. m_sbError is replaced on every
            // call.
            bool valid = true;
            string SQLQuery = "";
            DataSet dSet = new DataSet();
            m_sbError = new StringBuilder();
            try
            {
                //Check if Template contains at least one normal data group
                if(valid || ErrorMessage)
                {
                    // A "normal" data group is one with UsedByWF equal to 0. The template needs at
                    // least one of them.
                    SQLQuery = "SELECT DataMajorItemName FROM AMS_DataMajorItemTpl WHERE UsedByWF = 0 AND TemplateID = '" + EscapeSqlValue(templateId) + "'";
                    dSet = dbProvider.ExecuteDataset(CommandType.Text, SQLQuery);
                    if (dSet == null || dSet.Tables.Count == 0 || dSet.Tables[0].Rows.Count == 0)
                    {
                        valid = false;
                        if (ErrorMessage) { m_sbError.Append("Cannot find normal data group in template.<br>"); }
                    }
                }
               
                //Every data group must contains atleast one data elements
                SQLQuery = "SELECT DataMajorItemName FROM AMS_DataMajorItemTpl WHERE DataMinorCnt = 0 " +
                    "AND TemplateID = '" + EscapeSqlValue(templateId) + "'";
                // This query runs whether or not the earlier check failed; only how its result is
                // used depends on the flags.
                dSet = dbProvider.ExecuteDataset(CommandType.Text, SQLQuery);

                if (valid || ErrorMessage)
                {
                    if (dSet != null && dSet.Tables.Count > 0 && dSet.Tables[0].Rows.Count > 0)
                    {
                        valid = false;
                        if (ErrorMessage) 
                        {
                            foreach (DataRow dr in dSet.Tables[0].Rows)
                            {
                                // Names are HTML-encoded because the messages are HTML fragments.
                                // A name containing markup is therefore shown as text.
                                m_sbError.Append("Data Group <b>" + HttpUtility.HtmlEncode(dr["DataMajorItemName"].ToString()) +
                                    "</b> does not have data elements.<br>");
                            }

                        }
                    }

                    //Every workflow phase must contains atleast one steps
                    SQLQuery = "SELECT WFMajorItemName FROM AMS_WFMajorItemTpl WHERE WFMinorCnt = 0 " +
                        "AND TemplateID = '" + EscapeSqlValue(templateId) + "'";
                    // Flags phases whose WFMinorCnt is 0, meaning phases with no steps.
                    dSet = dbProvider.ExecuteDataset(CommandType.Text, SQLQuery);
                    if ((valid || ErrorMessage) && dSet != null && dSet.Tables.Count > 0 && dSet.Tables[0].Rows.Count > 0)
                    {
                        valid = false;
                        if (ErrorMessage)
                        {
                            foreach (DataRow dr in dSet.Tables[0].Rows)
                            {
                                m_sbError.Append("Workflow Phase <b>" + HttpUtility.HtmlEncode(dr["WFMajorItemName"].ToString()) + "</b> does not " +
                                    "have workflow steps.<br>");
                            }
                        }
                    }

                    //Every branch should have atleast one data entry step
                    SQLQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMinorItemType = 0 AND WFMajorItemID IN " +
                        "(SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID ='" + EscapeSqlValue(templateId) + "')";
                    // Steps of type 0 are data-entry steps, and at least one must exist somewhere
                    // in the template.
                    dSet = dbProvider.ExecuteDataset(CommandType.Text, SQLQuery);

                    if (valid || ErrorMessage)
                    {
                        if ((dSet == null || dSet.Tables.Count == 0 || dSet.Tables[0].Rows.Count == 0))
                        {
                            valid = false;
                            if (ErrorMessage) 
                            {
                                m_sbError.Append("Cannot find data entry workflow step in the template.<br>");
                            }
                        }
                    }

                    //Every workflow steps in the branch should have next step.
                    SQLQuery = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMinorItemType = 4 AND (NextItemID IS NULL OR NextItemID = '" + (dbProvider.GetZeroGuid().ToString()) + "') AND WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID ='" + EscapeSqlValue(templateId) + "')";
                    // Steps of type 4 are branches. A branch whose NextItemID is null or the zero
                    // GUID has no next phase.
                    dSet = dbProvider.ExecuteDataset(CommandType.Text, SQLQuery);
                    if ((valid || ErrorMessage) && dSet != null && dSet.Tables.Count > 0 && dSet.Tables[0].Rows.Count > 0)
                    {
                        valid = false;
                        if (ErrorMessage) 
                        {
                            foreach (DataRow dr in dSet.Tables[0].Rows)
                            {
                                // Looks up the phase name of each offending branch to build the
                                // message. For example, branch Fork in phase Review produces
                                // "Branch <b>Review:Fork</b> does not have a next phase.<br>".
                                SQLQuery = "SELECT WFMajorItemName FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = '" + dr["WFMajorItemID"] + "'";
                                foreach (DataRow drMajor in dbProvider.ExecuteDataset(CommandType.Text, SQLQuery).Tables[0].Rows)
                                {
                                    m_sbError.Append("Branch <b>" + HttpUtility.HtmlEncode(Convert.ToString(drMajor["WFMajorItemName"])) + ":" + HttpUtility.HtmlEncode(Convert.ToString(dr["WFMinorItemDesc"])) + "</b> does not have a next phase.<br>");
                                }

                            }

                        }
                    }

                    //Check if data group name is unique , if not throws an error
                    SQLQuery =
                        string.Format("SELECT DataMajorItemName,COUNT(*) from AMS_DataMajorItemTpl where TemplateID" +
                                      " ='{0}' GROUP BY DataMajorItemName " +
                                      " HAVING COUNT(*) > 1",
                            EscapeSqlValue(templateId));

                    // Returns each data group name used more than once. For example, two groups
                    // named Address give one row, "Address", with count 2.
                    dSet = dbProvider.ExecuteDataset(CommandType.Text, SQLQuery);

                    if ((valid || ErrorMessage) && dSet != null && dSet.Tables.Count > 0 &&
                        dSet.Tables[0].Rows.Count > 0)
                    {
                        var listduplicate = string.Empty;

                        listduplicate = "Duplicate Datagroups found, Please fix Duplicate Datatgroup names <br>";

                        // The duplicate heading is appended even when ErrorMessage is false. The
                        // per-name lines are added only when it is true.
                        m_sbError.Append(listduplicate);
                        valid = false;

                        if (ErrorMessage)
                        {
                            foreach (DataRow dr in dSet.Tables[0].Rows)
                            {
                                listduplicate = string.Format("<p> DataGroup : {0} exists multiple times  </p>",
                                    HttpUtility.HtmlEncode(dr[0].ToString()));
                                m_sbError.Append(listduplicate);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)

            {
                // An exception is logged and not rethrown. valid and the messages gathered so far
                // are returned as they stood when the error occurred.
                WebTrace.Instance.LogError(ex);
            }

            ErrorMessage = valid;

            return valid;
        }

        /// <summary>
        /// Exposes the HTML message text built by the most recent IsTemplateValid call.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.m_sbError.ToString(); }
        }
        #endregion
    }
}
