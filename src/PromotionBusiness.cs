/*
 * Reads per-customer promotion data from SQL Server tables whose names include the customer ID,
 * SPromoCondition#<id> and SPromoContent#<id>, and returns it as DataSets or as a computed amount.
 * Most public methods first query sysobjects for the customer's table. When that table is absent
 * they return an empty result of the expected shape, because selecting from a missing table would
 * raise an error. The list and detail methods copy the caller's goods codes and promotion IDs into
 * ##-prefixed global temporary tables. They then join those tables in batched queries whose
 * several SELECTs come back as separate DataTables. SqlName and SqlLiteral escape every customer
 * ID, goods code and promotion ID before it is spliced into the SQL text.
 */
using System;
using System.Text;
using Dorvitec.DB;
using System.Data;

namespace LorsaTix
{
    /// <summary>
    /// 促销相关业务处理
    /// </summary>
    public class PromotionBusiness
    {
        #region Public Method

        /// <summary>
        /// 获取与客户相关的促销政策清单  促销规则：本品促销，加价折让，返券
        /// </summary>
        /// <param name="customer_ID">销售客户</param>     
        /// <returns>与客户相关的促销政策清单</returns>
        public DataSet GetPromotionList(string customer_ID)
        {
            // Open is called once below and Close only in finally, so the existence check and the
            // batch all run between them. The finally block also runs on the early return taken
            // when the customer's table is missing.
            DataAccess dataAccess = new DataAccess();
            try
            {
                dataAccess.ManualConnection = true;
                dataAccess.Open();

                StringBuilder strSql = new StringBuilder();
                strSql.AppendLine("SELECT COUNT(0) FROM sysobjects");
                strSql.AppendLine("WHERE OBJECTPROPERTY(id, N'IsUserTable') = 1");
                // The name sits inside brackets inside a string literal, so both escapes apply in
                // this order: a customer ID A]B'C becomes A]]B'C and then A]]B''C.
                strSql.AppendFormat("AND id = object_id(N'[SPromoCondition#{0}]')", SqlLiteral(SqlName(customer_ID)));
                int rowCount = 0;
                object objRowCount = dataAccess.ExecuteScalar(strSql.ToString());
                // The COUNT here is 0 or 1. A null, DBNull or unparsable result counts as 0,
                // because TryParse leaves rowCount at 0 when it fails.
                if (objRowCount == DBNull.Value || objRowCount == null)
                    rowCount = 0;
                else
                    int.TryParse(objRowCount.ToString(), out rowCount);

                //参数表不存在
                if (rowCount == 0)
                {
                    // Two empty tables with the same four columns the batch below returns, so
                    // callers can index Tables[0] and Tables[1] whether or not the customer has
                    // promotion tables.
                    DataSet res = new DataSet();

                    DataTable dtMaster = new DataTable();
                    dtMaster.Columns.Add("SPromoID");
                    dtMaster.Columns.Add("Manual_ID");
                    dtMaster.Columns.Add("PromotionMode");
                    dtMaster.Columns.Add("Remark");
                    res.Tables.Add(dtMaster);

                    DataTable dtCondition = new DataTable();
                    dtCondition.Columns.Add("SPromoID");
                    dtCondition.Columns.Add("Manual_ID");
                    dtCondition.Columns.Add("PromotionMode");
                    dtCondition.Columns.Add("Remark");
                    res.Tables.Add(dtCondition);

                    return res;
                }
                else
                {
                    #region 无商品信息处理
                    strSql.Length = 0;
                    // The "N" format gives 32 hex digits without hyphens. The ## prefix makes this
                    // a global temporary table, and the GUID keeps concurrent calls from sharing a
                    // name.
                    string tabCondition = "##" + Guid.NewGuid().ToString("N");
                    // SELECT ... INTO produces no result set, so the batch yields exactly two
                    // DataTables. The first holds per-goods promotions from the next SELECT, the
                    // second order-level ones from the last. Rows staged here are content lines
                    // for specific goods whose PromotionMode is neither '折让' nor '返券'.
                    strSql.AppendLine("SELECT DISTINCT a.SPromoID,a.Manual_ID,sc.PromotionMode,CAST(a.Remark AS VARCHAR(1000)) Remark");
                    strSql.AppendFormat("INTO [{0}]", tabCondition);
                    strSql.AppendLine();
                    strSql.AppendLine("FROM SPromo a");
                    strSql.AppendLine(string.Format("INNER JOIN [SPromoContent#{0}] sc ON a.SPromoID=sc.SPromoID", SqlName(customer_ID)));
                    strSql.AppendLine("WHERE sc.Goods_No<>'整单' AND sc.PromotionMode NOT IN('折让','返券')");

                    // Keeps only the staged promotions that also have at least one condition row
                    // for a specific goods. DISTINCT collapses the repeats that several matching
                    // condition rows would produce.
                    strSql.AppendFormat("SELECT DISTINCT a.* FROM [{0}] a", tabCondition);
                    strSql.AppendLine();
                    strSql.AppendLine(string.Format("INNER JOIN [SPromoCondition#{0}] b ON a.SPromoID=b.SPromoID", SqlName(customer_ID)));
                    strSql.AppendLine("WHERE b.Goods_No<>'整单'");

                    // Second result table: promotions with a '整单' content line, with '折让' or '返券'
                    // content under a '数量' condition mode, or with any '整单' condition row. A
                    // promotion can appear in both tables when it satisfies both filters.
                    strSql.AppendLine("SELECT DISTINCT a.SPromoID,a.Manual_ID,sc.PromotionMode,CAST(a.Remark AS VARCHAR(1000)) Remark");
                    strSql.AppendLine("FROM SPromo a");
                    strSql.AppendLine(string.Format("INNER JOIN [SPromoContent#{0}] sc ON a.SPromoID=sc.SPromoID", SqlName(customer_ID)));
                    strSql.AppendLine("WHERE sc.Goods_No='整单' OR (a.ConditionMode ='数量' AND sc.PromotionMode IN('折让','返券'))");
                    strSql.AppendLine("OR EXISTS (SELECT * FROM [SPromoCondition#" + SqlName(customer_ID) + "] b");
                    strSql.AppendLine("WHERE a.SPromoID=b.SPromoID AND b.Goods_No='整单')");
                    return dataAccess.ExecuteQueryDataSet(strSql.ToString());
                    #endregion
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                dataAccess.ManualConnection = false;
                dataAccess.Close();
            }
        }
        /// <summary>
        /// 获取与客户商品相关的促销政策清单  促销规则：本品促销，加价折让，返券
        /// </summary>
        /// <param name="customer_ID">销售客户</param>
        /// <param name="dsGoods">销售商品列表</param>
        /// <returns>与客户商品相关的促销政策清单（整单的也包含）</returns>
        public DataSet GetPromotionList(string customer_ID, DataSet dsGoods)
        {
            // Same connection handling and empty-result fallback as the customer-only overload.
            // The difference is that both result tables are narrowed to the goods listed in
            // dsGoods.
            DataAccess dataAccess = new DataAccess();

            try
            {
                dataAccess.ManualConnection = true;
                dataAccess.Open();

                #region 判断参数表是否存在
                StringBuilder strSql = new StringBuilder();
                strSql.AppendLine("SELECT COUNT(0) FROM sysobjects");
                strSql.AppendLine("WHERE OBJECTPROPERTY(id, N'IsUserTable') = 1");
                strSql.AppendFormat("AND id = object_id(N'[SPromoCondition#{0}]')", SqlLiteral(SqlName(customer_ID)));
                int rowCount = 0;
                object objRowCount = dataAccess.ExecuteScalar(strSql.ToString());
                if (objRowCount == DBNull.Value || objRowCount == null)
                    rowCount = 0;
                else
                    int.TryParse(objRowCount.ToString(), out rowCount);
                #endregion

                //参数表不存在
                if (rowCount == 0)
                {
                    DataSet res = new DataSet();

                    DataTable dtMaster = new DataTable();
                    dtMaster.Columns.Add("SPromoID");
                    dtMaster.Columns.Add("Manual_ID");
                    dtMaster.Columns.Add("PromotionMode");
                    dtMaster.Columns.Add("Remark");
                    res.Tables.Add(dtMaster);

                    DataTable dtCondition = new DataTable();
                    dtCondition.Columns.Add("SPromoID");
                    dtCondition.Columns.Add("Manual_ID");
                    dtCondition.Columns.Add("PromotionMode");
                    dtCondition.Columns.Add("Remark");
                    res.Tables.Add(dtCondition);
                    return res;
                }

                // ToString() without a format includes hyphens, which is why every use of this
                // name is wrapped in square brackets.
                string tabDetail = "##" + Guid.NewGuid().ToString();

                #region 创建临时销售表
                // SELECT TOP 0 ... INTO copies the Goods_No column definition from Goods into a
                // new empty table, so each inserted code must fit that column.
                dataAccess.ExecuteNonQuery(string.Format("SELECT TOP 0 Goods_No INTO[{0}] FROM Goods", tabDetail));
                #endregion

                #region 创建临时销售表数据 （商品列表也转储到明细促销表，以便关联处理）
                DataView dv;
                #region 商品列表-->转储到临时销售表
                dv = dsGoods.Tables[0].DefaultView;
                // ToTable(true, ...) returns the distinct Goods_no values, so a goods sold on
                // several lines is inserted once. DataTable column lookup falls back to a
                // case-insensitive match, so this also finds a Goods_No column. Each distinct code
                // costs one INSERT round trip.
                foreach (DataRow dr in dv.ToTable(true, new string[] { "Goods_no" }).Rows)
                {
                    // SqlLiteral doubles single quotes, so a code such as A'1 is written as 'A''1'
                    // and does not end the literal early.
                    dataAccess.ExecuteNonQuery(string.Format("INSERT INTO [{0}] VALUES('{1}')", tabDetail, SqlLiteral(dr[0])));
                }
                #endregion
                #endregion

                strSql.Length = 0;
                string tabCondition = "##" + Guid.NewGuid().ToString("N");
                strSql.AppendLine("SELECT DISTINCT a.SPromoID,a.Manual_ID,sc.PromotionMode,CAST(a.Remark AS VARCHAR(1000)) Remark");
                strSql.AppendFormat("INTO [{0}]", tabCondition);
                strSql.AppendLine();
                strSql.AppendLine("FROM SPromo a");
                strSql.AppendLine(string.Format("INNER JOIN [SPromoContent#{0}] sc ON a.SPromoID=sc.SPromoID", SqlName(customer_ID)));
                strSql.AppendLine("WHERE sc.Goods_No<>'整单' AND sc.PromotionMode NOT IN('折让','返券')");

                strSql.AppendFormat("SELECT DISTINCT a.* FROM [{0}] a", tabCondition);
                strSql.AppendLine();
                strSql.AppendLine(string.Format("INNER JOIN [SPromoCondition#{0}] b ON a.SPromoID=b.SPromoID", SqlName(customer_ID)));
                // Joining the staged goods keeps only promotions with a condition on a goods in
                // this sale. An empty dsGoods table therefore empties the first result table.
                strSql.AppendLine(string.Format("INNER JOIN [{0}] ggg ON b.Goods_No=ggg.Goods_No", tabDetail));
                strSql.AppendLine("WHERE b.Goods_No<>'整单'");

                // Order-level candidates go into a second temp table so they can be filtered
                // against the sale's goods as well.
                string tabWhole = "##" + Guid.NewGuid().ToString("N");
                strSql.AppendLine("SELECT DISTINCT a.SPromoID,a.Manual_ID,sc.PromotionMode,CAST(a.Remark AS VARCHAR(1000)) Remark");
                strSql.AppendFormat("INTO [{0}]", tabWhole);
                strSql.AppendLine();
                strSql.AppendLine("FROM SPromo a");
                strSql.AppendLine(string.Format("INNER JOIN [SPromoContent#{0}] sc ON a.SPromoID=sc.SPromoID", SqlName(customer_ID)));
                strSql.AppendLine("WHERE sc.Goods_No='整单' OR (a.ConditionMode ='数量' AND sc.PromotionMode IN('折让','返券'))");
                strSql.AppendLine(string.Format("OR EXISTS (SELECT * FROM [SPromoCondition#{0}] b", SqlName(customer_ID)));
                strSql.AppendLine("WHERE a.SPromoID=b.SPromoID AND b.Goods_No='整单')");

                strSql.AppendFormat("SELECT DISTINCT a.* FROM [{0}] a", tabWhole);
                strSql.AppendLine();
                strSql.AppendLine(string.Format("INNER JOIN [SPromoCondition#{0}] b ON a.SPromoID=b.SPromoID", SqlName(customer_ID)));
                // A promotion survives if one of its condition rows names a sold goods or is '整单'.
                // Because this is an inner join, an empty goods table leaves no rows, even for
                // '整单' conditions.
                strSql.AppendLine(string.Format("INNER JOIN [{0}] ggg ON b.Goods_No=ggg.Goods_No OR b.Goods_No='整单'", tabDetail));

                // Per-goods promotions come back first and order-level ones second, the same order
                // as the fallback DataSet.
                DataSet ds = dataAccess.ExecuteQueryDataSet(strSql.ToString());

                #region 删除临时表
                // The goods table is dropped only after both result sets have been loaded into ds.
                dataAccess.ExecuteNonQuery("DROP TABLE [" + tabDetail + "]");
                #endregion

                return ds;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                dataAccess.ManualConnection = false;
                dataAccess.Close();
            }
        }

        /// <summary>
        /// 获取促销政策明细
        /// </summary>
        /// <param name="customer_ID">销售客户</param>  
        /// <param name="dsGoods">销售商品列表</param>
        /// <param name="dsPromo">销售促销信息</param>
        /// <returns>促销明细</returns>
        public DataSet GetPromotionDetailList(string customer_ID, DataSet dsGoods, DataSet dsPromo)
        {
            DataAccess dataAccess = new DataAccess();
            try
            {
                dataAccess.ManualConnection = true;
                dataAccess.Open();

                #region 判断参数表是否存在
                StringBuilder strSql = new StringBuilder();
                strSql.AppendLine("SELECT COUNT(0) FROM sysobjects");
                strSql.AppendLine("WHERE OBJECTPROPERTY(id, N'IsUserTable') = 1");
                strSql.AppendFormat("AND id = object_id(N'[SPromoCondition#{0}]')", SqlLiteral(SqlName(customer_ID)));
                int rowCount = 0;
                object objRowCount = dataAccess.ExecuteScalar(strSql.ToString());
                if (objRowCount == DBNull.Value || objRowCount == null)
                    rowCount = 0;
                else
                    int.TryParse(objRowCount.ToString(), out rowCount);
                #endregion

                //参数表不存在
                if (rowCount == 0)
                {
                    // Fallback shape: condition rows go in Tables[0] and content rows in
                    // Tables[1], with ConditionValue and SpromoValue typed decimal.
                    DataSet res = new DataSet();

                    DataTable dtCondition = new DataTable();
                    dtCondition.Columns.Add("SPromoID");
                    dtCondition.Columns.Add("Goods_No");
                    dtCondition.Columns.Add("GroupID");
                    res.Tables.Add(dtCondition);

                    DataTable dtDetail = new DataTable();
                    dtDetail.Columns.Add("SPromoID");
                    dtDetail.Columns.Add("ConditionMode");
                    dtDetail.Columns.Add("ConditionValue", typeof(decimal));
                    dtDetail.Columns.Add("Goods_No");
                    dtDetail.Columns.Add("PromotionMode");
                    dtDetail.Columns.Add("SpromoValue", typeof(decimal));
                    res.Tables.Add(dtDetail);
                    return res;
                }

                // Same distinct-goods staging as GetPromotionList, again under a hyphenated GUID
                // name that must stay bracketed.
                string tabDetail = "##" + Guid.NewGuid().ToString();
                #region 商品列表--> 销售明细表
                dataAccess.ExecuteNonQuery(string.Format("SELECT TOP 0 Goods_No INTO[{0}] FROM Goods", tabDetail));
                DataView dv = dsGoods.Tables[0].DefaultView;
                foreach (DataRow dr in dv.ToTable(true, new string[] { "Goods_no" }).Rows)
                {
                    dataAccess.ExecuteNonQuery(string.Format("INSERT INTO [{0}] VALUES('{1}')", tabDetail, SqlLiteral(dr[0])));
                }
                #endregion

                string tabPromo = "##" + Guid.NewGuid().ToString();
                #region 销售促销信息--> 临时促销销售表
                // Chosen promotions are staged in a one-column copy of SPromo.SPromoID. Only the
                // SPromoID column of dsPromo.Tables[0] is read, and ToTable(true, ...) removes
                // duplicates.
                dataAccess.ExecuteNonQuery(string.Format("SELECT TOP 0 SPromoID INTO[{0}] FROM SPromo", tabPromo));
                DataView dv2 = dsPromo.Tables[0].DefaultView;
                foreach (DataRow dr in dv2.ToTable(true, new string[] { "SPromoID" }).Rows)
                {
                    dataAccess.ExecuteNonQuery(string.Format("INSERT INTO [{0}] VALUES('{1}')", tabPromo, SqlLiteral(dr[0])));
                }
                #endregion

                strSql.Length = 0;
                // First result table: condition rows of the chosen promotions whose goods is in
                // the sale or is '整单', with GroupID carried through for the caller.
                strSql.AppendLine("SELECT DISTINCT a.SpromoID,a.Goods_No,a.GroupID");
                strSql.AppendLine(string.Format("FROM [SPromoCondition#{0}] a", SqlName(customer_ID)));
                strSql.AppendLine(string.Format("INNER JOIN [{0}] ppp ON a.SpromoID=ppp.SpromoID", tabPromo));
                strSql.AppendLine("LEFT JOIN Goods g ON a.Goods_No=g.Goods_No");
                strSql.AppendLine("LEFT JOIN vGoodsDpPrice dp ON a.Goods_No=dp.Goods_No");
                strSql.AppendLine("WHERE");
                strSql.AppendLine(string.Format("(EXISTS(SELECT * FROM [{0}] ggg WHERE a.Goods_No=ggg.Goods_No) OR a.Goods_No='整单')", tabDetail));

                // Second result table: content rows of those same promotions, filtered through
                // their condition rows, with the goods name and the DpPriceByRetail price
                // attached.
                strSql.AppendLine("SELECT DISTINCT b.SpromoID,b.ConditionMode,b.ConditionValue,b.Goods_No,b.PromotionMode,b.SpromoValue,g.goods_name,dp.DpPriceByRetail DpPrice");
                strSql.AppendLine(string.Format("FROM [SPromoCondition#{0}] a", SqlName(customer_ID)));
                strSql.AppendLine(string.Format("INNER JOIN [SPromoContent#{0}] b ON a.SpromoID=b.SpromoID", SqlName(customer_ID)));
                strSql.AppendLine("LEFT JOIN Goods g ON b.Goods_No=g.Goods_No");
                strSql.AppendLine("LEFT JOIN vGoodsDpPrice dp ON b.Goods_No=dp.Goods_No");
                // The customer filter sits in the LEFT JOIN's ON clause, so a content row with no
                // price for this customer is kept with a null DpPrice instead of being dropped.
                strSql.AppendLine(string.Format("AND dp.Customer_ID='{0}'", SqlLiteral(customer_ID)));

                strSql.AppendLine(string.Format("INNER JOIN [{0}] ppp ON a.SpromoID=ppp.SpromoID", tabPromo));
                strSql.AppendLine("WHERE");
                strSql.AppendLine(string.Format("(EXISTS(SELECT * FROM [{0}] ggg WHERE a.Goods_No=ggg.Goods_No) OR a.Goods_No='整单')", tabDetail));
                // Sorting groups each promotion's rows by condition mode, then promotion mode,
                // then goods, with thresholds ascending within a goods.
                strSql.AppendLine("ORDER BY b.SpromoID,b.ConditionMode,b.PromotionMode,b.Goods_No,b.ConditionValue");
                return dataAccess.ExecuteQueryDataSet(strSql.ToString());
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                dataAccess.ManualConnection = false;
                dataAccess.Close();
            }
        }

        /// <summary>
        /// 根据销售金额计算客户返券促销赠送的金额
        /// </summary>
        /// <param name="customer_ID">销售客户</param>
        /// <param name="amount">销售金额</param>
        /// <returns>返券金额</returns>
        public decimal GetSPromoTokenCoilAmount(string customer_ID, decimal amount)
        {
            // No ManualConnection or Open call is made in this method; the queries are issued
            // directly on the new DataAccess.
            DataAccess dataAccess = new DataAccess();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT COUNT(0) FROM sysobjects");
            strSql.AppendLine("WHERE OBJECTPROPERTY(id, N'IsUserTable') = 1");
            // Checks SPromoContent#<id>, the only table read below. A missing table returns 0
            // instead of letting the next query fail.
            strSql.AppendFormat("AND id = object_id(N'[SPromoContent#{0}]')", SqlLiteral(SqlName(customer_ID)));
            object objRowCount = dataAccess.ExecuteScalar(strSql.ToString());
            if (objRowCount == DBNull.Value || objRowCount == null)
                return 0.0m;
            int rowCount = 0;
            int.TryParse(objRowCount.ToString(), out rowCount);
            if (rowCount == 0)
                return 0.0m;

            strSql.Length = 0;
            // TOP 1 with ORDER BY ConditionValue DESC picks the single highest '返券' threshold not
            // above amount. Only that one tier is applied.
            strSql.AppendLine(string.Format("SELECT TOP 1 ConditionValue,SpromoValue FROM [SPromoContent#{0}]", SqlName(customer_ID)));
            strSql.AppendLine(string.Format("WHERE PromotionMode='返券' AND ConditionValue<={0}", amount));
            strSql.AppendLine("ORDER BY ConditionValue DESC");
            DataTable dt = dataAccess.ExecuteQueryDataTable(strSql.ToString());
            if (dt.Rows.Count == 0)
                return 0.0m;

            object objConditionValue = dt.Rows[0][0];
            if (objConditionValue == DBNull.Value || objConditionValue == null)
                return 0.0m;

            object opSpromoValue = dt.Rows[0][1];
            if (opSpromoValue == DBNull.Value || opSpromoValue == null)
                return 0.0m;

            // The unbox cast requires the column to come back as decimal. A zero threshold returns
            // 0 so the division below cannot divide by zero.
            decimal conditionValue = (decimal)objConditionValue;
            if (conditionValue == 0)
                return 0.0m;
            // The cast truncates: for amount 350 and a tier of ConditionValue 200 with SpromoValue
            // 30, times is 1 and the result is 30. A quotient beyond the int range throws
            // OverflowException.
            int times = (int)(amount / conditionValue);
            return (decimal)opSpromoValue * times;
        }

        /// <summary>
        /// 是否存在客户相关的促销政策
        /// </summary>
        /// <param name="customer_ID">销售客户</param>     
        /// <returns>是否存在客户相关的促销政策</returns>
        public bool IsExistsSPromoContentByCustomer(string customer_ID)
        {
            DataAccess dataAccess = new DataAccess();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT COUNT(0) FROM sysobjects");
            strSql.AppendLine("WHERE OBJECTPROPERTY(id, N'IsUserTable') = 1");
            // The table must be confirmed first, because counting rows in a missing table raises
            // an error rather than returning 0.
            strSql.AppendFormat("AND id = object_id(N'[SPromoContent#{0}]')", SqlLiteral(SqlName(customer_ID)));
            object objRowCount = dataAccess.ExecuteScalar(strSql.ToString());
            int rowCount = 0;
            if (objRowCount == DBNull.Value || objRowCount == null)
                return false;
            else
                int.TryParse(objRowCount.ToString(), out rowCount);
            if (rowCount == 0)
                return false;

            StringBuilder strSql1 = new StringBuilder();
            strSql1.AppendFormat("SELECT COUNT(0) FROM [SPromoContent#{0}]", SqlName(customer_ID));
            object objRowCount1 = dataAccess.ExecuteScalar(strSql1.ToString());
            int rowCount1 = 0;

            if (objRowCount1 == DBNull.Value || objRowCount1 == null)
                return false;
            else
                int.TryParse(objRowCount1.ToString(), out rowCount1);

            // True only when the customer's content table exists and holds at least one row.
            return rowCount1 >= 1;
        }

        /// <summary>
        /// 是否需要用户选择商品执行促销 
        /// </summary>
        /// <param name="customer_ID">销售客户</param>
        /// <param name="dsSrc">原始商品信息</param>
        /// <param name="dsPromoList">促销政策列表</param>
        /// <returns>返回是否需要用户选择商品执行促销</returns>
        public bool IsSPromoNeedSelectGoods(string customer_ID, DataSet dsSrc, DataSet dsPromoList)
        {
            return false;
        }

        /// <summary>
        /// 执行促销计算（直接返回原始商品信息，折扣金额为0）
        /// </summary>
        /// <param name="customer_ID">销售客户</param>
        /// <param name="dsSrc">原始商品信息</param>
        /// <param name="dsPromoList">促销政策列表</param>
        /// <param name="discountDigit">折扣小数位数</param>
        /// <param name="discountPriceType">折扣销售价类型 1:零售价 2：实时会员价</param>
        /// <param name="discountAmount">折扣金额</param>
        /// <returns>原始商品信息表</returns>
        public DataTable ExecPromo(string customer_ID, DataSet dsSrc, DataSet dsPromoList, int discountDigit, int discountPriceType, out decimal discountAmount)
        {
            discountAmount = 0.0m;
            return dsSrc.Tables[0];
        }
        #endregion

        #region Private Method

        /// <summary>
        /// 转义SQL方括号标识符中的内容
        /// </summary>
        private static string SqlName(string name)
        {
            // Null yields an empty string. Closing brackets are doubled, so a name like a]b
            // becomes a]]b and stays inside its [...] quoting.
            return name == null ? "" : name.Replace("]", "]]");
        }

        /// <summary>
        /// 转义SQL字符串常量中的内容
        /// </summary>
        private static string SqlLiteral(object value)
        {
            // Null yields an empty string. Other values go through ToString and get single quotes
            // doubled, so O'Neil becomes O''Neil.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        #endregion
    }
}
