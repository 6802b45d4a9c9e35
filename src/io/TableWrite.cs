using System;
using System.Collections.Generic;
using System.IO;
using CodeBuilder.beans;
using CodeBuilder.utls;

namespace CodeBuilder.io
{
    /// <summary>
    /// Writes one &lt;Table&gt;.cs entity per table: one property per column, named with a
    /// capital first letter. A foreign key column is typed as the referenced table's entity.
    /// </summary>
    public class TableWrite
    {

        public static String MyNameSpace;

        //实体类代码
        public static void WriteTable(String path, String space, SQLTable table)
        {
            // ServicesWrite and ManagerWrite read this for their using line.
            MyNameSpace = space;
            String tempPath = path + "\\models";
            DirectoryInfo tempDir = new DirectoryInfo(tempPath);
            tempDir.Create();
            using (StreamWriter sw = new StreamWriter(tempPath + "\\" + table.Name + ".cs"))
            {
                sw.WriteLine("using System;");
                sw.WriteLine("");
                sw.WriteLine("namespace " + space);
                sw.WriteLine("{");
                sw.WriteLine("  public class " + table.Name);
                sw.WriteLine("  {");
                IList<SQLColumn> columns = ColumnsUtils.GetColumns(table.Id);
                foreach (SQLColumn column in columns)
                {
                    String columnName = column.Name;
                    columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                    String type = ColumnTypeEnum.GetColumnType(column.Xtype);
                    //是外键
                    if (ForeignkeyUtils.IsForeignKey(table, column.Colid))
                    {
                        type = TablesUtils.GetSqlTableById(ForeignkeyUtils.GetRKeyId(table, column.Colid)).Name;
                    }
                    sw.WriteLine("      public " + type + " " + columnName + " { get; set; }");
                }
                sw.WriteLine("  }");
                sw.WriteLine("}");
                sw.Flush();
                sw.Close();
            }
        }
    }
}
