using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Commons { public static bool IsAllowUpdateBillDate(string user) { throw new NotImplementedException(); } }
}
