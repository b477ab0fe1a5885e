/*
 * Reads, validates, imports, saves, deletes, searches and posts rows of the VipIntegralExchange
 * table, where each row ties a VIP to a TokenCoilID with an exchange date and amount. Every method
 * is static and builds its own DataAccess or Database object, so no state is shared between calls.
 * The write methods (both deletes, Save and Post) open a connection by hand, run their SQL inside
 * a transaction, write a GenericBusiness log entry and only then commit. Import, CheckImportData
 * and Save first copy the caller's DataTable into a table on the server and then work on it with
 * set-based SQL. Find, FindByPageIndex and FindCount all build their query through GetFindSQL,
 * which fills a results table on the caller's open connection before returning the SELECT that
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace LorsaTix
{
    /// <summary>
    /// Holds no fields; each call gets a fresh connection object, so callers may invoke methods in
    /// any order.
    /// </summary>
    public class VipIntegralExchangeBusiness
    {
        #region 获取数据

        /// <summary>
        /// Returns every exchange row with only the table's own columns, unlike the joined lookups
        /// below, and leaves the DataTable's name as DataAccess sets it.
        /// </summary>
        public static DataTable SelectAll()
        {
            string strSql = @"SELECT * FROM VipIntegralExchange";
            DataAccess da = new DataAccess();
            // The string comparison is exact and case-sensitive, so only the value "true" switches
            // to the connection string built from the config file text; any other value or a
            // missing key keeps DataAccess's default connection.
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            return da.ExecuteQueryDataTable(strSql);
        }

        /// <summary>
        /// Returns the exchange rows for one TokenCoilID, joined to the VIP's name and to the user
        /// names of the operator, posting user and modifying operator.
        /// </summary>
        public static DataTable SelectByTokenCoilID(string tokenCoilID)
        {
            StringBuilder strSqlExcute = new StringBuilder();
            strSqlExcute.AppendLine("SELECT a.*, vip.Name AS VIPName, r.UserName OperatorUserName, pr.UserName PostUserName, mr.UserName Modi_OperatorName");
            strSqlExcute.AppendLine("FROM VipIntegralExchange a");
            // The INNER JOIN drops any exchange row whose VIP has no CustomerVIP record, while the
            // three LEFT JOINs keep rows whose user numbers match no [Right] entry and give them
            // null names.
            strSqlExcute.AppendLine("     INNER JOIN CustomerVIP vip ON vip.VIP = a.VIP");
            strSqlExcute.AppendLine("     LEFT JOIN [Right] r ON a.Operator = r.UserNo");
            strSqlExcute.AppendLine("     LEFT JOIN [Right] pr ON a.PostUser = pr.UserNo");
            strSqlExcute.AppendLine("     LEFT JOIN [Right] mr ON a.Modi_Operator = mr.UserNo");
            strSqlExcute.AppendLine("WHERE a.TokenCoilID = @TokenCoilID");
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@TokenCoilID",DataAccess.DataType.ADNVARCHAR)
            };
            parameters[0].Value = tokenCoilID;
            cmdStruct.CommandText = strSqlExcute.ToString();
            cmdStruct.CommandType = CommandType.Text;
            cmdStruct.Parameters = parameters;
            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            // The table is named so that Save, which looks up ds.Tables["VipIntegralExchange"],
            // can take a DataSet that holds this table.
            dt.TableName = "VipIntegralExchange";
            return dt;
        }

        /// <summary>
        /// Same query as SelectByTokenCoilID but filtered on VIP, so it can return many rows, one
        /// per token coil exchanged by that VIP; an unknown VIP yields an empty table.
        /// </summary>
        public static DataTable SelectByVIP(string vip)
        {
            StringBuilder strSqlExcute = new StringBuilder();
            strSqlExcute.AppendLine("SELECT a.*, vip.Name AS VIPName, r.UserName OperatorUserName, pr.UserName PostUserName, mr.UserName Modi_OperatorName");
            strSqlExcute.AppendLine("FROM VipIntegralExchange a");
            strSqlExcute.AppendLine("     INNER JOIN CustomerVIP vip ON vip.VIP = a.VIP");
            strSqlExcute.AppendLine("     LEFT JOIN [Right] r ON a.Operator = r.UserNo");
            strSqlExcute.AppendLine("     LEFT JOIN [Right] mr ON a.Modi_Operator = mr.UserNo");
            strSqlExcute.AppendLine("     LEFT JOIN [Right] pr ON a.PostUser = pr.UserNo");
            strSqlExcute.AppendLine("WHERE a.VIP = @VIP");
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@VIP",DataAccess.DataType.ADNVARCHAR)
            };
            parameters[0].Value = vip;
            cmdStruct.CommandText = strSqlExcute.ToString();
            cmdStruct.CommandType = CommandType.Text;
            cmdStruct.Parameters = parameters;
            DataTable dt = da.ExecuteQueryDataTable(cmdStruct);
            dt.TableName = "VipIntegralExchange";
            return dt;
        }
        #endregion 获取数据

        #region 删除
        /// <summary>
        /// Deletes every exchange row of one VIP and returns how many rows went; 0 means none
        /// matched, and the log entry is still written in that case.
        /// </summary>
        public static int DeleteByVIP(string vip, string userNo)
        {
            StringBuilder strSqlExcute = new StringBuilder();
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            // The flag stays false until BeginTransaction succeeds, so a failure while creating or
            // opening the connection skips Rollback on a null transaction.
            bool blnTransaction = false;
            IDbTransaction tran = null;
            try
            {
                // ManualConnection with an explicitly opened connection keeps the DELETE and the
                // transaction on one connection until the finally block closes it.
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                tran = da.Connection.BeginTransaction();
                blnTransaction = true;
                strSqlExcute.AppendLine("DELETE FROM VipIntegralExchange");
                strSqlExcute.AppendLine("WHERE VIP = @VIP");
                IDataParameter[] parameters = new IDataParameter[] { 
                    da.AddParameter("@VIP",DataAccess.DataType.ADNVARCHAR)
                }; parameters[0].Value = vip;
                DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandText = strSqlExcute.ToString();
                commandStruct.Parameters = parameters;
                commandStruct.CommandType = CommandType.Text;
                int tmp = da.NewCommand(commandStruct, da.Connection, tran).ExecuteNonQuery();
                GenericBusiness gBusiness = new GenericBusiness();
                // The log is written before Commit, so an exception from WriteLog lands in the
                // catch block and rolls the delete back.
                gBusiness.WriteLog("服务端", userNo, "智能分公司", "删除", "删除VIP积分换购单", "智能分公司", vip, "", "", "");
                tran.Commit();
                return tmp;
            }
            catch (Exception ex)
            {
                // Only rolls back when a transaction was started; the exception is then rethrown,
                // so callers always see the failure.
                if (blnTransaction) tran.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, closing the connection and restoring the
                // automatic connection mode.
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// Deletes the exchange row(s) for one TokenCoilID in a transaction and returns the
        /// affected count, logging the TokenCoilID as the affected key.
        /// </summary>
        public static int DeleteByTokenCoilID(string tokenCoilID, string userNo)
        {
            StringBuilder strSqlExcute = new StringBuilder();
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            bool blnTransaction = false;
            IDbTransaction tran = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                tran = da.Connection.BeginTransaction();
                blnTransaction = true;
                strSqlExcute.AppendLine("DELETE FROM VipIntegralExchange");
                strSqlExcute.AppendLine("WHERE TokenCoilID = @TokenCoilID");
                IDataParameter[] parameters = new IDataParameter[] { 
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.ADNVARCHAR)
                }; parameters[0].Value = tokenCoilID;
                DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandText = strSqlExcute.ToString();
                commandStruct.Parameters = parameters;
                commandStruct.CommandType = CommandType.Text;
                int tmp = da.NewCommand(commandStruct, da.Connection, tran).ExecuteNonQuery();
                GenericBusiness gBusiness = new GenericBusiness();
                gBusiness.WriteLog("服务端", userNo, "智能分公司", "删除", "删除VIP积分换购单", "智能分公司", tokenCoilID, "", "", "");
                tran.Commit();
                return tmp;
            }
            catch (Exception ex)
            {
                if (blnTransaction) tran.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        #endregion 删除

        #region 保存
        /// <summary>
        /// Checks the first table of an import DataSet against the database and returns only the
        /// rows that fail, each carrying a text in ErrorInfo; it inserts nothing.
        /// </summary>
        public static DataSet CheckImportData(DataSet dsImport)
        {
            DataSet dsErrorInfo = null;

            StringBuilder strSqlExcute = new StringBuilder();
            DataTable dtImport = dsImport.Tables[0];
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            da.ManualConnection = true;
            try
            {
                // Copies the import rows into a table on the server, whose name is returned;
                // ManualConnection keeps that table and the statements below on one connection.
                string tableName = da.DataTableToSqlTmpTable(string.Empty, dtImport);
                strSqlExcute.Clear();
                strSqlExcute.AppendFormat("ALTER TABLE {0} ADD ErrorInfo VARCHAR(500) \n", tableName);
                da.ExecuteNonQuery(strSqlExcute.ToString());
                strSqlExcute.Clear();
                // ErrorInfo starts as an empty string on every row, so each check can mark only
                // rows that are still blank.
                strSqlExcute.AppendFormat("UPDATE {0} SET ErrorInfo = '' \n", tableName);
                da.ExecuteNonQuery(strSqlExcute.ToString());
                strSqlExcute.Clear();
                // Checks run in a fixed order and each skips rows already marked, so a row keeps
                // the first reason it fails: unknown VIP, then invalid token coil, then already
                // imported, then duplicated within the file.
                strSqlExcute.AppendLine("UPDATE A SET A.ErrorInfo = 'VIP不存在'");
                strSqlExcute.AppendFormat("FROM {0} A ", tableName);
                strSqlExcute.AppendLine("WHERE NOT EXISTS(SELECT 1 FROM CustomerVip B WHERE A.Vip = B.Vip)");
                strSqlExcute.AppendLine(" And ISNULL(ErrorInfo,'') = ''");
                da.ExecuteNonQuery(strSqlExcute.ToString());
                strSqlExcute.Clear();
                // A token coil counts as valid only if it exists, is posted, and the row's
                // ExchangeDate lies between its TakeEffectDt and LapseDate inclusive; a coil valid
                // from the 1st to the 31st rejects an exchange dated the next month.
                strSqlExcute.AppendLine("UPDATE A SET A.ErrorInfo = '代用判断券不存在或无效'");
                strSqlExcute.AppendFormat("FROM {0} A ", tableName);
                strSqlExcute.AppendLine("WHERE NOT EXISTS(SELECT 1 FROM TokenCoil B WHERE A.TokenCoilID = B.TokenCoilID And B.Posted =1 ");
                strSqlExcute.AppendLine("  And A.ExchangeDate>=TakeEffectDt And A.ExchangeDate<=LapseDate ");                    
                strSqlExcute.AppendLine("  ) ");
                strSqlExcute.AppendLine(" And ISNULL(ErrorInfo,'') = ''");
                da.ExecuteNonQuery(strSqlExcute.ToString());
                strSqlExcute.Clear();
                strSqlExcute.AppendLine("UPDATE A SET A.ErrorInfo = '记录已存在'");
                strSqlExcute.AppendFormat("FROM {0} A ", tableName);
                // Marks rows whose TokenCoilID is already present in VIPIntegralExchange, since
                // Save and Post treat TokenCoilID as the key of a row.
                strSqlExcute.AppendLine("WHERE EXISTS(SELECT 1 FROM VIPIntegralExchange B WHERE A.TokenCoilID = B.TokenCoilID )");
                strSqlExcute.AppendLine(" And ISNULL(ErrorInfo,'') = ''");
                da.ExecuteNonQuery(strSqlExcute.ToString());
                strSqlExcute.Clear();
                // The CTE finds (Vip, TokenCoilID) pairs occurring more than once in the file; for
                // two rows (V1, T1) and (V1, T1) the count is 2, and every still-blank row with
                // TokenCoilID T1 is marked.
                strSqlExcute.AppendLine(";WITH cteData ");
                strSqlExcute.AppendLine("AS (");
                strSqlExcute.AppendLine("    SELECT A.VIP, A.TokenCoilID");
                strSqlExcute.AppendFormat("  FROM {0} A ", tableName);
                strSqlExcute.AppendLine("    GROUP BY A.Vip, A.TokenCoilID");
                strSqlExcute.AppendLine("    HAVING COUNT(*) > 1 ");
                strSqlExcute.AppendLine(")");
                strSqlExcute.AppendLine("UPDATE A SET A.ErrorInfo = '记录已存在'");
                strSqlExcute.AppendFormat("FROM {0} A ", tableName);
                strSqlExcute.AppendLine("WHERE EXISTS(SELECT 1 FROM cteData B WHERE A.TokenCoilID = B.TokenCoilID )");
                strSqlExcute.AppendLine(" And ISNULL(ErrorInfo,'') = ''");
                da.ExecuteNonQuery(strSqlExcute.ToString());
                strSqlExcute.Clear();
                // Only marked rows come back; an import that passes every check returns a DataSet
                // whose table has no rows.
                strSqlExcute.AppendLine("SELECT * ");
                strSqlExcute.AppendFormat("FROM {0} A \n", tableName);
                strSqlExcute.AppendLine("WHERE ISNULL(A.ErrorInfo,'') != ''");
                dsErrorInfo = da.ExecuteQueryDataSet(strSqlExcute.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
            return dsErrorInfo;
        }

        /// <summary>
        /// Inserts every row of the import table into VIPIntegralExchange as given; it runs none of
        /// CheckImportData's checks and writes no log entry.
        /// </summary>
        public static void Import(DataSet dsImport, string userNo)
        {
            StringBuilder strSqlExcute = new StringBuilder();
            DataTable dtImport = dsImport.Tables[0];
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            try
            {
                da.ManualConnection = true;
                string tableName = da.DataTableToSqlTmpTable(string.Empty, dtImport);
                strSqlExcute.Length = 0;
                // For rows already flagged Posted = 1, PostedDate is set to today's date before
                // the copy; CONVERT style 120 cut to 10 characters keeps only the year-month-day
                // part, so the time is midnight.
                strSqlExcute.AppendFormat(" Update [{0}]  ", tableName);
                strSqlExcute.AppendLine(" Set PostedDate=CAST(CONVERT(VARCHAR(10), GETDATE(),120) AS DATETIME) ");
                strSqlExcute.AppendLine(" Where Posted=1 ");
                da.ExecuteNonQuery(strSqlExcute.ToString());

                strSqlExcute.Length = 0;
                // Operator is always the calling user, Input_Date is today's date without time,
                // and Posted and PostUser are taken from the import rows.
                strSqlExcute.AppendLine("INSERT INTO VIPIntegralExchange	( VIP, TokenCoilID, ExchangeDate, Amount, Operator, Remark");
                strSqlExcute.AppendLine("                                   , Input_Date, Posted,PostedDate,PostUser ");
                strSqlExcute.AppendLine("                                   )");
                strSqlExcute.AppendLine("     SELECT VIP, TokenCoilID, ExchangeDate, Amount, @UserNo, Remark");
                strSqlExcute.AppendLine("             , CAST(CONVERT(VARCHAR(10), GETDATE(),120) AS DATETIME), Posted ");
                strSqlExcute.AppendLine("  ,PostedDate,PostUser ");
                strSqlExcute.AppendFormat("FROM [{0}] ", tableName);
                IDataParameter[] parameters = new IDataParameter[] { 
                    da.AddParameter("@UserNo",DataAccess.DataType.ADNVARCHAR)
                }; parameters[0].Value = userNo;
                DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandText = strSqlExcute.ToString();
                commandStruct.Parameters = parameters;
                commandStruct.CommandType = CommandType.Text;
                da.ExecuteNonQuery(commandStruct);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }


        /// <summary>
        /// Writes the rows of the table named VipIntegralExchange either as new rows or as changes
        /// to existing ones, depending on isModify, inside one transaction.
        /// </summary>
        public static void Save(DataSet ds, bool isModify, string userNo)
        {
            ds.AcceptChanges();

            StringBuilder strSqlExcute = new StringBuilder();
            DataTable dt = ds.Tables["VipIntegralExchange"];
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            bool blnTransaction = false;
            IDbTransaction tran = null;
            try
            {
                da.ManualConnection = true;
                // The rows are copied to a server table first so that one UPDATE or INSERT
                // statement can handle all of them together.
                string tableName = da.DataTableToSqlTmpTable(string.Empty, dt);

                tran = da.Connection.BeginTransaction();
                blnTransaction = true;

                // In modify mode rows are matched on TokenCoilID, which is never changed; VIP,
                // date, amount and remark are overwritten and Modi_Operator and Modi_OperatorTime
                // record who changed them and when.
                if (isModify)
                {
                    strSqlExcute.AppendLine("UPDATE a ");
                    strSqlExcute.AppendLine("SET VIP = b.VIP, ExchangeDate = b.ExchangeDate, Amount = b.Amount");
                    strSqlExcute.AppendLine("     , Remark = b.Remark");
                    strSqlExcute.AppendLine("     , Modi_Operator = @UserNo, Modi_OperatorTime = GETDATE() ");
                    strSqlExcute.AppendLine("FROM VIPIntegralExchange a");
                    strSqlExcute.AppendFormat("INNER JOIN [{0}] b ON a.TokenCoilID = b.TokenCoilID ", tableName);
                }
                else
                {
                    // New rows always start unposted (Posted = 0) with Input_Date set to the
                    // current date and time, and the calling user as Operator.
                    strSqlExcute.AppendLine("INSERT INTO VIPIntegralExchange	( VIP, TokenCoilID, ExchangeDate, Amount, Operator, Remark");
                    strSqlExcute.AppendLine("                                   , Input_Date, Posted");
                    strSqlExcute.AppendLine("                                   )");
                    strSqlExcute.AppendLine("     SELECT VIP, TokenCoilID, ExchangeDate, Amount, @UserNo, Remark");
                    strSqlExcute.AppendLine("             , GETDATE(), 0 ");
                    strSqlExcute.AppendFormat("FROM [{0}]", tableName);
                }
                IDataParameter[] parameters = new IDataParameter[] { 
                    da.AddParameter("@UserNo",DataAccess.DataType.ADNVARCHAR)
                }; 
                parameters[0].Value = userNo;
                DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandText = strSqlExcute.ToString();
                commandStruct.Parameters = parameters;
                commandStruct.CommandType = CommandType.Text;
                da.NewCommand(commandStruct, da.Connection, tran).ExecuteNonQuery();

                GenericBusiness gBusiness = new GenericBusiness();
                // The log text differs between modify and insert mode; no key value is logged
                // because the statement may cover several rows.
                gBusiness.WriteLog("服务端", userNo, "智能分公司", "保存", isModify?"修改VIP积分换购单资料":"新增修改VIP积分换购单资料", "智能分公司", "", "", "", "");
                tran.Commit();
            }
            catch (Exception ex)
            {
                if (blnTransaction) tran.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }
        #endregion 保存

        #region 查找
        /// <summary>
        /// Returns the full, unpaged result; a page index of 0 makes FindByPageIndex skip the
        /// RowNumber wrapper.
        /// </summary>
        public static DataTable Find(DataSet dsFindCondition)
        {
            return FindByPageIndex(dsFindCondition, 0, 0).Tables[0];
        }

        /// <summary>
        /// Returns one page of search results, or all of them when pageIndex is 0.
        /// </summary>
        public static DataSet FindByPageIndex(DataSet dsFindCondition, int pageIndex, int pageSize)
        {
            // This path gets its Database from DatabaseService.NewDatabase and does not consult
            // the UsingPtDatabase setting used elsewhere.
            Database db = Torvoza.Core.DatabaseService.NewDatabase();
            DbCommand comm = null;
            string strSql = "";
            DataSet ds = null;
            // GetFindSQL fills its results table on this connection, so the returned SELECT must
            // run on the same open connection before the using block closes it.
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                if (pageIndex == 0)
                    strSql = GetFindSQL(dsFindCondition, db, conn, out comm);
                else
                {
                    StringBuilder strSqlQuery = new StringBuilder();
                    strSqlQuery.Length = 0;
                    strSqlQuery.AppendLine("SELECT *");
                    strSqlQuery.AppendLine("FROM (");
                    // With isPage true the inner query adds RowNumber, and the outer filter keeps
                    // one page of it.
                    strSqlQuery.AppendLine("      " + GetFindSQL(dsFindCondition, db, conn, out comm, true));
                    strSqlQuery.AppendLine("     ) A");
                    strSqlQuery.AppendLine("WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd");
                    strSql = strSqlQuery.ToString();
                }
                comm.CommandText = strSql;
                // For pageIndex 3 and pageSize 20 this gives PageBegin 40 and PageEnd 60, and the
                // filter RowNumber > 40 AND RowNumber <= 60 returns rows 41 to 60 in TokenCoilID
                // order.
                db.AddInParameter(comm, "PageBegin", DbType.Int32, pageSize * (pageIndex - 1));
                db.AddInParameter(comm, "PageEnd", DbType.Int32, pageSize * pageIndex);
                comm.Connection = conn;
                DbDataAdapter adapter = db.GetDataAdapter();
                adapter.SelectCommand = comm;
                ds = new DataSet();
                adapter.Fill(ds);
                ds.Tables[0].TableName = "VipIntegralExchange";
            }
            // Removing the helper column gives paged and unpaged results the same columns.
            if (ds.Tables[0].Columns.Contains("RowNumber")) ds.Tables[0].Columns.Remove("RowNumber");
            return ds;
        }

        /// <summary>
        /// Counts every row the search conditions match, wrapping the same query that
        /// FindByPageIndex pages, so a page count can be worked out from it.
        /// </summary>
        public static int FindCount(DataSet dsFindCondition)
        {
            Database db = Torvoza.Core.DatabaseService.NewDatabase();
            DbCommand comm = null;
            string strSql = string.Empty;
            int intPageCount = 0;
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                strSql = "SELECT COUNT(1) FROM (" + GetFindSQL(dsFindCondition, db, conn, out comm) + ") A ";
                comm.CommandText = strSql;
                comm.Connection = conn;
                // COUNT(1) yields an int, so the unboxing cast matches the scalar's type.
                intPageCount = (int)comm.ExecuteScalar();
            }
            return intPageCount;
        }

        /// <summary>
        /// 获取Find SQL语句
        /// </summary>
        /// <param name="dsFindCondition">dsFindCondition</param>
        /// <param name="db">db</param>
        /// <param name="conn">conn</param>
        /// <param name="comm">comm</param>
        /// <param name="isPage">isPage : true获取分页语句</param>
        /// <returns></returns>
        private static string GetFindSQL(DataSet dsFindCondition, Database db, DbConnection conn, out DbCommand comm, bool isPage = false)
        {
            // A fresh name is taken for the table that holds the filtered rows, which the final
            // SELECT reads from.
            string strTempTableName = Torvoza.Core.DatabaseService.NewTempTableName();

            StringBuilder strSqlExcute = new StringBuilder();
            string tempTableName = Torvoza.Core.DatabaseService.DataTableToSqlTmpTable(db, conn, dsFindCondition.Tables[0]);
            #region 基本SQL语句
            strSqlExcute.Clear();
            // DISTINCT over VIP, TokenCoilID, ExchangeDate and Posted keeps one row per
            // combination, and these four columns are all a search result carries.
            strSqlExcute.AppendLine("SELECT DISTINCT a.VIP, a.TokenCoilID, a.ExchangeDate, a.Posted");
            strSqlExcute.AppendLine("INTO " + strTempTableName);
            strSqlExcute.AppendLine("FROM VIPIntegralExchange a");
            strSqlExcute.AppendLine("     INNER JOIN CustomerVIP vip ON vip.VIP = a.VIP");
            strSqlExcute.AppendLine("     LEFT JOIN [RIGHT] ro ON ro.UserNO=a.Operator");
            strSqlExcute.AppendLine("     LEFT JOIN [RIGHT] rp ON rp.UserNO=a.PostUser");
            // "WHERE 1 = 1" lets each condition below be appended with a leading AND whatever
            // number of conditions there are.
            strSqlExcute.AppendLine("WHERE 1 = 1 ");
            // The command is created here so parameters can be added to it while the conditions
            // are read; its text is replaced later with the finished SQL.
            comm = db.GetSqlStringCommand(strSqlExcute.ToString());

            #endregion 基本SQL语句

            #region 查找条件
            if (dsFindCondition != null)
            {
                // Each condition row names a field in ID and a value in DATA; IDs are lower-cased,
                // so matching ignores case, and an ID not listed in the switch adds nothing.
                foreach (DataRow row in dsFindCondition.Tables[0].Rows)
                {
                    string strID = row["ID"].ToString().ToLower();
                    object objData = row["DATA"];
                    int intCompareType = 0;
                    if (dsFindCondition.Tables[0].Columns.Contains("CompareType"))
                    {
                        // CompareType is optional; when the column is absent every condition uses
                        // the default of 0.
                        intCompareType = Torvoza.Core.ConvertService.ConvertToInt(row["CompareType"]);
                    }
                    string strDataValue = Torvoza.Core.ConvertService.ConvertToString(objData);
                    // Any CompareType other than 1 wraps the value in wildcards, so a "vip" value
                    // of A01 becomes %A01% and matches any VIP containing A01; with CompareType 1
                    // the LIKE gets the bare value.
                    if (intCompareType != 1)
                    {
                        strDataValue = "%" + strDataValue + "%";
                    }
                    switch (strID)
                    {
                        case "vip":
                            strSqlExcute.AppendLine(" AND a.VIP LIKE @VIP");
                            db.AddInParameter(comm, "VIP", DbType.AnsiString, strDataValue);
                            break;
                        case "vipname":
                            strSqlExcute.AppendLine(" AND vip.Name LIKE @VIPName");
                            db.AddInParameter(comm, "VIPName", DbType.AnsiString, strDataValue);
                            break;
                        case "tokencoilid":
                            strSqlExcute.AppendLine(" AND a.TokenCoilID LIKE @TokenCoilID");
                            db.AddInParameter(comm, "TokenCoilID", DbType.AnsiString, strDataValue);
                            break;
                        case "posted":
                            // Posted and Depose compare as booleans, and ISNULL makes a null flag
                            // in the table equal to false.
                            strSqlExcute.AppendLine(" AND ISNULL(a.Posted,0) = @Posted");
                            db.AddInParameter(comm, "Posted", DbType.Boolean, Torvoza.Core.ConvertService.ConvertToBool(objData));
                            break;
                        case "depose":
                            strSqlExcute.AppendLine(" AND ISNULL(a.Depose,0) = @Depose");
                            db.AddInParameter(comm, "Depose", DbType.Boolean, Torvoza.Core.ConvertService.ConvertToBool(objData));
                            break;
                        case "operator":
                            strSqlExcute.AppendLine(" AND a.Operator LIKE @Operator");
                            db.AddInParameter(comm, "Operator", DbType.AnsiString, strDataValue);
                            break;
                        case "operatorname":
                            strSqlExcute.AppendLine(" AND ro.UserName LIKE @OperatorName");
                            db.AddInParameter(comm, "OperatorName", DbType.AnsiString, strDataValue);
                            break;
                        case "postuser":
                            strSqlExcute.AppendLine(" AND a.PostUser LIKE @PostUser");
                            db.AddInParameter(comm, "PostUser", DbType.AnsiString, strDataValue);
                            break;
                        case "postusername":
                            strSqlExcute.AppendLine(" AND rp.UserName LIKE @PostUserName");
                            db.AddInParameter(comm, "PostUserName", DbType.AnsiString, strDataValue);
                            break;
                        case "remark":
                            strSqlExcute.AppendLine(" AND a.Remark LIKE @Remark");
                            db.AddInParameter(comm, "Remark", DbType.AnsiString, strDataValue);
                            break;
                        // Begin and end bounds are inclusive, and each bound is optional, so a
                        // begin date alone gives an open-ended range.
                        case "billdatebegin":
                            strSqlExcute.AppendLine(" AND a.ExchangeDate >= @BillDateBegin");
                            db.AddInParameter(comm, "BillDateBegin", DbType.AnsiString, Torvoza.Core.ConvertService.ConvertToDateTime(objData));
                            break;
                        case "billdateend":
                            strSqlExcute.AppendLine(" AND a.ExchangeDate <= @BillDateEnd");
                            db.AddInParameter(comm, "BillDateEnd", DbType.AnsiString, Torvoza.Core.ConvertService.ConvertToDateTime(objData));
                            break;
                        case "inputdatebegin":
                            strSqlExcute.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                            db.AddInParameter(comm, "InputDateBegin", DbType.AnsiString, Torvoza.Core.ConvertService.ConvertToDateTime(objData));
                            break;
                        case "inputdateend":
                            strSqlExcute.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                            db.AddInParameter(comm, "InputDateEnd", DbType.AnsiString, Torvoza.Core.ConvertService.ConvertToDateTime(objData));
                            break;
                        case "posteddatebegin":
                            strSqlExcute.AppendLine(" AND a.PostedDate >= @PostedDateBegin");
                            db.AddInParameter(comm, "PostedDateBegin", DbType.AnsiString, Torvoza.Core.ConvertService.ConvertToDateTime(objData));
                            break;
                        case "posteddateend":
                            strSqlExcute.AppendLine(" AND a.PostedDate <= @PostedDateEnd");
                            db.AddInParameter(comm, "PostedDateEnd", DbType.AnsiString, Torvoza.Core.ConvertService.ConvertToDateTime(objData));
                            break;
                    }
                }
            }
            // The finished text, base query plus every appended condition, replaces the
            // placeholder text before the rows are copied into the results table.
            comm.CommandText = strSqlExcute.ToString();
            comm.Connection = conn;
            comm.ExecuteNonQuery();
            #endregion 查找条件

            #region 使用临时表查询源单查询数据
            strSqlExcute.Clear();
            strSqlExcute.AppendLine("SELECT * ");
            // Row numbers are given in TokenCoilID order, which is the order FindByPageIndex's
            // page filter relies on.
            if (isPage) strSqlExcute.AppendLine("       , ROW_NUMBER() OVER (ORDER BY a.TokenCoilID ) AS RowNumber");
            strSqlExcute.AppendLine("FROM " + strTempTableName + " a ");
            comm = db.GetSqlStringCommand(strSqlExcute.ToString());
            comm.Connection = conn;
            comm.ExecuteNonQuery();
            #endregion 使用临时表查询源单查询数据

            // The caller receives only this SELECT over the filled table, which it embeds in its
            // own paging or count wrapper.
            return strSqlExcute.ToString();
        }
        #endregion 查找

        #region 审核
        /// <summary>
        /// Posts one exchange row: sets Posted, PostUser and PostedDate and returns the affected
        /// count, which is 0 when the TokenCoilID does not exist; an already posted row is posted
        /// again with the new user and time.
        /// </summary>
        public static int Post(string tokenCoilID, string userNo)
        {
            StringBuilder strSqlExcute = new StringBuilder();
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            bool blnTransaction = false;
            IDbTransaction tran = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                tran = da.Connection.BeginTransaction();
                blnTransaction = true;

                strSqlExcute.AppendLine("UPDATE VIPIntegralExchange");
                strSqlExcute.AppendLine("SET Posted=1, PostUser = @UserNo, PostedDate = GETDATE()");
                strSqlExcute.AppendLine("WHERE TokenCoilID = @TokenCoilID");
                IDataParameter[] parameters = new IDataParameter[] { 
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.ADNVARCHAR),
                    da.AddParameter("@UserNo",DataAccess.DataType.ADNVARCHAR)
                };
                parameters[0].Value = tokenCoilID;
                parameters[1].Value = userNo;
                DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandText = strSqlExcute.ToString();
                commandStruct.Parameters = parameters;
                commandStruct.CommandType = CommandType.Text;
                int tmp=da.NewCommand(commandStruct, da.Connection, tran).ExecuteNonQuery();


                GenericBusiness gBusiness = new GenericBusiness();
                gBusiness.WriteLog("服务端", userNo, "智能分公司", "审核", "审核VIP积分充值单", "智能分公司", tokenCoilID, "", "", "");
                // The flag is cleared right after Commit so that a failure in the notification
                // below does not call Rollback on a committed transaction; the post stays saved
                // and the exception still reaches the caller.
                tran.Commit();
                blnTransaction = false;

                //------------推送VIP积分同步通知------------
                System.Data.DataTable dtIntegar = Torvoza.Fgs.DAL.Generic.SelectTableDataByID(
                    "VIPIntegralExchange", "Vip, Amount", "TokenCoilID", tokenCoilID);
                // The notification is sent only when the row can be read back, and it passes just
                // the VIP of the first row returned together with a fixed text.
                if (dtIntegar.Rows.Count > 0)
                {
                    string vip = Torvoza.Core.ConvertService.ConvertToString(dtIntegar.Rows[0]["Vip"]);

                    TorvoZa.Eip.AliIntegral.AliIntegralExchange(vip, "积分换购");

                }
                //------------推送VIP积分同步通知------------


                return tmp;
            }
            catch (Exception ex)
            {
                if (blnTransaction) tran.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }

        }
        #endregion 审核

        #region 获取TokenCoil列表
        /// <summary>
        /// Lists token coils that can still be used in an exchange: posted, not deposed, with no
        /// CheckID, and not yet present in VIPIntegralExchange.
        /// </summary>
        public static DataTable GetTokenCoilList()
        {
            StringBuilder strSqlExcute = new StringBuilder();
            strSqlExcute.AppendLine("SELECT  a.*, ct.Abbrev AS SendCardCustomerAbv");
            strSqlExcute.AppendLine("FROM    TokenCoil a");
            // The INNER JOIN on SendCardCust leaves out coils whose sending customer has no
            // Customer row and adds that customer's abbreviation.
            strSqlExcute.AppendLine("        INNER JOIN Customer ct ON ct.Customer_id = a.SendCardCust");
            strSqlExcute.AppendLine("WHERE   a.Posted = 1");
            strSqlExcute.AppendLine("        AND a.Depose = 0");
            strSqlExcute.AppendLine("        AND ISNULL(a.CheckID, '') = ''");
            strSqlExcute.AppendLine("        AND NOT EXISTS ( SELECT 1");
            strSqlExcute.AppendLine("                         FROM   VIPIntegralExchange");
            strSqlExcute.AppendLine("                         WHERE  TokenCoilID = a.TokenCoilID )");
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            DataTable dt= da.ExecuteQueryDataTable(strSqlExcute.ToString());
            // The table carries TokenCoil rows but takes the same name as the exchange tables
            // returned by this class.
            dt.TableName="VipIntegralExchange";
            return dt;
        }
        #endregion

        #region 判断记录是否存在
        /// <summary>
        /// Tells whether any exchange row uses the given TokenCoilID; a null or DBNull scalar
        /// counts as false, and any count above zero as true.
        /// </summary>
        public static bool IsExists(string tokenCoilID)
        {
            bool tmp = false;

            StringBuilder strSqlExcute = new StringBuilder();
            strSqlExcute.AppendLine("SELECT  Count(1) AS Qty");
            strSqlExcute.AppendLine("FROM    VIPIntegralExchange ");
            strSqlExcute.AppendLine("WHERE TokenCoilID = @TokenCoilID");
            DataAccess da = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@TokenCoilID",DataAccess.DataType.ADNVARCHAR)
            }; 
            parameters[0].Value = tokenCoilID;
            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = strSqlExcute.ToString();
            commandStruct.Parameters = parameters;
            commandStruct.CommandType = CommandType.Text;
            object tmpObj = da.ExecuteScalar(commandStruct);
            if (tmpObj != null && tmpObj != DBNull.Value)
            {
                tmp = int.Parse(tmpObj.ToString()) > 0;
            }
            return tmp;
        }
        #endregion
    }
}
