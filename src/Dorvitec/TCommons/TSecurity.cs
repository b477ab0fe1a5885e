using System;
using System.Text;

namespace Dorvitec.TCommons
{
    public static class TSecurity
    {
        /// <summary>
        /// 解码: the ini file stores the SMS password as the Base64 of its UTF-8 bytes.
        /// </summary>
        public static string Decode(string encoded)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded ?? string.Empty));
        }
    }
}
