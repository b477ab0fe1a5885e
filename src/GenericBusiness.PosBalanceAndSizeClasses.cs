/*
 * Reads and writes point-of-sale balances, bill summaries, size classes, brands, locale captions
 * and deletion rules in the database, and also builds one SQL sum expression as plain text. Nearly
 * every method follows one path: it creates its own DataAccess, fills an IDataParameter array,
 * wraps it in a CommandStruct that names a stored procedure or SQL text, executes it, and copies
 * DataTable rows into arrays of result objects. No state is kept between calls, and the
 * four-argument WritePosBalanceDate uses an Enterprise Library Database from DatabaseService
 * instead of DataAccess. Many methods log through IoLog before and after the database call when
 * the GlobalResource flags are set. When no rows come back, some methods return a zero-length
 * array and others return null, so callers must check which one they get.
 */
using System;
using System.Data;
using System.Text;
using Dorvitec.DB;
using LorsaTix.Base;
using Dorvitec.Io;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using Torvoza.Core;
using System.Collections.Generic;
using Torvoza.Fgs.DAL;


namespace LorsaTix
{
    /// <summary>
    /// 通用业务类。
    /// </summary>
    public partial class GenericBusiness
    {
        /// <summary>
        /// 生成sql文（尺码）。
        /// </summary>
        /// <param name="intSizeCount">尺码数。</param>
        /// <param name="Prev">前缀。</param>
        /// <returns></returns>
        public static string GetSizeAddField(int intSizeCount, string Prev)
        {
            // Starting with "(0" gives every "+ISNULL(...)" term a left operand and makes a zero
            // or negative count produce "(0)"; for example, intSizeCount 2 with Prev "a." yields
            // "(0+ISNULL(a.S1, 0)+ISNULL(a.S2, 0))".
            string RetSQL = "(0";

            for (int i = 1; i <= intSizeCount; i++)
            {
                // Prev and the column number are pasted into the SQL text as they are, and ISNULL
                // turns a null size column into 0 so that one missing size does not make the whole
                // sum null.
                RetSQL = RetSQL + "+ISNULL(" + Prev + "S" + i.ToString() + ", 0)";
            }
            RetSQL += ")";

            return RetSQL;
        }
        #region WritePosClass(string customerId, DateTime date, string className)
        /// <summary>
        /// 更新每天每类商品当日售出量。
        /// </summary>
        /// <param name="customerId">机构代码。</param>
        /// <param name="date">日期。</param>
        /// <param name="className">类别名称。</param>
        public void WritePosClass(string customerId, DateTime date, string className)
        {
            #region 声明变量
            DataAccess da = new DataAccess();
            // The parameter names must match the ones pn_WritePosClass declares; DataAccess binds
            // them by name.
            IDataParameter[] parameters = new IDataParameter[3];
            #endregion
            #region 添加参数
            parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.Text);
            parameters[0].Value = customerId;
            parameters[1] = da.AddParameter("@date", DataAccess.DataType.Text);
            // The DateTime is assigned as it is, with any time of day, unlike WritePosBalanceDate,
            // which sends a yyyy-MM-dd string.
            parameters[1].Value = date;
            parameters[2] = da.AddParameter("@className", DataAccess.DataType.Text);
            parameters[2].Value = className;
            #endregion
            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_WritePosClass";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            // The call is logged before it runs and only when IoLogDB is set; the success entry
            // below is written only if ExecuteNonQuery returns without throwing.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_WritePosClass(@customerId:"
                + customerId + ",@date:" + date.ToString() + ",@className:" + className + ")。");
            // Any database exception propagates to the caller unchanged, and the success log line
            // is then skipped.
            da.ExecuteNonQuery(ct);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行WritePosClass(customerId:" + customerId + ",date:" + date.ToString() + ",className:" + className + ")。");
        }
        #endregion
        #region WritePosBalanceDate(string customerId, DateTime date)
        /// <summary>
        /// 更新日结日期(备用金:0)。
        /// </summary>
        /// <param name="customerId">机构代码。</param>
        /// <param name="date">日期。</param>
        public void WritePosBalanceDate(string customerId, DateTime date)
        {
            // Passes a reserve amount of zero to the three-argument overload, so both paths run
            // the same pn_WritePosBalanceDate procedure.
            WritePosBalanceDate(customerId, date, decimal.Zero);
        }
        #endregion
        #region WritePosBalanceDate(string customerId, DateTime date,decimal reserveMoney)
        /// <summary>
        /// 更新日结日期。
        /// </summary>
        /// <param name="customerId">机构代码。</param>
        /// <param name="date">日期。</param>
        /// <param name="reserveMoney">备用金额。</param>
        public void WritePosBalanceDate(string customerId, DateTime date,decimal reserveMoney)
        {
            #region 声明变量
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[3];
            #endregion
            #region 添加参数
            parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.Text);
            parameters[0].Value = customerId;
            parameters[1] = da.AddParameter("@date", DataAccess.DataType.Text);
            // Formatting with yyyy-MM-dd sends only the calendar day, so two calls on the same day
            // at different times pass the same date text.
            parameters[1].Value = date.ToString("yyyy-MM-dd");
            // The decimal goes through as a number parameter, so the reserve amount is not turned
            // into text.
            parameters[2] = da.AddParameter("@reserveMoney", DataAccess.DataType.Number);
            parameters[2].Value = reserveMoney;
            #endregion
            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_WritePosBalanceDate";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            // Unlike WritePosClass, this overload writes no IoLog entries before or after the
            // procedure runs.
            da.ExecuteNonQuery(ct);
        }
        #endregion
        /// <summary>
        /// 更新日结日期。
        /// </summary>
        /// <param name="customerId">机构代码。</param>
        /// <param name="balanceDate">日期。</param>
        /// <param name="reserveMoney">备用金额。</param>
        /// <param name="inputDate">录入时间。</param>
        public void WritePosBalanceDate(string customerId, DateTime balanceDate, decimal reserveMoney, DateTime inputDate)
        {
            // The batch inserts a PosDayBalance row only when none exists for this customer and
            // date; if one already exists, nothing is written, so a second call keeps the first
            // reserve amount and input time.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("if not exists(select 1 from PosDayBalance where Customer_ID=@Customer_ID and BalanceDate=@BalanceDate)");
            sb.AppendLine("insert into PosDayBalance(Customer_ID,BalanceDate,ReserveMoney,Input_Date)");
            sb.AppendLine("values(@Customer_ID,@BalanceDate,@ReserveMoney,@Input_Date)");

            // This overload uses the Enterprise Library Database rather than DataAccess, so it
            // runs on its own command and parameter objects.
            Database database = DatabaseService.NewDatabase();
            // The using block disposes the command after execution, even when ExecuteNonQuery
            // throws.
            using (DbCommand dbCommand = database.GetSqlStringCommand(sb.ToString()))
            {
                // The parameter names match the @ placeholders in the SQL text above, and
                // customerId is sent as a non-Unicode string.
                database.AddInParameter(dbCommand, "Customer_ID", DbType.AnsiString, customerId);
                // BalanceDate is typed as a Date, while Input_Date below keeps the full DateTime,
                // time of day included.
                database.AddInParameter(dbCommand, "BalanceDate", DbType.Date, balanceDate);
                database.AddInParameter(dbCommand, "ReserveMoney", DbType.Decimal, reserveMoney);
                database.AddInParameter(dbCommand, "Input_Date", DbType.DateTime, inputDate);
                database.ExecuteNonQuery(dbCommand);
            }
        }
        #region IsPosBalance(DateTime date)
        /// <summary>
        /// 查询指定日期的是否日结。
        /// </summary>
        /// <param name="customerID">机构代码。</param>
        /// <param name="date">日期。</param>
        /// <returns>已日结返回true，否则返回false。</returns>
        public static bool IsPosBalance(string customerID, DateTime date)
        {
            //建立sql语句
            StringBuilder sb = new StringBuilder();
            // This static method builds its own DataAccess and does not depend on any instance
            // state.
            DataAccess da = new DataAccess();

            // COUNT(1) returns how many balance rows match the customer and the date, so the
            // result is 0 when the day has not been balanced.
            sb.AppendLine("SELECT  COUNT(1)");
            sb.AppendLine("FROM    PosDayBalance");
            sb.AppendLine("WHERE   Customer_ID = @Customer_ID");
            sb.AppendLine("        AND BalanceDate = @BalanceDate");

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.Text);
            parameters[0].Value = customerID;
            parameters[1] = da.AddParameter("@BalanceDate", DataAccess.DataType.Text);
            // The DateTime is assigned directly, with any time of day it carries, even though the
            // parameter is declared as text.
            parameters[1].Value = date;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            //建立返回值
            int iCount = 0;
            // ExecuteScalar returns the first column of the first row, which here is the count.
            object obj = da.ExecuteScalar(cs);

            // A DBNull result leaves iCount at 0, and TryParse also leaves it at 0 if the text is
            // not an integer.
            if (obj.GetType() != typeof(DBNull))
            {
                int.TryParse(obj.ToString(), out iCount);
            }

            // Any count above zero counts as balanced; for example, a scalar "1" parses to 1 and
            // gives true, and duplicate rows also give true.
            return iCount > 0;
        }
        #endregion

        #region        --GetBillMaxId()
        /// <summary>
        /// 查询单据流水号(服务器调用)。
        /// </summary>
        /// <param name="businessModule">单据类型.</param>
        /// <returns>流水号。</returns>
        public string GetBillMaxId(BusinessModule businessModule)
        {
            string estr_BillPreFix;
            string estr_BillTableName;
            string estr_BillIdField;
            // ParseBillTable fills the prefix, table name and id field for the module; a return of
            // -1 ends the method with an empty string before any database call.
            if (-1 == this.ParseBillTable(businessModule, out estr_BillPreFix, out estr_BillTableName, out estr_BillIdField))
                return string.Empty;
            string retValue = "";
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[4];
            parameters[0] = da.AddParameter("@preFix", DataAccess.DataType.Text);
            parameters[0].Value = estr_BillPreFix;
            parameters[1] = da.AddParameter("@tableName", DataAccess.DataType.Text);
            parameters[1].Value = estr_BillTableName;
            parameters[2] = da.AddParameter("@fieldName", DataAccess.DataType.Text);
            parameters[2].Value = estr_BillIdField;
            // The output parameter is declared with size 20, which limits the length of the bill
            // id the procedure can return.
            parameters[3] = da.AddParameter("@maxBillId", DataAccess.DataType.Text, 20);
            // Because the parameter is output only, it has no value until pn_GetMaxBillId has run.
            parameters[3].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetMaxBillId";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetMaxBillId(@preFix:output)。");
            da.ExecuteNonQuery(ct);
            // The value is read from the parameter object after execution; a DBNull output becomes
            // an empty string through ToString.
            retValue = parameters[3].Value.ToString();
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetBillMaxId(businessModule:" + businessModule.ToString() + ")。");
            return retValue;
        }
        #endregion
        #region GetShopBillSummary

        /// <summary>
        /// 获取店铺单据汇总。
        /// </summary>
        /// <param name="businessModule">单据类型。</param>
        /// <param name="postState">过账状态。</param>
        /// <param name="customerId">机构代码。</param>
        /// <param name="date">单据日期。</param>
        /// <returns>单据汇总数组。</returns>
        public BillSummary[] GetShopBillSummary(
            BusinessModule businessModule, PostState postState, string customerId, object date)
        {
            // BusinessModule.All is sent as bill type 0, as PostState.All is sent as 0 below. Any
            // module not listed leaves the value at -1 and is still sent to the procedure.
            int iBillType = -1;
            switch (businessModule)
            {
                //单据类型:全部
                case BusinessModule.All:
                    iBillType = 0;
                    break;
                //单据类型:配货单据
                case BusinessModule.ShopAccept1:
                    iBillType = 1;
                    break;
                //单据类型:返货单据
                case BusinessModule.ShopAccept2:
                    iBillType = 2;
                    break;
                //单据类型:销售单据
                case BusinessModule.ShopSales:
                    iBillType = 3;
                    break;
            }
            //整理指定的过账状态
            int iPostSate = 0;
            // Posted is sent as 1, Unposted as -1 and All as 0; any other PostState stays 0 and is
            // therefore treated like All.
            switch (postState)
            {
                //过账状态:全部
                case PostState.All:
                    iPostSate = 0;
                    break;
                //过账状态:已过账
                case PostState.Posted:
                    iPostSate = 1;
                    break;
                //过账状态:未过账
                case PostState.Unposted:
                    iPostSate = -1;
                    break;
            }

            // The zero-length default means an empty result returns an empty array, not null.
            BillSummary[] ret = new BillSummary[0];
            DataAccess da = new DataAccess();

            // The parameter array holds only what is supplied: 4 slots, minus one for an empty
            // customerId and one for a null date. For example, customerId "" with a date gives 3
            // slots, with the date at index 2.
            int iLength = 4;
            // customerId must not be null, because Equals is called on it.
            if (customerId.Equals("")) iLength--;
            // A non-null date must hold a boxed DateTime, because it is cast to DateTime further
            // down.
            if (date == null) iLength--;
            IDataParameter[] parameters = new IDataParameter[iLength];

            parameters[0] = da.AddParameter("@billType", DataAccess.DataType.Integer);
            parameters[0].Value = iBillType;
            parameters[1] = da.AddParameter("@postState", DataAccess.DataType.Integer);
            parameters[1].Value = iPostSate;

            if (!customerId.Equals(""))
            {
                parameters[2] = da.AddParameter("@customerId", DataAccess.DataType.Text);
                parameters[2].Value = customerId;
            }
            if (date != null)
            {
                // iLength - 1 always puts the date in the last slot, index 3 when a customerId is
                // present and index 2 when it is not.
                parameters[iLength - 1] = da.AddParameter("@date", DataAccess.DataType.DateTime);
                parameters[iLength - 1].Value = (DateTime)date;
            }


            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetShopBillSummaryList";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetShopBillSummaryList。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            // When no rows come back, the empty array from above is returned unchanged.
            if (dt.Rows.Count >= 1)
            {
                ret = new BillSummary[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ret[i] = new BillSummary();
                    #region --赋值
                    // The module comes from the argument, not from the row, so with
                    // BusinessModule.All each summary carries All while BillType holds the type
                    // text from the row.
                    ret[i].BusinessModule = businessModule;
                    ret[i].BillType = dt.Rows[i]["billType"].ToString();
                    ret[i].BillId = dt.Rows[i]["billId"].ToString();
                    ret[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    ret[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    // A null billDate leaves Date at its default.
                    if (!dt.Rows[i]["billDate"].Equals(System.DBNull.Value))
                    {
                        DateTime dtTemp = ret[i].Date;
                        // If parsing fails, TryParse sets dtTemp to DateTime.MinValue, which then
                        // replaces the earlier Date value.
                        DateTime.TryParse(dt.Rows[i]["billDate"].ToString(),
                            out dtTemp);
                        ret[i].Date = dtTemp;
                    }
                    // bool.Parse accepts only True/False text, which is what a bit column gives
                    // through ToString; a null posted cell becomes "" and throws a
                    // FormatException.
                    ret[i].IsPosted = bool.Parse(dt.Rows[i]["posted"].ToString());
                    ret[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    ret[i].SupplyId = dt.Rows[i]["supplyId"].ToString();
                    ret[i].SupplyAbbrev = dt.Rows[i]["supplyAbbrev"].ToString();
                    ret[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    ret[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    // A null quantity leaves Quantity at its default; any other value must be
                    // integer text for int.Parse.
                    if (!dt.Rows[i]["quantity"].Equals(System.DBNull.Value))
                        ret[i].Quantity = int.Parse(dt.Rows[i]["quantity"].ToString());
                    #endregion
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetShopBillSummary。");
            return ret;
        }
        #endregion

        #region GetSizeListBySizeClass(string sizeClass)
        /// <summary>
        /// 获取指定分类的尺码集。
        /// </summary>
        /// <param name="sizeClass">尺码分类。</param>
        /// <returns>尺码集合。</returns>
        public string[] GetSizeListBySizeClass(string sizeClass)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@sizeClass", DataAccess.DataType.Text);
            parameters[0].Value = sizeClass;

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetSizeListBySizeClass";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetSizeListBySizeClass(@sizeClass:" + sizeClass + ")。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            // Stays null when the procedure returns no rows, so callers get null rather than an
            // empty array.
            string[] sizeList = null;
            if (dt.Rows.Count >= 1)
            {
                sizeList = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Sizes are copied in the order the procedure returns them, one entry per row.
                    sizeList[i] = dt.Rows[i]["size"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行pn_GetSizeListBySizeClass(sizeClass:" + sizeClass + ")。");
            return sizeList;
        }
        #endregion
        #region GetGoodsSizeClassList()
        /// <summary>
        /// 获取吊牌规格。
        /// </summary>
        /// <returns>吊牌规格。</returns>
        public GoodsSizeClass[] GetGoodsSizeClassList()
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[0];

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetGoodsSizeClassList";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetGoodsSizeClassList。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            // Null is returned when no rows exist, just as in GetSizeListBySizeClass.
            GoodsSizeClass[] gsc = null;
            if (dt.Rows.Count >= 1)
            {
                gsc = new GoodsSizeClass[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    gsc[i] = new GoodsSizeClass();
                    gsc[i].SizeClass = dt.Rows[i]["size_class"].ToString();
                    gsc[i].Size = dt.Rows[i]["size"].ToString();
                    gsc[i].FieldName = dt.Rows[i]["fieldName"].ToString();
                    // A null displayIndex leaves DisplayIndex at its default instead of failing in
                    // int.Parse.
                    if (!dt.Rows[i]["displayIndex"].Equals(System.DBNull.Value))
                        gsc[i].DisplayIndex = int.Parse(dt.Rows[i]["displayIndex"].ToString());
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetGoodsSizeClassList。");
            return gsc;
        }
        #endregion
        #region GetGoodsSizeClassHorzList()
        /// <summary>
        /// 获取吊牌规格(横向)。
        /// </summary>
        /// <returns>吊牌规格。</returns>
        public GoodsSizeClass[] GetGoodsSizeClassHorzList()
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[0];

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetGoodsSizeClassHorzList";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetGoodsSizeClassHorzList。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            // Null when no rows come back.
            GoodsSizeClass[] gsc = null;
            if (dt.Rows.Count >= 1)
            {
                gsc = new GoodsSizeClass[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    gsc[i] = new GoodsSizeClass();
                    gsc[i].SizeClass = dt.Rows[i]["size_class"].ToString();
                    // Every column after the first is taken as a size, by position; for example, a
                    // result with 4 columns gives each row a SizeHorz array of 3 holding columns 1
                    // to 3.
                    gsc[i].SizeHorz = new string[dt.Columns.Count - 1];
                    for (int j = 1; j < dt.Columns.Count; j++)
                        gsc[i].SizeHorz[j - 1] = dt.Rows[i][j].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetGoodsSizeClassHorzList。");
            return gsc;
        }
        #endregion
        #region GetUnfinishedDataList(string customerId)
        /// <summary>
        /// 获取未完成单据。
        /// </summary>
        /// <param name="customerId">销往处代码。</param>
        /// <returns></returns>
        public LorsaTix.Base.UnfinishedData[] GetUnfinishedDataList(string customerId)
        {
            // The zero-length default is returned when no unfinished bills are found.
            UnfinishedData[] ret = new UnfinishedData[0];
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@customerId",
                DataAccess.DataType.Text);
            parameters[0].Value = customerId;

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetUnfinishedList";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetUnfinishedList(customerId:" + customerId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            if (dt.Rows.Count >= 1)
            {
                ret = new UnfinishedData[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    #region --赋值
                    ret[i] = new UnfinishedData();
                    // A null bill date leaves BillDate at its default; a value that fails to parse
                    // sets it to DateTime.MinValue through TryParse.
                    if (!dt.Rows[i]["billDate"].Equals(System.DBNull.Value))
                    {
                        DateTime dtTemp = ret[i].BillDate;
                        DateTime.TryParse(dt.Rows[i]["BillDate"].ToString(), out dtTemp);
                        ret[i].BillDate = dtTemp;
                    }
                    ret[i].BillId = dt.Rows[i]["billId"].ToString();
                    ret[i].BillType = dt.Rows[i]["billType"].ToString();
                    ret[i].DeliveryAbbrev = dt.Rows[i]["deliveryAbbrev"].ToString();
                    ret[i].DeliveryId = dt.Rows[i]["deliveryId"].ToString();
                    ret[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    #endregion
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetRetailPaymentList()。");
            return ret;
        }
        #endregion

        #region    --GetLocaleString(string moduleId, string localeId)
        /// <summary>
        /// 获取系统描述。
        /// </summary>
        /// <param name="moduleId">模块名。</param>
        /// <param name="localeId">本地虚拟化标记。</param>
        /// <returns>控件代码和描述。</returns>
        public Property[] GetLocaleString(string moduleId, string localeId)
        {
            Property[] ret = new Property[0];
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = da.AddParameter("@moduleId",
                DataAccess.DataType.Text);
            parameters[0].Value = moduleId;
            parameters[1] = da.AddParameter("@localeId",
                DataAccess.DataType.Text);
            parameters[1].Value = localeId;

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetLocaleString";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetLocaleString(@moduleId:" + moduleId + ",@localeId:" + localeId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            // The array is replaced only when rows exist; with none, the loop below does not run
            // and the empty array is returned.
            if (dt.Rows.Count >= 1) ret = new Property[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ret[i] = new Property();
                // key and value receive the raw cell objects, not strings, so a null cell reaches
                // the caller as DBNull.Value.
                ret[i].key = dt.Rows[i]["id"];
                ret[i].value = dt.Rows[i]["caption"];
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetLocaleString(moduleId:" + moduleId + ",localeId:" + localeId + ")。");
            return ret;
        }
        #endregion
        #region GetOrderMode()
        /// <summary>
        /// 获取订单类型信息。
        /// </summary>
        /// <returns></returns>
        public string[] GetOrderMode()
        {
            // An empty array is returned when pn_GetOrderMode yields no rows.
            string[] ret = new string[0];
            DataAccess da = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[0];

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetOrderMode";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetOrderMode()。");
            DataTable dt = da.ExecuteQueryDataTable(ct);

            if (dt.Rows.Count >= 1)
            {
                ret = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row adds one mode string, in the order the procedure returns.
                    ret[i] = dt.Rows[i]["mode"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetOrderMode()。");
            return ret;
        }
        #endregion
        #region WriteCustomerUnfinished()
        /// <summary>
        /// 更新客户订货与店铺盘点的数量。
        /// </summary>
        public void WriteCustomerUnfinished()
        {
            #region 声明变量
            DataAccess da = new DataAccess();
            // The procedure takes no parameters, so it acts on whatever data it selects by itself.
            IDataParameter[] parameters = new IDataParameter[0];
            #endregion
            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_WriteCustomerUnfinished";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_WriteCustomerUnfinished()。");
            // Any exception propagates, and the success log below is then skipped.
            da.ExecuteNonQuery(ct);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行WriteCustomerUnfinished()。");
        }
        #endregion

        /// <summary>
        /// 获取所有尺码分类及方向。
        /// </summary>
        /// <returns></returns>
        public Property[] GetSizeClassList()
        {
            DataAccess da = new DataAccess();

            // All DictSize rows are loaded once, ordered by class and then DisplayIndex; each
            // class later filters this view instead of running a new query.
            string sql = "SELECT * FROM DictSize ORDER BY Size_Class, DisplayIndex";
            DataView dvSize = da.ExecuteQueryDataTable(sql).DefaultView;

            // GROUP BY gives one row per distinct size class, and that fixes the length of the
            // result array.
            sql = "SELECT Size_Class FROM DictSize GROUP BY Size_Class";
            DataTable SizeClassList = da.ExecuteQueryDataTable(sql);

            Property[] List = new Property[SizeClassList.Rows.Count];
            int i = 0;
            foreach (DataRow dr in SizeClassList.Rows)
            {
                // The filter limits the view to the current class, and with no Sort set on the
                // view the rows keep the DisplayIndex order of the query.
                dvSize.RowFilter = "Size_Class = '" + dr["Size_Class"].ToString() + "'";
                List[i] = new Property();
                List[i].key = dr["Size_Class"].ToString();
                // The value starts with the class name and each trimmed size is added after "  |
                // "; for example, class A with sizes S and M gives "A  |  S  |  M".
                List[i].value = dr["Size_Class"].ToString();

                for (int j = 0; j < dvSize.Count; j++)
                {
                    List[i].value += "  |  " + dvSize[j].Row["Size"].ToString().Trim();
                }

                // i moves in step with the grouped rows, so each class fills exactly one slot.
                i++;
            }

            // Only the success log is written here; no IoLogDB entry comes before the queries.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetSizeClassList()。");

            return List;
        }

        /// <summary>
        /// 获取所有尺码类型及方向。
        /// </summary>
        /// <returns></returns>
        public Property[] GetSizeTypeList()
        {
            DataAccess da = new DataAccess();
            string sql = "SELECT * FROM DictSizeType ORDER BY SizeTypeID, DisplayIndex";
            // All DictSizeType rows are loaded once and then filtered per type, in the same way as
            // GetSizeClassList.
            DataView dvSizeType = da.ExecuteQueryDataTable(sql).DefaultView;

            sql = "SELECT SizeTypeID FROM DictSizeType GROUP BY SizeTypeID";
            DataTable SizeTypeList = da.ExecuteQueryDataTable(sql);

            Property[] List = new Property[SizeTypeList.Rows.Count];
            int i = 0;
            foreach (DataRow dr in SizeTypeList.Rows)
            {
                // The view keeps the query's SizeTypeID, DisplayIndex order, so the type names are
                // joined in display order.
                dvSizeType.RowFilter = "SizeTypeID = '" + dr["SizeTypeID"].ToString() + "'";
                List[i] = new Property();
                List[i].key = dr["SizeTypeID"].ToString();
                List[i].value = dr["SizeTypeID"].ToString();

                for (int j = 0; j < dvSizeType.Count; j++)
                {
                    // The result looks like "T  |  X  |  Y" for a type T with entries X and Y.
                    List[i].value += "  |  " + dvSizeType[j].Row["SizeType"].ToString().Trim();
                }

                i++;
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetSizeTypeList()。");

            return List;
        }
        #region GetBrandListByUser(string userId)
        /// <summary>
        /// 查询用户品牌。
        /// </summary>
        /// <param name="userId">用户代码。</param>
        /// <returns>品牌数组。</returns>
        public string[] GetBrandListByUser(string userId)
        {
            // Stays null when the user has no brands.
            string[] brandList = null;
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@userId", DataAccess.DataType.Text);
            parameters[0].Value = userId;

            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            ct.CommandText = "pn_GetBrandListByUser";
            ct.CommandType = CommandType.StoredProcedure;
            ct.Parameters = parameters;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "执行存储过程pn_GetBrandListByUser(@userId:" + userId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(ct);
            if (dt.Rows.Count >= 1)
            {
                brandList = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each cell goes through Common.ToString rather than the cell's own ToString.
                    brandList[i] = Common.ToString(dt.Rows[i]["brand"]);
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetBrandListByUser(userId:" + userId + ")。");
            return brandList;
        }
        #endregion
        #region CallMe()
        /// <summary>
        /// 测试数据库连接。
        /// </summary>
        /// <returns>成功返回空串，失败返回错误信息。</returns>
        public string CallMe()
        {
            // An empty string means the test call succeeded.
            string str = "";
            try
            {

                DataAccess da = new DataAccess();
                IDataParameter[] parameters = new IDataParameter[0];

                DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
                ct.CommandText = "pn_GetServerDate";
                ct.CommandType = CommandType.StoredProcedure;
                ct.Parameters = parameters;
                // The returned table is not used; only whether pn_GetServerDate runs without
                // throwing matters.
                DataTable dt = da.ExecuteQueryDataTable(ct);
            }
            catch (Exception ex)
            {
                // Every exception is caught and only its message is returned, so nothing
                // propagates to the caller.
                str = ex.Message;
            }
            return str;
        }
        #endregion
        #region CanDeleteBase(int id, string[] values)
        /// <summary>
        /// 判断指定的基本资料是否允许删除。
        /// </summary>
        /// <param name="id">基本资料序号。</param>
        /// <param name="values">参数值。</param>
        /// <returns>允许删除返回true,不允许删除返回false。</returns>
        public bool CanDeleteBase(int id, string[] values)
        {
            #region 数据类型
            DataAccess da = new DataAccess();
            int variableCount = 0;
            string proName = "";
            bool ret;
            #endregion
            #region 取得数据规则并且有必要作出判断删除则直接跳出
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@p1", DataAccess.DataType.Integer);
            parameters[0].Value = id;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            // A rule row is returned only for this id when it names a check procedure;
            // fieldjudgment defaults to 0 when null.
            cmd.CommandText = "SELECT ISNULL(fieldjudgment,0),jDelProcName FROM tn_baselist WHERE id=@p1 AND ISNULL(jDelProcName,'')<>''";
            cmd.CommandType = CommandType.Text;
            cmd.Parameters = parameters;
            DataTable dt = da.ExecuteQueryDataTable(cmd);
            // When there is no rule, or no table comes back, deletion is allowed without calling
            // any procedure.
            if (dt == null || !(dt.Rows.Count > 0)) return true;
            variableCount = int.Parse(dt.Rows[0][0].ToString());
            proName = dt.Rows[0][1].ToString();
            // A procedure name made only of spaces also allows the deletion.
            if (proName.Trim().Equals("")) return true;
            #endregion
            #region 执行存储过程
            //设定参数
            variableCount = values.Length;
            // true stays the answer if the procedure leaves its output parameter null.
            ret = true;
            // values must not be null. @p0 is the output result and @p1 to @pN come from values in
            // order; for example, two values give a 3-slot array with @p1 set to values[0] and @p2
            // set to values[1].
            IDataParameter[] parameters1 = new IDataParameter[variableCount + 1];
            parameters1[0] = da.AddParameter("@p0", DataAccess.DataType.Integer);
            parameters1[0].Direction = ParameterDirection.Output;
            for (int i = 1; i <= variableCount; i++)
            {
                parameters1[i] = da.AddParameter("@p" + i.ToString(), DataAccess.DataType.Text);
                parameters1[i].Value = values[i - 1];
            }
            //编制sql语句
            DataAccess.CommandStruct ct = new DataAccess.CommandStruct();
            // The stored procedure name comes from the tn_baselist row, not from code, so each
            // base-data id can point to its own check.
            ct.CommandText = proName;
            ct.Parameters = parameters1;
            ct.CommandType = CommandType.StoredProcedure;
            //执行
            da.ExecuteNonQuery(ct);
            #endregion
            // Only an output of exactly "1" allows deletion; 0 or any other value denies it, and
            // DBNull keeps the default true.
            if (!(parameters1[0].Value == DBNull.Value))
                ret = parameters1[0].Value.ToString().Equals("1");
            return ret;
        }
        #endregion
        #region GetBaseDataSet()
        /// <summary>
        /// 查询基本资料集。
        /// </summary>
        /// <returns>数据集。</returns>
        public DataSet GetBaseDataSet()
        {
            DataSet ds = null;
            DataAccess da = new DataAccess();
            // Only rows with usable=1 are returned, in whatever structure ExecuteQueryDataSet
            // builds.
            ds = da.ExecuteQueryDataSet("SELECT * FROM tn_BaseList WHERE usable=1");
            // Here the IoLogDB entry is written after the query has already run, while other
            // methods in this class log before the call.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile,
                    ToString(), "执行过程GetBaseDataSet()。");
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile,
                ToString(), "成功执行GetBaseDataSet()。");
            return ds;
        }
        #endregion
    }
}
