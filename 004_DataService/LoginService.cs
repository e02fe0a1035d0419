/*
 * Supplies the login form, authenticates users and reads their company, roles and permissions
 * through the inherited dbProvider. GetEmptyLogin lists the authentication choices and GetUserType
 * turns the chosen one into an EUserType. Login passes that type to AuthenticateFactory and, on
 * success, copies person and company details into an ApplicationUser. Script wraps a script
 * control that loads a JScript file and runs named functions from it.
 */
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSBusinessLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Security.Principal;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    #region Login Service
    /// <summary>
    /// Class that will handle all of our logic around logging in the site and retrieving permission information
    /// </summary>
    public class LoginService : LogicServiceBase<ILoginService>, ILoginService
    {
        public EUserType UserType;
        /// <summary>
        /// Value of the Database option added by GetEmptyLogin, and the value GetUserType compares
        /// against to choose SQL authentication.
        /// </summary>
        private const string AMSDATABASE = "0";
        /// <summary>
        /// The ID sits inside single quotes; GetUserCompanyByID doubles any quotes in it before
        /// formatting.
        /// </summary>
        private const string stgGetUserCompany = "SELECT COMPANYID FROM AMS_Person WHERE PERSONID='{0}'";

        /// <summary>
        /// Called to get the login and apply the authentication domains.
        /// </summary>
        public LoginViewModel GetEmptyLogin()
        {
            LoginViewModel loginView = new LoginViewModel();
            SelectListItem obj = null;
            string strKey = string.Empty;
            // Each directory service key becomes an option value, with its hashtable value as
            // display text. Hashtable order is unspecified, so the domain order may vary; the
            // Database option is always appended last.
            Hashtable htDomains = DirectoryServiceManager.GetDirectoryServicesForAuthentication(dbProvider);
            foreach (var directoryService in htDomains.Keys)
            {
                strKey = string.Empty;
                strKey = directoryService.ToString();
                obj = new SelectListItem();
                obj.Text = (htDomains[strKey]).ToString();
                obj.Value = strKey;
                loginView.Domains.Add(obj);
            }

            obj = new SelectListItem();
            obj.Text = "Database";
            obj.Value = AMSDATABASE;
            loginView.Domains.Add(obj);

            return loginView;
        }

        /// <summary>
        /// Called to get the user type (local domain or database)
        /// </summary>
        public EUserType GetUserType(bool eutGuest, string selectedValue)
        {
            // The guest flag takes precedence over the selection. Otherwise "0" gives SQL and any
            // other value, including null, gives LDAP.
            if (!eutGuest)
            {
                if (selectedValue == AMSDATABASE)
                {
                    return EUserType.eutSQL;
                }
                else
                {
                    return EUserType.eutLDAP;
                }
            }
            else
            {
                return EUserType.eutGuest;
            }
        }

        /// <summary>
        /// Called to authenticate the user login.
        /// </summary>
        /// <param name="strUserName">the username</param>
        /// <param name="strPassword">the password</param>
        /// <param name="directoryService">the directory service name</param>
        /// <param name="eSelectedUserType">the user type <see cref="AdminStudio.Data.EUserType"/></param>
        /// <param name="model">the login view model <see cref="WFM.Data.ViewModels.LoginViewModel"/></param>
        /// <param name="path">the path to the js decryption</param>
        /// <returns>the application user object</returns>
        public ApplicationUser Login(string strUserName, string strPassword, string directoryService, EUserType eSelectedUserType, LoginViewModel model, string path)
        {
            // Returns null when the factory yields no authentication object; otherwise returns a
            // user whose IsAuthenticated becomes true only after Authenticate passes. A failed
            // attempt leaves it false and sets ErrorStatus to "User_is_locked" when the account is
            // locked. Any exception, including a missing script file at fileName, is stored in
            // ErrorStatus with IsAuthenticated still false.
            ApplicationUser user = new ApplicationUser();
            user.IsAuthenticated = false;
            try
            {

                user.UserName = strUserName;
                string encriptedPassword = model.EncriptedPwd;
                string seed = model.SeedValue;
                String domainName = string.Empty;
                string fileName = System.IO.Path.Combine(path, "scripts", "WfmScripts", "xorDecrypt.js");
                Script script = new Script(fileName);
                object[] parameters = new object[2];

                // The password handed to authentication is taken from the model, replacing the
                // strPassword argument.
                strPassword = model.Password;
                // SQL users authenticate with an empty domain name; LDAP and guest users use the
                // selected directory service.
                if (eSelectedUserType != EUserType.eutSQL)
                {
                    domainName = directoryService;
                }

                TraceLog log = WebTrace.Instance;
                log.LogInfo(String.Format("Trying to authenticate user: '{0}' with directory service '{1}'",
                    strUserName,
                    directoryService));

                IAuthenticateUser obAuth = AuthenticateFactory.GetAuthenticationObject(dbProvider, strUserName,
                    eSelectedUserType, strPassword, encriptedPassword, seed, domainName);

                if (obAuth == null)
                {
                    log.LogInfo(String.Format("oAuthenticate was NULL for user: '{0}' with directory service '{1}'",
                        strUserName,
                        domainName));
                    return null; // default login page
                }
                else
                {
                    log.LogInfo(String.Format("Calling oAuthenticate.Authenticate() for user: '{0}' with directory service '{1}'",
                        strUserName,
                        domainName));
                    if (obAuth.Authenticate())
                    {
                        log.LogInfo(
                            String.Format("oAuthenticate.Authenticate() PASSED for user: '{0}' with directory service '{1}'",
                                strUserName,
                                domainName));
                        Person objPerson = obAuth.GetUser();
                        //retrieving roles of user
                        user.Roles = objPerson.Roles;

                        Company company = new Company(dbProvider, objPerson.CompanyID);

                        user.CompanyID = objPerson.CompanyID;
                        // The LDAP full name is shown only when the person has both a directory
                        // service ID and a distinguished name; otherwise the stored user name is
                        // used.
                        if (!String.IsNullOrEmpty(objPerson.DirectoryServiceID) && !String.IsNullOrEmpty(objPerson.DistinguishedName))
                            user.UserName = objPerson.FullNameOfLDAPUser;
                        else
                            user.UserName = objPerson.UserName;

                        user.DirectoryServiceID = objPerson.DirectoryServiceID;
                        user.DistinguishedName = objPerson.DistinguishedName;

                        user.CompanyName = company.CompanyName;
                        user.PersonID = objPerson.PersonID;
                        user.Id = objPerson.PersonID;
                        user.IsServiceCompany = company.IsServiceCompany ? true : false;

                        // ServicerCompanyID is copied only for ordinary companies and stays at its
                        // default for service companies.
                        if (!user.IsServiceCompany)
                        {
                            user.ServicerCompanyID = company.ServicerCompanyID;
                        }

                        user.CompanyLogo = company.CompanyLogo;
                        user.CompanyUrl = company.CompanyUrl;
                        user.IsAuthenticated = true;
                    }
                    else
                    {
                        log.LogInfo(string.Format("oAuthenticate.Authenticate() FAILED for user: '{0}' with directory service '{1}'",
                        strUserName,
                        directoryService));
                        if (obAuth.IsLocked())
                        {
                            user.ErrorStatus = "User_is_locked";
                        }
                        user.IsAuthenticated = false;
                    }
                }

            }
            catch (Exception exc)
            {
                user.ErrorStatus = exc.Message;
            }
            return user;
        }

        /// <summary>
        /// Returns the person's company ID, or an empty string when the query returns no row or an
        /// empty value.
        /// </summary>
        public string GetUserCompanyByID(string userId)
        {
            string qry = string.Format(stgGetUserCompany, userId == null ? null : userId.Replace("'", "''"));
            object isNull = dbProvider.ExecuteScalar(CommandType.Text, qry);
            if (isNull == null || string.IsNullOrEmpty(isNull.ToString()))
                isNull = string.Empty;
            return isNull.ToString();
        }

        public ArrayList GetlogOnuserRoles(string userId)
        {
            Person objPerson = new Person(dbProvider, userId);
            return objPerson.Roles;

        }

        public IEnumerable<KeyValuePair<int, string>> GetloginUserPermission(string userId)
        {
            // Maps each permission to its value and its WFM_UI_Permission name; Enum.GetName gives
            // null for a value with no matching member.
            return WFM.DataService.DomainHelper.AccountsHelper.GetUserPermission(ref dbProvider, userId, GridSearchText).Cast<UserPermission>()
                .Select(permission => new KeyValuePair<int, string>(permission.PermissionValue, Enum.GetName(typeof(WFM.Data.WFMEnums.WFM_UI_Permission), permission.PermissionValue))).ToList();
        }

        /// <summary>
        /// Builds the same pairs from the permission list of an AMSSitePrincipal made from the
        /// identity and roles, casting every entry value to Permission.
        /// </summary>
        public IEnumerable<KeyValuePair<int,string>> GetloginUserPermission(IIdentity identity, string[] roles)
        {
            IList<KeyValuePair<int, string>> returnPerms = new List<KeyValuePair<int, string>>();
            AMSSitePrincipal principal = new AMSSitePrincipal(dbProvider,identity, roles);
            foreach (DictionaryEntry pair in principal.PermList)
            {
                AdminStudio.Data.RelationalObjects.Permission p = (AdminStudio.Data.RelationalObjects.Permission)pair.Value;
                returnPerms.Add(new KeyValuePair<int, string>(p.PermissionValue, Enum.GetName(typeof(WFM.Data.WFMEnums.WFM_UI_Permission), p.PermissionValue)));
            }
            return returnPerms;
        }
    }
    #endregion

    #region JS Utilities
    /// <summary>
    /// Wraps a script control set to JScript with UI disabled. The constructor loads the whole
    /// file, so a missing or unreadable file throws from the constructor.
    /// </summary>
    public class Script
    {
        private MSScriptControl.ScriptControl script =
    new MSScriptControl.ScriptControl();

        public Script(string scriptFile)
        {
            script.AllowUI = false;
            script.Language = "JScript";
            Load(scriptFile);
        }

        private void Load(string scriptFile)
        {
            System.IO.FileStream fs = System.IO.File.OpenRead(scriptFile);
            System.IO.StreamReader sr = new System.IO.StreamReader(fs);
            script.AddCode(sr.ReadToEnd());
            sr.Close();
            fs.Close();
        }

        /// <summary>
        /// Runs the named function from the loaded code, passing the parameter array by reference
        /// to Run.
        /// </summary>
        public object CallFunction(string function, ref object[] parameters)
        {
            return script.Run(function, ref parameters);
        }
    }

    #endregion
}
