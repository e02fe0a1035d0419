/*
 * Loads, edits, saves and deletes one row of AMS_Roles together with its set of permission IDs in
 * AMS_RolePermission, and lists the e-mail addresses of the role's members. Loading by ID fills
 * the fields at once, while the permission table is filled lazily on the first read of
 * PermmissionList. Setters and permission changes set a dirty flag, and Update does nothing unless
 * it is set: it inserts when RoleID is null, otherwise updates, then rewrites the role's
 * permission rows. Most failures are reported through ErrorMessage, which gathers HTML line-break
 * separated text, rather than through exceptions; permission rewrites and GetEmailAddress let
 * exceptions through.
 */
using System;
using System.Collections;
using System.Data;

using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;

namespace AMSBusinessLayer
{	
    public class Role
    {
        #region Private Members

        private string m_RoleID;
        private string m_RoleName;
        private string m_RoleDescription;
        private string m_CompanyID;
        private string m_CompanyName;
        private int m_isSystem;
        /// <summary>
        /// Set by the setters, the permission methods and the creating constructor; Update reads it
        /// first and clears it afterwards. A role loaded by ID starts clean.
        /// </summary>
        private bool IsDirty;
        private string m_ErrorMess;
        private DBProvider m_oDbProvider;
        /// <summary>
        /// Kept when the row has no SecLevel value; GetRoleValues overwrites it otherwise.
        /// </summary>
        private int m_SecurityLevel = 30;

        /// <summary>
        /// Keys are permission IDs and values are Permission objects; Update writes only the keys.
        /// </summary>
        private Hashtable m_hPermList = new Hashtable();
        /// <summary>
        /// Set on the first read of PermmissionList, so a role with no permissions is not queried
        /// again.
        /// </summary>
        private bool m_bPermListRead;

        #endregion

        #region Custructors

        /// <summary>
        /// Builds an unsaved role: RoleID stays null, so Update will insert it. The Hashtable
        /// passed in is kept as the same object.
        /// </summary>
        public Role(DBProvider dbProvider, string RoleName, string CompanyID, string RoleDescription,Hashtable PermList)
        {
            m_RoleName=RoleName;
            m_RoleDescription=RoleDescription;
            m_CompanyID=CompanyID;
            m_CompanyName= CompanyName;
            m_hPermList=PermList;
            IsDirty = true;
            m_ErrorMess="";
            m_oDbProvider = dbProvider;
        }


        public Role(DBProvider dbProvider)
        {
            m_oDbProvider = dbProvider;
        }


        /// <summary>
        /// A null or empty ID skips the load; a failed load leaves the fields unset without any
        /// error.
        /// </summary>
        public Role(DBProvider dbProvider ,string RoleID)
        {
            m_oDbProvider = dbProvider;
            m_RoleID= RoleID;
            m_ErrorMess="";
            if (m_RoleID != null && m_RoleID != string.Empty)
            {
                GetRoleValues(m_RoleID);
            }
        }

        #endregion
		
        #region Public Methods	
        public string RoleID
        {
            get
            {
                return m_RoleID;
            }
        }

        public string RoleName
        {
            get 
            {
                return m_RoleName;
            }
            set 
            {
                m_RoleName = value;
                IsDirty = true;
            }
        }


        public string RoleDescription
        {
            get 
            {
                return m_RoleDescription;
            }
            set 
            {
                m_RoleDescription = value;
                IsDirty = true;
            }
        }


        public string CompanyID
        {
            get 
            {
                return m_CompanyID;
            }
            set 
            {
                m_CompanyID = value;
                IsDirty = true;
            }
        }

        public string CompanyName
        {
            get 
            {
                return m_CompanyName;
            }
        }

