/*
 * Saves a shop sale in two stages: first each part of the sale is copied into its own global
 * temporary table, then one save procedure reads those tables and returns the new bill id. The
 * staging writes run on one connection that is kept open but are not part of any transaction. The
 * save procedure, the follow-up inserts keyed by the returned bill id, and the stock write all run
 * inside one transaction that is committed before the log is written. The class also lists every
 * sale id, asks whether a sale is posted, and works out a customer's sales against its performance
 * targets.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Dorvitec.DB;
using LorsaTix.Base;
namespace LorsaTix
{
	public partial class ShopSalesBusiness
	{
		/// <summary>
		/// Returns the trimmed bill id that the save procedure writes to its output parameter. The
		/// argument ex is appended to the procedure name, and any "]" in it is doubled so the whole
		/// name stays one bracketed identifier. For example, "V2" gives [pn_SaveShopSalesV2], and
		/// null gives [pn_SaveShopSales]. Any failure rolls back an open transaction and rethrows
		/// the exception.
		/// </summary>
		public string SaveShopSales_Proc(LorsaTix.Base.ShopSales shopSales,string ex)
		{
			DataAccess dataAccess = new DataAccess();
			// Set to true only between BeginTransaction and Commit, so the catch block rolls back
			// only a transaction that is still open.
			bool dataAccessTransFlag = false;
			IDbTransaction transaction = null;
			try
			{
				// Read before any staging starts. The value is passed unchanged to WriteStock at
				// the end.
				int iMaximumNumberSize = new LorsaTix.GenericBusiness().GetMaxSizeCount();
				// Decides which table set gets the scale rows and the stock write: the Check
				// tables when true, the CheckL tables otherwise.
				bool bSelfCustomer = new LorsaTix.CustomerBusiness().IsSelfCustomer(shopSales.CustomerId);

				// The staging tables start with "##", which makes them SQL Server global temporary
				// tables; these are dropped once the session that created them ends. Later steps
				// read the tables and open the transaction on dataAccess.Connection, so all the
				// work relies on one connection being kept open. The finally block closes it and
				// clears this flag.
				dataAccess.ManualConnection = true;

                // Each name is "##" followed by a GUID in "N" format (32 hex digits with no
                // dashes). This keeps concurrent saves from clashing in the shared global
                // temporary namespace.
                string sGenericTable = "##" + System.Guid.NewGuid().ToString("N");
                string sDetailTable = "##" + System.Guid.NewGuid().ToString("N");
                string sPayTable = "##" + System.Guid.NewGuid().ToString("N");
                string sVipTable = "##" + System.Guid.NewGuid().ToString("N");
                string sTokenTable = "##" + System.Guid.NewGuid().ToString("N");
                string ReturnTokenTable = "##" + System.Guid.NewGuid().ToString("N");
                string exTable = "##" + System.Guid.NewGuid().ToString("N");

                // 创建exTable
				DataAccess.CommandStruct csExTable = new DataAccess.CommandStruct();
                // Holds optional name/value pairs for the save procedure. A row is written only
                // when a flag is set or an amount is non-zero, so a missing name means the
                // default. For example, a CounteractAmount of 0 adds no row.
                csExTable.CommandText = string.Format("CREATE TABLE [{0}] (NAME VARCHAR(50),DATA VARCHAR(1000))", exTable);
				csExTable.CommandType = CommandType.Text;
				dataAccess.ExecuteNonQuery(csExTable);

                if (shopSales.IsNewVipCard)
                {
                    DataAccess.CommandStruct csNewVipCard = new DataAccess.CommandStruct();
                    // Flags such as this one are stored as the text "1". The DATA column is
                    // VARCHAR(1000), so every value goes in as text.
                    csNewVipCard.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('IsNewVipCard',@Data)", exTable);
                    csNewVipCard.Parameters = new IDataParameter[] { dataAccess.AddParameter("Data", DataAccess.DataType.Char) };
                    csNewVipCard.Parameters[0].Value = "1";
                    csNewVipCard.CommandType = CommandType.Text;
                    dataAccess.ExecuteNonQuery(csNewVipCard);
                }

                if (shopSales.CounteractIntegral != decimal.Zero)
                {
                    DataAccess.CommandStruct csCounterIntegral = new DataAccess.CommandStruct();
                    csCounterIntegral.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('CounteractIntegral',@Data)", exTable);
                    csCounterIntegral.Parameters = new IDataParameter[] { dataAccess.AddParameter("Data", DataAccess.DataType.Char) };
                    // The decimal is stored as its ToString text, and the save procedure reads it
                    // back from the text column.
                    csCounterIntegral.Parameters[0].Value = shopSales.CounteractIntegral.ToString();
                    csCounterIntegral.CommandType = CommandType.Text;
                    dataAccess.ExecuteNonQuery(csCounterIntegral);
                }

                if (shopSales.CounteractAmount != decimal.Zero)
                {
                    DataAccess.CommandStruct csCounterAmount = new DataAccess.CommandStruct();
                    csCounterAmount.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('CounteractAmount',@Data)", exTable);
                    csCounterAmount.Parameters = new IDataParameter[] { dataAccess.AddParameter("Data", DataAccess.DataType.Char) };
                    csCounterAmount.Parameters[0].Value = shopSales.CounteractAmount.ToString();
                    csCounterAmount.CommandType = CommandType.Text;
                    dataAccess.ExecuteNonQuery(csCounterAmount);
                }

                if (shopSales.Recheck)
                {
                    DataAccess.CommandStruct csRecheck = new DataAccess.CommandStruct();
                    // Same "1" marker as the other flags, but written as a literal in the SQL
                    // instead of as a parameter.
                    csRecheck.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('Recheck','1')", exTable);
					csRecheck.CommandType = CommandType.Text;
					dataAccess.ExecuteNonQuery(csRecheck); 
				}

				if (shopSales.UseVipSystem)
                {
                    DataAccess.CommandStruct csUseVipSystem = new DataAccess.CommandStruct();
                    csUseVipSystem.CommandText = string.Format("INSERT INTO [{0}] (NAME,DATA) VALUES('UseVipSystem',@Data)", exTable);
                    csUseVipSystem.Parameters = new IDataParameter[] { dataAccess.AddParameter("Data", DataAccess.DataType.Char) };
                    csUseVipSystem.Parameters[0].Value = "1";
                    csUseVipSystem.CommandType = CommandType.Text;
                    dataAccess.ExecuteNonQuery(csUseVipSystem);
				}

				//CreateDetailTable
				IDataParameter[] dpsCreateDetailTable = { 
					dataAccess.AddParameter("@tmpTable", DataAccess.DataType.Char)
				};
				// Only the table name is passed. The procedure defines the table's columns, and
				// the later insert and save procedures depend on that layout.
				dpsCreateDetailTable[0].Value = sDetailTable;
				DataAccess.CommandStruct csCreateDetailTable = new DataAccess.CommandStruct();
				csCreateDetailTable.CommandText = "pn_CreateDetailTable";
				csCreateDetailTable.Parameters = dpsCreateDetailTable;
				csCreateDetailTable.CommandType = CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(csCreateDetailTable);

				//CreateShopSalesTable
				IDataParameter[] dpsCreateShopSalesTable = { 
					dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.Char)
				};
				dpsCreateShopSalesTable[0].Value = sGenericTable;
				DataAccess.CommandStruct csCreateShopSalesTable = new DataAccess.CommandStruct();
				csCreateShopSalesTable.CommandText = "pn_CreateShopSalesTable";
				csCreateShopSalesTable.Parameters = dpsCreateShopSalesTable;
				csCreateShopSalesTable.CommandType = CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(csCreateShopSalesTable);
							
				//CreateShopSalesPayTable
				IDataParameter[] dpsCreateShopSalesPayTable = { 
					dataAccess.AddParameter("@tmpPay", DataAccess.DataType.Char)
				};
				dpsCreateShopSalesPayTable[0].Value = sPayTable;
				DataAccess.CommandStruct csCreateShopSalesPayTable = new DataAccess.CommandStruct();
				csCreateShopSalesPayTable.CommandText = "pn_CreateShopSalesPayTable";
				csCreateShopSalesPayTable.Parameters = dpsCreateShopSalesPayTable;
				csCreateShopSalesPayTable.CommandType = CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(csCreateShopSalesPayTable);
					
				//CreateShopSalesVipTable
				IDataParameter[] dpsCreateShopSalesVipTable = { 
					dataAccess.AddParameter("@tmpVip", DataAccess.DataType.Char)
				};
				dpsCreateShopSalesVipTable[0].Value = sVipTable;
				DataAccess.CommandStruct csCreateShopSalesVipTable = new DataAccess.CommandStruct();
				csCreateShopSalesVipTable.CommandText = "pn_CreateShopSalesVipTable";
				csCreateShopSalesVipTable.Parameters = dpsCreateShopSalesVipTable;
				csCreateShopSalesVipTable.CommandType = CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(csCreateShopSalesVipTable);

                // 创建TokenCoil临时表
                DataAccess.CommandStruct csCreateShopSalesTokenTable = new DataAccess.CommandStruct();
                // SELECT TOP 0 ... INTO creates an empty table whose TokenCoilID column has the
                // same type as the one in TokenCoil.
                csCreateShopSalesTokenTable.CommandText = string.Format("SELECT TOP 0 TokenCoilID INTO [{0}] FROM TokenCoil", sTokenTable);
                csCreateShopSalesTokenTable.CommandType = CommandType.Text;
                dataAccess.ExecuteNonQuery(csCreateShopSalesTokenTable);

                // 创建ReturnTokenCoil临时表
                DataAccess.CommandStruct csCreateShopSalesReturnTokenTable = new DataAccess.CommandStruct();
                // There is no source table for this one, so CAST(NULL AS VARCHAR(50)) sets the
                // column type and TOP 0 keeps the table empty.
                csCreateShopSalesReturnTokenTable.CommandText = string.Format("SELECT TOP 0 CAST(NULL AS VARCHAR(50)) ReturnTokenCoilID INTO [{0}]", ReturnTokenTable);
                csCreateShopSalesReturnTokenTable.CommandType = CommandType.Text;
                dataAccess.ExecuteNonQuery(csCreateShopSalesReturnTokenTable);

				//InsertDetailTable
				foreach(BillDetail Item in shopSales.Detail){
					// Null detail lines are skipped. A null Detail array would throw in foreach;
					// that exception is caught, no transaction is open yet, and it is rethrown.
					if (Item == null) continue;
					IDataParameter[] dpsInsertDetailTable = {  
					   dataAccess.AddParameter("@tmpTable", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@goodsId", DataAccess.DataType.Char), 
					   dataAccess.AddParameter("@colorId", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@goodsLong", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@goodsSize", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@number",DataAccess.DataType.Integer), 
					   dataAccess.AddParameter("@retailPrice", DataAccess.DataType.Money),
					   dataAccess.AddParameter("@balancePrice", DataAccess.DataType.Money),
					   dataAccess.AddParameter("@factPrice", DataAccess.DataType.Money),
					   dataAccess.AddParameter("@discount", DataAccess.DataType.Money),
					   dataAccess.AddParameter("@status", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@salesMan", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@Integral", DataAccess.DataType.Money),
					   dataAccess.AddParameter("@ShouQuanRen", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@SizeField", DataAccess.DataType.Char)};
					   // The values are assigned by index, so their order must match the parameter
					   // list above, running from @tmpTable at 0 to @SizeField at 14.
					   dpsInsertDetailTable[0].Value = sDetailTable;
					   dpsInsertDetailTable[1].Value = Item.GoodsId;
					   dpsInsertDetailTable[2].Value = Item.ColorId;
					   dpsInsertDetailTable[3].Value = Item.GoodsLong;
					   dpsInsertDetailTable[4].Value = Item.GoodsSize;
					   dpsInsertDetailTable[5].Value = Item.Number;
					   dpsInsertDetailTable[6].Value = Item.RetailPrice;
					   dpsInsertDetailTable[7].Value = Item.BalancePrice;
					   dpsInsertDetailTable[8].Value = Item.FactPrice;
					   dpsInsertDetailTable[9].Value = Item.Discount;
					   dpsInsertDetailTable[10].Value = Item.Status;
					   dpsInsertDetailTable[11].Value = Item.SalesMan;
					   dpsInsertDetailTable[12].Value = Item.Integral;
					   dpsInsertDetailTable[13].Value = Item.ShouQuanRen;
					   dpsInsertDetailTable[14].Value = Item.SizeField;
					DataAccess.CommandStruct csInsertDetailTable = new DataAccess.CommandStruct();
					csInsertDetailTable.CommandText = "pn_InsertDetailTable";
					csInsertDetailTable.CommandType = CommandType.StoredProcedure;
					csInsertDetailTable.Parameters = dpsInsertDetailTable;
					dataAccess.ExecuteNonQuery(csInsertDetailTable);
				}

				//InsertShopSalesTable
				IDataParameter[] dpsInsertShopSalesTable = {  
					dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.Char), 
					dataAccess.AddParameter("@customerId", DataAccess.DataType.Char), 
					dataAccess.AddParameter("@checkDate",DataAccess.DataType.DateTime),
					dataAccess.AddParameter("@remark", DataAccess.DataType.Char),
					dataAccess.AddParameter("@operator", DataAccess.DataType.Char), 
					dataAccess.AddParameter("@vipId", DataAccess.DataType.Char),
					dataAccess.AddParameter("@posted", DataAccess.DataType.Char),
					dataAccess.AddParameter("@postedDate", DataAccess.DataType.DateTime),
					dataAccess.AddParameter("@postedUser", DataAccess.DataType.Char),
					dataAccess.AddParameter("@inputDate", DataAccess.DataType.DateTime),
					dataAccess.AddParameter("@checkTime", DataAccess.DataType.DateTime),
					dataAccess.AddParameter("@className", DataAccess.DataType.Char),
					dataAccess.AddParameter("@manualId", DataAccess.DataType.Char),
					dataAccess.AddParameter("@MachineID", DataAccess.DataType.Char),
					dataAccess.AddParameter("@PaymentWay", DataAccess.DataType.Char), 
					dataAccess.AddParameter("@PaymentWay1", DataAccess.DataType.Char),
					dataAccess.AddParameter("@Money3",DataAccess.DataType.Money)
				};
				// The sale header becomes one row in the generic staging table, and that table's
				// name is also passed to the save procedure later.
				dpsInsertShopSalesTable[0].Value=sGenericTable;
				dpsInsertShopSalesTable[1].Value = shopSales.CustomerId;
				dpsInsertShopSalesTable[2].Value = shopSales.SalesDate;
				dpsInsertShopSalesTable[3].Value = shopSales.Remark;
				dpsInsertShopSalesTable[4].Value = shopSales.UserId;
				dpsInsertShopSalesTable[5].Value = shopSales.VipId;
				// The @posted value is always 1, whatever the ShopSales object holds.
				dpsInsertShopSalesTable[6].Value = 1;
				dpsInsertShopSalesTable[7].Value = shopSales.PostedDate;
				dpsInsertShopSalesTable[8].Value = shopSales.PostedUser;
				dpsInsertShopSalesTable[9].Value = shopSales.InputDate;
				dpsInsertShopSalesTable[10].Value = shopSales.SalesTime;
				dpsInsertShopSalesTable[11].Value = shopSales.ClassName;
				dpsInsertShopSalesTable[12].Value = shopSales.ManualId;
				dpsInsertShopSalesTable[13].Value = shopSales.MachineID;
				dpsInsertShopSalesTable[14].Value = shopSales.PaymentWay;
				dpsInsertShopSalesTable[15].Value = shopSales.PaymentWay1;
				dpsInsertShopSalesTable[16].Value = shopSales.Money3;
				DataAccess.CommandStruct csInsertShopSalesTable = new DataAccess.CommandStruct();
				csInsertShopSalesTable.CommandText = "pn_InsertShopSalesTable";
				csInsertShopSalesTable.Parameters = dpsInsertShopSalesTable;
				csInsertShopSalesTable.CommandType = CommandType.StoredProcedure;
				dataAccess.ExecuteNonQuery(csInsertShopSalesTable);

				//InsertShopSalesPayTable
				foreach(SalesPay Item in shopSales.SalesPay){
					// Each non-null payment line becomes one procedure call. Null entries are
					// skipped.
					if (Item == null) continue;
					IDataParameter[] dpsInsertShopSalesPayTable = {  
					dataAccess.AddParameter("@tmpPay", DataAccess.DataType.Char),
					dataAccess.AddParameter("@paymentId",DataAccess.DataType.Char), 
					dataAccess.AddParameter("@payMoney",DataAccess.DataType.Money), 
					dataAccess.AddParameter("@balance",DataAccess.DataType.Money)
					};
					dpsInsertShopSalesPayTable[0].Value = sPayTable;
					dpsInsertShopSalesPayTable[1].Value = Item.PaymentId;
					dpsInsertShopSalesPayTable[2].Value = Item.PayMoney;
					dpsInsertShopSalesPayTable[3].Value = Item.Balance;

					DataAccess.CommandStruct csInsertShopSalesPayTable = new DataAccess.CommandStruct();
					csInsertShopSalesPayTable.CommandText = "pn_InsertShopSalesPayTable";
					csInsertShopSalesPayTable.CommandType = CommandType.StoredProcedure;
					csInsertShopSalesPayTable.Parameters = dpsInsertShopSalesPayTable;
					dataAccess.ExecuteNonQuery(csInsertShopSalesPayTable);
				}
				//InsertShopSalesVipTable
				foreach(CheckVipAmount Item in shopSales.CheckVipAmount){
					// Each non-null VIP amount line becomes one staged row. Null entries are
					// skipped.
					if (Item == null) continue;
					IDataParameter[] dpsInsertShopSalesVipTable = {  
					dataAccess.AddParameter("@tmpVip", DataAccess.DataType.Char),
					dataAccess.AddParameter("@vip",DataAccess.DataType.Char), 
					dataAccess.AddParameter("@amount",DataAccess.DataType.Money) 
					};
					dpsInsertShopSalesVipTable[0].Value = sVipTable;
					dpsInsertShopSalesVipTable[1].Value = Item.Vip;
					dpsInsertShopSalesVipTable[2].Value = Item.Amount;
					DataAccess.CommandStruct csInsertShopSalesVipTable = new DataAccess.CommandStruct();
					csInsertShopSalesVipTable.CommandText = "pn_InsertShopSalesVipTable";
					csInsertShopSalesVipTable.CommandType = CommandType.StoredProcedure;
					csInsertShopSalesVipTable.Parameters = dpsInsertShopSalesVipTable;
					dataAccess.ExecuteNonQuery(csInsertShopSalesVipTable);
				}

				// 插入TokenCoil临时表
				foreach(TokenCoil Item in shopSales.TokenCoil)
				{
					if (Item == null) continue;
					DataAccess.CommandStruct insertTokenSales = new DataAccess.CommandStruct();
                    insertTokenSales.CommandText = string.Format("INSERT [{0}] VALUES(@TokenCoilID)", sTokenTable);
                    insertTokenSales.Parameters = new IDataParameter[] { dataAccess.AddParameter("@TokenCoilID", DataAccess.DataType.Char) };
                    // A null TokenCoilId is stored as an empty string, so the row is still
                    // inserted.
                    insertTokenSales.Parameters[0].Value = (object)Item.TokenCoilId ?? string.Empty;
					insertTokenSales.CommandType = CommandType.Text;
					dataAccess.ExecuteNonQuery(insertTokenSales);
				}

				// 插入退货卷TokenCoil临时表
				foreach (string Item in shopSales.ReturnTokenCoil)
				{
					// Unlike the loops above, null items are not skipped. A null return token id
					// is stored as an empty string.
					DataAccess.CommandStruct insertTokenSales = new DataAccess.CommandStruct();
                    insertTokenSales.CommandText = string.Format("INSERT [{0}] VALUES(@ReturnTokenCoilID)", ReturnTokenTable);
                    insertTokenSales.Parameters = new IDataParameter[] { dataAccess.AddParameter("@ReturnTokenCoilID", DataAccess.DataType.Char) };
                    insertTokenSales.Parameters[0].Value = Item ?? string.Empty;
					insertTokenSales.CommandType = CommandType.Text;
					dataAccess.ExecuteNonQuery(insertTokenSales);
				}

                string psrTable = string.Empty;
                if (shopSales.CheckSPromoEx != null)
                {
                    shopSales.CheckSPromoEx.TableName = "CheckSPromoEx";
                    // TableName is set before the DataTable is copied into a temporary table. The
                    // name returned by DataTableToSqlTmpTable is the one read after the save.
                    psrTable = dataAccess.DataTableToSqlTmpTable(string.Empty, shopSales.CheckSPromoEx);
                }
                string dcuTable = string.Empty;
                if (shopSales.DepositCardUse != null)
                {
                    shopSales.DepositCardUse.TableName = "DepositCardUse";
                    // Same pattern as the promotion table. The returned temporary table name is
                    // used by the DepositCardUse insert after the save.
                    dcuTable = dataAccess.DataTableToSqlTmpTable(string.Empty, shopSales.DepositCardUse);
                }

				//保存
				transaction = dataAccess.Connection.BeginTransaction();
				dataAccessTransFlag = true;
                // Declared outside the block below so the output value can be read after the
                // procedure has run.
                IDataParameter maxBillId = null;
				{
					IDataParameter[] dpsSaveShopSales = {  
                       dataAccess.AddParameter("@tmpGeneric", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@tmpPay", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@tmpTable", DataAccess.DataType.Char),
					   dataAccess.AddParameter("@maxBillId", DataAccess.DataType.Char,20),
					   dataAccess.AddParameter("@tmpVip", DataAccess.DataType.Char),
                       dataAccess.AddParameter("@tmpTokenCoil", DataAccess.DataType.Char),
                       dataAccess.AddParameter("@tmpReturnTokenCoil", DataAccess.DataType.Char),
                       dataAccess.AddParameter("@tmpEx", DataAccess.DataType.Char),
                       dataAccess.AddParameter("@DiscountTicketID", DataAccess.DataType.Char)
                    };
					dpsSaveShopSales[0].Value = sGenericTable;
					dpsSaveShopSales[1].Value = sPayTable;
					dpsSaveShopSales[2].Value = sDetailTable;
					// Output only, with a size of 20. The save procedure fills in the new bill id,
					// and every follow-up write uses it as CheckID.
					dpsSaveShopSales[3].Direction = ParameterDirection.Output;
					dpsSaveShopSales[4].Value = sVipTable;
                    dpsSaveShopSales[5].Value = sTokenTable;
                    dpsSaveShopSales[6].Value = ReturnTokenTable;
                    dpsSaveShopSales[7].Value = exTable;
                    dpsSaveShopSales[8].Value = shopSales.DiscountTicketID;

					// Keeps a reference to the output parameter so its Value can be read after
					// ExecuteNonQuery.
					maxBillId = dpsSaveShopSales[3];

					DataAccess.CommandStruct csSaveShopSales = new DataAccess.CommandStruct();
					csSaveShopSales.CommandText = "[pn_SaveShopSales" + (ex ?? string.Empty).Replace("]", "]]") + "]";
					csSaveShopSales.Parameters = dpsSaveShopSales;
					csSaveShopSales.CommandType = CommandType.StoredProcedure;
					// NewCommand binds the command to the held connection and to the transaction,
					// so the save runs inside it and can read the staging tables created on that
					// connection.
					dataAccess.NewCommand(csSaveShopSales, dataAccess.Connection, transaction).ExecuteNonQuery();
				}
                // Trimmed because the id comes back through a fixed-size output parameter. The
                // same text is used as CheckID for every later insert, the stock write and the
                // returned value.
                string maxbillid = maxBillId.Value.ToString().Trim();
                if (shopSales.CheckScale != null)
                {
                    // Uses the same customer test as WriteStock below. For example, a self
                    // customer's scale rows go into CheckScale, and any other customer's go into
                    // CheckLScale.
                    string table = bSelfCustomer ? "CheckScale" : "CheckLScale";
                    foreach (DataRow r in shopSales.CheckScale.Rows)
                    {
                        DataAccess.CommandStruct csInsert = new DataAccess.CommandStruct();
                        csInsert.CommandText = string.Format("INSERT [{0}] (CheckID,Employee,Scale) VALUES(@CheckID,@Employee,@Scale)", table);
                        csInsert.CommandType = CommandType.Text;
                        csInsert.Parameters = new IDataParameter[] {
                            dataAccess.AddParameter("@CheckID",DataAccess.DataType.Char),
                            dataAccess.AddParameter("@Employee",DataAccess.DataType.Char),
                            dataAccess.AddParameter("@Scale",DataAccess.DataType.Money),
                        };
                        csInsert.Parameters[0].Value = maxbillid;
                        // Each DataRow must have Employee and Scale columns. A missing column
                        // throws, which rolls back the save as well.
                        csInsert.Parameters[1].Value = r["Employee"];
                        csInsert.Parameters[2].Value = r["Scale"];
                        dataAccess.NewCommand(csInsert, dataAccess.Connection, transaction).ExecuteNonQuery();
                    }
                }

                if (shopSales.UseVipSystem)
                {
                    // The option is read on every save. Only the value "1", after trimming, runs
                    // the friend-integral procedure. Any other value skips it.
                    string useFriendAddIntegral = new GenericBusiness().GetOptions("UseFriendAddIntegral");
                    if (useFriendAddIntegral.Trim() == "1")
                    {
						IDataParameter[] dpsFriendAddIntegral = { 
						dataAccess.AddParameter("@CheckID", DataAccess.DataType.Char),
						dataAccess.AddParameter("@VipAddIntegralID", DataAccess.DataType.Char,20)};

                        dpsFriendAddIntegral[0].Value = maxbillid;
                        // Declared as an output parameter of size 20 so the procedure can write
                        // it. The call runs inside the same transaction as the save.
                        dpsFriendAddIntegral[1].Direction = ParameterDirection.Output;

                    DataAccess.CommandStruct csFriendAddIntegral = new DataAccess.CommandStruct();
                    csFriendAddIntegral.CommandText = "pn_CustomerVipEx_FriendAddIntegral";
                    csFriendAddIntegral.Parameters = dpsFriendAddIntegral;
                    csFriendAddIntegral.CommandType = CommandType.StoredProcedure;
                        dataAccess.NewCommand(csFriendAddIntegral, dataAccess.Connection, transaction).ExecuteNonQuery();
                    }
                }

                if (shopSales.CheckSPromoEx != null)
                {
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    // Copies every SPromoID from the staged promotion table into CheckSPromoEx,
                    // each tagged with the new bill id, in a single statement.
                    cs.CommandText = string.Format("INSERT [CheckSPromoEx] (CheckID,SPromoID) SELECT @CheckID,SPromoID FROM [{0}]", psrTable);
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[]{
                        dataAccess.AddParameter("@CheckID",DataAccess.DataType.Char)
                    };
                    cs.Parameters[0].Value = maxbillid;
                    dataAccess.NewCommand(cs, dataAccess.Connection, transaction).ExecuteNonQuery();
                }

                if (shopSales.DepositCardUse != null)
                {
                    DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                    // Copies all staged deposit-card rows into DepositCardUse with the new bill
                    // id. The staged table must have CardID, Amount, SequenceNo and BusiManID
                    // columns.
                    cs.CommandText = string.Format("INSERT [DepositCardUse] (CheckID,CardID,Amount,SequenceNo,BusiManID) SELECT @CheckID,CardID,Amount,SequenceNo,BusiManID FROM [{0}]", dcuTable);
                    cs.CommandType = CommandType.Text;
                    cs.Parameters = new IDataParameter[]{
                        dataAccess.AddParameter("@CheckID",DataAccess.DataType.Char)
                    };
                    cs.Parameters[0].Value = maxbillid;
                    dataAccess.NewCommand(cs, dataAccess.Connection, transaction).ExecuteNonQuery();
                }

                // The stock write gets the same transaction, so a failure here also undoes the
                // saved sale. The table names passed follow the bSelfCustomer choice.
                if (bSelfCustomer)
                    PostBillBusiness.WriteStock(dataAccess, transaction, maxbillid, "Check", "CheckGoods", "CheckDetail", "CheckID", "CheckGoodsID", "Customer_ID", iMaximumNumberSize, -1, 2);
                else
                    PostBillBusiness.WriteStock(dataAccess, transaction, maxbillid, "CheckL", "CheckLGoods", "CheckLDetail", "CheckID", "CheckGoodsID", "Customer_ID", iMaximumNumberSize, -1, 2);

				// The flag is cleared right after Commit, so a later failure never calls Rollback
				// on a committed transaction.
				transaction.Commit();
                dataAccessTransFlag = false;
                // The log is written after Commit. If logging throws, the sale is already saved,
                // yet the caller still gets an exception.
                new GenericBusiness().WriteLog("服务端", shopSales.UserId, "NewPos", "保存", string.Format("尺码明细记录{0}条", shopSales.Detail.Length), "NewPos", maxbillid.ToString(), "", "", "");
                // Each log line reports a count from the input: the detail lines here, and the
                // payment lines in the line above, including any null entries that were skipped
                // when staging.
                new GenericBusiness().WriteLog("服务端", shopSales.UserId, "NewPos", "保存", string.Format("付款方式记录{0}条", shopSales.SalesPay.Length), "NewPos", maxbillid.ToString(), "", "", "");
                return maxbillid;
            }
            catch (Exception exception)
            {
                // A rollback happens only while a transaction is open. An error during staging
                // finds no transaction and is rethrown as it is.
                if (dataAccessTransFlag) transaction.Rollback();
				throw exception;	
			}
			finally
			{
				// Runs on success and on failure. Closing ends the session that created the global
				// temporary tables, and resetting the flag returns the object to its default mode.
				dataAccess.Close();
				dataAccess.ManualConnection = false;
			}
		}

		/// <summary>
		/// 获取所有销售单号
		/// </summary>
		public string[] GetShopSalesIdList()
		{	
			// Returns an empty array when there are no rows, and null when the query returns no
			// table. There is no ORDER BY, so the ids come back in whatever order the database
			// returns.
			string[] res = new string[0];
			DataAccess dataAccess = new DataAccess();	
			DataTable dt = dataAccess.ExecuteQueryDataTable("SELECT checkId FROM [Check]");
			if (dt == null) return null;
			if (dt.Rows.Count >= 1)
			{
				res = new string[dt.Rows.Count];
				// Every value in the first column is turned into a string, so a DBNull becomes an
				// empty string.
				for (int i = 0; i < res.Length; i++)
					res[i] = dt.Rows[i][0].ToString();
			}
			return res;
		}

		/// <summary>
		/// 判断销售单是否已过账
		/// </summary>
		public bool IsPostedShopSales(string salesId)
		{
			// The result is the scalar value from pn_IsPostedByCheck. A value of 1 means posted,
			// while DBNull or any other integer means not posted. A value that is not numeric
			// makes int.Parse throw.
			DataAccess dataAccess = new DataAccess();	
			IDataParameter[] today = { 
                    dataAccess.AddParameter("@CheckId",DataAccess.DataType.Char)
			};
			today[0].Value=salesId;
			DataAccess.CommandStruct csPosted= new DataAccess.CommandStruct();
			csPosted.CommandText = "pn_IsPostedByCheck";
			csPosted.CommandType=CommandType.StoredProcedure;
			csPosted.Parameters = today;
			#region IOLog
			// The call is written to the I/O log only when the IoLogDB switch is on. The success
			// line below has its own switch.
			if (Dorvitec.Io.GlobalResource.IoLogDB)
				Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_IsPostedByCheck(@CheckId:" + salesId + ")。");
			#endregion

			object oIsPosted = dataAccess.ExecuteScalar(csPosted);
			
			#region IOLog
			if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
				Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(), "成功执行IsPostedShopSales(CheckId:" + salesId + ")。");	
			#endregion			
			
			// Only DBNull is treated as "no answer". Any other value must be text that parses as
			// an integer.
			if (oIsPosted != System.DBNull.Value)
				return int.Parse(oIsPosted.ToString()) == 1 ? true : false;
			else
				return false;
		}

        /// <summary>
        /// A date equal to DateTime.MinValue or to the SQL minimum date means "no date". In that
        /// case the target query is not filtered by day, and the sales queries match only the SQL
        /// minimum date.
        /// </summary>
        public PosCompleteRate GetPosCompleteRate(string customerId, DateTime date)
        {
            int year = 0, month = 0, day = 0;
            bool useDate = false;
            if ((date != DateTime.MinValue) && (date != System.Data.SqlTypes.SqlDateTime.MinValue.Value))
            {
                year = date.Year;
                month = date.Month;
                day = date.Day;

                useDate = true;
            }
            PosCompleteRate rate = new PosCompleteRate();
            Microsoft.Practices.EnterpriseLibrary.Data.Database database = Torvoza.Core.DatabaseService.NewDatabase();
            System.Data.Common.DbCommand cmd = null;
            using (System.Data.Common.DbConnection con = database.CreateConnection())
            {
                con.Open();
                // <editor-fold  desc="获取销售表名" defaultstate="collapsed">
                cmd = database.GetSqlStringCommand("SELECT Mathod FROM Customer WHERE Mathod IN ('自营', '专柜') AND Customer_ID = @Customer_ID");
                database.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customerId);
                cmd.Connection = con;
                DataSet customerDataSet = database.ExecuteDataSet(cmd);
                string table_name = "";
                // When there is no dataset or no first table, the method returns a rate with every
                // field left at its default.
                if ((customerDataSet != null) && (customerDataSet.Tables[0] != null))
                    if ((customerDataSet.Tables[0].Rows.Count <= 0) || string.IsNullOrWhiteSpace(Torvoza.Core.ConvertService.ConvertToString(customerDataSet.Tables[0].Rows[0]["Mathod"])))
                        table_name = "CheckL";
                    else
                        table_name = "Check";
                else
                    return rate;
                // </editor-fold>

                // <editor-fold  desc="获取销售信息" defaultstate="collapsed">
                StringBuilder sb = new StringBuilder();
                // The batch returns four result sets in this order: all discounted sales for the
                // day, sales with a RetailOrderID, sales without one, and the target rows. The
                // reads below depend on that order.
                sb.AppendLine("SELECT ISNULL(SUM(Quantity * DiscountPrice), 0) AS DiscountAmount");
                sb.AppendLine(string.Format(" FROM [{0}] A INNER JOIN [{0}Goods] B ON A.CheckID = B.CheckID", table_name));
                sb.AppendLine(" WHERE Customer_ID = @Customer_ID AND CheckDate = @Date");

                sb.AppendLine("SELECT ISNULL(SUM(Quantity * DiscountPrice), 0) AS DiscountAmount");
                sb.AppendLine(string.Format(" FROM [{0}] A INNER JOIN [{0}Goods] B ON A.CheckID = B.CheckID", table_name));
                // Sales with a RetailOrderID go into the second total, DiscountAmountOnLine. Sales
                // without one go into the third, and only that third total is compared with the
                // target.
                sb.AppendLine(" WHERE Customer_ID = @Customer_ID AND CheckDate = @Date AND (A.RetailOrderID IS NOT NULL AND A.RetailOrderID <> '') ");

                sb.AppendLine("SELECT ISNULL(SUM(Quantity * DiscountPrice), 0) AS DiscountAmount");
                sb.AppendLine(string.Format(" FROM [{0}] A INNER JOIN [{0}Goods] B ON A.CheckID = B.CheckID", table_name));
                sb.AppendLine(" WHERE Customer_ID = @Customer_ID AND CheckDate = @Date AND (A.RetailOrderID IS NULL OR A.RetailOrderID = '') ");

                sb.AppendLine("SELECT ");
                sb.AppendLine("B.[Month],B.[Day],B.Amount AS DAmount,");
                // With a date, only that month's column is selected. For example, month 3 selects
                // C.M3. Without a date, every column of C is returned.
                if(useDate)
                    sb.AppendLine(string.Format("C.Customer_ID,C.[Year],C.M{0}", month.ToString()));
                else
                   sb.AppendLine("C.*");
                sb.AppendLine(" FROM CustomerPerformanceGuideDay B ");
                sb.AppendLine(" INNER JOIN CustomerPerformanceGuide C ON B.ParentID = C.ID");
                // 1 = 1 lets each optional condition be added with AND, whether or not the date
                // filter comes before it.
                sb.AppendLine(" WHERE 1 = 1");
                if (useDate)
                    sb.AppendLine(" AND C.[Year] = @Year AND B.[Month] =  @Month AND B.[Day] = @Day");
                sb.AppendLine(" AND C.Customer_ID = @Customer_ID");

                cmd = database.GetSqlStringCommand(sb.ToString());
                database.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customerId);
                // When no date was given, the sales queries still filter on the SQL minimum date, so
                // they return 0.
                database.AddInParameter(cmd, "Date", DbType.DateTime, useDate ? date.Date : System.Data.SqlTypes.SqlDateTime.MinValue.Value);
                if (useDate)
                {
                    // These are added only when the SQL uses @Year, @Month and @Day. Without a
                    // date, those parameters do not appear in the text.
                    database.AddInParameter(cmd, "Year", DbType.Int16, year);
                    database.AddInParameter(cmd, "Month", DbType.Int16, month);
                    database.AddInParameter(cmd, "Day", DbType.Int16, day);
                }
                cmd.Connection = con;
                // </editor-fold>

                DataSet ds = database.ExecuteDataSet(cmd);
                // Nothing is filled in unless exactly four result sets come back. Otherwise the
                // rate keeps its defaults.
                if ((ds != null) && (ds.Tables.Count == 4))
                {
                    rate.DiscountAmount = ds.Tables[0].Rows.Count <= 0 ? 0M : Torvoza.Core.ConvertService.ConvertToDecimal(ds.Tables[0].Rows[0]["DiscountAmount"]);
                    rate.DiscountAmountOnLine = ds.Tables[1].Rows.Count <= 0 ? 0M : Torvoza.Core.ConvertService.ConvertToDecimal(ds.Tables[1].Rows[0]["DiscountAmount"]);
                    rate.DiscountAmountUnderLine = ds.Tables[2].Rows.Count <= 0 ? 0M : Torvoza.Core.ConvertService.ConvertToDecimal(ds.Tables[2].Rows[0]["DiscountAmount"]);
                    // The target is the sum of DAmount over every matching day row. With no date,
                    // that is every day row for the customer across all years.
                    rate.SaleTargetAmount = ds.Tables[3].Rows.Count <= 0 ? 0M : ds.Tables[3].AsEnumerable().Sum(r => Torvoza.Core.ConvertService.ConvertToDecimal(r["DAmount"]));
                    // The balance is the target minus the sales without a retail order. For
                    // example, a target of 2000 and such sales of 1500 give a balance of 500.
                    rate.BalanceAmount = rate.SaleTargetAmount - rate.DiscountAmountUnderLine;
                    // The rate is a fraction, not a percentage: the same numbers give 1500 / 2000
                    // = 0.75. A zero target gives 0 instead of dividing by zero.
                    rate.CompleteRate = rate.SaleTargetAmount == 0.00M ? 0M : rate.DiscountAmountUnderLine / rate.SaleTargetAmount;
                }
            }
            return rate;
        }
	}
}
