/*
 * Saves a batch of shop sales by queuing stored procedure calls and handing them to
 * DataAccess.ExecuteTran in one call. Two global temporary tables with GUID-based names are
 * created, and one insert command is queued per row of the Main and SaleList tables. A final
 * procedure then receives both table names to save the batch. The order of the list is the order
 * the procedures are meant to run: tables are created before rows go in, and the save comes last.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Dorvitec.DB;

namespace LorsaTix
{ 
    public class ShopSalesBatchBusiness
    {
        /// <summary>
        /// 保存销售数据(批量)
        /// </summary>
        /// <param name="dsSales">销售数据</param>
        /// <returns></returns>
        public bool SaveShopSales(DataSet dsSales)
        {
            DataAccess DB = new DataAccess();
            IDataParameter[] parameter;
            DataAccess.CommandStruct CmdStr;
            ArrayList list = new ArrayList();
            StringBuilder sb = new StringBuilder();

            // Each name is ## plus a GUID without dashes, 34 characters, so every call gets its
            // own pair of global temporary tables that separate procedure calls can reach by name.
            string sMainTable = "##" + System.Guid.NewGuid().ToString().Replace("-", "");
            string sSaleListTable = "##" + System.Guid.NewGuid().ToString().Replace("-", "");

            //创建销售主表临时表
            parameter = new IDataParameter[1];
            parameter[0] = DB.AddParameter("@MainTable", DataAccess.DataType.Varchar);
            parameter[0].Value = sMainTable;
            CmdStr = new DataAccess.CommandStruct();
            CmdStr.CommandText = "pn_CreateShopSalesBatchMainTable";
            CmdStr.Parameters = parameter;
            CmdStr.CommandType = CommandType.StoredProcedure;
            // Nothing runs yet: each command is only added to list, which is executed as a whole
            // further down.
            list.Add(CmdStr);

            //创建销售明细表临时表
            parameter = new IDataParameter[1];
            parameter[0] = DB.AddParameter("@SaleListTable", DataAccess.DataType.Varchar);
            parameter[0].Value = sSaleListTable;
            CmdStr = new DataAccess.CommandStruct();
            CmdStr.CommandText = "pn_CreateShopSalesBatchListTable";
            CmdStr.Parameters = parameter;
            CmdStr.CommandType = CommandType.StoredProcedure;
            list.Add(CmdStr);

            //保存销售主表数据
            foreach (DataRow m in dsSales.Tables["Main"].Rows)
            {
                // One command is queued per Main row. An empty Main table queues none, and a
                // missing Main table throws because Tables returns null for an unknown name.
                parameter = new IDataParameter[4];
                parameter[0] = DB.AddParameter("@MainTable", DataAccess.DataType.Varchar);
                parameter[0].Value = sMainTable;
                parameter[1] = DB.AddParameter("@ClassName", DataAccess.DataType.Varchar);
                parameter[1].Value = m["ClassName"].ToString();
                parameter[2] = DB.AddParameter("@CheckDate", DataAccess.DataType.Varchar);
                parameter[2].Value = m["CheckDate"].ToString();
                parameter[3] = DB.AddParameter("@Operator", DataAccess.DataType.Varchar);
                parameter[3].Value = m["Operator"].ToString();
                CmdStr = new DataAccess.CommandStruct();
                CmdStr.CommandText = "pn_InsertShopSalesBatchMainTable";
                CmdStr.CommandType = CommandType.StoredProcedure;
                CmdStr.Parameters = parameter;
                list.Add(CmdStr);
            }
                       
            //保存销售明细表数据
            GoodsBusiness bGoods = new GoodsBusiness();
            string sizeFieldName;
            foreach (DataRow l in dsSales.Tables["SaleList"].Rows)
            {
                // The size column name is looked up through GoodsBusiness for every SaleList row
                // while the list is built, before any queued command has run.
                sizeFieldName = bGoods.GetSizeFieldName(l["Goods_No"].ToString(), l["Size"].ToString());                
                
                // Prices and quantity are passed as the row's raw values, while the other fields
                // are converted to strings first.
                parameter = new IDataParameter[10];
                parameter[0] = DB.AddParameter("@SaleListTable", DataAccess.DataType.Varchar);
                parameter[0].Value = sSaleListTable;
                parameter[1] = DB.AddParameter("@CheckDate", DataAccess.DataType.Varchar);
                parameter[1].Value = l["CheckDate"].ToString();
                parameter[2] = DB.AddParameter("@Customer_ID", DataAccess.DataType.Varchar);
                parameter[2].Value = l["Customer_ID"].ToString();
                parameter[3] = DB.AddParameter("@Goods_No", DataAccess.DataType.Varchar);
                parameter[3].Value = l["Goods_No"].ToString();
                parameter[4] = DB.AddParameter("@ColorID", DataAccess.DataType.Varchar);
                parameter[4].Value = l["ColorID"].ToString();
                parameter[5] = DB.AddParameter("@Long", DataAccess.DataType.Int);
                parameter[5].Value = l["Long"].ToString();
                parameter[6] = DB.AddParameter("@SizeFieldName", DataAccess.DataType.Varchar);
                parameter[6].Value = sizeFieldName;
                parameter[7] = DB.AddParameter("@DpPrice", DataAccess.DataType.Money);
                parameter[7].Value = l["DpPrice"];
                parameter[8] = DB.AddParameter("@DiscountPrice", DataAccess.DataType.Money);
                parameter[8].Value = l["DiscountPrice"];
                parameter[9] = DB.AddParameter("@Quantity", DataAccess.DataType.Int);
                parameter[9].Value = l["Quantity"];

                CmdStr = new DataAccess.CommandStruct();
                CmdStr.CommandText = "pn_InsertShopSalesBatchListTable";
                CmdStr.CommandType = CommandType.StoredProcedure;
                CmdStr.Parameters = parameter;
                list.Add(CmdStr);
            }

            //保存销售全部内容
            parameter = new IDataParameter[2];
            parameter[0] = DB.AddParameter("@MainTable", DataAccess.DataType.Varchar);
            parameter[0].Value = sMainTable;
            parameter[1] = DB.AddParameter("@SaleListTable", DataAccess.DataType.Varchar);
            parameter[1].Value = sSaleListTable;
            CmdStr = new DataAccess.CommandStruct();
            CmdStr.CommandText = "pn_SaveShopSalesBatch";
            CmdStr.CommandType = CommandType.StoredProcedure;
            CmdStr.Parameters = parameter;
            // The save command is added last so that it runs after both tables have been created
            // and filled.
            list.Add(CmdStr);

            // The logged text joins every queued procedure name with a leading comma, and
            // Substring(1) drops the first comma. list always holds at least the three fixed
            // commands, so it is never empty here.
            if (Dorvitec.Io.GlobalResource.IoLogDB)
            {
                string sList = "";
                foreach (DataAccess.CommandStruct _cmdStr in list)
                {
                    sList += "," + _cmdStr.CommandText;
                }
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(), "执行了多个存储过程" + sList.Substring(1) + "。");
            }
            DB.ExecuteTran(list);
            if (Dorvitec.Io.GlobalResource.IoLogBusinessMethod)
                Dorvitec.Io.IoLog.WriteLog(Dorvitec.Io.GlobalResource.IoLogFile, this.ToString(), "成功保存销售数据(批量)。");

            // True is returned whenever ExecuteTran returns; nothing in this method returns false.
            return true;
        }

    }

}
