using System.Linq;
using System.Web.Mvc;
using WFM.CommonHelper.Helperclasses;
using WFM.DataService;

namespace WFMWeb.Controllers
{
    /// <summary>The web controls' example page: a grid of the workflow status values, a field editor, a button, a dialog and the nav bar.</summary>
    public class WebControlsExampleController : Controller
    {
        public ActionResult Index()
        {
            IBLogic logic = Ensure.MustExist("IBLogic", DependencyResolver.Current.GetService<IBLogic>());
            ViewBag.Statuses = logic.WorkflowStatusService.GetWorkflowStatus().ToList();
            return View(logic.WorkflowStatusService.Edit(null));
        }
    }
}

namespace WFMWebUI
{
    /// <summary>WfmWebViewBase's TResource for the web app's views: a view finds its strings in bin/WFMWebUI.Resources.dll
    /// under "WFMWebUI.Resources." and its path below Views (e.g. WFMWebUI.Resources.Issues.IssueEdit).</summary>
    public sealed class ViewResources { }
}
