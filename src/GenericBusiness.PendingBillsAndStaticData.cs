/*
 * Reads business data for a customer or for goods from SQL Server and returns it as DataSets or
 * simple values. It covers lock checks, option lists, pending-bill and promotion warnings, stock
 * recalculation, balance prices, redemption points, bill lists and module lookups, plus
 * per-customer XML snapshots under StaticData. Most methods build one DataAccess.CommandStruct
 * with typed parameters and run a single query or stored procedure. GetUnaffectedPromoEx and
 * GetGoodsStockByGoodsNo use the Enterprise Library Database instead. GetBillList needs several
 * statements in sequence: it fills GUID-named global temp tables on one held-open connection, then
 * passes their names to a stored procedure.
 */
using System;
using System.Text;
using System.Data;
using System.IO;

using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using System.Data.Common;

namespace LorsaTix {
    public partial class GenericBusiness {

        /// <summary>
        /// Counts rows in SQL Server's lock catalog for this table in the current database, keeping
        /// only lock modes whose name is S. Any count of at least one gives true.
        /// </summary>
        public bool IsLocked(string tableName) {
            // The database name comes from a throwaway connection's Database property, so the
            // check follows whatever database the default connection points at.
            string dbName = (new DataAccess()).NewConnection().Database;
            DataAccess da = new DataAccess();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT COUNT(*) FROM master..syslockinfo a");
            sb.AppendLine(",master..spt_values v,master..spt_values x,master..spt_values u");
            // The three spt_values joins turn the numeric resource type, request status and
            // request mode into lookup rows; the mode lookup is offset by one (req_mode + 1) to
            // line up with the 'L' entries.
            sb.AppendLine("WHERE a.rsc_type = v.number and v.type = 'LR'");
            sb.AppendLine("and a.req_status = x.number and x.type = 'LS'");
            sb.AppendLine("and a.req_mode + 1 = u.number and u.type = 'L'");
            sb.AppendLine("AND substring (u.name, 1, 8) = 'S'");
            sb.AppendLine("AND a.rsc_dbid = DB_ID(@DbName)");
            sb.AppendLine("AND a.rsc_objid=OBJECT_ID(@TableName)");
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[2];
            cs.Parameters[0] = da.AddParameter("@DbName", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = dbName;
            cs.Parameters[1] = da.AddParameter("@TableName", DataAccess.DataType.CHAR);
            cs.Parameters[1].Value = tableName;

            object val = da.ExecuteScalar(cs);
            // A null or DBNull scalar is read as no lock.
            if (val == DBNull.Value || val == null) return false;

            int i = -1;
            // int.TryParse sets i to 0 when parsing fails, so the -1 start value never survives,
            // and an unreadable result gives false.
            int.TryParse(val.ToString(), out i);
            return i >= 1 ? true : false;
        }

        /// <summary>
        /// Returns the Name, ListIndex and ListCaption rows stored for one combo-list key in
        /// OptionsComboList.
        /// </summary>
        public DataSet GetOptionsComboList(string key) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT [Name],ListIndex,ListCaption FROM OptionsComboList WHERE [Name]=@Name";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@Name", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = key;
            DataSet ds = da.ExecuteQueryDataSet(cs);
            return ds;
        }

        [Obsolete("请使用Torvoza.Fgs.DAL.Warning.dll中的Warning.GetUnaffectedPriceAdjust")]
        public DataSet GetUnaffectedPriceAdjust(string customerId, DateTime date, int days) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnaffectedPriceAdjust";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[3];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            cs.Parameters[1] = da.AddParameter("@date", DataAccess.DataType.CHAR);
            // The date is sent as a yyyy-MM-dd string in a CHAR parameter, so the time of day is
            // dropped before the procedure sees it.
            cs.Parameters[1].Value = date.ToString("yyyy-MM-dd");
            cs.Parameters[2] = da.AddParameter("@days", DataAccess.DataType.INT);
            cs.Parameters[2].Value = days;
            return da.ExecuteQueryDataSet(cs);
        }

