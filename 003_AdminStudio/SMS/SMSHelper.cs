/*
 * Reads and removes SMS package records in the database and parses SMS name strings. Callers set a
 * data source type and connection string through the three-argument constructor or SetDatabaseInfo
 * before using any database method. GetDBProvider checks both settings and builds a new DBProvider
 * on each call. Database methods catch every exception, log it through the TraceLog when one was
 * given, and return an empty string or simply stop instead of throwing.
 */
using System;
using System.Data;
using AdminStudio.Trace;
using AdminStudio.Data;

namespace AdminStudio.SMS
{
	public class SMSHelper
	{
		#region class members
		TraceLog m_traceObj;
		DBEntityBase.enDataSourceType m_dsType;
		string m_strDBConn;
		string	m_StrEdition;
		
		public string Edition
		{
			get { return m_StrEdition; }
			set { m_StrEdition = value; }
		}
		#endregion


		#region Constructor
		/// <summary>
		/// This constructor leaves the connection string null, so database methods fail until
		/// SetDatabaseInfo is called. The failure is caught and logged.
		/// </summary>
		public SMSHelper(TraceLog traceObj)
		{
			m_traceObj = traceObj;
		}

		public SMSHelper(TraceLog traceObj, DBEntityBase.enDataSourceType	dsType, string strConn)
		{
			m_traceObj = traceObj;
			m_dsType = dsType;
			m_strDBConn = strConn;
		}
		#endregion

		#region Public functions

		public void SetDatabaseInfo(DBEntityBase.enDataSourceType dsType, string strConn)
		{
			m_dsType = dsType;
			m_strDBConn = strConn;
		}

