using System;

namespace Torvoza.Core
{
    /// <summary>
    /// 类型转换: null and DBNull safe, with the rules of LorsaTix.Common (null, DBNull and blank give the empty
    /// value; other text is converted and throws when it is not a number).
    /// </summary>
    public static class ConvertService
    {
        public static string ConvertToString(object value)
        {
            return LorsaTix.Common.ToString(value);
        }

        public static int ConvertToInt(object value)
        {
            return LorsaTix.Common.ToInt(value);
        }

        public static long ConvertToInt64(object value)
        {
            return value == null || value is DBNull || value.ToString().Trim().Length == 0 ? 0L : Convert.ToInt64(value);
        }

        public static decimal ConvertToDecimal(object value)
        {
            return LorsaTix.Common.ToDecimal(value);
        }

        public static DateTime ConvertToDateTime(object value)
        {
            return LorsaTix.Common.ToDateTime(value);
        }

        public static bool ConvertToBool(object value)
        {
            return LorsaTix.Common.ToBool(value);
        }
    }
}