        /// <summary>
        /// Any positive stored IsSystem value counts as a system role; a NULL leaves 0, which reads
        /// as false.
        /// </summary>
        public bool IsSystem
        {
            get 
            {
                if(m_isSystem > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public Hashtable PermmissionList
        {
            get 
            {
                // Loads from the database only when nothing was read yet and the table is empty,
                // so a non-empty table supplied through the constructor suppresses the load.
                if(!m_bPermListRead && m_hPermList.Count <= 0)
                {
                    GetRolePermList(m_RoleID);
                }
                m_bPermListRead = true;
                return m_hPermList;
            }
        }

        public string ErrorMessage
        {
            get 
            {
                return m_ErrorMess;
            }
        }

        public bool Delete()
        {
            // Runs one DELETE per table in the listed order and stops at the first that
            // DeleteRoleFromTable reports as failed; commit happens only when every table
            // succeeds.
            bool bStatus = false;
            DBConnection oDbConnection = m_oDbProvider.GetConnection();
            if ((oDbConnection.State != ConnectionState.Open))
            {
                oDbConnection.Open();
            }
            IDbTransaction transaction = oDbConnection.BeginTransaction();
            try
            {
                // Delete the role from its dependent tables first, then from AMS_Roles.
                string[] tableNames = new string[]
                {
                    "AMS_AppAssignments",
                    "AMS_AppAsgnRpt",
                    "AMS_GlobalEmails",
                    "AMS_ReportRoles",
                    "AMS_RolePermission",
                    "AMS_ItemRole",
                    "AMS_PersonRole",
                    "AMS_Roles"
                };

                bool bDeleted = true;
                foreach (string tableName in tableNames)
                {
                    if(! DeleteRoleFromTable(oDbConnection, tableName))
                    {
                        // Replaces any earlier message and names the table where deletion stopped.
                        m_ErrorMess = string.Format("<br> Could not delete role. <br> Table: '{0}'", tableName);
                        bDeleted = false;
                        break;
                    }
                }

                if (bDeleted)
                {
                    transaction.Commit();
                    bStatus= true;
                }

                if(bStatus == false)
                {
                    transaction.Rollback();
                }
            }
            catch(Exception exception)
            {
                transaction.Rollback();
                // The exception's message is appended after the rollback, and the method returns
                // false.
                m_ErrorMess = m_ErrorMess + "<br> Exception: " + exception.Message;
            }
            
            return bStatus;
        }

        /// <summary>
        /// Reports failure only for a negative row count; deleting zero rows counts as success, so
        /// tables that hold no rows for the role do not stop Delete.
        /// </summary>
        private bool DeleteRoleFromTable(DBConnection connection, string tableName)
        {
            IDataParameter param = m_oDbProvider.CreateParameter("@ID", RoleID);
            string strDeleteQuery = string.Format("DELETE FROM {0} where RoleID = @ID", tableName);
            int df = m_oDbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strDeleteQuery, param);
            bool bStatus = false;
            if(df < 0)

            {
                bStatus = false;
            }
            else
            {
                bStatus = true;
            }
            return bStatus;
        }

        public bool Update()
        {
            bool bStatus = false;
            string strQuery = string.Empty;
            // A clean role returns false without touching the database.
            if(IsDirty)
            {
                if (RoleID == null)
                {
                    // CheckForDuplicateRole returns true when the name already exists in the
                    // company, so the insert goes ahead only on false; a failed check also reads
                    // as false.
                    if (!CheckForDuplicateRole(m_CompanyID))
                    {
                        // The ID is taken before the insert and copied to m_RoleID only once a row
                        // was written.
                        object oNext = System.Convert.ToString(m_oDbProvider.GetNewID());

                        //Get Service CompanyID
                        string strServiceCompanyID = string.Empty;
                        Company oCompany = new Company(m_oDbProvider, m_CompanyID);
                        // SCompanyID is the company itself when it is a service company, otherwise
                        // its servicer.
                        if (oCompany.IsServiceCompany)
                        {
                            strServiceCompanyID = oCompany.CompanyID;
                        }
                        else
                        {
                            strServiceCompanyID = oCompany.ServicerCompanyID;
                        }

                        // New roles are inserted with SecLevel 40 and IsSystem 0, whatever
                        // m_SecurityLevel holds.
                        strQuery = "INSERT INTO AMS_Roles(RoleID,  RoleName, CompanyID, SCompanyID, RoleDesc,  SecLevel,  IsSystem) " +
                                   "VALUES     (@RoleID,@RoleName,@CompanyID,@SCompanyID,@RoleDesc,40,0) ";
                        IDataParameter[] insertParams = new IDataParameter[]
                        {
                            m_oDbProvider.CreateParameter("@RoleID", oNext ?? string.Empty),
                            m_oDbProvider.CreateParameter("@RoleName", ToDbValue(m_RoleName)),
                            m_oDbProvider.CreateParameter("@CompanyID", ToDbValue(m_CompanyID)),
                            m_oDbProvider.CreateParameter("@SCompanyID", ToDbValue(strServiceCompanyID)),
                            m_oDbProvider.CreateParameter("@RoleDesc", ToDbValue(m_RoleDescription))
                        };

					    try
					    {
						    if (m_oDbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strQuery, insertParams) > 0)
						    {
							    m_RoleID = oNext.ToString();
							    bStatus= true;

							    // Permissions are written only when some exist; if this rewrite
							    // throws, the catch appends a message but bStatus is already true,
							    // so the role still counts as saved.
							    if ((m_hPermList != null) && (m_hPermList.Count > 0))
							    {
								    UpdateRolePermission(m_RoleID, m_hPermList);
							    }
						    }
						    else
						    {
							    m_ErrorMess = m_ErrorMess + "<br> Error in Inserting new Role in Database";
						    }
					    }
					    catch(System.Exception)
					    {
						    m_ErrorMess = m_ErrorMess + "<br> Exception in Inserting new Role in Database";
					    }
                    }
                    else
                    {
                        m_ErrorMess = m_ErrorMess + "<br> Role name is not Unique for this Company.";
                    }

                }
                else
                {
                    strQuery= "UPDATE AMS_Roles SET   RoleName =@RoleName, CompanyID =@CompanyID, RoleDesc =@RoleDesc WHERE RoleID =@RoleID";
                    IDataParameter[] updateParams = new IDataParameter[]
                    {
                        m_oDbProvider.CreateParameter("@RoleName", ToDbValue(m_RoleName)),
                        m_oDbProvider.CreateParameter("@CompanyID", ToDbValue(m_CompanyID)),
                        m_oDbProvider.CreateParameter("@RoleDesc", ToDbValue(m_RoleDescription)),
                        m_oDbProvider.CreateParameter("@RoleID", ToDbValue(m_RoleID))
                    };

                    try
                    {
                        if (m_oDbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strQuery, updateParams) > 0)
                        {
                            // Reading PermmissionList here loads the stored set if it was never
                            // read, so the rewrite below puts back the same rows rather than
                            // deleting them.
                            if (m_hPermList != null)
                            {
                                UpdateRolePermission(m_RoleID, PermmissionList);
                            }
                            bStatus = true;
                        }
                        else
                        {
                            m_ErrorMess = m_ErrorMess + "<br> Error in Updating Role in Database";
                        }
                    }
                    catch(System.Exception)
                    {
                        m_ErrorMess = m_ErrorMess + "<br> Error in Updating Role in Database";
                    }

                }
                // Cleared even after a failed write, so calling Update again without another
                // change returns false.
                IsDirty = false;
            }
            return bStatus;
        }

