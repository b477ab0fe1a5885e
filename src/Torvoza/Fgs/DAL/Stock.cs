using System;
using System.Data;
using Dorvitec.DB;

namespace Torvoza.Fgs.DAL
{
    public static class Stock
    {
        /// <summary>
        /// 重新计算客户的库存: p_ReCalcStockByCustomer writes the stock of the customer (or of the customers in
        /// customerTable) for the goods (or the goods in goodsTable) between the two dates into a new temporary
        /// table, on da's connection.
        /// </summary>
        /// <param name="da">数据访问（临时表在其连接上使用）</param>
        /// <param name="customerTable">客户临时表（默认为空）</param>
        /// <param name="customerId">客户编号</param>
        /// <param name="goodsTable">商品临时表（默认为空）</param>
        /// <param name="goodsNo">指定款号</param>
        /// <param name="startDate">起始日期（DateTime.MinValue 为 1900-01-01）</param>
        /// <param name="endDate">截至日期</param>
        /// <returns>处理后的临时表名</returns>
        public static string ReCalcStockByCustomer(DataAccess da, string customerTable, string customerId, string goodsTable, string goodsNo, DateTime startDate, DateTime endDate)
        {
            string dataTable = Torvoza.Core.DatabaseService.NewTempTableName();

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            cmd.CommandText = "p_ReCalcStockByCustomer";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = new IDataParameter[7];
            cmd.Parameters[0] = da.AddParameter("@Customer_ID", DataAccess.DataType.Text);
            cmd.Parameters[0].Value = customerId;
            cmd.Parameters[1] = da.AddParameter("@CustomerTable", DataAccess.DataType.Text);
            cmd.Parameters[1].Value = customerTable;
            cmd.Parameters[2] = da.AddParameter("@Goods_No", DataAccess.DataType.Text);
            cmd.Parameters[2].Value = goodsNo;
            cmd.Parameters[3] = da.AddParameter("@GoodsTable", DataAccess.DataType.Text);
            cmd.Parameters[3].Value = goodsTable;
            cmd.Parameters[4] = da.AddParameter("@StartDate", DataAccess.DataType.Text);
            cmd.Parameters[4].Value = startDate == DateTime.MinValue ? "1900-01-01" : startDate.ToString("yyyy-MM-dd");
            cmd.Parameters[5] = da.AddParameter("@EndDate", DataAccess.DataType.Text);
            cmd.Parameters[5].Value = endDate.ToString("yyyy-MM-dd");
            cmd.Parameters[6] = da.AddParameter("@DataTable", DataAccess.DataType.Text);
            cmd.Parameters[6].Value = dataTable;
            da.ExecuteNonQuery(cmd);

            return dataTable;
        }
    }
}
