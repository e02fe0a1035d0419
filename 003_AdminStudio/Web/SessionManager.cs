/*
 * Handles forms-authentication login and logout and exposes per-user values kept in the ASP.NET
 * session. Login gets an authentication object from AuthenticateFactory, using the provider
 * already held in the session. On success it writes an encrypted, non-persistent forms ticket
 * cookie that carries the user's roles. It then fills the session keys named by SessionId with the
 * user's and the company's details. The static properties read those keys back, so they have
 * nothing to return until Login has stored them in the same session. Logout expires the cookie,
 * signs out, clears the session and runs token housekeeping.
 */
using System;
using System.Linq;
using System.Web;
using System.Globalization;

using AdminStudio.Data;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using AdminStudio.Trace;
using System.Web.Security;
using AdminStudio.Global;
using AdminStudio.Globalization;
using AMSBusinessLayer;

namespace AdminStudio.Web
{
    public class SessionManager
    {
        /// <summary>
        /// Member names, not numeric values, become session keys through ToString(), so renaming a
        /// member changes the key it reads and writes.
        /// </summary>
        public enum SessionId
        {
            CompanyId = 0,
            PersonID,
            UserName,
            DirectoryServiceID,
            DistinguishedName,
            UserCompanyName,
            PreventAutoLogon,
            DbProvider,
            ClientOffset,
            IsServicerCompanyUser,
            CompanyLogo
        }

		#region User Login

		/// <summary>
		/// Attempt to log into the application
		/// </summary>
		/// 
		/// <param name="strUserName">User Name</param>
        /// <param name="eSelectedUserType">The selected user type (app or directory)</param>
        /// <param name="strPassword">Password (plain text)</param>
        /// <param name="strEncryptedPassword">Encrypted password</param>
        /// <param name="passwordSalt">Password Encryption Salt for the account</param>
        /// <param name="directoryService">directory service type</param>
		/// <param name="ErrorMessage">Error message if login in invalid</param>
		/// 
		/// <returns>True if login is successful</returns>
        public static bool Login(string strUserName, EUserType eSelectedUserType, string strPassword, string strEncryptedPassword, string passwordSalt, string directoryService, ref string ErrorMessage)
		{
			try
			{
                TraceLog TraceLog = GetLogObject();
                TraceLog.LogInfo(string.Format("Trying to authenticate user: '{0}' with directory service '{1}'", strUserName, directoryService));


                // The DBProvider property reads the provider from the session, so one must be
                // stored there before Login is called.
                AMSBusinessLayer.IAuthenticateUser authenicatedUser = AMSBusinessLayer.AuthenticateFactory.GetAuthenticationObject(DBProvider, 
                    strUserName, eSelectedUserType, strPassword, strEncryptedPassword, passwordSalt, directoryService);                
				// A null authentication object ends the login with false and leaves ErrorMessage
				// unchanged.
				if (authenicatedUser == null)
				{
                    TraceLog.LogInfo(string.Format("oAuthenticate was NULL for user: '{0}' with directory service '{1}'", strUserName, directoryService));
					return false;
				}

                TraceLog.LogInfo(string.Format("Calling oAuthenticate.Authenticate() for user: '{0}' with directory service '{1}'", strUserName, directoryService));
				if (authenicatedUser.Authenticate())
				{
                    TraceLog.LogInfo(string.Format("oAuthenticate.Authenticate() PASSED for user: '{0}' with directory service '{1}'", strUserName, directoryService));
                    AMSBusinessLayer.Person loggedUser = authenicatedUser.GetUser();

                    //Added for the authorization
                    string[] roles = (string[])loggedUser.Roles.ToArray(typeof(string));
                    // Roles are joined with commas, e.g. Admin,Packager, and stored as the
                    // ticket's UserData.
                    var rolesStr = string.Join(",", roles);
                    TraceLog.LogInfo(string.Format("oLoggedUser.Roles returned Role(s): '{0}' object for user: '{1}' with directory service '{2}'", rolesStr, strUserName, directoryService));

                    // The ticket lifetime defaults to 19.5 minutes; a LoginPageTimeOut app setting
                    // overrides it. The setting is parsed with the invariant culture, so it needs
                    // a dot separator, e.g. 30.5. A value that does not parse throws, and the
                    // outer catch makes the login fail.
                    double timeout = 19.5;
                    NumberFormatInfo provider = (NumberFormatInfo)CultureInfo.InvariantCulture.GetFormat(typeof(NumberFormatInfo));
                    String tm = System.Configuration.ConfigurationManager.AppSettings["LoginPageTimeOut"];
                    if (!string.IsNullOrEmpty(tm))
                    {
                        timeout = double.Parse(tm.ToString(), provider);
                    }

                    //Cerate the Sign In Ticket and write the Cookie
                    string encTicket = FormsAuthentication.Encrypt(new FormsAuthenticationTicket(1,    //ticket format
                        strUserName,														//user name (or any info) to be stored in the ticket
                        DateTime.Now,														//ticket issue date/time
                        DateTime.Now.AddMinutes(timeout),									//ticket expiration date/time
                        false,																//indicates if the ticket should be stored as a prsistent cookie or in memory			                        
                        rolesStr															//any optional info can be stored in this field
                        ));

                    // No Expires is set, so the browser keeps this cookie only for the browser
                    // session.
                    HttpCookie authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encTicket);
					HttpContext.Current.Response.Cookies.Add(authCookie);

					//Set Session variable values
					HttpContext.Current.Session[SessionId.CompanyId.ToString()]				= loggedUser.CompanyID;
					HttpContext.Current.Session[SessionId.UserName.ToString()]				= loggedUser.UserName;
                    HttpContext.Current.Session[SessionId.DirectoryServiceID.ToString()]    = loggedUser.DirectoryServiceID;
					HttpContext.Current.Session[SessionId.DistinguishedName.ToString()]		= loggedUser.DistinguishedName;

                    //Get Company Information from DB
                    Company loggedInUserCompany = new Company(DBProvider, loggedUser.CompanyID);

                    // The company record is loaded with the user's CompanyID before its name,
                    // servicer flag and logo are stored.
                    HttpContext.Current.Session[SessionId.UserCompanyName.ToString()]		= loggedInUserCompany.CompanyName;
					HttpContext.Current.Session[SessionId.PersonID.ToString()]				= loggedUser.PersonID;
					// Each successful login clears PreventAutoLogon.
					HttpContext.Current.Session[SessionId.PreventAutoLogon.ToString()]		= null;

                    //Set the IsServicerCompanyUser:1 = Is Servicing Company, 0 = Is Non-Servicing (Customer) Company
                    HttpContext.Current.Session[SessionId.IsServicerCompanyUser.ToString()] = (loggedInUserCompany.IsServiceCompany) ? "1" : "0";

                    //Set Company logo information in session
                    HttpContext.Current.Session[SessionId.CompanyLogo.ToString()] = loggedInUserCompany.CompanyLogo;
					return true;
				}
                else
                {
                    TraceLog.LogInfo(string.Format("oAuthenticate.Authenticate() FAILED for user: '{0}' with directory service '{1}'", strUserName, directoryService)); 

                    // ErrorMessage is set only for a locked account; other failed attempts just
                    // return false.
                    if (authenicatedUser.IsLocked())
                        ErrorMessage = Language.GetString("User_is_locked");
                }
                
			}
			catch (Exception e)
			{
                // Exceptions are logged as the stack trace and the inner exception but not
                // rethrown, so the method falls through to return false.
                TraceLog log = GetLogObject();
                if (log != null)
                {
                    log.LogError(e.StackTrace);
                    log.LogError(e.InnerException);
                }
			}

