/*
 * Maps the workflow-template tables to Relation subclasses: phases and their steps, data groups
 * with their values and list options, validation checks, branch conditions, project
 * auto-assignments and the templates themselves. Each class passes its table name and key column
 * to the Relation base. Each exposes its columns as properties through the S/I/B getters and V
 * setters. Rows load through RelationFactory with a one-column filter from WFMajorItemTpl.Where,
 * sorted by SortOrder or TemplateName. WFMajorItemTpl also holds the NextSort and Recount helpers
 * that the other classes call, so inserting a child refreshes the parent's stored count column
 * from the child table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of AMS_WFMajorItemTpl: a phase of a template's workflow.</summary>
	[Serializable]
	public class WFMajorItemTpl : Relation
	{
		/// <summary>
		/// Table AMS_WFMajorItemTpl keyed by WFMajorItemID; the same table and key names are
		/// spelled out again in the Recount calls further down, so a rename has to change both.
		/// </summary>
		public WFMajorItemTpl(DBProvider provider) : base(provider, "AMS_WFMajorItemTpl", "WFMajorItemID") { }
		public static WFMajorItemTpl get_Instance(DBProvider provider, string id) { return (WFMajorItemTpl)RelationFactory.LoadOne(provider, typeof(WFMajorItemTpl), id); }
		/// <summary>
		/// Phases of one template in SortOrder order; the ArrayList holds WFMajorItemTpl objects
		/// that callers cast.
		/// </summary>
		public static ArrayList get_All_In_Template(DBProvider provider, string templateID) { return RelationFactory.Load(provider, typeof(WFMajorItemTpl), Where("TemplateID", templateID), "SortOrder"); }

		/// <summary>
		/// Builds the single column-to-value filter that every get_All_In_* loader in this file
		/// passes to RelationFactory.Load, e.g. Where("TemplateID", "T1") gives one entry
		/// TemplateID → "T1".
		/// </summary>
		internal static Hashtable Where(string column, object value)
		{
			Hashtable h = new Hashtable();
			h.Add(column, value);
			return h;
		}

		/// <summary>The next free sort value among the rows of table whose parentColumn is parentID (steps of ten).</summary>
		internal static int NextSort(DBProvider provider, string table, string parentColumn, string parentID)
		{
			// Table and column names enter the text through string.Format and only the parent ID
			// is a parameter, so callers pass fixed names, as NextSortValue does.
			object max = provider.ExecuteScalar(CommandType.Text, string.Format("SELECT MAX(SortOrder) FROM {0} WHERE {1} = @ParentID", table, parentColumn),
				provider.CreateParameter("@ParentID", parentID));
			// MAX over no rows comes back NULL, read here as 0, so the first child gets 10; with
			// existing values 10, 20 and 30 the next is 40, keeping a spacing of ten between
			// neighbours.
			return (max == null || max == DBNull.Value ? 0 : Convert.ToInt32(max)) + 10;
		}

		/// <summary>Sets count column of the parent row to the number of its child rows.</summary>
		internal static void Recount(DBProvider provider, string parentTable, string countColumn, string parentKey, string childTable, string parentID)
		{
			// Recomputes the count from the child table rather than adding or subtracting one, so
			// a count that had drifted is corrected on every call; parentKey names the linking
			// column in both tables, e.g. WFMajorItemID in AMS_WFMajorItemTpl and
			// AMS_WFMinorItemTpl, and a phase with three steps gets WFMinorCnt = 3.
			provider.ExecuteNonQuery(CommandType.Text, string.Format("UPDATE {0} SET {1} = (SELECT COUNT(*) FROM {2} WHERE {3} = @ParentID) WHERE {3} = @ParentID",
				parentTable, countColumn, childTable, parentKey), provider.CreateParameter("@ParentID", parentID));
		}

		public string WFMajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public int ASWorkflowID
		{
			get { return I(); }
			set { V(value); }
		}
		public string WFMajorItemName
		{
			get { return S(); }
			set { V(value); }
		}
		public int WFMajorItemType
		{
			get { return I(); }
			set { V(value); }
		}
		/// <summary>
		/// Stored, not computed on read; in this file it is refreshed by
		/// WFMinorItemTpl.InsertMinorItem and DeleteMinorItem through Recount.
		/// </summary>
		public int WFMinorCnt
		{
			get { return I(); }
			set { V(value); }
		}
		public int SortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public string PreviousItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string NextItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public int nLinkToBranch
		{
			get { return I(); }
			set { V(value); }
		}
		public int nLinkToMerge
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_WFMinorItemTpl: a step of a phase.</summary>
	[Serializable]
	public class WFMinorItemTpl : Relation
	{
		public WFMinorItemTpl(DBProvider provider) : base(provider, "AMS_WFMinorItemTpl", "WFMinorItemID") { }
		public static WFMinorItemTpl get_Instance(DBProvider provider, string id) { return (WFMinorItemTpl)RelationFactory.LoadOne(provider, typeof(WFMinorItemTpl), id); }
		/// <summary>
		/// Steps of one phase, filtered on WFMajorItemID and sorted by SortOrder.
		/// </summary>
		public static ArrayList get_All_In_MajorItem(DBProvider provider, string majorItemID) { return RelationFactory.Load(provider, typeof(WFMinorItemTpl), WFMajorItemTpl.Where("WFMajorItemID", majorItemID), "SortOrder"); }
		/// <summary>
		/// The caller's Hashtable is used as the filter unchanged, column name to required value.
		/// </summary>
		public static ArrayList get_All_By_Filter(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(WFMinorItemTpl), filter, "SortOrder"); }

		/// <summary>Inserts the step and counts it in its phase.</summary>
		public bool InsertMinorItem()
		{
			// When the insert fails, the phase count is left untouched and false comes back; the
			// recount runs only once the new row exists, so the count includes it.
			if (!Insert()) return false;
			WFMajorItemTpl.Recount(Provider, "AMS_WFMajorItemTpl", "WFMinorCnt", "WFMajorItemID", "AMS_WFMinorItemTpl", WFMajorItemID);
			return true;
		}

		/// <summary>Deletes the step and recounts its phase's steps.</summary>
		public bool DeleteMinorItem()
		{
			if (!Delete()) return false;
			// The recount uses the WFMajorItemID still held in this object after its row is gone,
			// so the phase's WFMinorCnt drops to the steps that remain.
			WFMajorItemTpl.Recount(Provider, "AMS_WFMajorItemTpl", "WFMinorCnt", "WFMajorItemID", "AMS_WFMinorItemTpl", WFMajorItemID);
			return true;
		}

		public string MajorItemName
		{
			get
			{
				// Loads the parent phase on every read; an empty or null WFMajorItemID, or a load
				// that yields null, gives an empty string instead of an exception.
				WFMajorItemTpl major = string.IsNullOrEmpty(WFMajorItemID) ? null : WFMajorItemTpl.get_Instance(Provider, WFMajorItemID);
				return major == null ? string.Empty : major.WFMajorItemName;
			}
		}

		public string WFMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFMajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFMinorItemDesc
		{
			get { return S(); }
			set { V(value); }
		}
		public int WFMinorItemType
		{
			get { return I(); }
			set { V(value); }
		}
		public string PopupFileNameURL
		{
			get { return S(); }
			set { V(value); }
		}
		public int PopupWindowHeight
		{
			get { return I(); }
			set { V(value); }
		}
		public int PopupWindowWidth
		{
			get { return I(); }
			set { V(value); }
		}
		public int Required
		{
			get { return I(); }
			set { V(value); }
		}
		public int SortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public int TimeSpentIncrement
		{
			get { return I(); }
			set { V(value); }
		}
		public int ConditionStatus
		{
			get { return I(); }
			set { V(value); }
		}
		public string ConditionItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string SelectionValue
		{
			get { return S(); }
			set { V(value); }
		}
		public string PreviousItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string NextItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string WFDataMajorItem
		{
			get { return S(); }
			set { V(value); }
		}
		public string PreferredRoleToNotify
		{
			get { return S(); }
			set { V(value); }
		}
		public bool LimitToAssingedUsers
		{
			get { return B(); }
			set { V(value); }
		}
		public int SendNoticeCustomer
		{
			get { return I(); }
			set { V(value); }
		}
		public int SendNoticeSC
		{
			get { return I(); }
			set { V(value); }
		}
		public int TrackSLA
		{
			get { return I(); }
			set { V(value); }
		}
		public int TrackStepSLA
		{
			get { return I(); }
			set { V(value); }
		}
		public int? DuePeriod
		{
			// The raw column is checked for DBNull before I() runs, so a missing period reads as
			// null and only a stored value is converted; RiskPeriod below works the same way.
			get { return GetValue("DuePeriod") == DBNull.Value ? (int?)null : I(); }
			set { V(value); }
		}
		public int? RiskPeriod
		{
			get { return GetValue("RiskPeriod") == DBNull.Value ? (int?)null : I(); }
			set { V(value); }
		}
		public string EmailEdit
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailRollback
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailStepComplete
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailStepCompleted
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailTemplateIdEdit
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailTemplateIdRollback
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailTemplateIdStepComplete
		{
			get { return S(); }
			set { V(value); }
		}
		public string EmailTemplateIdStepCompleted
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_DataMajorItemTpl: a data group of a template.</summary>
	[Serializable]
	public class DataMajorItemTpl : Relation
	{
		public DataMajorItemTpl(DBProvider provider) : base(provider, "AMS_DataMajorItemTpl", "DataMajorItemID") { }
		public static DataMajorItemTpl get_Instance(DBProvider provider, string id) { return (DataMajorItemTpl)RelationFactory.LoadOne(provider, typeof(DataMajorItemTpl), id); }
		public static DataMajorItemTpl get_New(DBProvider provider) { return new DataMajorItemTpl(provider); }
		/// <summary>
		/// Data groups of one template, filtered on TemplateID and sorted by SortOrder.
		/// </summary>
		public static ArrayList get_All_In_Template(DBProvider provider, string templateID) { return RelationFactory.Load(provider, typeof(DataMajorItemTpl), WFMajorItemTpl.Where("TemplateID", templateID), "SortOrder"); }

		/// <summary>Number of the template's data groups filled in at the start of a request (not used by a workflow step).</summary>
		public static int InitialCollectionCount(DBProvider provider, string templateID)
		{
			// In SQL, = 0 does not match NULL, hence the separate IS NULL test. A template whose
			// groups have UsedByWF 0, NULL and 1 gives 2.
			object n = provider.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID AND (UsedByWF = 0 OR UsedByWF IS NULL)",
				provider.CreateParameter("@TemplateID", templateID));
			// A null or DBNull scalar is read as 0 before conversion.
			return n == null || n == DBNull.Value ? 0 : Convert.ToInt32(n);
		}

		/// <summary>Deletes the data group an approval step keeps its status in, with its values and list options.</summary>
		public static bool DeleteSupportingApprovalDataElement(DBProvider provider, string dataMajorItemID)
		{
			// An empty or null ID returns false without touching the database.
			if (string.IsNullOrEmpty(dataMajorItemID)) return false;
			IDataParameter p = provider.CreateParameter("@DataMajorItemID", dataMajorItemID);
			// Deletes run child-first: the list options of the group's values, then the values,
			// then the group, so no option or value row is left pointing at a removed parent.
			// Options link to values rather than to the group, so they are found through a
			// subquery.
			provider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID IN (SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = @DataMajorItemID)", p);
			provider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = @DataMajorItemID", provider.CreateParameter("@DataMajorItemID", dataMajorItemID));
			// Only this last delete decides the result: true when the group row itself was
			// removed, whether or not it had values or options.
			return provider.ExecuteNonQuery(CommandType.Text, "DELETE FROM AMS_DataMajorItemTpl WHERE DataMajorItemID = @DataMajorItemID", provider.CreateParameter("@DataMajorItemID", dataMajorItemID)) > 0;
		}

		/// <summary>
		/// Uses only Provider from this object; the templateID argument, not this group's
		/// TemplateID, decides whose maximum is read.
		/// </summary>
		public int NextSortValue(string templateID) { return WFMajorItemTpl.NextSort(Provider, "AMS_DataMajorItemTpl", "TemplateID", templateID); }

		/// <summary>Inserts the data group and counts it in its template.</summary>
		public bool InsertMajorItem()
		{
			// After a successful insert, AMS_Templates.DataMajorCnt for this group's TemplateID is
			// recomputed from AMS_DataMajorItemTpl.
			if (!Insert()) return false;
			WFMajorItemTpl.Recount(Provider, "AMS_Templates", "DataMajorCnt", "TemplateID", "AMS_DataMajorItemTpl", TemplateID);
			return true;
		}

		public string DataMajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMajorItemName
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMajorItemSampleFileURL
		{
			get { return S(); }
			set { V(value); }
		}
		public int DataMajorItemType
		{
			get { return I(); }
			set { V(value); }
		}
		public int DataMinorCnt
		{
			get { return I(); }
			set { V(value); }
		}
		public int SortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public int ConditionStatus
		{
			get { return I(); }
			set { V(value); }
		}
		public string ConditionItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string SelectionValue
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// A value of 0 or NULL makes the group count in InitialCollectionCount.
		/// </summary>
		public int UsedByWF
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_DataMinorItemTpl: a data value (field) of a data group.</summary>
	[Serializable]
	public class DataMinorItemTpl : Relation
	{
		public DataMinorItemTpl(DBProvider provider) : base(provider, "AMS_DataMinorItemTpl", "DataMinorItemID") { }
		public static DataMinorItemTpl get_Instance(DBProvider provider, string id) { return (DataMinorItemTpl)RelationFactory.LoadOne(provider, typeof(DataMinorItemTpl), id); }
		public static DataMinorItemTpl get_New(DBProvider provider) { return new DataMinorItemTpl(provider); }
		public static List<DataMinorItemTpl> get_All_In_MajorItem(DBProvider provider, string majorItemID)
		{
			// Load returns an untyped ArrayList; Cast converts each element as the list is built,
			// so an element of another type would throw InvalidCastException here.
			return new List<DataMinorItemTpl>(RelationFactory.Load(provider, typeof(DataMinorItemTpl), WFMajorItemTpl.Where("DataMajorItemID", majorItemID), "SortOrder").Cast<DataMinorItemTpl>());
		}

		public int NextSortValue(string dataMajorItemID) { return WFMajorItemTpl.NextSort(Provider, "AMS_DataMinorItemTpl", "DataMajorItemID", dataMajorItemID); }

		/// <summary>Inserts the data value and counts it in its data group.</summary>
		public bool InsertMinorItem()
		{
			if (!Insert()) return false;
			// Refreshes the parent group's DataMinorCnt from AMS_DataMinorItemTpl once the insert
			// has succeeded.
			WFMajorItemTpl.Recount(Provider, "AMS_DataMajorItemTpl", "DataMinorCnt", "DataMajorItemID", "AMS_DataMinorItemTpl", DataMajorItemID);
			return true;
		}

		/// <summary>
		/// Doubles each single quote, the escaping a single-quoted SQL literal uses: O'Brien
		/// becomes O''Brien; a null description gives an empty string.
		/// </summary>
		public string DataMinorItemDescEscaped { get { return (DataMinorItemDesc ?? string.Empty).Replace("'", "''"); } }

		public string DataMajorItemNameEscaped
		{
			get
			{
				// Loads the parent group on every read and escapes its name the same way; a
				// missing ID, a null load or a null name each give an empty string.
				DataMajorItemTpl major = string.IsNullOrEmpty(DataMajorItemID) ? null : DataMajorItemTpl.get_Instance(Provider, DataMajorItemID);
				return major == null ? string.Empty : (major.DataMajorItemName ?? string.Empty).Replace("'", "''");
			}
		}

		public string DataMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemDesc
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemExtDesc
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemInternalDesc
		{
			get { return S(); }
			set { V(value); }
		}
		public int DataType
		{
			get { return I(); }
			set { V(value); }
		}
		public int Required
		{
			get { return I(); }
			set { V(value); }
		}
		public int SortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public int IsCondition
		{
			get { return I(); }
			set { V(value); }
		}
		public int ConditionStatus
		{
			get { return I(); }
			set { V(value); }
		}
		public string ConditionItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string SelectionValue
		{
			get { return S(); }
			set { V(value); }
		}
		public int Validate
		{
			get { return I(); }
			set { V(value); }
		}
		public string Validation
		{
			get { return S(); }
			set { V(value); }
		}
		public string ValidationExpression
		{
			get { return S(); }
			set { V(value); }
		}
		public string InputFileName
		{
			get { return S(); }
			set { V(value); }
		}
		public string ColumnValueName
		{
			get { return S(); }
			set { V(value); }
		}
		public string HelpText
		{
			get { return S(); }
			set { V(value); }
		}
		public int SupportAutoRollback
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_DataMinorItemTextTpl: an option of a list data value.</summary>
	[Serializable]
	public class DataMinorItemTextTpl : Relation
	{
		/// <summary>
		/// Keyed by MinorItemID, the option's own ID; DataMinorItemID links the option to its data
		/// value, and get_All_In_MinorItem filters on that link.
		/// </summary>
		public DataMinorItemTextTpl(DBProvider provider) : base(provider, "AMS_DataMinorItemTextTpl", "MinorItemID") { }
		public static DataMinorItemTextTpl get_New(DBProvider provider) { return new DataMinorItemTextTpl(provider); }
		public static ArrayList get_All_In_MinorItem(DBProvider dbProvider, string DataMinorItemID) { return RelationFactory.Load(dbProvider, typeof(DataMinorItemTextTpl), WFMajorItemTpl.Where("DataMinorItemID", DataMinorItemID), "SortOrder"); }

		public string MinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string MinorItemText
		{
			get { return S(); }
			set { V(value); }
		}
		public int SortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public string DefaultItem
		{
			get { return S(); }
			set { V(value); }
		}
		public string RollbackWFMinorId
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ValidationExpression: the check a data value's input must pass.</summary>
	[Serializable]
	public class ValidationExpression : Relation
	{
		/// <summary>
		/// Keyed by the string ValidationKey rather than a generated ID.
		/// </summary>
		public ValidationExpression(DBProvider provider) : base(provider, "AMS_ValidationExpression", "ValidationKey") { }
		public static ValidationExpression get_Instance(DBProvider provider, string id) { return (ValidationExpression)RelationFactory.LoadOne(provider, typeof(ValidationExpression), id); }
		public static ValidationExpression get_New(DBProvider provider) { return new ValidationExpression(provider); }

		public string ValidationKey
		{
			get { return S(); }
			set { V(value); }
		}
		public string Expression
		{
			get { return S(); }
			set { V(value); }
		}
		public string Message
		{
			get { return S(); }
			set { V(value); }
		}
		public int ValidationType
		{
			get { return I(); }
			set { V(value); }
		}
		public bool Required
		{
			get { return B(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_Condition: a branch condition on a template item.</summary>
	[Serializable]
	public class Condition : Relation
	{
		public Condition(DBProvider provider) : base(provider, "AMS_Condition", "ConditionID") { }
		public static Condition get_Instance(DBProvider provider, string id) { return (Condition)RelationFactory.LoadOne(provider, typeof(Condition), id); }
		public static Condition get_New(DBProvider provider) { return new Condition(provider); }

		/// <summary>
		/// Matches on three columns at once. Load gets no sort column, so when several rows match,
		/// whichever comes first is returned; when none match, the result is null.
		/// </summary>
		public static Condition get_Instance(DBProvider dbProvider, string TemplateID, string WFMajorItemId, string WFMinorItemID)
		{
			Hashtable filter = new Hashtable();
			filter.Add("TemplateID", TemplateID);
			filter.Add("MajorItemID", WFMajorItemId);
			filter.Add("MinorItemID", WFMinorItemID);
			ArrayList list = RelationFactory.Load(dbProvider, typeof(Condition), filter);
			return list.Count > 0 ? (Condition)list[0] : null;
		}

		public string ConditionID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string MajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string MinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public int MajorSortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public int MinorSortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public string ItemName
		{
			get { return S(); }
			set { V(value); }
		}
		public int DataOrWF
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ContractAutoAssignments: the role a project assigns requests to when a data value is chosen.</summary>
	[Serializable]
	public class ContractAutoAssignments : Relation
	{
		public ContractAutoAssignments(DBProvider provider) : base(provider, "AMS_ContractAutoAssignments", "ContractAutoAssignmentID") { }
		public static ContractAutoAssignments get_New(DBProvider provider) { return new ContractAutoAssignments(provider); }

		public static ArrayList get_By_Contract_And_Template(DBProvider provider, string contractID, string templateID)
		{
			Hashtable filter = new Hashtable();
			// Filter keys use the same trailing-underscore names as the properties below.
			filter.Add("ContractID_", contractID);
			filter.Add("TemplateID_", templateID);
			return RelationFactory.Load(provider, typeof(ContractAutoAssignments), filter);
		}

		public static ContractAutoAssignments get_By_Contract_And_DataMinor(DBProvider provider, string contractID, string templateID, string dataMinorItemID)
		{
			Hashtable filter = new Hashtable();
			filter.Add("ContractID_", contractID);
			filter.Add("TemplateID_", templateID);
			filter.Add("DataMinorItemID_", dataMinorItemID);
			ArrayList list = RelationFactory.Load(provider, typeof(ContractAutoAssignments), filter);
			// First matching assignment or null; when several rows exist for one data value, only
			// one is returned.
			return list.Count > 0 ? (ContractAutoAssignments)list[0] : null;
		}

		public string ContractID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID_
		{
			get { return S(); }
			set { V(value); }
		}
	}
}

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of AMS_Templates: a workflow template (TemplateType 0 workflow, 1 deployment) of a (service) company.</summary>
	[Serializable]
	public class Template : Relation
	{
		public Template(DBProvider provider) : base(provider, "AMS_Templates", "TemplateID") { }
		public static Template get_Instance(DBProvider provider, string id) { return (Template)RelationFactory.LoadOne(provider, typeof(Template), id); }
		/// <summary>
		/// Passes a null filter with TemplateName as the sort; Cast types the ArrayList elements as
		/// Template.
		/// </summary>
		public static List<Template> get_All(DBProvider provider) { return new List<Template>(RelationFactory.Load(provider, typeof(Template), (Hashtable)null, "TemplateName").Cast<Template>()); }
		/// <summary>
		/// Templates whose SCompanyID equals companyID, sorted by name.
		/// </summary>
		public static ArrayList get_All_In_SCompany(DBProvider provider, string companyID) { return RelationFactory.Load(provider, typeof(Template), WFMajorItemTpl.Where("SCompanyID", companyID), "TemplateName"); }
		public static ArrayList get_Selections(DBProvider provider, Hashtable filter) { return RelationFactory.Load(provider, typeof(Template), filter, "TemplateName"); }

		/// <summary>
		/// condition is appended verbatim after the TemplateID test, so it must begin with " AND ";
		/// an empty string counts every request of this object's TemplateID.
		/// CompletedApplicationCount passes StatusSummary = 90, the value
		/// AMS_ENUM.AppStatusSummary.Completed holds.
		/// </summary>
		private int Count(string condition)
		{
			object n = Provider.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM AMS_Application WHERE TemplateID = @TemplateID" + condition,
				Provider.CreateParameter("@TemplateID", TemplateID));
			return n == null || n == DBNull.Value ? 0 : Convert.ToInt32(n);
		}

		/// <summary>Number of requests made from the template.</summary>
		public int ApplicationCount { get { return Count(string.Empty); } }

		/// <summary>Number of the template's requests that are completed.</summary>
		public int CompletedApplicationCount { get { return Count(" AND StatusSummary = 90"); } }

		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateName
		{
			get { return S(); }
			set { V(value); }
		}
		public string SCompanyID
		{
			get { return S(); }
			set { V(value); }
		}
		public int TemplateType
		{
			get { return I(); }
			set { V(value); }
		}
		public int Status
		{
			get { return I(); }
			set { V(value); }
		}
		public bool IsGlobal
		{
			get { return B(); }
			set { V(value); }
		}
		public string OriginalTemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateFilePathURL
		{
			get { return S(); }
			set { V(value); }
		}
		public string UpdatedBy
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>
		/// Refreshed from AMS_DataMajorItemTpl by DataMajorItemTpl.InsertMajorItem through Recount.
		/// </summary>
		public int DataMajorCnt
		{
			get { return I(); }
			set { V(value); }
		}
		public int WFMajorCnt
		{
			get { return I(); }
			set { V(value); }
		}
	}
}
