/*
 * Keeps one subscriber's notification choices for a company and saves them as a single row. The
 * five flags fold into the EventType bit mask. Update picks the key column from SubscriberType,
 * deletes the existing row for that company and subscriber, and inserts a new one only when some
 * flag is set.
 */
using System;
using System.Data;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>A company-wide notification setting (AMS_GlobalEmails) of a role, a person or an external address.</summary>
	[Serializable]
	public class GlobalEmail
	{
		[NonSerialized] private readonly DBProvider m_oDbProvider;
		private readonly string m_strLoggedPersonID;

		public GlobalEmail(DBProvider dbProvider, GlobalSubscriberType subscriberType, string loggedPersonID)
		{
			m_oDbProvider = dbProvider;
			SubscriberType = subscriberType;
			m_strLoggedPersonID = loggedPersonID;
		}

		public GlobalSubscriberType SubscriberType { get; set; }
		public string RoleID { get; set; }
		public string RoleName { get; set; }
		public string PersonID { get; set; }
		public string PersonEmail { get; set; }
		public string CustomEmailID { get; set; }
		public string CustomEmail { get; set; }
		public bool NotifyOnAppStatusChanged { get; set; }
		public bool NotifyOnAppSubmission { get; set; }
		public bool NotifyOnIssueRespond { get; set; }
		public bool NotifyOnIssueSubmission { get; set; }
		public bool NotifyOnSLABroken { get; set; }

		/// <summary>The EventType bits of the flags set.</summary>
		public int EventType
		{
			get
			{
				// Each set flag ORs in its own bit, so submission (2) plus broken SLA (16) gives
				// 18.
				int e = 0;
				if (NotifyOnAppStatusChanged) e |= (int)SettingValue.stApplication;
				if (NotifyOnAppSubmission) e |= (int)SettingValue.stApplicationSubmission;
				if (NotifyOnIssueRespond) e |= (int)SettingValue.stIssueRespond;
				if (NotifyOnIssueSubmission) e |= (int)SettingValue.stIssueSubmission;
				if (NotifyOnSLABroken) e |= (int)SettingValue.stSLABroken;
				return e;
			}
		}

		/// <summary>Replaces the subscriber's setting for the company; no row is kept when no event is chosen.</summary>
		public bool Update(string companyID)
		{
			string column, id;
			// Any type other than role or external, including a person, keys the row on the
			// PersonID_ column.
			switch (SubscriberType)
			{
				case GlobalSubscriberType.gstRole: column = "RoleID"; id = RoleID; break;
				case GlobalSubscriberType.gstExternal: column = "ExternalEmailId"; id = CustomEmailID; break;
				default: column = "PersonID_"; id = PersonID; break;
			}
			// Without an ID nothing is deleted or inserted, and the call reports failure.
			if (string.IsNullOrEmpty(id))
				return false;

			// The column name comes only from the three fixed strings above, while the values go
			// through parameters. Deleting first makes the insert a replacement rather than a
			// second row.
			m_oDbProvider.ExecuteNonQuery(CommandType.Text,
				string.Format("DELETE FROM AMS_GlobalEmails WHERE CompanyID = @CompanyID AND {0} = @ID", column),
				m_oDbProvider.CreateParameter("@CompanyID", companyID), m_oDbProvider.CreateParameter("@ID", id));
			// With no flags set, the delete alone clears the setting and counts as success.
			if (EventType == 0)
				return true;
			return m_oDbProvider.ExecuteNonQuery(CommandType.Text,
				string.Format("INSERT INTO AMS_GlobalEmails (CompanyID, {0}, EventType) VALUES (@CompanyID, @ID, @EventType)", column),
				m_oDbProvider.CreateParameter("@CompanyID", companyID), m_oDbProvider.CreateParameter("@ID", id),
				m_oDbProvider.CreateParameter("@EventType", EventType)) > 0;
		}
	}
}
