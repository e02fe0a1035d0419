/*
 * Copies a template and rewires the copied records so they point at the copy's own items instead
 * of the source's. Items in the two templates are paired by SortOrder within the same parent.
 * IDRelation collects source IDs, fills in their sort orders, then looks up the copy's IDs at
 * those sort orders. The Update* methods then issue UPDATE statements that swap each old ID for
 * its new one. SetCopiedPermission builds the same old-to-new pairing in memory from DataSets and
 * duplicates each contract's item-role rows onto the copied items.
 */
using System;
using System.Data;

namespace AMSWebApplication
{
	/// <summary>
	/// One old-to-new ID pair; SetCopiedPermission puts the source item ID in strKey and the copied
	/// item ID in strValue.
	/// </summary>
	public class IDPair
	{
		public string strKey;
		public string strValue;
		
		public IDPair(string strK, string strV)
		{
			strKey = strK;
			strValue = strV;
		}
	}

	/// <summary>
	/// Fixed-capacity table held in parallel arrays, where index i in all four arrays describes one
	/// entry. Capacity is set once and never grows. Every Add method returns false on success and
	/// true on failure: either the table is full or no entry matched.
	/// </summary>
	public class IDRelation
	{
		/// <summary>
		/// Source-template IDs; only slots below nIDCount are filled.
		/// </summary>
		public string[] strOldID;
		/// <summary>
		/// Sort orders start at 0 from array initialisation until an AddOldID overload or
		/// AddSortOrder sets them.
		/// </summary>
		public int[] nSortOrder;
		/// <summary>
		/// Stays null for any entry that no AddNewID call reaches.
		/// </summary>
		public string[] strNewID;
		/// <summary>
		/// Secondary key, such as a parent or related item ID, used to tell apart entries that
		/// share an old ID.
		/// </summary>
		public string[] strMatchID;
		/// <summary>
		/// Number of filled slots; callers loop from 0 to nIDCount - 1 and read the arrays
		/// directly.
		/// </summary>
		public int nIDCount;
		private int nMax;

		public IDRelation(int nSize)
		{
			strOldID = new string[nSize];
			nSortOrder = new int[nSize];
			strNewID = new string[nSize];
			strMatchID = new string[nSize];
			nMax = nSize;
			nIDCount = 0;
		}

