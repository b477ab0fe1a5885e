/*
 * Loads sorting records from stored procedures and maps each result row onto Sorting objects. The
 * two list methods differ only in the procedure called and in the extra user id filter.
 * GetSortingContainsDetail reads a header table plus two detail tables, filling BillDetail3 with
 * priced lines, including a discount, and BillDetail2 with per-size quantities. The number of size
 * columns comes from GenericBusiness. Every method creates its own DataAccess and command objects,
 * so no state is shared between calls.
 */
using System;
using System.Data;
using System.Data.OleDb;

using Dorvitec.DB;
using Dorvitec.Io;
using LorsaTix.Base;

namespace LorsaTix
{
	/// <summary>
	/// SortingBusiness。
	/// </summary>
	public class SortingBusiness
	{
		/// <summary>
		/// Runs pn_GetSortingListForDelivery12 for one warehouse and customer and returns one
		/// Sorting per row, in table order. The result is a zero-length array, not null, when
		/// nothing matches, and any unparsable date, flag or boolean cell throws out of the whole
		/// call.
		/// </summary>
		public Sorting[] GetSortingListForDelivery12(string warehouseId, string customerId)
		{
			// This empty default is what gets returned when the row-count check below fails.
			Sorting[] sortings = new Sorting[0];
			DataAccess da = new DataAccess();
			IDataParameter[] parameters = new IDataParameter[2];
			parameters[0]= da.AddParameter("@warehouseId", DataAccess.DataType._char);
			parameters[0].Value= warehouseId;
			parameters[1]= da.AddParameter("@customerId", DataAccess.DataType._char);
			parameters[1].Value= customerId;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetSortingListForDelivery12";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters = parameters;

			DataTable dataTable = da.ExecuteQueryDataTable(commandStruct);

			if(dataTable.Rows.Count >=1)
			{
				sortings = new Sorting[dataTable.Rows.Count];
				for(int i=0; i<dataTable.Rows.Count; i++)
				{
					sortings[i] =new Sorting();
					// String-valued columns are copied with ToString and no null check, so NULLs
					// arrive as empty strings.
					sortings[i].SortingID =dataTable.Rows[i]["SortingID"].ToString();
					sortings[i].Warehouse_No = dataTable.Rows[i]["Warehouse_No"].ToString();
					sortings[i].Customer_id = dataTable.Rows[i]["Customer_Id"].ToString();
					sortings[i].OrderID =dataTable.Rows[i]["OrderId"].ToString();
					// Sorting_Date and the other dates are parsed only when not DBNull, and are
					// otherwise left at the Sorting default. The round trip through text and
					// DateTime.Parse relies on the current culture for both formatting and
					// parsing.
					if(dataTable.Rows[i]["Sorting_Date"] != System.DBNull.Value) sortings[i].Sorting_Date = System.DateTime.Parse(dataTable.Rows[i]["Sorting_Date"].ToString());
					// Flag and Posted are always assigned, with NULL mapped to false by the
					// short-circuit.
					sortings[i].Flag = dataTable.Rows[i]["Flag"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["Flag"].ToString());
					sortings[i].Operator = dataTable.Rows[i]["Operator"].ToString();
					sortings[i].Remark = dataTable.Rows[i]["Remark"].ToString();
					sortings[i].Posted = dataTable.Rows[i]["posted"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["posted"].ToString());
					if(dataTable.Rows[i]["postedDate"] != System.DBNull.Value) sortings[i].PostedDate = System.DateTime.Parse(dataTable.Rows[i]["postedDate"].ToString());
					sortings[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
					if(dataTable.Rows[i]["Modi_Date"] != System.DBNull.Value) sortings[i].Modi_Date = System.DateTime.Parse(dataTable.Rows[i]["Modi_Date"].ToString());
					if(dataTable.Rows[i]["Input_Date"] != System.DBNull.Value) sortings[i].Input_Date = System.DateTime.Parse(dataTable.Rows[i]["Input_Date"].ToString());
					sortings[i].Manual_ID = dataTable.Rows[i]["Manual_Id"].ToString();
					sortings[i].UserName = dataTable.Rows[i]["UserName"].ToString();
					sortings[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
					sortings[i].Warehouse_Na = dataTable.Rows[i]["Warehouse_Na"].ToString();
					sortings[i].Abbrev = dataTable.Rows[i]["Abbrev"].ToString();
					sortings[i].AddressID = dataTable.Rows[i]["AddressId"].ToString();
                    // Exchange and the three *_Flag columns are treated differently from Flag and
                    // Posted. On NULL they are not assigned at all, so they keep whatever initial
                    // value Sorting gives them. Their text must read True or False for bool.Parse,
                    // or the call throws.
                    if (dataTable.Rows[i]["Exchange"] != System.DBNull.Value) sortings[i].Exchange = bool.Parse(dataTable.Rows[i]["Exchange"].ToString());
					// Type is copied as a string here, while the carton mapping parses its Type
					// column as a short.
					sortings[i].Type = dataTable.Rows[i]["Type"].ToString();
                    if (dataTable.Rows[i]["DP_Flag"] != System.DBNull.Value) sortings[i].DP_Flag = bool.Parse(dataTable.Rows[i]["DP_Flag"].ToString());
                    if (dataTable.Rows[i]["CP_Flag"] != System.DBNull.Value) sortings[i].CP_Flag = bool.Parse(dataTable.Rows[i]["CP_Flag"].ToString());
                    if (dataTable.Rows[i]["OD_Flag"] != System.DBNull.Value) sortings[i].OD_Flag = bool.Parse(dataTable.Rows[i]["OD_Flag"].ToString());
				}
			}
			return sortings;
		}
		/// <summary>
		/// Mirrors GetSortingListForDelivery12 with pn_GetSortingListForDelivery122 and an added
		/// user id parameter. The row mapping is duplicated, so a new or renamed column has to be
		/// changed in both loops and in GetSortingContainsDetail.
		/// </summary>
		public Sorting[] GetSortingListForDelivery122(string warehouseId, string customerId, string userId)
		{
			Sorting[] sortings = new Sorting[0];
			DataAccess da = new DataAccess();
			IDataParameter[] parameters = new IDataParameter[3];
			parameters[0]= da.AddParameter("@warehouseId", DataAccess.DataType._char);
			parameters[0].Value= warehouseId;
			parameters[1]= da.AddParameter("@customerId", DataAccess.DataType._char);
			parameters[1].Value= customerId;
			parameters[2]= da.AddParameter("@userId", DataAccess.DataType._char);
			// The user id is passed as a char parameter like the other two, in the third position.
			parameters[2].Value= userId;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetSortingListForDelivery122";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters = parameters;

			DataTable dataTable = da.ExecuteQueryDataTable(commandStruct);

			if(dataTable.Rows.Count >=1)
			{
				// The array is sized to the row count and filled by index, so the order matches
				// what the procedure returned.
				sortings = new Sorting[dataTable.Rows.Count];
				for(int i=0; i<dataTable.Rows.Count; i++)
				{
					sortings[i] =new Sorting();
					sortings[i].SortingID = dataTable.Rows[i]["SortingID"].ToString();
					sortings[i].Warehouse_No = dataTable.Rows[i]["Warehouse_No"].ToString();
					sortings[i].Customer_id = dataTable.Rows[i]["Customer_Id"].ToString();
					sortings[i].OrderID = dataTable.Rows[i]["OrderId"].ToString();
					if(dataTable.Rows[i]["Sorting_Date"] != System.DBNull.Value) sortings[i].Sorting_Date = System.DateTime.Parse(dataTable.Rows[i]["Sorting_Date"].ToString());
					sortings[i].Flag = dataTable.Rows[i]["Flag"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["Flag"].ToString());
					sortings[i].Operator = dataTable.Rows[i]["Operator"].ToString();
					sortings[i].Remark = dataTable.Rows[i]["Remark"].ToString();
					sortings[i].Posted = dataTable.Rows[i]["posted"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["posted"].ToString());
					if(dataTable.Rows[i]["postedDate"] != System.DBNull.Value) sortings[i].PostedDate = System.DateTime.Parse(dataTable.Rows[i]["postedDate"].ToString());
					sortings[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
					if(dataTable.Rows[i]["Modi_Date"] != System.DBNull.Value) sortings[i].Modi_Date = System.DateTime.Parse(dataTable.Rows[i]["Modi_Date"].ToString());
					if(dataTable.Rows[i]["Input_Date"] != System.DBNull.Value) sortings[i].Input_Date = System.DateTime.Parse(dataTable.Rows[i]["Input_Date"].ToString());
					sortings[i].Manual_ID = dataTable.Rows[i]["Manual_Id"].ToString();
					sortings[i].UserName = dataTable.Rows[i]["UserName"].ToString();
					sortings[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
					sortings[i].Warehouse_Na = dataTable.Rows[i]["Warehouse_Na"].ToString();
					sortings[i].Abbrev = dataTable.Rows[i]["Abbrev"].ToString();
					sortings[i].AddressID = dataTable.Rows[i]["AddressId"].ToString();
                    if (dataTable.Rows[i]["Exchange"] != System.DBNull.Value) sortings[i].Exchange = bool.Parse(dataTable.Rows[i]["Exchange"].ToString());
					sortings[i].Type = dataTable.Rows[i]["Type"].ToString();
                    if (dataTable.Rows[i]["DP_Flag"] != System.DBNull.Value) sortings[i].DP_Flag = bool.Parse(dataTable.Rows[i]["DP_Flag"].ToString());
                    if (dataTable.Rows[i]["CP_Flag"] != System.DBNull.Value) sortings[i].CP_Flag = bool.Parse(dataTable.Rows[i]["CP_Flag"].ToString());
                    if (dataTable.Rows[i]["OD_Flag"] != System.DBNull.Value) sortings[i].OD_Flag = bool.Parse(dataTable.Rows[i]["OD_Flag"].ToString());
				}
			}
			return sortings;
		}

		/// <summary>
		/// Returns a single Sorting with its priced and sized detail lines, or null when the header
		/// table is empty. The procedure's result must contain tables 0, 1 and 2 in the order
		/// header, BillDetail3 lines, BillDetail2 lines. Any extra header rows are ignored.
		/// </summary>
		public Sorting GetSortingContainsDetail(string sortingId)
		{
			Sorting sorting = null;

			DataAccess da = new DataAccess();

			IDataParameter[] parameters = new IDataParameter[1];
			parameters[0]= da.AddParameter("@sortingId", DataAccess.DataType._char);
			parameters[0].Value= sortingId;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetSortingContainsDetail";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters = parameters;
			
			// This database-level log entry is written before execution and records the id being
			// queried.
			if (GlobalResource.IoLogDB)
				IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetSortingContainsDetail(@sortingId:"+sortingId+")。");

			DataSet ds = da.ExecuteQueryDataSet(commandStruct);

			// Table 0 is the header, and only its first row is read.
			DataTable dataTable = ds.Tables[0];

			#region 数据表操作
			//数据表操作
			if(dataTable.Rows.Count >=1)
			{
				// The header mapping matches the list methods field for field. The else branch
				// returns null at once, so a missing sorting never reaches the detail tables or
				// the success log.
				sorting = new Sorting();
                sorting.SortingID = dataTable.Rows[0]["SortingID"].ToString();
                sorting.Warehouse_No = dataTable.Rows[0]["Warehouse_No"].ToString();
                sorting.Customer_id = dataTable.Rows[0]["Customer_Id"].ToString();
                sorting.OrderID = dataTable.Rows[0]["OrderId"].ToString();
                if (dataTable.Rows[0]["Sorting_Date"] != System.DBNull.Value) sorting.Sorting_Date = System.DateTime.Parse(dataTable.Rows[0]["Sorting_Date"].ToString());
                sorting.Flag = dataTable.Rows[0]["Flag"] != System.DBNull.Value && bool.Parse(dataTable.Rows[0]["Flag"].ToString());
                sorting.Operator = dataTable.Rows[0]["Operator"].ToString();
                sorting.Remark = dataTable.Rows[0]["Remark"].ToString();
                sorting.Posted = dataTable.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(dataTable.Rows[0]["posted"].ToString());
                if (dataTable.Rows[0]["postedDate"] != System.DBNull.Value) sorting.PostedDate = System.DateTime.Parse(dataTable.Rows[0]["postedDate"].ToString());
                sorting.PostUser = dataTable.Rows[0]["PostUser"].ToString();
                if (dataTable.Rows[0]["Modi_Date"] != System.DBNull.Value) sorting.Modi_Date = System.DateTime.Parse(dataTable.Rows[0]["Modi_Date"].ToString());
                if (dataTable.Rows[0]["Input_Date"] != System.DBNull.Value) sorting.Input_Date = System.DateTime.Parse(dataTable.Rows[0]["Input_Date"].ToString());
                sorting.Manual_ID = dataTable.Rows[0]["Manual_Id"].ToString();
                sorting.UserName = dataTable.Rows[0]["UserName"].ToString();
                sorting.PostedUserName = dataTable.Rows[0]["postedUserName"].ToString();
                sorting.Warehouse_Na = dataTable.Rows[0]["Warehouse_Na"].ToString();
                sorting.Abbrev = dataTable.Rows[0]["Abbrev"].ToString();
                sorting.AddressID = dataTable.Rows[0]["AddressId"].ToString();
                if (dataTable.Rows[0]["Exchange"] != System.DBNull.Value) sorting.Exchange = bool.Parse(dataTable.Rows[0]["Exchange"].ToString());
                sorting.Type = dataTable.Rows[0]["Type"].ToString();
                if (dataTable.Rows[0]["DP_Flag"] != System.DBNull.Value) sorting.DP_Flag = bool.Parse(dataTable.Rows[0]["DP_Flag"].ToString());
                if (dataTable.Rows[0]["CP_Flag"] != System.DBNull.Value) sorting.CP_Flag = bool.Parse(dataTable.Rows[0]["CP_Flag"].ToString());
                if (dataTable.Rows[0]["OD_Flag"] != System.DBNull.Value) sorting.OD_Flag = bool.Parse(dataTable.Rows[0]["OD_Flag"].ToString());
			}
			else
				return sorting;
			#endregion

			#region 数据表BillDetail3
			//处理数据表BillDetail3
			DataTable dataTableBillDetail3 = ds.Tables[1];

			// When table 1 has no rows, BillDetail3 is left unassigned rather than set to an empty
			// array, so callers should expect its default value for sortings with no priced lines.
			if(dataTableBillDetail3.Rows.Count > 0)
			{
				sorting.BillDetail3 = new BillDetail3[dataTableBillDetail3.Rows.Count];

				for(int i=0; i<dataTableBillDetail3.Rows.Count; i++)
				{
					sorting.BillDetail3[i] = new BillDetail3();

					// Each line's BillId is the requested sorting id, not a value read from the
					// row.
					sorting.BillDetail3[i].BillId = sortingId;
					sorting.BillDetail3[i].DetailId = dataTableBillDetail3.Rows[i]["detailId"].ToString();
					sorting.BillDetail3[i].GoodsId = dataTableBillDetail3.Rows[i]["goodsId"].ToString();
					sorting.BillDetail3[i].GoodsName = dataTableBillDetail3.Rows[i]["goodsName"].ToString();
					if (dataTableBillDetail3.Rows[i]["unitPrice"] != System.DBNull.Value) sorting.BillDetail3[i].UnitPrice = decimal.Parse(dataTableBillDetail3.Rows[i]["unitPrice"].ToString());
					if (dataTableBillDetail3.Rows[i]["retailPrice"] != System.DBNull.Value) sorting.BillDetail3[i].RetailPrice = decimal.Parse(dataTableBillDetail3.Rows[i]["retailPrice"].ToString());
					if (dataTableBillDetail3.Rows[i]["balancePrice"] != System.DBNull.Value) sorting.BillDetail3[i].BalancePrice = decimal.Parse(dataTableBillDetail3.Rows[i]["balancePrice"].ToString());
					if (dataTableBillDetail3.Rows[i]["number"] != System.DBNull.Value) sorting.BillDetail3[i].Number = System.Int32.Parse(dataTableBillDetail3.Rows[i]["number"].ToString());

					// Discount is the one extra detail column compared with the carton detail
					// mapping. Like the prices, it is parsed as decimal only when present and
					// otherwise keeps its default.
					if (dataTableBillDetail3.Rows[i]["Discount"] != System.DBNull.Value) sorting.BillDetail3[i].Discount = decimal.Parse(dataTableBillDetail3.Rows[i]["Discount"].ToString());
				}
			}
			#endregion

			#region 数据表BillDetail2
			//处理数据表BillDetail2
			DataTable dataTableBillDetail2 = ds.Tables[2];
			// The maximum size count is fetched once for the whole call, and every BillDetail2 row
			// gets a SizeNumber array of exactly that length.
			int sizeCount = new GenericBusiness().GetMaxSizeCount();

			// Unlike BillDetail3, this array is always created, so zero rows in table 2 gives a
			// zero-length array.
			sorting.BillDetail2 = new BillDetail2[dataTableBillDetail2.Rows.Count];
			for(int i=0; i<dataTableBillDetail2.Rows.Count; i++)
			{
				sorting.BillDetail2[i] = new BillDetail2();

				sorting.BillDetail2[i].BillId = sortingId;
				sorting.BillDetail2[i].DetailId = dataTableBillDetail2.Rows[i]["detailId"].ToString();
				sorting.BillDetail2[i].GoodsId = dataTableBillDetail2.Rows[i]["goodsId"].ToString();
				sorting.BillDetail2[i].GoodsName = dataTableBillDetail2.Rows[i]["goodsName"].ToString();
				sorting.BillDetail2[i].ColorId = dataTableBillDetail2.Rows[i]["colorId"].ToString();
				sorting.BillDetail2[i].ColorName = dataTableBillDetail2.Rows[i]["colorName"].ToString();
				sorting.BillDetail2[i].GoodsLong = dataTableBillDetail2.Rows[i]["goodsLong"].ToString();
				sorting.BillDetail2[i].SizeNumber = new int[sizeCount];

				// Column Sj fills slot j-1. If sizeCount is 2, for example, S1 lands in
				// SizeNumber[0] and S2 in SizeNumber[1]. NULL cells stay 0, and if the table lacks
				// an S column up to sizeCount, the row indexer throws.
				for(int j=1; j<=sizeCount; j++)
				{
					if (dataTableBillDetail2.Rows[i]["S"+j.ToString()] != System.DBNull.Value)
						sorting.BillDetail2[i].SizeNumber[j-1] = System.Int32.Parse(dataTableBillDetail2.Rows[i]["S" + j.ToString()].ToString());
				}
			}

			#endregion

			// The success entry is written only on the full path, after the header and both detail
			// tables have been mapped.
			if (GlobalResource.IoLogBusinessMethod)
				IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetSortingContainsDetail(sortingId:"+sortingId+")。");
			// The returned Sorting is a new object owned by the caller, and no reference to it is
			// kept here.
			return sorting;
		}

	}
}
