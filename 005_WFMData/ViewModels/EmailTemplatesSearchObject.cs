/*
 * Builds a paged SQL search over email template names. The constructor sets the result metadata
 * and a format template. BuildQuery must run afterwards to fill SqlQuery with the page number, the
 * page size and the quote-escaped search text.
 */
using System;
using System.Web;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class EmailTemplatesSearchObject<T> : SearchObjects where T : new()
    {
        public EmailTemplatesSearchObject(SearchRequest request) : base(request)
        {
            Results.SearchTerm = "Issues";
            Results.SearchType= WFMEnums.SearchEntity.Email_Templates;
            // The slots are {0} page, {1} page size and {2} the text inside LIKE '%...%'. For
            // example, page 3 with 20 rows selects rows 41 to 60 in name order.
            sqlSearch="SELECT * FROM ( "+
              "  SELECT ROW_NUMBER() OVER(ORDER BY EmailTemplateName) AS NUMBER, "+ 
              " EmailTemplateName AS LinkText FROM AMS_EmailTemplates " +
              "  WHERE " +
              " EmailTemplateName LIKE '%{2}%'" +
            " ) AS TBL" +
              "   WHERE NUMBER BETWEEN (({0} - 1) * {1} + 1) AND ({0} * {1}) ";
        }

        public override void BuildQuery()
        {
            SqlQuery = string.Format(sqlSearch, this.SearchRequest.CurrentPage, this.SearchRequest.RowsPerPage, EscapeSqlLiteral(this.SearchRequest.SearchText));
        }

        /// <summary>
        /// Doubles each quote, so O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? null : text.Replace("'", "''");
        }
    }

    

    public class EmailTemplatesSearchResults : SearchedItem
    {
        public string Name { get; set; }
        public string MyProperty { get; set; }


       
    }
}
