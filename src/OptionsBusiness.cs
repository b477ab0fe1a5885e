/*
 * Reads Options rows, leaving out every option whose name starts with an underscore. When the
 * table has an UpdateTimeStamp column, only rows stamped after the given value are returned,
 * oldest first. The first result table is renamed Options.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class OptionsBusiness
    {
        /// <summary>
        /// Get Options by timestamp
        /// </summary>
        /// <param name="timestamp">Minimal timestamp</param>
        public DataSet GetOptionsDataSetByTimestamp(Int64 timestamp)
        {
            bool hasColumn = new GenericBusiness().IsExistColumn("Options", "UpdateTimeStamp");

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * FROM Options");
            // A row with a NULL Name also fails this test and is left out, since the comparison
            // yields unknown.
            sql.AppendLine("WHERE LEFT(Name,1)<>'_'");
            if (hasColumn)
            {
                sql.AppendFormat("AND UpdateTimeStamp>{0} \n" , timestamp);
                sql.AppendLine("ORDER BY UpdateTimeStamp");
            }
            
            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdOptions = default(DataAccess.CommandStruct);

            cmdOptions.CommandText = sql.ToString();
            cmdOptions.CommandType = CommandType.Text;

            DataSet ds = obj.ExecuteQueryDataSet(cmdOptions);
            if (ds == null) return null;
            ds.Tables[0].TableName = "Options";
            return ds;
        }
    }
}