		public void DeletePackageFromDB(int nPackageInternalID)
		{

			try
			{	
				if (m_traceObj != null)
					m_traceObj.LogVerbose("Entered in DeletePackageFromDB() of SMSHelper.cs");

				DBProvider objDB = GetDBProvider();

				if (objDB == null)
					return;

				// Rows for this ID in the other tables go first, and the AMS_SMSPackageProperties
				// row goes last. An exception stops the remaining statements and is only logged.
				string strCommand = string.Format("DELETE from AMS_SMSProgramOSDetails " +
					"WHERE ProgramInternalID_={0}", nPackageInternalID);
				objDB.ExecuteNonQuery(CommandType.Text, strCommand);
				
				strCommand = string.Format("DELETE from AMS_SMSPrograms " +
					"WHERE PackageInternalID_={0}", nPackageInternalID);
				objDB.ExecuteNonQuery(CommandType.Text, strCommand);

				strCommand = string.Format("DELETE from AMS_SMSAdvertisements " +
					"WHERE PackageInternalID_={0}", nPackageInternalID);
				objDB.ExecuteNonQuery(CommandType.Text, strCommand);

				strCommand = string.Format("DELETE from AMS_SMSAccessAccounts " +
					"WHERE PackageInternalID_={0}", nPackageInternalID);
				objDB.ExecuteNonQuery(CommandType.Text, strCommand);

				strCommand = string.Format("DELETE from AMS_SMSDistributionPoints " +
					"WHERE PackageInternalID_={0}", nPackageInternalID);
				objDB.ExecuteNonQuery(CommandType.Text, strCommand);

				strCommand = string.Format("DELETE from AMS_SMSPackageProperties " +
					"WHERE PackageInternalID={0}", nPackageInternalID);
				objDB.ExecuteNonQuery(CommandType.Text, strCommand);
			}
			catch (Exception exc)
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("Exception: {0} in DeletePackageFromDB() of SMSHelper.cs", exc.Message));
			}
		}

		private DBProvider  GetDBProvider()
		{
			DBProvider  objDB = null;

			if (!DBEntityBase.IsValidDataSource(m_dsType))
			{
				if (m_traceObj != null)
					m_traceObj.LogError("Invalid Data source type in GetDBProvider() of SMSHelper.cs");
				return objDB;
			}

			// Connection strings shorter than two characters count as missing.
			if(m_strDBConn.Length<2)
			{
				if(m_traceObj != null)
					m_traceObj.LogError("Invalid Connection string in GetDBProvider() of SMSHelper.cs");
				return objDB;
			}

			objDB = new DBEntityBase(m_dsType,m_strDBConn,m_traceObj).GetDBProvider();
			
			if (objDB == null)
			{
				if (m_traceObj != null)
					m_traceObj.LogError("Unable to get DBProvider object in GetDBProvider() of SMSHelper.cs");
			}

			return objDB;
		}

		public string GetSMSPackageID(int nPackageInternalID)
		{
			string strSMSPackageID = "";
			
			try
			{
				if (m_traceObj != null)
					m_traceObj.LogVerbose("Entered in GetSMSPackageID() of SMSHelper.cs");
				
				// Zero is treated as no package and yields an empty string without querying.
				if (nPackageInternalID == 0)
				{
					if (m_traceObj != null)
						m_traceObj.LogError("Invalid InternalPackageID passed in GetSMSPackageID() of SMSHelper.cs");
					return strSMSPackageID;
				}

				DBProvider  objDB = GetDBProvider();
				
				if (objDB == null)
					return strSMSPackageID;

				string strCommand =
					String.Format("SELECT SMSPackageID FROM AMS_SMSPackageProperties " +
					"WHERE PackageInternalID={0}", nPackageInternalID);

				strSMSPackageID = (string)objDB.ExecuteScalar(CommandType.Text,strCommand);
				// A null result becomes an empty string so the Trim below cannot throw.
				if (strSMSPackageID == null)
					strSMSPackageID = "";
			}
			catch (Exception exc)
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("Exception: {0} in GetSMSPackageID() of SMSHelper.cs", exc.Message));
			}
			
			return strSMSPackageID.Trim();
		}


		public string GetPackageName(int nPackageInternalID)
		{
			string strPackageName="";

			try
			{
				if (m_traceObj != null)
					m_traceObj.LogVerbose("Entered in GetPackageName() of SMSHelper.cs");
				if (nPackageInternalID == 0)
				{
					if (m_traceObj != null)
						m_traceObj.LogError("Invalid InternalPackageID passed in GetPackagName() of SMSHelper.cs");
					return strPackageName;
				}

				if (!DBEntityBase.IsValidDataSource(m_dsType))
				{
					if (m_traceObj != null)
						m_traceObj.LogError("Invalid Data source type in GetPackagName() of SMSHelper.cs");
					return strPackageName;
				}

				if(m_strDBConn.Length<2)
				{
					if(m_traceObj != null)
						m_traceObj.LogError("Invalid Connection string in GetPackagName() of SMSHelper.cs");
					return strPackageName;
				}
				
				DBProvider objDB = new DBEntityBase(m_dsType,m_strDBConn,m_traceObj).GetDBProvider();


				string strCommand =
					String.Format("SELECT AppCatalogID_ FROM AMS_SMSPackageProperties " +
					"WHERE PackageInternalID={0}", nPackageInternalID);

				string strAppCatalogID = (string)objDB.ExecuteScalar(CommandType.Text,strCommand);
							
				// The catalog ID decides where the name is looked up: a value that parses as a
				// Guid is taken as an application ID, and anything else as a numeric row ID. For
				// example, a value of 42 queries cstblPackage for RowID 42. A null ID throws
				// ArgumentNullException, which only the outer catch handles, giving an empty name.
				bool	isSccmPackageId = true;
				try
				{
					Guid guid = new Guid(strAppCatalogID);
					isSccmPackageId = false;
				}
				catch(FormatException)
				{
				}				
				// When Edition equals "LTD", the SMSPackage table is used whatever the ID looks
				// like. In the numeric branch, an ID that is neither numeric nor a Guid makes
				// Convert.ToInt64 throw, and the method returns an empty string.
				if(Edition.Equals("LTD"))
				{
					// Single quotes are doubled so the ID stays inside its SQL string literal.
					strCommand =
						String.Format("SELECT PackageName  FROM SMSPackage " + 
						" where PackageId='{0}'", strAppCatalogID.Replace("'", "''"));
				}
				else if(isSccmPackageId)
				{
					//Cache may not have not  been refreshed. So check in the database itself
					strCommand =
						String.Format("Select ProductName FROM cstblPackage WHERE \"RowID\" = {0}", 
						Convert.ToInt64(strAppCatalogID));
				}
				else
				{                       
					strCommand =
						String.Format("Select ApplicationLName FROM AMS_Application WHERE ApplicationID = '{0}'", 
						strAppCatalogID.Replace("'", "''"));
				}
						

				strPackageName = (string)objDB.ExecuteScalar(CommandType.Text,strCommand);					
					
				if (strPackageName.Length < 1 && m_traceObj != null)
				{					
						m_traceObj.LogError("Invalid strPackageName in GetPackageName() of SMSHelper.cs");
				}
			}
			catch (Exception exc)
			{
				if (m_traceObj != null)
					m_traceObj.LogError(string.Format("Exception: {0} in GetPackageName() of SMSHelper.cs",exc.Message));
			}

			return strPackageName;
		}

		public string ParseSMSDisplayName(string strSMSDisplayName)
		{
			// Strings of eight characters or fewer come back unchanged, and longer ones lose their
			// first eight characters and their last one. For example, a twelve-character input
			// gives the three characters at positions 8 to 10.
			string strResult = strSMSDisplayName;

			if (strSMSDisplayName.Length > 8)
			{
				strResult	=	strSMSDisplayName.Remove(0,8);
				if (strSMSDisplayName.Length>0)
					strResult = strResult.Remove(strResult.Length-1,1);
			}
			return strResult;
		}

		public string ParseSMSSiteCode(string strSMSSiteCode)
		{
			// Drops the first nine characters. A string shorter than nine makes Remove throw
			// ArgumentOutOfRangeException, which is not caught here.
			return strSMSSiteCode.Remove(0,9);
		}
		#endregion

	}//class
}//namespace
