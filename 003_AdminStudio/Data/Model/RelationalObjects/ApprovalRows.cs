/*
 * Maps the approval tables to row classes built on Relation. Approval and ApproversInTemplate
 * describe a reusable approval list and the roles or accounts on it at each level, and
 * AMS_ApprovalWFStep ties a workflow step to such a list. ApplicationItemApproval,
 * ApplicationItemApprover and ApplicationItemApproverMember hold the approval a request is going
 * through. Most static finders build a Hashtable of column values and pass it to
 * RelationFactory.Load, and those list-based finders that return one row take the first match or
 * null. Rows refer to each other mostly by ID columns ending in an underscore, and the two enums
 * give meaning to the Type and ApprovalStatus integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AdminStudio.Data.RelationalObjects;

namespace AdminStudio.Data.Model.RelationalObjects
{
	/// <summary>How the approvers of an approval list decide (AMS_ApprovalTemplate.Type).</summary>
	public enum ApprovalType
	{
		/// <summary>
		/// Sequential, ParallelGroup and SequentialGroup share the values of Linear, Pool and
		/// LinearInPool, so a switch cannot list both names of a pair, and turning one of these
		/// values into text gives only one of its two names.
		/// </summary>
		Linear = 0,
		Pool = 1,
		LinearInPool = 2,
		Parallel = 3,
		Sequential = Linear,
		ParallelGroup = Pool,
		SequentialGroup = LinearInPool
	}

	/// <summary>State of one approver of a request item (AMS_ApplicationItemApprover.ApprovalStatus).</summary>
	public enum UserApprovalStatus
	{
		/// <summary>
		/// NotStarted is -1, so default(UserApprovalStatus) and a stored 0 both mean InProcess, not
		/// NotStarted.
		/// </summary>
		NotStarted = -1,
		InProcess = 0,
		Approved = 1,
		Rejected = 2
	}

	/// <summary>Row of AMS_ApprovalTemplate: an approval list.</summary>
	[Serializable]
	public class Approval : Relation
	{
		public Approval(DBProvider provider) : base(provider, "AMS_ApprovalTemplate", "ApprovalTemplateID") { }
		/// <summary>
		/// Loads one row for id through RelationFactory.LoadOne and casts it to Approval; Instance
		/// below is the same call under a second name.
		/// </summary>
		public static Approval get_Instance(DBProvider provider, string id) { return (Approval)RelationFactory.LoadOne(provider, typeof(Approval), id); }
		public static Approval Instance(DBProvider provider, string id) { return get_Instance(provider, id); }
		public static Approval New(DBProvider provider) { return new Approval(provider); }

		public string ApprovalTemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string Name
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// Holds an ApprovalType value as an int; ApplicationItemApproval.TemplateApprovalType
		/// shows the matching cast for a request's copy of the list.
		/// </summary>
		public int Type
		{
			get { return I(); }
			set { V(value); }
		}
		public bool AllowOverride
		{
			get { return B(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApproversInTemplate: a role or account in an approval list, at a level.</summary>
	[Serializable]
	public class ApproversInTemplate : Relation
	{
		public ApproversInTemplate(DBProvider provider) : base(provider, "AMS_ApproversInTemplate", "ApproversInTemplateID") { }
		public static ApproversInTemplate Instance(DBProvider provider, string id) { return (ApproversInTemplate)RelationFactory.LoadOne(provider, typeof(ApproversInTemplate), id); }
		public static ApproversInTemplate New(DBProvider provider) { return new ApproversInTemplate(provider); }
		/// <summary>
		/// Filters on the template through WFMajorItemTpl.Where and passes the column name Level
		/// along with it to RelationFactory.Load.
		/// </summary>
		public static ArrayList get_All_In_Approval_TemplateID(DBProvider provider, string approvalTemplateID) { return RelationFactory.Load(provider, typeof(ApproversInTemplate), WFMajorItemTpl.Where("ApprovalTemplateID_", approvalTemplateID), "Level"); }

		/// <summary>
		/// Both RoleExists and AccountExists funnel here: the filter matches the template and one
		/// ID column, and any number of matching rows above zero gives true, so a role or account
		/// listed at two levels still just counts as present.
		/// </summary>
		private static bool Exists(DBProvider provider, string approvalTemplateID, string column, string id)
		{
			Hashtable filter = new Hashtable();
			filter.Add("ApprovalTemplateID_", approvalTemplateID);
			filter.Add(column, id);
			return RelationFactory.Load(provider, typeof(ApproversInTemplate), filter).Count > 0;
		}

		/// <summary>
		/// RoleExists checks RoleID_ and AccountExists checks PersonID_; both look only inside the
		/// given template.
		/// </summary>
		public static bool RoleExists(DBProvider provider, string approvalTemplateID, string roleID) { return Exists(provider, approvalTemplateID, "RoleID_", roleID); }
		public static bool AccountExists(DBProvider provider, string approvalTemplateID, string personID) { return Exists(provider, approvalTemplateID, "PersonID_", personID); }

		/// <summary>The approver's name: the role's name, or the account's user name.</summary>
		public string Approver
		{
			get
			{
				// A filled RoleID_ wins: when both RoleID_ and PersonID_ are set, only the role's
				// name is returned. A role or person that does not load gives an empty string, as
				// does a row with neither ID.
				if (!string.IsNullOrEmpty(RoleID_))
				{
					Roles role = Roles.get_Instance(Provider, RoleID_);
					return role == null ? string.Empty : role.RoleName;
				}
				Person person = string.IsNullOrEmpty(PersonID_) ? null : Person.get_Instance(Provider, PersonID_);
				return person == null ? string.Empty : person.UserName;
			}
		}

		public string ApprovalTemplateID_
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
		public int Level
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApprovalWFStep: the approval list an approval step uses.</summary>
	[Serializable]
	public class AMS_ApprovalWFStep : Relation
	{
		public AMS_ApprovalWFStep(DBProvider provider) : base(provider, "AMS_ApprovalWFStep", "ApprovalWFStepID") { }
		public static AMS_ApprovalWFStep get_New(DBProvider provider) { return new AMS_ApprovalWFStep(provider); }

		public static AMS_ApprovalWFStep GetInstanceByMinorItemID(DBProvider provider, string wfMinorItemID)
		{
			// A step with no approval list gives null; if several rows match, the first one Load
			// returns is used.
			ArrayList list = RelationFactory.Load(provider, typeof(AMS_ApprovalWFStep), "WFMinorItemID_", wfMinorItemID);
			return list.Count > 0 ? (AMS_ApprovalWFStep)list[0] : null;
		}

		public string WFMinorItemID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApprovalTemplateID_
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApplicationItemApproval: the approval running on one approval step of a request.</summary>
	[Serializable]
	public class ApplicationItemApproval : Relation
	{
		public ApplicationItemApproval(DBProvider provider) : base(provider, "AMS_ApplicationItemApproval", "ApplicationItemApprovalID") { }
		public static ApplicationItemApproval get_New(DBProvider provider) { return new ApplicationItemApproval(provider); }

		public static ApplicationItemApproval get_Instance_By_ApplicationItem(DBProvider provider, string applicationItemID)
		{
			// A request item with no running approval gives null; if several exist, the first row
			// Load returns wins.
			ArrayList list = RelationFactory.Load(provider, typeof(ApplicationItemApproval), "ApplicationItemID_", applicationItemID);
			return list.Count > 0 ? (ApplicationItemApproval)list[0] : null;
		}

		/// <summary>
		/// Instance_By_ApplicationItem and the other un-prefixed static methods below only call
		/// their get_ twins.
		/// </summary>
		public static ApplicationItemApproval Instance_By_ApplicationItem(DBProvider provider, string applicationItemID) { return get_Instance_By_ApplicationItem(provider, applicationItemID); }

		/// <summary>
		/// A plain cast: a Type of 3 gives Parallel, but a stored value outside 0 to 3 becomes an
		/// unnamed ApprovalType rather than an error.
		/// </summary>
		public ApprovalType TemplateApprovalType { get { return (ApprovalType)Type; } }

		public string ApplicationItemApprovalID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationItemID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string Name
		{
			get { return S(); }
			set { V(value); }
		}
		public int Type
		{
			get { return I(); }
			set { V(value); }
		}
		public bool AllowOverride
		{
			get { return B(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApplicationItemApprover: an approver (person) of a request's approval, at a level.</summary>
	[Serializable]
	public class ApplicationItemApprover : Relation
	{
		public ApplicationItemApprover(DBProvider provider) : base(provider, "AMS_ApplicationItemApprover", "ApplicationItemApproverID") { }
		public static ApplicationItemApprover get_New(DBProvider provider) { return new ApplicationItemApprover(provider); }

		public static ArrayList get_Instance_By_ApplicationItemApproval(DBProvider provider, string approvalID)
		{
			// Returns the approvers of every level of one request approval;
			// get_Levels_By_ApplicationItemApproval builds its level list from this.
			return RelationFactory.Load(provider, typeof(ApplicationItemApprover), WFMajorItemTpl.Where("ApplicationItemApprovalID_", approvalID), "Level");
		}

		public static ArrayList Instance_By_ApplicationItemApproval(DBProvider provider, string approvalID) { return get_Instance_By_ApplicationItemApproval(provider, approvalID); }

		public static ArrayList get_Instances_By_Level(DBProvider provider, string approvalID, int level)
		{
			// Filters on both the approval and the level, so the result is every approver who acts
			// at that one level of the approval.
			Hashtable filter = new Hashtable();
			filter.Add("ApplicationItemApprovalID_", approvalID);
			filter.Add("Level", level);
			return RelationFactory.Load(provider, typeof(ApplicationItemApprover), filter);
		}

		public static ArrayList Instances_By_Level(DBProvider provider, string approvalID, int level) { return get_Instances_By_Level(provider, approvalID, level); }

		public static ApplicationItemApprover get_Instance_By_Person_Level(DBProvider provider, string approvalID, string personID, int level)
		{
			Hashtable filter = new Hashtable();
			filter.Add("ApplicationItemApprovalID_", approvalID);
			filter.Add("PersonID_", personID);
			filter.Add("Level", level);
			ArrayList list = RelationFactory.Load(provider, typeof(ApplicationItemApprover), filter);
			// Null when the person is not an approver at that level; the same person at another
			// level has a separate row.
			return list.Count > 0 ? (ApplicationItemApprover)list[0] : null;
		}

		public static ApplicationItemApprover Instance_By_Person_Level(DBProvider provider, string approvalID, string personID, int level) { return get_Instance_By_Person_Level(provider, approvalID, personID, level); }

		/// <summary>The distinct levels of the approval's approvers, lowest first.</summary>
		public static List<int> get_Levels_By_ApplicationItemApproval(DBProvider provider, string approvalID)
		{
			List<int> levels = new List<int>();
			// Duplicates are dropped with a linear Contains check before sorting, so approvers at
			// levels 2, 1, 2 and 3 give [1, 2, 3]; an approval with no approvers gives an empty
			// list.
			foreach (ApplicationItemApprover a in get_Instance_By_ApplicationItemApproval(provider, approvalID))
				if (!levels.Contains(a.Level)) levels.Add(a.Level);
			levels.Sort();
			return levels;
		}

		public static List<int> Levels_By_ApplicationItemApproval(DBProvider provider, string approvalID) { return get_Levels_By_ApplicationItemApproval(provider, approvalID); }

		/// <summary>
		/// The getter casts an int to UserApprovalStatus and the setter passes (int)value, so
		/// Rejected and the number 2 stand for the same status.
		/// </summary>
		public UserApprovalStatus StatusOfApproval { get { return (UserApprovalStatus)I("ApprovalStatus"); } set { V((int)value, "ApprovalStatus"); } }

		public string ApplicationItemApproverID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationItemApprovalID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
		public int Level
		{
			get { return I(); }
			set { V(value); }
		}
		public bool EmailSent
		{
			get { return B(); }
			set { V(value); }
		}
		public DateTime EmailSentDate
		{
			get { return D(); }
			set { V(value); }
		}
		public DateTime StartDate
		{
			get { return D(); }
			set { V(value); }
		}
		public bool AddedByRequester
		{
			get { return B(); }
			set { V(value); }
		}
		public string AddedByRequester_PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ApplicationItemApproverMember: a person who approves as a member of a group approver.</summary>
	[Serializable]
	public class ApplicationItemApproverMember : Relation
	{
		public ApplicationItemApproverMember(DBProvider provider) : base(provider, "AMS_ApplicationItemApproverMember", "ApplicationItemApproverMemberID") { }
		public static ApplicationItemApproverMember get_New(DBProvider provider) { return new ApplicationItemApproverMember(provider); }

		/// <summary>True when the person is already an approver member under an approver with this ID, or of this approval.</summary>
		public static bool MemberExists(DBProvider provider, string approverOrApprovalID, string personID)
		{
			// The one @ID parameter is compared both with the member's approver ID and with the
			// approval ID of approver rows, so the same call answers for a single approver or for
			// a whole approval; personID and the ID are sent as parameters, not spliced into the
			// SQL text.
			object n = provider.ExecuteScalar(CommandType.Text,
				"SELECT COUNT(*) FROM AMS_ApplicationItemApproverMember m WHERE m.PersonID_ = @PersonID AND (m.ApplicationItemApproverID_ = @ID OR " +
				"m.ApplicationItemApproverID_ IN (SELECT ApplicationItemApproverID FROM AMS_ApplicationItemApprover WHERE ApplicationItemApprovalID_ = @ID))",
				provider.CreateParameter("@PersonID", personID), provider.CreateParameter("@ID", approverOrApprovalID));
			// A null or DBNull result counts as no member; otherwise any count above zero, such as
			// 1 or 2, gives true.
			return n != null && n != DBNull.Value && Convert.ToInt32(n) > 0;
		}

		public string ApplicationItemApproverID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
	}
}
