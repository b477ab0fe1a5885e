/*
 * Saves, reads, posts and prints shop return notices by calling SQL Server stored procedures
 * through DataAccess. A save stages the header and two kinds of detail lines into uniquely named
 * global temporary tables, then calls one save procedure that reads them. These commands are
 * queued and run as one transaction, and an optional second transaction links a PuReNotice row to
 * the saved id. The readers run a procedure and copy each result row into ShopReturnNotice,
 * BillDetail3 and BillDetail2 objects, checking DBNull before converting dates, numbers and flags.
 * ParseFilter turns a filter object into " AND ..." SQL clauses for GetShopReturnNoticeList,
 * posting runs in its own explicit transaction, and the print method returns five named, related
 * tables.
 */
using System;
using System.Data;
using Dorvitec.DB;
using Dorvitec.Io;
using System.Collections;
using LorsaTix.Base;
using LorsaTix.Filter;


namespace LorsaTix
{
    /// <summary>
    /// 提供退货通知单业务处理对象。
    /// </summary>
    public class ShopReturnNoticeBusiness
    {
        /// <summary>
        /// 保存（添加、修改）表到数据库中
        /// </summary>
        /// <param name="shopReturnNotice">ShopReturnNotice对象</param>
        /// <returns>String ShopReturnNoticeId</returns>
        public string SaveShopReturnNotice(ShopReturnNotice shopReturnNotice)
        {
            // saveState encodes the notice's ObjectState for the procedures: Added is 1, Modified
            // 2 and Deleted 3. The same value also decides which detail and PuReNotice commands
            // are queued below, and what the method returns.
            int saveState = 0;
            switch (shopReturnNotice.ObjectState)
            {
                case ObjectState.Added: saveState = 1; break;
                case ObjectState.Modified: saveState = 2; break;
                case ObjectState.Deleted: saveState = 3; break;
                // Any other state, such as an unchanged notice, returns the current NoticeId at
                // once. No temp tables are created and nothing reaches the database.
                default: return shopReturnNotice.NoticeId;
            }

            // One DataAccess builds every parameter and runs both transactions. cmds holds the
            // main transaction's commands in run order, and linkCmds holds commands deferred until
            // the new id is known.
            DataAccess dal = new DataAccess();
            ArrayList cmds = new ArrayList();
            ArrayList linkCmds = new ArrayList();
            // linkParm stays null unless a new notice must be linked to a PuReNotice row. Its
            // non-null value is the signal that the deferred second transaction should run.
            IDataParameter linkParm = null;

            #region 创建临时表
            // Each temp table name is "##" plus a GUID with its hyphens removed, 34 characters in
            // all. The ## prefix makes SQL Server create global temporary tables, and the random
            // part keeps concurrent saves from writing into the same table. tmpGoodsTable receives
            // BillDetail3 lines, tmpGoodsDetailTable BillDetail2 lines, and tmpGenericTableName
            // the header.
            string tmpGoodsTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpGoodsDetailTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpGenericTableName = "##" + Guid.NewGuid().ToString().Replace("-", "");

            // The three create procedures are queued first because every insert procedure below
            // writes into a table named by these parameters. Moving any insert ahead of its create
            // would make it target a table that does not yet exist.
            IDataParameter[] idpc = {
                dal.AddParameter("@tmpTable",DataAccess.DataType.VarChar)
			};
            idpc[0].Value = tmpGoodsTable;
            DataAccess.CommandStruct csc = new DataAccess.CommandStruct();
            csc.CommandText = "pn_CreateDetailTable2";
            csc.Parameters = idpc;
            csc.CommandType = CommandType.StoredProcedure;
            cmds.Add(csc);

            // This creates the size-grid staging table. Its name later reaches
            // pn_SaveShopReturnNotice as @tmpTable3, while the goods table goes as @tmpTable2.
            IDataParameter[] idpc2 = {
				dal.AddParameter("@tmpTable",DataAccess.DataType.VarChar)
			};
            idpc2[0].Value = tmpGoodsDetailTable;
            DataAccess.CommandStruct csc2 = new DataAccess.CommandStruct();
            csc2.CommandText = "pn_CreateDetailTable3";
            csc2.Parameters = idpc2;
            csc2.CommandType = CommandType.StoredProcedure;
            cmds.Add(csc2);

            // This creates the header staging table. The name travels under @tmpGeneric here, in
            // the header insert and in the save call, so all three address the same table.
            IDataParameter[] idpc3 = {
				dal.AddParameter("@tmpGeneric",DataAccess.DataType.VarChar)
			};
            idpc3[0].Value = tmpGenericTableName;
            DataAccess.CommandStruct csc3 = new DataAccess.CommandStruct();
            csc3.CommandText = "pn_CreateShopReturnNoticeTable";
            csc3.Parameters = idpc3;
            csc3.CommandType = CommandType.StoredProcedure;
            cmds.Add(csc3);
            #endregion

            #region 为临时表赋值
            // The header parameters are addressed by position below. Adding, removing or
            // reordering an entry means renumbering every idp[n] assignment that follows.
            IDataParameter[] idp = {
				dal.AddParameter("@tmpGeneric",DataAccess.DataType.VarChar),
				dal.AddParameter("@billState",DataAccess.DataType.Int),
				dal.AddParameter("@type",DataAccess.DataType.Int),
				dal.AddParameter("@NoticeId",DataAccess.DataType.VarChar),
				dal.AddParameter("@manualId",DataAccess.DataType.VarChar),
				dal.AddParameter("@warehouseId",DataAccess.DataType.VarChar),
				dal.AddParameter("@customerId",DataAccess.DataType.VarChar),
				dal.AddParameter("@NoticeDate",DataAccess.DataType.DateTime),
				dal.AddParameter("@remark",DataAccess.DataType.VarChar),
				dal.AddParameter("@operator",DataAccess.DataType.VarChar),
				dal.AddParameter("@inputDate",DataAccess.DataType.DateTime),
                dal.AddParameter("@ReturnType",DataAccess.DataType.VarChar),
                dal.AddParameter("@Waster",DataAccess.DataType.Int),
                dal.AddParameter("@ReturnMode",DataAccess.DataType.VarChar),
                dal.AddParameter("@PriceType",DataAccess.DataType.VarChar),
                dal.AddParameter("@AddressID",DataAccess.DataType.VarChar),
			};
            idp[0].Value = tmpGenericTableName;
            // @billState carries saveState (1, 2 or 3), so the staged header records whether it is
            // an insert, update or delete. @type is the constant 1, the same value later sent as
            // @type to pn_SaveShopReturnNotice.
            idp[1].Value = saveState;
            idp[2].Value = 1;
            // For a new notice this is whatever NoticeId the caller set. The id returned by the
            // save procedure's output parameter may differ.
            idp[3].Value = shopReturnNotice.NoticeId;
            idp[4].Value = shopReturnNotice.ManualId;
            idp[5].Value = shopReturnNotice.WarehouseId;
            idp[6].Value = shopReturnNotice.CustomerId;
            // A DateTime.MinValue date leaves the parameter value unassigned instead of sending
            // the minimum date. ParseFilter uses the same MinValue test to mean "no date", and the
            // readers produce MinValue when a date string fails to parse.
            if (shopReturnNotice.NoticeDate > DateTime.MinValue)
                idp[7].Value = shopReturnNotice.NoticeDate;
            idp[8].Value = shopReturnNotice.Remark;
            // The notice's UserId is sent as @operator.
            idp[9].Value = shopReturnNotice.UserId;
            if (shopReturnNotice.InputDate > DateTime.MinValue)
                idp[10].Value = shopReturnNotice.InputDate;
            idp[11].Value = shopReturnNotice.ReturnType;
            // The Waster flag goes as an int: true becomes 1 and false 0.
            idp[12].Value = shopReturnNotice.Waster ? 1 : 0;
            idp[13].Value = shopReturnNotice.ReturnMode;
            idp[14].Value = shopReturnNotice.PriceType;
            idp[15].Value = shopReturnNotice.AddressID;
            // The header insert is queued after the three creates and before any detail insert, so
            // the staged header exists when the lines are staged.
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_InsertShopReturnNoticeTable";
            cs.Parameters = idp;
            cs.CommandType = CommandType.StoredProcedure;
            cmds.Add(cs);

            // A deleted notice (saveState 3) stages no detail lines at all. The save procedure
            // then receives empty goods and size tables along with the delete header.
            if (saveState != 3)
            {
                // For any non-deleted notice, BillDetail3 must be an array, because foreach over a
                // null collection throws before any command runs. An empty array stages no goods
                // lines.
                foreach (BillDetail3 billDetail3 in shopReturnNotice.BillDetail3)
                {
                    // Null entries in the detail array are skipped rather than staged.
                    if (billDetail3 == null) continue;
                    IDataParameter[] idp2 = {
                        dal.AddParameter("@tmpTable",DataAccess.DataType.VarChar),
                        dal.AddParameter("@saveState",DataAccess.DataType.Int),
                        dal.AddParameter("@autoId",DataAccess.DataType.Int),
                        dal.AddParameter("@billId",DataAccess.DataType.VarChar),
                        dal.AddParameter("@detailId",DataAccess.DataType.VarChar),
                        dal.AddParameter("@goodsId",DataAccess.DataType.VarChar),
                        dal.AddParameter("@quantity",DataAccess.DataType.Int),
                        dal.AddParameter("@retailPrice",DataAccess.DataType.Decimal),
                        dal.AddParameter("@balancePrice",DataAccess.DataType.Decimal),
                        dal.AddParameter("@factPrice",DataAccess.DataType.Decimal),
                        dal.AddParameter("@discount",DataAccess.DataType.Decimal),
                        dal.AddParameter("@Remark",DataAccess.DataType.VarChar),
                    };
                    idp2[0].Value = tmpGoodsTable;
                    // Each line carries its own state, independent of the header. A Modified
                    // notice can therefore stage Added, Modified and Deleted lines in one save.
                    switch (billDetail3.ObjectState)
                    {
                        case ObjectState.Added: idp2[1].Value = 1; break;
                        case ObjectState.Modified: idp2[1].Value = 2; break;
                        case ObjectState.Deleted: idp2[1].Value = 3; break;
                        // Lines in any other state are not staged. The 0 is assigned, but continue
                        // leaves the iteration before a command is built, so unchanged lines add
                        // no command.
                        default: idp2[1].Value = 0; continue;
                    }
                    // AutoId identifies the existing line for updates and deletes. For an added
                    // line it is whatever value the object holds.
                    idp2[2].Value = billDetail3.AutoId;
                    // @billId takes the header's NoticeId, not the line's own BillId, so every
                    // staged line belongs to the notice being saved.
                    idp2[3].Value = shopReturnNotice.NoticeId;
                    idp2[4].Value = billDetail3.DetailId;
                    idp2[5].Value = billDetail3.GoodsId;
                    // Number is sent as @quantity. The three prices and the discount pass through
                    // as decimals with no rounding here.
                    idp2[6].Value = billDetail3.Number;
                    idp2[7].Value = billDetail3.RetailPrice;
                    idp2[8].Value = billDetail3.BalancePrice;
                    idp2[9].Value = billDetail3.FactPrice;
                    idp2[10].Value = billDetail3.Discount;
                    idp2[11].Value = billDetail3.Remark;
                    DataAccess.CommandStruct cs2 = new DataAccess.CommandStruct();
                    cs2.CommandText = "pn_GenericInsertGoodsTable";
                    cs2.CommandType = CommandType.StoredProcedure;
                    cs2.Parameters = idp2;
                    cmds.Add(cs2);
                }
            }

            if (saveState != 3)
            {
                // BillDetail2 lines are the size-grid form of detail. Each carries a DetailId,
                // ColorId and GoodsLong with an array of per-size quantities, and a null
                // BillDetail2 array throws just as for BillDetail3.
                foreach (BillDetail2 billDetail2 in shopReturnNotice.BillDetail2)
                {
                    if (billDetail2 == null) continue;
                    IDataParameter[] idp2 = {
                        dal.AddParameter("@tmpTable",DataAccess.DataType.VarChar),
                        dal.AddParameter("@saveState",DataAccess.DataType.Int),
                        dal.AddParameter("@autoId",DataAccess.DataType.Int),
                        dal.AddParameter("@detailId",DataAccess.DataType.VarChar),
                        dal.AddParameter("@colorId",DataAccess.DataType.VarChar),
                        dal.AddParameter("@goodsLong",DataAccess.DataType.VarChar),
                        dal.AddParameter("@numbers",DataAccess.DataType.VarChar),
                    };
                    // These rows go to tmpGoodsDetailTable through pn_GenericInsertDetailTable,
                    // not to the goods table.
                    idp2[0].Value = tmpGoodsDetailTable;
                    switch (billDetail2.ObjectState)
                    {
                        case ObjectState.Added: idp2[1].Value = 1; break;
                        case ObjectState.Modified: idp2[1].Value = 2; break;
                        case ObjectState.Deleted: idp2[1].Value = 3; break;
                        default: idp2[1].Value = 0; continue;
                    }
                    // As with goods lines, only Added, Modified and Deleted lines reach this
                    // point. The state switch above is identical.
                    idp2[2].Value = billDetail2.AutoId;
                    idp2[3].Value = billDetail2.DetailId;
                    idp2[4].Value = billDetail2.ColorId;
                    idp2[5].Value = billDetail2.GoodsLong;
                    // SizeNumber is flattened to a comma-separated string: {2, 0, 5} builds
                    // ",2,0,5", and the Substring(1) below drops the leading comma to give
                    // "2,0,5". Zero quantities stay in place, so each value's position still
                    // identifies its size.
                    string numbers = "";
                    for (int i = 0; i < billDetail2.SizeNumber.Length; i++)
                    {
                        numbers += "," + billDetail2.SizeNumber[i].ToString();
                    }
                    // An empty SizeNumber array leaves numbers as "". It is sent unchanged,
                    // because cutting the first character of an empty string would throw.
                    if (!numbers.Equals("")) numbers = numbers.Substring(1);
                    idp2[6].Value = numbers;
                    DataAccess.CommandStruct cs2 = new DataAccess.CommandStruct();
                    cs2.CommandText = "pn_GenericInsertDetailTable";
                    cs2.CommandType = CommandType.StoredProcedure;
                    cs2.Parameters = idp2;
                    cmds.Add(cs2);
                }
            }
            #endregion

            //执行
            #region 保存单据
            IDataParameter parm = null;
            // pn_SaveShopReturnNotice receives the three temp table names plus the same saveState
            // and @type as the header insert. @maxBillId is a 20-character output parameter. Its
            // value is the method's return for adds and updates, and the id used to link a new
            // notice.
            IDataParameter[] idp3 = {
				dal.AddParameter("@billState",DataAccess.DataType.Int),
				dal.AddParameter("@type",DataAccess.DataType.Int),
				dal.AddParameter("@tmpGeneric",DataAccess.DataType.VarChar),
				dal.AddParameter("@tmpTable2",DataAccess.DataType.VarChar),
				dal.AddParameter("@tmpTable3",DataAccess.DataType.VarChar),
				dal.AddParameter("@maxBillId",DataAccess.DataType.VarChar,20)
			};
            idp3[0].Value = saveState;
            idp3[1].Value = 1;
            idp3[2].Value = tmpGenericTableName;
            idp3[3].Value = tmpGoodsTable;
            idp3[4].Value = tmpGoodsDetailTable;
            // Only this parameter is an output. parm keeps a reference to it so its Value can be
            // read after ExecuteTran returns.
            idp3[5].Direction = ParameterDirection.Output;
            parm = idp3[5];
            DataAccess.CommandStruct cs3 = new DataAccess.CommandStruct();
            cs3.CommandText = "pn_SaveShopReturnNotice";
            cs3.Parameters = idp3;
            cs3.CommandType = CommandType.StoredProcedure;
            // The save command is queued after every insert, so the staging tables are complete
            // when it reads them.
            cmds.Add(cs3);
            #endregion

            #region 批发退货通知单可选门店退货单
            //保存成功后，更新批发退货通知单【保存】，【删除】
            if (saveState != 3)
            {
                //保存
                if (!string.IsNullOrEmpty(shopReturnNotice.PuReNoticeID))
                {
                    // With a PuReNoticeID chosen, two statements run in order. First, every other
                    // PuReNotice row pointing at this notice is cleared; then the chosen row is
                    // pointed at it. For example, if row A held the link and B is chosen, A ends
                    // with '' and B holds the notice id.
                    IDataParameter[] Idps = {
                        dal.AddParameter("@ReNoticeID",DataAccess.DataType.VarChar),
                        dal.AddParameter("@PuReNoticeID",DataAccess.DataType.VarChar)
                    };
                    // For an update this is the final id. For a new notice it is overwritten with
                    // the save procedure's output before the deferred run.
                    Idps[0].Value = shopReturnNotice.NoticeId;
                    Idps[1].Value = shopReturnNotice.PuReNoticeID;
                    DataAccess.CommandStruct Cmds = new DataAccess.CommandStruct();
                    Cmds.CommandText = "UPDATE PuReNotice SET ReNoticeID = '' WHERE ReNoticeID = @ReNoticeID AND PuReNoticeID <> @PuReNoticeID; UPDATE PuReNotice SET ReNoticeID = @ReNoticeID WHERE PuReNoticeID = @PuReNoticeID";
                    Cmds.Parameters = Idps;
                    Cmds.CommandType = CommandType.Text;
                    // A new notice is linked after the save, once its assigned id is known.
                    if (saveState == 1) { linkParm = Idps[0]; linkCmds.Add(Cmds); }
                    else cmds.Add(Cmds);
                }
                else
                {
                    // With no PuReNoticeID, the notice keeps no link: every PuReNotice row whose
                    // ReNoticeID equals this notice id is reset to ''.
                    IDataParameter[] Idps = {
                        dal.AddParameter("@ReNoticeID",DataAccess.DataType.VarChar)
                    };
                    Idps[0].Value = shopReturnNotice.NoticeId;
                    DataAccess.CommandStruct Cmds = new DataAccess.CommandStruct();
                    Cmds.CommandText = "UPDATE PuReNotice SET ReNoticeID = '' WHERE ReNoticeID = @ReNoticeID";
                    Cmds.Parameters = Idps;
                    Cmds.CommandType = CommandType.Text;
                    cmds.Add(Cmds);
                }
            }
            else
            {
                // A deleted notice has its id cleared from PuReNotice inside the same transaction
                // as the delete. A failed delete therefore leaves the links as they were.
                IDataParameter[] Idps = {
                    dal.AddParameter("@ReNoticeID",DataAccess.DataType.VarChar)
                };
                Idps[0].Value = shopReturnNotice.NoticeId;
                DataAccess.CommandStruct Cmds = new DataAccess.CommandStruct();
                Cmds.CommandText = "UPDATE PuReNotice SET ReNoticeID = '' WHERE ReNoticeID = @ReNoticeID";
                Cmds.Parameters = Idps;
                Cmds.CommandType = CommandType.Text;
                cmds.Add(Cmds);
            }
            #endregion

            // With DB logging on, the CommandText of each queued main-transaction command is
            // joined with commas into one log entry. At least five commands are always queued
            // (three creates, the header insert and the save), so Substring(1) always has a
            // leading comma to remove. linkCmds are not included.
            if (GlobalResource.IoLogDB)
            {
                string commandString = "";
                foreach (DataAccess.CommandStruct cst in cmds)
                    commandString = commandString + "," + cst.CommandText;
                commandString = commandString.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程" + commandString + "。");
            }
            // Every queued command runs in one transaction, in the order it was added: create the
            // temp tables, fill them, save, then relink PuReNotice. If any command fails, the
            // whole save rolls back, including the temp-table work and, except for a new notice,
            // the PuReNotice update.
            dal.ExecuteTran(cmds);
            // linkParm is set only for a new notice with a PuReNoticeID. Its @ReNoticeID value is
            // replaced with the output id, and then the link commands run in their own
            // transaction. Because this run comes after the first transaction has finished, it
            // cannot undo the saved notice.
            if (linkParm != null)
            {
                linkParm.Value = parm.Value;
                dal.ExecuteTran(linkCmds);
            }

            // The success entry is written only after both transactions have returned.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行SaveShopReturnNotice(shopReturnNotice:object)。");
            // A delete returns the NoticeId it was given. Adds and updates return the @maxBillId
            // output as a string.
            if (saveState == 3) return shopReturnNotice.NoticeId;
            else return parm.Value.ToString();
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal: a'b
            // becomes a''b. Null passes through as null, and string concatenation in the callers
            // turns it into an empty piece.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 解析过滤
        /// </summary>
        /// <param name="filter">ShopReturnNoticeFilter对象</param>
        /// <returns>String 结果字符串</returns>
        private string ParseFilter(ShopReturnNoticeFilter filter)
        {
            // The result is a string of clauses, each beginning with " AND ", so it can follow an
            // existing condition; a filter with no criteria yields "". like and like2 wrap a value
            // into a substring match: a NoticeId of R01 gives " AND noticeId like '%R01%'".
            string like = " like '%";    //查询过滤 like
            string like2 = "%'";

            // The symbol strings assemble the date comparisons. symbol2 plus symbol gives ">=" for
            // a begin date, symbol3 plus symbol gives "<=" for an end date, and symbol4 supplies
            // the quotes.
            string symbol = "=";
            string symbol2 = ">";
            string symbol3 = "<";
            string symbol4 = "'";

            string s = "";
            // By default, read permission tables are checked. IsEditRight replaces both with their
            // edit variants just below.
            string custRighTable = "RightCust"; //经销商权限表
            string wareRighTable = "RightWare"; //仓库权限表

            // The same IsEditRight flag is also passed to both down-line lookups, so they use the
            // matching permission set.
            if (filter.IsEditRight)
            {
                custRighTable = "RightCustEdit";
                wareRighTable = "RightWareEdit";
            }

            //增加权限控制
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                // A row passes the customer check when the permission table has a row for this
                // UserNo with that customer, or a row for this UserNo whose Customer_id is the
                // literal '全部', which matches any customer. The next line applies the same rule to
                // warehouses. Both must hold, so a user needs a grant on each side.
                s += " AND (EXISTS (SELECT * FROM " + custRighTable + " WHERE Customer_id=customerId AND UserNo='" + SqlEscape(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + custRighTable + " WHERE Customer_id='全部' AND UserNo='" + SqlEscape(filter.UserNo) + "'))";
                s += " AND (EXISTS (SELECT * FROM " + wareRighTable + " WHERE Warehouse_No=warehouseId AND UserNo='" + SqlEscape(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + wareRighTable + " WHERE Warehouse_No='全部' AND UserNo='" + SqlEscape(filter.UserNo) + "'))";
            }
            if (filter.NoticeId != null)
            {
                // An empty string adds no clause, the same as null, so a blank text field is
                // simply skipped.
                if (!filter.NoticeId.Equals("")) s += " AND noticeId" + like + SqlEscape(filter.NoticeId) + like2;
            }
            if (filter.WarehouseId != null)
            {
                // Warehouse id and name are both substring matches and can be combined; each one
                // narrows the result.
                if (!filter.WarehouseId.Equals("")) s += " AND warehouseId" + like + SqlEscape(filter.WarehouseId) + like2;
            }
            if (filter.WarehouseName != null)
            {
                if (!filter.WarehouseName.Equals("")) s += " AND warehouseName" + like + SqlEscape(filter.WarehouseName) + like2;
            }
            if (filter.Shop != null)
            {
                // Shop is matched exactly against customerId instead of by substring, so a partial
                // value matches nothing.
                if (!filter.Shop.Equals("")) s += " AND customerId='" + SqlEscape(filter.Shop) + "'";
            }
            if (filter.ShopAbbrev != null)
            {
                // The shop abbreviation, unlike Shop, is matched as a substring of customerAbbrev.
                if (!filter.ShopAbbrev.Equals("")) s += " AND customerAbbrev" + like + SqlEscape(filter.ShopAbbrev) + like2;
            }
            // The literal carries only the date part. A begin date yields " AND
            // NoticeDate>='yyyy-MM-dd'", and an end date gives the same with "<=". A bound left at
            // DateTime.MinValue adds no clause.
            if (filter.BeginDate > DateTime.MinValue)
                s += " AND NoticeDate" + symbol2 + symbol + symbol4 + filter.BeginDate.ToString("yyyy-MM-dd") + symbol4;
            if (filter.EndDate > DateTime.MinValue)
                s += " AND NoticeDate" + symbol3 + symbol + symbol4 + filter.EndDate.ToString("yyyy-MM-dd") + symbol4;
            // MakerId and MakerName filter on userId and userName by substring, like the other
            // text fields.
            if (filter.MakerId != null)
            {
                if (!filter.MakerId.Equals("")) s += " AND userId" + like + SqlEscape(filter.MakerId) + like2;
            }
            if (filter.MakerName != null)
            {
                if (!filter.MakerName.Equals("")) s += " AND userName" + like + SqlEscape(filter.MakerName) + like2;
            }
            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals("")) s += " AND remark" + like + SqlEscape(filter.Remark) + like2;
            }
            // PostedState adds posted=1 for Posted and posted<>1 for Unposted. Any other value
            // leaves posting state unfiltered.
            switch (filter.PostedState)
            {
                case PostState.Posted: s += " AND posted=1"; break;
                case PostState.Unposted: s += " AND posted<>1"; break;
                default: break;
            }
            // Posting-date and input-date ranges follow the same pattern as NoticeDate: >= for the
            // begin bound, <= for the end bound, and nothing for MinValue.
            if (filter.BeginPostedDate > DateTime.MinValue)
                s += " AND postedDate" + symbol2 + symbol + symbol4 + filter.BeginPostedDate.ToString("yyyy-MM-dd") + symbol4;
            if (filter.EndPostedDate > DateTime.MinValue)
                s += " AND postedDate" + symbol3 + symbol + symbol4 + filter.EndPostedDate.ToString("yyyy-MM-dd") + symbol4;
            if (filter.BeginInputDate > DateTime.MinValue)
                s += " AND inputDate" + symbol2 + symbol + symbol4 + filter.BeginInputDate.ToString("yyyy-MM-dd") + symbol4;
            if (filter.EndInputDate > DateTime.MinValue)
                s += " AND inputDate" + symbol3 + symbol + symbol4 + filter.EndInputDate.ToString("yyyy-MM-dd") + symbol4;
            // The posting user is matched by id and by name separately, each only when non-empty.
            if (filter.PostedUser != null)
            {
                if (!filter.PostedUser.Equals("")) s += " AND postedUser" + like + SqlEscape(filter.PostedUser) + like2;
            }
            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals("")) s += " AND postedUserName" + like + SqlEscape(filter.PostedUserName) + like2;
            }
            // ManualId is a substring match on manualId.
            if (filter.ManualId != null)
            {
                if (!filter.ManualId.Equals("")) s += " AND manualId" + like + SqlEscape(filter.ManualId) + like2;
            }
            //增加商品查询
            if (!string.IsNullOrEmpty(filter.GoodsNo))
            {
                // GoodsNo filters on a Goods_No column by substring, so whatever query receives
                // this filter has to resolve that column name.
                s += " AND Goods_No" + like + SqlEscape(filter.GoodsNo) + like2;
            }
            if (filter.IsContainsDownLineCust)  //通过UserNo把属下经销商带过来
            {
                // The customer list comes from CustomerBusiness.Find, given a one-table DataSet of
                // ID/Data pairs. The pairs are __UserNo with the filter's UserNo, IsAgent fixed to
                // "1", and IsEditRight as "1" or "0".
                DataSet dsSearch = new DataSet();

                DataTable dtParam = new DataTable();
                dtParam.Columns.Add("ID", typeof(string));
                dtParam.Columns.Add("Data", typeof(string));
                dtParam.Rows.Add("__UserNo", filter.UserNo);
                dtParam.Rows.Add("IsAgent", "1");
                dtParam.Rows.Add("IsEditRight", filter.IsEditRight ? "1" : "0");
                dsSearch.Tables.Add(dtParam);

                // Only the first returned table is read, and each row's Customer_ID is escaped and
                // wrapped in single quotes.
                DataTable dtOutParam = CustomerBusiness.Find(dsSearch).Tables[0];
                string custIDs = "";
                foreach (DataRow drCust in dtOutParam.Rows)
                {
                    custIDs = custIDs + ",'" + SqlEscape(drCust["Customer_ID"].ToString()) + "'";
                }

                // Two customers C1 and C2 build ",'C1','C2'", Remove(0, 1) drops the leading
                // comma, and the clause becomes " AND CustomerID IN ('C1','C2')". With no rows the
                // clause is " AND 1 = 2", which no row satisfies. An empty list therefore yields
                // no notices instead of dropping the restriction.
                if (custIDs.Length > 0)
                {
                    custIDs = custIDs.Remove(0, 1);
                    s += " AND CustomerID IN (" + custIDs + ")";
                }
                else
                {
                    s += " AND 1 = 2";
                }
            }
            if (filter.IsContainsDownLineWare)  //通过UserNo把属下仓库带过来
            {
                // This is built the same way as the customer case, with the same three ID/Data
                // pairs. The IDs come from Torvoza.Fgs.DAL.Warehouse.Find and its Warehouse_No
                // column.
                DataSet dsSearch = new DataSet();

                DataTable dtParam = new DataTable();
                dtParam.Columns.Add("ID", typeof(string));
                dtParam.Columns.Add("Data", typeof(string));
                dtParam.Rows.Add("__UserNo", filter.UserNo);
                dtParam.Rows.Add("IsAgent", "1");
                dtParam.Rows.Add("IsEditRight", filter.IsEditRight ? "1" : "0");
                dsSearch.Tables.Add(dtParam);

                DataTable dtOutParam = Torvoza.Fgs.DAL.Warehouse.Find(dsSearch).Tables[0];
                string wareIDs = "";
                foreach (DataRow drCust in dtOutParam.Rows)
                {
                    // Each warehouse number is escaped and quoted, then prefixed with a comma that
                    // the Remove below strips from the first entry.
                    wareIDs = wareIDs + ",'" + SqlEscape(drCust["Warehouse_No"].ToString()) + "'";
                }

                // Having no warehouses gives " AND 1 = 2", so nothing matches. Otherwise the
                // quoted list becomes " AND WarehouseID IN (...)".
                if (wareIDs.Length > 0)
                {
                    wareIDs = wareIDs.Remove(0, 1);
                    s += " AND WarehouseID IN (" + wareIDs + ")";
                }
                else
                {
                    s += " AND 1 = 2";
                }
            }
            // Clauses appear in the order the checks run, all joined by AND, so every supplied
            // criterion narrows the result.
            return s;
        }

        /// <summary>
        /// 通过warehouse_id和customer_id,查询出待退货(未完成)的退货通知单数组
        /// </summary>
        /// <param name="warehouseId">门店编码</param>
        /// <param name="customerId">客户编码</param>
        /// <returns>ShopReturnNotice[]对象</returns>
        public ShopReturnNotice[] GetShopReturnNoticeListForShopReturn(string warehouseId, string customerId)
        {
            // Starts as an empty array, so the method returns zero elements rather than null when
            // the procedure finds no rows.
            ShopReturnNotice[] shopReturnNoticeList = new ShopReturnNotice[] { };
            DataAccess dal = new DataAccess();
            IDataParameter[] idpc = {
				dal.AddParameter("@warehouseId",DataAccess.DataType.VarChar),
				dal.AddParameter("@customerId",DataAccess.DataType.VarChar)
			};
            idpc[0].Value = warehouseId;
            idpc[1].Value = customerId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopReturnNoticeListForShopReturn";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idpc;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopReturnNoticeListForShopReturn(...)。");
            // All rows are loaded into one DataTable before mapping begins.
            DataTable dt = dal.ExecuteQueryDataTable(cs);
            if (dt.Rows.Count >= 1)
            {
                // One ShopReturnNotice is created per result row, in the order the procedure
                // returns them.
                shopReturnNoticeList = new ShopReturnNotice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    shopReturnNoticeList[i] = new ShopReturnNotice();
                    // NoticeId is read with ToString, so a DBNull value becomes "" rather than
                    // null.
                    shopReturnNoticeList[i].NoticeId = dt.Rows[i]["NoticeId"].ToString();//退货通知单号
                    // Dates are converted through their string form. On a parse failure
                    // DateTime.TryParse writes DateTime.MinValue, the value the save and filter
                    // code treat as no date. A DBNull date leaves the property at its default.
                    if (dt.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime NoticeDate = shopReturnNoticeList[i].NoticeDate;
                        DateTime.TryParse(dt.Rows[i]["NoticeDate"].ToString(), out NoticeDate);
                        shopReturnNoticeList[i].NoticeDate = NoticeDate;//单据日期
                    }
                    shopReturnNoticeList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    shopReturnNoticeList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    shopReturnNoticeList[i].UserId = dt.Rows[i]["userId"].ToString();
                    shopReturnNoticeList[i].Remark = dt.Rows[i]["remark"].ToString();
                    // posted is read as text and parsed with bool.Parse, so its text must be True
                    // or False, as a bit column gives. DBNull becomes false.
                    shopReturnNoticeList[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;//过帐状态
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime PostedDate = shopReturnNoticeList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out PostedDate);
                        shopReturnNoticeList[i].PostedDate = PostedDate;//过帐日期
                    }
                    // String columns without a DBNull check, such as postedUser, become "" when
                    // the database value is NULL.
                    shopReturnNoticeList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime InputDate = shopReturnNoticeList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out InputDate);
                        shopReturnNoticeList[i].InputDate = InputDate;//录入日期
                    }
                    shopReturnNoticeList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    shopReturnNoticeList[i].UserName = dt.Rows[i]["userName"].ToString();
                    shopReturnNoticeList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    shopReturnNoticeList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    shopReturnNoticeList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();

                    //退货类型
                    if (dt.Rows[i]["ReturnType"] != DBNull.Value && dt.Rows[i]["ReturnType"] != null) shopReturnNoticeList[i].ReturnType = dt.Rows[i]["ReturnType"].ToString();
                    //是否残次品退货
                    if (dt.Rows[i]["Waster"] != DBNull.Value && dt.Rows[i]["Waster"] != null) shopReturnNoticeList[i].Waster = (bool)dt.Rows[i]["Waster"];
                    //退货方式
                    if (dt.Rows[i]["ReturnMode"] != DBNull.Value && dt.Rows[i]["ReturnMode"] != null) shopReturnNoticeList[i].ReturnMode = dt.Rows[i]["ReturnMode"].ToString();
                    //退货价类型
                    if (dt.Rows[i]["PriceType"] != DBNull.Value && dt.Rows[i]["PriceType"] != null) shopReturnNoticeList[i].PriceType = dt.Rows[i]["PriceType"].ToString();
                    //退货地址
                    if (dt.Rows[i]["AddressID"] != DBNull.Value && dt.Rows[i]["AddressID"] != null) shopReturnNoticeList[i].AddressID = dt.Rows[i]["AddressID"].ToString();
                    //退货地址
                    if (dt.Rows[i]["Address"] != DBNull.Value && dt.Rows[i]["Address"] != null) shopReturnNoticeList[i].Address = dt.Rows[i]["Address"].ToString();
                }
            }
            // The success entry is written only after every row has been mapped. An exception
            // during mapping skips it.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopReturnNoticeListForShopReturn(...)。");
            return shopReturnNoticeList;
        }


        /// <summary>
        /// Uses the same mapping as GetShopReturnNoticeListForShopReturn, but the procedure also
        /// receives userId. The Waster column is cast directly to bool, so it must arrive as a
        /// boolean value or DBNull.
        /// </summary>
        public ShopReturnNotice[] GetShopReturnNoticeListForShopReturn2(string warehouseId, string customerId, string userId)
        {
            ShopReturnNotice[] ShopReturnNoticeList = new ShopReturnNotice[] { };
            DataAccess dal = new DataAccess();
            IDataParameter[] idpc = {
				dal.AddParameter("@warehouseId",DataAccess.DataType.VarChar),
				dal.AddParameter("@customerId",DataAccess.DataType.VarChar),
                dal.AddParameter("@userId",DataAccess.DataType.VarChar)
			};
            idpc[0].Value = warehouseId;
            idpc[1].Value = customerId;
            idpc[2].Value = userId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopReturnNoticeListForShopReturn2";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idpc;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopReturnNoticeListForShopReturn(...)。");
            DataTable dt = dal.ExecuteQueryDataTable(cs);
            // With no rows, the empty array created above is returned unchanged.
            if (dt.Rows.Count >= 1)
            {
                ShopReturnNoticeList = new ShopReturnNotice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ShopReturnNoticeList[i] = new ShopReturnNotice();
                    ShopReturnNoticeList[i].NoticeId = dt.Rows[i]["NoticeId"].ToString();
                    if (dt.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime NoticeDate = ShopReturnNoticeList[i].NoticeDate;
                        DateTime.TryParse(dt.Rows[i]["NoticeDate"].ToString(), out NoticeDate);
                        ShopReturnNoticeList[i].NoticeDate = NoticeDate;
                    }
                    ShopReturnNoticeList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    ShopReturnNoticeList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    ShopReturnNoticeList[i].UserId = dt.Rows[i]["userId"].ToString();
                    ShopReturnNoticeList[i].Remark = dt.Rows[i]["remark"].ToString();
                    ShopReturnNoticeList[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime PostedDate = ShopReturnNoticeList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out PostedDate);
                        ShopReturnNoticeList[i].PostedDate = PostedDate;
                    }
                    ShopReturnNoticeList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime InputDate = ShopReturnNoticeList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out InputDate);
                        ShopReturnNoticeList[i].InputDate = InputDate;
                    }
                    ShopReturnNoticeList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    ShopReturnNoticeList[i].UserName = dt.Rows[i]["userName"].ToString();
                    ShopReturnNoticeList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    ShopReturnNoticeList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    ShopReturnNoticeList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();

                    //退货类型
                    if (dt.Rows[i]["ReturnType"] != DBNull.Value && dt.Rows[i]["ReturnType"] != null) ShopReturnNoticeList[i].ReturnType = dt.Rows[i]["ReturnType"].ToString();
                    //是否残次品退货
                    if (dt.Rows[i]["Waster"] != DBNull.Value && dt.Rows[i]["Waster"] != null) ShopReturnNoticeList[i].Waster = (bool)dt.Rows[i]["Waster"];
                    //退货方式
                    if (dt.Rows[i]["ReturnMode"] != DBNull.Value && dt.Rows[i]["ReturnMode"] != null) ShopReturnNoticeList[i].ReturnMode = dt.Rows[i]["ReturnMode"].ToString();
                    //退货价类型
                    if (dt.Rows[i]["PriceType"] != DBNull.Value && dt.Rows[i]["PriceType"] != null) ShopReturnNoticeList[i].PriceType = dt.Rows[i]["PriceType"].ToString();
                    //退货地址
                    if (dt.Rows[i]["AddressID"] != DBNull.Value && dt.Rows[i]["AddressID"] != null) ShopReturnNoticeList[i].AddressID = dt.Rows[i]["AddressID"].ToString();
                    //退货地址
                    if (dt.Rows[i]["Address"] != DBNull.Value && dt.Rows[i]["Address"] != null) ShopReturnNoticeList[i].Address = dt.Rows[i]["Address"].ToString();
                }
            }
            return ShopReturnNoticeList;
        }
        /// <summary>
        /// 通过warehouse_id和customer_id,查询出待收货(未完成)的退货通知单数组
        /// </summary>
        /// <param name="warehouseId">门店编码</param>
        /// <param name="customerId">客户编码</param>
        /// <returns>ShopReturnNotice[]对象</returns>
        public ShopReturnNotice[] GetShopReturnNoticeListForWarehouseAccept(string warehouseId, string customerId)
        {
            // Fills only the general header fields. ReturnType, Waster, ReturnMode, PriceType,
            // AddressID and Address are not read here and keep the values a new ShopReturnNotice
            // starts with.
            ShopReturnNotice[] shopReturnNoticeList = new ShopReturnNotice[] { };
            DataAccess dal = new DataAccess();
            IDataParameter[] idp = {
				dal.AddParameter("@warehouseId",DataAccess.DataType.VarChar),
				dal.AddParameter("@customerId",DataAccess.DataType.VarChar)
			};
            idp[0].Value = warehouseId;
            idp[1].Value = customerId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopReturnNoticeListForWarehouseAccept";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idp;
            // Only the first table of the result is used, as in the other list readers.
            DataTable dt = dal.ExecuteQueryDataTable(cs);
            if (dt.Rows.Count >= 1)
            {
                shopReturnNoticeList = new ShopReturnNotice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    shopReturnNoticeList[i] = new ShopReturnNotice();
                    shopReturnNoticeList[i].NoticeId = dt.Rows[i]["NoticeId"].ToString();//退货通知单号
                    if (dt.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime NoticeDate = shopReturnNoticeList[i].NoticeDate;
                        DateTime.TryParse(dt.Rows[i]["NoticeDate"].ToString(), out NoticeDate);
                        shopReturnNoticeList[i].NoticeDate = NoticeDate;//单据日期
                    }
                    shopReturnNoticeList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    shopReturnNoticeList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    shopReturnNoticeList[i].UserId = dt.Rows[i]["userId"].ToString();
                    shopReturnNoticeList[i].Remark = dt.Rows[i]["remark"].ToString();
                    shopReturnNoticeList[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;//过帐状态
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime PostedDate = shopReturnNoticeList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out PostedDate);
                        shopReturnNoticeList[i].PostedDate = PostedDate;//过帐日期
                    }
                    shopReturnNoticeList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime InputDate = shopReturnNoticeList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out InputDate);
                        shopReturnNoticeList[i].InputDate = InputDate;//录入日期
                    }
                    shopReturnNoticeList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    shopReturnNoticeList[i].UserName = dt.Rows[i]["userName"].ToString();
                    shopReturnNoticeList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    shopReturnNoticeList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    shopReturnNoticeList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                }
            }
            return shopReturnNoticeList;
        }

        /// <summary>
        /// Returns the procedure's DataSet unchanged, so callers index its tables themselves. type
        /// passes through as text, and GetShopReturnNoticeListForWarehouseAccept2 sends "".
        /// </summary>
        public DataSet GetRenoticeForPureceipt(string warehouseId, string customerId, string userId, string type)
        {
            DataAccess dal = new DataAccess();
            IDataParameter[] idp = {
				dal.AddParameter("@warehouseId",DataAccess.DataType.VarChar),
				dal.AddParameter("@customerId",DataAccess.DataType.VarChar),
                dal.AddParameter("@userId",DataAccess.DataType.VarChar),
                dal.AddParameter("@type",DataAccess.DataType.VarChar)
			};
            idp[0].Value = warehouseId;
            idp[1].Value = customerId;
            idp[2].Value = userId;
            idp[3].Value = type;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopReturnNoticeListForWarehouseAccept2";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idp;
            DataSet ds = dal.ExecuteQueryDataSet(cs);
            return ds;
        }

        /// <summary>
        /// Reads the first table of GetRenoticeForPureceipt with an empty type. Besides the header
        /// fields it copies PuReNoticeID, PuReturnID and ShopPuReturnID, so that table must contain
        /// those columns. The return-specific fields keep their defaults.
        /// </summary>
        public ShopReturnNotice[] GetShopReturnNoticeListForWarehouseAccept2(string warehouseId, string customerId, string userId)
        {
            ShopReturnNotice[] shopReturnNoticeList = new ShopReturnNotice[] { };
            DataTable dt = GetRenoticeForPureceipt(warehouseId, customerId, userId, "").Tables[0];
            if (dt.Rows.Count >= 1)
            {
                shopReturnNoticeList = new ShopReturnNotice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    shopReturnNoticeList[i] = new ShopReturnNotice();
                    shopReturnNoticeList[i].NoticeId = dt.Rows[i]["NoticeId"].ToString();//退货通知单号
                    if (dt.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime NoticeDate = shopReturnNoticeList[i].NoticeDate;
                        DateTime.TryParse(dt.Rows[i]["NoticeDate"].ToString(), out NoticeDate);
                        shopReturnNoticeList[i].NoticeDate = NoticeDate;//单据日期
                    }
                    shopReturnNoticeList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    shopReturnNoticeList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    shopReturnNoticeList[i].UserId = dt.Rows[i]["userId"].ToString();
                    shopReturnNoticeList[i].Remark = dt.Rows[i]["remark"].ToString();
                    shopReturnNoticeList[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;//过帐状态
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime PostedDate = shopReturnNoticeList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out PostedDate);
                        shopReturnNoticeList[i].PostedDate = PostedDate;//过帐日期
                    }
                    shopReturnNoticeList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime InputDate = shopReturnNoticeList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out InputDate);
                        shopReturnNoticeList[i].InputDate = InputDate;//录入日期
                    }
                    shopReturnNoticeList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    shopReturnNoticeList[i].UserName = dt.Rows[i]["userName"].ToString();
                    shopReturnNoticeList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    shopReturnNoticeList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    shopReturnNoticeList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                    // These three link columns are read with ToString and no DBNull check, so NULL
                    // arrives as "".
                    shopReturnNoticeList[i].PuReNoticeID = dt.Rows[i]["PuReNoticeID"].ToString();
                    shopReturnNoticeList[i].PuReturnID = dt.Rows[i]["PuReturnID"].ToString();
                    shopReturnNoticeList[i].ShopPuReturnID = dt.Rows[i]["ShopPuReturnID"].ToString();
                }
            }
            return shopReturnNoticeList;
        }

        /// <summary>
        /// 通过过滤器查询出商品退货通知单，ShopReturnNoticeList
        /// </summary>
        /// <param name="filter">ShopReturnNoticeFilter</param>
        /// <returns>ShopReturnNotice[]对象</returns>
        public ShopReturnNotice[] GetShopReturnNoticeList(ShopReturnNoticeFilter filter)
        {
            // The filter is rendered by ParseFilter and sent as the single @filter string. A
            // filter with no criteria sends "", which adds no clause.
            ShopReturnNotice[] shopReturnNoticeList = new ShopReturnNotice[] { };
            DataAccess dal = new DataAccess();
            IDataParameter[] idp = {
				dal.AddParameter("@filter",DataAccess.DataType.VarChar)
			};
            idp[0].Value = ParseFilter(filter);
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopReturnNoticeList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idp;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopReturnNoticeList(ShopReturnNoticeFilter:" + filter.ToString() + ")。");
            DataTable dt = dal.ExecuteQueryDataTable(cs);
            if (dt.Rows.Count >= 1)
            {
                // The mapping matches GetShopReturnNoticeListForShopReturn, including the
                // return-specific fields.
                shopReturnNoticeList = new ShopReturnNotice[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    shopReturnNoticeList[i] = new ShopReturnNotice();
                    shopReturnNoticeList[i].NoticeId = dt.Rows[i]["NoticeId"].ToString();//退货通知单号
                    if (dt.Rows[i]["NoticeDate"] != DBNull.Value)
                    {
                        DateTime NoticeDate = shopReturnNoticeList[i].NoticeDate;
                        DateTime.TryParse(dt.Rows[i]["NoticeDate"].ToString(), out NoticeDate);
                        shopReturnNoticeList[i].NoticeDate = NoticeDate;//单据日期
                    }
                    shopReturnNoticeList[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    shopReturnNoticeList[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    shopReturnNoticeList[i].UserId = dt.Rows[i]["userId"].ToString();
                    shopReturnNoticeList[i].Remark = dt.Rows[i]["remark"].ToString();
                    shopReturnNoticeList[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;//过帐状态
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime PostedDate = shopReturnNoticeList[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out PostedDate);
                        shopReturnNoticeList[i].PostedDate = PostedDate;//过帐日期
                    }
                    shopReturnNoticeList[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime InputDate = shopReturnNoticeList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out InputDate);
                        shopReturnNoticeList[i].InputDate = InputDate;//录入日期
                    }
                    shopReturnNoticeList[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    shopReturnNoticeList[i].UserName = dt.Rows[i]["userName"].ToString();
                    shopReturnNoticeList[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    shopReturnNoticeList[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    shopReturnNoticeList[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                    //退货类型
                    if (dt.Rows[i]["ReturnType"] != DBNull.Value && dt.Rows[i]["ReturnType"] != null) shopReturnNoticeList[i].ReturnType = dt.Rows[i]["ReturnType"].ToString();
                    //是否残次品退货
                    if (dt.Rows[i]["Waster"] != DBNull.Value && dt.Rows[i]["Waster"] != null) shopReturnNoticeList[i].Waster = (bool)dt.Rows[i]["Waster"];
                    //退货方式
                    if (dt.Rows[i]["ReturnMode"] != DBNull.Value && dt.Rows[i]["ReturnMode"] != null) shopReturnNoticeList[i].ReturnMode = dt.Rows[i]["ReturnMode"].ToString();
                    //退货价类型
                    if (dt.Rows[i]["PriceType"] != DBNull.Value && dt.Rows[i]["PriceType"] != null) shopReturnNoticeList[i].PriceType = dt.Rows[i]["PriceType"].ToString();
                    //退货地址
                    if (dt.Rows[i]["AddressID"] != DBNull.Value && dt.Rows[i]["AddressID"] != null) shopReturnNoticeList[i].AddressID = dt.Rows[i]["AddressID"].ToString();
                    //退货地址
                    if (dt.Rows[i]["Address"] != DBNull.Value && dt.Rows[i]["Address"] != null) shopReturnNoticeList[i].Address = dt.Rows[i]["Address"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopReturnNoticeList(filter:" + filter?.ToString() + ")。");
            return shopReturnNoticeList;
        }

        /// <summary>
        /// 通过单据号码NoticeId查询商品退货通知单明细，ShopReturnNotice及其集
        /// </summary>
        /// <param name="NoticeId">单据号码</param>
        /// <returns>ShopReturnNotice对象</returns>
        public ShopReturnNotice GetShopReturnNoticeContainsDetail(string NoticeId)
        {
            // Remains null when the first result set has no row. Only that set's first row is ever
            // read for the header.
            ShopReturnNotice shopReturnNotice = null;
            DataAccess dal = new DataAccess();
            IDataParameter[] idp = {
				dal.AddParameter("@NoticeId",DataAccess.DataType.VarChar)
			};
            idp[0].Value = NoticeId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetShopReturnNoticeContainsDetail";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idp;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopReturnNoticeContainsDetail(@NoticeId:" + NoticeId + ")。");
            // The procedure returns three result sets, read by position: the header, the
            // BillDetail3 goods lines and the BillDetail2 size-grid lines.
            DataSet ds = dal.ExecuteQueryDataSet(cs);
            DataTable dt = ds.Tables[0];
            if (dt.Rows.Count >= 1)
            {
                shopReturnNotice = new ShopReturnNotice();
                shopReturnNotice.NoticeId = dt.Rows[0]["NoticeId"].ToString();//退货通知单号
                if (dt.Rows[0]["NoticeDate"] != DBNull.Value)
                {
                    DateTime NoticeDate = shopReturnNotice.NoticeDate;
                    DateTime.TryParse(dt.Rows[0]["NoticeDate"].ToString(), out NoticeDate);
                    shopReturnNotice.NoticeDate = NoticeDate;//单据日期
                }
                shopReturnNotice.CustomerId = dt.Rows[0]["customerId"].ToString();
                shopReturnNotice.WarehouseId = dt.Rows[0]["warehouseId"].ToString();
                shopReturnNotice.UserId = dt.Rows[0]["userId"].ToString();
                shopReturnNotice.Remark = dt.Rows[0]["remark"].ToString();
                // As in the list readers, posted must be text that bool.Parse accepts; DBNull
                // becomes false.
                shopReturnNotice.Posted = dt.Rows[0]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[0]["posted"].ToString()) : false;//过帐状态
                if (dt.Rows[0]["postedDate"] != DBNull.Value)
                {
                    DateTime PostedDate = shopReturnNotice.PostedDate;
                    DateTime.TryParse(dt.Rows[0]["PostedDate"].ToString(), out PostedDate);
                    shopReturnNotice.PostedDate = PostedDate;//过帐日期
                }
                shopReturnNotice.PostedUser = dt.Rows[0]["postedUser"].ToString();
                if (dt.Rows[0]["inputDate"] != DBNull.Value)
                {
                    DateTime InputDate = shopReturnNotice.InputDate;
                    DateTime.TryParse(dt.Rows[0]["InputDate"].ToString(), out InputDate);
                    shopReturnNotice.InputDate = InputDate;//录入日期
                }
                shopReturnNotice.ManualId = dt.Rows[0]["manualId"].ToString();
                shopReturnNotice.UserName = dt.Rows[0]["userName"].ToString();
                shopReturnNotice.CustomerAbbrev = dt.Rows[0]["customerAbbrev"].ToString();
                // The warehouse name comes from a column named warehouse_na here, while the list
                // readers read warehouseName.
                shopReturnNotice.WarehouseName = dt.Rows[0]["warehouse_na"].ToString();
                shopReturnNotice.PostedUserName = dt.Rows[0]["postedUserName"].ToString();
                //退货类型
                if (dt.Rows[0]["ReturnType"] != DBNull.Value && dt.Rows[0]["ReturnType"] != null) shopReturnNotice.ReturnType = dt.Rows[0]["ReturnType"].ToString();
                //是否残次品退货
                if (dt.Rows[0]["Waster"] != DBNull.Value && dt.Rows[0]["Waster"] != null) shopReturnNotice.Waster = (bool)dt.Rows[0]["Waster"];
                //退货方式
                if (dt.Rows[0]["ReturnMode"] != DBNull.Value && dt.Rows[0]["ReturnMode"] != null) shopReturnNotice.ReturnMode = dt.Rows[0]["ReturnMode"].ToString();
                //退货价类型
                if (dt.Rows[0]["PriceType"] != DBNull.Value && dt.Rows[0]["PriceType"] != null) shopReturnNotice.PriceType = dt.Rows[0]["PriceType"].ToString();
                //退货地址
                if (dt.Rows[0]["AddressID"] != DBNull.Value && dt.Rows[0]["AddressID"] != null) shopReturnNotice.AddressID = dt.Rows[0]["AddressID"].ToString();
                //退货地址
                if (dt.Rows[0]["Address"] != DBNull.Value && dt.Rows[0]["Address"] != null) shopReturnNotice.Address = dt.Rows[0]["Address"].ToString();
            }

            #region 成衣模式
            // Each goods row becomes a BillDetail3 whose BillId is the requested NoticeId. AutoId
            // is not read from this result set, unlike the size-grid lines below.
            DataTable goodsTable = ds.Tables[1];
            if (goodsTable.Rows.Count >= 1)
            {
                shopReturnNotice.BillDetail3 = new BillDetail3[goodsTable.Rows.Count];
                for (int i = 0; i < goodsTable.Rows.Count; i++)
                {
                    shopReturnNotice.BillDetail3[i] = new BillDetail3();
                    shopReturnNotice.BillDetail3[i].BillId = NoticeId;
                    shopReturnNotice.BillDetail3[i].SizeClass = goodsTable.Rows[i]["size_class"].ToString();
                    shopReturnNotice.BillDetail3[i].BillId = NoticeId;
                    shopReturnNotice.BillDetail3[i].DetailId = goodsTable.Rows[i]["detailId"].ToString();
                    shopReturnNotice.BillDetail3[i].GoodsId = goodsTable.Rows[i]["goodsId"].ToString();
                    shopReturnNotice.BillDetail3[i].GoodsName = goodsTable.Rows[i]["goodsName"].ToString();
                    // Unit, retail and balance prices and the quantity are parsed from text only
                    // when not DBNull. Otherwise they keep their defaults.
                    if (goodsTable.Rows[i]["unitPrice"] != DBNull.Value)
                        shopReturnNotice.BillDetail3[i].UnitPrice = decimal.Parse(goodsTable.Rows[i]["unitPrice"].ToString());
                    if (goodsTable.Rows[i]["retailPrice"] != DBNull.Value)
                        shopReturnNotice.BillDetail3[i].RetailPrice = decimal.Parse(goodsTable.Rows[i]["retailPrice"].ToString());
                    if (goodsTable.Rows[i]["balancePrice"] != DBNull.Value)
                        shopReturnNotice.BillDetail3[i].BalancePrice = decimal.Parse(goodsTable.Rows[i]["balancePrice"].ToString());
                    // The number column fills Number, which SaveShopReturnNotice later sends back
                    // as @quantity.
                    if (goodsTable.Rows[i]["number"] != DBNull.Value)
                        shopReturnNotice.BillDetail3[i].Number = int.Parse(goodsTable.Rows[i]["number"].ToString());
                    //型
                    if (goodsTable.Rows[i]["Pattern"] != DBNull.Value && goodsTable.Rows[i]["Pattern"] != null) shopReturnNotice.BillDetail3[i].Pattern = goodsTable.Rows[i]["Pattern"].ToString();
                    //版
                    if (goodsTable.Rows[i]["Item"] != DBNull.Value && goodsTable.Rows[i]["Item"] != null) shopReturnNotice.BillDetail3[i].Item = goodsTable.Rows[i]["Item"].ToString();
                    //备注
                    if (goodsTable.Rows[i]["Remark"] != DBNull.Value && goodsTable.Rows[i]["Remark"] != null) shopReturnNotice.BillDetail3[i].Remark = goodsTable.Rows[i]["Remark"].ToString();
                    //折扣
                    if (goodsTable.Rows[i]["Discount"] != DBNull.Value && goodsTable.Rows[i]["Discount"] != null) shopReturnNotice.BillDetail3[i].Discount = Common.ToDecimal(goodsTable.Rows[i]["Discount"]);
                }
            }
            #endregion

            #region 尺码横排模式
            DataTable goodsDetailTable = ds.Tables[2];
            // The system's maximum size count fixes the SizeNumber length for every size-grid
            // line, and the result set must have columns S1 through S{sizeCount}. With sizeCount
            // 3, columns S1, S2 and S3 fill indices 0, 1 and 2.
            int sizeCount = new GenericBusiness().GetMaxSizeCount(); //读取系统最大尺码个数
            if (goodsDetailTable.Rows.Count >= 1)
            {
                shopReturnNotice.BillDetail2 = new BillDetail2[goodsDetailTable.Rows.Count];
                for (int i = 0; i < goodsDetailTable.Rows.Count; i++)
                {
                    shopReturnNotice.BillDetail2[i] = new BillDetail2();

                    // autoId is kept so a later save can send it back as @autoId for updates and
                    // deletes; DBNull leaves the default.
                    if (goodsDetailTable.Rows[i]["autoId"] != DBNull.Value)
                        shopReturnNotice.BillDetail2[i].AutoId = int.Parse(goodsDetailTable.Rows[i]["autoId"].ToString());
                    shopReturnNotice.BillDetail2[i].BillId = NoticeId;
                    shopReturnNotice.BillDetail2[i].DetailId = goodsDetailTable.Rows[i]["detailId"].ToString();
                    shopReturnNotice.BillDetail2[i].GoodsId = goodsDetailTable.Rows[i]["goodsId"].ToString();
                    shopReturnNotice.BillDetail2[i].GoodsName = goodsDetailTable.Rows[i]["goodsName"].ToString();
                    shopReturnNotice.BillDetail2[i].ColorId = goodsDetailTable.Rows[i]["colorId"].ToString();
                    shopReturnNotice.BillDetail2[i].ColorName = goodsDetailTable.Rows[i]["colorName"].ToString();
                    shopReturnNotice.BillDetail2[i].GoodsLong = goodsDetailTable.Rows[i]["goodsLong"].ToString();
                    // A DBNull size cell leaves its slot at 0, the same as a zero quantity. This
                    // keeps positions aligned when the array is flattened to a string such as
                    // "2,0,5" on save.
                    shopReturnNotice.BillDetail2[i].SizeNumber = new int[sizeCount];
                    for (int j = 1; j <= sizeCount; j++)
                    {
                        if (goodsDetailTable.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            shopReturnNotice.BillDetail2[i].SizeNumber[j - 1] = int.Parse(goodsDetailTable.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }
            #endregion

            // The linked PuReNotice row is found through its ReNoticeID column, the one
            // SaveShopReturnNotice sets. The notice id is escaped and quoted into the query text.
            object parmobj = dal.ExecuteScalar(string.Format("SELECT PuReNoticeID FROM PuReNotice WHERE ReNoticeID = '{0}'", SqlEscape(NoticeId)));

            // The link lookup runs even when no header was found, but its result is stored only on
            // a notice that exists.
            if (shopReturnNotice != null)
            {
                // No linked row gives "" rather than null, so a notice read here and saved again
                // clears links instead of relinking.
                if (parmobj == null)
                {
                    shopReturnNotice.PuReNoticeID = "";
                }
                else
                {
                    shopReturnNotice.PuReNoticeID = parmobj.ToString();
                }
            }

            // NoticeId is written into the log text as given.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopReturnNoticeContainsDetail(NoticeId:" + NoticeId + ")。");
            return shopReturnNotice;
        }

        /// <summary>
        /// 单据过帐、反过帐，([true]过帐，[false]反过帐)
        /// </summary>
        /// <param name="billId">单据号</param>
        /// <param name="postedUser">过帐人</param>
        /// <param name="posted">posted([true]过帐，[false]反过帐）</param>
        public void PostedShopReturnNotice(string billId, string postedUser, bool posted)
        {
            // Posting uses a manually managed connection so that the procedure runs inside an
            // explicit transaction on that connection.
            DataAccess dal = new DataAccess();
            bool manualConn = false;
            System.Data.IDbTransaction tra = null;
            try
            {
                dal.ManualConnection = true;
                dal.Connection = dal.NewConnection();
                dal.Connection.Open();
                tra = dal.Connection.BeginTransaction();
                // manualConn becomes true only after BeginTransaction succeeds, so the catch
                // attempts a rollback only when a transaction exists. A failure while opening the
                // connection is rethrown without one.
                manualConn = true;
                IDataParameter[] idp = {
                    dal.AddParameter("@billId", DataAccess.DataType.VarChar),
                    dal.AddParameter("@postedUser", DataAccess.DataType.VarChar),
                    dal.AddParameter("@posted", DataAccess.DataType.Int)
                };
                idp[0].Value = billId;
                idp[1].Value = postedUser;
                // A posted value of true sends 1 and false sends -1; 0 is never sent.
                idp[2].Value = posted ? 1 : -1;
                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_PostedShopReturnNotice";
                cs.CommandType = CommandType.StoredProcedure;
                cs.Parameters = idp;
                // The command is built on the open connection and transaction, so its work commits
                // or rolls back with tra.
                dal.NewCommand(cs, dal.Connection, tra).ExecuteNonQuery();
                tra.Commit();
            }
            catch (Exception ex)
            {
                // Any failure after the transaction began, including one from Commit, rolls back
                // before the exception is passed on.
                if (manualConn) tra.Rollback();
                throw ex;
            }
            finally
            {
                // finally runs on success and failure alike, closing the connection and resetting
                // ManualConnection to false.
                dal.Close();
                dal.ManualConnection = false;
            }
        }

        #region 获取退单数据集，供打印用
        /// <summary>
        /// 获取退单数据集，供打印用
        /// </summary>
        /// <param name="billId">单据号</param>
        /// <param name="orderType">
        /// 定制单类型（[NONE]总部调拨订货单，[BULKORDER]经销商卖货单，[CUSTOM]经销商定制单，[CUSTOMSPECIAL]顾客定制单）
        /// </param>
        public DataSet GetShopReturnNoticeForSizeHorizontal(string billId, OrderType orderType)
        {
            DataAccess dal = new DataAccess();
            IDataParameter[] idp = {
				dal.AddParameter("@billId",DataAccess.DataType.VarChar),
				dal.AddParameter("@orderType",DataAccess.DataType.VarChar)
			};
            idp[0].Value = billId;
            // OrderType.NONE is sent as DBNull. Any other value is sent as its enum name, for
            // example CUSTOM.
            if (orderType != OrderType.NONE) idp[1].Value = orderType.ToString();
            else idp[1].Value = DBNull.Value;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetRenoticeForSizeHorizontal";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = idp;

            // The five result sets are named by position: Renotice, RenoticeGoods, RenoticeDetail,
            // SizeClass and Goods. The procedure must return at least five, or the table indexer
            // throws, and the naming must happen before the relations below look tables up by
            // name.
            DataSet ds = dal.ExecuteQueryDataSet(cs);
            ds.Tables[0].TableName = "Renotice";
            ds.Tables[1].TableName = "RenoticeGoods";
            ds.Tables[2].TableName = "RenoticeDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";

            // This overload of DataRelationCollection.Add creates constraints by default. A child
            // value with no matching parent row, or a duplicate value in a parent column, makes
            // the call throw.
            ds.Relations.Add("Renotice_RenoticeDetail", ds.Tables["Renotice"].Columns["RenoticeId"], ds.Tables["RenoticeDetail"].Columns["RenoticeId"]);
            ds.Relations.Add("Renotice_RenoticeGoods", ds.Tables["Renotice"].Columns["RenoticeId"], ds.Tables["RenoticeGoods"].Columns["RenoticeId"]);
            // RenoticeDetail has two parents, Renotice and RenoticeGoods, so each detail row needs
            // matches for both RenoticeId and RenoticeGoodsId.
            ds.Relations.Add("RenoticeGoods_RenoticeDetail", ds.Tables["RenoticeGoods"].Columns["RenoticeGoodsId"], ds.Tables["RenoticeDetail"].Columns["RenoticeGoodsId"]);
            // Goods is the parent of both RenoticeGoods and RenoticeDetail by Goods_No, so every
            // goods number in those tables must appear in the Goods table.
            ds.Relations.Add("Goods_RenoticeGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["RenoticeGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_RenoticeDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["RenoticeDetail"].Columns["Goods_No"]);
            // SizeClass is the parent of three tables, matching its SizeClass column to each
            // child's size_class.
            ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_RenoticeGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["RenoticeGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_RenoticeDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["RenoticeDetail"].Columns["size_class"]);

            return ds;
        }
        #endregion
    }
}