        public Role CopyTo(string RoleName , string CompanyID)
        {
            // The copy is unsaved under the new name and company and shares this role's permission
            // Hashtable object; reading PermmissionList first loads it if needed.
            return new Role(m_oDbProvider, RoleName, CompanyID, m_RoleDescription, this.PermmissionList);
        }


        public void AddPermision(int PermissionID)
        {
            IsDirty = true;
            // Going through PermmissionList loads the stored set first, so the new ID joins it;
            // Hashtable.Add throws ArgumentException if the ID is already present.
            Permission oPermission = Permission.get_Instance(m_oDbProvider, PermissionID );
            PermmissionList.Add(PermissionID, oPermission);
        }



        public void AddPermission(int[] PermissionID)
        {
            if((PermissionID != null) && (PermissionID.Length > 0 ))
            {
                foreach(int iPerm in PermissionID)
                {
                    this.AddPermision(iPerm);
                }
            }
        }


        public void RemovePermission(int PermissionID)
        {
            IsDirty = true;
            // Removing an ID that is not present does nothing, as with Hashtable.Remove.
            m_hPermList.Remove(PermissionID);
        }


        public void RemovePermission(int[] PermissionID)
        {
            if((PermissionID != null) && (PermissionID.Length > 0 ))
            {
                foreach(int iPerm in PermissionID)
                {
                    this.RemovePermission(iPerm);
                }
            }
        }


