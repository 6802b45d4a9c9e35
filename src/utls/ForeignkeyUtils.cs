/*
 * Answers foreign-key questions about one column by querying sysforeignkeys through DBHelper,
 * which must already hold a connection string. Both methods match rows whose fkeyid is the table's
 * Id and whose fkey is the given column id.
 */
using System;
using System.Linq;
using System.Data;
using CodeBuilder.beans;
using CodeBuilder.utls;

namespace CodeBuilder.utls
{
    public class ForeignkeyUtils
    {
        /// <summary>
        /// 判断是否为外键
        /// </summary>
        public static bool IsForeignKey(SQLTable table, int columnId) {
            string sql = "select * from sysforeignkeys where fkeyid=" + table.Id + " and fkey=" + columnId;
            DataTable dt = DBHelper.GetDataTable(sql);
            // Any matching row counts, so a column in several constraints still gives true.
            if (dt.Rows.Count > 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取引用的主键Id
        /// </summary>
        public static int GetRKeyId(SQLTable table, int columnId) {
            // This stays 0 when nothing matches; with several matches, only the first row's
            // rkeyid, in query order, is returned.
            int id = 0;
            string sql = "select * from sysforeignkeys where fkeyid=" + table.Id + " and fkey=" + columnId;
            DataTable dt = DBHelper.GetDataTable(sql);
            if (dt.Rows.Count > 0) {
                foreach (DataRow dr in dt.Rows) {
                    id = Convert.ToInt32(dr["rkeyid"]);
                    break;
                }
            }            
            return id;            
        }
    }
}
