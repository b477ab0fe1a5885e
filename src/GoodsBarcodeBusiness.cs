/*
 * Reads and writes barcode rows that link a goods number to colour, long and size values, using
 * SQL Server through the DataAccess wrapper and, in two methods, the Enterprise Library Database
 * class. Batch work is staged in temporary tables named with a fresh GUID. GetBarcodeDataSet loads
 * goods numbers into one and hands its name to a stored procedure. SaveBarcode fills one and
 * copies new barcodes into the Barcode table as one command list. The timestamp queries return
 * rows ordered by UpdateTimeStamp cast to BIGINT, so a caller can pass back the largest value it
 * received to fetch the next batch.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;
using Dorvitec.Io;

using System.Collections;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
namespace LorsaTix
{
    /// <summary>
    /// Holds no fields; each method creates its own data access object, so calls do not depend on
    /// one another or on call order.
    /// </summary>
    public class GoodsBarcodeBusiness
    {
        /// <summary>
        /// 貨品資料取回條碼資訊
        /// </summary>
        /// <param name="dsGoods"></param>
        /// <returns></returns>
        public DataSet GetBarcodeDataSet(DataSet dsGoods)
        {
            DataAccess da = new DataAccess();
            // Set before any command runs, because the temporary table created below must still
            // exist when the stored procedure later reads it by name.
            da.ManualConnection = true;

            DataSet ds = null;
            // The "##" prefix makes this a SQL Server global temporary table, reachable by name
            // from the stored procedure. The GUID without dashes adds 32 hex characters, so
            // concurrent calls get distinct tables.
            String tableName = "##" + Guid.NewGuid().ToString().Replace("-", "");

            try
            {

                // WHERE 1=2 matches no row, so SELECT INTO only copies the goods_no column
                // definition and leaves the table empty.
                da.ExecuteNonQuery("SELECT goods_no INTO [" + tableName + "] FROM goods WHERE 1=2");
                DataTable dt = dsGoods.Tables[0];
                // One parameterised INSERT per row, taking the first column of the first table
                // whatever its name. An empty table leaves the staging table empty, and the
                // procedure still runs.
                foreach (DataRow dr in dt.Rows)
                {
                    IDataParameter[] parameters = new IDataParameter[1];
                    parameters[0] = da.AddParameter("@p1", DataAccess.DataType.Varchar);
                    parameters[0].Value = dr[0].ToString();
                    DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
                    stru.CommandText = "INSERT [" + tableName + "] (goods_no) VALUES(@p1)";
                    stru.CommandType = CommandType.Text;
                    stru.Parameters = parameters;

                    da.ExecuteNonQuery(stru);

                }


                // The procedure receives the staging table's name as a varchar value, not its
                // rows, and reads the goods numbers from it itself.
                IDataParameter[] parameter = new IDataParameter[1];
                parameter[0] = da.AddParameter("@goods", DataAccess.DataType.Varchar);
                parameter[0].Value = tableName;

                DataAccess.CommandStruct struParam = new DataAccess.CommandStruct();
                struParam.CommandText = "pn_GetBarcodeSchemaByGoods";
                struParam.CommandType = CommandType.StoredProcedure;
                struParam.Parameters = parameter;

                if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetBarcodeSchemaByGoods");

                ds = da.ExecuteQueryDataSet(struParam);

                if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetBarcodeDataSet()。");
                return ds;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success and on a rethrown failure alike, so the manually held connection
                // is always closed.
                da.Close();
            }
        }//GetBarcodeDataSet


        /// <summary>
        /// 更新条码
        /// </summary>
        /// <param name="dsBarcode"></param>
        public void SaveBarcode(DataSet dsBarcode)
        {
            DataTable dt = dsBarcode.Tables[0];
            // An empty first table returns before any table is created or any command is queued.
            if (dt.Rows.Count <= 0) return;

            DataAccess da = new DataAccess();


            ArrayList arrList = new ArrayList();
            // Unlike GetBarcodeDataSet, here the staging table is created by the
            // pn_CreateBarcodeTable procedure. That call is queued first because every INSERT
            // queued after it targets this name.
            string tableName = "##" + Guid.NewGuid().ToString().Replace("-", "");
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@tableName", DataAccess.DataType.Varchar);
            parameter[0].Value = tableName;
            DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
            stru.CommandText = "pn_CreateBarcodeTable";
            stru.Parameters = parameter;
            stru.CommandType = CommandType.StoredProcedure;
            arrList.Add(stru);

            // Rows whose barcode is DBNull or an empty string are skipped and never staged. Goods
            // number, colour, long and size are passed as they are, nulls included.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["barcode"] == DBNull.Value)
                {
                }
                else
                {
                    if (dr["barcode"].ToString().Equals(""))
                    { continue; }
                    IDataParameter[] arrParam = new IDataParameter[5];
                    arrParam[0] = da.AddParameter("@goods_no", DataAccess.DataType.Varchar);
                    arrParam[0].Value = dr["goods_no"];
                    arrParam[1] = da.AddParameter("@colorId", DataAccess.DataType.Varchar);
                    arrParam[1].Value = dr["colorId"];
                    arrParam[2] = da.AddParameter("@long", DataAccess.DataType.Varchar);
                    arrParam[2].Value = dr["long"];
                    arrParam[3] = da.AddParameter("@size", DataAccess.DataType.Varchar);
                    arrParam[3].Value = dr["size"];
                    arrParam[4] = da.AddParameter("@barcode", DataAccess.DataType.Varchar);
                    arrParam[4].Value = dr["barcode"];


                    DataAccess.CommandStruct sqlStru = new DataAccess.CommandStruct();
                    // Only queued here. Nothing runs until ExecuteTran receives the full list in
                    // this order: create, stage rows, copy.
                    sqlStru.CommandText = "INSERT [" + tableName + "] (goods_no,colorid,long,[size],barcode) VALUES(@goods_no,@colorId,@long,@size,@barcode)";
                    sqlStru.Parameters = arrParam;
                    sqlStru.CommandType = CommandType.Text;
                    arrList.Add(sqlStru);
                }

            }


            IDataParameter[] parameter1 = new IDataParameter[0];

            DataAccess.CommandStruct sqlStru1 = new DataAccess.CommandStruct();

            // Copies staged rows whose barcode is not yet in the barcode table. A barcode that
            // already exists is left as stored, not overwritten. For example, if "X1" exists and
            // "X2" does not, only the "X2" row is inserted.
            sqlStru1.CommandText = "INSERT barcode(goods_no,colorid,long,[size],barcode)"
                                                + " SELECT goods_no,colorid,long,[size],barcode"
                                                + " FROM [" + tableName + "] a WHERE a.barcode NOT IN (SELECT barcode FROM barcode)";
            // An empty parameter array, since the statement refers only to the staging table name
            // built into its text.
            sqlStru1.Parameters = parameter1;
            sqlStru1.CommandType = CommandType.Text;
            arrList.Add(sqlStru1);

            if (GlobalResource.IoLogDB)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程SaveBarcode。");
            }

            // All queued commands go to ExecuteTran together, so the staging table, the row
            // inserts and the final copy are handled as one batch.
            da.ExecuteTran(arrList);

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行SaveBarcode()。");
        }//SaveBarcode(...)


        public string GetMaxBarcode(string pre)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@p1", DataAccess.DataType.Varchar);
            parameter[0].Value = pre;
            DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
            // MAX on the barcode text compares strings, not numbers. With prefix "AB" and stored
            // codes "AB9" and "AB10", the result is "AB9". When nothing matches the prefix, ISNULL
            // yields 0, returned as "0".
            stru.CommandText = "SELECT ISNULL(MAX(BarCode),0) FROM BarCode WHERE BarCode LIKE @p1+'%'";
            stru.CommandType = CommandType.Text;
            stru.Parameters = parameter;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程GetMaxBarcode()。");
            // The scalar result is turned into a string, so a numeric-looking maximum such as
            // "AB9" or "0" reaches the caller as text.
            string st = da.ExecuteScalar(stru).ToString();

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetMaxBarcode()。");

            return st;
        }



        //是否崔存在barcode



        public string ExistsBarcode(string barcode)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = da.AddParameter("@p1", DataAccess.DataType.Varchar);
            parameter[0].Value = barcode;
            DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
            // Returns the stored barcode text itself rather than a flag, and the caller reads the
            // result as the lookup outcome.
            stru.CommandText = "SELECT barcode FROM BarCode WHERE BarCode = @p1";
            stru.CommandType = CommandType.Text;
            stru.Parameters = parameter;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程ExistsBarcode()。");
            string barCode = da.ExecuteScalar(stru).ToString();
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行ExistsBarcode()。");

            return barCode;
        }
        /// <summary>
        /// 檢查當前客戶授權品牌商是否存在該條碼
        /// </summary>
        /// <param name="customer_ID">客戶ID</param>
        /// <param name="userNo">使用者編號</param>
        /// <param name="barcode">條碼編號</param>
        /// <returns></returns>
        static public bool IsExistByCustBrand(string customer_ID, string userNo, string barcode)
        {
            Database db = DatabaseService.NewDatabase();
            // Looks up only the goods number for the barcode; the customer and brand check is
            // delegated to GoodsBusiness with that goods number.
            System.Data.Common.DbCommand cmd = db.GetSqlStringCommand("SELECT Goods_No FROM Barcode WHERE Barcode=@Barcode");
            db.AddInParameter(cmd, "Barcode", DbType.AnsiString, barcode);

            String goodsNo = ConvertService.ConvertToString(db.ExecuteScalar(cmd));
            // The brand authorisation rule lives in GoodsBusiness; this method only maps the
            // barcode to a goods number first.
            return GoodsBusiness.IsExistByCustBrand(customer_ID, userNo, goodsNo);
        }

        /// <summary>
        /// 查詢條碼，用於一 + MES
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        static public DataTable GetBarcodeData(string barcode)
        {
            var mDataAccess = new DataAccess();
            var sqlBuilder = new StringBuilder();

            // Selects every Barcode column for exact matches, so the returned table has whatever
            // columns the Barcode table has.
            sqlBuilder.AppendLine("SELECT * FROM Barcode");
            sqlBuilder.AppendLine("WHERE Barcode=@Barcode");

            var paramArray1 = new IDataParameter[1];
            paramArray1[0] = mDataAccess.AddParameter("@Barcode", DataAccess.DataType.Varchar);
            paramArray1[0].Value = barcode;

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = sqlBuilder.ToString();
            commandStruct.CommandType = CommandType.Text;
            commandStruct.Parameters = paramArray1;

            DataTable dt = mDataAccess.ExecuteQueryDataTable(commandStruct);

            return dt;
        }
        public DataSet GetBarcodeDataSetByTimestamp(long timestamp)
        {
            // Default batch size of 500 rows. A non-empty DownloadRecordCount option replaces it.
            // If that option is not numeric, int.TryParse sets recordCount to 0 and the query
            // becomes TOP 0.
            int recordCount = 500;
            string downBarCode = new GenericBusiness().GetOptions("DownloadRecordCount");
            if (!string.IsNullOrEmpty(downBarCode)) int.TryParse(downBarCode, out recordCount);
            // Checks whether the Barcode table has an UpdateTimeStamp column, and the query shape
            // depends on the answer.
            bool isCol = new GenericBusiness().IsExistColumn("Barcode", "UpdateTimeStamp");
            //将Goods_No、ColorID、Long、Size、Barcode字段全部转为大写以避免可能出现的大小写不一致问题

            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT TOP {0}", recordCount);
            sql.AppendLine();
            sql.AppendLine("UPPER(RTRIM(LTRIM(Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(ColorID))) ColorID");
            sql.AppendLine(",UPPER(RTRIM(LTRIM(Long))) Long,UPPER(RTRIM(LTRIM(Size))) Size,UPPER(RTRIM(LTRIM(Barcode))) Barcode" + (isCol ? ",UpdateTimestamp" : ""));
            // The raw column is returned as UpdateTimestamp, and its BIGINT form as
            // _UpdateTimeStamp, which is the value the filter compares against.
            if (isCol) sql.AppendLine(",CAST(UpdateTimeStamp AS BIGINT) _UpdateTimeStamp");
            sql.AppendLine("FROM Barcode");
            // Without the column there is no WHERE or ORDER BY, so the timestamp argument is
            // ignored and the first recordCount rows come back in no set order. With it, a
            // timestamp of 1200 returns rows whose cast value exceeds 1200, oldest first.
            if (isCol)
            {
                sql.AppendFormat("WHERE CAST(UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                sql.AppendLine("ORDER BY UpdateTimeStamp");
            }

            DataAccess da = new DataAccess();
            DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
            stru.CommandText = sql.ToString();
            stru.CommandType = CommandType.Text;

            DataSet ds = da.ExecuteQueryDataSet(stru);
            // The first table is renamed "Barcode" so callers can look it up by that name.
            if (ds == null) return null;
            ds.Tables[0].TableName = "Barcode";
            return ds;
        }

        public DataSet GetBarcodeDataSetByTimestamp(string brand, long timestamp)
        {
            // Here the default is 5000 rows instead of 500, and the same DownloadRecordCount
            // override applies.
            int recordCount = 5000;
            string downBarCode = new GenericBusiness().GetOptions("DownloadRecordCount");
            if (!string.IsNullOrEmpty(downBarCode)) int.TryParse(downBarCode, out recordCount);
            bool isCol = new GenericBusiness().IsExistColumn("Barcode", "UpdateTimeStamp");

            DataAccess da = new DataAccess();
            //将Goods_No、ColorID、Long、Size、Barcode字段全部转为大写以避免可能出现的大小写不一致问题
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT TOP {0}", recordCount);
            sql.AppendLine();
            sql.AppendLine("UPPER(RTRIM(LTRIM(a.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(a.ColorID))) ColorID");
            sql.AppendLine(",UPPER(RTRIM(LTRIM(a.Long))) Long,UPPER(RTRIM(LTRIM(a.Size))) Size,UPPER(RTRIM(LTRIM(Barcode))) Barcode" + (isCol ? ",a.UpdateTimestamp" : ""));
            if (isCol) sql.AppendLine(",CAST(a.UpdateTimeStamp AS BIGINT) _UpdateTimeStamp");
            sql.AppendLine("FROM Barcode a");
            // The join to Goods limits rows to goods of the given brand, which is passed as a
            // parameter. Barcodes whose goods number has no Goods row are dropped.
            sql.AppendLine("INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
            sql.AppendLine("WHERE g.Brand=@Brand");
            // When the column is missing, only the brand filter applies and the timestamp is
            // ignored.
            if (isCol)
            {
                sql.AppendFormat("AND CAST(a.UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                sql.AppendLine("ORDER BY a.UpdateTimeStamp");
            }

            DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
            stru.CommandText = sql.ToString();
            stru.CommandType = CommandType.Text;
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@Brand", DataAccess.DataType.Varchar);
            parameters[0].Value = brand;
            stru.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(stru);
            if (ds == null) return null;
            ds.Tables[0].TableName = "Barcode";
            return ds;
        }

        /// <summary>
        /// 获取匹配品牌和指定包含的时间戳的条码数据集
        /// </summary>
        /// <param name="dsUpdateTimeList">包含时间列表的数据集，由Brand和时间组成</param>
        /// <returns></returns>
        public DataSet GetBarcodeDataSetByCustomerBrandTimestamp(DataSet dsUpdateTimeList, bool isDownAllBrand, string customerID, string userNo)
        {
            Database db = DatabaseService.NewDatabase();
            // One connection is opened and used for every command, so the temporary tables created
            // below stay reachable for the later statements.
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                int recordCount = 5000;
                string downBarCode = new GenericBusiness().GetOptions("DownloadRecordCount");
                if (!string.IsNullOrEmpty(downBarCode)) int.TryParse(downBarCode, out recordCount);
                DataSet ds = new GenericBusiness().GetBrandByCustomer(customerID);
                // True when GetBrandByCustomer returns at least one row, meaning the customer has
                // brand assignments to filter by.
                bool isCustBrand = (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0);
                // Copies the caller's first table into a temporary table. The statements below
                // expect it to have Key and UpdateTimeStamp columns.
                string tmpTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsUpdateTimeList.Tables[0]);

                // The clustered index on Key backs the LEFT JOIN on brand further down.
                DbCommand cmd = db.GetSqlStringCommand(string.Format("CREATE CLUSTERED INDEX IX_UpdateTimeList ON {0} ([Key] ASC)", tmpTable));
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();

                // The CustBrand join is added only when isDownAllBrand is false and the customer
                // has brand rows. Otherwise every brand is read.
                string where = isDownAllBrand ? "" : (isCustBrand ? "INNER JOIN CustBrand b on b.Customer_ID = @Customer_ID And g.Brand = b.Brand" : "");

                //将Goods_No、ColorID、Long、Size、Barcode字段全部转为大写以避免可能出现的大小写不一致问题
                string barcodeTmpTable = DatabaseService.NewTempTableName();
                StringBuilder sql = new StringBuilder();
                sql.AppendFormat("SELECT TOP {0}", recordCount);
                sql.AppendLine();
                sql.AppendLine("UPPER(RTRIM(LTRIM(a.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(a.ColorID))) ColorID");
                sql.AppendLine(",UPPER(RTRIM(LTRIM(a.Long))) Long,UPPER(RTRIM(LTRIM(a.Size))) Size,UPPER(RTRIM(LTRIM(Barcode))) Barcode,a.UpdateTimestamp");
                sql.AppendLine(",CAST(a.UpdateTimeStamp AS BIGINT) _UpdateTimeStamp");
                // SELECT INTO stores the filtered rows once, so the two SELECTs in the second
                // batch read the small temporary table instead of Barcode again.
                sql.AppendLine(string.Format("INTO {0}", barcodeTmpTable));  // 如果不保存到临时表，那么两次SQL执行会导致重新读取数据表，性能巨下降。
                sql.AppendLine("FROM Barcode a");
                sql.AppendLine("INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
                sql.AppendLine(where);

                // The LEFT JOIN keeps brands missing from the caller's list. Their timestamp is
                // NULL, so IsNull turns it into 0 and all of their rows with a positive timestamp
                // qualify. For example, a list with Key "A" at 1000 returns A rows above 1000 and
                // every row of an unlisted brand B. A NULL brand matches the Key ''.
                sql.AppendLine(string.Format("LEFT JOIN {0} c ON ISNULL(g.Brand, '') = ISNULL(c.[Key], '')", tmpTable));
                // 判断条件[所有用户都需要该条件] 如果没有指定时间，那么做增量更新; 如果指定时间，那么增量更新之前的数据.没有指定时间则返回所有数据
                sql.AppendLine("WHERE CAST(a.UpdateTimeStamp AS BIGINT) > IsNull(c.UpdateTimeStamp, 0)");
                sql.AppendLine("ORDER BY g.Brand, a.UpdateTimeStamp");

                cmd = db.GetSqlStringCommand(sql.ToString());
                db.AddInParameter(cmd, "@Customer_ID", DbType.AnsiString, customerID);
                cmd.Connection = conn;
                // Runs the SELECT INTO only; no rows come back to the client from this step.
                cmd.ExecuteNonQuery();


                // 第二个SQL执行很快，因为数据已经保存到 barcodeTmpTable 临时表。

                sql.Length = 0;
                // Empties the builder and starts a batch of two SELECT statements, which produces
                // two result tables.
                sql.AppendLine(string.Format("SELECT * FROM [{0}] ", barcodeTmpTable));

                // 获取更新时间列表:Key 和 UpdateTimeStamp
                sql.AppendLine("SELECT UPPER(RTRIM(LTRIM(ISNULL(Brand, '')))) AS [Key], MAX(_UpdateTimeStamp) AS UpdateTimeStamp");
                sql.AppendLine(string.Format("FROM [{0}] a", barcodeTmpTable));
                sql.AppendLine("INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
                sql.AppendLine("GROUP BY ISNULL(Brand, '')");

                cmd = db.GetSqlStringCommand(sql.ToString());
                db.AddInParameter(cmd, "@Customer_ID", DbType.AnsiString, customerID);
                cmd.Connection = conn;
                ds = db.ExecuteDataSet(cmd);
                if (ds == null) return null;
                ds.Tables[0].TableName = "Barcode";
                // The second result, with one row per brand, is named "UpdateTimeList" to match
                // the shape this method accepts as input.
                ds.Tables[1].TableName = "UpdateTimeList";
                return ds;
            }
        }
        /// <summary>
        /// 判断条码是否有更新
        /// </summary>
        /// <param name="brand">品牌</param>
        /// <param name="timestamp">时间戳</param>
        /// <returns></returns>
        public bool IsExistsBarcodeDataSetByTimestamp(string brand, long timestamp)
        {
            //检查Barcode表是否已经加入UpdateTimestamp字段
            bool isCol = new GenericBusiness().IsExistColumn("Barcode", "UpdateTimeStamp");
            // Returns false when the Barcode table has no UpdateTimeStamp column, whatever the
            // brand or timestamp.
            if (!isCol) return false;

            DataAccess da = new DataAccess();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT COUNT(0) FROM Barcode a");
            sql.AppendLine("INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
            sql.AppendLine("WHERE g.Brand=@Brand");
            // The long is written into the SQL text as a number, not passed as a parameter, and
            // uses the same BIGINT cast as the download queries.
            sql.AppendFormat("AND CAST(a.UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);

            DataAccess.CommandStruct stru = new DataAccess.CommandStruct();
            stru.CommandText = sql.ToString();
            stru.CommandType = CommandType.Text;
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@Brand", DataAccess.DataType.Varchar);
            parameters[0].Value = brand;
            stru.Parameters = parameters;

            object conunt = da.ExecuteScalar(stru);
            // True when at least one barcode of the brand has a timestamp above the given value.
            // For example, a count of 3 gives true and 0 gives false.
            return (Convert.ToInt64(conunt) >= 1);
        }
    }
}
