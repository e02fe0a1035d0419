/*
 * Defines the notification targets, subscription methods and approval states, and a Notification
 * record for one subscription. The object kind, event code and object ID are fixed at
 * construction. The state, method, source row, comment and inheritance flags can be set
 * afterwards. GetNotificationObjectTpye turns a stored integer back into a NotificationObject.
 */
using System;

namespace AdminStudio.Data.BusinessLayer
{
	public enum NotificationObject : int
	{
		Invalid = 0, // FOR internal USE ONLY, DO NOT USE
		Project_Global = 1,
		Project_Item = 2,
		Application_Global = 4,
		Application_Item = 8,
		AppAssigned = 16,
	};

	public enum SubscriptionMethod : int
	{
		Direct = 0,
		Inherited_Via_Role = 1,
		Inherited_Via_Group = 2,
	};

	public enum ApprovalStatus : int
	{
		Rejected = -1,
		Pending = 0,
		Approved = 1
	};

	/// <summary>
	/// General notification class that can be inherited by application specific notifications.
	/// </summary>
	public class Notification
	{
		private int _Event;
		private bool _State;
		private NotificationObject _Object;
		private string _ObjectID;
		private string _Comment = "";
		private SubscriptionMethod _Method;
		private string _SourceRowID;
		private bool _IsInherited;
		private bool _IsVirtual;

		/// <summary>
		/// Only the object kind, event, object ID and state are set here; SubscriptionMethod starts
		/// at Direct (0), the flags at false, SourceRowID at null and Comment at an empty string.
		/// </summary>
		public Notification(NotificationObject Object, int Event, string ObjectID, bool State)
		{
			_Object = Object;
			_Event = Event;
			_ObjectID = ObjectID;
			_State = State;
		}

		public int EventType
		{
			get { return _Event; }
		}

		public NotificationObject EventOn
		{
			get { return _Object; }
		}

		public bool SubscriptionState
		{
			get { return _State; }
			set { _State = value; }
		}

		public string ObjectID
		{
			get { return _ObjectID; }
		}

		public SubscriptionMethod SubscriptionMethod
		{
			get { return _Method; }
			set { _Method = value; }
		}

		public string SourceRowID
		{
			get { return _SourceRowID; }
			set { _SourceRowID = value; }
		}

		public string Comment
		{
			get { return _Comment; }
			set { _Comment = value; }
		}

		/// <summary>
		/// Maps a stored integer to one of the four project or application values; any other
		/// number, including AppAssigned (16), gives Invalid. Example: 8 returns Application_Item,
		/// 3 returns Invalid.
		/// </summary>
		static public NotificationObject GetNotificationObjectTpye(int Type)
		{
			if (Type == Convert.ToInt32(NotificationObject.Project_Global))
				return NotificationObject.Project_Global;
			else if (Type == Convert.ToInt32(NotificationObject.Project_Item))
				return NotificationObject.Project_Item;
			else if (Type == Convert.ToInt32(NotificationObject.Application_Global))
				return NotificationObject.Application_Global;
			else if (Type == Convert.ToInt32(NotificationObject.Application_Item))
				return NotificationObject.Application_Item;
			else
				return NotificationObject.Invalid;
		}

		public bool IsInherited
		{
			get { return _IsInherited; }
			set { _IsInherited = value; }
		}

		public bool IsVirtual
		{
			get { return _IsVirtual; }
			set { _IsVirtual = value; }
		}
	}
}
