using System;
using Dorvitec.DB;

namespace LorsaTix.SPromoEx
{
    public static class SPromoEx
    {
        public static bool CheckCustomer(DataAccess da, string sPromoId, string customerId) { throw new NotImplementedException(); }
        public static object GetPropValue(string sPromoId, string propName) { throw new NotImplementedException(); }
    }
}
