/*
 * Copies one template and the rows that hang off it under fresh ids, then either inserts them
 * through the provider or renders them as INSERT statements. Collect reads each source table with
 * a WHERE clause that ties it back to the template. It registers a new Guid for every Guid value
 * found in a key column, then rewrites every matching Guid cell in all collected tables, and
 * finally stamps the template row with the new name, company, person and times. Both public copy
 * methods call Collect and pass each row through InsertSql; they differ only in how a cell becomes
 * SQL text (a parameter or a literal). CopiedTemplateID is set only after every row has been
 * emitted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using AdminStudio.Data;

namespace AdminStudio.Global
{
    /// <summary>
    /// Copies a template under a new name: its row in AMS_Templates, phases and steps, data groups, data elements
    /// and their options, conditions and, on request, its permissions and notifications (AMS_TemplateRole).
    /// Every row gets a new id and every id of the old template that a copied row refers to (parent, next and
    /// previous item, condition item...) is replaced by its new id. The copy goes into the current database or
    /// into a T-SQL script.
    /// </summary>
    public class CopyTemplateEx
    {
        private readonly DBProvider m_oProvider;
        private readonly string m_strTemplateID;
        private readonly string m_strNewName;
        private string m_strCopiedTemplateID;

        public CopyTemplateEx(DBProvider provider, string strTemplateID, string strNewName)
        {
            m_oProvider = provider;
            m_strTemplateID = strTemplateID;
            m_strNewName = strNewName;
        }

        /// <summary>The id of the copy made last (null until a copy succeeded).</summary>
        public string CopiedTemplateID
        {
            get { return m_strCopiedTemplateID; }
        }

        /// <summary>
        /// Reports failure as false rather than throwing; any exception, including a missing
        /// template, is logged with the template id and message. The connection is opened only if
        /// it was closed, and is closed again only in that case. A transaction is begun only when
        /// the connection has none, so an outer transaction is left to its owner to commit or roll
        /// back.
        /// </summary>
        public bool CopyTemplateToCurrentDatabase(string strPersonID, string strCompanyID, bool bCopyPermissions, bool bCopyNotifications)
        {
            try
            {
                string newId;
                List<DataTable> tables = Collect(strPersonID, strCompanyID, bCopyPermissions, bCopyNotifications, out newId);
                DBConnection conn = m_oProvider.GetConnection();
                bool bOpened = conn.State != ConnectionState.Open;
                if (bOpened) conn.Open();
                IDbTransaction tx = conn.Transaction == null ? conn.BeginTransaction() : null;
                try
                {
                    foreach (DataTable table in tables)
                        foreach (DataRow row in table.Rows)
                        {
                            var prams = new List<IDataParameter>();
                            // Each cell becomes a new parameter named by its position, so a row
                            // with three non-identity columns runs with @p0, @p1 and @p2. The list
                            // is created afresh for each row, so numbering restarts at @p0.
                            string sql = InsertSql(table, row, v =>
                            {
                                string name = "@p" + prams.Count;
                                prams.Add(m_oProvider.CreateParameter(name, v));
                                return name;
                            });
                            m_oProvider.ExecuteNonQuery(CommandType.Text, sql, prams.ToArray());
                        }
                    if (tx != null) tx.Commit();
                }
                catch
                {
                    if (tx != null) tx.Rollback();
                    throw;
                }
                finally
                {
                    if (bOpened) conn.Close();
                }
                // Set only after every insert ran (and committed, when this method began the
                // transaction), so a failed copy leaves the id of the previous copy in place.
                m_strCopiedTemplateID = newId;
                return true;
            }
            catch (Exception ex)
            {
                m_oProvider.GetTraceObject().LogError(string.Format("CopyTemplateEx: copying template {0} failed: {1}", m_strTemplateID, ex.Message));
                return false;
            }
        }

        /// <summary>The copy as a T-SQL script of INSERT statements (one per line) to run on another database.</summary>
        public string CopyTemplateToSQLFile(string strPersonID, string strCompanyID, bool bCopyPermissions, bool bCopyNotifications)
        {
            // Unlike the database copy, an exception from Collect, such as a missing template,
            // reaches the caller here.
            string newId;
            List<DataTable> tables = Collect(strPersonID, strCompanyID, bCopyPermissions, bCopyNotifications, out newId);
            var sb = new StringBuilder();
            foreach (DataTable table in tables)
                foreach (DataRow row in table.Rows)
                    sb.AppendLine(InsertSql(table, row, Literal) + ";");
            m_strCopiedTemplateID = newId;
            return sb.ToString();
        }

        /// <summary>
        /// Inserts follow the order of this source list, so the template row comes first, then
        /// phases and steps, data groups, elements and options, conditions, and roles. The code
        /// below also reads tables[0] as the template table.
        /// </summary>
        private List<DataTable> Collect(string strPersonID, string strCompanyID, bool bPermissions, bool bNotifications, out string newTemplateId)
        {
            // The template id becomes a T-SQL string literal with its quotes doubled, e.g. ab'c
            // becomes 'ab''c', and that literal is embedded in every WHERE clause and subselect
            // below.
            string tpl = "'" + m_strTemplateID.Replace("'", "''") + "'";
            string wfMajors = "SELECT WFMajorItemID FROM AMS_WFMajorItemTpl WHERE TemplateID = " + tpl;
            string dataMajors = "SELECT DataMajorItemID FROM AMS_DataMajorItemTpl WHERE TemplateID = " + tpl;
            string dataMinors = "SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMajorItemID IN (" + dataMajors + ")";
            var sources = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("AMS_Templates", "TemplateID = " + tpl),
                new KeyValuePair<string, string>("AMS_WFMajorItemTpl", "TemplateID = " + tpl),
                new KeyValuePair<string, string>("AMS_WFMinorItemTpl", "WFMajorItemID IN (" + wfMajors + ")"),
                new KeyValuePair<string, string>("AMS_DataMajorItemTpl", "TemplateID = " + tpl),
                new KeyValuePair<string, string>("AMS_DataMinorItemTpl", "DataMajorItemID IN (" + dataMajors + ")"),
                new KeyValuePair<string, string>("AMS_DataMinorItemTextTpl", "DataMinorItemID IN (" + dataMinors + ")"),
                new KeyValuePair<string, string>("AMS_Condition", "TemplateID = " + tpl),
                new KeyValuePair<string, string>("AMS_ConditionOption", "ConditionID IN (SELECT ConditionID FROM AMS_Condition WHERE TemplateID = " + tpl + ")")
            };
            // Role rows are read when either option is on; FilterRoles then keeps or trims them
            // according to each option.
            if (bPermissions || bNotifications)
                sources.Add(new KeyValuePair<string, string>("AMS_TemplateRole", "TemplateID = " + tpl));

            var tables = new List<DataTable>();
            // Keys are the Guid's ToString form compared case-insensitively, so a Guid column and
            // an uppercase string column that hold the same id share one new Guid.
            var idMap = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (var source in sources)
            {
                DataSet ds = m_oProvider.FillDataSet(new DataSet(), "SELECT * FROM " + source.Key + " WHERE " + source.Value, source.Key);
                DataTable table = ds.Tables[source.Key];
                // Only the template table must have rows; any other table may be empty and then
                // adds no inserts.
                if (source.Key == "AMS_Templates" && table.Rows.Count == 0)
                    throw new ArgumentException("No template " + m_strTemplateID);
                if (source.Key == "AMS_TemplateRole")
                    FilterRoles(table, bPermissions, bNotifications);
                // New ids are made only for values found in key columns. A Guid in any other
                // column is rewritten below only if it equals some key collected from these
                // tables; otherwise it keeps its value.
                foreach (string key in KeyColumns(source.Key))
                {
                    if (!table.Columns.Contains(key)) continue;
                    DataColumn col = table.Columns[key];
                    foreach (DataRow row in table.Rows)
                    {
                        Guid old;
                        if (TryGuid(row[col], out old))
                            idMap[old.ToString()] = Guid.NewGuid();
                    }
                    // An integer key gets no idMap entry, since TryGuid fails for it. It is marked
                    // so that InsertSql leaves it out and the database assigns the value.
                    if (IsInteger(col.DataType))
                        col.ExtendedProperties["identity"] = true;
                }
                tables.Add(table);
            }

            // This pass runs after every table's keys are known, so a reference to a key of a
            // later table, or of the same table, is rewritten too. The cell keeps its type: a Guid
            // cell gets a Guid, a string cell gets the new id in uppercase.
            foreach (DataTable table in tables)
                foreach (DataRow row in table.Rows)
                    foreach (DataColumn col in table.Columns)
                    {
                        Guid old, mapped;
                        if (TryGuid(row[col], out old) && idMap.TryGetValue(old.ToString(), out mapped))
                            row[col] = row[col] is Guid ? (object)mapped : mapped.ToString().ToUpperInvariant();
                    }

            // tables[0] is AMS_Templates and has at least one row, as checked above; its
            // TemplateID already holds the new id after the rewrite.
            DataTable tplTable = tables[0];
            DataRow tplRow = tplTable.Rows[0];
            newTemplateId = Convert.ToString(tplRow["TemplateID"]);
            // callers hand the name either as it is or escaped for a T-SQL literal (AMS_TEMPLATE: ' doubled)
            tplRow["TemplateName"] = m_strNewName.Replace("''", "'");
            // Both company columns are tried because SetIfPresent skips a column the table lacks.
            // A null value, such as a null strCompanyID, leaves the copied value unchanged.
            SetIfPresent(tplRow, "SCompanyID", strCompanyID);
            SetIfPresent(tplRow, "CompanyID", strCompanyID);
            SetIfPresent(tplRow, "IsGlobal", false);
            SetIfPresent(tplRow, "CreatedBy", strPersonID);
            SetIfPresent(tplRow, "UpdatedBy", strPersonID);
            SetIfPresent(tplRow, "CreateDate", DateTimeHelper.GetUniversalDateTimeEx());
            SetIfPresent(tplRow, "LastUpdate", DateTimeHelper.GetUniversalDateTimeEx());
            return tables;
        }

        /// <summary>Keeps the permission rows and/or the notification rows of a template's roles.</summary>
        private static void FilterRoles(DataTable table, bool bPermissions, bool bNotifications)
        {
            // Walks backward so that RemoveAt does not shift rows still to be visited. A row is
            // dropped unless it carries a wanted kind. A row carrying both kinds when only one is
            // wanted keeps that one and has the other cleared; e.g. with only permissions wanted,
            // a row with Permission R and EventType 2 stays, with EventType set to 0.
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = table.Rows[i];
                bool isPermission = table.Columns.Contains("Permission") && IsSet(row["Permission"]);
                bool isNotification = table.Columns.Contains("EventType") && IsSet(row["EventType"]);
                if (!(bPermissions && isPermission) && !(bNotifications && isNotification))
                {
                    table.Rows.RemoveAt(i);
                    continue;
                }
                if (!bPermissions && isPermission) row["Permission"] = DBNull.Value;
                if (!bNotifications && isNotification) row["EventType"] = 0;
            }
        }

        /// <summary>A permission ('R', 'W'; 'N' is none) or event flag that is set.</summary>
        private static bool IsSet(object v)
        {
            // Null, DBNull, empty or blank text, "0" and "N" in either case count as not set; e.g.
            // " R " is set and "0" is not.
            if (v == null || v == DBNull.Value) return false;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            return s.Length > 0 && s != "0" && !s.Equals("N", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The table's primary key, else its column named after it (AMS_TemplateRole: TemplateRoleID).</summary>
        private string[] KeyColumns(string table)
        {
            // When the provider reports no primary key, the fallback name is the table name
            // without a leading AMS_ (any case) plus ID, e.g. AMS_Condition gives ConditionID.
            // Collect skips that name if the table has no such column.
            string[] keys = m_oProvider.GetPrimaryKeyColumns(table);
            return keys.Length > 0 ? keys : new[] { (table.StartsWith("AMS_", StringComparison.OrdinalIgnoreCase) ? table.Substring(4) : table) + "ID" };
        }

        private static void SetIfPresent(DataRow row, string column, object value)
        {
            if (!row.Table.Columns.Contains(column) || value == null) return;
            DataColumn col = row.Table.Columns[column];
            // A string bound for a Guid column is parsed first; text that is not a Guid throws
            // here.
            if (col.DataType == typeof(Guid) && value is string)
                value = new Guid((string)value);
            row[col] = value;
        }

        /// <summary>
        /// The value delegate turns each cell into SQL text: a parameter name for the database
        /// copy, a literal for the script. Identity-marked columns are skipped for both the column
        /// and value lists, which keeps the two lists aligned.
        /// </summary>
        private string InsertSql(DataTable table, DataRow row, Func<object, string> value)
        {
            var cols = new List<string>();
            var vals = new List<string>();
            foreach (DataColumn col in table.Columns)
            {
                if (col.ExtendedProperties.ContainsKey("identity")) continue;
                cols.Add(m_oProvider.FormatColumn(col.ColumnName));
                vals.Add(value(row[col]));
            }
            return "INSERT INTO " + m_oProvider.FormatTable(table.TableName) + " (" + string.Join(", ", cols) + ") VALUES (" + string.Join(", ", vals) + ")";
        }

        private static string Literal(object v)
        {
            // Strings become Unicode N'' literals with their quotes doubled, e.g. it's becomes
            // N'it''s'. Byte arrays become hex, e.g. bytes 0A FF become 0x0AFF. Other types use
            // the invariant culture, so 1.5 never prints as 1,5.
            if (v == null || v == DBNull.Value) return "NULL";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return "'" + ((DateTime)v).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (v is Guid) return "'" + v.ToString().ToUpperInvariant() + "'";
            if (v is byte[]) return "0x" + BitConverter.ToString((byte[])v).Replace("-", "");
            if (v is string) return "N'" + ((string)v).Replace("'", "''") + "'";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static bool TryGuid(object v, out Guid g)
        {
            // Only 36-character strings, the hyphenated form, are parsed, so braced or plain
            // 32-digit text is never taken for an id. A string holding the empty Guid is rejected.
            if (v is Guid) { g = (Guid)v; return true; }
            string s = v as string;
            g = Guid.Empty;
            return s != null && s.Length == 36 && Guid.TryParse(s, out g) && g != Guid.Empty;
        }

        private static bool IsInteger(Type t)
        {
            // Only these five types count; byte, sbyte, ushort and decimal keys are not marked as
            // identity.
            return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(uint) || t == typeof(ulong);
        }
    }
}
