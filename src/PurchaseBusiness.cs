/*
 * Reads purchase orders and their lines from the database and maps the rows onto
 * LorsaTix.Base.Purchase objects. Each method creates its own DataAccess, builds an IDataParameter
 * array, wraps it in a CommandStruct with a stored procedure name (or, in one case, a text query),
 * and runs it. The list methods turn each row of one result table into a Purchase and return an
 * empty array when nothing comes back. The two detail methods expect a DataSet of three tables in
 * a fixed order: the header, priced lines, and colour lines with per-size counts in columns S1 to
 * Sn. The detail methods return null when the header table is empty. The only outside state read
 * is the logging flags in GlobalResource and the size count from GenericBusiness.
 */
using System;
using System.Data;

using LorsaTix.Base;
using Dorvitec.DB;
using Dorvitec.Io;


namespace LorsaTix
{
	/// <summary>
	/// Declares no fields, so an instance carries nothing between calls; methods can be called in
	/// any order and from separate instances with the same result.
	/// </summary>
	public class PurchaseBusiness
	{
		#region  方法.公共.成本核算专用
       /// <summary>
       /// 获取指定进货单中指定商品的成本余额
       /// </summary>
       /// <param name="purchase_id">进货单编号</param>
       /// <param name="goods_no">商品编号</param>
       /// <returns>成本余额</returns>
        public decimal GetPurchaseGoodsBalancePrice(string purchase_id, string goods_no)
        {
            // Gets one value from a single row without a result set: the text query assigns Price
            // into an output parameter, so ExecuteNonQuery is enough and the value is read back
            // from prams[2] after the call.
            DataAccess da = new DataAccess();
            IDataParameter[] prams = new IDataParameter[3];
            prams[0] = da.AddParameter("@purchase_id", DataAccess.DataType.ftString);
            prams[0].Value = purchase_id;
            prams[1] = da.AddParameter("@goods_no", DataAccess.DataType.ftString);
            prams[1].Value = goods_no;
            // The output parameter is declared with the string type, and the method reads its text
            // and parses it with decimal.Parse under the current culture; e.g. a stored 12.50
            // comes back as "12.50" and returns 12.50m.
            prams[2] = da.AddParameter("@Price", DataAccess.DataType.ftString);
            prams[2].Direction = ParameterDirection.Output;

            DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
            // When no row matches the purchase and goods pair, the assignment in the SELECT never
            // runs and the output parameter stays NULL.
            dbCommand.CommandText = "SELECT @Price=Price FROM PurchaseGoods WHERE Purchase_Id=@purchase_id AND Goods_No=@goods_no";
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters = prams;

            da.ExecuteNonQuery(dbCommand);

            // The NULL case returns 0, so a missing line and a line whose price is zero give the
            // same result; any non-NULL text that is not a valid decimal makes decimal.Parse throw
            // FormatException.
            if (prams[2].Value == System.DBNull.Value)
                return 0;
            else
                return decimal.Parse(prams[2].Value.ToString());
        }
		#endregion

		#region 显示进货单
		#region 进货退货





