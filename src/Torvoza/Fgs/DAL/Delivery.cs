using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Delivery
    {
        public enum DeliveryBillType { WarehouseOutBill, ShopReceiveBill, WarehouseTransferBill }
        public static void Post(string billId, string postedUser, DeliveryBillType type, DataAccess da, IDbTransaction trans) { throw new NotImplementedException(); }
    }
}
