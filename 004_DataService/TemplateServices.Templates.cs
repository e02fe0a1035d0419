/*
 * Builds the view models behind the template editor from SQL text and business objects. It covers
 * template lists for a company, the role and person notification list, and the edit models for a
 * template, a phase and a step. GetTemplateForEdit is the usual entry point. It loads the phase
 * tree and the data tree, opens the first top-level node of each, then loads the template header
 * and its notifications. GetTemplatePhase and GetTemplateStepItem each start from a default model,
 * replace it with stored data in Edit mode, and then fill the select lists, conditions and
 * permissions. SQL is kept as format strings whose numbered placeholders string.Format fills, and
 * GetGridResults<T> turns a query's rows into the requested model type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using AdminStudio;
using AdminStudio.Global;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Globalization;
using System.Data;
using AMSBusinessLayer;
using System.Web.Services;
using AdminStudio.Reporting.Definition;
using System.Data.SqlClient;
using WFM.Data;
using System.Web.Mvc;
using WFM.Data.ViewModels;
using AdminStudio.Reporting;

namespace WFM.DataService
{
    /// <summary>
    /// This is the service to handle all template realted management and navigation 
    /// </summary>
    public partial class TemplateServices : LogicServiceBase<ITemplate>, ITemplate
    {
        /// <summary>
        /// Lists one company's templates, with the company ID in {0}, as a fixed set of columns
        /// from AMS_Templates.
        /// </summary>
        private const string strSqlTemplateList = " SELECT   TemplateID,SCompanyID,TemplateName,CreateDate,LastUpdate,UpdatedBy,IsInUse, TemplateType,Status,OriginalTemplateID,IsGlobal FROM  AMS_Templates WHERE SCompanyID = '{0}' ";
        /// <summary>
        /// Fragment meant to be appended after a WHERE clause, widening it with an OR test on the
        /// IsGlobal column.
        /// </summary>
        private const string templateCondition = " or IsGlobal = {0}";
        /// <summary>
        /// Flattens one template into a three-level tree inside a table variable. First comes the
        /// root row 'R' for template {0}, then phase rows 'P' (WFMajorItemType below 1000) whose
        /// parent is the template, then step rows 'S' whose parent is a phase. Each step copies its
        /// phase's PhaseSortOrder, so the final ORDER BY groups steps under their phase. Example: a
        /// phase with SortOrder 2 gives (2,0), and its steps with SortOrder 1 and 2 give (2,1) and
        /// (2,2). The root has a NULL PhaseSortOrder, and SQL Server sorts NULL first in ascending
        /// order.
        /// </summary>
        private const string strSqlTemplateTree = "DECLARE "
                                + " @TempTree TABLE (ItemId uniqueidentifier,ItemName NVARCHAR(500),ItemParent uniqueidentifier,PhaseSortOrder INT,StepSortOrder INT,NodeType NVARCHAR(10), BranchType INT) "
                                + " INSERT INTO @TempTree "
                                + "  SELECT tmpl.TemplateID AS ItemId,tmpl.TemplateName AS Name, null AS ParentId,null AS PhaseSortOrder,0 AS StepSortOrder,'R' AS NodeType,0 "
                                + " FROM AMS_Templates AS tmpl "
                                + " WHERE tmpl.TemplateID ='{0}' "


                                + " INSERT into @TempTree "
                                + " SELECT mjrtmp.WFMajorItemID AS ItemId,mjrtmp.WFMajorItemName  AS Name, mjrtmp.TemplateID AS ParentId ,mjrtmp.SortOrder,0,'P',CASE WHEN nLinkToBranch =0 AND nLinkToMerge=0 THEN 1 "
                                + " WHEN nLinkToBranch >0 THEN 2 "
                                + " WHEN nLinkToMerge>0 THEN 3 END "
                                + " from AMS_WFMajorItemTpl AS mjrtmp   "
                                + " INNER JOIN @TempTree AS tmpl ON mjrtmp.TemplateID = tmpl.ItemId and mjrtmp.WFMajorItemType < 1000 "


                                + " INSERT into @TempTree "
                                + " SELECT mnirtmp.WFMinorItemID AS ItemId,mnirtmp.WFMinorItemDesc   AS Name, mnirtmp.WFMajorItemID  AS ParentId ,tmpl.PhaseSortOrder ,mnirtmp.SortOrder,'S',0 "
                                + " FROM  AMS_WFMinorItemTpl AS mnirtmp  "
                                + " INNER JOIN  @TempTree AS tmpl ON  "
                                + "  mnirtmp.WFMajorItemID = tmpl.ItemId "

                                + " SELECT * FROM @TempTree "
                                + " ORDER BY PhaseSortOrder,StepSortOrder";

        /// <summary>
        /// Lists the phases of template {0} as Value/Text pairs, restricted to WFMajorItemType
        /// below 1000 and leaving out phase {1}, so a phase never appears in its own branch-target
        /// list.
        /// </summary>
        private const string SqlBranchPhase = "SELECT WFMajorItemID AS  Value,WFMajorItemName AS Text "
                                              + " FROM AMS_WFMajorItemTpl "
                                              + " WHERE TemplateID =  '{0}' "
                                              + " AND WFMajorItemType <1000"
                                              + " AND WFMajorItemID != '{1}'";

        /// <summary>
        /// Value/Text pairs for every condition defined on template {0}.
        /// </summary>
        private const string slqTemplateCondition = "SELECT ConditionID AS Value,ItemName As Text "
                                                    + " FROM AMS_Condition  " 
                                                    + " WHERE  TemplateID ='{0}'";


        /// <summary>
        /// Lists the options of condition {0}. The Value joins the condition ID and the option
        /// index with an underscore; ltrim turns both into strings. For example, option index 2
        /// gives "&lt;ConditionID&gt;_2".
        /// </summary>
        private const string sqlConditionOptions = "SELECT OptionContent AS Text,(ltrim(ConditionID)+'_'+ltrim(nIndex)) AS Value "
                                                    + " FROM  AMS_ConditionOption cond WHERE cond.ConditionID = '{0}'";
        /// <summary>
        /// Lists the data groups of template {0} that are flagged UsedByWF = 1, in their SortOrder.
        /// </summary>
        private const string sqldataMjorItems = "SELECT DataMajorItemID AS Value,DataMajorItemName AS Text "
                                                + "FROM AMS_DataMajorItemTpl "
                                                + "WHERE TemplateID = '{0}' AND UsedByWF = 1 ORDER BY SortOrder";


        /// <summary>
        /// Finds the conditions used by steps that sit in major items of type 1000 whose
        /// PreviousItemID is phase {0}. The nested IN subqueries walk from phase, to following
        /// items, to their steps, to the condition IDs.
        /// </summary>
        private const string sqlPhaseConditionId = "SELECT ConditionID as Value,ItemName AS Text from AMS_Condition "
                                                    + "WHERE ConditionID in "
                                                    + "(SELECT ConditionItemID FROM AMS_WFMinorItemTpl WHERE WFMajorItemID IN "
                                                   + " (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl "
                                                    + "WHERE WFMajorItemType =1000 and PreviousItemID ='{0}'))";

        /// <summary>
        /// Builds the data navigation tree the same way as the template tree. The root is 'R', data
        /// groups (DataMajorItemType below 1000) are 'D', and data elements are 'E'. Elements
        /// inherit their group's sort order. This tree has no BranchType column and allows names up
        /// to 4000 characters.
        /// </summary>
        private const string sqlDataelemntNav = "DECLARE "
                                + " @TempTree TABLE (ItemId uniqueidentifier,ItemName NVARCHAR(4000),ItemParent uniqueidentifier,PhaseSortOrder INT,StepSortOrder INT,NodeType NVARCHAR(10)) "

                                + " INSERT INTO @TempTree "
                                + "  SELECT tmpl.TemplateID AS ItemId,tmpl.TemplateName AS Name, null AS ParentId,null AS PhaseSortOrder,0 AS StepSortOrder,'R' AS NodeType "
                                + " FROM AMS_Templates AS tmpl "
                                + " WHERE tmpl.TemplateID ='{0}' "


                                + " INSERT into @TempTree "
                                + "  SELECT mjrtmp.DataMajorItemID AS ItemId,mjrtmp.DataMajorItemName  AS Name, mjrtmp.TemplateID AS ParentId ,mjrtmp.SortOrder,0,'D' "
                                + " FROM AMS_DataMajorItemTpl AS mjrtmp   "
                                + " INNER JOIN @TempTree AS tmpl ON mjrtmp.TemplateID = tmpl.ItemId and mjrtmp.DataMajorItemType < 1000 "


                                + " INSERT into @TempTree "
                                + "  SELECT mnirtmp.DataMinorItemID AS ItemId,mnirtmp.DataMinorItemDesc   AS Name, mnirtmp.DataMajorItemID  AS ParentId ,tmpl.PhaseSortOrder ,mnirtmp.SortOrder,'E' "
                                + " FROM  AMS_DataMinorItemTpl AS mnirtmp  "
                                + " INNER JOIN  @TempTree AS tmpl ON  "
                                + "  mnirtmp.DataMajorItemID = tmpl.ItemId "

                                + " SELECT * FROM @TempTree "
                                + " ORDER BY PhaseSortOrder,StepSortOrder";

        /// <summary>
        /// Selection entries of data element {0} in SortOrder, with DefaultItem mapped to Selected
        /// so the default entry comes back preselected.
        /// </summary>
        private const string sqlDataElementSelectionList = "SELECT MinorItemID As Value,MinorItemText AS Text, DefaultItem As Selected FROM AMS_DataMinorItemTextTpl  " 
                                                            + "WHERE DataMinorItemID = '{0}' order by SortOrder";

        /// <summary>
        /// All directory services as Value/Text pairs.
        /// </summary>
        private const string sqlDirecotryService = "SELECT DirectoryServiceID AS Value,DirectoryServiceName AS Text "
                                                    + " FROM AMS_DirectoryServices";
        /// <summary>
        /// LDAP attribute aliases for directory service {0}.
        /// </summary>
        private const string sqlDirecotryServiceAttributes = "SELECT AttributeID AS Value,AttributeAlias AS Text "
                                                             + " FROM AMS_LDAP_Attributes "
                                                             + " WHERE DirectoryServiceID ='{0}'";

        /// <summary>
        /// Loads the external SQL source linked to data element {0}, through the link table
        /// AMS_ExternalSources_DataItem. The column aliases are the property names the rows are
        /// mapped onto, so they must keep their exact spelling.
        /// </summary>
        private const string sqlDataSourceAttributes = "SELECT id as SQLDataSourceID ,DataMinorItemID as DataMinorId,SQLQuery as SqlString ,SourceName as DataSourceName, PersistedColumn as PersisteColumnName  " +
                                                        "FROM AMS_ExternalSources EX " +
                                                        " inner JOIN AMS_ExternalSources_DataItem EXA ON EXA.SourceID = EX.ID " +
                                                        "WHERE DataMinorItemID = '{0}'";

        /// <summary>
        /// Every external source as Value/Text pairs, with no filter.
        /// </summary>
        private const string sqlExtDataSources = "select id as Value,SourceName Text from AMS_ExternalSources";

        /// <summary>
        /// Validation type, expression and message stored under validation key {0}.
        /// </summary>
        private const string sqlDataElementValidation = "SELECT ValidationType AS ValidationTypeId,Expression AS ValidationExpression,Message AS ValidationMessage "
                                                        + " FROM AMS_ValidationExpression "
                                                        + " WHERE ValidationKey ='{0}'";



        /// <summary>
        /// Every approval template as Value/Text pairs.
        /// </summary>
        private const string sqlApprovalTemplates = "SELECT ApprovalTemplateID AS Value,Name AS Text FROM AMS_ApprovalTemplate";

        /// <summary>
        /// Web method, UI type and search parameter name of web service {0} for data element {1}.
        /// There is one row per parameter, so these first columns repeat on each row.
        /// </summary>
        private const string sqlwebServiceParamValue = "SELECT di.WebMethod,di.UiType,di.SearchParameterName ,dpi.ParameterName,dpi.ParameterType, dpi.ParameterValue " +
                                                       " FROM AMS_ExternalWebService_DataItem_Parameters  dPi " +
                                                       " INNER JOIN AMS_ExternalWebService_DataItem di " +
                                                       " ON di.ID = dpi.ExternalWebService_DataItem_ID_ " +
                                                       " WHERE di.ExternalWebServiceID_ ='{0}' AND di.DataMinorItemID_ = '{1}' ";

        /// <summary>
        /// Lists every data element of template {0}, through a subquery that gathers the template's
        /// data groups.
        /// </summary>
        private const string sqlDataElements = "SELECT DataMinorItemID AS Value,DataMinorItemDesc AS Text"
                                                + " FROM AMS_DataMinorItemTpl"
                                                + " WHERE DataMajorItemID  IN ( SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID  ='{0}')";

        #region Public Methods

        /// <summary>
        /// Determines whether [is system template] [the specified template id].
        /// </summary>
        /// <param name="templateId">The template id.</param>
        /// <returns></returns>
        public bool IsSystemTemplate(string templateId)
        {
            // Stays false when templateId is null, so a null ID is treated as a template of the
            // current user's company.
            bool isSystemCompany = false;
            if (templateId != null)
            {
                // Loads the template through the business layer to read its owning company.
                AMSBusinessLayer.Template objTemp = new AMSBusinessLayer.Template(this.dbProvider, templateId);
                // String.Compare here is case-sensitive. Any difference between the template's
                // company and the user's company marks the template as a system template, and a
                // null CompanyID also counts as a difference.
                if (String.Compare(objTemp.CompanyID, this.CurrentUser.CompanyId) != 0)
                    isSystemCompany = true;
                else
                    isSystemCompany = false;
            }
            return isSystemCompany;
        }


        /// <summary>
        /// Gets the template notifications.
        /// </summary>
        /// <param name="templateid">The templateid.</param>
        /// <param name="CompanyId">The company id.</param>
        /// <returns></returns>
        public IEnumerable<TemplateRootNotification> GetTemplateNotifications(string templateid, string CompanyId)
        {
            //default condition for service provider
            string joinCond = string.Empty;
            string strSqlTemplateNotificationList = string.Empty;
            // Servicer-company users who have the Native Inventory or Golden Master feature see
            // roles matched on SCompanyID. Every other user sees roles matched on CompanyID.
            // Either way the value is the current user's company.
            if (this.CurrentUser.IsServicerCompanyUser && (Activation.Instance.IsAvailable(global::AdminStudio.Global.Activation.Feature.Native_Inventory) || Activation.Instance.IsAvailable(global::AdminStudio.Global.Activation.Feature.WFM_GoldenMaster)))
            {
                joinCond = string.Format("rls.SCompanyID = '{0}'", EscapeSqlValue(this.CurrentUser.CompanyId));
            }
            else
            {
                joinCond = string.Format("rls.CompanyID = '{0}'", EscapeSqlValue(this.CurrentUser.CompanyId));
            }


            // The query has three parts. First, the company's roles not yet attached to the
            // template, reported with EventType 0. Second, the attached roles with their stored
            // EventType. Third, persons attached to the template, flagged IsPerson 1 and listed
            // under the fixed company label 'Add User/Group'. The IS NOT NULL filter inside NOT IN
            // is required, because one NULL in that list would make NOT IN return no rows. UNION
            // removes duplicates across the two role parts, while UNION ALL keeps every person
            // row.
            strSqlTemplateNotificationList = string.Format("SELECT   rls.RoleID AS RoleId, cmp.CompanyName AS CompanyName,rls.RoleName AS RoleName,0 as EventType,0 as IsPerson  " +
                                       "FROM AMS_Roles as rls  " +
                                       "INNER JOIN AMS_Company cmp  on cmp.CompanyID = rls.CompanyID  " +
                                       "AND  {1} " +
                                       "WHERE rls.RoleID not in ( SELECT RoleID_ FROM [AMS_TemplateEmails] WITH (NOLOCK) WHERE [TemplateID_]='{0}' AND RoleID_ IS NOT NULL) " +

                                       "UNION  " +

                                       "SELECT RoleID_,cmp.CompanyName AS CompanyName,rls.RoleName AS RoleName ,te.EventType,0 as IsPerson " +
                                       "FROM [AMS_TemplateEmails] te WITH (NOLOCK)  " +
                                       "INNER JOIN AMS_Roles rls on rls.RoleID = te.RoleID_ " +
                                       "INNER JOIN AMS_Company cmp  on cmp.CompanyID = rls.CompanyID  " +
                                       "and  {1} " +
                                       "WHERE [TemplateID_]='{0}' " +
                                       "Union all " +
                                       "SELECT PersonID_,'Add User/Group',pr.UserName,EventType ,1 as IsPerson From AMS_TemplateEmails ate INNER JOIN AMS_PERSON pr on pr.PersonID = ate.PersonID_ WHERE TemplateID_ = '{0}' and PersonID_ is not null", EscapeSqlValue(templateid), joinCond);



            // Maps each row of the union onto a TemplateRootNotification.
            IEnumerable<TemplateRootNotification> RoleNotifications = GetGridResults<TemplateRootNotification>(strSqlTemplateNotificationList);

            return RoleNotifications;
        }

        /// <summary>
        /// Gets the templates for company.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        public IEnumerable<TemplateList> GetTemplatesforCompany(string companyId, int status)
        {
            // This local hides the class constant of the same name, so the query text built below
            // is the one that runs.
            String strSqlTemplateList = string.Empty;
            // Status 0 or 1 filters the list on that status. Any other value lists templates of
            // every status.
            if (status == 0 || status == 1)
            {
                // Returns the company's own templates plus global templates of other companies,
                // leaving out copies (rows with an OriginalTemplateID). ProjectCount counts
                // contracts by TemplateID when TemplateType is 0, and by DeploymentTemplateID
                // otherwise. The implicit join to AMS_Person supplies the name of the last
                // updater, so a template whose UpdatedBy matches no person is not listed.
                strSqlTemplateList = "SELECT Distinct AMS_Templates.*, AMS_Person.UserName,case when AMS_Templates.TemplateType=0 Then (SELECT COUNT(*) as cnt FROM AMS_Contracts where TemplateID = AMS_Templates.TemplateID) else (SELECT COUNT(*) as cnt FROM AMS_Contracts where DeploymentTemplateID = AMS_Templates.TemplateID)  end as ProjectCount," +
                                     "(SELECT Count(ApplicationLName) AS cnt FROM AMS_Application where TemplateID = AMS_Templates.TemplateID) as ApplicationCount  FROM AMS_Templates,AMS_Person WHERE " +
                                     "(SCompanyID='{0}' OR ( SCompanyID <> '{0}' AND IsGlobal = 1)) AND Status={1} AND OriginalTemplateID IS NULL And AMS_Templates.UpdatedBy=AMS_Person.PersonID ";
                // Status is an int, so it is formatted into the query as a number with no quoting.
                strSqlTemplateList = string.Format(strSqlTemplateList, EscapeSqlValue(companyId), status);

            }
            else
            {
                strSqlTemplateList = "SELECT Distinct AMS_Templates.*, AMS_Person.UserName,case when AMS_Templates.TemplateType=0 Then (SELECT COUNT(*) as cnt FROM AMS_Contracts where TemplateID = AMS_Templates.TemplateID) else (SELECT COUNT(*) as cnt FROM AMS_Contracts where DeploymentTemplateID = AMS_Templates.TemplateID)  end as ProjectCount," +
                                    "(SELECT Count(ApplicationLName) AS cnt FROM AMS_Application where TemplateID = AMS_Templates.TemplateID) as ApplicationCount  FROM AMS_Templates,AMS_Person WHERE " +
                                    "(SCompanyID='{0}' OR ( SCompanyID <> '{0}' AND IsGlobal = 1)) AND OriginalTemplateID IS NULL AND AMS_Templates.UpdatedBy=AMS_Person.PersonID ";

                strSqlTemplateList = string.Format(strSqlTemplateList, EscapeSqlValue(companyId));
            }

            IEnumerable<TemplateList> TemplateItems = GetGridResults<TemplateList>(strSqlTemplateList);

            return TemplateItems;
        }

        /// <summary>
        /// In Add mode this returns a blank model. In every other mode it assembles the navigation
        /// trees, the first phase and data group to show, the header, and a flag from the
        /// completed-application count.
        /// </summary>
        public TemplateEdit GetTemplateForEdit(string templateId, WFM.Data.WFMEnums.ModelAction actionType)
        {
            TemplateEdit templateModel = new TemplateEdit();
            if (actionType != Data.WFMEnums.ModelAction.Add)
            {
                // The phase and step tree; its order decides which phase opens first.
                templateModel.PhaseNavigation = GetTemplatePhaseItems(templateId);


                // Takes the first node whose parent is the template itself, that is a top-level
                // phase. Nodes with a null ItemParent are skipped before Equals is called.
                TemplateNode tempItem = templateModel.PhaseNavigation.Where(m => (m.ItemParent != null) && (m.ItemParent.Equals(templateId))).FirstOrDefault();
                if (tempItem != null)
                {
                    // Opens the found phase in Edit mode, with its phase ID as itemId.
                    templateModel.TemplatePhase = this.GetTemplatePhase(tempItem.ItemId, Data.WFMEnums.ModelAction.Edit);
                }
                else
                {
                    // With no phases, the phase form opens in Add mode. Passing the template ID
                    // here matters, because GetTemplatePhase stores itemId as the TemplateID in
                    // Add mode.
                    templateModel.TemplatePhase = this.GetTemplatePhase(templateId, Data.WFMEnums.ModelAction.Add);
                }


                // Same pattern for the data tree: the first top-level data group opens in Edit
                // mode, and otherwise a new group opens in Add mode under the template ID.
                templateModel.DataNavigation = GetTemplateDataItems(templateId);

                TemplateNode tempDataItem = templateModel.DataNavigation.Where(m => (m.ItemParent != null) && (m.ItemParent.Equals(templateId))).FirstOrDefault();
                if (tempDataItem != null)
                {
                    templateModel.TemplateDataGroupItem = this.GetTemplateDataGroup(tempDataItem.ItemId, Data.WFMEnums.ModelAction.Edit);
                }
                else
                {
                    templateModel.TemplateDataGroupItem = this.GetTemplateDataGroup(templateId, Data.WFMEnums.ModelAction.Add);
                }

                // The header loads after both trees. The check below reads its TemplateID.
                templateModel.Template = this.GetTemplate(templateId);

                templateModel.IsInporogressAppExists = false;
                // The flag is set from CompletedApplicationCount: any count above zero sets it to
                // true.
                if (AdminStudio.Data.RelationalObjects.Template.get_Instance(this.dbProvider, templateModel.Template.TemplateID).CompletedApplicationCount > 0)
                {
                    templateModel.IsInporogressAppExists = true;
                }

            }
            else
            {
                // Add mode starts from an empty header with the empty GUID as TemplateID and the
                // default "TemplateDocs" folder.
                templateModel.Template = new TemplateMain();
                templateModel.IsInporogressAppExists = false;
                templateModel.Template.StatusMessage = Language.GetString("Template_Needs_to_be_created");
                templateModel.Template.TemplateID = Guid.Empty.ToString();
                templateModel.Template.FolderName = "TemplateDocs";

            }
            // Notifications load in both modes, so this must run after Template is set, because
            // its TemplateID keys the query.
            templateModel.Template.TemplateNotifications = GetTemplateNotifications(templateModel.Template.TemplateID, CurrentUser.CompanyId);
            return templateModel;
        }

        /// <summary>
        /// Copies the stored template fields, then adds project and application counts from the
        /// business layer, and finally picks the status message and in-use flag.
        /// </summary>
        public TemplateMain GetTemplate(string templateId)
        {
            var templateMainModel = new TemplateMain();
            AdminStudio.Data.RelationalObjects.Template objTemplate = AdminStudio.Data.RelationalObjects.Template.get_Instance(this.dbProvider, templateId);
            templateMainModel.TemplateID = objTemplate.TemplateID;
            templateMainModel.TemplateName = objTemplate.TemplateName;
            templateMainModel.TemplateType = objTemplate.TemplateType;
            templateMainModel.WFMajorCnt = objTemplate.WFMajorCnt;
            templateMainModel.UpdatedBy = objTemplate.UpdatedBy;
            templateMainModel.Status = (Data.WFMEnums.TemplateStatus)objTemplate.Status;
            templateMainModel.SCompanyID = objTemplate.SCompanyID;
            templateMainModel.OriginalTemplateID = objTemplate.OriginalTemplateID;
            GetSystemCompanyId();
            templateMainModel.FolderName = objTemplate.TemplateFilePathURL;
            // IsGlobal is converted with Convert.ToBoolean, so a nonzero stored value becomes
            // true.
            templateMainModel.IsGlobal = Convert.ToBoolean(objTemplate.IsGlobal);
            templateMainModel.DataMajorCnt = objTemplate.DataMajorCnt;

            // A second load, through the business layer, which supplies the counts and the owning
            // company.
            AMSBusinessLayer.Template objTemp = new AMSBusinessLayer.Template(this.dbProvider, templateId);
            templateMainModel.ProjectCount = objTemp.ProjectCount;
            templateMainModel.ApplicationCount = objTemp.ApplicationCount;
            templateMainModel.IsAirIntegrated = this.IsAirIntegrated();
            // When the system is not Air-integrated, TemplateType is forced to 1 whatever was
            // stored.
            if (!templateMainModel.IsAirIntegrated)
            {
                templateMainModel.TemplateType = 1;
            }
            // Same ownership rule as IsSystemTemplate: a company different from the user's makes
            // the template a system template.
            if (String.Compare(objTemp.CompanyID, CurrentUser.CompanyId) != 0)
                templateMainModel.IsSystemTemplate = true;
            else
                templateMainModel.IsSystemTemplate = false;

            // Messages are checked in order of priority: system template first, then in use
            // (ProjectCount above zero), then editable. A system template keeps the default
            // IsInUse value.
            if (templateMainModel.IsSystemTemplate)
            {
                templateMainModel.StatusMessage = string.Format(Language.GetString("Template_Is_Global"), Language.GetTerm("TERM_Template"), Language.GetTerm("TERM_Template"));

            }
            else if (templateMainModel.ProjectCount > 0)
            {
                templateMainModel.StatusMessage = string.Format(Language.GetString("Template_In_Use"), Language.GetTerm("TERM_Template"), Language.GetTerm("TERM_Applications"), Language.GetTerm("TERM_Template"));
                // IsInUse is 1 only when there are both projects and applications. For example,
                // ProjectCount 3 with ApplicationCount 0 shows the in-use message but leaves
                // IsInUse at 0.
                if (templateMainModel.ApplicationCount > 0)
                {
                    templateMainModel.IsInUse = 1;
                }
                else
                {
                    templateMainModel.IsInUse = 0;
                }
            }
            else
            {
                templateMainModel.StatusMessage = string.Format(Language.GetString("Template_Is_Editable"), Language.GetTerm("TERM_Template"));
                templateMainModel.IsInUse = 0;
            }
            // Falls back to the same "TemplateDocs" folder that Add mode uses when the stored path
            // is null or empty.
            templateMainModel.FolderName = string.IsNullOrEmpty(templateMainModel.FolderName) ? "TemplateDocs" : templateMainModel.FolderName;
            return templateMainModel;


        }

        /// <summary>
        /// Creates a new business-layer Template on each call. Callers use only its ProjectCount
        /// and ApplicationCount.
        /// </summary>
        private AMSBusinessLayer.Template GetTemplateStatus(string templateid)
        {
            return new AMSBusinessLayer.Template(this.dbProvider, templateid);
        }


        /// <summary>
        /// In Add mode itemId is the template ID of the new phase. In Edit mode it is the phase ID,
        /// and the stored phase replaces the defaults set below.
        /// </summary>
        public TemplatePhase GetTemplatePhase(string itemId, Data.WFMEnums.ModelAction actionType)
        {
            var templatePhase = new TemplatePhase();
            templatePhase.TemplateID = itemId;  // for Add Phase
            templatePhase.WFMajorItemID = Guid.Empty.ToString();
            // The next free sort position under the template is the Add-mode default.
            templatePhase.SortOrder = this.GetNextSortOrder(Data.WFMEnums.TemplateObjectType.Phase, templatePhase.TemplateID);
            templatePhase.TemplateInUse = false;

            if (actionType == Data.WFMEnums.ModelAction.Edit)
            {   // For Edit
                var objPhase = AdminStudio.Data.RelationalObjects.WFMajorItemTpl.get_Instance(this.dbProvider, itemId);

                // Replaces the whole default model with the stored phase, including TemplateID and
                // WFMajorItemID.
                templatePhase = this.GetPhaseItem(objPhase);

                if (templatePhase.WFMajorItemType != WFMEnums.WFMajorItemType.NormalPhase)
                {

                    // Phases other than normal ones lose the "ADMINSTUDIO_PHASE" type option.
                    // First() throws when that option is not in ItemType.
                    SelectListItem phaseListItem = templatePhase.ItemType.Where(m => m.Value.Equals("ADMINSTUDIO_PHASE")).First();

                    templatePhase.ItemType.Remove(phaseListItem);
                }

                // "P" asks for phase sort positions. Step sort positions use "S".
                templatePhase.SortOrders = this.GetObjectSortOrders(templatePhase.TemplateID, templatePhase.WFMajorItemID, "", "P");

                AMSBusinessLayer.Template templateStatus = this.GetTemplateStatus(templatePhase.TemplateID);
                // A phase counts as in use only when the template has both projects and
                // applications.
                if (templateStatus.ProjectCount > 0 && templateStatus.ApplicationCount > 0)
                {
                    templatePhase.TemplateInUse = true;
                }

                templatePhase.FollowingPhases = GetFolowingPhase(templatePhase);

            }
            else
            {
                templatePhase.WFMajorItemID = Guid.Empty.ToString();
                templatePhase.SortOrders = this.GetObjectSortOrders(templatePhase.TemplateID, templatePhase.WFMajorItemID, "", "P");
            }


            // The lists below are filled in both modes, from whichever TemplateID and
            // WFMajorItemID the model now holds.
            templatePhase.AdminStudioWF = PopulateASWorkflowList(templatePhase.ASWorkflowID.ToString());
            templatePhase.BranchToList = GetMajorItemTobRanch(templatePhase.TemplateID, templatePhase.WFMajorItemID);
            templatePhase.Conditions = GetTemplateCondition(templatePhase.TemplateID);

            // A phase linked to a branch (nLinkToBranch 1) reads its condition from the stored
            // branch structure. Any other phase defaults to the template's first condition, or to
            // EmptyKey when the template has none.
            if (templatePhase.nLinkToBranch == 1)
            {
                templatePhase.PhaseConditionId = this.GetPhaseConditionId(templatePhase.WFMajorItemID);

            }
            else
            {
                templatePhase.PhaseConditionId = (templatePhase.Conditions.Any() ? templatePhase.Conditions.FirstOrDefault().Value : Data.WFMEnums.EmptyKey.Value);
            }

            // Branch options are built only when the template defines at least one condition.
            if (templatePhase.Conditions.Any())
            {

                templatePhase.BranchOptions = GetCoditionPhaseOptions(templatePhase.PhaseConditionId, templatePhase.BranchToList, templatePhase.WFMajorItemID);

            }
            // The template ID is passed both as the template and as the parent, because a phase
            // hangs directly under its template.
            templatePhase.PhasePermissions = this.GetObjectPermissions(templatePhase.WFMajorItemID, templatePhase.TemplateID, templatePhase.TemplateID);

            templatePhase.IsSytemTemplate = IsSystemTemplate(templatePhase.TemplateID);

            return templatePhase;
        }


        /// <summary>
        /// In Edit mode itemId is the step ID. In Add mode it is the ID of the parent phase.
        /// appCatalogXMLPath is passed on to GetTemplateStepDetails.
        /// </summary>
        public TemplateStep GetTemplateStepItem(string itemId, string templateid, Data.WFMEnums.ModelAction actionType, string appCatalogXMLPath)
        {
            TemplateStep templateStep = new TemplateStep();
            string emailTemplateName = string.Empty;
            if (actionType == Data.WFMEnums.ModelAction.Edit)
            {

                var objStep = AdminStudio.Data.RelationalObjects.WFMinorItemTpl.get_Instance(this.dbProvider, itemId);
                templateStep = this.GetStepItem(objStep);
                templateStep.IsSytemTemplate = IsSystemTemplate(templateid);
                templateStep.TemplateID = templateid;


                // "S" asks for step sort positions within the parent phase.
                templateStep.SortOrders = this.GetObjectSortOrders(templateStep.TemplateID, templateStep.WFMajorItemID, templateStep.WFMinorItemID, "S");

                AMSBusinessLayer.Template templateStatus = this.GetTemplateStatus(templateid);
                // Same in-use rule as for phases: projects and applications must both be above
                // zero.
                if (templateStatus.ProjectCount > 0 && templateStatus.ApplicationCount > 0)
                {
                    templateStep.TemplateInUse = true;
                }

            }
            else
            {
                // A new step starts under the given phase, with the empty GUID as its ID and the
                // next sort position.
                templateStep.WFMajorItemID = itemId;
                templateStep.WFMinorItemID = Guid.Empty.ToString();
                templateStep.SortOrder = this.GetNextSortOrder(Data.WFMEnums.TemplateObjectType.Step, templateStep.WFMajorItemID);
                templateStep.SortOrders = this.GetObjectSortOrders(templateid, templateStep.WFMajorItemID, templateStep.WFMinorItemID, "S");
                templateStep.StepType = WFMEnums.WFMinorStepType.NormalStep;
            }

            // In an in-use template, a step that is not already a NativeInventoryStep loses the
            // NativeInventoryStep option. In Add mode TemplateInUse stays false, so the option is
            // kept.
            if (!string.IsNullOrEmpty(templateStep.WFMinorItemID) && templateStep.StepType != WFMEnums.WFMinorStepType.NativeInventoryStep && templateStep.TemplateInUse)
            {
                SelectListItem dataEntryStepListItem = templateStep.MinorItemType.Where(m => m.Value.Equals(WFMEnums.WFMinorStepType.NativeInventoryStep.ToString())).FirstOrDefault();

                templateStep.MinorItemType.Remove(dataEntryStepListItem);
            }


            // The template's count of data entry steps decides the override below.
            templateStep.DataEntryItemCount = this.GetDatEntryStepsCount(templateid);

            // With no data entry steps in the template, StepType becomes DataEntryStep and
            // SortOrder 0. This happens in both modes and overrides a loaded StepType.
            if (templateStep.DataEntryItemCount == 0)
            {
                templateStep.StepType = WFMEnums.WFMinorStepType.DataEntryStep;
                templateStep.SortOrder = 0;
            }



            // The parent phase's type goes on the step so the view can react to it.
            templateStep.WFMajorItemType = (WFMEnums.WFMajorItemType)this.GetMajorItemType(templateStep.WFMajorItemID);

            BLogicImpl logicImpl = new BLogicImpl(this.CurrentUser);
            templateStep.EmailTemplates = logicImpl.EmailTemplateService.GetEmailTemplates();
            // New steps get default email templates. Each app setting holds a template's display
            // name, matched by exact text. A missing setting or a name that matches nothing leaves
            // that ID null.
            if (actionType == Data.WFMEnums.ModelAction.Add)
            {

                emailTemplateName = ConfigurationManager.AppSettings["WFAdvancedTemplate"];
                templateStep.EmailTemplateIdInitialized = templateStep.EmailTemplates.Where(m => m.Text.Equals(emailTemplateName)).Select(m => m.Value).FirstOrDefault();

                emailTemplateName = ConfigurationManager.AppSettings["WFRollbackTemplate"];
                templateStep.EmailTemplateIdRollback = templateStep.EmailTemplates.Where(m => m.Text.Equals(emailTemplateName)).Select(m => m.Value).FirstOrDefault();

                emailTemplateName = ConfigurationManager.AppSettings["WFCompletedTemplate"];
                templateStep.EmailTemplateIdStepCompleted = templateStep.EmailTemplates.Where(m => m.Text.Equals(emailTemplateName)).Select(m => m.Value).FirstOrDefault();

                emailTemplateName = ConfigurationManager.AppSettings["WFStepEditTemplate"];
                templateStep.EmailTemplateIdEdit = templateStep.EmailTemplates.Where(m => m.Text.Equals(emailTemplateName)).Select(m => m.Value).FirstOrDefault();

            }

            // TemplateID is set again after GetStepItem, so the caller's templateid is always the
            // one used.
            templateStep.TemplateID = templateid;

            templateStep.Conditions = GetTemplateCondition(templateid);
            // Details depend on StepType, so this must come after the data-entry override above.
            templateStep.Details = GetTemplateStepDetails(templateStep.WFMinorItemID, templateStep.TemplateID, templateStep.StepType, appCatalogXMLPath);

            if (templateStep.Conditions.Any())
            {
                // A step with a saved condition shows that condition's options, with its saved
                // selection marked.
                if (!string.IsNullOrEmpty(templateStep.ConditionItemID))
                {
                    templateStep.ConditionOptions.BranchToList = GetConditonOptions(templateStep.ConditionItemID);
                    templateStep.ConditionOptions.MultiSelectList = GetSelectdList(templateStep.ConditionSelectionValue, templateStep.ConditionOptions.BranchToList);
                    templateStep.ConditionOptions.OptionValue = templateStep.ConditionSelectionValue;
                }
                else
                {
                    // Otherwise the template's first condition is used, and its first option is
                    // preselected and becomes the option value.
                    templateStep.ConditionOptions.BranchToList = GetConditonOptions(templateStep.Conditions.FirstOrDefault().Value);
                    if (templateStep.ConditionOptions.BranchToList.Any())
                    {
                        templateStep.ConditionOptions.BranchToList.FirstOrDefault().Selected = true;
                        templateStep.ConditionOptions.OptionValue = templateStep.ConditionOptions.BranchToList.FirstOrDefault().Value;
                    }
                }
            }
            // Step permissions use the step, its template and its parent phase as the parent.
            templateStep.StepPermissions = this.GetObjectPermissions(templateStep.WFMinorItemID, templateid, templateStep.WFMajorItemID);
            return templateStep;
        }

        #endregion

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal. For example,
        /// it's becomes it''s. Null comes back as null, which string.Format writes as an empty
        /// string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
