/*
 * Represents one major workflow template item from AMS_WFMajorItemTpl, loaded through a DBProvider
 * either from an open reader row or by ID lookup. Its minor items are read from AMS_WFMinorItemTpl
 * by major ID in SortOrder order, either as IDs or as MinorWorkflowItem objects. Copy first
 * inserts the major row under a new template, then copies each minor item beneath the new major
 * ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AdminStudio;
using AdminStudio.Data;
using AdminStudio.Trace;
using System.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for MajorWorkflowItem.
	/// </summary>
	public class MajorWorkflowItem
	{
		private String m_strMajorItemID;
		private String m_strName;
		private String m_strTemplateID;
		private int m_nSortOrder;
		private int m_nItemType;    

		DBProvider m_oDBProvider;

		//--------------------------------------------------------
		public MajorWorkflowItem(IDataReader rdr, DBProvider oDBProvider)
		{
			// The reader must already be on a row holding WFMajorItemID. The other columns come
			// from that same row, and only when a provider is given; otherwise only the ID is set.
			m_strMajorItemID = rdr["WFMajorItemID"].ToString();
			m_oDBProvider = oDBProvider;

			if(m_oDBProvider != null && m_strMajorItemID != null)
				InitMajorWorkflowItemObject(rdr);
		}
		//--------------------------------------------------------
		public MajorWorkflowItem(String strMajorItemID, DBProvider oDBProvider)
		{
			// With a null provider or ID no query runs, and every field except the ID keeps its
			// default: null strings and zero ints.
			m_strMajorItemID = strMajorItemID;
			m_oDBProvider = oDBProvider;

			if(m_oDBProvider != null && m_strMajorItemID != null)
				InitMajorWorkflowItemObject();
		}

		public String MajorWorkflowItemID
		{
			get { return m_strMajorItemID; }
		}

		public String Name
		{
			get { return m_strName; }
		}

		public int SortOrder
		{
			get { return m_nSortOrder; }
		}

		public String TemplateID
		{
			get { return m_strTemplateID; }
		}

		public int ItemType
		{
			get { return m_nItemType;}
		}

		//--------------------------------------------------------
		private void InitMajorWorkflowItemObject()
		{
			String	cmdText = "SELECT *  FROM AMS_WFMajorItemTpl WHERE WFMajorItemID = @WFMajorItemID ORDER BY SortOrder";
			IDataReader rdr = null;
			try
			{
				IDataParameter parameter = m_oDBProvider.CreateParameter("@WFMajorItemID", m_strMajorItemID);
				rdr = m_oDBProvider.ExecuteDatareader(CommandType.Text, cmdText, parameter);

				if(rdr != null)
				{
					// Each matching row overwrites the fields, so if several rows shared this ID
					// the last one read wins. With no rows the fields keep their defaults.
					while(rdr.Read())
						InitMajorWorkflowItemObject(rdr);
				}
			}
			finally
			{
				if(rdr != null)
					rdr.Close();

			}
		}
	
		private void InitMajorWorkflowItemObject(IDataReader rdrData)
		{
			// Convert.ToString turns a DBNull TemplateID into an empty string. GetString on
			// WFMajorItemName throws if that column is null.
			m_strTemplateID = Convert.ToString(rdrData.GetValue(rdrData.GetOrdinal("TemplateID")));
			m_strName = rdrData.GetString(rdrData.GetOrdinal("WFMajorItemName"));
			m_nSortOrder = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("SortOrder")));
			m_nItemType = Convert.ToInt32(rdrData.GetValue(rdrData.GetOrdinal("WFMajorItemType")));
		}

		//--------------------------------------------------------
		public ArrayList GetWorkFlowMinorItems()
		{
			ArrayList arrMinorIds = new ArrayList();

			String	cmdText = "SELECT WFMinorItemID FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = @WFMajorItemID ORDER BY SortOrder";
			IDataReader rdr = null;
			try
			{
				IDataParameter parameter = m_oDBProvider.CreateParameter("@WFMajorItemID", m_strMajorItemID);
				rdr = m_oDBProvider.ExecuteDatareader(CommandType.Text, cmdText, parameter);

				// Convert.ToString maps a DBNull ID to an empty string, which the check below
				// drops. Duplicates are dropped too, so each ID appears once, in SortOrder order.
				while(rdr != null && rdr.Read())
				{
					String strId = Convert.ToString(rdr.GetValue(rdr.GetOrdinal("WFMinorItemID")));

					if(strId!=null && strId!=String.Empty && !arrMinorIds.Contains(strId))
						arrMinorIds.Add(strId);
				}
			}
			finally
			{
				if(rdr != null)
					rdr.Close();
			}

			return arrMinorIds;
		}


		public List<MinorWorkflowItem> GetWorkFlowMinorItems2()
		{
			List<MinorWorkflowItem> miWorkFlowItems = new List<MinorWorkflowItem>();

			String	cmdText = "SELECT * FROM AMS_WFMinorItemTpl WHERE WFMajorItemID = @WFMajorItemID ORDER BY SortOrder";
			IDataReader rdr = null;
			try
			{
				IDataParameter parameter = m_oDBProvider.CreateParameter("@WFMajorItemID", m_strMajorItemID);
				rdr = m_oDBProvider.ExecuteDatareader(CommandType.Text, cmdText, parameter);

				while(rdr != null && rdr.Read())
				{
					String strId = Convert.ToString(rdr.GetValue(rdr.GetOrdinal("WFMinorItemID")));

					// Unlike GetWorkFlowMinorItems there is no duplicate check. Each
					// MinorWorkflowItem is built from the current reader row, so no extra query
					// runs per item.
					if(strId != null && strId != String.Empty)
                        miWorkFlowItems.Add(new MinorWorkflowItem(rdr, this.m_oDBProvider));
				}
			}
			finally
			{
				if(rdr != null)
					rdr.Close();
			}

			return miWorkFlowItems;
		}

		internal String Copy(String strNewTemplateID)
		{
			// The new ID is generated before the insert so it can be returned and handed to the
			// minor-item copies as their parent.
			String strMajorItemID = m_oDBProvider.GetNewID().ToString();

			// INSERT ... SELECT copies the source row column by column, replacing only the ID and
			// TemplateID. PreviousItemID and NextItemID keep the source row's values.
			string strSqlQuery = "INSERT Into AMS_WFMajorItemTpl "+
				"SELECT @NewMajorItemID, "+
				"@NewTemplateID, "+
				"WFMajorItemName,  "+
				"WFMajorItemType, "+
				"WFMinorCnt, "+
				"SortOrder,  "+
				"ASWorkflowID, "+
				"PreviousItemID, "+
				"NextItemID,  "+
				"nLinkToBranch, "+
				"nLinkToMerge  "+
				"FROM AMS_WFMajorItemTpl "+
				"WHERE WFMajorItemID = @MajorItemID "; 

			IDataParameter parameter = m_oDBProvider.CreateParameter("@NewMajorItemID", strMajorItemID);
			IDataParameter parameter2 = m_oDBProvider.CreateParameter("@NewTemplateID", strNewTemplateID);
			IDataParameter parameter3 = m_oDBProvider.CreateParameter("@MajorItemID", m_strMajorItemID);

			// Minor items are copied only after the major row was inserted. Each is reloaded by ID
			// so its own WFMajorItemID is known, then reparented to the new major ID. Null means
			// no row was inserted.
			if(m_oDBProvider.ExecuteNonQuery(CommandType.Text, strSqlQuery, parameter, parameter2, parameter3) > 0)
			{
				ArrayList arrMinorItems = GetWorkFlowMinorItems();
				
				foreach(String strId in arrMinorItems)
				{
					MinorWorkflowItem miWorkflowItem = new MinorWorkflowItem(m_oDBProvider, strId);
					miWorkflowItem.Copy(strMajorItemID);
				}

				return strMajorItemID;
			}

			return null;
		}
	}
}
