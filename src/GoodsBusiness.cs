/*
 * Reads goods master data, barcodes, colours, lengths, sizes, plan costs and customer or VIP
 * prices from a SQL Server database, and writes a goods record together with its colour and length
 * lists. Most methods build a Dorvitec.DB.DataAccess CommandStruct (stored procedure or text plus
 * an IDataParameter array), run it and copy the first row or every row into Goods, Goods2,
 * GoodsBarcode or GoodsColor objects; a few use the Enterprise Library Database from
 * DatabaseService instead. The price methods chain calls: they load the base record through
 * GetGoods, then apply p_GetPriceByRetail and p_GetMarketPlaceDiscount, while GetGoodsPrice drives
 * the private Vip_ helpers over one shared DataAccess to pick a discount. The download methods
 * stage selected Goods rows into a temporary table on one open connection, then return several
 * result sets renamed by position. Logging throughout is switched by the Io.GlobalResource IoLogDB
 * and IoLogBusinessMethod flags.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;

using Microsoft.Practices.EnterpriseLibrary.Data;

using LorsaTix.Base;
using LorsaTix.Filter;
using Torvoza.Core;
using Io = Dorvitec.Io;

namespace LorsaTix
{
    /// <summary>
    /// 表Goods的业务逻辑
    /// </summary>
    public class GoodsBusiness
    {
        /// <summary>
        /// Static check that goods_No is visible to userNo and, when the customer has a brand list,
        /// to customer_ID as well. A goods row counts only if it is not shut out, the user has a
        /// RightBrand row for its brand or a row whose Brand is the literal 全部, and, when CustBrand
        /// holds any row for the customer, its brand is one of those rows. For example a customer
        /// with no CustBrand rows is judged only by the user's brand rights.
        /// </summary>
        public static bool IsExistByCustBrand(string customer_ID, string userNo, string goods_No)
        {
            // One Database instance serves both queries, so the CustBrand probe and the goods
            // query go through the same configured connection source.
            var db = DatabaseService.NewDatabase();
            bool existCustBrand = false;

            // A null or empty customer_ID skips the probe entirely, so existCustBrand stays false
            // and no customer brand restriction is added below.
            if (!string.IsNullOrEmpty(customer_ID))
            {
                var strSql = new StringBuilder();
                strSql.AppendLine(@"SELECT COUNT(0) FROM CustBrand");
                strSql.AppendLine(@"WHERE Customer_ID=@Customer_ID");
                DbCommand cmd = db.GetSqlStringCommand(strSql.ToString());
                db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customer_ID);
                // Any count of one or more CustBrand rows switches the customer restriction on;
                // the count itself is not used further.
                existCustBrand = ConvertService.ConvertToInt(db.ExecuteScalar(cmd)) >= 1;
            }

            var strSql2 = new StringBuilder();
            strSql2.AppendLine(@"SELECT COUNT(0) FROM Goods g");
            // ISNULL(g.Shutout,0)=0 treats a null Shutout the same as 0, so only rows explicitly
            // marked shut out are excluded.
            strSql2.AppendLine(@"WHERE ISNULL(g.Shutout,0)=0 AND g.Goods_No=@Goods_No");
            // The RightBrand subquery accepts the goods if the user holds either a row naming the
            // goods' own brand or a row with Brand equal to 全部, which covers every brand.
            strSql2.AppendLine(@"     AND EXISTS(SELECT 0 FROM RightBrand WHERE UserNo=@UserNo AND (Brand='全部' OR Brand=g.Brand))");

            // The customer clause is appended only when the probe found rows, so a customer with
            // an empty brand list is not limited to an empty set.
            if (existCustBrand)
                strSql2.AppendLine(@"     AND EXISTS(SELECT 0 FROM CustBrand WHERE Customer_ID=@Customer_ID AND (Brand=g.Brand))");
            
            DbCommand cmd2 = db.GetSqlStringCommand(strSql2.ToString());
            db.AddInParameter(cmd2, "UserNo", DbType.AnsiString, userNo);
            // Customer_ID is bound every time; when the customer clause was not appended the query
            // text simply does not reference it.
            db.AddInParameter(cmd2, "Customer_ID", DbType.AnsiString, customer_ID);
            db.AddInParameter(cmd2, "Goods_No", DbType.AnsiString, goods_No);

            // COUNT returns how many goods rows pass all clauses; one or more gives true, zero
            // gives false.
            return ConvertService.ConvertToInt(db.ExecuteScalar(cmd2)) >= 1; // Return bool Type.
        }

        /// <summary>
        /// 获取指定货品信息。包括：货品编号，货品名称，单价、品牌，类别等项目。
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <returns>表示一个Goods的对象</returns>
        public Goods GetGoods(string goodsId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // A single @goodsId parameter feeds the pn_GetGoods procedure; the value is passed as
            // an ANSI string exactly as the caller gave it.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@goodsId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoods";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            // The call is logged before execution only when IoLogDB is on, so the message names
            // the procedure and the requested goodsId even if the query then fails.
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@goodsId:" + goodsId + ")。");

            // Only the first row of the returned table is mapped, even if pn_GetGoods yields
            // several rows; zero rows leave goods as null and null is returned.
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);
            Goods goods = null;
            if (dataTable.Rows.Count >= 1)
            {
                goods = new Goods();
                // String fields are copied with ToString, so a DBNull column becomes an empty
                // string rather than null on the Goods object.
                goods.GoodsId = dataTable.Rows[0]["goods_no"].ToString();
                goods.GoodsName = dataTable.Rows[0]["goods_name"].ToString();
                goods.Authorisation = dataTable.Rows[0]["authorisation"].ToString();
                goods.Brand = dataTable.Rows[0]["brand"].ToString();
                goods.Category = dataTable.Rows[0]["category"].ToString();
                goods.ExecuteStandard = dataTable.Rows[0]["executeStandard"].ToString();
                goods.FillMaterial = dataTable.Rows[0]["fillMaterial"].ToString();
                goods.GoodsRemark = dataTable.Rows[0]["goodsRemark"].ToString();
                goods.HelpRemember = dataTable.Rows[0]["helpRemember"].ToString();
                // input_Date not null
                if (dataTable.Rows[0]["input_Date"] != DBNull.Value)
                {
                    DateTime inputDate = goods.InputDate;
                    // When the text does not parse, TryParse writes DateTime.MinValue into
                    // inputDate, so the property ends up MinValue instead of keeping the value
                    // seeded from goods.InputDate.
                    DateTime.TryParse(dataTable.Rows[0]["Input_Date"].ToString(), out inputDate);
                    goods.InputDate = inputDate;
                }
                goods.InsideMaterial = dataTable.Rows[0]["insideMaterial"].ToString();
                goods.Item = dataTable.Rows[0]["item"].ToString();
                goods.ManuFacturer = dataTable.Rows[0]["manuFacturer"].ToString();
                goods.Material1 = dataTable.Rows[0]["material1"].ToString();
                goods.Material2 = dataTable.Rows[0]["material2"].ToString();
                goods.Material3 = dataTable.Rows[0]["material3"].ToString();
                goods.NewOld = dataTable.Rows[0]["NewOld"].ToString();
                goods.Pattern = dataTable.Rows[0]["pattern"].ToString();
                goods.Picture = dataTable.Rows[0]["picture"].ToString();
                goods.ProducingArea = dataTable.Rows[0]["producingArea"].ToString();
                goods.Range = dataTable.Rows[0]["range"].ToString();
                goods.Reserve1 = dataTable.Rows[0]["reserve1"].ToString();
                goods.Reserve2 = dataTable.Rows[0]["reserve2"].ToString();
                goods.Reserve3 = dataTable.Rows[0]["reserve3"].ToString();
                goods.Reserve4 = dataTable.Rows[0]["reserve4"].ToString();
                goods.Season = dataTable.Rows[0]["season"].ToString();
                goods.Sex = dataTable.Rows[0]["sex"].ToString();
                goods.SizeClass = dataTable.Rows[0]["size_Class"].ToString();
                goods.Style = dataTable.Rows[0]["style"].ToString();
                goods.Supply_no = dataTable.Rows[0]["supply_no"].ToString();
                goods.Unit = dataTable.Rows[0]["unit"].ToString();
                goods.Year = dataTable.Rows[0]["year"].ToString();
                // unitPrice not null
                if (dataTable.Rows[0]["unitPrice"] != DBNull.Value) goods.UnitPrice = Decimal.Parse(dataTable.Rows[0]["unitPrice"].ToString ());
                if (dataTable.Rows[0]["wholeSalePrice"] != DBNull.Value) goods.WholeSalePrice = Decimal.Parse(dataTable.Rows[0]["wholeSalePrice"].ToString ());
                if (dataTable.Rows[0]["dpPrice2"] != DBNull.Value) goods.DpPrice2 = Decimal.Parse(dataTable.Rows[0]["dpPrice2"].ToString ());
                if (dataTable.Rows[0]["dpPrice3"] != DBNull.Value) goods.DpPrice3 = Decimal.Parse(dataTable.Rows[0]["dpPrice3"].ToString ());
                if (dataTable.Rows[0]["buPrice"] != DBNull.Value) goods.BuPrice = Decimal.Parse(dataTable.Rows[0]["buPrice"].ToString ());
                if (dataTable.Rows[0]["puPrice"] != DBNull.Value) goods.PuPrice = Decimal.Parse(dataTable.Rows[0]["puPrice"].ToString ());
                if (dataTable.Rows[0]["qiPrice"] != DBNull.Value) goods.QiPrice = Decimal.Parse(dataTable.Rows[0]["qiPrice"].ToString ());
                if (dataTable.Rows[0]["maiPrice"] != DBNull.Value) goods.MaiPrice = Decimal.Parse(dataTable.Rows[0]["maiPrice"].ToString ());
                if (dataTable.Rows[0]["brand"] != DBNull.Value) goods.Brand = dataTable.Rows[0]["brand"].ToString();

                if (dataTable.Rows[0]["Reserve1"] != DBNull.Value && dataTable.Rows[0]["Reserve1"] != null)
                    goods.Reserve1 = dataTable.Rows[0]["Reserve1"].ToString();
            }
            // The success message is written only when IoLogBusinessMethod is on, and it is
            // written even when no row was found and null is returned.
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoods(goodsId:" + goodsId + ")。");
            return goods;
        }

        /// <summary>
        /// 根据货品编号和客户编号获取货品的零售价、经销价的价格信息
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <param name="customerId">客户编号</param>
        /// <returns>表示一个Goods的对象</returns>
        public Goods GetGoods2(string goodsId, string customerId)
        {
            // The base record comes from GetGoods; if that yields null the method stops here, so
            // no price procedure runs for unknown goods numbers.
            Goods goods = this.GetGoods(goodsId);
            if (goods == null)
            {
                // This message is written without checking the logging flags, unlike the other log
                // calls in the method.
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行GetGoods(goodsId:" + goodsId + ")返回空值。");
                return null;
            }
            // goodsId is replaced with the goods_no read from the database, so the price
            // procedures below receive the stored form of the number rather than the caller's
            // input.
            goodsId = goods.GoodsId;

            //价格信息
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // Two parameters, customer and goods number, drive p_GetPriceByRetail; no colour,
            // length or size is passed, unlike the five-argument GetGoods2.
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = customerId;
            prams[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "p_GetPriceByRetail";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")。");

            // The procedure's result is read as a DataSet and only its last table is used, so any
            // earlier result sets returned by p_GetPriceByRetail are ignored.
            DataSet ds = dataAccess.ExecuteQueryDataSet(cmd);
            // A null DataSet or one without tables returns null, discarding the goods record
            // already loaded by GetGoods.
            if (ds == null || ds.Tables.Count <= 0) return null;

            // Picking Tables[Count - 1] means the price row must be in the final result set; with
            // a single table this is Tables[0].
            DataTable dt = ds.Tables[ds.Tables.Count - 1];
            if (dt == null)
            {
                if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行存储过程" + cmd.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")返回空值。");
                return null;
            }
            // When the price table is empty the goods keep the prices from GetGoods and the method
            // still goes on to the market discount.
            if (dt.Rows.Count >= 1)
            {
                goods.GoodsId = goodsId;
                // The customer price column dpPrice overwrites UnitPrice, and the unitprice column
                // fills RetailPrice, so after this call UnitPrice no longer holds the catalogue
                // unit price that GetGoods loaded.
                if (dt.Rows[0]["dpPrice"] != DBNull.Value) goods.UnitPrice = Decimal.Parse(dt.Rows[0]["dpPrice"].ToString ());
                if (dt.Rows[0]["unitprice"] != DBNull.Value) goods.RetailPrice = Decimal.Parse(dt.Rows[0]["unitprice"].ToString ());
                // bool.Parse accepts only True or False text in any letter case, so SpecPrice must
                // come back as a bit or boolean value for this parse to succeed.
                if (dt.Rows[0]["SpecPrice"] != DBNull.Value) goods.SpecPrice = bool.Parse(dt.Rows[0]["SpecPrice"].ToString ());
            }

            //市场价
            IDataParameter[] prams2 = new IDataParameter[2];
            prams2[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams2[0].Value = customerId;
            prams2[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams2[1].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd2;
            cmd2 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd2.CommandText = "p_GetMarketPlaceDiscount";
            cmd2.CommandType = System.Data.CommandType.StoredProcedure;
            cmd2.Parameters = prams2;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd2.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")。");

            DataTable goodsDt2 = dataAccess.ExecuteQueryDataTable(cmd2);
            // The discount starts at 0, so when p_GetMarketPlaceDiscount returns no table, no row
            // or a DBNull value the balance price computed below is 0.
            decimal marketPlaceDiscount = 0;
            if (goodsDt2 != null && goodsDt2.Rows.Count >= 1)
            {
                if (goodsDt2.Rows[0]["marketPlaceDiscount"] != DBNull.Value)
                    marketPlaceDiscount = Decimal.Parse(goodsDt2.Rows[0]["marketPlaceDiscount"].ToString ());
            }
            // BalancePrice is RetailPrice times the market discount. For example RetailPrice 200
            // and discount 0.8 give 160; with no discount row the result is 200 × 0 = 0.
            goods.BalancePrice = goods.RetailPrice * marketPlaceDiscount;

            // Logged with the stored goods number, since goodsId was reassigned above.
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoods2(goodsId:" + goodsId + ",customerId:" + customerId + ")。");
            return goods;
        }

        /// <summary>
        /// 根据货品编号和客户编号获取市场价折扣
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <param name="customerId">客户编号</param>
        /// <returns>市场价折扣</returns>
        public double GetMarketPlaceDiscount(string goodsId, string customerId)
        {
            // Runs the same p_GetMarketPlaceDiscount procedure as the GetGoods2 methods, but
            // returns the raw discount as a double instead of applying it to a price, and writes
            // no success log.
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = customerId;
            prams[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "p_GetMarketPlaceDiscount";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")。");

            DataTable goodsDt2 = dataAccess.ExecuteQueryDataTable(cmd);
            // Missing table, empty table or a DBNull discount all return 0, so callers cannot tell
            // "no discount" from "discount of zero".
            double marketPlaceDiscount = 0;
            if (goodsDt2 != null && goodsDt2.Rows.Count >= 1)
            {
                if (goodsDt2.Rows[0]["marketPlaceDiscount"] != DBNull.Value)
                    marketPlaceDiscount = Double.Parse(goodsDt2.Rows[0]["marketPlaceDiscount"].ToString ());
            }
            return marketPlaceDiscount;
        }

        /// <summary>
        /// 根据货品条形码获取货品的基本信息、颜色、长度、尺码等行业相关的信息。
        /// </summary>
        /// <param name="barcode">货品条形码</param>
        /// <returns>表示一个Goods2的对象</returns>
        public Goods2 GetGoods2ByBarcode(string barcode)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // A single @barcode parameter feeds pn_GetGoodsBarcode, the same procedure
            // GetGoodsBarcode calls; this variant also reads a unit price.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@barcode", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = barcode;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsBarcode";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@barcode:" + barcode + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);
            // A null table is logged (when IoLogDB is on) and returns null before any row access.
            if (dataTable == null)
            {
                if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行存储过程" + cmd.CommandText + "(@barcode:" + barcode + ")返回空值。");
                return null;
            }

            /* 如果查询到的符合条件的结果集小于1行，则返回null，否则将字段的值填充到goods对象中去，并且返回goods */
            Goods2 goods = null;
            // Only the first row is mapped; zero rows leave goods null, which is returned after
            // the success log.
            if (dataTable.Rows.Count >= 1)
            {
                goods = new Goods2();
                goods.Barcode = dataTable.Rows[0]["barcode"].ToString();
                goods.GoodsId = dataTable.Rows[0]["goods_no"].ToString();
                goods.GoodsName = dataTable.Rows[0]["goods_name"].ToString();
                goods.ColorId = dataTable.Rows[0]["colorId"].ToString();
                goods.ColorName = dataTable.Rows[0]["color"].ToString();
                goods.GoodsLong = dataTable.Rows[0]["long"].ToString();
                goods.GoodsSize = dataTable.Rows[0]["size"].ToString();
                // The UnitPrice value is unboxed directly rather than parsed, so the column must
                // come back as a .NET decimal (SQL decimal, numeric or money); DBNull leaves
                // UnitPrice at its default.
                Object oUnitPrice = dataTable.Rows[0]["UnitPrice"];
                if (oUnitPrice != DBNull.Value) goods.UnitPrice = (decimal)oUnitPrice;
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoods2ByBarcode(barcode:" + barcode + ")。");
            return goods;
        }

        /// <summary>
        /// 根据货品条形码获取货品的基本信息、颜色、长度、尺码等行业相关的信息。
        /// </summary>
        /// <param name="barcode">货品条形码</param>
        /// <returns>表示一个Goods2的对象</returns>
        public Goods2 GetGoods2ByBarcode2(string barcode, string customerId)
        {
            //条码
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // The first parameter binds the scanned barcode to the inline query below; the array
            // holds two slots but only the first is assigned.
            IDataParameter[] p1s = new IDataParameter[2];
            p1s[0] = dataAccess.AddParameter("@BarCode", Dorvitec.DB.DataAccess.DataType.AnsiString);
            p1s[0].Value = barcode;

            // Inner joins mean a barcode returns a row only if its goods exist in Goods and its
            // goods/colour pair exists in vGoodsColor; shut-out goods, with null counted as not
            // shut out, are excluded.
            string strSql = @" SELECT A.BarCode, A.Goods_no, B.Goods_Name, A.ColorID, C.Color, A.Long, A.Size
                            , B.Pattern, B.Item, B.Brand, B.Reserve1
                            FROM BarCode A INNER JOIN Goods B ON A.Goods_no = B.Goods_no
                            INNER JOIN vGoodsColor C ON A.Goods_no = C.Goods_No AND A.ColorID = C.ColorID
                            WHERE A.BarCode = @BarCode AND ISNULL(B.ShutOut, 0) = 0 ";

            Dorvitec.DB.DataAccess.CommandStruct cmdBarcode;
            cmdBarcode = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdBarcode.CommandText = strSql;
            // The barcode step runs as command text rather than a stored procedure, with the
            // barcode still passed as a parameter.
            cmdBarcode.CommandType = System.Data.CommandType.Text;
            cmdBarcode.Parameters = p1s;

            // A null table returns null silently, without the log written for the empty case.
            DataTable dtBarcode = dataAccess.ExecuteQueryDataTable(cmdBarcode);
            if (dtBarcode == null)
            {
                return null;
            }

            Goods2 goods = null;
            if (dtBarcode.Rows.Count >= 1)
            {
                goods = new Goods2();
                goods.Barcode = dtBarcode.Rows[0]["barcode"].ToString();
                goods.GoodsId = dtBarcode.Rows[0]["goods_no"].ToString();
                goods.GoodsName = dtBarcode.Rows[0]["goods_name"].ToString();
                goods.ColorId = dtBarcode.Rows[0]["colorId"].ToString();
                goods.ColorName = dtBarcode.Rows[0]["color"].ToString();
                goods.GoodsLong = dtBarcode.Rows[0]["long"].ToString();
                goods.GoodsSize = dtBarcode.Rows[0]["size"].ToString();
                goods.Pattern = dtBarcode.Rows[0]["Pattern"].ToString();
                goods.Item = dtBarcode.Rows[0]["Item"].ToString();
                // Brand and Reserve1 are copied only when the column is neither DBNull nor null,
                // so an absent value leaves the Goods2 default instead of an empty string.
                if (dtBarcode.Rows[0]["brand"] != DBNull.Value && dtBarcode.Rows[0]["brand"] != null)
                    goods.Brand = dtBarcode.Rows[0]["brand"].ToString();
                if (dtBarcode.Rows[0]["Reserve1"] != DBNull.Value && dtBarcode.Rows[0]["Reserve1"] != null)
                    goods.Reserve1 = dtBarcode.Rows[0]["Reserve1"].ToString();
            }
            else
            {
                // An unmatched barcode is logged when IoLogDB is on and returns null, so no price
                // lookup runs for it.
                if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行存储过程pn_GetGoodsBarcode2(@barcode:" + barcode + ",@customerId:" + customerId + ")返回空值。");
                return null;
            }

            //价格信息
            IDataParameter[] prams = new IDataParameter[5];
            prams[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = customerId;
            prams[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = goods.GoodsId;
            prams[2] = dataAccess.AddParameter("@colorId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[2].Value = goods.ColorId;
            prams[3] = dataAccess.AddParameter("@long", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[3].Value = goods.GoodsLong;
            prams[4] = dataAccess.AddParameter("@size", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[4].Value = goods.GoodsSize;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "p_GetPriceByRetail";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goods.GoodsId + ")。");

            DataSet ds = dataAccess.ExecuteQueryDataSet(cmd);
            // Unlike GetGoods2, a null or empty DataSet does not abort; the barcode data is still
            // returned, just without customer prices.
            if (ds != null)
            {
                if (ds.Tables.Count >= 1)
                {
                    // As in GetGoods2, only the last result set is read for the price row.
                    DataTable dtGoods = ds.Tables[ds.Tables.Count - 1];

                    if (dtGoods.Rows.Count >= 1)
                    {
                        // dpPrice goes to UnitPrice and unitprice to RetailPrice; since the
                        // barcode query set no UnitPrice, these are the only prices on the object.
                        if (dtGoods.Rows[0]["dpPrice"] != DBNull.Value) goods.UnitPrice = Decimal.Parse(dtGoods.Rows[0]["dpPrice"].ToString ());
                        if (dtGoods.Rows[0]["unitprice"] != DBNull.Value) goods.RetailPrice = Decimal.Parse(dtGoods.Rows[0]["unitprice"].ToString ());
                        if (dtGoods.Rows[0]["SpecPrice"] != DBNull.Value) goods.SpecPrice = bool.Parse(dtGoods.Rows[0]["SpecPrice"].ToString ());
                    }
                }
            }

            //市场价
            IDataParameter[] prams2 = new IDataParameter[2];
            prams2[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams2[0].Value = customerId;
            prams2[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams2[1].Value = goods.GoodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd2;
            cmd2 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd2.CommandText = "p_GetMarketPlaceDiscount";
            cmd2.CommandType = System.Data.CommandType.StoredProcedure;
            cmd2.Parameters = prams2;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd2.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goods.GoodsId + ")。");

            // The market discount is looked up per goods number only; colour, length and size do
            // not affect it.
            DataTable goodsDt2 = dataAccess.ExecuteQueryDataTable(cmd2);
            decimal marketPlaceDiscount = 0;
            if (goodsDt2 != null && goodsDt2.Rows.Count >= 1)
            {
                if (goodsDt2.Rows[0]["marketPlaceDiscount"] != DBNull.Value)
                    marketPlaceDiscount = Decimal.Parse(goodsDt2.Rows[0]["marketPlaceDiscount"].ToString ());
            }
            // BalancePrice is RetailPrice times the discount; if no price row was found
            // RetailPrice is still its default, so the balance is that default times the discount.
            goods.BalancePrice = goods.RetailPrice * marketPlaceDiscount;

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoods2ByBarcode2(barcode:" + barcode + ",customerId:" + customerId + ")。");
            return goods;
        }

        /// <summary>
        /// 根据指定userId获取符合该指定用户权限的所有货品
        /// </summary>
        /// <param name="userId">所要查询的用户的userId</param>
        /// <returns>
        /// 表示多个Goods对象的数组
        /// </returns>
        public Goods[] GetGoodsListByUser(string userId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // pn_GetGoodsByUser receives only the user id; which goods it returns is decided
            // inside the procedure.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = userId;
            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsByUser";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@userId:" + userId + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);
            // A null table is logged when IoLogDB is on and returns null.
            if (dataTable == null)
            {
                if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行存储过程" + cmd.CommandText + "(@userId:" + userId + ")返回空值。");
                return null;
            }

            /* 如果查询到的符合条件的结果集小于1行，则返回null，否则将结果集中的各项填充到publicGoods数组中去，并且返回publicGoods */
            Goods[] publicGoods = null;

            // Zero rows return null rather than an empty array; callers must check for null before
            // iterating.
            if (dataTable.Rows.Count >= 1)
            {
                publicGoods = new Goods[dataTable.Rows.Count];
                // Every returned row becomes one Goods in the same order as the table, with the
                // same column mapping GetGoods uses.
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    publicGoods[i] = new Goods();
                    publicGoods[i].GoodsId = dataTable.Rows[i]["goods_no"].ToString();
                    publicGoods[i].GoodsName = dataTable.Rows[i]["goods_name"].ToString();
                    publicGoods[i].Authorisation = dataTable.Rows[i]["authorisation"].ToString();
                    publicGoods[i].Brand = dataTable.Rows[i]["brand"].ToString();
                    publicGoods[i].Category = dataTable.Rows[i]["category"].ToString();
                    publicGoods[i].ExecuteStandard = dataTable.Rows[i]["executeStandard"].ToString();
                    publicGoods[i].FillMaterial = dataTable.Rows[i]["fillMaterial"].ToString();
                    publicGoods[i].GoodsRemark = dataTable.Rows[i]["goodsRemark"].ToString();
                    publicGoods[i].HelpRemember = dataTable.Rows[i]["helpRemember"].ToString();
                    // input_Date not null
                    if (dataTable.Rows[i]["input_Date"] != DBNull.Value)
                    {
                        DateTime inputDate = publicGoods[i].InputDate;
                        DateTime.TryParse(dataTable.Rows[i]["Input_Date"].ToString(), out inputDate);
                        publicGoods[i].InputDate = inputDate;
                    }
                    publicGoods[i].InsideMaterial = dataTable.Rows[i]["insideMaterial"].ToString();
                    publicGoods[i].Item = dataTable.Rows[i]["item"].ToString();
                    publicGoods[i].ManuFacturer = dataTable.Rows[i]["manuFacturer"].ToString();
                    publicGoods[i].Material1 = dataTable.Rows[i]["material1"].ToString();
                    publicGoods[i].Material2 = dataTable.Rows[i]["material2"].ToString();
                    publicGoods[i].Material3 = dataTable.Rows[i]["material3"].ToString();
                    publicGoods[i].NewOld = dataTable.Rows[i]["NewOld"].ToString();
                    publicGoods[i].Pattern = dataTable.Rows[i]["pattern"].ToString();
                    publicGoods[i].Picture = dataTable.Rows[i]["picture"].ToString();
                    publicGoods[i].ProducingArea = dataTable.Rows[i]["producingArea"].ToString();
                    publicGoods[i].Range = dataTable.Rows[i]["range"].ToString();
                    publicGoods[i].Reserve1 = dataTable.Rows[i]["reserve1"].ToString();
                    publicGoods[i].Reserve2 = dataTable.Rows[i]["reserve2"].ToString();
                    publicGoods[i].Reserve3 = dataTable.Rows[i]["reserve3"].ToString();
                    publicGoods[i].Reserve4 = dataTable.Rows[i]["reserve4"].ToString();
                    publicGoods[i].Season = dataTable.Rows[i]["season"].ToString();
                    publicGoods[i].Sex = dataTable.Rows[i]["sex"].ToString();
                    publicGoods[i].SizeClass = dataTable.Rows[i]["size_Class"].ToString();
                    publicGoods[i].Style = dataTable.Rows[i]["style"].ToString();
                    publicGoods[i].Supply_no = dataTable.Rows[i]["supply_no"].ToString();
                    publicGoods[i].Unit = dataTable.Rows[i]["unit"].ToString();
                    publicGoods[i].Year = dataTable.Rows[i]["year"].ToString();
                    // unitPrice not null
                    if (dataTable.Rows[i]["unitPrice"] != DBNull.Value) publicGoods[i].UnitPrice = Decimal.Parse(dataTable.Rows[i]["unitPrice"].ToString ());
                    if (dataTable.Rows[i]["wholeSalePrice"] != DBNull.Value) publicGoods[i].WholeSalePrice = Decimal.Parse(dataTable.Rows[i]["wholeSalePrice"].ToString ());
                    if (dataTable.Rows[i]["dpPrice2"] != DBNull.Value) publicGoods[i].DpPrice2 = Decimal.Parse(dataTable.Rows[i]["dpPrice2"].ToString ());
                    if (dataTable.Rows[i]["dpPrice3"] != DBNull.Value) publicGoods[i].DpPrice3 = Decimal.Parse(dataTable.Rows[i]["dpPrice3"].ToString ());
                    if (dataTable.Rows[i]["buPrice"] != DBNull.Value) publicGoods[i].BuPrice = Decimal.Parse(dataTable.Rows[i]["buPrice"].ToString ());
                    if (dataTable.Rows[i]["puPrice"] != DBNull.Value) publicGoods[i].PuPrice = Decimal.Parse(dataTable.Rows[i]["puPrice"].ToString ());
                    if (dataTable.Rows[i]["qiPrice"] != DBNull.Value) publicGoods[i].QiPrice = Decimal.Parse(dataTable.Rows[i]["qiPrice"].ToString ());
                    if (dataTable.Rows[i]["maiPrice"] != DBNull.Value) publicGoods[i].MaiPrice = Decimal.Parse(dataTable.Rows[i]["maiPrice"].ToString ());
                }
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsListByUser(userId:" + userId + ")。");
            return publicGoods;
        }

        /// <summary>
        /// 根据指定的用户和货品编号获取符合信息的某一种货品
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="goodsId">货品编号</param>
        /// <returns></returns>
        public Goods GetGoodsByUser(string userId, string goodsId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // pn_GetGoodsByUser2 takes both the user and the goods number, so the procedure can
            // refuse goods the user may not see; a refusal appears here as zero rows and a null
            // result.
            IDataParameter[] prams = new IDataParameter[2];

            prams[0] = dataAccess.AddParameter("@userId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = userId;
            prams[1] = dataAccess.AddParameter("@goodsId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsByUser2";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@userId:" + userId + ",@goodsId:" + goodsId + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);
            Goods goods = null;
            // Only the first row is mapped. The mapping matches GetGoods except that Brand and
            // Reserve1 are set only once, from plain ToString.
            if (dataTable.Rows.Count >= 1)
            {
                goods = new Goods();
                goods.GoodsId = dataTable.Rows[0]["goods_no"].ToString();
                goods.GoodsName = dataTable.Rows[0]["goods_name"].ToString();
                goods.Authorisation = dataTable.Rows[0]["authorisation"].ToString();
                goods.Brand = dataTable.Rows[0]["brand"].ToString();
                goods.Category = dataTable.Rows[0]["category"].ToString();
                goods.ExecuteStandard = dataTable.Rows[0]["executeStandard"].ToString();
                goods.FillMaterial = dataTable.Rows[0]["fillMaterial"].ToString();
                goods.GoodsRemark = dataTable.Rows[0]["goodsRemark"].ToString();
                goods.HelpRemember = dataTable.Rows[0]["helpRemember"].ToString();
                // input_Date not null
                if (dataTable.Rows[0]["input_Date"] != DBNull.Value)
                {
                    DateTime inputDate = goods.InputDate;
                    DateTime.TryParse(dataTable.Rows[0]["Input_Date"].ToString(), out inputDate);
                    goods.InputDate = inputDate;
                }
                goods.InsideMaterial = dataTable.Rows[0]["insideMaterial"].ToString();
                goods.Item = dataTable.Rows[0]["item"].ToString();
                goods.ManuFacturer = dataTable.Rows[0]["manuFacturer"].ToString();
                goods.Material1 = dataTable.Rows[0]["material1"].ToString();
                goods.Material2 = dataTable.Rows[0]["material2"].ToString();
                goods.Material3 = dataTable.Rows[0]["material3"].ToString();
                goods.NewOld = dataTable.Rows[0]["NewOld"].ToString();
                goods.Pattern = dataTable.Rows[0]["pattern"].ToString();
                goods.Picture = dataTable.Rows[0]["picture"].ToString();
                goods.ProducingArea = dataTable.Rows[0]["producingArea"].ToString();
                goods.Range = dataTable.Rows[0]["range"].ToString();
                goods.Reserve1 = dataTable.Rows[0]["reserve1"].ToString();
                goods.Reserve2 = dataTable.Rows[0]["reserve2"].ToString();
                goods.Reserve3 = dataTable.Rows[0]["reserve3"].ToString();
                goods.Reserve4 = dataTable.Rows[0]["reserve4"].ToString();
                goods.Season = dataTable.Rows[0]["season"].ToString();
                goods.Sex = dataTable.Rows[0]["sex"].ToString();
                goods.SizeClass = dataTable.Rows[0]["size_Class"].ToString();
                goods.Style = dataTable.Rows[0]["style"].ToString();
                goods.Supply_no = dataTable.Rows[0]["supply_no"].ToString();
                goods.Unit = dataTable.Rows[0]["unit"].ToString();
                goods.Year = dataTable.Rows[0]["year"].ToString();
                // unitPrice not null
                if (dataTable.Rows[0]["unitPrice"] != DBNull.Value) goods.UnitPrice = Decimal.Parse(dataTable.Rows[0]["unitPrice"].ToString ());
                if (dataTable.Rows[0]["wholeSalePrice"] != DBNull.Value) goods.WholeSalePrice = Decimal.Parse(dataTable.Rows[0]["wholeSalePrice"].ToString ());
                if (dataTable.Rows[0]["dpPrice2"] != DBNull.Value) goods.DpPrice2 = Decimal.Parse(dataTable.Rows[0]["dpPrice2"].ToString ());
                if (dataTable.Rows[0]["dpPrice3"] != DBNull.Value) goods.DpPrice3 = Decimal.Parse(dataTable.Rows[0]["dpPrice3"].ToString ());
                if (dataTable.Rows[0]["buPrice"] != DBNull.Value) goods.BuPrice = Decimal.Parse(dataTable.Rows[0]["buPrice"].ToString ());
                if (dataTable.Rows[0]["puPrice"] != DBNull.Value) goods.PuPrice = Decimal.Parse(dataTable.Rows[0]["puPrice"].ToString ());
                if (dataTable.Rows[0]["qiPrice"] != DBNull.Value) goods.QiPrice = Decimal.Parse(dataTable.Rows[0]["qiPrice"].ToString ());
                if (dataTable.Rows[0]["maiPrice"] != DBNull.Value) goods.MaiPrice = Decimal.Parse(dataTable.Rows[0]["maiPrice"].ToString ());
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsByUser(userId:" + userId + ",goodsId:" + goodsId + ")。");
            return goods;
        }

        /// <summary>
        /// 根据货品条形码获取货品的基本信息、颜色、长度、尺码等行业相关的信息。
        /// </summary>
        /// <param name="barcode">货品条形码</param>
        /// <returns>表示一个GoodsBarcode的对象</returns>
        public GoodsBarcode GetGoodsBarcode(string barcode)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // Uses the same pn_GetGoodsBarcode procedure as GetGoods2ByBarcode but fills a
            // GoodsBarcode without any price.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@barcode", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = barcode;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsBarcode";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
            "执行存储过程" + cmd.CommandText + "(@barcode:" + barcode + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);

            /* 如果查询到的符合条件的结果集小于1行，则返回null，否则将字段的值填充到goodsBarcode对象中去，并且返回goodsBarcode */
            GoodsBarcode goodsBarcode = null;
            // Zero rows leave goodsBarcode null; otherwise only the first row is copied.
            if (dataTable.Rows.Count >= 1)
            {
                goodsBarcode = new GoodsBarcode();
                goodsBarcode.Barcode = dataTable.Rows[0]["barcode"].ToString();
                goodsBarcode.GoodsId = dataTable.Rows[0]["goods_no"].ToString();
                goodsBarcode.GoodsName = dataTable.Rows[0]["goods_name"].ToString();
                goodsBarcode.ColorId = dataTable.Rows[0]["colorId"].ToString();
                goodsBarcode.ColorName = dataTable.Rows[0]["color"].ToString();
                goodsBarcode.GoodsLong = dataTable.Rows[0]["long"].ToString();
                goodsBarcode.GoodsSize = dataTable.Rows[0]["size"].ToString();
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsBarcode(barcode:" + barcode + ")。");
            return goodsBarcode;
        }

        /// <summary>
        /// 获取指定的货品编号的颜色信息
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <returns>
        /// 表示多个GoodsColor对象的数组
        /// </returns>
        public GoodsColor[] GetGoodsColorList(string goodsId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();

            // pn_GetGoodsColorList is called with the goods number; the result lists colour id and
            // name pairs.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@goodsId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsColorList";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
            "执行存储过程" + cmd.CommandText + "(@goodsId:" + goodsId + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);
            /* 如果查询到的符合条件的结果集小于1行，则返回null，否则将结果集中的各项填充到goodsColors数组中去，并且返回goodsColors */
            GoodsColor[] goodsColors = null;

            // Zero rows return null, not an empty array; each row otherwise becomes one GoodsColor
            // in table order.
            if (dataTable.Rows.Count >= 1)
            {
                goodsColors = new GoodsColor[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    goodsColors[i] = new GoodsColor();
                    // Column names colorid and color are matched case-insensitively by DataRow
                    // when no exact name exists.
                    goodsColors[i].ColorId = dataTable.Rows[i]["colorid"].ToString();
                    goodsColors[i].ColorName = dataTable.Rows[i]["color"].ToString();
                }
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsColorList(goodsId:" + goodsId + ")。");
            return goodsColors;
        }

        /// <summary>
        /// 获取指定的货品编号的长度信息
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <returns>
        /// 表示多个长度的字符串数组
        /// </returns>
        public string[] GetGoodsLongList(string goodsId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();

            // pn_GetGoodsLongList is called with the goods number; each row contributes its long
            // column as one string.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@goodsId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsLongList";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
            "执行存储过程" + cmd.CommandText + "(@goodsId:" + goodsId + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);

            /* 如果查询到的符合条件的结果集小于1行，则返回null，否则将结果集中的各项填充到goodsLongs数组中去，并且返回goodsLongs */
            string[] goodsLongs = null;

            // Zero rows return null; otherwise the array length equals the row count and keeps the
            // procedure's order.
            if (dataTable.Rows.Count >= 1)
            {
                goodsLongs = new string[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    goodsLongs[i] = dataTable.Rows[i]["long"].ToString();
                }
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsLongList(goodsId:" + goodsId + ")。");
            return goodsLongs;
        }

        /// <summary>
        /// 获取指定的货品编号的尺码信息
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <returns>
        /// 表示多个尺码的字符串数组
        /// </returns>
        public string[] GetGoodsSizeList(string goodsId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();

            // pn_GetGoodsSizeList is called with the goods number; each row contributes its size
            // column as one string.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@goodsId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsSizeList";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
            "执行存储过程" + cmd.CommandText + "(@goodsId:" + goodsId + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);

            /* 如果查询到的符合条件的结果集小于1行，则返回null，否则将结果集中的各项填充到goodsSizes数组中去，并且返回goodsSizes */
            string[] goodsSizes = null;

            // Zero rows return null; otherwise sizes appear in the order the procedure returns
            // them.
            if (dataTable.Rows.Count >= 1)
            {
                goodsSizes = new string[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    goodsSizes[i] = dataTable.Rows[i]["size"].ToString();
                }
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsSizeList(goodsId:" + goodsId + ")。");
            return goodsSizes;
        }

        /// <summary>
        /// 根据货品ID获取货品的尺码列表
        /// </summary>
        /// <param name="dsGoods">包含货品ID的数据集，表结构如下
        /// <list>
        /// <item>
        /// <term>表名</term>
        /// <description>
        /// Goods
        /// </description>
        /// </item>
        /// <item>
        /// <term>表字段</term>
        /// <description>
        /// Goods_No
        /// </description>
        /// </item>
        /// </list>
        /// </param>
        /// <returns>
        /// 返回Goods表的尺码列表数据集，表结构如下
        /// <list type="table">
        /// <listheader>表结构</listheader>
        /// <item>
        /// <term>表名</term>
        /// <description>Goods</description>
        /// </item>
        /// <item>
        /// <term>表字段</term>
        /// <description>Goods_No、Size</description>
        /// </item>
        /// </list>
        /// </returns>
        public DataSet GetGoodsSizeList(DataSet dsGoods)
        {
            // Batch variant: instead of one goods number it takes a DataSet whose first table
            // lists the goods and returns every size of each listed goods in one query.
            DataSet ds = null;
            StringBuilder strSql = new StringBuilder();
            Database db = DatabaseService.NewDatabase();
            // The using block disposes the connection when the query finishes or throws.
            using (DbConnection conn = db.CreateConnection())
            {
                // The connection is opened explicitly before the helper is called, because
                // DataTableToSqlTmpTable takes this open connection along with the Database.
                conn.Open();

                // Only dsGoods.Tables[0] is uploaded; the query below reads its Goods_No column,
                // so that column must exist in the passed table.
                string tmpTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsGoods.Tables[0]);

                strSql.Length = 0;
                strSql.AppendLine(@" SELECT Goods.Goods_no, DictSize.Size");
                strSql.AppendLine(@" FROM Goods INNER JOIN  ");
                strSql.AppendLine(@"       DictSize ON Goods.Size_class = DictSize.Size_Class");
                // A goods row matches if its Goods_No or its HelpRemember equals a listed value,
                // so the input table may mix goods numbers and mnemonic codes under Goods_No.
                strSql.AppendLine(@" WHERE Exists( SELECT 1 FROM [" + tmpTable + @"] WHERE Goods_No = Goods.Goods_No )");
                strSql.AppendLine(@"    OR Exists( SELECT 1 FROM [" + tmpTable + @"] WHERE Goods_No = Goods.HelpRemember )");
                // Each goods produces one row per DictSize entry in its size class, ordered by
                // goods number then DisplayIndex. For example a size class holding S, M and L with
                // DisplayIndex 1, 2, 3 yields three rows for that goods in S, M, L order.
                strSql.AppendLine(@" ORDER BY Goods.Goods_No, DictSize.DisplayIndex");

                DbCommand cmd = db.GetSqlStringCommand(strSql.ToString());

                // The result is returned as the DataSet produced by ExecuteDataSet, with the
                // default table name rather than the Goods name in the doc comment.
                ds = db.ExecuteDataSet(cmd);
            }
            return ds;
        }

        /// <summary>
        /// 获取货品的计划成本单价
        /// </summary>
        /// <param name="goodsId">货品编号</param>
        /// <returns>该货品的计划成本单价</returns>
        public decimal GetGoodsPlanCost(string goodsId)
        {
            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            // pn_GetGoodsPlanCost is called with the goods number, and the planCost column of its
            // first row is returned.
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@goodsId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsPlanCost";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@goodsId:" + goodsId + ")。");

            DataTable dataTable = dataAccess.ExecuteQueryDataTable(cmd);
            // The cost starts at 0, so no row or a DBNull planCost both return 0.
            decimal planCost = 0;
            if (dataTable.Rows.Count >= 1)
            {
                if (dataTable.Rows[0]["planCost"] != DBNull.Value)
                    planCost = Decimal.Parse(dataTable.Rows[0]["planCost"].ToString ());
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsPlanCost(goodsId:" + goodsId + ")。");
            return planCost;
        }

        /// <summary>
        /// 保存货品信息
        /// </summary>
        /// <param name="goods">Goods对象</param>
        /// <param name="goodsColor">货品的颜色信息</param>
        /// <param name="goodsLong">货品的长度信息</param>
        /// <returns></returns>
        public string SaveGoods(Goods goods, string[] goodsColor, string[] goodsLong)
        {
            /* 取出操作Goods表的模式，如果是没有变化则直接返回，否则进行相应的操作 */
            int iState = 0;
            // ObjectState picks the action code passed to the database: Added is 1, Modified is 2,
            // Deleted is 3. Unchanged and any other state return the GoodsId at once without
            // building or running any command.
            switch (goods.ObjectState)
            {
                case ObjectState.Added:
                    iState = 1;
                    break;
                case ObjectState.Modified:
                    iState = 2;
                    break;
                case ObjectState.Deleted:
                    iState = 3;
                    break;
                case ObjectState.Unchanged:
                default:
                    return goods.GoodsId;
            }

            // One DataAccess creates every parameter, and all commands are collected in cmds so
            // they can be handed to ExecuteTran together.
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            /* 创建数组列表，用于存放传给store procedure的参数 */
            System.Collections.ArrayList cmds = new System.Collections.ArrayList();

            // For a deletion the Goods row itself is removed by plain text; the colour and length
            // deletes that follow are queued for every state.
            if (iState == 3)
            {
                Dorvitec.DB.DataAccess.CommandStruct cmd;
                cmd = new Dorvitec.DB.DataAccess.CommandStruct();
                cmd.CommandText = "DELETE FROM Goods WHERE Goods_No = @Goods_No";
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters = GoodsNoParameters(dataAccess, goods.GoodsId);
                cmds.Add(cmd);
            }

            // GoodsColor and GoodsLong rows are always deleted first, so for an add or modify the
            // child lists are replaced wholesale: old rows are removed and the passed arrays are
            // inserted afterwards, never merged.
            Dorvitec.DB.DataAccess.CommandStruct cmdGoodsColor;
            cmdGoodsColor = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdGoodsColor.CommandText = "DELETE FROM GoodsColor WHERE Goods_No = @Goods_No";
            cmdGoodsColor.CommandType = System.Data.CommandType.Text;
            cmdGoodsColor.Parameters = GoodsNoParameters(dataAccess, goods.GoodsId);
            cmds.Add(cmdGoodsColor);

            Dorvitec.DB.DataAccess.CommandStruct cmdGoodsLong;
            cmdGoodsLong = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdGoodsLong.CommandText = "DELETE FROM GoodsLong WHERE Goods_No = @Goods_No";
            cmdGoodsLong.CommandType = System.Data.CommandType.Text;
            cmdGoodsLong.Parameters = GoodsNoParameters(dataAccess, goods.GoodsId);
            cmds.Add(cmdGoodsLong);

            // For Added and Modified states pn_SaveGoods receives the whole record with billState
            // 1 or 2; the procedure decides between insert and update from that value.
            if (iState != 3)
            {
                /* 构造参数列表，一共有42个输入参数 */
                IDataParameter[] prams;
                // The array size and every index must stay in step: 42 slots, numbered 0 to 41,
                // and adding a field means growing the array and adding the matching procedure
                // parameter.
                prams = new IDataParameter[42];
                prams[0] = dataAccess.AddParameter("@billState", Dorvitec.DB.DataAccess.DataType.Int);
                prams[0].Value = iState;
                prams[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[1].Value = goods.GoodsId;
                prams[2] = dataAccess.AddParameter("@Goods_Name", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[2].Value = goods.GoodsName;
                prams[3] = dataAccess.AddParameter("@HelpRemember", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[3].Value = goods.HelpRemember;
                prams[4] = dataAccess.AddParameter("@Size_Class", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[4].Value = goods.SizeClass;
                prams[5] = dataAccess.AddParameter("@Input_Date", Dorvitec.DB.DataAccess.DataType.DateTime);
                // Input_Date is assigned only when it is later than DateTime.MinValue; an unset
                // date leaves the parameter without an assigned value here.
                if (goods.InputDate > DateTime.MinValue)
                    prams[5].Value = goods.InputDate;
                prams[6] = dataAccess.AddParameter("@GoodsRemark", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[6].Value = goods.GoodsRemark;
                prams[7] = dataAccess.AddParameter("@Brand", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[7].Value = goods.Brand;
                prams[8] = dataAccess.AddParameter("@Category", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[8].Value = goods.Category;
                prams[9] = dataAccess.AddParameter("@Range", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[9].Value = goods.Range;
                prams[10] = dataAccess.AddParameter("@Pattern", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[10].Value = goods.Pattern;
                prams[11] = dataAccess.AddParameter("@Item", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[11].Value = goods.Item;
                prams[12] = dataAccess.AddParameter("@Authorisation", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[12].Value = goods.Authorisation;
                prams[13] = dataAccess.AddParameter("@Season", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[13].Value = goods.Season;
                prams[14] = dataAccess.AddParameter("@Year", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[14].Value = goods.Year;
                prams[15] = dataAccess.AddParameter("@Sex", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[15].Value = goods.Sex;
                prams[16] = dataAccess.AddParameter("@NewOld", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[16].Value = goods.NewOld;
                prams[17] = dataAccess.AddParameter("@Unit", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[17].Value = goods.Unit;
                // Material is sent even though none of the read methods above fill it except
                // GetGoodsListByFilter.
                prams[18] = dataAccess.AddParameter("@Material", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[18].Value = goods.Material;
                prams[19] = dataAccess.AddParameter("@InsideMaterial", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[19].Value = goods.InsideMaterial;
                prams[20] = dataAccess.AddParameter("@FillMaterial", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[20].Value = goods.FillMaterial;
                prams[21] = dataAccess.AddParameter("@Material1", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[21].Value = goods.Material1;
                prams[22] = dataAccess.AddParameter("@Material2", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[22].Value = goods.Material2;
                prams[23] = dataAccess.AddParameter("@Material3", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[23].Value = goods.Material3;
                prams[24] = dataAccess.AddParameter("@ManuFacturer", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[24].Value = goods.ManuFacturer;
                prams[25] = dataAccess.AddParameter("@Supply_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[25].Value = goods.Supply_no;
                prams[26] = dataAccess.AddParameter("@ProducingArea", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[26].Value = goods.ProducingArea;
                prams[27] = dataAccess.AddParameter("@SizeTypeID", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[27].Value = goods.SizeTypeID;
                prams[28] = dataAccess.AddParameter("@Reserve1", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[28].Value = goods.Reserve1;
                prams[29] = dataAccess.AddParameter("@Reserve2", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[29].Value = goods.Reserve2;
                prams[30] = dataAccess.AddParameter("@Reserve3", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[30].Value = goods.Reserve3;
                prams[31] = dataAccess.AddParameter("@Reserve4", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[31].Value = goods.Reserve4;
                prams[32] = dataAccess.AddParameter("@ExecuteStandard", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[32].Value = goods.ExecuteStandard;
                prams[33] = dataAccess.AddParameter("@UnitPrice", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[33].Value = goods.UnitPrice;
                prams[34] = dataAccess.AddParameter("@DpPrice2", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[34].Value = goods.DpPrice2;
                prams[35] = dataAccess.AddParameter("@DpPrice3", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[35].Value = goods.DpPrice3;
                prams[36] = dataAccess.AddParameter("@WholeSalePrice", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[36].Value = goods.WholeSalePrice;
                prams[37] = dataAccess.AddParameter("@BuPrice", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[37].Value = goods.BuPrice;
                prams[38] = dataAccess.AddParameter("@QiPrice", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[38].Value = goods.QiPrice;
                prams[39] = dataAccess.AddParameter("@PuPrice", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[39].Value = goods.PuPrice;
                prams[40] = dataAccess.AddParameter("@MaiPrice", Dorvitec.DB.DataAccess.DataType.Decimal);
                prams[40].Value = goods.MaiPrice;
                prams[41] = dataAccess.AddParameter("@Picture", Dorvitec.DB.DataAccess.DataType.AnsiString);
                prams[41].Value = goods.Picture;

                Dorvitec.DB.DataAccess.CommandStruct cmd;
                cmd = new Dorvitec.DB.DataAccess.CommandStruct();
                cmd.CommandText = "pn_SaveGoods";
                cmd.Parameters = prams;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmds.Add(cmd);
            }

            /* 保存颜色和长度 */
            if (iState != 3)
            {
                // For Added and Modified the goodsColor array is read, so it must not be null;
                // each element yields one INSERT. For example ["01","02"] produces two GoodsColor
                // rows for the goods.
                for (int i = 0; i < goodsColor.Length; i++)
                {
                    Dorvitec.DB.DataAccess.CommandStruct cmdGoodsColor2;
                    cmdGoodsColor2 = new Dorvitec.DB.DataAccess.CommandStruct();
                    cmdGoodsColor2.CommandText = "INSERT INTO GoodsColor(Goods_No, ColorID) VALUES(@Goods_No, @ColorID)";
                    cmdGoodsColor2.CommandType = System.Data.CommandType.Text;
                    IDataParameter[] colorPrams = new IDataParameter[2];
                    colorPrams[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
                    // A null goods id or colour id is stored as an empty string rather than NULL.
                    colorPrams[0].Value = goods.GoodsId ?? string.Empty;
                    colorPrams[1] = dataAccess.AddParameter("@ColorID", Dorvitec.DB.DataAccess.DataType.AnsiString);
                    colorPrams[1].Value = goodsColor[i] ?? string.Empty;
                    cmdGoodsColor2.Parameters = colorPrams;
                    cmds.Add(cmdGoodsColor2);
                }
            }
            if (iState != 3)
            {
                // Lengths follow the same pattern: one INSERT per element of goodsLong, which must
                // also be non-null for non-delete states, with null elements stored as empty
                // strings.
                for (int i = 0; i < goodsLong.Length; i++)
                {
                    Dorvitec.DB.DataAccess.CommandStruct cmdGoodsLong2;
                    cmdGoodsLong2 = new Dorvitec.DB.DataAccess.CommandStruct();
                    cmdGoodsLong2.CommandText = "INSERT INTO GoodsLong(Goods_No, Long) VALUES(@Goods_No, @Long)";
                    cmdGoodsLong2.CommandType = System.Data.CommandType.Text;
                    IDataParameter[] longPrams = new IDataParameter[2];
                    longPrams[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
                    longPrams[0].Value = goods.GoodsId ?? string.Empty;
                    longPrams[1] = dataAccess.AddParameter("@Long", Dorvitec.DB.DataAccess.DataType.AnsiString);
                    longPrams[1].Value = goodsLong[i] ?? string.Empty;
                    cmdGoodsLong2.Parameters = longPrams;
                    cmds.Add(cmdGoodsLong2);
                }
            }
            // The log lists every queued command text joined by commas; cmds always holds at least
            // the two child deletes, so the string is never empty when Substring(1) drops the
            // leading comma.
            if (Io.GlobalResource.IoLogDB)
            {
                String strSql = "";
                foreach (Dorvitec.DB.DataAccess.CommandStruct obj in cmds)
                    strSql += "," + obj.CommandText;
                strSql = strSql.Substring(1);
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行了多个存储过程" + strSql + "。");
            }
            // The commands run through ExecuteTran in the order queued: parent delete or save,
            // child deletes, then child inserts; for a new goods the inserts run after
            // pn_SaveGoods in this sequence.
            dataAccess.ExecuteTran(cmds);
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行SaveGoods(goods:object)。");
            // The returned id is the GoodsId held on the object; nothing is read back from the
            // database.
            return goods.GoodsId;
        }

        private static IDataParameter[] GoodsNoParameters(Dorvitec.DB.DataAccess dataAccess, string goodsId)
        {
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goodsId ?? string.Empty;
            return prams;
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. A null value stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region ParseFilter 转化为where条件
        /// <summary>
        /// Turns the filter into a string of conditions, each beginning with " AND ", so the result
        /// is either empty or starts with " AND "; GetGoodsListByFilter passes it to
        /// pn_GetGoodsList as one string parameter.
        /// </summary>
        private string ParseFilter(GoodsFilter filter)
        {
            // bef and af wrap a value as a contains-match, so Brand "ab" becomes " AND Brand like
            // '%ab%'" and matches any brand with ab inside it.
            string bef = " like '%";
            string af = "%'";
            string strwhere = "";

            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                // The user clause keeps goods whose brand has a RightBrand row for the user, or
                // all goods when the user's RightBrand rows include Brand 全部; the user number is
                // quoted through SqlText in both places.
                strwhere = strwhere + " AND (Goods_No IN (SELECT Goods_No FROM Goods g INNER JOIN RightBrand b ON g.Brand=b.Brand WHERE UserNo='" + SqlText(filter.UserNo) + "') OR (SELECT Brand FROM RightBrand WHERE UserNo='" + SqlText(filter.UserNo) + "' AND Brand='全部')='全部')";
            }
            // Null and empty strings are both treated as "no condition"; only a non-empty value
            // adds a clause, and every text field uses the same contains-match.
            if (filter.Goods_no != null)
            {
                if (!filter.Goods_no.Equals("")) strwhere = strwhere + " AND Goods_no" + bef + SqlText(filter.Goods_no) + af;
            }
            if (filter.Brand != null)
            {
                if (!filter.Brand.Equals("")) strwhere = strwhere + " AND Brand" + bef + SqlText(filter.Brand) + af;
            }
            if (filter.Category != null)
            {
                if (!filter.Category.Equals("")) strwhere = strwhere + " AND Category" + bef + SqlText(filter.Category) + af;
            }
            if (filter.Range != null)
            {
                if (!filter.Range.Equals("")) strwhere = strwhere + " AND Range" + bef + SqlText(filter.Range) + af;
            }
            if (filter.Pattern != null)
            {
                if (!filter.Pattern.Equals("")) strwhere = strwhere + " AND Pattern" + bef + SqlText(filter.Pattern) + af;
            }
            if (filter.Year != null)
            {
                if (!filter.Year.Equals("")) strwhere = strwhere + " AND Year" + bef + SqlText(filter.Year) + af;
            }
            if (filter.Season != null)
            {
                if (!filter.Season.Equals("")) strwhere = strwhere + " AND Season" + bef + SqlText(filter.Season) + af;
            }
            if (filter.Material != null)
            {
                if (!filter.Material.Equals("")) strwhere = strwhere + " AND Material" + bef + SqlText(filter.Material) + af;
            }
            if (filter.Style != null)
            {
                if (!filter.Style.Equals("")) strwhere = strwhere + " AND Style" + bef + SqlText(filter.Style) + af;
            }
            if (filter.Sex != null)
            {
                if (!filter.Sex.Equals("")) strwhere = strwhere + " AND Sex" + bef + SqlText(filter.Sex) + af;
            }
            if (filter.Item != null)
            {
                if (!filter.Item.Equals("")) strwhere = strwhere + " AND Item" + bef + SqlText(filter.Item) + af;
            }
            if (filter.Authorisation != null)
            {
                if (!filter.Authorisation.Equals("")) strwhere = strwhere + " AND Authorisation" + bef + SqlText(filter.Authorisation) + af;
            }
            if (filter.Goods_name != null)
            {
                if (!filter.Goods_name.Equals("")) strwhere = strwhere + " AND Goods_name" + bef + SqlText(filter.Goods_name) + af;
            }
            if (filter.Size_class != null)
            {
                if (!filter.Size_class.Equals("")) strwhere = strwhere + " AND Size_class" + bef + SqlText(filter.Size_class) + af;
            }
            if (filter.Unit != null)
            {
                if (!filter.Unit.Equals("")) strwhere = strwhere + " AND Unit" + bef + SqlText(filter.Unit) + af;
            }
            if (filter.NewOld != null)
            {
                if (!filter.NewOld.Equals("")) strwhere = strwhere + " AND NewOld" + bef + SqlText(filter.NewOld) + af;
            }
            if (filter.Picture != null)
            {
                if (!filter.Picture.Equals("")) strwhere = strwhere + " AND Picture" + bef + SqlText(filter.Picture) + af;
            }
            if (filter.ProducingArea != null)
            {
                if (!filter.ProducingArea.Equals("")) strwhere = strwhere + " AND ProducingArea" + bef + SqlText(filter.ProducingArea) + af;
            }
            if (filter.ExecuteStandard != null)
            {
                if (!filter.ExecuteStandard.Equals("")) strwhere = strwhere + " AND ExecuteStandard" + bef + SqlText(filter.ExecuteStandard) + af;
            }
            if (filter.Material1 != null)
            {
                if (!filter.Material1.Equals("")) strwhere = strwhere + " AND Material1" + bef + SqlText(filter.Material1) + af;
            }
            if (filter.Material2 != null)
            {
                if (!filter.Material2.Equals("")) strwhere = strwhere + " AND Material2" + bef + SqlText(filter.Material2) + af;
            }
            if (filter.Material3 != null)
            {
                if (!filter.Material3.Equals("")) strwhere = strwhere + " AND Material3" + bef + SqlText(filter.Material3) + af;
            }
            if (filter.InsideMaterial != null)
            {
                if (!filter.InsideMaterial.Equals("")) strwhere = strwhere + " AND InsideMaterial" + bef + SqlText(filter.InsideMaterial) + af;
            }
            if (filter.FillMaterial != null)
            {
                if (!filter.FillMaterial.Equals("")) strwhere = strwhere + " AND FillMaterial" + bef + SqlText(filter.FillMaterial) + af;
            }
            if (filter.Reserve1 != null)
            {
                if (!filter.Reserve1.Equals("")) strwhere = strwhere + " AND Reserve1" + bef + SqlText(filter.Reserve1) + af;
            }
            if (filter.Reserve2 != null)
            {
                if (!filter.Reserve2.Equals("")) strwhere = strwhere + " AND Reserve2" + bef + SqlText(filter.Reserve2) + af;
            }
            if (filter.Reserve3 != null)
            {
                if (!filter.Reserve3.Equals("")) strwhere = strwhere + " AND Reserve3" + bef + SqlText(filter.Reserve3) + af;
            }
            if (filter.Reserve4 != null)
            {
                if (!filter.Reserve4.Equals("")) strwhere = strwhere + " AND Reserve4" + bef + SqlText(filter.Reserve4) + af;
            }
            if (filter.ManuFacturer != null)
            {
                if (!filter.ManuFacturer.Equals("")) strwhere = strwhere + " AND ManuFacturer" + bef + SqlText(filter.ManuFacturer) + af;
            }
            if (filter.Supply_No != null)
            {
                if (!filter.Supply_No.Equals("")) strwhere = strwhere + " AND Supply_No" + bef + SqlText(filter.Supply_No) + af;
            }
            if (filter.GoodsRemark != null)
            {
                if (!filter.GoodsRemark.Equals("")) strwhere = strwhere + " AND GoodsRemark" + bef + SqlText(filter.GoodsRemark) + af;
            }
            if (filter.HelpRemember != null)
            {
                if (!filter.HelpRemember.Equals("")) strwhere = strwhere + " AND HelpRemember" + bef + SqlText(filter.HelpRemember) + af;
            }
            if (filter.SizeTypeID != null)
            {
                if (!filter.SizeTypeID.Equals("")) strwhere = strwhere + " AND SizeTypeID" + bef + SqlText(filter.SizeTypeID) + af;
            }
            // BoolState.All leaves ShutOut unfiltered. A null ShutOut column counts as 0.
            if (filter.ShutOut != BoolState.All)
            {
                // TrueValue filters to ShutOut 1; any other non-All value filters to 0.
                strwhere = strwhere + " AND IsNull(ShutOut,0)= " + ((filter.ShutOut == BoolState.TrueValue) ? "1" : "0");
            }
            // Numeric filters are exact equality and zero means "not filtered", so a filter for a
            // price of exactly 0 cannot be expressed; the decimal is written with ToString in the
            // current culture.
            if (filter.UnitPrice != 0) strwhere = strwhere + " AND UnitPrice=" + filter.UnitPrice.ToString();
            if (filter.DpPrice2 != 0) strwhere = strwhere + " AND DpPrice2=" + filter.DpPrice2.ToString();
            if (filter.DpPrice3 != 0) strwhere = strwhere + " AND DpPrice3=" + filter.DpPrice3.ToString();
            if (filter.DpPrice4 != 0) strwhere = strwhere + " AND DpPrice4=" + filter.DpPrice4.ToString();
            if (filter.DpPrice5 != 0) strwhere = strwhere + " AND DpPrice5=" + filter.DpPrice5.ToString();
            if (filter.DpPrice6 != 0) strwhere = strwhere + " AND DpPrice6=" + filter.DpPrice6.ToString();

            return strwhere;
        }
        #endregion

        /// <summary>
        /// 根据指定的条件获取符合该指定条件的货品
        /// </summary>
        /// <param name="filter">条件对象,格式如下:
        /// <c>userNo = 用户编码</c>
        /// <c>Goods_no = 货号</c>
        /// <c>Brand = 品牌</c>
        /// <c>Category = 类型(类别)</c>
        /// <c>Range = 系列</c>
        /// <c>Pattern = 款式</c>
        /// <c>Year = 年份</c>
        /// <c>Season = 季节</c>
        /// <c>Material = 材质</c>
        /// <c>Style = 风格</c>
        /// <c>Sex = 性别</c>
        /// <c>Item = 项目</c>
        /// <c>Authorisation = 授权状态</c>
        /// <c>Goods_name = 品名</c>
        /// <c>Size_class = 尺码组</c>
        /// <c>Unit = 单位</c>
        /// <c>NewOld = 新旧级别 </c>
        /// <c>Picture = 图片</c>
        /// <c>ProducingArea = 产地</c>
        /// <c>ExecuteStandard =  执行标准</c>
        /// <c>Material1 = 底料</c>
        /// <c>Material2 = 面料</c>
        /// <c>Material3 = 钓料</c>
        /// <c>InsideMaterial = 袖里料</c>
        /// <c>FillMaterial = 填充料</c>
        /// <c>Reserve1 = 扩展字段1</c>
        /// <c>Reserve2 = 扩展字段2</c>
        /// <c>Reserve3 = 扩展字段3</c>
        /// <c>Reserve4 = 扩展字段4</c>
        /// <c>ManuFacturer = 厂家</c>
        /// <c>Supply_No = 供应商</c>
        /// <c>GoodsRemark = 备注</c>
        /// <c>HelpRemember = 助记码</c>
        /// <c>SizeTypeID = 尺码大类</c>                                  
        /// <c>ShutOut = 盘点关闭(TrueValue:盘点关闭, FalseValue:正常)</c>
        /// <c>UnitPrice = 零售价</c>
        /// <c>DpPrice2 = 经销价1</c>
        /// <c>DpPrice3 = 经销价2</c>
        /// <c>DpPrice4 = 经销价3</c>
        /// <c>DpPrice5 = 经销价4</c>
        /// <c>DpPrice6 = 经销价5</c>
        /// </param>
        /// <returns>
        /// 表示多个Goods对象的数组
        /// </returns>
        public Goods[] GetGoodsListByFilter(GoodsFilter filter)
        {
            // The result starts as an empty array, so unlike the other list methods this one
            // returns an empty array rather than null when nothing matches.
            Goods[] goodsList = new Goods[0];

            /* 取出相应的参数，存放在params数组中 */
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@filter", Dorvitec.DB.DataAccess.DataType.AnsiString);
            // The whole WHERE fragment travels as one ANSI string parameter; how pn_GetGoodsList
            // applies it is decided inside the procedure.
            prams[0].Value = ParseFilter(filter);

            /* 执行存储过程 */
            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsList";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            // The log names the procedure but not the filter text.
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "()。");

            DataTable dt = dataAccess.ExecuteQueryDataTable(cmd);
            /* 如果所返回的数据集合不为0，则把返回的数据存放 */
            if (dt.Rows.Count >= 1)
            {
                /* 把结果集内容存放到goodsList中 */
                goodsList = new Goods[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    goodsList[i] = new Goods();

                    // Every returned row becomes one Goods in table order; only the columns listed
                    // here are copied, so fields such as Supply_no stay at their defaults.
                    goodsList[i].GoodsId = dt.Rows[i]["Goods_no"].ToString();
                    goodsList[i].Brand = dt.Rows[i]["Brand"].ToString();
                    goodsList[i].Category = dt.Rows[i]["Category"].ToString();
                    goodsList[i].Range = dt.Rows[i]["Range"].ToString();
                    goodsList[i].Pattern = dt.Rows[i]["Pattern"].ToString();
                    goodsList[i].Year = dt.Rows[i]["Year"].ToString();
                    goodsList[i].Season = dt.Rows[i]["Season"].ToString();
                    goodsList[i].Material = dt.Rows[i]["Material"].ToString();
                    goodsList[i].Style = dt.Rows[i]["Style"].ToString();
                    goodsList[i].Sex = dt.Rows[i]["Sex"].ToString();
                    goodsList[i].Item = dt.Rows[i]["Item"].ToString();
                    goodsList[i].Authorisation = dt.Rows[i]["Authorisation"].ToString();
                    goodsList[i].GoodsName = dt.Rows[i]["Goods_name"].ToString();
                    goodsList[i].SizeClass = dt.Rows[i]["Size_class"].ToString();
                    goodsList[i].Unit = dt.Rows[i]["Unit"].ToString();
                    goodsList[i].NewOld = dt.Rows[i]["NewOld"].ToString();
                    // Prices here go through Common.ToDecimal on the column text instead of the
                    // DBNull checks and Decimal.Parse used elsewhere.
                    goodsList[i].UnitPrice = Common.ToDecimal(dt.Rows[i]["UnitPrice"].ToString());
                    goodsList[i].Picture = dt.Rows[i]["Picture"].ToString();
                    // Input_Date is skipped when the item is null or its text is empty;
                    // DBNull.ToString gives an empty string, so a database null is skipped too.
                    if (dt.Rows[i]["Input_Date"] != null && dt.Rows[i]["Input_Date"].ToString() != "")
                    {
                        DateTime inputDate = goodsList[i].InputDate;
                        DateTime.TryParse(dt.Rows[i]["Input_Date"].ToString(), out inputDate);
                        goodsList[i].InputDate = inputDate;
                    }
                    goodsList[i].ProducingArea = dt.Rows[i]["ProducingArea"].ToString();
                    goodsList[i].ExecuteStandard = dt.Rows[i]["ExecuteStandard"].ToString();
                    goodsList[i].Material1 = dt.Rows[i]["Material1"].ToString();
                    goodsList[i].Material2 = dt.Rows[i]["Material2"].ToString();
                    goodsList[i].Material3 = dt.Rows[i]["Material3"].ToString();
                    goodsList[i].InsideMaterial = dt.Rows[i]["InsideMaterial"].ToString();
                    goodsList[i].FillMaterial = dt.Rows[i]["FillMaterial"].ToString();
                    goodsList[i].Reserve1 = dt.Rows[i]["Reserve1"].ToString();
                    goodsList[i].Reserve2 = dt.Rows[i]["Reserve2"].ToString();
                    goodsList[i].Reserve3 = dt.Rows[i]["Reserve3"].ToString();
                    goodsList[i].Reserve4 = dt.Rows[i]["Reserve4"].ToString();
                    goodsList[i].ManuFacturer = dt.Rows[i]["ManuFacturer"].ToString();
                    goodsList[i].WholeSalePrice = Common.ToDecimal(dt.Rows[i]["WholeSalePrice"].ToString());
                    goodsList[i].GoodsRemark = dt.Rows[i]["GoodsRemark"].ToString();
                    goodsList[i].HelpRemember = dt.Rows[i]["HelpRemember"].ToString();
                    goodsList[i].SizeTypeID = dt.Rows[i]["SizeTypeID"].ToString();
                    goodsList[i].DpPrice2 = Common.ToDecimal(dt.Rows[i]["DpPrice2"].ToString());
                    goodsList[i].DpPrice3 = Common.ToDecimal(dt.Rows[i]["DpPrice3"].ToString());
                    goodsList[i].BuPrice = Common.ToDecimal(dt.Rows[i]["BuPrice"].ToString());
                    goodsList[i].QiPrice = Common.ToDecimal(dt.Rows[i]["QiPrice"].ToString());
                    goodsList[i].PuPrice = Common.ToDecimal(dt.Rows[i]["PuPrice"].ToString());
                    goodsList[i].MaiPrice = Common.ToDecimal(dt.Rows[i]["MaiPrice"].ToString());
                }
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoodsListByFilter()。");

            return goodsList;
        }

        /// <summary>
        /// 判断一个助记符ID是否存在，不区分大小写。
        /// </summary>
        /// <param name="helpRemember">具体的助记符ID</param>
        /// <returns>
        /// 如果助记符在Goods表中存在，则返回该助记符，否则返回空字符串。
        /// </returns>
        public string ExistsHelpRemember(string helpRemember)
        {
            // A value that is empty or only whitespace returns "" without querying.
            if (helpRemember.Trim().Equals("")) return "";

            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            IDataParameter[] prams = new IDataParameter[1];
            prams[0] = dataAccess.AddParameter("@p1", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = helpRemember;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            // Exact equality on helpRemember; whether case is ignored depends on the database
            // column's collation, not on this code.
            cmd.CommandText = "SELECT helpRemember FROM Goods WHERE helpRemember = @p1";
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程ExistsHelpRemember()。");

            object result = dataAccess.ExecuteScalar(cmd);
            // The first matching value is returned as stored, which may differ in letter case from
            // the input; no row gives "".
            string returnHelpRemember = result == null ? "" : result.ToString();
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行ExistsHelpRemember()。");
            return returnHelpRemember;
        }

        /// <summary>
        /// Looks up the FieldName that DictSize assigns to the given size within the goods' size
        /// class, joining Goods to DictSize on Size_Class.
        /// </summary>
        public string GetSizeFieldName(string goods_No, string size)
        {
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = dataAccess.AddParameter("@p1", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = goods_No;
            prams[1] = dataAccess.AddParameter("@p2", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = size;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            // IsNull turns a NULL FieldName into an empty string, so a matching row with no field
            // name returns "".
            cmd.CommandText = "Select IsNull(FieldName,'') FieldName From Goods G " +
                " Inner Join DictSize S On G.Size_Class=S.Size_Class Where Goods_No=@p1 And Size=@p2 ";
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters = prams;

            return dataAccess.ExecuteScalar(cmd).ToString();
        }

        /// <summary>
        /// 根据下载时间戳获取相应主档数据集
        /// </summary>
        /// <param name="timestamp">下载时间戳</param>
        /// <returns>数据集，包含Goods、GoodsColor、DictGoodsColor、GoodsLong表</returns>
        /// <remarks>
        /// 根据系统配置DownloadRecordCount来决定数据集的记录条数，默认为5000
        /// </remarks>
        public DataSet GetGoodsDataSetByTimestamp(long timestamp)
        {
            // At most 5000 Goods rows are staged per call unless the DownloadRecordCount option
            // holds a parseable number, which then replaces the limit.
            int topNum = 5000;
            GenericBusiness genericBusiness = new GenericBusiness();
            string downloadRecordCount = genericBusiness.GetOptions("DownloadRecordCount");
            if (!string.IsNullOrEmpty(downloadRecordCount)) int.TryParse(downloadRecordCount, out topNum);

            // Whether Goods has an UpdateTimeStamp column decides the query shape: with it, only
            // rows newer than timestamp are taken oldest first and the stamp is also returned as a
            // BIGINT; without it, TOP rows are taken with no timestamp filter.
            bool isExistUpdateTimeStamp = genericBusiness.IsExistColumn("Goods", "UpdateTimeStamp");

            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            try
            {
                // ManualConnection with one opened Connection keeps every command of this call on
                // the same session, so the temporary table created by SELECT INTO is still there
                // for the follow-up queries.
                dataAccess.ManualConnection = true;
                dataAccess.Connection = dataAccess.NewConnection();

                dataAccess.Connection.Open();

                // The name is ## followed by a GUID in N format (32 hex digits without hyphens),
                // giving a global temporary table whose name differs on each call.
                string tmpTableId = "##" + Guid.NewGuid().ToString("N");
                int recordRows = 0;
                StringBuilder strSql = new StringBuilder();
                strSql.AppendFormat(@"SELECT TOP {0}", topNum);
                strSql.AppendLine();
                // 去掉字符串两边的空字符
                strSql.AppendLine(@"UPPER(RTRIM(LTRIM(Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(Brand))) Brand");
                strSql.AppendLine(@",Category,Range,Pattern,[Year],[Season],[Material],Style,Sex,Item,Authorisation");
                strSql.AppendLine(@",Goods_Name,UPPER(RTRIM(LTRIM(Size_Class))) Size_Class,Unit,NewOld,UnitPrice,Picture,Input_Date,ProducingArea");
                strSql.AppendLine(@",ExecuteStandard,Material1,Material2,Material3,InsideMaterial,FillMaterial");
                strSql.AppendLine(@",Reserve1,Reserve2,Reserve3,Reserve4,ManuFacturer,Supply_No,WholeSalePrice");
                strSql.AppendLine(@",GoodsRemark,UPPER(RTRIM(LTRIM(HelpRemember))) HelpRemember");
                strSql.AppendLine(@",SizeTypeID,DpPrice2, DpPrice3,DpPrice4,DpPrice5,DpPrice6,DpPrice7");
                strSql.AppendLine(@",DpPrice8,DpPrice9,DpPrice10,DpPrice11,DpPrice12,BuPrice,QiPrice,PuPrice");
                // CAST(UpdateTimeStamp AS BIGINT) exposes the stamp as a number under the extra
                // column _UpdateTimeStamp, comparable with the long timestamp argument.
                strSql.AppendLine(@",MaiPrice,ShutOut,TaxRate" + (isExistUpdateTimeStamp ? ",UpdateTimestamp, CAST(UpdateTimeStamp AS BIGINT) _UpdateTimeStamp" : ""));
                strSql.AppendLine(@",XingZhi,Category2,Designer,GoodsDate,EstimatedDeliveryDate,Definition1,Definition2,Definition3");
                strSql.AppendLine(@",Definition4,Definition5,Definition6,Definition7,Definition8");
                strSql.AppendFormat(@"INTO [{0}] FROM Goods", tmpTableId);
                strSql.AppendLine();
                if (isExistUpdateTimeStamp)
                {
                    // The timestamp is formatted into the SQL text; being a long, it can only
                    // contribute digits and a minus sign.
                    strSql.AppendFormat("WHERE CAST(UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                    strSql.AppendLine("ORDER BY UpdateTimeStamp");
                }
                Dorvitec.DB.DataAccess.CommandStruct cmd;
                cmd = new Dorvitec.DB.DataAccess.CommandStruct();
                cmd.CommandText = strSql.ToString();
                cmd.CommandType = System.Data.CommandType.Text;
                // ExecuteNonQuery returns the number of rows SELECT INTO copied, which decides
                // between the full and the empty second query.
                recordRows = dataAccess.ExecuteNonQuery(cmd);

                string strSql2;
                // With staged rows, four SELECTs return the staged goods and the GoodsColor,
                // DictGoodsColor and GoodsLong rows joined to them by Goods_No.
                if (recordRows >= 1)
                {
                    System.Text.StringBuilder strSql3 = new System.Text.StringBuilder();
                    strSql3.AppendFormat(@"SELECT * FROM [{0}]", tmpTableId); // goods表
                    strSql3.AppendLine();
                    strSql3.AppendLine(@"SELECT UPPER(RTRIM(LTRIM(clr.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(clr.ColorID))) ColorID");
                    strSql3.AppendLine(@"FROM GoodsColor clr"); // goodsColor表
                    // The join compares the raw child Goods_No with the trimmed, upper-cased
                    // staged Goods_No, so matching relies on how the database compares those
                    // strings.
                    strSql3.AppendFormat(@"INNER JOIN [{0}] g ON clr.Goods_No=g.Goods_No", tmpTableId);
                    strSql3.AppendLine();
                    strSql3.AppendLine(@"SELECT UPPER(RTRIM(LTRIM(clr.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(clr.ColorID))) ColorID,clr.Color");
                    strSql3.AppendLine(@"FROM DictGoodsColor clr"); // dictGoodsColor表
                    strSql3.AppendFormat(@"INNER JOIN [{0}] g ON clr.Goods_No=g.Goods_No", tmpTableId);
                    strSql3.AppendLine();
                    strSql3.AppendLine(@"SELECT UPPER(RTRIM(LTRIM(gl.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(gl.Long))) Long");
                    strSql3.AppendLine(@"FROM GoodsLong gl"); // goodsLong表
                    strSql3.AppendFormat(@"INNER JOIN [{0}] g ON gl.Goods_No=g.Goods_No", tmpTableId);
                    strSql2 = strSql3.ToString();
                }
                else
                {
                    // 表为空
                    strSql2 = string.Format(@"SELECT TOP 0 * FROM [{0}]
                                                     SELECT TOP 0 clr.Goods_No,clr.ColorID FROM GoodsColor clr
                                                     SELECT TOP 0 clr.Goods_No,clr.ColorID,clr.Color FROM DictGoodsColor clr
                                                     SELECT TOP 0 gl.Goods_No,gl.Long FROM GoodsLong gl
                        ", tmpTableId);
                }

                // The four result sets are renamed strictly by position, so the order of the
                // SELECT statements above must match the names Goods, GoodsColor, DictGoodsColor
                // and GoodsLong.
                DataSet ds = dataAccess.ExecuteQueryDataSet(strSql2);
                ds.Tables[0].TableName = @"Goods";
                ds.Tables[1].TableName = @"GoodsColor";
                ds.Tables[2].TableName = @"DictGoodsColor";
                ds.Tables[3].TableName = @"GoodsLong";

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed and ManualConnection reset in every outcome, returning
                // the DataAccess to its per-command connection mode.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        /// <summary>
        /// 根据下载时间戳获取相应主档数据集
        /// </summary>
        /// <param name="brand">下载品牌</param>
        /// <param name="timestamp">下载时间戳</param>
        /// <returns>数据集，包含Goods、GoodsColor、DictGoodsColor、GoodsLong表</returns>
        /// <remarks>
        /// 系统配置DownloadRecordCount记录依次下载的总记录条数
        /// </remarks>
        public DataSet GetGoodsDataSetByTimestamp(string brand, long timestamp)
        {
            // Brand-scoped download: counts changed rows first, then stages up to topNum of them
            // into a temporary table and returns goods, child tables and a per-brand UpdateTime
            // summary, all on one open connection.
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                long iRowCount = 0; //纪录条数
                string strSql = string.Empty;

                //获取当次下载记录总数
                strSql = string.Format("SELECT COUNT(0) FROM Goods WHERE Brand=@Brand AND CAST(UpdateTimeStamp AS BIGINT)>{0}", timestamp);
                DataSet rdst;
                DbCommand cmdAS = db.GetSqlStringCommand(strSql);
                db.AddInParameter(cmdAS, "Brand", DbType.AnsiString, brand);
                cmdAS.Connection = conn;
                iRowCount = ConvertService.ConvertToInt64(db.ExecuteScalar(cmdAS));
                // With no changed rows, empty TOP 0 result sets are returned: the Goods one
                // carries an extra _UpdateTimeStamp column of 0 so its layout matches the staged
                // table on the other path. Only four tables are named in this case.
                if (iRowCount < 1)
                {
                    strSql = string.Format(@"SELECT TOP 0 *,0 _UpdateTimeStamp FROM Goods
                                                     SELECT TOP 0 clr.Goods_No,clr.ColorID FROM GoodsColor clr
                                                     SELECT TOP 0 clr.Goods_No,clr.ColorID,clr.Color FROM DictGoodsColor clr
                                                     SELECT TOP 0 gl.Goods_No,gl.Long FROM GoodsLong gl
                        ");
                    DbCommand cmdAS2 = db.GetSqlStringCommand(strSql);
                    cmdAS2.Connection = conn;
                    rdst = db.ExecuteDataSet(cmdAS2);
                    rdst.Tables[0].TableName = "Goods";
                    rdst.Tables[1].TableName = "GoodsColor";
                    rdst.Tables[2].TableName = "DictGoodsColor";
                    rdst.Tables[3].TableName = "GoodsLong";
                    return rdst;
                }
                else
                {
                    int topNum = 5000;
                    GenericBusiness genericBusiness = new GenericBusiness();
                    string downloadRecordCount = genericBusiness.GetOptions("DownloadRecordCount");
                    if (!string.IsNullOrEmpty(downloadRecordCount)) int.TryParse(downloadRecordCount, out topNum);

                    // 去掉品牌左边空格
                    StringBuilder strSqlTrimSb = new StringBuilder();
                    strSqlTrimSb.Clear();
                    // This UPDATE rewrites stored Goods data before selection: a Brand with
                    // leading spaces is saved without them. LEN ignores trailing spaces, so the
                    // condition holds exactly when leading spaces exist; for example '  AB' has
                    // LEN 4 against 2 after LTRIM.
                    strSqlTrimSb.AppendLine("UPDATE Goods SET Brand = LTRIM(Brand) ");
                    strSqlTrimSb.AppendLine("WHERE LEN(Brand) > LEN(LTRIM(Brand))");
                    DbCommand dbTrimCmd = db.GetSqlStringCommand(strSqlTrimSb.ToString());
                    dbTrimCmd.Connection = conn;
                    dbTrimCmd.ExecuteNonQuery();

                    string tmpTableId = DatabaseService.NewTempTableName();
                    // Staging takes the oldest changes first because of ORDER BY UpdateTimeStamp,
                    // up to topNum rows, with keys trimmed and upper-cased and Pattern, Year, Sex,
                    // Unit and NewOld trimmed.
                    strSql = string.Format(@"SELECT TOP {0} UPPER(RTRIM(LTRIM(Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(Brand))) Brand,
                                                Category,Range,RTRIM(LTRIM(Pattern)) Pattern,RTRIM(LTRIM([Year])) [Year],[Season],
                                                [Material],Style,RTRIM(LTRIM(Sex)) Sex,Item,Authorisation,Goods_Name,
                                                UPPER(RTRIM(LTRIM(Size_Class))) Size_Class,RTRIM(LTRIM(Unit)) Unit,RTRIM(LTRIM(NewOld)) NewOld,
                                                UnitPrice,Picture,Input_Date,ProducingArea,ExecuteStandard,Material1,Material2,Material3,
                                                InsideMaterial,FillMaterial,Reserve1,Reserve2,Reserve3,Reserve4,ManuFacturer,Supply_No,WholeSalePrice,
                                                GoodsRemark,UPPER(RTRIM(LTRIM(HelpRemember))) HelpRemember,SizeTypeID,DpPrice2, DpPrice3,DpPrice4,
                                                DpPrice5,DpPrice6,DpPrice7,DpPrice8,DpPrice9,DpPrice10,DpPrice11,DpPrice12,BuPrice,QiPrice,PuPrice,
                                                XingZhi,Category2,Designer,GoodsDate,EstimatedDeliveryDate,Definition1,Definition2,Definition3,
                                                Definition4,Definition5,Definition6,Definition7,Definition8,
                                                MaiPrice,ShutOut,TaxRate,UpdateTimestamp,CAST(UpdateTimeStamp AS BIGINT) _UpdateTimeStamp,Property,UpdateTime
                                            INTO [{1}] FROM Goods
                                            WHERE Brand=@Brand AND CAST(UpdateTimeStamp AS BIGINT)>{2}
                                            ORDER BY UpdateTimeStamp
                            ", topNum, tmpTableId, timestamp);
                    DbCommand cmdAD = db.GetSqlStringCommand(strSql);
                    db.AddInParameter(cmdAD, "Brand", DbType.AnsiString, brand);
                    cmdAD.Connection = conn;
                    cmdAD.ExecuteNonQuery();

                    // 创建 Goods_No 索引
                    strSql = string.Format(@"CREATE INDEX [K_Id] ON [{0}]([Goods_No] ASC)", tmpTableId);
                    DbCommand cmdIdx = db.GetSqlStringCommand(strSql);
                    cmdIdx.Connection = conn;
                    cmdIdx.ExecuteNonQuery();

                    // Five result sets are returned: the staged goods, the three child tables
                    // filtered by EXISTS on Goods_No, and one row per brand with the latest
                    // UpdateTime under the column name Key.
                    strSql = string.Format(@"SELECT TOP {0} * FROM [{1}]
                                              SELECT UPPER(RTRIM(LTRIM(clr.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(clr.ColorID))) ColorID
                                              FROM GoodsColor clr
                                              WHERE EXISTS(SELECT 1 FROM [{1}] WHERE Goods_No=clr.Goods_No)
                                              SELECT UPPER(RTRIM(LTRIM(clr.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(clr.ColorID))) ColorID,clr.Color
                                              FROM DictGoodsColor clr
                                              WHERE EXISTS(SELECT 1 FROM [{1}] WHERE Goods_No=clr.Goods_No)
                                              SELECT UPPER(RTRIM(LTRIM(gl.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(gl.Long))) Long
                                              FROM GoodsLong gl
                                              WHERE EXISTS(SELECT 1 FROM [{1}] WHERE Goods_No=gl.Goods_No)
                                              SELECT Brand AS [Key], MAX(UpdateTime) AS UpdateTime FROM [{1}] Group By Brand
                                                
                            ", topNum, tmpTableId);
                    DbCommand cmdDSet = db.GetSqlStringCommand(strSql);
                    cmdDSet.Connection = conn;
                    rdst = db.ExecuteDataSet(cmdDSet);
                    // Tables are renamed by position; the fifth set becomes UpdateTimeList on this
                    // path.
                    rdst.Tables[0].TableName = "Goods";
                    rdst.Tables[1].TableName = "GoodsColor";
                    rdst.Tables[2].TableName = "DictGoodsColor";
                    rdst.Tables[3].TableName = "GoodsLong";
                    if (iRowCount >= 1)
                        rdst.Tables[4].TableName = "UpdateTimeList";
                    return rdst;
                }
            }
        }

        /// <summary>
        /// 根据下载时间戳获取相应主档数据集
        /// </summary>
        /// <param name="dsUpdateTimeList">时间戳列表数据集</param>
        /// <param name="isDownAllBrand">强制下载所有品牌</param>
        /// <param name="customerID">客户ID，强制下载客户品牌使用</param>
        /// <param name="userNo">用户ID</param>
        /// <returns>数据集，包含Goods、GoodsColor、DictGoodsColor、GoodsLong表</returns>
        /// <remarks>
        /// 根据系统配置DownloadRecordCount来决定每个品牌下载的记录条数，默认为5000
        /// </remarks>
        public DataSet GetGoodsDataSetByCustomerBrandTimestamp(DataSet dsUpdateTimeList, bool isDownAllBrand, string customerID, string userNo)
        {
            // Multi-brand download driven by per-brand watermarks: the caller's list says, for
            // each brand Key, the last UpdateTimeStamp it already has, and only newer rows are
            // staged and returned.
            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                // 去掉品牌左边和右边空格
                StringBuilder strTrimSb = new StringBuilder();
                strTrimSb.Clear();
                // Both UPDATEs rewrite stored Goods rows, stripping spaces from Brand before the
                // brand join below compares Brand with the uploaded keys.
                strTrimSb.AppendLine("UPDATE Goods SET Brand = LTRIM(Brand) ");
                strTrimSb.AppendLine("WHERE LEN(Brand) > LEN(LTRIM(Brand))");
                strTrimSb.AppendLine("");
                strTrimSb.AppendLine("UPDATE Goods SET Brand = RTRIM(Brand) ");
                strTrimSb.AppendLine("WHERE LEN(Brand) > LEN(RTRIM(Brand))");
                DbCommand dbTrimCmd = db.GetSqlStringCommand(strTrimSb.ToString());
                dbTrimCmd.Connection = conn;
                dbTrimCmd.ExecuteNonQuery();

                // The first table of dsUpdateTimeList is uploaded; the staging query reads its Key
                // and UpdateTimeStamp columns, so the table must carry both.
                string tmpTableId = DatabaseService.DataTableToSqlTmpTable(db, conn, dsUpdateTimeList.Tables[0]);

                DataSet rdst = null;

                int topNum = 5000;
                GenericBusiness genericBusiness = new GenericBusiness();
                string downloadRecordCount = genericBusiness.GetOptions("DownloadRecordCount");
                // The option only replaces the default limit when it is present and parses.
                if (!string.IsNullOrEmpty(downloadRecordCount)) int.TryParse(downloadRecordCount, out topNum);

                // 查询客户是否有限制品牌，满足条件后只下载限制品牌的数据
                DataSet dsCustBrand = genericBusiness.GetBrandByCustomer(customerID);
                bool isExistCustBrand = false;
                if (dsCustBrand != null && dsCustBrand.Tables.Count > 0 && dsCustBrand.Tables[0].Rows.Count > 0)
                    isExistCustBrand = true;

                var tempTableName = DatabaseService.NewTempTableName();

                // The restriction is added only when the caller does not force all brands and the
                // customer has brand rows; & on two bools evaluates both sides but gives the same
                // result as && here.
                var sqlExistsBrand = !isDownAllBrand &(isExistCustBrand)
                    ? " AND EXISTS(SELECT 1 FROM CustBrand CB WHERE A.Brand = CB.Brand AND CB.Customer_ID = @Customer_ID)"
                    : "";

                // 创建临时表，保存情况最多5000 ，保存goods数据
                var strSql = string.Format(@"SELECT TOP {3} UPPER(RTRIM(LTRIM(Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(a.Brand))) Brand,
                                                Category,Range,RTRIM(LTRIM(Pattern)) Pattern,RTRIM(LTRIM([Year])) [Year],[Season],
                                                [Material],Style,RTRIM(LTRIM(Sex)) Sex,Item,Authorisation,Goods_Name,
                                                UPPER(RTRIM(LTRIM(Size_Class))) Size_Class,RTRIM(LTRIM(Unit)) Unit,RTRIM(LTRIM(NewOld)) NewOld,
                                                UnitPrice,Picture,Input_Date,ProducingArea,ExecuteStandard,Material1,Material2,Material3,
                                                InsideMaterial,FillMaterial,Reserve1,Reserve2,Reserve3,Reserve4,ManuFacturer,Supply_No,WholeSalePrice,
                                                GoodsRemark,UPPER(RTRIM(LTRIM(HelpRemember))) HelpRemember,SizeTypeID,DpPrice2, DpPrice3,DpPrice4,
                                                DpPrice5,DpPrice6,DpPrice7,DpPrice8,DpPrice9,DpPrice10,DpPrice11,DpPrice12,BuPrice,QiPrice,PuPrice,
                                                MaiPrice,ShutOut,TaxRate,a.UpdateTimestamp,CAST(a.UpdateTimeStamp AS BIGINT) _UpdateTimeStamp,Property,XingZhi,Category2,Designer,GoodsDate,EstimatedDeliveryDate,
                                                Definition1,Definition2,Definition3,Definition4,Definition5,Definition6,Definition7,Definition8
                                                INTO [{0}] FROM Goods a
                                                LEFT JOIN {2} c ON ISNULL(a.Brand, '') = ISNULL(c.[Key], '')
                                                WHERE CAST(a.UpdateTimeStamp AS BIGINT) > IsNull(c.UpdateTimeStamp, 0)
                                                {1}
                                                ORDER BY a.UpdateTimeStamp
                            ", tempTableName, sqlExistsBrand, tmpTableId, topNum);
                var cmd = db.GetSqlStringCommand(strSql);
                // Customer_ID is bound every time; the query only uses it when the restriction
                // clause was appended.
                db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customerID);
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();

                // 创建 Goods_No 索引
                strSql = string.Format(@"CREATE INDEX [K_Id] ON [{0}]([Goods_No] ASC)", tempTableName);
                DbCommand cmdIdx = db.GetSqlStringCommand(strSql);
                cmdIdx.Connection = conn;
                cmdIdx.ExecuteNonQuery();

                // The fifth set groups staged rows by brand, using '' for NULL, and reports the
                // highest _UpdateTimeStamp per brand under Key and UpdateTimeStamp, the same
                // column names read from the uploaded table.
                strSql = string.Format(@"SELECT * FROM [{0}]
                                              SELECT UPPER(RTRIM(LTRIM(clr.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(clr.ColorID))) ColorID
                                              FROM GoodsColor clr
                                              WHERE EXISTS(SELECT 1 FROM [{0}] WHERE Goods_No=clr.Goods_No)
                                              SELECT UPPER(RTRIM(LTRIM(clr.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(clr.ColorID))) ColorID,clr.Color
                                              FROM DictGoodsColor clr
                                              WHERE EXISTS(SELECT 1 FROM [{0}] WHERE Goods_No=clr.Goods_No)
                                              SELECT UPPER(RTRIM(LTRIM(gl.Goods_No))) Goods_No,UPPER(RTRIM(LTRIM(gl.Long))) Long
                                              FROM GoodsLong gl
                                              WHERE EXISTS(SELECT 1 FROM [{0}] WHERE Goods_No=gl.Goods_No)
                                              SELECT ISNULL(Brand, '') AS [Key], MAX(_UpdateTimeStamp) AS UpdateTimeStamp FROM [{0}] Group By ISNULL(Brand, '')
                                                
                            ", tempTableName);
                DbCommand cmdDSet = db.GetSqlStringCommand(strSql);
                cmdDSet.Connection = conn;
                rdst = db.ExecuteDataSet(cmdDSet);
                rdst.Tables[0].TableName = "Goods";
                rdst.Tables[1].TableName = "GoodsColor";
                rdst.Tables[2].TableName = "DictGoodsColor";
                rdst.Tables[3].TableName = "GoodsLong";
                // This method always names five tables, since the staging query runs whether or
                // not any rows qualified.
                rdst.Tables[4].TableName = "UpdateTimeList";

                return rdst;
            }
        }

        public bool IsExistsGoodsDataSetByTimestamp(string brand, long timestamp)
        {
            // Without an UpdateTimeStamp column nothing can be newer than a timestamp, so false is
            // returned without querying.
            bool isExistUpdateTimeStamp = new GenericBusiness().IsExistColumn("Goods", "UpdateTimeStamp");
            if (!isExistUpdateTimeStamp) return false;
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();

            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine(@"SELECT COUNT(0) FROM Goods g");
            strSql.AppendLine(@"WHERE g.Brand=@Brand");
            // The brand is a parameter and the timestamp is formatted into the text; the count
            // covers only that brand's rows stamped above it.
            strSql.AppendFormat("AND CAST(g.UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = strSql.ToString();
            cmd.CommandType = System.Data.CommandType.Text;

            IDataParameter[] p1s = new IDataParameter[1];
            p1s[0] = dataAccess.AddParameter("@Brand", Dorvitec.DB.DataAccess.DataType.AnsiString);
            p1s[0].Value = brand;
            cmd.Parameters = p1s;

            object obj = dataAccess.ExecuteScalar(cmd);
            // COUNT returns an int, so the result is unboxed directly; any count of one or more
            // means there are changes to download.
            return (int)obj >= 1;
        }

        /// <summary>
        /// 获取某人可以调度的所有的货品
        /// </summary>
        /// <param name="user">用户ID</param>
        /// <param name="goods_no">货号</param>
        /// <returns>数据集合</returns>
        public DataSet GetGoodsTableByUser(string user, string goods_no)
        {
            // Passes the user and goods number to pn_GetGoodsTableByUser and returns its DataSet
            // unchanged, with no logging or row mapping.
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = dataAccess.AddParameter("@user", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = user;
            prams[1] = dataAccess.AddParameter("@goods_no", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = goods_no;
            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "pn_GetGoodsTableByUser";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            return dataAccess.ExecuteQueryDataSet(cmd);
        }

        /// <summary>
        /// 根据指定的条件得到某一种货品的折扣经销价
        /// </summary>
        /// <param name="useVipSystem">是否启用VIP系统</param>
        /// <param name="userNo">用户编号</param>
        /// <param name="customer_id">客户编码</param>
        /// <param name="vip">VIP卡号</param>
        /// <param name="date">单据日期</param>
        /// <param name="goods_no">货品编号</param>
        /// <param name="colorId">颜色编号</param>
        /// <param name="goodsLong">长度</param>
        /// <param name="goodsSize">尺码</param>
        /// <param name="discountByDiscount">调整折扣</param>
        /// <param name="dpPrice">经销价</param>
        /// <param name="unitPrice">零售价</param>
        /// <param name="discount">服装折扣(可返回留小数后三位)</param>
        /// <param name="discountPrice">经销价</param>
        public void GetGoodsPrice(bool useVipSystem, string userNo, string customer_id, string vip, DateTime date, string goods_no, string colorId, string goodsLong, string goodsSize, decimal discountByDiscount, decimal dpPrice, decimal unitPrice,
            ref decimal discount, ref decimal discountPrice)
        {
            // Computes the final discount rate and discounted price into the ref arguments. The
            // goods' Authorisation decides the base rate, optional VIP floor options may raise it,
            // and the user's Rebate decides whether the caller's adjustment discountByDiscount is
            // kept.
            string authorisation = string.Empty;
            decimal versionDiscount = 0.0m;
            GenericBusiness genericBusiness = new GenericBusiness();
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            //货品授权
            Dorvitec.DB.DataAccess.CommandStruct cmdAuthorisation;
            cmdAuthorisation = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdAuthorisation.CommandText = "SELECT Authorisation FROM Goods WHERE Goods_No=@Goods_No";
            cmdAuthorisation.CommandType = System.Data.CommandType.Text;
            cmdAuthorisation.Parameters = new IDataParameter[1];
            cmdAuthorisation.Parameters[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdAuthorisation.Parameters[0].Value = goods_no;
            var obj = dataAccess.ExecuteScalar(cmdAuthorisation);
            // A missing goods row or a NULL Authorisation leaves authorisation empty, which goes
            // through the normal VIP path below.
            if (obj != DBNull.Value && obj != null) authorisation = obj.ToString();

            // Goods whose Authorisation is exactly 特价 get a base rate of 1 and skip every VIP
            // rule, including the floor options.
            if (authorisation == "特价")
            {
                versionDiscount = 1m;
            }
            else
            {
                // For all other goods the base rate comes from Vip_GetDiscount, which returns 1
                // when no VIP card is given.
                versionDiscount = Vip_GetDiscount(dataAccess, useVipSystem, date, customer_id, vip, goods_no, colorId, goodsLong, goodsSize, dpPrice, unitPrice);

                // Each option parses to 0 when missing or not numeric, so the floor rule below
                // stays off unless GoodsDiscount is exactly 1.
                decimal.TryParse(genericBusiness.GetOptions("GoodsDiscount"), out var isDiscount);
                decimal.TryParse(genericBusiness.GetOptions("GoodsUnitDiscount"), out var goodsUnitDiscount);
                decimal.TryParse(genericBusiness.GetOptions("GoodsVIPDiscount"), out decimal goodsVIPDiscount);
                if (isDiscount == 1.0m && !string.IsNullOrEmpty(vip))
                {
                    decimal bl = 0.0m;
                    // bl is the ratio of unitPrice to dpPrice; a zero dpPrice leaves it 0, which
                    // passes the comparison below whenever GoodsUnitDiscount is not negative.
                    if (dpPrice != decimal.Zero) bl = unitPrice / dpPrice;
                    // The floor applies when the ratio is at or below GoodsUnitDiscount, or always
                    // for goods whose Authorisation is 控制.
                    if (bl <= goodsUnitDiscount || authorisation == "控制")
                    {
                        // The base rate is raised to at least GoodsVIPDiscount: for example 0.70
                        // with a floor of 0.85 becomes 0.85, while 0.90 stays 0.90.
                        if (versionDiscount <= goodsVIPDiscount)
                            versionDiscount = goodsVIPDiscount;
                    }
                }
            }
            decimal rebate = 0.0m;
            //用户折扣率
            Dorvitec.DB.DataAccess.CommandStruct cmdRebate;
            cmdRebate = new Dorvitec.DB.DataAccess.CommandStruct();
            // Rebate is the user's own rate from [Right]; a missing or NULL value keeps 0, which
            // never exceeds a non-negative combined rate.
            cmdRebate.CommandText = "SELECT Rebate FROM [Right] WHERE UserNo=@UserNo";
            cmdRebate.CommandType = System.Data.CommandType.Text;
            cmdRebate.Parameters = new IDataParameter[1];
            cmdRebate.Parameters[0] = dataAccess.AddParameter("@UserNo", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdRebate.Parameters[0].Value = userNo;
            obj = dataAccess.ExecuteScalar(cmdRebate);
            if (obj != DBNull.Value && obj != null) decimal.TryParse(obj.ToString(), out rebate);
            // When the user's rebate is higher than the combined rate, the adjustment is dropped.
            // For example base 0.9 and adjustment 0.8 give 0.72; a rebate of 0.75 exceeds it, so
            // the adjustment becomes 1 and the rate goes back to 0.9.
            if (rebate > versionDiscount * discountByDiscount) discountByDiscount = 1m;

            // The returned rate is rounded to three decimals, but discountPrice below uses the
            // unrounded product applied to unitPrice; for example 199 × 0.9 × 1 gives 179.1.
            discount = decimal.Round(versionDiscount * discountByDiscount, 3);
            discountPrice = unitPrice * versionDiscount * discountByDiscount;
        }
        /// <summary>
        /// 获取货品折扣率
        /// </summary>
        /// <param name="useVipSystem">是否启用VIP系统</param>
        /// <param name="date">单据日期</param>
        /// <param name="customer_id">零售商代码</param>
        /// <param name="vip">VIP卡号</param>
        /// <param name="goods_no">货号</param>
        /// <param name="colorId">颜色ID</param>
        /// <param name="goodsLong">长度ID</param>
        /// <param name="goodsSize">尺码ID</param>
        /// <param name="dpPrice">经销价</param>
        /// <param name="unitPrice">零售价</param>
        /// <returns></returns>
        private decimal Vip_GetDiscount(Dorvitec.DB.DataAccess dataAccess, bool useVipSystem, DateTime date, string customer_id, string vip, string goods_no, string colorId, string goodsLong, string goodsSize, decimal dpPrice, decimal unitPrice)
        {
            // Decides the VIP discount rate starting from 1. Without a VIP card it returns 1;
            // otherwise expiry, the VIP system switch and customer special prices choose which of
            // the helper lookups supply the rate.
            GenericBusiness genericBusiness = new GenericBusiness();
            decimal discount = 1.0m;
            string str;
            bool isVipExceedNotAbate;
            // Both switch options count as on when their trimmed, lower-cased text is 1 or true.
            str = genericBusiness.GetOptions("VipExceedNotAbate").ToLower().Trim();
            isVipExceedNotAbate = str == "1" || str == "true";
            int vipDay;
            // VipDay parses to 0 when missing or not numeric, which disables the expiry check
            // below because it requires at least 1 day.
            int.TryParse(genericBusiness.GetOptions("VipDay"), out vipDay);
            str = genericBusiness.GetOptions("VipCategoryAbate").ToLower().Trim();
            bool vipCategoryAbate = str == "1" || str == "true";
            string vipGrade = string.Empty;
            //VIP级别
            Dorvitec.DB.DataAccess.CommandStruct cmdVipGrade;
            cmdVipGrade = new Dorvitec.DB.DataAccess.CommandStruct();
            // The VIP grade is read before the card is checked for emptiness; an unknown card
            // leaves vipGrade empty, and an empty grade makes Vip_GetVipDiscountControl return
            // without change.
            cmdVipGrade.CommandText = "SELECT vipGrade FROM CustomerVip WHERE vip=@vip";
            cmdVipGrade.CommandType = CommandType.Text;
            cmdVipGrade.Parameters = new IDataParameter[1];
            cmdVipGrade.Parameters[0] = dataAccess.AddParameter("@vip", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipGrade.Parameters[0].Value = vip;
            var obj = dataAccess.ExecuteScalar(cmdVipGrade);
            if (obj != DBNull.Value && obj != null) vipGrade = obj.ToString();
            if (!string.IsNullOrEmpty(vip))
            {
                if (isVipExceedNotAbate && vipDay >= 1)
                {
                    // An expired card skips every VIP discount lookup and only lets the grade's
                    // discount control adjust the starting rate of 1.
                    if (Vip_IsExceed(dataAccess, date, vip, vipDay, goods_no))
                    {
                        Vip_GetVipDiscountControl(dataAccess, vipGrade, goods_no, dpPrice, unitPrice, ref discount);
                        return discount;
                    }
                }

                if (useVipSystem)
                {
                    // With the VIP system switch on, p_GetVipDiscount alone decides the rate and
                    // no discount control is applied afterwards.
                    return Vip_GetVipDiscount(dataAccess, vip, customer_id, goods_no, colorId, goodsLong, goodsSize);
                }
                else
                {
                    // A customer special price for the goods skips all three discount lookups;
                    // only the discount control at the end runs, on the rate of 1.
                    if (!Vip_CheckIsSpecialPrice(dataAccess, customer_id, goods_no))
                    {
                        // Lookup order is goods-level discount (only when VipCategoryAbate is on),
                        // then grade discount, then the card's own discount; the first found wins.
                        // The goods-level result returns without discount control, the other two
                        // pass through it.
                        if (vipCategoryAbate)
                            if (Vip_GetGoodsAbate(dataAccess, vipGrade, goods_no, ref discount))
                                return discount;
                        if (Vip_GetVipGradeAbate(dataAccess, vipGrade, ref discount))
                        {
                            Vip_GetVipDiscountControl(dataAccess, vipGrade, goods_no, dpPrice, unitPrice, ref discount);
                            return discount;
                        }
                        if (Vip_GetVipAbate(dataAccess, vip, ref discount))
                        {
                            Vip_GetVipDiscountControl(dataAccess, vipGrade, goods_no, dpPrice, unitPrice, ref discount);
                            return discount;
                        }
                    }
                    // Reached when the customer has a special price or none of the lookups found a
                    // row, so the discount control is applied to the starting rate of 1.
                    Vip_GetVipDiscountControl(dataAccess, vipGrade, goods_no, dpPrice, unitPrice, ref discount);
                }
            }
            return discount;
        }

        /// <summary>
        /// VIP是否超期
        /// </summary>
        /// <param name="date">单据日期</param>
        /// <param name="vip">PID</param>
        /// <param name="vipDay">PID有效天数</param>
        /// <param name="goods_no">货号</param>
        /// <returns>是否超期</returns>
        private bool Vip_IsExceed(Dorvitec.DB.DataAccess dataAccess, DateTime date, string vip, int vipDay, string goods_no)
        {
            // Treats the goods' NewOld value as a date and reports the card as exceeded when that
            // date plus vipDay days is earlier than the document date.
            Dorvitec.DB.DataAccess.CommandStruct cmdNewOld;
            cmdNewOld = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdNewOld.CommandText = "SELECT NewOld FROM Goods WHERE Goods_No=@Goods_No";
            cmdNewOld.CommandType = CommandType.Text;
            cmdNewOld.Parameters = new IDataParameter[1];
            cmdNewOld.Parameters[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdNewOld.Parameters[0].Value = goods_no;
            DateTime newOld = DateTime.MinValue;
            var obj = dataAccess.ExecuteScalar(cmdNewOld);
            // A missing, NULL or non-date NewOld leaves newOld at MinValue, which makes the method
            // return false.
            if (obj != DBNull.Value && obj != null) DateTime.TryParse(obj.ToString(), out newOld);
            if (newOld > DateTime.MinValue)
            {
                // For example NewOld 30 days before the document date with vipDay 20 gives true,
                // while vipDay 40 gives false.
                return newOld.AddDays(vipDay) < date;
            }
            return false;
        }

        /// <summary>
        /// 货品类别折扣
        /// </summary>
        /// <param name="vipGrade">VIP类别</param>
        /// <param name="goods_no">货号</param>
        /// <param name="gdiscount">返回折扣</param>
        /// <returns>是否存在该货品VIP折扣</returns>
        private bool Vip_GetGoodsAbate(Dorvitec.DB.DataAccess dataAccess, string vipGrade, string goods_no, ref decimal gdiscount)
        {
            // Reads the goods-level VIP discount, accepting rows for the given grade or rows with
            // a blank or NULL grade that apply to every grade.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT TOP 1 Discount FROM VipGoodsDiscount");
            strSql.AppendLine("WHERE Goods_No=@Goods_No AND (ISNULL(VipGrade,'')='' OR VipGrade=@VipGrade)");
            // VipGrade DESC puts a row naming a real grade ahead of one with an empty grade and
            // NULL grades last, so a grade-specific discount wins over a generic one.
            strSql.AppendLine("ORDER BY Goods_No,VipGrade DESC");
            Dorvitec.DB.DataAccess.CommandStruct cmdvipGrade;
            cmdvipGrade = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdvipGrade.CommandText = strSql.ToString();
            cmdvipGrade.CommandType = CommandType.Text;
            cmdvipGrade.Parameters = new IDataParameter[2];
            cmdvipGrade.Parameters[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdvipGrade.Parameters[0].Value = goods_no;
            cmdvipGrade.Parameters[1] = dataAccess.AddParameter("@VipGrade", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdvipGrade.Parameters[1].Value = vipGrade;
            var obj = dataAccess.ExecuteScalar(cmdvipGrade);
            // Any non-NULL value counts as found and the parsed discount is written to gdiscount.
            if (obj != DBNull.Value && obj != null)
            {
                decimal.TryParse(obj.ToString(), out gdiscount);
                return true;
            }
            return false;
        }
        /// <summary>
        /// VIP类别折扣
        /// </summary>
        /// <param name="vipGrade">VIP类别</param>
        /// <param name="gdiscount">返回折扣</param>
        /// <returns>是否存在该VIP类别折扣</returns>
        private bool Vip_GetVipGradeAbate(Dorvitec.DB.DataAccess dataAccess, string vipGrade, ref decimal gdiscount)
        {
            // Reads the discount stored for the VIP grade itself; no row or a NULL Discount
            // returns false and leaves gdiscount unchanged.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT Discount FROM VipGrade");
            strSql.AppendLine("WHERE VipGrade=@VipGrade");
            Dorvitec.DB.DataAccess.CommandStruct cmdvipGrade;
            cmdvipGrade = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdvipGrade.CommandText = strSql.ToString();
            cmdvipGrade.CommandType = CommandType.Text;
            cmdvipGrade.Parameters = new IDataParameter[1];
            cmdvipGrade.Parameters[0] = dataAccess.AddParameter("@VipGrade", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdvipGrade.Parameters[0].Value = vipGrade;
            var obj = dataAccess.ExecuteScalar(cmdvipGrade);
            if (obj != DBNull.Value && obj != null)
            {
                decimal.TryParse(obj.ToString(), out gdiscount);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Vip折扣
        /// </summary>
        /// <param name="vip">Vip编号</param>
        /// <param name="gdiscount">返回折扣</param>
        /// <returns>是否存在该Vip折扣</returns>
        private bool Vip_GetVipAbate(Dorvitec.DB.DataAccess dataAccess, string vip, ref decimal gdiscount)
        {
            // Reads the discount stored on the card itself in CustomerVip; no row or a NULL
            // Discount returns false and leaves gdiscount unchanged.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT Discount FROM CustomerVip");
            strSql.AppendLine("WHERE Vip=@Vip");
            Dorvitec.DB.DataAccess.CommandStruct cmdvipGrade;
            cmdvipGrade = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdvipGrade.CommandText = strSql.ToString();
            cmdvipGrade.CommandType = CommandType.Text;
            cmdvipGrade.Parameters = new IDataParameter[1];
            cmdvipGrade.Parameters[0] = dataAccess.AddParameter("@Vip", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdvipGrade.Parameters[0].Value = vip;
            var obj = dataAccess.ExecuteScalar(cmdvipGrade);
            if (obj != DBNull.Value && obj != null)
            {
                decimal.TryParse(obj.ToString(), out gdiscount);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 客户是否存在特价货品
        /// </summary>
        /// <param name="customer_id">客户编码</param>
        /// <param name="goods_no">货号</param>
        /// <returns>是否存在特价货品</returns>
        private bool Vip_CheckIsSpecialPrice(Dorvitec.DB.DataAccess dataAccess, string customer_id, string goods_no)
        {
            // Special prices live in a per-customer table named P# followed by the customer id;
            // any ] in the id is doubled so the name stays one bracketed identifier. For example
            // customer C]1 gives [P#C]]1].
            string tableSuffix = (customer_id ?? string.Empty).Replace("]", "]]");
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT COUNT(0) FROM sysobjects");
            // OBJECT_ID with the bracketed name, plus the IsUserTable check, confirms the
            // per-customer table exists as a user table before it is queried.
            strSql.AppendLine("WHERE ID=OBJECT_ID(@TableName)");
            strSql.AppendLine("AND OBJECTPROPERTY(id,'IsUserTable')=1");
            Dorvitec.DB.DataAccess.CommandStruct cmdTav;
            cmdTav = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdTav.CommandText = strSql.ToString();
            cmdTav.CommandType = System.Data.CommandType.Text;
            cmdTav.Parameters = new IDataParameter[1];
            cmdTav.Parameters[0] = dataAccess.AddParameter("@TableName", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdTav.Parameters[0].Value = "[P#" + tableSuffix + "]";
            int tav = 0;
            var obj = dataAccess.ExecuteScalar(cmdTav);
            if (obj != DBNull.Value && obj != null)
            {
                int.TryParse(obj.ToString(), out tav);
            }
            // Without the per-customer table the goods is not a special price.
            if (tav <= 0) return false;

            strSql.Length = 0;
            strSql.AppendLine("SELECT SpecPrice");
            // The table name cannot be a parameter, so it is formatted into the text using the
            // escaped suffix built above.
            strSql.AppendFormat("FROM [P#{0}]", tableSuffix);
            strSql.AppendLine();
            // Only goods-level rows count, those whose ColorID, Long and Size are all blank or
            // NULL; SKU-specific rows are ignored here.
            strSql.AppendLine("WHERE ISNULL(Goods_No,'')=@Goods_No AND ISNULL(ColorID,'')=''");
            strSql.AppendLine("AND ISNULL(Long,'')='' AND ISNULL([Size],'')=''");
            Dorvitec.DB.DataAccess.CommandStruct cmdSpecPrice;
            cmdSpecPrice = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdSpecPrice.CommandText = strSql.ToString();
            cmdSpecPrice.CommandType = System.Data.CommandType.Text;
            cmdSpecPrice.Parameters = new IDataParameter[1];
            cmdSpecPrice.Parameters[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdSpecPrice.Parameters[0].Value = goods_no;
            bool specPrice = false;
            obj = dataAccess.ExecuteScalar(cmdSpecPrice);
            if (obj != DBNull.Value && obj != null)
            {
                // bool.TryParse accepts only True or False text, so any other value leaves
                // specPrice false.
                bool.TryParse(obj.ToString(), out specPrice);
            }
            return specPrice;
        }
        /// <summary>
        /// 货品折扣限制
        /// </summary>
        /// <param name="vipGrade">VIP类别</param>
        /// <param name="goods_no">货品编号</param>
        /// <param name="dpPrice">经销价</param>
        /// <param name="unitPrice">零售价</param>
        /// <param name="gdiscount">折扣传入传出变量</param>
        private void Vip_GetVipDiscountControl(Dorvitec.DB.DataAccess dataAccess, string vipGrade, string goods_no, decimal dpPrice, decimal unitPrice, ref decimal gdiscount)
        {
            // The ratio of retail to dealer price is sent to the procedure; for example unitPrice
            // 300 and dpPrice 200 give 1.5, while a zero dpPrice sends 0.
            decimal Discount = 0.0m;
            if (dpPrice != decimal.Zero) Discount = unitPrice / dpPrice;
            // Without a VIP grade nothing is looked up and gdiscount keeps the value it came in
            // with.
            if (string.IsNullOrEmpty(vipGrade)) return;
            Dorvitec.DB.DataAccess.CommandStruct cmdVipGrade;
            cmdVipGrade = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdVipGrade.CommandText = "p_GetVipDiscountControl";
            cmdVipGrade.CommandType = CommandType.StoredProcedure;
            cmdVipGrade.Parameters = new IDataParameter[3];
            cmdVipGrade.Parameters[0] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipGrade.Parameters[0].Value = goods_no;
            cmdVipGrade.Parameters[1] = dataAccess.AddParameter("@VipGrade", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipGrade.Parameters[1].Value = vipGrade;
            cmdVipGrade.Parameters[2] = dataAccess.AddParameter("@Discount", Dorvitec.DB.DataAccess.DataType.Decimal);
            // The parameter is cast to SqlParameter so its direction, precision and scale can be
            // set; this requires AddParameter to produce SqlClient parameters.
            System.Data.SqlClient.SqlParameter pDec = (System.Data.SqlClient.SqlParameter)cmdVipGrade.Parameters[2];
            pDec.Direction = System.Data.ParameterDirection.InputOutput;
            // The ratio is rounded to two decimals and sent as decimal(5,2), and the procedure
            // returns its answer through the same parameter.
            pDec.Value = decimal.Round(Discount, 2);
            pDec.Precision = 5;
            pDec.Scale = 2;
            dataAccess.ExecuteNonQuery(cmdVipGrade);
            decimal discount = 1;
            var obj = cmdVipGrade.Parameters[2].Value;
            if (obj != DBNull.Value && obj != null) decimal.TryParse(obj.ToString(), out discount);
            // An output of -1 keeps the incoming gdiscount; any other value replaces it, and a
            // NULL output leaves discount at 1, which replaces gdiscount with 1.
            if (discount != -1) gdiscount = discount;
        }
        /// <summary>
        /// 符合VIP系统折扣获取折扣
        /// </summary>
        /// <param name="vip">PID</param>
        /// <param name="customer_id">客户编号</param>
        /// <param name="goods_no">货品编号</param>
        /// <param name="colorId">颜色编号</param>
        /// <param name="goodsLong">长度编号</param>
        /// <param name="goodsSize">尺码</param>
        /// <returns>折扣</returns>
        private decimal Vip_GetVipDiscount(Dorvitec.DB.DataAccess dataAccess, string vip, string customer_id, string goods_no, string colorId, string goodsLong, string goodsSize)
        {
            // Asks p_GetVipDiscount for the VIP system discount of one SKU; the three table-name
            // parameters are passed as empty strings and only the customer, card and SKU values
            // carry data.
            Dorvitec.DB.DataAccess.CommandStruct cmdVipBrand;
            cmdVipBrand = new Dorvitec.DB.DataAccess.CommandStruct();
            cmdVipBrand.CommandText = "p_GetVipDiscount";
            cmdVipBrand.CommandType = CommandType.StoredProcedure;
            cmdVipBrand.Parameters = new IDataParameter[9];
            cmdVipBrand.Parameters[0] = dataAccess.AddParameter("@DataTable", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[0].Value = "";
            cmdVipBrand.Parameters[1] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[1].Value = customer_id;
            cmdVipBrand.Parameters[2] = dataAccess.AddParameter("@VipTable", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[2].Value = "";
            cmdVipBrand.Parameters[3] = dataAccess.AddParameter("@Vip", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[3].Value = vip;
            cmdVipBrand.Parameters[4] = dataAccess.AddParameter("@GoodsTable", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[4].Value = "";
            cmdVipBrand.Parameters[5] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[5].Value = goods_no;
            cmdVipBrand.Parameters[6] = dataAccess.AddParameter("@ColorID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[6].Value = colorId;
            cmdVipBrand.Parameters[7] = dataAccess.AddParameter("@Long", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[7].Value = goodsLong;
            cmdVipBrand.Parameters[8] = dataAccess.AddParameter("@Size", Dorvitec.DB.DataAccess.DataType.AnsiString);
            cmdVipBrand.Parameters[8].Value = goodsSize;
            DataTable dtVipBrand = dataAccess.ExecuteQueryDataTable(cmdVipBrand);
            // No result row means a rate of 1, meaning no discount; a NULL Discount in the first
            // row also returns 1.
            if (dtVipBrand.Rows.Count <= 0) return 1;
            decimal discount = 1.0m;
            var obj = dtVipBrand.Rows[0]["Discount"];
            if (obj != DBNull.Value && obj != null) decimal.TryParse(obj.ToString(), out discount);
            return discount;
        }
        /// <summary>
        /// 根据货品ID、客户ID、颜色Id、长、尺码来取货品价格信息
        /// </summary>
        /// <param name="goodsId">货品Id</param>
        /// <param name="customerId">客户Id</param>
        /// <param name="colorId">颜色Id</param>
        /// <param name="goodsLong">长</param>
        /// <param name="goodsSize">尺码</param>
        /// <returns>货品信息对象</returns>
        public Goods GetGoods2(string goodsId, string customerId, string colorId, string goodsLong, string goodsSize)
        {
            // Same flow as the two-argument GetGoods2, but the price procedure also receives
            // colour, length and size, so the price can be specific to one SKU.
            Goods goods = this.GetGoods(goodsId);
            if (goods == null)
            {
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行GetGoods(goodsId:" + goodsId + ")返回空值。");
                return null;
            }
            // The stored goods number from GetGoods replaces the caller's value for both procedure
            // calls and the log messages.
            goodsId = goods.GoodsId;

            //价格信息
            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            IDataParameter[] prams = new IDataParameter[5];
            prams[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[0].Value = customerId;
            prams[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[1].Value = goodsId;
            prams[2] = dataAccess.AddParameter("@colorId", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[2].Value = colorId;
            prams[3] = dataAccess.AddParameter("@long", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[3].Value = goodsLong;
            prams[4] = dataAccess.AddParameter("@size", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams[4].Value = goodsSize;

            Dorvitec.DB.DataAccess.CommandStruct cmd;
            cmd = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd.CommandText = "p_GetPriceByRetail";
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters = prams;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")。");

            DataSet ds = dataAccess.ExecuteQueryDataSet(cmd);
            if (ds == null || ds.Tables.Count <= 0) return null;

            // Only the last result set of p_GetPriceByRetail holds the price row that is read.
            DataTable dt = ds.Tables[ds.Tables.Count - 1];
            if (dt == null)
            {
                if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                    "执行存储过程" + cmd.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")返回空值。");
                return null;
            }
            if (dt.Rows.Count >= 1)
            {
                goods.GoodsId = goodsId;
                // dpPrice overwrites UnitPrice and unitprice fills RetailPrice, as in the other
                // price lookups.
                if (dt.Rows[0]["dpPrice"] != DBNull.Value) goods.UnitPrice = Decimal.Parse(dt.Rows[0]["dpPrice"].ToString ());
                if (dt.Rows[0]["unitprice"] != DBNull.Value) goods.RetailPrice = Decimal.Parse(dt.Rows[0]["unitprice"].ToString ());
                if (dt.Rows[0]["SpecPrice"] != DBNull.Value) goods.SpecPrice = bool.Parse(dt.Rows[0]["SpecPrice"].ToString ());
            }

            //市场价
            IDataParameter[] prams2 = new IDataParameter[2];
            prams2[0] = dataAccess.AddParameter("@Customer_ID", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams2[0].Value = customerId;
            prams2[1] = dataAccess.AddParameter("@Goods_No", Dorvitec.DB.DataAccess.DataType.AnsiString);
            prams2[1].Value = goodsId;

            Dorvitec.DB.DataAccess.CommandStruct cmd2;
            cmd2 = new Dorvitec.DB.DataAccess.CommandStruct();
            cmd2.CommandText = "p_GetMarketPlaceDiscount";
            cmd2.CommandType = System.Data.CommandType.StoredProcedure;
            cmd2.Parameters = prams2;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "执行存储过程" + cmd2.CommandText + "(@Customer_ID:" + customerId + ",@Goods_No:" + goodsId + ")。");

            DataTable goodsDt2 = dataAccess.ExecuteQueryDataTable(cmd2);
            decimal marketPlaceDiscount = 0;
            if (goodsDt2 != null && goodsDt2.Rows.Count >= 1)
            {
                if (goodsDt2.Rows[0]["marketPlaceDiscount"] != DBNull.Value)
                    marketPlaceDiscount = Decimal.Parse(goodsDt2.Rows[0]["marketPlaceDiscount"].ToString ());
            }
            // Convert.ToDecimal on a decimal returns the same value, so the balance is RetailPrice
            // times the market discount, 0 when no discount row was found.
            goods.BalancePrice = goods.RetailPrice * Convert.ToDecimal(marketPlaceDiscount);

            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(),
                "成功执行GetGoods2(goodsId:" + goodsId + ",customerId:" + customerId + ")。");
            return goods;
        }
    }
}
