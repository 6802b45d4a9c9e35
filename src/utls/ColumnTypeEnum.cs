using System;

namespace CodeBuilder.utls
{
    /// <summary>
    /// Maps the xtype codes of SQL Server's syscolumns to C# types. Types with no Convert.To...
    /// method of their own (binary, uniqueidentifier, time, xml, ...) are read as strings.
    /// </summary>
    public class ColumnTypeEnum
    {
        /// <summary>
        /// 声明用的C#类型, e.g. "int"
        /// </summary>
        public static string GetColumnType(int xtype)
        {
            return GetTypes(xtype)[0];
        }

        /// <summary>
        /// Convert.To之后的类型名, e.g. "Int32"
        /// </summary>
        public static string GetColumnTypeForConvert(int xtype)
        {
            return GetTypes(xtype)[1];
        }

        private static string[] GetTypes(int xtype)
        {
            switch (xtype)
            {
                case 48: return new string[] { "byte", "Byte" };            // tinyint
                case 52: return new string[] { "short", "Int16" };          // smallint
                case 56: return new string[] { "int", "Int32" };            // int
                case 127: return new string[] { "long", "Int64" };          // bigint
                case 104: return new string[] { "bool", "Boolean" };        // bit
                case 59: return new string[] { "float", "Single" };         // real
                case 62: return new string[] { "double", "Double" };        // float
                case 60:                                                    // money
                case 106:                                                   // decimal
                case 108:                                                   // numeric
                case 122: return new string[] { "decimal", "Decimal" };     // smallmoney
                case 40:                                                    // date
                case 42:                                                    // datetime2
                case 58:                                                    // smalldatetime
                case 61: return new string[] { "DateTime", "DateTime" };    // datetime
                default: return new string[] { "string", "String" };        // char, varchar, nchar, nvarchar, text, ...
            }
        }
    }
}
