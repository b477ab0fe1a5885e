/*
 * Reads CheckLog rows. When the table has an UpdateTimeStamp column, only rows stamped after the
 * given value are returned, oldest first; otherwise the whole table comes back unfiltered and
 * unordered. The first result table is renamed CheckLog.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class CheckLogBusiness
    {
        /// <summary>
        /// Get CheckLog by timestamp
        /// </summary>
        /// <param name="timestamp">Minimal timestamp</param>
        public DataSet GetCheckLogDataSetByTimestamp(Int64 timestamp)
        {
            bool hasColumn = new GenericBusiness().IsExistColumn("CheckLog", "UpdateTimeStamp");

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * FROM CheckLog");
            if (hasColumn)
            {
                sql.AppendFormat("WHERE UpdateTimeStamp> {0} \n" , timestamp);
                sql.AppendLine("ORDER BY UpdateTimeStamp");
            }
            
            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdCheckLog = default(DataAccess.CommandStruct);

            cmdCheckLog.CommandText = sql.ToString();
            cmdCheckLog.CommandType = CommandType.Text;

            DataSet ds = obj.ExecuteQueryDataSet(cmdCheckLog);
            if (ds == null) return null;
            // Renaming gives callers a fixed table name whatever name the data layer assigned.
            ds.Tables[0].TableName = "CheckLog";
            return ds;
        }
    }
}
