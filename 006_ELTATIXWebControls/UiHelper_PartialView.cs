  using System.Web;
  using System.Web.Mvc;
  using System.Web.Mvc.Html;
  using WFM.CommonHelper.Helperclasses;

  namespace WFM.WebControls
  {
      public static class UiHelper_PartialView
      {
          /// <summary>
          /// Renders a partial view with optional named parameters that go into the ViewBag and flow into the partial view.
          /// </summary>
          /// <param name="ui">Tthe UI helper.</param>
          /// <param name="partialName">The name of the partial that is to be rendered.</param>
          /// <param name="model">The model to be given to the partial.</param>
          /// <param name="objectForParams">A dynamic object that contains the params (name/values) to be given to the ViewBag.</param>
          public static MvcHtmlString PartialWithParams(this UiHelper ui, string partialName, object model, object objectForParams = null)
          {
              // The ViewData is a copy, so params added below reach only the partial and never the
              // caller's ViewBag.
              ViewDataDictionary viewData = new ViewDataDictionary(ui.Html.ViewData);
              viewData.Model = model;
              //And now just foreach through the properties creating the new key value pairs
              foreach (var attribute in Conversion.GetObjectValues(objectForParams))
              {
                  // A param overwrites any copied entry with the same key.
                  viewData[attribute.Key] = attribute.Value;
              }
              return ui.Html.Partial(partialName, model, viewData);
          }


          /// <summary>
          /// Renders the complete child action of an MVC partial view, adding the ViewBag properties
          /// </summary>
          /// <param name="ui">The UI helper.</param>
          /// <param name="actionName">Name of the action.</param>
          /// <param name="objectForParams">A dynamic object that contains the params (name/values) to be given to the ViewBag.</param>
          /// <returns>The rendered action</returns>
          public static MvcHtmlString ActionWithParams(this UiHelper ui, string actionName, object objectForParams = null)
          {
              // A null controller name makes Html.Action use the current controller.
              return ActionWithParams(ui, actionName, null, objectForParams);
          }


          /// <summary>
          /// Renders the complete child action of an MVC partial view, adding the ViewBag properties
          /// </summary>
          /// <param name="ui">The UI helper.</param>
          /// <param name="actionName">Name of the action.</param>
          /// <param name="controllerName">Name of the controller.</param>
          /// <param name="objectForParams">A dynamic object that contains the params (name/values) to be given to the ViewBag.</param>
          /// <returns>The rendered action</returns>
          public static MvcHtmlString ActionWithParams(this UiHelper ui, string actionName, string controllerName, object objectForParams = null)
          {
              // This is the current controller's own ViewData, not a copy. Params written here
              // stay set for the rest of the view after the child action returns.
              ViewDataDictionary viewData = ui.Html.ViewContext.Controller.ViewData;
              //And now just foreach through the properties creating the new key value pairs
              foreach (var attribute in Conversion.GetObjectValues(objectForParams))
              {
                  viewData[attribute.Key] = attribute.Value;
              }

              return ui.Html.Action(actionName, controllerName);
          }
      }
  }
