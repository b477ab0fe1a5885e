/*
 * Loads one shop return bill as a single batch of three SELECTs. All three share the
 * @DealereturnID parameter, and the result is a three-table DataSet. The tables are renamed so
 * that callers can reach header, goods and detail rows by name rather than by position.
 */
using System;
using System.Data;
using System.Text;
using Dorvitec.DB;

namespace Torvoza.Fgs.DAL
{
    public static class ShopDealeReturn
    {
        /// <summary>
        /// 检索指定ID的店铺退货单: the bill's rows of Dealereturn, DealereturnGoods and DealereturnDetail (the
        /// detail joined to its goods rows by DealereturnGoodsID), in tables of those names.
        /// </summary>
        public static DataSet SelectByID(string billId)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { da.AddParameter("@DealereturnID", DataAccess.DataType.Varchar) };
            parameters[0].Value = billId;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT * FROM Dealereturn WHERE DealereturnID = @DealereturnID");
            sb.AppendLine("SELECT * FROM DealereturnGoods WHERE DealereturnID = @DealereturnID");
            sb.AppendLine("SELECT c.* FROM DealereturnDetail c");
            sb.AppendLine("     INNER JOIN DealereturnGoods b ON b.DealereturnGoodsID = c.DealereturnGoodsID");
            sb.AppendLine("WHERE b.DealereturnID = @DealereturnID");

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            DataSet ds = da.ExecuteQueryDataSet(cs);
            // The names depend on the batch order above: header first, goods second, detail third.
            // Reordering the SELECTs would put the wrong name on each table.
            ds.Tables[0].TableName = "Dealereturn";
            ds.Tables[1].TableName = "DealereturnGoods";
            ds.Tables[2].TableName = "DealereturnDetail";
            return ds;
        }
    }
}
