/*
 * Maps template-level settings and the external web service tables to row classes built on
 * Relation. TemplateRole and TemplateEmail hold permissions and notification bits for a role or a
 * person, per template item or per whole template, found by filters on template, item and role or
 * person columns, with single-row finders taking the first match or null.
 * ExternalWebServiceSources describes a service, ExternalWebService_DataItem ties a data value (by
 * DataMinorItemID_) to a service and web method, and ExternalWebServiceParameters lists that
 * method's parameters by data item ID. A data item reaches its service row through SOURCE_DATA.
 */
using System;
using System.Collections;
using AdminStudio.Data.RelationalObjects;

namespace AdminStudio.Data.Model.RelationalObjects
{
	/// <summary>Row of AMS_TemplateRole: a role's permission ('W' write, 'R' read, 'N' none) and notifications
	/// (EventType) on a template item, or a person's notifications on it.</summary>
	[Serializable]
	public class TemplateRole : Relation
	{
		public TemplateRole(DBProvider provider) : base(provider, "AMS_TemplateRole", "TemplateRoleID") { }
		public static TemplateRole get_New(DBProvider provider) { return new TemplateRole(provider); }

		/// <summary>
		/// Shared by the role and person lookups: matches TemplateID and ItemID plus one more
		/// column, and returns the first row RelationFactory.Load gives, or null.
		/// </summary>
		private static TemplateRole First(DBProvider provider, string templateID, string itemID, string column, string value)
		{
			Hashtable filter = new Hashtable();
			filter.Add("TemplateID", templateID);
			filter.Add("ItemID", itemID);
			filter.Add(column, value);
			ArrayList list = RelationFactory.Load(provider, typeof(TemplateRole), filter);
			return list.Count > 0 ? (TemplateRole)list[0] : null;
		}

		/// <summary>
		/// The argument order here is itemID, roleID, templateID, unlike GetItemPermission's
		/// templateID, itemID, roleID; a swap still compiles because all three are strings.
		/// </summary>
		public static TemplateRole get_Instance_By_ItemID(DBProvider provider, string itemID, string roleID, string templateID)
		{
			return First(provider, templateID, itemID, "RoleID", roleID);
		}

		public static TemplateRole get_Instance_By_PersonID(DBProvider provider, string itemID, string personID, string templateID)
		{
			return First(provider, templateID, itemID, "PersonID_", personID);
		}

		/// <summary>
		/// Same lookup as get_Instance_By_PersonID under a second name.
		/// </summary>
		public static TemplateRole get_Instance_By_ItemID_TempID_PersonID(DBProvider provider, string itemID, string personID, string templateID)
		{
			return get_Instance_By_PersonID(provider, itemID, personID, templateID);
		}

		/// <summary>The role's permission letter on the item, or ' ' when none is set.</summary>
		public static char GetItemPermission(DBProvider provider, string templateID, string itemID, string roleID)
		{
			TemplateRole tr = get_Instance_By_ItemID(provider, itemID, roleID, templateID);
			// The letter is upper-cased here, so a row holding 'w' gives 'W'; no row, or a row
			// without a letter, gives ' ', which ToUpperInvariant leaves as it is.
			return tr == null ? ' ' : char.ToUpperInvariant(tr.Permission);
		}

		/// <summary>The role's notification bits on the item (0 when none).</summary>
		public static int GetItemNotification(DBProvider provider, string templateID, string itemID, string roleID)
		{
			TemplateRole tr = get_Instance_By_ItemID(provider, itemID, roleID, templateID);
			// A missing row and a row whose EventType is 0 both give 0, so callers cannot tell
			// them apart from this result.
			return tr == null ? 0 : tr.EventType;
		}

		public string TemplateID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string RoleID
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersonID_
		{
			get { return S(); }
			set { V(value); }
		}
		/// <summary>The permission letter, ' ' when none is set.</summary>
		public char Permission
		{
			// Only the first character of the stored text is used, and its case is kept, so "rw"
			// reads as 'r'.
			get { string p = S(); return string.IsNullOrEmpty(p) ? ' ' : p[0]; }
			// Both ' ' and '\0' clear the value by passing null, so setting either and reading
			// back gives ' '; any other char is passed as a one-letter string, for example 'R' as
			// "R".
			set { V(value == ' ' || value == '\0' ? null : value.ToString()); }
		}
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

	/// <summary>Row of AMS_TemplateEmails: a role's or person's notifications on a whole template.</summary>
	[Serializable]
	public class TemplateEmail : Relation
	{
		public TemplateEmail(DBProvider provider) : base(provider, "AMS_TemplateEmails", "TemplateEmailID") { }
		public static TemplateEmail get_New(DBProvider provider) { return new TemplateEmail(provider); }

		/// <summary>
		/// The template column here is TemplateID_, with a trailing underscore, unlike
		/// TemplateRole's TemplateID; the second column is RoleID_ or PersonID_ as the caller names
		/// it.
		/// </summary>
		private static ArrayList Find(DBProvider provider, string column, string value, string templateID)
		{
			Hashtable filter = new Hashtable();
			filter.Add("TemplateID_", templateID);
			filter.Add(column, value);
			return RelationFactory.Load(provider, typeof(TemplateEmail), filter);
		}

		public static TemplateEmail get_Instance_By_RoleID(DBProvider provider, string roleID, string templateID)
		{
			ArrayList list = Find(provider, "RoleID_", roleID, templateID);
			// Null when the role has no notification row for the template; otherwise the first row
			// found.
			return list.Count > 0 ? (TemplateEmail)list[0] : null;
		}

		public static TemplateEmail get_Instance_By_TemplateID_RoleID(DBProvider provider, string roleID, string templateID)
		{
			return get_Instance_By_RoleID(provider, roleID, templateID);
		}

