/*
 * Turns scanned barcodes and goods labels into goods rows for a document screen, gives each row a
 * status code, and adds two small standalone lookups. GetGoodsInfoByBarcode copies the input rows
 * into a ## temporary table and groups them. It matches them against BarCode, GoodsLabel or both,
 * then joins goods, colour, size and price data. It then runs a fixed sequence of UPDATE
 * statements that stamp Status codes for missing data, label status, brand rights and stock
 * shortfall, and finally returns the rows and drops its temporary tables. All of that SQL runs
 * through one DataAccess that is opened once and closed in the finally block, so later steps work
 * against the temporary tables created by earlier ones. CheckIsLabel is called per input row
 * during the copy, while GetColumnValue and GetInnerShopDiscount each open their own DataAccess.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Dorvitec.DB;


namespace LorsaTix
{
    /// <summary>
    /// 视图实体通用代码
    /// </summary>
    public partial class GenericBusiness
    {
        #region GetGoodsInfoByBarcode/扫描条码返回货品信息
        /// <summary>
        /// 扫描条码返回货品信息
        /// </summary>
        /// <param name="customerId">往来单位</param>
        /// <param name="warehouseNo">仓库编号</param>
        /// <param name="dsBarcode">条码数据集</param>
        /// <param name="isCheckStock">是否校验库存冻结数量</param>
        /// <param name="isCheckCStock">是否校验往来单位库存</param>
        /// <param name="isSaveToTemplate">是否保存到模板步骤</param>
        /// <param name="isPriceByBatch">是否按批发价</param>
        /// <param name="intType">类型1为条码查询</param>
        /// <param name="labelstatus">0代表是条码单据，非0代表标签单据（按废弃状态自动过滤）</param>
        /// <returns>货品信息数据集</returns>
        public DataSet GetGoodsInfoByBarcode(string userNo, string customerId, string warehouseNo, DataSet dsBarcode, bool isCheckStock, bool isCheckCStock, bool isSaveToTemplate, bool isPriceByBatch, int intType, string labelstatus)
        {
            // Only the first table of dsBarcode is read; each row must carry 条形码, 数量 and
            // OldBarcode columns, while 仓位 and 箱号 are optional and are probed here so the insert
            // loop can send empty strings instead of reading missing columns.
            DataTable dtBarcode = dsBarcode.Tables[0];
            bool isLocationTable = dtBarcode.Columns.Contains("仓位");
            bool isCartonMarkTable = dtBarcode.Columns.Contains("箱号");
            //获取本地嵌入零售表名
            string strTableNameIn = "##" + Guid.NewGuid().ToString().Replace('-', '_');

            // strTableNameIn had its hyphens replaced above because it is spliced into SQL without
            // square brackets, unlike the other temporary table names, and a hyphen would break
            // the unbracketed identifier.
            bool isPos = false;
            if (intType == 1)
            {
                isPos = true;
            }

            // ResetBarcodeByOption receives dtBarcode before any row is copied to the database,
            // and isPos (true only for intType 1) is passed only to it.
            ResetBarcodeByOption(userNo, customerId, dtBarcode, isPos);

            //批量查询该款是否有权限查看
            DataAccess da = new DataAccess();

            try
            {
                // The connection is opened once here and closed only in the finally block, so
                // every statement below, including creation and use of the ## temporary tables,
                // runs between these two points on the same DataAccess.
                da.ManualConnection = true;
                da.Open();
                // maxSizeCount bounds the S1..Sn loops below, one column per pass; with 3 the
                // stock updates cover S1, S2 and S3, and a row whose FieldName lies outside that
                // range keeps StockQuantity 0 and is never marked short.
                int maxSizeCount = GetMaxSizeCount();//最大尺码档位数
                StringBuilder sbSql = new StringBuilder();

                //用户是否全部权限
                bool isAllBrand = false;
                sbSql.Length = 0;
                // Any RightBrand row with Brand '全部' for the user counts as access to every brand;
                // COUNT yields an int, which the cast below relies on, and a true result skips the
                // brand-rights update later on.
                sbSql.Append("SELECT COUNT(0) FROM RightBrand WHERE UserNo=@UserNo AND Brand='全部'");
                DataAccess.CommandStruct csAllBrand = new DataAccess.CommandStruct();
                csAllBrand.CommandText = sbSql.ToString();
                csAllBrand.CommandType = CommandType.Text;
                csAllBrand.Parameters = new IDataParameter[]
                    {
                        da.AddParameter("@UserNo", DataAccess.DataType.NText)
                    };
                csAllBrand.Parameters[0].Value = userNo;
                object obAllBrand = da.ExecuteScalar(csAllBrand);
                isAllBrand = (int)obAllBrand >= 1;

                bool isAllowMinusStock = false;
                //处理往来单位允许负库存
                if (isCheckCStock)
                {
                    #region 往来单位允许负库存
                    // AllowMinusStock is read only when customer stock checking is requested; a
                    // missing customer, NULL or non-numeric value leaves it 0, so
                    // isAllowMinusStock is true only for 1 or more, and true turns the customer
                    // stock check below off.
                    DataAccess.CommandStruct cscCustomer = new DataAccess.CommandStruct();
                    cscCustomer.CommandText = "SELECT AllowMinusStock FROM Customer WHERE Customer_ID=@Customer_ID";
                    cscCustomer.CommandType = CommandType.Text;
                    cscCustomer.Parameters = new IDataParameter[]
                        {
                            da.AddParameter("@Customer_ID", DataAccess.DataType.NText)
                        };
                    cscCustomer.Parameters[0].Value = customerId;
                    int AllowMinusStock = 0;
                    object objCustomer = da.ExecuteScalar(cscCustomer);
                    if (objCustomer != DBNull.Value && objCustomer != null)
                    {
                        int.TryParse(objCustomer.ToString(), out AllowMinusStock);
                    }
                    isAllowMinusStock = AllowMinusStock >= 1;
                    #endregion
                }

                #region 条码的处理
                #region 优化条码查询的统计量级 得到由OldBarcode 和 Barcode 组成的Barcode

                // The first ## table holds one row per input row; SELECT TOP 0 ... INTO only
                // copies the column shapes of Barcode plus the cast columns, without copying any
                // data.
                string strTableNameBarcode = "##" + Guid.NewGuid().ToString();
                #region 过滤重复条码
                sbSql.Length = 0;
                sbSql.AppendFormat("SELECT TOP 0 CAST(Barcode AS VARCHAR(50)) OldBarcode, CAST(Barcode AS VARCHAR(50)) AS BarCode,CAST(NULL AS INT) Quantity,CAST(NULL AS VARCHAR(50)) Location,CAST(NULL AS VARCHAR(50)) CartonMark INTO [{0}] FROM Barcode", strTableNameBarcode);
                da.ExecuteNonQuery(sbSql.ToString());
                // Each input row is inserted with its own parameterised command, so N scanned rows
                // cost N round trips, plus one CheckIsLabel query per row when intType is 2 or 3.
                foreach (DataRow dr in dtBarcode.Rows)
                {
                    sbSql.Length = 0;
                    sbSql.AppendFormat("INSERT INTO [{0}] VALUES(@OldBarcode,@Barcode,@Quantity,@Location,@CartonMark)", strTableNameBarcode);
                    DataAccess.CommandStruct cscBarVadi = new DataAccess.CommandStruct();
                    cscBarVadi.CommandText = sbSql.ToString();
                    cscBarVadi.CommandType = CommandType.Text;
                    // The indexes used below address this array, not the VALUES list: 0 Barcode, 1
                    // Quantity, 2 Location, 3 CartonMark, 4 OldBarcode.
                    cscBarVadi.Parameters = new IDataParameter[]
                    {
                           da.AddParameter("@Barcode", DataAccess.DataType.NText, 30),
                           da.AddParameter("@Quantity", DataAccess.DataType.Int),
                           da.AddParameter("@Location", DataAccess.DataType.NText),
                           da.AddParameter("@CartonMark", DataAccess.DataType.NText),
                           da.AddParameter("@OldBarcode", DataAccess.DataType.NText)
                    };
                    // In modes 2 and 3, when OldBarcode is an existing GoodsLabel number that
                    // label number becomes the lookup code, so it can match GoodsLabel.LabelNo
                    // later; otherwise the 条形码 value is used. The && short-circuits, so no label
                    // query runs for other modes.
                    if ((intType == 2 || intType == 3) && CheckIsLabel(dr["OldBarcode"].ToString().Trim()))
                    {
                        cscBarVadi.Parameters[0].Value = dr["OldBarcode"];
                    }
                    else
                    {
                        cscBarVadi.Parameters[0].Value = dr["条形码"];
                    }
                    cscBarVadi.Parameters[1].Value = dr["数量"];
                    cscBarVadi.Parameters[2].Value = isLocationTable ? dr["仓位"] : string.Empty;
                    cscBarVadi.Parameters[3].Value = isCartonMarkTable ? dr["箱号"] : string.Empty;
                    // OldBarcode is stored beside the lookup code so the final result can report
                    // the code as it was scanned while BarCode drives all matching.
                    cscBarVadi.Parameters[4].Value = dr["OldBarcode"];
                    da.ExecuteNonQuery(cscBarVadi);
                }
                //1,其一：有OldBarcode的  OldBarcode Barcode 连动关联(无OldBarcode的  OldBarcode 自动等于 Barcode)
                //2,其二：相同OldBarcode，算一次(无OldBarcode的 以Barcode算一次)
                #endregion
                string strTableNameBarcode_2 = "##" + Guid.NewGuid().ToString();
                // Rows are collapsed on OldBarCode, BarCode, Location and CartonMark with
                // quantities summed; two scans of the same code at one location with 2 and 3
                // become one row with Quantity 5, while the same code at two locations stays two
                // rows.
                sbSql.Length = 0;
                //修改新条码规则后，相同新条码和对应旧条码相同的分为一组（原为只以新条码进行分组,相应的下方读取它的地方要同时修正规则，以免叠加错误）
                sbSql.AppendFormat("SELECT OldBarCode,BarCode,SUM(Quantity) AS Quantity,Location,CartonMark INTO [{0}] FROM [{1}] A GROUP BY OldBarCode,BarCode,Location,CartonMark", strTableNameBarcode_2, strTableNameBarcode);
                da.ExecuteNonQuery(sbSql.ToString());
                // strTableName is the result table that every later status update, stock check and
                // the final SELECT read and write.
                string strTableName = "##" + Guid.NewGuid().ToString();
                #endregion

                #region 查出所有条码的状况插入条码临时表
                sbSql.Length = 0;
                // This TOP 0 SELECT INTO over a cross join only borrows column types from Barcode,
                // Goods, DictColor and DictSize; Counts, StockQuantity, Status, Location,
                // CartonMark, Size_Class and LabelNo get their types from the CASTs.
                sbSql.AppendLine("SELECT TOP 0 CAST(bar.Barcode AS VARCHAR(50)) OldBarcode, CAST(bar.Barcode AS VARCHAR(50)) AS BarCode,CAST(NULL AS INT) Counts,g.Goods_No GoodsID,g.Goods_Name GoodsName");
                sbSql.AppendLine(",g.Pattern,g.Item,g.UnitPrice,bar.ColorID,clr.Color ColorName,bar.Long GoodsLong,bar.Size GoodsSize");
                sbSql.AppendLine(",g.UnitPrice Money,s.FieldName,CAST(NULL AS INT) StockQuantity,CAST(NULL AS INT) Status,g.Brand");
                sbSql.AppendLine(",CAST(NULL AS VARCHAR(50)) Location");
                sbSql.AppendLine(",CAST(NULL AS VARCHAR(50)) CartonMark,CAST(NULL AS VARCHAR(50)) Size_Class");
                sbSql.AppendLine(",CAST('' AS VARCHAR(50)) AS LabelNo");
                sbSql.AppendFormat("INTO [{0}] FROM Barcode bar,Goods g,DictColor clr,DictSize s", strTableName);
                da.ExecuteNonQuery(sbSql.ToString());
                // The branch picks the code source: 1 and any unlisted value match
                // BarCode.Barcode, 2 matches GoodsLabel.LabelNo only, and 3 unions both so one
                // batch may mix full labels and full barcodes; each variant stores distinct code,
                // goods, colour, long and size rows in strTableNameIn.
                switch (intType)
                {
                    case 1:
                        sbSql.Length = 0;
                        sbSql.AppendLine("SELECT DISTINCT A.BarCode, A.Goods_No, A.ColorID, A.Long, A.Size ");
                        sbSql.AppendLine("INTO " + strTableNameIn);
                        sbSql.AppendLine("FROM [BarCode] A ");
                        sbSql.AppendLine("INNER JOIN [" + strTableNameBarcode_2 + "] T ON A.Barcode=T.Barcode");
                        break;
                    case 2:
                        sbSql.Length = 0;
                        sbSql.AppendLine("SELECT DISTINCT A.LabelNo AS BarCode, A.Goods_No, A.ColorID, A.Long, A.Size ");
                        sbSql.AppendLine("INTO " + strTableNameIn);
                        sbSql.AppendLine("FROM [GoodsLabel] A ");
                        sbSql.AppendLine("INNER JOIN [" + strTableNameBarcode_2 + "] T ON A.LabelNo=T.Barcode");
                        sbSql.AppendLine("WHERE 1 = 1 ");
                        break;
                    case 3:
                        //条码和标签：要兼容完整标签和完整条码在一起使用的情况。
                        sbSql.Length = 0;
                        sbSql.AppendLine("SELECT DISTINCT BarCode, Goods_No, ColorID, Long, Size ");
                        sbSql.AppendLine("INTO " + strTableNameIn);
                        sbSql.AppendLine("FROM (");
                        sbSql.AppendLine("      SELECT A.BarCode, A.Goods_No, A.ColorID, A.Long, A.Size ");
                        sbSql.AppendLine("      FROM [BarCode] A ");
                        sbSql.AppendLine("      INNER JOIN [" + strTableNameBarcode_2 + "] T ON A.BarCode=T.Barcode");
                        sbSql.AppendLine("      UNION ");
                        sbSql.AppendLine("      SELECT A.LabelNo AS BarCode, A.Goods_No, A.ColorID, A.Long, A.Size ");
                        sbSql.AppendLine("      FROM [GoodsLabel] A ");
                        sbSql.AppendLine("      INNER JOIN [" + strTableNameBarcode_2 + "] T ON A.LabelNo=T.Barcode");
                        sbSql.AppendLine("WHERE 1 = 1 ");
                        sbSql.AppendLine("      ) Z ");
                        break;
                    default:
                        sbSql.Length = 0;
                        sbSql.AppendLine("SELECT DISTINCT A.BarCode, A.Goods_No, A.ColorID, A.Long, A.Size ");
                        sbSql.AppendLine("INTO " + strTableNameIn);
                        sbSql.AppendLine("FROM [BarCode] A ");
                        sbSql.AppendLine("INNER JOIN [" + strTableNameBarcode_2 + "] T ON A.Barcode=T.Barcode");
                        break;
                }

                da.ExecuteNonQuery(sbSql.ToString());



                sbSql.Length = 0;
                // The insert inner-joins strTableNameIn, so codes with no match are left out here
                // and added later with Status -1; the goods, colour, size and price joins are LEFT
                // joins, whose NULLs the status updates below turn into codes -4 to -7.
                sbSql.AppendFormat("INSERT INTO [{0}]", strTableName);
                sbSql.AppendLine();
                sbSql.AppendLine("(OldBarcode,Barcode,Counts,GoodsID,GoodsName,Pattern,Item");
                sbSql.AppendLine(",UnitPrice,ColorID,ColorName,GoodsLong,GoodsSize");
                sbSql.AppendLine(",Money,FieldName,StockQuantity,Status,Brand,Location,CartonMark,Size_Class)");
                sbSql.AppendLine("SELECT a.OldBarcode,a.Barcode,a.Quantity,ISNULL(g.Goods_No,''),g.Goods_Name,g.Pattern,g.Item");
                // With no customer the goods UnitPrice is used; otherwise the customer's price
                // from vGoodsDpPrice, batch or retail by isPriceByBatch. The same choice is
                // repeated for Money, which is that price times the grouped quantity, e.g. 120 × 5
                // = 600.
                if (string.IsNullOrEmpty(customerId))
                {
                    sbSql.Append(",g.UnitPrice");
                }
                else
                {
                    sbSql.Append(isPriceByBatch ? ",dp.DpPriceByBatch" : ",dp.DpPriceByRetail");
                }
                sbSql.AppendLine(",bar.ColorID,ISNULL(clr.Color,''),bar.Long,bar.Size GoodsSize");
                if (string.IsNullOrEmpty(customerId))
                {
                    sbSql.Append(",g.UnitPrice");
                }
                else
                {
                    sbSql.Append(isPriceByBatch ? ",dp.DpPriceByBatch" : ",dp.DpPriceByRetail");
                }
                sbSql.AppendLine("*a.Quantity,ISNULL(s.FieldName,''),0,0,g.Brand,Location,CartonMark,g.Size_Class");
                sbSql.AppendFormat("FROM [{0}] a", strTableNameBarcode_2);
                sbSql.AppendLine();
                sbSql.AppendLine("INNER JOIN " + strTableNameIn + " bar ON a.Barcode=bar.Barcode");
                sbSql.AppendLine("LEFT JOIN Goods g ON bar.Goods_No=g.Goods_No");
                sbSql.AppendLine("LEFT JOIN vGoodsColor clr ON bar.Goods_No=clr.Goods_No AND bar.ColorID=clr.ColorID");
                sbSql.AppendLine("LEFT JOIN DictSize s ON g.Size_Class=s.Size_Class AND bar.Size=s.Size");
                sbSql.AppendLine("LEFT JOIN vGoodsDpPrice dp ON bar.Goods_No=dp.Goods_No AND dp.Customer_ID=@Customer_ID");

                // @Customer_ID is bound in every case because the price view join is always part
                // of the statement, even when the selected price columns come from Goods.
                DataAccess.CommandStruct csInsertInto = new DataAccess.CommandStruct();
                csInsertInto.CommandText = sbSql.ToString();
                csInsertInto.CommandType = CommandType.Text;
                csInsertInto.Parameters = new IDataParameter[]
                    {
                        da.AddParameter("@Customer_ID", DataAccess.DataType.NText)
                    };
                csInsertInto.Parameters[0].Value = customerId;
                da.ExecuteNonQuery(csInsertInto);

                // 合废标签监控
                if (!string.IsNullOrEmpty(labelstatus))
                {
                    // labelstatus is a comma-separated list; each item is trimmed of spaces and
                    // single quotes and kept only if it parses as an integer, so "'1', 2,x" yields
                    // 1 and 2, and only the re-formatted integers reach the IN list built below.
                    List<string> statusList = new List<string>();
                    foreach (string status in labelstatus.Split(','))
                    {
                        int statusValue;
                        if (int.TryParse(status.Trim().Trim('\''), out statusValue))
                        {
                            statusList.Add(statusValue.ToString());
                        }
                    }
                    // When nothing parses, no label filter is applied. Otherwise rows whose code
                    // is a GoodsLabel number with a LabelStatus outside the list get -8; this runs
                    // first with no Status condition, and because the later checks require Status
                    // 0, a -8 row keeps that code through them.
                    if (statusList.Count > 0)
                    {
                        sbSql.Length = 0;
                        sbSql.AppendLine("UPDATE a SET Status=-8");
                        sbSql.AppendFormat("FROM [{0}] a", strTableName);
                        sbSql.AppendLine(" INNER JOIN goodslabel b on a.barcode = b.labelno ");
                        sbSql.AppendLine(" WHERE b.LabelStatus NOT IN (" + string.Join(",", statusList.ToArray()) + ")");
                        da.ExecuteNonQuery(sbSql.ToString());
                    }
                }


                // Checks -4 to -7 and -2 each touch only rows still at Status 0, so their order
                // sets precedence and the first failing check wins; a row with unknown goods gets
                // -4 and is never re-marked -5 for its colour.
                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-4");
                sbSql.AppendFormat("FROM [{0}] a", strTableName);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM Goods g WHERE a.GoodsID=g.Goods_No)");
                da.ExecuteNonQuery(sbSql.ToString());

                // -5 marks rows whose goods and colour pair is absent from vGoodsColor.
                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-5");
                sbSql.AppendFormat("FROM [{0}] a", strTableName);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM vGoodsColor clr WHERE a.GoodsID=clr.Goods_No AND a.ColorID=clr.ColorID)");
                da.ExecuteNonQuery(sbSql.ToString());

                // -6 marks rows whose GoodsLong is not among the GoodsLong.Long values of that
                // goods.
                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-6");
                sbSql.AppendFormat("FROM [{0}] a", strTableName);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM GoodsLong l WHERE a.GoodsID=l.Goods_No AND a.GoodsLong=l.Long)");
                da.ExecuteNonQuery(sbSql.ToString());

                // -7 marks rows whose size did not resolve to a DictSize FieldName for the goods'
                // Size_Class, since FieldName was inserted as ISNULL(...,'').
                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status=-7");
                sbSql.AppendFormat("FROM [{0}] a", strTableName);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE a.Status=0 AND ISNULL(FieldName,'')=''");
                da.ExecuteNonQuery(sbSql.ToString());

                //考虑到仓库款数据比较庞大
                //如修改为：款色合作了，则查不出尺寸组，这个逻辑反而对目前影响较小-------<1
                sbSql.Length = 0;
                // This second -7 check also treats a NULL Status as 0 and marks rows whose
                // FieldName is not listed for the goods in vGoodsSize.
                sbSql.AppendLine("UPDATE a SET Status=-7");
                sbSql.AppendFormat("FROM [{0}] a \n", strTableName);
                sbSql.AppendLine("WHERE ISNULL(a.Status,0)=0 AND NOT EXISTS(SELECT * FROM vGoodsSize Z WHERE a.GoodsID = Z.Goods_No AND a.FieldName = Z.FieldName)");
                da.ExecuteNonQuery(sbSql.ToString());


                // Skipped when the user holds the all-brands right; otherwise rows whose Brand has
                // no RightBrand row for the user get -2.
                if (!isAllBrand)
                {
                    sbSql.Length = 0;
                    sbSql.AppendLine("UPDATE a SET Status=-2");
                    sbSql.AppendFormat("FROM [{0}] a", strTableName);
                    sbSql.AppendLine();
                    sbSql.AppendLine("WHERE a.Status=0 AND NOT EXISTS (SELECT * FROM RightBrand rb WHERE rb.UserNo=@UserNo AND a.Brand=rb.Brand)");

                    DataAccess.CommandStruct csBrand = new DataAccess.CommandStruct();
                    csBrand.CommandText = sbSql.ToString();
                    csBrand.CommandType = CommandType.Text;
                    csBrand.Parameters = new IDataParameter[]
                    {
                        da.AddParameter("@UserNo", DataAccess.DataType.NText)
                    };
                    csBrand.Parameters[0].Value = userNo;
                    da.ExecuteNonQuery(csBrand);
                }

                //处理仓库库存
                if (isCheckStock)
                {
                    // Warehouse stock is checked instead of customer stock whenever isCheckStock
                    // is true, even if isCheckCStock is also set; an empty warehouseNo then means
                    // no stock check at all.
                    if (!string.IsNullOrEmpty(warehouseNo))
                    {
                        // One update per size column: stock for size Sn is summed over the
                        // warehouse's StockDetail rows per goods, colour and long and applied only
                        // to rows whose FieldName is 'Sn'; Counts 5 against 3 on hand gives
                        // StockQuantity 3 and Status -3, and no matching stock counts as 0.
                        for (int i = 1; i <= maxSizeCount; i++)
                        {
                            sbSql.Length = 0;
                            // The CASE ignores the current Status, so a shortfall replaces
                            // whatever code an earlier check set, while a row that is not short
                            // keeps its code; StockQuantity is overwritten either way.
                            sbSql.AppendLine("UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                            sbSql.AppendFormat("FROM [{0}] a", strTableName);
                            sbSql.AppendLine();
                            sbSql.AppendLine("LEFT JOIN (SELECT ca.Goods_No,cc.ColorId,cc.Long");
                            sbSql.AppendFormat(",SUM(cc.S{0}) Quantity", i);
                            sbSql.AppendLine();
                            sbSql.AppendLine("FROM Stock ca");
                            sbSql.AppendLine("INNER JOIN StockDetail cc ON ca.StockCode=cc.StockCode");
                            sbSql.AppendLine("WHERE ca.Warehouse_No=@Warehouse_No GROUP BY ca.Goods_No,cc.ColorId,cc.Long)");
                            sbSql.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                            sbSql.AppendFormat("WHERE a.FieldName='S{0}'", i);

                            DataAccess.CommandStruct csUpdateWareInventory = new DataAccess.CommandStruct();
                            csUpdateWareInventory.CommandText = sbSql.ToString();
                            csUpdateWareInventory.CommandType = CommandType.Text;
                            csUpdateWareInventory.Parameters = new IDataParameter[]
                            {
                                da.AddParameter("@Warehouse_No", DataAccess.DataType.NText)
                            };
                            csUpdateWareInventory.Parameters[0].Value = warehouseNo;
                            da.ExecuteNonQuery(csUpdateWareInventory);
                        }
                    }
                }
                else
                {
                    //处理往来单位库存
                    if (isCheckCStock && !isAllowMinusStock)
                    {
                        // Customer stock is checked only with a customer id and only when the
                        // customer does not allow negative stock.
                        if (!string.IsNullOrEmpty(customerId))
                        {
                            if (isSaveToTemplate)
                            {
                                #region 存盘式选货
                                // sbTableField1 lists the size columns and sbTableField2 their
                                // negated sums, so with maxSizeCount 3 they read ",S1,S2,S3" and
                                // ",(-1)*SUM(S1),(-1)*SUM(S2),(-1)*SUM(S3)".
                                StringBuilder sbTableField1 = new StringBuilder();
                                StringBuilder sbTableField2 = new StringBuilder();
                                for (int i = 1; i <= maxSizeCount; i++)
                                {
                                    sbTableField1.AppendFormat(",S{0}", i);
                                    sbTableField2.AppendFormat(",(-1)*SUM(S{0})", i);
                                }
                                // strTableName1 gathers customer stock rows only for goods, colour
                                // and long combinations present in the result table; check-table
                                // quantities are then appended as negative rows, so summing per
                                // size gives stock minus those quantities.
                                string strTableName1 = "##" + Guid.NewGuid().ToString();
                                sbSql.Length = 0;
                                sbSql.AppendLine("SELECT a.Goods_No,c.ColorID,c.Long");
                                sbSql.AppendLine(sbTableField1.ToString());
                                sbSql.AppendFormat("INTO [{0}]", strTableName1);
                                sbSql.AppendLine();
                                sbSql.AppendLine("FROM CStock a");
                                sbSql.AppendLine("INNER JOIN CStockDetail c ON a.StockCode=c.StockCode");
                                sbSql.AppendFormat("INNER JOIN (SELECT DISTINCT GoodsID,ColorID,GoodsLong FROM [{0}]) ggg ON a.Goods_No=ggg.GoodsID AND c.ColorID=ggg.ColorID AND c.Long=ggg.GoodsLong", strTableName);
                                sbSql.AppendLine();
                                sbSql.AppendLine("WHERE a.Customer_ID=@Customer_ID");

                                DataAccess.CommandStruct csCheckStockInfo = new DataAccess.CommandStruct();
                                csCheckStockInfo.CommandText = sbSql.ToString();
                                csCheckStockInfo.CommandType = CommandType.Text;
                                csCheckStockInfo.Parameters = new IDataParameter[]
                                                        {
                                                            da.AddParameter("@Customer_ID", DataAccess.DataType.NText)
                                                        };
                                csCheckStockInfo.Parameters[0].Value = customerId;
                                da.ExecuteNonQuery(csCheckStockInfo);

                                DataAccess.CommandStruct cscCheckInfo = new DataAccess.CommandStruct();
                                // Each CheckWrap name for the customer is a prefix for three
                                // tables used together below: the name itself, the name with Goods
                                // appended, and the name with Detail appended.
                                cscCheckInfo.CommandText = "SELECT MasterTableName FROM CheckWrap WHERE Customer_ID=@Customer_ID";
                                cscCheckInfo.CommandType = CommandType.Text;
                                cscCheckInfo.Parameters = new IDataParameter[]
                                                        {
                                                            da.AddParameter("@Customer_ID", DataAccess.DataType.NText)
                                                        };
                                cscCheckInfo.Parameters[0].Value = customerId;
                                DataTable dtCheckInfo = da.ExecuteQueryDataTable(cscCheckInfo);
                                foreach (DataRow dr in dtCheckInfo.Rows)
                                {
                                    string strCheckTable = dr[0].ToString();
                                    // Names that are not existing user tables are skipped, so a
                                    // CheckWrap row without its table adds nothing instead of
                                    // failing the statement.
                                    if (!IsExistObject(strCheckTable, "IsUserTable"))
                                    {
                                        continue;
                                    }
                                    sbSql.Length = 0;
                                    sbSql.AppendFormat("INSERT INTO [{0}](Goods_No,ColorID,Long{1})", strTableName1, sbTableField1);
                                    sbSql.AppendLine();
                                    sbSql.AppendLine("SELECT b.Goods_No,c.ColorID,c.Long");
                                    sbSql.AppendLine(sbTableField2.ToString());
                                    sbSql.AppendFormat("FROM [{0}] a", strCheckTable);
                                    sbSql.AppendLine();
                                    sbSql.AppendFormat("INNER JOIN [{0}Goods] b ON a.CheckID=b.CheckID", strCheckTable);
                                    sbSql.AppendLine();
                                    sbSql.AppendFormat("INNER JOIN [{0}Detail] c ON b.CheckGoodsID=c.CheckGoodsID", strCheckTable);
                                    sbSql.AppendLine();
                                    sbSql.AppendFormat("INNER JOIN (SELECT DISTINCT GoodsID,ColorID,GoodsLong FROM [{0}]) ggg ON b.Goods_No=ggg.GoodsID AND c.ColorID=ggg.ColorID AND c.Long=ggg.GoodsLong", strTableName);
                                    sbSql.AppendLine();
                                    // Rows whose FormulaID is '1' are left out of the deduction.
                                    sbSql.AppendLine("WHERE ISNULL(a.FormulaID,'')<>'1'");
                                    sbSql.AppendLine("GROUP BY b.Goods_No,c.ColorID,c.Long");
                                    da.ExecuteNonQuery(sbSql.ToString());
                                }
                                // Same per-size update as the warehouse branch, but on the net sum
                                // from strTableName1; customer stock S2 of 10 with 4 recorded in
                                // check tables gives 10 + (−4) = 6.
                                for (int i = 1; i <= maxSizeCount; i++)
                                {
                                    sbSql.Length = 0;
                                    sbSql.AppendLine("UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                                    sbSql.AppendFormat("FROM [{0}] a", strTableName);
                                    sbSql.AppendLine();
                                    sbSql.AppendLine("LEFT JOIN (SELECT Goods_No,ColorId,Long");
                                    sbSql.AppendFormat(",SUM(S{0}) Quantity", i);
                                    sbSql.AppendLine();
                                    sbSql.AppendFormat("FROM [{0}]", strTableName1);
                                    sbSql.AppendLine();
                                    sbSql.AppendLine("GROUP BY Goods_No,ColorId,Long)");
                                    sbSql.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                                    sbSql.AppendFormat("WHERE a.FieldName='S{0}'", i);
                                    da.ExecuteNonQuery(sbSql.ToString());
                                }
                                // The working table is dropped right after its last use, inside
                                // this branch.
                                da.ExecuteNonQuery(string.Format("DROP TABLE [{0}]", strTableName1));
                                #endregion
                            }
                            else
                            {

                                //处理往来单位库存
                                //不存盘时,考虑数据的庞大以及规模性，尺寸组这个逻辑必须存在，只能用经销作为控制---<2
                                for (int i = 1; i <= maxSizeCount; i++)
                                {
                                    // Without the template option the quantity is the customer's
                                    // plain CStock total per size, with no deduction for check
                                    // tables.
                                    sbSql.Length = 0;
                                    sbSql.AppendLine("UPDATE a SET a.StockQuantity=ISNULL(z.Quantity,0),a.Status=CASE WHEN ISNULL(a.Counts,0)>ISNULL(z.Quantity,0) THEN -3 ELSE a.Status END");
                                    sbSql.AppendFormat("FROM [{0}] a", strTableName);
                                    sbSql.AppendLine();
                                    sbSql.AppendLine("LEFT JOIN (SELECT ca.Goods_No,cc.ColorId,cc.Long");
                                    sbSql.AppendFormat(",SUM(cc.S{0}) Quantity", i);
                                    sbSql.AppendLine();
                                    sbSql.AppendLine("FROM CStock ca");
                                    sbSql.AppendLine("INNER JOIN CStockDetail cc ON ca.StockCode=cc.StockCode");
                                    sbSql.AppendLine("WHERE ca.Customer_ID=@Customer_ID GROUP BY ca.Goods_No,cc.ColorId,cc.Long)");
                                    sbSql.AppendLine("z ON a.GoodsID=z.Goods_No AND a.ColorID=z.ColorID AND a.GoodsLong=z.Long");
                                    sbSql.AppendFormat("WHERE a.FieldName='S{0}'", i);

                                    DataAccess.CommandStruct csCheckStockInfo = new DataAccess.CommandStruct();
                                    csCheckStockInfo.CommandText = sbSql.ToString();
                                    csCheckStockInfo.CommandType = CommandType.Text;
                                    csCheckStockInfo.Parameters = new IDataParameter[]
                                                        {
                                                            da.AddParameter("@Customer_ID", DataAccess.DataType.NText)
                                                        };
                                    csCheckStockInfo.Parameters[0].Value = customerId;
                                    da.ExecuteNonQuery(csCheckStockInfo);
                                }
                            }
                        }
                    }
                }

                //处理条码数据集中条码不存在的情况
                sbSql.Length = 0;
                // Scanned codes absent from strTableNameIn are added with Status -1, empty goods
                // fields and zero UnitPrice and Money; this runs after every status and stock
                // update, so none of those updates see these rows.
                sbSql.AppendFormat("INSERT INTO [{0}]", strTableName);
                sbSql.AppendLine();
                sbSql.AppendLine("(OldBarcode,Barcode,Counts,GoodsID,GoodsName,Pattern,Item");
                sbSql.AppendLine(",UnitPrice,ColorID,ColorName,GoodsLong,GoodsSize");
                sbSql.AppendLine(",Money,FieldName,StockQuantity,Status,Brand)");
                sbSql.AppendLine("SELECT a.OldBarcode,a.Barcode,a.Quantity,'','','',''");
                sbSql.AppendLine(",0,'','','',''");
                sbSql.AppendLine(",0,'',0,-1,''");
                sbSql.AppendFormat("FROM [{0}] a", strTableNameBarcode_2);
                sbSql.AppendLine();
                sbSql.AppendLine("WHERE NOT EXISTS (SELECT * FROM " + strTableNameIn + " bar WHERE a.Barcode=bar.Barcode)");
                da.ExecuteNonQuery(sbSql.ToString());

                // In label modes every row whose code is a GoodsLabel number has Counts set to 1
                // regardless of the grouped scan quantity; the stock checks above have already run
                // on the grouped quantity.
                if (intType == 2 || intType == 3)
                {
                    sbSql.Length = 0;
                    sbSql.AppendLine(" UPDATE A SET A.Counts = 1 ");
                    sbSql.AppendLine(" FROM [" + strTableName + "] A ");
                    sbSql.AppendLine(" INNER JOIN GoodsLabel B ON A.BarCode = B.LabelNo");
                    da.ExecuteNonQuery(sbSql.ToString());
                }

                //处理 废标签、合废标签、作废标签 作为 条码规则的情形
                sbSql.Length = 0;
                // LabelNo takes OldBarcode whenever the originally scanned code is a GoodsLabel
                // number, in any mode; the -9 and -10 split below depends on this column.
                sbSql.AppendLine(" UPDATE A SET A.LabelNo = A.OldBarcode");
                sbSql.AppendLine(" FROM [" + strTableName + "] A ");
                sbSql.AppendLine(" WHERE EXISTS(SELECT 1 FROM GoodsLabel B WHERE A.OldBarcode = B.LabelNo)");
                da.ExecuteNonQuery(sbSql.ToString());


                #region 核查是否存在 每种尺码段数据不完整的货品 --support<2>
                // The helper is given the result table and its goods, colour and long column
                // names, and returns a table name whose Goods_No, ColorID, Long and Size columns
                // are matched below; that name is used unbracketed.
                string strTableLong = Torvoza.Fgs.DAL.Generic.GetVerticalGoodsSizeCancelDetail(da, strTableName, "GoodsID", "ColorID", "GoodsLong", false);
                sbSql.Length = 0;
                // Rows matching that table get -9 when they carry a label number and -10
                // otherwise; neither update checks the current Status, so these codes replace any
                // earlier one.
                sbSql.AppendLine("UPDATE a SET Status = -9");
                sbSql.AppendFormat("FROM [{0}] a \n", strTableName);
                sbSql.AppendFormat("WHERE EXISTS (SELECT 1 FROM {0} T WHERE A.GoodsID =T.Goods_No AND A.ColorID = T.ColorID AND A.GoodsLong = T.Long AND A.GoodsSize = T.Size)\n", strTableLong);
                sbSql.AppendLine(" AND A.LabelNo IS NOT NULL AND A.LabelNo <> '' ");
                da.ExecuteNonQuery(sbSql.ToString());

                sbSql.Length = 0;
                sbSql.AppendLine("UPDATE a SET Status = -10");
                sbSql.AppendFormat("FROM [{0}] a \n", strTableName);
                sbSql.AppendFormat("WHERE EXISTS (SELECT 1 FROM {0} T WHERE A.GoodsID =T.Goods_No AND A.ColorID = T.ColorID AND A.GoodsLong = T.Long AND A.GoodsSize = T.Size)\n", strTableLong);
                sbSql.AppendLine(" AND (A.LabelNo IS NULL OR A.LabelNo = '') ");
                da.ExecuteNonQuery(sbSql.ToString());
                #endregion


                sbSql.Length = 0;
                // The output renames columns for callers: Barcode is the original OldBarcode
                // rather than the lookup code, alongside the Goods_No, Goods_Name, Color, Long and
                // Size aliases.
                sbSql.AppendLine(" SELECT OldBarcode Barcode,Counts,GoodsID As Goods_No,GoodsName AS Goods_Name");
                sbSql.AppendLine("      , Pattern,Item,UnitPrice,ColorID, ColorName As Color,GoodsLong AS [Long], GoodsSize AS Size");
                sbSql.AppendLine("      , Money, FieldName,StockQuantity,Status,Brand,Location,CartonMark,Size_Class,LabelNo");
                sbSql.AppendLine(" FROM [" + strTableName + "]");
                DataSet ds = da.ExecuteQueryDataSet(sbSql.ToString());
                // The temporary tables are dropped only after the result has been read into ds.
                da.ExecuteNonQuery(string.Format("DROP TABLE [{0}]", strTableName));
                da.ExecuteNonQuery(string.Format("DROP TABLE [{0}]", strTableNameBarcode_2));
                da.ExecuteNonQuery(string.Format("DROP TABLE [{0}]", strTableNameBarcode));
                da.ExecuteNonQuery(string.Format("DROP TABLE [{0}]", strTableNameIn));

                #endregion
                #endregion

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, closing the connection opened at the start and
                // resetting ManualConnection.
                da.Close();
                da.ManualConnection = false;
            }
        }



        /// <summary>
        /// Returns true when at least one GoodsLabel row has this LabelNo; it uses its own
        /// DataAccess, not the one opened in GetGoodsInfoByBarcode, so each call is a separate
        /// query.
        /// </summary>
        private bool CheckIsLabel(string labelNo)
        {
            int RecordCount = 0;
            Dorvitec.DB.DataAccess da = new DataAccess();
            StringBuilder sbSql = new StringBuilder();
            sbSql.Length = 0;
            sbSql.AppendLine("SELECT COUNT(*) AS RecordCount ");
            sbSql.AppendLine("FROM GoodsLabel ");
            sbSql.AppendLine("WHERE LabelNo = @LabelNo ");

            DataAccess.CommandStruct csLabelNo = new DataAccess.CommandStruct();
            csLabelNo.CommandText = sbSql.ToString();
            csLabelNo.CommandType = CommandType.Text;
            csLabelNo.Parameters = new IDataParameter[]
                    {
                         da.AddParameter("@LabelNo", DataAccess.DataType.NText, 30)
                    };
            csLabelNo.Parameters[0].Value = labelNo;

            RecordCount = Convert.ToInt32(da.ExecuteScalar(csLabelNo));

            if (RecordCount > 0) return true;
            else return false;
        }

        #endregion

        #region 拓展容器
        /// <summary>
        /// Returns the first value of one column from one table; tableName and columnName are
        /// bracketed, while partWhere is appended as text after the FROM clause, so it must be a
        /// complete clause such as a WHERE on alias a, and without an ORDER BY in it TOP 1 may
        /// return any matching row.
        /// </summary>
        public static object GetColumnValue(string tableName, string columnName, string partWhere)
        {
            Dorvitec.DB.DataAccess da = new DataAccess();
            
            StringBuilder sbSql = new StringBuilder();
            sbSql.Length = 0;
            sbSql.AppendLine("SELECT TOP 1 [" + columnName + "]");
            sbSql.AppendLine("FROM [" + tableName + "] a "); 
            sbSql.AppendLine(partWhere);

            return da.ExecuteScalar(sbSql.ToString());
        }
        #endregion

        #region GetInnerShopDiscount/获取门店折扣
        public decimal GetInnerShopDiscount(string goods_no)
        {
            DataAccess da = new DataAccess();

            DataAccess.CommandStruct csLabelNo = new DataAccess.CommandStruct();
            csLabelNo.CommandText = "p_GetInnerShopDiscount";
            csLabelNo.CommandType = CommandType.StoredProcedure;
            csLabelNo.Parameters = new IDataParameter[]
                    {
                         da.AddParameter("@Goods_No", DataAccess.DataType.NText),
                         da.AddParameter("@Discount", DataAccess.DataType.Float,16)
                    };
            csLabelNo.Parameters[0].Value = goods_no;
            // The output direction must be set before execution, and the value in Parameters[1] is
            // read only after ExecuteNonQuery has returned.
            csLabelNo.Parameters[1].Direction = ParameterDirection.Output;

            da.ExecuteNonQuery(csLabelNo);

            return Common.ToDecimal(csLabelNo.Parameters[1].Value);
        }
        #endregion

    }
}
