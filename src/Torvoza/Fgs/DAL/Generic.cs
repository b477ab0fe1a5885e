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
        public static DataTable GetGoodsSizeCancelTable(Database db, DbConnection connection, string goodsTable, string goodsNoField, bool flag) { throw new NotImplementedException(); }

        /// <summary>
        /// 按ID取表数据: the named columns (fields, separated by commas) of the rows of tableName whose idField is id.
        /// </summary>
        public static DataTable SelectTableDataByID(string tableName, string fields, string idField, string id)
        {
            string[] columns = fields.Split(',');
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = "[" + columns[i].Trim() + "]";
            }
            return SelectByID(string.Join(",", columns), tableName, idField, id);
        }

        /// <summary>
        /// 按ID取表数据: every column of the rows of tableName (a table or a view) whose idField is id.
        /// </summary>
        public static DataTable GetDataTable(string tableName, string idField, string id)
        {
            return SelectByID("*", tableName, idField, id);
        }

        private static DataTable SelectByID(string columns, string tableName, string idField, string id)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { da.AddParameter("@ID", DataAccess.DataType.AnsiString) };
            parameters[0].Value = id;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = string.Format("SELECT {0} FROM [{1}] WHERE [{2}] = @ID", columns, tableName, idField);
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            return da.ExecuteQueryDataTable(cs);
        }
    }
}
