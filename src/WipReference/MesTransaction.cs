using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace WipReference
{
	/// <summary>The kind of a resource attribute asked for.</summary>
	public enum ATTRTYPE
	{
		SYS
	}

	/// <summary>One part of a MesTransaction.</summary>
	public abstract class MesPara
	{
		internal abstract void Run(Transaction query, DbConnection conn, DbTransaction tran);
	}

	/// <summary>Parts run in order in one database transaction.</summary>
	public class MesTransaction
	{
		private readonly Query query;
		private readonly ArrayList parts = new ArrayList();

		public MesTransaction(string user, string comment, string function, Query query)
		{
			this.query = query;
		}

		public void Add(MesPara part)
		{
			parts.Add(part);
		}

		/// <summary>Runs every part in one transaction; true when all were done.</summary>
		public bool DoMesTransaction()
		{
			using (DbConnection conn = query.Open())
			using (DbTransaction tran = conn.BeginTransaction())
			{
				foreach (MesPara part in parts)
					part.Run(query, conn, tran);
				tran.Commit();
			}
			return true;
		}
	}

	/// <summary>Statements run as they are; empty ones are skipped.</summary>
	public class paraDoSqls : MesPara
	{
		private readonly string[] sqls;

		public paraDoSqls(string[] sqls)
		{
			this.sqls = sqls;
		}

		internal override void Run(Transaction query, DbConnection conn, DbTransaction tran)
		{
			foreach (string sql in sqls)
				if (sql != null && sql.Trim().Length > 0)
					query.Command(conn, tran, sql).ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Sets a column of a resource's row, found by its name, and moves its TAG on; refused with
	/// WRN-00001 when the row's TAG is no longer the one read.
	/// </summary>
	public abstract class paraSetResource : MesPara
	{
		private readonly string table, nameField, field, name, value;
		private readonly object tag;

		protected paraSetResource(string table, string nameField, string field, string name, string value, DataRowView row)
		{
			this.table = table;
			this.nameField = nameField;
			this.field = field;
			this.name = name;
			this.value = value;
			tag = row["TAG"];
		}

		internal override void Run(Transaction query, DbConnection conn, DbTransaction tran)
		{
			int done = query.Command(conn, tran, "UPDATE " + table + " SET " + field + " = @value, TAG = TAG + 1 WHERE " + nameField + " = @name AND TAG = @tag",
				"@value", value, "@name", name, "@tag", tag).ExecuteNonQuery();
			if (done == 0) throw new Exception(query.GetMessageString("WRN-00001"));
		}
	}

	/// <summary>Moves an equipment to a new CURRENTSTATE.</summary>
	public class paraChangeState : paraSetResource
	{
		public paraChangeState(string equipment, string state, string time, DataRowView row, string reason, string comment, string note, string key, string function)
			: base("MES_EQP_EQP", "EQUIPMENT", "CURRENTSTATE", equipment, state, row) { }
	}

	/// <summary>Moves a tool to a new CURRENTSTATE.</summary>
	public class paraToolChangeState : paraSetResource
	{
		public paraToolChangeState(string tool, string state, string time, DataRowView row, string reason, string comment, string note, string key, string function)
			: base("MES_TOOL_MAST", "TOOLNAME", "CURRENTSTATE", tool, state, row) { }
	}

	/// <summary>Moves a carrier to a new STATE.</summary>
	public class paraCMSChangeState : paraSetResource
	{
		public paraCMSChangeState(string carrier, string state, string time, DataRowView row, string reason, string comment, string note, string key, string function)
			: base("MES_CMS_CAR", "CARRIERNO", "STATE", carrier, state, row) { }
	}

	/// <summary>Sets a PM attribute (a column of MES_PM_BASE) of a resource, found by its name and type.</summary>
	public class paraModifyPMAttribute : MesPara
	{
		private readonly string name, type, attribute, value;

		public paraModifyPMAttribute(string name, string resourceType, string attribute, string value, string time, DataRowView row,
			string reason, string comment, string note, string key, string function)
		{
			this.name = name;
			type = resourceType;
			this.attribute = attribute;
			this.value = value;
		}

		internal override void Run(Transaction query, DbConnection conn, DbTransaction tran)
		{
			string resources = type == "TOOL" ? "SELECT TOOL_MAST_SID FROM MES_TOOL_MAST WHERE TOOLNAME = @name"
				: type == "CAR" ? "SELECT CMS_CAR_SID FROM MES_CMS_CAR WHERE CARRIERNO = @name"
				: "SELECT EQP_EQP_SID FROM MES_EQP_EQP WHERE EQUIPMENT = @name";
			query.Command(conn, tran, "UPDATE MES_PM_BASE SET " + attribute + " = @value WHERE RESOURCEID IN (" + resources + ")",
				"@value", value, "@name", name).ExecuteNonQuery();
		}
	}
}
