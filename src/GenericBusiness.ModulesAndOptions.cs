/*
 * Wraps the program's DataAccess helper, plus one Enterprise Library Database, in per-call
 * database helpers for module setup, key/value option lookup and storage, audit logging, schema
 * and goods existence checks, latest stock and password dates, timestamp-based dictionary pulls
 * and retail price queries. Each method creates its own DataAccess or Database, binds named
 * parameters, runs one or a few commands and turns the raw scalar or table into a plain result.
 * When no data comes back they return false, "", zero, DateTime.MinValue or an empty array rather
 * than null. SaveBase and GetInitModuleDataSet do the most reshaping. SaveBase turns every row of
 * a DataSet into a stored-procedure call, and GetInitModuleDataSet drops rows that do not match a
 * version string.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Dorvitec.DB;
using Dorvitec.Io;
using Torvoza.Core;

namespace LorsaTix
{
    #region 泛型类。GenericBusiness
    /// <summary>
    /// 泛型类
    /// </summary>
    public partial class GenericBusiness
    {
        #region 存储过程方法
        /// <summary>
        /// 用于保存修复，核算基本档案。
        /// </summary>
        /// <param name="id">基本档案ID。（定义路径的ID）</param>
        /// <param name="ds">DataSet数据源。（要执行的存储过程是以后面字段为数据源循环执行的存储过程。）</param>
        public void SaveBase(int id, DataSet ds)
        {
            // Returns without touching the database when there is no table or the first table has
            // no rows; only Tables[0] is ever read.
            if (ds.Tables.Count <= 0) return;
            if (ds.Tables[0].Rows.Count <= 0) return;
            int colNum = ds.Tables[0].Columns.Count;
            // Two columns are the minimum because the last column always feeds @p0 and at least
            // one earlier column feeds the remaining parameters.
            if (colNum <= 1) return; //必须至少两列。

            // One DataAccess instance builds every parameter and runs both the lookup call and the
            // final batch.
            DataAccess dataAccess = new DataAccess(); //创建数据读取。

            //取得当前执行命令所要的参数个数。
            int paramCount = 0;
            string procName = "";
            // The lookup takes @id as input and returns, as outputs, how many parameters the save
            // procedure expects and the name of that procedure (at most 50 characters).
            IDataParameter[] dateparams = new IDataParameter[3];
            dateparams[0] = dataAccess.AddParameter("@id", DataAccess.DataType.Int);
            dateparams[0].Value = id;
            dateparams[1] = dataAccess.AddParameter("@paramCount", DataAccess.DataType.Int);
            dateparams[1].Direction = ParameterDirection.Output;
            dateparams[2] = dataAccess.AddParameter("@saveProcName", DataAccess.DataType.String, 50);
            dateparams[2].Direction = ParameterDirection.Output;

            dataAccess.ExecuteNonQuery(new DataAccess.CommandStruct
            {//取得当前基本档案定义在基本档案表中的参数。
                CommandText = "pn_GetBaseParamCount",
                CommandType = CommandType.StoredProcedure,
                Parameters = dateparams
            });
            // A DBNull output leaves paramCount at 0 and procName at "", so these locals keep
            // their defaults when the definition is not found.
            if (dateparams[1].Value != DBNull.Value)
                paramCount = int.Parse(dateparams[1].Value.ToString());
            if (dateparams[2].Value != DBNull.Value)
                procName = dateparams[2].Value.ToString();

            // Commands are only collected here; nothing is executed until every row has been
            // turned into a CommandStruct.
            ArrayList cmdList = new ArrayList();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // The layout below fills exactly paramCount slots when paramCount is at least 2.
                // @p0 holds the last column, @p1 to @p(paramCount-2) hold the leading columns in
                // order, and the final slot holds the leftover columns joined by commas.
                IDataParameter[] parameters = new IDataParameter[paramCount];
                //保存执行该存储过程返回的ID(这个ID一般是新添记录的ID，而不是基本档目表的id)
                parameters[0] = dataAccess.AddParameter("@p0", DataAccess.DataType.String);
                // Worked example: with columns c0,c1,c2,c3 (colNum 4) and paramCount 3, @p0 gets
                // c3 here, the loop sets @p1 to c0 and stops at i=2, and the block below sets @p2
                // to "c1,c2".
                parameters[0].Value = row[colNum - 1];
                int i = 1;
                //执行前 paramCount-1 个参数。
                for (i = 1; i < paramCount - 1; i++)
                {
                    parameters[i] = dataAccess.AddParameter("@p" + i.ToString(), DataAccess.DataType.String);
                    // Parameter i takes column i-1 because column positions are shifted by one,
                    // since @p0 is reserved for the last column.
                    parameters[i].Value = row[i - 1];
                }
                //如果参数不足，其他参数为行中的其他字段
                if (i < colNum)
                {
                    // The last slot is filled only when columns remain (i < colNum); otherwise it
                    // stays unset. The join covers row[i-1] through row[colNum-2], so the last
                    // column never appears twice.
                    parameters[i] = dataAccess.AddParameter("@p" + i.ToString(), DataAccess.DataType.String);
                    string strOth = "";
                    // Each joined value is trimmed, unlike the positional values above, and every
                    // value is prefixed with a comma.
                    for (int j = i; j < colNum; j++)
                        strOth = strOth + "," + row[j - 1].ToString().Trim();
                    // Strips the leading comma that the loop puts before the first value.
                    if (!strOth.Equals("")) strOth = strOth.Substring(1);
                    parameters[i].Value = strOth;
                }

                //保存CommandStruct。
                cmdList.Add(new DataAccess.CommandStruct
                {
                    CommandText = procName,
                    Parameters = parameters,
                    CommandType = CommandType.StoredProcedure
                });
            }

            //执行连接操作的SQL语句
            if (GlobalResource.IoLogDB)
            {
                // The database log entry is written before the batch runs, so it appears even when
                // execution then fails.
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + procName + "。");
            }
            // All rows' commands are handed to ExecuteTran in one call, and the success log below
            // is written only if that call returns without throwing.
            dataAccess.ExecuteTran(cmdList);

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行SaveBase(...)。");
        }

        #endregion

        #region | 用于模块选择 --- SaveMode(string mode) 保存当前选择模块

        /// <summary>
        /// 保存当前选择模块
        /// </summary>
        /// <param name="mode">模块名称</param>
        public void SaveMode(string mode)
        {
            // An existing mode is left alone, so calling this repeatedly with the same name
            // inserts at most one row from this caller.
            if (IsExistsMode(mode)) return;
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            comstruct.CommandText = "INSERT INTO dictMode (mode) VALUES(@p1)";
            comstruct.CommandType = CommandType.Text;
            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            dataparams[0].Value = mode;
            comstruct.Parameters = dataparams;
            // The insert is a plain parameterised statement, so no stored procedure is involved in
            // saving a mode.
            dataAccess.ExecuteNonQuery(comstruct);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行SaveMode(...)。");
        }

        #endregion

        #region | 用于模块选择 --- bool IsExistsMode(string mode) 判断是否存在该模块

        /// <summary>
        /// 判断是否存在该模块
        /// </summary>
        /// <param name="mode">模块名称</param>
        public bool IsExistsMode(string mode)
        {
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            comstruct.CommandText = "SELECT COUNT(*) FROM dictMode WHERE mode=@p1";
            comstruct.CommandType = CommandType.Text;
            IDataParameter[] dataparams = new IDataParameter[1];
            dataparams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            dataparams[0].Value = mode;
            comstruct.Parameters = dataparams;
            // COUNT(*) comes back as a boxed int, which the direct (int) cast below relies on.
            object obj = dataAccess.ExecuteScalar(comstruct);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行IsExistsMode(...)。");
            // A DBNull or zero count means the mode is absent; any positive count means it exists.
            if (obj == DBNull.Value) return false;
            else if ((int)obj <= 0) return false;
            else return true;
        }

        #endregion

        #region | 用于模块选择 --- string[] GetModeList() 取得模块列表
        /// <summary>
        /// 取得模块列表
        /// </summary>
        /// <returns></returns>
        public string[] GetModeList()
        {
            // Starts as an empty array so callers get zero elements, not null, when the query
            // returns no table or no rows.
            string[] list = new string[0];
            DataAccess dataAccess = new DataAccess();
            DataTable dt = dataAccess.ExecuteQueryDataTable("SELECT mode FROM dictMode");
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetModeList(...)。");
            if (dt != null)
                if (dt.Rows.Count >= 1)
                {
                    list = new string[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Only the first column (mode) of each row is used, converted with
                        // ToString.
                        list[i] = dt.Rows[i][0].ToString();
                    }
                }
            return list;
        }
        #endregion

        #region | 用于模块选择 --- DataSet GetBaseDataSetByID(int id) 通过ID取得基本档案路径对应表记录

        /// <summary>
        /// 通过ID取得基本档案路径对应表记录
        /// </summary>
        /// <param name="id">ID</param>
        public DataSet GetBaseDataSetByID(int id)
        {
            DataSet ds = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] Dataparams = new IDataParameter[1];
            Dataparams[0] = dataAccess.AddParameter("@id", DataAccess.DataType.Int);
            Dataparams[0].Value = id;
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            comstruct.CommandText = "pn_GetBaseByID";
            comstruct.CommandType = CommandType.StoredProcedure;
            comstruct.Parameters = Dataparams;
            // Returns whatever DataSet the stored procedure produces, unchanged; callers such as
            // SaveBase-style code read the path definition from it.
            ds = dataAccess.ExecuteQueryDataSet(comstruct);
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行过程pn_GetBaseByID()。");
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetBaseDataSetByID()。");
            return ds;
        }

        #endregion

        #region | 用于模块选择 --- InitModule(int id, string accountNo) 初始化指定模块

        /// <summary>
        /// 初始化指定模块
        /// </summary> 
        public void InitModule(int id, string accountNo)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] Dataparams = new IDataParameter[2];
            Dataparams[0] = dataAccess.AddParameter("@id", DataAccess.DataType.Int);
            Dataparams[0].Value = id;
            Dataparams[1] = dataAccess.AddParameter("@accountNo", DataAccess.DataType.String);
            Dataparams[1].Value = accountNo;
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            comstruct.CommandText = "pn_InitModule";
            comstruct.CommandType = CommandType.StoredProcedure;
            comstruct.Parameters = Dataparams;
            // Runs pn_InitModule for the given id and account number; the method returns nothing,
            // and the only outcome visible here is the log lines.
            dataAccess.ExecuteNonQuery(comstruct);
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行过程pn_InitModule()。");
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行InitModule()。");
        }
        #endregion

        #region | 用于模块选择 --- DataSet GetInitModuleDataSet() 取得可初始化模块的数据源

        /// <summary>
        /// 取得可初始化模块的数据源
        /// </summary>
        public DataSet GetInitModuleDataSet(string version)
        {
            DataSet ds = null;
            DataAccess dataAccess = new DataAccess();
            // An empty parameter array is passed, so version takes no part in the query and is
            // applied only in the filtering below.
            IDataParameter[] Dataparams = new IDataParameter[0];
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            comstruct.CommandText = "pn_GetInitModule";
            comstruct.CommandType = CommandType.StoredProcedure;
            comstruct.Parameters = Dataparams;
            ds = dataAccess.ExecuteQueryDataSet(comstruct);

            if (ds.Tables.Count >= 1)
            {
                //移除不属于当前版本的模块。
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // SoftExplain is passed through Encrypt with a fixed key before matching, and
                    // Common.ToString turns the column value into a string first.
                    string softExplain = Encrypt(Common.ToString(dr["SoftExplain"]), "ENCRYPTION_KEY_PLACEHOLDER");
                    // The text after the first "***" is kept only when the marker is found after
                    // the first character (IndexOf > 0). A marker at position 0, or no marker,
                    // leaves the whole string in place.
                    if (softExplain.IndexOf("***") > 0)
                    {
                        softExplain = softExplain.Substring(softExplain.IndexOf("***") + 3);
                    }
                    // A row is dropped when version does not occur anywhere in the resulting text,
                    // so a version of "" keeps every row.
                    if (softExplain.IndexOf(version) == -1)
                    {
                        // Delete only marks the row as deleted, which keeps the foreach
                        // enumeration valid; the rows are physically removed by AcceptChanges
                        // afterwards.
                        dr.Delete();
                    }
                }
                // Commits the deletions so the returned table holds only modules for the given
                // version and has no pending row changes.
                ds.AcceptChanges();
            }
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行过程pn_GetInitModule()。");
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetInitModuleDataSet()。");
            return ds;
        }
        #endregion

        #region | 用于特殊用途 --- MustBuisnessManID() 必须包含经办人ID。

        /// <summary>
        /// 必须包含经办人ID。
        /// </summary>
        public bool MustBuisnessManID()
        {
            //1.取得参数Options中的MustBuisnessManID的值。
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();
            // ISNULL turns a NULL Data into 0, so a present but empty option counts as off.
            comSt.CommandText = @"SELECT ISNULL(Data,0) FROM Options WHERE [Name]='MustBuisnessManID'";
            comSt.CommandType = CommandType.Text;
            DataTable dt = dataAccess.ExecuteQueryDataTable(comSt);
            if (dt == null || dt.Rows.Count <= 0) return false;
            // Only a value that is exactly "1" after trimming enables the rule; a missing row,
            // "0", "true" or any other text yields false.
            if (dt.Rows[0][0].ToString().Trim().Equals("1")) return true;
            return false;
        }

        #endregion

        #region | 用于特殊用途 --- string GetOptions(string options) 取得全局选项

        /// <summary>
        /// 取得参数
        /// </summary>
        public string GetOptions(string Options)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] dParams = new IDataParameter[1];
            dParams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            // A null name is sent as "", which matches only an option whose name is empty.
            dParams[0].Value = Options ?? "";
            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();
            comSt.CommandText = @"SELECT ISNULL(Data,'') FROM Options WHERE [Name]=@p1";
            comSt.CommandType = CommandType.Text;
            comSt.Parameters = dParams;
            DataTable dt = dataAccess.ExecuteQueryDataTable(comSt);
            // The first row's Data is returned trimmed, and "" is returned when no option of that
            // name exists.
            if (dt == null || dt.Rows.Count <= 0) return "";
            return dt.Rows[0][0].ToString().Trim();
        }

        #endregion
        #region | 用于特殊用途 --- string GetCustomerOptions(string Customer_ID, string Options) 取得客户参数

        /// <summary>
        /// 取得参数
        /// </summary>
        public string GetCustomerOptions(string Customer_ID, string Options)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] dParams = new IDataParameter[2];
            dParams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            // Customer_ID is compared with ChannelID, so null becomes "" and matches no real
            // customer channel.
            dParams[0].Value = Customer_ID ?? "";
            dParams[1] = dataAccess.AddParameter("@p2", DataAccess.DataType.String);
            dParams[1].Value = Options ?? "";
            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();
            // Customer and warehouse options are both matched on ChannelID and told apart by
            // OptionType.
            comSt.CommandText = @"SELECT ISNULL(Data,'') FROM ChannelOptions WHERE OptionType = 'Customer' AND ChannelID = @p1 AND [Name]=@p2";
            comSt.CommandType = CommandType.Text;
            comSt.Parameters = dParams;
            DataTable dt = dataAccess.ExecuteQueryDataTable(comSt);
            // Missing options return "" instead of null, the same as GetOptions.
            if (dt == null || dt.Rows.Count <= 0) return "";
            return dt.Rows[0][0].ToString().Trim();
        }

        #endregion
        #region | 用于特殊用途 --- string GetWarehouseOptions(string Warehouse_No, string Options) 取得仓库参数

        /// <summary>
        /// 取得参数
        /// </summary>
        public string GetWarehouseOptions(string Warehouse_No, string Options)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] dParams = new IDataParameter[2];
            dParams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            // The warehouse number is matched against ChannelID in ChannelOptions, with OptionType
            // 'Warehouse' keeping it apart from customer options.
            dParams[0].Value = Warehouse_No ?? "";
            dParams[1] = dataAccess.AddParameter("@p2", DataAccess.DataType.String);
            dParams[1].Value = Options ?? "";
            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();
            comSt.CommandText = @"SELECT ISNULL(Data,'') FROM ChannelOptions WHERE OptionType = 'Warehouse' AND ChannelID = @p1 AND [Name]=@p2";
            comSt.CommandType = CommandType.Text;
            comSt.Parameters = dParams;
            DataTable dt = dataAccess.ExecuteQueryDataTable(comSt);
            if (dt == null || dt.Rows.Count <= 0) return "";
            return dt.Rows[0][0].ToString().Trim();
        }

        #endregion

        #region | 用于特殊用途 --- string GetOptions(string options) 取得全局选项

        /// <summary>
        /// 取得参数
        /// </summary>
        public string GetOptions(DataAccess da, string Options)
        {
            // This overload lets a caller reuse its own DataAccess; passing null falls back to a
            // new instance and gives the same result as GetOptions(string).
            if (da == null) da = new DataAccess();
            DataTable dt = null;
            IDataParameter[] dParams = new IDataParameter[1];
            dParams[0] = da.AddParameter("@p1", DataAccess.DataType.String);
            dParams[0].Value = Options ?? "";
            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();
            comSt.CommandText = @"SELECT ISNULL(Data,'') FROM Options WHERE [Name]=@p1";
            comSt.CommandType = CommandType.Text;
            comSt.Parameters = dParams;
            dt = da.ExecuteQueryDataTable(comSt);
            if (dt == null || dt.Rows.Count <= 0) return "";
            return dt.Rows[0][0].ToString().Trim();
        }

        #endregion
        #region | 用于特殊用途 --- void SaveOptions(string key,string data) 保存字典参数

        /// <summary>
        /// 保存字典参数
        /// </summary>
        public void SaveOptions(string key, string data)
        {
            // Upserts one global option: key and data are bound as @p1 and @p2 and used by both
            // branches of the batch below.
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] dParams = new IDataParameter[2];
            dParams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            dParams[0].Value = key;
            dParams[1] = dataAccess.AddParameter("@p2", DataAccess.DataType.String);
            dParams[1].Value = data;
            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();

            StringBuilder sbSql = new StringBuilder();
            // The IF EXISTS / UPDATE / ELSE INSERT batch runs as a single command, so a second
            // save with the same key updates its row instead of inserting a duplicate.
            sbSql.AppendLine("IF EXISTS (SELECT * FROM Options WHERE [Name]=@p1)");
            sbSql.AppendLine("UPDATE Options SET [Data]=@p2 WHERE [Name]=@p1");
            sbSql.AppendLine("ELSE");
            sbSql.AppendLine("INSERT Options([Name],[Data]) Values(@p1,@p2)");
            comSt.CommandText = sbSql.ToString();
            comSt.CommandType = CommandType.Text;
            comSt.Parameters = dParams;
            dataAccess.ExecuteNonQuery(comSt);
        }

        #endregion

        #region | 用于特殊用途 --- void WriteLog() 写入核心事件日志

        /// <summary>
        /// 写入核心事件日志
        /// </summary>
        /// <param name="ClientHost">客户端IP</param>
        /// <param name="UserNo">操作员编号</param>
        /// <param name="ModuleName">模块名称</param>
        /// <param name="Action">操作类型</param>
        /// <param name="Remark">操作描述</param>
        public void WriteLog(string ClientHost, string UserNo, string ModuleName, string Action, string Remark, string F1, string F2, string F3, string F4, string F5)
        {
            // Convenience overload that logs on a fresh DataAccess with no transaction.
            DataAccess dataAccess = new DataAccess();
            WriteLog(dataAccess, null, ClientHost, UserNo, ModuleName, Action, Remark, F1, F2, F3, F4, F5);
        }

        /// <summary>
        /// Inserts one SysLog row from ten string fields. LogTime is taken from the database
        /// server's GETDATE(), not the client clock.
        /// </summary>
        public void WriteLog(DataAccess dataAccess, IDbTransaction tran, string ClientHost, string UserNo, string ModuleName, string Action, string Remark, string F1, string F2, string F3, string F4, string F5)
        {
            // The order of the array does not matter to the SQL, which binds by parameter name.
            IDataParameter[] dataParams = new IDataParameter[10];
            dataParams[0] = dataAccess.AddParameter("@ClientHost", DataAccess.DataType.String);
            dataParams[0].Value = ClientHost;
            dataParams[1] = dataAccess.AddParameter("@UserNo", DataAccess.DataType.String);
            dataParams[1].Value = UserNo;
            dataParams[2] = dataAccess.AddParameter("@ModuleName", DataAccess.DataType.String);
            dataParams[2].Value = ModuleName;
            dataParams[3] = dataAccess.AddParameter("@Action", DataAccess.DataType.String);
            dataParams[3].Value = Action;
            dataParams[4] = dataAccess.AddParameter("@Remark", DataAccess.DataType.String);
            dataParams[4].Value = Remark;
            dataParams[5] = dataAccess.AddParameter("@F1", DataAccess.DataType.String);
            dataParams[5].Value = F1;
            dataParams[6] = dataAccess.AddParameter("@F2", DataAccess.DataType.String);
            dataParams[6].Value = F2;
            dataParams[7] = dataAccess.AddParameter("@F3", DataAccess.DataType.String);
            dataParams[7].Value = F3;
            dataParams[8] = dataAccess.AddParameter("@F4", DataAccess.DataType.String);
            dataParams[8].Value = F4;
            dataParams[9] = dataAccess.AddParameter("@F5", DataAccess.DataType.String);
            dataParams[9].Value = F5;

            DataAccess.CommandStruct comSt = new DataAccess.CommandStruct();
            comSt.CommandText = @"INSERT SysLog (LogTime,ClientHost,UserNo,ModuleName,Action,Remark
                ,F1,F2,F3,F4,F5) VALUES(GETDATE(),@ClientHost,@UserNo,@ModuleName,@Action,@Remark
                ,@F1,@F2,@F3,@F4,@F5)";
            comSt.CommandType = CommandType.Text;
            comSt.Parameters = dataParams;
            // With a transaction the command is built on dataAccess.Connection and that
            // transaction, so the insert commits or rolls back with the caller's work. The
            // transaction therefore has to belong to that same connection.
            if (tran != null) dataAccess.NewCommand(comSt, dataAccess.Connection, tran).ExecuteNonQuery();
            else dataAccess.ExecuteNonQuery(comSt);
        }

        #endregion

        #region | 用于特殊用途 --- bool IsExistObject(string item, string type) 判断是否存在所需内容,例如判断是否存在名为...表

        /// <summary>
        /// 判断是否存在所需内容
        /// </summary>
        /// <param name="item">名</param>
        /// <param name="type">类型:IsUserTable 表</param>
        /// <returns></returns>
        public bool IsExistObject(string item, string type)
        {
            // Null arguments become "" before binding, so an absent name or property simply finds
            // no object.
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] dParams = new IDataParameter[2];
            dParams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            dParams[0].Value = item ?? "";
            dParams[1] = dataAccess.AddParameter("@p2", DataAccess.DataType.String);
            dParams[1].Value = type ?? "";
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // The name is wrapped in square brackets before OBJECT_ID resolves it, and @p2 names
            // an OBJECTPROPERTY such as IsUserTable; the object counts only when that property
            // equals 1.
            cs.CommandText = "SELECT COUNT(*) FROM sysobjects " +
                "WHERE id = OBJECT_ID(N'[' + @p1 + N']') AND OBJECTPROPERTY(id,@p2) = 1";
            cs.CommandType = CommandType.Text;
            cs.Parameters = dParams;
            object value = dataAccess.ExecuteScalar(cs);
            // Any count of at least 1 gives true; NULL, DBNull or a value that does not parse as
            // an int gives false.
            if (value == DBNull.Value || value == null) return false;
            else
            {
                int num = 0;
                int.TryParse(value.ToString(), out num);
                return num >= 1;
            }
        }

        #endregion

        #region | 用于特殊用途 --- bool IsExistBarcode(string barcode) 根据条码判断商品是否存在

        /// <summary>
        /// 根据条码判断商品是否存在
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public bool IsExistBarcode(string userNo, string barcode)
        {
            //1.取得基本信息
            Database db = DatabaseService.NewDatabase();
            // Uses the Enterprise Library Database API instead of DataAccess, and each check below
            // is a separate round trip.
            DataTable tempDt = null;

            string sql = @"SELECT Goods_No,ColorID,Long,Size FROM Barcode WHERE Barcode=@Barcode";
            DbCommand command = db.GetSqlStringCommand(sql);
            db.AddInParameter(command, "Barcode", DbType.AnsiString, barcode);
            // Only the first barcode row is used. An unknown barcode gives false before any goods
            // check runs.
            tempDt = db.ExecuteDataSet(command).Tables[0];
            if (tempDt.Rows.Count == 0) return false;

            DataRow received = tempDt.Rows[0];
            string goodsNo = ConvertService.ConvertToString(received["Goods_No"]);
            if (!IsExistGoods(userNo, goodsNo)) return false; //如果没有该商品返回 false;
            // An empty Goods_No on the barcode row is treated as not existing.
            if (string.IsNullOrEmpty(goodsNo)) return false;
            if (!IsExistGoods(userNo, goodsNo)) return false; //如果没有该商品返回 false;

            string colorId = ConvertService.ConvertToString(received["ColorID"]);
            string sql1 = @"SELECT COUNT(0) FROM GoodsColor WHERE Goods_No=@Goods_No AND ColorID=@ColorID";
            DbCommand command1 = db.GetSqlStringCommand(sql1);
            db.AddInParameter(command1, "Goods_No", DbType.AnsiString, goodsNo);
            db.AddInParameter(command1, "ColorID", DbType.AnsiString, colorId);
            // The barcode's colour must be registered for that goods number in GoodsColor; a zero
            // count ends the check with false.
            if (ConvertService.ConvertToInt(db.ExecuteScalar(command1)) == 0) return false;

            string goodsLong = ConvertService.ConvertToString(received["Long"]);
            string sql2 = @"SELECT COUNT(0) FROM GoodsLong WHERE Goods_No=@Goods_No AND Long=@Long";
            DbCommand command2 = db.GetSqlStringCommand(sql2);
            db.AddInParameter(command2, "Goods_No", DbType.AnsiString, goodsNo);
            db.AddInParameter(command2, "Long", DbType.AnsiString, goodsLong);
            // The barcode's Long value must likewise appear in GoodsLong for the same goods
            // number.
            if (ConvertService.ConvertToInt(db.ExecuteScalar(command2)) == 0) return false;

            string size = ConvertService.ConvertToString(received["Size"]);
            // The size is valid only if it belongs to the size class assigned to the goods in the
            // Goods table, which is checked through the join with DictSize.
            string sql3 = @"SELECT COUNT(0) FROM DictSize s 
                                    INNER JOIN Goods g ON s.Size_Class=g.Size_Class
                              WHERE g.Goods_No=@Goods_No AND s.Size=@Size";
            DbCommand command3 = db.GetSqlStringCommand(sql3);
            db.AddInParameter(command3, "Goods_No", DbType.AnsiString, goodsNo);
            db.AddInParameter(command3, "Size", DbType.AnsiString, size);
            if (ConvertService.ConvertToInt(db.ExecuteScalar(command3)) == 0) return false;

            // True only when the barcode, the user's access to the goods, and the colour, long and
            // size all pass.
            return true;
        }

        #endregion
        #region | 用于特殊用途 --- bool IsExistGoods(string goods_No) 检测是否存在商品材料

        public bool IsExistGoods(string userNo, string goods_No)
        {
            //检查是否有该商品，该员工的数据域。
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_IsExistGoods";
            cs.CommandType = CommandType.StoredProcedure;
            IDataParameter[] parameters = new IDataParameter[3];
            parameters[0] = dataAccess.AddParameter("@userNo", DataAccess.DataType.String);
            parameters[0].Value = userNo;
            parameters[1] = dataAccess.AddParameter("@goods_No", DataAccess.DataType.String);
            parameters[1].Value = goods_No;
            parameters[2] = dataAccess.AddParameter("@count", DataAccess.DataType.Int);
            parameters[2].Direction = ParameterDirection.Output;
            cs.Parameters = parameters;
            dataAccess.ExecuteNonQuery(cs);
            // The output value is read after ExecuteNonQuery returns; a count of 1 or more means
            // true, and null, DBNull or an unparseable value means false.
            object value = parameters[2].Value;
            if (value == DBNull.Value || value == null) return false;
            else
            {
                int num = 0;
                int.TryParse(value.ToString(), out num);
                return num >= 1;
            }
        }

        #endregion
        #region | 用于特殊用途 --- DateTime GetWarehouseMaxHStockDate(string warehouse_no) 取得仓库最后库存日期

        /// <summary>
        /// 取得仓库最后库存日期
        /// </summary>
        /// <param name="warehouse_no">仓库编码</param>
        /// <returns>最大仓库库存日期</returns>
        public DateTime GetWarehouseMaxHStockDate(string warehouse_no)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@warehouse_no", DataAccess.DataType.String);
            parameters[0].Value = warehouse_no;
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            // TOP 1 with ORDER BY StockDate DESC picks the latest stock date recorded for the
            // warehouse.
            comstruct.CommandText = @"SELECT TOP 1 StockDate FROM hstock " +
                                    " WHERE warehouse_no=@warehouse_no ORDER BY StockDate DESC";
            comstruct.CommandType = CommandType.Text;
            comstruct.Parameters = parameters;
            object bj = dataAccess.ExecuteScalar(comstruct);
            DateTime dt = DateTime.MinValue;
            // With no stock rows the result stays DateTime.MinValue. A value is otherwise
            // round-tripped through ToString and DateTime.Parse, which relies on the current
            // culture reading back its own format.
            if (bj != null && bj != DBNull.Value) dt = DateTime.Parse(bj.ToString());
            return dt;
        }
        #endregion
        #region | 用于特殊用途 --- DateTime GetCustomerMaxHStockDate(string customerId) 取得营业员最后库存日期

        /// <summary>
        /// 取得营业员最后库存日期
        /// </summary>
        /// <param name="customerId">营业员编码</param>
        /// <returns>最大营业员库存日期</returns>
        public DateTime GetCustomerMaxHStockDate(string customerId)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@customerId", DataAccess.DataType.String);
            parameters[0].Value = customerId;
            DataAccess.CommandStruct comstruct = new DataAccess.CommandStruct();
            // Same query as the warehouse version but against hcstock, filtered by customer_id.
            comstruct.CommandText = @"SELECT TOP 1 StockDate FROM hcstock " +
                                    " WHERE customer_id=@customerId ORDER BY StockDate DESC";
            comstruct.CommandType = CommandType.Text;
            comstruct.Parameters = parameters;
            object obj = dataAccess.ExecuteScalar(comstruct);
            DateTime dt = DateTime.MinValue;
            // DateTime.MinValue signals that the customer has no stock rows.
            if (obj != null && obj != DBNull.Value) dt = DateTime.Parse(obj.ToString());
            return dt;
        }
        #endregion

        #region | 用于特殊用途 --- bool IsExistColumn(string table, string column) 判断表中是否存在指定列

        /// <summary>
        /// 判断表中是否存在指定列
        /// </summary>
        /// <param name="table">表名</param>
        /// <param name="column">列名</param>
        /// <returns></returns>
        public bool IsExistColumn(string table, string column)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] dParams = new IDataParameter[2];
            dParams[0] = dataAccess.AddParameter("@p1", DataAccess.DataType.String);
            dParams[0].Value = table ?? "";
            dParams[1] = dataAccess.AddParameter("@p2", DataAccess.DataType.String);
            dParams[1].Value = column ?? "";
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // OBJECT_ID gets the raw table name here, without the brackets IsExistObject adds, and
            // the column name must match exactly.
            cs.CommandText = "SELECT COUNT(*) FROM syscolumns WHERE id = OBJECT_ID(@p1) AND " +
                "[name]=@p2";
            cs.CommandType = CommandType.Text;
            cs.Parameters = dParams;
            object value = dataAccess.ExecuteScalar(cs);
            // A count of 1 or more means the column exists; null, DBNull or an unparseable count
            // means false.
            if (value == DBNull.Value || value == null) return false;
            else
            {
                int num = 0;
                int.TryParse(value.ToString(), out num);
                return num >= 1;
            }

        }
        #endregion

        #region | 用于特殊用途 --- DataSet GetDictWeatherDataSetByTimestamp(long timestamp) 取得天气状况字典表差异数据

        public DataSet GetDictWeatherDataSetByTimestamp(long timestamp)
        {
            // Only when DictWeather has an UpdateTimeStamp column are rows filtered; otherwise the
            // whole table is returned whatever timestamp is passed.
            bool exsitUpdateTimestamp = new GenericBusiness().IsExistColumn("DictWeather", "UpdateTimeStamp");
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT * FROM DictWeather");
            // The timestamp is formatted into the SQL text. For example, 1000 gives "WHERE
            // UpdateTimeStamp>1000" on the line after the FROM, which AppendLine ended with a
            // newline.
            if (exsitUpdateTimestamp) sbSql.AppendFormat("WHERE UpdateTimeStamp>{0} \n", timestamp);

            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbSql.ToString();
            cs.CommandType = CommandType.Text;
            DataSet ds = da.ExecuteQueryDataSet(cs);
            if (ds == null) return null;
            // The first table is renamed so callers can find it by name in the returned DataSet.
            ds.Tables[0].TableName = "DictWeather";
            return ds;
        }

        #endregion
        #region | 用于特殊用途 --- DataSet GetDictSizeDataSetByTimestamp(long timestamp) 取得码段明细表差异数据

        public DataSet GetDictSizeDataSetByTimestamp(long timestamp)
        {
            // Same incremental pattern for DictSize: rows newer than timestamp when
            // UpdateTimeStamp exists, otherwise the full table.
            bool exsitUpdateTimestamp = new GenericBusiness().IsExistColumn("DictSize", "UpdateTimeStamp");
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT * FROM DictSize");
            if (exsitUpdateTimestamp) sbSql.AppendFormat("WHERE UpdateTimeStamp>{0} \n", timestamp);

            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbSql.ToString();
            cs.CommandType = CommandType.Text;
            DataSet ds = da.ExecuteQueryDataSet(cs);
            if (ds == null) return null;
            // Named DictSize so the returned table is addressable by table name.
            ds.Tables[0].TableName = "DictSize";
            return ds;
        }

        #endregion
        #region | 用于特殊用途 --- DataSet GetDictColorDataSetByTimestamp(long timestamp) 取得颜色明细表差异数据

        public DataSet GetDictColorDataSetByTimestamp(long timestamp)
        {
            // Same incremental pattern for DictColor, falling back to all rows when there is no
            // UpdateTimeStamp column.
            bool exsitUpdateTimestamp = new GenericBusiness().IsExistColumn("DictColor", "UpdateTimeStamp");
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT * FROM DictColor");
            if (exsitUpdateTimestamp) sbSql.AppendFormat("WHERE UpdateTimeStamp>{0} \n", timestamp);

            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbSql.ToString();
            cs.CommandType = CommandType.Text;
            DataSet ds = da.ExecuteQueryDataSet(cs);
            if (ds == null) return null;
            // Named DictColor so the returned table is addressable by table name.
            ds.Tables[0].TableName = "DictColor";
            return ds;
        }

        #endregion
        #region | 用于特殊用途 --- DateTime GetPasswordHistoryMaxBuildDate(string userId) 取得用户的密码历史最大操作时间

        public DateTime GetPasswordHistoryMaxBuildDate(string userId)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@userId", DataAccess.DataType.String);
            parameters[0].Value = userId;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // MAX returns NULL when the user has no password history rows, which is handled below.
            cs.CommandText = "SELECT MAX(BuildDate) FROM PasswordHistory WHERE UserNo=@userId";
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;
            object maxDateObj = dataAccess.ExecuteScalar(cs);
            DateTime maxDate = DateTime.MinValue;
            if (maxDateObj != null && DBNull.Value != maxDateObj)
            {
                // TryParse leaves maxDate at DateTime.MinValue when the text does not parse, so
                // MinValue means either no history or an unreadable date.
                DateTime.TryParse(maxDateObj.ToString(), out maxDate);
            }
            return maxDate;
        }

        #endregion
        #region | 用于特殊用途 --- decimal GetUnitPriceByRetail(string customerId,string goodsId) 取得零售价格

        /// <summary>
        /// 取得零售价格
        /// </summary>
        /// <param name="customerId">营业员编码</param>
        /// <param name="goodsId">商品编码</param>
        /// <returns>商品零售价</returns>
        public decimal GetUnitPriceByRetail(string customerId, string goodsId)
        {
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "p_GetPricebyRetail";
            cs.CommandType = CommandType.StoredProcedure;
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
            parameters[0].Value = customerId;
            parameters[1] = dataAccess.AddParameter("@goods_no", DataAccess.DataType.String);
            parameters[1].Value = goodsId;
            cs.Parameters = parameters;
            // p_GetPricebyRetail may return several result sets; the price is read from the last
            // one.
            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);
            decimal result = decimal.Zero;
            if (ds.Tables.Count >= 1)
            {
                // Takes the final table, so any earlier result sets the procedure emits are
                // ignored.
                DataTable dt = ds.Tables[ds.Tables.Count - 1];
                if (dt != null && dt.Rows.Count >= 1)
                {
                    DataRow dr = dt.Rows[0];
                    object drObj = dr["UnitPrice"];
                    // Only the first row's UnitPrice is used. DBNull, no rows or no tables leave
                    // the result at decimal.Zero.
                    if (drObj != DBNull.Value && drObj != null)
                        result = Convert.ToDecimal(drObj);
                }
            }
            return result;
        }
        #endregion
        #region | 用于特殊用途 --- DataSet GetPriceByRetail(string customerId, string goodsId)

        /// <summary>
        /// 取得零售价格
        /// </summary>
        /// <param name="customerId">客户</param>
        /// <param name="goodsId">商品编码</param>
        /// <returns>返回存储过程的最后一个结果表</returns>
        public DataSet GetPriceByRetail(string customerId, string goodsId)
        {
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "p_GetPricebyRetail";
            cs.CommandType = CommandType.StoredProcedure;
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
            parameters[0].Value = customerId;
            parameters[1] = dataAccess.AddParameter("@goods_no", DataAccess.DataType.String);
            parameters[1].Value = goodsId;
            cs.Parameters = parameters;
            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);
            // Removes every table except the last, walking down from Count-2 to 0 so the indices
            // still to be removed do not shift. For example, with three tables it removes index 1
            // and then index 0, leaving the former third table.
            for (int i = ds.Tables.Count - 2; i >= 0; i--)
                ds.Tables.RemoveAt(i);
            // With zero or one result table nothing is removed, and the DataSet is returned as the
            // procedure produced it.
            return ds;
        }
        #endregion

        #region | 用于特殊用途 --- DataSet GetPriceByRetail(string customerId,string goodsId,string colorId,string goodsLong,string goodsSize)

        /// <summary>
        /// 取得零售价格
        /// </summary>
        /// <param name="customerId">客户</param>
        /// <param name="goodsId">商品编码</param>
        /// <returns>返回存储过程的最后一个结果表</returns>
        public DataSet GetPriceByRetail(string customerId, string goodsId, string colorId, string goodsLong, string goodsSize)
        {
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "p_GetPricebyRetail";
            cs.CommandType = CommandType.StoredProcedure;
            // Same procedure as the two-argument overload, with colour, long and size also passed
            // as @colorId, @long and @size.
            IDataParameter[] parameters = new IDataParameter[5];
            parameters[0] = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
            parameters[0].Value = customerId;
            parameters[1] = dataAccess.AddParameter("@goods_no", DataAccess.DataType.String);
            parameters[1].Value = goodsId;
            parameters[2] = dataAccess.AddParameter("@colorId", DataAccess.DataType.String);
            parameters[2].Value = colorId;
            parameters[3] = dataAccess.AddParameter("@long", DataAccess.DataType.String);
            parameters[3].Value = goodsLong;
            parameters[4] = dataAccess.AddParameter("@size", DataAccess.DataType.String);
            parameters[4].Value = goodsSize;
            cs.Parameters = parameters;
            DataSet ds = dataAccess.ExecuteQueryDataSet(cs);
            // Keeps only the procedure's last result table, trimming the earlier ones from the end
            // backwards the same way as the shorter overload.
            for (int i = ds.Tables.Count - 2; i >= 0; i--)
                ds.Tables.RemoveAt(i);
            return ds;
        }
        #endregion       
    }
    #endregion
}
