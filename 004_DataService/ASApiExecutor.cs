/*
 * Builds and sends HTTP requests to a remote web API. The base address comes from the company
 * preference key ARAPIServer, read when the executor is constructed. A caller either sets
 * ApiMethods and ApiParameters and calls the parameterless ExecuteApi, which fills numbered
 * placeholders in the method's URL template, or passes a relative URL and a request type to the
 * other ExecuteApi overload. Both overloads route to ExecuteGet, ExecutePost or ExecutePut. Each
 * of these builds a new HttpClient through GetHttpClient, logs through the shared
 * ASIntegrationLogger and packs the status, body and error flag into an ASResponseResults.
 */
using EncryptionUtility;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;
using System.Web;
using WFM.Data;

namespace WFM.DataService
{
    public class ASApiExecutor
    {
        AdminStudio.Data.DBProvider m_dbProvider;
        /// <summary>
        /// User id passed to every company-preference lookup; it stays empty until the constructor
        /// assigns it.
        /// </summary>
        private string m_loggedInUserId = string.Empty;
        /// <summary>
        /// Returned as ResultContent, with IssError set, whenever GetHttpClient yields null because
        /// no base URL is known.
        /// </summary>
        private const string errBaseUrlMissing = "AdminStudio base URL not configured. Please configure this in Company preference page";
        public ASApiExecutor(AdminStudio.Data.DBProvider _provider, string loggedInUserId)
        {
            m_dbProvider = _provider;
            m_loggedInUserId = loggedInUserId;
            // The preference is read twice, once for the null check and once for the value. When
            // the key has no value, BaseUrl stays null and every later request fails in
            // GetHttpClient without touching the network.
            if (GetConfigurationValue("ARAPIServer") != null)
                BaseUrl = GetConfigurationValue("ARAPIServer");
        }
        string GetUrl()
        {
            // Placeholders are written as {n}, where n is a parameter's ParameterIndex. For
            // example, a template ending in items/{0} with a parameter of index 0 and value 42
            // becomes items/42. Every occurrence of a marker is replaced, and a marker with no
            // matching parameter stays in the URL as written.
            string apiStruct = ApiMethods.WebAPIUrl;
            string pMarker, pValue;
            pMarker = pValue = string.Empty;
            // ApiParameters must be set before this runs; foreach over a null sequence throws a
            // NullReferenceException.
            foreach (var item in this.ApiParameters)
            {
                pMarker = ("{" + item.ParameterIndex + "}");
                pValue = item.ParameterValue;
                apiStruct = apiStruct.Replace(pMarker, pValue);
            }
            return apiStruct;
        }
        private string GetConfigurationValue(string key)
        {
            // A new preferences object is created for every lookup from the stored provider and
            // user id; the two empty strings and false are passed as they stand.
            var companyPref = new WFMCompanyPreferences.CompanyPreferences(m_dbProvider, m_loggedInUserId, "", "", false);
            return companyPref.GetPreferenceValue(key);
        }
        /// <summary>
        /// Supplies both the URL template and the request type for the parameterless ExecuteApi, so
        /// it must be set before that call.
        /// </summary>
        public ASWebApiMethods ApiMethods { get; set; }
        public IEnumerable<AsApiParameters> ApiParameters { get; set; }
        public string BaseUrl { get; set; }
        /// <summary>
        /// Chooses the verb from ApiMethods.RequestType. Put is sent as a POST through ExecutePost,
        /// and every other type, Patch included, goes out as a GET.
        /// </summary>
        public ASResponseResults ExecuteApi()
        {
            ASResponseResults results = null;
            string logInform = string.Format("Executin Adminstudion API", Array.Empty<object>());
            ASIntegrationLogger.Instance.LogInfo(logInform);
            string url = GetUrl();
            logInform = string.Format(" Making request for {0}  ", url);
            ASIntegrationLogger.Instance.LogInfo(logInform);
            if (this.ApiMethods.RequestType == ASRequestType.Put)
                results = ExecutePost(url);
            else
                results = ExecuteGet(url);
            logInform = string.Format("Completed execution", Array.Empty<object>());
            ASIntegrationLogger.Instance.LogInfo(logInform);
            return results;
        }
        /// <summary>
        /// Takes a URL relative to BaseUrl and maps the request type: Put sends a POST, Patch sends
        /// a PUT and anything else sends a GET. For example, ReleaseAsReceiept passes Patch and so
        /// issues an HTTP PUT.
        /// </summary>
        public ASResponseResults ExecuteApi(string Url, ASRequestType methodType)
        {

            string logInform = string.Format(" Making request for {0} and Method Type {1} ", Url, methodType);
            ASIntegrationLogger.Instance.LogInfo(logInform);
            ASResponseResults results = null;
            if (methodType == ASRequestType.Put)
                results = ExecutePost(Url);
            else if (methodType == ASRequestType.Patch)
            {
                results = ExecutePut(Url);
            }
            else
                results = ExecuteGet(Url);

            logInform = string.Format("Completed execution", Array.Empty<object>());
            ASIntegrationLogger.Instance.LogInfo(logInform);
            return results;
        }

