/*
 * Reads lookup lists, prices, dates and payment settings from a SQL Server database and returns
 * them as DataSets, string arrays or small objects. Most methods take the same path: create a
 * DataAccess helper, fill a parameter array and a CommandStruct that names a stored procedure or
 * parameterized SQL text, execute it, then copy one column of each row into an array. The
 * row-copying methods return an empty array rather than null when no rows come back. The
 * goods-table price lookups open one connection themselves and pass a DataTable through
 * DataTableToSqlTmpTable before querying by the table name it returns. The class also holds a
 * key-driven character substitution over a fixed character table, and builders for SQL fragments
 * over numbered size columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LorsaTix.Base;
using Dorvitec.DB;
using Dorvitec.Io;

namespace LorsaTix
{
    public partial class GenericBusiness
    {

        /// <summary>
        /// 取表数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>表数据</returns>
        public static DataSet GetTableData(string tableName)
        {
            // Returns every row of the named table in a DataSet whose first DataTable has its
            // PrimaryKey set from the key columns that the system procedure sp_pkeys reports, so
            // callers can use Rows.Find on it.
            var db = Torvoza.Core.DatabaseService.NewDatabase();
            // Each "]" in the name is doubled so the whole name stays one bracketed identifier,
            // e.g. a]b becomes [a]]b]; a null name becomes [].
            var cmd = db.GetSqlStringCommand(string.Format("SELECT * FROM [{0}] ", (tableName ?? string.Empty).Replace("]", "]]")));
            var set = Torvoza.Core.DatabaseService.ExecuteDataSetWithKey(cmd);
            // dt is the table held inside set, so setting its PrimaryKey below also changes the
            // DataSet that is returned.
            var dt = set.Tables[0];
            // sp_pkeys returns one row per primary-key column, with the name in COLUMN_NAME; it is
            // given the raw tableName, not the escaped form.
            cmd = db.GetStoredProcCommand("sp_pkeys");
            db.AddInParameter(cmd, "table_name", DbType.AnsiString, tableName);
            var set2 = db.ExecuteDataSet(cmd);
            var pks = new List<DataColumn>();
            // Each reported key column is looked up by name in the loaded table; a table without a
            // primary key yields no rows here and an empty key array.
            foreach (DataRow r in set2.Tables[0].Rows)
            {
                pks.Add(dt.Columns[r["COLUMN_NAME"].ToString()]);
            }
            dt.PrimaryKey = pks.ToArray();
      
            return set;
        }


        //查询批次价
        public CustomerGoodsPrice GetPriceByBatch(string customerId, string goodsId)
        {
            // Calls p_GetPricebybatch for one customer and one goods number, then maps the first
            // row of the last result table into a CustomerGoodsPrice.
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cmdInfo;
             
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "p_GetPricebybatch";
            cmdInfo.CommandType = CommandType.StoredProcedure;

            System.Data.IDataParameter[] sqlParams = new System.Data.IDataParameter[2];
            sqlParams[0] = da.AddParameter("@customer_id", DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;
            sqlParams[1] = da.AddParameter("@goods_no", DataAccess.DataType.Varchar);
            sqlParams[1].Value = goodsId;
            cmdInfo.Parameters = sqlParams;
            DataSet ds= da.ExecuteQueryDataSet(cmdInfo);
            // The procedure can return several result sets; only the last table is read.
            var dt = ds.Tables[ds.Tables.Count-1];
          
            // With no rows the object is returned as newly created, with Customer_Id and Goods_No
            // unset and every price at its default.
            CustomerGoodsPrice price = new CustomerGoodsPrice();
            if (dt != null && dt.Rows.Count >= 1)
            {
                DataRow row = dt.Rows[0];
                price.Customer_Id = customerId;
                price.Goods_No = goodsId;

                // Each price column is copied only when it is not DBNull, because
                // Convert.ToDecimal on DBNull throws InvalidCastException; a null price leaves
                // that property at its default.
                object objOriginalDpPrice = row["OriginalDpPrice"];
                if (objOriginalDpPrice != DBNull.Value) price.OriginalDpPrice = Convert.ToDecimal(objOriginalDpPrice);
                object objDpPrice = row["DpPrice"];
                if (objDpPrice != DBNull.Value) price.DpPrice = Convert.ToDecimal(objDpPrice);


                object objBuPrice = row["BuPrice"];
                if (objBuPrice != DBNull.Value) price.BuPrice = Convert.ToDecimal(objBuPrice);
                object objMaiPrice = row["MaiPrice"];
                if (objMaiPrice != DBNull.Value) price.MaiPrice = Convert.ToDecimal(objMaiPrice);

                object objPuPrice = row["PuPrice"];
                if (objPuPrice != DBNull.Value) price.PuPrice = Convert.ToDecimal(objPuPrice);

                object objQiPrice = row["QiPrice"];
                if (objQiPrice != DBNull.Value) price.QiPrice = Convert.ToDecimal(objQiPrice);
                object objunitPrice = row["UnitPrice"];
                if (objunitPrice != DBNull.Value) price.UnitPrice = Convert.ToDecimal(objunitPrice);
            }
            return price;
        }

        public DataSet GetPriceByBatch(string customer_ID, string goods_No, DataTable dtGoods)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            // ManualConnection and a connection opened here keep a single connection for both
            // DataTableToSqlTmpTable and the procedure call, so the table built from dtGoods is on
            // the same connection the procedure runs on.
            da.ManualConnection = true;
            da.Connection = da.NewConnection();
            da.Open();
            IDataParameter[] sqlParams = new IDataParameter[2];
            sqlParams[0] = da.AddParameter("@Customer_id", DataAccess.DataType.Varchar);
            sqlParams[0].Value = customer_ID;
            if (string.IsNullOrEmpty(goods_No))
            {
                // When dtGoods is null the procedure receives an empty string as @GoodsTable.
                string tmpTableName = "";
                if (dtGoods != null)
                {
                    tmpTableName = da.DataTableToSqlTmpTable(string.Empty, dtGoods);
                }
                sqlParams[1] = da.AddParameter("@GoodsTable", DataAccess.DataType.Varchar);
                sqlParams[1].Value = tmpTableName;
            }
            else
            {
                sqlParams[1] = da.AddParameter("@Goods_No", DataAccess.DataType.Varchar);
                sqlParams[1].Value = goods_No;
            }

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "p_GetPricebybatch";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;
            DataSet set = da.ExecuteQueryDataSet(cmdInfo);
            // Closes the connection opened above, then returns the helper to its default
            // connection handling.
            da.Close(); da.ManualConnection = false;
            return set;
        }

        /// <summary>
        /// 取得商品当前批次的有效折扣价
        /// </summary>
        /// <param name="customer_ID">客户代号</param>
        /// <param name="goods_No">商品代号</param>
        /// <returns></returns>
        public DataSet GetGoodsDpPrice(string customer_ID, string goods_No)
        {
            // Reads vGoodsDpPrice rows for one customer and one goods number, with both values
            // bound as parameters.
            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.AppendLine("SELECT  *");
            sb.AppendLine("FROM    vGoodsDpPrice");
            sb.AppendLine("WHERE   Customer_id = @Customer_id");
            sb.AppendLine("        AND Goods_No = @Goods_No");
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] sqlParams = new IDataParameter[2];
            sqlParams[0] = da.AddParameter("@Customer_id", DataAccess.DataType.Varchar);
            sqlParams[0].Value = customer_ID;
            sqlParams[1] = da.AddParameter("@Goods_No", DataAccess.DataType.Varchar);
            sqlParams[1].Value = goods_No;


            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = sb.ToString();
            cmdInfo.CommandType = CommandType.Text;
            cmdInfo.Parameters = sqlParams;
            return da.ExecuteQueryDataSet(cmdInfo);
        }

        /// <summary>
        /// 取得商品当前批次的有效折扣价
        /// </summary>
        /// <param name="customer_ID">客户代号</param>
        /// <param name="dtGoods">商品表</param>
        /// <returns></returns>
        public DataSet GetGoodsDpPrice(string customer_ID, DataTable dtGoods)
        {

            // As in the table-taking GetPriceByBatch, one connection is opened here and kept, so
            // the table made from dtGoods and the query below run on the same connection.
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            da.ManualConnection = true;
            da.Connection = da.NewConnection();
            da.Open();
            string tmpTableName = da.DataTableToSqlTmpTable(string.Empty, dtGoods);

            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.AppendLine("SELECT  a.*");
            sb.AppendLine("FROM    vGoodsDpPrice a");
            sb.AppendLine("WHERE   Customer_id = @Customer_id");
            // The returned table name is written into the SQL text because a table name cannot be
            // a parameter. EXISTS keeps only the view rows whose Goods_No appears in that table,
            // and returns each such row once however often the goods number is listed.
            sb.AppendFormat("        AND EXISTS (SELECT 1 FROM {0} t WHERE t.Goods_No = a.Goods_No) \n", tmpTableName);

            
            // Only the customer id is bound as a parameter here.
            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@Customer_id", DataAccess.DataType.Varchar);
            sqlParams[0].Value = customer_ID;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = sb.ToString();
            cmdInfo.CommandType = CommandType.Text;
            cmdInfo.Parameters = sqlParams;
            DataSet set = da.ExecuteQueryDataSet(cmdInfo);
            da.Close(); da.ManualConnection = false;
            return set;
        }
        /// <summary>
        /// 取得物流公司列表
        /// </summary>
        /// <returns></returns>
        public string[] GetFreightCorp()
        {
            // Starts as an empty array, so an empty result gives zero names, never null.
            string[] strFreightCorps = new string[0];
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            DataTable dtFreightCorps = da.ExecuteQueryDataTable("SELECT FreightCorp FROM DictFreightCorp");
            if (dtFreightCorps != null && dtFreightCorps.Rows.Count >= 1)
            {
                strFreightCorps = new string[dtFreightCorps.Rows.Count];
                for (int i = 0; i < dtFreightCorps.Rows.Count; i++)
                {
                    // Copies column 0 as text; a DBNull value becomes an empty string.
                    strFreightCorps[i] = dtFreightCorps.Rows[i][0].ToString();
                }
            }
            return strFreightCorps;
        }

        /// <summary>
        /// 取得物流运输方式列表
        /// </summary>
        /// <returns></returns>
        public string[] GetFreightMode()
        {
            // Follows the same pattern as GetFreightCorp, over DictFreightMode.
            string[] strFreightModes = new string[0];
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            DataTable dtFreightModes = da.ExecuteQueryDataTable("SELECT FreightMode FROM DictFreightMode");
            if (dtFreightModes != null && dtFreightModes.Rows.Count >= 1)
            {
                strFreightModes = new string[dtFreightModes.Rows.Count];
                for (int i = 0; i < dtFreightModes.Rows.Count; i++)
                {
                    strFreightModes[i] = dtFreightModes.Rows[i][0].ToString();
                }
            }
            return strFreightModes;
        }



        #region 加解密关键方法

        //加密函数
        public static string EncryptEx(string mstext, string CodeWord)
        {
            //编码表字符串
            string str = "8x3p5BeabcdfghijklmnoqrstuvwyzACDEFGHIJKLMNOPQRSTUVWXYZ 1246790-.#/\\!@$<>&*()[]{}';:,?=+~`^|%_"
                        + "\r" + "\n" + "\"";
            #region 启用编码数列编码方式
            //新建编码序列数组
            int Step = 1;
            // Key-driven substitution over the character table str of length L. s[1] is the table
            // itself and each s[i] is s[i-1] rotated one place left, so s[j][x] equals str[(x + j
            // - 1) mod L]. This table also holds space, apostrophe, carriage return, line feed and
            // double quote, which Encrypt's table lacks.
            int length = str.Length;
            // Index 0 is never used; the rotations fill entries 1 through L.
            string[] s = new string[length + 1];
            s[Step] = str;
            //循环移位编码表，生成各编码序列
            for (int i = 2; i <= length; i++)
            {
                //取出单一的字符
                string left = s[Step].Substring(0, 1);
                //取出该单一字符以外的全部的字符
                string right = s[Step].Substring(1);
                s[i] = right + left;//把剩余的字符数串放在该单一字符串的前面
                Step++;
            }
            #endregion
            #region 以编码数列加密，再次形成编码结果的编码数列方式进行密文输出

            string content = mstext; //转换要加密的字符
            int ContentLength = mstext.Length;//对输入要加密的字符串的长度进行统计
            int KeyLength = CodeWord.Length;//对输入的编码参数进行统计
            //加密码：
            string encrypt = "";//加密结果变量
            string encrypt2 = "";//加密结果变量
            int KeyNumber = 0;
            // For each plaintext character at table index p, paired with the key character at
            // index k, the output is the table character at index (k - p) mod L.
            for (int i = 0; i < ContentLength; i++)
            {
                string ContentStr = content.Substring(i, 1);//取出1个字符

                //对该字符在编码表已知的编码进行定位（该索引步骤最为关键）
                int indexChar = str.IndexOf(ContentStr, 0);
                // Characters missing from the table are copied through unchanged, and continue
                // skips the key step, so the key position advances only on table characters.
                if (indexChar < 0) { encrypt2 += ContentStr; continue; }

                //以明文的对接符对加密的编码表进行编码校正
                string KeyCode = CodeWord.Substring(KeyNumber, 1);
                // The search finds the j where s[j][p] equals the key character, which is j - 1 =
                // (k - p) mod L, and emits s[j][0] = str[j - 1]. For example, p = 3 and k = 10
                // give j = 8 and output str[7], while p = 10 and k = 3 give str[L - 7]. If the key
                // character is not in the table, no j matches and nothing is output for this
                // character.
                for (int j = 1; j <= length; j++)
                {
                    //使用编码明文数列索引，在遍历查找编码表中得到
                    //在循环查询编码结果中对应相同明文序列编码的字符
                    if (s[j].Substring(indexChar, 1) == KeyCode)
                    {
                        encrypt = s[j].Substring(0, 1);//定位单一字符
                        encrypt2 += encrypt; //把该编码数列加入结果字符串中
                        break;
                    }
                }
                // Cycles through the key and wraps to 0 at its length. CodeWord must be non-empty
                // once any table character is met, because Substring(0, 1) on an empty key throws.
                KeyNumber += 1;
                if (KeyNumber >= KeyLength) KeyNumber = 0;
            }
            // Applying the method again with the same key gives (k - (k - p)) mod L = p, and
            // pass-through characters stay unchanged with the same key alignment. So when every
            // key character is in the table, the same call also decodes.
            return encrypt2;
            #endregion
        }

        /// <summary>
        /// 加密方法 
        /// </summary>
        /// <param name="mstext">待加密的明文</param>
        /// <param name="CodeWord">密匙</param>
        /// <returns>返回一直字符串</returns>
        public static string Encrypt(string mstext, string CodeWord)
        {
            //编码表字符串
            string str = "8x3p5BeabcdfghijklmnoqrstuvwyzACDEFGHIJKLMNOPQRSTUVWXYZ1246790-.#/\\!@$<>&*()[]{};:,?=+~`^|%_";
            #region 启用编码数列编码方式
            //新建编码序列数组
            int Step = 1;
            // Uses the same rotation-table substitution as EncryptEx, output str[(k - p) mod L],
            // but over a shorter table without the space, apostrophe, carriage return, line feed
            // and double quote. L therefore differs, and with it every output index.
            int length = str.Length;
            string[] s = new string[length + 1];
            s[Step] = str;
            //循环移位编码表，生成各编码序列
            for (int i = 2; i <= length; i++)
            {
                //取出单一的字符
                string left = s[Step].Substring(0, 1);
                //取出该单一字符以外的全部的字符
                string right = s[Step].Substring(1);
                s[i] = right + left;//把剩余的字符数串放在该单一字符串的前面
                Step++;
            }
            #endregion
            #region 以编码数列加密，再次形成编码结果的编码数列方式进行密文输出

            string content = mstext; //转换要加密的字符
            int ContentLength = mstext.Length;//对输入要加密的字符串的长度进行统计
            int KeyLength = CodeWord.Length;//对输入的编码参数进行统计
            //加密码：
            string encrypt = "";//加密结果变量
            string encrypt2 = "";//加密结果变量
            int KeyNumber = 0;
            for (int i = 0; i < ContentLength; i++)
            {
                // Every character of mstext must be in this table. Nothing passes through here,
                // and an index of -1 makes Substring(-1, 1) in the search below throw
                // ArgumentOutOfRangeException.
                string ContentStr = content.Substring(i, 1);//取出1个字符

                //对该字符在编码表已知的编码进行定位（该索引步骤最为关键）
                int indexChar = str.IndexOf(ContentStr, 0);

                //以明文的对接符对加密的编码表进行编码校正
                string KeyCode = CodeWord.Substring(KeyNumber, 1);
                // Picks the j where s[j][p] equals the key character and emits s[j][0]; for
                // example, p = 0 and k = 5 give j = 6 and output str[5].
                for (int j = 1; j <= length; j++)
                {
                    //使用编码明文数列索引，在遍历查找编码表中得到
                    //在循环查询编码结果中对应相同明文序列编码的字符
                    if (s[j].Substring(indexChar, 1) == KeyCode)
                    {
                        encrypt = s[j].Substring(0, 1);//定位单一字符
                        encrypt2 += encrypt; //把该编码数列加入结果字符串中
                        break;
                    }
                }
                // The key position advances on every character here and wraps to 0 at the key
                // length; an empty CodeWord throws on the first character.
                KeyNumber += 1;
                if (KeyNumber >= KeyLength) KeyNumber = 0;
            }
            return encrypt2;
            #endregion
        }
        #endregion

        #region 取得POS日结日期列表
        /// <summary>
        /// 取得POS日结日期列表
        /// </summary>
        /// <returns></returns>
        public string[] GetPosDayBalanceDateList(string customerId)
        {
            // Returns the customer's distinct balance dates, newest first, each converted to text
            // with ToString; the array is empty when there are none.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "SELECT DISTINCT BalanceDate FROM PosDayBalance WHERE Customer_Id=@customerId ORDER BY BalanceDate DESC";
            cmdInfo.CommandType = CommandType.Text;
            cmdInfo.Parameters = sqlParams;

            // This line is written only when IoLogDB is on; the success line after the query
            // depends on IoLogBusinessMethod instead.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程GetPosDayBalanceDateList(...)。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i][0].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetPosDayBalanceDateList(customerId:" + customerId + ")。");
            return dates;
        }
        #endregion


        #region 取得仓库的仓位库存日结日期列表
        /// <summary>
        /// 取得仓库的仓位库存日结日期列表
        /// </summary>
        /// <returns></returns>
        public string[] GetWarehouseHStockDateList(string warehouseId)
        {
            // Same shape as GetPosDayBalanceDateList but runs pn_GetWarehouseHStockDateList, so
            // row order is whatever the procedure returns, and nothing is logged.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@warehouseId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = warehouseId;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetWarehouseHStockDateList";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i][0].ToString();
                }
            }
            return dates;
        }
        #endregion

        #region 取得客户的仓位库存日结日期列表
        /// <summary>
        /// 取得客户的仓位库存日结日期列表
        /// </summary>
        /// <returns></returns>
        public string[] GetCustomerHStockDateList(string customerId)
        {
            // Same shape as the warehouse version, keyed by customer through
            // pn_GetCustomerHStockDateList, with the two guarded log lines.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetCustomerHStockDateList";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetCustomerHStockDateList(@customerId:" + customerId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i][0].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCustomerHStockDateList(customerId:" + customerId + ")。");
            return dates;
        }
        #endregion

        #region 删除指定零售商指定日期的零售日结

        /// <summary>
        /// 删除指定零售商指定日期的零售日结
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="balanceDate"></param>
        public void RemovePosDayBalance(string customerId, DateTime balanceDate)
        {
            // Deletes every PosDayBalance row of the customer whose BalanceDate equals balanceDate
            // exactly, so a value that carries a time of day matches only rows stored with that
            // same time.
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            IDataParameter[] sqlParams = new IDataParameter[2];
            sqlParams[0] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;
            sqlParams[1] = da.AddParameter("@balanceDate", Dorvitec.DB.DataAccess.DataType.DateTime);
            sqlParams[1].Value = balanceDate;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "DELETE FROM PosDayBalance WHERE Customer_Id=@customerId AND BalanceDate=@balanceDate";
            cmdInfo.CommandType = CommandType.Text;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程RemovePosDayBalance(...)。");
            // Nothing is returned to the caller, so deleting no rows looks the same as deleting
            // some.
            da.ExecuteNonQuery(cmdInfo);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行RemovePosDayBalance(...)。");

        }
        #endregion

        #region 取得POS经营类型
        /// <summary>
        /// 取得POS经营类型
        /// </summary>
        /// <returns></returns>
        public string[] GetPosClassList()
        {
            // Returns a fixed list of four classes without any database call.
            string[] classes = new string[4];
            classes[0] = "A";
            classes[1] = "B";
            classes[2] = "C";
            classes[3] = "D";

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetPosClassList()。");
            return classes;
        }
        #endregion

        #region 取得POS经营类型列表
        /// <summary>
        /// 取得POS经营类型列表
        /// </summary>
        /// <returns></returns>
        public string[] GetPosClassListByCustomer(string customerId, DateTime date)
        {
            // Returns class names for the customer and date from the className column of
            // pn_GetPosClassByCustomer; the array is empty when none match.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[2];
            sqlParams[0] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;
            sqlParams[1] = da.AddParameter("@date", Dorvitec.DB.DataAccess.DataType.DateTime);
            sqlParams[1].Value = date;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetPosClassByCustomer";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;


            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetPosClassByCustomer(@customerId:" + customerId + ",@date:" + date.ToString() + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i]["className"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetPosClassListByCustomer(customerId:" + customerId + ",date:" + date.ToString() + ")。");
            return dates;
        }
        #endregion

        #region 取得客户机器列表
        /// <summary>
        /// 取得客户机器列表
        /// </summary>
        /// <returns></returns>
        public string[] GetCustomerMachineList(string customerId)
        {
            // Returns machine ids from the machineId column of pn_GetCustomerMachine; the array is
            // empty when the customer has none.
            string[] machines = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetCustomerMachine";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetCustomerMachine(@customerId:" + customerId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                machines = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    machines[i] = dt.Rows[i]["machineId"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCustomerMachineList(customerId:" + customerId + ")。");
            return machines;
        }
        #endregion

        #region 取得客户最新POS日结日期
        /// <summary>
        /// 取得客户最新POS日结日期
        /// </summary>
        /// <returns></returns>
        public DateTime GetPosBalaceDate(string customerId)
        {
            // Returns the latest POS balance date, or DateTime.MinValue when there is no row or
            // the value is DBNull.
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@customerId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = customerId;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetPosBalanceDate";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetPosBalanceDate(@customerId:" + customerId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            DateTime date = DateTime.MinValue;
            if (dt.Rows.Count >= 1)
            {
                if (dt.Rows[0]["balanceDate"] != DBNull.Value)
                {
                    // The value is converted to text and parsed back. When parsing fails, TryParse
                    // sets date to DateTime.MinValue, so that value also stands for a failed
                    // parse.
                    DateTime.TryParse(dt.Rows[0]["balanceDate"].ToString(), out date);
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetPosBalaceDate(customerId:" + customerId + ")。");
            return date;
        }
        #endregion

        #region 取得服务器时间
        /// <summary>
        /// 取得服务器时间
        /// </summary>
        /// <returns></returns>
        [Obsolete("请使用Torvoza.Common.Dal.dll中的Commons.GetServerDate()方法")]       
        public DateTime GetServerDate()
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[0];

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetServerDate";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            // Falls back to DateTime.Today on the machine running this code when the procedure
            // returns no row or a null serverDate.
            DateTime date = DateTime.Today;
            if (dt.Rows.Count >= 1)
            {
                if (dt.Rows[0]["serverDate"] != DBNull.Value) date = Convert.ToDateTime(dt.Rows[0]["serverDate"]);
            }
            return date;
        }
        #endregion

        #region 取得天气列表
        /// <summary>
        /// 取得天气列表
        /// </summary>
        /// <returns></returns>
        public string[] GetWeather()
        {
            // Reads the weather column of pn_GetWeather into an array, which is empty when there
            // are no rows.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[0];

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetWeather";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetWeather()。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i]["weather"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetWeather()。");
            return dates;
        }
        #endregion

        #region 取得分组列表
        /// <summary>
        /// 取得分组列表
        /// </summary>
        /// <returns></returns>
        public string[] GetGroupList()
        {
            // Reads the group column of pn_GetGroupList in the same way.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[0];

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetGroupList";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetGroupList()。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i]["group"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetGroupList()。");
            return dates;
        }
        #endregion

        #region 取得部门列表
        /// <summary>
        /// 取得部门列表
        /// </summary>
        /// <returns></returns>
        public string[] GetDepartmentList()
        {
            // Reads the department column of pn_GetDepartmentList in the same way.
            string[] dates = new string[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[0];

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetDepartmentList";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetDepartmentList()。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = dt.Rows[i]["department"].ToString();
                }
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetDepartmentList()。");
            return dates;
        }
        #endregion

        #region 取得零售付款列表
        /// <summary>
        /// 取得零售付款列表
        /// </summary>
        /// <returns></returns>
        public RetailPayment[] GetRetailPaymentList()
        {
            // Builds one RetailPayment per row. paymentId and paymentName are read as text, with
            // DBNull giving empty strings.
            RetailPayment[] dates = new RetailPayment[0];

            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[0];

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetRetailPaymentList";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetRetailPaymentList()。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            if (dt.Rows.Count >= 1)
            {
                dates = new RetailPayment[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dates[i] = new RetailPayment();
                    dates[i].PaymentId = dt.Rows[i]["paymentId"].ToString();
                    dates[i].PaymentName = dt.Rows[i]["paymentName"].ToString();
                    // bool.Parse accepts only "True" or "False", in any case, which is what a
                    // boolean column's ToString gives. Other text such as "1" throws
                    // FormatException, while DBNull leaves the flag at its default.
                    if (dt.Rows[i]["setDefault"] != DBNull.Value) dates[i].IsDefault = bool.Parse(dt.Rows[i]["setDefault"].ToString());
                    if (dt.Rows[i]["returnChange"] != DBNull.Value) dates[i].IsReturnChange = bool.Parse(dt.Rows[i]["returnChange"].ToString());
                    // NoIntegral is read only when the result has that column, so a result without
                    // it leaves IsNoIntegral at its default.
                    if (dt.Columns.Contains("NoIntegral"))
                    {
                        if (dt.Rows[i]["NoIntegral"] != DBNull.Value)
                            dates[i].IsNoIntegral = bool.Parse(dt.Rows[i]["NoIntegral"].ToString());
                    }
                }
            }
            return dates;
        }
        #endregion

        #region 取得零售付款信息
        /// <summary>
        /// 取得零售付款信息
        /// </summary>
        /// <returns></returns>
        public RetailPayment GetRetailPayment(string paymentId)
        {
            // Returns null when the procedure finds no payment. Otherwise it maps the first row as
            // GetRetailPaymentList does, but does not read NoIntegral.
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@paymentId", Dorvitec.DB.DataAccess.DataType.Varchar);
            sqlParams[0].Value = paymentId;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetRetailPayment";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetRetailPayment(@paymentId:" + paymentId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cmdInfo);
            RetailPayment pay = null;
            if (dt.Rows.Count >= 1)
            {
                pay = new RetailPayment();
                pay.PaymentId = dt.Rows[0]["paymentId"].ToString();
                pay.PaymentName = dt.Rows[0]["paymentName"].ToString();
                if (dt.Rows[0]["setDefault"] != DBNull.Value) pay.IsDefault = bool.Parse(dt.Rows[0]["setDefault"].ToString());
                if (dt.Rows[0]["returnChange"] != DBNull.Value) pay.IsReturnChange = bool.Parse(dt.Rows[0]["returnChange"].ToString());
            }
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetRetailPayment(@paymentId:" + paymentId + ")。");
            return pay;
        }
        #endregion

        #region 取得销售状态列表
        /// <summary>
        /// 零售销售状态和数据库中的符号互转
        /// </summary>
        /// <param name="status">销售状态</param>
        public int SalesStatusToInt(string status)
        {
            // Maps a sales label to a sign: 销售, 团购 and 内购 give 1; 退货 and 团退 give -1; 赠送 and any
            // other text, including null, give 0.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行SalesStatusToInt(@status:" + status + ")。");
            switch (status)
            {
                case "销售": return 1;
                case "退货": return -1;
                case "团购": return 1;
                case "团退": return -1;
                case "赠送": return 0;
                case "内购": return 1;
                default: return 0;
            }
        }

        public string[] GetSalesStatus()
        {
            // Returns the six labels that SalesStatusToInt recognizes, in this fixed order: the
            // three that map to 1, then the two that map to -1, then 赠送.
            string[] status = new string[6];
            status[0] = "销售";
            status[1] = "团购";
            status[2] = "内购";
            status[3] = "退货";
            status[4] = "团退";
            status[5] = "赠送";

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetSalesStatus()。");
            return status;
        }
        #endregion

        #region 取最大数量尺码数
        /// <summary>
        /// 取最大数量尺码数
        /// </summary>
        /// <returns></returns>
        public int GetMaxSizeCount()
        {
            // Runs pn_GetMaxSizeCount and reads the result from the output parameter @sizeCount,
            // declared as varchar of length 4; it returns 0 when the value comes back DBNull.
            int count = 0;
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();

            IDataParameter[] sqlParams = new IDataParameter[1];
            sqlParams[0] = da.AddParameter("@sizeCount", Dorvitec.DB.DataAccess.DataType.Varchar, 4);
            sqlParams[0].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct cmdInfo;
            cmdInfo = new DataAccess.CommandStruct();
            cmdInfo.CommandText = "pn_GetMaxSizeCount";
            cmdInfo.CommandType = CommandType.StoredProcedure;
            cmdInfo.Parameters = sqlParams;

            da.ExecuteNonQuery(cmdInfo);
            // The output value is read only after ExecuteNonQuery has run. Its text must be an
            // integer, or int.Parse throws FormatException.
            if (sqlParams[0].Value != DBNull.Value) count = int.Parse(sqlParams[0].Value.ToString());
            return count;
        }
        #endregion

        #region GetSizeSinglSumField
        /// <summary>
        /// 按尺码数返回动态Sum语句
        /// </summary>
        /// <param name="intSizeCount">尺码数</param> 
        /// <param name="Prev">字段名前缀</param>
        /// <param name="AsName">别名前缀</param>
        /// <returns></returns>
        public static string GetSizeSinglSumField(int intSizeCount, string Prev, string AsName)
        {
            // Builds a comma-separated list of SUM columns; for example, intSizeCount = 2, Prev
            // "a." and AsName "T" give SUM(ISNULL(a.S1, 0)) AS 'TS1',SUM(ISNULL(a.S2, 0)) AS
            // 'TS2'.
            string strSizeField = "";
            for (int i = 1; i <= intSizeCount; i++)
            {
                strSizeField += ",SUM(ISNULL(" + Prev + "S" + i.ToString() + ", 0)) AS '" + AsName + "S" + i.ToString() + "'";
            }
            // Strips the leading comma. intSizeCount must be at least 1, because with no columns
            // the string is empty and Remove(0, 1) throws ArgumentOutOfRangeException.
            return strSizeField.Remove(0, 1);
        }
        #endregion

        #region GetSizeAddField
        /// <summary>
        /// 按尺码数返回相加字段语句
        /// </summary>
        /// <param name="intSizeCount">尺码数</param> 
        /// <param name="Prev">字段名前缀</param>
        /// <param name="AsName">别名前缀</param>
        /// <returns></returns>
        public static string GetSizeAddField(int intSizeCount, string Prev, string AsName)
        {
            // Builds one summed expression, for example 2, "a." and "Qty" give (0+ISNULL(a.S1,
            // 0)+ISNULL(a.S2, 0)) AS [Qty]. The leading 0 keeps it valid when intSizeCount is 0 or
            // less, giving (0) AS [Qty].
            string strSizeFiledAdd = "(0";
            for (int i = 1; i <= intSizeCount; i++)
            {
                strSizeFiledAdd += "+ISNULL(" + Prev + "S" + i.ToString() + ", 0)";
            }
            strSizeFiledAdd += ") AS [" + AsName + "]";
            return strSizeFiledAdd;
        }
        #endregion
    }
}
