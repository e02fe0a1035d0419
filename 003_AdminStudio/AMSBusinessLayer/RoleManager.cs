/*
 * Static helpers for role data: listing roles globally or per company, adding and removing
 * person-role links in AMS_PersonRole, testing membership and uniqueness, and deriving a person's
 * permissions, contract email roles, directory-group roles and joined role names. Each method runs
 * its own queries on the DBProvider passed in and keeps no state between calls. Role lists are
 * built by selecting IDs and constructing one Role per ID with the same provider. Error handling
 * differs per method: some swallow exceptions, some log them through the provider's trace object,
 * and GetRole and CheckUniqueRole let them propagate.
 */
#region NameSpace
using System;
using System.Data;
using System.Collections;
using System.Web;

using AdminStudio.Data;

#endregion

namespace AMSBusinessLayer
{
	public static class RoleManager
	{
        /// <summary>
        /// Returns null, not an empty list, when the query gives no table or no rows, or when an
        /// exception is thrown before the list is created.
        /// </summary>
        public static ArrayList GetAllRoles(DBProvider dbProvider)
        {
            ArrayList oRoles = null;

            try
            {
                string sSQL = string.Format("SELECT RoleID FROM AMS_Roles");

                DataSet dsRoles = dbProvider.ExecuteDataset(CommandType.Text, sSQL);
                if (dsRoles != null && dsRoles.Tables.Count > 0 && dsRoles.Tables[0].Rows.Count > 0)
                {
                    // An exception while constructing Role objects is swallowed, and the partly
                    // filled list is returned.
                    oRoles = new ArrayList();

                    foreach (DataRow dr in dsRoles.Tables[0].Rows)
                    {
                        string sRoleID = dr["RoleID"].ToString();
                        Role oRole = new Role(dbProvider, sRoleID);
                        oRoles.Add(oRole);
                    }
                }

            }
            catch (Exception)
            {
            }

            return oRoles;
        }

        /// <summary>
        /// Returns null when CompanyID is null, when nothing matches, or when an error occurs
        /// before the list is created; errors are logged through the trace object.
        /// </summary>
        public static ArrayList GetCompanyRoles(DBProvider dbProvider, string CompanyID)
        {
            ArrayList oRoles = null;
            string sSQL = "";

            if (CompanyID != null)
            {
                try
                {
                    Company oCompany = new Company(dbProvider, CompanyID);
                    // Service companies with any of the ServiceDesk, Customer or Vendor features
                    // activated match on SCompanyID, sorted by RoleName; all other cases match on
                    // CompanyID with no ORDER BY.
                    if (oCompany != null && oCompany.IsServiceCompany)
                    {
                        if (AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.ServiceDesk) ||
                            AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.Customer) ||
                            AdminStudio.Global.Activation.Instance.IsAvailable(AdminStudio.Global.Activation.Feature.Vendor))
                        {
                            sSQL = "SELECT RoleID FROM AMS_Roles WHERE SCompanyID=@CompanyID ORDER BY RoleName";
                        }
                        else
                        {
                            sSQL = "SELECT RoleID FROM AMS_Roles WHERE CompanyID =@CompanyID";
                        }
                    }
                    else
                    {
                        sSQL = "SELECT RoleID FROM AMS_Roles WHERE CompanyID =@CompanyID";
                    }

                    IDataParameter parameter = dbProvider.CreateParameter("@CompanyID", CompanyID);
                    DataSet dsRoles = dbProvider.ExecuteDataset(CommandType.Text, sSQL, parameter);
                    if (dsRoles != null && dsRoles.Tables.Count > 0 && dsRoles.Tables[0].Rows.Count > 0)
                    {
                        oRoles = new ArrayList();

                        foreach (DataRow dr in dsRoles.Tables[0].Rows)
                        {
                            string sRoleID = dr["RoleID"].ToString();
                            Role oRole = new Role(dbProvider, sRoleID);
                            oRoles.Add(oRole);
                        }
                    }
                }
                catch (Exception ex)
                {
                    dbProvider.GetTraceObject().LogError("AMSBusinessLayer.RoleManager.GetCompanyRoles error " + ex.Message);
                    dbProvider.GetTraceObject().LogError(ex);
                }
            }

