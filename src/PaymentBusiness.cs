/*
 * Saves and reads payment bills through stored procedures called via a DataAccess helper.
 * SavePayment turns the bill's ObjectState into a numeric bill-state code and sends every field to
 * one save procedure. GetPaymentList has ParseFilter build a text fragment of AND clauses from a
 * PaymentFilter, passes it as a single parameter to a list procedure, and copies each returned row
 * into a Payment. GetPaymentContainsDetail reads one bill by id, PostedPayment sets or clears its
 * posted state, and two print methods return raw DataSets. Each method creates its own DataAccess
 * and the class keeps no fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.DB;
using LorsaTix.Base;
using LorsaTix.Filter;
using Dorvitec.Io;

namespace LorsaTix
{
    public class PaymentBusiness
    {

        #region 增加、修改、保存
        /// <summary>
        /// 增加、修改、保存
        /// </summary>
        public string SavePayment(Payment payment)
        {
            // State codes sent to the procedure: Added is 1, Modified is 2, Deleted is 3.
            int billState = 0;
            switch (payment.ObjectState)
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
                // Unchanged or any other state makes no database call and hands back the bill's
                // current number.
                case ObjectState.Unchanged:
                default:
                    return payment.Payment_No;
            }

            DataAccess da = new DataAccess();
            // Values are assigned below by array index, so inserting or reordering a parameter
            // here shifts every index after it.
            IDataParameter[] sqlParameters ={
                                            
                                            da.AddParameter("@billState",DataAccess.DataType.INT),
                                            da.AddParameter("@Payment_No", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Customer_ID", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Received_Date", DataAccess.DataType.DATETIME),
                                            da.AddParameter("@Amount", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Payment", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Remarks", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Operator", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@BillNo", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Input_Date", DataAccess.DataType.DATETIME),
                                            da.AddParameter("@Manual_ID", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@DeliveryID", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Accounts", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Bank", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@AccountsName", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@Currency", DataAccess.DataType.VARCHAR),
                                            da.AddParameter("@FundType", DataAccess.DataType.VARCHAR)
                                         };
            // Indexes 3 and 9, the two dates, are skipped here and set conditionally further down.
            sqlParameters[0].Value = billState;
            sqlParameters[1].Value = payment.Payment_No;
            sqlParameters[2].Value = payment.Customer_ID;
            // Amount is sent as text from decimal.ToString(), which formats with the current
            // culture.
            sqlParameters[4].Value = payment.Amount.ToString();
            sqlParameters[5].Value = payment.Payment1;
            sqlParameters[6].Value = payment.Remarks;
            sqlParameters[7].Value = payment.Operator;
            sqlParameters[8].Value = payment.BillNo;
            sqlParameters[10].Value = payment.Manual_ID;
            sqlParameters[11].Value = payment.DeliveryID;
            sqlParameters[12].Value = payment.Accounts;
            sqlParameters[13].Value = payment.Bank;
            sqlParameters[14].Value = payment.AccountsName;
            sqlParameters[15].Value = payment.Currency;
            sqlParameters[16].Value = payment.FundType;
            // DateTime.MinValue stands for an unset date; then the parameter keeps whatever value
            // AddParameter gave it.
            if (payment.Received_Date > DateTime.MinValue)
                sqlParameters[3].Value = payment.Received_Date;
            if (payment.Input_Date > DateTime.MinValue)
                sqlParameters[9].Value = payment.Input_Date;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_SavePaymentTable";
            cs.Parameters = sqlParameters;
            cs.CommandType = CommandType.StoredProcedure;
            // ExecuteScalar yields the first column of the first row the procedure returns, read
            // here as the saved bill number.
            object returnPaymentNo = da.ExecuteScalar(cs);
            // A delete always returns the incoming number, whatever the procedure produced.
            if (billState == 3)
                return payment.Payment_No;
            // A null or DBNull result makes the method return an empty string instead of a number.
            if (returnPaymentNo != null && returnPaymentNo != DBNull.Value)
                return returnPaymentNo.ToString();

            return "";
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Null passes through unchanged so callers can escape optional fields without checking
            // first.
            if (value == null)
                return null;
            // Each single quote is doubled so the value stays inside its quoted literal, e.g.
            // O'Neil becomes O''Neil.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 组织filter条件
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string ParseFilter(PaymentFilter filter)
        {
            // Like is the default; any CompareType other than Equels keeps these contains-match
            // pieces.
            string mid1 = " like '%";
            string mid2 = "%'";

            switch (filter.CompareType)
            {
                case Filter.FilterType.CompareType.Equels:
                    // With Equels a Bank value of ABC yields " AND a.Bank='ABC'"; with Like it
                    // yields " AND a.Bank like '%ABC%'".
                    mid1 = "='";
                    mid2 = "'";
                    break;
                case Filter.FilterType.CompareType.Like:
                    mid1 = " like '%";
                    mid2 = "%'";
                    break;
            }

            // These pieces are joined to form the >=, <= and < operators in the date clauses
            // below.
            string equels = "=";
            string more = ">";
            string less = "<";
            string juhao = "'";

            string strWhere = "";
            //数据权限没有设置的不能看到该业态
            //编辑或审核单据的时候用编辑数据权限来判定（需要传IsEditRight判断）
            string RightName = "RightCust";
            // Editing or reviewing a bill checks the RightCustEdit table instead of RightCust.
            if (filter.IsEditRight) 
            {
                RightName = "RightCustEdit";
            }  

            // The permission clause is added only when a user number is given.
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                // A row passes if the user has a permission row for that customer, or a row whose
                // Customer_id is the literal '全部', which matches every customer.
                strWhere += " AND (EXISTS (SELECT * FROM "+RightName+" WHERE Customer_id = a.Customer_id AND UserNo='" + EscapeSql(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + RightName + " WHERE Customer_id = '全部' AND UserNo='" + EscapeSql(filter.UserNo) + "'))";
            }

            // Each text field below adds a clause only when it is neither null nor empty; the
            // aliases a, ct, r and pr must exist in the procedure's query.
            if (filter.Payment_No != null)
                if (!filter.Payment_No.Equals(""))
                    strWhere += " AND a.Payment_No" + mid1 + EscapeSql(filter.Payment_No) + mid2;

            if (filter.Payment1 != null)
                if (!filter.Payment1.Equals(""))
                    strWhere += " AND a.Payment" + mid1 + EscapeSql(filter.Payment1) + mid2;

            if (filter.Customer_ID != null)
                if (!filter.Customer_ID.Equals(""))
                    strWhere += " AND a.Customer_ID" + mid1 + EscapeSql(filter.Customer_ID) + mid2;

            if (filter.Abbrev != null)
                if (!filter.Abbrev.Equals(""))
                    strWhere += " AND ct.Abbrev" + mid1 + EscapeSql(filter.Abbrev) + mid2;

            if (filter.Accounts != null)
                if (!filter.Accounts.Equals(""))
                    strWhere += " AND a.Accounts" + mid1 + EscapeSql(filter.Accounts) + mid2;

            if (filter.AccountsName != null)
                if (!filter.AccountsName.Equals(""))
                    strWhere += " AND a.AccountsName" + mid1 + EscapeSql(filter.AccountsName) + mid2;

            if (filter.Bank != null)
                if (!filter.Bank.Equals(""))
                    strWhere += " AND a.Bank" + mid1 + EscapeSql(filter.Bank) + mid2;

            if (filter.BillNo != null)
                if (!filter.BillNo.Equals(""))
                    strWhere += " AND a.BillNo" + mid1 + EscapeSql(filter.BillNo) + mid2;

            if (filter.Currency != null)
                if (!filter.Currency.Equals(""))
                    strWhere += " AND a.Currency" + mid1 + EscapeSql(filter.Currency) + mid2;

            if (filter.DeliveryID != null)
                if (!filter.DeliveryID.Equals(""))
                    strWhere += " AND a.DeliveryID" + mid1 + EscapeSql(filter.DeliveryID) + mid2;

            if (filter.FundType != null)
                if (!filter.FundType.Equals(""))
                    strWhere += " AND a.FundType" + mid1 + EscapeSql(filter.FundType) + mid2;

            if (filter.Manual_ID != null)
                if (!filter.Manual_ID.Equals(""))
                    strWhere += " AND a.Manual_ID" + mid1 + EscapeSql(filter.Manual_ID) + mid2;

            if (filter.Operator != null)
                if (!filter.Operator.Equals(""))
                    strWhere += " AND a.Operator" + mid1 + EscapeSql(filter.Operator) + mid2;

            if (filter.PostUser != null)
                if (!filter.PostUser.Equals(""))
                    strWhere += " AND a.PostUser" + mid1 + EscapeSql(filter.PostUser) + mid2;

            if (filter.Remarks != null)
                if (!filter.Remarks.Equals(""))
                    strWhere += " AND a.Remarks" + mid1 + EscapeSql(filter.Remarks) + mid2;

            // BeginDate is inclusive: Received_Date is compared with >= against the date text in
            // yyyy-MM-dd form.
            if (filter.BeginDate > DateTime.MinValue)
                strWhere += " AND Received_Date" + more + equels + juhao + filter.BeginDate.ToString("yyyy-MM-dd") + juhao;
            // EndDate uses <= against the bare date text, that is midnight at the start of the end
            // day; this column has no table alias.
            if (filter.EndDate > DateTime.MinValue)
                strWhere += " AND Received_Date" + less + equels + juhao + filter.EndDate.ToString("yyyy-MM-dd") + juhao;

            if (filter.UserName != null)
                if (!filter.UserName.Equals(""))
                    strWhere += " AND r.UserName" + mid1 + EscapeSql(filter.UserName) + mid2;

            // Posted adds posted=1 and Unposted adds posted<>1; any other PostedState adds no
            // clause.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    strWhere += " AND a.posted=1";
                    break;
                case PostState.Unposted:
                    strWhere += " AND a.posted<>1";
                    break;
            }

            // The start of the posted-date range is inclusive, using >= on the date text.
            if (filter.BeginPostedDate > DateTime.MinValue)
                strWhere += " AND a.postedDate" + more + equels + juhao + filter.BeginPostedDate.ToString("yyyy-MM-dd") + juhao;
            // The end date is moved one day ahead and compared with a strict <, so the whole end
            // day is included, e.g. an end of day D becomes postedDate < D+1.
            if (filter.EndPostedDate > DateTime.MinValue)
                strWhere += " AND a.postedDate" + less + juhao + filter.EndPostedDate.AddDays(1).ToString("yyyy-MM-dd") + juhao;

            // Input-date bounds follow the same pattern: >= the start day and < the day after the
            // end.
            if (filter.BeginInputDate > DateTime.MinValue)
                strWhere += " AND a.input_Date" + more + equels + juhao + filter.BeginInputDate.ToString("yyyy-MM-dd") + juhao;
            if (filter.EndInputDate > DateTime.MinValue)
                strWhere += " AND a.input_Date" + less + juhao + filter.EndInputDate.AddDays(1).ToString("yyyy-MM-dd") + juhao;

            if (filter.PostedUserName != null)
                if (!filter.PostedUserName.Equals(""))
                    strWhere += " AND pr.UserName" + mid1 + EscapeSql(filter.PostedUserName) + mid2;

            // CustomerBusiness.Find takes its settings as rows of an ID/Data table; IsAgent is
            // always sent as "1" and IsEditRight as "1" or "0".
            DataSet param = new DataSet();
            DataTable paramT = new DataTable();
            paramT.Columns.Add("ID", typeof(string));
            paramT.Columns.Add("Data", typeof(string));
            paramT.Rows.Add(new object[] { "__UserNo", filter.UserNo });
            paramT.Rows.Add(new object[] { "IsAgent", "1" });
            paramT.Rows.Add(new object[] { "IsEditRight", filter.IsEditRight ? "1" : "0" });
            param.Tables.Add(paramT);
            // Only the first table of Find's result is read; each Customer_ID is escaped, quoted
            // and appended with a leading comma.
            DataTable dt = CustomerBusiness.Find(param).Tables[0];
            string _tmp = "";
            foreach (DataRow row in dt.Rows)
            {
                _tmp += ",'" + EscapeSql(row["Customer_ID"].ToString()) + "'";
            }
            if (_tmp.Length > 0)
            {
                // Drops the leading comma, so ",'A','B'" becomes "'A','B'".
                _tmp = _tmp.Remove(0, 1);
                strWhere += " AND a.Customer_ID IN (" + _tmp + ")";
            }
            else
            {
                // With no visible customers, the always-false 1 = 2 makes the list query return no
                // rows.
                strWhere += " AND 1 = 2";
            }

            // The result always starts with " AND " because the customer clause is always added,
            // so the procedure must place it after an existing condition.
            return strWhere;
        }

        /// <summary>
        /// 按条件取得付款单列表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public Payment[] GetPaymentList(PaymentFilter filter)
        {
            // Starts as an empty array so callers get zero items, never null, when nothing
            // matches.
            Payment[] payments = new Payment[0];
            DataAccess da = new DataAccess();
            IDataParameter[] sqlParameters =
            {
                da.AddParameter("@filter", Dorvitec.DB.DataAccess.DataType.VARCHAR)
            };
            // The whole WHERE fragment goes to the procedure as one VARCHAR parameter.
            sqlParameters[0].Value = ParseFilter(filter);
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetPaymentList";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = sqlParameters;
            // Logging happens only when the IoLogDB flag is on; ToString() supplies this object's
            // type name as the log source.
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetPaymentList("
                    + "PaymentFilter:" + filter.ToString() + ")。");
            // Every column read below must exist in the procedure's result; a missing name makes
            // the DataRow indexer throw.
            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
          
            if (dt.Rows.Count >= 1)
            {
                payments = new Payment[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    payments[i] = new Payment();
                    payments[i].Payment_No = dt.Rows[i]["Payment_No"].ToString();
                    // Dates are parsed from their text form with the current culture; a DBNull
                    // leaves the Payment's default date.
                    if (dt.Rows[i]["Received_Date"] != DBNull.Value)
                        payments[i].Received_Date = DateTime.Parse(dt.Rows[i]["Received_Date"].ToString());
                    if (dt.Rows[i]["Amount"] != DBNull.Value)
                    {
                        decimal _amount = 0;
                        // A failed TryParse leaves the amount at 0 instead of throwing.
                        decimal.TryParse(dt.Rows[i]["Amount"].ToString(), out _amount);
                        payments[i].Amount = _amount;
                    }
                    payments[i].Payment1 = dt.Rows[i]["Payment"].ToString();
                    payments[i].Customer_ID = dt.Rows[i]["Customer_ID"].ToString();
                    payments[i].Remarks = dt.Rows[i]["Remarks"].ToString();
                    payments[i].Operator = dt.Rows[i]["Operator"].ToString();
                    // A DBNull posted value gives false; otherwise bool.Parse reads the text,
                    // which for a bit column is "True" or "False".
                    payments[i].Posted = dt.Rows[i]["posted"] != DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString());
                    payments[i].PostUser = dt.Rows[i]["PostUser"].ToString();
                    payments[i].BillNo = dt.Rows[i]["BillNo"].ToString();
                    if (dt.Rows[i]["Input_Date"] != DBNull.Value)
                        payments[i].Input_Date = DateTime.Parse(dt.Rows[i]["Input_Date"].ToString());
                    payments[i].Manual_ID = dt.Rows[i]["Manual_ID"].ToString();
                    payments[i].DeliveryID = dt.Rows[i]["DeliveryID"].ToString();
                    payments[i].Accounts = dt.Rows[i]["Accounts"].ToString();
                    payments[i].Bank = dt.Rows[i]["Bank"].ToString();
                    payments[i].AccountsName = dt.Rows[i]["AccountsName"].ToString();
                    if (dt.Rows[i]["postedDate"] != DBNull.Value)
                        payments[i].PostedDate = DateTime.Parse(dt.Rows[i]["postedDate"].ToString());
                    payments[i].Currency = dt.Rows[i]["Currency"].ToString();
                    payments[i].FundType = dt.Rows[i]["FundType"].ToString();
                    payments[i].UserName = dt.Rows[i]["UserName"].ToString();
                    payments[i].PostedUserName = dt.Rows[i]["PostedUserName"].ToString();
                    payments[i].Abbrev = dt.Rows[i]["Abbrev"].ToString();
                }
            }
            // The success entry is written only when the IoLogBusinessMethod flag is on and after
            // all rows are copied.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetPaymentList(filter:"
                    + filter + ")。");
            return payments;
        }

        /// <summary>
        /// 按id取得单头和单身信息
        /// </summary>
        /// <param name="paymentId"></param>
        /// <returns></returns>
        public Payment GetPaymentContainsDetail(string paymentId)
        {
            // Stays null when no row matches, which is what the caller receives.
            Payment payment = null;

            DataAccess da = new DataAccess();
            IDataParameter[] sqlParameters =
            {
                da.AddParameter("@PaymentId", DataAccess.DataType.VARCHAR)
            };
            sqlParameters[0].Value = paymentId;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetPaymentContainsDetail";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = sqlParameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetPaymentContainsDetail("
                    + "@paymentId:" + paymentId + ")。");
            
            // Only the first table of the returned DataSet and only its first row are read here.
            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);
            DataTable dt = ds.Tables[0];
            if (dt.Rows.Count >= 1)
            {
                payment = new Payment();
                payment.Payment_No = dt.Rows[0]["Payment_No"].ToString();
                if (dt.Rows[0]["Received_Date"] != DBNull.Value)
                    payment.Received_Date = DateTime.Parse(dt.Rows[0]["Received_Date"].ToString());
                if (dt.Rows[0]["Amount"] != DBNull.Value)
                {
                    decimal _amount = 0;
                    decimal.TryParse(dt.Rows[0]["Amount"].ToString(), out _amount);
                    payment.Amount = _amount;
                }
                payment.Payment1 = dt.Rows[0]["Payment"].ToString();
                // This lookup spells Customer_Id; DataRow column lookup falls back to a
                // case-insensitive match when no exact match exists.
                payment.Customer_ID = dt.Rows[0]["Customer_Id"].ToString();
                payment.Remarks = dt.Rows[0]["Remarks"].ToString();
                payment.Operator = dt.Rows[0]["Operator"].ToString();
                // Same rule as the list: DBNull posted means false, otherwise the text is parsed
                // as a bool.
                payment.Posted = dt.Rows[0]["posted"] != DBNull.Value && bool.Parse(dt.Rows[0]["posted"].ToString());
                payment.PostUser = dt.Rows[0]["PostUser"].ToString();
                payment.BillNo = dt.Rows[0]["BillNo"].ToString();
                if (dt.Rows[0]["Input_Date"] != DBNull.Value)
                    payment.Input_Date = DateTime.Parse(dt.Rows[0]["Input_Date"].ToString());
                payment.Manual_ID = dt.Rows[0]["Manual_ID"].ToString();
                payment.DeliveryID = dt.Rows[0]["DeliveryID"].ToString();
                payment.Accounts = dt.Rows[0]["Accounts"].ToString();
                payment.Bank = dt.Rows[0]["Bank"].ToString();
                payment.AccountsName = dt.Rows[0]["AccountsName"].ToString();
                if (dt.Rows[0]["postedDate"] != DBNull.Value)
                    payment.PostedDate = DateTime.Parse(dt.Rows[0]["postedDate"].ToString());
                payment.Currency = dt.Rows[0]["Currency"].ToString();
                payment.FundType = dt.Rows[0]["FundType"].ToString();
                payment.UserName = dt.Rows[0]["UserName"].ToString();
                payment.PostedUserName = dt.Rows[0]["PostedUserName"].ToString();
                payment.Abbrev = dt.Rows[0]["Abbrev"].ToString();
            }
            else
                return payment;

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行pn_GetPaymentContainsDetail(paymentId:"
                    + paymentId + ")。");
            return payment;
        }

        /// <summary>
        /// 审核付款单（只用于付款单的审核）
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="postedUser"></param>
        /// <param name="posted"></param>
        public void PostedPayment(string billId, string postedUser, bool posted)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] sqlParameters =
            {
                da.AddParameter("@billId", DataAccess.DataType.VARCHAR),
                da.AddParameter("@postedUser", DataAccess.DataType.VARCHAR),
                da.AddParameter("@posted", DataAccess.DataType.INT)
            };
            sqlParameters[0].Value = billId;
            sqlParameters[1].Value = postedUser;
            // Posting sends 1 and unposting sends -1 rather than 0; the procedure's result is not
            // read.
            sqlParameters[2].Value = posted ? 1 : -1;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_PostedPayment";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = sqlParameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_PostedPayment("
                    + "@billId:" + billId + ",@postedUser:" + postedUser + ",@posted:"+posted.ToString()+")。");
            // Any error raised by the procedure propagates to the caller, and the success log
            // below is then skipped.
            da.ExecuteNonQuery(cmdStruct);

            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行PostedPayment(PaymentId:"
                    + billId + ",postedUser:" + postedUser + ",posted:" + posted.ToString() + ")。");
        }

        /// <summary>
        /// 单据横向打印
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public DataSet GetPaymentForSizeHorizontal(string billId, OrderType orderType)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] sqlParameters =
            {
                da.AddParameter("@billId", Dorvitec.DB.DataAccess.DataType.VARCHAR),
                da.AddParameter("@orderType", DataAccess.DataType.VARCHAR)
            };
            sqlParameters[0].Value = billId;
            // OrderType.NONE is sent as DBNull; any other value is sent as the enum member's name.
            if (orderType != OrderType.NONE)
                sqlParameters[1].Value = orderType.ToString();
            else
                sqlParameters[1].Value = DBNull.Value;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetPaymentForSizeHorizontal";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = sqlParameters;

            // This method writes no log entries, unlike the list and detail methods.
            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);
            // The first table is renamed "Payment"; a result with no tables makes this index
            // throw.
            ds.Tables[0].TableName = "Payment";
            return ds;
        }

        /// <summary>
        /// 打印单据带明细带Logo
        /// </summary>
        /// <param name="billId"></param>
        /// <returns></returns>
        public DataSet GetPaymentForSizeHorizontal2(string billId, string userId, OrderType orderType)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] sqlParameters =
            {
                da.AddParameter("@billId", Dorvitec.DB.DataAccess.DataType.VARCHAR),
                da.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.VARCHAR),
                da.AddParameter("@orderType", DataAccess.DataType.VARCHAR)
            };
            sqlParameters[0].Value = billId;
            // The user id is passed through to the procedure as given, with no check for null or
            // empty.
            sqlParameters[1].Value = userId;
            // Same order-type rule as the horizontal print: NONE becomes DBNull, others their
            // name.
            if (orderType != OrderType.NONE)
                sqlParameters[2].Value = orderType.ToString();
            else
                sqlParameters[2].Value = DBNull.Value;
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetPaymentForSizeHorizontal2";
            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = sqlParameters;

            DataSet ds = da.ExecuteQueryDataSet(cmdStruct);
            // Only the first table is renamed; any further tables keep the names the procedure
            // gave them.
            ds.Tables[0].TableName = "Payment";
            return ds;
        }
    }
}
