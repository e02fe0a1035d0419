/*
 * Runs SQL text and stored procedures through an ADO.NET DbProviderFactory. Run, and
 * ExecuteDatareader with its own copy of the same choice, uses the shared DBConnection from
 * GetConnection when it is open, joining its live transaction; otherwise it opens a connection
 * just for that call. Each execution passes through Trace, which logs the SQL at verbose level and
 * logs, then rethrows, any failure. Query results become DataSet tables through the factory's data
 * adapter, or through a reader-based loader when the factory has none. Two static caches, shared
 * by all instances and each guarded by a lock, hold the named queries from an embedded XML
 * resource and the primary key columns per table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml;
using AdminStudio.Trace;

namespace AdminStudio.Data
{
    /// <summary>
    /// Runs the application's SQL on the ADO.NET provider chosen by DbProviderFactory. Commands run on the
    /// shared connection (GetConnection) while it is open, inside its transaction; otherwise each call opens
    /// and closes a connection of its own.
    /// </summary>
    public class DBProvider
    {
        /// <summary>
        /// LoadQueries finds the query file only if it is embedded under exactly this manifest
        /// resource name.
        /// </summary>
        private const string QueryResource = "AdminStudio.Data.Queries.xml";
        /// <summary>
        /// Null until the first LoadQueries call fills it; after that it is never reloaded.
        /// </summary>
        private static Dictionary<string, string> s_queries;
        private static readonly object s_queryLock = new object();
        /// <summary>
        /// Keyed by table name alone, case-insensitively, so every provider reads the same entry
        /// for a name, whatever its connection string.
        /// </summary>
        private static readonly Dictionary<string, string[]> s_keys = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        private readonly System.Data.Common.DbProviderFactory m_oFactory;
        private readonly string m_strConnectionString;
        private readonly string m_strProviderName;
        private readonly TraceLog m_oTrace;
        /// <summary>
        /// Created lazily by GetConnection. Run and ExecuteDatareader use it only while its State
        /// is Open, so a connection that exists but is closed still leaves each call on a
        /// connection of its own.
        /// </summary>
        private DBConnection m_oConnection;

        public DBProvider(System.Data.Common.DbProviderFactory factory, string connectionString, string providerName, TraceLog trace)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            m_oFactory = factory;
            m_strConnectionString = connectionString;
            m_strProviderName = providerName;
            m_oTrace = trace;
        }

        /// <summary>The client's offset from UTC in minutes (as the browser reports it).</summary>
        public int ClientTimeZoneOffset { get; set; }

        public string GetConnectionString()
        {
            return m_strConnectionString;
        }

        public TraceLog GetTraceObject()
        {
            // A provider constructed without a trace logs to WebTrace.Instance instead.
            return m_oTrace ?? WebTrace.Instance;
        }

        public DBEntityBase.enDataSourceType getDataSourceType()
        {
            // Any provider name containing "Oracle" (any case) gives Oracle; every other name,
            // including null, gives SqlServer.
            return DBEntityBase.GetDataSourceType(m_strProviderName);
        }

        /// <summary>The connection shared by this provider's commands while it is open.</summary>
        public DBConnection GetConnection()
        {
            // Nothing in this class opens, closes or disposes this connection, so the caller who
            // opens it also owns closing or disposing it.
            if (m_oConnection == null)
                m_oConnection = new DBConnection(NewConnection());
            return m_oConnection;
        }

        #region parameters and ids

        public IDataParameter CreateParameter(string name, object value)
        {
            DbParameter p = m_oFactory.CreateParameter();
            p.ParameterName = FormatName(name);
            // A null value becomes DBNull.Value so the parameter is sent as SQL NULL; ADO.NET
            // providers treat a parameter whose Value is null as not supplied.
            p.Value = value ?? DBNull.Value;
            return p;
        }

        public IDataParameter CreateParameter(string name, DbType type, ParameterDirection direction)
        {
            DbParameter p = m_oFactory.CreateParameter();
            p.ParameterName = FormatName(name);
            p.DbType = type;
            p.Direction = direction;
            return p;
        }

        public IDataParameter CreateParameter(string name, DbType type, int size, ParameterDirection direction, string sourceColumn)
        {
            // Size lives on DbParameter, not IDataParameter, so the result is cast back; the cast
            // holds because the factory created a DbParameter.
            IDataParameter p = CreateParameter(name, type, direction);
            ((DbParameter)p).Size = size;
            p.SourceColumn = sourceColumn;
            return p;
        }

        /// <summary>The name of a parameter without its prefix, as it stands after "@" in the SQL.</summary>
        public string FormatParameter(string name)
        {
            // "@Name", ":Name" and "?Name" all give "Name"; TrimStart also strips repeated
            // prefixes, so "@@x" gives "x".
            return name == null ? null : name.TrimStart('@', ':', '?');
        }

        /// <summary>A table name quoted for T-SQL ([name]).</summary>
        public string FormatTable(string table)
        {
            return Quote(table);
        }

        /// <summary>A column name quoted for T-SQL ([name]).</summary>
        public string FormatColumn(string column)
        {
            return Quote(column);
        }

        private static string Quote(string name)
        {
            // A null or empty name, or one already starting with "[", is returned unchanged.
            // Otherwise each "]" is doubled, so "A]B" becomes "[A]]B]".
            if (string.IsNullOrEmpty(name) || name[0] == '[') return name;
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string FormatName(string name)
        {
            // Every name gets the "@" prefix, whatever the provider: "ID" and ":ID" become "@ID",
            // and "@ID" is kept as it is.
            if (string.IsNullOrEmpty(name) || name[0] == '@') return name;
            return "@" + name.TrimStart(':', '?');
        }

        public Guid GetZeroGuid()
        {
            return Guid.Empty;
        }

        public Guid GetNewID()
        {
            return Guid.NewGuid();
        }

        /// <summary>Turns an id held as text (or object) into the Guid the database stores.</summary>
        public object ConvertExistingID(object id)
        {
            // Null, DBNull and blank text all map to DBNull. A Guid passes through unchanged; any
            // other value is turned into text and parsed, and the Guid constructor throws
            // FormatException on text that is not a Guid.
            if (id == null || id == DBNull.Value) return DBNull.Value;
            if (id is Guid) return id;
            string s = Convert.ToString(id).Trim();
            if (s.Length == 0) return DBNull.Value;
            return new Guid(s);
        }

        #endregion

        #region execution

        public int ExecuteNonQuery(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return Run(commandType, commandText, commandParameters, cmd => cmd.ExecuteNonQuery());
        }

        public object ExecuteScalar(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            object result = Run(commandType, commandText, commandParameters, cmd => cmd.ExecuteScalar());
            // Both "no row" and a NULL column come back as null, so callers cannot tell the two
            // apart.
            return result == DBNull.Value ? null : result;
        }

        public DataSet ExecuteDataset(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            DataSet ds = new DataSet();
            // The lambda returns 0 only because Run needs a result. Rows land in "Table", and
            // further result sets land in "Table1", "Table2" and so on.
            Run(commandType, commandText, commandParameters, cmd => { Fill(cmd, ds, "Table"); return 0; });
            return ds;
        }

        /// <summary>Runs a query and returns its reader; a connection opened for it closes with the reader.</summary>
        public IDataReader ExecuteDatareader(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            DBConnection shared = m_oConnection;
            if (shared != null && shared.State == ConnectionState.Open)
            {
                // On the shared connection the reader does not close that connection when
                // disposed, so the connection stays open for the caller's later commands.
                DbCommand cmd = PrepareCommand(shared.Connection, shared.ActiveTransaction, commandType, commandText, commandParameters);
                return Trace(commandText, () => cmd.ExecuteReader());
            }
            DbConnection conn = NewConnection();
            try
            {
                // A connection opened here is owned by the reader through CloseConnection. If
                // opening or executing throws, no reader exists to close it, so the catch disposes
                // it before rethrowing.
                conn.Open();
                DbCommand cmd = PrepareCommand(conn, null, commandType, commandText, commandParameters);
                return Trace(commandText, () => cmd.ExecuteReader(CommandBehavior.CloseConnection));
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        /// <summary>Fills the named table of the data set with the rows of the query.</summary>
        public DataSet FillDataSet(DataSet dataSet, string commandText, string tableName)
        {
            if (dataSet == null) dataSet = new DataSet();
            // The same DataSet instance is filled and returned, so repeated calls can add several
            // tables to one set; a null argument starts a new one.
            Run(CommandType.Text, commandText, null, cmd => { Fill(cmd, dataSet, tableName); return 0; });
            return dataSet;
        }

        /// <summary>Runs an INSERT into a table with an identity column and returns the new identity value.</summary>
        public object InsertRowinTableWithIdentityColumn(CommandType commandType, string commandText, params IDataParameter[] commandParameters)
        {
            return Run(commandType, commandText, commandParameters, cmd =>
            {
                cmd.ExecuteNonQuery();
                // The identity query must run on the same connection, and in the same transaction,
                // because @@IDENTITY is scoped to the session that did the insert.
                DbCommand idCmd = cmd.Connection.CreateCommand();
                idCmd.Transaction = cmd.Transaction;
                idCmd.CommandText = "SELECT @@IDENTITY";
                object id = idCmd.ExecuteScalar();
                return id == DBNull.Value ? null : id;
            });
        }

        /// <summary>Writes the changed rows of a table back to the database table of the same name.</summary>
        public int UpdateTable(DataTable table, string tableName)
        {
            // The "UPDATE" text is what Trace logs. The command, with its connection and
            // transaction, goes to TableUpdater, and its count becomes the result.
            return Run(CommandType.Text, "UPDATE " + tableName, null, cmd => new TableUpdater(this, cmd).Update(table, tableName));
        }

        private T Run<T>(CommandType commandType, string commandText, IDataParameter[] commandParameters, Func<DbCommand, T> action)
        {
            DBConnection shared = m_oConnection;
            // On the shared open connection nothing is disposed, so it stays open. On the other
            // path the using block closes the private connection even when the action throws.
            if (shared != null && shared.State == ConnectionState.Open)
            {
                DbCommand cmd = PrepareCommand(shared.Connection, shared.ActiveTransaction, commandType, commandText, commandParameters);
                return Trace(commandText, () => action(cmd));
            }
            using (DbConnection conn = NewConnection())
            {
                conn.Open();
                DbCommand cmd = PrepareCommand(conn, null, commandType, commandText, commandParameters);
                return Trace(commandText, () => action(cmd));
            }
        }

        private T Trace<T>(string commandText, Func<T> action)
        {
            TraceLog log = GetTraceObject();
            // The check skips building the log text when verbose tracing is off.
            if (log.IsEnabled(System.Diagnostics.TraceLevel.Verbose))
                log.LogVerbose("SQL: " + commandText);
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                log.LogError(string.Format("DBProvider: {0} in SQL: {1}", ex.Message, commandText));
                // A bare throw keeps the original exception and its stack trace after the failure
                // has been logged with its SQL.
                throw;
            }
        }

        private DbCommand PrepareCommand(DbConnection conn, DbTransaction transaction, CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandType = commandType;
            cmd.CommandText = commandText;
            // When the connection has a pending local transaction, SqlClient rejects any command
            // whose Transaction is not set to it.
            if (transaction != null)
                cmd.Transaction = transaction;
            if (commandParameters != null)
            {
                foreach (IDataParameter p in commandParameters)
                {
                    // Null entries are skipped. Only Input parameters get DBNull in place of null;
                    // output and input-output parameters are left as given.
                    if (p == null) continue;
                    if (p.Direction == ParameterDirection.Input && p.Value == null)
                        p.Value = DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        private void Fill(DbCommand cmd, DataSet ds, string tableName)
        {
            DbDataAdapter adapter = m_oFactory.CreateDataAdapter();
            // The base DbProviderFactory.CreateDataAdapter returns null, so a provider without an
            // adapter falls through to the reader loop below.
            if (adapter != null)
            {
                adapter.SelectCommand = cmd;
                adapter.Fill(ds, tableName);
                // A DbParameter can belong to only one command's collection at a time, so clearing
                // lets callers reuse the same parameter objects in another command.
                cmd.Parameters.Clear();
                return;
            }
            using (IDataReader reader = cmd.ExecuteReader())
            {
                int i = 0;
                do
                {
                    // With tableName "Orders" and three result sets, the tables are "Orders",
                    // "Orders1" and "Orders2", the same naming the adapter uses.
                    string name = i == 0 ? tableName : tableName + i;
                    // An existing table is reused, and its rows are appended rather than replaced.
                    DataTable table = ds.Tables.Contains(name) ? ds.Tables[name] : ds.Tables.Add(name);
                    LoadRows(reader, table);
                    i++;
                } while (reader.NextResult());
            }
            cmd.Parameters.Clear();
        }

        private static void LoadRows(IDataReader reader, DataTable table)
        {
            // map[c] is the table column for reader column c. Missing columns are added with the
            // reader's type, and two result columns with the same name map to one table column,
            // where the later value wins.
            int[] map = new int[reader.FieldCount];
            for (int c = 0; c < reader.FieldCount; c++)
            {
                string name = reader.GetName(c);
                if (!table.Columns.Contains(name))
                    table.Columns.Add(name, reader.GetFieldType(c));
                map[c] = table.Columns.IndexOf(name);
            }
            // BeginLoadData suspends constraint checks and index upkeep during the load.
            // EndLoadData turns them back on and can throw if the loaded rows break a constraint.
            table.BeginLoadData();
            object[] values = new object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                DataRow row = table.NewRow();
                for (int c = 0; c < values.Length; c++)
                    row[map[c]] = values[c];
                table.Rows.Add(row);
            }
            table.EndLoadData();
            // AcceptChanges leaves every loaded row Unchanged rather than Added.
            table.AcceptChanges();
        }

        internal DbConnection NewConnection()
        {
            // The connection is returned unopened; each caller opens it.
            DbConnection conn = m_oFactory.CreateConnection();
            conn.ConnectionString = m_strConnectionString;
            return conn;
        }

        #endregion

        #region catalog information and named queries

        /// <summary>The name of the database the connection string opens.</summary>
        public string GetDBName()
        {
            using (DbConnection conn = NewConnection())
            {
                // The catalog named in the connection string is read without connecting; the
                // connection is opened only when no catalog is named.
                if (!string.IsNullOrEmpty(conn.Database))
                    return conn.Database;
                conn.Open();
                return conn.Database;
            }
        }

        /// <summary>True when the catalog's schema (cssysSchemaInfo.SchemaVersion) is older than AdminStudio 7.0.</summary>
        public bool IsLowerThanAS70()
        {
            object version;
            try
            {
                version = ExecuteScalar(CommandType.Text, "SELECT SchemaVersion FROM cssysSchemaInfo");
            }
            catch (DbException)
            {
                // Any database error, such as a missing cssysSchemaInfo table, counts as "not
                // older", as do NULL and empty results below.
                return false;
            }
            Version v;
            string s = Convert.ToString(version);
            if (string.IsNullOrEmpty(s)) return false;
            // Version.TryParse needs at least a major and a minor part, so "6" becomes "6.0" and
            // gives true, while "7.0.1" gives false. Unparseable text gives false.
            if (s.IndexOf('.') < 0) s += ".0";
            return Version.TryParse(s, out v) && v.Major < 7;
        }

        /// <summary>The users of a pre-7.0 catalog (security associations and application authorizations).</summary>
        public DataSet GetDBUsers()
        {
            // Authorization is bracketed because it is a reserved word in T-SQL. UNION already
            // removes duplicates across both tables.
            DataSet ds = ExecuteDataset(CommandType.Text,
                "SELECT DISTINCT UserName FROM Association UNION SELECT DISTINCT UserName FROM [Authorization]");
            ds.DataSetName = "ASUsers";
            return ds;
        }

        /// <summary>The primary key columns of a table, read from INFORMATION_SCHEMA (cached).</summary>
        internal string[] GetPrimaryKeyColumns(string tableName)
        {
            string[] keys;
            // The lock covers only the dictionary, not the query, so two threads may both query
            // the same table; the later one stores an identical array. An empty array is cached
            // too, so a table without a key is not queried again.
            lock (s_keys)
            {
                if (s_keys.TryGetValue(tableName, out keys)) return keys;
            }
            var list = new List<string>();
            // ExecuteDatareader runs this query on the shared connection and inside its
            // transaction when that connection is open.
            using (IDataReader r = ExecuteDatareader(CommandType.Text,
                "SELECT k.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS t INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k"
                + " ON k.CONSTRAINT_NAME = t.CONSTRAINT_NAME AND k.TABLE_NAME = t.TABLE_NAME AND k.TABLE_SCHEMA = t.TABLE_SCHEMA"
                + " WHERE t.CONSTRAINT_TYPE = 'PRIMARY KEY' AND t.TABLE_NAME = @t ORDER BY k.ORDINAL_POSITION",
                CreateParameter("@t", tableName)))
            {
                while (r.Read())
                    if (!list.Contains(r.GetString(0))) list.Add(r.GetString(0));
            }
            keys = list.ToArray();
            lock (s_keys) s_keys[tableName] = keys;
            return keys;
        }

        /// <summary>The T-SQL of a named query from the query file shipped with this assembly (Queries.xml); empty when there is none.</summary>
        public string GetQueryFromXmlFile(string queryName)
        {
            Dictionary<string, string> queries = LoadQueries();
            string sql;
            if (queries.TryGetValue(queryName, out sql))
                return sql;
            // A missing name is logged and yields an empty string rather than an exception, so
            // callers must check for it.
            GetTraceObject().LogWarning("DBProvider: no query named " + queryName + " in Queries.xml");
            return string.Empty;
        }

        private static Dictionary<string, string> LoadQueries()
        {
            lock (s_queryLock)
            {
                // Every caller takes the lock; after the first load this check returns at once.
                if (s_queries != null) return s_queries;
                var queries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (Stream s = typeof(DBProvider).Assembly.GetManifestResourceStream(QueryResource))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(s);
                    foreach (XmlElement q in doc.SelectNodes("/Queries/Query"))
                        queries[q.GetAttribute("name")] = q.InnerText.Trim();
                }
                // The field is set only after a complete load, so a load that throws leaves it
                // null and the next call tries again.
                return s_queries = queries;
            }
        }

        #endregion
    }
}
