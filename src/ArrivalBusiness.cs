/*
 * Loads goods-arrival records for purchase receiving and shop intake by running stored procedures
 * and copying the returned columns by name onto Arrival objects. Each method creates its own
 * DataAccess, builds VarChar parameters, runs one procedure and maps the rows, so nothing is
 * shared between calls and they can be called in any order. The list methods return a zero-length
 * array, never null, when nothing matches. The detail method reads three result tables in a fixed
 * order: the header, then BillDetail3 lines, then BillDetail2 lines whose size counts come from
 * columns S1 to Sn. Null dates and numbers keep the Arrival defaults, and null Flag or posted
 * values become false.
 */
using System;
using System.Data;

using Dorvitec.DB;
using LorsaTix.Base;
using Dorvitec.Io;

namespace LorsaTix
{
	/// <summary>
	/// Holds no fields, so an instance carries no state between calls; all data comes from the
	/// database on each call.
	/// </summary>
	public class ArrivalBusiness {

        #region 采购收获操作
        //获取某供应商主管下的到货单
        public Arrival[] GetArrivalListForPureceipt(string supplyId, string warehouseId)
        {
            // Starting with an empty array means a procedure that returns no rows gives callers a
            // zero-length result instead of null.
            Arrival[] arrivalInstance = new Arrival[0];
            DataAccess da = new DataAccess();
            // The parameter names must match the stored procedure's parameter names exactly; the
            // array size must equal the number of parameters filled below.
            IDataParameter[] pars = new IDataParameter[2];
            pars[0] = da.AddParameter("@supplyId", DataAccess.DataType.VarChar);
            pars[0].Value = supplyId;
            pars[1] = da.AddParameter("@warehouseId", DataAccess.DataType.VarChar);
            pars[1].Value = warehouseId;
            // The struct is declared without new, so each of its fields has to be assigned before
            // it is passed to ExecuteQueryDataTable; the next three lines do that.
            DataAccess.CommandStruct InOutBoundOrderInfo;
            InOutBoundOrderInfo.CommandText = "pn_GetArrivalListForPureceipt";
            InOutBoundOrderInfo.CommandType = CommandType.StoredProcedure;
            InOutBoundOrderInfo.Parameters = pars;
            DataTable dtArrivalHead = da.ExecuteQueryDataTable(InOutBoundOrderInfo);

            // When the table is empty, the array from the first line is returned unchanged.
            if(dtArrivalHead.Rows.Count >= 1)
            {
                arrivalInstance = new Arrival[dtArrivalHead.Rows.Count];
                for(int i = 0; i < dtArrivalHead.Rows.Count; i++)
                {
                    arrivalInstance[i] = new Arrival();
                    // ToString on a DBNull column gives an empty string, so null text columns
                    // become "" rather than null.
                    arrivalInstance[i].ArrivalID = dtArrivalHead.Rows[i]["ArrivalID"].ToString();
                    arrivalInstance[i].Manual_ID = dtArrivalHead.Rows[i]["Manual_ID"].ToString();
                    // The date goes through its text form and DateTime.Parse, which uses the
                    // current culture; when the column is null, Esti_Date keeps the Arrival
                    // default.
                    if(dtArrivalHead.Rows[i]["Esti_Date"] != DBNull.Value)
                        arrivalInstance[i].Esti_Date = DateTime.Parse(dtArrivalHead.Rows[i]["Esti_Date"].ToString());
                    // The && short-circuits, so Boolean.Parse never sees DBNull and a null Flag
                    // becomes false; text other than "True" or "False" (for example "1") would
                    // make Boolean.Parse throw.
                    arrivalInstance[i].Flag = (dtArrivalHead.Rows[i]["Flag"] != DBNull.Value) && Boolean.Parse(dtArrivalHead.Rows[i]["Flag"].ToString());
                    arrivalInstance[i].Operator = dtArrivalHead.Rows[i]["Operator"].ToString();
                    arrivalInstance[i].Purchase_ID = dtArrivalHead.Rows[i]["Purchase_ID"].ToString();
                    arrivalInstance[i].Supply_Abv = dtArrivalHead.Rows[i]["Supply_Abv"].ToString();
                    arrivalInstance[i].Warehouse_Na = dtArrivalHead.Rows[i]["Warehouse_Na"].ToString();
                    arrivalInstance[i].Remark = dtArrivalHead.Rows[i]["Remark"].ToString();
                    arrivalInstance[i].UserName = dtArrivalHead.Rows[i]["UserName"].ToString();
                    // This is the same null-to-false rule as Flag, read here from the column
                    // spelled "posted".
                    arrivalInstance[i].Posted = (dtArrivalHead.Rows[i]["posted"] != DBNull.Value) && Boolean.Parse(dtArrivalHead.Rows[i]["posted"].ToString());
                    // PostedDate is only set when the column has a value, so unposted rows keep
                    // the default date.
                    if(dtArrivalHead.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        arrivalInstance[i].PostedDate = DateTime.Parse(dtArrivalHead.Rows[i]["postedDate"].ToString());
                    }
                    arrivalInstance[i].PostUser = dtArrivalHead.Rows[i]["PostUser"].ToString();
                    // Input_Date follows the same null-skipping date rule as Esti_Date.
                    if(dtArrivalHead.Rows[i]["Input_Date"] != DBNull.Value)
                        arrivalInstance[i].Input_Date = DateTime.Parse(dtArrivalHead.Rows[i]["Input_Date"].ToString());
                    // PostedUserName is read from the column "postedUserName"; a null value
                    // becomes "".
                    arrivalInstance[i].PostedUserName = dtArrivalHead.Rows[i]["postedUserName"].ToString();
                }
            }
            return arrivalInstance;
        }
        /// <summary>
        /// 采购收货 通过供应商和仓库ID取得已发货商品.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="warehouseId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Arrival[] GetArrivalListForPureceipt2(string supplyId, string warehouseId, string userId)
        {
            // This is the same flow as GetArrivalListForPureceipt, but with a third parameter,
            // userId, passed to a different procedure.
            Arrival[] arrivalInstance = new Arrival[0];
            DataAccess da = new DataAccess();
            // There are three parameters here, so the array holds three; adding one means resizing
            // it.
            IDataParameter[] pars = new IDataParameter[3];
            pars[0] = da.AddParameter("@supplyId", DataAccess.DataType.VarChar);
            pars[0].Value = supplyId;
            pars[1] = da.AddParameter("@warehouseId", DataAccess.DataType.VarChar);
            pars[1].Value = warehouseId;
            pars[2] = da.AddParameter("@userId", DataAccess.DataType.VarChar);
            pars[2].Value = userId;
            DataAccess.CommandStruct infoCommand;
            infoCommand.CommandText = "pn_GetArrivalListForPureceipt2";
            infoCommand.CommandType = CommandType.StoredProcedure;
            infoCommand.Parameters = pars;
            // The columns mapped below are the same set as in the first method, so the result
            // shape is the same; only the procedure's row filter differs.
            DataTable dtArrivalHead = da.ExecuteQueryDataTable(infoCommand);

            // An empty table leaves the zero-length array in place.
            if (dtArrivalHead.Rows.Count >= 1)
            {
                arrivalInstance = new Arrival[dtArrivalHead.Rows.Count];
                for (int i = 0; i < dtArrivalHead.Rows.Count; i++)
                {
                    arrivalInstance[i] = new Arrival();
                    arrivalInstance[i].ArrivalID = dtArrivalHead.Rows[i]["ArrivalID"].ToString();
                    arrivalInstance[i].Manual_ID = dtArrivalHead.Rows[i]["Manual_ID"].ToString();
                    if (dtArrivalHead.Rows[i]["Esti_Date"] != DBNull.Value)
                        arrivalInstance[i].Esti_Date = DateTime.Parse(dtArrivalHead.Rows[i]["Esti_Date"].ToString());
                    arrivalInstance[i].Flag = (dtArrivalHead.Rows[i]["Flag"] != DBNull.Value) && Boolean.Parse(dtArrivalHead.Rows[i]["Flag"].ToString());
                    arrivalInstance[i].Operator = dtArrivalHead.Rows[i]["Operator"].ToString();
                    arrivalInstance[i].Purchase_ID = dtArrivalHead.Rows[i]["Purchase_ID"].ToString();
                    arrivalInstance[i].Supply_Abv = dtArrivalHead.Rows[i]["Supply_Abv"].ToString();
                    arrivalInstance[i].Warehouse_Na = dtArrivalHead.Rows[i]["Warehouse_Na"].ToString();
                    arrivalInstance[i].Remark = dtArrivalHead.Rows[i]["Remark"].ToString();
                    arrivalInstance[i].UserName = dtArrivalHead.Rows[i]["UserName"].ToString();
                    // A null posted value becomes false, as in the first method.
                    arrivalInstance[i].Posted = (dtArrivalHead.Rows[i]["posted"] != DBNull.Value) && Boolean.Parse(dtArrivalHead.Rows[i]["posted"].ToString());
                    if (dtArrivalHead.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        arrivalInstance[i].PostedDate = DateTime.Parse(dtArrivalHead.Rows[i]["postedDate"].ToString());
                    }
                    arrivalInstance[i].PostUser = dtArrivalHead.Rows[i]["PostUser"].ToString();
                    if (dtArrivalHead.Rows[i]["Input_Date"] != DBNull.Value)
                        arrivalInstance[i].Input_Date = DateTime.Parse(dtArrivalHead.Rows[i]["Input_Date"].ToString());
                    // This is the last field mapped per row; Supply_No, Warehouse_No and the
                    // customer fields are not read by this method.
                    arrivalInstance[i].PostedUserName = dtArrivalHead.Rows[i]["postedUserName"].ToString();
                }
            }
            return arrivalInstance;
        }
        //通过到货单ID取得所包含的商品明细信息
        public Arrival GetArrivalContainsDetail(string arrivalId)
        {
            // This stays null when the header table has no rows, and callers get null, not an
            // empty Arrival.
            Arrival arrivalInstance = null;
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[1];
            // The arrival id is the only input; the detail line tables are also keyed to it
            // through BillId below.
            pars[0] = da.AddParameter("@arrivalId", DataAccess.DataType.VarChar);
            pars[0].Value = arrivalId;
            DataAccess.CommandStruct acCommand;
            acCommand.CommandText = "pn_GetArrivalContainsDetail";
            acCommand.CommandType = CommandType.StoredProcedure;
            acCommand.Parameters = pars;
            // The call is logged only when the database-logging flag is on; the message carries
            // the arrivalId.
            if (GlobalResource.IoLogDB)	IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetArrivalContainsDetail(@arrivalId:"+arrivalId+")。");
            // A DataSet is used because the procedure returns several result sets; Tables[0], [1]
            // and [2] are read by position, so their order in the procedure decides what each is
            // taken to be.
            DataSet ds = da.ExecuteQueryDataSet(acCommand);
            
            //分析查询出来的数据集
            //获得Arrival表中的信息
            DataTable dtArrival = ds.Tables[0];
            // Only the first header row is read; any extra rows are ignored.
            if(dtArrival.Rows.Count >= 1)
            {
                arrivalInstance = new Arrival();
                arrivalInstance.ArrivalID = dtArrival.Rows[0]["ArrivalID"].ToString();
                arrivalInstance.Manual_ID = dtArrival.Rows[0]["Manual_ID"].ToString();
                if(dtArrival.Rows[0]["Esti_Date"] != DBNull.Value)
                    arrivalInstance.Esti_Date = DateTime.Parse(dtArrival.Rows[0]["Esti_Date"].ToString());
                arrivalInstance.Flag = (dtArrival.Rows[0]["Flag"] != DBNull.Value) && Boolean.Parse(dtArrival.Rows[0]["Flag"].ToString());
                arrivalInstance.Operator = dtArrival.Rows[0]["Operator"].ToString();
                arrivalInstance.Purchase_ID = dtArrival.Rows[0]["Purchase_ID"].ToString();
                // Supply_No and Warehouse_No are filled here but not by the two purchase-receipt
                // list methods.
                arrivalInstance.Supply_No = dtArrival.Rows[0]["Supply_No"].ToString();
                arrivalInstance.Warehouse_No = dtArrival.Rows[0]["Warehouse_No"].ToString();
                arrivalInstance.Supply_Abv = dtArrival.Rows[0]["Supply_Abv"].ToString();
                arrivalInstance.Warehouse_Na = dtArrival.Rows[0]["Warehouse_Na"].ToString();
                arrivalInstance.Remark = dtArrival.Rows[0]["Remark"].ToString();
                arrivalInstance.UserName = dtArrival.Rows[0]["UserName"].ToString();
                // A null posted value becomes false through the short-circuit before
                // Boolean.Parse.
                arrivalInstance.Posted = (dtArrival.Rows[0]["posted"] != DBNull.Value) && Boolean.Parse(dtArrival.Rows[0]["posted"].ToString());
                if(dtArrival.Rows[0]["postedDate"] != DBNull.Value)
                {
                    arrivalInstance.PostedDate = DateTime.Parse(dtArrival.Rows[0]["postedDate"].ToString());
                }
                arrivalInstance.PostUser = dtArrival.Rows[0]["PostUser"].ToString();
                if(dtArrival.Rows[0]["Input_Date"] != DBNull.Value)
                    arrivalInstance.Input_Date = DateTime.Parse(dtArrival.Rows[0]["Input_Date"].ToString());
                arrivalInstance.PostedUserName = dtArrival.Rows[0]["postedUserName"].ToString();
            }
            else
            {
                // This early return skips the detail tables entirely, so no line data is read for
                // an unknown arrival.
                return arrivalInstance;
            }
            //获得BillDetail3表数据.
            DataTable dt3 = ds.Tables[1];
            // When there are no rows, BillDetail3 is never assigned and keeps whatever Arrival
            // gives it by default.
            if(dt3.Rows.Count >= 1)
            {
                arrivalInstance.BillDetail3 = new BillDetail3[dt3.Rows.Count];
                for(int i = 0; i < dt3.Rows.Count; i++)
                {
                    arrivalInstance.BillDetail3[i] = new BillDetail3();
                    // BillId is copied from the argument, not from the row, so every line carries
                    // the requested id.
                    arrivalInstance.BillDetail3[i].BillId = arrivalId;
                    arrivalInstance.BillDetail3[i].DetailId = dt3.Rows[i]["detailId"].ToString();
                    arrivalInstance.BillDetail3[i].GoodsId = dt3.Rows[i]["goodsId"].ToString();
                    arrivalInstance.BillDetail3[i].GoodsName = dt3.Rows[i]["goodsName"].ToString();
                    arrivalInstance.BillDetail3[i].Item = dt3.Rows[i]["Item"].ToString();
                    // The price columns are parsed through text with Decimal.Parse; null prices
                    // keep the default value instead of throwing.
                    if(dt3.Rows[i]["unitPrice"] != DBNull.Value)
                        arrivalInstance.BillDetail3[i].UnitPrice = Decimal.Parse(dt3.Rows[i]["unitPrice"].ToString());
                    if(dt3.Rows[i]["retailPrice"] != DBNull.Value)
                        arrivalInstance.BillDetail3[i].RetailPrice = Decimal.Parse(dt3.Rows[i]["retailPrice"].ToString());
                    if(dt3.Rows[i]["balancePrice"] != DBNull.Value)
                        arrivalInstance.BillDetail3[i].BalancePrice = Decimal.Parse(dt3.Rows[i]["balancePrice"].ToString());
                    // A null quantity leaves Number at its default; a value that does not parse as
                    // an int throws.
                    if(dt3.Rows[i]["number"] != DBNull.Value)
                        arrivalInstance.BillDetail3[i].Number = Int32.Parse(dt3.Rows[i]["number"].ToString());
                }
            }
            //获得BillDetail2表数据
            DataTable dt2 = ds.Tables[2];
            //定义表格列数组
            int iMaxCount = new GenericBusiness().GetMaxSizeCount();
            // Unlike BillDetail3, this array is always created, with length zero when the table is
            // empty.
            arrivalInstance.BillDetail2 = new BillDetail2[dt2.Rows.Count];
            // Each row becomes one BillDetail2 line, carrying colour and length text along with
            // per-size counts.
            for(int j = 0; j < dt2.Rows.Count; j++)
            {
                arrivalInstance.BillDetail2[j] = new BillDetail2();
                arrivalInstance.BillDetail2[j].BillId = arrivalId;
                arrivalInstance.BillDetail2[j].DetailId = dt2.Rows[j]["detailId"].ToString();
                arrivalInstance.BillDetail2[j].GoodsId = dt2.Rows[j]["goodsId"].ToString();
                arrivalInstance.BillDetail2[j].GoodsName = dt2.Rows[j]["goodsName"].ToString();
                arrivalInstance.BillDetail2[j].ColorId = dt2.Rows[j]["colorId"].ToString();
                arrivalInstance.BillDetail2[j].ColorName = dt2.Rows[j]["colorName"].ToString();
                arrivalInstance.BillDetail2[j].GoodsLong = dt2.Rows[j]["goodsLong"].ToString();
                // The size array length comes from GetMaxSizeCount, not from the table, so the
                // table must have columns S1 up to that count.
                arrivalInstance.BillDetail2[j].SizeNumber = new int[iMaxCount];
                // Column Sk goes to index k-1; for example, with a max size count of 3, S1, S2 and
                // S3 fill SizeNumber[0], [1] and [2]. A missing Sk column makes the indexer throw.
                for(int k = 1; k <= iMaxCount; k++)
                {
                    // A null size column is skipped, so that slot keeps the int default of 0.
                    if((!(dt2.Rows[j]["S"+k.ToString()] is System.DBNull)))
                        arrivalInstance.BillDetail2[j].SizeNumber[k-1] = Int32.Parse(dt2.Rows[j]["S"+k.ToString()].ToString());
                }
            }
            // Success is logged only when business-method logging is on, and only after all three
            // tables are mapped.
            if(GlobalResource.IoLogBusinessMethod)	IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetArrivalContainsDetail(arrivalId:"+arrivalId+")。");
            return arrivalInstance;
        }

