/*
 * Builds SQL string literals from text by doubling single quotes inside each value.
 */
using System;
using System.Linq;
using System.Text;
using WFM.Data;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Trace;

namespace WFM.DataService
{
    public static class WFMUtilities
    {
        public static string GetSqlStringfromCSstring(string csString)
        {
            // For example "a,b'c" becomes 'a','b''c'. Parts are not trimmed, an empty part becomes
            // '', and a null input fails at Split.
            string[] stringArray = csString.Split(',');
            StringBuilder sqlString = new StringBuilder();
            int i = 0;
            foreach (string value in stringArray)
            {
                if (i == stringArray.Length - 1)
                {
                    sqlString.Append("'" + EscapeSqlValue(value) + "'");
                }
                else
                {
                    sqlString.Append("'" + EscapeSqlValue(value) + "',");
                }
                i++;
            }
            return sqlString.ToString();
        }

        internal static string EscapeSqlValue(string value)
        {
            // A null value is returned as null rather than as an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
