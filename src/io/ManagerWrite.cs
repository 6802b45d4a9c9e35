/*
 * Generates one business-layer class per table, <Table>Manager.cs under managers. Each of its six
 * static methods passes its one argument, or none, to the method of the same name on
 * <Table>Services and returns the result. The using lines come from the static MyNameSpace fields
 * of TableWrite and ServicesWrite, so those writers must run before this one to get them, as the
 * generation loop does for each table. The key methods take the column whose colid is 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeBuilder.beans;
using CodeBuilder.utls;

namespace CodeBuilder.io
{
    /// <summary>
    /// Writes one &lt;Table&gt;Manager.cs per table in the BLL namespace: one method per Services
    /// method, each handing on to &lt;Table&gt;Services.
    /// </summary>
    public class ManagerWrite
    {
        //业务类代码
        public static void WriteManage(String path, String space, SQLTable table)
        {
            String tempPath = path + "\\managers";
            DirectoryInfo tempDir = new DirectoryInfo(tempPath);
            tempDir.Create();
            using (StreamWriter sw = new StreamWriter(tempPath + "\\" + table.Name + "Manager.cs"))
            {
                sw.WriteLine("using System;");
                sw.WriteLine("using System.Collections.Generic;");
                // TableWrite.WriteTable sets this field to its namespace, so the field is null
                // until it has run, and then the line is left out.
                if (null != TableWrite.MyNameSpace && "" != TableWrite.MyNameSpace)
                {
                    sw.WriteLine("using " + TableWrite.MyNameSpace + ";");
                }
                if (null != ServicesWrite.MyNameSpace && "" != ServicesWrite.MyNameSpace)
                {
                    sw.WriteLine("using " + ServicesWrite.MyNameSpace + ";");
                }
                sw.WriteLine("");
                sw.WriteLine("namespace " + space);
                sw.WriteLine("{");
                sw.WriteLine("  public class " + table.Name + "Manager");
                sw.WriteLine("  {");
                // Only the first letter is lowered. For example, table Orders gives parameter name
                // orders for the methods that take an entity.
                String beanLow = table.Name.Substring(0, 1).ToLower() + table.Name.Substring(1);
                String services = table.Name + "Services.";
                // The key is the colid 1 column, as in ServicesWrite.
                String keyType = "";
                String keyName = "";
                // All columns are scanned. If none has colid 1, keyType and keyName stay empty,
                // and the two ByKey methods that take a key are written with no parameter.
                foreach (SQLColumn column in ColumnsUtils.GetColumns(table.Id))
                {
                    if (column.Colid == 1)
                    {
                        // For example, xtype 56 gives "int", so a key column id yields
                        // GetOrdersByKey(int id).
                        keyType = ColumnTypeEnum.GetColumnType(column.Xtype);
                        keyName = column.Name;
                    }
                }
                MethodWrite(sw, "IList<" + table.Name + ">", "Get" + table.Name + "All", "", "", services);
                MethodWrite(sw, table.Name, "Get" + table.Name + "ByKey", keyType, keyName, services);
                MethodWrite(sw, "int", "Add" + table.Name, table.Name, beanLow, services);
                MethodWrite(sw, "int", "Update" + table.Name + "ByKey", table.Name, beanLow, services);
                MethodWrite(sw, "int", "Delete" + table.Name + "ByKey", keyType, keyName, services);
                // GetAny takes an entity of the table as its argument and returns a list, like
                // GetAll.
                MethodWrite(sw, "IList<" + table.Name + ">", "GetAny", table.Name, beanLow, services);
                sw.WriteLine("  }");
                sw.WriteLine("}");
                sw.Flush();
                sw.Close();
            }
        }

        //一个转给Services的方法; parameter type and name stay empty for a method without one
        private static void MethodWrite(StreamWriter sw, String returnType, String method, String parameterType, String parameter, String services)
        {
            sw.WriteLine("");
            // Trim drops the lone space when type and name are both empty, so GetOrdersAll() is
            // written rather than "( )". With "int" and "id", it writes "(int id)".
            sw.WriteLine("      public static " + returnType + " " + method + "(" + (parameterType + " " + parameter).Trim() + ")");
            sw.WriteLine("      {");
            // Only the parameter name is passed, so the matching Services method must take exactly
            // that one argument, or none.
            sw.WriteLine("          return " + services + method + "(" + parameter + ");");
            sw.WriteLine("      }");
        }
    }
}
