using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class PuReceipt
    {
        public enum PuReceiptBillType { Pureceipt2, 店铺退货 }
        public static void Post(string billId, string postedUser, PuReceiptBillType type) { throw new NotImplementedException(); }
    }
}
