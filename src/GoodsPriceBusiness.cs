/*
 * Reads goods prices. GetGoodsPrice runs one query that joins Goods with its optional PriceEx row
 * and copies each non-null price into a GoodsPrice. GetPurchasePrice asks pn_GetPurchasePrice for
 * one item's price on a purchase or purchase-return bill. Each call creates its own DataAccess.
 */
using System;
using System.Text;
using System.Data;
using Dorvitec.DB;
using LorsaTix.Base;

namespace LorsaTix
{
    /// <summary>
    /// 商品各价格取得
    /// </summary>
    public class GoodsPriceBusiness
    {
        /// <summary>
        /// 取得商品各价格
        /// </summary>
        /// <param name="goodsId">商品ID</param>
        /// <returns></returns>
        public GoodsPrice GetGoodsPrice(string goodsId)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] para = new IDataParameter[1];
            para[0] = da.AddParameter("@goodsId", DataAccess.DataType.SqlString);
            para[0].Value = goodsId;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT a.UnitPrice RetailPrice,a.BalancePrice,a.FuturesPrice");
            sb.AppendLine(",g.UnitPrice DpPrice,g.DpPrice2,g.DpPrice3,g.DpPrice4,g.DpPrice5,g.DpPrice6");
            // The LEFT JOIN keeps goods that have no PriceEx row; their retail, balance and
            // futures prices come back NULL and stay at the GoodsPrice defaults.
            sb.AppendLine("FROM Goods g  LEFT JOIN PriceEx a ON a.Goods_No=g.Goods_No");
            sb.AppendLine("WHERE g.Goods_No=@goodsId");
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sb.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = para;

            DataTable dt = da.ExecuteQueryDataTable(cs);
            // An unknown goods number returns null, so callers must check before use.
            if (dt == null || dt.Rows.Count <= 0)
                return null;

            GoodsPrice result = new GoodsPrice();
            // Only the first row is read; if several PriceEx rows share a Goods_No, the rest are
            // ignored.
            DataRow r = dt.Rows[0];
            object o = r["BalancePrice"];
            if (o != DBNull.Value)
                result.BalancePrice = (decimal)o;
            o = r["DpPrice"];
            if (o != DBNull.Value)
                result.DpPrice = (decimal)o;
            o = r["DpPrice2"];
            if (o != DBNull.Value)
                result.DpPrice2 = (decimal)o;
            o = r["DpPrice3"];
            if (o != DBNull.Value)
                result.DpPrice3 = (decimal)o;
            o = r["DpPrice4"];
            if (o != DBNull.Value)
                result.DpPrice4 = (decimal)o;
            o = r["DpPrice5"];
            if (o != DBNull.Value)
                result.DpPrice5 = (decimal)o;
            o = r["DpPrice6"];
            if (o != DBNull.Value)
                result.DpPrice6 = (decimal)o;

            o = r["RetailPrice"];
            if (o != DBNull.Value)
                result.RetailPrice = (decimal)o;
            o = r["FuturesPrice"];
            if (o != DBNull.Value)
                result.FuturesPrice = (decimal)o;

            return result;
        }

        /// <summary>
        /// 获取进货单/进退单商品价格
        /// </summary>
        /// <param name="purchase_id">进货/进退单ID</param>
        /// <param name="goods_no">商品编码</param>
        /// <param name="isReturn">是否为退单</param>
        /// <returns></returns>
        public decimal GetPurchasePrice(string purchase_id, string goods_no, bool isReturn)
        {
            DataAccess da = new DataAccess();

            IDataParameter[] para = new IDataParameter[3];

            para[0] = da.AddParameter("@purchase_id", DataAccess.DataType.SqlString);
            para[0].Value = purchase_id;
            para[1] = da.AddParameter("@goods_no", DataAccess.DataType.SqlString);
            para[1].Value = goods_no;
            para[2] = da.AddParameter("@IsReturn", DataAccess.DataType.SqlBit);
            // The flag is sent as 1 or 0 to the bit parameter.
            para[2].Value = isReturn ? 1 : 0;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetPurchasePrice";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = para;

            object o = da.ExecuteScalar(cs);
            // An SQL NULL result gives zero, so a price of zero cannot be told apart from a
            // missing one.
            if(o != DBNull.Value)
                return (decimal)o;
            return decimal.Zero;
        }
    }
}
