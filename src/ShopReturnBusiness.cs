/*
 * Saves, lists, loads, posts and books shop return bills by building typed parameter arrays for
 * stored procedures and running them through DataAccess. SaveShopReturn queues commands that
 * create three uniquely named temporary tables, fill them with the header row and the changed
 * detail rows, and then call pn_SaveShopReturn, which receives all three table names; the whole
 * list goes to ExecuteTran together, and an output parameter carries back the bill number.
 * ParseFilter turns a ShopReturnFilter into a run of AND clauses that GetShopReturnList sends as a
 * single parameter. The read methods either copy result rows into ShopReturn objects or name the
 * tables of a DataSet and link them with relations. PostedShopReturn posts through
 * PostBillBusiness and, when an option and a customer flag allow it, copies the return into a
 * purchase receipt inside its own transaction; unposting and booking each call a single stored
 * procedure.
 */
using LorsaTix.Base;
using LorsaTix.Filter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Dorvitec.Io;
using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// Holds no fields: every method creates its own DataAccess, so calls share nothing except the
    /// database and the GlobalResource logging switches, and one instance can serve any number of
    /// calls.
    /// </summary>
    public class ShopReturnBusiness
    {

        #region -- 界面保存功能 --
        /// <summary>
        /// 保存店铺退货单
        /// </summary>
        /// <param name="shopReturn">表示店铺退货单的实体类</param>
        /// <returns>如果是新增则返回保存后的单据编号，如果是修改则返回传入的单据编号。</returns>
        public string SaveShopReturn(ShopReturn shopReturn)
        {
            // The object state chooses the save action: Added gives 1, Modified gives 2 and
            // Deleted gives 3. Unchanged, or any other state, returns ReturnId at once, so no
            // temporary table is created and the database is not touched. billState goes both into
            // the header temp table and into pn_SaveShopReturn.
            int billState = 0;
            switch (shopReturn.ObjectState)
            {
                case ObjectState.Added:
                    billState = 1;
                    break;
                case ObjectState.Modified:
                    billState = 2;
                    break;
                case ObjectState.Deleted:
                    billState = 3;
                    break;
                case ObjectState.Unchanged:
                default:
                    return shopReturn.ReturnId;
            }

            // cmds keeps the commands in the order they must run. The three create commands come
            // first because every later insert writes into those tables, and pn_SaveShopReturn is
            // queued last because it reads all three. Reordering these blocks would make an insert
            // target a table that does not exist yet.
            DataAccess db = new DataAccess();
            ArrayList cmds = new ArrayList();

            // In SQL Server a leading "##" names a global temporary table. A GUID with its hyphens
            // removed adds 32 hex characters, so concurrent saves do not share table names.
            // tmpTable receives the goods rows from BillDetail3, tmpTable2 receives the size rows
            // from BillDetail2, and tmpGeneric receives the single header row.
            string tmpTable = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable2 = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
            string tmpGeneric = "##" + System.Guid.NewGuid().ToString().Replace("-", "");

            // 创建明细表
            {
                // pn_CreateDetailTable2 creates the table named tmpTable. That table is later
                // filled by pn_GenericInsertGoodsTable and handed to pn_SaveShopReturn as
                // @tmpTable2.
                IDataParameter[] parameters = new IDataParameter[]{
                    db.AddParameter("@tmpTable", DataAccess.DataType.Varchar)
                };
                parameters[0].Value = tmpTable;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_CreateDetailTable2";
                cmd.Parameters = parameters;
                cmd.CommandType = CommandType.StoredProcedure;
                cmds.Add(cmd);
            }
            // 创建明细表
            {
                // pn_CreateDetailTable3 creates tmpTable2. That table is later filled with
                // per-colour size rows by pn_GenericInsertDetailTable and handed to
                // pn_SaveShopReturn as @tmpTable3.
                IDataParameter[] parameters = new IDataParameter[]{
                    db.AddParameter("@tmpTable", DataAccess.DataType.Varchar)
                };
                parameters[0].Value = tmpTable2;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_CreateDetailTable3";
                cmd.Parameters = parameters;
                cmd.CommandType = CommandType.StoredProcedure;
                cmds.Add(cmd);
            }
            // 创建主表
            {
                // pn_CreateShopReturnTable creates the header table tmpGeneric, which receives
                // exactly one row from the insert that follows.
                IDataParameter[] parameters = new IDataParameter[]{
                    db.AddParameter("@tmpGeneric", DataAccess.DataType.Varchar)
                };
                parameters[0].Value = tmpGeneric;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_CreateShopReturnTable";
                cmd.Parameters = parameters;
                cmd.CommandType = CommandType.StoredProcedure;
                cmds.Add(cmd);
            }

            // 插入主表
            {
                // Values are assigned by array index below, so the order of this list has to match
                // the index used for each value. Inserting a parameter in the middle means
                // shifting every later index.
                IDataParameter[] parameters = new IDataParameter[]{
                    db.AddParameter("@tmpGeneric", DataAccess.DataType.Varchar),
                    db.AddParameter("@billState", DataAccess.DataType.Int),
                    db.AddParameter("@type", DataAccess.DataType.Int),
                    db.AddParameter("@ReturnId", DataAccess.DataType.Varchar),
                    db.AddParameter("@manualId", DataAccess.DataType.Varchar),
                    db.AddParameter("@warehouseId", DataAccess.DataType.Varchar),
                    db.AddParameter("@customerId", DataAccess.DataType.Varchar),
                    db.AddParameter("@ReturnDate", DataAccess.DataType.DateTime),
                    db.AddParameter("@remark", DataAccess.DataType.Varchar),
                    db.AddParameter("@operator", DataAccess.DataType.Varchar),
                    db.AddParameter("@inputDate", DataAccess.DataType.DateTime),
                    db.AddParameter("@renoticeId", DataAccess.DataType.Varchar),
                    db.AddParameter("@Purchase_Id", DataAccess.DataType.Varchar),
                    db.AddParameter("@Supply_No", DataAccess.DataType.Varchar),
                    db.AddParameter("@AddressId", DataAccess.DataType.Varchar),
                    db.AddParameter("@CompanyId", DataAccess.DataType.Varchar),
                    db.AddParameter("@PurenoticeID", DataAccess.DataType.Varchar)
                };
                //参数赋值
                parameters[0].Value = tmpGeneric;
                parameters[1].Value = billState;                //插入主表用
                // Type is the return kind. PostedShopReturn later reads a Type column from
                // Dealereturn and treats 2 as a shop purchase return and every other value as a
                // plain shop return.
                parameters[2].Value = shopReturn.Type;
                parameters[3].Value = shopReturn.ReturnId;
                parameters[4].Value = shopReturn.ManualId;
                parameters[5].Value = shopReturn.WarehouseId;
                parameters[6].Value = shopReturn.CustomerId;
                // An unset date still holds DateTime.MinValue, and in that case the value of index
                // 7 is never assigned, so the parameter goes out with whatever AddParameter gave
                // it. InputDate at index 10 follows the same rule.
                if (shopReturn.ReturnDate > DateTime.MinValue)//要判断时间
                    parameters[7].Value = shopReturn.ReturnDate;
                parameters[8].Value = shopReturn.Remark;
                // The maker's UserId is what goes into the @operator parameter.
                parameters[9].Value = shopReturn.UserId;
                if (shopReturn.InputDate > DateTime.MinValue)
                    parameters[10].Value = shopReturn.InputDate;
                parameters[11].Value = shopReturn.RenoticeId;
                parameters[12].Value = shopReturn.Purchase_ID;
                parameters[13].Value = shopReturn.Supply_No;
                parameters[14].Value = shopReturn.AddressID;
                parameters[15].Value = shopReturn.Company_ID;
                parameters[16].Value = shopReturn.PurenoticeID;
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_InsertShopReturnTable";
                cmd.Parameters = parameters;
                cmd.CommandType = CommandType.StoredProcedure;
                cmds.Add(cmd);
            }
            // 处理店铺退货单
            if (billState != 3)
            {
                // BillDetail3 itself must not be null, or the foreach throws before any command
                // runs. Null entries inside the array are skipped.
                foreach (BillDetail3 subTable in shopReturn.BillDetail3)
                {
                    if (subTable == null)
                    {
                        continue;
                    }
                    IDataParameter[] parameters = new IDataParameter[]{
                        db.AddParameter("@tmpTable", DataAccess.DataType.Varchar),
                        db.AddParameter("@saveState", DataAccess.DataType.Int),
                        db.AddParameter("@autoId", DataAccess.DataType.Int),
                        db.AddParameter("@billId", DataAccess.DataType.Varchar),
                        db.AddParameter("@detailId", DataAccess.DataType.Varchar),
                        db.AddParameter("@goodsId", DataAccess.DataType.Varchar),
                        db.AddParameter("@quantity", DataAccess.DataType.Int),
                        db.AddParameter("@retailPrice", DataAccess.DataType.Decimal),
                        db.AddParameter("@balancePrice", DataAccess.DataType.Decimal),
                        db.AddParameter("@factPrice", DataAccess.DataType.Decimal),
                        db.AddParameter("@discount", DataAccess.DataType.Decimal),
                        db.AddParameter("@remark", DataAccess.DataType.Varchar)
                    };
                    //参数赋值
                    parameters[0].Value = tmpTable;
                    // Each goods row's own state sets @saveState to 1, 2 or 3. For Unchanged rows
                    // the continue skips to the next row, so the value 0 is never sent and those
                    // rows never reach the temp table. For example, rows that are Added, Unchanged
                    // and Deleted produce two insert commands, with saveState 1 and 3.
                    switch (subTable.ObjectState)
                    {
                        case ObjectState.Added:
                            parameters[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            parameters[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            parameters[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            parameters[1].Value = 0;
                            continue;
                    }
                    parameters[2].Value = subTable.AutoId;
                    // Every goods row is tagged with the header's ReturnId as the caller set it,
                    // not with the detail's own BillId.
                    parameters[3].Value = shopReturn.ReturnId;
                    parameters[4].Value = subTable.DetailId;
                    parameters[5].Value = subTable.GoodsId;
                    // The row's Number field is what goes into @quantity.
                    parameters[6].Value = subTable.Number;
                    parameters[7].Value = subTable.RetailPrice;
                    parameters[8].Value = subTable.BalancePrice;
                    parameters[9].Value = subTable.FactPrice;
                    parameters[10].Value = subTable.Discount;
                    parameters[11].Value = subTable.Remark;
                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = "pn_GenericInsertGoodsTable";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters = parameters;
                    cmds.Add(cmd);
                }
            }

            // 处理店铺退货单尺码明细表
            if (billState != 3)
            {
                // The same rules apply as for the goods rows: BillDetail2 must not be null, null
                // entries are skipped, and Unchanged rows are dropped by the continue inside the
                // switch.
                foreach (BillDetail2 subTable in shopReturn.BillDetail2)
                {
                    if (subTable == null)
                    {
                        continue;
                    }
                    IDataParameter[] parameters = new IDataParameter[]{
                        db.AddParameter("@tmpTable", DataAccess.DataType.Varchar),
                        db.AddParameter("@saveState", DataAccess.DataType.Int),
                        db.AddParameter("@autoId", DataAccess.DataType.Int),
                        db.AddParameter("@detailId", DataAccess.DataType.Varchar),
                        db.AddParameter("@colorId", DataAccess.DataType.Varchar),
                        db.AddParameter("@goodsLong", DataAccess.DataType.Varchar),
                        db.AddParameter("@numbers", DataAccess.DataType.Varchar)
                    };
                    //参数赋值
                    parameters[0].Value = tmpTable2;
                    switch (subTable.ObjectState)
                    {
                        case ObjectState.Added:
                            parameters[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            parameters[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            parameters[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            parameters[1].Value = 0;
                            continue;
                    }
                    // Size rows carry no bill number parameter. They are tied to their goods row
                    // only through DetailId.
                    parameters[2].Value = subTable.AutoId;
                    parameters[3].Value = subTable.DetailId;
                    parameters[4].Value = subTable.ColorId;
                    parameters[5].Value = subTable.GoodsLong;

                    // The size quantities are flattened into one comma-separated string. With
                    // SizeNumber {3,0,5} the loop builds ",3,0,5" and the trim below turns it into
                    // "3,0,5". An empty array sends "", and a null SizeNumber throws on Length.
                    string numbers = "";
                    for (int i = 0; i < subTable.SizeNumber.Length; i++)
                    {
                        numbers += "," + subTable.SizeNumber[i].ToString();
                    }
                    // Substring(1) removes the leading comma. The emptiness check is needed
                    // because Substring(1) on "" throws ArgumentOutOfRangeException.
                    if (!numbers.Equals(""))
                        numbers = numbers.Substring(1);
                    parameters[6].Value = numbers;
                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = "pn_GenericInsertDetailTable";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters = parameters;
                    cmds.Add(cmd);
                }
            }
            // 保存单据
            IDataParameter maxbillparameter = null;
            {
                // @maxBillId is declared with size 20, so the bill number returned through it can
                // be at most 20 characters long.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    db.AddParameter("@billState",DataAccess.DataType.Int),
                    db.AddParameter("@type", DataAccess.DataType.Int),
                    db.AddParameter("@tmpGeneric", DataAccess.DataType.Varchar),
                    db.AddParameter("@tmpTable2", DataAccess.DataType.Varchar),
                    db.AddParameter("@tmpTable3", DataAccess.DataType.Varchar),
                    db.AddParameter("@maxBillId", DataAccess.DataType.Varchar, 20)
                };
                //参数赋值
                parameters[0].Value = billState;
                // @type is always 1 here, whatever shopReturn.Type is. The return kind itself went
                // into the header temp table earlier.
                parameters[1].Value = 1;
                parameters[2].Value = tmpGeneric;
                // The procedure parameter names are one step ahead of the local names: @tmpTable2
                // receives tmpTable (the goods rows) and @tmpTable3 receives tmpTable2 (the size
                // rows), matching the numbers of the procedures that created them.
                parameters[3].Value = tmpTable;
                parameters[4].Value = tmpTable2;
                parameters[5].Direction = ParameterDirection.Output;
                // A reference to the output parameter is kept so its value can be read after
                // ExecuteTran has run the queued commands.
                maxbillparameter = parameters[5];
                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                cmd.CommandText = "pn_SaveShopReturn";
                cmd.Parameters = parameters;
                cmd.CommandType = CommandType.StoredProcedure;
                cmds.Add(cmd);
            }

            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogDB)
            {
                // The command texts are joined with leading commas and the first comma is then
                // dropped, for example
                // "pn_CreateDetailTable2,pn_CreateDetailTable3,...,pn_SaveShopReturn". At this
                // point cmds always holds at least five commands, so Substring(1) never sees an
                // empty string.
                string allsp = "";
                foreach (DataAccess.CommandStruct cmd in cmds)
                    allsp += "," + cmd.CommandText;
                allsp = allsp.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + allsp + "。");
            }

            // The output value is read only after ExecuteTran returns. A delete returns the
            // caller's ReturnId. Adds and edits return whatever pn_SaveShopReturn wrote to
            // @maxBillId, so the caller should use that value as the bill's number.
            db.ExecuteTran(cmds);
            if (billState == 3)
                return shopReturn.ReturnId;
            else
                return maxbillparameter.Value.ToString();

        }
        #endregion

        #region -- 解析过滤参数 --
        /// <summary>
        /// 转义SQL字符串中的单引号。
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubling every single quote lets a value sit inside a quoted SQL literal: O'Neil
            // becomes O''Neil. A null input stays null, and C# string concatenation then treats it
            // as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 根据类提供的过滤参数解析成Sql语句。
        /// </summary>
        /// <param name="filter">表示店铺退货单的实体类</param>
        private string ParseFilter(ShopReturnFilter filter)
        {
            // These fragments are combined into clauses: beginLike + value + endLike gives " like
            // '%value%'", a substring match. The equal, greater and less pieces build ">=" and
            // "<=" for the date ranges.
            string beginLike = " like '%";
            string endLike = "%'";
            string equal = "=";
            string greater = ">";
            string less = "<";
            string quot = "'";

            // The result is either empty or a sequence of clauses that each start with " AND".
            // GetShopReturnList sends this text unchanged as @filter.
            string strFilter = "";
            // 权限判断
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                // When UserNo is set, a row passes if RightCustEdit pairs that user with the row's
                // customerId, or pairs the user with the '全部' (all) entry.
                strFilter += " AND (EXISTS (SELECT * FROM RightCustEdit WHERE Customer_id=customerId AND UserNo='" + EscapeSql(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightCustEdit WHERE Customer_id='全部' AND UserNo='" + EscapeSql(filter.UserNo) + "'))";
            }
            // Type 1 adds a warehouse rights check and Type 2 a supplier rights check; both refer
            // to an outer source aliased z. These checks are added even when UserNo is null or
            // empty, because EscapeSql(null) is formatted as "", and the clause then requires
            // UserNo = ''.
            if (filter.Type == 1)
            {
                strFilter += string.Format("    AND EXISTS (SELECT 1 FROM RightWareEdit  WHERE (Warehouse_No = z.warehouseId OR Warehouse_No = '全部') AND UserNo = '{0}') ", EscapeSql(filter.UserNo));
            }
            else if (filter.Type == 2)
            {
                strFilter += string.Format("    AND EXISTS (SELECT 1 FROM RightSupply  WHERE (Supply_No = z.Supply_No OR Supply_No = '全部') AND UserNo = '{0}') ", EscapeSql(filter.UserNo));
            }
            
            // Each text field adds a clause only when it is neither null nor empty. ReturnId
            // "0012" gives " AND ReturnId like '%0012%'". A % or _ inside the value is not
            // escaped, so it still works as a LIKE wildcard.
            if (filter.ReturnId != null)
            {
                if (!filter.ReturnId.Equals(""))
                    strFilter += " AND ReturnId" + beginLike + EscapeSql(filter.ReturnId) + endLike;
            }
            if (filter.RenoticeId != null)
            {
                if (!filter.RenoticeId.Equals(""))
                    strFilter += " AND renoticeId" + beginLike + EscapeSql(filter.RenoticeId) + endLike;
            }
            if (filter.WarehouseId != null)
            {
                if (!filter.WarehouseId.Equals(""))
                    strFilter += " AND warehouseId" + beginLike + EscapeSql(filter.WarehouseId) + endLike;
            }
            if (filter.WarehouseName != null)
            {
                if (!filter.WarehouseName.Equals(""))
                    strFilter += " AND warehouseName" + beginLike + EscapeSql(filter.WarehouseName) + endLike;
            }
            // Shop is matched exactly against customerId, unlike the substring matches around it.
            if (filter.Shop != null)
            {
                if (!filter.Shop.Equals(""))
                    strFilter += " AND customerId='" + EscapeSql(filter.Shop) + "'";
            }

            if (filter.ShopAbbrev != null)
            {
                if (!filter.ShopAbbrev.Equals(""))
                    strFilter += " AND customerAbbrev" + beginLike + EscapeSql(filter.ShopAbbrev) + endLike;
            }

            // Only the yyyy-MM-dd part of each bound is written, so both bounds mean midnight. If
            // ReturnDate stores a time of day, rows later than midnight on EndDate fall outside
            // the "<=" range. An unset bound (DateTime.MinValue) adds no clause.
            if (filter.BeginDate > DateTime.MinValue)
                strFilter += " AND ReturnDate" + greater + equal + quot + filter.BeginDate.ToString("yyyy-MM-dd") + quot;
            if (filter.EndDate > DateTime.MinValue)
                strFilter += " AND ReturnDate" + less + equal + quot + filter.EndDate.ToString("yyyy-MM-dd") + quot;

            if (filter.MakerId != null)
            {
                if (!filter.MakerId.Equals(""))
                    strFilter += " AND userId" + beginLike + EscapeSql(filter.MakerId) + endLike;
            }

            if (filter.MakerName != null)
            {
                if (!filter.MakerName.Equals(""))
                    strFilter += " AND userName" + beginLike + EscapeSql(filter.MakerName) + endLike;
            }

            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    strFilter += " AND remark" + beginLike + EscapeSql(filter.Remark) + endLike;
            }

            // Posted adds "posted=1" and Unposted adds "posted<>1". Any other PostState adds
            // nothing. Under standard SQL null comparison, a row whose posted is NULL matches
            // neither clause.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    strFilter += " AND posted=1";
                    break;
                case PostState.Unposted:
                    strFilter += " AND posted<>1";
                    break;
            }

            // 增加过账日期、制单日期
            if (filter.BeginPostedDate > DateTime.MinValue)
                strFilter += " AND postedDate" + greater + equal + quot + filter.BeginPostedDate.ToString("yyyy-MM-dd") + quot;
            if (filter.EndPostedDate > DateTime.MinValue)
                strFilter += " AND postedDate" + less + equal + quot + filter.EndPostedDate.ToString("yyyy-MM-dd") + quot;
            if (filter.BeginInputDate > DateTime.MinValue)
                strFilter += " AND inputDate" + greater + equal + quot + filter.BeginInputDate.ToString("yyyy-MM-dd") + quot;
            if (filter.EndInputDate > DateTime.MinValue)
                strFilter += " AND inputDate" + less + equal + quot + filter.EndInputDate.ToString("yyyy-MM-dd") + quot;

            if (filter.PostedUser != null)
            {
                if (!filter.PostedUser.Equals(""))
                    strFilter += " AND postedUser" + beginLike + EscapeSql(filter.PostedUser) + endLike;
            }

            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals(""))
                    strFilter += " AND postedUserName" + beginLike + EscapeSql(filter.PostedUserName) + endLike;
            }

            if (filter.ManualId != null)
            {
                if (!filter.ManualId.Equals(""))
                    strFilter += " AND manualId" + beginLike + EscapeSql(filter.ManualId) + endLike;
            }

            // IsNullOrEmpty gives the same skip-on-null-or-empty rule as the nested checks above.
            if (!String.IsNullOrEmpty(filter.GoodsNo))
            {
                strFilter += " AND Goods_No" + beginLike + EscapeSql(filter.GoodsNo) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.Purchase_ID))
            {
                strFilter += " AND Purchase_ID" + beginLike + EscapeSql(filter.Purchase_ID) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.Supply_No))
            {
                strFilter += " AND Supply_No" + beginLike + EscapeSql(filter.Supply_No) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.Supply_Abv))
            {
                strFilter += " AND Supply_Abv" + beginLike + EscapeSql(filter.Supply_Abv) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.AddressID))
            {
                strFilter += " AND AddressID" + beginLike + EscapeSql(filter.AddressID) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.Address))
            {
                strFilter += " AND Address" + beginLike + EscapeSql(filter.Address) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.Company_ID))
            {
                strFilter += " AND Company_ID" + beginLike + EscapeSql(filter.Company_ID) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.Company_Abv))
            {
                strFilter += " AND Company_Abv" + beginLike + EscapeSql(filter.Company_Abv) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.PurenoticeID))
            {
                strFilter += " AND PurenoticeID" + beginLike + EscapeSql(filter.PurenoticeID) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.PuRenoticeManualID))
            {
                strFilter += " AND PuRenoticeManualID" + beginLike + EscapeSql(filter.PuRenoticeManualID) + endLike;
            }
            if (!string.IsNullOrEmpty(filter.RenoticeManualID))
            {
                strFilter += " AND RenoticeManualId" + beginLike + EscapeSql(filter.RenoticeManualID) + endLike;
            }

            // An empty string is returned when no filter field is set, UserNo is empty and Type is
            // neither 1 nor 2.
            return strFilter;
        }
        #endregion

        #region -- 获得店铺退货单列表 --
        /// <summary>
        /// 根据类提供的过滤参数获得符合条件的店铺退货单列表。
        /// </summary>
        /// <param name="filter">表示店铺退货单的过滤参数</param>
        public ShopReturn[] GetShopReturnList(ShopReturnFilter filter)
        {
            // Starting from an empty array means a query with no rows returns a zero-length array,
            // never null.
            ShopReturn[] myshopReturn = new ShopReturn[0];

            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = db.AddParameter("@filter", DataAccess.DataType.Varchar);
            // A null filter throws inside ParseFilter. filter.Type is sent again as @Type,
            // separately from the rights clauses it already chose in ParseFilter.
            parameters[0].Value = this.ParseFilter(filter);
            parameters[1] = db.AddParameter("@Type", DataAccess.DataType.Int);
            parameters[1].Value = filter.Type;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetShopReturnList";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            DataTable dt = db.ExecuteQueryDataTable(cmd);
            if (dt.Rows.Count >= 1)
            {
                myshopReturn = new ShopReturn[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    myshopReturn[i] = new ShopReturn();
                    object obj;
                    // Each string column is copied only when it is not DBNull. Otherwise the
                    // ShopReturn property keeps its default.
                    obj = dt.Rows[i]["ReturnId"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].ReturnId = obj.ToString();
                    }
                    // The date is parsed from its ToString text. When TryParse fails, it sets its
                    // out value to DateTime.MinValue, so the property ends up as MinValue rather
                    // than keeping the value that _dt was seeded with.
                    if (dt.Rows[i]["ReturnDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].ReturnDate;
                        DateTime.TryParse(dt.Rows[i]["ReturnDate"].ToString(), out _dt);
                        myshopReturn[i].ReturnDate = _dt;
                    }
                    obj = dt.Rows[i]["CustomerId"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].CustomerId = obj.ToString();
                    }
                    obj = dt.Rows[i]["WarehouseId"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].WarehouseId = obj.ToString();
                    }
                    obj = dt.Rows[i]["UserId"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].UserId = obj.ToString();
                    }
                    obj = dt.Rows[i]["Remark"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Remark = obj.ToString();
                    }
                    // bool.Parse accepts "True" or "False", which is the text a bit column gives
                    // through ToString. An integer column would give "1" and throw
                    // FormatException.
                    myshopReturn[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;
                    // The check uses "postedDate" and the read uses "PostedDate". DataRow column
                    // lookup ignores case, so both refer to the same column; the same holds for
                    // inputDate below.
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out _dt);
                        myshopReturn[i].PostedDate = _dt;
                    }
                    obj = dt.Rows[i]["PostedUser"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].PostedUser = obj.ToString();
                    }
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out _dt);
                        myshopReturn[i].InputDate = _dt;
                    }
                    obj = dt.Rows[i]["ManualId"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].ManualId = obj.ToString();
                    }
                    obj = dt.Rows[i]["UserName"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].UserName = obj.ToString();
                    }
                    obj = dt.Rows[i]["CustomerAbbrev"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].CustomerAbbrev = obj.ToString();
                    }
                    obj = dt.Rows[i]["WarehouseName"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].WarehouseName = obj.ToString();
                    }
                    obj = dt.Rows[i]["PostedUserName"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].PostedUserName = obj.ToString();
                    }
                    // Every column named in this loop must exist in the result, because DataRow
                    // throws ArgumentException for an unknown column name. The JiZhang columns in
                    // GetShopReturnContainsDetail are handled differently: they are checked with
                    // Columns.Contains first.
                    obj = dt.Rows[i]["Purchase_ID"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Purchase_ID = obj.ToString();
                    }
                    obj = dt.Rows[i]["Supply_No"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Supply_No = obj.ToString();
                    }
                    obj = dt.Rows[i]["Supply_Abv"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Supply_Abv = obj.ToString();
                    }                    
                    obj = dt.Rows[i]["AddressID"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].AddressID = obj.ToString();
                    }                    
                    obj = dt.Rows[i]["Address"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Address = obj.ToString();
                    }                    
                    obj = dt.Rows[i]["Company_ID"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Company_ID = obj.ToString();
                    }                    
                    obj = dt.Rows[i]["Company_Abv"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].Company_Abv = obj.ToString();
                    }                    
                    obj = dt.Rows[i]["PurenoticeID"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        myshopReturn[i].PurenoticeID = obj.ToString();
                    } 
                }
            }
            // One ShopReturn is built per result row, in result order. Detail arrays are not
            // filled here.
            return myshopReturn;
        }
        #endregion

        #region -- 获得店铺退货单与明细 --
        /// <summary>
        /// 根据单据编号获得店铺退货单与明细。
        /// </summary>
        /// <param name="ReturnId">表示要获得的店铺退货单编号</param>
        public ShopReturn GetShopReturnContainsDetail(string ReturnId)
        {
            // Returns null when the header table has no rows. The caller must check for that
            // before using the result.
            ShopReturn shopReturn = null;
            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = db.AddParameter("@ReturnId", DataAccess.DataType.Varchar);
            parameters[0].Value = ReturnId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetShopReturnContainsDetail";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetShopReturnContainsDetail(@ReturnId:" + ReturnId + ")。");

            // The procedure must return at least three result tables: the header in Tables[0],
            // goods rows in Tables[1] and size rows in Tables[2]. All three are indexed without a
            // count check.
            DataSet ds = db.ExecuteQueryDataSet(cmd);
            DataTable dtPayBill = ds.Tables[0];
            if (dtPayBill.Rows.Count >= 1)
            {
                shopReturn = new ShopReturn();
                object obj;
                obj = dtPayBill.Rows[0]["ReturnId"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.ReturnId = obj.ToString();
                }
                if (dtPayBill.Rows[0]["ReturnDate"] != DBNull.Value)
                {
                    DateTime _dt = shopReturn.ReturnDate;
                    DateTime.TryParse(dtPayBill.Rows[0]["ReturnDate"].ToString(), out _dt);
                    shopReturn.ReturnDate = _dt;
                }
                obj = dtPayBill.Rows[0]["customerId"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.CustomerId = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["WarehouseId"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.WarehouseId = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["RenoticeId"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.RenoticeId = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["UserId"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.UserId = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Remark"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Remark = obj.ToString();
                }
                shopReturn.Posted = dtPayBill.Rows[0]["posted"] != DBNull.Value ? bool.Parse(dtPayBill.Rows[0]["posted"].ToString()) : false;
                if (dtPayBill.Rows[0]["postedDate"] != DBNull.Value)
                {
                    DateTime _dt = shopReturn.PostedDate;
                    DateTime.TryParse(dtPayBill.Rows[0]["PostedDate"].ToString(), out _dt);
                    shopReturn.PostedDate = _dt;
                }
                obj = dtPayBill.Rows[0]["PostedUser"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.PostedUser = obj.ToString();
                }
                if (dtPayBill.Rows[0]["inputDate"] != DBNull.Value)
                {
                    DateTime _dt = shopReturn.InputDate;
                    DateTime.TryParse(dtPayBill.Rows[0]["InputDate"].ToString(), out _dt);
                    shopReturn.InputDate = _dt;
                }
                obj = dtPayBill.Rows[0]["ManualId"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.ManualId = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["UserName"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.UserName = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["CustomerAbbrev"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.CustomerAbbrev = obj.ToString();
                }
                // Here the warehouse name comes from the column warehouse_na, while
                // GetShopReturnList reads WarehouseName.
                obj = dtPayBill.Rows[0]["warehouse_na"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.WarehouseName = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["PostedUserName"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.PostedUserName = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Purchase_ID"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Purchase_ID = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Supply_No"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Supply_No = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Supply_Abv"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Supply_Abv = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["AddressID"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.AddressID = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Address"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Address = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Company_ID"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Company_ID = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["Company_Abv"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.Company_Abv = obj.ToString();
                }
                obj = dtPayBill.Rows[0]["PurenoticeID"];
                if (obj != DBNull.Value && obj != null)
                {
                    shopReturn.PurenoticeID = obj.ToString();
                }
                // 增加记账相关信息
                if (dtPayBill.Columns.Contains("JiZhang"))
                {
                    shopReturn.JiZhang = dtPayBill.Rows[0]["JiZhang"] != DBNull.Value ? bool.Parse(dtPayBill.Rows[0]["JiZhang"].ToString()) : false;
                }
                if (dtPayBill.Columns.Contains("JiZhangOperator"))
                {
                    obj = dtPayBill.Rows[0]["JiZhangOperator"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        shopReturn.JiZhangOperator = obj.ToString();
                    }
                }
                if (dtPayBill.Columns.Contains("JiZhangDate"))
                {
                    if (dtPayBill.Rows[0]["JiZhangDate"] != DBNull.Value)
                    {
                        DateTime _dt = shopReturn.JiZhangDate;
                        DateTime.TryParse(dtPayBill.Rows[0]["JiZhangDate"].ToString(), out _dt);
                        shopReturn.JiZhangDate = _dt;
                    }
                }
            }
            // The goods and size tables are read whether or not a header row was found.
            DataTable dt = ds.Tables[1];
            if (dt.Rows.Count >= 1)
            {
                // BillId is set from the ReturnId argument, not from a column. AutoId is not read
                // for goods rows here.
                shopReturn.BillDetail3 = new BillDetail3[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    shopReturn.BillDetail3[i] = new BillDetail3();
                    // These string columns use ToString directly, so a DBNull becomes "" rather
                    // than leaving the property unset.
                    shopReturn.BillDetail3[i].SizeClass = dt.Rows[i]["size_class"].ToString();
                    shopReturn.BillDetail3[i].BillId = ReturnId;
                    shopReturn.BillDetail3[i].DetailId = dt.Rows[i]["detailId"].ToString();
                    shopReturn.BillDetail3[i].GoodsId = dt.Rows[i]["goodsId"].ToString();
                    shopReturn.BillDetail3[i].GoodsName = dt.Rows[i]["goodsName"].ToString();
                    // Price and quantity columns are parsed from their ToString text and skipped
                    // when DBNull, which leaves the property at its default.
                    if (dt.Rows[i]["unitPrice"] != DBNull.Value)
                        shopReturn.BillDetail3[i].UnitPrice = decimal.Parse(dt.Rows[i]["unitPrice"].ToString());
                    if (dt.Rows[i]["retailPrice"] != DBNull.Value)
                        shopReturn.BillDetail3[i].RetailPrice = decimal.Parse(dt.Rows[i]["retailPrice"].ToString());
                    if (dt.Rows[i]["balancePrice"] != DBNull.Value)
                        shopReturn.BillDetail3[i].BalancePrice = decimal.Parse(dt.Rows[i]["balancePrice"].ToString());
                    if (dt.Rows[i]["number"] != DBNull.Value)
                        shopReturn.BillDetail3[i].Number = int.Parse(dt.Rows[i]["number"].ToString());
                    if (dt.Rows[i]["remark"] != DBNull.Value)
                        shopReturn.BillDetail3[i].Remark = dt.Rows[i]["remark"].ToString();
                    // Pattern and Item must exist as columns; the null and DBNull checks only
                    // guard the value.
                    if (dt.Rows[i]["Pattern"] != DBNull.Value && dt.Rows[i]["Pattern"] != null)
                        shopReturn.BillDetail3[i].Pattern = dt.Rows[i]["Pattern"].ToString();
                    if (dt.Rows[i]["Item"] != DBNull.Value && dt.Rows[i]["Item"] != null)
                        shopReturn.BillDetail3[i].Item = dt.Rows[i]["Item"].ToString();
                }
            }
            DataTable dtDetail = ds.Tables[2];
            // maxSizeCount sets both the length of SizeNumber and which S columns are read. With
            // 3, columns S1, S2 and S3 fill indexes 0, 1 and 2, and a DBNull leaves 0. The result
            // must contain every S column up to that count. GetMaxSizeCount is called even when
            // there are no size rows.
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
            if (dtDetail.Rows.Count >= 1)
            {
                shopReturn.BillDetail2 = new BillDetail2[dtDetail.Rows.Count];
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    shopReturn.BillDetail2[i] = new BillDetail2();
                    if (dtDetail.Rows[i]["autoId"] != DBNull.Value)
                        shopReturn.BillDetail2[i].AutoId = int.Parse(dtDetail.Rows[i]["autoId"].ToString());
                    shopReturn.BillDetail2[i].BillId = ReturnId;
                    shopReturn.BillDetail2[i].DetailId = dtDetail.Rows[i]["detailId"].ToString();
                    shopReturn.BillDetail2[i].GoodsId = dtDetail.Rows[i]["goodsId"].ToString();
                    shopReturn.BillDetail2[i].GoodsName = dtDetail.Rows[i]["goodsName"].ToString();
                    shopReturn.BillDetail2[i].ColorId = dtDetail.Rows[i]["colorId"].ToString();
                    shopReturn.BillDetail2[i].ColorName = dtDetail.Rows[i]["colorName"].ToString();
                    shopReturn.BillDetail2[i].GoodsLong = dtDetail.Rows[i]["goodsLong"].ToString();
                    shopReturn.BillDetail2[i].SizeNumber = new int[maxSizeCount];
                    for (int j = 1; j <= maxSizeCount; j++)
                    {
                        if (dtDetail.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            shopReturn.BillDetail2[i].SizeNumber[j - 1] = int.Parse(dtDetail.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }

            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行pn_GetShopReturnContainsDetail(ReturnId:" + ReturnId + ")。");
            return shopReturn;
        }
        #endregion

        #region -- 过账 --
        /// <summary>
        /// 店铺退货单过账
        /// </summary>
        /// <param name="billId">表示要过账的店铺退货单编号</param>
        /// <param name="postedUser">表示操作员工编号</param>
        /// <param name="posted">表示是过账还是取消过账，true表示过账，false表示取消过账。</param>
        public void PostedShopReturn(string billId, string postedUser, bool posted)
        {
            // When posted is true, the return is posted through PostBillBusiness and may also be
            // copied into a purchase receipt. When it is false, the unposting goes through
            // pn_PostedShopReturn inside a transaction.
            if (posted)
            {
                #region 过账
                // 1.过账
                // 2.开启自动生成单据的开关后,生成采购入库单

                DataAccess db = new DataAccess();
                IDataParameter[] parameters = new IDataParameter[] { db.AddParameter("@billId", DataAccess.DataType.Varchar) };
                parameters[0].Value = billId;

                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                // The query reads the return's Type and the customer's IsAutoBuildBill flag in one
                // row by joining Customer on Customer_ID.
                cmd.CommandText = "SELECT a.Customer_ID,a.Type,b.IsAutoBuildBill \r\n                        FROM Dealereturn a \r\n                            INNER JOIN Customer b ON a.Customer_ID=b.Customer_ID\r\n                        WHERE a.DealereturnID=@billID";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters = parameters;
                DataTable dt = db.ExecuteQueryDataTable(cmd);
                // An unknown billId, or a return whose Customer_ID has no Customer row, leaves dt
                // empty, and Rows[0] throws before anything is posted.
                bool IsAutoBuildBill = Common.ToBool(dt.Rows[0]["IsAutoBuildBill"]);
                int type = Common.ToInt(dt.Rows[0]["Type"]);
                string remark = "店铺退货";
                // Type 2 gives the label 店铺采购退货 and every other value gives 店铺退货. This label is
                // passed to Post and also decides below whether a purchase receipt may be built.
                switch (type)
                {
                    case 1:
                        remark = "店铺退货";
                        break;
                    case 2:
                        remark = "店铺采购退货";
                        break;
                    default:
                        remark = "店铺退货";
                        break;
                }
                // Post receives the header, goods and size table names with their key columns, the
                // posting user and today's date. It is called before TransactionDB is opened, so
                // its work is not part of the transaction that builds the receipt.
                PostBillBusiness.Post(billId, "Customer_ID", "Dealereturn", "DealereturnGoods", "DealereturnDetail", "DealereturnID", "DealereturnGoodsID", postedUser, DateTime.Today, -1, 2, true, true, "智能分公司", remark);

                //店铺退货要转换成采购入库单
                if (remark == "店铺退货" & IsAutoBuildBill)
                {
                    if (new LorsaTix.GenericBusiness().GetOptions("DealeReturnCopyToPuReceipt").ToString() == "1")
                    {
                        // The posted return is reloaded as a DataSet with tables named
                        // Dealereturn, DealereturnGoods and DealereturnDetail. The header, goods
                        // and size sections below each read one of these tables by name.
                        DataSet ds = Torvoza.Fgs.DAL.ShopDealeReturn.SelectByID(billId);
                        DataTable MainTableA = ds.Tables["Dealereturn"];
                        //1、获得厂商编号
                        string FcustomerId = MainTableA.Rows[0]["Customer_ID"].ToString();
                        //2、获得厂商类别。代销、经销、加工
                        string Factory = Torvoza.Fgs.DAL.Customer.GetCustomerMathod(FcustomerId);
                        //3、获得采购入库单类型。零售、批发
                        string PuReceiptType;
                        // The supplier method decides the receipt type: 专柜 or 自营 gives 零售, and any
                        // other value, including an empty one, gives 批发.
                        if (Factory == "专柜" || Factory == "自营")
                            PuReceiptType = "零售";
                        else
                            PuReceiptType = "批发";
                        // ManualConnection keeps one connection open from Open to Close. The three
                        // DataTableToSqlTmpTable calls copy the loaded tables and return the names
                        // that the batch reads from, and the batch then runs on this same
                        // connection. Open therefore has to come before those calls.
                        DataAccess TransactionDB = new DataAccess();
                        TransactionDB.ManualConnection = true;
                        TransactionDB.Connection = TransactionDB.NewConnection();
                        TransactionDB.Open();
                        string MainTable = TransactionDB.DataTableToSqlTmpTable("", MainTableA);
                        string DicsubTable = TransactionDB.DataTableToSqlTmpTable("", ds.Tables["DealereturnGoods"]);
                        string DicsubTableColor = TransactionDB.DataTableToSqlTmpTable("", ds.Tables["DealereturnDetail"]);
                        string S = "";

                        int MaxSizeCount = new LorsaTix.GenericBusiness().GetMaxSizeCount();

                        // S becomes ", S1, S2, S3" when MaxSizeCount is 3. It is placed right
                        // after "Long" in both the column list and the select list, so its leading
                        // comma joins the two. With a count of 0, S is empty and only ColorID and
                        // Long are copied.
                        for (int i = 1; i <= MaxSizeCount; i++)
                        {
                            S += string.Format(", S{0}", i.ToString());
                        }
                        IDbTransaction tran = null;
                        StringBuilder sb = new StringBuilder();

                        try
                        {
                            tran = TransactionDB.Connection.BeginTransaction();
                            // billId1 is the new receipt number. It is bound as @PuReceiptID in
                            // the batch and passed to PostedPureceipt after the commit.
                            string billId1 = new LorsaTix.GenericBusiness().GetBillMaxId(BusinessModule.Pureceipt3);

                            #region 构建SQL
                            sb.Length = 0;
                            //--新建入库单
                            sb.AppendLine("INSERT  INTO PuReceipt ( PureceiptID, Warehouse_No, Receipt_Date, Modi_Date,");
                            sb.AppendLine("                         Operator, Remark, Type, Customer_ID, DealereturnID,");
                            sb.AppendLine("                         Posted, PostedDate, PostUser, ReturnType, Input_Date )");
                            // The header copies the warehouse, dates, customer and return number,
                            // puts PostUser into Operator, and writes a fixed remark and Type 3.
                            // It leaves the receipt unposted and sets ReturnType to one of the two
                            // fixed labels chosen above.
                            sb.AppendLine("        SELECT  @PureceiptID, Warehouse_No, Return_Date, Modi_Date, ");
                            sb.AppendLine("                PostUser, '店铺退货单审核自动生成该单据', 3, Customer_ID, DealereturnID,");
                            sb.AppendFormat("                 0, NULL, NULL, '{0}', Input_Date \n", PuReceiptType);
                            sb.AppendLine("FROM " + MainTable);
                            sb.AppendLine();

                            //---新建明细表
                            sb.AppendLine("INSERT  INTO PuReceiptGoods ( PuReceiptGoodsID, PuReceiptID, Goods_No, Grade,");
                            sb.AppendLine("                            Quantity, UnitPrice, BalancePrice, Discount )");
                            // Each goods line id is made by replacing the return number inside
                            // DealereturnGoodsID with the receipt number. A line id made of the
                            // return number plus a suffix keeps its suffix but now starts with the
                            // receipt number.
                            sb.AppendLine("        SELECT  REPLACE(DealereturnGoodsID, DealereturnID, @PuReceiptID), @PuReceiptID,");
                            sb.AppendLine("                Goods_No, Grade, Quantity, UnitPrice, BalancePrice, Discount");
                            sb.AppendLine("        FROM    " + DicsubTable);
                            sb.AppendLine();

                            sb.AppendLine("INSERT  INTO PuReceiptDetail ( PuReceiptGoodsID, ColorID, Long ");
                            sb.AppendFormat("                             {0} ) \n", S);
                            // Size rows take the return number from the escaped billId literal
                            // rather than from a column, so a quote in billId is doubled before it
                            // enters the SQL text.
                            sb.AppendFormat("SELECT REPLACE(DealereturnGoodsID, '{0}', @PuReceiptID) , ColorID , Long \n", EscapeSql(billId));
                            sb.AppendFormat("                             {0}  \n", S);
                            sb.AppendLine("        FROM    " + DicsubTableColor);
                            sb.AppendLine();


                            //--新建按出厂码入库的明细表
                            sb.AppendLine("INSERT  INTO PuReceiptSSGoods ( PuReceiptSSGoodsID, PuReceiptID, Goods_No, Grade,");
                            sb.AppendLine("                            Quantity, UnitPrice, BalancePrice, Discount )");
                            sb.AppendLine("        SELECT  REPLACE(DealereturnGoodsID, DealereturnID, @PuReceiptID), @PuReceiptID,");
                            sb.AppendLine("                Goods_No, Grade, Quantity, UnitPrice, BalancePrice, Discount");
                            sb.AppendLine("        FROM    " + DicsubTable);
                            sb.AppendLine();

                            sb.AppendLine("INSERT  INTO PuReceiptSSDetail ( PuReceiptSSGoodsID, ColorID, Long ");
                            sb.AppendFormat("                             {0} ) \n", S);
                            sb.AppendFormat("SELECT REPLACE(DealereturnGoodsID, '{0}', @PuReceiptID) , ColorID , Long \n", EscapeSql(billId));
                            sb.AppendFormat("                             {0}  \n", S);
                            sb.AppendLine("        FROM    " + DicsubTableColor);
                            sb.AppendLine();

                            //----更新店铺退货单已审核
                            sb.AppendLine("UPDATE Dealereturn");
                            sb.AppendLine("SET Flag = 1");
                            sb.AppendFormat("WHERE DealereturnID = '{0}' \n", EscapeSql(billId));

                            #endregion
                            DataAccess.CommandStruct CS;
                            CS = new DataAccess.CommandStruct();
                            List<IDataParameter> parameters2 = new List<IDataParameter>();

                            IDataParameter parameter2 = TransactionDB.AddParameter("@PuReceiptID", DataAccess.DataType.Varchar);
                            parameter2.Value = billId1;
                            parameters2.Add(parameter2);

                            CS.CommandText = sb.ToString();
                            CS.Parameters = parameters2.ToArray();
                            CS.CommandType = CommandType.Text;

                            // The whole batch runs as one command under tran and is then
                            // committed. Setting tran to null afterwards stops the catch block
                            // from calling Rollback on a transaction that has already committed.
                            TransactionDB.NewCommand(CS, TransactionDB.Connection, tran).ExecuteNonQuery();
                            tran.Commit();
                            tran = null;

                            // PostedPureceipt runs after the commit. If it throws, the unposted
                            // receipt and Flag = 1 stay in place and the exception propagates to
                            // the caller.
                            new PureceiptBusiness().PostedPureceipt(billId1, postedUser, true);
                        }

                        catch (Exception ex)
                        {
                            // Rollback happens only while the transaction is still open. The
                            // exception is then passed on, and the finally block closes the
                            // connection.
                            if (tran != null) tran.Rollback();
                            throw ex;
                        }
                        finally
                        {
                            // Close runs on every path, and ManualConnection is switched back off
                            // so TransactionDB is not left in manual mode.
                            TransactionDB.Close();
                            TransactionDB.ManualConnection = false;

                        }
                    }
                }
                #endregion
            }
            else
            {
                DataAccess db = new DataAccess();
                // transaction becomes true only after BeginTransaction succeeds, so a failure
                // while opening the connection never calls Rollback on a null myTrans.
                bool transaction = false;
                IDbTransaction myTrans = null;
                try
                {
                    db.ManualConnection = true;
                    db.Connection = db.NewConnection();
                    db.Connection.Open();
                    myTrans = db.Connection.BeginTransaction();
                    transaction = true;

                    IDataParameter[] parameters = new IDataParameter[] {
                        db.AddParameter("@billId", DataAccess.DataType.Varchar),
                        db.AddParameter("@postedUser", DataAccess.DataType.Varchar),
                        db.AddParameter("@posted", DataAccess.DataType.Int)
                    };
                    parameters[0].Value = billId;
                    parameters[1].Value = postedUser;
                    // In this branch posted is false, so @posted is sent as -1.
                    parameters[2].Value = posted ? 1 : -1;

                    DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                    cmd.CommandText = "pn_PostedShopReturn";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters = parameters;
                    // The command is bound to the open connection and myTrans, so the procedure's
                    // changes are committed or rolled back as one unit.
                    db.NewCommand(cmd, db.Connection, myTrans).ExecuteNonQuery();
                    myTrans.Commit();
                }
                catch (Exception ex)
                {
                    if (transaction)
                        myTrans.Rollback();
                    throw ex;
                }
                finally
                {
                    db.Close();
                    db.ManualConnection = false;
                }
            }
        }
        #endregion

        #region -- 获得店铺退货单可以仓库验收的列表 --
        /// <summary>
        /// 获得店铺退货单可以仓库验收的列表
        /// </summary>
        /// <param name="customerId">表示客户编号</param>
        /// <param name="warehouseId">表示仓库编号</param>
        public ShopReturn[] GetShopReturnListForWarehouseAccept(string customerId, string warehouseId)
        {
            // Unlike GetShopReturnList, the string columns here are copied with ToString and no
            // DBNull check, so NULL values become "". Every column named below must be present in
            // the result.
            ShopReturn[] myshopReturn = new ShopReturn[0];

            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = db.AddParameter("@customerId", DataAccess.DataType.Varchar);
            parameters[0].Value = customerId;
            parameters[1] = db.AddParameter("@warehouseId", DataAccess.DataType.Varchar);
            parameters[1].Value = warehouseId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetShopReturnListForWarehouseAccept";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetShopReturnListWarehouseAccept(...)。");

            DataTable dt = db.ExecuteQueryDataTable(cmd);
            if (dt.Rows.Count >= 1)
            {
                myshopReturn = new ShopReturn[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    myshopReturn[i] = new ShopReturn();
                    myshopReturn[i].ReturnId = dt.Rows[i]["ReturnId"].ToString();
                    if (dt.Rows[i]["ReturnDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].ReturnDate;
                        DateTime.TryParse(dt.Rows[i]["ReturnDate"].ToString(), out _dt);
                        myshopReturn[i].ReturnDate = _dt;
                    }
                    myshopReturn[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    myshopReturn[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    myshopReturn[i].UserId = dt.Rows[i]["userId"].ToString();
                    myshopReturn[i].Remark = dt.Rows[i]["remark"].ToString();
                    myshopReturn[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out _dt);
                        myshopReturn[i].PostedDate = _dt;
                    }
                    myshopReturn[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out _dt);
                        myshopReturn[i].InputDate = _dt;
                    }
                    myshopReturn[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    myshopReturn[i].UserName = dt.Rows[i]["userName"].ToString();
                    myshopReturn[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    myshopReturn[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    myshopReturn[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                }
            }
            return myshopReturn;
        }
        #endregion

        #region -- 获得可以生成采购入库单的店铺退货单 --
        /// <summary>
        /// 获得店铺退货单可以生成采购入库单
        /// </summary>
        /// <param name="warehouseId">表示仓库编号</param>
        /// <param name="customerId">表示客户编号</param>
        /// <param name="userId">表示用户编号</param>
        /// <param name="type">表示类型</param>
        public DataSet GetDealereturnForPureceipt(string warehouseId, string customerId, string userId, string type)
        {
            // The signature takes warehouseId before customerId, but each value is bound to its
            // parameter by name, so the order of the array entries does not matter. The DataSet is
            // returned exactly as the procedure produced it.
            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[4];
            parameters[0] = db.AddParameter("@customerId", DataAccess.DataType.Varchar);
            parameters[0].Value = customerId;
            parameters[1] = db.AddParameter("@warehouseId", DataAccess.DataType.Varchar);
            parameters[1].Value = warehouseId;
            parameters[2] = db.AddParameter("@userId", DataAccess.DataType.Varchar);
            parameters[2].Value = userId;
            parameters[3] = db.AddParameter("@type", DataAccess.DataType.Varchar);
            parameters[3].Value = type;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetShopReturnListForWarehouseAccept2";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;

            return db.ExecuteQueryDataSet(cmd);
        }

        /// <summary>
        /// 获得店铺退货单可以生成采购入库单
        /// </summary>
        /// <param name="warehouseId">表示仓库编号</param>
        /// <param name="customerId">表示客户编号</param>
        /// <param name="userId">表示用户编号</param>
        public ShopReturn[] GetShopReturnListForWarehouseAccept2(string customerId, string warehouseId, string userId)
        {
            ShopReturn[] myshopReturn = new ShopReturn[0];

            // customerId and warehouseId are passed in the order GetDealereturnForPureceipt
            // declares them, and type is sent as "". Only the first table is used.
            DataTable dt = GetDealereturnForPureceipt(warehouseId, customerId, userId, "").Tables[0];
            if (dt.Rows.Count >= 1)
            {
                myshopReturn = new ShopReturn[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    myshopReturn[i] = new ShopReturn();
                    myshopReturn[i].ReturnId = dt.Rows[i]["ReturnId"].ToString();
                    if (dt.Rows[i]["ReturnDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].ReturnDate;
                        DateTime.TryParse(dt.Rows[i]["ReturnDate"].ToString(), out _dt);
                        myshopReturn[i].ReturnDate = _dt;
                    }
                    myshopReturn[i].CustomerId = dt.Rows[i]["customerId"].ToString();
                    myshopReturn[i].WarehouseId = dt.Rows[i]["warehouseId"].ToString();
                    myshopReturn[i].UserId = dt.Rows[i]["userId"].ToString();
                    myshopReturn[i].Remark = dt.Rows[i]["remark"].ToString();
                    myshopReturn[i].Posted = dt.Rows[i]["posted"] != DBNull.Value ? bool.Parse(dt.Rows[i]["posted"].ToString()) : false;
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].PostedDate;
                        DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out _dt);
                        myshopReturn[i].PostedDate = _dt;
                    }
                    myshopReturn[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
                    if (dt.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime _dt = myshopReturn[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out _dt);
                        myshopReturn[i].InputDate = _dt;
                    }
                    myshopReturn[i].ManualId = dt.Rows[i]["manualId"].ToString();
                    myshopReturn[i].UserName = dt.Rows[i]["userName"].ToString();
                    myshopReturn[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
                    myshopReturn[i].WarehouseName = dt.Rows[i]["warehouseName"].ToString();
                    myshopReturn[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
                }
            }
            // An empty array is returned when no rows match. Otherwise there is one ShopReturn per
            // row, with the same field mapping as GetShopReturnListForWarehouseAccept.
            return myshopReturn;
        }
        #endregion

        #region 合并尺码数量显示
        /// <summary>
        /// 合并尺码数量显示
        /// </summary>
        /// <param name="billId">单据编号</param>
        /// <param name="orderType">排序依据</param>
        /// <returns>DataSet</returns>
        public DataSet GetShopReturnForMergSizeQuantity(string billId, OrderType orderType)
        {
            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = db.AddParameter("@billId", DataAccess.DataType.Varchar);
            parameters[0].Value = billId;
            parameters[1] = db.AddParameter("@orderType", DataAccess.DataType.Varchar);
            // OrderType.NONE is sent as DBNull. Any other value is sent as its enum name text.
            if (orderType != OrderType.NONE)
                parameters[1].Value = orderType.ToString();
            else
                parameters[1].Value = DBNull.Value;

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetDealereturnForMergSizeQuantity";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetDealereturnForMergSizeQuantity(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");

            // Table names are assigned by position, so the procedure must return at least 13
            // tables in exactly this order. A table in the wrong position would get the wrong
            // name, and the relations below would then fail on missing columns.
            DataSet ds = db.ExecuteQueryDataSet(cmd);
            ds.Tables[0].TableName = "Dealereturn";
            ds.Tables[1].TableName = "DealereturnGoods";
            ds.Tables[2].TableName = "DealereturnDetail";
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

            // Relations.Add with only column arguments also creates a unique constraint on the
            // parent column and a foreign key on the child column. Duplicate parent values, or
            // child values with no parent, make Add throw ArgumentException. The relations link
            // the header to its lines, goods to their lines, and dictionaries to goods.
            ds.Relations.Add("Dealereturn_DealereturnDetail", ds.Tables["Dealereturn"].Columns["DealereturnId"],
                ds.Tables["DealereturnDetail"].Columns["DealereturnId"]);
            ds.Relations.Add("Dealereturn_DealereturnGoods", ds.Tables["Dealereturn"].Columns["DealereturnId"],
                ds.Tables["DealereturnGoods"].Columns["DealereturnId"]);
            ds.Relations.Add("DealereturnGoods_DealereturnDetail", ds.Tables["DealereturnGoods"].Columns["DealereturnGoodsId"],
                ds.Tables["DealereturnDetail"].Columns["DealereturnGoodsId"]);
            ds.Relations.Add("Goods_DealereturnGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["DealereturnGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_DealereturnDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["DealereturnDetail"].Columns["Goods_No"]);
            ds.Relations.Add("DictBrand_Goods", ds.Tables["DictBrand"].Columns["Brand"], ds.Tables["Goods"].Columns["Brand"]);
            ds.Relations.Add("DictCategory_Goods", ds.Tables["DictCategory"].Columns["Category"], ds.Tables["Goods"].Columns["Category"]);
            ds.Relations.Add("DictRange_Goods", ds.Tables["DictRange"].Columns["Range"], ds.Tables["Goods"].Columns["Range"]);
            ds.Relations.Add("DictPattern_Goods", ds.Tables["DictPattern"].Columns["Pattern"], ds.Tables["Goods"].Columns["Pattern"]);
            ds.Relations.Add("DictYear_Goods", ds.Tables["DictYear"].Columns["Year"], ds.Tables["Goods"].Columns["Year"]);
            ds.Relations.Add("DictSeason_Goods", ds.Tables["DictSeason"].Columns["Season"], ds.Tables["Goods"].Columns["Season"]);
            ds.Relations.Add("DictItem_Goods", ds.Tables["DictItem"].Columns["Item"], ds.Tables["Goods"].Columns["Item"]);
            ds.Relations.Add("DictAuthorisation_Goods", ds.Tables["DictAuthorisation"].Columns["Authorisation"], ds.Tables["Goods"].Columns["Authorisation"]);
            ds.Relations.Add("DictGoodsName_Goods", ds.Tables["DictGoodsName"].Columns["goods_name"], ds.Tables["Goods"].Columns["goods_name"]);

            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetShopReturnForMergSizeQuantity(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");
            return ds;
        }
        #endregion

        #region 按尺码横排显示
        /// <summary>
        /// 按尺码横排显示
        /// </summary>
        /// <param name="billId">单据编号</param>
        /// <param name="orderType">排序依据</param>
        /// <returns>DataSet</returns>
        public DataSet GetShopReturnForSizeHorizontal(string billId, OrderType orderType)
        {
            // Same pattern as the merged view but with five tables. SizeClass joins on its
            // SizeClass column to the size_class columns of Goods, DealereturnGoods and
            // DealereturnDetail. Unlike its sibling methods, this one writes no success log.
            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = db.AddParameter("@billId", DataAccess.DataType.Varchar);
            parameters[0].Value = billId;
            parameters[1] = db.AddParameter("@orderType", DataAccess.DataType.Varchar);
            if (orderType != OrderType.NONE)
                parameters[1].Value = orderType.ToString();
            else
                parameters[1].Value = DBNull.Value;

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetDealereturnForSizeHorizontal";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetDealereturnForSizeHorizontal(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");

            // Positions 0 to 4 must hold the header, goods lines, size lines, size classes and
            // goods, in that order.
            DataSet ds = db.ExecuteQueryDataSet(cmd);
            ds.Tables[0].TableName = "Dealereturn";
            ds.Tables[1].TableName = "DealereturnGoods";
            ds.Tables[2].TableName = "DealereturnDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";

            ds.Relations.Add("Dealereturn_DealereturnDetail", ds.Tables["Dealereturn"].Columns["DealereturnId"],
                ds.Tables["DealereturnDetail"].Columns["DealereturnId"]);
            ds.Relations.Add("Dealereturn_DealereturnGoods", ds.Tables["Dealereturn"].Columns["DealereturnId"],
                ds.Tables["DealereturnGoods"].Columns["DealereturnId"]);
            ds.Relations.Add("DealereturnGoods_DealereturnDetail", ds.Tables["DealereturnGoods"].Columns["DealereturnGoodsId"],
                ds.Tables["DealereturnDetail"].Columns["DealereturnGoodsId"]);
            ds.Relations.Add("Goods_DealereturnGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["DealereturnGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_DealereturnDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["DealereturnDetail"].Columns["Goods_No"]);
            ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_DealereturnGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["DealereturnGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_DealereturnDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["DealereturnDetail"].Columns["size_class"]);

            return ds;
        }
        #endregion

        #region 按尺码纵排显示
        /// <summary>
        /// 按尺码纵排显示
        /// </summary>
        /// <param name="billId">单据编号</param>
        /// <param name="orderType">排序依据</param>
        /// <returns>DataSet</returns>
        public DataSet GetShopReturnForSizeVertical(string billId, OrderType orderType)
        {
            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = db.AddParameter("@billId", DataAccess.DataType.Varchar);
            parameters[0].Value = billId;
            parameters[1] = db.AddParameter("@orderType", DataAccess.DataType.Varchar);
            if (orderType != OrderType.NONE)
                parameters[1].Value = orderType.ToString();
            else
                parameters[1].Value = DBNull.Value;

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetDealereturnForSizeVertical";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;
            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetDealereturnForSizeVertical(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");

            // Only four tables are named here, and relations link the header, goods lines, size
            // lines and goods catalogue. The same constraint rules apply to each Add.
            DataSet ds = db.ExecuteQueryDataSet(cmd);
            ds.Tables[0].TableName = "Dealereturn";
            ds.Tables[1].TableName = "DealereturnGoods";
            ds.Tables[2].TableName = "DealereturnDetail";
            ds.Tables[3].TableName = "Goods";

            ds.Relations.Add("Dealereturn_DealereturnDetail", ds.Tables["Dealereturn"].Columns["DealereturnId"],
                ds.Tables["DealereturnDetail"].Columns["DealereturnId"]);
            ds.Relations.Add("Dealereturn_DealereturnGoods", ds.Tables["Dealereturn"].Columns["DealereturnId"],
                ds.Tables["DealereturnGoods"].Columns["DealereturnId"]);
            ds.Relations.Add("DealereturnGoods_DealereturnDetail", ds.Tables["DealereturnGoods"].Columns["DealereturnGoodsId"],
                ds.Tables["DealereturnDetail"].Columns["DealereturnGoodsId"]);
            ds.Relations.Add("Goods_DealereturnGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["DealereturnGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_DealereturnDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["DealereturnDetail"].Columns["Goods_No"]);


            //--当启用数据库记录日志时，写入日志。
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetShopReturnForSizeVertical(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");
            return ds;
        }
        #endregion

        #region -- 记账 --
        /// <summary>
        /// 店铺退货单记账
        /// </summary>
        /// <param name="billId">表示要记账的店铺退货单编号</param>
        /// <param name="jzUser">表示记账操作员工编号</param>
        /// <param name="jz">表示是记账还是取消记账，true表示记账，false表示取消记账。</param>
        public void JiZhangShopReturn(string billId, string jzUser, bool jz)
        {
            DataAccess db = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[]{
                    db.AddParameter("@billId", DataAccess.DataType.Varchar),
                    db.AddParameter("@JiZhangUser", DataAccess.DataType.Varchar),
               db.AddParameter("@JiZhang", DataAccess.DataType.Int)
            };

            //参数赋值
            parameters[0].Value = billId;
            parameters[1].Value = jzUser;
            // true sends 1 to book the bill and false sends -1 to unbook it. The single
            // ExecuteNonQuery runs without the explicit transaction that the unposting branch
            // uses.
            parameters[2].Value = jz ? 1 : -1;

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_JiZhangShopReturn";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameters;

            db.ExecuteNonQuery(cmd);
        }
        #endregion
    }
}
