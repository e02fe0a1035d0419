/*
 * Builds the site search SQL for workflow applications by name or sequence number, optionally
 * filtered by status. The constructor sets the WFProgress/Main edit link and picks a template by
 * product activation, and BuildQuery fills it with a name condition, a company condition and a
 * status clause. The DAR-only template keeps contract types 2 and 3 and returns Project, which
 * DARWorkFlowSearchResults receives; the other template returns sequence, company, project and
 * template name.
 */
using AdminStudio.Global;
using System;
using WFM.CommonHelper;


namespace WFM.Data.ViewModels
{
    public class WorkFlowSearchObjets<T> : SearchObjects where T : new()
    {
        public WorkFlowSearchObjets(SearchRequest request) : base(request)
        {

            this.Results.SearchTerm = "WorkFlow" ;
            this.Results.EditLinkAction = "Main";
            this.Results.EditLinkController = "WFProgress";
            this.Results.EditPram = "id";
            this.Results.EditParamField = "ApplicationID";
            this.Results.SearchType = request.SearchType;

            if (Activation.Instance.IsDARActivated && !Activation.Instance.IsWFMActivated) // DAR user
            {
                sqlSearch = "SELECT * FROM (   SELECT ROW_NUMBER() OVER(ORDER BY app.ApplicationLName) AS NUMBER,  app.ApplicationLName AS LinkText, app.ApplicationID AS EditParam,  con.ContractName as Project FROM AMS_Application app  with (nolock)   INNER JOIN ams_company amc  with (nolock)  on amc.CompanyId = app.companyId  INNER JOIN ams_contracts con  with (nolock)  on con.ContractId = app.contractID AND con.ContractType IN (2,3) WHERE  IsTestApplication=0 and ({2}) and ({3}) {4}) AS TBL  ";
            }
            else
            {
              // Slots {2} and {3} are wrapped in parentheses so the OR each may hold stays inside
              // its own condition. Slot {4} is either a trailing clause starting with and, or
              // empty.
              sqlSearch = "SELECT * FROM (   SELECT ROW_NUMBER() OVER(ORDER BY app.ApplicationLName) AS NUMBER,  app.ApplicationLName AS LinkText, app.ApplicationID AS EditParam, app.CompanyAppSeqNo as 'Sequence',  amc.CompanyName, con.ContractName as Project, Tmpl.TemplateName  FROM AMS_Application app  with (nolock)   INNER JOIN ams_company amc  with (nolock)  on amc.CompanyId = app.companyId  INNER JOIN ams_contracts con  with (nolock)  on con.ContractId = app.contractID  INNER JOIN ams_templates Tmpl  with (nolock) on Tmpl.TemplateId = app.TemplateId  WHERE  IsTestApplication=0 and ({2}) and ({3}) {4}) AS TBL  ";
            }
        }

       

        public override void BuildQuery()
        {
            if (this.SearchRequest.IsServicerCompany)
            {
                this.sqlServicer = String.Format("amc.companyId ='{0}' or amc.companyId  IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}')  ",
                EscapeSql(this.SearchRequest.CompanyId));
            }
            else
            {
                this.sqlServicer = "amc.companyId ='" + EscapeSql(this.SearchRequest.CompanyId) + "'";
            }



            Int32 tempInt;
            string target = EscapeSql(this.SearchRequest.SearchText) ?? String.Empty;
            // Numeric text also matches the sequence number: 42 gives Upper(ApplicationLName) like
            // '%42%' or CompanyAppSeqNo=42, while abc gives only Upper(ApplicationLName) like
            // '%ABC%'. Null text becomes empty and matches every name.
            if (Int32.TryParse(target, out tempInt))
            {
                target = String.Format("Upper(ApplicationLName) like '%{0}%' or CompanyAppSeqNo={0}", target.ToUpper());
            }
            else
            {
                target = String.Format("Upper(ApplicationLName) like '%{0}%'", target.ToUpper());
            }
            string sqlStatus = "";
            // Completed_Workflows keeps rows whose statusSummary is 90, and In_Progress_Workflows
            // keeps the rest. ISNULL counts a missing statusSummary as 0, so those rows fall in
            // the second group. Other search types get no status clause.
            if (Results.SearchType == WFMEnums.SearchEntity.Completed_Workflows)
            {
                sqlStatus = String.Format(" and ISNULL(statusSummary,0) = {0} ", 90);
            }else if (Results.SearchType == WFMEnums.SearchEntity.In_Progress_Workflows)
            {
                sqlStatus = String.Format(" and ISNULL(statusSummary,0) <> {0} ", 90);
            }

            SqlQuery = String.Format(
                sqlSearch,
                this.SearchRequest.CurrentPage,
                this.SearchRequest.RowsPerPage,
                target ,
                this.sqlServicer,
                sqlStatus
                ) ;

        }
    }

    public class WorkFlowSearchResults : SearchedItem
    {
        
        public string CompanyName { get; set; }
        
    }

    public class DARWorkFlowSearchResults : SearchedItem
    {

        public string Project { get; set; }

    }
}
