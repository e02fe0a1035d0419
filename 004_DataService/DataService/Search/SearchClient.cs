using WFM.Data.ViewModels;
using static WFM.Data.WFMEnums;

namespace DataService.Search
{
    /// <summary>
    /// Use this class for calling the returned object
    /// </summary>
    public class SearchClient
    {
        #region methods
        /// <summary>
        /// Called to get the results from the data service
        /// </summary>
        /// <param name="request">the search request object</param>
        /// <returns>the returned search results</returns>
        public SearchBase GetSearchResults(SearchRequest request)
        {
            // A new factory, and with it a new database provider, is created for every call, so
            // nothing is shared between searches.
            SearchResultsFactory searchFactory = new SearchResultsFactory();
            return searchFactory.ExecuteQueryResults(request);
        }
        #endregion
    }
}
