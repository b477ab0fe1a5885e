/*
 * Converts loosely typed values, such as database cells, to .NET types, substituting a default for
 * null or DBNull, and turns a string into a lowercase hex MD5 digest. The methods are independent
 * of one another.
 */
using System;
using System.Text;

using System.Security.Cryptography;

namespace LorsaTix
{
    public class Common
    {
        public static DateTime ToDateTime(object obj)
        {
            DateTime result = DateTime.MinValue;

            // Null or DBNull returns MinValue. Unparsable text also ends as MinValue, because
            // TryParse sets its out value to the default when it fails.
            if (obj == null || obj == System.DBNull.Value)
                return result;
            DateTime.TryParse(obj.ToString(), out result);
            return result;
        }

        public static bool ToBool(object obj)
        {
            if (obj == null || obj == System.DBNull.Value)
                return false;

            // "1", after trimming, counts as true. Other text goes to bool.TryParse, so "true" or
            // "false" in any letter case parses, and anything else, including "0", yields false.
            string result = obj.ToString().Trim();
            if (result == "1")
                return true;

            bool value = false;

            bool.TryParse(obj.ToString(), out value);

            return value;
        }

        public static string ToString(object obj)
        {
            if (obj == null || obj.Equals(System.DBNull.Value))
            {
                return "";
            }
            else
            {
                return Convert.ToString(obj);
            }
        }

        public static int ToInt(object obj)
        {
            if (obj == null || obj.Equals(System.DBNull.Value) || obj.ToString().Trim().Length == 0)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        public static double ToDouble(object obj)
        {
            if (obj == null || obj.Equals(System.DBNull.Value) || obj.ToString().Trim().Length == 0)
            {
                return 0.0D;
            }
            else
            {
                return Convert.ToDouble(obj);
            }
        }

        public static decimal ToDecimal(object obj)
        {
            if (obj == null || obj.Equals(System.DBNull.Value) || obj.ToString().Trim().Length == 0)
            {
                return 0.0m;
            }
            else
            {
                return Convert.ToDecimal(obj);
            }
        }

        public static string Encrypt(string strPwd)
        {
            MD5 md5 = new MD5CryptoServiceProvider();

            // Encoding.Default is the machine's default encoding, so the same string can produce
            // different bytes, and therefore a different hash, on differently configured machines.
            byte[] data = System.Text.Encoding.Default.GetBytes(strPwd);
            byte[] result = md5.ComputeHash(data);

            md5.Clear();

            System.String encrypted = "";

            for (int i = 0; i <= result.Length - 1; i++)
            {
                // Each byte becomes two lowercase hex digits; for example, 10 gives "a", which is
                // padded to "0a". The 16-byte MD5 hash therefore yields 32 characters.
                encrypted += result[i].ToString("x").PadLeft(2, '0');
            }
            return encrypted;
        }
    }
}
