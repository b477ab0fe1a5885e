using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Customer { public static string GetCustomerMathod(string customerId) { throw new NotImplementedException(); } }
}
