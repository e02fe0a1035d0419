/*
 * Loads, lists, creates, updates and deletes rows of the AMS_ExternalSources table, each of which
 * describes a connection to an external Oracle or SQL Server database. Every query goes through
 * the DBProvider passed to a constructor. The loading constructor fills the fields from one row,
 * and those fields then feed the parameters of Save and Delete. Whether Save inserts or updates
 * depends only on whether SourceID was set by that constructor. Failures are reported by a false
 * return value together with a message in LastError, rather than by exceptions.
 */
using System;
using System.Data;

namespace AdminStudio.Data.BusinessLayer
{
    /// <summary>
    /// This class represent the external data sources available within ADMINSTUDIO
    /// </summary>
    public class ExternalDataSource
    {
        /// <summary>
        /// Stays null unless the loading constructor finds a matching row, so a null value means
        /// Save will insert and Delete will refuse to run.
        /// </summary>
        private string m_strSourceID;                                                   // Readonly properties
        private DBProvider  m_dbProvider;
        /// <summary>
        /// Left unset, this holds the enum's zero value, dbTypeOracle, so a new object counts as
        /// Oracle until SourceType is assigned.
        /// </summary>
        private eExternalDBType m_dbType;
        private string m_strSourceName      = string.Empty;
        private string m_strSourceServer    = string.Empty;
        private string m_strSourceUsername  = string.Empty;
        private string m_strSourcePassword  = string.Empty;
        private string m_strSourceDBName    = string.Empty;
        private string m_strLastError       = string.Empty;
        private string m_strLinkcolumTarget = "ExternalResourceEdit.aspx";              // Call back URL when User clicks on link

        /// <summary>
        /// Creates an empty object. Its SourceID stays null, so a later Save inserts a new row.
        /// </summary>
        public ExternalDataSource(DBProvider provider)
        {
            m_dbProvider = provider;
        }

        /// <summary>
        /// Loads one source by id. If the query returns no table or no row, every field keeps its
        /// default and SourceID stays null, so the object then behaves like a new one.
        /// </summary>
        public ExternalDataSource(DBProvider provider, string strSourceID)
        {
            m_dbProvider    = provider;
            // Open the object and set the propsrties
            string strSQL   = "Select * from AMS_ExternalSources where id ='" + (strSourceID ?? string.Empty).Replace("'", "''") + "'";
            DataSet dsSource = m_dbProvider.ExecuteDataset(CommandType.Text, strSQL);
            // Only the first row is read; any further rows with the same id are ignored.
            if (dsSource.Tables.Count > 0)
            {
                DataTable dtSource  = dsSource.Tables[0];
                if (dtSource.Rows.Count > 0)
                {
                    DataRow drSource    = dtSource.Rows[0];
                    object objResult    = null;
                    objResult = drSource["SourceName"];
                    if (!Convert.IsDBNull(objResult))
                        m_strSourceName = objResult.ToString();
                    objResult = drSource["ServerName"];
                    if (!Convert.IsDBNull(objResult))
                        m_strSourceServer = objResult.ToString();
                    objResult = drSource["UserName"];
                    if (!Convert.IsDBNull(objResult))
                        m_strSourceUsername = objResult.ToString();
                    objResult = drSource["DBName"];
                    if (!Convert.IsDBNull(objResult))
                        m_strSourceDBName = objResult.ToString();
                    objResult = drSource["Password"];
                    if (!Convert.IsDBNull(objResult))
                        m_strSourcePassword = objResult.ToString();
                    // The stored text "0" maps to Oracle, and any other non-null value maps to SQL
                    // Server. This mirrors the 0/1 values that Save writes.
                    objResult = drSource["DBType"];
                    if (!Convert.IsDBNull(objResult))
                        m_dbType = (objResult.ToString().Equals("0")) ? eExternalDBType.dbTypeOracle : eExternalDBType.dbTypeSQLServer;
                    // SourceID is assigned only after a row is found, which is what later switches
                    // Save from insert to update.
                    m_strSourceID = strSourceID;
                }
            }
        }

        /// <summary>
        /// Counts rows whose SourceName matches, so callers can reject duplicates before calling
        /// Save. A null name is searched as an empty string.
        /// </summary>
        public bool DataSourceNameExists(string name)
        {
            string strSQL = string.Format("SELECT COUNT(*) FROM AMS_ExternalSources WHERE SourceName = '{0}'", (name ?? string.Empty).Replace("'", "''"));
            object objResult = m_dbProvider.ExecuteScalar(CommandType.Text, strSQL);
            int nCounter = 0;
            // The COUNT result arrives as an object. A null result leaves the counter at zero, so
            // the method returns false.
            if (objResult != null)
            {
                nCounter = Convert.ToInt32(objResult.ToString());
            }

            return nCounter > 0;
        }
        #region Public Methods

