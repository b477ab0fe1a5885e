/*
 * Serves MarketPlaceOrder records through stored procedures: search, load by id, delete and save.
 * Find turns condition rows into one string of AND clauses and hands it to the find procedure.
 * Delete and Save each run in their own connection and transaction, write a log entry before
 * committing, and roll back and rethrow on failure. Save sends its rows through a temp table and
 * returns the id the procedure leaves in @BillId.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class MarketPlaceOrderBusiness
    {
        #region 通用方法
        /// <summary>
        /// 把查询明细转成查询条件
        /// </summary>
        private static string GetCondition(DataTable dtFindCondition)
        {
            // A null table yields an empty string, as does a table whose IDs match no case below.
            if (dtFindCondition == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dtFindCondition.Rows)
            {
                // IDs are lowercased but not trimmed, and an unknown ID adds no clause.
                string id = dr["ID"].ToString().ToLower();
                switch (id)
                {
                    case "marketorderid": //单号
                        // Single quotes in DATA are doubled before the value goes inside the
                        // literal; for example marketorderid X'Y gives AND a.MarketOrderID like
                        // '%X''Y%'.
                        sb.AppendFormat(" AND a.MarketOrderID like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                        break;
                    case "marketplace": //名称
                        sb.AppendFormat(" AND a.MarketPlace like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                        break;
                    case "year": // 年份
                        // Year and Month match as substrings of their text, so a month value of 2
                        // also matches 12.
                        sb.AppendFormat(" AND a.[Year] like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                        break;
                    case "month": // 月份
                        sb.AppendFormat(" AND a.Month like '%{0}%'", dr["DATA"].ToString().Replace("'", "''"));
                        break;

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
            // dsFindCondition must contain at least one table. GetCondition only tolerates a null
            // table.
            DataTable dtFindCondition = dsFindCondition.Tables[0];

            DataAccess db = new DataAccess();

            IDataParameter[] parms = new IDataParameter[1];
            parms[0] = db.AddParameter("@Condition", DataAccess.DataType.NVarChar);
            // Each clause begins with AND and uses alias a, so the procedure must append the text
            // after a WHERE over a table aliased a.
            parms[0].Value = MarketPlaceOrderBusiness.GetCondition(dtFindCondition);

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_MarketPlaceOrder_Find";
            cs.Parameters = parms;
            cs.CommandType = CommandType.StoredProcedure;
            return db.ExecuteQueryDataSet(cs);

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
            DataAccess db = new DataAccess();

            IDataParameter[] parms = new IDataParameter[1];
            // The id reaches the select procedure as a parameter.
            parms[0] = db.AddParameter("@MarketOrderID", DataAccess.DataType.NVarChar);
            parms[0].Value = id;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_MarketPlaceOrder_SelectByID";
            cs.CommandType = CommandType.StoredProcedure;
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
            DataAccess db = new DataAccess();

            bool dbTransactionStarted = false;
            IDbTransaction dbTransaction = null;
            try
            {
                // Opens a dedicated connection and transaction for the delete and its log entry.
                db.ManualConnection = true;
                db.Connection = db.NewConnection();

                db.Connection.Open();

                dbTransaction = db.Connection.BeginTransaction();
                dbTransactionStarted = true;

                IDataParameter[] parms = new IDataParameter[1];
                parms[0] = db.AddParameter("@MarketOrderID", DataAccess.DataType.NVarChar);
                parms[0].Value = billId;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_MarketPlaceOrder_DeleteByID";
                cs.Parameters = parms;
                cs.CommandType = CommandType.StoredProcedure;

                int result = db.NewCommand(cs, db.Connection, dbTransaction).ExecuteNonQuery();
                GenericBusiness gs = new GenericBusiness();
                // The log write runs before Commit, so an exception from it rolls the delete back
                // and is rethrown.
                gs.WriteLog("服务端", user, "NewPos", "删除", "删除商场排名单据", "NewPos", billId, "", "", "");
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
            DataTable dataInfo = ds.Tables[0];
            // Renames the caller's first table in place before it is copied to the temp table.
            dataInfo.TableName = "MarketPlaceOrder";

            DataAccess db = new DataAccess();

            bool dbTransactionStarted = false;

            IDbTransaction dbTransaction = null;

            try
            {
                db.ManualConnection = true;

                // The rows reach pn_MarketPlaceOrder_Save through a temp table named in
                // @MarketPlaceOrder. The transaction is then begun on the db.Connection this call
                // leaves open.
                string tmpTableName = db.DataTableToSqlTmpTable(string.Empty, dataInfo);

                dbTransaction = db.Connection.BeginTransaction();
                dbTransactionStarted = true;

                IDataParameter[] parms = new IDataParameter[3];
                parms[0] = db.AddParameter("@IsModify", DataAccess.DataType.Bit);
                parms[0].Value = isModify ? 1 : 0;
                parms[1] = db.AddParameter("@MarketPlaceOrder", DataAccess.DataType.NVarChar);
                parms[1].Value = tmpTableName;
                // @BillId is input and output, up to 50 characters. The value the procedure leaves
                // there is what gets logged and returned.
                parms[2] = db.AddParameter("@BillId", DataAccess.DataType.NVarChar, 50);
                parms[2].Value = billId;
                parms[2].Direction = ParameterDirection.InputOutput;

                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "pn_MarketPlaceOrder_Save";
                cs.Parameters = parms;
                cs.CommandType = CommandType.StoredProcedure;

                IDbCommand dbCommand = db.NewCommand(cs, db.Connection, dbTransaction);
                int result = dbCommand.ExecuteNonQuery();

                billId = parms[2].Value.ToString();
                GenericBusiness gs = new GenericBusiness();
                // Log text depends on isModify. The log write comes before Commit, so its failure
                // undoes the save.
                gs.WriteLog("服务端", user, "NewPos", "保存", isModify ? "修改商场排名单据" : "新增商场排名单据", "NewPos", billId, "", "", "");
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
    }
}
