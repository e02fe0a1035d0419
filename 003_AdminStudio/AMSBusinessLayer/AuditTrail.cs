/*
 * Represents one row of AMS_AuditTrail and saves it through a DBProvider. One constructor starts a
 * new entry from an audit type code, fills in its table and field label through
 * InitAuditTableInfo, and marks it dirty. The other constructor loads an existing entry by ID
 * through InitAuditTrailObject and leaves it clean. Property setters raise the dirty flag. Update
 * writes only while that flag is set, calling UpdateData, which inserts when no ID is known yet
 * and updates otherwise, inside an optional transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

using AdminStudio.Data;

namespace AMSBusinessLayer
{
	public class AuditTrail 
	{
		private string m_strAuditTrailID;
		private AuditTypeCode m_eAuditType;
		private string m_strAuditTable;
		private string m_strAuditField;
		private string m_strPrimaryKey;
		private string m_strApplicationID;
		private string m_strChangedBy;
		/// <summary>
		/// Filled when an entry is loaded; UpdateData stores the current time instead of this
		/// value.
		/// </summary>
		private DateTime m_strChangedDate;
		private string m_strComment;
		private string m_strOldValue;
		private string m_strNewValue;
		private string m_strIssueID;
		private string m_strIterationCount;
		private bool m_bIsDirty;//Flag to determine whether something needs to be updated.
		/// <summary>
		/// Set by Update from a caught exception's message; a failing rollback's message then
		/// overwrites it.
		/// </summary>
		private string m_strErrorMessage = "";
		private DBProvider m_oDbProvider;

		/// <summary>
		/// Starts a new, unsaved entry. The ID stays null so the first Update inserts, and the
		/// audit type decides AuditTable and AuditField.
		/// </summary>
		public AuditTrail(DBProvider dbProvider, AuditTypeCode eAuditCode, string strPrimaryKeyID, 
			string strApplicationID, string strLoggedUserID)
		{
			m_oDbProvider = dbProvider;
			m_eAuditType = eAuditCode;
			m_strPrimaryKey = strPrimaryKeyID;
			m_strApplicationID = strApplicationID;
			m_strChangedBy = strLoggedUserID;
			InitAuditTableInfo();
			m_bIsDirty = true;
		}

		/// <summary>
		/// Loads an existing entry. Loading assigns fields directly rather than through setters, so
		/// the dirty flag stays false and Update writes nothing until a setter is used. If no row
		/// has this ID, every other field keeps its default.
		/// </summary>
		public AuditTrail(DBProvider dbProvider, string strAuditTrailID)
		{
			m_oDbProvider = dbProvider;
			m_strAuditTrailID = strAuditTrailID;
			InitAuditTrailObject();
		}


		public string AuditTrailID
		{
			get
			{
				return m_strAuditTrailID;
			}
		}

		public AuditTypeCode AuditType
		{
			get
			{
				return m_eAuditType;
			}
		}

		public string AuditTable
		{
			get
			{
				return m_strAuditTable;
			}
			set
			{
				m_strAuditTable = value;
				m_bIsDirty = true;
			}
		}

		public string AuditField
		{
			get
			{
				return m_strAuditField;
			}
			set
			{
				m_strAuditField = value;
				m_bIsDirty = true;
			}
		}

		public string PrimaryKey
		{
			get
			{
				return m_strPrimaryKey;
			}
		}

		public string ApplicationID
		{
			get
			{
				return m_strApplicationID;
			}
		}

		public string ChangedBy
		{
			get
			{
				return m_strChangedBy;
			}
			set
			{
				m_strChangedBy = value;
				m_bIsDirty = true;
			}
		}


		public DateTime ChangedDate
		{
			get
			{
				return m_strChangedDate;
			}
			set
			{
				m_strChangedDate = value;
				m_bIsDirty = true;
			}
		}

		public string Comment
		{
			get
			{
				return m_strComment;
			}
			set
			{
				m_strComment = value;
				m_bIsDirty = true;
			}
		}

		public string IssueID
		{
			get
			{
				return m_strIssueID;
			}
			set
			{
				m_strIssueID = value;
				m_bIsDirty = true;
			}
		}

		public string IterationCount
		{
			get
			{
				return m_strIterationCount;
			}
			set
			{
				m_strIterationCount = value;
				m_bIsDirty = true;
			}
		}

		public string OldValue
		{
			get
			{
				return m_strOldValue;
			}
			set
			{
				m_strOldValue = value;
				m_bIsDirty = true;
			}
		}

		public string NewValue
		{
			get
			{
				return m_strNewValue;
			}
			set
			{
				m_strNewValue = value;
				m_bIsDirty = true;
			}
		}

		#region Methods
		/// <summary>
		/// Maps the audit type to the table and label recorded with the entry. AppNameChange is
		/// recorded against AMS_Application and every other listed type against
		/// AMS_ApplicationItem. An unlisted type leaves both null, and UpdateData then stores a
		/// null AuditField.
		/// </summary>
		private void InitAuditTableInfo()
		{
			
			switch(m_eAuditType) 
			{
				case AuditTypeCode.WFStep_Begin:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "WorkFlow Step Begin";
				}
					break;
				case AuditTypeCode.WFStep_Complete:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "WorkFlow Step Complete";
				}
					break;
				case AuditTypeCode.WFStep_Cancel:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "WorkFlow Step Canceled";
				}
					break;
				case AuditTypeCode.WFPhase_Begin:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "WorkFlow Phase Begin";
				}
					break;
				case AuditTypeCode.WFPhase_Complete:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "WorkFlow Phase Complete";
				}
					break;
				case AuditTypeCode.WFPhase_Cancel:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "WorkFlow Phase Canceled";
				}
					break;
				case AuditTypeCode.DataSubmit_Begin:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Submission Begin";
				}
					break;
				case AuditTypeCode.DataSubmit_Complete:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Submission Complete";
				}
					break;
				case AuditTypeCode.DataAccept_Begin:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Acceptance Begin";
				}
					break;
				case AuditTypeCode.DataAccept_Complete:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Acceptance Complete";
				}
					break;
				case AuditTypeCode.DataAccept_Cancel:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Acceptance Canceled";
				}
					break;
				case AuditTypeCode.DataReject:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Rejected";
				}
					break;
				case AuditTypeCode.WFStepRollback_User:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Rollback by User";
				}
					break;
				case AuditTypeCode.WFStepRollback_System:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Rollback by System";
				}
					break;
				case AuditTypeCode.DataEdit:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Editing Data";
				}
					break;
				case	AuditTypeCode.DataChange:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "Data Changed";
				}
					break;
				case	AuditTypeCode.AppNameChange:
				{
					m_strAuditTable = "AMS_Application";
					m_strAuditField = "Application Name Change";
				}
					break;
				case AuditTypeCode.SLA_Stop:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "SLA Clock Stopped";
				}
					break;
				case AuditTypeCode.SLA_Start:
				{
					m_strAuditTable = "AMS_ApplicationItem";
					m_strAuditField = "SLA Clock Started";
				}
					break;
				default:
				{
				}
				break;
			}
		}


		/// <summary>
		/// Reads the row for AuditTrailID. The "as string" casts give null for database nulls. The
		/// optional columns are assigned only when not DBNull, so otherwise they keep their current
		/// values, which are null for a just-constructed object. A string ChangedDate is parsed
		/// with the invariant culture, so the result does not depend on the thread's culture.
		/// </summary>
		private void InitAuditTrailObject()
		{
			IDataReader rdr = null;
			try
			{
				string cmd = @"SELECT * FROM AMS_AuditTrail WHERE AuditTrailID = @AuditTrailID";
				IDataParameter param = m_oDbProvider.CreateParameter("@AuditTrailID", this.AuditTrailID);
				rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, cmd, param);
				while(rdr != null && rdr.Read())
				{
					m_eAuditType = (AuditTypeCode)rdr["AuditTypeCode"];
					m_strAuditTable = rdr["AuditTable"] as string;
					m_strPrimaryKey = rdr["AuditTablePK"] as string;
					m_strApplicationID = rdr["ApplicationID"] as string;
					m_strChangedBy = rdr["ChangedBy"] as string;
                    m_strChangedDate = Convert.ToDateTime(rdr["ChangedDate"], DateTimeFormatInfo.InvariantInfo);
					object oComment = rdr["Comment"];
					if(!Convert.IsDBNull(oComment)) 
						m_strComment = Convert.ToString(oComment);

					object oOldValue = rdr["OldValue"];
					if(!Convert.IsDBNull(oOldValue)) 
						m_strOldValue = Convert.ToString(oOldValue);

					object oNewValue = rdr["NewValue"];
					if(!Convert.IsDBNull(oNewValue)) 
						m_strNewValue = Convert.ToString(oNewValue);
					object oAuditField = rdr["AuditField"];
					if(!Convert.IsDBNull(oAuditField))
						m_strAuditField = Convert.ToString(oAuditField);
					object oIssueID = rdr["IssueID"];
					if(!Convert.IsDBNull(oIssueID))
						m_strIssueID = Convert.ToString(oIssueID);
					object oIterationCount = rdr["IterationCount"];
					if(!Convert.IsDBNull(oIterationCount))
						m_strIterationCount = Convert.ToString(oIterationCount);

				}
			}
			finally
			{
				if(rdr != null) 
					rdr.Close();
			}
		}

		/// <summary>
		/// Saves the entry if dirty and returns whether a row was written; a clean entry returns
		/// false without touching the database. Exceptions are not passed to the caller: the
		/// message goes to m_strErrorMessage and false is returned. The flag is not cleared on
		/// success, so a second call writes again, this time as an UPDATE because the ID is now
		/// known.
		/// </summary>
		public bool Update(bool bStartTransaction)
		{
			bool bResult = false;
			if(!m_bIsDirty) 
				return bResult;

			DBConnection dbConnection = null;
			IDbTransaction dbTransaction = null;
			bool bWeOpen = false;
			try
			{
				dbConnection = m_oDbProvider.GetConnection();
				// The connection is opened only when it is not already open. bWeOpen records this
				// so that the finally block closes only a connection this method opened, leaving a
				// caller's open connection as it was.
				if(dbConnection.State != ConnectionState.Open)					
				{
					dbConnection.Open();
					bWeOpen = true;
				}

				// With bStartTransaction false no transaction is begun here, and the commit and
				// rollback below are skipped.
				if(bStartTransaction)
					dbTransaction = dbConnection.BeginTransaction();

				bResult = UpdateData();

				// A write that affects zero rows counts as failure and rolls the transaction back.
				if(dbTransaction != null) 
				{
					if(bResult) 
						dbTransaction.Commit();
					else 
						dbTransaction.Rollback();
				}
			}
			catch(Exception exc)
			{
				// The rollback is wrapped so that a failing rollback does not escape either.
				try 
				{
					m_strErrorMessage = exc.Message;
					if(dbTransaction != null) dbTransaction.Rollback();
				}
				catch(Exception exrb)
				{
					m_strErrorMessage = exrb.Message;
					if(dbTransaction != null)
					{
						IDbConnection cn = dbTransaction.Connection;
					}
				}
			}
			finally 
			{
				if(dbConnection != null && bWeOpen) dbConnection.Close();
			}
			return bResult;
		}

		/// <summary>
		/// Writes all thirteen fields in one statement: an UPDATE by the known ID, or an INSERT
		/// with a fresh ID from GetNewID. The new ID is kept only when a row was affected, so after
		/// a failed insert the object is still new, and a retry inserts with another ID.
		/// </summary>
		private bool UpdateData()
		{
			string strCommand = null;
			object strAuditTrailID = null;
			if(this.AuditTrailID != null)
			{
				// Do an update
				strAuditTrailID = this.AuditTrailID;
				// Comment is written in double quotes as a delimited identifier. Its parameter is
				// named @Komment, which must match the name created at index 12.
				strCommand = @"UPDATE AMS_AuditTrail SET AuditTypeCode = @AuditTypeCode, AuditTable = @AuditTable, AuditField = @AuditField, AuditTablePK = @AuditTablePK, ApplicationID = @ApplicationID, IssueID = @IssueID, ChangedDate = @ChangedDate, ChangedBy = @ChangedBy, OldValue = @OldValue, NewValue = @NewValue, IterationCount = @IterationCount, ""Comment"" = @Komment WHERE AuditTrailID = @AuditTrailID";
			}
			else 
			{
				strAuditTrailID = m_oDbProvider.GetNewID();
				strCommand = @"INSERT INTO AMS_AuditTrail (AuditTrailID, AuditTypeCode, AuditTable, AuditField, AuditTablePK, ApplicationID, IssueID, ChangedDate, ChangedBy, OldValue, NewValue, IterationCount, ""Comment"" )VALUES (@AuditTrailID, @AuditTypeCode, @AuditTable, @AuditField, @AuditTablePK, @ApplicationID, @IssueID, @ChangedDate, @ChangedBy, @OldValue, @NewValue, @IterationCount, @Komment)";
			}
			

			// Parameter slots are fixed by index. Nullable string fields are sent as DBNull.Value
			// when null so the column gets SQL NULL, while table, key, application and user values
			// are passed as they are.
			IDataParameter[] commandParams = new IDataParameter[13];
			commandParams[0] = m_oDbProvider.CreateParameter("@AuditTrailID", strAuditTrailID);
			commandParams[1] = m_oDbProvider.CreateParameter("@AuditTypeCode", this.AuditType);
			commandParams[2] = m_oDbProvider.CreateParameter("@AuditTable", this.AuditTable);
			if(this.AuditField == null)
			{
				commandParams[3] = m_oDbProvider.CreateParameter("@AuditField", DBNull.Value);
			}
			else
			{
				commandParams[3] = m_oDbProvider.CreateParameter("@AuditField", this.AuditField);
			}
			commandParams[4] = m_oDbProvider.CreateParameter("@AuditTablePK", this.PrimaryKey);
			commandParams[5] = m_oDbProvider.CreateParameter("@ApplicationID", this.ApplicationID);
			if(this.IssueID == null)
			{
				commandParams[6] = m_oDbProvider.CreateParameter("@IssueID", DBNull.Value);
			}
			else 
			{
				commandParams[6] = m_oDbProvider.CreateParameter("@IssueID", this.IssueID);
			}
			// The stored date is the current time from DateTimeHelper.GetUniversalDateTimeEx, set
			// on a DateTime-typed parameter; the ChangedDate property plays no part here.
			commandParams[7] = m_oDbProvider.CreateParameter("@ChangedDate", DbType.DateTime,
				ParameterDirection.Input);
			commandParams[7].Value = AdminStudio.Data.DateTimeHelper.GetUniversalDateTimeEx();
			commandParams[8] = m_oDbProvider.CreateParameter("@ChangedBy", this.ChangedBy);
			if(this.OldValue == null)
			{
				commandParams[9] = m_oDbProvider.CreateParameter("@OldValue", DBNull.Value);
			}
			else
			{
				commandParams[9] = m_oDbProvider.CreateParameter("@OldValue", this.OldValue);
			}
			if(this.NewValue == null)
			{
				commandParams[10] = m_oDbProvider.CreateParameter("@NewValue", DBNull.Value);
			}
			else
			{
				commandParams[10] = m_oDbProvider.CreateParameter("@NewValue", this.NewValue);
			}
			if(this.IterationCount == null)
			{
				commandParams[11] = m_oDbProvider.CreateParameter("@IterationCount", DBNull.Value);
			}
			else
			{
				commandParams[11] = m_oDbProvider.CreateParameter("@IterationCount", this.IterationCount);
			}
			if(this.Comment == null)
			{
				commandParams[12] = m_oDbProvider.CreateParameter("@Komment", DBNull.Value);
			}
			else
			{
				commandParams[12] = m_oDbProvider.CreateParameter("@Komment", this.Comment);
			}

			int iRowAffected = m_oDbProvider.ExecuteNonQuery(CommandType.Text, strCommand, commandParams);
			if(iRowAffected > 0) 
			{
				// Convert.ToString stores the ID as a string whatever type GetNewID returned.
				m_strAuditTrailID = Convert.ToString(strAuditTrailID);
				return true;
			}
			return false;
		}
		#endregion

	}
}
