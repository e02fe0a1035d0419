/*
 * Describes one row of the accounts and groups grid. PersonId is the grid key, AccountName renders
 * as an Edit link carrying PersonId, and the remaining properties take their values from the named
 * data row columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class AccountsGroupsList
    {
        [DataRowKey("PersonId")]
        [GridKeyColumn]
        [Key]
        public Guid PersonId { get; set; }

        [CommonHelper.DataAnotation.InternalField(true)]
        public String RoleId { get; set; }

        [CommonHelper.DataAnotation.InternalField(false)]
        public Int32 UserType { get; set; }

        [DataRowKey("UserName")]       
        [Link("Edit", "AccountsGroups", "PersonId")]
        public string AccountName { get; set; }

        [DataRowKey("Company")]
        public string CompanyName { get; set; }

        [DataRowKey("DistinguishedName")]
        public string DistinguishedName { 
            get{
               return _distinguishedName;
            }
            // Null or empty input is ignored, so the field keeps its earlier value; it stays null
            // until a non-empty value arrives.
            set
            {
                String temp = Convert.ToString(value);
               if (!String.IsNullOrEmpty(temp))
               {
                   _distinguishedName = temp;
               }
            }
        }

        string _distinguishedName;
    }

    
}
