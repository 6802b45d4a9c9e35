/*
 * Reads user tables, the sysobjects rows with xtype 'U', through DBHelper into SQLTable objects
 * and capitalizes each name's first letter, so orders becomes Orders. DBHelper must already hold a
 * connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CodeBuilder.beans;

namespace CodeBuilder.utls
{
    public class TablesUtils
    {
        public static IList<SQLTable> GetTables() {
            IList<SQLTable> list = new List<SQLTable>();

            string sql = "select * from sysobjects where xtype='U'";
            DataTable dt = DBHelper.GetDataTable(sql);
            foreach (DataRow dr in dt.Rows) {                
                SQLTable st = new SQLTable();
                string name = dr["name"].ToString();
                // Rows named dtproperties are skipped: a new SQLTable is created for every row,
                // but only kept rows are added.
                if (name != "dtproperties") {
                    st.Id = Convert.ToInt32(dr["id"]);
                    st.Name = name.Substring(0, 1).ToUpper() + name.Substring(1);
                    list.Add(st);
                }
            }
            return list;
        }
        /// <summary>
        /// 根据Id获取一个表
        /// </summary>
        public static SQLTable GetSqlTableById(int tableId) {
            // This returns null when no row matches. If the match is dtproperties, it returns an
            // SQLTable left with default Id and Name.
            SQLTable sqlTable = null;

            string sql = "select * from sysobjects where xtype='U' and id=" + tableId;
            DataTable dt = DBHelper.GetDataTable(sql);
            foreach (DataRow dr in dt.Rows) {
                sqlTable = new SQLTable();
                string name = dr["name"].ToString();
                if (name != "dtproperties") {
                    sqlTable.Id= Convert.ToInt32(dr["id"]);
                    sqlTable.Name = name.Substring(0, 1).ToUpper() + name.Substring(1);
                }
                // Only the first returned row is used.
                break;
            }

            return sqlTable;
        }
    }
}
