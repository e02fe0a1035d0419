/*
 * Builds the site search SQL for projects. The constructor sets the edit link details and picks
 * one of two query templates by product activation, and BuildQuery fills the template with the
 * escaped search text and a company condition. When only DAR is activated, the template keeps
 * contract types 2 and 3 and returns Type and Status columns, which DARProjectSearchResults
 * receives; otherwise it returns CompanyName, which ProjectSearchResults receives.
 */
using AdminStudio.Global;
using System;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    public class ProjectSearch<T> : SearchObjects where T : new()
    {
        public ProjectSearch(SearchRequest request) : base(request)
        {
            this.Results.EditLinkAction = "Edit";
            this.Results.EditPram = "id";
            this.Results.EditParamField = "ContractId";
            this.Results.SearchTerm = "Projects";
            this.Results.SearchType = WFMEnums.SearchEntity.Project;

            if (Activation.Instance.IsDARActivated && !Activation.Instance.IsWFMActivated)
            {
                this.Results.EditLinkController = "AppRationalize";

                // Slot {2} takes the uppercased search text inside LIKE, and slot {3} takes the
                // company condition, wrapped in parentheses so its OR cannot escape the
                // surrounding AND.
                this.sqlSearch = " SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY ContractName) AS NUMBER,   ContractName AS LinkText,ContractId AS EditParam, typeenum.EnumDescription as Type, statusenum.EnumDescription as Status  FROM AMS_Contracts ct  with (nolock)  INNER JOIN AMS_Company acmp  with (nolock) ON acmp.CompanyID = ct.CompanyID AND ct.ContractType IN (2,3) INNER JOIN DAR_ProjectStatus dar  with (nolock) ON ct.ContractId = dar.ProjectId  INNER JOIN DAR_Enums statusenum  with (nolock) ON dar.RationalizationStatus = statusenum.EnumCode  INNER JOIN DAR_Enums typeenum  with (nolock) ON ct.ContractType = typeenum.EnumCode  WHERE statusenum.EnumType='AIR_ProjectStatus'and typeenum.EnumType='AIR_ProjectType' and IsTestContract=0 and Upper(ContractName) LIKE '%{2}%' AND ({3}) ) AS TBL ";
            }
            else
            {
                this.Results.EditLinkController = "Projects";
                this.sqlSearch = " SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY ContractName) AS NUMBER,   ContractName AS LinkText,ContractId AS EditParam,acmp.CompanyName FROM AMS_Contracts ct  with (nolock)  INNER JOIN AMS_Company acmp  with (nolock) ON acmp.CompanyID = ct.CompanyID  WHERE  IsTestContract=0 and Upper(ContractName) LIKE '%{2}%' AND ({3}) ) AS TBL ";
            }
            
        }

        

        public override void BuildQuery()
        {
            // A servicer company sees its own projects plus those of companies joined to it in
            // AMS_ServiceCompanyJoin; any other company sees only its own.
            if (this.SearchRequest.IsServicerCompany)
            {
                this.sqlServicer = String.Format("acmp.companyId ='{0}' or acmp.companyId  IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID='{0}')  ",
                EscapeSql(this.SearchRequest.CompanyId));
            }
            else
            {
                this.sqlServicer ="acmp.companyId ='"+ EscapeSql(this.SearchRequest.CompanyId) + "'";
            }

            // Null search text becomes empty, giving LIKE '%%'. Quotes are doubled before ToUpper,
            // so o'neil becomes O''NEIL. The page numbers fill {0} and {1}, which the templates do
            // not reference.
            SqlQuery = String.Format(sqlSearch, this.SearchRequest.CurrentPage, this.SearchRequest.RowsPerPage, (EscapeSql(this.SearchRequest.SearchText) ?? String.Empty).ToUpper(), this.sqlServicer);

        }
    }

    public class ProjectSearchResults : SearchedItem
    {
        
        public String CompanyName { get; set; }
        
    }

    public class DARProjectSearchResults : SearchedItem
    {

        public string Type { get; set; }

        public string Status { get; set; }
    }


}