		/// <summary>
		/// Adds only unseen IDs, compared case-insensitively. A duplicate returns false and keeps
		/// the first sort order. For example, after adding ("a1", 2), adding ("A1", 5) leaves one
		/// entry with sort 2. Returns true only when the ID is new and the table is full.
		/// </summary>
		public bool AddOldID(string strOld, int nSort)
		{
			bool bReturn = false;
			int  i;
			bool bFind  = false;

			for(i=0; i<nIDCount; i++)
			{
				if (strOldID[i].ToUpper()==strOld.ToUpper())
				{
					bFind = true;
					break;
				}
			}

			if (!bFind)
			{
				if (nIDCount<nMax)
				{
					strOldID[nIDCount] = strOld;
					nSortOrder[nIDCount] = nSort;
					nIDCount++;
				}
				else
				{
					bReturn = true;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// No duplicate check, so the same old ID can appear several times with different match
		/// IDs; its sort order stays 0.
		/// </summary>
		public bool AddOldID(string strOld, string strMatch)
		{
			bool bReturn = false;

			if (nIDCount<nMax)
			{
				strOldID[nIDCount] = strOld;
				strMatchID[nIDCount] = strMatch;
				nIDCount++;
			}
			else
			{
				bReturn = true;
			}

			return bReturn;
		}

		/// <summary>
		/// Same as the two-string overload but records the sort order as well; there is still no
		/// duplicate check.
		/// </summary>
		public bool AddOldID(string strOld, string strMatch, int nSort)
		{
			bool bReturn = false;

			if (nIDCount<nMax)
			{
				strOldID[nIDCount] = strOld;
				strMatchID[nIDCount] = strMatch;
				nSortOrder[nIDCount] = nSort;
				nIDCount++;
			}
			else
			{
				bReturn = true;
			}
			
			return bReturn;
		}

		/// <summary>
		/// Sets the sort order of the first entry whose old ID matches case-insensitively; later
		/// entries with the same ID are not touched.
		/// </summary>
		public bool AddSortOrder(string strOld, int nSort)
		{
			bool bReturn = true;
			int  i;
			
			for(i=0; i<nIDCount; i++)
			{
				if (strOldID[i].ToUpper()==strOld.ToUpper())
				{
					nSortOrder[i] = nSort;
					bReturn = false;
					break;
				}
			}
			
			return bReturn;
		}

		/// <summary>
		/// Matches on both old ID and match ID, so each (minor, major) entry can receive its own
		/// sort order.
		/// </summary>
		public bool AddSortOrder(string strOld, string strMatch, int nSort)
		{
			bool bReturn = true;
			int  i;
			
			for(i=0; i<nIDCount; i++)
			{
				if (strOldID[i].ToUpper()==strOld.ToUpper() && strMatchID[i].ToUpper()==strMatch.ToUpper())
				{
					nSortOrder[i] = nSort;
					bReturn = false;
					break;
				}
			}
			
			return bReturn;
		}

		/// <summary>
		/// Assigns the new ID to the first entry with this sort order only. If two entries share
		/// sort 0, the second keeps a null new ID.
		/// </summary>
		public bool AddNewID(string strNew, int nSort)
		{
			bool bReturn = true;
			int  i;
			
			for(i=0; i<nIDCount; i++)
			{
				if (nSortOrder[i]==nSort)
				{
					strNewID[i] = strNew;
					bReturn = false;
					break;
				}
			}
			
			return bReturn;
		}

		/// <summary>
		/// First entry with this match ID wins; later entries with the same match ID are not
		/// updated.
		/// </summary>
		public bool AddNewID(string strNew, string strMatch)
		{
			bool bReturn = true;
			int  i;
			
			for(i=0; i<nIDCount; i++)
			{
				if (strMatchID[i].ToUpper()==strMatch.ToUpper())
				{
					strNewID[i] = strNew;
					bReturn = false;
					break;
				}
			}
			
			return bReturn;
		}

		/// <summary>
		/// Requires both match ID and sort order to agree. This lets minors under different majors
		/// share a sort order.
		/// </summary>
		public bool AddNewID(string strNew, string strMatch, int nSort)
		{
			bool bReturn = true;
			int  i;
			
			for(i=0; i<nIDCount; i++)
			{
				if (strMatchID[i].ToUpper()==strMatch.ToUpper() && nSortOrder[i]==nSort)
				{
					strNewID[i] = strNew;
					bReturn = false;
					break;
				}
			}
			
			return bReturn;
		}

		/// <summary>
		/// Returns the zero-GUID text when no old ID matches. A matched entry that never got a new
		/// ID returns null.
		/// </summary>
		public string GetNewID(string strOldID, AdminStudio.Data.DBProvider dbProvider)
		{
			string strZeroID = System.Convert.ToString(dbProvider.GetZeroGuid());
			for(int i=0; i<nIDCount; i++)
			{
				if (this.strOldID[i].ToUpper()==strOldID.ToUpper())
				{
					strZeroID = strNewID[i];
					break;
				}
			}

			return strZeroID;
		}
	}

	/// <summary>
	/// Static helpers that copy a template and repair the cross-references inside the copy.
	/// </summary>
	public class AMS_TEMPLATE
	{
		/// <summary>
		/// Linear, case-insensitive search by key; returns the first match's value, or "" when
		/// nothing matches.
		/// </summary>
		private static string GetCopiedID(System.Collections.ArrayList listIDs, string strKey)
		{
			foreach(object objID in listIDs)
			{
				IDPair idPair = objID as IDPair;
				if (idPair.strKey.ToUpper() == strKey.ToUpper())
					return idPair.strValue;
			}
			return "";
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a '...' SQL literal. A null passes
		/// through, and string concatenation then puts nothing between the quotes.
		/// </summary>
		private static string EscapeSQL(string strValue)
		{
			return strValue == null ? strValue : strValue.Replace("'", "''");
		}

		/// <summary>
		/// Stamps the template with the current universal time and the person who changed it.
		/// </summary>
		public static void ResetTemplateUpdateTime(string strTemplateID, AdminStudio.Data.DBProvider dbProvider, string PersonId)
		{
			string strSQL = "UPDATE AMS_Templates SET LastUpdate = '"+AdminStudio.Data.DateTimeHelper.GetUniversalDateTime()+"', UpdatedBy = '"+EscapeSQL(PersonId)+"' WHERE TemplateID = '"+EscapeSQL(strTemplateID)+"'";
			dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
		}

		/// <summary>
		/// Returns the copied template's ID on success and the zero-GUID text when the copy reports
		/// failure. If an exception is raised, it returns whatever strNewTemplateID held at that
		/// point, which is null when the exception comes before the copy finishes.
		/// </summary>
		public static string CopyTemplate(string strOldTemplateID, string strNewName, AdminStudio.Data.DBProvider dbProvider, string PersonId)
		{
			string strNewTemplateID=null;
			System.Data.IDataReader reader = null;
			string strCompanyID = "";
			AdminStudio.Data.DBConnection connection = null;
			System.Data.IDbTransaction enumTran = null;
			string strPersonId = PersonId;

			try
			{
				connection = dbProvider.GetConnection();
				if (connection.State != System.Data.ConnectionState.Open) 
				{
					connection.Open();
				}
				// The transaction is committed or rolled back solely according to the
				// CopyTemplateToCurrentDatabase result.
				enumTran = connection.BeginTransaction();
			
				// Finds the caller's company. If no person row exists, strCompanyID stays "" and
				// is passed on as is.
				string strSQL = "SELECT CompanyID FROM AMS_Person WHERE PersonID='"+EscapeSQL(strPersonId)+"'";
				reader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
                                  
				try
				{
					if (reader.Read())
					{
						strCompanyID = System.Convert.ToString(reader[reader.GetOrdinal("CompanyID")]);
					}
				}
				finally
				{
					// Closed in finally so the connection is free for the copy step even if
					// reading throws.
					if (reader != null) reader.Close();
				}
			
				// The copier gets a separate provider built from the same trace object; the new
				// name has its quotes doubled before it is handed over.
				AdminStudio.Global.CopyTemplateEx objCopy = new AdminStudio.Global.CopyTemplateEx(AdminStudio.Data.DbProviderFactory.Create(dbProvider.GetTraceObject()), strOldTemplateID, strNewName.Replace("'","''"));
				if (!objCopy.CopyTemplateToCurrentDatabase(strPersonId, strCompanyID, false, false))
				{
					strNewTemplateID = ((dbProvider.GetZeroGuid())).ToString();
					enumTran.Rollback();
				}
				else
				{
					strNewTemplateID = objCopy.CopiedTemplateID;
					enumTran.Commit();
				}
			}
			catch(System.Exception exc)
			{
				// The exception is not rethrown; callers see only the returned value.
				string strMessage = exc.Message;
				if (enumTran != null) enumTran.Rollback();
			}
			finally
			{
				// Runs on every path, including after Commit or Rollback.
				if (connection != null) connection.Close();
			}

			return strNewTemplateID;
		}

		/// <summary>
		/// Rewrites ConditionItemID references inside the copied template from old condition IDs to
		/// new ones. Old and new conditions are paired by their shared MinorItemID. The lookup
		/// searches the copy for the source's MinorItemID, so it only finds pairs while the copied
		/// AMS_Condition rows still hold the old minor IDs, which means before UpdateCondition
		/// rewrites them.
		/// </summary>
		protected static bool UpdateConditionUsage(string strOldTempID, string strNewTempID, AdminStudio.Data.DBProvider dbProvider)
		{
			System.Data.IDataReader objOldReader = null;
			string strOldID;
			string strMatchID;

			// Holds 512 entries; rows past that are dropped because the AddOldID result is
			// ignored.
			IDRelation idMinorList = new IDRelation(512);

			string  strSQL;

			strSQL =   "SELECT *"
					 + " FROM AMS_Condition"
					 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "'";
			objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

			while(objOldReader.Read())
			{
				strOldID   = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("ConditionID")]);
				strMatchID = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("MinorItemID")]);
				// Entry layout: old ID = ConditionID, match ID = MinorItemID.
				idMinorList.AddOldID(strOldID, strMatchID);
			}
			objOldReader.Close();

			int i;
			System.Data.IDataReader objNewReader = null;
			string	strNewID;
			// For each old condition, the first copied condition with the same MinorItemID
			// supplies the new ConditionID.
			for(i=0; i<idMinorList.nIDCount; i++)
			{
				strMatchID = idMinorList.strMatchID[i];
				strSQL =   "SELECT *"
						 + " FROM AMS_Condition"
						 + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						 + " AND MinorItemID = '" + EscapeSQL(strMatchID) + "'";
				objNewReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				if (objNewReader.Read())
				{
					strNewID   = System.Convert.ToString(objNewReader[objNewReader.GetOrdinal("ConditionID")]);
					idMinorList.AddNewID(strNewID, strMatchID);
				}
				objNewReader.Close();
			}

			int j;
			// Entries with no counterpart still run these updates, with a null new ID.
			for(j=0; j<idMinorList.nIDCount; j++)
			{
				strOldID   = idMinorList.strOldID[j];
				strNewID   = idMinorList.strNewID[j];

				// Updating DataMajor -  ConditionItemID
				strSQL = "UPDATE AMS_DataMajorItemTpl"
						   + " Set ConditionItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						   + " AND ConditionItemID = '" + EscapeSQL(strOldID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

				// Updating DataMinor -  ConditionItemID
				strSQL = "UPDATE AMS_DataMinorItemTpl"
						   + " Set ConditionItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE ConditionItemID = '" + EscapeSQL(strOldID) + "'"
						   + " AND DataMajorItemID IN"
						   + " (SELECT DataMajorItemID"
						   + " FROM AMS_DataMajorItemTpl"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "')";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

				// Updating WorkFlowMinor -  ConditionItemID
				strSQL = "UPDATE AMS_WFMinorItemTpl"
						   + " Set ConditionItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE ConditionItemID = '" + EscapeSQL(strOldID) + "'"
						   + " AND WFMajorItemID IN"
						   + " (SELECT WFMajorItemID"
						   + " FROM AMS_WFMajorItemTpl"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "')";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			}

			return true;
		}

