/*
 * Two static lookups against AMS_Company: the ID of the company named AMS_SYSTEM, and the IDs of
 * every company.
 */
using System;
using System.Data;
using System.Collections;

using AdminStudio.Data;

namespace AMSBusinessLayer
{
	/// <summary>
	/// Summary description for DataManager.
	/// </summary>
	public class DataManager
	{
		public DataManager()
		{
		}
		
		public static string GetAMSSystemCompanyID(DBProvider dbProvider)
		{
			string sSql;
			object vRet ;
			string companyID ; 

			companyID = null;
			// Returns null when no company has that name.
			sSql = "SELECT CompanyID FROM AMS_Company where CompanyName = '" + "AMS_SYSTEM" + "'";

			vRet = dbProvider.ExecuteScalar(CommandType.Text, sSql);
			if (vRet != null)
				companyID = vRet.ToString();

			return companyID;
		}

		public static ArrayList GetAllCompanies(DBProvider dbProvider)
		{
			ArrayList companyList;
			IDataReader dataReader = null;
			string sSql;

			try
			{
				companyList = new ArrayList();

				sSql = "SELECT CompanyID FROM AMS_Company";
				dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSql); 

				// Gives an empty list when the table has no rows; finally closes the reader even
				// if reading fails.
				while(dataReader.Read())
					companyList.Add(Convert.ToString(dataReader[0]));
			}
			finally
			{
				if(dataReader != null)
					dataReader.Close();
			}
			return companyList;
		}
	}	
}
