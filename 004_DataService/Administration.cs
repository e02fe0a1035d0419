using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;
using System.Web;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;

namespace WFM.DataService
{
    /// <summary>
    /// The admin data service that will be used solely for any database settings the admin can change
    /// </summary>
    public class Administration : LogicServiceBase<IAdministration>, IAdministration
    {
    }
}