        [Obsolete("请使用Torvoza.Fgs.DAL.Warning.dll中的Warning.GetUnaffectedPromoEx")]
        public DataSet GetUnaffectedPromoEx(string customerId, DateTime date, int days) {
            DateTime endDt = date;
            // The window runs from days before date up to date itself, and BETWEEN includes both
            // ends. With days = 7, promotions taking effect or lapsing on any of the eight
            // calendar points from date-7 to date qualify. A negative days puts begin after end,
            // so no date-type-1 promotion matches.
            DateTime beginDt = date.AddDays(0 - days);

            Database db = DatabaseService.NewDatabase();
            // The inner union keeps posted, uncancelled promotions of two kinds. SpDateType 1
            // qualifies only when its effective or lapse date falls in the window. SpDateType 2
            // qualifies whatever its dates, and its two date columns are returned as NULL.
            string sql = @"SELECT DISTINCT
                                    A.SpromoID ,
                                    A.Manual_ID ,
                                    A.SPromoTypeID,
                                    T.SPromoType,
                                    A.Description,
                                    CASE B.SpDateType WHEN 1 THEN A.TakeEffectDate ELSE NULL END TakeEffectDt,
                                    CASE B.SpDateType WHEN 1 THEN A.LapseDate ELSE NULL END LapseDate ,
                                    CAST(A.Remark AS VARCHAR(MAX)) Remark,
                                    [dbo].[fnGetYearStringForSPromoEx](A.SPromoID) [Year],
                                    [dbo].[fnGetMonthStringForSPromoEx](A.SPromoID) [Month],
                                    [dbo].[fnGetDayStringForSPromoEx](A.SPromoID) [Day],
                                    [dbo].[fnGetWeekStringForSPromoEx](A.SPromoID) [Week]
                            FROM    SPromoEx A                                    
                            INNER JOIN (
                                SELECT DISTINCT A.SPromoID,A.Manual_ID,A.SPromoTypeID,B.SPromoType,A.Description,A.Remark, 1 SpDateType
                                FROM SPromoEx A
                                    INNER JOIN SPromoExType B ON A.SPromoTypeID=B.SPromoTypeID
                                    INNER JOIN SPromoExProp C ON A.SPromoID=C.SPromoID AND Name='SpDateType' AND VALUE='1'
                                WHERE A.Cancel=0 AND A.Posted=1
                                    AND (A.TakeEffectDate BETWEEN @BeginDate AND @EndDate OR A.LapseDate BETWEEN @BeginDate AND @EndDate)
                                UNION ALL
                                SELECT DISTINCT A.SPromoID,A.Manual_ID,A.SPromoTypeID,B.SPromoType,A.Description,A.Remark, 2 SpDateType
                                FROM SPromoEx A
                                    INNER JOIN SPromoExType B ON A.SPromoTypeID=B.SPromoTypeID
                                    INNER JOIN SPromoExProp C ON A.SPromoID=C.SPromoID AND Name='SpDateType' AND VALUE='2'
                                WHERE A.Cancel=0 AND A.Posted=1
                            ) B ON A.SpromoID=B.SpromoID
                            LEFT JOIN SPromoExType T ON a.SPromoTypeID=T.SPromoTypeID
                            ORDER BY A.SpromoID
                ";
            DbCommand cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "BeginDate", DbType.Date, beginDt);
            db.AddInParameter(cmd, "EndDate", DbType.Date, endDt);
            DataSet ds = db.ExecuteDataSet(cmd);
            DataTable dtPromoResult = ds.Tables[0];
            // Rows are walked from the end and marked deleted when SPromoEx.CheckCustomer returns
            // false for this customer. Each check uses a new DataAccess.
            for (int i = dtPromoResult.Rows.Count - 1; i >= 0; i--) {
                DataRow row = dtPromoResult.Rows[i];
                string spromoID = Common.ToString(row["SPromoID"]);
                if (!LorsaTix.SPromoEx.SPromoEx.CheckCustomer(new DataAccess(), spromoID, customerId)) {
                    row.Delete();
                }
            }
            // AcceptChanges removes the rows marked deleted, so callers get only promotions that
            // passed the customer check.
            dtPromoResult.AcceptChanges();
            return dtPromoResult.DataSet;
        }

        [Obsolete("请使用Torvoza.Fgs.DAL.Warning.dll中的Warning.GetUnaffectedPromo")]
        public DataSet GetUnaffectedPromo(string customerId, DateTime date, int days) {
            // The EnabledSPromoEx option, trimmed and equal to "1", routes the call to the
            // SPromoEx query. Any other value uses the pn_GetUnaffectedPromo procedure.
            if ((new GenericBusiness()).GetOptions("EnabledSPromoEx").Trim() == "1") {
                return GetUnaffectedPromoEx(customerId, date, days);
            }

            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnaffectedPromo";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[3];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            cs.Parameters[1] = da.AddParameter("@date", DataAccess.DataType.CHAR);
            cs.Parameters[1].Value = date.ToString("yyyy-MM-dd");
            cs.Parameters[2] = da.AddParameter("@days", DataAccess.DataType.INT);
            cs.Parameters[2].Value = days;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// Returns pn_GetUnreceiptedShoptout's result for one customer.
        /// </summary>
        public DataSet GetUnreceiptedShoptout(string customerId) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnreceiptedShoptout";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// Returns pn_GetUnreceiptedDelivery's result for one customer.
        /// </summary>
        public DataSet GetUnreceiptedDelivery(string customerId) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnreceiptedDelivery";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            return da.ExecuteQueryDataSet(cs);
        }

        [Obsolete("请使用Torvoza.Fgs.DAL.Warning.dll中的Warning.GetExceptionStock")]
        public DataSet GetExceptionStock(string customerId) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetExceptionStock";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// Recalculates stock into a temp table, then returns two result sets. The first holds
        /// goods/colour/length groups where any size column sums below zero. The second lists the
        /// size field names and captions for the goods' size class, in DisplayIndex order.
        /// </summary>
        public DataSet GetGoodsStockByGoodsNo(string customerId, string goods_no) {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();
            DataSet ds = null;
            int maxSizeCount = GetMaxSizeCount();
            // "1 = 2" starts the HAVING clause as false so each size can be OR-ed on. With
            // maxSizeCount = 3 the clause becomes 1 = 2 OR SUM(ISNULL(S1,0)) < 0 OR ... S3 ... <
            // 0. With zero sizes it stays false and the first table is empty.
            string text = @"1 = 2 ";
            for (int i = 1; i <= maxSizeCount; i++) {
                text += string.Format(@" OR SUM(ISNULL(S{0},0)) < 0 ", i.ToString());
            }
            using (DbConnection conn = db.CreateConnection()) {
                conn.Open();
                
                // p_ReCalcStockByCustomer receives the temp table name and fills that table for
                // this customer and goods number. The SELECT below reads it by the same name, so
                // the procedure must run first.
                string tempTable = DatabaseService.NewTempTableName();
                DbCommand cmd = db.GetStoredProcCommand("p_ReCalcStockByCustomer");
                db.AddInParameter(cmd, "DataTable", DbType.AnsiString, tempTable);
                db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customerId);
                db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, goods_no);
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();

                sb.Clear();
                sb.AppendFormat(@"    SELECT Goods_No,ColorID,Long");
                // SizeField builds the per-size SUM columns and their combined total over the same
                // maxSizeCount columns used in HAVING.
                sb.AppendFormat(@"    ,{0},{1} AS Total ",SizeField.GetSizeSinglSumField(maxSizeCount, "", ""), SizeField.GetSizeSumField(maxSizeCount, ""));
                sb.AppendFormat(@"    FROM [{0}]",tempTable );
                sb.AppendLine(@"    Group by  Goods_No,ColorID,Long");
                sb.AppendFormat(@"    HAVING {0}",text);
                sb.AppendLine(@"    ");
                sb.AppendLine(@"    SELECT  s.FieldName , s.[Size]  ");
                sb.AppendLine(@"    FROM    DictSize s  ");
                sb.AppendLine(@"    INNER JOIN Goods g ON s.Size_Class = g.Size_Class  ");
                sb.Append(@"    WHERE   g.Goods_No = @Goods_No  ");
                sb.AppendLine(@"    ORDER BY s.DisplayIndex  ");
                cmd = db.GetSqlStringCommand(sb.ToString());
                db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, goods_no);
                ds = db.ExecuteDataSet(cmd);
            }
            return ds;
        }

        public DataSet GetUnfinishedShopApplyout(string customerId) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnfinishedShopApplyout";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            return da.ExecuteQueryDataSet(cs);
        }

        public DataSet GetUnfinishedRenotice(string customerId) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnfinishedRenotice";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@customerId", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = customerId;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// Looks up a balance price in the customer's own P#&lt;customer id&gt; table. It returns
        /// -1 when that table does not exist or holds no usable row for the goods.
        /// </summary>
        public decimal GetBalancePriceByRetail(string customer_id, string goods_no, string colorID, string glong, string gsize) {
            customer_id = customer_id.Trim();
            goods_no = goods_no.Trim();
            colorID = colorID.Trim();
            glong = glong.Trim();
            gsize = gsize.Trim();

            decimal d = -1.0M;
            string tableName = string.Format(@"P#{0}", customer_id);
            if (!IsExistObject(tableName,"IsUserTable")) return d;
            
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ISNULL(ColorID,'') ColorID, ISNULL(Long,'') Long, ISNULL([Size],'') [Size],BalancePrice");
            sb.AppendFormat("FROM [{0}]", tableName);
            sb.AppendLine();
            // Negative prices are excluded, but NULL prices pass and later read as 0.
            sb.AppendLine("WHERE ISNULL(BalancePrice,0)>=0 AND Goods_No=@goods_no");
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@goods_no", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = goods_no;
            DataTable dt = da.ExecuteQueryDataTable(cs);
            // No rows for this goods number keeps the -1 result.
            if(dt.Rows.Count <=0) return d;
            string f1 = string.Empty;
            string f2 = string.Empty;
            string f3 = string.Empty;
            string f = string.Empty;
            // Three filters go from most to least specific: exact colour, length and size first,
            // then the colour with blank length and size, then a row blank in all three.
            // Apostrophes are doubled to keep the RowFilter literals valid. Blank columns match
            // because the SELECT turned NULLs into ''.
            f1 = "ColorID='' AND Long='' AND Size=''";
            f2 = string.Format("ColorID='{0}' AND Long='' AND Size=''", colorID.Replace("'", "''"));
            f3 = string.Format("ColorID='{0}' AND Long='{1}' AND Size='{2}'", colorID.Replace("'", "''"), glong.Replace("'", "''"), gsize.Replace("'", "''"));
            // Example: colour 01, length blank, size M. The first filter looks for ColorID='01'
            // AND Long='' AND Size='M'. If there is no such row, a row with colour 01 and blank
            // length and size is tried, then the all-blank row, and -1 if none exists.
            f = f3;
            DataView dv = dt.DefaultView;
            dv.RowFilter = f;
            if (dv.Count >= 1) {
                // The first row the view returns wins when several match. A NULL price gives 0.
                object val = dv[0].Row["BalancePrice"];
                if (val == DBNull.Value || val == null) d = 0.0M;
                else d = (decimal)val;
                return d;
            } else {
                f = f2;
                dv.RowFilter = f;
                if (dv.Count >= 1) {
                    object val = dv[0].Row["BalancePrice"];
                    if (val == DBNull.Value || val == null) d = 0.0M;
                    else d = (decimal)val;
                    return d;
                } else {
                    f = f1;
                    dv.RowFilter = f;
                    if (dv.Count >= 1) {
                        object val = dv[0].Row["BalancePrice"];
                        if (val == DBNull.Value || val == null) d = 0.0M;
                        else d = (decimal)val;
                        return d;
                    } else {
                        return d;
                    }
                }
            }
        }



        /// <summary>
        /// 根据商品编号得到此商品兑换积分；如返回值应防止分母为0的情况发生；
        /// </summary>
        public decimal GetRedemptionIntegral(string goodsId) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // The SELECT assigns Integral to an output parameter. When no row matches, the
            // variable keeps NULL and the method returns -1 instead of 0.
            cs.CommandText = @"SELECT @Integral = Integral FROM IntegralRedemption WHERE Goods_No=@Goods_No";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[2];
            cs.Parameters[0] = da.AddParameter("@Integral", DataAccess.DataType.DECIMAL, 16);
            cs.Parameters[0].Direction = ParameterDirection.Output;
            cs.Parameters[1] = da.AddParameter("@goods_no", DataAccess.DataType.CHAR);
            cs.Parameters[1].Value = goodsId;
            da.ExecuteNonQuery(cs);
            decimal val;
            val = default(decimal);
            object o = cs.Parameters[0].Value;
            if (o == DBNull.Value || o == null) return decimal.MinusOne;
            // A value that cannot be parsed leaves val at 0.
            decimal.TryParse(o.ToString(), out val);
            return val;
        }

        /// <summary>
        /// 根据商品编号判断是否可以使用积分兑换
        /// </summary>
        public bool CanRedemptionByIntegral(string goods_no) {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // COUNT always yields a number, so the null check below only guards against a missing
            // output value. True means at least one IntegralRedemption row exists for the goods.
            cs.CommandText = @"SELECT @Count = COUNT(0) FROM IntegralRedemption WHERE Goods_No=@Goods_No";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[2];
            cs.Parameters[0] = da.AddParameter("@Count", DataAccess.DataType.INT, 4);
            cs.Parameters[0].Direction = ParameterDirection.Output;
            cs.Parameters[1] = da.AddParameter("@goods_no", DataAccess.DataType.CHAR);
            cs.Parameters[1].Value = goods_no;
            da.ExecuteNonQuery(cs);
            int i = 0;
            object o = cs.Parameters[0].Value;
            if (o == DBNull.Value || o == null) return false; 
            int.TryParse(o.ToString(), out i);
            return i >= 1 ? true : false;
        }

        public DataSet GetStaticStockByCustomer(string customerId) {
            // Snapshot files sit under StaticData in the application base directory. The file name
            // is a prefix plus the trimmed customer id: S for stock, P for price, MD for
            // marketplace discount.
            string fileName = string.Format(@"{0}\StaticData\S{1}.xml", AppDomain.CurrentDomain.BaseDirectory, customerId.Trim());
            // A missing file gives null rather than an empty DataSet, so callers must check for
            // null.
            if (!File.Exists(fileName)) return null;
            DataSet ds = new DataSet();
            // ReadXml builds the tables from the file's content, using an inline schema if the
            // file carries one.
            ds.ReadXml(fileName);
            return ds;
        }

        public bool IsExistsStaticStockFileByCustomer(string customerId) {
            // Uses the same path rule as GetStaticStockByCustomer.
            string fileName = string.Format(@"{0}\StaticData\S{1}.xml", AppDomain.CurrentDomain.BaseDirectory, customerId.Trim());
            return File.Exists(fileName);
        }

        public DataSet GetStaticPriceByCustomer(string customerId) {
            // Same pattern as the stock snapshot, with the P prefix.
            string fileName = string.Format(@"{0}\StaticData\P{1}.xml", AppDomain.CurrentDomain.BaseDirectory, customerId.Trim());
            if (!File.Exists(fileName)) return null;
            DataSet ds = new DataSet();
            ds.ReadXml(fileName);
            return ds;
        }

        public DataSet GetStaticMarketPlaceDiscountByCustomer(string customerId) {
            // Same pattern, with the MD prefix.
            string fileName = string.Format(@"{0}\StaticData\MD{1}.xml", AppDomain.CurrentDomain.BaseDirectory, customerId.Trim());
            if (!File.Exists(fileName)) return null;
            DataSet ds = new DataSet();
            ds.ReadXml(fileName);
            return ds;
        }

        public bool IsExistsStaticPriceFileByCustomer(string customerId) {
            // Uses the same path rule as GetStaticPriceByCustomer.
            string fileName = string.Format(@"{0}\StaticData\P{1}.xml", AppDomain.CurrentDomain.BaseDirectory, customerId.Trim());
            return File.Exists(fileName);
        }

        /// <summary>
        /// 查询并返回单据列表；
        /// 参数：类型、仓库、客户、供应、其他过滤
        /// </summary>
        public DataSet GetBillList(string userNo, DataSet dsBillType, DataSet dsWarehouse, DataSet dsCustomer, DataSet dsSupply, Filter.BillFilter filter) {
            DataAccess da = new DataAccess();
            try {
                // The connection is opened once here and closed only in finally. SQL Server drops
                // a ## table once the session that made it ends, so every table below must be
                // built and read by pn_GetBillList before that close.
                da.ManualConnection = true;
                da.Open();
                string tempBillType = string.Empty;
                // A bill-type table is built only when the first table of dsBillType has rows.
                // Otherwise its name stays empty and the empty string is what the procedure
                // receives.
                if (dsBillType != null && dsBillType.Tables.Count >= 1 && dsBillType.Tables[0].Rows.Count >= 1) {
                    // A new GUID per table keeps concurrent callers from colliding on global temp
                    // table names.
                    tempBillType = "##" + System.Guid.NewGuid().ToString();
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    StringBuilder sb = new StringBuilder();
                    // SELECT TOP 0 ... INTO copies the Name column's type from Options without any
                    // rows, and the INSERTs then add the first column of each input row, with
                    // apostrophes doubled.
                    sb.AppendFormat("SELECT TOP 0 Name INTO [{0}] FROM Options;", tempBillType);
                    sb.AppendLine();
                    foreach (DataRow row in dsBillType.Tables[0].Rows) {
                        sb.AppendFormat("INSERT INTO [{0}] VALUES('{1}');", tempBillType, Convert.ToString(row[0]).Replace("'", "''"));
                        sb.AppendLine();
                    }
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = sb.ToString();
                    da.ExecuteNonQuery(cs);
                }

                string tempWarehouse = string.Empty;
                if (dsWarehouse != null && dsWarehouse.Tables.Count >= 1 && dsWarehouse.Tables[0].Rows.Count >= 1) {
                    tempWarehouse = "##" + System.Guid.NewGuid().ToString();
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    StringBuilder sb = new StringBuilder();
                    // Same pattern for warehouses, shaped from Warehouse.Warehouse_No.
                    sb.AppendFormat("SELECT TOP 0 Warehouse_No INTO [{0}] FROM Warehouse;", tempWarehouse);
                    sb.AppendLine();
                    foreach (DataRow row in dsWarehouse.Tables[0].Rows) {
                        sb.AppendFormat("INSERT INTO [{0}] VALUES('{1}');", tempWarehouse, Convert.ToString(row[0]).Replace("'", "''"));
                        sb.AppendLine();
                    }
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = sb.ToString();
                    da.ExecuteNonQuery(cs);
                }

                string tempCustomer = string.Empty;
                if (dsCustomer != null && dsCustomer.Tables.Count >= 1 && dsCustomer.Tables[0].Rows.Count >= 1) {
                    tempCustomer = "##" + System.Guid.NewGuid().ToString();
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    StringBuilder sb = new StringBuilder();
                    // Same pattern for customers, shaped from Customer.Customer_ID.
                    sb.AppendFormat("SELECT TOP 0 Customer_ID INTO [{0}] FROM Customer;", tempCustomer);
                    sb.AppendLine();
                    foreach (DataRow row in dsCustomer.Tables[0].Rows) {
                        sb.AppendFormat("INSERT INTO [{0}] VALUES('{1}');", tempCustomer, Convert.ToString(row[0]).Replace("'", "''"));
                        sb.AppendLine();
                    }
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = sb.ToString();
                    da.ExecuteNonQuery(cs);
                }

                string tempSupply = string.Empty;
                if (dsSupply != null && dsSupply.Tables.Count >= 1 && dsSupply.Tables[0].Rows.Count >= 1) {
                    tempSupply = "##" + System.Guid.NewGuid().ToString();
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    StringBuilder sb = new StringBuilder();
                    // Same pattern for suppliers, shaped from Supply.Supply_No.
                    sb.AppendFormat("SELECT TOP 0 Supply_No INTO [{0}] FROM Supply;", tempSupply);
                    sb.AppendLine();
                    foreach (DataRow row in dsSupply.Tables[0].Rows) {
                        sb.AppendFormat("INSERT INTO [{0}] VALUES('{1}');", tempSupply, Convert.ToString(row[0]).Replace("'", "''"));
                        sb.AppendLine();
                    }
                    cs.CommandType = CommandType.Text;
                    cs.CommandText = sb.ToString();
                    da.ExecuteNonQuery(cs);
                }

                // The other-filter table is always created, as Name/Data pairs shaped from
                // Options.
                string tempOtherFilter = "##" + System.Guid.NewGuid().ToString();
                DataAccess.CommandStruct csOther = new DataAccess.CommandStruct();
                StringBuilder sbOther = new StringBuilder();
                sbOther.AppendFormat("SELECT TOP 0 Name,Data INTO [{0}] FROM Options;", tempOtherFilter);
                sbOther.AppendLine();
                // A date range end is added only when it is later than DateTime.MinValue, so an
                // unset date adds no row. The value is DateTime's default string form at midnight,
                // so its text follows the current culture.
                if (filter.BeginBillDate > DateTime.MinValue) {
                    sbOther.AppendFormat("INSERT INTO [{0}] VALUES('BeginBillDate','{1}');", tempOtherFilter, filter.BeginBillDate.Date);
                    sbOther.AppendLine();
                }

                if (filter.EndBillDate > DateTime.MinValue) {
                    sbOther.AppendFormat("INSERT INTO [{0}] VALUES('EndBillDate','{1}');", tempOtherFilter, filter.EndBillDate.Date);
                    sbOther.AppendLine();
                }

                if (filter.BeginInputDate > DateTime.MinValue) {
                    sbOther.AppendFormat("INSERT INTO [{0}] VALUES('BeginInputDate','{1}');", tempOtherFilter, filter.BeginInputDate.Date);
                    sbOther.AppendLine();
                }

                if (filter.EndInputDate > DateTime.MinValue) {
                    sbOther.AppendFormat("INSERT INTO [{0}] VALUES('EndInputDate','{1}');", tempOtherFilter, filter.EndInputDate.Date);
                    sbOther.AppendLine();
                }

                if (filter.BeginPostedDate > DateTime.MinValue) {
                    sbOther.AppendFormat("INSERT INTO [{0}] VALUES('BeginPostedDate','{1}');", tempOtherFilter, filter.BeginPostedDate.Date);
                    sbOther.AppendLine();
                }

                if (filter.EndPostedDate > DateTime.MinValue) {
                    sbOther.AppendFormat("INSERT INTO [{0}] VALUES('EndPostedDate','{1}');", tempOtherFilter, filter.EndPostedDate.Date);
                    sbOther.AppendLine();
                }

                // The Posted and UnPosted flags are always written, as '1' or '0'.
                sbOther.AppendFormat("INSERT INTO [{0}] VALUES('UnPosted','{1}');", tempOtherFilter, filter.UnPosted ? 1 : 0);
                sbOther.AppendLine();
                sbOther.AppendFormat("INSERT INTO [{0}] VALUES('Posted','{1}');", tempOtherFilter, filter.Posted ? 1 : 0);
                sbOther.AppendLine();
                csOther.CommandType = CommandType.Text;
                csOther.CommandText = sbOther.ToString();
                da.ExecuteNonQuery(csOther);

                DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
                // All five temp table names go in as plain strings; empty ones mark the filters
                // that had no input.
                cs1.CommandType = CommandType.StoredProcedure;
                cs1.CommandText = "pn_GetBillList";
                cs1.Parameters = new IDataParameter[6];
                cs1.Parameters[0] = da.AddParameter("UserNo", DataAccess.DataType.CHAR);
                cs1.Parameters[0].Value = userNo;
                cs1.Parameters[1] = da.AddParameter("BillType", DataAccess.DataType.CHAR);
                cs1.Parameters[1].Value = tempBillType;
                cs1.Parameters[2] = da.AddParameter("Warehouse", DataAccess.DataType.CHAR);
                cs1.Parameters[2].Value = tempWarehouse;
                cs1.Parameters[3] = da.AddParameter("Customer", DataAccess.DataType.CHAR);
                cs1.Parameters[3].Value = tempCustomer;
                cs1.Parameters[4] = da.AddParameter("Supply", DataAccess.DataType.CHAR);
                cs1.Parameters[4].Value = tempSupply;
                cs1.Parameters[5] = da.AddParameter("OtherFilter", DataAccess.DataType.CHAR);
                cs1.Parameters[5].Value = tempOtherFilter;

                return da.ExecuteQueryDataSet(cs1);
            } catch (Exception ex) {
                throw ex;
            } finally {
                // Closing here ends the session, which lets SQL Server drop the ## tables.
                // ManualConnection is reset for any later use of this DataAccess.
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 模块是否存在
        /// </summary>
        /// <param name="moduleID">模块编号; UIModuleNet.ModuleID</param>
        /// <returns>true:存在;false:不存在</returns>
        public bool IsExistsModule(string moduleID) {
            // Counts UIModuleNet rows with this ModuleID. A null result or one that cannot be
            // parsed gives false.
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT COUNT(*) FROM UIModuleNet WHERE ModuleID=@ModuleID";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[1];
            cs.Parameters[0] = da.AddParameter("@ModuleID", DataAccess.DataType.CHAR);
            cs.Parameters[0].Value = moduleID;
            object val = da.ExecuteScalar(cs);
            if (val == DBNull.Value || val == null) return false;

            int i = 0;
            int.TryParse(val.ToString(), out i);
            return i >= 1 ? true : false;
        }


    }
}
