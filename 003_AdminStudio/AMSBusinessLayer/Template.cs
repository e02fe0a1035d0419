/*
 * Loads one template row by ID and exposes its columns as read-only properties. It also counts,
 * lists, copies, re-flags and deletes the template's data in the AMS tables through one shared
 * DBProvider. The constructor reads the row at once, so most properties reflect the row as it was
 * at construction; ProjectCount and ApplicationCount query again on every read. Copy inserts the
 * new template row first, then copies data major items, workflow major items and conditions under
 * the new ID. Delete wraps InternalDelete, which removes dependent projects first and then child
 * rows ahead of their parents.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for Template.
	/// </summary>
	public class Template
	{
		#region private members

		private string m_strTemplateID			= null;
		private string m_strCompanyID;
		private string m_strTemplateName;
		private string m_strTemplateFilePathUrl;
		private string m_strTemplateType;

		/// <summary>
		/// Hold Convert.ToString of the date columns, so their text format follows the current
		/// culture.
		/// </summary>
		private string m_strDateCreated;
		private string m_strDateModified;
		private string m_strStatus;

		private string m_strCreatedBy;
		/// <summary>
		/// Raw IsGlobal column value; the IsGlobal property maps any value above zero to true.
		/// </summary>
		private int m_nIsGlobal;

		/// <summary>
		/// Start at -1; the count getters return this cached value whenever their query fails or
		/// returns null, so -1 means no count was ever read.
		/// </summary>
		private int m_nApplicationCount			= -1;
		private int m_nProjectCount				= -1;

		/// <summary>
		/// Copied from the row's DataMajorCnt and WFMajorCnt columns, not counted from the item
		/// tables.
		/// </summary>
		private int m_nDataMajorItemCount;
		private int m_nWFMajorItemCount;

		/// <summary>
		/// Shared with every Project, DataMajorItem and MajorWorkflowItem this class creates, so
		/// all of them run against the same database.
		/// </summary>
		private DBProvider m_oDbProvider		= null;

		#endregion
		
		/// <summary>
		/// Runs InitTemplate immediately; if no row matches the ID, or the joined AMS_Person row is
		/// missing, the string fields stay null and the int fields stay 0, and no error is raised.
		/// </summary>
		public Template( DBProvider dbProvider, string strTemplateID )
		{
			m_oDbProvider		= dbProvider;
			m_strTemplateID		= strTemplateID;

			InitTemplate();
		}
			

		#region public properties
		public string TemplateID
		{
			get
			{
				return m_strTemplateID;
			}
		}

		public string TemplateName
		{
			get
			{
				return m_strTemplateName;
			}
		}

		/// <summary>
		/// Doubles backslashes first and only then prefixes apostrophes, so the added backslashes
		/// are not doubled again: a name of O'Neil\x becomes O\'Neil\\x. Needs TemplateName to be
		/// non-null, otherwise Replace throws.
		/// </summary>
		public string TemplateNameEscaped
		{
			get
			{
				return m_strTemplateName.Replace("\\", "\\\\").Replace("'", "\\'");
			}
		}

		public string TemplateFilePathUrl
		{
			get
			{
				return m_strTemplateFilePathUrl;
			}
		}

		public string TemplateType
		{
			get
			{
				return m_strTemplateType;
			}
		}

		public int DataMajorItemCount
		{
			get
			{
				return m_nDataMajorItemCount;
			}
		}

		public int WorkflowMajorItemCount
		{
			get
			{
				return m_nWFMajorItemCount;
			}
		}

		public string DateCreated
		{
			get
			{
				return m_strDateCreated;
			}
		}

		public string DateModified
		{
			get
			{
				return m_strDateModified;
			}
		}
		
		public string TemplateStatus
		{
			get
			{
				return m_strStatus;
			}
		}

		public string CreatedBy
		{
			get
			{
				return m_strCreatedBy;
			}
		}
				
		public bool IsGlobal
		{
			get
			{
				// Zero and negative values both give false.
				if ( m_nIsGlobal > 0 )
					return true;

				return false;
			}
		}
		
		public string CompanyID
		{
			get
			{
				return m_strCompanyID;
			}
		}

		/// <summary>
		/// Queries on every read; any exception is swallowed and the last cached count, or -1 if
		/// none, is returned.
		/// </summary>
		public int ProjectCount
		{
			get
			{
				try 
				{				
					string strQuery = null;
					// m_strTemplateType holds the same localized term that InitTemplate chose, so
					// deployment templates are counted by the DeploymentTemplateID column and all
					// others by TemplateID.
					if (m_strTemplateType == AdminStudio.Globalization.Language.GetTerm("TERM_Deployment"))
                        strQuery = "SELECT COUNT(*) as cnt FROM AMS_Contracts where DeploymentTemplateID = @TemplateID";
					else
						strQuery = "SELECT COUNT(*) as cnt FROM AMS_Contracts where TemplateID = @TemplateID";

                    IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
                    object obj = m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, new IDataParameter[] { oTemplateIDParam }); 
					if (obj != null )
					{
						m_nProjectCount = Convert.ToInt32(obj);
					}

				} 
				catch{}

				return m_nProjectCount;
			}
		}

		/// <summary>
		/// COUNT(ApplicationLName) skips rows whose ApplicationLName is NULL, so such applications
		/// are not counted; errors are swallowed like in ProjectCount.
		/// </summary>
		public int ApplicationCount
		{
			get 
			{
				try 
				{
                    string strQuery = "SELECT Count(ApplicationLName) AS cnt FROM AMS_Application where TemplateID = @TemplateID";
                    IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);

                    object obj = m_oDbProvider.ExecuteScalar(CommandType.Text, strQuery, new IDataParameter[] { oTemplateIDParam } );
					if ( obj != null )
					{
						m_nApplicationCount = Convert.ToInt32(obj);
					}
				} 
				catch {}

				return m_nApplicationCount;
			}
		}
	
		#endregion

		#region public methods

		/// <summary>
		/// Returns true only when InternalDelete and Commit both finish without throwing; any
		/// exception is swallowed, a rollback is attempted, and false is returned. The connection
		/// is closed in every case.
		/// </summary>
		public bool Delete()
		{
			DBConnection dbConn = null;
			IDbTransaction dbTransaction = null;

			bool bDeleted = false;
			try 
			{
				dbConn = m_oDbProvider.GetConnection();
				if(dbConn.State != ConnectionState.Open)
				{
					dbConn.Open();
				}
				dbTransaction = dbConn.BeginTransaction();
				InternalDelete();
				dbTransaction.Commit();
				bDeleted = true;
			} 
			catch (Exception)
			{
				// A failed rollback is also swallowed, so Delete never throws for database errors.
				try 
				{
					if (dbTransaction != null)
					{
						dbTransaction.Rollback();
					}
				} 
				catch(Exception)
				{
					IDbConnection dbCon = dbTransaction.Connection;
				}
			} 
			finally 
			{
				if(dbConn != null)
				{
					dbConn.Close();
				}
			}
			return bDeleted;
		}

		/// <summary>
		/// Collects contract IDs that use this template in either role (TemplateID or
		/// DeploymentTemplateID); the list may be empty. Exceptions from the query propagate to the
		/// caller, and the reader is closed either way.
		/// </summary>
		public ArrayList GetProjects()
		{
			ArrayList oProjectIDs = null;
			IDataReader dr = null;
			try 
			{
				String strSQLCmd = "SELECT ContractID FROM AMS_Contracts WHERE TemplateID = @TemplateID OR DeploymentTemplateID = @TemplateID";
                IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
                dr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });

				string str;
				oProjectIDs = new ArrayList();
				while (dr != null && dr.Read()) 
				{
					str = Convert.ToString(dr[0]);
					oProjectIDs.Add(str);
				}	
			} 
			finally 
			{
				if(dr != null)
				{
					dr.Close();
				}
			}

			return oProjectIDs;
		}

		/// <summary>
		/// Deletes bottom-up. Dependent projects go first, then rows hanging off minor items, then
		/// minor items, major items, conditions and finally the template row. Every statement
		/// locates its rows through subqueries on the parent tables, so a parent table must still
		/// hold its rows when its children are deleted. Returns true whenever no statement throws.
		/// </summary>
		internal bool InternalDelete()
		{
			// Each project is removed through Project.InternalDelete before the template's own
			// rows, so no contract is left pointing at a deleted template.
			ArrayList oProjectIDs = GetProjects();
			if ( oProjectIDs != null )
			{
				foreach( string ProjectID in oProjectIDs)
				{
					Project OProject = new Project(m_oDbProvider, ProjectID);
					OProject.InternalDelete();
				}
			}
			
			// One parameter object is reused for every statement below.
			IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);

            // These deletes select through AMS_DataMinorItemTpl and AMS_DataMajorItemTpl; if those
            // rows were removed first, the subqueries would match nothing and these rows would be
            // left behind.
            String strSqlCmd = "DELETE AMS_DataMinorItemTextTpl WHERE DataMinorItemID IN\r\n\t\t\t\t\t (SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN \r\n\t\t\t\t\t (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID))";
            m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			// Only details of workflow minor items whose WFMinorItemType is 24 or 25 are deleted
			// here.
			strSqlCmd  = "DELETE AMS_WFMinorItemDetails WHERE WFMinorItemID IN\r\n\t\t\t\t\t (SELECT WFMinorItemID FROM AMS_WFMinorItemTpl WHERE WFMajorItemID IN \r\n\t\t\t\t\t (SELECT wfMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID) AND (WFMinorItemType=24 OR WFMinorItemType=25))";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			strSqlCmd  = "DELETE AMS_LDAPAttributes_DataItem WHERE DataMinorItemID IN\r\n\t\t\t\t\t (SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN \r\n\t\t\t\t\t (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID))";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			strSqlCmd  = "DELETE AMS_ExternalSources_DataItem WHERE DataMinorItemID IN\r\n\t\t\t\t\t (SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN \r\n\t\t\t\t\t (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID))";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			// Validation expressions are matched through the Validation column of the data minor
			// items, so they must go before those items.
			strSqlCmd  = "DELETE AMS_ValidationExpression WHERE ValidationKey IN\r\n\t\t\t\t\t (SELECT Validation FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN \r\n\t\t\t\t\t (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID))";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			// Minor items after everything that references them, then their major items.
			strSqlCmd  = "DELETE FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN (SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			strSqlCmd  = "DELETE FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			// Integration-method params and data items hang off workflow major items, so they are
			// cleared before AMS_WFMajorItemTpl.
			strSqlCmd  = "DELETE FROM AMS_AsintegrationMethod_DataItem_Params WHERE WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			strSqlCmd  = "DELETE FROM [AMS_AsintegrationMethod_DataItem] WHERE WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			strSqlCmd  = "DELETE FROM AMS_WFMinorItemTpl WHERE WFMajorItemID IN (SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			strSqlCmd  = "DELETE FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			// Options are found through their condition, so they are deleted before AMS_Condition.
			strSqlCmd  = "DELETE FROM AMS_ConditionOption WHERE ConditionID IN (SELECT ConditionID FROM AMS_Condition WHERE TemplateID = @TemplateID)";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });
			
			strSqlCmd  = "DELETE FROM AMS_Condition WHERE TemplateID = @TemplateID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			// The template row goes last because every earlier subquery filters by its TemplateID.
			strSqlCmd  = "DELETE FROM AMS_Templates WHERE TemplateID = @TemplateID";
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oTemplateIDParam });

			return true;
		}

		#endregion

		#region private methods
		/// <summary>
		/// Fills the private fields from the template row joined to AMS_Person through UpdatedBy;
		/// the person's UserName becomes CreatedBy. The reader is closed even when reading throws.
		/// </summary>
		private void InitTemplate()
		{
			IDataReader drDetail = null;
			try 
			{
                string strQuery = "SELECT AMS_Templates.*, AMS_Person.UserName FROM AMS_Templates, AMS_Person WHERE AMS_Templates.UpdatedBy=AMS_Person.PersonID AND TemplateID = @TemplateID";
                IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);

                drDetail = m_oDbProvider.ExecuteDatareader(CommandType.Text, strQuery, new IDataParameter[] { oTemplateIDParam });
                // TemplateID is expected to match one row; if several rows came back, the last one
                // read would win.
                while (drDetail != null && drDetail.Read())
				{
					// The as string cast turns a DBNull column into null instead of throwing.
					m_strTemplateName		= drDetail["TemplateName"] as string;
					m_strTemplateFilePathUrl = drDetail["TemplateFilePathURL"] as string;
					
					// Any TemplateType above zero is treated as a deployment template; zero or
					// negative values mean an application template.
					int nDeploymentFlag = Convert.ToInt32(drDetail["TemplateType"]);
					m_strTemplateType = (nDeploymentFlag > 0) ? AdminStudio.Globalization.Language.GetTerm("TERM_Deployment") : AdminStudio.Globalization.Language.GetTerm("TERM_Application");

					object objDataMajorCnt		= (object)drDetail["DataMajorCnt"];
					if ( objDataMajorCnt != null )
					{ 
						m_nDataMajorItemCount	= Convert.ToInt32(objDataMajorCnt);
					}

					object objWFMajorCnt		= (object)drDetail["WFMajorCnt"];
					if ( objWFMajorCnt != null )
					{
						m_nWFMajorItemCount		= Convert.ToInt32(objWFMajorCnt);
					}

					object objCreateDate		=  (object)drDetail["CreateDate"];
					if ( objCreateDate != null )
					{ 
						m_strDateCreated		= Convert.ToString(objCreateDate);
					}

					object objLastUpate			=  (object)drDetail["LastUpdate"];
					if ( objLastUpate != null )
					{
						m_strDateModified		= Convert.ToString(objLastUpate);
					}

					object objStatus			= (object)drDetail["Status"];
					if ( objStatus != null )
					{
						int nStatus				=  Convert.ToInt32(objStatus);
						// Status is reduced to two literal strings: above zero gives Active,
						// anything else Inactive.
						m_strStatus				=  (nStatus > 0) ? "Active" : "Inactive";
					}
					

					object objIsGlobal			= (object)drDetail["IsGlobal"];
					if ( objIsGlobal != null )
					{
						m_nIsGlobal				= Convert.ToInt32(objIsGlobal);
					}

					object objCompanyID			= (object)drDetail["SCompanyID"];
					if ( objCompanyID != null )
					{
						m_strCompanyID			= Convert.ToString(objCompanyID);
					}

					// Comes from AMS_Person through UpdatedBy, so it names the last updater stored
					// on the row.
					m_strCreatedBy				= drDetail["UserName"] as string;
				}
			} 
			finally 
			{
				if(drDetail != null)
				{
					drDetail.Close();
				}
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Writes nFlag as AppStatusID on every application of contracts that use this template in
		/// either role. It then writes nFlag as Disabled on contracts by TemplateID and again by
		/// DeploymentTemplateID. The same number goes into both columns, and the value is placed
		/// into the SQL text as an integer.
		/// </summary>
		public void SetContractDisableFlag(int nFlag)
		{
			IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);

			string strSQLCmd = string.Format("UPDATE AMS_Application SET AppStatusID={0} WHERE ContractID in (SELECT ContractID FROM AMS_Contracts WHERE TemplateID=@TemplateID or DeploymentTemplateID=@TemplateID)", nFlag); 
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });

			strSQLCmd  = string.Format("UPDATE AMS_Contracts SET Disabled={0} WHERE TemplateID=@TemplateID", nFlag);
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });

			strSQLCmd  = string.Format("UPDATE AMS_Contracts SET Disabled={0} WHERE DeploymentTemplateID=@TemplateID", nFlag);
			m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
		}

		#endregion 

		/// <summary>
		/// Returns distinct, non-empty DataMajorItemID strings in SortOrder order; Copy uses this
		/// list to copy each data major item. The Contains check is a linear scan, so duplicates
		/// are dropped while the first position of each ID is kept.
		/// </summary>
		public ArrayList GetDataMajorItems()
		{
			ArrayList DataMajorItemIDs = new ArrayList();
			
			String strSQLCmd = "SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID ORDER BY SortOrder";
			IDataReader dr = null;
			try 
			{
				String strDataMajorItemID = null;
				IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
				dr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
				while ( dr != null && dr.Read() ) 
				{ 
					strDataMajorItemID = Convert.ToString( dr.GetValue( dr.GetOrdinal("DataMajorItemID")));
					if( (strDataMajorItemID != null) && (strDataMajorItemID != String.Empty) )
					{	// strDataMajorItemID could be null or Empty 
						if ( !DataMajorItemIDs.Contains((object)strDataMajorItemID))
						{
							DataMajorItemIDs.Add(strDataMajorItemID);
						}
					}
				}
			} 
			finally 
			{
				if(dr != null)
				{
					dr.Close();
				}
			}
			return DataMajorItemIDs;
		}

		/// <summary>
		/// Like GetDataMajorItems, but builds a DataMajorItem from the reader's current row.
		/// Duplicates are not removed, and rows with an empty ID are skipped.
		/// </summary>
		public List<DataMajorItem> GetDataMajorItems2()
		{
			List<DataMajorItem> dataMajorItems = new List<DataMajorItem>();
			
			string strSQLCmd = "SELECT * FROM AMS_DataMajorItemTpl WHERE TemplateID = @TemplateID ORDER BY SortOrder";
			IDataReader dr = null;
			try 
			{
				String strDataMajorItemID = null;
				IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
				dr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
				while ( dr != null && dr.Read() ) 
				{ 
					strDataMajorItemID = Convert.ToString( dr.GetValue( dr.GetOrdinal("DataMajorItemID")));
					if( (strDataMajorItemID != null) && (strDataMajorItemID != String.Empty) )
					{
						// The reader is passed while positioned on this row, before the next Read
						// moves it.
						dataMajorItems.Add(new DataMajorItem(dr, m_oDbProvider));
					}
				}
			} 
			finally 
			{
				if(dr != null)
				{
					dr.Close();
				}
			}
			return dataMajorItems;
		}

		/// <summary>
		/// Workflow counterpart of GetDataMajorItems: distinct, non-empty WFMajorItemID strings in
		/// SortOrder order.
		/// </summary>
		public ArrayList GetWorkflowMajorItems()
		{
			ArrayList arrayWorkflowMajorItemIDs = new ArrayList();
			
			String strSQLCmd = "SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID ORDER BY SortOrder";
			IDataReader dr = null;
			try 
			{
				String strWFMajorItemID = null;
				IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
				dr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
				while ( dr != null && dr.Read() ) 
				{ 
					strWFMajorItemID = Convert.ToString( dr.GetValue( dr.GetOrdinal("WFMajorItemID")));
					if( (strWFMajorItemID != null) && (strWFMajorItemID != String.Empty) )
					{
						if ( !arrayWorkflowMajorItemIDs.Contains((object)strWFMajorItemID))
						{
							arrayWorkflowMajorItemIDs.Add(strWFMajorItemID);
						}
					}
				}
			} 
			finally 
			{
				if(dr != null)
				{	
					dr.Close();
				}
			}
			return arrayWorkflowMajorItemIDs;
		}

		/// <summary>
		/// Builds a MajorWorkflowItem from each row with a non-empty ID, in SortOrder order,
		/// without removing duplicates.
		/// </summary>
		public List<MajorWorkflowItem> GetWorkflowMajorItems2()
		{
			List<MajorWorkflowItem> workflowMajors = new List<MajorWorkflowItem>();
			
			string strSQLCmd = "SELECT * FROM AMS_WFMajorItemTpl WHERE TemplateID = @TemplateID ORDER BY SortOrder";
			IDataReader dr = null;
			try 
			{
				String strWFMajorItemID = null;
				IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
				dr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
				while ( dr != null && dr.Read() ) 
				{ 
					strWFMajorItemID = Convert.ToString( dr.GetValue( dr.GetOrdinal("WFMajorItemID")));
					if( (strWFMajorItemID != null) && (strWFMajorItemID != String.Empty) )
					{
						workflowMajors.Add(new MajorWorkflowItem(dr, m_oDbProvider));						
					}
				}
			} 
			finally 
			{
				if(dr != null)
				{	
					dr.Close();
				}
			}
			return workflowMajors;
		}

		/// <summary>
		/// Returns false and leaves strNewTemplateID untouched when the template row could not be
		/// inserted. Otherwise it copies data majors, workflow majors and conditions to the new ID,
		/// sets strNewTemplateID and returns true. Results of the per-item copies are not checked,
		/// so true only means the template row was created.
		/// </summary>
		public bool Copy( 
			string strNewTemplateName, 
			string strNewCompanyID, 
			string strUpdateByID, 
			ref string strNewTemplateID)
		{
			bool bRet = false;

			// The new template row must exist first, because every item copy below is given its
			// ID.
			string strCopiedID = InternalCopy(strNewTemplateName,  strNewCompanyID, strUpdateByID);
			if ( strCopiedID != null && strCopiedID.Length > 0 )
			{
				ArrayList arrayDataMajorItemIDs = GetDataMajorItems();
				foreach(object strDataMajorItemID in arrayDataMajorItemIDs)
				{
                    DataMajorItem majorDataItem = new DataMajorItem((string)strDataMajorItemID, m_oDbProvider);
					majorDataItem.Copy(strCopiedID);
				}

				ArrayList arrayWorkflowMajorIDs = GetWorkflowMajorItems();
				foreach(object strWFMajorItemID in arrayWorkflowMajorIDs)
				{
                    MajorWorkflowItem majorWorkflowItem = new MajorWorkflowItem((string)strWFMajorItemID, m_oDbProvider);
					majorWorkflowItem.Copy(strCopiedID);
				}

				// Conditions are copied one by one, each receiving a fresh condition ID under the
				// new template.
				ArrayList arrayConditionIDs = GetConditionItems();
                foreach (string strConditionID in arrayConditionIDs)
				{
					CopyCondition(strCopiedID, strConditionID);
				}

				bRet = true;
				strNewTemplateID = strCopiedID;
			}
			return bRet;
		}

		/// <summary>
		/// Inserts a copy of this template's row under a new provider-generated ID, with a new
		/// name, a new company and the given updater. Both dates come from
		/// DateTimeHelper.GetUniversalDateTime. Counts, file path and type are copied from the
		/// source row. Columns not listed, such as Status and IsGlobal, are left to the table's
		/// defaults. Returns the new ID, or null when no row was inserted, for example when the
		/// source ID no longer exists.
		/// </summary>
		private string InternalCopy(string strNewTemplateName, string strNewCompanyID, string strUpdateByID)
		{
			string strID    = m_oDbProvider.GetNewID().ToString();
			string strSqlCmd  = "INSERT Into AMS_Templates (" +
				"	TemplateID, TemplateName, DataMajorCnt, WFMajorCnt, " +
				"	CreateDate, LastUpdate, UpdatedBy, TemplateFilePathURL, " +
				"	SCompanyID, TemplateType ) SELECT " +
				"	@NewTemplateID, @NewTemplateName, DataMajorCnt, WFMajorCnt, " +
				"	@CreateDate, @LastUpdate,  @UpdatedBy, TemplateFilePathURL, " +
				"	@NewCompanyID, TemplateType " +
				"	FROM AMS_Templates  " +
				
				"	WHERE TemplateID = @TemplateID ";

			IDataParameter[] oParams = new IDataParameter[] {
				m_oDbProvider.CreateParameter("@NewTemplateID", strID),
				m_oDbProvider.CreateParameter("@NewTemplateName", strNewTemplateName),
				m_oDbProvider.CreateParameter("@CreateDate", AdminStudio.Data.DateTimeHelper.GetUniversalDateTime()),
				m_oDbProvider.CreateParameter("@LastUpdate", AdminStudio.Data.DateTimeHelper.GetUniversalDateTime()),
				m_oDbProvider.CreateParameter("@UpdatedBy", strUpdateByID),
				m_oDbProvider.CreateParameter("@NewCompanyID", strNewCompanyID),
				m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID) };

			if ( m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, oParams) > 0 )
				return strID;

			return null;
		}

		/// <summary>
		/// Copies one condition row and its options under a new condition ID and template ID.
		/// Returns the new ID only if both inserts affect rows, so a condition without options
		/// returns null even though its row was inserted.
		/// </summary>
		private string CopyCondition(string strNewTemplateID, string  strOldConditionID)
		{
			string strID    = m_oDbProvider.GetNewID().ToString();
			// INSERT without a column list: the selected values must match AMS_Condition's column
			// order exactly.
			string	strSqlCmd  = "INSERT Into AMS_Condition SELECT " +
				"@NewConditionID, @NewTemplateID, DataOrWF, MajorItemID, MajorSortOrder, MinorItemID, MinorSortOrder, ItemName " +
				"FROM AMS_Condition WHERE ConditionID = @OldConditionID ";

			IDataParameter oNewConditionIDParam = m_oDbProvider.CreateParameter("@NewConditionID", strID);
			IDataParameter oNewTemplateIDParam = m_oDbProvider.CreateParameter("@NewTemplateID", strNewTemplateID);
			IDataParameter oOldConditionIDParam = m_oDbProvider.CreateParameter("@OldConditionID", strOldConditionID);

			if ( m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oNewConditionIDParam, oNewTemplateIDParam, oOldConditionIDParam }) > 0 )
			{
				// Reuses the parameter objects from the first insert, so both rows share the same
				// new condition ID.
				strSqlCmd  = "INSERT Into AMS_ConditionOption SELECT " +
					"@NewConditionID, nIndex, OptionContent " +
					"FROM AMS_ConditionOption WHERE ConditionID = @OldConditionID ";

				if ( m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSqlCmd, new IDataParameter[] { oNewConditionIDParam, oOldConditionIDParam }) > 0 )
				{
					return strID;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns distinct, non-empty ConditionIDs of this template in no particular order, since
		/// the query has no ORDER BY.
		/// </summary>
		public ArrayList GetConditionItems()
		{
			ArrayList arrayConditionIDs = new ArrayList();
			
			string strSQLCmd = "SELECT ConditionID FROM AMS_Condition WHERE TemplateID = @TemplateID";
			IDataReader dr = null;
			try 
			{ 
				string strConditionID = null;
				IDataParameter oTemplateIDParam = m_oDbProvider.CreateParameter("@TemplateID", m_strTemplateID);
				dr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQLCmd, new IDataParameter[] { oTemplateIDParam });
				while ( dr != null && dr.Read() ) 
				{ 
					strConditionID = Convert.ToString( dr.GetValue(dr.GetOrdinal("ConditionID")));
					if( (strConditionID != null) && (strConditionID != String.Empty) )
					{	// strConditionID could be null or Empty 
						if ( !arrayConditionIDs.Contains((object)strConditionID))
						{
							arrayConditionIDs.Add(strConditionID);
						}
					}
				}
			} 
			finally 
			{
				if(dr != null)
				{	
					dr.Close();
				}
			}
			return arrayConditionIDs;
		}
	}   
}
