using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace CodeBuilder.utls
{
    public class DataBaseUtls
    {
        /// <summary>
        /// 获取服务器上的数据库名称
        /// </summary>
        public static IList<string> GetDataBase(string server, string user, string password)
        {
            IList<string> list = new List<string>();
            // Form1 has just pointed DBHelper at master with this server, user and password and the
            // chosen authentication, so the list is read on that tested connection.
            string connStr = DBHelper.DBConnectionString;
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand("select name from sysdatabases", conn);
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    list.Add(reader["name"].ToString());
                }
            }
            return list;
        }
    }
}