		public static TemplateEmail get_Instance_By_PersonID(DBProvider provider, string personID, string templateID)
		{
			ArrayList list = Find(provider, "PersonID_", personID, templateID);
			return list.Count > 0 ? (TemplateEmail)list[0] : null;
		}

		/// <summary>
		/// Unlike get_Instance_By_PersonID, returns every row for the person in the template, not
		/// only the first.
		/// </summary>
		public static ArrayList get_ListOfInstance_By_PersonID(DBProvider provider, string personID, string templateID)
		{
			return Find(provider, "PersonID_", personID, templateID);
		}

		public string TemplateID_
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
		public int EventType
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ExternalWebService: a web service data values can be read from.</summary>
	[Serializable]
	public class ExternalWebServiceSources : Relation
	{
		public ExternalWebServiceSources(DBProvider provider) : base(provider, "AMS_ExternalWebService", "ID", true) { }
		public static ExternalWebServiceSources get_Instance(DBProvider provider, string id) { return (ExternalWebServiceSources)RelationFactory.LoadOne(provider, typeof(ExternalWebServiceSources), id); }
		public static ExternalWebServiceSources Instance(DBProvider provider, string id) { return get_Instance(provider, id); }
		public static ExternalWebServiceSources New(DBProvider provider) { return new ExternalWebServiceSources(provider); }
		/// <summary>
		/// The (Hashtable)null cast selects the Load overload that takes a filter, since a bare
		/// null could also match the overload taking a column name and a value string, as used by
		/// get_Instance_By_MinorID.
		/// </summary>
		public static ArrayList get_All(DBProvider provider) { return RelationFactory.Load(provider, typeof(ExternalWebServiceSources), (Hashtable)null, "ExternalWebServiceName"); }

		public string ID
		{
			get { return S(); }
			set { V(value); }
		}
		public string ExternalWebServiceName
		{
			get { return S(); }
			set { V(value); }
		}
		public string URL
		{
			get { return S(); }
			set { V(value); }
		}
		public string UserName
		{
			get { return S(); }
			set { V(value); }
		}
		public string Password
		{
			get { return S(); }
			set { V(value); }
		}
		public string Domain
		{
			get { return S(); }
			set { V(value); }
		}
		public int AuthenticationType
		{
			get { return I(); }
			set { V(value); }
		}

		/// <summary>Saves the row: a new one (no ID yet) is inserted (ExternalWebService.Save updates new and loaded rows alike).</summary>
		public override bool Update() { return ID == null ? Insert() : base.Update(); }
	}

	/// <summary>Row of AMS_ExternalWebService_DataItem: a data value whose choices come from a web method.</summary>
	[Serializable]
	public class ExternalWebService_DataItem : Relation
	{
		public ExternalWebService_DataItem(DBProvider provider) : base(provider, "AMS_ExternalWebService_DataItem", "ID", true) { }
		public static ExternalWebService_DataItem get_New(DBProvider provider) { return new ExternalWebService_DataItem(provider); }

		public static ExternalWebService_DataItem get_Instance_By_MinorID(DBProvider provider, string dataMinorItemID)
		{
			// Null when no web service is tied to the data value; otherwise the first row found.
			ArrayList list = RelationFactory.Load(provider, typeof(ExternalWebService_DataItem), "DataMinorItemID_", dataMinorItemID);
			return list.Count > 0 ? (ExternalWebService_DataItem)list[0] : null;
		}

		/// <summary>The web service this data value reads from.</summary>
		public ExternalWebServiceSources SOURCE_DATA
		{
			// A null or empty ExternalWebServiceID_ gives null without a lookup; otherwise each
			// read calls get_Instance again.
			get { return string.IsNullOrEmpty(ExternalWebServiceID_) ? null : ExternalWebServiceSources.get_Instance(Provider, ExternalWebServiceID_); }
		}

		public string ID
		{
			get { return S(); }
			set { V(value); }
		}
		public string DataMinorItemID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string ExternalWebServiceID_
		{
			get { return S(); }
			set { V(value); }
		}
		public string WebMethod
		{
			get { return S(); }
			set { V(value); }
		}
		public string UIType
		{
			get { return S(); }
			set { V(value); }
		}
		public string DetailsURL
		{
			get { return S(); }
			set { V(value); }
		}
		public string SearchParameterName
		{
			get { return S(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ExternalWebService_DataItem_Parameters: a parameter passed to the web method.</summary>
	[Serializable]
	public class ExternalWebServiceParameters : Relation
	{
		public ExternalWebServiceParameters(DBProvider provider) : base(provider, "AMS_ExternalWebService_DataItem_Parameters", "ID", true) { }
		public static ExternalWebServiceParameters get_New(DBProvider provider) { return new ExternalWebServiceParameters(provider); }

		public static ArrayList get_Instances_By_WebService_Data_Item(DBProvider provider, string dataItemID)
		{
			// Filters on the data item through WFMajorItemTpl.Where and passes the column name
			// ParameterIndex along with it to Load.
			return RelationFactory.Load(provider, typeof(ExternalWebServiceParameters), WFMajorItemTpl.Where("ExternalWebService_DataItem_ID_", dataItemID), "ParameterIndex");
		}

		public string ExternalWebService_DataItem_ID_
		{
			get { return S(); }
			set { V(value); }
		}
		public int ParameterIndex
		{
			get { return I(); }
			set { V(value); }
		}
		public string ParameterName
		{
			get { return S(); }
			set { V(value); }
		}
		public string ParameterType
		{
			get { return S(); }
			set { V(value); }
		}
		public string ParameterValue
		{
			get { return S(); }
			set { V(value); }
		}
	}
}