        /// <summary>
        /// Returns null instead of throwing when no base URL is configured; each request method
        /// tests for null and reports errBaseUrlMissing.
        /// </summary>
        public HttpClient GetHttpClient()
        {
            if (string.IsNullOrEmpty(BaseUrl))
            {
                return null; ;

            }
            HttpClient client = new HttpClient();
            // The database connection string is encrypted and then URL-encoded before it is
            // attached as the ConnectionInfo header, so it travels with every request made by this
            // client.
            EncryptionUtility.EncryptionUtility encryptionUtility = new EncryptionUtility.EncryptionUtility();
            string CnString = GetConnectionString();
            string ecryptropcstr = encryptionUtility.Encrypt(CnString);
            ecryptropcstr = System.Web.HttpUtility.UrlEncode(ecryptropcstr);
            client.DefaultRequestHeaders.Accept.Clear();
            ASIntegrationLogger.Instance.LogInfo("ConnectionInfo");
            client.DefaultRequestHeaders.Add("ConnectionInfo", ecryptropcstr);
            // Setting BaseAddress lets callers pass relative paths such as
            // message/transactions/{id}/details.
            client.BaseAddress = new Uri(BaseUrl);
            return client;
        }
        string GetConnectionString()
        {
            return DataService.SQLDbAccess.GetConnectionString();
        }
        /// <summary>
        /// Sends a GET and blocks on the task until the body is read. On a success status
        /// ResultContent holds the body; otherwise ResultContent holds the status code name and
        /// ErrorText holds the reason phrase.
        /// </summary>
        public ASResponseResults ExecuteGet(string Url)
        {
            string LogMessage = string.Empty;
            LogMessage = string.Format("Get request for {0} ", Url);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            ASResponseResults asresults = new ASResponseResults();
            string responseResults = string.Empty;
            // The using statement governs the whole if/else that follows, so the client is
            // disposed after either branch; a null client is allowed by using and is simply not
            // disposed.
            using (HttpClient client = GetHttpClient())
            if (client == null)
            {
                LogMessage = string.Format("Client Creation failed for get", Array.Empty<object>());
                ASIntegrationLogger.Instance.LogInfo(LogMessage);
                asresults.IssError = true;
                asresults.ResultContent = errBaseUrlMissing;
            }
            else
            {
                HttpResponseMessage response = null;
                response = client.GetAsync(Url, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                // IssError starts false and is turned on only for a non-success status; exceptions
                // thrown by the request itself are not caught in this method and reach the caller.
                asresults.IssError = false;
                if (response.IsSuccessStatusCode)
                {
                    responseResults = response.Content.ReadAsStringAsync().Result;
                    asresults.ResultContent = responseResults;
                    LogMessage = string.Format("Get successfull for {0} ", Url);
                    ASIntegrationLogger.Instance.LogInfo(LogMessage);
                }
                else
                {
                    responseResults = response.StatusCode.ToString();
                    asresults.ResultContent = responseResults; ;
                    asresults.ErrorText = response.ReasonPhrase;
                    asresults.IssError = true;
                    LogMessage = string.Format("Host Get request failed for {0} and Content is {1} ", Url, responseResults);
                    ASIntegrationLogger.Instance.LogError(LogMessage);
                }
                // Only this GET path fills ResponseStatus; ExecutePost and ExecutePut leave it
                // unset.
                asresults.ResponseStatus = response.StatusCode.ToString();
                response.Dispose();
            }
            LogMessage = string.Format("Get Request Completed {0} ", Url);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            return asresults;
        }

        /// <summary>
        /// Sends a POST with no body. On failure the fields are the reverse of ExecuteGet:
        /// ResultContent takes the reason phrase and ErrorText takes the status code name.
        /// </summary>
        public ASResponseResults ExecutePost(string Url)
        {
            string LogMessage = string.Empty;
            LogMessage = string.Format("Post request for {0} ", Url);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            ASResponseResults asresults = new ASResponseResults();
            string responseResults = string.Empty;
            using (HttpClient client = GetHttpClient())
            if (client == null)
            {
                LogMessage = string.Format("Client Creation failed for post", Array.Empty<object>());
                ASIntegrationLogger.Instance.LogInfo(LogMessage);
                asresults.IssError = true;
                asresults.ResultContent = errBaseUrlMissing;
            }
            else
            {
                HttpResponseMessage response = null;
                response = client.PostAsync(Url, null).Result;
                asresults.IssError = false;
                if (response.IsSuccessStatusCode)
                {
                    LogMessage = string.Format("Post successfull for {0} ", Url);
                    ASIntegrationLogger.Instance.LogInfo(LogMessage);
                    responseResults = response.Content.ReadAsStringAsync().Result;
                    asresults.ResultContent = responseResults;
                }
                else
                {
                    responseResults = response.StatusCode.ToString();
                    asresults.ResultContent = response.ReasonPhrase;
                    asresults.ErrorText = responseResults;
                    asresults.IssError = true;
                    LogMessage = string.Format("Host post request failed for {0} and Content is {1} ", Url, responseResults);
                    ASIntegrationLogger.Instance.LogError(LogMessage);
                }
                response.Dispose();
            }
            LogMessage = string.Format("PostCompleted for {0} ", Url);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            return asresults;
        }

        /// <summary>
        /// Sends a PUT with no body. On failure ResultContent holds the status code name and
        /// ErrorText is left unset.
        /// </summary>
        public ASResponseResults ExecutePut(string Url)
        {
            string LogMessage = string.Empty;
            LogMessage = string.Format("Put request for {0} ", Url);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            ASResponseResults asresults = new ASResponseResults();
            string responseResults = string.Empty;
            using (HttpClient client = GetHttpClient())
            if (client == null)
            {
                LogMessage = string.Format("Client Creation failed for put", Array.Empty<object>());
                ASIntegrationLogger.Instance.LogInfo(LogMessage);
                asresults.IssError = true;
                asresults.ResultContent = errBaseUrlMissing;
            }
            else
            {
                HttpResponseMessage response = null;
                response = client.PutAsync(Url, null).Result;
                asresults.IssError = false;
                if (response.IsSuccessStatusCode)
                {
                    LogMessage= string.Format("Put successfull for {0} ", Url);
                    ASIntegrationLogger.Instance.LogInfo(LogMessage);
                    responseResults = response.Content.ReadAsStringAsync().Result;
                    asresults.ResultContent = responseResults;
                }
                else
                {
                    responseResults = response.StatusCode.ToString();
                    asresults.ResultContent = responseResults;
                    asresults.IssError = true;
                    LogMessage = string.Format("Host put request failed for {0} and Content is {1} ", Url, responseResults);
                    ASIntegrationLogger.Instance.LogError(LogMessage);
                }
                response.Dispose();
            }
            LogMessage = string.Format("Put request Completed for {0} ", Url);
            ASIntegrationLogger.Instance.LogInfo(LogMessage);
            return asresults;
        }
    }
}
