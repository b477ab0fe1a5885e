/*
 * Reads, saves and deletes customer ledger data, mostly by building a new DataAccess per call and
 * running a stored procedure or parameterized SQL that returns DataSets. The two print methods
 * share one post-processing path. They name the first result table "Main" and move rows of type
 * '回款' from the second table into a cloned "PaymentDetail" table. They then run a two-statement
 * query for deposit income and deposit carry-forward and attach its tables with AddDataTable.
 * SaveCustomerAccount keeps one connection open while it creates a "##" temp table of customer
 * IDs, fills it and passes its name to pn_SaveCustomerAccount. The two static methods use the
 * Enterprise Library Database to list bills that are not yet posted or booked, up to a date, for a
 * chosen set of customers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using Torvoza.Core;

namespace LorsaTix
{
    /// <summary>
    /// 客户账Business
    /// </summary>
    public class CustomerAccountBusiness
    {
        /// <summary>
        /// 取得客户账数据（打印功能）
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>客户账数据</returns>
        public DataSet GetCustomerAccountForPrint(string customerId, string startDate, string endDate)
        {
            // This empty DataSet is discarded when ExecuteQueryDataSet returns the procedure's
            // result below.
            DataSet ds = new DataSet();

            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[3];

            // Parameters bind by name, so each name must match a parameter of
            // pn_GetCustomerAccountForPrint; the start date is passed as given, before any
            // defaulting.
            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            para[1] = da.AddParameter("@BeginDate", DataAccess.DataType.SqlString);
            para[1].Value = startDate;
            para[2] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            para[2].Value = endDate;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetCustomerAccountForPrint";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = para;
            ds = da.ExecuteQueryDataSet(cs);
            // Tables[1] is used next, so the procedure must return at least two result sets.
            ds.Tables[0].TableName = "Main";

            #region 取额外信息（订金收入，订金结转）

            // Clone copies columns but no rows, so PaymentDetail starts empty with
            // ReceivableDetail's schema. Being appended, it is Tables[2] only when the procedure
            // returned exactly two result sets, which the loop below depends on.
            DataTable tblPaymentDetail = ds.Tables[1].Clone();
            tblPaymentDetail.TableName = "PaymentDetail";
            ds.Tables.Add(tblPaymentDetail);

            ds.Tables[1].TableName = "ReceivableDetail";

            //1.进回款，调整数据
            DataRow[] drs = ds.Tables[1].Select("Type='回款'");
            // Select returns an array snapshot, so removing rows inside the loop does not disturb
            // it. Example: five ReceivableDetail rows, two of type '回款', leave three there and two
            // in PaymentDetail.
            foreach (DataRow dr in drs)
            {
                // A DataRow belongs to one table, so its values are copied into a new row rather
                // than moving the row itself.
                ds.Tables[2].Rows.Add(dr.ItemArray);
                ds.Tables[1].Rows.Remove(dr);
            }
            // Marks the copied rows as Unchanged, so the returned DataSet carries no pending
            // changes.
            ds.AcceptChanges();

            // A null, empty or blank start date becomes 1900-01-01, so the >= @BeginDate filter
            // admits all earlier deposits. Only this second query sees the default.
            if (string.IsNullOrWhiteSpace(startDate)) startDate = "1900-01-01";
            // One batch with two SELECTs yields two result tables. The constant Type column labels
            // each row for the report; deposit income adds Bank, Accounts and AccountsName, while
            // carry-forward adds Payment_No.
            string sqlExtra = @"SELECT '订金收入' Type,SubscriptionID BillID,Manual_ID,Customer_ID,Subscription_Date BillDate,Amount,Remark,Bank,Accounts,AccountsName FROM SubScription A   
                                                              WHERE Posted = 1 AND SubScription_Date>=@BeginDate AND SubScription_Date <= @EndDate AND A.Customer_ID = @Customer_ID
                           SELECT '订金结转' Type,SubscriptionCfID BillID,Manual_ID,Customer_ID,SubscriptionCf_Date BillDate,Amount,Remark,Payment_No FROM SubScriptionCf A     
                                                              WHERE Posted = 1 AND SubScriptionCf_Date>=@BeginDate AND SubScriptionCf_Date <=@EndDate AND A.Customer_ID = @Customer_ID";
            IDataParameter[] paraExtra = new IDataParameter[3];
            paraExtra[0] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            // A null end date or customer ID is sent as an empty string, unlike the procedure call
            // above, which passes them unchanged.
            paraExtra[0].Value = endDate ?? string.Empty;
            paraExtra[1] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            paraExtra[1].Value = customerId ?? string.Empty;
            paraExtra[2] = da.AddParameter("@BeginDate", DataAccess.DataType.SqlString);
            paraExtra[2].Value = startDate;

            DataAccess.CommandStruct csExtra = new DataAccess.CommandStruct();
            csExtra.CommandText = sqlExtra;
            csExtra.CommandType = CommandType.Text;
            csExtra.Parameters = paraExtra;
            DataSet dsExtra = da.ExecuteQueryDataSet(csExtra);
            // Naming the tables lets AddDataTable take them by name; dsExtra must hold two tables
            // in SELECT order.
            dsExtra.Tables[0].TableName = "SubScriptionDetail";
            dsExtra.Tables[1].TableName = "SubScriptionCfDetail";
            //2.订金收入
            AddDataTable(ds, dsExtra.Tables["SubScriptionDetail"]);
            //3.订金结转
            AddDataTable(ds, dsExtra.Tables["SubScriptionCfDetail"]);

            #endregion

            // On return the DataSet holds Main, ReceivableDetail and PaymentDetail, then
            // SubScriptionDetail and SubScriptionCfDetail.
            return ds;
        }

        /// <summary>
        /// 取得客户账数据（打印功能），含商品明细
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>客户账数据</returns>
        public DataSet GetCustomerAccountForPrintWithGoods(string customerId, string startDate, string endDate)
        {
            DataSet ds = new DataSet();

            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[3];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            para[1] = da.AddParameter("@BeginDate", DataAccess.DataType.SqlString);
            para[1].Value = startDate;
            para[2] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            para[2].Value = endDate;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // This method differs from GetCustomerAccountForPrint only in this procedure name.
            // Every later step repeats it, so a change to the split or the deposit query belongs
            // in both.
            cs.CommandText = "pn_GetCustomerAccountForPrintWithGoods";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = para;
            ds = da.ExecuteQueryDataSet(cs);
            ds.Tables[0].TableName = "Main";

            #region 取额外信息（订金收入，订金结转）

            // As in the print method, PaymentDetail is Tables[2] only when the procedure returns
            // exactly two result sets.
            DataTable tblPaymentDetail = ds.Tables[1].Clone();
            tblPaymentDetail.TableName = "PaymentDetail";
            ds.Tables.Add(tblPaymentDetail);

            ds.Tables[1].TableName = "ReceivableDetail";

            //1.进回款，调整数据
            DataRow[] drs = ds.Tables[1].Select("Type='回款'");
            foreach (DataRow dr in drs)
            {
                ds.Tables[2].Rows.Add(dr.ItemArray);
                ds.Tables[1].Rows.Remove(dr);
            }
            ds.AcceptChanges();

            // Same defaulting as the print method; the procedure above received the caller's
            // original start date.
            if (string.IsNullOrWhiteSpace(startDate)) startDate = "1900-01-01";
            string sqlExtra = @"SELECT '订金收入' Type,SubscriptionID BillID,Manual_ID,Customer_ID,Subscription_Date BillDate,Amount,Remark,Bank,Accounts,AccountsName FROM SubScription A   
                                                              WHERE Posted = 1 AND SubScription_Date>=@BeginDate AND SubScription_Date <= @EndDate AND A.Customer_ID = @Customer_ID
                           SELECT '订金结转' Type,SubscriptionCfID BillID,Manual_ID,Customer_ID,SubscriptionCf_Date BillDate,Amount,Remark,Payment_No FROM SubScriptionCf A     
                                                              WHERE Posted = 1 AND SubScriptionCf_Date>=@BeginDate AND SubScriptionCf_Date <=@EndDate AND A.Customer_ID = @Customer_ID";
            IDataParameter[] paraExtra = new IDataParameter[3];
            paraExtra[0] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            paraExtra[0].Value = endDate ?? string.Empty;
            paraExtra[1] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            paraExtra[1].Value = customerId ?? string.Empty;
            paraExtra[2] = da.AddParameter("@BeginDate", DataAccess.DataType.SqlString);
            paraExtra[2].Value = startDate;

            DataAccess.CommandStruct csExtra = new DataAccess.CommandStruct();
            csExtra.CommandText = sqlExtra;
            csExtra.CommandType = CommandType.Text;
            csExtra.Parameters = paraExtra;
            DataSet dsExtra = da.ExecuteQueryDataSet(csExtra);
            dsExtra.Tables[0].TableName = "SubScriptionDetail";
            dsExtra.Tables[1].TableName = "SubScriptionCfDetail";
            //2.订金收入
            AddDataTable(ds, dsExtra.Tables["SubScriptionDetail"]);
            //3.订金结转
            AddDataTable(ds, dsExtra.Tables["SubScriptionCfDetail"]);

            #endregion

            return ds;
        }

        /// <summary>
        /// 添加DataTable
        /// </summary>
        /// <param name="target">目标DataSet</param>
        /// <param name="source">源DataTable</param>
        private void AddDataTable(DataSet target, DataTable source)
        {
            // A DataTable can belong to only one DataSet, and adding it while still owned
            // elsewhere throws, so it is detached first. target must not already hold a table with
            // the same name.
            if (source.DataSet != null)
            {
                //移除
                source.DataSet.Tables.Remove(source);
            }

            //添加
            target.Tables.Add(source);
        }

        /// <summary>
        /// 获取客户账的保存日期
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public string[] GetCustomerHReceivableDate(string customerId)
        {
            // Lists every distinct SaveDate stored in HReceivable for one customer.
            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[1];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // With no ORDER BY, the order of the returned dates is not fixed.
            cs.CommandText = "SELECT DISTINCT SAVEDATE FROM HReceivable WHERE Customer_Id=@Customer_ID";
            cs.CommandType = CommandType.Text;
            cs.Parameters = para;
            
            DataTable dt = da.ExecuteQueryDataTable(cs);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                string[] results = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                    results[i] = dt.Rows[i][0].ToString();

                return results;
            }

            // When there are no rows, null is returned rather than an empty array.
            return null;
        }

        /// <summary>
        /// 获取最大保存日期
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <returns>最大保存日期</returns>
        public static DateTime GetMaxCustomerHReceivableDate(string customerId)
        {
            DateTime dt;
            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[1];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // MAX over no matching rows still returns one row holding NULL.
            cs.CommandText = "SELECT MAX(SAVEDATE) FROM HReceivable WHERE Customer_Id = @Customer_ID";
            cs.CommandType = CommandType.Text;
            cs.Parameters = para;
            object ret = da.ExecuteScalar(cs);
            // A null or DBNull result maps to DateTime.MinValue, which callers can test to mean no
            // saved ledger.
            if (ret == null || ret == DBNull.Value)
            {
                dt = DateTime.MinValue;
            }
            else
            {
                dt = Convert.ToDateTime(ret);
            }
            return dt;
        }

        /// <summary>
        /// 取得客户账数据
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="isAutoGetSaveDate">是否自动取得保存日期</param>
        /// <returns>客户账数据</returns>
        public DataSet GetCustomerAccount(string customerId, string startDate, string endDate, bool isAutoGetSaveDate)
        {
            DataAccess da = new DataAccess();

            // Only an exact empty string is defaulted. A null or blank start date reaches the
            // procedure unchanged, unlike the print methods.
            if (startDate == "")
            {
                startDate = "1900-01-01";
            }

            IDataParameter[] para = new IDataParameter[4];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            para[1] = da.AddParameter("@StartDate", DataAccess.DataType.SqlString);
            para[1].Value = startDate;
            para[2] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            para[2].Value = endDate;
            para[3] = da.AddParameter("@AutoGetSaveDate", DataAccess.DataType.SqlBit);
            // Sent as a bit; how the procedure uses it is not shown here.
            para[3].Value = isAutoGetSaveDate;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetCustomerAccount";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = para;

            // All result sets are returned with default table names.
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 取得客户账发生额数据
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>客户账数据</returns>
        public DataSet GetCustomerAccountDetail(string customerId, string startDate, string endDate)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[3];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            // This procedure takes @StartDate, not @BeginDate, and receives no default start date.
            para[1] = da.AddParameter("@StartDate", DataAccess.DataType.SqlString);
            para[1].Value = startDate;
            para[2] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            para[2].Value = endDate;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetCustomerHappenAmount";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = para;

            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 取得客户账发生额数据
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>客户账数据</returns>
        public DataSet GetCustomerAccountDetailWithGoods(string customerId, string startDate, string endDate)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[3];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            para[1] = da.AddParameter("@StartDate", DataAccess.DataType.SqlString);
            para[1].Value = startDate;
            para[2] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            para[2].Value = endDate;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // Same parameters as GetCustomerAccountDetail, sent to the goods-level procedure.
            cs.CommandText = "pn_GetCustomerHappenAmountWithGoods";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = para;

            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 保存客户账数据
        /// </summary>
        /// <param name="customer">客户数据</param>
        /// <param name="endDate">计算客户账日期</param>
        /// <remarks>当存储过程执行次数过多时出错，将长存储过程改为分段方法，内存也有增加</remarks>
        public void SaveCustomerAccount(DataSet customer, string endDate)
        {
            DataAccess da = new DataAccess();

            try
            {
                // Manual mode keeps one open connection across the calls below, so the temp table,
                // the adapter and the procedure all work in the same session.
                da.ManualConnection = true;     // 设置手动提交模式
                da.Open();

                //当存储过程执行次数过多时出错，将长存储过程改为分段方法，内存也有增加
                //创建临时表
                string tableName = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
                // SELECT TOP 0 … INTO copies only the Customer_Id column definition, creating an
                // empty table. The GUID without hyphens gives each call its own table name.
                da.ExecuteNonQuery(string.Format("SELECT TOP 0 Customer_Id INTO [{0}] FROM Customer", tableName));
                //创建临时表对应的数据适配器
                IDataAdapter ida = da.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tableName), da.Connection);
                System.Data.SqlClient.SqlCommandBuilder cb = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)ida);
                //将传入的参数数据保存到临时表
                DataSet ds = new DataSet();
                // Fill loads the empty table so ds.Tables[0] has the right schema to add rows to.
                ida.Fill(ds);
                // Only column 0 of each input row is copied, so it must hold the customer ID;
                // duplicate IDs are inserted as duplicates.
                foreach (DataRow row in customer.Tables[0].Rows)
                    ds.Tables[0].Rows.Add(new object[] { row[0] });
                // Update issues one INSERT for each added row.
                ida.Update(ds);

                IDataParameter[] para = new IDataParameter[2];

                para[0] = da.AddParameter("@CustomerTable", DataAccess.DataType.SqlString);
                // The procedure receives the table's name as a string, not the customer data.
                para[0].Value = tableName;  // 传递表名

                para[1] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
                para[1].Value = endDate;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_SaveCustomerAccount";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = para;
                da.ExecuteNonQuery(cs);
            }
            catch (Exception ex)
            {
                // The exception goes back to the caller, and the finally block still runs.
                throw ex;
            }
            finally
            {
                // Restores per-call connection mode and closes the connection whether the save
                // succeeded or failed.
                da.ManualConnection = false;
                da.Close();
            }
        }

        
        

        /// <summary>
        /// 删除客户账
        /// </summary>
        /// <param name="customerId">客户ID</param>
        /// <param name="endDate">保存日期</param>
        public void DeleteCustomerAccount(string customerId, string endDate)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[2];

            para[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.SqlString);
            para[0].Value = customerId;
            para[1] = da.AddParameter("@EndDate", DataAccess.DataType.SqlString);
            para[1].Value = endDate;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // Deletes the saved ledger rows of one customer for one SaveDate. endDate must be a
            // string SQL Server can compare with SaveDate, and no match deletes nothing without
            // error.
            cs.CommandText = "DELETE FROM HReceivable WHERE Customer_Id=@Customer_ID AND SaveDate=@EndDate";
            cs.CommandType = CommandType.Text;
            cs.Parameters = para;

            da.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// 获取未过账的相关单据(增加了查询客户范围)
        /// </summary>
        /// <param name="dsCustomer">客户数据集</param>
        /// <param name="date">计算日期</param>
        /// <returns></returns>
        public static DataSet GetUnPostedBillByCustomerAccount(DataSet dsCustomer, DateTime date)
        {
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // With no customer DataSet, the EXISTS filter checks the whole Customer table, so
                // every customer is included.
                string tableName = "Customer";

                if (dsCustomer != null)
                {
                    DataTable dt = dsCustomer.Tables[0];
                    // Otherwise the first table is copied through conn and its generated name is
                    // used. It must have a Customer_ID column for the EXISTS test.
                    tableName = DatabaseService.DataTableToSqlTmpTable(db, conn, dt);
                }

                StringBuilder sbSql = new StringBuilder();
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT a.*,ct.Abbrev CustomerAbbrev ");
                sbSql.AppendLine("     FROM vnUnPostedBillByCustomerAccount a");
                sbSql.AppendLine("         INNER JOIN Customer ct ON a.Customer_ID = ct.Customer_ID");
                // Compares calendar days only. A bill later the same day as @Date gives 0 and is
                // kept, while one dated the next day gives 1 and is excluded.
                sbSql.AppendLine("     WHERE DATEDIFF(DAY, @Date, BillDate) <= 0");
                // ISNULL treats a missing Posted flag as unposted.
                sbSql.AppendLine("         AND ISNULL(Posted, 0) = 0");
                // Table names cannot be SQL parameters, so the name is formatted into the text
                // inside brackets.
                sbSql.AppendFormat("         AND EXISTS(SELECT 0 FROM [{0}] WHERE Customer_ID=a.Customer_ID)", tableName);

                DbCommand cmd = db.GetSqlStringCommand(sbSql.ToString());

                db.AddInParameter(cmd, "Date", DbType.Date, date);
                // The using block keeps conn open until the result is returned, so the table
                // created on it is still there when the query runs.
                cmd.Connection = conn;

                DataSet ds = db.ExecuteDataSet(cmd);

                // Callers look the result table up by this name.
                ds.Tables[0].TableName = "vUnPostedBillByCustomerAccount";

                return ds;
            }
        }


        /// <summary>
        /// 取得未记账的相关单据
        /// </summary>
        /// <param name="dsCustomer">客户数据集</param>
        /// <param name="date">计算日期</param>
        /// <returns></returns>
        public static DataSet GetUnJiZhangBillByCustomerAccount(DataSet dsCustomer, DateTime date)
        {
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // Same customer filter as GetUnPostedBillByCustomerAccount: the whole Customer
                // table unless a customer DataSet is given.
                string tableName = "Customer";

                if (dsCustomer != null)
                {
                    DataTable dt = dsCustomer.Tables[0];
                    tableName = DatabaseService.DataTableToSqlTmpTable(db, conn, dt);
                }

                StringBuilder sbSql = new StringBuilder();
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT a.*,ct.Abbrev CustomerAbbrev ");
                sbSql.AppendLine("     FROM vUnJiZhangBillByCustomerAccount a");
                sbSql.AppendLine("         INNER JOIN Customer ct ON a.Customer_ID = ct.Customer_ID");
                sbSql.AppendLine("     WHERE DATEDIFF(DAY, @Date, BillDate) <= 0");
                // Here the JiZhang flag is tested instead of Posted, with a missing value counted
                // as 0.
                sbSql.AppendLine("         AND ISNULL(JiZhang, 0) = 0");
                sbSql.AppendFormat("         AND EXISTS(SELECT 0 FROM [{0}] WHERE Customer_ID=a.Customer_ID)", tableName);

                DbCommand cmd = db.GetSqlStringCommand(sbSql.ToString());

                db.AddInParameter(cmd, "Date", DbType.Date, date);
                cmd.Connection = conn;

                DataSet ds = db.ExecuteDataSet(cmd);

                // Callers look the result table up by this name.
                ds.Tables[0].TableName = "vUnJiZhangBillByCustomerAccount";

                return ds;
            }
        }
    }
}
