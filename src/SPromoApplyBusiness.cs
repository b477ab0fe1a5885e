/*
 * Saves, searches, loads, deletes and approves promotion application records in the SPromoApply
 * table through the DataAccess helper. Both Save overloads read only the first row of the first
 * table in the passed DataSet. The first overload sends parameterised SQL and returns the key from
 * a trailing SELECT. The second copies the DataTable into a temporary table over one manually
 * opened connection and, for new records, draws a bill number and, when a PostFlowBill table
 * exists, seeds approval-flow rows. Find turns a condition table into a filter string for a stored
 * procedure, while AllowPostFlow and Post check and record approval.
 */
using System;
using System.Data;

using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// Every member is static and each call builds its own DataAccess, so no state is kept between
    /// calls.
    /// </summary>
    public class SPromoApplyBusiness
    {
        /// <summary>
        /// Inserts or updates one record from ds.Tables[0].Rows[0] and returns its ID as text, or
        /// "" when the batch's last SELECT yields null or DBNull; a DataSet with no table or no row
        /// throws before any SQL runs.
        /// </summary>
        public static string Save(DataSet ds, bool isModify)
        {
            System.Text.StringBuilder sSQL = new System.Text.StringBuilder();

            // 更新
            if (isModify)
            {
                // The update ends with SELECT @SPromoApplyID, so ExecuteScalar hands back the ID
                // that was passed in even when the WHERE matched no row.
                sSQL.AppendLine("UPDATE SPromoApply");
                sSQL.AppendLine("SET [Subject]=@Subject,Customer_ID=@Customer_ID,Brand=@Brand");
                sSQL.AppendLine(",Category=@Category,BeginDate=@BeginDate,EndDate=@EndDate");
                sSQL.AppendLine(",ContractDiscountRate=@ContractDiscountRate");
                sSQL.AppendLine(",SPromoDiscountRate=@SPromoDiscountRate");
                sSQL.AppendLine(",ActualDiscountRate=@ActualDiscountRate");
                sSQL.AppendLine(",Content=@Content");
                sSQL.AppendLine("WHERE SPromoApplyID=@SPromoApplyID");
                sSQL.AppendLine("SELECT @SPromoApplyID");
            }
            else
            {
                // The insert's key comes from the stored procedure into @MaxBillId, which serves
                // both as the inserted SPromoApplyId and as the scalar result of the batch.
                sSQL.AppendLine("DECLARE @MaxBillId VARCHAR(10)");
                sSQL.AppendLine("EXEC pn_GetMaxBillIdByCustomerID 'A','SPromoApply','SPromoApplyId',@Customer_ID,@MaxBillId OUTPUT");
                sSQL.AppendLine("INSERT INTO SPromoApply (");
                sSQL.AppendLine("SPromoApplyId,[Subject],Customer_ID,Brand,Category,BeginDate,EndDate");
                sSQL.AppendLine(",ContractDiscountRate,SPromoDiscountRate,ActualDiscountRate,Content");
                sSQL.AppendLine(") VALUES (");
                sSQL.AppendLine("@MaxBillId,@Subject,@Customer_ID,@Brand,@Category,@BeginDate,@EndDate");
                sSQL.AppendLine(",@ContractDiscountRate,@SPromoDiscountRate,@ActualDiscountRate,@Content");
                sSQL.AppendLine(")");
                sSQL.AppendLine("SELECT @MaxBillId");
            }
            DataTable dt = ds.Tables[0];
            DataAccess dBAccess = new DataAccess();
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = sSQL.ToString();
            cs.CommandType = CommandType.Text;
            // One set of eleven parameters serves both statements, so every listed column must
            // exist in the row or the indexer throws; the insert uses @Customer_ID both as a
            // column value and as input to the ID procedure.
            cs.Parameters = new IDataParameter[11];
            cs.Parameters[0] = dBAccess.AddParameter("@SPromoApplyID", DataAccess.DataType.VarChar);
            cs.Parameters[0].Value = dt.Rows[0]["SPromoApplyID"];
            cs.Parameters[1] = dBAccess.AddParameter("@Subject", DataAccess.DataType.VarChar);
            cs.Parameters[1].Value = dt.Rows[0]["Subject"];
            cs.Parameters[2] = dBAccess.AddParameter("@Customer_ID", DataAccess.DataType.VarChar);
            cs.Parameters[2].Value = dt.Rows[0]["Customer_ID"];
            cs.Parameters[3] = dBAccess.AddParameter("@Brand", DataAccess.DataType.VarChar);
            cs.Parameters[3].Value = dt.Rows[0]["Brand"];
            cs.Parameters[4] = dBAccess.AddParameter("@Category", DataAccess.DataType.VarChar);
            cs.Parameters[4].Value = dt.Rows[0]["Category"];
            cs.Parameters[5] = dBAccess.AddParameter("@BeginDate", DataAccess.DataType.DateTime);
            cs.Parameters[5].Value = dt.Rows[0]["BeginDate"];
            cs.Parameters[6] = dBAccess.AddParameter("@EndDate", DataAccess.DataType.DateTime);
            cs.Parameters[6].Value = dt.Rows[0]["EndDate"];
            cs.Parameters[7] = dBAccess.AddParameter("@ContractDiscountRate", DataAccess.DataType.Decimal);
            cs.Parameters[7].Value = dt.Rows[0]["ContractDiscountRate"];
            cs.Parameters[8] = dBAccess.AddParameter("@SPromoDiscountRate", DataAccess.DataType.Decimal);
            cs.Parameters[8].Value = dt.Rows[0]["SPromoDiscountRate"];
            cs.Parameters[9] = dBAccess.AddParameter("@ActualDiscountRate", DataAccess.DataType.Decimal);
            cs.Parameters[9].Value = dt.Rows[0]["ActualDiscountRate"];
            cs.Parameters[10] = dBAccess.AddParameter("@Content", DataAccess.DataType.VarChar);
            cs.Parameters[10].Value = dt.Rows[0]["Content"];
            object obj = dBAccess.ExecuteScalar(cs);
            // The DBNull check comes first because casting DBNull to string would throw; any other
            // non-string result would also fail the cast below.
            if (obj == DBNull.Value || obj == null)
                return "";
            return (string)obj;
        }

        /// <summary>
        /// Saves through a temporary copy of the DataTable and returns the bill ID. The connection
        /// is opened manually so the temporary table and the statement that reads it share one
        /// session; a local temp table is visible only on the connection that made it.
        /// </summary>
        public static string Save(DataSet ds, bool isModify,string sPromoApplyID,string userNo)
        {
            // Checked once up front; it decides whether a new bill also gets approval-flow rows.
            bool isPostFlow = GenericBusiness.ExistsTable("PostFlowBill");
            DataAccess dBAccess = new DataAccess();
            dBAccess.ManualConnection = true;
            dBAccess.Open();
            try
            {
                
                string customerID = "";

                // 获取 DataSet 数据
                DataTable dt = ds.Tables[0];
                // Only a new record needs the customer ID, because it feeds the bill-number
                // generator; on modify it stays "".
                if (!isModify)
                {
                    customerID = dt.Rows[0]["Customer_ID"].ToString();
                }

                // 将ds转换为#{TableName}
                string tmpSPromoApplyTableName = dBAccess.DataTableToSqlTmpTable(string.Empty, dt);

                // 保存SQL
                System.Text.StringBuilder sSql = new System.Text.StringBuilder();

                // The update joins the stored row to the temp table by ID and also filters on the
                // sPromoApplyID argument, so the temp row's ID must equal the argument or nothing
                // changes. Operator is overwritten with the saving user.
                if (isModify)
                {
                    sSql.Length = 0;
                    sSql.AppendLine("UPDATE a");
                    sSql.AppendLine("SET [Subject] = b.Subject, Customer_ID = b.Customer_ID, Brand = b.Brand");
                    sSql.AppendLine("    , Category = b.Category, BeginDate = b.BeginDate, EndDate = b.EndDate");
                    sSql.AppendLine("    , ContractDiscountRate = b.ContractDiscountRate");
                    sSql.AppendLine("    , SPromoDiscountRate = b.SPromoDiscountRate");
                    sSql.AppendLine("    , ActualDiscountRate = b.ActualDiscountRate");
                    sSql.AppendLine("    , Content = b.Content, Operator = @UserNo");
                    sSql.AppendLine("FROM SPromoApply a");
                    sSql.AppendFormat("     INNER JOIN {0} b ON a.SPromoApplyID = b.SPromoApplyID \n", tmpSPromoApplyTableName);
                    sSql.AppendLine("WHERE a.SPromoApplyID = @SPromoApplyID");

                }
                else
                {
                    // 单据编号_系统取号
                    sPromoApplyID = GenericBusiness.GetNewBillNo("A", "SPromoApply", "SPromoApplyID", customerID); 


                    // Copies every row of the temp table under the one generated ID, so the
                    // DataTable must also carry a Manual_ID column. Input_Date keeps only today's
                    // date: style 120 yields "yyyy-mm-dd hh:mi:ss", VARCHAR(10) keeps
                    // "yyyy-mm-dd", and the cast back gives that day at 00:00:00.
                    sSql.Length = 0;
                    sSql.AppendLine("INSERT  INTO SPromoApply ( SPromoApplyID, [Subject], Customer_ID, Brand,");
                    sSql.AppendLine("                           Category, BeginDate, EndDate, ContractDiscountRate,");
                    sSql.AppendLine("                           SPromoDiscountRate, ActualDiscountRate, Content,");
                    sSql.AppendLine("                           Operator, Manual_ID, ");
                    sSql.AppendLine("                           Input_Date ");
                    sSql.AppendLine("                           )");
                    sSql.AppendLine("SELECT @SPromoApplyID, [Subject], Customer_ID, Brand,");
                    sSql.AppendLine("       Category, BeginDate, EndDate, ContractDiscountRate,");
                    sSql.AppendLine("       SPromoDiscountRate, ActualDiscountRate, Content,");
                    sSql.AppendLine("       @UserNo, Manual_ID, ");
                    sSql.AppendLine("       CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
                    sSql.AppendLine("FROM " + tmpSPromoApplyTableName);

                    // Order matters here: the list insert reads the PostFlowBill rows written just
                    // before it. Each PostFlowSet row for the module yields one bill row, and each
                    // PostFlowUser of the module then yields one list row per bill row, keyed by
                    // that bill row's ID; with no PostFlowSet row nothing is seeded.
                    if(isPostFlow)
                    {
                        sSql.AppendLine("INSERT INTO PostFlowBill (ModuleID, BillID)");
                        sSql.AppendLine("SELECT A.ModuleID,@SPromoApplyID FROM PostFlowSet A");
                        sSql.AppendLine("WHERE A.ModuleID='SPromoApply'");
                        sSql.AppendLine("ORDER BY A.ModuleID");

                        sSql.AppendLine("INSERT INTO PostFlowBillList (ID, PostUser)");
                        sSql.AppendLine("SELECT A.ID, B.UserNo AS PostUser FROM PostFlowBill A");
                        sSql.AppendLine("INNER JOIN PostFlowUser B ON A.ModuleID = B.ModuleID");
                        sSql.AppendLine("WHERE A.ModuleID='SPromoApply' AND A.BillID=@SPromoApplyID");
                        sSql.AppendLine("ORDER BY A.ModuleID, B.OrderIndex");
                    }
                }

                DataTable ttSpromoApply = ds.Tables[0];
                // dBAccess1 only builds parameter objects; the command itself runs on dBAccess,
                // whose open session holds the temp table.
                DataAccess dBAccess1 = new DataAccess();


                DataAccess.CommandStruct cs;
                cs = new DataAccess.CommandStruct();
                cs.CommandText = sSql.ToString();
                cs.CommandType = CommandType.Text;
                cs.Parameters = new IDataParameter[2];
                cs.Parameters[0] = dBAccess1.AddParameter("@SPromoApplyID", DataAccess.DataType.VarChar);
                cs.Parameters[0].Value = sPromoApplyID;
                cs.Parameters[1] = dBAccess1.AddParameter("@UserNo", DataAccess.DataType.VarChar);
                cs.Parameters[1].Value = userNo;

                // Runs the whole batch on the manually opened connection; any exception is
                // rethrown after the finally block closes it.
                dBAccess.ExecuteNonQuery(cs);
            }
            catch (Exception error)
            {
                // 抛出错误
                throw error;
            }
            finally
            {
                // 关闭
                dBAccess.Close();
                // Resetting ManualConnection returns the helper to per-call connections even when
                // the save failed.
                dBAccess.ManualConnection = false;
            }

            // On modify this is the caller's ID unchanged; on insert it is the newly drawn bill
            // number.
            return sPromoApplyID;
        }

        /// <summary>
        /// Builds a string of " AND ..." clauses from rows with ID and DATA columns; IDs match
        /// case-insensitively and unknown IDs add nothing. A null table or one with no rows gives
        /// "". The clauses reference table aliases a and ct.
        /// </summary>
        private static string GetCondition(DataTable dtFindCondition)
        {
            if (dtFindCondition == null)
                return "";
            System.Text.StringBuilder sbCondition = new System.Text.StringBuilder();
            // 循环对传入条件拼sql
            foreach (DataRow drFindCondition in dtFindCondition.Rows)
            {
                // 根据条件ID判断
                string id = drFindCondition["ID"].ToString().ToLower();
                // Single quotes are doubled because the value is embedded inside a quoted SQL
                // literal. Example: ID "Brand", DATA "O'K" gives " AND a.Brand LIKE '%O''K%'". A
                // DBNull DATA becomes "", so LIKE '%%' matches every non-null value.
                object data = Convert.ToString(drFindCondition["DATA"]).Replace("'", "''");
                switch (id)
                {
                    case "spromoapplyid":
                        sbCondition.AppendFormat(" AND a.SPromoApplyId LIKE '%{0}%'", data);
                        break;
                    case "subject":
                        sbCondition.AppendFormat(" AND a.Subject LIKE '%{0}%'", data);
                        break;
                    // Customer is an exact match, unlike the LIKE searches on the other text
                    // fields.
                    case "customer_id":
                        sbCondition.AppendFormat(" AND a.Customer_ID = '{0}'", data);
                        break;
                    case "brand":
                        sbCondition.AppendFormat(" AND a.Brand LIKE '%{0}%'", data);
                        break;
                    case "category":
                        sbCondition.AppendFormat(" AND a.Category LIKE '%{0}%'", data);
                        break;
                    case "content":
                        sbCondition.AppendFormat(" AND a.Content LIKE '%{0}%'", data);
                        break;
                    case "customerabbrev":
                        sbCondition.AppendFormat(" AND ct.abbrev LIKE '%{0}%'", data);
                        break;
                    // DATEDIFF(DAY, x, date) counts day boundaries crossed, so time of day is
                    // ignored: with x at noon on day D, a BeginDate of 08:00 on D gives 0 and
                    // passes both ">= 0" (on or after) and "<= 0" (on or before).
                    case "begindatebegin":
                        sbCondition.AppendFormat(" AND DATEDIFF(DAY,'{0}',a.BeginDate)>=0", data);
                        break;
                    case "begindateend":
                        sbCondition.AppendFormat(" AND DATEDIFF(DAY,'{0}',a.BeginDate)<=0", data);
                        break;
                    case "enddatebegin":
                        sbCondition.AppendFormat(" AND DATEDIFF(DAY,'{0}',a.EndDate)>=0", data);
                        break;
                    case "enddateend":
                        sbCondition.AppendFormat(" AND DATEDIFF(DAY,'{0}',a.EndDate)<=0", data);
                        break;
                }
            }

            return sbCondition.ToString();
        }

        public static DataTable Find(DataSet dsFindCondition)
        {
            // 获取条件表
            DataTable dtFindCondition = dsFindCondition.Tables[0];

            // 查询
            DataAccess dBAccess = new DataAccess();
            IDataParameter[] parameters =
            {
                dBAccess.AddParameter("@Condition", DataAccess.DataType.VarChar)
            };
            parameters[0].Value = GetCondition(dtFindCondition);
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_SPromoApply_Find";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;

            return dBAccess.ExecuteQueryDataTable(cs);
        }

        /// <summary>
        /// Loads one record by ID and renames the first result table "SPromoApply"; if the
        /// procedure returns no result set, the Tables[0] access throws.
        /// </summary>
        public static DataSet SelectByID(string id)
        {
            DataAccess dBAccess = new DataAccess();
            IDataParameter[] parameters =
            {
                dBAccess.AddParameter("@SPromoApplyID", DataAccess.DataType.VarChar)
            };
            parameters[0].Value = id;
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_SPromoApply_SelectByID";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;

            DataSet ds = dBAccess.ExecuteQueryDataSet(cs);
            ds.Tables[0].TableName = "SPromoApply";

            return ds;
        }

        /// <summary>
        /// Returns the affected-row count that ExecuteNonQuery reports for the delete procedure.
        /// </summary>
        public static int DeleteByID(string id)
        {
            DataAccess dBAccess = new DataAccess();
            IDataParameter[] parameters =
            {
                dBAccess.AddParameter("@SPromoApplyID", DataAccess.DataType.VarChar)
            };
            parameters[0].Value = id;
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_SPromoApply_DeleteByID";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;

            return dBAccess.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// Returns true when no PostFlowBill table exists or the module has no PostFlowSet row,
        /// meaning no flow applies. Otherwise the user must be returned both by the non-final step
        /// query and by the final one.
        /// </summary>
        public static bool AllowPostFlow(string sPromoApplyID, string userNo)
        {
            DataAccess dBAccess = new DataAccess();

            // 审核SQL
            System.Text.StringBuilder sSql = new System.Text.StringBuilder();
            // 流程审核数据记录是否存在
            bool isPostFlow = GenericBusiness.ExistsTable("PostFlowBill");
            // 启用流程审核
            if (isPostFlow)
            {
                if (Common.ToInt(dBAccess.ExecuteScalar("SELECT COUNT(0) FROM PostFlowSet WHERE ModuleID='SPromoApply'")) >= 1)
                {

                    bool is_IsUserPush = false;

                    // Quotes are doubled because both values are formatted straight into the EXEC
                    // text rather than passed as parameters.
                    string billID = Convert.ToString(sPromoApplyID).Replace("'", "''");
                    string postUser = Convert.ToString(userNo).Replace("'", "''");

                    //-----------------非终审审核用户----------------------// 
                    is_IsUserPush = false;
                    DataTable dt_Step = dBAccess.ExecuteQueryDataTable(string.Format("EXEC p_GetPostFlowBillByStep @ModuleID='SPromoApply',@BillID='{0}',@PostUser='{1}',@IsFinal=0", billID, postUser));
                    is_IsUserPush = dt_Step.Rows.Count >= 1;
                    //-------------------终审审核------------------ //
                    if (is_IsUserPush)
                    {
                        // The final-step query runs only after the non-final check returned rows,
                        // so the result is true only when both return at least one row.
                        DataTable dt_Final = dBAccess.ExecuteQueryDataTable(string.Format("EXEC p_GetPostFlowBillByStep @ModuleID='SPromoApply',@BillID='{0}',@PostUser='{1}',@IsFinal=1", billID, postUser));
                        is_IsUserPush = dt_Final.Rows.Count >= 1;
                    }

                    return is_IsUserPush;
                }
            }

            return true;
            
        }

        /// <summary>
        /// Marks the bill approved by userNo with today's date at 00:00:00 and, when the flow table
        /// exists, flags its PostFlowBill rows and the user's PostFlowBillList row as processed. It
        /// does not call AllowPostFlow itself.
        /// </summary>
        public static int Post(string sPromoApplyID, string userNo)
        {
            DataAccess dBAccess = new DataAccess();

            // 审核SQL
            System.Text.StringBuilder sSql = new System.Text.StringBuilder();
            // 流程审核数据记录是否存在
            bool isPostFlow = GenericBusiness.ExistsTable("PostFlowBill");

            sSql.Length = 0;
            sSql.AppendLine("UPDATE SPromoApply");
            sSql.AppendLine("SET Posted = 1, PostUser = @UserNo");
            sSql.AppendLine("    , PostedDate = CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
            sSql.AppendLine("WHERE SPromoApplyID = @SPromoApply");

            // 启用流程审核
            if (isPostFlow)
            {
                // The join to UIModule means the flag is set only when UIModule holds a row for
                // this module.
                sSql.AppendLine("UPDATE PostFlowBill SET Flag = 1");
                sSql.AppendLine("     FROM PostFlowBill A INNER JOIN UIModule B ON A.ModuleID = B.ModuleID");
                sSql.AppendLine("     WHERE B.ModuleID='SPromoApply' AND A.BillID=@SPromoApply");

                // Only the current user's list row is marked; other approvers' rows keep their
                // state.
                sSql.AppendLine("UPDATE PostFlowBillList SET Posted = 1, PostedDate = CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME), IsProcessed = 1");
                sSql.AppendLine("     FROM PostFlowBill A INNER JOIN PostFlowBillList B ON A.ID = B.ID");
                sSql.AppendLine("     WHERE A.ModuleID='SPromoApply' AND A.BillID=@SPromoApply AND B.PostUser=@UserNo");
             }

            // 审核SPromoApply
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.Parameters = new IDataParameter[]
            {
                dBAccess.AddParameter("UserNo", DataAccess.DataType.VarChar),
                dBAccess.AddParameter("SPromoApply", DataAccess.DataType.VarChar)
            };
            // Values are matched by position: index 0 is the user and index 1 the bill ID.
            cs.Parameters[0].Value = userNo;
            cs.Parameters[1].Value = sPromoApplyID;
            cs.CommandText = sSql.ToString();
            cs.CommandType = CommandType.Text;
            // 更新记录数
            int rows = dBAccess.ExecuteNonQuery(cs);
            // The log entry is written after the update whatever row count came back, including
            // zero.
            new GenericBusiness().  WriteLog("服务端", userNo, "智能POS", "审核", "促销申请单", "智能POS",sPromoApplyID, "", "", "");
            return rows; 
        }
    }
}
