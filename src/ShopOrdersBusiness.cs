/*
 * Provides the data-access operations for shop orders: it saves them, lists them with a filter,
 * loads one order with its lines, posts and unposts them, and builds the grouped DataSets the size
 * reports read. All database work goes through stored procedures run by DataAccess. SaveShopOrders
 * stages the header and the three kinds of line into server temp tables named "##" plus a GUID. It
 * queues every command in one list and runs that list in a single ExecuteTran call, ending with
 * the procedure that merges the staged rows. The readers turn result rows into ShopOrders objects
 * and their line arrays. The report methods name the tables of a multi-result DataSet by position
 * and link them with DataRelations. PostedShopOrders and TrSaveShopOrders open and close their own
 * connection, with ManualConnection set only while they run.
 */
using System;
using System.Collections;
using System.Data;
using Dorvitec.DB;
using LorsaTix;
using LorsaTix.Base;
using LorsaTix.Filter;
using Dorvitec.Io;

namespace LorsaTix
{
	/// <summary>
	/// Has no fields: each method creates its own DataAccess and builds its own parameters, so
	/// calls on one instance share no state.
	/// </summary>
	public class ShopOrdersBusiness
	{
		/// <summary>
		/// 根据ObjectState，返回OrderId。
		/// </summary>
		public string SaveShopOrders(ShopOrders shopOrders)
		{
			// Turns the header's ObjectState into the number the procedures take: Added is 1,
			// Modified is 2, Deleted is 3. The same number goes to pn_InsertShopOrdersTable as
			// @billState and to pn_SaveShopOrders.
			int state = 0;
			switch (shopOrders.ObjectState)
			{
				case ObjectState.Added:
					state = 1;
					break;
				case ObjectState.Modified:
					state = 2;
					break;
				case ObjectState.Deleted:
					state = 3;
					break;
				default:
					// Any other state, such as an unchanged order, returns the current OrderId at
					// once, and no command is built or run.
					return shopOrders.OrderId;
			}

			// This one DataAccess creates every parameter below and runs the whole batch at the
			// end.
			DataAccess da = new DataAccess();

			// Commands are appended in the order they must run. The temp tables are created first,
			// then filled row by row, and pn_SaveShopOrders comes last, because each insert
			// procedure only receives a table name and relies on that table existing.
			ArrayList cmds = new ArrayList();

			// Each name is "##" followed by the 32 hex digits of a new GUID with its dashes
			// removed, 34 characters in all. The "##" prefix makes SQL Server treat it as a global
			// temp table, so every command in the batch can reach it, and a fresh GUID per call
			// keeps concurrent saves from sharing a table.
			string tmpDetailTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
			string tmpShopOutTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
			string tmpGenericTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
			// This name is always generated and passed to pn_SaveShopOrders as @tmpTable4, even
			// when BillPMDetail is null and the table is never created.
			string tmpPmDetailTable = "##" + Guid.NewGuid().ToString().Replace("-", "");

			IDataParameter[] pstmp;

			// Creates the staging table that takes the BillDetail3 goods lines through
			// pn_GenericInsertGoodsTable.
			pstmp = new IDataParameter[1];
			pstmp[0] = da.AddParameter("@tmpTable", DataAccess.DataType.VarChar);
			pstmp[0].Value = tmpDetailTable;
			DataAccess.CommandStruct csDetailTmp = new DataAccess.CommandStruct();
			csDetailTmp.CommandText = "pn_CreateDetailTable2";
			csDetailTmp.Parameters = pstmp;
			csDetailTmp.CommandType = CommandType.StoredProcedure;
			cmds.Add(csDetailTmp);

			// Creates the staging table that takes the BillDetail2 colour/length lines through
			// pn_GenericInsertDetailTable.
			IDataParameter[] pstmp3 = new IDataParameter[1];
			pstmp3[0] = da.AddParameter("@tmpTable", DataAccess.DataType.VarChar);
			pstmp3[0].Value = tmpShopOutTable;
			DataAccess.CommandStruct csShopOutTmp = new DataAccess.CommandStruct();
			csShopOutTmp.CommandText = "pn_CreateDetailTable3";
			csShopOutTmp.Parameters = pstmp3;
			csShopOutTmp.CommandType = CommandType.StoredProcedure;
			cmds.Add(csShopOutTmp);

			// The packing table is created only when the order carries a BillPMDetail array. The
			// same null test guards the packing inserts further down.
			if (shopOrders.BillPMDetail != null)
			{
				IDataParameter[] ps1 = new IDataParameter[1];
				ps1[0] = da.AddParameter("@tmpTable", DataAccess.DataType.VarChar);
				ps1[0].Value = tmpPmDetailTable;
				DataAccess.CommandStruct csgputmp = new DataAccess.CommandStruct();
				csgputmp.CommandText = "pn_CreatePmDetailTable";
				csgputmp.Parameters = ps1;
				csgputmp.CommandType = CommandType.StoredProcedure;
				cmds.Add(csgputmp);
			}

			// Creates the header staging table. Its name travels as @tmpGeneric here, in the
			// header insert and in the final save.
			IDataParameter[] ps = new IDataParameter[1];
			ps[0] = da.AddParameter("@tmpGeneric", DataAccess.DataType.VarChar);
			ps[0].Value = tmpGenericTable;
			DataAccess.CommandStruct csTmp = new DataAccess.CommandStruct();
			csTmp.CommandText = "pn_CreateShopOrdersTable";
			csTmp.Parameters = ps;
			csTmp.CommandType = CommandType.StoredProcedure;
			cmds.Add(csTmp);

			IDataParameter[] pstmp2;
			// Stages the single header row with its 12 values, including the numeric state worked
			// out above.
			pstmp2 = new IDataParameter[12];
			pstmp2[0] = da.AddParameter("@tmpGeneric", DataAccess.DataType.VarChar);
			pstmp2[0].Value = tmpGenericTable;
			pstmp2[1] = da.AddParameter("@billState", DataAccess.DataType.Int);
			pstmp2[1].Value = state;
			pstmp2[2] = da.AddParameter("@orderType", DataAccess.DataType.VarChar);
			pstmp2[2].Value = shopOrders.OrderType;
			pstmp2[3] = da.AddParameter("@orderMode", DataAccess.DataType.VarChar);
			pstmp2[3].Value = shopOrders.OrderMode;
			pstmp2[4] = da.AddParameter("@orderId", DataAccess.DataType.VarChar);
			pstmp2[4].Value = shopOrders.OrderId;
			pstmp2[5] = da.AddParameter("@manualId", DataAccess.DataType.VarChar);
			pstmp2[5].Value = shopOrders.ManualId;
			pstmp2[6] = da.AddParameter("@customerId", DataAccess.DataType.VarChar);
			pstmp2[6].Value = shopOrders.CustomerId;
			pstmp2[7] = da.AddParameter("@orderDate", DataAccess.DataType.DateTime);
			// A date still at DateTime.MinValue counts as unset, so Value is not assigned and the
			// parameter keeps whatever AddParameter gave it. The same applies to @inputDate.
			if (shopOrders.OrderDate > DateTime.MinValue) pstmp2[7].Value = shopOrders.OrderDate;
			pstmp2[8] = da.AddParameter("@remark", DataAccess.DataType.VarChar);
			pstmp2[8].Value = shopOrders.Remark;
			pstmp2[9] = da.AddParameter("@operator", DataAccess.DataType.VarChar);
			pstmp2[9].Value = shopOrders.UserId;
			pstmp2[10] = da.AddParameter("@inputDate", DataAccess.DataType.DateTime);
			if (shopOrders.InputDate > DateTime.MinValue) pstmp2[10].Value = shopOrders.InputDate;
			pstmp2[11] = da.AddParameter("@IsAgent", DataAccess.DataType.Int);
			// The bool is sent as an Int parameter: true becomes 1 and false becomes 0.
			pstmp2[11].Value = (shopOrders.IsAgent ? 1 : 0);
			DataAccess.CommandStruct csTmp2 = new DataAccess.CommandStruct();
			csTmp2.CommandText = "pn_InsertShopOrdersTable";
			csTmp2.Parameters = pstmp2;
			csTmp2.CommandType = CommandType.StoredProcedure;
			cmds.Add(csTmp2);

			// Lines are staged only when the order is added or modified. For a deleted order only
			// the header row is staged, and pn_SaveShopOrders gets the detail tables empty.
			if (state != 3)
			{
				foreach (BillDetail3 bd in shopOrders.BillDetail3)
				{
					// Null entries are skipped, so gaps in the array create no command.
					if (bd == null) continue;
					IDataParameter[] ps2;
					ps2 = new IDataParameter[12];
					ps2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.VarChar);
					ps2[0].Value = tmpDetailTable;
					ps2[1] = da.AddParameter("@saveState", DataAccess.DataType.Int);
					// Each line carries its own save state with the same 1, 2, 3 coding as the
					// header, so one save can add, change and delete lines together.
					switch (bd.ObjectState)
					{
						case ObjectState.Added:
							ps2[1].Value = 1;
							break;
						case ObjectState.Modified:
							ps2[1].Value = 2;
							break;
						case ObjectState.Deleted:
							ps2[1].Value = 3;
							break;
						default:
							ps2[1].Value = 0;
							// Inside the foreach this continue moves on to the next line. A line
							// in any other state, for example unchanged, is never queued, and its
							// partly filled parameter array is dropped.
							continue;
					}
					ps2[2] = da.AddParameter("@autoId", DataAccess.DataType.Int);
					ps2[2].Value = bd.AutoId;
					ps2[3] = da.AddParameter("@billId", DataAccess.DataType.VarChar);
					ps2[3].Value = shopOrders.OrderId; //不使用 bd.Billid，有些方法生成的 billdetail不含billid。
					ps2[4] = da.AddParameter("@detailId", DataAccess.DataType.VarChar);
					ps2[4].Value = bd.DetailId;
					ps2[5] = da.AddParameter("@goodsId", DataAccess.DataType.VarChar);
					ps2[5].Value = bd.GoodsId;
					ps2[6] = da.AddParameter("@quantity", DataAccess.DataType.Int);
					ps2[6].Value = bd.Number;
					ps2[7] = da.AddParameter("@retailPrice", DataAccess.DataType.Double);
					ps2[7].Value = bd.RetailPrice;
					ps2[8] = da.AddParameter("@balancePrice", DataAccess.DataType.Double);
					ps2[8].Value = bd.BalancePrice;
					ps2[9] = da.AddParameter("@factPrice", DataAccess.DataType.Double);
					ps2[9].Value = bd.FactPrice;
					ps2[10] = da.AddParameter("@discount", DataAccess.DataType.Double);
					ps2[10].Value = bd.Discount;
					ps2[11] = da.AddParameter("@Deliver_Date", DataAccess.DataType.DateTime);
					// Only the date part is sent, so a delivery time of day becomes midnight. A
					// date at MinValue is sent explicitly as DBNull.
					if (bd.Deliver_Date.Date > DateTime.MinValue) ps2[11].Value = bd.Deliver_Date.Date; else ps2[11].Value = DBNull.Value;

					DataAccess.CommandStruct csgputmp = new DataAccess.CommandStruct();
					csgputmp.CommandText = "pn_GenericInsertGoodsTable";
					csgputmp.CommandType = CommandType.StoredProcedure;
					csgputmp.Parameters = ps2;
					cmds.Add(csgputmp);
				}

			}

