/*
 * Posts stock bills. Each entry point marks a bill's header row as posted, writes the bill's goods
 * and size-detail rows into new stock rows when asked to, and can write an operation log. The Post
 * overloads take table and column names as arguments, so one routine serves any bill whose header,
 * goods and detail tables are joined by a bill-number column and a goods-ID column. PostShopTinSS
 * is fixed to the ShopTin tables: depending on the two shops, it either replaces the bill's lines
 * with the ShopTinSS copies or records quantity differences through WriteShopTinCompare, and then
 * writes customer stock. Overloads that open their own connection begin one transaction, pass it
 * to their writing statements, commit after the last step and roll back on any exception;
 * overloads that receive a DataAccess or Database plus a transaction leave commit and rollback to
 * the caller. WriteShopTinCompare and WriteStock stage intermediate rows in ## global temporary
 * tables named from fresh GUIDs.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using Dorvitec.DB;
using System.Data.SqlClient;

namespace LorsaTix
{
    /// <summary>
    /// Holds only static methods and declares no fields, so each call works solely through the
    /// connection, transaction or database object it creates or is handed.
    /// </summary>
    public class PostBillBusiness
    {
        #region Post

        #region Post(string billID, string itemID, string mainTable,string goodsTable, string detailTable, string mainID, string goodsID,string postUser,DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName)

        /// <summary>
        /// 过账
        /// </summary>
        /// <param name="billID">单据号码</param>
        /// <param name="itemID">仓位ID</param>
        /// <param name="mainTable">主表</param>
        /// <param name="goodsTable">货品表</param>
        /// <param name="detailTable">明细表</param>
        /// <param name="mainID">单据号字段名</param>
        /// <param name="goodsID">货品ID字段名</param>
        /// <param name="postUser">过账人</param>
        /// <param name="postedDate">过账日期</param>
        /// <param name="postSign">过账标志（1=增加，-1=减少）</param>
        /// <param name="stockSign">过账库存类型（1=实际库存，2=客户库存）</param>
        /// <param name="writeStock">是否写库存</param>
        /// <param name="writeLog">是否写日志</param>
        /// <param name="moduleName">模块</param>
        /// <param name="billTypeName">单据类型名称</param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.Post")]
        public static void Post(string billID, string itemID, string mainTable,string goodsTable, string detailTable, string mainID, string goodsID,string postUser,DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName)
        {
            // This overload owns the whole unit of work: the DataAccess, its connection and the
            // transaction are all created here and released before the method returns.
            DataAccess dataAccess = new DataAccess();
            bool HaveBeginTransaction = false;
            IDbTransaction trans = null;
            try
            {
                dataAccess.ManualConnection = true;  //手动管理数据库连接,当ManualConnection=True的时候需自已维护Connection的状态
                // A dedicated connection is created and opened here so that every command of this
                // posting can share it and join the single transaction begun next.
                dataAccess.Connection = dataAccess.NewConnection();
                dataAccess.Connection.Open();
                // The transaction is begun only once the connection is open, and the flag is set
                // right after it, so the catch block rolls back only a transaction that really
                // exists.
                trans = dataAccess.Connection.BeginTransaction();
                HaveBeginTransaction = true;

                //处理单据和库存
                Post(dataAccess, trans, billID, itemID, mainTable, goodsTable, detailTable, mainID, goodsID, postUser, postedDate, postSign, stockSign, writeStock, writeLog, moduleName, billTypeName);

                // Commit also runs when the inner Post returned early because the bill was already
                // posted or no row was updated; in that case nothing was written and the commit
                // just ends an empty transaction.
                trans.Commit();
            }
            catch (Exception)
            {
                // Any exception from the inner Post undoes every statement that ran on trans, so
                // the posted flag and the stock rows are rolled back together; throw; rethrows the
                // original exception with its stack.
                if (HaveBeginTransaction) trans.Rollback();
                throw;
            }
            finally
            {
                // Because this is in finally, the connection opened above is closed on success, on
                // an early return and on failure alike.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }
        #endregion

        #region Post(string billID, string itemID, string mainTable,string goodsTable, string detailTable, string mainID, string goodsID,string postUser,DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName, DataAccess da, IDbTransaction trans)

        /// <summary>
        /// 过账
        /// </summary>
        /// <param name="billID">单据号码</param>
        /// <param name="itemID">仓位ID</param>
        /// <param name="mainTable">主表</param>
        /// <param name="goodsTable">货品表</param>
        /// <param name="detailTable">明细表</param>
        /// <param name="mainID">单据号字段名</param>
        /// <param name="goodsID">货品ID字段名</param>
        /// <param name="postUser">过账人</param>
        /// <param name="postedDate">过账日期</param>
        /// <param name="postSign">过账标志（1=增加，-1=减少）</param>
        /// <param name="stockSign">过账库存类型（1=实际库存，2=客户库存）</param>
        /// <param name="writeStock">是否写库存</param>
        /// <param name="writeLog">是否写日志</param>
        /// <param name="moduleName">模块</param>
        /// <param name="billTypeName">单据类型名称</param>
        /// <param name="da"></param>
        /// <param name="trans"></param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.Post")]
        public static void Post(string billID, string itemID, string mainTable,string goodsTable, string detailTable, string mainID, string goodsID,string postUser,DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName, DataAccess da, IDbTransaction trans)
        {
            // Forwards to the DataAccess/IDbTransaction overload with the arguments reordered. The
            // caller must already have an open da.Connection with trans begun on it, and remains
            // responsible for committing or rolling back.
            Post(da, trans, billID, itemID, mainTable, goodsTable, detailTable, mainID, goodsID, postUser, postedDate, postSign, stockSign, writeStock, writeLog, moduleName, billTypeName);
        }

        #endregion

        #region Post(Database db, DbTransaction trans, string billID, string itemID, string mainTable, string goodsTable, string detailTable, string mainID, string goodsID, string postUser, DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName)

        /// <summary>
        /// 过账
        /// </summary>
        /// <param name="billID">单据号码</param>
        /// <param name="itemID">仓位ID</param>
        /// <param name="mainTable">主表</param>
        /// <param name="goodsTable">货品表</param>
        /// <param name="detailTable">明细表</param>
        /// <param name="mainID">单据号字段名</param>
        /// <param name="goodsID">货品ID字段名</param>
        /// <param name="postUser">过账人</param>
        /// <param name="postedDate">过账日期</param>
        /// <param name="postSign">过账标志（1=增加，-1=减少）</param>
        /// <param name="stockSign">过账库存类型（1=实际库存，2=客户库存）</param>
        /// <param name="writeStock">是否写库存</param>
        /// <param name="writeLog">是否写日志</param>
        /// <param name="moduleName">模块</param>
        /// <param name="billTypeName">单据类型名称</param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.Post")]
        public static void Post(Database db, DbTransaction trans, string billID, string itemID, string mainTable, string goodsTable, string detailTable, string mainID, string goodsID, string postUser, DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName)
        {
            // Works entirely inside the caller's transaction: each command below is bound to
            // trans.Connection and trans, so the reads see the caller's uncommitted work and the
            // writes join it.
            StringBuilder sb = new StringBuilder();

            #region 判断是否已经过账

            sb.Length = 0;
            // Table and key column names are spliced into the SQL inside square brackets, while
            // the bill number goes in as a parameter; for mainTable "ShopTin" and mainID
            // "ShopTinID" the text reads SELECT COUNT(0) FROM [ShopTin] WHERE Posted=1 AND
            // [ShopTinID]=@BillID.
            sb.AppendFormat("SELECT COUNT(0) FROM [{0}]\n", mainTable);
            sb.AppendFormat("WHERE Posted=1 AND [{0}]=@BillID\n", mainID);
            DbCommand commandCheckPosted = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(commandCheckPosted, "BillID", DbType.AnsiString, billID);
            commandCheckPosted.Connection = trans.Connection;
            commandCheckPosted.Transaction = trans;
            // Common.ToInt turns the scalar COUNT result into an int for the test below.
            int v = Common.ToInt(commandCheckPosted.ExecuteScalar());
            // A bill that is already posted makes the whole method a silent no-op: no flag, stock
            // or log is written and no error is raised, so calling Post twice does not add the
            // stock twice.
            if (v >= 1) return;

            #endregion

            bool postedTimeExist;

            #region 写单据表过账标志

            // PostedTime is set only when the header table has that column, so tables without it
            // still receive a valid UPDATE.
            postedTimeExist = GenericBusiness.IsExistsTableColumn(mainTable, "PostedTime");
            sb.Length = 0;
            // Example: with a PostedTime column the text becomes UPDATE [T] SET
            // Posted=1,PostedDate=@PostedDate,PostUser=@PostUser,PostedTime=@PostedTime followed
            // by the WHERE line; without the column the last assignment is simply absent.
            sb.AppendFormat("UPDATE [{0}] SET Posted=1,PostedDate=@PostedDate,PostUser=@PostUser{1}",
                mainTable, postedTimeExist ? ",PostedTime=@PostedTime" : "");
            sb.AppendLine();
            sb.AppendFormat("WHERE (Posted=0 OR Posted IS NULL) AND [{0}]=@BillID",
                mainID);
            sb.AppendLine();
            DbCommand command = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(command, "BillID", DbType.AnsiString, billID);
            // Only the date part of postedDate goes into PostedDate, while PostedTime takes
            // DateTime.Now of the process running this code, so the two can name different days.
            db.AddInParameter(command, "PostedDate", DbType.AnsiString, postedDate.Date);
            db.AddInParameter(command, "PostUser", DbType.AnsiString, postUser);
            // @PostedTime is added whether or not the SQL mentions it, so the parameter list does
            // not depend on postedTimeExist.
            db.AddInParameter(command, "PostedTime", DbType.AnsiString, DateTime.Now);
            command.Connection = trans.Connection;
            command.Transaction = trans;
            // The WHERE clause matches only unposted rows, so zero affected rows means the bill
            // does not exist or was posted between the check above and this update; either way
            // stock and log are skipped.
            if (command.ExecuteNonQuery() == 0) return;

            #endregion

            #region 写库存

            // Stock is written only after the flag update has changed a row, and inside the same
            // transaction, so once committed the stock rows and the posted flag come from one unit
            // of work.
            if (writeStock)
            {
                GenericBusiness bll = new GenericBusiness();
                // The number of size columns comes from GenericBusiness and is passed to
                // WriteStock, which uses it to build every size column list in its SQL.
                int maxSizeCount = bll.GetMaxSizeCount();
                WriteStock(db, trans, billID, mainTable, goodsTable, detailTable, mainID, goodsID, itemID,
                    maxSizeCount, postSign, stockSign);
            }
            #endregion

            #region 写日志

            // The log call runs after stock and is not handed the transaction. Its action text is
            // "审核" followed by billTypeName, and moduleName and billID are passed along with it.
            if (writeLog)
            {
                GenericBusiness bll = new GenericBusiness();
                bll.WriteLog("服务端", postUser, moduleName, "审核", "审核" + billTypeName,
                    moduleName, billID, "", "", "");
            }

            #endregion

        }
        #endregion

        #region Post(DataAccess dataAccess, IDbTransaction transaction, string billID, string itemID, string mainTable, string goodsTable, string detailTable, string mainID, string goodsID, string postUser, DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName)

        /// <summary>
        /// 过账
        /// </summary>
        /// <param name="billID">单据号码</param>
        /// <param name="itemID">仓位ID</param>
        /// <param name="mainTable">主表</param>
        /// <param name="goodsTable">货品表</param>
        /// <param name="detailTable">明细表</param>
        /// <param name="mainID">单据号字段名</param>
        /// <param name="goodsID">货品ID字段名</param>
        /// <param name="postUser">过账人</param>
        /// <param name="postedDate">过账日期</param>
        /// <param name="postSign">过账标志（1=增加，-1=减少）</param>
        /// <param name="stockSign">过账库存类型（1=实际库存，2=客户库存）</param>
        /// <param name="writeStock">是否写库存</param>
        /// <param name="writeLog">是否写日志</param>
        /// <param name="moduleName">模块</param>
        /// <param name="billTypeName">单据类型名称</param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.Post")]
        public static void Post(DataAccess dataAccess, IDbTransaction transaction, string billID, string itemID, string mainTable, string goodsTable, string detailTable, string mainID, string goodsID, string postUser, DateTime postedDate, int postSign, int stockSign, bool writeStock, bool writeLog, string moduleName, string billTypeName)
        {
            // Same contract and steps as the Database overload, built on DataAccess command
            // structs: each command runs on dataAccess.Connection inside transaction, and the
            // early returns are the same.
            StringBuilder sb = new StringBuilder();

            #region 判断是否已经过账

            sb.Length = 0;
            sb.AppendFormat("SELECT COUNT(0) FROM [{0}]\n", mainTable);
            sb.AppendFormat("WHERE Posted=1 AND [{0}]=@BillID\n", mainID);
            DataAccess.CommandStruct cs;
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            // AddParameter creates the parameter object and its value is set afterwards; the
            // CommandStruct carries the array into NewCommand together with the connection and
            // transaction.
            cs.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
            cs.Parameters[0].Value = billID;
            IDbCommand commandCheckPosted = dataAccess.NewCommand(cs, dataAccess.Connection, transaction);
            int v = Common.ToInt(commandCheckPosted.ExecuteScalar());
            // An already posted bill returns here before anything is written, so a second call
            // adds no stock.
            if (v >= 1) return;
            #endregion

            bool postedTimeExist;

            #region 写单据表过账标志

            // As in the Database overload, PostedTime is included only when the header table has
            // such a column.
            postedTimeExist = GenericBusiness.IsExistsTableColumn(mainTable, "PostedTime");
            sb.Length = 0;
            sb.AppendFormat("UPDATE [{0}] SET Posted=1,PostedDate=@PostedDate,PostUser=@PostUser{1}",
                mainTable, postedTimeExist ? ",PostedTime=@PostedTime" : "");
            sb.AppendLine();
            sb.AppendFormat("WHERE (Posted=0 OR Posted IS NULL) AND [{0}]=@BillID",
                mainID);
            sb.AppendLine();
            DataAccess.CommandStruct csPosted;
            csPosted.CommandText = sb.ToString();
            csPosted.CommandType = CommandType.Text;
            csPosted.Parameters = new IDataParameter[4];
            csPosted.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
            csPosted.Parameters[0].Value = billID;
            // PostedDate and PostedTime are sent as DateTime values, the first with the time of
            // day removed and the second as the current clock reading.
            csPosted.Parameters[1] = dataAccess.AddParameter("@PostedDate", DataAccess.DataType.DateTime);
            csPosted.Parameters[1].Value = postedDate.Date;
            csPosted.Parameters[2] = dataAccess.AddParameter("@PostUser", DataAccess.DataType.String);
            csPosted.Parameters[2].Value = postUser;
            csPosted.Parameters[3] = dataAccess.AddParameter("@PostedTime", DataAccess.DataType.DateTime);
            csPosted.Parameters[3].Value = DateTime.Now;
            IDbCommand commandWritePosted = dataAccess.NewCommand(csPosted, dataAccess.Connection, transaction);
            // Zero affected rows stops here before stock or log, for the same reasons as in the
            // Database overload: bill missing or posted in the meantime.
            if (commandWritePosted.ExecuteNonQuery() == 0) return;

            #endregion

            #region 写库存

            // WriteStock is called through its DataAccess overload, so its temporary tables and
            // stock inserts share this transaction.
            if (writeStock)
            {
                GenericBusiness bll = new GenericBusiness();
                int maxSizeCount = bll.GetMaxSizeCount();
                WriteStock(dataAccess, transaction, billID, mainTable, goodsTable, detailTable, mainID, goodsID, itemID,
                    maxSizeCount, postSign, stockSign);
            }
            #endregion

            #region 写日志

            if (writeLog)
            {
                GenericBusiness bll = new GenericBusiness();
                bll.WriteLog("服务端", postUser, moduleName, "审核", "审核" + billTypeName,
                    moduleName, billID, "", "", "");
            }

            #endregion
        }

        #endregion

        #region PostShopTinSS(string billID, string postUser, DateTime postedDate, bool writeLog, string moduleName, string billTypeName)

        /// <summary>
        /// 导购入库单审核
        /// </summary>
        /// <param name="billID"> 单据编号 </param>
        /// <param name="postUser">过账人</param>
        /// <param name="postedDate">过账日期</param>
        /// <param name="writeLog"> 是否写日志 </param>
        /// <param name="moduleName"> 模块名称 </param>
        /// <param name="billTypeName"> 单据类型名称 </param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.PostShopTinSS")]
        public static void PostShopTinSS(string billID, string postUser, DateTime postedDate, bool writeLog, string moduleName, string billTypeName)
        {
            // The size column count is read once and reused by both the line copy and WriteStock,
            // so every size column list in this posting has the same width.
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();

            // The first read below runs before the connection and transaction further down are
            // created, so it is not part of that transaction.
            DataAccess dataAccess = new DataAccess();
            bool recentlySale = false;

            #region 是否已经审核

            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            // Posted is the third column of this SELECT, and the check below reads it by position
            // (index 2); reordering the columns would change what that check tests.
            sb.AppendLine("SELECT TinShop,ToutShop,Posted,Type FROM [ShopTin]");
            sb.AppendLine("WHERE [ShopTinID]=@BillID");
            try
            {
                DataAccess.CommandStruct cs;
                cs.CommandText = sb.ToString();
                cs.CommandType = CommandType.Text;
                cs.Parameters = new IDataParameter[1];
                cs.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
                cs.Parameters[0].Value = billID;
                // Depending on the row found, the method returns quietly when the bill is missing
                // or already posted, in which case no connection is opened and nothing is written.
                DataTable dt = dataAccess.ExecuteQueryDataTable(cs);

                //单据不存在
                if (dt.Rows.Count == 0) return;

                //已经审核了
                if (ConvertService.ConvertToBool(dt.Rows[0][2])) return;

                CustomerBusiness bllCustomer = new CustomerBusiness();

                DataRow row = dt.Rows[0];
                // Only Type 2 bills can take the recentlySale path; every other type leaves it
                // false and goes to the compare branch.
                if (ConvertService.ConvertToInt(row["Type"]) == 2)
                {
                    // recentlySale is true only when IsSelfCustomer is true for TinShop and false
                    // for ToutShop; for example true and true gives false, true and false gives
                    // true.
                    recentlySale = bllCustomer.IsSelfCustomer(ConvertService.ConvertToString(row["TinShop"])) &&
                        !bllCustomer.IsSelfCustomer(ConvertService.ConvertToString(row["ToutShop"]));
                }
            }
            catch (Exception)
            {
                throw;
            }

            #endregion

            bool HaveBeginTransaction = false;
            IDbTransaction trans = null;
            try
            {
                // From here the method manages the connection itself, so it must be closed in the
                // finally block below.
                dataAccess.ManualConnection = true;  //手动管理数据库连接,当ManualConnection=True的时候需自已维护Connection的状态
                dataAccess.Connection = dataAccess.NewConnection();
                dataAccess.Connection.Open();

                sb.Length = 0;

                #region 更新单据表

                // The transaction covers every statement from here to the commit that is given
                // trans: the flag update, the line replacement or comparison, and the stock write.
                trans = dataAccess.Connection.BeginTransaction();
                HaveBeginTransaction = true;

                sb.Length = 0;
                // Unlike Post, no PostedTime column is set here; the WHERE clause still leaves an
                // already posted row untouched.
                sb.AppendLine("UPDATE [ShopTin] SET Posted=1,PostedDate=@PostedDate,PostUser=@PostUser");
                sb.AppendLine("WHERE (Posted=0 OR Posted IS NULL) AND [ShopTinID]=@BillID");
                DataAccess.CommandStruct cs;
                cs.CommandText = sb.ToString();
                cs.CommandType = CommandType.Text;
                cs.Parameters = new IDataParameter[3];
                cs.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
                cs.Parameters[0].Value = billID;
                cs.Parameters[1] = dataAccess.AddParameter("@PostedDate", DataAccess.DataType.DateTime);
                // This uses the caller's postedDate, with the time of day removed.
                cs.Parameters[1].Value = postedDate.Date;
                cs.Parameters[2] = dataAccess.AddParameter("@PostUser", DataAccess.DataType.String);
                cs.Parameters[2].Value = postUser;
                dataAccess.NewCommand(cs, dataAccess.Connection, trans).ExecuteNonQuery();



                // In this case the bill's current goods and detail lines are discarded and
                // replaced with the ShopTinSS copies, so the stock written below reflects the
                // ShopTinSS quantities.
                if (recentlySale)
                {
                    // Details are deleted first because their EXISTS filter finds this bill's
                    // lines through ShopTinGoods; deleting the goods rows first would leave these
                    // details unmatched and still in place.
                    string sql = @"DELETE FROM ShopTinDetail 
                            WHERE EXISTS (SELECT 0 FROM ShopTinGoods 
                                WHERE ShopTinID=@ShopTinID AND ShopTinGoodsID=ShopTinDetail.ShopTinGoodsID)";
                    DataAccess.CommandStruct cs2;
                    cs2.CommandText = sql;
                    cs2.CommandType = CommandType.Text;
                    cs2.Parameters = new IDataParameter[1];
                    cs2.Parameters[0] = dataAccess.AddParameter("@ShopTinID", DataAccess.DataType.String);
                    cs2.Parameters[0].Value = billID;
                    dataAccess.NewCommand(cs2, dataAccess.Connection, trans).ExecuteNonQuery();

                    // Once the details are gone, the bill's goods rows can be removed by bill
                    // number alone.
                    string sql2 = @"DELETE FROM ShopTinGoods 
                            WHERE ShopTinID=@ShopTinID";
                    DataAccess.CommandStruct cs3;
                    cs3.CommandText = sql2;
                    cs3.CommandType = CommandType.Text;
                    cs3.Parameters = new IDataParameter[1];
                    cs3.Parameters[0] = dataAccess.AddParameter("@ShopTinID", DataAccess.DataType.String);
                    cs3.Parameters[0].Value = billID;

                    dataAccess.NewCommand(cs3, dataAccess.Connection, trans).ExecuteNonQuery();


                    // ShopTinSSGoodsID is copied into ShopTinGoodsID, so each new goods row keeps
                    // the ID that its ShopTinSSDetail rows already carry.
                    string sql3 = @"INSERT INTO ShopTinGoods(ShopTinGoodsID,ShopTinID,Goods_No,Grade,Quantity,UnitPrice,BalancePrice,CostPrice,CompanyCostPrice,NotTaxPrice,TaxRate,Discount)
                            SELECT ShopTinSSGoodsID,ShopTinID,Goods_No,Grade,Quantity,UnitPrice,BalancePrice,CostPrice,CompanyCostPrice,NotTaxPrice,TaxRate,Discount
                            FROM ShopTinSSGoods
                                WHERE ShopTinID=@ShopTinID";
                    DataAccess.CommandStruct cs4;
                    cs4.CommandText = sql3;
                    cs4.CommandType = CommandType.Text;
                    cs4.Parameters = new IDataParameter[1];
                    cs4.Parameters[0] = dataAccess.AddParameter("@ShopTinID", DataAccess.DataType.String);
                    cs4.Parameters[0].Value = billID;
                    dataAccess.NewCommand(cs4, dataAccess.Connection, trans).ExecuteNonQuery();


                    // The detail copy picks ShopTinSSDetail rows through ShopTinSSGoods, and
                    // because the IDs were carried over unchanged they attach to the goods rows
                    // just inserted; the same SizeField list fills both the column list and the
                    // select list, so the size columns line up by position.
                    string sql4 = string.Format(@"INSERT INTO ShopTinDetail(ShopTinGoodsID,ColorID,Long,{0})
                            SELECT ShopTinSSGoodsID,ColorID,Long,{0}
                            FROM ShopTinSSDetail
                                WHERE EXISTS (SELECT 0 FROM ShopTinSSGoods 
                                    WHERE ShopTinID=@ShopTinID AND ShopTinSSGoodsID=ShopTinSSDetail.ShopTinSSGoodsID)",
                                   SizeField.GetSizeFieldForInsert(maxSizeCount, ""));
                    DataAccess.CommandStruct cs5;
                    cs5.CommandText = sql4;
                    cs5.CommandType = CommandType.Text;
                    cs5.Parameters = new IDataParameter[1];
                    cs5.Parameters[0] = dataAccess.AddParameter("@ShopTinID", DataAccess.DataType.String);
                    cs5.Parameters[0].Value = billID;
                    dataAccess.NewCommand(cs5, dataAccess.Connection, trans).ExecuteNonQuery();
                }
                else
                {
                    // Otherwise the bill's lines are kept, and the quantity differences between
                    // ShopTin and ShopTinSS are recorded in ShopTinCompare.
                    WriteShopTinCompare(dataAccess, trans, billID, maxSizeCount);
                }

                // Stock is written from the ShopTin tables in both branches, with TinShop as the
                // item column, postSign 1 and stockSign 2; since stockSign is not 1, WriteStock
                // writes to CStock with Customer_ID.
                WriteStock(dataAccess, trans, billID, "ShopTin", "ShopTinGoods", "ShopTinDetail", "ShopTinID", "ShopTinGoodsID",
                                    "TinShop", maxSizeCount, 1, 2);

                #endregion

                #region 写日志

                // The log call receives no transaction argument, so its arguments are the only
                // thing it takes from this posting.
                if (writeLog)
                {
                    GenericBusiness bll = new GenericBusiness();
                    bll.WriteLog("服务端", postUser, moduleName, "审核", "审核" + billTypeName,
                        moduleName, billID, "", "", "");
                }

                #endregion

                // Commit is reached only after the line handling and stock write have returned;
                // any exception before it goes to the catch and rolls the posting back.
                trans.Commit();

            }
            catch (Exception)
            {
                // HaveBeginTransaction stays false if opening the connection or beginning the
                // transaction failed, so Rollback is called only on a transaction that exists.
                if (HaveBeginTransaction) trans.Rollback();
                throw;
            }
            finally
            {
                // Closing in finally releases the connection opened above on every exit after it,
                // failures included.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        #endregion

        #region PostShopTinSS(string billID, string postUser, DateTime postedDate, bool writeLog, string moduleName, string billTypeName, DataAccess da, IDbTransaction trans)

        /// <summary>
        /// 导购入库单审核
        /// </summary>
        /// <param name="billID"> 单据编号 </param>
        /// <param name="postUser">过账人</param>
        /// <param name="postedDate">过账日期</param>
        /// <param name="writeLog"> 是否写日志 </param>
        /// <param name="moduleName"> 模块名称 </param>
        /// <param name="billTypeName"> 单据类型名称 </param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.PostShopTinSS")]
        public static void PostShopTinSS(string billID, string postUser, DateTime postedDate, bool writeLog, string moduleName, string billTypeName, DataAccess da, IDbTransaction trans)
        {
            // This overload runs its SQL, including the first read, on da.Connection within the
            // caller's trans, and never commits or rolls back; the caller decides.
            bool recentlySale = false;
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
            #region 是否已经审核

            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.AppendLine("SELECT TinShop,ToutShop,Posted,Type FROM [ShopTin]");
            sb.AppendLine("WHERE [ShopTinID]=@BillID");
            DataAccess.CommandStruct cs;
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@BillID", DataAccess.DataType.String);
            cs.Parameters[0].Value = billID;
            // The reader runs inside trans, so it sees changes the caller has already made earlier
            // in the same transaction.
            IDataReader reader = da.NewCommand(cs, da.Connection, trans).ExecuteReader();
            int intType = 0;
            bool boolPosted = false;
            string strShopOut = string.Empty;
            string strShopIn = string.Empty;
            // Only the first row is read; the break leaves the loop after it. If no row matches,
            // the defaults stay (not posted, Type 0), so the method goes on to the update and the
            // compare branch, which then find no rows for this bill.
            while (reader.Read())
            {
                boolPosted = ConvertService.ConvertToBool(reader["Posted"]);
                intType = ConvertService.ConvertToInt(reader["Type"]);
                // strShopOut receives TinShop and strShopIn receives ToutShop, so the test below
                // applies the same TinShop/ToutShop rule as the other overload.
                strShopOut = ConvertService.ConvertToString(reader["TinShop"]);
                strShopIn = ConvertService.ConvertToString(reader["ToutShop"]);
                break;
            }
            // The reader is closed before any further command, because a connection with an open
            // data reader generally refuses to run another command.
            reader.Close();

            //已经审核了
            if (boolPosted) return;

            CustomerBusiness bllCustomer = new CustomerBusiness();

            // As in the other overload, only Type 2 bills are checked, and recentlySale needs a
            // self customer in TinShop and a non-self one in ToutShop.
            if (intType == 2)
            {
                recentlySale = bllCustomer.IsSelfCustomer(strShopOut) &&
                    !bllCustomer.IsSelfCustomer(strShopIn);
            }

            #endregion

            #region 更新单据表
            sb.Length = 0;
            sb.Length = 0;
            // Same flag update as the other overload; PostedDate keeps only the date part of
            // postedDate.
            sb.AppendLine("UPDATE [ShopTin] SET Posted=1,PostedDate=@PostedDate,PostUser=@PostUser");
            sb.AppendLine("WHERE (Posted=0 OR Posted IS NULL) AND [ShopTinID]=@BillID");
            DataAccess.CommandStruct csA;
            csA.CommandText = sb.ToString();
            csA.CommandType = CommandType.Text;
            csA.Parameters = new IDataParameter[3];
            csA.Parameters[0] = da.AddParameter("@BillID", DataAccess.DataType.String);
            csA.Parameters[0].Value = billID;
            csA.Parameters[1] = da.AddParameter("@PostedDate", DataAccess.DataType.DateTime);
            csA.Parameters[1].Value = postedDate.Date;
            csA.Parameters[2] = da.AddParameter("@PostUser", DataAccess.DataType.String);
            csA.Parameters[2].Value = postUser;
            da.NewCommand(csA, da.Connection, trans).ExecuteNonQuery();
            #region 内部交易,需要先删除转换过来的数据，将实际入库转入订单中

            // The line replacement below matches the other overload step for step: details deleted
            // before goods, goods copied before details, all inside trans.
            if (recentlySale)
            {
                // Deleting the details first matters because the EXISTS filter finds them through
                // the ShopTinGoods rows deleted next.
                string sql = @"DELETE FROM ShopTinDetail 
                            WHERE EXISTS (SELECT 0 FROM ShopTinGoods 
                                WHERE ShopTinID=@ShopTinID AND ShopTinGoodsID=ShopTinDetail.ShopTinGoodsID)";
                DataAccess.CommandStruct cs2;
                cs2.CommandText = sql;
                cs2.CommandType = CommandType.Text;
                cs2.Parameters = new IDataParameter[1];
                cs2.Parameters[0] = da.AddParameter("@ShopTinID", DataAccess.DataType.String);
                cs2.Parameters[0].Value = billID;
                da.NewCommand(cs2, da.Connection, trans).ExecuteNonQuery();
                string sql2 = @"DELETE FROM ShopTinGoods 
                            WHERE ShopTinID=@ShopTinID";
                DataAccess.CommandStruct cs3;
                cs3.CommandText = sql2;
                cs3.CommandType = CommandType.Text;
                cs3.Parameters = new IDataParameter[1];
                cs3.Parameters[0] = da.AddParameter("@ShopTinID", DataAccess.DataType.String);
                cs3.Parameters[0].Value = billID;

                da.NewCommand(cs3, da.Connection, trans).ExecuteNonQuery();
                // ShopTinSSGoodsID becomes ShopTinGoodsID, so the details copied next attach to
                // these rows.
                string sql3 = @"INSERT INTO ShopTinGoods(ShopTinGoodsID,ShopTinID,Goods_No,Grade,Quantity,UnitPrice,BalancePrice,CostPrice,CompanyCostPrice,NotTaxPrice,TaxRate,Discount)
                            SELECT ShopTinSSGoodsID,ShopTinID,Goods_No,Grade,Quantity,UnitPrice,BalancePrice,CostPrice,CompanyCostPrice,NotTaxPrice,TaxRate,Discount
                            FROM ShopTinSSGoods
                                WHERE ShopTinID=@ShopTinID";
                DataAccess.CommandStruct cs4;
                cs4.CommandText = sql3;
                cs4.CommandType = CommandType.Text;
                cs4.Parameters = new IDataParameter[1];
                cs4.Parameters[0] = da.AddParameter("@ShopTinID", DataAccess.DataType.String);
                cs4.Parameters[0].Value = billID;
                da.NewCommand(cs4, da.Connection, trans).ExecuteNonQuery();
                // The SizeField list fills both column lists, so the size columns match by
                // position.
                string sql4 = string.Format(@"INSERT INTO ShopTinDetail(ShopTinGoodsID,ColorID,Long,{0})
                            SELECT ShopTinSSGoodsID,ColorID,Long,{0}
                            FROM ShopTinSSDetail
                                WHERE EXISTS (SELECT 0 FROM ShopTinSSGoods 
                                    WHERE ShopTinID=@ShopTinID AND ShopTinSSGoodsID=ShopTinSSDetail.ShopTinSSGoodsID)",
                                    SizeField.GetSizeFieldForInsert(maxSizeCount, ""));
                DataAccess.CommandStruct cs5;
                cs5.CommandText = sql4;
                cs5.CommandType = CommandType.Text;
                cs5.Parameters = new IDataParameter[1];
                cs5.Parameters[0] = da.AddParameter("@ShopTinID", DataAccess.DataType.String);
                cs5.Parameters[0].Value = billID;
                da.NewCommand(cs5, da.Connection, trans).ExecuteNonQuery();
            }
            #endregion
            else
            {
                // Without recentlySale the lines stay as they are, and the differences are written
                // to ShopTinCompare inside the caller's transaction.
                WriteShopTinCompare(da, trans, billID, maxSizeCount);
            }

            // Customer stock is written from the ShopTin tables with TinShop as item column,
            // adding quantities (postSign 1) to CStock (stockSign 2).
            WriteStock(da, trans, billID, "ShopTin", "ShopTinGoods", "ShopTinDetail", "ShopTinID", "ShopTinGoodsID",
                                "TinShop", maxSizeCount, 1, 2);
            #endregion

            #region 写日志

            // As in the other overloads, the log call receives no transaction argument.
            if (writeLog)
            {
                GenericBusiness bll = new GenericBusiness();
                bll.WriteLog("服务端", postUser, moduleName, "审核", "审核" + billTypeName,
                    moduleName, billID, "", "", "");
            }

            #endregion
        }
        #endregion

        #region WriteShopTinCompare(DataAccess dataAccess, IDbTransaction transaction, string billID, int sizeCount)

        /// <summary>
        /// 写导购入库单审核匹配
        /// </summary>
        /// <param name="dataAccess"> 数据访问对象 </param>
        /// <param name="transaction"> 事务 </param>
        /// <param name="billID"> 单据号码 </param>
        /// <param name="sizeCount"> 尺码列数 </param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.WriteShopTinCompare")]
        public static void WriteShopTinCompare(DataAccess dataAccess, IDbTransaction transaction, string billID, int sizeCount)
        {
            // Compares a ShopTin bill's quantities with its ShopTinSS copy and stores every
            // goods/color/length/size combination whose two sides differ in ShopTinCompare,
            // replacing earlier rows for the bill.
            StringBuilder sb = new StringBuilder();
            // Global temporary tables (## prefix) are visible to other connections, so each name
            // gets a fresh GUID in "N" format (32 hex digits, no hyphens) to keep concurrent
            // postings from sharing a table.
            string removeTable = "##" + Guid.NewGuid().ToString("N");
            sb.Length = 0;
            // The first staging table holds this bill's ShopTin lines: goods, color and length
            // from the two tables plus the size columns taken from ShopTinDetail under the b.
            // prefix.
            sb.AppendLine("SELECT a.Goods_No,b.ColorID,b.Long,");
            sb.AppendFormat(SizeHelper.GetSizeSql(sizeCount, "b."));
            sb.AppendLine();
            sb.AppendFormat("INTO [{0}]", removeTable);
            sb.AppendLine();
            sb.AppendLine("FROM ShopTinGoods a");
            sb.AppendLine("INNER JOIN ShopTinDetail b ON a.ShopTinGoodsID=b.ShopTinGoodsID");
            sb.AppendLine("WHERE a.ShopTinID=@BillID");
            DataAccess.CommandStruct cs;
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
            cs.Parameters[0].Value = billID;
            dataAccess.NewCommand(cs, dataAccess.Connection, transaction).ExecuteNonQuery();

            // The second staging table is built the same way from the ShopTinSS tables, so both
            // sides of the comparison start with the same columns.
            string removeTable2 = "##" + Guid.NewGuid().ToString("N");
            sb.Length = 0;
            sb.AppendLine("SELECT a.Goods_No,b.ColorID,b.Long,");
            sb.AppendFormat(SizeHelper.GetSizeSql(sizeCount, "b."));
            sb.AppendLine();
            sb.AppendFormat("INTO [{0}]", removeTable2);
            sb.AppendLine();
            sb.AppendLine("FROM ShopTinSSGoods a");
            sb.AppendLine("INNER JOIN ShopTinSSDetail b ON a.ShopTinSSGoodsID=b.ShopTinSSGoodsID");
            sb.AppendLine("WHERE a.ShopTinID=@BillID");
            DataAccess.CommandStruct cs2;
            cs2.CommandText = sb.ToString();
            cs2.CommandType = CommandType.Text;
            cs2.Parameters = new IDataParameter[1];
            cs2.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
            cs2.Parameters[0].Value = billID;
            dataAccess.NewCommand(cs2, dataAccess.Connection, transaction).ExecuteNonQuery();

            string colTable = "##" + Guid.NewGuid().ToString("N");
            DataAccess.CommandStruct csSP;
            // p_GetColDataFromSize receives the name of a source table and of a target table; the
            // comparison further down reads Goods_No, ColorID, Long, Size and Quantity from the
            // target.
            csSP.CommandText = "p_GetColDataFromSize";
            csSP.CommandType = CommandType.StoredProcedure;
            csSP.Parameters = new IDataParameter[2];
            csSP.Parameters[0] = dataAccess.AddParameter("@RowTable", DataAccess.DataType.String);
            csSP.Parameters[0].Value = removeTable;
            csSP.Parameters[1] = dataAccess.AddParameter("@ColTable", DataAccess.DataType.String);
            csSP.Parameters[1].Value = colTable;
            dataAccess.NewCommand(csSP, dataAccess.Connection, transaction).ExecuteNonQuery();
            // From here removeTable names the procedure's target table, and that is the name the
            // comparison reads and the final drop removes.
            removeTable = colTable;

            string colTable2 = "##" + Guid.NewGuid().ToString("N");
            DataAccess.CommandStruct csSP2;
            csSP2.CommandText = "p_GetColDataFromSize";
            csSP2.CommandType = CommandType.StoredProcedure;
            csSP2.Parameters = new IDataParameter[2];
            csSP2.Parameters[0] = dataAccess.AddParameter("@RowTable", DataAccess.DataType.String);
            csSP2.Parameters[0].Value = removeTable2;
            csSP2.Parameters[1] = dataAccess.AddParameter("@ColTable", DataAccess.DataType.String);
            csSP2.Parameters[1].Value = colTable2;
            dataAccess.NewCommand(csSP2, dataAccess.Connection, transaction).ExecuteNonQuery();
            // The ShopTinSS side is switched the same way, so both sides are compared in the same
            // form.
            removeTable2 = colTable2;

            string tmpTable = "##" + Guid.NewGuid().ToString("N");

            sb.Length = 0;
            // Both sides are stacked with UNION ALL, ShopTin quantities as OutQuantity and
            // ShopTinSS quantities as InQuantity with 0 on the other side, then grouped by goods,
            // color, length and size.
            sb.AppendLine("SELECT a.Goods_No, a.ColorID, a.Long, a.Size");
            sb.AppendLine("     , SUM(OutQuantity) AS OutQuantity, SUM(InQuantity) AS InQuantity");
            // Example: goods G, color 01, size M with 5 on ShopTin and 3 on ShopTinSS gives
            // OutQuantity 5, InQuantity 3 and CompareQuantity 2; ISNULL counts a NULL quantity as
            // 0.
            sb.AppendLine("     , SUM(ISNULL(OutQuantity, 0) - ISNULL(InQuantity, 0)) AS CompareQuantity");
            sb.AppendFormat("INTO [{0}]", tmpTable);
            sb.AppendLine("FROM (");
            sb.AppendLine("     SELECT Goods_No, ColorID, Long, Size, Quantity AS OutQuantity, 0 AS InQuantity");
            sb.AppendFormat("     FROM [{0}]", removeTable);
            sb.AppendLine();
            sb.AppendLine("     UNION ALL");
            sb.AppendLine("     SELECT Goods_No, ColorID, Long, Size, 0, Quantity");
            sb.AppendFormat("     FROM [{0}]", removeTable2);
            sb.AppendLine();
            // The inner join to Goods leaves out any line whose Goods_No has no Goods row.
            sb.AppendLine("     ) a INNER JOIN Goods b ON a.Goods_No=b.Goods_No");
            sb.AppendLine("GROUP BY a.Goods_No, a.ColorID, a.Long, a.Size");
            // Combinations whose sides balance, for example 4 and 4, are left out, so only
            // differences reach ShopTinCompare.
            sb.AppendLine("HAVING SUM(ISNULL(OutQuantity, 0) - ISNULL(InQuantity, 0)) <> 0");

            // This statement has no parameters, so it uses the plain-string NewCommand overload.
            dataAccess.NewCommand(sb.ToString(), dataAccess.Connection, transaction).ExecuteNonQuery();

            sb.Length = 0;
            // Old compare rows for this bill are deleted in the same batch before the insert, so
            // running the comparison again replaces its result instead of adding to it.
            sb.AppendLine("DELETE FROM ShopTinCompare WHERE ShopTinID=@BillID");
            sb.AppendLine("INSERT INTO [ShopTinCompare]");
            sb.AppendLine("     ([ShopTinID], Goods_No, ColorID, Long, Size, OutQuantity, InQuantity, CompareQuantity)");
            sb.AppendLine(@"SELECT @BillID, a.Goods_No, a.ColorID, a.Long, a.Size, SUM(a.OutQuantity), SUM(a.InQuantity), SUM(a.CompareQuantity)");
            sb.AppendFormat("FROM [{0}] a", tmpTable);
            sb.AppendLine();
            // The join to vGoodsSize on goods and size keeps only sizes found in that view and
            // brings in DisplayIndex for the grouping and ordering.
            sb.AppendLine("INNER JOIN vGoodsSize B ON A.Goods_No = B.Goods_No AND A.Size = B.Size");
            sb.AppendLine("GROUP BY A.Goods_No, A.ColorID, A.Long, a.Size, B.DisplayIndex");
            sb.AppendLine("ORDER BY A.Goods_No, A.ColorID, A.Long, B.DisplayIndex");
            DataAccess.CommandStruct cs3;
            cs3.CommandText = sb.ToString();
            cs3.CommandType = CommandType.Text;
            cs3.Parameters = new IDataParameter[1];
            cs3.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
            cs3.Parameters[0].Value = billID;
            dataAccess.NewCommand(cs3, dataAccess.Connection, transaction).ExecuteNonQuery();
            // The three tables the comparison used are dropped through p_DropTable inside the
            // transaction; the names are the GUID-based strings built above.
            dataAccess.NewCommand("p_DropTable '" + removeTable + "'", dataAccess.Connection, transaction).ExecuteNonQuery();
            dataAccess.NewCommand("p_DropTable '" + removeTable2 + "'", dataAccess.Connection, transaction).ExecuteNonQuery();
            dataAccess.NewCommand("p_DropTable '" + tmpTable + "'", dataAccess.Connection, transaction).ExecuteNonQuery();

        }

        #endregion
        #region WriteStock(Database db, DbTransaction trans, string billID, string mainTable, string goodsTable, string detailTable, string mainID, string goodsID, string itemID, int sizeCount, int postSign, int stockSign)
        /// <summary>
        /// 写库存
        /// </summary>
        /// <param name="db"> 数据访问对象 </param>
        /// <param name="trans"> 事务 </param>
        /// <param name="billID"> 单据号码 </param>
        /// <param name="mainTable"> 主表 </param>
        /// <param name="goodsTable"> 货品表 </param>
        /// <param name="detailTable"> 明细表 </param>
        /// <param name="mainID"> 单据号字段名 </param>
        /// <param name="goodsID"> 货品ID字段名 </param>
        /// <param name="itemID"> 仓位ID </param>
        /// <param name="sizeCount"> 尺码列数 </param>
        /// <param name="postSign"> 过账标志（1=增加，-1=减少） </param>
        /// <param name="stockSign"> 过账库存类型（1=实际库存，2=客户库存） </param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的Torvoza.Fgs.DAL.PostBillBusiness.WriteStock")]
        public static void WriteStock(Database db, DbTransaction trans, string billID, string mainTable,
            string goodsTable, string detailTable, string mainID, string goodsID, string itemID,
            int sizeCount, int postSign, int stockSign)
        {
            // Stages the bill's summed size rows in removeTable, then one numbered row per item,
            // goods and grade in tmpTable, and inserts stock headers and details from those two
            // tables.
            string removeTable = "##" + Guid.NewGuid().ToString("N");
            StringBuilder sb = new StringBuilder();

            sb.Length = 0;
            // itemID is a column name on the main table, such as "TinShop", and is inserted
            // without brackets; its value becomes the ItemID of every staged row.
            sb.AppendFormat("SELECT a.{0} ItemID,b.Goods_No, b.Grade, c.ColorID, c.Long,", itemID);
            sb.AppendLine();
            // postSign is handed to GetSumSizeSql with the size count; per the parameter docs 1
            // adds stock and -1 reduces it.
            sb.AppendLine(SizeHelper.GetSumSizeSql(sizeCount, string.Empty, string.Empty, postSign));
            sb.AppendFormat("INTO [{0}]", removeTable);
            sb.AppendLine();
            sb.AppendFormat("FROM [{0}] a", mainTable);
            sb.AppendLine();
            sb.AppendFormat("   INNER JOIN [{0}] b ON a.[{1}]=b.[{1}]", goodsTable, mainID);
            sb.AppendLine();
            sb.AppendFormat("   INNER JOIN [{0}] c ON b.[{1}]=c.[{1}]", detailTable, goodsID);
            sb.AppendLine();
            sb.AppendFormat("WHERE a.[{0}]=@BillID", mainID);
            sb.AppendLine();
            // Grouping merges repeated lines of the same goods, grade, color and length into one
            // row with summed sizes.
            sb.AppendFormat("GROUP BY a.{0},b.Goods_No, b.Grade, c.ColorID, c.Long", itemID);

            DbCommand commandTmpA = db.GetSqlStringCommand(sb.ToString());
            commandTmpA.Connection = trans.Connection;
            commandTmpA.Transaction = trans;
            db.AddInParameter(commandTmpA, "BillID", DbType.AnsiString, billID);
            commandTmpA.ExecuteNonQuery();

            string tmpTable = "##" + Guid.NewGuid().ToString("N");
            sb.Length = 0;
            // IDENTITY(INT, 1, 1) in SELECT INTO numbers the grouped rows 1, 2, 3 and so on; these
            // IDs later become offsets from maxID that give consecutive stock codes.
            sb.Append("SELECT IDENTITY(INT, 1, 1) AS ID,ItemID, Goods_No, Grade,");
            // Quantity is the SUM of the GetSizePlusSql expression over the staged rows, one total
            // per item, goods and grade.
            sb.AppendFormat("SUM({0}) AS Quantity", SizeHelper.GetSizePlusSql(sizeCount, string.Empty));
            sb.AppendLine();
            sb.AppendFormat("INTO [{0}] FROM [{1}]", tmpTable, removeTable);
            sb.AppendLine("GROUP BY ItemID, Goods_No, Grade");
            DbCommand commandTmpB = db.GetSqlStringCommand(sb.ToString());
            commandTmpB.Connection = trans.Connection;
            commandTmpB.Transaction = trans;
            commandTmpB.ExecuteNonQuery();

            // Any stockSign other than 1 selects CStock and Customer_ID, not only 2.
            string table = (stockSign == 1 ? "Stock" : "CStock");
            GenericBusiness bllGeneric = new GenericBusiness();
            // The Zone option is padded on the right with '0' to three characters and followed by
            // "X"; for example zone "A1" gives the prefix "A10X".
            string zoneCode = bllGeneric.GetOptions("Zone");
            // GetMaxID is given the table, the StockCode column, that prefix and the width 11, and
            // it runs on trans.
            string maxID = GenericBusiness.GetMaxID(db, trans, table, "StockCode", zoneCode.PadRight(3, '0') + "X", 11);

            sb.Length = 0;
            sb.AppendFormat("INSERT INTO [{0}](STockCode,{1},Goods_No,Grade,Quantity)",
                table, stockSign == 1 ? "Warehouse_No" : "Customer_ID");
            sb.AppendLine();
            // The SQL splits @StockCode into its first 4 characters and its last 11, adds ID - 1
            // to the number and pads it back to 11 digits by turning STR's leading spaces into
            // zeros. Example: 'A10X00000000042' gives 'A10X00000000042' for ID 1 and
            // 'A10X00000000044' for ID 3.
            sb.AppendLine("SELECT LEFT(@StockCode,4)+REPLACE(STR(CAST(RIGHT(@StockCode,11) AS INT) + ID - 1,11),' ','0')");
            sb.AppendLine("     ,ItemID, Goods_No, Grade, Quantity");
            sb.AppendFormat("FROM [{0}]", tmpTable);
            sb.AppendLine();
            DbCommand commandWriteStock = db.GetSqlStringCommand(sb.ToString());
            commandWriteStock.Connection = trans.Connection;
            commandWriteStock.Transaction = trans;
            db.AddInParameter(commandWriteStock, "StockCode", DbType.AnsiString, maxID);
            commandWriteStock.ExecuteNonQuery();

            sb.Length = 0;
            // Each detail row uses the same formula with the ID of its matching tmpTable row, so
            // it gets the stock code of the header row for its goods and grade.
            sb.AppendFormat("INSERT INTO [{0}Detail](StockCode, ColorID, Long,{1})",
                table, SizeHelper.GetSizeSql(sizeCount, string.Empty));
            sb.AppendLine();
            sb.AppendLine("SELECT LEFT(@StockCode,4)+REPLACE(STR(CAST(RIGHT(@StockCode,11) AS INT) + ID - 1,11),' ','0')");
            sb.AppendLine("     ,a.ColorID, a.Long,");
            sb.AppendFormat(SizeHelper.GetSizeSql(sizeCount, string.Empty));
            sb.AppendLine();
            // Grade is compared through ISNULL so that rows whose grade is NULL on both sides
            // still match; a plain equality would leave them out.
            sb.AppendFormat("FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No = b.Goods_No AND ISNULL(a.Grade, '') = ISNULL(b.Grade, '')",
                removeTable, tmpTable);
            sb.AppendLine();
            DbCommand commandWriteStockDetail = db.GetSqlStringCommand(sb.ToString());
            commandWriteStockDetail.Connection = trans.Connection;
            commandWriteStockDetail.Transaction = trans;
            db.AddInParameter(commandWriteStockDetail, "StockCode", DbType.AnsiString, maxID);
            commandWriteStockDetail.ExecuteNonQuery();

            // With the IsTraceStockData option on, the staged rows are also copied into a trace
            // table tagged with the bill number.
            if (Common.ToBool(bllGeneric.GetOptions("IsTraceStockData")))
            {
                string tableName = (stockSign == 1 ? "StockTraceDetail" : "CStockTraceDetail");
                string warehouseParameter = stockSign == 1 ? "Warehouse_No" : "Customer_ID";
                sb.Length = 0;
                sb.AppendFormat("INSERT INTO [{0}](TableName, BillID,{1}, Goods_No, ColorID, Long,{2})\n",
                    tableName, warehouseParameter, SizeHelper.GetSizeSql(sizeCount, string.Empty));
                sb.AppendFormat("SELECT @TableName, @BillID,ItemID, Goods_No, ColorID, Long,{0}\n",
                    SizeHelper.GetSizeSql(sizeCount, string.Empty));
                sb.AppendFormat("FROM [{0}]", removeTable);
                DbCommand commandWriteStockTraceDetail = db.GetSqlStringCommand(sb.ToString());
                commandWriteStockTraceDetail.Connection = trans.Connection;
                commandWriteStockTraceDetail.Transaction = trans;
                // @TableName receives the trace table's own name, StockTraceDetail or
                // CStockTraceDetail, as chosen by stockSign.
                db.AddInParameter(commandWriteStockTraceDetail, "TableName", DbType.AnsiString, tableName);
                db.AddInParameter(commandWriteStockTraceDetail, "BillID", DbType.AnsiString, billID);
                commandWriteStockTraceDetail.ExecuteNonQuery();
            }

            // Both staging tables are dropped at the end through p_DropTable on the same
            // transaction.
            string strDropTmpTable = "p_DropTable '" + removeTable + "'";
            string strDropTmpTableAgg = "p_DropTable '" + tmpTable + "'";
            DbCommand commandDropTmpTable = db.GetSqlStringCommand(strDropTmpTable);
            commandDropTmpTable.Connection = trans.Connection;
            commandDropTmpTable.Transaction = trans;
            commandDropTmpTable.ExecuteNonQuery();

            DbCommand commandDropTmpTableAgg = db.GetSqlStringCommand(strDropTmpTableAgg);
            commandDropTmpTableAgg.Connection = trans.Connection;
            commandDropTmpTableAgg.Transaction = trans;
            commandDropTmpTableAgg.ExecuteNonQuery();
        }

        #endregion

        #region WriteStock(DataAccess dataAccess, IDbTransaction transaction, string billID, string mainTable, string goodsTable, string detailTable, string mainID, string goodsID, string itemID, int sizeCount, int postSign, int stockSign)
        /// <summary>
        /// 写库存
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="transaction"></param>
        /// <param name="billID"> 单据号码 </param>
        /// <param name="mainTable"> 主表 </param>
        /// <param name="goodsTable"> 货品表 </param>
        /// <param name="detailTable"> 明细表 </param>
        /// <param name="mainID"> 单据号字段名 </param>
        /// <param name="goodsID"> 货品ID字段名 </param>
        /// <param name="itemID"> 仓位ID </param>
        /// <param name="sizeCount"> 尺码列数 </param>
        /// <param name="postSign"> 过账标志（1=增加，-1=减少） </param>
        /// <param name="stockSign"> 过账库存类型（1=实际库存，2=客户库存） </param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的Torvoza.Fgs.DAL.PostBillBusiness.WriteStock")]
        public static void WriteStock(DataAccess dataAccess, IDbTransaction transaction, string billID, string mainTable,
            string goodsTable, string detailTable, string mainID, string goodsID, string itemID,
            int sizeCount, int postSign, int stockSign)
        {
            // Same steps and SQL as the Database overload, with each command built as a
            // CommandStruct and run on dataAccess.Connection within transaction.
            string removeTable = "##" + Guid.NewGuid().ToString("N");
            StringBuilder sb = new StringBuilder();

            sb.Length = 0;
            sb.AppendFormat("SELECT a.{0} ItemID,b.Goods_No, b.Grade, c.ColorID, c.Long,", itemID);
            sb.AppendLine();
            sb.AppendLine(SizeHelper.GetSumSizeSql(sizeCount, string.Empty, string.Empty, postSign));
            sb.AppendFormat("INTO [{0}]", removeTable);
            sb.AppendLine();
            sb.AppendFormat("FROM [{0}] a", mainTable);
            sb.AppendLine();
            sb.AppendFormat("   INNER JOIN [{0}] b ON a.[{1}]=b.[{1}]", goodsTable, mainID);
            sb.AppendLine();
            sb.AppendFormat("   INNER JOIN [{0}] c ON b.[{1}]=c.[{1}]", detailTable, goodsID);
            sb.AppendLine();
            sb.AppendFormat("WHERE a.[{0}]=@BillID", mainID);
            sb.AppendLine();
            sb.AppendFormat("GROUP BY a.{0},b.Goods_No, b.Grade, c.ColorID, c.Long", itemID);
            DataAccess.CommandStruct csA;
            csA.CommandText = sb.ToString();
            csA.CommandType = CommandType.Text;
            csA.Parameters = new IDataParameter[1];
            csA.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
            csA.Parameters[0].Value = billID;
            dataAccess.NewCommand(csA, dataAccess.Connection, transaction).ExecuteNonQuery();
            string tmpTable = "##" + Guid.NewGuid().ToString("N");
            sb.Length = 0;
            sb.Append("SELECT IDENTITY(INT, 1, 1) AS ID,ItemID, Goods_No, Grade,");
            sb.AppendFormat("SUM({0}) AS Quantity", SizeHelper.GetSizePlusSql(sizeCount, string.Empty));
            sb.AppendLine();
            sb.AppendFormat("INTO [{0}] FROM [{1}]", tmpTable, removeTable);
            sb.AppendLine("GROUP BY ItemID, Goods_No, Grade");
            // This statement has no parameters, so it uses the plain-string NewCommand overload.
            dataAccess.NewCommand(sb.ToString(), dataAccess.Connection, transaction).ExecuteNonQuery();


            string table = (stockSign == 1 ? "Stock" : "CStock");
            GenericBusiness bllGeneric = new GenericBusiness();
            string zoneCode = bllGeneric.GetOptions("Zone");
            // GetMaxID receives the DataAccess and transaction, so the starting code is read
            // inside the same transaction that then inserts the new codes.
            string maxID = GenericBusiness.GetMaxID(dataAccess, transaction, table, "StockCode", zoneCode.PadRight(3, '0') + "X", 11);

            sb.Length = 0;
            sb.AppendFormat("INSERT INTO [{0}](STockCode,{1},Goods_No,Grade,Quantity)",
                table, stockSign == 1 ? "Warehouse_No" : "Customer_ID");
            sb.AppendLine();
            // Same code arithmetic as in the Database overload: prefix from the first 4
            // characters, number from the last 11, plus ID - 1.
            sb.AppendLine("SELECT LEFT(@StockCode,4)+REPLACE(STR(CAST(RIGHT(@StockCode,11) AS INT) + ID - 1,11),' ','0')");
            sb.AppendLine("     ,ItemID, Goods_No, Grade, Quantity");
            sb.AppendFormat("FROM [{0}]", tmpTable);
            sb.AppendLine();
            DataAccess.CommandStruct csB;
            csB.CommandText = sb.ToString();
            csB.CommandType = CommandType.Text;
            csB.Parameters = new IDataParameter[1];
            csB.Parameters[0] = dataAccess.AddParameter("@StockCode", DataAccess.DataType.String);
            csB.Parameters[0].Value = maxID;
            dataAccess.NewCommand(csB, dataAccess.Connection, transaction).ExecuteNonQuery();

            sb.Length = 0;
            sb.AppendFormat("INSERT INTO [{0}Detail](StockCode, ColorID, Long,{1})",
                table, SizeHelper.GetSizeSql(sizeCount, string.Empty));
            sb.AppendLine();
            sb.AppendLine("SELECT LEFT(@StockCode,4)+REPLACE(STR(CAST(RIGHT(@StockCode,11) AS INT) + ID - 1,11),' ','0')");
            sb.AppendLine("     ,a.ColorID, a.Long,");
            sb.AppendFormat(SizeHelper.GetSizeSql(sizeCount, string.Empty));
            sb.AppendLine();
            // Details are matched to header IDs on goods and grade, with NULL grades compared as
            // empty strings.
            sb.AppendFormat("FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No = b.Goods_No AND ISNULL(a.Grade, '') = ISNULL(b.Grade, '')",
                removeTable, tmpTable);
            sb.AppendLine();
            DataAccess.CommandStruct csC;
            csC.CommandText = sb.ToString();
            csC.CommandType = CommandType.Text;
            csC.Parameters = new IDataParameter[1];
            csC.Parameters[0] = dataAccess.AddParameter("@StockCode", DataAccess.DataType.String);
            csC.Parameters[0].Value = maxID;
            dataAccess.NewCommand(csC, dataAccess.Connection, transaction).ExecuteNonQuery();

            // The trace copy is written only when the IsTraceStockData option is on.
            if (Common.ToBool(bllGeneric.GetOptions("IsTraceStockData")))
            {
                string tableName = (stockSign == 1 ? "StockTraceDetail" : "CStockTraceDetail");
                string warehouseParameter = stockSign == 1 ? "Warehouse_No" : "Customer_ID";
                sb.Length = 0;
                sb.AppendFormat("INSERT INTO [{0}](TableName, BillID,{1}, Goods_No, ColorID, Long,{2})\n",
                    tableName, warehouseParameter, SizeHelper.GetSizeSql(sizeCount, string.Empty));
                sb.AppendFormat("SELECT @TableName, @BillID,ItemID, Goods_No, ColorID, Long,{0}\n",
                    SizeHelper.GetSizeSql(sizeCount, string.Empty));
                sb.AppendFormat("FROM [{0}]", removeTable);

                DataAccess.CommandStruct csD;
                csD.CommandText = sb.ToString();
                csD.CommandType = CommandType.Text;
                csD.Parameters = new IDataParameter[2];
                csD.Parameters[0] = dataAccess.AddParameter("@TableName", DataAccess.DataType.String);
                csD.Parameters[0].Value = tableName;
                csD.Parameters[1] = dataAccess.AddParameter("@BillID", DataAccess.DataType.String);
                csD.Parameters[1].Value = billID;
                dataAccess.NewCommand(csD, dataAccess.Connection, transaction).ExecuteNonQuery();
            }

            string strDropTmpTable = "p_DropTable '" + removeTable + "'";
            string strDropTmpTableAgg = "p_DropTable '" + tmpTable + "'";
            // Both staging tables are dropped on the same transaction.
            dataAccess.NewCommand(strDropTmpTable, dataAccess.Connection, transaction).ExecuteNonQuery();
            dataAccess.NewCommand(strDropTmpTableAgg, dataAccess.Connection, transaction).ExecuteNonQuery();
        }

        #endregion

        #region WriteStock(DataAccess dataAccess, IDbTransaction transaction, string tmpTable, int sizeCount, int stockSign, string itemID, bool overwrite)
        /// <summary>
        /// 写库存
        /// </summary>
        /// <param name="dataAccess"></param>
        /// <param name="transaction"></param>
        /// <param name="tmpTable"></param>
        /// <param name="sizeCount"></param>
        /// <param name="stockSign"></param>
        /// <param name="itemID"></param>
        /// <param name="overwrite"></param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的Torvoza.Fgs.DAL.PostBillBusiness.WriteStock")]
        public static void WriteStock(DataAccess dataAccess, IDbTransaction transaction, string tmpTable, int sizeCount, int stockSign, string itemID, bool overwrite)
        {
            // Writes stock from a staging table the caller has already filled with Goods_No,
            // Grade, ColorID, Long and size columns; every row is assigned the single itemID
            // passed in.
            StringBuilder sb = new StringBuilder();
            string tmpTableB = "##" + Guid.NewGuid().ToString("N");

            sb.Length = 0;
            // itemID goes into the SQL as a string literal: null becomes an empty string and each
            // single quote is doubled, so a'b becomes 'a''b'.
            sb.AppendFormat("SELECT IDENTITY(INT, 1, 1) AS ID,'{0}' [ItemID], Goods_No, Grade,", (itemID ?? string.Empty).Replace("'", "''"));
            sb.AppendFormat("SUM({0}) AS Quantity", SizeHelper.GetSizePlusSql(sizeCount, string.Empty));
            sb.AppendLine();
            sb.AppendFormat("INTO [{0}] FROM [{1}]", tmpTableB, tmpTable);
            // Grouping is by goods and grade only, because ItemID is the same constant for every
            // row.
            sb.AppendLine("GROUP BY Goods_No, Grade");
            dataAccess.NewCommand(sb.ToString(), dataAccess.Connection, transaction).ExecuteNonQuery();

            // As in the other overloads, stockSign 1 selects Stock and any other value selects
            // CStock.
            string table = (stockSign == 1 ? "Stock" : "CStock");
            string zoneCode = new GenericBusiness().GetOptions("Zone");

            string maxID = GenericBusiness.GetMaxID(dataAccess, transaction, table, "StockCode", zoneCode.PadRight(3, '0') + "X", 11);

            // With overwrite, the existing Stock or CStock header rows for this warehouse or
            // customer are deleted first, so the new rows replace that item's stock instead of
            // adding to it.
            if (overwrite)
            {
                sb.Length = 0;
                //删除业务系统的盘点库存
                if (stockSign == 1)
                {
                    sb.AppendLine("DELETE FROM Stock");
                    sb.AppendLine("WHERE Warehouse_No=@ItemID");
                }
                else
                {
                    sb.AppendLine("DELETE FROM CStock");
                    sb.AppendLine("WHERE Customer_ID=@ItemID");
                }
                DataAccess.CommandStruct csA;
                csA.CommandText = sb.ToString();
                csA.CommandType = CommandType.Text;
                csA.Parameters = new IDataParameter[1];
                csA.Parameters[0] = dataAccess.AddParameter("@ItemID", DataAccess.DataType.String);
                csA.Parameters[0].Value = itemID;
                dataAccess.NewCommand(csA, dataAccess.Connection, transaction).ExecuteNonQuery();
            }

            sb.Length = 0;
            sb.AppendFormat("INSERT INTO [{0}](STockCode,{1},Goods_No,Grade,Quantity)",
                table, stockSign == 1 ? "Warehouse_No" : "Customer_ID");
            sb.AppendLine();
            // Stock codes are numbered as in the other WriteStock overloads: each tmpTableB ID is
            // added to the number in maxID minus one.
            sb.AppendLine("SELECT LEFT(@StockCode,4)+REPLACE(STR(CAST(RIGHT(@StockCode,11) AS INT) + ID - 1,11),' ','0')");
            sb.AppendLine("     ,ItemID, Goods_No, Grade, Quantity");
            sb.AppendFormat("FROM [{0}]", tmpTableB);
            sb.AppendLine();
            DataAccess.CommandStruct cs;
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = dataAccess.AddParameter("@StockCode", DataAccess.DataType.String);
            cs.Parameters[0].Value = maxID;
            dataAccess.NewCommand(cs, dataAccess.Connection, transaction).ExecuteNonQuery();

            sb.Length = 0;
            sb.AppendFormat("INSERT INTO [{0}Detail](StockCode, ColorID, Long,{1})",
                table, SizeHelper.GetSizeSql(sizeCount, string.Empty));
            sb.AppendLine();
            sb.AppendLine("SELECT LEFT(@StockCode,4)+REPLACE(STR(CAST(RIGHT(@StockCode,11) AS INT) + ID - 1,11),' ','0')");
            sb.AppendLine("     ,a.ColorID, a.Long,");
            sb.AppendFormat(SizeHelper.GetSizeSql(sizeCount, string.Empty));
            sb.AppendLine();
            // Details come from the caller's table, matched to tmpTableB on goods and on grade
            // with NULLs compared as empty strings, so each one gets its header's code.
            sb.AppendFormat("FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No = b.Goods_No AND ISNULL(a.Grade, '') = ISNULL(b.Grade, '')",
                tmpTable, tmpTableB);
            sb.AppendLine();
            DataAccess.CommandStruct cs2;
            cs2.CommandText = sb.ToString();
            cs2.CommandType = CommandType.Text;
            cs2.Parameters = new IDataParameter[1];
            cs2.Parameters[0] = dataAccess.AddParameter("@StockCode", DataAccess.DataType.String);
            cs2.Parameters[0].Value = maxID;
            dataAccess.NewCommand(cs2, dataAccess.Connection, transaction).ExecuteNonQuery();
        }

        #endregion
        #region IsPosted(string tableName, string fieldName, string billID)

        /// <summary>
        /// 检查单据是否已经过账
        /// </summary>
        /// <param name="tableName">单据主表</param>
        /// <param name="fieldName">单据号字段</param>
        /// <param name="billID">单据编号</param>
        [Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.IsPosted")]
        public static bool IsPosted(string tableName, string fieldName, string billID)
        {
            // Answers whether any row in the named table has Posted=1 for the given bill number,
            // outside any transaction.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT COUNT(0) FROM [{0}]\n", tableName);
            sb.AppendFormat("WHERE Posted=1 AND [{0}]=@BillID\n", fieldName);
            // A fresh Database from DatabaseService is used with no transaction, so this check
            // does not join any posting transaction.
            Database db = DatabaseService.NewDatabase();
            DbCommand commandCheckPosted = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(commandCheckPosted, "BillID", DbType.AnsiString, billID);
            // A missing bill counts 0 and gives false, the same as an unposted one; if several
            // rows share the bill number, one posted row is enough for true.
            return ConvertService.ConvertToInt(db.ExecuteScalar(commandCheckPosted)) >= 1;
        }

        #endregion

        #endregion
    }
}
