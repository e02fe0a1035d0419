/*
 * Renders a DevExpress MVC navigation bar through the UiHelper's Html helper, 260 pixels wide with
 * auto-collapse on, and returns it as HTML output.
 */
namespace WFM.WebControls.Display
{
    using DevExpress.Web.Mvc;
    using DevExpress.Web.Mvc.UI;
    using System.Web;
    using System.Web.UI.WebControls;
    using WFM.CommonHelper.Helperclasses;

    public static class UiHelper_VnavBar
    {
        public static IHtmlString WFMVNavBar(this UiHelper Ui)
        {
            return Ui.Html.DevExpress().NavBar(delegate (NavBarSettings setting)
            {
                setting.AutoCollapse = true;
                setting.Width = Unit.Pixel(260);
            }).GetHtml();
        }
    }
}
