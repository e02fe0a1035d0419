/*
 * Two row classes for data item tables, each keyed by DataMinorItemID. get_New makes an empty row
 * for the given provider, and get_Instance loads one row by that key through
 * RelationFactory.LoadOne and casts it to the class. LDAPAttributes_DataItem ties a data value to
 * a directory attribute by its numeric AttributeID. ExternalSources_DataItem holds a source id, an
 * SQL query and a PersistedColumn name.
 */
using System;
using System.Collections;
using AdminStudio.Data.RelationalObjects;
using AMSBusinessLayer;

namespace AdminStudio.Data.Model.RelationalObjects
{
	/// <summary>Row of AMS_LDAPAttributes_DataItem: a data value filled from a directory attribute.</summary>
	[Serializable]
	public class LDAPAttributes_DataItem : Relation
	{
		public LDAPAttributes_DataItem(DBProvider provider) : base(provider, "AMS_LDAPAttributes_DataItem", "DataMinorItemID") { }
		public static LDAPAttributes_DataItem get_New(DBProvider provider) { return new LDAPAttributes_DataItem(provider); }
		public static LDAPAttributes_DataItem get_Instance(DBProvider dbProvider, string DataMinorItemID) { return (LDAPAttributes_DataItem)RelationFactory.LoadOne(dbProvider, typeof(LDAPAttributes_DataItem), DataMinorItemID); }

		/// <summary>The directory attribute (AMS_LDAP_Attributes) this data value reads.</summary>
		public DirectoryServiceAttribute SOURCE_ATTRIBUTES
		{
			// AttributeID 0 means no attribute and gives null. Each other read builds a new
			// DirectoryServiceAttribute, so keep the result rather than reading the property
			// repeatedly.
			get { return AttributeID == 0 ? null : new DirectoryServiceAttribute(Provider, AttributeID); }
		}

		public string DataMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public int AttributeID
		{
			get { return I(); }
			set { V(value); }
		}
	}

	/// <summary>Row of AMS_ExternalSources_DataItem: a data value whose choices come from a query on an external database.</summary>
	[Serializable]
	public class ExternalSources_DataItem : Relation
	{
		/// <summary>
		/// Only DataMinorItemID is the key, so a data value has at most one external source row.
		/// </summary>
		public ExternalSources_DataItem(DBProvider provider) : base(provider, "AMS_ExternalSources_DataItem", "DataMinorItemID") { }
		public static ExternalSources_DataItem get_New(DBProvider provider) { return new ExternalSources_DataItem(provider); }
		public static ExternalSources_DataItem get_Instance(DBProvider provider, string dataMinorItemID) { return (ExternalSources_DataItem)RelationFactory.LoadOne(provider, typeof(ExternalSources_DataItem), dataMinorItemID); }

		public string DataMinorItemID
		{
			get { return S(); }
			set { V(value); }
		}
		public string SourceID
		{
			get { return S(); }
			set { V(value); }
		}
		public string SQLQuery
		{
			get { return S(); }
			set { V(value); }
		}
		public string PersistedColumn
		{
			get { return S(); }
			set { V(value); }
		}
	}
}
