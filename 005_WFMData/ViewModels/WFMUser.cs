/*
 * Holds a user's identity, company details, roles, permissions, grid settings and session
 * preference as a serializable object. HasPermission is the only logic: it searches the
 * UserPermissions pairs for one whose key equals the given enum's integer value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using WFM.Data.Resources.WFMEnums;
using System;

namespace WFM.Data.ViewModels
{
    [Serializable]
    public class WFMUser
    {
        private IEnumerable<KeyValuePair<string, string>> _userGridSettings;
        public string PersonID { get; set; }
        public string CompanyId { get; set; }
        public string CompanyUrl { get; set; }
        public string CompanyName { get; set; }
        public string ServicerCompanyID { get; set; }
        public string UserName { get; set; }
        public string DirectoryServiceID { get; set; }
        public string DistinguishedName { get; set; }
        public string UserCompanyName { get; set; }
        public bool PreventAutoLogon { get; set; }
        public bool IsServicerCompanyUser { get; set; }
        public string CompanyLogo { get; set; }

        public string[] UserRoles { get; set; }
        public IEnumerable<KeyValuePair<int, string>> UserPermissions { get; set; }

        public bool HasPermission(WFMEnums.WFM_UI_Permission permisisonId)
        {
            // Compares each Key with the enum cast to int, so an enum value of 5 matches any entry
            // keyed 5, whatever its string, and duplicates still give true. UserPermissions must
            // be assigned first, because Where throws ArgumentNullException on a null source.
            if (UserPermissions.Where(m => m.Key == (int)permisisonId).Any())
                return true;
            else
                return false;
        }

        public string ClientOffset { get; set; }

        /// <summary>
        /// Stores and returns the caller's sequence as given, with no checks.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> UserGridSettings
        {
            get { return _userGridSettings; }
            set { _userGridSettings = value; }
        }

        #region LoginSessionTimeout

        /// <summary>
        /// true = Keep Me Logged In
        /// false = dont keep me logged in
        /// </summary>
        public bool KeepMeLoggedIn { get; set; }

        #endregion LoginSessionTimeout
    }

    /// <summary>
    /// Has the same name-and-value shape as one UserPermissions entry.
    /// </summary>
    [Serializable]
    public class UserPermission
    {
        public string PermissionName { get; set; }
        public int PermissionValue { get; set; }
    }    
}
