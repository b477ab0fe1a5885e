using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Stock
    {
        public static string ReCalcStockByCustomer(DataAccess da, string a, string customerId, string c, string goodsId, DateTime begin, DateTime end) { throw new NotImplementedException(); }
    }
}
