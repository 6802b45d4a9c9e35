/*
 * Reads one table's column metadata from the SQL Server syscolumns catalog. Each row becomes one
 * SQLColumn carrying its table id, name, xtype type code and colid column id. A table id with no
 * matching rows gives an empty list.
 */
using System;
using System.Collections.Generic;
using CodeBuilder.beans;
using System.Data;

namespace CodeBuilder.utls
{
    public class ColumnsUtils
    {

        public static IList<SQLColumn> GetColumns(int tableId)
        {
            IList<SQLColumn> list = new List<SQLColumn>();
            String sql = String.Format("select * from syscolumns where id={0}", tableId);
            DataTable dt = DBHelper.GetDataTable(sql);
            foreach (DataRow dr in dt.Rows)
            {
                SQLColumn temp = new SQLColumn();
                temp.Id = Convert.ToInt32(dr["id"]);
                temp.Name = dr["name"].ToString();
                temp.Xtype = Convert.ToInt32(dr["xtype"]);
                temp.Colid = Convert.ToInt32(dr["colid"]);
                list.Add(temp);
            }
            return list;
        }
    }
}
