/*
 * A Castle DynamicProxy interceptor writes an info entry to WebTrace before and after each
 * intercepted call. Each entry names the target type, the method and the calling person. The
 * person comes from the target's CurrentUser property, read by reflection, and calls with no
 * current user are not logged.
 */
using AdminStudio.Trace;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using WFM.Data.ViewModels;
using Castle.DynamicProxy;

namespace WFM.DataService
{
    public class IWFMLogging : IInterceptor
    {


        public void Intercept(IInvocation invocation)
        {
            logMessage(invocation, "Executing");
            // If the call throws, the exception passes through and no Completed entry is written.
            invocation.Proceed();
            logMessage(invocation, "Completed");
        }


        private void logMessage(IInvocation invocation, string message)
        {
            WFMUser user = null;
            // The CurrentUser setter is skipped, because the user it would read is the one being
            // assigned.
            if (invocation.Method.Name != "set_CurrentUser")
             {
            //Get the user
            user = GetTargetUser(invocation);

            if (user != null)
            {
                StringBuilder sbLogMessage = new StringBuilder();
                sbLogMessage.Append("Method :" + invocation.TargetType.Name + "." + invocation.Method.Name + "\r\n"); 
                sbLogMessage.Append("Invoked by PersonID:" + user.PersonID + "\r\n"); 
                sbLogMessage.Append("Message : " + message);
                WebTrace.Instance.LogInfo(sbLogMessage.ToString());
                 sbLogMessage = null;  
                }
            }
        }

        private WFMUser GetTargetUser(IInvocation invocation)
        {
            // Looks up the public CurrentUser property by name on the proxied object's runtime
            // type, where LogicServiceBase declares it.
            WFMUser user = (WFMUser) invocation.InvocationTarget.GetType().GetProperties().Where(m => m.Name.Equals("CurrentUser")).FirstOrDefault().
                       GetValue(invocation.InvocationTarget, null);
            
            return user;
        }
    }
}
