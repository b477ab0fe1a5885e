/*
 * Reads outbound-request (出库申请) records through stored procedures and turns the result rows into
 * Applyout objects or a DataSet with named tables. Each method builds its own DataAccess and an
 * IDataParameter array filled by name. It runs a stored procedure through a CommandStruct and
 * copies the returned columns by name onto entity properties, so no state is shared between calls.
 * The two list methods map one table of header rows. GetApplyoutContainsDetail reads three result
 * sets in a fixed order (header, goods lines, color/size lines), and GetApplyoutDataContainsDetail
 * runs the same procedure but returns the raw tables under fixed names.
 */
using System;
using System.Data;

using LorsaTix.Base;
using Dorvitec.DB;
using Dorvitec.Io;

namespace LorsaTix
{
	/// <summary>
	/// Holds no fields; every method opens its own DataAccess and parameters, so calls are
	/// independent of each other and of call order.
	/// </summary>
	public class ApplyoutBusiness
	{
        /// <summary>
        /// 获取出库申请列表（发货方）(出库仓库不为0的)
        /// </summary>
        public Applyout[] GetApplyoutListForDelivery3(string tinWarehouse_No, string toutWarehouse_No)
        {
            // Starts as an empty array, so a query with no rows returns a zero-length array rather
            // than null, and callers can loop without a null check.
            Applyout[] applyoutGroup = new Applyout[0];
            DataAccess mda = new DataAccess();
            IDataParameter[] Parameters = new IDataParameter[2];
            Parameters[0] = mda.AddParameter("@tinWarehouse_No", DataAccess.DataType.String);
            Parameters[0].Value = tinWarehouse_No;
            Parameters[1] = mda.AddParameter("@toutWarehouse_No", DataAccess.DataType.String);
            Parameters[1].Value = toutWarehouse_No;
            DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
            CommandStruct.CommandText = "pn_GetApplyoutListForDelivery3";
            CommandStruct.CommandType = CommandType.StoredProcedure;
            CommandStruct.Parameters = Parameters;
            // Every column below is looked up by name, so the procedure's result must contain each
            // column read here, or the row indexer throws.
            DataTable applyoutTable = mda.ExecuteQueryDataTable(CommandStruct);
            if (applyoutTable.Rows.Count >= 1)
            {
                applyoutGroup = new Applyout[applyoutTable.Rows.Count];
                for (int i = 0; i < applyoutTable.Rows.Count; i++)
                {
                    applyoutGroup[i] = new Applyout();
                    applyoutGroup[i].ApplyoutID = applyoutTable.Rows[i]["ApplyoutID"].ToString();
                    applyoutGroup[i].ToutWarehouse_no = applyoutTable.Rows[i]["ToutWarehouse_no"].ToString();
                    applyoutGroup[i].TinWarehouse_no = applyoutTable.Rows[i]["TinWarehouse_no"].ToString();
                    // Nullable dates are parsed only when the column is not DBNull; a null leaves
                    // the property at whatever the Applyout constructor set. The value goes
                    // through ToString and DateTime.Parse, so both the formatting and the parsing
                    // use the current culture.
                    if (applyoutTable.Rows[i]["Esti_Date"] != System.DBNull.Value)
                        applyoutGroup[i].Esti_Date = DateTime.Parse(applyoutTable.Rows[i]["Esti_Date"].ToString());
                    if (applyoutTable.Rows[i]["Modi_Date"] != System.DBNull.Value)
                        applyoutGroup[i].Modi_Date = DateTime.Parse(applyoutTable.Rows[i]["Modi_Date"].ToString());
                    applyoutGroup[i].Operator = applyoutTable.Rows[i]["Operator"].ToString();
                    applyoutGroup[i].Remark = applyoutTable.Rows[i]["Remark"].ToString();
                    // DBNull maps to false. Otherwise the column's text must be "True" or "False"
                    // in any letter case, which is what a boolean column's ToString gives; text
                    // such as "1" makes bool.Parse throw FormatException.
                    applyoutGroup[i].Posted = applyoutTable.Rows[i]["posted"] != System.DBNull.Value ? bool.Parse(applyoutTable.Rows[i]["posted"].ToString()) : false;
                    applyoutGroup[i].PostUser = applyoutTable.Rows[i]["PostUser"].ToString();
                    if (applyoutTable.Rows[i]["postedDate"] != System.DBNull.Value)
                        applyoutGroup[i].Posteddate = DateTime.Parse(applyoutTable.Rows[i]["postedDate"].ToString());
                    // Same rule as Posted: DBNull becomes false, and any other value must read as
                    // True or False.
                    applyoutGroup[i].Flag = applyoutTable.Rows[i]["Flag"] != System.DBNull.Value ? bool.Parse(applyoutTable.Rows[i]["Flag"].ToString()) : false;
                    applyoutGroup[i].Manual_ID = applyoutTable.Rows[i]["Manual_ID"].ToString();
                    if (applyoutTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        applyoutGroup[i].Input_Date = DateTime.Parse(applyoutTable.Rows[i]["Input_Date"].ToString());
                    applyoutGroup[i].ApplyID = applyoutTable.Rows[i]["ApplyID"].ToString();
                    applyoutGroup[i].TinWarehouse_Na = applyoutTable.Rows[i]["TinWarehouse_Na"].ToString();
                    // The property and the column are spelled differently here; each spelling must
                    // match its own side if either is renamed.
                    applyoutGroup[i].ToutWarehosue_Na = applyoutTable.Rows[i]["ToutWarehouse_Na"].ToString();
                    applyoutGroup[i].UserName = applyoutTable.Rows[i]["UserName"].ToString();
                    applyoutGroup[i].PostedUserName = applyoutTable.Rows[i]["postedUserName"].ToString();
                }
            }
            return applyoutGroup;
        }

        /// <summary>
        /// 获取出库申请列表（权限管理）(出库仓库不为0的)
        /// </summary>
        public Applyout[] GetApplyoutListForDelivery32(string tinWarehouse_No, string toutWarehouse_No, string userId)
        {
            Applyout[] applyoutGroup = new Applyout[0];
            DataAccess mda = new DataAccess();
            // Same flow as GetApplyoutListForDelivery3, plus a third @userId parameter and the
            // procedure pn_GetApplyoutListForDelivery32, so any difference in which rows come back
            // comes from the procedure.
            IDataParameter[] Parameters = new IDataParameter[3];
            Parameters[0] = mda.AddParameter("@tinWarehouse_No", DataAccess.DataType.String);
            Parameters[0].Value = tinWarehouse_No;
            Parameters[1] = mda.AddParameter("@toutWarehouse_No", DataAccess.DataType.String);
            Parameters[1].Value = toutWarehouse_No;
            Parameters[2] = mda.AddParameter("@userId", DataAccess.DataType.String);
            Parameters[2].Value = userId;
            DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
            CommandStruct.CommandText = "pn_GetApplyoutListForDelivery32";
            CommandStruct.CommandType = CommandType.StoredProcedure;
            CommandStruct.Parameters = Parameters;
            DataTable applyoutTable = mda.ExecuteQueryDataTable(CommandStruct);
            if (applyoutTable.Rows.Count >= 1)
            {
                applyoutGroup = new Applyout[applyoutTable.Rows.Count];
                for (int i = 0; i < applyoutTable.Rows.Count; i++)
                {
                    applyoutGroup[i] = new Applyout();
                    // The column-to-property mapping repeats GetApplyoutListForDelivery3 line for
                    // line. A column change must be made in both list methods and in the header
                    // block of GetApplyoutContainsDetail.
                    applyoutGroup[i].ApplyoutID = applyoutTable.Rows[i]["ApplyoutID"].ToString();
                    applyoutGroup[i].ToutWarehouse_no = applyoutTable.Rows[i]["ToutWarehouse_no"].ToString();
                    applyoutGroup[i].TinWarehouse_no = applyoutTable.Rows[i]["TinWarehouse_no"].ToString();
                    if (applyoutTable.Rows[i]["Esti_Date"] != System.DBNull.Value)
                        applyoutGroup[i].Esti_Date = DateTime.Parse(applyoutTable.Rows[i]["Esti_Date"].ToString());
                    if (applyoutTable.Rows[i]["Modi_Date"] != System.DBNull.Value)
                        applyoutGroup[i].Modi_Date = DateTime.Parse(applyoutTable.Rows[i]["Modi_Date"].ToString());
                    applyoutGroup[i].Operator = applyoutTable.Rows[i]["Operator"].ToString();
                    applyoutGroup[i].Remark = applyoutTable.Rows[i]["Remark"].ToString();
                    applyoutGroup[i].Posted = applyoutTable.Rows[i]["posted"] != System.DBNull.Value ? bool.Parse(applyoutTable.Rows[i]["posted"].ToString()) : false;
                    applyoutGroup[i].PostUser = applyoutTable.Rows[i]["PostUser"].ToString();
                    if (applyoutTable.Rows[i]["postedDate"] != System.DBNull.Value)
                        applyoutGroup[i].Posteddate = DateTime.Parse(applyoutTable.Rows[i]["postedDate"].ToString());
                    applyoutGroup[i].Flag = applyoutTable.Rows[i]["Flag"] != System.DBNull.Value ? bool.Parse(applyoutTable.Rows[i]["Flag"].ToString()) : false;
                    applyoutGroup[i].Manual_ID = applyoutTable.Rows[i]["Manual_ID"].ToString();
                    if (applyoutTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        applyoutGroup[i].Input_Date = DateTime.Parse(applyoutTable.Rows[i]["Input_Date"].ToString());
                    applyoutGroup[i].ApplyID = applyoutTable.Rows[i]["ApplyID"].ToString();
                    applyoutGroup[i].TinWarehouse_Na = applyoutTable.Rows[i]["TinWarehouse_Na"].ToString();
                    applyoutGroup[i].ToutWarehosue_Na = applyoutTable.Rows[i]["ToutWarehouse_Na"].ToString();
                    applyoutGroup[i].UserName = applyoutTable.Rows[i]["UserName"].ToString();
                    applyoutGroup[i].PostedUserName = applyoutTable.Rows[i]["postedUserName"].ToString();
                }
            }
            return applyoutGroup;
        }

        /// <summary>
        /// 获取出库申请及详细记录
        /// </summary>
        /// <param name="applyoutId"></param>
        /// <returns></returns>
        public Applyout GetApplyoutContainsDetail(string applyoutId)
        {
            // Stays null and is returned as null when the first result set has no rows, so callers
            // must check for null before using the result.
            Applyout applyOut = null;
            DataAccess mda = new DataAccess();
            IDataParameter[] Parameters = new IDataParameter[1];
            Parameters[0] = mda.AddParameter("@applyoutId", DataAccess.DataType.String);
            Parameters[0].Value = applyoutId;
            DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
            CommandStruct.CommandText = "pn_GetApplyoutContainsDetail";
            CommandStruct.CommandType = CommandType.StoredProcedure;
            CommandStruct.Parameters = Parameters;
            // Written before the procedure runs and only when GlobalResource.IoLogDB is on.
            // ToString() is this object's own; the class does not override it, so it gives the
            // type name.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetApplyoutContainsDetail(@applyoutId:" + applyoutId + ")。");
            DataSet applyOutTable = mda.ExecuteQueryDataSet(CommandStruct);
            // The procedure must return at least three result sets: Tables[0] is the header,
            // Tables[1] the goods lines and Tables[2] the color/size lines. A missing set makes
            // the index lookup throw.
            DataTable tern = applyOutTable.Tables[0];
            //装载出库申请主表
            if (tern.Rows.Count >= 1)
            {
                applyOut = new Applyout();
                // Only Rows[0] is read; any further header rows are ignored.
                applyOut.ApplyoutID = tern.Rows[0]["ApplyoutID"].ToString();
                applyOut.ToutWarehouse_no = tern.Rows[0]["ToutWarehouse_no"].ToString();
                applyOut.TinWarehouse_no = tern.Rows[0]["TinWarehouse_no"].ToString();
                if (tern.Rows[0]["Esti_Date"] != System.DBNull.Value)
                    applyOut.Esti_Date = DateTime.Parse(tern.Rows[0]["Esti_Date"].ToString());
                if (tern.Rows[0]["Modi_Date"] != System.DBNull.Value)
                    applyOut.Modi_Date = DateTime.Parse(tern.Rows[0]["Modi_Date"].ToString());
                applyOut.Operator = tern.Rows[0]["Operator"].ToString();
                applyOut.Remark = tern.Rows[0]["Remark"].ToString();
                applyOut.Posted = tern.Rows[0]["posted"] != System.DBNull.Value ? bool.Parse(tern.Rows[0]["posted"].ToString()) : false;
                applyOut.PostUser = tern.Rows[0]["PostUser"].ToString();
                if (tern.Rows[0]["postedDate"] != System.DBNull.Value)
                    applyOut.Posteddate = DateTime.Parse(tern.Rows[0]["postedDate"].ToString());
                applyOut.Flag = tern.Rows[0]["Flag"] != System.DBNull.Value ? bool.Parse(tern.Rows[0]["Flag"].ToString()) : false;
                applyOut.Manual_ID = tern.Rows[0]["Manual_ID"].ToString();
                if (tern.Rows[0]["Input_Date"] != System.DBNull.Value)
                    applyOut.Input_Date = DateTime.Parse(tern.Rows[0]["Input_Date"].ToString());
                applyOut.ApplyID = tern.Rows[0]["ApplyID"].ToString();
                applyOut.TinWarehouse_Na = tern.Rows[0]["TinWarehouse_Na"].ToString();
                applyOut.ToutWarehosue_Na = tern.Rows[0]["ToutWarehouse_Na"].ToString();
                applyOut.UserName = tern.Rows[0]["UserName"].ToString();
                applyOut.PostedUserName = tern.Rows[0]["postedUserName"].ToString();
            }
            else return applyOut;

            // Reached only when a header row exists, because the else branch above has already
            // returned null.
            DataTable detail = applyOutTable.Tables[1];
            //装载商品明细
            if (detail.Rows.Count >= 1)
            {
                // Allocated only when goods lines exist; with zero rows, BillDetail3 is not
                // assigned here, while BillDetail2 below always gets an array.
                applyOut.BillDetail3 = new BillDetail3[detail.Rows.Count];
                for (int i = 0; i < detail.Rows.Count; i++)
                {
                    applyOut.BillDetail3[i] = new BillDetail3();
                    // BillId is taken from the argument rather than from a column, so every line
                    // carries the id the caller asked for.
                    applyOut.BillDetail3[i].BillId = applyoutId;
                    applyOut.BillDetail3[i].DetailId = detail.Rows[i]["detailId"].ToString();
                    applyOut.BillDetail3[i].GoodsId = detail.Rows[i]["goodsId"].ToString();
                    applyOut.BillDetail3[i].GoodsName = detail.Rows[i]["goodsName"].ToString();
                    // Null prices and quantities are skipped and keep their default. Non-null
                    // values go through ToString and then decimal.Parse or Int32.Parse under the
                    // current culture.
                    if (detail.Rows[i]["unitPrice"] != System.DBNull.Value)
                        applyOut.BillDetail3[i].UnitPrice = decimal.Parse(detail.Rows[i]["unitPrice"].ToString());
                    if (detail.Rows[i]["retailPrice"] != System.DBNull.Value)
                        applyOut.BillDetail3[i].RetailPrice = decimal.Parse(detail.Rows[i]["retailPrice"].ToString());
                    if (detail.Rows[i]["balancePrice"] != System.DBNull.Value)
                        applyOut.BillDetail3[i].BalancePrice = decimal.Parse(detail.Rows[i]["balancePrice"].ToString());
                    if (detail.Rows[i]["number"] != System.DBNull.Value)
                        applyOut.BillDetail3[i].Number = Int32.Parse(detail.Rows[i]["number"].ToString());
                }
            }

            DataTable detailForMuch = applyOutTable.Tables[2];
            // Read once before the loop; it sets how many S columns are read per row and the
            // length of every SizeNumber array.
            int maxSize = new GenericBusiness().GetMaxSizeCount();
            //装载多色码明细
            applyOut.BillDetail2 = new BillDetail2[detailForMuch.Rows.Count];
            // BillDetail2 is always assigned, and it is a zero-length array when Tables[2] has no
            // rows.
            for (int i = 0; i < detailForMuch.Rows.Count; i++)
            {
                applyOut.BillDetail2[i] = new BillDetail2();
                applyOut.BillDetail2[i].BillId = applyoutId;
                applyOut.BillDetail2[i].DetailId = detailForMuch.Rows[i]["detailId"].ToString();
                applyOut.BillDetail2[i].GoodsId = detailForMuch.Rows[i]["goodsId"].ToString();
                applyOut.BillDetail2[i].GoodsName = detailForMuch.Rows[i]["goodsName"].ToString();
                applyOut.BillDetail2[i].ColorId = detailForMuch.Rows[i]["colorId"].ToString();
                applyOut.BillDetail2[i].ColorName = detailForMuch.Rows[i]["colorName"].ToString();
                applyOut.BillDetail2[i].GoodsLong = detailForMuch.Rows[i]["goodsLong"].ToString();
                // For example, with maxSize 3 the loop reads S1, S2 and S3 into SizeNumber[0], [1]
                // and [2], and a DBNull column leaves 0 there. Columns S1 through S{maxSize} must
                // all exist in the result, or the lookup throws; a maxSize of 0 gives an empty
                // array and reads no columns.
                applyOut.BillDetail2[i].SizeNumber = new int[maxSize];
                for (int j = 1; j <= maxSize; j++)
                {
                    if (detailForMuch.Rows[i]["S" + j.ToString()] != System.DBNull.Value)
                        applyOut.BillDetail2[i].SizeNumber[j - 1] = Int32.Parse(detailForMuch.Rows[i]["S" + j.ToString()].ToString());
                }

            }
            // Success is logged only on the path that found a header row; the early null return
            // skips this log.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetApplyoutContainsDetail(applyoutId:" + applyoutId + ")。");
            return applyOut;
        }

        /// <summary>
        /// 获取出库申请及详细记录
        /// </summary>
        /// <param name="applyoutId"></param>
        /// <returns></returns>
        public DataSet GetApplyoutDataContainsDetail(string applyoutId)
        {
            DataSet applyOutData = null;
            DataAccess mda = new DataAccess();
            IDataParameter[] Parameters = new IDataParameter[1];
            Parameters[0] = mda.AddParameter("@applyoutId", DataAccess.DataType.String);
            Parameters[0].Value = applyoutId;
            DataAccess.CommandStruct CommandStruct = new DataAccess.CommandStruct();
            CommandStruct.CommandText = "pn_GetApplyoutContainsDetail";
            CommandStruct.CommandType = CommandType.StoredProcedure;
            CommandStruct.Parameters = Parameters;
            // Runs the same procedure as GetApplyoutContainsDetail but returns the DataSet as it
            // comes back, with no row-count checks and no conversion of values.
            applyOutData = mda.ExecuteQueryDataSet(CommandStruct);
            // The tables get fixed names so consumers can find them by name instead of by index.
            // These three assignments need all three result sets to be present, otherwise the
            // index lookup throws.
            applyOutData.Tables[0].TableName = "Applyout";
            applyOutData.Tables[1].TableName = "ApplyoutGoods";
            applyOutData.Tables[2].TableName = "ApplyoutDetail";

            return applyOutData;
        }
	}
}
