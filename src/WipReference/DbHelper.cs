using System;
using System.Collections.Specialized;
using System.Text;

namespace WipReference
{
	/// <summary>Field values by name (case-insensitive) that build INSERT and UPDATE statements.</summary>
	public class xRec
	{
		private readonly OrderedDictionary fields = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

		/// <summary>The value of a field; an unset field reads null.</summary>
		public object this[string field]
		{
			get { return fields.Contains(field) ? fields[field] : null; }
			set { fields[field] = value; }
		}

		/// <summary>True when the field has been set.</summary>
		internal bool Contains(string field)
		{
			return fields.Contains(field);
		}

		internal int Count
		{
			get { return fields.Count; }
		}

		internal static string Literal(object value)
		{
			if (value == null || value == DBNull.Value) return "NULL";
			return "N'" + Query.SqlValue(value.ToString()) + "'";
		}

		public string GetInsertSql(string table)
		{
			StringBuilder names = new StringBuilder(), values = new StringBuilder();
			foreach (System.Collections.DictionaryEntry field in fields)
			{
				if (names.Length > 0) { names.Append(","); values.Append(","); }
				names.Append(field.Key);
				values.Append(Literal(field.Value));
			}
			return "INSERT INTO " + table + " (" + names + ") VALUES (" + values + ")";
		}

		public string GetUpdateSql(string table, string keyField, string keyValue)
		{
			return GetUpdateSql(table, keyField + " = " + Literal(keyValue));
		}

		/// <summary>The UPDATE of the rows that the condition where selects.</summary>
		public string GetUpdateSql(string table, string where)
		{
			StringBuilder sets = new StringBuilder();
			foreach (System.Collections.DictionaryEntry field in fields)
			{
				if (sets.Length > 0) sets.Append(",");
				sets.Append(field.Key).Append(" = ").Append(Literal(field.Value));
			}
			return "UPDATE " + table + " SET " + sets + " WHERE " + where;
		}
	}

	/// <summary>Builds an INSERT of the values given.</summary>
	public class DbInsert
	{
		private readonly string table;
		private readonly xRec rec = new xRec();

		public DbInsert(string table) { this.table = table; }

		public void Values(string field, object value) { rec[field] = value; }

		public string GetSql() { return rec.GetInsertSql(table); }
	}

	/// <summary>Builds an UPDATE of the row whose keyField equals keyValue.</summary>
	public class DbUpdate
	{
		private readonly string table, keyField, keyValue;
		private readonly xRec rec = new xRec();

		public DbUpdate(string table, string keyField, string keyValue)
		{
			this.table = table;
			this.keyField = keyField;
			this.keyValue = keyValue;
		}

		public void Set(string field, object value) { rec[field] = value; }

		public string GetSql() { return rec.GetUpdateSql(table, keyField, keyValue); }
	}
}
