/*
 * Lists the companies a user may manage and reads and saves company preferences, using the global
 * preferences table when the company is the one named AMS_SYSTEM and the per-company table
 * otherwise. GetPreferencesByCompany loads the rows and then fills option lists: enum-backed
 * preferences from WFM_Enums and drop-down ("DD") preferences from the roles of the user's service
 * company. SavePreferences writes each value, refreshes any cached copy keyed by company and
 * preference name, and stamps the company's update user and time. The SQL is built as text, with
 * EscapeSqlValue doubling quotes in the values it wraps.
 */
namespace WFM.DataService
{
    using AdminStudio.Trace;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using AdminStudio.Data;
    using AMSBusinessLayer;
    using System.Web;
    using WFM.Data.ViewModels;
    using System.Web.Mvc;
    using WFM.Data;
    using static Data.WFMEnums;
    using WFMCompanyPreferences;

    /// <summary>
    /// Class contains methods for all Company Preferences actions
    /// </summary>
    public class CompanyPreferences : LogicServiceBase<ICompanyPreferences>, ICompanyPreferences
    {
        /// <summary>
        /// Id of the AMS_SYSTEM company; it is read again at the start of each get or save rather
        /// than kept between calls.
        /// </summary>
        string superUserCompanyId = string.Empty;
        private const string sqlGlobalPreferences = "Select * from AMS_GlobalCompanyPreferences with (nolock)";
        private const string sqlCompanyPreferences = "Select * from AMS_CompanyPreferences with (nolock) where companyId='{0}'";
        private const string sqlGetEnumValues = "select EnumCode as Value, EnumDescription as Text from WFM_Enums with (nolock) where EnumType='{0}'";
        /// <summary>
        /// ExecuteScalar returns the first column of the first row; when no row matches,
        /// Convert.ToString gives an empty string, so only an empty companyId would then pick the
        /// global table.
        /// </summary>
        private string sqlGetSUperCompanyId = "SELECT CompanyID from AMS_Company where CompanyName = 'AMS_SYSTEM'";

        /// <summary>
        /// Gets list of accounts based on admin is super admin or not
        /// </summary>
        /// <param name="LoggedInUser"></param>
        /// <returns></returns>
        public IEnumerable<AccountCompanyList> GetAccountCompanyList(WFMUser LoggedInUser)
        {
            string Query = string.Empty;
            IList<AccountCompanyList> accounts = new List<AccountCompanyList>();
            Company company = new Company(this.dbProvider, LoggedInUser.CompanyId);

           // Checked up front but used only in the service-company branch; a customer company gets
           // its own row whatever the permission.
           bool isparmitted = LoggedInUser.HasPermission(WFM_UI_Permission.MANAGE_ALL_COMPANIES);
            // Three cases: a service company with MANAGE_ALL_COMPANIES sees every company; a
            // service company without it sees its client companies plus itself; any other company
            // sees only itself. In the second query AND binds tighter than OR, so the AMS_SYSTEM
            // name test applies only to the own-company operand, and DISTINCT is needed because
            // that operand matches once per AMS_ServiceCompanyJoin row.
            if (company.IsServiceCompany)
            {

                // CompanyType holds the name of the company's service company found through
                // AMS_ServiceCompanyJoin, or 'Yes' when none is found; service companies sort
                // first.
                if (isparmitted)
                {
                    //// Service Company has permission to view all customer company - Default Company and client Companies
                    Query = "SELECT c.CompanyID,c.CompanyName,c.IsServiceCompany,(select Username from AMS_Person where PersonID=c.CreatedBy) as CreatedBy,c.CreatedDate,(select Username from AMS_Person where PersonID=c.UpdatedBy) as UpdatedBy,c.UpdatedDate," +
                          "   isnull((select c2.CompanyName from AMS_Company c2,AMS_ServiceCompanyJoin j" +
                          "       WHERE c2.CompanyID=j.ServiceCompanyID" +
                          "         AND j.CompanyID=c.CompanyID" +
                          "         ),'Yes') as CompanyType" +
                          "  FROM AMS_Company c  with (nolock) order by c.IsServiceCompany desc, CompanyType,c.companyname";
                }
                else
                {
                    ////Service Company with only default company permission - no permission of client Companies
                    Query = "SELECT DISTINCT c.CompanyID,c.CompanyName,c.IsServiceCompany, (select Username from AMS_Person  with (nolock)  where PersonID=c.CreatedBy) as CreatedBy,c.CreatedDate,(select Username from AMS_Person where PersonID=c.UpdatedBy) as UpdatedBy,c.UpdatedDate " +
                            " FROM AMS_Company c  with (nolock) , AMS_ServiceCompanyJoin sc  with (nolock)  where (c.CompanyID=sc.CompanyID " + " and sc.ServiceCompanyID='" + LoggedInUser.CompanyId + "')" +
                           " OR (c.CompanyID='" + LoggedInUser.CompanyId + "') AND c.CompanyName!='AMS_SYSTEM'";
                }

            }
            else
            {
                ////Customer Company with permission to view default service company of their CompanyID - return default company
                Query = "SELECT DISTINCT c.CompanyID,c.CompanyName,c.IsServiceCompany,(select Username from AMS_Person  with (nolock) where PersonID=c.CreatedBy) as CreatedBy,c.CreatedDate,(select Username from AMS_Person where PersonID=c.UpdatedBy) as UpdatedBy,c.UpdatedDate " +
                           " FROM AMS_Company c  with (nolock)  where (c.CompanyID='" + LoggedInUser.CompanyId + "') AND c.CompanyName!='AMS_SYSTEM'";
            }

            accounts = GetGridResults<AccountCompanyList>(Query);
            return accounts;
        }

