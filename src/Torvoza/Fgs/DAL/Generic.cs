using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Generic
    {
        public static string GetVerticalGoodsSizeCancelDetail(DataAccess da, string tableName, string goodsIdField, string colorIdField, string longField, bool flag) { throw new NotImplementedException(); }
        public static DataTable GetGoodsSizeCancelTable(Database db, DbConnection connection, string tableName, string field, bool flag) { throw new NotImplementedException(); }
        public static DataTable SelectTableDataByID(string tableName, string fields, string idField, string id) { throw new NotImplementedException(); }
        public static DataTable GetDataTable(string tableName, string idField, string id) { throw new NotImplementedException(); }
    }
}
