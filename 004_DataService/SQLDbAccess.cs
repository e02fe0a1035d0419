/*
 * Runs SQL against the DefaultConnectionString database through one SqlConnection and one
 * SqlCommand shared by every caller in the process. Each public query method takes lockObject,
 * opens the connection if it is closed, rebinds the command and replaces its parameters. Calls
 * therefore run one at a time and do not see each other's parameters. ExecuteScalar rethrows
 * failures, while GetResults catches them and returns null.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using AdminStudio.Data.RelationalObjects;
using System.Configuration;

namespace WFM.DataService
{
    public static class SQLDbAccess
    {
        /// <summary>
        /// Public, so other code can lock on it too; all use of the shared command must hold it,
        /// because CommandText and Parameters are overwritten on each call.
        /// </summary>
        public static object lockObject;
        private static SqlCommand m_DBCommand;
        private static SqlConnection m_DBConnection;

        static SQLDbAccess()
        {
            lockObject = new object();
            // Reads the connection string once; a missing entry makes the static constructor fail,
            // and every later use of the class throws a TypeInitializationException.
            m_DBConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnectionString"].ConnectionString);
        }

        private static void CloseConnection()
        {
            if (m_DBConnection.State == ConnectionState.Open)
            {
                m_DBConnection.Close();
            }
        }

        public static string GetConnectionString()
        {
            var str = string.Empty;
            str = m_DBConnection.ConnectionString;
            return str;
        }

        /// <summary>
        /// Every parameter is NVarChar and takes the value's ToString() text, so 42 becomes "42";
        /// null becomes an empty string rather than DBNull, so it never matches SQL NULL.
        /// </summary>
        public static SqlParameter CreateParameter(string name, object value)
        {
            return new SqlParameter(name, SqlDbType.NVarChar)
            {
                Value = value == null ? string.Empty : value.ToString()
            };
        }

        public static object ExecuteScalar(CommandType commandType, string SqlQuery)
        {
            return ExecuteScalar(commandType, SqlQuery, new SqlParameter[0]);
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        public static object ExecuteScalar(CommandType commandType, string SqlQuery, params SqlParameter[] parameters)
        {
            object obj2 = null;
            try
            {
                lock (lockObject)
                {
                    GetConnection();
                    m_DBCommand.Connection = m_DBConnection;
                    m_DBCommand.CommandText = SqlQuery;
                    m_DBCommand.CommandType = commandType;
                    SetParameters(parameters);
                    obj2 = m_DBCommand.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return obj2;

        }

        public static IList<T> GetResults<T>(Type objType, string query) where T : new()
        {
            return GetResults<T>(objType, query, new SqlParameter[0]);
        }

        /// <summary>
        /// Fills a DataSet from the shared command and maps its first table to a list of T. Any
        /// exception, including a SQL error, is caught, and the method then returns null.
        /// </summary>
        public static IList<T> GetResults<T>(Type objType, string query, params SqlParameter[] parameters) where T : new()
        {
            DataSet set = new DataSet();
            SqlDataAdapter adapter = null;
            IList<T> list = null;
            try
            {
                lock (lockObject)
                {
                    GetConnection();
                    adapter = new SqlDataAdapter(m_DBCommand);
                    m_DBCommand.CommandText = query;
                    m_DBCommand.CommandType = CommandType.Text;
                    SetParameters(parameters);
                    adapter.Fill(set);
                    list = set.Tables[0].ToGenericList<T>();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (set != null)
                {
                    set = null;
                }
                if (adapter != null)
                {
                    adapter = null;
                }
            }
            return list;
        }

        private static void SetCommand()
        {
            if (m_DBCommand == null)
            {
                m_DBCommand = new SqlCommand();
            }
            m_DBCommand.Connection = m_DBConnection;
        }

        private static void SetParameters(SqlParameter[] parameters)
        {
            // Clearing first keeps the previous call's parameters off the shared command.
            m_DBCommand.Parameters.Clear();
            if (parameters != null)
            {
                m_DBCommand.Parameters.AddRange(parameters);
            }
        }

        #region Private Methods
        private static void GetConnection()
        {
            // Only a Closed connection is opened, and these methods leave it open, so later calls
            // reuse it.
            if (m_DBConnection.State == ConnectionState.Closed)
            {
                m_DBConnection.Open();
            }
            SetCommand();
        }
        #endregion
    }
}