        /// <summary>
        /// Method gets company preferences based on company
        /// </summary>
        /// <param name="LoggedInUser"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public IList<CompanyPreferencesList> GetPreferencesByCompany(WFMUser LoggedInUser, string companyId)
        {
            IList<CompanyPreferencesList> companyPreferences = new List<CompanyPreferencesList>();
            string Query = string.Empty;

            superUserCompanyId = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, sqlGetSUperCompanyId));

            // Plain string comparison, so the ids must match exactly, including case.
            if (companyId == superUserCompanyId)
            {
                Query = string.Format(sqlGlobalPreferences, companyId);
            }
            else
            {
                Query = string.Format(sqlCompanyPreferences, EscapeSqlValue(companyId));
            }
            companyPreferences = GetGridResults<CompanyPreferencesList>(Query);
            // Both helpers edit the same objects in place and return the same list; GetEnumValues
            // handles preferences that are not "DD" and GetDropDownValues only "DD" ones, so no
            // preference is filled twice.
            companyPreferences = GetEnumValues(companyPreferences);
            companyPreferences = GetDropDownValues(companyPreferences);

            return companyPreferences;
        }

        /// <summary>
        /// Method to save preferences based on company
        /// </summary>
        /// <param name="companyPreferences"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public bool SavePreferences(List<CompanyPreferencesList> companyPreferences, string companyId)
        {
            // An empty list skips all writes, the company stamp included; the method returns true
            // in every case that does not throw.
            if (companyPreferences.Count > 0)
            {

                superUserCompanyId = Convert.ToString(dbProvider.ExecuteScalar(CommandType.Text, sqlGetSUperCompanyId));
                foreach (CompanyPreferencesList preference in companyPreferences)
                {
                    string query = string.Empty;
                    if (companyId == superUserCompanyId)
                    {
                        // Placeholders are {0} value, {1} PreferenceId, {2} the user's PersonID,
                        // {3} the time from DateTimeHelper; rows are matched by PreferenceId
                        // alone, in the table the company selects.
                        query = "update AMS_GlobalCompanyPreferences set PreferenceValue='{0}',UpdatedBy='{2}', UpdatedDate='{3}' where PreferenceId='{1}'";
                    }
                    else
                    {
                        query = "update AMS_CompanyPreferences set PreferenceValue='{0}',UpdatedBy='{2}', UpdatedDate='{3}' where PreferenceId='{1}'";
                    }
                    query = string.Format(query, EscapeSqlValue(preference.PreferenceValue), preference.PreferenceId, CurrentUser.PersonID, DateTimeHelper.GetUniversalDateTime());
                    dbProvider.ExecuteNonQuery(CommandType.Text, query);

                    // Cache key is the company id, an underscore and the preference name: company
                    // "42" and preference "Timeout" give "42_Timeout".
                    string partialKey = companyId + "_" + preference.PreferenceName;
                    // Only an entry already cached is overwritten; a missing one is not added
                    // here.
                    if (HttpContext.Current.Cache[partialKey] != null)
                    {
                        HttpContext.Current.Cache[partialKey] = preference.PreferenceValue;
                    }

                }

                // Runs once after the loop, stamping the company itself with the saving user and
                // time.
                string sqlCompanyupdate = "Update AMS_Company Set UpdatedBy='{0}', UpdatedDate='{1}' where CompanyID='{2}'";
                sqlCompanyupdate = string.Format(sqlCompanyupdate, CurrentUser.PersonID, DateTimeHelper.GetUniversalDateTime(), EscapeSqlValue(companyId));
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlCompanyupdate);

            }
            return true;

        }

        #region Private Methods


        /// <summary>
        /// Gets the enum values for pregerences
        /// </summary>
        /// <param name="companyPreferences"></param>
        /// <returns></returns>
        private IList<CompanyPreferencesList> GetEnumValues(IList<CompanyPreferencesList> companyPreferences)
        {
            foreach (CompanyPreferencesList item in companyPreferences)
            {
                // Only preferences with an EnumType and a ValueType other than "DD" get options;
                // the rest keep EnumValues as loaded.
                if (!string.IsNullOrEmpty(item.EnumType) && item.ValueType != "DD")
                {
                    string Query = string.Format(sqlGetEnumValues, item.EnumType);
                    item.EnumValues = GetGridResults<SelectListItem>(Query);
                }
            }
            return companyPreferences;
        }

        /// <summary>
        /// Gets the drop down values for drop down type of preferences
        /// </summary>
        /// <param name="companyPreferences"></param>
        /// <returns></returns>
        private IList<CompanyPreferencesList> GetDropDownValues(IList<CompanyPreferencesList> companyPreferences)
        {
            string serviceCompanyId = string.Empty;
            // Roles belong to the service company: a service-company user uses their own
            // CompanyId, others the id of the company that services them.
            if (CurrentUser.IsServicerCompanyUser == true)
            {
                serviceCompanyId = CurrentUser.CompanyId;
            }
            else
            {
                serviceCompanyId = CurrentUser.ServicerCompanyID;
            }
            string Query = string.Empty;
            foreach (var preference in companyPreferences)
            {
                // Every "DD" preference with an EnumType runs the same roles query; EnumType only
                // gates it and is not used in the query.
                if (!string.IsNullOrEmpty(preference.EnumType) && preference.ValueType == "DD")
                {
                    // Organization preferences belong to the service company, hence fetching roles specific to the service Company. 
                    Query = string.Format("select RoleID Value, RoleName Text from AMS_Roles where SCompanyID='{0}'", serviceCompanyId);
                    preference.DropDownValues = GetGridResults<SelectListItem>(Query);
                    var options = preference.DropDownValues;

                    // Expected Code will not be resolved at package creation, but once the package is transferred to 3rd party system, Expected code needs to be resolved at the service company
                    // hence adding only to 'Select Role' option. 
                    options.Insert(
                      index: 0,
                      item: new SelectListItem
                      {
                          Value = Guid.Empty.ToString(),
                          Text = "Select Role"
                      });

                    // Empty and "0" mean no choice; otherwise the option whose Value equals the
                    // stored value, compared case-sensitively, is marked selected. SingleOrDefault
                    // throws if two options share that value.
                    if (!string.IsNullOrEmpty(preference.PreferenceValue) && preference.PreferenceValue != "0" && preference.DropDownValues.Any(m => m.Value.Equals(preference.PreferenceValue)))
                    {
                        preference.DropDownValues.SingleOrDefault(m => m.Value.Equals(preference.PreferenceValue)).Selected = true;
                    }
                }
            }
            return companyPreferences;
        }

        /// <summary>
        /// Gets the specified configuration value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public string GetConfigurationValue(string key)
        {
            string value = string.Empty;

            // Fully qualified because this class is also named CompanyPreferences; the helper is
            // built for the current user's PersonID and disposed after one lookup, so each call
            // creates a new one.
            using (WFMCompanyPreferences.CompanyPreferences companyPrefs = new WFMCompanyPreferences.CompanyPreferences(dbProvider, CurrentUser.PersonID, "", "", false))
            {
                value = companyPrefs.GetPreferenceValue(key);
            }

            return value;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal: it's becomes
        /// it''s. Null comes back as null, which string.Format writes as nothing.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Deletes from cache.
        /// </summary>
        /// <param name="partialKey">The partial key.</param>
        /// <returns></returns>
        private static bool DeleteFromCache(string partialKey)
        {
            try
            {
                System.Web.Caching.Cache cache = HttpContext.Current.Cache;
                // Only the search text is lowercased, not the cache keys, so an entry whose key
                // has capitals in the matching part is not found.
                partialKey = partialKey.ToLower();

                foreach (DictionaryEntry c in cache)
                {
                    string k = c.Key.ToString();
                    // Removes every entry whose key contains the text anywhere: "42_" also matches
                    // "142_Timeout".
                    if (k.IndexOf(partialKey) >= 0)
                    {
                        HttpContext.Current.Cache.Remove(k);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false instead of thrown.
                WebTrace.Instance.LogError("DeleteFromCache error " + ex.Message);
                return false;
            }
            return true;

            #endregion

        }


    }
}
