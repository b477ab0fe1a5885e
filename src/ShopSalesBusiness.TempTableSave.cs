/*
 * Saves a shop sales bill and reads data around it. TrSaveShopSales builds one ordered list of
 * commands. The list first creates uniquely named global temporary tables, then fills them from
 * the bill and from the caller's DataSet, and last calls pntr_SaveShopSales with every table name.
 * It then reads the new bill id from an output parameter. The manual-id lookups find the greatest
 * Manual_ID that starts with a machine prefix. The replenishment readers stage an optional goods
 * filter in a temporary table on a connection held open for the whole call; the vertical variant
 * also turns numbered size columns into one row per size. QuoteSqlValue is the one helper shared
 * by every command that writes values straight into SQL text.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;
using LorsaTix.Base;
using System.Collections;
using CommandStruct = Dorvitec.DB.DataAccess.CommandStruct;

namespace LorsaTix
{
    public partial class ShopSalesBusiness
    {
        public string TrSaveShopSales(ShopSales shopSales, DataSet otherData)
        {
            DataAccess da = new DataAccess();
            ArrayList sqlStrList = new ArrayList();
            // Each name is "##" plus a GUID in "N" format (32 hex digits, no dashes), 34
            // characters in all. Two calls running at once therefore never share a table, even
            // though "##" tables are visible to every session.
            string tmpTable = "##" + System.Guid.NewGuid().ToString("N");
            string tmpGeneric = "##" + System.Guid.NewGuid().ToString("N");
            string tmpPay = "##" + System.Guid.NewGuid().ToString("N");
            string tmpVip = "##" + System.Guid.NewGuid().ToString("N");
            string tmpTokenCoil = "##" + System.Guid.NewGuid().ToString("N");
            string tmpReturnTokenCoil = "##" + System.Guid.NewGuid().ToString("N");
            string tmpSorting = "##" + System.Guid.NewGuid().ToString("N");
            string tmpShopApplyOut = "##" + System.Guid.NewGuid().ToString("N");
            string tmpEx = "##" + System.Guid.NewGuid().ToString("N");

            // Kept in its own variable because it is assigned inside the parsBill initializer and
            // read again after execution to get the bill id.
            IDataParameter parMaxBillId = null;

            CommandStruct cmdStruct;
            cmdStruct = new CommandStruct();
            // A name/value table for optional bill-level flags: NAME holds a key of up to 50
            // characters and DATA its text of up to 1000. Rows are added only for flags that are
            // set.
            cmdStruct.CommandText = string.Format("CREATE TABLE [{0}] (NAME VARCHAR(50),DATA VARCHAR(1000))",
                tmpEx);
            cmdStruct.CommandType = System.Data.CommandType.Text;
            sqlStrList.Add(cmdStruct);


            // A zero value adds no row, so the CounteractIntegral key appears in tmpEx only when
            // it is non-zero; the value goes in as text through ToString().
            if (shopSales.CounteractIntegral != 0)
            {
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('CounteractIntegral',@Data)",
                   tmpEx);
                cmdStruct.Parameters = new IDataParameter[] {
                   da.AddParameter("Data",DataAccess.DataType.String),
                };
                cmdStruct.Parameters[0].Value = shopSales.CounteractIntegral.ToString();
                cmdStruct.CommandType = CommandType.Text;
                sqlStrList.Add(cmdStruct);
            }

            // Same rule as CounteractIntegral: the key is written only when the amount is
            // non-zero.
            if (shopSales.CounteractAmount != 0)
            {
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('CounteractAmount',@Data)",
                   tmpEx);
                cmdStruct.Parameters = new IDataParameter[] {
                   da.AddParameter("Data",DataAccess.DataType.String),
                };
                cmdStruct.Parameters[0].Value = shopSales.CounteractAmount.ToString();
                cmdStruct.CommandType = CommandType.Text;
                sqlStrList.Add(cmdStruct);
            }

            // Recheck is stored as the literal text '1' and needs no parameter; when it is false
            // the key is left out.
            if (shopSales.Recheck)
            {
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('Recheck','1')",
                    tmpEx);
                cmdStruct.CommandType = CommandType.Text;
                sqlStrList.Add(cmdStruct);
            }

            #region 创建临时表

            #region ShopSalesDetailTable

            // Each create procedure gets only the table name it must create; the bill-specific
            // procedures further down receive the same name so they write to the same table.
            IDataParameter[] parsDetailTmp = new IDataParameter[] {
					da.AddParameter("@tmpTable",DataAccess.DataType.String),
				};
            parsDetailTmp[0].Value = tmpTable;
            cmdStruct = new CommandStruct();
            cmdStruct.CommandText = "pn_CreateDetailTable";
            cmdStruct.Parameters = parsDetailTmp;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            sqlStrList.Add(cmdStruct);

            #endregion

            #region ShopSalesTable
            IDataParameter[] parsGenericTmp = new IDataParameter[] {
					da.AddParameter("@tmpGeneric",DataAccess.DataType.String),
				};
            parsGenericTmp[0].Value = tmpGeneric;
            cmdStruct = new CommandStruct();
            cmdStruct.CommandText = "pn_CreateShopSalesTable";
            cmdStruct.Parameters = parsGenericTmp;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region ShopSalesPayTable
            IDataParameter[] parsPayTmp = new IDataParameter[] {
					da.AddParameter("@tmpPay",DataAccess.DataType.String),
				};
            parsPayTmp[0].Value = tmpPay;
            cmdStruct = new CommandStruct();
            cmdStruct.CommandText = "pn_CreateShopSalesPayTable";
            cmdStruct.Parameters = parsPayTmp;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region ShopSalesVipTable
            IDataParameter[] parsVipTmp = new IDataParameter[]{
                                da.AddParameter("@tmpVip",DataAccess.DataType.String),
                            };
            parsVipTmp[0].Value = tmpVip;
            cmdStruct = new CommandStruct();
            cmdStruct.CommandText = "pn_CreateShopSalesVipTable";
            cmdStruct.Parameters = parsVipTmp;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region TokenCoilTable
            cmdStruct = new CommandStruct();
            // SELECT TOP 0 ... INTO makes an empty table whose TokenCoilID column copies its type
            // from TokenCoil, without reading any rows.
            cmdStruct.CommandText = string.Format("SELECT TOP 0 TokenCoilID INTO [{0}] FROM TokenCoil",
                tmpTokenCoil);
            cmdStruct.CommandType = System.Data.CommandType.Text;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region ReturnTokenCoilTable
            cmdStruct = new CommandStruct();
            // There is no FROM clause here: the CAST alone defines a single nullable VARCHAR(50)
            // column named ReturnTokenCoilID.
            cmdStruct.CommandText = string.Format("SELECT TOP 0 CAST(NULL AS VARCHAR(50)) ReturnTokenCoilID INTO [{0}]",
                tmpReturnTokenCoil);
            cmdStruct.CommandType = System.Data.CommandType.Text;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region pss_Sorting
            cmdStruct = new CommandStruct();
            // The comma join of Warehouse and Barcode only supplies column types. TOP 0 keeps it
            // from producing rows, and the CAST adds an INT Quantity column.
            cmdStruct.CommandText = string.Format("SELECT TOP 0 wt.Warehouse_No,bar.Goods_No,bar.ColorID,bar.Long,bar.[Size],CAST(NULL AS INT) Quantity INTO [{0}] FROM Warehouse wt,Barcode bar",
                    tmpSorting);
            cmdStruct.CommandType = System.Data.CommandType.Text;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region pss_ShopApplyOut
            cmdStruct = new CommandStruct();
            // Same technique as the sorting table, with Customer_ID as the first column in place
            // of Warehouse_No.
            cmdStruct.CommandText = string.Format("SELECT TOP 0 ct.Customer_ID,bar.Goods_No,bar.ColorID,bar.Long,bar.[Size],CAST(NULL AS INT) Quantity INTO [{0}] FROM Customer ct,Barcode bar",
                    tmpShopApplyOut);
            cmdStruct.CommandType = System.Data.CommandType.Text;
            sqlStrList.Add(cmdStruct);
            #endregion

            #endregion

            #region 保存数据到临时表

            #region 保存数据到ShopSalesDetailTable

            // Null entries are skipped; each remaining detail becomes one pn_InsertDetailTable
            // call. Values are set by array index, so the order of the AddParameter calls above
            // must match indexes 0 to 13; inserting a parameter in the middle would shift every
            // later assignment.
            foreach (BillDetail detail in shopSales.Detail)
            {
                if (detail == null) continue;
                IDataParameter[] parsDetail = new IDataParameter[] {
					da.AddParameter("@tmpTable",DataAccess.DataType.String),
					da.AddParameter("@goodsId",DataAccess.DataType.String),
					da.AddParameter("@colorId",DataAccess.DataType.String),
					da.AddParameter("@goodsLong",DataAccess.DataType.String),
					da.AddParameter("@goodsSize",DataAccess.DataType.String),
					da.AddParameter("@number",DataAccess.DataType.Int),
                    da.AddParameter("@retailPrice",DataAccess.DataType.Decimal),
                    da.AddParameter("@balancePrice",DataAccess.DataType.Decimal),
                    da.AddParameter("@factPrice",DataAccess.DataType.Decimal),
                    da.AddParameter("@discount",DataAccess.DataType.Decimal),
                    da.AddParameter("@status",DataAccess.DataType.String),
                    da.AddParameter("@salesMan",DataAccess.DataType.String),
                    da.AddParameter("@Integral",DataAccess.DataType.Decimal),
                    da.AddParameter("@Pre_DisCountPrice",DataAccess.DataType.Decimal),
				};
                parsDetail[0].Value = tmpTable;
                parsDetail[1].Value = detail.GoodsId;
                parsDetail[2].Value = detail.ColorId;
                parsDetail[3].Value = detail.GoodsLong;
                parsDetail[4].Value = detail.GoodsSize;
                parsDetail[5].Value = detail.Number;
                parsDetail[6].Value = detail.RetailPrice;
                parsDetail[7].Value = detail.BalancePrice;
                parsDetail[8].Value = detail.FactPrice;
                parsDetail[9].Value = detail.Discount;
                parsDetail[10].Value = detail.Status;
                parsDetail[11].Value = detail.SalesMan;
                parsDetail[12].Value = detail.Integral;
                parsDetail[13].Value = detail.Pre_DiscountPrice;
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = "pn_InsertDetailTable";
                cmdStruct.CommandType = CommandType.StoredProcedure;
                cmdStruct.Parameters = parsDetail;
                sqlStrList.Add(cmdStruct);
            }

            #endregion

            #region 保存数据到ShopSalesTable
            // The bill header is a single row, written by one pn_InsertShopSalesTable call with 15
            // positional parameters.
            IDataParameter[] parsGeneric = new IDataParameter[] {
					da.AddParameter("@tmpGeneric",DataAccess.DataType.String),
					da.AddParameter("@customerId",DataAccess.DataType.String),
					da.AddParameter("@checkDate",DataAccess.DataType.DateTime),
					da.AddParameter("@remark",DataAccess.DataType.String),
					da.AddParameter("@operator",DataAccess.DataType.String),
					da.AddParameter("@vipId",DataAccess.DataType.String),
                    da.AddParameter("@posted",DataAccess.DataType.String),
		            da.AddParameter("@postedDate",DataAccess.DataType.DateTime),
		            da.AddParameter("@postedUser",DataAccess.DataType.String),
                    da.AddParameter("@inputDate",DataAccess.DataType.DateTime),
                    da.AddParameter("@checkTime",DataAccess.DataType.DateTime),
                    da.AddParameter("@className",DataAccess.DataType.String),
                    da.AddParameter("@manualId",DataAccess.DataType.String),
                    da.AddParameter("@MachineID",DataAccess.DataType.String),
                    da.AddParameter("@PaymentWay",DataAccess.DataType.String),
				};
            parsGeneric[0].Value = tmpGeneric;
            parsGeneric[1].Value = shopSales.CustomerId;
            parsGeneric[2].Value = shopSales.SalesDate;
            parsGeneric[3].Value = shopSales.Remark;
            parsGeneric[4].Value = shopSales.UserId;
            parsGeneric[5].Value = shopSales.VipId;
            // The posted flag is always written as 1 here, whatever the caller set on the bill.
            parsGeneric[6].Value = 1;//审核
            parsGeneric[7].Value = shopSales.PostedDate;
            parsGeneric[8].Value = shopSales.PostedUser;
            parsGeneric[9].Value = shopSales.InputDate;
            parsGeneric[10].Value = shopSales.SalesTime;
            parsGeneric[11].Value = shopSales.ClassName;
            parsGeneric[12].Value = shopSales.ManualId;
            parsGeneric[13].Value = shopSales.MachineID;
            parsGeneric[14].Value = shopSales.PaymentWay;//付款方式
            cmdStruct = new CommandStruct();
            cmdStruct.CommandText = "pn_InsertShopSalesTable";
            cmdStruct.Parameters = parsGeneric;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            sqlStrList.Add(cmdStruct);
            #endregion

            #region 保存数据到ShopSalesPayTable

            // One pn_InsertShopSalesPayTable call per payment line; null lines are skipped.
            foreach (SalesPay pay in shopSales.SalesPay)
            {
                if (pay == null) continue;
                IDataParameter[] parsPay = new IDataParameter[] {
					da.AddParameter("@tmpPay",DataAccess.DataType.String),
					da.AddParameter("@paymentId",DataAccess.DataType.String),
					da.AddParameter("@payMoney",DataAccess.DataType.Decimal),
					da.AddParameter("@balance",DataAccess.DataType.Decimal),
				};
                parsPay[0].Value = tmpPay;
                parsPay[1].Value = pay.PaymentId;
                parsPay[2].Value = pay.PayMoney;
                parsPay[3].Value = pay.Balance;
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = "pn_InsertShopSalesPayTable";
                cmdStruct.CommandType = CommandType.StoredProcedure;
                cmdStruct.Parameters = parsPay;
                sqlStrList.Add(cmdStruct);
            }
            #endregion

            #region 保存数据到ShopSalesVipTable
            // One pn_InsertShopSalesVipTable call per VIP amount; null entries are skipped.
            foreach (CheckVipAmount checkVipAmount in shopSales.CheckVipAmount)
            {
                if (checkVipAmount == null) continue;
                IDataParameter[] parsVip = new IDataParameter[]{
                                                da.AddParameter("@tmpVip",DataAccess.DataType.String),
                                                da.AddParameter("@vip",DataAccess.DataType.String),
                                                da.AddParameter("@amount",DataAccess.DataType.Decimal),
                                            };
                parsVip[0].Value = tmpVip;
                parsVip[1].Value = checkVipAmount.Vip;
                parsVip[2].Value = checkVipAmount.Amount;
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = "pn_InsertShopSalesVipTable";
                cmdStruct.CommandType = CommandType.StoredProcedure;
                cmdStruct.Parameters = parsVip;
                sqlStrList.Add(cmdStruct);
            }
            #endregion

            #region 保存数据到TokenCoilTable
            // Token coil ids go into the SQL text as quoted literals, not as parameters. An id of
            // A'1 becomes INSERT [##...] VALUES('A''1').
            foreach (TokenCoil tc in shopSales.TokenCoil)
            {
                if (tc == null) continue;
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = string.Format("INSERT [{0}] VALUES('{1}')",
                     tmpTokenCoil, QuoteSqlValue(tc.TokenCoilId));
                cmdStruct.CommandType = CommandType.Text;
                sqlStrList.Add(cmdStruct);
            }
            #endregion

            #region 保存数据到ReturnTokenCoilTable
            // These are plain strings. A null entry reaches QuoteSqlValue and is written as an
            // empty string literal.
            foreach (string tc in shopSales.ReturnTokenCoil)
            {
                cmdStruct = new CommandStruct();
                cmdStruct.CommandText = string.Format("INSERT [{0}] VALUES('{1}')",
                    tmpReturnTokenCoil, QuoteSqlValue(tc));
                cmdStruct.CommandType = CommandType.Text;
                sqlStrList.Add(cmdStruct);
            }
            #endregion

            #region 保存数据到pss_Sorting
            // otherData must hold a table named "Warehouse"; without it, Tables["Warehouse"] is
            // null and reading Rows throws. Every value, Quantity included, is written as a quoted
            // string, so SQL Server converts the Quantity text to the INT column on insert.
            foreach (DataRow dr in otherData.Tables["Warehouse"].Rows)
            {
                cmdStruct = new CommandStruct();
                StringBuilder sbSqlSorting = new StringBuilder();
                sbSqlSorting.AppendFormat("INSERT [{0}] VALUES(", tmpSorting);
                sbSqlSorting.AppendFormat("'{0}',", QuoteSqlValue(dr["Warehouse_No"]));
                sbSqlSorting.AppendFormat("'{0}',", QuoteSqlValue(dr["Goods_No"]));
                sbSqlSorting.AppendFormat("'{0}',", QuoteSqlValue(dr["ColorID"]));
                sbSqlSorting.AppendFormat("'{0}',", QuoteSqlValue(dr["Long"]));
                sbSqlSorting.AppendFormat("'{0}',", QuoteSqlValue(dr["Size"]));
                sbSqlSorting.AppendFormat("'{0}')", QuoteSqlValue(dr["Quantity"]));
                cmdStruct.CommandType = System.Data.CommandType.Text;
                cmdStruct.CommandText = sbSqlSorting.ToString();
                sqlStrList.Add(cmdStruct);
            }
            #endregion

            #region 保存数据到pss_ShopApplyOut
            // The same pattern for the "Customer" table of otherData, filling the table keyed by
            // Customer_ID.
            foreach (DataRow dr in otherData.Tables["Customer"].Rows)
            {
                cmdStruct = new CommandStruct();
                StringBuilder sbSqlShopApplyOut = new StringBuilder();
                sbSqlShopApplyOut.AppendFormat("INSERT [{0}] VALUES(", tmpShopApplyOut);
                sbSqlShopApplyOut.AppendFormat("'{0}',", QuoteSqlValue(dr["Customer_ID"]));
                sbSqlShopApplyOut.AppendFormat("'{0}',", QuoteSqlValue(dr["Goods_No"]));
                sbSqlShopApplyOut.AppendFormat("'{0}',", QuoteSqlValue(dr["ColorID"]));
                sbSqlShopApplyOut.AppendFormat("'{0}',", QuoteSqlValue(dr["Long"]));
                sbSqlShopApplyOut.AppendFormat("'{0}',", QuoteSqlValue(dr["Size"]));
                sbSqlShopApplyOut.AppendFormat("'{0}')", QuoteSqlValue(dr["Quantity"]));
                cmdStruct.CommandType = System.Data.CommandType.Text;
                cmdStruct.CommandText = sbSqlShopApplyOut.ToString();
                sqlStrList.Add(cmdStruct);
            }
            #endregion

            #endregion

            #region 执行SqlServer

            // Values are again set by index, and index 3 is left unset because it is the output
            // parameter. Its length of 20 limits the bill id that can come back.
            IDataParameter[] parsBill = new IDataParameter[] {
                da.AddParameter("@tmpGeneric",DataAccess.DataType.String),
                da.AddParameter("@tmpPay",DataAccess.DataType.String),
                da.AddParameter("@tmpTable",DataAccess.DataType.String),
                parMaxBillId = da.AddParameter("@maxBillId",DataAccess.DataType.String,20),
                da.AddParameter("@tmpVip",DataAccess.DataType.String),
                da.AddParameter("@tmpTokenCoil",DataAccess.DataType.String),
                da.AddParameter("@tmpReturnTokenCoil",DataAccess.DataType.String),
                da.AddParameter("@tmpSorting",DataAccess.DataType.String),
                da.AddParameter("@tmpShopApplyOut",DataAccess.DataType.String),
                da.AddParameter("@tmpEx",DataAccess.DataType.String)
            };
            parsBill[0].Value = tmpGeneric;
            parsBill[1].Value = tmpPay;
            parsBill[2].Value = tmpTable;
            parMaxBillId.Direction = ParameterDirection.Output;
            parsBill[4].Value = tmpVip;
            parsBill[5].Value = tmpTokenCoil;
            parsBill[6].Value = tmpReturnTokenCoil;
            parsBill[7].Value = tmpSorting;
            parsBill[8].Value = tmpShopApplyOut;
            parsBill[9].Value = tmpEx;

            cmdStruct = new CommandStruct();
            cmdStruct.CommandText = "pntr_SaveShopSales";
            cmdStruct.Parameters = parsBill;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            sqlStrList.Add(cmdStruct);
            // Runs every collected command in list order. If it throws, the log entries below are
            // not written and no id is returned.
            da.ExecuteTran(sqlStrList);

            // The output parameter holds the bill id only after execution. A DBNull value gives an
            // empty string here.
            string strRetBillID = parMaxBillId.Value.ToString();
            GenericBusiness business = new GenericBusiness();
            // The counts come from the array lengths, so they include any null entries skipped
            // above. A Detail array of three items, one of them null, logs 3 while only 2 rows
            // were staged.
            business.WriteLog("服务端", shopSales.UserId, "NewPos", "保存",
                    string.Format("尺码明细记录{0}条", shopSales.Detail.Length), "NewPos", strRetBillID.ToString(), "", "", "");
            business.WriteLog("服务端", shopSales.UserId, "NewPos", "保存",
                    string.Format("付款方式记录{0}条", shopSales.SalesPay.Length), "NewPos", strRetBillID.ToString(), "", "", "");

            return strRetBillID;

            #endregion
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: O'Neil becomes
        /// O''Neil. null and DBNull both become an empty string, so the literal is ''.
        /// </summary>
        private static string QuoteSqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Picks the bill table from the customer's Mathod value, then returns the greatest
        /// Manual_ID in that table starting with mac, or "" if none is found. MAX compares strings,
        /// so with ids of equal length "M01000010" beats "M01000009".
        /// </summary>
        public string GetMaxCheckManualIdByMac(string customer_id, string mac)
        {
            DataAccess da = new DataAccess();
            StringBuilder sb = new StringBuilder();
            string table = "Check";

            IDataParameter[] parsCustomer = new IDataParameter[]{
					da.AddParameter("@Customer_ID",DataAccess.DataType.String),
				};
            parsCustomer[0].Value = customer_id;

            // RTRIM strips trailing padding, because the comparison below in C# is exact and a
            // padded value would never match.
            sb.AppendLine("SELECT RTRIM(Mathod) FROM Customer WITH (NOLOCK)");
            sb.AppendLine("WHERE Customer_ID=@Customer_ID");
            CommandStruct cms = new CommandStruct();
            cms.CommandText = sb.ToString();
            cms.CommandType = CommandType.Text;
            cms.Parameters = parsCustomer;

            object objMathod = da.ExecuteScalar(cms);

            // A missing customer or a NULL Mathod keeps the default table "Check". Any value other
            // than the two listed switches the lookup to "CheckL".
            if (objMathod != null && objMathod != DBNull.Value)
            {
                if (objMathod.ToString() != "自营" && objMathod.ToString() != "专柜")
                {
                    table = "CheckL";
                }
            }

            IDataParameter[] parsMac = new IDataParameter[]{
					da.AddParameter("@Mac",DataAccess.DataType.String),
				};
            // A null mac becomes "", which turns the pattern into '%'. That matches every non-null
            // Manual_ID, so the result is the overall maximum.
            parsMac[0].Value = mac ?? "";

            CommandStruct cms2 = new CommandStruct();
            // Only the two fixed table names can reach this concatenation; the prefix itself is
            // passed as the @Mac parameter.
            cms2.CommandText = "SELECT MAX(Manual_ID) FROM [" + table + "] WHERE Manual_Id LIKE @Mac + '%'";
            cms2.CommandType = CommandType.Text;
            cms2.Parameters = parsMac;
            object obj = da.ExecuteScalar(cms2);
            if (obj != null && obj != DBNull.Value)
                return obj.ToString();
            else
                return "";
        }

        public string GetMaxCheckManualIdByMac2(string customer_id, string machineId, string mac)
        {
            customer_id = customer_id.Trim();
            mac = mac.Trim();

            DataAccess da = new DataAccess();

            IDataParameter[] parsLog = new IDataParameter[]{
					da.AddParameter("@Customer_ID",DataAccess.DataType.String),
					da.AddParameter("@machineId",DataAccess.DataType.String),
					da.AddParameter("@Mac",DataAccess.DataType.String),
					da.AddParameter("@MaxManualID",DataAccess.DataType.String,100),
				};
            parsLog[0].Value = customer_id;
            parsLog[1].Value = machineId;
            parsLog[2].Value = mac;
            parsLog[3].Direction = ParameterDirection.Output;

            CommandStruct cms = new CommandStruct();
            cms.CommandText = "p_GetMaxCheckManualIdByMac";
            cms.CommandType = CommandType.StoredProcedure;
            cms.Parameters = parsLog;

            da.ExecuteNonQuery(cms);
            object obj = parsLog[3].Value;

            if (obj != null && obj != DBNull.Value)
                return obj.ToString();
            else
                return "";
        }

        /// <summary>
        /// Passes the customer and end date to pn_GetStoreToRepairSummaryData and returns its
        /// result sets unchanged.
        /// </summary>
        public DataSet GetStoreToRepairSummaryData(string customer_id, DateTime dtEnd)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parsLog = new IDataParameter[]{
					da.AddParameter("@customer_id",DataAccess.DataType.String),
					da.AddParameter("@enddate",DataAccess.DataType.DateTime),
				};
            parsLog[0].Value = customer_id;
            parsLog[1].Value = dtEnd;

            CommandStruct cms = new CommandStruct();
            cms.CommandText = "pn_GetStoreToRepairSummaryData";
            cms.CommandType = CommandType.StoredProcedure;
            cms.Parameters = parsLog;

            return da.ExecuteQueryDataSet(cms);
        }


        public DataSet GetStoreToRepairDetailData(string userId, string customer_id, string warehouse_no, DateTime dtBegin, DateTime dtEnd,
            DataSet dsGoods, bool onlySales, bool onlySalesOrStk)
        {
            DataAccess da = new DataAccess();
            try
            {
                da.ManualConnection = true;
                da.Open();

                string tmpTableGoods = "";
                if (dsGoods != null)
                {
                    DataTable dt = dsGoods.Tables[0];
                    if (dt.Rows.Count >= 1)
                    {
                        tmpTableGoods = "##" + System.Guid.NewGuid().ToString("N");
                        // Creates an empty one-column table shaped like Goods.Goods_No. The first
                        // column of each row of dsGoods is then inserted as a quoted literal.
                        da.ExecuteNonQuery("SELECT TOP 0 Goods_No INTO [" + tmpTableGoods + "] FROM Goods");
                        foreach (DataRow dr in dt.Rows)
                        {
                            da.ExecuteNonQuery("INSERT INTO [" + tmpTableGoods + "] VALUES('" + QuoteSqlValue(dr[0]) + "')");
                        }
                    }
                }

                IDataParameter[] parsLog = new IDataParameter[]{
					da.AddParameter("@customer_id",DataAccess.DataType.String),
					da.AddParameter("@warehouse_no",DataAccess.DataType.String),
					da.AddParameter("@begindate",DataAccess.DataType.DateTime),
					da.AddParameter("@enddate",DataAccess.DataType.DateTime),
				    da.AddParameter("@DtGoods",DataAccess.DataType.String),
				    da.AddParameter("@userid",DataAccess.DataType.String),
                    da.AddParameter("@OnlySales",DataAccess.DataType.Int),
                    da.AddParameter("@OnlySalesOrStk",DataAccess.DataType.Int),
				};
                parsLog[0].Value = customer_id;
                parsLog[1].Value = warehouse_no;
                parsLog[2].Value = dtBegin;
                parsLog[3].Value = dtEnd;
                parsLog[4].Value = tmpTableGoods;
                parsLog[5].Value = userId;
                parsLog[6].Value = onlySales ? 1 : 0;
                parsLog[7].Value = onlySalesOrStk ? 1 : 0;

                CommandStruct cms = new CommandStruct();
                cms.CommandText = "pn_GetStoreToRepairDetailData";
                cms.CommandType = CommandType.StoredProcedure;
                cms.Parameters = parsLog;

                return da.ExecuteQueryDataSet(cms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }


        /// <summary>
        /// Reads the same detail data as GetStoreToRepairDetailData, with the same goods filter and
        /// connection handling, then reshapes it. The first result table has one row per goods item
        /// with numbered columns such as 店铺库存$S1, 店铺库存$S2; the returned table has one row per size
        /// with common 数量 and 金额 columns.
        /// </summary>
        public DataSet GetStoreToRepairDetailDataVertical(string userId, string customer_id, string warehouse_no, DateTime dtBegin, DateTime dtEnd,
            DataSet dsGoods, bool onlySales, bool onlySalesOrStk)
        {
            DataAccess da = new DataAccess();
            try
            {
                da.ManualConnection = true;
                da.Open();

                string tmpTableGoods = "";
                if (dsGoods != null)
                {
                    DataTable dt = dsGoods.Tables[0];
                    if (dt.Rows.Count >= 1)
                    {
                        tmpTableGoods = "##" + System.Guid.NewGuid().ToString("N");
                        da.ExecuteNonQuery("SELECT TOP 0 Goods_No INTO [" + tmpTableGoods + "] FROM Goods");
                        foreach (DataRow dr in dt.Rows)
                        {
                            da.ExecuteNonQuery("INSERT INTO [" + tmpTableGoods + "] VALUES('" + QuoteSqlValue(dr[0]) + "')");
                        }
                    }
                }

                IDataParameter[] parsLog = new IDataParameter[]{
					da.AddParameter("@customer_id",DataAccess.DataType.String),
					da.AddParameter("@warehouse_no",DataAccess.DataType.String),
					da.AddParameter("@begindate",DataAccess.DataType.DateTime),
					da.AddParameter("@enddate",DataAccess.DataType.DateTime),
				    da.AddParameter("@DtGoods",DataAccess.DataType.String),
				    da.AddParameter("@userid",DataAccess.DataType.String),
                    da.AddParameter("@OnlySales",DataAccess.DataType.Int),
                    da.AddParameter("@OnlySalesOrStk",DataAccess.DataType.Int),
				};
                parsLog[0].Value = customer_id;
                parsLog[1].Value = warehouse_no;
                parsLog[2].Value = dtBegin;
                parsLog[3].Value = dtEnd;
                parsLog[4].Value = tmpTableGoods;
                parsLog[5].Value = userId;
                parsLog[6].Value = onlySales ? 1 : 0;
                parsLog[7].Value = onlySalesOrStk ? 1 : 0;

                CommandStruct cms = new CommandStruct();
                cms.CommandText = "pn_GetStoreToRepairDetailData";
                cms.CommandType = CommandType.StoredProcedure;
                cms.Parameters = parsLog;

                DataSet ds = da.ExecuteQueryDataSet(cms);
                // Copies the first result table into a temporary table and returns its name, so
                // the reshaping below can be done in SQL.
                string tmpTable = da.DataTableToSqlTmpTable(string.Empty, ds.Tables[0]);
                string tmpl = Torvoza.Core.DatabaseService.NewTempTableName();

                // The loop needs at least one pass: the first pass creates tmpl with SELECT ...
                // INTO, and every later pass appends with INSERT INTO ... SELECT. The column types
                // are therefore fixed by the size-1 query.
                int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
                StringBuilder sbSql = new StringBuilder();
                for (int sizeIdx = 1; sizeIdx <= maxSizeCount; sizeIdx++)
                {
                    // Clears the builder so each pass sends only its own statement.
                    sbSql.Length = 0;
                    if (sizeIdx != 1) sbSql.AppendLine("INSERT INTO " + tmpl);
                    sbSql.AppendLine("SELECT A.货号,A.品名,A.颜色,A.颜色说明,A.内长, A.单价,a.DpPrice,a.Discount,VGZ.Size AS 尺码");
                    // For each of the five measures, column S{n} becomes the quantity and its
                    // amount is quantity times 单价, with NULL read as 0. At sizeIdx 3, a stock of 4
                    // and a 单价 of 100 give a 数量 of 4 and a 金额 of 400.
                    sbSql.AppendFormat(",A.店铺库存$S{0} AS 店铺库存$数量,ISNULL(A.店铺库存$S{0},0)*ISNULL(A.单价,0) AS 店铺库存$金额 \n", sizeIdx);
                    sbSql.AppendFormat(",A.店铺在途库存$S{0} AS 店铺在途库存$数量,ISNULL(A.店铺在途库存$S{0},0)*ISNULL(A.单价,0) AS 店铺在途库存$金额 \n", sizeIdx);
                    sbSql.AppendFormat(",A.时间段零售数$S{0} AS 时间段零售数$数量,ISNULL(A.时间段零售数$S{0},0)*ISNULL(A.单价,0) AS 时间段零售数$金额 \n", sizeIdx);
                    sbSql.AppendFormat(",A.订数$S{0} AS 订数$数量,ISNULL(A.订数$S{0},0)*ISNULL(A.单价,0) AS 订数$金额 \n", sizeIdx);
                    sbSql.AppendFormat(",A.仓库可用库存$S{0} AS 仓库可用库存$数量,ISNULL(A.仓库可用库存$S{0},0)*ISNULL(A.单价,0) AS 仓库可用库存$金额 \n", sizeIdx);
                    if (sizeIdx == 1) sbSql.AppendLine("INTO " + tmpl);
                    sbSql.AppendLine("FROM " + tmpTable + " A");
                    // The join to vGoodsSize on FieldName 'S{n}' supplies the size label for that
                    // column position. Goods with no size defined at position n produce no row in
                    // that pass.
                    sbSql.AppendFormat("INNER JOIN vGoodsSize VGZ ON VGZ.Goods_No = A.货号 AND VGZ.FieldName = 'S{0}' \n", sizeIdx);
                    sbSql.AppendLine("LEFT JOIN Goods b ON a.货号=b.Goods_No");
                    sbSql.AppendLine("WHERE 1=1");
                    // A row is kept for a size only when at least one of the five quantities is
                    // non-zero, so all-zero sizes are left out.
                    sbSql.AppendFormat("AND (ISNULL(A.店铺库存$S{0},0)<>0 OR ISNULL(A.店铺在途库存$S{0},0)<>0 OR ISNULL(A.时间段零售数$S{0},0)<>0 \n", sizeIdx);
                    sbSql.AppendFormat("OR ISNULL(A.订数$S{0},0)<>0     OR ISNULL(A.仓库可用库存$S{0},0)<>0)", sizeIdx);
                    da.ExecuteNonQuery(sbSql.ToString());
                }

                sbSql.Length = 0;
                // 尺码 holds the size label, so sizes sort by that value rather than by column
                // position.
                sbSql.AppendLine("SELECT * FROM  " + tmpl);
                sbSql.AppendLine("ORDER BY 货号, 颜色, 内长, 尺码");
                return da.ExecuteQueryDataSet(sbSql.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// Forwards to the eight-argument SaveBuOrder with the two trailing arguments fixed at true
        /// and false.
        /// </summary>
        public string SaveBuOrder(string customer_id, string manual_id, DateTime order_date, string userid, string remark, DataSet dsDetail)
        {
            return SaveBuOrder(customer_id, manual_id, order_date, userid, remark, dsDetail, true, false);
        }
    }
}
