/*
 * Generates the source of a DBHelper class for the generated data-access layer and writes it to
 * services\DBHelper.cs under the given path, in the namespace given by space. The generated class
 * embeds the connection string held by CodeBuilder's own DBHelper at the moment of the call, so
 * the call must come after the form has pointed that string at the chosen database. Its
 * ExecuteCommand runs a parameterized non-query, and its GetDataSet fills a DataTable, with or
 * without parameters.
 */
using System;
using System.IO;
using CodeBuilder.utls;

namespace CodeBuilder.io
{
    /// <summary>
    /// Writes the generated DAL's DBHelper.cs beside the Services classes, on the connection
    /// string of the database the code is generated from.
    /// </summary>
    public class DBHelperWrite
    {
        public static void WriteDBHelper(String path, String space)
        {
            String tempPath = path + "\\services";
            DirectoryInfo tempDir = new DirectoryInfo(tempPath);
            // Create does nothing when the folder already exists, and StreamWriter replaces any
            // DBHelper.cs already there, so a second run overwrites the file.
            tempDir.Create();
            using (StreamWriter sw = new StreamWriter(tempPath + "\\DBHelper.cs"))
            {
                sw.WriteLine("using System;");
                sw.WriteLine("using System.Data;");
                sw.WriteLine("using System.Data.SqlClient;");
                sw.WriteLine("");
                sw.WriteLine("namespace " + space);
                sw.WriteLine("{");
                sw.WriteLine("  public class DBHelper");
                sw.WriteLine("  {");
                // The value goes into a verbatim literal, where a quote must be doubled. For
                // example, a"b is written as @"a""b". Backslashes, as in .\SQLEXPRESS, need no
                // escaping there.
                sw.WriteLine("      private static string connectionString = @" + '"' + DBHelper.DBConnectionString.Replace("\"", "\"\"") + '"' + ";");
                sw.WriteLine("");
                sw.WriteLine("      public static int ExecuteCommand(string sql, SqlParameter[] values)");
                sw.WriteLine("      {");
                sw.WriteLine("          using (SqlConnection conn = new SqlConnection(connectionString))");
                sw.WriteLine("          {");
                sw.WriteLine("              SqlCommand cmd = new SqlCommand(sql, conn);");
                sw.WriteLine("              cmd.Parameters.AddRange(values);");
                sw.WriteLine("              conn.Open();");
                sw.WriteLine("              return cmd.ExecuteNonQuery();");
                sw.WriteLine("          }");
                sw.WriteLine("      }");
                sw.WriteLine("");
                sw.WriteLine("      public static DataTable GetDataSet(string sql)");
                sw.WriteLine("      {");
                // The overload without parameters passes an empty array, so AddRange in the
                // generated code never receives null from this path.
                sw.WriteLine("          return GetDataSet(sql, new SqlParameter[0]);");
                sw.WriteLine("      }");
                sw.WriteLine("");
                sw.WriteLine("      public static DataTable GetDataSet(string sql, SqlParameter[] values)");
                sw.WriteLine("      {");
                sw.WriteLine("          DataTable dt = new DataTable();");
                sw.WriteLine("          using (SqlConnection conn = new SqlConnection(connectionString))");
                sw.WriteLine("          {");
                sw.WriteLine("              SqlCommand cmd = new SqlCommand(sql, conn);");
                sw.WriteLine("              cmd.Parameters.AddRange(values);");
                sw.WriteLine("              new SqlDataAdapter(cmd).Fill(dt);");
                sw.WriteLine("          }");
                sw.WriteLine("          return dt;");
                sw.WriteLine("      }");
                sw.WriteLine("  }");
                sw.WriteLine("}");
                sw.Flush();
                sw.Close();
            }
        }
    }
}
