/*
 * Reads, saves, searches, cancels and deletes CheckOrder bills. Each bill is a header row, goods
 * rows in CheckOrderGoods, per-size quantity rows in CheckOrderDetail stored in columns S1 to Sn,
 * and payment rows in CheckOrderPay. Every method is static and either builds SQL text or names a
 * stored procedure, running it through the Enterprise Library Database object or the DataAccess
 * wrapper; nothing is kept between calls. The read methods turn the S columns into one row per
 * size and name their result tables so callers can find them by name. The two save methods do the
 * reverse: they copy client DataTables into temporary tables, resolve each size to its S column,
 * group lines into goods rows and write everything in one transaction. Save can also derive an
 * Orders bill, VIP value rows, voucher links and a central task that is run only after commit.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using Dorvitec.DB;
using Dorvitec.TCommons;
using Torvoza.Core;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Central;

namespace LorsaTix
{
    /// <summary>
    /// 销售订金操作类
    /// </summary>
    public class CheckOrder
    {
        /// <summary>
        /// Returns every bill of the given customer that has no vn_check row, one row per bill,
        /// with Money as the net amount paid. Grouping by all header columns collapses the joined
        /// payment rows into a single total per bill.
        /// </summary>
        public static DataSet SelectForCheck(string customer_id) {
            StringBuilder sqlString = new StringBuilder();
            // Money is PayMoney minus Balance summed over the bill's payments. Example: payments
            // of 100 with Balance 20 and 50 with Balance 0 give 80 + 50 = 130. The LEFT JOIN keeps
            // bills with no payment rows; their NULLs become 0 through ISNULL, so Money is 0.
            sqlString.AppendLine("SELECT a.CheckOrderID,a.Customer_ID,a.CheckOrderDate,a.Remark,a.Operator,a.VIP_Card,a.Input_Date,a.Manual_ID,a.CheckOrderTime,SUM(ISNULL(b.PayMoney,0)-ISNULL(b.Balance,0)) Money");
            sqlString.AppendLine("     FROM CheckOrder a");
            sqlString.AppendLine("     LEFT JOIN checkorderpay b on a.CheckOrderID=b.CheckOrderID");
            sqlString.AppendLine("     WHERE a.Customer_ID=@Customer_ID");
            /// ------------ 该销售订金没有被销售开单冲减 ------------ ///
            sqlString.AppendLine("         AND NOT EXISTS (SELECT * FROM vn_check ck WHERE a.CheckOrderID=ck.CheckOrderID)");

            // Every non-aggregated header column in the SELECT must also be listed here because of
            // the SUM, so adding a column to the SELECT means adding it to this list too.
            sqlString.AppendLine("     group by a.CheckOrderID,a.Customer_ID,a.CheckOrderDate,a.Remark,a.Operator,a.VIP_Card,a.Input_Date,a.Manual_ID,a.CheckOrderTime");
            // 获取数据库实例和查询条件
            Database db = DatabaseService.NewDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(sqlString.ToString());
            db.AddInParameter(dbCommand, "Customer_ID", DbType.AnsiString, customer_id);
            // 检索数据
            DataSet resultDS = db.ExecuteDataSet(dbCommand);
            // Only one result set comes back, so only Tables[0] is renamed, and callers look it up
            // as CheckOrder.
            resultDS.DataSetName = "CheckOrder";
            resultDS.Tables[0].TableName = "CheckOrder";
            return resultDS;
        }


        /// <summary>
        /// 根据销售订金单号返回销售订金信息
        /// </summary>
        /// <param name="checkOrderID"></param>
        /// <returns></returns>
        public static DataSet SelectByID(string checkOrderID)
        {
            #region 根据尺码列最大数量，形成动态SQL
            // The size count sets how many S columns the loop visits. The batch needs it to be at
            // least 1, because only the first pass creates the temporary table that later passes
            // insert into and that the detail query reads.
            int MaxSizeCount= new GenericBusiness().GetMaxSizeCount();
            string tempTable = DatabaseService.NewTempTableName();//临时表
            StringBuilder strSql = new StringBuilder();
            // Each pass emits one statement that turns column S{i} into rows. Pass 1 uses SELECT
            // ... INTO to create the table, and passes 2 and up prepend INSERT INTO the same
            // table. Example with a count of 3: a creating statement for S1 and appending
            // statements for S2 and S3, giving one row per goods line, colour, length and size.
            for (int i = 1; i <= MaxSizeCount; i++)
            {
                if (i >= 2)
                {
                    strSql.AppendFormat("INSERT INTO [{0}] \n", tempTable);
                }
                strSql.Append("SELECT b.CheckOrderID,b.[Status],b.Goods_No,c.ColorId,c.Long");
                strSql.Append("   ,b.DpPrice,b.DpDiscount,b.UnitPrice,b.Discount,b.DiscountPrice");
                strSql.Append("   ,b.BusiManID,b.Explain,s.Size");
                // SizeField records which S column the row came from, and Quantity carries that
                // column's value. The CAST fixes SizeField at VARCHAR(50) when pass 1 creates the
                // table, so the rows appended by later passes fit the same column.
                strSql.AppendFormat("   ,CAST('S{0}' AS VARCHAR(50)) SizeField,c.S{0} Quantity \n", i);
                if (i == 1)
                {
                    strSql.AppendFormat("INTO [{0}] \n", tempTable);
                }
                strSql.AppendLine("FROM CheckOrderGoods b");//进货单商品
                strSql.AppendLine("INNER JOIN CheckOrderDetail c ON b.CheckOrderGoodsID=c.CheckOrderGoodsID");//进货尺码
                strSql.AppendLine("INNER JOIN Goods g ON b.Goods_No=g.Goods_No");//商品
                // Joining DictSize on the goods' size class and FieldName S{i} supplies the size
                // label for that column. A goods item whose class has no entry for S{i} yields no
                // row for that size, even when its quantity there is non-zero.
                strSql.AppendLine("INNER JOIN DictSize s ON g.Size_Class=s.Size_Class");//尺码
                strSql.AppendFormat("     AND s.FieldName='S{0}' \n", i);
                strSql.AppendLine("WHERE b.CheckOrderID=@CheckOrderID");//进货单号
                // Zero and NULL quantities are skipped, so sizes that were never ordered produce
                // no rows.
                strSql.AppendFormat("     AND ISNULL(S{0},0)<>0 \n", i);//尺码数量不为0
            }
            #endregion

            StringBuilder sqlString = new StringBuilder();
            // The unpivot statements run first in the same batch and return no result sets. The
            // four SELECTs below therefore become Tables[0] to Tables[3], in the order they are
            // written.
            sqlString.AppendLine(strSql.ToString());

            #region 添加进货单sql                      
            sqlString.AppendLine("SELECT a.[CheckOrderID],a.[Customer_ID],ct.Abbrev CustomerAbbrev,a.[VIP_Card],a.[CheckOrderDate],a.[Remark],a.[CheckOrderTime],a.[Manual_ID],a.[Operator]");
            sqlString.AppendLine("     , a.LinkmanName, a.LinkmanTel, a.LinkmanSex, a.LinkmanAddress, a.MarketCheckID, a.MarketVip, a.MarketSPromoID");
            // AppPayID is read only when IsExistColumn reports that column on CheckOrder, so the
            // same query text serves databases with or without it.
            if (new GenericBusiness().IsExistColumn("CheckOrder", "AppPayID"))
                sqlString.AppendLine("     , a.AppPayID");
            sqlString.AppendLine("     FROM CheckOrder a");
            // This is an inner join, so a bill whose customer code has no Customer row comes back
            // with an empty header table.
            sqlString.AppendLine("     INNER JOIN Customer ct ON a.Customer_ID=ct.Customer_ID");//客户编码

            sqlString.AppendLine("     WHERE a.CheckOrderID=@CheckOrderID");
            #endregion

            #region 进货单明细sql
            sqlString.AppendLine("SELECT a.[Status],a.Goods_No,g.Goods_Name,g.Brand");
            sqlString.AppendLine(" ,a.ColorId,clr.Color,a.Long,a.Size");
            sqlString.AppendLine(" ,a.DpPrice,a.DpDiscount,a.UnitPrice,a.Discount,a.DiscountPrice");
            sqlString.AppendLine(" ,a.Quantity");
            sqlString.AppendLine(" ,a.BusiManID,a.Explain");
            // Detail rows come from the unpivoted temporary table, one row per size, rather than
            // from CheckOrderDetail with its S columns.
            sqlString.AppendFormat("     FROM [{0}] a \n", tempTable);//进货单商品

            sqlString.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");//商品编码
            // Inner joins on Goods and vGoodsColor drop any line whose goods or colour has no
            // entry in those sources.
            sqlString.AppendLine("     INNER JOIN vGoodsColor clr ON a.Goods_No=clr.Goods_No AND a.ColorId=clr.ColorId");
            #endregion

            #region 进货单付款明细
            // The LEFT JOIN keeps payment rows whose PaymentID has no RetailPayment entry; those
            // rows get a NULL PaymentName.
            sqlString.AppendLine("SELECT a.*,b.PaymentName FROM CheckOrderPay a");
            sqlString.AppendLine("     LEFT JOIN RetailPayment b ON a.PaymentID=b.PaymentID");
            sqlString.AppendLine("     WHERE a.CheckOrderID=@CheckOrderID");
            #endregion

            #region 吊牌金额
            sqlString.AppendLine("");
            sqlString.AppendLine("SELECT * ");
            sqlString.AppendLine("FROM GoodsLabelBill");
            // Label scans are linked by the bill type 销售订单 plus the bill number. Save and Cancel
            // use the same pair when deleting or inserting these rows.
            sqlString.AppendLine("WHERE AccBillType = '销售订单' AND AccBillNo = @CheckOrderID");
            #endregion
            // 获取数据库实例和查询条件
            Database db = DatabaseService.NewDatabase();//数据库
            DbCommand dbCommand = db.GetSqlStringCommand(sqlString.ToString());//SQL语句
            db.AddInParameter(dbCommand, "CheckOrderID", DbType.AnsiString, checkOrderID);//进货单号

            DataSet resultDS = db.ExecuteDataSet(dbCommand);
            resultDS.DataSetName = "CheckOrder";
            // These names let callers address the tables by name. Save reads tables called
            // CheckOrder, CheckOrderDetail, CheckOrderPay and GoodsLabelBill.
            resultDS.Tables[0].TableName = "CheckOrder";
            resultDS.Tables[1].TableName = "CheckOrderDetail";
            resultDS.Tables[2].TableName = "CheckOrderPay";
            resultDS.Tables[3].TableName = "GoodsLabelBill";

            return resultDS;
        }



        /// <summary>
        /// 删除销售订金
        /// </summary>
        /// <returns></returns>
        public static int Delete(string checkOrderID)
        {
            // Removes the whole bill in child-to-parent order: payments, per-size details, goods,
            // header, then VIP value rows. The details must go before the goods because their
            // EXISTS test finds them through CheckOrderGoods. If the goods were deleted first, no
            // detail row would match and those rows would remain.
            StringBuilder sqlString = new StringBuilder();
            sqlString.AppendLine("DELETE FROM CheckOrderPay");
            sqlString.AppendLine("     WHERE CheckOrderID=@CheckOrderID");

            sqlString.AppendLine("DELETE FROM CheckOrderDetail");
            sqlString.AppendLine("     WHERE EXISTS(SELECT * FROM CheckOrderGoods b WHERE b.CheckOrderID=@CheckOrderID AND CheckOrderDetail.CheckOrderGoodsID=b.CheckOrderGoodsID)");
            sqlString.AppendLine("DELETE FROM CheckOrderGoods");
            sqlString.AppendLine("     WHERE CheckOrderID=@CheckOrderID");

            sqlString.AppendLine("DELETE FROM CheckOrder");
            sqlString.AppendLine("     WHERE CheckOrderID=@CheckOrderID");

            // VIP value rows written by Save carry the bill number in CheckOrderID, so they are
            // removed together with the bill.
            sqlString.AppendLine("DELETE FROM VipAddValue WHERE CheckOrderID=@CheckOrderID");

            #region 执行SQL语句删除信息
            Database db = DatabaseService.NewDatabase();//数据库
            DbCommand dbCommand = db.GetSqlStringCommand(sqlString.ToString());//SQL语句
            db.AddInParameter(dbCommand, "CheckOrderID", DbType.AnsiString, checkOrderID);//进货单号

            // Returns the rows-affected count reported for the whole batch.
            return db.ExecuteNonQuery(dbCommand);//删除
            #endregion
        }


        



        /// <summary>
        /// 保存销售订金
        /// </summary>
        /// <param name="dsCheckOrder"></param>
        /// <param name="isModify"></param>
        /// <returns></returns>
        public static string Save(DataSet dsCheckOrder, bool isModify, string CheckOrderID, string userNo)
        {

            // Saves a new bill and returns the number generated for it. The CheckOrderID argument
            // is overwritten rather than used as a key, and isModify set to true ends in an
            // exception. AcceptChanges resets every row to Unchanged before the tables are copied
            // out.
            dsCheckOrder.AcceptChanges();//接受修改
            // The DataSet must hold CheckOrder, CheckOrderDetail and CheckOrderPay tables.
            // GoodsLabelBill, CheckAppPay, CheckVipAmount and TokenCoil are optional, and each
            // feature below runs only when its table is present.
            DataTable dt = dsCheckOrder.Tables["CheckOrder"];//进货单
            DataTable detial = dsCheckOrder.Tables["CheckOrderDetail"];//进货单详细
            // Adds the working column that the size lookup fills. DataColumnCollection.Add throws
            // on a duplicate name, so the same DataSet cannot go through Save twice unless this
            // column is removed first.
            detial.Columns.Add("__SizeField");
            #region 添加数据库里没有的字段,避免因为字段缺少而保存失败
            // Missing linkman and market columns are added empty so the INSERT ... SELECT below
            // can name them; those fields are then stored empty.
            if (!dt.Columns.Contains("LinkmanName")) { dt.Columns.Add("LinkmanName"); }
            if (!dt.Columns.Contains("LinkmanTel")) { dt.Columns.Add("LinkmanTel"); }
            if (!dt.Columns.Contains("LinkmanSex")) { dt.Columns.Add("LinkmanSex"); }
            if (!dt.Columns.Contains("LinkmanAddress")) { dt.Columns.Add("LinkmanAddress"); }
            if (!dt.Columns.Contains("MarketCheckID")) { dt.Columns.Add("MarketCheckID"); }
            if (!dt.Columns.Contains("MarketVip")) { dt.Columns.Add("MarketVip"); }
            if (!dt.Columns.Contains("MarketSPromoID")) { dt.Columns.Add("MarketSPromoID"); }
            #endregion
            string sizeField = string.Empty;//尺码字段
            // The header table must have at least one row, because Rows[0] throws on an empty
            // collection. Its customer code feeds every GetNewBillNo call and the VIP rows.
            string customer_Id = ConvertService.ConvertToString(dt.Rows[0]["Customer_ID"]);//客户编码
            bool isCreateOrder = false;
            //修改销售订金支持自动生成订货单
            if (dt.Columns.Contains("CreateOrder"))
            {
                // CreateOrder is optional; when the column is absent, no Orders bill is generated.
                isCreateOrder = ConvertService.ConvertToBool(dt.Rows[0]["CreateOrder"]);
            }
            DataTable dtVip = null;
            Boolean isVip = dsCheckOrder.Tables.Contains("CheckVipAmount");// 是否有vip卡充值
            if (isVip)
            {
                dtVip = dsCheckOrder.Tables["CheckVipAmount"];
            }
            #region 尺码循环
            int MaxSize = new GenericBusiness().GetMaxSizeCount();
            // Builds the column list used when copying sizes into OrderDetail. Example with a
            // count of 3: sizeField becomes ", S1, S2, S3". Each item starts with a comma so the
            // list can follow Long directly.
            for (int i = 1; i <= MaxSize; i++)
            {
                sizeField += string.Format(", S{0}", i.ToString());
            }
            #endregion

            Database db = DatabaseService.NewDatabase();
            using (DbConnection connection = db.CreateConnection())
            {
                connection.Open();
                #region 数据表生成临时表
                // Each client table becomes a temporary table, and its returned name is spliced
                // into the SQL below. The label and app-payment names stay empty strings when
                // those tables are absent, and later steps test for that before inserting.
                string ordersTmpTable = DatabaseService.DataTableToSqlTmpTable(db, connection, dt);//进货单临时表
                string detialTmpTable = DatabaseService.DataTableToSqlTmpTable(db, connection, detial);//进货单明细
                string payTmpTabel = DatabaseService.DataTableToSqlTmpTable(db, connection, dsCheckOrder.Tables["CheckOrderPay"]);//进货单付款明细
                string labelBillTmpTable = string.Empty;//标签扫描记录临时表
                if (dsCheckOrder.Tables.Contains("GoodsLabelBill")) {
                    labelBillTmpTable = DatabaseService.DataTableToSqlTmpTable(db, connection, dsCheckOrder.Tables["GoodsLabelBill"]);//标签扫描记录
                }
                String appPayTmpTable = "";
                if (dsCheckOrder.Tables.Contains("CheckAppPay"))
                    appPayTmpTable = DatabaseService.DataTableToSqlTmpTable(db, connection, dsCheckOrder.Tables["CheckAppPay"]);
                #endregion

                #region 尺码字段 - 格式: object:objId;尺码 S
                StringBuilder strSql = new StringBuilder();
                DataRow dr = dt.Rows[0];
                //明细表更新sizefield
                strSql.Length = 0;
                // Resolves each detail row's Size to its S column by matching the goods' size
                // class and size label in DictSize. These two statements run through db itself
                // rather than on the opened connection, so the temporary table they touch must be
                // reachable there.
                strSql.AppendLine("UPDATE a SET __SizeField=s.FieldName");
                strSql.AppendFormat("   FROM [{0}] a \n", detialTmpTable);//进货单详细
                strSql.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
                strSql.AppendLine("     INNER JOIN DictSize s ON g.Size_Class=s.Size_Class AND a.Size=s.Size");
                db.ExecuteNonQuery(CommandType.Text, strSql.ToString());
                strSql.Length = 0;
                strSql.AppendFormat("SELECT COUNT(0) FROM [{0}] A \n", detialTmpTable);
                strSql.AppendLine("     WHERE ISNULL(__SizeField,'')=''");
                // A row left without a size field has a size that is not defined for its goods.
                // The save then stops with 货品尺码不匹配, before the transaction starts and before any
                // bill number is drawn.
                int checkSizeMiss = Common.ToInt(db.ExecuteScalar(CommandType.Text, strSql.ToString()));
                if (checkSizeMiss >= 1) throw new Exception("货品尺码不匹配。");
                #endregion

                #region 修改
                if (isModify)
                {
                    // Editing an existing bill is rejected outright; only new bills can be saved.
                    throw new Exception("目前不支持修改");
                }
                #endregion
                else
                {
                    #region 添加事务
                    // Every write from here to Commit shares this transaction. Each command below
                    // either sets both Connection and Transaction, or uses the db overload that
                    // takes the transaction.
                    DbTransaction dbTransaction = connection.BeginTransaction();//开启事务
                    #endregion

                    #region 新增进货单
                    // A fresh number replaces the argument. It becomes the key for every row
                    // written below and the method's return value.
                    CheckOrderID = GenericBusiness.GetNewBillNo("X", "CheckOrder", "CheckOrderID", customer_Id);
                    strSql.Length = 0;
                    strSql.AppendLine("INSERT INTO CheckOrder ( CheckOrderID, Customer_ID, CheckOrderDate,");
                    strSql.AppendLine("                                Operator, Remark, Manual_ID, Vip_Card, ");
                    strSql.AppendLine("                                CheckOrderTime, Input_Date,LinkmanName,LinkmanTel,LinkmanSex,LinkmanAddress, MarketCheckID, MarketVip, MarketSPromoID");
                    // The AppPayID column is added to the column list and to the SELECT list under
                    // the same test, so both lists keep the same length.
                    if (new GenericBusiness().IsExistColumn("CheckOrder", "AppPayID"))
                        strSql.AppendLine(", AppPayID");
                    strSql.AppendLine(")");
                    strSql.AppendLine("     SELECT @CheckOrderID, Customer_ID, CheckOrderDate,");
                    strSql.AppendLine("            Operator, Remark, Manual_ID, Vip_Card,");
                    // Input_Date gets today's date at midnight. Style 120 renders yyyy-mm-dd
                    // hh:mi:ss, VARCHAR(10) keeps only the date part, and the cast turns it back
                    // into a DATETIME.
                    strSql.AppendLine("            CheckOrderTime, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME),LinkmanName,LinkmanTel,LinkmanSex,LinkmanAddress, MarketCheckID, MarketVip, MarketSPromoID");
                    if (new GenericBusiness().IsExistColumn("CheckOrder", "AppPayID"))
                        strSql.AppendLine(", AppPayID");
                    // Every row of the header temporary table is inserted under the same number,
                    // so the header table is expected to hold exactly one row.
                    strSql.AppendLine("     FROM    " + ordersTmpTable);
                    DbCommand dbCommand = db.GetSqlStringCommand(strSql.ToString());
                    dbCommand.Connection = connection;
                    db.AddInParameter(dbCommand, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                    dbCommand.Transaction = dbTransaction;
                    dbCommand.ExecuteNonQuery(); 
                    #endregion
                    #region 进货单商品
                    //进货单商品
                    string checkGoodTempTableGUID = DatabaseService.NewTempTableName();//临时表
                    strSql.Length = 0;
                    // Groups detail lines into one goods line per distinct goods, prices,
                    // discounts, status, salesperson and note, summing quantities across sizes and
                    // colours. IDENTITY(INT,1,1) numbers the groups 1, 2, 3 in the new table, and
                    // CheckOrderGoodsID starts as NULL until the next statement fills it.
                    strSql.AppendLine("SELECT IDENTITY(INT,1,1) CheckOrderGoodsID2,CAST(NULL AS VARCHAR(50)) CheckOrderGoodsID,");
                    strSql.AppendLine("Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status, ");
                    strSql.AppendLine("     BusiManID, Explain, SUM(Quantity) Quantity");
                    strSql.AppendFormat("   INTO [{0}] FROM [{1}]", checkGoodTempTableGUID, detialTmpTable);
                    strSql.AppendLine();
                    strSql.AppendLine("GROUP BY Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status,");
                    strSql.AppendLine("     BusiManID, Explain");
                    db.ExecuteNonQuery(dbTransaction, CommandType.Text, strSql.ToString());
                    /// ------------ 更新临时表中的GUID ------------ ///
                    strSql.Length = 0;
                    // Builds each goods key as the bill number followed by the group number padded
                    // to five digits. Example: for bill number B and group 7, '0000000000' + '7'
                    // gives '00000000007', RIGHT(..., 5) gives '00007', and the key is B00007. The
                    // order step later reuses these last five characters.
                    strSql.AppendFormat("UPDATE [{0}] SET CheckOrderGoodsID='{1}' + RIGHT('0000000000'+ CAST(CheckOrderGoodsID2 AS VARCHAR(10)) , 5)", checkGoodTempTableGUID, CheckOrderID);
                    db.ExecuteNonQuery(dbTransaction, CommandType.Text, strSql.ToString());
                    /// ------------ 将进货明细表添加字段（GUID，方便跟临时表比较插入） ------------ ///
                    strSql.Length = 0;
                    // The detail temporary table has no key column yet. It is added here so each
                    // detail line can point at its goods group.
                    strSql.AppendFormat("ALTER TABLE [{0}] ADD CheckOrderGoodsID VARCHAR(50)", detialTmpTable);
                    db.ExecuteNonQuery(dbTransaction, CommandType.Text, strSql.ToString());
                    /// ------------ 将进货明细表的CheckOrderGoodsID  更新为 临时表中定义的  CheckOrderGoodsID ------------ ///
                    strSql.Length = 0;
                    // Copies each group's key back to its detail lines by matching goods, unit
                    // price, discount price and status. ISNULL makes NULL salesperson or note
                    // values match each other.
                    strSql.AppendLine("UPDATE A SET A.CheckOrderGoodsID=B.CheckOrderGoodsID");
                    strSql.AppendFormat("FROM [{0}] A INNER JOIN [{1}] B",detialTmpTable, checkGoodTempTableGUID);
                    strSql.AppendLine();
                    strSql.AppendLine("ON A.Goods_No=B.Goods_No AND A.UnitPrice=B.UnitPrice");
                    strSql.AppendLine("AND A.DiscountPrice=B.DiscountPrice AND A.Status=B.Status");
                    strSql.AppendLine("AND ISNULL(A.BusiManID,'')=ISNULL(B.BusiManID,'') AND ISNULL(A.Explain,'') = ISNULL(B.Explain,'')");
                    db.ExecuteNonQuery(dbTransaction, CommandType.Text, strSql.ToString());
                    /// ------------ 往进货明细表插入临时表存在的记录  ------------ ///
                    strSql.Length = 0;
                    // Writes one CheckOrderGoods row per group, with the bill number spliced in as
                    // a literal.
                    strSql.AppendLine("INSERT INTO [CheckOrderGoods] (CheckOrderGoodsID,CheckOrderID, Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status,");
                    strSql.AppendLine("   BusiManID, Explain, Quantity)");
                    strSql.AppendFormat("SELECT CheckOrderGoodsID,'{0}', Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status,",CheckOrderID);
                    strSql.AppendLine("   BusiManID, Explain, Quantity");
                    strSql.AppendFormat("FROM [{0}]", checkGoodTempTableGUID);

                    db.ExecuteNonQuery(dbTransaction, CommandType.Text, strSql.ToString()); 
                     /// ------------ 往进货明细尺码插入数据  ------------ //
                    strSql.Length = 0;
                    // This text stays a template. The {0} in this line and in the WHERE line is
                    // filled by string.Format inside the loop, while the FROM line's {0} has
                    // already been replaced by the temporary table name.
                    strSql.AppendLine("INSERT INTO CheckOrderDetail (CheckOrderGoodsID,ColorID,Long,S{0})");
                    strSql.AppendLine("SELECT a.CheckOrderGoodsID,a.ColorID,a.Long,SUM(a.Quantity)");
                    strSql.AppendFormat("     FROM [{0}] a", detialTmpTable);
                    strSql.AppendLine("     WHERE a.__SizeField='S{0}'");
                    strSql.AppendLine("     GROUP BY a.CheckOrderGoodsID,a.ColorID,a.Long");
                    // Runs one INSERT per size column. Example for i = 2: detail lines whose size
                    // field is S2 are summed per goods key, colour and length into the S2 column
                    // of new CheckOrderDetail rows, and the other S columns of those rows keep
                    // their defaults. A goods key therefore gets a separate detail row for each
                    // size it uses.
                    for (int i = 1; i <= MaxSize; i++)
                    {
                        db.ExecuteNonQuery(dbTransaction, CommandType.Text, string.Format(strSql.ToString(), i));
                    }
                    #endregion

                    #region 添加付款方式明细
                    strSql.Length = 0;
                    // Payments are copied as given. The net paid amount read elsewhere in this
                    // class is PayMoney minus Balance.
                    strSql.AppendLine("INSERT INTO CheckOrderPay (CheckOrderID,PaymentID,PayMoney,Balance)");
                    strSql.AppendLine("SELECT @CheckOrderID,PaymentID,PayMoney,Balance");
                    strSql.AppendFormat("     FROM [{0}]", payTmpTabel);
                    DbCommand dbCommand1 = db.GetSqlStringCommand(strSql.ToString());
                    dbCommand1.Connection = connection;
                    db.AddInParameter(dbCommand1, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                    dbCommand1.Transaction = dbTransaction;
                    dbCommand1.ExecuteNonQuery();
                    #endregion

                    #region 添加操作日志
                    GenericBusiness genericBusiness = new GenericBusiness();
                    // No transaction is passed to WriteLog. Because isModify is already known to
                    // be false at this point, the action text is always 新增销售订金.
                    genericBusiness.WriteLog("服务端", userNo, "NewPos", "保存", isModify ? "修改销售订金" : "新增销售订金", "NewPos", CheckOrderID, "", "", "");
                    #endregion

                    #region 销售订金生成订货单
                    // Generates an Orders bill when the header's CreateOrder flag is set. The
                    // SELECTs below read the CheckOrder rows inserted above, which are visible to
                    // them because they run in the same transaction.
                    if (isCreateOrder && !isModify) {
                        string ordersId = GenericBusiness.GetNewBillNo("O", "Orders", "OrderID", customer_Id);
                        // The order is inserted as posted, with type 补货. Its order and posting
                        // dates come from the bill's CheckOrderDate, and its poster is the bill's
                        // operator.
                        string strSql_Orders = @"INSERT INTO [Orders](OrderID,Customer_Id,Order_date,
                                                Type,Operator,Remark,Posted,PostUser,PostedDate,Input_Date,Input_Time)
                                           SELECT @OrderID,Customer_ID, CheckOrderDate,
                                                '补货',Operator,@Remark,1,Operator,CheckOrderDate,Input_Date,GETDATE()
                                           FROM CheckOrder
                                           WHERE CheckOrderID=@CheckOrderID
                                        ";
                        DbCommand dbCommand_Orders = db.GetSqlStringCommand(strSql_Orders);
                        dbCommand_Orders.Connection = connection;
                        db.AddInParameter(dbCommand_Orders, "OrderID", DbType.AnsiString, ordersId);
                        db.AddInParameter(dbCommand_Orders, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                        // The remark carries the bill number and the linkman fields. These values
                        // are read from the header DataRow rather than from the database.
                        db.AddInParameter(dbCommand_Orders, "Remark", DbType.AnsiString, string.Format("由销售订金[{0}]自动生成,联系人:{1},电话:{2},性别:{3},地址:{4},备注:{5}",
                            CheckOrderID, ConvertService.ConvertToString(dr["LinkmanName"]), ConvertService.ConvertToString(dr["LinkmanTel"]), ConvertService.ConvertToString(dr["LinkmanSex"]),
                            ConvertService.ConvertToString(dr["LinkmanAddress"]), ConvertService.ConvertToString(dr["Remark"])));
                        dbCommand_Orders.Transaction = dbTransaction;
                        dbCommand_Orders.ExecuteNonQuery();  

                        // Each OrderGoods key is the order number plus the last five characters of
                        // the goods key. Example: goods key B00007 under order number O gives
                        // O00007, so order lines match bill lines one to one. Discount is fixed at
                        // 1, and the delivery date is today.
                        string strSql_OrderGoods = @"INSERT INTO [OrderGoods](OrderGoodsID,OrderID,Goods_No,deliver_date,Unitprice,Quantity,Discount)
                                           SELECT @OrderID+RIGHT(CheckOrderGoodsID,5),@OrderID,Goods_No,CONVERT(CHAR(10),GETDATE(),120),UnitPrice,Quantity,1
                                           FROM CheckOrderGoods
                                           WHERE CheckOrderID=@CheckOrderID
                                        ";
                        DbCommand dbCommand_OrdersGoods = db.GetSqlStringCommand(strSql_OrderGoods);
                        dbCommand_OrdersGoods.Connection = connection;
                        db.AddInParameter(dbCommand_OrdersGoods, "OrderID", DbType.AnsiString, ordersId);
                        db.AddInParameter(dbCommand_OrdersGoods, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                        dbCommand_OrdersGoods.Transaction = dbTransaction;
                        dbCommand_OrdersGoods.ExecuteNonQuery(); 

                        // Copies every size column at once using sizeField; with a count of 3 both
                        // lists read Long, S1, S2, S3. The EXISTS limits the copy to detail rows
                        // of this bill. Keys are rebuilt the same way as for OrderGoods, so each
                        // detail row lines up with its order line.
                        string strSql_OrderDetails = string.Format(@"INSERT INTO [OrderDetail](OrderGoodsID,ColorID,Long{0})
                                           SELECT @OrderID+RIGHT(A.CheckOrderGoodsID,5),A.ColorID,A.Long{0}
                                           FROM CheckOrderDetail A
                                           WHERE EXISTS(SELECT 0 FROM CheckOrderGoods WHERE CheckOrderID=@CheckOrderID AND CheckOrderGoodsID=A.CheckOrderGoodsID)
                                        ",sizeField);
                        DbCommand dbCommand_OrderDetails = db.GetSqlStringCommand(strSql_OrderDetails);
                        dbCommand_OrderDetails.Connection = connection;
                        db.AddInParameter(dbCommand_OrderDetails, "OrderID", DbType.AnsiString, ordersId);
                        db.AddInParameter(dbCommand_OrderDetails, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                        dbCommand_OrderDetails.Transaction = dbTransaction;
                        dbCommand_OrderDetails.ExecuteNonQuery(); 

                        // Links the bill to its generated order. Find reports ToOrder according to
                        // whether this OrderID is filled.
                        string strSql_Check = @"UPDATE CheckOrder SET OrderID=@OrderID
                                           WHERE CheckOrderID=@CheckOrderID
                                        ";
                        DbCommand dbCommand_Check = db.GetSqlStringCommand(strSql_Check);
                        dbCommand_Check.Connection = connection;
                        db.AddInParameter(dbCommand_Check, "OrderID", DbType.AnsiString, ordersId);
                        db.AddInParameter(dbCommand_Check, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                        dbCommand_Check.Transaction = dbTransaction;
                        dbCommand_Check.ExecuteNonQuery(); 
                    }
                    #endregion

                    #region 吊牌金额插入
                    // Clears any label links already stored under this number before inserting new
                    // ones. The delete runs even when no GoodsLabelBill table was sent.
                    string delLabBillSql = "DELETE FROM GoodsLabelBill WHERE AccBillType='销售订单' AND AccBillNo=@AccBillNo";
                    DbCommand delLabBillCmd = db.GetSqlStringCommand(delLabBillSql);

                    delLabBillCmd.Connection = connection;
                    db.AddInParameter(delLabBillCmd, "AccBillNo", DbType.AnsiString, CheckOrderID);
                    delLabBillCmd.Transaction = dbTransaction;
                    delLabBillCmd.ExecuteNonQuery();
                    
                    // Label links are written only when a GoodsLabelBill table was sent. Each
                    // LabelNo in it gets one row tied to this bill.
                    if (!string.IsNullOrEmpty(labelBillTmpTable)) {
                        string strSql_LabBill = string.Format(
                            @"INSERT INTO GoodsLabelBill(LabelNo,AccBillType,AccBillNo) SELECT LabelNo,'销售订单',@AccBillNo FROM [{0}]", labelBillTmpTable);
                        DbCommand dbCommand_LabBill = db.GetSqlStringCommand(strSql_LabBill);

                        dbCommand_LabBill.Connection = connection;
                        db.AddInParameter(dbCommand_LabBill, "AccBillNo", DbType.AnsiString, CheckOrderID);
                        dbCommand_LabBill.Transaction = dbTransaction;
                        dbCommand_LabBill.ExecuteNonQuery();
                    }
                    #endregion

                    #region 销售VIP卡充值
                    if (isVip)
                    {
                        string vipAddValueSql = @"INSERT INTO VipAddValue(VipAddValueID,CheckOrderID,VipAddValue_Date,Operator,Input_Date,Remark
                                                ,Vip,Amount,Customer_ID,Posted,PostUser,PostedDate)
                                        VALUES(@VipAddValueID,@CheckOrderID,@VipAddValue_Date,@Operator,CONVERT(CHAR(10),GETDATE(),120),@Remark
                                                ,@Vip,@Amount,@Customer_ID,1,@Operator,CONVERT(CHAR(10),GETDATE(),120))
                                        ";
                        // Writes one VipAddValue row per CheckVipAmount row, each with its own
                        // number from GetNewBillNo. The header's CheckOrderDate becomes the row
                        // date, and the caller's user is both operator and poster. The Amount is
                        // negated, so a row with Amount 50 stores -50.
                        foreach (DataRow vipAmountDr in dtVip.Rows)
                        {
                            string strVipAddValue = GenericBusiness.GetNewBillNo("V", "VipAddValue", "VipAddValueID", customer_Id);//充值单单号
                            DbCommand dbVipCommand = db.GetSqlStringCommand(vipAddValueSql);
                            dbVipCommand.Connection = connection;
                            db.AddInParameter(dbVipCommand, "VipAddValueID", DbType.AnsiString, strVipAddValue);
                            db.AddInParameter(dbVipCommand, "CheckOrderID", DbType.AnsiString, CheckOrderID);
                            db.AddInParameter(dbVipCommand, "VipAddValue_Date", DbType.Date, dt.Rows[0]["CheckOrderDate"]);
                            db.AddInParameter(dbVipCommand, "Operator", DbType.AnsiString, userNo);
                            db.AddInParameter(dbVipCommand, "Vip", DbType.AnsiString, vipAmountDr["Vip"]);
                            db.AddInParameter(dbVipCommand, "Amount", DbType.AnsiString, -1 * ConvertService.ConvertToDecimal(vipAmountDr["Amount"]));
                            db.AddInParameter(dbVipCommand, "Customer_ID", DbType.AnsiString, customer_Id);
                            db.AddInParameter(dbVipCommand, "Remark", DbType.AnsiString, string.Format("由销售订金[{0}]自动生成", CheckOrderID));

                            dbVipCommand.Transaction = dbTransaction;
                            dbVipCommand.ExecuteNonQuery();
                        }
                    }
                    #endregion

                    #region 抵价券
                    // Each listed voucher is marked used (UseType 1) and tied to this bill. An ID
                    // that matches no TokenCoil row changes nothing and raises no error.
                    if (dsCheckOrder.Tables.Contains("TokenCoil")) {
                        string sql = @"UPDATE TokenCoil SET CheckID=@CheckID,UseType=1 WHERE TokenCoilID=@TokenCoilID";

                        foreach (DataRow tokenCoilDr in dsCheckOrder.Tables["TokenCoil"].Rows)
                        {
                            DbCommand tokenCoilCmd = db.GetSqlStringCommand(sql);
                            db.AddInParameter(tokenCoilCmd, "CheckID", DbType.AnsiString, CheckOrderID);
                            db.AddInParameter(tokenCoilCmd, "TokenCoilID", DbType.AnsiString, tokenCoilDr["TokenCoilID"]);
                            tokenCoilCmd.Connection = connection;
                            tokenCoilCmd.Transaction = dbTransaction;
                            tokenCoilCmd.ExecuteNonQuery();
                        }
                    }
                    #endregion

                    #region 添加支付宝支付
                    // App payment details are copied under the new bill number only when a
                    // CheckAppPay table was sent.
                    if (!string.IsNullOrEmpty(appPayTmpTable))
                    {
                        strSql.Length = 0;
                        strSql.AppendLine("INSERT INTO CheckAppPay(CheckID,erp_secure_key,order_amount,payment_amount,coupon_money,integral_money,random_money,payment_time,payment_mode,integral,payment_status,card_no,mobile_no,payment_sn,prepaid_value,prepaid_attachedvalue,is_market,presale_order_no)");
                        strSql.AppendLine("Select @CheckID,erp_secure_key,order_amount,payment_amount,coupon_money,integral_money,random_money,payment_time,payment_mode,integral,payment_status,card_no,mobile_no,payment_sn,prepaid_value,prepaid_attachedvalue,is_market,presale_order_no");
                        strSql.AppendLine(" FROM    " + appPayTmpTable);
                        DbCommand dbCommand3 = db.GetSqlStringCommand(strSql.ToString());
                        dbCommand3.Connection = connection;
                        db.AddInParameter(dbCommand3, "CheckID", DbType.AnsiString, CheckOrderID);
                        dbCommand3.Transaction = dbTransaction;
                        dbCommand3.ExecuteNonQuery();
                    }
                    #endregion

                    #region 中央生成任务[销售开单 - 积分单据上传]
                    // Queues a task for this bill inside the same transaction, so the task row
                    // exists only if the bill commits.
                    int id = Task.AddTask(db, connection, dbTransaction, "dorvitec_CheckOrder", CheckOrderID, Task.TaskType.上传中央);
                    #endregion

                    // After Commit the bill is stored. The task then runs only when AddTask
                    // returned a positive id. Any exception it raises reaches the caller even
                    // though the bill is already saved.
                    dbTransaction.Commit();

                    //执行任务[销售开单 - 任务执行]
                    if(id > 0)
                        CentralAPI.ExecuteTask(id);

                    return CheckOrderID;
                }
            }
        }

        /// <summary>
        /// Saves a new bill through DataAccess instead of the Database object and returns the
        /// generated number. It always derives an Orders bill and a ChargesEx fee row from the
        /// bill. Unlike Save, it ignores linkman, label, VIP, voucher and app-payment data. Writes
        /// share one transaction that is rolled back on failure once it has started, and the
        /// connection is closed in every case.
        /// </summary>
        public static string SaveForZensaTo(DataSet dsCheckOrder, bool isModify, string CheckOrderID, string userNo)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            bool isTransaction = false;
            IDbTransaction transaction = null;
            string customer_Id = "";
            try
            {
                int MaxSize = new GenericBusiness().GetMaxSizeCount();
                da.ManualConnection = true;

                dsCheckOrder.AcceptChanges();

                DataTable dtForOrders = dsCheckOrder.Tables["CheckOrder"];
                // An empty header table leaves customer_Id empty instead of throwing, and that
                // empty code is then passed to GetNewBillNo.
                if (dtForOrders.Rows.Count > 0)
                {
                    customer_Id = dtForOrders.Rows[0]["Customer_ID"].ToString();
                }
                string ordersTmpTable = da.DataTableToSqlTmpTable(string.Empty, dtForOrders);

                DataTable detial = dsCheckOrder.Tables["CheckOrderDetail"];
                // As in Save, this column must not already exist on the table, or Add throws.
                detial.Columns.Add("__SizeField");
                string detialTmpTable = da.DataTableToSqlTmpTable(string.Empty, detial);
                string payTmpTabel = da.DataTableToSqlTmpTable(string.Empty, dsCheckOrder.Tables["CheckOrderPay"]);

                // 尺码字段
                // 格式: object:objId;尺码 S
                StringBuilder strSql = new StringBuilder();

                //明细表更新sizefield
                strSql.Length = 0;
                // Same size resolution and mismatch check as in Save. A mismatch throws before the
                // transaction starts, so the catch skips the rollback.
                strSql.AppendLine("UPDATE a SET __SizeField=s.FieldName");
                strSql.AppendFormat("   FROM [{0}] a \n", detialTmpTable);
                strSql.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
                strSql.AppendLine("     INNER JOIN DictSize s ON g.Size_Class=s.Size_Class AND a.Size=s.Size");
                da.ExecuteNonQuery(strSql.ToString());

                strSql.Length = 0;
                strSql.AppendFormat("SELECT COUNT(0) FROM [{0}] A \n", detialTmpTable);
                strSql.AppendLine("     WHERE ISNULL(__SizeField,'')=''");
                int checkSizeMiss = Common.ToInt(da.ExecuteScalar(strSql.ToString()));
                if (checkSizeMiss >= 1) throw new Exception("货品尺码不匹配。");

                if (isModify)
                {
                    throw new Exception("目前不支持修改");
                }
                else
                {
                    #region create
                    // isTransaction is set right after BeginTransaction, so the catch rolls back
                    // only a transaction that actually exists.
                    transaction = da.Connection.BeginTransaction();
                    isTransaction = true;
                    CheckOrderID = GenericBusiness.GetNewBillNo("X", "CheckOrder", "CheckOrderID", customer_Id);

                    //新增orders
                    strSql.Length = 0;
                    // This header insert has no linkman, market or AppPayID columns, so those
                    // fields stay unset on bills saved this way.
                    strSql.AppendLine("INSERT INTO CheckOrder ( CheckOrderID, Customer_ID, CheckOrderDate,");
                    strSql.AppendLine("                                Operator, Remark, Manual_ID, Vip_Card, ");
                    strSql.AppendLine("                                CheckOrderTime, Input_Date)");
                    strSql.AppendLine("     SELECT @CheckOrderID, Customer_ID, CheckOrderDate,");
                    strSql.AppendLine("            Operator, Remark, Manual_ID, Vip_Card,");
                    strSql.AppendLine("            CheckOrderTime, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
                    strSql.AppendLine("     FROM    " + ordersTmpTable);
                    var parameters = new IDataParameter[] {
						da.AddParameter("@CheckOrderID", DataAccess.DataType.Char)
					};
                    parameters[0].Value = CheckOrderID;
                    DataAccess.CommandStruct ordersCmdS = new DataAccess.CommandStruct();
                    ordersCmdS.CommandText = strSql.ToString();
                    ordersCmdS.Parameters = parameters;
                    ordersCmdS.CommandType = CommandType.Text;
                    da.NewCommand(ordersCmdS, da.Connection, transaction).ExecuteNonQuery();
                    //end
                    string checkOrderGoodsTempTableGUID = "##" + Guid.NewGuid().ToString("N");
                    strSql.Length = 0;
                    // Same grouping, key numbering and mapping as in Save: groups numbered 1, 2
                    // and 3 get keys ending 00001, 00002 and 00003.
                    strSql.AppendLine("SELECT IDENTITY(INT,1,1) CheckOrderGoodsID2,CAST(NULL AS VARCHAR(50)) CheckOrderGoodsID,");
                    strSql.AppendLine("Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status, ");
                    strSql.AppendLine("     BusiManID, Explain, SUM(Quantity) Quantity");
                    strSql.AppendFormat("   INTO [{0}] FROM [{1}]", checkOrderGoodsTempTableGUID, detialTmpTable);
                    strSql.AppendLine();
                    strSql.AppendLine("GROUP BY Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status,");
                    strSql.AppendLine("     BusiManID, Explain");
                    da.NewCommand(strSql.ToString(), da.Connection, transaction).ExecuteNonQuery();
                    strSql.Length = 0;
                    strSql.AppendFormat("UPDATE [{0}] SET CheckOrderGoodsID='{1}' + RIGHT('0000000000'+ CAST(CheckOrderGoodsID2 AS VARCHAR(10)) , 5)", checkOrderGoodsTempTableGUID, CheckOrderID);
                    da.NewCommand(strSql.ToString(), da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    strSql.AppendFormat("ALTER TABLE [{0}] ADD CheckOrderGoodsID VARCHAR(50)", detialTmpTable);
                    da.NewCommand(strSql.ToString(), da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    strSql.AppendLine("UPDATE A SET A.CheckOrderGoodsID=B.CheckOrderGoodsID");
                    strSql.AppendFormat("FROM [{0}] A INNER JOIN [{1}] B", detialTmpTable, checkOrderGoodsTempTableGUID);
                    strSql.AppendLine();
                    strSql.AppendLine("ON A.Goods_No=B.Goods_No AND A.UnitPrice=B.UnitPrice");
                    strSql.AppendLine("AND A.DiscountPrice=B.DiscountPrice AND A.Status=B.Status");
                    strSql.AppendLine("AND ISNULL(A.BusiManID,'')=ISNULL(B.BusiManID,'') AND ISNULL(A.Explain,'') = ISNULL(B.Explain,'')");
                    da.NewCommand(strSql.ToString(), da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    strSql.AppendLine("INSERT INTO [CheckOrderGoods] (CheckOrderGoodsID,CheckOrderID, Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status,");
                    strSql.AppendLine("   BusiManID, Explain, Quantity)");
                    strSql.AppendFormat("SELECT CheckOrderGoodsID,'{0}', Goods_No, UnitPrice, DpPrice, DiscountPrice, Discount,DpDiscount, Status,", CheckOrderID);
                    strSql.AppendLine("   BusiManID, Explain, Quantity");
                    strSql.AppendFormat("FROM [{0}]", checkOrderGoodsTempTableGUID);

                    da.NewCommand(strSql.ToString(), da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    // Same per-size template as in Save; the {0} placeholders are filled with the
                    // size column number inside the loop.
                    strSql.AppendLine("INSERT INTO CheckOrderDetail (CheckOrderGoodsID,ColorID,Long,S{0})");
                    strSql.AppendLine("SELECT a.CheckOrderGoodsID,a.ColorID,a.Long,SUM(a.Quantity)");
                    strSql.AppendFormat("     FROM [{0}] a", detialTmpTable);
                    strSql.AppendLine("     WHERE a.__SizeField='S{0}'");
                    strSql.AppendLine("     GROUP BY a.CheckOrderGoodsID,a.ColorID,a.Long");
                    for (int i = 1; i <= MaxSize; i++)
                    {
                        da.NewCommand(string.Format(strSql.ToString(), i), da.Connection, transaction).ExecuteNonQuery();
                    }

                    //check pay
                    strSql.Length = 0;
                    strSql.AppendLine("INSERT INTO CheckOrderPay (CheckOrderID,PaymentID,PayMoney,Balance)");
                    strSql.AppendLine("SELECT @CheckOrderID,PaymentID,PayMoney,Balance");
                    strSql.AppendFormat("     FROM [{0}]", payTmpTabel);
                    var parameters2 = new IDataParameter[] {
						da.AddParameter("@CheckOrderID",DataAccess.DataType.Char)
					};
                    parameters2[0].Value = CheckOrderID;
                    DataAccess.CommandStruct CommandStruct1 = new DataAccess.CommandStruct();
                    CommandStruct1.CommandText = strSql.ToString();
                    CommandStruct1.Parameters = parameters2;
                    CommandStruct1.CommandType = CommandType.Text;
                    da.NewCommand(CommandStruct1, da.Connection, transaction).ExecuteNonQuery();

                    // The order number is drawn unconditionally, because this path has no
                    // CreateOrder check.
                    string Orders = GenericBusiness.GetNewBillNo("O", "Orders", "OrderID", customer_Id);

                    strSql.Length = 0;
                    strSql.AppendLine("INSERT  INTO Orders ( OrderID, Customer_Id, Order_date, Type, Operator,");
                    strSql.AppendLine("                      Input_Date )");
                    // The order date and Input_Date are both today at midnight rather than the
                    // bill's date, and the order is not marked as posted.
                    strSql.AppendLine("SELECT @OrderID, Customer_ID, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME), '补货', Operator,  CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
                    strSql.AppendLine("FROM CheckOrder");
                    strSql.AppendLine("WHERE CheckOrderID = @CheckOrderID");

                    var ordersparam = new IDataParameter[] {
						da.AddParameter("@OrderID", DataAccess.DataType.Char),
                        da.AddParameter("@CheckOrderID", DataAccess.DataType.Char)
					};
                    ordersparam[0].Value = Orders;
                    ordersparam[1].Value = CheckOrderID;
                    DataAccess.CommandStruct ordersParamCmdS = new DataAccess.CommandStruct();
                    ordersParamCmdS.CommandText = strSql.ToString();
                    ordersParamCmdS.Parameters = ordersparam;
                    ordersParamCmdS.CommandType = CommandType.Text;
                    da.NewCommand(ordersParamCmdS, da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    strSql.AppendLine("INSERT INTO OrderGoods ( OrderGoodsID, OrderID, Goods_no, deliver_date,");
                    strSql.AppendLine("                          Unitprice, Quantity, Discount )");
                    // REPLACE swaps the bill number inside each goods key for the order number.
                    // Example: key B00007 becomes O00007 for order number O. Unlike Save, the
                    // order's Unitprice is the bill's DiscountPrice, and Discount is copied from
                    // the bill line.
                    strSql.AppendLine("SELECT  REPLACE(b.CheckOrderGoodsID, @CheckOrderID, @OrderID),");
                    strSql.AppendLine("                @OrderID, Goods_No, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME), b.DiscountPrice,");
                    strSql.AppendLine("                b.Quantity, b.Discount");
                    strSql.AppendLine("FROM    CheckOrderGoods b");
                    strSql.AppendLine("                INNER JOIN CheckOrder a ON a.CheckOrderID = b.CheckOrderID");
                    strSql.AppendLine("WHERE a.CheckOrderID = @CheckOrderID");

                    var parameters1 = new IDataParameter[] {
						da.AddParameter("@OrderID", DataAccess.DataType.Char),
                        da.AddParameter("@CheckOrderID", DataAccess.DataType.Char)
					};
                    parameters1[0].Value = Orders;
                    parameters1[1].Value = CheckOrderID;
                    DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
                    CommandStruct.CommandText = strSql.ToString();
                    CommandStruct.Parameters = parameters1;
                    CommandStruct.CommandType = CommandType.Text;
                    da.NewCommand(CommandStruct, da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    strSql.AppendLine("INSERT INTO OrderDetail ( OrderGoodsID, ColorID, Long,");
                    // The size columns come from two SizeField calls for the same count: one list
                    // for the insert, one prefixed with c. for the select. Both must list the
                    // columns in the same order.
                    strSql.AppendLine(SizeField.GetSizeFieldForInsert(MaxSize, "") + ")");
                    strSql.AppendLine("SELECT REPLACE(c.CheckOrderGoodsID, @CheckOrderID, @OrderID), c.ColorID, c.Long,");
                    strSql.AppendLine(SizeField.GetSizeField(MaxSize, "c.", ""));
                    strSql.AppendLine("FROM CheckOrderDetail c");
                    strSql.AppendLine("     INNER JOIN CheckOrderGoods b ON b.CheckOrderGoodsID = c.CheckOrderGoodsID");
                    strSql.AppendLine("WHERE b.CheckOrderID = @CheckOrderID");

                    var parameters3 = new IDataParameter[] {
						da.AddParameter("@OrderID", DataAccess.DataType.Char),
                        da.AddParameter("@CheckOrderID", DataAccess.DataType.Char)
					};
                    parameters3[0].Value = Orders;
                    parameters3[1].Value = CheckOrderID;
                    DataAccess.CommandStruct CommandStruct3 = new DataAccess.CommandStruct();
                    CommandStruct3.CommandText = strSql.ToString();
                    CommandStruct3.Parameters = parameters3;
                    CommandStruct3.CommandType = CommandType.Text;
                    da.NewCommand(CommandStruct3, da.Connection, transaction).ExecuteNonQuery();

                    strSql.Length = 0;
                    strSql.AppendLine("UPDATE CheckOrder");
                    strSql.AppendLine("SET OrderID = @OrderID");
                    strSql.AppendLine("WHERE CheckOrderID = @CheckOrderID");

                    var parameters4 = new IDataParameter[] {
						da.AddParameter("@OrderID", DataAccess.DataType.Char),
                        da.AddParameter("@CheckOrderID", DataAccess.DataType.Char)
					};
                    parameters4[0].Value = Orders;
                    parameters4[1].Value = CheckOrderID;
                    DataAccess.CommandStruct CommandStruct4 = new DataAccess.CommandStruct();
                    CommandStruct4.CommandText = strSql.ToString();
                    CommandStruct4.Parameters = parameters4;
                    CommandStruct4.CommandType = CommandType.Text;
                    da.NewCommand(CommandStruct4, da.Connection, transaction).ExecuteNonQuery();
                    // ChargeNo is the number of the fee row inserted next.
                    string ChargeNo = GenericBusiness.GetNewBillNo("F", "ChargesEx", "Charge_No", customer_Id);

                    strSql.Length = 0;
                    strSql.AppendLine("INSERT  INTO ChargesEx ( Charge_No, Customer_ID, Charge_Date, Item, Amount,");
                    strSql.AppendLine("                         Posted, PostUser, PostedDate, Input_Date, Operator,");
                    strSql.AppendLine("                         AddInAccount, CheckOrderID )");
                    // Records the net paid amount as a negative 订金 fee. Example: payments of 100
                    // with Balance 20 and 50 with Balance 0 give Amount -(80 + 50) = -130. Because
                    // of the INNER JOIN, a bill with no payment rows produces no ChargesEx row at
                    // all.
                    strSql.AppendLine("        SELECT  @Charge_No, Customer_ID, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME), '订金',");
                    strSql.AppendLine("                -SUM(ISNULL(b.PayMoney,0)-ISNULL(b.Balance,0)), 1, Operator, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME),");
                    strSql.AppendLine("                CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME), Operator, 1, @CheckOrderID");
                    strSql.AppendLine("        FROM    CheckOrder a");
                    strSql.AppendLine("                INNER JOIN CheckOrderPay b ON a.CheckOrderID = b.CheckOrderID");
                    strSql.AppendLine("        WHERE   a.CheckOrderID = @CheckOrderID");
                    strSql.AppendLine("        GROUP BY Customer_ID, Operator");                    

                    var parameters5 = new IDataParameter[] {
						da.AddParameter("@Charge_No", DataAccess.DataType.Char),
                        da.AddParameter("@CheckOrderID", DataAccess.DataType.Char)
					};
                    parameters5[0].Value = ChargeNo;
                    parameters5[1].Value = CheckOrderID;
                    DataAccess.CommandStruct CommandStruct5 = new DataAccess.CommandStruct();
                    CommandStruct5.CommandText = strSql.ToString();
                    CommandStruct5.Parameters = parameters5;
                    CommandStruct5.CommandType = CommandType.Text;
                    da.NewCommand(CommandStruct5, da.Connection, transaction).ExecuteNonQuery();

                    GenericBusiness genericBusiness = new GenericBusiness();
                    genericBusiness.WriteLog("服务端", userNo, "NewPos", "保存", isModify ? "修改销售订金" : "新增销售订金", "NewPos", CheckOrderID, "", "", "");
                    // isModify is false here, so both extra log entries are always written, naming
                    // the order number and the fee number.
                    if (!isModify)
                    {
                        genericBusiness.WriteLog("服务端", userNo, "NewPos", "保存", "新增销售订金生成订货单", "NewPos", Orders, "", "", "");
                        genericBusiness.WriteLog("服务端", userNo, "NewPos", "保存", "新增销售订金生成零售费用单", "NewPos", ChargeNo, "", "", "");
                    }
                    #endregion
                }
                transaction.Commit();

                return CheckOrderID;
            }
            catch (Exception ex)
            {
                // Rolls back only if BeginTransaction was reached, then rethrows the same
                // exception object.
                if (isTransaction) transaction.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, closing the connection and clearing
                // ManualConnection.
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// Loads one bill through the stored procedure pn_GetCheckOrderForSizeVertical, which must
        /// return at least five result sets, and names them. It then adds payment summary columns
        /// to the header. An orderType of NONE is sent as DB NULL; any other value is sent as its
        /// enum name.
        /// </summary>
        public static DataSet GetCheckOrderForSizeVertical(string billId, OrderType orderType)
        {
            DataAccess da = new DataAccess();

            var parameters = new IDataParameter[] {
                da.AddParameter("@billId",DataAccess.DataType.Char),
                da.AddParameter("@orderType",DataAccess.DataType.Char)
            };
            parameters[0].Value = billId;

            if (orderType != OrderType.NONE)
                parameters[1].Value = orderType.ToString();
            else
                parameters[1].Value = DBNull.Value;

            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetCheckOrderForSizeVertical";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);

            ds.Tables[0].TableName = "CheckOrder";
            ds.Tables[1].TableName = "CheckOrderGoods";
            ds.Tables[2].TableName = "CheckOrderDetail";
            ds.Tables[3].TableName = "Goods";
            ds.Tables[4].TableName = "CheckOrderPay";

            DataTable checkOrderTb = ds.Tables[0];
            checkOrderTb.Columns.Add("CheckPayString");
            checkOrderTb.Columns.Add("CheckPayMoney", typeof(decimal));
            checkOrderTb.Columns.Add("CheckPayBalance", typeof(decimal));

            // Summary values go on the first header row only. An empty header table still gets the
            // columns, but no values.
            if (checkOrderTb.Rows.Count >= 1)
            {
                DataTable checkOrderPayTb = ds.Tables[4];
                StringBuilder str = new StringBuilder();
                foreach (DataRow row in checkOrderPayTb.Rows)
                {
                    // Writes one line per payment, with a tab between name and amount. Example:
                    // payments A of 100 and B of 50 give two lines, A, tab, RMB 100 and B, tab,
                    // RMB 50.
                    str.AppendFormat("{0}\tRMB {1}\n", row["PaymentName"], row["PayMoney"]);
                }
                checkOrderTb.Rows[0]["CheckPayString"] = str.ToString();
                // Compute sums over all payment rows, so 100 and 50 give 150. With no payment rows
                // the result is DBNull, which leaves the column empty.
                checkOrderTb.Rows[0]["CheckPayMoney"] = checkOrderPayTb.Compute("SUM(PayMoney)", "");
                checkOrderTb.Rows[0]["CheckPayBalance"] = checkOrderPayTb.Compute("SUM(Balance)", "");
            }
            return ds;
        }

        /// <summary>
        /// 根据客户ID和需要取的数据条数，取出销售订金。
        /// </summary>
        /// <param name="customer_Id"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public static DataSet GetCheckOrderListForRePrint(string customer_Id, int pages)
        {
            // pages is a row count, not a page number: TOP returns up to that many bills, newest
            // CheckOrderDate first. Quantity and Amount sum the goods lines; for example 2 at 30
            // plus 1 at 50 give 3 and 110. The LEFT JOIN keeps bills with no goods, and their sums
            // are NULL. CheckOrderDate is grouped because ORDER BY uses it.
            string strSql = string.Format(
                @"SELECT TOP {0} A.CheckOrderID,A.Manual_ID,SUM(B.Quantity) Quantity,
                                SUM(B.Quantity*B.DiscountPrice) Amount,A.Vip_Card
                           FROM CheckOrder a
                                LEFT JOIN CheckOrderGoods b ON a.CheckOrderID=B.CheckOrderID
                           WHERE a.Customer_ID=@Customer_ID
                           GROUP BY A.CheckOrderDate , A.CheckOrderID,A.Manual_ID,A.Vip_Card
                           ORDER BY A.CheckOrderDate DESC
                        ",pages);
            Database db = DatabaseService.NewDatabase();
            DbCommand dbCommand = db.GetSqlStringCommand(strSql);
            db.AddInParameter(dbCommand, "Customer_ID", DbType.AnsiString, customer_Id);
            // The result table keeps its default name, since nothing is renamed here.
            return db.ExecuteDataSet(dbCommand);
        }

        /// <summary>
        /// Searches bills using the rows of the condition table, each of which gives an ID, a Data
        /// value and an optional CompareType. Matching bills go into a temporary table. Two updates
        /// then set Finished and the payment figures. The table is returned filtered by the
        /// Finished and ToOrder choices, with its result table named CheckOrder.
        /// </summary>
        public static DataSet Find(DataSet dsCondition)
        {
            DataTable dtCondition = dsCondition.Tables[0];
            Database db = DatabaseService.NewDatabase();
            using (DbConnection connection = db.CreateConnection())
            {
                connection.Open();

                string tempTable = DatabaseService.NewTempTableName();
                string filter2 = string.Empty;
                string filter3 = string.Empty;
                // Bills without goods rows are excluded by the inner join on CheckOrderGoods.
                // PayAmount starts at 0 and DiffAmount at the discounted amount; a later update
                // fills both for bills with payments.
                string strSqlHead = @"SELECT a.CheckOrderID,a.CheckOrderDate,CAST(0 AS BIT) Finished,
                                    CASE WHEN ISNULL(a.OrderID,'')='' THEN 0 ELSE 1 END ToOrder,
	                                a.Remark,a.Operator,r.UserName OperatorName,
	                                a.VIP_Card,a.LinkmanName,a.LinkmanTel,a.Input_Date,
	                                SUM(b.Quantity*b.DiscountPrice) DiscountAmount,
	                                CAST(0 AS NUMERIC(18,2)) PayAmount,
                                    CAST(ISNULL(SUM(b.Quantity*b.DiscountPrice),0) AS NUMERIC(18,2)) DiffAmount,
                                    a.Customer_ID,ct.Abbrev,a.Manual_ID,a.CheckOrderTime,
                                    a.Cancel,a.LinkmanAddress
                                INTO [{0}]
                                FROM CheckOrder a
                                    INNER JOIN Customer CT ON A.Customer_ID = CT.Customer_ID 
                                    LEFT JOIN [Right] r ON a.Operator=r.UserNo
                                    INNER JOIN CheckOrderGoods b ON a.CheckOrderID=b.CheckOrderID
                                WHERE 1=1 {1}
                                GROUP BY a.CheckOrderID,a.CheckOrderDate,CASE WHEN ISNULL(a.OrderID,'')='' THEN 0 ELSE 1 END,
                                    a.Remark,a.Operator,r.UserName,
                                    a.VIP_Card,a.LinkmanName,a.LinkmanTel,a.Input_Date,
                                    a.Customer_ID,ct.Abbrev,a.Manual_ID,a.CheckOrderTime,a.Cancel,a.LinkmanAddress
                            ";
                // headCommand is created with placeholder text only so parameters can be attached
                // while the filter is built. Its CommandText is replaced before it runs.
                StringBuilder filterStringBuilder = new StringBuilder();
                DbCommand headCommand = db.GetSqlStringCommand("SELECT * FROM CheckOrder");
                if (dtCondition != null)
                {
                    foreach (DataRow drCondition in dtCondition.Rows)
                    {
                        // IDs are matched case-insensitively by lowering them; any ID not handled
                        // by the switch is ignored.
                        string id = ConvertService.ConvertToString(drCondition["ID"]).ToLower();
                        object data = drCondition["Data"];
                        int compareType = 0;
                        if (dtCondition.Columns.Contains("CompareType"))
                        {
                            compareType = ConvertService.ConvertToInt(drCondition["CompareType"]);
                        }

                        // CompareType 1 gives an exact match. Any other value, or no CompareType
                        // column, wraps the value as %value% for LIKE. Example: Data 138 on
                        // linkmantel finds every LinkmanTel containing 138.
                        string strData = ConvertService.ConvertToString(data);
                        string compareStr = "LIKE";
                        if (compareType == 1)
                        {
                            compareStr = "=";
                        }
                        else
                        {
                            strData = "%" + strData + "%";
                        }

                        switch (id)
                        {
                            // Restricts bills to customers listed for the user in RightCustEdit.
                            // This case always compares with = and uses the raw Data value,
                            // ignoring CompareType.
                            case "__userno":
                                {
                                    filterStringBuilder.AppendFormat("AND EXISTS(SELECT 1 FROM [{0}] rc WHERE a.Customer_ID = rc.Customer_ID AND rc.UserNo = @UserNo) ", "RightCustEdit");
                                    db.AddInParameter(headCommand, "UserNo", DbType.AnsiString, data.ToString());
                                }
                                break;
                            case "customer_id":
                                {
                                    filterStringBuilder.AppendFormat(" AND a.Customer_ID {0} @Customer_ID \n", compareStr);
                                    db.AddInParameter(headCommand, "Customer_ID", DbType.AnsiString,strData);
                                }
                                break;
                            case "checkorderid":
                                {
                                    filterStringBuilder.AppendFormat(" AND a.CheckOrderID {0} @CheckOrderID \n", compareStr);
                                    db.AddInParameter(headCommand, "CheckOrderID", DbType.AnsiString, strData);
                                }
                                break;
                            case "vip":
                                {
                                    filterStringBuilder.AppendFormat(" AND a.VIP_Card {0} @vip \n", compareStr);
                                    db.AddInParameter(headCommand, "vip", DbType.AnsiString, strData);
                                }
                                break;
                            case "linkmanname":
                                {
                                    filterStringBuilder.AppendFormat(" AND a.LinkmanName {0} @LinkmanName \n", compareStr);
                                    db.AddInParameter(headCommand, "LinkmanName", DbType.AnsiString, strData);
                                }
                                break;
                            case "linkmantel":
                                {
                                    filterStringBuilder.AppendFormat(" AND a.LinkmanTel {0} @LinkmanTel \n", compareStr);
                                    db.AddInParameter(headCommand, "LinkmanTel", DbType.AnsiString, strData);
                                }
                                break;
                            // Date bounds use only the date part of the value and include the
                            // bound itself on each side.
                            case "billdatebegin":
                                {
                                    filterStringBuilder.AppendLine(" AND a.CheckOrderDate >= @BillDateBegin");
                                    db.AddInParameter(headCommand, "BillDateBegin", DbType.Date, ConvertService.ConvertToDateTime(data).Date);
                                }
                                break;
                            case "billdateend":
                                {
                                    filterStringBuilder.AppendLine(" AND a.CheckOrderDate <= @BillDateEnd");
                                    db.AddInParameter(headCommand, "BillDateEnd", DbType.Date, ConvertService.ConvertToDateTime(data).Date);
                                }
                                break;
                            case "inputdatebegin":
                                {
                                    filterStringBuilder.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                                    db.AddInParameter(headCommand, "InputDateBegin", DbType.Date, ConvertService.ConvertToDateTime(data).Date);
                                }
                                break;
                            case "inputdateend":
                                {
                                    filterStringBuilder.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                                    db.AddInParameter(headCommand, "InputDateEnd", DbType.Date, ConvertService.ConvertToDateTime(data).Date);
                                }
                                break;
                            // Finished and ToOrder are not final when the head query runs, so
                            // their conditions are kept apart and applied in the final SELECT.
                            // Values other than 0 or 1 apply no filter.
                            case "finished":
                                {
                                    int strFinished = ConvertService.ConvertToInt(data);
                                    if (strFinished == 0)
                                    {
                                        filter2 = " AND Finished=0";
                                    }
                                    else if (1 == strFinished)
                                    {
                                        filter2 = " AND Finished=1";
                                    }
                                }
                                break;
                            case "toorder":
                                {
                                    int toOrder = ConvertService.ConvertToInt(data);
                                    if (toOrder == 0)
                                    {
                                        filter3 = " AND ToOrder=0";
                                    }
                                    else if (1 == toOrder)
                                    {
                                        filter3 = " AND ToOrder=1";
                                    }
                                }
                                break;
                            case "cancel":
                                {
                                    // The cancel value is converted to an integer and written into
                                    // the SQL text. ISNULL treats a NULL Cancel as 0.
                                    filterStringBuilder.AppendFormat(" AND ISNULL(a.Cancel,0)={0} ", ConvertService.ConvertToInt(data));
                                }
                                break;
                        }
                    }
                }

                // {1} receives the accumulated AND conditions. With no conditions, the WHERE is
                // just 1=1, and every bill that has goods lines is read.
                headCommand.CommandText = string.Format(strSqlHead, tempTable, filterStringBuilder);
                headCommand.Connection = connection;
                // CommandTimeout is in seconds, so 600000 lets each of these statements run for
                // days before timing out.
                headCommand.CommandTimeout = 600000;
                headCommand.ExecuteNonQuery();
                // 更新是否返单
                string strSqlUpdateFinished = string.Format(
                    @"UPDATE A SET A.Finished=1
                                                 FROM [{0}] A
                                                 WHERE EXISTS(SELECT 0 FROM vn_Check WHERE CheckOrderID=A.CheckOrderID)
                                ", tempTable);
                // Marks a bill Finished when vn_Check has a row for it, the same test
                // SelectForCheck uses to exclude bills.
                DbCommand updateCommand1 = db.GetSqlStringCommand(strSqlUpdateFinished);
                updateCommand1.Connection = connection;
                updateCommand1.CommandTimeout = 600000;
                updateCommand1.ExecuteNonQuery();
                // Sets PayAmount to the net amount paid and DiffAmount to the discounted amount
                // minus that. Example: a bill worth 300 with 80 paid gets DiffAmount 220. The
                // EXISTS limits the aggregation to bills already in the temporary table.
                string strSqlUpdatePay = string.Format(
                    @"UPDATE A SET A.PayAmount=B.PayAmount,A.DiffAmount=ISNULL(A.DiscountAmount,0) - B.PayAmount
                                                 FROM [{0}] A
                                                    INNER JOIN (SELECT CheckOrderID,SUM(ISNULL(PayMoney,0)-ISNULL(Balance,0)) PayAmount
                                                                FROM CheckOrderPay
                                                                WHERE EXISTS(SELECT 1 FROM [{0}] WHERE CheckOrderID=CheckOrderPay.CheckOrderID)
                                                                GROUP BY CheckOrderID) B ON  A.CheckOrderID=B.CheckOrderID
                                ", tempTable);
                DbCommand updateCommand = db.GetSqlStringCommand(strSqlUpdatePay);
                updateCommand.Connection = connection;
                updateCommand.CommandTimeout = 600000;
                updateCommand.ExecuteNonQuery();

                // The Finished and ToOrder filters are applied only now, on the values the two
                // updates have just set.
                string strSqlBack = string.Format("SELECT * FROM [{0}] WHERE 1=1 {1} {2}                                                 \r\n                                ", tempTable, filter2, filter3);
                DbCommand backCommand = db.GetSqlStringCommand(strSqlBack);
                backCommand.Connection = connection;
                backCommand.CommandTimeout = 600000;
                DataSet resultDS = db.ExecuteDataSet(backCommand);
                resultDS.Tables[0].TableName = "CheckOrder";
                return resultDS;
            }
        }
        /// <summary>
        /// Builds a per-goods, per-colour report for the bills listed in the condition table, plus
        /// the size labels needed to print it. The condition table is copied to a temporary table
        /// and joined on CheckOrderID, so it must have that column.
        /// </summary>
        public static DataSet GetDetail(DataSet dsCheckOrder)
        {
            //--------------- 根据尺码列最大数量，形成动态SQL ---------------//
            int sizeCount = new GenericBusiness().GetMaxSizeCount();
            // {0} receives the per-size sum list from GetSizeSinglSumField. {1} receives the
            // expression used both as the total quantity and as the multiplier for prices. Both
            // depend on the size count.
            string sqlSumSizeField = GenericBusiness.GetSizeSinglSumField(sizeCount, "c.", "");
            string sqlSumSizeFieldForReport = GenericBusiness.GetSizeAddField(sizeCount, "c.");
            DataTable dtCondition = dsCheckOrder.Tables[0];
            Database db = DatabaseService.NewDatabase();
            using (DbConnection connection = db.CreateConnection())
            {
                connection.Open();
                string tempTable = DatabaseService.NewTempTableName();
                string tempCondTable = DatabaseService.DataTableToSqlTmpTable(db, connection, dtCondition);
                DataSet resultDataSet;
                #region  查询符合的数据插入到临时表
                // Lines are grouped by linkman, bill date, goods, colour, length and prices, so
                // the same goods from two bills with one linkman and date merge into one row.
                // DpAmount is quantity times the retail price from vGoodsDpPrice for the bill's
                // customer. The LEFT JOINs keep lines that lack a goods, colour or price entry,
                // with NULLs in those columns.
                string commandTextGetData = string.Format(@"SELECT a.LinkmanName,a.LinkmanTel,a.CheckOrderDate,
                                            b.Goods_No,g.Goods_Name,c.ColorID,clr.Color,c.Long,{0},SUM({1}) Quantity,
                                            dp.DpPriceByRetail DpPrice,SUM({1}*dp.DpPriceByRetail) DpAmount,
                                            b.DiscountPrice,SUM({1}*b.DiscountPrice) DiscountAmount,g.Size_Class
                                       INTO [{2}]
                                       FROM CheckOrder a
                                            INNER JOIN [{3}] ttt ON a.CheckOrderID=ttt.CheckOrderID
                                            INNER JOIN CheckOrderGoods b ON a.CheckOrderID=b.CheckOrderID
                                            INNER JOIN CheckOrderDetail c ON b.CheckOrderGoodsID=c.CheckOrderGoodsID
                                            LEFT JOIN Goods g ON b.Goods_No=g.Goods_no
                                            LEFT JOIN vGoodsColor clr ON b.Goods_No=clr.Goods_No AND c.ColorID=clr.ColorID
                                            LEFT JOIN vGoodsDpPrice dp ON a.Customer_ID=dp.Customer_id AND b.Goods_No=dp.Goods_No
                                       GROUP BY a.LinkmanName,a.LinkmanTel,a.CheckOrderDate,
                                            b.Goods_No,g.Goods_Name,c.ColorID,clr.Color,c.Long,
                                            dp.DpPriceByRetail,
                                            b.DiscountPrice,g.Size_Class
                                       ORDER BY a.LinkmanName,a.LinkmanTel,a.CheckOrderDate,
                                            b.Goods_No
                        ", sqlSumSizeField, sqlSumSizeFieldForReport, tempTable, tempCondTable);
                DbCommand commandGetData = db.GetSqlStringCommand(commandTextGetData);
                commandGetData.Connection = connection;
                commandGetData.ExecuteNonQuery();
                #endregion
                #region 根据临时表，调出结果返回页面。
                resultDataSet = null;
                string commandTextResultData = string.Format(@"SELECT * FROM [{0}]", tempTable);
                DbCommand commandResultData = db.GetSqlStringCommand(commandTextResultData);
                commandResultData.Connection = connection;
                resultDataSet = db.ExecuteDataSet(commandResultData);
                resultDataSet.Tables[0].TableName = "Detail";
                #endregion

                #region 打印报表时 要查询
                // Lists the size labels of every size class present in the report, ordered by
                // DisplayIndex within each class, so a printout can title each S column.
                string commandTextSizeData = string.Format(
                    @"SELECT DISTINCT a.Size_Class,a.FieldName,a.Size,a.DisplayIndex
                                                 FROM DictSize a
                                                    INNER JOIN [{0}] ttt ON a.Size_Class=ttt.Size_Class
                                                 ORDER BY a.Size_Class,a.DisplayIndex                            
                                ", tempTable);
                DbCommand commandSizeData = db.GetSqlStringCommand(commandTextSizeData);
                commandSizeData.Connection = connection;
                DataTable sizeClassTb = db.ExecuteDataSet(commandSizeData).Tables[0];
                sizeClassTb.TableName = "SizeClass";
                // Copy is needed because a DataTable that already belongs to one DataSet cannot be
                // added to another.
                resultDataSet.Tables.Add(sizeClassTb.Copy());
             
                return resultDataSet;
                #endregion
            }
        }

        /// <summary>
        /// Marks a bill cancelled with today's date and the given user, and removes its label links
        /// and VIP value rows, all in one transaction. Unlike Delete, it leaves the goods, details
        /// and payments in place. Returns the rows-affected count reported for the batch. On any
        /// error the transaction is rolled back and the exception rethrown.
        /// </summary>
        public static int Cancel(string checkOrderID, string userNo)
        {
            // CancelDate receives today's date as yyyy-mm-dd text from style 120, converted to the
            // column's type on update.
            string strSql = @"UPDATE CheckOrder SET Cancel=1,CancelDate=CONVERT(CHAR(10),GETDATE(),120),CancelUser=@User
                           WHERE CheckOrderID=@CheckOrderID
                           DELETE FROM GoodsLabelBill WHERE AccBillType='销售订单' AND AccBillNo=@CheckOrderID
                           DELETE FROM VipAddValue WHERE CheckOrderID=@CheckOrderID
                        ";

            Database db = DatabaseService.NewDatabase();
            using (DbConnection connection = db.CreateConnection())
            {
                connection.Open();
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    DbCommand dbCommand = db.GetSqlStringCommand(strSql);
                    dbCommand.Connection = connection;
                    dbCommand.Transaction = transaction;
                    db.AddInParameter(dbCommand, "User", DbType.AnsiString, userNo);
                    db.AddInParameter(dbCommand, "CheckOrderID", DbType.AnsiString, checkOrderID);

                    int result = dbCommand.ExecuteNonQuery();
                    transaction.Commit();

                    return result;
                }
                catch (Exception e)
                {
                    transaction.Rollback();

                    throw e;
                }
            }
        }
    }
}