		/// <summary>
		/// [审核权限+申请用-新通行普通订货付退货专用][已经弃用，SP有变]
		/// [获取进货单列表]
		/// </summary>
		/// <param name="supplyId">供应商ID，为"%"为全部供应商</param>
		/// <returns></returns>
		public LorsaTix.Base.Purchase[] GetPurchaseListForPureturn2(string supplyId, string userId)
		{
			// Starts as a zero-length array, so a query with no rows returns an empty array rather
			// than null; callers can loop over the result without a null check.
			LorsaTix.Base.Purchase[] purchases = new LorsaTix.Base.Purchase[0];

			DataTable resultTable;
			DataAccess da = new DataAccess();
			// The names @supplyId and @userId must match the parameters declared by
			// pn_GetPurchaseListForPureturn2; only their values come from the caller, and both are
			// passed as strings.
			IDataParameter[] prams = new IDataParameter[2];
			prams[0] = da.AddParameter("@supplyId",DataAccess.DataType.ftString);
			prams[0].Value = supplyId;
            prams[1] = da.AddParameter("@userId", DataAccess.DataType.ftString);
            prams[1].Value = userId;
			DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
			dbCommand.CommandText = "pn_GetPurchaseListForPureturn2";
			dbCommand.CommandType = CommandType.StoredProcedure;
			dbCommand.Parameters = prams;
			// Each row of the returned table becomes one Purchase, in the row order the procedure
			// returns.
			resultTable = da.ExecuteQueryDataTable(dbCommand);

			if(resultTable.Rows.Count >= 1)
			{
				// The array is sized to the row count once, so index i in the array and in the
				// table always refer to the same order.
				purchases = new LorsaTix.Base.Purchase[resultTable.Rows.Count];
				for(int i=0;i<resultTable.Rows.Count;i++)
				{
					

					purchases[i] = new LorsaTix.Base.Purchase();
					// String columns are copied with ToString(), so a NULL column becomes an empty
					// string rather than null; a column missing from the result makes the name
					// lookup throw.
					purchases[i].Purchase_ID = resultTable.Rows[i]["Purchase_ID"].ToString();
					// Date columns are parsed from their text only when not NULL, and a NULL
					// leaves the property at whatever a new Purchase starts with; the text is
					// parsed with the current culture, so it must be in a format that culture
					// reads.
					if (resultTable.Rows[i]["Purch_Date"] != System.DBNull.Value)
						purchases[i].Purch_Date = System.DateTime.Parse(resultTable.Rows[i]["Purch_Date"].ToString());
					purchases[i].Supply_No = resultTable.Rows[i]["Supply_No"].ToString();
					purchases[i].Supply_Abv = resultTable.Rows[i]["Supply_Abv"].ToString();
					purchases[i].Manual_ID = resultTable.Rows[i]["Manual_ID"].ToString();
					purchases[i].Operator = resultTable.Rows[i]["Operator"].ToString();
					purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
					purchases[i].Remark = resultTable.Rows[i]["Remark"].ToString();
					// Posted is false for NULL; otherwise the text must read True or False, as a
					// bit column prints, e.g. a bit 1 prints "True" and parses to true, while text
					// such as "1" would throw FormatException.
					purchases[i].Posted = resultTable.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[i]["posted"].ToString());
					if (resultTable.Rows[i]["postedDate"] != System.DBNull.Value)
						purchases[i].PostedDate = System.DateTime.Parse(resultTable.Rows[i]["postedDate"].ToString());
					purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
					if (resultTable.Rows[i]["Input_Date"] != System.DBNull.Value)
						purchases[i].Input_Date = System.DateTime.Parse(resultTable.Rows[i]["Input_Date"].ToString());
					// The user name columns are looked up as userName and postedUserName; DataRow
					// name lookup falls back to a case-insensitive match, so the spelling in the
					// procedure's output can differ in case only.
					purchases[i].UserName = resultTable.Rows[i]["userName"].ToString();
					purchases[i].PostedUserName = resultTable.Rows[i]["postedUserName"].ToString();
				}
			}
			return purchases;
		}












