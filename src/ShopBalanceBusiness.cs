/*
 * Saves, queries, loads, posts and books shop initial-balance bills by calling stored procedures
 * through DataAccess. SaveShopBalance holds one manually opened connection while it stages the
 * bill header and its two kinds of detail rows into three freshly named temporary tables. It then
 * hands all three names to a final procedure, which returns the new bill id through an output
 * parameter. GetShopBalanceList turns a ShopBalanceFilter into a string of AND clauses with
 * ParseFilter and SqlEscape, and maps the result rows to ShopBalance objects.
 * GetShopBalanceContainsDetail reads one bill with both detail arrays, and
 * GetShopBalanceForSizeHorizontal returns a DataSet whose tables are linked by relations.
 * PostedShopBalance and JiZhangShopBalance switch the posted and booked states.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LorsaTix;
using LorsaTix.Base;
using LorsaTix.Filter;
using Dorvitec.DB;
using Dorvitec.Io;

namespace LorsaTix
{
    /// <summary>
    /// 店铺初始化余额的业务处理实现类
    /// </summary>
    public class ShopBalanceBusiness
    {
        /// <summary>
        /// 保存店铺初始化余额
        /// </summary>
        /// <param name="shopBalance">要保存的店铺初始化余额</param>
        /// <returns>保存的店铺初始化余额对象中包含数据库操作的信息</returns>
        public string SaveShopBalance(ShopBalance shopBalance)
        {
            // Numeric save code sent to the procedures: 1 for Added, 2 for Modified, 3 for
            // Deleted. It also decides, at the end, whether the returned id comes from the object
            // or from the output parameter.
            int saveState = 0;
            #region 处理保存状态
            switch (shopBalance.ObjectState)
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
                // An unchanged bill, or any state outside the three handled ones, returns its
                // existing BalanceId at once, without opening a connection or running any
                // procedure.
                case ObjectState.Unchanged:
                default:
                    return shopBalance.BalanceId;
            }
            #endregion
            #region 数据库操作
            // With ManualConnection set and one connection opened here, every ExecuteNonQuery
            // below runs on that same connection. The temporary tables created first can therefore
            // be reached by name by the later inserts and the final save. The finally block closes
            // the connection and clears the flag.
            DataAccess accessHelper = new DataAccess();
            //手工连接，将整个保存操作放到同一事务操作中
            accessHelper.ManualConnection = true;
            accessHelper.Connection = accessHelper.NewConnection();
            accessHelper.Open();
            //处理输出参数
            IDataParameter idParam = null;
            try
            {
                //用以记录要执行的命令对象
                System.Collections.ArrayList commandArray = new System.Collections.ArrayList();
                //定义临时表名
                string tmpShopBalanceDetail = "##" + Guid.NewGuid().ToString().Replace("-", "");
                // Each of the three names is "##" followed by a Guid with its hyphens stripped (32
                // hex digits), so concurrent saves get their own staging tables. The first name
                // receives the BillDetail3 rows and the second the BillDetail2 rows.
                string tmpShopBalanceGoods = "##" + Guid.NewGuid().ToString().Replace("-", "");
                string tmpGeneric = "##" + Guid.NewGuid().ToString().Replace("-", "");

                #region 创建存放要保存臵商品明细的临时表
                // Creates the staging table that is later filled with the BillDetail3 goods rows
                // and passed to the final save as @tmpTable2. Every command is also appended to
                // commandArray, which is read only to build the log line at the end.
                IDataParameter[] fillDetailParams1 = new IDataParameter[1];
                fillDetailParams1[0] = accessHelper.AddParameter("@tmpTable", DataAccess.DataType.StringType);
                fillDetailParams1[0].Value = tmpShopBalanceDetail;
                DataAccess.CommandStruct createDetailCmd1 = new DataAccess.CommandStruct();
                createDetailCmd1.CommandText = "pn_CreateDetailTable2";
                createDetailCmd1.Parameters = fillDetailParams1;
                createDetailCmd1.CommandType = CommandType.StoredProcedure;
                commandArray.Add(createDetailCmd1);
                accessHelper.ExecuteNonQuery(createDetailCmd1);
                #endregion

                #region 创建存放要保存数色商品明细的临时表
                // Creates the second staging table, later filled with the BillDetail2 color and
                // size rows and passed as @tmpTable3.
                IDataParameter[] fillDetailParams2 = new IDataParameter[1];
                fillDetailParams2[0] = accessHelper.AddParameter("@tmpTable", DataAccess.DataType.StringType);
                fillDetailParams2[0].Value = tmpShopBalanceGoods;
                DataAccess.CommandStruct createDetailCmd2 = new DataAccess.CommandStruct();
                createDetailCmd2.CommandText = "pn_CreateDetailTable3";
                createDetailCmd2.Parameters = fillDetailParams2;
                createDetailCmd2.CommandType = CommandType.StoredProcedure;
                commandArray.Add(createDetailCmd2);
                accessHelper.ExecuteNonQuery(createDetailCmd2);
                #endregion

                #region 创建存放店铺初始化余额的临时表
                // Creates the header staging table. Unlike the detail-table procedures, this one
                // takes the table name through @tmpGeneric.
                IDataParameter[] fillBillParams = new IDataParameter[1];
                fillBillParams[0] = accessHelper.AddParameter("@tmpGeneric", DataAccess.DataType.StringType);
                fillBillParams[0].Value = tmpGeneric;
                DataAccess.CommandStruct createBillCmd = new DataAccess.CommandStruct();
                createBillCmd.CommandText = "pn_CreateShopBalanceTable";
                createBillCmd.Parameters = fillBillParams;
                createBillCmd.CommandType = CommandType.StoredProcedure;
                commandArray.Add(createBillCmd);
                accessHelper.ExecuteNonQuery(createBillCmd);
                #endregion

                #region 执行插入店铺初始化余额基本信息临时表的存储过程
                // Writes the bill header into the header staging table, together with saveState
                // and the constant type 2; the same type value is sent again to the final save
                // procedure.
                IDataParameter[] fillBillParams2 = new IDataParameter[10];
                fillBillParams2[0] = accessHelper.AddParameter("@tmpGeneric", DataAccess.DataType.StringType);
                fillBillParams2[0].Value = tmpGeneric;
                fillBillParams2[1] = accessHelper.AddParameter("@billState", DataAccess.DataType.IntegerType);
                fillBillParams2[1].Value = saveState;
                fillBillParams2[2] = accessHelper.AddParameter("@type", DataAccess.DataType.IntegerType);
                fillBillParams2[2].Value = 2;
                fillBillParams2[3] = accessHelper.AddParameter("@balanceId", DataAccess.DataType.StringType);
                fillBillParams2[3].Value = shopBalance.BalanceId;

                fillBillParams2[4] = accessHelper.AddParameter("@manualId", DataAccess.DataType.StringType);
                fillBillParams2[4].Value = shopBalance.ManualId;
                fillBillParams2[5] = accessHelper.AddParameter("@customerId", DataAccess.DataType.StringType);
                fillBillParams2[5].Value = shopBalance.CustomerId;
                fillBillParams2[6] = accessHelper.AddParameter("@balanceDate", DataAccess.DataType.DateTimeType);
                // A date equal to DateTime.MinValue counts as unset. In that case the parameter is
                // left without an assigned value instead of carrying that minimum date.
                if (shopBalance.BalanceDate > DateTime.MinValue)
                    fillBillParams2[6].Value = shopBalance.BalanceDate;
                fillBillParams2[7] = accessHelper.AddParameter("@remark", DataAccess.DataType.StringType);
                fillBillParams2[7].Value = shopBalance.Remark;
                fillBillParams2[8] = accessHelper.AddParameter("@operator", DataAccess.DataType.StringType);
                fillBillParams2[8].Value = shopBalance.UserId;
                fillBillParams2[9] = accessHelper.AddParameter("@inputDate", DataAccess.DataType.DateTimeType);
                // Same unset-date rule as for the balance date above.
                if (shopBalance.InputDate > DateTime.MinValue)
                    fillBillParams2[9].Value = shopBalance.InputDate;

                DataAccess.CommandStruct execBillCmd = new DataAccess.CommandStruct();
                execBillCmd.CommandText = "pn_InsertShopBalanceTable";
                execBillCmd.Parameters = fillBillParams2;
                execBillCmd.CommandType = CommandType.StoredProcedure;
                commandArray.Add(execBillCmd);
                accessHelper.ExecuteNonQuery(execBillCmd);
                #endregion

                #region 执行插入店铺初始化余额数色商品临时表存储过程
                // For a deleted bill no detail rows are staged at all; only the header, with state
                // 3, reaches the final procedure.
                if (saveState != 3)// 删掉数据录入的要保存的单据信息不用保存
                {
                    // Each BillDetail3 row goes into the first staging table with its own state
                    // code, independent of the header state. Null entries in the array are
                    // skipped.
                    foreach (BillDetail3 aBill in shopBalance.BillDetail3)
                    {
                        if (aBill == null) 
                            continue;

                        // @tmpTable here carries the first staging name, the same table the final
                        // procedure receives as @tmpTable2.
                        IDataParameter[] billGoodsParams = new IDataParameter[11];
                        billGoodsParams[0] = accessHelper.AddParameter("@tmpTable", DataAccess.DataType.StringType);
                        billGoodsParams[0].Value = tmpShopBalanceDetail;
                        billGoodsParams[1] = accessHelper.AddParameter("@saveState", DataAccess.DataType.IntegerType);
                        switch (aBill.ObjectState)
                        {
                            case ObjectState.Added:
                                billGoodsParams[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                billGoodsParams[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                billGoodsParams[1].Value = 3;
                                break;
                            // An unchanged row reaches continue, which inside a switch within
                            // foreach moves on to the next row. Such a row is never sent to the
                            // database, so only added, modified and deleted rows are staged.
                            case ObjectState.Unchanged:
                            default:
                                billGoodsParams[1].Value = 0;
                                continue;
                        }
                        billGoodsParams[2] = accessHelper.AddParameter("@autoId", DataAccess.DataType.IntegerType);
                        billGoodsParams[2].Value = aBill.AutoId;

                        billGoodsParams[3] = accessHelper.AddParameter("@billId", DataAccess.DataType.StringType);
                        // Every goods row is tagged with the header's BalanceId rather than a bill
                        // id held on the row itself.
                        billGoodsParams[3].Value = shopBalance.BalanceId;

                        billGoodsParams[4] = accessHelper.AddParameter("@detailId", DataAccess.DataType.StringType);
                        billGoodsParams[4].Value = aBill.DetailId;
                        billGoodsParams[5] = accessHelper.AddParameter("@goodsId", DataAccess.DataType.StringType);
                        billGoodsParams[5].Value = aBill.GoodsId;
                        // The row's Number is what travels as @quantity.
                        billGoodsParams[6] = accessHelper.AddParameter("@quantity", DataAccess.DataType.IntegerType);
                        billGoodsParams[6].Value = aBill.Number;
                        billGoodsParams[7] = accessHelper.AddParameter("@retailPrice", DataAccess.DataType.NumericType);
                        billGoodsParams[7].Value = aBill.RetailPrice;
                        billGoodsParams[8] = accessHelper.AddParameter("@balancePrice", DataAccess.DataType.NumericType);
                        billGoodsParams[8].Value = aBill.BalancePrice;

                        // 实际单价
                        billGoodsParams[9] = accessHelper.AddParameter("@factPrice", DataAccess.DataType.NumericType);
                        billGoodsParams[9].Value = aBill.FactPrice;
                        // 折扣
                        billGoodsParams[10] = accessHelper.AddParameter("@discount", DataAccess.DataType.NumericType);
                        billGoodsParams[10].Value = aBill.Discount;

                        // One procedure call is made per staged row, so a bill with N changed
                        // goods rows issues N calls before the final save.
                        DataAccess.CommandStruct execGoods1Cmd = new DataAccess.CommandStruct();
                        execGoods1Cmd.CommandText = "pn_GenericInsertGoodsTable";
                        execGoods1Cmd.CommandType = CommandType.StoredProcedure;
                        execGoods1Cmd.Parameters = billGoodsParams;
                        commandArray.Add(execGoods1Cmd);
                        accessHelper.ExecuteNonQuery(execGoods1Cmd);
                    }
                }
                #endregion

                #region 执行插入单据明细临时表存储过程
                if (saveState != 3)
                {
                    // BillDetail2 rows go into the second staging table under the same null-skip
                    // and state rules as the goods rows above.
                    foreach (BillDetail2 aDetail in shopBalance.BillDetail2)
                    {
                        if (aDetail == null) 
                            continue;
                        // Unlike the goods rows, these rows send no bill id; they are linked
                        // through detailId and the staging table they land in.
                        IDataParameter[] detailParams = new IDataParameter[7];
                        detailParams[0] = accessHelper.AddParameter("@tmpTable", DataAccess.DataType.StringType);
                        detailParams[0].Value = tmpShopBalanceGoods;
                        detailParams[1] = accessHelper.AddParameter("@saveState", DataAccess.DataType.IntegerType);
                        switch (aDetail.ObjectState)
                        {
                            case ObjectState.Added:
                                detailParams[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                detailParams[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                detailParams[1].Value = 3;
                                break;
                            // As above, unchanged rows are skipped and never staged.
                            case ObjectState.Unchanged:
                            default:
                                detailParams[1].Value = 0;
                                continue;
                        }
                        detailParams[2] = accessHelper.AddParameter("@autoId", DataAccess.DataType.IntegerType);
                        detailParams[2].Value = aDetail.AutoId;
                        detailParams[3] = accessHelper.AddParameter("@detailId", DataAccess.DataType.StringType);
                        detailParams[3].Value = aDetail.DetailId;
                        detailParams[4] = accessHelper.AddParameter("@colorId", DataAccess.DataType.StringType);
                        detailParams[4].Value = aDetail.ColorId;
                        detailParams[5] = accessHelper.AddParameter("@goodsLong", DataAccess.DataType.StringType);
                        detailParams[5].Value = aDetail.GoodsLong;
                        // SizeNumber is flattened into a comma-separated string. For {2, 0, 5} the
                        // loop builds ",2,0,5", and Substring(1) drops the leading comma to give
                        // "2,0,5". An empty array leaves the string empty and skips the trim.
                        string numbers = "";
                        for (int i = 0; i < aDetail.SizeNumber.Length; i++)
                        {
                            numbers += "," + aDetail.SizeNumber[i].ToString();
                        }
                        if (!numbers.Equals(""))
                            numbers = numbers.Substring(1);
                        detailParams[6] = accessHelper.AddParameter("@numbers", DataAccess.DataType.StringType);
                        detailParams[6].Value = numbers;

                        DataAccess.CommandStruct execDetailCmd = new DataAccess.CommandStruct();
                        execDetailCmd.CommandText = "pn_GenericInsertDetailTable";
                        execDetailCmd.CommandType = CommandType.StoredProcedure;
                        execDetailCmd.Parameters = detailParams;
                        commandArray.Add(execDetailCmd);
                        accessHelper.ExecuteNonQuery(execDetailCmd);
                    }
                }
                #endregion

                #region 执行保存店铺初始化余额的存储过程
                // Runs after all staging calls, so every staged row is in place when the procedure
                // is handed the save state, the same type 2 and all three staging table names.
                IDataParameter[] fillBillParams3 = new IDataParameter[6];
                fillBillParams3[0] = accessHelper.AddParameter("@billState", DataAccess.DataType.IntegerType);
                fillBillParams3[0].Value = saveState;
                fillBillParams3[1] = accessHelper.AddParameter("@type", DataAccess.DataType.IntegerType);
                fillBillParams3[1].Value = 2;
                fillBillParams3[2] = accessHelper.AddParameter("@tmpGeneric", DataAccess.DataType.StringType);
                fillBillParams3[2].Value = tmpGeneric;
                fillBillParams3[3] = accessHelper.AddParameter("@tmpTable2", DataAccess.DataType.StringType);
                fillBillParams3[3].Value = tmpShopBalanceDetail;
                fillBillParams3[4] = accessHelper.AddParameter("@tmpTable3", DataAccess.DataType.StringType);
                fillBillParams3[4].Value = tmpShopBalanceGoods;
                // @maxBillId is a 20-character output parameter. idParam keeps a reference to it
                // so its value can still be read after the connection is closed in finally.
                fillBillParams3[5] = accessHelper.AddParameter("@maxBillId", DataAccess.DataType.StringType, 20);
                fillBillParams3[5].Direction = ParameterDirection.Output;

                idParam = fillBillParams3[5];

                DataAccess.CommandStruct execProcCmd = new DataAccess.CommandStruct();
                execProcCmd.CommandText = "pn_SaveShopBalance";
                execProcCmd.Parameters = fillBillParams3;
                execProcCmd.CommandType = CommandType.StoredProcedure;
                commandArray.Add(execProcCmd);
                accessHelper.ExecuteNonQuery(execProcCmd);
                #endregion

                #region 记录日志
                // When database logging is on, the names of all executed procedures are joined
                // with commas. A deleted bill, for example, logs
                // "pn_CreateDetailTable2,pn_CreateDetailTable3,pn_CreateShopBalanceTable,pn_InsertShopBalanceTable,pn_SaveShopBalance".
                // commandArray always holds at least these five fixed commands, so Substring(1)
                // never meets an empty string.
                if (GlobalResource.IoLogDB)
                {
                    string method = "";
                    foreach (DataAccess.CommandStruct aCmd in commandArray)
                        method = method + "," + aCmd.CommandText;
                    method = method.Substring(1);
                    IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + method + "。");
                }
                #endregion
            }
            finally
            {
                // Runs even when a procedure throws, so the connection is closed and
                // ManualConnection cleared before any exception leaves the method.
                accessHelper.Close();
                accessHelper.ManualConnection = false;
            }
            #endregion
            // Modified and deleted bills keep their own id, which is returned unchanged. Only an
            // added bill takes its id from the @maxBillId output parameter.
            if (saveState == 2 || saveState == 3)
                return shopBalance.BalanceId;
            else
                return idParam.Value.ToString();
        }

        /// <summary>
        /// 根据具体的查询条件，得到符合条件的店铺初始化余额列表
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <returns>符合条件的店铺初始化余额信息的数组</returns>
        public ShopBalance[] GetShopBalanceList(ShopBalanceFilter filter)
        {
            // Starts as an empty array, so a query that returns no rows gives a zero-length array
            // rather than null.
            ShopBalance[] array = new ShopBalance[0];
            DataAccess accessHelper = new DataAccess();
            IDataParameter[] param1s = new IDataParameter[1];

            param1s[0] = accessHelper.AddParameter("@filter", DataAccess.DataType.StringType);
            // The whole filter travels as one string of AND clauses built by ParseFilter. When no
            // criterion is set, that string is empty.
            param1s[0].Value = ParseFilter(filter);

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetShopBalanceList";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = param1s;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程" + command.CommandText + "(ShopBalanceFilter:" + filter.ToString() + ")。");
            DataTable dataTable = accessHelper.ExecuteQueryDataTable(command);

            if (dataTable.Rows.Count >= 1)
            {
                array = new ShopBalance[dataTable.Rows.Count];
                // One ShopBalance is built per row, in the order the procedure returns them.
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    array[i] = new ShopBalance();
                    array[i].BalanceId = dataTable.Rows[i]["BalanceId"].ToString();

                    // A DBNull date leaves the property untouched. A value that DateTime.TryParse
                    // cannot read sets the property to DateTime.MinValue, because TryParse
                    // overwrites dt with its default on failure, so the preset value is not kept.
                    if (dataTable.Rows[i]["BalanceDate"] != DBNull.Value)
                    {
                        DateTime dt = array[i].BalanceDate;
                        DateTime.TryParse(dataTable.Rows[i]["BalanceDate"].ToString(), out dt);
                        array[i].BalanceDate = dt;
                    }
                    array[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    array[i].UserId = dataTable.Rows[i]["userId"].ToString();
                    array[i].Remark = dataTable.Rows[i]["remark"].ToString();
                    // posted reads as false when DBNull. Otherwise its text goes through
                    // bool.Parse, which accepts "True" or "False" in any letter case and throws on
                    // any other text.
                    array[i].Posted = dataTable.Rows[i]["posted"] != DBNull.Value && bool.Parse(dataTable.Rows[i]["posted"].ToString());

                    if (dataTable.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        DateTime dt = array[i].PostedDate;
                        DateTime.TryParse(dataTable.Rows[i]["PostedDate"].ToString(), out dt);
                        array[i].PostedDate = dt;
                    }
                    array[i].PostedUser = dataTable.Rows[i]["postedUser"].ToString();
                    if (dataTable.Rows[i]["inputDate"] != DBNull.Value)
                    {
                        DateTime dt = array[i].InputDate;
                        DateTime.TryParse(dataTable.Rows[i]["InputDate"].ToString(), out dt);
                        array[i].InputDate = dt;
                    }
                    array[i].ManualId = dataTable.Rows[i]["manualId"].ToString();

                    // A DBNull in these display-name columns becomes an empty string, because
                    // DBNull.ToString returns one.
                    array[i].UserName = dataTable.Rows[i]["userName"].ToString();
                    array[i].CustomerAbbrev = dataTable.Rows[i]["customerAbbrev"].ToString();
                    array[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                }
            }
            // The success line is written only after every row has been mapped, so a parse
            // exception above leaves it out.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetShopBalanceList(filter:" + filter + ")。");

            return array;
        }

        /// <summary>
        /// 根据传入的查询条件过滤店铺初始化余额列表
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>生成的SQL语句中where子语句</returns>
        private string ParseFilter(ShopBalanceFilter filter)
        {
            // Builds a fragment in which every clause starts with " AND ". For example, BalanceId
            // "B'7" plus Shop "S01" gives " AND BalanceId like '%B''7%' AND customerId='S01'".
            // Text values go through SqlEscape, and null or empty strings add nothing.
            string startLike = " like '%";
            string endLike = "%'";
            string equal = "=";
            string more = ">";
            string less = "<";
            string beginFlag = "'";
            string where = "";

            // A row passes the user check if RightCust links the user to that row's customerId. It
            // also passes if RightCust holds a row for the user whose Customer_id is '全部', which
            // admits every customer for that user.
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                where += " AND (EXISTS (SELECT * FROM RightCust WHERE Customer_id=customerId AND UserNo='" + SqlEscape(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightCust WHERE Customer_id='全部' AND UserNo='" + SqlEscape(filter.UserNo) + "'))";
            }

            if (filter.BalanceId != null)
            {
                if (!filter.BalanceId.Equals(""))
                    where += " AND BalanceId" + startLike + SqlEscape(filter.BalanceId) + endLike;
            }
            // Shop is an exact match on customerId, while the other text fields here use a
            // contains match of the form like '%...%'.
            if (filter.Shop != null)
            {
                if (!filter.Shop.Equals(""))
                    where += " AND customerId='" + SqlEscape(filter.Shop) + "'";
            }
            if (filter.ShopAbbrev != null)
            {
                if (!filter.ShopAbbrev.Equals(""))
                    where += " AND customerAbbrev" + startLike + SqlEscape(filter.ShopAbbrev) + endLike;
            }
            // Date bounds are inclusive (>= and <=) and compared against yyyy-MM-dd text literals.
            // DateTime.MinValue means no bound on that side.
            if (filter.BeginDate > DateTime.MinValue)
                where += " AND BalanceDate" + more + equal + beginFlag + filter.BeginDate.ToString("yyyy-MM-dd") + beginFlag;
            if (filter.EndDate > DateTime.MinValue)
                where += " AND BalanceDate" + less + equal + beginFlag + filter.EndDate.ToString("yyyy-MM-dd") + beginFlag;
            if (filter.MakerId != null)
            {
                if (!filter.MakerId.Equals(""))
                    where += " AND userId" + startLike + SqlEscape(filter.MakerId) + endLike;
            }
            if (filter.MakerName != null)
            {
                if (!filter.MakerName.Equals(""))
                    where += " AND userName" + startLike + SqlEscape(filter.MakerName) + endLike;
            }
            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    where += " AND remark" + startLike + SqlEscape(filter.Remark) + endLike;
            }
            // Posted adds posted=1 and Unposted adds posted<>1; any other PostState adds nothing.
            // Under SQL comparison rules, a NULL posted value matches neither clause.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    where += " AND posted=1";
                    break;
                case PostState.Unposted:
                    where += " AND posted<>1";
                    break;
            }
            // Posted-date and input-date ranges follow the same inclusive, MinValue-means-unset
            // rule as the balance date.
            if (filter.BeginPostedDate > DateTime.MinValue)
                where += " AND postedDate" + more + equal + beginFlag + filter.BeginPostedDate.ToString("yyyy-MM-dd") + beginFlag;
            if (filter.EndPostedDate > DateTime.MinValue)
                where += " AND postedDate" + less + equal + beginFlag + filter.EndPostedDate.ToString("yyyy-MM-dd") + beginFlag;
            if (filter.BeginInputDate > DateTime.MinValue)
                where += " AND inputDate" + more + equal + beginFlag + filter.BeginInputDate.ToString("yyyy-MM-dd") + beginFlag;
            if (filter.EndInputDate > DateTime.MinValue)
                where += " AND inputDate" + less + equal + beginFlag + filter.EndInputDate.ToString("yyyy-MM-dd") + beginFlag;
            if (filter.PostedUser != null)
            {
                if (!filter.PostedUser.Equals(""))
                    where += " AND postedUser" + startLike + SqlEscape(filter.PostedUser) + endLike;
            }
            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals(""))
                    where += " AND postedUserName" + startLike + SqlEscape(filter.PostedUserName) + endLike;
            }
            if (filter.ManualId != null)
            {
                if (!filter.ManualId.Equals(""))
                    where += " AND manualId" + startLike + SqlEscape(filter.ManualId) + endLike;
            }
            // GoodsNo filters the Goods_No column with the same contains match as the other text
            // fields.
            if (filter.GoodsNo != null)
            {
                if (!filter.GoodsNo.Equals(""))
                    where += " AND Goods_No" + startLike + SqlEscape(filter.GoodsNo) + endLike;
            }
            /*
             代理款的查询
             */
            if (filter.IsAgent)
            {
                // For agent queries, the permitted shops come from CustomerBusiness.Find. It is
                // given a DataSet whose single table holds ID and Data pairs: the user number,
                // IsAgent set to "1", and IsEditRight as "1" or "0".
                DataSet ds = new DataSet();
                DataTable tb = new DataTable();
                tb.Columns.Add("ID", typeof(string));
                tb.Columns.Add("Data", typeof(string));
                tb.Rows.Add("__UserNo", filter.UserNo);
                tb.Rows.Add("IsAgent", "1");
                tb.Rows.Add("IsEditRight", filter.IsEditRight ? "1" : "0");
                ds.Tables.Add(tb);

                // Only the first returned table is read. Each Customer_ID is escaped, quoted and
                // prefixed with a comma, so shops S01 and S02 build ",'S01','S02'".
                DataTable agentDs = CustomerBusiness.Find(ds).Tables[0];
                string strAgentShopNo = "";
                foreach (DataRow shopRow in agentDs.Rows)
                {
                    strAgentShopNo += ",'" + SqlEscape(shopRow["Customer_ID"].ToString()) + "'";
                }
                // Remove(0, 1) drops the leading comma to give "'S01','S02'" for an IN list
                // written against z.CustomerID. When no shop comes back, " AND 1 = 2" is added, so
                // the query matches no rows instead of dropping the agent restriction.
                if (strAgentShopNo.Length > 0)
                {
                    strAgentShopNo = strAgentShopNo.Remove(0, 1);
                    where += " AND z.CustomerID IN (" + strAgentShopNo + ")";
                }
                else
                {
                    where += " AND 1 = 2";
                }
            }
            return where;
        }

        /// <summary>
        /// 转义拼入SQL字符串中的单引号
        /// </summary>
        /// <param name="value">要拼入的值</param>
        /// <returns>转义后的值</returns>
        private static string SqlEscape(string value)
        {
            // A null value passes through as null, and the string concatenation in ParseFilter
            // then treats it as empty.
            if (value == null)
                return null;
            // Every single quote is doubled, so a'b becomes a''b and stays inside the surrounding
            // quoted literal.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 根据主键读取店铺初始化余额
        /// </summary>
        /// <param name="balanceId">店铺初始化余额流水号</param>
        /// <returns>一个只有店铺初始化余额信息的实体</returns>
        public ShopBalance GetShopBalanceContainsDetail(string balanceId)
        {
            #region 读取店铺初始化余额，商品明细信息
            // Stays null when the header result set has no row.
            ShopBalance shopBalance = null;
            DataAccess accessHelper = new DataAccess();
            IDataParameter[] param1s = new IDataParameter[1];

            param1s[0] = accessHelper.AddParameter("@BalanceId", DataAccess.DataType.StringType);
            param1s[0].Value = balanceId;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetShopBalanceContainsDetail";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = param1s;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程" + command.CommandText + "(@balanceId:" + balanceId + ")。");
            // The procedure's result sets are read by position: 0 is the header, 1 holds the rows
            // mapped to BillDetail3 and 2 holds the rows mapped to BillDetail2. These match the
            // two detail kinds that SaveShopBalance stages.
            DataSet dataSet = accessHelper.ExecuteQueryDataSet(command);

            DataTable dataTable = dataSet.Tables[0];
            if (dataTable.Rows.Count >= 1)
            {
                shopBalance = new ShopBalance();
                shopBalance.BalanceId = dataTable.Rows[0]["balanceId"].ToString();

                // Dates follow the same rule as in GetShopBalanceList: DBNull keeps the default,
                // and unparsable text yields DateTime.MinValue.
                if (dataTable.Rows[0]["balanceDate"] != DBNull.Value)
                {
                    DateTime dt = shopBalance.BalanceDate;
                    DateTime.TryParse(dataTable.Rows[0]["BalanceDate"].ToString(), out dt);
                    shopBalance.BalanceDate = dt;
                }
                shopBalance.CustomerId = dataTable.Rows[0]["customerId"].ToString();
                shopBalance.UserId = dataTable.Rows[0]["userId"].ToString();
                shopBalance.Remark = dataTable.Rows[0]["remark"].ToString();
                shopBalance.Posted = dataTable.Rows[0]["posted"] != DBNull.Value && bool.Parse(dataTable.Rows[0]["posted"].ToString());

                if (dataTable.Rows[0]["postedDate"] != DBNull.Value)
                {
                    DateTime dt = shopBalance.PostedDate;
                    DateTime.TryParse(dataTable.Rows[0]["PostedDate"].ToString(), out dt);
                    shopBalance.PostedDate = dt;
                }
                shopBalance.PostedUser = dataTable.Rows[0]["postedUser"].ToString();
                if (dataTable.Rows[0]["inputDate"] != DBNull.Value)
                {
                    DateTime dt = shopBalance.InputDate;
                    DateTime.TryParse(dataTable.Rows[0]["InputDate"].ToString(), out dt);
                    shopBalance.InputDate = dt;
                }
                shopBalance.ManualId = dataTable.Rows[0]["manualId"].ToString();

                shopBalance.UserName = dataTable.Rows[0]["userName"].ToString();
                shopBalance.CustomerAbbrev = dataTable.Rows[0]["customerAbbrev"].ToString();
                shopBalance.PostedUserName = dataTable.Rows[0]["postedUserName"].ToString();

                // The JiZhang columns are optional. Each is read only if the result set contains
                // it, so without them the booking fields keep the values the new ShopBalance
                // starts with.
                if (dataTable.Columns.Contains("JiZhang"))
                {
                    shopBalance.JiZhang = dataTable.Rows[0]["JiZhang"] != DBNull.Value && bool.Parse(dataTable.Rows[0]["JiZhang"].ToString());
                }
                if (dataTable.Columns.Contains("JiZhangOperator"))
                {
                    // The operator is assigned only for a real value, so a DBNull does not replace
                    // it with an empty string.
                    object obj = dataTable.Rows[0]["JiZhangOperator"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        shopBalance.JiZhangOperator = obj.ToString();
                    }
                }
                if (dataTable.Columns.Contains("JiZhangDate"))
                {
                    if (dataTable.Rows[0]["JiZhangDate"] != DBNull.Value)
                    {
                        DateTime dt = shopBalance.JiZhangDate;
                        DateTime.TryParse(dataTable.Rows[0]["JiZhangDate"].ToString(), out dt);
                        shopBalance.JiZhangDate = dt;
                    }
                }
            }

            // Goods rows get the balanceId that was passed in, not a column value. Prices and
            // number are parsed from text and left unset when the column is DBNull.
            DataTable detailTable3 = dataSet.Tables[1];
            if (detailTable3.Rows.Count >= 1)
            {
                shopBalance.BillDetail3 = new BillDetail3[detailTable3.Rows.Count];
                for (int i = 0; i < detailTable3.Rows.Count; i++)
                {
                    shopBalance.BillDetail3[i] = new BillDetail3();
                    shopBalance.BillDetail3[i].BillId = balanceId;
                    shopBalance.BillDetail3[i].SizeClass = detailTable3.Rows[i]["size_class"].ToString();
                    shopBalance.BillDetail3[i].BillId = balanceId;
                    shopBalance.BillDetail3[i].DetailId = detailTable3.Rows[i]["detailId"].ToString();
                    shopBalance.BillDetail3[i].GoodsId = detailTable3.Rows[i]["goodsId"].ToString();
                    shopBalance.BillDetail3[i].GoodsName = detailTable3.Rows[i]["goodsName"].ToString();
                    if (detailTable3.Rows[i]["unitPrice"] != DBNull.Value)
                        shopBalance.BillDetail3[i].UnitPrice = decimal.Parse(detailTable3.Rows[i]["unitPrice"].ToString());
                    if (detailTable3.Rows[i]["retailPrice"] != DBNull.Value)
                        shopBalance.BillDetail3[i].RetailPrice = decimal.Parse(detailTable3.Rows[i]["retailPrice"].ToString());
                    if (detailTable3.Rows[i]["balancePrice"] != DBNull.Value)
                        shopBalance.BillDetail3[i].BalancePrice = decimal.Parse(detailTable3.Rows[i]["balancePrice"].ToString());
                    if (detailTable3.Rows[i]["number"] != DBNull.Value)
                        shopBalance.BillDetail3[i].Number = int.Parse(detailTable3.Rows[i]["number"].ToString());

                    // Pattern and Item are copied only when the column holds a value.
                    if (detailTable3.Rows[i]["Pattern"] != DBNull.Value && detailTable3.Rows[i]["Pattern"] != null)
                        shopBalance.BillDetail3[i].Pattern = detailTable3.Rows[i]["Pattern"].ToString();
                    if (detailTable3.Rows[i]["Item"] != DBNull.Value && detailTable3.Rows[i]["Item"] != null)
                        shopBalance.BillDetail3[i].Item = detailTable3.Rows[i]["Item"].ToString();
                }
            }

            DataTable detailTable = dataSet.Tables[2];
            // 现在一个商品最大 不是6 个码了
            int maxCount = new GenericBusiness().GetMaxSizeCount();
            if (detailTable.Rows.Count >= 1)
            {
                shopBalance.BillDetail2 = new BillDetail2[detailTable.Rows.Count];
                for (int i = 0; i < detailTable.Rows.Count; i++)
                {
                    shopBalance.BillDetail2[i] = new BillDetail2();
                    // autoId stays at its default when DBNull; SaveShopBalance later sends this
                    // value back as @autoId.
                    if (detailTable.Rows[i]["autoId"] != DBNull.Value)
                        shopBalance.BillDetail2[i].AutoId = int.Parse(detailTable.Rows[i]["autoId"].ToString());
                    shopBalance.BillDetail2[i].BillId = balanceId;
                    shopBalance.BillDetail2[i].DetailId = detailTable.Rows[i]["detailId"].ToString();
                    shopBalance.BillDetail2[i].GoodsId = detailTable.Rows[i]["goodsId"].ToString();
                    shopBalance.BillDetail2[i].GoodsName = detailTable.Rows[i]["goodsName"].ToString();
                    shopBalance.BillDetail2[i].ColorId = detailTable.Rows[i]["colorId"].ToString();
                    shopBalance.BillDetail2[i].ColorName = detailTable.Rows[i]["colorName"].ToString();
                    shopBalance.BillDetail2[i].GoodsLong = detailTable.Rows[i]["goodsLong"].ToString();
                    // SizeNumber is filled from columns S1 to S{maxCount}. With maxCount 3, S1, S2
                    // and S3 go to indexes 0, 1 and 2, and a DBNull column leaves 0. This is the
                    // array SaveShopBalance joins back into its comma-separated @numbers string.
                    shopBalance.BillDetail2[i].SizeNumber = new int[maxCount];
                    for (int j = 1; j <= maxCount; j++)
                    {
                        if (detailTable.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            shopBalance.BillDetail2[i].SizeNumber[j - 1] = int.Parse(detailTable.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }
            // Written only when business-method logging is on, after both detail arrays are
            // filled.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行pn_GetShopBalanceContainsDetail(balanceId:" + balanceId + ")。");
            #endregion

            return shopBalance;
        }
        /// <summary>
        /// 过账或反过账店铺初始化余额
        /// </summary>
        /// <param name="billId">流水号</param>
        /// <param name="postedUser">操作人ID</param>
        /// <param name="posted">true 过账 / false 反过账</param>
        public void PostedShopBalance(string billId, string postedUser, bool posted)
        {
            // Posting goes through PostBillBusiness.Post with this bill's table and key names, the
            // customer column, today's date without a time part, and fixed remaining arguments.
            // Unposting instead runs pn_PostedShopBalance in its own explicit transaction.
            if (posted)
            {
                string remark = "店铺损益";
                PostBillBusiness.Post(billId, "Customer_ID", "Balance", "BalanceGoods", "BalanceDetail", "BalanceID", "BalanceGoodsID", postedUser, System.DateTime.Today,
                    -1, 2, true, true, "智能分公司", remark);
            }
            else
            {
                #region 数据库操作
                DataAccess accessHelper = new DataAccess();
                //手工连接，将整个过账操作放到同一事务操作中，这样容易回滚
                bool first = false;
                IDbTransaction myTransaction = null;
                try
                {
                    accessHelper.ManualConnection = true;
                    accessHelper.Connection = accessHelper.NewConnection();
                    accessHelper.Connection.Open();
                    myTransaction = accessHelper.Connection.BeginTransaction();
                    first = true;

                    IDataParameter[] cashBalanceParams = new IDataParameter[3];
                    cashBalanceParams[0] = accessHelper.AddParameter("@billId", DataAccess.DataType.StringType);
                    cashBalanceParams[0].Value = billId;
                    cashBalanceParams[1] = accessHelper.AddParameter("@postedUser", DataAccess.DataType.StringType);
                    cashBalanceParams[1].Value = postedUser;
                    cashBalanceParams[2] = accessHelper.AddParameter("@posted", DataAccess.DataType.IntegerType);
                    // This branch runs only when posted is false, so the value sent is always -1.
                    cashBalanceParams[2].Value = posted ? 1 : -1;

                    DataAccess.CommandStruct command = new DataAccess.CommandStruct();
                    command.CommandText = "pn_PostedShopBalance";
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters = cashBalanceParams;
                    // The command is created on the open connection and bound to myTransaction, so
                    // Commit or Rollback decides whether the unpost takes effect.
                    accessHelper.NewCommand(command, accessHelper.Connection, myTransaction).ExecuteNonQuery();

                    myTransaction.Commit();
                }
                catch (Exception exc)
                {
                    if (first)
                        myTransaction.Rollback();
                    throw exc;
                }
                finally
                {
                    // Closes the connection and clears ManualConnection whether the commit
                    // succeeded or the exception was rethrown.
                    accessHelper.Close();
                    accessHelper.ManualConnection = false;
                }
                #endregion
            }
        }



        /// <summary>
        /// 将店铺初始化余额读出来分解成横码形式来显示。
        /// </summary>
        /// <param name="billId">要读取的店铺初始化余额的流水号</param>
        /// <param name="orderType">查询数据的时候，订货类型
        /// 取值参照SizeOrder结构，0，返单，1秋冬订货，2春夏订货</param>
        /// <returns>一个Datasets对象，五张数据表，第一张Bill，保存基本信息
        /// 一张GoodsBill，保存商品基本信息
        /// 一张DetailBill，保存订货信息，
        /// 一张SizeClass保存尺码段的定义
        /// 最后一张Goods保存商品基本信息</returns>
        public DataSet GetShopBalanceForSizeHorizontal(string billId, OrderType orderType)
        {
            DataAccess accessHelper = new DataAccess();
            IDataParameter[] getBillParams = new IDataParameter[2];
            getBillParams[0] = accessHelper.AddParameter("@billId", DataAccess.DataType.StringType);
            getBillParams[0].Value = billId;
            getBillParams[1] = accessHelper.AddParameter("@orderType", DataAccess.DataType.StringType);
            // OrderType.NONE is sent as DBNull. Any other value is sent as its enum name text, not
            // its numeric value.
            if (orderType != OrderType.NONE)
                getBillParams[1].Value = orderType.ToString();
            else
                getBillParams[1].Value = DBNull.Value;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetShopBalanceForSizeHorizontal";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = getBillParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程" + command.CommandText + "(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");
            // Table names are assigned by index below, so the procedure must return at least five
            // result sets in this order, or the indexing throws.
            DataSet billDataSet = accessHelper.ExecuteQueryDataSet(command);

            billDataSet.Tables[0].TableName = "ShopBalance";
            billDataSet.Tables[1].TableName = "ShopBalanceGoods";
            billDataSet.Tables[2].TableName = "ShopBalanceDetail";
            billDataSet.Tables[3].TableName = "SizeClass";
            billDataSet.Tables[4].TableName = "Goods";

            // Each Relations.Add with these arguments also adds a unique constraint on the parent
            // column and a foreign key constraint on the child column. Duplicate parent keys, or
            // child rows whose key has no parent, therefore make Add throw.
            billDataSet.Relations.Add("ShopBalance_ShopBalanceDetail", billDataSet.Tables["ShopBalance"].Columns["BalanceId"], billDataSet.Tables["ShopBalanceDetail"].Columns["BalanceId"]);
            billDataSet.Relations.Add("ShopBalance_ShopBalanceGoods", billDataSet.Tables["ShopBalance"].Columns["BalanceId"], billDataSet.Tables["ShopBalanceGoods"].Columns["BalanceId"]);
            billDataSet.Relations.Add("ShopBalanceGoods_ShopBalanceDetail", billDataSet.Tables["ShopBalanceGoods"].Columns["BalanceGoodsId"], billDataSet.Tables["ShopBalanceDetail"].Columns["BalanceGoodsId"]);
            // Goods is the parent of both bill goods rows and detail rows by Goods_No, so each
            // Goods_No may appear only once in the Goods table.
            billDataSet.Relations.Add("Goods_ShopBalanceGoods", billDataSet.Tables["Goods"].Columns["Goods_No"], billDataSet.Tables["ShopBalanceGoods"].Columns["Goods_No"]);
            billDataSet.Relations.Add("Goods_ShopBalanceDetail", billDataSet.Tables["Goods"].Columns["Goods_No"], billDataSet.Tables["ShopBalanceDetail"].Columns["Goods_No"]);

            // SizeClass is the parent of Goods and of both bill tables by size class, so
            // GetParentRow on any of those rows reaches its size class definition.
            billDataSet.Relations.Add("SizeClass_Goods", billDataSet.Tables["SizeClass"].Columns["SizeClass"], billDataSet.Tables["Goods"].Columns["size_class"]);
            billDataSet.Relations.Add("SizeClass_ShopBalanceGoods", billDataSet.Tables["SizeClass"].Columns["SizeClass"], billDataSet.Tables["ShopBalanceGoods"].Columns["size_class"]);
            billDataSet.Relations.Add("SizeClass_ShopBalanceDetail", billDataSet.Tables["SizeClass"].Columns["SizeClass"], billDataSet.Tables["ShopBalanceDetail"].Columns["size_class"]);

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetShopBalanceForSizeHorizontal(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");

            return billDataSet;
        }

        /// <summary>
        /// 店铺余额 记账 反记账 
        /// </summary>
        /// <param name="billId">流水号</param>
        /// <param name="jzUser">操作人</param>
        /// <param name="jz">true jz=1 / false jz=-1</param>
        public void JiZhangShopBalance(string billId, string jzUser, bool jz)
        {
            // Makes a single pn_JiZhangShopBalance call, without a manual connection or an
            // explicit transaction. jz maps to 1 for booking and -1 for reversing.
            DataAccess accessHelper = new DataAccess();
            IDataParameter[] cashBalanceParams = new IDataParameter[3];
            cashBalanceParams[0] = accessHelper.AddParameter("@billId", DataAccess.DataType.StringType);
            cashBalanceParams[0].Value = billId;
            cashBalanceParams[1] = accessHelper.AddParameter("@JiZhangUser", DataAccess.DataType.StringType);
            cashBalanceParams[1].Value = jzUser;
            cashBalanceParams[2] = accessHelper.AddParameter("@JiZhang", DataAccess.DataType.IntegerType);
            cashBalanceParams[2].Value = jz ? 1 : -1;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_JiZhangShopBalance";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = cashBalanceParams;
            accessHelper.ExecuteNonQuery(command);
        }
    }
}
