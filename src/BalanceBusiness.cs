/*
 * Saves, searches, loads, posts and reports balance bills through stored procedures, with each
 * method building its own DataAccess and parameter arrays. Saving stages the bill in three SQL
 * Server global temporary tables: commands that create and fill them are queued in order, and a
 * final pn_SaveBalance call reads them. The queue is handed to ExecuteTran as a single list.
 * Searching turns a BalanceFilter into a string of " AND ..." SQL clauses that pn_GetBalanceList
 * appends to its own query. Loading maps a three-table result into a Balance with goods and size
 * detail arrays. The two report methods name the five result tables and link them with
 * DataRelations.
 */
using System;
using System.Collections.Generic;
using LorsaTix;
using System.Data;
using LorsaTix.Filter;
using Dorvitec.DB;
using System.Collections;
using LorsaTix.Base;
using Dorvitec.Io;

namespace LorsaTix
{
    /// <summary>
    /// The class holds no fields, so instances keep no state between calls and every database call
    /// starts from a new DataAccess.
    /// </summary>
    public class BalanceBusiness
    {
        public string SaveBalance(Balance balance)
        {
            int billState = 0;
            switch (balance.ObjectState)
            {
                case ObjectState.Modified:
                    billState = 2;
                    break;
                case ObjectState.Added:
                    billState = 1;
                    break;
                case ObjectState.Deleted:
                    billState = 3;
                    break;
                case ObjectState.Unchanged:
                // Unchanged and any other state fall through to here and return the current ID at
                // once, so no temporary tables are created and nothing is sent to the database.
                default:
                    return balance.BalanceID;
            }
            // cmdS is run in list order. The three create commands must come first, then the
            // header and detail inserts that fill those tables, and pn_SaveBalance last, because
            // it reads all three tables by name.
            DataAccess dataAccess = new DataAccess();
            ArrayList cmdS = new ArrayList();
            //损益单货品明细临时表名
            string tmpGoodsTableName = "##" + Guid.NewGuid().ToString().Replace("-", "");
            //损益单尺码明细临时表名
            string tmpSizeDetailTableName = "##" + Guid.NewGuid().ToString().Replace("-", "");
            //损益单主表临时表名
            string tmpBalanceTableName = "##" + Guid.NewGuid().ToString().Replace("-", "");

            //创建货品明细临时表
            IDataParameter[] para1 = new IDataParameter[1];
            // The three names above start with "##", which in SQL Server marks a global temporary
            // table visible to other sessions. A fresh GUID with its dashes removed (32 hex
            // digits) gives every call, and every table within a call, its own name, so concurrent
            // saves write to separate tables.
            para1[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.varchar_type);
            para1[0].Value = tmpGoodsTableName;
            DataAccess.CommandStruct newTableCmd1 = new DataAccess.CommandStruct();
            // The goods and size detail tables are created by different procedures but both take
            // the name as @tmpTable, while the header procedures take it as @tmpGeneric. Each
            // parameter name has to match the one its procedure declares.
            newTableCmd1.CommandText = "pn_CreateDetailTable2";
            newTableCmd1.Parameters = para1;
            newTableCmd1.CommandType = CommandType.StoredProcedure;
            cmdS.Add(newTableCmd1);

            //创建尺码明细临时表
            IDataParameter[] para2 = new IDataParameter[1];
            para2[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.varchar_type);
            para2[0].Value = tmpSizeDetailTableName;
            DataAccess.CommandStruct newTableCmd2 = new DataAccess.CommandStruct();
            newTableCmd2.CommandText = "pn_CreateDetailTable3";
            newTableCmd2.Parameters = para2;
            newTableCmd2.CommandType = CommandType.StoredProcedure;
            cmdS.Add(newTableCmd2);

            //创建主表临时表
            IDataParameter[] para3 = new IDataParameter[1];
            para3[0] = dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.varchar_type);
            para3[0].Value = tmpBalanceTableName;
            DataAccess.CommandStruct newTableCmd3 = new DataAccess.CommandStruct();
            newTableCmd3.CommandText = "pn_CreateBalanceTable";
            newTableCmd3.Parameters = para3;
            newTableCmd3.CommandType = CommandType.StoredProcedure;
            cmdS.Add(newTableCmd3);

