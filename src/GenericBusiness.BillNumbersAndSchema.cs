/*
 * Wraps SQL Server calls behind GenericBusiness for bill numbering, SMS text lookup, a customer
 * credit summary, brand rights, schema metadata and print counters. Most methods create their own
 * DataAccess, fill an IDataParameter array by index, wrap it in a CommandStruct, execute it, then
 * read output parameters or the scalar result; GetCustomerCreditData also opens an Enterprise
 * Library connection for a step that needs one connection across two commands. ParseBillTable maps
 * a BusinessModule to a prefix, table and key column for GetBillMaxIdByCustomerID. The three
 * GetMaxID overloads share the same SQL text, the same identifier and literal escaping, and the
 * same next-number arithmetic. No instance state is kept between calls.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using Dorvitec;
using Dorvitec.DB;
using Torvoza.Core;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LorsaTix
{
    public partial class GenericBusiness
    {

        /// <summary>
        /// Calls pn_GetSaleSmsMessage and returns the message text only when the procedure returns
        /// both a non-empty mobile number and a non-null message; every other outcome yields an
        /// empty string. The mobile number is checked first, so mobileNo may hold a real number
        /// while the return value is empty because the message came back null.
        /// </summary>
        [Obsolete("请使用Regentsoft.Sms.dll中的Business.GetSaleSmsMessage")]
        public string GetSaleSmsMessage(string checkID, string manualID, out string mobileNo)
        {
            // An out parameter must be assigned on every path, including the early returns below,
            // so it starts empty.
            mobileNo = string.Empty;
            // Either identifier is enough to query; the database is skipped only when both are
            // null or empty.
            if (string.IsNullOrEmpty(checkID) && string.IsNullOrEmpty(manualID))
                return string.Empty;

            DataAccess dataAccess = new DataAccess();

            // The indexes used below (0 and 1 inputs, 2 message, 3 mobile) depend on this order.
            IDataParameter[] dataParameters = new IDataParameter[]
        {
             dataAccess.AddParameter("@checkID",DataAccess.DataType.AnsiString),
             dataAccess.AddParameter("@manualID",DataAccess.DataType.AnsiString),
             dataAccess.AddParameter("@Message",DataAccess.DataType.AnsiString,1000),
             dataAccess.AddParameter("@MobileNo",DataAccess.DataType.AnsiString,1000),
        };

            dataParameters[0].Value = checkID;
            dataParameters[1].Value = manualID;
            // Output parameter values can only be read from this array after ExecuteNonQuery
            // returns.
            dataParameters[2].Direction = ParameterDirection.Output;
            dataParameters[3].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_GetSaleSmsMessage";
            comm.CommandType = System.Data.CommandType.StoredProcedure;
            comm.Parameters = dataParameters;

            dataAccess.ExecuteNonQuery(comm);




            //回参
            object MobileNo = dataParameters[3].Value;
            // With no mobile number there is no one to send to, so the message is not even read.
            if (MobileNo == DBNull.Value || MobileNo == null)
                return string.Empty;

            mobileNo = MobileNo.ToString();

            if (string.IsNullOrEmpty(mobileNo))
                return string.Empty;

            // The message is read only after a usable mobile number has been confirmed.
            object obj = dataParameters[2].Value;
            if (obj == DBNull.Value || obj == null)
                return string.Empty;

            return obj.ToString();
        }

        /// <summary>
        /// Sends nothing when GetAddVipSmsMessage returns an empty or null message; otherwise
        /// passes its out mobile number and the text to SmsUtils.SendMessage.
        /// </summary>
        [Obsolete("请使用Regentsoft.Sms.dll中的Business.SendAddVipSmsMessage")]
        public void SendAddVipSmsMessage(string vip)
        {
            string moblie;
            string message = GetAddVipSmsMessage(vip, out moblie);

            if (string.IsNullOrEmpty(message))
                return;

            SmsUtils.SendMessage(moblie, message);
        }


        /// <summary>
        /// Because GetSaleSmsMessage returns an empty string whenever the mobile number is missing,
        /// a non-empty message here always comes with a non-empty number.
        /// </summary>
        [Obsolete("请使用Regentsoft.Sms.dll中的Business.SendSaleSmsMessage")]
        public void SendSaleSmsMessage(string checkID, string manualID)
        {
            string moblie;
            string message = GetSaleSmsMessage(checkID, manualID, out moblie);

            if (string.IsNullOrEmpty(message))
                return;

            SmsUtils.SendMessage(moblie, message);
        }

        /// <summary>
        /// 解析单据
        /// </summary>
        /// <param name="businessModule"></param>
        /// <param name="preFix"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private int ParseBillTable(BusinessModule businessModule, out string preFix, out string tableName, out string fieldName)
        {
            // Clearing the outs first means an unmapped module leaves all three empty; the return
            // is 0 for a mapped module and -1 otherwise, and callers test for -1. Some modules
            // share one table and key column and differ only in prefix (ShopAccept1, ShopAccept2
            // and ShopAccept3 all use shopTin with I, J and R). A prefix is not unique either: P
            // is used by ShopStocktake and PdStock1, and D by Delivery12 and Dressing.
            preFix = string.Empty;
            tableName = string.Empty;
            fieldName = string.Empty;


            switch (businessModule)
            {
                case BusinessModule.ShopAccept1:
                    {
                        preFix = "I";
                        tableName = "shopTin";
                        fieldName = "shopTinId";
                        break;
                    }
                case BusinessModule.ShopAccept2:
                    {
                        preFix = "J";
                        tableName = "shopTin";
                        fieldName = "shopTinId";
                        break;
                    }
                // ShopBalance and Balance1 name the same table with different letter case, and
                // they use different prefixes.
                case BusinessModule.ShopBalance:
                    {
                        preFix = "G";
                        tableName = "balance";
                        fieldName = "balanceId";
                        break;
                    }

                case BusinessModule.ShopDelivery:
                    {
                        preFix = "Y";
                        tableName = "shopTout";
                        fieldName = "shopToutId";
                        break;
                    }
                case BusinessModule.ShopReturn:
                    {
                        preFix = "N";
                        tableName = "dealereturn";
                        fieldName = "dealereturnId";
                        break;
                    }
                // GetBillMaxIdByCustomerID overrides this prefix with K or L depending on the
                // customer.
                case BusinessModule.ShopSales:
                    {
                        preFix = "L";
                        tableName = "check";
                        fieldName = "checkId";
                        break;
                    }
                case BusinessModule.ShopStocktake:
                    {
                        preFix = "P";
                        tableName = "pdStock";
                        fieldName = "pdStockId";
                        break;
                    }
                case BusinessModule.ShopOrders:
                    {
                        preFix = "O";
                        tableName = "Orders";
                        fieldName = "orderId";
                        break;
                    }
                case BusinessModule.Pureceipt1:
                    {
                        preFix = "U";
                        tableName = "Pureceipt";
                        fieldName = "PureceiptId";
                        break;
                    }
                case BusinessModule.Pureceipt2:
                    {
                        preFix = "V";
                        tableName = "Pureceipt";
                        fieldName = "PureceiptId";
                        break;
                    }
                case BusinessModule.Pureceipt3:
                    {
                        preFix = "W";
                        tableName = "Pureceipt";
                        fieldName = "PureceiptId";
                        break;
                    }
                case BusinessModule.Balance1:
                    {
                        preFix = "C";
                        tableName = "Balance";
                        fieldName = "BalanceId";
                        break;
                    }
                case BusinessModule.Pureturn:
                    {
                        preFix = "Q";
                        tableName = "Pureturn";
                        fieldName = "PureturnId";
                        break;
                    }
                // Same prefix as ShopStocktake, with the table and column names differing only in
                // letter case.
                case BusinessModule.PdStock1:
                    {
                        preFix = "P";
                        tableName = "PdStock";
                        fieldName = "PdStockId";
                        break;
                    }
                case BusinessModule.Delivery12:
                    {
                        preFix = "D";
                        tableName = "Delivery";
                        fieldName = "DeliveryId";
                        break;
                    }
                case BusinessModule.Delivery3:
                    {
                        preFix = "X";
                        tableName = "Delivery";
                        fieldName = "DeliveryId";
                        break;
                    }
                // Payment and Charges use *_No key columns rather than the *Id pattern of the
                // other modules.
                case BusinessModule.Payment:
                    {
                        preFix = "M";
                        tableName = "Payment";
                        fieldName = "Payment_No";
                        break;
                    }
                case BusinessModule.Charges:
                    {
                        preFix = "F";
                        tableName = "Charges";
                        fieldName = "Charge_No";
                        break;
                    }
                case BusinessModule.ScBackstore:
                    {
                        preFix = "B";
                        tableName = "ScBackstore";
                        fieldName = "BackID";
                        break;
                    }
                case BusinessModule.Renotice:
                    {
                        preFix = "T";
                        tableName = "Renotice";
                        fieldName = "RenoticeID";
                        break;
                    }
                case BusinessModule.ShopReturn2:
                    {
                        preFix = "S";
                        tableName = "dealereturn";
                        fieldName = "dealereturnId";
                        break;
                    }
                case BusinessModule.ShopAccept3:
                    {
                        preFix = "R";
                        tableName = "shopTin";
                        fieldName = "shopTinId";
                        break;
                    }
                case BusinessModule.Dressing:
                    {
                        preFix = "D";
                        tableName = "Dressing";
                        fieldName = "DressingID";
                        break;
                    }

                // Any module without a case, including new enum members, ends up here with empty
                // outs.
                default:
                    return -1;
            }

            return 0;
        }


        /// <summary>
        /// 根据客户编号获取单据最大号
        /// </summary>
        /// <param name="businessModule"></param>
        /// <param name="customer_Id"></param>
        /// <returns></returns>
        public string GetBillMaxIdByCustomerID(BusinessModule businessModule, string customer_Id)
        {
            // Resolves the module to a prefix, table and column, then lets
            // pn_GetMaxBillIdByCustomerID produce the bill id for that customer through a
            // 20-character output parameter.
            string preFix, tableName, fieldName;

            int result = ParseBillTable(businessModule, out preFix, out tableName, out fieldName);

            // An unmapped module returns an empty string without touching the database.
            if (-1 == result)
                return string.Empty;

            // For ShopSales only, the prefix becomes K when CustomerBusiness reports a self
            // customer and L otherwise. The && short-circuit means IsSelfCustomer is called only
            // for ShopSales.
            if (businessModule == BusinessModule.ShopSales && new CustomerBusiness().IsSelfCustomer(customer_Id))
                preFix = "K";
            else if (businessModule == BusinessModule.ShopSales)
                preFix = "L";

            DataAccess dataAccess = new DataAccess();

            // Indexes 0 to 3 are inputs and index 4 is the output, as set below.
            IDataParameter[] dataParameters = new IDataParameter[5]
        {
             dataAccess.AddParameter("@preFix",DataAccess.DataType.AnsiString),
             dataAccess.AddParameter("@tableName",DataAccess.DataType.AnsiString),
             dataAccess.AddParameter("@fieldName",DataAccess.DataType.AnsiString),
             dataAccess.AddParameter("@Customer_ID",DataAccess.DataType.AnsiString),

             dataAccess.AddParameter("@maxBillId",DataAccess.DataType.AnsiString,20),

        };

            dataParameters[0].Value = preFix;
            dataParameters[1].Value = tableName;
            dataParameters[2].Value = fieldName;
            dataParameters[3].Value = customer_Id;

            // The output is capped at 20 characters by the size given when the parameter was
            // created.
            dataParameters[4].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_GetMaxBillIdByCustomerID";
            comm.CommandType = System.Data.CommandType.StoredProcedure;
            comm.Parameters = dataParameters;

            dataAccess.ExecuteNonQuery(comm);

            // A procedure that leaves @maxBillId unset yields DBNull, which is turned into an
            // empty string.
            object obj = dataParameters[4].Value;
            if (obj == DBNull.Value || obj == null)
                return string.Empty;

            return obj.ToString();


        }


        /// <summary>
        /// Runs pn_GetVersion for the given id and returns the first column of the first row as
        /// text, or an empty string when there is no row or the value is NULL.
        /// </summary>
        public string GetVersion(int id)
        {
            DataAccess dataAccess = new DataAccess();

            IDataParameter[] dataParameters = new IDataParameter[]
        {
            dataAccess.AddParameter("@ID",DataAccess.DataType.Int),
        };

            dataParameters[0].Value = id;

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = "pn_GetVersion";
            commandStruct.CommandType = System.Data.CommandType.StoredProcedure;
            commandStruct.Parameters = dataParameters;

            object result = dataAccess.ExecuteScalar(commandStruct);
            if (result == DBNull.Value || result == null)
                return string.Empty;

            return result.ToString();
        }



        public System.Data.DataSet GetBrandByCustomer(string customerID)
        {
            System.Text.StringBuilder commandText = new StringBuilder();
            commandText.AppendLine("IF EXISTS (SELECT * FROM CustBrand WHERE Customer_ID=@Customer_ID AND Brand='全部')");
            commandText.AppendLine("SELECT Brand FROM DictBrand");
            commandText.AppendLine("ELSE");
            commandText.AppendLine("SELECT Brand FROM CustBrand WHERE Customer_ID=@Customer_ID");


            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();

            commandStruct.CommandText = commandText.ToString();
            commandStruct.CommandType = System.Data.CommandType.Text;

            // One parameter serves both references to @Customer_ID in the batch.
            commandStruct.Parameters = new IDataParameter[1];
            commandStruct.Parameters[0] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
            commandStruct.Parameters[0].Value = customerID;

            return dataAccess.ExecuteQueryDataSet(commandStruct);
        }

        /// <summary>
        /// 获取指定列的长度、小数位
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public System.Data.DataSet GetSomeColumnLengthData(string tableName)
        {
            // Returns whatever result sets pn_GetSomeColumnLength produces for the table name;
            // their shape is defined by the procedure.
            System.Text.StringBuilder commandText = new StringBuilder();

            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();

            commandStruct.CommandText = "pn_GetSomeColumnLength";
            commandStruct.CommandType = System.Data.CommandType.StoredProcedure;

            commandStruct.Parameters = new IDataParameter[1];
            commandStruct.Parameters[0] = dataAccess.AddParameter("@TableName", DataAccess.DataType.AnsiString);
            commandStruct.Parameters[0].Value = tableName;

            return dataAccess.ExecuteQueryDataSet(commandStruct);
        }

        /// <summary>
        /// 获取客户的授信查询
        /// </summary>
        /// <param name="customer_ID">客户ID</param>
        /// <param name="date">计算日期</param>
        /// <returns></returns>
        public static System.Data.DataSet GetCustomerCreditData(string customer_ID, DateTime date)
        {
            // Builds a one-row credit summary for a customer as of date. It uses the latest
            // HReceivable snapshot as the opening balance, then sums activity after that snapshot:
            // amounts from pn_GetCustomerHappenAmount, payments received, goods that take up
            // credit, and the audited credit limit. The DataAccess-based queries each run as
            // separate commands, while the procedure and the SUM over its result share one
            // Enterprise Library connection.
            DataAccess dataAccess = new DataAccess();
            DateTime beginDate = DateTime.MinValue; // 年初计算日期
            decimal beginAmount = 0.0M; // 年初余额
            decimal happenAmount = 0.0M; // 本年发生金额
            decimal receivedAmount = 0.0M; // 本年入账金额
            int takeUpQuantity = 0; // 占用授信件数
            decimal takeUpAmount = 0.0M; // 占用授信金额
            decimal creditAmount = 0.0M; // 单据审核通过的授信信用额
            DataTable table;
            DataSet ds;

            System.Text.StringBuilder sql1 = new StringBuilder();
            // TOP 1 with ORDER BY SaveDate DESC picks the most recent snapshot. When none exists,
            // no assignment happens and both outputs come back unset.
            sql1.AppendLine("SELECT TOP 1 @BeginDate=SaveDate,@BeginAmount=Amount FROM HReceivable");
            sql1.AppendLine("WHERE Customer_ID=@Customer_ID ORDER BY SaveDate DESC");

            IDataParameter[] param1 = new IDataParameter[3];
            param1[0] = dataAccess.AddParameter("@BeginDate", DataAccess.DataType.DateTime, 50);
            param1[0].Direction = ParameterDirection.Output;
            param1[1] = dataAccess.AddParameter("@BeginAmount", DataAccess.DataType.Money, 16);
            param1[1].Direction = ParameterDirection.Output;
            param1[2] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
            param1[2].Value = customer_ID;
            DataAccess.CommandStruct command1 = new DataAccess.CommandStruct();
            command1.CommandText = sql1.ToString();
            command1.CommandType = CommandType.Text;
            command1.Parameters = param1;
            dataAccess.ExecuteNonQuery(command1);
            beginDate = Common.ToDateTime(param1[0].Value);
            beginAmount = Common.ToDecimal(param1[1].Value);

            // DateTime.MinValue (year 1) is below the SQL Server datetime range, which starts in
            // 1753. Replacing it with 1900-01-01 keeps @BeginDate usable in the queries below and
            // makes the window cover all history.
            if (beginDate == DateTime.MinValue)
                beginDate = new DateTime(1900, 1, 1);

            // The procedure fills the table named here, and the SUM that follows reads it. Both
            // run on the one open connection cn, and must run in this order.
            string tempTable = DatabaseService.NewTempTableName();
            Database db = DatabaseService.NewDatabase();

            using (DbConnection cn = db.CreateConnection())
            {
                cn.Open();

                using (DbCommand cmd = db.GetStoredProcCommand("pn_GetCustomerHappenAmount"))
                {
                    db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customer_ID);
                    // The window starts the day after the snapshot, so activity on the snapshot
                    // day is left to the snapshot (snapshot on day N, start on day N+1).
                    // DbType.Date drops any time part.
                    db.AddInParameter(cmd, "StartDate", DbType.Date, beginDate.Date.AddDays(1));
                    db.AddInParameter(cmd, "EndDate", DbType.Date, date);
                    db.AddInParameter(cmd, "DataTable", DbType.AnsiString, tempTable);
                    // HavePayment is passed as false. Payments are summed separately below from
                    // the Payment table.
                    db.AddInParameter(cmd, "HavePayment", DbType.Boolean, false);
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }

                StringBuilder sql21 = new StringBuilder();
                // 本年发生
                sql21.AppendFormat("SELECT CONVERT(DEC(12,2),SUM(ReceiveType*Amount)) FROM [{0}]", tempTable);
                using (DbCommand cmd = db.GetSqlStringCommand(sql21.ToString()))
                {
                    cmd.Connection = cn;
                    happenAmount = ConvertService.ConvertToDecimal(cmd.ExecuteScalar());
                }
            }

            // 本年入账
            StringBuilder sql22 = new StringBuilder();
            // The window is open at the start and closed at the end: Received_Date must be after
            // the snapshot datetime and on or before date.
            sql22.AppendLine("SELECT @Amount=SUM(Amount) FROM Payment");
            sql22.AppendLine("WHERE Customer_ID=@Customer_ID");
            sql22.AppendLine("AND Received_Date<=@EndDate");
            sql22.AppendLine("AND Received_Date>@BeginDate");

            IDataParameter[] param22 = new IDataParameter[4];
            param22[0] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Money, 16);
            param22[0].Direction = ParameterDirection.Output;
            param22[1] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
            param22[1].Value = customer_ID;
            param22[2] = dataAccess.AddParameter("@EndDate", DataAccess.DataType.DateTime);
            param22[2].Value = date;
            param22[3] = dataAccess.AddParameter("@BeginDate", DataAccess.DataType.DateTime);
            param22[3].Value = beginDate;
            DataAccess.CommandStruct command22 = new DataAccess.CommandStruct();
            command22.CommandText = sql22.ToString();
            command22.CommandType = CommandType.Text;
            command22.Parameters = param22;
            dataAccess.ExecuteNonQuery(command22);
            receivedAmount = Common.ToDecimal(param22[0].Value);

            // 占用授信
            StringBuilder sql23 = new StringBuilder();
            // Credit is taken up by two disjoint sources combined with UNION ALL: unflagged
            // sortings not yet referenced by any of this customer's deliveries, and unposted
            // deliveries. Each row contributes Quantity and UnitPrice*Quantity.
            sql23.AppendLine("SELECT @Quantity=SUM(Quantity),@Amount=SUM(Amount) FROM (");
            sql23.AppendLine("SELECT Quantity, UnitPrice*Quantity AS Amount");
            sql23.AppendLine("FROM Sorting A");
            sql23.AppendLine("INNER JOIN SortingGoods B ON A.SortingID=B.SortingID");
            sql23.AppendLine("WHERE A.Customer_ID=@Customer_ID AND ISNULL(A.Flag,0)=0");
            sql23.AppendLine("AND A.Sorting_Date<=@EndDate");
            sql23.AppendLine("AND A.Sorting_Date>@BeginDate");
            // Sortings that already have a delivery are left out so their goods are not counted
            // again through the delivery branch.
            sql23.AppendLine("AND A.SortingID NOT IN (");
            sql23.AppendLine("SELECT SortingID FROM Delivery");
            sql23.AppendLine("WHERE Customer_ID=@Customer_ID");
            sql23.AppendLine(") UNION ALL");
            sql23.AppendLine("SELECT Quantity,UnitPrice*Quantity AS Amount FROM Delivery C");
            sql23.AppendLine("INNER JOIN DeliveryGoods D ON C.DeliveryID=D.DeliveryID");
            sql23.AppendLine("WHERE C.Customer_ID=@Customer_ID AND ISNULL(C.Posted,0)=0");
            sql23.AppendLine("AND C.Delivery_Date<=@EndDate");
            sql23.AppendLine("AND C.Delivery_Date>@BeginDate");
            sql23.AppendLine(") X");

            IDataParameter[] param23 = new IDataParameter[5];
            param23[0] = dataAccess.AddParameter("@Quantity", DataAccess.DataType.Int, 4);
            param23[0].Direction = ParameterDirection.Output;
            param23[1] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Money, 16);
            param23[1].Direction = ParameterDirection.Output;
            param23[2] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
            param23[2].Value = customer_ID;
            param23[3] = dataAccess.AddParameter("@EndDate", DataAccess.DataType.DateTime);
            param23[3].Value = date;
            param23[4] = dataAccess.AddParameter("@BeginDate", DataAccess.DataType.DateTime);
            param23[4].Value = beginDate;
            DataAccess.CommandStruct command23 = new DataAccess.CommandStruct();
            command23.CommandText = sql23.ToString();
            command23.CommandType = CommandType.Text;
            command23.Parameters = param23;
            dataAccess.ExecuteNonQuery(command23);
            takeUpQuantity = Common.ToInt(param23[0].Value);
            takeUpAmount = Common.ToDecimal(param23[1].Value);

            // 授信金额
            StringBuilder sql24 = new StringBuilder();
            // The credit limit is summed over all vCreditAudit rows for the customer with no date
            // filter, unlike the other figures.
            sql24.AppendLine("SELECT @Amount=SUM(A.Credit) FROM vCreditAudit A");
            sql24.AppendLine("WHERE A.Customer_ID=@Customer_ID");

            IDataParameter[] param24 = new IDataParameter[2];
            param24[0] = dataAccess.AddParameter("@Amount", DataAccess.DataType.Money, 16);
            param24[0].Direction = ParameterDirection.Output;
            param24[1] = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString);
            param24[1].Value = customer_ID;
            DataAccess.CommandStruct command24 = new DataAccess.CommandStruct();
            command24.CommandText = sql24.ToString();
            command24.CommandType = CommandType.Text;
            command24.Parameters = param24;
            dataAccess.ExecuteNonQuery(command24);
            creditAmount = Common.ToDecimal(param24[0].Value);

            // Column order must match the argument order of Rows.Add, because values are placed by
            // position.
            table = new DataTable();
            table.Columns.Add("BeginAmount", typeof(decimal));
            table.Columns.Add("HappenAmount", typeof(decimal));
            table.Columns.Add("ReceivedAmount", typeof(decimal));
            table.Columns.Add("ReadyTakeUpQuantity", typeof(int));
            table.Columns.Add("ReadyTakeUpAmount", typeof(decimal));
            table.Columns.Add("CreditAmount", typeof(decimal));
            table.Rows.Add(beginAmount, happenAmount, receivedAmount,
                 takeUpQuantity, takeUpAmount, creditAmount);

            ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        public static bool ExistsAllRightForBrand(string userNo, bool editRight, out string rightBrandTableName)
        {
            string sql1 = "IF EXISTS (SELECT * FROM {0} WHERE UserNo=@UserNo AND Brand=@All)";
            StringBuilder jointSql = new StringBuilder();

            // RightBrandEdit is used only when edit rights are requested and that table exists; in
            // every other case RightBrand is checked.
            if (editRight && ExistsTable("RightBrandEdit"))
            {
                // The table name comes only from the two constants, never from caller input.
                jointSql.AppendFormat(sql1, "RightBrandEdit");
                rightBrandTableName = "RightBrandEdit";
            }
            else
            {
                jointSql.AppendFormat(sql1, "RightBrand");
                rightBrandTableName = "RightBrand";
            }
            jointSql.AppendLine("SET @Exists = 1");

            DataAccess dataAccess = new DataAccess();

            IDataParameter[] param = new IDataParameter[3];
            param[0] = dataAccess.AddParameter("@UserNo", DataAccess.DataType.AnsiString);
            param[0].Value = userNo;
            param[1] = dataAccess.AddParameter("@All", DataAccess.DataType.AnsiString);
            param[1].Value = "全部";
            param[2] = dataAccess.AddParameter("@Exists", DataAccess.DataType.Int, 4);
            param[2].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = jointSql.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = param;

            dataAccess.ExecuteNonQuery(command);

            return Common.ToBool(param[2].Value);
        }

        /// <summary>
        /// Creates a fresh GenericBusiness for each call and asks IsExistObject about the name with
        /// the "IsUserTable" property.
        /// </summary>
        public static bool ExistsTable(string tableName)
        {
            return new GenericBusiness().IsExistObject(tableName, "IsUserTable");
        }

        /// <summary>
        /// 判断列是否存在于指定表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool IsExistsTableColumn(string tableName, string columnName)
        {
            // OBJECT_ID with N'U' resolves only user tables. An unknown table or a non-table
            // object gives NULL, so the count is 0 and the method returns false.
            StringBuilder sql = new StringBuilder();
            int result = 0;
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct command = new DataAccess.CommandStruct();

            sql.AppendLine("SELECT COUNT(*) ");
            sql.AppendLine("FROM    sys.columns");
            sql.AppendLine("WHERE   name = @ColumnName");
            sql.AppendLine("        AND object_id = OBJECT_ID(@TableName, N'U')");

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@ColumnName", DataAccess.DataType.AnsiString);
            parameters[0].Value = columnName;
            parameters[1] = dataAccess.AddParameter("@TableName", DataAccess.DataType.AnsiString);
            parameters[1].Value = tableName;

            command.CommandText = sql.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parameters;

            object obj = dataAccess.ExecuteScalar(command);
            if (obj != null && obj != DBNull.Value)
            {
                // If the scalar cannot be parsed, result stays 0, which also gives false.
                int.TryParse(obj.ToString(), out result);
            }

            return result >= 1;
        }

        /// <summary>
        /// 根据列名获取小数位数
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static int GetFieldScale(string tableName, string fieldName)
        {
            // Reads syscolumns.scale for the column. When no row matches, the scalar is null and 0
            // is returned, the same value as a column with no decimal places.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT scale FROM syscolumns");
            sql.AppendLine("WHERE name=@name AND id=OBJECT_ID(@tablename)");

            DataAccess dataAccess = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@name", DataAccess.DataType.AnsiString);
            parameters[0].Value = fieldName;
            parameters[1] = dataAccess.AddParameter("@tablename", DataAccess.DataType.AnsiString);
            parameters[1].Value = tableName;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = sql.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parameters;

            object obj = dataAccess.ExecuteScalar(command);
            if (obj == DBNull.Value || obj == null) return 0;
            return (int)obj;
        }

        /// <summary>
        /// Doubles any closing bracket so the name stays one identifier inside [ ] (a]b becomes
        /// a]]b); null becomes an empty string.
        /// </summary>
        private static string QuoteSqlIdentifier(string name)
        {
            return name == null ? string.Empty : name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal (O'Neil becomes
        /// O''Neil); null becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取最大单据号
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="prefix"></param>
        /// <param name="digit"></param>
        /// <returns></returns>
        public static string GetMaxID(string tableName, string columnName, string prefix, int digit)
        {
            // Returns the next id after the largest existing value that starts with prefix. The
            // last digit characters are parsed, incremented and left-padded with zeros. For
            // example, prefix L with digit 4 and a stored maximum of L0041 gives 41+1 = 42, then
            // L0042; with no match it gives L0001. MAX compares strings, so the result depends on
            // ids of equal width. PadLeft never truncates, so 9999+1 gives L10000, one digit
            // longer than digit. Existing ids must be at least digit characters long for
            // Substring.
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT MAX([{0}]) FROM [{1}]", QuoteSqlIdentifier(columnName), QuoteSqlIdentifier(tableName));
            // LIKE 'prefix%' limits the MAX to ids that begin with this prefix.
            sql.AppendFormat("WHERE [{0}] LIKE '{1}%'", QuoteSqlIdentifier(columnName), EscapeSqlLiteral(prefix));

            DataAccess dataAccess = new DataAccess();

            string result = Common.ToString(dataAccess.ExecuteScalar(sql.ToString()));
            if (string.IsNullOrEmpty(result))
                result = prefix + "1".PadLeft(digit, '0');
            else
            {
                int v = Common.ToInt(result.Substring(result.Length - digit)) + 1;
                result = prefix + v.ToString().PadLeft(digit, '0');
            }

            return result;
        }
        /// <summary>
        /// Same query and arithmetic as the overload above, but run through da.NewCommand on the
        /// caller's connection and transaction, so the MAX includes rows written earlier in that
        /// transaction.
        /// </summary>
        public static string GetMaxID(DataAccess da, IDbTransaction tran, string tableName, string columnName, string prefix, int digit)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT MAX([{0}]) FROM [{1}]", QuoteSqlIdentifier(columnName), QuoteSqlIdentifier(tableName));
            sql.AppendFormat("WHERE [{0}] LIKE '{1}%'", QuoteSqlIdentifier(columnName), EscapeSqlLiteral(prefix));

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = sql.ToString();
            command.CommandType = CommandType.Text;
            string result = Common.ToString(da.NewCommand(command, da.Connection, tran).ExecuteScalar());
            if (string.IsNullOrEmpty(result))
                result = prefix + "1".PadLeft(digit, '0');
            else
            {
                int v = Common.ToInt(result.Substring(result.Length - digit)) + 1;
                result = prefix + v.ToString().PadLeft(digit, '0');
            }
            return result;
        }
        /// <summary>
        /// The Enterprise Library variant takes its connection from tran.Connection, so tran must
        /// be non-null and its connection open. The command runs inside that transaction.
        /// </summary>
        public static string GetMaxID(Database db, DbTransaction tran, string tableName, string columnName, string prefix, int digit)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT MAX([{0}]) FROM [{1}]", QuoteSqlIdentifier(columnName), QuoteSqlIdentifier(tableName));
            sql.AppendFormat("WHERE [{0}] LIKE '{1}%'", QuoteSqlIdentifier(columnName), EscapeSqlLiteral(prefix));

            DbCommand cmd = db.GetSqlStringCommand(sql.ToString());
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;
            string result = Common.ToString(cmd.ExecuteScalar());
            if (string.IsNullOrEmpty(result))
                result = prefix + "1".PadLeft(digit, '0');
            else
            {
                int v = Common.ToInt(result.Substring(result.Length - digit)) + 1;
                result = prefix + v.ToString().PadLeft(digit, '0');
            }
            return result;
        }

        /// <summary>
        /// 单据打印
        /// </summary>
        /// <param name="billType">单据类型</param>
        /// <param name="billNo">单据号码</param>
        public void BillPrint(string billType, string billNo)
        {
            // Keeps one BillPrint row per BillType and BillNo and counts prints. The first call
            // inserts Quantity 1, and each later call adds 1, with ISNULL treating a NULL count as
            // 0, so a bill printed three times holds 3.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("IF NOT EXISTS(SELECT * FROM BillPrint");
            sql.AppendLine("WHERE BillType=@BillType AND BillNo=@BillNo)");
            sql.AppendLine("INSERT INTO BillPrint(BillType,BillNo,Quantity)");
            sql.AppendLine("VALUES(@BillType,@BillNo,1)");
            sql.AppendLine("ELSE");
            sql.AppendLine("UPDATE BillPrint SET Quantity=ISNULL(Quantity,0)+1");
            sql.AppendLine("WHERE BillType=@BillType AND BillNo=@BillNo");

            DataAccess dataAccess = new DataAccess();

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = sql.ToString();
            command.CommandType = (System.Data.CommandType.Text);

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@BillType", DataAccess.DataType.AnsiString);
            parameters[0].Value = billType;
            parameters[1] = dataAccess.AddParameter("@BillNo", DataAccess.DataType.AnsiString);
            parameters[1].Value = billNo;
            command.Parameters = parameters;

            dataAccess.ExecuteNonQuery(command);
        }

        /// <summary>
        /// 获取单据打印次数
        /// </summary>
        /// <param name="billType"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        public int GetBillPrintQuantity(string billType, string billNo)
        {
            // Reads the stored print count for one bill. The scalar goes through Common.ToInt,
            // including the null result when the bill has never been printed.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT Quantity FROM BillPrint");
            sql.AppendLine("WHERE BillType=@BillType AND BillNo=@BillNo");

            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = sql.ToString();
            command.CommandType = (System.Data.CommandType.Text);

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@BillType", DataAccess.DataType.AnsiString);
            parameters[0].Value = billType;
            parameters[1] = dataAccess.AddParameter("@BillNo", DataAccess.DataType.AnsiString);
            parameters[1].Value = billNo;
            command.Parameters = parameters;

            return Common.ToInt(dataAccess.ExecuteScalar(command));
        }

        /// <summary>
        /// 获取字段长度
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">字段名</param>
        /// <returns></returns>
        public static int GetFieldLength(string tableName, string fieldName)
        {
            // syscolumns.length is the storage size in bytes, not characters, so an nvarchar(20)
            // column reports 40 while a varchar(20) column reports 20.
            DataAccess dataAccess = new DataAccess();

            StringBuilder sqlstr = new StringBuilder();
            sqlstr.AppendLine("SELECT [Length] FROM syscolumns");
            sqlstr.AppendLine("WHERE id=OBJECT_ID(@TableName) AND name= @FieldName");

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandType = System.Data.CommandType.Text;
            command.CommandText = sqlstr.ToString();
            command.Parameters = new IDataParameter[2];
            command.Parameters[0] = dataAccess.AddParameter("@TableName", DataAccess.DataType.AnsiString);
            command.Parameters[0].Value = tableName;
            command.Parameters[1] = dataAccess.AddParameter("@FieldName", DataAccess.DataType.AnsiString);
            command.Parameters[1].Value = fieldName;

            return Common.ToInt(dataAccess.ExecuteScalar(command));
        }

        /// <summary>
        /// 得到表 字段的 长度
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">字段名</param>
        /// <returns></returns>
        public static int GetBillGoodsIDLength(string tableName, string fieldName)
        {
            // Returns exactly what GetFieldLength returns for the same table and column.
            return GetFieldLength(tableName, fieldName);
        }

        /// <summary>
        /// 生成新的单号
        /// </summary>
        /// <param name="pre">字母前缀</param>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">列名</param>
        /// <param name="customer_ID">客户编号</param>
        /// <returns></returns>
        public static string GetNewBillNo(string pre, string tableName, string fieldName, string customer_ID)
        {
            // Calls the same pn_GetMaxBillIdByCustomerID procedure as GetBillMaxIdByCustomerID,
            // but the caller supplies the prefix, table and column directly, and the output allows
            // 50 characters instead of 20.
            DataAccess dataAccess = new DataAccess();

            IDataParameter[] prams = new IDataParameter[5]
            {
                dataAccess.AddParameter("@PreFix", DataAccess.DataType.AnsiString),
                dataAccess.AddParameter("@TableName", DataAccess.DataType.AnsiString),
                dataAccess.AddParameter("@FieldName", DataAccess.DataType.AnsiString),
                dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString),
                dataAccess.AddParameter("@MaxBillId", DataAccess.DataType.AnsiString, 50,ParameterDirection.Output)
            };
            prams[0].Value = pre;
            prams[1].Value = tableName;
            prams[2].Value = fieldName;
            prams[3].Value = customer_ID;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetMaxBillIdByCustomerID";
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters = prams;
            dataAccess.ExecuteNonQuery(command);

            // The output value is converted with ToString directly, with no DBNull or null check
            // as in GetBillMaxIdByCustomerID.
            return prams[4].Value.ToString();
        }
    }
}
