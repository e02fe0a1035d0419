/*
 * Finds people either through a database searcher or through a directory-service searcher, and
 * keeps the full result set for each combination of search parameters in the ASP.NET cache of the
 * current HTTP request. Callers enter through ExecuteSearch, ExecuteSearchEx or
 * ExecuteSearchForRoleEx, which all delegate to ExecuteSearchForRole. That method first tries to
 * answer from the cache through FilterforPeople and otherwise runs GetAllUsers or
 * SearchDirectoryServices. It then stores the results in the cache and filters them. The Ex
 * variants turn the resulting dictionary into a DataSet with ConvertListToDataSet. Every path
 * reads HttpContext.Current.Cache, so these methods need a current web request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;

using AdminStudio.Trace;
using AdminStudio.Data;

using System.Security.Principal;
using System.Web;
using System.Collections;
using System.Web.Caching;

namespace AdminStudio.Search.People
{
    /// <summary>
    /// This class handles Searching for People
    /// </summary>
    /// 
    public class PeopleSearch
    {
        private static IDictionary<string, PERSON> _cachedResults = null;

        /// <summary>
        /// A static wrapper for calling ExecuteSearchForRole-- null consumes all optional params
        /// </summary>
        /// <returns></returns>
        public static IDictionary<string, PERSON> ExecuteSearch(DBProvider provider, string strFilter, SearchType estTarget, bool bRefreshResults, bool filterImportedADUsers, bool showGroups)
        {
            // Passing a null companyID makes isSingleSelect true, so this wrapper never filters
            // from the cache first and always runs a fresh search.
            return ExecuteSearchForRole(provider, null, null, strFilter, estTarget, bRefreshResults, InformationLevel.eilUser, filterImportedADUsers, showGroups);
        }

        /// <summary>
        /// Builds a cache key from the parameters, then either answers from the cached set
        /// (multi-select) or runs the backend search and merges the results into the cache (single
        /// select); the result is never null, falling back to an empty dictionary.
        /// </summary>
        public static IDictionary<string, PERSON> ExecuteSearchForRole(DBProvider provider, string companyID,
                                                                       string strRoleID, string strFilter,
                                                                       SearchType estTarget, bool bRefreshResults,
                                                                       InformationLevel eilCurrent, bool filterImportedADUsers, bool showGroups)
        {
            IDictionary<string, PERSON> dicResults = null;
            string cacheKey = string.Empty;

            //The searches become case sensitive because the name key is queried from the cache.

            switch (estTarget)
            {
                case SearchType.estDatabase:
                    // For example, company "C1", role "R2", estDatabase, eilUser, false and true
                    // give "C1_R2_estDatabase_eilUser_False_True", because Enum.GetName returns
                    // the member name and bool.ToString returns "True" or "False".
                    cacheKey = companyID + "_" + strRoleID + "_" + Enum.GetName(typeof(SearchType), estTarget) + "_" + Enum.GetName(typeof(InformationLevel), eilCurrent) + "_" + filterImportedADUsers.ToString() + "_" + showGroups.ToString();
                    break;
                case SearchType.estDirectoryService:
                    // The key is only the enum name, so all directory-service searches share one
                    // cache entry whatever the company, role or flags.
                    cacheKey = Enum.GetName(typeof(SearchType), estTarget).ToString();//Made change for target folder dialog people search.
                    break;
            }

            //save this for later
            String tempFilter = string.Empty;
            // Single select applies when the filter holds a "~" or no company is given; for
            // example, "~jsmith" is single select and becomes "jsmith" below.
            bool isSingleSelect = ((strFilter != null) && strFilter.Contains("~")) || string.IsNullOrEmpty(companyID);
            if (!isSingleSelect)
            {
                //filter by the key first to get the exact results to avoid multiple caches.
                dicResults = FilterforPeople(provider, strFilter, cacheKey);
                // FilterforPeople returns non-null whenever the cache entry exists and is
                // non-empty, so any such entry ends the search here, even if it yields zero
                // matches.
                if (dicResults != null) return dicResults;
                //MUST retain original, but will cause issues any further, so save
                tempFilter = strFilter;
                // The backend is queried with an empty filter so that the complete set is cached;
                // the saved filter is applied to that set after it is stored.
                strFilter = string.Empty;
            }
            else
            {
                //if single user removes the delimiter
                strFilter = !string.IsNullOrEmpty(strFilter) ? strFilter.Replace("~", "") : strFilter;
            }
            if (dicResults == null)
            {
                switch (estTarget)
                {
                    case SearchType.estDatabase:
                        dicResults = GetAllUsers(provider, companyID, strRoleID, strFilter, eilCurrent, filterImportedADUsers, showGroups);
                        break;
                    case SearchType.estDirectoryService:
                        dicResults = SearchDirectoryServices(provider, strFilter);
                        break;
                }
            }

            // In single select the fresh results are only merged into an existing, non-empty cache
            // entry; if no entry exists yet, nothing is stored.
            if (isSingleSelect)
            {
                //THis is done to store all the user entries in case of SingleSelect case also.
                //Because, the peoples search does not filter it unless asked for with a full name filter.
                IDictionary<string, PERSON> tempCollection = HttpContext.Current.Cache.Get(cacheKey) as IDictionary<string, PERSON>;
                if ((tempCollection != null && tempCollection.Count > 0) && (dicResults != null && dicResults.Count > 0))
                {
                    foreach (KeyValuePair<string, PERSON> pair in dicResults)
                    {
                        // Keys already in the cache are skipped, so cached entries take precedence
                        // over fresh ones with the same key.
                        if (!tempCollection.Keys.Contains(pair.Key))
                            tempCollection.Add(pair.Key, pair.Value);
                    }
                }
                WebTrace.Instance.LogVerbose("Stored People in Cache:" + cacheKey);
                //Saves the filtered results
                if ((tempCollection != null && tempCollection.Count > 0))
                    HttpContext.Current.Cache.Insert(cacheKey, tempCollection);
            }
            else
            {
                WebTrace.Instance.LogVerbose("Stored People in Cache:" + cacheKey);
                // Empty results are not cached, so the filter call below finds no entry, returns
                // null, and the method returns an empty dictionary.
                if (dicResults != null && dicResults.Count > 0)
                    HttpContext.Current.Cache.Insert(cacheKey, dicResults);
                //after we get the complete cache (first time at least), then filter results
                dicResults = FilterforPeople(provider, tempFilter, cacheKey);
            }
            //Return empty results if no filter match
            if (dicResults == null)
                dicResults = new Dictionary<string, PERSON>();
            return dicResults;
        }

        /// <summary>
        /// Returns null when the cache entry is missing or empty. With an empty filter it returns
        /// the cached set; otherwise it does a case- and space-insensitive substring match on
        /// fullName or name. For example, the filter "John Sm" becomes "johnsm" and matches the
        /// fullName "John Smith", which is compared as "johnsmith".
        /// </summary>
        private static IDictionary<string, PERSON> FilterforPeople(DBProvider provider, string strFilter, string chacheKey)
        {
            IDictionary<string, PERSON> filteredResults = null;
            IDictionary<string, PERSON> cachedResults = HttpContext.Current.Cache.Get(chacheKey) as IDictionary<string, PERSON>;
            if (cachedResults != null && cachedResults.Count > 0)
            {
                if (!string.IsNullOrEmpty(strFilter))
                {
                    strFilter = strFilter.Replace(" ","");
                    filteredResults = cachedResults.Where(k => (!string.IsNullOrEmpty(k.Value.fullName) && ((k.Value.fullName.ToLower().Replace(" ","")).Contains(strFilter.ToLower())) || (!string.IsNullOrEmpty(k.Value.name) && ((k.Value.name.ToLower().Replace(" ","")).Contains(strFilter.ToLower()))))).ToList().ToDictionary(pair => pair.Key, pair => pair.Value);
                    if (filteredResults.Count == 0)
                    {
                        //user not found in ProductDB
                        //We will have to search AD
                        Int32 intpageSize = 0;
                        // The directory fallback runs only when the LDAPSearchPageSize app setting
                        // parses to a positive integer; a missing or non-numeric setting leaves
                        // the empty match as the result.
                        if (!Int32.TryParse(ConfigurationManager.AppSettings["LDAPSearchPageSize"], out intpageSize))
                        {
                            intpageSize = 0;
                        }
                        if (intpageSize > 0)
                        {
                            // The filter passed here already has its spaces removed, so "John Sm"
                            // is searched as "johnsm*".
                            filteredResults = SearchDirectoryServices(provider, strFilter);
                            if (filteredResults.Count > 0)
                            {
                                WebTrace.Instance.LogVerbose("Found People in AD for filter:"+ strFilter+" count:"+ filteredResults.Count);
                                foreach (KeyValuePair<string, PERSON> pair in filteredResults)
                                {
                                    // Directory hits are added to the cached dictionary itself and
                                    // the entry is reinserted, so a later search with the same key
                                    // finds them in the cache.
                                    cachedResults.Add(pair.Key, pair.Value);
                                }
                                WebTrace.Instance.LogVerbose("Added People to Cache:" + chacheKey);
                                if (cachedResults.Count > 0)
                                    HttpContext.Current.Cache.Insert(chacheKey, cachedResults);
                            }
                            else
                                WebTrace.Instance.LogVerbose("No Found People in AD for filter:" + strFilter);
                        }
                    }
                    else
                        WebTrace.Instance.LogVerbose("Found People in Cache:" + chacheKey + " for filter:"+ strFilter+" count:"+ filteredResults.Count);
                }
                else
                {
                    // This is the cached dictionary object itself rather than a copy, so callers
                    // that change it also change the cache entry.
                    filteredResults = cachedResults;
                    WebTrace.Instance.LogVerbose("Found People in Cache:" + chacheKey + " count:" + filteredResults.Count);
                }

            }
            return filteredResults;
        }

        /// <summary>
        /// Same as ExecuteSearch but with a chosen information level and a DataSet result; the null
        /// company again forces the single-select path.
        /// </summary>
        public static DataSet ExecuteSearchEx(DBProvider provider, string strFilter, SearchType estTarget, bool bRefreshResults, InformationLevel eilCurrent, bool filterImportedADUsers, bool showGroups)
        {
            return ConvertListToDataSet(ExecuteSearchForRole(provider, null, null, strFilter, estTarget, bRefreshResults, eilCurrent, filterImportedADUsers, showGroups), provider, eilCurrent);
        }

        public static DataSet ExecuteSearchForRoleEx(DBProvider provider, string companyID, string strRoleID,
                                                   string strFilter, SearchType estTarget, bool bRefreshResults,
                                                   InformationLevel eilCurrent, bool filterImportedADUsers, bool showGroups)
        {
            return ConvertListToDataSet(ExecuteSearchForRole(provider, companyID, strRoleID, strFilter, estTarget, bRefreshResults, eilCurrent, filterImportedADUsers, showGroups), provider, eilCurrent);
        }

        /// <summary>
        /// An empty or null filter becomes "*", and a trailing "*" is added when missing; for
        /// example, "jsm" becomes "jsm*", while "jsm*" is left unchanged. If the searcher throws,
        /// the error is logged and the empty dictionary created here is returned.
        /// </summary>
        private static IDictionary<string,PERSON> SearchDirectoryServices(DBProvider provider, string strFilter)
        {
            IDictionary<string,PERSON> dicResults = new Dictionary<string,PERSON>();;
            try
            {
                if (strFilter == null || strFilter.Length == 0)
                    strFilter = "*";

                if (!strFilter.EndsWith("*"))
                    strFilter += "*";

                DSPeopleSearcher pplSearcher = new DSPeopleSearcher(provider);
                dicResults = pplSearcher.Search(strFilter);
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex.ToString());
            }
            return dicResults;
        }

        /// <summary>
        /// Builds a prefix pattern with "%", where an empty filter becomes "%" and "smi" becomes
        /// "smi%". Exceptions are logged and leave the empty dictionary as the result.
        /// </summary>
        private static IDictionary<string,PERSON> GetAllUsers(DBProvider provider, string companyID, string strRole, string strFilter, InformationLevel eilCurrent, bool filterImportedADUsers, bool showGroups)
        {
            IDictionary<string,PERSON> dicResults = new Dictionary<string,PERSON>();
            try
            {
                if (strFilter == null || strFilter.Length == 0)
                    strFilter = "%";

                // After the step above the filter is never empty, so only the trailing "%" check
                // matters here.
                if ((strFilter.Length > 0) && !strFilter.EndsWith("%"))
                    strFilter += "%";

                DBPeopleSearcher pplSearcher = new DBPeopleSearcher(provider, eilCurrent, filterImportedADUsers, showGroups);
                dicResults = pplSearcher.Search(strFilter, companyID, strRole);
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex.ToString());
            }
            return dicResults;
        }

        /// <summary>
        /// Produces one table named "SearchTable" with a row per person. The Select column is left
        /// blank, and AppAssignedCount is present only for eilDetailed. The table is added to the
        /// DataSet only after all rows succeed; on an exception the error is logged and the DataSet
        /// is returned without it.
        /// </summary>
        private static DataSet ConvertListToDataSet(IDictionary<string,PERSON> dicResults, DBProvider provider, InformationLevel eilCurrent)
        {
            DataSet dsSearchResults = new DataSet("SearchResults");
            try
            {

                DataTable dtSearch = new DataTable("SearchTable");
                dtSearch.Columns.Add("Select", Type.GetType("System.String"));
                dtSearch.Columns.Add("PersonID", Type.GetType("System.String"));
                dtSearch.Columns.Add("UserName", Type.GetType("System.String"));
                dtSearch.Columns.Add("email", Type.GetType("System.String"));
                dtSearch.Columns.Add("UserType", Type.GetType("AdminStudio.Search.People.PersonType"));
                dtSearch.Columns.Add("FullName", Type.GetType("System.String"));

                if (eilCurrent == InformationLevel.eilDetailed)
                {
                   // The column must exist before rows are filled, because assigning to an unknown
                   // column name in a DataRow throws.
                   dtSearch.Columns.Add("AppAssignedCount", Type.GetType("System.String"));  
                }

                foreach (KeyValuePair<string, PERSON> pair in dicResults)
                {
                    string strKey = (pair.Key != null) ? pair.Key.ToString() : string.Empty;
                    PERSON person = pair.Value;

                    DataRow drSearch = dtSearch.NewRow();
                    drSearch["Select"] = string.Empty;
                    drSearch["PersonID"] = person.identifier;
                    drSearch["UserName"] = person.name;
                    drSearch["email"] = person.emailAddress;
                    drSearch["UserType"] = person.type;
                    drSearch["FullName"] = person.fullName;

                    if (eilCurrent == InformationLevel.eilDetailed) //adsi with detailed information
                    {
                         drSearch["AppAssignedCount"] = person.applicationcount; 
                    }

                    dtSearch.Rows.Add(drSearch);
                }

                dsSearchResults.Tables.Add(dtSearch);
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex.ToString());
            }
            return dsSearchResults;
        }
    }
}
