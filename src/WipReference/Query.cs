using System;
using System.Data;
using System.Data.Common;

namespace WipReference
{
	/// <summary>The stored procedures the pages ask for a key or the server time.</summary>
	public enum STORE_PROC
	{
		CI_GETSID, GET_SID, GetSid, OID_PROC, PKSEQUENCE_NextSeq, SEQGEN, SID, SP_sysGetSID, STORE_SID, SYSMESTABLEREF,
		CI_GETTIMESTAMP, DATETIME, GET_DATETIME, GetSysDate, NOW_PROC, PKCommon_GetNewGMTime, SP_sysDate,
		STORE_PROC_CFG, STORE_TIME, SYSDATE, SYSDATETIME, UTCNOW
	}

	/// <summary>Queries of the MES database: data, messages, keys, time, rights and class data.</summary>
	public class Query : Transaction
	{
		/// <summary>The rows of sql as a writable view, with parameters given as name, value, name, value...; null when no row came back.</summary>
		public DataView DoQuery(string sql, params object[] nameValues)
		{
			DataTable table = new DataTable();
			using (DbConnection conn = Open())
			{
				DbDataAdapter adapter = Factory.CreateDataAdapter();
				adapter.SelectCommand = Command(conn, null, sql, nameValues);
				adapter.Fill(table);
			}
			if (table.Rows.Count == 0) return null;
			table.PrimaryKey = null;
			foreach (DataColumn column in table.Columns)
			{
				column.ReadOnly = false;
				column.AllowDBNull = true;
				column.Unique = false;
				column.AutoIncrement = false;
			}
			return table.DefaultView;
		}

		/// <summary>A new unique key for the key kinds; the server time as yyyy/MM/dd HH:mm:ss for the others.</summary>
		public string GetStoreProc(STORE_PROC proc)
		{
			if (proc <= STORE_PROC.SYSMESTABLEREF)
				return Guid.NewGuid().ToString("N").ToUpper();
			bool utc = proc == STORE_PROC.UTCNOW || proc == STORE_PROC.PKCommon_GetNewGMTime;
			object now = Scalar(utc ? "SELECT GETUTCDATE()" : "SELECT GETDATE()");
			return Convert.ToDateTime(now).ToString("yyyy/MM/dd HH:mm:ss");
		}

		/// <summary>True when a group of the user holds the Function right fun.</summary>
		public bool ChkSysUserRight(string user, string fun)
		{
			return Scalar("SELECT COUNT(*) FROM MES_SEC_GRP_USER C, MES_SEC_GRP_RIGHT D, MES_SEC_RIGHT A" +
				" WHERE C.SEC_USER_PRFL_SID = @user AND C.SEC_GRP_SID = D.SEC_GRP_SID" +
				" AND D.SEC_RIGHT_SID = A.SEC_RIGHT_SID AND A.CLASS = 'Function' AND A.GROUPRIGHTS = @fun",
				"@user", user, "@fun", fun).ToString() != "0";
		}

		/// <summary>The value of item in class; null when absent.</summary>
		public string GetClassData(string className, string item)
		{
			object value = Scalar("SELECT VALUE FROM MES_SYS_CLASS_DATA WHERE CLASS = @class AND ITEM = @item", "@class", className, "@item", item);
			return value == null || value == DBNull.Value ? null : value.ToString();
		}

		/// <summary>The items of class, column ITEM.</summary>
		public DataView GetClassItem(string className)
		{
			return DoQuery("SELECT ITEM FROM MES_SYS_CLASS_DATA WHERE CLASS = @class ORDER BY ITEM", "@class", className);
		}

		/// <summary>Every equipment: EQP_EQP_SID, EQUIPMENT.</summary>
		public DataView GetEqpAllEquip()
		{
			return DoQuery("SELECT EQP_EQP_SID, EQUIPMENT FROM MES_EQP_EQP ORDER BY EQUIPMENT");
		}

