using System;
using System.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Find
    {
        /// <summary>
        /// 取查找条件的值: finds the first row of a condition table (columns ID/Data) whose ID is id, compared
        /// without regard to case as DataTable.Select compares it, and hands its Data back in value.
        /// </summary>
        /// <returns>true when the row is there; false when it is not, and value is left as it was.</returns>
        public static bool GetValue(DataTable condition, string id, ref string value)
        {
            foreach (DataRow dr in condition.Rows)
            {
                if (string.Equals(dr["ID"].ToString(), id, StringComparison.OrdinalIgnoreCase))
                {
                    value = dr["Data"].ToString();
                    return true;
                }
            }
            return false;
        }
    }
}
