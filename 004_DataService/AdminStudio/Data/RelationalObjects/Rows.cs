/*
 * Four row classes, each naming its table and key columns in the base constructor call; composite
 * keys are written as one comma-separated string. Helpers load sets of rows through
 * RelationFactory and cast them to the concrete class: condition options by ConditionID, ordered
 * by nIndex; step roles by WFMinorItemID; and registrations by AMSAppGUID. Step roles can also be
 * deleted in bulk for one step with a single parameterized statement. Issues exposes the
 * AMS_Issues columns, with DueDate nullable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of AMS_ConditionOption: one choice (by position nIndex) of a condition.</summary>
	[Serializable]
	public class ConditionOption : Relation
	{
		/// <summary>
		/// The key is ConditionID plus nIndex, so a condition has at most one option per position.
		/// </summary>
		public ConditionOption(DBProvider provider) : base(provider, "AMS_ConditionOption", "ConditionID,nIndex") { }
		public static ConditionOption get_New(DBProvider provider) { return new ConditionOption(provider); }

		/// <summary>The options of a condition in their order.</summary>
		public static List<ConditionOption> get_All_In_Condition(DBProvider dbProvider, string ConditionID)
		{
			// The filter maps a column name to the value it must equal; here it holds only the
			// condition.
			Hashtable where = new Hashtable();
			where.Add("ConditionID", ConditionID);
			// "nIndex" is passed so the options come back in position order. The result is a new
			// list on every call.
			return RelationFactory.Load(dbProvider, typeof(ConditionOption), where, "nIndex").Cast<ConditionOption>().ToList();
		}

		public string ConditionID
		{
			get { return S(); }
			set { V(value); }
		}
		public int nIndex
		{
			get { return I(); }
			set { V(value); }
		}
		public string OptionContent
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_WfMinorStepRoles: a role a work-assignment step may be assigned to.</summary>
	[Serializable]
	public class AMS_WfMinorStepRoles : Relation
	{
		/// <summary>
		/// The key is WFMinorItemID plus RoleID, so a role appears once per step; WFMajorItemID is
		/// a plain column.
		/// </summary>
		public AMS_WfMinorStepRoles(DBProvider provider) : base(provider, "AMS_WfMinorStepRoles", "WFMinorItemID,RoleID") { }

		/// <summary>
		/// An instance method that uses only this row's Provider; the row's own column values play
		/// no part in the query.
		/// </summary>
		public IEnumerable<AMS_WfMinorStepRoles> GetRolesByStepID(string wfMinorItemID)
		{
			return RelationFactory.Load(Provider, typeof(AMS_WfMinorStepRoles), "WFMinorItemID", wfMinorItemID).Cast<AMS_WfMinorStepRoles>().ToList();
		}

		public void DeleteRoles(string wfMinorItemID)
		{
			// Removes every role row of the step whatever its WFMajorItemID. The id goes in as a
			// parameter, not into the SQL text.
			Provider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_WfMinorStepRoles WHERE WFMinorItemID = @WFMinorItemID",
				Provider.CreateParameter("@WFMinorItemID", wfMinorItemID));
		}

		public string WFMajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of asAMSAppRegistrations: a request registered with AdminStudio, with its package.</summary>
	[Serializable]
	public class asAMSAppRegistrations : Relation
	{
		/// <summary>
		/// The key is AMSAppGUID plus PkgRowID_, so one request may have several registrations, one
		/// per package row.
		/// </summary>
		public asAMSAppRegistrations(DBProvider provider) : base(provider, "asAMSAppRegistrations", "AMSAppGUID,PkgRowID_") { }
		public static asAMSAppRegistrations get_New(DBProvider provider) { return new asAMSAppRegistrations(provider); }

		public static asAMSAppRegistrations[] get_All_For_Ams_App(DBProvider provider, string amsAppGUID)
		{
			// Returns a new array each call, possibly empty, holding the registrations of that
			// GUID.
			return RelationFactory.Load(provider, typeof(asAMSAppRegistrations), "AMSAppGUID", amsAppGUID).Cast<asAMSAppRegistrations>().ToArray();
		}

		public string AMSAppGUID
		{
			get { return S(); }
			set { V(value); }
		}
		public string AMSAppName
		{
			get { return S(); }
			set { V(value); }
		}
		public string AMSAppVersion
		{
			get { return S(); }
			set { V(value); }
		}
		public string AMSAppOtherDetails
		{
			get { return S(); }
			set { V(value); }
		}
		public DateTime DateRegistered
		{
			get { return D(); }
			set { V(value); }
		}
		public int PkgRowID_
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Issues: an issue (note, question, reply...) raised on a request.</summary>
	[Serializable]
	public class Issues : Relation
	{
		/// <summary>
		/// Single key IssueID; GetInstance loads one issue by it.
		/// </summary>
		public Issues(DBProvider provider) : base(provider, "AMS_Issues", "IssueID") { }
		public static Issues GetInstance(DBProvider provider, string issueID) { return (Issues)RelationFactory.LoadOne(provider, typeof(Issues), issueID); }
		public static Issues get_New(DBProvider provider) { return new Issues(provider); }

		public string IssueID
		{
			get { return S(); }
			set { V(value); }
		}
		public string OriginalIssueID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationID
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// IssueType and Status hold the integer values of the enums that Issue converts with a
		/// cast.
		/// </summary>
		public int IssueType
		{
			get { return I(); }
			set { V(value); }
		}
		public int Status
		{
			get { return I(); }
			set { V(value); }
		}
		public string IssueAbstract
		{
			get { return S(); }
			set { V(value); }
		}
		public string IssueText
		{
			get { return S(); }
			set { V(value); }
		}
		public string CreatedBy
		{
			get { return S(); }
			set { V(value); }
		}
		public DateTime CreateDate
		{
			get { return D(); }
			set { V(value); }
		}
		/// <summary>
		/// Nullable so that an issue without a due date keeps NULL in the column.
		/// </summary>
		public DateTime? DueDate
		{
			get { return DN(); }
			set { V(value); }
		}
		public string PersonID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ClosedBy
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFMajorItemId
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFMinorItemId
		{
			get { return S(); }
			set { V(value); }
		}
	}
}
