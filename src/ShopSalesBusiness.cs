/*
 * Saves one retail sales document and returns its new CheckID. A plugin may take over the save,
 * and option "2" is handed to SaveShopSales_Proc. Otherwise the detail lines, payments, vouchers,
 * salesperson shares and promotions are copied into SQL Server global temp tables. Sizes are
 * checked, identical lines merged, and cashback and VIP points worked out before anything
 * permanent is written. One transaction on the DataAccess connection then takes a document number
 * and writes the header, goods, size detail, payments, points, stock, delivery orders and related
 * records. Queued task ids run only after commit, followed by SaveAfterTrans and point-exchange
 * calls; the finally block drops the temp tables and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Dorvitec.DB;
using Torvoza.Core;


namespace LorsaTix
{
    public partial class ShopSalesBusiness
    {
        /// <summary>
        /// 保存销售单
        /// </summary>
        /// <param name="shopSales">销售单</param>
        /// <param name="ex">策略方案号</param>
        /// <returns>返回单号</returns>
        public string SaveShopSales(LorsaTix.Base.ShopSales shopSales, string ex)
        {
            // Task ids returned by Torvoza.Central.Task.AddTask inside the transaction are
            // collected here. They are handed to CentralAPI.ExecuteTask only after the commit, so
            // a rolled-back save never runs them. Only ids greater than zero are added, and
            // iTaskID is reused for each AddTask call.
            Int32 iTaskID = 0;
            //定义任务ID列表，用来批量发送任务
            List<Int32> lstTaskID = new List<Int32>();
            // RetailOrderID goes through ConvertToString before anything reads it, because several
            // later branches test it with IsNullOrEmpty. The SaleFlow flag, the header's
            // RetailOrderID choice, automatic delivery orders and the write-off update all depend
            // on whether it is empty.
            shopSales.RetailOrderID = Torvoza.Core.ConvertService.ConvertToString(shopSales.RetailOrderID);

            // Set from the DecimalRound property of the type-21 promotion being examined. It is
            // read again just before the cashback VipAddValue insert, where giveBackMoney is
            // rounded half away from zero when this flag is true.
            bool isDecimalRound = false;        //前返现金额是否四舍五入

            //当前是否为订金单
            bool currentIsPayMode = shopSales.PaymentStatusID != 0;

            // Retail order of the sale being returned. It is filled from vn_Check when PaymentWay1
            // names exactly one document, otherwise from a return line in the merged temp table
            // that carries a RetailOrderID. It feeds the header's RetailOrderID for sales
            // containing returns, closing the original order, and the return-application step.
            string origRetailOrderID = string.Empty;

            // The plugin instance must exist before IsOverrideSave and the SaveBeforeTrans,
            // SaveBeforeCommit and SaveAfterTrans hooks further down are called.
            CreatePluginInstance();
            // When the plugin takes over, OverrideSave's result is returned directly, and the
            // deposit-mode ManualId clearing, the remark additions and everything after them are
            // skipped. This return happens before the try block, so no temp-table cleanup runs;
            // none is needed because nothing has been created yet.
            if (IsOverrideSave(shopSales, ex))
            {
                return OverrideSave(shopSales, ex);
            }

            //生成订金单时无须提供手工单号
            if (currentIsPayMode)
                shopSales.ManualId = "";


            // PaymentWay1 holds the number of the original sales document when this save is a
            // return against it. Its value is appended to Remark and looked up in vn_Check by
            // CheckID. The original RetailOrderID is taken only when exactly one row matches, so
            // zero or several matches leave origRetailOrderID empty for the fallback lookup after
            // the merge.
            if (!string.IsNullOrEmpty(shopSales.PaymentWay1))
            {
                shopSales.Remark = shopSales.Remark + " 对应销售单号为:" + shopSales.PaymentWay1;
                DataTable dtCheck = Torvoza.Fgs.DAL.Generic.GetDataTable("vn_Check", "CheckID", shopSales.PaymentWay1);
                if (dtCheck.Rows.Count == 1)
                {
                    origRetailOrderID = Torvoza.Core.ConvertService.ConvertToString(dtCheck.Rows[0]["RetailOrderID"]);
                }
            }

            // The newly opened card number is recorded in Remark; the same NewVip value later ties
            // the '新增' VipGradeChangeList row to this document and becomes the Remarks of the
            // card-fee Charges record.
            if (!string.IsNullOrEmpty(shopSales.NewVip))
            {
                shopSales.Remark = shopSales.Remark + " 新开卡:" + shopSales.NewVip;
            }

            // Option "2" delegates to SaveShopSales_Proc after the remark edits above have already
            // been applied to shopSales. Like the override path it returns before the try block,
            // before any temp table exists, so the finally cleanup is not involved.
            if (ex == "2") return SaveShopSales_Proc(shopSales, ex);

            // isAfterBalanced compares the sale date with the latest HCStock StockDate for this
            // customer, and the header stores the inverse as IsAfterBalance. Example: latest stock
            // date on day 10 and a sale on day 12 give true and IsAfterBalance 0; a sale on day 9
            // gives false and IsAfterBalance 1. This query runs on a separate Enterprise Library
            // Database object, not on the DataAccess connection used later.
            bool isAfterBalanced = true;
            string skm = "SELECT MAX(StockDate) FROM HCStock WHERE Customer_ID=@Customer_ID";
            Database database = Torvoza.Core.DatabaseService.NewDatabase();
            DbCommand cmdms = database.GetSqlStringCommand(skm);
            database.AddInParameter(cmdms, "Customer_ID", System.Data.DbType.AnsiString, shopSales.CustomerId);
            // Strict greater-than: a sale dated exactly at the latest StockDate counts as not
            // after it, so IsAfterBalance is written as 1 for it.
            DateTime dtms = Torvoza.Core.ConvertService.ConvertToDateTime(database.ExecuteScalar(cmdms));
            isAfterBalanced = shopSales.SalesDate > dtms;

            // generic and customer supply option values and schema lookups used throughout the
            // save; the options here are read once, before any temp table or transaction exists.
            GenericBusiness generic = new GenericBusiness();
            CustomerBusiness customer = new CustomerBusiness();
            //区域
            string zone = new GenericBusiness().GetOptions("Zone");
            //是否使用单据流水表
            bool useCheckLog = Common.ToBool(generic.GetOptions("UseCheckLog"));
            //进销存连续带数
            var iScanCount = generic.GetMaxSizeCount();
            // Decides the table family for the whole save: Check, CheckGoods, CheckDetail and
            // CheckScale with bill prefix K for a self-run customer, and CheckL, CheckLGoods,
            // CheckLDetail and CheckLScale with prefix L otherwise.
            bool isSelfCustomer = customer.IsSelfCustomer(shopSales.CustomerId);                //是否为自营

            // hasReturn is set later from an exact Status of '退货' in dtDetail, whereas isAllReturn
            // starts true and is cleared by the first detail whose Status does not contain '退'.
            // With no non-null details isAllReturn stays true, but the merged-detail count check
            // then throws before anything is saved.
            bool hasReturn = false;         //存在退货时为true
            bool isAllReturn = true;        //是否全部为退货

            // checkId stays empty until GetNewBillNo runs inside the transaction; every row
            // written afterwards is keyed by it.
            string checkId = string.Empty;                                                      //单据号
            // Each name is ## followed by a 32-digit GUID, which makes it a SQL Server global temp
            // table that does not clash between concurrent saves. Some names are replaced later by
            // the value DataTableToSqlTmpTable returns, and the finally block passes the names it
            // lists to p_DropTable.
            string tmpCheckGoodsTable = "##" + Guid.NewGuid().ToString("N");                    //临时货品明细表
            string tmpCheckGoodsTable2 = "##" + Guid.NewGuid().ToString("N");                   //临时销售货品明细表(按CheckGoodsId合并)
            string tmpCheckPayTable = "##" + Guid.NewGuid().ToString("N");                      //临时付款方式表
            string tmpCheckVipAmount = "##" + Guid.NewGuid().ToString("N");                     //临时其他方式金额
            string tmpTokenCoil = "##" + Guid.NewGuid().ToString("N");                          //销售代金卷
            string tmpReturnTokenCoil = "##" + Guid.NewGuid().ToString("N");                    //退货代金卷
            string tmpCheckScale = "##" + Guid.NewGuid().ToString("N");                         //临时营业员业绩占比
            string tmpCheckSPromoEx = "##" + Guid.NewGuid().ToString("N");                      //临时CheckSPromoEx
            string tmpDepositCardUse = "##" + Guid.NewGuid().ToString("N");                     //临时储值卡使用明细
            string tmpGoodsLabelBill = "##" + Guid.NewGuid().ToString("N");                     //临时货品条码关联单据
            string tmpCheckBankCardTran = "##" + Guid.NewGuid().ToString("N");                  //临时银行卡交易明细

            // Cashback from a matched type-21 promotion. If it is non-zero near the end of the
            // transaction, it becomes a posted VipAddValue record paid through rounPaymentID.
            decimal giveBackMoney = 0;          //返现金额

            //货品条码映射列
            var iCheckGoodsIDLengh = GenericBusiness.GetBillGoodsIDLength("CheckGoods", "CheckGoodsID");
            string colBarcodeID = string.Empty;
            if (iCheckGoodsIDLengh == 13)
                colBarcodeID = "REPLICATE('0',3-LEN(CheckGoodsID)) + CAST(CheckGoodsID AS VARCHAR(20))";      //条码映射列
            else
                colBarcodeID = "REPLICATE('0',5-LEN(CheckGoodsID)) + CAST(CheckGoodsID AS VARCHAR(20))";      //条码映射列

            // These flags decide whether the Integral and ShouQuanRen columns appear in the
            // CheckGoods insert. Both the column list and the select list get the same optional
            // suffix, so the positions stay aligned.
            bool isExistShouQuanRen = generic.IsExistColumn("CheckGoods", "ShouQuanRen");       //当前是否存在授权人ShouQuanRen
            bool isExistIntegral = generic.IsExistColumn("CheckGoods", "Integral");             //当前是否存在积分列

            // The CheckVipAmount table must exist for shared-VIP amounts to be staged and saved,
            // and the DiscountTicket table must exist for the ticket to be linked to the document.
            bool isExistCheckVipAmount = GenericBusiness.ExistsTable("CheckVipAmount");         //是否存在其他付款方式表
            bool isExistDiscountTicket = GenericBusiness.ExistsTable("DiscountTicket");         //是否存在抵扣劵
            bool isExistVipExpense = GenericBusiness.ExistsTable("VipExpense");                 //是否存在vip消费

            bool useVipGradeMoneyUpgrade = Common.ToBool(generic.GetOptions("UpgradeVipByMoney"));      //是否启用金卡升级
            int intervalDays = Common.ToInt(generic.GetOptions("ResetVipMoneyIntervalDays"));           //重新累积金额的时间
            // A ResetVipMoneyIntervalDays option of 0 or below falls back to 365 days.
            if (intervalDays <= 0) intervalDays = 365;

            string checkTableName = string.Empty;

            // checkTableName is embedded in SQL text throughout, sometimes with a Goods, Detail or
            // Scale suffix to name the child tables of the chosen family.
            checkTableName = isSelfCustomer ? "Check" : "CheckL";

            //判断是否是vip消费
            bool CustomerIsVip = !string.IsNullOrEmpty(shopSales.VipId);
            //查询vip级别
            string oldVipGrade = string.Empty;
            // The grade before this sale. It is the VipGrade filter for type-21 cashback rules and
            // is compared with the grade after p_VipUp to decide whether to log an automatic grade
            // change. The VIP id is embedded with single quotes doubled, and an unknown VIP leaves
            // the grade empty, which also skips type-21 matching.
            if (CustomerIsVip)
            {
                DataTable tempDataTable = Torvoza.Common.Bll.Commons.GetTableData("CustomerVip", "VipGrade", string.Format("AND Vip='{0}'", shopSales.VipId.Replace("'", "''"))).Tables[0];
                if (tempDataTable.Rows.Count >= 1)
                {
                    oldVipGrade = Common.ToString(tempDataTable.Rows[0][0]).Trim();
                }
            }

            //退货标识
            bool isRejectional = false;
            // Set while scanning details: SaleTypeID 1 marks hasPosSales and 2 marks hasPosGive.
            // Either one clears ManualId and PaymentWay and makes the document eligible for
            // automatic delivery orders and order-points staging.
            bool hasPosSales = false;       //有柜台销售
            bool hasPosGive = false;        //有柜台赠送
            // hasAdjust becomes true on the first Status containing '换货'. It forces an empty
            // RetailOrderID on the header and gates isRejectional.
            bool hasAdjust = false;         //具有销售类型是否为换货

            // Sum of DiscountAmount over all raw detail lines, filled only for VIP sales. On a
            // return it is the numerator when the original document's points are reversed in
            // proportion.
            decimal mustIntegralAmount = 0.0M;      //本单货品折后金额，用于按比例退回原单积分

            // One StringBuilder is reused for most SQL statements. Each use resets Length to 0 or
            // calls Clear before appending, so a statement never carries text from the previous
            // one.
            StringBuilder strSaleType = new StringBuilder();    //销售类型

            //生成临时表
            StringBuilder sb_Sizes = new StringBuilder();
            StringBuilder sb_Sizesum = new StringBuilder();
            // Builds the size column lists once. Example with iScanCount 3: sb_Sizes becomes
            // S1,S2,S3 and sb_Sizesum becomes SUM(S1) S1,SUM(S2) S2,SUM(S3) S3. They feed the
            // CheckDetail insert, so the names must match the S1..Sn columns added to dtDetail.
            for (int i = 1; i <= iScanCount; i++)
            {
                sb_Sizes.AppendFormat(",S{0}", i);
                sb_Sizesum.AppendFormat(",SUM(S{0}) S{0}", i);
            }
            // The leading comma is removed only when at least one size column was appended; with a
            // count of zero both lists stay empty.
            if (iScanCount >= 1)
            {
                sb_Sizes = sb_Sizes.Remove(0, 1);
                sb_Sizesum = sb_Sizesum.Remove(0, 1);
            }

            // One DataAccess instance carries every later statement: the temp tables, the
            // transaction and the final drops all go through its connection.
            DataAccess dataAccess = new DataAccess();

            //保存之前
            SaveBeforeTrans(dataAccess, shopSales, ex);

            #region 准备货品明细表

            //准备数据结构
            DataTable dtDetail = new DataTable("Detail");
            // These columns become the columns of the raw temp table, and later SQL refers to them
            // by name (Status, Quantity, DiscountAmount, Warehouse_No, RetailOrderID and others).
            // Renaming one means changing the SQL that uses it.
            dtDetail.Columns.AddRange(new DataColumn[] { 
                            new DataColumn("CheckGoodsID",typeof(int)),
                            new DataColumn("Barcode" ),
                            new DataColumn("Goods_No"), new DataColumn("ColorID"), 
                            new DataColumn("Long"), new DataColumn("Size"), 
                            new DataColumn("SizeField"), new DataColumn("Status"), 
                            new DataColumn("BusiManID"),new DataColumn("ShouQuanRen"), 
                            new DataColumn("Quantity",typeof(int)), 
                            new DataColumn("RetailPrice",typeof(decimal)), new DataColumn("BalancePrice",typeof(decimal)), 
                            new DataColumn("DiscountPrice",typeof(decimal)), new DataColumn("Discount",typeof(decimal)), 
                            new DataColumn("Integral",typeof(decimal)),new DataColumn("DiscountAmount",typeof(decimal)), 
                            new DataColumn("Explain"), 
                            new DataColumn("PurchasePrice",typeof(decimal)),
                            new DataColumn("SaleTypeID",typeof(int)), new DataColumn("IsAdjustStock", typeof(int)), 
                            new DataColumn("Warehouse_No"),
                            new DataColumn("Pre_DiscountPrice", typeof(decimal)),
                            new DataColumn("SPromoInfo"),
                            new DataColumn("RetailOrderID")
                       });
            // One int column per size slot, S1..Sn, left null here. The UPDATE loop after the size
            // check writes each line's Quantity into the single column its size maps to.
            for (int i = 1; i <= iScanCount; i++)
                dtDetail.Columns.Add(string.Format("S{0}", i), typeof(int));

            // Each non-null detail becomes one raw row. Identical rows stay separate here and are
            // merged later in SQL.
            foreach (var detail in shopSales.Detail)
            {
                // Null entries in Detail are skipped and contribute nothing to the flags below.
                if (detail == null ) continue;
                DataRow newRow = dtDetail.NewRow();
                newRow["Barcode"] = Torvoza.Core.ConvertService.ConvertToString(detail.Barcode);
                newRow["Goods_No"] = detail.GoodsId;
                newRow["ColorID"] = detail.ColorId;
                newRow["Long"] = detail.GoodsLong;
                newRow["Size"] = detail.GoodsSize;
                newRow["SizeField"] = detail.SizeField;
                newRow["Status"] = detail.Status;
                newRow["BusiManID"] = detail.SalesMan;
                newRow["ShouQuanRen"] = detail.ShouQuanRen;
                newRow["Quantity"] = detail.Number;
                newRow["RetailPrice"] = detail.RetailPrice;
                newRow["BalancePrice"] = detail.BalancePrice;
                newRow["DiscountPrice"] = detail.FactPrice;
                newRow["Discount"] = detail.Discount;
                newRow["Integral"] = detail.Integral;
                // Line total after discount; for example 2 pieces at 59.50 give 119.00. It is
                // summed for mustIntegralAmount, for delivery-order totals and for order goods
                // TotalFee.
                newRow["DiscountAmount"] = detail.FactPrice * detail.Number;
                newRow["Explain"] = detail.Explain;
                newRow["PurchasePrice"] = detail.PurchasePrice;
                newRow["SaleTypeID"] = detail.SaleTypeID;
                // Default of 1, overwritten from DictSaleType by SaleTypeID once the rows are in
                // the temp table. Lines whose SaleTypeID has no DictSaleType row keep 1.
                newRow["IsAdjustStock"] = 1;
                newRow["Warehouse_No"] = Torvoza.Core.ConvertService.ConvertToString(detail.Warehouse_No);
                newRow["Pre_DiscountPrice"] = detail.Pre_DiscountPrice;
                newRow["SPromoInfo"] = detail.SPromoInfo;
                newRow["RetailOrderID"] = detail.RetailOrderID; 

                //当前是否只有销售
                if (!hasAdjust) hasAdjust = detail.Status.Contains("换货");
                //是否存在退货
                if (!isRejectional) isRejectional = detail.Status.Contains("退货") & hasAdjust;
                //是否全部为退货
                if (isAllReturn) isAllReturn = detail.Status.Contains("退");

                //是否为导购销售单据
                if (!hasPosSales)
                {
                    // The flags above are evaluated in line order. isRejectional uses a
                    // non-short-circuit & with the current hasAdjust, so a return line sets it
                    // only when an exchange line came at or before it: [return, exchange] leaves
                    // it false, while [exchange, return] sets it. Once a status without '退' is
                    // seen, isAllReturn stays false. SaleTypeID 1 below clears the manual number
                    // and payment way.
                    if (detail.SaleTypeID == 1)
                    {
                        hasPosSales = true;
                        shopSales.ManualId = "";
                        shopSales.PaymentWay = "";
                    }
                }
                //是否为导购赠送单据
                if (!hasPosGive)
                {
                    // Gift lines clear ManualId and PaymentWay just as sale type 1 does, so a
                    // document mixing both types ends with both cleared.
                    if (detail.SaleTypeID == 2)
                    {
                        hasPosGive = true;
                        shopSales.ManualId = "";
                        shopSales.PaymentWay = "";
                    }
                }

                dtDetail.Rows.Add(newRow);
            }

            // Rows are marked Unchanged before DataTableToSqlTmpTable copies the table to SQL
            // Server.
            dtDetail.AcceptChanges();

            // SaleFlow is 1 only when the sale has no incoming RetailOrderID and at least one
            // SaleTypeID 1 or 2 line; the value is written to the header.
            int isHasRetailOrderFlag = 0;
            if (string.IsNullOrEmpty(shopSales.RetailOrderID) && (hasPosSales || hasPosGive)) isHasRetailOrderFlag = 1;

            // The duplicate manual-number check runs here, outside the transaction, so the save
            // fails early. It runs again inside the transaction before the header insert. Because
            // type 1 and 2 sales had ManualId cleared above, neither check runs for them.
            if (!string.IsNullOrEmpty(shopSales.ManualId))
            {
                strSaleType.Length = 0;
                strSaleType.AppendFormat("SELECT COUNT(0) FROM [{0}] WHERE Manual_ID=@Manual_ID", checkTableName);
                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = strSaleType.ToString();
                cs.Parameters = new IDataParameter[1];
                cs.Parameters[0] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.Var);
                cs.Parameters[0].Value = shopSales.ManualId;
                if (Common.ToInt(dataAccess.ExecuteScalar(cs)) >= 1) throw new Exception("此手工单号已经在后台数据库中存在。");
            }

            #endregion

            // isInTrans is true only between BeginTransaction and Commit, and the catch block
            // rolls back only then. Statements before BeginTransaction pass dbTransaction while it
            // is still null.
            bool isInTrans = false;
            IDbTransaction dbTransaction = null;

            try
            {
                // Set for the duration of the try and reset in finally after Close. Temp-table
                // creation, reads, the transaction and the drops all use dataAccess.Connection.
                dataAccess.ManualConnection = true;

                // An exact match on '退货', unlike the Contains tests in the detail loop.
                hasReturn = dtDetail.Select("Status='退货'").Length >= 1;
                // For a VIP, IntegralAmount becomes the sum of line Integral, except on a return
                // against an original document (PaymentWay1 set), where it is 0. Example: lines
                // with Integral 30 and 20 give 50. For a non-VIP sale the incoming value is left
                // as it is.
                if (CustomerIsVip)
                {
                    // Uses hasReturn, the exact '退货' test, so exchange lines alone do not zero
                    // IntegralAmount.
                    if (hasReturn && !string.IsNullOrEmpty(shopSales.PaymentWay1)) shopSales.IntegralAmount = 0;
                    else shopSales.IntegralAmount = Common.ToDecimal(dtDetail.Compute("SUM(Integral)", ""));
                    mustIntegralAmount = Common.ToDecimal(dtDetail.Compute("SUM(DiscountAmount)", ""));
                }

                // The returned name replaces the GUID name, and every later statement uses the
                // returned one.
                tmpCheckGoodsTable = dataAccess.DataTableToSqlTmpTable(tmpCheckGoodsTable, dtDetail);

                //检查货品尺码
                strSaleType.Length = 0;
                // Counts raw lines whose Size has no DictSize row for their goods' Size_Class.
                // Lines whose Goods_No is missing from Goods are counted too, because the EXISTS
                // then finds nothing. One such line fails the whole save before any transaction,
                // and the finally block still drops the raw table.
                strSaleType.AppendFormat("SELECT COUNT(0) FROM [{0}] A \n", tmpCheckGoodsTable);
                strSaleType.AppendLine("     WHERE NOT EXISTS(SELECT * FROM Goods g");
                strSaleType.AppendLine("     INNER JOIN DictSize s ON g.Size_Class=s.Size_Class AND a.Size=s.Size");
                strSaleType.AppendLine("     WHERE g.Goods_No=a.Goods_No)");
                if (Common.ToInt(dataAccess.ExecuteScalar(strSaleType.ToString())) >= 1) throw new Exception("货品尺码不匹配。");

                //按尺码写入数量
                strSaleType.Length = 0;
                // The text keeps a literal {0} in the SET and WHERE clauses, while AppendFormat
                // fills in the table name at once; string.Format then substitutes the slot number
                // on each pass. Example with i = 2: S2 = Quantity for lines whose size has
                // FieldName 'S2'. Each line therefore gets its quantity in exactly one S column.
                strSaleType.AppendLine("UPDATE A SET A.S{0}=A.Quantity");
                strSaleType.AppendFormat("FROM [{0}] A", tmpCheckGoodsTable);
                strSaleType.AppendLine();
                strSaleType.AppendLine("INNER JOIN Goods G ON A.Goods_No=G.Goods_No");
                strSaleType.AppendLine("INNER JOIN DictSize S ON G.Size_Class=S.Size_Class AND A.Size=S.Size");
                strSaleType.AppendLine("WHERE S.FieldName='S{0}'");
                for (int i = 1; i <= iScanCount; i++)
                    dataAccess.ExecuteNonQuery(string.Format(strSaleType.ToString(), i));

                strSaleType.Length = 0;
                // BusiManID, ShouQuanRen and Explain are turned from NULL into '' because the
                // merge below groups on them and the back-mapping joins on them with '='. A NULL
                // never equals NULL in that join, so the line would not receive its merged
                // CheckGoodsID.
                strSaleType.AppendFormat("UPDATE [{0}] SET BusiManID=ISNULL(BusiManID,''),ShouQuanRen=ISNULL(ShouQuanRen,''),Explain=ISNULL(Explain,'')", tmpCheckGoodsTable);
                dataAccess.ExecuteNonQuery(strSaleType.ToString());

                //是否调整库存
                strSaleType.Length = 0;
                // Per-line stock flag from the sale type. It is a grouping column of the merge and
                // is present in both temp tables passed to WriteStock.
                strSaleType.AppendFormat(@"UPDATE A SET IsAdjustStock=B.IsAdjustStock
                                          FROM [{0}] A
                                            INNER JOIN DictSaleType B ON A.SaleTypeID=B.ID", tmpCheckGoodsTable);
                dataAccess.ExecuteNonQuery(strSaleType.ToString());

                //按货品合并明细
                strSaleType.Length = 0;
                strSaleType.AppendLine("SELECT IDENTITY(INT,1,1) CheckGoodsID2, Goods_No, RetailPrice, BalancePrice, DiscountPrice, Discount, Status, PurchasePrice,Pre_DiscountPrice,SPromoInfo,SaleTypeID,IsAdjustStock,Warehouse_No,");
                strSaleType.AppendLine("     BusiManID, ShouQuanRen, Explain, SUM(Quantity) Quantity, SUM(Integral) Integral,CAST(0 AS INT) CheckGoodsID, RetailOrderID");
                strSaleType.AppendFormat("   INTO [{0}] FROM [{1}]", tmpCheckGoodsTable2, tmpCheckGoodsTable);
                strSaleType.AppendLine();
                strSaleType.AppendLine("GROUP BY Goods_No, RetailPrice, BalancePrice, DiscountPrice, Discount, Status,PurchasePrice,Pre_DiscountPrice,SPromoInfo,SaleTypeID,IsAdjustStock,Warehouse_No,");
                strSaleType.AppendLine("     BusiManID, ShouQuanRen, Explain, RetailOrderID");
                dataAccess.ExecuteNonQuery(strSaleType.ToString());

                strSaleType.Length = 0;
                // Copies the identity into CheckGoodsID and drops CheckGoodsID2 in one batch. This
                // leaves CheckGoodsID as a plain int column, which colBarcodeID and later SQL
                // read.
                strSaleType.AppendFormat("UPDATE [{0}] SET CheckGoodsID=CheckGoodsID2 \n", tmpCheckGoodsTable2);
                strSaleType.AppendFormat("ALTER TABLE [{0}] DROP COLUMN CheckGoodsID2", tmpCheckGoodsTable2);
                dataAccess.ExecuteNonQuery(strSaleType.ToString());

                strSaleType.Length = 0;
                // Writes the merged line number back onto every raw line with the same grouping
                // values. The CheckDetail insert groups raw rows by this number and the
                // label-matching SQL reads raw rows, so the join columns here must stay identical
                // to the GROUP BY list above.
                strSaleType.AppendLine("UPDATE A SET A.CheckGoodsID=B.CheckGoodsID");
                strSaleType.AppendFormat("FROM [{0}] A INNER JOIN [{1}] B", tmpCheckGoodsTable, tmpCheckGoodsTable2);
                strSaleType.AppendLine();
                strSaleType.AppendLine("ON A.Goods_No=B.Goods_No AND A.RetailPrice=B.RetailPrice AND A.BalancePrice=B.BalancePrice");
                strSaleType.AppendLine("AND A.DiscountPrice=B.DiscountPrice AND A.Discount=B.Discount AND A.Status=B.Status AND A.PurchasePrice=B.PurchasePrice AND A.Pre_DiscountPrice=B.Pre_DiscountPrice AND A.SPromoInfo=B.SPromoInfo");
                strSaleType.AppendLine("AND A.BusiManID=B.BusiManID AND A.ShouQuanRen=B.ShouQuanRen AND A.Explain = B.Explain AND A.SaleTypeID=B.SaleTypeID AND A.IsAdjustStock=B.IsAdjustStock AND A.Warehouse_No=B.Warehouse_No");
                strSaleType.AppendLine("AND A.RetailOrderID=B.RetailOrderID");
                dataAccess.ExecuteNonQuery(strSaleType.ToString());

                // An empty merged table, meaning no usable detail, fails the save. This still runs
                // outside any transaction, with dbTransaction null.
                string sqlGoodsCount = string.Format("SELECT COUNT(1) FROM [{0}]", tmpCheckGoodsTable2);
                if (Common.ToInt(dataAccess.NewCommand(sqlGoodsCount, dataAccess.Connection, dbTransaction).ExecuteScalar()) <= 0) throw new Exception("销售货品明细数据为空。");

                //退货时取原订单号
                if (!string.IsNullOrWhiteSpace(shopSales.PaymentWay1))
                {
                    // Fallback when vn_Check did not supply the original order: the RetailOrderID
                    // of a return line in the merged table. ExecuteScalar returns the first
                    // matching row, and no match leaves it empty.
                    if (string.IsNullOrWhiteSpace(origRetailOrderID))
                    {
                        strSaleType.Length = 0;
                        strSaleType.AppendLine("SELECT ISNULL(RetailOrderID,'')");
                        strSaleType.AppendLine("FROM [" + tmpCheckGoodsTable2 + "]");
                        strSaleType.AppendLine("WHERE Status = '退货' AND ISNULL(RetailOrderID,'')<>''");
                        origRetailOrderID = Torvoza.Core.ConvertService.ConvertToString(dataAccess.ExecuteScalar(strSaleType.ToString()));
                    }
                }

                #region 准备付款方式表

                decimal payAmount = 0.0M;       //非代用券的实付金额
                // Payments are staged only when SalesPay has entries; otherwise no payment temp
                // table is created.
                if (shopSales.SalesPay != null && shopSales.SalesPay.Length >= 1)
                {
                    // PaymentID of the voucher payment, found under its two name spellings.
                    // Payments with this id are left out of payAmount, the amount later passed to
                    // p_VipUp.
                    string tokenPaymentID = Common.ToString(dataAccess.ExecuteScalar("SELECT PaymentID FROM RetailPayment WHERE PaymentName IN('代用卷','代用券')")).Trim();
                    // SELECT TOP 0 ... INTO copies the CheckPay column types into an empty temp
                    // table; Amount is an extra column cloned from PayMoney.
                    string strPay = string.Format("SELECT TOP 0 PaymentId,PayMoney,Balance,PayMoney Amount INTO [{0}] FROM CheckPay", tmpCheckPayTable);
                    dataAccess.ExecuteNonQuery(strPay);
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("INSERT [{0}] (PaymentId,PayMoney,Balance,Amount)", tmpCheckPayTable);
                    strSaleType.AppendLine("VALUES(@PaymentId,@PayMoney,@Balance,@Amount)");
                    strPay = strSaleType.ToString();
                    // One parameterised INSERT is run per payment; the statement text is built
                    // once before the loop and reused.
                    foreach (var pay in shopSales.SalesPay)
                    {
                        DataAccess.CommandStruct csPay = new DataAccess.CommandStruct();
                        csPay.CommandType = CommandType.Text;
                        csPay.CommandText = strPay;
                        csPay.Parameters = new IDataParameter[4];
                        csPay.Parameters[0] = dataAccess.AddParameter("@PaymentId", DataAccess.DataType.Var);
                        csPay.Parameters[0].Value = pay.PaymentId;
                        csPay.Parameters[1] = dataAccess.AddParameter("@PayMoney", DataAccess.DataType.Currency);
                        csPay.Parameters[1].Value = pay.PayMoney;
                        csPay.Parameters[2] = dataAccess.AddParameter("@Balance", DataAccess.DataType.Currency);
                        csPay.Parameters[2].Value = pay.Balance;
                        csPay.Parameters[3] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                        // Amount is the net paid, PayMoney minus Balance: PayMoney 100 with
                        // Balance 20 gives 80. Type-21 cashback rules match on this net Amount.
                        csPay.Parameters[3].Value = pay.PayMoney - pay.Balance;
                        dataAccess.ExecuteNonQuery(csPay);
                        // The comparison trims and lower-cases the paid id and lower-cases the
                        // voucher id, so case differences do not matter. Example: a 300 cash line
                        // and a 50 voucher line give payAmount 300.
                        if (pay.PaymentId.Trim().ToLower() != tokenPaymentID.ToLower()) payAmount += pay.PayMoney - pay.Balance;
                    }
                }

                #endregion
                #region 其他信息

                // Shared-VIP amounts are staged only when the CheckVipAmount table exists and the
                // sale has entries; the same two tests gate the final insert inside the
                // transaction.
                if (isExistCheckVipAmount)
                {
                    if (shopSales.CheckVipAmount != null && shopSales.CheckVipAmount.Length >= 1)
                    {
                        string strVipAmount = string.Format("SELECT TOP 0 Vip,Amount INTO [{0}] FROM CheckVipAmount", tmpCheckVipAmount);
                        dataAccess.ExecuteNonQuery(strVipAmount);
                        strSaleType.Length = 0;
                        strSaleType.AppendFormat("INSERT [{0}] (Vip,Amount)", tmpCheckVipAmount);
                        strSaleType.AppendLine("VALUES(@Vip,@Amount)");
                        strVipAmount = strSaleType.ToString();
                        foreach (var pay in shopSales.CheckVipAmount)
                        {
                            DataAccess.CommandStruct csVipAmount = new DataAccess.CommandStruct();
                            csVipAmount.CommandType = CommandType.Text;
                            csVipAmount.CommandText = strVipAmount;
                            csVipAmount.Parameters = new IDataParameter[2];
                            csVipAmount.Parameters[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                            csVipAmount.Parameters[0].Value = pay.Vip;
                            csVipAmount.Parameters[1] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                            csVipAmount.Parameters[1].Value = pay.Amount;
                            dataAccess.ExecuteNonQuery(csVipAmount);
                        }
                    }
                }

                // Vouchers used for payment. After the header is saved, their TokenCoil.CheckID is
                // set to the new document.
                if (shopSales.TokenCoil != null && shopSales.TokenCoil.Length >= 1)
                {
                    string strToken = string.Format("SELECT TOP 0 TokenCoilID INTO [{0}] FROM TokenCoil", tmpTokenCoil);
                    dataAccess.ExecuteNonQuery(strToken);
                    strToken = string.Format("INSERT INTO [{0}] (TokenCoilID) VALUES(@TokenCoilID)", tmpTokenCoil);
                    foreach (var pay in shopSales.TokenCoil)
                    {
                        DataAccess.CommandStruct csToken = new DataAccess.CommandStruct();
                        csToken.CommandType = CommandType.Text;
                        csToken.CommandText = strToken;
                        csToken.Parameters = new IDataParameter[1];
                        csToken.Parameters[0] = dataAccess.AddParameter("@TokenCoilID", DataAccess.DataType.Var);
                        csToken.Parameters[0].Value = pay.TokenCoilId;
                        dataAccess.ExecuteNonQuery(csToken);
                    }
                }
                // Return vouchers are staged in their own temp table, which takes its TokenCoilID
                // column type from TokenCoil.
                if (shopSales.ReturnTokenCoil != null && shopSales.ReturnTokenCoil.Length >= 1)
                {
                    string strReturnToken = string.Format("SELECT TOP 0 TokenCoilID INTO [{0}] FROM TokenCoil", tmpReturnTokenCoil);
                    dataAccess.ExecuteNonQuery(strReturnToken);
                    strReturnToken = string.Format("INSERT INTO [{0}] (TokenCoilID) VALUES(@TokenCoilID)", tmpReturnTokenCoil);
                    foreach (string pay in shopSales.ReturnTokenCoil)
                    {
                        DataAccess.CommandStruct csReturnToken = new DataAccess.CommandStruct();
                        csReturnToken.CommandType = CommandType.Text;
                        csReturnToken.CommandText = strReturnToken;
                        csReturnToken.Parameters = new IDataParameter[1];
                        csReturnToken.Parameters[0] = dataAccess.AddParameter("@TokenCoilID", DataAccess.DataType.Var);
                        csReturnToken.Parameters[0].Value = pay;
                        dataAccess.ExecuteNonQuery(csReturnToken);
                    }
                }

                // Salesperson shares are read from the CheckScale DataTable rows; the final insert
                // goes to CheckScale or CheckLScale depending on isSelfCustomer.
                if (shopSales.CheckScale != null && shopSales.CheckScale.Rows.Count >= 1)
                {
                    string strScale = string.Format("SELECT TOP 0 Employee,Scale INTO [{0}] FROM CheckScale", tmpCheckScale);
                    dataAccess.ExecuteNonQuery(strScale);
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("INSERT [{0}] (Employee,Scale)", tmpCheckScale);
                    strSaleType.AppendLine("VALUES(@Employee,@Scale)");
                    strScale = strSaleType.ToString();
                    foreach (DataRow employee in shopSales.CheckScale.Rows)
                    {
                        DataAccess.CommandStruct csScale = new DataAccess.CommandStruct();
                        csScale.CommandType = CommandType.Text;
                        csScale.CommandText = strScale;
                        csScale.Parameters = new IDataParameter[2];
                        csScale.Parameters[0] = dataAccess.AddParameter("@Employee", DataAccess.DataType.Var);
                        csScale.Parameters[0].Value = employee["Employee"];
                        csScale.Parameters[1] = dataAccess.AddParameter("@Scale", DataAccess.DataType.Currency);
                        csScale.Parameters[1].Value = employee["Scale"];
                        dataAccess.ExecuteNonQuery(csScale);
                    }
                }
                #endregion

                #region 计算出促销金额
                // Payment used for the cashback VipAddValue record. It is set only inside the
                // type-21 branch, when the VIP had a grade.
                string rounPaymentID = string.Empty;
                // Promotions applied to the sale are staged first, because both the type-21
                // cashback query and the type-23 lookup join on this temp table.
                if (shopSales.CheckSPromoEx != null && shopSales.CheckSPromoEx.Rows.Count >= 1)
                {
                    string strckspe = string.Format("SELECT TOP 0 SPromoID INTO [{0}] FROM CheckSPromoEx", tmpCheckSPromoEx);
                    dataAccess.ExecuteNonQuery(strckspe);
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("INSERT [{0}] (SPromoID) VALUES(@SPromoID)", tmpCheckSPromoEx);
                    strckspe = strSaleType.ToString();
                    foreach (DataRow drckspe in shopSales.CheckSPromoEx.Rows)
                    {
                        DataAccess.CommandStruct csckspe = new DataAccess.CommandStruct();
                        csckspe.CommandText = strckspe;
                        csckspe.CommandType = CommandType.Text;
                        csckspe.Parameters = new IDataParameter[1];
                        csckspe.Parameters[0] = dataAccess.AddParameter("@SPromoID", DataAccess.DataType.Var);
                        csckspe.Parameters[0].Value = drckspe["SPromoID"];
                        dataAccess.ExecuteNonQuery(csckspe);
                    }

                    Torvoza.Common.Dal.Log.Instance.SaveLog("原等级", "原等级:" + oldVipGrade);
                    //匹配21种促销资料
                    if (!string.IsNullOrEmpty(oldVipGrade))
                    {
                        // Only type-21 promotions among the staged ones are examined, and only
                        // when oldVipGrade is known.
                        string sb = string.Format(@"SELECT a.SPromoID FROM SPromoEx a
                                            WHERE EXISTS(SELECT 1 FROM [{0}] WHERE SPromoID=a.SPromoID)
                                                  AND a.SPromoTypeID=21
                                     ", tmpCheckSPromoEx);
                        DataTable dtSPromo = dataAccess.ExecuteQueryDataTable(sb);
                        // Promotions are examined in the order the query returns them.
                        foreach (DataRow drSPromo in dtSPromo.Rows)
                        {
                            string sPromoId = Torvoza.Core.ConvertService.ConvertToString(drSPromo["SPromoID"]);

                            // isDecimalRound follows the promotion being examined. Because the
                            // loop stops at the first promotion with matching rules, it ends up
                            // describing that promotion, or the last one examined if none matched.
                            isDecimalRound = Torvoza.Core.ConvertService.ConvertToString(LorsaTix.SPromoEx.SPromoEx.GetPropValue(sPromoId, "DecimalRound")).Trim() == "1";

                            // A BackMode above 0 selects the tiered rules by payment amount; any
                            // other value selects the per-payment ratio rules.
                            int backMode = Torvoza.Core.ConvertService.ConvertToInt(LorsaTix.SPromoEx.SPromoEx.GetPropValue(sPromoId, "BackMode"));

                            Torvoza.Common.Dal.Log.Instance.SaveLog("匹配21种促销", string.Format("促销单号:{0} 返现模式:{1}", sPromoId, backMode));

                            if (backMode > 0)   //按会员消费金额返现
                            {
                                // Tiered rules: each staged payment is joined to the rule rows for
                                // this promotion and grade where MinMoney <= |Amount| < MaxMoney,
                                // highest MinMoney first. ABS lets refund payments with a negative
                                // Amount match the same tiers.
                                sb = string.Format(@"SELECT a.PaymentID,a.BackMoney,ISNULL(b.Amount,0) AS Amount, ISNULL(a.BackMoneyScale,0) AS BackMoneyScale
                                                     FROM SPromoExSpType21 a
                                                        INNER JOIN [{0}] b ON a.PaymentID=b.PaymentID
                                                     WHERE a.SPromoID=@SPromoID AND a.VipGrade=@VipGrade
                                                           AND ABS(b.Amount) >= a.MinMoney AND ABS(b.Amount) < a.MaxMoney
                                                     ORDER BY a.MinMoney DESC
                                        ", tmpCheckPayTable);
                                DataAccess.CommandStruct csSPromoExSpType21 = new DataAccess.CommandStruct();
                                csSPromoExSpType21.CommandText = sb;
                                csSPromoExSpType21.CommandType = CommandType.Text;
                                csSPromoExSpType21.Parameters = new IDataParameter[2];
                                csSPromoExSpType21.Parameters[0] = dataAccess.AddParameter("@SPromoID", DataAccess.DataType.Var);
                                csSPromoExSpType21.Parameters[0].Value = sPromoId;
                                csSPromoExSpType21.Parameters[1] = dataAccess.AddParameter("@VipGrade", DataAccess.DataType.Var);
                                csSPromoExSpType21.Parameters[1].Value = oldVipGrade;
                                DataTable dtSPromoExSpType21 = dataAccess.ExecuteQueryDataTable(csSPromoExSpType21);

                                List<string> lstPaymentID = new List<string>();
                                if (dtSPromoExSpType21.Rows.Count >= 1)
                                {
                                    foreach (DataRow drSPromoExSpType21 in dtSPromoExSpType21.Rows)
                                    {
                                        string paymentID = Torvoza.Core.ConvertService.ConvertToString(drSPromoExSpType21["PaymentID"]);
                                        //判断支付方式是否被匹配过
                                        if (lstPaymentID.Contains(paymentID)) continue;
                                        // Mode 1 adds the fixed BackMoney with the sign of the
                                        // payment: a payment of -300 in a tier with BackMoney 20
                                        // adds -20, and a payment of 300 adds 20. Other positive
                                        // modes add Amount times BackMoneyScale, for example 300 ×
                                        // 0.05 = 15. Every returned row is added.
                                        if (backMode == 1)  //固定金额
                                        {
                                            // The sign test uses the net Amount, so an Amount of
                                            // exactly 0 adds a positive BackMoney.
                                            if (Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["Amount"]) < 0)
                                                giveBackMoney += -Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["BackMoney"]);
                                            else
                                                giveBackMoney += Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["BackMoney"]);
                                        }
                                        else    //比例
                                        {
                                            giveBackMoney += Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["Amount"]) * Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["BackMoneyScale"]);
                                        }
                                    }
                                    // The break leaves the promotion loop as soon as one promotion
                                    // yields rows, so at most one type-21 promotion contributes,
                                    // and the rounding block below is not reached for it. That
                                    // promotion's rounding is applied later through
                                    // isDecimalRound.
                                    break;
                                }
                            }
                            else    //按支付方式返现
                            {
                                // Per-payment ratio: every rule row for this promotion and grade
                                // whose PaymentID was used adds BackMoneyScale × Amount, with no
                                // amount range; for example 0.02 × 500 = 10.
                                sb = string.Format(@"SELECT a.PaymentID,a.BackMoneyScale,b.Amount
                                                     FROM SPromoExSpType21 a
                                                        INNER JOIN [{0}] b ON a.PaymentID=b.PaymentID
                                                     WHERE a.SPromoID=@SPromoID AND a.VipGrade=@VipGrade
                                        ", tmpCheckPayTable);
                                DataAccess.CommandStruct csSPromoExSpType21 = new DataAccess.CommandStruct();
                                csSPromoExSpType21.CommandText = sb;
                                csSPromoExSpType21.CommandType = CommandType.Text;
                                csSPromoExSpType21.Parameters = new IDataParameter[2];
                                csSPromoExSpType21.Parameters[0] = dataAccess.AddParameter("@SPromoID", DataAccess.DataType.Var);
                                csSPromoExSpType21.Parameters[0].Value = sPromoId;
                                csSPromoExSpType21.Parameters[1] = dataAccess.AddParameter("@VipGrade", DataAccess.DataType.Var);
                                csSPromoExSpType21.Parameters[1].Value = oldVipGrade;
                                DataTable dtSPromoExSpType21 = dataAccess.ExecuteQueryDataTable(csSPromoExSpType21);
                                if (dtSPromoExSpType21.Rows.Count >= 1)
                                {
                                    foreach (DataRow drSPromoExSpType21 in dtSPromoExSpType21.Rows)
                                    {
                                        giveBackMoney += Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["BackMoneyScale"]) * Torvoza.Core.ConvertService.ConvertToDecimal(drSPromoExSpType21["Amount"]);
                                    }
                                    break;
                                }
                            }

                            //下面为返现金额
                            if (giveBackMoney != 0)
                            {
                                if (Torvoza.Core.ConvertService.ConvertToString(LorsaTix.SPromoEx.SPromoEx.GetPropValue(sPromoId, "DecimalRound")).Trim() == "1")
                                {
                                    isDecimalRound = true;
                                    // Rounds half away from zero by adding ±0.5 and truncating
                                    // with the int cast: 12.5 becomes 13, 12.4 becomes 12, and
                                    // -12.5 becomes -13.
                                    if (giveBackMoney >= 0) giveBackMoney = (int)(giveBackMoney + Convert.ToDecimal(0.5));
                                    else giveBackMoney = (int)(giveBackMoney + Convert.ToDecimal(-0.5));
                                }
                            }
                        }

                        //找出第一个加值支付方式
                        sb = "SELECT TOP 1 PaymentID FROM RetailPayment WHERE IsAddValue=1";
                        // rounPaymentID is the first IsAddValue = 1 payment the server returns. It
                        // is read once after the promotion loop, whether or not cashback was
                        // found.
                        rounPaymentID = Torvoza.Core.ConvertService.ConvertToString(dataAccess.ExecuteScalar(sb));
                    }

                    // Logs the cashback total before the rounding applied at the VipAddValue
                    // insert.
                    Torvoza.Common.Dal.Log.Instance.SaveLog("匹配21种促销", string.Format("返现金额:{0}", giveBackMoney));
                }

                //区分现金券
                DataTable dtSommeText = null;
                // Type-23 rules for the staged promotions are read before the transaction and kept
                // in dtSommeText for the points-gift step that needs the new document number.
                if (shopSales.CheckSPromoEx != null && shopSales.CheckSPromoEx.Rows.Count >= 1)
                {
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("SELECT A.* ");
                    strSaleType.AppendLine("FROM SPromoExSpType23 A ");
                    strSaleType.AppendLine("INNER JOIN " + tmpCheckSPromoEx + " B ON A.SPromoID = B.SPromoID ");
                    strSaleType.AppendLine("INNER JOIN SPromoEx C ON A.SPromoID = C.SPromoID ");
                    strSaleType.AppendLine("WHERE C.SPromoTypeID = 23 ");
                    DataAccess.CommandStruct csSPromoExSpType23 = new DataAccess.CommandStruct();
                    csSPromoExSpType23.CommandText = strSaleType.ToString();
                    csSPromoExSpType23.CommandType = CommandType.Text;
                    dtSommeText = dataAccess.ExecuteQueryDataTable(csSPromoExSpType23);
                }

                // The DataTable is renamed before conversion. DataTableToSqlTmpTable is called
                // with an empty name, and its returned name replaces the GUID name prepared
                // earlier; the same pattern follows for GoodsLabelBill and CheckBankCardTran.
                if (shopSales.DepositCardUse != null && shopSales.DepositCardUse.Rows.Count >= 1)
                {
                    shopSales.DepositCardUse.TableName = "DepositCardUse";
                    tmpDepositCardUse = dataAccess.DataTableToSqlTmpTable(string.Empty, shopSales.DepositCardUse);
                }

                if (shopSales.GoodsLabelBill != null && shopSales.GoodsLabelBill.Rows.Count >= 1)
                {
                    shopSales.GoodsLabelBill.TableName = "GoodsLabelBill";
                    tmpGoodsLabelBill = dataAccess.DataTableToSqlTmpTable(string.Empty, shopSales.GoodsLabelBill);
                }

                if (shopSales.CheckBankCardTran != null && shopSales.CheckBankCardTran.Rows.Count >= 1)
                {
                    shopSales.CheckBankCardTran.TableName = "CheckBankCardTran";
                    tmpCheckBankCardTran = dataAccess.DataTableToSqlTmpTable(string.Empty, shopSales.CheckBankCardTran);
                }

                decimal calcIntegral = 0.0M;
                // calcIntegral applies only to VIP sales outside the VIP system that are not a
                // return against an original document. The same test later writes it to the
                // header, so the two conditions must stay identical.
                if (CustomerIsVip && !shopSales.UseVipSystem && (string.IsNullOrEmpty(shopSales.PaymentWay1) || !hasReturn))
                {
                    strSaleType.Length = 0;
                    // Points are Quantity × DiscountPrice × Convfraction per merged line, with
                    // Convfraction 1 when no VIPIntegralExec row matches the customer, brand,
                    // category and the VIP's grade. The sum is cast to INT, which truncates.
                    // Example: 2 × 50 × 1.5 + 1 × 30 = 180.
                    strSaleType.AppendLine("SELECT CAST(SUM(KG.Quantity*KG.DiscountPrice*ISNULL(I.Convfraction,1)) AS INT)");
                    strSaleType.AppendFormat("FROM [{0}] KG", tmpCheckGoodsTable2);
                    strSaleType.AppendLine();
                    strSaleType.AppendLine("INNER JOIN Goods G ON KG.Goods_No = G.Goods_no");
                    strSaleType.AppendLine("LEFT JOIN CustomerVIP V ON V.VIP=@VipID");
                    strSaleType.AppendLine("LEFT JOIN VIPIntegralExec I ON I.Customer_ID = @Customer_id");
                    strSaleType.AppendLine("AND G.Brand = I.Brand AND G.Category = I.Category AND I.VipGrade = V.VipGrade");

                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@Customer_id", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = shopSales.CustomerId;
                    cs.Parameters[1] = dataAccess.AddParameter("@VipID", DataAccess.DataType.Var);
                    cs.Parameters[1].Value = shopSales.VipId;
                    
                    
                    calcIntegral = Common.ToDecimal(dataAccess.ExecuteScalar(cs));
                }
                // 退货时需要重新计算积分
                decimal rejectionIntegrals = 0.0M;
                // On a return against an original document outside the VIP system, the original
                // document's points are reversed in proportion to the returned value. The &
                // evaluates both sides and gives the same result as &&.
                if (!string.IsNullOrEmpty(shopSales.PaymentWay1) & hasReturn)
                {
                    if (!shopSales.UseVipSystem)
                    {
                        // The original CheckID is embedded in the SQL with its single quotes
                        // doubled.
                        string backCheckId = shopSales.PaymentWay1.Replace("'", "''");
                        // Total value of the original document's goods lines. When it is 0, the
                        // ratio is skipped and rejectionIntegrals stays 0.
                        string sql = string.Format("SELECT SUM(DiscountPrice*Quantity) FROM [{0}Goods] WHERE CheckID='{1}'",checkTableName,backCheckId);
                        decimal totalGoodsAmount = Common.ToDecimal(dataAccess.ExecuteScalar(sql));
                        //防止单独退货时(退单中无货品积分)
                        if (totalGoodsAmount != 0)
                        {
                            // rejectionIntegrals = mustIntegralAmount × original IntegralAmount /
                            // original goods total. Example: an original document with 500 of
                            // goods earning 500 points, and returned lines summing -100, gives
                            // -100. For a non-VIP sale mustIntegralAmount is 0, so the result is
                            // 0. Both numbers are embedded in the SQL as text by string.Format.
                            sql = string.Format("SELECT {0}*(IntegralAmount/{1}) FROM [{2}] WHERE CheckID='{3}'", mustIntegralAmount, totalGoodsAmount, checkTableName, backCheckId);
                            rejectionIntegrals = Common.ToDecimal(dataAccess.ExecuteScalar(sql));
                        }
                    }
                }
                #endregion

                #region 生成货品条码
                string barcode = "";
                //
                //生成货品条码
                //
                DataTable dtCheckGoods = null;
                // barcode is empty, so each row holds the zero-padded merged line number and its
                // SPromoInfo. The rows are read before the transaction, and the promotion-source
                // loop prefixes checkId to rebuild each saved line's CheckGoodsID.
                string sqlCheckGoods = string.Format("SELECT '{0}'+{1} CheckGoodsID,SPromoInfo FROM [{2}]", barcode, colBarcodeID, tmpCheckGoodsTable2);
                dtCheckGoods = dataAccess.ExecuteQueryDataTable(sqlCheckGoods);
                #endregion

                //事物开始
                dbTransaction = dataAccess.Connection.BeginTransaction();
                // From here on every statement passes dbTransaction. GetNewBillNo receives the
                // transaction, the K or L prefix, the table and its key column, so the number is
                // taken in the same unit of work as the rows that use it.
                isInTrans = true;

                //生成单据
                checkId = GetNewBillNo(dataAccess, dbTransaction, isSelfCustomer ? "K" : "L", checkTableName, "CheckID", shopSales.CustomerId);


                //检查手动单据号是否已经存在
                if (!string.IsNullOrEmpty(shopSales.ManualId))
                {
                    // Second manual-number check, now inside the transaction, so a number saved by
                    // another document since the first check still fails this save and rolls it
                    // back.
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("SELECT COUNT(0) FROM [{0}] WHERE Manual_ID=@Manual_ID", checkTableName);
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = shopSales.ManualId;
                    if (Common.ToInt(dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteScalar()) >= 1) throw new Exception("此手工单号已经在后台数据库中存在。");
                }

                //检查区域码是否已经存在
                strSaleType.Length = 0;
                // If a document already exists whose number is the first four characters of the
                // new number followed by 999999, the save fails with a message asking for a
                // different zone code.
                strSaleType.AppendFormat("SELECT COUNT(0) FROM [{0}] WHERE CheckID='{1}999999'", checkTableName, checkId.Substring(0, 4));
                if (Common.ToInt(dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteScalar()) >= 1) throw new Exception("此区域码单号已满，修改区域码重新保存。");

                #region 保存单据到销售单据表(Check)

                // Header insert. Posted, PostedDate and PostUser are written into the SQL text
                // itself: a deposit document (PaymentStatusID non-zero) gets 0, NULL and NULL, and
                // any other gets 1, @PostedDate and @PostUser.
                strSaleType.Length = 0;
                strSaleType.AppendFormat("INSERT INTO [{0}] (CheckID,Manual_ID,Customer_ID,CheckDate,Remark,", checkTableName);
                strSaleType.Append("Operator,Vip_Card,Posted,PostedDate,PostUser,Input_Date,CheckTime,ClassName,MachineID,Type,");
                strSaleType.Append("PaymentWay,PaymentWay1,IntegralAmount,Status,Money3,");
                strSaleType.Append("CheckOrderID,MarketCheckID,MarketVip,MarketSPromoID,Weather,Temperature1,Temperature2,IsAfterBalance,RetailOrderID,PaymentStatusID,SaleFlow)");
                strSaleType.AppendLine("VALUES(@CheckID,@Manual_ID,@Customer_ID,@CheckDate,@Remark,");
                strSaleType.AppendFormat("@Operator,@Vip_Card,{0},{1},{2},@Input_Date,@CheckTime,@ClassName,@MachineID,@Type,", currentIsPayMode ? 0 : 1, currentIsPayMode ? "NULL" : "@PostedDate", currentIsPayMode ? "NULL" : "@PostUser");
                strSaleType.Append("@PaymentWay,@PaymentWay1,@IntegralAmount,@Status,@Money3,");
                strSaleType.Append("@CheckOrderID,@MarketCheckID,@MarketVip,@MarketSPromoID,@Weather,@Temperature1,@Temperature2,@IsAfterBalance,@RetailOrderID,@PaymentStatusID,@SaleFlow)");

                DataAccess.CommandStruct csSave = new DataAccess.CommandStruct();
                csSave.CommandText = strSaleType.ToString();
                // The 31 parameters fill indexes 0..30. Each index must be assigned once,
                // including index 28 in whichever branch of the RetailOrderID choice runs.
                csSave.Parameters = new IDataParameter[31];
                csSave.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                csSave.Parameters[0].Value = checkId;
                csSave.Parameters[1] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.Var);
                csSave.Parameters[1].Value = shopSales.ManualId;
                csSave.Parameters[2] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                csSave.Parameters[2].Value = shopSales.CustomerId;
                csSave.Parameters[3] = dataAccess.AddParameter("@CheckDate", DataAccess.DataType.DateTime);
                // CheckDate keeps only the date part, while CheckTime receives the full SalesTime.
                csSave.Parameters[3].Value = shopSales.SalesDate.Date;
                csSave.Parameters[4] = dataAccess.AddParameter("@Remark", DataAccess.DataType.Var);
                csSave.Parameters[4].Value = shopSales.Remark;
                csSave.Parameters[5] = dataAccess.AddParameter("@Operator", DataAccess.DataType.Var);
                csSave.Parameters[5].Value = shopSales.UserId;
                csSave.Parameters[6] = dataAccess.AddParameter("@Vip_Card", DataAccess.DataType.Var);
                csSave.Parameters[6].Value = shopSales.VipId;
                csSave.Parameters[7] = dataAccess.AddParameter("@Posted", DataAccess.DataType.Int);
                csSave.Parameters[7].Value = 1;
                csSave.Parameters[8] = dataAccess.AddParameter("@PostedDate", DataAccess.DataType.DateTime);
                // The PostedDate and PostUser parameters are added for every document, but the SQL
                // text references them only for non-deposit documents; PostedDate is truncated to
                // the date.
                csSave.Parameters[8].Value = shopSales.PostedDate.Date;
                csSave.Parameters[9] = dataAccess.AddParameter("@PostUser", DataAccess.DataType.Var);
                csSave.Parameters[9].Value = shopSales.UserId;
                csSave.Parameters[10] = dataAccess.AddParameter("@Input_Date", DataAccess.DataType.DateTime);
                csSave.Parameters[10].Value = shopSales.InputDate;
                csSave.Parameters[11] = dataAccess.AddParameter("@CheckTime", DataAccess.DataType.DateTime);
                csSave.Parameters[11].Value = shopSales.SalesTime;
                csSave.Parameters[12] = dataAccess.AddParameter("@ClassName", DataAccess.DataType.Var);
                csSave.Parameters[12].Value = shopSales.ClassName;
                csSave.Parameters[13] = dataAccess.AddParameter("@MachineID", DataAccess.DataType.Var);
                csSave.Parameters[13].Value = shopSales.MachineID;
                csSave.Parameters[14] = dataAccess.AddParameter("@Type", DataAccess.DataType.Int);
                csSave.Parameters[14].Value = 1;
                csSave.Parameters[15] = dataAccess.AddParameter("@PaymentWay", DataAccess.DataType.Var);
                csSave.Parameters[15].Value = shopSales.PaymentWay;
                csSave.Parameters[16] = dataAccess.AddParameter("@PaymentWay1", DataAccess.DataType.Var);
                csSave.Parameters[16].Value = shopSales.PaymentWay1;
                csSave.Parameters[17] = dataAccess.AddParameter("@IntegralAmount", DataAccess.DataType.Currency);
                csSave.Parameters[17].Value = shopSales.IntegralAmount;
                csSave.Parameters[18] = dataAccess.AddParameter("@Status", DataAccess.DataType.Int);
                // Status is 1 when Recheck is set, else 0.
                csSave.Parameters[18].Value = shopSales.Recheck ? 1 : 0;
                csSave.Parameters[19] = dataAccess.AddParameter("@Money3", DataAccess.DataType.Currency);
                csSave.Parameters[19].Value = shopSales.Money3;
                csSave.Parameters[20] = dataAccess.AddParameter("@CheckOrderID", DataAccess.DataType.Var);
                csSave.Parameters[20].Value = (string.IsNullOrEmpty(shopSales.CheckOrderID) ? "" : shopSales.CheckOrderID);
                csSave.Parameters[21] = dataAccess.AddParameter("@MarketCheckID", DataAccess.DataType.Var);
                csSave.Parameters[21].Value = (string.IsNullOrEmpty(shopSales.MarketCheckID) ? "" : shopSales.MarketCheckID);
                csSave.Parameters[22] = dataAccess.AddParameter("@MarketVip", DataAccess.DataType.Var);
                csSave.Parameters[22].Value = (string.IsNullOrEmpty(shopSales.MarketVip) ? "" : shopSales.MarketVip);
                csSave.Parameters[23] = dataAccess.AddParameter("@MarketSPromoID", DataAccess.DataType.Var);
                csSave.Parameters[23].Value = (string.IsNullOrEmpty(shopSales.MarketSPromoID) ? "" : shopSales.MarketSPromoID);
                csSave.Parameters[24] = dataAccess.AddParameter("@Weather", DataAccess.DataType.Var);
                csSave.Parameters[24].Value = (string.IsNullOrEmpty(shopSales.Weather) ? "" : shopSales.Weather);
                csSave.Parameters[25] = dataAccess.AddParameter("@Temperature1", DataAccess.DataType.Int);
                csSave.Parameters[25].Value = shopSales.Temperature1;
                csSave.Parameters[26] = dataAccess.AddParameter("@Temperature2", DataAccess.DataType.Int);
                csSave.Parameters[26].Value = shopSales.Temperature2;
                csSave.Parameters[27] = dataAccess.AddParameter("@IsAfterBalance", DataAccess.DataType.Int);
                csSave.Parameters[27].Value = isAfterBalanced ? 0 : 1;
                // Header RetailOrderID is empty for exchanges or when every line is a return. For
                // a sale containing return lines it is the original order, and otherwise the
                // incoming RetailOrderID. The | evaluates both flags.
                if (hasAdjust | isAllReturn)
                {
                    csSave.Parameters[28] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                    csSave.Parameters[28].Value = string.Empty;
                }
                else
                {

                    if (hasReturn)
                    {
                        csSave.Parameters[28] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csSave.Parameters[28].Value = origRetailOrderID;
                    }
                    else
                    {
                        csSave.Parameters[28] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csSave.Parameters[28].Value = shopSales.RetailOrderID;
                    }
                }

                csSave.Parameters[29] = dataAccess.AddParameter("@PaymentStatusID", DataAccess.DataType.Int);
                csSave.Parameters[29].Value = shopSales.PaymentStatusID;
                csSave.Parameters[30] = dataAccess.AddParameter("@SaleFlow", DataAccess.DataType.Int);
                // SaleFlow takes the flag computed after the detail scan.
                csSave.Parameters[30].Value = isHasRetailOrderFlag;
                // The header is inserted through a command bound to the transaction; a failure
                // from here on rolls the header back too.
                dataAccess.NewCommand(csSave, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                #endregion

                #region 保存单据货品到销售单据货品表(SCGoods)

                strSaleType.Length = 0;
                // Goods lines come from the merged temp table. CheckGoodsId is checkId plus the
                // padded merged number, RetailPrice goes into UnitPrice, and the optional Integral
                // and ShouQuanRen columns are appended to both lists together.
                strSaleType.AppendFormat("INSERT INTO [{0}Goods] (CheckGoodsId,CheckID,Goods_No,Quantity,UnitPrice,DiscountPrice,Discount,", checkTableName);
                strSaleType.AppendFormat("Warehouse_No,SaleTypeID,BalancePrice,Status,PurchasePrice,Pre_DiscountPrice,BusiManID,RetailOrderID,Explain{0}{1})", isExistIntegral ? ",Integral" : "", isExistShouQuanRen ? ",ShouQuanRen" : "");
                strSaleType.AppendFormat("SELECT '{0}'+{1},'{0}',Goods_No,Quantity,RetailPrice,DiscountPrice,Discount,", checkId, colBarcodeID);
                strSaleType.AppendFormat("Warehouse_No,SaleTypeID,BalancePrice,Status,PurchasePrice,Pre_DiscountPrice,BusiManID,RetailOrderID,Explain{0}{1}", isExistIntegral ? ",Integral" : "", isExistShouQuanRen ? ",ShouQuanRen" : "");
                strSaleType.AppendLine();
                strSaleType.AppendFormat("FROM [{0}]", tmpCheckGoodsTable2);
                dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                // Records which promotions and sources apply to each saved goods line.
                // dtCheckSPromoEx_Source and the DataView over it remember the pairs already
                // inserted, so a promotion repeated in SPromoInfo is written once per line.
                DataTable dtCheckSPromoEx_Source = new DataTable();
                dtCheckSPromoEx_Source.Columns.Add("CheckGoodsID");
                dtCheckSPromoEx_Source.Columns.Add("SPromoID");
                dtCheckSPromoEx_Source.Columns.Add("SourceID");
                DataView dvExist = new DataView(dtCheckSPromoEx_Source);    //用来检查促销号是否存在
                foreach (DataRow dr in dtCheckGoods.Rows)
                {
                    // dtCheckGoods holds padded merged numbers, so checkId plus that value equals
                    // the CheckGoodsId written to the goods table just above.
                    string checkGoodsId = checkId + Torvoza.Core.ConvertService.ConvertToString(dr["CheckGoodsID"]).Trim();
                    string spromoInfo = Torvoza.Core.ConvertService.ConvertToString(dr["SPromoInfo"]);
                    if (string.IsNullOrEmpty(spromoInfo)) continue;
                    // SPromoInfo is a ';'-separated list of 'promotion,source' items. Example:
                    // 'P1,3;P2;P1' on line X gives (X, P1, 3) and (X, P2, 0); the repeated P1 is
                    // skipped and empty items are ignored. A missing or empty source becomes '0'.
                    foreach (string str in spromoInfo.Split(';'))
                    {
                        if (string.IsNullOrEmpty(str)) continue;
                        string[] sArray = str.Split(',');

                        if (string.IsNullOrEmpty(sArray[0])) continue;

                        string sPromoID = sArray[0];
                        string sPromoSourceID = sArray.Length >= 2 ? sArray[1] : "";
                        sPromoSourceID = string.IsNullOrEmpty(sPromoSourceID) ? "0" : sPromoSourceID;

                        //判断当前是否已经添加
                        dvExist.RowFilter = string.Format("CheckGoodsID='{0}' and SPromoID='{1}'", checkGoodsId, sPromoID);
                        // A match skips the insert; otherwise the filter is cleared so the view
                        // covers every added row again.
                        if (dvExist.Count >= 1) continue;
                        dvExist.RowFilter = "";

                        dtCheckSPromoEx_Source.Rows.Add(checkGoodsId, sPromoID, sPromoSourceID);

                        string strSqlCheckSPromoEx_Source = @"INSERT INTO CheckSPromoExSource(CheckGoodsID,SPromoID,SourceID) 
                                                     VALUES(@CheckGoodsID,@SPromoID,@SourceID)";
                        DataAccess.CommandStruct csckspe_Source = new DataAccess.CommandStruct();
                        csckspe_Source.CommandText = strSqlCheckSPromoEx_Source;
                        csckspe_Source.Parameters = new IDataParameter[3];
                        csckspe_Source.Parameters[0] = dataAccess.AddParameter("@CheckGoodsID", DataAccess.DataType.Var);
                        csckspe_Source.Parameters[0].Value = checkGoodsId;
                        csckspe_Source.Parameters[1] = dataAccess.AddParameter("@SPromoID", DataAccess.DataType.Var);
                        csckspe_Source.Parameters[1].Value = sPromoID;
                        csckspe_Source.Parameters[2] = dataAccess.AddParameter("@SourceID", DataAccess.DataType.Var);
                        csckspe_Source.Parameters[2].Value = string.IsNullOrEmpty(sPromoSourceID) ? "0" : sPromoSourceID;
                        dataAccess.NewCommand(csckspe_Source, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }
                #endregion

                #region 保存单据货品数量到销售单据货品明细表(SCDetail)

                strSaleType.Length = 0;
                // The column list and the SUM list come from sb_Sizes and sb_Sizesum in the same
                // S1..Sn order, so each sum lands in its own size column.
                strSaleType.AppendFormat("INSERT INTO [{0}Detail] (CheckGoodsId,ColorID,Long,{1})", checkTableName, sb_Sizes);
                strSaleType.AppendFormat("SELECT '{0}'+{1},ColorID,Long,{2}", checkId, colBarcodeID, sb_Sizesum);
                strSaleType.AppendLine();
                strSaleType.AppendFormat("FROM [{0}]", tmpCheckGoodsTable);
                strSaleType.AppendLine();
                strSaleType.AppendLine("GROUP BY CheckGoodsId,ColorID,Long");
                dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                #endregion

                #region 保存付款方式表信息

                // Saved payments copy PaymentId, PayMoney and Balance from the staged table; the
                // computed Amount column is not stored.
                if (shopSales.SalesPay != null && shopSales.SalesPay.Length >= 1)
                {
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("INSERT CheckPay(CheckID,PaymentId,PayMoney,Balance)");
                    strSaleType.AppendFormat("SELECT '{0}',PaymentId,PayMoney,Balance", checkId);
                    strSaleType.AppendLine();
                    strSaleType.AppendFormat("FROM [{0}]", tmpCheckPayTable);
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                #endregion

                #region 保存会员共用积分支付方式表

                // Shared-VIP amounts are copied under the same two conditions that staged them.
                if (isExistCheckVipAmount)
                {
                    if (shopSales.CheckVipAmount != null && shopSales.CheckVipAmount.Length >= 1)
                    {
                        strSaleType.Length = 0;
                        strSaleType.AppendLine("INSERT CheckVipAmount(CheckId,Vip,Amount)");
                        strSaleType.AppendFormat("SELECT '{0}',Vip,Amount FROM [{1}]", checkId, tmpCheckVipAmount);
                        dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }
                #endregion
                #region 更改代金券状态

                // Vouchers used for payment are linked to the new document by setting
                // TokenCoil.CheckID.
                if (shopSales.TokenCoil != null && shopSales.TokenCoil.Length >= 1)
                {
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("UPDATE A SET CheckID='{0}'", checkId);
                    strSaleType.AppendLine();
                    strSaleType.AppendFormat("FROM TokenCoil A INNER JOIN [{0}] B ON A.TokenCoilID=B.TokenCoilID", tmpTokenCoil);
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                #endregion

                #region 营业员占比

                // The share table is chosen by the same self-run flag as the header table.
                if (shopSales.CheckScale != null && shopSales.CheckScale.Rows.Count >= 1)
                {
                    string checkScaleTable = isSelfCustomer ? "CheckScale" : "CheckLScale";
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("INSERT [{0}](CheckID,Employee,Scale)", checkScaleTable);
                    strSaleType.AppendLine();
                    strSaleType.AppendFormat("SELECT '{0}',Employee,Scale FROM [{1}]", checkId, tmpCheckScale);
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                #endregion

                #region 保存CheckSPromoEx

                // Every staged promotion id is linked to the new document in CheckSPromoEx.
                if (shopSales.CheckSPromoEx != null && shopSales.CheckSPromoEx.Rows.Count >= 1)
                {
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("INSERT [CheckSPromoEx](CheckID,SPromoID)");
                    strSaleType.AppendFormat("SELECT '{0}',SPromoID FROM [{1}]", checkId, tmpCheckSPromoEx);
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                #endregion

                //保存货品条码映射条码表
                if (shopSales.GoodsLabelBill != null && shopSales.GoodsLabelBill.Rows.Count >= 1)
                {
                    // Each incoming label is linked to a saved goods line of this document: its
                    // LabelNo is matched to a raw line's BarCode, then that line's goods, price,
                    // salesman and explanation, with CartonMark matched to Status. The outer LEFT
                    // JOIN keeps labels without a match, saved with a NULL BillGoodsID.
                    strSaleType.Length = 0;
                    strSaleType.AppendLine(";WITH cteData ");
                    strSaleType.AppendLine("AS (");
                    strSaleType.AppendLine("    SELECT A.LabelNo,A.AccBillType,'" + checkId + "' AS AccBillNo,A.CartonMark,C.CheckGoodsID AS BillGoodsID");
                    strSaleType.AppendLine("    FROM " + tmpGoodsLabelBill + " A ");
                    strSaleType.AppendLine("    INNER JOIN " + tmpCheckGoodsTable + " B ON A.LabelNo = B.BarCode ");
                    // ISNULL on both sides lets empty and NULL salesman or explanation values
                    // match each other.
                    strSaleType.AppendLine("    INNER JOIN " + checkTableName + "Goods C ON B.Goods_No = C.Goods_No AND B.DiscountPrice = C.DiscountPrice AND A.CartonMark = C.Status AND ISNULL(B.BusiManID,'') = ISNULL(C.BusiManID,'') AND ISNULL(B.Explain,'') = ISNULL(C.Explain,'')");
                    strSaleType.AppendLine("    WHERE C.CheckID = '" + checkId + "'");
                    strSaleType.AppendLine(")");
                    strSaleType.AppendLine("INSERT [GoodsLabelBill](LabelNo,AccBillType,AccBillNo,CartonMark,BillGoodsID)");
                    strSaleType.AppendLine("SELECT A.LabelNo,A.AccBillType,'" + checkId + "' AS AccBillNo, A.CartonMark, B.BillGoodsID ");
                    strSaleType.AppendLine("FROM " + tmpGoodsLabelBill + " A ");
                    strSaleType.AppendLine("LEFT JOIN cteData B ON A.LabelNo = B.LabelNo ");
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                    //销售单,更改流转状态
                    string Sql = string.Format(@"UPDATE GoodsLabel SET LabelStatus=5
                                       WHERE EXISTS(SELECT 1 FROM [{0}] B WHERE B.CartonMark IN ('赠送', '销售' ,'换货', '促销') AND B.LabelNo=GoodsLabel.LabelNo)
                                       ", tmpGoodsLabelBill);
                    // Labels that were sold, given, exchanged or promoted get LabelStatus 5; the
                    // next statement gives returned labels LabelStatus 2.
                    dataAccess.NewCommand(Sql, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    //退货单,更改流转状态
                    Sql = string.Format(@"UPDATE GoodsLabel SET LabelStatus=2
                                       WHERE EXISTS(SELECT 1 FROM [{0}] B WHERE B.CartonMark = '退货' AND B.LabelNo=GoodsLabel.LabelNo)
                                       ", tmpGoodsLabelBill);
                    dataAccess.NewCommand(Sql, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //如果是VIP销售单,则需要保存积分到销售单
                if (CustomerIsVip && !shopSales.UseVipSystem && (string.IsNullOrEmpty(shopSales.PaymentWay1) || !hasReturn))
                {
                    // Writes calcIntegral to the header under the same condition used to compute
                    // it, replacing the IntegralAmount inserted with the header.
                    strSaleType.Length = 0;
                    strSaleType.AppendFormat("UPDATE [{0}] SET IntegralAmount=@IntegralAmount", checkTableName);
                    strSaleType.AppendLine();
                    strSaleType.AppendLine("WHERE CheckID=@CheckID");
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    cs.Parameters[1] = dataAccess.AddParameter("@IntegralAmount", DataAccess.DataType.Currency);
                    cs.Parameters[1].Value = calcIntegral;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                //存在退货
                if (!string.IsNullOrEmpty(shopSales.PaymentWay1) & hasReturn)
                {
                    strSaleType.Length = 0;
                    // On a return, rejectionIntegrals is added to the original document's
                    // IntegralAmount, that is the header named by PaymentWay1, not the new one.
                    strSaleType.AppendLine("UPDATE A SET A.IntegralAmount=ISNULL(IntegralAmount,0)+@IntegralAmount");
                    strSaleType.AppendFormat("FROM [{0}] A WHERE A.CheckID=@CheckID", checkTableName);
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = shopSales.PaymentWay1;
                    cs.Parameters[1] = dataAccess.AddParameter("@IntegralAmount", DataAccess.DataType.Currency);
                    cs.Parameters[1].Value = rejectionIntegrals;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                    //保存积分记录
                    strSaleType.Length = 0;
                    // The same amount is added to every VipIntegralHis row of this VIP whose
                    // SaveDate is on or after the sale date.
                    strSaleType.AppendLine("UPDATE VipIntegralHis SET IntegralAmount=ISNULL(IntegralAmount,0)+@IntegralAmount");
                    strSaleType.AppendLine("WHERE DATEDIFF(DAY, @BackCheckDate, SaveDate) >= 0 AND Vip = @VipID");
                    cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[3];
                    cs.Parameters[0] = dataAccess.AddParameter("@IntegralAmount", DataAccess.DataType.Currency);
                    cs.Parameters[0].Value = rejectionIntegrals;
                    cs.Parameters[1] = dataAccess.AddParameter("@BackCheckDate", DataAccess.DataType.DateTime);
                    cs.Parameters[1].Value = shopSales.SalesDate.Date;
                    cs.Parameters[2] = dataAccess.AddParameter("@VipID", DataAccess.DataType.Var);
                    cs.Parameters[2].Value = shopSales.VipId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                //保存反冲积分
                if (shopSales.CounteractIntegral != 0M)
                {
                    // Counteracting points are stored against the document only when non-zero; a
                    // non-zero value also triggers the point-exchange call after commit.
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("INSERT INTO CheckCounteractIntegral(CheckID, Integral)");
                    strSaleType.AppendLine("VALUES(@CheckID, @CounteractIntegral)");
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    cs.Parameters[1] = dataAccess.AddParameter("@CounteractIntegral", DataAccess.DataType.Currency);
                    cs.Parameters[1].Value = shopSales.CounteractIntegral;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //如果使用积分系统则需要重新计算积分
                if (shopSales.UseVipSystem)
                {
                    // Within the VIP system the header IntegralAmount is replaced by the sum of
                    // its goods lines' Integral. The inner join leaves the header unchanged if it
                    // has no goods rows.
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("UPDATE A SET A.IntegralAmount=B.Integral");
                    strSaleType.AppendFormat("FROM [{0}] A INNER JOIN (SELECT CheckID,SUM(Integral) Integral FROM [{0}Goods]", checkTableName);
                    strSaleType.AppendLine();
                    strSaleType.AppendLine("WHERE CheckID=@CheckID GROUP BY CheckID) B ON A.CheckID=B.CheckID");
                    strSaleType.AppendLine("WHERE A.CheckID=@CheckID");
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //如果抵扣劵ID与抵扣券表均成功则更新抵扣劵中的单据号
                if (!string.IsNullOrEmpty(shopSales.DiscountTicketID) & isExistDiscountTicket)
                {
                    // Links the discount ticket only when an id is given and the DiscountTicket
                    // table exists; & evaluates both sides.
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("UPDATE DiscountTicket SET CheckID=@CheckID WHERE DiscountTicketID=@DiscountTicketID");
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    cs.Parameters[1] = dataAccess.AddParameter("@DiscountTicketID", DataAccess.DataType.Var);
                    cs.Parameters[1].Value = shopSales.DiscountTicketID;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //计算所有返回积分
                if (CustomerIsVip)
                {
                    //计算积分
                    strSaleType.Length = 0;
                    // Reads back the header IntegralAmount after all the adjustments above, so
                    // p_VipUp receives the final value; this read must stay after them.
                    strSaleType.AppendFormat("SELECT IntegralAmount FROM [{0}]\n", checkTableName);
                    strSaleType.AppendLine("WHERE CheckID=@CheckID");
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    shopSales.IntegralAmount = Common.ToDecimal(dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteScalar());

                    //更改vip积分
                    DataAccess.CommandStruct csInteg = new DataAccess.CommandStruct();
                    csInteg.CommandType = CommandType.StoredProcedure;
                    csInteg.CommandText = "p_VipUp";
                    csInteg.Parameters = new IDataParameter[3];
                    csInteg.Parameters[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                    csInteg.Parameters[0].Value = shopSales.VipId;
                    csInteg.Parameters[1] = dataAccess.AddParameter("@Integral", DataAccess.DataType.Currency);
                    csInteg.Parameters[1].Value = shopSales.IntegralAmount;
                    csInteg.Parameters[2] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                    // p_VipUp receives the VIP, the document's points and payAmount, the net paid
                    // excluding vouchers.
                    csInteg.Parameters[2].Value = payAmount;
                    dataAccess.NewCommand(csInteg, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                    string newVipGrade = "";
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("SELECT VipGrade FROM CustomerVip");
                    strSaleType.AppendFormat("WHERE Vip='{0}'", shopSales.VipId.Replace("'", "''"));
                    // Grade after p_VipUp, compared with oldVipGrade. Any difference, including
                    // one from an empty old grade, logs a VipGradeChangeList row with remark '自动'
                    // and a SysLog entry.
                    newVipGrade = Common.ToString(dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteScalar()).Trim();
                    if (oldVipGrade != newVipGrade)
                    {
                        //增加会员级别转变表
                        strSaleType.Length = 0;
                        // The change row is dated by GETDATE() on the server, not by the sale
                        // date.
                        strSaleType.AppendLine("INSERT VipGradeChangeList (Vip ,OldVipGrade ,NewVipGrade ,ChangeDate ,CheckID ,Remark)");
                        strSaleType.AppendLine("VALUES(@Vip,@OldVipGrade,@NewVipGrade,GETDATE(),@CheckID,'自动')");
                        DataAccess.CommandStruct csVipGradeChange = new DataAccess.CommandStruct();
                        csVipGradeChange.CommandText = strSaleType.ToString();
                        csVipGradeChange.CommandType = CommandType.Text;
                        csVipGradeChange.Parameters = new IDataParameter[4];
                        csVipGradeChange.Parameters[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                        csVipGradeChange.Parameters[0].Value = shopSales.VipId;
                        csVipGradeChange.Parameters[1] = dataAccess.AddParameter("@OldVipGrade", DataAccess.DataType.Var);
                        csVipGradeChange.Parameters[1].Value = oldVipGrade;
                        csVipGradeChange.Parameters[2] = dataAccess.AddParameter("@NewVipGrade", DataAccess.DataType.Var);
                        csVipGradeChange.Parameters[2].Value = newVipGrade;
                        csVipGradeChange.Parameters[3] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                        csVipGradeChange.Parameters[3].Value = checkId;
                        dataAccess.NewCommand(csVipGradeChange, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                        strSaleType.Length = 0;
                        // The SysLog row stores the customer in ClientHost, the operator in
                        // UserNo, the VIP in Remark and the document in F2.
                        strSaleType.AppendLine("INSERT SysLog (LogTime ,ClientHost ,UserNo ,ModuleName ,Action ,Remark ,F1 ,F2)");
                        strSaleType.AppendLine("VALUES(GETDATE(),@Customer_ID,@UserNo,'销售','VIP升级',@Log,'NewPos',@CheckID)");
                        DataAccess.CommandStruct csRecordLog = new DataAccess.CommandStruct();
                        csRecordLog.CommandText = strSaleType.ToString();
                        csRecordLog.CommandType = CommandType.Text;
                        csRecordLog.Parameters = new IDataParameter[4];
                        csRecordLog.Parameters[0] = dataAccess.AddParameter("@UserNo", DataAccess.DataType.Var);
                        csRecordLog.Parameters[0].Value = shopSales.UserId;
                        csRecordLog.Parameters[1] = dataAccess.AddParameter("@Log", DataAccess.DataType.Var);
                        csRecordLog.Parameters[1].Value = shopSales.VipId;
                        csRecordLog.Parameters[2] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                        csRecordLog.Parameters[2].Value = checkId;
                        csRecordLog.Parameters[3] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                        csRecordLog.Parameters[3].Value = shopSales.CustomerId;
                        dataAccess.NewCommand(csRecordLog, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }

                #region 自动生成VIP朋友推荐奖励记录
                // vipAddIntegralID names a points-adjustment record whose VIP gets a
                // point-exchange call after commit; the friend-recommend step further down can
                // overwrite it.
                string vipAddIntegralID = string.Empty;
                if (shopSales.UseVipSystem)
                {
                    // When UseFriendAddIntegral is '1', pn_CustomerVipEx_FriendAddIntegral returns
                    // a record id through a 20-character output parameter.
                    string isUseFriendAddIntegral = new GenericBusiness().GetOptions("UseFriendAddIntegral");
                    if (isUseFriendAddIntegral.Trim() == "1")
                    {
                        IDataParameter[] iDataParameters = new IDataParameter[2];
                        iDataParameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                        iDataParameters[0].Value = checkId;
                        iDataParameters[1] = dataAccess.AddParameter("@VipAddIntegralID", DataAccess.DataType.Var, 20);
                        iDataParameters[1].Direction = ParameterDirection.Output;
                        DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                        cs.CommandText = "pn_CustomerVipEx_FriendAddIntegral";
                        cs.Parameters = iDataParameters;
                        cs.CommandType = CommandType.StoredProcedure;
                        dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                        // A non-empty output id queues a memberPointsAdjustment task within this
                        // transaction; the task itself runs only after commit.
                        vipAddIntegralID = Torvoza.Core.ConvertService.ConvertToString(iDataParameters[1].Value);
                        if (!string.IsNullOrEmpty(vipAddIntegralID))
                        {
                            iTaskID = Torvoza.Central.Task.AddTask(dataAccess, dbTransaction, "memberPointsAdjustment", vipAddIntegralID, Torvoza.Central.Task.TaskType.General);
                            if (iTaskID > 0)
                            {
                                lstTaskID.Add(iTaskID);
                            }
                        }
                    }
                }
                #endregion

                #region 保存储值卡交易明细
                // Deposit-card usage rows are copied from the temp table created from
                // DepositCardUse.
                if (shopSales.DepositCardUse != null && shopSales.DepositCardUse.Rows.Count >= 1)
                {
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("INSERT [DepositCardUse](CheckID,CardID,Amount,SequenceNo,BusiManID)");
                    strSaleType.AppendFormat("SELECT '{0}',CardID,Amount,SequenceNo,BusiManID FROM [{1}]", checkId, tmpDepositCardUse);
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                #endregion


                #region 保存银行卡交易明细
                if (shopSales.CheckBankCardTran != null && shopSales.CheckBankCardTran.Rows.Count >= 1)
                {
                    strSaleType.Length = 0;
                    // TranID is copied only when the CheckBankCardTran table has that column; the
                    // same suffix goes into both the column list and the select list.
                    bool isExist_TranID = generic.IsExistColumn("CheckBankCardTran", "TranID");
                    strSaleType.AppendLine(string.Format("INSERT [CheckBankCardTran](CheckID,ID,Data{0})", isExist_TranID ? ",TranID" : ""));
                    strSaleType.AppendFormat("SELECT '{0}',ID,Data{2} FROM [{1}]", checkId, tmpCheckBankCardTran, isExist_TranID ? ",TranID" : "");
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                #endregion

                #region 支付宝交易明细查询表

                // Only the first row of CheckAlipay in ExtDataSet is saved, and any further rows
                // are ignored.
                if (shopSales.ExtDataSet != null && shopSales.ExtDataSet.Tables.Contains("CheckAlipay"))
                {
                    DataTable dtAlipay = shopSales.ExtDataSet.Tables["CheckAlipay"];
                    if (dtAlipay.Rows.Count >= 1)
                    {
                        DataRow dr = dtAlipay.Rows[0];
                        string sqlItem_checkAlipay = @"INSERT INTO CheckAlipay(CheckID,TradeDate,Customer_ID,Amount,Quantity,SellerID,BuyerID,TradeNo,OutTradeNo,IsManual) " +
                                                     @"VALUES (@CheckID,@TradeDate,@Customer_ID,@Amount,@Quantity,@SellerID,@BuyerID,@TradeNo,@OutTradeNo,@IsManual)";
                        IDataParameter[] idps_checkAlipay = new IDataParameter[10];
                        //CheckID
                        idps_checkAlipay[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                        idps_checkAlipay[0].Value = checkId;
                        //TradedDate
                        idps_checkAlipay[1] = dataAccess.AddParameter("@TradeDate", DataAccess.DataType.DateTime);
                        idps_checkAlipay[1].Value = dr["TradeDate"];
                        //Customer_ID
                        idps_checkAlipay[2] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                        idps_checkAlipay[2].Value = dr["Customer_ID"];
                        //Amount
                        idps_checkAlipay[3] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                        idps_checkAlipay[3].Value = dr["Amount"];
                        //Quantity
                        idps_checkAlipay[4] = dataAccess.AddParameter("@Quantity", DataAccess.DataType.Int);
                        idps_checkAlipay[4].Value = dr["Quantity"];
                        //SellerID
                        idps_checkAlipay[5] = dataAccess.AddParameter("@SellerID", DataAccess.DataType.Var);
                        idps_checkAlipay[5].Value = dr["SellerID"];
                        //BuyerID
                        idps_checkAlipay[6] = dataAccess.AddParameter("@BuyerID", DataAccess.DataType.Var);
                        idps_checkAlipay[6].Value = dr["BuyerID"];
                        //TradeNo
                        idps_checkAlipay[7] = dataAccess.AddParameter("@TradeNo", DataAccess.DataType.Var);
                        idps_checkAlipay[7].Value = dr["TradeNo"];
                        //OutTradeNo
                        idps_checkAlipay[8] = dataAccess.AddParameter("@OutTradeNo", DataAccess.DataType.Var);
                        idps_checkAlipay[8].Value = dr["OutTradeNo"];
                        //IsManual
                        idps_checkAlipay[9] = dataAccess.AddParameter("@IsManual", DataAccess.DataType.Int);
                        idps_checkAlipay[9].Value = dr["IsManual"];

                        DataAccess.CommandStruct csItem_checkAlipay = new DataAccess.CommandStruct();
                        csItem_checkAlipay.CommandText = sqlItem_checkAlipay;
                        csItem_checkAlipay.Parameters = idps_checkAlipay;
                        csItem_checkAlipay.CommandType = CommandType.Text;
                        dataAccess.NewCommand(csItem_checkAlipay, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }

                #endregion

                #region 微信支付流水记录

                // As with CheckAlipay, only the first row of CheckWeiXinPay in ExtDataSet is
                // saved.
                if (shopSales.ExtDataSet != null && shopSales.ExtDataSet.Tables.Contains("CheckWeiXinPay"))
                {
                    DataTable dtWeiXin = shopSales.ExtDataSet.Tables["CheckWeiXinPay"];
                    if (dtWeiXin.Rows.Count >= 1)
                    {
                        DataRow dr = dtWeiXin.Rows[0];
                        string sqlItem_checkAlipay = @"INSERT INTO CheckWeiXinPay(CheckID,TradeNo,OutTradeNo,TradeDate,Customer_ID,Amount,MchID,OutRefundNo,Openid,IsManual) " +
                                                     @"VALUES (@CheckID,@TradeNo,@OutTradeNo,@TradeDate,@Customer_ID,@Amount,@MchID,@OutRefundNo,@Openid,@IsManual)";
                        IDataParameter[] idps_weiXinPay = new IDataParameter[10];
                        //CheckID
                        idps_weiXinPay[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                        idps_weiXinPay[0].Value = checkId;
                        //TradeNo
                        idps_weiXinPay[1] = dataAccess.AddParameter("@TradeNo", DataAccess.DataType.Var);
                        idps_weiXinPay[1].Value = dr["TradeNo"];
                        //OutTradeNo
                        idps_weiXinPay[2] = dataAccess.AddParameter("@OutTradeNo", DataAccess.DataType.Var);
                        idps_weiXinPay[2].Value = dr["OutTradeNo"];
                        //TradedDate
                        idps_weiXinPay[3] = dataAccess.AddParameter("@TradeDate", DataAccess.DataType.DateTime);
                        idps_weiXinPay[3].Value = dr["TradeDate"];
                        //Customer_ID
                        idps_weiXinPay[4] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                        idps_weiXinPay[4].Value = dr["Customer_ID"];
                        //Amount
                        idps_weiXinPay[5] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                        idps_weiXinPay[5].Value = dr["Amount"];
                        //MchID
                        idps_weiXinPay[6] = dataAccess.AddParameter("@MchID", DataAccess.DataType.Var);
                        idps_weiXinPay[6].Value = dr["MchID"];
                        //OutRefundNo
                        idps_weiXinPay[7] = dataAccess.AddParameter("@OutRefundNo", DataAccess.DataType.Var);
                        idps_weiXinPay[7].Value = dr["OutRefundNo"];
                        //Openid
                        idps_weiXinPay[8] = dataAccess.AddParameter("@Openid", DataAccess.DataType.Var);
                        idps_weiXinPay[8].Value = dr["Openid"];
                        //IsManual
                        idps_weiXinPay[9] = dataAccess.AddParameter("@IsManual", DataAccess.DataType.Int);
                        idps_weiXinPay[9].Value = dr["IsManual"];

                        DataAccess.CommandStruct csItem_checkWeiXin = new DataAccess.CommandStruct();
                        csItem_checkWeiXin.CommandText = sqlItem_checkAlipay;
                        csItem_checkWeiXin.Parameters = idps_weiXinPay;
                        csItem_checkWeiXin.CommandType = CommandType.Text;
                        dataAccess.NewCommand(csItem_checkWeiXin, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }

                #endregion

                #region 生成库存
                // Stock is written only for non-deposit documents. WriteStock receives both the
                // merged and the raw temp tables and the number of size slots.
                if (!currentIsPayMode) //订金单不作库存处理
                {
                    WriteStock(dataAccess, dbTransaction, shopSales.CustomerId, tmpCheckGoodsTable2, tmpCheckGoodsTable, iScanCount);
                }
                #endregion

                #region 卡管理费，会员卡工本费暂存

                // A card fee creates a Charges row with item '会员卡' linked to this document. Its
                // number comes from the static GenericBusiness.GetNewBillNo, not from the
                // transaction-bound overload used for checkId.
                if (shopSales.CreateVipFee != 0M)
                {
                    string newCharge_No = GenericBusiness.GetNewBillNo("F", "Charges", "Charge_No", shopSales.CustomerId);

                    string sql = @"INSERT Charges(Charge_No,Customer_ID,Charge_Date,Item,Amount,Remarks,Posted,PostUser,PostedDate
                                                    ,Input_Date,Manual_ID,Operator,CheckID)
                        VALUES(@Charge_No,@Customer_ID,@Charge_Date,'会员卡',@Amount,@Remarks,1,@Operator,CONVERT(CHAR(10),GETDATE(),120)
                        ,CONVERT(CHAR(10),GETDATE(),120),@Manual_ID,@Operator,@CheckID)                        
                    ";
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = sql;
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[8];
                    cs.Parameters[0] = dataAccess.AddParameter("@Charge_No", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = newCharge_No;
                    cs.Parameters[1] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                    cs.Parameters[1].Value = shopSales.CustomerId;
                    cs.Parameters[2] = dataAccess.AddParameter("@Charge_Date", DataAccess.DataType.DateTime);
                    cs.Parameters[2].Value = shopSales.SalesDate;
                    cs.Parameters[3] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                    cs.Parameters[3].Value = shopSales.CreateVipFee;
                    cs.Parameters[4] = dataAccess.AddParameter("@Remarks", DataAccess.DataType.Var);
                    cs.Parameters[4].Value = shopSales.NewVip;
                    cs.Parameters[5] = dataAccess.AddParameter("@Operator", DataAccess.DataType.Var);
                    cs.Parameters[5].Value = shopSales.UserId;
                    cs.Parameters[6] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.Var);
                    cs.Parameters[6].Value = shopSales.ManualId;
                    cs.Parameters[7] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[7].Value = checkId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                #endregion

                #region 保存vip积分明细与单据的关系
                // For a newly opened card, an existing '新增' grade-change row is tied to this
                // document. If none exists, one is created from CustomerVip with the current grade
                // as both old and new.
                if (!string.IsNullOrEmpty(shopSales.NewVip))
                {

                    string sql = @"IF EXISTS(SELECT 0 FROM VipGradeChangeList WHERE Vip=@vip AND Remark='新增')
                                    UPDATE VipGradeChangeList SET CheckID=@CheckID WHERE Vip=@vip AND Remark='新增'
                                   ELSE
                                    INSERT INTO VipGradeChangeList(Vip,OldVipGrade,NewVipGrade,ChangeDate,Remark,CheckID)
                                    SELECT Vip,VipGrade,VipGrade,GETDATE(),'新增',@CheckID
                                    FROM CustomerVip a
                                    WHERE Vip=@vip
                                ";
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = sql;
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = shopSales.NewVip;
                    cs.Parameters[1] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[1].Value = checkId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                #endregion

                #region 自动生成配送单

                // Delivery orders are created only for type 1 or 2 sales without an incoming
                // RetailOrderID, when isRejectional is false and not every line is a return.
                if (string.IsNullOrEmpty(shopSales.RetailOrderID) && (hasPosSales || hasPosGive) && !isRejectional && !isAllReturn)
                {
                    string ksCustomerID = "";
                    // Store channel for the orders: the first KS2_Customer row with PlatformID 0.
                    string sqlKsCustomer = "SELECT TOP 1 KSCustomer_ID FROM KS2_Customer WHERE PlatformID=0";
                    ksCustomerID = Torvoza.Core.ConvertService.ConvertToString(dataAccess.NewCommand(sqlKsCustomer, dataAccess.Connection, dbTransaction).ExecuteScalar());

                    //收货人信息
                    string receiverName = string.Empty;
                    string receiverState = string.Empty;
                    string receiverCity = string.Empty;
                    string receiverDistrict = string.Empty;
                    string receiverAddress = string.Empty;
                    string receiverZip = string.Empty;
                    string receiverMobile = string.Empty;
                    string receiverPhone = string.Empty;
                    decimal postFee = 0.0M;
                    // Receiver details come from the first row of ReceiverInfo in ExtDataSet.
                    // Without that table or row they stay empty and PostFee stays 0.
                    if ((hasPosSales || hasPosGive) && (shopSales.ExtDataSet != null && shopSales.ExtDataSet.Tables.Contains("ReceiverInfo")))
                    {
                        DataTable dtReceiver = shopSales.ExtDataSet.Tables["ReceiverInfo"];
                        if (dtReceiver.Rows.Count >= 1)
                        {
                            DataRow drReceiver = dtReceiver.Rows[0];
                            receiverName = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverName"]);
                            receiverState = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverState"]);
                            receiverCity = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverCity"]);
                            receiverDistrict = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverDistrict"]);
                            receiverAddress = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverAddress"]);
                            receiverZip = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverZip"]);
                            receiverMobile = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverMobile"]);
                            receiverPhone = Torvoza.Core.ConvertService.ConvertToString(drReceiver["ReceiverPhone"]);
                            postFee = Torvoza.Core.ConvertService.ConvertToDecimal(drReceiver["PostFee"]);
                        }
                    }

                    //赠送时使用门店地址
                    string shopState = string.Empty;
                    string shopCity = string.Empty;
                    string shopDistrict = string.Empty;
                    string shopAddress = string.Empty;
                    string shopZip = string.Empty;
                    string shopPhone = string.Empty;
                    decimal shopPostFee = 0.0M;
                    // For gifts the order ships to the store, so the address fields come from the
                    // Customer row and the post fee is 0.
                    if (hasPosGive)
                    {
                        string sqlShop = "SELECT Province,City,Address,Tel1,Keyman,Zipcode,District FROM Customer WHERE Customer_ID=@Customer_ID";
                        DataAccess.CommandStruct csShop = new DataAccess.CommandStruct();
                        csShop.CommandType = CommandType.Text;
                        csShop.CommandText = sqlShop;
                        csShop.Parameters = new IDataParameter[1];
                        csShop.Parameters[0] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                        csShop.Parameters[0].Value = shopSales.CustomerId;
                        DataSet dsShop = new DataSet();
                        dataAccess.NewDataAdapater(dataAccess.NewCommand(csShop, dataAccess.Connection, dbTransaction)).Fill(dsShop);
                        DataTable dtShop = dsShop.Tables[0];
                        if (dtShop.Rows.Count >= 1)
                        {
                            DataRow drShop = dtShop.Rows[0];
                            shopState = Torvoza.Core.ConvertService.ConvertToString(drShop["Province"]);
                            shopCity = Torvoza.Core.ConvertService.ConvertToString(drShop["City"]);
                            shopDistrict = Torvoza.Core.ConvertService.ConvertToString(drShop["District"]);
                            shopAddress = Torvoza.Core.ConvertService.ConvertToString(drShop["Address"]);
                            shopZip = Torvoza.Core.ConvertService.ConvertToString(drShop["Zipcode"]);
                            shopPhone = Torvoza.Core.ConvertService.ConvertToString(drShop["Tel1"]);
                            shopPostFee = 0M;
                        }
                    }

                    //按仓库与销售类型拆分订单
                    string sqlOrder = string.Format("SELECT DISTINCT Warehouse_No,SaleTypeID FROM [{0}] WHERE SaleTypeID IN(1,2) And (Warehouse_No <>'' OR Warehouse_No<>null) ", tmpCheckGoodsTable);
                    DataSet dsWarehouse = new DataSet();
                    DataAccess.CommandStruct csWarehouse = new DataAccess.CommandStruct();
                    csWarehouse.CommandType = CommandType.Text;
                    csWarehouse.CommandText = sqlOrder;
                    dataAccess.NewDataAdapater(dataAccess.NewCommand(csWarehouse, dataAccess.Connection, dbTransaction)).Fill(dsWarehouse);
                    DataTable dtWarehouse = dsWarehouse.Tables[0];

                    //订单号
                    string orderPrefix = "O" + zone.PadRight(3, '0');
                    // The prefix is quote-escaped before it is embedded in the LIKE pattern.
                    sqlOrder = string.Format("SELECT SUBSTRING(MAX(RetailOrderID),5,20) FROM KS2_RetailOrder WHERE RetailOrderID LIKE '{0}%'", orderPrefix.Replace("'", "''"));
                    int orderNo = Torvoza.Core.ConvertService.ConvertToInt(dataAccess.NewCommand(sqlOrder, dataAccess.Connection, dbTransaction).ExecuteScalar());

                    // Logistics id and express type come from the KS2_Customer row named by the
                    // KS2_AllChannelO2oKsCustomerID option and are read once for all orders.
                    string o2oKsCustomerID = Torvoza.Core.ConvertService.ConvertToString(new GenericBusiness().GetOptions("KS2_AllChannelO2oKsCustomerID")).Replace("'", "''");
                    sqlOrder = "SELECT LogisticsID FROM KS2_Customer WHERE KSCustomer_ID='" + o2oKsCustomerID + "'";
                    string logisticsID = Torvoza.Core.ConvertService.ConvertToString(dataAccess.NewCommand(sqlOrder, dataAccess.Connection, dbTransaction).ExecuteScalar());
                    sqlOrder = "SELECT a.EExpressType FROM KS2_Customer a WHERE a.KSCustomer_ID='" + o2oKsCustomerID + "'";
                    string eExpressType = Torvoza.Core.ConvertService.ConvertToString(dataAccess.NewCommand(sqlOrder, dataAccess.Connection, dbTransaction).ExecuteScalar());

                    foreach (DataRow drWarehouse in dtWarehouse.Rows)
                    {
                        // orderNo is incremented before use, so the first order gets the highest
                        // existing number plus 1.
                        orderNo++;
                        string warehouseNo = Torvoza.Core.ConvertService.ConvertToString(drWarehouse["Warehouse_No"]);
                        int saleTypeID = Torvoza.Core.ConvertService.ConvertToInt(drWarehouse["SaleTypeID"]);
                        string orderReceiverName = receiverName;
                        string orderState = receiverState;
                        string orderCity = receiverCity;
                        string orderDistrict = receiverDistrict;
                        string orderAddress = receiverAddress;
                        string orderZip = receiverZip;
                        string orderMobile = receiverMobile;
                        string orderPhone = receiverPhone;
                        decimal orderPostFee = postFee;
                        // Gift orders (sale type 2) take the store's address, phone and zero post
                        // fee but keep the receiver name and mobile from ReceiverInfo.
                        if (saleTypeID == 2)
                        {
                            orderState = shopState;
                            orderCity = shopCity;
                            orderDistrict = shopDistrict;
                            orderAddress = shopAddress;
                            orderZip = shopZip;
                            orderPhone = shopPhone;
                            orderPostFee = shopPostFee;
                        }
                        string newRetailOrderID = orderPrefix + orderNo.ToString().PadLeft(11, '0');

                        // The order is inserted with OrderStatusID 3 and PaymentAmount 0; the
                        // amount is filled in once its goods are totalled.
                        sqlOrder = @"INSERT INTO KS2_RetailOrder(RetailOrderID,RetailOrderDate,PlatformID,OrderStatusID,KSCustomer_ID,
                                            PaymentAmount,PostFee,BuyerNo,ReceiverName,ReceiverState,ReceiverDistrict,ReceiverAddress,
                                            ReceiverZip,ReceiverMobile,ReceiverPhone,NoteTypeID,OperatorStatusID,CheckCustomer_ID,
                                            Warehouse_No,SaleTypeID,ReceiverCity,LogisticsID,Vip,EExpressType,BuyerRemark)
                                        VALUES(@RetailOrderID,@RetailOrderDate,@PlatformID,@OrderStatusID,@KSCustomer_ID,
                                            @PaymentAmount,@PostFee,@BuyerNo,@ReceiverName,@ReceiverState,@ReceiverDistrict,@ReceiverAddress,
                                            @ReceiverZip,@ReceiverMobile,@ReceiverPhone,@NoteTypeID,@OperatorStatusID,@Customer_ID,
                                            @Warehouse_No,@SaleTypeID,@ReceiverCity,@LogisticsID,@Vip,@EExpressType,@BuyerRemark)";
                        DataAccess.CommandStruct csOrder = new DataAccess.CommandStruct();
                        csOrder.CommandText = sqlOrder;
                        csOrder.CommandType = CommandType.Text;
                        csOrder.Parameters = new IDataParameter[25];
                        csOrder.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csOrder.Parameters[0].Value = newRetailOrderID;
                        csOrder.Parameters[1] = dataAccess.AddParameter("@RetailOrderDate", DataAccess.DataType.DateTime);
                        csOrder.Parameters[1].Value = shopSales.SalesTime;
                        csOrder.Parameters[2] = dataAccess.AddParameter("@PlatformID", DataAccess.DataType.Int);
                        csOrder.Parameters[2].Value = 0;
                        csOrder.Parameters[3] = dataAccess.AddParameter("@OrderStatusID", DataAccess.DataType.Int);
                        csOrder.Parameters[3].Value = 3;
                        csOrder.Parameters[4] = dataAccess.AddParameter("@KSCustomer_ID", DataAccess.DataType.Var);
                        csOrder.Parameters[4].Value = ksCustomerID;
                        csOrder.Parameters[5] = dataAccess.AddParameter("@PaymentAmount", DataAccess.DataType.Currency);
                        csOrder.Parameters[5].Value = 0;
                        csOrder.Parameters[6] = dataAccess.AddParameter("@PostFee", DataAccess.DataType.Currency);
                        csOrder.Parameters[6].Value = orderPostFee;
                        csOrder.Parameters[7] = dataAccess.AddParameter("@BuyerNo", DataAccess.DataType.Var);
                        csOrder.Parameters[7].Value = "";
                        csOrder.Parameters[8] = dataAccess.AddParameter("@ReceiverName", DataAccess.DataType.Var);
                        csOrder.Parameters[8].Value = orderReceiverName;
                        csOrder.Parameters[9] = dataAccess.AddParameter("@ReceiverState", DataAccess.DataType.Var);
                        csOrder.Parameters[9].Value = orderState;
                        csOrder.Parameters[10] = dataAccess.AddParameter("@ReceiverDistrict", DataAccess.DataType.Var);
                        csOrder.Parameters[10].Value = orderDistrict;
                        csOrder.Parameters[11] = dataAccess.AddParameter("@ReceiverAddress", DataAccess.DataType.Var);
                        csOrder.Parameters[11].Value = orderAddress;
                        csOrder.Parameters[12] = dataAccess.AddParameter("@ReceiverZip", DataAccess.DataType.Var);
                        csOrder.Parameters[12].Value = orderZip;
                        csOrder.Parameters[13] = dataAccess.AddParameter("@ReceiverMobile", DataAccess.DataType.Var);
                        csOrder.Parameters[13].Value = orderMobile;
                        csOrder.Parameters[14] = dataAccess.AddParameter("@ReceiverPhone", DataAccess.DataType.Var);
                        csOrder.Parameters[14].Value = orderPhone;
                        csOrder.Parameters[15] = dataAccess.AddParameter("@NoteTypeID", DataAccess.DataType.Int);
                        csOrder.Parameters[15].Value = 1;
                        csOrder.Parameters[16] = dataAccess.AddParameter("@OperatorStatusID", DataAccess.DataType.Int);
                        csOrder.Parameters[16].Value = 0;
                        csOrder.Parameters[17] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                        csOrder.Parameters[17].Value = shopSales.CustomerId;
                        csOrder.Parameters[18] = dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.Var);
                        csOrder.Parameters[18].Value = warehouseNo;
                        csOrder.Parameters[19] = dataAccess.AddParameter("@SaleTypeID", DataAccess.DataType.Int);
                        csOrder.Parameters[19].Value = saleTypeID;
                        csOrder.Parameters[20] = dataAccess.AddParameter("@ReceiverCity", DataAccess.DataType.Var);
                        csOrder.Parameters[20].Value = orderCity;
                        csOrder.Parameters[21] = dataAccess.AddParameter("@LogisticsID", DataAccess.DataType.Var);
                        csOrder.Parameters[21].Value = logisticsID;
                        csOrder.Parameters[22] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                        csOrder.Parameters[22].Value = Torvoza.Core.ConvertService.ConvertToString(shopSales.VipId);
                        csOrder.Parameters[23] = dataAccess.AddParameter("@EExpressType", DataAccess.DataType.Var);
                        csOrder.Parameters[23].Value = eExpressType;
                        csOrder.Parameters[24] = dataAccess.AddParameter("@BuyerRemark", DataAccess.DataType.Var);
                        csOrder.Parameters[24].Value = shopSales.Remark;
                        dataAccess.NewCommand(csOrder, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                        //订单货品
                        sqlOrder = string.Format(@"INSERT INTO KS2_RetailOrderGoods(RetailOrderID,BarCode,Goods_No,WebGoodsName,ColorID,Long,Size,Quantity,UnitPrice,DiscountPrice,Discount,TotalFee)
                                        SELECT @RetailOrderID,a.Barcode,a.Goods_No,g.Goods_Name,a.ColorID,a.Long,a.Size,SUM(Quantity),a.RetailPrice,a.DiscountPrice,a.Discount,SUM(a.DiscountAmount)
                                        FROM [{0}] a
                                            LEFT JOIN Goods g ON a.Goods_No=g.Goods_No
                                        WHERE Warehouse_No=@Warehouse_No AND SaleTypeID=@SaleTypeID
                                        GROUP BY a.Barcode,a.Goods_No,g.Goods_Name,a.ColorID,a.Long,a.Size,a.RetailPrice,a.DiscountPrice,a.Discount
                                        ", tmpCheckGoodsTable);
                        // Order goods are the raw lines of this warehouse and sale type, grouped
                        // by barcode, goods, colour, length, size and prices, with Quantity summed
                        // and DiscountAmount summed as TotalFee.
                        DataAccess.CommandStruct csOrderGoods = new DataAccess.CommandStruct();
                        csOrderGoods.CommandText = sqlOrder;
                        csOrderGoods.CommandType = CommandType.Text;
                        csOrderGoods.Parameters = new IDataParameter[3];
                        csOrderGoods.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csOrderGoods.Parameters[0].Value = newRetailOrderID;
                        csOrderGoods.Parameters[1] = dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.Var);
                        csOrderGoods.Parameters[1].Value = warehouseNo;
                        csOrderGoods.Parameters[2] = dataAccess.AddParameter("@SaleTypeID", DataAccess.DataType.Int);
                        csOrderGoods.Parameters[2].Value = saleTypeID;
                        dataAccess.NewCommand(csOrderGoods, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                        //订单金额
                        decimal orderAmount = 0.0M;
                        // The order amount is the sum of DiscountAmount over the same raw lines,
                        // matching the TotalFee values just inserted.
                        sqlOrder = string.Format("SELECT SUM(DiscountAmount) FROM [{0}] WHERE Warehouse_No=@Warehouse_No AND SaleTypeID=@SaleTypeID", tmpCheckGoodsTable);
                        DataAccess.CommandStruct csOrderAmount = new DataAccess.CommandStruct();
                        csOrderAmount.CommandText = sqlOrder;
                        csOrderAmount.CommandType = CommandType.Text;
                        csOrderAmount.Parameters = new IDataParameter[2];
                        csOrderAmount.Parameters[0] = dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.Var);
                        csOrderAmount.Parameters[0].Value = warehouseNo;
                        csOrderAmount.Parameters[1] = dataAccess.AddParameter("@SaleTypeID", DataAccess.DataType.Int);
                        csOrderAmount.Parameters[1].Value = saleTypeID;
                        orderAmount = Torvoza.Core.ConvertService.ConvertToDecimal(dataAccess.NewCommand(csOrderAmount, dataAccess.Connection, dbTransaction).ExecuteScalar());

                        // PaymentAmount becomes the goods total plus the PostFee already stored on
                        // the order.
                        sqlOrder = "UPDATE KS2_RetailOrder SET PaymentAmount=@Amount+PostFee WHERE RetailOrderID=@RetailOrderID";
                        DataAccess.CommandStruct csOrderPay = new DataAccess.CommandStruct();
                        csOrderPay.CommandText = sqlOrder;
                        csOrderPay.CommandType = CommandType.Text;
                        csOrderPay.Parameters = new IDataParameter[2];
                        csOrderPay.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csOrderPay.Parameters[0].Value = newRetailOrderID;
                        csOrderPay.Parameters[1] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                        csOrderPay.Parameters[1].Value = orderAmount;
                        dataAccess.NewCommand(csOrderPay, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                        //回写销售单货品的订单号
                        sqlOrder = string.Format(@"UPDATE {0}Goods SET RetailOrderID=@RetailOrderID 
                                                        WHERE CheckID=@CheckID AND Warehouse_No=@Warehouse_No AND SaleTypeID=@SaleTypeID", checkTableName);
                        // The new order id is written back onto this document's goods lines of the
                        // same warehouse and sale type.
                        DataAccess.CommandStruct csCheckGoodsOrder = new DataAccess.CommandStruct();
                        csCheckGoodsOrder.CommandText = sqlOrder;
                        csCheckGoodsOrder.CommandType = CommandType.Text;
                        csCheckGoodsOrder.Parameters = new IDataParameter[4];
                        csCheckGoodsOrder.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csCheckGoodsOrder.Parameters[0].Value = newRetailOrderID;
                        csCheckGoodsOrder.Parameters[1] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                        csCheckGoodsOrder.Parameters[1].Value = checkId;
                        csCheckGoodsOrder.Parameters[2] = dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.Var);
                        csCheckGoodsOrder.Parameters[2].Value = warehouseNo;
                        csCheckGoodsOrder.Parameters[3] = dataAccess.AddParameter("@SaleTypeID", DataAccess.DataType.Int);
                        csCheckGoodsOrder.Parameters[3].Value = saleTypeID;
                        dataAccess.NewCommand(csCheckGoodsOrder, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                        //订单分成店铺
                        sqlOrder = @"INSERT INTO KS2_RetailOrderCustomer(RetailOrderID,Customer_ID,Scale)
                                        SELECT @RetailOrderID,Customer_ID,Scale
                                        FROM KS2_CustomerAdd
                                        WHERE KSCustomer_Id='0'
                                       ";
                        // Share rows for the new order are copied from the KS2_CustomerAdd entries
                        // with KSCustomer_Id '0'.
                        DataAccess.CommandStruct csOrderCustomer = new DataAccess.CommandStruct();
                        csOrderCustomer.CommandText = sqlOrder;
                        csOrderCustomer.CommandType = CommandType.Text;
                        csOrderCustomer.Parameters = new IDataParameter[1];
                        csOrderCustomer.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        csOrderCustomer.Parameters[0].Value = newRetailOrderID;
                        dataAccess.NewCommand(csOrderCustomer, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }

                #endregion

                //退货时关闭原订单
                if ((string.IsNullOrEmpty(shopSales.RetailOrderID) && (hasPosSales || hasPosGive) && !isRejectional) & hasReturn)
                {
                    // The original order is closed (OrderStatusID 9, OperatorStatusID 6) only when
                    // origRetailOrderID is known and the sale is type 1 or 2, contains return
                    // lines, has no incoming RetailOrderID and isRejectional is false.
                    if (!string.IsNullOrEmpty(origRetailOrderID))
                    {
                        strSaleType.Length = 0;
                        strSaleType.AppendLine("UPDATE KS2_RetailOrder SET OperatorStatusID = 6 ");
                        strSaleType.AppendLine("      ,OrderStatusID = 9 ");
                        strSaleType.AppendLine("WHERE RetailOrderID = @RetailOrderID");
                        DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                        cs.CommandType = CommandType.Text;
                        cs.CommandText = strSaleType.ToString();
                        cs.Parameters = new IDataParameter[1];
                        cs.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                        cs.Parameters[0].Value = origRetailOrderID;
                        dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                    }
                }

                //订单已核销
                if (!string.IsNullOrEmpty(shopSales.RetailOrderID))
                {
                    // Selling against an existing order sets that order's OrderStatusID to 5.
                    string sql = "UPDATE KS2_RetailOrder SET OrderStatusID=5 WHERE RetailOrderID=@RetailOrderID";
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = sql;
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = shopSales.RetailOrderID;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //已发货订单退货时生成退货申请
                if (isAllReturn && !string.IsNullOrWhiteSpace(origRetailOrderID))
                {
                    // When every line is a return and the original order is known, each distinct
                    // order on the raw lines whose OperatorStatusID is 5 gets a return
                    // application. The applied price is the line's DiscountPrice and the reason is
                    // its Explain.
                    strSaleType.Clear();
                    strSaleType.AppendLine("SELECT DISTINCT A.RetailOrderID ");
                    strSaleType.AppendLine(" FROM [" + tmpCheckGoodsTable + "] A");
                    // The raw lines carry the RetailOrderID supplied on each detail;
                    // OperatorStatusID 5 on that order decides whether it gets an application.
                    strSaleType.AppendLine(" INNER JOIN KS2_RetailOrder B ON A.RetailOrderID=B.RetailOrderID AND B.OperatorStatusID=5");
                    strSaleType.AppendLine(" WHERE 1=1");
                    strSaleType.AppendLine(" AND ISNULL(A.RetailOrderID,'')<>''");
                    DataAccess.CommandStruct csRetailOrder = new DataAccess.CommandStruct();
                    csRetailOrder.CommandType = CommandType.Text;
                    csRetailOrder.CommandText = strSaleType.ToString();
                    DataSet dsRetailOrder = new DataSet();
                    dataAccess.NewDataAdapater(dataAccess.NewCommand(csRetailOrder, dataAccess.Connection, dbTransaction)).Fill(dsRetailOrder);
                    if (dsRetailOrder != null && dsRetailOrder.Tables.Count > 0)
                    {
                        foreach (DataRow drRetailOrder in dsRetailOrder.Tables[0].Rows)
                        {
                            string retailOrderID = Torvoza.Core.ConvertService.ConvertToString(drRetailOrder["RetailOrderID"]);
                            if (string.IsNullOrWhiteSpace(retailOrderID)) continue;

                            // Return-application numbers use prefix R and no customer, through the
                            // transaction-bound GetNewBillNo.
                            string renoticeApplyID = GetNewBillNo(dataAccess, dbTransaction, "R", "KS2_RenoticeApply", "RenoticeApplyID", "");
                            strSaleType.Clear();
                            strSaleType.AppendLine("INSERT INTO KS2_RenoticeApply (RenoticeApplyID,RetailOrderID,CheckID,ApplyDate,InputDate,Operator,[Status],Customer_Id,Warehouse_No) ");
                            strSaleType.AppendLine(" VALUES (@RenoticeApplyID, @RetailOrderID,@CheckID,GETDATE(),GETDATE(), @Operator ,@Status,@Customer_Id,'' )");
                            strSaleType.AppendLine("INSERT INTO KS2_RenoticeApplyGoods (RenoticeApplyID, Goods_No, ColorID, Long, Size, Quantity,ReturnReason,ReturnPrice,KSAutoID,Barcode)");
                            strSaleType.AppendLine(" SELECT @RenoticeApplyID");
                            strSaleType.AppendLine("     ,A.Goods_No,A.ColorID,A.Long,A.Size,A.Quantity,A.Explain,A.DiscountPrice,B.AutoID,B.BarCode ");
                            strSaleType.AppendLine("FROM [" + tmpCheckGoodsTable + "] A ");
                            // Lines are matched to order goods by order, goods, colour, length and
                            // size to pick up the order line's AutoID and barcode. Raw lines
                            // without such a match are left out of the application goods.
                            strSaleType.AppendLine("INNER JOIN KS2_RetailOrderGoods B ON A.RetailOrderID=B.RetailOrderID AND A.Goods_No=B.Goods_No AND A.ColorID=B.ColorID AND A.Long=B.Long");
                            strSaleType.AppendLine("       AND A.Size=B.Size");
                            strSaleType.AppendLine("WHERE A.RetailOrderID = @RetailOrderID");
                            IDataParameter[] renoticeParameters = new IDataParameter[6];
                            renoticeParameters[0] = dataAccess.AddParameter("@RenoticeApplyID", DataAccess.DataType.Var);
                            renoticeParameters[0].Value = renoticeApplyID;
                            renoticeParameters[1] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.Var);
                            renoticeParameters[1].Value = retailOrderID;
                            renoticeParameters[2] = dataAccess.AddParameter("@Operator", DataAccess.DataType.Var);
                            renoticeParameters[2].Value = shopSales.UserId;
                            renoticeParameters[3] = dataAccess.AddParameter("@Status", DataAccess.DataType.Int);
                            renoticeParameters[3].Value = 1;
                            renoticeParameters[4] = dataAccess.AddParameter("@Customer_Id", DataAccess.DataType.Var);
                            renoticeParameters[4].Value = shopSales.CustomerId;
                            renoticeParameters[5] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                            renoticeParameters[5].Value = checkId;
                            DataAccess.CommandStruct csRenotice = new DataAccess.CommandStruct();
                            csRenotice.CommandText = strSaleType.ToString();
                            csRenotice.Parameters = renoticeParameters;
                            csRenotice.CommandType = CommandType.Text;
                            dataAccess.NewCommand(csRenotice, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                        }
                    }
                }

                //返现金额生成会员加值单
                if (giveBackMoney != 0)
                {
                    // Cashback becomes a posted VipAddValue record whose Manual_ID is this
                    // document, plus a VipAddValuePayment row with the same payment and amount.
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("INSERT INTO VipAddValue(VipAddValueID,Manual_ID,VipAddValue_Date,Operator,Input_Date,Remark");
                    strSaleType.AppendLine("     ,Vip,Payment,Amount,Customer_ID,Posted,PostedDate,PostUser)");
                    // The date fields use CONVERT(CHAR(10), GETDATE(), 120), the server's current
                    // date as yyyy-mm-dd.
                    strSaleType.AppendLine("VALUES(@VipAddValueID,'" + checkId + "',CONVERT(CHAR(10),GETDATE(),120),@UserNo,CONVERT(CHAR(10),GETDATE(),120),@Remark");
                    strSaleType.AppendLine("     ,@Vip,@Payment,@Amount,@Customer_ID,1,CONVERT(CHAR(10),GETDATE(),120),@UserNo)");
                    strSaleType.AppendLine(" INSERT INTO VipAddValuePayment( VipAddValueID, PaymentID, Amount) VALUES(@VipAddValueID,@Payment,@Amount)");
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = strSaleType.ToString();
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[7];
                    cs.Parameters[0] = dataAccess.AddParameter("@VipAddValueID", DataAccess.DataType.Var);
                    // VipAddValueID comes from the static GenericBusiness.GetNewBillNo with prefix
                    // V.
                    cs.Parameters[0].Value = GenericBusiness.GetNewBillNo("V", "VipAddValue", "VipAddValueID", shopSales.CustomerId);
                    cs.Parameters[1] = dataAccess.AddParameter("@UserNo", DataAccess.DataType.Var);
                    cs.Parameters[1].Value = shopSales.UserId;
                    cs.Parameters[2] = dataAccess.AddParameter("@Remark", DataAccess.DataType.Var);
                    cs.Parameters[2].Value = string.Format("从核销单[{0}]生成", checkId);
                    cs.Parameters[3] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                    cs.Parameters[3].Value = shopSales.VipId;
                    cs.Parameters[4] = dataAccess.AddParameter("@Payment", DataAccess.DataType.Var);
                    cs.Parameters[4].Value = rounPaymentID;
                    cs.Parameters[5] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Currency);
                    // Rounding half away from zero applies when the matched promotion's
                    // DecimalRound is '1': 12.5 gives 13, -12.5 gives -13, and 12.49 gives 12.
                    if (isDecimalRound)
                    {
                        if (giveBackMoney >= 0) giveBackMoney = (int)(giveBackMoney + Convert.ToDecimal(0.5));
                        else giveBackMoney = (int)(giveBackMoney + Convert.ToDecimal(-0.5));
                    }
                    cs.Parameters[5].Value = giveBackMoney;
                    cs.Parameters[6] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.Var);
                    cs.Parameters[6].Value = shopSales.CustomerId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //生成退货代用券
                if (shopSales.Money3 > 0)
                {
                    // A positive Money3 calls pn_CreateTokenColil with this document and the
                    // amount; zero or a negative amount creates no voucher.
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = "pn_CreateTokenColil";
                    cs.CommandType = CommandType.StoredProcedure;
                    cs.Parameters = new IDataParameter[2];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    cs.Parameters[1] = dataAccess.AddParameter("@ReturnAmount", DataAccess.DataType.Currency);
                    cs.Parameters[1].Value = shopSales.Money3;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                #region 如果是vip消费则生成朋友推荐积分
                // Friend-recommend points are considered for any sale with a VIP.
                // Cust_VipRecommendOptions picks the mode, Cust_VipRecommendPercent the rate and
                // Cust_VipRecommendReturn whether returns may take points back.
                if (!string.IsNullOrEmpty(shopSales.VipId))
                {
                    // The VIP id with its quotes doubled is embedded in several SQL texts below.
                    string vipIdText = shopSales.VipId.Replace("'", "''");
                    string addIntegeralType = new GenericBusiness().GetCustomerOptions(shopSales.CustomerId, "Cust_VipRecommendOptions");
                    string recomPercent = new GenericBusiness().GetCustomerOptions(shopSales.CustomerId, "Cust_VipRecommendPercent");
                    string isReturnIntegral = new GenericBusiness().GetCustomerOptions(shopSales.CustomerId, "Cust_VipRecommendReturn");
                    // A '0' is prefixed before conversion, so an empty percent becomes 0 and '.1'
                    // becomes 0.1.
                    decimal recomRate = Torvoza.Core.ConvertService.ConvertToDecimal("0" + recomPercent);

                    //推荐卡 
                    strSaleType.Clear();
                    // The recommending card is read from CustomerVip; nothing further happens
                    // unless both a mode and a recommending card are present.
                    strSaleType.AppendLine("SELECT ISNULL(RecomCardNo,'') AS RecomCardNo");
                    strSaleType.AppendLine("FROM CustomerVip ");
                    strSaleType.AppendLine("WHERE Vip = '" + vipIdText + "'");
                    string recomCardNo = Torvoza.Core.ConvertService.ConvertToString(dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteScalar());

                    if (!string.IsNullOrEmpty(addIntegeralType) && !string.IsNullOrEmpty(recomCardNo))
                    {
                        string recomCardNoText = recomCardNo.Replace("'", "''");
                        //查询本单消费便分数
                        strSaleType.Clear();
                        // integral is the sum of line Integral of this document as seen through
                        // vn_CheckGoods; a negative sum triggers the return check below.
                        strSaleType.AppendLine(";WITH cteTotalIntegral");
                        strSaleType.AppendLine("AS (");
                        strSaleType.AppendLine("    SELECT '" + recomCardNoText + "' AS VIP, CheckID,SUM(ISNULL(Integral,0)) AS Total ");
                        strSaleType.AppendLine("    FROM vn_CheckGoods A ");
                        strSaleType.AppendLine("    WHERE CheckID = '" + checkId + "'");
                        strSaleType.AppendLine("    GROUP BY A.CheckID");
                        strSaleType.AppendLine(")");
                        strSaleType.AppendLine("SELECT Total  ");
                        strSaleType.AppendLine("FROM cteTotalIntegral ");
                        decimal integral = Torvoza.Core.ConvertService.ConvertToDecimal(dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteScalar());

                        //判断当前是否退货
                        bool rejection = false;
                        if (integral < 0)
                        {
                            strSaleType.Clear();
                            strSaleType.AppendLine("SELECT COUNT(1) ");
                            strSaleType.AppendLine("FROM vn_Check A ");
                            // For a negative sum, rejection becomes true if any vn_Check document
                            // has PaymentWay1 and Vip_Card matching a VipRecommendLog CheckID and
                            // SourceVip. The count is not limited to this document.
                            strSaleType.AppendLine("WHERE EXISTS(SELECT 1 FROM VipRecommendLog B WHERE A.PaymentWay1 = B.CheckID AND A.Vip_Card = B.SourceVip)");
                            if (dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteScalar().ToString() != "0")
                            {
                                rejection = true;
                            }
                        }

                        //允许退积分
                        bool canReturnIntegral = (isReturnIntegral == "1");
                        //生成朋友推荐积分
                        string fNum = string.Empty;
                        // Mode '1' writes nothing. Modes '2' and '3' both take a VipAddIntegral
                        // number first and build a batch that stores the recommender's share and a
                        // VipRecommendLog row.
                        switch (addIntegeralType.ToString().Trim())
                        {
                            case "1":
                                break;
                            case "2":
                                fNum = GenericBusiness.GetNewBillNo("V", "VipAddIntegral", "VipAddIntegralID", "");
                                strSaleType.Clear();

                                // In mode 2 a sale that is not a rejection wraps the batch in IF
                                // NOT EXISTS, so a pair of source and recommending VIPs is
                                // rewarded once. A rejection runs the batch without the guard.
                                if (!rejection)        //积分可能出现大额度退单，此处只处理正常单据的额外赠送,且没有对应过
                                {
                                    strSaleType.AppendLine("IF NOT EXISTS(SELECT 1 FROM VipRecommendLog WHERE SourceVip = '" + vipIdText + "' AND RecommVip = '" + recomCardNoText + "' )");
                                    strSaleType.AppendLine("BEGIN ");
                                }
                                strSaleType.AppendLine("     ;WITH cteTotalIntegral");
                                strSaleType.AppendLine("     AS (");
                                // Reward = ROUND(SUM(Integral) × rate, 0); for example 245 points
                                // at 0.1 give 25 after rounding 24.5. VipAddIntegral is inserted
                                // only when the total is not 0, but the VipRecommendLog row is
                                // written from the same data either way.
                                strSaleType.AppendLine("         SELECT '" + recomCardNoText + "' AS VIP, CheckID,ROUND(SUM(Integral) * " + recomRate.ToString() + ",0) AS Total ");
                                strSaleType.AppendLine("         FROM vn_CheckGoods A ");
                                strSaleType.AppendLine("         WHERE CheckID = '" + checkId + "'");
                                strSaleType.AppendLine("         GROUP BY CheckID ");
                                strSaleType.AppendLine("     )");
                                strSaleType.AppendLine("     SELECT * INTO #A FROM cteTotalIntegral");
                                strSaleType.AppendLine("     INSERT INTO VipAddIntegral(VipAddIntegralID,VipAddIntegral_Date,Manual_ID,VIP,Payment,Integral,Operator,Input_Date,PostUser,PostedDate,Posted,Remark)");
                                strSaleType.AppendLine("     SELECT '" + fNum + "',A.CheckDate,A.CheckID,B.Vip, '自动生成', B.Total,A.Operator,A.Input_Date,A.PostUser,A.PostedDate,A.Posted,A.CheckID");
                                strSaleType.AppendLine("     FROM vn_Check A ");
                                strSaleType.AppendLine("     INNER JOIN #A B ON A.CheckID = B.CheckID ");
                                strSaleType.AppendLine("     WHERE A.CheckID = '" + checkId + "'");
                                strSaleType.AppendLine("     AND B.Total <> 0 ");
                                strSaleType.AppendLine("     INSERT INTO VipRecommendLog(SourceVip,RecommVip,CheckID,VipAddIntegralID,Integral)");
                                strSaleType.AppendLine("     SELECT '" + vipIdText + "', Vip, CheckID,'" + fNum + "',Total");
                                strSaleType.AppendLine("     FROM #A");
                                strSaleType.AppendLine("     ");
                                if (!rejection)        //积分可能出现大额度退单，此处只处理正常单据的额外赠送
                                {
                                    strSaleType.AppendLine("END");
                                }

                                // When returns may not take points back and this is a rejection,
                                // the batch is replaced by an SQL comment, so nothing is written,
                                // although fNum already holds a number.
                                if (!canReturnIntegral && rejection)        //不允许退单
                                {
                                    strSaleType.Clear();
                                    strSaleType.AppendLine(" -- 不允许退积分");
                                }
                                dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                                break;
                            // Mode 3 runs the same batch on every qualifying sale, with no
                            // once-per-pair guard.
                            case "3":
                                fNum = GenericBusiness.GetNewBillNo("V", "VipAddIntegral", "VipAddIntegralID", "");

                                strSaleType.Clear();
                                strSaleType.AppendLine(";WITH cteTotalIntegral");
                                strSaleType.AppendLine("AS (");
                                strSaleType.AppendLine("     SELECT '" + recomCardNoText + "' AS VIP, CheckID,ROUND(SUM(Integral) * " + recomRate.ToString() + ",0) AS Total ");
                                strSaleType.AppendLine("     FROM vn_CheckGoods A ");
                                strSaleType.AppendLine("     WHERE CheckID = '" + checkId + "'");
                                strSaleType.AppendLine("     GROUP BY CheckID ");
                                strSaleType.AppendLine(")");
                                strSaleType.AppendLine("SELECT * INTO #A FROM cteTotalIntegral");
                                strSaleType.AppendLine("");
                                strSaleType.AppendLine("INSERT INTO VipAddIntegral(VipAddIntegralID,VipAddIntegral_Date,Manual_ID,VIP,Payment,Integral,Operator,Input_Date,PostUser,PostedDate,Posted,Remark)");
                                strSaleType.AppendLine("SELECT '" + fNum + "',A.CheckDate,A.CheckID,B.Vip, '自动生成', B.Total,A.Operator,A.Input_Date,A.PostUser,A.PostedDate,A.Posted,A.CheckID");
                                strSaleType.AppendLine("FROM vn_Check A ");
                                strSaleType.AppendLine("INNER JOIN #A B ON A.CheckID = B.CheckID ");
                                strSaleType.AppendLine("WHERE A.CheckID = '" + checkId + "'");
                                strSaleType.AppendLine("AND B.Total <> 0 ");
                                strSaleType.AppendLine("INSERT INTO VipRecommendLog(SourceVip,RecommVip,CheckID,VipAddIntegralID,Integral)");
                                strSaleType.AppendLine("SELECT '" + vipIdText + "', Vip, CheckID,'" + fNum + "',Total");
                                strSaleType.AppendLine("FROM #A");
                                strSaleType.AppendLine("");

                                // Same replacement as in mode 2: a rejection with returns not
                                // allowed executes only the comment.
                                if (!canReturnIntegral && rejection)        //不允许退单
                                {
                                    strSaleType.Clear();
                                    strSaleType.AppendLine(" -- 不允许退积分");
                                }

                                dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                                break;
                            default:
                                break;
                        }

                        // fNum replaces any id from the friend-add procedure. Whenever a number
                        // was generated, it drives the post-commit exchange lookup and a
                        // memberPointsAdjustment task is queued, whether or not the batch inserted
                        // rows.
                        vipAddIntegralID = fNum;
                        
                        if (!string.IsNullOrEmpty(fNum))     //如果生成奖励，则需要考虑到支持 节日送积分
                        {

                            #region 放到中心任务
                            iTaskID = Torvoza.Central.Task.AddTask(dataAccess, dbTransaction, "memberPointsAdjustment", fNum, Torvoza.Central.Task.TaskType.General);
                            if (iTaskID > 0)
                            {
                                lstTaskID.Add(iTaskID);
                            }
                            #endregion
                        }
                    }
                }

                #endregion

                #region 订单积分暂存

                // When the document has type 1 or 2 lines and CheckRetailOrderIntegral exists,
                // those lines' points are copied there, zeroed on the goods lines, and the header
                // IntegralAmount is recomputed. This runs after p_VipUp, which has already
                // received the earlier total.
                if ((hasPosSales || hasPosGive) && generic.IsExistObject("CheckRetailOrderIntegral", "IsUserTable"))
                {
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    strSaleType.Length = 0;
                    // Only lines with SaleTypeID 1 or 2 are copied and zeroed; other lines keep
                    // their Integral.
                    strSaleType.AppendLine("INSERT [CheckRetailOrderIntegral](CheckGoodsID, CheckID, Goods_No, Quantity, Integral, RetailOrderID)");
                    strSaleType.AppendLine(string.Format("SELECT CheckGoodsID, CheckID, Goods_No, Quantity, Integral, RetailOrderID FROM [{0}Goods] WHERE CheckID = @CheckID AND (SaleTypeID = 1 Or SaleTypeID = 2)", checkTableName));
                    cs.CommandText = strSaleType.ToString();
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                    strSaleType.Length = 0;
                    strSaleType.AppendLine(string.Format("UPDATE [{0}Goods] SET Integral = 0 WHERE CheckID = @CheckID AND (SaleTypeID = 1 Or SaleTypeID = 2)", checkTableName));
                    cs = new DataAccess.CommandStruct();
                    cs.CommandText = strSaleType.ToString();
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                    // The header IntegralAmount is recomputed from the line points that remain
                    // after the zeroing.
                    strSaleType.Length = 0;
                    strSaleType.AppendLine("UPDATE A SET A.IntegralAmount=B.Integral");
                    strSaleType.AppendFormat("FROM [{0}] A INNER JOIN (SELECT CheckID,SUM(Integral) Integral FROM [{0}Goods]", checkTableName);
                    strSaleType.AppendLine();
                    strSaleType.AppendLine("WHERE CheckID=@CheckID GROUP BY CheckID) B ON A.CheckID=B.CheckID");
                    strSaleType.AppendLine("WHERE A.CheckID=@CheckID");
                    cs = new DataAccess.CommandStruct();
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = strSaleType.ToString();
                    cs.Parameters = new IDataParameter[1];
                    cs.Parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                #endregion

                //退货时作废原单回收的代用券
                if (!string.IsNullOrEmpty(shopSales.PaymentWay1))
                {
                    // On a return, vouchers issued against the original document (ReturnCheckID
                    // equal to its CheckID or to its Manual_ID) and not yet spent are marked
                    // Depose = 1.
                    string backCheckId = shopSales.PaymentWay1.Replace("'", "''");
                    strSaleType.Length = 0;
                    strSaleType.AppendLine(";WITH cteTokenCoil ");
                    strSaleType.AppendLine("AS (");
                    strSaleType.AppendLine("    SELECT A.TokenCoilID ");
                    strSaleType.AppendLine("    FROM TokenCoil A ");
                    // The original CheckID is compared directly with ReturnCheckID and also
                    // through the original header's Manual_ID in vn_Check.
                    strSaleType.AppendLine("    WHERE (A.ReturnCheckID = '" + backCheckId + "'");
                    strSaleType.AppendLine("    OR EXISTS(SELECT 1 FROM vn_Check B WHERE B.CheckID = '" + backCheckId + "' AND A.ReturnCheckID = B.Manual_ID))");
                    strSaleType.AppendLine("    AND ISNULL(A.ReturnCheckID,'') != '' ");
                    strSaleType.AppendLine("    AND ISNULL(A.CheckID,'') = '' ");
                    strSaleType.AppendLine(")");
                    strSaleType.AppendLine("UPDATE A SET A.Depose = 1 ");
                    strSaleType.AppendLine("FROM TokenCoil A ");
                    strSaleType.AppendLine("INNER JOIN cteTokenCoil B ON A.TokenCoilID = B.TokenCoilID ");
                    dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                //退货单回滚已使用的券
                if (isAllReturn && !string.IsNullOrWhiteSpace(shopSales.PaymentWay1))
                {
                    // Vouchers spent on the original document are released, with CheckID cleared
                    // and Depose set to 0. This happens only for an all-return against that
                    // document and only when both the customer option and the global option are
                    // true.
                    if (Common.ToBool(new GenericBusiness().GetCustomerOptions(shopSales.CustomerId, "Cust_PosReturnBillRollBackCoupon")))
                    {
                        if (Common.ToBool(generic.GetOptions("SaleGoodsByTokenCoilAllowReturn ")))
                        {
                            strSaleType.Length = 0;
                            strSaleType.AppendLine("UPDATE A SET A.CheckID = '', A.Depose = 0 ");
                            strSaleType.AppendLine("FROM TokenCoil A ");
                            strSaleType.AppendLine("WHERE A.CheckID = '" + shopSales.PaymentWay1.Replace("'", "''") + "'");
                            dataAccess.NewCommand(strSaleType.ToString(), dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                        }
                    }
                }

                // SalesId is set before the points-gift insert below, which reads
                // shopSales.SalesId as its Manual_ID.
                shopSales.SalesId = checkId;

                // level holds how many rows for this VIP on other documents carry the type-23
                // promotion; zero means this is the first such sale.
                var level = 0;
                DataAccess.CommandStruct command = new DataAccess.CommandStruct();
                command.CommandText = "-- 正在处理第23种促销方案.";
                command.CommandType = CommandType.Text;
                dataAccess.NewCommand(command, dataAccess.Connection, dbTransaction);

                #region 积分兑换券
                // Type-23 gifts need a VIP and the rule rows read before the transaction.
                if (!string.IsNullOrEmpty(shopSales.VipId))
                {
                    //23种促销类型
                    if (dtSommeText != null)
                    {
                        DataTable dtGmSpromoex = dtSommeText.Copy();
                        // The gift applies only when exactly one type-23 rule row was found and
                        // its IsFirstSale is true.
                        if (dtGmSpromoex.Rows.Count == 1)
                        {
                            if (Convert.ToBoolean(dtGmSpromoex.Rows[0]["IsFirstSale"]))
                            {
                                // Counts joined header and goods rows of this VIP's other
                                // documents that carry the same promotion, so any earlier use
                                // gives a non-zero count.
                                strSaleType.Length = 0;
                                strSaleType.AppendLine("SELECT COUNT(1) AS Qty");
                                strSaleType.AppendLine("FROM vn_Check A ");
                                strSaleType.AppendLine("INNER JOIN vn_CheckGoods B ON A.CheckID = B.CheckID ");
                                strSaleType.AppendLine("WHERE A.VIP_Card = @Vip ");
                                strSaleType.AppendLine("AND EXISTS(SELECT 1 FROM CheckSPromoEx EE WHERE A.CheckID = EE.CheckID AND EE.SPromoID = @SPromoID)");
                                strSaleType.AppendLine("AND A.CheckID <> @CheckID ");
                                command = new DataAccess.CommandStruct();
                                command.CommandText = strSaleType.ToString();
                                command.CommandType = CommandType.Text;

                                command.Parameters = new IDataParameter[3];
                                command.Parameters[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                                command.Parameters[0].Value = shopSales.VipId;
                                command.Parameters[1] = dataAccess.AddParameter("@SPromoID", DataAccess.DataType.Var);
                                command.Parameters[1].Value = dtGmSpromoex.Rows[0]["SPromoID"].ToString();
                                command.Parameters[2] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.Var);
                                command.Parameters[2].Value = checkId;
                                level = Convert.ToInt32(dataAccess.NewCommand(command, dataAccess.Connection, dbTransaction).ExecuteScalar());

                                if (level == 0)
                                {
                                    // A posted VIPAddIntegral record grants the rule's Integral
                                    // with payment '赠送', copying the operator and posting fields
                                    // from the new header, with the promotion id in Remark.
                                    string newVipAddIntegralID = GetNewBillNo(dataAccess, dbTransaction, "V", "VipAddIntegral", "VipAddIntegralID", shopSales.CustomerId);
                                    strSaleType.Length = 0;
                                    strSaleType.AppendLine("INSERT INTO VIPAddIntegral(VipAddIntegralID,VipAddIntegral_Date,Manual_ID,VIP,Payment,Integral,Operator,Input_Date,PostUser,PostedDate,Posted,Remark)");
                                    strSaleType.AppendFormat("SELECT '{0}',CONVERT(CHAR(10),GETDATE(),120),'{1}','{2}'", newVipAddIntegralID, shopSales.SalesId, shopSales.VipId.Replace("'", "''"));
                                    // InvariantCulture keeps the decimal point in the SQL text as
                                    // '.', so 12.5 is written as 12.5 rather than 12,5.
                                    strSaleType.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "       ,'赠送',{0}", Convert.ToDecimal(dtGmSpromoex.Rows[0]["Integral"]));
                                    strSaleType.AppendFormat("       ,Operator,Input_Date,PostUser,PostedDate,Posted,'{0}'", dtGmSpromoex.Rows[0]["SPromoID"].ToString().Replace("'", "''"));
                                    strSaleType.AppendFormat("FROM vn_Check ");
                                    strSaleType.AppendFormat("WHERE CheckID = '{0}'", checkId);
                                    command = new DataAccess.CommandStruct();
                                    command.CommandText = strSaleType.ToString();
                                    command.CommandType = CommandType.Text;
                                    dataAccess.NewCommand(command, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                #endregion

                //从订金单引入
                if (!string.IsNullOrEmpty(shopSales.CheckOrderID))
                {
                    // A sale imported from a deposit order adds a VipAddValue record that negates
                    // that order's VipAddValue rows and names this document.
                    string NewVipAddValueID = GetNewBillNo(dataAccess, dbTransaction, "V", "VipAddValue", "VipAddValueID", shopSales.CustomerId);
                    string sql = @"INSERT INTO VipAddValue(VipAddValueID,CheckOrderID,VipAddValue_Date,Operator,Input_Date,Remark
                                                ,Vip,Amount,Customer_ID,Posted,PostUser,PostedDate,Manual_ID)
                                    SELECT @VipAddValueID,CheckOrderID,@BillDate,Operator,@BillDate,'核销单[' + @BillID + ']引用销售订单生成'
                                                ,Vip,-Amount,Customer_ID,Posted,PostUser,@BillDate,@BillID
                                    FROM VipAddValue 
                                    WHERE CheckOrderID = @CheckOrderID ";
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = sql;
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[4];
                    cs.Parameters[0] = dataAccess.AddParameter("@VipAddValueID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = NewVipAddValueID;
                    cs.Parameters[1] = dataAccess.AddParameter("@BillDate", DataAccess.DataType.Var);
                    // BillDate is passed as a 'yyyy-MM-dd' string and used for VipAddValue_Date,
                    // Input_Date and PostedDate.
                    cs.Parameters[1].Value = shopSales.SalesDate.ToString("yyyy-MM-dd");
                    cs.Parameters[2] = dataAccess.AddParameter("@BillID", DataAccess.DataType.Var);
                    cs.Parameters[2].Value = checkId;
                    cs.Parameters[3] = dataAccess.AddParameter("@CheckOrderID", DataAccess.DataType.Var);
                    cs.Parameters[3].Value = shopSales.CheckOrderID;
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                    //针对订金单加值遍历本单支付明细表，累积不为负的加值支付方式的加值到CheckVipAmount表
                    strSaleType.Clear();
                    // Every staged payment whose method has IsAddValue 1 is then recorded in
                    // CheckVipAmount with its absolute amount and a remark naming the deposit
                    // order.
                    strSaleType.AppendLine("INSERT INTO CheckVipAmount(CheckID,Vip,Amount,ExtString)");
                    strSaleType.AppendLine("SELECT @BillID, @Vip, ABS(Amount),@Remark");
                    strSaleType.AppendLine("FROM [" + tmpCheckPayTable + "] A ");
                    strSaleType.AppendLine("INNER JOIN RetailPayment B ON A.PaymentID = B.PaymentID ");
                    strSaleType.AppendLine("WHERE B.IsAddValue = 1 ");
                    cs = new DataAccess.CommandStruct();
                    cs.CommandText = strSaleType.ToString();
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[3];
                    cs.Parameters[0] = dataAccess.AddParameter("@BillID", DataAccess.DataType.Var);
                    cs.Parameters[0].Value = checkId;
                    cs.Parameters[1] = dataAccess.AddParameter("@Vip", DataAccess.DataType.Var);
                    cs.Parameters[1].Value = shopSales.VipId;
                    cs.Parameters[2] = dataAccess.AddParameter("@Remark", DataAccess.DataType.Var);
                    cs.Parameters[2].Value = string.Format("引用订金单[{0}]，含抵减金额.", shopSales.CheckOrderID);
                    dataAccess.NewCommand(cs, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }

                #region 处理门店异地提成

                // SaveShopSales_AppPay runs inside the same transaction, so a failure there rolls
                // the whole document back.
                SaveShopSales_AppPay(dataAccess, dbTransaction, shopSales, ex);

                #endregion

                //保存POS4销售单
                iTaskID = Torvoza.Central.Task.AddTask(dataAccess, dbTransaction, "dorvitec_POS", checkId, Torvoza.Central.Task.TaskType.General);
                if (iTaskID > 0) lstTaskID.Add(iTaskID);

                // SaveBeforeCommit is the last hook that can still stop the save: an exception
                // from it reaches the catch while isInTrans is true.
                SaveBeforeCommit(dataAccess, dbTransaction, shopSales, ex);
                dbTransaction.Commit();
                // Cleared right after Commit, so a later exception does not try to roll back a
                // committed transaction.
                isInTrans = false;

                #region 发送任务
                // Tasks run only after the commit; the list holds the friend-add, recommend and
                // POS tasks that returned positive ids.
                if (lstTaskID.Count > 0) Torvoza.Central.CentralAPI.ExecuteTask(lstTaskID);
                #endregion

                // SaveAfterTrans runs on the committed document. An exception from it or from the
                // calls below is rethrown, but the document stays saved.
                SaveAfterTrans(dataAccess, shopSales, ex);



                if (!string.IsNullOrWhiteSpace(shopSales.VipId))
                {
                    // The point exchange runs for the buyer when the counteracting points or the
                    // final IntegralAmount are non-zero.
                    if (shopSales.CounteractIntegral != 0 || shopSales.IntegralAmount != 0)
                        TorvoZa.Eip.AliIntegral.AliIntegralExchange(shopSales.VipId, "POS销售");
                    if (!string.IsNullOrWhiteSpace(vipAddIntegralID))
                    {
                        // The recommender's card is read from the VipAddIntegral row after commit,
                        // and the exchange runs only if that row exists.
                        DataTable dtVipAddIntegral = Torvoza.Fgs.DAL.Generic.SelectTableDataByID("VipAddIntegral", "Integral,Vip", "VipAddIntegralID", vipAddIntegralID);
                        if (dtVipAddIntegral.Rows.Count > 0)
                        {
                            string vipCardSrc = Torvoza.Core.ConvertService.ConvertToString(dtVipAddIntegral.Rows[0]["Vip"]);
                            TorvoZa.Eip.AliIntegral.AliIntegralExchange(vipCardSrc, "POS销售推荐人积分");
                        }
                    }
                }

                // The new document number; shopSales.SalesId carries the same value.
                return checkId;
            }
            catch (Exception x)
            {
                // Rolls back only while the transaction is open, then rethrows the exception.
                if(isInTrans) dbTransaction.Rollback();
                throw x;
            }
            finally
            {
                // Runs on success and on any failure inside the try, including failures before the
                // transaction. Drops the listed temp tables by name through p_DropTable, then
                // closes the connection and resets ManualConnection.
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpCheckGoodsTable));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpCheckGoodsTable2));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpCheckPayTable));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpCheckVipAmount));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpTokenCoil));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpReturnTokenCoil));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpCheckScale));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpCheckSPromoEx));
                dataAccess.ExecuteNonQuery(string.Format("EXEC p_DropTable '{0}'", tmpDepositCardUse));
                // Close comes after the drops, so the drops still run on the open connection.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

    }
}
