using System.Collections.Generic;
using System.Linq;
using System.Web;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;
using WFM.Data;
using System.Data.SqlClient;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;
using AdminStudio;
using AMSBusinessLayer;
using System.Web.Mvc;

namespace WFM.DataService
{
    /// <summary>
    /// Concrete implementation of the Integratration Factory. This class is responsible for 
    /// creating instance of the appropriate Integrator depending on the ApiMethod Configured for the
    /// application at the time of submission of the application.
    /// </summary>
    public class ASIntegrationFactory : IIntegrationFactory
    {
        /// <summary>
        /// Application ID for which the integration service needs to be created.
        /// </summary>
        public string Appld { get; set; }

        /// <summary>
        ///  WFMajorItem(.ie AppEvaluation) along with the Integration Generic data items have been configured.
        /// </summary>
        public string WFMajorItemID { get; set; }

        /// <summary>
        /// WFMinorItem (i.e ImportPackage) for which the Integration Generic data items have been configured.
        /// </summary>
        public string WFMinorItemID { get; set; }

        /// <summary>
        /// Database provider passed in by the caller.
        /// </summary>
        public AdminStudio.Data.DBProvider m_oDbProvider { get; set; }

        /// <summary>
        /// Copied onto the integrator that CreatorIntegrator returns.
        /// </summary>
        public bool IsClosedReceipt { get; set; }
        
        public WFM.Data.ViewModels.WFMUser User { get; set; }

        /// <summary>
        /// phaseID and stepId become WFMajorItemID and WFMinorItemID, which GetApiMethod uses to
        /// find the configured method.
        /// </summary>
        public ASIntegrationFactory(string Appid, string phaseID, string stepId,
            WFM.Data.ViewModels.WFMUser currentUser, AdminStudio.Data.DBProvider dbProvider, bool isClosedReceipt)
        {
            Appld = Appid;
            WFMajorItemID = phaseID;
            WFMinorItemID = stepId;
            User = currentUser;
            m_oDbProvider = dbProvider;
            this.IsClosedReceipt = isClosedReceipt;
        }

        /// <summary>
        /// Craetes appropriate integrator based on the selected ASApiMethod for the application
        /// </summary>
        /// <returns></returns>
        public IASIntegrator CreatorIntegrator()
        {
            
            IASIntegrator obj = null;
            //get the application item for appplication
            IWorkFlowService _workflowService = (DependencyResolver.Current.GetService(typeof(IWorkFlowService)) as IWorkFlowService);
            var appItem = _workflowService.GetAppItemDetails(Appld, "", "", WFMinorItemID);
            AdminStudio.Data.DBProvider dbProvider = AdminStudio.Data.DbProviderFactory.Create((TraceLog)WebTrace.Instance);
            AMSBusinessLayer.Application application = new AMSBusinessLayer.Application(dbProvider, appItem.AppID);
            ITemplate _templateService = DependencyResolver.Current.GetService(typeof(ITemplate)) as ITemplate;
            _templateService.CurrentUser = User;
            WFM.Data.ViewModels.TemplateStep templateStep = _templateService.GetTemplateStepItem(WFMinorItemID, application.TemplateID, Data.WFMEnums.ModelAction.edit, "");

            //get the ApiMethod details
            var method = GetApiMethod();

            ASApiExecutor executor = new ASApiExecutor(dbProvider, User.PersonID);

            //get the ASApiParameters
            IEnumerable<AsApiParameters> parameterList = _templateService.GetApiParamDetails(templateStep.WFMajorItemID, templateStep.WFMinorItemID, templateStep.Details.SelectedApiMethodId);

            //instantiate the integrator object based on the MethodId for the application.
            ASMethod methodId = (ASMethod)(method.MethodId);

            // NeedToPoll must be 0 or 1, since any other value leaves obj null. With 1, the
            // MethodId chooses the import, publish or generic polling integrator.
            switch (method.NeedToPoll)
            {
                case 0:
                    obj = new ExecuteRequest();
                    break;
                case 1:
                    {
                        //Check whether its import and go with poll import
                        if (methodId == ASMethod.ImportPackage)
                        {
                            obj = new ImportPackage();
                        }
                        else if (methodId == ASMethod.PublishApplication)
                            obj = new PublishPackage();
                        else
                            obj = new RequestwithPoling();
                    }
                    break;
            }
            obj.CurrentUser = User;
            obj.ParametersList = parameterList;
            // GetParamValues changes the parameter objects in place. obj.ParametersList sees the
            // resolved values only if parameterList yields the same objects each time it is
            // enumerated.
            GetParamValues(appItem, parameterList);
            obj.ApplicationItem = appItem;
            obj.IsClosedReceipt = this.IsClosedReceipt;
            obj.TemplateStep = templateStep;
            obj.ApiMethod = method;
            obj.RequestExecutor = executor;
            // The executor needs ApiMethods so that GetUrl can read WebAPIUrl.
            obj.RequestExecutor.ApiMethods = method;

            return obj;
        }

