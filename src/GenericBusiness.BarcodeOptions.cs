/*
 * Turns scanned barcodes into goods rows with prices, stock figures and a status code.
 * GetBarcodeByOption trims one barcode by the rows of the BarcodeSetting table, or by the
 * BarcodeStartNum and BarcodeEndNum options when that table has no rows. The two
 * ResetBarcodeByOption overloads apply it row by row to a barcode table. GetGoodsInfoByBarcode
 * calls the first overload on the caller's table and loads the rows into global temporary tables.
 * It then merges duplicates, joins goods, colour, size and price data, and marks failed checks in
 * a Status column before returning the result set.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;
using Torvoza.Core;
using System.Data.SqlClient;
using System.Web;
using Torvoza.Central;
using PluginManager;

namespace LorsaTix
{
    public partial class GenericBusiness
    {


        /// <summary>
        /// 读取选项中对条码的设置
        /// </summary>
        public static string GetBarcodeByOption(string userNo,string customerId,string barcode)
        {
            // An empty or null barcode is returned as given, before any setting is read.
            if (string.IsNullOrEmpty(barcode))
                return barcode;

            // result carries the last trimmed value from row to row. oldBarcode is what comes back
            // when no setting yields a barcode that passes the customer check.
            string result = barcode;
            string oldBarcode = barcode;
            string barcodeFormat = "0";
            string barcodeLength = "0";
            // The BarcodeSetting rows take precedence; the BarcodeStartNum and BarcodeEndNum
            // options are read only when that table has no rows.
            DataTable dtBarcodeSetting = GenericBusiness.GetTableData("BarcodeSetting").Tables[0];
            if (dtBarcodeSetting == null || dtBarcodeSetting.Rows.Count == 0)
            {
                OptionsBusiness options = new OptionsBusiness();
                barcodeFormat = new GenericBusiness().GetOptions("BarcodeStartNum").Trim();
                barcodeLength = new GenericBusiness().GetOptions("BarcodeEndNum").Trim();
                // Either option left at "0" or blank turns the option rule off, and the barcode
                // falls through to the final return unchanged.
                if (!barcodeFormat.Equals("0") && !barcodeFormat.Equals("")
                    && !barcodeLength.Equals("0") && !barcodeLength.Equals(""))
                {
                    // Under the option rule BarcodeEndNum is an end position, capped at the barcode
                    // length.
                    int intEnd=ConvertService.ConvertToInt(barcodeLength);
                    if(intEnd>barcode.Length)
                    {
                        intEnd=barcode.Length;
                    }
                    // Start and end are 1-based inclusive positions. For example, start 3 and end 5
                    // on "ABCDEFGHIJ" returns "CDE". A start more than one past the end keeps the
                    // barcode untrimmed.
                    int start = ConvertService.ConvertToInt(barcodeFormat);
                    if (start - 1 > intEnd) return oldBarcode;
                    return barcode.Substring(start - 1, intEnd - start + 1);
                }
            }
            else
            {
                // Rows are tried in table order, and the first one whose trimmed result passes the
                // customer check wins; later rows are not read.
                foreach (DataRow dr in dtBarcodeSetting.Rows)
                {
                    int intLength = ConvertService.ConvertToInt(dr["Length"]);
                    // A Length below 1 makes the row apply to barcodes of any length; otherwise it
                    // applies only to barcodes of exactly that length, so a 13-character barcode
                    // skips a row with Length 12.
                    if (intLength < 1 || barcode.Length == intLength)
                    {
                        barcodeFormat = ConvertService.ConvertToString(dr["StartBit"]);
                        barcodeLength = ConvertService.ConvertToString(dr["EndBit"]);

                        int intStart = ConvertService.ConvertToInt(barcodeFormat);
                        int intEnd = ConvertService.ConvertToInt(barcodeLength);
                        // A row with both bits "0" sets no rule and is skipped without running the
                        // customer check. The test is on the strings, so only the literal "0"
                        // counts.
                        if (barcodeFormat == "0" && barcodeLength == "0") continue;
                        // StartBit "0" switches to a suffix cut, where EndBit is the number of
                        // characters removed from the end. For example, EndBit 2 on "ABCDEFGH"
                        // gives "ABCDEF". An EndBit longer than the barcode leaves result as it
                        // was.
                        if (barcodeFormat=="0")
                        {
                            if ((barcode.Length - intEnd) >= 0)
                            {
                                result = barcode.Substring(0, barcode.Length - intEnd);
                            }
                        }
                        else
                        {
                            // Otherwise StartBit and EndBit are 1-based inclusive positions, e.g.
                            // 2 and 4 on "ABCDEF" give Substring(1, 3) = "BCD". When a bound is
                            // out of range, result keeps its value from an earlier row or the
                            // untrimmed barcode, and that value still goes to the check below.
                            if (intStart - 1 >= 0 && intEnd - intStart + 1 >= 0
                                && intStart - 1 <= oldBarcode.Length && intEnd <= oldBarcode.Length)
                            {
                                result = barcode.Substring(intStart - 1, intEnd - intStart + 1);
                            }
                        }
                        // The candidate is kept only if GoodsBarcodeBusiness.IsExistByCustBrand
                        // accepts it for this customer and user; otherwise the next row is tried.
                        if (GoodsBarcodeBusiness.IsExistByCustBrand(customerId, userNo, result))
                            return result;
                    }
                }
            }
            // Reached when no row gave an accepted barcode or the option rule is off, so the
            // caller gets the input unchanged.
            return oldBarcode;
        }

        /// <summary>
        /// 条码中的仓位、箱号按选项中的设置格式化
        /// </summary>
        public static void ResetBarcodeByOption(string userNo, string customerId, DataTable dtBarcode)
        {
            // The input column "条形码" is renamed so the raw values stay in OldBarcode while a fresh
            // "条形码" column takes the formatted ones. The table must have "条形码" and no OldBarcode
            // column, so a second call on the same table would clash on the name.
            dtBarcode.Columns["条形码"].ColumnName = "OldBarcode";
            dtBarcode.Columns.Add("条形码");
            foreach (DataRow dr in dtBarcode.Rows)
            {
                //将条码格式化
                string barcode = ConvertService.ConvertToString(dr["OldBarcode"]).Trim().ToUpper();
                // Values are trimmed and upper-cased before GetBarcodeByOption runs, so the
                // settings and the customer check see the normalised form.
                dr["条形码"] = GetBarcodeByOption(userNo, customerId, barcode);
            }
            // AcceptChanges commits the rename and the new values, so the rows report no pending
            // changes afterwards.
            dtBarcode.AcceptChanges();
        }
        /// <summary>
        /// 条码中的仓位、箱号按选项中的设置格式化
        /// </summary>
        public static void ResetBarcodeByOption(string userNo, string customerId, DataTable dtBarcode,bool setBarcodeSetting)
        {
            dtBarcode.Columns["条形码"].ColumnName = "OldBarcode";
            dtBarcode.Columns.Add("条形码");
            foreach (DataRow dr in dtBarcode.Rows)
            {
                //将条码格式化
                string barcode = ConvertService.ConvertToString(dr["OldBarcode"]).Trim().ToUpper();
                // With setBarcodeSetting false the barcode is only trimmed and upper-cased. The
                // column layout is the same either way, so code reading OldBarcode and "条形码" works
                // with both overloads.
                if (setBarcodeSetting)
                    dr["条形码"] = GetBarcodeByOption(userNo, customerId, barcode);
                else
                    dr["条形码"] = barcode;
            }
            dtBarcode.AcceptChanges();
        }

        /// <summary>
        /// 从货号档取商品信息
        /// </summary>
        public DataSet GetGoodsInfoByBarcode(string userNo, string customerId, string warehouseNo, DataSet dsBarcode
            , bool isCheckStock, bool isCheckCStock, bool isSaveToTemplate, bool isPriceByBatch)
        {
            // Only the first table is read, and the reset below changes it in place by moving the
            // original barcodes to OldBarcode. It needs "条形码" and "数量"; "仓位" and "箱号" are optional
            // and are sent as empty strings when missing.
            DataTable dtBarcode = dsBarcode.Tables[0];
            bool isLocationExit = dtBarcode.Columns.Contains("仓位");
            bool isCartonMarkExit = dtBarcode.Columns.Contains("箱号");
            //将条码格式化
            GenericBusiness.ResetBarcodeByOption(userNo, customerId, dtBarcode);

            Dorvitec.DB.DataAccess dataAccess = new Dorvitec.DB.DataAccess();
            try
            {
                // ManualConnection with this explicit Open and the Close in finally keeps one
                // connection for every statement below, and the ## tables are created on it.
                dataAccess.ManualConnection = true;
                dataAccess.Open();

                // intSizeCount is the number of size columns S1..Sn that the stock loops below
                // walk through; with 0 they run no updates.
                int intSizeCount = GetMaxSizeCount();
                System.Text.StringBuilder strSQL = new System.Text.StringBuilder();

                // 是否允许所有品牌
                bool isAllBrand = false;
                DataAccess.CommandStruct cs=new DataAccess.CommandStruct();
                // A RightBrand row with Brand '全部' for the user turns off the brand check further
                // down.
                cs.CommandText = "SELECT COUNT(0) FROM RightBrand WHERE UserNo=@UserNo AND Brand='全部'";
                cs.CommandType = System.Data.CommandType.Text;
                cs.Parameters = new IDataParameter[] { dataAccess.AddParameter("@UserNo", DataAccess.DataType.TEXT) };
                cs.Parameters[0].Value = userNo;
                object objCount = dataAccess.ExecuteScalar(cs);
                isAllBrand = ConvertService.ConvertToInt(objCount) >= 1;

                bool isAllowMinusStock = false;
                // The customer's AllowMinusStock flag is read only when customer stock is to be
                // checked. A null or non-numeric value leaves it at 0, meaning negative stock is
                // not allowed.
                if (isCheckCStock)
                {
                    cs=new DataAccess.CommandStruct();
                    cs.CommandText = "SELECT AllowMinusStock FROM Customer WHERE Customer_ID=@Customer_ID";
                    cs.CommandType = System.Data.CommandType.Text;
                    cs.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.TEXT) };
                    cs.Parameters[0].Value = customerId;
                    int intAllowMinusStock = 0;
                    object objAllowMinusStock = dataAccess.ExecuteScalar(cs);
                    if (objAllowMinusStock != DBNull.Value && objAllowMinusStock != null)
                    {
                        Int32.TryParse(objAllowMinusStock.ToString(), out intAllowMinusStock);
                    }
                    isAllowMinusStock = intAllowMinusStock >= 1;
                }

                //1.将条码存到临时表中

               string strTempTable = "##" + System.Guid.NewGuid().ToString();
                // The ## prefix makes a SQL Server global temporary table, and the GUID in the
                // name keeps concurrent calls apart. SELECT TOP 0 ... INTO creates it empty, with
                // OldBarcode and Barcode typed like Barcode.Barcode.
                strSQL.Length = 0;
                strSQL.AppendFormat(@"SELECT TOP 0 Barcode OldBarcode,Barcode,CAST(NULL AS INT) Quantity,CAST(NULL AS VARCHAR(50)) Location,CAST(NULL AS VARCHAR(50)) CartonMark INTO [{0}] FROM Barcode",strTempTable);
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                // One INSERT runs per input row. The parameters are bound by name, so their order
                // in the array differing from the VALUES list has no effect.
                foreach (DataRow dr in dtBarcode.Rows)
                {
                    strSQL.Length = 0;
                    strSQL.AppendFormat(@"INSERT INTO [{0}] VALUES(@OldBarcode,@Barcode,@Quantity,@Location,@CartonMark)",strTempTable);
                    DataAccess.CommandStruct csInsert = new DataAccess.CommandStruct();
                    csInsert.CommandText = strSQL.ToString();
                    csInsert.CommandType = System.Data.CommandType.Text;
                    csInsert.Parameters = new IDataParameter[]{ dataAccess.AddParameter("@Barcode" ,DataAccess.DataType.TEXT)
                        ,dataAccess.AddParameter("@Quantity",DataAccess.DataType.INT)
                        ,dataAccess.AddParameter("@Location",DataAccess.DataType.TEXT)
                        ,dataAccess.AddParameter("@CartonMark",DataAccess.DataType.TEXT)
                        ,dataAccess.AddParameter("@OldBarcode",DataAccess.DataType.TEXT)
                    };
                    csInsert.Parameters[0].Value = dr["条形码"];
                    csInsert.Parameters[1].Value = dr["数量"];
                    csInsert.Parameters[2].Value = isLocationExit ? dr["仓位"] : string.Empty;
                    csInsert.Parameters[3].Value = isCartonMarkExit ? dr["箱号"] : string.Empty;
                    csInsert.Parameters[4].Value = dr["OldBarcode"];
                    dataAccess.ExecuteNonQuery(csInsert);
                }

                //2.将相同条码的合并
                string strTempTable2 = "##" + System.Guid.NewGuid().ToString();
                strSQL.Length = 0;
                // Rows equal in OldBarcode, Barcode, Location and CartonMark merge with their
                // quantities summed: two scans of one barcode in one location with 2 and 3 become
                // one row of 5. Raw barcodes that format to the same code stay apart because
                // OldBarcode is in the key.
                strSQL.AppendFormat(@"SELECT OldBarcode,BarCode,Location,CartonMark,SUM(Quantity) AS Quantity INTO [{0}] FROM [{1}] GROUP BY OldBarcode,BarCode,Location,CartonMark", strTempTable2, strTempTable);
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                

                //3.读取条码对应的商品数据
                string strTempTable3 = "##" + System.Guid.NewGuid().ToString();
                strSQL.Length = 0;
                // TOP 0 over the four joined tables creates the result table empty, taking column
                // types from the source columns; the CAST(NULL ...) columns get fixed types.
                strSQL.AppendLine("SELECT TOP 0 bar.Barcode OldBarcode,bar.Barcode,CAST(NULL AS INT) Counts,g.Goods_No GoodsID,g.Goods_Name GoodsName");
                strSQL.AppendLine(",g.Pattern,g.Item,g.UnitPrice,bar.ColorID,clr.Color ColorName,bar.Long GoodsLong,bar.Size GoodsSize");
                strSQL.AppendLine(",g.UnitPrice Money,s.FieldName,CAST(NULL AS INT) StockQuantity,CAST(NULL AS INT) Status,g.Brand");
                strSQL.AppendLine(",CAST(NULL AS VARCHAR(50)) Location");
                strSQL.AppendLine(",CAST(NULL AS VARCHAR(50)) CartonMark,g.Size_Class");
                strSQL.AppendFormat(@"INTO [{0}] FROM Barcode bar,Goods g,DictColor clr,DictSize s",strTempTable3);
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                strSQL.Length = 0;
                strSQL.AppendFormat(@"INSERT INTO [{0}]",strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine(@"(OldBarcode,Barcode,Counts,GoodsID,GoodsName,Pattern,Item");
                strSQL.AppendLine(@",UnitPrice,ColorID,ColorName,GoodsLong,GoodsSize");
                strSQL.AppendLine(@",Money,FieldName,StockQuantity,Status,Brand,Location,CartonMark,Size_Class)");
                // Only barcodes found in the Barcode table enter here through the inner join;
                // unknown ones are added later with Status -1. A missing goods record gives
                // GoodsID '', which the -4 check catches.
                strSQL.AppendLine(@"SELECT a.OldBarcode,a.Barcode,a.Quantity, ISNULL(g.Goods_No,'') ,g.Goods_Name,g.Pattern,g.Item");
                // Without a customer the goods' UnitPrice is used. With one, the customer's batch
                // or retail price from vGoodsDpPrice is used, picked by isPriceByBatch. The same
                // choice is repeated below for Money.
                if (string.IsNullOrEmpty(customerId))
                {
                    strSQL.Append(",g.UnitPrice");
                }
                else
                {
                    strSQL.Append(isPriceByBatch ? ",dp.DpPriceByBatch" : ",dp.DpPriceByRetail");
                }
                strSQL.AppendLine(@",bar.ColorID,clr.Color,bar.Long,bar.Size GoodsSize");
                if (string.IsNullOrEmpty(customerId))
                {
                    strSQL.Append(",g.UnitPrice");
                }
                else
                {
                    strSQL.Append(isPriceByBatch ? ",dp.DpPriceByBatch" : ",dp.DpPriceByRetail");
                }
                // Appended to the price chosen above, this makes Money equal price times quantity,
                // e.g. 50 × 3 = 150. StockQuantity and Status start at 0.
                strSQL.AppendLine(@"*a.Quantity,ISNULL(s.FieldName,''),0,0,g.Brand,Location,CartonMark,g.Size_Class");
                strSQL.AppendFormat("FROM [{0}] a", strTempTable2);
                strSQL.AppendLine();
                strSQL.AppendLine("INNER JOIN Barcode bar ON a.Barcode=bar.Barcode");
                strSQL.AppendLine("LEFT JOIN Goods g ON bar.Goods_No=g.Goods_No");
                strSQL.AppendLine("LEFT JOIN vGoodsColor clr ON bar.Goods_No=clr.Goods_No AND bar.ColorID=clr.ColorID");
                strSQL.AppendLine("LEFT JOIN DictSize s ON g.Size_Class=s.Size_Class AND bar.Size=s.Size");
                strSQL.AppendLine("LEFT JOIN vGoodsDpPrice dp ON bar.Goods_No=dp.Goods_No AND dp.Customer_ID=@Customer_ID");
                DataAccess.CommandStruct cs2 = new DataAccess.CommandStruct();
                cs2.CommandText = strSQL.ToString();
                cs2.CommandType = CommandType.Text;
                cs2.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.TEXT) };
                cs2.Parameters[0].Value = customerId;
                // @Customer_ID is bound even when customerId is empty; in that case the price
                // columns come from Goods and the vGoodsDpPrice join feeds nothing.
                dataAccess.ExecuteNonQuery(cs2);


                strSQL.Length = 0;
                // The status checks run in this order, and each touches only rows still at 0, so a
                // row keeps the first failure: -4 no goods, -5 colour not on the goods, -6 length
                // not on the goods, -7 no size field.
                strSQL.AppendLine("UPDATE a SET Status=-4");
                strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM Goods g WHERE a.GoodsID=g.Goods_No)");
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                strSQL.Length = 0;
                strSQL.AppendLine("UPDATE a SET Status=-5");
                strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM vGoodsColor clr WHERE a.GoodsID=clr.Goods_No AND a.ColorID=clr.ColorID)");
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                strSQL.Length = 0;
                strSQL.AppendLine("UPDATE a SET Status=-6");
                strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM GoodsLong l WHERE a.GoodsID=l.Goods_No AND a.GoodsLong=l.Long)");
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                strSQL.Length = 0;
                strSQL.AppendLine("UPDATE a SET Status=-7");
                strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine("WHERE a.Status=0 AND ISNULL(FieldName,'')=''");
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                strSQL.Length = 0;
                // This second -7 pass marks sizes whose FieldName is not listed for the goods in
                // vGoodsSize.
                strSQL.AppendLine(@"UPDATE a SET Status=-7");
                strSQL.AppendFormat(@"FROM [{0}] a ", strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine("WHERE ISNULL(a.Status,0)=0 AND NOT EXISTS(SELECT * FROM vGoodsSize Z WHERE a.GoodsID = Z.Goods_No AND a.FieldName = Z.FieldName)");
                dataAccess.ExecuteNonQuery(strSQL.ToString());
                // Skipped for users with the '全部' right; otherwise goods whose brand has no
                // RightBrand row for the user get -2.
                if (!isAllBrand)
                {
                    strSQL.Length = 0;
                    strSQL.AppendLine("UPDATE a SET Status=-2");
                    strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                    strSQL.AppendLine();
                    strSQL.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM RightBrand rb WHERE rb.UserNo=@UserNo AND a.Brand=rb.Brand)");
                    DataAccess.CommandStruct csUpdate=new DataAccess.CommandStruct();
                    csUpdate.CommandText = strSQL.ToString();
                    csUpdate.CommandType = System.Data.CommandType.Text;
                    csUpdate.Parameters = new IDataParameter[1] { dataAccess.AddParameter("@UserNo", DataAccess.DataType.TEXT) };
                    csUpdate.Parameters[0].Value = userNo;
                    dataAccess.ExecuteNonQuery(csUpdate);
                }
                
                 

                // Warehouse stock is checked when isCheckStock is set. An empty warehouseNo then
                // means no stock check at all, since the customer-stock branch sits in the else.
                if (isCheckStock)
                {
                    if (!string.IsNullOrEmpty(warehouseNo))
                    {
                        // One update runs per size column: rows whose FieldName is 'S{i}' take the
                        // summed S{i} quantity of that warehouse for their goods, colour and
                        // length. With intSizeCount 3 this runs for S1, S2 and S3.
                        for (int i = 1; i <= intSizeCount; i++)
                        {
                            strSQL.Length = 0;
                            // Rows with no matching stock row count as zero stock. A count above
                            // the stock sets -3 even when an earlier failure was recorded.
                            strSQL.AppendLine(@"UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                            strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                            strSQL.AppendLine();
                            strSQL.AppendLine("LEFT JOIN (SELECT ca.Goods_No,cc.ColorId,cc.Long");
                            strSQL.AppendFormat(",SUM(cc.S{0}) Quantity", i);
                            strSQL.AppendLine();
                            strSQL.AppendLine("FROM Stock ca");
                            strSQL.AppendLine("INNER JOIN StockDetail cc ON ca.StockCode=cc.StockCode");
                            strSQL.AppendLine("WHERE ca.Warehouse_No=@Warehouse_No GROUP BY ca.Goods_No,cc.ColorId,cc.Long)");
                            strSQL.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                            strSQL.AppendFormat("WHERE a.FieldName='S{0}'",i);
                            DataAccess.CommandStruct cs4 = new DataAccess.CommandStruct();
                            cs4.CommandText = strSQL.ToString();
                            cs4.CommandType = System.Data.CommandType.Text;
                            cs4.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Warehouse_No", DataAccess.DataType.TEXT) };
                            cs4.Parameters[0].Value = warehouseNo;
                            dataAccess.ExecuteNonQuery(cs4);
                        }
                    }
                }
                else
                {
                    // Customer stock is checked only when requested, when the customer may not go
                    // below zero and when a customer is given.
                    if (isCheckCStock && !isAllowMinusStock && !string.IsNullOrEmpty(customerId))
                    {
                        // With isSaveToTemplate the available quantity is the customer stock minus
                        // the quantities held in the customer's check tables; without it, the
                        // CStock figures alone are used.
                        if (isSaveToTemplate)
                        {
                            System.Text.StringBuilder sPlus = new StringBuilder();
                            System.Text.StringBuilder sMinus = new StringBuilder();
                            // For intSizeCount 3, sPlus becomes ",S1,S2,S3" and sMinus becomes
                            // ",(-1)*SUM(S1),(-1)*SUM(S2),(-1)*SUM(S3)".
                            for (int i = 1; i <= intSizeCount; i++)
                            {
                                sPlus.AppendFormat(",S{0}", i);
                                sMinus.AppendFormat(",(-1)*SUM(S{0})", i);
                            }

                            // This table gathers the customer's CStock rows for only the goods,
                            // colours and lengths in the result; negated rows are added to it
                            // below.
                            string strStockTempTable = "##" + System.Guid.NewGuid().ToString();
                            strSQL.Length = 0;
                            strSQL.AppendLine("SELECT a.Goods_No,c.ColorID,c.Long");
                            strSQL.AppendLine(sPlus.ToString());
                            strSQL.AppendFormat("INTO [{0}]", strStockTempTable);
                            strSQL.AppendLine();
                            strSQL.AppendLine("FROM CStock a");
                            strSQL.AppendLine("INNER JOIN CStockDetail c ON a.StockCode=c.StockCode");
                            strSQL.AppendFormat("INNER JOIN (SELECT DISTINCT GoodsID,ColorID,GoodsLong FROM [{0}]) ggg ON a.Goods_No=ggg.GoodsID AND c.ColorID=ggg.ColorID AND c.Long=ggg.GoodsLong",strTempTable3);
                            strSQL.AppendLine();
                            strSQL.AppendLine("WHERE a.Customer_ID=@Customer_ID");
                            DataAccess.CommandStruct cs5 = new DataAccess.CommandStruct();
                            cs5.CommandText = strSQL.ToString();
                            cs5.CommandType = System.Data.CommandType.Text;
                            cs5.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.TEXT) };
                            cs5.Parameters[0].Value = customerId;
                            dataAccess.ExecuteNonQuery(cs5);

                            // 取得当前客户的检查库表格
                            DataAccess.CommandStruct cs7 = new DataAccess.CommandStruct();
                            // CheckWrap gives per customer the base names of check tables; each
                            // base name also has Goods and Detail tables named by appending those
                            // words.
                            cs7.CommandText = "SELECT MasterTableName FROM CheckWrap WHERE Customer_ID=@Customer_ID";
                            cs7.CommandType = System.Data.CommandType.Text;
                            cs7.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.TEXT) };
                            cs7.Parameters[0].Value = customerId;
                            DataTable dtMasterTableName = dataAccess.ExecuteQueryDataTable(cs7);

                            // Names that are not existing user tables are skipped. Each existing
                            // one adds negated size sums for the matching goods, colour and
                            // length, so summing the temp table gives stock minus checked
                            // quantity.
                            foreach (DataRow dr in dtMasterTableName.Rows)
                            {
                                string strMasterTableName = dr[0].ToString();
                                //检查表格是否存在
                                if (!(IsExistObject(strMasterTableName, "IsUserTable")))
                                {
                                    continue;
                                }

                                //表格存在
                                strSQL.Length = 0;
                                strSQL.AppendFormat("INSERT INTO [{0}](Goods_No,ColorID,Long{1})", strStockTempTable,sPlus);
                                strSQL.AppendLine();
                                strSQL.AppendLine("SELECT b.Goods_No,c.ColorID,c.Long");
                                strSQL.AppendLine(sMinus.ToString());
                                strSQL.AppendFormat(@"FROM [{0}] a", strMasterTableName);
                                strSQL.AppendLine();
                                strSQL.AppendFormat(@"INNER JOIN [{0}Goods] b ON a.CheckID=b.CheckID", strMasterTableName);
                                strSQL.AppendLine();
                                strSQL.AppendFormat(@"INNER JOIN [{0}Detail] c ON b.CheckGoodsID=c.CheckGoodsID", strMasterTableName);
                                strSQL.AppendLine();
                                strSQL.AppendFormat("INNER JOIN (SELECT DISTINCT GoodsID,ColorID,GoodsLong FROM [{0}]) ggg ON b.Goods_No=ggg.GoodsID AND c.ColorID=ggg.ColorID AND c.Long=ggg.GoodsLong",strTempTable3);
                                strSQL.AppendLine();
                                // Check rows with FormulaID '1' are left out of the deduction.
                                strSQL.AppendLine("WHERE ISNULL(a.FormulaID,'')<>'1'");
                                strSQL.AppendLine("GROUP BY b.Goods_No,c.ColorID,c.Long");
                                dataAccess.ExecuteNonQuery(strSQL.ToString());
                            }

                            // This is the same per-size update as the warehouse check, but the
                            // quantity is the net sum of the temp table. For example, CStock S2 of
                            // 10 and checked S2 of 4 give 6, so a count of 7 sets -3.
                            for (int i = 1; i <= intSizeCount; i++)
                            {
                                strSQL.Length = 0;
                                strSQL.AppendLine(@"UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                                strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                                strSQL.AppendLine();
                                strSQL.AppendLine("LEFT JOIN (SELECT Goods_No,ColorId,Long");
                                strSQL.AppendFormat(",SUM(S{0}) Quantity", i);
                                strSQL.AppendLine();
                                strSQL.AppendFormat("FROM [{0}]", strStockTempTable);
                                strSQL.AppendLine();
                                strSQL.AppendLine("GROUP BY Goods_No,ColorId,Long)");
                                strSQL.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                                strSQL.AppendFormat("WHERE a.FieldName='S{0}'", i);
                                dataAccess.ExecuteNonQuery(strSQL.ToString());
                            }
                            // The stock table is dropped here, inside the branch that created it.
                            dataAccess.ExecuteNonQuery(string.Format(@"DROP TABLE [{0}]",strStockTempTable));
                        }
                        else
                        {
                            // Plain customer stock: the summed CStock quantities for the customer,
                            // checked size by size.
                            for (int i = 1; i <= intSizeCount; i++)
                            {
                                strSQL.Length = 0;
                                strSQL.AppendLine(@"UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                                strSQL.AppendFormat(@"FROM [{0}] a", strTempTable3);
                                strSQL.AppendLine();
                                strSQL.AppendLine("LEFT JOIN (SELECT ca.Goods_No,cc.ColorId,cc.Long");
                                strSQL.AppendFormat(",SUM(cc.S{0}) Quantity", i);
                                strSQL.AppendLine();
                                strSQL.AppendLine("FROM CStock ca");
                                strSQL.AppendLine("INNER JOIN CStockDetail cc ON ca.StockCode=cc.StockCode");
                                strSQL.AppendLine("WHERE ca.Customer_ID=@Customer_ID GROUP BY ca.Goods_No,cc.ColorId,cc.Long)");
                                strSQL.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                                strSQL.AppendFormat("WHERE a.FieldName='S{0}'", i);
                                DataAccess.CommandStruct cs6 = new DataAccess.CommandStruct();
                                cs6.CommandText = strSQL.ToString();
                                cs6.CommandType = System.Data.CommandType.Text;
                                cs6.Parameters = new IDataParameter[] { dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.TEXT) };
                                cs6.Parameters[0].Value = customerId;
                                dataAccess.ExecuteNonQuery(cs6);
                            }
                        }

                        
                    }
                }

                // 3.1 将没有基本信息的，补充进去
                strSQL.Length = 0;
                // Barcodes absent from the Barcode table are appended with Status -1, empty text
                // and zero amounts. This runs after the checks, so none of them touch these rows.
                // Location, CartonMark and Size_Class are not listed and stay null.
                strSQL.AppendFormat(@"INSERT INTO [{0}]",strTempTable3);
                strSQL.AppendLine();
                strSQL.AppendLine(@"(OldBarcode,Barcode,Counts,GoodsID,GoodsName,Pattern,Item");
                strSQL.AppendLine(@",UnitPrice,ColorID,ColorName,GoodsLong,GoodsSize");
                strSQL.AppendLine(@",Money,FieldName,StockQuantity,Status,Brand)");
                strSQL.AppendLine(@"SELECT a.OldBarcode,a.Barcode,a.Quantity,'','','',''");
                strSQL.AppendLine(@",0,'','','',''");
                strSQL.AppendLine(@",0,'',0,-1,''");
                strSQL.AppendFormat("FROM [{0}] a",strTempTable2);
                strSQL.AppendLine();
                strSQL.AppendLine("WHERE NOT EXISTS (SELECT * FROM Barcode bar WHERE a.Barcode=bar.Barcode)");
                dataAccess.ExecuteNonQuery(strSQL.ToString());

                // 4. 输出

                strSQL.Length = 0;
                // OldBarcode is returned under the name Barcode, so the caller sees the scanned
                // value, not the formatted one. The other columns are renamed to the goods table's
                // names.
                strSQL.AppendLine(" SELECT OldBarcode Barcode,Counts,GoodsID As Goods_No,GoodsName AS Goods_Name");
                strSQL.AppendLine("      , Pattern,Item,UnitPrice,ColorID, ColorName As Color,GoodsLong AS [Long], GoodsSize AS Size");
                strSQL.AppendLine("      , Money, FieldName,StockQuantity,Status,Brand,Location,CartonMark,Size_Class");
                strSQL.AppendLine(" FROM [" + strTempTable3 + "]");
                DataSet ds = dataAccess.ExecuteQueryDataSet(strSQL.ToString());

                // The result set is read before these tables are dropped.
                dataAccess.ExecuteNonQuery(string.Format(@"DROP TABLE [{0}]",strTempTable3));
                dataAccess.ExecuteNonQuery(string.Format(@"DROP TABLE [{0}]",strTempTable2));
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on any exception, so the connection opened above is closed
                // either way.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

    }
}