		/// <summary>Every equipment group: EQP_GROUP_SID, GROUPNAME.</summary>
		public DataView GetEqpAllGroup()
		{
			return DoQuery("SELECT EQP_GROUP_SID, GROUPNAME FROM MES_EQP_GROUP ORDER BY GROUPNAME");
		}

		/// <summary>Every equipment type: EQP_TYPE_SID, TYPE.</summary>
		public DataView GetEqpAllType()
		{
			return DoQuery("SELECT EQP_TYPE_SID, TYPE FROM MES_EQP_TYPE ORDER BY TYPE");
		}

		/// <summary>The equipment of a group, by the group's name: EQP_EQP_SID, EQUIPMENT.</summary>
		public DataView GetEqpGroupEquip(string groupName)
		{
			return DoQuery("SELECT E.EQP_EQP_SID, E.EQUIPMENT FROM MES_EQP_EQP E, MES_EQP_GROUP_EQP GE, MES_EQP_GROUP G" +
				" WHERE G.GROUPNAME = @name AND GE.EQP_GROUP_SID = G.EQP_GROUP_SID AND E.EQP_EQP_SID = GE.EQP_EQP_SID ORDER BY E.EQUIPMENT", "@name", groupName);
		}

		/// <summary>The equipment of a type, by the type's name: EQP_EQP_SID, EQUIPMENT.</summary>
		public DataView GetEqpTypeEquip(string typeName)
		{
			return DoQuery("SELECT E.EQP_EQP_SID, E.EQUIPMENT FROM MES_EQP_EQP E, MES_EQP_TYPE T" +
				" WHERE T.TYPE = @name AND E.EQP_TYPE_SID = T.EQP_TYPE_SID ORDER BY E.EQUIPMENT", "@name", typeName);
		}

		/// <summary>A column of an equipment's row, by its name.</summary>
		public string GetEqpInfo(string equipment, string column, string attrType)
		{
			return Info("MES_EQP_EQP", "EQUIPMENT", equipment, column);
		}

		/// <summary>A column of a tool's row, by its name.</summary>
		public string GetToolInfo(string tool, string column, ATTRTYPE attrType)
		{
			return Info("MES_TOOL_MAST", "TOOLNAME", tool, column);
		}

		/// <summary>A column of a carrier's row, by its number.</summary>
		public string GetCARInfo(string carrier, string column, string attrType)
		{
			return Info("MES_CMS_CAR", "CARRIERNO", carrier, column);
		}

		private string Info(string table, string nameField, string name, string column)
		{
			DataView dv = DoQuery("SELECT " + column + " FROM " + table + " WHERE " + nameField + " = @name", "@name", name);
			return dv == null ? null : dv[0][0].ToString();
		}

		/// <summary>An equipment's row, with its TAG.</summary>
		public DataRowView GetEqpTag(string equipment)
		{
			return DoQuery("SELECT * FROM MES_EQP_EQP WHERE EQUIPMENT = @name", "@name", equipment)[0];
		}

		/// <summary>A carrier's row, with its TAG.</summary>
		public DataRowView GetCARTag(string carrier)
		{
			return DoQuery("SELECT * FROM MES_CMS_CAR WHERE CARRIERNO = @name", "@name", carrier)[0];
		}

		/// <summary>A tool's row, with its TAG.</summary>
		public DataView GetToolSysAttr(string tool)
		{
			return DoQuery("SELECT * FROM MES_TOOL_MAST WHERE TOOLNAME = @name", "@name", tool);
		}

		/// <summary>The value for a quoted SQL literal: ' doubled.</summary>
		public static string SqlValue(string value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}

		/// <summary>The value for a quoted JavaScript string.</summary>
		public static string ScriptValue(string value)
		{
			if (value == null) return "";
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		/// <summary>The next tag: tag + 1 (an empty tag counts as 0).</summary>
		public static string IncreaseTag(string tag)
		{
			return tag == null || tag.Trim() == "" ? "1" : (Convert.ToInt64(Convert.ToDecimal(tag)) + 1).ToString();
		}
	}
}
