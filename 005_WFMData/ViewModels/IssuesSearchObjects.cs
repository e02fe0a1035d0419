/*
 * Builds a paged SQL search of issues by abstract, limited to the requesting company's
 * applications and optionally to open or closed issues. The constructor sets the edit-link action,
 * controller and parameter names for each result. BuildQuery, called afterwards, writes the five
 * template slots into SqlQuery.
 */
using System;
using System.Web;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class IssuesSearchObjects<T> : SearchObjects where T : new()
    {
        public IssuesSearchObjects(SearchRequest request) : base(request)
        {
            Results.SearchTerm = "Issues";
            Results.SearchType = request.SearchType;
            Results.EditLinkAction = "Edit";
            Results.EditLinkController = "Issues";
            Results.EditPram = "id";
            Results.EditParamField = "IssueId";
            // {3} is wrapped in parentheses so its OR cannot escape the AND it shares with the
            // LIKE. {4} is either empty or starts with "and". Page 1 covers rows 1 to {1}.
            sqlSearch = "SELECT * FROM ( "+
              "  SELECT ROW_NUMBER() OVER(ORDER BY IssueText) AS NUMBER, "+ 
              " IssueAbstract AS LinkText, IssueID as EditParam FROM AMS_Issues " +
              " with (nolock) " + 
              " INNER JOIN AMS_Application AS app with (nolock) on app.ApplicationId = AMS_Issues.ApplicationId " +
              " INNER JOIN ams_company amc " + 
              " with (nolock) on amc.CompanyId = app.companyId" + 
              "  WHERE " +
              " IssueAbstract LIKE '%{2}%' and ({3}) {4}" +
            " ) AS TBL" + 
              " WHERE NUMBER BETWEEN (({0} - 1) * {1} + 1) AND ({0} * {1})" +
              "  ";            
        }

        public override void BuildQuery()
        {
          // A servicer company matches its own issues and those of every company listed against it
          // in AMS_ServiceCompanyJoin. Any other company matches only its own company id.
          if(this.SearchRequest.IsServicerCompany)
          {
            sqlServicer = string.Format("amc.companyId ='{0}' or amc.companyId  IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}')  ", EscapeSqlLiteral(this.SearchRequest.CompanyId));
          }else
          {
            sqlServicer = "amc.companyId ='" + EscapeSqlLiteral(this.SearchRequest.CompanyId) + "'";
          }
          string sSearchType = "";

          // Completed means a close date exists and open means none; any other search type adds no
          // status filter.
          if(Results.SearchType == WFMEnums.SearchEntity.Issues_Completed)
          {
            sSearchType = " and (AMS_Issues.closedate is not null) ";
          }else if(Results.SearchType == WFMEnums.SearchEntity.Issues_Open)
          {
            sSearchType = " and (AMS_Issues.closedate is null) ";
          }

          SqlQuery = string.Format(sqlSearch, this.SearchRequest.CurrentPage, this.SearchRequest.RowsPerPage, EscapeSqlLiteral(this.SearchRequest.SearchText), sqlServicer, sSearchType );
        }

        private static string EscapeSqlLiteral(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? null : text.Replace("'", "''");
        }
    }

    

    public class IssuesSearchResults : SearchedItem
    {

    }
}
