/*
 * Reads and writes VIP customer records in SQL Server through two data layers: the DataAccess
 * helper with CommandStruct objects, and an Enterprise Library Database with DbCommand objects.
 * Most DataAccess-based methods switch to the connection string from
 * CommonService.GetPtConnectionString when the UsingPtDatabase app setting is "true", and
 * otherwise keep the DataAccess default. Save and SelectByID share a layout of up to four
 * positional tables, so a DataSet read by one can be edited and sent to the other. Find builds and
 * runs one filtered query, while FindByPageIndex and FindCount both call GetFindSQL, which first
 * copies the matching rows into a temporary table on an open connection and then returns the
 * SELECT that reads it. Post and Back move a card's Status out of and into the '退回' value, and
 * IsCanExchange combines IsCheck, GetLastCheckDate and the grade's check cycle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dorvitec.DB;
using System.Data;
using System.Configuration;
using Dorvitec.TCommons;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using Torvoza.Core;
using Torvoza.Common.Bll;

namespace LorsaTix
{
    /// <summary>
    /// The class has no fields, so nothing is shared between calls except the database itself;
    /// every member except ExchangeVip is static.
    /// </summary>
    public class CustomerVipExBusiness
    {
        /// <summary>
        /// 保存Customer实体及字典类数据
        /// 注：不支持事务
        /// </summary>
        /// <returns>Vip</returns>
        public static string Save(DataSet ds, bool isModify, string vip, bool autoNo)
        {
            // Sends the DataSet to pn_CustomerVipEx_Save by loading each of its first four tables
            // with DataTableToSqlTmpTable and passing the returned table names as parameters. It
            // then returns the @Vip value that remains after the call. Only Tables[0] is required.
            // The optional tables are matched purely by position, so their order must be
            // CustomerVip, CustomerVipDynamicData, BodySize, ServiceRecord, which is the order
            // SelectByID names them in.
            DataAccess db = new DataAccess();
            // The connection string is replaced only when the setting is exactly the lowercase
            // string "true". Any other value, or a missing key (for which Get returns null),
            // leaves DataAccess on its default connection. The same check repeats in most methods
            // below.
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }

            DataAccess.CommandStruct comm;
            try
            {
                // ManualConnection is turned on and Open is called before any table is loaded, so
                // the loads and the procedure call run with the connection already open. The
                // finally block turns ManualConnection off and closes the connection whether the
                // call succeeds or throws.
                db.ManualConnection = true;
                db.Open();

                // Tables[0] is read without a count check, so a DataSet with no tables fails here;
                // the finally block still closes the connection.
                DataTable dtCustomerVip = ds.Tables[0];
                string tmpTableName = db.DataTableToSqlTmpTable(string.Empty, dtCustomerVip);

                string tmpCustomerVipDynamicDataTableName = string.Empty;
                string tmpBodySizeTableName = string.Empty;
                string tmpServiceRecordTableName = string.Empty;

                // Each optional table is loaded only if the DataSet has enough tables, and a
                // missing one leaves its name as string.Empty, which the procedure then receives.
                // For example, a DataSet with two tables sends names for CustomerVip and
                // CustomerVipDynamicData and empty strings for BodySize and ServiceRecord.
                if (ds.Tables.Count >= 2)
                {
                    DataTable dtCustomerVipDynamicData = ds.Tables[1];
                    tmpCustomerVipDynamicDataTableName = db.DataTableToSqlTmpTable(string.Empty, dtCustomerVipDynamicData);
                }

                if (ds.Tables.Count >= 3)
                {
                    DataTable dtBodySize = ds.Tables[2];
                    tmpBodySizeTableName = db.DataTableToSqlTmpTable(string.Empty, dtBodySize);
                }

                //状态表
                if (ds.Tables.Count >= 4)
                {
                    DataTable dtServiceRecord = ds.Tables[3];
                    tmpServiceRecordTableName = db.DataTableToSqlTmpTable(string.Empty, dtServiceRecord);
                }

                comm = new DataAccess.CommandStruct();
                // Seven parameters are filled by index, so the array size must grow with any new
                // parameter.
                comm.Parameters = new IDataParameter[7];
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandText = "pn_CustomerVipEx_Save";

                // @Vip is InputOutput with size 50. The caller's number goes in, and after
                // ExecuteNonQuery the same parameter holds what the procedure left in it, which
                // becomes the method's return value.
                comm.Parameters[0] = db.AddParameter("Vip", DataAccess.DataType.Char, 50);
                comm.Parameters[0].Direction = ParameterDirection.InputOutput;
                comm.Parameters[0].Value = vip;
                comm.Parameters[1] = db.AddParameter("Modify", DataAccess.DataType.Bit);
                // Modify is passed as the string "1" or "0", while AutoNo below is passed as the
                // integer 1 or 0; both go into Bit parameters.
                comm.Parameters[1].Value = isModify ? "1" : "0";
                comm.Parameters[2] = db.AddParameter("CustomerVip", DataAccess.DataType.Char);
                comm.Parameters[2].Value = tmpTableName;
                comm.Parameters[3] = db.AddParameter("CustomerVipDynamicData", DataAccess.DataType.Char);
                comm.Parameters[3].Value = tmpCustomerVipDynamicDataTableName;
                comm.Parameters[4] = db.AddParameter("BodySize", DataAccess.DataType.Char);
                comm.Parameters[4].Value = tmpBodySizeTableName;
                comm.Parameters[5] = db.AddParameter("ServiceRecord", DataAccess.DataType.Char);
                comm.Parameters[5].Value = tmpServiceRecordTableName;//状态变更表
                comm.Parameters[6] = db.AddParameter("AutoNo", DataAccess.DataType.Bit);
                comm.Parameters[6].Value = autoNo?1:0;
                db.ExecuteNonQuery(comm);

                // This value is read after ExecuteNonQuery, so it reflects the output side of
                // @Vip; it is converted with ToString.
                return comm.Parameters[0].Value.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs after the return value has been read, so closing the connection cannot
                // lose the output parameter.
                db.ManualConnection = false;
                db.Close();
            }
        }

        /// <summary>
        /// 通过顾客编号获取顾客明细数据
        /// </summary>
        /// <param name="vip">顾客编号</param>
        public static DataSet SelectDynamicDataByID(string vip)
        {
            // Runs pn_CustomerVipEx_SelectDynamicDataByID for one customer number and returns the
            // DataSet without renaming any of its tables.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_CustomerVipEx_SelectDynamicDataByID";
            comm.Parameters = pam;
            comm.CommandType = CommandType.StoredProcedure;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            return ds;
        }

        /// <summary>
        /// 通过VIP卡号获取顾客明细数据
        /// </summary>
        /// <param name="vip">顾客编号</param>
        public static DataSet SelectByID(string vip)
        {
            // Uses the same call pattern as SelectDynamicDataByID, but against
            // pn_CustomerVipEx_SelectByID, and renames the result tables by position afterwards.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_CustomerVipEx_SelectByID";
            comm.Parameters = pam;
            comm.CommandType = CommandType.StoredProcedure;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            // Tables[0] is renamed without a count check, so the procedure must return at least
            // one result set. Later names are applied only when that many tables came back. The
            // four names and their order match the slots Save reads, so a three-table result gets
            // CustomerVip, CustomerVipDynamicData and BodySize, with no ServiceRecord table.
            ds.Tables[0].TableName = "CustomerVip";
            if (ds.Tables.Count >= 2) ds.Tables[1].TableName = "CustomerVipDynamicData";
            if (ds.Tables.Count >= 3) ds.Tables[2].TableName = "BodySize";
            //状态记录表
            if (ds.Tables.Count >= 4) ds.Tables[3].TableName = "ServiceRecord";
            return ds;
        }

        /// <summary>
        /// 获取顾客简单信息及顾客明细数据
        /// </summary>
        /// <param name="vip">顾客编号</param>
        public static DataSet SelectSimpleByID(string vip)
        {
            // Runs pn_CustomerVipEx_SelectSimpleByID. Only the first result table is named, as
            // CustomerVip, which is the same name SelectByID gives its first table.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_CustomerVipEx_SelectSimpleByID";
            comm.Parameters = pam;
            comm.CommandType = CommandType.StoredProcedure;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            ds.Tables[0].TableName = "CustomerVip";

            return ds;
        }

        /// <summary>
        /// 通过顾客编号删除顾客信息
        /// </summary>
        /// <param name="vip">顾客编号</param>
        public static int DeleteByID(string vip)
        {
            // Always uses the Enterprise Library database from DatabaseService.NewPtDatabase,
            // unlike the DataAccess methods, which consult UsingPtDatabase first.
            Database db = DatabaseService.NewPtDatabase();

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // Both deletes run on this connection inside one transaction: the stored procedure
                // first, then the plain DELETE from VipGradeChangeList. If either one throws, the
                // catch rolls back so neither change is kept, and the exception goes to the
                // caller.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    DbCommand commVP = db.GetStoredProcCommand("pn_CustomerVipEx_DeleteByID");
                    db.AddInParameter(commVP, "vip", DbType.AnsiString, vip);
                    commVP.Connection = conn;
                    commVP.Transaction = tran;
                    commVP.ExecuteNonQuery();

                    // The second command needs its own vip parameter, because each DbCommand holds
                    // its own parameter collection.
                    DbCommand commVEI = db.GetSqlStringCommand("DELETE FROM VipGradeChangeList WHERE Vip=@vip");
                    db.AddInParameter(commVEI, "vip", DbType.AnsiString, vip);
                    commVEI.Connection = conn;
                    commVEI.Transaction = tran;
                    commVEI.ExecuteNonQuery();

                    tran.Commit();

                    // 0 is the only value ever returned; failures surface as exceptions, not as a
                    // return code.
                    return 0;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 验证vip编号是否已存在
        /// </summary>
        /// <param name="vip">vip编号</param>
        /// <returns>true:已经存在;false:不存在</returns>
        public static bool ExistsVip(string vip)
        {
            // COUNT(0) counts the matching rows, and Common.ToInt turns the scalar into the number
            // that is compared. The result is true for one or more CustomerVip rows with this Vip
            // and false for none.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            strSql.AppendLine("WHERE Vip=@Vip");

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct comm;
            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = new IDataParameter[1];
            comm.Parameters[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            comm.Parameters[0].Value = vip;
            comm.CommandType = CommandType.Text;

            return Common.ToInt(db.ExecuteScalar(comm)) >= 1;
        }

        /// <summary>
        /// VIP换号
        /// </summary>
        public string ExchangeVip(string oldvip, string newvip, bool updateInputDate, string newpassword, bool autoNewVipNo)
        {
            // This instance method delegates to a new CustomerVipBusiness and passes every
            // argument and the result through unchanged.
            CustomerVipBusiness cvb = new CustomerVipBusiness();
            return cvb.ExchangeVip(oldvip, newvip, updateInputDate, newpassword, autoNewVipNo);
        }

        /// <summary>
        /// 通过顾客编号获取消费数据
        /// </summary>
        public static DataSet SelectSalesDataByID(string vip)
        {
            // Runs pn_CustomerVipEx_SelectSalesDataByID with @Vip and returns its result sets as
            // they come back.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_CustomerVipEx_SelectSalesDataByID";
            comm.Parameters = pam;
            comm.CommandType = CommandType.StoredProcedure;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            return ds;
        }

        /// <summary>
        /// 通过会员卡号获取积分金流水账列表
        /// </summary>
        /// <param name="vip">会员卡号</param>
        public static DataSet SelectSalesIntegralDataByID(string vip)
        {
            // Uses the same single-parameter procedure pattern, for
            // pn_CustomerVipEx_SelectSalesIntegralDataByID, with no renaming of the result tables.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_CustomerVipEx_SelectSalesIntegralDataByID";
            comm.Parameters = pam;
            comm.CommandType = CommandType.StoredProcedure;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            return ds;
        }

        /// <summary>
        /// 积分抵现金
        /// </summary>
        public static DataSet GetPayByIntegralData(string vip)
        {
            // Uses the same single-parameter procedure pattern, for
            // pn_CustomerVipEx_GetPayByIntegralData; the returned DataSet is passed back as is.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = "pn_CustomerVipEx_GetPayByIntegralData";
            comm.Parameters = pam;
            comm.CommandType = CommandType.StoredProcedure;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            return ds;
        }

        /// <summary>
        /// VIP过账
        /// </summary>
        [Obsolete("请使用Torvoza.Vip.Dal.dll中的CustomerVip.Post方法")]
        public static void Post(string vip, string userNo)
        {
            // Marks one card as posted with a single UPDATE. The affected row count is ignored, so
            // an unknown card number changes nothing and raises no error.
            StringBuilder sbSql = new StringBuilder();

            sbSql.AppendLine("UPDATE CustomerVIP");
            // CONVERT style 120 yields 'yyyy-mm-dd hh:mi:ss'. Keeping the first 10 characters and
            // casting back to DATETIME stores today's date at midnight, so PostedDate never
            // carries a time of day.
            sbSql.AppendLine("SET Posted=1, PostUser = @UserNo, PostedDate = CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
            // Only a card whose Status is '退回', the value Back writes, is switched to '正常'. Any
            // other status is kept, and BackCause is cleared in every case.
            sbSql.AppendLine("     ,Status = CASE WHEN Status = '退回' THEN '正常' ELSE Status END, BackCause = ''");
            sbSql.AppendLine("WHERE VIP = @vip");

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }

            IDataParameter[] pam;
            pam = new IDataParameter[2];
            pam[0] = db.AddParameter("@vip", DataAccess.DataType.Char);
            pam[0].Value = vip;
            pam[1] = db.AddParameter("@UserNo", DataAccess.DataType.Char);
            pam[1].Value = userNo;

            DataAccess.CommandStruct comm;
            comm = new DataAccess.CommandStruct();
            comm.CommandText = sbSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;
            db.ExecuteNonQuery(comm);
        }

        /// <summary>
        /// 访问记录
        /// </summary>
        public static DataSet SelectVipCognitionRecord(string vip, DateTime dateBegin, DateTime dateEnd)
        {
            // The number of size columns comes from GetMaxSizeCount and is fed to the SizeField
            // helpers. Those helpers build the size-column parts of the select list with the alias
            // prefix "c.".
            int maxCount = new GenericBusiness().GetMaxSizeCount();

            StringBuilder strSql = new StringBuilder();
            strSql.Length = 0;
            strSql.AppendLine("SELECT  a.CheckDate, a.Customer_ID, ct.Abbrev, a.CheckID, b.Goods_No,");
            strSql.AppendLine("        g.Goods_name, c.ColorID, vgc.Color, c.Long");
            // The size columns and the Quantity expression are generated from maxCount, so the
            // width of this list depends on that setting. The second SELECT builds the list in
            // exactly the same way, which keeps the two UNION ALL halves aligned.
            strSql.AppendLine("        , " + SizeField.GetSizeSinglSumField(maxCount, "c.", ""));
            strSql.AppendLine("        , " + SizeField.GetSizeSumField(maxCount, "c.") + " AS Quantity");
            strSql.AppendLine("        , g.UnitPrice AS DpPrice, vdp.DpPriceByRetail");
            strSql.AppendLine("        , b.Discount, b.DiscountPrice");
            // DiscountAmount multiplies the GetSizeAddField expression by DiscountPrice inside
            // SUM, over the detail rows of each group.
            strSql.AppendLine("        ,SUM(" + SizeField.GetSizeAddField(maxCount, "c.") + " * b.DiscountPrice) AS DiscountAmount");
            // The first half reads Check, CheckGoods and CheckDetail, and the second half reads
            // CheckL, CheckLGoods and CheckLDetail with identical joins, filters and grouping.
            // UNION ALL needs the same number and order of columns in both halves, so any edit
            // here must be repeated below.
            strSql.AppendLine("FROM    [Check] a");
            strSql.AppendLine("        INNER JOIN CheckGoods b ON a.CheckID = b.CheckID");
            strSql.AppendLine("        INNER JOIN CheckDetail c ON b.CheckGoodsID = c.CheckGoodsID");
            strSql.AppendLine("        INNER JOIN customer ct ON ct.Customer_id = a.Customer_ID");
            strSql.AppendLine("        INNER JOIN Goods g ON g.Goods_no = b.Goods_No");
            strSql.AppendLine("        INNER JOIN vGoodsColor vgc ON vgc.Goods_No = b.Goods_No");
            strSql.AppendLine("                                      AND vgc.ColorID = c.ColorID");
            strSql.AppendLine("        INNER JOIN vGoodsDpPrice vdp ON vdp.Customer_ID = a.Customer_ID AND vdp.Goods_no = b.Goods_No");
            // Only posted sales for this card count, and BETWEEN includes both dateBegin and
            // dateEnd.
            strSql.AppendLine("WHERE   a.Posted = 1");
            strSql.AppendLine("        AND a.vip_Card = @vip");
            strSql.AppendLine("        AND a.CheckDate BETWEEN @DateBegin AND @DateEnd");
            strSql.AppendLine("GROUP BY a.CheckDate, a.Customer_ID, ct.Abbrev, a.CheckID, b.Goods_No,");
            strSql.AppendLine("        g.Goods_name, c.ColorID, vgc.Color, c.Long, g.UnitPrice, b.Discount,");
            strSql.AppendLine("        b.DiscountPrice, vdp.DpPriceByRetail");
            strSql.AppendLine("UNION ALL");
            strSql.AppendLine("SELECT  a.CheckDate, a.Customer_ID, ct.Abbrev, a.CheckID, b.Goods_No,");
            strSql.AppendLine("        g.Goods_name, c.ColorID, vgc.Color, c.Long");
            strSql.AppendLine("        , " + SizeField.GetSizeSinglSumField(maxCount, "c.", ""));
            strSql.AppendLine("        , " + SizeField.GetSizeSumField(maxCount, "c.") + " AS Quantity");
            strSql.AppendLine("        , g.UnitPrice AS DpPrice, vdp.DpPriceByRetail");
            strSql.AppendLine("        , b.Discount, b.DiscountPrice");
            strSql.AppendLine("        ,SUM(" + SizeField.GetSizeAddField(maxCount, "c.") + " * b.DiscountPrice) AS DiscountAmount");
            strSql.AppendLine("FROM    [CheckL] a");
            strSql.AppendLine("        INNER JOIN CheckLGoods b ON a.CheckID = b.CheckID");
            strSql.AppendLine("        INNER JOIN CheckLDetail c ON b.CheckGoodsID = c.CheckGoodsID");
            strSql.AppendLine("        INNER JOIN customer ct ON ct.Customer_id = a.Customer_ID");
            strSql.AppendLine("        INNER JOIN Goods g ON g.Goods_no = b.Goods_No");
            strSql.AppendLine("        INNER JOIN vGoodsColor vgc ON vgc.Goods_No = b.Goods_No");
            strSql.AppendLine("                                      AND vgc.ColorID = c.ColorID");
            strSql.AppendLine("        INNER JOIN vGoodsDpPrice vdp ON vdp.Customer_ID = a.Customer_ID AND vdp.Goods_no = b.Goods_No");
            strSql.AppendLine("WHERE   a.Posted = 1");
            strSql.AppendLine("        AND a.vip_Card = @vip");
            strSql.AppendLine("        AND a.CheckDate BETWEEN @DateBegin AND @DateEnd");
            strSql.AppendLine("GROUP BY a.CheckDate, a.Customer_ID, ct.Abbrev, a.CheckID, b.Goods_No,");
            strSql.AppendLine("        g.Goods_name, c.ColorID, vgc.Color, c.Long, g.UnitPrice, b.Discount,");
            strSql.AppendLine("        b.DiscountPrice, vdp.DpPriceByRetail");

            // The three parameters serve both UNION halves, since each name appears once in each
            // half.
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct comm;
            IDataParameter[] pam;
            pam = new IDataParameter[3];
            pam[0] = db.AddParameter("@vip", DataAccess.DataType.Char);
            pam[0].Value = vip;
            pam[1] = db.AddParameter("@DateBegin", DataAccess.DataType.DateTime);
            pam[1].Value = dateBegin;
            pam[2] = db.AddParameter("@DateEnd", DataAccess.DataType.DateTime);
            pam[2].Value = dateEnd;
            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;
            DataSet ds = db.ExecuteQueryDataSet(comm);

            return ds;
        }

        /// <summary>
        /// 按会员容量获取会员列表
        /// </summary>
        public static DataSet SelectVipByCapacity(string customerID, string userNo, int days, string capacityType)
        {
            // Each temporary table name is "##" plus a GUID with its hyphens removed, which gives
            // a global temporary table name unique to this call, so concurrent calls do not
            // collide. The whole script below is sent as one command.
            string tmpCustomerTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpCheckTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpCapacityVipTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpIntegralTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            StringBuilder strSql = new StringBuilder();
            strSql.Length = 0;

            // SELECT TOP 0 ... INTO creates an empty table with the Customer_ID column definition
            // of Customer, which one of the two INSERTs below then fills.
            strSql.AppendLine("SELECT TOP 0 Customer_ID INTO " + tmpCustomerTable);
            strSql.AppendLine("FROM Customer");
            strSql.AppendLine();

            // With a customerID, only that one store is used. With null or empty, every Customer
            // row the user may see is used, meaning a RightCust row for @UserNo names that
            // customer or '全部'.
            if (!string.IsNullOrEmpty(customerID))
            {
                strSql.AppendLine("INSERT INTO " + tmpCustomerTable);
                strSql.AppendFormat("VALUES (@Customer_ID)");
                strSql.AppendLine();
            }
            else
            {
                strSql.AppendLine("INSERT INTO " + tmpCustomerTable);
                strSql.AppendLine("SELECT ct.Customer_ID");
                strSql.AppendLine("FROM Customer ct");
                strSql.AppendLine("WHERE EXISTS (SELECT 1 FROM RightCust WHERE (Customer_ID = ct.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)");
            }
            strSql.AppendLine();
            //取会员本次消费
            strSql.AppendLine("SELECT VIP, MAX(CheckDate) AS CheckDate, SUM(Amount) AS Amount");
            strSql.AppendLine("INTO " + tmpCheckTable);
            // The inner query takes the latest CheckDate and the sum of Quantity * DiscountPrice
            // per card, separately from posted Check sales and from posted CheckL sales. It keeps
            // only cards whose CustomerVIP.Customer_ID is in the customer table. The outer GROUP
            // BY VIP merges a card found in both sources, so 300 from Check and 200 from CheckL
            // become one row with Amount 500 and the later date.
            strSql.AppendLine("FROM (");
            strSql.AppendLine("SELECT  a.vip_Card AS VIP, MAX(a.CheckDate) AS CheckDate, SUM(b.Quantity * b.DiscountPrice) AS Amount");
            strSql.AppendLine("FROM    [Check] a");
            strSql.AppendLine("        INNER JOIN CheckGoods b ON a.CheckID = b.CheckID");
            strSql.AppendFormat("        INNER JOIN CustomerVIP v ON v.VIP = a.vip_Card AND EXISTS (SELECT 1 FROM {0} WHERE Customer_ID = v.Customer_ID) \n", tmpCustomerTable);
            strSql.AppendLine("WHERE   a.Posted = 1");
            strSql.AppendLine("        AND a.CheckDate BETWEEN @DateBegin AND @DateEnd");
            strSql.AppendLine("GROUP BY a.vip_Card");
            strSql.AppendLine("UNION ALL");
            strSql.AppendLine("SELECT  a.vip_Card AS VIP, MAX(a.CheckDate) AS CheckDate, SUM(b.Quantity * b.DiscountPrice) AS Amount");
            strSql.AppendLine("FROM    [CheckL] a");
            strSql.AppendLine("        INNER JOIN CheckLGoods b ON a.CheckID = b.CheckID");
            strSql.AppendFormat("        INNER JOIN CustomerVIP v ON v.VIP = a.vip_Card AND EXISTS (SELECT 1 FROM {0} WHERE Customer_ID = v.Customer_ID) \n", tmpCustomerTable);
            strSql.AppendLine("WHERE   a.Posted = 1");
            strSql.AppendLine("        AND a.CheckDate BETWEEN @DateBegin AND @DateEnd");
            strSql.AppendLine("GROUP BY a.vip_Card");
            strSql.AppendLine(") t");
            strSql.AppendLine("GROUP BY VIP");
            strSql.AppendLine();

            //取会员信息
            strSql.AppendLine("SELECT  b.Type, a.VIP, v.Name, v.VipGrade, v.BirthDate, v.Sex, v.Customer_ID, ct.Abbrev, v.MobileTel, v.Email, v.PostCode, v.Address");
            // Integral starts as 0 with type NUMERIC(18,2), so the column exists for the later
            // UPDATE. Only cards with sales in the period reach this table.
            strSql.AppendLine("     , CAST(0 AS NUMERIC(18,2)) AS Integral, a.CheckDate AS LastCheckDate, a.Amount");
            strSql.AppendLine("INTO " + tmpCapacityVipTable);
            strSql.AppendFormat("FROM    {0} a \n", tmpCheckTable);
            strSql.AppendLine("        INNER JOIN customervip v ON a.VIP = v.VIP");
            strSql.AppendLine("        INNER JOIN Customer ct ON ct.Customer_id = v.Customer_ID");
            // A capacity band matches when LowerLimit < Amount <= UpperLimit. When no band
            // matches, the LEFT JOIN keeps the card and Type stays NULL until the updates below.
            strSql.AppendLine("        LEFT JOIN CustomerVIPCapacity b ON a.Amount > b.LowerLimit");
            strSql.AppendLine("                                           AND a.Amount <= b.UpperLimit ");
            strSql.AppendLine();
            // p_VipGetIntegral receives both table names as string literals. The UPDATE further
            // down reads VIP and IntegralAmount from the @DataTable table, so the procedure has to
            // leave that table with those columns.
            strSql.AppendFormat("EXEC p_VipGetIntegral @VipTable = '{0}', @DataTable = '{1}' ", tmpCapacityVipTable, tmpIntegralTable);
            // A band with UpperLimit 0 and a non-zero LowerLimit works as an open-ended top band,
            // so any Amount above its LowerLimit gets its Type. With band A as (0, 1000] and band
            // B as LowerLimit 1000, UpperLimit 0, an Amount of 1500 matched nothing in the join
            // and now gets B, while 500 keeps A.
            strSql.AppendLine("UPDATE " + tmpCapacityVipTable);
            strSql.AppendLine("SET Type = a.Type");
            strSql.AppendLine("FROM CustomerVIPCapacity a");
            strSql.AppendFormat("     INNER JOIN {0} b ON a.UpperLimit = 0 AND a.LowerLimit <> 0 AND b.Amount > a.LowerLimit", tmpCapacityVipTable);
            strSql.AppendLine();
            // A band with both limits 0 catches Amount <= 0. The join above never assigns that
            // band, because Amount > 0 and Amount <= 0 cannot both hold.
            strSql.AppendLine("UPDATE " + tmpCapacityVipTable);
            strSql.AppendLine("SET Type = a.Type");
            strSql.AppendLine("FROM CustomerVIPCapacity a");
            strSql.AppendFormat("     INNER JOIN {0} b ON a.UpperLimit = 0 AND a.LowerLimit = 0 AND b.Amount <= 0", tmpCapacityVipTable);
            strSql.AppendLine();
            // Cards with no row in the integral table keep the initial 0.
            strSql.AppendLine("UPDATE " + tmpCapacityVipTable);
            strSql.AppendLine("SET Integral = b.IntegralAmount");
            strSql.AppendFormat("FROM {0} a", tmpCapacityVipTable);
            strSql.AppendFormat("       INNER JOIN {0} b ON a.VIP = b.VIP", tmpIntegralTable);
            strSql.AppendLine();
            // Only the customer and check tables are dropped here, because the final SELECT still
            // reads the capacity table.
            strSql.AppendLine("DROP TABLE " + tmpCustomerTable);
            strSql.AppendLine("DROP TABLE " + tmpCheckTable);

            strSql.AppendLine("SELECT Type, VIP, Name, VipGrade, BirthDate, Sex, Customer_ID, Abbrev, MobileTel, Email, PostCode, Address");
            strSql.AppendLine("     , Integral, LastCheckDate, Amount");
            strSql.AppendLine("FROM " + tmpCapacityVipTable);
            // capacityType is a comma-separated list, and each item is trimmed of spaces and then
            // of single quotes before it is bound as @CapacityType0, @CapacityType1 and so on. For
            // example, "'A', 'B'" yields A and B and the filter WHERE Type IN (@CapacityType0,
            // @CapacityType1). An empty or null value adds no filter, and a card whose Type is
            // still NULL never matches a filter.
            string[] capacityTypes = string.IsNullOrEmpty(capacityType) ? new string[0] : capacityType.Split(',');
            if (!string.IsNullOrEmpty(capacityType))
            {
                List<string> capacityTypeNames = new List<string>();
                for (int n = 0; n < capacityTypes.Length; n++) capacityTypeNames.Add("@CapacityType" + n);
                strSql.AppendLine("WHERE Type IN (" + string.Join(", ", capacityTypeNames.ToArray()) + ")");
            }

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct comm;
            IDataParameter[] pams;
            // The array holds the four fixed parameters plus one per capacity type. @Customer_ID
            // is always supplied, even when the script built above does not mention it.
            pams = new IDataParameter[4 + capacityTypes.Length];
            pams[0] = db.AddParameter("@Customer_ID", DataAccess.DataType.Char);
            pams[0].Value = customerID;
            pams[1] = db.AddParameter("@DateBegin", DataAccess.DataType.DateTime);
            // The period runs from midnight `days` days before today to midnight today. For days =
            // 30 it starts 30 days before today's date, and BETWEEN includes both ends.
            pams[1].Value = DateTime.Today.AddDays(-days).Date;
            pams[2] = db.AddParameter("@DateEnd", DataAccess.DataType.DateTime);
            pams[2].Value = DateTime.Today.Date;
            pams[3] = db.AddParameter("@UserNo", DataAccess.DataType.Char);
            pams[3].Value = userNo;
            for (int n = 0; n < capacityTypes.Length; n++)
            {
                pams[4 + n] = db.AddParameter("@CapacityType" + n, DataAccess.DataType.Char);
                pams[4 + n].Value = capacityTypes[n].Trim().Trim('\'');
            }

            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pams;
            comm.CommandType = CommandType.Text;

            DataSet ds;
            ds = db.ExecuteQueryDataSet(comm);
            return ds;
        }

        /// <summary>
        /// 读取VIP容量方案
        /// </summary>
        public static DataTable GetCustomerVIPCapacity()
        {
            // Reads every CustomerVIPCapacity row through a DataAccess left on its default
            // connection; this method does not consult UsingPtDatabase.
            DataAccess db = new DataAccess();

            return db.ExecuteQueryDataTable("SELECT * FROM CustomerVIPCapacity");
        }

        /// <summary>
        /// 查询符合条件的客户资料
        /// <param name="dsFindCondition">条件数据集</param>
        /// </summary>
        [Obsolete("请使用Torvoza.Vip.Dal.dll中的CustomerVip.Find方法")]
        public static DataSet Find(DataSet dsFindCondition)
        {
            // Builds one query from three parts: the fixed SELECT, the WHERE clause, and an
            // optional trailing clause on CustomerVipChildren, joined in that order just before
            // execution. Each condition row has an ID naming the filter and a DATA value, and IDs
            // are matched case-insensitively through ToLower.
            StringBuilder strSelectSql = new StringBuilder();
            StringBuilder strWhereSql = new StringBuilder();
            StringBuilder strWhereChildrenSql = new StringBuilder();
            // The NOLOCK hints read without waiting on row locks. The RIGHT join links PostUser to
            // UserNO, so the postusername condition can filter on rp.UserName.
            strSelectSql.AppendLine("SELECT a.*, ct.Abbrev FROM CustomerVip a WITH (NOLOCK)");
            strSelectSql.AppendLine("         LEFT JOIN [Customer] ct WITH (NOLOCK) ON ct.Customer_ID = a.Customer_ID");
            strSelectSql.AppendLine("         LEFT JOIN [RIGHT] rp WITH (NOLOCK) ON rp.UserNO=a.PostUser");

            List<IDataParameter> parms = new List<IDataParameter>();
            //将商品客户的条件提取出来
            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            // ManualConnection stays on until the finally block, so the temporary table written
            // below and the final query both go through this one DataAccess object before it is
            // closed.
            db.ManualConnection = true;

            if (dsFindCondition != null)
            {
                string strBirthSql = string.Empty;

                bool isM_XX = false;    //是否存在[XXXX,多选]的条件
                // tmpF is a "##" name unique to this call, and the table is created only when a
                // multi-select condition appears.
                string tmpF = "##" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                List<string> condList = new List<string>();

                // Special rows are read first with DataTable.Select. BirthDateBegin, BirthDateEnd,
                // CheckVipUseGroup and PosReportVipFilterRule shape later clauses instead of
                // adding their own case in the loop.
                DataTable dt = dsFindCondition.Tables[0];
                DataRow[] drBirthDateBegins = dt.Select("ID = 'BirthDateBegin'");
                DataRow[] drBirthDateEnds = dt.Select("ID = 'BirthDateEnd'");
                // MinValue marks an absent date, and the birthday filter is added only when both
                // dates are present.
                DateTime filterBirthDateBegin = DateTime.MinValue;
                DateTime filterBirthDateEnd = DateTime.MinValue;

                if (drBirthDateBegins.Length != 0)
                {
                    filterBirthDateBegin = Convert.ToDateTime(drBirthDateBegins[0]["Data"]);
                }
                if (drBirthDateEnds.Length != 0)
                {
                    filterBirthDateEnd = Convert.ToDateTime(drBirthDateEnds[0]["Data"]);
                }

                bool checkVipUseGroup = false;//建档单位进行会员权限控制
                // Only the presence of a CheckVipUseGroup row matters; its DATA value is not read.
                if (dt.Select("ID = 'CheckVipUseGroup'").Length != 0)
                {
                    checkVipUseGroup = true;
                }

                //筛选单位类型
                int PosReportVipFilterRule = -1;  //默认或0 选择部门及其子代，1 开卡单位，2 发生单位
                // Without a PosReportVipFilterRule row the rule stays -1, which matches no case in
                // the customer_id switch below. In that case only the second Customer_ID clause
                // applies.
                DataRow[] drPosReportVipFilterRule = dt.Select("ID = 'PosReportVipFilterRule'");
                if (drPosReportVipFilterRule.Length != 0)
                {
                    object objFilterRule = drPosReportVipFilterRule[0]["DATA"];
                    PosReportVipFilterRule = ConvertService.ConvertToInt(objFilterRule);
                }

                strWhereSql.AppendLine("WHERE 1=1");
                // The birthday range compares month and day only, by placing both ends in the
                // begin date's year to see whether the range wraps past the year end. 0301 to 0315
                // becomes a BETWEEN on the MMdd text, while 1220 to 0110 becomes MMdd >= '1220' OR
                // MMdd <= '0110'. CONVERT style 112 gives yyyymmdd, and RIGHT(...,4) keeps the
                // mmdd part.
                if (filterBirthDateBegin != DateTime.MinValue && filterBirthDateEnd != DateTime.MinValue)
                {
                    strBirthSql = filterBirthDateBegin.ToString("yyyy");
                    if (( Convert.ToDateTime(strBirthSql + "-" + filterBirthDateBegin.ToString("MM-dd")) <= Convert.ToDateTime(strBirthSql + "-" + filterBirthDateEnd.ToString("MM-dd"))) )
                    {
                        strWhereSql.AppendFormat(" AND RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4) BETWEEN '{0}' AND '{1}' \n", filterBirthDateBegin.ToString("MMdd"), filterBirthDateEnd.ToString("MMdd"));
                    }
                    else
                    {
                        strWhereSql.AppendFormat(" AND (RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4) >= '{0}' OR RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4) <= '{1}')\n", filterBirthDateBegin.ToString("MMdd"), filterBirthDateEnd.ToString("MMdd"));
                    }
                }

                // Every row is visited, including the special rows read above, and an ID with no
                // matching case adds nothing.
                foreach (DataRow dr in dt.Rows)
                {
                    string condValue = dr["ID"].ToString().ToLower();
                    object findValue = dr["DATA"];

                    switch (condValue)
                    {
                        // Restricts results to customers the user may see, meaning a RightCust row
                        // for @UserNo names the card's customer or '全部'. A null or empty user
                        // number adds no filter, and DATA must be a string or null for the cast.
                        case "__userno":
                            string userRightCustTable = "RightCust";
                            if (!String.IsNullOrEmpty((string)findValue))
                            {
                                strWhereSql.AppendFormat(" AND EXISTS (SELECT 1 FROM [{0}] WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)", userRightCustTable);
                                strWhereSql.AppendLine();
                                IDataParameter para = db.AddParameter("@UserNo", DataAccess.DataType.Char);
                                para.Value = (string)findValue;
                                parms.Add(para);
                            }
                            break;

                        // Text filters such as vip and name wrap DATA in % on both sides, so they
                        // match anywhere in the column; a DATA of "12" finds every Vip containing
                        // 12.
                        case "vip":
                            strWhereSql.AppendLine(" AND a.Vip like @Vip");

                            IDataParameter para_Vip = db.AddParameter("@Vip", DataAccess.DataType.Char);
                            para_Vip.Value = "%" + findValue + "%";
                            parms.Add(para_Vip);
                            break;

                        case "name":
                            strWhereSql.AppendLine(" AND a.Name like @Name");

                            IDataParameter para_Name = db.AddParameter("@Name", DataAccess.DataType.Char);
                            para_Name.Value = "%" + findValue + "%";
                            parms.Add(para_Name);
                            break;

                        // For the value '正常', the clause also accepts a NULL or empty status and
                        // does not use @status. The parameter is added either way.
                        case "status":
                            if ((findValue).ToString().Equals("正常"))
                                strWhereSql.AppendLine(" AND (a.status = '正常' OR LEN(ISNULL(a.status, '')) = 0 )");
                            else
                                strWhereSql.AppendLine(" AND a.status = @status");

                            IDataParameter para_Status = db.AddParameter("@status", DataAccess.DataType.Char);
                            para_Status.Value = findValue.ToString();
                            parms.Add(para_Status);
                            break;

                        case "sex":
                            strWhereSql.AppendLine(" AND a.Sex like @Sex");
                            IDataParameter para_Sex = db.AddParameter("@Sex", DataAccess.DataType.Char);
                            para_Sex.Value = "%" + findValue + "%";
                            parms.Add(para_Sex);
                            break;
                        case "age":
                            // Age is the DATEDIFF year count, compared with LIKE against the
                            // parsed number. Null or empty DATA becomes 0, and text that is not a
                            // number makes int.Parse throw.
                            strWhereSql.AppendLine(" AND DateDiff(YEAR,A.BirthDate,GETDATE()) like @Age");
                            IDataParameter para_Age = db.AddParameter("@Age", DataAccess.DataType.Char);
                            if (findValue == null)
                            {
                                para_Age.Value = 0;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(findValue.ToString()))
                                    para_Age.Value = 0;
                                else
                                    para_Age.Value = int.Parse(findValue.ToString());
                            }

                            parms.Add(para_Age);

                            // This opens the trailing children clause, which is appended after the
                            // whole WHERE and closed after the loop. AND binds tighter than OR, so
                            // the final text reads (all WHERE conditions) OR EXISTS (a matching
                            // child of this card), and a card can be returned through its children
                            // alone.
                            strWhereChildrenSql.AppendLine(" OR EXISTS (SELECT 1 FROM CustomerVipChildren VC WHERE VC.Vip = A.VIP ");
                            strWhereChildrenSql.AppendLine(" AND DateDiff(YEAR,VC.BirthDay,GETDATE()) like @CAge ");
                            IDataParameter para_Cage = db.AddParameter("@CAge", DataAccess.DataType.Char);
                            if (findValue == null)
                            {
                                para_Cage.Value = 0;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(findValue.ToString()))
                                    para_Cage.Value = 0;
                                else
                                    para_Cage.Value = int.Parse(findValue.ToString());
                            }

                            parms.Add(para_Cage);

                            break;
                        case "encryptvip":
                            strWhereSql.AppendLine(" AND a.EncryptVIP like @EncryptVIP");
                            IDataParameter para_EncryptVip = db.AddParameter("@EncryptVIP", DataAccess.DataType.Char);
                            para_EncryptVip.Value = "%" + findValue + "%";
                            parms.Add(para_EncryptVip);
                            break;
                        case "mobiletel":
                            strWhereSql.AppendLine(" AND a.MobileTel like @MobileTel");
                            IDataParameter para_MobileTel = db.AddParameter("@MobileTel", DataAccess.DataType.Char);
                            para_MobileTel.Value = "%" + findValue + "%";
                            parms.Add(para_MobileTel);
                            break;
                        // Posted passes DATA straight into a Bit parameter without conversion.
                        case "posted":
                            strWhereSql.AppendLine(" AND a.Posted = @Posted");
                            IDataParameter para_Post = db.AddParameter("@Posted", DataAccess.DataType.Bit);
                            para_Post.Value = findValue;
                            parms.Add(para_Post);
                            break;
                        // Up to two clauses are added here. The first depends on
                        // PosReportVipFilterRule: 0 matches the card's customer or any customer in
                        // the chosen customer's VipUseGroup, 1 matches Customer_ID, and 2 matches
                        // OriginalCustomer. The second clause always follows, so rule 2 without
                        // CheckVipUseGroup requires both OriginalCustomer and Customer_ID to equal
                        // the chosen value.
                        case "customer_id":
                            IDataParameter para_customerid = null;
                            //选择单位过滤问题
                            switch (PosReportVipFilterRule)
                            {
                                case 0://选择部门及其子代
                                    strWhereSql.AppendLine(" AND (a.Customer_ID = @BBBCustomer_ID ");
                                    strWhereSql.AppendLine(" OR ct.VipUseGroup IN (SELECT VipUseGroup FROM Customer cc WHERE cc.Customer_ID = @BBBCustomer_ID))");
                                    para_customerid = db.AddParameter("@BBBCustomer_ID", DataAccess.DataType.Char);
                                    para_customerid.Value = findValue.ToString();
                                    parms.Add(para_customerid);
                                    break;
                                case 1: //开卡单位
                                    strWhereSql.AppendLine(" AND a.Customer_ID = @BBBCustomer_ID");
                                    para_customerid = db.AddParameter("@BBBCustomer_ID", DataAccess.DataType.Char);
                                    para_customerid.Value = findValue.ToString();
                                    parms.Add(para_customerid);
                                    break;
                                case 2: //发生单位
                                    strWhereSql.AppendLine(" AND a.OriginalCustomer = @BBBCustomer_ID");
                                    para_customerid = db.AddParameter("@BBBCustomer_ID", DataAccess.DataType.Char);
                                    para_customerid.Value = findValue.ToString();
                                    parms.Add(para_customerid);
                                    break;
                            }

                            // With a CheckVipUseGroup row, the second clause accepts the chosen
                            // customer or any customer in its VipUseGroup. Otherwise it requires
                            // the exact Customer_ID.
                            if (checkVipUseGroup)
                            {
                                strWhereSql.AppendLine(" AND (a.Customer_ID = @Customer_ID ");
                                strWhereSql.AppendLine(" OR ct.VipUseGroup IN (SELECT VipUseGroup FROM Customer cc WHERE cc.Customer_ID = @Customer_ID))");
                                para_customerid = db.AddParameter("@Customer_ID", DataAccess.DataType.Char);
                                para_customerid.Value = findValue.ToString();
                                parms.Add(para_customerid);
                            }
                            else
                            {
                                strWhereSql.AppendLine(" AND a.Customer_ID = @Customer_ID");
                                para_customerid = db.AddParameter("@Customer_ID", DataAccess.DataType.Char);
                                para_customerid.Value = findValue.ToString();
                                parms.Add(para_customerid);
                            }
                            break;
                        case "customerabv":
                            strWhereSql.AppendLine(" AND ct.Abbrev LIKE @CustomerAbv");
                            IDataParameter para_CustomerAbv = db.AddParameter("@CustomerAbv", DataAccess.DataType.Char);
                            para_CustomerAbv.Value = "%" + findValue + "%";
                            parms.Add(para_CustomerAbv);
                            break;
                        // Date bounds are inclusive (>= and <=), and DATA goes into DateTime
                        // parameters unchanged.
                        case "inputdatebegin":
                            strWhereSql.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                            IDataParameter para_InputDateBegin = db.AddParameter("@InputDateBegin", DataAccess.DataType.DateTime);
                            para_InputDateBegin.Value = findValue;
                            parms.Add(para_InputDateBegin);
                            break;
                        case "inputdateend":
                            strWhereSql.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                            IDataParameter para_InputDateEnd = db.AddParameter("@InputDateEnd", DataAccess.DataType.DateTime);
                            para_InputDateEnd.Value = findValue;
                            parms.Add(para_InputDateEnd);
                            break;
                        case "billdatebegin":
                            strWhereSql.AppendLine(" AND a.BegainDate >= @BillDateBegin");
                            IDataParameter para_BillDateBegin = db.AddParameter("@BillDateBegin", DataAccess.DataType.DateTime);
                            para_BillDateBegin.Value = findValue;
                            parms.Add(para_BillDateBegin);
                            break;
                        case "billdateend":
                            strWhereSql.AppendLine(" AND a.BegainDate <= @BillDateEnd");
                            IDataParameter para_BillDateEnd = db.AddParameter("@BillDateEnd", DataAccess.DataType.DateTime);
                            para_BillDateEnd.Value = findValue;
                            parms.Add(para_BillDateEnd); break;
                        case "posteddatebegin":
                            strWhereSql.AppendLine(" AND a.PostedDate >= @PostedDateBegin");
                            IDataParameter para_PostedDateBegin = db.AddParameter("@PostedDateBegin", DataAccess.DataType.DateTime);
                            para_PostedDateBegin.Value = findValue;
                            parms.Add(para_PostedDateBegin);
                            break;
                        case "posteddateend":
                            strWhereSql.AppendLine(" AND a.PostedDate <= @PostDateEnd");
                            IDataParameter para_PostedDateEnd = db.AddParameter("@PostDateEnd", DataAccess.DataType.DateTime);
                            para_PostedDateEnd.Value = findValue;
                            parms.Add(para_PostedDateEnd);
                            break;
                        case "postuser":
                            strWhereSql.AppendLine(" AND a.PostUser LIKE @PostUser");
                            IDataParameter para_PostUser = db.AddParameter("@PostUser", DataAccess.DataType.Char);
                            para_PostUser.Value = "%" + findValue + "%";
                            parms.Add(para_PostUser);
                            break;
                        case "postusername":
                            strWhereSql.AppendLine(" AND rp.UserName LIKE @PostUserName");
                            IDataParameter para_PostUserName = db.AddParameter("@PostUserName", DataAccess.DataType.Char);
                            para_PostUserName.Value = "%" + findValue + "%";
                            parms.Add(para_PostUserName);
                            break;
                        // birthmonth and birthday test the month and day parts separately, so the
                        // two together select one calendar day in any year.
                        case "birthmonth":
                            strWhereSql.AppendLine(" AND DATEPART(MONTH,BirthDate) = @BirthMonth");
                            IDataParameter para_BirthMonth = db.AddParameter("@BirthMonth", DataAccess.DataType.Int);
                            para_BirthMonth.Value = findValue;
                            parms.Add(para_BirthMonth);
                            break;
                        case "birthday":
                            strWhereSql.AppendLine(" AND DATEPART(DAY,BirthDate) = @BirthDay");
                            IDataParameter para_BirthDay = db.AddParameter("@BirthDay", DataAccess.DataType.Int);
                            para_BirthDay.Value = findValue;
                            parms.Add(para_BirthDay);
                            break;

                        case "email":
                            strWhereSql.AppendLine(" AND a.Email LIKE @Email");
                            IDataParameter para_Email = db.AddParameter("@Email", DataAccess.DataType.Char);
                            para_Email.Value = "%" + findValue + "%";
                            parms.Add(para_Email);
                            break;
                        case "cardtype":
                            strWhereSql.AppendLine(" AND a.CardType= @CardType");
                            IDataParameter para_CardType = db.AddParameter("@CardType", DataAccess.DataType.Int);
                            para_CardType.Value = ConvertService.ConvertToInt(findValue);
                            parms.Add(para_CardType);
                            break;
                        case "originalcustomer":
                            strWhereSql.AppendLine(" AND a.OriginalCustomer = @OriginalCustomer");
                            IDataParameter para_originalCustomer = db.AddParameter("@OriginalCustomer", DataAccess.DataType.Char);
                            para_originalCustomer.Value = findValue.ToString();
                            parms.Add(para_originalCustomer);
                            break;
                        case "isoriginalcustomerempty":  //是否已经手动添加了发生单位(空表示没有添加，非空表示已经手动添加)
                            // This condition uses no parameter. A DATA of 1 keeps cards with no
                            // OriginalCustomer (NULL or empty), and any other value keeps cards
                            // that have one.
                            strWhereSql.AppendLine(string.Format(" AND ISNULL(a.OriginalCustomer,''){0}",ConvertService.ConvertToInt(findValue) == 1 ? "=''" : "<>''"));
                            break;
                        case "m_sex":    //选框客户
                            // Several rows may share an m_ ID, one per selected value, but only
                            // the first such row adds a clause, because condList records IDs
                            // already seen. That clause checks the copied condition table for any
                            // row with this ID whose Data equals the card's value, so all selected
                            // values apply at once.
                            if (!condList.Contains(condValue))
                            {
                                isM_XX = true;
                                strWhereSql.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpF + "] WHERE ID = 'm_Sex' AND Data = A.Sex )");

                                // The sex condition also extends the children clause, opening it
                                // when it is empty, so a card can match through a child whose Sex
                                // is among the selected values.
                                strWhereChildrenSql.AppendLine(strWhereChildrenSql.Length == 0 ? " OR EXISTS (SELECT 1 FROM CustomerVipChildren VC WHERE VC.Vip = A.VIP " : " ");
                                strWhereChildrenSql.AppendLine("  AND EXISTS( SELECT 1 FROM [" + tmpF + "] WHERE ID = 'm_Sex' AND Data = VC.Sex ) ");
                            }
                            break;
                        case "m_vipgrade":    //选框客户
                            if (!condList.Contains(condValue))
                            {
                                isM_XX = true;
                                strWhereSql.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpF + "] WHERE ID = 'm_VipGrade' AND Data = A.VipGrade )");
                            }
                            break;
                        case "m_c_customer_id":    //选框客户
                            if (!condList.Contains(condValue))
                            {
                                isM_XX = true;
                                strWhereSql.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpF + "] WHERE ID = 'M_C_Customer_ID' AND Data = A.Customer_ID )");
                            }
                            break;
                    }
                    // The ID is recorded only after the switch, so an m_ case sees its ID as new
                    // on the first row only.
                    if (!condList.Contains(condValue)) condList.Add(condValue);
                }

                // The whole condition table is copied to tmpF only when an m_ clause refers to it,
                // and this happens before the query runs.
                if (isM_XX)
                {
                    db.DataTableToSqlTmpTable(tmpF, dt);
                }
            }

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();

            // This closes the EXISTS opened by the age or m_sex cases.
            if (strWhereChildrenSql.Length > 0)
                strWhereChildrenSql.AppendLine(")");

            // The final order is the SELECT with its joins, then the WHERE with every condition,
            // then the optional OR EXISTS clause.
            comm.CommandText = strSelectSql.ToString() + strWhereSql.ToString() + strWhereChildrenSql.ToString();
            comm.Parameters = parms.ToArray();
            comm.CommandType = CommandType.Text;
            // The finally block closes the DataAccess connection even when the query throws.
            try
            {
                return db.ExecuteQueryDataSet(comm);
            }
            finally
            {
                db.ManualConnection = false;
                db.Close();
            }
        }

        /// <summary>
        /// 读取客户资料
        /// (作售后发现个严重问题,如果生成的临时表有ROW_NUMBER列临时表就不会生成,详细问题自己研究了没时间分析)
        /// </summary>
        public static DataSet FindByPageIndex(DataSet dsFindCondition, int pageIndex, int pageSize)
        {
            // Pages the search that GetFindSQL builds, on one open connection. GetFindSQL first
            // fills a temporary table with the matching cards and hands back the SELECT over it,
            // and this method runs that SELECT, wrapped in a RowNumber window when a page is
            // requested.
            StringBuilder strSql = new StringBuilder();
            Database db = DatabaseService.NewDatabase();
            DbCommand comm = null;
            string sql = "";
            DataSet ds = null;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // A pageIndex of 0 returns every matching row; any other value numbers the rows by
                // Vip and keeps one page.
                if (pageIndex == 0)
                    sql = GetFindSQL(dsFindCondition, db, conn, ref comm);
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Length = 0;
                    sb.AppendLine("SELECT *");
                    sb.AppendLine("FROM (");
                    sb.AppendLine("      " + GetFindSQL(dsFindCondition, db, conn, ref comm, true));
                    sb.AppendLine("     ) A");
                    sb.AppendLine("WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd");
                    sql = sb.ToString();
                }
                // comm was created by GetFindSQL with its connection set to conn, so only its text
                // is replaced here.
                comm.CommandText = sql;
                // Pages count from 1. For pageIndex 3 and pageSize 20, PageBegin is 40 and PageEnd
                // is 60, so rows 41 to 60 come back. For pageIndex 0 both values are still added,
                // but the unwrapped query does not refer to them.
                db.AddInParameter(comm, "PageBegin", DbType.Int32, pageSize * (pageIndex - 1));
                db.AddInParameter(comm, "PageEnd", DbType.Int32, pageSize * pageIndex);
                // This runs inside the using block, before conn is disposed, because the SELECT
                // reads the temporary table that GetFindSQL filled on conn.
                ds = db.ExecuteDataSet(comm);
                ds.Tables[0].TableName = "CustomerVip";
            }
            // The RowNumber column is dropped so that paged results have the same columns as
            // unpaged ones.
            if (ds.Tables[0].Columns.Contains("RowNumber")) ds.Tables[0].Columns.Remove("RowNumber");
            return ds;
        }

        /// <summary>
        /// 读取客户资料 - 获取总记录数
        /// </summary>
        public static int FindCount(DataSet dsFindCondition)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand comm = null;
            string sql = string.Empty;
            int ret = 0;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // Counts the rows of the same search by wrapping GetFindSQL's SELECT in COUNT(1).
                // It must receive the same condition DataSet as FindByPageIndex for the count to
                // match the pages.
                string strSql = "SELECT COUNT(1) FROM (" + GetFindSQL(dsFindCondition, db, conn, ref comm) + ") A ";
                comm.CommandText = strSql;
                comm.Connection = conn;
                // COUNT returns an int on SQL Server, so the scalar is cast directly.
                ret = (int)comm.ExecuteScalar();
            }
            return ret;
        }

        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="isPage">分页标识</param>
        private static string GetFindSQL(DataSet dsFindCondition, Database db, DbConnection conn, ref DbCommand comm, bool isPage = false)
        {
            bool isM_XX = false;    //是否存在[XXXX,多选]的条件
            // tmpF receives the filtered cards through SELECT ... INTO, with its name taken from
            // NewTempTableName.
            string tmpF = Torvoza.Core.DatabaseService.NewTempTableName();
            List<string> condList = new List<string>();
            List<string> condList2 = new List<string>();

            StringBuilder strSelectSql = new StringBuilder();
            DataTable dt = dsFindCondition.Tables[0];
            // The whole condition table is copied to a temporary table on conn before anything
            // else, so that the m_ clauses can refer to it; unlike Find, this copy is made on
            // every call. dsFindCondition must be non-null with at least one table, because
            // Tables[0] is read here.
            string tmpCondTable = Torvoza.Core.DatabaseService.DataTableToSqlTmpTable(db, conn, dsFindCondition.Tables[0]);

            // 由于加了ROW_NUMBER，导致新API报错，故改用 INTO
            strSelectSql.Clear();
            // a.* plus the customer abbreviation are copied, and the final query reads them back
            // with SELECT *, so these are the columns callers receive.
            strSelectSql.AppendLine("SELECT a.*, ct.Abbrev ");
            strSelectSql.AppendLine("     INTO " + tmpF);
            strSelectSql.AppendLine("FROM CustomerVip a");
            strSelectSql.AppendLine("LEFT JOIN [Customer] ct ON ct.Customer_ID = a.Customer_ID");
            strSelectSql.AppendLine("LEFT JOIN [RIGHT] rp ON rp.UserNO=a.PostUser");

            // Every later condition is appended as AND ..., starting with the birthday range and
            // the same special rows that Find reads.
            strSelectSql.AppendLine("WHERE 1 = 1 ");

            string strBirthSql = string.Empty;
            DataRow[] drBirthDateBegins = dt.Select("ID = 'BirthDateBegin'");
            DataRow[] drBirthDateEnds = dt.Select("ID = 'BirthDateEnd'");
            DateTime filterBirthDateBegin = DateTime.MinValue;
            DateTime filterBirthDateEnd = DateTime.MinValue;
            if (drBirthDateBegins.Length != 0)
                filterBirthDateBegin = Convert.ToDateTime(drBirthDateBegins[0]["Data"]);
            if (drBirthDateEnds.Length != 0)
                filterBirthDateEnd = Convert.ToDateTime(drBirthDateEnds[0]["Data"]);

            bool checkVipUseGroup = false;//建档单位进行会员权限控制
            if (dt.Select("ID = 'CheckVipUseGroup'").Length != 0)
            {
                checkVipUseGroup = true;
            }

            //筛选单位类型
            int PosReportVipFilterRule = -1;  //默认或0 选择部门及其子代，1 开卡单位，2 发生单位
            DataRow[] drPosReportVipFilterRule = dt.Select("ID = 'PosReportVipFilterRule'");
            if (drPosReportVipFilterRule.Length != 0)
            {
                object objFilterRule = drPosReportVipFilterRule[0]["DATA"];
                PosReportVipFilterRule = ConvertService.ConvertToInt(objFilterRule);
            }

            // This is the same month-and-day range as in Find: 0301 to 0315 becomes BETWEEN '0301'
            // AND '0315', and 1220 to 0110 becomes >= '1220' OR <= '0110'.
            if (filterBirthDateBegin != DateTime.MinValue && filterBirthDateEnd != DateTime.MinValue)
            {
                strBirthSql = filterBirthDateBegin.ToString("yyyy");
                if ((Convert.ToDateTime(strBirthSql + "-" + filterBirthDateBegin.ToString("MM-dd")) <= Convert.ToDateTime(strBirthSql + "-" + filterBirthDateEnd.ToString("MM-dd"))))
                {
                    strSelectSql.AppendFormat(" AND RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4) BETWEEN '{0}' AND '{1}' \n", filterBirthDateBegin.ToString("MMdd"), filterBirthDateEnd.ToString("MMdd"));
                }
                else
                {
                    strSelectSql.AppendFormat(" AND (RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4) >= '{0}' OR RIGHT(CONVERT(CHAR(8),a.BirthDate,112),4) <= '{1}')\n", filterBirthDateBegin.ToString("MMdd"), filterBirthDateEnd.ToString("MMdd"));
                }
            }

            // The command is created from the partial text so that parameters can be attached
            // during the loop. Its CommandText is replaced by the finished statement after the
            // loop.
            comm = db.GetSqlStringCommand(strSelectSql.ToString());
            //将商品客户的条件提取出来
            if (dsFindCondition != null)
            {
                foreach (DataRow dr in dsFindCondition.Tables[0].Rows)
                {
                    string condValue = dr["ID"].ToString().ToLower();
                    object findValue = dr["DATA"];
                    // 0：一般情况  1：精确查询 优化查询
                    int compareType = 0;
                    // The CompareType column is optional. When it is present, a row with value 1
                    // passes its text without % wrappers, so the LIKE clauses match the whole
                    // value except for any wildcard characters it contains. Any other value, or no
                    // such column, wraps the text as %value%.
                    if (dsFindCondition.Tables[0].Columns.Contains("CompareType"))
                    {
                        compareType = ConvertService.ConvertToInt(dr["CompareType"]);
                    }
                    string findValueString = ConvertService.ConvertToString(findValue);
                    string compareTypeString = "LIKE";
                    // 精确查询
                    if (compareType == 1)
                    {
                        compareTypeString = "=";
                    }
                    else
                    {
                        findValueString = "%" + findValueString + "%";
                    }
                    switch (condValue)
                    {
                        case "__userno":
                            string userRightCustTable = "RightCust";
                            if (!String.IsNullOrEmpty((string)findValue))
                            {
                                strSelectSql.AppendFormat(" AND EXISTS (SELECT 1 FROM [{0}] WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)", userRightCustTable);
                                strSelectSql.AppendLine();
                                db.AddInParameter(comm, "UserNo", DbType.AnsiString, findValue.ToString());
                            }
                            break;
                        case "vip":
                            strSelectSql.AppendLine(" AND a.Vip like @Vip");
                            db.AddInParameter(comm, "Vip", DbType.AnsiString, findValueString);
                            break;
                        case "name":
                            strSelectSql.AppendLine(" AND a.Name like @Name");
                            db.AddInParameter(comm, "Name", DbType.AnsiString, findValueString);
                            break;
                        // Unlike Find, status is always an exact comparison, with no special
                        // handling of '正常'.
                        case "status":
                            strSelectSql.AppendLine(" AND a.status = @status");
                            db.AddInParameter(comm, "status", DbType.AnsiString, findValue.ToString());
                            break;
                        case "sex":
                            strSelectSql.AppendLine(" AND a.Sex like @Sex");
                            db.AddInParameter(comm, "Sex", DbType.AnsiString, findValueString);
                            break;
                        // Age is converted with ConvertToInt and compared by LIKE against the
                        // DATEDIFF year count. This method builds no children clause.
                        case "age":
                            strSelectSql.AppendLine(" AND DateDiff(YEAR,A.BirthDate,GETDATE()) like @Age");
                            db.AddInParameter(comm, "Age", DbType.Int16, ConvertService.ConvertToInt(findValue));
                            break;
                        case "encryptvip":
                            strSelectSql.AppendLine(" AND a.EncryptVIP like @EncryptVIP");
                            db.AddInParameter(comm, "EncryptVIP", DbType.AnsiString, findValueString);
                            break;
                        case "mobiletel":
                            strSelectSql.AppendLine(" AND a.MobileTel like @MobileTel");
                            db.AddInParameter(comm, "MobileTel", DbType.AnsiString, findValueString);
                            break;
                        case "tel":
                            strSelectSql.AppendLine(" AND a.Tel like @Tel");
                            db.AddInParameter(comm, "Tel", DbType.AnsiString, findValueString);
                            break;
                        case "posted":  //是否过账
                            strSelectSql.AppendLine(" AND a.Posted = @Posted");
                            db.AddInParameter(comm, "Posted", DbType.Boolean, ConvertService.ConvertToBool(findValue));
                            break;
                        // This uses the same two-clause logic as Find: first the
                        // PosReportVipFilterRule clause (none for -1), then the Customer_ID clause
                        // that depends on CheckVipUseGroup.
                        case "customer_id":
                            //选择单位过滤问题
                            switch (PosReportVipFilterRule)
                            {
                                case 0://选择部门及其子代
                                    strSelectSql.AppendLine(" AND (a.Customer_ID = @BBBCustomer_ID ");
                                    strSelectSql.AppendLine(" OR ct.VipUseGroup IN (SELECT VipUseGroup FROM Customer cc WHERE cc.Customer_ID = @BBBCustomer_ID))");
                                    db.AddInParameter(comm, "BBBCustomer_ID", DbType.AnsiString, findValue.ToString());
                                    break;
                                case 1: //开卡单位
                                    strSelectSql.AppendLine(" AND a.Customer_ID = @BBBCustomer_ID");
                                    db.AddInParameter(comm, "BBBCustomer_ID", DbType.AnsiString, findValue.ToString());
                                    break;
                                case 2: //发生单位
                                    strSelectSql.AppendLine(" AND a.OriginalCustomer = @BBBCustomer_ID");
                                    db.AddInParameter(comm, "BBBCustomer_ID", DbType.AnsiString, findValue.ToString());
                                    break;
                            }

                            if (checkVipUseGroup)
                            {
                                strSelectSql.AppendLine(" AND (a.Customer_ID = @Customer_ID ");
                                strSelectSql.AppendLine(" OR ct.VipUseGroup IN (SELECT VipUseGroup FROM Customer cc WHERE cc.Customer_ID = @Customer_ID))");
                                db.AddInParameter(comm, "Customer_ID", DbType.AnsiString, findValue.ToString());
                            }
                            else
                            {
                                strSelectSql.AppendLine(" AND a.Customer_ID = @Customer_ID");
                                db.AddInParameter(comm, "Customer_ID", DbType.AnsiString, findValue.ToString());
                            }
                            break;
                        case "customerabv":
                            strSelectSql.AppendLine(" AND ct.Abbrev LIKE @CustomerAbv");
                            db.AddInParameter(comm, "CustomerAbv", DbType.AnsiString, findValueString);
                            break;
                        // Input, bill and posted date bounds are inclusive, and each value goes
                        // through ConvertToDateTime first.
                        case "inputdatebegin":
                            strSelectSql.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                            db.AddInParameter(comm, "InputDateBegin", DbType.AnsiString, ConvertService.ConvertToDateTime(findValue));
                            break;
                        case "inputdateend":
                            strSelectSql.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                            db.AddInParameter(comm, "InputDateEnd", DbType.AnsiString, ConvertService.ConvertToDateTime(findValue));
                            break;
                        case "billdatebegin":  //建档日期
                            strSelectSql.AppendLine(" AND a.BegainDate >= @BillDateBegin");
                            db.AddInParameter(comm, "BillDateBegin", DbType.AnsiString, ConvertService.ConvertToDateTime(findValue));
                            break;
                        case "billdateend":
                            strSelectSql.AppendLine(" AND a.BegainDate <= @BillDateEnd");
                            db.AddInParameter(comm, "BillDateEnd", DbType.AnsiString, ConvertService.ConvertToDateTime(findValue));
                            break;
                        case "posteddatebegin":  //过账日期
                            strSelectSql.AppendLine(" AND a.PostedDate >= @PostedDateBegin");
                            db.AddInParameter(comm, "PostedDateBegin", DbType.AnsiString, ConvertService.ConvertToDateTime(findValue));
                            break;
                        case "posteddateend":
                            strSelectSql.AppendLine(" AND a.PostedDate <= @PostDateEnd");
                            db.AddInParameter(comm, "PostDateEnd", DbType.AnsiString, ConvertService.ConvertToDateTime(findValue));
                            break;
                        case "postuser":
                            strSelectSql.AppendLine(" AND a.PostUser LIKE @PostUser");
                            db.AddInParameter(comm, "PostUser", DbType.AnsiString, findValueString);
                            break;
                        case "postusername":
                            strSelectSql.AppendLine(" AND rp.UserName LIKE @PostUserName");
                            db.AddInParameter(comm, "PostUserName", DbType.AnsiString, findValueString);
                            break;
                        case "birthmonth":
                            strSelectSql.AppendLine(" AND DATEPART(MONTH,BirthDate) = @BirthMonth");
                            db.AddInParameter(comm, "BirthMonth", DbType.Int16, ConvertService.ConvertToInt(findValue));
                            break;
                        case "birthday":
                            strSelectSql.AppendLine(" AND DATEPART(DAY,BirthDate) = @BirthDay");
                            db.AddInParameter(comm, "BirthDay", DbType.Int16, ConvertService.ConvertToInt(findValue));
                            break;

                        case "email":
                            strSelectSql.AppendLine(" AND a.Email LIKE @Email");
                            db.AddInParameter(comm, "Email", DbType.AnsiString, findValueString);
                            break;
                        case "cardtype":
                            strSelectSql.AppendLine(" AND a.CardType= @CardType");
                            db.AddInParameter(comm, "CardType", DbType.AnsiString, findValue.ToString());
                            break;
                        case "originalcustomer":
                            strSelectSql.AppendLine(" AND a.OriginalCustomer = @OriginalCustomer");
                            db.AddInParameter(comm, "OriginalCustomer", DbType.AnsiString, findValueString);
                            break;
                        case "isoriginalcustomerempty":  //是否已经手动添加了发生单位(空表示没有添加，非空表示已经手动添加)
                            strSelectSql.AppendLine(String.Format(" AND ISNULL(a.OriginalCustomer,''){0}", ConvertService.ConvertToInt(findValue) == 1 ? "=''" : "<>''"));
                            break;
                        // begaindate and expiredate bounds keep only the date part and use
                        // DbType.Date, so each bound compares at midnight of that day.
                        case "begaindatebegin":     //建档
                            strSelectSql.AppendLine(" AND A.BegainDate >= @BegainDateBegin");
                            db.AddInParameter(comm, "BegainDateBegin", DbType.Date, ConvertService.ConvertToDateTime(findValue).Date);
                            break;
                        case "begaindateend":
                            strSelectSql.AppendLine(" AND A.BegainDate <= @BegainDateEnd");
                            db.AddInParameter(comm, "BegainDateEnd", DbType.Date, ConvertService.ConvertToDateTime(findValue).Date);
                            break;
                        case "expiredatebegin":     //到期
                            strSelectSql.AppendLine(" AND A.ExpireDate >= @ExpireDateBegin");
                            db.AddInParameter(comm, "ExpireDateBegin", DbType.Date, ConvertService.ConvertToDateTime(findValue).Date);
                            break;
                        case "expiredateend":     //到期
                            strSelectSql.AppendLine(" AND A.ExpireDate <= @ExpireDateEnd");
                            db.AddInParameter(comm, "ExpireDateEnd", DbType.Date, ConvertService.ConvertToDateTime(findValue).Date);
                            break;
                        // Each m_ row adds an EXISTS test against the copied condition table,
                        // matching any row with the same ID whose Data equals the card's value, so
                        // several selected values work as one set.
                        case "m_sex":    //选框性别
                            if (!condList.Contains(condValue) && !condList2.Contains(condValue))
                            {
                                isM_XX = true;
                                strSelectSql.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpCondTable + "] WHERE ID = 'm_Sex' AND Data = A.Sex )");
                            }
                            break;
                        case "m_vipgrade":    //选框VIP卡等级
                            if (!condList.Contains(condValue) && !condList2.Contains(condValue))
                            {
                                isM_XX = true;
                                strSelectSql.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpCondTable + "] WHERE ID = 'm_VipGrade' AND Data = A.VipGrade )");
                            }
                            break;
                        case "m_c_customer_id":    //选框客户
                            if (!condList.Contains(condValue)  && !condList2.Contains(condValue))
                            {
                                isM_XX = true;
                                strSelectSql.AppendLine(" AND EXISTS( SELECT 1 FROM [" + tmpCondTable + "] WHERE ID = 'M_C_Customer_ID' AND Data = A.Customer_ID )");
                            }
                            break;
                    }
                }
            }

            // Runs the finished SELECT ... INTO on conn, so tmpF holds the matching cards before
            // the caller queries it.
            comm.CommandText = strSelectSql.ToString();
            comm.Connection = conn;
            comm.ExecuteNonQuery();

            strSelectSql.Clear();
            strSelectSql.AppendLine("SELECT * ");
            // With isPage, rows are numbered in Vip order, and FindByPageIndex filters on this
            // RowNumber.
            if (isPage)
                strSelectSql.AppendLine("       , ROW_NUMBER() OVER (ORDER BY a.Vip ) AS RowNumber");
            strSelectSql.AppendLine("FROM " + tmpF + " a ");

            // A new command carrying the final SELECT replaces the caller's comm through the ref
            // parameter. Parameters the caller adds later therefore go on this command, not on the
            // filter command.
            comm = db.GetSqlStringCommand(strSelectSql.ToString());
            comm.Connection = conn;
            comm.ExecuteNonQuery();
            // The returned text is what FindByPageIndex and FindCount wrap. It reads only tmpF, so
            // none of the filter parameters are needed to run it.
            return strSelectSql.ToString();
        }

        /// <summary>
        /// VIP退回
        /// </summary>
        public static void Back(string vip, string backCause, string userNo)
        {
            // Sets Status to '退回' together with the cause and the handling user in JBUser. Post
            // later switches that status back to '正常' and clears BackCause, and GetBackWarningList
            // lists cards in this state by JBUser.
            StringBuilder strSql = new StringBuilder();
            strSql.Length = 0;

            strSql.AppendLine("UPDATE CustomerVIP ");
            strSql.AppendLine("SET Status = '退回', BackCause = @BackCause, JBUser = @JBUser");
            strSql.AppendLine("WHERE VIP = @VIP");

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam;
            pam = new IDataParameter[3];
            pam[0] = db.AddParameter("@BackCause", DataAccess.DataType.Char);
            pam[0].Value = backCause;
            pam[1] = db.AddParameter("@VIP", DataAccess.DataType.Char);
            pam[1].Value = vip;
            pam[2] = db.AddParameter("@JBUser", DataAccess.DataType.Char);
            pam[2].Value = userNo;

            DataAccess.CommandStruct comm;
            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;
            db.ExecuteNonQuery(comm);
        }

        /// <summary>
        /// 获取退回凭证列表
        /// </summary>
        public static DataSet GetBackWarningList(string userNo)
        {
            StringBuilder sbSql = new StringBuilder();

            // BackCause falls back to ReturnReason when it is NULL or empty. This method uses the
            // default DataAccess connection and does not consult UsingPtDatabase.
            sbSql.AppendLine("SELECT  vip, Name, BegainDate, CASE WHEN BackCause IS NULL OR BackCause='' THEN ReturnReason ELSE BackCause END BackCause");
            sbSql.AppendLine("FROM    CustomerVIP");
            sbSql.AppendLine("WHERE   [Status] = '退回'");
            sbSql.AppendLine("        AND JBUser = @JBUser");

            DataAccess db = new DataAccess();
            IDataParameter[] pam;
            pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@JBUser", DataAccess.DataType.Char);
            pam[0].Value = userNo;

            DataAccess.CommandStruct comm;
            comm = new DataAccess.CommandStruct();
            comm.CommandText = sbSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;
            return db.ExecuteQueryDataSet(comm);
        }

        /// <summary>
        /// 获取最后消费日期
        /// </summary>
        public static DateTime GetLastCheckDate(string vip)
        {
            // DateTime.MinValue is returned when the card has no row in vn_Check, because MAX over
            // no rows yields NULL, which arrives as DBNull.
            DateTime result = DateTime.MinValue;

            StringBuilder strSql = new StringBuilder();
            strSql.Length = 0;
            strSql.AppendLine("SELECT  MAX(CheckDate) AS LastCheckDate");
            strSql.AppendLine("FROM    vn_Check");
            strSql.AppendLine("WHERE   VIP_Card = @vip");

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct comm;
            IDataParameter[] pam;
            pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@vip", DataAccess.DataType.Char);
            pam[0].Value = vip;
            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;

            object objLastCheckDate = db.ExecuteScalar(comm);
            if (objLastCheckDate != null && objLastCheckDate != DBNull.Value)
            {
                result = Convert.ToDateTime(objLastCheckDate);
            }
            return result;
        }

        /// <summary>
        /// 是否已经存在交易
        /// </summary>
        public static bool IsCheck(string vip)
        {
            // Returns true when vn_Check has at least one row for the card, which IsCanExchange
            // uses to decide whether the cycle check applies.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT COUNT(0) FROM vn_Check");
            strSql.AppendLine("WHERE VIP_Card = @vip");

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;

            return Common.ToInt(db.ExecuteScalar(comm)) >= 1;
        }

        /// <summary>
        /// 是否可以进行VIP换号
        /// </summary>
        public static bool IsCanExchange(string vip,DateTime checkDate)
        {
            // A card with no sales can always be exchanged. Otherwise the days between checkDate
            // and the last sale are compared with the grade's check cycle, where 0 means no limit.
            // With a cycle of 90, a last sale 100 days before checkDate gives false, and exactly
            // 90 days still gives true.
            bool result = true;
            if (!CustomerVipExBusiness.IsCheck(vip)) return result;
            DateTime LastCheckDate = CustomerVipExBusiness.GetLastCheckDate(vip);
            int checkCycle = VipGradeBusiness.GetVipCheckCycle(vip);
            
            if (checkCycle != 0)
            {
                // TotalDays keeps the fraction, so 90.5 days already exceeds a cycle of 90.
                if (checkDate.Subtract(LastCheckDate).TotalDays > checkCycle)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// 检测顾客是否属于会员权限之内
        /// </summary>
        public static bool IsAccordVipUseGroup(string vip, string customer_ID)
        {

            // Three queries decide whether the store may serve the card. An empty VipUseGroup on
            // the store, or an empty owning customer on the card, allows it at once. Otherwise the
            // card's owning customer must have the store's group or no group, so a store in G1
            // with an owner in G2 gives false, and an owner with no group gives true.
            string vipUseGroup = string.Empty;
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT ISNULL(VipUseGroup,'') FROM Customer");
            strSql.AppendLine("WHERE Customer_ID=@Customer_ID");

            DataAccess db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            IDataParameter[] pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Customer_id", DataAccess.DataType.Char);
            pam[0].Value = customer_ID;

            DataAccess.CommandStruct comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;

            vipUseGroup = Common.ToString(db.ExecuteScalar(comm));

            if (string.IsNullOrEmpty(vipUseGroup)) return true;

            string vip_customerID = string.Empty;

            strSql.Length = 0;
            strSql.AppendLine("SELECT ISNULL(Customer_ID,'') FROM CustomerVip");
            strSql.AppendLine("WHERE Vip = @Vip");

            // Each query gets a new DataAccess with the same UsingPtDatabase check.
            db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            pam = new IDataParameter[1];
            pam[0] = db.AddParameter("@Vip", DataAccess.DataType.Char);
            pam[0].Value = vip;

            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;

            vip_customerID = Common.ToString(db.ExecuteScalar(comm));
            if (string.IsNullOrEmpty(vip_customerID)) return true;

            strSql.Length = 0;
            strSql.AppendLine("SELECT COUNT(0) FROM Customer");
            strSql.AppendLine("WHERE Customer_ID=@Customer_ID");
            strSql.AppendLine("     AND (ISNULL(VipUseGroup, '') = @VipUseGroup OR ISNULL(VipUseGroup, '')='')");

            db = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                db.ConnectionString = CommonService.GetPtConnectionString(
                        DatabaseService.GetConfigFileText());
            }
            pam = new IDataParameter[2];
            pam[0] = db.AddParameter("@Customer_id", DataAccess.DataType.Char);
            pam[0].Value = vip_customerID;
            pam[1] = db.AddParameter("@VipUseGroup", DataAccess.DataType.Char);
            pam[1].Value = vipUseGroup;

            comm = new DataAccess.CommandStruct();
            comm.CommandText = strSql.ToString();
            comm.Parameters = pam;
            comm.CommandType = CommandType.Text;

            // COUNT is 1 when the owning customer qualifies and 0 otherwise, including when no
            // Customer row has that ID.
            return Common.ToInt(db.ExecuteScalar(comm)) >= 1;           

        }

        /// <summary>
        /// 查询符合条件的客户资料
        /// <param name="dsFindCondition">条件数据集</param>
        /// </summary>
        public static DataSet FindTokenCoil(DataSet dsFindCondition)
        {
            // Builds one two-statement batch. The first statement sums qualifying TokenCoil
            // amounts per card into a global temporary table, and the second lists every card
            // matching the card filters with that total, or 0. The table name is "##" plus a
            // hyphen-free GUID in brackets, unique per call, and both statements run in one
            // command.
            string tmpF = string.Format("[##{0}]", Guid.NewGuid().ToString("N"));
            StringBuilder strSelectSql = new StringBuilder();
            StringBuilder strWhereSql= new StringBuilder();

            strSelectSql.AppendLine("SELECT a.Vip,a.Name VipName,a.MobileTel,a.VipGrade,SUM(ISNULL(c.Amount,0)) Amount");
            strSelectSql.AppendLine("     INTO " + tmpF);
            strSelectSql.AppendLine("     FROM CustomerVip a");
            strSelectSql.AppendLine("     LEFT JOIN [VIPIntegralExchange] b ON a.Vip=b.Vip");
            strSelectSql.AppendLine("     LEFT JOIN [TokenCoil] c ON b.TokenCoilID=c.TokenCoilID");
            // Only posted exchanges and posted, non-deposed TokenCoil rows without a CheckID
            // count. These tests treat a missing joined row as 0 or '', so they drop cards with no
            // qualifying row from the first statement despite the LEFT JOINs; the second statement
            // brings those cards back with Amount 0.
            strSelectSql.AppendLine("     WHERE ISNULL(b.Posted,0)=1 AND ISNULL(c.Posted,0)=1 AND ISNULL(c.Depose,0)=0");
            strSelectSql.AppendLine("         AND ISNULL(c.CheckID,'')=''");

            // 双击小票号的附加条件
            Database db = DatabaseService.NewDatabase();
            // The command is created early so that parameters can be added inside the loop, and
            // its text is replaced once the batch is complete.
            DbCommand comm = db.GetSqlStringCommand(strSelectSql.ToString());

            // Card filters are written to both statements, but the date filter goes only into the
            // first, so it changes the totals without changing which cards are listed.
            StringBuilder strDoubleClickWhereSql = new StringBuilder();

            //将商品客户的条件提取出来
            if (dsFindCondition != null)
            {
                DataTable dt = dsFindCondition.Tables[0];

                foreach (DataRow dr in dt.Rows)
                {
                    string condValue = dr["ID"].ToString().ToLower();
                    object findValue = dr["DATA"];
                    switch (condValue)
                    {
                        // __userno rows are accepted and ignored.
                        case "__userno":
                            break;
                        // A date keeps only the TokenCoil rows whose TakeEffectDt to LapseDate
                        // range contains it.
                        case "date":
                            strSelectSql.AppendLine("     AND @Date BETWEEN c.TakeEffectDt AND c.LapseDate");
                            db.AddInParameter(comm, "Date", DbType.AnsiString, findValue);
                            break;
                        case "vip":
                            strSelectSql.AppendLine("     AND a.Vip Like @Vip");
                            strDoubleClickWhereSql.AppendLine("     AND a.Vip Like @Vip");
                            db.AddInParameter(comm, "Vip", DbType.AnsiString, "%" + Common.ToString(findValue) + "%");
                            break;
                        case "vipname":
                            strSelectSql.AppendLine("     AND a.Name Like @VipName");
                            strDoubleClickWhereSql.AppendLine("     AND a.Name Like @VipName");
                            db.AddInParameter(comm, "VipName", DbType.AnsiString, "%" + Common.ToString(findValue) + "%");
                            break;
                        case "mobiletel":
                            strSelectSql.AppendLine("     AND a.MobileTel Like @MobileTel");
                            strDoubleClickWhereSql.AppendLine("     AND a.MobileTel Like @MobileTel");
                            db.AddInParameter(comm, "MobileTel", DbType.AnsiString, "%" + Common.ToString(findValue) + "%");
                            break;
                        case "customer_id":
                            strSelectSql.AppendLine("     AND a.Customer_ID Like @Customer_ID");
                            strDoubleClickWhereSql.AppendLine("     AND a.Customer_ID Like @Customer_ID");
                            db.AddInParameter(comm, "Customer_ID", DbType.AnsiString, "%" + Common.ToString(findValue) + "%");
                            break;
                    }
                }
            }
            // Conditions must be appended before this GROUP BY, because they belong to the first
            // statement's WHERE.
            strSelectSql.AppendLine("GROUP BY a.Vip,a.Name,a.MobileTel,a.VipGrade");
            strSelectSql.AppendLine("SELECT a.Vip,a.Name VipName,a.MobileTel,a.VipGrade,ISNULL(b.Amount,0) Amount");
            strSelectSql.AppendLine(" FROM CustomerVip a");
            strSelectSql.AppendLine(String.Format(" LEFT JOIN {0} b ON a.VIP=b.Vip",tmpF));
            strSelectSql.AppendLine("WHERE 1=1");
            // The lines collected during the loop become the second statement's WHERE and reuse
            // the same parameters as the first statement.
            strSelectSql.AppendLine(strDoubleClickWhereSql.ToString());
            comm.CommandText = strSelectSql.ToString();

            return db.ExecuteDataSet(comm);
        }

        /// <summary>
        /// 根据VIP卡查询符合条件的VIP卷
        /// <param name="vip">VIP卡号</param>
        /// </summary>
        public static DataSet FindTokenCoilByVip(string vip)
        {
            // Lists every posted TokenCoil row linked to one card through a posted
            // VIPIntegralExchange row, with status columns worked out against today's date.
            StringBuilder strSql = new StringBuilder();
            StringBuilder strWhereSql = new StringBuilder();

            strSql.AppendLine("SELECT a.Vip,a.Name VipName,a.VipGrade,a.MobileTel");
            strSql.AppendLine("     ,b.TokenCoilID,c.Remarks,c.Amount");
            // Used is '否' when CheckID is NULL or empty and '是' otherwise.
            strSql.AppendLine("     ,CASE WHEN c.CheckID IS NULL OR c.CheckID='' THEN '否' ELSE '是' END Used");
            strSql.AppendLine("     ,c.TakeEffectDt,c.LapseDate,c.TokenCoilType");
            // A deposed row shows '已作废'. Otherwise, a row past its LapseDate shows '已失效', a row
            // before its TakeEffectDt shows '未生效', and a row within its range shows an empty
            // string.
            strSql.AppendLine("     ,CASE WHEN c.Depose IS NULL OR c.Depose=0 THEN CASE WHEN @Date>c.LapseDate THEN '已失效' ELSE CASE WHEN @Date<c.TakeEffectDt THEN '未生效' ELSE '' END END ELSE '已作废' END Depose");
            strSql.AppendLine("     FROM CustomerVip a");
            strSql.AppendLine("     INNER JOIN [VIPIntegralExchange] b ON a.Vip=b.Vip");
            strSql.AppendLine("     INNER JOIN [TokenCoil] c ON b.TokenCoilID=c.TokenCoilID");
            strSql.AppendLine("     WHERE a.Vip=@Vip");
            strSql.AppendLine("     AND ISNULL(b.Posted,0)=1 AND ISNULL(c.Posted,0)=1");
            // Rows are ordered by Depose, then those without a CheckID come before those with one.
            strSql.AppendLine("     ORDER BY c.Depose,CASE WHEN c.CheckID IS NULL OR c.CheckID='' THEN 0 ELSE 1 END");

            Database db = DatabaseService.NewDatabase();
            DbCommand comm = db.GetSqlStringCommand(strSql.ToString());
            db.AddInParameter(comm, "Vip", DbType.AnsiString, vip);
            // @Date is today's date, so the status columns can change from one day to the next.
            db.AddInParameter(comm, "Date", DbType.Date, DateTime.Today.Date);
            comm.CommandText = strSql.ToString();

            return db.ExecuteDataSet(comm);
        }

    }
}
