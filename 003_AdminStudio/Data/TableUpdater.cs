/*
 * Turns a DataTable's pending changes into one parameterised INSERT, UPDATE or DELETE per row and
 * runs each through the command passed in. Update picks the changed rows, and GetKeys settles the
 * key columns once per call. Param adds numbered parameters to that shared command, which is
 * cleared before each row's statement. Each row is accepted right after its statement runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace AdminStudio.Data
{
    /// <summary>
    /// Writes a DataTable's changed rows back: INSERT for added rows, UPDATE / DELETE by the table's primary key
    /// (the database's, else the DataTable's own PrimaryKey, else the column named after the table). Accepts the changes it wrote.
    /// </summary>
    internal class TableUpdater
    {
        private readonly DBProvider m_oProvider;
        private readonly DbCommand m_oCommand;

        public TableUpdater(DBProvider provider, DbCommand command)
        {
            m_oProvider = provider;
            m_oCommand = command;
        }

        public int Update(DataTable table, string tableName)
        {
            // Unchanged and detached rows are left out. The rows are copied into an array, so
            // accepting them, which removes deleted rows from the table, does not disturb the
            // loop.
            DataRow[] rows = table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted);
            if (rows.Length == 0) return 0;
            string[] keys = GetKeys(table, tableName);
            int count = 0;
            foreach (DataRow row in rows)
            {
                // Parameter names come from the collection's count, so clearing here restarts the
                // numbering at @p0 for each statement.
                m_oCommand.Parameters.Clear();
                var sql = new StringBuilder();
                if (row.RowState == DataRowState.Added)
                {
                    var cols = new List<string>();
                    var vals = new List<string>();
                    foreach (DataColumn c in table.Columns)
                    {
                        // Auto-increment and null columns are left out of the column list, so the
                        // database supplies their values or defaults.
                        if (c.AutoIncrement || row.IsNull(c)) continue;
                        cols.Add(m_oProvider.FormatColumn(c.ColumnName));
                        vals.Add(Param(row[c]));
                    }
                    sql.Append("INSERT INTO ").Append(m_oProvider.FormatTable(tableName)).Append(" (").Append(string.Join(", ", cols))
                       .Append(") VALUES (").Append(string.Join(", ", vals)).Append(")");
                }
                else
                {
                    // Rows handled earlier in the loop stay written and accepted when this throws.
                    if (keys.Length == 0)
                        throw new InvalidOperationException("Table " + tableName + " has no primary key to update rows by.");
                    if (row.RowState == DataRowState.Modified)
                    {
                        var sets = new List<string>();
                        foreach (DataColumn c in table.Columns)
                        {
                            // Key columns are never set, and a column is skipped when its original
                            // and current values are equal by Equals, so DBNull left as DBNull
                            // counts as unchanged.
                            if (Array.IndexOf(keys, c.ColumnName) >= 0 || Equals(row[c, DataRowVersion.Original], row[c, DataRowVersion.Current])) continue;
                            sets.Add(m_oProvider.FormatColumn(c.ColumnName) + " = " + Param(row[c]));
                        }
                        // A row marked modified with no value actually different runs no statement
                        // and is just accepted.
                        if (sets.Count == 0) { row.AcceptChanges(); continue; }
                        sql.Append("UPDATE ").Append(m_oProvider.FormatTable(tableName)).Append(" SET ").Append(string.Join(", ", sets));
                    }
                    else
                    {
                        sql.Append("DELETE FROM ").Append(m_oProvider.FormatTable(tableName));
                    }
                    // Key values come from the Original version: a deleted row has no current
                    // version, and an edited key must still find the stored row.
                    for (int i = 0; i < keys.Length; i++)
                        sql.Append(i == 0 ? " WHERE " : " AND ").Append(m_oProvider.FormatColumn(keys[i])).Append(" = ")
                           .Append(Param(row[keys[i], DataRowVersion.Original]));
                }
                m_oCommand.CommandType = CommandType.Text;
                m_oCommand.CommandText = sql.ToString();
                // count adds up the affected rows each statement reports, so the result counts
                // database rows, not DataRows.
                count += m_oCommand.ExecuteNonQuery();
                row.AcceptChanges();
            }
            m_oCommand.Parameters.Clear();
            return count;
        }

        private string Param(object value)
        {
            // Names follow the parameters already on the command, e.g. the third value of a
            // statement becomes @p2.
            string name = "@p" + m_oCommand.Parameters.Count;
            DbParameter p = m_oCommand.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            m_oCommand.Parameters.Add(p);
            return name;
        }

        private string[] GetKeys(DataTable table, string tableName)
        {
            // Keys declared in the database win; the DataTable's PrimaryKey is used only when none
            // are returned.
            string[] keys = m_oProvider.GetPrimaryKeyColumns(tableName);
            if (keys.Length > 0) return keys;
            var list = new List<string>();
            foreach (DataColumn c in table.PrimaryKey) list.Add(c.ColumnName);
            if (list.Count == 0)
            {
                // a table without a declared key: its id column is named after it (AMS_Issues: IssueID)
                string name = tableName.StartsWith("AMS_", StringComparison.OrdinalIgnoreCase) ? tableName.Substring(4) : tableName;
                // Tries the full name, then the name with trailing s characters trimmed, e.g.
                // AMS_Issues tries IssuesID, then IssueID. Contains ignores case, and the column's
                // own spelling is what gets stored.
                foreach (string candidate in new[] { name + "ID", name.TrimEnd('s') + "ID" })
                    if (table.Columns.Contains(candidate)) { list.Add(table.Columns[candidate].ColumnName); break; }
            }
            // An empty array makes Update throw on the first modified or deleted row, while added
            // rows still insert.
            return list.ToArray();
        }
    }
}
