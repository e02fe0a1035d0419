/*
 * Builds the site search SQL for workflow families, matching container names against the
 * uppercased search text. Unlike the other builders, BuildQuery adds no company condition, and the
 * template has only the {2} slot.
 */
using System;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    public class WFFamilySearchObjects<T> : SearchObjects where T : new()
    {
        public WFFamilySearchObjects(SearchRequest request) : base(request)
        {

            this.Results.SearchTerm = "Issues";
            this.Results.SearchType = WFMEnums.SearchEntity.Workflow_Families;

            sqlSearch = "SELECT * FROM (   SELECT ROW_NUMBER() OVER(ORDER BY ContainerName) AS NUMBER,  ContainerName AS LinkText FROM AMS_Containers  with (nolock)   WHERE  Upper(ContainerName) LIKE '%{2}%' ) AS TBL  ";

        }

       

        public override void BuildQuery()
        {

            // Null search text becomes empty, so LIKE '%%' matches every container name.
            SqlQuery = String.Format(sqlSearch, this.SearchRequest.CurrentPage, this.SearchRequest.RowsPerPage, (EscapeSql(this.SearchRequest.SearchText) ?? String.Empty).ToUpper());

        }
    }

    public class WFFamilySearchResults : SearchedItem
    {


    }
}
