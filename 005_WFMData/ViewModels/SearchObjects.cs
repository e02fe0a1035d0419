/*
 * Base for the per-entity search builders. The constructor copies the request into Results, a
 * subclass then sets sqlSearch and its link details, and BuildQuery must run before SqlQuery is
 * read. EscapeSql doubles single quotes so values can sit inside quoted SQL literals.
 */
using System;
using System.Collections.Generic;
using WFM.Data;


namespace WFM.Data.ViewModels
{
    abstract public class SearchObjects
    {
        protected string sqlSearch;
        protected string sqlServicer = "IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}') ";

        public SearchRequest SearchRequest { get; set; }
        public SearchBase Results { get; set; }

        public System.Collections.IEnumerable SearchResutls;

        /// <summary>
        /// A null request throws NullReferenceException here, since its properties are read right
        /// after the assignment. Subclass constructors run after this one and may overwrite
        /// SearchType.
        /// </summary>
        public SearchObjects( SearchRequest request)
        {
            this.Results = new SearchBase();
            this.Results.APIController = "SiteSearch";


            this.SearchRequest = request;
            this.Results.IsServicerCompany = request.IsServicerCompany;
            this.Results.CompanyId = request.CompanyId;

            this.Results.CurrentPage = request.CurrentPage;
            this.Results.RowsPerPage = request.RowsPerPage;
            this.Results.SearchText = request.SearchText;
            this.Results.SearchType = request.SearchType;
        }

      public string SqlQuery { get; set; }

      public abstract  void BuildQuery();

        protected static string EscapeSql(string value)
        {
            // Null stays null, which is why callers add ?? String.Empty; O'Brien becomes O''Brien.
            return value == null ? null : value.Replace("'", "''");
        }

    }

}
