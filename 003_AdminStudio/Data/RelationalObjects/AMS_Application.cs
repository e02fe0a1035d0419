/*
 * Maps a request and its items to row classes built on Relation. AMS_Application holds the
 * request's dates, periods, status and current workflow position, and builds a display number from
 * its contract. AMS_ApplicationItem rows make up the request's phases, steps, data groups and
 * values, told apart by MajorMinorType and DataWFType using the AMS_ConstantsDO numbers, and its
 * finders combine those numbers through the private Filter and First helpers.
 * AMS_ApplicationItemCollection turns the untyped lists the finders get back into a typed list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Row of AMS_Application: one request (application) going through its workflow.</summary>
	[Serializable]
	public class AMS_Application : Relation
	{
		/// <summary>Values of the StatusSummary column.</summary>
		public enum StatusSummaryType
		{
			/// <summary>
			/// Values are spaced by ten, with 1010 set apart; StatusSummary stores them as a plain
			/// int, so reading it as this enum needs a cast.
			/// </summary>
			DataEntryPhase = 0,
			WorkPhase = 10,
			AcceptancePhase = 20,
			CloseOutPhase = 30,
			AdminStudioStep = 40,
			Completed = 90,
			MergingWorkflowStep = 1010
		}

		public AMS_Application(DBProvider provider) : base(provider, "AMS_Application", "ApplicationID") { }

		public static AMS_Application get_Instance(DBProvider provider, string id)
		{
			return (AMS_Application)RelationFactory.LoadOne(provider, typeof(AMS_Application), id);
		}

		public static AMS_Application get_New(DBProvider provider) { return new AMS_Application(provider); }

		/// <summary>
		/// The caller's filter goes to RelationFactory.Load unchanged and with no column name after
		/// it, unlike the item finders below.
		/// </summary>
		public static ArrayList get_by_filter(DBProvider provider, Hashtable filter)
		{
			return RelationFactory.Load(provider, typeof(AMS_Application), filter);
		}

		public string ApplicationID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationLName
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationSName
		{
			get { return S(); }
			set { V(value); }
		}
		public string ContractID
		{
			get { return S(); }
			set { V(value); }
		}
		public string CompanyID
		{
			get { return S(); }
			set { V(value); }
		}
		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string UploadBy
		{
			get { return S(); }
			set { V(value); }
		}
		public DateTime UploadDate
		{
			get { return D(); }
			set { V(value); }
		}
		public DateTime ApplicationEndDate
		{
			get { return D(); }
			// DateTime.MinValue is turned into null on write, so callers clear the date by setting
			// MinValue; DueDate and RiskDate do the same, UploadDate does not.
			set { V(value == DateTime.MinValue ? (object)null : value); }
		}
		public DateTime DueDate
		{
			get { return D(); }
			set { V(value == DateTime.MinValue ? (object)null : value); }
		}
		public DateTime RiskDate
		{
			get { return D(); }
			set { V(value == DateTime.MinValue ? (object)null : value); }
		}
		public int ApplicationDuePeriod
		{
			get { return I(); }
			set { V(value); }
		}
		public int ApplicationRiskPeriod
		{
			get { return I(); }
			set { V(value); }
		}
		public int SendEmailsAtAppRisk
		{
			get { return I(); }
			set { V(value); }
		}
		public int IncludeWeekends
		{
			get { return I(); }
			set { V(value); }
		}
		public int WFIterationCount
		{
			get { return I(); }
			set { V(value); }
		}
		public int CompanyAppSeqNo
		{
			get { return I(); }
			set { V(value); }
		}
		public int AppStatusID
		{
			get { return I(); }
			set { V(value); }
		}
		public int StatusSummary
		{
			get { return I(); }
			set { V(value); }
		}
		public string CurrentWFMajorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string CurrentWFMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ASUsername
		{
			get { return S(); }
			set { V(value); }
		}

		/// <summary>The request's number as users see it: the project's request prefix and the company sequence number.</summary>
		public string RequestNumber
		{
			get
			{
				// A missing ContractID skips the lookup; each read of RequestNumber loads the
				// contract again.
				Contract contract = string.IsNullOrEmpty(ContractID) ? null : Contract.get_Instance(Provider, ContractID);
				string prefix = contract == null ? null : contract.RequestPrefix;
				// A contract with prefix "REQ" and sequence number 42 gives "REQ 42"; with no
				// contract or an empty prefix the result is just "42".
				return (string.IsNullOrEmpty(prefix) ? "" : prefix + " ") + CompanyAppSeqNo;
			}
		}
	}

	/// <summary>The items (phases, steps, data groups, data values) of a request.</summary>
	[Serializable]
	public class AMS_ApplicationItemCollection : List<AMS_ApplicationItem>
	{
		public AMS_ApplicationItemCollection() { }
		/// <summary>
		/// The foreach casts each element to AMS_ApplicationItem, so an element of any other type
		/// throws InvalidCastException and a null list throws NullReferenceException.
		/// </summary>
		public AMS_ApplicationItemCollection(IEnumerable list) { foreach (AMS_ApplicationItem i in list) Add(i); }

		public static implicit operator AMS_ApplicationItem[](AMS_ApplicationItemCollection items)
		{
			// A null collection converts to a null array; otherwise ToArray makes a new array, so
			// later changes to the array do not reach the collection.
			return items == null ? null : items.ToArray();
		}
	}

	/// <summary>Row of AMS_ApplicationItem: one phase/step (DataWFType 2) or data group/value (DataWFType 1) of a request;
	/// MajorMinorType 1 is a major item (phase, data group), 2 a minor one (step, data value).</summary>
	[Serializable]
	public class AMS_ApplicationItem : Relation
	{
		public AMS_ApplicationItem(DBProvider provider) : base(provider, "AMS_ApplicationItem", "ApplicationItemID") { }

		public static AMS_ApplicationItem get_Instance(DBProvider provider, string id)
		{
			return (AMS_ApplicationItem)RelationFactory.LoadOne(provider, typeof(AMS_ApplicationItem), id);
		}

		public static AMS_ApplicationItem Instance(DBProvider provider, string id) { return get_Instance(provider, id); }

		public static AMS_ApplicationItem get_New(DBProvider provider) { return new AMS_ApplicationItem(provider); }

		public static ArrayList get_All_By_Filter(DBProvider provider, Hashtable filter)
		{
			// The filter is passed through as given, with SortOrder named after it, as the other
			// finders in this class do.
			return RelationFactory.Load(provider, typeof(AMS_ApplicationItem), filter, "SortOrder");
		}

		public static AMS_ApplicationItemCollection get_All_For_Application(DBProvider provider, string applicationID)
		{
			// Null and zeros make Filter add only ApplicationID, so this returns every item of the
			// request, major and minor, of both kinds.
			return new AMS_ApplicationItemCollection(RelationFactory.Load(provider, typeof(AMS_ApplicationItem), Filter(applicationID, null, 0, 0), "SortOrder"));
		}

		public static AMS_ApplicationItemCollection get_All_Minor_For_MajorApplication_Sorted(DBProvider provider, string applicationID, string majorApplicationItemID)
		{
			// Only MajorMinorType is fixed to minor and DataWFType stays open, so both steps and
			// data values under the parent come back; the parent is matched through ParentID.
			Hashtable filter = Filter(applicationID, null, AMS_ConstantsDO.MINORITEM, 0);
			filter.Add("ParentID", majorApplicationItemID);
			return new AMS_ApplicationItemCollection(RelationFactory.Load(provider, typeof(AMS_ApplicationItem), filter, "SortOrder"));
		}

		public static AMS_ApplicationItem get_WFMajor_For_Application_Sorted(DBProvider provider, string applicationID, string wfMajorItemID)
		{
			// For applicationID "A1" and wfMajorItemID "M7" the filter is ApplicationID A1, ItemID
			// M7, MajorMinorType 1, DataWFType 2; ItemID thus holds the template item's ID, not
			// the row's own ApplicationItemID.
			return First(provider, Filter(applicationID, wfMajorItemID, AMS_ConstantsDO.MAJORITEM, AMS_ConstantsDO.TYPE_DATAWF));
		}

		public static AMS_ApplicationItem get_WFMinor_For_Application(DBProvider provider, string applicationID, string wfMinorItemID)
		{
			return First(provider, Filter(applicationID, wfMinorItemID, AMS_ConstantsDO.MINORITEM, AMS_ConstantsDO.TYPE_DATAWF));
		}

		public static AMS_ApplicationItem WFMinor_For_Application(DBProvider provider, string applicationID, string wfMinorItemID)
		{
			return get_WFMinor_For_Application(provider, applicationID, wfMinorItemID);
		}

		public static AMS_ApplicationItem get_DataMinor_For_Application(DBProvider provider, string applicationID, string dataMinorItemID)
		{
			// Same as get_WFMinor_For_Application except DataWFType is TYPE_NONDATAWF (1), so it
			// finds a data value rather than a step.
			return First(provider, Filter(applicationID, dataMinorItemID, AMS_ConstantsDO.MINORITEM, AMS_ConstantsDO.TYPE_NONDATAWF));
		}

		private static Hashtable Filter(string applicationID, string itemID, int majorMinorType, int dataWFType)
		{
			Hashtable filter = new Hashtable();
			filter.Add("ApplicationID", applicationID);
			// A null itemID or a zero type leaves that column out of the filter, so 0 means any
			// type here and no filter can ask for a stored 0.
			if (itemID != null) filter.Add("ItemID", itemID);
			if (majorMinorType != 0) filter.Add("MajorMinorType", majorMinorType);
			if (dataWFType != 0) filter.Add("DataWFType", dataWFType);
			return filter;
		}

		private static AMS_ApplicationItem First(DBProvider provider, Hashtable filter)
		{
			// The first row of the list Load returns for the filter, or null when none match.
			ArrayList list = RelationFactory.Load(provider, typeof(AMS_ApplicationItem), filter, "SortOrder");
			return list.Count > 0 ? (AMS_ApplicationItem)list[0] : null;
		}

		public string ApplicationItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ApplicationID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ParentID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ItemID
		{
			get { return S(); }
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
		public string DataText
		{
			get { return S(); }
			set { V(value); }
		}
		public int SortOrder
		{
			get { return I(); }
			set { V(value); }
		}
		public int SubmitBool
		{
			get { return I(); }
			set { V(value); }
		}
		public int AcceptBool
		{
			get { return I(); }
			set { V(value); }
		}
		public int ASProjectID
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Values of AMS_ApplicationItem.MajorMinorType and DataWFType (and of the template items' notifications).</summary>
	public static class AMS_ConstantsDO
	{
		/// <summary>
		/// MAJORITEM and TYPE_NONDATAWF are both 1 and MINORITEM and TYPE_DATAWF both 2, so each
		/// must go to the parameter for its own column; Filter treats 0 as no condition.
		/// </summary>
		public const int MAJORITEM = 1;
		public const int MINORITEM = 2;
		public const int TYPE_NONDATAWF = 1;
		public const int TYPE_DATAWF = 2;
	}
}
