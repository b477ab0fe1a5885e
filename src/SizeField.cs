/*
 * Builds SQL text fragments over numbered size columns S1 to Sn that share a prefix: aliased
 * select lists, per-column sums, a total across the columns, column definitions for a create
 * statement and a plain column list for an insert. Each static method loops i from 1 to the count
 * and appends one piece per column. The comma-separated builders put a comma before every piece
 * and strip the first one. The addition builders start from 0, so the first term needs no special
 * case.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace LorsaTix
{
    public class SizeField
    {
        /// <summary>
        /// 根据码数数量、前缀、别名前缀取 ISNULL(前缀S1, 0) AS '别名S1', ISNULL(前缀S2, 0) AS '别名S2'......
        /// </summary>
        public static string GetSizeField(int intSizeCount, string Prev, string AsName)
        {
            string strGetSizeField = "";
            for (int i = 1; i <= intSizeCount; i++)
            {
                // For example, GetSizeField(2, "a.", "Q") gives "ISNULL(a.S1, 0) AS
                // 'QS1',ISNULL(a.S2, 0) AS 'QS2'".
                strGetSizeField += ",ISNULL(" + Prev + "S" + i.ToString() + ", 0) AS '" + AsName + "S" + i.ToString() + "'";
            }
            // Removes the leading comma; with a count of 0 the string is empty and Remove(0, 1)
            // throws ArgumentOutOfRangeException.
            return strGetSizeField.Remove(0, 1);
        }

        public static string GetSizeFieldWithoutIsNull(int intSizeCount, string Prev, string AsName)
        {
            string strGetSizeField = "";
            for (int i = 1; i <= intSizeCount; i++)
            {
                // Unlike GetSizeField, a null column stays null here, since CAST does not replace
                // it with 0.
                strGetSizeField += ",CAST(" + Prev + "S" + i.ToString() + " AS INT) AS '" + AsName + "S" + i.ToString() + "'";
            }
            return strGetSizeField.Remove(0, 1);
        }

        public static string GetSizeSinglSumField(int intSizeCount, string Prev, string AsName)
        {
            string strGetSizeField = "";
            for (int i = 1; i <= intSizeCount; i++)
            {
                // Gives one aggregate per column, each under its own alias, rather than a single
                // grand total.
                strGetSizeField += ",SUM(ISNULL(" + Prev + "S" + i.ToString() + ", 0)) AS '" + AsName + "S" + i.ToString() + "'";
            }
            return strGetSizeField.Remove(0, 1);
        }

        public static string GetSizeSumField(int intSizeCount, string Prev)
        {
            // Starting at 0 keeps the text valid for a count of 0, giving "SUM(0) "; with count 2
            // and prefix "d." it gives "SUM(0+ISNULL(d.S1, 0)+ISNULL(d.S2, 0)) ".
            string strGetSizeField = "SUM(0";
            for (int i = 1; i <= intSizeCount; i++)
            {
                strGetSizeField += "+ISNULL(" + Prev + "S" + i.ToString() + ", 0)";
            }
            strGetSizeField += ") ";
            return strGetSizeField;
        }

        public static string GetSizeAddField(int intSizeCount, string Prev, string AsName)
        {
            // Adds the columns within each row without aggregating and names the result with a
            // bracketed alias.
            string strGetSizeField = "(0";
            for (int i = 1; i <= intSizeCount; i++)
            {
                strGetSizeField += "+ISNULL(" + Prev + "S" + i.ToString() + ", 0)";
            }
            strGetSizeField += ") AS [" + AsName + "]";
            return strGetSizeField;
        }

        public static string GetSizeAddField(int intSizeCount, string Prev)
        {
            string strGetSizeField = "(0";
            for (int i = 1; i <= intSizeCount; i++)
            {
                strGetSizeField += "+ISNULL(" + Prev + "S" + i.ToString() + ", 0)";
            }
            strGetSizeField += ")";
            return strGetSizeField;
        }

        /// <summary>
        /// 根据码数数量、前缀取 前缀S1 INT NULL, 前缀S2 INT NULL, 前缀S3 INT NULL......
        /// </summary>
        public static string GetSizeCreateField(int intSizeCount, string Prev)
        {
            string strGetSizeField = "";
            for (int i = 1; i <= intSizeCount; i++)
            {
                // With count 2 and prefix "t." this gives "t.S1 INT NULL,t.S2 INT NULL".
                strGetSizeField += "," + Prev + "S" + i.ToString() + " INT NULL";
            }
            return strGetSizeField.Remove(0, 1);
        }

        public static string GetSizeFieldForInsert(int intSizeCount, string Prev)
        {
            string strGetSizeField = "";
            for (int i = 1; i <= intSizeCount; i++)
            {
                strGetSizeField += "," + Prev + "S" + i.ToString();
            }
            return strGetSizeField.Remove(0, 1);
        }

        public static string GetSizeSumField(int intSizeCount, string Prev, bool greaterThanZero, bool hasSum)
        {
            if (greaterThanZero)
            {
                string strGetSizeField = hasSum ? "SUM(0" : "(0";
                for (int i = 1; i <= intSizeCount; i++)
                {
                    // Null or non-positive values count as 0, so row values 3, -2 and null add up
                    // to 3.
                    strGetSizeField += string.Format("+(CASE WHEN ISNULL({0}S{1}, 0)<=0 THEN 0 ELSE {0}S{1} END) ", Prev, i);
                }
                strGetSizeField += ") ";
                return strGetSizeField;
            }
            else return hasSum ? GetSizeSumField(intSizeCount, Prev) : GetSizeAddField(intSizeCount, Prev);
        }
    }
}
