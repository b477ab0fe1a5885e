/*
 * Serves ChargesEx records: search with optional paging, row counts, loading one record with
 * customer and user names, delete, save and post. A search starts as a DataSet of ID/DATA
 * condition rows. GetFindSQL turns them into a SELECT with AND clauses, creates the command and
 * may build a temp table on the caller's open connection. FindByPageIndex and FindCount then wrap
 * that text and run it before the connection closes. Delete, Save and Post each open their own
 * connection and transaction, run one stored procedure plus a log write or task insert, then
 * commit, or roll back and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Dorvitec.DB;
using Torvoza.Core;
using Torvoza.Central;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LorsaTix
{
    public class ChargesExBusiness
    {
        #region 通用方法
        /// <summary>
        /// 把查询明细转成查询条件
        /// </summary>
        private static string GetCondition(DataTable dtFindCondition)
        {
            if (dtFindCondition == null)
            {
                return string.Empty;
            }
            
            //临时表名
            string tmpTableName = DatabaseService.NewTempTableName();

            StringBuilder sb = new StringBuilder();

            DataAccess db = new DataAccess();
            db.ManualConnection = true;
            bool isTmpTableCreated = false;

            if (dtFindCondition != null)
            {
                foreach (DataRow dr in dtFindCondition.Rows)
                {
                    string id = dr["ID"].ToString().Trim().ToLower();
                    object data = dr["DATA"];

                    switch (id)
                    {
                        case "__userno":
                        {
                            string _userno = ConvertService.ConvertToString(data);                            
                            if (!string.IsNullOrEmpty(_userno))
                            {
                                sb.AppendFormat(@" AND EXISTS (SELECT 1 FROM [RightCustEdit] rct 
                                                    WHERE (a.Customer_ID = rct.Customer_ID OR rct.Customer_ID = '全部') 
                                                        AND rct.UserNo = '{0}')", _userno.Replace("'", "''"));
                            }                            
                            break;
                        }
                        case "charge_no": //单据编号
                            sb.AppendFormat(" AND a.Charge_No like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "item": //名称
                            sb.AppendFormat(" AND a.Item like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "billdatebegin": //业务日期
                            sb.AppendFormat(" AND a.Charge_Date>='{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "billdateend": //业务日期
                            sb.AppendFormat(" AND a.Charge_Date<='{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "customer_id":  //客户编码
                            sb.AppendFormat(" AND a.Customer_ID = '{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "manual_id":  //手工单号
                            sb.AppendFormat(" AND a.Manual_ID LIKE '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "posted":  //是否审核
                            sb.AppendFormat(" AND a.Posted = '{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "m_c_customer_id": 
                            sb.AppendLine(" AND EXISTS( SELECT 1 FROM " + tmpTableName + " WHERE a.Customer_ID = Data AND ID = 'm_c_customer_id' )");
                            break;
                    }               
                }

                if (!isTmpTableCreated)
                {
                    db.DataTableToSqlTmpTable(tmpTableName, dtFindCondition);

                    isTmpTableCreated = true;
                }
            }


            return sb.ToString();
        }
        #endregion

        #region Find 查询
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="dsFindCondition">查询条件</param>
        /// <returns>查询结果</returns>
        public static DataSet Find(DataSet dsFindCondition)
        {
            // Page index 0 takes the unpaged branch in FindByPageIndex, so every matching row
            // comes back in one table.
            return FindByPageIndex(dsFindCondition, 0, 0);
        }

        /// <summary>
        /// Page numbers start at 1. pageIndex 0 switches paging off, and pageSize is then ignored
        /// by the SQL.
        /// </summary>
        public static DataSet FindByPageIndex(DataSet dsFindCondition, int pageIndex, int pageSize)
        {
            StringBuilder sb = new StringBuilder();
            Database db = DatabaseService.NewDatabase();
            DbCommand comm = null;
            string sqlText = "";
            DataSet ds = null;
            // The connection stays open from GetFindSQL until the query has run, because the query
            // may read the temp table that GetFindSQL built on it.
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                if (pageIndex == 0)
                    sqlText = GetFindSQL(dsFindCondition, db, conn, out comm);
                else
                {
                    // Paged path: the inner SELECT adds RowNumber, ordered by Charge_Date
                    // descending and then Charge_No ascending. The outer query keeps only the rows
                    // whose number falls in (PageBegin, PageEnd].
                    StringBuilder sqlpage = new StringBuilder();
                    sqlpage.Length = 0;
                    sqlpage.AppendLine("SELECT *");
                    sqlpage.AppendLine("FROM (");
                    sqlpage.AppendLine("      " + GetFindSQL(dsFindCondition, db, conn, out comm, true));
                    sqlpage.AppendLine("     ) A");
                    sqlpage.AppendLine("WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd");

                    sqlText = sqlpage.ToString();
                }

                // GetFindSQL created comm from its base SELECT only, so the full text, conditions
                // and paging wrapper included, must be set here before execution.
                comm.CommandText = sqlText;
                // Example: pageIndex 3 with pageSize 20 gives PageBegin 40 and PageEnd 60, so rows
                // 41 to 60 are returned. Both parameters are added on the unpaged path too, where
                // they come to 0 and 0 and the SQL does not refer to them.
                db.AddInParameter(comm, "PageBegin", DbType.Int32, pageSize * (pageIndex - 1));
                db.AddInParameter(comm, "PageEnd", DbType.Int32, pageSize * pageIndex);

                ds = db.ExecuteDataSet(comm);
                ds.Tables[0].TableName = "Charges";
            }

            // RowNumber exists only on the paged path. Dropping it gives callers the same columns
            // whether or not they paged.
            if (ds.Tables[0].Columns.Contains("RowNumber"))
                ds.Tables[0].Columns.Remove("RowNumber");

            return ds;
        }

        /// <summary>
        /// 零代费用查询（查询的方法之一「总数」统一管理）
        /// </summary>
        /// <param name="dsFindCondition">查询条件</param>
        /// <returns>查询结果条数</returns>
        public static int FindCount(DataSet dsFindCondition)
        {
            // Counts the rows Find would return by wrapping the unpaged search text in SELECT
            // COUNT(1) ... A.
            Database db = DatabaseService.NewDatabase();
            DbCommand comm = null;
            string sqlText = string.Empty;
            int retCount = 0;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                sqlText = "SELECT COUNT(1) FROM (" + GetFindSQL(dsFindCondition, db, conn, out comm) + ") A ";

                comm.CommandText = sqlText;
                // The command is run directly rather than through db, so it is bound to the open
                // connection that may also hold the temp table.
                comm.Connection = conn;
                // COUNT yields exactly one integer row, 0 when nothing matches, so the cast never
                // meets an empty result.
                retCount = (int)comm.ExecuteScalar();
            }

            return retCount;
        }

        /// <summary>
        /// Returns SELECT text over ChargesEx left-joined to Customer. It starts with WHERE 1=1 so
        /// that each condition can be appended as a plain AND clause. conn must already be open.
        /// With isPage set, the text also carries the RowNumber column that FindByPageIndex filters
        /// on.
        /// </summary>
        private static string GetFindSQL(DataSet dsFindCondition, Database db, DbConnection conn, out DbCommand comm, bool isPage = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.AppendLine("SELECT a.*,ct.Abbrev CustomerAbbrev");
            if (isPage)
                sb.AppendLine("       , ROW_NUMBER() OVER (ORDER BY a.Charge_Date DESC,a.Charge_No ASC) AS RowNumber");
            sb.AppendLine("FROM ChargesEx a ");
            sb.AppendLine("LEFT JOIN Customer ct ON a.Customer_ID=ct.Customer_ID");
            sb.AppendLine("WHERE 1=1");
            // comm is made before any condition is appended, so its text lacks them. Callers
            // overwrite CommandText with the returned string.
            comm = db.GetSqlStringCommand(sb.ToString());

            //临时表名
            string tmpTableName = DatabaseService.NewTempTableName();
            
            // The temp table is created on conn, so it goes when the caller closes conn.
            DataAccess tmpDb = new DataAccess();
            tmpDb.ManualConnection = true;
            // The m_c_customer_id clause reads this temp table, so the table must be built on the
            // same connection that later runs the query.
            tmpDb.Connection = conn;
            bool isTmpTableCreated = false;
            if (dsFindCondition != null)
            {
                // The ID is lowercased, so matching ignores case. A row whose ID is not listed
                // below adds no clause.
                foreach (DataRow dr in dsFindCondition.Tables[0].Rows)
                {
                    string id = dr["ID"].ToString().ToLower();
                    object data = dr["DATA"];
                    int compareType = 0;
                    if (dsFindCondition.Tables[0].Columns.Contains("CompareType"))
                    {
                        compareType = ConvertService.ConvertToInt(dr["CompareType"]);
                    }

                    string strData = ConvertService.ConvertToString(data);

                    string strare = "LIKE";
                    if (compareType == 1)
                    {
                        strare = "=";
                    }
                    else
                    {
                        strData = "%" + strData + "%";
                    }

                    switch (id)
                    {
                        // __userno keeps only records whose customer appears in the user's
                        // RightCustEdit rows. A RightCustEdit row with Customer_ID '全部' lets every
                        // customer through. An empty value adds no limit.
                        case "__userno":
                            {
                                string _userno = ConvertService.ConvertToString(data);
                                if (!string.IsNullOrEmpty(_userno))
                                {
                                    sb.AppendFormat(@" AND EXISTS (SELECT 1 FROM [RightCustEdit] rct 
                                                    WHERE (a.Customer_ID = rct.Customer_ID OR rct.Customer_ID = '全部') 
                                                        AND rct.UserNo = '{0}')", _userno.Replace("'", "''"));
                                }
                                break;
                            }
                        case "charge_no": //单据编号
                            // Single quotes in DATA are doubled before the value goes inside the
                            // SQL literal; for example ab'c becomes '%ab''c%'. charge_no, item and
                            // manual_id all match as substrings.
                            sb.AppendFormat(" AND a.Charge_No like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "item": //名称
                            sb.AppendFormat(" AND a.Item like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "billdatebegin": //业务日期
                            // billdatebegin and billdateend are both inclusive bounds. The DATA
                            // text is placed in the literal as given, so its date format is left
                            // to the caller.
                            sb.AppendFormat(" AND a.Charge_Date>='{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "billdateend": //业务日期
                            sb.AppendFormat(" AND a.Charge_Date<='{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "customer_id":  //客户编码
                            // customer_id and posted must match the column exactly, not as
                            // substrings.
                            sb.AppendFormat(" AND a.Customer_ID = '{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "manual_id":  //手工单号
                            sb.AppendFormat(" AND a.Manual_ID LIKE '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "posted":  //是否审核
                            sb.AppendFormat(" AND a.Posted = '{0}'", dr["DATA"].ToString().Replace("'", "''"));
                            break;
                        case "m_c_customer_id":
                            // Allows a set of customer codes. Every condition row with ID
                            // m_c_customer_id is copied into the temp table, and a ChargesEx row
                            // passes if its Customer_ID equals the Data of any of them.
                            sb.AppendLine(" AND EXISTS( SELECT 1 FROM " + tmpTableName + " WHERE a.Customer_ID = Data AND ID = 'm_c_customer_id' )");
                            break;
                    }

                    // The whole condition table is copied once, while handling the first row. An
                    // empty table never creates it, and then no clause refers to it either.
                    if (!isTmpTableCreated)
                    {
                        tmpDb.DataTableToSqlTmpTable(tmpTableName, dsFindCondition.Tables[0]);

                        isTmpTableCreated = true;
                    }
                }
            }
            return sb.ToString();
        }
        #endregion

        #region SelectByID 根据ID查询
        /// <summary>
        /// 根据ID查询
        /// </summary>
        /// <param name="id">ID号</param>
        /// <returns>查询结果</returns>
        public static DataSet SelectByID(string id)
        {
            // Loads one record by Charge_No with the customer abbreviation and the operator and
            // posting-user names. The left joins keep the record when any of those is missing,
            // leaving that name null.
            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.AppendLine("SELECT A.*,");
            sb.AppendLine("       ro.UserName AS OperatorName,");
            sb.AppendLine("       ct.Abbrev AS CustomerAbbrev,");
            sb.AppendLine("       A.PostUser, r.UserName AS PostUserName");
            sb.AppendLine("FROM ChargesEx A ");
            sb.AppendLine("LEFT JOIN Customer ct ON a.Customer_ID = ct.Customer_ID ");
            sb.AppendLine("LEFT JOIN [Right] r ON a.PostUser = r.UserNo ");
            sb.AppendLine("LEFT JOIN [Right] ro ON A.Operator = ro.UserNo ");
            sb.AppendLine("WHERE   Charge_No = @ChargesExID ");
            DataAccess db = new DataAccess();

            IDataParameter[] parms = new IDataParameter[1];
            // The id travels as a parameter rather than in the SQL text.
            parms[0] = db.AddParameter("@ChargesExID", DataAccess.DataType.NVarChar);
            parms[0].Value = id;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parms;
            return db.ExecuteQueryDataSet(cs);
        }
        #endregion

        #region DeleteByID 根据ID删除
        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <param name="billId">单据编号</param>
        /// <param name="user">操作用户</param>
        /// <returns>删除结果</returns>
        public static int DeleteByID(string billId, string user)
        {
            // Opens a dedicated connection and transaction. The delete procedure and the log write
            // both run before Commit, so an exception from either rolls the delete back and is
            // rethrown to the caller.
            DataAccess db = new DataAccess();

            bool dbTransactionStarted = false;
            IDbTransaction dbTransaction = null;
            try
            {
                db.ManualConnection = true;
                db.Connection = db.NewConnection();

                db.Connection.Open();

                dbTransaction = db.Connection.BeginTransaction();
                dbTransactionStarted = true;

                IDataParameter[] parms = new IDataParameter[1];
                parms[0] = db.AddParameter("@ChargesExID", DataAccess.DataType.NVarChar);
                parms[0].Value = billId;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_ChargesEx_DeleteByID";
                cs.Parameters = parms;
                cs.CommandType = CommandType.StoredProcedure;

                // result is the count ExecuteNonQuery reports for the procedure call, and it is
                // what the method returns.
                int result = db.NewCommand(cs, db.Connection, dbTransaction).ExecuteNonQuery();
                GenericBusiness gs = new GenericBusiness();
                gs.WriteLog("服务端", user, "NewPos", "删除", "删除零售费用单据", "NewPos", billId, "", "", "");
                dbTransaction.Commit();

                return result;
            }
            catch (Exception ex)
            {
                if (dbTransactionStarted)
                {
                    dbTransaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                // finally runs after Commit and after Rollback alike, so the connection is closed
                // on both paths.
                db.Close();
                db.ManualConnection = false;
            }
        }
        #endregion

        #region save data 保存
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="isModify">是否修改</param>
        /// <returns>返回结果</returns>
        public static string Save(DataSet ds, bool isModify, string billId, string user)
        {
            // Renames the caller's first table in place, before its rows are copied to the temp
            // table.
            DataTable dataInfo = ds.Tables[0];
            dataInfo.TableName = "ChargesEx";

            DataAccess db = new DataAccess();

            bool dbTransactionStarted = false;

            IDbTransaction dbTransaction = null;

            try
            {
                db.ManualConnection = true;

                // The rows reach the procedure through a temp table whose returned name is passed
                // as @ChargesEx. The table is built before BeginTransaction. The transaction is
                // then begun on the db.Connection left by this call, so the table and the
                // procedure share one connection.
                string tmpTableName = db.DataTableToSqlTmpTable(string.Empty, dataInfo);

                dbTransaction = db.Connection.BeginTransaction();
                dbTransactionStarted = true;

                IDataParameter[] parms = new IDataParameter[3];
                parms[0] = db.AddParameter("@IsModify", DataAccess.DataType.Bit);
                parms[0].Value = isModify ? 1 : 0;
                parms[1] = db.AddParameter("@ChargesEx", DataAccess.DataType.NVarChar);
                parms[1].Value = tmpTableName;
                // @BillId goes in as the given id and is read back after execution, up to 50
                // characters. Whatever value the procedure leaves in it is what gets logged and
                // returned.
                parms[2] = db.AddParameter("@BillId", DataAccess.DataType.NVarChar, 50);
                parms[2].Value = billId;
                parms[2].Direction = ParameterDirection.InputOutput;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_ChargesEx_Save";
                cs.Parameters = parms;
                cs.CommandType = CommandType.StoredProcedure;

                IDbCommand dbCommand = db.NewCommand(cs, db.Connection, dbTransaction);
                int result = dbCommand.ExecuteNonQuery();

                billId = parms[2].Value.ToString();
                GenericBusiness gs = new GenericBusiness();
                // The log text differs for modify and create. The log write comes before Commit,
                // so its failure undoes the save.
                gs.WriteLog("服务端", user, "NewPos", "保存", isModify ? "修改零售费用单据" : "新增零售费用单据", "NewPos", billId, "", "", "");
                dbTransaction.Commit();

                return billId;
            }
            catch (Exception ex)
            {
                if (dbTransactionStarted)
                {
                    dbTransaction.Rollback();
                }

                throw ex;
            }
            finally
            {
                db.Close();
                db.ManualConnection = false;
            }
        }

        #endregion

        #region 单据过账
        /// <summary>
        /// Runs the post procedure with the post flag and adds a retailCharge task in one
        /// transaction, commits, and only then executes the task. Returns the procedure's count.
        /// </summary>
        public static int Post(string id, string userId, bool post)
        {
            DataAccess db = new DataAccess();

            bool dbTransactionStarted = false;
            IDbTransaction dbTransaction = null;
            try
            {
                db.ManualConnection = true;
                db.Connection = db.NewConnection();

                db.Connection.Open();

                dbTransaction = db.Connection.BeginTransaction();
                dbTransactionStarted = true;

                IDataParameter[] parms = new IDataParameter[3];
                parms[0] = db.AddParameter("@ChargesExID", DataAccess.DataType.NVarChar);
                parms[0].Value = id;
                parms[1] = db.AddParameter("@UserID", DataAccess.DataType.NVarChar);
                parms[1].Value = userId;
                parms[2] = db.AddParameter("@Post", DataAccess.DataType.Bit);
                parms[2].Value = post;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_ChargesEx_Post";
                cs.Parameters = parms;
                cs.CommandType = CommandType.StoredProcedure;

                int result = db.NewCommand(cs, db.Connection, dbTransaction).ExecuteNonQuery();

                // AddTask receives the open transaction, so the task row commits or rolls back
                // together with the post. Only a sequence above 0 is executed below.
                int taskSeq = Task.AddTask(db, dbTransaction, "retailCharge", id, Task.TaskType.Harmony);

                //提交数据库事务
                dbTransaction.Commit();
                // Cleared after Commit so that an exception from ExecuteTask skips Rollback on the
                // finished transaction. That exception still reaches the caller even though the
                // post remains committed.
                dbTransactionStarted = false;

                //单据外的事务，在事务之外执行
                if (taskSeq > 0)
                {
                    // Runs only after Commit, because the task is executed outside this database
                    // transaction.
                    CentralAPI.ExecuteTask(taskSeq);
                }

                return result;
            }
            catch (Exception ex)
            {
                if (dbTransactionStarted)
                {
                    dbTransaction.Rollback();
                }
                throw ex;
            }
            finally
            {
                db.Close();
                db.ManualConnection = false;
            }
        }
        #endregion
    }
}
