/*
 * Moves charge records between Charges objects and the database through stored procedures. Saving
 * turns the object's state into a numeric code for pn_SaveChargesTable. Listing turns a
 * ChargesFilter into a SQL condition string and passes it to pn_GetChargesList as a single text
 * parameter. Each public method creates its own DataAccess, fills an IDataParameter array, wraps
 * it in a CommandStruct and runs it, so calls share no state and can come in any order. Returned
 * rows are copied column by column into Charges objects, with DBNull dates and amounts left at
 * their defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LorsaTix.Base;
using LorsaTix.Filter;

namespace LorsaTix
{
    /// <summary>
    /// Has no fields, so any instance gives the same results and one instance can be reused freely.
    /// </summary>
    public class ChargesBusiness
    {

  /// <summary>
  /// 保存费用(Charges)信息
  /// </summary>
  /// <param name="charges">要保存的Charges对象</param>
  /// <returns></returns>
        public string SaveCharges(Charges charges)
        {
            // Added becomes 1, Modified 2 and Deleted 3. Any other state returns the current
            // Charge_No at once, without opening a command, so an unchanged object costs no
            // database call.
            int state = 0;
            switch (charges.ObjectState)
            {
                case ObjectState.Added:
                    state = 1;
                    break;
                case ObjectState.Modified:
                    state = 2;
                    break;
                case ObjectState.Deleted:
                    state = 3;
                    break;
                default:
                    return charges.Charge_No;
                    
            }

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            // The eleven slots are filled in fixed index order; adding a column means growing the
            // array and giving the new parameter the next index.
            IDataParameter[] parameter =new IDataParameter[11];
            
            parameter[0]=da.AddParameter("@billState",Dorvitec.DB.DataAccess.DataType.Int);
            parameter[0].Value=state;
            
            parameter[1]=da.AddParameter("@Charge_No",Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[1].Value=charges.Charge_No;
            
            parameter[2] = da.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[2].Value = charges.Customer_ID;
            
            parameter[3] = da.AddParameter("@Charge_Date", Dorvitec.DB.DataAccess.DataType.DateTime);
            // A Charge_Date equal to DateTime.MinValue counts as unset, so no Value is assigned to
            // this parameter. Input_Date and Modi_Date below follow the same rule.
            if (charges.Charge_Date > DateTime.MinValue) parameter[3].Value = charges.Charge_Date;
            
            parameter[4] = da.AddParameter("@Item", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[4].Value = charges.Item;
            
            parameter[5] = da.AddParameter("@Amount", Dorvitec.DB.DataAccess.DataType.NVarChar);
            // Amount is sent as text built with decimal.ToString under the current culture; for
            // example 12.50m goes as "12.50" where the separator is a dot.
            parameter[5].Value = charges.Amount.ToString();
            
            parameter[6] = da.AddParameter("@Remarks", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[6].Value = charges.Remarks;

            parameter[7] = da.AddParameter("@Operator", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[7].Value = charges.Operator;

            parameter[8] = da.AddParameter("@Input_Date", Dorvitec.DB.DataAccess.DataType.DateTime);
            if (charges.Input_Date > DateTime.MinValue) parameter[8].Value = charges.Input_Date;

            parameter[9] = da.AddParameter("@Manual_ID", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[9].Value = charges.Manual_ID;
            
            parameter[10]=da.AddParameter("@Modi_Date",Dorvitec.DB.DataAccess.DataType.DateTime);
            if (charges.Modi_Date > DateTime.MinValue) parameter[10].Value = charges.Modi_Date;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_SaveChargesTable";
            cmdStruct.Parameters = parameter;
            cmdStruct.CommandType = CommandType.StoredProcedure;
            // The scalar result is only read below to tell an insert from an update.
            object result = da.ExecuteScalar(cmdStruct);
            
            // A delete returns the caller's own Charge_No. A non-null, non-DBNull scalar is
            // returned as text and is treated as the insert case. Anything else returns an empty
            // string, so callers of an update get "" rather than the number.
            if (state == 3)
            {
                //delete
                return charges.Charge_No;
            }
            else if (result != null && result != DBNull.Value)
            {
                //insert
                return result.ToString();
            }
            else
            {
                //update
                return "";
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

  private string ParseFilter(ChargesFilter filter)
        {
            string tempBegin = " like '%";
            string tempEnd = "%'";
            // Any CompareType other than Equels keeps the like '%…%' pattern that the variables
            // start with.
            switch (filter.CompareType)
            {
                case FilterType.CompareType.Equels:
                    tempBegin = "='";
                    tempEnd = "'";
                    break;
                case FilterType.CompareType.Like:
                    tempBegin = " like '%";
                    tempEnd = "%'";
                    break;
            }

            // gt+compare gives ">=" and lt+compare gives "<=", so every date bound below includes
            // its end day. font is the quote placed around each date literal.
            string compare = "=";
            string gt = ">";
            string lt = "<";

            string font = @"'";

            string result = "";

            // IsEditRight picks RightCustEdit over RightCust for the permission check, and it is
            // also forwarded to the down-line customer lookup further down.
            string rightTable = "RightCust";
            if (filter.IsEditRight)
            {
                rightTable = "RightCustEdit";
            }

            // With a UserNo, a charge passes if the user has a permission row for its customer. It
            // also passes if the user has a row whose Customer_id is the literal 全部, which matches
            // every customer.
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                result = result + " AND (EXISTS (SELECT * FROM " + rightTable + " WHERE Customer_id=a.Customer_id AND UserNo='" + EscapeSqlValue(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + rightTable + " WHERE Customer_id='全部' AND UserNo='" + EscapeSqlValue(filter.UserNo) + "'))";
            }
            
            // Each text field adds a condition only when it is neither null nor empty, so an empty
            // string means no restriction on that column.
            if (filter.Charge_No != null)
            {
                if (!filter.Charge_No.Equals("")) result = result + " AND a.Charge_No" + tempBegin + EscapeSqlValue(filter.Charge_No) + tempEnd;
            }

            if (filter.Customer_ID != null)
            {
                if (!filter.Customer_ID.Equals("")) result = result + " AND a.Customer_ID" + tempBegin + EscapeSqlValue(filter.Customer_ID) + tempEnd;
            }
            
            if (filter.Abbrev != null)
            {
                if (!filter.Abbrev.Equals("")) result = result + " AND ct.Abbrev" + tempBegin + EscapeSqlValue(filter.Abbrev) + tempEnd;
            }

            if (filter.Manual_ID != null)
            {
                if (!filter.Manual_ID.Equals("")) result = result + " AND a.Manual_ID" + tempBegin + EscapeSqlValue(filter.Manual_ID) + tempEnd;
            }

            if (filter.Operator != null)
            {
                if (!filter.Operator.Equals("")) result = result + " AND a.Operator" + tempBegin + EscapeSqlValue(filter.Operator) + tempEnd;
            }

            if (filter.PostUser != null)
            {
                if (!filter.PostUser.Equals("")) result = result + " AND a.PostUser" + tempBegin + EscapeSqlValue(filter.PostUser) + tempEnd;
            }
            
            if (filter.Remarks != null)
            {
                if (!filter.Remarks.Equals("")) result = result + " AND a.Remarks" + tempBegin + EscapeSqlValue(filter.Remarks) + tempEnd;
            }

            if (filter.Item != null)
            {
                if (!filter.Item.Equals("")) result = result + " AND a.Item" + tempBegin + EscapeSqlValue(filter.Item) + tempEnd;
            }

            // Bounds left at DateTime.MinValue are skipped. Only the yyyy-MM-dd date part is
            // written, so the time of day is dropped. Charge_Date carries no table alias here.
            if (filter.BeginDate > DateTime.MinValue) result = result + " AND Charge_Date" + gt + compare + font + filter.BeginDate.ToString("yyyy-MM-dd") + font;

            if (filter.EndDate > DateTime.MinValue) result = result + " AND Charge_Date" + lt + compare + font + filter.EndDate.ToString("yyyy-MM-dd") + font;

            if (filter.UserName != null)
            {
                if (!filter.UserName.Equals("")) result = result + " AND r.UserName" + tempBegin + EscapeSqlValue(filter.UserName) + tempEnd;
            }

            // Posted requires posted=1 and Unposted requires posted<>1. Any other PostedState adds
            // nothing, so both kinds are listed.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    result += " AND a.posted=1";
                    break;
                case PostState.Unposted:
                    result += " AND a.posted<>1";
                    break;
            }

            // Posted-date and input-date ranges follow the same inclusive >= / <= pattern as
            // Charge_Date, each bound applied only when it is set.
            if (filter.BeginPostedDate > DateTime.MinValue) result = result + " AND a.postedDate" + gt + compare + font + filter.BeginPostedDate.ToString("yyyy-MM-dd") + font;

            if (filter.EndPostedDate > DateTime.MinValue) result = result + " AND a.postedDate" + lt + compare + font + filter.EndPostedDate.ToString("yyyy-MM-dd") + font;
            
            if (filter.BeginInputDate > DateTime.MinValue) result = result + " AND a.input_Date" + gt + compare + font + filter.BeginInputDate.ToString("yyyy-MM-dd") + font;

            if (filter.EndInputDate > DateTime.MinValue) result = result + " AND a.input_Date" + lt + compare + font + filter.EndInputDate.ToString("yyyy-MM-dd") + font;
            
            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals("")) result = result + " AND pr.UserName" + tempBegin + EscapeSqlValue(filter.PostedUserName) + tempEnd;
            }

            // Asks CustomerBusiness.Find for the customers this user may see. The request is a
            // one-table DataSet of ID/Data pairs carrying the user number, IsAgent=1 and the
            // edit-right flag. Charges are then limited to those Customer_IDs.
            if (filter.IsContainsDownLineCust)
            {
                DataSet ds_var = new DataSet();
                DataTable dt_var = new DataTable();
                dt_var.Columns.Add("ID", typeof(System.String));
                dt_var.Columns.Add("Data", typeof(System.String));
                dt_var.Rows.Add(new object[]{"__UserNo",filter.UserNo});
                dt_var.Rows.Add(new object[]{"IsAgent","1"});
                dt_var.Rows.Add(new object[]{"IsEditRight",filter.IsEditRight?"1":"0"});
                ds_var.Tables.Add(dt_var);
                DataTable var = CustomerBusiness.Find(ds_var).Tables[0];

                string sWhere = "";
                // Each customer ID is escaped, quoted and prefixed with a comma. For example, C01
                // and C02 give ",'C01','C02'", and removing the first character then leaves
                // "'C01','C02'".
                foreach (DataRow row in var.Rows)
                {
                    sWhere += ",'" + EscapeSqlValue(row["Customer_ID"].ToString()) + "'";
                }

                if (sWhere.Length > 0)
                {
                    sWhere = sWhere.Remove(0, 1);
                    result += " AND a.Customer_id IN (" + sWhere + ")";
                }
                else
                {
                    // When no customers come back, 1 = 2 makes the whole condition false, so the
                    // list is empty instead of unrestricted.
                    result += " AND 1 = 2";
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty array, never null, when no rows match; otherwise it returns one new
        /// Charges per row, in the order the procedure returns them.
        /// </summary>
        public Charges[] GetChargesList(ChargesFilter filter)
        {
            Charges[] chargess = new Charges[0];
 
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@filter", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = this.ParseFilter(filter);


            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            
            cmdStruct.CommandText = "pn_GetChargesList";

            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameter;

            // Logs only when IoLogDB is on, and it writes filter.ToString() rather than the parsed
            // condition string.
            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetChargesList(ChargesFilter:" + filter.ToString() + ")。");

            DataTable table = da.ExecuteQueryDataTable(cmdStruct);

            if (table.Rows.Count >=1)
            {
                chargess=new Charges[table.Rows.Count];

                for(int i=0;i<table.Rows.Count;i++)
                {
                    chargess[i]=new Charges();
                    chargess[i].Charge_No = table.Rows[i]["Charge_No"].ToString();
                    // DBNull dates keep the Charges default; other values are parsed from their
                    // text form with DateTime.Parse.
                    if (table.Rows[i]["Charge_Date"] != System.DBNull.Value) chargess[i].Charge_Date = DateTime.Parse(table.Rows[i]["Charge_Date"].ToString());
                    if (table.Rows[i]["Amount"] != System.DBNull.Value)
                    {
                        // TryParse leaves amount at 0 when the text cannot be read, so an
                        // unreadable value becomes 0 instead of raising an error.
                        decimal amount; decimal.TryParse(table.Rows[i]["Amount"].ToString(), out amount);
                        chargess[i].Amount = amount;
                    }
                    chargess[i].Customer_ID = table.Rows[i]["Customer_Id"].ToString();
                    chargess[i].Remarks = table.Rows[i]["Remarks"].ToString();
                    chargess[i].Operator = table.Rows[i]["Operator"].ToString();
                    // Posted is false for DBNull; otherwise it is bool.Parse of the column's text,
                    // such as True or False.
                    chargess[i].Posted = table.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(table.Rows[i]["posted"].ToString());
                    chargess[i].PostUser = table.Rows[i]["PostUser"].ToString();
                    chargess[i].Item = table.Rows[i]["Item"].ToString();
                    if (table.Rows[i]["Input_Date"] != System.DBNull.Value) chargess[i].Input_Date = DateTime.Parse(table.Rows[i]["Input_Date"].ToString());
                    if (table.Rows[i]["Modi_Date"] != System.DBNull.Value) chargess[i].Modi_Date = DateTime.Parse(table.Rows[i]["Modi_Date"].ToString());
                    chargess[i].Manual_ID = table.Rows[i]["Manual_ID"].ToString();
                    if (table.Rows[i]["postedDate"] != System.DBNull.Value) chargess[i].PostedDate = DateTime.Parse(table.Rows[i]["postedDate"].ToString());
                    chargess[i].UserName = table.Rows[i]["UserName"].ToString();
                    chargess[i].PostedUserName = table.Rows[i]["PostedUserName"].ToString();
                    chargess[i].Abbrev = table.Rows[i]["Abbrev"].ToString();
                }
            }

            return chargess;
        }


        /// <summary>
        /// Reads only the first table and first row of the procedure's result. It returns null when
        /// no row comes back; otherwise it copies the columns exactly as GetChargesList does, so a
        /// column change must be made in both places.
        /// </summary>
        public Charges GetChargesContainsDetail(string chargesId)
        {
            Charges charges = null;

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@ChargesId", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = chargesId;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetChargesContainsDetail";

            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameter;

            if (Dorvitec.Io.GlobalResource.IoLogDB)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetChargesContainsDetail(@chargesId:" + chargesId + ")。");

            DataSet tables = da.ExecuteQueryDataSet(cmdStruct);

            DataTable table = tables.Tables[0];

            if (table.Rows.Count >= 1)
            {
                charges = new Charges();
                charges.Charge_No = table.Rows[0]["Charge_No"].ToString();
                if (table.Rows[0]["Charge_Date"] != System.DBNull.Value) charges.Charge_Date = DateTime.Parse(table.Rows[0]["Charge_Date"].ToString());
                if (table.Rows[0]["Amount"] != System.DBNull.Value)
                {
                    decimal amount; decimal.TryParse(table.Rows[0]["Amount"].ToString(), out amount);
                    charges.Amount = amount;
                }
                charges.Customer_ID = table.Rows[0]["Customer_Id"].ToString();
                charges.Remarks = table.Rows[0]["Remarks"].ToString();
                charges.Operator = table.Rows[0]["Operator"].ToString();
                charges.Posted = table.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(table.Rows[0]["posted"].ToString());
                charges.PostUser = table.Rows[0]["PostUser"].ToString();
                charges.Item = table.Rows[0]["Item"].ToString();
                if (table.Rows[0]["Input_Date"] != System.DBNull.Value) charges.Input_Date = DateTime.Parse(table.Rows[0]["Input_Date"].ToString());
                if (table.Rows[0]["Modi_Date"] != System.DBNull.Value) charges.Modi_Date = DateTime.Parse(table.Rows[0]["Modi_Date"].ToString());
                charges.Manual_ID = table.Rows[0]["Manual_ID"].ToString();
                if (table.Rows[0]["postedDate"] != System.DBNull.Value) charges.PostedDate = DateTime.Parse(table.Rows[0]["postedDate"].ToString());
                charges.UserName = table.Rows[0]["UserName"].ToString();
                charges.PostedUserName = table.Rows[0]["PostedUserName"].ToString();
                charges.Abbrev = table.Rows[0]["Abbrev"].ToString();
            }
            else return null;

            return charges;
        }

        /// <summary>
        /// Sets the posted flag of one bill and records the posting user. No result is read back.
        /// </summary>
        public void PostedCharges(string billId, string postedUser, bool posted)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[3];
            parameter[0] = da.AddParameter("@billId", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = billId;
            parameter[1] = da.AddParameter("@postedUser", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[1].Value = postedUser;
            parameter[2] = da.AddParameter("@posted", Dorvitec.DB.DataAccess.DataType.Int);
            // True is sent as 1 and false as -1 rather than 0, so the procedure's parameter has to
            // be read with -1 as the "not posted" value.
            parameter[2].Value = posted ? 1 : -1;
            
            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_PostedCharges";

            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameter;
            da.ExecuteNonQuery(cmdStruct);
        }


        /// <summary>
        /// Passes OrderType.NONE as DBNull and any other value as its enum name, for example a
        /// member X is sent as the text "X".
        /// </summary>
        public DataSet GetChargesForSizeHorizontal(string billId, OrderType orderType)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[2];
            parameter[0] = da.AddParameter("@billId", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = billId;
            parameter[1] = da.AddParameter("@orderType", Dorvitec.DB.DataAccess.DataType.NVarChar);
            if (orderType != OrderType.NONE)
                parameter[1].Value = orderType.ToString();
            else
                parameter[1].Value = DBNull.Value;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetChargesForSizeHorizontal";

            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameter;
            DataSet result = da.ExecuteQueryDataSet(cmdStruct);
            // Renames the first result table to Charges, so callers can look it up by that name
            // whatever the procedure calls it.
            result.Tables[0].TableName = "Charges";
            return result;
        }


        /// <summary>
        /// Same as GetChargesForSizeHorizontal, with the user ID passed as an extra parameter
        /// between the bill ID and the order type.
        /// </summary>
        public DataSet GetChargesForSizeHorizontal2(string billId, string userId, OrderType orderType)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] parameter = new IDataParameter[3];
            parameter[0] = da.AddParameter("@billId", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[0].Value = billId;
            parameter[1] = da.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.NVarChar);
            parameter[1].Value = userId;
            parameter[2] = da.AddParameter("@orderType", Dorvitec.DB.DataAccess.DataType.NVarChar);
            if (orderType != OrderType.NONE)
                parameter[2].Value = orderType.ToString();
            else
                parameter[2].Value = DBNull.Value;

            Dorvitec.DB.DataAccess.CommandStruct cmdStruct = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdStruct.CommandText = "pn_GetChargesForSizeHorizontal2";

            cmdStruct.CommandType = CommandType.StoredProcedure;
            cmdStruct.Parameters = parameter;
            DataSet result = da.ExecuteQueryDataSet(cmdStruct);
            result.Tables[0].TableName = "Charges";
            return result;
        }

    }
}