        /// <summary>
        /// For parameters that are neither Direct nor multi-valued, ParameterValue holds a data
        /// item id on entry. It is replaced by that item's DataText for this application, and left
        /// as the id if no row matches.
        /// </summary>
        private IEnumerable<AsApiParameters> GetParamValues(WFM.Data.ViewModels.ApplicationItem appItem,
            IEnumerable<AsApiParameters> parametersList)
        {
            foreach (AsApiParameters param in parametersList)
            {
                if ((param.ParameterType != AsWebApivalType.Direct && !param.MultivalueReference )
                    )
                {
                    var dataItem = GetDataItemValue(appItem.AppID, param.ParameterValue);
                    if (dataItem != null)
                    {
                        param.ParamRefId = dataItem.ParamRefId;
                        param.ParameterValue = dataItem.ParameterValue;
                        param.DataMinorItemID = dataItem.DataMinorItemID;
                    }
                }
            }
            return parametersList;
        }

        private AsApiParameters GetDataItemValue(string applicationId, string DataItemId)
        {
            // The aliases match AsApiParameters members so GetResults can map the row. Only the
            // first row is used.
            var selectQuery = "SELECT ApplicationItemID ParamRefId, DataText as ParameterValue, ItemID as DataMinorItemID FROM AMS_ApplicationItem WHERE ItemID = @ItemID AND ApplicationID=@ApplicationID";
             var res = SQLDbAccess.GetResults<AsApiParameters>(typeof(AsApiParameters), selectQuery,
                 SQLDbAccess.CreateParameter("@ItemID", DataItemId),
                 SQLDbAccess.CreateParameter("@ApplicationID", applicationId));
            return res.FirstOrDefault();
        }

        private ASWebApiMethods GetApiMethod()
        {
            ASWebApiMethods resultvalue = null;
            // The aliases match ASWebApiMethods members, and WEBAPINAME is always returned as an
            // empty string.
            var selectQuery = 
                @"SELECT mtditem.WEBAPIID,APIURL WEBAPIURL,'' WEBAPINAME,RequestType,NeedtoPoll,MethodId  FROM AMS_ASINTEGRATIONMETHOD_DATAITEM mtditem inner join AMS_ASINTEGRATIONMETHODS mthd on mthd.WebAPIId = mtditem.WebAPIId  WHERE WFMajorItemID = @WFMajorItemID AND WFMinorItemID = @WFMinorItemID";
            var res = SQLDbAccess.GetResults<ASWebApiMethods>(typeof(ASWebApiMethods),selectQuery,
                SQLDbAccess.CreateParameter("@WFMajorItemID", WFMajorItemID),
                SQLDbAccess.CreateParameter("@WFMinorItemID", WFMinorItemID));
            return res.FirstOrDefault();
        }

    }
}
