/*
 * Answers stock-quantity questions for warehouses, stores, store groups and barcodes, and runs the
 * recalculate, save-history and delete-history steps for warehouse and store closing stock. Most
 * methods fill an IDataParameter array through DataAccess and run a stored procedure or generated
 * SQL. They then copy each result row into a GoodsStock, leaving Quantity and prices at their
 * defaults when the column is DBNull. Methods that take DataSets of goods, warehouses or customers
 * first copy those IDs into uniquely named ## global temporary tables on one held-open connection,
 * pass the table names to the procedures, and close the connection in a finally block. Barcode
 * methods can turn a barcode into goods numbers and hand off to the goods-based methods, and the
 * closing methods recompute stock into a temporary table before writing it under a transaction.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;
using Dorvitec.Io;
using LorsaTix.Base;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Torvoza.Core;
using Torvoza.Common.Bll;
using Torvoza.Common.Dal;
using Torvoza.Fgs.DAL;

namespace LorsaTix
{
    /// <summary>
    /// Declares no fields, so an instance carries no state between calls. Each method creates its
    /// own DataAccess or Enterprise Library Database and its own command objects. Methods that
    /// build temporary tables generate a fresh name on every call, so two calls running at once do
    /// not write into the same table.
    /// </summary>
    public class StockBusiness
    {
        #region 仓库库存统计

        /// <summary>
        /// 指定仓库查询指定商品库存
        /// </summary>
        /// <param name="warehouseId">仓库编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <param name="colorId">颜色</param>
        /// <param name="longId">长短码</param>
        /// <param name="sizeColumn">尺码列</param>
        /// <returns></returns>
        public int GetWarehouseStockByGoods(string warehouseId, string goodsId, string colorId, string longId, string sizeColumn)
        {
            // Stays 0 when nothing matches. SQL SUM over an empty set yields NULL, which comes
            // back in the output parameter as DBNull and is skipped by the check below, so a
            // missing item and a zero stock both return 0.
            int quantity = 0;
            DataAccess dalHelper = new DataAccess();

            // Slot 0 is the output parameter that the SELECT assigns through @p1=SUM(...). Slots 1
            // to 4 carry the warehouse, goods, color and long-code filters in that order, matching
            // @p2 to @p5 in the WHERE clause below.
            IDataParameter[] paramArray = new IDataParameter[5];
            paramArray[0] = dalHelper.AddParameter("@p1", DataAccess.DataType.Int);
            paramArray[0].Direction = ParameterDirection.Output;
            paramArray[1] = dalHelper.AddParameter("@p2", DataAccess.DataType.Text);
            paramArray[1].Value = warehouseId;
            paramArray[2] = dalHelper.AddParameter("@p3", DataAccess.DataType.Text);
            paramArray[2].Value = goodsId;
            paramArray[3] = dalHelper.AddParameter("@p4", DataAccess.DataType.Text);
            paramArray[3].Value = colorId;
            paramArray[4] = dalHelper.AddParameter("@p5", DataAccess.DataType.Text);
            paramArray[4].Value = longId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            StringBuilder sb = new StringBuilder();
            // The size column is an identifier, not a value, so it cannot be bound as a parameter
            // and is spliced into the text through QuoteColumnName instead. With sizeColumn "S3"
            // this line reads SELECT @p1=SUM([S3]) FROM stock a.
            sb.AppendLine(string.Format("SELECT @p1=SUM({0}) FROM stock a", QuoteColumnName(sizeColumn)));
            // Stock heads and detail rows share stockCode. Goods and warehouse are filtered on the
            // head and color and long code on the detail, so the sum covers every detail row for
            // that warehouse, goods, color and long code.
            sb.AppendLine(" INNER JOIN stockDetail b ON a.stockCode=b.stockCode");
            sb.AppendLine(" WHERE a.warehouse_No=@p2 AND a.goods_no=@p3 AND b.colorid=@p4 AND b.long=@p5");

            cmd.CommandText = sb.ToString();
            cmd.CommandType = CommandType.Text;
            cmd.Parameters = paramArray;

            // ExecuteNonQuery is enough because the only result comes back through the output
            // parameter, not as a result set.
            dalHelper.ExecuteNonQuery(cmd);
            if (paramArray[0].Value != DBNull.Value)
            {
                quantity = (int)paramArray[0].Value;
            }

            return quantity;
        }

        /// <summary>
        /// Wraps a column name in square brackets and doubles any closing bracket inside it, so the
        /// whole text stays one SQL Server identifier and cannot end the bracket early. "S1"
        /// becomes "[S1]", "a]b" becomes "[a]]b]", and null becomes "[]".
        /// </summary>
        private static string QuoteColumnName(string columnName)
        {
            return "[" + (columnName ?? string.Empty).Replace("]", "]]") + "]";
        }

        #endregion

        #region 店铺库存统计

        /// <summary>
        /// 指定店铺查询指定商品库存
        /// </summary>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <param name="colorId">颜色</param>
        /// <param name="longId">长短码</param>
        /// <param name="sizeColumn">尺码列</param>
        /// <returns></returns>
        public int GetCustomerStockByGoods(string customerId, string goodsId, string colorId, string longId, string sizeColumn, string strEx)
        {
            // Option "2" hands the whole lookup to pn_GetCustomerStockByGoods and passes
            // sizeColumn there as a plain text value rather than splicing it into SQL. Any other
            // strEx value, including null, takes the inline-SQL branch below, which reads either
            // recomputed or stored store stock.
            if (strEx == "2")
            {
                int quantity = 0;
                DataAccess dalHelper = new DataAccess();

                IDataParameter[] paramArray = new IDataParameter[6];
                paramArray[0] = dalHelper.AddParameter("@count", DataAccess.DataType.Int);
                paramArray[0].Direction = ParameterDirection.Output;
                paramArray[1] = dalHelper.AddParameter("@customerid", DataAccess.DataType.Text);
                paramArray[1].Value = customerId;
                paramArray[2] = dalHelper.AddParameter("@goods_no", DataAccess.DataType.Text);
                paramArray[2].Value = goodsId;
                paramArray[3] = dalHelper.AddParameter("@colorid", DataAccess.DataType.Text);
                paramArray[3].Value = colorId;
                paramArray[4] = dalHelper.AddParameter("@long", DataAccess.DataType.Text);
                paramArray[4].Value = longId;
                paramArray[5] = dalHelper.AddParameter("@sizeColumn", DataAccess.DataType.Text);
                paramArray[5].Value = sizeColumn;

                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_GetCustomerStockByGoods";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                // The procedure reports only through @count, which is read after execution. A
                // DBNull there leaves quantity at 0, the same as the inline branch.
                dalHelper.ExecuteNonQuery(cmd);
                if (paramArray[0].Value != DBNull.Value)
                {
                    quantity = (int)paramArray[0].Value;
                }

                return quantity;
            }
            else
            {
                int quantity = 0;
                // The store option Cust_PosSaleCheckStockType, trimmed, picks the stock source.
                // "1" recomputes this store's stock from documents into a fresh table. Any other
                // value reads the stored cstock tables. GetCustomerOptions must return a non-null
                // string, because Trim is called on its result directly.
                bool calcStkByConFlag = new GenericBusiness().GetCustomerOptions(customerId, "Cust_PosSaleCheckStockType").Trim() == "1";
                DataAccess dalHelper = new DataAccess();
                // Turned on before the recalculation, so the table that ReCalcStockByCustomer
                // returns and the SUM query below both go through this same helper. It is turned
                // off again once the query has run.
                dalHelper.ManualConnection = true;
                string tableName = string.Empty;
                if (calcStkByConFlag)
                {
                    // Recomputes this store's stock for the one goods number over the whole period
                    // from DateTime.MinValue up to now. The empty strings fill the customer-table
                    // and goods-table arguments, which the call at the end of this class uses for
                    // lists. The returned name is the table the SUM reads.
                    tableName = Torvoza.Fgs.DAL.Stock.ReCalcStockByCustomer(dalHelper, "", customerId, "", goodsId, DateTime.MinValue, DateTime.Now);
                }

                IDataParameter[] paramArray = new IDataParameter[5];
                paramArray[0] = dalHelper.AddParameter("@p1", DataAccess.DataType.Int);
                paramArray[0].Direction = ParameterDirection.Output;
                paramArray[1] = dalHelper.AddParameter("@p2", DataAccess.DataType.Text);
                paramArray[1].Value = customerId;
                paramArray[2] = dalHelper.AddParameter("@p3", DataAccess.DataType.Text);
                paramArray[2].Value = goodsId;
                paramArray[3] = dalHelper.AddParameter("@p4", DataAccess.DataType.Text);
                paramArray[3].Value = colorId;
                paramArray[4] = dalHelper.AddParameter("@p5", DataAccess.DataType.Text);
                paramArray[4].Value = longId;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                StringBuilder sb = new StringBuilder();
                if (calcStkByConFlag)
                {
                    // Reads the recomputed table directly. Its rows carry customer, goods, color
                    // and long code together, so no detail join is needed. The size column is
                    // quoted and the table name is placed inside brackets as returned.
                    sb.AppendLine(string.Format("SELECT @p1=SUM({0}) FROM [{1}] A", QuoteColumnName(sizeColumn), tableName));
                    sb.AppendLine(" WHERE A.Customer_ID=@p2 AND A.Goods_No=@p3 AND A.ColorID=@p4 AND A.Long=@p5");
                }
                else
                {
                    // Without recalculation the saved store stock is summed, joining cstock heads
                    // to cstockDetail on stockCode, in the same shape as the warehouse query at
                    // the top of the class.
                    sb.AppendLine(string.Format("SELECT @p1=SUM({0}) FROM cstock a", QuoteColumnName(sizeColumn)));
                    sb.AppendLine(" INNER JOIN cstockDetail b ON a.stockCode=b.stockCode");
                    sb.AppendLine(" WHERE a.customer_id=@p2 AND a.goods_no=@p3 AND b.colorid=@p4 AND b.long=@p5");
                }

                cmd.CommandText = sb.ToString();
                cmd.CommandType = CommandType.Text;
                cmd.Parameters = paramArray;

                dalHelper.ExecuteNonQuery(cmd);
                // Reset once the SUM has run, returning the helper to its default connection
                // handling before the output value is read.
                dalHelper.ManualConnection = false;
                if (paramArray[0].Value != DBNull.Value)
                {
                    quantity = (int)paramArray[0].Value;
                }

                // A success line goes to the I/O log only when business-method logging is switched
                // on globally. The strEx "2" branch above writes no such line.
                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCustomerStockByGoods()。");
                return quantity;
            }
        }
        #endregion

        #region 有库存的店铺商品表

        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetWarehouseStockByUser2(string userId, DataSet dsGoods)
        {
            // Starts as an empty array, so callers get a zero-length result, not null, both when
            // dsGoods is null or has no tables and when the procedure returns no rows.
            GoodsStock[] warehouseGoodsStock = new GoodsStock[0];

            if (dsGoods == null || dsGoods.Tables.Count <= 0)
            {
                return warehouseGoodsStock;
            }

            // The ## global temporary table created below must still exist when the procedure
            // reads it. So one connection is created and opened here, assigned to the helper for
            // every step, and closed in the finally block.
            DataAccess dbHelper = new DataAccess();
            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                // A fresh GUID with its hyphens removed gives a per-call name of ## followed by 32
                // hex digits, so concurrent calls do not collide on the global temporary table.
                string tempTableGoods = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                // SELECT TOP 0 ... INTO copies only the structure. The result is an empty table
                // with one goods_no column typed like goods.goods_no, so uploaded values get the
                // same type the procedure joins on.
                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 goods_no INTO [{0}] FROM goods", tempTableGoods));
                // The adapter selects from the empty temporary table. The SqlCommandBuilder
                // attached to it generates the INSERT command that Update needs, so it must be
                // created before Update even though the builder variable is not read again.
                IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableGoods), dbHelper.Connection);
                System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                DataSet dataSet = new DataSet();
                // Fill brings in the one-column schema and no rows. This gives a local table whose
                // added rows Update will then insert into the server table.
                adapter.Fill(dataSet);
                // Each input row's ItemArray is added as a new row, so the first table of dsGoods
                // must hold one column, the goods number. An array with more values than columns
                // makes Rows.Add throw. Zero input rows leave the temporary table empty.
                foreach (DataRow dr in dsGoods.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                // Update sends every added row as an INSERT through the builder's command, so the
                // temporary table is full before the procedure is called.
                adapter.Update(dataSet);

                IDataParameter[] paramArray = new IDataParameter[2];
                paramArray[0] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[0].Value = userId;
                paramArray[1] = dbHelper.AddParameter("@goodsTable", DataAccess.DataType.Text);
                // The procedure gets the temporary table's name as text, not its contents, and
                // reads the table itself over the same open connection.
                paramArray[1].Value = tempTableGoods;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_GetWarehouseGoodsStockByUser2";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetWarehouseGoodsStockByUser2(@userId:{0},@goodsTable:{1})。", userId, tempTableGoods));
                // Each result row becomes one GoodsStock. The result must contain every column
                // read below; a missing column makes the indexer throw. String fields go through
                // ToString, so a NULL name or code becomes an empty string.
                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    warehouseGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        warehouseGoodsStock[i] = new GoodsStock();
                        warehouseGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                        warehouseGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                        warehouseGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        warehouseGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        warehouseGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        warehouseGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        warehouseGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        warehouseGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        // Quantity is parsed from its text form only when non-null, so a NULL
                        // quantity keeps the GoodsStock default. A non-numeric value throws
                        // FormatException, and the finally block still closes the connection.
                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            warehouseGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetWarehouseGoodsStockByUser2(userId:{0},goodsTable:{1})。", userId, tempTableGoods));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on both success and failure. It returns the helper to its default
                // connection mode and closes the connection opened above.
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return warehouseGoodsStock;
        }

        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetWarehouseStockByUser3HasCustomerPrice(string userId, DataSet dsGoods,DataSet dsWarehouse, string customerId)
        {
            // Starts empty, so a null or table-less dsGoods, or a procedure with no rows, gives a
            // zero-length array. dsWarehouse is read below without a null check, so callers must
            // pass a DataSet with at least one table.
            GoodsStock[] warehouseGoodsStock = new GoodsStock[0];

            if (dsGoods == null || dsGoods.Tables.Count <= 0)
            {
                return warehouseGoodsStock;
            }

            DataAccess dbHelper = new DataAccess();
            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string goodsId = string.Empty;
                // A single goods row is treated as a search fragment rather than an exact number.
                // Its first column goes into goodsId, which switches the filling below to a
                // brand-filtered LIKE search. Zero or several rows leave goodsId empty, and the
                // rows are then copied exactly.
                if (dsGoods.Tables[0].Rows.Count == 1)
                {
                    goodsId = dsGoods.Tables[0].Rows[0][0].ToString();
                }

                string warehouseNo = string.Empty;
                if (dsWarehouse.Tables[0].Rows.Count == 1)
                {
                    warehouseNo = dsWarehouse.Tables[0].Rows[0][0].ToString();
                }

                string tempTableGoods = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 goods_no INTO [{0}] FROM goods", tempTableGoods));

                // With several goods rows, or none, the rows are copied verbatim through the
                // adapter, as in GetWarehouseStockByUser2. With one row the table is filled on the
                // server by the LIKE search in the else branch.
                if (string.IsNullOrEmpty(goodsId))
                {
                    IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableGoods), dbHelper.Connection);
                    System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    foreach (DataRow dr in dsGoods.Tables[0].Rows)
                    {
                        dataSet.Tables[0].Rows.Add(dr.ItemArray);
                    }
                    adapter.Update(dataSet);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // Inserts all goods whose number contains @GoodsNo when the user has a
                    // RightBrand row with the '全部' brand value. Otherwise only matching goods of
                    // the brands granted to the user go in. With @GoodsNo "A12", goods "A12",
                    // "XA123" and "A12B" all match.
                    sb.Append("IF EXISTS (SELECT * FROM RightBrand WHERE UserNo=@UserNo AND Brand='全部')");
                    sb.AppendLine();
                    sb.AppendFormat("INSERT INTO [{0}] (Goods_No) SELECT Goods_No FROM Goods WHERE Goods_No LIKE '%'+@GoodsNo+'%'", tempTableGoods);
                    sb.AppendLine();
                    // DISTINCT keeps each goods number once even if the join finds several
                    // RightBrand rows for the same user and brand.
                    sb.AppendFormat("ELSE INSERT INTO [{0}] (Goods_No) SELECT DISTINCT g.Goods_No FROM Goods g", tempTableGoods);
                    sb.AppendLine();
                    sb.AppendLine("INNER JOIN RightBrand rb ON g.Brand=rb.Brand");
                    sb.Append("WHERE rb.UserNo=@UserNo AND Goods_No LIKE '%'+@GoodsNo+'%'");

                    DataAccess.CommandStruct cmdGoods = new DataAccess.CommandStruct();
                    cmdGoods.CommandText = sb.ToString();
                    cmdGoods.CommandType = CommandType.Text;
                    cmdGoods.Parameters = new IDataParameter[2];
                    cmdGoods.Parameters[0] = dbHelper.AddParameter("@UserNo", DataAccess.DataType.Text);
                    // A null userId is bound as an empty string, so the parameter always carries a
                    // value.
                    cmdGoods.Parameters[0].Value = userId ?? string.Empty;
                    cmdGoods.Parameters[1] = dbHelper.AddParameter("@GoodsNo", DataAccess.DataType.Text);
                    cmdGoods.Parameters[1].Value = goodsId;
                    dbHelper.ExecuteNonQuery(cmdGoods);
                }

                // A second, separately named temporary table receives the warehouse numbers from
                // dsWarehouse. It follows the same empty-copy, Fill and Update sequence as the
                // goods table. The first column of dsWarehouse's first table must hold the
                // warehouse number.
                string tempTableWarehouse = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 Warehouse_No INTO [{0}] FROM Warehouse", tempTableWarehouse));

                IDataAdapter warehouseAdapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableWarehouse), dbHelper.Connection);
                // A new builder is attached to the warehouse adapter. Without it, Update would
                // have no INSERT command for this adapter.
                System.Data.Common.DbCommandBuilder warehouseBuilder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)warehouseAdapter);
                DataSet warehouseDataSet = new DataSet();
                warehouseAdapter.Fill(warehouseDataSet);
                foreach (DataRow dr in dsWarehouse.Tables[0].Rows)
                {
                    warehouseDataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                warehouseAdapter.Update(warehouseDataSet);

                // The procedure receives both temporary table names together with userId and
                // customerId. Both tables must be filled before this call, because the procedure
                // reads them when it runs.
                IDataParameter[] paramArray = new IDataParameter[4];
                paramArray[0] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[0].Value = userId;
                paramArray[1] = dbHelper.AddParameter("@goodsTable", DataAccess.DataType.Text);
                paramArray[1].Value = tempTableGoods;
                paramArray[2] = dbHelper.AddParameter("@WarehouseTable", DataAccess.DataType.Text);
                paramArray[2].Value = tempTableWarehouse;
                paramArray[3] = dbHelper.AddParameter("@CustomerId", DataAccess.DataType.Text);
                paramArray[3].Value = customerId;

                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_GetWarehouseGoodsStockByUser2HasCustomerPrice";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetWarehouseGoodsStockByUser2(@userId:{0},@goodsTable:{1})。", userId, tempTableGoods));
                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    warehouseGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        warehouseGoodsStock[i] = new GoodsStock();
                        warehouseGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                        warehouseGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                        warehouseGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        warehouseGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        warehouseGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        warehouseGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        warehouseGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        warehouseGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            warehouseGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());

                        // Unlike the plain warehouse queries, this result also carries RetailPrice
                        // and DpPrice. Each is parsed through its text form only when non-null, so
                        // a NULL price keeps the GoodsStock default.
                        if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                            warehouseGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());

                        if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                            warehouseGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());
                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetWarehouseGoodsStockByUser3(userId:{0},goodsTable:{1})。", userId, tempTableGoods));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return warehouseGoodsStock;
        }

        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetWarehouseStockByUser3(string userId, DataSet dsGoods,DataSet dsWarehouse)
        {
            // Same shape as GetWarehouseStockByUser2 but also uploads dsWarehouse into its own
            // temporary table and passes @WarehouseTable. There is no single-row LIKE path: goods
            // rows are always copied exactly. dsWarehouse must be non-null with at least one
            // table.
            GoodsStock[] warehouseGoodsStock = new GoodsStock[0];

            if (dsGoods == null || dsGoods.Tables.Count <= 0)
            {
                return warehouseGoodsStock;
            }

            DataAccess dbHelper = new DataAccess();
            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string tempTableGoods = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 goods_no INTO [{0}] FROM goods", tempTableGoods));
                IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableGoods), dbHelper.Connection);
                System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow dr in dsGoods.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                adapter.Update(dataSet);

                string tempTableWarehouse = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 Warehouse_No INTO [{0}] FROM Warehouse", tempTableWarehouse));
                // The adapter, builder and DataSet variables are reused for the warehouse table. A
                // new SqlCommandBuilder has to be attached to the new adapter, or its Update would
                // have no INSERT command.
                adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableWarehouse), dbHelper.Connection);
                builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow dr in dsWarehouse.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                adapter.Update(dataSet);

                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[0].Value = userId;
                paramArray[1] = dbHelper.AddParameter("@goodsTable", DataAccess.DataType.Text);
                paramArray[1].Value = tempTableGoods;
                paramArray[2] = dbHelper.AddParameter("@WarehouseTable", DataAccess.DataType.Text);
                paramArray[2].Value = tempTableWarehouse;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                // Calls the same procedure name as GetWarehouseStockByUser2, here with a third
                // parameter naming the warehouse table.
                cmd.CommandText = "pn_GetWarehouseGoodsStockByUser2";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetWarehouseGoodsStockByUser2(@userId:{0},@goodsTable:{1})。", userId, tempTableGoods));
                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    warehouseGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        warehouseGoodsStock[i] = new GoodsStock();
                        warehouseGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                        warehouseGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                        warehouseGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        warehouseGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        warehouseGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        warehouseGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        warehouseGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        warehouseGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            warehouseGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetWarehouseGoodsStockByUser3(userId:{0},goodsTable:{1})。", userId, tempTableGoods));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return warehouseGoodsStock;
        }


        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetWarehouseStockByUser(string userId, string goodsId)
        {
            // Single-goods variant. It builds no temporary tables, so it relies on the helper's
            // ordinary connection handling, and goodsId goes straight to
            // pn_GetWarehouseGoodsStockByUser.
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[2];
            paramArray[0] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[0].Value = userId;
            paramArray[1] = dalHelper.AddParameter("@goodsId", DataAccess.DataType.Text);
            paramArray[1].Value = goodsId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetWarehouseGoodsStockByUser";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetWarehouseGoodsStockByUser(@userId:{0},@goodsId:{1})。", userId, goodsId));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            // Zero rows leave this empty array as the result, so callers never receive null.
            GoodsStock[] warehouseGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                warehouseGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    warehouseGoodsStock[i] = new GoodsStock();
                    warehouseGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    warehouseGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    warehouseGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    warehouseGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    warehouseGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    warehouseGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    warehouseGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    warehouseGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        warehouseGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetWarehouseStockByUser(userId:{0},goodsId:{1})。", userId, goodsId));
            return warehouseGoodsStock;
        }


        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerStockByUser2(string customerId, string userId, DataSet dsGoods, string strEx)
        {
            // Store-side counterpart of GetWarehouseStockByUser3HasCustomerPrice without a
            // warehouse table. Goods are uploaded to a temporary table, or found by LIKE when
            // dsGoods holds exactly one row. Then a store procedure chosen by strEx returns stock
            // and prices per store.
            GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dsGoods == null || dsGoods.Tables.Count <= 0)
            {
                return customerGoodsStock;
            }

            DataAccess dbHelper = new DataAccess();
            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string goodsId = string.Empty;
                // Exactly one goods row turns its first value into the LIKE fragment for the
                // brand-filtered fill below. Any other row count means the rows are copied
                // exactly.
                if (dsGoods.Tables[0].Rows.Count == 1)
                {
                    goodsId = dsGoods.Tables[0].Rows[0][0].ToString();
                }

                string tempTableGoods = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 goods_no INTO [{0}] FROM goods", tempTableGoods));
                if (string.IsNullOrEmpty(goodsId))
                {
                    IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableGoods), dbHelper.Connection);
                    System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    foreach (DataRow dr in dsGoods.Tables[0].Rows)
                    {
                        dataSet.Tables[0].Rows.Add(dr.ItemArray);
                    }
                    adapter.Update(dataSet);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("IF EXISTS (SELECT * FROM RightBrand WHERE UserNo=@UserNo AND Brand='全部')");
                    sb.AppendLine();
                    sb.AppendFormat("INSERT INTO [{0}] (Goods_No) SELECT Goods_No FROM Goods WHERE Goods_No LIKE '%'+@GoodsNo+'%'", tempTableGoods);
                    sb.AppendLine();
                    sb.AppendFormat("ELSE INSERT INTO [{0}] (Goods_No) SELECT DISTINCT g.Goods_No FROM Goods g", tempTableGoods);
                    sb.AppendLine();
                    sb.AppendLine("INNER JOIN RightBrand rb ON g.Brand=rb.Brand");
                    sb.Append("WHERE rb.UserNo=@UserNo AND Goods_No LIKE '%'+@GoodsNo+'%'");

                    DataAccess.CommandStruct cmdGoods = new DataAccess.CommandStruct();
                    cmdGoods.CommandText = sb.ToString();
                    cmdGoods.CommandType = CommandType.Text;
                    cmdGoods.Parameters = new IDataParameter[2];
                    cmdGoods.Parameters[0] = dbHelper.AddParameter("@UserNo", DataAccess.DataType.Text);
                    cmdGoods.Parameters[0].Value = userId ?? string.Empty;
                    cmdGoods.Parameters[1] = dbHelper.AddParameter("@GoodsNo", DataAccess.DataType.Text);
                    cmdGoods.Parameters[1].Value = goodsId;
                    dbHelper.ExecuteNonQuery(cmdGoods);
                }

                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dbHelper.AddParameter("@customerId", DataAccess.DataType.Text);
                paramArray[0].Value = customerId;
                paramArray[1] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[1].Value = userId;
                paramArray[2] = dbHelper.AddParameter("@goodsTable", DataAccess.DataType.Text);
                paramArray[2].Value = tempTableGoods;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                // strEx "2" selects the Ex procedure; any other value, null included, uses the
                // standard one. Both must return the store columns plus RetailPrice and DpPrice
                // read below.
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCustomerGoodsStockByUser2Ex";
                else
                    cmd.CommandText = "pn_GetCustomerGoodsStockByUser2";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    customerGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        customerGoodsStock[i] = new GoodsStock();
                        // Store rows carry CustomerId and CustomerAbbrev instead of warehouse
                        // fields, so WarehouseId and WarehouseName stay unset here.
                        customerGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                        customerGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                        customerGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        customerGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        customerGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        customerGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        customerGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        customerGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            customerGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());

                        if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                            customerGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());

                        if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                            customerGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());
                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerStockByUser2(customerId:{0},userId:{1},goodsTable:{2})。", customerId, userId, tempTableGoods));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return customerGoodsStock;
        }

        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerStockByUser(string customerId, string userId, string goodsId)
        {
            // Single-goods store query with no temporary tables. The store, user and goods number
            // go straight to the procedure, and rows map to the store fields without prices.
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[3];
            paramArray[0] = dalHelper.AddParameter("@customerId", DataAccess.DataType.Text);
            paramArray[0].Value = customerId;
            paramArray[1] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[1].Value = userId;
            paramArray[2] = dalHelper.AddParameter("@goodsId", DataAccess.DataType.Text);
            paramArray[2].Value = goodsId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerGoodsStockByUser";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetCustomerGoodsStockByUser(@customerId:{0},@userId:{1},@goodsId:{2})。", customerId, userId, goodsId));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                customerGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    customerGoodsStock[i] = new GoodsStock();
                    customerGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    customerGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    customerGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    customerGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    customerGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    customerGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    customerGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    customerGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        customerGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerStockByUser(customerId:{0},userId:{1},goodsId:{2})。", customerId, userId, goodsId));
            return customerGoodsStock;
        }

        #endregion

        #region 有库存的店铺组商品表
        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerGroupStockByCustomer2(string customerId, string userId, DataSet dsGoods, string strEx)
        {
            // Store-group version of GetCustomerStockByUser2. It uses the same goods upload or
            // single-row LIKE fill, then a group procedure chosen by strEx. Its row mapping
            // tolerates NULL in every column.
            GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dsGoods == null || dsGoods.Tables.Count <= 0)
            {
                return customerGoodsStock;
            }

            DataAccess dbHelper = new DataAccess();

            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string goodsId = string.Empty;
                if (dsGoods.Tables[0].Rows.Count == 1)
                {
                    goodsId = dsGoods.Tables[0].Rows[0][0].ToString();
                }

                string tempTableGoods = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 goods_no INTO [{0}] FROM goods", tempTableGoods));
                if (string.IsNullOrEmpty(goodsId))
                {
                    IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableGoods), dbHelper.Connection);
                    System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    foreach (DataRow dr in dsGoods.Tables[0].Rows)
                    {
                        dataSet.Tables[0].Rows.Add(dr.ItemArray);
                    }
                    adapter.Update(dataSet);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("IF EXISTS (SELECT * FROM RightBrand WHERE UserNo=@UserNo AND Brand='全部')");
                    sb.AppendLine();
                    sb.AppendFormat("INSERT INTO [{0}] (Goods_No) SELECT Goods_No FROM Goods WHERE Goods_No LIKE '%'+@GoodsNo+'%'", tempTableGoods);
                    sb.AppendLine();
                    sb.AppendFormat("ELSE INSERT INTO [{0}] (Goods_No) SELECT DISTINCT g.Goods_No FROM Goods g", tempTableGoods);
                    sb.AppendLine();
                    sb.AppendLine("INNER JOIN RightBrand rb ON g.Brand=rb.Brand");
                    sb.Append("WHERE rb.UserNo=@UserNo AND Goods_No LIKE '%'+@GoodsNo+'%'");

                    DataAccess.CommandStruct cmdGoods = new DataAccess.CommandStruct();
                    cmdGoods.CommandText = sb.ToString();
                    cmdGoods.CommandType = CommandType.Text;
                    cmdGoods.Parameters = new IDataParameter[2];
                    cmdGoods.Parameters[0] = dbHelper.AddParameter("@UserNo", DataAccess.DataType.Text);
                    cmdGoods.Parameters[0].Value = userId ?? string.Empty;
                    cmdGoods.Parameters[1] = dbHelper.AddParameter("@GoodsNo", DataAccess.DataType.Text);
                    cmdGoods.Parameters[1].Value = goodsId;
                    dbHelper.ExecuteNonQuery(cmdGoods);
                }

                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dbHelper.AddParameter("@customerId", DataAccess.DataType.Text);
                paramArray[0].Value = customerId;
                paramArray[1] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[1].Value = userId;
                paramArray[2] = dbHelper.AddParameter("@goodsTable", DataAccess.DataType.Text);
                paramArray[2].Value = tempTableGoods;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCustomerGroupStockByCustomer2Ex";
                else
                    cmd.CommandText = "pn_GetCustomerGroupStockByCustomer2";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    customerGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        customerGoodsStock[i] = new GoodsStock();
                        // Each column is copied only when it is neither null nor DBNull. A NULL
                        // value therefore leaves the property at its GoodsStock default instead of
                        // becoming the empty string that ToString on DBNull would give.
                        object obj = dt.Rows[i]["customerId"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].CustomerId = obj.ToString();
                        }
                        obj = dt.Rows[i]["customerAbbrev"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].CustomerAbbrev = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsId"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsId = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsName"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsName = obj.ToString();
                        }
                        // Looked up as "ColorId" where other methods use "colorId". DataTable
                        // column lookup falls back to a case-insensitive match, so this finds the
                        // column when only one name differs just by case.
                        obj = dt.Rows[i]["ColorId"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].ColorId = obj.ToString();
                        }
                        obj = dt.Rows[i]["colorName"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].ColorName = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsLong"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsLong = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsSize"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsSize = obj.ToString();
                        }
                        // Quantity and both prices are parsed from text. A non-numeric value
                        // throws FormatException out of the method, after the finally block has
                        // closed the connection.
                        obj = dt.Rows[i]["quantity"];
                        if (!(obj == null || obj == System.DBNull.Value))
                            customerGoodsStock[i].Quantity = int.Parse(obj.ToString());
                        obj = dt.Rows[i]["RetailPrice"];
                        if (!(obj == null || obj == System.DBNull.Value))
                            customerGoodsStock[i].RetailPrice = decimal.Parse(obj.ToString());
                        obj = dt.Rows[i]["DpPrice"];
                        if (!(obj == null || obj == System.DBNull.Value))
                            customerGoodsStock[i].DpPrice = decimal.Parse(obj.ToString());
                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerStockByUser2(customerId:{0},userId:{1},goodsTable:{2})。", customerId, userId, tempTableGoods));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return customerGoodsStock;
        }

        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerStockByCustomer2(string userId, DataSet dsGoods, DataSet dsCustomer, string strEx)
        {
            // Takes both goods and customers as DataSets and uploads each into its own temporary
            // table. There is no single-row LIKE path. dsCustomer is read without a null check, so
            // it must contain a first table whose first column is the customer ID.
            GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dsGoods == null || dsGoods.Tables.Count <= 0)
            {
                return customerGoodsStock;
            }

            DataAccess dbHelper = new DataAccess();
            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string tempTableGoods = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 goods_no INTO [{0}] FROM goods", tempTableGoods));
                IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableGoods), dbHelper.Connection);
                System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow dr in dsGoods.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                adapter.Update(dataSet);

                // The customer temporary table copies Customer.Customer_ID's structure and is
                // filled through a freshly attached builder, in the same sequence as the goods
                // table above.
                string tempTableCustomer = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 Customer_ID INTO [{0}] FROM Customer", tempTableCustomer));
                adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableCustomer), dbHelper.Connection);
                builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow dr in dsCustomer.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                adapter.Update(dataSet);

                IDataParameter[] paramArray = new IDataParameter[3];
                // @CustomerTable names the uploaded store list. No single @customerId is sent, so
                // the store set comes only from that table.
                paramArray[0] = dbHelper.AddParameter("@CustomerTable", DataAccess.DataType.Text);
                paramArray[0].Value = tempTableCustomer;
                paramArray[1] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[1].Value = userId;
                paramArray[2] = dbHelper.AddParameter("@goodsTable", DataAccess.DataType.Text);
                paramArray[2].Value = tempTableGoods;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCustomerStockByCustomer2Ex";
                else
                    cmd.CommandText = "pn_GetCustomerStockByCustomer2";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    customerGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        customerGoodsStock[i] = new GoodsStock();
                        object obj = dt.Rows[i]["customerId"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].CustomerId = obj.ToString();
                        }
                        obj = dt.Rows[i]["customerAbbrev"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].CustomerAbbrev = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsId"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsId = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsName"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsName = obj.ToString();
                        }
                        obj = dt.Rows[i]["ColorId"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].ColorId = obj.ToString();
                        }
                        obj = dt.Rows[i]["colorName"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].ColorName = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsLong"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsLong = obj.ToString();
                        }
                        obj = dt.Rows[i]["goodsSize"];
                        if (!(obj == null || obj == System.DBNull.Value))
                        {
                            customerGoodsStock[i].GoodsSize = obj.ToString();
                        }
                        obj = dt.Rows[i]["quantity"];
                        if (!(obj == null || obj == System.DBNull.Value))
                            customerGoodsStock[i].Quantity = int.Parse(obj.ToString());
                        obj = dt.Rows[i]["RetailPrice"];
                        if (!(obj == null || obj == System.DBNull.Value))
                            customerGoodsStock[i].RetailPrice = decimal.Parse(obj.ToString());
                        obj = dt.Rows[i]["DpPrice"];
                        if (!(obj == null || obj == System.DBNull.Value))
                            customerGoodsStock[i].DpPrice = decimal.Parse(obj.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return customerGoodsStock;
        }

        /// <summary>
        /// 指定店铺和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerGroupStockByCustomer(string customerId, string userId, string goodsId)
        {
            // Single-goods store-group query. The store ID, user and goods number go straight to
            // the procedure. Fields map through ToString, so NULL text comes back as an empty
            // string.
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[3];
            paramArray[0] = dalHelper.AddParameter("@customerId", DataAccess.DataType.Text);
            paramArray[0].Value = customerId;
            paramArray[1] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[1].Value = userId;
            paramArray[2] = dalHelper.AddParameter("@goodsId", DataAccess.DataType.Text);
            paramArray[2].Value = goodsId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerGroupStockByCustomer";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetCustomerGroupStockByCustomer(@customerId:{0},@userId:{1},@goodsId:{2})。", customerId, userId, goodsId));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                customerGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    customerGoodsStock[i] = new GoodsStock();
                    customerGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    customerGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    customerGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    customerGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    customerGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    customerGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    customerGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    customerGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        customerGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerGroupStockByCustomer(customerId:{0},userId:{1},goodsId:{2})。", customerId, userId, goodsId));
            return customerGoodsStock;
        }

        /// <summary>
        /// 指定店铺组和仓库查询指定user商品的库存
        /// </summary>
        /// <param name="customerGroup">店铺组</param>
        /// <param name="userId">user编号</param>
        /// <param name="goodsId">商品编号</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerGoodsStockByGroup(string customerGroup, string userId, string goodsId)
        {
            // Like GetCustomerGroupStockByCustomer but keyed by a group value instead of a store
            // ID. No temporary table is involved.
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[3];
            paramArray[0] = dalHelper.AddParameter("@customerGroup", DataAccess.DataType.Text);
            paramArray[0].Value = customerGroup;
            paramArray[1] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[1].Value = userId;
            paramArray[2] = dalHelper.AddParameter("@goodsId", DataAccess.DataType.Text);
            paramArray[2].Value = goodsId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerGoodsStockByGroup";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetCustomerGoodsStockByGroup(@customerGroup:{0},@userId:{1},@goodsId:{2})。", customerGroup, userId, goodsId));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                customerGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    customerGoodsStock[i] = new GoodsStock();
                    customerGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    customerGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    customerGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    customerGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    customerGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    customerGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    customerGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    customerGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        customerGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerGoodsStockByGroup(customerGroup:{0},userId:{1},goodsId:{2})。", customerGroup, userId, goodsId));
            return customerGoodsStock;
        }
        #endregion

        #region 有库存的条码商品表

        /// <summary>
        /// 指定user条码查询商品的库存,包括在指定user有查询权限的仓库
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetWarehouseBarcodeStockByUser(string userId, string barcode)
        {
            // Barcode lookup across warehouses. The barcode goes straight to the procedure, and
            // each returned row also carries the barcode it matched.
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[2];
            paramArray[0] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[0].Value = userId;
            paramArray[1] = dalHelper.AddParameter("@barcode", DataAccess.DataType.Text);
            paramArray[1].Value = barcode;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetWarehouseBarcodeStockByUser";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetWarehouseBarcodeStockByUser(@userId:{0},@barcode:{1})。", userId, barcode));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            GoodsStock[] barcodeGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    barcodeGoodsStock[i] = new GoodsStock();
                    barcodeGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    barcodeGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                    barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetWarehouseBarcodeStockByUser(userId:{0},barcode:{1})。", userId, barcode));
            return barcodeGoodsStock;
        }

        /// <summary>
        /// With QueryGoodsStockByBarcode set, the barcode is first resolved to goods numbers and
        /// the goods-based warehouse query is reused. Otherwise dsWarehouse is uploaded and a
        /// barcode procedure returns rows with prices.
        /// </summary>
        public LorsaTix.Base.GoodsStock[] GetWarehouseBarcodeStockByUser2HasCustomerPrice(string userId, string barcode, DataSet dsWarehouse, string customerId, bool QueryGoodsStockByBarcode)
        {
            if (QueryGoodsStockByBarcode)
            {
                DataAccess da = new DataAccess();
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                // Fetches every Goods_No linked to the barcode. One row makes
                // GetWarehouseStockByUser3HasCustomerPrice search goods whose numbers contain it,
                // several rows are copied exactly, and no rows give an empty goods table and an
                // empty result.
                cmd.CommandText = "SELECT Goods_No FROM Barcode WHERE Barcode=@Barcode";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters = new IDataParameter[1];
                cmd.Parameters[0] = da.AddParameter("Barcode", DataAccess.DataType.Text);
                cmd.Parameters[0].Value = barcode;
                DataSet dsGoods = da.ExecuteQueryDataSet(cmd);
                // Delegating keeps one code path for the price columns; dsWarehouse and customerId
                // pass through unchanged.
                return GetWarehouseStockByUser3HasCustomerPrice(userId, dsGoods, dsWarehouse, customerId);
            }
            else
            {
                LorsaTix.Base.GoodsStock[] barcodeGoodsStock = new GoodsStock[0];

                DataAccess dbHelper = new DataAccess();

                try
                {
                    dbHelper.ManualConnection = true;
                    dbHelper.Connection = dbHelper.NewConnection();
                    dbHelper.Open();

                    // Only warehouses need a temporary table in this branch, because the barcode
                    // is a scalar parameter.
                    string tempTableWarehouse = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                    dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 Warehouse_No INTO [{0}] FROM Warehouse", tempTableWarehouse));
                    IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableWarehouse), dbHelper.Connection);
                    System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                    DataSet dataSet = new DataSet();
                    adapter.Fill(dataSet);
                    foreach (DataRow dr in dsWarehouse.Tables[0].Rows)
                    {
                        dataSet.Tables[0].Rows.Add(dr.ItemArray);
                    }
                    adapter.Update(dataSet);

                    IDataParameter[] paramArray = new IDataParameter[4];
                    paramArray[0] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                    paramArray[0].Value = userId;
                    paramArray[1] = dbHelper.AddParameter("@barcode", DataAccess.DataType.Text);
                    paramArray[1].Value = barcode;
                    paramArray[2] = dbHelper.AddParameter("@WarehouseTable", DataAccess.DataType.Text);
                    paramArray[2].Value = tempTableWarehouse;
                    paramArray[3] = dbHelper.AddParameter("@CustomerId", DataAccess.DataType.Text);
                    paramArray[3].Value = customerId;

                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = "pn_GetWarehouseBarcodeStockByUserHasCustomerPrice";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters = paramArray;

                    DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                    if (dt.Rows.Count >= 1)
                    {
                        barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            barcodeGoodsStock[i] = new GoodsStock();
                            barcodeGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                            barcodeGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                            barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                            barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                            barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                            barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                            barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                            barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                            barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                            if (dt.Rows[i]["quantity"] != DBNull.Value)
                                barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());

                            if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                                barcodeGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());

                            if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                                barcodeGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    dbHelper.ManualConnection = false;
                    dbHelper.Close();
                }

                return barcodeGoodsStock;
            }
        }

        /// <summary>
        /// 指定user条码查询商品的库存,包括在指定user有查询权限的仓库
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetWarehouseBarcodeStockByUser2(string userId, string barcode,DataSet dsWarehouse)
        {
            // Barcode query limited to the uploaded warehouses. dsWarehouse must be non-null with
            // a first table whose first column is the warehouse number. Only DpPrice is read from
            // the result, so RetailPrice keeps its default.
            LorsaTix.Base.GoodsStock[] barcodeGoodsStock = new GoodsStock[0];

            DataAccess dbHelper = new DataAccess();

            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string tempTableWarehouse = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 Warehouse_No INTO [{0}] FROM Warehouse", tempTableWarehouse));
                IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableWarehouse), dbHelper.Connection);
                System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow dr in dsWarehouse.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                adapter.Update(dataSet);

                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[0].Value = userId;
                paramArray[1] = dbHelper.AddParameter("@barcode", DataAccess.DataType.Text);
                paramArray[1].Value = barcode;
                paramArray[2] = dbHelper.AddParameter("@WarehouseTable", DataAccess.DataType.Text);
                paramArray[2].Value = tempTableWarehouse;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_GetWarehouseBarcodeStockByUser";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetWarehouseBarcodeStockByUser(@userId:{0},@barcode:{1})。", userId, barcode));
                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        barcodeGoodsStock[i] = new GoodsStock();
                        barcodeGoodsStock[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                        barcodeGoodsStock[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                        barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                        barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());

                        if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                            barcodeGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());
                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetWarehouseBarcodeStockByUser(userId:{0},barcode:{1})。", userId, barcode));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return barcodeGoodsStock;
        }


        /// <summary>
        /// 指定user和店铺条码查询库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerBarcodeStockByUser(string customerId, string userId, string barcode, string strEx, bool QueryGoodsStockByBarcode)
        {
            // Store-side barcode lookup with the same two modes as the warehouse variant. It
            // either resolves the barcode to goods and delegates to GetCustomerStockByUser2, or
            // passes the barcode to a procedure chosen by strEx.
            DataAccess dalHelper = new DataAccess();
            if (QueryGoodsStockByBarcode)
            {
                DataAccess da = new DataAccess();
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "SELECT Goods_No FROM Barcode WHERE Barcode=@Barcode";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters = new IDataParameter[1];
                cmd.Parameters[0] = da.AddParameter("Barcode", DataAccess.DataType.Text);
                cmd.Parameters[0].Value = barcode;
                DataSet dsGoods = da.ExecuteQueryDataSet(cmd);
                // strEx is passed on, so the delegated query picks the matching Ex or standard
                // procedure.
                return GetCustomerStockByUser2(customerId, userId, dsGoods, strEx);
            }
            else
            {
                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dalHelper.AddParameter("@customerId", DataAccess.DataType.Text);
                paramArray[0].Value = customerId;
                paramArray[1] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[1].Value = userId;
                paramArray[2] = dalHelper.AddParameter("@barcode", DataAccess.DataType.Text);
                paramArray[2].Value = barcode;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                // strEx "2" selects pn_GetCustomerBarcodeStockByUser2; any other value uses
                // pn_GetCustomerBarcodeStockByUser. Both must return barcode, store fields and
                // both prices.
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCustomerBarcodeStockByUser2";
                else
                    cmd.CommandText = "pn_GetCustomerBarcodeStockByUser";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetCustomerBarcodeStockByUser(@customerId:{0},@userId:{1},@barcode:{2})。", customerId, userId, barcode));
                DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
                GoodsStock[] barcodeGoodsStock = new GoodsStock[0];
                if (dt.Rows.Count >= 1)
                {
                    barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        barcodeGoodsStock[i] = new GoodsStock();
                        barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                        barcodeGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                        barcodeGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                        barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());

                        if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                            barcodeGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());

                        if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                            barcodeGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());

                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerBarcodeStockByUser(customerId:{0},userId:{1},barcode:{2})。", customerId, userId, barcode));
                return barcodeGoodsStock;
            }
        }

        /// <summary>
        /// 指定群组和条码查询库存
        /// </summary>
        /// <param name="customerGroup">群组</param>
        /// <param name="userId">user编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerBarcodeStockByGroup(string customerGroup, string userId, string barcode)
        {
            // Barcode lookup for a store group passed as a plain value. Rows map to store fields
            // plus the barcode, without prices.
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[3];
            paramArray[0] = dalHelper.AddParameter("@customerGroup", DataAccess.DataType.Text);
            paramArray[0].Value = customerGroup;
            paramArray[1] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[1].Value = userId;
            paramArray[2] = dalHelper.AddParameter("@barcode", DataAccess.DataType.Text);
            paramArray[2].Value = barcode;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerBarcodeStockByGroup";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetCustomerBarcodeStockByGroup(@customerGroup:{0},@userId:{1},@barcode:{2})。", customerGroup, userId, barcode));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            GoodsStock[] barcodeGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    barcodeGoodsStock[i] = new GoodsStock();
                    barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                    barcodeGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    barcodeGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerBarcodeStockByGroup(customerGroup:{0},userId:{1},barcode:{2})。", customerGroup, userId, barcode));
            return barcodeGoodsStock;
        }
        #endregion

        #region 有库存的店铺组条码商品表
        /// <summary>
        /// 指定user和店铺条码查询库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerGroupBarcodeStockByCustomer(string customerId, string userId, string barcode, string strEx, bool QueryGoodsStockByBarcode)
        {
            // Store-group barcode query with two modes. It either resolves and delegates to
            // GetCustomerGroupStockByCustomer2, or calls a direct procedure chosen by strEx that
            // also returns prices.
            DataAccess dalHelper = new DataAccess();

            if (QueryGoodsStockByBarcode)
            {
                DataAccess da = new DataAccess();
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "SELECT Goods_No FROM Barcode WHERE Barcode=@Barcode";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters = new IDataParameter[1];
                cmd.Parameters[0] = da.AddParameter("Barcode", DataAccess.DataType.Text);
                cmd.Parameters[0].Value = barcode;
                DataSet dsGoods = da.ExecuteQueryDataSet(cmd);
                // The resolved goods DataSet follows the same rule as elsewhere: one goods number
                // is searched with LIKE, several are matched exactly.
                return GetCustomerGroupStockByCustomer2(customerId, userId, dsGoods, strEx);
            }
            else
            {
                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dalHelper.AddParameter("@customerId", DataAccess.DataType.Text);
                paramArray[0].Value = customerId;
                paramArray[1] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[1].Value = userId;
                paramArray[2] = dalHelper.AddParameter("@barcode", DataAccess.DataType.Text);
                paramArray[2].Value = barcode;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCustomerGroupBarcodeStockByCustomer2";
                else
                    cmd.CommandText = "pn_GetCustomerGroupBarcodeStockByCustomer";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetCustomerGroupBarcodeStockByCustomer(@customerId:{0},@userId:{1},@barcode:{2})。", customerId, userId, barcode));
                DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
                GoodsStock[] barcodeGoodsStock = new GoodsStock[0];
                if (dt.Rows.Count >= 1)
                {
                    barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        barcodeGoodsStock[i] = new GoodsStock();
                        barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                        barcodeGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                        barcodeGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                        barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());

                        if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                            barcodeGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());

                        if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                            barcodeGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());

                    }
                }

                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetCustomerGroupBarcodeStockByCustomer(customerId:{0},userId:{1},barcode:{2})。", customerId, userId, barcode));
                return barcodeGoodsStock;
            }
        }

        /// <summary>
        /// 指定user和店铺条码查询库存
        /// </summary>
        /// <param name="userId">user编号</param>
        /// <param name="customerId">店铺编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public LorsaTix.Base.GoodsStock[] GetCustomerBarcodeStockByCustomer(string userId, string barcode, DataSet dsCustomer, string strEx)
        {
            // Barcode query over an uploaded store list. It returns no prices, and dsCustomer must
            // be non-null with a first table holding customer IDs in its first column.
            GoodsStock[] barcodeGoodsStock = new GoodsStock[0];
            DataAccess dbHelper = new DataAccess();
            try
            {
                dbHelper.ManualConnection = true;
                dbHelper.Connection = dbHelper.NewConnection();
                dbHelper.Open();

                string tempTableCustomer = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                dbHelper.ExecuteNonQuery(string.Format("SELECT TOP 0 Customer_ID INTO [{0}] FROM Customer", tempTableCustomer));
                IDataAdapter adapter = dbHelper.NewDataAdapater(string.Format("SELECT * FROM [{0}]", tempTableCustomer), dbHelper.Connection);
                System.Data.Common.DbCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adapter);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow dr in dsCustomer.Tables[0].Rows)
                {
                    dataSet.Tables[0].Rows.Add(dr.ItemArray);
                }
                adapter.Update(dataSet);

                IDataParameter[] paramArray = new IDataParameter[3];
                paramArray[0] = dbHelper.AddParameter("@CustomerTable", DataAccess.DataType.Text);
                paramArray[0].Value = tempTableCustomer;
                paramArray[1] = dbHelper.AddParameter("@userId", DataAccess.DataType.Text);
                paramArray[1].Value = userId;
                paramArray[2] = dbHelper.AddParameter("@barcode", DataAccess.DataType.Text);
                paramArray[2].Value = barcode;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCustomerBarcodeStockByCustomer2";
                else
                    cmd.CommandText = "pn_GetCustomerBarcodeStockByCustomer";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                DataTable dt = dbHelper.ExecuteQueryDataTable(cmd);
                if (dt.Rows.Count >= 1)
                {
                    barcodeGoodsStock = new GoodsStock[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        barcodeGoodsStock[i] = new GoodsStock();
                        barcodeGoodsStock[i].Barcode = dt.Rows[i]["barcode"].ToString();
                        barcodeGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                        barcodeGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                        barcodeGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                        barcodeGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                        barcodeGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                        barcodeGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                        barcodeGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                        barcodeGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                        if (dt.Rows[i]["quantity"] != DBNull.Value)
                            barcodeGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dbHelper.ManualConnection = false;
                dbHelper.Close();
            }

            return barcodeGoodsStock;
        }
        #endregion

        #region 店铺未在售库存
        /// <summary>
        /// Returns per-store rows from pn_GetNegativeStkByCustomer with an overall quantity plus a
        /// per-size breakdown read from the result's S1, S2, ... columns.
        /// </summary>
        public LorsaTix.Base.GoodsStock[] GetNegativeStkByCustomer(string customerId)
        {
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[1];
            paramArray[0] = dalHelper.AddParameter("@customerId", DataAccess.DataType.Text);
            paramArray[0].Value = customerId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetNegativeStkByCustomer";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_GetNegativeStkByCustomer(@customerId:{0})。", customerId));
            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            GoodsStock[] negativeStk = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                negativeStk = new GoodsStock[dt.Rows.Count];
                // The configured maximum number of size columns sets the length of every
                // SizeNumber array. It is read once for all rows.
                int sizeNumberCount = new GenericBusiness().GetMaxSizeCount();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    negativeStk[i] = new GoodsStock();
                    negativeStk[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    negativeStk[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    negativeStk[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    negativeStk[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    negativeStk[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        negativeStk[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString()); 

                    // Slot j-1 holds column Sj, so S1 lands at index 0 and S5 at index 4.
                    negativeStk[i].SizeNumber = new int[sizeNumberCount];
                    for (int j = 1; j <= sizeNumberCount; j++)
                    {
                        // Stops at the first size column the result lacks, leaving later slots at
                        // 0. With a maximum of 5 and a result holding only S1 to S3, indexes 3 and
                        // 4 stay 0.
                        if (!dt.Columns.Contains("S" + j.ToString()))
                        {
                            break;
                        }

                        if (dt.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            negativeStk[i].SizeNumber[j-1] = int.Parse(dt.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行GetNegativeStkByCustomer(customerId:{0})。", customerId));
            return negativeStk;
        }

        /// <summary>
        /// Runs pn_WriteCustomerNegativeStk with no parameters and returns nothing. Logging before
        /// and after depends on the two global flags.
        /// </summary>
        public void WriteCustomerNegativeStk()
        {
            DataAccess dalHelper = new DataAccess();

            IDataParameter[] paramArray = new IDataParameter[0];
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_WriteCustomerNegativeStk";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_WriteCustomerNegativeStk()。"));
            dalHelper.ExecuteNonQuery(cmd);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行WriteCustomerNegativeStk()。"));
        }
        #endregion

        #region 仓库结存

        /// <summary>
        /// 更新指定仓库到指定结存日期的进销存
        /// </summary>
        /// <param name="warehouseId">仓库编号</param>
        /// <param name="date">结存日期</param>
        public void UpdateStockByWarehouse(string warehouseId, string date)
        {
            // Recomputes one warehouse's stock up to the given date into a temporary table, then
            // writes it back as current stock inside a transaction. The date travels as text for
            // the procedure to read.
            DataAccess da = new DataAccess();
            bool isTrans = false;
            IDbTransaction tran = null;
            try
            {
                int nMaxSizeCount = new GenericBusiness().GetMaxSizeCount();
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                // Name of the table that p_ReCalcStockByWarehouse fills. The connection opened
                // above stays open so the table still exists when WriteStock reads it.
                string dataTable = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
                StringBuilder sb = new StringBuilder();
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "p_ReCalcStockByWarehouse";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = new IDataParameter[3];
                cmd.Parameters[0] = da.AddParameter("@DataTable", DataAccess.DataType.Text);
                cmd.Parameters[0].Value = dataTable;
                cmd.Parameters[1] = da.AddParameter("@Warehouse_No", DataAccess.DataType.Text);
                cmd.Parameters[1].Value = warehouseId;
                cmd.Parameters[2] = da.AddParameter("@EndDate", DataAccess.DataType.Text);
                cmd.Parameters[2].Value = date;
                // The recalculation runs before any transaction begins, so the rollback below does
                // not cover it.
                da.ExecuteNonQuery(cmd);

                // isTrans marks the span between BeginTransaction and Commit, the only time the
                // catch block rolls back. Before it tran is null, and after it the transaction is
                // already committed.
                tran = da.Connection.BeginTransaction();
                isTrans = true;
                // The 1 goes with a warehouse ID here, while UpdateStockByCustomer passes 2 with a
                // customer ID. The temporary table and the size count from above are handed along
                // for the write.
                PostBillBusiness.WriteStock(da, tran, dataTable, nMaxSizeCount, 1, warehouseId, true);
                tran.Commit();
                isTrans = false;
                // The operation log entry is written after the commit. isTrans is already false,
                // so a failing log call is rethrown without a rollback.
                new GenericBusiness().WriteLog("服务端", string.Empty, "仓库结存", "更新当前库存", date, warehouseId,
                    "智能分公司", string.Empty, string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                if (isTrans) tran.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 保存指定仓库到指定结存日期的结存数据
        /// </summary>
        /// <param name="warehouseId">仓库编号</param>
        /// <param name="date">结存日期</param>
        public void SaveHStockByWarehouse(string warehouseId, string date)
        {
            // Saves the history snapshot for one warehouse and date through the Enterprise Library
            // Database, then optionally the pack-level snapshot. Everything runs in one
            // transaction on one connection, which the using block disposes.
            StringBuilder sbSql = new StringBuilder();
            Database db = DatabaseService.NewDatabase();
            using (System.Data.Common.DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // Every command below is bound to this transaction. The pack-level helpers receive
                // it as an argument, so their work commits or rolls back together with the main
                // snapshot.
                System.Data.Common.DbTransaction tran = conn.BeginTransaction();
                try
                {
                    sbSql.Length = 0;
                    sbSql.Append("pn_SaveHStockByWarehouse");
                    System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(sbSql.ToString());
                    dbCmd.CommandType = CommandType.StoredProcedure;
                    db.AddInParameter(dbCmd, "@Warehouse_No", DbType.AnsiString, warehouseId);
                    db.AddInParameter(dbCmd, "@StockDate", DbType.AnsiString, date);
                    dbCmd.Connection = conn;
                    dbCmd.Transaction = tran;
                    // CommandTimeout is in seconds, so this gives the procedure 600000 seconds
                    // before the client gives up.
                    dbCmd.CommandTimeout = 600000;
                    dbCmd.ExecuteNonQuery();

                    // Ware_PmMode decides whether pack stock is saved too. "1" saves it always,
                    // "2" only when the warehouse has pack detail rows on its documents, and any
                    // other value, null included, skips it.
                    string warePmMode = new GenericBusiness().GetWarehouseOptions(warehouseId, "Ware_PmMode");
                    switch (warePmMode)
                    {
                        case "1":
                            SavePMStockByWarehouse(db, conn, tran, warehouseId, date);
                            break;
                        case "2":
                            //检查是否有管理包装的数据，如果包含管理包装商品则计算管理包装库存
                            if (CheckWarehouseHasPmData(db, conn, tran, warehouseId))
                            {
                                SavePMStockByWarehouse(db, conn, tran, warehouseId, date);
                            }
                            break;
                    }

                    tran.Commit();
                    new GenericBusiness().WriteLog("服务端", string.Empty, "仓库结存", "保存历史结存", date, warehouseId,
                        "智能分公司", string.Empty, string.Empty, string.Empty);
                    // Cleared after the commit so that, if the log write above throws, the catch
                    // does not call Rollback on a transaction that is already committed.
                    tran = null;
                }
                catch (Exception ex)
                {
                    // A null tran here means the commit succeeded. Otherwise the transaction is
                    // rolled back and the exception is rethrown.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reports whether any PuReceipt, Delivery, PuReturn or Balance header for the warehouse
        /// has rows in its matching PmDetail table. It runs inside the caller's transaction.
        /// </summary>
        private bool CheckWarehouseHasPmData(Database db, System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction trans, string WarehouseId)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Length = 0;
            // Four TOP 1 probes are joined with UNION, which also folds the identical warehouse
            // numbers into one row. Any row at all means pack data exists. NOLOCK lets the probes
            // read without waiting on other writers' locks.
            sbSql.AppendLine(@"SELECT TOP 1 Warehouse_No ");
            sbSql.AppendLine(@"FROM PuReceipt A WITH (NOLOCK) INNER JOIN PuReceiptPmDetail B WITH (NOLOCK) ON A.PuReceiptID = B.PuReceiptID");
            sbSql.AppendLine(@"WHERE A.Warehouse_No = @Warehouse_No ");
            sbSql.AppendLine(@"UNION ");
            sbSql.AppendLine(@"SELECT TOP 1 Warehouse_No ");
            sbSql.AppendLine(@"FROM Delivery A WITH (NOLOCK) INNER JOIN DeliveryPmDetail B WITH (NOLOCK) ON A.DeliveryID = B.DeliveryID");
            sbSql.AppendLine(@"WHERE A.Warehouse_No = @Warehouse_No ");
            sbSql.AppendLine(@"UNION ");
            sbSql.AppendLine(@"SELECT TOP 1 Warehouse_No ");
            sbSql.AppendLine(@"FROM PuReturn A WITH (NOLOCK) INNER JOIN PuReturnPmDetail B WITH (NOLOCK) ON A.PuReturnID = B.PuReturnID");
            sbSql.AppendLine(@"WHERE A.Warehouse_No = @Warehouse_No ");
            sbSql.AppendLine(@"UNION ");
            sbSql.AppendLine(@"SELECT TOP 1 Warehouse_No ");
            sbSql.AppendLine(@"FROM Balance A WITH (NOLOCK) INNER JOIN BalancePmDetail B WITH (NOLOCK) ON A.BalanceID = B.BalanceID");
            sbSql.AppendLine(@"WHERE A.Warehouse_No = @Warehouse_No ");
            System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(sbSql.ToString());
            dbCmd.CommandTimeout = 600000;
            dbCmd.Connection = conn;
            dbCmd.Transaction = trans;
            db.AddInParameter(dbCmd, "Warehouse_No", DbType.AnsiString, WarehouseId);

            // Executed inside the caller's transaction, so rows written earlier in that
            // transaction are visible to the check.
            DataTable dt = db.ExecuteDataSet(dbCmd, trans).Tables[0];
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Builds the pack-level history table for one warehouse and date in order. It recomputes
        /// pack stock into a temporary table, looks up the history table name, drops that table if
        /// present, recreates it, then copies grouped totals in. Each step relies on the one
        /// before.
        /// </summary>
        private void SavePMStockByWarehouse(Database db, System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction trans
            , string warehouse_No, string date)
        {
            string tmpTableName = DatabaseService.NewTempTableName();
            StringBuilder sbSql = new StringBuilder();
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
            string sizeColumn = "";
            string sizeSumColumn = "";
            // Builds matching column lists for the INSERT below. With 3 sizes, sizeColumn is
            // ",S1,S2,S3" and sizeSumColumn is
            // ",SUM(ISNULL(S1,0)),SUM(ISNULL(S2,0)),SUM(ISNULL(S3,0))". Each starts with a comma
            // so it can follow a fixed column.
            for (int i = 1; i <= maxSizeCount; i++)
            {
                sizeColumn += string.Format(",S{0}", i);
                sizeSumColumn += string.Format(",SUM(ISNULL(S{0},0))", (i));
            }

            sbSql.Length = 0;
            sbSql.Append("p_ReCalcPmStockByWarehouse");
            System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(sbSql.ToString());
            dbCmd.CommandType = CommandType.StoredProcedure;
            dbCmd.Connection = conn;
            dbCmd.CommandTimeout = 600000;
            dbCmd.Transaction = trans;
            db.AddInParameter(dbCmd, "@DataTable", DbType.AnsiString, tmpTableName);
            db.AddInParameter(dbCmd, "@Warehouse_No", DbType.AnsiString, warehouse_No);
            db.AddInParameter(dbCmd, "@EndDate", DbType.AnsiString, date);
            db.AddInParameter(dbCmd, "@OnlyCalcBoxType", DbType.Boolean, false);
            dbCmd.ExecuteNonQuery();

            #region 删除当前结存日期的历史结存数据
            // The name comes from p_GetHStockPMTableNameByWarehouse for this warehouse and date.
            // The drop, the create and the insert below all target that one name.
            string hStockTableName = GetHStockPMTableNameByWarehouse(db, conn, trans, warehouse_No, date);
            sbSql.Length = 0;
            // OBJECT_ID guards the drop, so a first save for a date, when the table does not exist
            // yet, runs without error, and a re-save replaces the earlier snapshot.
            sbSql.AppendFormat("IF OBJECT_ID(N'{0}') IS NOT NULL \n", hStockTableName);
            sbSql.AppendFormat("   DROP TABLE [{0}] ", hStockTableName);
            dbCmd = db.GetSqlStringCommand(sbSql.ToString());
            dbCmd.Connection = conn;
            dbCmd.Transaction = trans;
            dbCmd.CommandTimeout = 600000;
            dbCmd.ExecuteNonQuery();
            #endregion 删除当前结存日期的历史结存数据

            #region 创建自动保存的历史结存表
            sbSql.Length = 0;
            // Recreates the history table after the drop. The insert below needs its Goods_No,
            // ColorID, Long, BoxType, CartonQt and S1..Sn columns.
            sbSql.Append("p_CreateHStockPMTableByWarehouse");
            dbCmd = db.GetSqlStringCommand(sbSql.ToString());
            dbCmd.CommandType = CommandType.StoredProcedure;
            dbCmd.Connection = conn;
            dbCmd.Transaction = trans;
            dbCmd.CommandTimeout = 600000;
            db.AddInParameter(dbCmd, "@Warehouse_No", DbType.AnsiString, warehouse_No);
            db.AddInParameter(dbCmd, "@StockDate", DbType.AnsiString, date);
            dbCmd.ExecuteNonQuery();
            #endregion 创建自动保存的历史结存表

            #region 添加历史库存数据
            sbSql.Length = 0;
            // Groups the recomputed rows by goods, color, long code and BoxType, summing cartons
            // and each size, so every combination becomes one history row. ISNULL makes a size
            // whose values are all NULL sum to 0 instead of NULL.
            sbSql.AppendFormat("INSERT INTO [{0}](Goods_No, ColorID, Long, BoxType, CartonQt {1}) \n", hStockTableName, sizeColumn);
            sbSql.AppendFormat("SELECT Goods_No, ColorID, Long, BoxType, SUM(CartonQt) AS CartonQt {0}", sizeSumColumn);
            sbSql.AppendFormat("FROM [{0}] ", tmpTableName);
            sbSql.AppendLine("GROUP BY Goods_No, ColorID, Long, BoxType ");
            dbCmd = db.GetSqlStringCommand(sbSql.ToString());
            // 6000 * 1000 seconds, ten times the timeout of the other steps, for the insert over
            // the whole temporary table.
            dbCmd.CommandTimeout = 6000 * 1000;
            dbCmd.Connection = conn;
            dbCmd.Transaction = trans;
            dbCmd.ExecuteNonQuery();
            #endregion
        }

        private string GetHStockPMTableNameByWarehouse(Database db, System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tran,
           string warehouse_No, string StockDate)
        {
            StringBuilder pStrSQL = new StringBuilder();
            pStrSQL.Length = 0;
            pStrSQL.Append("p_GetHStockPMTableNameByWarehouse");
            System.Data.Common.DbCommand dbCmd = db.GetSqlStringCommand(pStrSQL.ToString());
            dbCmd.CommandType = CommandType.StoredProcedure;
            dbCmd.Connection = conn;

            db.AddInParameter(dbCmd, "@Warehouse_No", DbType.AnsiString, warehouse_No);
            db.AddInParameter(dbCmd, "@StockDate", DbType.AnsiString, StockDate);
            db.AddOutParameter(dbCmd, "@StockTable", DbType.AnsiString, 50);
            dbCmd.Transaction = tran;
            dbCmd.CommandTimeout = 60000;
            dbCmd.ExecuteNonQuery();
            // If the output is DBNull, ToString gives an empty string. The caller's OBJECT_ID
            // guard then finds no table to drop.
            return db.GetParameterValue(dbCmd, "StockTable").ToString();
        }

        /// <summary>
        /// 删除指定仓库在指定结存日期温历史结存
        /// </summary>
        /// <param name="warehouseId">仓库编号</param>
        /// <param name="date">结存日期</param>
        public void DeleteHStockByWarehouse(string warehouseId, string date)
        {
            // Deletes one warehouse's saved history for a date, then writes an operation log
            // entry. There is no transaction, so the log entry is written only when the delete did
            // not throw.
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[2];
            paramArray[0] = dalHelper.AddParameter("@Warehouse_No", DataAccess.DataType.Text);
            paramArray[0].Value = warehouseId;
            paramArray[1] = dalHelper.AddParameter("@StockDate", DataAccess.DataType.Text);
            paramArray[1].Value = date;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "p_DeleteHStockByWarehouse";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            dalHelper.ExecuteNonQuery(cmd);
            new GenericBusiness().WriteLog("服务端", string.Empty, "仓库结存", "删除历史结存", date, warehouseId,
                "智能分公司", string.Empty, string.Empty, string.Empty);
        }
        #endregion

        #region 店铺结存

        /// <summary>
        /// 更新指定店铺到指定结存日期的进销存
        /// </summary>
        /// <param name="customerId">店铺编号</param>
        /// <param name="date">结存日期</param>
        public void UpdateStockByCustomer(string customerId, string date)
        {
            // Store counterpart of UpdateStockByWarehouse. p_ReCalcStockByCustomer fills a
            // temporary table outside any transaction, and WriteStock with 2 and the customer ID
            // writes it inside one, with the same rollback span.
            DataAccess da = new DataAccess();
            bool isTrans = false;
            IDbTransaction tran = null;
            try
            {
                int nMaxSizeCount = new GenericBusiness().GetMaxSizeCount();
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                string dataTable = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
                StringBuilder sb = new StringBuilder();
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "p_ReCalcStockByCustomer";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = new IDataParameter[3];
                cmd.Parameters[0] = da.AddParameter("@DataTable", DataAccess.DataType.Text);
                cmd.Parameters[0].Value = dataTable;
                cmd.Parameters[1] = da.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                cmd.Parameters[1].Value = customerId;
                cmd.Parameters[2] = da.AddParameter("@EndDate", DataAccess.DataType.Text);
                cmd.Parameters[2].Value = date;
                da.ExecuteNonQuery(cmd);

                tran = da.Connection.BeginTransaction();
                isTrans = true;
                PostBillBusiness.WriteStock(da, tran, dataTable, nMaxSizeCount, 2, customerId, true);
                tran.Commit();
                isTrans = false;
                new GenericBusiness().WriteLog("服务端", string.Empty, "店铺结存", "更新当前库存", date, customerId,
                    "智能分公司", string.Empty, string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                if (isTrans) tran.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 保存指定店铺到指定结存日期的结存数据
        /// </summary>
        /// <param name="customerId">店铺编号</param>
        /// <param name="date">结存日期</param>
        public void SaveHStockByCustomer(string customerId, string date)
        {
            // Unlike SaveHStockByWarehouse, this runs a single procedure through DataAccess with
            // no explicit transaction and no pack step. It logs before and after when the global
            // flags are on.
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[2];
            paramArray[0] = dalHelper.AddParameter("@Customer_ID", DataAccess.DataType.Text);
            paramArray[0].Value = customerId;
            paramArray[1] = dalHelper.AddParameter("@StockDate", DataAccess.DataType.Text);
            paramArray[1].Value = date;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_SaveHStockByCustomer";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程pn_SaveHStockByCustomer(@customerId:{0},@StockDate:{1})。", customerId, date));
            dalHelper.ExecuteNonQuery(cmd);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行SaveHStockByCustomer(@customerId:{0},@StockDate:{1})。", customerId, date));
            new GenericBusiness().WriteLog("服务端", string.Empty, "店铺结存", "保存历史结存", date, customerId,
                "智能分公司", string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// 删除指定店铺在指定结存日期温历史结存
        /// </summary>
        /// <param name="customerId">店铺编号</param>
        /// <param name="date">结存日期</param>
        public void DeleteHStockByCustomer(string customerId, string date)
        {
            // Store counterpart of DeleteHStockByWarehouse, with optional I/O log lines around the
            // procedure call.
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[2];
            paramArray[0] = dalHelper.AddParameter("@Customer_ID", DataAccess.DataType.Text);
            paramArray[0].Value = customerId;
            paramArray[1] = dalHelper.AddParameter("@StockDate", DataAccess.DataType.Text);
            paramArray[1].Value = date;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "p_DeleteHStockByCustomer";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("执行存储过程p_DeleteHStockByCustomer(@customerId:{0},@StockDate:{1})。", customerId, date));
            dalHelper.ExecuteNonQuery(cmd);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), string.Format("成功执行DeleteHStockByCustomer(@customerId:{0},@StockDate:{1})。", customerId, date));
            new GenericBusiness().WriteLog("服务端", string.Empty, "店铺结存", "删除历史结存", date, customerId,
                "智能分公司", string.Empty, string.Empty, string.Empty);
        }

        #endregion

        #region 指定商品库存数量

        /// <summary>
        /// Returns both warehouse and store stock for one item, filtered by user. The procedure
        /// must return at least two result sets, because the second is renamed without a check.
        /// </summary>
        public DataSet GetUsableStockByCustomerRepOfficeID(string userNo, string customer_id, string barcode, string goods_no, string colorid, string glong, string size)
        {
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[7];
            paramArray[0] = dalHelper.AddParameter("@UserNo", DataAccess.DataType.Text);
            paramArray[0].Value = userNo;
            paramArray[1] = dalHelper.AddParameter("@Customer_ID", DataAccess.DataType.Text);
            paramArray[1].Value = customer_id;
            paramArray[2] = dalHelper.AddParameter("@Barcode", DataAccess.DataType.Text);
            paramArray[2].Value = barcode;
            paramArray[3] = dalHelper.AddParameter("@Goods_No", DataAccess.DataType.Text);
            paramArray[3].Value = goods_no;
            paramArray[4] = dalHelper.AddParameter("@ColorID", DataAccess.DataType.Text);
            paramArray[4].Value = colorid;
            paramArray[5] = dalHelper.AddParameter("@Long", DataAccess.DataType.Text);
            paramArray[5].Value = glong;
            paramArray[6] = dalHelper.AddParameter("@Size", DataAccess.DataType.Text);
            paramArray[6].Value = size;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetUsableStockByCustomerRepOfficeID";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            DataSet dataSet = dalHelper.ExecuteQueryDataSet(cmd);
            // The renames give callers fixed table names: the first set becomes WarehouseStock and
            // the second CustomerStock.
            dataSet.Tables[0].TableName = "WarehouseStock";
            dataSet.Tables[1].TableName = "CustomerStock";
            return dataSet;
        }

        /// <summary>
        /// 获得指定店铺商品的可用库存量
        /// </summary>
        /// <param name="customer_id">店铺编号</param>
        /// <param name="goods_no">商品编号</param>
        /// <param name="colorid">色码</param>
        /// <param name="glong">长短码</param>
        /// <param name="size">尺码</param>
        /// <returns>返回指定商品的可用库存量</returns>
        public int GetCustomerUsableStockQuantityByCustomerID(string customer_id, string goods_no, string colorid, string glong, string size)
        {
            // Returns one usable quantity through the @Quantity output parameter; a DBNull output
            // gives 0.
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[6];
            paramArray[0] = dalHelper.AddParameter("@Customer_ID", DataAccess.DataType.Text);
            paramArray[0].Value = customer_id;
            paramArray[1] = dalHelper.AddParameter("@Goods_No", DataAccess.DataType.Text);
            paramArray[1].Value = goods_no;
            paramArray[2] = dalHelper.AddParameter("@ColorID", DataAccess.DataType.Text);
            paramArray[2].Value = colorid;
            paramArray[3] = dalHelper.AddParameter("@Long", DataAccess.DataType.Text);
            paramArray[3].Value = glong;
            paramArray[4] = dalHelper.AddParameter("@Size", DataAccess.DataType.Text);
            paramArray[4].Value = size;
            paramArray[5] = dalHelper.AddParameter("@Quantity", DataAccess.DataType.Int);
            paramArray[5].Direction = ParameterDirection.Output;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerUsableStockQuantityByCustomerID";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            dalHelper.ExecuteNonQuery(cmd);
            int quantity = 0;
            if (paramArray[5].Value != DBNull.Value)
            {
                quantity = (int)paramArray[5].Value;
            }
            return quantity;
        }

        /// <summary>
        /// 获得指定商品的可用库存量
        /// </summary>
        /// <param name="warehouse_no">仓库编号</param>
        /// <param name="goods_no">商品编号</param>
        /// <param name="colorid">色码</param>
        /// <param name="glong">长短码</param>
        /// <param name="size">尺码</param>
        /// <returns>返回指定商品的可用库存量</returns>
        public int GetWarehouseUsableStockQuantityByWarehouseNo(string warehouse_no, string goods_no, string colorid, string glong, string size)
        {
            // Warehouse twin of GetCustomerUsableStockQuantityByCustomerID, with the same
            // output-parameter contract.
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[6];
            paramArray[0] = dalHelper.AddParameter("@Warehouse_No", DataAccess.DataType.Text);
            paramArray[0].Value = warehouse_no;
            paramArray[1] = dalHelper.AddParameter("@Goods_No", DataAccess.DataType.Text);
            paramArray[1].Value = goods_no;
            paramArray[2] = dalHelper.AddParameter("@ColorID", DataAccess.DataType.Text);
            paramArray[2].Value = colorid;
            paramArray[3] = dalHelper.AddParameter("@Long", DataAccess.DataType.Text);
            paramArray[3].Value = glong;
            paramArray[4] = dalHelper.AddParameter("@Size", DataAccess.DataType.Text);
            paramArray[4].Value = size;
            paramArray[5] = dalHelper.AddParameter("@Quantity", DataAccess.DataType.Int);
            paramArray[5].Direction = ParameterDirection.Output;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetWarehouseUsableStockQuantityByWarehouseNo";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            dalHelper.ExecuteNonQuery(cmd);
            int quantity = 0;
            if (paramArray[5].Value != DBNull.Value)
            {
                quantity = (int)paramArray[5].Value;
            }
            return quantity;
        }
        #endregion

        #region 依据条件查替商品库存

        /// <summary>
        /// Builds warehouse stock per size directly in SQL. It unpivots Stock and StockDetail one
        /// size column at a time into a temporary table, adds retail prices for customerId, and
        /// returns one GoodsStock per warehouse, goods, color, long code and size whose total is
        /// not zero.
        /// </summary>
        public LorsaTix.Base.GoodsStock[] GetWarehouseStock(
            string userId
            , string goods_no, string colorid, string glong, string gsize
            , DataSet dsWarehouse, string customerId, bool likeGoodsNo)
        {
            // The number of size columns S1..Sn the loop below unpivots.
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
            DataTable dt = null;
            Database db = DatabaseService.NewDatabase();
            using (System.Data.Common.DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                StringBuilder sb = new StringBuilder();
                string warehouseNoTableName = string.Empty;
                string warehouseStockTableName;
                string stockTableName;

                // An optional warehouse list narrows the result. The caller's first table is
                // renamed to "Warehouse_No" in place and uploaded, and the returned name is tested
                // in the WHERE clause. A null dsWarehouse leaves the name empty, and that filter
                // is left out.
                if (dsWarehouse != null)
                {
                    DataTable dtTmp = dsWarehouse.Tables[0];
                    dtTmp.TableName = "Warehouse_No";
                    warehouseNoTableName = DatabaseService.DataTableToSqlTmpTable(db, conn, dtTmp);
                }

                // Will hold one row per stock detail row and size, with the size name and display
                // order taken from DictSize.
                warehouseStockTableName = DatabaseService.NewTempTableName();

                #region 创建库存表
                // Created explicitly rather than by SELECT INTO, because the loop appends to it
                // once per size column.
                string sqlCreateTable = string.Format(@"
                        CREATE TABLE [{0}](
                            Warehouse_No VARCHAR(50),
                            Goods_No VARCHAR(50),
                            ColorID VARCHAR(50),
                            [Size] VARCHAR(50),
                            [Long] VARCHAR(50),
                            [SizeIndex] INT,
                            [Quantity] INT
                        )
                    ", warehouseStockTableName);
                System.Data.Common.DbCommand cmd = db.GetSqlStringCommand(sqlCreateTable);
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();
                #endregion 创建库存表

                // User rights always apply. A warehouse counts if RightWare grants it or '全部' to
                // the user, and the goods brand is checked the same way through RightBrand. Each
                // optional filter is added only for a non-empty argument. With likeGoodsNo and
                // goods_no "A12", AND b.Goods_No LIKE '%'+@Goods_No+'%' is added.
                string whereClause = string.Format(@"WHERE
                            EXISTS(SELECT 0 FROM RightWare WHERE (b.Warehouse_No=Warehouse_No OR Warehouse_No='全部') AND UserNo=@UserNo)
                            AND EXISTS(SELECT 0 FROM RightBrand WHERE (g.Brand=Brand OR Brand='全部') AND UserNo=@UserNo)
                            {0} {1} {2} {3} {4}
                            AND s.Size IS NOT NULL"
                    , string.IsNullOrEmpty(warehouseNoTableName) ? "" : string.Format(@"AND EXISTS(SELECT 0 FROM [{0}] WHERE Warehouse_No=b.Warehouse_No)", warehouseNoTableName)
                    , string.IsNullOrEmpty(goods_no) ? "" : likeGoodsNo ? "AND b.Goods_No LIKE '%'+@Goods_No+'%'" : "AND b.Goods_No = @Goods_No"
                    , string.IsNullOrEmpty(colorid) ? "" : "AND c.ColorID = @ColorID"
                    , string.IsNullOrEmpty(gsize) ? "" : "AND s.Size = @Size"
                    , string.IsNullOrEmpty(glong) ? "" : "AND c.Long = @Long"
                );

                // {0} is the target table, {1} the size index, {2} the WHERE clause. For index 2
                // it copies c.S2 as the quantity and joins DictSize on FieldName 'S2', so the size
                // name and DisplayIndex come from the goods' size class.
                string sqlSelectInto = @"INSERT INTO [{0}](Warehouse_No,Goods_No,ColorID,[Size],[Long],SizeIndex,Quantity)
                        SELECT b.Warehouse_No,b.Goods_No,c.ColorID,s.Size,c.Long,s.DisplayIndex,c.S{1}
                        FROM Stock b
                            INNER JOIN StockDetail c ON b.StockCode=c.StockCode
                            INNER JOIN Goods g ON b.Goods_No=g.Goods_No
                            INNER JOIN DictSize s ON g.Size_Class=s.Size_Class AND s.FieldName='S{1}'
                        {2}
                    ";

                // One INSERT per size column turns the wide S1..Sn layout into rows; with 4 size
                // columns, four statements run.
                for (int i = 1; i <= maxSizeCount; i++)
                {
                    string sqlSelect = string.Format(sqlSelectInto, warehouseStockTableName, i, whereClause);
                    System.Data.Common.DbCommand cmdSelectInto = db.GetSqlStringCommand(sqlSelect);
                    cmdSelectInto.Connection = conn;
                    // All five parameters are added every time, including those whose filter line
                    // was left out of the SQL, so the same binding code serves every filter
                    // combination.
                    db.AddInParameter(cmdSelectInto, "UserNo", DbType.AnsiString, userId);
                    db.AddInParameter(cmdSelectInto, "Goods_No", DbType.AnsiString, goods_no);
                    db.AddInParameter(cmdSelectInto, "ColorID", DbType.AnsiString, colorid);
                    db.AddInParameter(cmdSelectInto, "Long", DbType.AnsiString, glong);
                    db.AddInParameter(cmdSelectInto, "Size", DbType.AnsiString, gsize);
                    cmdSelectInto.ExecuteNonQuery();
                }

                stockTableName = DatabaseService.NewTempTableName();
                // p_GetPriceByRetail fills the stockTableName table with retail prices for
                // customerId over the Goods table. The final query joins it as p on Goods_No for
                // UnitPrice.
                System.Data.Common.DbCommand cmdGetRetailPrice
                    = db.GetStoredProcCommand("p_GetPriceByRetail");
                cmdGetRetailPrice.Connection = conn;
                db.AddInParameter(cmdGetRetailPrice, "Customer_ID", DbType.AnsiString, customerId);
                db.AddInParameter(cmdGetRetailPrice, "DataTable", DbType.AnsiString, stockTableName);
                db.AddInParameter(cmdGetRetailPrice, "GoodsTable", DbType.AnsiString, "Goods");
                cmdGetRetailPrice.ExecuteNonQuery();

                sb.Length = 0;
                // The dealer price uses the warehouse's AccountCustomer_ID when set, otherwise
                // customerId. Rows whose summed quantity is 0 are dropped. Ordering follows
                // warehouse, goods, color, long code and size display order.
                sb.AppendFormat(@"SELECT a.SizeIndex,a.Warehouse_No,wt.Warehouse_Na,a.Goods_No,g.Goods_Name
                            ,a.ColorID,clr.Color,a.Long,a.Size,dp.DpPriceByRetail,p.UnitPrice,SUM(a.Quantity) Quantity
                        FROM [{0}] a
                            INNER JOIN Warehouse wt ON a.Warehouse_No=wt.Warehouse_No
                            INNER JOIN Goods g ON a.Goods_No=g.Goods_No
                            LEFT JOIN vGoodsColor clr ON a.Goods_No=clr.Goods_No AND a.ColorID=clr.ColorID
                            LEFT JOIN vGoodsDpPrice dp ON dp.Customer_ID=ISNULL(Wt.AccountCustomer_ID,@Customer_ID) AND a.Goods_No=dp.Goods_No
                            LEFT JOIN [{1}] p ON a.Goods_No=p.Goods_No
                        GROUP BY a.SizeIndex,a.Warehouse_No,wt.Warehouse_Na,a.Goods_No,g.Goods_Name
                            ,a.ColorID,clr.Color,a.Long,a.Size,dp.DpPriceByRetail,p.UnitPrice
                        HAVING SUM(a.Quantity)<>0
                        ORDER BY a.Warehouse_No,a.Goods_No,a.ColorID,a.Long,a.SizeIndex
                    ", warehouseStockTableName, stockTableName);
                System.Data.Common.DbCommand cmdSelect = db.GetSqlStringCommand(sb.ToString());
                cmdSelect.Connection = conn;
                db.AddInParameter(cmdSelect, "Customer_ID", DbType.AnsiString, customerId);
                // Read while the connection is still open. Mapping to GoodsStock happens after the
                // using block has disposed it.
                dt = db.ExecuteDataSet(cmdSelect).Tables[0];
            }

            // Sized to the exact row count, so an empty result gives a zero-length array.
            GoodsStock[] warehouseGoodsStock = new GoodsStock[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                GoodsStock gs = new GoodsStock();
                warehouseGoodsStock[i] = gs;

                gs.WarehouseId = ConvertService.ConvertToString(dr["Warehouse_No"]);
                gs.WarehouseName = ConvertService.ConvertToString(dr["Warehouse_Na"]);
                gs.GoodsId = ConvertService.ConvertToString(dr["Goods_No"]);
                gs.GoodsName = ConvertService.ConvertToString(dr["Goods_Name"]);
                gs.ColorId = ConvertService.ConvertToString(dr["ColorID"]);
                gs.ColorName = ConvertService.ConvertToString(dr["Color"]);
                gs.GoodsLong = ConvertService.ConvertToString(dr["Long"]);
                gs.GoodsSize = ConvertService.ConvertToString(dr["Size"]);
                gs.DpPrice = ConvertService.ConvertToDecimal(dr["DpPriceByRetail"]);
                gs.RetailPrice = ConvertService.ConvertToDecimal(dr["UnitPrice"]);
                gs.Quantity = ConvertService.ConvertToInt(dr["Quantity"]);
            }
            return warehouseGoodsStock;
        }

        /// <summary>
        /// Store stock by attribute filters through pn_GetCustomerStock. calTempTable reaches the
        /// procedure as 1 or 0, and rows carry store fields plus both prices.
        /// </summary>
        public LorsaTix.Base.GoodsStock[] GetCustomerStock(string userId, string goods_no, string colorid, string glong, string gsize, string customerId, bool calTempTable)
        {
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[7];
            paramArray[0] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[0].Value = userId;
            paramArray[1] = dalHelper.AddParameter("@goods_no", DataAccess.DataType.Text);
            paramArray[1].Value = goods_no;
            paramArray[2] = dalHelper.AddParameter("@colorid", DataAccess.DataType.Text);
            paramArray[2].Value = colorid;
            paramArray[3] = dalHelper.AddParameter("@long", DataAccess.DataType.Text);
            paramArray[3].Value = glong;
            paramArray[4] = dalHelper.AddParameter("@size", DataAccess.DataType.Text);
            paramArray[4].Value = gsize;
            paramArray[5] = dalHelper.AddParameter("@CustomerId", DataAccess.DataType.Text);
            paramArray[5].Value = customerId;
            paramArray[6] = dalHelper.AddParameter("@CalTempTable", DataAccess.DataType.Int);
            paramArray[6].Value = calTempTable ? 1 : 0;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerStock";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            LorsaTix.Base.GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                customerGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    customerGoodsStock[i] = new GoodsStock();
                    customerGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    customerGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    customerGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    customerGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    customerGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    customerGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    customerGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    customerGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();

                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        customerGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                    if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                        customerGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());
                    if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                        customerGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());
                }
            }

            return customerGoodsStock;
        }

        /// <summary>
        /// Store-group twin of GetCustomerStock with identical parameters and mapping, calling
        /// pn_GetCustomerGroupStock.
        /// </summary>
        public LorsaTix.Base.GoodsStock[] GetCustomerGroupStock(string userId, string goods_no, string colorid, string glong, string gsize, string customerId, bool calTempTable)
        {
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[7];
            paramArray[0] = dalHelper.AddParameter("@userId", DataAccess.DataType.Text);
            paramArray[0].Value = userId;
            paramArray[1] = dalHelper.AddParameter("@goods_no", DataAccess.DataType.Text);
            paramArray[1].Value = goods_no;
            paramArray[2] = dalHelper.AddParameter("@colorid", DataAccess.DataType.Text);
            paramArray[2].Value = colorid;
            paramArray[3] = dalHelper.AddParameter("@long", DataAccess.DataType.Text);
            paramArray[3].Value = glong;
            paramArray[4] = dalHelper.AddParameter("@size", DataAccess.DataType.Text);
            paramArray[4].Value = gsize;
            paramArray[5] = dalHelper.AddParameter("@CustomerId", DataAccess.DataType.Text);
            paramArray[5].Value = customerId;
            paramArray[6] = dalHelper.AddParameter("@CalTempTable", DataAccess.DataType.Int);
            paramArray[6].Value = calTempTable ? 1 : 0;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetCustomerGroupStock";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            LorsaTix.Base.GoodsStock[] customerGoodsStock = new GoodsStock[0];
            if (dt.Rows.Count >= 1)
            {
                customerGoodsStock = new GoodsStock[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    customerGoodsStock[i] = new GoodsStock();
                    customerGoodsStock[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    customerGoodsStock[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    customerGoodsStock[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    customerGoodsStock[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    customerGoodsStock[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    customerGoodsStock[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    customerGoodsStock[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();
                    customerGoodsStock[i].GoodsSize = dt.Rows[i]["goodsSize"].ToString();
                    
                    if (dt.Rows[i]["quantity"] != DBNull.Value)
                        customerGoodsStock[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                    if (dt.Rows[i]["RetailPrice"] != DBNull.Value)
                        customerGoodsStock[i].RetailPrice = decimal.Parse(dt.Rows[i]["RetailPrice"].ToString());
                    if (dt.Rows[i]["DpPrice"] != DBNull.Value)
                        customerGoodsStock[i].DpPrice = decimal.Parse(dt.Rows[i]["DpPrice"].ToString());
                }
            }

            return customerGoodsStock;
        }

        /// <summary>
        /// Returns the usable quantity for one size of one item in a warehouse. sizeColumn is
        /// passed to pn_GetGoodsUsableStock and also names the result column that is read, so for
        /// "S3" the first row's S3 value is returned.
        /// </summary>
        public int GetUsableStockQuantity(string warehouse_no, string goodsId, string colorId, string longId,string sizeColumn)
        {
            DataAccess dalHelper = new DataAccess();
            IDataParameter[] paramArray = new IDataParameter[5];
            paramArray[0] = dalHelper.AddParameter("@Warehouse_No", DataAccess.DataType.Text);
            paramArray[0].Value = warehouse_no;
            paramArray[1] = dalHelper.AddParameter("@goods_no", DataAccess.DataType.Text);
            paramArray[1].Value = goodsId;
            paramArray[2] = dalHelper.AddParameter("@colorid", DataAccess.DataType.Text);
            paramArray[2].Value = colorId;
            paramArray[3] = dalHelper.AddParameter("@long", DataAccess.DataType.Text);
            paramArray[3].Value = longId;
            paramArray[4] = dalHelper.AddParameter("@sizeColumn", DataAccess.DataType.Text);
            paramArray[4].Value = sizeColumn;

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsUsableStock";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = paramArray;

            DataTable dt = dalHelper.ExecuteQueryDataTable(cmd);
            // No row, a NULL value, or text that does not parse as an integer all give 0. Only the
            // first row is read.
            if (dt.Rows.Count <= 0) return 0;
            object objSize = dt.Rows[0][sizeColumn];
            if (objSize == null || objSize == DBNull.Value) return 0;
            int intSize = 0;
            int.TryParse(objSize.ToString(), out intSize);
            return intSize;
        }

        /// <summary>
        /// Uploads dsGoods into a temporary table and lets pn_GetCStock return the store's stock as
        /// a DataSet, or pn_GetCStock2 when strEx is "2".
        /// </summary>
        public DataSet GetCustomerStock(string customerId, DataSet dsGoods,string strEx)
        {
            DataAccess da = new DataAccess();
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Open();
                // Holds the goods temporary table's name. Guid.ToString() keeps its hyphens here,
                // so every SQL use of the name is bracketed.
                string warehouse_no = string.Format("##{0}", System.Guid.NewGuid().ToString());
                da.ExecuteNonQuery(string.Format("SELECT TOP 0 Goods_No INTO [{0}] FROM goods", warehouse_no));
                IDataAdapter adpHead = da.NewDataAdapater(string.Format("SELECT * FROM [{0}]", warehouse_no), da.Connection);
                System.Data.Common.DbCommandBuilder bldrHead = new System.Data.SqlClient.SqlCommandBuilder((System.Data.SqlClient.SqlDataAdapter)adpHead);
                DataSet ds = new DataSet();
                adpHead.Fill(ds);
                // dsGoods must be non-null with a first table whose rows hold only the goods
                // number.
                foreach (DataRow dr in dsGoods.Tables[0].Rows)
                {
                    ds.Tables[0].Rows.Add(dr.ItemArray);
                }
                adpHead.Update(ds);
                IDataParameter[] paramArray = new IDataParameter[2];
                paramArray[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                paramArray[0].Value = customerId;
                paramArray[1] = da.AddParameter("@GoodsTable", DataAccess.DataType.Text);
                paramArray[1].Value = warehouse_no;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                if (strEx == "2")
                    cmd.CommandText = "pn_GetCStock2";
                else
                    cmd.CommandText = "pn_GetCStock";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = paramArray;

                // The DataSet is fully read before the finally block closes the connection.
                return da.ExecuteQueryDataSet(cmd);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                da.ManualConnection = false;
                da.Close();
            }
        }

        /// <summary>
        /// 公用通过条码取得商品库存的方法
        /// </summary>
        /// <param name="userNo">操作员</param>
        /// <param name="customer_ID">店铺编号</param>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public static DataSet GetCustomerStock(string userNo, string customer_ID, string barcode,
            string goods_No, string colorID, string goodsLong, string goodsSize, DataSet dsGoods,
            bool showGoodsAll, bool showGroupStock, bool useTempTable, bool useCountryGroup
            , bool showDpPrice, bool showRetailPrice, bool likeGoodsNo)
        {
            // Convenience overload that keeps zero-quantity rows (showZeroData true) and passes no
            // store list.
            return GetCustomerStock(userNo, customer_ID, barcode,
            goods_No, colorID, goodsLong, goodsSize, dsGoods,
            showGoodsAll, showGroupStock, useTempTable, useCountryGroup
            , showDpPrice, showRetailPrice, likeGoodsNo, true, null);
        }

        /// <summary>
        /// Builds one store stock table in stages on a single connection. The stages are: resolve a
        /// barcode, choose the goods and store sets, optionally fetch retail prices, recompute live
        /// stock, unpivot it per size, subtract stock-check quantities, and join names and prices.
        /// Rows that match the requested item exactly get CurrentBarcode set.
        /// </summary>
        public static DataSet GetCustomerStock(string userNo, string customer_ID, string barcode,
            string goods_No, string colorID, string goodsLong, string goodsSize, DataSet dsGoods,
            bool showGoodsAll, bool showGroupStock, bool useTempTable, bool useCountryGroup
            , bool showDpPrice, bool showRetailPrice, bool likeGoodsNo, bool showZeroData, DataSet dsCustomer)
        {
            DataAccess dao = new DataAccess();
            try
            {
                // Every stage creates ## tables that later stages read, so the helper stays in
                // manual-connection mode until the finally block.
                dao.ManualConnection = true;
                // A barcode replaces the goods, color, long and size arguments with the values
                // stored for it. An unknown barcode makes the method return null rather than an
                // empty DataSet.
                if (!string.IsNullOrEmpty(barcode))
                {
                    DataTable dtBarcode = GoodsBarcodeBusiness.GetBarcodeData(barcode);
                    if (dtBarcode.Rows.Count == 0) return null;
                    DataRow dr = dtBarcode.Rows[0];
                    goods_No = dr["Goods_No"].ToString();
                    colorID = dr["ColorID"].ToString();
                    goodsLong = dr["Long"].ToString();
                    goodsSize = dr["Size"].ToString();
                }

                #region 商品
                bool existsAllGoods = false;
                string resultTableGoods = string.Empty;
                bool isCustomerGoods = false;

                string tableName = "RightBrand";
                // True when the user holds the all-brand right. It decides below whether
                // RightBrand is joined and filtered at all.
                bool existsAllBrand = GenericBusiness.ExistsAllRightForBrand(userNo, false, out tableName);
                
                // No goods, color, long or size filter means all goods are wanted. If dsGoods is
                // also null, the goods set is left open (isCustomerGoods). Otherwise dsGoods's
                // first column is renamed to Goods_No in the caller's table and uploaded as the
                // goods list.
                if (string.IsNullOrEmpty(goods_No)
                    && string.IsNullOrEmpty(colorID)
                    && string.IsNullOrEmpty(goodsLong)
                    && string.IsNullOrEmpty(goodsSize))
                {
                    existsAllGoods = true;
                    if (dsGoods == null)
                    {
                        isCustomerGoods = true;
                    }
                    else
                    {
                        DataTable dtGoods = dsGoods.Tables[0];
                        dtGoods.Columns[0].ColumnName = "Goods_No";
                        resultTableGoods = dao.DataTableToSqlTmpTable(string.Empty, dtGoods);
                    }
                }
                #endregion 商品
                
                #region 店铺
                string resultTableCustomer = string.Empty;
                DataTable dtCustomer = null;
                // Group mode builds the store list on the server. Without it, the list is either
                // the single customer_ID or a copy of dsCustomer's first table.
                if (showGroupStock)
                {
                    string tablenameCustomer="";
                    // A caller-supplied store list is uploaded first, so the group statement can
                    // join it instead of testing the store's group.
                    if (dsCustomer != null && dsCustomer.Tables[0].Rows.Count > 0)
                    {
                        DataTable dtTmpCustomer = dsCustomer.Tables[0];
                        dtTmpCustomer.Columns[0].ColumnName = "Customer_ID";
                        tablenameCustomer = dao.DataTableToSqlTmpTable(string.Empty, dtTmpCustomer);
                    }

                    // ToString("N") gives 32 hex digits without hyphens, so this name also works
                    // unbracketed, as in the SELECT * further down.
                    resultTableCustomer = "##" + System.Guid.NewGuid().ToString("N");
                    StringBuilder sbCommand = new System.Text.StringBuilder();

                    // If Customer has a StockQueryGroup column, group membership is judged by it;
                    // otherwise by the Group column.
                    bool existsTableColumn = GenericBusiness.IsExistsTableColumn("Customer", "StockQueryGroup");
                    string CustomerStockCheckCustomerBrowseRight = new GenericBusiness().GetOptions("CustomerStockCheckCustomerBrowseRight");//库存操作店铺权限
                    bool exits= false;
                    // An option value of "1" limits the store list to stores the user may browse
                    // through RightCust, where '全部' grants every store.
                    if (CustomerStockCheckCustomerBrowseRight == "1")
                    {
                        exits = true;
                    }
                    
                    // Country mode takes every non-shut-out store whose Country equals the calling
                    // store's, with NULL treated as an empty country on both sides.
                    if (useCountryGroup)
                    {
                        sbCommand.AppendFormat("SELECT a.Customer_ID INTO [{0}]", resultTableCustomer);
                        sbCommand.AppendLine();
                        sbCommand.AppendLine("FROM Customer a");
                        sbCommand.AppendLine("WHERE ISNULL(Shutout,0)=0 AND ISNULL(Country,'')=(SELECT ISNULL(Country,'') FROM Customer");
                        sbCommand.AppendLine("                                                  WHERE Customer_ID=@Customer_ID)");
                        if (exits)
                        {
                            sbCommand.AppendLine("     AND EXISTS(SELECT 1 FROM RightCust WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)");
                        }
                    }
                    else
                    {
                        sbCommand.AppendFormat("SELECT a.Customer_ID INTO [{0}]", resultTableCustomer);
                        sbCommand.AppendLine();
                        sbCommand.AppendLine("FROM Customer a");
                        // A supplied store list restricts the result by join, and the group test
                        // below is then skipped.
                        if (!string.IsNullOrEmpty(tablenameCustomer))
                        {
                            sbCommand.AppendFormat("INNER JOIN [{0}] b ON a.Customer_ID=b.Customer_ID", tablenameCustomer);
                            sbCommand.AppendLine();
                        }
                        if (string.IsNullOrEmpty(tablenameCustomer))
                        {
                            // The group test takes non-shut-out stores whose StockQueryGroup, or
                            // Group, equals the calling store's. NULLs count as empty, so stores
                            // without a group form one group together.
                            if (existsTableColumn)
                            {
                                sbCommand.AppendLine("WHERE ISNULL(Shutout,0)=0 AND ISNULL(a.[StockQueryGroup], '') = (SELECT ISNULL([StockQueryGroup],'') FROM Customer");
                                sbCommand.AppendLine("                                                     WHERE Customer_ID = @Customer_ID)");
                            }
                            else
                            {
                                sbCommand.AppendLine("WHERE ISNULL(Shutout,0)=0 AND ISNULL(a.[Group],'')=(SELECT ISNULL([Group],'') FROM Customer");
                                sbCommand.AppendLine("                                                     WHERE Customer_ID=@Customer_ID)");
                            }
                        }
                        else
                        {
                            // An always-true condition gives the statement a WHERE clause, so the
                            // RightCust line can be appended with AND.
                            sbCommand.AppendLine("WHERE @Customer_ID = @Customer_ID ");
                        }
                    }
                    if (exits)
                    {
                        sbCommand.AppendLine("     AND EXISTS(SELECT 1 FROM RightCust WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)");
                    }

                    // Both parameters are bound every time, whichever of the statements above was
                    // built.
                    IDataParameter[] paramArray = new IDataParameter[2];
                    paramArray[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                    paramArray[0].Value = customer_ID;
                    paramArray[1] = dao.AddParameter("@UserNo", DataAccess.DataType.Text);
                    paramArray[1].Value = userNo;
                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = sbCommand.ToString();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters = paramArray;

                    dao.ExecuteNonQuery(cmd);
                    // The finished list is read back into dtCustomer, which the per-store price
                    // loop below iterates.
                    dtCustomer = dao.ExecuteQueryDataTable("SELECT * FROM " + resultTableCustomer);
                }
                else
                {
                    // Without group mode, the list is either customer_ID alone or a copy of the
                    // caller's first table, uploaded under a new name.
                    if (dsCustomer == null)
                    {
                        dtCustomer = new DataTable();
                        dtCustomer.Columns.Add("Customer_ID");
                        dtCustomer.Rows.Add(new object[] { customer_ID });
                        resultTableCustomer = dao.DataTableToSqlTmpTable(string.Empty, dtCustomer);
                    }
                    else
                    {
                        dtCustomer = dsCustomer.Tables[0].Copy();
                        resultTableCustomer = dao.DataTableToSqlTmpTable(string.Empty, dtCustomer);
                    }
                }
                #endregion 店铺

                #region 实时零售价
                string tmpTablePrice = string.Empty;
                // Prices are fetched only on request. tmpTablePrice stays empty otherwise, which
                // later also turns showRetailPrice off.
                if (showRetailPrice)
                {
                    // If p_GetCustomerGoodsRetailPrice exists, one call prices the whole store
                    // list; otherwise p_GetPriceByRetail is called once per store.
                    if (new GenericBusiness().IsExistObject("p_GetCustomerGoodsRetailPrice", "IsProcedure"))
                    {
                        string viewTemp = "##" + System.Guid.NewGuid().ToString("N");
                        IDataParameter[] paramArray = new IDataParameter[5];
                        paramArray[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                        // The single ID is sent only when there is no store table. With a table,
                        // the procedure gets an empty ID plus the table name.
                        paramArray[0].Value = string.IsNullOrEmpty(resultTableCustomer) ? customer_ID : string.Empty;
                        paramArray[1] = dao.AddParameter("@CustomerTable", DataAccess.DataType.Text);
                        paramArray[1].Value = resultTableCustomer;
                        paramArray[2] = dao.AddParameter("@Goods_No", DataAccess.DataType.Text);
                        paramArray[2].Value = likeGoodsNo ? string.Empty : goods_No;
                        paramArray[3] = dao.AddParameter("@GoodsTable", DataAccess.DataType.Text);
                        // A LIKE search prices against the whole Goods table, because the matching
                        // goods list is only built after this pricing step. Otherwise the uploaded
                        // goods list is used, or an empty name when there is none.
                        paramArray[3].Value = likeGoodsNo ? "Goods" : !string.IsNullOrEmpty(resultTableGoods) ? resultTableGoods : string.Empty;
                        paramArray[4] = dao.AddParameter("@DataTable", DataAccess.DataType.Text);
                        paramArray[4].Value = viewTemp;
                        DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                        cmd.CommandText = "p_GetCustomerGoodsRetailPrice";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters = paramArray;
                        dao.ExecuteNonQuery(cmd);

                        tmpTablePrice = "##" + System.Guid.NewGuid().ToString("N");
                        // Copies the procedure's output into a table with the columns Customer_ID,
                        // Goods_No and UnitPrice, the names the final join expects.
                        dao.ExecuteNonQuery(string.Format(@"SELECT Customer_ID, Goods_No, Price As UnitPrice INTO [{0}] FROM [{1}]", tmpTablePrice, viewTemp));
                    }
                    else
                    {
                        // The first store's prices create the table with SELECT INTO, and each
                        // later store appends with INSERT; three stores mean one create and two
                        // inserts. Every row is prefixed with that store's ID, so the final join
                        // can match prices per store.
                        string sqlInsertIntoFirst = @"SELECT @Customer_ID Customer_ID,* INTO [{0}] FROM [{1}]";
                        string sqlInsertInto = @"INSERT INTO [{0}] SELECT @Customer_ID Customer_ID,* FROM [{1}]";
                        foreach (DataRow drCustomer in dtCustomer.Rows)
                        {
                            string viewTemp = "##" + System.Guid.NewGuid().ToString("N");
                            IDataParameter[] paramArray = new IDataParameter[7];
                            paramArray[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                            paramArray[0].Value = drCustomer["Customer_ID"];
                            paramArray[1] = dao.AddParameter("@Goods_No", DataAccess.DataType.Text);
                            paramArray[1].Value = likeGoodsNo ? string.Empty : goods_No;
                            paramArray[2] = dao.AddParameter("@ColorID", DataAccess.DataType.Text);
                            paramArray[2].Value = likeGoodsNo ? string.Empty : colorID;
                            paramArray[3] = dao.AddParameter("@Long", DataAccess.DataType.Text);
                            paramArray[3].Value = likeGoodsNo ? string.Empty : goodsLong;
                            paramArray[4] = dao.AddParameter("@Size", DataAccess.DataType.Text);
                            paramArray[4].Value = likeGoodsNo ? string.Empty : goodsSize;
                            paramArray[5] = dao.AddParameter("@GoodsTable", DataAccess.DataType.Text);
                            paramArray[5].Value = likeGoodsNo ? "Goods" : !string.IsNullOrEmpty(resultTableGoods) ? resultTableGoods : string.Empty;
                            paramArray[6] = dao.AddParameter("@DataTable", DataAccess.DataType.Text);
                            paramArray[6].Value = viewTemp;
                            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                            cmd.CommandText = "p_GetPriceByRetail";
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters = paramArray;
                            dao.ExecuteNonQuery(cmd);

                            string sqlInsert = string.Empty;

                            // An empty tmpTablePrice marks the first pass through the loop.
                            if (string.IsNullOrEmpty(tmpTablePrice))
                            {
                                tmpTablePrice = "##" + System.Guid.NewGuid().ToString("N");
                                sqlInsert = string.Format(sqlInsertIntoFirst, tmpTablePrice, viewTemp);
                            }
                            else
                            {
                                sqlInsert = string.Format(sqlInsertInto, tmpTablePrice, viewTemp);
                            }

                            IDataParameter[] paramArrayInsert = new IDataParameter[1];
                            paramArrayInsert[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                            paramArrayInsert[0].Value = drCustomer["Customer_ID"];
                            DataAccess.CommandStruct cmdInsert = new DataAccess.CommandStruct();
                            cmdInsert.CommandText = sqlInsert;
                            cmdInsert.CommandType = CommandType.Text;
                            cmdInsert.Parameters = paramArrayInsert;
                            dao.ExecuteNonQuery(cmdInsert);
                        }
                    }
                }
                #endregion 实时零售价

                int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
                string tmpTableSizeNumber = "##" + System.Guid.NewGuid().ToString("N");  //创建汇总临时表
                string tableStockNumbers = "##" + System.Guid.NewGuid().ToString("N");     //创建尺码合计表

                StringBuilder sqlCommand = new System.Text.StringBuilder();

                string tableGoodsNo = string.Empty;

                // A LIKE search on a given goods number builds the goods list from every Goods_no
                // containing it; "A12" becomes the pattern %A12%.
                if (!existsAllGoods & likeGoodsNo && !string.IsNullOrEmpty(goods_No))
                {
                    sqlCommand.Clear();
                    resultTableGoods = "##" + System.Guid.NewGuid().ToString("N");
                    sqlCommand.AppendLine(string.Format("SELECT Goods_no INTO [{0}] FROM Goods WHERE Goods_no LIKE @LikeGoodsNo", resultTableGoods));

                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = sqlCommand.ToString();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters = new IDataParameter[1];
                    cmd.Parameters[0] = dao.AddParameter("@LikeGoodsNo", DataAccess.DataType.Text);
                    cmd.Parameters[0].Value = string.Format("%{0}%", goods_No);
                    dao.ExecuteNonQuery(cmd);
                }

                // Recomputes live stock for the chosen stores and goods up to the server date.
                // Group mode passes the store table and no single ID; otherwise only customer_ID
                // is passed, or an empty string when it is null.
                tableGoodsNo = Torvoza.Fgs.DAL.Stock.ReCalcStockByCustomer(dao
                    , showGroupStock ? resultTableCustomer : ""
                    , showGroupStock ? "" : customer_ID ?? ""
                    , (existsAllGoods && (!isCustomerGoods || existsAllBrand)) || (!existsAllGoods && likeGoodsNo) ? resultTableGoods : ""
                    , !existsAllGoods && !likeGoodsNo && !string.IsNullOrEmpty(goods_No) ? goods_No : ""
                    , DateTime.MinValue, new GenericBusiness().GetServerDate());  //创建临时实时库存表,调用存储过程
                
                sqlCommand.Clear();
                // Sums recomputed stock per size class, store, goods, color and long code into
                // tableStockNumbers. The per-size step reads a.S1 through a.S{maxSizeCount}, so
                // the generated field list must produce those column names.
                sqlCommand.AppendLine(@"SELECT g.Size_Class,a.Customer_ID,a.Goods_No,a.ColorID,a.Long,");
                sqlCommand.AppendLine(SizeField.GetSizeSinglSumField(maxSizeCount, "a.", ""));
                sqlCommand.AppendFormat("INTO [{0}] ", tableStockNumbers);
                // The recalculated table name is used without brackets, so it must already be a
                // valid SQL name.
                sqlCommand.AppendLine("FROM " + tableGoodsNo + " a");
                sqlCommand.AppendLine("INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
                
                // In group mode the store table limits the rows; otherwise the WHERE clause
                // restricts them to customer_ID.
                if(showGroupStock)
                {
                    sqlCommand.AppendFormat("INNER JOIN [{0}] ccc ON a.Customer_ID=ccc.Customer_ID", resultTableCustomer);
                    sqlCommand.AppendLine();
                }
                // RightBrand is joined only when the user lacks the all-brand right. The matching
                // AND rb.UserNo line is added below under the same condition.
                if (!existsAllBrand)
                    sqlCommand.AppendLine("INNER JOIN RightBrand rb ON g.Brand=rb.Brand");

                if (existsAllGoods)
                {
                    // The goods list is joined only when one was uploaded from dsGoods. An open
                    // goods set adds no join.
                    if (!isCustomerGoods)
                    {
                        sqlCommand.AppendFormat("INNER JOIN [{0}] ggg ON a.Goods_No=ggg.Goods_No", resultTableGoods);
                        sqlCommand.AppendLine();
                    }
                }

                sqlCommand.AppendLine("WHERE 1=1");
                if (!showGroupStock)
                {
                    sqlCommand.AppendLine("AND a.Customer_ID=@Customer_ID");
                }
                if (!existsAllBrand)
                {
                    sqlCommand.AppendLine("AND rb.UserNo=@UserNo");
                }

                // Attribute filters apply only when some filter was given. showGoodsAll keeps
                // every color and long code of the goods.
                if (!existsAllGoods)
                {
                    if (likeGoodsNo)
                    {
                        sqlCommand.AppendLine("AND a.Goods_No LIKE @LikeGoodsNo");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(goods_No))
                        {
                            sqlCommand.AppendLine("AND a.Goods_No = @Goods_No");
                        }
                    }

                    if (!showGoodsAll)
                    {
                        if (!string.IsNullOrEmpty(colorID))
                        {
                            sqlCommand.AppendLine("AND a.ColorID = @ColorID");
                        }
                        if (!string.IsNullOrEmpty(goodsLong))
                        {
                            sqlCommand.AppendLine("AND a.Long = @Long");
                        }
                    }
                }
                sqlCommand.AppendLine("GROUP BY g.Size_Class,a.Customer_ID,a.Goods_No,a.ColorID,a.Long");
                // All six parameters are bound whatever lines were added. @LikeGoodsNo always gets
                // the %...% form, for example %A12%.
                IDataParameter[] paramArrayTmpTable = new IDataParameter[6];
                paramArrayTmpTable[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                paramArrayTmpTable[0].Value = customer_ID;
                paramArrayTmpTable[1] = dao.AddParameter("@UserNo", DataAccess.DataType.Text);
                paramArrayTmpTable[1].Value = userNo;
                paramArrayTmpTable[2] = dao.AddParameter("@LikeGoodsNo", DataAccess.DataType.Text);
                paramArrayTmpTable[2].Value = string.Format("%{0}%", goods_No);
                paramArrayTmpTable[3] = dao.AddParameter("@Goods_No", DataAccess.DataType.Text);
                paramArrayTmpTable[3].Value = goods_No;
                paramArrayTmpTable[4] = dao.AddParameter("@ColorID", DataAccess.DataType.Text);
                paramArrayTmpTable[4].Value = colorID;
                paramArrayTmpTable[5] = dao.AddParameter("@Long", DataAccess.DataType.Text);
                paramArrayTmpTable[5].Value = goodsLong;
                DataAccess.CommandStruct cmdTmpTable = new DataAccess.CommandStruct();
                cmdTmpTable.CommandText = sqlCommand.ToString();
                cmdTmpTable.CommandType = CommandType.Text;
                cmdTmpTable.Parameters = paramArrayTmpTable;
                dao.ExecuteNonQuery(cmdTmpTable);
                
                StringBuilder sbSizeCommand = new StringBuilder();
                // Template for one size column: {0} is empty or an INSERT INTO prefix, {1} the
                // size column name, and {2} an INTO clause or empty.
                sbSizeCommand.AppendLine(@"{0}
SELECT a.Customer_ID,a.Goods_No,a.ColorID,a.Long,s.Size,a.{1} Quantity,s.DisplayIndex SizeIndex
{2}");
                sbSizeCommand.AppendFormat(@"FROM [{0}] a", tableStockNumbers);
                sbSizeCommand.AppendLine();
                sbSizeCommand.AppendLine(@"INNER JOIN Goods g ON a.Goods_No=g.Goods_No
INNER JOIN DictSize s ON g.Size_Class=s.Size_Class
WHERE s.FieldName='{1}'");
                // Zero quantities are dropped size by size unless showZeroData is set.
                if (!showZeroData)
                {
                    sbSizeCommand.AppendLine(@" AND a.{1} <> 0 ");
                }
                if (!existsAllGoods)
                {
                    if (!showGoodsAll)
                    {
                        // The size filter is added only when a specific size was requested and
                        // showGoodsAll is off.
                        if (!string.IsNullOrEmpty(goodsSize))
                        {
                            sbSizeCommand.AppendLine("AND s.Size = @Size");
                        }
                    }
                }

                // Size 1 creates tmpTableSizeNumber by SELECT ... INTO; sizes 2..n append with
                // INSERT INTO. With 3 sizes: SELECT ... a.S1 Quantity ... INTO [t], then INSERT
                // INTO [t] SELECT ... a.S2, then the same for S3.
                for (int i = 1; i <= maxSizeCount; i++)
                {
                    string strInsertInto = string.Empty;
                    if (i == 1)
                    {
                        strInsertInto = string.Format(sbSizeCommand.ToString(), string.Empty, "S1", string.Format("INTO [{0}]", tmpTableSizeNumber));
                    }
                    else
                    {
                        strInsertInto = string.Format(sbSizeCommand.ToString(), string.Format("INSERT INTO [{0}]", tmpTableSizeNumber), "S" + i.ToString(), string.Empty);
                    }

                    // @Size is the only parameter the template can reference, so it is the only
                    // one bound.
                    IDataParameter[] paramArray = new IDataParameter[1];
                    paramArray[0] = dao.AddParameter("@Size", DataAccess.DataType.Text);
                    paramArray[0].Value = goodsSize;
                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = strInsertInto;
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters = paramArray;
                    dao.ExecuteNonQuery(cmd);
                }

                #region 盘点调整检查

                // With useTempTable, open stock-check quantities recorded through CheckWrap
                // packages are subtracted from the per-size rows.
                if (useTempTable)
                {
                    DataTable dtCheckWrap = null;

                    #region 查找所有的盘点包
                    StringBuilder sb = new StringBuilder();
                    // Finds each stock-check package's master table name, for the single store or
                    // the store list.
                    sb.AppendLine("SELECT a.MasterTableName FROM CheckWrap a");
                    if (string.IsNullOrEmpty(resultTableCustomer))
                    {
                        sb.AppendLine("WHERE a.Customer_ID=@Customer_ID");
                    }
                    else
                    {
                        sb.AppendFormat("INNER JOIN [{0}] ccc ON a.Customer_ID=ccc.Customer_ID", resultTableCustomer);
                        sb.AppendLine();
                    }

                    IDataParameter[] paramArray = new IDataParameter[1];
                    paramArray[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                    paramArray[0].Value = customer_ID;
                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = sb.ToString();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters = paramArray;

                    dtCheckWrap = dao.ExecuteQueryDataTable(cmd);
                    #endregion

                    string strInsertCheck = string.Empty;
                    // The insert template is built only when at least one package exists; with
                    // none, the loop below does not run.
                    if (dtCheckWrap.Rows.Count >= 1)
                    {
                        StringBuilder sbInsertCheck = new StringBuilder();
                        sbInsertCheck.AppendFormat("INSERT INTO [{0}]", tmpTableSizeNumber);
                        sbInsertCheck.AppendLine();
                        sbInsertCheck.AppendLine("(Customer_ID,Goods_No,ColorID,[Long],[Size],Quantity,SizeIndex)");
                        // {0} is the size column and {1} the package's master table. Quantities
                        // are negated, so a store holding 10 of a size with 3 in a check detail
                        // ends with rows 10 and -3, totalling 7 in the final SUM.
                        sbInsertCheck.AppendLine("SELECT a.Customer_ID,b.Goods_No,c.ColorID,c.Long,s.Size,(-1)*SUM(c.{0}) Quantity,s.DisplayIndex SizeIndex");
                        sbInsertCheck.AppendLine("FROM [{1}] a");
                        // Goods and detail tables are named by suffixing the master name; a master
                        // table CheckX uses CheckXGoods and CheckXDetail.
                        sbInsertCheck.AppendLine("INNER JOIN [{1}Goods] b ON a.CheckID=b.CheckID");
                        sbInsertCheck.AppendLine("INNER JOIN [{1}Detail] c ON b.CheckGoodsID=c.CheckGoodsID");
                        sbInsertCheck.AppendLine("INNER JOIN Goods g ON b.Goods_No=g.Goods_No");
                        sbInsertCheck.AppendLine("INNER JOIN DictSize s ON g.Size_Class=s.Size_Class");
                        if (!existsAllBrand)
                        {
                            sbInsertCheck.AppendLine("INNER JOIN RightBrand rb ON g.Brand=rb.Brand");
                        }
                        if (existsAllGoods)
                        {
                            if (!isCustomerGoods)
                            {
                                sbInsertCheck.AppendFormat("INNER JOIN [{0}] ggg ON b.Goods_No=ggg.Goods_No", resultTableGoods);
                            }
                        }

                        sbInsertCheck.AppendLine();
                        // Packages whose FormulaID is '1' are left out; a NULL FormulaID counts as
                        // included.
                        sbInsertCheck.AppendLine("WHERE ISNULL(a.FormulaID,'')<>'1'");
                        if (!existsAllBrand)
                        {
                            sbInsertCheck.AppendLine("AND rb.UserNo=@UserNo");
                        }
                        sbInsertCheck.AppendLine("AND s.FieldName='{0}'");
                        if (!existsAllGoods)
                        {
                            if (likeGoodsNo)
                            {
                                sbInsertCheck.AppendLine("AND b.Goods_No LIKE @LikeGoodsNo");
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(goods_No))
                                {
                                    sbInsertCheck.AppendLine("AND b.Goods_No = @Goods_No");
                                }
                            }

                            if (!showGoodsAll)
                            {
                                if (!string.IsNullOrEmpty(colorID))
                                {
                                    sbInsertCheck.AppendLine("AND c.ColorID = @ColorID");
                                }
                                if (!string.IsNullOrEmpty(goodsLong))
                                {
                                    sbInsertCheck.AppendLine("AND c.Long = @Long");
                                }
                                if (!string.IsNullOrEmpty(goodsSize))
                                {
                                    sbInsertCheck.AppendLine("AND s.Size = @Size");
                                }
                            }
                        }
                        sbInsertCheck.AppendLine("GROUP BY a.Customer_ID,b.Goods_No,c.ColorID,c.Long,s.Size,s.DisplayIndex");
                        strInsertCheck = sbInsertCheck.ToString();
                    }

                    foreach (DataRow dr in dtCheckWrap.Rows)
                    {
                        string masterTableName = dr[0].ToString();
                        // Packages whose master table no longer exists are skipped instead of
                        // failing the query.
                        if (!GenericBusiness.ExistsTable(masterTableName))
                        {
                            continue;
                        }

                        for (int i = 1; i <= maxSizeCount; i++)
                        {
                            // One insert per size column per package, with all seven parameters
                            // bound each time.
                            string strInsertIntoCheckDetail = string.Format(strInsertCheck, "S" + i.ToString(), masterTableName);

                            IDataParameter[] paramArrayCheckDetail = new IDataParameter[7];
                            paramArrayCheckDetail[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                            paramArrayCheckDetail[0].Value = customer_ID;
                            paramArrayCheckDetail[1] = dao.AddParameter("@UserNo", DataAccess.DataType.Text);
                            paramArrayCheckDetail[1].Value = userNo;
                            paramArrayCheckDetail[2] = dao.AddParameter("@LikeGoodsNo", DataAccess.DataType.Text);
                            paramArrayCheckDetail[2].Value = string.Format("%{0}%", goods_No);
                            paramArrayCheckDetail[3] = dao.AddParameter("@Goods_No", DataAccess.DataType.Text);
                            paramArrayCheckDetail[3].Value = goods_No;
                            paramArrayCheckDetail[4] = dao.AddParameter("@ColorID", DataAccess.DataType.Text);
                            paramArrayCheckDetail[4].Value = colorID;
                            paramArrayCheckDetail[5] = dao.AddParameter("@Long", DataAccess.DataType.Text);
                            paramArrayCheckDetail[5].Value = goodsLong;
                            paramArrayCheckDetail[6] = dao.AddParameter("@Size", DataAccess.DataType.Text);
                            paramArrayCheckDetail[6].Value = goodsSize;
                            DataAccess.CommandStruct cmdCheckDetail = new DataAccess.CommandStruct();
                            cmdCheckDetail.CommandText = strInsertIntoCheckDetail;
                            cmdCheckDetail.CommandType = CommandType.Text;
                            cmdCheckDetail.Parameters = paramArrayCheckDetail;
                            dao.ExecuteNonQuery(cmdCheckDetail);
                        }
                    }
                }
                #endregion 盘点调整检查

                // Retail price columns are shown only if a price table was actually built.
                showRetailPrice = showRetailPrice && !string.IsNullOrEmpty(tmpTablePrice);
                StringBuilder strSQL = new StringBuilder();
                // CurrentBarcode starts false on every row and is set afterwards on rows matching
                // the requested item.
                strSQL.AppendLine("SELECT CAST(0 AS BIT) CurrentBarcode,a.Customer_ID CustomerId,ct.Abbrev CustomerAbbrev");
                strSQL.AppendLine(",a.Goods_No GoodsId,g.Goods_Name GoodsName");
                strSQL.AppendLine(",a.ColorId,clr.Color ColorName");
                strSQL.AppendLine(",a.Long GoodsLong,a.Size GoodsSize");
                strSQL.AppendLine(",SUM(a.Quantity) Quantity");
                // A switched-off optional column adds only an empty line, so the SELECT list stays
                // valid.
                strSQL.AppendLine(showDpPrice ? ",dp.DpPriceByRetail DpPrice,SUM(a.Quantity*dp.DpPriceByRetail) DpAmount" : "");
                strSQL.AppendLine(showRetailPrice ? ",rp.UnitPrice RetailPrice,SUM(a.Quantity*rp.UnitPrice) RetailAmount" : "");
                strSQL.AppendFormat("FROM [{0}] a", tmpTableSizeNumber);
                strSQL.AppendLine();
                strSQL.AppendLine("INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
                // These are INNER joins, so rows whose goods color is missing from vGoodsColor, or
                // whose store is missing from Customer, are dropped.
                strSQL.AppendLine("INNER JOIN vGoodsColor clr ON a.Goods_No=clr.Goods_No AND a.ColorID=clr.ColorID");
				strSQL.AppendLine("INNER JOIN Customer ct ON a.Customer_ID=ct.Customer_ID");
                if (showDpPrice)
                {
                    // With no customer_ID, each row gets its own store's dealer price; otherwise
                    // every row uses the calling store's price.
                    if (string.IsNullOrWhiteSpace(customer_ID))
                        strSQL.AppendLine("LEFT JOIN vGoodsDpPrice dp ON a.Customer_ID=dp.Customer_ID AND a.Goods_No=dp.Goods_No");
                    else
                        strSQL.AppendLine("LEFT JOIN vGoodsDpPrice dp ON a.Goods_No=dp.Goods_No AND dp.Customer_ID=@Customer_ID");
                }
                if (showRetailPrice)
                {
                    strSQL.AppendFormat("LEFT JOIN [{0}] rp ON a.Customer_ID=rp.Customer_ID AND a.Goods_No=rp.Goods_No", tmpTablePrice);
                    strSQL.AppendLine();
                }
                // Shut-out goods are excluded from the result.
                strSQL.AppendLine("WHERE ISNULL(g.Shutout,0)=0");
                strSQL.AppendLine("GROUP BY a.Customer_ID,ct.Abbrev,a.Goods_No,g.Goods_Name,a.ColorId,clr.Color,a.Long,a.Size,a.SizeIndex");
                if (showDpPrice)
                {
                    strSQL.AppendLine(",dp.DpPriceByRetail");
                }
                if (showRetailPrice)
                {
                    strSQL.AppendLine(",rp.UnitPrice");
                }
                if (!showZeroData)
                {
                    strSQL.AppendLine("HAVING SUM(a.Quantity)<>0");
                }
                // The calling store's rows come first, then the others by store, goods, color,
                // long code and size order.
                strSQL.Append("ORDER BY CASE WHEN a.Customer_ID=@Customer_ID THEN 0 ELSE 1 END \n");
                strSQL.AppendLine(",a.Customer_ID,ct.Abbrev,a.Goods_No,g.Goods_Name,a.ColorId,clr.Color,a.Long,a.SizeIndex");

                IDataParameter[] paramArrayResult = new IDataParameter[1];
                paramArrayResult[0] = dao.AddParameter("@Customer_ID", DataAccess.DataType.Text);
                // A null customer_ID is bound as an empty string.
                paramArrayResult[0].Value = customer_ID ?? string.Empty;
                DataAccess.CommandStruct cmdResult = new DataAccess.CommandStruct();
                cmdResult.CommandText = strSQL.ToString();
                cmdResult.CommandType = CommandType.Text;
                cmdResult.Parameters = paramArrayResult;
                DataSet dataSet = dao.ExecuteQueryDataSet(cmdResult);

                // Runs only when a specific item was asked for. Rows whose goods, color, long and
                // size equal the trimmed arguments get CurrentBarcode true. For A1, 01, L and M
                // the filter is GoodsId='A1' AND ColorId='01' AND GoodsLong='L' AND GoodsSize='M'.
                if (!existsAllGoods)
                {
                    DataTable dt = dataSet.Tables[0];
                    string filter = string.Format("GoodsId='{0}' AND ColorId='{1}' AND GoodsLong='{2}' AND GoodsSize='{3}'",
                        (goods_No ?? string.Empty).Trim(), (colorID ?? string.Empty).Trim(), (goodsLong ?? string.Empty).Trim(), (goodsSize ?? string.Empty).Trim());
                    DataRow[] foundRow1 = dt.Select(filter);
                    foreach (DataRow dr in foundRow1)
                    {
                        dr["CurrentBarcode"] = true;
                    }
                }

                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the shared connection on both success and failure, then resets the
                // helper's connection mode.
                dao.Close();
                dao.ManualConnection = false;
            }
        }
        #endregion 依据条件查替商品库存
    }
}
