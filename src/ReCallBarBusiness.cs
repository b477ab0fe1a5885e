/*
 * Saves, searches and deletes ReCallBar records through stored procedures. Each public method
 * builds a DataAccess that takes a connection string from Torvoza.Core when the UsingPtDatabase
 * app setting is exactly "true". Save stages the table's added, modified and deleted rows into
 * three ##-prefixed temp tables and passes their names to pn_ReCallBar_Save, all in one command
 * list given to ExecuteTran. Find turns a table of ID/DATA pairs into an SQL condition string
 * through GetCondition and passes it to pn_ReCallBar_Find. The remaining methods call procedures
 * keyed by VIP or CallID.
 */
using System;
using System.Collections;
using System.Data;
using System.Configuration;
using System.Text;
using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// 回访记录管理业务处理
    /// </summary>
    public class ReCallBarBusiness
    {
        #region Public Method

        /// <summary>
        /// 保存回访记录
        /// </summary>
        /// <param name="ds">待保存的回访记录数据集</param>
        public static void Save(DataSet ds)
        {
            // Renames the caller's first table in place, to the same name SelectByVip gives its
            // result.
            DataTable dt = ds.Tables[0];
            dt.TableName = "ReCallBar";
            DataAccess dataAccess = new DataAccess();
            // The comparison is exact and case-sensitive: a missing key gives null and "True" does
            // not match, so both leave the default connection string.
            bool usingPtDatabase = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";
            if (usingPtDatabase)
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }


            ArrayList al = new ArrayList();
            StringBuilder sbSql = new StringBuilder();

            // Each staging name is a hyphenated GUID with a ## prefix, unique per call, so it must
            // be bracketed wherever it appears in SQL.
            string delTable = "##" + Guid.NewGuid().ToString();
            string updateTable = "##" + Guid.NewGuid().ToString();
            string insertTable = "##" + Guid.NewGuid().ToString();
            sbSql.Length = 0;
            // SELECT TOP 0 * INTO clones ReCallBar's columns with no rows. This batch is the first
            // command in the list, so the tables exist before any staged insert runs.
            sbSql.AppendFormat("SELECT TOP 0 * INTO [{0}] FROM ReCallBar", delTable);
            sbSql.AppendLine();
            sbSql.AppendFormat("SELECT TOP 0 * INTO [{0}] FROM ReCallBar", updateTable);
            sbSql.AppendLine();
            sbSql.AppendFormat("SELECT TOP 0 * INTO [{0}] FROM ReCallBar", insertTable);
            sbSql.AppendLine();

            DataAccess.CommandStruct csNew;
            csNew = new DataAccess.CommandStruct();
            csNew.CommandText = sbSql.ToString();
            csNew.CommandType = CommandType.Text;
            al.Add(csNew);

            // Commands are appended in row order. Unchanged and Detached rows reach the default
            // branch, whose continue moves to the next row without adding a command.
            foreach (DataRow dr in dt.Rows)
            {
                sbSql.Length = 0;
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        sbSql.AppendFormat("INSERT INTO [{0}] (", insertTable);
                        break;
                    case DataRowState.Modified:
                        sbSql.AppendFormat("INSERT INTO [{0}] (", updateTable);
                        break;
                    case DataRowState.Deleted:
                        sbSql.AppendFormat("INSERT INTO [{0}] (", delTable);
                        break;
                    default:
                        continue;
                }
                // Only these ten columns are supplied by name; any other ReCallBar column is left
                // unset in the staging row.
                sbSql.AppendLine("VIP,CallID,Call_Date,CallText,ReCallUserType,ReCallUserName");
                sbSql.AppendLine(",DisposerType,DisposerName,ReCallResult,Remark");
                sbSql.AppendLine(") VALUES(");
                sbSql.AppendLine("@VIP,@CallID,@Call_Date,@CallText,@ReCallUserType,@ReCallUserName");
                sbSql.AppendLine(",@DisposerType,@DisposerName,@ReCallResult,@Remark");
                sbSql.AppendLine(")");

                IDataParameter[] prams = new IDataParameter[10];
                prams[0] = dataAccess.AddParameter("@VIP", DataAccess.DataType.VarChar);
                // A deleted row keeps only its Original version, and reading its current values
                // would throw. So each field reads Original for deleted rows and Default for added
                // or modified ones.
                prams[0].Value = dr["VIP", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[1] = dataAccess.AddParameter("@CallID", DataAccess.DataType.VarChar);
                object obj = dr["CallID", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                // CallID is the only field whose null or DBNull is replaced, with an empty string;
                // the other fields pass DBNull through unchanged.
                if (obj == DBNull.Value || obj == null) obj = "";
                prams[1].Value = obj;
                prams[2] = dataAccess.AddParameter("@Call_Date", DataAccess.DataType.DateTime);
                prams[2].Value = dr["Call_Date", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[3] = dataAccess.AddParameter("@CallText", DataAccess.DataType.VarChar);
                prams[3].Value = dr["CallText", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[4] = dataAccess.AddParameter("@ReCallUserType", DataAccess.DataType.VarChar);
                prams[4].Value = dr["ReCallUserType", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[5] = dataAccess.AddParameter("@ReCallUserName", DataAccess.DataType.VarChar);
                prams[5].Value = dr["ReCallUserName", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[6] = dataAccess.AddParameter("@DisposerType", DataAccess.DataType.VarChar);
                prams[6].Value = dr["DisposerType", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[7] = dataAccess.AddParameter("@DisposerName", DataAccess.DataType.VarChar);
                prams[7].Value = dr["DisposerName", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[8] = dataAccess.AddParameter("@ReCallResult", DataAccess.DataType.VarChar);
                prams[8].Value = dr["ReCallResult", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                prams[9] = dataAccess.AddParameter("@Remark", DataAccess.DataType.VarChar);
                prams[9].Value = dr["Remark", dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
                DataAccess.CommandStruct cs;
                cs = new DataAccess.CommandStruct();
                cs.CommandText = sbSql.ToString();
                cs.Parameters = prams;
                cs.CommandType = CommandType.Text;
                al.Add(cs);
            }

            // The procedure receives only the three staging table names as strings. It is appended
            // last, so it comes after every staged insert.
            IDataParameter[] prms = new IDataParameter[3];
            prms[0] = dataAccess.AddParameter("@DelTable", DataAccess.DataType.VarChar);
            prms[0].Value = delTable;
            prms[1] = dataAccess.AddParameter("@UpdateTable", DataAccess.DataType.VarChar);
            prms[1].Value = updateTable;
            prms[2] = dataAccess.AddParameter("@InsertTable", DataAccess.DataType.VarChar);
            prms[2].Value = insertTable;
            DataAccess.CommandStruct cs_;
            cs_ = new DataAccess.CommandStruct();
            cs_.CommandText = "pn_ReCallBar_Save";
            cs_.Parameters = prms;
            cs_.CommandType = CommandType.StoredProcedure;
            al.Add(cs_);
            // The list goes to ExecuteTran in this order: table creation, then the staged inserts,
            // then the procedure call.
            dataAccess.ExecuteTran(al);
        }

        /// <summary>
        /// 根据查询语句生成SQL条件语句
        /// </summary>
        /// <param name="dtFindCondition">SQL条件数据表</param>
        /// <returns>生成的SQL条件语句</returns>
        private static string GetCondition(DataTable dtFindCondition)
        {
            if (dtFindCondition == null) return "";
            StringBuilder sbWhere = new StringBuilder();
            // Each recognised ID adds one fragment that begins with " AND " and refers to alias a;
            // IDs are compared lower-cased, and unknown ones add nothing. For rows (VIP, V01) and
            // (CallText, late) the result is " AND a.VIP = 'V01' AND a.CallText LIKE '%late%'".
            foreach (DataRow dr in dtFindCondition.Rows)
            {
                string strID = dr["ID"].ToString().ToLower();
                switch (strID)
                {
                    case "vip":
                        // VIP is an exact match. The other text fields use LIKE with % on both
                        // sides, so they match the text anywhere in the column value.
                        sbWhere.AppendFormat(" AND a.VIP = '{0}'", SqlLiteral(dr["DATA"]));
                        break;
                    case "callid":
                        sbWhere.AppendFormat(" AND a.CallID LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "calltext":
                        sbWhere.AppendFormat(" AND a.CallText LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "recallusertype":
                        sbWhere.AppendFormat(" AND a.ReCallUserType LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "recallusername":
                        sbWhere.AppendFormat(" AND a.ReCallUserName LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "disposertype":
                        sbWhere.AppendFormat(" AND a.DisposerType LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "disposername":
                        sbWhere.AppendFormat(" AND a.DisposerName LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "recallresult":
                        sbWhere.AppendFormat(" AND a.ReCallResult LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "remark":
                        sbWhere.AppendFormat(" AND a.Remark LIKE '%{0}%'", SqlLiteral(dr["DATA"]));
                        break;
                    case "call_datebegin":
                        // Dates are compared as quoted strings and both bounds are inclusive. The
                        // DATA text must be in a form SQL Server can convert to Call_Date's type.
                        sbWhere.AppendFormat(" AND a.Call_Date>='{0}'", SqlLiteral(dr["DATA"]));
                        break;
                    case "call_dateend":
                        sbWhere.AppendFormat(" AND a.Call_Date<='{0}'", SqlLiteral(dr["DATA"]));
                        break;
                }
            }
            return sbWhere.ToString();
        }

        /// <summary>
        /// 转义SQL字符串常量中的内容
        /// </summary>
        private static string SqlLiteral(object value)
        {
            // Same escaping as in PromotionBusiness: null becomes an empty string and single
            // quotes are doubled.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 查询指定回访记录
        /// </summary>
        /// <param name="dsFindCondition">查询的表的条件集合</param>
        /// <returns>查询到的回访信息</returns>
        public static DataTable Find(DataSet dsFindCondition)
        {
            DataTable dtFindCondition = dsFindCondition.Tables[0];
            DataAccess dataAccess = new DataAccess();
            bool usingPtDatabase = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";
            if (usingPtDatabase)
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }

            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@Condition", DataAccess.DataType.VarChar);
            // The whole condition travels as one text value. A null condition table sends an empty
            // string, and since the fragments name alias a they only fit a query using that alias.
            prams[0].Value = GetCondition(dtFindCondition);
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_ReCallBar_Find";
            cs.Parameters = prams;
            cs.CommandType = CommandType.StoredProcedure;
            return dataAccess.ExecuteQueryDataTable(cs);
        }
        /// <summary>
        /// 根据查询条件查询数据
        /// </summary>
        /// <param name="vip">VIP查询条件</param>
        /// <returns>返回查询到的回访信息</returns>
        public static DataSet SelectByVip(string vip)
        {
            DataAccess dataAccess = new DataAccess();
            bool usingPtDatabase = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";
            if (usingPtDatabase)
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }

            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.VarChar);
            prams[0].Value = vip;
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_ReCallBar_SelectByVip";
            cs.Parameters = prams;
            cs.CommandType = CommandType.StoredProcedure;
            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);
            // Only the first result table is renamed, matching the name Save sets, so the same
            // DataSet can be edited and passed back to Save.
            ds.Tables[0].TableName = "ReCallBar";
            return ds;
        }

        /// <summary>
        /// 根据VIP删除回访记录
        /// </summary>
        /// <param name="vip">VIP关键字</param>
        /// <returns>返回删除的行数</returns>
        public static int DeleteByVip(string vip)
        {
            DataAccess dataAccess = new DataAccess();
            bool usingPtDatabase = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";
            if (usingPtDatabase)
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }

            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.VarChar);
            prams[0].Value = vip;
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_ReCallBar_DeleteByVip";
            cs.Parameters = prams;
            cs.CommandType = CommandType.StoredProcedure;
            // Returns the count that ExecuteNonQuery reports for the procedure call.
            return dataAccess.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// 根据CallId删除指定的回访信息
        /// </summary>
        /// <param name="id">CallId关键字</param>
        /// <returns>删除的行数</returns>
        public static int DeleteByCallID(string id)
        {
            DataAccess dataAccess = new DataAccess();
            bool usingPtDatabase = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";
            if (usingPtDatabase)
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }

            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@CallId", DataAccess.DataType.VarChar);
            prams[0].Value = id;
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_ReCallBar_DeleteByCallId";
            cs.Parameters = prams;
            cs.CommandType = CommandType.StoredProcedure;
            return dataAccess.ExecuteNonQuery(cs);
        }
        #endregion
    }
}
