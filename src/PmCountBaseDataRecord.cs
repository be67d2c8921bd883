/*
 * Builds the text of one SQL query that lists a resource table's rows, filtered on one column
 * value, together with their matching MES_PM_BASE and MES_ALM_TYPE rows. A constructor joins
 * string templates chosen by database type and fills placeholders {0}–{5} with column names, table
 * names and the escaped filter value. For Oracle it uses comma joins and then OracleJoinSql adds
 * (+) outer-join markers; for other types it uses LEFT JOIN. The finished text is read through
 * QuerySql.
 */
using System;
using System.Data.SqlClient;
using WipReference;

namespace quaroLix.PM.Admin
{ 
    public class PmCountBaseDataRecord
    {
        #region private variable
        /// <summary>
        /// Placeholders: {0} resource id column, {1} resource name column, {2} resource table, {3}
        /// filter column, {4} filter value, {5} group table.
        /// </summary>
        private string _selectSql = @"SELECT DISTINCT RSC.{0} RESOURCEID, RSC.{1} RESOURCENAME ,PM.PM_BASE_SID ,PM.BASEDATE ,PM.TAG,PM.RUNBASE,
									PM.PMCOUNT,PM.TOLERANCECOUNT, PM.ACCUMULATECOUNT,PM.TOTALCOUNT,PM.PM_ITEMGROUP_SID,PM.PMTOTALCOUNT,PM.LASTPMDATE,PM.ALM_TYPE_SID,ALM.TYPE,PM.SEC_RIGHT_SID,ALM.GROUPRIGHTS";
        private string _fromSql = " FROM {2} RSC,MES_PM_BASE PM,MES_ALM_TYPE ALM";
        private string _fromGroupSql = " FROM {2} RSC,MES_PM_BASE PM,{5} GRP,MES_ALM_TYPE ALM";
        /// <summary>
        /// Filters on the group table's column, then reaches the resource through the shared id
        /// column {0}.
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
        /// LEFT JOINs keep resources with no PM row; those rows come back with null PM and ALM
        /// columns.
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
        #endregion

        #region constructor

        public PmCountBaseDataRecord (
            string ResourceIdField,
            string ResourceNameField, 
            string ResourceTable,
            string ResourceGroupSidField, 
            string ResourceGroupSidValue,
            string ResourceGroupTable,
            DBTYPE dbType)
        {
            if (dbType == DBTYPE.ORACLE)
            {
                _querySql = _selectSql + _fromGroupSql + _whereGroupSql;
                // Only the filter value is escaped; column and table names are inserted as given.
                _querySql = string.Format(_querySql, ResourceIdField, ResourceNameField, ResourceTable,
                ResourceGroupSidField, EscapeSqlValue(ResourceGroupSidValue), ResourceGroupTable);

                // add the outer join marker (+) at the proper place
                OracleJoinSql();
            }
            else
            {
                _querySql = _selectSql + _msSqlJoinGroupSql;
                _querySql = string.Format(_querySql, ResourceIdField, ResourceNameField, ResourceTable,
                ResourceGroupSidField, EscapeSqlValue(ResourceGroupSidValue), ResourceGroupTable);
            }
        }

         /// <summary>
         /// Filters the resource table directly on {3}, so format receives five arguments and no
         /// {5} is used.
         /// </summary>
         public PmCountBaseDataRecord(
            string ResourceIdField,
            string ResourceNameField,
            string ResourceTable,
            string ResourceGroupSidField, 
            string ResourceGroupSidValue,
            DBTYPE dbType)
        {

            if (dbType == DBTYPE.ORACLE)
            {
                _querySql = _selectSql + _fromSql + _whereSql;
                _querySql = string.Format(_querySql, ResourceIdField, ResourceNameField, ResourceTable,
                    ResourceGroupSidField, EscapeSqlValue(ResourceGroupSidValue));

                // add the outer join marker (+) at the proper place
                OracleJoinSql();
            }
            else
            { 
                _querySql = _selectSql + _msSqlJoinSql;
                _querySql = string.Format(_querySql, ResourceIdField, ResourceNameField, ResourceTable,
                      ResourceGroupSidField, EscapeSqlValue(ResourceGroupSidValue));        
            }
        }

         // add the outer join marker (+) at the proper place
         private void OracleJoinSql()
         {
             // Matches the exact template text: "RSC.X = PM.RESOURCEID" becomes "RSC.X =
             // PM.RESOURCEID(+)", making PM the optional side.
             _querySql = _querySql.Replace("= PM.RESOURCEID", "= PM.RESOURCEID(+)");
             // Turns "ALM.ALM_TYPE_SID = PM.ALM_TYPE_SID" into "ALM.ALM_TYPE_SID(+) =
             // PM.ALM_TYPE_SID", so a missing alarm type still keeps the row.
             _querySql = _querySql.Replace("ALM.ALM_TYPE_SID =", "ALM.ALM_TYPE_SID(+) =");
         }

         private static string EscapeSqlValue(string value)
         {
             // Doubles single quotes so the value stays inside the '{4}' literal, e.g. A'B becomes
             // A''B; a null passes through and string.Format renders it as empty, giving ''.
             return value == null ? null : value.Replace("'", "''");
         }
        # endregion

        #region public method

        /// <summary>
        /// Returns the text built once by the constructor; it never changes afterwards.
        /// </summary>
        public string QuerySql
        {
            get
            {
                return _querySql;
            }
        }

        #endregion
    }  
}
