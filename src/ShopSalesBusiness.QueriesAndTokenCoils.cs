/*
 * Reads counter sales rows and TokenCoil rows from the database and copies each result row into a
 * QueryShopSales or TokenCoil object. Each sales query creates a fresh DataAccess, binds
 * parameters by array position and runs a stored procedure, which may be swapped for an Ex
 * variant. Optional columns are probed with Columns.Contains, so one mapping loop can serve
 * procedures whose result shapes differ. The first TokenCoil lookup calls a stored procedure. The
 * second builds SQL text in three steps on one DataAccess: it reads the CheckTokenCoilMode option,
 * fills a table of member ids, then queries TokenCoil rows filtered against that table.
 */
namespace LorsaTix
{
    using Dorvitec.DB;
    using LorsaTix.Base;
    using Dorvitec.Io;
    using System;
    using System.Data;
    using System.Text;
    using Torvoza.Core;

    public partial class ShopSalesBusiness
    {
        #region 查询专柜销售信息表

        /// <summary>
        /// 查询专柜销售信息表
        /// </summary>
        /// <param name="customerId">专柜编号</param>
        /// <param name="date">日期</param>
        /// <returns></returns>
        public QueryShopSales[] GetQueryShopSalesList(string customerId, DateTime date)
        {
            // Each call uses its own DataAccess. Values are assigned below by array index, so the
            // order of this array and those indexes must change together.
            DataAccess da = new DataAccess();

            IDataParameter[] CustomerIdparams ={
											   da.AddParameter("@customerId",DataAccess.DataType.varchar),
                                               da.AddParameter("@date",DataAccess.DataType.DateTime)
                                                                                              };

            CustomerIdparams[0].Value = customerId;
            CustomerIdparams[1].Value = date;


            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetQueryShopSalesList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = CustomerIdparams;
            // The log entry is written before execution, so a call that throws still leaves its
            // arguments in the log when IoLogDB is on.
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetQueryShopSalesList(@customerId:" + customerId + ",@date:" + date.ToString() + ")。");

            DataTable dataTable = da.ExecuteQueryDataTable(cs);

            // A null table is logged and passed back as null, so callers must handle null.
            if (dataTable == null)
            {
                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetQueryShopSalesList(@customerId:" + customerId + ",@date:" + date.ToString() + ")返回空值。");
                return null;
            }
            // shopSales stays null when the table has no rows, so callers get null both for a null
            // table and for an empty result, never an empty array.
            QueryShopSales[] shopSales = null;
            if (dataTable.Rows.Count >= 1)
            {
                shopSales = new QueryShopSales[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    shopSales[i] = new QueryShopSales();
                    // A DBNull amount leaves Amount at its default. Otherwise the value goes
                    // through its string form, e.g. 12.50 becomes "12.50" and then 12.50m, so that
                    // text must parse under the current culture.
                    if (dataTable.Rows[i]["amount"] != System.DBNull.Value)
                        shopSales[i].Amount = decimal.Parse(dataTable.Rows[i]["amount"].ToString());
                    // DBNull.ToString() returns an empty string, so missing text columns become ""
                    // rather than null. Each named column must exist, or the row indexer throws.
                    shopSales[i].ClassName = dataTable.Rows[i]["className"].ToString();
                    shopSales[i].ColorId = dataTable.Rows[i]["colorId"].ToString();
                    shopSales[i].ColorName = dataTable.Rows[i]["colorName"].ToString();
                    shopSales[i].GoodsId = dataTable.Rows[i]["goodsId"].ToString();
                    shopSales[i].GoodsName = dataTable.Rows[i]["goodsName"].ToString();
                    // Quantity is parsed with int.Parse, so a non-null value must render as a
                    // plain integer literal.
                    if (dataTable.Rows[i]["quantity"] != System.DBNull.Value)
                        shopSales[i].Quantity = int.Parse(dataTable.Rows[i]["quantity"].ToString());
                    shopSales[i].SalesManId = dataTable.Rows[i]["salesManId"].ToString();
                    shopSales[i].SalesManName = dataTable.Rows[i]["salesManName"].ToString();
                }
            }
            // The success entry is written only after every row has been mapped.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetQueryShopSalesList(customerId:" + customerId + ",date:" + date.ToString() + ")。");
            return shopSales;
        }
        #endregion

        #region 查询专柜销售信息表

