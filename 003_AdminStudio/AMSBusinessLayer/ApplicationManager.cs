/*
 * Reads application data through the DBProvider passed to the constructor, which every method
 * shares. Three methods return lists of application ID strings: applications of a company scope
 * that have no assignment rows, those that have at least one, and those a person holds under given
 * roles. GetAppListByTemplateID gets a table of applications from GetAppListByAppFamily. It then
 * widens that table with one percentage column per workflow major item of the template, filled by
 * per-cell queries against AMS_ApplicationItem, and returns it inside a DataSet.
 */
using System;
using System.Data;
using System.Collections;

using AdminStudio.Data;
using AdminStudio.Trace;

namespace AMSBusinessLayer
{
	public class ApplicationManager
	{
		/// <summary>
		/// Provider used for every query and parameter in this class; it is set once in the
		/// constructor and never replaced.
		/// </summary>
		private DBProvider m_oDbProvider;
		public ApplicationManager(DBProvider dbProvider)
		{
			m_oDbProvider = dbProvider;
		}

		/// <summary>
		/// Returns IDs of applications that meet three conditions: their status is active, their
		/// company is strCompanyID itself or a company that AMS_ServiceCompanyJoin links to
		/// strCompanyID as service company, and they have no row in AMS_AppAssignments. Exceptions
		/// are logged, not thrown. The caller then gets the IDs read so far, or null if the failure
		/// came before the list was created. An empty list means the query ran and matched nothing.
		/// </summary>
		public ArrayList GetUnAssignedApplications(string strCompanyID)
		{
			IDataReader rdr = null;
			ArrayList appIDs = null;
			try 
			{
				string cmd = @"SELECT DISTINCT ApplicationID FROM AMS_Application, AMS_ApplicationStatus " +
					@"WHERE (AMS_ApplicationStatus.StatusID = AMS_Application.AppStatusID) " +
					@"AND (AMS_ApplicationStatus.IsActive = 1) " +
					@"AND CompanyID IN " +
					@"(SELECT DISTINCT a.CompanyID FROM AMS_Company a, AMS_ServiceCompanyJoin b " +
					@"WHERE a.CompanyID = @CompanyID OR " +
					@"(a.CompanyID = b.CompanyID AND b.ServiceCompanyID = @CompanyID)) AND " +
					@"ApplicationID NOT IN (SELECT DISTINCT ApplicationID FROM AMS_AppAssignments)";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", strCompanyID);
				rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, cmd, param);
				appIDs = new ArrayList();
				// A null reader skips the loop, so the list is returned empty.
				while (rdr != null && rdr.Read())
				{
					appIDs.Add(Convert.ToString(rdr[0]));
				}
			}
			catch(Exception exc)
			{
				WebTrace traceObject = WebTrace.Instance;
				traceObject.LogError("AMSBusinessLayer.ApplicationManager GetUnAssignedApplications() caused an Exception :" + exc.Message);
			}
			finally
			{
				if(rdr != null) 
					rdr.Close();
			}
			return appIDs;
		}

