/*
 * Reads and writes shop acceptance bills (a ShopAccept header with BillDetail3 goods lines and
 * BillDetail2 size-quantity lines) through stored procedures run by DataAccess. Each save method
 * builds an ordered list of commands and hands the whole list to ExecuteTran: first the temp
 * tables are created, then one row is inserted per changed header or detail line, and last a save
 * procedure reads those tables and reports the bill id through an output parameter. The read
 * methods run one procedure each and copy its columns into ShopAccept, BillDetail2 or BillDetail3
 * objects, or return a DataSet with named tables and relations. A GenericBusiness lookup on
 * ShopTinCompare and IsUserTable chooses between two procedure sets and decides whether the
 * ShopTinSS detail lists take part. ParseFilter turns a ShopAcceptFilter into a SQL fragment that
 * the list query receives as a parameter.
 */
#region Using
using System;
using System.Data;
using System.Collections;

using Dorvitec.DB;
using Dorvitec.BusinessInterface;
using LorsaTix.Base;
using LorsaTix.Filter;
#endregion

namespace LorsaTix
{
	/// <summary>
	/// Holds no fields. Methods either create their own DataAccess or use one the caller passes, so
	/// separate calls share no in-memory state; only the database and the global logging switches
	/// are common to them.
	/// </summary>
	public class ShopAcceptBusiness
	{

