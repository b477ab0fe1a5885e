using System;
using System.Data;
using Dorvitec.DB;
using Dorvitec.Io;

namespace Torvoza.Common.Dal
{
    public static class Commons
    {
        /// <summary>
        /// 取表数据: the given fields of a table, filtered by a condition the caller builds and escapes
        /// (such as "AND Customer_ID='x'"), appended as given after WHERE 1=1.
        /// </summary>
        public static DataSet GetTableData(string tableName, string fields, string condition)
        {
            return new DataAccess().ExecuteQueryDataSet(string.Format("SELECT {0} FROM [{1}] WHERE 1=1 {2}", fields, (tableName ?? string.Empty).Replace("]", "]]"), condition));
        }
    }

    /// <summary>
    /// 调试日志: one line per call in the IoLog file (appSettings IoLogFile); nothing when no file is set.
    /// </summary>
    public class Log
    {
        private static readonly Log instance = new Log();

        public static Log Instance { get { return instance; } }

        public void SaveLog(string title, string content)
        {
            IoLog.WriteLog(GlobalResource.IoLogFile, title, content);
        }
    }
}
