/*
 * Backs the directory service form, where each dropdown pairs a list of choices with a string
 * property for the chosen value. The constructor seeds the two filter dropdowns, while the
 * directory service and account lists start empty for a caller to fill.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
   public class DirectoryServiceEditModel
    {
       public DirectoryServiceEditModel()
        {
            DirectoryServiceList = new List<SelectListItem>();
            AccountsList = new List<SelectListItem>();
            FilterAccounts = new List<SelectListItem>();
            FilterDirectoryService = new List<SelectListItem>();

            // Group and Show All are marked Selected, so they are the defaults when nothing has
            // been chosen yet.
            FilterAccounts.Add(new SelectListItem { Text = "Group", Value = "Group", Selected=true });
            FilterAccounts.Add(new SelectListItem { Text = "Account", Value = "Account" });

            FilterDirectoryService.Add(new SelectListItem { Text = "Show All", Value = "ShowAll", Selected = true  });
            FilterDirectoryService.Add(new SelectListItem { Text = "Filter list by", Value = "FilterListBy" });
        }

        [System.ComponentModel.DisplayName("Directory Services")]
        public String DirectoryServiceName { get; set; }
        public List<SelectListItem> DirectoryServiceList { get; set; }
        public String FilterAccountsName { get; set; }
        public List<SelectListItem> FilterAccounts { get; set; }
        public String FilterDirectoryServiceName { get; set; }
        public List<SelectListItem> FilterDirectoryService { get; set; }

        [System.ComponentModel.DisplayName("Account name")]
        public String AccountName { get; set; }
        public List<SelectListItem> AccountsList { get; set; }


    }
}
