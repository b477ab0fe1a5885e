using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Delivery
    {
        /// <summary>
        /// 仓库出货单审核后转入的单据类型: Delivery.Type 1 gives WarehouseOutBill, 2 ShopReceiveBill (both 仓库出货; the
        /// caller copies them into a ShopTin under DeliveryCopyToShopTin), 3 WarehouseTransferBill (仓库调出; copied into a
        /// type 2 PuReceipt under DeliveryCopyToPuReceipt).
        /// </summary>
        public enum DeliveryBillType { WarehouseOutBill, ShopReceiveBill, WarehouseTransferBill }

        /// <summary>
        /// 仓库出货单过账: marks the Delivery posted and takes its quantities off the stock of its Warehouse_No,
        /// on the caller's connection and transaction. The copy into the receiving bill is left to the caller.
        /// </summary>
        /// <param name="billId">单据编号</param>
        /// <param name="postedUser">过账人</param>
        /// <param name="copyToBillType">审核后转入的单据类型，决定日志中的单据类型名称</param>
        /// <param name="da"></param>
        /// <param name="trans"></param>
        public static void Post(string billId, string postedUser, DeliveryBillType copyToBillType, DataAccess da, IDbTransaction trans)
        {
            string remark = "仓库出货";
            switch (copyToBillType)
            {
                case DeliveryBillType.WarehouseTransferBill:
                    remark = "仓库调出";
                    break;
                default:
                    remark = "仓库出货";
                    break;
            }

            LorsaTix.PostBillBusiness.Post(da, trans, billId, "Warehouse_No", "Delivery", "DeliveryGoods", "DeliveryDetail", "DeliveryID", "DeliveryGoodsID", postedUser, DateTime.Today, -1, 1, true, true, "智能分公司", remark);
        }
    }
}
