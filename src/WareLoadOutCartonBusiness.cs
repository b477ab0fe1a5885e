/*
 * Reads transfer-out carton documents through stored procedures and returns them either as
 * Base.WareLoadOutCarton objects or as raw DataSets. The two list methods query by inbound and
 * outbound warehouse numbers, one of them also by user, and copy every result row into an object.
 * The detail methods read three result tables from pn_GetWareLoadOutCartonContainsDetail: a
 * header, goods lines, and size rows whose S1..Sn columns are sized by
 * GenericBusiness.GetMaxSizeCount. The DataSet variant names those tables and fills a Size_Class
 * column from the Goods table. Each method creates its own DataAccess, and logging depends on
 * flags in Io.GlobalResource.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Dorvitec.DB;
using Io = Dorvitec.Io;


namespace LorsaTix
{
    public class WareLoadOutCartonBusiness
    {
        #region 业务方法

        /// <summary>
        /// Runs pn_GetWareLoadOutCartonListForDelivery3 with the inbound and outbound warehouse
        /// numbers as Char parameters. It copies each returned row, in the order the procedure
        /// returns them, into a new Base.WareLoadOutCarton.
        /// </summary>
        public Base.WareLoadOutCarton[] GetWareLoadOutCartonListForDelivery3(string tinWarehouse_No, string toutWarehouse_No)
        {
            // Zero-length default, so a result with no matching rows yields an empty array rather
            // than null.
            Base.WareLoadOutCarton[] wareLoadOutCartons = new Base.WareLoadOutCarton[0];
            DataAccess dataAccess = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];

            parameters[0] = dataAccess.AddParameter("@tinWarehouse_No", DataAccess.DataType.Char);
            parameters[0].Value = tinWarehouse_No;
            parameters[1] = dataAccess.AddParameter("@toutWarehouse_No", DataAccess.DataType.Char);
            parameters[1].Value = toutWarehouse_No;
            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetWareLoadOutCartonListForDelivery3";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = parameters;
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(command);
            // The array is sized to the row count only when there is at least one row; a 3-row
            // result gives an array of length 3, filled by index.
            if (dataTable.Rows.Count >= 1)
            {
                wareLoadOutCartons = new Base.WareLoadOutCarton[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    wareLoadOutCartons[i] = new Base.WareLoadOutCarton();
                    // Text columns go through ToString, so a DBNull cell becomes an empty string
                    // instead of null.
                    wareLoadOutCartons[i].WareLoadOutCartonID = dataTable.Rows[i]["WareLoadOutCartonID"].ToString();

                    // DataTable column lookup falls back to a case-insensitive match, so
                    // ToutWarehouse_no also resolves a column that differs from it only in letter
                    // case.
                    wareLoadOutCartons[i].TOutWarehouse_No = dataTable.Rows[i]["ToutWarehouse_no"].ToString();
                    wareLoadOutCartons[i].TInWarehouse_No = dataTable.Rows[i]["TinWarehouse_no"].ToString();

                    wareLoadOutCartons[i].ApplyID = dataTable.Rows[i]["ApplyID"].ToString();
                    wareLoadOutCartons[i].ApplyOutID = dataTable.Rows[i]["ApplyOutID"].ToString();
                    // Date columns are parsed only when they are not DBNull, so a null date leaves
                    // the property at its default. DateTime.Parse reads the ToString text in the
                    // current culture, which matches the format that ToString produced on the same
                    // thread.
                    if (dataTable.Rows[i]["WareLoadOutCarton_Date"] != System.DBNull.Value)
                        wareLoadOutCartons[i].WareLoadOutCarton_Date = DateTime.Parse(dataTable.Rows[i]["WareLoadOutCarton_Date"].ToString());
                    if (dataTable.Rows[i]["Modi_Date"] != System.DBNull.Value)
                        wareLoadOutCartons[i].Modi_Date = DateTime.Parse(dataTable.Rows[i]["Modi_Date"].ToString());
                    wareLoadOutCartons[i].Operator = dataTable.Rows[i]["Operator"].ToString();
                    wareLoadOutCartons[i].Remark = dataTable.Rows[i]["Remark"].ToString();

                    // bool.Parse accepts the "True"/"False" text that a boolean column yields
                    // through ToString. A DBNull cell maps to false, while text such as "1" would
                    // raise FormatException.
                    wareLoadOutCartons[i].Posted = dataTable.Rows[i]["posted"] != System.DBNull.Value ? bool.Parse(dataTable.Rows[i]["posted"].ToString()) : false;
                    wareLoadOutCartons[i].Flag = dataTable.Rows[i]["Flag"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["Flag"].ToString()) : false;
                    wareLoadOutCartons[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
                    if (dataTable.Rows[i]["postedDate"] != DBNull.Value)
                        wareLoadOutCartons[i].PostedDate = DateTime.Parse(dataTable.Rows[i]["postedDate"].ToString());
                    wareLoadOutCartons[i].Flag = dataTable.Rows[i]["Flag"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["Flag"].ToString()) : false;

                    wareLoadOutCartons[i].Manual_ID = dataTable.Rows[i]["Manual_ID"].ToString();

                    if (dataTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        wareLoadOutCartons[i].Input_Date = DateTime.Parse(dataTable.Rows[i]["Input_Date"].ToString());

                    wareLoadOutCartons[i].ApplyID = dataTable.Rows[i]["ApplyID"].ToString();

                    wareLoadOutCartons[i].TinWarehouse_Na = dataTable.Rows[i]["TinWarehouse_Na"].ToString();
                    wareLoadOutCartons[i].ToutWarehosue_Na = dataTable.Rows[i]["ToutWarehouse_Na"].ToString();

                    wareLoadOutCartons[i].UserName = dataTable.Rows[i]["UserName"].ToString();
                    wareLoadOutCartons[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                }
            }
            return wareLoadOutCartons;
        }

        /// <summary>
        /// Calls the same stored procedure and parameters as GetWareLoadOutCartonListForDelivery3,
        /// but hands back the raw DataSet instead of mapped objects.
        /// </summary>
        public DataSet GetWareLoadOutCartonListDataForDelivery3(string tinWarehouse_No, string toutWarehouse_No)
        {
            DataSet dataSet = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@tinWarehouse_No", DataAccess.DataType.Char);
            parameters[0].Value = tinWarehouse_No;
            parameters[1] = dataAccess.AddParameter("@toutWarehouse_No", DataAccess.DataType.Char);
            parameters[1].Value = toutWarehouse_No;
            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetWareLoadOutCartonListForDelivery3";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = parameters;

            dataSet = dataAccess.ExecuteQueryDataSet(command);
            // Names the first result table WareLoadOutCartonList so callers can fetch it by name.
            // The procedure must return at least one result set, otherwise Tables[0] throws.
            dataSet.Tables[0].TableName = "WareLoadOutCartonList";
            return dataSet;
        }

        /// <summary>
        /// 根据调入仓库、调出仓库和用户，返回箱制作调出单数组。
        /// </summary>
        /// <param name="tinWarehouse_No">调入仓库</param>
        /// <param name="toutWarehouse_No">调出仓库</param>
        /// <param name="userId">用户</param>
        /// <returns>箱制作调出单数组</returns>
        public Base.WareLoadOutCarton[] GetWareLoadOutCartonListForDelivery32(string tinWarehouse_No, string toutWarehouse_No, string userId)
        {
            Base.WareLoadOutCarton[] wareLoadOutCartons = new Base.WareLoadOutCarton[0];
            DataAccess dataAccess = new DataAccess();

            // Uses the same mapping as GetWareLoadOutCartonListForDelivery3, except that the
            // procedure is pn_GetWareLoadOutCartonListForDelivery32 and it receives a third Char
            // parameter, @userId, alongside the two warehouse numbers.
            IDataParameter[] parameters = new IDataParameter[3];

            parameters[0] = dataAccess.AddParameter("@tinWarehouse_No", DataAccess.DataType.Char);
            parameters[0].Value = tinWarehouse_No;
            parameters[1] = dataAccess.AddParameter("@toutWarehouse_No", DataAccess.DataType.Char);
            parameters[1].Value = toutWarehouse_No;
            parameters[2] = dataAccess.AddParameter("@userId", DataAccess.DataType.Char);
            parameters[2].Value = userId;

            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetWareLoadOutCartonListForDelivery32";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = parameters;
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(command);
            if (dataTable.Rows.Count >= 1)
            {
                wareLoadOutCartons = new Base.WareLoadOutCarton[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    wareLoadOutCartons[i] = new Base.WareLoadOutCarton();
                    wareLoadOutCartons[i].WareLoadOutCartonID = dataTable.Rows[i]["WareLoadOutCartonID"].ToString();

                    wareLoadOutCartons[i].TOutWarehouse_No = dataTable.Rows[i]["ToutWarehouse_no"].ToString();
                    wareLoadOutCartons[i].TInWarehouse_No = dataTable.Rows[i]["TinWarehouse_no"].ToString();

                    wareLoadOutCartons[i].ApplyID = dataTable.Rows[i]["ApplyID"].ToString();
                    wareLoadOutCartons[i].ApplyOutID = dataTable.Rows[i]["ApplyOutID"].ToString();
                    // Dates follow the same DBNull guard and current-culture parse as in the
                    // Delivery3 list.
                    if (dataTable.Rows[i]["WareLoadOutCarton_Date"] != System.DBNull.Value)
                        wareLoadOutCartons[i].WareLoadOutCarton_Date = DateTime.Parse(dataTable.Rows[i]["WareLoadOutCarton_Date"].ToString());
                    if (dataTable.Rows[i]["Modi_Date"] != System.DBNull.Value)
                        wareLoadOutCartons[i].Modi_Date = DateTime.Parse(dataTable.Rows[i]["Modi_Date"].ToString());
                    wareLoadOutCartons[i].Operator = dataTable.Rows[i]["Operator"].ToString();
                    wareLoadOutCartons[i].Remark = dataTable.Rows[i]["Remark"].ToString();

                    wareLoadOutCartons[i].Posted = dataTable.Rows[i]["posted"] != System.DBNull.Value ? bool.Parse(dataTable.Rows[i]["posted"].ToString()) : false;
                    wareLoadOutCartons[i].Flag = dataTable.Rows[i]["Flag"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["Flag"].ToString()) : false;
                    wareLoadOutCartons[i].PostUser = dataTable.Rows[i]["PostUser"].ToString();
                    if (dataTable.Rows[i]["postedDate"] != DBNull.Value)
                        wareLoadOutCartons[i].PostedDate = DateTime.Parse(dataTable.Rows[i]["postedDate"].ToString());
                    wareLoadOutCartons[i].Flag = dataTable.Rows[i]["Flag"] != DBNull.Value ? bool.Parse(dataTable.Rows[i]["Flag"].ToString()) : false;

                    wareLoadOutCartons[i].Manual_ID = dataTable.Rows[i]["Manual_ID"].ToString();

                    if (dataTable.Rows[i]["Input_Date"] != System.DBNull.Value)
                        wareLoadOutCartons[i].Input_Date = DateTime.Parse(dataTable.Rows[i]["Input_Date"].ToString());

                    wareLoadOutCartons[i].ApplyID = dataTable.Rows[i]["ApplyID"].ToString();

                    wareLoadOutCartons[i].TinWarehouse_Na = dataTable.Rows[i]["TinWarehouse_Na"].ToString();
                    wareLoadOutCartons[i].ToutWarehosue_Na = dataTable.Rows[i]["ToutWarehouse_Na"].ToString();

                    wareLoadOutCartons[i].UserName = dataTable.Rows[i]["UserName"].ToString();
                    wareLoadOutCartons[i].PostedUserName = dataTable.Rows[i]["postedUserName"].ToString();
                }
            }
            return wareLoadOutCartons;
        }

        /// <summary>
        /// Loads one document with its lines from three result tables: the header at index 0, goods
        /// lines at index 1 and size rows at index 2. Returns null when the header table is empty.
        /// </summary>
        public Base.WareLoadOutCarton GetWareLoadOutCartonContainsDetail(string wareLoadOutCartonId)
        {
            Base.WareLoadOutCarton wareLoadOutCarton = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@wareLoadOutCartonId", DataAccess.DataType.Char);
            parameters[0].Value = wareLoadOutCartonId;
            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetWareLoadOutCartonContainsDetail";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = parameters;
            // Logs the procedure name and argument only when the IoLogDB flag is on.
            if (Io.GlobalResource.IoLogDB)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), @"执行存储过程pn_GetWareLoadOutCartonContainsDetail(@wareLoadOutCartonId:" + wareLoadOutCartonId + ")。");
            DataSet dataSet = dataAccess.ExecuteQueryDataSet(command);

            DataTable masterDataTable = dataSet.Tables[0];
            // Only the first header row is mapped. If there is none, the method returns null at
            // once and never reads the two detail tables.
            if (masterDataTable.Rows.Count >= 1)
            {
                wareLoadOutCarton = new Base.WareLoadOutCarton();
                wareLoadOutCarton.WareLoadOutCartonID = masterDataTable.Rows[0]["WareLoadOutCartonID"].ToString();

                wareLoadOutCarton.TOutWarehouse_No = masterDataTable.Rows[0]["ToutWarehouse_no"].ToString();
                wareLoadOutCarton.TInWarehouse_No = masterDataTable.Rows[0]["TinWarehouse_no"].ToString();

                wareLoadOutCarton.ApplyID = masterDataTable.Rows[0]["ApplyID"].ToString();
                wareLoadOutCarton.ApplyOutID = masterDataTable.Rows[0]["ApplyOutID"].ToString();
                if (masterDataTable.Rows[0]["WareLoadOutCarton_Date"] != System.DBNull.Value)
                    wareLoadOutCarton.WareLoadOutCarton_Date = DateTime.Parse(masterDataTable.Rows[0]["WareLoadOutCarton_Date"].ToString());
                if (masterDataTable.Rows[0]["Modi_Date"] != System.DBNull.Value)
                    wareLoadOutCarton.Modi_Date = DateTime.Parse(masterDataTable.Rows[0]["Modi_Date"].ToString());
                wareLoadOutCarton.Operator = masterDataTable.Rows[0]["Operator"].ToString();
                wareLoadOutCarton.Remark = masterDataTable.Rows[0]["Remark"].ToString();

                wareLoadOutCarton.Posted = masterDataTable.Rows[0]["posted"] != System.DBNull.Value ? bool.Parse(masterDataTable.Rows[0]["posted"].ToString()) : false;
                wareLoadOutCarton.Flag = masterDataTable.Rows[0]["Flag"] != DBNull.Value ? bool.Parse(masterDataTable.Rows[0]["Flag"].ToString()) : false;
                wareLoadOutCarton.PostUser = masterDataTable.Rows[0]["PostUser"].ToString();
                if (masterDataTable.Rows[0]["postedDate"] != DBNull.Value)
                    wareLoadOutCarton.PostedDate = DateTime.Parse(masterDataTable.Rows[0]["postedDate"].ToString());
                wareLoadOutCarton.Flag = masterDataTable.Rows[0]["Flag"] != DBNull.Value ? bool.Parse(masterDataTable.Rows[0]["Flag"].ToString()) : false;

                wareLoadOutCarton.Manual_ID = masterDataTable.Rows[0]["Manual_ID"].ToString();

                if (masterDataTable.Rows[0]["Input_Date"] != System.DBNull.Value)
                    wareLoadOutCarton.Input_Date = DateTime.Parse(masterDataTable.Rows[0]["Input_Date"].ToString());

                wareLoadOutCarton.ApplyID = masterDataTable.Rows[0]["ApplyID"].ToString();

                wareLoadOutCarton.TinWarehouse_Na = masterDataTable.Rows[0]["TinWarehouse_Na"].ToString();
                wareLoadOutCarton.ToutWarehosue_Na = masterDataTable.Rows[0]["ToutWarehouse_Na"].ToString();


                wareLoadOutCarton.UserName = masterDataTable.Rows[0]["UserName"].ToString();
                wareLoadOutCarton.PostedUserName = masterDataTable.Rows[0]["postedUserName"].ToString();
            }
            else
                return wareLoadOutCarton;

            // For goods lines, BillId is taken from the wareLoadOutCartonId argument, not from the
            // row, so every line carries the id the caller asked for. With no rows, BillDetail3 is
            // left unassigned rather than set to an empty array.
            DataTable detailsDataTable = dataSet.Tables[1];
            if (detailsDataTable.Rows.Count >= 1)
            {
                wareLoadOutCarton.BillDetail3 = new Base.BillDetail3[detailsDataTable.Rows.Count];
                for (int i = 0; i < detailsDataTable.Rows.Count; i++)
                {
                    wareLoadOutCarton.BillDetail3[i] = new Base.BillDetail3();
                    wareLoadOutCarton.BillDetail3[i].BillId = wareLoadOutCartonId;
                    wareLoadOutCarton.BillDetail3[i].DetailId = detailsDataTable.Rows[i]["detailId"].ToString();
                    wareLoadOutCarton.BillDetail3[i].GoodsId = detailsDataTable.Rows[i]["goodsId"].ToString();
                    wareLoadOutCarton.BillDetail3[i].GoodsName = detailsDataTable.Rows[i]["goodsName"].ToString();
                    // Prices and quantity are parsed only when they are not DBNull. decimal.Parse
                    // and int.Parse use the current culture, and a null cell leaves the property
                    // at its default.
                    if (detailsDataTable.Rows[i]["unitPrice"] != DBNull.Value)
                        wareLoadOutCarton.BillDetail3[i].UnitPrice = decimal.Parse(detailsDataTable.Rows[i]["unitPrice"].ToString());
                    if (detailsDataTable.Rows[i]["retailPrice"] != DBNull.Value)
                        wareLoadOutCarton.BillDetail3[i].RetailPrice = decimal.Parse(detailsDataTable.Rows[i]["retailPrice"].ToString());
                    if (detailsDataTable.Rows[i]["balancePrice"] != DBNull.Value)
                        wareLoadOutCarton.BillDetail3[i].BalancePrice = decimal.Parse(detailsDataTable.Rows[i]["balancePrice"].ToString());
                    if (detailsDataTable.Rows[i]["number"] != System.DBNull.Value)
                        wareLoadOutCarton.BillDetail3[i].Number = int.Parse(detailsDataTable.Rows[i]["number"].ToString());
                }
            }

            DataTable batchDetailDataTable = dataSet.Tables[2];
            // The number of size columns comes from GenericBusiness.GetMaxSizeCount. It is queried
            // once per call and fixes the length of every SizeNumber array.
            int maxSizeCount = new GenericBusiness().GetMaxSizeCount();
            // Unlike BillDetail3, BillDetail2 is always assigned, so a result with no size rows
            // gives an empty array.
            wareLoadOutCarton.BillDetail2 = new Base.BillDetail2[batchDetailDataTable.Rows.Count];
            for (int i = 0; i < batchDetailDataTable.Rows.Count; i++)
            {
                wareLoadOutCarton.BillDetail2[i] = new Base.BillDetail2();
                wareLoadOutCarton.BillDetail2[i].BillId = wareLoadOutCartonId;
                wareLoadOutCarton.BillDetail2[i].DetailId = batchDetailDataTable.Rows[i]["detailId"].ToString();
                wareLoadOutCarton.BillDetail2[i].GoodsId = batchDetailDataTable.Rows[i]["goodsId"].ToString();
                wareLoadOutCarton.BillDetail2[i].GoodsName = batchDetailDataTable.Rows[i]["goodsName"].ToString();
                wareLoadOutCarton.BillDetail2[i].ColorId = batchDetailDataTable.Rows[i]["colorId"].ToString();
                wareLoadOutCarton.BillDetail2[i].ColorName = batchDetailDataTable.Rows[i]["colorName"].ToString();
                wareLoadOutCarton.BillDetail2[i].GoodsLong = batchDetailDataTable.Rows[i]["goodsLong"].ToString();
                wareLoadOutCarton.BillDetail2[i].SizeNumber = new int[maxSizeCount];
                // Column S1 lands at index 0, up to S{maxSizeCount} at the last index. With
                // maxSizeCount 3, columns S1, S2 and S3 fill SizeNumber[0], [1] and [2]. A DBNull
                // cell leaves 0, and a missing S column makes the row indexer throw.
                for (int j = 1; j <= maxSizeCount; j++)
                {
                    if (batchDetailDataTable.Rows[i]["S" + j.ToString()] != System.DBNull.Value)
                        wareLoadOutCarton.BillDetail2[i].SizeNumber[j - 1] = int.Parse(batchDetailDataTable.Rows[i]["S" + j.ToString()].ToString());
                }
            }
            // The success log is reached only when a header was found, because the empty case
            // returned earlier.
            if (Io.GlobalResource.IoLogBusinessMethod)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), @"成功执行GetWareLoadOutCartonContainsDetail(wareLoadOutCartonId:" + wareLoadOutCartonId + ")。");

            return wareLoadOutCarton;
        }

        /// <summary>
        /// Runs the same procedure as GetWareLoadOutCartonContainsDetail but returns the DataSet
        /// itself. Its three tables are named and the goods table gains a Size_Class column.
        /// </summary>
        public DataSet GetWareLoadOutCartonDataContainsDetail(string wareLoadOutCartonId)
        {
            DataSet dataSet = null;
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dataAccess.AddParameter("@wareLoadOutCartonId", DataAccess.DataType.Char);
            parameters[0].Value = wareLoadOutCartonId;
            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetWareLoadOutCartonContainsDetail";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters = parameters;
            if (Io.GlobalResource.IoLogDB)
                Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, this.ToString(), @"执行存储过程pn_GetWareLoadOutCartonContainsDetail(@wareLoadOutCartonId:" + wareLoadOutCartonId + ")。");
            dataSet = dataAccess.ExecuteQueryDataSet(command);

            // Naming the tables requires the procedure to return at least three result sets; with
            // fewer, the Tables indexer throws.
            dataSet.Tables[0].TableName = "WareLoadOutCarton";
            dataSet.Tables[1].TableName = "WareLoadOutCartonGoods";
            dataSet.Tables[2].TableName = "WareLoadOutCartonDetail";

            DataTable detailsDataTable = dataSet.Tables[1];
            Dictionary<string, string> sizeClassDic = new Dictionary<string, string>();
            string sqlText = @"SELECT Size_Class FROM Goods WHERE Goods_No = @goodsNo";
            // The lookup runs only when the procedure did not already supply Size_Class, so an
            // existing column and its values are left as they are.
            if (!detailsDataTable.Columns.Contains("Size_Class"))
            {
                detailsDataTable.Columns.Add("Size_Class", typeof(string));
                foreach (DataRow row in detailsDataTable.Rows)
                {
                    // goodsId is trimmed before use, so padded Char values and their unpadded form
                    // share one cache entry and one query.
                    string goodsId = row["goodsId"].ToString().Trim();
                    string sizeClass = string.Empty;
                    // sizeClassDic caches one Size_Class per goods id for this call. Goods rows A,
                    // B, A issue two queries against Goods, and the third row reuses the value
                    // cached for A.
                    if (sizeClassDic.ContainsKey(goodsId))
                    {
                        sizeClass = sizeClassDic[goodsId];
                    }
                    else
                    {
                        // A fresh parameter array and command are built for each uncached goods
                        // id, reusing the method's DataAccess instance.
                        IDataParameter[] sizeClassParameters = new IDataParameter[1];
                        sizeClassParameters[0] = dataAccess.AddParameter("@goodsNo", DataAccess.DataType.Char);
                        sizeClassParameters[0].Value = goodsId;
                        DataAccess.CommandStruct sizeClassCommand = new DataAccess.CommandStruct();
                        sizeClassCommand.CommandText = sqlText;
                        sizeClassCommand.CommandType = CommandType.Text;
                        sizeClassCommand.Parameters = sizeClassParameters;
                        object o = dataAccess.ExecuteScalar(sizeClassCommand);
                        // The trimmed text is stored in the cache, so later rows for the same
                        // goods id get the identical value.
                        sizeClass = o.ToString().Trim();
                        sizeClassDic.Add(goodsId, sizeClass);
                    }
                    row["Size_Class"] = sizeClass;
                }
                // AcceptChanges marks the rows as Unchanged after Size_Class was written, so the
                // filled values do not appear as pending edits through RowState or GetChanges.
                detailsDataTable.AcceptChanges();
            }

            return dataSet;
        }
        #endregion


    }
}
