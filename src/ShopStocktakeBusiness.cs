/*
 * Saves, lists, loads, posts and reports shop stocktake bills in a SQL Server database through the
 * DataAccess helper, mostly by calling stored procedures with typed parameters. Saving and
 * summarising stage rows in global ## temporary tables whose names are '##' plus a GUID, so the
 * steps of one operation must run in order on one DataAccess instance before it is closed in
 * finally. The stock update path chains the pieces. GetShopStocktakeSummaryTableName merges the
 * posted '一盘', '二盘' and '三盘' counts of one shop and date, the merge is compared with book stock,
 * and an optional balance bill is written and posted in a transaction, with label links from
 * BuildGoodsLabelByBalance. History stock and the analysed flag are written last. The query
 * methods map result tables onto ShopStocktake and detail objects, or return DataSets with named
 * tables and relations.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using LorsaTix.Filter;
using LorsaTix.Base;
using Dorvitec.DB;
using Dorvitec.Io;

namespace LorsaTix
{
	/// <summary>
	/// 实现对店铺盘点单的操作。
	/// </summary>
	public class ShopStocktakeBusiness
	{
		/// <summary>
		/// 保存盘点单，盘点单存在时更新之，不存在时添加之。
		/// </summary>
		/// <param name="shopStocktake">要保存的盘点单。</param>
		public string SaveShopStocktake(ShopStocktake shopStocktake)
		{
			// Delegates with overwrite set to false, so pn_SaveShopStocktake receives @OverWrite =
			// 0 and the procedure alone decides what happens to a bill that already exists.
			return SaveShopStocktake(shopStocktake,false);
		}

		/// <summary>
		/// 保存盘点单，盘点单存在时更新之，不存在时添加之。
		/// </summary>
		/// <param name="shopStocktake">要保存的盘点单。</param>
		/// <param name="overwrite">票据存在时，是否覆盖。</param>
		public string SaveShopStocktake(ShopStocktake shopStocktake, bool overwrite)
		{
			// billState is the numeric save code sent to the procedures: Added gives 1, Modified 2
			// and Deleted 3. The same 1/2/3 mapping is repeated for every goods and size row
			// below. Any other header state returns the current StocktakeId at once, without
			// opening a connection or creating any temp table.
			int billState=0;
			switch(shopStocktake.ObjectState)
			{
				case ObjectState.Added:
					billState=1;
					break;
				case ObjectState.Modified:
					billState=2;
					break;
				case ObjectState.Deleted:
					billState=3;
					break;
				default:
					return shopStocktake.StocktakeId;
			}
			
			// One DataAccess instance carries every command of the save. ManualConnection is set
			// before the first command and reset after Close in finally. The three ## tables are
			// global temporary tables, which SQL Server keeps only while the creating session is
			// open, so the create, fill and save calls below must all go through this one instance
			// and in this order.
			DataAccess dataAccess=new DataAccess();
			dataAccess.ManualConnection=true;
			
			try
			{
				//生成盘点单商品临时表名
				string tmpBillDetail2="##"+Guid.NewGuid().ToString().Replace("-","");
				//生成盘点单商品明细临时表名
				string tmpBillDetail3="##"+Guid.NewGuid().ToString().Replace("-","");
				//生成盘点单临时表名
				string tmpShopStocktake="##"+Guid.NewGuid().ToString().Replace("-","");
				
				//创建盘点单商品临时表
				IDataParameter[] parameters1=new IDataParameter[]{dataAccess.AddParameter("@tmpTable",DataAccess.DataType.String)};
				// Each temp table name is '##' followed by a GUID with its hyphens removed, which
				// gives concurrent saves distinct tables. Note the crossed names: the goods rows
				// go to tmpBillDetail2 and the per-colour size rows go to tmpBillDetail3.
				parameters1[0].Value=tmpBillDetail2;
				DataAccess.CommandStruct commandStruct1=new DataAccess.CommandStruct();
				commandStruct1.CommandText="pn_CreateDetailTable2";
				commandStruct1.Parameters=parameters1;
				commandStruct1.CommandType=CommandType.StoredProcedure;
				// pn_CreateDetailTable2 must run before any pn_GenericInsertGoodsTable call,
				// because those inserts write into the table it creates.
				dataAccess.ExecuteNonQuery(commandStruct1);
				//创建盘点单商品明细临时表
				IDataParameter[] parameters2=new IDataParameter[]{dataAccess.AddParameter("@tmpTable",DataAccess.DataType.String)};
				parameters2[0].Value=tmpBillDetail3;
				DataAccess.CommandStruct commandStruct2=new DataAccess.CommandStruct();
				commandStruct2.CommandText="pn_CreateDetailTable3";
				commandStruct2.Parameters=parameters2;
				commandStruct2.CommandType=CommandType.StoredProcedure;
				// pn_CreateDetailTable3 creates the table that pn_GenericInsertDetailTable later
				// fills with one comma-joined size row per colour.
				dataAccess.ExecuteNonQuery(commandStruct2);
				//创建盘点单临时表
				IDataParameter[] parameters=new IDataParameter[]{dataAccess.AddParameter("@tmpGeneric",DataAccess.DataType.String)};
				parameters[0].Value=tmpShopStocktake;
				DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
				commandStruct.CommandText="pn_CreateShopStocktakeTable";
				commandStruct.Parameters=parameters;
				commandStruct.CommandType=CommandType.StoredProcedure;
				// The header table is passed as @tmpGeneric rather than @tmpTable. The same
				// parameter name is used again for the header insert and for pn_SaveShopStocktake.
				dataAccess.ExecuteNonQuery(commandStruct);
				
				//向盘点单临时表中写入数据
				IDataParameter[] parameters3=new IDataParameter[]
					{
						dataAccess.AddParameter("@tmpGeneric",DataAccess.DataType.String),
						dataAccess.AddParameter("@billState",DataAccess.DataType.Int),
						dataAccess.AddParameter("@type",DataAccess.DataType.Int),
						dataAccess.AddParameter("@pdTimes",DataAccess.DataType.String),
						dataAccess.AddParameter("@stocktakeId",DataAccess.DataType.String),
						dataAccess.AddParameter("@manualId",DataAccess.DataType.String),
						dataAccess.AddParameter("@customerId",DataAccess.DataType.String),
						dataAccess.AddParameter("@stocktakeDate",DataAccess.DataType.DateTime),
						dataAccess.AddParameter("@remark",DataAccess.DataType.String),
						dataAccess.AddParameter("@operator",DataAccess.DataType.String),
						dataAccess.AddParameter("@inputDate",DataAccess.DataType.DateTime),
						dataAccess.AddParameter("@Posted",DataAccess.DataType.Int),
						dataAccess.AddParameter("@PostedDate",DataAccess.DataType.DateTime),
						dataAccess.AddParameter("@PostUser",DataAccess.DataType.String)
					};
				// The positions in parameters3 are fixed, so each index assigned below must match
				// the order of the AddParameter calls above. Reordering one list without the other
				// would shift every later value into the wrong parameter.
				parameters3[0].Value=tmpShopStocktake;
				parameters3[1].Value=billState;
				// Type 2 is hard-coded. The PdStock queries in this class also select only rows
				// with Type = 2, for example GetShopStocktakeDateList and the count merge.
				parameters3[2].Value=2;
				parameters3[3].Value=shopStocktake.PdTimes;
				parameters3[4].Value=shopStocktake.StocktakeId;
				parameters3[5].Value=shopStocktake.ManualId;
				parameters3[6].Value=shopStocktake.CustomerId;
				// A date equal to DateTime.MinValue is treated as "not set" and sent as DBNull.
				// The loaders below leave MinValue in these properties when the column is null or
				// cannot be parsed, so a bill loaded with empty dates saves them back as null.
				if(shopStocktake.StocktakeDate>DateTime.MinValue)
					parameters3[7].Value=shopStocktake.StocktakeDate;
				else
					parameters3[7].Value=DBNull.Value;
				// Remark and the other string fields are sent as they are; a null reference here
				// is left for DataAccess to handle.
				parameters3[8].Value=shopStocktake.Remark;
				// The UserId property is what fills the @operator parameter of the header row.
				parameters3[9].Value=shopStocktake.UserId;
				if(shopStocktake.InputDate>DateTime.MinValue)
					parameters3[10].Value=shopStocktake.InputDate;
				else
					parameters3[10].Value=DBNull.Value;
				// Posted is sent as 1 or 0 because the parameter type is Int; the loaders turn it
				// back into a bool.
				parameters3[11].Value=shopStocktake.Posted?1:0;
				if(shopStocktake.PostedDate>DateTime.MinValue)
					parameters3[12].Value=shopStocktake.PostedDate;
				else
					parameters3[12].Value=DBNull.Value;
				// PostedUser fills @PostUser; the header insert is the last step before any detail
				// rows are staged.
				parameters3[13].Value=shopStocktake.PostedUser;
				DataAccess.CommandStruct commandStruct3=new DataAccess.CommandStruct();
				commandStruct3.CommandText="pn_InsertShopStocktakeTable";
				commandStruct3.Parameters=parameters3;
				commandStruct3.CommandType=CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(commandStruct3);

				// For a delete (billState 3) no goods or size rows are staged. Only the header
				// row, carrying state 3, reaches pn_SaveShopStocktake.
				if(billState!=3)
				{
					//向商品临时表中写入数据
					foreach(BillDetail3 billDetail3 in shopStocktake.BillDetail3)
					{
						// Null entries in the goods array are skipped instead of raising an error,
						// so callers may leave gaps in BillDetail3.
						if(billDetail3==null)
						{
							continue;
						}
						// A new parameter array is built per row, because the values are assigned
						// into the parameter objects themselves and each command keeps its own
						// set.
						IDataParameter[] parameters4=new IDataParameter[]
							{
								dataAccess.AddParameter("@tmpTable",DataAccess.DataType.String),
								dataAccess.AddParameter("@saveState",DataAccess.DataType.Int),
								dataAccess.AddParameter("@autoId",DataAccess.DataType.Int),
								dataAccess.AddParameter("@billId",DataAccess.DataType.String),
								dataAccess.AddParameter("@detailId",DataAccess.DataType.String),
								dataAccess.AddParameter("@goodsId",DataAccess.DataType.String),
								dataAccess.AddParameter("@quantity",DataAccess.DataType.Int),
								dataAccess.AddParameter("@retailPrice",DataAccess.DataType.Money),
								dataAccess.AddParameter("@balancePrice",DataAccess.DataType.Money),
								dataAccess.AddParameter("@factPrice",DataAccess.DataType.Money),
								dataAccess.AddParameter("@discount",DataAccess.DataType.Money),
								dataAccess.AddParameter("@Location",DataAccess.DataType.String)			
							};
						parameters4[0].Value=tmpBillDetail2;
						// Each row carries its own save state, separate from the header state. For
						// example, a Modified bill can send Added, Modified and Deleted goods rows
						// in the same save.
						switch(billDetail3.ObjectState)
						{
							case ObjectState.Added:
								parameters4[1].Value=1;
								break;
							case ObjectState.Modified:
								parameters4[1].Value=2;
								break;
							case ObjectState.Deleted:
								parameters4[1].Value=3;
								break;
							default:
								parameters4[1].Value=0;
                                // This continue leaves the switch and moves the foreach on to the
                                // next row. A row whose state is not Added, Modified or Deleted is
                                // therefore never written to the temp table.
                                continue;
						}
						parameters4[2].Value=billDetail3.AutoId;
						// Goods rows take their bill id from the header's StocktakeId, not from
						// billDetail3.BillId, so every staged row points at the bill being saved.
						parameters4[3].Value=shopStocktake.StocktakeId;
						parameters4[4].Value=billDetail3.DetailId;
						parameters4[5].Value=billDetail3.GoodsId;
						// Number is sent as @quantity. RetailPrice, BalancePrice, FactPrice and
						// Discount follow as Money values, and Location closes the row.
						parameters4[6].Value=billDetail3.Number;
						parameters4[7].Value=billDetail3.RetailPrice;
						parameters4[8].Value=billDetail3.BalancePrice;
						parameters4[9].Value=billDetail3.FactPrice;
						parameters4[10].Value=billDetail3.Discount;
						parameters4[11].Value=billDetail3.Location;			
						DataAccess.CommandStruct commandStruct4=new DataAccess.CommandStruct();
						commandStruct4.CommandText="pn_GenericInsertGoodsTable";
						commandStruct4.CommandType=CommandType.StoredProcedure;
						commandStruct4.Parameters=parameters4;
						// Each goods row is inserted into tmpBillDetail2 by its own procedure
						// call, so a bill with n live goods rows makes n round trips.
						dataAccess.ExecuteNonQuery(commandStruct4);
					}
				}

				// Size rows follow the goods rows. Both sets must be in their temp tables before
				// pn_SaveShopStocktake reads them.
				if(billState!=3)
				{
					//向商品明细临时表中写入数据
					foreach(BillDetail2 billDetail2 in shopStocktake.BillDetail2)
					{
						// Null entries in BillDetail2 are skipped in the same way as in the goods
						// loop.
						if(billDetail2==null)
						{
							continue;
						}
						IDataParameter[] parameters4=new IDataParameter[]
							{
								dataAccess.AddParameter("@tmpTable",DataAccess.DataType.String),
								dataAccess.AddParameter("@saveState",DataAccess.DataType.Int),
								dataAccess.AddParameter("@autoId",DataAccess.DataType.Int),
								dataAccess.AddParameter("@detailId",DataAccess.DataType.String),
								dataAccess.AddParameter("@colorId",DataAccess.DataType.String),
								dataAccess.AddParameter("@goodsLong",DataAccess.DataType.String),
								dataAccess.AddParameter("@numbers",DataAccess.DataType.String)
							};
						// Size rows go to tmpBillDetail3 and carry no bill id. The only link
						// fields sent are AutoId and DetailId.
						parameters4[0].Value=tmpBillDetail3;
						switch(billDetail2.ObjectState)
						{
							case ObjectState.Added:
								parameters4[1].Value=1;
								break;
							case ObjectState.Modified:
								parameters4[1].Value=2;
								break;
							case ObjectState.Deleted:
								parameters4[1].Value=3;
								break;
							default:
								parameters4[1].Value=0;
                                // As in the goods loop, continue drops rows whose state is outside
                                // Added, Modified and Deleted.
                                continue;
						}
						// AutoId is sent for every state, including Added, so the procedure
						// receives whatever value the object currently holds.
						parameters4[2].Value=billDetail2.AutoId;
						parameters4[3].Value=billDetail2.DetailId;
						parameters4[4].Value=billDetail2.ColorId;
						parameters4[5].Value=billDetail2.GoodsLong;
						//处理数量为字符串
						string sNumber="";
						// SizeNumber is flattened into one comma-separated string. For {2,0,5} the
						// loop builds ",2,0,5", and Substring(1) removes the leading comma to give
						// "2,0,5". An empty array leaves the string empty, and it is sent as ""
						// rather than null. GetShopStocktakeContainsDetail builds this array back
						// from the S1..Sn columns.
						for(int i=0;i<billDetail2.SizeNumber.Length;i++)
						{
							sNumber+=","+billDetail2.SizeNumber[i].ToString();
						}
						if(!sNumber.Equals("")) sNumber=sNumber.Substring(1);
						parameters4[6].Value=sNumber;
						DataAccess.CommandStruct commandStruct4=new DataAccess.CommandStruct();
						// pn_GenericInsertDetailTable receives the joined string in @numbers; the
						// split back into size columns happens on the database side.
						commandStruct4.CommandText="pn_GenericInsertDetailTable";
						commandStruct4.CommandType=CommandType.StoredProcedure;
						commandStruct4.Parameters=parameters4;
						dataAccess.ExecuteNonQuery(commandStruct4);
					}
				}
				
				// dataParameter keeps a reference to the @maxBillId output parameter so that its
				// value can be read after the command has run.
				IDataParameter dataParameter=null;
				//向持久层保存盘点单
				IDataParameter[] parameters5=new IDataParameter[]
					{
						dataAccess.AddParameter("@billState",DataAccess.DataType.Int),
						dataAccess.AddParameter("@type",DataAccess.DataType.Int),
						dataAccess.AddParameter("@tmpGeneric",DataAccess.DataType.String),
						dataAccess.AddParameter("@tmpTable2",DataAccess.DataType.String),
						dataAccess.AddParameter("@tmpTable3",DataAccess.DataType.String),
						dataAccess.AddParameter("@maxBillId",DataAccess.DataType.String,20),
						dataAccess.AddParameter("@OverWrite",DataAccess.DataType.Int)
					};
				// pn_SaveShopStocktake gets the state and type 2, plus the header table as
				// @tmpGeneric, the goods table as @tmpTable2 and the size table as @tmpTable3,
				// matching how they were filled above.
				parameters5[0].Value=billState;
				parameters5[1].Value=2;
				parameters5[2].Value=tmpShopStocktake;
				parameters5[3].Value=tmpBillDetail2;
				parameters5[4].Value=tmpBillDetail3;
				// @maxBillId is declared with length 20 and marked as output. After the call it
				// holds the bill number reported by the procedure.
				parameters5[5].Direction=ParameterDirection.Output;
				dataParameter=parameters5[5];
				// overwrite is sent as 1 or 0. Only pn_SaveShopStocktake gives the flag meaning.
				parameters5[6].Value=overwrite?1:0;
				
				DataAccess.CommandStruct commandStruct5=new DataAccess.CommandStruct();
				commandStruct5.CommandText="pn_SaveShopStocktake";
				commandStruct5.Parameters=parameters5;
				commandStruct5.CommandType=CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(commandStruct5);
				// A deleted bill returns the id it was deleted under. Otherwise the output value
				// is returned, and a DBNull output becomes an empty string through ToString.
				if(billState==3) return shopStocktake.StocktakeId;
				return dataParameter.Value.ToString();
			}
			catch
			{
				// The bare throw keeps the original stack trace; the cleanup is done by the
				// finally block below.
				throw;
			}
			finally
			{
				// Close runs after both success and failure. ManualConnection is reset after it,
				// so the instance is not left in manual mode.
				dataAccess.Close();
				dataAccess.ManualConnection=false;
			}
		}

		/// <summary>
		/// 转义拼入SQL字符串常量中的值
		/// </summary>
		/// <param name="value">原始值</param>
		/// <returns>单引号已转义的值</returns>
		private static string EscapeSqlValue(string value)
		{
			// Doubles every single quote, so the value can sit inside a SQL string literal: o'k
			// becomes o''k. Null is returned as null, and the C# concatenations that use the
			// result then treat it as an empty string.
			if(value==null)
				return null;
			return value.Replace("'","''");
		}

		/// <summary>
		/// 格式化查询条件
        /// </summary>
        /// <param name="filter">条件实体类</param>
        /// <returns>查询条件字符串</returns>
        private string ParseFilter(ShopStocktakeFilter filter)
        {
            // ParseFilter builds zero or more SQL clauses, each starting with " AND ", so an empty
            // filter gives an empty string. The result is passed as @filter to
            // pn_GetShopStocktakeList. Text values go through EscapeSqlValue, dates are written as
            // quoted 'yyyy-MM-dd' literals, and references such as z.customerId assume that the
            // receiving query aliases its table as z.
            string FuzzyA = " like '%";
            string FuzzyB = "%'";
            string Equal = "=";
            string MoreThan = ">";
            string LessThan = "<";
            string Separator = "'";
            string result = "";
            // IsEditRight chooses which rights table is checked: RightCustEdit when true,
            // RightCust otherwise. The agent lookup further down receives the same flag.
            string rightTable = "RightCust";
            if (filter.IsEditRight)
                rightTable = "RightCustEdit";
            if (!string.IsNullOrEmpty(filter.UserNo))
            {
                // With a UserNo set, a bill passes when that user has a rights row for the bill's
                // customer, or any rights row whose Customer_id is the literal '全部'. The second
                // EXISTS does not depend on the bill, so such a row lets every bill through for
                // that user.
                result += " AND (EXISTS (SELECT * FROM " + rightTable + " WHERE Customer_id=z.customerId AND UserNo='" + EscapeSqlValue(filter.UserNo) + "') OR EXISTS (SELECT * FROM " + rightTable + " WHERE Customer_id='全部' AND UserNo='" + EscapeSqlValue(filter.UserNo) + "'))";
            }
            // Most text fields use like '%value%', so StocktakeId "A1" matches any id containing
            // "A1". The shop filter on customerId uses an exact = comparison instead.
            if (filter.StocktakeId != null && !filter.StocktakeId.Equals("")) //盘点单号
                result += " AND StocktakeId" + FuzzyA + EscapeSqlValue(filter.StocktakeId) + FuzzyB;
            if (filter.Shop != null && !filter.Shop.Equals(""))               //渠道
                result += " AND customerId='" + EscapeSqlValue(filter.Shop) + "'";
            if (filter.ShopAbbrev != null && !filter.ShopAbbrev.Equals(""))
                result += " AND customerAbbrev" + FuzzyA + EscapeSqlValue(filter.ShopAbbrev) + FuzzyB;
            // The date bounds are inclusive and carry only the day. A BeginDate is written as
            // 'yyyy-MM-dd', so the comparison is against midnight of that day. EndDate likewise
            // compares against midnight of its day. A MinValue date means the bound is unset and
            // is skipped.
            if (filter.BeginDate > DateTime.MinValue)                         //起始日期
                result += " AND StocktakeDate" + MoreThan + Equal + Separator + filter.BeginDate.ToString("yyyy-MM-dd") + Separator;
            if (filter.EndDate > DateTime.MinValue)                           //截至日期
                result += " AND StocktakeDate" + LessThan + Equal + Separator + filter.EndDate.ToString("yyyy-MM-dd") + Separator;
            // Maker id and name are matched with like against userId and userName. Remark uses the
            // same pattern.
            if (filter.MakerId != null && !filter.MakerId.Equals(""))               //制单人id
                result += " AND userId" + FuzzyA + EscapeSqlValue(filter.MakerId) + FuzzyB;
            if (filter.MakerName != null && !filter.MakerName.Equals(""))         //制单人名称
                result += " AND userName" + FuzzyA + EscapeSqlValue(filter.MakerName) + FuzzyB;
            if (filter.Remark != null && !filter.Remark.Equals(""))           //备注
                result += " AND remark" + FuzzyA + EscapeSqlValue(filter.Remark) + FuzzyB;
            // PostState.Posted adds posted=1 and Unposted adds posted<>1. Any other value adds
            // nothing, so both posted and unposted bills are returned.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    result += " AND posted=1";
                    break;
                case PostState.Unposted:
                    result += " AND posted<>1";
                    break;
            }
            // PdTimes is matched with like, so a value such as '一盘' also matches any longer text
            // that contains it.
            if (filter.PdTimes != null && !filter.PdTimes.Equals(""))               //盘点次数
                result += " AND pdTimes" + FuzzyA + EscapeSqlValue(filter.PdTimes) + FuzzyB;
            // The posted-date and input-date ranges follow the same inclusive, day-only form as
            // the stocktake date range.
            if (filter.BeginPostedDate > DateTime.MinValue)                   //起始过账日期
                result += " AND postedDate" + MoreThan + Equal + Separator + filter.BeginPostedDate.ToString("yyyy-MM-dd") + Separator;
            if (filter.EndPostedDate > DateTime.MinValue)                     //截至日期
                result += " AND postedDate" + LessThan + Equal + Separator + filter.EndPostedDate.ToString("yyyy-MM-dd") + Separator;
            if (filter.BeginInputDate > DateTime.MinValue)                   //起始录入日期
                result += " AND inputDate" + MoreThan + Equal + Separator + filter.BeginInputDate.ToString("yyyy-MM-dd") + Separator;
            if (filter.EndInputDate > DateTime.MinValue)                     //截至日期
                result += " AND inputDate" + LessThan + Equal + Separator + filter.EndInputDate.ToString("yyyy-MM-dd") + Separator;
            // Poster id, poster name and manual id are matched with like on postedUser,
            // postedUserName and manualId.
            if (filter.PostedUser != null && !filter.PostedUser.Equals(""))               //过账人id
                result += " AND postedUser" + FuzzyA + EscapeSqlValue(filter.PostedUser) + FuzzyB;
            if (filter.PostedUserName != null && !filter.PostedUserName.Equals(""))         //过账人名称
                result += " AND postedUserName" + FuzzyA + EscapeSqlValue(filter.PostedUserName) + FuzzyB;
            if (filter.ManualId != null && !filter.ManualId.Equals(""))         //手工单号
                result += " AND manualId" + FuzzyA + EscapeSqlValue(filter.ManualId) + FuzzyB;
            if (!string.IsNullOrEmpty(filter.GoodsNo))          //商品编码
            {
                // GoodsNo uses the same like '%value%' pattern on a Goods_No column.
                result += " AND Goods_No" + FuzzyA + EscapeSqlValue(filter.GoodsNo) + FuzzyB;
            }
            // For agents, the permitted shops come from CustomerBusiness.Find. It receives a
            // one-table DataSet of ID/Data rows: "__UserNo" with the user, "IsAgent" with "1", and
            // "IsEditRight" with "1" or "0".
            if (filter.IsAgent)
            {
                DataSet ds = new DataSet();
                DataTable dtProperties = new DataTable();
                dtProperties.Columns.Add("ID", typeof(string));
                dtProperties.Columns.Add("Data", typeof(string));
                dtProperties.Rows.Add(new Object[] { "__UserNo", filter.UserNo });
                dtProperties.Rows.Add(new Object[] { "IsAgent", "1" });
                dtProperties.Rows.Add(new Object[] { "IsEditRight", filter.IsEditRight ? "1" : "0" });
                ds.Tables.Add(dtProperties);

                // Only the first returned table is read, and the Customer_ID column of each row
                // gives one permitted shop.
                DataTable dtAgentCustomer = LorsaTix.CustomerBusiness.Find(ds).Tables[0];
                string customers = "";
                foreach (DataRow dr in dtAgentCustomer.Rows)
                {
                    // Builds a quoted list of shop ids. For shops A and B the loop gives
                    // ",'A','B'", and Remove(0,1) strips the leading comma to leave "'A','B'" for
                    // the IN list. Each id is escaped before it is quoted.
                    customers += ",'" + EscapeSqlValue(dr["Customer_ID"].ToString()) + "'";
                }
                if (customers.Length > 0)
                {
                    customers = customers.Remove(0, 1);
                    result += " AND z.CustomerID IN (" + customers + ")";
                }
                else
                {
                    // With no permitted shops, "1 = 2" is always false. The query then returns no
                    // bills, rather than dropping the agent restriction.
                    result += " AND 1 = 2";
                }
            }
            // The clauses are joined in a fixed order, which does not change the meaning because
            // every clause is AND-ed.
            return result;
		}

		/// <summary>
		/// 根据查询条件查询盘点单主实体
		/// </summary>
        /// <param name="filter">条件实体类</param>
        /// <returns>盘点单主数组</returns>
		public ShopStocktake[] GetShopStocktakeList(LorsaTix.Filter.ShopStocktakeFilter filter)
		{		
			// The method starts with an empty array, so a query with no rows returns a zero-length
			// array rather than null.
			ShopStocktake[] shopStocktakes=new LorsaTix.Base.ShopStocktake[]{};
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[]
			{
				dataAccess.AddParameter("@filter",DataAccess.DataType.String)
			};
			// The whole filter is built as SQL text and sent as a single string parameter.
			parameters[0].Value=ParseFilter(filter);
			
			DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
			commandStruct.CommandText="pn_GetShopStocktakeList";
			commandStruct.CommandType=CommandType.StoredProcedure;
			commandStruct.Parameters=parameters;
			// When IoLogDB is on, the procedure call and filter.ToString() are written to the log
			// before the query runs.
			if(GlobalResource.IoLogDB)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetShopStocktakeList(ShopStocktakeFilter:"+filter.ToString()+")。");
			DataTable dataTable=dataAccess.ExecuteQueryDataTable(commandStruct);
			// Each row becomes a ShopStocktake with header fields only. The detail arrays are not
			// filled here; GetShopStocktakeContainsDetail does that for one bill.
			if(dataTable.Rows.Count>=1)
			{
				shopStocktakes=new ShopStocktake[dataTable.Rows.Count];
				for(int index=0;index<dataTable.Rows.Count;index++)
				{				
					shopStocktakes[index]=new ShopStocktake();
					// String columns are read with ToString, so a DBNull column becomes an empty
					// string, not null.
					shopStocktakes[index].StocktakeId=dataTable.Rows[index]["StocktakeId"].ToString();
					// Dates are read by parsing the column's text. If TryParse fails it sets the
					// out value to DateTime.MinValue, which the save path treats as "not set".
					if(dataTable.Rows[index]["StocktakeDate"]!=System.DBNull.Value)
					{
						DateTime stocktakeDate=shopStocktakes[index].StocktakeDate;
						DateTime.TryParse(dataTable.Rows[index]["StocktakeDate"].ToString(),out stocktakeDate);
						shopStocktakes[index].StocktakeDate=stocktakeDate;
					}
					shopStocktakes[index].CustomerId=dataTable.Rows[index]["customerId"].ToString();
					shopStocktakes[index].PdTimes=dataTable.Rows[index]["PdTimes"].ToString();
					shopStocktakes[index].UserId=dataTable.Rows[index]["userId"].ToString();
					shopStocktakes[index].Remark=dataTable.Rows[index]["remark"].ToString();
					// Posted is false when the column is null. Otherwise the text is parsed with
					// bool.Parse, which accepts "True" and "False".
					shopStocktakes[index].Posted=dataTable.Rows[index]["posted"]!=System.DBNull.Value&&bool.Parse(dataTable.Rows[index]["posted"].ToString());
					// The null check uses "postedDate" while the read uses "PostedDate". DataRow
					// lookup by column name falls back to a case-insensitive match, so both reach
					// the same column. The same applies to inputDate and InputDate below.
					if(dataTable.Rows[index]["postedDate"]!=System.DBNull.Value)
					{
						DateTime postedDate=shopStocktakes[index].PostedDate;
						DateTime.TryParse(dataTable.Rows[index]["PostedDate"].ToString(),out postedDate);
						shopStocktakes[index].PostedDate=postedDate;
					}
					shopStocktakes[index].PostedUser=dataTable.Rows[index]["postedUser"].ToString();
					if(dataTable.Rows[index]["inputDate"]!=System.DBNull.Value)
					{
						DateTime inputDate=shopStocktakes[index].InputDate;
						DateTime.TryParse(dataTable.Rows[index]["InputDate"].ToString(),out inputDate);
						shopStocktakes[index].InputDate=inputDate;
					}
					// ManualId, UserName, CustomerAbbrev and PostedUserName are display fields;
					// customerAbbrev is the abbreviation column of the list query.
					shopStocktakes[index].ManualId=dataTable.Rows[index]["manualId"].ToString();
					shopStocktakes[index].UserName=dataTable.Rows[index]["userName"].ToString();
					shopStocktakes[index].CustomerAbbrev=dataTable.Rows[index]["customerAbbrev"].ToString();
					shopStocktakes[index].PostedUserName=dataTable.Rows[index]["postedUserName"].ToString();
				}
			}
			// The success entry is logged only after every row has been mapped; a parse exception
			// above ends the method without it.
			if(GlobalResource.IoLogBusinessMethod)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"成功执行GetShopStocktakeList(filter:"+filter+")。");
			return shopStocktakes;
		}

		/// <summary>
		/// 获得盘点单实体
		/// </summary>
		/// <param name="stocktakeId">盘点单号</param>
		/// <returns>盘点单主实体及相关联的明细数组</returns>
		public ShopStocktake GetShopStocktakeContainsDetail(string stocktakeId)
		{
			// shopStocktake stays null when the header table has no rows.
			ShopStocktake shopStocktake=null;
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[]
			{
				dataAccess.AddParameter("@StocktakeId",DataAccess.DataType.String)
			};
			parameters[0].Value=stocktakeId;
			DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
			commandStruct.CommandText="pn_GetShopStocktakeContainsDetail";
			commandStruct.CommandType=CommandType.StoredProcedure;
			commandStruct.Parameters=parameters;
			if(GlobalResource.IoLogDB)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetShopStocktakeContainsDetail(@stocktakeId:"+stocktakeId+")。");
			// The procedure's tables are read by position: 0 is the header, 1 the goods rows and 2
			// the per-colour size rows. The index lookups below depend on this order.
			DataSet dataSet=dataAccess.ExecuteQueryDataSet(commandStruct);

			//处理盘点单主表
			DataTable dataTable=dataSet.Tables[0];
			if(dataTable.Rows.Count>=1)
			{
				shopStocktake=new ShopStocktake();				
				// The header fields are mapped the same way as in GetShopStocktakeList: ToString
				// for text, and TryParse for dates only when the column is not null.
				shopStocktake.StocktakeId=dataTable.Rows[0]["stocktakeId"].ToString();
				if(dataTable.Rows[0]["stocktakeDate"]!=System.DBNull.Value)
				{
					DateTime stocktakeDate=shopStocktake.StocktakeDate;
					DateTime.TryParse(dataTable.Rows[0]["StocktakeDate"].ToString(),out stocktakeDate);
					shopStocktake.StocktakeDate=stocktakeDate;
				}
				shopStocktake.CustomerId=dataTable.Rows[0]["customerId"].ToString();
				shopStocktake.PdTimes=dataTable.Rows[0]["pdTimes"].ToString();
				shopStocktake.UserId=dataTable.Rows[0]["userId"].ToString();
				shopStocktake.Remark=dataTable.Rows[0]["remark"].ToString();
				// Posted falls back to false for a null column, as in the list query.
				shopStocktake.Posted=dataTable.Rows[0]["posted"]!=System.DBNull.Value&&bool.Parse(dataTable.Rows[0]["posted"].ToString());
				if(dataTable.Rows[0]["postedDate"]!=System.DBNull.Value)
				{
					DateTime postedDate=shopStocktake.PostedDate;
					DateTime.TryParse(dataTable.Rows[0]["PostedDate"].ToString(),out postedDate);
					shopStocktake.PostedDate=postedDate;
				}
				shopStocktake.PostedUser=dataTable.Rows[0]["postedUser"].ToString();
				if(dataTable.Rows[0]["inputDate"]!=System.DBNull.Value)
				{
					DateTime inputDate=shopStocktake.InputDate;
					DateTime.TryParse(dataTable.Rows[0]["InputDate"].ToString(),out inputDate);
					shopStocktake.InputDate=inputDate;
				}
				shopStocktake.ManualId=dataTable.Rows[0]["manualId"].ToString();
				shopStocktake.UserName=dataTable.Rows[0]["userName"].ToString();
				// The abbreviation column here is "abbrev", whereas the list query reads
				// "customerAbbrev".
				shopStocktake.CustomerAbbrev=dataTable.Rows[0]["abbrev"].ToString();
				shopStocktake.PostedUserName=dataTable.Rows[0]["postedUserName"].ToString();
				// The JiZhang columns are read only when the result set contains them. When a
				// column is absent, its property keeps its default.
				if (dataTable.Columns.Contains("JiZhang"))
				{
					shopStocktake.JiZhang = dataTable.Rows[0]["JiZhang"] != System.DBNull.Value && bool.Parse(dataTable.Rows[0]["JiZhang"].ToString());
				}
				if (dataTable.Columns.Contains("JiZhangOperator"))
				{
					Object jizhangoperator = dataTable.Rows[0]["JiZhangOperator"];
					// JiZhangOperator is assigned only for a value that is neither DBNull nor
					// null; otherwise the property keeps its default.
					if (jizhangoperator != System.DBNull.Value && jizhangoperator != null)
					{
						shopStocktake.JiZhangOperator = jizhangoperator.ToString();
					}
				}
				if (dataTable.Columns.Contains("JiZhangDate"))
				{
					// JiZhangDate is parsed like the other dates, so an unparsable value becomes
					// DateTime.MinValue.
					if (dataTable.Rows[0]["JiZhangDate"] != System.DBNull.Value)
					{
						DateTime jiZhangDate = shopStocktake.JiZhangDate;
						DateTime.TryParse(dataTable.Rows[0]["JiZhangDate"].ToString(), out jiZhangDate);
						shopStocktake.JiZhangDate = jiZhangDate;
					}
				}

			}
			//处理盘点单商品表
			DataTable dataTable3=dataSet.Tables[1];
			// Goods rows become BillDetail3 objects. Their BillId comes from the stocktakeId
			// argument rather than from a column.
			if(dataTable3.Rows.Count>=1)
			{
				shopStocktake.BillDetail3=new BillDetail3[dataTable3.Rows.Count];
				for(int index=0;index<dataTable3.Rows.Count;index++)
				{
					shopStocktake.BillDetail3[index]=new BillDetail3();
					shopStocktake.BillDetail3[index].BillId=stocktakeId;
					// size_class is copied as text; only the unitPrice and number columns below
					// are parsed into numbers.
					shopStocktake.BillDetail3[index].SizeClass=dataTable3.Rows[index]["size_class"].ToString();
					shopStocktake.BillDetail3[index].BillId=stocktakeId;
					shopStocktake.BillDetail3[index].DetailId=dataTable3.Rows[index]["detailId"].ToString();
					shopStocktake.BillDetail3[index].GoodsId=dataTable3.Rows[index]["goodsId"].ToString();
					shopStocktake.BillDetail3[index].GoodsName=dataTable3.Rows[index]["goodsName"].ToString();
					// unitPrice and number are parsed from text only when they are not null. A
					// null leaves the property's default.
					if(dataTable3.Rows[index]["unitPrice"]!=System.DBNull.Value)
						shopStocktake.BillDetail3[index].UnitPrice=decimal.Parse(dataTable3.Rows[index]["unitPrice"].ToString());
					if(dataTable3.Rows[index]["number"]!=System.DBNull.Value)
						shopStocktake.BillDetail3[index].Number=int.Parse(dataTable3.Rows[index]["number"].ToString());
                    // Location, Pattern and Item are copied only when they hold a value, so the
                    // object's default stays otherwise.
                    if (dataTable3.Rows[index]["Location"] != System.DBNull.Value && dataTable3.Rows[index]["Location"] != null)
                        shopStocktake.BillDetail3[index].Location = dataTable3.Rows[index]["Location"].ToString();
                    if (dataTable3.Rows[index]["Pattern"] != System.DBNull.Value && dataTable3.Rows[index]["Pattern"] != null)
                        shopStocktake.BillDetail3[index].Pattern = dataTable3.Rows[index]["Pattern"].ToString();
                    if (dataTable3.Rows[index]["Item"] != System.DBNull.Value && dataTable3.Rows[index]["Item"] != null)
                        shopStocktake.BillDetail3[index].Item = dataTable3.Rows[index]["Item"].ToString();
				}
			}
            //处理盘点单商品明细表
			DataTable dataTable2=dataSet.Tables[2];
			// GetMaxSizeCount gives the number of S columns to read. Every size row gets an array
			// of exactly this length, whatever the goods' own size class.
			int maxSizeCount=new GenericBusiness().GetMaxSizeCount();
			if(dataTable2.Rows.Count>=1)
			{
				shopStocktake.BillDetail2=new BillDetail2[dataTable2.Rows.Count];
				for(int index=0;index<dataTable2.Rows.Count;index++)
				{				
					shopStocktake.BillDetail2[index]=new BillDetail2();
					// autoId is parsed only when present; a null keeps the BillDetail2 default.
					if(dataTable2.Rows[index]["autoId"]!=DBNull.Value)
						shopStocktake.BillDetail2[index].AutoId=int.Parse(dataTable2.Rows[index]["autoId"].ToString());
					// As with the goods rows, BillId comes from the argument, while DetailId links
					// the size row to its goods row.
					shopStocktake.BillDetail2[index].BillId=stocktakeId;
					shopStocktake.BillDetail2[index].DetailId=dataTable2.Rows[index]["detailId"].ToString();
					shopStocktake.BillDetail2[index].GoodsId=dataTable2.Rows[index]["goodsId"].ToString();
					shopStocktake.BillDetail2[index].GoodsName=dataTable2.Rows[index]["goodsName"].ToString();
					shopStocktake.BillDetail2[index].ColorId=dataTable2.Rows[index]["colorId"].ToString();
					shopStocktake.BillDetail2[index].ColorName=dataTable2.Rows[index]["colorName"].ToString();
					shopStocktake.BillDetail2[index].GoodsLong=dataTable2.Rows[index]["goodsLong"].ToString();
					// Columns S1..Sn fill SizeNumber[0..n-1]. With a size count of 3, S1 goes to
					// index 0 and S3 to index 2. A null size column leaves 0 in its slot, which
					// SaveShopStocktake later sends as "0" in the joined string.
					shopStocktake.BillDetail2[index].SizeNumber=new int[maxSizeCount];
					for(int j=1;j<=maxSizeCount;j++)
					{
						if(dataTable2.Rows[index]["S"+j.ToString()]!=DBNull.Value)
							shopStocktake.BillDetail2[index].SizeNumber[j-1]=int.Parse(dataTable2.Rows[index]["S"+j.ToString()].ToString());
					}
				}
			}
			// The success log names the procedure, not the method, in its message.
			if(GlobalResource.IoLogBusinessMethod)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"成功执行pn_GetShopStocktakeContainsDetail(stocktakeId:"+stocktakeId+")。");
			return shopStocktake;
		}

		/// <summary>
		/// 过账盘点单
		/// </summary>
		/// <param name="billId">盘点单号</param>
		/// <param name="postedUser">过账人</param>
		/// <param name="posted">过账或反过账</param>
		public void PostedShopStocktake(string billId,string postedUser,bool posted)
		{			
			// Unlike the save path, this method opens its own connection and begins an explicit
			// transaction on it. The posting procedure therefore commits or rolls back as one
			// unit.
			DataAccess dataAccess=new DataAccess();
			// tranStarted guards the rollback: if opening the connection or BeginTransaction
			// throws, there is no transaction to roll back.
			bool tranStarted=false;
			IDbTransaction dbTransaction=null;
			try
			{
				
                // ManualConnection is set first, then a new connection is created, assigned and
                // opened by hand, because BeginTransaction needs an open connection.
                dataAccess.ManualConnection = true;
                dataAccess.Connection = dataAccess.NewConnection();
                dataAccess.Connection.Open();
				dbTransaction=dataAccess.Connection.BeginTransaction();
				tranStarted=true;
					
					
				IDataParameter[] parameters=new IDataParameter[]
				{
					dataAccess.AddParameter("@billId",DataAccess.DataType.String),
					dataAccess.AddParameter("@postedUser",DataAccess.DataType.String),
					dataAccess.AddParameter("@posted",DataAccess.DataType.Int)
				};
				parameters[0].Value=billId;
				parameters[1].Value=postedUser;
				// Posting sends 1 and unposting sends -1, not 0, to pn_PostedShopStocktake.
				parameters[2].Value=posted?1:-1;
				
				DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
				commandStruct.CommandText="pn_PostedShopStocktake";
				commandStruct.CommandType=CommandType.StoredProcedure;
				commandStruct.Parameters=parameters;
                // NewCommand binds the command to this connection and transaction, so the
                // procedure's work is inside the transaction that Commit finishes.
                dataAccess.NewCommand(commandStruct, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                dbTransaction.Commit();
			}
            catch (Exception ex)
			{
				// The rollback runs before the exception is rethrown, and the finally block still
				// closes the connection afterwards.
				if(tranStarted)
					dbTransaction.Rollback();
				throw ex;
			}
			finally
			{
				// The connection is closed on both paths and ManualConnection is reset, as in the
				// other methods that set it.
				dataAccess.Close();
				dataAccess.ManualConnection=false;
			}
        }

		/// <summary>
		/// 根据盘点单号和订货性质，获取盘点单用于调码显示统计的数据集
		/// </summary>
		/// <param name="billId">盘点单号</param>
		/// <param name="orderType">订货性质</param>
		/// <returns>包含盘点单用于调码显示统计的数据集</returns>
		public DataSet GetShopStocktakeForMergSizeQuantity(string billId,OrderType orderType)
		{
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[]
			{
				dataAccess.AddParameter("@billId",DataAccess.DataType.String),
				dataAccess.AddParameter("@orderType",DataAccess.DataType.String)
			};
			parameters[0].Value=billId;
			// OrderType.NONE is sent as DBNull, meaning no order-type restriction is passed. Any
			// other value is sent as its enum name, as produced by ToString.
			if(orderType!=OrderType.NONE)
				parameters[1].Value=orderType.ToString();
			else
				parameters[1].Value=DBNull.Value;
	
			DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
			commandStruct.CommandText="pn_GetPdStockForMergSizeQuantity";
			commandStruct.CommandType=CommandType.StoredProcedure;
			commandStruct.Parameters=parameters;
			// The log message carries the bill number and the order type name.
			if(GlobalResource.IoLogDB)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetPdStockForMergSizeQuantity(@billId:"+billId+",@orderType:"+orderType.ToString()+")。");
			// The procedure must return at least thirteen tables in the order named below. If
			// there are fewer, the Tables indexer throws before any relation is added.
			DataSet dataSet=dataAccess.ExecuteQueryDataSet(commandStruct);
			// The tables are renamed so that the relations below, and the callers, can address
			// them by name instead of by position.
			dataSet.Tables[0].TableName="PdStock";
			dataSet.Tables[1].TableName="PdStockGoods";
			dataSet.Tables[2].TableName="PdStockDetail";
			dataSet.Tables[3].TableName="Goods";
			dataSet.Tables[4].TableName="DictBrand";
			dataSet.Tables[5].TableName="DictCategory";
			dataSet.Tables[6].TableName="DictRange";
			dataSet.Tables[7].TableName="DictPattern";
			dataSet.Tables[8].TableName="DictYear";
			dataSet.Tables[9].TableName="DictSeason";
			dataSet.Tables[10].TableName="DictItem";
			dataSet.Tables[11].TableName="DictAuthorisation";
			dataSet.Tables[12].TableName="DictGoodsName";
			// With parent and child columns, DataRelationCollection.Add also creates a unique
			// constraint on the parent column and a foreign key on the child column. Duplicate
			// parent keys, or child keys with no parent row, make the call throw. The relations
			// link the bill to its goods and detail rows, goods lines to detail rows, and Goods to
			// both.
			dataSet.Relations.Add("PdStock_PdStockDetail",dataSet.Tables["PdStock"].Columns["PdStockId"],dataSet.Tables["PdStockDetail"].Columns["PdStockId"]);
			dataSet.Relations.Add("PdStock_PdStockGoods",dataSet.Tables["PdStock"].Columns["PdStockId"],dataSet.Tables["PdStockGoods"].Columns["PdStockId"]);
			dataSet.Relations.Add("PdStockGoods_PdStockDetail",dataSet.Tables["PdStockGoods"].Columns["PdStockGoodsId"],dataSet.Tables["PdStockDetail"].Columns["PdStockGoodsId"]);
			dataSet.Relations.Add("Goods_PdStockGoods",dataSet.Tables["Goods"].Columns["Goods_No"],dataSet.Tables["PdStockGoods"].Columns["Goods_No"]);
			dataSet.Relations.Add("Goods_PdStockDetail",dataSet.Tables["Goods"].Columns["Goods_No"],dataSet.Tables["PdStockDetail"].Columns["Goods_No"]);
			// Each dictionary table becomes a parent of Goods through its key column. Every
			// non-null Goods value in those columns must therefore appear in the matching
			// dictionary table.
			dataSet.Relations.Add("DictBrand_Goods",dataSet.Tables["DictBrand"].Columns["Brand"],dataSet.Tables["Goods"].Columns["Brand"]);
			dataSet.Relations.Add("DictCategory_Goods",dataSet.Tables["DictCategory"].Columns["Category"],dataSet.Tables["Goods"].Columns["Category"]);
			dataSet.Relations.Add("DictRange_Goods",dataSet.Tables["DictRange"].Columns["Range"],dataSet.Tables["Goods"].Columns["Range"]);
			dataSet.Relations.Add("DictPattern_Goods",dataSet.Tables["DictPattern"].Columns["Pattern"],dataSet.Tables["Goods"].Columns["Pattern"]);
			dataSet.Relations.Add("DictYear_Goods",dataSet.Tables["DictYear"].Columns["Year"],dataSet.Tables["Goods"].Columns["Year"]);
			dataSet.Relations.Add("DictSeason_Goods",dataSet.Tables["DictSeason"].Columns["Season"],dataSet.Tables["Goods"].Columns["Season"]);
			dataSet.Relations.Add("DictItem_Goods",dataSet.Tables["DictItem"].Columns["Item"],dataSet.Tables["Goods"].Columns["Item"]);
			dataSet.Relations.Add("DictAuthorisation_Goods",dataSet.Tables["DictAuthorisation"].Columns["Authorisation"],dataSet.Tables["Goods"].Columns["Authorisation"]);
			dataSet.Relations.Add("DictGoodsName_Goods",dataSet.Tables["DictGoodsName"].Columns["goods_name"],dataSet.Tables["Goods"].Columns["goods_name"]);
			// The method logs only after all relations have been added successfully.
			if(GlobalResource.IoLogBusinessMethod)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"成功执行GetShopStocktakeForMergSizeQuantity(billId:"+billId+",orderType:"+orderType.ToString()+")。");
			return dataSet;
		}

		/// <summary>
		/// 获取盘点单横排显示统计的数据集
		/// </summary>
		/// <param name="billId">盘点单号</param>
		/// <param name="orderType">订货性质</param>
		/// <returns>包含盘点单横排显示统计的数据集</returns>
		public DataSet GetShopStocktakeForSizeHorizontal(string billId,OrderType orderType)
		{
			// The horizontal layout is read from a different procedure and returns five tables:
			// bill, goods lines, detail rows, size classes and goods. Nothing is logged on this
			// path.
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[]
			{
				dataAccess.AddParameter("@billId",DataAccess.DataType.String),
				dataAccess.AddParameter("@orderType",DataAccess.DataType.String)
			};
			parameters[0].Value=billId;
			// The same NONE-to-DBNull rule as the merged-size query applies to the order type.
			if(orderType!=OrderType.NONE)
				parameters[1].Value=orderType.ToString();
			else
				parameters[1].Value=DBNull.Value;
	
			DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
			commandStruct.CommandText="pn_GetStocktakeForSizeHorizontal";
			commandStruct.CommandType=CommandType.StoredProcedure;
			commandStruct.Parameters=parameters;
			DataSet dataSet=dataAccess.ExecuteQueryDataSet(commandStruct);
			dataSet.Tables[0].TableName="Stocktake";
			dataSet.Tables[1].TableName="StocktakeGoods";
			dataSet.Tables[2].TableName="StocktakeDetail";
			dataSet.Tables[3].TableName="SizeClass";
			dataSet.Tables[4].TableName="Goods";
			// The bill-to-goods and bill-to-detail relations use PdStockId, and the
			// goods-line-to-detail relation uses PdStockGoodsId, as in the other two layouts.
			dataSet.Relations.Add("Stocktake_StocktakeDetail",dataSet.Tables["Stocktake"].Columns["PdStockId"],dataSet.Tables["StocktakeDetail"].Columns["PdStockId"]);
			dataSet.Relations.Add("Stocktake_StocktakeGoods",dataSet.Tables["Stocktake"].Columns["PdStockId"],dataSet.Tables["StocktakeGoods"].Columns["PdStockId"]);
			dataSet.Relations.Add("StocktakeGoods_StocktakeDetail",dataSet.Tables["StocktakeGoods"].Columns["PdStockGoodsId"],dataSet.Tables["StocktakeDetail"].Columns["PdStockGoodsId"]);
			// Goods is keyed by PdStockGoodsId here, not by Goods_No as in the vertical and
			// merged-size sets. The unique parent constraint then requires one Goods row per goods
			// line.
			dataSet.Relations.Add("Goods_StocktakeGoods",dataSet.Tables["Goods"].Columns["PdStockGoodsId"],dataSet.Tables["StocktakeGoods"].Columns["PdStockGoodsId"]);
			dataSet.Relations.Add("Goods_StocktakeDetail",dataSet.Tables["Goods"].Columns["PdStockGoodsId"],dataSet.Tables["StocktakeDetail"].Columns["PdStockGoodsId"]);
			// The size class relations join SizeClass.SizeClass to the size_class columns of
			// Goods, StocktakeGoods and StocktakeDetail, so every size class used there must be
			// listed.
			dataSet.Relations.Add("SizeClass_Goods",dataSet.Tables["SizeClass"].Columns["SizeClass"],dataSet.Tables["Goods"].Columns["size_class"]);
			dataSet.Relations.Add("SizeClass_StocktakeGoods",dataSet.Tables["SizeClass"].Columns["SizeClass"],dataSet.Tables["StocktakeGoods"].Columns["size_class"]);
			dataSet.Relations.Add("SizeClass_StocktakeDetail",dataSet.Tables["SizeClass"].Columns["SizeClass"],dataSet.Tables["StocktakeDetail"].Columns["size_class"]);
			return dataSet;
		}

		/// <summary>
		/// 获取盘点单纵排显示统计的数据集
		/// </summary>
		/// <param name="billId">盘点单号</param>
		/// <param name="orderType">订货性质</param>
		/// <returns>包含盘点单纵排显示统计的数据集</returns>
		public DataSet GetShopStocktakeForSizeVertical(string billId,OrderType orderType)
		{
			DataAccess dataAccess=new DataAccess();
			IDataParameter[] parameters=new IDataParameter[]
			{
				dataAccess.AddParameter("@billId",DataAccess.DataType.String),
				dataAccess.AddParameter("@orderType",DataAccess.DataType.String)
			};
			parameters[0].Value=billId;
			// The vertical layout uses the same parameters, thirteen table names and relations as
			// GetShopStocktakeForMergSizeQuantity, but reads pn_GetPdStockForSizeVertical.
			if(orderType!=OrderType.NONE)
				parameters[1].Value=orderType.ToString();
			else
				parameters[1].Value=DBNull.Value;
	
			DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
			commandStruct.CommandText="pn_GetPdStockForSizeVertical";
			commandStruct.CommandType=CommandType.StoredProcedure;
			commandStruct.Parameters=parameters;
			if(GlobalResource.IoLogDB)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"执行存储过程pn_GetPdStockForSizeVertical(@billId:"+billId+",@orderType:"+orderType.ToString()+")。");
			// The table positions are the same as for the merged-size set, so the same
			// thirteen-table precondition holds.
			DataSet dataSet=dataAccess.ExecuteQueryDataSet(commandStruct);
			dataSet.Tables[0].TableName="PdStock";
			dataSet.Tables[1].TableName="PdStockGoods";
			dataSet.Tables[2].TableName="PdStockDetail";
			dataSet.Tables[3].TableName="Goods";
			dataSet.Tables[4].TableName="DictBrand";
			dataSet.Tables[5].TableName="DictCategory";
			dataSet.Tables[6].TableName="DictRange";
			dataSet.Tables[7].TableName="DictPattern";
			dataSet.Tables[8].TableName="DictYear";
			dataSet.Tables[9].TableName="DictSeason";
			dataSet.Tables[10].TableName="DictItem";
			dataSet.Tables[11].TableName="DictAuthorisation";
			dataSet.Tables[12].TableName="DictGoodsName";
			dataSet.Relations.Add("PdStock_PdStockDetail",dataSet.Tables["PdStock"].Columns["PdStockId"],dataSet.Tables["PdStockDetail"].Columns["PdStockId"]);
			dataSet.Relations.Add("PdStock_PdStockGoods",dataSet.Tables["PdStock"].Columns["PdStockId"],dataSet.Tables["PdStockGoods"].Columns["PdStockId"]);
			dataSet.Relations.Add("PdStockGoods_PdStockDetail",dataSet.Tables["PdStockGoods"].Columns["PdStockGoodsId"],dataSet.Tables["PdStockDetail"].Columns["PdStockGoodsId"]);
			dataSet.Relations.Add("Goods_PdStockGoods",dataSet.Tables["Goods"].Columns["Goods_No"],dataSet.Tables["PdStockGoods"].Columns["Goods_No"]);
			dataSet.Relations.Add("Goods_PdStockDetail",dataSet.Tables["Goods"].Columns["Goods_No"],dataSet.Tables["PdStockDetail"].Columns["Goods_No"]);
			dataSet.Relations.Add("DictBrand_Goods",dataSet.Tables["DictBrand"].Columns["Brand"],dataSet.Tables["Goods"].Columns["Brand"]);
			dataSet.Relations.Add("DictCategory_Goods",dataSet.Tables["DictCategory"].Columns["Category"],dataSet.Tables["Goods"].Columns["Category"]);
			dataSet.Relations.Add("DictRange_Goods",dataSet.Tables["DictRange"].Columns["Range"],dataSet.Tables["Goods"].Columns["Range"]);
			dataSet.Relations.Add("DictPattern_Goods",dataSet.Tables["DictPattern"].Columns["Pattern"],dataSet.Tables["Goods"].Columns["Pattern"]);
			dataSet.Relations.Add("DictYear_Goods",dataSet.Tables["DictYear"].Columns["Year"],dataSet.Tables["Goods"].Columns["Year"]);
			dataSet.Relations.Add("DictSeason_Goods",dataSet.Tables["DictSeason"].Columns["Season"],dataSet.Tables["Goods"].Columns["Season"]);
			dataSet.Relations.Add("DictItem_Goods",dataSet.Tables["DictItem"].Columns["Item"],dataSet.Tables["Goods"].Columns["Item"]);
			dataSet.Relations.Add("DictAuthorisation_Goods",dataSet.Tables["DictAuthorisation"].Columns["Authorisation"],dataSet.Tables["Goods"].Columns["Authorisation"]);
			dataSet.Relations.Add("DictGoodsName_Goods",dataSet.Tables["DictGoodsName"].Columns["goods_name"],dataSet.Tables["Goods"].Columns["goods_name"]);
			if(GlobalResource.IoLogBusinessMethod)
				IoLog.WriteLog(GlobalResource.IoLogFile,this.ToString(),"成功执行GetShopStocktakeForSizeVertical(billId:"+billId+",orderType:"+orderType.ToString()+")。");
			return dataSet;
		}
		
		/// <summary>
		/// 判断同一店铺，同一盘点日期，盘点次数是否存在
		/// </summary>
		/// <param name="Customer_ID">店编号</param>
		/// <param name="PdStock_Date">盘点日期</param>
		/// <param name="PdTimes">盘点次数</param>
		public bool IsShopPdTimesExists(string Customer_ID, string PdStock_Date, string PdTimes)
		{
			return false;
		}

		/// <summary>
		/// 根据店铺获取该店的某类日期
		/// </summary>
		/// <param name="customerId">店铺号</param>
		/// <returns>字符串数组</returns>
		public string[] GetShopStocktakeDateList(string customerId)
		{
            // Dates come back as 'yyyy-mm-dd' strings: CONVERT with style 120 gives 'yyyy-mm-dd
            // hh:mi:ss', and CHAR(10) keeps the first ten characters. Only posted Type 2 bills of
            // the shop count, each distinct date appears once, and the newest comes first. No rows
            // gives an empty array.
            string[] result = new string[]{};
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]
            {
                dataAccess.AddParameter("@customerId",DataAccess.DataType.String)
            };
            parameters[0].Value = customerId;
            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = "SELECT CONVERT(CHAR(10),pdstock_date,120) FROM pdstock WHERE type=2 And Posted=1 AND customer_Id=@customerId GROUP BY pdstock_date ORDER BY pdstock_date DESC";
            commandStruct.CommandType = CommandType.Text;
            commandStruct.Parameters = parameters;
            if (GlobalResource.IoLogDB)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行GetShopStocktakeDateList的SQL脚本()。");
            DataTable dt = dataAccess.ExecuteQueryDataTable(commandStruct);
            // The array is sized to the row count, and the first column of each row fills it in
            // order, keeping the ORDER BY.
            result = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                result[i] = dt.Rows[i][0].ToString();
            }
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetShopStocktakeDateList(customerid:" + customerId + ")。");
            return result;
		}

		/// <summary>
		/// 获取店铺盘点汇总，插入需要处理的商品到指定的临时表
		/// </summary>
		/// <returns>产生的临时表名</returns>
		private string GetShopStocktakeSummaryTableName(DataAccess dataAccess,string customerId , string date , DataSet dsGoods , ref int sizeCount , ref string tmpGoods)
        {
			// tmpGoods is reassigned through ref, which replaces the name the caller generated.
			// The caller's later SQL then uses the name of the table actually created here.
			tmpGoods = "##" + Guid.NewGuid().ToString().Replace("-","");
			// Three count tables hold the posted sums per pass: tmpPandian for '一盘', tmpPandian2
			// for '二盘' and tmpPandian3 for '三盘'. They are global ## tables, and the caller reads
			// tmpPandian after this method returns.
			string tmpPandian="##"+Guid.NewGuid().ToString().Replace("-","");
			string tmpPandian2="##"+Guid.NewGuid().ToString().Replace("-","");
			string tmpPandian3="##"+Guid.NewGuid().ToString().Replace("-","");

			// sizeCount is returned through ref and decides the S1..Sn columns used by every query
			// here and in the callers. If it is zero or less, the method returns null and creates
			// nothing.
			sizeCount=new GenericBusiness().GetMaxSizeCount();
			if(sizeCount<=0)
				return null;
			ArrayList alSql=new ArrayList();
			bool isExistsGoods=false;
			string SUMS="";
			// For a size count of 2, SUMS becomes ",SUM(S1) S1,SUM(S2) S2", which sums each size
			// column per group and keeps its name.
			for(int j=1;j<=sizeCount;j++)
			{
				SUMS+=",SUM(S"+j.ToString()+") S"+j.ToString();
			}

			// Any DataSet with at least one table turns on goods filtering. The first column of
			// each row in its first table gives one goods number. A first table with no rows still
			// turns filtering on, so then no goods pass.
			if(dsGoods!=null&&dsGoods.Tables.Count>0)
			{
				DataAccess.CommandStruct commandStructGoods=new DataAccess.CommandStruct();
				// SELECT TOP 0 ... INTO creates an empty goods table whose goods_no column has the
				// same type as in Goods.
				commandStructGoods.CommandText="SELECT TOP 0 goods_no INTO ["+tmpGoods+"] FROM goods";
				commandStructGoods.CommandType=CommandType.Text;
				alSql.Add(commandStructGoods);
				foreach(DataRow dr in dsGoods.Tables[0].Rows)
				{
					// Each goods number is inserted through its own parameter, and the command is
					// queued in alSql rather than run at once.
					IDataParameter[] paraGoods=new IDataParameter[]
					{
						dataAccess.AddParameter("@id",DataAccess.DataType.String)
					};
					paraGoods[0].Value=dr[0].ToString();
					DataAccess.CommandStruct csGoods=new DataAccess.CommandStruct();
					csGoods.CommandText="INSERT ["+tmpGoods+"] VALUES(@id)";
					csGoods.Parameters=paraGoods;
					csGoods.CommandType=CommandType.Text;
					alSql.Add(csGoods);
				}
				// isExistsGoods decides whether each pass query adds the IN filter on tmpGoods.
				isExistsGoods=true;
			}
			else
			{
				isExistsGoods = false;
			}

			IDataParameter[] parameters=new IDataParameter[]
			{
				dataAccess.AddParameter("@customerId",DataAccess.DataType.String),
				dataAccess.AddParameter("@date",DataAccess.DataType.String)
			};
			parameters[0].Value=customerId;
			parameters[1].Value=date;
			DataAccess.CommandStruct commandStruct1=new DataAccess.CommandStruct();
			// Each pass query sums the posted Type 2 detail rows of the shop and date, grouped by
			// goods, grade, colour and Long. A null Grade comes out as '' so that the grade
			// comparisons in the deletes below can match it. The three queries differ only in
			// PdTimes and target table.
			commandStruct1.CommandText="SELECT Goods_No,ISNULL(Grade,'') AS Grade,ColorID,Long"+SUMS
				+" INTO ["+tmpPandian+"]"
				+" FROM PdStock A INNER JOIN PdStockGoods B ON A.PdStockID = B.PdStockID INNER JOIN PdStockDetail C ON B.PdStockGoodsID = C.PdStockGoodsID "
				+" WHERE a.Posted=1 AND a.PdTimes='一盘'  AND a.Type=2 AND a.Customer_Id=@customerId AND PdStock_Date=@date"
				+ (isExistsGoods?" AND b.goods_no IN (SELECT * FROM ["+tmpGoods+"])":"")
				+" GROUP BY Goods_No,Grade,ColorID,Long";
			commandStruct1.Parameters=parameters;
			commandStruct1.CommandType=CommandType.Text;
			alSql.Add(commandStruct1);

			IDataParameter[] parameters2=new IDataParameter[]
			{
				dataAccess.AddParameter("@customerId",DataAccess.DataType.String),
				dataAccess.AddParameter("@date",DataAccess.DataType.String)
			};
			parameters2[0].Value=customerId;
			parameters2[1].Value=date;
			DataAccess.CommandStruct commandStruct2=new DataAccess.CommandStruct();
			// The '二盘' pass is built exactly like the '一盘' pass, into tmpPandian2.
			commandStruct2.CommandText="SELECT Goods_No,ISNULL(Grade,'') AS Grade,ColorID,Long"+SUMS
				+" INTO ["+tmpPandian2+"]"
				+" FROM PdStock A INNER JOIN PdStockGoods B ON A.PdStockID = B.PdStockID INNER JOIN PdStockDetail C ON B.PdStockGoodsID = C.PdStockGoodsID "
				+" WHERE a.Posted=1 AND a.PdTimes='二盘'  AND a.Type=2 AND a.Customer_Id=@customerId AND PdStock_Date=@date"
				+ (isExistsGoods?" AND b.goods_no IN (SELECT * FROM ["+tmpGoods+"])":"")
				+" GROUP BY Goods_No,Grade,ColorID,Long";
			commandStruct2.Parameters=parameters2;
			commandStruct2.CommandType=CommandType.Text;
			alSql.Add(commandStruct2);

			IDataParameter[] parameters3=new IDataParameter[]
			{
				dataAccess.AddParameter("@customerId",DataAccess.DataType.String),
				dataAccess.AddParameter("@date",DataAccess.DataType.String)
			};
			parameters3[0].Value=customerId;
			parameters3[1].Value=date;
			DataAccess.CommandStruct commandStruct3=new DataAccess.CommandStruct();
			// The '三盘' pass fills tmpPandian3 and becomes the highest-priority source in the merge
			// that follows.
			commandStruct3.CommandText="SELECT Goods_No,ISNULL(Grade,'') AS Grade,ColorID,Long"+SUMS
				+" INTO ["+tmpPandian3+"]"
				+" FROM PdStock A INNER JOIN PdStockGoods B ON A.PdStockID = B.PdStockID INNER JOIN PdStockDetail C ON B.PdStockGoodsID = C.PdStockGoodsID "
				+" WHERE a.Posted=1 AND a.PdTimes='三盘'  AND a.Type=2 AND a.Customer_Id=@customerId AND PdStock_Date=@date"
				+ (isExistsGoods?" AND b.goods_no IN (SELECT * FROM ["+tmpGoods+"])":"")
				+" GROUP BY Goods_No,Grade,ColorID,Long";
			commandStruct3.Parameters=parameters3;
			commandStruct3.CommandType=CommandType.Text;
			alSql.Add(commandStruct3);

			//移除二盘中三盘盘点过的商品
			DataAccess.CommandStruct commandStruct6=new DataAccess.CommandStruct();
			// First merge step: rows of the '二盘' table whose goods and grade were counted in '三盘'
			// are removed. A later pass thus replaces an earlier one per goods and grade, instead
			// of adding to it.
			commandStruct6.CommandText="DELETE ["+tmpPandian2+"] FROM ["+tmpPandian3+"] z WHERE ["+tmpPandian2+"].goods_no=z.goods_no AND ["+tmpPandian2+"].grade=z.grade";
			commandStruct6.CommandType=CommandType.Text;
			alSql.Add(commandStruct6);
			//把第三次盘单入第二次盘单
			DataAccess.CommandStruct commandStruct7=new DataAccess.CommandStruct();
			// All '三盘' rows are then appended. SELECT * depends on the three tables having the
			// same column order, which holds because all three are built from the same SELECT
			// list.
			commandStruct7.CommandText="INSERT ["+tmpPandian2+"] SELECT * FROM ["+tmpPandian3+"]";
			commandStruct7.CommandType=CommandType.Text;
			alSql.Add(commandStruct7);
			//移除一盘中二盘盘点过的商品
			DataAccess.CommandStruct commandStruct4=new DataAccess.CommandStruct();
			// The same two steps are repeated one level down. Example: goods G counted only in
			// '一盘' and '三盘'. G's '三盘' rows enter the '二盘' table, then G's '一盘' rows are deleted
			// and replaced, so tmpPandian ends up holding the latest pass for each goods and
			// grade.
			commandStruct4.CommandText="DELETE ["+tmpPandian+"] FROM ["+tmpPandian2+"] z WHERE ["+tmpPandian+"].goods_no=z.goods_no AND ["+tmpPandian+"].grade=z.grade";
			commandStruct4.CommandType=CommandType.Text;
			alSql.Add(commandStruct4);
			//第二次盘点单入第一次盘点单
			DataAccess.CommandStruct commandStruct5=new DataAccess.CommandStruct();
			commandStruct5.CommandText="INSERT ["+tmpPandian+"] SELECT * FROM ["+tmpPandian2+"]";
			commandStruct5.CommandType=CommandType.Text;
			alSql.Add(commandStruct5);

			// The queued list goes to ExecuteTran in one call. The list order is the order the
			// steps depend on: create the goods table, fill it, build the three passes, then
			// merge.
			dataAccess.ExecuteTran(alSql);
			// The name returned is the merged table. It has the columns Goods_No, Grade, ColorID,
			// Long and S1..Sn.
			return tmpPandian;
		}
		
		/// <summary>
		/// 获取店铺盘点
		/// </summary>
		/// <param name="customerId">店铺id</param>
		/// <param name="date">盘点日期</param>
		/// <param name="dsGoods">商品集合</param>
		public DataSet GetShopStocktakeSummary(string customerId,string date,DataSet dsGoods)
		{
			// One DataAccess carries both the summary build and the final query, because the
			// merged table is a ## table created by the first call.
			DataAccess dataAccess=new DataAccess();
			dataAccess.ManualConnection=true;
			try
			{
				int sizeCount=0;
				// The GUID name made here is replaced through ref by
				// GetShopStocktakeSummaryTableName.
				string tmpGoods="##"+Guid.NewGuid().ToString().Replace("-","");
				string tmpPandian=GetShopStocktakeSummaryTableName(dataAccess,customerId,date,dsGoods,ref sizeCount,ref tmpGoods);
				string sNum="";
				string SUMS="SUM(0";
				// sNum sums each size column, and SUMS adds them all into Total. For 2 sizes this
				// gives ",SUM(S1) S1,SUM(S2) S2" and "SUM(0+ISNULL(S1,0)+ISNULL(S2,0)) Total". The
				// leading 0 lets every size term start with "+", and ISNULL keeps a null size from
				// making the total null.
				for(int j=1;j<=sizeCount;j++)
				{
					sNum+=",SUM(S"+j.ToString()+") S"+j.ToString();
					SUMS+="+ISNULL(S"+j.ToString()+",0)";
				}
				SUMS+=") Total";

				DataAccess.CommandStruct commandStruct=new DataAccess.CommandStruct();
				// The merged counts are joined to Goods to add Size_Class and regrouped, so each
				// goods, grade, colour and Long combination appears once with its size sums and
				// total. Goods numbers missing from Goods are dropped by the inner join.
				commandStruct.CommandText="SELECT a.Goods_No,g.Size_Class,ISNULL(a.Grade,'') AS Grade,a.ColorID,a.Long"+sNum+","+SUMS
					+" FROM ["+tmpPandian+"] a INNER JOIN Goods g ON a.Goods_No=g.Goods_No"
					+" GROUP BY a.Goods_No,g.Size_Class,a.Grade,a.ColorID,a.Long";
				commandStruct.CommandType=CommandType.Text;
				// The result set is returned before finally runs, so the connection closes only
				// after the query has completed.
				return dataAccess.ExecuteQueryDataSet(commandStruct);
			}
			catch
			{
				throw;
			}
			finally
			{
				dataAccess.Close();
				dataAccess.ManualConnection=false;
			}
		}

		/// <summary>
		/// 汇总盘点单中的数据回写到帐面库存表，可抽盘
		/// </summary>
		/// <param name="customerId">用户ID</param>
		/// <param name="date">需要生成的库存日期</param>
		/// <param name="isSample">是否抽盘</param>
		/// <param name="dsGoods">抽盘时，需要更新盘点库存的商品表集合</param>
		/// <param name="user">操作员</param>
		/// <param name="createBalance">是否需要产生损益单</param>
		public void UpdateShopStocktakeToStock(string customerId, string date, bool isSample, DataSet dsGoods, string user, bool createBalance)
		{
			// st and list are reused across the balance steps; each step resets st.Length or
			// clears list before building its command.
			StringBuilder st = new StringBuilder();
			List<IDataParameter> list = new List<IDataParameter>();

			DataAccess dataAccess = new DataAccess();
			dataAccess.ManualConnection = true;
			try
			{
#region 更新盘点帐面库
				
				// These fragments are built once for sizeCount columns and spliced into later SQL.
				// With 2 sizes: SUMS3 is ",SUM(S1) S1,SUM(S2) S2", tmpGoods2Insert is ",S1,S2",
				// NOTIN is ",(-1)*SUM(S1) S1,(-1)*SUM(S2) S2", NOTIN2 is "1=2 OR SUM(S1)<>0 OR
				// SUM(S2)<>0", and SUMS2 is "SUM(0+ISNULL(S1,0)+ISNULL(S2,0))".
				string SUMS="";
				string SUMS2="SUM(0";
				string SUMS3="";
				string tmpGoods2Insert="";
				string NOTIN="";
				string HAVING="";
				string NOTIN2="";
				int sizeCount=0;
				string tmpGoods="##"+Guid.NewGuid().ToString().Replace("-","");
				// The merge must come first. Every later step reads tmpPandian, and sizeCount is
				// only known after this call.
				string tmpPandian=GetShopStocktakeSummaryTableName(dataAccess,customerId,date,dsGoods,ref sizeCount,ref tmpGoods);
				for(int j=1;j<=sizeCount;j++) 
				{
					//更新帐面表的同时获得差异数量填充损益单的数量
					SUMS+=",SUM(ISNULL(a.S"+j.ToString()+",0)-ISNULL(b.S"+j.ToString()+",0)) S"+j.ToString();

					//获得汇总盘点数量
					SUMS2+="+ISNULL(S"+j.ToString()+",0)";

					//产生损益单对应的商品临时表
					SUMS3 += ",SUM(S" + j.ToString() + ") S" + j.ToString();

					//产生损益单对应的颜色杯码临时表
					tmpGoods2Insert+=",S"+j.ToString();

					//产生损益单对应的颜色杯码临时表
					HAVING+=" OR SUM(ISNULL(a.S"+j.ToString()+",0)-ISNULL(b.S"+j.ToString()+",0))<>0";

					//产生损益单对应的明细临时表
					NOTIN += ",(-1)*SUM(S" + j.ToString() + ") S" + j.ToString();

					//产生损益单对应的明细临时表
					NOTIN2+=" OR SUM(S"+j.ToString()+")<>0";
				}
				HAVING="1=2"+HAVING;
				// The "1=2" prefix lets every appended term start with " OR ", so the condition is
				// true when any size column sums to something other than 0.
				NOTIN2 = "1=2" + NOTIN2;
				SUMS2+=")";

				// tmpPandian2 is only named here; p_ReCalcStockByCustomer receives the name as
				// @DataTable. The later queries read it as the book stock, with Goods_No, Grade,
				// ColorID, Long and S1..Sn columns, for this shop with @EndDate set to the
				// stocktake date.
				string tmpPandian2="##"+Guid.NewGuid().ToString().Replace("-","");
				IDataParameter[] para4=new IDataParameter[]
				{
					dataAccess.AddParameter("@customer_id",DataAccess.DataType.String),
					dataAccess.AddParameter("@EndDate",DataAccess.DataType.String),
					dataAccess.AddParameter("@DataTable",DataAccess.DataType.String)
				};
				para4[0].Value=customerId;
				para4[1].Value=date;
				para4[2].Value=tmpPandian2;
				DataAccess.CommandStruct commandStruct10=new DataAccess.CommandStruct();
				commandStruct10.CommandText = "p_ReCalcStockByCustomer";
				commandStruct10.Parameters=para4;
				commandStruct10.CommandType=CommandType.StoredProcedure;
				// The recalculation must run before the sample fill and the balance step, because
				// both read tmpPandian2.
				dataAccess.ExecuteNonQuery(commandStruct10);

				//如果盘点单中出现了帐面库存中没有的商品则添加到帐面库存表中与库存同期日期的库存记录
				if(dsGoods!=null&&isSample)
				{
					// In a sample count (isSample with a goods set), goods outside the sampled set
					// are copied from the book table into the merged count table. Their book
					// quantities thus stand as counted and produce no difference. This uses
					// tmpGoods, which exists only when dsGoods had at least one table.
					string sqlInsert="";
					//按商品不要足码，颜色，杯型分组盘点次数数量汇总
					sqlInsert+="INSERT INTO "+tmpPandian;
					sqlInsert+=" SELECT Goods_No,ISNULL(Grade,'') AS Grade,ColorID,Long"+SUMS3;
					sqlInsert+=" FROM "+tmpPandian2;
					sqlInsert+=" WHERE Goods_No NOT IN (SELECT Goods_No FROM "+tmpGoods+")";
					sqlInsert+=" GROUP BY Goods_No,ISNULL(Grade,''),ColorID,Long";
					// The rows are grouped with ISNULL(Grade,''), so they match the '' grades the
					// merge produced for null grades.
					dataAccess.ExecuteNonQuery(sqlInsert);
				}

#endregion
				
#region 产生损益单

				// The balance bill quantities come from book stock plus negated counts. Example:
				// book S1 = 5 and counted S1 = 3 give 5 + (-3) = 2 in tmpPandian4. Groups where
				// every size sums to 0 are dropped by the HAVING built from NOTIN2. Grade is left
				// out of the grouping and written as '' in tmpPandian3.
				if (createBalance)
				{//产生损益单

					//按商品不要足码，颜色，杯型分组盘点次数数量汇总 盘点单数量-帐面数量=损益单数量
					string tmpPandian3 = "##" + Guid.NewGuid().ToString().Replace("-", "");
					string tmpPandian4 = "##" + Guid.NewGuid().ToString().Replace("-", "");
					st.Length = 0;
					st.AppendLine("SELECT Goods_No,ColorID,Long");
					st.AppendLine(SUMS3);
					// tmpPandian4 is first created from the book table by SELECT INTO, which fixes
					// its columns as Goods_No, ColorID, Long and S1..Sn.
					st.AppendFormat("INTO [{0}] FROM [{1}] \n", tmpPandian4, tmpPandian2);
					st.AppendLine("GROUP BY Goods_No,ColorID,Long");
					// The counted rows are then added with negated sizes, using the explicit
					// column list from tmpGoods2Insert so that the columns line up.
					st.AppendFormat("INSERT INTO [{0}] (Goods_No,ColorID,Long{1})\n", tmpPandian4, tmpGoods2Insert);
					st.AppendLine("SELECT Goods_No,ColorID,Long");
					st.AppendLine(NOTIN);
					st.AppendFormat("FROM [{0}] \n", tmpPandian);
					st.AppendLine("GROUP BY Goods_No,ColorID,Long");
					st.AppendLine("SELECT Goods_No,ColorID,Long,'' Grade");
					st.AppendLine(SUMS3);
					// tmpPandian3 keeps only the non-zero groups and adds a constant empty Grade
					// column for the grouping step that follows.
					st.AppendFormat("INTO [{0}] FROM [{1}] \n", tmpPandian3, tmpPandian4);
					st.AppendLine("GROUP BY Goods_No,ColorID,Long");
					st.AppendFormat("HAVING {0}", NOTIN2);
					// The three statements go to the server as one batch, separated by line
					// breaks, and run in order.
					dataAccess.ExecuteNonQuery(st.ToString());

					//产生损益单，并插入明细
					int num = 0;
					string tmpQuantity = "##" + Guid.NewGuid().ToString().Replace("-", "");
					string tmpKey = "##" + Guid.NewGuid().ToString().Replace("-", "");
					DataAccess.CommandStruct commandStruct3 = new DataAccess.CommandStruct();
					// tmpQuantity gets one row per goods, since grade is always '' here. Each row
					// has an IDENTITY id counting from 1, and quantity is the sum of all sizes.
					// tmpKey then holds the per-colour and Long size sums under the same id. The
					// id is what later ties each balance goods row to its detail rows.
					commandStruct3.CommandText = "SELECT IDENTITY(INT,1,1) id,goods_no,grade," + SUMS2 + " quantity INTO [" + tmpQuantity + "] FROM [" + tmpPandian3 + "] GROUP BY goods_no,grade";
					commandStruct3.CommandType = CommandType.Text;
					num = dataAccess.ExecuteNonQuery(commandStruct3);
					DataAccess.CommandStruct commandStruct4 = new DataAccess.CommandStruct();
					// The inner join on goods and grade gives every tmpPandian3 row its goods id,
					// and the grouping merges rows with the same colour and Long.
					commandStruct4.CommandText = "SELECT a.id,b.colorid,b.long" + SUMS3 + " INTO [" + tmpKey + "] FROM [" + tmpPandian3 + "] b INNER JOIN [" + tmpQuantity + "] a ON a.goods_no=b.goods_no AND a.grade=b.grade GROUP BY a.id,b.colorid,b.long";
					commandStruct4.CommandType = CommandType.Text;
					dataAccess.ExecuteNonQuery(commandStruct4);

					st.Length = 0;
					IDataParameter dataParameter = null;
					IDbConnection dbConnection = dataAccess.Connection;
					// Only the balance steps from here to Commit run in this transaction. The
					// temp-table work before it and the history-stock steps after it are outside
					// it, so a later failure leaves a committed balance bill in place.
					IDbTransaction dbTransaction = dbConnection.BeginTransaction();
					try
					{
						string maxBillId = string.Empty;
						list.Clear();
						// pn_GetMaxBillId is asked for the next number of balance.balanceId with
						// prefix "G", returned through a 10-character output.
						dataParameter = dataAccess.AddParameter("@prefix", DataAccess.DataType.String);
						dataParameter.Value = "G";
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@tableName", DataAccess.DataType.String);
						dataParameter.Value = "balance";
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@fieldName", DataAccess.DataType.String);
						dataParameter.Value = "balanceId";
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@maxBillId", DataAccess.DataType.String, 10);
						dataParameter.Direction = ParameterDirection.Output;
						list.Add(dataParameter);
						DataAccess.CommandStruct commandStruct_1 = new DataAccess.CommandStruct();
						commandStruct_1.CommandText = "pn_GetMaxBillId";
						IDataParameter[] idpArray_1 = list.ToArray();
						commandStruct_1.Parameters = idpArray_1;
						commandStruct_1.CommandType = CommandType.StoredProcedure;
						dataAccess.NewCommand(commandStruct_1, dbConnection, dbTransaction).ExecuteNonQuery();
						// list[3] is the output parameter because it was added fourth. If the
						// output is DBNull, maxBillId stays empty, and BuildGoodsLabelByBalance
						// then returns at once.
						if (list[3].Value != DBNull.Value)
							maxBillId = list[3].Value.ToString();

						list.Clear();
						dataParameter = dataAccess.AddParameter("@balanceId", DataAccess.DataType.String);
						dataParameter.Value = maxBillId;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@customer_Id", DataAccess.DataType.String);
						dataParameter.Value = customerId;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@balance_date", DataAccess.DataType.String);
						dataParameter.Value = date;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@operator", DataAccess.DataType.String);
						dataParameter.Value = user;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@remark", DataAccess.DataType.String);
						// The remark ends in '[全盘]' when dsGoods is null and '[抽盘]' otherwise.
						// This depends on dsGoods alone, not on isSample.
						dataParameter.Value = "盘点自动产生" + (dsGoods == null ? "[全盘]" : "[抽盘]");
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@type", DataAccess.DataType.Int);
						dataParameter.Value = 2;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@posted", DataAccess.DataType.Int);
						dataParameter.Value = 1;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@postUser", DataAccess.DataType.String);
						dataParameter.Value = user;
						list.Add(dataParameter);

						DataAccess.CommandStruct commandStruct_2 = new DataAccess.CommandStruct();
						// The balance header is inserted already marked as posted, with postedDate
						// and Input_date set to the server's current date in 'yyyy-mm-dd' form.
						commandStruct_2.CommandText = "INSERT balance (balanceId,customer_Id,balance_date,operator,remark,type,posted,postedDate,postUser,Input_date)"
							+ " SELECT @balanceId,@customer_Id,@balance_date,@operator,@remark,@type,@posted,CONVERT(CHAR(10),GETDATE(),120),@postUser,CONVERT(CHAR(10),GETDATE(),120)";
						commandStruct_2.CommandType = CommandType.Text;
						IDataParameter[] idpArray_2 = list.ToArray();
						commandStruct_2.Parameters = idpArray_2;
						dataAccess.NewCommand(commandStruct_2, dbConnection, dbTransaction).ExecuteNonQuery();


						st.Length = 0;
						st.AppendLine(" INSERT INTO BalanceGoods");
						st.AppendLine("        ( BalanceGoodsID,");
						st.AppendLine("          BalanceID,");
						st.AppendLine("          Goods_No,");
						st.AppendLine("          Grade,");
						st.AppendLine("          Quantity");
						st.AppendLine("        ) ");
						// BalanceGoodsID is the bill number followed by the id padded to five
						// digits. STR(7,5) gives "    7", and the REPLACE turns it into "00007".
						// BalanceDetail uses the same expression, so each detail row finds its
						// goods row.
						st.AppendLine(" SELECT @MaxBillID + REPLACE(STR(ID, 5),' ','0') AS BalanceGoodsID,");
						st.AppendLine("        @MaxBillID AS BalanceID,");
						st.AppendLine("        Goods_No,");
						st.AppendLine("        Grade,");
						st.AppendLine("        Quantity");
						st.AppendLine(" FROM " + tmpQuantity + "");

						list.Clear();
						dataParameter = dataAccess.AddParameter("@MaxBillID", DataAccess.DataType.String);
						dataParameter.Value = maxBillId;
						list.Add(dataParameter);

						DataAccess.CommandStruct commandStruct_3 = new DataAccess.CommandStruct();
						commandStruct_3.CommandType = CommandType.Text;
						commandStruct_3.CommandText = st.ToString();
						IDataParameter[] idpArray_3 = list.ToArray();
						commandStruct_3.Parameters = idpArray_3;
						dataAccess.NewCommand(commandStruct_3, dbConnection, dbTransaction).ExecuteNonQuery();

						st.Length = 0;
						// The detail insert reads tmpKey and uses tmpGoods2Insert for the size
						// column list, so BalanceDetail must have S1..Sn columns for the current
						// size count.
						st.AppendLine(" INSERT INTO BalanceDetail");
						st.AppendLine("        ( BalanceGoodsID,");
						st.AppendLine("          ColorID,");
						st.AppendLine("          Long" + tmpGoods2Insert + ")");
						st.AppendLine(" SELECT @MaxBillID + REPLACE(STR(ID, 5),' ','0') AS BalanceGoodsID,");
						st.AppendLine("        ColorID,");
						st.AppendLine("        Long" + tmpGoods2Insert + "");
						st.AppendLine(" FROM " + tmpKey + "");

						list.Clear();
						dataParameter = dataAccess.AddParameter("@MaxBillID", DataAccess.DataType.String);
						dataParameter.Value = maxBillId;
						list.Add(dataParameter);

						DataAccess.CommandStruct commandStruct_4 = new DataAccess.CommandStruct();
						commandStruct_4.CommandType = CommandType.Text;
						commandStruct_4.CommandText = st.ToString();
						IDataParameter[] idpArray_4 = list.ToArray();
						commandStruct_4.Parameters = idpArray_4;
						dataAccess.NewCommand(commandStruct_4, dbConnection, dbTransaction).ExecuteNonQuery();

                        // The date string is converted to a DateTime for the label step.
                        // BuildGoodsLabelByBalance must run after BalanceGoods is filled, because
                        // it picks labels by the goods present in this bill.
                        DateTime dtLba = Torvoza.Core.ConvertService.ConvertToDateTime(date);
                        BuildGoodsLabelByBalance(dataAccess, dbConnection, dbTransaction, dtLba, customerId, maxBillId);

						list.Clear();
						dataParameter = dataAccess.AddParameter("@billId", DataAccess.DataType.String);
						dataParameter.Value = maxBillId;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@postedUser", DataAccess.DataType.String);
						dataParameter.Value = user;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@posted", DataAccess.DataType.Int);
						dataParameter.Value = true;
						list.Add(dataParameter);
						DataAccess.CommandStruct commandStruct_5 = new DataAccess.CommandStruct();
						commandStruct_5.CommandText = "pn_PostedShopBalance";
						commandStruct_5.CommandType = CommandType.StoredProcedure;
						IDataParameter[] idpArray_5 = list.ToArray();
						commandStruct_5.Parameters = idpArray_5;
						// pn_PostedShopBalance posts the new bill inside the same transaction,
						// after its goods, detail and label links exist.
						dataAccess.NewCommand(commandStruct_5, dbConnection, dbTransaction).ExecuteNonQuery();

						st.Length = 0;
						// The labels that BuildGoodsLabelByBalance linked to this bill as '店铺损益'
						// are set to LabelStatus 1 here, then moved to this customer by the next
						// update.
						st.AppendLine(" UPDATE GoodsLabel SET LabelStatus = 1");
						st.AppendLine(" WHERE EXISTS( SELECT 1 FROM GoodsLabelBill ");
						st.AppendLine("               WHERE AccBillType = '店铺损益' AND AccBillNo = '" + EscapeSqlValue(maxBillId) + "'");
						st.AppendLine("                 AND GoodsLabel.LabelNo = GoodsLabelBill.LabelNo )");
						dataAccess.NewCommand(st.ToString(), dbConnection, dbTransaction).ExecuteNonQuery();

						st.Length = 0;
						st.AppendLine(" UPDATE GoodsLabel SET Customer_ID = @Customer_ID");
						st.AppendLine(" WHERE EXISTS( SELECT 1 FROM GoodsLabelBill ");
						st.AppendLine("               WHERE AccBillType = '店铺损益' AND AccBillNo = '" + EscapeSqlValue(maxBillId) + "'");
						st.AppendLine("                 AND GoodsLabel.LabelNo = GoodsLabelBill.LabelNo )");
						list.Clear();
						dataParameter = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
						dataParameter.Value = customerId;
						list.Add(dataParameter);
						DataAccess.CommandStruct commandStruct_6 = new DataAccess.CommandStruct();
						commandStruct_6.CommandType = CommandType.Text;
						commandStruct_6.CommandText = st.ToString();
						IDataParameter[] idpArray_6 = list.ToArray();
						commandStruct_6.Parameters = idpArray_6;
						dataAccess.NewCommand(commandStruct_6, dbConnection, dbTransaction).ExecuteNonQuery();

						//更新单价和金额
						string tmpPrice = "##" + Guid.NewGuid().ToString().Replace("-", "");
						// p_GetPriceByRetail writes the customer's prices into the table named by
						// @datatable. The rows of this bill in BalanceGoods then take UnitPrice
						// and BalancePrice from it by Goods_No. Rows with no match keep their
						// current values.
						list.Clear();
						dataParameter = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
						dataParameter.Value = customerId;
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@goodsTable", DataAccess.DataType.String);
						dataParameter.Value = "Goods";
						list.Add(dataParameter);
						dataParameter = dataAccess.AddParameter("@datatable", DataAccess.DataType.String);
						dataParameter.Value = tmpPrice;
						list.Add(dataParameter);
						DataAccess.CommandStruct commandStruct_7 = new DataAccess.CommandStruct();
						commandStruct_7.CommandText = "p_GetPriceByRetail";
						commandStruct_7.CommandType = CommandType.StoredProcedure;
						IDataParameter[] idpArray_7 = list.ToArray();
						commandStruct_7.Parameters = idpArray_7;
						dataAccess.NewCommand(commandStruct_7, dbConnection, dbTransaction).ExecuteNonQuery();

						DataAccess.CommandStruct commandStruct_8 = new DataAccess.CommandStruct();
						commandStruct_8.CommandText = "UPDATE A SET A.UnitPrice=B.UnitPrice,A.BalancePrice=B.BalancePrice FROM BalanceGoods A INNER JOIN " + tmpPrice + " B ON A.Goods_No=B.Goods_No"
							+ " WHERE A.BalanceID='" + EscapeSqlValue(maxBillId) + "'";
						commandStruct_8.CommandType = CommandType.Text;
						dataAccess.NewCommand(commandStruct_8, dbConnection, dbTransaction).ExecuteNonQuery();
                        // The commit covers the header, goods, detail, posting, label and price
                        // steps together.
                        dbTransaction.Commit();
					}
					catch
					{
						// Any failure in the balance steps rolls back the whole bill, including
						// the label links, before the exception is rethrown.
						dbTransaction.Rollback();
						throw;
					}
				}
#endregion

#region 写入历史库存

                string stockTable = "";
                //取得店铺库存表名
                stockTable = "p_GetHStockTableNameByCustomer";
                // History stock: p_GetHStockTableNameByCustomer returns, through a 200-character
                // output, the name of the table to write for this customer and date.
                IDataParameter[] parameters1 = new IDataParameter[]
				{
					dataAccess.AddParameter("@Customer_ID",DataAccess.DataType.String),
					dataAccess.AddParameter("@StockDate",DataAccess.DataType.String),
					dataAccess.AddParameter("@StockTable",DataAccess.DataType.String,200)
				};
                parameters1[0].Value = customerId;
                parameters1[1].Value = date;
                parameters1[2].Direction = ParameterDirection.Output;
                DataAccess.CommandStruct commandStructA = new DataAccess.CommandStruct();
                commandStructA.CommandText = "p_GetHStockTableNameByCustomer";
                commandStructA.Parameters = parameters1;
                commandStructA.CommandType = CommandType.StoredProcedure;
                dataAccess.ExecuteNonQuery(commandStructA);
                // The output value is read once the procedure has run; the INSERT below uses it as
                // the target table.
                string strStockTable = parameters1[2].Value.ToString();
                //删除已有历史库存
                dataAccess.ExecuteNonQuery("p_DeleteHStockByCustomer '" + EscapeSqlValue(customerId) + "', '" + EscapeSqlValue(date) + "'");


                //创建临时表
                if ((int)dataAccess.ExecuteScalar("Select Count(*) From " + tmpPandian) > 0)
                {
                    // The existing history stock for the customer and date has already been
                    // deleted at this point. The table is recreated and filled only when the
                    // merged count table has rows, so an empty count leaves no history stock for
                    // that date.
                    dataAccess.ExecuteNonQuery("p_CreateHStockTableByCustomer '" + EscapeSqlValue(customerId) + "', '" + EscapeSqlValue(date) + "'");
                    stockTable = "";
                    // The merged counts are regrouped by goods, grade, colour and Long into the
                    // named table. p_InsertHStockByCustomer then runs for the same customer and
                    // date.
                    stockTable = stockTable + "INSERT INTO [" + strStockTable + "]";
                    stockTable = stockTable + "     (Goods_No, Grade, ColorID, Long" + tmpGoods2Insert + ")";
                    stockTable = stockTable + " SELECT Goods_No, Grade, ColorID, Long" + SUMS3;
                    stockTable = stockTable + " FROM [" + tmpPandian + "]";
                    stockTable = stockTable + " GROUP BY Goods_No, Grade, ColorID, Long";

                    dataAccess.ExecuteNonQuery(stockTable);
                    //写入历史库存
                    dataAccess.ExecuteNonQuery("p_InsertHStockByCustomer '" + EscapeSqlValue(customerId) + "', '" + EscapeSqlValue(date) + "'");
                }

				// Every posted Type 2 bill of this shop and date is then flagged IsPdStockAnalyse
				// = 1, whether or not a balance bill was created.
				st.Length = 0;
				st.AppendLine(" UPDATE A SET IsPdStockAnalyse = 1");
				st.AppendLine(" FROM PdStock A");
				st.AppendLine(" WHERE A.Posted = 1 AND A.[Type] = 2 AND A.Customer_Id = @customerId AND A.PdStock_Date = @date");
				IDataParameter[] idpArray_9 = new IDataParameter[]
				{
					dataAccess.AddParameter("@customerId",DataAccess.DataType.String),
					dataAccess.AddParameter("@date",DataAccess.DataType.String)
				};
				idpArray_9[0].Value = customerId;
				idpArray_9[1].Value = date;
				DataAccess.CommandStruct commandStruct_9 = new DataAccess.CommandStruct();
				commandStruct_9.CommandText = st.ToString();
				commandStruct_9.CommandType = CommandType.Text;
				commandStruct_9.Parameters = idpArray_9;
				dataAccess.ExecuteNonQuery(commandStruct_9);


				
#endregion
			}
			catch
			{
				// The exception is rethrown unchanged; the finally below still closes the
				// connection.
				throw;
			}
			finally
			{
				// Closing ends the session, and with it the ## tables created by this call.
				dataAccess.Close();
				dataAccess.ManualConnection=false;
			}
		}

        /// <summary>
        /// 汇总盘点单中的数据回写到帐面库存表，可抽盘
        /// </summary>
        /// <param name="customerId">用户ID</param>
        /// <param name="date">需要生成的库存日期</param>
        /// <param name="isSample">是否抽盘</param>
        /// <param name="dsGoods">抽盘时，需要更新盘点库存的商品表集合</param>
        /// <param name="user">操作员</param>
        /// <param name="createBalance">是否需要产生损益单</param>
        /// <param name="createHisCStock">是否需要重整历史成本库存</param>
        public void UpdateShopStocktakeToStock(string customerId, string date, bool isSample, DataSet dsGoods, string user, bool createBalance , bool createHisCStock)
        {
            // Runs the same count merge, book comparison and optional balance bill as the
            // six-argument version. The difference is that history stock is deleted and rewritten
            // only when createHisCStock is true, while the IsPdStockAnalyse flag is set on every
            // run.
            DataAccess dataAccess = new DataAccess();
            dataAccess.ManualConnection = true;
            try
            {
                #region 更新盘点帐面库

                string SUMS = "";
                string SUMS2 = "SUM(0";
                string SUMS3 = "";
                string tmpGoods2Insert = "";
                string NOTIN = "";
                string HAVING = "";
                string NOTIN2 = "";
                int sizeCount = 0;
                string tmpGoods = "##" + Guid.NewGuid().ToString().Replace("-", "");
                // As before, the merged count table and sizeCount must exist before any fragment
                // is built.
                string tmpPandian = GetShopStocktakeSummaryTableName(dataAccess, customerId, date, dsGoods, ref sizeCount, ref tmpGoods);
                for (int j = 1; j <= sizeCount; j++)
                {
                    //更新帐面表的同时获得差异数量填充损益单的数量
                    SUMS += ",SUM(ISNULL(a.S" + j.ToString() + ",0)-ISNULL(b.S" + j.ToString() + ",0)) S" + j.ToString();

                    //获得汇总盘点数量
                    SUMS2 += "+ISNULL(S" + j.ToString() + ",0)";

                    //产生损益单对应的商品临时表
                    SUMS3 += ",SUM(S" + j.ToString() + ") S" + j.ToString();

                    //产生损益单对应的颜色杯码临时表
                    tmpGoods2Insert += ",S" + j.ToString();

                    //产生损益单对应的颜色杯码临时表
                    HAVING += " OR SUM(ISNULL(a.S" + j.ToString() + ",0)-ISNULL(b.S" + j.ToString() + ",0))<>0";

                    //产生损益单对应的明细临时表
                    NOTIN += ",(-1)*SUM(S" + j.ToString() + ") S" + j.ToString();

                    //产生损益单对应的明细临时表
                    NOTIN2 += " OR SUM(S" + j.ToString() + ")<>0";
                }
                HAVING = "1=2" + HAVING;
                NOTIN2 = "1=2" + NOTIN2;
                SUMS2 += ")";

                string tmpPandian2 = "##" + Guid.NewGuid().ToString().Replace("-", "");
                IDataParameter[] para4 = new IDataParameter[]
				{
					dataAccess.AddParameter("@customer_id",DataAccess.DataType.String),
					dataAccess.AddParameter("@EndDate",DataAccess.DataType.String),
					dataAccess.AddParameter("@DataTable",DataAccess.DataType.String)
				};
                para4[0].Value = customerId;
                para4[1].Value = date;
                para4[2].Value = tmpPandian2;
                DataAccess.CommandStruct commandStruct10 = new DataAccess.CommandStruct();
                commandStruct10.CommandText = "p_ReCalcStockByCustomer";
                commandStruct10.Parameters = para4;
                commandStruct10.CommandType = CommandType.StoredProcedure;
                // The book stock for the date lands in tmpPandian2, which both the sample fill and
                // the balance step read.
                dataAccess.ExecuteNonQuery(commandStruct10);

                //如果盘点单中出现了帐面库存中没有的商品则添加到帐面库存表中与库存同期日期的库存记录
                if (dsGoods != null && isSample)
                {
                    // For a sample count, the goods that were not sampled keep their book
                    // quantities in the merged table, so they create no balance rows.
                    string sqlInsert = "";
                    //按商品不要足码，颜色，杯型分组盘点次数数量汇总
                    sqlInsert += "INSERT INTO " + tmpPandian;
                    sqlInsert += " SELECT Goods_No,ISNULL(Grade,'') AS Grade,ColorID,Long" + SUMS3;
                    sqlInsert += " FROM " + tmpPandian2;
                    sqlInsert += " WHERE Goods_No NOT IN (SELECT Goods_No FROM " + tmpGoods + ")";
                    sqlInsert += " GROUP BY Goods_No,ISNULL(Grade,''),ColorID,Long";
                    dataAccess.ExecuteNonQuery(sqlInsert);
                }

                #endregion

                #region 产生损益单

                // The balance block builds its commands with a fresh StringBuilder and a typed
                // IDbDataParameter list, but the SQL and the order of steps match the six-argument
                // version.
                if (createBalance)
                {
                    //产生损益单

                    //按商品不要足码，颜色，杯型分组盘点次数数量汇总 盘点单数量-帐面数量=损益单数量
                    string tmpPandian3 = "##" + Guid.NewGuid().ToString().Replace("-", "");
                    string tmpPandian4 = "##" + Guid.NewGuid().ToString().Replace("-", "");
                    StringBuilder commandText = new StringBuilder();
                    commandText.AppendLine("SELECT Goods_No,ColorID,Long");
                    commandText.AppendLine(SUMS3);
                    commandText.AppendFormat("INTO [{0}] FROM [{1}] \n", tmpPandian4, tmpPandian2);
                    commandText.AppendLine("GROUP BY Goods_No,ColorID,Long");
                    commandText.AppendFormat("INSERT INTO [{0}] (Goods_No,ColorID,Long{1})\n", tmpPandian4, tmpGoods2Insert);
                    commandText.AppendLine("SELECT Goods_No,ColorID,Long");
                    commandText.AppendLine(NOTIN);
                    commandText.AppendFormat("FROM [{0}] \n", tmpPandian);
                    commandText.AppendLine("GROUP BY Goods_No,ColorID,Long");
                    commandText.AppendLine("SELECT Goods_No,ColorID,Long,'' Grade");
                    commandText.AppendLine(SUMS3);
                    commandText.AppendFormat("INTO [{0}] FROM [{1}] \n", tmpPandian3, tmpPandian4);
                    commandText.AppendLine("GROUP BY Goods_No,ColorID,Long");
                    commandText.AppendFormat("HAVING {0}", NOTIN2);
                    // The book-minus-count batch fills tmpPandian3 with the non-zero groups only.
                    dataAccess.ExecuteNonQuery(commandText.ToString());

                    //产生损益单，并插入明细
                    int num = 0;
                    string tmpQuantity = "##" + Guid.NewGuid().ToString().Replace("-", "");
                    string tmpKey = "##" + Guid.NewGuid().ToString().Replace("-", "");
                    DataAccess.CommandStruct commandStruct3 = new DataAccess.CommandStruct();
                    // One numbered row per goods goes to tmpQuantity, and the per-colour sums go
                    // to tmpKey under the same id.
                    commandStruct3.CommandText = "SELECT IDENTITY(INT,1,1) id,goods_no,grade," + SUMS2 + " quantity INTO [" + tmpQuantity + "] FROM [" + tmpPandian3 + "] GROUP BY goods_no,grade";
                    commandStruct3.CommandType = CommandType.Text;
                    num = dataAccess.ExecuteNonQuery(commandStruct3);
                    DataAccess.CommandStruct commandStruct4 = new DataAccess.CommandStruct();
                    commandStruct4.CommandText = "SELECT a.id,b.colorid,b.long" + SUMS3 + " INTO [" + tmpKey + "] FROM [" + tmpPandian3 + "] b INNER JOIN [" + tmpQuantity + "] a ON a.goods_no=b.goods_no AND a.grade=b.grade GROUP BY a.id,b.colorid,b.long";
                    commandStruct4.CommandType = CommandType.Text;
                    dataAccess.ExecuteNonQuery(commandStruct4);

                    commandText = new StringBuilder();
                    IDbDataParameter dataParameter = null;
                    List<IDbDataParameter> list = new List<IDbDataParameter>();
                    IDbConnection dbConnection = dataAccess.Connection;
                    // As before, the transaction covers only the balance steps up to Commit.
                    IDbTransaction dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        string maxBillId = string.Empty;
                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@prefix", DataAccess.DataType.String);
                        dataParameter.Value = "G";
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@tableName", DataAccess.DataType.String);
                        dataParameter.Value = "balance";
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@fieldName", DataAccess.DataType.String);
                        dataParameter.Value = "balanceId";
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@maxBillId", DataAccess.DataType.String, 10);
                        dataParameter.Direction = ParameterDirection.Output;
                        list.Add(dataParameter);
                        DataAccess.CommandStruct commandStruct_1 = new DataAccess.CommandStruct();
                        commandStruct_1.CommandText = "pn_GetMaxBillId";
                        IDataParameter[] idpArray_1 = list.ToArray();
                        commandStruct_1.Parameters = idpArray_1;
                        commandStruct_1.CommandType = CommandType.StoredProcedure;
                        dataAccess.NewCommand(commandStruct_1, dbConnection, dbTransaction).ExecuteNonQuery();
                        // An empty maxBillId makes BuildGoodsLabelByBalance skip all label work.
                        if (list[3].Value != DBNull.Value)
                            maxBillId = list[3].Value.ToString();

                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@balanceId", DataAccess.DataType.String);
                        dataParameter.Value = maxBillId;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@customer_Id", DataAccess.DataType.String);
                        dataParameter.Value = customerId;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@balance_date", DataAccess.DataType.String);
                        dataParameter.Value = date;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@operator", DataAccess.DataType.String);
                        dataParameter.Value = user;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@remark", DataAccess.DataType.String);
                        dataParameter.Value = "盘点自动产生" + (dsGoods == null ? "[全盘]" : "[抽盘]");
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@type", DataAccess.DataType.Int);
                        dataParameter.Value = 2;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@posted", DataAccess.DataType.Int);
                        dataParameter.Value = 1;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@postUser", DataAccess.DataType.String);
                        dataParameter.Value = user;
                        list.Add(dataParameter);

                        DataAccess.CommandStruct commandStruct_2 = new DataAccess.CommandStruct();
                        commandStruct_2.CommandText = "INSERT balance (balanceId,customer_Id,balance_date,operator,remark,type,posted,postedDate,postUser,Input_date)"
                            + " SELECT @balanceId,@customer_Id,@balance_date,@operator,@remark,@type,@posted,CONVERT(CHAR(10),GETDATE(),120),@postUser,CONVERT(CHAR(10),GETDATE(),120)";
                        commandStruct_2.CommandType = CommandType.Text;
                        IDataParameter[] idpArray_2 = list.ToArray();
                        commandStruct_2.Parameters = idpArray_2;
                        dataAccess.NewCommand(commandStruct_2, dbConnection, dbTransaction).ExecuteNonQuery();

                        //写入损益单商品表
                        commandText.Length = 0;
                        commandText.AppendLine("INSERT INTO BalanceGoods ( BalanceGoodsID, BalanceID, Goods_No, Grade, Quantity)");
                        // The goods and detail rows share the bill number plus the five-digit
                        // padded id as their key.
                        commandText.AppendLine("SELECT @MaxBillID + REPLACE(STR(ID, 5),' ','0') AS BalanceGoodsID, ");
                        commandText.AppendLine("       @MaxBillID AS BalanceID, Goods_No, Grade, Quantity");
                        commandText.AppendLine("FROM " + tmpQuantity);

                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@MaxBillID", DataAccess.DataType.String);
                        dataParameter.Value = maxBillId;
                        list.Add(dataParameter);

                        DataAccess.CommandStruct commandStruct_3 = new DataAccess.CommandStruct();
                        commandStruct_3.CommandType = CommandType.Text;
                        commandStruct_3.CommandText = commandText.ToString();
                        IDataParameter[] idpArray_3 = list.ToArray();
                        commandStruct_3.Parameters = idpArray_3;
                        dataAccess.NewCommand(commandStruct_3, dbConnection, dbTransaction).ExecuteNonQuery();

                        //写入损益单商品详情表
                        commandText.Length = 0;
                        commandText.AppendLine("INSERT INTO BalanceDetail ( BalanceGoodsID, ColorID, Long" + tmpGoods2Insert + ")");
                        commandText.AppendLine("SELECT @MaxBillID + REPLACE(STR(ID, 5),' ','0') AS BalanceGoodsID, ");
                        commandText.AppendLine("       ColorID, Long" + tmpGoods2Insert);
                        commandText.AppendLine("FROM " + tmpKey);

                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@MaxBillID", DataAccess.DataType.String);
                        dataParameter.Value = maxBillId;
                        list.Add(dataParameter);

                        DataAccess.CommandStruct commandStruct_4 = new DataAccess.CommandStruct();
                        commandStruct_4.CommandType = CommandType.Text;
                        commandStruct_4.CommandText = commandText.ToString();
                        IDataParameter[] idpArray_4 = list.ToArray();
                        commandStruct_4.Parameters = idpArray_4;
                        dataAccess.NewCommand(commandStruct_4, dbConnection, dbTransaction).ExecuteNonQuery();

                        DateTime dtLba = Torvoza.Core.ConvertService.ConvertToDateTime(date);
                        // The label links are built after BalanceGoods is filled and before the
                        // bill is posted.
                        BuildGoodsLabelByBalance(dataAccess, dbConnection, dbTransaction, dtLba, customerId, maxBillId);

                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@billId", DataAccess.DataType.String);
                        dataParameter.Value = maxBillId;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@postedUser", DataAccess.DataType.String);
                        dataParameter.Value = user;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@posted", DataAccess.DataType.Int);
                        dataParameter.Value = true;
                        list.Add(dataParameter);
                        DataAccess.CommandStruct commandStruct_5 = new DataAccess.CommandStruct();
                        commandStruct_5.CommandText = "pn_PostedShopBalance";
                        commandStruct_5.CommandType = CommandType.StoredProcedure;
                        IDataParameter[] idpArray_5 = list.ToArray();
                        commandStruct_5.Parameters = idpArray_5;
                        dataAccess.NewCommand(commandStruct_5, dbConnection, dbTransaction).ExecuteNonQuery();

                        commandText.Length = 0;
                        // Status and customer are updated only for labels linked to this bill.
                        commandText.AppendLine(" UPDATE GoodsLabel SET LabelStatus = 1");
                        commandText.AppendLine(" WHERE EXISTS( SELECT 1 FROM GoodsLabelBill ");
                        commandText.AppendLine("               WHERE AccBillType = '店铺损益' AND AccBillNo = '" + EscapeSqlValue(maxBillId) + "'");
                        commandText.AppendLine("                 AND GoodsLabel.LabelNo = GoodsLabelBill.LabelNo )");
                        dataAccess.NewCommand(commandText.ToString(), dbConnection, dbTransaction).ExecuteNonQuery();

                        commandText.Length = 0;
                        commandText.AppendLine(" UPDATE GoodsLabel SET Customer_ID = @Customer_ID");
                        commandText.AppendLine(" WHERE EXISTS( SELECT 1 FROM GoodsLabelBill ");
                        commandText.AppendLine("               WHERE AccBillType = '店铺损益' AND AccBillNo = '" + EscapeSqlValue(maxBillId) + "'");
                        commandText.AppendLine("                 AND GoodsLabel.LabelNo = GoodsLabelBill.LabelNo )");
                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
                        dataParameter.Value = customerId;
                        list.Add(dataParameter);
                        DataAccess.CommandStruct commandStruct_6 = new DataAccess.CommandStruct();
                        commandStruct_6.CommandType = CommandType.Text;
                        commandStruct_6.CommandText = commandText.ToString();
                        IDataParameter[] idpArray_6 = list.ToArray();
                        commandStruct_6.Parameters = idpArray_6;
                        dataAccess.NewCommand(commandStruct_6, dbConnection, dbTransaction).ExecuteNonQuery();

                        //更新单价和金额
                        string tmpPrice = "##" + Guid.NewGuid().ToString().Replace("-", "");
                        // Prices are filled from p_GetPriceByRetail into this bill's BalanceGoods
                        // rows by Goods_No.
                        list.Clear();
                        dataParameter = dataAccess.AddParameter("@customer_id", DataAccess.DataType.String);
                        dataParameter.Value = customerId;
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@goodsTable", DataAccess.DataType.String);
                        dataParameter.Value = "Goods";
                        list.Add(dataParameter);
                        dataParameter = dataAccess.AddParameter("@datatable", DataAccess.DataType.String);
                        dataParameter.Value = tmpPrice;
                        list.Add(dataParameter);
                        DataAccess.CommandStruct commandStruct_7 = new DataAccess.CommandStruct();
                        commandStruct_7.CommandText = "p_GetPriceByRetail";
                        commandStruct_7.CommandType = CommandType.StoredProcedure;
                        IDataParameter[] idpArray_7 = list.ToArray();
                        commandStruct_7.Parameters = idpArray_7;
                        dataAccess.NewCommand(commandStruct_7, dbConnection, dbTransaction).ExecuteNonQuery();

                        DataAccess.CommandStruct commandStruct_8 = new DataAccess.CommandStruct();
                        commandStruct_8.CommandText = "UPDATE A SET A.UnitPrice=B.UnitPrice,A.BalancePrice=B.BalancePrice FROM BalanceGoods A INNER JOIN " + tmpPrice + " B ON A.Goods_No=B.Goods_No"
                            + " WHERE A.BalanceID='" + EscapeSqlValue(maxBillId) + "'";
                        commandStruct_8.CommandType = CommandType.Text;
                        dataAccess.NewCommand(commandStruct_8, dbConnection, dbTransaction).ExecuteNonQuery();
                        dbTransaction.Commit();
                    }
                    catch
                    {
                        // A failure undoes the whole balance bill before the exception is
                        // rethrown.
                        dbTransaction.Rollback();
                        throw;
                    }
                }
                #endregion

                // With createHisCStock false, the existing history stock for this date is neither
                // deleted nor rewritten.
                if (createHisCStock)
                {
                    //写入历史库存
                    string stockTable = "";
                    //取得店铺库存表名
                    stockTable = "p_GetHStockTableNameByCustomer";
                    IDataParameter[] parameters1 = new IDataParameter[]
				    {
					    dataAccess.AddParameter("@Customer_ID",DataAccess.DataType.String),
					    dataAccess.AddParameter("@StockDate",DataAccess.DataType.String),
					    dataAccess.AddParameter("@StockTable",DataAccess.DataType.String,200)
				    };
                    parameters1[0].Value = customerId;
                    parameters1[1].Value = date;
                    parameters1[2].Direction = ParameterDirection.Output;
                    DataAccess.CommandStruct commandStructA = new DataAccess.CommandStruct();
                    commandStructA.CommandText = "p_GetHStockTableNameByCustomer";
                    commandStructA.Parameters = parameters1;
                    commandStructA.CommandType = CommandType.StoredProcedure;
                    dataAccess.ExecuteNonQuery(commandStructA);
                    string strStockTable = parameters1[2].Value.ToString();
                    //删除已有历史库存
                    dataAccess.ExecuteNonQuery("p_DeleteHStockByCustomer '" + EscapeSqlValue(customerId) + "', '" + EscapeSqlValue(date) + "'");


                    //创建临时表
                    if ((int)dataAccess.ExecuteScalar("Select Count(*) From " + tmpPandian) > 0)
                    {
                        // The history table is recreated and filled only when the merged counts
                        // are not empty.
                        dataAccess.ExecuteNonQuery("p_CreateHStockTableByCustomer '" + EscapeSqlValue(customerId) + "', '" + EscapeSqlValue(date) + "'");
                        stockTable = "";
                        stockTable = stockTable + "INSERT INTO [" + strStockTable + "]";
                        stockTable = stockTable + "     (Goods_No, Grade, ColorID, Long" + tmpGoods2Insert + ")";
                        stockTable = stockTable + " SELECT Goods_No, Grade, ColorID, Long" + SUMS3;
                        stockTable = stockTable + " FROM [" + tmpPandian + "]";
                        stockTable = stockTable + " GROUP BY Goods_No, Grade, ColorID, Long";

                        dataAccess.ExecuteNonQuery(stockTable);
                        //写入历史库存
                        dataAccess.ExecuteNonQuery("p_InsertHStockByCustomer '" + EscapeSqlValue(customerId) + "', '" + EscapeSqlValue(date) + "'");
                    }
                }

                // The analysed flag is set after the optional history step, outside any
                // transaction.
                StringBuilder st = new StringBuilder();
                st.Length = 0;
                st.AppendLine(" UPDATE A SET IsPdStockAnalyse = 1");
                st.AppendLine(" FROM PdStock A");
                st.AppendLine(" WHERE A.Posted = 1 AND A.[Type] = 2 AND A.Customer_Id = @customerId AND A.PdStock_Date = @date");
                IDataParameter[] idpArray_9 = new IDataParameter[]
				{
					dataAccess.AddParameter("@customerId",DataAccess.DataType.String),
					dataAccess.AddParameter("@date",DataAccess.DataType.String)
				};
                idpArray_9[0].Value = customerId;
                idpArray_9[1].Value = date;
                DataAccess.CommandStruct commandStruct_9 = new DataAccess.CommandStruct();
                commandStruct_9.CommandText = st.ToString();
                commandStruct_9.CommandType = CommandType.Text;
                commandStruct_9.Parameters = idpArray_9;
                dataAccess.ExecuteNonQuery(commandStruct_9);
            }
            catch
            {
                throw;
            }
            finally
            {
                // The connection is closed on every path and ManualConnection is reset.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        private static void BuildGoodsLabelByBalance(DataAccess dataAccess, IDbConnection connection, IDbTransaction transaction, DateTime date , string customer_id , string balanceId)
        {
            // No labels are linked when there is no balance number, for example when
            // pn_GetMaxBillId returned DBNull and maxBillId stayed empty.
            if (string.IsNullOrEmpty(balanceId)) 
                   return;
            StringBuilder commandText = new StringBuilder();
            // tbDxpd holds the posted Type 2 bills of the three count passes for this customer and
            // date. The date is sent as a DateTime here, while the summary queries pass it as a
            // string.
            string tbDxpd = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
            commandText.Length = 0;
            commandText.AppendLine("SELECT PdStockID, PdTimes");
            commandText.AppendLine("INTO " + tbDxpd);
            commandText.AppendLine("FROM PdStock");
            commandText.AppendLine("WHERE Posted = 1 AND Type = 2 AND PdTimes IN ('一盘','二盘','三盘')");
            commandText.AppendLine("  AND Customer_ID = @Customer_ID");
            commandText.AppendLine("  AND PdStock_Date = @PdStock_Date");

            List<IDbDataParameter> list = new List<IDbDataParameter>();
            list.Clear();
            IDbDataParameter dataParameter = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
            dataParameter.Value = customer_id;
            list.Add(dataParameter);
            dataParameter = dataAccess.AddParameter("@PdStock_Date", DataAccess.DataType.DateTime);
            dataParameter.Value = date;
            list.Add(dataParameter);
            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandType = CommandType.Text;
            commandStruct.CommandText = commandText.ToString();
            IDataParameter[] idpArray = list.ToArray();
            commandStruct.Parameters = idpArray;
            // Every command here runs on the caller's connection and transaction, so the
            // GoodsLabelBill inserts roll back together with the balance bill.
            dataAccess.NewCommand(commandStruct, connection, transaction).ExecuteNonQuery();

            string tbPdLbl = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
            commandText.Length = 0;
            // tbPdLbl lists every label linked to those bills as '店铺盘点单', together with its pass
            // and goods number.
            commandText.AppendLine("SELECT C.PdStockID, C.PdTimes, B.LabelNo, B.Goods_No ");
            commandText.AppendLine("INTO " + tbPdLbl);
            commandText.AppendLine("FROM GoodsLabelBill A");
            commandText.AppendLine("     INNER JOIN [" + tbDxpd + "] C ON A.AccBillNo = C.PdStockID");
            commandText.AppendLine("     INNER JOIN GoodsLabel B ON A.LabelNo = B.LabelNo");
            commandText.AppendLine("WHERE A.AccBillType = '店铺盘点单' ");
            // rowCount is the row count reported for the SELECT INTO. When no stocktake label
            // exists, nothing more is done.
            int rowCount = dataAccess.NewCommand(commandText.ToString(), connection, transaction).ExecuteNonQuery();
            if (rowCount > 0)
            {
                string tbPcbj = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
                commandText.Length = 0;
                // tbPcbj keeps labels from one pass per goods: all '三盘' labels first, then '二盘'
                // labels only for goods not yet present, then '一盘' labels in the same way.
                // Example: goods G with labels in '一盘' and '二盘' keeps only its '二盘' labels.
                commandText.AppendLine("SELECT LabelNo, Goods_No");
                commandText.AppendLine("INTO " + tbPcbj);
                commandText.AppendLine("FROM " + tbPdLbl);
                commandText.AppendLine("WHERE PdTimes = '三盘'");
                dataAccess.NewCommand(commandText.ToString(), connection, transaction).ExecuteNonQuery();

                commandText.Length = 0;
                commandText.AppendLine("INSERT INTO " + tbPcbj + "( LabelNo, Goods_No )");
                commandText.AppendLine("SELECT LabelNo, Goods_No");
                commandText.AppendLine("FROM " + tbPdLbl + " A");
                commandText.AppendLine("WHERE A.PdTimes = '二盘'");
                commandText.AppendLine("  AND NOT EXISTS(SELECT 1 FROM " + tbPcbj + " R WHERE A.Goods_No = R.Goods_No)");
                dataAccess.NewCommand(commandText.ToString(), connection, transaction).ExecuteNonQuery();

                commandText.Length = 0;
                commandText.AppendLine("INSERT INTO " + tbPcbj + "( LabelNo, Goods_No )");
                commandText.AppendLine("SELECT LabelNo, Goods_No");
                commandText.AppendLine("FROM " + tbPdLbl + " A");
                commandText.AppendLine("WHERE A.PdTimes = '一盘'");
                commandText.AppendLine("  AND NOT EXISTS(SELECT 1 FROM " + tbPcbj + " R WHERE A.Goods_No = R.Goods_No)");
                dataAccess.NewCommand(commandText.ToString(), connection, transaction).ExecuteNonQuery();



                string tbBhcp = "##" + System.Guid.NewGuid().ToString().Replace("-", "");

                // tbBhcp collects labels that have a bill of another type dated after the
                // stocktake. The stored procedure p_GetLabelAfterDate is used when the database
                // has it, and it receives the stocktake day itself.
                if (new GenericBusiness().IsExistObject("p_GetLabelAfterDate", "IsProcedure"))
                {
                    list.Clear();
                    dataParameter = dataAccess.AddParameter("@Date", DataAccess.DataType.DateTime);
                    dataParameter.Value = date.Date ;
                    list.Add(dataParameter);
                    dataParameter = dataAccess.AddParameter("@NotContainBillType", DataAccess.DataType.String);
                    dataParameter.Value = "店铺盘点单";
                    list.Add(dataParameter);
                    dataParameter = dataAccess.AddParameter("@DataTable", DataAccess.DataType.String);
                    dataParameter.Value = tbBhcp;
                    list.Add(dataParameter);
                    commandStruct = new DataAccess.CommandStruct();
                    commandStruct.CommandType = CommandType.StoredProcedure;
                    commandStruct.CommandText = "p_GetLabelAfterDate";
                    idpArray = list.ToArray();
                    commandStruct.Parameters = idpArray;
                    dataAccess.NewCommand(commandStruct, connection, transaction).ExecuteNonQuery();
                }
                else
                {
                    // The fallback compares dbo.GetLabelBillDate with midnight of the next day, so
                    // only bills from the day after the stocktake onward count.
                    commandText.Length = 0;
                    commandText.AppendLine("SELECT DISTINCT A.LabelNo");
                    commandText.AppendLine("INTO " + tbBhcp);
                    commandText.AppendLine("FROM GoodsLabelBill A");
                    commandText.AppendLine("WHERE AccBillType <> @AccBillType ");
                    commandText.AppendLine("  AND dbo.GetLabelBillDate(AccBillType, AccBillNo, UpdateTime) >= @Date");

                    list.Clear();
                    dataParameter = dataAccess.AddParameter("@Date", DataAccess.DataType.DateTime);
                    dataParameter.Value = date.AddDays(1).Date;
                    list.Add(dataParameter);
                    dataParameter = dataAccess.AddParameter("@AccBillType", DataAccess.DataType.String);
                    dataParameter.Value = "店铺盘点单";
                    list.Add(dataParameter);
                    commandStruct = new DataAccess.CommandStruct();
                    commandStruct.CommandType = CommandType.Text;
                    commandStruct.CommandText = commandText.ToString();
                    idpArray = list.ToArray();
                    commandStruct.Parameters = idpArray;
                    dataAccess.NewCommand(commandStruct, connection, transaction).ExecuteNonQuery();
                }

                commandText.Length = 0;
                // Both tables get an index on LabelNo for the NOT EXISTS lookups below. The same
                // index name on two different tables does not clash.
                commandText.AppendFormat("CREATE NONCLUSTERED INDEX [IX_LabelNo]ON [dbo].[{0}] ([LabelNo])", tbBhcp);
                dataAccess.NewCommand(commandText.ToString(), connection, transaction).ExecuteNonQuery();

                commandText.Length = 0;
                commandText.AppendFormat("CREATE NONCLUSTERED INDEX [IX_LabelNo]ON [dbo].[{0}] ([LabelNo])", tbPcbj);
                dataAccess.NewCommand(commandText.ToString(), connection, transaction).ExecuteNonQuery(); 



                // tbGenerate picks labels at this customer with LabelStatus 2 whose goods appear
                // in this balance bill. It excludes labels found in a count (tbPcbj) and labels
                // that have a later bill (tbBhcp).
                string tbGenerate = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
                commandText.Length = 0;
                commandText.AppendLine("SELECT LabelNo ");
                commandText.AppendLine("INTO " + tbGenerate);
                commandText.AppendLine("FROM GoodsLabel A");
                commandText.AppendLine("WHERE LabelStatus = 2");
                commandText.AppendLine("  AND Customer_ID = @Customer_ID");
                commandText.AppendLine("  AND EXISTS(SELECT 1 FROM BalanceGoods WHERE BalanceID = @BalanceID AND A.Goods_No = BalanceGoods.Goods_No )");
                commandText.AppendLine("  AND NOT EXISTS(SELECT 1 FROM " + tbPcbj + " R WHERE A.LabelNo = R.LabelNo )");
                commandText.AppendLine("  AND NOT EXISTS(SELECT 1 FROM " + tbBhcp + " L WHERE A.LabelNo = L.LabelNo )");
                list.Clear();
                dataParameter = dataAccess.AddParameter("@Customer_ID", DataAccess.DataType.String);
                dataParameter.Value = customer_id;
                list.Add(dataParameter);
                dataParameter = dataAccess.AddParameter("@BalanceID", DataAccess.DataType.String);
                dataParameter.Value = balanceId;
                list.Add(dataParameter);
                commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandType = CommandType.Text;
                commandStruct.CommandText = commandText.ToString();
                idpArray = list.ToArray();
                commandStruct.Parameters = idpArray;
                dataAccess.NewCommand(commandStruct, connection, transaction).ExecuteNonQuery();

                commandText.Length = 0;
                // Each picked label is linked to the balance bill as '店铺损益', with an empty
                // CartonMark and the current server time. The caller then updates the status and
                // customer of exactly these links.
                commandText.AppendLine("INSERT INTO GoodsLabelBill( LabelNo, AccBillType, AccBillNo, CartonMark, UpdateTime )");
                commandText.AppendLine("SELECT LabelNo, @AccBillType , @AccBillNo, @CartonMark, GETDATE()");
                commandText.AppendLine("FROM " + tbGenerate);
                list.Clear();
                dataParameter = dataAccess.AddParameter("@AccBillType", DataAccess.DataType.String);
                dataParameter.Value = "店铺损益";
                list.Add(dataParameter);
                dataParameter = dataAccess.AddParameter("@AccBillNo", DataAccess.DataType.String);
                dataParameter.Value = balanceId;
                list.Add(dataParameter);
                dataParameter = dataAccess.AddParameter("@CartonMark", DataAccess.DataType.String);
                dataParameter.Value = string.Empty;
                list.Add(dataParameter);
                commandStruct = new DataAccess.CommandStruct();
                commandStruct.CommandType = CommandType.Text;
                commandStruct.CommandText = commandText.ToString();
                idpArray = list.ToArray();
                commandStruct.Parameters = idpArray;
                dataAccess.NewCommand(commandStruct, connection, transaction).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 记账盘点单
        /// </summary>
        /// <param name="billId">盘点单号</param>
        /// <param name="jzUser">记账人</param>
        /// <param name="jz">记账或反记账</param>
        public void JiZhangShopStocktake(string billId, string jzUser, bool jz)
        {
            // Like posting, JiZhang goes through one stored procedure. No explicit transaction or
            // ManualConnection is set here.
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[]
				{
					dataAccess.AddParameter("@billId",DataAccess.DataType.String),
					dataAccess.AddParameter("@JiZhangUser",DataAccess.DataType.String),
					dataAccess.AddParameter("@JiZhang",DataAccess.DataType.Int)
				};
            parameters[0].Value = billId;
            parameters[1].Value = jzUser;
            // jz true sends 1 and false sends -1, the same convention as PostedShopStocktake.
            parameters[2].Value = jz ? 1 : -1;

            DataAccess.CommandStruct commandStruct = new DataAccess.CommandStruct();
            commandStruct.CommandText = "pn_JiZhangShopStocktake";
            commandStruct.CommandType = CommandType.StoredProcedure;
            commandStruct.Parameters = parameters;
            dataAccess.ExecuteNonQuery(commandStruct);
        }
    }
}