        /// <summary>
        /// Lists arrivals for a supplier and customer pair, along with a user id.
        /// </summary>
        public Arrival[] GetArrivalListForShopTin3(string supplyId,string customerId, string userId)
        {
            // This also starts from an empty array, so no rows gives a zero-length result.
            Arrival[] arrivalInstance = new Arrival[0];
            DataAccess da = new DataAccess();
            IDataParameter[] pars = new IDataParameter[3];
            pars[0] = da.AddParameter("@supplyId", DataAccess.DataType.VarChar);
            pars[0].Value = supplyId;
            pars[1] = da.AddParameter("@customerId", DataAccess.DataType.VarChar);
            pars[1].Value = customerId;
            pars[2] = da.AddParameter("@userId", DataAccess.DataType.VarChar);
            pars[2].Value = userId;
            DataAccess.CommandStruct infoCommand;
            infoCommand.CommandText = "pn_GetArrivalListForShopTin3";
            infoCommand.CommandType = CommandType.StoredProcedure;
            infoCommand.Parameters = pars;
            // The result columns include Supply_No and the customer fields, but no Warehouse_Na.
            DataTable dtArrivalHead = da.ExecuteQueryDataTable(infoCommand);
            if(dtArrivalHead.Rows.Count >= 1)
            {
                arrivalInstance = new Arrival[dtArrivalHead.Rows.Count];
                for(int i = 0; i < dtArrivalHead.Rows.Count; i++)
                {
                    arrivalInstance[i] = new Arrival();
                    // Unlike the other methods, null text columns are skipped here, so the field
                    // keeps its Arrival default instead of becoming "".
                    if(dtArrivalHead.Rows[i]["ArrivalID"] != DBNull.Value && dtArrivalHead.Rows[i]["ArrivalID"] != null)
                    {
                        arrivalInstance[i].ArrivalID = dtArrivalHead.Rows[i]["ArrivalID"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["Manual_ID"] != DBNull.Value && dtArrivalHead.Rows[i]["Manual_ID"] != null)
                    {
                        arrivalInstance[i].Manual_ID = dtArrivalHead.Rows[i]["Manual_ID"].ToString();
                    }
                    // The date rule is the same as elsewhere: a null leaves the default, and
                    // otherwise the value is parsed from text.
                    if(dtArrivalHead.Rows[i]["Esti_Date"] != DBNull.Value)
                        arrivalInstance[i].Esti_Date = DateTime.Parse(dtArrivalHead.Rows[i]["Esti_Date"].ToString());
                    // A null Flag is false because of the short-circuit.
                    arrivalInstance[i].Flag = (dtArrivalHead.Rows[i]["Flag"] != DBNull.Value) && Boolean.Parse(dtArrivalHead.Rows[i]["Flag"].ToString());
                    if(dtArrivalHead.Rows[i]["Operator"] != DBNull.Value && dtArrivalHead.Rows[i]["Operator"] != null)
                    {
                        arrivalInstance[i].Operator = dtArrivalHead.Rows[i]["Operator"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["Purchase_ID"] != DBNull.Value && dtArrivalHead.Rows[i]["Purchase_ID"] != null)
                    {
                        arrivalInstance[i].Purchase_ID = dtArrivalHead.Rows[i]["Purchase_ID"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["Supply_Abv"] != DBNull.Value && dtArrivalHead.Rows[i]["Supply_Abv"] != null)
                    {
                        arrivalInstance[i].Supply_Abv = dtArrivalHead.Rows[i]["Supply_Abv"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["Remark"] != DBNull.Value && dtArrivalHead.Rows[i]["Remark"] != null)
                    {
                        arrivalInstance[i].Remark = dtArrivalHead.Rows[i]["Remark"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["UserName"] != DBNull.Value && dtArrivalHead.Rows[i]["UserName"] != null)
                    {
                        arrivalInstance[i].UserName = dtArrivalHead.Rows[i]["UserName"].ToString();
                    }
                    // A null posted value becomes false.
                    arrivalInstance[i].Posted = (dtArrivalHead.Rows[i]["posted"] != DBNull.Value) && Boolean.Parse(dtArrivalHead.Rows[i]["posted"].ToString());
                    if(dtArrivalHead.Rows[i]["postedDate"] != DBNull.Value)
                    {
                        arrivalInstance[i].PostedDate = DateTime.Parse(dtArrivalHead.Rows[i]["postedDate"].ToString());
                    }
                    // PostUser is not guarded like the other text fields, so a null here becomes
                    // "".
                    arrivalInstance[i].PostUser = dtArrivalHead.Rows[i]["PostUser"].ToString();
                    // A null Input_Date keeps the default date.
                    if(dtArrivalHead.Rows[i]["Input_Date"] != DBNull.Value)
                        arrivalInstance[i].Input_Date = DateTime.Parse(dtArrivalHead.Rows[i]["Input_Date"].ToString());
                    if(dtArrivalHead.Rows[i]["postedUserName"] != DBNull.Value && dtArrivalHead.Rows[i]["postedUserName"] != null)
                    {
                        arrivalInstance[i].PostedUserName = dtArrivalHead.Rows[i]["postedUserName"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["Supply_No"] != DBNull.Value && dtArrivalHead.Rows[i]["Supply_No"] != null)
                    {
                        arrivalInstance[i].Supply_No = dtArrivalHead.Rows[i]["Supply_No"].ToString();
                    }
                    // The customer id and short name are only filled by this method.
                    if(dtArrivalHead.Rows[i]["Customer_ID"] != DBNull.Value && dtArrivalHead.Rows[i]["Customer_ID"] != null)
                    {
                        arrivalInstance[i].Customer_ID = dtArrivalHead.Rows[i]["Customer_ID"].ToString();
                    }
                    if(dtArrivalHead.Rows[i]["Customer_Abv"] != DBNull.Value && dtArrivalHead.Rows[i]["Customer_Abv"] != null)
                    {
                        arrivalInstance[i].Customer_Abv = dtArrivalHead.Rows[i]["Customer_Abv"].ToString();
                    }
                }
            }
            // The array has one entry per returned row, or length zero.
            return arrivalInstance;
        }
        #endregion
    }
}