		/// <summary>
		/// Rewrites MajorItemID and MinorItemID in the copied AMS_Condition rows, which still carry
		/// the source template's item IDs. A data major is paired with the copy's major at the same
		/// SortOrder. A data minor is paired with the minor at the same SortOrder under the
		/// already-mapped new major.
		/// </summary>
		protected static bool UpdateCondition(string strOldTempID, string strNewTempID, AdminStudio.Data.DBProvider dbProvider)
		{
			System.Data.IDataReader objOldReader = null;
			int nOldSortID;
			string strOldID;
			string strMatchID;

			// Each table holds 256 entries; overflow is dropped silently because the return values
			// are ignored.
			IDRelation idMList = new IDRelation(256);
			IDRelation idMinorList = new IDRelation(256);

			string  strSQL;

			strSQL =   "SELECT *"
					 + " FROM AMS_Condition"
					 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "'";
			objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

			while(objOldReader.Read())
			{
				strOldID   = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("MajorItemID")]);

				// The duplicate-checking overload stores each referenced major once, with sort
				// order 0 for now.
				idMList.AddOldID(strOldID, 0);
			}
			objOldReader.Close();

			int i;
			// Replaces the placeholder 0 with the source major's real SortOrder. A major not found
			// in the source template keeps 0.
			for(i=0; i<idMList.nIDCount; i++)
			{
				strOldID = idMList.strOldID[i];
				strSQL =   "SELECT *"
						 + " FROM AMS_DataMajorItemTpl"
						 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "'"
						 + " AND DataMajorItemID = '" + EscapeSQL(strOldID) + "'";
	
				objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				if (objOldReader.Read())
				{
					nOldSortID = System.Convert.ToInt32(objOldReader.GetValue(objOldReader.GetOrdinal("SortOrder")));
					idMList.AddSortOrder(strOldID, nOldSortID);
				}
				objOldReader.Close();
			}

