/*
 * Holds the raw inputs of a search: the text, the area to search in, and the caller's company
 * scope.
 */
namespace WFM.Data.ViewModels
{
    public class SearchParams
    {
       public string SearchText { get; set; }
       public string SearchIn { get; set; }
       public bool IsServicerCompany { get; set; }
       public string CompanyId { get; set; }

    }
}
