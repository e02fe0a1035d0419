/*
 * Holds one row of AMS_DataMajorItemTpl, built either from an open reader row or by loading its ID
 * in the constructor. Both paths fill the fields through LoadData(IDataReader), so both need the
 * same column names. Its minor items in AMS_DataMinorItemTpl can be listed as IDs or as
 * DataMinorItem objects. Copy duplicates the row under a new template, then copies every minor
 * item under the new major item ID.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for DataMajorItem.
	/// </summary>
	public class DataMajorItem
	{
		string m_strTemplateID = null;
		string m_strDataMajorItemID = null;
		string m_strDataMajorItemName = null;
		string m_strDataMajorItemSampleFileURL = null;
		int m_nSortOrder = 0;
		int m_nConditionStatus = 0;
		int m_nUsedByWF = 0;
		DBProvider m_oDBProvider = null;

		/// <summary>
		/// The reader must already be positioned on a row holding all columns LoadData reads; with
		/// a null provider only the ID is set.
		/// </summary>
		public DataMajorItem(IDataReader dr, DBProvider oDBProvider)
		{
			m_oDBProvider = oDBProvider;
			m_strDataMajorItemID= dr["DataMajorItemID"].ToString();
			if(m_oDBProvider!=null && m_strDataMajorItemID!=null)
				LoadData(dr);
		}
		public DataMajorItem(string strDataMajorItemID, DBProvider oDBProvider)
		{
			m_oDBProvider = oDBProvider;
			m_strDataMajorItemID = strDataMajorItemID;
			// With a null provider or ID, the item keeps only its ID and the zero/null defaults.
			if(m_oDBProvider!=null && m_strDataMajorItemID!=null)
				LoadData();
		}

		public string TemplateID
		{
			get
			{
				return m_strTemplateID;				
			}
		}

		public string DataMajorItemID
		{
			get
			{
				return m_strDataMajorItemID;				
			}
		}

		public string DataMajorItemName
		{
			get
			{
				return m_strDataMajorItemName;
			}
		}

		public string DataMajorItemSampleFileURL
		{
			get
			{
				return m_strDataMajorItemSampleFileURL;				
			}
		}

		public int SortOrder
		{
			get
			{
				return m_nSortOrder;				
			}
		}

		public int ConditionStatus
		{
			get
			{
				return m_nConditionStatus;
			}
		}

		public int UsedByWF
		{
			get
			{
				return m_nUsedByWF;				
			}
		}

		void LoadData()
		{
			string sSql = "SELECT DataMajorItemID,DataMajorItemName,TemplateID,DataMajorItemSampleFileURL,SortOrder,ConditionStatus,UsedByWF FROM AMS_DataMajorItemTpl WHERE DataMajorItemID = @DataMajorItemID ORDER BY SortOrder";
			IDataParameter param = m_oDBProvider.CreateParameter("@DataMajorItemID", m_strDataMajorItemID);
			IDataReader dataReader = null;
			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);
				// Each matching row overwrites the fields, so the last one wins; with no row the
				// defaults stay.
				if(dataReader != null)
					while (dataReader.Read())
					{
						LoadData(dataReader);
					}
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
			}
		}
		
		/// <summary>
		/// Name and sample-file URL are read with GetString, which needs string values, while the
		/// numeric columns and TemplateID go through Convert.
		/// </summary>
		void LoadData(IDataReader rdrData)
		{
			m_strTemplateID = Convert.ToString(rdrData.GetValue(rdrData.GetOrdinal("TemplateID")));
			m_strDataMajorItemName = rdrData.GetString(rdrData.GetOrdinal("DataMajorItemName"));
			m_strDataMajorItemSampleFileURL = rdrData.GetString(rdrData.GetOrdinal("DataMajorItemSampleFileURL"));
			m_nSortOrder = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("SortOrder")));
			m_nConditionStatus = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("ConditionStatus")));
			m_nUsedByWF = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("UsedByWF")));
		}

		/// <summary>
		/// Returns distinct, non-empty minor item IDs in SortOrder order, or an empty list when
		/// none match. Contains is a linear search, so each ID is checked against all earlier ones.
		/// </summary>
		public ArrayList GetDataMinorItems()
		{
			ArrayList retArrayList = new ArrayList();
			string sSql = "SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = @DataMajorItemID ORDER BY SortOrder";
			IDataParameter param = m_oDBProvider.CreateParameter("@DataMajorItemID", m_strDataMajorItemID ?? string.Empty);
			IDataReader dataReader = null;
			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);
				while(dataReader!=null && dataReader.Read())
				{
					string strData = Convert.ToString(dataReader.GetValue(dataReader.GetOrdinal("DataMinorItemID")));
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
		/// Builds a full DataMinorItem from each row and keeps duplicate IDs. SELECT * must include
		/// every column DataMinorItem reads.
		/// </summary>
		public List<DataMinorItem> GetDataMinorItems2()
		{
			List<DataMinorItem> retDataMinorItems = new List<DataMinorItem>();
			string sSql = "SELECT * FROM AMS_DataMinorItemTpl WHERE DataMajorItemID = @DataMajorItemID ORDER BY SortOrder";
			IDataParameter param = m_oDBProvider.CreateParameter("@DataMajorItemID", m_strDataMajorItemID ?? string.Empty);
			IDataReader dataReader = null;

			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);

				while(dataReader != null && dataReader.Read())
				{
					string strData = Convert.ToString(dataReader.GetValue(dataReader.GetOrdinal("DataMinorItemID")));

					if(strData != null && strData != string.Empty)
						retDataMinorItems.Add(new DataMinorItem(dataReader, m_oDBProvider));
				}
			}
			finally
			{
				if(dataReader != null)
					dataReader.Close();
			}
			return retDataMinorItems;
		}
		/// <summary>
		/// Copies this row under a fresh ID from GetNewID and the given template ID. Returns the
		/// new ID, or null when the source row is not found and nothing is inserted.
		/// </summary>
		internal string Copy(string strNewTemplateID)
		{
			string newDataMajorItemID = m_oDBProvider.GetNewID().ToString();

			// The INSERT has no column list, so the SELECT order must match the table's column
			// order exactly.
			string sSql = "INSERT INTO AMS_DataMajorItemTpl " + 
						"SELECT @NewDataMajorItemID, " + 
						"@NewTemplateID, " + 
						"DataMajorItemName, " + 
						"DataMajorItemSampleFileURL, " + 
						"DataMajorItemType, " + 
						"DataMinorCnt, " + 
						"SortOrder, " + 
						"ConditionStatus, " + 
						"ConditionItemID, " + 
						"SelectionValue, " + 
						"UsedByWF " +
						"FROM AMS_DataMajorItemTpl " +
						"WHERE DataMajorItemID = @DataMajorItemID";

			IDataParameter[] parameters = new IDataParameter[]
			{
				m_oDBProvider.CreateParameter("@NewDataMajorItemID", newDataMajorItemID),
				m_oDBProvider.CreateParameter("@NewTemplateID", strNewTemplateID ?? string.Empty),
				m_oDBProvider.CreateParameter("@DataMajorItemID", m_strDataMajorItemID ?? string.Empty)
			};

			if(m_oDBProvider.ExecuteNonQuery(CommandType.Text, sSql, parameters) > 0)
			{
				// Minor items are listed by the original major item ID, and each is re-inserted
				// under the new one.
				ArrayList dataMinorItems = this.GetDataMinorItems();

				foreach(string dataMinorItemID in dataMinorItems)
				{
					DataMinorItem dataMinorItem = new DataMinorItem(dataMinorItemID, m_oDBProvider);
					dataMinorItem.Copy(newDataMajorItemID);
				}

				return newDataMajorItemID;
			}

			return null;
		}
	}
}
