/*
 * Saves and reads shop delivery bills through stored procedures and SQL text run on the shared
 * DataAccess helper. A save stages the header, goods lines and size lines into three global
 * temporary tables created for that call. It then runs one save procedure that reads those tables,
 * with every command in a single transaction, and returns the bill ID that the procedure reports.
 * The list and detail queries either turn a filter object into an SQL condition string or call
 * fixed procedures, then copy the rows into ShopDelivery, BillDetail3 and BillDetail2 objects, or
 * name and relate the tables of a returned DataSet. Posting runs in the caller's transaction or in
 * one it opens itself, and can also create and post a matching ShopTin bill and write
 * AccountingList rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorvitec.DB;
using System.Data;
using LorsaTix.Filter;
using Dorvitec.Io;
using Torvoza.Common.Dal;
using System.Data.SqlClient;
using Torvoza.Core;
using Torvoza.Fgs.DAL;
using System.Data.Common;

namespace LorsaTix
{
    /// <summary>
    /// 店铺发货单业务委托处理类。
    /// </summary>
    public class ShopDeliveryBusiness
    {

        #region 公共方法
        /// <summary>
        /// 保存零售单。
        /// </summary>
        /// <param name="shopDelivery">零售单信息</param>
        public string SaveShopDelivery(LorsaTix.Base.ShopDelivery shopDelivery)
        {
            // 设置单据状态
            int objectState = 0;
            // Maps the bill's change state to the code the procedures expect: Added is 1, Modified
            // is 2 and Deleted is 3. The same code later decides whether detail lines are staged
            // and which ID is returned.
            switch (shopDelivery.ObjectState)
            {
                case ObjectState.Added:
                    objectState = 1;
                    break;
                case ObjectState.Modified:
                    objectState = 2;
                    break;
                case ObjectState.Deleted:
                    objectState = 3;
                    break;
                // An unchanged bill, or any other state value, returns its existing DeliveryId at
                // once, so no temporary table is created and nothing reaches the database.
                case ObjectState.Unchanged:
                default:
                    return shopDelivery.DeliveryId; // 单据没有改变则返回原ID
            }

            // 数据对象
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            // 临时表名
            string tmp2 = "##" + Guid.NewGuid().ToString().Replace("-", "");
            // Each name is "##" plus a new Guid with its dashes removed, so every call gets its
            // own global temporary tables. tmp2 receives goods lines, tmp3 receives size lines and
            // tmp4 receives the header, and all later commands address the tables through these
            // names.
            string tmp3 = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmp4 = "##" + Guid.NewGuid().ToString().Replace("-", ""); // 临时数据表，用以传递数据

            // SQL命令表
            System.Collections.ArrayList cmdSQLList = new System.Collections.ArrayList(); ;

            // 建立传递临时表
            IDataParameter[] paraList1 = new IDataParameter[]{da.AddParameter("@tmpTable"
													, Dorvitec.DB.DataAccess.DataType.DT_String)
            };
            // Commands are queued in cmdSQLList in the order they will run. The three create
            // procedures come first, so the tables exist before any insert writes into them.
            paraList1[0].Value = tmp2;

            // Creates the table named by tmp2, which the goods-line loop below fills through
            // pn_GenericInsertGoodsTable.
            Dorvitec.DB.DataAccess.CommandStruct cmdStruct1 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct1.CommandText = "pn_CreateDetailTable2";
            cmdStruct1.Parameters = paraList1;
            cmdStruct1.CommandType = CommandType.StoredProcedure;

            // 添加命令
            cmdSQLList.Add(cmdStruct1);

            // Creates the table named by tmp3, which the size-line loop below fills through
            // pn_GenericInsertDetailTable.
            IDataParameter[] paraList2 = new IDataParameter[]{da.AddParameter("@tmpTable"
													, Dorvitec.DB.DataAccess.DataType.DT_String)
            };
            paraList2[0].Value = tmp3;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct2 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct2.CommandText = "pn_CreateDetailTable3";
            cmdStruct2.Parameters = paraList2;
            cmdStruct2.CommandType = CommandType.StoredProcedure;

            // 添加命令
            cmdSQLList.Add(cmdStruct2);

            // Creates the header table named by tmp4. It is passed as @tmpGeneric here and again
            // in the header insert and the final save call.
            IDataParameter[] paraList3 = new IDataParameter[]{da.AddParameter("@tmpGeneric"
													, Dorvitec.DB.DataAccess.DataType.DT_String)
            };
            paraList3[0].Value = tmp4;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct3 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct3.CommandText = "pn_CreateShopDeliveryTable";
            cmdStruct3.Parameters = paraList3;
            cmdStruct3.CommandType = CommandType.StoredProcedure;

            // 添加命令
            cmdSQLList.Add(cmdStruct3);

            // 插入传递数据到临时表
            IDataParameter[] paraList4 = new IDataParameter[]{da.AddParameter("@tmpGeneric"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@billState"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@type"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@DeliveryId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@manualId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@customerId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@customerId2"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@DeliveryDate"
													, Dorvitec.DB.DataAccess.DataType.DT_DateTime),
															  da.AddParameter("@remark"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@operator"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@inputDate"
													, Dorvitec.DB.DataAccess.DataType.DT_DateTime),
															  da.AddParameter("@ShopApplyOutID"
													, Dorvitec.DB.DataAccess.DataType.DT_String)

            };

            // The values are set by index, so each index must match the parameter declared at that
            // position in the array above: index 1 carries the bill state code and index 2 the
            // fixed type 1.
            paraList4[0].Value = tmp4;
            paraList4[1].Value = objectState;
            paraList4[2].Value = 1; // 店发类型为1
            paraList4[3].Value = shopDelivery.DeliveryId;
            paraList4[4].Value = shopDelivery.ManualId;
            paraList4[5].Value = shopDelivery.CustomerId;
            paraList4[6].Value = shopDelivery.CustomerId2;

            // A DeliveryDate still at DateTime.MinValue counts as unset, so @DeliveryDate keeps
            // whatever value AddParameter gave it. InputDate below follows the same rule.
            if (shopDelivery.DeliveryDate > DateTime.MinValue)
                paraList4[7].Value = shopDelivery.DeliveryDate;

            paraList4[8].Value = shopDelivery.Remark;
            // @operator receives the bill's UserId.
            paraList4[9].Value = shopDelivery.UserId;

            if (shopDelivery.InputDate > DateTime.MinValue)
                paraList4[10].Value = shopDelivery.InputDate;

            // The ShopApplyoutId of the bill goes into the last parameter, @ShopApplyOutID.
            paraList4[11].Value = shopDelivery.ShopApplyoutId;
            Dorvitec.DB.DataAccess.CommandStruct cmdStruct4 = new Dorvitec.DB.DataAccess.CommandStruct();
            // The header insert is queued for every state, including delete. Only the detail loops
            // below depend on the state.
            cmdStruct4.CommandText = "pn_InsertShopDeliveryTable";
            cmdStruct4.Parameters = paraList4;
            cmdStruct4.CommandType = CommandType.StoredProcedure;

            // 添加命令
            cmdSQLList.Add(cmdStruct4);

            // 新增或修改数据
            if (objectState != 3)
            {
                // Goods lines are staged only for add and modify, so a delete sends the header
                // alone. Null entries in the array are skipped.
                foreach (LorsaTix.Base.BillDetail3 billDetail3 in shopDelivery.BillDetail3)
                {
                    if (billDetail3 != null)
                    {

                        // A new parameter array is built for every line, because each queued
                        // command keeps its own array until the transaction runs.
                        IDataParameter[] paraList7 = new IDataParameter[]{da.AddParameter("@tmpTable"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@saveState"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@autoId"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@billId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@detailId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@goodsId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@quantity"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@retailPrice"
													, Dorvitec.DB.DataAccess.DataType.DT_Decimal),
															  da.AddParameter("@balancePrice"
													, Dorvitec.DB.DataAccess.DataType.DT_Decimal),
															  da.AddParameter("@factPrice"
													, Dorvitec.DB.DataAccess.DataType.DT_Decimal),
															  da.AddParameter("@discount"
													, Dorvitec.DB.DataAccess.DataType.DT_Decimal),
															  da.AddParameter("@balancePrice2"
													, Dorvitec.DB.DataAccess.DataType.DT_Decimal)
                };
                        // i walks the parameter array in declaration order, so the values below
                        // must stay in the same sequence as the parameters declared above.
                        int i = 0;
                        paraList7[i++].Value = tmp2;
                        // Each line carries its own state code, separate from the bill's. An
                        // unchanged line reaches continue, which moves on to the next line before
                        // any command is built, so only changed lines reach tmp2.
                        switch (billDetail3.ObjectState)
                        {
                            case ObjectState.Added:
                                paraList7[i++].Value = 1;
                                break;
                            case ObjectState.Modified:
                                paraList7[i++].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                paraList7[i++].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                paraList7[i++].Value = 0;
                                continue;
                        }
                        // AutoId identifies the existing row for modify and delete lines.
                        paraList7[i++].Value = billDetail3.AutoId;
                        // @billId comes from the bill header rather than from the line, so every
                        // staged line is tied to the bill being saved.
                        paraList7[i++].Value = shopDelivery.DeliveryId;
                        paraList7[i++].Value = billDetail3.DetailId;
                        paraList7[i++].Value = billDetail3.GoodsId;
                        // The line's Number is sent as @quantity.
                        paraList7[i++].Value = billDetail3.Number;
                        paraList7[i++].Value = billDetail3.RetailPrice;
                        paraList7[i++].Value = billDetail3.BalancePrice;
                        paraList7[i++].Value = billDetail3.FactPrice; ;
                        paraList7[i++].Value = billDetail3.Discount;
                        paraList7[i++].Value = billDetail3.BalancePrice2;

                        // 创建相应的新增或更新命令
                        Dorvitec.DB.DataAccess.CommandStruct cmdStruct7 = new Dorvitec.DB.DataAccess.CommandStruct();
                        // One insert command is queued per changed goods line, each targeting the
                        // table named by tmp2.
                        cmdStruct7.CommandText = "pn_GenericInsertGoodsTable";
                        cmdStruct7.CommandType = CommandType.StoredProcedure;
                        cmdStruct7.Parameters = paraList7;

                        // 添加命令
                        cmdSQLList.Add(cmdStruct7);
                    }
                }
            }

            if (objectState != 3)
            {
                // Size lines follow the same pattern as goods lines: they are staged into tmp3
                // only when the bill is not being deleted, and null or unchanged entries are
                // skipped.
                foreach (LorsaTix.Base.BillDetail2 billDetail2 in shopDelivery.BillDetail2)
                {
                    if (billDetail2 != null)
                    {
                        IDataParameter[] paraList9 = new IDataParameter[]{da.AddParameter("@tmpTable"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@saveState"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@autoId"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@detailId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@colorId"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@goodsLong"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@numbers"
													, Dorvitec.DB.DataAccess.DataType.DT_String)
                };

                        // As above, i fixes the order in which values fill the parameters, and the
                        // state code sits at index 1.
                        int i = 0;
                        paraList9[i++].Value = tmp3;
                        switch (billDetail2.ObjectState)
                        {
                            case ObjectState.Added:
                                paraList9[i++].Value = 1;
                                break;
                            case ObjectState.Modified:
                                paraList9[i++].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                paraList9[i++].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                paraList9[i++].Value = 0;
                                continue;
                        }
                        paraList9[i++].Value = billDetail2.AutoId;
                        paraList9[i++].Value = billDetail2.DetailId;
                        paraList9[i++].Value = billDetail2.ColorId;
                        paraList9[i++].Value = billDetail2.GoodsLong;
                        // Joins the quantities per size into a comma list. A comma is added before
                        // every value and the first one is then dropped. For SizeNumber [3, 0, 5]
                        // the loop builds ",3,0,5" and Substring(1) gives "3,0,5"; an empty array
                        // leaves an empty string.
                        string sizeNumber = "";
                        for (int j = 0; j < billDetail2.SizeNumber.Length; j++)
                        {
                            sizeNumber += "," + billDetail2.SizeNumber[j].ToString();
                        }
                        if (!sizeNumber.Equals(""))
                            sizeNumber = sizeNumber.Substring(1);
                        paraList9[i++].Value = sizeNumber;

                        // 创建相应的新增或更新命令
                        Dorvitec.DB.DataAccess.CommandStruct cmdStruct9 = new Dorvitec.DB.DataAccess.CommandStruct();
                        // One command is queued per changed size line, targeting the table named
                        // by tmp3.
                        cmdStruct9.CommandText = "pn_GenericInsertDetailTable";
                        cmdStruct9.CommandType = CommandType.StoredProcedure;
                        cmdStruct9.Parameters = paraList9;

                        // 添加命令
                        cmdSQLList.Add(cmdStruct9);
                    }
                }
            }

            // Keeps a reference to the output parameter so its value can be read after the
            // transaction has run.
            IDataParameter maxBillIdPara = null;
            // 实施批量新增
            IDataParameter[] paraList5 = new IDataParameter[]{da.AddParameter("@billState"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@type"
													, Dorvitec.DB.DataAccess.DataType.DT_Int32),
															  da.AddParameter("@tmpGeneric"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@tmpTable2"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@tmpTable3"
													, Dorvitec.DB.DataAccess.DataType.DT_String),
															  da.AddParameter("@maxBillId"
													, Dorvitec.DB.DataAccess.DataType.DT_String, 20)

            };
            // pn_SaveShopDelivery receives the bill state, type 1 and all three temporary table
            // names, so it works from everything staged above.
            paraList5[0].Value = objectState;
            paraList5[1].Value = 1;
            paraList5[2].Value = tmp4;
            paraList5[3].Value = tmp2;
            paraList5[4].Value = tmp3;
            // @maxBillId is declared with length 20 and set as an output parameter. Its value
            // after execution is what this method returns for add and modify.
            paraList5[5].Direction = ParameterDirection.Output;
            maxBillIdPara = paraList5[5];
            Dorvitec.DB.DataAccess.CommandStruct cmdStruct5 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct5.CommandText = "pn_SaveShopDelivery";
            cmdStruct5.Parameters = paraList5;
            cmdStruct5.CommandType = CommandType.StoredProcedure;

            // Queued last, so the save runs only after every staging command has been queued
            // before it.
            cmdSQLList.Add(cmdStruct5);

            if (GlobalResource.IoLogDB)
            {
                // Builds a comma list of the queued procedure names for the log. The list always
                // holds at least the three create commands, the header insert and the save, so
                // Substring(1) always has a leading comma to drop.
                string cmdSQLListText = "";
                foreach (Dorvitec.DB.DataAccess.CommandStruct cmdSQL in cmdSQLList)
                    cmdSQLListText += "," + cmdSQL.CommandText;

                cmdSQLListText = cmdSQLListText.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程" + cmdSQLListText + "。");
            }

            // 执行事务
            da.ExecuteTran(cmdSQLList);

            // The completion message has its own switch, IoLogBusinessMethod, separate from
            // IoLogDB, which controls the command-list log above.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行SaveShopDelivery(shopDelivery:object)。");

            // 返回ID
            if (objectState == 3) return shopDelivery.DeliveryId;
            else return maxBillIdPara.Value.ToString();
        }
        #endregion 公共方法

        #region 私有方法

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal: a'b
            // becomes a''b. A null input returns null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 解析店铺发货单查询参数
        /// </summary>
        /// <param name="filter">店铺发货单查询参数</param>
        private string ParseFilter(LorsaTix.Filter.ShopDeliveryFilter filter)
        {
            // These fragments build conditions such as " AND DeliveryId like '%SD01%'", which
            // matches any ID containing the text.
            string like = " like '%"; // 模糊匹配
            string like2 = "%'"; // 模糊匹配
            string equals = "="; // 相等匹配
            string great = ">"; // 大于
            string less = "<"; // 小于
            string pot = "'"; // 撇号

            // Every condition starts with " AND ", so the result is either empty or a chain of AND
            // clauses meant to follow an existing WHERE condition.
            string sql = "";

            // 加入权限过滤
            string rightCust = "RightCust";
            // IsEditRight switches the permission check from the RightCust table to RightCustEdit.
            if (filter.IsEditRight) {
                rightCust = "RightCustEdit";
            }
            if (
                !string.IsNullOrEmpty(filter.UserNo)
                )
            {
                // A row passes when the user has a permission row for its CustomerID, or has a row
                // whose Customer_id is the literal '全部', which matches any bill. When UserNo is
                // null or empty, no permission clause is added at all.
                sql += " AND (EXISTS (SELECT * FROM " + rightCust + " WHERE Customer_id=CustomerID AND UserNo='" + EscapeSql(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + rightCust + " WHERE Customer_id='全部' AND UserNo='" + EscapeSql(filter.UserNo) + "'))";
            }

            // 判断不为空则加入条件查询语句中
            if (filter.DeliveryId != null)
                if (!filter.DeliveryId.Equals("")) sql += " AND DeliveryId" + like + EscapeSql(filter.DeliveryId) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.Shop2 != null)
                if (!filter.Shop2.Equals("")) sql += " AND customerId2" + like + EscapeSql(filter.Shop2) + like2;

            // Null and empty text are both skipped. The abbreviation fields use a contains match.
            if (filter.Shop2Abbrev != null)
                if (!filter.Shop2Abbrev.Equals("")) sql += " AND customerAbbrev2" + like + EscapeSql(filter.Shop2Abbrev) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.Shop != null)
                if (!filter.Shop.Equals("")) sql += " AND customerId='" + EscapeSql(filter.Shop) + "'";

            // The Shop filter above is an exact match on customerId, while its abbreviation here
            // uses a contains match.
            if (filter.ShopAbbrev != null)
                if (!filter.ShopAbbrev.Equals("")) sql += " AND customerAbbrev" + like + EscapeSql(filter.ShopAbbrev) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.BeginDate > DateTime.MinValue)
                sql += " AND DeliveryDate" + great + equals + pot + filter.BeginDate.ToString("yyyy-MM-dd") + pot;

            // 判断不为空则加入条件查询语句中
            if (filter.EndDate > DateTime.MinValue)
                sql += " AND DeliveryDate" + less + equals + pot + filter.EndDate.ToString("yyyy-MM-dd") + pot;

            // 判断不为空则加入条件查询语句中
            if (filter.MakerId != null)
                if (!filter.MakerId.Equals("")) sql += " AND userId" + like + EscapeSql(filter.MakerId) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.MakerName != null)
                if (!filter.MakerName.Equals("")) sql += " AND userName" + like + EscapeSql(filter.MakerName) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.Remark != null)
                if (!filter.Remark.Equals("")) sql += " AND remark" + like + EscapeSql(filter.Remark) + like2;

            // 判断不为空则加入条件查询语句中
            switch (filter.PostedState)
            {
                // Posted adds posted=1 and Unposted adds posted<>1. Any other PostState value adds
                // no condition.
                case PostState.Posted:
                    sql += " AND posted=1";
                    break;
                case PostState.Unposted:
                    sql += " AND posted<>1";
                    break;
            }

            // 判断不为空则加入条件查询语句中
            if (filter.BeginPostedDate > DateTime.MinValue)
                sql += " AND postedDate" + great + equals + pot + filter.BeginPostedDate.ToString("yyyy-MM-dd") + pot;
            // Date bounds are inclusive (>= and <=) and are written as yyyy-MM-dd literals, so any
            // time of day on the filter value is dropped. A bound left at DateTime.MinValue adds
            // nothing.
            if (filter.EndPostedDate > DateTime.MinValue)
                sql += " AND postedDate" + less + equals + pot + filter.EndPostedDate.ToString("yyyy-MM-dd") + pot;

            // 判断不为空则加入条件查询语句中
            if (filter.BeginInputDate > DateTime.MinValue)
                sql += " AND inputDate" + great + equals + pot + filter.BeginInputDate.ToString("yyyy-MM-dd") + pot;
            if (filter.EndInputDate > DateTime.MinValue)
                sql += " AND inputDate" + less + equals + pot + filter.EndInputDate.ToString("yyyy-MM-dd") + pot;

            // 判断不为空则加入条件查询语句中
            if (filter.PostedUser != null)
                if (!filter.PostedUser.Equals("")) sql += " AND postedUser" + like + EscapeSql(filter.PostedUser) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.PostedUserName != null)
                if (!filter.PostedUserName.Equals("")) sql += " AND postedUserName" + like + EscapeSql(filter.PostedUserName) + like2;

            // 判断不为空则加入条件查询语句中
            if (filter.ManualId != null)
                if (!filter.ManualId.Equals("")) sql += " AND manualId" + like + EscapeSql(filter.ManualId) + like2;

            // These three checks use string.IsNullOrEmpty, which skips the same null-or-empty
            // cases as the paired checks above.
            if (!string.IsNullOrEmpty(filter.GoodsNo))
            {
                sql += " AND Goods_No" + like + EscapeSql(filter.GoodsNo) + like2;
            }
            if (!string.IsNullOrEmpty(filter.ShopApplyoutID))
            {
                sql += " AND ShopApplyoutID" + like + EscapeSql(filter.ShopApplyoutID) + like2;
            }
            if (!string.IsNullOrEmpty(filter.ShopApplyoutManualID))
            {
                sql += " AND ShopApplyoutManualID" + like + EscapeSql(filter.ShopApplyoutManualID) + like2;
            }

            // For agent users, the allowed customers come from CustomerBusiness.Find. It is
            // queried with a one-table DataSet of ID/Data pairs that carry the user number, the
            // agent flag "1" and the edit-right flag as "1" or "0".
            if (filter.IsAgent)
            {
                DataSet ds = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("ID", typeof(string));
                dt.Columns.Add("Data", typeof(string));
                dt.Rows.Add(new object[] { "__UserNo", filter.UserNo });
                dt.Rows.Add(new object[] { "IsAgent", "1" });
                dt.Rows.Add(new object[] { "IsEditRight", filter.IsEditRight ? "1" : "0" });
                ds.Tables.Add(dt);
                // Only the first table of the result is used, and its Customer_ID column supplies
                // the list.
                DataTable customer = CustomerBusiness.Find(ds).Tables[0];
                string customerIDs = "";
                foreach (DataRow dr in customer.Rows)
                {
                    // Each ID is escaped, quoted and given a leading comma. IDs A and B give
                    // ",'A','B'", and Remove(0, 1) below drops the first comma.
                    customerIDs += ",'" + EscapeSql(dr["Customer_ID"].ToString()) + "'";
                }
                if (customerIDs.Length > 0)
                {
                    customerIDs = customerIDs.Remove(0, 1);
                    sql += " AND CustomerID IN (" + customerIDs + ")";
                }
                else
                {
                    // When no customer is allowed, the always-false 1 = 2 is added, so the query
                    // returns no rows instead of losing the restriction.
                    sql += " AND 1 = 2";
                }
            }

            return sql;
        }
        #endregion 私有方法

        #region 公共方法

        /// <summary>
        /// 零售调入调出单
        /// </summary>
        /// <param name="tinshop"></param>
        /// <param name="toutshop"></param>
        /// <returns></returns>
        public LorsaTix.Base.ShopDelivery[] GetShopDeliveryListForShopAccept(string tinshop, string toutshop)
        {
            // Starts as an empty array, so callers get a zero-length result rather than null when
            // nothing matches.
            LorsaTix.Base.ShopDelivery[] shopDeliveryList = new LorsaTix.Base.ShopDelivery[0];

            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@tinshop", DataAccess.DataType.DT_String),
															 da.AddParameter("@toutshop", DataAccess.DataType.DT_String)};
            // Both shop codes go to pn_GetShopDeliveryListForShopAccept as given, including null
            // or empty values.
            paraList[0].Value = tinshop;
            paraList[1].Value = toutshop;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetShopDeliveryListForShopAccept";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            DataTable list = da.ExecuteQueryDataTable(cmdStruct);

            // One ShopDelivery is built per returned row, in row order.
            if (list.Rows.Count >= 1)
            {
                shopDeliveryList = new LorsaTix.Base.ShopDelivery[list.Rows.Count];
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    shopDeliveryList[i] = new LorsaTix.Base.ShopDelivery();
                    shopDeliveryList[i].DeliveryId = list.Rows[i]["DeliveryId"].ToString();
                    // A DBNull date leaves the property at its default. For other values, TryParse
                    // writes DateTime.MinValue to the out variable when the text does not parse,
                    // so the value copied from the property beforehand is overwritten either way.
                    if (list.Rows[i]["DeliveryDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].DeliveryDate;
                        DateTime.TryParse(list.Rows[i]["DeliveryDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].DeliveryDate = tempDateTime;
                    }
                    shopDeliveryList[i].CustomerId = list.Rows[i]["customerId"].ToString();
                    shopDeliveryList[i].CustomerId2 = list.Rows[i]["customerId2"].ToString();
                    shopDeliveryList[i].UserId = list.Rows[i]["userId"].ToString();
                    shopDeliveryList[i].Remark = list.Rows[i]["remark"].ToString();
                    // posted becomes false when the column is DBNull. Otherwise Boolean.Parse
                    // accepts "True" or "False" in any case and throws FormatException on other
                    // text.
                    shopDeliveryList[i].Posted = (list.Rows[i]["posted"] != DBNull.Value &&
                        Boolean.Parse(list.Rows[i]["posted"].ToString()));
                    if (list.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].PostedDate;
                        // DataRow column lookup falls back to a case-insensitive match, so
                        // "PostedDate" finds the postedDate column checked above. The same holds
                        // for InputDate.
                        DateTime.TryParse(list.Rows[i]["PostedDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].PostedDate = tempDateTime;
                    }
                    shopDeliveryList[i].PostedUser = list.Rows[i]["postedUser"].ToString();
                    if (list.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].InputDate;
                        DateTime.TryParse(list.Rows[i]["InputDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].InputDate = tempDateTime;
                    }
                    shopDeliveryList[i].ManualId = list.Rows[i]["manualId"].ToString();
                    shopDeliveryList[i].UserName = list.Rows[i]["userName"].ToString();
                    shopDeliveryList[i].CustomerAbbrev = list.Rows[i]["customerAbbrev"].ToString();
                    shopDeliveryList[i].CustomerAbbrev2 = list.Rows[i]["customerAbbrev2"].ToString();
                    shopDeliveryList[i].PostedUserName = list.Rows[i]["postedUserName"].ToString();
                }
            }

            return shopDeliveryList;
        }

        /// <summary>
        /// 获取零售单列表
        /// </summary>
        /// <param name="filter">零售单查询参数</param>
        /// <returns>零售单列表</returns>
        public LorsaTix.Base.ShopDelivery[] GetShopDeliveryList(LorsaTix.Filter.ShopDeliveryFilter filter)
        {
            // The empty array is returned when the filtered query yields no rows.
            LorsaTix.Base.ShopDelivery[] shopDeliveryList = new LorsaTix.Base.ShopDelivery[0];

            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@filter", DataAccess.DataType.DT_String)};
            // ParseFilter turns the filter into an SQL condition string, which is sent as the
            // single @filter parameter.
            paraList[0].Value = ParseFilter(filter);

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetShopDeliveryList";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopDeliveryList(ShopDeliveryFilter:" + filter.ToString() + ")。");
            DataTable list = da.ExecuteQueryDataTable(cmdStruct);

            if (list.Rows.Count >= 1)
            {
                shopDeliveryList = new LorsaTix.Base.ShopDelivery[list.Rows.Count];
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    shopDeliveryList[i] = new LorsaTix.Base.ShopDelivery();
                    // The row mapping matches GetShopDeliveryListForShopAccept, with the optional
                    // Finished column added.
                    shopDeliveryList[i].DeliveryId = list.Rows[i]["DeliveryId"].ToString();
                    if (list.Rows[i]["DeliveryDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].DeliveryDate;
                        DateTime.TryParse(list.Rows[i]["DeliveryDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].DeliveryDate = tempDateTime;
                    }
                    shopDeliveryList[i].CustomerId = list.Rows[i]["customerId"].ToString();
                    shopDeliveryList[i].CustomerId2 = list.Rows[i]["customerId2"].ToString();
                    shopDeliveryList[i].UserId = list.Rows[i]["userId"].ToString();
                    shopDeliveryList[i].Remark = list.Rows[i]["remark"].ToString();
                    shopDeliveryList[i].Posted = (list.Rows[i]["posted"] != DBNull.Value &&
                        Boolean.Parse(list.Rows[i]["posted"].ToString()));
                    if (list.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].PostedDate;
                        DateTime.TryParse(list.Rows[i]["PostedDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].PostedDate = tempDateTime;
                    }
                    shopDeliveryList[i].PostedUser = list.Rows[i]["postedUser"].ToString();
                    if (list.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].InputDate;
                        DateTime.TryParse(list.Rows[i]["InputDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].InputDate = tempDateTime;
                    }
                    shopDeliveryList[i].ManualId = list.Rows[i]["manualId"].ToString();
                    shopDeliveryList[i].UserName = list.Rows[i]["userName"].ToString();
                    shopDeliveryList[i].CustomerAbbrev = list.Rows[i]["customerAbbrev"].ToString();
                    shopDeliveryList[i].CustomerAbbrev2 = list.Rows[i]["customerAbbrev2"].ToString();
                    shopDeliveryList[i].PostedUserName = list.Rows[i]["postedUserName"].ToString();
                    // Finished is read only when the procedure returns that column. Otherwise it
                    // keeps its default.
                    if (list.Columns.Contains("Finished"))
                        shopDeliveryList[i].Finished = Boolean.Parse(list.Rows[i]["Finished"].ToString());
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryList(filter:" + filter + ")。");

            return shopDeliveryList;
        }

        /// <summary>
        /// 获取零售单查询包含明细
        /// </summary>
        /// <returns>零售单</returns>
        public LorsaTix.Base.ShopDelivery GetShopDeliveryContainsDetail(string DeliveryId)
        {
            // Set only when the header result set has a row.
            LorsaTix.Base.ShopDelivery shopDelivery = null;

            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@DeliveryId", DataAccess.DataType.DT_String)};
            paraList[0].Value = DeliveryId;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetShopDeliveryContainsDetail";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopDeliveryContainsDetail(@DeliveryId:" + DeliveryId + ")。");
            // The procedure returns at least three result sets, read by index: the header first,
            // then the goods lines, then the size lines.
            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);

            DataTable list = ds.Tables[0];

            if (list.Rows.Count >= 1)
            {
                shopDelivery = new LorsaTix.Base.ShopDelivery();
                // Only the first header row is read.
                shopDelivery.DeliveryId = list.Rows[0]["DeliveryId"].ToString();
                if (list.Rows[0]["DeliveryDate"] != DBNull.Value)
                {
                    DateTime tempDateTime = shopDelivery.DeliveryDate;
                    DateTime.TryParse(list.Rows[0]["DeliveryDate"].ToString(), out tempDateTime);
                    shopDelivery.DeliveryDate = tempDateTime;
                }
                shopDelivery.CustomerId = list.Rows[0]["customerId"].ToString();
                shopDelivery.CustomerId2 = list.Rows[0]["customerId2"].ToString();
                shopDelivery.CustomerAbbrev = list.Rows[0]["customerAbbrev"].ToString();
                shopDelivery.CustomerAbbrev2 = list.Rows[0]["customerAbbrev2"].ToString();
                shopDelivery.UserId = list.Rows[0]["userId"].ToString();
                shopDelivery.Remark = list.Rows[0]["remark"].ToString();
                // ShopApplyoutId is filled here but not in the list methods above.
                shopDelivery.ShopApplyoutId = list.Rows[0]["shopApplyoutId"].ToString();
                shopDelivery.Posted = (list.Rows[0]["posted"] != DBNull.Value &&
                    Boolean.Parse(list.Rows[0]["posted"].ToString()));
                if (list.Rows[0]["postedDate"] != DBNull.Value)
                {
                    DateTime tempDateTime = shopDelivery.PostedDate;
                    DateTime.TryParse(list.Rows[0]["PostedDate"].ToString(), out tempDateTime);
                    shopDelivery.PostedDate = tempDateTime;
                }
                shopDelivery.PostedUser = list.Rows[0]["postedUser"].ToString();
                if (list.Rows[0]["inputDate"] != DBNull.Value)
                {
                    DateTime tempDateTime = shopDelivery.InputDate;
                    DateTime.TryParse(list.Rows[0]["InputDate"].ToString(), out tempDateTime);
                    shopDelivery.InputDate = tempDateTime;
                }
                shopDelivery.ManualId = list.Rows[0]["manualId"].ToString();
                shopDelivery.UserName = list.Rows[0]["userName"].ToString();
                shopDelivery.PostedUserName = list.Rows[0]["postedUserName"].ToString();
                // JiZhang, JiZhangOperator and JiZhangDate are optional columns, each read only
                // when present. JiZhang becomes false on DBNull, while the operator and the date
                // keep their defaults on DBNull.
                if (list.Columns.Contains("JiZhang"))
                {
                    shopDelivery.JiZhang = (list.Rows[0]["JiZhang"] != DBNull.Value &&
                    Boolean.Parse(list.Rows[0]["JiZhang"].ToString()));
                }
                if (list.Columns.Contains("JiZhangOperator"))
                {
                    object jzOperator = list.Rows[0]["JiZhangOperator"];
                    if (jzOperator != DBNull.Value && jzOperator != null)
                    {
                        shopDelivery.JiZhangOperator = jzOperator.ToString();
                    }
                }
                if (list.Columns.Contains("JiZhangDate"))
                {
                    if (list.Rows[0]["JiZhangDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDelivery.JiZhangDate;
                        DateTime.TryParse(list.Rows[0]["JiZhangDate"].ToString(), out tempDateTime);
                        shopDelivery.JiZhangDate = tempDateTime;
                    }
                }
            }




            // The second result set holds goods lines. Each row becomes a BillDetail3 whose BillId
            // is the requested DeliveryId.
            DataTable tableDetail3 = ds.Tables[1];
            if (tableDetail3.Rows.Count >= 1)
            {
                shopDelivery.BillDetail3 = new LorsaTix.Base.BillDetail3[tableDetail3.Rows.Count];
                for (int i = 0; i < tableDetail3.Rows.Count; i++)
                {
                    // 初始化零售单明细
                    shopDelivery.BillDetail3[i] = new LorsaTix.Base.BillDetail3();
                    shopDelivery.BillDetail3[i].BillId = DeliveryId;
                    shopDelivery.BillDetail3[i].SizeClass = tableDetail3.Rows[i]["size_class"].ToString();
                    // 获取零售单信息
                    shopDelivery.BillDetail3[i].BillId = DeliveryId;
                    shopDelivery.BillDetail3[i].DetailId = tableDetail3.Rows[i]["detailId"].ToString();
                    shopDelivery.BillDetail3[i].GoodsId = tableDetail3.Rows[i]["goodsId"].ToString();
                    shopDelivery.BillDetail3[i].GoodsName = tableDetail3.Rows[i]["goodsName"].ToString();
                    // Numeric columns are parsed from their text only when they are not DBNull, so
                    // a NULL leaves the property at its default of 0.
                    if (tableDetail3.Rows[i]["unitPrice"] != DBNull.Value)
                        shopDelivery.BillDetail3[i].UnitPrice = decimal.Parse(tableDetail3.Rows[i]["unitPrice"].ToString());
                    if (tableDetail3.Rows[i]["retailPrice"] != DBNull.Value)
                        shopDelivery.BillDetail3[i].RetailPrice = decimal.Parse(tableDetail3.Rows[i]["retailPrice"].ToString());
                    if (tableDetail3.Rows[i]["balancePrice"] != DBNull.Value)
                        shopDelivery.BillDetail3[i].BalancePrice = decimal.Parse(tableDetail3.Rows[i]["balancePrice"].ToString());
                    if (tableDetail3.Rows[i]["number"] != DBNull.Value)
                        shopDelivery.BillDetail3[i].Number = int.Parse(tableDetail3.Rows[i]["number"].ToString());

                    if (tableDetail3.Rows[i]["Pattern"] != DBNull.Value && tableDetail3.Rows[i]["Pattern"] != null)
                        shopDelivery.BillDetail3[i].Pattern = tableDetail3.Rows[i]["Pattern"].ToString();

                    if (tableDetail3.Rows[i]["Item"] != DBNull.Value && tableDetail3.Rows[i]["Item"] != null)
                        shopDelivery.BillDetail3[i].Item = tableDetail3.Rows[i]["Item"].ToString();
                    // InPrice is optional. When it is present and not NULL it fills BalancePrice2,
                    // the same property the save path sends as @balancePrice2.
                    if (tableDetail3.Columns.Contains("InPrice") && tableDetail3.Rows[i]["InPrice"] != DBNull.Value)
                        shopDelivery.BillDetail3[i].BalancePrice2 = decimal.Parse(tableDetail3.Rows[i]["InPrice"].ToString());
                    if (tableDetail3.Rows[i]["Discount"] != DBNull.Value)
                        shopDelivery.BillDetail3[i].Discount = decimal.Parse(tableDetail3.Rows[i]["Discount"].ToString());
                }
            }

            // The third result set holds size lines. GetMaxSizeCount sets how many size columns
            // each line has.
            DataTable tableDetail2 = ds.Tables[2];
            int maxSizeClass = new GenericBusiness().GetMaxSizeCount();
            if (tableDetail2.Rows.Count >= 1)
            {
                shopDelivery.BillDetail2 = new LorsaTix.Base.BillDetail2[tableDetail2.Rows.Count];
                for (int i = 0; i < tableDetail2.Rows.Count; i++)
                {
                    // 初始化零售单明细
                    shopDelivery.BillDetail2[i] = new LorsaTix.Base.BillDetail2();
                    // autoId is kept so a later save can address the existing row for modify and
                    // delete.
                    if (tableDetail2.Rows[i]["autoId"] != DBNull.Value)
                        shopDelivery.BillDetail2[i].AutoId = int.Parse(tableDetail2.Rows[i]["autoId"].ToString());

                    shopDelivery.BillDetail2[i].BillId = DeliveryId;

                    // 获取调拨单信息
                    shopDelivery.BillDetail2[i].DetailId = tableDetail2.Rows[i]["detailId"].ToString();
                    shopDelivery.BillDetail2[i].GoodsId = tableDetail2.Rows[i]["goodsId"].ToString();
                    shopDelivery.BillDetail2[i].GoodsName = tableDetail2.Rows[i]["goodsName"].ToString();
                    shopDelivery.BillDetail2[i].ColorId = tableDetail2.Rows[i]["colorId"].ToString();
                    shopDelivery.BillDetail2[i].ColorName = tableDetail2.Rows[i]["colorName"].ToString();
                    shopDelivery.BillDetail2[i].GoodsLong = tableDetail2.Rows[i]["goodsLong"].ToString();
                    // The array length equals the maximum size count. The save path joins it back
                    // into a comma list in the same order.
                    shopDelivery.BillDetail2[i].SizeNumber = new int[maxSizeClass];
                    // Columns S1 to Sn map to indexes 0 to n-1: with a maximum of 3, S1 fills [0]
                    // and S3 fills [2], and a NULL column leaves 0. Every S column up to the
                    // maximum must exist in the result, or the column lookup throws.
                    for (int j = 1; j <= maxSizeClass; j++)
                    {
                        if (tableDetail2.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            shopDelivery.BillDetail2[i].SizeNumber[j - 1] = int.Parse(tableDetail2.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行pn_GetShopDeliveryContainsDetail(DeliveryId:" + DeliveryId + ")。");

            return shopDelivery;
        }

        /// <summary>
        /// 记帐。
        /// </summary>
        /// <param name="billId">单据编号</param>		 
        /// <param name="postedUser">记帐人</param>
        /// <param name="posted">记帐状态</param>
        public void PostedShopDelivery(string billId, string postedUser, bool posted)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            // ManualConnection together with a connection opened here keeps one open connection,
            // so the transaction below can cover every command the overload issues.
            da.ManualConnection = true;
            da.Connection = da.NewConnection();
            da.Open();

            // The transaction is started on the connection opened just above.
            System.Data.IDbTransaction tran = da.Connection.BeginTransaction();
            try
            {
                // All work runs through the overload on this connection and transaction, so a
                // failure at any step undoes the whole posting.
                PostedShopDelivery(da, tran, billId, postedUser, posted);

                tran.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back and then rethrows, so the caller still sees the failure.
                if (tran != null)
                    tran.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on success and on failure. It closes the connection and resets
                // ManualConnection on da.
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 记帐。
        /// </summary>
        /// <param name="billId">单据编号</param>		 
        /// <param name="postedUser">记帐人</param>
        /// <param name="posted">记帐状态</param>
        public void PostedShopDelivery(Dorvitec.DB.DataAccess da, IDbTransaction tran, string billId, string postedUser, bool posted)
        {
            // With posted true the full posting below runs. With false only pn_PostedShopDelivery
            // is called.
            if (posted)
            {
                // Reads the ToutShop and TinShop of the bill from ShopTout by ShopToutID.
                DataTable to = Torvoza.Common.Dal.Commons.GetTableData("ShopTout", "ToutShop,TinShop", string.Format("AND ShopToutID='{0}'", EscapeSql(billId))).Tables[0];
                if (to.Rows.Count <= 0)
                {
                    // No ShopTout row with this ID means the method returns without posting
                    // anything.
                    return;
                }
                string ToutShop = Torvoza.Core.ConvertService.ConvertToString(to.Rows[0]["ToutShop"]);
                string TinShop = Torvoza.Core.ConvertService.ConvertToString(to.Rows[0]["TinShop"]);

                // moduleId is the ModuleID used to find the Accounting rows of the linked
                // ShopApplyOut bill. It is bound as @AccountModuleID below.
                string moduleId = "ShopApplyOut";
                string remark = "店铺调出";

                // Posts the bill through the shared PostBillBusiness routine in the same
                // transaction, with today's date.
                PostBillBusiness.Post(da, tran, billId, "TOutShop", "ShopTout", "ShopToutGoods", "ShopToutDetail", "ShopToutID", "ShopToutGoodsID", postedUser, DateTime.Today, -1, 2, true, true, "智能分公司", remark);
                StringBuilder sb = new StringBuilder();

                // The ShopTin bill is created only when the TinShop option
                // Cust_ShopLoadOutPostBuildShopLoadIn reads "1".
                if (new GenericBusiness().GetCustomerOptions(TinShop, "Cust_ShopLoadOutPostBuildShopLoadIn").ToString() == "1")
                {
                    // Three new global temporary table names, built the same way as in
                    // SaveShopDelivery.
                    string tmp2 = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));
                    string tmp3 = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));
                    string tmp4 = string.Format("##{0}", Guid.NewGuid().ToString().Replace("-", ""));

                    sb.Length = 0;
                    // Copies the bill's ShopTout header, its ShopToutGoods lines and the
                    // ShopToutDetail rows belonging to those lines into the three temporary
                    // tables. {0} to {2} are filled with the table names, and @ShopToutID is bound
                    // to billId.
                    sb.AppendLine(" SELECT * INTO [{0}] FROM ShopTout WHERE ShopToutID = @ShopToutID");
                    sb.AppendLine(" SELECT * INTO [{1}] FROM ShopToutGoods WHERE ShopToutID = @ShopToutID");
                    sb.AppendLine(" SELECT * INTO [{2}] FROM ShopToutDetail ");
                    sb.AppendLine(" WHERE EXISTS( SELECT 1 FROM ShopToutGoods WHERE ShopToutID = @ShopToutID AND ShopToutDetail.ShopTOutGoodsID = ShopTOutGoodsID)");

                    Dorvitec.DB.DataAccess.CommandStruct section = new Dorvitec.DB.DataAccess.CommandStruct();
                    List<IDataParameter> sectionIDataParameter = new List<IDataParameter>();
                    IDataParameter sectionPara = da.AddParameter("@ShopToutID", Dorvitec.DB.DataAccess.DataType.DT_String);
                    sectionPara.Value = billId;
                    sectionIDataParameter.Add(sectionPara);
                    section.CommandText = string.Format(sb.ToString(), tmp2, tmp3, tmp4);
                    section.Parameters = sectionIDataParameter.ToArray();
                    section.CommandType = System.Data.CommandType.Text;
                    // Runs on the posting connection and transaction, so the copies include
                    // changes the posting call above made in this transaction.
                    da.NewCommand(section, da.Connection, tran).ExecuteNonQuery();

                    // Builds the size column list with a leading comma. For 3 sizes it is ", S1,
                    // S2, S3", and it is appended after Long in both the column list and the
                    // SELECT.
                    string sizeClassSet = "";
                    int sizeCount = new GenericBusiness().GetMaxSizeCount();
                    for (int i = 1; i <= sizeCount; i++)
                    {
                        sizeClassSet += string.Format(", S{0}", i.ToString());
                    }

                    // The result decides whether the ShopTinSS tables are filled as well.
                    bool IsUserTable = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");

                    // Gets the next ShopTin ID, which is bound as @ShopTinID in every insert of
                    // the batch.
                    string tid = new GenericBusiness().GetBillMaxId(BusinessModule.ShopAccept2);

                    sb.Length = 0;
                    // In the new header, Tout_Date becomes Tin_Date, the outbound PostUser becomes
                    // Operator, Type is 2, and the bill starts unposted with no posting date or
                    // user.
                    sb.AppendLine("INSERT  INTO ShopTin ( ShopTinID, ToutShop, TinShop, Tin_Date, Modi_Date,");
                    sb.AppendLine("                       Operator, remark, ShopToutID, Type, ");
                    sb.AppendLine("                       Posted, PostedDate, PostUser, Input_Date )");
                    sb.AppendLine("        SELECT  @ShopTinID, ToutShop, TinShop, Tout_Date, Modi_Date");
                    sb.AppendLine("                , PostUser, '店铺调出单审核时自动生成该单据', ShopToutID, 2, ");
                    sb.AppendLine("                0, NULL, NULL, Input_Date");
                    sb.AppendLine("FROM " + tmp2);
                    sb.AppendLine();
                    sb.AppendLine("INSERT  INTO ShopTinGoods ( ShopTinGoodsID, ShopTinID, Goods_No, Grade,");
                    sb.AppendLine("                            Quantity, BalancePrice, UnitPrice, Discount )");
                    // Goods IDs are derived by replacing the outbound bill ID inside each goods ID
                    // with the new one. For example, goods ID T001-01 under ShopToutID T001 and
                    // new ID R009 gives R009-01.
                    sb.AppendLine("        SELECT  REPLACE(ShopToutGoodsID, ShopToutID, @ShopTinID), @ShopTinID,");
                    sb.AppendLine("                Goods_No, Grade, Quantity, BalancePrice, UnitPrice, Discount");
                    sb.AppendLine("        FROM    " + tmp3);
                    sb.AppendLine();
                    sb.AppendLine("INSERT  INTO ShopTinDetail ( ShopTinGoodsID, ColorID, Long ");
                    sb.AppendFormat("                             {0} ) \n", sizeClassSet);
                    // Detail rows get the same replacement, with billId inserted as an escaped
                    // literal, so each detail points at its goods line under the new ID.
                    sb.AppendFormat("SELECT REPLACE(ShopToutGoodsID, '{0}', @ShopTinID) , ColorID , Long \n", EscapeSql(billId));
                    sb.AppendFormat("                             {0}  \n", sizeClassSet);
                    sb.AppendLine("        FROM    " + tmp4);

                    // The ShopTinSS tables receive the same goods and detail data under the same
                    // derived IDs.
                    if (IsUserTable)
                    {
                        sb.AppendLine();
                        sb.AppendLine("INSERT  INTO ShopTinSSGoods ( ShopTinSSGoodsID, ShopTinID, Goods_No, Grade,");
                        sb.AppendLine("                            Quantity, BalancePrice, UnitPrice, Discount )");
                        sb.AppendLine("        SELECT  REPLACE(ShopToutGoodsID, ShopToutID, @ShopTinID), @ShopTinID,");
                        sb.AppendLine("                Goods_No, Grade, Quantity, BalancePrice, UnitPrice, Discount");
                        sb.AppendLine("        FROM    " + tmp3);
                        sb.AppendLine();
                        sb.AppendLine("INSERT  INTO ShopTinSSDetail ( ShopTinSSGoodsID, ColorID, Long ");
                        sb.AppendFormat("                             {0} ) \n", sizeClassSet);
                        sb.AppendFormat("SELECT REPLACE(ShopToutGoodsID, '{0}', @ShopTinID) , ColorID , Long \n", EscapeSql(billId));
                        sb.AppendFormat("                             {0}  \n", sizeClassSet);
                        sb.AppendLine("        FROM    " + tmp4);
                    }

                    sb.AppendLine();
                    // Flag = 1 marks the outbound bill and the ShopApplyOut bill linked to it
                    // through ShopApplyOutID.
                    sb.AppendLine("UPDATE ShopTout");
                    sb.AppendLine("SET Flag = 1");
                    sb.AppendFormat("WHERE ShopToutID = '{0}' \n", EscapeSql(billId));

                    sb.AppendLine("UPDATE  a");
                    sb.AppendLine("SET     Flag = 1");
                    sb.AppendLine("FROM    ShopApplyOut a");
                    sb.AppendLine("WHERE   EXISTS ( SELECT 1");
                    sb.AppendLine("                 FROM   ShopTout");
                    sb.AppendLine("                 WHERE  ShopApplyOutID = a.ShopApplyOutID");
                    sb.AppendFormat("                        AND ShopToutId =  '{0}') \n", EscapeSql(billId));

                    // The whole inbound batch runs as one command in the transaction. The new
                    // ShopTin bill is then posted with the same user, connection and transaction.
                    Dorvitec.DB.DataAccess.CommandStruct commandStruct = new Dorvitec.DB.DataAccess.CommandStruct();
                    List<IDataParameter> iDataParameter = new List<IDataParameter>();
                    IDataParameter Para = da.AddParameter("@ShopTinID", Dorvitec.DB.DataAccess.DataType.DT_String);
                    Para.Value = tid;
                    iDataParameter.Add(Para);
                    commandStruct.CommandText = sb.ToString();
                    commandStruct.Parameters = iDataParameter.ToArray();
                    commandStruct.CommandType = System.Data.CommandType.Text;
                    da.NewCommand(commandStruct, da.Connection, tran).ExecuteNonQuery();

                    // 批发调拨外部入库时自动审核.
                    new ShopAcceptBusiness().PostedShopAccept(tid, postedUser, true, da, tran);
                }
                //插入往来帐信息                 
                {
                    // Accounting lines are written whenever posted is true, whether or not a
                    // ShopTin bill was created. Guid.ToString("N") gives the same dash-free form
                    // as above.
                    string tabAccounting = "##" + Guid.NewGuid().ToString("N");
                    string tabGoodsNo = "##" + Guid.NewGuid().ToString("N");
                    string tabPrice = "##" + Guid.NewGuid().ToString("N"); ;
                    sb.Length = 0;
                    // Stages one row per goods line for each Accounting row of the linked
                    // ShopApplyOut bill, numbered by an identity ID. UnitPrice starts as the
                    // line's InPrice and Amount as InPrice times Quantity.
                    sb.AppendLine("SELECT IDENTITY(INT,1,1) ID,'ShopTout' ModuleID,@ShopToutID BillID,c.AccountingType,c.RegistrationID,c.PriceType");
                    sb.AppendLine("     ,b.Goods_No,b.InPrice UnitPrice,b.Quantity,b.InPrice*b.Quantity Amount");
                    sb.AppendFormat("INTO [{0}]\n", tabAccounting);
                    sb.AppendLine("FROM ShopTout a");
                    sb.AppendLine("     INNER JOIN ShopToutGoods b ON a.ShopToutID=b.ShopToutID");
                    sb.AppendLine("     INNER JOIN Accounting c ON c.ModuleID=@AccountModuleID AND a.ShopApplyOutID=c.BillID");
                    sb.AppendLine("WHERE a.ShopToutID=@ShopToutID");

                    // @HasData becomes 1 as soon as the cursor yields a row. It decides whether
                    // anything is inserted at the end.
                    sb.AppendLine("DECLARE @HasData BIT");
                    sb.AppendLine("SET @HasData=0");

                    sb.AppendLine("DECLARE @ID INT");
                    sb.AppendLine("DECLARE @RegistrationID VARCHAR(50)");
                    sb.AppendLine("DECLARE @PriceType VARCHAR(50)");
                    // The cursor walks every staged row by ID, carrying the RegistrationID and
                    // PriceType used for repricing.
                    sb.AppendFormat("DECLARE pcursor CURSOR FOR SELECT ID,RegistrationID,PriceType FROM [{0}]\n", tabAccounting);

                    // The distinct goods numbers are collected before the cursor opens and passed
                    // to the price lookup as @GoodsTable.
                    sb.AppendFormat("SELECT DISTINCT Goods_No INTO [{0}] FROM [{1}]\n", tabGoodsNo, tabAccounting);
                    sb.AppendLine("OPEN pcursor");
                    sb.AppendLine("FETCH NEXT FROM pcursor INTO @ID,@RegistrationID,@PriceType");
                    sb.AppendLine("WHILE @@FETCH_STATUS = 0");
                    sb.AppendLine("BEGIN");
                    sb.AppendLine("     SET @HasData=1");
                    // For each staged row, p_GetPriceByBatch fills tabPrice for the row's
                    // RegistrationID, and PriceType picks the replacing price: 补货 BuPrice, 铺货
                    // PuPrice, 期货 QiPrice, 买断 MaiPrice. For Quantity 4 and BuPrice 25 the row gets
                    // UnitPrice 25 and Amount 100. Any other PriceType keeps InPrice.
                    sb.AppendFormat("     EXEC p_GetPriceByBatch @Customer_ID=@RegistrationID,@GoodsTable='{0}',@DataTable='{1}'\n", tabGoodsNo, tabPrice);
                    sb.AppendLine("     IF @PriceType='补货'");
                    sb.AppendLine("         UPDATE a SET a.UnitPrice=b.BuPrice,a.Amount=b.BuPrice*a.Quantity");
                    sb.AppendFormat("       FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tabAccounting, tabPrice);
                    sb.AppendLine("         WHERE  a.ID=@ID");
                    sb.AppendLine("     IF @PriceType='铺货'");
                    sb.AppendLine("     UPDATE a SET a.UnitPrice=b.PuPrice,a.Amount=b.PuPrice*a.Quantity");
                    sb.AppendFormat("   FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tabAccounting, tabPrice);
                    sb.AppendLine("     WHERE  a.ID=@ID");
                    sb.AppendLine("     IF @PriceType='期货'");
                    sb.AppendLine("     UPDATE a SET a.UnitPrice=b.QiPrice,a.Amount=b.QiPrice*a.Quantity");
                    sb.AppendFormat("   FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tabAccounting, tabPrice);
                    sb.AppendLine("     WHERE  a.ID=@ID");
                    sb.AppendLine("     IF @PriceType='买断'");
                    sb.AppendLine("     UPDATE a SET a.UnitPrice=b.MaiPrice,a.Amount=b.MaiPrice*a.Quantity");
                    sb.AppendFormat("   FROM [{0}] a INNER JOIN [{1}] b ON a.Goods_No=b.Goods_No\n", tabAccounting, tabPrice);
                    sb.AppendLine("     WHERE  a.ID=@ID");
                    sb.AppendLine("FETCH NEXT FROM pcursor INTO @ID,@RegistrationID,@PriceType");
                    sb.AppendLine("END");

                    // The cursor is closed and deallocated before the early exit below, so it is
                    // released on both paths.
                    sb.AppendLine("CLOSE pcursor");
                    sb.AppendLine("DEALLOCATE pcursor");

                    // With no staged rows the batch stops here and AccountingList is left
                    // untouched.
                    sb.AppendLine("IF @HasData=0 RETURN");

                    sb.AppendLine("INSERT INTO AccountingList(ModuleID,BillID,AccountingType,RegistrationID,PriceType,Goods_No,Price,Quantity,Amount)");
                    // ISNULL writes 0 or empty text where the Accounting row had no type,
                    // registration or price type.
                    sb.AppendLine("SELECT ModuleID,BillID,ISNULL(AccountingType,0),ISNULL(RegistrationID,''),ISNULL(PriceType,''),Goods_No,UnitPrice,Quantity,Amount");
                    sb.AppendFormat("FROM [{0}]\n", tabAccounting);

                    IDataParameter[] paraListAccount = new IDataParameter[]{
                        da.AddParameter("@ShopToutID", Dorvitec.DB.DataAccess.DataType.DT_String),
                        da.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.DT_String),
                        da.AddParameter("@AccountModuleID", Dorvitec.DB.DataAccess.DataType.DT_String)
                    };
                    // billId, ToutShop and the ShopApplyOut module ID fill the three declared
                    // parameters.
                    paraListAccount[0].Value = billId;
                    paraListAccount[1].Value = ToutShop;
                    paraListAccount[2].Value = moduleId;

                    Dorvitec.DB.DataAccess.CommandStruct accountCmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
                    accountCmdStruct.CommandText = sb.ToString();
                    accountCmdStruct.CommandType = CommandType.Text;
                    accountCmdStruct.Parameters = paraListAccount;
                    // Runs in the same transaction, so a failure here also rolls back the posting
                    // and any ShopTin bill created above.
                    da.NewCommand(accountCmdStruct, da.Connection, tran).ExecuteNonQuery();
                }
            }
            else
            {
                IDataParameter[] paraList = new IDataParameter[]
                {
                    da.AddParameter("@billId", Dorvitec.DB.DataAccess.DataType.DT_String),
                    da.AddParameter("@postedUser", Dorvitec.DB.DataAccess.DataType.DT_String),
                    da.AddParameter("@posted", Dorvitec.DB.DataAccess.DataType.DT_Int32)
                };
                paraList[0].Value = billId;
                paraList[1].Value = postedUser;
                // In this branch posted is false, so @posted receives -1.
                paraList[2].Value = (posted ? 1 : -1);

                Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
                cmdStruct.CommandText = "pn_PostedShopDelivery";
                cmdStruct.CommandType = CommandType.StoredProcedure;
                cmdStruct.Parameters = paraList;
                // Runs on the given connection and transaction, like every command of the true
                // branch.
                da.NewCommand(cmdStruct, da.Connection, tran).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 按同款同色同长不同码数量累加读取店铺批发单。
        /// </summary>
        /// <param name="billId">单据编号</param>		 
        /// <returns>单据</returns>
        public DataSet GetShopDeliveryForMergSizeQuantity(string billId, OrderType orderType)
        {
            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@billId", DataAccess.DataType.DT_String),
															 da.AddParameter("@orderType", DataAccess.DataType.DT_String)};
            paraList[0].Value = billId;
            // OrderType.NONE is sent as NULL. Any other value is sent as its enum name.
            if (orderType != OrderType.NONE)
                paraList[1].Value = orderType.ToString();
            else
                paraList[1].Value = DBNull.Value;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetShopToutForMergSizeQuantity";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopToutForMergSizeQuantity(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");
            // The procedure must return thirteen result sets in exactly this order, because they
            // are named by position below.
            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);// 添加表与表之间的关系

            ds.Tables[0].TableName = "ShopTout";
            ds.Tables[1].TableName = "ShopToutGoods";
            ds.Tables[2].TableName = "ShopToutDetail";
            ds.Tables[3].TableName = "Goods";
            ds.Tables[4].TableName = "DictBrand";
            ds.Tables[5].TableName = "DictCategory";
            ds.Tables[6].TableName = "DictRange";
            ds.Tables[7].TableName = "DictPattern";
            ds.Tables[8].TableName = "DictYear";
            ds.Tables[9].TableName = "DictSeason";
            ds.Tables[10].TableName = "DictItem";
            ds.Tables[11].TableName = "DictAuthorisation";
            ds.Tables[12].TableName = "DictGoodsName";
            // Relations.Add with a name and two columns also creates a unique constraint on the
            // parent column and a foreign-key constraint on the child. Duplicate parent keys, or
            // child values with no parent row, make the call throw.
            ds.Relations.Add("ShopTout_ShopToutDetail", ds.Tables["ShopTout"].Columns["ShopToutId"], ds.Tables["ShopToutDetail"].Columns["ShopToutId"]);
            ds.Relations.Add("ShopTout_ShopToutGoods", ds.Tables["ShopTout"].Columns["ShopToutId"], ds.Tables["ShopToutGoods"].Columns["ShopToutId"]);
            ds.Relations.Add("ShopToutGoods_ShopToutDetail", ds.Tables["ShopToutGoods"].Columns["ShopToutGoodsId"], ds.Tables["ShopToutDetail"].Columns["ShopToutGoodsId"]);
            ds.Relations.Add("Goods_ShopToutGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["ShopToutGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_ShopToutDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["ShopToutDetail"].Columns["Goods_No"]);
            // Each dictionary table is the parent of the matching Goods column, so every value
            // used in Goods must appear in its dictionary table.
            ds.Relations.Add("DictBrand_Goods", ds.Tables["DictBrand"].Columns["Brand"], ds.Tables["Goods"].Columns["Brand"]);
            ds.Relations.Add("DictCategory_Goods", ds.Tables["DictCategory"].Columns["Category"], ds.Tables["Goods"].Columns["Category"]);
            ds.Relations.Add("DictRange_Goods", ds.Tables["DictRange"].Columns["Range"], ds.Tables["Goods"].Columns["Range"]);
            ds.Relations.Add("DictPattern_Goods", ds.Tables["DictPattern"].Columns["Pattern"], ds.Tables["Goods"].Columns["Pattern"]);
            ds.Relations.Add("DictYear_Goods", ds.Tables["DictYear"].Columns["Year"], ds.Tables["Goods"].Columns["Year"]);
            ds.Relations.Add("DictSeason_Goods", ds.Tables["DictSeason"].Columns["Season"], ds.Tables["Goods"].Columns["Season"]);
            ds.Relations.Add("DictItem_Goods", ds.Tables["DictItem"].Columns["Item"], ds.Tables["Goods"].Columns["Item"]);
            ds.Relations.Add("DictAuthorisation_Goods", ds.Tables["DictAuthorisation"].Columns["Authorisation"], ds.Tables["Goods"].Columns["Authorisation"]);
            ds.Relations.Add("DictGoodsName_Goods", ds.Tables["DictGoodsName"].Columns["goods_name"], ds.Tables["Goods"].Columns["goods_name"]);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryForMergSizeQuantity(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");

            return ds;
        }

        /// <summary>
        /// Same call pattern as GetShopDeliveryForMergSizeQuantity, but through
        /// pn_GetShopToutForSizeHorizontal with five result sets: bill, goods lines, details, size
        /// classes and goods. SizeClass is the parent of the size_class column in Goods,
        /// ShopToutGoods and ShopToutDetail.
        /// </summary>
        public DataSet GetShopDeliveryForSizeHorizontal(string billId, OrderType orderType)
        {
            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@billId", DataAccess.DataType.DT_String),
															 da.AddParameter("@orderType", DataAccess.DataType.DT_String)};
            paraList[0].Value = billId;
            if (orderType != OrderType.NONE)
                paraList[1].Value = orderType.ToString();
            else
                paraList[1].Value = DBNull.Value;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetShopToutForSizeHorizontal";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopToutForSizeHorizontal(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");
            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);// 添加表与表之间的关系

            ds.Tables[0].TableName = "ShopTout";
            ds.Tables[1].TableName = "ShopToutGoods";
            ds.Tables[2].TableName = "ShopToutDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";
            ds.Relations.Add("ShopTout_ShopToutDetail", ds.Tables["ShopTout"].Columns["ShopToutId"], ds.Tables["ShopToutDetail"].Columns["ShopToutId"]);
            ds.Relations.Add("ShopTout_ShopToutGoods", ds.Tables["ShopTout"].Columns["ShopToutId"], ds.Tables["ShopToutGoods"].Columns["ShopToutId"]);
            ds.Relations.Add("ShopToutGoods_ShopToutDetail", ds.Tables["ShopToutGoods"].Columns["ShopToutGoodsId"], ds.Tables["ShopToutDetail"].Columns["ShopToutGoodsId"]);
            ds.Relations.Add("Goods_ShopToutGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["ShopToutGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_ShopToutDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["ShopToutDetail"].Columns["Goods_No"]);
            ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_ShopToutGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["ShopToutGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_ShopToutDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["ShopToutDetail"].Columns["size_class"]);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryForSizeHorizontal(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");

            return ds;
        }

        /// <summary>
        /// Vertical variant: four result sets named by position (bill, goods lines, details and
        /// goods) and five relations linking them, with no size class table.
        /// </summary>
        public DataSet GetShopDeliveryForSizeVertical(string billId, OrderType orderType)
        {
            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@billId", DataAccess.DataType.DT_String),
															 da.AddParameter("@orderType", DataAccess.DataType.DT_String)};
            paraList[0].Value = billId;
            if (orderType != OrderType.NONE)
                paraList[1].Value = orderType.ToString();
            else
                paraList[1].Value = DBNull.Value;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetShopToutForSizeVertical";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopToutForSizeVertical(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");
            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);// 添加表与表之间的关系

            ds.Tables[0].TableName = "ShopTout";
            ds.Tables[1].TableName = "ShopToutGoods";
            ds.Tables[2].TableName = "ShopToutDetail";
            ds.Tables[3].TableName = "Goods";
            ds.Relations.Add("ShopTout_ShopToutDetail", ds.Tables["ShopTout"].Columns["ShopToutId"], ds.Tables["ShopToutDetail"].Columns["ShopToutId"]);
            ds.Relations.Add("ShopTout_ShopToutGoods", ds.Tables["ShopTout"].Columns["ShopToutId"], ds.Tables["ShopToutGoods"].Columns["ShopToutId"]);
            ds.Relations.Add("ShopToutGoods_ShopToutDetail", ds.Tables["ShopToutGoods"].Columns["ShopToutGoodsId"], ds.Tables["ShopToutDetail"].Columns["ShopToutGoodsId"]);
            ds.Relations.Add("Goods_ShopToutGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["ShopToutGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_ShopToutDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["ShopToutDetail"].Columns["Goods_No"]);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopDeliveryForSizeVertical(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");

            return ds;
        }

        /// <summary>
        /// 记帐。
        /// </summary>
        /// <param name="billId">单据编号</param>		 
        /// <param name="jzUser">记帐人</param>
        /// <param name="jz">记帐状态</param>
        public void JiZhangShopDelivery(string billId, string jzUser, bool jz)
        {
            // A single procedure call through ExecuteNonQuery on a new DataAccess, not joined to
            // any caller transaction.
            DataAccess da = new DataAccess();

            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@billId", DataAccess.DataType.DT_String),
                                                             da.AddParameter("@JiZhangUser", DataAccess.DataType.DT_String),
                                                             da.AddParameter("@JiZhang", DataAccess.DataType.DT_Int32)};
            paraList[0].Value = billId;
            paraList[1].Value = jzUser;
            // true sends 1 and false sends -1 as @JiZhang.
            paraList[2].Value = (jz ? 1 : -1);

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_JiZhangShopDelivery";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            da.ExecuteNonQuery(cmdStruct);
        }
        #endregion 公共方法

        /// <summary>
        /// 查找分组可以接收的调拨出库单记录
        /// </summary>
        /// <param name="tinshop"></param>
        /// <param name="toutshop"></param>
        /// <returns></returns>
        public LorsaTix.Base.ShopDelivery[] GetShopDeliveryListByCustomerGroupForShopAccept(string tinshop, string toutshop)
        {
            // 获取原始的调拨出库单列表
            LorsaTix.Base.ShopDelivery[] shopDeliveryList = new LorsaTix.Base.ShopDelivery[0];

            DataAccess da = new DataAccess();

            // 建立相应的命令
            IDataParameter[] paraList = new IDataParameter[]{da.AddParameter("@tinshop", DataAccess.DataType.DT_String),
															 da.AddParameter("@toutshop", DataAccess.DataType.DT_String)};
            paraList[0].Value = tinshop;
            paraList[1].Value = toutshop;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            // Same procedure and parameters as GetShopDeliveryListForShopAccept. Only the group
            // filtering below differs.
            cmdStruct.CommandText = "pn_GetShopDeliveryListForShopAccept";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = paraList;
            // 执行命令
            DataTable list = da.ExecuteQueryDataTable(cmdStruct);

            // 判断如果调入op是为空就取调入op的（出库类型）分组所拥有的调出op列表 针对库间调拨
            if (string.IsNullOrEmpty(toutshop))
            {
                // With no outbound shop given, only bills whose customerId is in the customer
                // group of tinshop, as returned by CustomerBusiness, are kept.
                DataTable shopList = CustomerBusiness.GetCustoemrByCustomerGroup(tinshop);
                // Walks backwards so RemoveAt does not shift rows still to be checked. Removing
                // row 3 of 5 leaves rows 0 to 2 where they were.
                for (int i = list.Rows.Count - 1; i >= 0; i--)
                {

                    // A row is removed when Select finds no Customer_ID equal to its customerId,
                    // which is placed quoted in the filter expression.
                    if (shopList.Select(string.Format("Customer_ID = '{0}'", list.Rows[i]["customerId"].ToString())).Length == 0)
                    {
                        list.Rows.RemoveAt(i);
                    }
                }
            }

            // The remaining rows are mapped exactly as in GetShopDeliveryListForShopAccept. An
            // empty result returns the zero-length array.
            if (list.Rows.Count >= 1)
            {
                shopDeliveryList = new LorsaTix.Base.ShopDelivery[list.Rows.Count];
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    shopDeliveryList[i] = new LorsaTix.Base.ShopDelivery();
                    shopDeliveryList[i].DeliveryId = list.Rows[i]["DeliveryId"].ToString();
                    if (list.Rows[i]["DeliveryDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].DeliveryDate;
                        DateTime.TryParse(list.Rows[i]["DeliveryDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].DeliveryDate = tempDateTime;
                    }
                    shopDeliveryList[i].CustomerId = list.Rows[i]["customerId"].ToString();
                    shopDeliveryList[i].CustomerId2 = list.Rows[i]["customerId2"].ToString();
                    shopDeliveryList[i].UserId = list.Rows[i]["userId"].ToString();
                    shopDeliveryList[i].Remark = list.Rows[i]["remark"].ToString();
                    shopDeliveryList[i].Posted = (list.Rows[i]["posted"] != DBNull.Value &&
                        Boolean.Parse(list.Rows[i]["posted"].ToString()));
                    if (list.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].PostedDate;
                        DateTime.TryParse(list.Rows[i]["PostedDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].PostedDate = tempDateTime;
                    }
                    shopDeliveryList[i].PostedUser = list.Rows[i]["postedUser"].ToString();
                    if (list.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime tempDateTime = shopDeliveryList[i].InputDate;
                        DateTime.TryParse(list.Rows[i]["InputDate"].ToString(), out tempDateTime);
                        shopDeliveryList[i].InputDate = tempDateTime;
                    }
                    shopDeliveryList[i].ManualId = list.Rows[i]["manualId"].ToString();
                    shopDeliveryList[i].UserName = list.Rows[i]["userName"].ToString();
                    shopDeliveryList[i].CustomerAbbrev = list.Rows[i]["customerAbbrev"].ToString();
                    shopDeliveryList[i].CustomerAbbrev2 = list.Rows[i]["customerAbbrev2"].ToString();
                    shopDeliveryList[i].PostedUserName = list.Rows[i]["postedUserName"].ToString();
                }
            }

            return shopDeliveryList;
        }


    }
}
