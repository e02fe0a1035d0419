/*
 * Declares the home service, which adds nothing to LogicServiceBase beyond its IHomeService
 * binding.
 */
using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using AMSBusinessLayer;
using System.Web;
using WFM.Data.ViewModels;


namespace WFM.DataService
{
    public class HomeService : LogicServiceBase<IHomeService>, IHomeService
    {
    }
}
