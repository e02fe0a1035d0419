/*
 * Carries one search query from caller to builder: the text, paging, which entity to search, the
 * company and whether it is a servicer, and the logged-in user. SearchObjects copies all of these
 * except the user into its Results.
 */
using System;

namespace WFM.Data.ViewModels
{
   public class SearchRequest
    {
       /// <summary>
       /// Leaves the strings and the user null and the numbers zero, for callers that set
       /// properties one by one.
       /// </summary>
       public SearchRequest()
       {
       }
       public SearchRequest( 
           string searchtext, 
           int currentPage, 
           int rowssPerPage,
           WFMEnums.SearchEntity searchFor,
           string companyId,
           Boolean isServicer,
           WFMUser loggedInUser )
       {
           this.SearchText = searchtext;
           this.CurrentPage = currentPage;
           this.RowsPerPage = rowssPerPage;
           this.SearchType = searchFor;
           this.CompanyId = companyId;
           this.IsServicerCompany = isServicer;
           this.LoggedInUser = loggedInUser;

       }
       public Boolean IsServicerCompany { get; set; }
       public string CompanyId { get; set; }
       public int CurrentPage { get; set; }
       public int RowsPerPage { get; set; }
       public string SearchText { get; set; }
       public WFMUser LoggedInUser { get; set; }
       public WFMEnums.SearchEntity SearchType { get; set; }
    }
}
