using System;
using System.Data;
using System.Data.SqlClient;

namespace CodeBuilder.utls
{
    /// <summary>
    /// Runs the program's own queries on SQL Server. Form1 sets DBConnectionString after a good
    /// connection test, and every query after that goes to that database.
    /// </summary>
    public class DBHelper
    {
        public static string DBConnectionString;

        public static DataTable GetDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(DBConnectionString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter(sql, conn);
                adapter.Fill(dt);
            }
            return dt;
        }
    }
}
