/*
 * Runs searches, single-bill loads, deletes and saves for check bills against SQL Server, and
 * calls optional plugin hooks by reflection through the class's pluginObject and pluginType
 * fields. A search turns the rows of a condition table into a string of " AND ..." SQL fragments.
 * That string goes to the stored procedure pn_Check_Find, which fills a temporary result table
 * named by the caller. When an IsSearchByGoods row is set, an UPDATE then recomputes each result
 * row's Quantity from goods detail before the table is read back. Find does this through
 * DataAccess. FindCount and FindByPageIndex do it through GetFindSQL, which executes the procedure
 * on the caller's open connection and hands back a SELECT over the filled table, so that SELECT
 * must run on the same connection. Save uploads seven tables into temp tables and calls
 * pn_Check_Save inside one transaction. It then resets CheckTime, writes a log and commits.
 * DeleteByID follows the same transaction pattern.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Dorvitec.DB;

using LorsaTix.Base;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Torvoza.Core;
using Torvoza.Central;
using System.Data.Common;

namespace LorsaTix
{
    public partial class ShopSalesBusiness
    {

        /// <summary>
        /// 调用插件中的方法，在存储过程之前
        /// </summary>
        /// <param name="da"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool SaveBeforeTrans(DataAccess da, ShopSales shopSales, string ex)
        {
            try
            {
                // Returning false tells the caller that no plugin is loaded and nothing ran; true
                // only means the plugin method was invoked without throwing.
                if (pluginObject == null) return false;

                // The lookup is by public method name only. If the plugin type has no such method,
                // GetMethod returns null and the Invoke below throws, which lands in the catch.
                MethodInfo method = pluginType.GetMethod("SaveBeforeTrans");
                // The plugin method must accept exactly these three arguments in this order
                // (DataAccess, ShopSales, string), or Invoke throws on the argument mismatch.
                method.Invoke(pluginObject, new object[] { da, shopSales, ex });

                return true;
            }
            catch (Exception e)
            {
                // Invoke wraps anything the plugin throws in a TargetInvocationException, so the
                // inner exception's message is lifted into a new Exception. Only the message
                // survives, not the inner type or stack trace.
                if (e.InnerException != null)
                    throw new Exception(e.InnerException.Message);
                else
                    throw e;
            }
        }

        /// <summary>
        /// 调用插件中的方法，在存储过程之后
        /// </summary>
        /// <param name="da"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool SaveAfterTrans(DataAccess da, ShopSales shopSales, string ex)
        {
            try
            {
                // Same contract as SaveBeforeTrans: false means no plugin is loaded, and true
                // means the hook was called.
                if (pluginObject == null) return false;
                // Resolved by name on each call; a missing method leads to a throw from Invoke,
                // which is rethrown below.
                MethodInfo method = pluginType.GetMethod("SaveAfterTrans");
                method.Invoke(pluginObject, new object[] { da, shopSales, ex });
                return true;
            }
            catch (Exception e)
            {
                // Unwraps the plugin's own exception message from the reflection wrapper, as in
                // SaveBeforeTrans.
                if (e.InnerException != null)
                    throw new Exception(e.InnerException.Message);
                else
                    throw e;
            }
        }

        /// <summary>
        /// 在Post之前执行插件
        /// </summary>
        /// <param name="da"></param>
        /// <param name="tran"></param>
        /// <param name="shopSales"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        public bool SaveBeforeCommit(DataAccess da, IDbTransaction tran, ShopSales shopSales, string ex)
        {
            try
            {
                // Without a plugin, the caller's transaction proceeds untouched and false is
                // returned.
                if (pluginObject == null) return false;
                MethodInfo method = pluginType.GetMethod("SaveBeforeCommit");
                // The open transaction is passed along so the plugin's work can join it before the
                // caller commits. The plugin method must take four arguments in this order.
                method.Invoke(pluginObject, new object[] { da, tran, shopSales, ex });

                return true;
            }
            catch (Exception e)
            {
                // An exception raised here reaches the caller, which can then roll back the
                // transaction it passed in.
                if (e.InnerException != null)
                    throw new Exception(e.InnerException.Message);
                else
                    throw e;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: O'Hara
        /// becomes O''Hara. Null becomes an empty string. % and _ are left as they are, so inside
        /// LIKE they still act as wildcards.
        /// </summary>
        static string EscapeSql(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Builds the filter string that pn_Check_Find appends to its own query. The fragments use
        /// the aliases a, b, ct, r and pr, so they only work inside a query that defines them.
        /// conditionGoodsTable is set only when an m_g_goods_no row is present.
        /// </summary>
        static string GetCondition(DataAccess dataAccess, DataTable dtFindCondition, out string conditionGoodsTable)
        {
            // The out value is assigned first so that the early return below still leaves it
            // empty.
            conditionGoodsTable = string.Empty;

            // A null table gives an empty filter, so the procedure applies no extra condition.
            if (dtFindCondition == null) return "";

            StringBuilder condition = new StringBuilder();

            // The "##" prefix makes this a global temp table, visible to every command and session
            // until it is dropped. The GUID without dashes makes the name unique per call.
            string guid = "##" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            // Records whether any fragment refers to the temp table, so the table is uploaded only
            // when it is needed.
            bool isExistsTable = false;
            // Tracks the IDs already handled. This lets the multi-row filters (one row per
            // customer or goods number) emit their EXISTS clause once. Other repeated IDs are not
            // skipped, and each repeat adds another ANDed clause.
            List<string> IDCollection = new List<string>();

            foreach (DataRow dr in dtFindCondition.Rows)
            {
                // IDs are lowercased so matching ignores case: "M_G_Goods_No" and "m_g_goods_no"
                // both hit the same case.
                string ID = dr["ID"].ToString().ToLower();
                object DATA = dr["DATA"];

                switch (ID)
                {
                    case "rightuserno":
                        // Keeps a bill only if the user has a RightCust row for the bill's
                        // customer, or a RightCust row whose Customer_id is '全部'.
                        condition.AppendFormat(" AND (EXISTS (SELECT * FROM RightCust WHERE Customer_id=a.Customer_ID AND UserNo='{0}') OR EXISTS (SELECT * FROM RightCust WHERE Customer_id='全部' AND UserNo='{0}'))", EscapeSql(dr["DATA"]));
                        break;
                    case "checkid":
                        // Substring match: the value "001" matches any CheckID containing 001.
                        condition.AppendFormat(" AND a.CheckID LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "manual_id":
                        condition.AppendFormat(" AND a.Manual_ID LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "customer_id":
                        // The operator is chosen from the value itself. "A%" gives a.Customer_ID
                        // LIKE 'A%', while "A01" gives a.Customer_ID = 'A01'.
                        condition.AppendFormat(" AND a.Customer_ID {0} '{1}' ",
                            (DATA.ToString().Contains("%") ? "LIKE" : "="),
                            EscapeSql(DATA));
                        break;
                    case "abbrev":
                        condition.AppendFormat(" AND ct.Abbrev LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "operator":
                        condition.AppendFormat(" AND a.Operator LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "operatorname":
                        condition.AppendFormat(" AND r.UserName LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "postuser":
                        condition.AppendFormat(" AND a.PostUser LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "postusername":
                        condition.AppendFormat(" AND pr.UserName LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "posted":
                        // Exact match on the posted flag, passed as a quoted literal.
                        condition.AppendFormat(" AND a.Posted='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //消费日期起
                    case "checkdatebegin":
                        // The date bounds are compared as string literals that SQL Server
                        // converts. Both the begin and end bounds are inclusive.
                        condition.AppendFormat(" AND a.CheckDate>='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //消费日期止
                    case "checkdateend":
                        condition.AppendFormat(" AND a.CheckDate<='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //过账日期起
                    case "posteddatebegin":
                        condition.AppendFormat(" AND a.PostedDate>='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //过账日期至
                    case "posteddateend":
                        condition.AppendFormat(" AND a.PostedDate<='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //录入日期起
                    case "inputdatebegin":
                        condition.AppendFormat(" AND a.Input_Date>='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //录入日期至
                    case "inputdateend":
                        condition.AppendFormat(" AND a.Input_Date<='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    case "goods_no":
                        // Filters through alias b, the goods detail, so a bill matches if any of
                        // its goods numbers contains the value.
                        condition.AppendFormat(" AND b.goods_no LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "isleague":
                        // A value of 1 excludes bills whose ct.Mathod is 自营 or 专柜. Any value that
                        // does not convert to 1 keeps only those two.
                        if (ConvertService.ConvertToInt(dr["DATA"]) == 1)
                            condition.Append(" AND ct.Mathod NOT IN ('自营','专柜')");
                        else
                            condition.Append(" AND ct.Mathod  IN ('自营','专柜')");
                        break;
                    // 按商品+资料筛选
                    case "m_c_customer_id":
                        // Every row with this ID is copied into the temp table at the end. The
                        // single EXISTS clause therefore accepts any of the listed customers, for
                        // example rows C01 and C02 give "customer is C01 or C02".
                        if (!IDCollection.Contains(ID))
                        {
                            isExistsTable = true;
                            condition.AppendLine(" AND EXISTS( SELECT 1 FROM [" + guid + "] WHERE ID = 'M_C_Customer_ID' AND DATA = a.Customer_ID)");
                        }
                        break;
                    case "m_g_goods_no":
                        if (!IDCollection.Contains(ID))
                        {
                            isExistsTable = true;
                            // Exposes the temp table name so Find can reuse the same goods list
                            // when it recomputes quantities.
                            conditionGoodsTable = guid;
                            condition.AppendLine(" AND EXISTS( SELECT 1 FROM [" + guid + "] WHERE ID = 'M_G_Goods_No' AND DATA = b.Goods_No)");
                        }
                        break;
                }

                // Recorded after the switch, so the first row of a multi-row ID still emits its
                // clause and later rows are skipped.
                if (!IDCollection.Contains(ID))
                    IDCollection.Add(ID);
            }

            if (isExistsTable)
            {
                // The whole condition table, with all rows and all IDs, is uploaded. The EXISTS
                // clauses filter it by ID. This must finish before pn_Check_Find runs, which Find
                // ensures by calling this method while it builds the parameters.
                dataAccess.DataTableToSqlTmpTable(guid, dtFindCondition);
            }

            return condition.ToString();
        }

		/// <summary>
		/// Runs pn_Check_Find into a fresh global temp table and returns that table's contents. The
		/// connection stays open across every step so the temp tables created along the way can be
		/// read by the later commands.
		/// </summary>
		public static DataSet Find(DataSet dsFindCondition)
        {
            // Receives the goods temp table name from GetCondition; it stays empty unless an
            // m_g_goods_no row was present.
            string guid = string.Empty;
            // The first table is the condition table, with ID and DATA columns; the optional
            // CheckTypeFilter table is read by name.
            DataTable dtFindCondition = dsFindCondition.Tables[0];

            #region 核销类型
            string saleTypeCondition = "";

            // Each CheckTypeFilter row's ID becomes a quoted item. Rows A and B build ",'A','B'",
            // and removing the leading comma gives "'A','B'". With no rows, the condition stays
            // "".
            if (dsFindCondition.Tables.Contains("CheckTypeFilter"))
            {
                StringBuilder stb = new StringBuilder();

                foreach (DataRow dr in dsFindCondition.Tables["CheckTypeFilter"].Rows)
                {
                    stb.AppendFormat(",'{0}'", EscapeSql(dr["ID"]));
                }

                if (stb.Length >= 1)
                {
                    saleTypeCondition = stb.Remove(0, 1).ToString();
                }
            }
            #endregion

            DataAccess dataAccess = new DataAccess();

            // The connection is opened here and closed only in finally, so the temp-table upload
            // inside GetCondition and all commands below run while it is open.
            dataAccess.ManualConnection = true;

            dataAccess.Connection = dataAccess.NewConnection();
            dataAccess.Connection.Open();

            try
            {
                // The name of the table the procedure fills. It is passed as @DataTable and read
                // back at the end.
                string guidID = "##" + Guid.NewGuid().ToString().Replace("-", "");

                IDataParameter[] saleFindParas = new IDataParameter[3];

                saleFindParas[0] = dataAccess.AddParameter("@Condition", DataAccess.DataType.String);
                // Calling GetCondition here may upload the condition temp table, so this must
                // happen before the procedure executes.
                saleFindParas[0].Value = GetCondition(dataAccess, dtFindCondition, out guid);

                saleFindParas[1] = dataAccess.AddParameter("@DataTable", DataAccess.DataType.String);
                saleFindParas[1].Value = guidID;

                //核销类型
                saleFindParas[2] = dataAccess.AddParameter("@SaleTypeCondition", DataAccess.DataType.String);
                saleFindParas[2].Value = saleTypeCondition;
                //end
                DataAccess.CommandStruct cmdStruct;
                cmdStruct.CommandText = "pn_Check_Find";
                cmdStruct.Parameters = saleFindParas;
                cmdStruct.CommandType = CommandType.StoredProcedure;

                // The procedure's output is not read here; its rows land in the table named by
                // guidID.
                dataAccess.ExecuteNonQuery(cmdStruct);

                // 处理搜索商品明细，不计算明细的数量
                bool searchByGoods = false;
                DataRow[] rowsSearchByGoods = null;
                // The IsSearchByGoods row switches on the per-goods quantity recompute when its
                // Data converts to 1; a missing row leaves it off.
                rowsSearchByGoods = dsFindCondition.Tables[0].Select("ID = 'IsSearchByGoods'");
                if (rowsSearchByGoods != null)
                {
                    if (rowsSearchByGoods.Length > 0)
                    {
                        searchByGoods = ConvertService.ConvertToInt(rowsSearchByGoods[0]["Data"]) == 1;
                    }
                }

                // Runs only when goods-number filtering produced a temp table. Each result row's
                // Quantity is replaced by the sum of its detail quantities, limited to the listed
                // goods. For example, a bill with G1 qty 2 and G2 qty 3, filtered on G1, gets
                // Quantity 2. Bills with no matching goods drop out of the inner join and keep
                // their value.
                if (searchByGoods && !string.IsNullOrEmpty(guid))
                {
                    StringBuilder stb = new StringBuilder();

                    stb.Length = 0;
                    stb.AppendLine(" UPDATE A SET " +
                                   " Quantity = B.Quantity");
                    stb.AppendLine(" FROM [" + guidID + "] A");
                    stb.AppendLine("        INNER JOIN ( SELECT A.CheckID, SUM( ISNULL(B.Quantity,0)) As Quantity,");
                    stb.AppendLine("                            SUM(ISNULL(B.Quantity,0)*ISNULL(B.DiscountPrice,0)) As Amount,");
                    stb.AppendLine("                            SUM(ISNULL(B.Quantity,0)*ISNULL(GDP.DpPriceByRetail,0)) As DpAmount");
                    stb.AppendLine("                     FROM [" + guidID + "] A");
                    stb.AppendLine("                        INNER JOIN vn_CheckGoods B ON A.CheckID = B.CheckID");
                    stb.AppendLine("                        LEFT  JOIN vGoodsDpPrice GDP ON A.Customer_ID = GDP.Customer_ID AND B.Goods_No = GDP.Goods_No");
                    stb.AppendLine("                     WHERE EXISTS( SELECT 1 FROM [" + guid + "] D");
                    stb.AppendLine("                                   WHERE ID = 'M_G_Goods_No' AND B.Goods_No = D.Data )");
                    stb.AppendLine("                     GROUP BY A.CheckID");
                    stb.AppendLine("         ) B ON A.CheckID = B.CheckID");

                    dataAccess.ExecuteNonQuery(stb.ToString());
                }

                // Returns every column of the filled result table as a DataSet.
                return dataAccess.ExecuteQueryDataSet(string.Format("SELECT * FROM [{0}]", guidID));
            }
            finally
            {
                // Runs on success and on error. Resetting ManualConnection returns the DataAccess
                // object to its default mode.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        /// <summary>
        /// 获得符合查询条件的核销记录条数
        /// </summary>
        /// <param name="dsFindCondition">查询条件</param>
        /// <returns>符合查询条件的核销记录条数</returns>
        public static int FindCount(DataSet dsFindCondition)
        {
            // Counts the bills matching the conditions. GetFindSQL executes the procedure on conn
            // and returns a SELECT over the filled table, which is wrapped in COUNT.
            Database db = DatabaseService.NewDatabase();
            DbCommand dbc = null;
            string tmpFindSql = string.Empty;
            int count = 0;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // GetFindSQL sets dbc through the ref parameter, so dbc is null until this call
                // returns.
                string findCounSql = "SELECT COUNT(1) FROM (" + GetFindSQL(dsFindCondition, db, conn, ref dbc) + ") A ";

                dbc.CommandText = findCounSql;
                // The count must run on the same connection that filled the temp table.
                dbc.Connection = conn;

                // SQL Server's COUNT returns int, which matches the cast.
                count = (int)dbc.ExecuteScalar();
            }

            return count;
        }

        /// <summary>
        /// 根据分页获得核销记录
        /// </summary>
        /// <param name="dsFindCondition">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns>核销记录</returns>
        public static DataSet FindByPageIndex(DataSet dsFindCondition, int pageIndex, int pageSize)
        {
            // pageIndex 0 returns the whole result, ordered; otherwise pageIndex is 1-based. For
            // pageSize 20 and pageIndex 3, PageBegin is 40 and PageEnd is 60, so rows 41 to 60 are
            // returned. A second table built from the goods conditions is added to the result.
            StringBuilder stb = new StringBuilder();

            Database db = DatabaseService.NewDatabase();
            DbCommand dbc = null;
            string tmpFindSql = "";
            DataSet ds = null;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                // A separate upload of the condition table, used only for the goods-size step
                // after the main query.
                string goodsTmpTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsFindCondition.Tables[0]);

                if (pageIndex == 0)
                {
                    tmpFindSql = GetFindSQL(dsFindCondition, db, conn, ref dbc);
                    // Uses the same order as the ROW_NUMBER in GetFindSQL, so unpaged and paged
                    // results list bills the same way.
                    tmpFindSql += " ORDER BY A.CheckDate DESC,A.CheckID ASC";   // 与 ROWNUMBER 对应
                }
                else
                {
                    stb.Length = 0;
                    stb.AppendLine("SELECT *");
                    stb.AppendLine("FROM (");
                    stb.AppendLine("      " + GetFindSQL(dsFindCondition, db, conn, ref dbc, true));
                    stb.AppendLine("     ) A");
                    // Both bounds refer to the RowNumber column that GetFindSQL adds when isPage
                    // is true.
                    stb.AppendLine("WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd");

                    tmpFindSql = stb.ToString();
                }

                // dbc is the text command GetFindSQL left on conn; only its text is replaced here.
                dbc.CommandText = tmpFindSql;

                // Both parameters are added in either branch. With pageIndex 0 the SQL does not
                // reference them.
                db.AddInParameter(dbc, "PageBegin", DbType.Int32, pageSize * (pageIndex - 1));
                db.AddInParameter(dbc, "PageEnd", DbType.Int32, pageSize * pageIndex);

                ds = db.ExecuteDataSet(dbc);
                // The main result table is given the name ShopSale.
                ds.Tables[0].TableName = "ShopSale";

                // RowNumber exists only in the paged query. Removing it gives both branches the
                // same columns.
                if (ds.Tables[0].Columns.Contains("RowNumber")) ds.Tables[0].Columns.Remove("RowNumber");

                // 规格分类
                dbc.CommandText = "DELETE FROM " + goodsTmpTable + " WHERE  ID <> 'M_G_Goods_No' AND ID <> 'Goods_No'";
                dbc.Connection = conn;
                dbc.ExecuteNonQuery();

                DataTable dtGoodsSize = Torvoza.Fgs.DAL.Generic.GetGoodsSizeCancelTable(db, conn, goodsTmpTable, "Data", false);

                // The table returned by GetGoodsSizeCancelTable becomes the second table in the
                // result.
                ds.Tables.Add(dtGoodsSize);
            }

            return ds;
        }
        /// <summary>
        /// 查询service
        /// </summary>
        /// <param name="dsFindCondition"></param>
        /// <returns></returns>
        static string GetFindSQL(DataSet dsFindCondition, Database db, DbConnection conn, ref DbCommand comm, bool isPage = false)
        {
            string condition = string.Empty;
            StringBuilder stb = new StringBuilder();

            // Names the result table the procedure fills. Every later statement in this method and
            // its callers reads this table.
            string tableName = DatabaseService.NewTempTableName();
            string conditionGoodsTable = string.Empty;

            if (dsFindCondition.Tables.Count > 0)
            {
                DataTable dtFindCondition = dsFindCondition.Tables[0];
                // This overload always uploads the condition table itself and returns its name
                // only for goods filtering.
                condition = GetCondition(db, conn, dtFindCondition, out conditionGoodsTable);
            }
            #region 核销类型
            string saleTypeCondition = "";

            if (dsFindCondition.Tables.Contains("CheckTypeFilter"))
            {
                StringBuilder stb1 = new StringBuilder();

                foreach (DataRow dr in dsFindCondition.Tables["CheckTypeFilter"].Rows)
                {
                    stb1.AppendFormat(",'{0}'", EscapeSql(dr["ID"]));
                }

                if (stb1.Length >= 1)
                {
                    saleTypeCondition = stb1.Remove(0, 1).ToString();
                }
            }
            #endregion
            // The text is the procedure name because the command type is switched to
            // StoredProcedure on the next line.
            comm = db.GetSqlStringCommand("pn_Check_Find");
            comm.CommandType = CommandType.StoredProcedure;

            db.AddInParameter(comm, "Condition", DbType.AnsiString, condition);
            db.AddInParameter(comm, "DataTable", DbType.AnsiString, tableName);

            //核销类型
            db.AddInParameter(comm, "SaleTypeCondition", DbType.AnsiString, saleTypeCondition);
            //end
            comm.Connection = conn;
            // Executed on conn, so the filled table is on the connection the callers read from
            // afterwards.
            comm.ExecuteNonQuery();

            // 处理搜索商品明细，不计算明细的数量
            bool searchByGoods = false;
            DataRow[] rowsSearchByGoods = null;
            rowsSearchByGoods = dsFindCondition.Tables[0].Select("ID = 'IsSearchByGoods'");
            if (rowsSearchByGoods != null)
            {
                if (rowsSearchByGoods.Length > 0)
                {
                    searchByGoods = ConvertService.ConvertToInt(rowsSearchByGoods[0]["Data"]) == 1;
                }
            }

            string goodsNo = "";
            // Reads the value of a Goods_No condition row, if any, for an exact goods filter in
            // the recompute below.
            Torvoza.Fgs.DAL.Find.GetValue(dsFindCondition.Tables[0], "Goods_No", ref goodsNo);

            // The recompute runs when IsSearchByGoods is on and there is either a goods list table
            // or a single goods number. Unlike Find, a plain Goods_No value is enough to trigger
            // it.
            if (searchByGoods && (!string.IsNullOrEmpty(conditionGoodsTable) || !string.IsNullOrWhiteSpace(goodsNo)))
            {
                stb.Length = 0;
                stb.AppendLine(" UPDATE A SET " +
                               " Quantity = B.Quantity");
                stb.AppendLine(" FROM [" + tableName + "] A");
                stb.AppendLine("        INNER JOIN ( SELECT A.CheckID, SUM( ISNULL(B.Quantity,0)) As Quantity,");
                stb.AppendLine("                            SUM(ISNULL(B.Quantity,0)*ISNULL(B.DiscountPrice,0)) As Amount,");
                stb.AppendLine("                            SUM(ISNULL(B.Quantity,0)*ISNULL(GDP.DpPriceByRetail,0)) As DpAmount");
                stb.AppendLine("                     FROM [" + tableName + "] A");
                stb.AppendLine("                        INNER JOIN vn_CheckGoods B ON A.CheckID = B.CheckID");
                stb.AppendLine("                        LEFT  JOIN vGoodsDpPrice GDP ON A.Customer_ID = GDP.Customer_ID AND B.Goods_No = GDP.Goods_No");
                // WHERE 1=1 lets each optional filter below begin with AND, whichever of them are
                // present.
                stb.AppendLine("                     WHERE 1=1");
                if (!string.IsNullOrWhiteSpace(conditionGoodsTable))
                {
                    stb.AppendLine("                     AND EXISTS( SELECT 1 FROM [" + conditionGoodsTable + "] D");
                    stb.AppendLine("                                   WHERE ID = 'M_G_Goods_No' AND B.Goods_No = D.Data )");
                }
                if (!string.IsNullOrWhiteSpace(goodsNo))
                {
                    // Here the goods number is matched exactly and passed as a parameter, while
                    // the condition string used a substring LIKE. The leading spaces of the next
                    // line keep GROUP BY apart from the parameter name.
                    stb.Append("               AND B.Goods_No = @GoodsNo");
                }
                stb.AppendLine("                     GROUP BY A.CheckID");
                stb.AppendLine("         ) B ON A.CheckID = B.CheckID");

                // Replaces comm with the UPDATE command; the GoodsNo parameter is added only when
                // the SQL references it.
                comm = db.GetSqlStringCommand(stb.ToString());
                if (!string.IsNullOrWhiteSpace(goodsNo))
                {
                    db.AddInParameter(comm, "GoodsNo", DbType.AnsiString, goodsNo);
                }
                comm.Connection = conn;
                comm.ExecuteNonQuery();
            }

            // Reuses the builder for the final SELECT over the filled table.
            stb.Clear();
            stb.AppendLine("SELECT * ");
            // This ordering must stay in step with the ORDER BY used for pageIndex 0 in
            // FindByPageIndex.
            if (isPage) stb.AppendLine("       , ROW_NUMBER() OVER (ORDER BY A.CheckDate DESC,A.CheckID ASC) AS RowNumber");
            stb.AppendFormat(" FROM {0} A ", tableName);

            // comm is left holding this SELECT on conn; callers either run it or overwrite its
            // text with a wrapped version.
            comm = db.GetSqlStringCommand(stb.ToString());
            comm.Connection = conn;

            return stb.ToString();
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="dtFindCondition"></param>
        static string GetCondition(Database db, DbConnection conn, DataTable dtFindCondition, out string conditionGoodsTable)
        {
            conditionGoodsTable = string.Empty;

            if (dtFindCondition == null) return "";

            StringBuilder condition = new StringBuilder();

            // Uploaded before the loop, so guid always names an existing table even when no EXISTS
            // clause uses it.
            string guid = Torvoza.Core.DatabaseService.DataTableToSqlTmpTable(db, conn, dtFindCondition);
            bool isExistsTable = false;
            List<string> IDCollection = new List<string>();

            foreach (DataRow dr in dtFindCondition.Rows)
            {
                string ID = dr["ID"].ToString().ToLower();

                switch (ID)
                {
                    case "rightuserno":
                        condition.AppendFormat(" AND (EXISTS (SELECT * FROM RightCust WHERE Customer_id=a.Customer_ID AND UserNo='{0}') OR EXISTS (SELECT * FROM RightCust WHERE Customer_id='全部' AND UserNo='{0}'))", EscapeSql(dr["DATA"]));
                        break;
                    case "checkid":
                        condition.AppendFormat(" AND a.CheckID LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "manual_id":
                        condition.AppendFormat(" AND a.Manual_ID LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "customer_id":
                        // Always equality here; a % in the value is compared literally, with no
                        // switch to LIKE.
                        condition.AppendFormat(" AND a.Customer_ID = '{0}'", EscapeSql(dr["DATA"]));
                        break;
                    case "abbrev":
                        condition.AppendFormat(" AND ct.Abbrev LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "operator":
                        // Exact match, unlike the substring match in the other overload.
                        condition.AppendFormat(" AND a.Operator = '{0}'", EscapeSql(dr["DATA"]));
                        break;
                    case "operatorname":
                        condition.AppendFormat(" AND r.UserName LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "postuser":
                        condition.AppendFormat(" AND a.PostUser = '{0}'", EscapeSql(dr["DATA"]));
                        break;
                    case "postusername":
                        condition.AppendFormat(" AND pr.UserName LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "posted":
                        condition.AppendFormat(" AND a.Posted='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //消费日期起
                    case "checkdatebegin":
                        condition.AppendFormat(" AND a.CheckDate>='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //消费日期止
                    case "checkdateend":
                        condition.AppendFormat(" AND a.CheckDate<='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //过账日期起
                    case "posteddatebegin":
                        condition.AppendFormat(" AND a.PostedDate>='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //过账日期至
                    case "posteddateend":
                        condition.AppendFormat(" AND a.PostedDate<='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //录入日期起
                    case "inputdatebegin":
                        condition.AppendFormat(" AND a.Input_Date>='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    //录入日期至
                    case "inputdateend":
                        condition.AppendFormat(" AND a.Input_Date<='{0}'", EscapeSql(dr["DATA"]));
                        break;
                    case "goods_no":
                        condition.AppendFormat(" AND b.goods_no LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "isleague":
                        if (ConvertService.ConvertToInt(dr["DATA"]) == 1)
                            condition.Append(" AND ct.Mathod NOT IN ('自营','专柜')");
                        else
                            condition.Append(" AND ct.Mathod  IN ('自营','专柜')");
                        break;

                    case "receivername":
                        // Refers to alias kro2, so the query using this string must define it.
                        condition.AppendFormat(" AND kro2.ReceiverName LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    case "receivermobile":
                        condition.AppendFormat(" AND kro2.ReceiverMobile LIKE '%{0}%'", EscapeSql(dr["DATA"]));
                        break;
                    // 按商品+资料筛选
                    case "m_c_customer_id":
                        if (!IDCollection.Contains(ID)) {
                            isExistsTable = true;
                            condition.AppendLine(" AND EXISTS( SELECT 1 FROM [" + guid + "] WHERE ID = 'M_C_Customer_ID' AND DATA = a.Customer_ID)");
                        }
                        break;
                    case "m_g_goods_no":
                        if (!IDCollection.Contains(ID)) {
                            isExistsTable = true;
                            // The goods list table name is exposed so GetFindSQL can limit the
                            // quantity recompute to these goods.
                            conditionGoodsTable = guid;
                            condition.AppendLine(" AND EXISTS( SELECT 1 FROM [" + guid + "] WHERE ID = 'M_G_Goods_No' AND DATA = b.Goods_No)");
                        }
                        break;
                }

                if (!IDCollection.Contains(ID))
                    IDCollection.Add(ID);
            }
            return condition.ToString();
        }

        /// <summary>
        /// 检索指定ID的核销单
        /// </summary>
        /// <param name="ID">核销单据ID</param>
        /// <returns>核销单数据</returns>
        public static DataSet SelectByID(string id)
        {
            // Loads one bill through pn_Check_SelectByID, which returns seven result sets in a
            // fixed order.
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] saleSelParas = new IDataParameter[1];

            saleSelParas[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
            saleSelParas[0].Value = id;

            DataAccess.CommandStruct csp;
            csp.CommandText = "pn_Check_SelectByID";
            csp.CommandType = CommandType.StoredProcedure;
            csp.Parameters = saleSelParas;

            DataSet dsRslt = dataAccess.ExecuteQueryDataSet(csp);

            // The names are assigned by position, so the procedure must return at least seven
            // tables; fewer makes the indexing throw. Save reads the same seven positions in the
            // same order.
            dsRslt.Tables[0].TableName = "Check";
            dsRslt.Tables[1].TableName = "CheckGoods";
            dsRslt.Tables[2].TableName = "CheckDetail";
            dsRslt.Tables[3].TableName = "CheckScale";
            dsRslt.Tables[4].TableName = "CheckPay";
            dsRslt.Tables[5].TableName = "CheckCounteractIntegral";
            dsRslt.Tables[6].TableName = "TokenCoil";

            return dsRslt;
        }

        /// <summary>
        /// 删除指定ID的核销单
        /// </summary>
        /// <param name="ID">核销单据ID</param>
        /// <returns>处理的记录数</returns>
        public static int DeleteByID(string billId, string user)
        {

            // Deletes the bill and its linked label rows in one transaction and returns the count
            // reported by the delete procedure.
            DataAccess dataAccess = new DataAccess();

            bool errFlag = false;
            IDbTransaction dbTran = null;

            try
            {
                dataAccess.ManualConnection = true;
                dataAccess.Connection = dataAccess.NewConnection();
                dataAccess.Connection.Open();
                dbTran = dataAccess.Connection.BeginTransaction();
                // Marks that a transaction exists, so the catch rolls back only after
                // BeginTransaction has succeeded.
                errFlag = true;

                IDataParameter[] saleDelParas = new IDataParameter[1];

                saleDelParas[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
                saleDelParas[0].Value = billId;

                DataAccess.CommandStruct csp;
                csp.CommandText = "pn_Check_DeleteByID";
                csp.Parameters = saleDelParas;
                csp.CommandType = CommandType.StoredProcedure;

                // The command is bound to the open connection and transaction; its affected-row
                // count becomes the return value.
                int RecordsAffected = dataAccess.NewCommand(csp, dataAccess.Connection, dbTran).ExecuteNonQuery();

                #region 清空相关吊牌
                // Removes the GoodsLabelBill rows tied to this bill, identified by the bill type
                // '核销单' and the bill number, inside the same transaction.
                string cmdText = "DELETE FROM GoodsLabelBill WHERE AccBillType = @AccBillType AND AccBillNo = @AccBillNo";
                IDataParameter[] delParas = new IDataParameter[2];
                delParas[0] = dataAccess.AddParameter("@AccBillType", DataAccess.DataType.String);
                delParas[0].Value = "核销单";
                delParas[1] = dataAccess.AddParameter("@AccBillNo", DataAccess.DataType.String);
                delParas[1].Value = billId;
                DataAccess.CommandStruct cspDel;
                cspDel.CommandText = cmdText;
                cspDel.Parameters = delParas;
                cspDel.CommandType = CommandType.Text;

                dataAccess.NewCommand(cspDel, dataAccess.Connection, dbTran).ExecuteNonQuery();
                #endregion

                // 日志
                GenericBusiness gb = new GenericBusiness();
                gb.WriteLog("服务端", user, "NewPos", "删除", "删除核销单据", "NewPos", billId, "", "", "");

                // Commits only after both deletes and the log call have returned without throwing.
                dbTran.Commit();

                return RecordsAffected;
            }
            catch (Exception ex)
            {
                // Undoes both deletes, then rethrows so the caller sees the failure.
                if (errFlag) dbTran.Rollback();
                throw ex;
            }
            finally
            {
                // Closes the connection on every path and restores the DataAccess default mode.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        /// <summary>
        /// 保存核销单数据
        /// </summary>
        /// <param name="ds">核销单数据</param>
        /// <param name="isModify">true:修改 false:新增</param>
        /// <param name="ID">修改时为核销单ID;新增时为空</param>
        /// <returns>保存的ID</returns>
        public static string Save(DataSet ds, bool isModify, string billId, string user, bool isVipSystem)
        {
            // Expects the seven tables in the order SelectByID produces and renames them by
            // position. Missing tables make the indexing throw before any database work starts.
            DataTable tbCheckInfo = ds.Tables[0]; tbCheckInfo.TableName = "Check";
            DataAccess dataAccess = new DataAccess();
            DataTable tbCheckGoodsInfo = ds.Tables[1]; tbCheckGoodsInfo.TableName = "CheckGoods";
            DataTable tbCheckDetailInfo = ds.Tables[2]; tbCheckDetailInfo.TableName = "CheckDetail";
            DataTable tbCheckScaleInfo = ds.Tables[3]; tbCheckScaleInfo.TableName = "CheckScale";
            DataTable tbCheckPayInfo = ds.Tables[4]; tbCheckPayInfo.TableName = "CheckPay";
            DataTable tbCheckCounteractIntegralInfo = ds.Tables[5]; tbCheckCounteractIntegralInfo.TableName = "CheckCounteractIntegral";
            DataTable tbTokenCoil = ds.Tables[6]; tbTokenCoil.TableName = "TokenCoil";

            bool errFlag = false;
            IDbTransaction dbTran = null;

            try
            {
                dataAccess.ManualConnection = true;

                // Each table is uploaded into its own temp table, whose name is returned. These
                // uploads happen before BeginTransaction, so a rollback does not undo them.
                string TmpTab = dataAccess.DataTableToSqlTmpTable(string.Empty, tbCheckInfo);
                string TmpTab1 = dataAccess.DataTableToSqlTmpTable(string.Empty, tbCheckGoodsInfo);
                string TmpTab2 = dataAccess.DataTableToSqlTmpTable(string.Empty, tbCheckDetailInfo);
                string TmpTab3 = dataAccess.DataTableToSqlTmpTable(string.Empty, tbCheckScaleInfo);
                string TmpTab4 = dataAccess.DataTableToSqlTmpTable(string.Empty, tbCheckPayInfo);
                string TmpTab5 = dataAccess.DataTableToSqlTmpTable(string.Empty, tbCheckCounteractIntegralInfo);
                string TmpTab6 = dataAccess.DataTableToSqlTmpTable(string.Empty, tbTokenCoil);

                dbTran = dataAccess.Connection.BeginTransaction();
                errFlag = true;

                IDataParameter[] saleSaveParas = new IDataParameter[10];
                saleSaveParas[0] = dataAccess.AddParameter("@IsVipSystem", DataAccess.DataType.Boolean);
                // The flags are sent as 1 or 0.
                saleSaveParas[0].Value = isVipSystem ? 1 : 0;
                saleSaveParas[1] = dataAccess.AddParameter("@IsModify", DataAccess.DataType.Boolean);
                saleSaveParas[1].Value = isModify ? 1 : 0;
                // InputOutput with size 50: on a modify it carries the existing id in, and the
                // procedure writes the saved id back out, which can be a new id on an insert.
                saleSaveParas[2] = dataAccess.AddParameter("@BillId", DataAccess.DataType.String, 50);
                saleSaveParas[2].Value = billId;
                saleSaveParas[2].Direction = ParameterDirection.InputOutput;

                saleSaveParas[3] = dataAccess.AddParameter("@Check", DataAccess.DataType.String);
                saleSaveParas[3].Value = TmpTab;

                saleSaveParas[4] = dataAccess.AddParameter("@CheckGoods", DataAccess.DataType.String);
                saleSaveParas[4].Value = TmpTab1;

                saleSaveParas[5] = dataAccess.AddParameter("@CheckDetail", DataAccess.DataType.String);
                saleSaveParas[5].Value = TmpTab2;

                saleSaveParas[6] = dataAccess.AddParameter("@CheckScale", DataAccess.DataType.String);
                saleSaveParas[6].Value = TmpTab3;

                saleSaveParas[7] = dataAccess.AddParameter("@CheckPay", DataAccess.DataType.String);
                saleSaveParas[7].Value = TmpTab4;

                saleSaveParas[8] = dataAccess.AddParameter("@CheckCounteractIntegral", DataAccess.DataType.String);
                saleSaveParas[8].Value = TmpTab5;

                saleSaveParas[9] = dataAccess.AddParameter("@TokenCoil", DataAccess.DataType.String);
                saleSaveParas[9].Value = TmpTab6;

                DataAccess.CommandStruct csp;
                csp.CommandText = "pn_Check_Save";
                csp.Parameters = saleSaveParas;
                csp.CommandType = CommandType.StoredProcedure;

                dataAccess.NewCommand(csp, dataAccess.Connection, dbTran).ExecuteNonQuery();

                // After execution the parameter holds the procedure's output, which all later
                // steps use as the bill id.
                billId = saleSaveParas[2].Value.ToString();


                #region 重置时间
                StringBuilder cmdTmp = new StringBuilder();
                cmdTmp.Length = 0;
                // Rebuilds CheckTime from the date part of CheckDate (style 23) and the server's
                // current time of day (style 8). A CheckDate on any day, saved when the server
                // clock reads 14:05:09, gets that day at 14:05:09. Both Check and CheckL are
                // updated.
                cmdTmp.AppendLine("UPDATE A SET A.CheckTime = CAST(CONVERT(varchar(100), CheckDate, 23) + SPACE(1) + CONVERT(varchar(100), GETDATE(), 8) AS DATETIME) ");
                cmdTmp.AppendLine("FROM [Check] A ");
                cmdTmp.AppendLine("WHERE A.CheckID = @CheckID");
                cmdTmp.AppendLine("");
                cmdTmp.AppendLine("UPDATE A SET A.CheckTime = CAST(CONVERT(varchar(100), CheckDate, 23) + SPACE(1) + CONVERT(varchar(100), GETDATE(), 8) AS DATETIME) ");
                cmdTmp.AppendLine("FROM [CheckL] A ");
                cmdTmp.AppendLine("WHERE A.CheckID = @CheckID");
                string cmdText = cmdTmp.ToString();

                IDataParameter[] timeParas = new IDataParameter[1];
                timeParas[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.String);
                timeParas[0].Value = billId;

                // A fresh struct drops the previous command's values before it is reused for the
                // text command.
                csp = new DataAccess.CommandStruct();

                csp.CommandText = cmdText;
                csp.CommandType = CommandType.Text;
                csp.Parameters = timeParas;

                dataAccess.NewCommand(csp, dataAccess.Connection, dbTran).ExecuteNonQuery();
                #endregion

                GenericBusiness gb = new GenericBusiness();
                // The log text tells a modify apart from an insert, using the final bill id.
                gb.WriteLog("服务端", user, "NewPos", "保存", isModify ? "修改核销单据" : "新增核销单据", "NewPos", billId, "", "", "");

                // Commits the procedure's save and the time reset together; the saved id is
                // returned only after the commit.
                dbTran.Commit();

                return billId;
            }
            catch (Exception ex)
            {
                // Undoes the save once the transaction exists, then rethrows to the caller.
                if (errFlag) dbTran.Rollback();
                throw ex;
            }
            finally
            {
                // Closes the connection whether or not the save succeeded.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }
    }
}
