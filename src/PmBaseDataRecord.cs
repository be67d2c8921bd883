/*
 * Builds one SQL SELECT that lists the resources matching a filter value, each with its PM base
 * row and alarm type. A constructor picks templates by database type and by whether a group table
 * is given. It fills placeholders {0}–{5} with column and table names and the escaped value, and
 * for Oracle rewrites the comma joins into outer joins. Callers read the finished text through
 * QuerySql.
 */
using System;

namespace quaroLix.PM.Admin
{
	/// <summary>
	/// Builds the query for equipment and their PM base data.
	/// </summary>
	public class PmBaseDataRecord
	{
		/// <summary>
		/// Placeholders: {0} resource id column, {1} resource name column, {2} resource table, {3}
		/// filter column, {4} filter value, {5} group table.
		/// </summary>
		private string _selectSql = @"SELECT DISTINCT RSC.{0} RESOURCEID, RSC.{1} RESOURCENAME ,PM.PM_BASE_SID ,PM.BASEDATE ,PM.TAG,PM.RUNBASE,
									PM.PMCOUNT,PM.TOLERANCECOUNT, PM.ACCUMULATECOUNT,PM.TOTALCOUNT,PM.PM_ITEMGROUP_SID,PM.PMTOTALCOUNT,PM.LASTPMDATE,PM.ALM_TYPE_SID,ALM.TYPE,PM.SEC_RIGHT_SID,ALM.GROUPRIGHTS";
		
		private string _fromSql = @" FROM {2} RSC,MES_PM_BASE PM,MES_ALM_TYPE ALM";

		private string _fromGroupSql = @" FROM {2} RSC,MES_PM_BASE PM,{5} GRP,MES_ALM_TYPE ALM";

		/// <summary>
		/// OracleJoinSql matches the literal text "= PM.RESOURCEID" and "ALM.ALM_TYPE_SID =", so
		/// changing the spacing of these conditions stops the outer-join rewrite.
		/// </summary>
		private string _whereGroupSql = @" WHERE GRP.{3} = '{4}' 
									  AND   GRP.{0} = RSC.{0}
									  AND	RSC.{0} = PM.RESOURCEID
									  AND   ALM.ALM_TYPE_SID = PM.ALM_TYPE_SID
									  ORDER BY RSC.{1}";

		private string _whereSql = @" WHERE RSC.{3} = '{4}' 
								AND	RSC.{0} = PM.RESOURCEID
								AND ALM.ALM_TYPE_SID = PM.ALM_TYPE_SID
								ORDER BY RSC.{1}";

		/// <summary>
		/// The LEFT JOINs keep resources that have no PM row, with null PM columns. The join to the
		/// group table is inner, so it still filters.
		/// </summary>
		private string _msSqlJoinGroupSql = @" FROM {2} RSC JOIN {5} GRP 
								ON RSC.{0} = GRP.{0}
								LEFT JOIN MES_PM_BASE PM 
								ON RSC.{0} = PM.RESOURCEID
								LEFT JOIN MES_ALM_TYPE ALM 
								ON PM.ALM_TYPE_SID = ALM.ALM_TYPE_SID
								WHERE GRP.{3} = '{4}'
								ORDER BY RSC.{1}";

		private string _msSqlJoinSql = @" FROM {2} RSC
								LEFT JOIN MES_PM_BASE PM 
								ON RSC.{0} = PM.RESOURCEID
								LEFT JOIN MES_ALM_TYPE ALM 
								ON PM.ALM_TYPE_SID = ALM.ALM_TYPE_SID
								WHERE RSC.{3} = '{4}'
								ORDER BY RSC.{1}";

		private string _querySql = "";

		public PmBaseDataRecord(string ResourceIdField,string ResourceNameField,string ResourceTable,
			string ResourceGroupSidField,string ResourceGroupSidValue,string ResourceGroupTable,WipReference.DBTYPE dbType)
		{
		
			if(dbType == WipReference.DBTYPE.ORACLE)
			{
				_querySql = _selectSql + _fromGroupSql + _whereGroupSql;
				_querySql = string.Format(
                    _querySql,
                    ResourceIdField,
                    ResourceNameField,
                    ResourceTable,
                    ResourceGroupSidField,
                    EscapeSqlValue(ResourceGroupSidValue),
                    ResourceGroupTable);
                // For example, "RSC.EQPID = PM.RESOURCEID" becomes "RSC.EQPID = PM.RESOURCEID(+)".
                OracleJoinSql();
			}
			else
			{
				_querySql = _selectSql + _msSqlJoinGroupSql;
				_querySql = string.Format(
                    _querySql,
                    ResourceIdField,
                    ResourceNameField,
                    ResourceTable,
                    ResourceGroupSidField,
                    EscapeSqlValue(ResourceGroupSidValue),
                    ResourceGroupTable);
			}
		}

		public PmBaseDataRecord(string ResourceIdField,string ResourceNameField,string ResourceTable,
			string ResourceGroupSidField,string ResourceGroupSidValue,WipReference.DBTYPE dbType)
		{
		
			if(dbType == WipReference.DBTYPE.ORACLE)
			{
				_querySql = _selectSql + _fromSql + _whereSql;
				// The resource-only templates use {0}–{4}, so no group table argument is passed.
				_querySql = string.Format(
                    _querySql,
                    ResourceIdField,
                    ResourceNameField,
                    ResourceTable,
                    ResourceGroupSidField,
                    EscapeSqlValue(ResourceGroupSidValue));
                OracleJoinSql();
			}
			else
			{
				_querySql = _selectSql + _msSqlJoinSql;
				_querySql = string.Format(
                    _querySql,
                    ResourceIdField,
                    ResourceNameField,
                    ResourceTable,
                    ResourceGroupSidField,
                    EscapeSqlValue(ResourceGroupSidValue));
			}
		}

		private static string EscapeSqlValue(string value)
		{
			// Doubling quotes keeps the value inside the '{4}' literal, so A'1 becomes A''1. A
			// null value is returned as null, and string.Format renders it as '' in the query.
			return value == null ? null : value.Replace("'", "''");
		}

		private void OracleJoinSql()
		{
			// Oracle's (+) marks the PM and ALM side as optional. This matches the LEFT JOIN
			// results of the other branch.
			_querySql = _querySql.Replace("= PM.RESOURCEID","= PM.RESOURCEID(+)");
			_querySql = _querySql.Replace("ALM.ALM_TYPE_SID =","ALM.ALM_TYPE_SID(+) =");
		}

		public string QuerySql
		{
			get{ return _querySql;}
		}
	}
}
