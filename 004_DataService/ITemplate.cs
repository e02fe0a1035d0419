using System.Collections.Generic;
using System.Web.Mvc;
using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    /// <summary>
    /// Template editing contract. Phases, steps, data groups and data elements each have get,
    /// insert, update and delete members.
    /// </summary>
    public interface ITemplate : ILogicService
    {
        IEnumerable<TemplateList> GetTemplatesforCompany(string companyId, int status);       
        IEnumerable<TemplateNode> GetTemplatePhaseItems(string templateId);
        IEnumerable<TemplateNode> GetTemplateDataItems(string templateId);
        /// <summary>
        /// Loaders in this group take a WFMEnums.ModelAction alongside the IDs.
        /// </summary>
        TemplateDataMajorItem GetTemplateDataGroup(string templateId, WFMEnums.ModelAction actionType);
        TemplateDataMiniorItem GetTemplateDataElement(string dataGroupId, string templateId, WFMEnums.ModelAction actionType);
        /// <summary>
        /// The caller supplies appCatalogXMLPath, as it does for GetTemplateStepDetails.
        /// </summary>
        TemplateStep GetTemplateStepItem(string itemId, string templateid, WFMEnums.ModelAction actionType, string appCatalogXMLPath);
        TemplatePhase GetTemplatePhase(string itemId, WFMEnums.ModelAction actionType);
        TemplateEdit GetTemplateForEdit(string templateId, WFMEnums.ModelAction actionType);
        IEnumerable<SelectListItem> GetConditonOptions(string condtionId);
        IEnumerable<WFMConditionOptions> GetCoditionPhaseOptions(string conditionId, string majorItemId);
        StepDetails GetTemplateStepDetails(string wfmMiniorId, string templateid, WFMEnums.WFMinorStepType stepType, string appCatalogXMLPath);
        bool UpdateTemplate(TemplateMain template);
        /// <summary>
        /// Insert methods return the model while Update methods return a bool. The same pattern
        /// repeats for phases, steps, data groups and elements.
        /// </summary>
        TemplateMain InsertTemplate(TemplateMain template);
        bool DeleteTemplate(string templateId);
        bool UpdateTemplatePhase(TemplatePhase templatephase);
        TemplatePhase InsertTemplatePhase(TemplatePhase templatephase);
        /// <summary>
        /// A phase is deleted by its major ID, whereas steps, data groups and elements are deleted
        /// by passing the whole model.
        /// </summary>
        bool DeleteTemplatePhase(string wfmMajorId);
        bool UpdateTemplateStep(TemplateStep templateStep);
        TemplateStep InsertTemplateStep(TemplateStep templateStep);
        bool DeleteTemplateStep(TemplateStep templateStep);
        bool UpdateDataGroup(TemplateDataMajorItem dataGroup);
        TemplateDataMajorItem InsertDataGroup(TemplateDataMajorItem dataGroup);
        bool DeleteDataGroup(TemplateDataMajorItem dataGroup);
        DataElementDetails GetDataElementContent(DataElementParams dataParams);
        bool UpdateDataElement(TemplateDataMiniorItem dataElement);
        TemplateDataMiniorItem InsertDataElement(TemplateDataMiniorItem dataElement);
        bool DeleteDataElement(TemplateDataMiniorItem dataElement);
        IEnumerable<SelectListItem> GetDirectoryServiceAttributes(string directoryServiceId);
        IEnumerable<SelectListItem> GetAllwebservices(string webserviceId = null);
        CopyTemplate GetCopyTemplate(string companyId);
        /// <summary>
        /// fileContents is passed by ref, so the caller's string may be replaced during the copy.
        /// </summary>
        bool SaveCopyTemplate(CopyTemplate copyTemplate, string personId, string companyId, ref string fileContents);
        bool IsSystemTemplate(string templateId);
        bool UpdatePermissions(string ItemId, string Parentid, string templateid, string Permissions, string sourcetype);
        bool UpdateNotifications(string ItemId, string Parentid, string templateid, string Permissions, string sourcetype, string preferredRole);
        /// <summary>
        /// notificationresult is an int, unlike the string Permissions values that the other
        /// notification updates take.
        /// </summary>
        bool UpdatePhaseNotification(string templateID, string majorID, string WFMinorItemID, string roleID, string companyId, int notificationresult, string personid);
        bool UpdateTemplateNotifications(string templateid, string permissios);
        /// <summary>
        /// The returned string and the success flag are separate, so callers must check status as
        /// well. ResetTestTemplate follows the same shape.
        /// </summary>
        string CreateTestWorkflow(string templateId, string templateName, out  bool status);
        string ResetTestTemplate(string templateId, string templateName, out  bool status);
        bool ClearTestTemplate(string templateId);
        IEnumerable<TemplateObjectPermission> GetObjectPermissions(string objectId, string templateid, string parentid);
        void InsertNotificationforUser(ObjectNotification notification);
        IEnumerable<TemplateRootNotification> GetTemplateNotifications(string templateid, string CompanyId);
        bool RemovePersonNotification(string TemplateId, string MajorID, string MinorID, string roleid);


        /// <summary>
        /// Gets the parent notificaiton permission.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="templateid">The templateid.</param>
        /// <param name="parentid">The parentid.</param>
        /// <param name="roleId">The role id.</param>
        TemplateObjectPermission GetParentNotificaitonPermission(string objectId, string templateid, string parentid, string roleId);
        /// <summary>
        /// Takes a person ID and a template ID only, with no role or parent ID.
        /// </summary>
        bool DeleteRootUserorGroup(string strpersonid, string strtemplateid);

        /// <summary>
        /// Get's the method parameters for the api method.
        /// </summary>
        /// <param name="methodId">The method id.</param>
        /// <returns>List of api parameter data.</returns>
        IEnumerable<AsApiParameters> GetMethodParams(string methodId, string WFMinorItemID);

        /// <summary>
        /// Gets the URI for API method using the selection identifier.
        /// </summary>
        /// <param name="selectedId">The selection identifier.</param>
        /// <returns> URI string.</returns>
        string GetApiUrl(string selectedId);

        /// <summary>
        /// Gets the web API properties for the selected web service method.
        /// </summary>
        /// <param name="MethodId">The method identifier.</param>
        /// <param name="TemplateID">The template identifier.</param>
        /// <returns>as asAPIProperties model.</returns>
        ASAPIProperties GetWebApiProperties(string MethodId, string TemplateID, string WFMinorItemID);

        /// <summary>
        /// Gets the pickList columns.
        /// </summary>
        /// <param name="dataMinorItemID">The data minor item identifier.</param>
        /// <param name="inputFileName">Name of the input file.</param>
        /// <returns> List of column names.</returns>
        List<SelectListItem> GetPickListColumns(string dataMinorItemID, string inputFileName);

        /// <summary>
        /// Gets the API parameter details.
        /// </summary>
        /// <param name="dataMajorId">The data major ID.</param>
        /// <param name="DataMiniorId">The data minor ID.</param>
        /// <param name="MethodId">The method ID.</param>
        /// <returns> asp model for the given parameters.</returns>
        IEnumerable<AsApiParameters> GetApiParamDetails(string dataMajorId, string DataMiniorId, string MethodId);


        /// <summary>
        /// Gets the targetenv.
        /// </summary>
        /// <returns>List of target environments</returns>
        IEnumerable<SelectListItem> GetTargetEnvironments();

        /// <summary>
        /// Gets the package formats.
        /// </summary>
        /// <returns>List Of Packaging Fromats</returns>
        IEnumerable<SelectListItem> GetPackageFormats();

        /// <summary>
        /// Gets the deploymentenv.
        /// </summary>
        /// <returns>List of Deployment Environments</returns>
        IEnumerable<SelectListItem> GetDeploymentEnvironments();
    }
}
