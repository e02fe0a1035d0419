/*
 * Carries the settings and results of one search category for display: its identity and company
 * scope, paging and record counts, the search text, the API route, and the controller, action and
 * parameter used to build edit links for each result. SearchResults groups several of these under
 * one person id.
 */
using System;
using System.Collections.Generic;


namespace WFM.Data.ViewModels
{
    public class SearchBase
    {
        WFMEnums.SearchEntity _SearchType;

        public string CompanyId { get; set; }
        
        public Boolean IsServicerCompany { get; set; }

        public string Name { get; set; }

        public int CurrentPage { get; set; }

        public int RowsPerPage { get; set; }

        public int RecordsFeatched { get; set; }
        public int TotalRecords { get; set; }


        public string SearchTerm { get; set; }
        public string SearchText { get; set; }
        public string APIController { get; set; }
        public string APIAction { get; set; }


        public string EditLinkAction { get; set; }
        public string EditLinkController { get; set; }
        public string EditParamField { get; set; }
        /// <summary>
        /// EditPram names the route parameter, and EditParamField names the result field whose
        /// value fills it, such as id and ContractId for projects.
        /// </summary>
        public string EditPram{get;set;}

        public WFMEnums.SearchEntity SearchType
        {
            set
            {
                _SearchType = value;
            }
            get
            {
                return _SearchType;

            }

        }
        public IEnumerable<object> SearchResults { get; set; }

    }


    public class SearchResults
    {
        public string PersonID { get; set; }
        public List<SearchBase> SearchObjects { get; set; }
    }
}
