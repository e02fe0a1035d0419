using System.Collections.Generic;
using WFM.Data.ViewModels;
using WFM.Data;

namespace WFM.DataService
{
    /// <summary>
    /// Every operation takes personId explicitly, alongside the CurrentUser inherited from
    /// ILogicService.
    /// </summary>
    public interface IDeploymentSiteService : ILogicService
    {
        /// <summary>
        /// Gets list of all deployment sites with name and description.
        /// </summary>
        IEnumerable<DeploymentSiteList> GetDeploymentSiteList(string personId);

        /// <summary>
        /// Gets single deployment site data with the given deployment id.
        /// </summary>
        DeploymentSiteEditModel DeploymentSiteForEdit(string deploymentSiteId, string personId);

        /// <summary>
        /// Saves the deployment site details.
        /// </summary>
        bool SaveDeploymentSite(DeploymentSiteEditModel deploymentSiteEditModel, string personId);
    }
}
