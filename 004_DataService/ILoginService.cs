using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using AdminStudio.Data;
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public interface ILoginService : ILogicService
    {
        LoginViewModel GetEmptyLogin();

        string GetUserCompanyByID(string userId);

        /// <summary>
        /// Maps the guest flag and the selected value onto an EUserType.
        /// </summary>
        EUserType GetUserType(bool eutGuest, string selectedValue);

        /// <summary>
        /// Doeses the user exist.
        /// </summary>
        /// <param name="strUserName">Name of the string user.</param>
        /// <param name="strPassword">The string password.</param>
        /// <param name="directoryService">The directory service.</param>
        /// <param name="eSelectedUserType">Type of the e selected user.</param>
        /// <param name="model">The model.</param>
        /// <param name="path">The path.</param>
        /// <returns>Returns the application user</returns>
        ApplicationUser Login(String strUserName, String strPassword, string directoryService, EUserType eSelectedUserType, LoginViewModel model, string path);

        /// <summary>
        /// Gets the name of the logOn user, using user ID and user role as inputs.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>The role name of the user.</returns>
        ArrayList GetlogOnuserRoles(string userId);
        /// <summary>
        /// Gets the roles and the corresponding rights that are enabled for the logged on user.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>KeyValuePair of corresponfing values.</returns>
        IEnumerable<KeyValuePair<int, string>> GetloginUserPermission(string userId);
        /// <summary>
        /// Overload that works from an IIdentity and a role array instead of a user ID. It returns
        /// the same int/string pairs as the user-ID version.
        /// </summary>
        IEnumerable<KeyValuePair<int, string>> GetloginUserPermission(IIdentity identity, string[] roles);
    }
}
