/*
 * Records which AdminStudio user is tied to an application and checks contract workflows, passing
 * the base class's dbProvider to AMS_APP helpers.
 */
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;
using WFM.Data.ViewModels;
using System.Configuration;
using System.Web.Hosting;
using System.Xml.XPath;
using AMSWebApplication;

namespace WFM.DataService
{
    public class AdminStudioService : LogicServiceBase<IAdminStudioService>, IAdminStudioService
    {
        /// <summary>
        /// Acts only when the workflow's project has AdminStudio steps. It then sets the
        /// application's user from the ASProjectOwner app setting.
        /// </summary>
        public void CheckForASStepToSetApplicationASUser(WorkFlow wf, WFMUser user)
        {
            WorkFlowService wfService = new WorkFlowService();
            IProjectService pService = new ProjectService();
            if (pService.ProjectHasAdminStudioSteps(wf.ProjectID.ToString()))
            {
                string asName = ConfigurationManager.AppSettings["ASProjectOwner"];
                // A missing or empty setting falls back to "ASAdmin".
                if (string.IsNullOrEmpty(asName))
                    asName = "ASAdmin";
                AMS_APP.SetApplicationASUser(wf.ApplicationID, asName, dbProvider);
            }
        }

        public bool CheckASWorkflow(string contractId)
        {
            return AMS_APP.CheckASWorkflow(contractId, dbProvider);
        }

        public void SetAdminStudioUserName(string sAppID, string sASUserName)
        {
            AMS_APP.SetApplicationASUser(sAppID, sASUserName, dbProvider);
        }

    }
}
