/*
 * Reads, searches, saves, deletes and posts VIP top-up records in the VipAddValue table through
 * the DataAccess helper, returning reads as DataSets. Find hands a condition table to
 * GetWherString, which turns known ID/DATA rows into a WHERE clause and a matching parameter list.
 * Save, DeleteByID, Post and PostForZensaTo each run inside a transaction on a manually held
 * connection. Each of them writes an operation log through GenericBusiness before Commit, rolls
 * back on any exception and always closes the connection in finally. PostForZensaTo posts the
 * record and also inserts a matching charge row into ChargesEx in the same command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// VIP充值
    /// </summary>
    public class VipAddValue
    {
        /// <summary>
        /// Returns every VipAddValue row, unfiltered and unjoined, as the single table
        /// "VipAddValue" inside a DataSet of the same name.
        /// </summary>
        public static DataSet SelectAll()
        {
            DataAccess da = new DataAccess();
            DataSet ds = new DataSet("VipAddValue");

            // A copy of the query result is added rather than the table itself, so Tables.Add does
            // not depend on whether the returned table already belongs to another DataSet, which
            // would make the add throw.
            DataTable dt = da.ExecuteQueryDataTable("SELECT * FROM VipAddValue a").Copy();
            dt.TableName = "VipAddValue";
            ds.Tables.Add(dt);

            return ds;
        }


        /// <summary>
        /// Loads one record by its exact ID, widened with its VIP card row, customer details and
        /// the user names of the operator and the posting user.
        /// </summary>
        public static DataSet SelectByID(string vipAddValueID)
        {
            DataAccess da = new DataAccess();
            DataSet ds = new DataSet("VipAddValue");

            StringBuilder strSQL = new StringBuilder();

            IDataParameter[] parameters = new IDataParameter[1];            
            // The ID goes in as a VarChar parameter, so the value is never spliced into the SQL
            // text.
            parameters[0] = da.AddParameter("@VipAddValueID", DataAccess.DataType.VarChar);
            parameters[0].Value = vipAddValueID;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            strSQL.Length = 0;
            strSQL.AppendLine("SELECT a.*, v.*, ro.UserName AS OperatorName, rp.UserName AS PostUserName,ct.Abbrev CustomerAbbrev");
            strSQL.AppendLine(",ct.Address CustomerAddress,ct.Tel1 CustomerTel1,ct.Tel2 CustomerTel2,ct.Customer_Na");
            strSQL.AppendLine("FROM VipAddValue a");
            // The INNER JOIN means a record whose VIP has no CustomerVIP row comes back as an
            // empty table, even though the record exists.
            strSQL.AppendLine("     INNER JOIN CustomerVIP v on v.VIP = a.VIP");
            // The customer and both user joins are LEFT joins, so a missing customer or user still
            // returns the record, with nulls in those columns.
            strSQL.AppendLine("     LEFT JOIN Customer ct on a.Customer_ID = ct.Customer_ID");
            // [Right] is bracketed because RIGHT is an SQL keyword; the table is joined twice
            // under the aliases ro and rp to resolve the Operator and PostUser numbers separately.
            strSQL.AppendLine("     LEFT JOIN [Right] ro ON ro.UserNo = a.Operator");
            strSQL.AppendLine("     LEFT JOIN [Right] rp ON rp.UserNo = a.PostUser");
            // An unknown ID still yields a table with its columns but no rows.
            strSQL.AppendLine("WHERE a.VipAddValueID = @VipAddValueID");
            cs.CommandText = strSQL.ToString();

            DataTable dt = da.ExecuteQueryDataTable(cs).Copy();
            dt.TableName = "VipAddValue";
            ds.Tables.Add(dt);

            return ds;
        }


        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="dsFindCondition"></param>
        /// <returns></returns>
        public static DataSet Find(DataSet dsFindCondition)
        {
            // listPs and da are filled by GetWherString through ref, so each parameter it creates
            // belongs to the same DataAccess that runs the query.
            StringBuilder strFind = new StringBuilder();
            List<IDataParameter> listPs = new List<IDataParameter>();
            DataAccess da = new DataAccess();

            string wherePart = "";
            // With a null condition set, wherePart stays empty and the query returns every record.
            if (dsFindCondition != null)
            {
                // Only the first table of the condition set is read; any further tables are
                // ignored.
                DataTable dt = dsFindCondition.Tables[0];
                wherePart = GetWherString(dt, ref listPs, ref da);
            }

            // Only a.* is selected, but the two [Right] joins stay because the operatorname and
            // postusername conditions filter on ro.UserName and rp.UserName.
            strFind.AppendLine("SELECT   a.*");
            strFind.AppendLine("FROM     VipAddValue a");
            strFind.AppendLine("         LEFT JOIN [Right] ro ON ro.UserNo = a.Operator");
            strFind.AppendLine("         LEFT JOIN [Right] rp ON rp.UserNo = a.PostUser");
            strFind.AppendLine(wherePart);

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();

            cs.CommandText = strFind.ToString();
            cs.Parameters = listPs.ToArray();
            cs.CommandType = CommandType.Text;

            // The result comes back exactly as ExecuteQueryDataSet builds it, without the renaming
            // to "VipAddValue" that SelectAll and SelectByID apply.
            return da.ExecuteQueryDataSet(cs);
        }

        

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="isModify"></param>
        public static string Save(DataSet ds, bool isModify, string vipAddValueID, string userNo)
        {
            // Saves the first table of ds either as an update of the record vipAddValueID or as a
            // new record under a freshly generated ID, and returns the ID that was used.
            DataAccess da = new DataAccess();
            // isSavedTransaction becomes true only once BeginTransaction has returned, so the
            // catch block never calls Rollback on a null dbTrans.
            bool isSavedTransaction = false;
            IDbTransaction dbTrans = null;
            
            try
            {
                da.ManualConnection = true;
                
                // AcceptChanges marks every row as unchanged before the table is copied; the rows
                // themselves are sent to the temp table whatever their previous row state.
                ds.AcceptChanges();
                // The rows of ds.Tables[0] are copied into a server-side table whose name comes
                // back here, so the UPDATE or INSERT can read them with plain SQL.
                string strTableName = da.DataTableToSqlTmpTable(string.Empty, ds.Tables[0]);

                StringBuilder sb = new StringBuilder();
                if (isModify)
                {
                    sb.Length = 0;
                    // The update joins the stored record to the temp table by VipAddValueID and
                    // also filters on @VipAddValueID, so only the record named by the argument is
                    // changed even if the temp table holds other rows.
                    sb.AppendLine("UPDATE  a");
                    sb.AppendLine("SET     VipAddValue_Date = b.VipAddValue_Date , Manual_ID = b.Manual_ID, VIP = b.VIP,");
                    sb.AppendLine("        Payment = b.Payment, Amount = b.Amount, Operator = b.Operator, Remark = b.Remark, Discount = b.Discount, PayAmount = b.PayAmount");
                    sb.AppendLine("         ,Customer_ID=b.Customer_ID");
                    sb.AppendLine("FROM    VipAddValue a");
                    sb.AppendFormat("      INNER JOIN [{0}] b ON a.VipAddValueID = b.VipAddValueID \n", strTableName);
                    sb.AppendLine("WHERE   a.VipAddValueID = @VipAddValueID");
                }
                else
                {                   
                    // A new record gets its number from GetNewBillNo with prefix "V" on
                    // VipAddValue.VipAddValueID, and the same variable is returned at the end.
                    vipAddValueID = GenericBusiness.GetNewBillNo("V", "VipAddValue", "VipAddValueID", "");
                    sb.Length = 0;
                    sb.AppendLine("INSERT INTO VipAddValue ( VipAddValueID, VipAddValue_Date, Manual_ID, VIP,");
                    sb.AppendLine("                           Payment, Amount, Operator, ");
                    sb.AppendLine("                           Remark, Discount, PayAmount, ");
                    sb.AppendLine("                           Input_Date,Customer_ID )");
                    // Every row of the temp table is inserted under this one @VipAddValueID.
                    sb.AppendLine("     SELECT @VipAddValueID, VipAddValue_Date, Manual_ID, VIP,");
                    sb.AppendLine("            Payment, Amount, Operator, ");
                    sb.AppendLine("            Remark, Discount, PayAmount, ");
                    // CONVERT style 120 into VARCHAR(10) keeps only the yyyy-mm-dd part of the
                    // current server date, so Input_Date carries no time of day.
                    sb.AppendLine("            CONVERT(VARCHAR(10), GETDATE(), 120),Customer_ID");
                    // The temp table name is concatenated into the SQL text, unlike the bracketed
                    // form used in the UPDATE branch.
                    sb.AppendLine("     FROM    " + strTableName);
                }

                dbTrans = da.Connection.BeginTransaction();
                isSavedTransaction = true;

                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = da.AddParameter("@VipAddValueID", DataAccess.DataType.VarChar);
                // One parameter serves both branches: in the update it picks the record, and in
                // the insert it supplies the new key.
                parameters[0].Value = vipAddValueID;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = sb.ToString();
                cs.Parameters = parameters;
                cs.CommandType = CommandType.Text;

                IDbCommand dbCmd = da.NewCommand(cs, da.Connection, dbTrans);
                dbCmd.ExecuteNonQuery();

                //写操作日志
                GenericBusiness gb = new GenericBusiness();
                // The log is written before Commit, so an exception thrown while logging rolls the
                // save back as well.
                gb.WriteLog("服务端", userNo, "NewPos", "保存", isModify ? "修改VIP金额充值单" : "新增VIP金额充值单", "NewPos", vipAddValueID, "", "", "");

                dbTrans.Commit();
                return vipAddValueID;
            }
            catch (Exception ex)
            {
                // Any failure after the transaction has started undoes the whole save, and the
                // exception is then raised again to the caller.
                if (isSavedTransaction) dbTrans.Rollback();
                throw ex;
            }
            finally
            {
                // The connection is closed and ManualConnection reset on success and on failure
                // alike.
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="vipAddValueID"></param>
        /// <returns></returns>
        public static int DeleteByID(string vipAddValueID, string userNo)
        {
            // Deletes one record by exact ID in a transaction and returns the number of rows
            // deleted, which is 0 when no record has that ID.
            DataAccess da = new DataAccess();
            bool isSavedTransaction = false;
            IDbTransaction dbTrans = null;

            try
            {
                da.ManualConnection = true;
                // A fresh connection is created and opened here, because ManualConnection leaves
                // opening the connection to this method.
                da.Connection = da.NewConnection();
                da.Connection.Open();

                dbTrans = da.Connection.BeginTransaction();
                isSavedTransaction = true;

                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = da.AddParameter("@VipAddValueID", DataAccess.DataType.VarChar);
                parameters[0].Value = vipAddValueID;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "DELETE FROM VipAddValue WHERE VipAddValueID = @VipAddValueID";
                cs.Parameters = parameters;
                cs.CommandType = CommandType.Text;

                IDbCommand dbCmd = da.NewCommand(cs, da.Connection, dbTrans);
                // The affected-row count is captured before logging, so the caller can tell
                // whether anything was deleted.
                int result = dbCmd.ExecuteNonQuery();

                //写操作日志
                GenericBusiness gb = new GenericBusiness();
                // The log entry is written even when no row matched, because nothing here checks
                // the result before logging.
                gb.WriteLog("服务端", userNo, "NewPos", "删除", "删除VIP金额充值单", "NewPos", vipAddValueID, "", "", "");

                dbTrans.Commit();
                return result;
            }
            catch (Exception ex)
            {
                if (isSavedTransaction) dbTrans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <returns></returns>
        public static int Post(string vipAddValueID, string userNo)
        {
            // Marks one record as posted and stamps the posting user and date, returning the
            // affected-row count, which is 0 for an unknown ID.
            DataAccess da = new DataAccess();
            bool isSavedTransaction = false;
            IDbTransaction dbTrans = null;

            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();

                dbTrans = da.Connection.BeginTransaction();
                isSavedTransaction = true;

                StringBuilder sb = new StringBuilder();

                sb.AppendLine("UPDATE VipAddValue");
                // Casting the yyyy-mm-dd text back to DATETIME stores the current date at
                // midnight, which drops the time of day.
                sb.AppendLine("SET Posted=1, PostUser = @UserNo, PostedDate = CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
                sb.AppendLine("WHERE VipAddValueID = @VipAddValueID");

                // @UserNo is stored as PostUser, so the posting user is recorded as the caller's
                // user number rather than a name.
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = da.AddParameter("@VipAddValueID", DataAccess.DataType.VarChar);
                parameters[0].Value = vipAddValueID;

                parameters[1] = da.AddParameter("@UserNo", DataAccess.DataType.VarChar);
                parameters[1].Value = userNo;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = sb.ToString();
                cs.Parameters = parameters;
                cs.CommandType = CommandType.Text;

                IDbCommand dbCmd = da.NewCommand(cs, da.Connection, dbTrans);
                int affectedRows = dbCmd.ExecuteNonQuery();

                //写操作日志
                GenericBusiness gb = new GenericBusiness();
                // Logging happens before Commit, so a logging failure leaves the record unposted.
                gb.WriteLog("服务端", userNo, "NewPos", "审核", "审核VIP金额充值单", "NewPos", vipAddValueID, "", "", "");                

                dbTrans.Commit();

                return affectedRows;
            }
            catch (Exception ex)
            {
                if (isSavedTransaction) dbTrans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// 审核 - 专用表，生成前台费用账
        /// </summary>        
        public static int PostForZensaTo(string vipAddValueID, string userNo, string customer_ID)
        {
            // Posts the record and, in the same transaction, creates a posted ChargesEx row that
            // carries the negated top-up amount for the given customer.
            DataAccess da = new DataAccess();
            bool isSavedTransaction = false;
            IDbTransaction dbTrans = null;
            String chargeNo = "";

            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();

                dbTrans = da.Connection.BeginTransaction();
                isSavedTransaction = true;

                StringBuilder sb = new StringBuilder();
                //更新审核状态
                sb.AppendLine("UPDATE VipAddValue");
                sb.AppendLine("SET Posted=1, PostUser = @UserNo, PostedDate = CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
                sb.AppendLine("WHERE VipAddValueID = @VipAddValueID");

                //生成前台费用费用准备
                chargeNo = GenericBusiness.GetNewBillNo("F", "ChargesEx", "Charge_No", "");

                // The INSERT follows the UPDATE in one command text, and the order matters: the
                // INSERT reads PostedDate from the row the UPDATE has just stamped, so it fills
                // Charge_Date, PostedDate and Input_Date with that date.
                sb.AppendLine("INSERT  INTO ChargesEx ( Charge_No, Customer_ID, Charge_Date, Item, Amount,");
                sb.AppendLine("                         Posted, PostUser, PostedDate, Input_Date, Operator,AddInAccount, VipAddValueID)");
                // The charge amount is the negated top-up amount, so a record with Amount 500
                // produces a ChargesEx row with Amount -500 and Item '订金'.
                sb.AppendLine("        SELECT  @Charge_No, @Customer_ID, PostedDate, '订金',-Amount,");
                // The charge is written already posted, with AddInAccount set to 1, the same user
                // as both poster and operator, and VipAddValueID linking it back to its source
                // record.
                sb.AppendLine("                1, @UserNo, PostedDate, PostedDate, @UserNo, 1, @VipAddValueID");
                sb.AppendLine("        FROM    VipAddValue a");
                // For an unknown ID the UPDATE changes nothing and this SELECT yields no row, so
                // no charge is created.
                sb.AppendLine("        WHERE   a.VipAddValueID = @VipAddValueID");

                IDataParameter[] parameters = new IDataParameter[4];
                parameters[0] = da.AddParameter("@Charge_No", DataAccess.DataType.VarChar);
                parameters[0].Value = chargeNo;

                parameters[1] = da.AddParameter("@VipAddValueID", DataAccess.DataType.VarChar);
                parameters[1].Value = vipAddValueID;

                parameters[2] = da.AddParameter("@Customer_ID", DataAccess.DataType.VarChar);
                // Customer_ID on the charge comes from the argument, not from the record's own
                // Customer_ID column.
                parameters[2].Value = customer_ID;

                parameters[3] = da.AddParameter("@UserNo", DataAccess.DataType.VarChar);
                parameters[3].Value = userNo;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = sb.ToString();
                cs.Parameters = parameters;
                cs.CommandType = CommandType.Text;

                IDbCommand dbCmd = da.NewCommand(cs, da.Connection, dbTrans);
                // The returned count is whatever ExecuteNonQuery reports for the two-statement
                // batch as a whole.
                int affectedRows = dbCmd.ExecuteNonQuery();

                //写操作日志
                GenericBusiness gb = new GenericBusiness();
                // Two log entries are written, one under the top-up ID for the posting and one
                // under the new charge number for the created charge.
                gb.WriteLog("服务端", userNo, "NewPos", "审核", "审核VIP金额充值单", "NewPos", vipAddValueID, "", "", "");
                gb.WriteLog("服务端", userNo, "NewPos", "新增", "审核VIP金额充值单生成零售费用单", "NewPos", chargeNo, "", "", "");

                dbTrans.Commit();

                return affectedRows;
            }
            catch (Exception ex)
            {
                if (isSavedTransaction) dbTrans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// Builds the WHERE clause for Find from rows that hold a condition key in column ID and
        /// its value in column DATA, adding one SQL parameter to lstPs for each clause it appends.
        /// </summary>
        private static string GetWherString(DataTable dtFindCondition, ref List<IDataParameter> lstPs, ref DataAccess da)
        {
            StringBuilder wherePart = new StringBuilder();
            if (dtFindCondition != null)
            {
                // "WHERE 1=1" lets every condition start with AND; a table with no rows therefore
                // still filters nothing.
                wherePart.AppendLine("WHERE 1=1");                
                foreach (DataRow dr in dtFindCondition.Rows)
                {
                    // Keys are lowercased before matching, so "VIP", "Vip" and "vip" all select
                    // the same condition.
                    string iD = dr["ID"].ToString().ToLower();
                    switch (iD)
                    {
                        case "vipaddvalueid":
                            wherePart.AppendLine("    AND a.VipAddValueID LIKE @VipAddValueID");
                            IDataParameter parVipAddValueID = da.AddParameter("@VipAddValueID", DataAccess.DataType.VarChar);
                            // Text conditions are wrapped in % for a contains match, so DATA "123"
                            // becomes "%123%" and matches any ID that has 123 anywhere in it.
                            parVipAddValueID.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parVipAddValueID);
                            break;
                        case "manual_id":
                            wherePart.AppendLine("    AND a.Manual_ID LIKE @Manual_ID");
                            IDataParameter parManual_ID = da.AddParameter("@Manual_ID", DataAccess.DataType.VarChar);
                            parManual_ID.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parManual_ID);
                            break;
                        case "vip":
                            wherePart.AppendLine("    AND a.VIP LIKE @VIP");
                            IDataParameter parVIP = da.AddParameter("@VIP", DataAccess.DataType.VarChar);
                            parVIP.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parVIP);
                            break;
                        case "payment":
                            wherePart.AppendLine("    AND a.Payment LIKE @Payment");
                            IDataParameter parPayment = da.AddParameter("@Payment", DataAccess.DataType.VarChar);
                            parPayment.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parPayment);
                            break;
                        case "inputdatebegin":
                            wherePart.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                            IDataParameter parInputDateStart = da.AddParameter("@InputDateBegin", DataAccess.DataType.DateTime);
                            // The input-date bounds pass the raw DATA value to a DateTime
                            // parameter, while the bill-date bounds further down parse it with
                            // Convert.ToDateTime first.
                            parInputDateStart.Value = dr["DATA"];
                            lstPs.Add(parInputDateStart);
                            break;
                        case "inputdateend":
                            // Both ends of the range are inclusive, because the clauses use >= and
                            // <=.
                            wherePart.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                            IDataParameter parInputDateEnd = da.AddParameter("@InputDateEnd", DataAccess.DataType.DateTime);
                            parInputDateEnd.Value = dr["DATA"];
                            lstPs.Add(parInputDateEnd);
                            break;
                        case "posteddatebegin":
                            wherePart.AppendLine(" AND a.PostedDate >= @PostedDateBegin");
                            IDataParameter parPostedDateBegin = da.AddParameter("@PostedDateBegin", DataAccess.DataType.DateTime);
                            parPostedDateBegin.Value = dr["DATA"];
                            lstPs.Add(parPostedDateBegin);
                            break;
                        case "posteddateend":
                            // The parameter is named @PostDateEnd while its key is posteddateend,
                            // so the SQL text and the parameter name must be changed together.
                            wherePart.AppendLine(" AND a.PostedDate <= @PostDateEnd");
                            IDataParameter parPostedDateEnd = da.AddParameter("@PostDateEnd", DataAccess.DataType.DateTime);
                            parPostedDateEnd.Value = dr["DATA"];
                            lstPs.Add(parPostedDateEnd);
                            break;
                        case "operator":
                            wherePart.AppendLine(" AND a.Operator LIKE @Operator");
                            IDataParameter parOperator = da.AddParameter("@Operator", DataAccess.DataType.VarChar);
                            parOperator.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parOperator);
                            break;
                        case "operatorname":
                            // Filters on the operator's name through the ro join in Find, so this
                            // condition depends on that alias being present in Find's query.
                            wherePart.AppendLine(" AND ro.UserName LIKE @OperatorName");
                            IDataParameter parOperatorName = da.AddParameter("@OperatorName", DataAccess.DataType.VarChar);
                            parOperatorName.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parOperatorName);
                            break;
                        case "postuser":
                            wherePart.AppendLine(" AND a.PostUser LIKE @PostUser");
                            IDataParameter parPostUser = da.AddParameter("@PostUser", DataAccess.DataType.VarChar);
                            parPostUser.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parPostUser);
                            break;
                        case "postusername":
                            wherePart.AppendLine(" AND rp.UserName LIKE @PostUserName");
                            IDataParameter parPostUserName = da.AddParameter("@PostUserName", DataAccess.DataType.VarChar);
                            parPostUserName.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parPostUserName);
                            break;
                        case "billdatebegin":
                            wherePart.AppendLine("    AND a.VipAddValue_Date >= @BillDateBegin");
                            IDataParameter parBillDateBegin = da.AddParameter("@BillDateBegin", DataAccess.DataType.DateTime);
                            // Convert.ToDateTime parses the text of DATA, so a value that is not a
                            // date throws here and the whole Find call fails.
                            parBillDateBegin.Value = Convert.ToDateTime(dr["DATA"].ToString());
                            lstPs.Add(parBillDateBegin);
                            break;
                        case "billdateend":
                            wherePart.AppendLine("    AND a.VipAddValue_Date <= @BillDateEnd");
                            IDataParameter parBillDateEnd = da.AddParameter("@BillDateEnd", DataAccess.DataType.DateTime);
                            parBillDateEnd.Value = Convert.ToDateTime(dr["DATA"].ToString());
                            lstPs.Add(parBillDateEnd);
                            break;
                        case "amountbegin":
                            wherePart.AppendLine("    AND a.Amount >= @AmountBegin");
                            IDataParameter parAmountBegin = da.AddParameter("@AmountBegin", DataAccess.DataType.Decimal);
                            // The amount bounds pass the text of DATA to a Decimal parameter and
                            // compare inclusively against a.Amount.
                            parAmountBegin.Value = dr["DATA"].ToString();
                            lstPs.Add(parAmountBegin);
                            break;
                        case "amountend":
                            wherePart.AppendLine("    AND a.Amount <= @AmountEnd");
                            IDataParameter parAmountEnd = da.AddParameter("@AmountEnd", DataAccess.DataType.Decimal);
                            parAmountEnd.Value = dr["DATA"].ToString();
                            lstPs.Add(parAmountEnd);
                            break;
                        case "remark":
                            wherePart.AppendLine(" AND a.Remark LIKE @Remark");
                            IDataParameter parRemark = da.AddParameter("@Remark", DataAccess.DataType.VarChar);
                            parRemark.Value = "%" + dr["DATA"].ToString() + "%";
                            lstPs.Add(parRemark);
                            break;
                        case "customer_id":
                            // Customer_ID is matched exactly, unlike the LIKE-based text
                            // conditions above.
                            wherePart.AppendLine(" AND a.Customer_ID=@Customer_ID");
                            IDataParameter parCustomer_ID = da.AddParameter("@Customer_ID", DataAccess.DataType.VarChar);
                            parCustomer_ID.Value = dr["DATA"].ToString();
                            lstPs.Add(parCustomer_ID);
                            break;
                        // Rows with an unrecognised key are skipped and add neither a clause nor a
                        // parameter.
                        default:
                            break;
                    }
                }
            }
            // A null table gives an empty string, so Find then runs without any WHERE clause.
            return wherePart.ToString();
        }
    }
}
