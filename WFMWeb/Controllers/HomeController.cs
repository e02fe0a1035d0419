/*
 * Serves the home page: Index renders its default view with no model.
 */
using System.Web.Mvc;

namespace WFMWeb.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
