/*
 * Supplies the status filter choices for the accounts and groups list, coded 0 Active, 1 InActive
 * and 2 All, plus a flag telling whether directory services exist.
 */
using System;
using System.Collections.Generic;
using WFM.CommonHelper;
using System.Web.Mvc;

namespace WFM.Data.ViewModels
{
    public class AccountsGroupsStatus
    {
        public AccountsGroupsStatus()
        {
            StatusList = new List<SelectListItem>();
            StatusList.Add(new SelectListItem { Value = "0", Text = "Active" });
            StatusList.Add(new SelectListItem { Value = "1", Text = "InActive" });
            StatusList.Add(new SelectListItem { Value = "2", Text = "All" });
        }

        public IList<SelectListItem> StatusList { get; set; }

        public Boolean isDirectoryServicesExists { get; set; }

       
    }
}