		/// <summary>
		/// [申请用-2015新增退订单]
		/// </summary>
		/// <param name="supplyId">供应商ID，为"%"为全部供应商</param>
		/// <returns></returns>
		public LorsaTix.Base.Purchase[] GetPurchaseListForPureturn(string supplyId)
		{
			// Same row mapping as GetPurchaseListForPureturn2, but pn_GetPurchaseListForPureturn
			// takes only the supplier filter and no user id.
			LorsaTix.Base.Purchase[] purchases = new LorsaTix.Base.Purchase[0];

			DataTable resultTable;
			DataAccess da = new DataAccess();
			// One parameter only; the procedure named below must declare exactly @supplyId or the
			// call fails at the database.
			IDataParameter[] prams = new IDataParameter[1];
			prams[0] = da.AddParameter("@supplyId",DataAccess.DataType.ftString);
			prams[0].Value = supplyId;
			DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
			dbCommand.CommandText = "pn_GetPurchaseListForPureturn";
			dbCommand.CommandType = CommandType.StoredProcedure;
			dbCommand.Parameters = prams;
			resultTable = da.ExecuteQueryDataTable(dbCommand);

			// No rows leaves the empty array from above in place.
			if(resultTable.Rows.Count >= 1)
			{
				purchases = new LorsaTix.Base.Purchase[resultTable.Rows.Count];
				for(int i=0;i<resultTable.Rows.Count;i++)
				{
					

					purchases[i] = new LorsaTix.Base.Purchase();
					// Each string column becomes an empty string when NULL, and each date stays
					// unset when NULL, as in the other list methods of this section.
					purchases[i].Purchase_ID = resultTable.Rows[i]["Purchase_ID"].ToString();
					if (resultTable.Rows[i]["Purch_Date"] != System.DBNull.Value)
						purchases[i].Purch_Date = System.DateTime.Parse(resultTable.Rows[i]["Purch_Date"].ToString());
					purchases[i].Supply_No = resultTable.Rows[i]["Supply_No"].ToString();
					purchases[i].Supply_Abv = resultTable.Rows[i]["Supply_Abv"].ToString();
					purchases[i].Manual_ID = resultTable.Rows[i]["Manual_ID"].ToString();
					purchases[i].Operator = resultTable.Rows[i]["Operator"].ToString();
					purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
					purchases[i].Remark = resultTable.Rows[i]["Remark"].ToString();
					// Posted reads false for NULL and otherwise requires True or False text.
					purchases[i].Posted = resultTable.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[i]["posted"].ToString());
					if (resultTable.Rows[i]["postedDate"] != System.DBNull.Value)
						purchases[i].PostedDate = System.DateTime.Parse(resultTable.Rows[i]["postedDate"].ToString());
					purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
					if (resultTable.Rows[i]["Input_Date"] != System.DBNull.Value)
						purchases[i].Input_Date = System.DateTime.Parse(resultTable.Rows[i]["Input_Date"].ToString());
					purchases[i].UserName = resultTable.Rows[i]["userName"].ToString();
					purchases[i].PostedUserName = resultTable.Rows[i]["postedUserName"].ToString();
				}
			}
			return purchases;
		}
		/// <summary>
		/// [获取进货单列表]
		/// </summary>
		/// <param name="supplyId">供应商ID，为"%"为全部供应商</param>
		/// <returns></returns>
		public LorsaTix.Base.Purchase[] GetPurchaseListForPureceipt(string supplyId)
		{
			// Same row mapping again, this time from pn_GetPurchaseListForPureceipt with the
			// supplier filter as its only parameter.
			LorsaTix.Base.Purchase[] purchases = new LorsaTix.Base.Purchase[0];

			DataTable resultTable;
			DataAccess da = new DataAccess();
			IDataParameter[] prams = new IDataParameter[1];
			prams[0] = da.AddParameter("@supplyId",DataAccess.DataType.ftString);
			prams[0].Value = supplyId;
			DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
			dbCommand.CommandText = "pn_GetPurchaseListForPureceipt";
			dbCommand.CommandType = CommandType.StoredProcedure;
			dbCommand.Parameters = prams;
			// The table's column names must include every name read below, including posted,
			// postedDate, userName and postedUserName.
			resultTable = da.ExecuteQueryDataTable(dbCommand);

			if(resultTable.Rows.Count >= 1)
			{
				purchases = new LorsaTix.Base.Purchase[resultTable.Rows.Count];
				for(int i=0;i<resultTable.Rows.Count;i++)
				{
					

					purchases[i] = new LorsaTix.Base.Purchase();
					// Purchase_ID is copied as text; a NULL id gives an empty string, not null.
					purchases[i].Purchase_ID = resultTable.Rows[i]["Purchase_ID"].ToString();
					if (resultTable.Rows[i]["Purch_Date"] != System.DBNull.Value)
						purchases[i].Purch_Date = System.DateTime.Parse(resultTable.Rows[i]["Purch_Date"].ToString());
					purchases[i].Supply_No = resultTable.Rows[i]["Supply_No"].ToString();
					purchases[i].Supply_Abv = resultTable.Rows[i]["Supply_Abv"].ToString();
					purchases[i].Manual_ID = resultTable.Rows[i]["Manual_ID"].ToString();
					purchases[i].Operator = resultTable.Rows[i]["Operator"].ToString();
					purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
					purchases[i].Remark = resultTable.Rows[i]["Remark"].ToString();
					// Same bool rule: NULL gives false, True or False text parses, any other text
					// throws.
					purchases[i].Posted = resultTable.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[i]["posted"].ToString());
					if (resultTable.Rows[i]["postedDate"] != System.DBNull.Value)
						purchases[i].PostedDate = System.DateTime.Parse(resultTable.Rows[i]["postedDate"].ToString());
					purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
					if (resultTable.Rows[i]["Input_Date"] != System.DBNull.Value)
						purchases[i].Input_Date = System.DateTime.Parse(resultTable.Rows[i]["Input_Date"].ToString());
					purchases[i].UserName = resultTable.Rows[i]["userName"].ToString();
					purchases[i].PostedUserName = resultTable.Rows[i]["postedUserName"].ToString();
				}
			}
			return purchases;
		}

        /// <summary>
        /// [审核用-4.0新增退订单][已经弃用，SP有变]
        /// [获取进货单列表]
        /// </summary>
        /// <param name="supplyId">供应商ID，为"%"为全部供应商</param>
        /// <returns></returns>
        public LorsaTix.Base.Purchase[] GetPurchaseListForPureceipt2(string supplyId, string userId)
        {
            // Same mapping as the other list methods, calling pn_GetPurchaseListForPureceipt2 with
            // both the supplier filter and the user id.
            LorsaTix.Base.Purchase[] purchases = new LorsaTix.Base.Purchase[0];

            DataTable resultTable;
            DataAccess da = new DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = da.AddParameter("@supplyId", DataAccess.DataType.ftString);
            prams[0].Value = supplyId;
            prams[1] = da.AddParameter("@userId", DataAccess.DataType.ftString);
            prams[1].Value = userId;
            DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
            dbCommand.CommandText = "pn_GetPurchaseListForPureceipt2";
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters = prams;
            // One returned row maps to one Purchase; nothing is filtered or sorted on this side.
            resultTable = da.ExecuteQueryDataTable(dbCommand);

            if (resultTable.Rows.Count >= 1)
            {
                // Allocation happens only when at least one row exists, so an empty result keeps
                // the zero-length array.
                purchases = new LorsaTix.Base.Purchase[resultTable.Rows.Count];
                for (int i = 0; i < resultTable.Rows.Count; i++)
                {


                    purchases[i] = new LorsaTix.Base.Purchase();
                    purchases[i].Purchase_ID = resultTable.Rows[i]["Purchase_ID"].ToString();
                    if (resultTable.Rows[i]["Purch_Date"] != System.DBNull.Value)
                        purchases[i].Purch_Date = System.DateTime.Parse(resultTable.Rows[i]["Purch_Date"].ToString());
                    purchases[i].Supply_No = resultTable.Rows[i]["Supply_No"].ToString();
                    purchases[i].Supply_Abv = resultTable.Rows[i]["Supply_Abv"].ToString();
                    purchases[i].Manual_ID = resultTable.Rows[i]["Manual_ID"].ToString();
                    purchases[i].Operator = resultTable.Rows[i]["Operator"].ToString();
                    purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
                    purchases[i].Remark = resultTable.Rows[i]["Remark"].ToString();
                    purchases[i].Posted = resultTable.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[i]["posted"].ToString());
                    if (resultTable.Rows[i]["postedDate"] != System.DBNull.Value)
                        purchases[i].PostedDate = System.DateTime.Parse(resultTable.Rows[i]["postedDate"].ToString());
                    purchases[i].PostUser = resultTable.Rows[i]["PostUser"].ToString();
                    if (resultTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        purchases[i].Input_Date = System.DateTime.Parse(resultTable.Rows[i]["Input_Date"].ToString());
                    purchases[i].UserName = resultTable.Rows[i]["userName"].ToString();
                    purchases[i].PostedUserName = resultTable.Rows[i]["postedUserName"].ToString();
                }
            }
            return purchases;
        }



		/// <summary>
		/// [获取包括详细信息的进货单]
		/// </summary>
		/// <param name="purchaseId"></param>
		/// <returns></returns>
		public LorsaTix.Base.Purchase GetPurchaseContainsDetail(string purchaseId)
		{
			// Remains null when the header table has no rows, and that null is returned before the
			// detail tables are read, so callers must check for null.
			LorsaTix.Base.Purchase purchase=null;
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
			IDataParameter[] prams = new IDataParameter[1];
			prams[0] = da.AddParameter("@purchaseId",DataAccess.DataType.ftString);
			prams[0].Value = purchaseId;
			DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
			dbCommand.CommandText = "pn_GetPurchaseContainsDetail";
			dbCommand.CommandType = CommandType.StoredProcedure;
			dbCommand.Parameters = prams;

            // The call is logged only when GlobalResource.IoLogDB is set; ToString() here is the
            // class's own inherited ToString, which gives its type name, used as the log source.
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetPurchaseContainsDetail(@purchaseId:" + purchaseId + ")。");
			// The procedure must return at least three tables in a fixed order: header, priced
			// lines, and colour lines with size counts; Tables[1] or Tables[2] throws if fewer
			// come back.
			DataSet resultSet = da.ExecuteQueryDataSet(dbCommand);

			DataTable resultTable = resultSet.Tables[0];
			// Only the first header row is mapped; any further rows in the header table are
			// ignored.
			if(resultTable.Rows.Count<1) return purchase;
			else
			{
				

				purchase = new LorsaTix.Base.Purchase();
				// Header fields follow the same rules as the list methods: NULL text becomes an
				// empty string, NULL dates stay unset, NULL posted becomes false.
				purchase.Purchase_ID = resultTable.Rows[0]["Purchase_ID"].ToString();
				if (resultTable.Rows[0]["Purch_Date"] != System.DBNull.Value)
					purchase.Purch_Date = System.DateTime.Parse(resultTable.Rows[0]["Purch_Date"].ToString());
				purchase.Supply_No = resultTable.Rows[0]["Supply_No"].ToString();
				purchase.Supply_Abv = resultTable.Rows[0]["Supply_Abv"].ToString();
				purchase.Manual_ID = resultTable.Rows[0]["Manual_ID"].ToString();
				purchase.Operator = resultTable.Rows[0]["Operator"].ToString();
				purchase.PostUser = resultTable.Rows[0]["PostUser"].ToString();
				purchase.Remark = resultTable.Rows[0]["Remark"].ToString();
				purchase.Posted = resultTable.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[0]["posted"].ToString());
				if (resultTable.Rows[0]["postedDate"] != System.DBNull.Value)
					purchase.PostedDate = System.DateTime.Parse(resultTable.Rows[0]["postedDate"].ToString());
				purchase.PostUser = resultTable.Rows[0]["PostUser"].ToString();
				if (resultTable.Rows[0]["Input_Date"] != System.DBNull.Value)
					purchase.Input_Date = System.DateTime.Parse(resultTable.Rows[0]["Input_Date"].ToString());
				purchase.UserName = resultTable.Rows[0]["userName"].ToString();
				purchase.PostedUserName = resultTable.Rows[0]["postedUserName"].ToString();
			}
			// Priced lines: when this table is empty BillDetail3 is left unassigned, while
			// BillDetail2 below is always set to an array, possibly of length zero.
			DataTable billDetail3Table = resultSet.Tables[1];
			if(billDetail3Table.Rows.Count >= 1)
			{
				purchase.BillDetail3 = new BillDetail3[billDetail3Table.Rows.Count];
				for(int i=0;i<billDetail3Table.Rows.Count;i++)
				{
					

					purchase.BillDetail3[i] = new BillDetail3();
					// BillId is taken from the argument rather than from the row, so every line
					// carries the id the caller asked for.
					purchase.BillDetail3[i].BillId = purchaseId;
					purchase.BillDetail3[i].DetailId = billDetail3Table.Rows[i]["detailId"].ToString();
					purchase.BillDetail3[i].GoodsId = billDetail3Table.Rows[i]["goodsId"].ToString();
					purchase.BillDetail3[i].GoodsName = billDetail3Table.Rows[i]["goodsName"].ToString();
					// Each numeric column is parsed only when not NULL, otherwise the property
					// keeps its initial value; unitPrice 25.5 prints as "25.5" and parses to
					// 25.5m.
					if(billDetail3Table.Rows[i]["unitPrice"] != System.DBNull.Value)
						purchase.BillDetail3[i].UnitPrice = decimal.Parse(billDetail3Table.Rows[i]["unitPrice"].ToString());
					if(billDetail3Table.Rows[i]["retailPrice"] != System.DBNull.Value)
						purchase.BillDetail3[i].RetailPrice = decimal.Parse(billDetail3Table.Rows[i]["retailPrice"].ToString());
					if(billDetail3Table.Rows[i]["balancePrice"] != System.DBNull.Value)
						purchase.BillDetail3[i].BalancePrice = decimal.Parse(billDetail3Table.Rows[i]["balancePrice"].ToString());
					// Number is parsed as an int, so its text must be integral: "3" gives 3, while
					// a value printing as "3.0" would throw FormatException.
					if(billDetail3Table.Rows[i]["number"] != System.DBNull.Value)
						purchase.BillDetail3[i].Number = int.Parse(billDetail3Table.Rows[i]["number"].ToString());
					if(billDetail3Table.Rows[i]["Discount"] != System.DBNull.Value)
						purchase.BillDetail3[i].Discount = decimal.Parse(billDetail3Table.Rows[i]["Discount"].ToString());
				}
			}

			DataTable billDetail2Table = resultSet.Tables[2];
			// The size slot count comes from GetMaxSizeCount, queried once per call and shared by
			// every colour line of this purchase.
			int sizeCount = new GenericBusiness().GetMaxSizeCount();
			// Always assigned, so callers can read BillDetail2.Length even when the purchase has
			// no colour lines.
			purchase.BillDetail2 = new BillDetail2[billDetail2Table.Rows.Count];
			for(int i=0;i<billDetail2Table.Rows.Count;i++)
			{
				

				purchase.BillDetail2[i] = new BillDetail2();
				purchase.BillDetail2[i].BillId = purchaseId;
				purchase.BillDetail2[i].DetailId = billDetail2Table.Rows[i]["detailId"].ToString();
				purchase.BillDetail2[i].GoodsId = billDetail2Table.Rows[i]["goodsId"].ToString();
				purchase.BillDetail2[i].GoodsName = billDetail2Table.Rows[i]["goodsName"].ToString();
				purchase.BillDetail2[i].ColorId = billDetail2Table.Rows[i]["colorId"].ToString();
				purchase.BillDetail2[i].ColorName = billDetail2Table.Rows[i]["colorName"].ToString();
				purchase.BillDetail2[i].GoodsLong = billDetail2Table.Rows[i]["goodsLong"].ToString();
				// Columns S1 to Sn fill SizeNumber[0] to SizeNumber[n-1]; e.g. with sizeCount 3,
				// S1, S2 and S3 fill slots 0, 1 and 2, and a NULL leaves its slot at 0.
				purchase.BillDetail2[i].SizeNumber = new int[sizeCount];
				for(int k=1;k<=sizeCount;k++)
				{
					// Every column from S1 up to S plus sizeCount must exist in the third table,
					// or the name lookup throws; extra S columns beyond that count are ignored.
					if(billDetail2Table.Rows[i]["S"+k.ToString()] != System.DBNull.Value)
					purchase.BillDetail2[i].SizeNumber[k-1] = int.Parse(billDetail2Table.Rows[i]["S"+k.ToString()].ToString());
				}
			}

            // The success entry depends on a separate flag, IoLogBusinessMethod, and is written
            // only after all three tables have been mapped without an exception.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetPurchaseContainsDetail(purchaseId:" + purchaseId + ")。");
			return purchase;
		}

		//这个无法用于进货管理的表格化，因为多量明细无法表格化（逐行表格化时修改表头明细会出bug）
		/// <summary>
		/// [获取包括详细信息的进货单]
		/// </summary>
		/// <param name="purchaseId"></param>
		/// <returns></returns>
		public LorsaTix.Base.Purchase GetPurchaseContainsDetailForPureceipt(string purchaseId)
		{
			// Same three-table mapping as GetPurchaseContainsDetail, read from
			// pn_GetPurchaseContainsDetailForPureceipt and with no logging; null when the header
			// table is empty.
			LorsaTix.Base.Purchase purchase=null;
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
			IDataParameter[] prams = new IDataParameter[1];
			prams[0] = da.AddParameter("@purchaseId",DataAccess.DataType.ftString);
			prams[0].Value = purchaseId;
			DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
			dbCommand.CommandText = "pn_GetPurchaseContainsDetailForPureceipt";
			dbCommand.CommandType = CommandType.StoredProcedure;
			dbCommand.Parameters = prams;
			// The returned DataSet must hold header, priced lines and colour lines as tables 0, 1
			// and 2.
			DataSet resultSet = da.ExecuteQueryDataSet(dbCommand);

			DataTable resultTable = resultSet.Tables[0];
			// An empty header returns null before Tables[1] and Tables[2] are read.
			if(resultTable.Rows.Count<1) return purchase;
			else
			{
				

				purchase = new LorsaTix.Base.Purchase();
				purchase.Purchase_ID = resultTable.Rows[0]["Purchase_ID"].ToString();
				if (resultTable.Rows[0]["Purch_Date"] != System.DBNull.Value)
					purchase.Purch_Date = System.DateTime.Parse(resultTable.Rows[0]["Purch_Date"].ToString());
				purchase.Supply_No = resultTable.Rows[0]["Supply_No"].ToString();
				purchase.Supply_Abv = resultTable.Rows[0]["Supply_Abv"].ToString();
				purchase.Manual_ID = resultTable.Rows[0]["Manual_ID"].ToString();
				purchase.Operator = resultTable.Rows[0]["Operator"].ToString();
				purchase.PostUser = resultTable.Rows[0]["PostUser"].ToString();
				purchase.Remark = resultTable.Rows[0]["Remark"].ToString();
				purchase.Posted = resultTable.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[0]["posted"].ToString());
				if (resultTable.Rows[0]["postedDate"] != System.DBNull.Value)
					purchase.PostedDate = System.DateTime.Parse(resultTable.Rows[0]["postedDate"].ToString());
				purchase.PostUser = resultTable.Rows[0]["PostUser"].ToString();
				if (resultTable.Rows[0]["Input_Date"] != System.DBNull.Value)
					purchase.Input_Date = System.DateTime.Parse(resultTable.Rows[0]["Input_Date"].ToString());
				purchase.UserName = resultTable.Rows[0]["userName"].ToString();
				purchase.PostedUserName = resultTable.Rows[0]["postedUserName"].ToString();
			}
			// BillDetail3 stays unassigned when there are no priced lines.
			DataTable billDetail3Table = resultSet.Tables[1];
			if(billDetail3Table.Rows.Count >= 1)
			{
				purchase.BillDetail3 = new BillDetail3[billDetail3Table.Rows.Count];
				for(int i=0;i<billDetail3Table.Rows.Count;i++)
				{
					

					purchase.BillDetail3[i] = new BillDetail3();
					purchase.BillDetail3[i].BillId = purchaseId;
					purchase.BillDetail3[i].DetailId = billDetail3Table.Rows[i]["detailId"].ToString();
					purchase.BillDetail3[i].GoodsId = billDetail3Table.Rows[i]["goodsId"].ToString();
					purchase.BillDetail3[i].GoodsName = billDetail3Table.Rows[i]["goodsName"].ToString();
					if(billDetail3Table.Rows[i]["unitPrice"] != System.DBNull.Value)
						purchase.BillDetail3[i].UnitPrice = decimal.Parse(billDetail3Table.Rows[i]["unitPrice"].ToString());
					if(billDetail3Table.Rows[i]["retailPrice"] != System.DBNull.Value)
						purchase.BillDetail3[i].RetailPrice = decimal.Parse(billDetail3Table.Rows[i]["retailPrice"].ToString());
					if(billDetail3Table.Rows[i]["balancePrice"] != System.DBNull.Value)
						purchase.BillDetail3[i].BalancePrice = decimal.Parse(billDetail3Table.Rows[i]["balancePrice"].ToString());
					if(billDetail3Table.Rows[i]["number"] != System.DBNull.Value)
						purchase.BillDetail3[i].Number = int.Parse(billDetail3Table.Rows[i]["number"].ToString());
					// Discount is parsed as a decimal only when not NULL, with the current
					// culture.
					if(billDetail3Table.Rows[i]["Discount"] != System.DBNull.Value)
						purchase.BillDetail3[i].Discount = decimal.Parse(billDetail3Table.Rows[i]["Discount"].ToString());
				}
			}

			DataTable billDetail2Table = resultSet.Tables[2];
			// The size count is read fresh on each call, so the SizeNumber length follows the
			// current GetMaxSizeCount result.
			int sizeCount = new GenericBusiness().GetMaxSizeCount();
			// Set even for zero rows, giving an empty array rather than null.
			purchase.BillDetail2 = new BillDetail2[billDetail2Table.Rows.Count];
			for(int i=0;i<billDetail2Table.Rows.Count;i++)
			{
				

				purchase.BillDetail2[i] = new BillDetail2();
				purchase.BillDetail2[i].BillId = purchaseId;
				purchase.BillDetail2[i].DetailId = billDetail2Table.Rows[i]["detailId"].ToString();
				purchase.BillDetail2[i].GoodsId = billDetail2Table.Rows[i]["goodsId"].ToString();
				purchase.BillDetail2[i].GoodsName = billDetail2Table.Rows[i]["goodsName"].ToString();
				purchase.BillDetail2[i].ColorId = billDetail2Table.Rows[i]["colorId"].ToString();
				purchase.BillDetail2[i].ColorName = billDetail2Table.Rows[i]["colorName"].ToString();
				purchase.BillDetail2[i].GoodsLong = billDetail2Table.Rows[i]["goodsLong"].ToString();
				purchase.BillDetail2[i].SizeNumber = new int[sizeCount];
				// Slot k-1 holds the count from column S plus k; a NULL column leaves that slot at
				// 0.
				for(int k=1;k<=sizeCount;k++)
				{
					if(billDetail2Table.Rows[i]["S"+k.ToString()] != System.DBNull.Value)
						purchase.BillDetail2[i].SizeNumber[k-1] = int.Parse(billDetail2Table.Rows[i]["S"+k.ToString()].ToString());
				}
			}
			return purchase;
		}








        /// <summary>
        /// [登陆店铺平台专用]
        /// [获取进货单列表]
        /// </summary>
        /// <param name="supplyId">供应商ID，为"%"为全部供应商</param>
        /// <returns></returns>
        public LorsaTix.Base.Purchase[] GetPurchaseListForShopTin3(string supplyId, string userId)
        {
            // Unlike the earlier list methods, string columns here are assigned only when the
            // value is neither DBNull nor null, so a NULL leaves the property at its initial value
            // instead of writing an empty string.
            LorsaTix.Base.Purchase[] purchases = new LorsaTix.Base.Purchase[0];

            DataTable resultTable;
            DataAccess da = new DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = da.AddParameter("@supplyId", DataAccess.DataType.ftString);
            prams[0].Value = supplyId;
            prams[1] = da.AddParameter("@userId", DataAccess.DataType.ftString);
            prams[1].Value = userId;
            DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
            // The procedure pn_GetPurchaseListForShopTin3 receives both the supplier filter and
            // the user id.
            dbCommand.CommandText = "pn_GetPurchaseListForShopTin3";
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters = prams;
            resultTable = da.ExecuteQueryDataTable(dbCommand);

            if (resultTable.Rows.Count >= 1)
            {
                // Allocated only when rows exist, so no rows still yields the empty array from
                // above.
                purchases = new LorsaTix.Base.Purchase[resultTable.Rows.Count];
                for (int i = 0; i < resultTable.Rows.Count; i++)
                {


                    purchases[i] = new LorsaTix.Base.Purchase();
                    // valueTemp is reused for each string column in turn; each check must come
                    // right before its own assignment.
                    object valueTemp = resultTable.Rows[i]["Purchase_ID"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Purchase_ID = valueTemp.ToString();
                    }

                    // Dates keep the same rule as elsewhere: parsed from text only when not NULL.
                    if (resultTable.Rows[i]["Purch_Date"] != System.DBNull.Value)
                        purchases[i].Purch_Date = System.DateTime.Parse(resultTable.Rows[i]["Purch_Date"].ToString());
                    valueTemp = resultTable.Rows[i]["Supply_No"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Supply_No = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Supply_Abv"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Supply_Abv = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Manual_ID"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Manual_ID = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Operator"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Operator = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["PostUser"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].PostUser = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Remark"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Remark = valueTemp.ToString();
                    }

                    // Posted still reads false for NULL and requires True or False text otherwise.
                    purchases[i].Posted = resultTable.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[i]["posted"].ToString());
                    if (resultTable.Rows[i]["postedDate"] != System.DBNull.Value)
                        purchases[i].PostedDate = System.DateTime.Parse(resultTable.Rows[i]["postedDate"].ToString());

                    valueTemp = resultTable.Rows[i]["PostUser"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].PostUser = valueTemp.ToString();
                    }

                    if (resultTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        purchases[i].Input_Date = System.DateTime.Parse(resultTable.Rows[i]["Input_Date"].ToString());

                    // A NULL user name leaves UserName untouched rather than setting it to an
                    // empty string.
                    valueTemp = resultTable.Rows[i]["userName"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].UserName = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["postedUserName"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].PostedUserName = valueTemp.ToString();
                    }
                }
            }
            return purchases;
        }


        /// <summary>
        /// 【4.0】
        /// [获取进货单列表]
        /// </summary>
        /// <param name="supplyId">供应商ID，为"%"为全部供应商</param>
        /// <returns></returns>
        public LorsaTix.Base.Purchase[] GetPurchaseListForDealeReturn2(string supplyId, string userId)
        {
            // Same null-guarded mapping as GetPurchaseListForShopTin3, calling
            // pn_GetPurchaseListForDealeReturn2 with the supplier filter and the user id.
            LorsaTix.Base.Purchase[] purchases = new LorsaTix.Base.Purchase[0];

            DataTable resultTable;
            DataAccess da = new DataAccess();
            IDataParameter[] prams = new IDataParameter[2];
            prams[0] = da.AddParameter("@supplyId", DataAccess.DataType.ftString);
            prams[0].Value = supplyId;
            prams[1] = da.AddParameter("@userId", DataAccess.DataType.ftString);
            prams[1].Value = userId;
            DataAccess.CommandStruct dbCommand = new DataAccess.CommandStruct();
            dbCommand.CommandText = "pn_GetPurchaseListForDealeReturn2";
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters = prams;
            // Each returned row becomes one Purchase in the order the procedure gives.
            resultTable = da.ExecuteQueryDataTable(dbCommand);

            if (resultTable.Rows.Count >= 1)
            {
                purchases = new LorsaTix.Base.Purchase[resultTable.Rows.Count];
                for (int i = 0; i < resultTable.Rows.Count; i++)
                {


                    purchases[i] = new LorsaTix.Base.Purchase();
                    // Purchase_ID is set only when not NULL, so a NULL id leaves the property at
                    // its initial value.
                    object valueTemp = resultTable.Rows[i]["Purchase_ID"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Purchase_ID = valueTemp.ToString();
                    }

                    if (resultTable.Rows[i]["Purch_Date"] != System.DBNull.Value)
                        purchases[i].Purch_Date = System.DateTime.Parse(resultTable.Rows[i]["Purch_Date"].ToString());
                    valueTemp = resultTable.Rows[i]["Supply_No"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Supply_No = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Supply_Abv"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Supply_Abv = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Manual_ID"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Manual_ID = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Operator"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Operator = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["PostUser"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].PostUser = valueTemp.ToString();
                    }

                    valueTemp = resultTable.Rows[i]["Remark"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].Remark = valueTemp.ToString();
                    }

                    // Posted is false for NULL; other text must parse as a bool.
                    purchases[i].Posted = resultTable.Rows[i]["posted"] != System.DBNull.Value && bool.Parse(resultTable.Rows[i]["posted"].ToString());
                    if (resultTable.Rows[i]["postedDate"] != System.DBNull.Value)
                        purchases[i].PostedDate = System.DateTime.Parse(resultTable.Rows[i]["postedDate"].ToString());

                    valueTemp = resultTable.Rows[i]["PostUser"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].PostUser = valueTemp.ToString();
                    }

                    if (resultTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        purchases[i].Input_Date = System.DateTime.Parse(resultTable.Rows[i]["Input_Date"].ToString());

                    valueTemp = resultTable.Rows[i]["userName"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].UserName = valueTemp.ToString();
                    }

                    // The last mapped column; a NULL postedUserName leaves the property unset.
                    valueTemp = resultTable.Rows[i]["postedUserName"];
                    if (valueTemp != System.DBNull.Value && valueTemp != null)
                    {
                        purchases[i].PostedUserName = valueTemp.ToString();
                    }
                }
            }
            return purchases;
        }
		#endregion
		#endregion
	}
}
