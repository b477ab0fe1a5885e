using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class ShopDealeReturn { public static DataSet SelectByID(string billId) { throw new NotImplementedException(); } }
}