        /// <summary>
        /// The numeric values match the DBType column: Oracle is 0 and SQL Server is 1.
        /// </summary>
        public enum eExternalDBType
        {
            dbTypeOracle = 0,
            dbTypeSQLServer = 1
        };

        public eExternalDBType SourceType
        {
            get { return m_dbType; }
            set { m_dbType = value; }
        }
        /// <summary>
        /// Identifier of the Datasource
        /// </summary>
        public string SourceID
        {
            get { return m_strSourceID; }
        }
        /// <summary>
        /// Name of the datasource object 
        /// </summary>
        public string SourceName
        {
            get { return m_strSourceName; }
            set { m_strSourceName = value; }
        }
        /// <summary>
        /// Server name of the datasoure
        /// </summary>
        public string SourceServer
        {
            get { return m_strSourceServer; }
            set { m_strSourceServer = value; }
        }
        /// <summary>
        /// UserName used to logon into the datasource object
        /// </summary>
        public string  SourceUserName
        {
            get { return m_strSourceUsername; }
            set { m_strSourceUsername = value; }
        }
        /// <summary>
        /// Password used to log into the datasource object
        /// </summary>
        public string SourcePassword
        {
            get { return m_strSourcePassword; }
            set { m_strSourcePassword = value; }
        }
        /// <summary>
        /// Name of the database on the datasource to use
        /// </summary>
        public string SourceDBName
        {
            get { return m_strSourceDBName; }
            set { m_strSourceDBName = value; }
        }
        
