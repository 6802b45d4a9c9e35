/*
 * Generates, for one database table, a C# source file holding a static services class whose
 * methods run SQL through a DBHelper class that the generated code calls. BeanServicesWrite
 * creates the services folder, writes the usings and the class shell, then calls the six method
 * writers in a fixed order, and each writer re-reads the table's columns through
 * ColumnsUtils.GetColumns. Throughout, the column with Colid 1 is treated as the key: inserts and
 * updates leave it out of the values they set, while the by-key methods use it in their where
 * clause. Foreign key columns are handled as objects: when saving, the value written is the
 * related object's Id, and when loading, the value comes from a call to the related table's
 * generated Get...ByKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeBuilder.beans;
using CodeBuilder.utls;
using System.Data;

namespace CodeBuilder.io
{
    public class ServicesWrite
    {

        /// <summary>
        /// Holds the namespace last passed to BeanServicesWrite; it is static, so each call
        /// overwrites it for every later reader.
        /// </summary>
        public static String MyNameSpace;

        //服务类代码
        public static void BeanServicesWrite(String path, String space, SQLTable table)
        {
            MyNameSpace = space;
            //创建目录.如果目录不存在，就直接创建。覆盖就好了
            String tempPath = path + "\\services";
            DirectoryInfo tempDir = new DirectoryInfo(tempPath);
            tempDir.Create();
            //写文件
            using (StreamWriter sw = new StreamWriter(tempPath + "\\" + table.Name + "Services.cs"))
            {
                sw.WriteLine("using System;");
                sw.WriteLine("using System.Collections.Generic;");
                sw.WriteLine("using System.Text;");
                sw.WriteLine("using System.Data;");
                sw.WriteLine("using System.Data.SqlClient;");
                // A using for the namespace stored in TableWrite.MyNameSpace is added only when
                // that value is non-null and non-empty.
                if (null != TableWrite.MyNameSpace && "" != TableWrite.MyNameSpace)
                {
                    sw.WriteLine("using " + TableWrite.MyNameSpace + ";");
                }
                sw.WriteLine("");
                sw.WriteLine("namespace " + space);
                sw.WriteLine("{");
                sw.WriteLine("  public class " + table.Name + "Services");
                sw.WriteLine("  {");
                //Get***All()
                MethodSelectWrite(sw, table);
                //Get***ByKey()
                MethodSelectByKeyWrite(sw, table);
                //Add***()
                MethodAddWrite(sw, table);
                //Update***ByKey()
                MethodUpdateWrite(sw, table);
                //Delete***ByKey()
                MethodDeleteWrite(sw, table);
                //GetAny
                MethodSelectAnyWrite(sw, table);
                sw.WriteLine("  }");
                sw.WriteLine("}");
                sw.Flush();
                sw.Close();
            }
        }

        //插入方法
        public static void MethodAddWrite(StreamWriter sw, SQLTable st)
        {
            //bean的小写名
            String beanLow = st.Name;
            // Lower-cases only the first letter to name the generated parameter, e.g. Student
            // becomes student; an empty table name would make Substring throw.
            beanLow = beanLow.Substring(0, 1).ToLower() + beanLow.Substring(1);
            sw.WriteLine("");
            sw.WriteLine("      public static int Add" + st.Name + "(" + st.Name + " " + beanLow + ")");
            sw.WriteLine("      {");
            //sql代码
            String addStr = "          string addStr = " + '"' + "insert into " + st.Name;
            IList<SQLColumn> columns = ColumnsUtils.GetColumns(st.Id);
            // The insert lists no column names, so its placeholders are matched to the table's
            // columns by position, in the order GetColumns returns them with the Colid 1 column
            // left out.
            addStr = addStr + " values(";
            foreach (SQLColumn column in columns)
            {
                if (column.Colid != 1)
                {
                    addStr = addStr + "@" + column.Name + ",";
                }
            }
            // Cuts the comma after the last placeholder. Example: columns id (Colid 1), name and
            // age give insert into Student values(@name,@age). If Colid 1 is the only column, no
            // comma is present, LastIndexOf returns -1 and Substring throws.
            addStr = addStr.Substring(0, addStr.LastIndexOf(','));
            addStr = addStr + ")" + '"' + ";";
            sw.WriteLine(addStr);
            //参数代码
            sw.WriteLine("          SqlParameter [] pars = new SqlParameter[]");
            sw.WriteLine("          {");
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                // The bean property is the column name with its first letter upper-cased, e.g. age
                // gives Age; every writer below uses the same mapping.
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                if (column.Colid != 1)
                {
                    //非外键
                    if (!ForeignkeyUtils.IsForeignKey(st, column.Colid))
                    {
                        sw.WriteLine("               new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + beanLow + "." + columnName + "),");
                    }
                    //是外键
                    else
                    {
                        // A foreign key property holds the related object, so its Id is the value
                        // stored in the column.
                        sw.WriteLine("               new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + beanLow + "." + columnName + ".Id),");
                    }
                }
            }
            sw.WriteLine("          };");
            // The generated method returns the count that DBHelper.ExecuteCommand gives back.
            sw.WriteLine("          int count=DBHelper.ExecuteCommand(addStr,pars);");
            sw.WriteLine("          return count;");
            sw.WriteLine("      }");//方法结束
        }

        //更新方法
        public static void MethodUpdateWrite(StreamWriter sw, SQLTable st)
        {
            //bean的小写名
            String beanLow = st.Name;
            beanLow = beanLow.Substring(0, 1).ToLower() + beanLow.Substring(1);
            sw.WriteLine("");
            sw.WriteLine("      public static int Update" + st.Name + "ByKey(" + st.Name + " " + beanLow + ")");
            sw.WriteLine("      {");
            // Written without a line end: the set list and the where clause built below finish
            // this statement on the same line, including the closing quote and the semicolon.
            sw.Write("          string updateStr = " + '"' + "update " + st.Name + " set ");
            IList<SQLColumn> columns = ColumnsUtils.GetColumns(st.Id);
            String temp = "";
            //update
            foreach (SQLColumn column in columns)
            {
                if (column.Colid != 1)
                {
                    temp = temp + column.Name + "=@" + column.Name + ",";
                }
            }
            // Drops the trailing comma before the where clause is appended; as with the insert, a
            // table whose only column is Colid 1 leaves no comma, and Substring throws.
            temp = temp.Substring(0, temp.LastIndexOf(','));
            //key
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                if (column.Colid == 1)//方法的参数只有key才能插入
                {
                    // Example: columns id (Colid 1), name and age give update Student set
                    // name=@name,age=@age where id=@id.
                    temp = temp + " where " + column.Name + "=@" + column.Name + '"' + ";";
                }
            }
            sw.WriteLine(temp);
            sw.WriteLine("          SqlParameter [] pars = new SqlParameter[]");
            sw.WriteLine("          {");
            //update
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                // SqlClient matches parameters by name, so their order need not follow the SQL;
                // the non-key ones are written first and the key one last.
                if (column.Colid != 1)
                {
                    //非外键
                    if (!ForeignkeyUtils.IsForeignKey(st, column.Colid))
                    {
                        sw.WriteLine("              new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + beanLow + "." + columnName + "),");
                    }
                    //是外键
                    else
                    {
                        sw.WriteLine("              new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + beanLow + "." + columnName + ".Id),");
                    }
                }
            }
            //key
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                if (column.Colid == 1)//方法的参数只有key才能插入
                {
                    // The key entry is written last and has no trailing comma.
                    sw.WriteLine("              new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + beanLow + "." + columnName + ")");
                }
            }
            sw.WriteLine("          };");
            sw.WriteLine("          int count=DBHelper.ExecuteCommand(updateStr,pars);");
            sw.WriteLine("          return count;");
            sw.WriteLine("      }");//方法结束
        }

        //删除方法
        public static void MethodDeleteWrite(StreamWriter sw, SQLTable st)
        {
            sw.WriteLine("");
            // The header is completed only when the Colid 1 column is found. That column supplies
            // the parameter type, through ColumnTypeEnum.GetColumnType, and the parameter name,
            // taken unchanged from the column name.
            String tempStr = "      public static int Delete" + st.Name + "ByKey(";
            sw.WriteLine();
            IList<SQLColumn> columns = ColumnsUtils.GetColumns(st.Id);
            foreach (SQLColumn column in columns)
            {
                if (column.Colid == 1)
                {
                    tempStr = tempStr + ColumnTypeEnum.GetColumnType(column.Xtype) + " " + column.Name + ")";
                    sw.WriteLine(tempStr);
                    sw.WriteLine("      {");
                    sw.WriteLine("          string deleteStr = " + '"' + "delete from " + st.Name + " where " + column.Name + "=@" + column.Name + '"' + ";");
                    sw.WriteLine("          SqlParameter [] pars = new SqlParameter[]");
                    sw.WriteLine("          {");
                    sw.WriteLine("               new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + column.Name + ")");
                    sw.WriteLine("          };");
                }
            }
            // These lines are written after the loop, so they close the method whether or not a
            // Colid 1 column was seen.
            sw.WriteLine("          int count=DBHelper.ExecuteCommand(deleteStr,pars);");
            sw.WriteLine("          return count;");
            sw.WriteLine("      }");//方法结束
        }

        //查询方法
        public static void MethodSelectWrite(StreamWriter sw, SQLTable st)
        {
            sw.WriteLine("");
            sw.WriteLine("      public static IList<" + st.Name + "> Get" + st.Name + "All()");
            sw.WriteLine("      {");
            // Reads every row with select *, so the values below are picked out by column name,
            // not by position.
            sw.WriteLine("          string str = " + '"' + "select * from " + st.Name + '"' + ";");
            sw.WriteLine("          IList<" + st.Name + "> list = new List<" + st.Name + ">();");
            sw.WriteLine("          DataTable dt = DBHelper.GetDataSet(str);");
            sw.WriteLine("          if (dt.Rows.Count > 0)");
            sw.WriteLine("          {");
            sw.WriteLine("              foreach (DataRow dr in dt.Rows)");
            sw.WriteLine("              {");
            // A new object is built for each row, and every column is then assigned to it from
            // that row.
            sw.WriteLine("                  " + st.Name + " temp = new " + st.Name + "();");
            IList<SQLColumn> columns = ColumnsUtils.GetColumns(st.Id);
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                if (!ForeignkeyUtils.IsForeignKey(st, column.Colid))
                {
                    // Convert.To plus the type name from ColumnTypeEnum.GetColumnTypeForConvert
                    // names the converter, e.g. Int32 for column age gives
                    // Convert.ToInt32(dr["age"]).
                    sw.WriteLine("                  temp." + columnName + "= Convert.To" + ColumnTypeEnum.GetColumnTypeForConvert(column.Xtype) + "(dr[" + '"' + column.Name + '"' + "]);");
                }
                else
                {
                    // GetRKeyId gives the id of the referenced table, and that table's name then
                    // forms the services class and the method to call.
                    int fkId = ForeignkeyUtils.GetRKeyId(st, column.Colid);
                    SQLTable fktable = TablesUtils.GetSqlTableById(fkId);
                    // Each row runs one extra query per foreign key column through the related
                    // table's Get...ByKey. The key is converted with ToInt32, so related keys must
                    // be int. The property uses the capitalized name, as every other property does.
                    sw.WriteLine("                  temp." + columnName + " = " + fktable.Name + "Services." + "Get" + fktable.Name + "ByKey(Convert.ToInt32(dr[" + '"' + column.Name + '"' + "]));");
                }
            }
            sw.WriteLine("                  list.Add(temp);");
            sw.WriteLine("              }");
            sw.WriteLine("          }");
            // An empty result gives an empty list, not null.
            sw.WriteLine("          return list;");
            sw.WriteLine("      }");
        }

        //模糊查询方法
        public static void MethodSelectAnyWrite(StreamWriter sw, SQLTable st)
        {
            String beanLow = st.Name.Substring(0, 1).ToLower() + st.Name.Substring(1);
            sw.WriteLine("");
            sw.WriteLine("      public static IList<" + st.Name + "> GetAny(" + st.Name + " " + beanLow + ")");
            sw.WriteLine("      {");
            // where 1=1 is always true, so each optional filter below can simply append " and ..."
            // without checking whether it is the first condition.
            sw.WriteLine("          string str = " + '"' + "select * from " + st.Name + " where 1=1" + '"' + ";");
            sw.WriteLine("          List<SqlParameter> pars = new List<SqlParameter>();");
            //查询条件
            IList<SQLColumn> columns = ColumnsUtils.GetColumns(st.Id);
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                // Foreign key columns add no filter. The same holds for columns whose convert type
                // is none of String, Int32, Decimal or DateTime.
                if (!ForeignkeyUtils.IsForeignKey(st, column.Colid))
                {
                    String type = ColumnTypeEnum.GetColumnTypeForConvert(column.Xtype);
                    //字符型
                    if (type == "String")
                    {
                        sw.WriteLine("          if(null != " + beanLow + "." + columnName + " && " + beanLow + "." + columnName + " != " + '"' + '"' + ")");
                        sw.WriteLine("          {");
                        // Both the SQL column and the parameter use the capitalized property name
                        // here, not the raw column name used elsewhere.
                        sw.WriteLine("              str += " + '"' + " and " + columnName + " like @" + columnName + '"' + ";");
                        // The value is wrapped in % so that like matches it anywhere in the
                        // column, e.g. Name ab filters with %ab%.
                        sw.WriteLine("              pars.Add(new SqlParameter(" + '"' + "@" + columnName + '"' + ", " + '"' + "%" + '"' + " + " + beanLow + "." + columnName + " + " + '"' + "%" + '"' + "));");
                        sw.WriteLine("          }");
                    }
                    //数字类型
                    if (type == "Int32" || type == "Decimal")
                    {
                        // Zero or a negative number means no filter, so an object left with
                        // default numbers filters on none of them.
                        sw.WriteLine("          if(0 < " + beanLow + "." + columnName + ")");
                        sw.WriteLine("          {");
                        sw.WriteLine("              str += " + '"' + " and " + columnName + " = @" + columnName + '"' + ";");
                        sw.WriteLine("              pars.Add(new SqlParameter(" + '"' + "@" + columnName + '"' + ", " + beanLow + "." + columnName + "));");
                        sw.WriteLine("          }");
                    }
                    //时间
                    if (type == "DateTime")
                    {
                        // A DateTime is never null: an unset one is DateTime.MinValue, as an unset
                        // number is 0, so only a set date filters.
                        sw.WriteLine("          if(DateTime.MinValue != " + beanLow + "." + columnName + ")");
                        sw.WriteLine("          {");
                        sw.WriteLine("              str += " + '"' + " and " + columnName + " = @" + columnName + '"' + ";");
                        sw.WriteLine("              pars.Add(new SqlParameter(" + '"' + "@" + columnName + '"' + ", " + beanLow + "." + columnName + "));");
                        sw.WriteLine("          }");
                    }
                }
             }
            // Example: with only Name set to ab, the query run is select * from Student where 1=1
            // and Name like @Name, with @Name = %ab%. An object with nothing set returns every
            // row.
            sw.WriteLine("          IList<" + st.Name + "> list = new List<" + st.Name + ">();");
            sw.WriteLine("          DataTable dt = DBHelper.GetDataSet(str,pars.ToArray());");
            sw.WriteLine("          if (dt.Rows.Count > 0)");
            sw.WriteLine("          {");
            sw.WriteLine("              foreach (DataRow dr in dt.Rows)");
            sw.WriteLine("              {");
            sw.WriteLine("                  " + st.Name + " temp = new " + st.Name + "();");
            // Rows are mapped exactly as in Get...All, including one related-table lookup for each
            // foreign key column.
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                if (!ForeignkeyUtils.IsForeignKey(st, column.Colid))
                {
                    sw.WriteLine("                  temp." + columnName + "= Convert.To" + ColumnTypeEnum.GetColumnTypeForConvert(column.Xtype) + "(dr[" + '"' + column.Name + '"' + "]);");
                }
                else
                {
                    int fkId = ForeignkeyUtils.GetRKeyId(st, column.Colid);
                    SQLTable fktable = TablesUtils.GetSqlTableById(fkId);
                    sw.WriteLine("                  temp." + columnName + " = " + fktable.Name + "Services." + "Get" + fktable.Name + "ByKey(Convert.ToInt32(dr[" + '"' + column.Name + '"' + "]));");
                }
            }
            sw.WriteLine("                  list.Add(temp);");
            sw.WriteLine("              }");
            sw.WriteLine("          }");
            sw.WriteLine("          return list;");
            sw.WriteLine("      }");
        }

        //查询通过主键
        public static void MethodSelectByKeyWrite(StreamWriter sw, SQLTable st)
        {
            // Columns are read first because the key column shapes the method header.
            IList<SQLColumn> columns = ColumnsUtils.GetColumns(st.Id);
            sw.WriteLine("");
            String tempStr = "      public static " + st.Name + " Get" + st.Name + "ByKey(";
            foreach (SQLColumn column in columns)
            {
                // The Colid 1 column supplies the parameter type, the parameter name and the where
                // clause, as in the delete writer.
                if (column.Colid == 1)
                {
                    tempStr = tempStr + ColumnTypeEnum.GetColumnType(column.Xtype) + " " + column.Name + ")";
                    sw.WriteLine(tempStr);
                    sw.WriteLine("      {");
                    sw.WriteLine("          string selectStr=" + '"' + "select * from " + st.Name + " where " + column.Name + "=@" + column.Name + '"' + ";");
                    sw.WriteLine("          SqlParameter [] pars = new SqlParameter[]");
                    sw.WriteLine("          {");
                    sw.WriteLine("              new SqlParameter(" + '"' + "@" + column.Name + '"' + ", " + column.Name + ")");
                    sw.WriteLine("          };");
                }
            }
            String beanLowName = st.Name;
            beanLowName = beanLowName.Substring(0, 1).ToLower() + beanLowName.Substring(1);
            // The result starts as null, so the generated method returns null when no row matches.
            sw.WriteLine("          " + st.Name + " " + beanLowName + " = null;");
            sw.WriteLine("          DataTable dt = DBHelper.GetDataSet(selectStr,pars);");
            sw.WriteLine("          if (dt.Rows.Count > 0)");
            sw.WriteLine("          {");
            // Each matching row replaces the object, so if several rows matched, the last one
            // would be returned.
            sw.WriteLine("              foreach (DataRow dr in dt.Rows)");
            sw.WriteLine("              {");
            sw.WriteLine("                  " + beanLowName + " = new " + st.Name + "();");
            foreach (SQLColumn column in columns)
            {
                String columnName = column.Name;
                columnName = columnName.Substring(0, 1).ToUpper() + columnName.Substring(1);
                if (!ForeignkeyUtils.IsForeignKey(st, column.Colid))
                {
                    sw.WriteLine("                  " + beanLowName + "." + columnName + " = Convert.To" + ColumnTypeEnum.GetColumnTypeForConvert(column.Xtype) + "(dr[" + '"' + column.Name + '"' + "]);");
                }
                else
                {
                    int fkId = ForeignkeyUtils.GetRKeyId(st, column.Colid);
                    SQLTable fktable = TablesUtils.GetSqlTableById(fkId);
                    // This calls the related table's Get...ByKey, which may in turn load its own
                    // related rows the same way.
                    sw.WriteLine("                  " + beanLowName + "." + columnName + " = " + fktable.Name + "Services." + "Get" + fktable.Name + "ByKey(Convert.ToInt32(dr[" + '"' + column.Name + '"' + "]));");
                }
            }
            sw.WriteLine("              }");
            sw.WriteLine("          }");
            sw.WriteLine("          return " + beanLowName + ";");
            sw.WriteLine("      }");
        }
    }
}
