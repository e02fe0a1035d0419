/*
 * Holds one text option row from AMS_DataMinorItemTextTpl with settable properties. It is built
 * from a reader row or loaded by MinorItemID, and it can copy itself under another minor item.
 */
using System;
using System.Data;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for DataMinorItemText.
	/// </summary>
	public class DataMinorItemText
	{
		string m_strDataMinorItemTextID = null;
		string m_strDataMinorItemID = null;
		string m_strMinorItemText = null;
		int m_nSortOrder = 0;
		string m_strDefaultItem = null;
		DBProvider m_oDBProvider = null;
		/// <summary>
		/// The reader must sit on a row with MinorItemID and the columns LoadData reads; values
		/// pass through the public setters.
		/// </summary>
		public DataMinorItemText(IDataReader rdrData, DBProvider oDBProvider)
		{
			DataMinorItemTextID =  Convert.ToString(rdrData.GetValue(rdrData.GetOrdinal("MinorItemID")));
			m_oDBProvider = oDBProvider;
			LoadData(rdrData);
		}
		void LoadData(IDataReader rdrData)
		{
			DataMinorItemID = Convert.ToString(rdrData.GetValue(rdrData.GetOrdinal("DataMinorItemID")));
			MinorItemText = rdrData.GetString(rdrData.GetOrdinal("MinorItemText"));
			SortOrder =  Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("SortOrder")));
			// Convert.ToString accepts any DefaultItem column type, while MinorItemText is read
			// with GetString and must be a string.
			DefaultItem = Convert.ToString(rdrData[rdrData.GetOrdinal("DefaultItem")]);
		}
		public DataMinorItemText(string strDataMinorItemTextID, DBProvider oDBProvider)
		{
			m_strDataMinorItemTextID = strDataMinorItemTextID;
			m_oDBProvider = oDBProvider;
			if(m_oDBProvider!=null && m_strDataMinorItemTextID!=null)
				LoadData();
		}

		public string DataMinorItemTextID
		{
			get
			{
				return m_strDataMinorItemTextID;				
			}
			set
			{
				m_strDataMinorItemTextID = value;
			}
		}
		public string DataMinorItemID
		{
			get
			{
				return m_strDataMinorItemID;				
			}
			set
			{
				m_strDataMinorItemID = value;
			}
		}
		public string MinorItemText
		{
			get
			{
				return m_strMinorItemText;				
			}
			set
			{
				m_strMinorItemText = value;
			}
		}
		public int SortOrder
		{
			get
			{
				return m_nSortOrder;
			}
			set
			{
				m_nSortOrder = value;
			}
		}
        public string DefaultItem
        {
            get
            {
                return m_strDefaultItem;            
            }            
            set
            {
                m_strDefaultItem = value;
            }

        }
		
		/// <summary>
		/// Sets the fields directly instead of through the setters, with the same effect. The last
		/// matching row wins, and with none the defaults stay.
		/// </summary>
		void LoadData()
		{
			
			string sSql = "SELECT MinorItemID,DataMinorItemID, MinorItemText, SortOrder,DefaultItem  FROM AMS_DataMinorItemTextTpl WHERE MinorItemID = @MinorItemID";
			IDataParameter param = m_oDBProvider.CreateParameter("@MinorItemID", m_strDataMinorItemTextID);
			IDataReader dataReader = null;
			try
			{
				dataReader = m_oDBProvider.ExecuteDatareader(CommandType.Text, sSql, param);
				if(dataReader!=null)
					while(dataReader.Read())
					{
						m_strDataMinorItemID = Convert.ToString(dataReader.GetValue(dataReader.GetOrdinal("DataMinorItemID")));
						m_strMinorItemText = dataReader.GetString(dataReader.GetOrdinal("MinorItemText"));
						m_nSortOrder = Convert.ToInt32(dataReader.GetValue(dataReader.GetOrdinal("SortOrder")));
						m_strDefaultItem = Convert.ToString(dataReader[dataReader.GetOrdinal("DefaultItem")]);
					}
			}
			finally
			{
				if(dataReader!=null)
					dataReader.Close();
			}
		}

		/// <summary>
		/// Inserts a copy under a new ID from GetNewID and the given minor item ID. This INSERT
		/// names its target columns, so the table's column order does not matter here.
		/// </summary>
		internal string Copy(string strNewDataMinorItemID)
		{
			string newMinorItemID = m_oDBProvider.GetNewID().ToString();

			string sSql = "INSERT Into AMS_DataMinorItemTextTpl (MinorItemID, DataMinorItemID, MinorItemText, SortOrder, DefaultItem) " + 
							"SELECT @NewMinorItemID,"  + 
							"@NewDataMinorItemID, " +
							"MinorItemText, " + 
							"SortOrder, " + 
							"DefaultItem " + 
							"FROM AMS_DataMinorItemTextTpl " +
							"WHERE MinorItemID = @MinorItemID";

			IDataParameter[] parameters = new IDataParameter[]
			{
				m_oDBProvider.CreateParameter("@NewMinorItemID", newMinorItemID),
				m_oDBProvider.CreateParameter("@NewDataMinorItemID", strNewDataMinorItemID ?? string.Empty),
				m_oDBProvider.CreateParameter("@MinorItemID", m_strDataMinorItemTextID ?? string.Empty)
			};

			// Returns null when no source row has this MinorItemID.
			if(m_oDBProvider.ExecuteNonQuery(CommandType.Text, sSql, parameters) > 0)
				return newMinorItemID;
			
			return null;
		}
	}
}