        /// <summary>
        /// Target URL which is called back when a link is called
        /// </summary>
        public string LinkColumnTarget
        {
            get { return m_strLinkcolumTarget; }
            set { m_strLinkcolumTarget = value; }
        }
        /// <summary>
        /// Last error that occured
        /// </summary>
        public string LastError
        {
            // Set by the failure paths of GetAllExternalSources, Delete and Save. Delete, Save and
            // IsObjectComplete clear it when they succeed, but GetAllExternalSources does not.
            get { return m_strLastError; }
        }
        /// <summary>
        /// Returns a datatable that stores all the external data sources registered with ADMINSTUDIO repository
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllExternalSources()
        {
            string strSQL = "Select * from AMS_ExternalSources";
            System.Data.IDataReader dReader = null;
            // The table is created before the try block, so on an error the caller still receives
            // it, either empty or holding the rows read so far, and the exception text is placed
            // in LastError.
            DataTable dtResults = new DataTable("dtExternalSources");
            try
            {
                dReader = m_dbProvider.ExecuteDatareader(CommandType.Text, strSQL);

                // The columns are built by hand because rows are copied field by field. The
                // password column is never copied into this table.
                dtResults.Columns.Add("LinkColumn", Type.GetType("System.String"));
                dtResults.Columns.Add("SourceName", Type.GetType("System.String"));
                dtResults.Columns.Add("ServerName", Type.GetType("System.String"));
                dtResults.Columns.Add("Username", Type.GetType("System.String"));
                dtResults.Columns.Add("DBName", Type.GetType("System.String"));
                dtResults.Columns.Add("DBType", Type.GetType("System.String"));
                // Starts as the bare target and is replaced with a query-string URL for each row
                // that has an id.
                string strTarget = m_strLinkcolumTarget;
                object oResult = null;
                int nDBType = 0;
                while (dReader.Read())
                {
                    System.Data.DataRow  dr = dtResults.NewRow();
                    //  columns initialized
                    oResult = dReader["SourceName"];
                    if (!Convert.IsDBNull(oResult))
                        dr["SourceName"] = oResult.ToString();
                    oResult = dReader["ServerName"];
                    if (!Convert.IsDBNull(oResult))
                        dr["ServerName"] = oResult.ToString();
                    oResult = dReader["Username"];
                    if (!Convert.IsDBNull(oResult))
                        dr["Username"] = oResult.ToString();
                    oResult = dReader["DBName"];
                    if (!Convert.IsDBNull(oResult))
                        dr["DBName"] = oResult.ToString();
                    oResult = dReader["DBType"];
                    // The DBType column shows display text, "Oracle" or "SQL Server", while the
                    // numeric value is kept separately for the link.
                    if (!Convert.IsDBNull(oResult))
                        dr["DBType"] = (oResult.ToString().Equals("0")) ? "Oracle" : "SQL Server";
                    nDBType = Convert.ToInt32(oResult);
                    oResult = dReader["id"];
                    if (oResult != null)
                        strTarget = m_strLinkcolumTarget + "?id=" + oResult.ToString() + "&dbType=" + nDBType;

                    dr["LinkColumn"] = strTarget;
                    dtResults.Rows.Add(dr);
                }
                if (dReader != null) dReader.Close();
            }
            catch (Exception ex)
            {
                m_strLastError = ex.Message;
            }
            finally
            {
                if (dReader != null) dReader.Close();
            }
            return dtResults;
        }
        /// <summary>
        /// Removes the loaded row. This needs a SourceID, which only the loading constructor sets,
        /// so deleting an object built with the one-argument constructor always fails here.
        /// </summary>
        public bool Delete()
        {
            if (string.IsNullOrEmpty(m_strSourceID))
            {
                m_strLastError = "No identifier found to associate the delete operation with.";
                return false;
            }
            string strSQL = "DELETE FROM AMS_ExternalSources WHERE ID = @SourceID";
            object oID = m_strSourceID;
            // The id goes in as a parameter, so it is not embedded in the SQL text.
            IDataParameter[] prams = {m_dbProvider.CreateParameter("@SourceID", oID)};

            try
            {
                // A result of zero affected rows, meaning no row had this id, is reported as false
                // but leaves LastError unchanged.
                if( m_dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, prams) <= 0)
                    return false;
            }
            catch (Exception ex)
            {
                m_strLastError = ex.Message;
                return false;
            }
            m_strLastError = string.Empty;
            return true;
        }
        /// <summary>
        /// Writes the fields back to the table, after IsObjectComplete has checked the mandatory
        /// fields.
        /// </summary>
        public bool Save()
        {
            if( !IsObjectComplete() )
            {
                m_strLastError = "All mandatory fields not supplied";
                return false;
            }
            string strSQL = string.Empty;
            object oID = null;
            // The null check decides between insert and update. On insert, a fresh id comes from
            // the provider, but it is not stored back in m_strSourceID.
            if (m_strSourceID == null)
            {
                oID = m_dbProvider.GetNewID();
                // The INSERT lists no column names, so the parameter order must match the table's
                // column order: id, name, server, user, password, database name and type.
                strSQL = "INSERT INTO AMS_ExternalSources VALUES (@SourceID,@SourceName, @ServerName, @Username, @Password, @DBName, @DBType)";
            }
            else
            {
                oID = m_strSourceID;
                strSQL = "UPDATE AMS_ExternalSources SET SourceName = @SourceName, ServerName = @ServerName, Username = @Username , Password = @Password, DBName = @DBName, DBType = @DBType WHERE ID = @SourceID";
            }
            System.Data.IDataParameter[] prams = new System.Data.IDataParameter[7];
            prams[0] = m_dbProvider.CreateParameter("@SourceID", oID);
            prams[1] = m_dbProvider.CreateParameter("@SourceName", m_strSourceName);
            prams[2] = m_dbProvider.CreateParameter("@ServerName", m_strSourceServer);
            prams[3] = m_dbProvider.CreateParameter("@Username", m_strSourceUsername);
            prams[4] = m_dbProvider.CreateParameter("@Password", m_strSourcePassword);
            // An empty database name is stored as NULL rather than as an empty string, which
            // matches how the loading constructor leaves the field empty when the column is NULL.
            if (m_strSourceDBName == string.Empty)
            {
                prams[5] = m_dbProvider.CreateParameter("@DBName", System.DBNull.Value);
            }
            else
            {
                prams[5] = m_dbProvider.CreateParameter("@DBName", m_strSourceDBName);
            }
            // Converts the enum back to the stored number: Oracle gives 0 and SQL Server gives 1.
            int nDBType = (m_dbType == eExternalDBType.dbTypeOracle) ? 0 : 1;
            prams[6] = m_dbProvider.CreateParameter("@DBType", nDBType); 
            try
            {
                if (m_dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, prams) <= 0)
                {
                    // When no row is affected, the SQL text is recorded in LastError; the
                    // parameter values are not included.
                    m_strLastError = "SQL Operation failed:"+ strSQL;
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_strLastError = ex.Message;
                return false;
            }
            m_strLastError = string.Empty;
            return true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Name, password, server and user name are mandatory, while the database name is optional.
        /// Each mandatory field is compared against string.Empty, its default value.
        /// </summary>
        private bool IsObjectComplete()
        {
            if (m_strSourceName == string.Empty || 
                m_strSourcePassword == string.Empty ||
                m_strSourceServer == string.Empty ||
                m_strSourceUsername == string.Empty) 
            {
                return false;
            }
            m_strLastError = string.Empty;
            return true;
        }
        #endregion
    }
}
