/*
 * Reads, lists, saves and posts delivery bills, copying stored-procedure result sets field by
 * field into Delivery, BillDetail2 and BillDetail3 objects. Each public method creates its own
 * DataAccess. The read methods run one command each. SaveDelivery and PostedDelivery keep one
 * connection across several commands and wrap their writes in a transaction. SaveDelivery stages
 * the header, goods lines and size lines in GUID-named ## temporary tables, then lets
 * pn_SaveDelivery move them and report the bill number. PostedDelivery posts a bill and, depending
 * on options, copies it into a shop receipt or a warehouse receipt that is posted in the same
 * transaction. The size-horizontal report methods return a related DataSet that includes a
 * customer-account table built by the private helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.BusinessInterface;
using LorsaTix.Base;
using LorsaTix.Filter;
using Dorvitec.DB;
using Dorvitec.Io;
using Torvoza.Common.Dal;
using Torvoza.Common.Bll;

namespace LorsaTix
{
    /// <summary>
    /// Holds no fields, so every call builds its own DataAccess and any method can run on a fresh
    /// instance. Methods share only the database, the private ParseFilter and SqlText helpers, and
    /// the customer-account helpers used by the report methods.
    /// </summary>
    public class DeliveryBusiness
    {
        #region 获得单据表头内容

        /// <summary>
        /// 获得单据表头内容, 只是表头内容
        /// 没有获得单据详细内容：即单据中的商品内容
        /// </summary>
        /// <param name="deliveryId"></param>
        /// <returns></returns>
        public LorsaTix.Base.Delivery GetDelivery(string deliveryId)
        {
            // Stays null when pn_GetDelivery returns no row, so callers must check for null. Only
            // the first row is read. Goods lines are not loaded here; GetDeliveryContainsDetail
            // returns the header and its lines together.
            LorsaTix.Base.Delivery delivery = null;

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            // A single Char parameter whose name must match the one declared by pn_GetDelivery;
            // DataAccess binds it by name.
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[1];
            pas[0] = da.AddParameter("@deliveryId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = deliveryId;

            Dorvitec.DB.DataAccess.CommandStruct pro =
               new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDelivery";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            // Logging is controlled by two global flags. IoLogDB records the call before the
            // procedure runs, and IoLogBusinessMethod records success afterwards, so a query that
            // throws leaves at most the first entry.
            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "执行存储过程pn_GetDelivery(@deliveryId:" +
                     deliveryId + ")。");

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                delivery = new Delivery();
                delivery.DeliveryId = dt.Rows[0]["deliveryId"].ToString();

                // A DBNull date leaves DeliveryDate untouched. For a non-null value TryParse
                // always overwrites p, and if the text does not parse, p becomes
                // DateTime.MinValue, so the property ends up MinValue rather than its previous
                // value. The same pattern is used for PostedDate and InputDate here and in the
                // list methods.
                if (dt.Rows[0]["deliveryDate"] != System.DBNull.Value)
                {
                    DateTime p = delivery.DeliveryDate;
                    DateTime.TryParse(dt.Rows[0]["DeliveryDate"].ToString(), out p);
                    delivery.DeliveryDate = p;
                }

                delivery.CustomerId = dt.Rows[0]["customerId"].ToString();
                delivery.CustomerAbbrev = dt.Rows[0]["customerAbbrev"].ToString();
                delivery.WarehouseId2 = dt.Rows[0]["warehouseId2"].ToString();
                delivery.WarehouseName2 = dt.Rows[0]["warehouseName2"].ToString();
                delivery.WarehouseId = dt.Rows[0]["warehouseId"].ToString();
                delivery.WarehouseName = dt.Rows[0]["warehouseName"].ToString();
                delivery.SortingId = dt.Rows[0]["sortingId"].ToString();
                delivery.OrderId = dt.Rows[0]["orderId"].ToString();
                delivery.CartonId = dt.Rows[0]["cartonId"].ToString();
                delivery.UserId = dt.Rows[0]["userId"].ToString();
                delivery.Remark = dt.Rows[0]["remark"].ToString();
                // A NULL posted column counts as not posted. Otherwise the value is turned into
                // text and parsed with bool.Parse, which accepts only True or False in any letter
                // case; a column that renders as 1 or 0 makes this line throw FormatException.
                delivery.Posted = (dt.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(dt.Rows[0]["posted"].ToString()));

                if (dt.Rows[0]["postedDate"] != System.DBNull.Value)
                {
                    DateTime p = delivery.PostedDate;
                    DateTime.TryParse(dt.Rows[0]["PostedDate"].ToString(), out p);
                    delivery.PostedDate = p;
                }

                delivery.PostedUser = dt.Rows[0]["postedUser"].ToString();

                if (dt.Rows[0]["inputDate"] != System.DBNull.Value)
                {
                    DateTime p = delivery.InputDate;
                    DateTime.TryParse(dt.Rows[0]["InputDate"].ToString(), out p);
                    delivery.InputDate = p;
                }

                delivery.ManualId = dt.Rows[0]["manualId"].ToString();
                delivery.UserName = dt.Rows[0]["userName"].ToString();
                delivery.PostedUserName = dt.Rows[0]["postedUserName"].ToString();
            }

            if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "成功执行GetDelivery(deliveryId:" +
                     deliveryId + ")。");

            return delivery;
        }

        #endregion

        #region GetDeliveryDetail2All

        /// <summary>
        /// 获得详细内容
        /// </summary>
        /// <param name="deliveryId">单据号码</param>
        /// <returns></returns>
        public BillDetail2[] GetDeliveryDetail2All(string deliveryId)
        {
            // Size quantities are read from the columns S1 to Sn, where n comes from
            // GetMaxSizeCount. The procedure's result must contain every one of those columns,
            // because indexing a DataRow by a column name it lacks throws.
            int sizeCount = new LorsaTix.GenericBusiness().GetMaxSizeCount();

            // An empty array, not null, is returned when the bill has no lines, so callers can
            // iterate over the result without a null check.
            LorsaTix.Base.BillDetail2[] billDetail2 = new LorsaTix.Base.BillDetail2[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[1];
            pas[0] = da.AddParameter("@deliveryId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = deliveryId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryDetail2All";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "执行存储过程pn_GetDeliveryDetail2All(@deliveryId:" +
                     deliveryId + ")。");

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                billDetail2 = new LorsaTix.Base.BillDetail2[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    billDetail2[i] = new BillDetail2();
                    // BillId is copied from the argument rather than read from the row, so it
                    // always matches the requested bill.
                    billDetail2[i].BillId = deliveryId;
                    billDetail2[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    billDetail2[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    billDetail2[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    billDetail2[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    billDetail2[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();

                    // SizeNumber always has sizeCount slots, and a DBNull size column leaves its
                    // slot at 0. For example, with sizeCount 3 and a row holding S1=2, S2=NULL and
                    // S3=5, the loop visits j=1..3 and stores each value at j-1, giving [2, 0, 5].
                    billDetail2[i].SizeNumber = new int[sizeCount];
                    for (int j = 1; j <= sizeCount; j++)
                    {
                        if (dt.Rows[i]["S" + j.ToString()] != System.DBNull.Value)
                            billDetail2[i].SizeNumber[j - 1] = int.Parse(dt.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }

            if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "成功执行GetDeliveryDetail2All(deliveryId:" +
                     deliveryId + ")。");

            return billDetail2;
        }

        #endregion

        #region GetDeliveryDetail2

        /// <summary>
        /// 获得详细明细内容
        /// </summary>
        /// <param name="detailId"></param>
        /// <returns></returns>
        public BillDetail2[] GetDeliveryDetail2(string detailId)
        {
            // Uses the same mapping and size rules as GetDeliveryDetail2All, but the procedure is
            // keyed by a detail identifier instead of a bill number.
            int sizeCount = new LorsaTix.GenericBusiness().GetMaxSizeCount();

            LorsaTix.Base.BillDetail2[] billDetail2 = new LorsaTix.Base.BillDetail2[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[1];
            pas[0] = da.AddParameter("@detailId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = detailId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryDetail2";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "执行存储过程pn_GetDeliveryDetail2(@detailId:" +
                     detailId + ")。");

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                billDetail2 = new LorsaTix.Base.BillDetail2[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    billDetail2[i] = new BillDetail2();
                    // BillId receives the detailId argument here, so for these rows it carries the
                    // detail key rather than a bill number.
                    billDetail2[i].BillId = detailId;
                    billDetail2[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    billDetail2[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    billDetail2[i].ColorId = dt.Rows[i]["colorId"].ToString();
                    billDetail2[i].ColorName = dt.Rows[i]["colorName"].ToString();
                    billDetail2[i].GoodsLong = dt.Rows[i]["goodsLong"].ToString();


                    billDetail2[i].SizeNumber = new int[sizeCount];
                    for (int j = 1; j <= sizeCount; j++)
                    {
                        if (dt.Rows[i]["S" + j.ToString()] != System.DBNull.Value)
                            billDetail2[i].SizeNumber[j - 1] = int.Parse(dt.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }

            if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "成功执行GetDeliveryDetail2(detailId:" +
                     detailId + ")。");

            return billDetail2;
        }

        #endregion

        #region 获得简单的单据明细内容

        /// <summary>
        /// 获得简单的单据明细内容
        /// </summary>
        /// <param name="deliveryId">单据号码</param>
        /// <returns></returns>
        public BillDetail3[] GetDeliveryDetail3(string deliveryId)
        {
            // Flat per-goods lines without a size breakdown. The method returns an empty array
            // when the bill has none.
            LorsaTix.Base.BillDetail3[] billDetail3 = new LorsaTix.Base.BillDetail3[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[1];
            pas[0] = da.AddParameter("@deliveryId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = deliveryId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryDetail3";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "执行存储过程pn_GetDeliveryDetail3(@accept:" +
                     deliveryId + ")。");

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                billDetail3 = new LorsaTix.Base.BillDetail3[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    billDetail3[i] = new BillDetail3();
                    // BillId comes from the argument and DetailId from the row; DetailId is the
                    // key that SaveDelivery later sends back as @detailId.
                    billDetail3[i].BillId = deliveryId;
                    billDetail3[i].DetailId = dt.Rows[i]["detailId"].ToString();
                    billDetail3[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    billDetail3[i].GoodsName = dt.Rows[i]["goodsName"].ToString();


                    // Each numeric column is parsed only when it is non-null, so a missing price
                    // or quantity keeps the BillDetail3 default. ToString and Parse both use the
                    // current culture, so converting the value through text preserves it.
                    if (dt.Rows[i]["unitPrice"] != System.DBNull.Value)
                        billDetail3[i].UnitPrice = decimal.Parse(dt.Rows[i]["unitPrice"].ToString());
                    if (dt.Rows[i]["retailPrice"] != System.DBNull.Value)
                        billDetail3[i].RetailPrice = decimal.Parse(dt.Rows[i]["retailPrice"].ToString());
                    if (dt.Rows[i]["balancePrice"] != System.DBNull.Value)
                        billDetail3[i].BalancePrice = decimal.Parse(dt.Rows[i]["balancePrice"].ToString());
                    if (dt.Rows[i]["number"] != System.DBNull.Value)
                        billDetail3[i].Number = int.Parse(dt.Rows[i]["number"].ToString());
                }
            }

            if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "成功执行GetDeliveryDetail3(deliveryId:" +
                     deliveryId + ")。");

            return billDetail3;
        }

        #endregion

        #region ParseFilter

        /// <summary>
        /// 转义 SQL 字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example, it's becomes it''s. A null input returns null, which concatenates as an
            // empty string. The LIKE wildcards % and _ are not escaped, so a filter value
            // containing them still matches as a pattern.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 解析过滤器
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>SQL 查询条件语句 （不包含 where）</returns>
        private string ParseFilter(DeliveryFilter filter)
        {
            // A null filter yields an empty string, meaning no extra conditions. Every piece
            // appended below starts with " AND " and the result never contains WHERE, so it can
            // only be placed after an existing condition.
            if (filter == null)
            {
                return "";
            }

            // Fragments reused to build the conditions: lk + value + rk gives a contains match
            // (like '%value%'), mb+ma gives >=, mc+ma gives <=, and quat wraps the date literals.
            string lk = " like '%";
            string rk = "%'";
            string ma = "=";
            string mb = ">";
            string mc = "<";
            string quat = "'";

            string result = "";

            // IsEditRight switches both rights tables to their edit variants, so read access and
            // edit access are checked against different tables.
            string T_RightWareData = "RightWare";

            string T_RightCustData = "RightCust";

            if (filter.IsEditRight)
            {
                T_RightWareData = "RightWareEdit";
                T_RightCustData = "RightCustEdit";
            }

            // Escaped once here and reused in every rights subquery. The raw filter.UserNo is
            // still used for the emptiness tests and goes unescaped into the agent lookup tables
            // further down, where it is a DataTable value rather than SQL text.
            string userNo = SqlText(filter.UserNo);

            // For the three outgoing kinds, both the bill's warehouse and its customer must be
            // covered by the user's rights rows. Each check passes either through a row naming the
            // bill's own key, reached through alias z, or through a row whose key is the fixed
            // all-value marker, which matches any bill. Without a UserNo no rights condition is
            // added at all.
            if (filter.DeliveryType == DeliveryType.WarehouseSend ||
                filter.DeliveryType == DeliveryType.WSShop ||
                filter.DeliveryType == DeliveryType.WarehouseOut)
            {
                if (!string.IsNullOrEmpty(filter.UserNo))
                {
                    result += " AND (EXISTS (SELECT * FROM " + T_RightWareData + " WHERE Warehouse_No=z.WarehouseID AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM " + T_RightWareData + " WHERE Warehouse_No='全部' AND UserNo='" + userNo + "'))";


                    result += " AND (EXISTS (SELECT * FROM " + T_RightCustData + " WHERE Customer_id=z.Customerid AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM " + T_RightCustData + " WHERE Customer_id='全部' AND UserNo='" + userNo + "'))";
                }
            }


            // Shop receipts check warehouse rights only; no customer condition is added for this
            // kind.
            if (filter.DeliveryType == DeliveryType.ShopReceive)
            {
                if (!string.IsNullOrEmpty(filter.UserNo))
                {
                    result += " AND (EXISTS (SELECT * FROM " + T_RightWareData + " WHERE Warehouse_No=z.WarehouseID AND UserNo='" + userNo + "') OR EXISTS (SELECT * FROM " + T_RightWareData + " WHERE Warehouse_No='全部' AND UserNo='" + userNo + "'))";
                }
            }

            // Text fields match as substrings: a value of 12 adds " AND ApplyOutID like '%12%'",
            // which also matches 3120. Null and empty values add nothing.
            if (!string.IsNullOrEmpty(filter.ApplyOutID))
            {
                result += " AND ApplyOutID" + lk + SqlText(filter.ApplyOutID) + rk;
            }

            if (filter.DeliveryId != null)
            {
                if (!filter.DeliveryId.Equals(""))
                    result += " AND deliveryId" + lk + SqlText(filter.DeliveryId) + rk;
            }
            if (filter.Mode != null)
            {
                if (!filter.Mode.Equals(""))
                    result += " AND mode" + lk + SqlText(filter.Mode) + rk;
            }
            if (filter.WarehouseId2 != null)
            {
                if (!filter.WarehouseId2.Equals(""))
                    result += " AND warehouseId2" + lk + SqlText(filter.WarehouseId2) + rk;
            }
            if (filter.WarehouseName2 != null)
            {
                if (!filter.WarehouseName2.Equals(""))
                    result += " AND warehouseName2" + lk + SqlText(filter.WarehouseName2) + rk;
            }
            // Shop is the only text field matched exactly (customerId='value') rather than by
            // substring.
            if (filter.Shop != null)
            {
                if (!filter.Shop.Equals(""))
                    result += " AND customerId='" + SqlText(filter.Shop) + "'";
            }
            if (filter.ShopAbbrev != null)
            {
                if (!filter.ShopAbbrev.Equals(""))
                    result += " AND customerAbbrev" + lk + SqlText(filter.ShopAbbrev) + rk;
            }
            // A date bound applies only when it is later than DateTime.MinValue, which is how an
            // unset DateTime reads. The bound is rendered as yyyy-MM-dd, so it carries no time
            // part.
            if (filter.BeginDate > DateTime.MinValue)
                result += " AND deliveryDate" + mb + ma + quat + filter.BeginDate.ToString("yyyy-MM-dd") + quat;
            if (filter.EndDate > DateTime.MinValue)
                result += " AND deliveryDate" + mc + ma + quat + filter.EndDate.ToString("yyyy-MM-dd") + quat;
            if (filter.MakerId != null)
            {
                if (!filter.MakerId.Equals(""))
                    result += " AND userId" + lk + SqlText(filter.MakerId) + rk;
            }
            if (filter.MakerName != null)
            {
                if (!filter.MakerName.Equals(""))
                    result += " AND userName" + lk + SqlText(filter.MakerName) + rk;
            }
            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    result += " AND remark" + lk + SqlText(filter.Remark) + rk;
            }
            if (filter.SortingId != null)
            {
                if (!filter.SortingId.Equals(""))
                    result += " AND SortingId" + lk + SqlText(filter.SortingId) + rk;

            }
            if (filter.OrderId != null)
            {
                if (!filter.OrderId.Equals(""))
                    result += " AND OrderId" + lk + SqlText(filter.OrderId) + rk;
            }

            if (filter.CartonId != null)
            {
                if (!filter.CartonId.Equals(""))
                    result += " AND CartonId" + lk + SqlText(filter.CartonId) + rk;
            }
            if (filter.WarehouseId != null)
            {
                if (!filter.WarehouseId.Equals(""))
                    result += " AND warehouseId" + lk + SqlText(filter.WarehouseId) + rk;
            }
            if (filter.WarehouseName != null)
            {
                if (!filter.WarehouseName.Equals(""))
                    result += " AND warehouseName" + lk + SqlText(filter.WarehouseName) + rk;
            }

            // PostState values other than Posted and Unposted add no condition, so both posted and
            // unposted bills are returned. Unposted is written as posted<>1, which in SQL does not
            // match rows whose posted value is NULL.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    result += " AND posted=1";
                    break;
                case PostState.Unposted:
                    result += " AND posted<>1";
                    break;
            }
            if (filter.BeginPostedDate > DateTime.MinValue)
                result += " AND postedDate" + mb + ma + quat + filter.BeginPostedDate.ToString("yyyy-MM-dd") + quat;
            if (filter.EndPostedDate > DateTime.MinValue)
                result += " AND postedDate" + mc + ma + quat + filter.EndPostedDate.ToString("yyyy-MM-dd") + quat;

            if (filter.BeginInputDate > DateTime.MinValue)
                result += " AND inputDate" + mb + ma + quat + filter.BeginInputDate.ToString("yyyy-MM-dd") + quat;
            if (filter.EndInputDate > DateTime.MinValue)
                result += " AND inputDate" + mc + ma + quat + filter.EndInputDate.ToString("yyyy-MM-dd") + quat;

            if (filter.MakerId != null)
            {
                if (!filter.MakerId.Equals(""))
                    result += " AND userId" + lk + SqlText(filter.MakerId) + rk;
            }
            if (filter.MakerName != null)
            {
                if (!filter.MakerName.Equals(""))
                    result += " AND userName" + lk + SqlText(filter.MakerName) + rk;
            }

            if (filter.PostedUser != null)
            {
                if (!filter.PostedUser.Equals(""))
                    result += " AND postedUser" + lk + SqlText(filter.PostedUser) + rk;
            }
            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals(""))
                    result += " AND postedUserName" + lk + SqlText(filter.PostedUserName) + rk;
            }

            if (filter.ManualId != null)
            {
                if (!filter.ManualId.Equals(""))
                    result += " AND manualId" + lk + SqlText(filter.ManualId) + rk;
            }

            if (filter.FreightCorp != null)
            {
                if (!filter.FreightCorp.Equals(""))
                    result += " AND FreightCorp" + lk + SqlText(filter.FreightCorp) + rk;
            }

            if (filter.FreightMode != null)
            {
                if (!filter.FreightMode.Equals(""))
                    result += " AND FreightMode" + lk + SqlText(filter.FreightMode) + rk;
            }

            if (filter.GoodsNo != null)
            {
                if (!filter.GoodsNo.Equals(""))
                    result += " AND Goods_No" + lk + SqlText(filter.GoodsNo) + rk;
            }

            // Agent users are further limited to explicit key lists. Warehouse.Find and
            // CustomerBusiness.Find each receive a one-table DataSet of ID/Data pairs holding the
            // user, the agent flag and the edit-rights flag as "1" or "0" strings. The first table
            // of each result supplies the allowed keys.
            if (filter.IsAgent)
            {
                DataSet ds1 = new DataSet();
                DataTable dt1 = new DataTable();
                dt1.Columns.Add("ID", typeof(string));
                dt1.Columns.Add("Data", typeof(string));
                dt1.Rows.Add(new object[] { "__UserNo", filter.UserNo });
                dt1.Rows.Add(new object[] { "IsAgent", "1" });
                dt1.Rows.Add(new object[] { "IsEditRight", (filter.IsEditRight ? "1" : "0") });
                ds1.Tables.Add(dt1);

                DataTable dtWarehouse = Torvoza.Fgs.DAL.Warehouse.Find(ds1).Tables[0];
                string listWarehouse = "";
                // Builds a quoted list with a leading comma, then removes that comma. For example,
                // rows W1 and W2 give ",'W1','W2'", then "'W1','W2'", producing WarehouseID IN
                // ('W1','W2').
                foreach (DataRow row in dtWarehouse.Rows)
                {
                    listWarehouse += ",'" + SqlText(row["Warehouse_No"].ToString()) + "'";
                }

                // An empty list cannot be written as IN (), so the always-false 1 = 2 is added
                // instead, and an agent with no allowed warehouse sees no bills.
                if (listWarehouse.Length > 0)
                {
                    listWarehouse = listWarehouse.Remove(0, 1);
                    result += " AND WarehouseID IN (" + listWarehouse + ")";
                }
                else
                {
                    result += " AND 1 = 2";
                }

                // Shop receipts skip the customer list, in line with the rights check above, which
                // looks only at warehouses for that kind.
                if (filter.DeliveryType != DeliveryType.ShopReceive)
                {
                    DataSet ds2 = new DataSet();
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("ID", typeof(string));
                    dt2.Columns.Add("Data", typeof(string));
                    dt2.Rows.Add(new object[] { "__UserNo", filter.UserNo });
                    dt2.Rows.Add(new object[] { "IsAgent", "1" });
                    dt2.Rows.Add(new object[] { "IsEditRight", (filter.IsEditRight ? "1" : "0") });
                    ds2.Tables.Add(dt2);

                    DataTable dtCustomer = CustomerBusiness.Find(ds2).Tables[0];
                    string listCustomer = "";
                    foreach (DataRow row in dtCustomer.Rows)
                    {
                        listCustomer += ",'" + SqlText(row["Customer_ID"].ToString()) + "'";
                    }

                    if (listCustomer.Length > 0)
                    {
                        listCustomer = listCustomer.Remove(0, 1);
                        result += " AND z.CustomerID IN (" + listCustomer + ")";
                    }
                    else
                    {
                        result += " AND 1 = 2";
                    }
                }
            }

            return result;
        }

        #endregion

        #region GetDeliveryList

        /// <summary>
        /// 获得数据信息明细资料
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        public LorsaTix.Base.Delivery[] GetDeliveryList(DeliveryFilter filter)
        {
            LorsaTix.Base.Delivery[] deliveryList = new LorsaTix.Base.Delivery[0];

            // Maps the filter's bill kind to the integer sent as @type: WarehouseSend 0, WSShop 1,
            // WarehouseOut 2, ShopReceive 3, and -1 for anything else. The filter must not be null
            // here, because DeliveryType is read before ParseFilter's own null check could apply.
            int type = -1;
            switch (filter.DeliveryType)
            {
                case DeliveryType.WarehouseSend:
                    type = 0;
                    break;
                case DeliveryType.WSShop:
                    type = 1;
                    break;
                case DeliveryType.WarehouseOut:
                    type = 2;
                    break;
                case DeliveryType.ShopReceive:
                    type = 3;
                    break;
                default:
                    type = -1;
                    break;
            }

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[2];
            pas[0] = da.AddParameter("@type", Dorvitec.DB.DataAccess.DataType.Int);
            pas[0].Value = type;
            // The whole condition string from ParseFilter reaches pn_GetDeliveryList as one Char
            // value. The alias z and the column names inside it resolve only where that text is
            // placed into a query.
            pas[1] = da.AddParameter("@filter", Dorvitec.DB.DataAccess.DataType.Char);
            pas[1].Value = ParseFilter(filter);

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryList";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            // Unlike the single-bill reads, this method writes no log entries. Each row is mapped
            // with the same rules as GetDelivery, and an empty result gives an empty array.
            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                deliveryList = new Delivery[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    deliveryList[i] = new Delivery();
                    deliveryList[i].DeliveryId = dt.Rows[i]["deliveryId"].ToString();

                    if (dt.Rows[i]["deliveryDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].DeliveryDate;
                        DateTime.TryParse(dt.Rows[i]["DeliveryDate"].ToString(), out p);
                        deliveryList[i].DeliveryDate = p;

                    }

                    deliveryList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    deliveryList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    deliveryList[i].WarehouseId2 = dt.Rows[i]["warehouseId2"].ToString();
                    deliveryList[i].WarehouseName2 = dt.Rows[i]["warehouseName2"].ToString();
                    deliveryList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    deliveryList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    deliveryList[i].SortingId = dt.Rows[i]["sortingId"].ToString();
                    deliveryList[i].OrderId = dt.Rows[i]["orderId"].ToString();
                    deliveryList[i].CartonId = dt.Rows[i]["cartonId"].ToString();
                    deliveryList[i].UserId = dt.Rows[i]["userId"].ToString();
                    deliveryList[i].Remark = dt.Rows[i]["remark"].ToString();
                    deliveryList[i].Posted = (dt.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString()));

                    if (dt.Rows[i]["postedDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out p);
                        deliveryList[i].PostedDate = p;
                    }

                    deliveryList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();

                    if (dt.Rows[i]["inputDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out p);
                        deliveryList[i].InputDate = p;
                    }

                    deliveryList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    deliveryList[i].UserName = dt.Rows[i]["userName"].ToString();
                    deliveryList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                }
            }
            return deliveryList;
        }
        #endregion

        #region GetDeliveryListForShopAccept
        /// <summary>
        /// 获得数据信息明细资料，是指定仓库指定门店(Delivery=3)且未审核的单据
        /// </summary>   
        /// <returns></returns>
        public LorsaTix.Base.Delivery[] GetDeliveryListForShopAccept(string warehouseId, string customerId)
        {
            // Takes the warehouse and customer as plain parameters instead of a filter, so this
            // code applies no rights conditions. Rows are mapped exactly as in GetDeliveryList.
            LorsaTix.Base.Delivery[] deliveryList = new LorsaTix.Base.Delivery[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[2];
            pas[0] = da.AddParameter("@warehouseId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = warehouseId;
            pas[1] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[1].Value = customerId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryListForShopAccept";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                deliveryList = new Delivery[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    deliveryList[i] = new Delivery();
                    deliveryList[i].DeliveryId = dt.Rows[i]["deliveryId"].ToString();

                    if (dt.Rows[i]["deliveryDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].DeliveryDate;
                        DateTime.TryParse(dt.Rows[i]["DeliveryDate"].ToString(), out p);
                        deliveryList[i].DeliveryDate = p;

                    }

                    deliveryList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    deliveryList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    deliveryList[i].WarehouseId2 = dt.Rows[i]["warehouseId2"].ToString();
                    deliveryList[i].WarehouseName2 = dt.Rows[i]["warehouseName2"].ToString();
                    deliveryList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    deliveryList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    deliveryList[i].SortingId = dt.Rows[i]["sortingId"].ToString();
                    deliveryList[i].OrderId = dt.Rows[i]["orderId"].ToString();
                    deliveryList[i].CartonId = dt.Rows[i]["cartonId"].ToString();
                    deliveryList[i].UserId = dt.Rows[i]["userId"].ToString();
                    deliveryList[i].Remark = dt.Rows[i]["remark"].ToString();
                    deliveryList[i].Posted = (dt.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString()));

                    if (dt.Rows[i]["postedDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out p);
                        deliveryList[i].PostedDate = p;
                    }

                    deliveryList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();

                    if (dt.Rows[i]["inputDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out p);
                        deliveryList[i].InputDate = p;
                    }

                    deliveryList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    deliveryList[i].UserName = dt.Rows[i]["userName"].ToString();
                    deliveryList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                }
            }
            return deliveryList;
        }
        #endregion 

        #region GetDeliveryListForShopAccept2

        /// <summary>
        /// 获得数据信息明细资料，是指定仓库指定门店(Delivery=3)且未审核的单据
        /// </summary>   
        /// <returns></returns>
        public LorsaTix.Base.Delivery[] GetDeliveryListForShopAccept2(string warehouseId, string customerId, string userId)
        {
            // Same query shape as GetDeliveryListForShopAccept, with an added @userId. Values are
            // converted with the Common helpers instead of ToString and bool.Parse, so a DBNull or
            // a numeric posted value does not go through bool.Parse.
            LorsaTix.Base.Delivery[] deliveryList = new LorsaTix.Base.Delivery[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[3];
            pas[0] = da.AddParameter("@warehouseId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = warehouseId;
            pas[1] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[1].Value = customerId;
            pas[2] = da.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[2].Value = userId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryListForShopAccept2";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {

                deliveryList = new Delivery[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // dr caches the current row; the null checks below still go through
                    // dt.Rows[i], which is the same row.
                    DataRow dr = dt.Rows[i];
                    deliveryList[i] = new Delivery();
                    deliveryList[i].DeliveryId = Common.ToString(dr["deliveryId"]);

                    // Dates are read only when non-null, so a NULL keeps the Delivery default
                    // instead of whatever Common.ToDateTime would produce.
                    if (dt.Rows[i]["deliveryDate"] != System.DBNull.Value)
                    {
                        deliveryList[i].DeliveryDate = Common.ToDateTime(dr["DeliveryDate"]);
                    }

                    deliveryList[i].CustomerId = Common.ToString(dr["customerId"]);
                    deliveryList[i].CustomerAbbrev = Common.ToString(dr["customerAbbrev"]);
                    deliveryList[i].WarehouseName2 = Common.ToString(dr["warehouseName2"]);
                    deliveryList[i].WarehouseId = Common.ToString(dr["warehouseId"]);
                    deliveryList[i].WarehouseName = Common.ToString(dr["warehouseName"]);
                    deliveryList[i].SortingId = Common.ToString(dr["sortingId"]);
                    deliveryList[i].OrderId = Common.ToString(dr["orderId"]);
                    deliveryList[i].CartonId = Common.ToString(dr["cartonId"]);
                    deliveryList[i].UserId = Common.ToString(dr["userId"]);
                    deliveryList[i].Remark = Common.ToString(dr["remark"]);
                    deliveryList[i].Posted = Common.ToBool(dr["posted"]);

                    if (dt.Rows[i]["postedDate"] != System.DBNull.Value)
                    {
                        deliveryList[i].PostedDate = Common.ToDateTime(dr["PostedDate"]);
                    }

                    deliveryList[i].PostedUser = Common.ToString(dr["postedUser"]);

                    if (dt.Rows[i]["inputDate"] != System.DBNull.Value)
                    {
                        deliveryList[i].InputDate = Common.ToDateTime(dr["InputDate"]);
                    }

                    deliveryList[i].ManualId = Common.ToString(dr["manualId"]);
                    deliveryList[i].UserName = Common.ToString(dr["userName"]);
                    deliveryList[i].PostedUserName = Common.ToString(dr["postedUserName"]);
                }
            }
            return deliveryList;
        }
        #endregion 

        #region GetDeliveryListForWarehouseAccept

        /// <summary>
        /// 获得数据信息明细资料，是指定仓库指定门店(Delivery=3)且未审核的单据
        /// </summary>   
        /// <returns></returns>
        public LorsaTix.Base.Delivery[] GetDeliveryListForWarehouseAccept(string warehouseId, string warehouseId2)
        {
            // Keyed by the source warehouse and the second warehouse instead of a customer; the
            // row mapping mirrors GetDeliveryList.
            LorsaTix.Base.Delivery[] deliveryList = new LorsaTix.Base.Delivery[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[2];
            pas[0] = da.AddParameter("@warehouseId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = warehouseId;
            pas[1] = da.AddParameter("@warehouseId2", Dorvitec.DB.DataAccess.DataType.Char);
            pas[1].Value = warehouseId2;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryListForWarehouseAccept";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                deliveryList = new Delivery[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    deliveryList[i] = new Delivery();
                    deliveryList[i].DeliveryId = dt.Rows[i]["deliveryId"].ToString();

                    if (dt.Rows[i]["deliveryDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].DeliveryDate;
                        DateTime.TryParse(dt.Rows[i]["DeliveryDate"].ToString(), out p);
                        deliveryList[i].DeliveryDate = p;

                    }

                    deliveryList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    deliveryList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    deliveryList[i].WarehouseId2 = dt.Rows[i]["warehouseId2"].ToString();
                    deliveryList[i].WarehouseName2 = dt.Rows[i]["warehouseName2"].ToString();
                    deliveryList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    deliveryList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    deliveryList[i].SortingId = dt.Rows[i]["sortingId"].ToString();
                    deliveryList[i].OrderId = dt.Rows[i]["orderId"].ToString();
                    deliveryList[i].CartonId = dt.Rows[i]["cartonId"].ToString();
                    deliveryList[i].UserId = dt.Rows[i]["userId"].ToString();
                    deliveryList[i].Remark = dt.Rows[i]["remark"].ToString();
                    deliveryList[i].Posted = (dt.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString()));

                    if (dt.Rows[i]["postedDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out p);
                        deliveryList[i].PostedDate = p;
                    }

                    deliveryList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();

                    if (dt.Rows[i]["inputDate"] != System.DBNull.Value)
                    {
                        DateTime p = deliveryList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out p);
                        deliveryList[i].InputDate = p;
                    }

                    deliveryList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    deliveryList[i].UserName = dt.Rows[i]["userName"].ToString();
                    deliveryList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();

                }
            }
            return deliveryList;
        }
        #endregion

        #region GetDeliveryListForWarehouseAccept2

        /// <summary>
        /// 获得数据信息明细资料，是指定仓库指定门店(Delivery=2)且未审核的单据
        /// </summary>   
        /// <returns></returns>
        public LorsaTix.Base.Delivery[] GetDeliveryListForWarehouseAccept2(string warehouseId, string warehouseId2, string userId)
        {
            // User-aware variant of GetDeliveryListForWarehouseAccept. Rows are mapped through the
            // Common helpers, with the same null checks before the three dates.
            LorsaTix.Base.Delivery[] deliveryList = new LorsaTix.Base.Delivery[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[3];
            pas[0] = da.AddParameter("@warehouseId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = warehouseId;
            pas[1] = da.AddParameter("@warehouseId2", Dorvitec.DB.DataAccess.DataType.Char);
            pas[1].Value = warehouseId2;
            pas[2] = da.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[2].Value = userId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeliveryListForWarehouseAccept2";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            System.Data.DataTable dt = da.ExecuteQueryDataTable(pro);
            if (dt.Rows.Count > 0)
            {
                deliveryList = new Delivery[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    deliveryList[i] = new Delivery();
                    deliveryList[i].DeliveryId = Common.ToString(dt.Rows[i]["deliveryId"]);

                    if (dt.Rows[i]["deliveryDate"] != System.DBNull.Value)
                    {
                        deliveryList[i].DeliveryDate = Common.ToDateTime(dt.Rows[i]["deliveryDate"]);

                    }

                    deliveryList[i].CustomerId = Common.ToString(dt.Rows[i]["customerId"]);
                    deliveryList[i].CustomerAbbrev = Common.ToString(dt.Rows[i]["customerAbbrev"]);
                    deliveryList[i].WarehouseId2 = Common.ToString(dt.Rows[i]["warehouseId2"]);
                    deliveryList[i].WarehouseName2 = Common.ToString(dt.Rows[i]["warehouseName2"]);
                    deliveryList[i].WarehouseId = Common.ToString(dt.Rows[i]["warehouseId"]);
                    deliveryList[i].WarehouseName = Common.ToString(dt.Rows[i]["warehouseName"]);
                    deliveryList[i].SortingId = Common.ToString(dt.Rows[i]["sortingId"]);
                    deliveryList[i].OrderId = Common.ToString(dt.Rows[i]["orderId"]);
                    deliveryList[i].CartonId = Common.ToString(dt.Rows[i]["cartonId"]);
                    deliveryList[i].UserId = Common.ToString(dt.Rows[i]["userId"]);
                    deliveryList[i].Remark = Common.ToString(dt.Rows[i]["remark"]);
                    deliveryList[i].Posted = Common.ToBool(dt.Rows[i]["posted"]);

                    if (dt.Rows[i]["postedDate"] != System.DBNull.Value)
                    {
                        deliveryList[i].PostedDate = Common.ToDateTime(dt.Rows[i]["PostedDate"]);

                    }

                    deliveryList[i].PostedUser = Common.ToString(dt.Rows[i]["postedUser"]);

                    if (dt.Rows[i]["inputDate"] != System.DBNull.Value)
                    {
                        deliveryList[i].InputDate = Common.ToDateTime(dt.Rows[i]["InputDate"]);
                    }

                    deliveryList[i].ManualId = Common.ToString(dt.Rows[i]["manualId"]);
                    deliveryList[i].UserName = Common.ToString(dt.Rows[i]["userName"]);
                    deliveryList[i].PostedUserName = Common.ToString(dt.Rows[i]["postedUserName"]);
                }
            }
            return deliveryList;
        }

        #endregion 
 
        #region GetDeliveryContainsDetail

        /// <summary>
        /// 获得单据表头内容和单据包含的详细内容
        /// </summary>
        /// <param name="deliveryId">单据编号</param>
        /// <returns>
        /// 返回有关的单据表头内容和单据包含的详细内容。
        /// </returns>
        public LorsaTix.Base.Delivery GetDeliveryContainsDetail(string deliveryId)
        {
            // One procedure call returns three result sets in a fixed order: Tables[0] is the
            // header, Tables[1] the flat goods lines for BillDetail3, and Tables[2] the size lines
            // for BillDetail2.
            LorsaTix.Base.Delivery delivery = null;

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            System.Data.IDataParameter[] pas = new System.Data.IDataParameter[1];
            pas[0] = da.AddParameter("@deliveryId", Dorvitec.DB.DataAccess.DataType.Char);
            pas[0].Value = deliveryId;

            Dorvitec.DB.DataAccess.CommandStruct pro = new Dorvitec.DB.DataAccess.CommandStruct();
            pro.CommandText = "pn_GetDeilveryContainsDetail";
            pro.CommandType = System.Data.CommandType.StoredProcedure;
            pro.Parameters = pas;

            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "执行存储过程pn_GetDeilveryContainsDetail(@deliveryId:" +
                     deliveryId + ")。");

            System.Data.DataSet ds = da.ExecuteQueryDataSet(pro);
            System.Data.DataTable dt = ds.Tables[0];
            // No header row means no such bill, and null is returned before the detail tables are
            // touched.
            if (dt.Rows.Count <= 0)
            {
                return null;
            }

            //初始化基本信息
            delivery = new Delivery();
            delivery.CustomerId = dt.Rows[0]["customerId"].ToString();
            // CustomerName is filled from the customerAbbrev column, so in this object it holds
            // the abbreviation; CustomerAbbrev itself is not set here.
            delivery.CustomerName = dt.Rows[0]["customerAbbrev"].ToString();

            if (dt.Rows[0]["deliveryDate"] != System.DBNull.Value)
            {
                DateTime v = delivery.DeliveryDate;
                DateTime.TryParse(dt.Rows[0]["DeliveryDate"].ToString(), out v);
                delivery.DeliveryDate = v;
            }


            delivery.DeliveryId = dt.Rows[0]["deliveryId"].ToString();

            if (dt.Rows[0]["inputDate"] != System.DBNull.Value)
            {
                DateTime v = delivery.InputDate;
                DateTime.TryParse(dt.Rows[0]["InputDate"].ToString(), out v);
                delivery.InputDate = v;
            }

            delivery.ManualId = dt.Rows[0]["manualId"].ToString();

            delivery.Posted = dt.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(dt.Rows[0]["posted"].ToString());
            if (dt.Rows[0]["postedDate"] != System.DBNull.Value)
            {
                DateTime v = delivery.PostedDate;
                DateTime.TryParse(dt.Rows[0]["PostedDate"].ToString(), out v);
                delivery.PostedDate = v;
            }
            delivery.PostedUser = dt.Rows[0]["postedUser"].ToString();
            delivery.PostedUserName = dt.Rows[0]["postedUserName"].ToString();

            delivery.Remark = dt.Rows[0]["remark"].ToString();
            delivery.UserId = dt.Rows[0]["userId"].ToString();
            delivery.UserName = dt.Rows[0]["userName"].ToString();
            delivery.WarehouseId = dt.Rows[0]["warehouseId"].ToString();
            delivery.WarehouseId2 = dt.Rows[0]["warehouseId2"].ToString();
            delivery.WarehouseName2 = dt.Rows[0]["warehouseName2"].ToString();
            delivery.WarehouseName = dt.Rows[0]["warehouseName"].ToString();

            delivery.SortingId = dt.Rows[0]["sortingid"].ToString();
            delivery.OrderId = dt.Rows[0]["OrderId"].ToString();
            delivery.CartonId = dt.Rows[0]["CartonId"].ToString();
            delivery.ApplyOutId = dt.Rows[0]["ApplyOutId"].ToString();
            delivery.Mode = dt.Rows[0]["Mode"].ToString();

            delivery.AddressId = dt.Rows[0]["AddressId"].ToString();
            delivery.FreightCorp = dt.Rows[0]["FreightCorp"].ToString();
            delivery.FreightMode = dt.Rows[0]["FreightMode"].ToString();
            delivery.Address = dt.Rows[0]["Address"].ToString();

            // The receipt-unit fields go through the Common converters, which take the raw column
            // value, DBNull included, without a separate null check.
            delivery.ReceiptUnitType = Common.ToInt(dt.Rows[0]["ReceiptUnitType"]);
            delivery.ReceiptUnit = Common.ToString(dt.Rows[0]["ReceiptUnit"]);
            delivery.ReceiptUnitAbv = Common.ToString(dt.Rows[0]["ReceiptUnitAbv"]);

            // The JiZhang column is reduced to the two JiZhangState values; any value that
            // Common.ToBool does not read as true becomes UnJiZhang.
            if (Common.ToBool(dt.Rows[0]["JiZhang"]))
            {
                delivery.JiZhang = JiZhangState.JiZhang;
            }
            else
            {
                delivery.JiZhang = JiZhangState.UnJiZhang;
            }

            //初始化简单详细信息
            System.Data.DataTable dt2 = ds.Tables[1];
            // BillDetail3 is assigned only when the second result set has rows, whereas
            // BillDetail2 below always gets an array, which is empty when the third set has none.
            // Discount, Pattern and Item are read here but not by GetDeliveryDetail3.
            if (dt2.Rows.Count >= 1)
            {
                delivery.BillDetail3 = new BillDetail3[dt2.Rows.Count];
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    delivery.BillDetail3[i] = new BillDetail3();
                    delivery.BillDetail3[i].BillId = deliveryId;
                    delivery.BillDetail3[i].DetailId = dt2.Rows[i]["detailId"].ToString();
                    delivery.BillDetail3[i].GoodsId = dt2.Rows[i]["goodsId"].ToString();
                    delivery.BillDetail3[i].GoodsName = dt2.Rows[i]["goodsName"].ToString();

                    if (dt2.Rows[i]["unitPrice"] != System.DBNull.Value)
                        delivery.BillDetail3[i].UnitPrice = decimal.Parse(dt2.Rows[i]["unitPrice"].ToString());
                    if (dt2.Rows[i]["retailPrice"] != System.DBNull.Value)
                        delivery.BillDetail3[i].RetailPrice = decimal.Parse(dt2.Rows[i]["retailPrice"].ToString());
                    if (dt2.Rows[i]["balancePrice"] != System.DBNull.Value)
                        delivery.BillDetail3[i].BalancePrice = decimal.Parse(dt2.Rows[i]["balancePrice"].ToString());
                    if (dt2.Rows[i]["discount"] != System.DBNull.Value)
                        delivery.BillDetail3[i].Discount = decimal.Parse(dt2.Rows[i]["discount"].ToString());
                    if (dt2.Rows[i]["number"] != System.DBNull.Value)
                        delivery.BillDetail3[i].Number = int.Parse(dt2.Rows[i]["number"].ToString());
                    if (dt2.Rows[i]["Pattern"] != System.DBNull.Value && dt2.Rows[i]["Pattern"] != null)
                        delivery.BillDetail3[i].Pattern = dt2.Rows[i]["Pattern"].ToString();
                    if (dt2.Rows[i]["Item"] != System.DBNull.Value && dt2.Rows[i]["Item"] != null)
                        delivery.BillDetail3[i].Item = dt2.Rows[i]["Item"].ToString();
                }
            }

            System.Data.DataTable dt3 = ds.Tables[2];
            GenericBusiness generic = new GenericBusiness();
            int sizeCount = generic.GetMaxSizeCount();
            delivery.BillDetail2 = new BillDetail2[dt3.Rows.Count];
            for (int i = 0; i < dt3.Rows.Count; i++)
            {
                delivery.BillDetail2[i] = new BillDetail2();
                // AutoId is read only in this method among the detail readers. SaveDelivery sends
                // AutoId back as @autoId for both kinds of line.
                if (dt3.Rows[i]["autoId"] != System.DBNull.Value)
                    delivery.BillDetail2[i].AutoId = int.Parse(dt3.Rows[i]["autoId"].ToString());
                delivery.BillDetail2[i].BillId = deliveryId;
                delivery.BillDetail2[i].DetailId = dt3.Rows[i]["detailId"].ToString();
                delivery.BillDetail2[i].GoodsId = dt3.Rows[i]["goodsId"].ToString();
                delivery.BillDetail2[i].GoodsName = dt3.Rows[i]["goodsName"].ToString();
                delivery.BillDetail2[i].ColorId = dt3.Rows[i]["colorId"].ToString();
                delivery.BillDetail2[i].ColorName = dt3.Rows[i]["colorName"].ToString();
                delivery.BillDetail2[i].GoodsLong = dt3.Rows[i]["goodsLong"].ToString();

                // Same size rule as the other readers: one slot per size column, and 0 where the
                // column is NULL.
                delivery.BillDetail2[i].SizeNumber = new int[sizeCount];
                for (int j = 1; j <= sizeCount; j++)
                {
                    if (dt3.Rows[i]["S" + j.ToString()] != System.DBNull.Value)
                        delivery.BillDetail2[i].SizeNumber[j - 1] = int.Parse(dt3.Rows[i]["S" + j.ToString()].ToString());
                }
            }

            if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile,
                    this.ToString(), "成功执行GetDeliveryContainsDetail(deliveryId:" +
                     deliveryId + ")。");

            return delivery;
        }

        #endregion

        #region PostedDelivery

        /// <summary>
        /// 执行单据过帐处理。单据过帐后，数据库应该有相应的改变
        /// 如：库存减少、配货单统计分析改变、数据补充完整
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="postedUser"></param>
        /// <param name="posted"></param>
        public void PostedDelivery(string billId, string postedUser, bool posted)
        {
            // trans and da are declared outside the try so that the catch can roll back and the
            // finally can close the connection.
            IDbTransaction trans = null;
            DataAccess da = null;

            try
            {
                // DGSizeField lists the size columns with a leading comma; for example,
                // maxSizeCount 3 gives ",S1,S2,S3". It is placed directly after Long in the copy
                // statements, so the leading comma supplies the separator.
                int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
                string DGSizeField = string.Empty;
                for (int i = 1; i <= maxSizeCount; i++)
                {
                    DGSizeField += string.Format(",S{0}", i.ToString());    //DeliveryGoods
                }


                // One explicitly opened connection is used for the whole method: the bill lookup,
                // the transaction, the snapshot tables, the copy inserts and the posting calls all
                // run on it.
                da = new DataAccess();
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Open();

                IDataParameter[] parameters = new IDataParameter[] { 
                                da.AddParameter("@billId", DataAccess.DataType.Char)
                            };

                parameters[0].Value = billId;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                // Reads the bill's customer and Type with a parameter before any transaction
                // exists. The bill must exist: with no matching row, Rows[0] throws, and the catch
                // rethrows with nothing to roll back.
                cs.CommandText = @"SELECT Customer_ID, Type FROM Delivery WHERE DeliveryID=@billID";
                cs.CommandType = CommandType.Text;
                cs.Parameters = parameters;

                DataSet ds = da.ExecuteQueryDataSet(cs);
                int deliveryType = 0;
                string customerID = string.Empty;
                if (ds != null)
                {
                    if (ds.Tables.Count > 0)
                    {
                        deliveryType = Common.ToInt(ds.Tables[0].Rows[0]["Type"]);
                        customerID = Common.ToString(ds.Tables[0].Rows[0]["Customer_ID"]);
                    }
                }

                // Type chooses both the bill kind handed to Post and which follow-up copy is
                // considered. Types 1 and 2, and any unlisted value, share the first description
                // and are candidates for the shop-receipt copy. Only type 3 uses the transfer
                // description and leads to the warehouse-receipt copy. Type 2 differs from type 1
                // only in the bill type passed to Post.
                string copyToBillDesc = "仓库出货";
                Torvoza.Fgs.DAL.Delivery.DeliveryBillType copyToBillType = Torvoza.Fgs.DAL.Delivery.DeliveryBillType.WarehouseOutBill;
                switch (deliveryType)
                {
                    case 1:
                        copyToBillDesc = "仓库出货";
                        copyToBillType = Torvoza.Fgs.DAL.Delivery.DeliveryBillType.WarehouseOutBill;
                        break;
                    case 2:
                        copyToBillDesc = "仓库出货";
                        copyToBillType = Torvoza.Fgs.DAL.Delivery.DeliveryBillType.ShopReceiveBill;
                        break;
                    case 3:
                        copyToBillDesc = "仓库调出";
                        copyToBillType = Torvoza.Fgs.DAL.Delivery.DeliveryBillType.WarehouseTransferBill;
                        break;
                    default:
                        copyToBillDesc = "仓库出货";
                        copyToBillType = Torvoza.Fgs.DAL.Delivery.DeliveryBillType.WarehouseOutBill;
                        break;
                }

                bool BDeliveryCopyToShopTin = false;
                bool BShopTinCompare = false;
                string sDeliveryCopyToShopTin = string.Empty;
                // The shop-receipt copy needs the DeliveryCopyToShopTin option set to "1" and
                // IsAutoBuildBill to be true for the bill's customer. Whether ShopTinCompare
                // exists as a user table decides if the extra SS tables are filled. These reads
                // happen before BeginTransaction.
                if (copyToBillDesc == "仓库出货")
                {
                    sDeliveryCopyToShopTin = new GenericBusiness().GetOptions("DeliveryCopyToShopTin").ToString();
                    if (sDeliveryCopyToShopTin == "1")
                    {
                        BDeliveryCopyToShopTin = new CustomerBusiness().IsAutoBuildBill(customerID);
                        BShopTinCompare = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");
                    }
                }

                bool BDeliveryCopyToPuReceipt = false;
                bool BPuReceiptCompare = false;
                string sDeliveryCopyToPuReceipt = string.Empty;
                // The warehouse-receipt copy depends only on the DeliveryCopyToPuReceipt option;
                // whether PuReceiptCompare exists decides if the SS tables are filled.
                if (copyToBillDesc == "仓库调出")
                {
                    sDeliveryCopyToPuReceipt = new GenericBusiness().GetOptions("DeliveryCopyToPuReceipt").ToString();
                    if (sDeliveryCopyToPuReceipt == "1")
                    {
                        BDeliveryCopyToPuReceipt = true;
                        BPuReceiptCompare = new GenericBusiness().IsExistObject("PuReceiptCompare", "IsUserTable");
                    }
                }


                // Everything from Post through the copies and their own posting runs inside this
                // transaction, so a failure anywhere undoes the posting together with any
                // generated bill.
                trans = da.Connection.BeginTransaction();

                // Post receives the shared DataAccess and transaction, so its writes commit or
                // roll back with the rest.
                Torvoza.Fgs.DAL.Delivery.Post(billId, postedUser, copyToBillType, da, trans);


                StringBuilder sb = new StringBuilder();
                // Three distinct global temporary table names. The GUID suffix keeps concurrent
                // postings apart, and the ## prefix makes them visible to any statement on the
                // server by that name.
                string Del = "##" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);
                string DelGds = "##" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);
                string DelGdsSz = "##" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);
                // Escaped copy of billId for the statements that embed it as a literal; the new
                // receipt ids are passed as parameters instead.
                string billIdSql = SqlText(billId);

                // The snapshot is taken only when a copy will be made. It runs after Post in the
                // same transaction, so it sees the rows as Post left them. The copies later take
                // their operator from PostUser, and the warehouse receipt takes its date from
                // PostedDate.
                if (BDeliveryCopyToShopTin || BDeliveryCopyToPuReceipt)
                {

                    //重建临时表
                    //*****************************************************************************
                    #region 取得表的建表语句r

                    //重建临时表
                    sb.Length = 0;
                    sb.AppendLine(" SELECT * INTO [{0}] FROM Delivery WHERE DeliveryID = '{3}'");
                    sb.AppendLine();
                    sb.AppendLine(" SELECT * INTO [{1}] FROM DeliveryGoods WHERE DeliveryID = '{3}'");
                    sb.AppendLine();
                    sb.AppendLine(" SELECT * INTO [{2}] FROM DeliveryDetail A");
                    sb.AppendLine(" WHERE EXISTS( SELECT 1 FROM DeliveryGoods WHERE DeliveryID = '{3}' AND DeliveryGoodsID = A.DeliveryGoodsID )");

                    // Placeholders: {0} is the header snapshot, {1} the goods snapshot, {2} the
                    // size-detail snapshot and {3} the escaped bill id. Detail rows are found
                    // through DeliveryGoods because the filter on DeliveryDetail uses only
                    // DeliveryGoodsID.
                    string temp = string.Format(sb.ToString(), Del, DelGds, DelGdsSz, billIdSql);
                    // Passing trans keeps this statement inside the open transaction on the shared
                    // connection.
                    da.NewCommand(temp, da.Connection, trans).ExecuteNonQuery();

                    #endregion
                    //*****************************************************************************

                }

                if (BDeliveryCopyToShopTin)
                {
                    // The new shop receipt's key comes from GetBillMaxId for ShopAccept1 and
                    // enters the batch as the @ShopTinID parameter.
                    string _ShopTinID = new GenericBusiness().GetBillMaxId(BusinessModule.ShopAccept1);



                    //*****************************************************************************
                    #region 正式数据

                    // 参数
                    sb.Length = 0;
                    // The whole batch (header, goods, size rows, the optional SS copies and the
                    // Flag update) is one command text, so its statements run in order within the
                    // transaction. The new header starts unposted, with a fixed remark and type 1.
                    sb.AppendLine("INSERT  INTO ShopTin ( ShopTinID, DeliveryID, TinShop, Tin_Date, Operator,");
                    sb.AppendLine("                       Posted, PostedDate, PostUser, ");
                    sb.AppendLine("                       remark, FmWarehouse_No, Type, ");
                    sb.AppendLine("                       Input_Date, Modi_Date, PriceType )");
                    sb.AppendLine("        SELECT  @ShopTinID, DeliveryID, Customer_ID, Delivery_Date, PostUser, ");
                    sb.AppendLine("                0, NULL, NULL,");
                    sb.AppendLine("                '仓库出货单审核时自动生成该单据', Warehouse_No, 1, Input_Date, Modi_Date,");
                    sb.AppendLine("                Mode");
                    sb.AppendLine("FROM " + Del);
                    sb.AppendLine();

                    sb.AppendLine("INSERT  INTO ShopTinGoods ( ShopTinGoodsID, ShopTinID, Goods_No, Grade,");
                    sb.AppendLine("                            Quantity, BalancePrice, UnitPrice, Discount )");
                    // Child keys are derived by text replacement: every occurrence of the delivery
                    // id inside DeliveryGoodsID is replaced by the new id. For example, delivery
                    // D5 with goods key D5-01 gives S9-01 for receipt S9. The size rows apply the
                    // same replacement, so they stay attached to their new goods rows.
                    sb.AppendLine("        SELECT  REPLACE(DeliveryGoodsID, DeliveryID, @ShopTinID), @ShopTinID,");
                    sb.AppendLine("                Goods_No, Grade, Quantity, UnitPrice, BalancePrice, Discount");
                    sb.AppendLine("        FROM    " + DelGds);
                    sb.AppendLine();

                    sb.AppendLine("INSERT  INTO ShopTinDetail ( ShopTinGoodsID, ColorID, Long ");
                    sb.AppendFormat("                             {0} ) \n", DGSizeField); ;
                    // Here the bill id to replace comes from billIdSql as a literal rather than
                    // from a column, so it yields the same keys as the goods insert above.
                    sb.AppendFormat("SELECT REPLACE(DeliveryGoodsID, '{0}', @ShopTinID) , ColorID , Long \n", billIdSql);
                    sb.AppendFormat("                             {0}  \n", DGSizeField); ;
                    sb.AppendLine("        FROM    " + DelGdsSz);

                    // With ShopTinCompare present, the same goods and size rows are written a
                    // second time into the SS tables, using identical keys.
                    if (BShopTinCompare)
                    {
                        sb.AppendLine();
                        sb.AppendLine("INSERT  INTO ShopTinSSGoods ( ShopTinSSGoodsID, ShopTinID, Goods_No, Grade,");
                        sb.AppendLine("                            Quantity, BalancePrice, UnitPrice, Discount )");
                        sb.AppendLine("        SELECT  REPLACE(DeliveryGoodsID, DeliveryID, @ShopTinID), @ShopTinID,");
                        sb.AppendLine("                Goods_No, Grade, Quantity, UnitPrice, BalancePrice, Discount");
                        sb.AppendLine("        FROM    " + DelGds);
                        sb.AppendLine();

                        sb.AppendLine("INSERT  INTO ShopTinSSDetail ( ShopTinSSGoodsID, ColorID, Long ");
                        sb.AppendFormat("                             {0} ) \n", DGSizeField); ;
                        sb.AppendFormat("SELECT REPLACE(DeliveryGoodsID, '{0}', @ShopTinID) , ColorID , Long \n", billIdSql);
                        sb.AppendFormat("                             {0}  \n", DGSizeField); ;
                        sb.AppendLine("        FROM    " + DelGdsSz);
                    }

                    sb.AppendLine();
                    // Flag is set to 1 on the copy paths only, in the same batch, so it persists
                    // only if the whole transaction commits.
                    sb.AppendLine("UPDATE Delivery");
                    sb.AppendLine("SET Flag = 1");
                    sb.AppendFormat("WHERE DeliveryID = '{0}' \n", billIdSql);

                    DataAccess.CommandStruct csTmp = new DataAccess.CommandStruct();
                    List<IDataParameter> parList = new List<IDataParameter>();
                    IDataParameter parPONO = da.AddParameter("@ShopTinID", DataAccess.DataType.Char);
                    parPONO.Value = _ShopTinID;
                    parList.Add(parPONO);

                    csTmp.CommandText = sb.ToString();
                    csTmp.Parameters = parList.ToArray();
                    csTmp.CommandType = CommandType.Text;

                    da.NewCommand(csTmp, da.Connection, trans).ExecuteNonQuery();

                    #endregion
                    //*****************************************************************************

                    new ShopAcceptBusiness().PostedShopAccept(_ShopTinID, postedUser, true, da, trans);
                }

                if (BDeliveryCopyToPuReceipt)
                {
                    // Same pattern for type-3 bills. The key comes from GetBillMaxId for
                    // Pureceipt2. The receipt's warehouse is the delivery's ToWarehouse_No and its
                    // source warehouse is Warehouse_No; it is stored with type 2 and unposted.
                    string _PuReceiptID = new GenericBusiness().GetBillMaxId(BusinessModule.Pureceipt2);



                    //*****************************************************************************
                    #region 正式数据

                    // 参数
                    sb.Length = 0;
                    sb.AppendLine("INSERT  INTO PuReceipt ( PureceiptID, Warehouse_No, Receipt_Date, Operator,");
                    sb.AppendLine("                         Remark, Type, FmWarehouse_No, DeliveryID, Posted,");
                    sb.AppendLine("                         PostedDate, PostUser, Input_Date, Modi_Date )");
                    sb.AppendLine("        SELECT  @PureceiptID, ToWarehouse_No, PostedDate, PostUser,");
                    sb.AppendLine("                '仓库调出单审核自动生成该单据', 2, Warehouse_No, DeliveryID,");
                    sb.AppendLine("                 0, NULL, NULL, Input_Date, Modi_Date");
                    sb.AppendLine("FROM " + Del);
                    sb.AppendLine();

                    sb.AppendLine("INSERT  INTO PuReceiptGoods ( PuReceiptGoodsID, PuReceiptID, Goods_No, Grade,");
                    sb.AppendLine("                            Quantity, BalancePrice, Discount )");
                    // Goods keys are rebuilt by the same replacement as in the shop-receipt copy,
                    // and the size insert below repeats it with the literal bill id so the two
                    // stay linked.
                    sb.AppendLine("        SELECT  REPLACE(DeliveryGoodsID, DeliveryID, @PuReceiptID), @PuReceiptID,");
                    sb.AppendLine("                Goods_No, Grade, Quantity, UnitPrice, Discount");
                    sb.AppendLine("        FROM    " + DelGds);
                    sb.AppendLine();

                    sb.AppendLine("INSERT  INTO PuReceiptDetail ( PuReceiptGoodsID, ColorID, Long ");
                    sb.AppendFormat("                             {0} ) \n", DGSizeField); ;
                    sb.AppendFormat("SELECT REPLACE(DeliveryGoodsID, '{0}', @PuReceiptID) , ColorID , Long \n", billIdSql);
                    sb.AppendFormat("                             {0}  \n", DGSizeField); ;
                    sb.AppendLine("        FROM    " + DelGdsSz);

                    // PuReceiptCompare adds the SS goods and size copies, using the same keys as
                    // the main tables.
                    if (BPuReceiptCompare)
                    {
                        sb.AppendLine();
                        sb.AppendLine("INSERT  INTO PuReceiptSSGoods ( PuReceiptSSGoodsID, PuReceiptID, Goods_No, Grade,");
                        sb.AppendLine("                            Quantity, BalancePrice, Discount )");
                        sb.AppendLine("        SELECT  REPLACE(DeliveryGoodsID, DeliveryID, @PuReceiptID), @PuReceiptID,");
                        sb.AppendLine("                Goods_No, Grade, Quantity, UnitPrice, Discount");
                        sb.AppendLine("        FROM    " + DelGds);
                        sb.AppendLine();

                        sb.AppendLine("INSERT  INTO PuReceiptSSDetail ( PuReceiptSSGoodsID, ColorID, Long ");
                        sb.AppendFormat("                             {0} ) \n", DGSizeField); ;
                        sb.AppendFormat("SELECT REPLACE(DeliveryGoodsID, '{0}', @PuReceiptID) , ColorID , Long \n", billIdSql);
                        sb.AppendFormat("                             {0}  \n", DGSizeField); ;
                        sb.AppendLine("        FROM    " + DelGdsSz);
                    }

                    sb.AppendLine();
                    sb.AppendLine("UPDATE Delivery");
                    sb.AppendLine("SET Flag = 1");
                    sb.AppendFormat("WHERE DeliveryID = '{0}' \n", billIdSql);

                    // @PuReceiptID is the only parameter of this batch; the bill id and the
                    // snapshot table names are already written into the text.
                    DataAccess.CommandStruct csTmp = new DataAccess.CommandStruct();
                    List<IDataParameter> parList = new List<IDataParameter>();
                    IDataParameter parPONO = da.AddParameter("@PuReceiptID", DataAccess.DataType.Char);
                    parPONO.Value = _PuReceiptID;
                    parList.Add(parPONO);

                    csTmp.CommandText = sb.ToString();
                    csTmp.Parameters = parList.ToArray();
                    csTmp.CommandType = CommandType.Text;

                    da.NewCommand(csTmp, da.Connection, trans).ExecuteNonQuery();

                    #endregion
                    //*****************************************************************************

                    PostBillBusiness.Post(da, trans, _PuReceiptID, "Warehouse_No", "Pureceipt", "PureceiptGoods", "PureceiptDetail", "PureceiptID", "PureceiptGoodsID", postedUser, DateTime.Today, 1, 1, true, true, "智能分公司", "仓库调入");
                }



                // The commit covers the posting and every generated bill. trans is cleared
                // afterwards so the catch never tries to roll back a committed transaction.
                trans.Commit();
                trans = null;

            }
            catch (Exception ex)
            {
                // Rollback runs only for a transaction that was begun and not yet committed; the
                // exception is then rethrown to the caller. The finally closes the connection on
                // every path.
                if (trans != null)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                if (da != null) da.Close();
            }
        }

        #endregion

        #region SaveDelivery

        /// <summary>
        /// 增加一个单据表头内容
        /// </summary>
        /// <param name="delivery">表头内容</param>
        /// <returns></returns>
        public string SaveDelivery(LorsaTix.Base.Delivery delivery)
        {
            // saveState encodes the header's ObjectState for the procedures: 1 added, 2 modified,
            // 3 deleted. An unchanged header returns its DeliveryId at once, without touching the
            // database or looking at its lines.
            int saveState = 0;
            
            switch (delivery.ObjectState)
            {
                case ObjectState.Added:
                    saveState = 1;
                    break;
                case ObjectState.Modified:
                    saveState = 2;
                    break;
                case ObjectState.Deleted:
                    saveState = 3;
                    break;
                case ObjectState.Unchanged:
                default:
                    return delivery.DeliveryId;
            }

            // Same kind codes as GetDeliveryList, except there is no -1: WarehouseSend and any
            // unlisted kind are stored as 0.
            int type = 0;
            switch (delivery.DeliveryType)
            {
                case DeliveryType.WSShop:
                    type = 1;
                    break;
                case DeliveryType.WarehouseOut:
                    type = 2;
                    break;
                case DeliveryType.ShopReceive:
                    type = 3;
                    break;
            }

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            bool started = false;
            IDbTransaction trans = null;
            try
            {
                // ManualConnection is switched on before the first command and back off in the
                // finally. Later the transaction is begun on da.Connection, and the ## staging
                // tables created by these first calls must still exist when pn_SaveDelivery reads
                // them.
                da.ManualConnection = true;

                // Three staging tables: tmpTable holds the flat goods lines, tmpTable2 the size
                // lines and tmpGeneric the header row. The GUID names keep parallel saves apart.
                string tmpTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string tmpTable2 = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string tmpGeneric = "##" + Guid.NewGuid().ToString().Replace("-", "");

                //创建临时表
                System.Data.IDataParameter[] pasc = new System.Data.IDataParameter[] { 
                                da.AddParameter("@tmpTable", DataAccess.DataType.Char)
                            };

                pasc[0].Value = tmpTable;
                DataAccess.CommandStruct proc = new DataAccess.CommandStruct();
                proc.CommandText = "pn_CreateDetailTable2";
                proc.Parameters = pasc;
                proc.CommandType = System.Data.CommandType.StoredProcedure;
                // The staging tables are created and filled before BeginTransaction, so this part
                // is not rolled back on failure; only the logging, pn_SaveDelivery and the flag
                // updates are transactional.
                da.ExecuteNonQuery(proc);

                System.Data.IDataParameter[] pasc2 = new System.Data.IDataParameter[] { 
                                da.AddParameter("@tmpTable", DataAccess.DataType.Char)
                            };

                pasc2[0].Value = tmpTable2;
                DataAccess.CommandStruct proc2 = new DataAccess.CommandStruct();
                proc2.CommandText = "pn_CreateDetailTable3";
                proc2.Parameters = pasc2;
                proc2.CommandType = System.Data.CommandType.StoredProcedure;
                da.ExecuteNonQuery(proc2);

                System.Data.IDataParameter[] pasc3 = new System.Data.IDataParameter[] { 
                                da.AddParameter("@tmpGeneric", DataAccess.DataType.Char)
                            };

                pasc3[0].Value = tmpGeneric;
                DataAccess.CommandStruct proc3 = new DataAccess.CommandStruct();
                proc3.CommandText = "pn_CreateDeliveryTable";
                proc3.Parameters = pasc3;
                proc3.CommandType = System.Data.CommandType.StoredProcedure;
                da.ExecuteNonQuery(proc3);


                //插入数据
                System.Data.IDataParameter[] pass = new System.Data.IDataParameter[] { 
                                da.AddParameter("@tmpGeneric", DataAccess.DataType.Char),
                                da.AddParameter("@billState", DataAccess.DataType.Int),
                                
                                da.AddParameter("@DeliveryID", DataAccess.DataType.Char),
                                da.AddParameter("@Warehouse_No", DataAccess.DataType.Char),
                                da.AddParameter("@Delivery_Date", DataAccess.DataType.DateTime),
                                da.AddParameter("@remark", DataAccess.DataType.Char),
                                da.AddParameter("@operator", DataAccess.DataType.Char),
                                da.AddParameter("@CartonId", DataAccess.DataType.Char),
                               
                                da.AddParameter("@type", DataAccess.DataType.Int),
                                da.AddParameter("@Customer_Id", DataAccess.DataType.Char),
                                da.AddParameter("@ToWarehouse_No", DataAccess.DataType.Char),
                                da.AddParameter("@Manual_Id", DataAccess.DataType.Char),
                                da.AddParameter("@input_Date", DataAccess.DataType.DateTime),                                                     
                                da.AddParameter("@ApplyOutId", DataAccess.DataType.Char),    
     
                                da.AddParameter("@OrderId", DataAccess.DataType.Char),
                                da.AddParameter("@WareLoadOutCartonId", DataAccess.DataType.Char),
                                da.AddParameter("@SortingId", DataAccess.DataType.Char),
                                
                                da.AddParameter("@AddressId", DataAccess.DataType.Char),
                                da.AddParameter("@FreightMode", DataAccess.DataType.Char),
                                da.AddParameter("@FreightCorp", DataAccess.DataType.Char),
                                da.AddParameter("@Mode", DataAccess.DataType.Char),

                                da.AddParameter("@ReceiptUnitType", DataAccess.DataType.Int),
                                da.AddParameter("@ReceiptUnit", DataAccess.DataType.Char),

                                da.AddParameter("@Posted", DataAccess.DataType.Int),
                                da.AddParameter("@PostedDate", DataAccess.DataType.DateTime),
                                da.AddParameter("@PostUser", DataAccess.DataType.Char)
            
                            };

                // Parameters are filled by position, so this array's order must match the indexes
                // used below: 0 is the header staging table, 1 is saveState, and 2 to 25 are
                // header fields.
                pass[0].Value = tmpGeneric;
                pass[1].Value = saveState;

                pass[2].Value = delivery.DeliveryId;
                pass[3].Value = delivery.WarehouseId;

                // An unset date (DateTime.MinValue) is not assigned, so MinValue, which lies below
                // the range of SQL Server datetime, is never sent. The same rule applies to
                // InputDate and PostedDate.
                if (delivery.DeliveryDate > DateTime.MinValue)
                    pass[4].Value = delivery.DeliveryDate;
                pass[5].Value = delivery.Remark;
                pass[6].Value = delivery.UserId;
                pass[7].Value = delivery.CartonId;

                // type is the integer kind code from the switch above. WarehouseId2 goes to
                // @ToWarehouse_No, and UserId goes to @operator.
                pass[8].Value = type;
                pass[9].Value = delivery.CustomerId;
                pass[10].Value = delivery.WarehouseId2;
                pass[11].Value = delivery.ManualId;

                if (delivery.InputDate > DateTime.MinValue)
                    pass[12].Value = delivery.InputDate;
                pass[13].Value = delivery.ApplyOutId;       
                pass[14].Value = delivery.OrderId;
                pass[15].Value = delivery.WareLoadOutCartonId;
                pass[16].Value = delivery.SortingId;

                pass[17].Value = delivery.AddressId;
                pass[18].Value = delivery.FreightMode;
                pass[19].Value = delivery.FreightCorp;
                pass[20].Value = delivery.Mode;

                pass[21].Value = delivery.ReceiptUnitType;
                pass[22].Value = delivery.ReceiptUnit;

                pass[23].Value = delivery.Posted;
                if (delivery.PostedDate > DateTime.MinValue)
                {
                    pass[24].Value = delivery.PostedDate;
                }
                pass[25].Value = delivery.PostedUser;

                DataAccess.CommandStruct pro = new DataAccess.CommandStruct();
                pro.CommandText = "pn_InsertDeliveryTable";
                pro.Parameters = pass;
                pro.CommandType = System.Data.CommandType.StoredProcedure;
                // Stages the header: the procedure receives the tmpGeneric name and the header's
                // saveState together with the field values.
                da.ExecuteNonQuery(pro);

                // Lines are staged only when the header is not being deleted; for a delete, only
                // the header row with saveState 3 reaches staging. For any other state,
                // BillDetail3 and BillDetail2 must both be non-null arrays, because a foreach over
                // null throws.
                if (saveState != 3)
                {
                    foreach (LorsaTix.Base.BillDetail3 bill3 in delivery.BillDetail3)
                    {
                        // Null slots are skipped, and so are lines in the Unchanged state: the
                        // continue inside the switch moves on to the next line. Only added,
                        // modified and deleted lines are staged, each with its own 1, 2 or 3 code.
                        if (bill3 == null) continue;
                        System.Data.IDataParameter[] pas = new System.Data.IDataParameter[] { 
                               da.AddParameter("@tmpTable", DataAccess.DataType.Char),
                                da.AddParameter("@saveState", DataAccess.DataType.Int),

                                da.AddParameter("@autoId", DataAccess.DataType.Int),
                                da.AddParameter("@billId", DataAccess.DataType.Char),
                                da.AddParameter("@detailId", DataAccess.DataType.Char),
                                da.AddParameter("@goodsId", DataAccess.DataType.Char),           
                                
                                da.AddParameter("@quantity", DataAccess.DataType.Int),         
                                da.AddParameter("@retailPrice", DataAccess.DataType.Decimal),
                                da.AddParameter("@balancePrice", DataAccess.DataType.Decimal),
                                da.AddParameter("@factPrice", DataAccess.DataType.Decimal),
                                da.AddParameter("@discount", DataAccess.DataType.Decimal)
                            };

                        pas[0].Value = tmpTable;
                        switch (bill3.ObjectState)
                        {
                            case ObjectState.Added:
                                pas[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                pas[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                pas[1].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                pas[1].Value = 0;
                                continue;

                        }

                        pas[2].Value = bill3.AutoId;
                        pas[3].Value = delivery.DeliveryId;
                        pas[4].Value = bill3.DetailId;
                        pas[5].Value = bill3.GoodsId;
                        pas[6].Value = bill3.Number;
                        pas[7].Value = bill3.RetailPrice;
                        pas[8].Value = bill3.BalancePrice;
                        // FactPrice is sent as @factPrice; UnitPrice is not sent for BillDetail3
                        // lines.
                        pas[9].Value = bill3.FactPrice;
                        pas[10].Value = bill3.Discount;

                        DataAccess.CommandStruct pro3 = new DataAccess.CommandStruct();
                        pro3.CommandText = "pn_GenericInsertGoodsTable";
                        pro3.CommandType = System.Data.CommandType.StoredProcedure;
                        pro3.Parameters = pas;

                        da.ExecuteNonQuery(pro3);
                    }
                }

                if (saveState != 3)
                {
                    foreach (LorsaTix.Base.BillDetail2 bill2 in delivery.BillDetail2)
                    {
                        if (bill2 == null) continue;
                        System.Data.IDataParameter[] pas = new System.Data.IDataParameter[] { 
                                da.AddParameter("@tmpTable", DataAccess.DataType.Char),
                                da.AddParameter("@saveState", DataAccess.DataType.Int),
                                da.AddParameter("@autoId", DataAccess.DataType.Int),
                                da.AddParameter("@detailId", DataAccess.DataType.Char),
                                da.AddParameter("@colorId", DataAccess.DataType.Char),
                                da.AddParameter("@goodsLong", DataAccess.DataType.Char),
                                da.AddParameter("@numbers", DataAccess.DataType.Char)
                            };

                        // Size lines go to tmpTable2 and carry no bill id; they are tied to their
                        // goods line through DetailId.
                        pas[0].Value = tmpTable2;
                        switch (bill2.ObjectState)
                        {
                            case ObjectState.Added:
                                pas[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                pas[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                pas[1].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                pas[1].Value = 0;
                                continue;
                        }
                        pas[2].Value = bill2.AutoId;
                        pas[3].Value = bill2.DetailId;
                        pas[4].Value = bill2.ColorId;
                        pas[5].Value = bill2.GoodsLong;
                        // Size quantities travel as one comma-separated text value. For example,
                        // [2, 0, 5] builds ",2,0,5", and Substring(1) drops the leading comma to
                        // give "2,0,5". An empty SizeNumber gives "", and a null one throws on
                        // Length.
                        string numbers = "";
                        for (int i = 0; i < bill2.SizeNumber.Length; i++)
                        {
                            numbers += "," + bill2.SizeNumber[i].ToString();
                        }
                        if (!numbers.Equals(""))
                            numbers = numbers.Substring(1);
                        pas[6].Value = numbers;

                        DataAccess.CommandStruct proDetail = new DataAccess.CommandStruct();
                        proDetail.CommandText = "pn_GenericInsertDetailTable";
                        proDetail.CommandType = System.Data.CommandType.StoredProcedure;
                        proDetail.Parameters = pas;

                        da.ExecuteNonQuery(proDetail);
                    }
                }


                #region 保存过程开始

                // The option and size-count reads happen before the transaction begins, so they do
                // not take part in it.
                GenericBusiness gen = new GenericBusiness();
                bool useLog = Common.ToBool(gen.GetOptions("UseDeliveryLog"));
                int maxSizeCount = gen.GetMaxSizeCount();

                trans = da.Connection.BeginTransaction();
                started = true;

                // gid ties together the pre-save and post-save log snapshots of one save.
                string gid = Guid.NewGuid().ToString();
                //Log
                if (useLog)
                {
                    // Each log statement appends when its log table exists, and otherwise uses
                    // SELECT ... INTO to create the table from the staging columns plus a leading
                    // _guid column. For example, with no _Log_OriDeliveryDetail table the text
                    // becomes " SELECT '<gid>' _guid,* INTO [_Log_OriDeliveryDetail] FROM
                    // [<tmpTable2>]".
                    bool bTmpTable = GenericBusiness.ExistsTable("_Log_OriDeliveryDetail");
                    bool gTmpTable = GenericBusiness.ExistsTable("_Log_OriDeliveryGoods");

                    StringBuilder sb = new StringBuilder();
                    sb.Length = 0;
                    sb.AppendFormat("{0} SELECT '{1}' _guid,* {2} FROM [{3}]",
                        bTmpTable ? "INSERT INTO [_Log_OriDeliveryDetail]" : "",
                        gid, bTmpTable ? "" : "INTO [_Log_OriDeliveryDetail]", tmpTable2);
                    // Before pn_SaveDelivery runs, the staged size lines go to
                    // _Log_OriDeliveryDetail and the staged goods lines to _Log_OriDeliveryGoods.
                    da.NewCommand(sb.ToString(), da.Connection, trans).ExecuteNonQuery();

                    sb.Length = 0;
                    sb.AppendFormat("{0} SELECT '{1}' _guid,* {2} FROM [{3}]",
                        gTmpTable ? "INSERT INTO [_Log_OriDeliveryGoods]" : "",
                        gid,
                        gTmpTable ? "" : "INTO [_Log_OriDeliveryGoods]",
                        tmpTable);
                    da.NewCommand(sb.ToString(), da.Connection, trans).ExecuteNonQuery();

                }
                IDataParameter parOutOutput = null;

                // The staging names are passed under shifted parameter names: @tmpTable2 receives
                // the goods staging table (tmpTable), and @tmpTable3 receives the size staging
                // table (tmpTable2). @maxBillId is a 20-character output parameter.
                System.Data.IDataParameter[] pas2 = new System.Data.IDataParameter[] { 
                               da.AddParameter("@billState", DataAccess.DataType.Int),
                                da.AddParameter("@type", DataAccess.DataType.Int),
                               da.AddParameter("@tmpGeneric", DataAccess.DataType.Char),
                                da.AddParameter("@tmpTable2", DataAccess.DataType.Char),
                                da.AddParameter("@tmpTable3", DataAccess.DataType.Char),
                                parOutOutput =   da.AddParameter("@maxBillId", DataAccess.DataType.Char,20)
                            };

                pas2[0].Value = saveState;
                pas2[1].Value = type;

                pas2[2].Value = tmpGeneric;
                pas2[3].Value = tmpTable;
                pas2[4].Value = tmpTable2;
                parOutOutput.Direction = ParameterDirection.Output;


                DataAccess.CommandStruct pro2 = new DataAccess.CommandStruct();
                pro2.CommandText = "pn_SaveDelivery";
                pro2.Parameters = pas2;
                pro2.CommandType = System.Data.CommandType.StoredProcedure;

                da.NewCommand(pro2, da.Connection, trans).ExecuteNonQuery();                

                // Read after ExecuteNonQuery, once the output value has been filled. The log and
                // status statements that follow key on this value rather than on
                // delivery.DeliveryId.
                string maxBillId = parOutOutput.Value.ToString();

                //插补日志工作。
                if (useLog)
                {
                    bool bTmpTable = GenericBusiness.ExistsTable("_Log_DeliveryDetail");
                    bool gTmpTable = GenericBusiness.ExistsTable("_Log_DeliveryGoods");

                    StringBuilder sb = new StringBuilder();
                    sb.Length = 0;
                    // After the save, the bill's stored DeliveryGoods rows are logged under the
                    // same gid. The detail log selects DeliveryGoodsID, ColorID, Long and the size
                    // columns from SizeField.GetSizeFieldWithoutIsNull, and finds the bill's rows
                    // through DeliveryGoods.
                    sb.AppendFormat("{0} SELECT '{1}' _guid,* {2} FROM [{3}Goods] WHERE DeliveryID='{4}'",
                        gTmpTable ? "INSERT INTO [_Log_DeliveryGoods]" : "",
                        gid,
                        gTmpTable ? "" : "INTO [_Log_DeliveryGoods]",
                        "Delivery", maxBillId);
                    da.NewCommand(sb.ToString(), da.Connection, trans).ExecuteNonQuery();

                    sb.Length = 0;
                    sb.AppendFormat("{0} SELECT '{1}' _guid,DeliveryGoodsID,ColorID,Long,{2} {3} FROM [{4}Detail] A WHERE EXISTS (SELECT 1 FROM DeliveryGoods WHERE DeliveryID='{5}' AND DeliveryGoodsID=A.DeliveryGoodsID)",
                        bTmpTable ? "INSERT INTO [_Log_DeliveryDetail]" : "",
                        gid, SizeField.GetSizeFieldWithoutIsNull(maxSizeCount,"",""),
                        bTmpTable ? "" : "INTO [_Log_DeliveryDetail]",
                        "Delivery", maxBillId);
                    da.NewCommand(sb.ToString(), da.Connection, trans).ExecuteNonQuery();

                }
                
                //修改分拣单和箱的打印状态
                if (saveState != 3)
                {
                    // For a bill that is not being deleted, the sorting record and the carton
                    // referenced by the saved delivery get CP_Flag = 1 and Flag = 1. Both updates
                    // run as one text command with @DeliveryID set to maxBillId, reusing pro2.
                    StringBuilder comm = new StringBuilder();
                    comm.AppendLine("UPDATE a");
                    comm.AppendLine("SET CP_Flag = 1");
                    comm.AppendLine("FROM Sorting a");
                    comm.AppendLine("WHERE EXISTS (SELECT 1 FROM Delivery WHERE SortingID = a.SortingID AND DeliveryID = @DeliveryID)");
                    comm.AppendLine("UPDATE a");
                    comm.AppendLine("SET Flag = 1");
                    comm.AppendLine("FROM Carton a");
                    comm.AppendLine("WHERE EXISTS (SELECT 1 FROM Delivery WHERE CartonID = a.CartonID AND DeliveryID = @DeliveryID)");

                    System.Data.IDataParameter[] pasn = new System.Data.IDataParameter[] { 
                                da.AddParameter("@DeliveryID", DataAccess.DataType.Char)
                            };

                    pasn[0].Value = maxBillId;
                    pro2.CommandText = comm.ToString();
                    pro2.Parameters = pasn;
                    pro2.CommandType = System.Data.CommandType.Text;

                    da.NewCommand(pro2, da.Connection, trans).ExecuteNonQuery();
                }

                // The commit covers the logs, pn_SaveDelivery and the flag updates. A delete
                // returns the caller's DeliveryId; every other save returns maxBillId.
                trans.Commit();

                #endregion 保存过程结束
                if (saveState == 3)
                    return delivery.DeliveryId;
                return maxBillId;


            }
            catch (Exception ex)
            {
                // started is true only after BeginTransaction has run, so failures in the staging
                // phase are rethrown without a rollback.
                if (started)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                // The finally closes the connection and resets ManualConnection on every path
                // through the try, so the DataAccess is back in its default mode afterwards.
                da.Close();
                da.ManualConnection = false;
            }
        }

        #endregion

        /// <summary>
        /// 获取销售尺码横排报表
        /// </summary>
        /// <param name="billId"></param>
        /// <returns></returns>
        public DataSet GetDeliveryForSizeHorizontal(string billId, OrderType orderType)
        {
            // Returns the bill's header, goods lines, size lines, size classes and goods master,
            // plus a customer-account table, all linked through DataRelations.
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[] { 
                da.AddParameter("@billId", DataAccess.DataType.Char), 
                da.AddParameter("@orderType", DataAccess.DataType.Char)
            };
            pars[0].Value = billId;


            // OrderType.NONE is sent as DBNull; any other value is sent as the text of its enum
            // name.
            if (orderType != OrderType.NONE)
                pars[1].Value = orderType.ToString();
            else
                pars[1].Value = DBNull.Value;

            DataAccess.CommandStruct commandstruct = new DataAccess.CommandStruct();
            commandstruct.CommandText = "pn_GetDeliveryForSizeHorizontal";
            commandstruct.CommandType = CommandType.StoredProcedure;
            commandstruct.Parameters = pars;
            
            // The account table is built before the main query. It is added below as a copy
            // because a DataTable that already belongs to another DataSet cannot be added to a
            // second one.
            DataTable dtCustAccount = GetCustomerAccount(billId);
            
            DataSet ds = da.ExecuteQueryDataSet(commandstruct);
            // Tables are named by position, so the procedure must return exactly these five result
            // sets in this order; the relations below look the tables up by these names.
            ds.Tables[0].TableName = "Delivery";
            ds.Tables[1].TableName = "DeliveryGoods";
            ds.Tables[2].TableName = "DeliveryDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";

            if (dtCustAccount != null)
            {
                ds.Tables.Add(dtCustAccount.Copy());
                ds.Tables[5].TableName = "CustAccount";
            }


            // This Relations.Add overload also creates constraints: a unique constraint on the
            // parent column and a foreign key on the child column. So DeliveryId must be unique in
            // Delivery, DeliveryGoodsId in DeliveryGoods, Goods_No in Goods and SizeClass in
            // SizeClass, and every non-null child value must exist in its parent, or Add throws.
            ds.Relations.Add("Delivery_DeliveryDetail",
                ds.Tables["Delivery"].Columns["DeliveryId"],
                ds.Tables["DeliveryDetail"].Columns["DeliveryId"]);

            ds.Relations.Add("Delivery_DeliveryGoods",
                ds.Tables["Delivery"].Columns["DeliveryId"],
                ds.Tables["DeliveryGoods"].Columns["DeliveryId"]);

            ds.Relations.Add("DeliveryGoods_DeliveryDetail",
                ds.Tables["DeliveryGoods"].Columns["DeliveryGoodsId"],
                ds.Tables["DeliveryDetail"].Columns["DeliveryGoodsId"]);

            ds.Relations.Add("Goods_DeliveryGoods",
                ds.Tables["Goods"].Columns["Goods_No"],
                ds.Tables["DeliveryGoods"].Columns["Goods_No"]);

            ds.Relations.Add("Goods_DeliveryDetail",
                ds.Tables["Goods"].Columns["Goods_No"],
                ds.Tables["DeliveryDetail"].Columns["Goods_No"]);

            // Only the first account row carries the bill id; further rows keep a null DeliveryID,
            // which the foreign key accepts, so the relation holds with either shape of the table.
            if (dtCustAccount != null)
            {
                ds.Relations.Add("Delivery_CustAccount",
                    ds.Tables["Delivery"].Columns["DeliveryId"],
                    ds.Tables["CustAccount"].Columns["DeliveryId"]);
            }

            ds.Relations.Add("SizeClass_Goods",
                ds.Tables["SizeClass"].Columns["SizeClass"],
                ds.Tables["Goods"].Columns["size_class"]);

            ds.Relations.Add("SizeClass_DeliveryGoods",
                ds.Tables["SizeClass"].Columns["SizeClass"],
                ds.Tables["DeliveryGoods"].Columns["size_class"]);

            ds.Relations.Add("SizeClass_DeliveryDetail",
                ds.Tables["SizeClass"].Columns["SizeClass"],
                ds.Tables["DeliveryDetail"].Columns["size_class"]);

            return ds;
        }

        public DataSet GetDeliveryForSizeHorizontal2(string billId, string userId, OrderType orderType)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[] { 
                da.AddParameter("@billId", DataAccess.DataType.Char), 
                da.AddParameter("@userId", DataAccess.DataType.Char),
                da.AddParameter("@orderType", DataAccess.DataType.Char)
            };
            pars[0].Value = billId;
            pars[1].Value = userId;
           

            if (orderType != OrderType.NONE)
                pars[2].Value = orderType.ToString();
            else
                pars[2].Value = DBNull.Value;

            DataAccess.CommandStruct commandstruct = new DataAccess.CommandStruct();
            commandstruct.CommandText = "pn_GetDeliveryForSizeHorizontal2";
            commandstruct.CommandType = CommandType.StoredProcedure;
            commandstruct.Parameters = pars;

            // The account table depends only on the bill; userId plays no part in it.
            DataTable dtCustAccount = GetCustomerAccount(billId);
            
            DataSet ds = da.ExecuteQueryDataSet(commandstruct);
            ds.Tables[0].TableName = "Delivery";
            ds.Tables[1].TableName = "DeliveryGoods";
            ds.Tables[2].TableName = "DeliveryDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";

            if (dtCustAccount != null)
            {
                ds.Tables.Add(dtCustAccount.Copy());
                ds.Tables[5].TableName = "CustAccount";
            }

            ds.Relations.Add("Delivery_DeliveryDetail",
                ds.Tables["Delivery"].Columns["DeliveryId"],
                ds.Tables["DeliveryDetail"].Columns["DeliveryId"]);

            ds.Relations.Add("Delivery_DeliveryGoods",
                ds.Tables["Delivery"].Columns["DeliveryId"],
                ds.Tables["DeliveryGoods"].Columns["DeliveryId"]);

            ds.Relations.Add("DeliveryGoods_DeliveryDetail",
                ds.Tables["DeliveryGoods"].Columns["DeliveryGoodsId"],
                ds.Tables["DeliveryDetail"].Columns["DeliveryGoodsId"]);

            ds.Relations.Add("Goods_DeliveryGoods",
                ds.Tables["Goods"].Columns["Goods_No"],
                ds.Tables["DeliveryGoods"].Columns["Goods_No"]);

            ds.Relations.Add("Goods_DeliveryDetail",
                ds.Tables["Goods"].Columns["Goods_No"],
                ds.Tables["DeliveryDetail"].Columns["Goods_No"]);
            
            if ( dtCustAccount != null )
            {
                ds.Relations.Add("Delivery_CustAccount",
                    ds.Tables["Delivery"].Columns["DeliveryId"],
                    ds.Tables["CustAccount"].Columns["DeliveryId"]);
            }

            ds.Relations.Add("SizeClass_Goods",
                ds.Tables["SizeClass"].Columns["SizeClass"],
                ds.Tables["Goods"].Columns["size_class"]);

            ds.Relations.Add("SizeClass_DeliveryGoods",
                ds.Tables["SizeClass"].Columns["SizeClass"],
                ds.Tables["DeliveryGoods"].Columns["size_class"]);

            ds.Relations.Add("SizeClass_DeliveryDetail",
                ds.Tables["SizeClass"].Columns["SizeClass"],
                ds.Tables["DeliveryDetail"].Columns["size_class"]);

            return ds;
        }

        /// <summary>
        /// 获取该单据门店的应结金额汇总
        /// </summary>
        /// <param name="billId"></param>
        /// <returns></returns>
        private DataTable GetCustomerAccount(string billId)
        {
            // Builds the CustAccount table in one of two shapes. With the option
            // CalcAmountWhenWareOutPrintByWholeSale set to "1" and a delivery of Type "1", it
            // computes the customer's account over a period. Otherwise it returns a single
            // placeholder row with zero amounts and IsPrintCustAccount false.
            DataTable dtRelut = null;

            // 从单据出发，获取出货日期、门店
            DataTable dtDelivery = GetDeliveryInfo(billId);

            // The && evaluates the option first, so the delivery row is read only when the option
            // is "1". That read uses Rows[0], so the bill must then exist, or the indexer throws.
            if ( (new GenericBusiness().GetOptions("CalcAmountWhenWareOutPrintByWholeSale").Trim() == "1") && dtDelivery.Rows[0]["Type"].ToString() == "1")
            {
                string customer_ID = dtDelivery.Rows[0]["Customer_ID"].ToString();
                // The period ends at the bill's Delivery_Date and starts at
                // GetMaxCustomerHReceivableDate for the customer. A MinValue start is replaced by
                // a fixed early date so the period covers the whole history.
                DateTime dateEnd = Convert.ToDateTime(dtDelivery.Rows[0]["Delivery_Date"]);

                // 取得期初日期(为客户应收的交账日期的最大值+1)
                DateTime dateBegin = CustomerAccountBusiness.GetMaxCustomerHReceivableDate(customer_ID);
                // 如果没有交账，则设置为1900/1/1
                if ( dateBegin == DateTime.MinValue )
                {
                    dateBegin = new DateTime(1900,1,1);
                }

                CustomerAccountBusiness custBLL = new CustomerAccountBusiness();
                // The dates are passed as ToShortDateString text, which follows the current
                // culture, whereas GetChargeAmount receives them as DateTime parameters.
                DataTable dtAccount = custBLL.GetCustomerAccount(customer_ID, dateBegin.ToShortDateString(), dateEnd.ToShortDateString(),true).Tables[0];
                decimal amount = GetChargeAmount(customer_ID, dateBegin, dateEnd);
                // Four columns are appended so that this table, like the placeholder of the other
                // branch, carries IsPrintCustAccount, DeliveryID, ChargeAmount and SaveDate. They
                // are filled on row 0 only, and a blank row is added first when the account query
                // returned none, so row 0 always exists.
                dtAccount.Columns.Add("IsPrintCustAccount",typeof(Boolean));
                dtAccount.Columns.Add("DeliveryID",typeof(String));
                dtAccount.Columns.Add("ChargeAmount",typeof(decimal));
                dtAccount.Columns.Add("SaveDate",typeof(DateTime));
                if ( dtAccount.Rows.Count == 0 )
                {
                    dtAccount.Rows.Add(dtAccount.NewRow());
                }
                dtAccount.Rows[0]["IsPrintCustAccount"] = true;
                dtAccount.Rows[0]["DeliveryID"] = billId;
                dtAccount.Rows[0]["ChargeAmount"] = amount;
                // SaveDate holds the start of the period, not a save time; the placeholder branch
                // uses the server's current time instead.
                dtAccount.Rows[0]["SaveDate"] = dateBegin;
                dtRelut = dtAccount;
            }
            else
            {
                DataAccess da = new DataAccess();
                IDataParameter[] pars = new IDataParameter[] { 
                    da.AddParameter("@DeliveryID", DataAccess.DataType.Char)
                };
                pars[0].Value = billId;

                DataAccess.CommandStruct commandstruct = new DataAccess.CommandStruct();
                // The placeholder comes from a SELECT with no FROM: one row whose DeliveryID
                // echoes the parameter, so the Delivery_CustAccount relation still finds its
                // parent row.
                commandstruct.CommandText = "SELECT  @DeliveryID AS DeliveryID, '' AS Customer_ID, 0 AS UpAmount, 0 AS CurrentAmount, 0 AS Payment, 0 AS DjAmount, 0 AS SumAmount, 0 AS YsAmount, 0 AS ChargeAmount,GetDate() AS SaveDate, CAST(0 AS BIT) AS IsPrintCustAccount";
                commandstruct.CommandType = CommandType.Text;
                commandstruct.Parameters = pars;

                dtRelut = da.ExecuteQueryDataTable(commandstruct);
            }

            return dtRelut;
        }

        /// <summary>
        /// 获取出货单表记录
        /// </summary>
        /// <param name="deliveryID"></param>
        /// <returns></returns>
        private DataTable GetDeliveryInfo(string deliveryID)
        {
            // Returns every column of the Delivery row for the id; the only caller reads Rows[0]
            // and so relies on a matching row.
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[] { 
                da.AddParameter("@deliveryID", DataAccess.DataType.Char)
            };
            pars[0].Value = deliveryID;

            DataAccess.CommandStruct commandstruct = new DataAccess.CommandStruct();
            commandstruct.CommandText = @"SELECT * FROM Delivery WHERE DeliveryID = @deliveryID";
            commandstruct.CommandType = CommandType.Text;
            commandstruct.Parameters = pars;

            
            DataTable dtDelivery = da.ExecuteQueryDataTable(commandstruct);

            return dtDelivery;
        }

        /// <summary>
        /// 取得费用金额
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <param name="dateBegin"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        private decimal GetChargeAmount(string customer_ID, DateTime dateBegin, DateTime dateEnd)
        {
            // Sums the vCustomerAccount entries of the fixed Type value for the customer, over the
            // window after dateBegin up to and including dateEnd. SUM over no rows gives NULL,
            // which arrives as DBNull and leaves the result at 0.
            decimal result = 0;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT SUM(Amount) AS ChargeAmount");
            sb.AppendLine("FROM vCustomerAccount");
            sb.AppendLine("WHERE Type = '费用'");
            sb.AppendLine("AND Customer_ID = @Customer_ID");
            sb.AppendLine("AND BillDate > @DateBegin AND BillDate <= @DateEnd");
                
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[] { 
                da.AddParameter("@Customer_ID", DataAccess.DataType.Char),
                da.AddParameter("@DateBegin", DataAccess.DataType.DateTime),
                da.AddParameter("@DateEnd", DataAccess.DataType.DateTime)
            };
            pars[0].Value = customer_ID;
            pars[1].Value = dateBegin;
            pars[2].Value = dateEnd;

            DataAccess.CommandStruct commandstruct = new DataAccess.CommandStruct();
            commandstruct.CommandText = sb.ToString();
            commandstruct.CommandType = CommandType.Text;
            commandstruct.Parameters = pars;

            object obj = da.ExecuteScalar(commandstruct);
            if ( (obj != null) && (obj != DBNull.Value) )
            {
                // decimal.Parse and the ToString before it both use the current culture, so the
                // value survives the trip through text.
                result = decimal.Parse(obj.ToString());
            }

            return result;
        }

        /// <summary>
        /// 通过出货单ID，获取该出货单上的箱号(wms中单据Delivery时,赋值用)
        /// </summary>
        /// <param name="deliveryId"></param>
        public string GetCartonIDByDeliveryID(string deliveryId)
        {
            // ExecuteScalar gives null when no bill matches and DBNull when CartonID is NULL. Both
            // become an empty string, so a caller cannot tell a missing bill from one without a
            // carton.
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[] { 
                                da.AddParameter("@DeliveryId", DataAccess.DataType.Char)
                            };
            pars[0].Value = deliveryId;

            DataAccess.CommandStruct commandstruct = new DataAccess.CommandStruct();
            commandstruct.CommandText = "SELECT CartonID FROM Delivery WHERE DeliveryID=@DeliveryID";
            commandstruct.CommandType = CommandType.Text;
            commandstruct.Parameters = pars;

            object obj = da.ExecuteScalar(commandstruct);
            if (obj == DBNull.Value || obj==null)
                return string.Empty;

            return obj.ToString();

        }

        /// <summary>
        /// 获取渠道商和直营门店收货仓库
        /// </summary>
        /// <returns></returns>
        public static DataSet GetReceiptUnit(string channelID)
        {
            // A recursive CTE: the anchor takes the customers whose ParentChannelID is the given
            // channel, and each step adds customers whose parent is already in the set.
            // RootNodeCTEDown therefore holds all descendants but not the channel itself; for
            // example, channel C0 with child C1 and grandchild C2 yields C1 and C2. SQL Server
            // stops recursion at 100 levels by default, so a loop in the parent links ends in an
            // error.
            System.Text.StringBuilder builder = new StringBuilder();
            builder.AppendLine("With RootNodeCTEDown(Customer_id, ParentChannelID) ");
            builder.AppendLine("As ");
            builder.AppendLine("( ");
            builder.AppendLine("SELECT Customer_id, ParentChannelID FROM Customer WHERE ParentChannelID = @ChannelID");
            builder.AppendLine("UNION ALL");
            builder.AppendLine("SELECT ct.Customer_id, ct.ParentChannelID FROM RootNodeCTEDown");
            builder.AppendLine("     INNER JOIN Customer ct  ON RootNodeCTEDown.Customer_id = ct.ParentChannelID");
            builder.AppendLine(") ");
            // Both unit kinds share one column layout. UnitType 1 rows are the descendant
            // customers, and UnitType 2 rows are the warehouses whose ChannelID is one of those
            // customers. Warehouses of the channel itself are not included, since the channel is
            // not in the CTE.
            builder.AppendLine("SELECT 1 AS UnitType, Customer_ID AS UnitID, Abbrev AS UnitAbv, Customer_Na AS UnitName");
            builder.AppendLine("FROM Customer");
            builder.AppendLine("WHERE Customer_ID IN (SELECT Customer_ID FROM RootNodeCTEDown)");
            builder.AppendLine("UNION ALL");
            builder.AppendLine("SELECT 2 AS UnitType, Warehouse_No AS UnitID, Warehouse_Na AS UnitAbv, Warehouse_Na AS UnitName");
            builder.AppendLine("FROM Warehouse");
            builder.AppendLine("WHERE ChannelID IN (SELECT Customer_ID FROM RootNodeCTEDown)");

            DataAccess dataAccess = new DataAccess();

            IDataParameter[] pars = new IDataParameter[] 
            { 
                dataAccess.AddParameter("@ChannelID", DataAccess.DataType.Char)
            };

            pars[0].Value = channelID;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();

            cs.CommandText = builder.ToString();
            cs.Parameters = pars;
            cs.CommandType = CommandType.Text;

            // The method is static because it uses only a local DataAccess; the result is the
            // DataSet of the single query, with the units in its first table.
            return dataAccess.ExecuteQueryDataSet(cs);
        }

    }
}