        /// <summary>
        /// 查询专柜销售信息表
        /// </summary>
        /// <param name="customerId">专柜编号</param>
        /// <param name="date">日期</param>
        /// <param name="className">商品类别(如QS)</param>
        /// <returns></returns>
        public QueryShopSales[] GetQueryShopSalesList2(string customerId, DateTime date, string className, string ex)
        {
            // Same flow as GetQueryShopSalesList, with className as a third parameter and more
            // columns mapped per row.
            DataAccess da = new DataAccess();

            IDataParameter[] CustomerIdparams ={
											   da.AddParameter("@customerId",DataAccess.DataType.varchar),
                                               da.AddParameter("@date",DataAccess.DataType.DateTime),
                                               da.AddParameter("@className",DataAccess.DataType.varchar)
                                               };

            CustomerIdparams[0].Value = customerId;
            CustomerIdparams[1].Value = date;
            CustomerIdparams[2].Value = className;


            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // Only the exact string "2" selects the Ex procedure; any other value, including null,
            // runs the plain one. Both receive the same three parameters, so both must return the
            // columns mapped below.
            if (ex == "2")
                cs.CommandText = "pn_GetQueryShopSalesList2Ex";
            else
                cs.CommandText = "pn_GetQueryShopSalesList2";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = CustomerIdparams;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetQueryShopSalesList2(@customerId:" + customerId + ",@date:" + date.ToString() + ",@className:" + className + ")。");


            DataTable dataTable = da.ExecuteQueryDataTable(cs);

            if (dataTable == null)
            {
                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetQueryShopSalesList2(@customerId:" + customerId + ",@date:" + date.ToString() + ",@className:" + className + ")返回空值。");
                return null;
            }
            QueryShopSales[] shopSales = null;
            if (dataTable.Rows.Count >= 1)
            {
                shopSales = new QueryShopSales[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    shopSales[i] = new QueryShopSales();
                    if (dataTable.Rows[i]["amount"] != System.DBNull.Value)
                        shopSales[i].Amount = decimal.Parse(dataTable.Rows[i]["amount"].ToString());
                    shopSales[i].ClassName = dataTable.Rows[i]["className"].ToString();
                    shopSales[i].ColorId = dataTable.Rows[i]["colorId"].ToString();
                    shopSales[i].ColorName = dataTable.Rows[i]["colorName"].ToString();
                    shopSales[i].GoodsId = dataTable.Rows[i]["goodsId"].ToString();
                    shopSales[i].GoodsName = dataTable.Rows[i]["goodsName"].ToString();
                    if (dataTable.Rows[i]["quantity"] != System.DBNull.Value)
                        shopSales[i].Quantity = int.Parse(dataTable.Rows[i]["quantity"].ToString());
                    shopSales[i].SalesManId = dataTable.Rows[i]["salesManId"].ToString();
                    shopSales[i].SalesManName = dataTable.Rows[i]["salesManName"].ToString();
                    // checkId, Status, manualId and VipCard are read without a Contains check, so
                    // both procedures must return them.
                    shopSales[i].CheckID = dataTable.Rows[i]["checkId"].ToString();
                    shopSales[i].Status = dataTable.Rows[i]["Status"].ToString();
                    // CheckTime is cast straight to DateTime, so a non-null value must already be
                    // a DateTime. Its text form follows the current culture.
                    if (dataTable.Rows[i]["CheckTime"] != System.DBNull.Value)
                        shopSales[i].CheckTime = ((DateTime)dataTable.Rows[i]["CheckTime"]).ToString();
                    shopSales[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    shopSales[i].VipCard = dataTable.Rows[i]["VipCard"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetQueryShopSalesList2(customerId:" + customerId + ",date:" + date.ToString() + ",className:" + className + ")。");
            return shopSales;
        }
        #endregion

        #region 查询分类销售-BBS


        /// <summary>
        /// 查询分类销售-BBS
        /// </summary>
        /// <param name="customerId">专柜编号</param>
        /// <param name="dtBuisnessman">业务员备份表</param>
        /// <param name="beginDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="className">商品类别(如QS)</param>
        /// <returns></returns>
        public QueryShopSales[] GetQueryShopSalesList3(string customerId, DataTable dtBuisnessman, DateTime beginDate, DateTime endDate, string className, bool hasSize,string ex)
        {
            // This overload also sends a table of salesmen, copied into a server-side table for
            // the duration of the query.
            DataAccess da = new DataAccess();
            // The name is "BM#" plus a GUID with each '-' replaced by 'B', so concurrent calls get
            // distinct names. The name returned here is both the one passed to the procedure and
            // the one dropped afterwards.
            string tempTableName = da.DataTableToSqlTmpTable("BM#" + System.Guid.NewGuid().ToString().Replace('-', 'B'), dtBuisnessman);

            IDataParameter[] CustomerIdparams ={
											   da.AddParameter("@customerId",DataAccess.DataType.varchar),
											   da.AddParameter("@BuisnessmanTable",DataAccess.DataType.varchar),
											   da.AddParameter("@BeginDate",DataAccess.DataType.DateTime),
											   da.AddParameter("@EndDate",DataAccess.DataType.DateTime),
											   da.AddParameter("@className",DataAccess.DataType.varchar),
                                               da.AddParameter("@hasSize",DataAccess.DataType.bit)
											   };

            CustomerIdparams[0].Value = customerId;
            // dtBuisnessman must not be null, since its Rows are read here. With zero rows the
            // procedure gets an empty string instead of the table name, although the table is
            // still created above and dropped below.
            if (dtBuisnessman.Rows.Count == 0)
            {
                CustomerIdparams[1].Value = "";
            }
            else
            {
                CustomerIdparams[1].Value = tempTableName;
            }
            CustomerIdparams[2].Value = beginDate;
            CustomerIdparams[3].Value = endDate;
            CustomerIdparams[4].Value = className;
            // The bit parameter receives 1 or 0 from the bool.
            CustomerIdparams[5].Value = hasSize?1:0;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            if (ex == "2")
                cs.CommandText = "pn_GetQueryShopSalesList3Ex";
            else
                cs.CommandText = "pn_GetQueryShopSalesList3";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = CustomerIdparams;


            DataTable dataTable = da.ExecuteQueryDataTable(cs);

            // The DROP runs right after the query and before the null check, so the table is
            // removed on the null-result path too. The name is trimmed and wrapped in brackets.
            cs = new DataAccess.CommandStruct();
            cs.CommandText = " DROP TABLE [" + tempTableName.Trim() + "]";
            cs.CommandType = CommandType.Text;

            da.ExecuteNonQuery(cs);


            // This overload writes no log entries. A null table or zero rows both end with null.
            if (dataTable == null)
            {
                return null;
            }
            QueryShopSales[] shopSales = null;
            if (dataTable.Rows.Count >= 1)
            {
                shopSales = new QueryShopSales[dataTable.Rows.Count];
                // Column presence is checked once before the loop, because every row of a
                // DataTable shares the same columns.
                bool flag=dataTable.Columns.Contains("DpAmount");
                bool flag2=dataTable.Columns.Contains("RetailAmount");
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    shopSales[i] = new QueryShopSales();
                    // DpPrice, RetailPrice, DiscountPrice and Long are read without a Contains
                    // check, so both procedure variants must return them.
                    shopSales[i].DpPrice = ConvertService.ConvertToDecimal(dataTable.Rows[i]["DpPrice"]);
                    shopSales[i].RetailPrice = ConvertService.ConvertToDecimal(dataTable.Rows[i]["RetailPrice"]);
                    shopSales[i].DiscountPrice = ConvertService.ConvertToDecimal(dataTable.Rows[i]["DiscountPrice"]);
                    // GoodsLong is set here unconditionally and set again further down from the
                    // same column when the value is not DBNull.
                    shopSales[i].GoodsLong = ConvertService.ConvertToString(dataTable.Rows[i]["Long"]);
                    if (flag)
                        shopSales[i].DpAmount = ConvertService.ConvertToDecimal(dataTable.Rows[i]["DpAmount"]);
                    if(flag2)
                        shopSales[i].RetailAmount = ConvertService.ConvertToDecimal(dataTable.Rows[i]["RetailAmount"]);
                    if (dataTable.Rows[i]["amount"] != System.DBNull.Value)
                        shopSales[i].Amount = decimal.Parse(dataTable.Rows[i]["amount"].ToString());
                    shopSales[i].ClassName = dataTable.Rows[i]["className"].ToString();
                    shopSales[i].ColorId = dataTable.Rows[i]["colorId"].ToString();
                    shopSales[i].ColorName = dataTable.Rows[i]["colorName"].ToString();
                    shopSales[i].GoodsId = dataTable.Rows[i]["goodsId"].ToString();
                    shopSales[i].GoodsName = dataTable.Rows[i]["goodsName"].ToString();
                    if (dataTable.Rows[i]["quantity"] != System.DBNull.Value)
                        shopSales[i].Quantity = int.Parse(dataTable.Rows[i]["quantity"].ToString());
                    shopSales[i].SalesManId = dataTable.Rows[i]["salesManId"].ToString();
                    shopSales[i].SalesManName = dataTable.Rows[i]["salesManName"].ToString();
                    shopSales[i].CheckID = dataTable.Rows[i]["checkId"].ToString();
                    shopSales[i].Status = dataTable.Rows[i]["Status"].ToString();
                    if (dataTable.Rows[i]["CheckTime"] != System.DBNull.Value)
                        shopSales[i].CheckTime = ((DateTime)dataTable.Rows[i]["CheckTime"]).ToString();
                    shopSales[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    shopSales[i].VipCard = dataTable.Rows[i]["VipCard"].ToString();
                    // SaleTime and SaleDate are kept as the raw ToString text of whatever type the
                    // procedure returns.
                    shopSales[i].SaleTime = dataTable.Rows[i]["SaleTime"].ToString();
                    shopSales[i].SaleDate = dataTable.Rows[i]["SaleDate"].ToString();
                    shopSales[i].VipName = ConvertService.ConvertToString(dataTable.Rows[i]["VipName"]);
                    shopSales[i].VipMobileTel = dataTable.Rows[i]["VipMobileTel"].ToString();
                    // The columns from here on are optional. Each one is copied only when the
                    // result has it, and otherwise the field keeps its default.
                    if (dataTable.Columns.Contains("MachineID"))
                        shopSales[i].MachineID = Common.ToString(dataTable.Rows[i]["MachineID"]);
                    if (dataTable.Columns.Contains("Long") && dataTable.Rows[i]["Long"] != System.DBNull.Value)
                        shopSales[i].GoodsLong = dataTable.Rows[i]["Long"].ToString();
                    if (dataTable.Columns.Contains("Size") && dataTable.Rows[i]["Size"] != System.DBNull.Value)
                        shopSales[i].GoodsSize = dataTable.Rows[i]["Size"].ToString();
                    if (dataTable.Columns.Contains("Category"))
                        shopSales[i].Category = Common.ToString(dataTable.Rows[i]["Category"]);
					//货品促销价和货品促销金额
                    if (dataTable.Columns.Contains("pre_discountprice"))
                        shopSales[i].Pre_DiscountPrice = Common.ToDecimal(dataTable.Rows[i]["pre_discountprice"]);
                    if (dataTable.Columns.Contains("pre_discountamount"))
                        shopSales[i].Pre_DiscountAmount = Common.ToDecimal(dataTable.Rows[i]["pre_discountamount"]);
                    
                }
            }
            return shopSales;
        }

        /// <summary>
        /// Shortcut that runs the non-table overload below with hasSize false.
        /// </summary>
        public QueryShopSales[] GetQueryShopSalesList3(string customerId, DateTime beginDate, DateTime endDate, string className, string ex)
        {

            return GetQueryShopSalesList3(customerId, beginDate, endDate, className, false ,ex);
        }

        public QueryShopSales[] GetQueryShopSalesList3(string customerId, DateTime beginDate, DateTime endDate, string className,bool hasSize, string ex)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] CustomerIdparams ={
											   da.AddParameter("@customerId",DataAccess.DataType.varchar),
											   da.AddParameter("@BeginDate",DataAccess.DataType.DateTime),
											   da.AddParameter("@EndDate",DataAccess.DataType.DateTime),
											   da.AddParameter("@className",DataAccess.DataType.varchar),
                                               da.AddParameter("@hasSize",DataAccess.DataType.bit)
											   };

            CustomerIdparams[0].Value = customerId;
            CustomerIdparams[1].Value = beginDate;
            CustomerIdparams[2].Value = endDate;
            CustomerIdparams[3].Value = className;
            // hasSize is sent as 1 or 0 into the bit parameter.
            CustomerIdparams[4].Value = hasSize?1:0;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // As in the other overload, only ex == "2" picks the Ex procedure.
            if (ex == "2")
                cs.CommandText = "pn_GetQueryShopSalesList3Ex";
            else
                cs.CommandText = "pn_GetQueryShopSalesList3";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = CustomerIdparams;


            DataTable dataTable = da.ExecuteQueryDataTable(cs);


            // Null and zero-row results both come back as null. Nothing is logged.
            if (dataTable == null)
            {
                return null;
            }
            QueryShopSales[] shopSales = null;
            if (dataTable.Rows.Count >= 1)
            {
                shopSales = new QueryShopSales[dataTable.Rows.Count];
                // Optional amount columns are probed once per table, not per row.
                bool flag = dataTable.Columns.Contains("DpAmount");
                bool flag2 = dataTable.Columns.Contains("RetailAmount");
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    shopSales[i] = new QueryShopSales();
                    shopSales[i].DpPrice = ConvertService.ConvertToDecimal(dataTable.Rows[i]["DpPrice"]);
                    shopSales[i].RetailPrice = ConvertService.ConvertToDecimal(dataTable.Rows[i]["RetailPrice"]);
                    shopSales[i].DiscountPrice = ConvertService.ConvertToDecimal(dataTable.Rows[i]["DiscountPrice"]);
                    shopSales[i].GoodsLong = ConvertService.ConvertToString(dataTable.Rows[i]["Long"]);
                    if (flag)
                        shopSales[i].DpAmount = ConvertService.ConvertToDecimal(dataTable.Rows[i]["DpAmount"]);
                    if (flag2)
                        shopSales[i].RetailAmount = ConvertService.ConvertToDecimal(dataTable.Rows[i]["RetailAmount"]);
                    if (dataTable.Rows[i]["amount"] != System.DBNull.Value)
                        shopSales[i].Amount = decimal.Parse(dataTable.Rows[i]["amount"].ToString());
                    shopSales[i].ClassName = dataTable.Rows[i]["className"].ToString();
                    shopSales[i].ColorId = dataTable.Rows[i]["colorId"].ToString();
                    shopSales[i].ColorName = dataTable.Rows[i]["colorName"].ToString();
                    shopSales[i].GoodsId = dataTable.Rows[i]["goodsId"].ToString();
                    shopSales[i].GoodsName = dataTable.Rows[i]["goodsName"].ToString();
                    if (dataTable.Rows[i]["quantity"] != System.DBNull.Value)
                        shopSales[i].Quantity = int.Parse(dataTable.Rows[i]["quantity"].ToString());
                    shopSales[i].SalesManId = dataTable.Rows[i]["salesManId"].ToString();
                    shopSales[i].SalesManName = dataTable.Rows[i]["salesManName"].ToString();
                    shopSales[i].CheckID = dataTable.Rows[i]["checkId"].ToString();
                    shopSales[i].Status = dataTable.Rows[i]["Status"].ToString();
                    if (dataTable.Rows[i]["CheckTime"] != System.DBNull.Value)
                        shopSales[i].CheckTime = ((DateTime)dataTable.Rows[i]["CheckTime"]).ToString();
                    shopSales[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    shopSales[i].VipCard = dataTable.Rows[i]["VipCard"].ToString();
                    shopSales[i].SaleTime = dataTable.Rows[i]["SaleTime"].ToString();
                    shopSales[i].SaleDate = dataTable.Rows[i]["SaleDate"].ToString();
                    shopSales[i].VipName = ConvertService.ConvertToString(dataTable.Rows[i]["VipName"]);
                    shopSales[i].VipMobileTel = dataTable.Rows[i]["VipMobileTel"].ToString();
                    // Optional columns are copied only when present, so either procedure may omit
                    // them.
                    if (dataTable.Columns.Contains("MachineID"))
                        shopSales[i].MachineID = Common.ToString(dataTable.Rows[i]["MachineID"]);

                    if (dataTable.Columns.Contains("Long") && dataTable.Rows[i]["Long"] != System.DBNull.Value)
                        shopSales[i].GoodsLong = dataTable.Rows[i]["Long"].ToString();
                    if (dataTable.Columns.Contains("Size") && dataTable.Rows[i]["Size"] != System.DBNull.Value)
                        shopSales[i].GoodsSize = dataTable.Rows[i]["Size"].ToString();
                    if (dataTable.Columns.Contains("Category"))
                        shopSales[i].Category = Common.ToString(dataTable.Rows[i]["Category"]);
                    //货品促销价和货品促销金额
                    if (dataTable.Columns.Contains("pre_discountprice"))
                        shopSales[i].Pre_DiscountPrice = Common.ToDecimal(dataTable.Rows[i]["pre_discountprice"]);
                    if (dataTable.Columns.Contains("pre_discountamount"))
                        shopSales[i].Pre_DiscountAmount = Common.ToDecimal(dataTable.Rows[i]["pre_discountamount"]);
                    
                }
            }
            return shopSales;
        }


        #endregion



        #region 抵金券方法

        /// <summary>
        /// 查询有效的抵金券列表
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public TokenCoil[] GetValidTokenCoilList(string customerId)
        {
            // Starting from an empty array means a query with zero rows returns an empty array,
            // not null as the sales queries do.
            TokenCoil[] coilList = new TokenCoil[0];

            DataAccess da = new DataAccess();
            IDataParameter[] CustomerIdparams ={
											   da.AddParameter("@customerId",DataAccess.DataType.varchar)
											   };
            CustomerIdparams[0].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetValidTokenCoilList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = CustomerIdparams;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetValidTokenCoilList(@customerId:" + customerId + ")。");

            // The result is used without a null check, so a null table from ExecuteQueryDataTable
            // would throw here.
            DataTable dataTable = da.ExecuteQueryDataTable(cs);
            if (dataTable.Rows.Count >= 1)
            {
                coilList = new TokenCoil[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    coilList[i] = new TokenCoil();
                    // A DBNull amount leaves Amount at its default. Otherwise the value is parsed
                    // from its text form.
                    if (dataTable.Rows[i]["amount"] != System.DBNull.Value)
                        coilList[i].Amount = decimal.Parse(dataTable.Rows[i]["amount"].ToString());
                    coilList[i].CustomerAbbrev = dataTable.Rows[i]["customerAbbrev"].ToString();
                    coilList[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    coilList[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    if (dataTable.Rows[i]["postedDate"] != System.DBNull.Value)
                    {
                        // On a failed parse, TryParse sets its out value to DateTime.MinValue, so
                        // the current PostedDate seeded here does not survive a failed parse.
                        DateTime dtPostedDate = coilList[i].PostedDate;
                        DateTime.TryParse(dataTable.Rows[i]["PostedDate"].ToString(), out dtPostedDate);
                        coilList[i].PostedDate = dtPostedDate;
                    }
                    coilList[i].Remark = dataTable.Rows[i]["remark"].ToString();
                    coilList[i].TokenCoilId = dataTable.Rows[i]["tokenCoilId"].ToString();

                    // PaymentId and PaymentName must exist as columns. Null or DBNull values
                    // become "" before ToString is called.
                    object obj = dataTable.Rows[i]["PaymentId"];
                    if (obj == null || obj == System.DBNull.Value)
                        obj = "";
                    coilList[i].PaymentId = obj.ToString();

                    obj = dataTable.Rows[i]["PaymentName"];
                    if (obj == null || obj == System.DBNull.Value)
                        obj = "";
                    coilList[i].PaymentName = obj.ToString();

                    // vip and TokenCoilType are optional and are copied only when the procedure
                    // returns them.
                    if (dataTable.Columns.Contains("vip"))
                        coilList[i].Vip = Common.ToString(dataTable.Rows[i]["vip"]);
                    if (dataTable.Columns.Contains("TokenCoilType"))
                        coilList[i].TokenCoilType = Common.ToString(dataTable.Rows[i]["TokenCoilType"]);
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetValidTokenCoilList(customerId:" + customerId + ")。");
            return coilList;
        }

        /// <summary>
        /// 查询有效的抵金券列表
        /// </summary>
        /// <param name="customerId">店铺编号</param>
        /// <param name="tokenCoilId">抵金券编号</param>
        /// <param name="vip">会员编号</param>
        /// <returns></returns>
        public TokenCoil[] GetValidTokenCoilList(string customerId, string tokenCoilId,string vip)
        {
            // Read once per call. It matters only when no vip is passed, in which case TokenCoil
            // rows listed in VipIntegralExchange are excluded.
            bool useScanCard = Common.ToBool(new GenericBusiness().GetOptions("MustScanCardForVipTokenCoil"));

            var itemDa = new DataAccess();
            var sb = new StringBuilder();

            int checkTokenCoilMode = 0;
            // Holds the member ids the TokenCoil query matches against. It is filled and indexed
            // below before the main query reads it.
            string vipTableName = DatabaseService.NewTempTableName();

            // Set before the first command, and Close is called after the final query. The member
            // table built by one command is read by later ones, so all of them go through this
            // same itemDa.
            itemDa.ManualConnection = true;

            sb.Clear();
            // The option value is unioned with a literal 0 and the top row is taken in descending
            // order, which yields the larger of the two. A missing option row gives 0, Data 1
            // gives 1, and with several option rows the highest wins.
            sb.AppendLine(";WITH cteData ");
            sb.AppendLine("AS (");
            sb.AppendLine("    SELECT ISNULL(Data,0) AS Data ");
            sb.AppendLine("    FROM Options ");
            sb.AppendLine("    WHERE Name = N'CheckTokenCoilMode'");
            sb.AppendLine("    UNION ALL");
            sb.AppendLine("    SELECT 0 ");
            sb.AppendLine(")");
            sb.AppendLine("SELECT TOP 1 Data ");
            sb.AppendLine("FROM cteData ");
            sb.AppendLine("ORDER BY Data DESC ");

            // Only the value 1 changes the query below; any other result behaves like 0.
            checkTokenCoilMode = ConvertService.ConvertToInt(itemDa.ExecuteScalar(sb.ToString()));

            // vip is embedded inside quoted SQL literals, so null becomes "" and each single quote
            // is doubled, e.g. O'Neil becomes O''Neil.
            string safeVip = (vip ?? "").Replace("'", "''");

            sb.Clear();
            // cteMobile holds the mobile number(s) recorded for the given vip.
            sb.AppendLine(";WITH cteMobile");
            sb.AppendLine("AS (");
            sb.AppendLine("    SELECT A.MobileTel ");
            sb.AppendLine("    FROM CustomerVip A WITH (NOLOCK) ");
            sb.AppendFormat("  WHERE A.Vip = '{0}'", safeVip);
            sb.AppendLine(")");
            sb.AppendLine(",cteData ");
            sb.AppendLine("AS (");
            // The member table always gets the given vip as its first row, even when vip is empty.
            sb.AppendFormat("  SELECT '{0}' AS Vip",safeVip);
            // In mode 1 the table also gets every other member sharing a non-empty mobile number
            // with the given vip. E.g. if V1 and V2 both have mobile M and vip is V1, the table
            // holds V1 and V2, so V2's TokenCoil rows also qualify.
            if (checkTokenCoilMode == 1)
            {
                sb.AppendLine("    UNION ALL ");
                sb.AppendLine("    SELECT Vip ");
                sb.AppendLine("    FROM CustomerVip A WITH (NOLOCK) ");
                sb.AppendLine("    WHERE ISNULL(A.MobileTel,'') != ''");
                sb.AppendLine("    AND EXISTS(SELECT 1 FROM cteMobile B WHERE A.MobileTel = B.MobileTel)");
                sb.AppendFormat("  AND A.Vip != '{0}'", safeVip);
            }
            sb.AppendLine(")");
            sb.AppendLine("SELECT * ");
            // SELECT INTO creates the named table from cteData in the same statement.
            sb.AppendFormat(" INTO {0} ", vipTableName);
            sb.AppendLine("FROM cteData ");
            itemDa.ExecuteNonQuery(sb.ToString());

            sb.Clear();
            // The index on Vip serves the EXISTS lookups against this table in the main query.
            sb.AppendLine("CREATE INDEX IDX_" + vipTableName + " ON [" + vipTableName + "] (Vip) ");
            itemDa.ExecuteNonQuery(sb.ToString());

            sb.Clear();
            // LowerLimit and IsOverlay are unqualified, so they resolve to whichever joined table
            // has those columns.
            sb.AppendLine("SELECT a.TokenCoilID,a.Amount,a.Remarks,a.Manual_ID,a.PostedDate,a.LapseDate,");
            sb.AppendLine("       a.SendCardCust,ct.Abbrev,a.PaymentID,rp.PaymentName,A.vip,a.TokenCoilType,LowerLimit, IsOverlay");
            sb.AppendLine("     FROM TokenCoil a WITH (NOLOCK) ");
            sb.AppendLine("     LEFT JOIN Customer ct WITH (NOLOCK)  ON a.SendCardCust = ct.Customer_ID");
            sb.AppendLine("     LEFT JOIN RetailPayment rp WITH (NOLOCK)  ON a.PaymentID = rp.PaymentID");
            // A TokenCoil qualifies only if it is posted, not deposed, has no checkId, and the
            // server's current time falls between TakeEffectDt and LapseDate inclusive.
            sb.AppendLine("     WHERE ISNULL(a.Posted,0) = 1 AND ISNULL(a.Depose,0) = 0 AND ISNULL(a.checkId, '') = ''");
            sb.AppendLine("         AND GETDATE() BETWEEN a.TakeEffectDt AND a.LapseDate");
            // Store restriction: if TokenCoilCust exists, a TokenCoil must be either listed for
            // this store or not listed for any store. Otherwise CustomerDefault decides.
            if (GenericBusiness.ExistsTable("TokenCoilCust"))
            {
                sb.AppendLine("         AND ( EXISTS (SELECT 1 FROM TokenCoilCust WITH (NOLOCK) WHERE TokenCoilID = a.TokenCoilID AND Customer_ID = @CustomerID)");
                sb.AppendLine("              OR NOT EXISTS (SELECT 1 FROM TokenCoilCust WITH (NOLOCK) WHERE TokenCoilID = a.TokenCoilID) )");
                // When both tables carry TokenCoilUseID, the same listed-or-unlisted rule is
                // applied a second time, keyed by TokenCoilUseID.
                if (GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") &&
                    GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID"))
                {
                    sb.AppendLine(
                        "AND (EXISTS(SELECT 1 FROM TokenCoilCust WITH (NOLOCK) WHERE TokenCoilUseID=A.TokenCoilUseID AND Customer_ID=@CustomerID)");
                    sb.AppendLine(
                        " OR NOT EXISTS(SELECT 1 FROM TokenCoilCust WITH (NOLOCK) WHERE TokenCoilUseID=A.TokenCoilUseID) )");
                }
            }
            else
            {
                // Fallback: CustomerDefault must equal the store, or be blank or NULL.
                sb.AppendLine("         AND (a.CustomerDefault = @CustomerID OR ISNULL(a.CustomerDefault, '') = '')");
            }
            // tokenCoilId can match either the system id or the manual id. When it is null or
            // empty, every qualifying TokenCoil is returned.
            if (!string.IsNullOrEmpty(tokenCoilId))
                sb.AppendLine("     AND (a.TokenCoilID=@TokenCoilID OR a.Manual_ID=@TokenCoilID)");
            // With a vip, TokenCoil rows recorded in VipIntegralExchange are kept only when their
            // Vip is in the member table.
            if (!string.IsNullOrEmpty(vip))
            {
                sb.AppendLine("         AND (NOT EXISTS(SELECT * FROM VipIntegralExchange b WITH (NOLOCK) WHERE a.TokenCoilID=b.TokenCoilID)");
                sb.AppendLine("                 OR EXISTS(SELECT * FROM VipIntegralExchange b WITH (NOLOCK) WHERE a.TokenCoilID=b.TokenCoilID AND EXISTS(SELECT 1 FROM " + vipTableName + " VT WHERE a.Vip = VT.Vip)))");
            }
            else if (useScanCard)
            {
                // Without a vip, and with the scan-card option on, every TokenCoil recorded in
                // VipIntegralExchange is excluded.
                sb.AppendLine("         AND NOT EXISTS(SELECT * FROM VipIntegralExchange b WITH (NOLOCK) WHERE a.TokenCoilID=b.TokenCoilID)");
            }

            // Ownership: without a vip, only TokenCoil rows with a blank Vip are returned. With
            // one, blank-Vip rows plus those owned by any id in the member table are returned.
            if (string.IsNullOrEmpty(vip))
            {
                sb.AppendLine(" AND ISNULL(a.Vip,'')=''");
            }
            else
            {
                sb.AppendLine(" AND (ISNULL(a.Vip,'')='' OR EXISTS(SELECT 1 FROM " + vipTableName + " VT WHERE a.Vip = VT.Vip))");
            }
            // Descending order puts member-owned TokenCoil rows ahead of ones with a blank or NULL
            // Vip.
            sb.AppendLine("ORDER BY A.vip DESC");


            // @CustomerID and @TokenCoilID fill the placeholders in the text above. A null
            // tokenCoilId is harmless there, because its filter is then not emitted.
            IDataParameter[] CustomerIdparams ={
											   itemDa.AddParameter("@CustomerID",DataAccess.DataType.varchar),
                                               itemDa.AddParameter("@TokenCoilID",DataAccess.DataType.varchar),
                                               itemDa.AddParameter("@Vip",DataAccess.DataType.varchar)
											   };
            CustomerIdparams[0].Value = customerId;
            CustomerIdparams[1].Value = tokenCoilId;
            CustomerIdparams[2].Value = vip;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = CustomerIdparams;

           

            // Close runs right after this query. The result is used without a null check.
            DataTable dataTable = itemDa.ExecuteQueryDataTable(cs);
            itemDa.Close();

            // Zero rows return an empty array, not null.
            TokenCoil[] retCoilList = new TokenCoil[0];
            if (dataTable.Rows.Count >= 1)
            {
                retCoilList = new TokenCoil[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    retCoilList[i] = new TokenCoil();
                    // All of these columns come from the SELECT list above, so they are read
                    // without Contains checks. The Common helpers do the type conversion.
                    retCoilList[i].Amount = Common.ToDecimal(dataTable.Rows[i]["Amount"]);
                    retCoilList[i].CustomerAbbrev = Common.ToString(dataTable.Rows[i]["Abbrev"]); ;
                    retCoilList[i].CustomerId = Common.ToString(dataTable.Rows[i]["SendCardCust"]);
                    retCoilList[i].ManualId = Common.ToString(dataTable.Rows[i]["Manual_ID"]);
                    retCoilList[i].PostedDate = Common.ToDateTime(dataTable.Rows[i]["PostedDate"]);
                    retCoilList[i].Remark = Common.ToString(dataTable.Rows[i]["Remarks"]);
                    retCoilList[i].TokenCoilId = Common.ToString(dataTable.Rows[i]["TokenCoilID"]);
                    retCoilList[i].PaymentId = Common.ToString(dataTable.Rows[i]["PaymentId"]);
                    retCoilList[i].PaymentName = Common.ToString(dataTable.Rows[i]["PaymentName"]);
                    retCoilList[i].Vip = Common.ToString(dataTable.Rows[i]["vip"]);
                    retCoilList[i].TokenCoilType = Common.ToString(dataTable.Rows[i]["TokenCoilType"]);
                    retCoilList[i].LowerLimit = Common.ToString(dataTable.Rows[i]["LowerLimit"]);
                    retCoilList[i].IsOverlay = Common.ToBool(dataTable.Rows[i]["IsOverlay"]);
                    // LapseDate is copied only here; the stored-procedure lookup does not set it.
                    retCoilList[i].LapseDate = Common.ToDateTime(dataTable.Rows[i]["LapseDate"]);
                }
            }

            return retCoilList;
        }

        #endregion
    }

}
