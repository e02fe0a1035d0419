/*
 * Builds the site search SQL that finds workflow applications by text inside their application
 * items or their issues, chosen by the request's SearchType. Results link to WFProgress/Main with
 * the ApplicationID as the id parameter. BuildQuery limits rows to the caller's company, or for a
 * servicer to that company and its joined companies.
 */
using System;
using WFM.CommonHelper;


namespace WFM.Data.ViewModels
{
    public class WFMetadataAndIssueSearchObject<T> : SearchObjects where T : new()
    {
        public WFMetadataAndIssueSearchObject(SearchRequest request) : base(request)
        {

            this.Results.SearchTerm = "WorkFlow";
            this.Results.EditLinkAction = "Main";
            this.Results.EditLinkController = "WFProgress";
            this.Results.EditPram = "id";
            this.Results.EditParamField = "ApplicationID";
            this.Results.SearchType = request.SearchType;

            // Workflow_Metadata searches AMS_ApplicationItem.DataText, and Workflow_Issue_Text
            // searches AMS_Issues.IssueText. The EXISTS subquery keeps each application at most
            // once, however many items match.
            if (request.SearchType == WFMEnums.SearchEntity.Workflow_Metadata)
            {
                sqlSearch = "SELECT * FROM (   SELECT ROW_NUMBER() OVER(ORDER BY app.ApplicationLName) AS NUMBER,  app.ApplicationLName AS LinkText, app.ApplicationID AS EditParam, app.CompanyAppSeqNo as 'Sequence',  amc.CompanyName, con.ContractName as Project, Tmpl.TemplateName  FROM AMS_Application app  with (nolock)   INNER JOIN ams_company amc  with (nolock)  on amc.CompanyId = app.companyId  INNER JOIN ams_contracts con  with (nolock)  on con.ContractId = app.contractID  INNER JOIN ams_templates Tmpl  with (nolock) on Tmpl.TemplateId = app.TemplateId  WHERE  IsTestApplication=0 and EXISTS (SELECT 1 FROM AMS_ApplicationItem AI WITH (NOLOCK) WHERE AI.ApplicationID = app.applicationId AND (AI.DataText LIKE '%{2}%' )) and ({3}) {4}) AS TBL  ";
            }
            else if (request.SearchType == WFMEnums.SearchEntity.Workflow_Issue_Text)
            {
                sqlSearch = "SELECT * FROM (   SELECT ROW_NUMBER() OVER(ORDER BY app.ApplicationLName) AS NUMBER,  app.ApplicationLName AS LinkText, app.ApplicationID AS EditParam, app.CompanyAppSeqNo as 'Sequence',  amc.CompanyName, con.ContractName as Project, Tmpl.TemplateName  FROM AMS_Application app  with (nolock)   INNER JOIN ams_company amc  with (nolock)  on amc.CompanyId = app.companyId  INNER JOIN ams_contracts con  with (nolock)  on con.ContractId = app.contractID  INNER JOIN ams_templates Tmpl  with (nolock) on Tmpl.TemplateId = app.TemplateId  WHERE  IsTestApplication=0 and EXISTS (SELECT 1 FROM AMS_Issues I WITH (NOLOCK) WHERE I.ApplicationID = app.applicationId AND (I.IssueText LIKE '%{2}%' )) and ({3}) {4}) AS TBL  ";
            }   

        }

        public override void BuildQuery()
        {
            // A servicer sees applications of its own company and of companies joined to it; other
            // companies see only their own.
            if (this.SearchRequest.IsServicerCompany)
            {
                this.sqlServicer = String.Format("amc.companyId ='{0}' or amc.companyId  IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}')  ",
                EscapeSql(this.SearchRequest.CompanyId));
            }
            else
            {
                this.sqlServicer = "amc.companyId ='" + EscapeSql(this.SearchRequest.CompanyId) + "'";
            }

            // The {4} slot is left empty here, so no status filter applies.
            string sqlStatus = "";



            // For any SearchType other than the two above, sqlSearch is still null and
            // String.Format throws ArgumentNullException. The text is escaped but not uppercased,
            // and null text is formatted as empty, giving LIKE '%%'.
            SqlQuery = String.Format(
                sqlSearch,
                this.SearchRequest.CurrentPage,
                this.SearchRequest.RowsPerPage,
                EscapeSql(this.SearchRequest.SearchText),
                this.sqlServicer,
                sqlStatus
                );

        }
    }

    public class WFMetadataAndIssueSearchResults : SearchedItem
    {
        
        
    }

}
