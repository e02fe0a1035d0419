/*
 * Holds view models for issues. IssueEdit backs the issue form, and IsNew is derived from IssueID.
 * IssuesList is one grid row; ids, the creator, the person and the file path are marked
 * InternalField(false). IssuesAssignContracts carries company and role choices plus user accounts.
 * Its constructor starts each list empty, so a view can enumerate the lists without null checks.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class IssueEdit
    {
        public string IssueID { get; set; }

        /// <summary>A new issue has no id yet; one with an id is answered (the answer is stored as a reply to it).</summary>
        public bool IsNew
        {
            // True for a null or empty id and for the exact text of Guid.Empty. The comparison is
            // ordinal, so an uppercase or braced form of that Guid counts as an existing issue.
            get { return string.IsNullOrEmpty(IssueID) || IssueID == Guid.Empty.ToString(); }
        }

        public string ApplicationID { get; set; }
        public string IssueType { get; set; }
        public string IssueAbstract { get; set; }
        public string IssueText { get; set; }
        public string Response { get; set; }
        public DateTime? DueDate { get; set; }
        public string CreatedBy { get; set; }
        public bool IsCreaterAServicerUser { get; set; }

        /// <summary>The person the issue is assigned to.</summary>
        public string PersonId { get; set; }

        public string CurrentWFMajorItemID { get; set; }
        public string CurrentWFMinorItemID { get; set; }
    }

    public class IssuesList
    {
        [InternalField(false)]
        public string IssueID { get; set; }
        [InternalField(false)]
        public string OriginalIssueID { get; set; }
        [InternalField(false)]
        public string ApplicationID { get; set; }
        public string ApplicationLName { get; set; }
        public string IssueAbstract { get; set; }
        public string IssueText { get; set; }
        /// <summary>
        /// Here IssueType, Status and ApplicationType are numeric codes, whereas IssueEdit carries
        /// IssueType as a string.
        /// </summary>
        public int IssueType { get; set; }
        public int Status { get; set; }
        public int ApplicationType { get; set; }
        public string UserName { get; set; }
        [InternalField(false)]
        public string CreatedBy { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? DueDate { get; set; }
        [InternalField(false)]
        public string PersonID { get; set; }
        public string Owner { get; set; }
        [InternalField(false)]
        public string FilePath { get; set; }
    }

    public class IssuesAssignContracts
    {
        public IssuesAssignContracts()
        {
            this.CompaniesList = new List<SelectListItem>();
            this.RolesList = new List<SelectListItem>();
            // usersModel is filled with UserAccounts, the type defined in ProjectEditModel.cs.
            this.usersModel = new List<UserAccounts>();
        }

        public IList<SelectListItem> CompaniesList { get; set; }
        public IList<SelectListItem> RolesList { get; set; }
        public IList<UserAccounts> usersModel { get; set; }
    }
}
