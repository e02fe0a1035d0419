/*
 * Defines the email event kinds and a delegate that reports the recipients and the event of a sent
 * email.
 */
using System.Collections;

namespace AdminStudio.AutomationEvents
{
    public delegate void EmailSentEvent(ArrayList SentTo, EMailEvents EventName);

	public enum EMailEvents: int
	{
		OnAppStatusChange,
        OnIssueCreated,
        OnIssueResponded,
        OnSLAAffected,
        OnRollBack,
        OnWFAdvance,
        OnWFEdit,
        OnWFComplete,
        OnDataChange
	}
}