		/// <summary>保存店铺收货</summary>
		/// <param name="shopAccept">收货单</param>
		/// <returns>店铺收货唯一编号，如果shopAccept的ObjectState属性为Deleted则为shopAccept的AcceptId属性值</returns>
		public string SaveShopAccept(ShopAccept shopAccept)
		{
            // This lookup runs on every save. When it is true, the method also creates and fills
            // the two ShopTinSS temp tables and sends the ShopTinSSGoods and ShopTinSSDetail
            // lists. It then calls pn_SaveShopAccept2 with eight parameters instead of
            // pn_SaveShopAccept with six.
            bool isUserTable = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");
            // Maps the header's ObjectState to the @billState code the procedures receive: Added
            // gives 1, Modified 2 and Deleted 3. An Unchanged header, or any other state, returns
            // its AcceptId at once without touching the database.
            int billState = 0;
            switch (shopAccept.ObjectState)
            {
                case ObjectState.Added:
                    billState = 1;
                    break;
                case ObjectState.Modified:
                    billState = 2;
                    break;
                case ObjectState.Deleted:
                    billState = 3;
                    break;
                case ObjectState.Unchanged:
                default:
                    return shopAccept.AcceptId;
            }
            // ht is the ordered command list. Nothing runs until ExecuteTran at the end, so the
            // order of the Add calls is the order in which the procedures execute; creation must
            // come before the inserts, and the inserts before the final save.
            DataAccess da = new DataAccess();
            ArrayList ht = new ArrayList();

            // Each name is '##' followed by a GUID with its hyphens removed, 34 characters in all,
            // so concurrent saves work on distinct global temp tables. tmpTable receives goods
            // lines, tmpTable3 size lines, tmpGeneric the header row, and the two ShopTinSS names
            // the extra lists.
            string tmpTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable3 = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpGeneric = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable_ShopTinSS = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable3_ShopTinSS = "##" + Guid.NewGuid().ToString().Replace("-", "");

            #region //创建临时表指令
            // Creates the goods-line table first. Every create command must be queued before any
            // insert that names the same table.
            IDataParameter[] paramstmp0 = new IDataParameter[1];
            paramstmp0[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            paramstmp0[0].Value = tmpTable;
            DataAccess.CommandStruct csTmp0 = new DataAccess.CommandStruct();
            csTmp0.CommandText = "pn_CreateDetailTable2";
            csTmp0.Parameters = paramstmp0;
            csTmp0.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp0);

            // The pairing matters. Goods-line inserts below go to tmpTable, made by
            // pn_CreateDetailTable2, and size-line inserts go to tmpTable3, made by
            // pn_CreateDetailTable3; each table comes from its own creation procedure.
            IDataParameter[] paramstmp1 = new IDataParameter[1];
            paramstmp1[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            paramstmp1[0].Value = tmpTable3;
            DataAccess.CommandStruct csTmp1 = new DataAccess.CommandStruct();
            csTmp1.CommandText = "pn_CreateDetailTable3";
            csTmp1.Parameters = paramstmp1;
            csTmp1.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp1);

            // The ShopTinSS tables are made by the same two creation procedures as the main goods
            // and size tables and are filled through the same insert procedures, so only the table
            // names differ.
            if (isUserTable)
            {
                IDataParameter[] paramstmp2 = new IDataParameter[1];
                paramstmp2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                paramstmp2[0].Value = tmpTable_ShopTinSS;
                DataAccess.CommandStruct csTmp2 = new DataAccess.CommandStruct();
                csTmp2.CommandText = "pn_CreateDetailTable2";
                csTmp2.Parameters = paramstmp2;
                csTmp2.CommandType = CommandType.StoredProcedure;
                ht.Add(csTmp2);

                IDataParameter[] paramstmp3 = new IDataParameter[1];
                paramstmp3[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                paramstmp3[0].Value = tmpTable3_ShopTinSS;
                DataAccess.CommandStruct csTmp3 = new DataAccess.CommandStruct();
                csTmp3.CommandText = "pn_CreateDetailTable3";
                csTmp3.Parameters = paramstmp3;
                csTmp3.CommandType = CommandType.StoredProcedure;
                ht.Add(csTmp3);
            }

            // The header table is created last. Its name goes to pn_InsertShopAcceptTable and
            // later to the save procedure as @tmpGeneric.
            IDataParameter[] paramstmp4 = new IDataParameter[1];
            paramstmp4[0] = da.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            paramstmp4[0].Value = tmpGeneric;
            DataAccess.CommandStruct csTmp4 = new DataAccess.CommandStruct();
            csTmp4.CommandText = "pn_CreateShopAcceptTable";
            csTmp4.Parameters = paramstmp4;
            csTmp4.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp4);
            #endregion

            // Maps ShopAcceptType to @type: Profit gives 1, Loss 2 and TransferIn 3. Any other
            // value leaves 0, and that 0 is still sent to both the header insert and the save
            // procedure.
            int shopTinType = 0;
            switch (shopAccept.ShopAcceptType)
            {
                case ShopAcceptType.Profit:
                    shopTinType = 1;
                    break;
                case ShopAcceptType.Loss:
                    shopTinType = 2;
                    break;
                case ShopAcceptType.TransferIn:
                    shopTinType = 3;
                    break;
            }
            // Queues the single header row into tmpGeneric. It is queued for every bill state,
            // including delete, so the header values reach the database even when no detail rows
            // are sent.
            IDataParameter[] param5 = new IDataParameter[18];
            param5[0] = da.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            param5[0].Value = tmpGeneric;
            param5[1] = da.AddParameter("@billState", DataAccess.DataType.adInteger);
            param5[1].Value = billState;
            param5[2] = da.AddParameter("@type", DataAccess.DataType.adInteger);
            param5[2].Value = shopTinType;

            param5[3] = da.AddParameter("@acceptId", DataAccess.DataType.adChar);
            param5[3].Value = shopAccept.AcceptId;
            param5[4] = da.AddParameter("@manualId", DataAccess.DataType.adChar);
            param5[4].Value = shopAccept.ManualId;
            param5[5] = da.AddParameter("@warehouseId", DataAccess.DataType.adChar);
            param5[5].Value = shopAccept.WarehouseId;
            param5[6] = da.AddParameter("@customerId", DataAccess.DataType.adChar);
            param5[6].Value = shopAccept.CustomerId;
            param5[7] = da.AddParameter("@customerId2", DataAccess.DataType.adChar);
            param5[7].Value = shopAccept.CustomerId2;
            param5[8] = da.AddParameter("@deliveryId", DataAccess.DataType.adChar);
            param5[8].Value = shopAccept.DeliveryId;
            param5[9] = da.AddParameter("@shopDeliveryId", DataAccess.DataType.adChar);
            param5[9].Value = shopAccept.ShopDeliveryId;
            param5[10] = da.AddParameter("@acceptDate", DataAccess.DataType.adDBTimeStamp);
            // A date equal to DateTime.MinValue counts as unset. In that case the parameter is
            // added but never given a value here, and @inputDate below follows the same rule.
            if (shopAccept.AcceptDate > DateTime.MinValue) param5[10].Value = shopAccept.AcceptDate;
            param5[11] = da.AddParameter("@remark", DataAccess.DataType.adChar);
            param5[11].Value = shopAccept.Remark;
            param5[12] = da.AddParameter("@operator", DataAccess.DataType.adChar);
            // @operator takes the bill's UserId; there is no separate operator property.
            param5[12].Value = shopAccept.UserId;
            param5[13] = da.AddParameter("@inputDate", DataAccess.DataType.adDBTimeStamp);
            if (shopAccept.InputDate > DateTime.MinValue) param5[13].Value = shopAccept.InputDate;
            param5[14] = da.AddParameter("@Purchase_ID", DataAccess.DataType.adChar);
            param5[14].Value = shopAccept.Purchase_ID;
            param5[15] = da.AddParameter("@Supply_No", DataAccess.DataType.adChar);
            param5[15].Value = shopAccept.Supply_No;
            param5[16] = da.AddParameter("@ArrivalID", DataAccess.DataType.adChar);
            param5[16].Value = shopAccept.ArrivalID;
            param5[17] = da.AddParameter("@Company_ID", DataAccess.DataType.adChar);
            param5[17].Value = shopAccept.Company_ID;
            DataAccess.CommandStruct cs5 = new DataAccess.CommandStruct();
            cs5.CommandText = "pn_InsertShopAcceptTable";
            cs5.Parameters = param5;
            cs5.CommandType = CommandType.StoredProcedure;
            ht.Add(cs5);

            #region //插入样板费指令
            // Detail rows are skipped entirely for a deleted bill (billState 3), so a delete
            // queues only the create commands, the header row and the save call.
            if (billState != 3)
            {
                // Null entries are skipped. The switch turns each line's ObjectState into
                // @saveState 1, 2 or 3. For Unchanged or any other state, the continue inside the
                // switch moves on to the next item of the foreach, so unchanged lines are never
                // sent and the 0 assigned just before is never used.
                foreach (BillDetail3 bd3 in shopAccept.BillDetail3)
                {
                    if (bd3 == null) continue;

                    IDataParameter[] paramst = new IDataParameter[11];
                    paramst[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                    paramst[0].Value = tmpTable;
                    paramst[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                    switch (bd3.ObjectState)
                    {
                        case ObjectState.Added:
                            paramst[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            paramst[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            paramst[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            paramst[1].Value = 0;
                            continue;
                    }
                    paramst[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                    paramst[2].Value = bd3.AutoId;
                    paramst[3] = da.AddParameter("@billId", DataAccess.DataType.adChar);
                    // @billId always takes the header's AcceptId, not the line's own BillId. Every
                    // goods line of a bill is therefore sent with the same id the header row
                    // carries.
                    paramst[3].Value = shopAccept.AcceptId;
                    paramst[4] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                    paramst[4].Value = bd3.DetailId;
                    paramst[5] = da.AddParameter("@goodsId", DataAccess.DataType.adChar);
                    paramst[5].Value = bd3.GoodsId;
                    paramst[6] = da.AddParameter("@quantity", DataAccess.DataType.adInteger);
                    paramst[6].Value = bd3.Number;
                    paramst[7] = da.AddParameter("@retailPrice", DataAccess.DataType.adDecimal);
                    paramst[7].Value = bd3.RetailPrice;
                    paramst[8] = da.AddParameter("@balancePrice", DataAccess.DataType.adDecimal);
                    paramst[8].Value = bd3.BalancePrice;
                    paramst[9] = da.AddParameter("@factPrice", DataAccess.DataType.adDecimal);
                    paramst[9].Value = bd3.FactPrice;
                    paramst[10] = da.AddParameter("@discount", DataAccess.DataType.adDecimal);
                    paramst[10].Value = bd3.Discount;

                    DataAccess.CommandStruct cst = new DataAccess.CommandStruct();
                    // Every goods line, whether from the main list or from ShopTinSSGoods, goes
                    // through pn_GenericInsertGoodsTable; only the table name in @tmpTable
                    // differs.
                    cst.CommandText = "pn_GenericInsertGoodsTable";
                    cst.CommandType = CommandType.StoredProcedure;
                    cst.Parameters = paramst;
                    ht.Add(cst);
                }
            }
            #endregion

            #region //插入配码表指令
            // Size lines follow the same delete and state rules as goods lines. They are sent with
            // their AutoId and DetailId but carry no bill id parameter.
            if (billState != 3)
            {
                foreach (BillDetail2 bd2 in shopAccept.BillDetail2)
                {
                    if (bd2 == null) continue;

                    IDataParameter[] paramst2 = new IDataParameter[7];
                    paramst2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                    paramst2[0].Value = tmpTable3;
                    paramst2[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                    switch (bd2.ObjectState)
                    {
                        case ObjectState.Added:
                            paramst2[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            paramst2[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            paramst2[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            paramst2[1].Value = 0;
                            continue;
                    }
                    paramst2[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                    paramst2[2].Value = bd2.AutoId;
                    paramst2[3] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                    paramst2[3].Value = bd2.DetailId;
                    paramst2[4] = da.AddParameter("@colorId", DataAccess.DataType.adChar);
                    paramst2[4].Value = bd2.ColorId;
                    paramst2[5] = da.AddParameter("@goodsLong", DataAccess.DataType.adChar);
                    paramst2[5].Value = bd2.GoodsLong;

                    // Joins SizeNumber into a comma list for @numbers. For example, {2, 0, 5}
                    // builds ',2,0,5', and cutting the leading comma leaves '2,0,5'. An empty
                    // array leaves '' unchanged because Substring runs only on a non-empty string.
                    // Zero counts stay in the list, so position i keeps matching the S(i+1) column
                    // the readers map back into SizeNumber.
                    string numbers = "";
                    for (int i = 0; i < bd2.SizeNumber.Length; i++)
                    {
                        numbers += "," + bd2.SizeNumber[i].ToString();
                    }
                    if (!numbers.Equals("")) numbers = numbers.Substring(1);
                    paramst2[6] = da.AddParameter("@numbers", DataAccess.DataType.adChar);
                    paramst2[6].Value = numbers;

                    DataAccess.CommandStruct cst2 = new DataAccess.CommandStruct();
                    cst2.CommandText = "pn_GenericInsertDetailTable";
                    cst2.CommandType = CommandType.StoredProcedure;
                    cst2.Parameters = paramst2;
                    ht.Add(cst2);
                }
            }
            #endregion

            #region //插入店铺调剂表样板费指令
            // Runs only when isUserTable is true and, like the main lists, only for bills that are
            // not being deleted. ShopTinSSGoods lines go to tmpTable_ShopTinSS through the same
            // generic goods insert.
            if (isUserTable)
            {
                if (billState != 3)
                {
                    foreach (BillDetail3 bd3 in shopAccept.ShopTinSSGoods)
                    {
                        if (bd3 == null) continue;

                        IDataParameter[] paramst = new IDataParameter[11];
                        paramst[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                        paramst[0].Value = tmpTable_ShopTinSS;
                        paramst[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                        switch (bd3.ObjectState)
                        {
                            case ObjectState.Added:
                                paramst[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                paramst[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                paramst[1].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                paramst[1].Value = 0;
                                continue;

                        }
                        paramst[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                        paramst[2].Value = bd3.AutoId;
                        paramst[3] = da.AddParameter("@billId", DataAccess.DataType.adChar);
                        paramst[3].Value = shopAccept.AcceptId;
                        paramst[4] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                        paramst[4].Value = bd3.DetailId;
                        paramst[5] = da.AddParameter("@goodsId", DataAccess.DataType.adChar);
                        paramst[5].Value = bd3.GoodsId;
                        paramst[6] = da.AddParameter("@quantity", DataAccess.DataType.adInteger);
                        paramst[6].Value = bd3.Number;
                        paramst[7] = da.AddParameter("@retailPrice", DataAccess.DataType.adDecimal);
                        paramst[7].Value = bd3.RetailPrice;
                        paramst[8] = da.AddParameter("@balancePrice", DataAccess.DataType.adDecimal);
                        paramst[8].Value = bd3.BalancePrice;
                        paramst[9] = da.AddParameter("@factPrice", DataAccess.DataType.adDecimal);
                        paramst[9].Value = bd3.FactPrice;
                        paramst[10] = da.AddParameter("@discount", DataAccess.DataType.adDecimal);
                        paramst[10].Value = bd3.Discount;

                        DataAccess.CommandStruct cst = new DataAccess.CommandStruct();
                        cst.CommandText = "pn_GenericInsertGoodsTable";
                        cst.CommandType = CommandType.StoredProcedure;
                        cst.Parameters = paramst;
                        ht.Add(cst);
                    }
                }
            }
            #endregion

            #region //插入店铺调剂表配码指令
            // ShopTinSSDetail size lines mirror the main size-line block. They are written to
            // tmpTable3_ShopTinSS with the same comma-joined @numbers and the same skipping of
            // null and unchanged entries.
            if (isUserTable)
            {
                if (billState != 3)
                {
                    foreach (BillDetail2 bd2 in shopAccept.ShopTinSSDetail)
                    {
                        if (bd2 == null) continue;

                        IDataParameter[] paramst2 = new IDataParameter[7];
                        paramst2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                        paramst2[0].Value = tmpTable3_ShopTinSS;
                        paramst2[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                        switch (bd2.ObjectState)
                        {
                            case ObjectState.Added:
                                paramst2[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                paramst2[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                paramst2[1].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                paramst2[1].Value = 0;
                                continue;

                        }
                        paramst2[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                        paramst2[2].Value = bd2.AutoId;
                        paramst2[3] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                        paramst2[3].Value = bd2.DetailId;
                        paramst2[4] = da.AddParameter("@colorId", DataAccess.DataType.adChar);
                        paramst2[4].Value = bd2.ColorId;
                        paramst2[5] = da.AddParameter("@goodsLong", DataAccess.DataType.adChar);
                        paramst2[5].Value = bd2.GoodsLong;

                        string numbers = "";
                        for (int i = 0; i < bd2.SizeNumber.Length; i++)
                        {
                            numbers += "," + bd2.SizeNumber[i].ToString();
                        }
                        if (!numbers.Equals("")) numbers = numbers.Substring(1);
                        paramst2[6] = da.AddParameter("@numbers", DataAccess.DataType.adChar);
                        paramst2[6].Value = numbers;

                        DataAccess.CommandStruct cst2 = new DataAccess.CommandStruct();
                        cst2.CommandText = "pn_GenericInsertDetailTable";
                        cst2.CommandType = CommandType.StoredProcedure;
                        cst2.Parameters = paramst2;
                        ht.Add(cst2);
                    }
            }
            }
            #endregion
            #region //保存店铺收货指令
            // Keeps a reference to the output parameter so its value can be read after ExecuteTran
            // has run the save procedure.
            IDataParameter param_maxBillId = null;
            
            IDataParameter[] paramse = null;

            // The array length must match the procedure variant: six parameters for
            // pn_SaveShopAccept, eight when the two ShopTinSS table names are added for
            // pn_SaveShopAccept2.
            if (isUserTable)
                paramse = new IDataParameter[8];
            else
                paramse = new IDataParameter[6];

            paramse[0] = da.AddParameter("@billState", DataAccess.DataType.adInteger);
            paramse[0].Value = billState;
            paramse[1] = da.AddParameter("@type", DataAccess.DataType.adInteger);
            paramse[1].Value = shopTinType;
            paramse[2] = da.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            paramse[2].Value = tmpGeneric;
            // The save procedure receives the names of all the temp tables and reads the rows that
            // the earlier commands queued into them, which is why this command is added to ht
            // last.
            paramse[3] = da.AddParameter("@tmpTable2", DataAccess.DataType.adChar);
            paramse[3].Value = tmpTable;
            paramse[4] = da.AddParameter("@tmpTable3", DataAccess.DataType.adChar);
            paramse[4].Value = tmpTable3;
            // @maxBillId is an output char parameter of length 20. Its value, written by the save
            // procedure, is what the method returns for an added or modified bill.
            paramse[5] = da.AddParameter("@maxBillId", DataAccess.DataType.adChar, 20);
            paramse[5].Direction = ParameterDirection.Output;
            param_maxBillId = paramse[5];
            if (isUserTable)
            {
                paramse[6] = da.AddParameter("@tmpShopTinSSGoods", DataAccess.DataType.adChar);
                paramse[6].Value = tmpTable_ShopTinSS;
                paramse[7] = da.AddParameter("@tmpShopTinSSDetail", DataAccess.DataType.adChar);
                paramse[7].Value = tmpTable3_ShopTinSS;
            }
            DataAccess.CommandStruct cse = new DataAccess.CommandStruct();
            if (isUserTable)
                cse.CommandText = "pn_SaveShopAccept2";
            else
                cse.CommandText = "pn_SaveShopAccept";

            cse.Parameters = paramse;
            cse.CommandType = CommandType.StoredProcedure;
            ht.Add(cse);
            #endregion

            // When DB logging is on, this writes the names of all queued procedures joined by
            // commas, such as 'pn_CreateDetailTable2,pn_CreateDetailTable3,...'. ht always holds
            // at least the create commands, so there is always a leading comma for Substring(1) to
            // strip.
            if (Dorvitec.Io.GlobalResource.IoLogDB)
            {
                string commandTexts = "";
                foreach (DataAccess.CommandStruct cmd in ht) commandTexts += "," + cmd.CommandText;
                commandTexts = commandTexts.Substring(1);
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
                    "执行了多个存储过程" + commandTexts + "。");
            }
            // Runs every queued command through ExecuteTran in list order. If that call throws,
            // the exception leaves the method and no id is returned.
            da.ExecuteTran(ht);

            // A deleted bill returns the id it was given, because no output is read for it.
            // Otherwise the result is whatever text the save procedure wrote to @maxBillId.
            if (billState == 3) return shopAccept.AcceptId;
            else return param_maxBillId.Value.ToString();
		}

		/// <summary>得到店铺收货的主表信息</summary>
		/// <param name="acceptId">店铺收货的唯一编号</param>
		/// <returns>店铺收货</returns>
		public ShopAccept GetShopAccept(string acceptId)
		{
			// Returns null when pn_GetShopAccept yields no row. Otherwise only the first row is
			// read, even if the procedure returns several.
			ShopAccept sa = null;
			DataAccess da = new DataAccess();
			IDataParameter[] param1 = new IDataParameter[1];
			param1[0] = da.AddParameter("@acceptId", DataAccess.DataType.adChar);
			param1[0].Value = acceptId;
			DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
			cs1.CommandText = "pn_GetShopAccept";
			cs1.CommandType = CommandType.StoredProcedure;
			cs1.Parameters = param1;

			if(Dorvitec.Io.GlobalResource.IoLogDB) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"执行存储过程pn_GetShopAccept(@acceptId:"+acceptId+")。");
			DataTable dt1 = da.ExecuteQueryDataTable(cs1);


			if (dt1.Rows.Count >= 1)
			{
				sa = new ShopAccept();
				sa.AcceptId = dt1.Rows[0]["acceptId"].ToString();

				// A DBNull date cell becomes an empty string, which TryParse cannot parse.
				// TryParse then sets date to DateTime.MinValue, so the property ends as MinValue
				// rather than keeping its earlier value. The cell is read as acceptDate and parsed
				// as AcceptDate; DataTable column lookup falls back to a case-insensitive match,
				// so both names reach the same column.
				if (dt1.Rows[0]["acceptDate"] != null) 
				{
					DateTime date = sa.AcceptDate;
					DateTime.TryParse(dt1.Rows[0]["AcceptDate"].ToString(), out date);
					sa.AcceptDate = date;
				}
				// Text properties use ToString directly, so a DBNull cell becomes an empty string
				// here. GetShopAcceptList instead leaves such properties at their defaults.
				sa.CustomerId = dt1.Rows[0]["customerId"].ToString();
				sa.CustomerId2 = dt1.Rows[0]["customerId2"].ToString();
				sa.WarehouseId = dt1.Rows[0]["warehouseId"].ToString();
				sa.DeliveryId = dt1.Rows[0]["deliveryId"].ToString();
				sa.UserId = dt1.Rows[0]["userId"].ToString();
				sa.Remark = dt1.Rows[0]["remark"].ToString();
				sa.ShopDeliveryId =dt1.Rows[0]["shopDeliveryId"].ToString();
				// A NULL posted value reads as not posted.
				sa.Posted = (dt1.Rows[0]["posted"] != DBNull.Value) && 
					bool.Parse(dt1.Rows[0]["posted"].ToString());
				// PostedDate and InputDate follow the same parse rule as AcceptDate, including the
				// MinValue result for an empty or unparsable cell.
				if (dt1.Rows[0]["postedDate"] != null) 
				{
					DateTime date = sa.PostedDate;
					DateTime.TryParse(dt1.Rows[0]["PostedDate"].ToString(), out date);
					sa.PostedDate = date;
				}
				sa.PostedUser = dt1.Rows[0]["postedUser"].ToString();
				if (dt1.Rows[0]["inputDate"] != null) 
				{
					DateTime date = sa.InputDate;
					DateTime.TryParse(dt1.Rows[0]["InputDate"].ToString(), out date);
					sa.InputDate = date;
				}
				// The warehouse name is read from the warehouse_na column here, while
				// GetShopAcceptList reads warehouseName. Each procedure's result set must
				// therefore contain the column its reader names, or the indexer throws.
				sa.ManualId = dt1.Rows[0]["manualId"].ToString();
				sa.UserName = dt1.Rows[0]["userName"].ToString();
				sa.CustomerAbbrev = dt1.Rows[0]["abbrev"].ToString();
				sa.CustomerAbbrev2 = dt1.Rows[0]["abbrev2"].ToString();
				sa.WarehouseName = dt1.Rows[0]["warehouse_na"].ToString();
				sa.PostedUserName = dt1.Rows[0]["postedUserName"].ToString();
			}
			return sa;
		}

		/// <summary>得到店铺收货明细配码，需要返回大类的最大的码数</summary>
		/// <param name="acceptId">店铺收货单唯一编号</param>
		/// <returns>店铺收货明细配码</returns>
		public BillDetail2[] GetShopAcceptDetail2All(string acceptId)
		{
			// The number of size slots per line is the global maximum from GetMaxSizeCount. It is
			// fetched before the query so that every line gets an array of exactly that length.
			int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
			// Starts as an empty array, so a query with no rows returns an empty array, never
			// null.
			BillDetail2[] billDetail2 = new BillDetail2[0];
			DataAccess da = new DataAccess();
			IDataParameter[] param1 = new IDataParameter[1];
			param1[0] = da.AddParameter("@acceptId", DataAccess.DataType.adChar);
			param1[0].Value = acceptId;
			DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
			cs1.CommandText = "pn_GetShopAcceptDetail2All";
			cs1.CommandType = CommandType.StoredProcedure;
			cs1.Parameters = param1;

			if(Dorvitec.Io.GlobalResource.IoLogDB) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"执行存储过程pn_GetShopAcceptDetail2All(@accept:"+acceptId+")。");
			DataTable dt1 = da.ExecuteQueryDataTable(cs1);

			if(dt1.Rows.Count >= 1)
			{
				billDetail2 = new BillDetail2[dt1.Rows.Count];
				for (int i = 0; i < dt1.Rows.Count; i++)
				{
					billDetail2[i] = new BillDetail2();
					// BillId is filled from the argument, since no bill id column is read from the
					// row.
					billDetail2[i].BillId = acceptId;
					if (dt1.Rows[i]["autoId"] != DBNull.Value) 
						billDetail2[i].AutoId = int.Parse(dt1.Rows[i]["autoId"].ToString());
					billDetail2[i].GoodsId = dt1.Rows[i]["goodsId"].ToString();
					billDetail2[i].GoodsName = dt1.Rows[i]["goodsName"].ToString();
					billDetail2[i].ColorId = dt1.Rows[i]["colorId"].ToString();
					billDetail2[i].ColorName = dt1.Rows[i]["colorName"].ToString();
					billDetail2[i].GoodsLong = dt1.Rows[i]["goodsLong"].ToString();
					// Reads columns S1 to Sn, where n is maxSizeCount, into indexes 0 to n-1. With
					// n = 4, S3 goes to SizeNumber[2]. A DBNull slot stays 0. If the result set
					// has fewer than n S columns, the indexer throws.
					billDetail2[i].SizeNumber = new int[maxSizeCount];
					for (int j = 1; j <= maxSizeCount; j++)
					{
						if (dt1.Rows[i]["S" + j.ToString()] != DBNull.Value) 
							billDetail2[i].SizeNumber[j-1] = int.Parse(dt1.Rows[i]["S" + j.ToString()].ToString());
					}
				}
			}

			// Written only after all rows are built, so this log entry appears only when the
			// method succeeds.
			if(Dorvitec.Io.GlobalResource.IoLogBusinessMethod) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"成功执行GetShopAcceptDetail2All(acceptId:"+acceptId+")。");

			return billDetail2;
		}

		/// <summary>得到保货明细配码</summary>
		/// <param name="detailId">保货明细配码唯一编号</param>
		/// <returns>保货明细配码</returns>
		public BillDetail2[] GetShopAcceptDetail2(string detailId)
		{
			// Same shape and size-slot rule as GetShopAcceptDetail2All, but the procedure is keyed
			// by detailId instead of the bill id.
			int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
			BillDetail2[] billDetail2 = new BillDetail2[0];
			DataAccess da = new DataAccess();
			IDataParameter[] param1 = new IDataParameter[1];
			param1[0] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
			param1[0].Value = detailId;
			DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
			cs1.CommandText = "pn_GetShopAcceptDetail2";
			cs1.CommandType = CommandType.StoredProcedure;
			cs1.Parameters = param1;

			if(Dorvitec.Io.GlobalResource.IoLogDB) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"执行存储过程pn_GetShopAcceptDetail2(@detailId:"+detailId+")。");
			DataTable dt1 = da.ExecuteQueryDataTable(cs1);

			if(dt1.Rows.Count >= 1)
			{
				billDetail2 = new BillDetail2[dt1.Rows.Count];
				for (int i = 0; i < dt1.Rows.Count; i++)
				{
					billDetail2[i] = new BillDetail2();
					// BillId receives the detailId argument, since that is the only id this method
					// is given.
					billDetail2[i].BillId = detailId;
					if (dt1.Rows[i]["autoId"] != DBNull.Value) 
						billDetail2[i].AutoId = int.Parse(dt1.Rows[i]["autoId"].ToString());
					billDetail2[i].GoodsId = dt1.Rows[i]["goodsId"].ToString();
					billDetail2[i].GoodsName = dt1.Rows[i]["goodsName"].ToString();
					billDetail2[i].ColorId = dt1.Rows[i]["colorId"].ToString();
					billDetail2[i].ColorName = dt1.Rows[i]["colorName"].ToString();
					billDetail2[i].GoodsLong = dt1.Rows[i]["goodsLong"].ToString();
					billDetail2[i].SizeNumber = new int[maxSizeCount];
					for (int j = 1; j <= maxSizeCount; j++)
					{
						if (dt1.Rows[i]["S" + j.ToString()] != DBNull.Value) 
							billDetail2[i].SizeNumber[j-1] = int.Parse(dt1.Rows[i]["S" + j.ToString()].ToString());
					}
				}
			}

			if(Dorvitec.Io.GlobalResource.IoLogBusinessMethod) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"成功执行GetShopAcceptDetail2(detailId:"+detailId+")。");

			return billDetail2;
		}

		/// <summary>得到店铺收货明细样板费</summary>
		/// <param name="acceptId">店铺收货单唯一编号</param>
		/// <returns>店铺收货明细样板费</returns>
		public BillDetail3[] GetShopAcceptDetail3(string acceptId)
		{
			// Builds BillDetail3 goods lines. Numeric cells are parsed from their text and stay at
			// the property default when they are DBNull; an empty result gives an empty array.
			BillDetail3[] billDetail3 = new BillDetail3[0];
			DataAccess da = new DataAccess();
			IDataParameter[] param1 = new IDataParameter[1];
			param1[0] = da.AddParameter("@acceptId", DataAccess.DataType.adChar);
			param1[0].Value = acceptId;
			DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
			cs1.CommandText = "pn_GetShopAcceptDetail3";
			cs1.CommandType = CommandType.StoredProcedure;
			cs1.Parameters = param1;

			if(Dorvitec.Io.GlobalResource.IoLogDB) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"执行存储过程pn_GetShopAcceptDetail3(@accept:"+acceptId+")。");
			DataTable dt1 = da.ExecuteQueryDataTable(cs1);

			if(dt1.Rows.Count >= 1)
			{
				billDetail3 = new BillDetail3[dt1.Rows.Count];
				for (int i = 0; i < dt1.Rows.Count; i++)
				{
					billDetail3[i] = new BillDetail3();
					billDetail3[i].BillId = acceptId;
					// DetailId is read from the row here, while the two size-line readers above
					// leave it unset.
					billDetail3[i].DetailId = dt1.Rows[i]["detailId"].ToString();
					billDetail3[i].GoodsId = dt1.Rows[i]["goodsId"].ToString();
					billDetail3[i].GoodsName = dt1.Rows[i]["goodsName"].ToString();
					if (dt1.Rows[i]["unitPrice"] != DBNull.Value) 
						billDetail3[i].UnitPrice = decimal.Parse(dt1.Rows[i]["unitPrice"].ToString());
					if (dt1.Rows[i]["retailPrice"] != DBNull.Value) 
						billDetail3[i].RetailPrice = decimal.Parse(dt1.Rows[i]["retailPrice"].ToString());
					if (dt1.Rows[i]["balancePrice"] != DBNull.Value) 
						billDetail3[i].BalancePrice = decimal.Parse(dt1.Rows[i]["balancePrice"].ToString());
					if (dt1.Rows[i]["number"] != DBNull.Value) 
						billDetail3[i].Number = int.Parse(dt1.Rows[i]["number"].ToString());
				}
			}

			if(Dorvitec.Io.GlobalResource.IoLogBusinessMethod) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"成功执行GetShopAcceptDetail3(acceptId:"+acceptId+")。");

			return billDetail3;
		}

		/// <summary>
		/// Doubles every single quote so the value can sit inside a quoted SQL literal; for
		/// example, it's becomes it''s. A null value is returned as null, and the string
		/// concatenation in ParseFilter then treats it as empty.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		private string ParseFilter(ShopAcceptFilter filter)
		{
			string like = " like '%";
			string like2 = "%'";
			string equal = "=";
			string greater = ">";
			string less = "<";
			string quot = "'";

            string sResult = "";

			// The rights table depends on IsEditRight: RightCustEdit when it is set, RightCust
			// otherwise.
			string filterPath = "RightCust";
			if (filter.IsEditRight)
			{
				filterPath = "RightCustEdit";
			}
			// A bill passes when the user has a rights row for its customerId, or a rights row
			// whose Customer_id is the literal '全部', which admits every customer. The unquoted
			// customerId inside the subquery refers to the column of the query that the fragment
			// is applied to.
			if(!string.IsNullOrEmpty(filter.UserNo))
			{
				sResult += " AND (EXISTS (SELECT * FROM "+filterPath+" WHERE Customer_id=customerId AND UserNo='" +EscapeSql(filter.UserNo)+ "') OR EXISTS (SELECT * FROM "+filterPath+" WHERE Customer_id='全部' AND UserNo='" +EscapeSql(filter.UserNo)+ "'))";
			}

			if(filter.AcceptId != null) 
			{
				if (!filter.AcceptId.Equals(""))
					sResult += " AND acceptId" + like + EscapeSql(filter.AcceptId) + like2;
			}

			if(filter.DeliveryId != null) 
			{
				if (!filter.DeliveryId.Equals(""))
					sResult += " AND deliveryId" + like + EscapeSql(filter.DeliveryId) + like2;
			}

			if(filter.Shop2 != null) 
			{
				if (!filter.Shop2.Equals(""))
					sResult += " AND customerId2" + like + EscapeSql(filter.Shop2) + like2;
			}

			if(filter.Shop2Abbrev != null) 
			{
				if (!filter.Shop2Abbrev.Equals(""))
					sResult += " AND abbrev2" + like + EscapeSql(filter.Shop2Abbrev) + like2;
			}

			if(filter.Shop != null) 
			{
				if (!filter.Shop.Equals(""))
					sResult += " AND customerId='" + EscapeSql(filter.Shop) + "'";
			}

			if(filter.ShopAbbrev != null) 
			{
				if (!filter.ShopAbbrev.Equals(""))
					sResult += " AND abbrev" + like + EscapeSql(filter.ShopAbbrev) + like2;
			}

			// Only the date part of each bound is used, formatted as 'yyyy-MM-dd', so a bound that
			// has a time of day loses the time. A bound at MinValue adds no clause; begin bounds
			// use >= and end bounds use <=.
			if(filter.BeginDate > DateTime.MinValue)
				sResult += " AND acceptDate" + greater + equal + quot + filter.BeginDate.ToString("yyyy-MM-dd") + quot;
			if(filter.EndDate > DateTime.MinValue)
				sResult += " AND acceptDate" + less + equal + quot + filter.EndDate.ToString("yyyy-MM-dd") + quot;

			if(filter.MakerId != null) 
			{
				if (!filter.MakerId.Equals(""))
					sResult += " AND userId" + like + EscapeSql(filter.MakerId) + like2;
			}

			if(filter.MakerName != null) 
			{
				if (!filter.MakerName.Equals(""))
					sResult += " AND userName" + like + EscapeSql(filter.MakerName) + like2;
			}

			if(filter.Remark != null) 
			{
				if (!filter.Remark.Equals(""))
					sResult += " AND remark" + like + EscapeSql(filter.Remark) + like2;
			}

			if(filter.ShopDeliveryId != null) 
			{
				if (!filter.ShopDeliveryId.Equals(""))
					sResult += " AND shopDeliveryId" + like + EscapeSql(filter.ShopDeliveryId) + like2;
			}

			if(filter.WarehouseId != null) 
			{
				if (!filter.WarehouseId.Equals(""))
					sResult += " AND warehouseId" + like + EscapeSql(filter.WarehouseId) + like2;
			}

			if(filter.WarehouseName != null) 
			{
				if (!filter.WarehouseName.Equals(""))
					sResult += " AND warehouseName" + like + EscapeSql(filter.WarehouseName) + like2;
			}

			// Posted adds posted=1, and Unposted adds posted<>1; any other state adds nothing.
			// Under SQL comparison rules, a row whose posted value is NULL satisfies neither
			// clause.
			switch (filter.PostedState)
			{
				case PostState.Posted:
					sResult += " AND posted=1";
					break;
				case PostState.Unposted:
					sResult += " AND posted<>1";
					break;
			}

			if(filter.BeginPostedDate > DateTime.MinValue)
				sResult += " AND postedDate" + greater + equal + quot + filter.BeginPostedDate.ToString("yyyy-MM-dd") + quot;
			if(filter.EndPostedDate > DateTime.MinValue)
				sResult += " AND postedDate" + less + equal + quot + filter.EndPostedDate.ToString("yyyy-MM-dd") + quot;

			if(filter.BeginInputDate > DateTime.MinValue)
				sResult += " AND inputDate" + greater + equal + quot + filter.BeginInputDate.ToString("yyyy-MM-dd") + quot;
			if(filter.EndInputDate > DateTime.MinValue)
				sResult += " AND inputDate" + less + equal + quot + filter.EndInputDate.ToString("yyyy-MM-dd") + quot;

			if(filter.MakerId != null) 
			{
				if (!filter.MakerId.Equals(""))
					sResult += " AND userId" + like + EscapeSql(filter.MakerId) + like2;
			}

			if(filter.MakerName != null) 
			{
				if (!filter.MakerName.Equals(""))
					sResult += " AND userName" + like + EscapeSql(filter.MakerName) + like2;
			}

			if(filter.PostedUser != null) 
			{
				if (!filter.PostedUser.Equals(""))
					sResult += " AND postedUser" + like + EscapeSql(filter.PostedUser) + like2;
			}

			if(filter.PostedUserName != null) 
			{
				if (!filter.PostedUserName.Equals(""))
					sResult += " AND postedUserName" + like + EscapeSql(filter.PostedUserName) + like2;
			}

			if(filter.ManualId != null) 
			{
				if (!filter.ManualId.Equals(""))
					sResult += " AND manualId" + like + EscapeSql(filter.ManualId) + like2;
			}

			if(filter.GoodsNo != null) 
			{
				if (!filter.GoodsNo.Equals(""))
					sResult += " AND Goods_No" + like + EscapeSql(filter.GoodsNo) + like2;
			}

			if(filter.DeliveryManulId != null) 
			{
				if (!filter.DeliveryManulId.Equals(""))
					sResult += " AND DeliveryManualId" + like + EscapeSql(filter.DeliveryManulId) + like2;
			}

			if(filter.ShopDeliveryManualId != null) 
			{
				if (!filter.ShopDeliveryManualId.Equals(""))
					sResult += " AND ShopDeliveryManualId" + like + EscapeSql(filter.ShopDeliveryManualId) + like2;
			}

          
            // For agents, limits bills to the customers that CustomerBusiness.Find returns for
            // this user. The request passes the user number, an IsAgent flag of '1' and the
            // edit-right flag as ID/Data rows of a one-table DataSet.
            if (filter.IsAgent)
            {
                DataSet param = new DataSet();
                DataTable inParam = new DataTable();
                inParam.Columns.Add("ID", typeof(string));
                inParam.Columns.Add("Data", typeof(string));
                inParam.Rows.Add(new object[] { "__UserNo", filter.UserNo });
                inParam.Rows.Add(new object[] { "IsAgent", "1" });
                inParam.Rows.Add(new object[] { "IsEditRight", filter.IsEditRight ? "1" : "0" });
                param.Tables.Add(inParam);

                DataTable dt = CustomerBusiness.Find(param).Tables[0];
                // Builds a quoted list: customers A01 and B'2 give ",'A01','B''2'", and Remove(0,
                // 1) drops the first comma. With no customers the clause becomes 1 = 2, which
                // matches no bill, so an agent with no customers sees an empty list.
                string s_Customers = "";
                foreach (DataRow dr in dt.Rows)
                {
                    s_Customers += ",'" + EscapeSql(dr["Customer_ID"].ToString())+"'";
                }
                if (s_Customers.Length > 0)
                {
                    s_Customers = s_Customers.Remove(0, 1);
                    sResult += " AND CustomerID IN (" + s_Customers + ")";
                }
                else
                {
                    sResult += " AND 1 = 2";
                }
            }

			return sResult;
		}

		/// <summary>得到未删除的收货单</summary>
		/// <param name="filter">LorsaTix.Filter.ShopAcceptFilter的实例，其中ShopAcceptType为必须提供的条件</param>
		/// <returns>店铺收货</returns>
		public ShopAccept[] GetShopAcceptList(ShopAcceptFilter filter)
		{
			// Returns an empty array, never null, both when no row matches and when the filter's
			// ShopAcceptType is none of the three known types; in the second case no query runs at
			// all.
			ShopAccept[] sa = new ShopAccept[0];
			
			int shopTinType = -1;
			switch (filter.ShopAcceptType)
			{
				case ShopAcceptType.Profit:
					shopTinType = 1;
					break;
				case ShopAcceptType.Loss:
					shopTinType = 2;
					break;
				case ShopAcceptType.TransferIn:
					shopTinType = 3;
					break;
				default:
					return sa;
			}

			DataAccess da = new DataAccess();
			IDataParameter[] param1 = new IDataParameter[2];
			param1[0] = da.AddParameter("@type", DataAccess.DataType.adInteger);
			param1[0].Value = shopTinType;
			param1[1] = da.AddParameter("@filter", DataAccess.DataType.adChar);
			// The filter fragment from ParseFilter is sent as the text of the @filter parameter,
			// together with the type code.
			param1[1].Value = ParseFilter(filter);
			DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
			cs1.CommandText = "pn_GetShopAcceptList";
			cs1.CommandType = CommandType.StoredProcedure;
			cs1.Parameters = param1;

			DataTable dt1 = da.ExecuteQueryDataTable(cs1);

			if(dt1.Rows.Count >= 1)
			{
				sa = new ShopAccept[dt1.Rows.Count];
				for (int i = 0; i < dt1.Rows.Count; i++)
				{
					sa[i] = new ShopAccept();
					
					// Each text property is set only when its cell is neither DBNull nor null, so
					// a missing value keeps the ShopAccept default.
					object obj = dt1.Rows[i]["AcceptId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].AcceptId = obj.ToString();
					}

					// Dates are parsed only when the cell is not DBNull. Text that still fails to
					// parse sets the property to DateTime.MinValue, because TryParse writes
					// MinValue on failure.
					if (dt1.Rows[i]["acceptDate"] != DBNull.Value) 
					{
						DateTime date = sa[i].AcceptDate;
						DateTime.TryParse(dt1.Rows[i]["AcceptDate"].ToString(), out date);
						sa[i].AcceptDate = date;
					}

					obj = dt1.Rows[i]["customerId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].CustomerId = obj.ToString();
					}

					obj = dt1.Rows[i]["customerId2"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].CustomerId2 = obj.ToString();
					}

					obj = dt1.Rows[i]["warehouseId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].WarehouseId = obj.ToString();
					}

					obj = dt1.Rows[i]["deliveryId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].DeliveryId = obj.ToString();
					}

					obj = dt1.Rows[i]["userId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].UserId = obj.ToString();
					}

					obj = dt1.Rows[i]["remark"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].Remark = obj.ToString();
					}
					
					obj = dt1.Rows[i]["shopDeliveryId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].ShopDeliveryId = obj.ToString();
					}

					// bool.Parse reads the cell's text, which for a boolean column is True or
					// False. A DBNull cell short-circuits to false before any parsing.
					sa[i].Posted = (dt1.Rows[i]["posted"] != DBNull.Value) 
						&& bool.Parse(dt1.Rows[i]["posted"].ToString());

					if (dt1.Rows[i]["postedDate"] != DBNull.Value) 
					{
						DateTime date = sa[i].PostedDate;
						DateTime.TryParse(dt1.Rows[i]["PostedDate"].ToString(), out date);
						sa[i].PostedDate = date;
					}

					obj = dt1.Rows[i]["postedUser"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].PostedUser = obj.ToString();
					}

					if (dt1.Rows[i]["inputDate"] != DBNull.Value) 
					{
						DateTime date = sa[i].InputDate;
						DateTime.TryParse(dt1.Rows[i]["InputDate"].ToString(), out date);
						sa[i].InputDate = date;
					}

					obj = dt1.Rows[i]["manualId"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].ManualId = obj.ToString();
					}

					obj = dt1.Rows[i]["userName"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].UserName = obj.ToString();
					}

					obj = dt1.Rows[i]["abbrev"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].CustomerAbbrev = obj.ToString();
					}

					obj = dt1.Rows[i]["abbrev2"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].CustomerAbbrev2 = obj.ToString();
					}

					obj = dt1.Rows[i]["warehouseName"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].WarehouseName = obj.ToString();
					}

					obj = dt1.Rows[i]["postedUserName"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].PostedUserName = obj.ToString();
					}

					#region //采购单信息

					// Purchase fields are read here and in GetShopAcceptContainsDetail, but not in
					// GetShopAccept.
					obj = dt1.Rows[i]["Purchase_ID"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].Purchase_ID = obj.ToString();
					}

					obj = dt1.Rows[i]["Supply_No"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].Supply_No = obj.ToString();
					}

					obj = dt1.Rows[i]["Supply_Abv"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].Supply_Abv = obj.ToString();
					}

					obj = dt1.Rows[i]["Company_ID"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].Company_ID = obj.ToString();
					}

					obj = dt1.Rows[i]["Company_Abv"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].Company_Abv = obj.ToString();
					}

					obj = dt1.Rows[i]["ArrivalID"];
					if(obj != DBNull.Value && obj != null)
					{
						sa[i].ArrivalID = obj.ToString();
					}

					#endregion
				}
			}
			return sa;
		}

		/// <summary>得到给定编号的收货单</summary>
		/// <param name="acceptId">收货单唯一编号</param>
		/// <returns>给定编号的收货单，如果未找到则返回null</returns>
		public ShopAccept GetShopAcceptContainsDetail(string acceptId)
		{
            // The IsUserTable lookup decides both which procedure runs and how many result tables
            // are read. Normally there are three (header, goods lines, size lines); when it is
            // true there are five, adding the two ShopTinSS lists.
            bool isUserTable = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");
			ShopAccept sa = null;
			DataAccess da = new DataAccess();
			IDataParameter[] param1 = new IDataParameter[1];
			param1[0] = da.AddParameter("@acceptId", DataAccess.DataType.adChar);
			param1[0].Value = acceptId;
			DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
            if (isUserTable)
                cs1.CommandText = "pn_GetShopAcceptContainsDetail2";
            else
			    cs1.CommandText = "pn_GetShopAcceptContainsDetail";
			cs1.CommandType = CommandType.StoredProcedure;
			cs1.Parameters = param1;

            DataSet ds1 = da.ExecuteQueryDataSet(cs1);

            // Table 0 is the header. sa stays null when that table has no row.
            DataTable dt_shoptin = ds1.Tables[0];
            if (dt_shoptin.Rows.Count >= 1)
            {
                sa = new ShopAccept();
                object obj = dt_shoptin.Rows[0]["AcceptId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.AcceptId = obj.ToString();
                }
                if (dt_shoptin.Rows[0]["acceptDate"] != DBNull.Value)
                {
                    DateTime date = sa.AcceptDate;
                    DateTime.TryParse(dt_shoptin.Rows[0]["AcceptDate"].ToString(), out date);
                    sa.AcceptDate = date;
                }

                obj = dt_shoptin.Rows[0]["customerId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.CustomerId = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["customerId2"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.CustomerId2 = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["warehouseId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.WarehouseId = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["deliveryId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.DeliveryId = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["userId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.UserId = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["remark"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.Remark = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["shopDeliveryId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.ShopDeliveryId = obj.ToString();
                }

                sa.Posted = (dt_shoptin.Rows[0]["posted"] != DBNull.Value) && bool.Parse(dt_shoptin.Rows[0]["posted"].ToString());

                if (dt_shoptin.Rows[0]["postedDate"] != DBNull.Value)
                {
                    DateTime date = sa.PostedDate;
                    DateTime.TryParse(dt_shoptin.Rows[0]["PostedDate"].ToString(), out date);
                    sa.PostedDate = date;
                }

                obj = dt_shoptin.Rows[0]["postedUser"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.PostedUser = obj.ToString();
                }

                if (dt_shoptin.Rows[0]["inputDate"] != DBNull.Value)
                {
                    DateTime date = sa.InputDate;
                    DateTime.TryParse(dt_shoptin.Rows[0]["InputDate"].ToString(), out date);
                    sa.InputDate = date;
                }

                obj = dt_shoptin.Rows[0]["manualId"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.ManualId = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["userName"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.UserName = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["abbrev"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.CustomerAbbrev = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["abbrev2"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.CustomerAbbrev2 = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["warehouse_na"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.WarehouseName = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["postedUserName"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.PostedUserName = obj.ToString();
                }

                #region //采购信息

                obj = dt_shoptin.Rows[0]["Purchase_ID"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.Purchase_ID = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["Supply_No"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.Supply_No = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["Supply_Abv"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.Supply_Abv = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["Company_ID"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.Company_ID = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["Company_Abv"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.Company_Abv = obj.ToString();
                }

                obj = dt_shoptin.Rows[0]["ArrivalID"];
                if (obj != DBNull.Value && obj != null)
                {
                    sa.ArrivalID = obj.ToString();
                }


                // The three JiZhang columns are read only if the result set contains them, so the
                // same reader works with result sets that have or lack those columns.
                if (dt_shoptin.Columns.Contains("JiZhang"))
                {
                    sa.JiZhang = dt_shoptin.Rows[0]["JiZhang"] != DBNull.Value && bool.Parse(dt_shoptin.Rows[0]["JiZhang"].ToString());
                }

                if (dt_shoptin.Columns.Contains("JiZhangOperator"))
                {
                    obj = dt_shoptin.Rows[0]["JiZhangOperator"];
                    if (obj != DBNull.Value && obj != null)
                    {
                        sa.JiZhangOperator = obj.ToString();
                    }
                }
                if (dt_shoptin.Columns.Contains("JiZhangDate"))
                {
                    if (dt_shoptin.Rows[0]["JiZhangDate"] != DBNull.Value)
                    {
                        DateTime date = sa.JiZhangDate;
                        DateTime.TryParse(dt_shoptin.Rows[0]["JiZhangDate"].ToString(), out date);
                        sa.JiZhangDate = date;
                    }
                }

                #endregion
            }

			// Table 1 holds goods lines, read as BillDetail3. BillId comes from the argument, and
			// Discount, Pattern and Item are read here, although GetShopAcceptDetail3 does not
			// read them.
			DataTable dt2 = ds1.Tables[1]; 
			if(dt2.Rows.Count >= 1)
			{
				sa.BillDetail3 = new BillDetail3[dt2.Rows.Count];
				for (int i = 0; i < dt2.Rows.Count; i++)
				{
					sa.BillDetail3[i] = new BillDetail3();
					sa.BillDetail3[i].BillId = acceptId;
					sa.BillDetail3[i].SizeClass = dt2.Rows[i]["size_class"].ToString();

					sa.BillDetail3[i].BillId = acceptId;
					sa.BillDetail3[i].DetailId = dt2.Rows[i]["detailId"].ToString();
					sa.BillDetail3[i].GoodsId = dt2.Rows[i]["goodsId"].ToString();
					sa.BillDetail3[i].GoodsName = dt2.Rows[i]["goodsName"].ToString();
					if (dt2.Rows[i]["unitPrice"] != DBNull.Value) 
						sa.BillDetail3[i].UnitPrice = decimal.Parse(dt2.Rows[i]["unitPrice"].ToString());
					if (dt2.Rows[i]["retailPrice"] != DBNull.Value) 
						sa.BillDetail3[i].RetailPrice = decimal.Parse(dt2.Rows[i]["retailPrice"].ToString());
					if (dt2.Rows[i]["balancePrice"] != DBNull.Value) 
						sa.BillDetail3[i].BalancePrice = decimal.Parse(dt2.Rows[i]["balancePrice"].ToString());
					if (dt2.Rows[i]["number"] != DBNull.Value) 
						sa.BillDetail3[i].Number = int.Parse(dt2.Rows[i]["number"].ToString());
                    // Pattern and Item are set only for cells that are neither DBNull nor null;
                    // other lines keep the BillDetail3 defaults.
                    if (dt2.Rows[i]["Pattern"] != DBNull.Value && dt2.Rows[i]["Pattern"] != null)
                        sa.BillDetail3[i].Pattern = dt2.Rows[i]["Pattern"].ToString();
                    if (dt2.Rows[i]["Item"] != DBNull.Value && dt2.Rows[i]["Item"] != null)
                        sa.BillDetail3[i].Item = dt2.Rows[i]["Item"].ToString();
					if (dt2.Rows[i]["Discount"] != DBNull.Value) 
						sa.BillDetail3[i].Discount = decimal.Parse(dt2.Rows[i]["Discount"].ToString());
				}
			}

			// Table 2 holds size lines, read as BillDetail2 with the same S1..Sn rule. n comes
			// from GetMaxSizeCount, so the arrays have the length that SaveShopAccept later joins
			// back into @numbers.
			DataTable dt3 = ds1.Tables[2];

			int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
			if(dt3.Rows.Count >= 1)
			{
				sa.BillDetail2 = new BillDetail2[dt3.Rows.Count];
				for (int i = 0; i < dt3.Rows.Count; i++)
				{
					sa.BillDetail2[i] = new BillDetail2();
					if (dt3.Rows[i]["autoId"] != DBNull.Value) 
						sa.BillDetail2[i].AutoId = int.Parse(dt3.Rows[i]["autoId"].ToString());
					sa.BillDetail2[i].BillId = acceptId;
					sa.BillDetail2[i].DetailId = dt3.Rows[i]["detailId"].ToString();
					sa.BillDetail2[i].GoodsId = dt3.Rows[i]["goodsId"].ToString();
					sa.BillDetail2[i].GoodsName = dt3.Rows[i]["goodsName"].ToString();
					sa.BillDetail2[i].ColorId = dt3.Rows[i]["colorId"].ToString();
					sa.BillDetail2[i].ColorName = dt3.Rows[i]["colorName"].ToString();
					sa.BillDetail2[i].GoodsLong = dt3.Rows[i]["goodsLong"].ToString();
					sa.BillDetail2[i].SizeNumber = new int[maxSizeCount];
					for (int j = 1; j <= maxSizeCount; j++)
					{
						// With maxSizeCount = 3, S1, S2 and S3 fill SizeNumber[0], [1] and [2]; a
						// DBNull size column leaves its slot at 0.
						if (dt3.Rows[i]["S" + j.ToString()] != DBNull.Value) 
							sa.BillDetail2[i].SizeNumber[j-1] = int.Parse(dt3.Rows[i]["S" + j.ToString()].ToString());
					}
				}
			}
            // Tables 3 and 4 come only from the '2' procedure and are read only when isUserTable
            // is true. They fill ShopTinSSGoods and ShopTinSSDetail with the same mapping used for
            // tables 1 and 2.
            if (isUserTable)
            {
                DataTable dt4 = ds1.Tables[3];

                if (dt4.Rows.Count >= 1)
                {
                    sa.ShopTinSSGoods = new BillDetail3[dt4.Rows.Count];
                    for (int i = 0; i < dt4.Rows.Count; i++)
                    {
                        sa.ShopTinSSGoods[i] = new BillDetail3();
                        sa.ShopTinSSGoods[i].BillId = acceptId;
                        sa.ShopTinSSGoods[i].SizeClass = dt4.Rows[i]["size_class"].ToString();

                        sa.ShopTinSSGoods[i].BillId = acceptId;
                        sa.ShopTinSSGoods[i].DetailId = dt4.Rows[i]["detailId"].ToString();
                        sa.ShopTinSSGoods[i].GoodsId = dt4.Rows[i]["goodsId"].ToString();
                        sa.ShopTinSSGoods[i].GoodsName = dt4.Rows[i]["goodsName"].ToString();
                        if (dt4.Rows[i]["unitPrice"] != DBNull.Value)
                            sa.ShopTinSSGoods[i].UnitPrice = decimal.Parse(dt4.Rows[i]["unitPrice"].ToString());
                        if (dt4.Rows[i]["retailPrice"] != DBNull.Value)
                            sa.ShopTinSSGoods[i].RetailPrice = decimal.Parse(dt4.Rows[i]["retailPrice"].ToString());
                        if (dt4.Rows[i]["balancePrice"] != DBNull.Value)
                            sa.ShopTinSSGoods[i].BalancePrice = decimal.Parse(dt4.Rows[i]["balancePrice"].ToString());
                        if (dt4.Rows[i]["number"] != DBNull.Value)
                            sa.ShopTinSSGoods[i].Number = int.Parse(dt4.Rows[i]["number"].ToString());
                        if (dt4.Rows[i]["Pattern"] != DBNull.Value && dt4.Rows[i]["Pattern"] != null)
                            sa.ShopTinSSGoods[i].Pattern = dt4.Rows[i]["Pattern"].ToString();
                        if (dt4.Rows[i]["Item"] != DBNull.Value && dt4.Rows[i]["Item"] != null)
                            sa.ShopTinSSGoods[i].Item = dt4.Rows[i]["Item"].ToString();
                        if (dt4.Rows[i]["Discount"] != DBNull.Value)
                            sa.ShopTinSSGoods[i].Discount = decimal.Parse(dt4.Rows[i]["Discount"].ToString());
                    }
                }

                DataTable dt5 = ds1.Tables[4];

                // GetMaxSizeCount is queried again for this table, and its result is used the same
                // way as maxSizeCount above.
                int maxSizeCount2 = new GenericBusiness().GetMaxSizeCount();
                if (dt5.Rows.Count >= 1)
                {
                    sa.ShopTinSSDetail = new BillDetail2[dt5.Rows.Count];
                    for (int i = 0; i < dt5.Rows.Count; i++)
                    {
                        sa.ShopTinSSDetail[i] = new BillDetail2();
                        if (dt5.Rows[i]["autoId"] != DBNull.Value)
                            sa.ShopTinSSDetail[i].AutoId = int.Parse(dt5.Rows[i]["autoId"].ToString());
                        sa.ShopTinSSDetail[i].BillId = acceptId;
                        sa.ShopTinSSDetail[i].DetailId = dt5.Rows[i]["detailId"].ToString();
                        sa.ShopTinSSDetail[i].GoodsId = dt5.Rows[i]["goodsId"].ToString();
                        sa.ShopTinSSDetail[i].GoodsName = dt5.Rows[i]["goodsName"].ToString();
                        sa.ShopTinSSDetail[i].ColorId = dt5.Rows[i]["colorId"].ToString();
                        sa.ShopTinSSDetail[i].ColorName = dt5.Rows[i]["colorName"].ToString();
                        sa.ShopTinSSDetail[i].GoodsLong = dt5.Rows[i]["goodsLong"].ToString();
                        sa.ShopTinSSDetail[i].SizeNumber = new int[maxSizeCount2];
                        for (int j = 1; j <= maxSizeCount2; j++)
                        {
                            if (dt5.Rows[i]["S" + j.ToString()] != DBNull.Value)
                                sa.ShopTinSSDetail[i].SizeNumber[j - 1] = int.Parse(dt5.Rows[i]["S" + j.ToString()].ToString());
                        }
                    }
                }
            }

			// A detail array is assigned only when its table has rows; otherwise it keeps whatever
			// value the ShopAccept object started with.
			return sa;
		}

		/// <summary>审核或取消审核店铺收货单</summary>
		/// <param name="billId">店铺收货唯一编号</param>
		/// <param name="postedUser">审核人</param>
		/// <param name="posted">是否审核</param>
		[Obsolete("请使用Torvoza.Fgs.DAL.Common.dll中的PostBillBusiness.PostedShopAccept")]
		public void PostedShopAccept(string billId, string postedUser, bool posted)
		{
            // Marked Obsolete. Posting and unposting take different routes: posting hands the bill
            // to PostBillBusiness, while unposting runs a stored procedure inside a transaction
            // this method opens and commits itself.
            bool isUserTable = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");
			if (posted)
			{
				DataAccess da=new DataAccess();
				IDataParameter[] param1 = new IDataParameter[1];
				param1[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
				param1[0].Value = billId;
				DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
				// Reads the bill's ShopTin.Type through a parameterized text query, and
				// Common.ToInt turns the scalar result into the int used below.
				cs1.CommandText = "SELECT Type FROM ShopTin WHERE ShopTinID=@billID";
				cs1.CommandType = CommandType.Text;
				cs1.Parameters = param1;
				int type = Common.ToInt(da.ExecuteScalar(cs1));
				string sMemType="店铺收货";
				// Type 2 selects the transfer-in label; type 1 and every other value select the
				// receipt label. The chosen label is passed to the posting call.
				switch(type)
				{
					case 1:
						sMemType="店铺收货";
						break;
					case 2:
						sMemType="店铺调入";
						break;
					default:
						sMemType="店铺收货";
						break;
				}
                // When isUserTable is true, posting goes through PostShopTinSS. Otherwise the
                // generic Post receives the bill's table and key names (TinShop, ShopTin,
                // ShopTinGoods, ShopTinDetail, ShopTinID, ShopTinGoodsID) and today's date as the
                // posting date.
                if (isUserTable)
                    PostBillBusiness.PostShopTinSS(billId, postedUser, DateTime.Today, true, "智能分公司", sMemType);
                else
				    PostBillBusiness.Post(billId, "TinShop", "ShopTin", "ShopTinGoods", "ShopTinDetail", "ShopTinID", "ShopTinGoodsID", postedUser, DateTime.Today, 1, 2, true, true, "智能分公司", sMemType);
			}
			else
			{
				// Unposting opens its own connection with ManualConnection set, so that the
				// command runs on that connection inside trans.
				DataAccess da = new DataAccess();
				bool isBeginTrans = false;
				IDbTransaction trans = null;
				try
				{
					da.ManualConnection = true;
					da.Connection = da.NewConnection();
					da.Connection.Open();
					trans = da.Connection.BeginTransaction();
					// isBeginTrans records that BeginTransaction succeeded, so the catch block
					// rolls back only a transaction that actually exists.
					isBeginTrans = true;

					IDataParameter[] param5 = new IDataParameter[3];
					param5[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
					param5[0].Value = billId;
					param5[1] = da.AddParameter("@postedUser", DataAccess.DataType.adChar);
					param5[1].Value = postedUser;
					param5[2] = da.AddParameter("@posted", DataAccess.DataType.adInteger);
					// This branch runs only when posted is false, so @posted is always -1 here.
					param5[2].Value = posted ? 1 : -1;
					DataAccess.CommandStruct cs5 = new DataAccess.CommandStruct();
                    if (isUserTable)
                        cs5.CommandText = "pn_PostedShopAccept2";
                    else
					    cs5.CommandText = "pn_PostedShopAccept";
					cs5.CommandType = CommandType.StoredProcedure;
					cs5.Parameters = param5;
					da.NewCommand(cs5, da.Connection, trans).ExecuteNonQuery();
					trans.Commit();
				}
				catch (Exception e)
				{
					// On any failure after the transaction began, the transaction is rolled back
					// and the exception is rethrown to the caller.
					if (isBeginTrans)
						trans.Rollback();
					throw(e);
				}
				finally
				{
					// Closes the connection and resets ManualConnection whether or not the command
					// succeeded, leaving da in its default mode.
					da.Close();
					da.ManualConnection = false;
				}
			}
		}

        /// <summary>审核或取消审核店铺收货单</summary>
        /// <param name="billId">店铺收货唯一编号</param>
        /// <param name="postedUser">审核人</param>
        /// <param name="posted">是否审核</param>
        /// <param name="da">可外部提供的DataAccess</param>
        /// <param name="trans">可外部提供的事务处理Transaction</param>
        public void PostedShopAccept(string billId, string postedUser, bool posted, DataAccess da, IDbTransaction trans)
        {
            // Same logic as the obsolete overload, except that every command runs on the caller's
            // connection and transaction. This method never opens, commits or rolls back anything,
            // so the caller decides the outcome and must pass an open connection in da.
            bool isUserTable = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");
            if (posted)
            {
                // da0 only builds the parameter. The query itself runs through da.NewCommand on
                // the caller's connection and trans, so it sees changes made earlier in that same
                // transaction.
                DataAccess da0 = new DataAccess();
                IDataParameter[] param1 = new IDataParameter[1];
                param1[0] = da0.AddParameter("@billId", DataAccess.DataType.adChar);
                param1[0].Value = billId;
                DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
                cs1.CommandText = "SELECT Type FROM ShopTin WHERE ShopTinID=@billID";
                cs1.CommandType = CommandType.Text;
                cs1.Parameters = param1;
                int type = Common.ToInt(da.NewCommand(cs1, da.Connection, trans).ExecuteScalar());
                string sMemType = "店铺收货";
                switch (type)
                {
                    case 1:
                        sMemType = "店铺收货";
                        break;
                    case 2:
                        sMemType = "店铺调入";
                        break;
                    default:
                        sMemType = "店铺收货";
                        break;
                }
                // Both posting calls also receive da and trans, so the posting work joins the
                // caller's transaction.
                if (isUserTable)
                    PostBillBusiness.PostShopTinSS(billId, postedUser, DateTime.Today, true, "智能分公司", sMemType, da, trans);
                else
                    PostBillBusiness.Post(billId, "TinShop", "ShopTin", "ShopTinGoods", "ShopTinDetail", "ShopTinID", "ShopTinGoodsID", postedUser, DateTime.Today, 1, 2, true, true, "智能分公司", sMemType, da, trans);
            }
            else
            {
                IDataParameter[] param5 = new IDataParameter[3];
                param5[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
                param5[0].Value = billId;
                param5[1] = da.AddParameter("@postedUser", DataAccess.DataType.adChar);
                param5[1].Value = postedUser;
                param5[2] = da.AddParameter("@posted", DataAccess.DataType.adInteger);
                // posted is false in this branch, so @posted is always -1.
                param5[2].Value = posted ? 1 : -1;
                DataAccess.CommandStruct cs5 = new DataAccess.CommandStruct();
                if (isUserTable)
                    cs5.CommandText = "pn_PostedShopAccept2";
                else
                    cs5.CommandText = "pn_PostedShopAccept";
                cs5.CommandType = CommandType.StoredProcedure;
                cs5.Parameters = param5;
                da.NewCommand(cs5, da.Connection, trans).ExecuteNonQuery();
            }
        }

		/// <summary>得到同大类的数量的店铺收货单</summary>
		/// <param name="billId">店铺收货唯一编号</param>
		/// <param name="orderType">排序方式</param>
		/// <returns>包含ShopTin、ShopTinGoods、ShopTinDetail和Goods的DataSet</returns>
		public DataSet GetShopAcceptForMergSizeQuantity(string billId, OrderType orderType)
		{
			// Returns the bill as a DataSet of four named tables linked by DataRelations, so
			// callers can walk from a bill to its goods, details and goods master rows.
			DataAccess da = new DataAccess();
			IDataParameter[] param = new IDataParameter[2];
			param[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
			param[0].Value = billId;
			param[1] = da.AddParameter("@orderType", DataAccess.DataType.adChar);
			// OrderType.NONE sends DBNull; any other value sends its enum name as text.
			if (orderType != OrderType.NONE)
				param[1].Value = orderType.ToString();
			else
				param[1].Value = System.DBNull.Value;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopTinForMergSizeQuantity";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = param;

			if(Dorvitec.Io.GlobalResource.IoLogDB) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"执行存储过程pn_GetShopTinForMergSizeQuantity(@billId:"+billId+",@orderType:"+orderType.ToString()+")。");
			DataSet ds = da.ExecuteQueryDataSet(cs);
			// The naming assumes the procedure returns exactly these four result sets in this
			// order; if a table is missing, the index throws.
			ds.Tables[0].TableName="ShopTin";
			ds.Tables[1].TableName="ShopTinGoods";
			ds.Tables[2].TableName="ShopTinDetail";
			ds.Tables[3].TableName="Goods";
			// Relations.Add with parent and child columns also creates constraints. Parent key
			// values must be unique and every child key must exist in its parent table, otherwise
			// ADO.NET throws when the relation is added.
			ds.Relations.Add("ShopTin_ShopTinDetail", ds.Tables["ShopTin"].Columns["ShopTinId"],ds.Tables["ShopTinDetail"].Columns["ShopTinId"]);
			ds.Relations.Add("ShopTin_ShopTinGoods", ds.Tables["ShopTin"].Columns["ShopTinId"],ds.Tables["ShopTinGoods"].Columns["ShopTinId"]);
			ds.Relations.Add("ShopTinGoods_ShopTinDetail", ds.Tables["ShopTinGoods"].Columns["ShopTinGoodsId"],ds.Tables["ShopTinDetail"].Columns["ShopTinGoodsId"]);
			ds.Relations.Add("Goods_ShopTinGoods", ds.Tables["Goods"].Columns["Goods_No"],ds.Tables["ShopTinGoods"].Columns["Goods_No"]);
			ds.Relations.Add("Goods_ShopTinDetail", ds.Tables["Goods"].Columns["Goods_No"],ds.Tables["ShopTinDetail"].Columns["Goods_No"]);
			
			if(Dorvitec.Io.GlobalResource.IoLogBusinessMethod) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"成功执行GetShopAcceptForMergSizeQuantity(billId:"+billId+",orderType:"+orderType.ToString()+")。");
			
			return ds;
		}

		/// <summary>得到同大类的横排码数的店铺收货单</summary>
		/// <param name="billId">店铺收货唯一编号</param>
		/// <param name="orderType">排序方式</param>
		/// <returns>包含ShopTin、ShopTinGoods、ShopTinDetail、SizeClass和Goods的DataSet</returns>
		public DataSet GetShopAcceptForSizeHorizontal(string billId, OrderType orderType)
		{
			// Like the merged-quantity variant, but with a fifth SizeClass table and relations
			// from size class to goods and to both detail tables. There is no
			// ShopTinGoods-to-ShopTinDetail relation.
			DataAccess da = new DataAccess();
			IDataParameter[] param = new IDataParameter[2];
			param[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
			param[0].Value = billId;
			param[1] = da.AddParameter("@orderType", DataAccess.DataType.adChar);
			if (orderType != OrderType.NONE)
				param[1].Value = orderType.ToString();
			else
				param[1].Value = System.DBNull.Value;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopTinForSizeHorizontal";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = param;

			if(Dorvitec.Io.GlobalResource.IoLogDB) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"执行存储过程pn_GetShopTinForSizeHorizontal(@billId:"+billId+",@orderType:"+orderType.ToString()+")。");
			DataSet ds = da.ExecuteQueryDataSet(cs);
			ds.Tables[0].TableName="ShopTin";
			ds.Tables[1].TableName="ShopTinGoods";
			ds.Tables[2].TableName="ShopTinDetail";
			ds.Tables[3].TableName="SizeClass";
			ds.Tables[4].TableName="Goods";
			// Column names appear in mixed case (Goods_no, goods_no, size_class). Lookup by name
			// falls back to a case-insensitive match, so each resolves as long as a table has only
			// one column with that name ignoring case.
			ds.Relations.Add("ShopTin_ShopTinDetail", ds.Tables["ShopTin"].Columns["ShopTinID"],ds.Tables["ShopTinDetail"].Columns["ShopTinID"]);
			ds.Relations.Add("ShopTin_ShopTinGoods", ds.Tables["ShopTin"].Columns["ShopTinID"],ds.Tables["ShopTinGoods"].Columns["ShopTinID"]);
			ds.Relations.Add("Goods_ShopTinGoods", ds.Tables["Goods"].Columns["Goods_no"],ds.Tables["ShopTinGoods"].Columns["goods_no"]);
			ds.Relations.Add("Goods_ShopTinDetail", ds.Tables["Goods"].Columns["Goods_no"],ds.Tables["ShopTinDetail"].Columns["goods_no"]);
			// Because this relation adds a foreign-key constraint, every goods row's Size_Class
			// must appear in the SizeClass table.
			ds.Relations.Add("SizeClass_Goods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["Goods"].Columns["Size_Class"]);
			ds.Relations.Add("SizeClass_ShopTinGoods", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["ShopTinGoods"].Columns["size_class"]);
			ds.Relations.Add("SizeClass_ShopTinDetail", ds.Tables["SizeClass"].Columns["SizeClass"], ds.Tables["ShopTinDetail"].Columns["size_class"]);
			
			if(Dorvitec.Io.GlobalResource.IoLogBusinessMethod) Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(),
				"成功执行GetShopAcceptForSizeHorizontal(billId:"+billId+",orderType:"+orderType.ToString()+")。");
			
			return ds;
		}

		/// <summary>得到同大类的纵排码数的店铺收货单</summary>
		/// <param name="billId">店铺收货唯一编号</param>
		/// <param name="orderType">排序方式</param>
		/// <returns>包含ShopTin、ShopTinGoods、ShopTinDetail和Goods的DataSet</returns>
		public DataSet GetShopAcceptForSizeVertical(string billId, OrderType orderType)
		{
			// Same tables and relations as GetShopAcceptForMergSizeQuantity, read from
			// pn_GetShopTinForSizeVertical, and this method writes no log entries.
			DataAccess da = new DataAccess();
			IDataParameter[] param = new IDataParameter[2];
			param[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
			param[0].Value = billId;
			param[1] = da.AddParameter("@orderType", DataAccess.DataType.adChar);
			if (orderType != OrderType.NONE)
				param[1].Value = orderType.ToString();
			else
				param[1].Value = System.DBNull.Value;

			DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
			cs.CommandText = "pn_GetShopTinForSizeVertical";
			cs.CommandType = CommandType.StoredProcedure;
			cs.Parameters = param;

			DataSet ds = da.ExecuteQueryDataSet(cs);
			ds.Tables[0].TableName="ShopTin";
			ds.Tables[1].TableName="ShopTinGoods";
			ds.Tables[2].TableName="ShopTinDetail";
			ds.Tables[3].TableName="Goods";
			ds.Relations.Add("ShopTin_ShopTinDetail", ds.Tables["ShopTin"].Columns["ShopTinId"],ds.Tables["ShopTinDetail"].Columns["ShopTinId"]);
			ds.Relations.Add("ShopTin_ShopTinGoods", ds.Tables["ShopTin"].Columns["ShopTinId"],ds.Tables["ShopTinGoods"].Columns["ShopTinId"]);
			ds.Relations.Add("ShopTinGoods_ShopTinDetail", ds.Tables["ShopTinGoods"].Columns["ShopTinGoodsId"],ds.Tables["ShopTinDetail"].Columns["ShopTinGoodsId"]);
			ds.Relations.Add("Goods_ShopTinGoods", ds.Tables["Goods"].Columns["Goods_No"],ds.Tables["ShopTinGoods"].Columns["Goods_No"]);
			ds.Relations.Add("Goods_ShopTinDetail", ds.Tables["Goods"].Columns["Goods_No"],ds.Tables["ShopTinDetail"].Columns["Goods_No"]);
			return ds;
		}
		/// <summary>
		/// 店铺收货单记账
		/// </summary>
		/// <param name="billId">店铺收货单ID</param>
		/// <param name="jzUser">记账人</param>
		/// <param name="jz">记账状态</param>
		public void JiZhangShopAccept(string billId, string jzUser, bool jz)
		{
			// Sets or clears the bill's JiZhang state with one direct call to
			// pn_JiZhangShopAccept, outside any command list. @JiZhang is 1 when jz is true and -1
			// when it is false, and the user goes in @JiZhangUser.
			DataAccess da=new DataAccess();
			IDataParameter[] paramst = new IDataParameter[3];
			paramst[0] = da.AddParameter("@billId", DataAccess.DataType.adChar);
			paramst[0].Value = billId;
			paramst[1] = da.AddParameter("@JiZhangUser", DataAccess.DataType.adChar);
			paramst[1].Value = jzUser;
			paramst[2] = da.AddParameter("@JiZhang", DataAccess.DataType.adInteger);
			paramst[2].Value = jz?1:-1;
			DataAccess.CommandStruct cst = new DataAccess.CommandStruct();
			cst.CommandText = "pn_JiZhangShopAccept";
			cst.CommandType = CommandType.StoredProcedure;
			cst.Parameters  = paramst;
			da.ExecuteNonQuery(cst);
		}

        /// <summary>
        /// 保存店铺收货单（使用单箱入仓方式）
        /// </summary>
        /// <param name="shopAccept"></param>
        /// <param name="dsCarton"></param>
        /// <returns></returns>
        public string SaveShopInByCarton(ShopAccept shopAccept, DataSet dsCarton)
        {
            // Follows SaveShopAccept step for step, adding a carton temp table filled from
            // dsCarton. It always ends in pn_SaveShopTinByCarton, whatever isUserTable says; the
            // same Unchanged early return applies.
            bool isUserTable = new GenericBusiness().IsExistObject("ShopTinCompare", "IsUserTable");
            int billState = 0;
            switch (shopAccept.ObjectState)
            {
                case ObjectState.Added:
                    billState = 1;
                    break;
                case ObjectState.Modified:
                    billState = 2;
                    break;
                case ObjectState.Deleted:
                    billState = 3;
                    break;
                case ObjectState.Unchanged:
                default:
                    return shopAccept.AcceptId;
            }
            DataAccess da = new DataAccess();
            ArrayList ht = new ArrayList();

            string tmpTable = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable3 = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpGeneric = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable_ShopTinSS = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string tmpTable3_ShopTinSS = "##" + Guid.NewGuid().ToString().Replace("-", "");
            // The sixth table holds carton rows. pn_CreateShopTinCartonTable creates it before the
            // header table is created.
            string tmpShopTinCarton = "##" + Guid.NewGuid().ToString().Replace("-", "");

            #region //创建临时表指令
            IDataParameter[] paramstmp0 = new IDataParameter[1];
            paramstmp0[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            paramstmp0[0].Value = tmpTable;
            DataAccess.CommandStruct csTmp0 = new DataAccess.CommandStruct();
            csTmp0.CommandText = "pn_CreateDetailTable2";
            csTmp0.Parameters = paramstmp0;
            csTmp0.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp0);

            IDataParameter[] paramstmp1 = new IDataParameter[1];
            paramstmp1[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            paramstmp1[0].Value = tmpTable3;
            DataAccess.CommandStruct csTmp1 = new DataAccess.CommandStruct();
            csTmp1.CommandText = "pn_CreateDetailTable3";
            csTmp1.Parameters = paramstmp1;
            csTmp1.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp1);

            if (isUserTable)
            {
                IDataParameter[] paramstmp2 = new IDataParameter[1];
                paramstmp2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                paramstmp2[0].Value = tmpTable_ShopTinSS;
                DataAccess.CommandStruct csTmp2 = new DataAccess.CommandStruct();
                csTmp2.CommandText = "pn_CreateDetailTable2";
                csTmp2.Parameters = paramstmp2;
                csTmp2.CommandType = CommandType.StoredProcedure;
                ht.Add(csTmp2);

                IDataParameter[] paramstmp3 = new IDataParameter[1];
                paramstmp3[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                paramstmp3[0].Value = tmpTable3_ShopTinSS;
                DataAccess.CommandStruct csTmp3 = new DataAccess.CommandStruct();
                csTmp3.CommandText = "pn_CreateDetailTable3";
                csTmp3.Parameters = paramstmp3;
                csTmp3.CommandType = CommandType.StoredProcedure;
                ht.Add(csTmp3);
            }

            // Created on every call, including a delete, because the final procedure always
            // receives its name.
            IDataParameter[] paramstmp100 = new IDataParameter[1];
            paramstmp100[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
            paramstmp100[0].Value = tmpShopTinCarton;
            DataAccess.CommandStruct csTmp100 = new DataAccess.CommandStruct();
            csTmp100.CommandText = "pn_CreateShopTinCartonTable";
            csTmp100.Parameters = paramstmp100;
            csTmp100.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp100);

            IDataParameter[] paramstmp4 = new IDataParameter[1];
            paramstmp4[0] = da.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            paramstmp4[0].Value = tmpGeneric;
            DataAccess.CommandStruct csTmp4 = new DataAccess.CommandStruct();
            csTmp4.CommandText = "pn_CreateShopAcceptTable";
            csTmp4.Parameters = paramstmp4;
            csTmp4.CommandType = CommandType.StoredProcedure;
            ht.Add(csTmp4);
            #endregion

            // Same type mapping as SaveShopAccept: Profit gives 1, Loss 2 and TransferIn 3, and
            // anything else sends 0.
            int shopTinType = 0;
            switch (shopAccept.ShopAcceptType)
            {
                case ShopAcceptType.Profit:
                    shopTinType = 1;
                    break;
                case ShopAcceptType.Loss:
                    shopTinType = 2;
                    break;
                case ShopAcceptType.TransferIn:
                    shopTinType = 3;
                    break;
            }
            // Same 18-parameter header row as SaveShopAccept, queued for every bill state, with
            // the same MinValue rule for both dates.
            IDataParameter[] param5 = new IDataParameter[18];
            param5[0] = da.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            param5[0].Value = tmpGeneric;
            param5[1] = da.AddParameter("@billState", DataAccess.DataType.adInteger);
            param5[1].Value = billState;
            param5[2] = da.AddParameter("@type", DataAccess.DataType.adInteger);
            param5[2].Value = shopTinType;

            param5[3] = da.AddParameter("@acceptId", DataAccess.DataType.adChar);
            param5[3].Value = shopAccept.AcceptId;
            param5[4] = da.AddParameter("@manualId", DataAccess.DataType.adChar);
            param5[4].Value = shopAccept.ManualId;
            param5[5] = da.AddParameter("@warehouseId", DataAccess.DataType.adChar);
            param5[5].Value = shopAccept.WarehouseId;
            param5[6] = da.AddParameter("@customerId", DataAccess.DataType.adChar);
            param5[6].Value = shopAccept.CustomerId;
            param5[7] = da.AddParameter("@customerId2", DataAccess.DataType.adChar);
            param5[7].Value = shopAccept.CustomerId2;
            param5[8] = da.AddParameter("@deliveryId", DataAccess.DataType.adChar);
            param5[8].Value = shopAccept.DeliveryId;
            param5[9] = da.AddParameter("@shopDeliveryId", DataAccess.DataType.adChar);
            param5[9].Value = shopAccept.ShopDeliveryId;
            param5[10] = da.AddParameter("@acceptDate", DataAccess.DataType.adDBTimeStamp);
            if (shopAccept.AcceptDate > DateTime.MinValue) param5[10].Value = shopAccept.AcceptDate;
            param5[11] = da.AddParameter("@remark", DataAccess.DataType.adChar);
            param5[11].Value = shopAccept.Remark;
            param5[12] = da.AddParameter("@operator", DataAccess.DataType.adChar);
            param5[12].Value = shopAccept.UserId;
            param5[13] = da.AddParameter("@inputDate", DataAccess.DataType.adDBTimeStamp);
            if (shopAccept.InputDate > DateTime.MinValue) param5[13].Value = shopAccept.InputDate;
            param5[14] = da.AddParameter("@Purchase_ID", DataAccess.DataType.adChar);
            param5[14].Value = shopAccept.Purchase_ID;
            param5[15] = da.AddParameter("@Supply_No", DataAccess.DataType.adChar);
            param5[15].Value = shopAccept.Supply_No;
            param5[16] = da.AddParameter("@ArrivalID", DataAccess.DataType.adChar);
            param5[16].Value = shopAccept.ArrivalID;
            param5[17] = da.AddParameter("@Company_ID", DataAccess.DataType.adChar);
            param5[17].Value = shopAccept.Company_ID;
            DataAccess.CommandStruct cs5 = new DataAccess.CommandStruct();
            cs5.CommandText = "pn_InsertShopAcceptTable";
            cs5.Parameters = param5;
            cs5.CommandType = CommandType.StoredProcedure;
            ht.Add(cs5);

            #region //插入样板费指令
            // Goods lines follow the SaveShopAccept rules: skipped for a deleted bill, and null or
            // unchanged entries are never sent.
            if (billState != 3)
            {
                foreach (BillDetail3 bd3 in shopAccept.BillDetail3)
                {
                    if (bd3 == null) continue;

                    IDataParameter[] paramst = new IDataParameter[11];
                    paramst[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                    paramst[0].Value = tmpTable;
                    paramst[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                    switch (bd3.ObjectState)
                    {
                        case ObjectState.Added:
                            paramst[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            paramst[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            paramst[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            paramst[1].Value = 0;
                            continue;
                    }
                    paramst[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                    paramst[2].Value = bd3.AutoId;
                    paramst[3] = da.AddParameter("@billId", DataAccess.DataType.adChar);
                    paramst[3].Value = shopAccept.AcceptId;
                    paramst[4] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                    paramst[4].Value = bd3.DetailId;
                    paramst[5] = da.AddParameter("@goodsId", DataAccess.DataType.adChar);
                    paramst[5].Value = bd3.GoodsId;
                    paramst[6] = da.AddParameter("@quantity", DataAccess.DataType.adInteger);
                    paramst[6].Value = bd3.Number;
                    paramst[7] = da.AddParameter("@retailPrice", DataAccess.DataType.adDecimal);
                    paramst[7].Value = bd3.RetailPrice;
                    paramst[8] = da.AddParameter("@balancePrice", DataAccess.DataType.adDecimal);
                    paramst[8].Value = bd3.BalancePrice;
                    paramst[9] = da.AddParameter("@factPrice", DataAccess.DataType.adDecimal);
                    paramst[9].Value = bd3.FactPrice;
                    paramst[10] = da.AddParameter("@discount", DataAccess.DataType.adDecimal);
                    paramst[10].Value = bd3.Discount;

                    DataAccess.CommandStruct cst = new DataAccess.CommandStruct();
                    cst.CommandText = "pn_GenericInsertGoodsTable";
                    cst.CommandType = CommandType.StoredProcedure;
                    cst.Parameters = paramst;
                    ht.Add(cst);
                }
            }
            #endregion

            #region //插入配码表指令
            if (billState != 3)
            {
                // Size lines use the same comma-joined @numbers as SaveShopAccept, so for example
                // {1, 3} is sent as '1,3'.
                foreach (BillDetail2 bd2 in shopAccept.BillDetail2)
                {
                    if (bd2 == null) continue;

                    IDataParameter[] paramst2 = new IDataParameter[7];
                    paramst2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                    paramst2[0].Value = tmpTable3;
                    paramst2[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                    switch (bd2.ObjectState)
                    {
                        case ObjectState.Added:
                            paramst2[1].Value = 1;
                            break;
                        case ObjectState.Modified:
                            paramst2[1].Value = 2;
                            break;
                        case ObjectState.Deleted:
                            paramst2[1].Value = 3;
                            break;
                        case ObjectState.Unchanged:
                        default:
                            paramst2[1].Value = 0;
                            continue;
                    }
                    paramst2[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                    paramst2[2].Value = bd2.AutoId;
                    paramst2[3] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                    paramst2[3].Value = bd2.DetailId;
                    paramst2[4] = da.AddParameter("@colorId", DataAccess.DataType.adChar);
                    paramst2[4].Value = bd2.ColorId;
                    paramst2[5] = da.AddParameter("@goodsLong", DataAccess.DataType.adChar);
                    paramst2[5].Value = bd2.GoodsLong;

                    string numbers = "";
                    for (int i = 0; i < bd2.SizeNumber.Length; i++)
                    {
                        numbers += "," + bd2.SizeNumber[i].ToString();
                    }
                    if (!numbers.Equals("")) numbers = numbers.Substring(1);
                    paramst2[6] = da.AddParameter("@numbers", DataAccess.DataType.adChar);
                    paramst2[6].Value = numbers;

                    DataAccess.CommandStruct cst2 = new DataAccess.CommandStruct();
                    cst2.CommandText = "pn_GenericInsertDetailTable";
                    cst2.CommandType = CommandType.StoredProcedure;
                    cst2.Parameters = paramst2;
                    ht.Add(cst2);
                }
            }
            #endregion

            #region //插入店铺调剂表样板费指令
            // ShopTinSS goods and size lines are sent only when isUserTable is true and the bill
            // is not being deleted.
            if (isUserTable)
            {
                if (billState != 3)
                {
                    foreach (BillDetail3 bd3 in shopAccept.ShopTinSSGoods)
                    {
                        if (bd3 == null) continue;

                        IDataParameter[] paramst = new IDataParameter[11];
                        paramst[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                        paramst[0].Value = tmpTable_ShopTinSS;
                        paramst[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                        switch (bd3.ObjectState)
                        {
                            case ObjectState.Added:
                                paramst[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                paramst[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                paramst[1].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                paramst[1].Value = 0;
                                continue;

                        }
                        paramst[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                        paramst[2].Value = bd3.AutoId;
                        paramst[3] = da.AddParameter("@billId", DataAccess.DataType.adChar);
                        paramst[3].Value = shopAccept.AcceptId;
                        paramst[4] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                        paramst[4].Value = bd3.DetailId;
                        paramst[5] = da.AddParameter("@goodsId", DataAccess.DataType.adChar);
                        paramst[5].Value = bd3.GoodsId;
                        paramst[6] = da.AddParameter("@quantity", DataAccess.DataType.adInteger);
                        paramst[6].Value = bd3.Number;
                        paramst[7] = da.AddParameter("@retailPrice", DataAccess.DataType.adDecimal);
                        paramst[7].Value = bd3.RetailPrice;
                        paramst[8] = da.AddParameter("@balancePrice", DataAccess.DataType.adDecimal);
                        paramst[8].Value = bd3.BalancePrice;
                        paramst[9] = da.AddParameter("@factPrice", DataAccess.DataType.adDecimal);
                        paramst[9].Value = bd3.FactPrice;
                        paramst[10] = da.AddParameter("@discount", DataAccess.DataType.adDecimal);
                        paramst[10].Value = bd3.Discount;

                        DataAccess.CommandStruct cst = new DataAccess.CommandStruct();
                        cst.CommandText = "pn_GenericInsertGoodsTable";
                        cst.CommandType = CommandType.StoredProcedure;
                        cst.Parameters = paramst;
                        ht.Add(cst);
                    }
                }
            }
            #endregion

            #region //插入店铺调剂表配码指令
            if (isUserTable)
            {
                if (billState != 3)
                {
                    foreach (BillDetail2 bd2 in shopAccept.ShopTinSSDetail)
                    {
                        if (bd2 == null) continue;

                        IDataParameter[] paramst2 = new IDataParameter[7];
                        paramst2[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                        paramst2[0].Value = tmpTable3_ShopTinSS;
                        paramst2[1] = da.AddParameter("@saveState", DataAccess.DataType.adInteger);
                        switch (bd2.ObjectState)
                        {
                            case ObjectState.Added:
                                paramst2[1].Value = 1;
                                break;
                            case ObjectState.Modified:
                                paramst2[1].Value = 2;
                                break;
                            case ObjectState.Deleted:
                                paramst2[1].Value = 3;
                                break;
                            case ObjectState.Unchanged:
                            default:
                                paramst2[1].Value = 0;
                                continue;

                        }
                        paramst2[2] = da.AddParameter("@autoId", DataAccess.DataType.adInteger);
                        paramst2[2].Value = bd2.AutoId;
                        paramst2[3] = da.AddParameter("@detailId", DataAccess.DataType.adChar);
                        paramst2[3].Value = bd2.DetailId;
                        paramst2[4] = da.AddParameter("@colorId", DataAccess.DataType.adChar);
                        paramst2[4].Value = bd2.ColorId;
                        paramst2[5] = da.AddParameter("@goodsLong", DataAccess.DataType.adChar);
                        paramst2[5].Value = bd2.GoodsLong;

                        string numbers = "";
                        for (int i = 0; i < bd2.SizeNumber.Length; i++)
                        {
                            numbers += "," + bd2.SizeNumber[i].ToString();
                        }
                        if (!numbers.Equals("")) numbers = numbers.Substring(1);
                        paramst2[6] = da.AddParameter("@numbers", DataAccess.DataType.adChar);
                        paramst2[6].Value = numbers;

                        DataAccess.CommandStruct cst2 = new DataAccess.CommandStruct();
                        cst2.CommandText = "pn_GenericInsertDetailTable";
                        cst2.CommandType = CommandType.StoredProcedure;
                        cst2.Parameters = paramst2;
                        ht.Add(cst2);
                    }
                }
            }
            #endregion
            #region //插入店铺调入单箱入仓信息表

            // Carton rows from dsCarton.Tables[0] are queued for every bill state, including
            // delete, unlike the detail lists. Each row needs CartonNo, Goods_No, ColorID, Long,
            // Size and Quantity columns. The cell objects, DBNull included, are passed as they
            // are, and every one is sent as a char parameter, so Quantity travels as text.
            foreach (DataRow dr in dsCarton.Tables[0].Rows)
            {
                IDataParameter[] paramstc = new IDataParameter[7];
                paramstc[0] = da.AddParameter("@tmpTable", DataAccess.DataType.adChar);
                paramstc[0].Value = tmpShopTinCarton;
                paramstc[1] = da.AddParameter("@CartonNo", DataAccess.DataType.adChar);
                paramstc[1].Value = dr["CartonNo"];
                paramstc[2] = da.AddParameter("@Goods_No", DataAccess.DataType.adChar);
                paramstc[2].Value = dr["Goods_No"];
                paramstc[3] = da.AddParameter("@ColorID", DataAccess.DataType.adChar);
                paramstc[3].Value = dr["ColorID"];
                paramstc[4] = da.AddParameter("@Long", DataAccess.DataType.adChar);
                paramstc[4].Value = dr["Long"];
                paramstc[5] = da.AddParameter("@Size", DataAccess.DataType.adChar);
                paramstc[5].Value = dr["Size"];
                paramstc[6] = da.AddParameter("@Quantity", DataAccess.DataType.adChar);
                paramstc[6].Value = dr["Quantity"];
                DataAccess.CommandStruct csc = new DataAccess.CommandStruct();
                csc.CommandText = "pn_InsertShopTinCartonTable";
                csc.Parameters = paramstc;
                csc.CommandType = CommandType.StoredProcedure;
                ht.Add(csc);
            }
            #endregion
            #region //保存店铺收货指令
            IDataParameter param_maxBillId = null;
            
            IDataParameter[] paramse = null;

            // This procedure always takes nine parameters. Without isUserTable, the two ShopTinSS
            // names are sent as empty strings, and no ShopTinSS tables were created for them.
            paramse = new IDataParameter[9];

            paramse[0] = da.AddParameter("@billState", DataAccess.DataType.adInteger);
            paramse[0].Value = billState;
            paramse[1] = da.AddParameter("@type", DataAccess.DataType.adInteger);
            paramse[1].Value = shopTinType;
            paramse[2] = da.AddParameter("@tmpGeneric", DataAccess.DataType.adChar);
            paramse[2].Value = tmpGeneric;
            paramse[3] = da.AddParameter("@tmpTable2", DataAccess.DataType.adChar);
            paramse[3].Value = tmpTable;
            paramse[4] = da.AddParameter("@tmpTable3", DataAccess.DataType.adChar);
            paramse[4].Value = tmpTable3;
            paramse[5] = da.AddParameter("@maxBillId", DataAccess.DataType.adChar, 20);
            paramse[5].Direction = ParameterDirection.Output;
            param_maxBillId = paramse[5];
            paramse[6] = da.AddParameter("@tmpShopTinSSGoods", DataAccess.DataType.adChar);
            paramse[6].Value = isUserTable ? tmpTable_ShopTinSS : "";
            paramse[7] = da.AddParameter("@tmpShopTinSSDetail", DataAccess.DataType.adChar);
            paramse[7].Value = isUserTable ? tmpTable3_ShopTinSS : "";
            paramse[8] = da.AddParameter("@tmpShopTinCarton", DataAccess.DataType.adChar);
            paramse[8].Value = tmpShopTinCarton;
            DataAccess.CommandStruct cse = new DataAccess.CommandStruct();
            cse.CommandText = "pn_SaveShopTinByCarton";

            cse.Parameters = paramse;
            cse.CommandType = CommandType.StoredProcedure;
            ht.Add(cse);
            #endregion
            // Unlike SaveShopAccept, no log entry is written before the command list runs.
            da.ExecuteTran(ht);

            // The return rule matches SaveShopAccept: the given id for a delete, otherwise the
            // text of the @maxBillId output.
            if (billState == 3) return shopAccept.AcceptId;
            else return param_maxBillId.Value.ToString();
        }

        /// <summary>
        /// 得到店铺调入单中的入仓明细
        /// </summary>
        /// <param name="shopTinID"></param>
        /// <returns></returns>
        public DataSet GetShopTinCarton(string shopTinID)
        {
            // Returns the DataSet from pn_GetCartonDataByShopTinID unchanged, with default table
            // names and no relations.
            DataAccess da = new DataAccess();
            IDataParameter[] param1 = new IDataParameter[1];
            param1[0] = da.AddParameter("@ShopTinID", DataAccess.DataType.adChar);
            param1[0].Value = shopTinID;
            DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
            cs1.CommandText = "pn_GetCartonDataByShopTinID";
            cs1.CommandType = CommandType.StoredProcedure;
            cs1.Parameters = param1;

            return da.ExecuteQueryDataSet(cs1);
        }

        /// <summary>
        /// 获取单箱码堆货单的数据
        /// </summary>
        /// <param name="deliveryID"></param>
        /// <returns></returns>
        public DataSet GetCartonDataByDeliveryID(string deliveryID)
        {
            // Names the first two result tables GoodsTable and ColorLongSizeTable. The procedure
            // must return at least two result sets, or the index throws.
            DataAccess da = new DataAccess();
            IDataParameter[] param1 = new IDataParameter[1];
            param1[0] = da.AddParameter("@DeliveryID", DataAccess.DataType.adChar);
            param1[0].Value = deliveryID;
            DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
            cs1.CommandText = "pn_GetCartonDataByDeliveryID";
            cs1.CommandType = CommandType.StoredProcedure;
            cs1.Parameters = param1;

            DataSet ds = da.ExecuteQueryDataSet(cs1);
            ds.Tables[0].TableName = "GoodsTable";
            ds.Tables[1].TableName = "ColorLongSizeTable";
            
            return ds;
        }

        /// <summary>
        /// 获取已经开出去的箱码
        /// </summary>
        /// <param name="deliveryID"></param>
        /// <returns></returns>
        public DataSet GetCartonNoByDeliveryID(string deliveryID)
        {
            // Returns the result of pn_GetCartonNoByDeliveryID as it comes, without renaming its
            // tables or adding relations.
            DataAccess da = new DataAccess();
            IDataParameter[] param1 = new IDataParameter[1];
            param1[0] = da.AddParameter("@DeliveryID", DataAccess.DataType.adChar);
            param1[0].Value = deliveryID;
            DataAccess.CommandStruct cs1 = new DataAccess.CommandStruct();
            cs1.CommandText = "pn_GetCartonNoByDeliveryID";
            cs1.CommandType = CommandType.StoredProcedure;
            cs1.Parameters = param1;

            DataSet ds = da.ExecuteQueryDataSet(cs1); 

            return ds;
        }

	}
}
