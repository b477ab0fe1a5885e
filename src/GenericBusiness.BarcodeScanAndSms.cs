/*
 * Looks up scanned barcodes and returns goods details, each tagged with a status code, plus
 * wrappers for prices, unposted bills, in/out difference alerts, substitute goods, SMS text and
 * shop staff counts. The barcode lookup is the complex part. It copies the input into a global
 * temp table, joins it to goods, colour, size and price data in a second temp table, then marks
 * failing rows with a negative status through a series of UPDATEs. Optionally it fills stock
 * quantity per size column before adding rows for unknown barcodes and returning the result. All
 * its steps share one DataAccess held in manual connection mode, which is opened at the start and
 * closed in finally. The other methods each create their own DataAccess and issue one command, or
 * one command plus some in-memory filtering.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Dorvitec;
using Dorvitec.DB;
using System.Data.SqlClient;

namespace LorsaTix
{
    public partial class GenericBusiness
    {
        /// <summary>
        /// 根据条形码查询商品资料
        /// </summary>
        /// <param name="userNo">操作人员编码，可为NULL</param>
        /// <param name="customerId">入库客户编码，可为NULL</param>
        /// <param name="dsBarcode">条形码,列名：条形码，数量</param>
        /// <param name="stock">是否获取库存，条形码扫描暂不需要</param>
        /// <param name="isSaveToTemplate">是否以保存的盘点模板来获取库存数量</param>
        /// <returns></returns>
        public DataSet GetGoodsInfoByBarcode(string userNo,string customerId,DataSet dsBarcode, bool stock,bool isSaveToTemplate)
        {
            // This one DataAccess runs every command in the method, so the temp tables created
            // early are still referenced by the later statements through the same object.
            DataAccess da = new DataAccess();
            

            try
            {
                // Manual mode is switched on and the connection opened once here. The finally
                // block closes it and resets the flag whether or not a step throws.
                da.ManualConnection = true;
                da.Open();

                // maxSizeCount sets how many size columns S1..Sn the stock steps cover. If it is
                // zero, those loops run no times and StockQuantity stays at its initial 0.
                int maxSizeCount = GetMaxSizeCount();
            
                // Only the first table of dsBarcode is read. Its rows must have the columns 条形码
                // (barcode) and 数量 (quantity), which are used below.
                DataTable dtBarcode = dsBarcode.Tables[0];
                StringBuilder sbSql = new StringBuilder();

                bool hasRight = false;
                bool isMinusStock;

                // A RightBrand row for this user with Brand '全部' sets hasRight. That makes the
                // per-brand permission step further down skip entirely.
                string sql_right = "SELECT COUNT(0) FROM RightBrand WHERE UserNo=@UserNo AND Brand='全部'";
                DataAccess.CommandStruct csRight = new DataAccess.CommandStruct();
                csRight.CommandText = sql_right;
                csRight.CommandType = CommandType.Text;
                csRight.Parameters = new IDataParameter[] {
                    da.AddParameter("@UserNo",DataAccess.DataType.Varchar)
                };
                csRight.Parameters[0].Value = userNo;
                object obj_right = da.ExecuteScalar(csRight);
                // COUNT returns an int, so unboxing the scalar with a direct cast matches its
                // type.
                hasRight = (int)obj_right >= 1;


                isMinusStock = false;
                // AllowMinusStock is read as text and parsed. A missing customer, a NULL or a
                // non-numeric value leaves m at 0, so isMinusStock is false. A stored 1 makes it
                // true, which later skips the stock check.
                string sql_customer = "SELECT AllowMinusStock FROM Customer WHERE Customer_ID=@Customer_ID";
                DataAccess.CommandStruct csMinus = new DataAccess.CommandStruct();
                csMinus.CommandText = sql_customer;
                csMinus.CommandType = CommandType.Text;
                csMinus.Parameters = new IDataParameter[] {
                    da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar)
                };
                csMinus.Parameters[0].Value = customerId;
                int m = 0;
                object obj_customer = da.ExecuteScalar(csMinus);
                if (obj_customer != DBNull.Value && obj_customer != null)
                {
                    int.TryParse(obj_customer.ToString(), out m);
                }
                isMinusStock = m >= 1;


                // Each call gets its own Guid-named global temp table, so concurrent scans do not
                // share rows. The hyphens in the Guid are why every use of the name is wrapped in
                // brackets.
                string tabTempBarcodeQuantity = "##" + Guid.NewGuid().ToString();
                sbSql.Length = 0;
                // SELECT TOP 0 ... INTO creates an empty table with Barcode's column type and an
                // int Quantity column, without copying any rows.
                sbSql.AppendFormat("SELECT TOP 0 Barcode,CAST(NULL AS INT) Quantity INTO [{0}] FROM Barcode",tabTempBarcodeQuantity);
                da.ExecuteNonQuery(sbSql.ToString());
                // One INSERT is issued per input row with no merging. A barcode scanned on two
                // input rows therefore yields two rows in the result.
                foreach (DataRow dataBarcode in dtBarcode.Rows)
                {
                    sbSql.Length = 0;
                    sbSql.AppendFormat("INSERT INTO [{0}] VALUES(@Barcode,@Quantity)", tabTempBarcodeQuantity);
                    DataAccess.CommandStruct csBarcodeToTemp = new DataAccess.CommandStruct();
                    csBarcodeToTemp.CommandText = sbSql.ToString();
                    csBarcodeToTemp.CommandType = CommandType.Text;
                    csBarcodeToTemp.Parameters = new IDataParameter[] { 
                        da.AddParameter("@Barcode",DataAccess.DataType.Varchar),
                        da.AddParameter("@Quantity",DataAccess.DataType.Int)
                    };
                    csBarcodeToTemp.Parameters[0].Value = dataBarcode["条形码"];
                    // The quantity cell goes through Common.ToInt before binding to the int
                    // parameter.
                    csBarcodeToTemp.Parameters[1].Value = Common.ToInt(dataBarcode["数量"]);

                    da.ExecuteNonQuery(csBarcodeToTemp);
                }
                // The TOP 0 cross join of Barcode, Goods, DictColor and DictSize produces no rows.
                // It is used only to create the result table with those columns' types, plus int
                // Counts, StockQuantity and Status columns.
                string tabTempGoods = "##" + Guid.NewGuid().ToString();
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT TOP 0 bar.Barcode,CAST(NULL AS INT) Counts,g.Goods_No GoodsID,g.Goods_Name GoodsName");
                sbSql.AppendLine(",g.Pattern,g.Item,g.UnitPrice,bar.ColorID,clr.Color ColorName,bar.Long GoodsLong,bar.Size GoodsSize");
                sbSql.AppendLine(",g.UnitPrice Money,s.FieldName,CAST(NULL AS INT) StockQuantity,CAST(NULL AS INT) Status,g.Brand,g.Size_Class");
                sbSql.AppendFormat("INTO [{0}] FROM Barcode bar,Goods g,DictColor clr,DictSize s",tabTempGoods);
                da.ExecuteNonQuery(sbSql.ToString());

                sbSql.Length = 0;
                // The INNER JOIN on Barcode keeps only known barcodes; the others are added at the
                // end with Status -1. The LEFT JOINs keep a row even when goods, colour, size or
                // price is missing. GoodsID and FieldName get '' instead of NULL so the checks
                // below can test them. Price comes from vGoodsDpPrice for this customer, and Money
                // is that price times the quantity: for example, 59.5 times 2 gives 119. Status
                // and StockQuantity start at 0.
                sbSql.AppendFormat("INSERT INTO [{0}]",tabTempGoods);
                sbSql.AppendLine();
                sbSql.AppendLine("(Barcode,Counts,GoodsID,GoodsName,Pattern,Item");
                sbSql.AppendLine(",UnitPrice,ColorID,ColorName,GoodsLong,GoodsSize");
                sbSql.AppendLine(",Money,FieldName,StockQuantity,Status,Brand,Size_Class)");
                sbSql.AppendLine("SELECT a.Barcode,a.Quantity,ISNULL(g.Goods_No,''),g.Goods_Name,g.Pattern,g.Item");
                sbSql.AppendLine(",dp.DpPriceByRetail,bar.ColorID,clr.Color,bar.Long,bar.Size GoodsSize");
                sbSql.AppendLine(",dp.DpPriceByRetail*a.Quantity,ISNULL(s.FieldName,''),0,0,g.Brand,g.Size_Class");
                sbSql.AppendFormat("FROM [{0}] a",tabTempBarcodeQuantity);
                sbSql.AppendLine();
                sbSql.AppendLine("INNER JOIN Barcode bar ON a.Barcode=bar.Barcode");
                sbSql.AppendLine("LEFT JOIN Goods g ON bar.Goods_No=g.Goods_No");
                sbSql.AppendLine("LEFT JOIN vGoodsColor clr ON bar.Goods_No=clr.Goods_No AND bar.ColorID=clr.ColorID");
                sbSql.AppendLine("LEFT JOIN DictSize s ON g.Size_Class=s.Size_Class AND bar.Size=s.Size");
                sbSql.AppendLine("LEFT JOIN vGoodsDpPrice dp ON bar.Goods_No=dp.Goods_No AND dp.Customer_ID=@Customer_ID");
                DataAccess.CommandStruct csInsertTempGoods = new DataAccess.CommandStruct();
                csInsertTempGoods.CommandText = sbSql.ToString();
                csInsertTempGoods.CommandType = CommandType.Text;
                csInsertTempGoods.Parameters = new IDataParameter[] { 
                    da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar)
                };
                csInsertTempGoods.Parameters[0].Value = customerId;
                da.ExecuteNonQuery(csInsertTempGoods);

                // The checks below only touch rows still at Status 0, so the first failing check
                // decides the code. In order: -4 when the goods number is not in Goods, -5 when
                // the colour is not listed for that goods, -6 when the length is not in GoodsLong,
                // and -7 when the size maps to no field name.
                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-4");
                sbSql.AppendFormat("FROM [{0}] a",tabTempGoods);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM Goods g WHERE a.GoodsID=g.Goods_No)");
                da.ExecuteNonQuery(sbSql.ToString());

                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-5");
                sbSql.AppendFormat("FROM [{0}] a",tabTempGoods);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM vGoodsColor clr WHERE a.GoodsID=clr.Goods_No AND a.ColorID=clr.ColorID)");
                da.ExecuteNonQuery(sbSql.ToString());

                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-6");
                sbSql.AppendFormat("FROM [{0}] a",tabTempGoods);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM GoodsLong l WHERE a.GoodsID=l.Goods_No AND a.GoodsLong=l.Long)");
                da.ExecuteNonQuery(sbSql.ToString());

                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-7");
                sbSql.AppendFormat("FROM [{0}] a",tabTempGoods);
                sbSql.AppendLine();
                // An empty FieldName here means the LEFT JOIN to DictSize found no row for the
                // goods' size class and the barcode's size.
                sbSql.AppendLine("WHERE a.Status=0 AND ISNULL(FieldName,'')=''");
                da.ExecuteNonQuery(sbSql.ToString());

                //有些情况下，SIZE为007,FIELDNAME为007(没有关联成功)
                sbSql.Length = 0;
                // This second -7 pass catches rows whose size did map to a field name, but where
                // that field is not among the goods' own sizes in vGoodsSize. It checks
                // ISNULL(Status,0), so a NULL status also counts as unflagged.
                sbSql.AppendLine("UPDATE a SET Status=-7");
                sbSql.AppendFormat("FROM [{0}] a \n",tabTempGoods);
                sbSql.AppendLine("WHERE ISNULL(a.Status,0)=0 AND NOT EXISTS(SELECT * FROM vGoodsSize Z WHERE a.GoodsID = Z.Goods_No AND a.FieldName = Z.FieldName)");
                da.ExecuteNonQuery(sbSql.ToString());

                // Without the all-brands right, any unflagged row whose Brand has no RightBrand
                // row for this user becomes -2. A NULL Brand never matches, so such rows also get
                // -2.
                if (!hasRight)
                {
                    sbSql.Length = 0;
                    sbSql.AppendLine("UPDATE a SET Status=-2");
                    sbSql.AppendFormat("FROM [{0}] a",tabTempGoods);
                    sbSql.AppendLine();
                    sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM RightBrand rb WHERE rb.UserNo=@UserNo AND a.Brand=rb.Brand)");
                    DataAccess.CommandStruct csRightBrand = new DataAccess.CommandStruct();
                    csRightBrand.CommandText = sbSql.ToString();
                    csRightBrand.CommandType = CommandType.Text;
                    csRightBrand.Parameters = new IDataParameter[] {
                        da.AddParameter("@UserNo",DataAccess.DataType.Varchar)
                    };
                    csRightBrand.Parameters[0].Value = userNo;

                    da.ExecuteNonQuery(csRightBrand);
                }

                // Stock is filled only when the caller asks for it and the customer's
                // AllowMinusStock is off. Otherwise StockQuantity stays 0 and no row gets -3.
                if (stock && ! isMinusStock)
                {
                    if (isSaveToTemplate)
                    {
                        //采用以保存的盘点模板来获取公司可用库存
                        #region 以保存的盘点模板来获取公司可用库存
                        StringBuilder sbSize = new StringBuilder();
                        StringBuilder sbSizeSum = new StringBuilder();
                        // These loops build column lists for the size columns. For example,
                        // maxSizeCount 3 gives ",S1,S2,S3" and
                        // ",(-1)*SUM(S1),(-1)*SUM(S2),(-1)*SUM(S3)".
                        for (int i = 1; i <= maxSizeCount; i++)
                        {
                            sbSize.AppendFormat(",S{0}", i);
                            sbSizeSum.AppendFormat(",(-1)*SUM(S{0})", i);
                        }
                        // This third temp table holds one row per stock detail for the scanned
                        // goods, colour and length combinations, with one column per size.
                        string tabTempStock = "##" + Guid.NewGuid().ToString();

                        sbSql.Length = 0;
                        // SELECT ... INTO creates tabTempStock from this customer's CStock detail
                        // rows. The DISTINCT subquery limits it to the goods, colour and length
                        // combinations present in the scan.
                        sbSql.AppendLine("SELECT a.Goods_No,c.ColorID,c.Long");
                        sbSql.AppendLine(sbSize.ToString());
                        sbSql.AppendFormat("INTO [{0}]",tabTempStock);
                        sbSql.AppendLine();
                        sbSql.AppendLine("FROM CStock a");
                        sbSql.AppendLine("INNER JOIN CStockDetail c ON a.StockCode=c.StockCode");
                        sbSql.AppendFormat("INNER JOIN (SELECT DISTINCT GoodsID,ColorID,GoodsLong FROM [{0}]) ggg ON a.Goods_No=ggg.GoodsID AND c.ColorID=ggg.ColorID AND c.Long=ggg.GoodsLong", tabTempGoods);
                        sbSql.AppendLine();
                        sbSql.AppendLine("WHERE a.Customer_ID=@Customer_ID");
                        DataAccess.CommandStruct csStock = new DataAccess.CommandStruct();
                        csStock.CommandText = sbSql.ToString();
                        csStock.CommandType = CommandType.Text;
                        csStock.Parameters = new IDataParameter[] { 
                            da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar)
                        };
                        csStock.Parameters[0].Value = customerId;
                        da.ExecuteNonQuery(csStock);

                        
                        // Each CheckWrap row for the customer names a master table X. The query
                        // below also expects matching tables named XGoods and XDetail.
                        string sqlWrap = "SELECT MasterTableName FROM CheckWrap WHERE Customer_ID=@Customer_ID";
                        DataAccess.CommandStruct csWrap = new DataAccess.CommandStruct();
                        csWrap.CommandText = sqlWrap;
                        csWrap.CommandType = CommandType.Text;
                        csWrap.Parameters = new IDataParameter[] { 
                            da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar)
                        };
                        csWrap.Parameters[0].Value = customerId;


                        DataTable dtWrap = da.ExecuteQueryDataTable(csWrap);
                        foreach (DataRow r in dtWrap.Rows)
                        {
                            string checkBillMaster = r[0].ToString();
                            // Names that IsExistObject does not report as a user table are
                            // skipped, so a stale CheckWrap entry does not stop the scan.
                            if (!IsExistObject(checkBillMaster, "IsUserTable"))
                            {
                                continue;
                            }
                            sbSql.Length = 0;
                            // Saved check quantities are added as negated sums, so adding up all
                            // rows per size later subtracts them from stock. For example, stock of
                            // 10 in S2 and a saved check row of 3 give rows of 10 and -3, for a
                            // result of 7.
                            sbSql.AppendFormat("INSERT INTO [{0}](Goods_No,ColorID,Long{1})", tabTempStock, sbSize);
                            sbSql.AppendLine();
                            sbSql.AppendLine("SELECT b.Goods_No,c.ColorID,c.Long");
                            sbSql.AppendLine(sbSizeSum.ToString());
                            sbSql.AppendFormat("FROM [{0}] a", checkBillMaster);
                            sbSql.AppendLine();
                            sbSql.AppendFormat("INNER JOIN [{0}Goods] b ON a.CheckID=b.CheckID", checkBillMaster);
                            sbSql.AppendLine();
                            sbSql.AppendFormat("INNER JOIN [{0}Detail] c ON b.CheckGoodsID=c.CheckGoodsID", checkBillMaster);
                            sbSql.AppendLine();
                            sbSql.AppendFormat("INNER JOIN (SELECT DISTINCT GoodsID,ColorID,GoodsLong FROM [{0}]) ggg ON b.Goods_No=ggg.GoodsID AND c.ColorID=ggg.ColorID AND c.Long=ggg.GoodsLong", tabTempGoods);
                            sbSql.AppendLine();
                            // Rows whose FormulaID is '1' are left out. A NULL FormulaID is
                            // treated as '' and kept.
                            sbSql.AppendLine("WHERE ISNULL(a.FormulaID,'')<>'1'");
                            sbSql.AppendLine("GROUP BY b.Goods_No,c.ColorID,c.Long");
                            da.ExecuteNonQuery(sbSql.ToString());
                        }
                        

                        // One UPDATE runs per size column because each row's FieldName names the
                        // column holding its quantity. A row with FieldName 'S2' gets SUM(S2) for
                        // its goods, colour and length, or 0 if there is none. The CASE sets -3
                        // when Counts exceeds that quantity, and it does so regardless of any
                        // earlier status: Counts 5 against 3 becomes -3, while Counts 3 keeps its
                        // status. Rows whose FieldName is not S1..Sn are untouched.
                        for (int i = 1; i <= maxSizeCount; i++)
                        {
                            sbSql.Length = 0;
                            sbSql.AppendLine("UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                            sbSql.AppendFormat("FROM [{0}] a", tabTempGoods);
                            sbSql.AppendLine();
                            sbSql.AppendLine("LEFT JOIN (SELECT Goods_No,ColorId,Long");
                            sbSql.AppendFormat(",SUM(S{0}) Quantity",i);
                            sbSql.AppendLine();
                            sbSql.AppendFormat("FROM [{0}]",tabTempStock);
                            sbSql.AppendLine();
                            sbSql.AppendLine("GROUP BY Goods_No,ColorId,Long)");
                            sbSql.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                            sbSql.AppendFormat("WHERE a.FieldName='S{0}'",i);
                            da.ExecuteNonQuery(sbSql.ToString());
                        }
                        // The stock table is needed only by the loop above, so it is dropped as
                        // soon as that loop finishes.
                        da.ExecuteNonQuery(String.Format("DROP TABLE [{0}]", tabTempStock));

                        #endregion
                    }
                    else
                    {
                        //采用根据商品，颜色，长度汇总公司所有库存
                        for (int i = 1; i <= maxSizeCount; i++)
                        {
                            sbSql.Length = 0;
                            sbSql.AppendLine("UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                            sbSql.AppendFormat("FROM [{0}] a", tabTempGoods);
                            sbSql.AppendLine();
                            sbSql.AppendLine("LEFT JOIN (SELECT ca.Goods_No,cc.ColorId,cc.Long");
                            sbSql.AppendFormat(",SUM(cc.S{0}) Quantity",i);
                            sbSql.AppendLine();
                            sbSql.AppendLine("FROM CStock ca");
                            sbSql.AppendLine("INNER JOIN CStockDetail cc ON ca.StockCode=cc.StockCode");
                            sbSql.AppendLine("WHERE ca.Customer_ID=@Customer_ID GROUP BY ca.Goods_No,cc.ColorId,cc.Long)");
                            sbSql.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                            sbSql.AppendFormat("WHERE a.FieldName='S{0}'",i);
                            DataAccess.CommandStruct csStock = new DataAccess.CommandStruct();
                            csStock.CommandText = sbSql.ToString();
                            csStock.CommandType = CommandType.Text;
                            csStock.Parameters = new IDataParameter[] { 
                                da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar)
                            };
                            csStock.Parameters[0].Value = customerId;

                            da.ExecuteNonQuery(csStock);
                        }
                    }
                }

                // Barcodes missing from the Barcode table were dropped by the earlier INNER JOIN.
                // Here they are added back with blank fields, zero amounts and Status -1.
                // Size_Class is not in the column list, so it stays NULL for these rows, and none
                // of the checks above ever saw them.
                sbSql.Length = 0;
                sbSql.AppendFormat("INSERT INTO [{0}]", tabTempGoods);
                sbSql.AppendLine();
                sbSql.AppendLine("(Barcode,Counts,GoodsID,GoodsName,Pattern,Item");
                sbSql.AppendLine(",UnitPrice,ColorID,ColorName,GoodsLong,GoodsSize");
                sbSql.AppendLine(",Money,FieldName,StockQuantity,Status,Brand)");
                sbSql.AppendLine("SELECT a.Barcode,a.Quantity,'','','',''");
                sbSql.AppendLine(",0,'','','',''");
                sbSql.AppendLine(",0,'',0,-1,''");
                sbSql.AppendFormat("FROM [{0}] a", tabTempBarcodeQuantity);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE NOT EXISTS (SELECT * FROM Barcode bar WHERE a.Barcode=bar.Barcode)");
                da.ExecuteNonQuery(sbSql.ToString());

                sbSql.Length = 0;

                // Columns are aliased to the names callers read (Goods_No, Goods_Name, Color,
                // Size), and a NULL Counts is returned as 0.
                sbSql.AppendLine(" SELECT Barcode,ISNULL(Counts,0) AS Counts,GoodsID As Goods_No,GoodsName As Goods_Name,Pattern,Item,UnitPrice,ColorID,ColorName As Color, ");
                sbSql.AppendLine("        GoodsLong, GoodsSize As Size,Money,FieldName,StockQuantity,Status,Brand,Size_Class");
                sbSql.AppendLine( " FROM [" + tabTempGoods + "]");

                // The result is loaded into the DataSet before the temp tables are dropped, so the
                // returned data does not depend on them.
                DataSet ds = da.ExecuteQueryDataSet(sbSql.ToString());
                da.ExecuteNonQuery(String.Format("DROP TABLE [{0}]", tabTempGoods));
                da.ExecuteNonQuery(String.Format("DROP TABLE [{0}]", tabTempBarcodeQuantity));

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs on both success and exception, so the manual connection is closed and
                // the flag reset after every call.
                da.Close();
                da.ManualConnection = false;                
            }
           
        }

        /// <summary>
        /// 获取商品最后一次价格
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public decimal GetDealeReturnBalancePrice(string customerId, string goodsId)
        {
            // The stored procedure returns the price through an output parameter, not a result
            // set.
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetDealeReturnBalancePrice";
            cs.CommandType = CommandType.StoredProcedure;
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@customer_id",DataAccess.DataType.Varchar),
                da.AddParameter("@goods_no",DataAccess.DataType.Varchar),
                da.AddParameter("@BalancePrice",DataAccess.DataType.Decimal)
            };
            parameters[0].Value = customerId;
            parameters[1].Value = goodsId;
            // The cast relies on AddParameter returning a SqlParameter. Precision 11 and scale 4
            // give the output a decimal(11,4) shape, with up to 7 digits before the point and 4
            // after.
            SqlParameter sqlParameter = (SqlParameter)parameters[2];
            sqlParameter.Direction = ParameterDirection.Output;
            sqlParameter.Precision = 11;
            sqlParameter.Scale = 4;
            cs.Parameters = parameters;

            da.ExecuteNonQuery(cs);

            // The output value is read after execution. A NULL or unparsable value leaves result
            // at 0.0, so callers cannot tell a missing price from a zero price.
            Object obj = parameters[2].Value;
            decimal result = 0.0M;
            if (obj != DBNull.Value && obj != null)
                decimal.TryParse(obj.ToString(), out result);
            return result;
        }


        /// <summary>
        /// 获取网址
        /// </summary>
        /// <returns></returns>
        public DataSet GetWebAddress()
        {
            // Returns every row and column of WebAddress in a new DataSet.
            DataAccess da = new DataAccess();
            return da.ExecuteQueryDataSet("SELECT * FROM WebAddress");
        }

        /// <summary>
        /// 查询客户未过账单据
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataSet GetUnPostedBillByCustomer(string customerId,DateTime date)
        {
            // Customer and date are passed straight to the stored procedure, and its result sets
            // are returned as they come.
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnPostedBillByCustomer";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[] { 
                da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar),
                da.AddParameter("@Date",DataAccess.DataType.DateTime)
            };
            cs.Parameters[0].Value = customerId;
            cs.Parameters[1].Value = date;

            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 查询仓库未过账单据
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public DataSet GetUnPostedBillByWarehouse(string customerId, DateTime date)
        {
            // The value received as customerId is bound to @Warehouse_No, so callers pass a
            // warehouse number in this argument.
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetUnPostedBillByWarehouse";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[] { 
                da.AddParameter("@Warehouse_No",DataAccess.DataType.Varchar),
                da.AddParameter("@Date",DataAccess.DataType.DateTime)
            };
            cs.Parameters[0].Value = customerId;
            cs.Parameters[1].Value = date;

            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="tel"></param>
        /// <param name="message"></param>
        [Obsolete("请使用Torvoza.Sms.dll中的Business.SendMessage")]
        public void SendMessage(string tel,string message)
        {
            // Hands both arguments to SmsUtils.SendMessage. The Obsolete attribute makes the
            // compiler warn at every call site.
            SmsUtils.SendMessage(tel, message);
        }

        /// <summary>
        /// Runs the given SQL text exactly as passed and returns whatever result sets it produces.
        /// </summary>
        public DataSet ExecuteToDataSet(string sql)
        {
            DataAccess da = new DataAccess();
            return da.ExecuteQueryDataSet(sql);
        }

        /// <summary>
        /// 获取出入库次数差异警示
        /// </summary>
        /// <param name="customerID"></param>
        /// <param name="dateBegin"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        public DataSet GetAlertOutInDiffQuantity(string customerID,DateTime dateBegin,DateTime dateEnd)
        {
            // Only the customer ID goes to the stored procedure. The date range and the bill type
            // exclusion are applied afterwards, in memory, on the returned table.
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@customerID",DataAccess.DataType.Varchar)
            };
            parameters[0].Value = customerID;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_AlertOutInDiffQuantity";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            DataTable dataResult = da.ExecuteQueryDataTable(cs);
            // Clone copies only the schema, giving an empty table that receives the rows kept by
            // the filter below.
            DataTable dataClone = dataResult.Clone();
            string filterSql = "BillType<>'店铺退货单'";
            // DateTime.MinValue as dateBegin means no lower bound. For dateEnd, both MinValue and
            // MaxValue mean no upper bound.
            if (dateBegin != DateTime.MinValue)
            {
                // ToShortDateString drops the time and follows the current culture's date format.
                // That string is then parsed as a date literal inside the DataTable.Select
                // expression.
                filterSql +=string.Format(" AND InBillDate >= '{0}' ", dateBegin.ToShortDateString());
            }
            if (dateEnd != DateTime.MinValue &&
                dateEnd!=DateTime.MaxValue)
            {
                filterSql +=string.Format(" AND InBillDate <= '{0}' ", dateEnd.ToShortDateString());
            }
            // Select returns rows that are not BillType '店铺退货单' and that fall inside any bounds
            // added above. ImportRow then copies each one into the clone.
            DataRow[] dataRows = dataResult.Select(filterSql);
            foreach (DataRow da1 in dataRows)
            {
                dataClone.ImportRow(da1);
            }
            // The table is named OutInDiffQuantity before it is wrapped in a new DataSet for the
            // caller.
            dataClone.TableName = "OutInDiffQuantity";
            DataSet ds = new DataSet();
            ds.Tables.Add(dataClone);
            return ds;
        }

        /// <summary>
        /// 获取出入库次数差异明细警示
        /// </summary>
        /// <param name="billID"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public DataSet GetAlertOutInDiffDetail(String billID,string billType)
        {            
            // The bill ID and bill type go to the stored procedure, and its result is returned
            // unchanged.
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]{
                da.AddParameter("@billID",DataAccess.DataType.Varchar),
                da.AddParameter("@billType",DataAccess.DataType.Varchar)
            };
            parameters[0].Value = billID;
            parameters[1].Value = billType;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_AlertOutInDiffDetail";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 取得商品替代品
        /// </summary>
        /// <param name="goods_no"></param>
        /// <returns></returns>
        public DataSet GetGoodsTiDai(string goods_no)
        {
            // The trailing comma in the array initializer is legal C# and still creates a
            // one-element array.
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@goods_no",DataAccess.DataType.Varchar),
            };
            parameters[0].Value = goods_no;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetGoodsTidai";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 取得短信模板
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetSmsMessage(string name)
        {            
            // Reads the Data column of the SmsMessageDef row with this Name. If several rows
            // match, ExecuteScalar returns the first row's value.
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT Data FROM [SmsMessageDef]");
            sbSql.AppendLine("WHERE Name=@Name");
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@Name",DataAccess.DataType.Varchar)
            };
            parameters[0].Value = name;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbSql.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;
            object obj = da.ExecuteScalar(cs);
            // Both a missing row and a NULL Data value give string.Empty, so an empty template and
            // an absent one look the same to callers.
            if (obj == DBNull.Value||obj==null)
                return string.Empty;
            else
                return obj.ToString();
        }

        /// <summary>
        /// 添加门店店员人数
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <param name="date"></param>
        /// <param name="managerQuantity"></param>
        /// <param name="assistantQuantity"></param>
        /// <param name="guideQuantity"></param>
        public void InsertShopSalesmanQuantity(string customer_ID,DateTime date,int managerQuantity,int assistantQuantity,int guideQuantity)
        {
            // Inserts one row with no duplicate check. IsExistsShopSalesmanQuantity is the method
            // that tests for an existing record on a day.
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("INSERT INTO ShopSalesmanQuantity");
            sbSql.AppendLine("(Customer_ID,CheckDate,ManagerQuantity,AssistantQuantity,GuideQuantity)");
            sbSql.AppendLine("VALUES(@Customer_ID,@Date,@ManagerQuantity,@AssistantQuantity,@GuideQuantity)");
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar),
                da.AddParameter("@Date",DataAccess.DataType.DateTime),
                da.AddParameter("@ManagerQuantity",DataAccess.DataType.Int),
                da.AddParameter("@AssistantQuantity",DataAccess.DataType.Int),
                da.AddParameter("@GuideQuantity",DataAccess.DataType.Int)
            };
            parameters[0].Value=customer_ID;
            parameters[1].Value = date;
            parameters[2].Value = managerQuantity;
            parameters[3].Value = assistantQuantity;
            parameters[4].Value = guideQuantity;
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sbSql.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;
            da.ExecuteNonQuery(cs);
        }

        
        /// <summary>
        /// 根据日期检查门店店员人数记录是否已存在
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool IsExistsShopSalesmanQuantity(string customer_ID,DateTime date)
        {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // DATEDIFF(DAY, ...) = 0 matches any CheckDate on the same calendar day as @Date,
            // whatever the time of day.
            cs.CommandText = "SELECT COUNT(*) FROM ShopSalesmanQuantity WHERE Customer_ID=@Customer_ID AND DATEDIFF(DAY,CheckDate,@Date)=0";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[] { 
                da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar),
                da.AddParameter("@Date",DataAccess.DataType.DateTime)
            };
            cs.Parameters[0].Value = customer_ID;
            cs.Parameters[1].Value = date;
            object obj=da.ExecuteScalar(cs);
            if (obj == DBNull.Value || obj == null)
                return false;
            else
            {
                // The count is parsed from text; a failed parse leaves i at 0, which returns
                // false.
                int i = 0;
                int.TryParse(obj.ToString(), out i);
                return i >= 1;
            }
        }

        /// <summary>
        /// 获取门店店员人数记录
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataSet GetShopSalesmanQuantity(string customer_ID,DateTime beginDate,DateTime endDate)
        {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // Both bounds compare calendar days, so the range includes the whole begin and end
            // days whatever their times. A begin date after the end date matches no rows.
            cs.CommandText = "SELECT * FROM ShopSalesmanQuantity WHERE Customer_ID=@Customer_ID AND DATEDIFF(DAY,@BeginDate,CheckDate)>=0 AND DATEDIFF(DAY,@EndDate,CheckDate)<=0";
            cs.CommandType = CommandType.Text;
            cs.Parameters = new IDataParameter[] { 
                da.AddParameter("@Customer_ID",DataAccess.DataType.Varchar),
                da.AddParameter("@BeginDate",DataAccess.DataType.DateTime),
                da.AddParameter("@EndDate",DataAccess.DataType.DateTime)
            };
            cs.Parameters[0].Value = customer_ID;
            cs.Parameters[1].Value = beginDate;
            cs.Parameters[2].Value = endDate;
            return da.ExecuteQueryDataSet(cs);
        }

        [Obsolete("请使用Torvoza.Sms.dll中的Business.GetAddVipSmsMessage")]
        public string GetAddVipSmsMessage(string vip,out string mobileNo)
        {
            // The out parameter is set to empty before anything else, so every return path leaves
            // mobileNo assigned. An empty vip returns without calling the database.
            mobileNo = string.Empty;
            if (string.IsNullOrEmpty(vip))
                return string.Empty;
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { 
                da.AddParameter("@Vip",DataAccess.DataType.Varchar),
                da.AddParameter("@Message",DataAccess.DataType.Varchar,1000),
                da.AddParameter("@MobileNo",DataAccess.DataType.Varchar,1000)
            };
            parameters[0].Value = vip;
            // The message and mobile number come back as output parameters, each declared with
            // size 1000.
            parameters[1].Direction = ParameterDirection.Output;
            parameters[2].Direction = ParameterDirection.Output;
            
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetAddVipSmsMessage";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;
            da.ExecuteNonQuery(cs);
            // The message is returned only when a non-empty mobile number also came back. If
            // mobileNo is empty, the result is string.Empty even when the procedure set a message.
            Object obj_mobile = parameters[2].Value;
            if (obj_mobile == DBNull.Value || obj_mobile == null)
                return string.Empty;
            else
            {
                mobileNo = obj_mobile.ToString();
                if (string.IsNullOrEmpty(mobileNo))
                    return string.Empty;
                else
                {
                    Object obj_message = parameters[1].Value;
                    if (obj_message == DBNull.Value || obj_message == null)
                        return string.Empty;
                    else
                        return obj_message.ToString();
                }
            }
        }

    }
}