			// The BillDetail2 lines go to the shop-out staging table under the same null and state
			// rules as the loop above.
			if (state != 3)
			{
				foreach (BillDetail2 bd in shopOrders.BillDetail2)
				{
					if (bd == null) continue;
					IDataParameter[] ps2;
					ps2 = new IDataParameter[7];

					ps2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.VarChar);
					ps2[0].Value = tmpShopOutTable;
					ps2[1] = da.AddParameter("@saveState", DataAccess.DataType.Int);
					switch (bd.ObjectState)
					{
						case ObjectState.Added:
							ps2[1].Value = 1;
							break;
						case ObjectState.Modified:
							ps2[1].Value = 2;
							break;
						case ObjectState.Deleted:
							ps2[1].Value = 3;
							break;
						default:
							ps2[1].Value = 0;
							continue;
					}
					ps2[2] = da.AddParameter("@autoId", DataAccess.DataType.Int);
					ps2[2].Value = bd.AutoId;
					ps2[3] = da.AddParameter("@detailId", DataAccess.DataType.VarChar);
					ps2[3].Value = bd.DetailId;
					ps2[4] = da.AddParameter("@colorId", DataAccess.DataType.VarChar);
					ps2[4].Value = bd.ColorId;
					ps2[5] = da.AddParameter("@goodsLong", DataAccess.DataType.VarChar);
					ps2[5].Value = bd.GoodsLong;
					// Joins the per-size quantities into one comma-separated string. For
					// SizeNumber {3, 0, 5} the loop builds ",3,0,5", and Substring(1) drops the
					// leading comma to give "3,0,5".
					string numbers = "";
					for (int i = 0; i < bd.SizeNumber.Length; i++)
					{
						numbers = numbers + "," + bd.SizeNumber[i].ToString();
					}
					// The emptiness test matters because an empty SizeNumber leaves "" and
					// Substring(1) on "" would throw. An empty array is therefore sent as "".
					if (!numbers.Equals("")) numbers = numbers.Substring(1);
					ps2[6] = da.AddParameter("@numbers", DataAccess.DataType.VarChar);
					ps2[6].Value = numbers;

					DataAccess.CommandStruct csgputmp = new DataAccess.CommandStruct();
					csgputmp.CommandText = "pn_GenericInsertDetailTable";
					csgputmp.CommandType = CommandType.StoredProcedure;
					csgputmp.Parameters = ps2;
					cmds.Add(csgputmp);
				}
			}

