/*
 * Reads and writes retail check data in SQL Server for the shop-sales business class. SaveBuOrder
 * and GetCheckDetailData copy rows supplied by the caller into global temporary tables named "##"
 * plus a GUID. They then pass only that table name to a stored procedure, so all the steps must
 * run on one opened DataAccess. GetShopSalesDetail loads a check's lines and hands them to
 * ProcessShopSalesDetail. That method works out a delivery status for each line from split-order
 * rows, which GetSplitRetailOrderDetail fetches on the same DataAccess. The exchange-list
 * overloads ask an enhancement plugin first and fall back to a stored procedure. The last region
 * loads a plugin by reflection; CreatePluginInstance must run before IsOverrideSave and
 * OverrideSave, or they return false or an empty string.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Dorvitec.DB;
using System.Text;
using System.Globalization;
using Torvoza.Core;
using System.Collections;

namespace LorsaTix
{
    public partial class ShopSalesBusiness
    {
        public string SaveBuOrder(string customer_id, string manual_id,
            DateTime order_date, string userid, string remark,
            DataSet dsDetail, bool postOrderByOption, bool postOrder)
        {
            DataAccess dataAccess = new DataAccess();
            try
            {
                // The connection is held open from here to the finally block. SQL Server drops a
                // ## table once the session that created it ends, so the CREATE, the INSERTs, the
                // merge and the procedure call rely on sharing this one session.
                dataAccess.ManualConnection = true;
                dataAccess.Open();

                #region 预处理明细数据

                string tableName_New = "";//新临时表
                StringBuilder sb = new StringBuilder();

                DataTable dt = dsDetail.Tables[0];
                // sizeCount fixes how many size columns S1..Sn exist. The same count drives the
                // temp table layout, every INSERT and the merge, so the column lists line up.
                // dsDetail must have a column for each of S1..Sn, or the lookup at dr["S" + i]
                // throws.
                int sizeCount = new GenericBusiness().GetMaxSizeCount();

                // Rows are copied only when the detail table has at least one row.
                if (dt.Rows.Count >= 1)
                {
                    #region 创建临时表
                    sb.Length = 0;
                    string sizeFields = "";
                    // Example: sizeCount 3 gives ",S1,S2,S3". The leading comma lets the text be
                    // added straight onto a column list.
                    for (int i = 1; i <= sizeCount; i++)
                    {
                        sb.AppendFormat(",S{0}", i);
                    }
                    sizeFields = sb.ToString();
                    // Format "N" gives 32 hex digits with no hyphens, so each call gets its own
                    // global temp table name.
                    tableName_New = "##" + Guid.NewGuid().ToString("N");
                    sb.Length = 0;
                    // SELECT TOP 0 ... INTO creates the table with the source column types and
                    // copies no rows, even though the FROM list is a cross join. Discount takes
                    // UnitPrice's type and deliver_date takes Input_date's type. The unqualified S
                    // columns are resolved from the joined tables.
                    sb.AppendLine("SELECT TOP 0 g.Goods_No,clr.ColorId,gl.Long,g.UnitPrice,g.UnitPrice Discount,g.Input_date deliver_date");
                    sb.AppendLine(sizeFields);
                    sb.AppendFormat("INTO [{0}]", tableName_New);
                    sb.AppendLine();
                    sb.AppendLine("FROM Goods g,GoodsColor clr,GoodsLong gl,OrderDetail c");
                    dataAccess.ExecuteNonQuery(sb.ToString());
                    #endregion

                    #region 组织数据
                    foreach (DataRow dr in dt.Rows)
                    {
                        sb.Length = 0;
                        sb.AppendFormat("INSERT INTO [{0}]", tableName_New);
                        sb.AppendLine("(Goods_No,ColorId,Long,UnitPrice,Discount,deliver_date");
                        sb.AppendLine(sizeFields);
                        sb.AppendLine(")");
                        // Invariant culture keeps the decimal point as "." whatever the server
                        // locale is. Text values are wrapped in quotes and pass through
                        // EscapeSqlText; the two prices are written unquoted as numbers.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "VALUES('{0}','{1}','{2}',{3},{4},'{5}'",
                            EscapeSqlText(dr["goods_no"]), EscapeSqlText(dr["colorid"]), EscapeSqlText(dr["long"]),
                            ConvertService.ConvertToDecimal(dr["unitprice"]), ConvertService.ConvertToDecimal(dr["Discount"]),
                            EscapeSqlText(dr["deliver_date"]));
                        for (int i = 1; i <= sizeCount; i++)
                        {
                            object val = dr["S" + i.ToString()];
                            // A null or DBNull size quantity becomes 0, so every VALUES list
                            // carries exactly sizeCount numbers after the six fixed values.
                            if (val == null || val == DBNull.Value)
                                val = 0;
                            sb.AppendFormat(CultureInfo.InvariantCulture, ",{0}", ConvertService.ConvertToDecimal(val));
                        }
                        sb.AppendLine(")");
                        dataAccess.ExecuteNonQuery(sb.ToString());
                    }
                    #endregion
                }

                string havingSql = "";
                // Example: sizeCount 2 gives "having SUM(0+S1+S2)>0". This drops merged groups
                // whose total quantity over all sizes is zero or negative. The leading 0 keeps the
                // expression valid. With no size columns, no HAVING clause is added.
                if (sizeCount >= 1)
                {
                    havingSql = "having SUM(0";
                    for (int i = 1; i <= sizeCount; i++)
                    {
                        havingSql += "+S" + i;
                    }
                    havingSql += ")>0";
                }

                #region 作合并处理
                // Rows that share goods, colour, long, unit price, discount and delivery date are
                // collapsed into one row, with each size quantity summed.
                string tableName_Merge = "##" + Guid.NewGuid().ToString("N");
                sb.Length = 0;
                sb.AppendLine("SELECT Goods_No,ColorId,Long,UnitPrice,Discount,deliver_date");
                for (int i = 1; i <= sizeCount; i++)
                {
                    // Each size column is summed under its own name, for example ",SUM(S1) AS S1",
                    // so the merged table keeps the S1..Sn layout.
                    sb.AppendFormat(",SUM(S{0}) AS S{0} ", i);
                }
                sb.AppendLine("INTO [" + tableName_Merge + "]");
                sb.AppendLine("FROM [" + tableName_New + "]");
                sb.AppendLine("GROUP BY Goods_No,ColorId,Long,UnitPrice,Discount,deliver_date");
                if (!string.IsNullOrEmpty(havingSql))
                {
                    sb.AppendLine(havingSql);
                }
                dataAccess.ExecuteNonQuery(sb.ToString());
                // From here on the name points to the merged table, so @DtDetail passes the merged
                // rows rather than the raw copy.
                tableName_New = tableName_Merge;
                #endregion
                #endregion

                // @DtDetail carries the temp table's name, not the data; the procedure reads the
                // rows from that table itself.
                IDataParameter[] pars = new IDataParameter[9];
                pars[0] = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
                pars[0].Value = customer_id;
                pars[1] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.String);
                pars[1].Value = manual_id;
                pars[2] = dataAccess.AddParameter("@order_date", DataAccess.DataType.DateTime);
                pars[2].Value = order_date;
                pars[3] = dataAccess.AddParameter("@Operator", DataAccess.DataType.String);
                pars[3].Value = userid;
                pars[4] = dataAccess.AddParameter("@Remark", DataAccess.DataType.String);
                pars[4].Value = remark;
                pars[5] = dataAccess.AddParameter("@DtDetail", DataAccess.DataType.String);
                pars[5].Value = tableName_New;
                // @BillId is an output parameter of size 100. It is read only after the procedure
                // runs, at the return below.
                pars[6] = dataAccess.AddParameter("@BillId", DataAccess.DataType.String, 100);
                pars[6].Direction = ParameterDirection.Output;
                pars[7] = dataAccess.AddParameter("@PostOrderByOption", DataAccess.DataType.Integer);
                pars[7].Value = (postOrderByOption ? 1 : 0);
                pars[8] = dataAccess.AddParameter("@PostOrder", DataAccess.DataType.Integer);
                pars[8].Value = (postOrder ? 1 : 0);

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_SaveBuOrder";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = pars;

                dataAccess.ExecuteNonQuery(cs);

                return pars[6].Value.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, closing the connection and turning off manual
                // mode.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        /// <summary>
        /// Converts the value to text and doubles each single quote so it can sit inside a quoted
        /// SQL literal; for example O'Neil becomes O''Neil. Convert.ToString returns an empty
        /// string for null and for DBNull.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        public DataSet GetCheckDetailData(string userId, string customer_id, DateTime dtBegin, DateTime dtEnd, DataSet dsGoods)
        {
            DataAccess dataAccess = new DataAccess();
            try
            {
                dataAccess.ManualConnection = true;
                dataAccess.Open();

                #region 预处理数据
                string tableName_New = "";//新临时表
                if (dsGoods != null)
                {
                    DataTable dt = dsGoods.Tables[0];
                    if (dt.Rows.Count >= 1)
                    {
                        #region 创建临时表
                        tableName_New = "##" + Guid.NewGuid().ToString("N");
                        // TOP 0 INTO copies only the Goods_No column definition from Goods.
                        dataAccess.ExecuteNonQuery("SELECT TOP 0 Goods_No INTO [" + tableName_New + "] FROM Goods");
                        #endregion

                        #region 组织数据
                        // Each goods number is inserted through its own parameterised command, one
                        // round trip per row.
                        foreach (DataRow dr in dt.Rows)
                        {
                            IDataParameter[] insertPars = new IDataParameter[1];
                            insertPars[0] = dataAccess.AddParameter("@Goods_No", DataAccess.DataType.String);
                            // The first column is used whatever its name is.
                            insertPars[0].Value = Convert.ToString(dr[0]);

                            DataAccess.CommandStruct insertCs = new DataAccess.CommandStruct();
                            insertCs.CommandText = "INSERT INTO [" + tableName_New + "] VALUES(@Goods_No)";
                            insertCs.CommandType = CommandType.Text;
                            insertCs.Parameters = insertPars;
                            dataAccess.ExecuteNonQuery(insertCs);
                        }
                        #endregion
                    }
                }
                #endregion

                IDataParameter[] pars = new IDataParameter[5];
                pars[0] = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
                pars[0].Value = customer_id;
                pars[1] = dataAccess.AddParameter("@begindate", DataAccess.DataType.DateTime);
                pars[1].Value = dtBegin;
                pars[2] = dataAccess.AddParameter("@enddate", DataAccess.DataType.DateTime);
                pars[2].Value = dtEnd;
                pars[3] = dataAccess.AddParameter("@DtGoods", DataAccess.DataType.String);
                pars[3].Value = tableName_New;
                pars[4] = dataAccess.AddParameter("@userid", DataAccess.DataType.String);
                pars[4].Value = userId;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_GetCheckDetailData";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = pars;

                // The result is fetched while the connection is still open; the finally block
                // closes it afterwards.
                return dataAccess.ExecuteQueryDataSet(cs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        /// <summary>
        /// Loads a check's lines, adds delivery-status columns to them, then appends a table named
        /// "CheckScale" with the check's employees, their names and their Scale values.
        /// </summary>
        public DataSet GetShopSalesDetail(string checkID)
        {
            DataAccess dataAccess = new DataAccess();
            dataAccess.ManualConnection = true;

            IDataParameter[] pars = new IDataParameter[1];
            pars[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
            pars[0].Value = checkID;

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopSalesDetail";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = pars;

            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);

            // The same DataAccess is passed down, so the split-order temp tables created for each
            // retail order are read back in the session that filled them.
            this.ProcessShopSalesDetail(dataAccess, ds.Tables[0]);

            // The source table depends on the ID's prefix: an ID starting with "L" reads
            // CheckLScale and any other reads CheckScale. checkID must not be null here.
            string sql = string.Format(
                @"SELECT a.CheckID,a.Employee,b.Name EmployeeName,a.Scale 
                                             FROM [{0}] a
                                                LEFT JOIN BuisnessMan b ON a.Employee=b.BuisnessManID
                                             WHERE a.CheckID=@CheckID",
                checkID.StartsWith("L") ? "CheckLScale" : "CheckScale");

            // A fresh parameter array is built because each command is given its own parameters.
            IDataParameter[] pars1 = new IDataParameter[1];
            pars1[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
            pars1[0].Value = checkID;

            DataAccess.CommandStruct cs1;
            cs1 = new DataAccess.CommandStruct();
            cs1.CommandText = sql;
            cs1.CommandType = CommandType.Text;
            cs1.Parameters = pars1;

            DataTable dtCheckScale = dataAccess.ExecuteQueryDataTable(cs1);
            dataAccess.Close();
            // The table is named "CheckScale" whichever source table was used. A copy is added
            // because DataSet.Tables.Add throws when a table already belongs to another DataSet.
            dtCheckScale.TableName = "CheckScale";
            ds.Tables.Add(dtCheckScale.Copy());

            return ds;
        }

        /// <summary>
        /// Adds four columns to the detail table. Only lines with a non-blank RetailOrderID are
        /// filled in; the new columns stay DBNull on the other lines.
        /// </summary>
        private void ProcessShopSalesDetail(DataAccess dataAccess, DataTable dt)
        {
            dt.Columns.Add("DeliveryStatusID", typeof(int));
            dt.Columns.Add("DeliveryStatusName", typeof(string));
            dt.Columns.Add("SplitRetailOrderID", typeof(string));
            dt.Columns.Add("SplitRetailOrderAutoID", typeof(string));

            // A cache of split-detail tables keyed by retail order ID, ignoring case. Each order
            // is fetched once per call, however many lines refer to it.
            Hashtable ht = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            foreach (DataRow dr in dt.Rows)
            {
                string retailOrderId = Common.ToString(dr["RetailOrderID"]).Trim();
                if (!string.IsNullOrEmpty(retailOrderId))
                {
                    // Defaults are set first. They stay in place when the order has no split rows
                    // at all.
                    dr["DeliveryStatusID"] = 0;
                    dr["DeliveryStatusName"] = "未处理";
                    dr["SplitRetailOrderID"] = "";
                    dr["SplitRetailOrderAutoID"] = "";

                    // Trailing spaces are trimmed from the key values before they go into the
                    // RowFilter text.
                    string goodsNo = Common.ToString(dr["Goods_No"]).TrimEnd();
                    string colorID = Common.ToString(dr["ColorID"]).TrimEnd();
                    string longName = Common.ToString(dr["Long"]).TrimEnd();
                    string sizeName = Common.ToString(dr["Size"]).TrimEnd();
                    // The discount price is later written into the filter with invariant culture,
                    // so 12.5 appears as "12.5" and not "12,5".
                    decimal discountPrice = Common.ToDecimal(dr["DiscountPrice"]);

                    DataTable dtSplitRetailOrderDetail = null;
                    if (!ht.ContainsKey(retailOrderId))
                    {
                        dtSplitRetailOrderDetail = GetSplitRetailOrderDetail(dataAccess, retailOrderId);
                        ht.Add(retailOrderId, dtSplitRetailOrderDetail);
                    }
                    // The table is read from the cache whether it was just fetched or already
                    // present.
                    dtSplitRetailOrderDetail = ht[retailOrderId] as DataTable;
                    if (dtSplitRetailOrderDetail.Rows.Count > 0)
                    {
                        // The cached table is shared across lines, so the filter is reset on its
                        // DefaultView for each line before iterating. A line whose filter matches
                        // no rows keeps status 0 and empty split lists.
                        dtSplitRetailOrderDetail.DefaultView.RowFilter =
                            string.Format(CultureInfo.InvariantCulture,
                                "Goods_No='{0}' AND ColorID='{1}' AND Long='{2}' AND Size='{3}' AND DiscountPrice = {4}",
                                goodsNo, colorID, longName, sizeName, discountPrice);

                        // The three flags gather what the matched split rows show. allUnDeliver
                        // stays true only if every status is 0. isAllDeliver is set by any status
                        // of 5 or more. isAnyDeliver is set by any status from 1 to 4.
                        bool allUnDeliver = true;
                        bool isAllDeliver = false;
                        bool isAnyDeliver = false;
                        string strSplitID = string.Empty;
                        string strSplitAutoID = string.Empty;

                        foreach (DataRowView drView in dtSplitRetailOrderDetail.DefaultView)
                        {
                            DataRow splitDataRow = drView.Row;
                            int deliveryStatusID = Common.ToInt(splitDataRow["OperatorStatusID"]);
                            string splitRetailOrderId = Common.ToString(splitDataRow["RetailOrderID"]).Trim();
                            string splitRetailOrderAutoId = Common.ToString(splitDataRow["AutoID"]).Trim();

                            // Example: statuses {0, 5} give allUnDeliver false, isAllDeliver true
                            // and isAnyDeliver false, which leads to status 3 below. A negative
                            // status clears allUnDeliver but sets neither of the other flags.
                            if (deliveryStatusID != 0)
                                allUnDeliver = false;
                            if (deliveryStatusID >= 5)
                                isAllDeliver = true;
                            if (deliveryStatusID > 0 && deliveryStatusID < 5)
                                isAnyDeliver = true;

                            // The IDs are gathered into a list with a leading comma, which is
                            // stripped below. An ID is skipped when it is already an entry in
                            // the list.
                            if (!(strSplitID + ",").Contains("," + splitRetailOrderId + ","))
                                strSplitID = strSplitID + "," + splitRetailOrderId;

                            // Example: the list ",A,B" gets ",B" appended before the check, and
                            // ",A,B," contains ",B,", so a second B is skipped.
                            if (!(strSplitAutoID + ",").Contains("," + splitRetailOrderAutoId + ","))
                                strSplitAutoID = strSplitAutoID + "," + splitRetailOrderAutoId;
                        }

                        // Both lists gain an entry on the first matched row, so they are empty or
                        // non-empty together. Substring(1) drops the leading comma.
                        if (!string.IsNullOrEmpty(strSplitID))
                        {
                            dr["SplitRetailOrderID"] = strSplitID.Substring(1);
                            dr["SplitRetailOrderAutoID"] = strSplitAutoID.Substring(1);
                        }

                        // Mapping: all statuses 0 gives status 0. Some status of 5 or more plus
                        // some status from 1 to 4 gives 2. Some status of 5 or more with none from
                        // 1 to 4 gives 3. No status of 5 or more gives 1.
                        if (allUnDeliver)
                        {
                            dr["DeliveryStatusID"] = 0;
                            dr["DeliveryStatusName"] = "未处理";
                        }
                        else
                        {
                            if (isAllDeliver)
                            {
                                if (isAnyDeliver)
                                {
                                    dr["DeliveryStatusID"] = 2;
                                    dr["DeliveryStatusName"] = "部分发货";
                                }
                                else
                                {
                                    dr["DeliveryStatusID"] = 3;
                                    dr["DeliveryStatusName"] = "已发货";
                                }
                            }
                            else
                            {
                                dr["DeliveryStatusID"] = 1;
                                dr["DeliveryStatusName"] = "未发货";
                            }
                        }
                    }
                }
            }

            // Releases the cached tables once every line has been processed.
            ht.Clear();
            ht = null;
        }

        /// <summary>
        /// 获取拆分单明细
        /// </summary>
        private DataTable GetSplitRetailOrderDetail(DataAccess dataAccess, string retailOrderId)
        {
            // pn_GetSplitRetailOrderDetail is given a ## table name to fill. The table is then
            // read back with SELECT * on the same DataAccess, and the first result table is
            // returned.
            string tableName = "##" + Guid.NewGuid().ToString("N");

            IDataParameter[] pars = new IDataParameter[2];
            pars[0] = dataAccess.AddParameter("@RetailOrderID", DataAccess.DataType.String);
            pars[0].Value = retailOrderId;
            pars[1] = dataAccess.AddParameter("@DataTable", DataAccess.DataType.String);
            pars[1].Value = tableName;

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetSplitRetailOrderDetail";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = pars;
            dataAccess.ExecuteNonQuery(cs);

            DataSet ds = dataAccess.ExecuteQueryDataSet(string.Format("SELECT * FROM [{0}]", tableName));

            DataTable dt = ds.Tables[0];
            return dt;
        }

        public DataSet GetShopSalesListForExchange(string checkID, DateTime date, bool isExchange)
        {
            // Runs the four-argument version with an empty customer ID.
            return this.GetShopSalesListForExchange(string.Empty, checkID, date, isExchange);
        }

        public DataSet GetShopSalesListForExchange(string customer_ID, string checkID, DateTime date, bool isExchange)
        {
            DataAccess dataAccess = new DataAccess();

            IDataParameter[] pars = new IDataParameter[4];
            pars[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
            pars[0].Value = checkID;
            pars[1] = dataAccess.AddParameter("@Date", DataAccess.DataType.DateTime);
            if (date > DateTime.MinValue)
                pars[1].Value = date;
            pars[2] = dataAccess.AddParameter("@IsExchange", DataAccess.DataType.Integer);
            pars[2].Value = (isExchange ? 1 : 0);
            pars[3] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
            pars[3].Value = customer_ID;

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopSalesListForExchange";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = pars;

            return dataAccess.ExecuteQueryDataSet(cs);
        }


        public DataSet GetShopSalesListForExchange(string checkID, DateTime date, bool isExchange, bool useVipSystem, string manualID)
        {
            // Runs the longer overload with an empty customer ID.
            return this.GetShopSalesListForExchange(string.Empty, checkID, date, isExchange, useVipSystem, manualID);
        }

        public DataSet GetShopSalesListForExchange(string customer_ID, string checkID, DateTime date, bool isExchange, bool useVipSystem, string manualID)
        {
            // Runs the seven-argument version with an empty market check ID.
            return this.GetShopSalesListForExchange(customer_ID, checkID, date, isExchange, useVipSystem, manualID, string.Empty);
        }

        /// <summary>
        /// Prefers a plugin from bin\Enhancement under the web application's physical path. It must
        /// run inside an ASP.NET request, because HttpContext.Current is dereferenced.
        /// </summary>
        public DataSet GetShopSalesListForExchange(string customer_ID, string checkID, DateTime date, bool isExchange, bool useVipSystem, string manualID, string marketCheckID)
        {
            DataSet ds = null;

            PluginManager.PluginManager pm = new PluginManager.PluginManager();
            pm.PluginPath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + @"bin\Enhancement";
            IGetShopSalesListForExchange iGetShopSalesListForExchange = null;
            // The plugin is looked up by the interface's simple name, and only when the
            // Enhancement folder exists.
            if (System.IO.Directory.Exists(pm.PluginPath))
                iGetShopSalesListForExchange = (IGetShopSalesListForExchange)pm.GetPluginFunction(typeof(IGetShopSalesListForExchange).Name);
            if (iGetShopSalesListForExchange != null)
            {
                // A plugin result is returned as it is, with no table renamed.
                ds = iGetShopSalesListForExchange.GetShopSalesListForExchange(customer_ID, checkID, date, isExchange, useVipSystem, manualID, marketCheckID, null);
            }
            else
            {
                DataAccess dataAccess = new DataAccess();

                IDataParameter[] pars = new IDataParameter[7];
                pars[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
                pars[0].Value = checkID;
                pars[1] = dataAccess.AddParameter("@Date", DataAccess.DataType.DateTime);
                if (date > DateTime.MinValue)
                    pars[1].Value = date;
                pars[2] = dataAccess.AddParameter("@IsExchange", DataAccess.DataType.Integer);
                pars[2].Value = (isExchange ? 1 : 0);
                pars[3] = dataAccess.AddParameter("@UseVipSystem", DataAccess.DataType.Integer);
                pars[3].Value = (useVipSystem ? 1 : 0);
                pars[4] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.String);
                pars[4].Value = manualID;
                pars[5] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
                pars[5].Value = customer_ID;
                pars[6] = dataAccess.AddParameter("@MarketCheckID", DataAccess.DataType.String);
                pars[6].Value = marketCheckID;

                DataAccess.CommandStruct cs;
                cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_GetShopSalesListForExchange";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = pars;

                ds = dataAccess.ExecuteQueryDataSet(cs);
                // Only the stored-procedure path renames the first table to "Main".
                ds.Tables[0].TableName = "Main";
            }

            return ds;
        }

        public static DataSet GetShopSalesListForExchange(string customer_ID, string checkID, DateTime date, bool isExchange, bool useVipSystem, string manualID, string marketCheckID, string goodsNo)
        {
            DataSet ds = null;

            PluginManager.PluginManager pm = new PluginManager.PluginManager();
            pm.PluginPath = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + @"bin\Enhancement";
            IGetShopSalesListForExchange iGetShopSalesListForExchange = null;
            if (System.IO.Directory.Exists(pm.PluginPath))
                iGetShopSalesListForExchange = (IGetShopSalesListForExchange)pm.GetPluginFunction(typeof(IGetShopSalesListForExchange).Name);
            if (iGetShopSalesListForExchange != null)
            {
                ds = iGetShopSalesListForExchange.GetShopSalesListForExchange(customer_ID, checkID, date, isExchange, useVipSystem, manualID, marketCheckID, null);
            }
            else
            {
                DataAccess dataAccess = new DataAccess();

                IDataParameter[] pars = new IDataParameter[8];
                pars[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
                pars[0].Value = checkID;
                pars[1] = dataAccess.AddParameter("@Date", DataAccess.DataType.DateTime);
                if (date > DateTime.MinValue)
                    pars[1].Value = date;
                pars[2] = dataAccess.AddParameter("@IsExchange", DataAccess.DataType.Integer);
                pars[2].Value = (isExchange ? 1 : 0);
                pars[3] = dataAccess.AddParameter("@UseVipSystem", DataAccess.DataType.Integer);
                pars[3].Value = (useVipSystem ? 1 : 0);
                pars[4] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.String);
                pars[4].Value = manualID;
                pars[5] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
                pars[5].Value = customer_ID;
                pars[6] = dataAccess.AddParameter("@MarketCheckID", DataAccess.DataType.String);
                pars[6].Value = marketCheckID;
                pars[7] = dataAccess.AddParameter("@Goods_No", DataAccess.DataType.String);
                pars[7].Value = goodsNo;

                DataAccess.CommandStruct cs;
                cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_GetShopSalesListForExchange";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = pars;

                ds = dataAccess.ExecuteQueryDataSet(cs);
                ds.Tables[0].TableName = "Main";
            }

            return ds;
        }

        /// <summary>
        /// Passes the shop ID and the page count to pn_GetShopSalesListForRePrint and returns its
        /// result unchanged.
        /// </summary>
        public DataSet GetShopSalesListForRePrint(string customer_Id, int pages)
        {
            DataAccess dataAccess = new DataAccess();

            IDataParameter[] pars = new IDataParameter[2];
            pars[0] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
            pars[0].Value = customer_Id;
            pars[1] = dataAccess.AddParameter("@Pages", DataAccess.DataType.Integer);
            pars[1].Value = pages;

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopSalesListForRePrint";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = pars;

            return dataAccess.ExecuteQueryDataSet(cs);
        }

        public decimal GetCheckWrapCheckCounteractIntegral(string vip)
        {
            DataAccess dataAccess = new DataAccess();

            IDataParameter[] pars = new IDataParameter[1];
            pars[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.String);
            pars[0].Value = vip;

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetCheckWrapCheckCounteractIntegral";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = pars;

            // A null or DBNull result becomes 0. Any other value is unboxed straight to decimal,
            // so the procedure's scalar must be a decimal type; an int, for example, would throw
            // InvalidCastException.
            object result = dataAccess.ExecuteScalar(cs);
            if (result != System.DBNull.Value && result != null)
                return (decimal)result;
            else
                return 0.0M;
        }

        /// <summary>
        /// Returns three tables for a check: payments, VIP amounts and the counteracted integral.
        /// Each one combines the check's own rows with the rows of the checks linked to it through
        /// vn_check.PaymentWay1.
        /// </summary>
        public DataSet GetCheckPayByCheckID(string checkID)
        {
            Database db = DatabaseService.NewDatabase();

            bool isTrue = true;
            string sql = "SELECT PaymentWay1 FROM vn_check WHERE CheckID=@CheckID";
            DbCommand cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "CheckID", DbType.AnsiString, checkID);
            // isTrue is true when the check's PaymentWay1 is blank after trimming. The check's own
            // rows are then combined with the rows of checks whose PaymentWay1 names it. Otherwise
            // they are combined with the rows of the check named in its own PaymentWay1.
            isTrue = ConvertService.ConvertToString(db.ExecuteScalar(cmd)).Trim() == "";

            string sqlPay = string.Empty;
            string sqlVip = string.Empty;
            string sqlIntegral = string.Empty;
            if (isTrue)
            {
                // PayMoney is PayMoney minus Balance, with a NULL counted as 0. OldPayMoney counts
                // only the check's own rows, because the linked rows contribute 0. Example: an own
                // row of 100 with balance 20, plus a linked row of 50, gives PayMoney 130 and
                // OldPayMoney 80. The LEFT JOIN keeps payment IDs that have no RetailPayment row,
                // with NULL names and flags.
                sqlPay = @"SELECT z.PaymentID,rp.PaymentName,SUM(z.PayMoney) PayMoney,SUM(z.OldPayMoney) OldPayMoney,
                            rp.IsTokenCoil,rp.IsAddValue,rp.IsIntegral,rp.BankCard,rp.NoIntegral,rp.NotInCome
                         FROM (SELECT a.PaymentID,ISNULL(PayMoney,0)-ISNULL(Balance,0) PayMoney,
                                    ISNULL(PayMoney,0)-ISNULL(Balance,0) OldPayMoney
                               FROM CheckPay a
                               WHERE a.CheckID=@CheckID
                               UNION ALL
                               SELECT PaymentID,ISNULL(PayMoney,0)-ISNULL(Balance,0) PayMoney,0 OldPayMoney
                               FROM CheckPay
							   WHERE CheckID IN (SELECT CheckID FROM vn_check WHERE PaymentWay1=@CheckID)
                         ) z
                            LEFT JOIN RetailPayment rp ON z.PaymentID=rp.PaymentID
                         GROUP BY z.PaymentID,rp.PaymentName,
                            rp.IsTokenCoil,rp.IsAddValue,rp.IsIntegral,rp.BankCard,rp.NoIntegral,rp.NotInCome
                    ";

                sqlVip = @"SELECT z.Vip,SUM(z.Amount) Amount
                         FROM (SELECT a.Vip,a.Amount
                               FROM CheckVipAmount a
                               WHERE a.CheckID=@CheckID
                               UNION ALL
                               SELECT Vip,Amount
                               FROM CheckVipAmount
							   WHERE CheckID IN (SELECT CheckID FROM vn_check WHERE PaymentWay1=@CheckID)
                         ) z
                         GROUP BY z.Vip
                    ";
                // SUM with no GROUP BY always yields one row, and its Integral is NULL when there
                // are no rows to add.
                sqlIntegral = @"SELECT SUM(z.Integral) Integral
                         FROM (SELECT a.Integral
                               FROM CheckCounteractIntegral a
                               WHERE a.CheckID=@CheckID
                               UNION ALL
                               SELECT Integral
                               FROM CheckCounteractIntegral
							   WHERE CheckID IN (SELECT CheckID FROM vn_check WHERE PaymentWay1=@CheckID)
                         ) z
                         
                    ";
            }
            else
            {
                sqlPay = @"SELECT z.PaymentID,rp.PaymentName,SUM(z.PayMoney) PayMoney,SUM(z.OldPayMoney) OldPayMoney,
                            rp.IsTokenCoil,rp.IsAddValue,rp.IsIntegral,rp.BankCard,rp.NoIntegral,rp.NotInCome
                         FROM (SELECT a.PaymentID,ISNULL(PayMoney,0)-ISNULL(Balance,0) PayMoney,
                                    ISNULL(PayMoney,0)-ISNULL(Balance,0) OldPayMoney
                               FROM CheckPay a
                               WHERE a.CheckID=@CheckID
                               UNION ALL
                               SELECT PaymentID,ISNULL(PayMoney,0)-ISNULL(Balance,0) PayMoney,0 OldPayMoney
                               FROM CheckPay
							   WHERE CheckID IN (SELECT PaymentWay1 FROM vn_check WHERE CheckID=@CheckID)
                         ) z
                            LEFT JOIN RetailPayment rp ON z.PaymentID=rp.PaymentID
                         GROUP BY z.PaymentID,rp.PaymentName,
                            rp.IsTokenCoil,rp.IsAddValue,rp.IsIntegral,rp.BankCard,rp.NoIntegral,rp.NotInCome
                    ";

                sqlVip = @"SELECT z.Vip,SUM(z.Amount) Amount
                         FROM (SELECT a.Vip,a.Amount
                               FROM CheckVipAmount a
                               WHERE a.CheckID=@CheckID
                               UNION ALL
                               SELECT Vip,Amount
                               FROM CheckVipAmount
							   WHERE CheckID IN (SELECT PaymentWay1 FROM vn_check WHERE CheckID=@CheckID)
                         ) z
                         GROUP BY z.Vip
                    ";
                sqlIntegral = @"SELECT SUM(z.Integral) Integral
                         FROM (SELECT a.Integral
                               FROM CheckCounteractIntegral a
                               WHERE a.CheckID=@CheckID
                               UNION ALL
                               SELECT Integral
                               FROM CheckCounteractIntegral
							   WHERE CheckID IN (SELECT PaymentWay1 FROM vn_check WHERE CheckID=@CheckID)
                         ) z
                         
                    ";
            }

            // Each query gets a new command and a new @CheckID parameter. The tables are renamed
            // CheckPay, CheckVipAmount and CheckCounteractIntegral, and copies of the last two are
            // added to the first DataSet.
            cmd = db.GetSqlStringCommand(sqlPay);
            db.AddInParameter(cmd, "CheckID", DbType.AnsiString, checkID);
            DataSet ds = db.ExecuteDataSet(cmd);
            ds.Tables[0].TableName = "CheckPay";

            cmd = db.GetSqlStringCommand(sqlVip);
            db.AddInParameter(cmd, "CheckID", DbType.AnsiString, checkID);
            DataSet ds1 = db.ExecuteDataSet(cmd);
            ds1.Tables[0].TableName = "CheckVipAmount";
            ds.Tables.Add(ds1.Tables[0].Copy());

            cmd = db.GetSqlStringCommand(sqlIntegral);
            db.AddInParameter(cmd, "CheckID", DbType.AnsiString, checkID);
            DataSet ds2 = db.ExecuteDataSet(cmd);
            ds2.Tables[0].TableName = "CheckCounteractIntegral";
            ds.Tables.Add(ds2.Tables[0].Copy());

            return ds;
        }

        /// <summary>
        /// 获取营业员销售业绩
        /// </summary>
        /// <param name="userNo">系统帐号</param>
        /// <param name="customer_id">店号</param>
        /// <param name="date">销售日期</param>
        /// <param name="salesman_id">营业员编号</param>
        public DataSet GetSalesManPerformance(string userNo, string customer_id, DateTime date, string salesman_id)
        {
            // Check/CheckGoods are read for the shop's own stores and CheckL/CheckLGoods
            // otherwise. The result is the sum of DiscountPrice*Quantity per salesman and class
            // over posted checks of that shop on that date.
            string masterTableName = "Check";
            if (!(new CustomerBusiness().IsSelfCustomer(customer_id)))
                masterTableName = "CheckL";

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT b.BusiManID,bm.Name BusiManName,a.ClassName,SUM(b.DiscountPrice*b.Quantity) Amount");
            sb.AppendFormat("FROM [{0}] a", masterTableName);
            sb.AppendLine();
            sb.AppendFormat("INNER JOIN [{0}Goods] b ON a.CheckID=b.CheckID", masterTableName);
            sb.AppendLine();
            sb.AppendLine("INNER JOIN BuisnessMan bm ON b.BusiManID=bm.BuisnessManID");
            sb.AppendLine("WHERE a.Posted=1 AND a.Customer_ID=@Customer_ID AND a.CheckDate=@CheckDate");
            // The salesman filter is added only when salesman_id is non-empty. @BusiManID is bound
            // either way, trimmed and set to empty for null, so a salesman_id made only of spaces
            // adds the filter but binds an empty ID.
            if (!string.IsNullOrEmpty(salesman_id))
            {
                sb.AppendLine("AND b.BusiManID = @BusiManID");
            }
            sb.AppendLine("GROUP BY b.BusiManID,bm.Name,a.ClassName");

            DataAccess dataAccess = new DataAccess();

            IDataParameter[] pars = new IDataParameter[3];
            pars[0] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
            pars[0].Value = customer_id;
            pars[1] = dataAccess.AddParameter("@CheckDate", DataAccess.DataType.DateTime);
            // The time of day is dropped, so CheckDate is compared against midnight of the given
            // day.
            pars[1].Value = date.Date;
            pars[2] = dataAccess.AddParameter("@BusiManID", DataAccess.DataType.String);
            pars[2].Value = (salesman_id ?? string.Empty).Trim();

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = pars;

            return dataAccess.ExecuteQueryDataSet(cs);
        }

        #region ----- 插件处理 -----

        /// <summary>插件类型</summary>
        public Type pluginType;
        /// <summary>插件对象</summary>
        public object pluginObject;
        /// <summary>
        /// 创建插件实例
        /// </summary>
        /// <returns>返回实例是否成功</returns>
        public bool CreatePluginInstance()
        {
            // Type.GetType returns null when the assembly or the type cannot be found, and the
            // method then returns false. On success pluginType and pluginObject are stored for the
            // two forwarding methods below.
            pluginType = Type.GetType("Torvoza.Plugin.ShopSales,Torvoza.Plugin");
            if (pluginType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the plugin
                // type.
                pluginObject = Activator.CreateInstance(pluginType);
                return pluginObject != null;
            }
            return false;
        }

        /// <summary>
        /// 是否复盖保存
        /// </summary>
        /// <param name="shopSales">店头销售业务实体</param>
        public bool IsOverrideSave(LorsaTix.Base.ShopSales shopSales, string ex)
        {
            try
            {
                // With no plugin instance the answer is false. Otherwise the plugin's public
                // IsOverrideSave method is invoked with the entity and the string argument.
                if (pluginObject == null) return false;
                System.Reflection.MethodInfo methodI = pluginType.GetMethod("IsOverrideSave");
                return Convert.ToBoolean(methodI.Invoke(pluginObject, new object[] { shopSales, ex }));
            }
            catch (Exception ex2)
            {
                // Reflection wraps a plugin's exception in a TargetInvocationException. Only the
                // inner message is rethrown, in a new Exception; errors raised outside the plugin
                // are rethrown as caught.
                if (ex2.InnerException != null) throw new Exception(ex2.InnerException.Message);
                else
                    throw ex2;
            }
        }

        /// <summary>
        /// 复盖保存
        /// </summary>
        /// <param name="shopSales">店头销售业务实体</param>
        public string OverrideSave(LorsaTix.Base.ShopSales shopSales, string ex)
        {
            try
            {
                // With no plugin instance the result is an empty string; otherwise the plugin's
                // OverrideSave result is turned into a string with ToString.
                if (pluginObject == null) return string.Empty;
                System.Reflection.MethodInfo methodI = pluginType.GetMethod("OverrideSave");
                return methodI.Invoke(pluginObject, new object[] { shopSales, ex }).ToString();
            }
            catch (Exception ex2)
            {
                // Unwraps the plugin's exception in the same way as IsOverrideSave, keeping only
                // the inner message.
                if (ex2.InnerException != null) throw new Exception(ex2.InnerException.Message);
                else
                    throw ex2;
            }
        }

        #endregion
    }
}
