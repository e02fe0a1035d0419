/*
 * Manages external database source definitions in AMS_ExternalSources: it lists them for a grid,
 * loads one for editing, inserts or updates one, and deletes one. Save picks insert or update from
 * whether an id is present and the name is already taken. CheckIsSourceBeingUsed tells the edit
 * model whether AMS_ExternalSources_DataItem still refers to a source. Save and DeleteDataSource
 * record their outcome in the private m_strLastError.
 */
using System;
using System.Data;
using System.Collections.Generic;
using WFM.Data.ViewModels;
using WFM.Data;

namespace WFM.DataService
{
    public class ExternalDataSource : LogicServiceBase<IExternalDataSource>, IExternalDataSource
    {
        /// <summary>
        /// The numbers match what EditExternalDataSource reads back: a stored "0" means Oracle and
        /// any other value means SQL Server.
        /// </summary>
        public enum eExternalDBType
        {
            dbTypeOracle = 0,
            dbTypeSQLServer = 1
        }
          
        string sqlGetExternalDateSources = @"SELECT * FROM AMS_ExternalSources";

        /// <summary>
        /// To Get List of ExternalDataSource
        /// </summary>
        /// <returns>enumerable of type ExternalDataSourceList</returns>
        public IEnumerable<ExternalDataSourceList> GridExternalDataSources()
        {
            return GetGridResults<ExternalDataSourceList>(sqlGetExternalDateSources);
        }

        /// <summary>
        /// The insert has no column list, so the seven values must follow the table's column order.
        /// </summary>
        string sqlInsertExternalDataSource = @"INSERT INTO AMS_ExternalSources VALUES (@SourceID,@SourceName, @ServerName, @Username, @Password, @DBName, @DBType)";
        string sqlUpdateExternalDataSource = @"UPDATE AMS_ExternalSources SET SourceName = @SourceName, ServerName = @ServerName, Username = @Username , Password = @Password, DBName = @DBName, DBType = @DBType WHERE ID = @SourceID";
        string sqlCheckDBNameExists = "SELECT COUNT(*) FROM AMS_ExternalSources WHERE SourceName = @SourceName";
        string sqlCheckIsSourceBeingUsed = "SELECT COUNT(*) FROM AMS_ExternalSources_DataItem WHERE SourceID = @SourceID";

        /// <summary>
        /// To Insert or Update a record
        /// </summary>
        /// <param name="externalDataSourceEdit">object of type ExternalDataSourceEdit</param>
        /// <returns>boolean</returns>
        public bool Save(ExternalDataSourceEdit externalDataSourceEdit)
        {
            string strSql = string.Empty;
            object objNewGuid = null;

            bool bExists = DataSourceNameExists(externalDataSourceEdit.SourceName);

            // When the id is empty but the name exists, neither branch runs: strSql stays empty
            // and objNewGuid stays null.
            if (string.IsNullOrEmpty(externalDataSourceEdit.id) && !bExists)
            {
                objNewGuid = dbProvider.GetNewID();
                strSql = sqlInsertExternalDataSource;
            }
            else if (!string.IsNullOrEmpty(externalDataSourceEdit.id))
            {
                objNewGuid = (object)externalDataSourceEdit.id;
                strSql = sqlUpdateExternalDataSource;
            }

            // Seven parameters in table order. A null user name or password is stored as an empty
            // string, and an empty DBName as DBNull.
            IDataParameter[] paramList = new IDataParameter[7];

            paramList[0] = dbProvider.CreateParameter("@SourceID", objNewGuid);
            paramList[1] = dbProvider.CreateParameter("@SourceName", externalDataSourceEdit.SourceName);
            paramList[2] = dbProvider.CreateParameter("@ServerName", externalDataSourceEdit.ServerName);
            paramList[3] = dbProvider.CreateParameter("@Username", externalDataSourceEdit.UserName == null ? string.Empty : externalDataSourceEdit.UserName);
            paramList[4] = dbProvider.CreateParameter("@Password", externalDataSourceEdit.Password == null ? string.Empty : externalDataSourceEdit.Password);

            if (string.IsNullOrEmpty(externalDataSourceEdit.DBName))
            {
                paramList[5] = dbProvider.CreateParameter("@DBName", System.DBNull.Value);
            }
            else
            {
                paramList[5] = dbProvider.CreateParameter("@DBName", externalDataSourceEdit.DBName);
            }

            // The enum is stored as its underlying number.
            int iType = Convert.ToInt32(externalDataSourceEdit.DBType); 

            paramList[6] = dbProvider.CreateParameter("@DBType", iType);

            try
            {               
                // Zero affected rows counts as failure, for example an update of an id that no
                // longer exists.
                if ( dbProvider.ExecuteNonQuery(CommandType.Text, strSql, paramList) <= 0)
                {
                    m_strLastError = "SQL Operation failed:" + strSql;
                    return false;
                }    
            }
            catch (Exception e)
            {
                m_strLastError = e.Message;
                return false;
            }          

            m_strLastError = string.Empty;
            return true;
        }

