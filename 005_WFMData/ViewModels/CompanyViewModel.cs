/*
 * Defines the company edit form, the workflow families that can be attached to a company, and a
 * status wrapper returned with a family list. Each DataRowKey argument gives a key that can differ
 * from the property name: Company is keyed as CompanyName, and IsFamilyOwner is keyed as
 * IsAppFamilyOwner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;
using WFM.CommonHelper.Helperclasses;

namespace WFM.Data.ViewModels
{
   public class CompanyEditModel
    {
       public CompanyEditModel()
       {
           // Starts with an empty family list, so a new model can be enumerated without a null
           // check.
           this.workflowFamilies = new List<WorkflowFamilies>();
       }

        [DataRowKey("CompanyID")]
        public Guid CompanyID { get; set; }

        [DataRowKey("CompanyName")]
        [Required]
        [DisplayName("Company/Business Unit Name")]
        public string Company { get; set; }

        [DataRowKey("CRMID")]
        [DisplayName("Company ID")]
        public string CRMID { get; set; }

        [DataRowKey("Location")]
        [DisplayName("Location")]
        public string CompanyLocation { get; set; }

        [DataRowKey("MypageUrl")]
        [DisplayName("My Page URL")]
        [RegularExpression(@"^http(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$", ErrorMessage = "Enter valid URL starting with http:// or https://")]
        public string CompanyUrl { get; set; }

        [DataRowKey("LogoFilePath")]
        [DisplayName("Upload Logo")]
        public string LogoPath { get; set; }

        [DataRowKey("IsServiceCompany")]
        public bool IsServiceCompany { get; set; }

        [DataRowKey("IsAppFamilyOwner")]
        public bool IsFamilyOwner { get; set; }

        [DisplayName("Workflow Families")]
        public IList<WorkflowFamilies> workflowFamilies { get; set; }

        public string SelectedKeys { get; set; }

        public string ContainerTypeGUID { get; set; }

    }

   public class WorkflowFamilies
   {
        [DataRowKey("ContainerGUID")]
        [GridKeyColumn()]
        public Guid ContainerGUID { get; set; }

        [DataRowKey("ContainerName")]
        [DisplayName("Workflow Family Name")]
        public string ContainerName { get; set; }    
   }

   public class WorkflowFamiliesStatus
   {
       public string UpdateStatus { get; set; }

       public IList<WorkflowFamilies> FamilyList { get; set; }

   }
}
