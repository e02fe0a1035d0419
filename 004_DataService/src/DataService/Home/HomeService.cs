using AdminStudio.Data.BusinessLayer;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;
using AdminStudio.Global.Helpers;
using AMSActivation;
using AMSBusinessLayer;
using AMSBusinessLayer.Components;
using AMSBusinessLayer.Utilities;
using AMSWorkflowComponent;
using AMSWorkflowComponent.Models.Enums;
using IWFMCommonServices.Exceptions;
using IWFMWorkflow;
using IWFMWorkflow.Exceptions;
using IWFMWorkflow.Properties;
using SecurityAndLicensing;
using System.Web;
using WFM.Data.ViewModels;


namespace WFM.DataService
{
    public class HomeService : LogicServiceBase<IHomeService>, IHomeService
    {
    }
}
