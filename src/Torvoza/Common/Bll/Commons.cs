/*
 * Forwards GetTableData unchanged to the data-layer Commons, which builds and runs the query text.
 */
using System;
using System.Data;

namespace Torvoza.Common.Bll
{
    public static class Commons
    {
        public static DataSet GetTableData(string tableName, string fields, string condition) { return Torvoza.Common.Dal.Commons.GetTableData(tableName, fields, condition); }
    }
}
