/*
 * Loads row classes. Every overload ends in Load with a filter and an ordering. That method
 * creates a throwaway instance of the type to learn its table, builds SELECT * with one
 * parameterized equality per filter entry, and fills a new instance for each row read. Row types
 * need a public constructor that takes a DBProvider.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace AdminStudio.Data.RelationalObjects
{
	/// <summary>Loads row classes (Relation) by key, by column values or all of a table.</summary>
	public partial class RelationFactory
	{
		public static Relation LoadOne(DBProvider provider, Type type, object id)
		{
			// This instance is used only for its key column name.
			Relation proto = Create(provider, type);
			Hashtable where = new Hashtable();
			where.Add(proto.Key, id);
			ArrayList list = Load(provider, type, where, null);
			// First row or null; a LoadOne call never sorts.
			return list.Count > 0 ? (Relation)list[0] : null;
		}

		public static ArrayList LoadAll(DBProvider provider, Type type)
		{
			return Load(provider, type, (Hashtable)null, null);
		}

		public static ArrayList Load(DBProvider provider, Type type, string column, object value)
		{
			Hashtable where = new Hashtable();
			where.Add(column, value);
			return Load(provider, type, where, null);
		}

		public static ArrayList Load(DBProvider provider, Type type, Hashtable where)
		{
			return Load(provider, type, where, null);
		}

		/// <summary>Rows of type's table whose columns equal the values in where (null: IS NULL), sorted by orderBy.</summary>
		public static ArrayList Load(DBProvider provider, Type type, Hashtable where, string orderBy)
		{
			Relation proto = Create(provider, type);
			StringBuilder sql = new StringBuilder("SELECT * FROM ").Append(provider.FormatTable(proto.Table));
			ArrayList prams = new ArrayList();
			if (where != null && where.Count > 0)
			{
				string[] cols = new string[where.Count];
				where.Keys.CopyTo(cols, 0);
				// Sorting keeps the SQL stable, and parameters are named by sorted position:
				// {TaskID, Description} gives Description=@w0 AND TaskID=@w1.
				Array.Sort(cols, StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < cols.Length; i++)
				{
					sql.Append(i == 0 ? " WHERE " : " AND ").Append(provider.FormatColumn(cols[i]));
					object v = where[cols[i]];
					// A null or DBNull value becomes IS NULL and adds no parameter.
					if (v == null || v == DBNull.Value)
						sql.Append(" IS NULL");
					else
					{
						string p = "w" + i;
						sql.Append("=@").Append(p);
						prams.Add(provider.CreateParameter("@" + p, v));
					}
				}
			}
			if (!string.IsNullOrEmpty(orderBy))
				sql.Append(" ORDER BY ").Append(orderBy);

			ArrayList result = new ArrayList();
			using (IDataReader reader = provider.ExecuteDatareader(CommandType.Text, sql.ToString(),
				(IDataParameter[])prams.ToArray(typeof(IDataParameter))))
			{
				// A null reader gives an empty list.
				while (reader != null && reader.Read())
				{
					Relation r = Create(provider, type);
					r.Fill(reader);
					result.Add(r);
				}
			}
			return result;
		}

		private static Relation Create(DBProvider provider, Type type)
		{
			// Calls the type's constructor with the provider as its one argument.
			return (Relation)Activator.CreateInstance(type, provider);
		}
	}
}
