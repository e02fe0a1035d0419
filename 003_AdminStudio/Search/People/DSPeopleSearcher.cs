/*
 * Searches each configured directory service for users matching a filter and merges the hits into
 * one dictionary of PERSON entries. SearchDirectoryServices walks all DirectoryServices records
 * and calls SearchDirectoryService for each, passing the shared result dictionary by reference. An
 * empty filter fetches all users of a service, and any other filter runs a filtered search. Keys
 * already present are kept, so the first service to return a key wins.
 */
using AdminStudio.Data;
using AdminStudio.Trace;
using AMSBusinessLayer;
using System.Collections;
using System.Collections.Generic;
using DData=AdminStudio.Data.RelationalObjects;

namespace AdminStudio.Search.People
{
    /// <summary>
    ///  This class searches for people
    /// </summary>
    public class DSPeopleSearcher
    {
        /// <summary>
        /// Database provider used to list directory services and to load each service's connection.
        /// </summary>
        private DBProvider _provider;

        /// <summary> 
        /// Initialize the DSPeopleSearcher class.
        /// </summary>
        /// <param name="provider">Database connection.</param>
        public DSPeopleSearcher(DBProvider provider)
        {
            _provider = provider;
        }

        public IDictionary<string, PERSON> Search(string strFilter)
        {
            return SearchDirectoryServices(strFilter);
        }

        private IDictionary<string, PERSON> SearchDirectoryServices(string strFilter)
        {
            IDictionary<string, PERSON> dicResults = new Dictionary<string, PERSON>();

            foreach (object o in (ArrayList)DData.DirectoryServices.All(_provider))
            {
                DData.DirectoryServices directoryService = o as DData.DirectoryServices;
                if (o == null) continue;

                string strDirectoryServiceID = directoryService.DirectoryServiceID;

                SearchDirectoryService(strFilter, strDirectoryServiceID, ref dicResults);
            }

            return dicResults;
        }

        /// <summary>
        /// A service with an empty ID adds nothing because its results stay an empty list; the
        /// filter must be non-null for the length check.
        /// </summary>
        private void SearchDirectoryService(string strFilter, string strDirectoryServiceID, ref IDictionary<string, PERSON> dicResults)
        {
            IDictionary oSearchResults = new SortedList();

            // Search the AD for the specified filter
            if (strDirectoryServiceID != null && strDirectoryServiceID.Length > 0)
            {
                LdapUtil oLDAPUtil = new LdapUtil(new DirectoryServiceConnection(_provider, strDirectoryServiceID));

                if (strFilter.Length == 0)
                {
                    oSearchResults = oLDAPUtil.GetAllUsers();
                }
                else
                {
                    oSearchResults = oLDAPUtil.GetUserOrGroupFilterData(false, strFilter);
                }
            }

            foreach (DictionaryEntry kvpResult in oSearchResults)
            {
                // The result key becomes both the dictionary key and the identifier, its value's
                // text becomes the name, and the application count is always "0".
                if (kvpResult.Key != null && !dicResults.ContainsKey(kvpResult.Key.ToString()))
                {
                    PERSON foo = new PERSON();
                    {
                        foo.applicationcount = "0";
                        foo.identifier = kvpResult.Key.ToString();
                        foo.name = kvpResult.Value.ToString();
                    }
                    dicResults.Add(kvpResult.Key.ToString(), foo);
                }
            }
        }
    }
}