		/// <summary>
		/// Returns IDs of applications assigned to strPersonID under any of personRoles. With null
		/// or empty personRoles no query runs and null is returned, which is also the value
		/// returned when an exception is logged before the list exists.
		/// </summary>
		public ArrayList GetAssignedApplications(string strPersonID, string[] personRoles)
		{
			IDataReader rdr = null;
			ArrayList appIDs = null;
			try 
			{
				string conditionClause = "";
				if(personRoles != null && personRoles.Length > 0)
				{
					// Slot 0 is kept for @PersonID, so role parameters go in at index iRole + 1.
					// Example: roles {"A","B"} put @RoleID0 at [1] and @RoleID1 at [2], and the
					// clause becomes "@RoleID0, @RoleID1".
					IDataParameter[] commandParams = new IDataParameter[personRoles.Length + 1];
					int iRole = 0;
					foreach(string strRole  in personRoles)
					{
						if(conditionClause.Length > 0)
						{
							conditionClause += ", ";
						}
						string strParamName = "@RoleID" + iRole;
						conditionClause += strParamName;
						// A null role is sent as an empty string rather than as a null parameter
						// value.
						commandParams[iRole + 1] = m_oDbProvider.CreateParameter(strParamName, strRole ?? string.Empty);
						iRole++;
					}
					// Only the generated parameter names are spliced into the SQL text; the role
					// values themselves travel as parameters.
					string cmd = string.Format("SELECT DISTINCT ApplicationID FROM AMS_AppAssignments WHERE PersonID = @PersonID AND RoleID IN ({0})", conditionClause);
					commandParams[0] = m_oDbProvider.CreateParameter("@PersonID", strPersonID);
					rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, cmd, commandParams);
					appIDs = new ArrayList();
					while (rdr != null && rdr.Read())
					{
						appIDs.Add(Convert.ToString(rdr[0]));
					}
				}
			}
			catch(Exception exc)
			{
				WebTrace traceObject = WebTrace.Instance;
				traceObject.LogError("AMSBusinessLayer.ApplicationManager GetPersonAssignedApplications() caused an Exception :" + exc.Message);
			}
			finally
			{
				if(rdr != null) 
					rdr.Close();
			}
			return appIDs;

		}

		/// <summary>
		/// Uses the same company scope and active-status filter as GetUnAssignedApplications, but
		/// keeps only applications with at least one AMS_AppAssignments row. Error handling and
		/// return values follow the same pattern.
		/// </summary>
		public ArrayList GetPartiallyAssignedApplications(string strCompanyID)
		{
			IDataReader rdr = null;
			ArrayList appIDs = null;
			try 
			{
				string cmd = @"SELECT  DISTINCT ApplicationID FROM AMS_Application, AMS_ApplicationStatus " +
					@"WHERE (AMS_ApplicationStatus.StatusID = AMS_Application.AppStatusID) " +
					@"AND (AMS_ApplicationStatus.IsActive = 1) " +
					@"AND CompanyID IN " +
					@"(SELECT DISTINCT a.CompanyID FROM AMS_Company a, AMS_ServiceCompanyJoin b " +
					@"WHERE a.CompanyID = @CompanyID OR " +
					@"(a.CompanyID = b.CompanyID AND b.ServiceCompanyID = @CompanyID)) AND " +
					@"ApplicationID IN (SELECT DISTINCT ApplicationID FROM AMS_AppAssignments)";
				IDataParameter param = m_oDbProvider.CreateParameter("@CompanyID", strCompanyID);
				rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, cmd, param);
				appIDs = new ArrayList();
				while (rdr != null && rdr.Read())
				{
					appIDs.Add(Convert.ToString(rdr[0]));
				}
			}
			catch(Exception exc)
			{
				WebTrace traceObject = WebTrace.Instance;
				traceObject.LogError("AMSBusinessLayer.ApplicationManager GetPartiallyAssignedApplications() caused an Exception :" + exc.Message);
			}
			finally
			{
				if(rdr != null) 
					rdr.Close();
			}
			return appIDs;
		}


		/// <summary>
		/// Builds a grid of the template's applications, optionally limited to a family, against
		/// the template's workflow major items. Each column_N cell holds a percentage string for
		/// major item N. It is "100" when the item's AcceptBool is positive. Otherwise it is the
		/// rounded share of required minor items done, or "0" when none are required or no matching
		/// row exists. Each cell costs one or two queries. Example: 2 of 3 done gives 2/3*100 =
		/// 66.67, stored as "67".
		/// </summary>
		public DataSet GetAppListByTemplateID(string strTemplateID, string strContractID, string strFamilyID)
		{
			DataSet dsData = new DataSet();
			// An empty family is replaced by the provider's zero GUID, which GetAppListByAppFamily
			// treats the same as no family filter.
			if(strFamilyID == null || strFamilyID == String.Empty) 
				strFamilyID = m_oDbProvider.GetZeroGuid().ToString();

			string cmd = string.Empty;
			ArrayList majorItems = TemplateManager.GetWFMajorItems(strTemplateID, 1000, m_oDbProvider);
			DataTable dtMajorItems = new DataTable();
			dtMajorItems.Columns.Add("WFMajorItemName", Type.GetType("System.String"));
			dtMajorItems.Columns.Add("WFMajorItemID", Type.GetType("System.String"));
			dtMajorItems.Columns.Add("WFMajorItemType", Type.GetType("System.Int32"));

			// Rows keep the order GetWFMajorItems returns, and that order fixes which major item
			// each column_N belongs to.
			foreach (string strItemID in majorItems) 
			{
				MajorWorkflowItem item = new MajorWorkflowItem(strItemID, m_oDbProvider);
				DataRow dr = dtMajorItems.NewRow();
				dr["WFMajorItemName"] = item.Name;
				dr["WFMajorItemID"] =  item.MajorWorkflowItemID; 
				dr["WFMajorItemType"] =  item.ItemType;
				dtMajorItems.Rows.Add(dr);
			}
			
			DataTable dtAppList = GetAppListByAppFamily(strContractID, strTemplateID, strFamilyID);
			int colCount = dtMajorItems.Rows.Count;
			// Columns are numbered from 1, so three major items add column_1, column_2 and
			// column_3; row j of dtMajorItems maps to column_(j+1).
			for(int j=0; j<colCount; j++)
				dtAppList.Columns.Add("column_" + (j+1), Type.GetType("System.String"));
			int rowCount = dtAppList.Rows.Count;
			for(int i=0; i<rowCount; i++)
			{
				string strAppID = Convert.ToString(dtAppList.Rows[i]["ApplicationID"]);
				for(int j=0; j<colCount; j++)
				{
					string strMajorItemID = Convert.ToString(dtMajorItems.Rows[j]["WFMajorItemID"]);
    							
					cmd = "Select AcceptBool From AMS_ApplicationItem  Where ApplicationID=@ApplicationID and ItemID=@ItemID";
					object oVal = m_oDbProvider.ExecuteScalar(CommandType.Text, cmd, new IDataParameter[] {
						m_oDbProvider.CreateParameter("@ApplicationID", strAppID),
						m_oDbProvider.CreateParameter("@ItemID", strMajorItemID) });

					bool bAccepted = false;
					// No row yields null and counts as not accepted; any positive value counts as
					// accepted.
					if(oVal != null) 
						bAccepted = (Convert.ToInt32(oVal) > 0)? (true) : (false);

					int iPercentage = 100;
					if(bAccepted == false)
					{
						int iMinorItemsRequiredDone = 0, iMinorItemsRequired = 0;
						cmd = "select MinorItemsRequiredDone , MinorItemsRequired  from AMS_ApplicationItem " +
							"where ApplicationID=@ApplicationID  and ItemID=@ItemID and MajorMinorType=1 and DataWFType=2";
						IDataReader rdr = m_oDbProvider.ExecuteDatareader(CommandType.Text, cmd, new IDataParameter[] {
							m_oDbProvider.CreateParameter("@ApplicationID", strAppID),
							m_oDbProvider.CreateParameter("@ItemID", strMajorItemID) });
						try 
						{
							// If several rows match, the values of the last one win. With no row
							// both counts stay 0 and the cell becomes "0".
							while(rdr != null && rdr.Read())
							{
								iMinorItemsRequiredDone = Convert.ToInt32( rdr.GetValue(rdr.GetOrdinal("MinorItemsRequiredDone")) );
								iMinorItemsRequired = Convert.ToInt32( rdr.GetValue(rdr.GetOrdinal("MinorItemsRequired")) );
							}

						}
						finally 
						{
							if(rdr != null) rdr.Close();
						}
						// The guard on iMinorItemsRequired avoids dividing by zero.
						// Convert.ToInt32 rounds the double to the nearest integer instead of
						// truncating, so 33.33 becomes 33 and 66.67 becomes 67.
						iPercentage = (iMinorItemsRequired > 0) ? Convert.ToInt32( ((float)(iMinorItemsRequiredDone)/(float)iMinorItemsRequired)*100.0) : 0;
					}

					dtAppList.Rows[i]["column_" + (j+1)] = Convert.ToString(iPercentage);
				}
			}

			dsData.Tables.Add(dtAppList);
			return dsData;
		}

		/// <summary>
		/// Returns active-status applications of the contract and template that have
		/// ApplicationType 1 or 2 and whose current major item has a row in AMS_ApplicationItem. A
		/// null, empty or zero-GUID FamilyID skips the family join. Any other value keeps only
		/// applications listed in AMS_ContainerEntries as contained objects of that container.
		/// </summary>
		private DataTable GetAppListByAppFamily(string ContractID, string TemplateID, string FamilyID)
		{
			DataTable dtAppList = new DataTable();
			dtAppList.Columns.Add("ApplicationID", Type.GetType("System.String"));
			dtAppList.Columns.Add("ApplicationLName", Type.GetType("System.String"));
			dtAppList.Columns.Add("UploadDate", Type.GetType("System.String"));
			dtAppList.Columns.Add("DueDate", Type.GetType("System.String"));
			dtAppList.Columns.Add("TotalIssues", Type.GetType("System.Int32"));
			dtAppList.Columns.Add("NewIssues", Type.GetType("System.Int32"));
			dtAppList.Columns.Add("StatusSummary", Type.GetType("System.Int32"));
			dtAppList.Columns.Add("CurrentWFMajorItemID", Type.GetType("System.String"));
			dtAppList.Columns.Add("DataText", Type.GetType("System.String"));
			string cmd = "";
			IDataParameter[] commandParams = null;
			if(FamilyID == null || FamilyID == String.Empty || FamilyID == m_oDbProvider.GetZeroGuid().ToString())
			{
				cmd = @"select a.ApplicationID, ApplicationLName, UploadDate, DueDate, TotalIssues, NewIssues, StatusSummary, CompanyAppSeqNo, CurrentWFMajorItemID,DataText from AMS_Application a, AMS_ApplicationStatus ast, AMS_ApplicationItem ai " +
					@"where a.ContractID=@ContractID and a.AppStatusID=ast.StatusID and ast.IsActive=1 and a.TemplateID=@TemplateID and a.ApplicationID=ai.ApplicationID and a.CurrentWFMajorItemID=ai.ItemID and  " +
					@" (a.ApplicationType=1 OR a.ApplicationType=2)";
				commandParams = new IDataParameter[] {
					m_oDbProvider.CreateParameter("@ContractID", ContractID),
					m_oDbProvider.CreateParameter("@TemplateID", TemplateID) };
			}
			else
			{
				cmd = @"select a.ApplicationID, ApplicationLName, UploadDate, DueDate, TotalIssues, NewIssues, StatusSummary, CompanyAppSeqNo, CurrentWFMajorItemID,DataText from AMS_Application a, AMS_ApplicationStatus ast, AMS_ApplicationItem ai, AMS_ContainerEntries ACE " +
					@"where a.ContractID=@ContractID and a.TemplateID=@TemplateID and a.AppStatusID=ast.StatusID and a.ApplicationID=ACE.ContainedObjectGUID and ACE.ContainerGUID=@FamilyID and a.ApplicationID=ai.ApplicationID and a.CurrentWFMajorItemID=ai.ItemID and ast.IsActive=1  and  " +
					@" (a.ApplicationType=1 OR a.ApplicationType=2)";
				commandParams = new IDataParameter[] {
					m_oDbProvider.CreateParameter("@ContractID", ContractID),
					m_oDbProvider.CreateParameter("@TemplateID", TemplateID),
					m_oDbProvider.CreateParameter("@FamilyID", FamilyID) };
			}

			DataSet ds = m_oDbProvider.ExecuteDataset(CommandType.Text, cmd, commandParams);
			// A null result, or one without tables, leaves the table with its columns and no rows.
			if(ds != null && ds.Tables.Count > 0)
			{
				foreach(DataRow drow in ds.Tables[0].Rows)
				{
					DataRow drNew = dtAppList.NewRow();
					// Only the columns defined above are copied, with Convert calls turning each
					// value into its column's type.
					drNew["ApplicationID"] = Convert.ToString(drow["ApplicationID"]);
					drNew["ApplicationLName"] = Convert.ToString(drow["ApplicationLName"]);
					drNew["UploadDate"] = drow["UploadDate"];
					drNew["DueDate"] = drow["DueDate"];
					drNew["TotalIssues"] = Convert.ToInt32(drow["TotalIssues"]);
					drNew["NewIssues"] = Convert.ToInt32(drow["NewIssues"]);
					drNew["StatusSummary"] = Convert.ToInt32(drow["StatusSummary"]);
					drNew["CurrentWFMajorItemID"] =  Convert.ToString(drow["CurrentWFMajorItemID"]);
					drNew["DataText"] = Convert.ToString(drow["DataText"]);
					dtAppList.Rows.Add(drNew);
				}
			}

			return  dtAppList;
		}
	}
}
