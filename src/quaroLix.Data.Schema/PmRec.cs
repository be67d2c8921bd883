using System;
using System.Data;
using WipReference;

namespace quaroLix.Data.Schema
{
	/// <summary>
	/// One row of a PM table, loaded by its key: fields set through the indexer become an UPDATE,
	/// and the row as loaded (its before-image) goes to the table's _HIST twin with RECTIME.
	/// </summary>
	public abstract class PmRec
	{
		private readonly string table, keyField, keyValue;
		private readonly DataRowView row;
		private readonly xRec changes = new xRec();

		protected PmRec(string table, string keyField, string keyValue, Query query)
		{
			this.table = table;
			this.keyField = keyField;
			this.keyValue = keyValue;
			DataView dv = query.DoQuery("SELECT * FROM " + table + " WHERE " + keyField + " = @key", "@key", keyValue);
			if (dv == null) throw new Exception(query.GetMessageString("INF-00001"));
			row = dv[0];
		}

		public object this[string field]
		{
			get { return changes.Contains(field) ? changes[field] : row[field]; }
			set { changes[field] = value; }
		}

		/// <summary>The row as loaded into the history table, with RECTIME.</summary>
		public string[] GetInsertHistSqls(string user, string time)
		{
			xRec hist = new xRec();
			foreach (DataColumn column in row.DataView.Table.Columns)
				hist[column.ColumnName] = row[column.ColumnName];
			hist["RECTIME"] = time;
			return new string[] { hist.GetInsertSql(table + "_HIST") };
		}

		/// <summary>The UPDATE of the fields set (with USERID, UPDATETIME and the next TAG) and the before-image; none when nothing was set.</summary>
		public string[] GetUpdateSqls(string user, string time)
		{
			if (changes.Count == 0) return new string[0];
			if (!changes.Contains("TAG")) this["TAG"] = Query.IncreaseTag(row["TAG"].ToString());
			this["USERID"] = user;
			this["UPDATETIME"] = time;
			return new string[] { changes.GetUpdateSql(table, keyField, keyValue), GetInsertHistSqls(user, time)[0] };
		}

		/// <summary>The before-image and the DELETE of the row.</summary>
		public string[] GetDeleteSqls(string user, string time)
		{
			return new string[] { GetInsertHistSqls(user, time)[0],
				"DELETE FROM " + table + " WHERE " + keyField + " = " + xRec.Literal(keyValue) };
		}
	}

	public class PmItemRec : PmRec
	{
		public PmItemRec(string sid, Query query) : base("MES_PM_ITEM", "PM_ITEM_SID", sid, query) { }
	}

	public class PmPeriodRec : PmRec
	{
		public PmPeriodRec(string sid, Query query) : base("MES_PM_PERIOD", "PM_PERIOD_SID", sid, query) { }
	}

	public class PmBaseRec : PmRec
	{
		public PmBaseRec(string sid, Query query) : base("MES_PM_BASE", "PM_BASE_SID", sid, query) { }
	}
}
