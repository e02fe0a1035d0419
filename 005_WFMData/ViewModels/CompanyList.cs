/*
 * Describes one row of the company grid: Company renders as an Edit link keyed by CompanyID,
 * CompanyID is an internal field, and the other properties read the named data row columns or are
 * included on a condition.
 */
using System;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class CompanyList
    {
        [CommonHelper.DataAnotation.GridLinkColumn("Edit", "Company", "CompanyID")]
        [DataRowKey("CompanyName")]
        public string Company { set; get; }

        [CommonHelper.DataAnotation.IncludeIfNot("IsServicerCompany", false)]
        public string CompanyType { set; get; }

        [CommonHelper.DataAnotation.DataRowKey("CompanyID")]
        [CommonHelper.DataAnotation.InternalField(false)]
        public Guid CompanyID { set; get; }

        [CommonHelper.DataAnotation.DataRowKey("CRMID")]
        public string CRMID { set; get; }
    
 

    }
}