			//装箱明细不需要判断删除状态
			if (state != 3 && shopOrders.BillPMDetail != null)
			{
				// Packing lines carry no save state: every non-null line is queued. BillId comes
				// from the line itself rather than from shopOrders.OrderId.
				foreach (BillPMDetail bd in shopOrders.BillPMDetail)
				{
					if (bd == null) continue;
					IDataParameter[] ps2;
					ps2 = new IDataParameter[8];

					ps2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.VarChar);
					ps2[0].Value = tmpPmDetailTable;
					ps2[1] = da.AddParameter("@BillID", DataAccess.DataType.VarChar);
					ps2[1].Value = bd.BillId;
					ps2[2] = da.AddParameter("@GoodsID", DataAccess.DataType.VarChar);
					ps2[2].Value = bd.GoodsId;
					ps2[3] = da.AddParameter("@colorId", DataAccess.DataType.VarChar);
					ps2[3].Value = bd.ColorId;
					ps2[4] = da.AddParameter("@goodsLong", DataAccess.DataType.VarChar);
					ps2[4].Value = bd.GoodsLong;
					ps2[5] = da.AddParameter("@BoxType", DataAccess.DataType.VarChar);
					ps2[5].Value = bd.BoxType;
					ps2[6] = da.AddParameter("@CartonQt", DataAccess.DataType.VarChar);
					// CartonQt goes through a VarChar parameter here, while
					// GetShopOrdersContainsDetail reads it back with Convert.ToInt32.
					ps2[6].Value = bd.CartonQt;
					// Builds the same comma-joined size string as the shop-out loop, for example
					// {2, 4} gives "2,4".
					string numbers = "";
					for (int i = 0; i < bd.SizeNumber.Length; i++)
					{
						numbers = numbers + "," + bd.SizeNumber[i].ToString();
					}
					if (!numbers.Equals("")) numbers = numbers.Substring(1);
					ps2[7] = da.AddParameter("@numbers", DataAccess.DataType.VarChar);
					ps2[7].Value = numbers;

					DataAccess.CommandStruct csgputmp = new DataAccess.CommandStruct();
					csgputmp.CommandText = "pn_GenericInsertPMDetailTable";
					csgputmp.CommandType = CommandType.StoredProcedure;
					csgputmp.Parameters = ps2;
					cmds.Add(csgputmp);
				}
			}

			// Keeps a reference to the @maxBillId parameter so its output value can be read after
			// ExecuteTran has run the batch.
			IDataParameter outputs = null;
			IDataParameter[] pstmp4;
			pstmp4 = new IDataParameter[6];
			// The final procedure receives the bill state and all four staging table names, so it
			// can merge every staged row into the stored order.
			pstmp4[0] = da.AddParameter("@billState", DataAccess.DataType.Int);
			pstmp4[0].Value = state;
			pstmp4[1] = da.AddParameter("@tmpGeneric", DataAccess.DataType.VarChar);
			pstmp4[1].Value = tmpGenericTable;
			pstmp4[2] = da.AddParameter("@tmpTable2", DataAccess.DataType.VarChar);
			pstmp4[2].Value = tmpDetailTable;
			pstmp4[3] = da.AddParameter("@tmpTable3", DataAccess.DataType.VarChar);
			pstmp4[3].Value = tmpShopOutTable;
			pstmp4[4] = da.AddParameter("@tmpTable4", DataAccess.DataType.VarChar);
			pstmp4[4].Value = tmpPmDetailTable;
			
			// The output is declared as VarChar of length 20, which caps the length of the order
			// number that can come back.
			pstmp4[5] = da.AddParameter("@maxBillId", DataAccess.DataType.VarChar, 20);
			pstmp4[5].Direction = ParameterDirection.Output;
			outputs = pstmp4[5];
			DataAccess.CommandStruct csTmp3 = new DataAccess.CommandStruct();
			csTmp3.CommandText = "pn_SaveShopOrders";
			csTmp3.Parameters = pstmp4;
			csTmp3.CommandType = CommandType.StoredProcedure;
			cmds.Add(csTmp3);

			// When database logging is on, the queued procedure names are logged in run order.
			if (GlobalResource.IoLogDB)
			{
				string executedStoreProcedureName = "";
				foreach (DataAccess.CommandStruct cs in cmds) executedStoreProcedureName = executedStoreProcedureName + "," + cs.CommandText;
				// At least five commands are always queued, so the string starts with a comma and
				// removing the first character cannot fail.
				executedStoreProcedureName = executedStoreProcedureName.Substring(1);
				IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了多个存储过程" + executedStoreProcedureName + "。");
			}
			// The whole list runs as one batch. If it throws, the exception reaches the caller and
			// no order id is returned.
			da.ExecuteTran(cmds);
			
			// A delete returns the caller's OrderId unchanged. An add or modify returns the id
			// that pn_SaveShopOrders wrote into @maxBillId, so a new order comes back with its
			// assigned number.
			if (state == 3)
				return shopOrders.OrderId;
			else
				return outputs.Value.ToString();
		}

		/// <summary>
		/// ParseFilter wraps every user-entered text value in this helper before placing it inside
		/// quotes.
		/// </summary>
		private static string SqlEscape(string value)
		{
			// Doubles each single quote, so the text O'Brien becomes O''Brien inside a quoted SQL
			// literal. Null stays null, and concatenating it adds nothing.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// 将../filter/ShopOrderFilter对象中的过滤条件信息转换为符合SQL语法的WHERE条件子句。
		/// </summary>
		private string ParseFilter(ShopOrdersFilter filter)
		{
			// These fragments build LIKE '%...%' substring matches, comparison operators and
			// quoted date literals.
			string beginWildcard = " like '%";
			string endWildcard = "%'";
			string equal = "=";
			string greatThan = ">";
			string lessThan = "<";
			string beginQuote = "'";

			// Each condition adds its own leading " AND ". The result is either empty or a chain
			// such as " AND OrderId like '%12%' AND posted=1", and it is passed whole as the
			// @filter parameter.
			string sqlfilter = "";

			// Keeps an order only when the user has a RightCust row for the order's customerId, or
			// a RightCust row whose Customer_id is the fixed literal used in the second EXISTS.
			if (!string.IsNullOrEmpty(filter.UserNo))
			{
				sqlfilter += " AND (EXISTS (SELECT * FROM RightCust WHERE Customer_id=customerId AND UserNo='" + SqlEscape(filter.UserNo) + "') OR EXISTS (SELECT * FROM RightCust WHERE Customer_id='全部' AND UserNo='" + SqlEscape(filter.UserNo) + "'))";
			}

			// Text criteria are skipped when null or "". Otherwise they match anywhere in the
			// column, so OrderType "AB" adds " AND OrderType like '%AB%'".
			if (filter.OrderType != null)//类型
			{
				if (!filter.OrderType.Equals(""))
					sqlfilter += " AND OrderType" + beginWildcard + SqlEscape(filter.OrderType) + endWildcard;
			}

			if (filter.OrderMode != null)//方式
			{
				if (!filter.OrderMode.Equals(""))
					sqlfilter += " AND OrderMode" + beginWildcard + SqlEscape(filter.OrderMode) + endWildcard;
			}

			if (filter.OrderId != null)//单号
			{
				if (!filter.OrderId.Equals(""))
					sqlfilter += " AND OrderId" + beginWildcard + SqlEscape(filter.OrderId) + endWildcard;
			}

			// The shop is the one text criterion matched exactly: Shop "S01" adds " AND
			// customerId='S01'".
			if (filter.Shop != null)//商店
			{
				if (!filter.Shop.Equals(""))
					sqlfilter += " AND customerId='" + SqlEscape(filter.Shop) + "'";
			}

			if (filter.ShopAbbrev != null)//商店简称
			{
				if (!filter.ShopAbbrev.Equals(""))
					sqlfilter += " AND customerAbbrev" + beginWildcard + SqlEscape(filter.ShopAbbrev) + endWildcard;
			}

			// Date bounds are inclusive and written as date-only literals in yyyy-MM-dd form. A
			// bound left at DateTime.MinValue adds nothing. The same pattern is used for the
			// posted and input dates.
			if (filter.BeginDate > DateTime.MinValue)				//起始日期
				sqlfilter += " AND OrderDate" + greatThan + equal + beginQuote + filter.BeginDate.ToString("yyyy-MM-dd") + beginQuote;

			if (filter.EndDate > DateTime.MinValue)				//结束日期
				sqlfilter += " AND OrderDate" + lessThan + equal + beginQuote + filter.EndDate.ToString("yyyy-MM-dd") + beginQuote;

			if (filter.MakerId != null)//制单人
			{
				if (!filter.MakerId.Equals(""))
					sqlfilter += " AND userId" + beginWildcard + SqlEscape(filter.MakerId) + endWildcard;
			}

			if (filter.MakerName != null)
			{
				if (!filter.MakerName.Equals(""))
					sqlfilter += " AND userName" + beginWildcard + SqlEscape(filter.MakerName) + endWildcard;
			}

			if (filter.Remark != null)//备注
			{
				if (!filter.Remark.Equals(""))
					sqlfilter += " AND remark" + beginWildcard + SqlEscape(filter.Remark) + endWildcard;
			}

			// Only Posted and Unposted narrow the result. Any other PostState value adds no
			// condition, so posted and unposted orders both match.
			switch (filter.PostedState)
			{
				case PostState.Posted:
					sqlfilter += " AND posted=1";
					break;
				case PostState.Unposted:
					sqlfilter += " AND posted<>1";
					break;
			}

			if (filter.BeginPostedDate > DateTime.MinValue)				//起始过账日期
				sqlfilter += " AND postedDate" + greatThan + equal + beginQuote + filter.BeginPostedDate.ToString("yyyy-MM-dd") + beginQuote;

			if (filter.EndPostedDate > DateTime.MinValue)				//结束过账日期
				sqlfilter += " AND postedDate" + lessThan + equal + beginQuote + filter.EndPostedDate.ToString("yyyy-MM-dd") + beginQuote;

			if (filter.BeginInputDate > DateTime.MinValue)				//起始录入日期
				sqlfilter += " AND inputDate" + greatThan + equal + beginQuote + filter.BeginInputDate.ToString("yyyy-MM-dd") + beginQuote;
			if (filter.EndInputDate > DateTime.MinValue)				//结束录入日期
				sqlfilter += " AND inputDate" + lessThan + equal + beginQuote + filter.EndInputDate.ToString("yyyy-MM-dd") + beginQuote;


			if (filter.PostedUser != null)//过帐人
			{
				if (!filter.PostedUser.Equals(""))
					sqlfilter += " AND postedUser" + beginWildcard + SqlEscape(filter.PostedUser) + endWildcard;
			}

			if (filter.PostedUserName != null)//过帐人名称
			{
				if (!filter.PostedUserName.Equals(""))
					sqlfilter += " AND postedUserName" + beginWildcard + SqlEscape(filter.PostedUserName) + endWildcard;
			}

			if (filter.ManualId != null)//手工单号，就是客户订货单号
			{
				if (!filter.ManualId.Equals(""))
					sqlfilter += " AND manualId" + beginWildcard + SqlEscape(filter.ManualId) + endWildcard;
			}

			if (filter.GoodsNo != null)//商品编号
			{
				if (!filter.GoodsNo.Equals(""))
					sqlfilter += " AND Goods_No" + beginWildcard + SqlEscape(filter.GoodsNo) + endWildcard;
			}

			// With no criteria set, the method returns "", and pn_GetShopOrdersList gets an empty
			// filter.
			return sqlfilter;
		}

		/// <summary>
		/// 根据过滤条件返回ShopOrder列表
		/// </summary>
		public ShopOrders[] GetShopOrdersList(ShopOrdersFilter filter)
		{
			// Starts as an empty array, so a query with no rows returns an array of length 0
			// rather than null.
			ShopOrders[] ss = new ShopOrders[0];
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[1];
			arParms[0] = da.AddParameter("@filter", DataAccess.DataType.VarChar);
			// The WHERE fragment from ParseFilter is sent to the procedure as one VarChar value.
			arParms[0].Value = ParseFilter(filter);

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopOrdersList";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopOrdersList(ShopOrdersFilter:" + filter.ToString() + ")。");
			// The columns read below must all be present in the result, because the DataRow
			// indexer throws for a missing column name.
			DataTable dt = da.ExecuteQueryDataTable(cs);
			if (dt.Rows.Count >= 1)
			{
				ss = new ShopOrders[dt.Rows.Count];
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					ss[i] = new ShopOrders();
					ss[i].OrderType = dt.Rows[i]["OrderType"].ToString();
					ss[i].OrderMode = dt.Rows[i]["OrderMode"].ToString();
					ss[i].OrderId = dt.Rows[i]["OrderId"].ToString();
					// Dates are read as text and re-parsed. When TryParse fails it sets the out
					// value to DateTime.MinValue, which the rest of this class treats as unset.
					if (dt.Rows[i]["OrderDate"] != DBNull.Value)
					{
						DateTime orderdate = ss[i].OrderDate;
						DateTime.TryParse(dt.Rows[i]["OrderDate"].ToString(), out orderdate);
						ss[i].OrderDate = orderdate;
					}
					ss[i].CustomerId = dt.Rows[i]["customerId"].ToString();
					ss[i].UserId = dt.Rows[i]["userId"].ToString();
					ss[i].Remark = dt.Rows[i]["remark"].ToString();
					// A DBNull posted value reads as false. Otherwise the text must be "True" or
					// "False", which is the form a bit column's ToString gives.
					ss[i].Posted = dt.Rows[i]["posted"] != DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString());
					if (dt.Rows[i]["postedDate"] != DBNull.Value)
					{
						DateTime posteddate = ss[i].PostedDate;
						// The null check uses "postedDate" and the read uses "PostedDate".
						// DataTable column lookup ignores case when there is no exact match, so
						// both names reach the same column.
						DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out posteddate);
						ss[i].PostedDate = posteddate;
					}
					ss[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
					if (dt.Rows[i]["InputDate"] != DBNull.Value)
					{
						DateTime inputdate = ss[i].InputDate;
						DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out inputdate);
						ss[i].InputDate = inputdate;
					}
					ss[i].ManualId = dt.Rows[i]["manualId"].ToString();
					ss[i].UserName = dt.Rows[i]["userName"].ToString();
					ss[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
					ss[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
				}
			}

			// Logs the successful call when business-method logging is on.
			if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopOrdersList(filter:" + filter + ")。");
			return ss;
		}

		/// <summary>
		/// 获取单据主体及明细列表
		/// </summary>
		public ShopOrders GetShopOrdersContainsDetail(string orderId)
		{
			// Remains null unless the first result table has a header row.
			ShopOrders ss = null;
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[1];
			arParms[0] = da.AddParameter("@orderId", DataAccess.DataType.VarChar);
			arParms[0].Value = orderId;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopOrdersContainsDetail";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetShopOrdersContainsDetail(@orderId:" + orderId + ")。");
			// The procedure must return four result tables in a fixed order: the header, the
			// BillDetail3 goods lines, the BillDetail2 colour/length lines, and the packing lines.
			DataSet ds = da.ExecuteQueryDataSet(cs);

			DataTable dtMain = ds.Tables[0];
			if (dtMain.Rows.Count >= 1)
			{
				ss = new ShopOrders();
				ss.OrderType = dtMain.Rows[0]["OrderType"].ToString();
				ss.OrderMode = dtMain.Rows[0]["OrderMode"].ToString();
				ss.OrderId = dtMain.Rows[0]["orderId"].ToString();
				if (dtMain.Rows[0]["OrderDate"] != DBNull.Value)
				{
					DateTime orderdate = ss.OrderDate;
					DateTime.TryParse(dtMain.Rows[0]["OrderDate"].ToString(), out orderdate);
					ss.OrderDate = orderdate;
				}
				ss.CustomerId = dtMain.Rows[0]["customerId"].ToString();
				ss.UserId = dtMain.Rows[0]["userId"].ToString();
				ss.Remark = dtMain.Rows[0]["remark"].ToString();
				ss.Posted = dtMain.Rows[0]["posted"] != DBNull.Value && bool.Parse(dtMain.Rows[0]["posted"].ToString());
				if (dtMain.Rows[0]["postedDate"] != DBNull.Value)
				{
					DateTime posteddate = ss.PostedDate;
					DateTime.TryParse(dtMain.Rows[0]["PostedDate"].ToString(), out posteddate);
					ss.PostedDate = posteddate;
				}
				ss.PostedUser = dtMain.Rows[0]["postedUser"].ToString();
				if (dtMain.Rows[0]["inputDate"] != DBNull.Value)
				{
					DateTime inputdate = ss.InputDate;
					DateTime.TryParse(dtMain.Rows[0]["InputDate"].ToString(), out inputdate);
					ss.InputDate = inputdate;
				}
				ss.ManualId = dtMain.Rows[0]["manualId"].ToString();
				ss.UserName = dtMain.Rows[0]["userName"].ToString();
				ss.CustomerAbbrev = dtMain.Rows[0]["customerAbbrev"].ToString();
				ss.PostedUserName = dtMain.Rows[0]["postedUserName"].ToString();
				// IsAgent is read only when the result has that column. If the column is absent
				// the flag is false.
				if (dtMain.Columns.Contains("IsAgent"))
				{
					ss.IsAgent = Convert.ToBoolean(dtMain.Rows[0]["IsAgent"]);
				}
				else
				{
					ss.IsAgent = false;
				}
			}

			// Goods lines are filled into ss, which was created from the header row above.
			DataTable dtSub = ds.Tables[1];
			if (dtSub.Rows.Count >= 1)
			{
				// Builds one BillDetail3 per row. Numeric cells are parsed from their text, and a
				// DBNull cell leaves the property at its default.
				ss.BillDetail3 = new BillDetail3[dtSub.Rows.Count];
				for (int i = 0; i < dtSub.Rows.Count; i++)
				{
					ss.BillDetail3[i] = new BillDetail3();
					// BillId is taken from the orderId argument rather than from a result column.
					ss.BillDetail3[i].BillId = orderId;
					ss.BillDetail3[i].SizeClass = dtSub.Rows[i]["size_class"].ToString();
					ss.BillDetail3[i].BillId = orderId;
					ss.BillDetail3[i].DetailId = dtSub.Rows[i]["detailId"].ToString();
					ss.BillDetail3[i].GoodsId = dtSub.Rows[i]["goodsId"].ToString();
					ss.BillDetail3[i].GoodsName = dtSub.Rows[i]["goodsName"].ToString();
					if (dtSub.Rows[i]["unitPrice"] != DBNull.Value) ss.BillDetail3[i].UnitPrice = decimal.Parse(dtSub.Rows[i]["unitPrice"].ToString());
					if (dtSub.Rows[i]["retailPrice"] != DBNull.Value) ss.BillDetail3[i].RetailPrice = decimal.Parse(dtSub.Rows[i]["retailPrice"].ToString());
					if (dtSub.Rows[i]["balancePrice"] != DBNull.Value) ss.BillDetail3[i].BalancePrice = decimal.Parse(dtSub.Rows[i]["balancePrice"].ToString());
					if (dtSub.Rows[i]["number"] != DBNull.Value) ss.BillDetail3[i].Number = int.Parse(dtSub.Rows[i]["number"].ToString());
					if (dtSub.Rows[i]["Discount"] != DBNull.Value) ss.BillDetail3[i].Discount = decimal.Parse(dtSub.Rows[i]["Discount"].ToString());
					if (dtSub.Rows[i]["Deliver_Date"] != DBNull.Value) ss.BillDetail3[i].Deliver_Date = DateTime.Parse(dtSub.Rows[i]["Deliver_Date"].ToString());
					// Pattern and Item are assigned only when the cell holds a value, so otherwise
					// they keep their defaults.
					if (dtSub.Rows[i]["Pattern"] != DBNull.Value && dtSub.Rows[i]["Pattern"] != null) ss.BillDetail3[i].Pattern = dtSub.Rows[i]["Pattern"].ToString();
					if (dtSub.Rows[i]["Item"] != DBNull.Value && dtSub.Rows[i]["Item"] != null) ss.BillDetail3[i].Item = dtSub.Rows[i]["Item"].ToString();
				}
			}

			DataTable dtPm = ds.Tables[2];
			// GetMaxSizeCount sets how many size columns are read. The result must contain columns
			// S1 to Sn, and column Sj is stored at SizeNumber[j - 1]. With n = 3, S1, S2 and S3
			// fill indexes 0, 1 and 2, and a DBNull size cell leaves 0.
			int n = (new GenericBusiness()).GetMaxSizeCount();
			if (dtPm.Rows.Count >= 1)
			{
				ss.BillDetail2 = new BillDetail2[dtPm.Rows.Count];
				for (int i = 0; i < dtPm.Rows.Count; i++)
				{
					ss.BillDetail2[i] = new BillDetail2();
					if (dtPm.Rows[i]["autoId"] != DBNull.Value) ss.BillDetail2[i].AutoId = int.Parse(dtPm.Rows[i]["autoId"].ToString());
					ss.BillDetail2[i].BillId = orderId;
					ss.BillDetail2[i].DetailId = dtPm.Rows[i]["detailId"].ToString();
					ss.BillDetail2[i].GoodsId = dtPm.Rows[i]["goodsId"].ToString();
					ss.BillDetail2[i].GoodsName = dtPm.Rows[i]["goodsName"].ToString();
					ss.BillDetail2[i].ColorId = dtPm.Rows[i]["colorId"].ToString();
					ss.BillDetail2[i].ColorName = dtPm.Rows[i]["colorName"].ToString();
					ss.BillDetail2[i].GoodsLong = dtPm.Rows[i]["goodsLong"].ToString();
					ss.BillDetail2[i].SizeNumber = new int[n];
					// An index-based loop over the size columns. A missing Sj column makes the row
					// indexer throw.
					for (int j = 1; j <= n; j++)
					{
						if (dtPm.Rows[i]["S" + j.ToString()] != DBNull.Value) ss.BillDetail2[i].SizeNumber[j - 1] = int.Parse(dtPm.Rows[i]["S" + j.ToString()].ToString());
					}
				}
			}

			DataTable dtPMDetail = ds.Tables[3];
			// The size count is fetched again and the packing rows use the same S1 to Sn mapping.
			n = (new GenericBusiness()).GetMaxSizeCount();
			if (dtPMDetail.Rows.Count >= 1)
			{
				ss.BillPMDetail = new BillPMDetail[dtPMDetail.Rows.Count];
				for (int i = 0; i < dtPMDetail.Rows.Count; i++)
				{
					ss.BillPMDetail[i] = new BillPMDetail();
					ss.BillPMDetail[i].BillId = orderId;
					ss.BillPMDetail[i].GoodsId = dtPMDetail.Rows[i]["goodsId"].ToString();
					ss.BillPMDetail[i].GoodsName = dtPMDetail.Rows[i]["goodsName"].ToString();
					ss.BillPMDetail[i].ColorId = dtPMDetail.Rows[i]["colorId"].ToString();
					ss.BillPMDetail[i].ColorName = dtPMDetail.Rows[i]["colorName"].ToString();
					ss.BillPMDetail[i].GoodsLong = dtPMDetail.Rows[i]["goodsLong"].ToString();
					ss.BillPMDetail[i].SizeClass = dtPMDetail.Rows[i]["size_class"].ToString();
					ss.BillPMDetail[i].SizeNumber = new int[n];
					ss.BillPMDetail[i].BoxType = dtPMDetail.Rows[i]["BoxType"].ToString();
					ss.BillPMDetail[i].BoxExplain = dtPMDetail.Rows[i]["BoxExplain"].ToString();
					// CartonQt is read with Convert.ToInt32, which throws on DBNull, so every
					// packing row needs a value in this column.
					ss.BillPMDetail[i].CartonQt = Convert.ToInt32(dtPMDetail.Rows[i]["CartonQt"]);
					for (int j = 1; j <= n; j++)
					{
						if (dtPMDetail.Rows[i]["S" + j.ToString()] != DBNull.Value) ss.BillPMDetail[i].SizeNumber[j - 1] = int.Parse(dtPMDetail.Rows[i]["S" + j.ToString()].ToString());
					}
				}
			}

			if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行pn_GetShopOrdersContainsDetail(orderId:" + orderId + ")。");
			return ss;
		}

		/// <summary>
		/// 过帐/取消过帐订单
		/// </summary>
		public void PostedShopOrders(string billId, string postedUser, bool posted)
		{
			// Runs the posting procedure inside a transaction that this method opens and closes
			// itself on a dedicated connection.
			DataAccess da = new DataAccess();
			// The flag records whether BeginTransaction succeeded, so the catch block calls
			// Rollback only when a transaction exists.
			bool isTransactionBegan = false;
			IDbTransaction trSql = null;
			try
			{
				// ManualConnection is set while this method controls the connection it opens here,
				// and it is cleared again in the finally block.
				da.ManualConnection = true;
				da.Connection = da.NewConnection();
				da.Connection.Open();
				trSql = da.Connection.BeginTransaction();
				isTransactionBegan = true;
				IDataParameter[] arParms;
				arParms = new IDataParameter[3];
				arParms[0] = da.AddParameter("@billId", DataAccess.DataType.VarChar);
				arParms[0].Value = billId;
				arParms[1] = da.AddParameter("@postedUser", DataAccess.DataType.VarChar);
				arParms[1].Value = postedUser;
				arParms[2] = da.AddParameter("@posted", DataAccess.DataType.Int);
				// Posting sends 1 and unposting sends -1, not 0.
				arParms[2].Value = posted ? 1 : -1;
				DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
				cs.CommandText = "pn_PostedShopOrders";
				cs.CommandType = CommandType.StoredProcedure;
				cs.Parameters = arParms;
				// The command is bound to the open connection and to trSql, so Commit and Rollback
				// cover it.
				da.NewCommand(cs, da.Connection, trSql).ExecuteNonQuery();
				trSql.Commit();
			}
			catch (Exception e)
			{
				// The failure is rolled back when a transaction was begun, and the exception is
				// then passed on to the caller.
				if (isTransactionBegan) trSql.Rollback();
				throw e;
			}
			finally
			{
				// Runs on success and on failure. It closes the connection and clears
				// ManualConnection.
				da.Close();
				da.ManualConnection = false;
			}
		}

		/// <summary>
		/// 未过帐的配货量大于0的调货单
		/// </summary>
		public ShopOrders[] GetShopOrdersListForDelivery12(string customerId)
		{
			// Maps the rows into ShopOrders the same way GetShopOrdersList does, with no logging.
			// It returns an empty array when no rows come back.
			ShopOrders[] ss = new ShopOrders[0];
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[1];
			arParms[0] = da.AddParameter("@customerId", DataAccess.DataType.VarChar);
			arParms[0].Value = customerId;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopOrdersListForDelivery12";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			// The procedure takes only the customer id; the query text itself is not built here.
			DataTable dt = da.ExecuteQueryDataTable(cs);
			if (dt.Rows.Count >= 1)
			{
				ss = new ShopOrders[dt.Rows.Count];
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					ss[i] = new ShopOrders();
					ss[i].OrderType = dt.Rows[i]["OrderType"].ToString();
					ss[i].OrderMode = dt.Rows[i]["OrderMode"].ToString();
					ss[i].OrderId = dt.Rows[i]["OrderId"].ToString();
					if (dt.Rows[i]["OrderDate"] != DBNull.Value)
					{
						DateTime orderdate = ss[i].OrderDate;
						DateTime.TryParse(dt.Rows[i]["OrderDate"].ToString(), out orderdate);
						ss[i].OrderDate = orderdate;
					}
					ss[i].CustomerId = dt.Rows[i]["customerId"].ToString();
					ss[i].UserId = dt.Rows[i]["userId"].ToString();
					ss[i].Remark = dt.Rows[i]["remark"].ToString();
					ss[i].Posted = dt.Rows[i]["posted"] != DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString());
					if (dt.Rows[i]["postedDate"] != DBNull.Value)
					{
						DateTime posteddate = ss[i].PostedDate;
						DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out posteddate);
						ss[i].PostedDate = posteddate;
					}
					ss[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
					if (dt.Rows[i]["inputDate"] != DBNull.Value)
					{
						DateTime inputdate = ss[i].InputDate;
						DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out inputdate);
						ss[i].InputDate = inputdate;
					}
					ss[i].ManualId = dt.Rows[i]["manualId"].ToString();
					ss[i].UserName = dt.Rows[i]["userName"].ToString();
					ss[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
					ss[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
				}
			}
			return ss;
		}

		/// <summary>
		/// 未过帐的配货量大于0的调货单
		/// </summary>
		public ShopOrders[] GetShopOrdersListForDelivery122(string customerId, string userId)
		{
			// Same mapping as GetShopOrdersListForDelivery12, with the user id sent as a second
			// parameter.
			ShopOrders[] ss = new ShopOrders[0];
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[2];
			arParms[0] = da.AddParameter("@customerId", DataAccess.DataType.VarChar);
			arParms[0].Value = customerId;
			arParms[1] = da.AddParameter("@userId", DataAccess.DataType.VarChar);
			arParms[1].Value = userId;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopOrdersListForDelivery122";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			// Returns an empty array rather than null when the procedure returns no rows.
			DataTable dt = da.ExecuteQueryDataTable(cs);
			if (dt.Rows.Count >= 1)
			{
				ss = new ShopOrders[dt.Rows.Count];
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					ss[i] = new ShopOrders();
					ss[i].OrderType = dt.Rows[i]["OrderType"].ToString();
					ss[i].OrderMode = dt.Rows[i]["OrderMode"].ToString();
					ss[i].OrderId = dt.Rows[i]["OrderId"].ToString();
					if (dt.Rows[i]["OrderDate"] != DBNull.Value)
					{
						DateTime orderdate = ss[i].OrderDate;
						DateTime.TryParse(dt.Rows[i]["OrderDate"].ToString(), out orderdate);
						ss[i].OrderDate = orderdate;
					}
					ss[i].CustomerId = dt.Rows[i]["customerId"].ToString();
					ss[i].UserId = dt.Rows[i]["userId"].ToString();
					ss[i].Remark = dt.Rows[i]["remark"].ToString();
					ss[i].Posted = dt.Rows[i]["posted"] != DBNull.Value && bool.Parse(dt.Rows[i]["posted"].ToString());
					if (dt.Rows[i]["postedDate"] != DBNull.Value)
					{
						DateTime posteddate = ss[i].PostedDate;
						DateTime.TryParse(dt.Rows[i]["PostedDate"].ToString(), out posteddate);
						ss[i].PostedDate = posteddate;
					}
					ss[i].PostedUser = dt.Rows[i]["postedUser"].ToString();
					if (dt.Rows[i]["inputDate"] != DBNull.Value)
					{
						DateTime inputdate = ss[i].InputDate;
						DateTime.TryParse(dt.Rows[i]["InputDate"].ToString(), out inputdate);
						ss[i].InputDate = inputdate;
					}
					ss[i].ManualId = dt.Rows[i]["manualId"].ToString();
					ss[i].UserName = dt.Rows[i]["userName"].ToString();
					ss[i].CustomerAbbrev = dt.Rows[i]["customerAbbrev"].ToString();
					ss[i].PostedUserName = dt.Rows[i]["postedUserName"].ToString();
				}
			}

			return ss;
		}

		/// <summary>
		/// Returns the raw DataSet with its tables named and related, for callers that navigate
		/// orders, goods and dictionaries through relations.
		/// </summary>
		public DataSet GetShopOrdersForMergSizeQuantity(string billId, OrderType orderType)
		{
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[2];
			arParms[0] = da.AddParameter("@billId", DataAccess.DataType.VarChar);
			arParms[0].Value = billId;
			arParms[1] = da.AddParameter("@orderType", DataAccess.DataType.VarChar);
			// OrderType.NONE is sent as DBNull. Any other value is sent as its enum name.
			if (orderType != OrderType.NONE) arParms[1].Value = orderType.ToString(); else arParms[1].Value = DBNull.Value;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetOrdersForMergSizeQuantity";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetOrdersForMergSizeQuantity(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");

			// The procedure must return at least 13 result sets in the order named below, or
			// Tables[i] throws.
			DataSet ds = da.ExecuteQueryDataSet(cs);
			// Tables are named by position only, so the relations below depend on that exact
			// result order.
			ds.Tables[0].TableName = "Orders";
			ds.Tables[1].TableName = "OrderGoods";
			ds.Tables[2].TableName = "OrderDetail";
			ds.Tables[3].TableName = "Goods";
			ds.Tables[4].TableName = "DictBrand";
			ds.Tables[5].TableName = "DictCategory";
			ds.Tables[6].TableName = "DictRange";
			ds.Tables[7].TableName = "DictPattern";
			ds.Tables[8].TableName = "DictYear";
			ds.Tables[9].TableName = "DictSeason";
			ds.Tables[10].TableName = "DictItem";
			ds.Tables[11].TableName = "DictAuthorisation";
			ds.Tables[12].TableName = "DictGoodsName";

			// Relations.Add with a parent and a child column also creates constraints. Each parent
			// column must hold unique values, and each non-null child value must exist in its
			// parent, otherwise Add throws. For example, Orders may hold each OrderId only once.
			ds.Relations.Add("Order_OrderDetail", ds.Tables["Orders"].Columns["OrderId"], ds.Tables["OrderDetail"].Columns["OrderId"]);
			ds.Relations.Add("Order_OrderGoods", ds.Tables["Orders"].Columns["OrderId"], ds.Tables["OrderGoods"].Columns["OrderId"]);
			ds.Relations.Add("OrderGoods_OrderDetail", ds.Tables["OrderGoods"].Columns["OrderGoodsId"], ds.Tables["OrderDetail"].Columns["OrderGoodsId"]);

			// Goods is the parent of both line tables through Goods_No, so each Goods_No may
			// appear only once in Goods.
			ds.Relations.Add("Goods_OrderGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["OrderGoods"].Columns["Goods_No"]);
			ds.Relations.Add("Goods_OrderDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["OrderDetail"].Columns["Goods_No"]);

			// Each dictionary table is a parent of Goods on its own column. A goods row whose
			// brand, category or other code is missing from the matching dictionary makes Add
			// throw.
			ds.Relations.Add("DictBrand_Goods", ds.Tables["DictBrand"].Columns["Brand"], ds.Tables["Goods"].Columns["Brand"]);
			ds.Relations.Add("DictCategory_Goods", ds.Tables["DictCategory"].Columns["Category"], ds.Tables["Goods"].Columns["Category"]);
			ds.Relations.Add("DictRange_Goods", ds.Tables["DictRange"].Columns["Range"], ds.Tables["Goods"].Columns["Range"]);
			ds.Relations.Add("DictPattern_Goods", ds.Tables["DictPattern"].Columns["Pattern"], ds.Tables["Goods"].Columns["Pattern"]);
			ds.Relations.Add("DictYear_Goods", ds.Tables["DictYear"].Columns["Year"], ds.Tables["Goods"].Columns["Year"]);
			ds.Relations.Add("DictSeason_Goods", ds.Tables["DictSeason"].Columns["Season"], ds.Tables["Goods"].Columns["Season"]);
			ds.Relations.Add("DictItem_Goods", ds.Tables["DictItem"].Columns["Item"], ds.Tables["Goods"].Columns["Item"]);
			ds.Relations.Add("DictAuthorisation_Goods", ds.Tables["DictAuthorisation"].Columns["Authorisation"], ds.Tables["Goods"].Columns["Authorisation"]);
			ds.Relations.Add("DictGoodsName_Goods", ds.Tables["DictGoodsName"].Columns["goods_name"], ds.Tables["Goods"].Columns["goods_name"]);

			if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopOrdersForMergSizeQuantity(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");
			// The DataSet is returned with its constraints in force, so later row changes must
			// keep the same parent-child rules.
			return ds;
		}

		/// <summary>
		/// Builds a smaller set of five tables, with a SizeClass table as parent of Goods,
		/// OrderGoods and OrderDetail.
		/// </summary>
		public DataSet GetShopOrdersForSizeHorizontal(string billId, OrderType orderType)
		{
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[2];
			arParms[0] = da.AddParameter("@billId", DataAccess.DataType.VarChar);
			arParms[0].Value = billId;
			arParms[1] = da.AddParameter("@orderType", DataAccess.DataType.VarChar);
			if (orderType != OrderType.NONE) arParms[1].Value = orderType.ToString(); else arParms[1].Value = DBNull.Value;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetOrdersForSizeHorizontal";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetOrdersForSizeHorizontal(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");

			// The procedure must return five result sets, in the order the names below assume.
			DataSet ds = da.ExecuteQueryDataSet(cs);
			ds.Tables[0].TableName = "Orders";
			ds.Tables[1].TableName = "OrderGoods";
			ds.Tables[2].TableName = "OrderDetail";
			ds.Tables[3].TableName = "SizeClass";
			ds.Tables[4].TableName = "Goods";

			ds.Relations.Add("Order_OrderDetail", ds.Tables["Orders"].Columns["OrderId"], ds.Tables["OrderDetail"].Columns["OrderId"]);
			ds.Relations.Add("Order_OrderGoods", ds.Tables["Orders"].Columns["OrderId"], ds.Tables["OrderGoods"].Columns["OrderId"]);
			ds.Relations.Add("OrderGoods_OrderDetail", ds.Tables["OrderGoods"].Columns["OrderGoodsId"], ds.Tables["OrderDetail"].Columns["OrderGoodsId"]);

			ds.Relations.Add("Goods_OrderGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["OrderGoods"].Columns["Goods_No"]);
			ds.Relations.Add("Goods_OrderDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["OrderDetail"].Columns["Goods_No"]);

			// The SizeClass column in SizeClass is matched against size_class in the three child
			// tables, so each size class may appear only once in SizeClass.
			ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["size_class"]);
			ds.Relations.Add("SizeClass_OrderGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["OrderGoods"].Columns["size_class"]);
			ds.Relations.Add("SizeClass_OrderDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["OrderDetail"].Columns["size_class"]);

			if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopOrdersForSizeHorizontal(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");
			return ds;
		}

		/// <summary>
		/// Uses the same 13-table layout and relations as GetShopOrdersForMergSizeQuantity, filled
		/// by a different procedure.
		/// </summary>
		public DataSet GetShopOrdersForSizeVertical(string billId, OrderType orderType)
		{
			DataAccess da = new DataAccess();

			IDataParameter[] arParms = new IDataParameter[2];
			arParms[0] = da.AddParameter("@billId", DataAccess.DataType.VarChar);
			arParms[0].Value = billId;
			arParms[1] = da.AddParameter("@orderType", DataAccess.DataType.VarChar);
			if (orderType != OrderType.NONE) arParms[1].Value = orderType.ToString(); else arParms[1].Value = DBNull.Value;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetOrdersForSizeVertical";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = arParms;
			if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetOrdersForSizeVertical(@billId:" + billId + ",@orderType:" + orderType.ToString() + ")。");

			// The table positions must match the result order of pn_GetOrdersForSizeVertical.
			DataSet ds = da.ExecuteQueryDataSet(cs);
			ds.Tables[0].TableName = "Orders";
			ds.Tables[1].TableName = "OrderGoods";
			ds.Tables[2].TableName = "OrderDetail";
			ds.Tables[3].TableName = "Goods";
			ds.Tables[4].TableName = "DictBrand";
			ds.Tables[5].TableName = "DictCategory";
			ds.Tables[6].TableName = "DictRange";
			ds.Tables[7].TableName = "DictPattern";
			ds.Tables[8].TableName = "DictYear";
			ds.Tables[9].TableName = "DictSeason";
			ds.Tables[10].TableName = "DictItem";
			ds.Tables[11].TableName = "DictAuthorisation";
			ds.Tables[12].TableName = "DictGoodsName";

			// The relation and constraint rules are the same as in
			// GetShopOrdersForMergSizeQuantity.
			ds.Relations.Add("Order_OrderDetail", ds.Tables["Orders"].Columns["OrderId"], ds.Tables["OrderDetail"].Columns["OrderId"]);
			ds.Relations.Add("Order_OrderGoods", ds.Tables["Orders"].Columns["OrderId"], ds.Tables["OrderGoods"].Columns["OrderId"]);
			ds.Relations.Add("OrderGoods_OrderDetail", ds.Tables["OrderGoods"].Columns["OrderGoodsId"], ds.Tables["OrderDetail"].Columns["OrderGoodsId"]);

			ds.Relations.Add("Goods_OrderGoods", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["OrderGoods"].Columns["Goods_No"]);
			ds.Relations.Add("Goods_OrderDetail", ds.Tables["Goods"].Columns["Goods_No"], ds.Tables["OrderDetail"].Columns["Goods_No"]);

			ds.Relations.Add("DictBrand_Goods", ds.Tables["DictBrand"].Columns["Brand"], ds.Tables["Goods"].Columns["Brand"]);
			ds.Relations.Add("DictCategory_Goods", ds.Tables["DictCategory"].Columns["Category"], ds.Tables["Goods"].Columns["Category"]);
			ds.Relations.Add("DictRange_Goods", ds.Tables["DictRange"].Columns["Range"], ds.Tables["Goods"].Columns["Range"]);
			ds.Relations.Add("DictPattern_Goods", ds.Tables["DictPattern"].Columns["Pattern"], ds.Tables["Goods"].Columns["Pattern"]);
			ds.Relations.Add("DictYear_Goods", ds.Tables["DictYear"].Columns["Year"], ds.Tables["Goods"].Columns["Year"]);
			ds.Relations.Add("DictSeason_Goods", ds.Tables["DictSeason"].Columns["Season"], ds.Tables["Goods"].Columns["Season"]);
			ds.Relations.Add("DictItem_Goods", ds.Tables["DictItem"].Columns["Item"], ds.Tables["Goods"].Columns["Item"]);
			ds.Relations.Add("DictAuthorisation_Goods", ds.Tables["DictAuthorisation"].Columns["Authorisation"], ds.Tables["Goods"].Columns["Authorisation"]);
			ds.Relations.Add("DictGoodsName_Goods", ds.Tables["DictGoodsName"].Columns["goods_name"], ds.Tables["Goods"].Columns["goods_name"]);

			if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetShopOrdersForSizeVertical(billId:" + billId + ",orderType:" + orderType.ToString() + ")。");
			return ds;
		}
		/// <summary>
		/// 返回订单号
		/// </summary>
		public string TrSaveShopOrders(DataSet ds, bool isModify, string orderID)
		{
			// Copies the first two tables of ds to the server and calls pn_TrSaveShopOrders with
			// their names. It returns the order id the procedure leaves in the OrderID parameter.
			DataAccess da = new DataAccess();
			try
			{
				// The connection opened here stays open across both table copies and the procedure
				// call, and the finally block closes it.
				da.ManualConnection = true;
				da.Open();
				DataTable MainTable = ds.Tables[0];
				DataTable DetailTable = ds.Tables[1];
				// Table 0 is the header and table 1 the detail. ds must hold at least two tables.
				// The names returned by DataTableToSqlTmpTable are passed to the procedure as
				// text.
				string mainTable = da.DataTableToSqlTmpTable(string.Empty, MainTable);
				string detailTable = da.DataTableToSqlTmpTable(string.Empty, DetailTable);
				DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
				cs.Parameters = new IDataParameter[4];
				cs.CommandType = CommandType.StoredProcedure;
				cs.CommandText = "pn_TrSaveShopOrders";
				// OrderID is InputOutput: the caller's id goes in, for example the id of the order
				// being modified, and the procedure's value is read back after execution. Its size
				// is 50 characters.
				cs.Parameters[0] = da.AddParameter("OrderID", DataAccess.DataType.VarChar, 50);
				cs.Parameters[0].Direction = ParameterDirection.InputOutput;
				cs.Parameters[0].Value = orderID;
				cs.Parameters[1] = da.AddParameter("Modify", DataAccess.DataType.Int);
				// The flag is declared as Int but given the strings "1" and "0" for modify and
				// new.
				cs.Parameters[1].Value = isModify ? "1" : "0";
				cs.Parameters[2] = da.AddParameter("MainTable", DataAccess.DataType.VarChar);
				cs.Parameters[2].Value = mainTable;
				cs.Parameters[3] = da.AddParameter("DetailTable", DataAccess.DataType.VarChar);
				cs.Parameters[3].Value = detailTable;
				da.ExecuteNonQuery(cs);
				// Returns the value the procedure left in OrderID. ToString throws if that value
				// is null.
				return cs.Parameters[0].Value.ToString();
			}
			catch (Exception ex)
			{
				// Passes any failure from the copy or the procedure call on to the caller, after
				// the finally block runs.
				throw ex;
			}
			finally
			{
				// Always clears ManualConnection and closes the connection, whether the save
				// succeeded or failed.
				da.ManualConnection = false;
				da.Close();
			}

		}
	}
}
