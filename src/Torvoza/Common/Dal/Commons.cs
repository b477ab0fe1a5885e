using System;
using System.Data;

namespace Torvoza.Common.Dal
{
    public static class Commons
    {
        public static DataSet GetTableData(string tableName, string fields, string condition) { throw new NotImplementedException(); }
    }

    public class Log
    {
        public static Log Instance { get { throw new NotImplementedException(); } }
        public void SaveLog(string title, string content) { throw new NotImplementedException(); }
    }
}
