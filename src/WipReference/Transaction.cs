using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace WipReference
{
	/// <summary>The kind of database the SQL is written for.</summary>
	public enum DBTYPE
	{
		ORACLE,
		MSSQL
	}

	/// <summary>
	/// Runs statements against the MES database named by the connection string "MES"; the
	/// ADO.NET provider comes from DbProviderFactories by the connection string's provider name.
	/// </summary>
	public class Transaction
	{
		protected readonly DbProviderFactory Factory;
		protected readonly string ConnectionString;
		private readonly DBTYPE dbType;

		public Transaction()
		{
			ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["MES"];
			Factory = DbProviderFactories.GetFactory(setting.ProviderName);
			ConnectionString = setting.ConnectionString;
			dbType = (DBTYPE)Enum.Parse(typeof(DBTYPE), ConfigurationManager.AppSettings["DbType"], true);
		}

		public DBTYPE DbType
		{
			get { return dbType; }
		}

		protected internal DbConnection Open()
		{
			DbConnection conn = Factory.CreateConnection();
			conn.ConnectionString = ConnectionString;
			conn.Open();
			return conn;
		}

		protected internal DbCommand Command(DbConnection conn, DbTransaction tran, string sql, params object[] nameValues)
		{
			DbCommand cmd = Factory.CreateCommand();
			cmd.Connection = conn;
			cmd.Transaction = tran;
			cmd.CommandText = sql;
			for (int i = 0; i + 1 < nameValues.Length; i += 2)
			{
				DbParameter p = Factory.CreateParameter();
				p.ParameterName = (string)nameValues[i];
				p.Value = nameValues[i + 1] ?? DBNull.Value;
				cmd.Parameters.Add(p);
			}
			return cmd;
		}

		protected object Scalar(string sql, params object[] nameValues)
		{
			using (DbConnection conn = Open())
				return Command(conn, null, sql, nameValues).ExecuteScalar();
		}

		/// <summary>The text of a message with {0}, {1}... filled; a placeholder without an argument is left empty.</summary>
		public string GetMessageString(string id, params string[] args)
		{
			object text = Scalar("SELECT MESSAGE FROM MES_SYS_MESSAGE WHERE MESSAGEID = @id", "@id", id);
			if (text == null || text == DBNull.Value) return id;
			return Regex.Replace(text.ToString(), @"\{(\d+)\}", delegate(Match m)
			{
				int i = int.Parse(m.Groups[1].Value);
				return args != null && i < args.Length ? args[i] : "";
			});
		}

		/// <summary>Runs the non-empty statements in order in one transaction.</summary>
		public bool DoTransaction(params string[] sqls)
		{
			return Run(null, null, null, null, sqls);
		}

		/// <summary>
		/// Runs the statements in one transaction after checking, in that transaction, that the
		/// row's TAG still equals tag; otherwise throws WRN-00001.
		/// </summary>
		public bool DoTransaction(string tag, string table, string keyField, string keyValue, string[] sqls)
		{
			return Run(tag, table, keyField, keyValue, sqls);
		}

		private bool Run(string tag, string table, string keyField, string keyValue, string[] sqls)
		{
			using (DbConnection conn = Open())
			using (DbTransaction tran = conn.BeginTransaction())
			{
				if (table != null)
				{
					object now = Command(conn, tran, "SELECT TAG FROM " + table + " WHERE " + keyField + " = @key", "@key", keyValue).ExecuteScalar();
					if (now == null || Convert.ToString(now) != Convert.ToString(tag))
						throw new Exception(GetMessageString("WRN-00001"));
				}
				new paraDoSqls(sqls).Run(this, conn, tran);
				tran.Commit();
			}
			return true;
		}
	}
}
