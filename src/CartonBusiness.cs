/*
 * Loads carton records from stored procedures and maps each result row onto Carton objects, one
 * typed field at a time. The two list methods run a single-table query filtered by warehouse and
 * customer, and the second one also filters by user. GetCartonContainsDetail reads a three-table
 * result: the carton header, then priced detail lines into BillDetail3, then per-size quantity
 * lines into BillDetail2. The size count for those lines comes from GenericBusiness. Each call
 * builds its own DataAccess, parameters and command, so the methods share no state and can be
 * called in any order.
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
	/// CartonBusiness。
	/// </summary>
	public class CartonBusiness
	{
		/// <summary>
		/// Runs pn_GetCartonListForDelivery12 with the warehouse and customer ids as char
		/// parameters and turns every returned row into a Carton, in row order. The result is never
		/// null; when the procedure returns no rows, the caller gets a zero-length array.
		/// </summary>
		public Carton[] GetCartonListForDelivery12(string warehouseId, string customerId)
		{
			// This starts as an empty array so that the no-row path returns something callers can
			// loop over without a null check.
			Carton[] cartons = new Carton[0];
			DataAccess da = new DataAccess();
			IDataParameter[] parameters = new IDataParameter[2];
			parameters[0]= da.AddParameter("@warehouseId", DataAccess.DataType._char);
			parameters[0].Value= warehouseId;
			parameters[1]= da.AddParameter("@customerId", DataAccess.DataType._char);
			parameters[1].Value= customerId;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetCartonListForDelivery12";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters = parameters;

			DataTable dataTable = da.ExecuteQueryDataTable(commandStruct);

			if(dataTable.Rows.Count >=1)
			{
				// The array is sized to the row count, so index i of the result always matches row
				// i of the table.
				cartons = new Carton[dataTable.Rows.Count];
				for(int i=0; i<dataTable.Rows.Count; i++)
				{
					cartons[i] =new Carton();
					// Plain string columns use ToString with no null check, so a database NULL
					// becomes an empty string instead of null.
					cartons[i].CartonID = dataTable.Rows[i]["CartonID"].ToString();
					cartons[i].Warehouse_No = dataTable.Rows[i]["Warehouse_No"].ToString();
					cartons[i].Customer_Id = dataTable.Rows[i]["Customer_Id"].ToString();
					cartons[i].ApplyOutID = dataTable.Rows[i]["ApplyOutID"].ToString();
					cartons[i].SortingID = dataTable.Rows[i]["SortingID"].ToString();
					// Nullable date columns are only parsed when not DBNull, so a missing date
					// leaves the Carton's default value in place. The cell is turned into text and
					// parsed back with DateTime.Parse, which means both steps depend on the
					// current culture agreeing.
					if(dataTable.Rows[i]["CartonDate"] != System.DBNull.Value) cartons[i].CartonDate = System.DateTime.Parse(dataTable.Rows[i]["CartonDate"].ToString());
					// The && short-circuits, so a NULL Flag becomes false without parsing. Any
					// other value must stringify as True or False, or bool.Parse throws a
					// FormatException and the whole call fails.
					cartons[i].Flag = dataTable.Rows[i]["Flag"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["Flag"].ToString());
					cartons[i].Operator = dataTable.Rows[i]["Operator"].ToString();
					cartons[i].Remark = dataTable.Rows[i]["Remark"].ToString();
					cartons[i].Posted = dataTable.Rows[i]["posted"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["posted"].ToString());
					if(dataTable.Rows[i]["postedDate"] != System.DBNull.Value) cartons[i].PostedDate = System.DateTime.Parse(dataTable.Rows[i]["postedDate"].ToString());
					cartons[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
					if(dataTable.Rows[i]["Modi_Date"] != System.DBNull.Value) cartons[i].Modi_Date = System.DateTime.Parse(dataTable.Rows[i]["Modi_Date"].ToString());
					if(dataTable.Rows[i]["Input_Date"] != System.DBNull.Value) cartons[i].Input_Date = System.DateTime.Parse(dataTable.Rows[i]["Input_Date"].ToString());
					cartons[i].Manual_ID= dataTable.Rows[i]["Manual_Id"].ToString();
					cartons[i].Abbrev = dataTable.Rows[i]["Abbrev"].ToString();
					cartons[i].Mode = dataTable.Rows[i]["Mode"].ToString();
					// CartonQt goes through int.Parse and Type through short.Parse, so a Type
					// value outside the short range throws an OverflowException and fails the
					// whole list.
					if(dataTable.Rows[i]["CartonQt"] != System.DBNull.Value) cartons[i].CartonQt = int.Parse(dataTable.Rows[i]["CartonQt"].ToString());
					if(dataTable.Rows[i]["Type"] != System.DBNull.Value) cartons[i].Type = short.Parse(dataTable.Rows[i]["Type"].ToString());
					cartons[i].UserName = dataTable.Rows[i]["UserName"].ToString();
					cartons[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
					cartons[i].Warehouse_Na = dataTable.Rows[i]["Warehouse_Na"].ToString();
				}
			}
			return cartons;
		}

		/// <summary>
		/// Follows the same mapping as GetCartonListForDelivery12, but calls
		/// pn_GetCartonListForDelivery122 and adds the user id as a third filter parameter. The
		/// row-to-Carton copy below must be kept in step with the one above when columns change.
		/// </summary>
		public Carton[] GetCartonListForDelivery122(string warehouseId, string customerId, string userId)
		{
			Carton[] cartons = new Carton[0];
			DataAccess da = new DataAccess();

			IDataParameter[] parameters = new IDataParameter[3];
			parameters[0]= da.AddParameter("@warehouseId", DataAccess.DataType._char);
			parameters[0].Value= warehouseId;
			parameters[1]= da.AddParameter("@customerId", DataAccess.DataType._char);
			parameters[1].Value= customerId;
			// The parameter order here is warehouse, customer, user, and it must match the names
			// the procedure declares.
			parameters[2]= da.AddParameter("@userId", DataAccess.DataType._char);
			parameters[2].Value= userId;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetCartonListForDelivery122";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters = parameters;

			DataTable dataTable = da.ExecuteQueryDataTable(commandStruct);

			if(dataTable.Rows.Count >=1)
			{
				cartons = new Carton[dataTable.Rows.Count];
				for(int i=0; i<dataTable.Rows.Count; i++)
				{
					cartons[i] =new Carton();
					cartons[i].CartonID = dataTable.Rows[i]["CartonID"].ToString();
					cartons[i].Warehouse_No = dataTable.Rows[i]["Warehouse_No"].ToString();
					cartons[i].Customer_Id = dataTable.Rows[i]["Customer_Id"].ToString();
					cartons[i].ApplyOutID = dataTable.Rows[i]["ApplyOutID"].ToString();
					cartons[i].SortingID = dataTable.Rows[i]["SortingID"].ToString();
					if(dataTable.Rows[i]["CartonDate"] != System.DBNull.Value) cartons[i].CartonDate = System.DateTime.Parse(dataTable.Rows[i]["CartonDate"].ToString());
					cartons[i].Flag = dataTable.Rows[i]["Flag"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["Flag"].ToString());
					cartons[i].Operator = dataTable.Rows[i]["Operator"].ToString();
					cartons[i].Remark = dataTable.Rows[i]["Remark"].ToString();
					cartons[i].Posted = dataTable.Rows[i]["posted"]!=System.DBNull.Value && bool.Parse(dataTable.Rows[i]["posted"].ToString());
					if(dataTable.Rows[i]["postedDate"] != System.DBNull.Value) cartons[i].PostedDate = System.DateTime.Parse(dataTable.Rows[i]["postedDate"].ToString());
					cartons[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
					if(dataTable.Rows[i]["Modi_Date"] != System.DBNull.Value) cartons[i].Modi_Date = System.DateTime.Parse(dataTable.Rows[i]["Modi_Date"].ToString());
					if(dataTable.Rows[i]["Input_Date"] != System.DBNull.Value) cartons[i].Input_Date = System.DateTime.Parse(dataTable.Rows[i]["Input_Date"].ToString());
					cartons[i].Manual_ID = dataTable.Rows[i]["Manual_Id"].ToString();
					cartons[i].Abbrev = dataTable.Rows[i]["Abbrev"].ToString();
					cartons[i].Mode = dataTable.Rows[i]["Mode"].ToString();
					if(dataTable.Rows[i]["CartonQt"] != System.DBNull.Value) cartons[i].CartonQt = int.Parse(dataTable.Rows[i]["CartonQt"].ToString());
					if(dataTable.Rows[i]["Type"] != System.DBNull.Value) cartons[i].Type = short.Parse(dataTable.Rows[i]["Type"].ToString());
					cartons[i].UserName = dataTable.Rows[i]["UserName"].ToString();
					cartons[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
					cartons[i].Warehouse_Na = dataTable.Rows[i]["Warehouse_Na"].ToString();
				}
			}
			return cartons;
		}
		/// <summary>
		/// Returns one Carton with its detail lines, or null when the procedure finds no header
		/// row. The procedure must return at least three tables in a fixed order: the header, the
		/// BillDetail3 lines and the BillDetail2 lines. Only the first header row is used if there
		/// are more.
		/// </summary>
		public Carton GetCartonContainsDetail(string cartonId)
		{
			Carton carton = null;

			DataAccess da = new DataAccess();

			IDataParameter[] parameters = new IDataParameter[1];
			parameters[0]= da.AddParameter("@cartonId", DataAccess.DataType._char);
			parameters[0].Value= cartonId;

			DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
			commandStruct.CommandText = "pn_GetCartonContainsDetail";
			commandStruct.CommandType = CommandType.StoredProcedure;
			commandStruct.Parameters = parameters;
			
			// The call is logged before execution, so the log records the attempt even if the
			// query then throws.
			if (GlobalResource.IoLogDB)
				IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetCartonContainsDetail(@cartonId:"+cartonId+")。");

			DataSet ds = da.ExecuteQueryDataSet(commandStruct);

			// Table 0 holds the header, and it is checked before tables 1 and 2 are touched.
			DataTable dataTable = ds.Tables[0];
			#region 数据表操作
			//数据表操作
			if(dataTable.Rows.Count >=1)
			{
				// When the header is found it is mapped exactly as in the list methods. The else
				// branch returns null early, which skips both detail tables and the success log at
				// the end.
				carton = new Carton();
                carton.CartonID = dataTable.Rows[0]["CartonID"].ToString();
                carton.Warehouse_No = dataTable.Rows[0]["Warehouse_No"].ToString();
                carton.Customer_Id = dataTable.Rows[0]["Customer_Id"].ToString();
                carton.ApplyOutID = dataTable.Rows[0]["ApplyOutID"].ToString();
                carton.SortingID = dataTable.Rows[0]["SortingID"].ToString();
                if (dataTable.Rows[0]["CartonDate"] != System.DBNull.Value) carton.CartonDate = System.DateTime.Parse(dataTable.Rows[0]["CartonDate"].ToString());
                carton.Flag = dataTable.Rows[0]["Flag"] != System.DBNull.Value && bool.Parse(dataTable.Rows[0]["Flag"].ToString());
                carton.Operator = dataTable.Rows[0]["Operator"].ToString();
                carton.Remark = dataTable.Rows[0]["Remark"].ToString();
                carton.Posted = dataTable.Rows[0]["posted"] != System.DBNull.Value && bool.Parse(dataTable.Rows[0]["posted"].ToString());
                if (dataTable.Rows[0]["postedDate"] != System.DBNull.Value) carton.PostedDate = System.DateTime.Parse(dataTable.Rows[0]["postedDate"].ToString());
                carton.PostUser = dataTable.Rows[0]["PostUser"].ToString();
                if (dataTable.Rows[0]["Modi_Date"] != System.DBNull.Value) carton.Modi_Date = System.DateTime.Parse(dataTable.Rows[0]["Modi_Date"].ToString());
                if (dataTable.Rows[0]["Input_Date"] != System.DBNull.Value) carton.Input_Date = System.DateTime.Parse(dataTable.Rows[0]["Input_Date"].ToString());
                carton.Manual_ID = dataTable.Rows[0]["Manual_Id"].ToString();
                carton.Abbrev = dataTable.Rows[0]["Abbrev"].ToString();
                carton.Mode = dataTable.Rows[0]["Mode"].ToString();
                if (dataTable.Rows[0]["CartonQt"] != System.DBNull.Value) carton.CartonQt = int.Parse(dataTable.Rows[0]["CartonQt"].ToString());
                if (dataTable.Rows[0]["Type"] != System.DBNull.Value) carton.Type = short.Parse(dataTable.Rows[0]["Type"].ToString());
                carton.UserName = dataTable.Rows[0]["UserName"].ToString();
                carton.PostedUserName = dataTable.Rows[0]["postedUserName"].ToString();
                carton.Warehouse_Na = dataTable.Rows[0]["Warehouse_Na"].ToString();
			}
			else
				return carton;
			#endregion

			#region 数据表BillDetail3
			//处理数据表BillDetail3
			DataTable dataTableBillDetail3 = ds.Tables[1];

			// BillDetail3 is only allocated when table 1 has rows, so for a carton without priced
			// lines the field keeps whatever default Carton gives it. BillDetail2 below does not
			// follow this pattern.
			if(dataTableBillDetail3.Rows.Count > 0)
			{
				carton.BillDetail3 = new BillDetail3[dataTableBillDetail3.Rows.Count];

				for(int i=0; i<dataTableBillDetail3.Rows.Count; i++)
				{
					carton.BillDetail3[i] = new BillDetail3();

					// BillId is taken from the argument rather than from a column, so every detail
					// line points back at the requested carton id.
					carton.BillDetail3[i].BillId = cartonId;
					carton.BillDetail3[i].DetailId = dataTableBillDetail3.Rows[i]["detailId"].ToString();
					carton.BillDetail3[i].GoodsId = dataTableBillDetail3.Rows[i]["goodsId"].ToString();
					carton.BillDetail3[i].GoodsName = dataTableBillDetail3.Rows[i]["goodsName"].ToString();
					// Each price and the quantity are parsed only when present; a NULL leaves the
					// field at its default.
					if (dataTableBillDetail3.Rows[i]["unitPrice"] != System.DBNull.Value) carton.BillDetail3[i].UnitPrice = decimal.Parse(dataTableBillDetail3.Rows[i]["unitPrice"].ToString());
					if (dataTableBillDetail3.Rows[i]["retailPrice"] != System.DBNull.Value) carton.BillDetail3[i].RetailPrice = decimal.Parse(dataTableBillDetail3.Rows[i]["retailPrice"].ToString());
					if (dataTableBillDetail3.Rows[i]["balancePrice"] != System.DBNull.Value) carton.BillDetail3[i].BalancePrice = decimal.Parse(dataTableBillDetail3.Rows[i]["balancePrice"].ToString());
					if (dataTableBillDetail3.Rows[i]["number"] != System.DBNull.Value) carton.BillDetail3[i].Number = System.Int32.Parse(dataTableBillDetail3.Rows[i]["number"].ToString());
				}
			}
			#endregion

			#region 数据表BillDetail2
			//处理数据表BillDetail2
			DataTable dataTableBillDetail2 = ds.Tables[2];
			// The size count is asked for once per call, not once per row, and it decides how many
			// S columns each BillDetail2 row must have.
			int sizeCount = new GenericBusiness().GetMaxSizeCount();

			// This is always assigned, even when table 2 is empty, so callers get a zero-length
			// array here instead of a default value.
			carton.BillDetail2 = new BillDetail2[dataTableBillDetail2.Rows.Count];
			for(int i=0; i<dataTableBillDetail2.Rows.Count; i++)
			{
				carton.BillDetail2[i] = new BillDetail2();

				carton.BillDetail2[i].BillId = cartonId;
				carton.BillDetail2[i].DetailId = dataTableBillDetail2.Rows[i]["detailId"].ToString();
				carton.BillDetail2[i].GoodsId = dataTableBillDetail2.Rows[i]["goodsId"].ToString();
				carton.BillDetail2[i].GoodsName = dataTableBillDetail2.Rows[i]["goodsName"].ToString();
				carton.BillDetail2[i].ColorId = dataTableBillDetail2.Rows[i]["colorId"].ToString();
				carton.BillDetail2[i].ColorName = dataTableBillDetail2.Rows[i]["colorName"].ToString();
				carton.BillDetail2[i].GoodsLong = dataTableBillDetail2.Rows[i]["goodsLong"].ToString();
				carton.BillDetail2[i].SizeNumber = new int[sizeCount];

				// The columns are one-based but the array is zero-based. For example, with
				// sizeCount 3 the loop reads S1, S2 and S3 into SizeNumber[0], [1] and [2]. A NULL
				// column leaves that slot at 0, and a missing S column makes the DataRow indexer
				// throw.
				for(int j=1; j<=sizeCount; j++)
				{
					if (dataTableBillDetail2.Rows[i]["S"+j.ToString()] != System.DBNull.Value)
						carton.BillDetail2[i].SizeNumber[j-1] = System.Int32.Parse(dataTableBillDetail2.Rows[i]["S" + j.ToString()].ToString());
				}
			}

			#endregion

			// This line is reached only after a header row was found and both detail tables were
			// mapped.
			if (GlobalResource.IoLogBusinessMethod)
				IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCartonContainsDetail(cartonId:"+cartonId+")。");
			return carton;
		}
	}
}
