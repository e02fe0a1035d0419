  using System;
  using System.Web;
  using System.Web.Mvc;
  using System.Web.Routing;
  using DevExpress.Web.Mvc;
  using WFM.CommonHelper.Helperclasses;
  using WFM.CommonHelper.Interface;
  using System.Linq.Expressions;
  using System.Web.WebPages;

  namespace WFM.WebControls
  {
      public static class UiHelper_Script
      {

          /// <summary>
          /// Hooks the DevExpress script event.
          /// </summary>
          /// <param name="ui">The UI.</param>
          /// <param name="scriptFunction">The script function.</param>
          /// <param name="parameters">The parameters.</param>
          public static string HookScriptEventDevExpress(this UiHelper ui, string scriptFunction, params object[] parameters)
          {
              // scriptFunction is a composite format string, so literal braces in it must be
              // doubled. "go({0})" with 5 gives "go(5)".
              var functionName = string.Format(scriptFunction, parameters);
              // DevExpress needs to have an anonymous function added in order for the event to be hooked properly or events will fire out of order.
              return string.Format("function(s, e) {{ {0}; }}", functionName.Trim().TrimEnd(';'));
          }

      }
  }
