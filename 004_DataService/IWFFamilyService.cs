/*
 * Lists a company's workflow families, split into application families and deployment-site
 * families.
 */
using System.Collections.Generic;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public interface IWFFamilyService : ILogicService
    {
        IEnumerable<WorkflowFamilies> GetApplicationFamilies(string companyId);
        IEnumerable<WorkflowFamilies> GetDeploymentSiteFamilies(string companyID);
    }
}
