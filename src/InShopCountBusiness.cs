/*
 * Counts customer store visits, storing each visit as one InShopCount row, so a day's visit count
 * is the number of rows for that customer on that day. SaveInShopCount builds one batch of DELETE
 * and INSERT statements, runs it as a single command, then re-reads the total through
 * GetInShopCount. DateTime.MinValue stands for the server's current day throughout. The
 * three-argument GetInShopCount reports per-day totals over a date range.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class InShopCountBusiness
    {
        /// <summary>
        /// 保存客户来店数，如果isSummary为真，则将客户当天的来店数设置为Count数，否则在原有基础上累加Count
        /// </summary>
        public int SaveInShopCount(String customerId, int count, Boolean isSummary)
        {
            // DateTime.MinValue selects the current-day path of the full overload.
            return SaveInShopCount(customerId, count, isSummary, DateTime.MinValue);
        }

        /// <summary>
        /// 保存指定日期的客户来店数，如果isSummary为真，则将客户当天的来店数设置为Count数，否则在原有基础上累加Count。
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="count"></param>
        /// <param name="isSummary"></param>
        /// <param name="datetime">指定的日期,为空时则为当日</param>
        public int SaveInShopCount(String customerId, int count, Boolean isSummary, DateTime datetime)
        {
            // Summary mode replaces the day's rows with count rows; otherwise count rows are added.
            StringBuilder sql = new StringBuilder();

            if (datetime == DateTime.MinValue)
            {
                if (isSummary)
                {
                    // Summary mode first removes every row of the day for this customer. With
                    // count 3 the day ends with exactly 3 rows; with count 0 the batch is only the
                    // DELETE, which resets the day to 0.
                    sql.AppendLine("DELETE FROM InShopCount WHERE Customer_Id=@Customer_ID AND DATEDIFF(DAY,GETDATE(),InShopCountDate)=0");
                    for (int i = 1; i <= count; i++)
                    {
                        sql.AppendLine("INSERT INTO InShopCount (Customer_ID,InShopCountDate) VALUES(@Customer_ID,GETDATE())");
                    }
                }
                else
                {
                    // Incremental mode only appends: 5 existing rows plus count 2 gives 7. One
                    // INSERT statement is emitted per visit, so the batch grows with count.
                    for (int i = 1; i <= count; i++)
                    {
                        sql.AppendLine("INSERT INTO InShopCount (Customer_ID,InShopCountDate) VALUES(@Customer_ID,GETDATE())");
                    }
                }
            }
            else
            {
                if (isSummary)
                {
                    // Matching by DATEDIFF on DAY removes all rows of that calendar day, whatever
                    // their time.
                    sql.AppendLine("DELETE FROM InShopCount WHERE Customer_Id=@Customer_ID AND DATEDIFF(DAY,@Date,InShopCountDate)=0");
                    for (int i = 1; i <= count; i++)
                    {
                        // Rows for a given date store the supplied value as is, including any time
                        // part, while the current-day path stores GETDATE() with the time of
                        // saving.
                        sql.AppendLine("INSERT INTO InShopCount (Customer_ID,InShopCountDate) VALUES(@Customer_ID,@Date)");
                    }
                }
                else
                {
                    for (int i = 1; i <= count; i++)
                    {
                        sql.AppendLine("INSERT INTO InShopCount (Customer_ID,InShopCountDate) VALUES(@Customer_ID,@Date)");
                    }
                }
            }

            DataAccess da = new DataAccess();
            IDataParameter[] param = new IDataParameter[2];
            param[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            param[0].Value = customerId;
            param[1] = da.AddParameter("@Date", DataAccess.DataType.geDateTime);
            if (datetime == DateTime.MinValue)
                param[1].Value = DateTime.Today;
            else
                param[1].Value = datetime;

            DataAccess.CommandStruct cmdSql;
            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters=param;

            // Adding a count of 0 or less leaves no SQL to run.
            if (sql.Length > 0) da.ExecuteNonQuery(cmdSql);

            // The returned total is read back from the table rather than computed, so it includes
            // rows written by other callers for the same day.
            return GetInShopCount(customerId, datetime);
        }

        /// <summary>
        /// 获取客户当天的来店次数
        /// </summary>
        public int GetInShopCount(String customerId)
        {
            StringBuilder sql = new StringBuilder();
            // Same query as the current-day path of the two-argument overload.
            sql.AppendLine("SELECT COUNT(0) FROM InShopCount WHERE Customer_Id=@Customer_ID AND DATEDIFF(DAY,GETDATE(),InShopCountDate)=0");

            DataAccess da = new DataAccess();
            IDataParameter[] param = new IDataParameter[1];
            param[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            param[0].Value = customerId;

            DataAccess.CommandStruct cmdSql;
            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = param;

            object result = da.ExecuteScalar(cmdSql);
            if (result == DBNull.Value || result == null)
                return 0;

            return (int)result;
        }

        /// <summary>
        /// 获取客户指定日期的来店次数
        /// </summary>
        /// <param name="datetime">指定的日期，为空时表示统计当天</param>
        public int GetInShopCount(String customerId, DateTime datetime)
        {
            StringBuilder sql = new StringBuilder();

            if (datetime == DateTime.MinValue)
            {
                sql.AppendLine("SELECT COUNT(0) FROM InShopCount WHERE Customer_Id=@Customer_ID AND DATEDIFF(DAY,GETDATE(),InShopCountDate)=0");
            }
            else
            {
                sql.AppendLine("SELECT COUNT(0) FROM InShopCount WHERE Customer_Id=@Customer_ID AND DATEDIFF(DAY,@Date,InShopCountDate)=0");
            }

            DataAccess da = new DataAccess();
            IDataParameter[] param = new IDataParameter[2];
            param[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            param[0].Value = customerId;
            param[1] = da.AddParameter("@Date",DataAccess.DataType.geDateTime);
            // @Date is sent as DBNull when unused; the query text then uses GETDATE() instead.
            if (datetime == DateTime.MinValue)
                param[1].Value = DBNull.Value;
            else
                param[1].Value = datetime;

            DataAccess.CommandStruct cmdSql;
            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = param;

            object result = da.ExecuteScalar(cmdSql);
            if (result == DBNull.Value || result == null)
                return 0;

            return (int)result;
        }

        /// <summary>
        /// 取得来店统计信息，精确到客户、天。
        /// </summary>
        /// <param name="customer_ID">客户编号</param>
        /// <param name="dateTimeBegin">查询开始日期</param>
        /// <param name="dateTimeEnd">查询结束日期</param>
        /// <returns>客户，日期，来店统计</returns>
        public DataTable GetInShopCount(string customer_ID, DateTime dateTimeBegin, DateTime dateTimeEnd)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT  a.Customer_id, ct.Abbrev, ct.Customer_Na, ct.[Group]");
            // Style 120 cut to ten characters gives yyyy-mm-dd, so grouping and ordering on this
            // text produce one row per customer per calendar day, sorted chronologically.
            sql.AppendLine("     , CONVERT(VARCHAR(10), InShopCountDate, 120) AS Date");
            sql.AppendLine("     , COUNT(1) AS InShopCount");
            sql.AppendLine("FROM    InShopCount a");
            // The inner join drops visits whose customer has no Customer row; days with no visits
            // produce no row.
            sql.AppendLine("        INNER JOIN Customer ct ON ct.Customer_id = a.Customer_id");
            sql.AppendLine("WHERE   a.Customer_id = @Customer_ID");
            // BETWEEN compares full datetimes and is inclusive at both ends, so an end value at
            // midnight takes in only rows stamped at exactly that instant on the last day, not the
            // rest of that day.
            sql.AppendLine("        AND a.InShopCountDate BETWEEN @DateTimeBegin AND @DateTimeEnd");
            sql.AppendLine("GROUP BY a.Customer_id, ct.Abbrev, ct.Customer_Na, ct.[Group], CONVERT(VARCHAR(10), InShopCountDate, 120)");
            sql.AppendLine("ORDER BY a.Customer_id, CONVERT(VARCHAR(10), InShopCountDate, 120)");
            

            DataAccess obj = new DataAccess();
            IDataParameter[] parameter = new IDataParameter[3];
            parameter[0] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            parameter[0].Value = customer_ID;
            parameter[1] = obj.AddParameter("@DateTimeBegin", DataAccess.DataType.geDateTime);
            parameter[1].Value = dateTimeBegin;
            parameter[2] = obj.AddParameter("@DateTimeEnd", DataAccess.DataType.geDateTime);
            parameter[2].Value = dateTimeEnd;


            DataAccess.CommandStruct cmdSql;
            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = parameter;

            return obj.ExecuteQueryDataTable(cmdSql);
            
        }

    }
}