        /// <summary>
        ///  Checks if the name already exists
        /// </summary>
        /// <param name="name">Name to be checked for</param>
        /// <returns>bool</returns>
        public bool DataSourceNameExists(string name)
        {
            return GetDataSourceCount(name) > 0;
        }

        /// <summary>
        /// Get the count if record exists or not
        /// </summary>
        /// <param name="name">Name to be checked for</param>
        /// <returns>count</returns>
        public int GetDataSourceCount(string name)
        {
            IDataParameter parm = dbProvider.CreateParameter("@SourceName", name ?? string.Empty);

            object obj = dbProvider.ExecuteScalar(CommandType.Text, sqlCheckDBNameExists, parm);
            int iReturn = 0;

            if (obj != null)
            {
                iReturn = Convert.ToInt32(obj.ToString());
            }

            return iReturn;
        }

        string sqlEditExternalDataSource = "SELECT * FROM AMS_ExternalSources WHERE id = '{0}'";

        /// <summary>
        /// Gets the external data source to edit
        /// </summary>
        /// <param name="id">external data source id</param>
        /// <returns>ExternalDataSourceEdit</returns>
        public ExternalDataSourceEdit EditExternalDataSource(string id)
        {
            string strSql = string.Format(sqlEditExternalDataSource, (id ?? string.Empty).Replace("'", "''"));

            bool IsSourceBeingUsed = CheckIsSourceBeingUsed(id);

            DataSet dsNames = dbProvider.ExecuteDataset(CommandType.Text, strSql);

            ExternalDataSourceEdit externalDataSourceEdit = new ExternalDataSourceEdit();

            externalDataSourceEdit.IsSourceBeingUsed = IsSourceBeingUsed;

            if (dsNames.Tables.Count > 0)
            {
                DataTable dt = dsNames.Tables[0];

                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];

                    if (!Convert.IsDBNull(dr["id"]))
                    {
                        externalDataSourceEdit.id = dr["id"].ToString();
                    }
                    if (!Convert.IsDBNull(dr["SourceName"]))
                    {
                        externalDataSourceEdit.SourceName = dr["SourceName"].ToString();
                    }
                    if (!Convert.IsDBNull(dr["ServerName"]))
                    {
                        externalDataSourceEdit.ServerName = dr["ServerName"].ToString();
                    }
                    if (!Convert.IsDBNull(dr["UserName"]))
                    {
                        externalDataSourceEdit.UserName = dr["UserName"].ToString();
                    }
                    if (!Convert.IsDBNull(dr["DBName"]))
                    {
                        externalDataSourceEdit.DBName = dr["DBName"].ToString();
                    }
                    if (!Convert.IsDBNull(dr["Password"]))
                    {
                        externalDataSourceEdit.Password = dr["Password"].ToString();
                    }
                    if (!Convert.IsDBNull(dr["DBType"]))
                    {
                        // A stored "0" maps to Oracle and any other value to SQL Server.
                        externalDataSourceEdit.DBType = dr["DBType"].ToString().Equals("0") ? WFMEnums.ExternalDBType.dbTypeOracle : WFMEnums.ExternalDBType.dbTypeSQLServer;
                    }

                }
            }

            return externalDataSourceEdit;
        }

        /// <summary>
        /// True when at least one data item row still refers to this source; a null id is checked
        /// as an empty string.
        /// </summary>
        public bool CheckIsSourceBeingUsed(string id)
        {
            IDataParameter parm = dbProvider.CreateParameter("@SourceID", id ?? string.Empty);

            object obj =  dbProvider.ExecuteScalar(CommandType.Text, sqlCheckIsSourceBeingUsed, parm);
            int iCount = 0;
            if (obj != null)
            {
                iCount = Convert.ToInt32(obj.ToString());
            }
            return iCount > 0;
        }

        string sqlDeleteExternalDataSource = "DELETE FROM AMS_ExternalSources WHERE ID = @SourceID";
       
        /// <summary>
        /// Delete the selected external data source id
        /// </summary>
        /// <param name="id">selected external data source ID to Delete</param>
        /// <returns>boolean True or False</returns>
        public bool DeleteDataSource(string id)
        {
            if (id.Length <= 0)
            {
                 m_strLastError = "No identifier found to associate the delete operation with.";
                return false;
            }

            IDataParameter[] paramList = new IDataParameter[] { dbProvider.CreateParameter("@SourceID", id) };

            try
            {
                if (dbProvider.ExecuteNonQuery(CommandType.Text, sqlDeleteExternalDataSource, paramList) <= 0)
                {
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

        /// <summary>
        /// Holds the text of the last Save or DeleteDataSource failure; each successful call clears
        /// it to empty.
        /// </summary>
        private string m_strLastError = string.Empty;  
    }
}