        public ArrayList GetEmailAddress()
        {
            ArrayList lstEmailAddress = null;
            ArrayList lstPersonIDs = null;
            IDataReader dataReader = null;

            try
            {
                // Member IDs are collected and the reader closed before any Person is loaded, so
                // no reader stays open during those loads.
                string QueryMiddle = "SELECT DISTINCT PersonID from AMS_PersonRole WHERE RoleID =@RoleID";
                IDataParameter paramRole = m_oDbProvider.CreateParameter("@RoleID", ToDbValue(m_RoleID));

                dataReader = m_oDbProvider.ExecuteDatareader(System.Data.CommandType.Text,QueryMiddle, new IDataParameter[] { paramRole });
                
                lstPersonIDs = new ArrayList();

                while (dataReader.Read())
                {
                    string PersonID = System.Convert.ToString(dataReader[dataReader.GetOrdinal("PersonID")]);
                    lstPersonIDs.Add(PersonID);
                }

                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader = null;
                }

                lstEmailAddress = new ArrayList();

                foreach(string strPersonID in lstPersonIDs)
                {
                    Person per = new Person(m_oDbProvider, strPersonID);
                    // Disabled or auto-imported persons and empty addresses are skipped; two
                    // members with the same address both add it, and exceptions propagate after
                    // finally closes the reader.
                    if(per.IsDisabled || per.IsAutoImported == true)
                    {
                        //Skip this person
                    }
                    else
                    {
                        string strEmail = per.Email;
                        if(strEmail != null && strEmail.Length > 0)
                        {
                            lstEmailAddress.Add(strEmail);
                        }
                    }
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            return lstEmailAddress;
        }


        #endregion

        #region Private Methods

		
        /// <summary>
        /// This function will populate the RoleName , RoleDescription and isSystem
        /// based on RoleID.
        /// </summary>
        private void GetRoleValues(string RoleID)
        {
            // The role ID goes in as a quoted literal after its quotes are doubled; the inner join
            // with AMS_Company means a role whose company has no row loads nothing.
            string strSQLQry = string.Format("select R.RoleID,R.RoleName,R.CompanyID, C.CompanyName, R.RoleDesc,R.SecLevel,R.IsSystem " +
                                                 "  from AMS_Roles R , AMS_Company C  " +
                                                 "  WHERE R.CompanyID = C.CompanyID AND RoleID= '{0}'", EscapeSqlString(m_RoleID));
            try
            {
                DataSet dset = m_oDbProvider.ExecuteDataset(System.Data.CommandType.Text,strSQLQry);
                if(dset != null && dset.Tables.Count > 0 && dset.Tables[0].Rows.Count > 0)
                {	
                    // Only the first row is read; RoleDesc, IsSystem and SecLevel keep their
                    // earlier values when NULL.
                    m_RoleName = dset.Tables[0].Rows[0]["RoleName"].ToString();
                    if(dset.Tables[0].Rows[0]["RoleDesc"] != System.DBNull.Value)
                    {
                        m_RoleDescription = dset.Tables[0].Rows[0]["RoleDesc"].ToString();
                    }
                    m_CompanyID = dset.Tables[0].Rows[0]["CompanyID"].ToString();
                    m_CompanyName = dset.Tables[0].Rows[0]["CompanyName"].ToString();
                    if(dset.Tables[0].Rows[0]["IsSystem"] != System.DBNull.Value)
                    {
                        m_isSystem = System.Convert.ToInt32(dset.Tables[0].Rows[0]["IsSystem"].ToString());
                    }

                    if(dset.Tables[0].Rows[0]["SecLevel"] != System.DBNull.Value)
                    {
                        m_SecurityLevel = System.Convert.ToInt32(dset.Tables[0].Rows[0]["SecLevel"].ToString());
                    }                        
                }
            }
            catch(System.Exception)
            {
            }
        }


        private void GetRolePermList(string RoleID)
        {
            // Uses the field m_RoleID, not the parameter; each row adds its Permission under its
            // ID, and a duplicate ID makes Add throw, so the empty catch ends the load with the
            // rows added so far.
            string strSQLQry = string.Format("select PermissionID from AMS_RolePermission where RoleID = '{0}' ", EscapeSqlString(m_RoleID));

            try
            {
                DataSet dset = m_oDbProvider.ExecuteDataset(System.Data.CommandType.Text, strSQLQry);
                if(dset != null && dset.Tables.Count > 0 && dset.Tables[0].Rows.Count > 0)
                {
                    foreach(System.Data.DataRow dr in dset.Tables[0].Rows)
                    {
                        if(dr["PermissionID"] != null ||dr["PermissionID"] != System.DBNull.Value)
                        {
                            Permission permission = Permission.get_Instance(m_oDbProvider, System.Convert.ToInt32(dr["PermissionID"]));
                            m_hPermList.Add(System.Convert.ToInt32(dr["PermissionID"]), permission);
                        }									
                    }
                }
            }
            catch(System.Exception)
            {
            }
        }


        private void UpdateRolePermission(string RoleID, Hashtable PermissionList)
        {
            if(PermissionList != null)
            {
                try
                {
                    // Clean up the table
                    string strQuery = "DELETE FROM AMS_RolePermission WHERE RoleID = @RoleID";
                    // Deletes all of the role's rows, then inserts one per key, so the stored set
                    // ends equal to the table's keys; errors are rethrown to Update.
                    m_oDbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strQuery,
                        new IDataParameter[] { m_oDbProvider.CreateParameter("@RoleID", ToDbValue(RoleID)) });
                    // re-insert the data
                    foreach(object objPermissionID in PermissionList.Keys)
                    {
                        strQuery = "INSERT INTO AMS_RolePermission  (RoleID, PermissionID) VALUES (@RoleID,@PermissionID)";
                        m_oDbProvider.ExecuteNonQuery(System.Data.CommandType.Text, strQuery, new IDataParameter[]
                        {
                            m_oDbProvider.CreateParameter("@RoleID", ToDbValue(RoleID)),
                            m_oDbProvider.CreateParameter("@PermissionID", objPermissionID)
                        });
                    }
                }
                catch(System.Exception)
                {
                    throw;
                }
            }
        }


