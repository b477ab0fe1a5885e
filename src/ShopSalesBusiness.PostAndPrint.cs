/*
 * Looks up usable vouchers for a shop, posts or unposts a shop sales bill inside one database
 * transaction, and builds the multi-table DataSets that the shop print reports bind to. Voucher
 * lookups either call a stored procedure or build SQL at run time, with the filters chosen by
 * which tables and columns exist, an option setting and the arguments given. The three-argument
 * single-voucher overload first runs CheckTokenCoilEffect, which throws when the current time is
 * outside the voucher's validity window, and only then reads the list. Posting runs the posting
 * procedure, an optional bill-date update, a label status update and task registration on one
 * shared connection and transaction, and it starts the registered task only after commit. The
 * print methods call procedures that return several result sets, name those tables by position,
 * add computed columns to the first row and link the tables with DataRelations so a report can
 * walk from parent to child rows.
 */
using System;
using System.Linq;
using System.Text;
using Dorvitec.Io;
using Dorvitec.DB;
using System.Data;
using System.Data.SqlClient;
using LorsaTix.Base;
using Torvoza.Core;
using Torvoza.Central;
using Torvoza.Common.Dal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace LorsaTix
{
    public partial class ShopSalesBusiness
    {
        #region 获取有效代用券

        /// <summary>
        /// 获取有效代用券
        /// </summary>
        public TokenCoil GetValidTokenCoil(string customerId, string tokenCoilId)
        {
            DataAccess da = new DataAccess();

            // The parameters are positional: indexes 0 and 1, filled below, must stay in the same
            // order as they are created here.
            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@customerId",DataAccess.DataType.String),
                da.AddParameter("@tokenCoilId",DataAccess.DataType.String)
			};

            parameters[0].Value = customerId;
            parameters[1].Value = tokenCoilId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetValidTokenCoilList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            // Only the first returned row is mapped into the result, and any further rows are
            // ignored.
            DataTable dt = da.ExecuteQueryDataTable(cs);
            // An empty result is treated as an error here, whereas the three-argument overload
            // returns a blank TokenCoil instead.
            if (dt.Rows.Count == 0)
                throw new Exception("此券不存在或者不符合条件！");

            TokenCoil tokenCoil = new TokenCoil();
            DataRow row = dt.Rows[0];
            tokenCoil.Amount = Common.ToDecimal(row["amount"]);
            tokenCoil.CustomerAbbrev = Common.ToString(row["customerAbbrev"]);
            tokenCoil.CustomerId = Common.ToString(row["customerId"]);
            tokenCoil.ManualId = Common.ToString(row["manualId"]);
            tokenCoil.PostedDate = Common.ToDateTime(row["PostedDate"]);
            tokenCoil.Remark = Common.ToString(row["remark"]);
            tokenCoil.TokenCoilId = Common.ToString(row["tokenCoilId"]);
            tokenCoil.PaymentId = Common.ToString(row["PaymentId"]);
            tokenCoil.PaymentName = Common.ToString(row["PaymentName"]);
            // These columns are checked first because only some result shapes of the procedure
            // carry them.
            if (dt.Columns.Contains("vip")) tokenCoil.Vip = Common.ToString(row["vip"]);
            // When the column is absent, the property keeps whatever default a new TokenCoil gives
            // it.
            if (dt.Columns.Contains("TokenCoilType")) tokenCoil.TokenCoilType = Common.ToString(row["TokenCoilType"]);

            
            return tokenCoil;
        }

        /// <summary>
        /// When CheckTokenCoilEffect finds no row for the id, it does not throw, so an unknown
        /// voucher reaches the list lookup; an empty list then yields a new TokenCoil with default
        /// fields, and callers must check a field to tell that nothing was found.
        /// </summary>
        public TokenCoil GetValidTokenCoil(string customerId, string tokenCoilId, string vip)
        {
            CheckTokenCoilEffect(tokenCoilId);
            // Only element 0 is returned, so the order of the list decides which voucher wins when
            // several match.
            TokenCoil[] frameworkArray = GetValidTokenCoilList(customerId, tokenCoilId, vip);
            if (frameworkArray.Length == 0)
                return new TokenCoil();
            else
                return frameworkArray[0];
        }

        /// <summary>
        /// 检查代用券是否生效
        /// 1.当前时间在代用券生效和失效时间内，生效，否则失效
        /// </summary>
        /// <param name="tokenCoilId"></param>
        private void CheckTokenCoilEffect(string tokenCoilId)
        {
            StringBuilder sb = new StringBuilder();

            // This check uses a separate database object and connection, not the DataAccess helper
            // that the other lookups use.
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                //获取代用券生效和失效时间数据
                sb.Clear();
                sb.AppendLine("SELECT A.TakeEffectDt, A.LapseDate ");
                sb.AppendLine("FROM [TokenCoil] A ");
                sb.AppendLine("WHERE TokenCoilID = @TokenCoilID ");
                DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
                cmd.Connection = conn;

                db.AddInParameter(cmd, "TokenCoilID", System.Data.DbType.AnsiString, tokenCoilId);

                // The query selects the two window columns for this single voucher id.
                DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
                // The window is checked only when exactly one row matches; zero rows or duplicate
                // ids pass through without an exception.
                if (dt.Rows.Count == 1)
                {
                    DateTime validBeginTime = ConvertService.ConvertToDateTime(dt.Rows[0]["TakeEffectDt"]);
                    DateTime validEndTime = ConvertService.ConvertToDateTime(dt.Rows[0]["LapseDate"]);
                    
                    //当前时间在代用券生效和失效日期内，代用券生效，否则不生效
                    int beginResult = DateTime.Compare(DateTime.Now, validBeginTime);
                    // Compare is negative when now is earlier than the start, so a voucher whose
                    // start time is still an hour away throws "not yet effective".
                    if (beginResult < 0)
                    {
                        throw new Exception("代用券未生效!");
                    }
                    // The end is inclusive: a result of 0 passes. Times are compared down to the
                    // tick, so a lapse value stored at midnight ends validity at the very start of
                    // that day.
                    int endResult = DateTime.Compare(DateTime.Now, validEndTime);
                    if (endResult > 0)
                    {
                        throw new Exception("代用券超过有效期!");
                    }
                }
            }
        }

        /// <summary>
        /// A count of 1 becomes TOP 1, so at most one row comes back, and because of the ORDER BY
        /// it is the row with the highest vip value.
        /// </summary>
        public DataTable GetValidTokenCoilTable(string customerId, string tokenCoilId, string vip)
        {
            return GetValidTokenCoilListTable(customerId, tokenCoilId, vip, 1);
        }

        /// <summary>
        /// 获取有效代用券列表
        /// </summary>
        public DataTable GetValidTokenCoilListTable(string customerId, string tokenCoilId, string vip)
        {
            // A count of 0 adds no TOP clause, so every matching voucher is returned.
            return GetValidTokenCoilListTable(customerId, tokenCoilId, vip, 0);
        }

        /// <summary>
        /// Builds the SQL text step by step: base filters, then a per-shop restriction chosen by
        /// the schema, then optional id and member filters. All three parameters are always
        /// attached, even when their clauses are left out.
        /// </summary>
        public DataTable GetValidTokenCoilListTable(string customerId, string tokenCoilId, string vip, int count)
        {
            // The option is read on every call, so a change to it takes effect on the next lookup.
            bool mustScanCardForVipTokenCoil = Common.ToBool((new GenericBusiness()).GetOptions("MustScanCardForVipTokenCoil"));

            DataAccess da = new DataAccess();

            StringBuilder sbSql = new StringBuilder();
            // For example, count 3 gives " TOP 3" and a first line of "SELECT   TOP 3"; a count of
            // 0 or less gives no limit.
            string topfilter = (count > 0) ? " TOP "+count.ToString() : string.Empty;
            sbSql.AppendLine("SELECT  " + topfilter);
            sbSql.AppendLine("     a.TokenCoilID,a.Amount,a.Remarks,a.Manual_ID,a.PostedDate,");
            sbSql.AppendLine("     a.SendCardCust,ct.Abbrev,a.PaymentID,rp.PaymentName,vie.vip,a.TokenCoilType");
            sbSql.AppendLine("     FROM TokenCoil a");
            sbSql.AppendLine("     LEFT JOIN VipIntegralExchange vie ON a.TokenCoilID = vie.TokenCoilID");
            sbSql.AppendLine("     LEFT JOIN Customer ct ON a.SendCardCust = ct.Customer_ID");
            sbSql.AppendLine("     LEFT JOIN RetailPayment rp ON a.PaymentID = rp.PaymentID");
            // A voucher qualifies only when it is posted, not deposed and not yet tied to a bill
            // (empty checkId); ISNULL treats NULL flags as 0 and a NULL checkId as empty.
            sbSql.AppendLine("     WHERE ISNULL(a.Posted,0) = 1 AND ISNULL(a.Depose,0) = 0 AND ISNULL(a.checkId, '') = ''");
            // This window check runs on the database server's clock, while CheckTokenCoilEffect
            // compares against the application machine's clock; BETWEEN includes both ends.
            sbSql.AppendLine("         AND GETDATE() BETWEEN a.TakeEffectDt AND a.LapseDate");
            // When the TokenCoilCust table exists, a voucher can be used by this shop if it lists
            // this shop, or if it has no shop list at all.
            if (GenericBusiness.ExistsTable("TokenCoilCust"))
            {
                sbSql.AppendLine("         AND ( EXISTS (SELECT 1 FROM TokenCoilCust WHERE TokenCoilID = a.TokenCoilID AND Customer_ID = @CustomerID)");
                sbSql.AppendLine("              OR NOT EXISTS (SELECT 1 FROM TokenCoilCust WHERE TokenCoilID = a.TokenCoilID) )");

                #region 使用店铺范围和代用券使用店铺
                // The second restriction works on usage groups and is added only when both tables
                // carry TokenCoilUseID; the same rule applies: the group lists this shop, or the
                // group has no shop list.
                if (GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") &&
                    GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID"))
                {
                    sbSql.AppendLine("AND (EXISTS(SELECT 1 FROM TokenCoilCust WHERE TokenCoilUseID=A.TokenCoilUseID AND Customer_ID=@CustomerID)");
                    sbSql.AppendLine(" OR NOT EXISTS(SELECT 1 FROM TokenCoilCust WHERE TokenCoilUseID=A.TokenCoilUseID) )");
                }
                #endregion
            }
            else
            {
                // Without TokenCoilCust, the voucher's CustomerDefault decides: an empty or NULL
                // value means any shop may use it, otherwise it must equal this shop.
                sbSql.AppendLine("         AND (a.CustomerDefault = @CustomerID OR ISNULL(a.CustomerDefault, '') = '')");
            }


            // A null or empty id leaves out the id filter, so every qualifying voucher is listed.
            if (!string.IsNullOrEmpty(tokenCoilId)) sbSql.AppendLine("     AND a.TokenCoilID=@TokenCoilID");
            // With a vip, the result keeps vouchers not exchanged from points plus those exchanged
            // by this member. Without a vip and with the option on, every point-exchanged voucher
            // is hidden. Without a vip and with the option off, no member filter is applied at
            // all.
            if (!string.IsNullOrEmpty(vip))
            {
                sbSql.AppendLine("         AND (NOT EXISTS(SELECT * FROM VipIntegralExchange b WHERE a.TokenCoilID=b.TokenCoilID)");
                sbSql.AppendLine("                 OR EXISTS(SELECT * FROM VipIntegralExchange b WHERE a.TokenCoilID=b.TokenCoilID AND b.Vip=@Vip) )");
            } else  if (mustScanCardForVipTokenCoil)
            {
                sbSql.AppendLine("         AND NOT EXISTS(SELECT * FROM VipIntegralExchange b WHERE a.TokenCoilID=b.TokenCoilID)");
            }
            // SQL Server sorts NULL lowest, so DESC puts member-exchanged vouchers ahead of those
            // with no vip; TOP 1 therefore prefers a member voucher.
            sbSql.AppendLine("ORDER BY vie.vip DESC");

            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@CustomerID",DataAccess.DataType.String),
                da.AddParameter("@TokenCoilID",DataAccess.DataType.String),
                da.AddParameter("@Vip",DataAccess.DataType.String)
            };

            parameters[0].Value = customerId;
            parameters[1].Value = tokenCoilId;
            parameters[2].Value = vip;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbSql.ToString();
            // The shop, the vip and the full SQL text are written to the log on every lookup.
            Log.Instance.SaveLog("查找代用券","店铺:"+customerId);
            Log.Instance.SaveLog("查找代用券", "Vip:" + vip);
            Log.Instance.SaveLog("查找代用券", sbSql.ToString());
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;
            return da.ExecuteQueryDataTable(cs);
        }
        #endregion

        #region 审核和取消审核店铺销售单

        /// <summary>
        /// 审核和取消审核店铺销售单
        /// </summary>
        /// <param name="billId">编号</param>
        /// <param name="posted">审核状态</param>
        public void PostedShopSales(string billId, string postedUser, bool posted)
        {
            #region 准备数据
            // One DataAccess instance with a manually managed connection lets every command below
            // share a single connection and transaction.
            DataAccess da = new DataAccess();
            // The flag records whether an open transaction still needs a rollback; it is cleared
            // right after commit.
            bool isBeginTransation = false;
            IDbTransaction trans = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                trans = da.Connection.BeginTransaction();
                isBeginTransation = true;

                IDataParameter[] parameters = new IDataParameter[]{
				    da.AddParameter("@billId",DataAccess.DataType.String),
				    da.AddParameter("@postedUser",DataAccess.DataType.String),
                    da.AddParameter("@posted",DataAccess.DataType.Int),
			    };

                parameters[0].Value = billId;
                parameters[1].Value = postedUser;
                // Posting sends 1 and unposting sends -1, not 0.
                parameters[2].Value = posted ? 1 : -1;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_PostedShopSales";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = parameters;

                #endregion

                // The posting procedure runs first, and each later step uses the same connection
                // and transaction, so a failure anywhere undoes the posting.
                da.NewCommand(cs, da.Connection, trans).ExecuteNonQuery();

                #region 允许更新票据日期

                StringBuilder sb = new StringBuilder();
                // The bill date is rewritten only for users allowed to update bill dates.
                bool isUpdate = Torvoza.Fgs.DAL.Commons.IsAllowUpdateBillDate(postedUser);
                if (isUpdate)
                {
                    sb.Clear();
                    sb.Append("    SELECT COUNT(*) FROM [check] WHERE CheckID = @CheckID");
                    IDataParameter[] parametersCount = new IDataParameter[]{
                        da.AddParameter("@CheckID",DataAccess.DataType.String)
                    };
                    parametersCount[0].Value = billId;
                    DataAccess.CommandStruct cscount = new DataAccess.CommandStruct();
                    cscount.CommandText = sb.ToString();
                    cscount.CommandType = CommandType.Text;
                    cscount.Parameters = parametersCount;
                    // The bill can sit in [check] or [checkl]; if [check] has no row with this id,
                    // the update goes to [checkl], and it changes zero rows when the id is in
                    // neither table.
                    if (ConvertService.ConvertToInt64(da.NewCommand(cscount, da.Connection, trans).ExecuteScalar()) > 0)
                    {
                        sb.Clear();
                        sb.AppendLine("UPDATE [check] ");
                        // Style 120 formats as yyyy-mm-dd hh:mi:ss, and CHAR(10) keeps only the
                        // first ten characters, so the stored date has no time part.
                        sb.AppendLine("SET CheckDate = CONVERT(CHAR(10),GETDATE(),120)");
                        sb.Append("WHERE CheckID = @CheckID");
                    }
                    else
                    {
                        sb.Clear();
                        sb.AppendLine("UPDATE [checkl] ");
                        sb.AppendLine("SET CheckDate = CONVERT(CHAR(10),GETDATE(),120)");
                        sb.Append("WHERE CheckID = @CheckID");
                    }

                    IDataParameter[] parametersCustomer = new IDataParameter[]{
                        da.AddParameter("@CheckID",DataAccess.DataType.String)
                    };
                    parametersCustomer[0].Value = billId;
                    DataAccess.CommandStruct csCustomer = new DataAccess.CommandStruct();
                    csCustomer.CommandText = sb.ToString();
                    csCustomer.CommandType = CommandType.Text;
                    csCustomer.Parameters = parametersCustomer;
                    da.NewCommand(csCustomer, da.Connection, trans).ExecuteNonQuery();
                }
                #endregion

                //更新吊牌状态为《已核销》
                sb.Length = 0;
                // Every label linked through GoodsLabelBill to this bill, under the fixed bill
                // type string, gets status 5. This step runs for both posting and unposting, since
                // the posted flag is not checked here.
                sb.AppendLine(" UPDATE GoodsLabel SET LabelStatus = @LabelStatus");
                sb.AppendLine(" WHERE EXISTS( SELECT 1 FROM GoodsLabelBill ");
                sb.AppendLine("               WHERE AccBillType = @AccBillType AND AccBillNo = @AccBillNo");
                sb.AppendLine("                 AND GoodsLabel.LabelNo = GoodsLabelBill.LabelNo )");

                IDataParameter[] parameters5 = new IDataParameter[]{
				    da.AddParameter("@AccBillType",DataAccess.DataType.String),
				    da.AddParameter("@AccBillNo",DataAccess.DataType.String),
                    da.AddParameter("@LabelStatus",DataAccess.DataType.Int),
			    };

                parameters5[0].Value = "核销单";
                parameters5[1].Value = billId;
                parameters5[2].Value = 5;

                DataAccess.CommandStruct cs5 = new DataAccess.CommandStruct();
                cs5.CommandText = sb.ToString();
                cs5.CommandType = CommandType.Text;
                cs5.Parameters = parameters5;

                da.NewCommand(cs5, da.Connection, trans).ExecuteNonQuery();

                //注册任务
                int taskID = Task.AddTask(da, trans, "dorvitec_ShopCheck1", billId, Task.TaskType.Data);

                // Commit comes before the task runs, and the flag is cleared at once so that a
                // failure inside ExecuteTask does not call Rollback on a transaction that is
                // already committed.
                trans.Commit();
                isBeginTransation = false;

                //同步或异步执行任务
                CentralAPI.ExecuteTask(taskID);
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while a transaction is open, and the exception is
                // then rethrown to the caller.
                if (isBeginTransation) trans.Rollback();
                throw ex;
            }
            finally
            {
                // The finally block closes the connection and resets ManualConnection on both
                // success and failure.
                da.Close();
                da.ManualConnection = false;
            }
        }

        #endregion

        #region 打印店铺销售单

        /// <summary>
        /// 打印店铺销售单 竖版
        /// </summary>
        public DataSet GetShopSalesForSizeVertical(string billId, OrderType orderType)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[]{
				da.AddParameter("@billId",DataAccess.DataType.String),
                da.AddParameter("@orderType",DataAccess.DataType.String)
			};

            parameters[0].Value = billId;
            // OrderType.NONE is sent as a database NULL; any other value is sent as its enum name.
            if (orderType != OrderType.NONE)
                parameters[1].Value = orderType.ToString();
            else
                parameters[1].Value = DBNull.Value;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopSalesForSizeVertical";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            // The procedure must return at least five result sets, because tables 0 to 4 are
            // renamed by position without checking the count.
            DataSet ds = da.ExecuteQueryDataSet(cs);

            ds.Tables[0].TableName = "Check";
            ds.Tables[1].TableName = "CheckGoods";
            ds.Tables[2].TableName = "CheckDetail";
            ds.Tables[3].TableName = "Goods";
            ds.Tables[4].TableName = "CheckPay";
            // The sixth and seventh result sets are optional and are named only when present.
            if (ds.Tables.Count >= 6) ds.Tables[5].TableName = "TokenCoil";
            if (ds.Tables.Count >= 7) ds.Tables[6].TableName = "CheckVipAmount";
            
            #region 存储一些计算值

            DataTable table0 = ds.Tables[0];
            // The three computed columns are added even when the Check table has no rows, so
            // reports can bind to them.
            table0.Columns.Add("CheckPayString");
            table0.Columns.Add("CheckPayMoney", typeof(decimal));
            table0.Columns.Add("CheckPayBalance", typeof(decimal));

            // Only the first header row gets the payment summary.
            if (table0.Rows.Count >= 1)
            {
                DataTable payTable = ds.Tables[4];
                StringBuilder payStr = new StringBuilder();
                foreach (DataRow row in payTable.Rows)
                {
                    // With two payments, Cash 100 and Card 50, the string becomes "Cash\tRMB
                    // 100\nCard\tRMB 50\n".
                    payStr.AppendFormat("{0}\tRMB {1}\n", row["PaymentName"], row["PayMoney"]);
                }
                table0.Rows[0]["CheckPayString"] = payStr.ToString();
                // Compute adds up every payment row: 100 plus 50 gives 150. On an empty payment
                // table it returns DBNull.
                table0.Rows[0]["CheckPayMoney"] = payTable.Compute("SUM(PayMoney)", "");
                table0.Rows[0]["CheckPayBalance"] = payTable.Compute("SUM(Balance)", "");
            }

            #endregion

            // By default, adding a DataRelation also adds constraints: parent key values must be
            // unique, and every child value must match a parent, otherwise Add throws.
            ds.Relations.Add("Check_CheckDetail", ds.Tables["Check"].Columns["CheckId"],
                ds.Tables["CheckDetail"].Columns["CheckId"]);
            ds.Relations.Add("Check_CheckGoods", ds.Tables["Check"].Columns["CheckId"],
                ds.Tables["CheckGoods"].Columns["CheckId"]);
            ds.Relations.Add("CheckGoods_CheckDetail", ds.Tables["CheckGoods"].Columns["CheckGoodsId"],
                ds.Tables["CheckDetail"].Columns["CheckGoodsId"]);
            // Goods is a parent of both CheckGoods and CheckDetail through CheckGoodsId, so each
            // CheckGoodsId must appear only once in Goods.
            ds.Relations.Add("Goods_CheckGoods", ds.Tables["Goods"].Columns["CheckGoodsId"],
                ds.Tables["CheckGoods"].Columns["CheckGoodsId"]);
            ds.Relations.Add("Goods_CheckDetail", ds.Tables["Goods"].Columns["CheckGoodsId"],
                ds.Tables["CheckDetail"].Columns["CheckGoodsId"]);

            return ds;
        }

        /// <summary>
        /// 打印店铺销售单 竖版
        /// </summary>
        public DataSet GetShopSalesForSizeVertical2(string billId, string manualId, OrderType orderType)
        {
            // Follows the same steps as GetShopSalesForSizeVertical but also passes manualId,
            // names an optional eighth table, and appends customer info, promotion, point and
            // member address data.
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[]{
				da.AddParameter("@billId",DataAccess.DataType.String),
                da.AddParameter("@manualId",DataAccess.DataType.String),
                da.AddParameter("@orderType",DataAccess.DataType.String)
			};

            parameters[0].Value = billId;
            parameters[1].Value = manualId;
            if (orderType != OrderType.NONE)
                parameters[2].Value = orderType.ToString();
            else
                parameters[2].Value = DBNull.Value;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopSalesForSizeVertical2";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(cs);

            ds.Tables[0].TableName = "Check";
            ds.Tables[1].TableName = "CheckGoods";
            ds.Tables[2].TableName = "CheckDetail";
            ds.Tables[3].TableName = "Goods";
            ds.Tables[4].TableName = "CheckPay";
            if (ds.Tables.Count >= 6) ds.Tables[5].TableName = "TokenCoil";
            if (ds.Tables.Count >= 7) ds.Tables[6].TableName = "CheckVipAmount";
            if (ds.Tables.Count >= 8) ds.Tables[7].TableName = "BuisnessMan";

            #region 存储一些计算值

            DataTable table0 = ds.Tables[0];
            table0.Columns.Add("CheckPayString");
            table0.Columns.Add("CheckPayMoney", typeof(decimal));
            table0.Columns.Add("CheckPayBalance", typeof(decimal));

            if (table0.Rows.Count >= 1)
            {
                DataTable payTable = ds.Tables[4];
                StringBuilder payStr = new StringBuilder();
                foreach (DataRow row in payTable.Rows)
                {
                    // Unlike the other print layout, no currency prefix goes before the amount.
                    payStr.AppendFormat("{0}\t {1}\n", row["PaymentName"], row["PayMoney"]);
                }
                table0.Rows[0]["CheckPayString"] = payStr.ToString();
                table0.Rows[0]["CheckPayMoney"] = payTable.Compute("SUM(PayMoney)", "");
                table0.Rows[0]["CheckPayBalance"] = payTable.Compute("SUM(Balance)", "");
            }

            #endregion

            ds.Relations.Add("Check_CheckDetail", ds.Tables["Check"].Columns["CheckId"],
                ds.Tables["CheckDetail"].Columns["CheckId"]);
            ds.Relations.Add("Check_CheckGoods", ds.Tables["Check"].Columns["CheckId"],
                ds.Tables["CheckGoods"].Columns["CheckId"]);
            ds.Relations.Add("CheckGoods_CheckDetail", ds.Tables["CheckGoods"].Columns["CheckGoodsId"],
                ds.Tables["CheckDetail"].Columns["CheckGoodsId"]);
            ds.Relations.Add("Goods_CheckGoods", ds.Tables["Goods"].Columns["CheckGoodsId"],
                ds.Tables["CheckGoods"].Columns["CheckGoodsId"]);
            ds.Relations.Add("Goods_CheckDetail", ds.Tables["Goods"].Columns["CheckGoodsId"],
                ds.Tables["CheckDetail"].Columns["CheckGoodsId"]);


            #region  CustomerInfo 同Delivery
            StringBuilder sb = new StringBuilder();

            sb.Length = 0;
            sb.AppendFormat("SELECT a.* \n");
            sb.AppendFormat("   FROM Customer a \n");
            sb.AppendFormat("       INNER JOIN vn_Check b On a.Customer_ID = b.Customer_ID \n");
            sb.AppendLine("     WHERE b.CheckID = @CheckID");
            // This query runs through a separate database object rather than the DataAccess
            // instance used for the procedure.
            Database db = DatabaseService.NewDatabase();
            using (DbCommand cmd = db.GetSqlStringCommand(sb.ToString()))
            {
                db.AddInParameter(cmd, "CheckID", System.Data.DbType.AnsiString, billId);
                DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
                dt.TableName = "CustomerInfo";
                // A copy is added because a DataTable can belong to only one DataSet at a time,
                // and dt already belongs to the DataSet returned by ExecuteDataSet.
                ds.Tables.Add(dt.Copy());
                // The relation requires the Check table's Customer_ID values to be unique and
                // every CustomerInfo row to match one of them.
                ds.Relations.Add("Customer_Info", ds.Tables["Check"].Columns["Customer_ID"], ds.Tables["CustomerInfo"].Columns["Customer_ID"]);
            }
            #endregion

            #region 吊牌优惠方案
            //1.优惠方案序号 2.优惠方案ID 3.优惠方案类型
            string detailSql = @"SELECT a.CheckID,a.SPromoID,b.SPromoTypeID,c.SPromoType,b.Description
                            FROM [CheckSPromoEx] a
                                LEFT JOIN SPromoEx b ON a.SPromoID=b.SPromoID
                                LEFT JOIN SPromoExType c ON b.SPromoTypeID=c.SPromoTypeID
                            WHERE a.CheckID=@CheckID";
            Database dbDetail = DatabaseService.NewDatabase();
            DbCommand cmdSPromoEx = dbDetail.GetSqlStringCommand(detailSql);

            dbDetail.AddInParameter(cmdSPromoEx, "CheckID", System.Data.DbType.AnsiString, billId);

            // The promotion rows are added without any relation, so a report has to match them to
            // the bill by CheckID itself.
            DataTable dtDetail = dbDetail.ExecuteDataSet(cmdSPromoEx).Tables[0].Copy();
            dtDetail.TableName = "CheckSPromoEx";
            ds.Tables.Add(dtDetail);

            #endregion

            #region 返还会员积分金额
            // The column is added only when the procedure did not already return it.
            if (!table0.Columns.Contains("CheckCounteractIntegral"))
            {
                table0.Columns.Add("CheckCounteractIntegral", typeof(decimal));
            }
            string sqlIntegral = @"SELECT Integral FROM CheckCounteractIntegral a
                            WHERE a.CheckID=@CheckID";
            Database dbIntegral = DatabaseService.NewDatabase();
            DbCommand cmdIntegral = dbIntegral.GetSqlStringCommand(sqlIntegral);

            dbIntegral.AddInParameter(cmdIntegral, "CheckID", System.Data.DbType.AnsiString, billId);
            // The value is written only when a header row exists, taken from the first column of
            // the first row the scalar query returns.
            if (table0.Rows.Count > 0)
                table0.Rows[0]["CheckCounteractIntegral"] = ConvertService.ConvertToDecimal(dbIntegral.ExecuteScalar(cmdIntegral));

            // AcceptChanges marks the computed values as original, so the returned DataSet has no
            // pending row changes.
            table0.AcceptChanges();
            #endregion

            #region 会员地址
            // When the procedure already returned a VipAddress column, its value is kept and no
            // lookup is made.
            if (!table0.Columns.Contains("VipAddress"))
            {
                table0.Columns.Add("VipAddress");
                if (table0.Rows.Count >= 1)
                {
                    DataRow row = table0.Rows[0];
                    string VipCard = ConvertService.ConvertToString(row["Vip_Card"]);
                    // A bill without a member card skips the lookup, and VipAddress stays DBNull.
                    if (!String.IsNullOrEmpty(VipCard))
                    {
                        StringBuilder sqlVipAddress = new StringBuilder("SELECT Address FROM CustomerVip WHERE Vip=@Vip");

                        IDataParameter[] parameters2 = new IDataParameter[]{
				            da.AddParameter("@Vip",DataAccess.DataType.String)
			            };

                        parameters2[0].Value = VipCard;

                        DataAccess.CommandStruct cs2 = new DataAccess.CommandStruct();
                        cs2.CommandText = sqlVipAddress.ToString();
                        cs2.CommandType = CommandType.Text;
                        cs2.Parameters = parameters2;

                        // The scalar takes the Address from the first matching member row.
                        row["VipAddress"] = da.ExecuteScalar(cs2);
                        table0.AcceptChanges();
                    }
                }
            }
            #endregion

            return ds;
        }
        #endregion

        #region 打印店铺每日对账数据

        /// <summary>
        /// 打印店铺每日对账数据
        /// </summary>
        public DataSet GetShopDailyData(string customerId, string date, OrderType orderType, string strEx)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@customerId",DataAccess.DataType.String),
				da.AddParameter("@date",DataAccess.DataType.String),
                da.AddParameter("@orderType",DataAccess.DataType.String)
			};

            parameters[0].Value = customerId;
            parameters[1].Value = date;
            if (orderType != OrderType.NONE)
                parameters[2].Value = orderType.ToString();
            else
                parameters[2].Value = DBNull.Value;


            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // Only the exact string "2" selects the alternate procedure; any other value,
            // including null, uses the default one.
            if (strEx == "2")
                cs.CommandText = "pn_GetShopDailyData2";
            else
                cs.CommandText = "pn_GetShopDailyData";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(cs);

            // Columns.Add throws when a column name already exists, so these result sets must lack
            // Customer_ID; it is placed first and filled with customerId so the relations below
            // can link them to Customer.
            ds.Tables[0].Columns.Add("Customer_ID").SetOrdinal(0);
            ds.Tables[2].Columns.Add("Customer_ID").SetOrdinal(0);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                row["Customer_ID"] = customerId;
            }
            foreach (DataRow row in ds.Tables[2].Rows)
            {
                row["Customer_ID"] = customerId;
            }


            ds.Tables[0].TableName = "CheckPay";
            ds.Tables[1].TableName = "Customer";
            ds.Tables[2].TableName = "DailyBill";
            // Every child row carries customerId, so the Customer table must contain that id
            // exactly once, or adding the relation throws.
            ds.Relations.Add("Customer_CheckPay", ds.Tables[1].Columns["Customer_ID"], ds.Tables[0].Columns["Customer_ID"]);
            ds.Relations.Add("Customer_DailyBill", ds.Tables[1].Columns["Customer_ID"], ds.Tables[2].Columns["Customer_ID"]);
            // The fourth and fifth result sets are optional and are named only when present.
            if (ds.Tables.Count >= 4) //是否显示品牌小计金额
            {
                ds.Tables[3].TableName = "BrandMoney";
            }
            // A fifth result set is named only when the procedure returns one.
            if (ds.Tables.Count >= 5) ds.Tables[4].TableName = "CheckBill";
            #region 增加VIP增值凭证资料
            string sqlVIPAddValue = @"SELECT B.PaymentName,SUM(C.Amount) Amount
                               FROM VIPAddValue A
                               INNER JOIN VipAddValuePayment C ON A.VipAddValueID = C.VipAddValueID
                               INNER JOIN RetailPayment B ON C.PaymentID = B.PaymentID
                               WHERE A.Customer_ID = @Customer_ID 
                               AND A.VipAddValue_Date = @Date
                               AND A.Posted=1
                               GROUP BY B.PaymentName";
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                DbCommand cmd = db.GetSqlStringCommand(sqlVIPAddValue);
                cmd.Connection = conn;

                db.AddInParameter(cmd, "Customer_ID", System.Data.DbType.AnsiString, customerId);
                // Here the date string is parsed into a DateTime and sent as DbType.Date, while
                // the procedure above receives the raw string.
                db.AddInParameter(cmd, "Date", System.Data.DbType.Date, ConvertService.ConvertToDateTime(date));

                DataTable dt = db.ExecuteDataSet(cmd).Tables[0];
                dt.TableName = "VIPAddValue";
                ds.Tables.Add(dt.Copy());

                #region 店铺业务录用资料
                // The variable is reused to hold the procedure name for the next command.
                sqlVIPAddValue = "pn_GetCheckOrderAmount";

                cmd = db.GetSqlStringCommand(sqlVIPAddValue);
                // The command is created as text and then switched to a stored procedure call,
                // sharing the same connection object.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = conn;

                // The customer id goes as DbType.String here but as AnsiString in the query above.
                db.AddInParameter(cmd, "Customer_ID", System.Data.DbType.String, customerId);
                db.AddInParameter(cmd, "CheckDate", System.Data.DbType.Date, ConvertService.ConvertToDateTime(date));

                dt = db.ExecuteDataSet(cmd).Tables[0];
                dt.TableName = "CheckOrder";
                ds.Tables.Add(dt.Copy());
                #endregion
            }
            #endregion

            return ds;
        }

        /// <summary>
        /// 打印店铺分类销售单
        /// </summary>
        public DataSet GetShopClassData(string customerId, string date, string className, OrderType orderType, bool printmore)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@customerId",DataAccess.DataType.String),
				da.AddParameter("@date",DataAccess.DataType.String),
                da.AddParameter("@className",DataAccess.DataType.String),
                da.AddParameter("@orderType",DataAccess.DataType.String),
                da.AddParameter("@showmore",DataAccess.DataType.Int)
			};

            parameters[0].Value = customerId;
            parameters[1].Value = date;
            parameters[2].Value = className;
            if (orderType != OrderType.NONE)
                parameters[3].Value = orderType.ToString();
            else
                parameters[3].Value = DBNull.Value;
            // printmore sets @showmore to 1, which asks the procedure for the extra result sets.
            parameters[4].Value = (printmore) ? 1 : 0;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopClassData";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(cs);

            ds.Tables[0].TableName = "Pay";
            ds.Tables[1].TableName = "CheckPay";
            ds.Tables[2].TableName = "Customer";
            ds.Tables[3].TableName = "DailyBill";
            // When printmore is true, at least six result sets are required, because indexes 4 and
            // 5 are used without checking the count.
            if (printmore)
            {
                ds.Tables[4].TableName = "BusinessMan"; //店铺业务录用品牌
                ds.Tables[5].TableName = "BrandMoney";  //店铺业务录用金额
            }

            return ds;
        }

        public DataSet GetShopClassData(string customerId, string date, string className, OrderType orderType)
        {
            // Defaults printmore to false, so only the first four tables are named.
            return GetShopClassData(customerId, date, className, orderType, false);
        }

        public bool IsExistsShopSales(String billId)
        {
            var retVal = false;
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
				da.AddParameter("@billId",DataAccess.DataType.String)			
			};
            parameters[0].Value = billId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // UNION ALL counts matches in both tables, so a bill found in either one gives a count
            // of at least 1; for example, a row only in [Check] gives 1, which means true.
            cs.CommandText = @"SELECT COUNT(*) FROM (SELECT CheckId FROM [Check] WHERE CheckId=@billId UNION ALL SELECT CheckId FROM [CheckL] WHERE CheckId=@billId) z";
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程IsExistsShopSales(...)。");
            Object o = da.ExecuteScalar(cs);
            // A null or DBNull scalar leaves the result false.
            if (null != o && o != DBNull.Value)
            {
                int i = 0;
                // If parsing fails, i stays 0, so the method returns false.
                int.TryParse(o.ToString(), out i);
                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行IsExistsShopSales(...)。");
                retVal = 1 <= i;
            }
            else
            {
                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行IsExistsShopSales(...)。");
            }
            return retVal;
        }

        #endregion
    }
}