			int nNewSortID;
			string	strNewID;
			System.Data.IDataReader objNewReader = null;
			// Example: an old major at SortOrder 3 maps to the copy's major whose SortOrder is 3.
			for(i=0; i<idMList.nIDCount; i++)
			{
				nNewSortID = idMList.nSortOrder[i];
				strSQL =   "SELECT *"
						 + " FROM AMS_DataMajorItemTpl"
						 + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						 + " AND SortOrder = " + nNewSortID;
				objNewReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				if (objNewReader.Read())
				{
					strNewID   = System.Convert.ToString(objNewReader[objNewReader.GetOrdinal("DataMajorItemID")]);
					idMList.AddNewID(strNewID, nNewSortID);
				}
				objNewReader.Close();
			}

			// The conditions are read again, this time collecting (MinorItemID, MajorItemID) pairs
			// with no duplicate check.
			strSQL =   "SELECT *"
					 + " FROM AMS_Condition"
					 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "'";

			objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

			while(objOldReader.Read())
			{
				strOldID   = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("MinorItemID")]);
				strMatchID = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("MajorItemID")]);

				idMinorList.AddOldID(strOldID, strMatchID, 0);
			}
			objOldReader.Close();

			// The old sort order is looked up under the old major, so minors with equal SortOrder
			// under different majors stay distinct.
			for(i=0; i<idMinorList.nIDCount; i++)
			{
				strOldID   = idMinorList.strOldID[i];
				strMatchID = idMinorList.strMatchID[i];
					
				strSQL =   "SELECT *"
						 + " FROM AMS_DataMinorItemTpl"
						 + " WHERE DataMinorItemID = '" + EscapeSQL(strOldID) + "'"
						 + " AND DataMajorItemID = '" + EscapeSQL(strMatchID) + "'";
				objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
				if (objOldReader.Read())
				{
					nOldSortID = System.Convert.ToInt32(objOldReader.GetValue(objOldReader.GetOrdinal("SortOrder")));
					idMinorList.AddSortOrder(strOldID, strMatchID, nOldSortID);
				}
				objOldReader.Close();
			}

			string strNewMatchID = "";
			for(i=0; i<idMinorList.nIDCount; i++)
			{
				nOldSortID   = idMinorList.nSortOrder[i];
				strMatchID   = idMinorList.strMatchID[i];

				// Translates the parent first; an unmapped major yields the zero-GUID text, so the
				// minor lookup below finds no row.
				strNewMatchID = idMList.GetNewID(strMatchID, dbProvider);
				
				strSQL =   "SELECT *"
						 + " FROM AMS_DataMinorItemTpl"
						 + " WHERE DataMajorItemID = '" + EscapeSQL(strNewMatchID) + "'"
						 + " AND SortOrder = " + nOldSortID;
				objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);
				if (objOldReader.Read())
				{
					strNewID = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("DataMinorItemID")]).ToString();
					// Keyed by old major and sort order, so the new minor ID lands on the matching
					// entry.
					idMinorList.AddNewID(strNewID, strMatchID, nOldSortID);
				}
				objOldReader.Close();
			}

			// Majors are rewritten before minors; each UPDATE matches rows still holding the old
			// ID.
			for(i=0; i<idMList.nIDCount; i++)
			{
				strOldID   = idMList.strOldID[i];
				strNewID   = idMList.strNewID[i];

				strSQL = "UPDATE AMS_Condition"
						   + " Set MajorItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						   + " AND MajorItemID = '" + EscapeSQL(strOldID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			}

			for(i=0; i<idMinorList.nIDCount; i++)
			{
				strOldID   = idMinorList.strOldID[i];
				strNewID   = idMinorList.strNewID[i];

				strSQL = "UPDATE AMS_Condition"
						   + " Set MinorItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						   + " AND MinorItemID = '" + EscapeSQL(strOldID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			}

			return true;
		}

		/// <summary>
		/// Repairs Next/Previous links among workflow items in the copied template. Source WF
		/// majors are paired with the copy's WF majors at the same SortOrder.
		/// </summary>
		protected static bool UpdateWFLink(string strOldTempID, string strNewTempID, AdminStudio.Data.DBProvider dbProvider)
		{
			System.Data.IDataReader objOldReader = null;
			string strOldID;
			int nOldSortID;

			// Holds 512 entries; duplicate IDs are skipped, and overflow is dropped because the
			// result is ignored.
			IDRelation idWList = new IDRelation(512);

			string strSQL =   "SELECT *"
					 + " FROM AMS_WFMajorItemTpl"
					 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "'";

			objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

			while(objOldReader.Read())
			{
				strOldID   = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("WFMajorItemID")]);
				nOldSortID = System.Convert.ToInt32(objOldReader.GetValue(objOldReader.GetOrdinal("SortOrder")));

				idWList.AddOldID(strOldID, nOldSortID);
			}
			objOldReader.Close();

			int i;
			string	strNewID;
			System.Data.IDataReader objNewReader = null;
			// A major with no counterpart at its SortOrder keeps a null new ID, and the UPDATEs
			// below still run for it.
			for(i=0; i<idWList.nIDCount; i++)
			{
				nOldSortID = idWList.nSortOrder[i];
				strSQL =   "SELECT *"
						 + " FROM AMS_WFMajorItemTpl"
						 + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						 + " AND SortOrder = " + nOldSortID;
				objNewReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				if (objNewReader.Read())
				{
					strNewID   = System.Convert.ToString(objNewReader[objNewReader.GetOrdinal("WFMajorItemID")]);
					idWList.AddNewID(strNewID, nOldSortID);
				}
				objNewReader.Close();
			}

			// Both major-level and minor-level links are rewritten. Minor rows are limited to
			// those under the copy's WF majors so the source template is left unchanged.
			for(i=0; i<idWList.nIDCount; i++)
			{
				strOldID   = idWList.strOldID[i];
				strNewID   = idWList.strNewID[i];

				// Updateing WF Next
				strSQL = "UPDATE AMS_WFMajorItemTpl"
						   + " Set NextItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						   + " AND NextItemID = '" + EscapeSQL(strOldID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

				// Updateing WF Previous
				strSQL = "UPDATE AMS_WFMajorItemTpl"
						   + " Set PreviousItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						   + " AND PreviousItemID = '" + EscapeSQL(strOldID) + "'";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

				// Updateing WF Item Next
				strSQL = "UPDATE AMS_WFMinorItemTpl"
						   + " Set NextItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE NextItemID = '" + EscapeSQL(strOldID) + "'"
						   + " AND WFMajorItemID IN"
						   + " (SELECT WFMajorItemID"
						   + " FROM AMS_WFMajorItemTpl"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "')";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);

				// Updateing WF Item Previous
				strSQL = "UPDATE AMS_WFMinorItemTpl"
						   + " Set PreviousItemID = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE PreviousItemID = '" + EscapeSQL(strOldID) + "'"
						   + " AND WFMajorItemID IN"
						   + " (SELECT WFMajorItemID"
						   + " FROM AMS_WFMajorItemTpl"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "')";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			}

			return true;
		}

		/// <summary>
		/// Repairs WFDataMajorItem references from workflow minors to data majors in the copy. Old
		/// data majors are paired with new ones by SortOrder, as in UpdateCondition.
		/// </summary>
		protected static bool UpdateWFDataLink(string strOldTempID, string strNewTempID, AdminStudio.Data.DBProvider dbProvider)
		{
			// Rows holding this zero value or NULL mean no data item is linked and are skipped.
			string strZeroID = System.Convert.ToString(dbProvider.GetZeroGuid());
			
			System.Data.IDataReader objOldReader = null;
			string strOldID;
			int nOldSortID;

			IDRelation idDMList = new IDRelation(512);

			// References are gathered from the source template's WF minors, and each distinct
			// data-major ID is stored once.
			string strSQL =   "SELECT *"
					 + " FROM AMS_WFMinorItemTpl"
					 + " WHERE WFDataMajorItem IS NOT NULL AND WFDataMajorItem <> '" + EscapeSQL(strZeroID) + "'"
					 + " AND WFMajorItemID IN"
					 + " (SELECT WFMajorItemID"
					 + " FROM AMS_WFMajorItemTpl"
					 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "')";

			objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

			while(objOldReader.Read())
			{
				strOldID   = System.Convert.ToString(objOldReader[objOldReader.GetOrdinal("WFDataMajorItem")]);
				
				idDMList.AddOldID(strOldID, 0);
			}
			objOldReader.Close();

			int i;
			// A referenced ID not found among the source's data majors keeps sort order 0.
			for(i=0; i<idDMList.nIDCount; i++)
			{
				strOldID = idDMList.strOldID[i];

				strSQL =   "SELECT *"
						 + " FROM AMS_DataMajorItemTpl"
						 + " WHERE TemplateID = '" + EscapeSQL(strOldTempID) + "'"
						 + " AND DataMajorItemID = '" + EscapeSQL(strOldID) + "'";
	
				objOldReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				if (objOldReader.Read())
				{
					nOldSortID = System.Convert.ToInt32(objOldReader.GetValue(objOldReader.GetOrdinal("SortOrder")));
					idDMList.AddSortOrder(strOldID, nOldSortID);
				}
				objOldReader.Close();
			}

			int nNewSortID;
			string	strNewID;
			System.Data.IDataReader objNewReader = null;
			for(i=0; i<idDMList.nIDCount; i++)
			{
				nNewSortID = idDMList.nSortOrder[i];
				strSQL =   "SELECT *"
						 + " FROM AMS_DataMajorItemTpl"
						 + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "'"
						 + " AND SortOrder = " + nNewSortID;
				objNewReader = dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

				if (objNewReader.Read())
				{
					strNewID   = System.Convert.ToString(objNewReader[objNewReader.GetOrdinal("DataMajorItemID")]);
					idDMList.AddNewID(strNewID, nNewSortID);
				}
				objNewReader.Close();
			}

			// Only WF minors belonging to the copy's WF majors are updated.
			for(i=0; i<idDMList.nIDCount; i++)
			{
				strOldID   = idDMList.strOldID[i];
				strNewID   = idDMList.strNewID[i];

				strSQL = "UPDATE AMS_WFMinorItemTpl"
						   + " Set WFDataMajorItem = '" + EscapeSQL(strNewID) + "'"
						   + " WHERE WFDataMajorItem = '" + EscapeSQL(strOldID) + "'"
						   + " AND WFMajorItemID IN"
						   + " (SELECT WFMajorItemID"
						   + " FROM AMS_WFMajorItemTpl"
						   + " WHERE TemplateID = '" + EscapeSQL(strNewTempID) + "')";
				dbProvider.ExecuteNonQuery(CommandType.Text, strSQL);
			}

			return true;
		}

		/// <summary>
		/// LoadTemplateDataSet
		/// </summary>
		/// <returns>System.Data.DataSet</returns>
		protected static System.Data.DataSet LoadTemplateDataSet(string strTemplateID)
		{			
			// The provider comes from the web session, so this only works inside an HTTP request.
			// FillDataSet's returned DataSet is reassigned each time and gains one table per
			// query, named after its source table.
			AdminStudio.Data.DBProvider dbProvider = System.Web.HttpContext.Current.Session["DbProvider"] as AdminStudio.Data.DBProvider;
            System.Data.DataSet _dataSet = new System.Data.DataSet("Template");
			string strSQL;

			strSQL = "SELECT TemplateID FROM AMS_Templates"
					+ " WHERE TemplateID = '" + EscapeSQL(strTemplateID) + "'";
			_dataSet = dbProvider.FillDataSet(_dataSet, strSQL, "AMS_Templates");

			strSQL = "SELECT DataMajorItemID, SortOrder FROM AMS_DataMajorItemTpl"
					+ " WHERE TemplateID = '" + EscapeSQL(strTemplateID) + "'";
			_dataSet = dbProvider.FillDataSet(_dataSet, strSQL, "AMS_DataMajorItemTpl");

			strSQL = "SELECT DataMinorItemID, DataMajorItemID, SortOrder FROM AMS_DataMinorItemTpl"
					+ " WHERE DataMajorItemID IN (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = '" + EscapeSQL(strTemplateID) + "')";
			_dataSet = dbProvider.FillDataSet(_dataSet, strSQL, "AMS_DataMinorItemTpl");

			strSQL = "SELECT WFMajorItemID, SortOrder FROM AMS_WFMajorItemTpl"
					+ " WHERE TemplateID = '" + EscapeSQL(strTemplateID) + "'";
			_dataSet = dbProvider.FillDataSet(_dataSet, strSQL, "AMS_WFMajorItemTpl");

			strSQL = "SELECT WFMinorItemID, WFMajorItemID, SortOrder FROM AMS_WFMinorItemTpl"
					+ " WHERE WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = '" + EscapeSQL(strTemplateID) + "')";
			_dataSet = dbProvider.FillDataSet(_dataSet, strSQL, "AMS_WFMinorItemTpl");

			return _dataSet;
		}

		protected static System.Data.DataSet LoadItemRoleDataSet(string strContractID)
		{			
			// Loads every item-role row of one contract into a table named AMS_ItemRole.
			AdminStudio.Data.DBProvider dbProvider = System.Web.HttpContext.Current.Session["DbProvider"] as AdminStudio.Data.DBProvider;
            string strSQL = "SELECT * FROM AMS_ItemRole WHERE ContractID = '" + EscapeSQL(strContractID) + "'";

            System.Data.DataSet _dataSet = new System.Data.DataSet("ItemRole");
			_dataSet = dbProvider.FillDataSet(_dataSet, strSQL, "AMS_ItemRole");
			return _dataSet;
		}

		/// <summary>
		/// For each listed contract, copies every item-role row attached to a source template item
		/// onto the corresponding item in the copy. Items are paired in memory: a major pairs with
		/// the copied major at the same SortOrder, and a minor pairs by SortOrder plus the
		/// already-paired parent.
		/// </summary>
		public static void SetCopiedPermission(System.Collections.ArrayList listContract, string strTemplateID, string strCopiedTemplateID)
		{
			AdminStudio.Data.DataAccess dataAccess = new AdminStudio.Data.DataAccess();
			AdminStudio.Data.DBProvider dbProvider = System.Web.HttpContext.Current.Session["DbProvider"] as AdminStudio.Data.DBProvider;

            // Both templates are loaded through the session provider, not the dbProvider local.
            System.Data.DataSet _dataSet = AMS_TEMPLATE.LoadTemplateDataSet(strTemplateID);
            System.Data.DataSet _dataSetCopied = AMS_TEMPLATE.LoadTemplateDataSet(strCopiedTemplateID);

			System.Collections.ArrayList listIDs = new System.Collections.ArrayList();

			// Majors must be paired before minors, because GetCopiedID looks up each minor's
			// parent in this list.
			foreach(System.Data.DataRow rowDM in _dataSet.Tables["AMS_DataMajorItemTpl"].Rows)
			{
				foreach(System.Data.DataRow rowDMCopied in _dataSetCopied.Tables["AMS_DataMajorItemTpl"].Rows)
				{
					// Only the first copied row with an equal SortOrder is paired, because of the
					// break.
					if (System.Convert.ToInt32(rowDMCopied["SortOrder"].ToString()) == System.Convert.ToInt32(rowDM["SortOrder"].ToString()))
					{
						listIDs.Add(new IDPair(rowDM["DataMajorItemID"].ToString(), rowDMCopied["DataMajorItemID"].ToString()));
						break;
					}
				}
			}

			foreach(System.Data.DataRow rowDMI in _dataSet.Tables["AMS_DataMinorItemTpl"].Rows)
			{
				// A parent with no pairing gives "" here, which the copied parent IDs are then
				// compared against.
				string strCopiedMajorID = GetCopiedID(listIDs, rowDMI["DataMajorItemID"].ToString());
				foreach(System.Data.DataRow rowDMICopied in _dataSetCopied.Tables["AMS_DataMinorItemTpl"].Rows)
				{
					if (System.Convert.ToInt32(rowDMICopied["SortOrder"].ToString()) == System.Convert.ToInt32(rowDMI["SortOrder"].ToString())
						&& rowDMICopied["DataMajorItemID"].ToString().ToUpper() == strCopiedMajorID.ToUpper())
					{
						listIDs.Add(new IDPair(rowDMI["DataMinorItemID"].ToString(), rowDMICopied["DataMinorItemID"].ToString()));
						break;
					}
				}
			}

			// Workflow majors follow the same SortOrder pairing as data majors.
			foreach(System.Data.DataRow rowWM in _dataSet.Tables["AMS_WFMajorItemTpl"].Rows)
			{
				foreach(System.Data.DataRow rowWMCopied in _dataSetCopied.Tables["AMS_WFMajorItemTpl"].Rows)
				{
					if (System.Convert.ToInt32(rowWMCopied["SortOrder"].ToString()) == System.Convert.ToInt32(rowWM["SortOrder"].ToString()))
					{
						listIDs.Add(new IDPair(rowWM["WFMajorItemID"].ToString(), rowWMCopied["WFMajorItemID"].ToString()));
						break;
					}
				}
			}

			// Runs after the workflow majors are paired, for the same parent-lookup reason.
			foreach(System.Data.DataRow rowWMI in _dataSet.Tables["AMS_WFMinorItemTpl"].Rows)
			{
				string strCopiedMajorID = GetCopiedID(listIDs, rowWMI["WFMajorItemID"].ToString());
				foreach(System.Data.DataRow rowWMICopied in _dataSetCopied.Tables["AMS_WFMinorItemTpl"].Rows)
				{
					if (System.Convert.ToInt32(rowWMICopied["SortOrder"].ToString()) == System.Convert.ToInt32(rowWMI["SortOrder"].ToString())
						&& rowWMICopied["WFMajorItemID"].ToString().ToUpper() == strCopiedMajorID.ToUpper())
					{
						listIDs.Add(new IDPair(rowWMI["WFMinorItemID"].ToString(), rowWMICopied["WFMinorItemID"].ToString()));
						break;
					}
				}
			}
		
			foreach(object objContract in listContract)
			{
                string strContractID = objContract as string;

                // Loaded once per contract, so each contract's new rows go in their own DataSet
                // and save.
                System.Data.DataSet _dataSetItemRole = AMS_TEMPLATE.LoadItemRoleDataSet(strContractID);
				
				foreach(object objID in listIDs)
				{
					IDPair idPair = objID as IDPair;
					// Uses DataTable.Select expression syntax, which also escapes quotes by
					// doubling them. Rows added earlier in this loop sit in the same table and can
					// match a later key.
					System.Data.DataRow[] rowItemRoles = _dataSetItemRole.Tables["AMS_ItemRole"].Select("ContractID = '" + EscapeSQL(strContractID) + "' AND ItemID = '" + EscapeSQL(idPair.strKey) + "'");
					if (rowItemRoles.Length > 0)
					{
						for(int i=0; i<rowItemRoles.Length; i++)
						{
                            System.Data.DataRow newRow = _dataSetItemRole.Tables["AMS_ItemRole"].NewRow();

							// Each copied role row gets a fresh ID. The contract and the other
							// columns come over from the source row; only ItemID points at the
							// copied item.
							newRow["ItemRoleID"] = dbProvider.GetNewID();
							newRow["ContractID"] = dbProvider.ConvertExistingID(strContractID);
							newRow["ItemID"] = dbProvider.ConvertExistingID(idPair.strValue);
							newRow["RoleID"] = rowItemRoles[i]["RoleID"];
							newRow["MajorMinorType"] = rowItemRoles[i]["MajorMinorType"];
							newRow["DataWFType"] = rowItemRoles[i]["DataWFType"];
							newRow["Permission"] = rowItemRoles[i]["Permission"];
							newRow["EventType"] = rowItemRoles[i]["EventType"];
							newRow["ExternalEmailId"] = rowItemRoles[i]["ExternalEmailId"];
							newRow["PersonID_"] = rowItemRoles[i]["PersonID_"];

							_dataSetItemRole.Tables["AMS_ItemRole"].Rows.Add(newRow);
						}
					}
				}
				
				// GetChanges holds only the rows added above. AcceptChanges afterwards marks them
				// unchanged in the local DataSet.
				dataAccess.UpdateTable(_dataSetItemRole.GetChanges(), "AMS_ItemRole");
				_dataSetItemRole.AcceptChanges();		
			}
		}
	}
} // end of namespace AMSWebApplication
