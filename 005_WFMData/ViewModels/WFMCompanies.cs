/*
 * Holds one company's details read from data row columns: its id, name, CRM id, location, page
 * url, logo path, and the service company and family owner flags. It also holds a list of the
 * company's workflow families, which the constructor creates empty, and a container type id.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper;

namespace WFM.Data.ViewModels
{
    public class WFMCompanies
    {

        public WFMCompanies()
        {
            workflowFamilies = new List<WorkflowFamilies>();
        }

        [CommonHelper.DataAnotation.DataRowKey("CompanyID")]
        public Guid CompanyID { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("CompanyName")]
        public string Company { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("CRMID")]
        public string CRMID { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("Location")]
        public string CompanyLocation { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("MypageUrl")]
        public string CompanyUrl { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("LogoFilePath")]
        public string LogoPath { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("IsServiceCompany")]
        public Boolean IsServiceCompany { get; set; }

        [CommonHelper.DataAnotation.DataRowKey("IsAppFamilyOwner")]
        public Boolean IsFamilyOwner { get; set; }


        public IList<WorkflowFamilies> workflowFamilies { get; set; }

        public string ContainerTypeGUID { get; set; }
    }
}