            //填充主表临时表
            IDataParameter[] paras4 = new IDataParameter[11];
            // One header row goes into the header temp table. billState goes with it, so the
            // insert procedure receives the same action code that pn_SaveBalance later gets.
            paras4[0] = dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.varchar_type);
            paras4[0].Value = tmpBalanceTableName;
            paras4[1] = dataAccess.AddParameter("@billState", DataAccess.DataType.int_type);
            paras4[1].Value = billState;
            paras4[2] = dataAccess.AddParameter("@type", DataAccess.DataType.int_type);
            paras4[2].Value = balance.Type;
            paras4[3] = dataAccess.AddParameter("@balanceId", DataAccess.DataType.varchar_type);
            paras4[3].Value = balance.BalanceID;
            paras4[4] = dataAccess.AddParameter("@Manual_ID", DataAccess.DataType.varchar_type);
            paras4[4].Value = balance.Manual_ID;
            paras4[5] = dataAccess.AddParameter("@Customer_Id", DataAccess.DataType.varchar_type);
            paras4[5].Value = balance.Customer_Id;
            paras4[6] = dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.varchar_type);
            paras4[6].Value = balance.Warehouse_No;
            paras4[7] = dataAccess.AddParameter("@Balance_Date", DataAccess.DataType.datetime_type);
            // Balance_Date is only assigned when it is later than DateTime.MinValue, the value of
            // an unset DateTime. Otherwise the parameter keeps whatever value AddParameter gave
            // it.
            if (balance.Balance_Date > DateTime.MinValue)
                paras4[7].Value = balance.Balance_Date;
            paras4[8] = dataAccess.AddParameter("@remark", DataAccess.DataType.varchar_type);
            paras4[8].Value = balance.Remark;
            paras4[9] = dataAccess.AddParameter("@operator", DataAccess.DataType.varchar_type);
            paras4[9].Value = balance.Operator;
            paras4[10] = dataAccess.AddParameter("@Input_Date", DataAccess.DataType.datetime_type);
            // Input_Date follows the same rule as Balance_Date: a MinValue date is not copied into
            // the parameter.
            if (balance.Input_Date > DateTime.MinValue)
                paras4[10].Value = balance.Input_Date;
            DataAccess.CommandStruct cmd4 = new DataAccess.CommandStruct();
            cmd4.CommandText = "pn_InsertBalanceTable";
            cmd4.Parameters = paras4;
            cmd4.CommandType = CommandType.StoredProcedure;
            cmdS.Add(cmd4);

            //更新数量明细临时表
            if (billState != 3)
            {
                // Goods detail rows are queued only when the bill is not being deleted. For a
                // delete, the goods temp table is still created but stays empty. Null entries in
                // the array are skipped.
                foreach (BillDetail3 child in balance.BillDetail3)
                {
                    if (child == null)
                        continue;
                    IDataParameter[] param5 = new IDataParameter[11];
                    //货品明细临时表名
                    param5[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.varchar_type);
                    param5[0].Value = tmpGoodsTableName;
                    param5[1] = dataAccess.AddParameter("@saveState", DataAccess.DataType.int_type);
                    // Each row gets its own action code using the same 1/2/3 scheme as the header.
                    // In C#, the continue inside this switch continues the foreach, so rows in
                    // Unchanged (or any other) state are not queued and never reach the temp
                    // table.
                    switch (child.ObjectState)
                    {
                        case ObjectState.Added:
                            param5[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            param5[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            param5[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            param5[1].Value = 0;
                            continue;
                    }
                    param5[2] = dataAccess.AddParameter("@autoId", DataAccess.DataType.int_type);
                    param5[2].Value = child.AutoId;
                    // The parent ID comes from the header's BalanceID as it stands before saving.
                    // The header row carries that same value as @balanceId.
                    param5[3] = dataAccess.AddParameter("@billId", DataAccess.DataType.varchar_type);
                    param5[3].Value = balance.BalanceID;
                    param5[4] = dataAccess.AddParameter("@detailId", DataAccess.DataType.varchar_type);
                    param5[4].Value = child.DetailId;
                    param5[5] = dataAccess.AddParameter("@goodsId", DataAccess.DataType.varchar_type);
                    param5[5].Value = child.GoodsId;
                    // The row's Number property is sent as @quantity, and its prices and discount
                    // go as money-typed parameters.
                    param5[6] = dataAccess.AddParameter("@quantity", DataAccess.DataType.int_type);
                    param5[6].Value = child.Number;
                    param5[7] = dataAccess.AddParameter("@retailPrice", DataAccess.DataType.money_type);
                    param5[7].Value = child.RetailPrice;
                    param5[8] = dataAccess.AddParameter("@balancePrice", DataAccess.DataType.money_type);
                    param5[8].Value = child.BalancePrice;
                    param5[9] = dataAccess.AddParameter("@factPrice", DataAccess.DataType.money_type);
                    param5[9].Value = child.FactPrice;
                    param5[10] = dataAccess.AddParameter("@discount", DataAccess.DataType.money_type);
                    param5[10].Value = child.Discount;

                    DataAccess.CommandStruct cmd5 = new DataAccess.CommandStruct();
                    cmd5.CommandText = "pn_GenericInsertGoodsTable";
                    cmd5.CommandType = CommandType.StoredProcedure;
                    cmd5.Parameters = param5;
                    cmdS.Add(cmd5);
                }
            }


            //更新表格明细临时表
            if (billState != 3)
            {
                // Size detail rows follow the same rules as the goods rows: they are skipped when
                // the bill is being deleted, null entries are ignored, and unchanged rows are
                // dropped by the continue inside the switch.
                foreach (BillDetail2 child in balance.BillDetail2)
                {
                    if (child == null)
                        continue;
                    IDataParameter[] param6 = new IDataParameter[7];
                    //尺码明细临时表名
                    param6[0] = dataAccess.AddParameter("@tmpTable", DataAccess.DataType.varchar_type);
                    param6[0].Value = tmpSizeDetailTableName;
                    param6[1] = dataAccess.AddParameter("@saveState", DataAccess.DataType.int_type);
                    switch (child.ObjectState)
                    {
                        case ObjectState.Added:
                            param6[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            param6[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            param6[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            param6[1].Value = 0;
                            continue;
                    }
                    param6[2] = dataAccess.AddParameter("@autoId", DataAccess.DataType.int_type);
                    param6[2].Value = child.AutoId;
                    param6[3] = dataAccess.AddParameter("@detailId", DataAccess.DataType.varchar_type);
                    param6[3].Value = child.DetailId;
                    param6[4] = dataAccess.AddParameter("@colorId", DataAccess.DataType.varchar_type);
                    param6[4].Value = child.ColorId;
                    param6[5] = dataAccess.AddParameter("@goodsLong", DataAccess.DataType.varchar_type);
                    param6[5].Value = child.GoodsLong;
                    string strTemp = "";
                    // Joins the per-size quantities into one comma-separated string for @numbers.
                    // For example, {2,0,5} first builds ",2,0,5", and the leading comma is then
                    // cut to give "2,0,5". An empty array leaves "" and skips the Substring.
                    for (int i = 0; i < child.SizeNumber.Length; i++)
                    {
                        strTemp += "," + child.SizeNumber[i].ToString();
                    }
                    if (!strTemp.Equals(""))
                        strTemp = strTemp.Substring(1);
                    param6[6] = dataAccess.AddParameter("@numbers", DataAccess.DataType.varchar_type);
                    param6[6].Value = strTemp;

                    DataAccess.CommandStruct cmd6 = new DataAccess.CommandStruct();
                    cmd6.CommandText = "pn_GenericInsertDetailTable";
                    cmd6.CommandType = CommandType.StoredProcedure;
                    cmd6.Parameters = param6;
                    cmdS.Add(cmd6);
                }
            }

            //保存损益单
            IDataParameter maxBillId;
            // The final call gets the action code, the bill type and all three temp table names,
            // so the procedure reads the staged rows rather than receiving them directly.
            IDataParameter[] paras7 = new IDataParameter[6];
            paras7[0] = dataAccess.AddParameter("@billState", DataAccess.DataType.int_type);
            paras7[0].Value = billState;
            paras7[1] = dataAccess.AddParameter("@type", DataAccess.DataType.int_type);
            paras7[1].Value = balance.Type;
            paras7[2] = dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.varchar_type);
            paras7[2].Value = tmpBalanceTableName;
            paras7[3] = dataAccess.AddParameter("@tmpTable2", DataAccess.DataType.varchar_type);
            paras7[3].Value = tmpGoodsTableName;
            paras7[4] = dataAccess.AddParameter("@tmpTable3", DataAccess.DataType.varchar_type);
            paras7[4].Value = tmpSizeDetailTableName;
            // @maxBillId is a 20-character output parameter. The reference is kept in maxBillId so
            // its value can be read after ExecuteTran has run the list.
            paras7[5] = dataAccess.AddParameter("@maxBillId", DataAccess.DataType.varchar_type, 20);
            paras7[5].Direction = ParameterDirection.Output;
            maxBillId = paras7[5];
            DataAccess.CommandStruct cmd7 = new DataAccess.CommandStruct();
            cmd7.CommandText = "pn_SaveBalance";
            cmd7.Parameters = paras7;
            cmd7.CommandType = CommandType.StoredProcedure;
            cmdS.Add(cmd7);

            // Joins the queued procedure names into one log line. cmdS always holds at least the
            // three create commands, the header insert and pn_SaveBalance, so the string is never
            // empty when its leading comma is cut.
            if (GlobalResource.IoLogDB)
            {
                string cmdName = "";
                foreach (DataAccess.CommandStruct cmd in cmdS)
                    cmdName += "," + cmd.CommandText;
                cmdName = cmdName.Substring(1);
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程" + cmdName + "。");
            }

            // All queued commands go to ExecuteTran as one list. Output parameter values are only
            // available after this call returns.
            dataAccess.ExecuteTran(cmdS);
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行SaveBalance(balance:object)。");
            // A delete returns the caller's ID without reading the output parameter.
            if (billState == 3)
                return balance.BalanceID;
            return maxBillId.Value.ToString();
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal built by string
        /// concatenation. For example, a'b becomes a''b. A null input gives null back. It does not
        /// touch % or _, so those still act as LIKE wildcards in the clauses below.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the extra WHERE text for pn_GetBalanceList. Every clause starts with " AND ", and
        /// the result is "" when no filter value is set. The aliases a, wt, ct, r, pr and b must
        /// exist in that procedure's query. For example, Type 1 with BalanceID "B1" and no user
        /// gives " AND a.type=1 AND a.BalanceId like '%B1%'".
        /// </summary>
        private string ParseFilter(BalanceFilter filter)
        {
            string like = " like '%";
            string like1 = "%'";
            string eq = "=";
            string gt = ">";
            string lt = "<";
            string fh = "'";
            string strFilter = "";
            string _right_Cust = "RightCust";
            string _right_ware = "RightWare";
            // With IsEditRight set, the permission subqueries read the edit-right tables instead
            // of the view-right tables. This flag is also passed to the agent lookups further
            // down.
            if (filter.IsEditRight)
            {
                _right_Cust = "RightCustEdit";
                _right_ware = "RightWareEdit";
            }

            // Type 0 or below adds no type clause. With a user number, Type 1 keeps rows whose
            // warehouse appears in the user's rights table, and Type 2 does the same for
            // customers. Either check also passes when the user has a row holding the fixed
            // literal in the query, which the second EXISTS treats as covering every warehouse or
            // customer. Other types get only the type equality.
            if (filter.Type >= 1)
            {
                strFilter += " AND a.type=" + filter.Type;
                if (!string.IsNullOrEmpty(filter.UserNo))
                {
                    if (filter.Type == 1)
                        strFilter += " AND (EXISTS (SELECT * FROM " + _right_ware + " WHERE Warehouse_No=a.Warehouse_No AND UserNo='" +
                            Escape(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + _right_ware + " WHERE Warehouse_No='全部' AND UserNo='" +
                            Escape(filter.UserNo) + "'))";
                    else if (filter.Type == 2)
                        strFilter += " AND (EXISTS (SELECT * FROM " + _right_Cust + " WHERE Customer_id=a.Customer_id AND UserNo='" +
                            Escape(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + _right_Cust + " WHERE Customer_id='全部' AND UserNo='" +
                            Escape(filter.UserNo) + "'))";
                }
            }
            // Each text filter is skipped when it is null or empty. Otherwise it matches by
            // containment: LIKE '%value%', with quotes escaped.
            if (filter.BalanceID != null)
            {
                if (!filter.BalanceID.Equals(""))
                    strFilter += " AND a.BalanceId" + like + Escape(filter.BalanceID) + like1;
            }
            if (filter.Warehouse_No != null)
            {
                if (!filter.Warehouse_No.Equals(""))
                    strFilter += " AND a.Warehouse_No" + like + Escape(filter.Warehouse_No) + like1;
            }
            if (filter.Customer_Id != null)
            {
                if (!filter.Customer_Id.Equals(""))
                    strFilter += " AND a.Customer_Id" + like + Escape(filter.Customer_Id) + like1;
            }
            if (filter.Warehouse_Na != null)
            {
                if (!filter.Warehouse_Na.Equals(""))
                    strFilter += " AND wt.Warehouse_Na" + like + Escape(filter.Warehouse_Na) + like1;
            }
            if (filter.Abbrev != null)
            {
                if (!filter.Abbrev.Equals(""))
                    strFilter += " AND ct.Abbrev" + like + Escape(filter.Abbrev) + like1;
            }
            // Date bounds are inclusive, and only the date part is written as 'yyyy-MM-dd', so any
            // time of day in the filter is dropped. A MinValue bound adds no clause.
            if (filter.BeginDate > DateTime.MinValue)
                strFilter += " AND Balance_Date" + gt + eq + fh + filter.BeginDate.ToString("yyyy-MM-dd") + fh;
            if (filter.EndDate > DateTime.MinValue)
                strFilter += " AND Balance_Date" + lt + eq + fh + filter.EndDate.ToString("yyyy-MM-dd") + fh;
            if (filter.Operator != null)
            {
                if (!filter.Operator.Equals(""))
                    strFilter += " AND a.Operator" + like + Escape(filter.Operator) + like1;
            }
            if (filter.UserName != null)
            {
                if (!filter.UserName.Equals(""))
                    strFilter += " AND r.UserName" + like + Escape(filter.UserName) + like1;
            }
            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    strFilter += " AND a.Remark" + like + Escape(filter.Remark) + like1;
            }
            // Posted adds posted=1 and Unposted adds posted<>1. Any other PostState value adds
            // nothing.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    strFilter += " AND a.posted=1";
                    break;
                case PostState.Unposted:
                    strFilter += " AND a.posted<>1";
                    break;
            }
            if (filter.BeginPostedDate > DateTime.MinValue)
                strFilter += " AND a.postedDate" + gt + eq + fh + filter.BeginPostedDate.ToString("yyyy-MM-dd") + fh;
            if (filter.EndPostedDate > DateTime.MinValue)
                strFilter += " AND a.postedDate" + lt + eq + fh + filter.EndPostedDate.ToString("yyyy-MM-dd") + fh;
            if (filter.BeginInputDate > DateTime.MinValue)
                strFilter += " AND a.input_Date" + gt + eq + fh + filter.BeginInputDate.ToString("yyyy-MM-dd") + fh;
            if (filter.EndInputDate > DateTime.MinValue)
                strFilter += " AND a.input_Date" + lt + eq + fh + filter.EndInputDate.ToString("yyyy-MM-dd") + fh;
            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals(""))
                    strFilter += " AND pr.UserName" + like + Escape(filter.PostedUserName) + like1;
            }
            if (filter.Manual_ID != null)
            {
                if (!filter.Manual_ID.Equals(""))
                    strFilter += " AND a.Manual_ID" + like + Escape(filter.Manual_ID) + like1;
            }
            // The goods number filter goes through the b alias, so it depends on pn_GetBalanceList
            // exposing goods rows under that name.
            if (!string.IsNullOrEmpty(filter.GoodsNo))
            {
                strFilter += " AND b.Goods_No" + like + Escape(filter.GoodsNo) + like1;
            }

            // For agent users, the allowed warehouses or customers are looked up first and written
            // into the SQL as a fixed IN list. The lookups receive a DataSet holding one ID/Data
            // table of key-value rows: the user number, an agent flag of "1" and the edit-right
            // flag as "1" or "0". Types other than 1 and 2 get no extra restriction here.
            if (filter.IsAgent)
            {
                DataSet agentDs = new DataSet();
                DataTable udt = new DataTable();
                udt.Columns.Add("ID", typeof(string));
                udt.Columns.Add("Data", typeof(string));
                udt.Rows.Add(new object[] { "__UserNo", filter.UserNo });
                udt.Rows.Add(new object[] { "IsAgent", "1" });
                udt.Rows.Add(new object[] { "IsEditRight", filter.IsEditRight ? "1" : "0" });
                agentDs.Tables.Add(udt);
                if (filter.Type == 1)
                {
                    DataTable wt_table = Torvoza.Fgs.DAL.Warehouse.Find(agentDs).Tables[0];
                    string wh_No_str = "";
                    foreach (DataRow row in wt_table.Rows)
                    {
                        // Each returned warehouse number is quoted and escaped. For example, rows
                        // W01 and W02 give ",'W01','W02'", and removing the first character leaves
                        // 'W01','W02'.
                        wh_No_str += ",'" + Escape(row["Warehouse_No"].ToString()) + "'";
                    }
                    if (wh_No_str.Length > 0)
                    {
                        wh_No_str = wh_No_str.Remove(0, 1);
                        strFilter += " AND a.Warehouse_No IN (" + wh_No_str + ")";
                    }
                    else
                    {
                        // With no allowed warehouses, "1 = 2" is added so the search returns no
                        // rows, which also avoids writing an empty IN ().
                        strFilter += " AND 1 = 2";
                    }

                }
                else if (filter.Type == 2)
                {
                    // The customer branch mirrors the warehouse branch. It reads Customer_ID from
                    // the customer lookup and falls back to "1 = 2" when the lookup returns no
                    // rows.
                    DataTable ct_table = CustomerBusiness.Find(agentDs).Tables[0];
                    string cus_ID_Str = "";
                    foreach (DataRow row in ct_table.Rows)
                    {
                        cus_ID_Str += ",'" + Escape(row["Customer_ID"].ToString()) + "'";
                    }
                    if (cus_ID_Str.Length > 0)
                    {
                        cus_ID_Str = cus_ID_Str.Remove(0, 1);
                        strFilter += " AND a.Customer_Id IN (" + cus_ID_Str + ")";
                    }
                    else
                    {
                        strFilter += " AND 1 = 2";
                    }
                }
            }

            return strFilter;
        }

        /// <summary>
        /// Returns an empty array, not null, when no rows match. Otherwise it returns one Balance
        /// per row in the order the procedure returns them. Only header fields are filled; detail
        /// arrays are left as the new Balance sets them.
        /// </summary>
        public Balance[] GetBalanceList(BalanceFilter filter)
        {
            Balance[] balances = new Balance[0];
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] param = new IDataParameter[1];
            param[0] = dataAccess.AddParameter("@filter", DataAccess.DataType.varchar_type);
            param[0].Value = ParseFilter(filter);
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetBalanceList";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = param;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetBalanceList(BalanceFilter:" + filter.ToString() + ")。");
            DataTable table = dataAccess.ExecuteQueryDataTable(cmd);
            if (table.Rows.Count >= 1)
            {
                balances = new Balance[table.Rows.Count];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    balances[i] = new Balance();
                    balances[i].BalanceID = table.Rows[i]["BalanceId"].ToString();
                    if (table.Rows[i]["Balance_Date"] != DBNull.Value)
                        balances[i].Balance_Date = DateTime.Parse(table.Rows[i]["Balance_Date"].ToString());
                    balances[i].Customer_Id = table.Rows[i]["Customer_Id"].ToString();
                    balances[i].Warehouse_No = table.Rows[i]["Warehouse_No"].ToString();
                    balances[i].Abbrev = table.Rows[i]["Abbrev"].ToString();
                    balances[i].Warehouse_Na = table.Rows[i]["Warehouse_Na"].ToString();
                    balances[i].Operator = table.Rows[i]["Operator"].ToString();
                    balances[i].UserName = table.Rows[i]["UserName"].ToString();
                    balances[i].PostedUserName = table.Rows[i]["PostedUserName"].ToString();
                    balances[i].Remark = table.Rows[i]["remark"].ToString();
                    // A DBNull posted flag reads as false. Otherwise the value's text is parsed
                    // with bool.Parse, which accepts "True" or "False".
                    balances[i].Posted = table.Rows[i]["posted"] != DBNull.Value && bool.Parse(table.Rows[i]["posted"].ToString());
                    if (table.Rows[i]["postedDate"] != DBNull.Value)
                        balances[i].PostedDate = DateTime.Parse(table.Rows[i]["postedDate"].ToString());
                    balances[i].PostUser = table.Rows[i]["PostUser"].ToString();
                    if (table.Rows[i]["Input_Date"] != DBNull.Value)
                        balances[i].Input_Date = DateTime.Parse(table.Rows[i]["Input_Date"].ToString());
                    balances[i].Manual_ID = table.Rows[i]["Manual_ID"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetBalanceList(filter:" + filter + ")。");
            return balances;
        }

        /// <summary>
        /// Expects three result tables in a fixed order: header, goods detail and size detail.
        /// Returns null when the header table has no rows, and the detail tables are not read in
        /// that case.
        /// </summary>
        public Balance GetBalanceContainsDetail(string balanceId)
        {
            Balance balance = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] para = new IDataParameter[1];
            para[0] = dataAccess.AddParameter("@BalanceId", DataAccess.DataType.varchar_type);
            para[0].Value = balanceId;
            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetBalanceContainsDetail";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = para;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetBalanceContainsDetail(@balanceId:" + balanceId + ")。");
            DataSet dataSet = dataAccess.ExecuteQueryDataSet(cmd);

            DataTable table = dataSet.Tables[0];
            if (table.Rows.Count >= 1)
            {
                balance = new Balance();
                balance.BalanceID = table.Rows[0]["BalanceId"].ToString();
                if (table.Rows[0]["Balance_Date"] != DBNull.Value)
                    balance.Balance_Date = DateTime.Parse(table.Rows[0]["Balance_Date"].ToString());
                balance.Customer_Id = table.Rows[0]["Customer_Id"].ToString();
                balance.Warehouse_No = table.Rows[0]["Warehouse_No"].ToString();
                balance.Abbrev = table.Rows[0]["Abbrev"].ToString();
                balance.Warehouse_Na = table.Rows[0]["Warehouse_Na"].ToString();
                balance.Operator = table.Rows[0]["Operator"].ToString();
                balance.UserName = table.Rows[0]["UserName"].ToString();
                balance.PostedUserName = table.Rows[0]["PostedUserName"].ToString();
                balance.Remark = table.Rows[0]["remark"].ToString();
                balance.Posted = table.Rows[0]["posted"] != DBNull.Value && bool.Parse(table.Rows[0]["posted"].ToString());
                if (table.Rows[0]["postedDate"] != DBNull.Value)
                    balance.PostedDate = DateTime.Parse(table.Rows[0]["postedDate"].ToString());
                balance.PostUser = table.Rows[0]["PostUser"].ToString();
                if (table.Rows[0]["Input_Date"] != DBNull.Value)
                    balance.Input_Date = DateTime.Parse(table.Rows[0]["Input_Date"].ToString());
                balance.Manual_ID = table.Rows[0]["Manual_ID"].ToString();
            }
            else
                return balance;
            // The goods array is only replaced when the second table has rows. Each row is linked
            // to the requested ID, and any DBNull price or number is left at its default.
            DataTable table1 = dataSet.Tables[1];
            if (table1.Rows.Count >= 1)
            {
                balance.BillDetail3 = new Base.BillDetail3[table1.Rows.Count];
                for (int i = 0; i < table1.Rows.Count; i++)
                {
                    balance.BillDetail3[i] = new BillDetail3();
                    balance.BillDetail3[i].BillId = balanceId;
                    balance.BillDetail3[i].SizeClass = table1.Rows[i]["size_class"].ToString();
                    balance.BillDetail3[i].BillId = balanceId;
                    balance.BillDetail3[i].DetailId = table1.Rows[i]["detailId"].ToString();
                    balance.BillDetail3[i].GoodsId = table1.Rows[i]["goodsId"].ToString();
                    balance.BillDetail3[i].GoodsName = table1.Rows[i]["goodsName"].ToString();
                    if (table1.Rows[i]["unitPrice"] != DBNull.Value)
                        balance.BillDetail3[i].UnitPrice = decimal.Parse(table1.Rows[i]["unitPrice"].ToString());
                    if (table1.Rows[i]["retailPrice"] != DBNull.Value)
                        balance.BillDetail3[i].RetailPrice = decimal.Parse(table1.Rows[i]["retailPrice"].ToString());
                    if (table1.Rows[i]["balancePrice"] != DBNull.Value)
                        balance.BillDetail3[i].BalancePrice = decimal.Parse(table1.Rows[i]["balancePrice"].ToString());
                    if (table1.Rows[i]["number"] != DBNull.Value)
                        balance.BillDetail3[i].Number = int.Parse(table1.Rows[i]["number"].ToString());
                }
            }

            DataTable table2 = dataSet.Tables[2];
            // The width of every SizeNumber array comes from GetMaxSizeCount, which is called even
            // when no size rows come back. Columns S1 to S{height} are read into indexes 0 to
            // height-1. For example, with height 3, S1, S2 and S3 fill indexes 0, 1 and 2, and a
            // DBNull cell stays 0.
            int height = new GenericBusiness().GetMaxSizeCount();
            if (table2.Rows.Count >= 1)
            {
                balance.BillDetail2 = new BillDetail2[table2.Rows.Count];
                for (int i = 0; i < table2.Rows.Count; i++)
                {
                    balance.BillDetail2[i] = new BillDetail2();
                    if (table2.Rows[i]["autoId"] != DBNull.Value)
                        balance.BillDetail2[i].AutoId = int.Parse(table2.Rows[i]["autoId"].ToString());
                    balance.BillDetail2[i].BillId = balanceId;
                    balance.BillDetail2[i].DetailId = table2.Rows[i]["detailId"].ToString();
                    balance.BillDetail2[i].GoodsId = table2.Rows[i]["goodsId"].ToString();
                    balance.BillDetail2[i].GoodsName = table2.Rows[i]["goodsName"].ToString();
                    balance.BillDetail2[i].ColorId = table2.Rows[i]["colorId"].ToString();
                    balance.BillDetail2[i].ColorName = table2.Rows[i]["colorName"].ToString();
                    balance.BillDetail2[i].GoodsLong = table2.Rows[i]["goodsLong"].ToString();
                    // Every size row gets an array of the same length, whatever sizes its goods
                    // actually use. This matches the fixed-width comma list that SaveBalance sends
                    // back as @numbers.
                    balance.BillDetail2[i].SizeNumber = new int[height];
                    for (int j = 1; j <= height; j++)
                    {
                        if (table2.Rows[i]["S" + j.ToString()] != DBNull.Value)
                            balance.BillDetail2[i].SizeNumber[j - 1] = int.Parse(table2.Rows[i]["S" + j.ToString()].ToString());
                    }
                }
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行pn_GetBalanceContainsDetail(balanceId:" + balanceId + ")。");
            return balance;
        }

        /// <summary>
        /// Posting (posted true) goes entirely through PostBillBusiness.Post, which gets the
        /// warehouse column, the three table names, the ID column names, the user and today's date.
        /// Unposting calls pn_PostedBalance directly, and only that branch writes the log lines.
        /// </summary>
        public void PostedBalance(string billId, string postedUser, bool posted)
        {
            if (posted)
            {
                PostBillBusiness.Post(billId, "Warehouse_No", "Balance", "BalanceGoods", "BalanceDetail", "BalanceID", "BalanceGoodsID", postedUser,
                    DateTime.Today, -1, 1, true, true, "智能分公司", "损益单");
            }
            else
            {
                DataAccess dataAccess = new DataAccess();
                IDataParameter[] paras1 = new IDataParameter[3];
                paras1[0] = dataAccess.AddParameter("@billId", DataAccess.DataType.varchar_type);
                paras1[0].Value = billId;
                paras1[1] = dataAccess.AddParameter("@postedUser", DataAccess.DataType.varchar_type);
                paras1[1].Value = postedUser;
                paras1[2] = dataAccess.AddParameter("@posted", DataAccess.DataType.int_type);
                // This branch runs only when posted is false, so @posted is always sent as -1
                // here.
                paras1[2].Value = posted ? 1 : -1;
                DataAccess.CommandStruct cmd1 = new DataAccess.CommandStruct();
                cmd1.CommandText = "pn_PostedBalance";
                cmd1.CommandType = CommandType.StoredProcedure;
                cmd1.Parameters = paras1;
                if (GlobalResource.IoLogDB)
                    IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_PostedBalance(@billId:" + billId + ",@postedUser:" + postedUser + ",@posted:" + posted.ToString() + ")。");
                dataAccess.ExecuteNonQuery(cmd1);
                if (GlobalResource.IoLogBusinessMethod)
                    IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行PostedBalance(BalanceId:" + billId + ",postedUser:" + postedUser + ",posted:" + posted.ToString() + ")。");
            }
        }

        /// <summary>
        /// Expects five result tables in this fixed order: header, goods, size detail, size class
        /// and goods master. It names them and adds eight DataRelations so callers can navigate
        /// from parent to child rows. Relations.Add with two columns also creates constraints, so
        /// duplicate parent keys or child values with no matching parent throw while the relations
        /// are being added.
        /// </summary>
        public DataSet GetBalanceForSizeHorizontal(string billId, OrderType orderType)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] p = new IDataParameter[2];
            p[0] = dataAccess.AddParameter("@billId", DataAccess.DataType.varchar_type);
            p[0].Value = billId;
            p[1] = dataAccess.AddParameter("@orderType", DataAccess.DataType.varchar_type);
            // OrderType.NONE is sent as DBNull. Any other value is sent as its enum member name.
            if (!(orderType == OrderType.NONE))
                p[1].Value = orderType.ToString();
            else
                p[1].Value = DBNull.Value;
            DataAccess.CommandStruct c = new DataAccess.CommandStruct();
            c.CommandText = "pn_GetBalanceForSizeHorizontal";
            c.CommandType = CommandType.StoredProcedure;
            c.Parameters = p;
            DataSet ds = dataAccess.ExecuteQueryDataSet(c);
            ds.Tables[0].TableName = "Balance";
            ds.Tables[1].TableName = "BalanceGoods";
            ds.Tables[2].TableName = "BalanceDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";
            // Detail rows are linked both directly to the header by BalanceId and to their goods
            // row by BalanceGoodsId, so a detail can be reached along either path.
            ds.Relations.Add("Balance_BalanceDetail", ds.Tables["Balance"].Columns["BalanceId"], ds.Tables["BalanceDetail"].Columns["BalanceId"]);
            ds.Relations.Add("Balance_BalanceGoods", ds.Tables["Balance"].Columns["BalanceId"], ds.Tables["BalanceGoods"].Columns["BalanceId"]);
            ds.Relations.Add("BalanceGoods_BalanceDetail", ds.Tables["BalanceGoods"].Columns["BalanceGoodsId"], ds.Tables["BalanceDetail"].Columns["BalanceGoodsId"]);
            ds.Relations.Add("Goods_BalanceGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["BalanceGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_BalanceDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["BalanceDetail"].Columns["Goods_No"]);
            // The size class key column is named SizeClass in the parent table and size_class in
            // the three child tables, so both spellings have to stay as the procedure returns
            // them.
            ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_BalanceGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["BalanceGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_BalanceDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["BalanceDetail"].Columns["size_class"]);
            return ds;
        }

        /// <summary>
        /// Works like GetBalanceForSizeHorizontal but also passes a user ID to its own procedure.
        /// The table naming and relation steps repeat that method line for line, so both depend on
        /// the same five-table result layout.
        /// </summary>
        public DataSet GetBalanceForSizeHorizontal2(string billId, string userId, OrderType orderType)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] p = new IDataParameter[3];
            p[0] = dataAccess.AddParameter("@billId", DataAccess.DataType.varchar_type);
            p[0].Value = billId;
            p[1] = dataAccess.AddParameter("@userId", DataAccess.DataType.varchar_type);
            p[1].Value = userId;
            p[2] = dataAccess.AddParameter("@orderType", DataAccess.DataType.varchar_type);
            if (!(orderType == OrderType.NONE))
                p[2].Value = orderType.ToString();
            else
                p[2].Value = DBNull.Value;
            DataAccess.CommandStruct c = new DataAccess.CommandStruct();
            c.CommandText = "pn_GetBalanceForSizeHorizontal2";
            c.CommandType = CommandType.StoredProcedure;
            c.Parameters = p;
            DataSet ds = dataAccess.ExecuteQueryDataSet(c);
            ds.Tables[0].TableName = "Balance";
            ds.Tables[1].TableName = "BalanceGoods";
            ds.Tables[2].TableName = "BalanceDetail";
            ds.Tables[3].TableName = "SizeClass";
            ds.Tables[4].TableName = "Goods";
            ds.Relations.Add("Balance_BalanceDetail", ds.Tables["Balance"].Columns["BalanceId"], ds.Tables["BalanceDetail"].Columns["BalanceId"]);
            ds.Relations.Add("Balance_BalanceGoods", ds.Tables["Balance"].Columns["BalanceId"], ds.Tables["BalanceGoods"].Columns["BalanceId"]);
            ds.Relations.Add("BalanceGoods_BalanceDetail", ds.Tables["BalanceGoods"].Columns["BalanceGoodsId"], ds.Tables["BalanceDetail"].Columns["BalanceGoodsId"]);
            ds.Relations.Add("Goods_BalanceGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["BalanceGoods"].Columns["Goods_No"]);
            ds.Relations.Add("Goods_BalanceDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["BalanceDetail"].Columns["Goods_No"]);
            ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_BalanceGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["BalanceGoods"].Columns["size_class"]);
            ds.Relations.Add("SizeClass_BalanceDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["BalanceDetail"].Columns["size_class"]);
            return ds;
        }
    }
}
