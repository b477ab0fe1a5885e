/*
 * Saves, lists, loads and posts shop delivery notices by running stored procedures through
 * DataAccess. A save queues commands that create three uniquely named global temporary tables,
 * fill them with the header row, the goods lines and the size lines, and then call a master
 * procedure that reads all three. ExecuteTran then runs the whole queue. The read methods map
 * DataTable rows onto ShopDeliveryNotice, BillDetail3 and BillDetail2 objects. Posting either
 * hands the bill to PostBillBusiness.Post or runs an unpost procedure inside its own transaction.
 * The class holds no fields: each method creates its own DataAccess.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using Dorvitec.Io;
using Dorvitec.DB;
using LorsaTix.Base;
using LorsaTix.Filter;

namespace LorsaTix
{
    /// <summary>
    /// Stateless business class: every method builds its own DataAccess and parameters, so
    /// instances can be created freely per call.
    /// </summary>
    public class ShopDeliveryNoticeBusiness
    {

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="shopDeliveryNotice"></param>
        /// <returns></returns>
        public string SaveShopDeliveryNotice(ShopDeliveryNotice shopDeliveryNotice)
        {
            // Bill state code sent as @billState to both the header insert and the master
            // procedure: 1 for Added, 2 for Modified, 3 for Deleted.
            int iBillState;

            // Only the three edit states reach the database. Any other state returns before a
            // DataAccess is created, so nothing is queued or run.
            switch (shopDeliveryNotice.ObjectState)
            {
                case ObjectState.Added:
                    iBillState = 1;
                    break;
                case ObjectState.Modified:
                    iBillState = 2;
                    break;
                case ObjectState.Deleted:
                    iBillState = 3;
                    break;
                default:
                    // For a notice with no pending change, the caller gets back the NoticeId it
                    // passed in, unchanged.
                    return shopDeliveryNotice.NoticeId;
            }

            // One DataAccess instance builds every parameter and then runs the whole queue, so all
            // commands go through the same object.
            DataAccess dataAccess = new DataAccess();

            // Queue of CommandStruct items handed to ExecuteTran in insertion order. The order
            // matters: the tables are created first, then filled, and the master procedure that
            // reads them comes last.
            ArrayList sqlList = new ArrayList();

            // The "##" prefix makes these SQL Server global temporary tables, visible across
            // sessions. A fresh GUID with the dashes stripped (32 hex digits) gives each save its
            // own names, so concurrent saves do not share tables. temptableName holds the goods
            // lines, temptableName2 the size lines and temptableName4 the header.
            string temptableName = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string temptableName2 = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string temptableName4 = "##" + Guid.NewGuid().ToString().Replace("-", "");

            #region 创建临时表

            // Creates the goods-line table that pn_GenericInsertGoodsTable fills below and
            // pn_SaveShopDeliveryNotice later reads as @tmpTable2.
            IDataParameter[] parametersTemptable = new IDataParameter[1];
            parametersTemptable[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            parametersTemptable[0].Value = temptableName;
            DataAccess.CommandStruct csTemptable = new DataAccess.CommandStruct();
            csTemptable.CommandText = "pn_CreateDetailTable2";
            csTemptable.Parameters = parametersTemptable;
            csTemptable.CommandType = CommandType.StoredProcedure;
            sqlList.Add(csTemptable);

            // Creates the size-line table that pn_GenericInsertDetailTable fills and the master
            // procedure reads as @tmpTable3.
            IDataParameter[] parametersTemptable2 = new IDataParameter[1];
            parametersTemptable2[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            parametersTemptable2[0].Value = temptableName2;
            DataAccess.CommandStruct csTemptable2 = new DataAccess.CommandStruct();
            csTemptable2.CommandText = "pn_CreateDetailTable3";
            csTemptable2.Parameters = parametersTemptable2;
            csTemptable2.CommandType = CommandType.StoredProcedure;
            sqlList.Add(csTemptable2);

            // Creates the header table passed as @tmpGeneric, both to the header insert and to the
            // master procedure.
            IDataParameter[] parametersTemptable4 = new IDataParameter[1];
            parametersTemptable4[0] = dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            parametersTemptable4[0].Value = temptableName4;
            DataAccess.CommandStruct csTemptable4 = new DataAccess.CommandStruct();
            csTemptable4.CommandText = "pn_CreateShopDeliveryNoticeTable";
            csTemptable4.Parameters = parametersTemptable4;
            csTemptable4.CommandType = CommandType.StoredProcedure;
            sqlList.Add(csTemptable4);

            #endregion

            #region 保存单据详细表goods

            // Queues the notice header into temptableName4. This runs for every state including
            // Deleted, so the master procedure always has the NoticeId and bill state to act on.
            IDataParameter[] parametersDetail5 = new IDataParameter[11];
            parametersDetail5[0] = dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            parametersDetail5[0].Value = temptableName4;
            parametersDetail5[1] = dataAccess.AddParameter("@billState", DataAccess.DataType.adInteger);
            parametersDetail5[1].Value = iBillState;
            parametersDetail5[2] = dataAccess.AddParameter("@type", DataAccess.DataType.adInteger);
            // @type is fixed at 1 here and in the master parameters; both must match.
            parametersDetail5[2].Value = 1;
            parametersDetail5[3] = dataAccess.AddParameter("@NoticeId", DataAccess.DataType.adChar);
            parametersDetail5[3].Value = shopDeliveryNotice.NoticeId;
            parametersDetail5[4] = dataAccess.AddParameter("@manualId", DataAccess.DataType.adChar);
            parametersDetail5[4].Value = shopDeliveryNotice.ManualId;
            parametersDetail5[5] = dataAccess.AddParameter("@customerId", DataAccess.DataType.adChar);
            parametersDetail5[5].Value = shopDeliveryNotice.CustomerId;
            parametersDetail5[6] = dataAccess.AddParameter("@customerId2", DataAccess.DataType.adChar);
            parametersDetail5[6].Value = shopDeliveryNotice.CustomerId2;
            parametersDetail5[7] = dataAccess.AddParameter("@NoticeDate", DataAccess.DataType.adDBTimeStamp);
            // A NoticeDate at or before DateTime.MinValue counts as unset, and the parameter's
            // Value is not assigned. InputDate below follows the same rule.
            if (!(shopDeliveryNotice.NoticeDate <= DateTime.MinValue)) parametersDetail5[7].Value = shopDeliveryNotice.NoticeDate;
            parametersDetail5[8] = dataAccess.AddParameter("@remark", DataAccess.DataType.adChar);
            parametersDetail5[8].Value = shopDeliveryNotice.Remark;
            parametersDetail5[9] = dataAccess.AddParameter("@operator", DataAccess.DataType.adChar);
            parametersDetail5[9].Value = shopDeliveryNotice.UserId;
            parametersDetail5[10] = dataAccess.AddParameter("@inputDate", DataAccess.DataType.adDBTimeStamp);
            if (!(shopDeliveryNotice.InputDate <= DateTime.MinValue)) parametersDetail5[10].Value = shopDeliveryNotice.InputDate;
            DataAccess.CommandStruct csDetail5 = new DataAccess.CommandStruct();
            csDetail5.CommandText = "pn_InsertShopDeliveryNoticeTable";
            csDetail5.Parameters = parametersDetail5;
            csDetail5.CommandType = CommandType.StoredProcedure;
            sqlList.Add(csDetail5);

            // A deleted notice queues no goods or size lines, so their temp tables stay empty and
            // only the header reaches the master procedure.
            if (iBillState != 3)
            {
                // Each BillDetail3 becomes one pn_GenericInsertGoodsTable call that appends a row
                // to temptableName.
                foreach (BillDetail3 bd3 in shopDeliveryNotice.BillDetail3)
                {
                    // Null entries in the array are skipped instead of queued.
                    if (bd3 == null)
                        continue;

                    // A new parameter array is built per line because each CommandStruct keeps its
                    // own Parameters reference until ExecuteTran runs.
                    IDataParameter[] parametersDetail3 = new IDataParameter[11];
                    parametersDetail3[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                    parametersDetail3[0].Value = temptableName;
                    parametersDetail3[1] = dataAccess.AddParameter("@saveState", DataAccess.DataType.adInteger);

                    // @saveState is the line's own edit state, separate from the header's bill
                    // state, so a modified notice can carry added, modified and deleted lines
                    // together.
                    switch (bd3.ObjectState)
                    {
                        case ObjectState.Added:
                            parametersDetail3[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            parametersDetail3[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            parametersDetail3[1].Value = 3;
                            break;
                        // The continue applies to the foreach. A line in any other state is
                        // dropped without being queued, so the 0 written just before it is never
                        // sent.
                        default:
                            parametersDetail3[1].Value = 0;
                            continue;
                    }

                    parametersDetail3[2] = dataAccess.AddParameter("@autoId", DataAccess.DataType.adInteger);
                    parametersDetail3[2].Value = bd3.AutoId;
                    parametersDetail3[3] = dataAccess.AddParameter("@billId", DataAccess.DataType.adChar);
                    // The bill id comes from the header, not from bd3, so every queued line is
                    // tied to the notice being saved.
                    parametersDetail3[3].Value = shopDeliveryNotice.NoticeId;
                    parametersDetail3[4] = dataAccess.AddParameter("@detailId", DataAccess.DataType.adChar);
                    parametersDetail3[4].Value = bd3.DetailId;
                    parametersDetail3[5] = dataAccess.AddParameter("@goodsId", DataAccess.DataType.adChar);
                    parametersDetail3[5].Value = bd3.GoodsId;
                    parametersDetail3[6] = dataAccess.AddParameter("@quantity", DataAccess.DataType.adInteger);
                    // The line's Number property is sent as @quantity.
                    parametersDetail3[6].Value = bd3.Number;
                    parametersDetail3[7] = dataAccess.AddParameter("@retailPrice", DataAccess.DataType.adDecimal);
                    parametersDetail3[7].Value = bd3.RetailPrice;
                    parametersDetail3[8] = dataAccess.AddParameter("@balancePrice", DataAccess.DataType.adDecimal);
                    parametersDetail3[8].Value = bd3.BalancePrice;
                    parametersDetail3[9] = dataAccess.AddParameter("@factPrice", DataAccess.DataType.adDecimal);
                    parametersDetail3[9].Value = bd3.FactPrice;
                    parametersDetail3[10] = dataAccess.AddParameter("@discount", DataAccess.DataType.adDecimal);
                    parametersDetail3[10].Value = bd3.Discount;
                    DataAccess.CommandStruct csDetail3 = new DataAccess.CommandStruct();
                    csDetail3.CommandText = "pn_GenericInsertGoodsTable";
                    csDetail3.CommandType = CommandType.StoredProcedure;
                    csDetail3.Parameters = parametersDetail3;
                    sqlList.Add(csDetail3);
                }
            }

            #endregion

            #region 保存单据详细表detail

            // Same Deleted rule as the goods loop: no size lines are queued for a bill-level
            // delete.
            if (iBillState != 3)
            {
                // Each BillDetail2 becomes one pn_GenericInsertDetailTable call into
                // temptableName2, with the same null skip and per-line save state as the goods
                // loop.
                foreach (BillDetail2 bd2 in shopDeliveryNotice.BillDetail2)
                {
                    if (bd2 == null)
                        continue;

                    IDataParameter[] parametersDetail2 = new IDataParameter[7];
                    parametersDetail2[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                    parametersDetail2[0].Value = temptableName2;
                    parametersDetail2[1] = dataAccess.AddParameter("@saveState", DataAccess.DataType.adInteger);

                    switch (bd2.ObjectState)
                    {
                        case ObjectState.Added:
                            parametersDetail2[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            parametersDetail2[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            parametersDetail2[1].Value = 3;
                            break;
                        default:
                            parametersDetail2[1].Value = 0;
                            // As in the goods loop, continue skips this line entirely, so
                            // unchanged size lines are never queued.
                            continue;
                    }

                    parametersDetail2[2] = dataAccess.AddParameter("@autoId", DataAccess.DataType.adInteger);
                    parametersDetail2[2].Value = bd2.AutoId;
                    parametersDetail2[3] = dataAccess.AddParameter("@detailId", DataAccess.DataType.adChar);
                    parametersDetail2[3].Value = bd2.DetailId;
                    parametersDetail2[4] = dataAccess.AddParameter("@colorId", DataAccess.DataType.adChar);
                    parametersDetail2[4].Value = bd2.ColorId;
                    parametersDetail2[5] = dataAccess.AddParameter("@goodsLong", DataAccess.DataType.adChar);
                    parametersDetail2[5].Value = bd2.GoodsLong;

                    // Joins the per-size quantities into one comma-separated string. For example,
                    // SizeNumber {3, 0, 5} first builds ",3,0,5", and the leading comma is then
                    // cut to give "3,0,5". An empty array leaves "".
                    string numbers = "";
                    for (int i = 0; i < bd2.SizeNumber.Length; i++)
                    {
                        numbers += "," + bd2.SizeNumber[i].ToString();
                    }
                    if (!numbers.Equals(""))
                        numbers = numbers.Substring(1);

                    parametersDetail2[6] = dataAccess.AddParameter("@numbers", DataAccess.DataType.adChar);
                    parametersDetail2[6].Value = numbers;
                    DataAccess.CommandStruct csDetail2 = new DataAccess.CommandStruct();
                    csDetail2.CommandText = "pn_GenericInsertDetailTable";
                    csDetail2.CommandType = CommandType.StoredProcedure;
                    csDetail2.Parameters = parametersDetail2;
                    sqlList.Add(csDetail2);
                }
            }
            #endregion

            #region 保存单据总表master

            // The master call is queued last so it runs after all three temp tables are filled. It
            // receives every table name and returns the resulting bill id through @maxBillId.
            IDataParameter maxBillId = null;
            IDataParameter[] parametersMaster = new IDataParameter[6];
            parametersMaster[0] = dataAccess.AddParameter("@billState", DataAccess.DataType.adInteger);
            parametersMaster[0].Value = iBillState;
            parametersMaster[1] = dataAccess.AddParameter("@type", DataAccess.DataType.adInteger);
            parametersMaster[1].Value = 1;
            parametersMaster[2] = dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            parametersMaster[2].Value = temptableName4;
            parametersMaster[3] = dataAccess.AddParameter("@tmpTable2", DataAccess.DataType.adChar);
            parametersMaster[3].Value = temptableName;
            parametersMaster[4] = dataAccess.AddParameter("@tmpTable3", DataAccess.DataType.adChar);
            parametersMaster[4].Value = temptableName2;
            // Output parameter sized to 20 characters. Keeping the reference in maxBillId lets the
            // value be read after ExecuteTran has run.
            parametersMaster[5] = dataAccess.AddParameter("@maxBillId", DataAccess.DataType.adChar, 20);
            parametersMaster[5].Direction = ParameterDirection.Output;
            maxBillId = parametersMaster[5];
            DataAccess.CommandStruct csMaster = new DataAccess.CommandStruct();
            csMaster.CommandText = "pn_SaveShopDeliveryNotice";
            csMaster.Parameters = parametersMaster;
            csMaster.CommandType = CommandType.StoredProcedure;
            sqlList.Add(csMaster);

            #endregion

            // Logs the procedure names in queue order, such as
            // "pn_CreateDetailTable2,pn_CreateDetailTable3,...". The queue always holds at least
            // the five fixed commands, so the joined string always starts with a comma for
            // Substring(1) to drop.
            if (GlobalResource.IoLogDB)
            {
                string commands = "";
                foreach (DataAccess.CommandStruct cs in sqlList)
                    commands += "," + cs.CommandText;
                commands = commands.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程" + commands + "。");

            }
            // Runs every queued command; no result is read before this call returns.
            dataAccess.ExecuteTran(sqlList);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行SaveShopDeliveryNotice(shopDeliveryNotice:object)。");
            // A delete returns the caller's NoticeId. Other states return the id the master
            // procedure wrote to @maxBillId.
            if (iBillState == 3) return shopDeliveryNotice.NoticeId;
            return maxBillId.Value.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// a'b becomes a''b.
        /// </summary>
        private static string SqlText(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 自动生成Sql语句中的where部分
        /// </summary>
        /// <returns></returns>
        private string ParseFilter(ShopDeliveryNoticeFilter filter)
        {
            // Reusable pieces of SQL text. A like condition becomes "column like '%value%'", a
            // substring match; date bounds become "column>='...'" or "column<='...'".
            string filterOperatorLike = " like '%";
            string filterOperatorLikeEnd = "%'";
            string filterOperatorEqual = "=";
            string filterOperatorLargeThan = ">";
            string filterOperatorSmallThan = "<";
            string filterStringMark = "'";

            // Starts empty, and every condition appends text that begins with " AND ". The result
            // is therefore either "" (no filter) or a chain such as " AND NoticeId like '%A01%'
            // AND posted=1".
            string where = "";
            // Limits rows by the user's RightCust entries. A notice matches if the user has a row
            // for its customerId, or a row whose Customer_id is the literal '全部', which matches
            // every notice for that user.
            if (!String.IsNullOrEmpty(filter.UserNo))
            {
                where += " AND (EXISTS (SELECT * FROM RightCust WHERE Customer_id=customerId AND UserNo='" + SqlText(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightCust WHERE Customer_id='全部' AND UserNo='" + SqlText(filter.UserNo) + "'))";
            }
            // Each string criterion is applied only when it is neither null nor empty. Most use a
            // substring like match on the escaped value.
            if (filter.NoticeId != null)
                if (!filter.NoticeId.Equals(""))
                    where += " AND NoticeId" + filterOperatorLike + SqlText(filter.NoticeId) + filterOperatorLikeEnd;
            if (filter.Shop2 != null)
                if (!filter.Shop2.Equals(""))
                    where += " AND customerId2" + filterOperatorLike + SqlText(filter.Shop2) + filterOperatorLikeEnd;
            if (filter.Shop2Abbrev != null)
                if (!filter.Shop2Abbrev.Equals(""))
                    where += " AND customerAbbrev2" + filterOperatorLike + SqlText(filter.Shop2Abbrev) + filterOperatorLikeEnd;
            // Shop is the one text criterion that uses exact equality on customerId instead of a
            // like match.
            if (filter.Shop != null)
                if (!filter.Shop.Equals(""))
                    where += " AND customerId='" + SqlText(filter.Shop) + "'";
            if (filter.ShopAbbrev != null)
                if (!filter.ShopAbbrev.Equals(""))
                    where += " AND customerAbbrev" + filterOperatorLike + SqlText(filter.ShopAbbrev) + filterOperatorLikeEnd;
            // Dates at or before DateTime.MinValue mean no bound. Set bounds are inclusive and
            // formatted as yyyy-MM-dd, with no time part.
            if (filter.BeginDate > DateTime.MinValue)
                where += " AND NoticeDate" + filterOperatorLargeThan + filterOperatorEqual + filterStringMark + filter.BeginDate.ToString("yyyy-MM-dd") + filterStringMark;
            if (filter.EndDate > DateTime.MinValue)
                where += " AND NoticeDate" + filterOperatorSmallThan + filterOperatorEqual + filterStringMark + filter.EndDate.ToString("yyyy-MM-dd") + filterStringMark;
            if (filter.MakerId != null)
                if (!filter.MakerId.Equals(""))
                    where += " AND userId" + filterOperatorLike + SqlText(filter.MakerId) + filterOperatorLikeEnd;
            if (filter.MakerName != null)
                if (!filter.MakerName.Equals(""))
                    where += " AND userName" + filterOperatorLike + SqlText(filter.MakerName) + filterOperatorLikeEnd;
            if (filter.Remark != null)
                if (!filter.Remark.Equals(""))
                    where += " AND remark" + filterOperatorLike + SqlText(filter.Remark) + filterOperatorLikeEnd;
            // Posted adds posted=1, Unposted adds posted<>1, and any other PostState value adds
            // nothing, so both kinds are returned.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    where += " AND posted=1";
                    break;
                case PostState.Unposted:
                    where += " AND posted<>1";
                    break;
            }
            // The posted-date and input-date ranges follow the same inclusive,
            // MinValue-means-unset rule as the notice date.
            if (filter.BeginPostedDate > DateTime.MinValue)
                where += " AND postedDate" + filterOperatorLargeThan + filterOperatorEqual + filterStringMark + filter.BeginPostedDate.ToString("yyyy-MM-dd") + filterStringMark;
            if (filter.EndPostedDate > DateTime.MinValue)
                where += " AND postedDate" + filterOperatorSmallThan + filterOperatorEqual + filterStringMark + filter.EndPostedDate.ToString("yyyy-MM-dd") + filterStringMark;
            if (filter.BeginInputDate > DateTime.MinValue)
                where += " AND inputDate" + filterOperatorLargeThan + filterOperatorEqual + filterStringMark + filter.BeginInputDate.ToString("yyyy-MM-dd") + filterStringMark;
            if (filter.EndInputDate > DateTime.MinValue)
                where += " AND inputDate" + filterOperatorSmallThan + filterOperatorEqual + filterStringMark + filter.EndInputDate.ToString("yyyy-MM-dd") + filterStringMark;
            if (filter.PostedUser != null)
                if (!filter.PostedUser.Equals(""))
                    where += " AND postedUser" + filterOperatorLike + SqlText(filter.PostedUser) + filterOperatorLikeEnd;
            if (filter.PostedUserName != null)
                if (!filter.PostedUserName.Equals(""))
                    where += " AND postedUserName" + filterOperatorLike + SqlText(filter.PostedUserName) + filterOperatorLikeEnd;
            if (filter.ManualId != null)
                if (!filter.ManualId.Equals(""))
                    where += " AND manualId" + filterOperatorLike + SqlText(filter.ManualId) + filterOperatorLikeEnd;
            // Goods_No is a goods column, so this criterion matches notices by the goods on their
            // lines.
            if (filter.GoodsNo != null)
                if (!filter.GoodsNo.Equals(""))
                    where += " AND Goods_No" + filterOperatorLike + SqlText(filter.GoodsNo) + filterOperatorLikeEnd;
            // The fragment is sent unchanged as the @filter parameter of
            // pn_GetShopDeliveryNoticeList.
            return where;
        }

        /// <summary>
        /// Lists notices between an in-shop and an out-shop through
        /// pn_GetShopDeliveryNoticeListForShopDelivery and maps each row to a header-only
        /// ShopDeliveryNotice, with no line arrays filled.
        /// </summary>
        public ShopDeliveryNotice[] GetShopDeliveryNoticeListForShopDelivery(string tinshop, string toutshop)
        {

            // Starts as a zero-length array, so a query with no rows returns an empty array, never
            // null.
            ShopDeliveryNotice[] _ShopDeliveryNotices = new ShopDeliveryNotice[0];
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@tinshop", DataAccess.DataType.adChar);
            parameters[0].Value = tinshop;
            parameters[1] = dataAccess.AddParameter("@toutshop", DataAccess.DataType.adChar);
            parameters[1].Value = toutshop;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopDeliveryNoticeListForShopDelivery";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopDeliveryNoticeListForShopDelivery(...)。");
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cs);
            // One object is created per row, in the order the procedure returns the rows.
            if (!(dataTable.Rows.Count < 1))
            {
                _ShopDeliveryNotices = new ShopDeliveryNotice[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    _ShopDeliveryNotices[i] = new ShopDeliveryNotice();
                    _ShopDeliveryNotices[i].NoticeId = dataTable.Rows[i]["NoticeId"].ToString();
                    // Date columns are read only when not DBNull. The value is parsed from its
                    // string form, and if parsing fails TryParse stores DateTime.MinValue.
                    if (dataTable.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime _NoticeDate = _ShopDeliveryNotices[i].NoticeDate;
                        DateTime.TryParse(dataTable.Rows[i]["NoticeDate"].ToString(), out _NoticeDate);
                        _ShopDeliveryNotices[i].NoticeDate = _NoticeDate;
                    }
                    _ShopDeliveryNotices[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    _ShopDeliveryNotices[i].UserId = dataTable.Rows[i]["userId"].ToString();
                    _ShopDeliveryNotices[i].Remark = dataTable.Rows[i]["remark"].ToString();
                    // posted is converted through its string form with bool.Parse, so the column
                    // text must read True or False; DBNull becomes false.
                    _ShopDeliveryNotices[i].Posted = dataTable.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["posted"].ToString()) : false;
                    if (dataTable.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime _PostedDate = _ShopDeliveryNotices[i].PostedDate;
                        // The indexer uses "PostedDate" while the DBNull check uses "postedDate".
                        // DataRow column lookup falls back to a case-insensitive match, so both
                        // reach the same column, and "InputDate" works the same way.
                        DateTime.TryParse(dataTable.Rows[i]["PostedDate"].ToString(), out _PostedDate);
                        _ShopDeliveryNotices[i].PostedDate = _PostedDate;
                    }
                    _ShopDeliveryNotices[i].PostedUser = dataTable.Rows[i]["postedUser"].ToString();
                    if (dataTable.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime _InputDate = _ShopDeliveryNotices[i].InputDate;
                        DateTime.TryParse(dataTable.Rows[i]["InputDate"].ToString(), out _InputDate);
                        _ShopDeliveryNotices[i].InputDate = _InputDate;
                    }
                    _ShopDeliveryNotices[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    _ShopDeliveryNotices[i].UserName = dataTable.Rows[i]["userName"].ToString();
                    _ShopDeliveryNotices[i].CustomerAbbrev = dataTable.Rows[i]["customerAbbrev"].ToString();
                    _ShopDeliveryNotices[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                    // This list also fills the second customer's id and abbreviation, which
                    // GetShopDeliveryNoticeList does not read.
                    _ShopDeliveryNotices[i].CustomerId2 = dataTable.Rows[i]["customerId2"].ToString();
                    _ShopDeliveryNotices[i].CustomerAbbrev2 = dataTable.Rows[i]["customerAbbrev2"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryNoticeListForShopDelivery(...)。");
            return _ShopDeliveryNotices;
        }

        /// <summary>
        /// 获取ShopDeliveryNotice对象
        /// </summary>
        /// <returns></returns>
        public ShopDeliveryNotice[] GetShopDeliveryNoticeList(ShopDeliveryNoticeFilter filter)
        {

            // Lists notices matching a filter by passing ParseFilter's WHERE fragment to
            // pn_GetShopDeliveryNoticeList. A query with no rows returns an empty array.
            ShopDeliveryNotice[] _ShopDeliveryNotices = new ShopDeliveryNotice[0];
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@filter", DataAccess.DataType.adChar);
            // The filter is sent as one text parameter holding SQL conditions, not as separate
            // typed parameters.
            parameters[0].Value = ParseFilter(filter);
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopDeliveryNoticeList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopDeliveryNoticeList(ShopDeliveryNoticeFilter:" + filter.ToString() + ")。");
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cs);
            if (!(dataTable.Rows.Count < 1))
            {
                _ShopDeliveryNotices = new ShopDeliveryNotice[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    _ShopDeliveryNotices[i] = new ShopDeliveryNotice();
                    _ShopDeliveryNotices[i].NoticeId = dataTable.Rows[i]["NoticeId"].ToString();
                    if (dataTable.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime _NoticeDate = _ShopDeliveryNotices[i].NoticeDate;
                        DateTime.TryParse(dataTable.Rows[i]["NoticeDate"].ToString(), out _NoticeDate);
                        _ShopDeliveryNotices[i].NoticeDate = _NoticeDate;
                    }
                    // The field mapping matches the ForShopDelivery lists except that CustomerId2
                    // and CustomerAbbrev2 are not set here.
                    _ShopDeliveryNotices[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    _ShopDeliveryNotices[i].UserId = dataTable.Rows[i]["userId"].ToString();
                    _ShopDeliveryNotices[i].Remark = dataTable.Rows[i]["remark"].ToString();
                    _ShopDeliveryNotices[i].Posted = dataTable.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["posted"].ToString()) : false;
                    if (dataTable.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime _PostedDate = _ShopDeliveryNotices[i].PostedDate;
                        DateTime.TryParse(dataTable.Rows[i]["PostedDate"].ToString(), out _PostedDate);
                        _ShopDeliveryNotices[i].PostedDate = _PostedDate;
                    }
                    _ShopDeliveryNotices[i].PostedUser = dataTable.Rows[i]["postedUser"].ToString();
                    if (dataTable.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime _InputDate = _ShopDeliveryNotices[i].InputDate;
                        DateTime.TryParse(dataTable.Rows[i]["InputDate"].ToString(), out _InputDate);
                        _ShopDeliveryNotices[i].InputDate = _InputDate;
                    }
                    _ShopDeliveryNotices[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    _ShopDeliveryNotices[i].UserName = dataTable.Rows[i]["userName"].ToString();
                    _ShopDeliveryNotices[i].CustomerAbbrev = dataTable.Rows[i]["customerAbbrev"].ToString();
                    _ShopDeliveryNotices[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryNoticeList(filter:" + filter?.ToString() + ")。");
            return _ShopDeliveryNotices;
        }

        /// <summary>
        /// Loads one notice with its goods and size lines from a single procedure that returns
        /// three result sets: master at index 0, goods at index 1, sizes at index 2.
        /// </summary>
        public ShopDeliveryNotice GetShopDeliveryNoticeContainsDetail(string NoticeId)
        {
            ShopDeliveryNotice shopDeliveryNotice = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@NoticeId", DataAccess.DataType.adChar);
            parameters[0].Value = NoticeId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopDeliveryNoticeContainsDetail";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopDeliveryNoticeContainsDetail(@NoticeId:" + NoticeId + ")。");
            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);
            // The first result set holds the header. Only its first row is read.
            DataTable dtmaster = ds.Tables[0];

            // With no header row, shopDeliveryNotice stays null, and null is what the method
            // returns.
            if (!(dtmaster.Rows.Count < 1))
            {
                shopDeliveryNotice = new ShopDeliveryNotice();
                shopDeliveryNotice.NoticeId = dtmaster.Rows[0]["NoticeId"].ToString();
                if (dtmaster.Rows[0]["NoticeDate"] != DBNull.Value)
                {
                    DateTime NoticeDate = shopDeliveryNotice.NoticeDate;
                    DateTime.TryParse(dtmaster.Rows[0]["NoticeDate"].ToString(), out NoticeDate);
                    shopDeliveryNotice.NoticeDate = NoticeDate;
                }
                shopDeliveryNotice.CustomerId = dtmaster.Rows[0]["customerId"].ToString();
                shopDeliveryNotice.CustomerId2 = dtmaster.Rows[0]["customerId2"].ToString();
                shopDeliveryNotice.CustomerAbbrev = dtmaster.Rows[0]["customerAbbrev"].ToString();
                shopDeliveryNotice.CustomerAbbrev2 = dtmaster.Rows[0]["customerAbbrev2"].ToString();
                shopDeliveryNotice.UserId = dtmaster.Rows[0]["userId"].ToString();
                shopDeliveryNotice.Remark = dtmaster.Rows[0]["remark"].ToString();
                shopDeliveryNotice.Posted = dtmaster.Rows[0]["posted"] != DBNull.Value ? bool.Parse(dtmaster.Rows[0]["posted"].ToString()) : false;
                if (dtmaster.Rows[0]["postedDate"] != DBNull.Value)
                {
                    DateTime PostedDate = shopDeliveryNotice.PostedDate;
                    DateTime.TryParse(dtmaster.Rows[0]["PostedDate"].ToString(), out PostedDate);
                    shopDeliveryNotice.PostedDate = PostedDate;
                }
                shopDeliveryNotice.PostedUser = dtmaster.Rows[0]["postedUser"].ToString();
                if (dtmaster.Rows[0]["inputDate"] != DBNull.Value)
                {
                    DateTime InputDate = shopDeliveryNotice.InputDate;
                    DateTime.TryParse(dtmaster.Rows[0]["InputDate"].ToString(), out InputDate);
                    shopDeliveryNotice.InputDate = InputDate;
                }
                shopDeliveryNotice.ManualId = dtmaster.Rows[0]["manualId"].ToString();
                shopDeliveryNotice.UserName = dtmaster.Rows[0]["userName"].ToString();
                shopDeliveryNotice.PostedUserName = dtmaster.Rows[0]["postedUserName"].ToString();
            }

            // Each goods row becomes a BillDetail3 whose BillId is the requested NoticeId. Numeric
            // columns are set only when they are not DBNull, so missing values keep the object's
            // defaults.
            DataTable dtGoods = ds.Tables[1];
            if (!(dtGoods.Rows.Count < 1))
            {
                shopDeliveryNotice.BillDetail3 = new BillDetail3[dtGoods.Rows.Count];
                for (int i = 0; i < dtGoods.Rows.Count; i++)
                {
                    shopDeliveryNotice.BillDetail3[i] = new BillDetail3();
                    shopDeliveryNotice.BillDetail3[i].BillId = NoticeId;
                    shopDeliveryNotice.BillDetail3[i].SizeClass = dtGoods.Rows[i]["size_class"].ToString();
                    shopDeliveryNotice.BillDetail3[i].BillId = NoticeId;
                    shopDeliveryNotice.BillDetail3[i].DetailId = dtGoods.Rows[i]["detailId"].ToString();
                    shopDeliveryNotice.BillDetail3[i].GoodsId = dtGoods.Rows[i]["goodsId"].ToString();
                    shopDeliveryNotice.BillDetail3[i].GoodsName = dtGoods.Rows[i]["goodsName"].ToString();
                    if (dtGoods.Rows[i]["unitPrice"] != DBNull.Value)
                        shopDeliveryNotice.BillDetail3[i].UnitPrice = decimal.Parse(dtGoods.Rows[i]["unitPrice"].ToString());
                    if (dtGoods.Rows[i]["retailPrice"] != DBNull.Value)
                        shopDeliveryNotice.BillDetail3[i].RetailPrice = decimal.Parse(dtGoods.Rows[i]["retailPrice"].ToString());
                    if (dtGoods.Rows[i]["balancePrice"] != DBNull.Value)
                        shopDeliveryNotice.BillDetail3[i].BalancePrice = decimal.Parse(dtGoods.Rows[i]["balancePrice"].ToString());
                    if (dtGoods.Rows[i]["number"] != DBNull.Value)
                        shopDeliveryNotice.BillDetail3[i].Number = int.Parse(dtGoods.Rows[i]["number"].ToString());
                    // Pattern and Item are copied only when present, leaving the object's defaults
                    // otherwise.
                    if (dtGoods.Rows[i]["Pattern"] != DBNull.Value && dtGoods.Rows[i]["Pattern"] != null)
                        shopDeliveryNotice.BillDetail3[i].Pattern = dtGoods.Rows[i]["Pattern"].ToString();
                    if (dtGoods.Rows[i]["Item"] != DBNull.Value && dtGoods.Rows[i]["Item"] != null)
                        shopDeliveryNotice.BillDetail3[i].Item = dtGoods.Rows[i]["Item"].ToString();

                    if (dtGoods.Rows[i]["balancePrice2"] != DBNull.Value)
                        shopDeliveryNotice.BillDetail3[i].BalancePrice2 = decimal.Parse(dtGoods.Rows[i]["balancePrice2"].ToString());
                }
            }
            // The third result set holds one row per colour and length, with per-size quantities
            // in columns S1, S2 and so on.
            DataTable dtDetail = ds.Tables[2];
            // The number of size columns to read comes from GenericBusiness, so SizeNumber always
            // has that length regardless of what the row holds.
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
            if (!(dtDetail.Rows.Count < 1))
            {
                shopDeliveryNotice.BillDetail2 = new BillDetail2[dtDetail.Rows.Count];
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    shopDeliveryNotice.BillDetail2[i] = new BillDetail2();
                    if (dtDetail.Rows[i]["autoId"] != DBNull.Value)
                        shopDeliveryNotice.BillDetail2[i].AutoId = int.Parse(dtDetail.Rows[i]["autoId"].ToString());
                    shopDeliveryNotice.BillDetail2[i].BillId = NoticeId;
                    shopDeliveryNotice.BillDetail2[i].DetailId = dtDetail.Rows[i]["detailId"].ToString();
                    shopDeliveryNotice.BillDetail2[i].GoodsId = dtDetail.Rows[i]["goodsId"].ToString();
                    shopDeliveryNotice.BillDetail2[i].GoodsName = dtDetail.Rows[i]["goodsName"].ToString();
                    shopDeliveryNotice.BillDetail2[i].ColorId = dtDetail.Rows[i]["colorId"].ToString();
                    shopDeliveryNotice.BillDetail2[i].ColorName = dtDetail.Rows[i]["colorName"].ToString();
                    shopDeliveryNotice.BillDetail2[i].GoodsLong = dtDetail.Rows[i]["goodsLong"].ToString();
                    // Column Sj goes to SizeNumber[j - 1]. For example, with maxSizeCount 3,
                    // S1..S3 fill indices 0..2 and a DBNull size stays 0. This is the array that
                    // SaveShopDeliveryNotice joins back into a comma list.
                    shopDeliveryNotice.BillDetail2[i].SizeNumber = new int[maxSizeCount];
                    for (int j = 1; j <= maxSizeCount; j++)
                    {
                        if (dtDetail.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            shopDeliveryNotice.BillDetail2[i].SizeNumber[j - 1] = int.Parse(dtDetail.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行pn_GetShopDeliveryNoticeContainsDetail(NoticeId:" + NoticeId + ")。");
            // Returns null when the master set is empty; otherwise the notice, with line arrays
            // filled only where rows came back.
            return shopDeliveryNotice;
        }

        /// <summary>
        /// 过账
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="posted"></param>
        public void PostedShopDeliveryNotice(string billId, string postedUser, bool posted)
        {
            // Posting and unposting take different paths: posting goes through the shared
            // PostBillBusiness.Post, while unposting runs a dedicated procedure.
            if (posted)
            {
                // Passes the table and key names that Post works on (ToutShop, ShopTout,
                // ShopToutGoods, ShopToutDetail and their id columns), with the posting user and
                // today's date.
                PostBillBusiness.Post(billId, "ToutShop", "ShopTout", "ShopToutGoods", "ShopToutDetail",
                    "ShopToutID", "ShopToutGoodsID", postedUser, DateTime.Today, -1, 2,
                    true, true, "智能分公司", "店铺调出");
            }
            else
            {
                // Unposting manages its own connection and transaction instead of going through
                // ExecuteTran.
                DataAccess dataAccess = new DataAccess();
                bool isBeginTran = false;
                IDbTransaction tran = null;
                try
                {
                    // ManualConnection is set before the connection is opened and reset in
                    // finally, so this DataAccess instance returns to its normal mode afterwards.
                    dataAccess.ManualConnection = true;
                    dataAccess.Connection = dataAccess.NewConnection();
                    dataAccess.Connection.Open();
                    tran = dataAccess.Connection.BeginTransaction();
                    // The flag is set only once BeginTransaction has succeeded, so the catch rolls
                    // back only a transaction that exists.
                    isBeginTran = true;
                    IDataParameter[] parameters = new IDataParameter[3];
                    parameters[0] = dataAccess.AddParameter("@billId", DataAccess.DataType.adChar);
                    parameters[0].Value = billId;
                    parameters[1] = dataAccess.AddParameter("@postedUser", DataAccess.DataType.adChar);
                    parameters[1].Value = postedUser;
                    parameters[2] = dataAccess.AddParameter("@posted", DataAccess.DataType.adInteger);
                    // Inside this branch posted is false, so @posted is always sent as -1.
                    parameters[2].Value = posted ? 1 : -1;
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    cs.CommandText = "pn_PostedShopDeliveryNotice";
                    cs.CommandType = CommandType.StoredProcedure;
                    cs.Parameters = parameters;
                    // The command is bound to the open connection and transaction, so the commit
                    // or rollback below covers it.
                    dataAccess.NewCommand(cs, dataAccess.Connection, tran).ExecuteNonQuery();
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back when the transaction was started, then rethrows so the caller
                    // sees the failure.
                    if (isBeginTran) tran.Rollback();
                    throw ex;
                }
                finally
                {
                    // Runs on success and on failure, closing the manually opened connection.
                    dataAccess.Close();
                    dataAccess.ManualConnection = false;
                }
            }
        }

        /// <summary>
        /// 调出群组取调入数据,限制调出的机构
        /// </summary>
        /// <param name="tinshop"></param>
        /// <param name="toutshop"></param>
        /// <returns></returns>
        public ShopDeliveryNotice[] GetShopDeliveryNoticeListByCustomerGroupForShopDelivery(string tinshop, string toutshop)
        {
            // Same procedure and row mapping as GetShopDeliveryNoticeListForShopDelivery. When no
            // in-shop is given, it additionally drops rows whose second customer is not in the
            // out-shop's customer group.
            ShopDeliveryNotice[] _ShopDeliveryNotices = new ShopDeliveryNotice[0];
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@tinshop", DataAccess.DataType.adChar);
            parameters[0].Value = tinshop;
            parameters[1] = dataAccess.AddParameter("@toutshop", DataAccess.DataType.adChar);
            parameters[1].Value = toutshop;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopDeliveryNoticeListForShopDelivery";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopDeliveryNoticeListForShopDelivery(...)。");
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cs);
            #region 如果没指定调入店铺,则根据调出的分组来筛选
            // With an in-shop given, every row from the procedure is kept unchanged.
            if (string.IsNullOrEmpty(tinshop))
            {
                // Looks up the customers in toutshop's group; rows are checked against its
                // Customer_ID column.
                DataTable tableToutCustomGroup = CustomerBusiness.GetCustoemrByCustomerGroup(toutshop);
                // Select() returns an array copy of the rows, so removing rows from the table
                // inside this loop does not disturb the enumeration.
                foreach (DataRow dr in dataTable.Select())
                {
                    // A row is removed when its customerId2 has no match in the group. For
                    // example, with a group of S01 and S02, a row whose customerId2 is S03 is
                    // dropped.
                    if (tableToutCustomGroup.Select(string.Format("Customer_ID = '{0}'", dr["customerId2"].ToString())).Length == 0)
                    {
                        dataTable.Rows.Remove(dr);
                    }
                }
            } 
            #endregion
            // Only the rows left after filtering are mapped, so the result can be shorter than
            // what the procedure returned, or empty.
            if (!(dataTable.Rows.Count < 1))
            {
                _ShopDeliveryNotices = new ShopDeliveryNotice[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    _ShopDeliveryNotices[i] = new ShopDeliveryNotice();
                    _ShopDeliveryNotices[i].NoticeId = dataTable.Rows[i]["NoticeId"].ToString();
                    if (dataTable.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime _NoticeDate = _ShopDeliveryNotices[i].NoticeDate;
                        DateTime.TryParse(dataTable.Rows[i]["NoticeDate"].ToString(), out _NoticeDate);
                        _ShopDeliveryNotices[i].NoticeDate = _NoticeDate;
                    }
                    _ShopDeliveryNotices[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    _ShopDeliveryNotices[i].UserId = dataTable.Rows[i]["userId"].ToString();
                    _ShopDeliveryNotices[i].Remark = dataTable.Rows[i]["remark"].ToString();
                    _ShopDeliveryNotices[i].Posted = dataTable.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["posted"].ToString()) : false;
                    if (dataTable.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime _PostedDate = _ShopDeliveryNotices[i].PostedDate;
                        DateTime.TryParse(dataTable.Rows[i]["PostedDate"].ToString(), out _PostedDate);
                        _ShopDeliveryNotices[i].PostedDate = _PostedDate;
                    }
                    _ShopDeliveryNotices[i].PostedUser = dataTable.Rows[i]["postedUser"].ToString();
                    if (dataTable.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime _InputDate = _ShopDeliveryNotices[i].InputDate;
                        DateTime.TryParse(dataTable.Rows[i]["InputDate"].ToString(), out _InputDate);
                        _ShopDeliveryNotices[i].InputDate = _InputDate;
                    }
                    _ShopDeliveryNotices[i].ManualId = dataTable.Rows[i]["manualId"].ToString();
                    _ShopDeliveryNotices[i].UserName = dataTable.Rows[i]["userName"].ToString();
                    _ShopDeliveryNotices[i].CustomerAbbrev = dataTable.Rows[i]["customerAbbrev"].ToString();
                    _ShopDeliveryNotices[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                    _ShopDeliveryNotices[i].CustomerId2 = dataTable.Rows[i]["customerId2"].ToString();
                    _ShopDeliveryNotices[i].CustomerAbbrev2 = dataTable.Rows[i]["customerAbbrev2"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryNoticeListForShopDelivery(...)。");
            return _ShopDeliveryNotices;
        }
    }
}
