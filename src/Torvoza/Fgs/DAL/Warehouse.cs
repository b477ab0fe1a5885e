using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Warehouse { public static DataSet Find(DataSet condition) { throw new NotImplementedException(); } }
}
