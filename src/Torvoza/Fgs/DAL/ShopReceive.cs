using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class ShopReceive { public static void Post(string billId, string postedUser) { throw new NotImplementedException(); } }
}