            return oRoles;
        }

	    /// <summary>
	    /// Returns true only when the insert affected at least one row; any exception is swallowed
	    /// and gives false.
	    /// </summary>
	    public static bool AddUserToRole(DBProvider dbProvider, string UserID, string RoleID)
	    {
	        bool status = false;
	        string sSQL = @"INSERT INTO AMS_PersonRole  (PersonID, RoleID) VALUES  (@UserID, @RoleID)";
	        IDataParameter[] parameters = new IDataParameter[2];
	        parameters[0] = dbProvider.CreateParameter("@UserID", UserID);
	        parameters[1] = dbProvider.CreateParameter("@RoleID", RoleID);

	        try
	        {
	            if (dbProvider.ExecuteNonQuery(CommandType.Text, sSQL, parameters) > 0)
	            {
	                status = true;
	            }
	        }
	        catch (Exception)
	        {
	        }
	        return status;
		}
        
        /// <summary>
        /// Returns false both on error and when no row matched, so removing a link that does not
        /// exist also reports false.
        /// </summary>
        public static bool RemoveUserFromRole(DBProvider dbProvider, string UserID, string RoleID)
		{
			bool status=false;
			string sSQL = @"DELETE FROM AMS_PersonRole WHERE PersonID=@UserID AND RoleID=@RoleID";
			IDataParameter[] parameters = new IDataParameter[2];
			parameters[0] = dbProvider.CreateParameter("@UserID", UserID);
			parameters[1] = dbProvider.CreateParameter("@RoleID", RoleID);

			try
			{
				if(dbProvider.ExecuteNonQuery(CommandType.Text, sSQL, parameters)>0)
				{
					status=true;
				}
			}
			catch (Exception)
			{
			}
			return status;  
		}
        /// <summary>
        /// True means CheckForDuplicateRole reported no duplicate for the company; exceptions from
        /// Role are not caught.
        /// </summary>
        public static bool CheckUniqueRole(DBProvider dbProvider, string RoleID, string CompanyID)
        {
            bool bStatus = false;
            Role oRole = new Role(dbProvider, RoleID);
            if (oRole.CheckForDuplicateRole(CompanyID) == false) bStatus = true;            
            return bStatus;
        }
		/// <summary>
		/// Compares each of the person's Roles as a string with RoleID, ignoring letter case under
		/// the invariant culture; errors are logged and give false.
		/// </summary>
		public static bool CheckUserInRole(DBProvider dbProvider, string UserID, string RoleID)
		{
			bool bInRole = false;

			try
            {
                Person oPerson = new Person(dbProvider, UserID);
                foreach (string role in oPerson.Roles)
                {
                    if (role.Equals(RoleID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bInRole = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                dbProvider.GetTraceObject().LogError("AMSBusinessLayer.RoleManager.CheckUserInRole error " + ex.Message);
                dbProvider.GetTraceObject().LogError(ex);
            }
            return bInRole;
		}
		/// <summary>
		/// Returns distinct role IDs set up for a contract and email event in ams_projectEmails; an
		/// empty ContractID returns null without querying, and no matching rows give an empty list.
		/// </summary>
		public static ArrayList GetRoles(DBProvider dbProvider, string ContractID, int EmailEvent)
		{
			ArrayList roleList = null;
            if (ContractID != string.Empty)
            {
                IDataReader dr = null;
                // Values go into the SQL text directly: single quotes in ContractID are doubled so
                // they stay inside the literal, e.g. a'b becomes a''b, and EmailEvent is written
                // as a bare integer.
                string sSQL = string.Format("Select DISTINCT RoleID_ from ams_projectEmails  WHERE ContractID_ ='{0}' AND EventType={1}",
                    ContractID == null ? null : ContractID.Replace("'", "''"), EmailEvent);

                try
                {
                    dr = dbProvider.ExecuteDatareader(CommandType.Text, sSQL);
                    roleList = new ArrayList();
                    while (dr.Read())
                    {
                        string roleID = dr.GetValue(dr.GetOrdinal("RoleID_")).ToString();
                        if (!roleList.Contains(roleID))
                        {
                            roleList.Add(roleID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    dbProvider.GetTraceObject().LogError("AMSBusinessLayer.RoleManager.GetRoles error " + ex.Message);
                    dbProvider.GetTraceObject().LogError(ex);
                }
                finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
			return roleList;
		}

		/// <summary>
		/// Never returns null: the result holds the distinct PermissionValue strings reached
		/// through the person's roles, or whatever was read before an exception, which is
		/// swallowed.
		/// </summary>
		public static ArrayList GetPermissionList(DBProvider dbProvider, string personID)
		{
			ArrayList permissionList = new ArrayList();
			IDataReader dr = null;
			try
			{
				// The three tables are joined in the WHERE clause, person to role to permission;
				// personID gets the same quote doubling as in GetRoles.
				string sSQL = string.Format("SELECT DISTINCT PermissionValue FROM AMS_Permission,AMS_RolePermission,AMS_PersonRole " +
					"WHERE AMS_PersonRole.PersonID='{0}' " +
					"AND AMS_PersonRole.RoleID = AMS_RolePermission.RoleID " +
					"AND AMS_RolePermission.PermissionID = AMS_Permission.PermissionID",
					personID == null ? null : personID.Replace("'", "''"));

				dr = dbProvider.ExecuteDatareader(CommandType.Text, sSQL);
				permissionList = new ArrayList();
				while (dr.Read())
				{
					string permission = dr.GetValue(0).ToString();
					if (!permissionList.Contains(permission))
					{
						permissionList.Add(permission);
					}
				}
			}
			catch
			{
			}
			finally
			{
				if(dr!=null)
				{
					dr.Close();
				}
			}

			return permissionList;
		}
	    /// <summary>
	    /// Maps a directory user's groups to role IDs: PersonManager supplies a SortedList from
	    /// group name to role ID for the directory service, LdapUtil resolves the user's
	    /// distinguished name and lists its groups, and each listed group found in the SortedList
	    /// adds its role ID. An empty list results when the user name is null, no groups are
	    /// configured, or the name cannot be resolved.
	    /// </summary>
	    public static ArrayList GetUserGroups(DBProvider dbProvider, String sUserName, String sDirectoryServiceID)
        {
            ArrayList grouplist = new ArrayList();
            if (sUserName != null)
            {
                SortedList sGroups = PersonManager.GetDirectoryServiceGroups(dbProvider, sDirectoryServiceID);
                LdapUtil ld = new LdapUtil(new DirectoryServiceConnection(dbProvider, sDirectoryServiceID));
                if (sGroups != null && sGroups.Count > 0 && ld != null)
                {
                    string sUserAlias = ld.GetUserDistinguishedName(sUserName);
                    if (sUserAlias != null)
                    {
                        // No de-duplication is done, so two groups mapped to one role add its ID
                        // twice.
                        ArrayList groups = new ArrayList(ld.GetUserGroups(sUserAlias));
                        foreach (string groupName in groups)
                        {
                            //Returns if group is child of "accepted" groups
                            object roleID = sGroups[groupName];
                            if (roleID != null)
                                grouplist.Add(roleID.ToString());
                        }
                    }
                }
            }
            return grouplist;
        }

        /// <summary>
        /// Joins the names of all roles the person holds with commas, e.g. rows Admin and Support
        /// give "Admin,Support"; no table or no rows give an empty string. The subquery has no
        /// ORDER BY, so name order is not fixed, and query exceptions propagate.
        /// </summary>
        public static String GetRole(DBProvider dbProvider, String strPersonID)
        {
            String tempStr = "";
            String strQuery = "SELECT RoleName FROM AMS_Roles WHERE RoleID IN (Select ROLEID FROM AMS_PERSONROLE WHERE PERSONID = @PersonID)";
            IDataParameter parameter = dbProvider.CreateParameter("@PersonID", strPersonID);
            DataSet dsRoles = dbProvider.ExecuteDataset(CommandType.Text, strQuery, parameter);

            if (dsRoles == null)
                return String.Empty;
            if (dsRoles.Tables.Count <= 0)
                return String.Empty;
            if (dsRoles.Tables[0].Rows.Count <= 0) 
                return String.Empty;
            foreach (DataRow row in dsRoles.Tables[0].Rows)
            {
                String tableValue = Convert.ToString(row["RoleName"]);
                if (tempStr.Length == 0)
                    tempStr = tableValue;
                else
                    tempStr += ("," + tableValue);
            }
            return tempStr;
        }

	}
}
