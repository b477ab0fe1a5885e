/*
 * Reads purchase return notices (PuReNotice) from the database and maps the rows into PuReNotice
 * objects with their goods lines (BillDetail3) and colour/size lines (BillDetail2). The list
 * methods each call one stored procedure and copy every row into a notice. The detail methods read
 * three result sets in a fixed order: header, then goods lines, then colour/size lines. The last
 * two methods build a SQL batch that nets the notice's quantities against quantities already
 * recorded in Dealereturn rows linked to the notice, returning either mapped objects or the raw
 * DataSet. No state is shared: each method creates its own data access object, and the number of
 * size columns S1..Sn comes from GenericBusiness.GetMaxSizeCount at call time.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Dorvitec.Io;
using Dorvitec.DB;
using LorsaTix.Base;
using Torvoza.Core;

namespace LorsaTix
{
	public class PuReNoticeBusiness
	{
		/// <summary>
		/// 获取某供应商采购通知单列表(退货用)
		/// </summary>
		/// <param name="supplyId"></param>
		/// <returns></returns>
		public PuReNotice[] GetPuReNoticeListForPureturn(string supplyId,string warehouseId)
		{
			// Starts as an empty array so callers get a zero-length result, not null, when the
			// procedure returns no rows.
			PuReNotice[] puReNotices = new PuReNotice[0];
			DataAccess da = new DataAccess();
			// Parameter order matters: values are assigned by index below, so index 0 must stay
			// @supplyId and index 1 @warehouseId.
			IDataParameter[] parameters={da.AddParameter("@supplyId",DataAccess.DataType.varchar),
											da.AddParameter("@warehouseId",DataAccess.DataType.varchar)};
			parameters[0].Value = supplyId;
			parameters[1].Value = warehouseId;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetPuReNoticeListForPureturn";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = parameters;

			DataTable dt = da.ExecuteQueryDataTable(cs);
			if(dt.Rows.Count >= 1){
				puReNotices = new PuReNotice[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					puReNotices[i] = new PuReNotice();
					puReNotices[i].PuReNoticeID= dt.Rows[i]["PuReNoticeID"].ToString();
					puReNotices[i].Warehouse_No = dt.Rows[i]["Warehouse_No"].ToString();
					// A null Esti_Date leaves the property at whatever PuReNotice sets by default;
					// only non-null values are parsed from their text form.
					if(dt.Rows[i]["Esti_Date"]!= System.DBNull.Value){
						puReNotices[i].Esti_Date= DateTime.Parse(dt.Rows[i]["Esti_Date"].ToString());
					}
					puReNotices[i].Operator= dt.Rows[i]["Operator"].ToString();
					puReNotices[i].Remark= dt.Rows[i]["Remark"].ToString();
					puReNotices[i].Purchase_ID= dt.Rows[i]["Purchase_ID"].ToString();
					puReNotices[i].PureturnID= dt.Rows[i]["PureturnID"].ToString();
					// The && short-circuits, so a DBNull posted value gives false without parsing;
					// otherwise the text must be "True" or "False" (any case), e.g. a bit value 1
					// reads as "True" and gives true, while other text makes Boolean.Parse throw.
					puReNotices[i].Posted= dt.Rows[i]["posted"]!= System.DBNull.Value && Boolean.Parse(dt.Rows[i]["posted"].ToString());
					puReNotices[i].PostUser= dt.Rows[i]["PostUser"].ToString();
					if(dt.Rows[i]["postedDate"]!= System.DBNull.Value){
						puReNotices[i].PostedDate= DateTime.Parse(dt.Rows[i]["postedDate"].ToString());
					}
					// Unlike the other dates, Modi_Date is stored as its raw text, and a DBNull
					// becomes an empty string.
					puReNotices[i].Modi_Date= dt.Rows[i]["Modi_Date"].ToString();
					puReNotices[i].Manual_ID= dt.Rows[i]["Manual_ID"].ToString();
					puReNotices[i].Supply_No= dt.Rows[i]["Supply_No"].ToString();
					if(dt.Rows[i]["Input_Date"]!= System.DBNull.Value){
						puReNotices[i].Input_Date= DateTime.Parse(dt.Rows[i]["Input_Date"].ToString());
					}
					puReNotices[i].ReceiptMode= dt.Rows[i]["ReceiptMode"].ToString();
					puReNotices[i].Warehouse_Na= dt.Rows[i]["Warehouse_Na"].ToString();
					puReNotices[i].Supply_Abv= dt.Rows[i]["Supply_Abv"].ToString();
					puReNotices[i].UserName= dt.Rows[i]["UserName"].ToString();
					puReNotices[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();

				}
			}
			


			
			return puReNotices;
		}


		/// <summary>
		/// 获取某供应商采购通知单列表(退货)
		/// </summary>
		/// <param name="supplyId"></param>
		/// <param name="warehouseId"></param>
		/// <returns></returns>
		public PuReNotice[] GetPuReNoticeListForPureturn2(string supplyId,string warehouseId,string userId)
		{
			// Same mapping as GetPuReNoticeListForPureturn; the only difference is the extra
			// @userId parameter passed to a different stored procedure.
			PuReNotice[] puReNotices = new PuReNotice[0];
			DataAccess da = new DataAccess();
			// Indexes 0..2 must match the assignments below: supply, warehouse, user.
			IDataParameter[] parameters={da.AddParameter("@supplyId",DataAccess.DataType.varchar),
											da.AddParameter("@warehouseId",DataAccess.DataType.varchar)
											,da.AddParameter("@userId",DataAccess.DataType.varchar)};
			parameters[0].Value = supplyId;
			parameters[1].Value = warehouseId;
			parameters[2].Value = userId;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetPuReNoticeListForPureturn2";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = parameters;

			DataTable dt = da.ExecuteQueryDataTable(cs);
			if(dt.Rows.Count >= 1){
				puReNotices = new PuReNotice[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					puReNotices[i] = new PuReNotice();
					puReNotices[i].PuReNoticeID= dt.Rows[i]["PuReNoticeID"].ToString();
					puReNotices[i].Warehouse_No = dt.Rows[i]["Warehouse_No"].ToString();
					if(dt.Rows[i]["Esti_Date"]!= System.DBNull.Value){
						puReNotices[i].Esti_Date= DateTime.Parse(dt.Rows[i]["Esti_Date"].ToString());
					}
					puReNotices[i].Operator= dt.Rows[i]["Operator"].ToString();
					puReNotices[i].Remark= dt.Rows[i]["Remark"].ToString();
					puReNotices[i].Purchase_ID= dt.Rows[i]["Purchase_ID"].ToString();
					puReNotices[i].PureturnID= dt.Rows[i]["PureturnID"].ToString();
					puReNotices[i].Posted= dt.Rows[i]["posted"]!= System.DBNull.Value && Boolean.Parse(dt.Rows[i]["posted"].ToString());
					puReNotices[i].PostUser= dt.Rows[i]["PostUser"].ToString();
					if(dt.Rows[i]["postedDate"]!= System.DBNull.Value){
						puReNotices[i].PostedDate= DateTime.Parse(dt.Rows[i]["postedDate"].ToString());
					}
					puReNotices[i].Modi_Date= dt.Rows[i]["Modi_Date"].ToString();
					puReNotices[i].Manual_ID= dt.Rows[i]["Manual_ID"].ToString();
					puReNotices[i].Supply_No= dt.Rows[i]["Supply_No"].ToString();
					if(dt.Rows[i]["Input_Date"]!= System.DBNull.Value){
						puReNotices[i].Input_Date= DateTime.Parse(dt.Rows[i]["Input_Date"].ToString());
					}
					puReNotices[i].ReceiptMode= dt.Rows[i]["ReceiptMode"].ToString();
					puReNotices[i].Warehouse_Na= dt.Rows[i]["Warehouse_Na"].ToString();
					puReNotices[i].Supply_Abv= dt.Rows[i]["Supply_Abv"].ToString();
					puReNotices[i].UserName= dt.Rows[i]["UserName"].ToString();
					puReNotices[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();

				}
			}
			


			
			return puReNotices;
		}


		/// <summary>
		/// 获取一个含详细数据的采购通知单
		/// </summary>
		/// <param name="puReNoticeId"></param>
		/// <returns></returns>
		public PuReNotice GetPuReNoticeContainsDetail(string puReNoticeId)
		{
			// Stays null if the header result set is empty, which is what the caller receives in
			// that case.
			PuReNotice puReNotice = null;
			DataAccess da = new DataAccess();
			IDataParameter[] parameters={da.AddParameter("@puReNoticeId",DataAccess.DataType.varchar)};
			parameters[0].Value = puReNoticeId;
			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetPuReNoticeContainsDetail";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = parameters;

			// Logs the procedure call before it runs, only when DB logging is switched on.
			if(GlobalResource.IoLogDB)
			{
				// ToString() here is the object's own ToString, which this class does not
				// override, so the log source is the class's type name.
				IoLog.WriteLog(GlobalResource.IoLogFile,ToString(),"执行存储过程pn_GetPuReNoticeContainsDetail(@puReNoticeId:"+puReNoticeId+")。");
			}

			// The procedure returns three result sets, read by position: 0 is the header, 1 the
			// goods lines, 2 the colour/size lines.
			DataSet ds=da.ExecuteQueryDataSet(cs);

			DataTable mainTable = ds.Tables[0];
			// Returns before touching the detail tables, so no success log is written and the
			// goods and size tables are ignored when the notice is not found.
			if(mainTable.Rows.Count < 1){
				return puReNotice;}
			else{
				puReNotice=new PuReNotice();
				puReNotice.PuReNoticeID=mainTable.Rows[0]["PuReNoticeID"].ToString();
				// The column is read as "Warehouse_no"; DataTable column lookup ignores case by
				// default, so this matches "Warehouse_No".
				puReNotice.Warehouse_No =mainTable.Rows[0]["Warehouse_no"].ToString();
				if(mainTable.Rows[0]["Esti_Date"]!= System.DBNull.Value){
					puReNotice.Esti_Date= DateTime.Parse(mainTable.Rows[0]["Esti_Date"].ToString());
				}
				puReNotice.Operator= mainTable.Rows[0]["Operator"].ToString();
				puReNotice.Remark= mainTable.Rows[0]["Remark"].ToString();
				puReNotice.Purchase_ID= mainTable.Rows[0]["Purchase_ID"].ToString();
				puReNotice.PureturnID= mainTable.Rows[0]["PureturnID"].ToString();
				puReNotice.Posted= mainTable.Rows[0]["posted"]!= System.DBNull.Value && Boolean.Parse(mainTable.Rows[0]["posted"].ToString());
				puReNotice.PostUser= mainTable.Rows[0]["PostUser"].ToString();
				if(mainTable.Rows[0]["postedDate"]!= System.DBNull.Value){
					puReNotice.PostedDate= DateTime.Parse(mainTable.Rows[0]["postedDate"].ToString());
				}
				// Unlike the list methods, a DBNull Modi_Date here leaves the property unassigned
				// instead of setting an empty string.
				if(mainTable.Rows[0]["Modi_Date"]!= System.DBNull.Value){
					puReNotice.Modi_Date= mainTable.Rows[0]["Modi_Date"].ToString();
				}
				puReNotice.Manual_ID= mainTable.Rows[0]["Manual_ID"].ToString();
				puReNotice.Supply_No= mainTable.Rows[0]["Supply_No"].ToString();
				if(mainTable.Rows[0]["Input_Date"]!= System.DBNull.Value){
					puReNotice.Input_Date= DateTime.Parse(mainTable.Rows[0]["Input_Date"].ToString());
				}
				puReNotice.ReceiptMode= mainTable.Rows[0]["ReceiptMode"].ToString();
				puReNotice.Warehouse_Na= mainTable.Rows[0]["Warehouse_Na"].ToString();
				puReNotice.Supply_Abv= mainTable.Rows[0]["Supply_Abv"].ToString();
				puReNotice.UserName= mainTable.Rows[0]["UserName"].ToString();
				puReNotice.PostedUserName= mainTable.Rows[0]["postedUserName"].ToString();
			}

			DataTable detail = ds.Tables[1];
			// With no goods rows BillDetail3 is not assigned at all, while BillDetail2 below is
			// always set, to an empty array if need be.
			if(detail.Rows.Count >= 1){
				puReNotice.BillDetail3 = new BillDetail3[detail.Rows.Count];
				for(int i=0;i<detail.Rows.Count;i++){
					puReNotice.BillDetail3[i] = new BillDetail3();
					// Every line carries the requested notice id, not a value from the row.
					puReNotice.BillDetail3[i].BillId = puReNoticeId;
					puReNotice.BillDetail3[i].DetailId = detail.Rows[i]["detailId"].ToString();
					puReNotice.BillDetail3[i].GoodsId = detail.Rows[i]["goodsId"].ToString();
					puReNotice.BillDetail3[i].GoodsName = detail.Rows[i]["goodsName"].ToString();
					// Each price or number is parsed only when not null; a null column leaves the
					// default value of that property.
					if(detail.Rows[i]["unitPrice"]!= System.DBNull.Value){
						puReNotice.BillDetail3[i].UnitPrice = Decimal.Parse(detail.Rows[i]["unitPrice"].ToString());
					}
					if(detail.Rows[i]["retailPrice"]!= System.DBNull.Value){
						puReNotice.BillDetail3[i].RetailPrice = Decimal.Parse(detail.Rows[i]["retailPrice"].ToString());
					}
					if(detail.Rows[i]["balancePrice"]!= System.DBNull.Value){
						puReNotice.BillDetail3[i].BalancePrice = Decimal.Parse(detail.Rows[i]["balancePrice"].ToString());
					}
					if(detail.Rows[i]["number"]!= System.DBNull.Value){
						puReNotice.BillDetail3[i].Number = Int32.Parse(detail.Rows[i]["number"].ToString());
					}
				}
			}

			DataTable size = ds.Tables[2];
			// The size count fixes both the array length and which S columns are read, so the
			// result set must contain S1 through S{maxSizeCount}.
			int maxSizeCount =new GenericBusiness().GetMaxSizeCount();
			puReNotice.BillDetail2 = new BillDetail2[size.Rows.Count];
			for(int i=0;i<size.Rows.Count;i++){
				puReNotice.BillDetail2[i] = new BillDetail2();
				puReNotice.BillDetail2[i].BillId = puReNoticeId;
				puReNotice.BillDetail2[i].DetailId = size.Rows[i]["detailId"].ToString();
				puReNotice.BillDetail2[i].GoodsId = size.Rows[i]["goodsId"].ToString();
				puReNotice.BillDetail2[i].GoodsName = size.Rows[i]["goodsName"].ToString();
				puReNotice.BillDetail2[i].ColorId = size.Rows[i]["colorId"].ToString();
				puReNotice.BillDetail2[i].ColorName = size.Rows[i]["colorName"].ToString();
				puReNotice.BillDetail2[i].GoodsLong = size.Rows[i]["goodsLong"].ToString();
				puReNotice.BillDetail2[i].SizeNumber = new int[maxSizeCount];
				// Columns are 1-based and the array is 0-based: with maxSizeCount = 3, S1..S3 go
				// into SizeNumber[0..2], and a null S2 leaves SizeNumber[1] at 0.
				for(int a=1;a<=maxSizeCount;a++){
					if(size.Rows[i]["S"+a.ToString()]!= System.DBNull.Value){
						puReNotice.BillDetail2[i].SizeNumber[a-1] = Int32.Parse(size.Rows[i]["S"+a.ToString()].ToString());
					}
				}							
			}



			// Reached only when a header row was found.
			if(GlobalResource.IoLogBusinessMethod)
			{
				IoLog.WriteLog(GlobalResource.IoLogFile,ToString(),"成功执行GetPuReNoticeContainsDetail(puReNoticeId:"+puReNoticeId+")。");
			}

			return puReNotice;
		}
		

		/// <summary>
		/// 获取某供应商采购单(退货)
		/// </summary>
		/// <param name="supplyId"></param>
		/// <param name="customerId"></param>
		/// <returns></returns>
		public PuReNotice[] GetPuReNoticeListForDealeReturn2(string supplyId,string customerId,string userId)
		{
			// Empty array, never null, when nothing matches.
			PuReNotice[] puReNotices = new PuReNotice[0];
			DataAccess da = new DataAccess();
			// Here the second filter is a customer id instead of a warehouse id, again matched by
			// index in the assignments below.
			IDataParameter[] parameters={da.AddParameter("@supplyId",DataAccess.DataType.varchar),
											da.AddParameter("@customerId",DataAccess.DataType.varchar)
											,da.AddParameter("@userId",DataAccess.DataType.varchar)};
			parameters[0].Value = supplyId;
			parameters[1].Value = customerId;
			parameters[2].Value = userId;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetPuReNoticeListForDealeReturn2";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = parameters;

			DataTable dt = da.ExecuteQueryDataTable(cs);
			if(dt.Rows.Count >= 1){
				puReNotices = new PuReNotice[dt.Rows.Count];
				for(int i=0;i<dt.Rows.Count;i++){
					puReNotices[i] = new PuReNotice();
					// This mapping skips Warehouse_No and Warehouse_Na, so those properties keep
					// their defaults on notices from this method.
					puReNotices[i].PuReNoticeID= dt.Rows[i]["PuReNoticeID"].ToString();
					if(dt.Rows[i]["Esti_Date"]!= System.DBNull.Value){
						puReNotices[i].Esti_Date= DateTime.Parse(dt.Rows[i]["Esti_Date"].ToString());
					}
					puReNotices[i].Operator= dt.Rows[i]["Operator"].ToString();
					puReNotices[i].Remark= dt.Rows[i]["Remark"].ToString();
					puReNotices[i].Purchase_ID= dt.Rows[i]["Purchase_ID"].ToString();
					puReNotices[i].PureturnID= dt.Rows[i]["PureturnID"].ToString();
					puReNotices[i].Posted= dt.Rows[i]["posted"]!= System.DBNull.Value && Boolean.Parse(dt.Rows[i]["posted"].ToString());
					puReNotices[i].PostUser= dt.Rows[i]["PostUser"].ToString();
					if(dt.Rows[i]["postedDate"]!= System.DBNull.Value){
						puReNotices[i].PostedDate= DateTime.Parse(dt.Rows[i]["postedDate"].ToString());
					}
					puReNotices[i].Modi_Date= dt.Rows[i]["Modi_Date"].ToString();
					puReNotices[i].Manual_ID= dt.Rows[i]["Manual_ID"].ToString();
					puReNotices[i].Supply_No= dt.Rows[i]["Supply_No"].ToString();
					if(dt.Rows[i]["Input_Date"]!= System.DBNull.Value){
						puReNotices[i].Input_Date= DateTime.Parse(dt.Rows[i]["Input_Date"].ToString());
					}
					puReNotices[i].ReceiptMode= dt.Rows[i]["ReceiptMode"].ToString();
					puReNotices[i].Supply_Abv= dt.Rows[i]["Supply_Abv"].ToString();
					puReNotices[i].UserName= dt.Rows[i]["UserName"].ToString();
					puReNotices[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();

				}
			}
			

			return puReNotices;
		}

		/// <summary>
		/// 获取采购退货单(根据退货单号)
		/// </summary>
		/// <param name="puRenoticeID"></param>
		/// <returns></returns>
		public PuReNotice GetDetailForDealereturn2(string puRenoticeID)
		{
			// The ## prefix makes these SQL Server global temporary tables, which other
			// connections can also see by name.
			string TempTableName1 = "##" + Guid.NewGuid().ToString("N");  //为了避免表名冲突,用GUID定义表名
			string TempTableName2 = "##" + Guid.NewGuid().ToString("N");  //为了避免表名冲突,用GUID定义表名
			// Used both to generate the S1..Sn column lists in the SQL and to size SizeNumber
			// below, so the two always agree within one call.
			int maxSizeCount =new GenericBusiness().GetMaxSizeCount();

			Microsoft.Practices.EnterpriseLibrary.Data.Database dbCon = DatabaseService.NewDatabase();
			StringBuilder strSQL = new StringBuilder();
			// Step one copies the notice's own colour/size quantities into the second temp table,
			// one row per goods, colour and length line.
			strSQL.AppendFormat("SELECT b.Goods_No,c.ColorID,c.Long,{0} INTO [{1}]\n", SizeField.GetSizeField(maxSizeCount,"c.",""),TempTableName2);
			strSQL.AppendLine("     FROM PuReNoticeGoods b");
			strSQL.AppendLine("     INNER JOIN PuReNoticeDetail c ON b.PuReNoticeGoodsID=c.PuReNoticeGoodsID");
			strSQL.AppendLine("     WHERE b.PuRenoticeID = @PuRenoticeID");
			strSQL.AppendFormat("INSERT INTO [{0}]",TempTableName2);
			// Step two appends the quantities already recorded on Dealereturn rows for the same
			// notice, negated by the (-1)* prefix, so that summing later subtracts them. For
			// example, notice S1 = 10 and returned S1 = 4 give rows 10 and -4.
			strSQL.AppendFormat("SELECT b.Goods_No,c.ColorID,c.Long,{0}\n",SizeField.GetSizeField(maxSizeCount,"(-1)*c.",""));
			strSQL.AppendLine("     FROM Dealereturn a");
			strSQL.AppendLine("     INNER JOIN DealereturnGoods b ON a.DealereturnID=b.DealereturnID");
			strSQL.AppendLine("     INNER JOIN DealereturnDetail c ON b.DealereturnGoodsID=c.DealereturnGoodsID");
			strSQL.AppendLine("     WHERE a.PuRenoticeID = @PuRenoticeID");
			// Only returned goods that already appear on the notice are appended; returns of other
			// goods are left out of the netting.
			strSQL.AppendFormat("       AND EXISTS(SELECT 0 FROM [{0}] WHERE Goods_No=b.Goods_No) \n",TempTableName2);
			// Step three groups the positive and negative rows by goods, colour and length into
			// the first temp table; SQL requires the size columns to be aggregates here, and
			// continuing the example, 10 + (-4) leaves S1 = 6.
			strSQL.AppendFormat("SELECT a.Goods_No,a.ColorID,a.Long,{0}",SizeField.GetSizeSinglSumField(maxSizeCount,"",""));
			strSQL.AppendFormat("   INTO [{0}] FROM [{1}] a",TempTableName1,TempTableName2);
			strSQL.AppendLine("     INNER JOIN PuReNoticeGoods b ON b.PuReNoticeID=@PuRenoticeID AND a.Goods_No=b.Goods_No");
			strSQL.AppendLine("     GROUP BY a.Goods_No,a.ColorID,a.Long");
			//主表
			strSQL.AppendLine("SELECT a.*,wt.Warehouse_Na,st.Supply_Abv");
			strSQL.AppendLine("     ,ro.UserName OperatorName, rp.UserName PostUserName");
			strSQL.AppendLine("     FROM PuRenotice a");
			strSQL.AppendLine("     LEFT JOIN [Warehouse] wt ON wt.Warehouse_No=a.Warehouse_No");
			strSQL.AppendLine("     LEFT JOIN Supply st ON a.Supply_No = st.Supply_No");
			strSQL.AppendLine("     LEFT JOIN [Right] ro ON ro.UserNo=a.Operator");
			strSQL.AppendLine("     LEFT JOIN [Right] rp ON rp.UserNo=a.PostUser");
			strSQL.AppendLine("WHERE a.PuRenoticeID = @PuRenoticeID");
			//商品列表
			strSQL.AppendFormat("SELECT a.Goods_No DetailID,a.Goods_No,g.Goods_Name,g.UnitPrice,b.Price,{0} Quantity",SizeField.GetSizeSumField(maxSizeCount,"",true,true));
			strSQL.AppendFormat("   FROM [{0}] a",TempTableName1);
			strSQL.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
			strSQL.AppendLine("     INNER JOIN PuReNoticeGoods b ON b.PuReNoticeID=@PuRenoticeID AND a.Goods_No=b.Goods_No");
			strSQL.AppendLine("     GROUP BY a.Goods_No,g.Goods_Name,g.UnitPrice,b.Price");
			//颜色列表
			strSQL.AppendFormat("SELECT a.Goods_No DetailID,a.Goods_No,g.Goods_Name,a.ColorID,clr.Color,a.Long,{0} Quantity",SizeField.GetSizeSumField(maxSizeCount,"",true,false));
			// Each size column is clamped at zero, so returns that exceed the notice quantity show
			// as 0, e.g. notice 10 and returned 12 give -2, shown as 0. The Quantity column is
			// built separately and is not affected by this CASE.
			for(int i=1;i<=maxSizeCount;i++)
			{
				strSQL.AppendFormat(",CASE WHEN S{0}<=0 THEN 0 ELSE S{0} END S{0}",i);
			}
			strSQL.AppendFormat("   FROM [{0}] a",TempTableName1);
			strSQL.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
			// The inner join drops any line whose colour has no match in vGoodsColor.
			strSQL.AppendLine("     INNER JOIN vGoodsColor clr ON a.Goods_No=clr.Goods_No AND a.ColorID=clr.ColorID");

			DbCommand dbCmd = dbCon.GetSqlStringCommand(strSQL.ToString());
			// The same parameter feeds every @PuRenoticeID in the batch, including the ones inside
			// the temp-table steps.
			dbCon.AddInParameter(dbCmd,"PuRenoticeID",DbType.AnsiString,puRenoticeID);
			DataSet ds = dbCon.ExecuteDataSet(dbCmd);
			// The SELECT INTO and INSERT statements produce no result sets, so the first returned
			// table is the header, the second the goods list and the third the colour list.
			DataTable mainTable = ds.Tables[0];
			DataTable detailTable = ds.Tables[1];
			DataTable sizeTable = ds.Tables[2];

			PuReNotice result = null;

			// An unknown notice id returns null, and the goods and colour tables are not read.
			if(mainTable.Rows.Count <=0)
				return result;

			DataRow mainRow = mainTable.Rows[0];
			result = new PuReNotice();
			// Conversion goes through the Common helpers instead of the explicit DBNull checks
			// used by the methods above.
			result.PuReNoticeID = Common.ToString(mainRow["PuReNoticeID"]);
			result.Warehouse_No = Common.ToString(mainRow["Warehouse_No"]);
			result.Esti_Date = Common.ToDateTime(mainRow["Esti_Date"]);
			result.Operator = Common.ToString(mainRow["Operator"]);
			result.Remark=Common.ToString(mainRow["Remark"]);
			result.Purchase_ID = Common.ToString(mainRow["Purchase_ID"]);
			result.PureturnID = Common.ToString(mainRow["PureturnID"]);
			result.Posted = Common.ToBool(mainRow["Posted"]);
			result.PostUser  = Common.ToString(mainRow["PostUser"]);
			result.PostedDate = Common.ToDateTime(mainRow["PostedDate"]);
			result.Modi_Date = Common.ToString(mainRow["Modi_Date"]);
			result.Manual_ID = Common.ToString(mainRow["Manual_ID"]);
			result.Supply_No = Common.ToString(mainRow["Supply_No"]);
			result.Input_Date = Common.ToDateTime(mainRow["Input_Date"]);
			result.ReceiptMode = Common.ToString(mainRow["ReceiptMode"]);
			result.Warehouse_Na = Common.ToString(mainRow["Warehouse_Na"]);
			result.Supply_Abv = Common.ToString(mainRow["Supply_Abv"]);
			// UserName and PostedUserName come from the aliased user-name columns of the header
			// query, not from raw user numbers.
			result.UserName = Common.ToString(mainRow["OperatorName"]);
			result.PostedUserName = Common.ToString(mainRow["PostUserName"]);

			result.BillDetail3 = new BillDetail3[detailTable.Rows.Count];
			for(int i=0;i<detailTable.Rows.Count;i++)
			{
				DataRow dataRow = detailTable.Rows[i];
				BillDetail3 detail = new BillDetail3();
				detail.BillId=puRenoticeID;
				detail.DetailId = Common.ToString(dataRow["DetailId"]);
				detail.GoodsId = Common.ToString(dataRow["Goods_No"]);
				detail.GoodsName = Common.ToString(dataRow["Goods_Name"]);
				detail.UnitPrice = Common.ToDecimal(dataRow["UnitPrice"]);
				// RetailPrice and BalancePrice are both taken from PuReNoticeGoods.Price;
				// UnitPrice comes from the Goods table.
				detail.RetailPrice = Common.ToDecimal(dataRow["Price"]);
				detail.BalancePrice = Common.ToDecimal(dataRow["Price"]);
				// Quantity is the netted total from the goods-list query, i.e. notice quantity
				// minus the amount already returned.
				detail.Number = Common.ToInt(dataRow["Quantity"]);
				result.BillDetail3[i] = detail;
			}
			result.BillDetail2 = new BillDetail2[sizeTable.Rows.Count];
			for(int i=0;i<sizeTable.Rows.Count;i++)
			{
				DataRow dataRow = sizeTable.Rows[i];
				BillDetail2 detail = new BillDetail2();
				detail.BillId = puRenoticeID;
				detail.DetailId = Common.ToString(dataRow["DetailId"]);
				detail.GoodsId = Common.ToString(dataRow["Goods_No"]);
				detail.GoodsName = Common.ToString(dataRow["Goods_Name"]);
				detail.ColorId = Common.ToString(dataRow["ColorID"]);
				detail.ColorName = Common.ToString(dataRow["Color"]);
				detail.GoodsLong = Common.ToString(dataRow["Long"]);
				// S columns are 1-based and the array is 0-based, so S1 lands in SizeNumber[0].
				detail.SizeNumber = new int[maxSizeCount];
				for(int k=1;k<=maxSizeCount;k++)
				{
					detail.SizeNumber[k-1] = Common.ToInt(dataRow["S" + k.ToString()]);
				}
				result.BillDetail2[i] = detail;
			}
			return result;
		}
		/// <summary>
		/// 获取采购退货单(根据退货单号)
		/// </summary>
		/// <param name="puRenoticeID"></param>
		/// <returns></returns>
		public DataSet GetDetailForDealereturnDataSet(string puRenoticeID)
		{
			// Builds and runs the same SQL batch as GetDetailForDealereturn2 but returns the raw
			// DataSet without mapping it to objects.
			string TempTableName1 = "##" + Guid.NewGuid().ToString("N");  //为了避免表名冲突,用GUID定义表名
			string TempTableName2 = "##" + Guid.NewGuid().ToString("N");  //为了避免表名冲突,用GUID定义表名
			int maxSizeCount =new GenericBusiness().GetMaxSizeCount();

			Microsoft.Practices.EnterpriseLibrary.Data.Database dbCon = DatabaseService.NewDatabase();
			StringBuilder strSQL = new StringBuilder();
			strSQL.AppendFormat("SELECT b.Goods_No,c.ColorID,c.Long,{0} INTO [{1}]\n", SizeField.GetSizeField(maxSizeCount,"c.",""),TempTableName2);
			strSQL.AppendLine("     FROM PuReNoticeGoods b");
			strSQL.AppendLine("     INNER JOIN PuReNoticeDetail c ON b.PuReNoticeGoodsID=c.PuReNoticeGoodsID");
			strSQL.AppendLine("     WHERE b.PuRenoticeID = @PuRenoticeID");
			strSQL.AppendFormat("INSERT INTO [{0}]",TempTableName2);
			strSQL.AppendFormat("SELECT b.Goods_No,c.ColorID,c.Long,{0}\n",SizeField.GetSizeField(maxSizeCount,"(-1)*c.",""));
			strSQL.AppendLine("     FROM Dealereturn a");
			strSQL.AppendLine("     INNER JOIN DealereturnGoods b ON a.DealereturnID=b.DealereturnID");
			strSQL.AppendLine("     INNER JOIN DealereturnDetail c ON b.DealereturnGoodsID=c.DealereturnGoodsID");
			strSQL.AppendLine("     WHERE a.PuRenoticeID = @PuRenoticeID");
			strSQL.AppendFormat("       AND EXISTS(SELECT 0 FROM [{0}] WHERE Goods_No=b.Goods_No) \n",TempTableName2);
			strSQL.AppendFormat("SELECT a.Goods_No,a.ColorID,a.Long,{0}",SizeField.GetSizeSinglSumField(maxSizeCount,"",""));
			strSQL.AppendFormat("   INTO [{0}] FROM [{1}] a",TempTableName1,TempTableName2);
			strSQL.AppendLine("     INNER JOIN PuReNoticeGoods b ON b.PuReNoticeID=@PuRenoticeID AND a.Goods_No=b.Goods_No");
			strSQL.AppendLine("     GROUP BY a.Goods_No,a.ColorID,a.Long");
			//主表
			strSQL.AppendLine("SELECT a.*,wt.Warehouse_Na,st.Supply_Abv");
			strSQL.AppendLine("     ,ro.UserName OperatorName, rp.UserName PostUserName");
			strSQL.AppendLine("     FROM PuRenotice a");
			strSQL.AppendLine("     LEFT JOIN [Warehouse] wt ON wt.Warehouse_No=a.Warehouse_No");
			strSQL.AppendLine("     LEFT JOIN Supply st ON a.Supply_No = st.Supply_No");
			strSQL.AppendLine("     LEFT JOIN [Right] ro ON ro.UserNo=a.Operator");
			strSQL.AppendLine("     LEFT JOIN [Right] rp ON rp.UserNo=a.PostUser");
			strSQL.AppendLine("WHERE a.PuRenoticeID = @PuRenoticeID");
			//商品列表
			strSQL.AppendFormat("SELECT a.Goods_No DetailID,a.Goods_No,g.Goods_Name,g.UnitPrice,b.Price,{0} Quantity",SizeField.GetSizeSumField(maxSizeCount,"",true,true));
			strSQL.AppendFormat("   FROM [{0}] a",TempTableName1);
			strSQL.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
			strSQL.AppendLine("     INNER JOIN PuReNoticeGoods b ON b.PuReNoticeID=@PuRenoticeID AND a.Goods_No=b.Goods_No");
			strSQL.AppendLine("     GROUP BY a.Goods_No,g.Goods_Name,g.UnitPrice,b.Price");
			//颜色列表
			strSQL.AppendFormat("SELECT a.Goods_No DetailID,a.Goods_No,g.Goods_Name,a.ColorID,clr.Color,a.Long,{0} Quantity",SizeField.GetSizeSumField(maxSizeCount,"",true,false));
			for(int i=1;i<=maxSizeCount;i++)
			{
				strSQL.AppendFormat(",CASE WHEN S{0}<=0 THEN 0 ELSE S{0} END S{0}",i);
			}
			strSQL.AppendFormat("   FROM [{0}] a",TempTableName1);
			strSQL.AppendLine("     INNER JOIN Goods g ON a.Goods_No=g.Goods_No");
			strSQL.AppendLine("     INNER JOIN vGoodsColor clr ON a.Goods_No=clr.Goods_No AND a.ColorID=clr.ColorID");
			DbCommand dbCmd = dbCon.GetSqlStringCommand(strSQL.ToString());
			dbCon.AddInParameter(dbCmd,"PuRenoticeID",DbType.AnsiString,puRenoticeID);
			// The result-set order is header, goods, colour/size, because the temp-table
			// statements return no rows.
			DataSet ds = dbCon.ExecuteDataSet(dbCmd);
			//给Table起名
			ds.Tables[0].TableName="MainData";
			ds.Tables[1].TableName="GoodsData";
			ds.Tables[2].TableName="DetailData";
			return ds;
		}
	}
}
