/*
 * Collects an issue's fields from the caller and, in CreateIssue, copies them onto a new
 * AMS_Issues row with a fresh id from the provider, then inserts it. DateTime.MinValue marks an
 * unset date: CreateDate then becomes the current local time, and DueDate is stored as null. The
 * type and status enums are stored as their integer values.
 */
using System;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Global;

namespace AMSBusinessLayer
{
	/// <summary>An issue (question, problem, reply...) being raised on a request by a person.</summary>
	public class Issue
	{
		private readonly DBProvider m_oDbProvider;

		public Issue(DBProvider dbProvider, string personID)
		{
			m_oDbProvider = dbProvider;
			// CreatedBy starts as the person passed in; the caller may still overwrite it before
			// CreateIssue.
			CreatedBy = personID;
		}

		public string ApplicationID { get; set; }
		public string OriginalIssueID { get; set; }
		public AMS_ENUM.IssueType IssueType { get; set; }
		public AMS_ENUM.IssueStatus IssueStatus { get; set; }
		public string Abstract { get; set; }
		public string Text { get; set; }
		public string CreatedBy { get; set; }
		public DateTime CreateDate { get; set; }
		/// <summary>DateTime.MinValue for none.</summary>
		public DateTime DueDate { get; set; }
		/// <summary>The person the issue is assigned to.</summary>
		public string PersonID { get; set; }
		public string ClosedBy { get; set; }
		public string WFMajorItemID { get; set; }
		public string WFMinorItemID { get; set; }

		/// <summary>Stores the issue (AMS_Issues) and returns its new id in issueID.</summary>
		public bool CreateIssue(ref string issueID)
		{
			Issues row = Issues.get_New(m_oDbProvider);
			// The id is made before the insert, so it is known even if Insert fails, but it is
			// handed out only on success.
			row.IssueID = m_oDbProvider.GetNewID().ToString();
			row.ApplicationID = ApplicationID;
			row.OriginalIssueID = OriginalIssueID;
			row.IssueType = (int)IssueType;
			row.Status = (int)IssueStatus;
			row.IssueAbstract = Abstract;
			row.IssueText = Text;
			row.CreatedBy = CreatedBy;
			row.CreateDate = CreateDate == DateTime.MinValue ? DateTime.Now : CreateDate;
			row.DueDate = DueDate == DateTime.MinValue ? (DateTime?)null : DueDate;
			row.PersonID = PersonID;
			row.ClosedBy = ClosedBy;
			row.WFMajorItemId = WFMajorItemID;
			row.WFMinorItemId = WFMinorItemID;
			// On failure issueID keeps whatever the caller passed in, so read it only when true is
			// returned.
			if (!row.Insert())
				return false;
			issueID = row.IssueID;
			return true;
		}
	}
}
