/*
 * Reads and maintains shop sales bills for a counter (customer). Each bill is kept either in the
 * Check tables or in the CheckL tables, depending on the customer's Mathod value. Every method
 * opens its own DataAccess, binds parameters and runs one or a few text queries or stored
 * procedures, so no state is shared between calls. Several methods first look up Mathod to pick
 * the table family, then query bills by CheckID or Manual_ID in that table and its Goods and
 * Detail child tables. The bill-number helpers return the current highest bill id or Manual_ID,
 * from a stored procedure, from an external assembly loaded at run time, or by scanning existing
 * Manual_ID values.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.IO;
using System.Reflection;
using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// 门店销售单
    /// </summary>
    public partial class ShopSalesBusiness
    {
        /// <summary>
        /// 查看门店销售单是否存在
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="IsCheck"></param>
        public bool IsExistsShopSales(string billId, string Customer_ID, bool IsCheck)
        {
            // Counts matching bills instead of fetching them, so the answer is true for one or
            // more rows with this CheckId and Customer_ID and false for none. The caller picks the
            // table through IsCheck: true for [Check] and false for [CheckL].
            DataAccess access = new DataAccess();
            IDataParameter[] dataparams = new IDataParameter[2];
            dataparams[0] = access.AddParameter("@billId",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = billId;
            dataparams[1] = access.AddParameter("@Customer_ID",
                DataAccess.DataType.VarChar);
            dataparams[1].Value = Customer_ID;

            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            // A table name cannot be a SQL parameter, so it is spliced into the text, but only as
            // one of two fixed literals; the ids themselves stay parameterised.
            st.CommandText = "SELECT COUNT(CheckId) FROM ";
            if (IsCheck)
            {
                st.CommandText += " [Check] ";
            }
            else
            {
                st.CommandText += " [CheckL] ";
            }

            st.CommandText += "  WHERE CheckId=@billId And Customer_ID=@Customer_ID ";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;

            object obj = access.ExecuteScalar(st);

            // COUNT without GROUP BY returns a single integer row, so the conversion sees a number
            // such as 0 or 3, giving false or true.
            return Convert.ToInt32(obj) > 0;
        }
        /// <summary>
        /// 获取某个柜台POS机收银方式合计
        /// </summary>
        /// <param name="customerId">柜台Id</param>
        /// <param name="date">日期</param>
        /// <returns></returns>
        public DataSet GetPosPayment(string customerId, string date, string strEx)
        {
            // Both values go to the procedure as varchar strings exactly as given. The date is not
            // parsed or reformatted here, so its text must already be in the form the procedure
            // expects.
            DataAccess access = new DataAccess();
            IDataParameter[] dataparams = new IDataParameter[2];
            dataparams[0] = access.AddParameter("@customerId",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = customerId;
            dataparams[1] = access.AddParameter("@date",
                DataAccess.DataType.VarChar);
            dataparams[1].Value = date;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            // Only the exact string "2" selects pn_GetPosPayment2; null, "" or any other value
            // falls back to pn_GetPosPayment. The same "2" switch appears in the Manual_ID methods
            // below.
            if (strEx == "2")
                st.CommandText = "pn_GetPosPayment2";
            else
                st.CommandText = "pn_GetPosPayment";
            st.CommandType = CommandType.StoredProcedure;
            st.Parameters = dataparams;

            return access.ExecuteQueryDataSet(st);
        }
        /// <summary>
        /// 获取门店最大单据号
        /// </summary>
        /// <returns></returns>
        public string GetMaxCheckBillId(string customerId)
        {
            // Returns the highest bill id that pn_GetMaxBillId reports for this counter's bill
            // table, after choosing the prefix and table from the customer's Mathod value.
            DataAccess access = new DataAccess();
            StringBuilder strSql = new StringBuilder();
            //柜台开单前缀
            string preFix = "K";
            //柜台开单用表
            string tableName = "Check";
            //单据Id字段名
            string fieldName = "CheckID";
            #region 判断柜台类型，如果为代销(寄售方式)则使用其它单据号

            IDataParameter[] param = new IDataParameter[1]; 
            param[0] = access.AddParameter("@Customer_ID", DataAccess.DataType.VarChar); 
            param[0].Value = customerId;

            // RTRIM strips trailing blanks from Mathod so that the exact C# string comparisons
            // below can match.
            strSql.AppendLine("SELECT RTRIM(Mathod) FROM Customer WITH (NOLOCK)");
            strSql.AppendLine("WHERE Customer_ID=@Customer_ID");
            //执行查询语句
            DataAccess.CommandStruct st1 = new DataAccess.CommandStruct();
            st1.CommandText = strSql.ToString();
            st1.CommandType = CommandType.Text;
            st1.Parameters = param;

            object obj1 = access.ExecuteScalar(st1);
            //不等于自营，或专柜，则此柜台类型为结算

            if (obj1 != DBNull.Value && obj1!=null)
            {
                // Any Mathod other than the two listed values switches to prefix "L" and table
                // [CheckL]. For example, a customer with Mathod "自营" keeps "K" and [Check], while
                // one with any other non-null value gets "L" and [CheckL]. The id column name is
                // "CheckID" in both cases.
                if (obj1.ToString() != "自营" && obj1.ToString() != "专柜")
                {
                    preFix = "L";
                    tableName = "CheckL";
                    fieldName = "CheckID";
                }
            }
            #endregion
            string maxBillId = "";
            //执行存储过程
            IDataParameter[] dataparams = new IDataParameter[4];
            dataparams[0] = access.AddParameter("@preFix",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = preFix;
            dataparams[1] = access.AddParameter("@tableName",
                DataAccess.DataType.VarChar);
            dataparams[1].Value = tableName;
            dataparams[2] = access.AddParameter("@fieldName",
                DataAccess.DataType.VarChar);
            dataparams[2].Value = fieldName;
            // @maxBillId is declared as a 20-character output parameter and is only read back
            // after ExecuteNonQuery has run the procedure.
            dataparams[3] = access.AddParameter("@maxBillId",
                DataAccess.DataType.VarChar, 20);
            dataparams[3].Direction = ParameterDirection.Output;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.CommandText = "pn_GetMaxBillId";
            st.CommandType = CommandType.StoredProcedure;
            st.Parameters = dataparams;

            access.ExecuteNonQuery(st);
            maxBillId = dataparams[3].Value.ToString();
            return maxBillId;
        }
        /// <summary>
        /// 是否存在相同的Manual_ID
        /// </summary>
        /// <param name="manualId"></param>
        /// <param name="Customer_ID"></param>
        /// <param name="IsCheck"></param>
        /// <returns></returns>
        public bool IsExistsShopSalesByManualId(string manualId, string Customer_ID, bool IsCheck, string ex)
        {          
            // With ex equal to "2", the check is done by the p_IsExistsShopSalesByManualId
            // procedure and IsCheck is ignored. Otherwise a COUNT query runs against [Check] or
            // [CheckL], chosen by IsCheck.
            DataAccess access = new DataAccess();

            IDataParameter[] dataparams = new IDataParameter[3];
            dataparams[0] = access.AddParameter("@manual_Id", DataAccess.DataType.VarChar);
            dataparams[0].Value = manualId;
            dataparams[1] = access.AddParameter("@Customer_ID", DataAccess.DataType.VarChar);
            dataparams[1].Value = Customer_ID;
            // @Count is the procedure's output. It is bound in both branches because the parameter
            // array is shared, but only the procedure branch reads it back.
            dataparams[2] = access.AddParameter("@Count", DataAccess.DataType.Integer, 100);
            dataparams[2].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.Parameters = dataparams;
             
            if (ex == "2")
            {
                st.CommandText = "p_IsExistsShopSalesByManualId";
                st.CommandType = CommandType.StoredProcedure;
                access.ExecuteNonQuery(st);
                int Count = 0;
                // The output value is read as text and parsed, so a NULL, DBNull or non-numeric
                // result leaves Count at 0 and the method answers false; a returned 2, for
                // example, gives true.
                object objCount = dataparams[2].Value;
                if (objCount != DBNull.Value && objCount != null)
                    int.TryParse(objCount.ToString(), out Count);
                return Count >= 1;
            }
            else
            {
                st.CommandText = "SELECT COUNT(CheckId) FROM ";
                if (IsCheck)
                {
                    st.CommandText += " [Check] ";
                }
                else
                {
                    st.CommandText += " [CheckL] ";
                }
                // Same COUNT pattern as IsExistsShopSales, but matching Manual_ID instead of
                // CheckId.
                st.CommandText += "  WHERE Manual_ID=@manual_Id And Customer_ID=@Customer_ID ";
                st.CommandType = CommandType.Text;
                object obj = access.ExecuteScalar(st);
                return Convert.ToInt32(obj) > 0;
            } 
        }
        /// <summary>
        /// 是否存在相同的Manual_ID
        /// </summary>
        /// <param name="manualId"></param>
        /// <param name="Customer_ID"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        public bool IsExistsShopSalesByManualId(string manualId, string Customer_ID, string ex)
        {
            // Works out IsCheck from the Customer table before delegating to the four-argument
            // overload.
            DataAccess access = new DataAccess();
            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = access.AddParameter("@Customer_ID",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = Customer_ID;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            // The customer counts as a Check counter only when its Mathod is one of the two listed
            // values. An unknown Customer_ID gives a count of 0, so IsCheck is false and [CheckL]
            // is used; GetMaxCheckBillId, by contrast, keeps [Check] when no customer row is
            // found.
            st.CommandText = "SELECT COUNT(*) FROM Customer WHERE Mathod IN ('自营','专柜') And Customer_ID=@Customer_ID ";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;
            object obj = access.ExecuteScalar(st);

            bool IsCheck = Convert.ToInt32(obj) >= 1;
            // The ex flag passes straight through, so with ex "2" the table decision made here has
            // no effect on the result.
            return IsExistsShopSalesByManualId(manualId, Customer_ID, IsCheck, ex);
        }
        /// <summary>
        /// 获取已开商品单记录数
        /// </summary>
        /// <param name="manualId"></param>
        /// <param name="Customer_ID"></param>               
        /// <returns></returns>
        public int GetCheckGoodsRecCount(string manualId, string Customer_ID)
        {
            // Counts the goods lines of every bill with this Manual_ID for the counter. It uses
            // the same Mathod test as the three-argument overload to pick the Check or CheckL
            // family of tables.
            DataAccess access = new DataAccess();
            //查询客户是否为柜台

            bool IsCheck = true;
            //查询表变量

            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = access.AddParameter("@Customer_ID",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = Customer_ID;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.CommandText = "SELECT COUNT(*) FROM Customer WHERE Mathod IN ('自营','专柜') And Customer_ID=@Customer_ID ";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;
            object obj = access.ExecuteScalar(st);

            IsCheck = Convert.ToInt32(obj) >= 1;

            //查询变量

            IDataParameter[] dataparams1 = new IDataParameter[2];
            dataparams1[0] = access.AddParameter("@Manual_ID",
                DataAccess.DataType.VarChar);
            dataparams1[0].Value = manualId;
            dataparams1[1] = access.AddParameter("@Customer_ID",
                DataAccess.DataType.VarChar);
            dataparams1[1].Value = Customer_ID;
            DataAccess.CommandStruct st1 = new DataAccess.CommandStruct();

            StringBuilder strSql = new StringBuilder();
            // The {0} placeholder is used twice, so the header table and its Goods table always
            // come from the same family. With IsCheck true the text reads FROM [Check] a INNER
            // JOIN [CheckGoods] b; with false it uses [CheckL] and [CheckLGoods].
            strSql.AppendFormat("SELECT COUNT(b.CheckID) FROM [{0}] a INNER JOIN [{0}Goods] b", (IsCheck?"Check":"CheckL"));
            // AppendFormat adds no line break, so this empty AppendLine separates the join from
            // the ON clause that follows.
            strSql.AppendLine();
            strSql.AppendLine("ON a.CheckID=b.CheckID");
            strSql.AppendLine("WHERE a.Manual_ID=@manual_Id And a.Customer_ID=@Customer_ID");
            st1.CommandText = strSql.ToString();
            st1.CommandType = CommandType.Text;
            st1.Parameters = dataparams1;

            obj = access.ExecuteScalar(st1);

            // Because of the inner join, bills with no goods rows add nothing, and no matching
            // bill gives 0.
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 获取已开商品明细单记录数
        /// </summary>
        /// <param name="manualId"></param>
        /// <param name="Customer_ID"></param>               
        /// <returns></returns>
        public int GetCheckDetailRecCount(string manualId, string Customer_ID)
        {
            // Counts the detail rows beneath the goods lines of bills with this Manual_ID,
            // choosing the table family the same way as GetCheckGoodsRecCount.
            DataAccess access = new DataAccess();
            //查询客户是否为柜台
           
            bool IsCheck = true;
            //查询表变量

            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = access.AddParameter("@Customer_ID",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = Customer_ID;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.CommandText = "SELECT COUNT(*) FROM Customer WHERE Mathod IN ('自营','专柜') And Customer_ID=@Customer_ID ";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;
            object obj = access.ExecuteScalar(st);

            IsCheck = Convert.ToInt32(obj) >= 1;

            //查询变量

            IDataParameter[] dataparams1 = new IDataParameter[2];
            dataparams1[0] = access.AddParameter("@Manual_ID",
                DataAccess.DataType.VarChar);
            dataparams1[0].Value = manualId;
            dataparams1[1] = access.AddParameter("@Customer_ID",
                DataAccess.DataType.VarChar);
            dataparams1[1].Value = Customer_ID;
            DataAccess.CommandStruct st1 = new DataAccess.CommandStruct();

            StringBuilder strSql = new StringBuilder();
            // COUNT runs over Detail rows, so a bill with two goods lines holding 3 and 1 details
            // yields 4. Goods lines without details are dropped by the inner join.
            strSql.AppendFormat("SELECT COUNT(c.CheckGoodsID) FROM [{0}] a INNER JOIN [{0}Goods] b", (IsCheck ? "Check" : "CheckL"));
            strSql.AppendLine();
            strSql.AppendLine("ON a.CheckID=b.CheckID");           
            // The Detail table name uses the same IsCheck choice, giving [CheckDetail] or
            // [CheckLDetail] to match the header and Goods tables.
            strSql.AppendLine(string.Format("INNER JOIN [{0}Detail] c", (IsCheck ? "Check" : "CheckL")));
            strSql.AppendLine("ON b.CheckGoodsID=c.CheckGoodsID");
            strSql.AppendLine("WHERE a.Manual_ID=@manual_Id And a.Customer_ID=@Customer_ID");
            st1.CommandText = strSql.ToString();
            st1.CommandType = CommandType.Text;
            st1.Parameters = dataparams1;

            obj = access.ExecuteScalar(st1);

            return Convert.ToInt32(obj);
        }
        /// <summary>
        /// 获取当天当前柜台最大单据流水号
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="machineId"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public string GetMaxCheckManualId(string customerId, string machineId, DateTime date, string ex)
        {
            // When the assembly file exists in the bin folder under the application base
            // directory, the whole lookup is delegated to it. Otherwise one of the two database
            // paths below runs, chosen by ex.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "\\bin\\XQ5540Service.DLL";
            if (File.Exists(filePath))
            {
                // The type is created by name and its GetMaxCheckManualId method is called with
                // the same four arguments in the same order. That method must therefore accept
                // (string, string, DateTime, string) and return a string.
                Assembly asb = Assembly.LoadFile(filePath);
                object obj = asb.CreateInstance("XQ5540Service.CheckIDBusiness");
                Type type = asb.GetType("XQ5540Service.CheckIDBusiness");
                MethodInfo method = type.GetMethod("GetMaxCheckManualId");
                return (string)method.Invoke(obj, new object[] { customerId, machineId, date, ex });
            }
            else
            {
                
                // With ex "2", the ids are only trimmed, not upper-cased, and the procedure
                // receives the date as yyMMdd text: two digits each for year, month and day.
                if (ex == "2")
                {
                    customerId = customerId.Trim();
                    machineId = machineId.Trim();
                    DataAccess access = new DataAccess();
                    IDataParameter[] dataparams = new IDataParameter[4];
                    dataparams[0] = access.AddParameter("@Customer_ID",
                        DataAccess.DataType.VarChar);
                    dataparams[0].Value = customerId;
                    dataparams[1] = access.AddParameter("@MachineId",
                        DataAccess.DataType.VarChar);
                    dataparams[1].Value = machineId;
                    dataparams[2] = access.AddParameter("@Date",
                        DataAccess.DataType.VarChar);
                    dataparams[2].Value =date.ToString("yyMMdd");
                    dataparams[3] = access.AddParameter("@MaxManualID",
                        DataAccess.DataType.VarChar, 100);
                    dataparams[3].Direction = ParameterDirection.Output;
                    DataAccess.CommandStruct st = new DataAccess.CommandStruct();
                    st.CommandText = "p_GetMaxCheckManualId";
                    st.CommandType = CommandType.StoredProcedure;
                    st.Parameters = dataparams;
                    // The output parameter is read after the call; a NULL or DBNull result returns
                    // an empty string.
                    access.ExecuteNonQuery(st);
                    var obj = dataparams[3].Value;
                    if (obj != DBNull.Value && obj != null)
                        return obj.ToString();
                    else
                        return "";
                }
                else
                {
                    #region 取ManualID
                    // This path trims and upper-cases both ids before they form the Manual_ID
                    // prefix, so the prefix is upper-case whatever casing the caller passed.
                    customerId = customerId.Trim().ToUpper();
                    machineId = machineId.Trim().ToUpper();
                    DataAccess access = new DataAccess();
                    StringBuilder strSql = new StringBuilder();
                    //柜台开单用表
                    string tableName = "Check";


                    //查询表变量
                    IDataParameter[] dataparams = new IDataParameter[1];
                    dataparams[0] = access.AddParameter("@Customer_ID",
                        DataAccess.DataType.VarChar);
                    dataparams[0].Value = customerId;


                    #region 判断柜台类型，如果为代销(寄售方式)则使用其它单据号                   

                    // Same Mathod lookup as GetMaxCheckBillId; a missing customer or a NULL Mathod
                    // leaves tableName as [Check].
                    strSql.AppendLine("SELECT RTRIM(Mathod) FROM Customer WITH (NOLOCK)");
                    strSql.AppendLine("WHERE Customer_ID=@Customer_ID");
                    //执行查询语句
                    DataAccess.CommandStruct st1 = new DataAccess.CommandStruct();
                    st1.CommandText = strSql.ToString();
                    st1.CommandType = CommandType.Text;
                    st1.Parameters = dataparams;

                    object obj1 = access.ExecuteScalar(st1);
                    //不等于自营，或专柜，则此柜台类型为结算

                    if (obj1 != DBNull.Value && obj1 != null)
                    {
                        if (obj1.ToString() != "自营" && obj1.ToString() != "专柜")
                        {
                            tableName = "CheckL";

                        }
                    }
                    #endregion

                    // The prefix joins the customer id, the machine id and the yyMMdd date with no
                    // separator. The % appended below makes LIKE match every Manual_ID that starts
                    // with this prefix.
                    var objMaxBillId = customerId + machineId + date.ToString("yyMMdd");

                    IDataParameter[] dataparams2 = new IDataParameter[1];
                    dataparams2[0] = access.AddParameter("@ManualIdPrefix",
                        DataAccess.DataType.VarChar);
                    dataparams2[0].Value = objMaxBillId + "%";

                    DataAccess.CommandStruct st = new DataAccess.CommandStruct();
                    // Only the last four characters of Manual_ID are compared, and only when they
                    // are numeric. The result is glued back onto the prefix without padding or
                    // incrementing, so a prefix "C01" + "M1" + "240305" with a best suffix "0042"
                    // returns "C01M12403050042".
                    st.CommandText = "SELECT MAX(RIGHT(Manual_ID,4)) FROM [" + tableName + "] WHERE Manual_ID LIKE @ManualIdPrefix AND ISNUMERIC(RIGHT(Manual_ID,4)) = 1 ";
                    st.CommandType = CommandType.Text;
                    st.Parameters = dataparams2;
                    // RIGHT returns four characters for ids at least that long, so the string MAX
                    // orders digit suffixes like numbers; for example, "0042" ranks above "0009".
                    object obj = access.ExecuteScalar(st);

                    // When no Manual_ID matches the prefix, MAX yields NULL and the method returns
                    // an empty string rather than the bare prefix.
                    if (obj != DBNull.Value && obj != null)
                        return objMaxBillId + obj.ToString().Trim();
                    else
                        return "";
                    #endregion
                }

            }
        }
        /// <summary>
        /// 通过manualID获取CheckID
        /// </summary>
        /// <param name="manualID"></param>
        /// <returns></returns>
        public string GetCheckIDByManualID(string manualID)
        {
            // Reads from vn_Check, so the caller does not choose between the Check and CheckL
            // tables. The query has no ORDER BY, so if several rows share the Manual_ID, which
            // CheckID comes back is not fixed. No matching row gives string.Empty.
            DataAccess access = new DataAccess();
            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = access.AddParameter("@ManualID",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = manualID;

            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.CommandText = "SELECT CheckID FROM [vn_Check] WHERE Manual_ID=@ManualID";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;

            object obj = access.ExecuteScalar(st);
            if (obj != DBNull.Value && obj != null)
                return obj.ToString();
            else
                return string.Empty;
        }
        /// <summary>
        /// 读取销售单使用的积分
        /// </summary>
        /// <param name="checkID"></param>
        /// <returns></returns>
        public decimal GetCheckIntegralAmount(string checkID)
        {
            // The value is unboxed straight to decimal, which works only if the column comes back
            // as a decimal. A NULL result or no matching row gives 0.
            DataAccess access = new DataAccess();
            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = access.AddParameter("@CheckId",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = checkID;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.CommandText = "SELECT IntegralAmount FROM [vn_Check] WHERE CheckID=@CheckID";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;

            object obj = access.ExecuteScalar(st);
            if (obj != DBNull.Value && obj != null)
                return (decimal)obj;
            else
                return 0.0M;
        }
        /// <summary>
        /// 通过manualID读取销售单使用的积分
        /// </summary>
        /// <param name="manualID"></param>
        /// <returns></returns>
        public decimal GetCheckIntegralAmountByManualID(string manualID)
        {
            // Same as GetCheckIntegralAmount but keyed by Manual_ID in vn_Check. As in
            // GetCheckIDByManualID, when several rows match, which one is read is not fixed.
            DataAccess access = new DataAccess();
            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = access.AddParameter("@ManualID",
                DataAccess.DataType.VarChar);
            dataparams[0].Value = manualID;
            DataAccess.CommandStruct st = new DataAccess.CommandStruct();
            st.CommandText = "SELECT IntegralAmount FROM [vn_Check] WHERE Manual_ID=@ManualID";
            st.CommandType = CommandType.Text;
            st.Parameters = dataparams;

            object obj = access.ExecuteScalar(st);
            if (obj != DBNull.Value && obj != null)
                return (decimal)obj;
            else
                return 0.0M;
        }
        /// <summary>
        /// 更新所有退款码在小票中使用的单据号
        /// </summary>
        /// <param name="checkID"></param>
        /// <param name="dtTokenCoil"></param>
        /// <returns></returns>
        public string UpdateReturnCheckID(string checkID, DataTable dtTokenCoil)
        {
            // Builds one UPDATE per row of dtTokenCoil, setting that row's ReturnCheckID to
            // checkID, and hands the whole list to ExecuteTran in a single call.
            DataAccess access = new DataAccess();
            ArrayList array = new ArrayList();
            StringBuilder strSql = new StringBuilder();
            foreach (DataRow dr in dtTokenCoil.Rows)
            {
                // Clearing the builder on each pass keeps the text to one UPDATE statement instead
                // of appending to the previous row's text.
                strSql.Length = 0;
                strSql.AppendLine("UPDATE TokenCoil SET ReturnCheckID=@CheckID");
                strSql.AppendLine("WHERE TokenCoilID=@TokenCoilID");
                DataAccess.CommandStruct st = new DataAccess.CommandStruct();
                st.CommandText = strSql.ToString();
                st.CommandType = CommandType.Text;
                // Each command gets its own parameter array because all of them are stored in the
                // list and run later. Sharing one array would leave every command holding the last
                // row's TokenCoilID.
                IDataParameter[] dataParams = new IDataParameter[2];
                dataParams[0] = access.AddParameter("@CheckID",
                    DataAccess.DataType.VarChar);
                dataParams[0].Value = checkID;
                dataParams[1] = access.AddParameter("@TokenCoilID",
                    DataAccess.DataType.VarChar);
                // The TokenCoilID is taken from the first column of each row, whatever that column
                // is named.
                dataParams[1].Value = dr[0].ToString();
                st.Parameters = dataParams;
                array.Add(st);
            }
            // With an empty table the list stays empty and no UPDATE is built; the method returns
            // an empty string once ExecuteTran returns.
            access.ExecuteTran(array);
            return "";
        }
        /// <summary>
        /// 获取商品销售启用的积分
        /// </summary>
        /// <param name="dtCheck"></param>
        /// <param name="dtCheckDetail"></param>
        /// <returns></returns>
        public string GetCurrentIntegral(DataTable dtCheck, DataTable dtCheckDetail)
        {
            return "";
        }
    }
}
