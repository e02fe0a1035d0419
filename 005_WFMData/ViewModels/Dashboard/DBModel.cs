/*
 * Plain data classes with only auto-properties and no behavior. Each one carries company and
 * project names as strings, and the other classes add request, user, role or issue text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WFM.Data.ViewModels.Dashboard
{
    /// <summary>
    /// Holds both names and string identifiers for a company and a project.
    /// </summary>
    public class DBModel
    {
        public string CompanyName { get; set; }
        public string CompanyID { get; set; }
        public string ProjectName { get; set; }

        public string ProjectId { get; set; }
    }

    public class DBRequestModel
    {
        public string CompanyName { get; set; }
        public string ProjectName { get;set; }
        public string RequestName { get; set; }
        public string RequestStatus { get; set; }
        public string RequestPhase { get; set; }
        /// <summary>
        /// This is the only non-string member, so it is zero unless set.
        /// </summary>
        public int SortOrder { get; set; }
    }
    /// <summary>
    /// Has the same request fields as DBRequestModel without SortOrder, and adds a user name.
    /// </summary>
    public class DBRequestAssignmentModel
    {
        public string CompanyName { get; set; }
        public string ProjectName { get; set; }
        public string RequestName { get; set; }
        public string RequestStatus { get; set; }
        public string RequestPhase { get; set; }
        public string UserName { get; set; }
    }
    /// <summary>
    /// Holds issue text together with a user and that user's role name.
    /// </summary>
    public class DBIssueModel
    {
        public string CompanyName { get; set; }
        public string ProjectName { get; set; }
        public string Issue { get; set; }
        public string UserName { get; set; }
        public string RoleName { get; set; }
    }
}