        public bool CheckForDuplicateRole(string CompanyID)
        {
            bool bStatus = false;
            // Returns true when at least one role with that name exists in the company; both
            // values are quoted literals with single quotes doubled, and any error returns false.
            string QueryString = string.Format("SELECT COUNT(*) as RoleCnt FROM AMS_Roles WHERE RoleName='{0}' AND CompanyID ='{1}' ", EscapeSqlString(m_RoleName), EscapeSqlString(CompanyID));
            try
            {
                object obj = m_oDbProvider.ExecuteScalar(System.Data.CommandType.Text, QueryString);

                if (obj != null && obj != System.DBNull.Value)
                {
                    if (System.Convert.ToInt32(obj) > 0)
                    {
                        bStatus = true;
                    }
                }
            }
            catch(System.Exception)
            {
            }

            return bStatus;
        }

        public DataSet GetAllRoles()
        {
            // Runs the stored procedure sp_ams_GetAllRoles with no parameters and returns its
            // DataSet as is.
            return m_oDbProvider.ExecuteDataset(System.Data.CommandType.StoredProcedure, "sp_ams_GetAllRoles");
        }

        private static string EscapeSqlString(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Doubles each single quote so the value fits inside a quoted SQL literal; null stays
            // null.
            return value.Replace("'", "''");
        }

        private static object ToDbValue(string value)
        {
            // Null becomes an empty string, so parameters never carry a null reference.
            return value ?? string.Empty;
        }
        #endregion
    }
}
