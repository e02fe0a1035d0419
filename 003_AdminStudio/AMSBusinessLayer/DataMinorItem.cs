/*
 * Holds one row of AMS_DataMinorItemTpl, built from an open reader row or loaded by ID. Its text
 * options in AMS_DataMinorItemTextTpl can be listed as IDs or as DataMinorItemText objects. Both
 * construction paths share LoadData(IDataReader), which copies the parent major item ID and the
 * type, required, sort and condition values. Copy re-inserts this row under a new major item, then
 * copies each text option under the new minor item ID, one level below DataMajorItem.Copy.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for DataMinorItem.
	/// </summary>
	public class DataMinorItem
	{
		string m_strDataMajorItemID = null;
		string m_strDataMinorItemID = null;
		string m_strDataMinorItemDesc = null;
		int m_nDataType = 0;
		int m_nRequired = 0;
		int m_nMinorSortOrder =0;
		int m_nIsCondition = 0;
		int m_nMinorConditionStatus = 0;
		DBProvider m_oDBProvider = null;
		/// <summary>
		/// Loads from the current reader row with no checks, so the row must carry every column
		/// LoadData reads.
		/// </summary>
		public DataMinorItem(IDataReader rd, DBProvider oDBProvider)
		{
			m_strDataMinorItemID = rd["DataMinorItemID"].ToString();
			m_oDBProvider = oDBProvider;
			LoadData(rd);
		}
		public DataMinorItem(string strDataMinorItemID, DBProvider oDBProvider)
		{
			m_strDataMinorItemID = strDataMinorItemID;
			m_oDBProvider = oDBProvider;
			// With a null provider or ID nothing is loaded and DataMajorItemID stays null, which
			// later makes Copy match no source row.
			if(m_oDBProvider!=null && m_strDataMinorItemID!=null)
				LoadData();
		}
		public string DataMajorItemID
		{
			get
			{
				return m_strDataMajorItemID;				
			}
		}
		public string DataMinorItemID
		{
			get
			{
				return m_strDataMinorItemID;				
			}
		}
		public string DataMinorItemDesc
		{
			get
			{
				return m_strDataMinorItemDesc;				
			}
		}
		public int DataType
		{
			get
			{
				return m_nDataType;				
			}
		}
		public int Required
		{
			get
			{
				return m_nRequired;
			}
		}
		public int MinorSortOrder
		{
			get
			{
				return m_nMinorSortOrder;
			}
		}
		
		public int IsCondition
		{
			get
			{
				return m_nIsCondition;
			}
		}
		public int MinorConditionStatus
		{
			get
			{
				return m_nMinorConditionStatus;
			}
		}

		void LoadData()
		{
			string sSql = "SELECT DataMinorItemID,DataMinorItemDesc, DataMajorItemID, DataType,Required,SortOrder,IsCondition,ConditionStatus FROM AMS_DataMinorItemTpl WHERE DataMinorItemID = @DataMinorItemID";
			IDataParameter param = m_oDBProvider.CreateParameter("@DataMinorItemID", m_strDataMinorItemID);
			IDataReader dataReader = null;
			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);
				// If several rows match, the last one read sets the fields.
				if(dataReader!=null)
					while(dataReader.Read())
					{
						LoadData(dataReader);
					}
			}
			finally
			{
				if(dataReader!=null)
					dataReader.Close();
			}
		}
		/// <summary>
		/// The SortOrder and ConditionStatus columns are stored as MinorSortOrder and
		/// MinorConditionStatus.
		/// </summary>
		void LoadData(IDataReader rdrData)
		{
			m_strDataMajorItemID = Convert.ToString(rdrData.GetValue(rdrData.GetOrdinal("DataMajorItemID")));
			m_strDataMinorItemDesc = rdrData.GetString(rdrData.GetOrdinal("DataMinorItemDesc"));
			m_nDataType = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("DataType")));
			m_nRequired = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("Required")));
			m_nMinorSortOrder = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("SortOrder")));
			m_nIsCondition = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("IsCondition")));
			m_nMinorConditionStatus = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("ConditionStatus")));
		}
		/// <summary>
		/// Returns distinct, non-empty text option IDs in SortOrder order, or an empty list.
		/// </summary>
		public ArrayList GetDataMinorItemText()
		{
			ArrayList retArrayList = new ArrayList();
			string sSql = "SELECT MinorItemID FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID = @DataMinorItemID ORDER BY SortOrder";
			IDataParameter param = m_oDBProvider.CreateParameter("@DataMinorItemID", m_strDataMinorItemID ?? string.Empty);
			IDataReader dataReader = null;
			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);
				while(dataReader!=null && dataReader.Read())
				{
					string strData = Convert.ToString(dataReader.GetValue(dataReader.GetOrdinal("MinorItemID")));
					if(strData!=null && strData!=string.Empty)
					{
						if(!retArrayList.Contains(strData))
							retArrayList.Add(strData);
					}
				}
			}
			finally
			{
				if(dataReader!=null)
					dataReader.Close();
			}
			return retArrayList;
		}

		/// <summary>
		/// Builds a DataMinorItemText from each row with a non-empty MinorItemID and keeps
		/// duplicates.
		/// </summary>
		public List<DataMinorItemText> GetDataMinorItemText2()
		{
			List<DataMinorItemText> dataMinorItemTexts = new List<DataMinorItemText>();
			string sSql = "SELECT * FROM AMS_DataMinorItemTextTpl WHERE DataMinorItemID = @DataMinorItemID ORDER BY SortOrder";
			IDataParameter param = m_oDBProvider.CreateParameter("@DataMinorItemID", m_strDataMinorItemID ?? string.Empty);
			IDataReader dataReader = null;

			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);
				
				while(dataReader != null && dataReader.Read())
				{
					string strData = Convert.ToString(dataReader.GetValue(dataReader.GetOrdinal("MinorItemID")));

					if(strData != null && strData != string.Empty)
						dataMinorItemTexts.Add(new DataMinorItemText(dataReader, m_oDBProvider));
				}
			}
			finally
			{
				if(dataReader != null)
					dataReader.Close();
			}

			return dataMinorItemTexts;
		}

		/// <summary>
		/// Returns the new minor item ID, or null when no row matched and nothing was inserted.
		/// </summary>
		internal string Copy(string strNewDataMajorItemID)
		{
			string newDataMinorItemID = m_oDBProvider.GetNewID().ToString();

			// The source row is matched on both its own ID and m_strDataMajorItemID, so the item
			// must have been loaded first. For example, an item built with a null provider passes
			// an empty major ID, inserts nothing and returns null. The INSERT has no column list,
			// so the SELECT order must follow the table's columns; Validate is quoted as an
			// identifier.
			string sSql = "INSERT INTO AMS_DataMinorItemTpl " + 
						"SELECT @NewDataMinorItemID, " + 
						"@NewDataMajorItemID, " +
						"DataMinorItemDesc, " + 
						"DataMinorItemExtDesc, " + 
						"DataType, " + 
						"Required, " + 
						"SortOrder, " +
						"IsCondition, " + 
						"ConditionStatus, " +
						"ConditionItemID, " + 
						"SelectionValue," +
						"\"Validate\"," +
						"ValidationExpression," + 
						"InputFileName," + 
						"ColumnValueName," + 
						"HelpText " + 
						"FROM AMS_DataMinorItemTpl " + 
						"WHERE DataMajorItemID = @DataMajorItemID " +
						"AND DataMinorItemID = @DataMinorItemID ";

			IDataParameter[] parameters = new IDataParameter[]
			{
				m_oDBProvider.CreateParameter("@NewDataMinorItemID", newDataMinorItemID),
				m_oDBProvider.CreateParameter("@NewDataMajorItemID", strNewDataMajorItemID ?? string.Empty),
				m_oDBProvider.CreateParameter("@DataMajorItemID", m_strDataMajorItemID ?? string.Empty),
				m_oDBProvider.CreateParameter("@DataMinorItemID", m_strDataMinorItemID ?? string.Empty)
			};

			if(m_oDBProvider.ExecuteNonQuery(CommandType.Text, sSql, parameters) > 0)
			{
				// Text options are read by this item's original ID, and each copy points at
				// newDataMinorItemID.
				ArrayList dataMinorItemTextIDs = this.GetDataMinorItemText();

				foreach(string dataMinorItemTextID in dataMinorItemTextIDs)
				{
					DataMinorItemText dataMinorItemText = new DataMinorItemText(dataMinorItemTextID, m_oDBProvider);
					dataMinorItemText.Copy(newDataMinorItemID);
				}

				return newDataMinorItemID;
			}
			
			return null;
		}
	}
}
