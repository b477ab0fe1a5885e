/*
 * Saves a sale's app payment rows, creates bill numbers and writes adjustment stock, all on the
 * caller's connection and transaction so their work commits or rolls back with the caller's.
 * SaveShopSales_AppPay inserts one CheckAppPay row per row of the sale's "CheckAppPay" ExtDataSet
 * table. It then points existing payment rows of the sale's order at this sale. GetNewBillNo
 * returns the output value of a numbering stored procedure. WriteStock builds a chain of global
 * temporary tables, each read by the next step, so its steps must run in the order written.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.DB;
using LorsaTix.Base;
using Torvoza.Core;
using LorsaTix.SPromoEx;

namespace LorsaTix
{
    public partial class ShopSalesBusiness
    {
        #region App支付信息保存
        /// <summary>
        /// App支付信息写入
        /// </summary>
        /// <param name="da"></param>
        /// <param name="transaction"></param>
        /// <param name="shopSales"></param>
        /// <param name="ex"></param>
        public void SaveShopSales_AppPay(DataAccess da, IDbTransaction transaction, ShopSales shopSales, string ex)
        {
            // With no ExtDataSet the insert block is skipped, but the CheckOrderID relinking
            // further down still runs.
            if (shopSales.ExtDataSet != null)
            {
                // The table is found by the exact name "CheckAppPay"; without it nothing is
                // inserted.
                if (shopSales.ExtDataSet.Tables.Contains("CheckAppPay"))
                {
                    DataTable dtCheckAppPay = shopSales.ExtDataSet.Tables["CheckAppPay"];

                    if (dtCheckAppPay.Rows.Count > 0)
                    {
                        // The INSERT text is built once outside the loop and reused for every row;
                        // each column here needs a same-named placeholder in VALUES and a
                        // parameter below.
                        StringBuilder sbPay = new StringBuilder();
                        sbPay.AppendLine("INSERT INTO CheckAppPay(CheckID,erp_secure_key,order_amount,payment_amount,coupon_money,integral_money,random_money,payment_time,payment_mode,integral,payment_status,card_no,mobile_no,payment_sn,prepaid_value,prepaid_attachedvalue,is_market,presale_order_no,pending_amount,rank_code)");
                        sbPay.AppendLine("VALUES(@CheckID, @erp_secure_key,@order_amount,@payment_amount,@coupon_money,@integral_money,@random_money,@payment_time,@payment_mode,@integral,@payment_status,@card_no,@mobile_no,@payment_sn,@prepaid_value,@prepaid_attachedvalue,@is_market,@presale_order_no,@pending_amount,@rank_code)");
                        // Each DataRow becomes one INSERT, so three payment rows give three
                        // CheckAppPay records, all sharing the same CheckID.
                        foreach (DataRow drPay in dtCheckAppPay.Rows)
                        {
                            //执行支付信息存储       
                            DataAccess.CommandStruct cmdPay = new DataAccess.CommandStruct();
                            cmdPay.CommandText = sbPay.ToString();
                            cmdPay.CommandType = CommandType.Text;
                            // Twenty slots, one per placeholder; adding a column means growing
                            // this array, or the new index throws.
                            cmdPay.Parameters = new IDataParameter[20];
                            cmdPay.Parameters[0] = da.AddParameter("@CheckID", Dorvitec.DB.DataAccess.DataType.VarChar);
                            // CheckID comes from the sale itself, not from the payment row, which
                            // ties every inserted row to this sale.
                            cmdPay.Parameters[0].Value = shopSales.SalesId;
                            cmdPay.Parameters[1] = da.AddParameter("@erp_secure_key", Dorvitec.DB.DataAccess.DataType.VarChar);
                            // Row values are passed through unconverted, and the DataRow indexer
                            // throws if the source table lacks the column.
                            cmdPay.Parameters[1].Value = drPay["erp_secure_key"];
                            cmdPay.Parameters[2] = da.AddParameter("@order_amount", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[2].Value = drPay["order_amount"];
                            cmdPay.Parameters[3] = da.AddParameter("@payment_amount", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[3].Value = drPay["payment_amount"];
                            cmdPay.Parameters[4] = da.AddParameter("@coupon_money", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[4].Value = drPay["coupon_money"];
                            cmdPay.Parameters[5] = da.AddParameter("@integral_money", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[5].Value = drPay["integral_money"];
                            cmdPay.Parameters[6] = da.AddParameter("@random_money", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[6].Value = drPay["random_money"];
                            cmdPay.Parameters[7] = da.AddParameter("@payment_time", Dorvitec.DB.DataAccess.DataType.DateTime);
                            cmdPay.Parameters[7].Value = drPay["payment_time"];
                            cmdPay.Parameters[8] = da.AddParameter("@payment_mode", Dorvitec.DB.DataAccess.DataType.Integer);
                            cmdPay.Parameters[8].Value = drPay["payment_mode"];
                            cmdPay.Parameters[9] = da.AddParameter("@integral", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[9].Value = drPay["integral"];
                            cmdPay.Parameters[10] = da.AddParameter("@payment_status", Dorvitec.DB.DataAccess.DataType.Integer);
                            cmdPay.Parameters[10].Value = drPay["payment_status"];
                            cmdPay.Parameters[11] = da.AddParameter("@card_no", Dorvitec.DB.DataAccess.DataType.VarChar);
                            cmdPay.Parameters[11].Value = drPay["card_no"];
                            cmdPay.Parameters[12] = da.AddParameter("@mobile_no", Dorvitec.DB.DataAccess.DataType.VarChar);
                            cmdPay.Parameters[12].Value = drPay["mobile_no"];
                            cmdPay.Parameters[13] = da.AddParameter("@payment_sn", Dorvitec.DB.DataAccess.DataType.VarChar);
                            cmdPay.Parameters[13].Value = drPay["payment_sn"];
                            cmdPay.Parameters[14] = da.AddParameter("@prepaid_value", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[14].Value = drPay["prepaid_value"];
                            cmdPay.Parameters[15] = da.AddParameter("@prepaid_attachedvalue", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[15].Value = drPay["prepaid_attachedvalue"];                       
                            cmdPay.Parameters[16] = da.AddParameter("@is_market", Dorvitec.DB.DataAccess.DataType.Integer);
                            cmdPay.Parameters[16].Value = drPay["is_market"];
                            cmdPay.Parameters[17] = da.AddParameter("@presale_order_no", Dorvitec.DB.DataAccess.DataType.VarChar);
                            // Unlike the fields above, the last three values go through
                            // ConvertService before being bound.
                            cmdPay.Parameters[17].Value = ConvertService.ConvertToString(drPay["presale_order_no"]);
                            cmdPay.Parameters[18] = da.AddParameter("@pending_amount", Dorvitec.DB.DataAccess.DataType.Numeric);
                            cmdPay.Parameters[18].Value = ConvertService.ConvertToDecimal(drPay["pending_amount"]);
                            cmdPay.Parameters[19] = da.AddParameter("@rank_code", Dorvitec.DB.DataAccess.DataType.VarChar);
                            cmdPay.Parameters[19].Value = ConvertService.ConvertToString(drPay["rank_code"]);

                            // Runs inside the caller's transaction; an exception here propagates
                            // and leaves rollback to the caller.
                            da.NewCommand(cmdPay, da.Connection, transaction).ExecuteNonQuery();
                        }
                    }
                }
            }

            //寻找本单据，所属单据对应的马上购APP支付信息
            if (!string.IsNullOrEmpty(shopSales.CheckOrderID)
                && new GenericBusiness().IsExistObject("CheckAppPay", "IsUserTable"))
            {
                // Runs only when the sale has a CheckOrderID and GenericBusiness reports
                // CheckAppPay as existing. It sets CheckID to this sale's SalesId on every
                // CheckAppPay row whose presale_order_no equals the AppPayID of that CheckOrder.
                DataAccess.CommandStruct cmdDealeArrDetail = new DataAccess.CommandStruct();
                cmdDealeArrDetail.CommandText = string.Format(@"update CheckAppPay Set CheckID = @CheckID From CheckAppPay a  INNER Join CheckOrder b On a.presale_order_no = b.AppPayID Where CheckOrderID = @CheckOrderID");
                cmdDealeArrDetail.CommandType = CommandType.Text;
                cmdDealeArrDetail.Parameters = new IDataParameter[2];
                cmdDealeArrDetail.Parameters[0] = da.AddParameter("@CheckOrderID", Dorvitec.DB.DataAccess.DataType.VarChar);
                cmdDealeArrDetail.Parameters[0].Value = shopSales.CheckOrderID;
                cmdDealeArrDetail.Parameters[1] = da.AddParameter("@CheckID", Dorvitec.DB.DataAccess.DataType.VarChar);
                cmdDealeArrDetail.Parameters[1].Value = shopSales.SalesId;
                da.NewCommand(cmdDealeArrDetail, da.Connection, transaction).ExecuteNonQuery();
            }
        }
        #endregion

        #region 生成新单据编号，供外部存储过程调用
        public static string GetNewBillNo(DataAccess da, IDbTransaction trans, string pre, string tableName, string fieldName, string customer_ID)
        {
            IDataParameter[] parameters = new IDataParameter[5];
            parameters[0] = da.AddParameter("@PreFix", Dorvitec.DB.DataAccess.DataType.VarChar);
            parameters[0].Value = pre;
            parameters[1] = da.AddParameter("@TableName", Dorvitec.DB.DataAccess.DataType.VarChar);
            parameters[1].Value = tableName;
            parameters[2] = da.AddParameter("@FieldName", Dorvitec.DB.DataAccess.DataType.VarChar);
            parameters[2].Value = fieldName;
            parameters[3] = da.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.VarChar);
            parameters[3].Value = customer_ID;
            // Output parameter of up to 50 characters; the stored procedure fills it.
            parameters[4] = da.AddParameter("@MaxBillId", Dorvitec.DB.DataAccess.DataType.VarChar, 50, ParameterDirection.Output);

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetMaxBillIdByCustomerID";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            da.NewCommand(cmd, da.Connection, trans).ExecuteNonQuery();

            // The output is read only after ExecuteNonQuery, and a DBNull output gives an empty
            // string from ToString.
            return parameters[4].Value.ToString();
        }
        #endregion
        #region 写入库存（调整单）

        /// <summary>
        /// 调整单写入库存
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="transaction"></param>
        /// <param name="customer_ID"></param>
        /// <param name="sizeCount"></param>
        public static void WriteStock(DataAccess dataAccess, IDbTransaction transaction, string customer_ID, string goodsTable, string detailTable, int sizeCount)
        {
            // "##" marks a SQL Server global temporary table, which other sessions can see; the
            // 32-hex-digit GUID suffix keeps each call's table names apart.
            string tempTable_Detail = "##" + Guid.NewGuid().ToString("N");
            StringBuilder cmdText = new StringBuilder();

            #region INSERT
            // Step one selects goods rows with IsAdjustStock=1 joined to their detail rows by
            // CheckGoodsID. It groups them per Goods_No, ColorID and Long, with size columns from
            // SizeHelper. ItemID is the customer id parameter and Grade is fixed to ''.
            cmdText.AppendFormat(@"
                        SELECT @Customer_ID ItemID,b.Goods_No, '' Grade, c.ColorID, c.Long,{0}
                        INTO [{1}]
                        FROM [{2}] b
                            INNER JOIN [{3}] c ON b.CheckGoodsID=c.CheckGoodsID
                        WHERE b.IsAdjustStock=1
                        GROUP BY b.Goods_No,c.ColorID, c.Long
                    ", SizeHelper.GetSumSizeSql(sizeCount, string.Empty, string.Empty, -1),
                                tempTable_Detail, goodsTable, detailTable);

            // Only the customer id is bound as a parameter; table names are formatted into the
            // text.
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = cmdText.ToString();
            cmd.CommandType = CommandType.Text;
            cmd.Parameters = new IDataParameter[1];
            cmd.Parameters[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.VarChar);
            cmd.Parameters[0].Value = customer_ID;

            dataAccess.NewCommand(cmd, dataAccess.Connection, transaction).ExecuteNonQuery();
            #endregion

            #region GROUP BY
            // Step two collapses the detail table to one row per Goods_No, since ItemID is the
            // same in every row. IDENTITY numbers those rows from 1, and Quantity sums the size
            // expression from SizeHelper.
            string tempTable_Master = "##" + Guid.NewGuid().ToString("N");
            // Setting Length to 0 empties the shared builder before the next statement, as Clear
            // does later.
            cmdText.Length = 0;
            cmdText.Append("SELECT IDENTITY(INT, 1, 1) AS ID,ItemID, Goods_No, '' Grade,");
            cmdText.AppendFormat("SUM({0}) AS Quantity", SizeHelper.GetSizePlusSql(sizeCount, string.Empty));
            cmdText.AppendLine();
            cmdText.AppendFormat("INTO [{0}] FROM [{1}]", tempTable_Master, tempTable_Detail);
            cmdText.AppendLine("GROUP BY ItemID, Goods_No");

            // This statement has no parameters, so the text-only NewCommand overload is used.
            dataAccess.NewCommand(cmdText.ToString(), dataAccess.Connection, transaction).ExecuteNonQuery();
            #endregion
            string cStockTableName = "CStock";
            string tempTable_GoodsNoGrade = "##" + Guid.NewGuid().ToString("N");
            cmdText.Clear();
            // Step three gives each distinct Goods_No/Grade a StockCode of '#' plus 5, 5 and 4
            // characters taken from three NEWID calls, 15 characters in all. NEWID is evaluated
            // per row, so each goods number gets its own code.
            cmdText.AppendLine("SELECT DISTINCT  '#' + LEFT(NEWID(),5) + LEFT(NEWID(),5) + LEFT(NEWID(),4) AS StockCode, Goods_No, Grade");
            cmdText.AppendLine("INTO [" + tempTable_GoodsNoGrade + "]");
            cmdText.AppendFormat("FROM [{0}] \n", tempTable_Master);
            cmd = new DataAccess.CommandStruct();
            cmd.CommandText = cmdText.ToString();
            cmd.CommandType = CommandType.Text;
            dataAccess.NewCommand(cmd, dataAccess.Connection, transaction).ExecuteNonQuery();


            #region 写入(CStock/CStockDetail)库存数
            cmdText.Clear();
            // Step four writes one CStock header per Goods_No, storing ItemID in Customer_ID. The
            // code is joined on Goods_No and Grade, where ISNULL makes NULL and '' grades match.
            cmdText.AppendFormat("INSERT INTO [{0}](STockCode,{1},Goods_No,Grade,Quantity) \n", cStockTableName, "Customer_ID");
            cmdText.AppendLine("  SELECT B.StockCode ");
            cmdText.AppendLine("     ,A.ItemID, A.Goods_No, A.Grade, A.Quantity");
            cmdText.AppendFormat("FROM [{0}] A ", tempTable_Master);
            cmdText.AppendFormat("INNER JOIN [{0}] B ON A.Goods_No = B.Goods_No AND ISNULL(A.Grade, '') = ISNULL(B.Grade, '') \n ", tempTable_GoodsNoGrade);
            cmdText.AppendLine();
            cmd = new DataAccess.CommandStruct();
            cmd.CommandText = cmdText.ToString();
            cmd.CommandType = CommandType.Text;
            dataAccess.NewCommand(cmd, dataAccess.Connection, transaction).ExecuteNonQuery();

            cmdText.Length = 0;
            // Step five writes CStockDetail ("CStock" + "Detail"), one row per
            // Goods_No/ColorID/Long from the step-one table. The same size list from GetSizeSql
            // names both the insert columns and the select columns, so they line up.
            cmdText.AppendFormat("INSERT INTO [{0}Detail](StockCode, ColorID, Long,{1}) \n", cStockTableName, SizeHelper.GetSizeSql(sizeCount, string.Empty));
            cmdText.AppendLine("SELECT C.StockCode ");
            cmdText.AppendLine("     ,a.ColorID, a.Long,");
            cmdText.AppendFormat(SizeHelper.GetSizeSql(sizeCount, string.Empty));
            cmdText.AppendLine();
            // Joining detail to master to code table gives each detail row the same StockCode as
            // its CStock header.
            cmdText.AppendFormat("FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No = b.Goods_No AND ISNULL(a.Grade, '') = ISNULL(b.Grade, '') \n", tempTable_Detail, tempTable_Master);
            cmdText.AppendFormat("INNER JOIN [{0}] C ON B.Goods_No = C.Goods_No AND ISNULL(B.Grade, '') = ISNULL(C.Grade, '') \n", tempTable_GoodsNoGrade);
            cmdText.AppendLine();
            cmd = new DataAccess.CommandStruct();
            cmd.CommandText = cmdText.ToString();
            cmd.CommandType = CommandType.Text;
            dataAccess.NewCommand(cmd, dataAccess.Connection, transaction).ExecuteNonQuery();
            #endregion

            #region DROP 临时库存表
            // Each table name is passed to p_DropTable as a quoted literal; these two drops run
            // last because every insert above reads from these tables.
            dataAccess.NewCommand("p_DropTable '" + tempTable_Detail + "'", dataAccess.Connection, transaction).ExecuteNonQuery();
            dataAccess.NewCommand("p_DropTable '" + tempTable_Master + "'", dataAccess.Connection, transaction).ExecuteNonQuery();
            #endregion
        }
        #endregion
    }
}
