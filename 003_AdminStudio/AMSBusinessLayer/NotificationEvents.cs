using System;

namespace AMSBusinessLayer
{
	/// <summary>Bits of EventType for request (application) and project notifications.</summary>
	[Flags]
	public enum WorkflowEventType
	{
		ApplicationStatusChanged = 1,
		ApplicationSubmittedRejected = 2,
		IssueResponded = 4,
		IssueSubmitted = 8,
		SLABroken = 16
	}

	/// <summary>The same bits as the e-mail settings pages name them.</summary>
	public enum SettingValue
	{
		/// <summary>
		/// Each value equals the WorkflowEventType bit at the same position; this enum is not
		/// [Flags], so keep the two enums in step when a bit is added.
		/// </summary>
		stApplication = 1,
		stApplicationSubmission = 2,
		stIssueRespond = 4,
		stIssueSubmission = 8,
		stSLABroken = 16
	}

	/// <summary>Bits of EventType for notifications on workflow items (phases and steps).</summary>
	[Flags]
	public enum WFItemNotificationEventType
	{
		WFIS_Initiated = 1,
		WFIS_RolledBack = 2,
		WFIS_Edited = 4,
		WFIS_Completed = 8
	}

	public static class AMS_ConstantsBL
	{
		/// <summary>
		/// These match the WFItemNotificationEventType bits; zero means no bit is set, and there is
		/// no constant for the Initiated bit.
		/// </summary>
		public const int NOTIFY_ON_NONE = 0;
		public const int NOTIFY_ON_ROLLEDBACK = 2;
		public const int NOTIFY_ON_EDITED = 4;
		public const int NOTIFY_ON_COMPLETED = 8;
	}

	/// <summary>Workflow step events that send (and log) notification mails; the values are the
	/// WFItemNotificationEventType bits (a role unassigned counts as an edit).</summary>
	public static class EmailNotificationLogging
	{
		public enum Event
		{
			Advance = 1,
			Rollback = 2,
			RoleUnassigned = 4,
			StepComplete = 8
		}
	}
}
