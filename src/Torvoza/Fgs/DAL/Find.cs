using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Find { public static bool GetValue(DataTable condition, string id, ref string value) { throw new NotImplementedException(); } }
}
