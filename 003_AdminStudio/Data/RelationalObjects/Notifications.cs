/*
 * Maps the notification, assignment, e-mail and upload tables onto Relation subclasses. Each one
 * passes its table name and key column to the base constructor and exposes the columns as typed
 * properties. The static helpers give RelationFactory a type plus a filter, a column/value pair or
 * an id. They return either the ArrayList it loads or one cast row. _ItemRole alone keeps state
 * outside its columns: four NotifyOn booleans that SetNotificationFlags derives from the EventType
 * bit mask. The subscriber, request, item and project e-mail rows are tied together by id columns
 * such as SubscriberID_, and NotificationExclusions can point at any of them.
 */
using System;
using System.Collections;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of AMS_ItemRole: a role's permission on a project's template item, or a person's / role's /
	/// external address's notification for it (EventType: 1 initiated, 2 rolled back, 4 edited, 8 completed).</summary>
	[Serializable]
	public class _ItemRole : Relation
	{
		/// <summary>
		/// Plain fields, not columns. They hold whatever SetNotificationFlags last derived or a
		/// caller last set, so they can disagree with EventType until SetNotificationFlags runs
		/// again.
		/// </summary>
		protected bool _notifyOnInitiated;
		protected bool _notifyOnRolledBack;
		protected bool _notifyOnEdited;
		protected bool _notifyOnCompleted;

		/// <summary>
		/// The table name and key column given here tie every property below to AMS_ItemRole rows.
		/// </summary>
		public _ItemRole(DBProvider provider) : base(provider, "AMS_ItemRole", "ItemRoleID") { }

		/// <summary>
		/// Setting a NotifyOn property leaves EventType as it is; the link runs one way only, from
		/// EventType to the flags, through SetNotificationFlags.
		/// </summary>
		public bool NotifyOnInitiated { get { return _notifyOnInitiated; } set { _notifyOnInitiated = value; } }
		public bool NotifyOnRolledBack { get { return _notifyOnRolledBack; } set { _notifyOnRolledBack = value; } }
		public bool NotifyOnEdited { get { return _notifyOnEdited; } set { _notifyOnEdited = value; } }
		public bool NotifyOnCompleted { get { return _notifyOnCompleted; } set { _notifyOnCompleted = value; } }

		/// <summary>Sets the NotifyOn flags from EventType.</summary>
		public virtual void SetNotificationFlags()
		{
			// Each flag tests one bit. For example, EventType 5 (1 + 4) sets initiated and edited
			// and clears rolled back and completed. Bits above 8 are ignored, so EventType 16
			// clears all four flags.
			_notifyOnInitiated = (EventType & 0x1) > 0;
			_notifyOnRolledBack = (EventType & 0x2) > 0;
			_notifyOnEdited = (EventType & 0x4) > 0;
			_notifyOnCompleted = (EventType & 0x8) > 0;
		}

		public string ItemRoleID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ContractID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// A row names a role, a person or an external address, so RoleID, PersonID_ and
		/// ExternalEmailId are alternatives for the same notification.
		/// </summary>
		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ExternalEmailId
		{
			get { return S(); }
			set { V(value); }
		}
		public string Permission
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// Stored as an int bit mask, so one row can cover several events at once; 15 means all
		/// four.
		/// </summary>
		public int EventType
		{
			get { return I(); }
			set { V(value); }
		}
		public int MajorMinorType
		{
			get { return I(); }
			set { V(value); }
		}
		public int DataWFType
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Subscribers: who gets a notification: a role, a person (or group) or an external address.</summary>
	[Serializable]
	public class _Subscribers : Relation
	{
		public _Subscribers(DBProvider provider) : base(provider, "AMS_Subscribers", "SubscriberID") { }
		/// <summary>
		/// The filter Hashtable goes to RelationFactory.Load unchanged along with this type, and
		/// the loaded rows come back as an untyped ArrayList whose elements callers cast to
		/// _Subscribers.
		/// </summary>
		public static ArrayList get_By_Filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(_Subscribers), filter); }

		public string SubscriberID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ExternalEmailID_
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApplicationEmails: a subscriber's notification settings for one request.</summary>
	[Serializable]
	public class _ApplicationEmails : Relation
	{
		public _ApplicationEmails(DBProvider provider) : base(provider, "AMS_ApplicationEmails", "ApplicationEmailID") { }
		/// <summary>
		/// Same pattern as _Subscribers.get_By_Filter, but typed to AMS_ApplicationEmails rows.
		/// </summary>
		public static ArrayList get_By_Filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(_ApplicationEmails), filter); }

		public string ApplicationEmailID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string SubscriberID_
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// Uses the same bit values as _ItemRole.EventType, so 1, 2, 4 and 8 can be combined here
		/// too.
		/// </summary>
		public int EventType
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApplicationItemEmails: a subscriber's notification settings for one item of a request.</summary>
	[Serializable]
	public class _ApplicationItemEmails : Relation
	{
		public _ApplicationItemEmails(DBProvider provider) : base(provider, "AMS_ApplicationItemEmails", "ApplicationItemEmailID") { }
		/// <summary>
		/// Loads by an arbitrary column filter; the name differs from the get_By_Filter helpers of
		/// the neighbouring classes, but it follows the same RelationFactory.Load path.
		/// </summary>
		public static ArrayList get_All_ByFilter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(_ApplicationItemEmails), filter); }

		public string ApplicationItemEmailID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationItemID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string SubscriberID_
		{
			get { return S(); }
			set { V(value); }
		}
		public int EventType
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_AppAssignments: the person a request is assigned to for a role (one per request and role).</summary>
	[Serializable]
	public class _AppAssignments : Relation
	{
		/// <summary>
		/// The key argument names two columns separated by a comma, so a row is identified by its
		/// request and role together rather than by one id.
		/// </summary>
		public _AppAssignments(DBProvider provider) : base(provider, "AMS_AppAssignments", "ApplicationID,RoleID") { }
		public static ArrayList get_by_filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(_AppAssignments), filter); }

		public string ApplicationID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersonID
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// Kept as an int column next to the composite key; none of the code here reads it.
		/// </summary>
		public int Priority
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ProjectEmails: a subscriber's notification settings for a project.</summary>
	[Serializable]
	public class ProjectEmails : Relation
	{
		public ProjectEmails(DBProvider provider) : base(provider, "AMS_ProjectEmails", "ProjectEmailsID") { }
		public static ArrayList get_All_By_Filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(ProjectEmails), filter); }
		/// <summary>
		/// Filters on the single column ContractID_, so it returns every subscriber setting of the
		/// project whatever role, person or address it names.
		/// </summary>
		public static ArrayList get_All_For_Contract(DBProvider provider, string contractID) { return RelationFactory.Load(provider, typeof(ProjectEmails), "ContractID_", contractID); }

		public string ProjectEmailsID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ContractID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ExternalEmailId
		{
			get { return S(); }
			set { V(value); }
		}
		public int EventType
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_NotificationExclusions: a notification a person has switched off for himself.</summary>
	[Serializable]
	public class NotificationExclusions : Relation
	{
		public NotificationExclusions(DBProvider provider) : base(provider, "AMS_NotificationExclusions", "NotificationExclusionID") { }
		/// <summary>
		/// Loads exclusions by a column filter. A caller can match on PersonID_ together with one
		/// of the id columns below to find a specific switched-off notification.
		/// </summary>
		public static ArrayList get_All_By_Filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(NotificationExclusions), filter); }

		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
		public int EventSource
		{
			get { return I(); }
			set { V(value); }
		}
		public int EventType
		{
			get { return I(); }
			set { V(value); }
		}
		public int IsVirtual
		{
			get { return I(); }
			set { V(value); }
		}
		/// <summary>
		/// At most one of these id columns is expected to point at the notification row being
		/// excluded; each names a key of one of the classes above.
		/// </summary>
		public string ProjectEmailsID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFMinorItemID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ItemRolesID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationEmailID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationItemEmailID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationItemID_
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_EmailRepository: an external e-mail address that can subscribe to notifications.</summary>
	[Serializable]
	public class EmailRepository : Relation
	{
		public EmailRepository(DBProvider provider) : base(provider, "AMS_EmailRepository", "ExternalEmailId") { }
		/// <summary>
		/// The cast passes a null result from LoadOne through unchanged, so callers must check for
		/// null when the id is unknown.
		/// </summary>
		public static EmailRepository get_Instance(DBProvider provider, string id) { return (EmailRepository)RelationFactory.LoadOne(provider, typeof(EmailRepository), id); }

		/// <summary>
		/// Returns a list rather than one row because nothing here stops the same address from
		/// being stored under several ExternalEmailId values.
		/// </summary>
		public static ArrayList get_Instance_ByEmail(DBProvider provider, string address)
		{
			return RelationFactory.Load(provider, typeof(EmailRepository), "ExternalEmailAddress", address);
		}

		public string ExternalEmailId
		{
			get { return S(); }
			set { V(value); }
		}
		public string ExternalEmailAddress
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_EmailTemplates: the subject and body (Notification) of a notification mail.</summary>
	[Serializable]
	public class EmailTemplates : Relation
	{
		public EmailTemplates(DBProvider provider) : base(provider, "AMS_EmailTemplates", "id") { }
		public static EmailTemplates get_Instance(DBProvider provider, string id) { return (EmailTemplates)RelationFactory.LoadOne(provider, typeof(EmailTemplates), id); }
		/// <summary>
		/// Only constructs the object with the provider; no row is read, and the key stays as the
		/// base class leaves it until a caller sets it.
		/// </summary>
		public static EmailTemplates get_New(DBProvider provider) { return new EmailTemplates(provider); }

		public static EmailTemplates get_InstanceByName(DBProvider provider, string name)
		{
			// A name lookup can match several rows; only the first is used, in whatever order Load
			// returns them.
			ArrayList list = RelationFactory.Load(provider, typeof(EmailTemplates), "EmailTemplateName", name);
			// An unknown name gives null rather than an exception, so callers must check the
			// result before reading Subject or Notification.
			return list.Count > 0 ? (EmailTemplates)list[0] : null;
		}

		/// <summary>
		/// A second spelling of get_InstanceByName with identical behaviour; both can be called.
		/// </summary>
		public static EmailTemplates GetInstanceByName(DBProvider provider, string name) { return get_InstanceByName(provider, name); }

		public string id
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailTemplateName
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailTemplateSubject
		{
			get { return S(); }
			set { V(value); }
		}
		public string Notification
		{
			get { return S(); }
			set { V(value); }
		}
		public string Remarks
		{
			get { return S(); }
			set { V(value); }
		}
		public DateTime CreateDate
		{
			get { return D(); }
			set { V(value); }
		}
		public DateTime LastUpdate
		{
			get { return D(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_UploadedFiles: a file uploaded for a request.</summary>
	[Serializable]
	public class UploadedFiles : Relation
	{
		public UploadedFiles(DBProvider provider) : base(provider, "AMS_UploadedFiles", "FileID") { }
		/// <summary>
		/// Like EmailTemplates.get_New, this only constructs the object; the caller fills in the
		/// columns.
		/// </summary>
		public static UploadedFiles New(DBProvider provider) { return new UploadedFiles(provider); }

		public string FileID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemId
		{
			get { return S(); }
			set { V(value); }
		}
		public string ClientFilePath
		{
			get { return S(); }
			set { V(value); }
		}
		public string ServerFilePath
		{
			get { return S(); }
			set { V(value); }
		}
		public DateTime UploadDate
		{
			get { return D(); }
			set { V(value); }
		}
		/// <summary>
		/// A long, so sizes over 2 GB fit; the upload tests record a 3 GB file here.
		/// </summary>
		public long FileSize
		{
			get { return L(); }
			set { V(value); }
		}
		public string UserID
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// The upload tests expect 1 for a file uploaded through the handler and 3 for a file found
		/// in the share and registered by a later upload.
		/// </summary>
		public int Status
		{
			get { return I(); }
			set { V(value); }
		}
		/// <summary>
		/// The upload tests store 3 here for an upload posted with FileType=Doc.
		/// </summary>
		public int FileType
		{
			get { return I(); }
			set { V(value); }
		}
	}
}
