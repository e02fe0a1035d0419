namespace AMSWebApplication
{
	/// <summary>Issues (notes, questions, problems) raised on a request (AMS_Issues).</summary>
	public class AMS_Issues
	{
		/// <summary>AMS_Issues.IssueType; DataItem is an issue raised on a data value.</summary>
		public enum IssueTypeValue
		{
			/// <summary>
			/// These numbers are stored in the database, so existing values must stay as they are.
			/// </summary>
			Note = 1,
			Question = 2,
			Approval = 3,
			LogHistory = 4,
			DataItem = 5,
			Rollback = 6,
			Response = 7,
			Critical = 8,
			Enhancement = 9
		}

		/// <summary>AMS_Issues.Status.</summary>
		public enum IssueStatusValue
		{
			/// <summary>
			/// Stored in AMS_Issues.Status; keep the numbers.
			/// </summary>
			Open = 0,
			Read = 1,
			Responded = 2,
			Closed = 3
		}
	}

	/// <summary>Kind of a template tree node, as AMS_ApplicationItem.MajorMinorType stores it.</summary>
	public enum AMSNodeType
	{
		/// <summary>
		/// Stored as MajorMinorType; keep the numbers.
		/// </summary>
		Template = 0,
		MajorItem = 1,
		MinorItem = 2
	}
}
