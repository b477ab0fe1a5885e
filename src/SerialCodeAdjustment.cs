/*
 * Recalculates and reads stock per customer or per warehouse, and writes checked stock counts back
 * as new CStock records. The two query methods first run a recalculation stored procedure that is
 * handed a newly named table. They then join that table to Goods and vGoodsColor, add a generated
 * size expression and return the rows as a DataSet. AdjustmentStock unpacks a compressed DataSet
 * and numbers its rows in a second table. In one transaction it writes one CStock header and one
 * CStockDetail row per uploaded row, with StockCode values starting from GetMaxIDEx and a prefix
 * built from the Zone entry read by GetOptions.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Torvoza.Core;
using Torvoza.Fgs.DAL;

using Dorvitec.DB;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace LorsaTix
{
    /// <summary>
    /// 序列号商品
    /// </summary>
    public class SerialCodeAdjustment
    {
        public SerialCodeAdjustment()
        {

        }
        /// <summary>
        /// 查询指定款式的当前库存
        /// </summary>
        /// <param name="Customer_ID">客户编号</param>
        /// <param name="Goods_No">款号</param>
        /// <returns>指定客户的指定商品库存信息</returns>
        public static DataSet FindGoodsCStock(string Customer_ID, string Goods_No)
        {
            StringBuilder sb = new StringBuilder();
            DataSet dataset = null;
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // GetCustomerStockTable is called with only the customer, so the recalculation is
                // not narrowed to the requested style and runs with the default start date and
                // today's end date. The style filter is applied only by the statements below,
                // which must come after it because they read its table.
                try
                {
                    //创建数据临时表，用来存储重算后的库存数据
                    string sDataTable = GetCustomerStockTable(db, conn, Customer_ID);
                    
                    // The largest size count decides the size expression, which is spliced into
                    // the select list as text after the A.* columns.
                    int maxSizeCount= new GenericBusiness().GetMaxSizeCount();
                    string sizeField = SizeField.GetSizeAddField(maxSizeCount, "", "Quantity");


                    // Pads the recalculated table with every colour and length of the requested
                    // style that has no stock row yet. This way the result lists sellable
                    // combinations even at zero stock. The NOT EXISTS checks colour and length
                    // together, so only the missing combinations are added.
                    sb.Clear();
                    sb.AppendFormat("INSERT INTO {0}(Customer_ID,Goods_No,ColorID,Long)", sDataTable);
                    sb.Append(" select  @Customer_ID AS Customer_ID,VGC.Goods_No,VGC.ColorID,L.Long from  vGoodsColor VGC ");
                    sb.AppendLine(" INNER JOIN GoodsLong L ON L.Goods_No=VGC.Goods_No");
                    sb.AppendFormat(" LEFT JOIN {0} A ON A.Goods_No = VGC.Goods_No AND A.ColorID = VGC.ColorID AND A.Long = L.Long", sDataTable);
                    sb.Append(" where 1=1  and VGC.Goods_No=@Goods_No");
                    sb.AppendFormat(" AND NOT EXISTS( SELECT 1 FROM {0} WHERE Goods_No=VGC.Goods_No and ColorID=VGC.ColorID and Long=L.Long)", sDataTable);

                    DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
                    // Both statements run on conn, the connection the recalculation used, so they
                    // work on the table that was handed to it.
                    cmd.Connection = conn;
                    db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, Customer_ID);
                    // Goods_No is trimmed before binding; a null Goods_No throws here, after the
                    // recalculation has already run.
                    db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, Goods_No.Trim());

                    cmd.ExecuteNonQuery();

                    sb.Clear();
                    sb.AppendLine("SELECT A.*,G.Goods_Name,G.UnitPrice,G.Pattern,G.Item,G.Size_Class,VGC.Color," + sizeField+"");
                    sb.AppendLine("");
                    sb.AppendLine(" FROM " + sDataTable + " A");
                    sb.AppendLine(" INNER JOIN Goods G ON A.Goods_No = G.Goods_No");
                    // The inner joins drop stock rows whose style is missing from Goods or whose
                    // colour is missing from vGoodsColor.
                    sb.AppendLine(" INNER JOIN vGoodsColor VGC ON A.Goods_No = VGC.Goods_No AND A.ColorID = VGC.ColorID");
                    // Padded rows carry the @Customer_ID value, so they pass the customer filter;
                    // Goods_No is matched with LIKE, so % or _ in the argument widen the result to
                    // several styles.
                    sb.AppendLine("WHERE A.Customer_ID = @Customer_ID AND A.Goods_No LIKE @Goods_No");

                    cmd = db.GetSqlStringCommand(sb.ToString());
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, Customer_ID);
                    db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, Goods_No.Trim());
                    dataset = db.ExecuteDataSet(cmd);

                }
                catch (Exception err)
                {
                    throw err;
                }
            }

            return dataset;

        }
        
        /// <summary>
        /// 重新计算客户的库存
        /// </summary>
        /// <param name="db">数据连接池</param>
        /// <param name="conn">SQL连接（多次查询共用一个连接）</param>
        /// <param name="customer_ID">客户编号</param>
        /// <param name="customerTable">客户临时表（默认为空）</param>
        /// <param name="goods_No">指定款号</param>
        /// <param name="goodsTable">商品临时表（默认为空）</param>
        /// <param name="startDate">起始日期</param>
        /// <param name="endDate">截至日期（默认为当前日期）</param>
        /// <returns>处理后的临时表名</returns>
        public static string GetCustomerStockTable(Database db, DbConnection conn, string customer_ID = "", string customerTable = "", string goods_No = "", string goodsTable = "", string startDate = "1900-01-01", string endDate = "2100-01-01")
        {

            // Each call takes a new table name, which is passed to the procedure as DataTable and
            // returned so the caller can read the results.
            string sDataTable = DatabaseService.NewTempTableName();

            // When endDate still holds its default value, whether passed or omitted, it becomes
            // today's date in yyyy-MM-dd form; startDate is passed unchanged.
            if (endDate == "2100-01-01") endDate = DateTime.Now.ToString("yyyy-MM-dd");
            DbCommand cmd = db.GetStoredProcCommand("p_ReCalcStockByCustomer");
            // All seven arguments, dates included, are bound as strings, so the procedure receives
            // the dates as text; empty customer, goods and table arguments go in as empty strings,
            // not nulls.
            db.AddInParameter(cmd, "Customer_ID", DbType.String, customer_ID);
            db.AddInParameter(cmd, "CustomerTable", DbType.String, customerTable);
            db.AddInParameter(cmd, "Goods_No", DbType.String, goods_No);
            db.AddInParameter(cmd, "GoodsTable", DbType.String, goodsTable);
            db.AddInParameter(cmd, "StartDate", DbType.String, startDate);
            db.AddInParameter(cmd, "EndDate", DbType.String, endDate);
            db.AddInParameter(cmd, "DataTable", DbType.String, sDataTable);
            //使用传进来的ADO.NET连接
            cmd.Connection = conn;
            //设置查询超时时间
            cmd.CommandTimeout = 3000;
            //sql执行服从命令设定的超时时间，不需要设定连接时的超时时间
            cmd.ExecuteNonQuery();

            // FindGoodsCStock reads the returned table while conn is still open.
            return sDataTable;
        }

        /// <summary>
        /// 校对库存数据
        /// </summary>
        /// <param name="bt">压缩后的库存数据</param>
        /// <returns></returns>
        public static bool AdjustmentStock(byte[] bt)
        {
            StringBuilder sb = new StringBuilder();
            DbTransaction tran = null;
            Database db = DatabaseService.NewDatabase();

            // A null byte array yields a null DataSet without calling the decompressor, and the
            // check below turns that into a false result.
            DataSet dsStock = bt == null ? null : ZipService.DecompressBigData(bt);

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                try
                {
                    // A null DataSet or an empty first table returns false before any transaction
                    // starts, and the using block still closes the connection. Only the first
                    // table of the DataSet is used.
                    if (dsStock == null) return false;
                    if (dsStock.Tables[0].Rows.Count < 1) return false;

                    // The uploaded table is copied to the server before BeginTransaction, so this
                    // copy is not undone by the rollback below.
                    string tempTableName = DatabaseService.DataTableToSqlTmpTable(db, conn, dsStock.Tables[0]);
                    string tempWithIDTableName1 = DatabaseService.NewTempTableName();
                    tran = conn.BeginTransaction();

                    sb.Clear();
                    // IDENTITY(INT,1,1) gives the copied rows IDs 1, 2, 3 and so on; these IDs
                    // turn one starting StockCode into one code per row.
                    sb.AppendFormat("SELECT IDENTITY(INT,1,1) AS ID,* INTO [{0}] FROM [{1}]", tempWithIDTableName1, tempTableName);
                    DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    cmd.ExecuteNonQuery();

                    //更新单头
                    string tableName = "CStock";
                    string customerFieldName = "Customer_ID";
                    int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
                    string sizeFieldForInsert = SizeField.GetSizeFieldForInsert(maxSizeCount, "");
                    // The Zone option is padded on the right to three characters and followed by
                    // X, so Zone 1 gives the prefix 100X and an empty Zone gives 000X.
                    string prefix = GetOptions(db, tran, "Zone");
                    // With prefix 100X and 11 digits, the first free code is either
                    // 100X00000000001 or the current maximum plus one, read under a lock held by
                    // this transaction.
                    string maxMasterID = GetMaxIDEx(db, tran, tableName, "StockCode", prefix.PadRight(3, '0') + "X", 11);

                    sb.Length = 0;
                    sb.AppendLine(" INSERT INTO [" + tableName + "](StockCode,[" + customerFieldName + "], Goods_No, Grade, Quantity)");
                    // Each row's code is the first four characters of the starting code plus its
                    // 11-digit number offset by ID - 1. Starting at 100X00000000042, rows 1 to 3
                    // get 100X00000000042, 100X00000000043 and 100X00000000044; STR right-aligns
                    // the number in 11 characters and REPLACE turns the leading spaces into zeros.
                    sb.AppendLine(" SELECT LEFT(@MaxMasterID,4) + REPLACE(STR(CAST(RIGHT(@MaxMasterID, 11) AS INT) + ID - 1, 11), ' ', '0'), ");
                    sb.AppendLine("        Customer_ID, Goods_No, Grade, Quantity");
                    sb.AppendLine(" FROM [" + tempWithIDTableName1 + "]");
                    cmd = db.GetSqlStringCommand(sb.ToString());
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    db.AddInParameter(cmd, "MaxMasterID", DbType.AnsiString, maxMasterID);
                    cmd.ExecuteNonQuery();

                    //更新单身
                    sb.Length = 0;
                    // The detail insert repeats the same code expression over the same numbered
                    // rows, so each detail row shares the StockCode of the header written from the
                    // same uploaded row.
                    sb.AppendLine(" INSERT INTO [" + tableName + "Detail](StockCode, ColorID, Long, " + sizeFieldForInsert + ")");
                    sb.AppendLine(" SELECT LEFT(@MaxMasterID,4) + REPLACE(STR(CAST(RIGHT(@MaxMasterID, 11) AS INT) + ID - 1, 11), ' ', '0'), ");
                    sb.AppendLine("        A.ColorID, A.Long, " + sizeFieldForInsert);
                    sb.AppendLine(" FROM [" + tempWithIDTableName1 + "] A ");
                    cmd = db.GetSqlStringCommand(sb.ToString());
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;
                    db.AddInParameter(cmd, "MaxMasterID", DbType.AnsiString, maxMasterID);
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                    // Clearing tran after Commit means the catch block only rolls back a
                    // transaction that is still open.
                    tran = null;
                }
                catch (Exception err)
                {
                    if (tran != null) tran.Rollback();
                    tran = null;
                    throw err;
                }
            }

            // True is returned only after both inserts are committed; failures leave through the
            // rethrown exception instead of a false result.
            return true;
        }

        /// <summary>
        /// 取设置值
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tran"></param>
        /// <param name="Options"></param>
        /// <returns></returns>
        public static string GetOptions(Database db, DbTransaction tran, string Options)
        {
            // A null db gets a new Database, and a null tran makes the query run through
            // db.ExecuteScalar on its own connection, outside any transaction.
            if (db == null) db = DatabaseService.NewDatabase();
            string sql = "SELECT ISNULL(Data,'') FROM Options WHERE [Name] = @Name";
            DbCommand cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Name", DbType.AnsiString, Options);
            // With a transaction, the query joins its connection and transaction, so
            // AdjustmentStock reads the option inside its own unit of work.
            if (tran != null)
            {
                cmd.Connection = tran.Connection;
                cmd.Transaction = tran;
            }
            object o = tran != null ? cmd.ExecuteScalar() : db.ExecuteScalar(cmd);
            // A missing Options row gives null from ExecuteScalar, and ISNULL already maps a NULL
            // Data value to an empty string, so both end as an empty string; other values are
            // trimmed.
            if (o == null) return string.Empty;
            if (o == DBNull.Value) return string.Empty;
            return o.ToString().Trim();
        }
        /// <summary>
        /// 取最大ID
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="tran">事务</param>
        /// <param name="tableName">表名</param>
        /// <param name="columnName">列名</param>
        /// <param name="prefix">前缀</param>
        /// <param name="digit">位数</param>
        /// <returns></returns>
        public static string GetMaxIDEx(Database db, DbTransaction tran, string tableName, string columnName, string prefix, int digit)
        {
            StringBuilder sql = new StringBuilder();
            // UPDLOCK with HOLDLOCK keeps the read range locked until the transaction ends, so
            // another caller asking for the same prefix waits instead of reading the same maximum.
            sql.AppendFormat("SELECT MAX({0}) FROM [{1}] WITH (UPDLOCK, HOLDLOCK) ", columnName, tableName);
            sql.AppendFormat("WHERE [{0}] LIKE @Prefix + '%'", columnName);
            DbCommand cmd = db.GetSqlStringCommand(sql.ToString());
            db.AddInParameter(cmd, "Prefix", DbType.AnsiString, prefix);

            // tran is dereferenced without a check, so this method needs an open transaction, and
            // the lock lasts only as long as that transaction.
            cmd.Connection = tran.Connection;
            cmd.Transaction = tran;

            string newID = ConvertService.ConvertToString(cmd.ExecuteScalar());
            // With no matching row, the result is the prefix plus 1 padded to digit places: 100X
            // and 11 give 100X00000000001.
            if (string.IsNullOrEmpty(newID))
                newID = prefix + "1".PadLeft(digit, '0');
            else
            {
                // Otherwise the last digit characters are read as a number and incremented:
                // 100X00000000041 gives 42, returned as 100X00000000042. This relies on stored
                // codes being at least digit characters long.
                int dec = ConvertService.ConvertToInt(newID.Substring(newID.Length - digit)) + 1;
                newID = prefix + dec.ToString().PadLeft(digit, '0');
            }

            return newID;
        }

        public static DataSet FindGoodsWarhouse(string sWarehouseNo, string sGoodsNo)
        {
            StringBuilder sb = new StringBuilder();
            DataSet dataset = null;
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                try
                {
                    //创建库存数据临时表，用来存储重算后的库存数据
                    string sDataTable = DatabaseService.NewTempTableName();
                    //校对基准日期时间一定是当前时间，不能是别处传来参数值
                    string sEndDate = DateTime.Now.ToString("yyyy-MM-dd");

                    //重算库存
                    DataAccess centerDB = new DataAccess();
                    // centerDB uses a connection opened here for the recalculation, while the
                    // select below runs on conn. The finally block closes centerDB's connection
                    // whether the procedure or the query throws.
                    centerDB.ManualConnection = true;
                    centerDB.Connection = centerDB.NewConnection();
                    centerDB.Connection.Open();
                    try
                    {
                        DataAccess.CommandStruct cmdStruct = new DataAccess.CommandStruct();
                        cmdStruct.CommandText = "p_ReCalcStockByWarehouse";
                        cmdStruct.CommandType = CommandType.StoredProcedure;
                        cmdStruct.Parameters = new IDataParameter[3];
                        cmdStruct.Parameters[0] = centerDB.AddParameter("@DataTable", DataAccess.DataType.Varchar);
                        cmdStruct.Parameters[0].Value = sDataTable;
                        cmdStruct.Parameters[1] = centerDB.AddParameter("@Warehouse_No", DataAccess.DataType.Varchar);
                        cmdStruct.Parameters[1].Value = sWarehouseNo;
                        cmdStruct.Parameters[2] = centerDB.AddParameter("@EndDate", DataAccess.DataType.Varchar);
                        cmdStruct.Parameters[2].Value = sEndDate;
                        // The procedure is handed the new table name, the warehouse and today's
                        // date as varchar values.
                        centerDB.ExecuteNonQuery(cmdStruct);

                        //查询重算后的数据
                        int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
                        string sizeField = SizeField.GetSizeAddField(maxSizeCount, "", "Quantity");

                        sb.Clear();
                        sb.AppendFormat("SELECT A.*, G.Goods_Name, G.UnitPrice, G.Pattern, G.Item, G.Size_Class, VGC.Color, {0} \n", sizeField);
                        sb.AppendFormat("   FROM {0} A \n", sDataTable);
                        sb.AppendFormat("       INNER JOIN Goods G ON A.Goods_No = G.Goods_No \n");
                        sb.AppendFormat("       INNER JOIN vGoodsColor VGC ON A.Goods_No = VGC.Goods_No AND A.ColorID = VGC.ColorID \n");
                        // sGoodsNo is used untrimmed as a LIKE pattern, so % or _ in it widen the
                        // match.
                        sb.AppendFormat("   WHERE A.Warehouse_No = @Warehouse_No AND A.Goods_No LIKE @Goods_No");

                        DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        db.AddInParameter(cmd, "Warehouse_No", DbType.AnsiString, sWarehouseNo);
                        db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, sGoodsNo);
                        dataset = db.ExecuteDataSet(cmd);
                    }
                    finally
                    {
                        centerDB.Connection.Close();
                    }
                }
                catch (Exception err)
                {
                    throw err;
                }
            }

            return dataset;
        }
    }
}
