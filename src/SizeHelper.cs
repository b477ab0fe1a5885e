/*
 * Builds SQL expression fragments for numbered size columns S1 through Sn, each preceded by a
 * caller-given prefix. Each method loops i from 1 to sizeCount. The comma-joined variants strip
 * the leading comma and return an empty string when sizeCount is 0 or less. GetSizePlusSql instead
 * returns a single sum expression that starts from "0".
 */
using System.Collections.Generic;
using System.Text;

namespace LorsaTix
{
    internal class SizeHelper
    {

        /// <summary>
        /// 根据sizeCount生成size的sql[与multi相乘后as出去]
        /// </summary>
        public static string GetSizeSql(int sizeCount, string sizePre, string asPre, int multi)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 1; i <= sizeCount; i++)
            {
                // For example, sizeCount 2, sizePre "g.", asPre "t" and multi -1 give "(-1)*g.S1
                // AS tS1,(-1)*g.S2 AS tS2".
                result.AppendFormat(",({0})*{1}S{2} AS {3}S{2}", multi, sizePre, i, asPre);
            }
            if (result.Length >= 1)
                return result.Remove(0, 1).ToString();
            return string.Empty;
        }

        /// <summary>
        /// 根据sizeCount生成size的sql
        /// </summary>
        public static string GetSizeSql(int sizeCount, string sizePre)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 1; i <= sizeCount; i++)
            {
                // For example, sizeCount 3 with sizePre "a." gives "a.S1,a.S2,a.S3".
                result.AppendFormat(",{0}S{1}", sizePre, i);
            }
            if (result.Length >= 1)
                return result.Remove(0, 1).ToString();
            return string.Empty;
        }

        /// <summary>
        /// 根据sizeCount生成sum过的尺码的sql
        /// </summary>
        /// <param name="sizeCount">尺码数</param>
        /// <param name="multi">乘数</param>
        public static string GetSumSizeSql(int sizeCount, string sizePre, string asPre, int multi)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 1; i <= sizeCount; i++)
            {
                // This variant wraps each column in SUM, so it fits a grouped query. For example,
                // sizeCount 1, sizePre "", asPre "x" and multi 1 give "(1)*SUM(S1) AS xS1".
                result.AppendFormat(",({0})*SUM({1}S{2}) AS {3}S{2}", multi, sizePre, i, asPre);
            }
            if (result.Length >= 1)
                return result.Remove(0, 1).ToString();
            return string.Empty;
        }

        /// <summary>
        /// 根据sizeCount生成吊牌的尺码Sql
        /// </summary>
        /// <param name="sizeCount">尺码数</param>
        public static string GetSizePlusSql(int sizeCount, string sizePre)
        {
            StringBuilder result = new StringBuilder();
            // The leading 0 keeps the expression valid when sizeCount is 0. For example, 2 with
            // "b." gives "0+ISNULL(b.S1,0)+ISNULL(b.S2,0)", in which NULL sizes count as zero.
            result.Append("0");
            for (int i = 1; i <= sizeCount; i++)
            {
                result.AppendFormat("+ISNULL({0}S{1},0)", sizePre, i);
            }
            return result.ToString();
        }
    }
}
