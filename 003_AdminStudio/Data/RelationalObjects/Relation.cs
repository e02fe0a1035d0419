/*
 * Holds one table row as a case-insensitive map from column name to value. Subclass properties
 * read and write that map through typed accessors keyed by the calling member's name. Fill loads
 * the map from a data record and marks the row as present in the table. Insert, Update and Delete
 * build parameterized SQL from the map and the key with the provider's name formatting, optionally
 * inside a transaction. Update on a row that is not yet in the table inserts it instead. Provider
 * is not serialized, so a deserialized row needs Provider set before any database call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>
	/// Base of the row classes: one row of one table, read and written through DBProvider.
	/// Each subclass names its table and key; its properties are the table's columns.
	/// </summary>
	[Serializable]
	public abstract class Relation
	{
		/// <summary>
		/// Not serialized: after deserialization this is null until the Provider setter runs.
		/// </summary>
		[NonSerialized] private DBProvider _provider;
		private readonly string _table;
		private readonly string _key;
		private readonly bool _identityKey;
		/// <summary>
		/// Holds only columns that were filled or set, and Insert and Update write exactly these;
		/// ignoring case lets "email" and "Email" share one entry.
		/// </summary>
		private readonly Hashtable _values = new Hashtable(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Set by Fill and by a successful Insert; Update uses it to choose between UPDATE and
		/// INSERT.
		/// </summary>
		private bool _inTable;

		protected Relation(DBProvider provider, string table, string key, bool identityKey = false)
		{
			_provider = provider;
			_table = table;
			_key = key;
			_identityKey = identityKey;
		}

		public DBProvider Provider
		{
			get { return _provider; }
			set { _provider = value; }
		}

		public string Table { get { return _table; } }
		/// <summary>The key column; a key of several columns is written "A,B".</summary>
		public string Key { get { return _key; } }

		/// <summary>Column value as stored (DBNull.Value when not set).</summary>
		public object GetValue(string column)
		{
			object v = _values[column];
			// A missing column and a stored DBNull look the same to callers.
			return v ?? DBNull.Value;
		}

		public void SetValue(string column, object value)
		{
			// Null is stored as DBNull, so parameters send SQL NULL and getters treat it as unset.
			_values[column] = value ?? DBNull.Value;
		}

		internal void Fill(IDataRecord record)
		{
			// Clearing first drops values from an earlier fill; every column of the record is
			// kept, including ones with no property.
			_values.Clear();
			for (int i = 0; i < record.FieldCount; i++)
				_values[record.GetName(i)] = record.GetValue(i);
			_inTable = true;
		}

		#region column accessors for the subclasses

		/// <summary>
		/// With no argument, the column is the calling property's name, so ProductName reads
		/// "ProductName".
		/// </summary>
		protected string S([CallerMemberName] string column = null)
		{
			object v = GetValue(column);
			return v == DBNull.Value ? null : Convert.ToString(v);
		}

		protected int I([CallerMemberName] string column = null)
		{
			object v = GetValue(column);
			// An empty string counts as 0 instead of reaching Convert.ToInt32, which cannot parse
			// it.
			return v == DBNull.Value || (v is string s && s.Length == 0) ? 0 : Convert.ToInt32(v);
		}

		protected long L([CallerMemberName] string column = null)
		{
			object v = GetValue(column);
			return v == DBNull.Value ? 0 : Convert.ToInt64(v);
		}

		protected bool B([CallerMemberName] string column = null)
		{
			object v = GetValue(column);
			if (v == DBNull.Value) return false;
			// "1" or "true" in any case is true, and every other text, such as "yes" or "0", is
			// false; non-text values go to Convert.ToBoolean.
			if (v is string s) return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
			return Convert.ToBoolean(v);
		}

		protected DateTime D([CallerMemberName] string column = null)
		{
			object v = GetValue(column);
			// DBNull becomes DateTime.MinValue; DN returns null instead for callers that must tell
			// unset from a real date.
			return v == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(v);
		}

		protected DateTime? DN([CallerMemberName] string column = null)
		{
			object v = GetValue(column);
			return v == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(v);
		}

		protected void V(object value, [CallerMemberName] string column = null)
		{
			SetValue(column, value);
		}

		#endregion

		#region Insert / Update / Delete

		public virtual bool Insert()
		{
			return Insert(false);
		}

		public virtual bool Insert(bool useTransaction)
		{
			// A key is generated only for a single-column, non-identity key that is still unset,
			// and it is stored as text; composite keys must be set by the caller.
			if (!_identityKey && _key.IndexOf(',') < 0 && GetValue(_key) == DBNull.Value)
				SetValue(_key, Convert.ToString(Provider.GetNewID()));

			List<string> cols = new List<string>();
			foreach (string c in _values.Keys)
				if (!(_identityKey && string.Equals(c, _key, StringComparison.OrdinalIgnoreCase)))
					cols.Add(c);
			// Sorting keeps the column list, and so the SQL text, the same whatever order the
			// hashtable yields.
			cols.Sort(StringComparer.OrdinalIgnoreCase);

			StringBuilder names = new StringBuilder(), values = new StringBuilder();
			IDataParameter[] prams = new IDataParameter[cols.Count];
			for (int i = 0; i < cols.Count; i++)
			{
				if (i > 0) { names.Append(", "); values.Append(", "); }
				names.Append(Provider.FormatColumn(cols[i]));
				values.Append("@").Append(Provider.FormatParameter(cols[i]));
				// Parameter i carries the value of column i, matching the names list position by
				// position.
				prams[i] = Provider.CreateParameter("@" + Provider.FormatParameter(cols[i]), _values[cols[i]]);
			}
			string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Provider.FormatTable(_table), names, values);

			return Execute(useTransaction, () =>
			{
				if (_identityKey)
				{
					object id = Provider.InsertRowinTableWithIdentityColumn(CommandType.Text, sql, prams);
					// A null id counts as a failed insert, and the row stays marked as not in the
					// table.
					if (id == null || id == DBNull.Value) return false;
					SetValue(_key, id);
					return _inTable = true;
				}
				// The row counts as stored only when at least one row was affected.
				return _inTable = Provider.ExecuteNonQuery(CommandType.Text, sql, prams) > 0;
			});
		}

		public virtual bool Update()
		{
			return Update(false);
		}

		/// <summary>Writes the row's columns; a row not in the table yet (made by get_New) is inserted.</summary>
		public virtual bool Update(bool useTransaction)
		{
			// A row that was neither loaded nor inserted is written by Insert instead.
			if (!_inTable) return Insert(useTransaction);
			StringBuilder set = new StringBuilder();
			List<IDataParameter> prams = new List<IDataParameter>();
			List<string> keys = new List<string>(_key.Split(','));
			foreach (string c in _values.Keys)
			{
				// Key columns only identify the row in WHERE and are never changed by SET.
				if (keys.Exists(k => string.Equals(c, k, StringComparison.OrdinalIgnoreCase))) continue;
				if (set.Length > 0) set.Append(", ");
				set.Append(Provider.FormatColumn(c)).Append("=@").Append(Provider.FormatParameter(c));
				prams.Add(Provider.CreateParameter("@" + Provider.FormatParameter(c), _values[c]));
			}
			// With nothing but key columns there is nothing to write, so no statement runs and the
			// result is true.
			if (set.Length == 0) return true;
			// KeyCondition runs after the SET loop, so its parameters follow the SET ones in
			// prams.
			string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", Provider.FormatTable(_table), set, KeyCondition(prams));
			return Execute(useTransaction, () => Provider.ExecuteNonQuery(CommandType.Text, sql, prams.ToArray()) > 0);
		}

		public virtual bool Delete()
		{
			return Delete(false);
		}

		public virtual bool Delete(bool useTransaction)
		{
			List<IDataParameter> prams = new List<IDataParameter>();
			// The key values come from the current map; _inTable is left as it is.
			string sql = string.Format("DELETE FROM {0} WHERE {1}", Provider.FormatTable(_table), KeyCondition(prams));
			return Execute(useTransaction, () => Provider.ExecuteNonQuery(CommandType.Text, sql, prams.ToArray()) > 0);
		}

		/// <summary>"Key=@Key [AND ...]" for this row, its parameters added to prams.</summary>
		private string KeyCondition(List<IDataParameter> prams)
		{
			StringBuilder where = new StringBuilder();
			// A key "A,B" gives "A=@A AND B=@B", with names formatted by the provider.
			foreach (string k in _key.Split(','))
			{
				if (where.Length > 0) where.Append(" AND ");
				where.Append(Provider.FormatColumn(k)).Append("=@").Append(Provider.FormatParameter(k));
				prams.Add(Provider.CreateParameter("@" + Provider.FormatParameter(k), GetValue(k)));
			}
			return where.ToString();
		}

		/// <summary>Runs one statement, inside a transaction of the provider's connection when asked.</summary>
		private bool Execute(bool useTransaction, Func<bool> statement)
		{
			if (!useTransaction)
				return statement();

			DBConnection conn = Provider.GetConnection();
			bool weOpened = false;
			IDbTransaction tran = null;
			try
			{
				// The connection is opened only when it is closed, and weOpened makes finally
				// close only what was opened here.
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
					weOpened = true;
				}
				tran = conn.BeginTransaction();
				bool result = statement();
				// A statement that reports false is rolled back, not committed.
				if (result) tran.Commit(); else tran.Rollback();
				return result;
			}
			catch
			{
				// On an exception the transaction is rolled back and the exception is rethrown.
				if (tran != null) tran.Rollback();
				throw;
			}
			finally
			{
				if (weOpened) conn.Close();
			}
		}

		#endregion
	}
}
