// Stand-in for SQL Server: an ADO.NET provider that hands the program's SQL Server text on to
// MariaDB through MySqlConnector, after rewriting the few SQL Server forms that the given SQL uses.
// It is registered under system.data/DbProviderFactories; nothing else in the program names it.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
	public sealed class StandInFactory : DbProviderFactory
	{
		public static readonly StandInFactory Instance = new StandInFactory();

		public override DbConnection CreateConnection() { return new MySqlConnection(); }
		public override DbCommand CreateCommand() { return new StandInCommand(); }
		public override DbParameter CreateParameter() { return new MySqlParameter(); }
		public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
	}

	public sealed class StandInDataAdapter : DbDataAdapter
	{
	}

	/// <summary>A command whose text is rewritten from SQL Server forms before it runs.</summary>
	public sealed class StandInCommand : DbCommand
	{
		readonly MySqlCommand inner = new MySqlCommand();

		public override string CommandText { get; set; }
		public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
		public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
		protected override DbConnection DbConnection { get { return inner.Connection; } set { inner.Connection = (MySqlConnection)value; } }
		protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
		protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (MySqlTransaction)value; } }

		public override void Cancel() { inner.Cancel(); }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new MySqlParameter(); }

		void Rewrite() { inner.CommandText = Translate(CommandText); }
		public override int ExecuteNonQuery() { Rewrite(); return inner.ExecuteNonQuery(); }
		public override object ExecuteScalar() { Rewrite(); return inner.ExecuteScalar(); }
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { Rewrite(); return inner.ExecuteReader(behavior); }

		const RegexOptions Opt = RegexOptions.IgnoreCase;

		/// <summary>Rewrites the SQL Server forms that MariaDB does not take.</summary>
		public static string Translate(string sql)
		{
			if (sql == null) return null;
			// CONVERT(VARCHAR(n), x, 111): the date as yyyy/mm/dd.
			sql = Regex.Replace(sql, @"CONVERT\s*\(\s*N?VARCHAR\s*\(\s*\d+\s*\)\s*,\s*(.+?)\s*,\s*111\s*\)", "DATE_FORMAT($1,'%Y/%m/%d')", Opt);
			// GETDATE()+n: n days on from now.
			sql = Regex.Replace(sql, @"GETDATE\s*\(\s*\)\s*\+\s*(-?\d+(\.\d+)?)", "(NOW() + INTERVAL $1 DAY)", Opt);
			sql = Regex.Replace(sql, @"GETDATE\s*\(\s*\)", "NOW()", Opt);
			sql = Regex.Replace(sql, @"GETUTCDATE\s*\(\s*\)", "UTC_TIMESTAMP()", Opt);
			// DELETE <table> WHERE: SQL Server lets FROM out.
			sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)(\w+)\s+WHERE\b", "DELETE FROM $1 WHERE", Opt);
			// MOD is reserved in MariaDB: quote it where the SQL uses it as a column alias.
			sql = Regex.Replace(sql, @"\bAS\s+MOD\b", "AS `MOD`", Opt);
			return OuterJoin(sql);
		}

		/// <summary>
		/// a *= T.c (old outer join): every row of a's table, T optional. T leaves the FROM list and
		/// is joined to the rest with LEFT JOIN ... ON a = T.c.
		/// </summary>
		static string OuterJoin(string sql)
		{
			Match m = Regex.Match(sql, @"\s+AND\s+([\w\.]+)\s*\*=\s*(\w+)\.(\w+)", Opt);
			if (!m.Success) return sql;
			string table = m.Groups[2].Value;
			string on = m.Groups[1].Value + " = " + table + "." + m.Groups[3].Value;
			sql = sql.Remove(m.Index, m.Length);
			Match from = Regex.Match(sql, @"\bFROM\s+(.+?)\s+WHERE\b", Opt | RegexOptions.Singleline);
			if (!from.Success) return sql;
			string list = Regex.Replace(from.Groups[1].Value, @"\s*,\s*" + table + @"\b(?!\.)", "", Opt);
			string joined = "(" + list + ") LEFT JOIN " + table + " ON " + on;
			return sql.Substring(0, from.Groups[1].Index) + joined + sql.Substring(from.Groups[1].Index + from.Groups[1].Length);
		}
	}
}
