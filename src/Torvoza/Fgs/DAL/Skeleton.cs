using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Warehouse { public static DataSet Find(DataSet condition) { throw new NotImplementedException(); } }
    public static class Commons { public static bool IsAllowUpdateBillDate(string user) { throw new NotImplementedException(); } }
    public static class Find { public static bool GetValue(DataTable condition, string id, ref string value) { throw new NotImplementedException(); } }
    public static class Customer { public static string GetCustomerMathod(string customerId) { throw new NotImplementedException(); } }
    public static class Delivery
    {
        public enum DeliveryBillType { WarehouseOutBill, ShopReceiveBill, WarehouseTransferBill }
        public static void Post(string billId, string postedUser, DeliveryBillType type, DataAccess da, IDbTransaction trans) { throw new NotImplementedException(); }
    }
    public static class ShopReceive { public static void Post(string billId, string postedUser) { throw new NotImplementedException(); } }
    public static class PuReceipt
    {
        public enum PuReceiptBillType { Pureceipt2, 店铺退货 }
        public static void Post(string billId, string postedUser, PuReceiptBillType type) { throw new NotImplementedException(); }
    }
    public static class Stock
    {
        public static string ReCalcStockByCustomer(DataAccess da, string a, string customerId, string c, string goodsId, DateTime begin, DateTime end) { throw new NotImplementedException(); }
    }
    public static class ShopDealeReturn { public static DataSet SelectByID(string billId) { throw new NotImplementedException(); } }
    public static class Generic
    {
        public static string GetVerticalGoodsSizeCancelDetail(DataAccess da, string tableName, string goodsIdField, string colorIdField, string longField, bool flag) { throw new NotImplementedException(); }
        public static DataTable GetGoodsSizeCancelTable(Database db, DbConnection connection, string tableName, string field, bool flag) { throw new NotImplementedException(); }
        public static DataTable SelectTableDataByID(string tableName, string fields, string idField, string id) { throw new NotImplementedException(); }
        public static DataTable GetDataTable(string tableName, string idField, string id) { throw new NotImplementedException(); }
    }
}
