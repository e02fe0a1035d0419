/*
 * Search contract that returns results from parameters or from a request.
 */
using WFM.Data.ViewModels;

namespace WFM.DataService
{
    public interface ISearch : ILogicService
    {
        SearchResults GetSearchResults(SearchParams SearchParams);
        SearchBase RunSearch(SearchRequest Request);
    }
}