			return false;
        }

        /// <summary>
        /// Returns WebTrace.Instance; if reading it throws, it is read again and its trace level is
        /// forced to Verbose.
        /// </summary>
        static TraceLog GetLogObject()
        {
            TraceLog log = null;
            try
            {
                log = WebTrace.Instance;
            }
            catch (Exception) // The wse.config is missing or corrupted, enable verbose logging
            {
                log = WebTrace.Instance;
                log.TraceLevel = System.Diagnostics.TraceLevel.Verbose;
            }
            return log;
        }

        public static void Logout()
        {
            // Blanks the response's forms cookie and dates it DateTime.MinValue so the browser
            // drops it, alongside FormsAuthentication.SignOut.
            HttpCookie authenticationCookie = HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName];
            if (authenticationCookie != null)
            {
                authenticationCookie.Value = "";
                authenticationCookie.Expires = DateTime.MinValue;
            }

            FormsAuthentication.SignOut();
          
            // Clear removes every key but keeps the session itself, so the properties below return
            // null afterwards.
            HttpContext.Current.Session.Clear();

            TokenManager.HouseKeeping();

        }
        #endregion

        /// <summary>Saves the Client (browser) TimeZone in the session
        /// </summary>
        /// <param name="offset"></param>
        public static void SetClientOffset(string offset)
        {
            // An empty offset stores the server's own UTC offset in minutes with its sign flipped:
            // a server at UTC+2 stores -120. A non-empty offset is stored as the raw string, so
            // readers may get an int or a string.
            if (offset.Length <= 0)
            {                
                TimeSpan span = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                int minutes = Convert.ToInt32(span.TotalMinutes);
                minutes = -minutes;
                HttpContext.Current.Session[SessionId.ClientOffset.ToString()] = minutes;
            }
            else
            {
                HttpContext.Current.Session[SessionId.ClientOffset.ToString()] = offset;
            }
        }

       
        public static DBProvider DBProvider
        {
            get
            {
                // Uses as, so it returns null when nothing is stored under the key or the stored
                // object is not a DBProvider.
                DBProvider oDbProvider = HttpContext.Current.Session[SessionId.DbProvider.ToString()] as DBProvider;
                return oDbProvider;
            }
        }
        public static String CompanyID
        {
            get
            {
                // Uses as string, so it returns null when the stored CompanyID is missing or is
                // not a string.
                string strCompanyID = HttpContext.Current.Session[SessionId.CompanyId.ToString()] as string;
                return strCompanyID;
            }
        }
        public static String CompanyLogo
        {
            get
            {
                string strCompanyLogo = HttpContext.Current.Session[SessionId.CompanyLogo.ToString()] as string;
                return strCompanyLogo;
            }
        }
        public static String UserName
        {
            get
            {
                string strUserName = HttpContext.Current.Session[SessionId.UserName.ToString()] as string;
                return strUserName;
            }
        }
        public static String LoggedPersonID
        {
            get
            {
                // Returns null unless Login stored a string PersonID under the key.
                string strUserPersonID = HttpContext.Current.Session[SessionId.PersonID.ToString()] as string;
                return strUserPersonID;
            }
        }
        public static Boolean IsServicerCompanyUser
        {
            get
            {
                // Login stores this flag as "1" or "0", and only "1" means a servicer company
                // user.
                if (HttpContext.Current.Session[SessionId.IsServicerCompanyUser.ToString()].ToString() == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
	}
}
