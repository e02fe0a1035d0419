/*
 * Renders the navigation bar for the current user's permissions. It prefers an extended definition
 * that NavExtension checks against a schema. It falls back to deserializing the default XML when
 * that definition is invalid or yields null. Every NavBar call overwrites two static fields with
 * the load outcome and the validation errors. Because they are static, these are shared by all
 * requests and reflect the most recent call. The chosen WFMNav then produces the HTML through the
 * request's IWebView.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using AdminStudio.Trace;
using Newtonsoft.Json;
using WFM.CommonHelper.Helperclasses;
using WFM.CommonHelper.Interface;

namespace WFM.WebControls
{
    public static class UiHelper_NavBar
    {
        /// <summary>
        /// Wraps HttpContext.Current, so it only works during a request.
        /// </summary>
        private static IWebView GetWebView()
        {
            var context = new HttpContextWrapper(HttpContext.Current);
            return context.GetWebView();
        }

        /// <summary>
        /// Static and so shared across requests; it reads true until the first NavBar call sets it.
        /// </summary>
        private static bool _IsExtenstionLoaded = true;
        private static string _ExtesnsionLoadError = string.Empty;

        public static bool IsExtenstionLoaded
        {
            get { return _IsExtenstionLoaded; }
        }

        public static string ExtesnsionLoadError
        {
            get { return _ExtesnsionLoadError; }
        }

        public static IHtmlString NavBar(this UiHelper Ui, UserAccessPermissions userRights)
        {
            string xmlDefaultPath = HttpContext.Current.Server.MapPath("~/App_Data/NavBar.xml");
            string xmlSchemaPath = HttpContext.Current.Server.MapPath("~/NavExtension/NavBar.xsd");
            string xmlExtesnionPath = HttpContext.Current.Server.MapPath("~/NavExtension/NavBar_Extensions.xml");

            


            INavExtension nav_ex = null;

            nav_ex = new NavExtension(xmlDefaultPath, xmlExtesnionPath, xmlSchemaPath);

            // Check validity
            WFMNav nav = new WFMNav();
            // The default file is read only in the fallback paths, so a valid extension that
            // returns a nav never touches it.
            if (nav_ex.IsValid())
            {
                nav = nav_ex.GetNavBar();
                if (nav == null)
                    nav = LoadNavBar(xmlDefaultPath);
                _IsExtenstionLoaded = true;
            }
            else
            {
                _IsExtenstionLoaded = false;
                nav = LoadNavBar(xmlDefaultPath);
            }
            // Copied in both branches, so the errors from the most recent call are exposed either
            // way.
            _ExtesnsionLoadError = nav_ex.ValidationErrors;
            
            IWebView webViewService = GetWebView();
            IHtmlString result = nav.GetNavBar(webViewService, userRights);
            // Logged only when the extension was rejected and there is a message, after rendering
            // has already succeeded.
            if ((!_IsExtenstionLoaded) && (!String.IsNullOrEmpty(_ExtesnsionLoadError)))
                WebTrace.Instance.LogError(_ExtesnsionLoadError);
            return result;
        }

        /// <summary>
        /// Deserializes the whole file into a WFMNav. A missing or malformed file throws out of
        /// NavBar.
        /// </summary>
        private static WFMNav LoadNavBar(String defaultNavPath)
        {
            var serializer = new XmlSerializer(typeof(WFMNav));
            var reader = new StreamReader(defaultNavPath);
            var nav = (WFMNav)serializer.Deserialize(reader);
            reader.Close();
            return nav;
        }
    }
}
