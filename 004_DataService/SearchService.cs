/*
 * Runs one search per entity type named in a comma-separated list of numbers and gathers the
 * results in list order. Each number is cast to a SearchEntity and sent in a request for the first
 * page of five rows, together with the company and user context, to a SearchClient. For example,
 * SearchIn "1,3" gives two SearchObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using WFM.Data.ViewModels;
using WFM.Data;
using System.Data;
using AdminStudio.Data.RelationalObjects;
using DataService.Search;

namespace WFM.DataService
{
    public class SearchFilter
    {
        public string SearchText { get; set; }
        public int SearchValue { get; set; }
    }

    public class SearchService : LogicServiceBase<IRolesService>, ISearch
    {
        private const int rowsPerPage = 5;

        public SearchResults GetSearchResults(SearchParams searchParams)
        {
            // An empty entry such as in "1,,3" makes int.Parse throw before any search runs.
            var searchIn = searchParams.SearchIn.Split(',').Select(n => int.Parse(n)).ToArray();
            var results = new SearchResults();
            results.SearchObjects = new List<SearchBase>();
            foreach (var searchType in searchIn)
            {
                GetSearchResultsForobject(searchType, ref results, searchParams);

            }

            return results;
        }
        void GetSearchResultsForobject(int searchType, ref SearchResults searchResults, SearchParams searchParams)
        {

            var searchText = searchParams.SearchText;

            // Enum.ToObject does not check the number, so a value with no named member is still
            // passed on.
            var entity = (WFMEnums.SearchEntity)(Enum.ToObject(typeof(WFMEnums.SearchEntity), searchType));
            var request = new SearchRequest(searchText, 1, rowsPerPage, entity, searchParams.CompanyId, searchParams.IsServicerCompany , CurrentUser);
            searchResults.SearchObjects.Add(RunSearch(request));

        }

        public SearchBase RunSearch(SearchRequest Request)
        {
            var client = new global::DataService.Search.SearchClient();
            return client.GetSearchResults(Request);
        }



    }

}
