/*
 * Autofac module that registers the business logic object and the IWFMLogging interceptor. It then
 * exposes every concrete ILogicService class in this assembly through its logic interfaces, so
 * calls made through those interfaces pass through the interceptor.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using WFM.Data;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    //This is the resolver class for dependency injection
    public class ServiceResolver : Autofac.Module
    {
        private WFMUser currentUser;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            //The Normal Registration of Service Objects Goes Here
            //Regsisters BLogicImpl with IBlogic
            currentUser = new WFMUser();


            builder.Register(c => new BLogicImpl(currentUser)).As<IBLogic>().InstancePerRequest();




            builder.Register(c => new IWFMLogging());


            //Logging starts here
            var reg = builder.RegisterAssemblyTypes(this.ThisAssembly)
                     .Where(t => t.IsClass && !t.IsAbstract && (typeof(ILogicService).IsAssignableFrom(t)))
                     .As(t => t.GetInterfaces().Where(i => (typeof(ILogicService) != i) && typeof(ILogicService).IsAssignableFrom(i)));

            var interceptrors = GetInterceptrors();


            // Interface interceptors only apply when a service is resolved and called through one
            // of those interfaces.
            reg.EnableInterfaceInterceptors().InterceptedBy(interceptrors);

            //END LOgging



        }



        Type[] GetInterceptrors()
        {

            return new List<Type>() { typeof(IWFMLogging) }.ToArray();
        }
    }
}
