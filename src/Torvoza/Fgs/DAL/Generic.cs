using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Fgs.DAL
{
    public static class Generic
    {
        /// <summary>
        /// 货品取消尺码明细(竖排): the cancelled sizes (GoodsSizeCancel: Goods_No, ColorID, Long, Size) of the goods, colours
        /// and lengths in tableName, one row per size, copied into a new temporary table on da's connection; its name is
        /// returned. Every caller passes flag false.
        /// </summary>
        public static string GetVerticalGoodsSizeCancelDetail(DataAccess da, string tableName, string goodsIdField, string colorIdField, string longField, bool flag)
        {
            string result = Torvoza.Core.DatabaseService.NewTempTableName();
            da.ExecuteNonQuery(string.Format(
                "SELECT DISTINCT c.Goods_No, c.ColorID, c.Long, c.Size INTO [{0}] FROM GoodsSizeCancel c "
                + "WHERE EXISTS (SELECT 1 FROM [{1}] t WHERE t.[{2}] = c.Goods_No AND t.[{3}] = c.ColorID AND t.[{4}] = c.Long)",
                result, tableName, goodsIdField, colorIdField, longField));
            return result;
        }

        /// <summary>
        /// 货品取消尺码表: the GoodsSizeCancel rows of the goods whose numbers stand in goodsNoField of goodsTable, read on
        /// the caller's connection. Every caller passes flag false.
        /// </summary>
        public static DataTable GetGoodsSizeCancelTable(Database db, DbConnection connection, string goodsTable, string goodsNoField, bool flag)
        {
            DbCommand command = db.GetSqlStringCommand(string.Format(
                "SELECT c.Goods_No, c.ColorID, c.Long, c.Size FROM GoodsSizeCancel c "
                + "WHERE EXISTS (SELECT 1 FROM [{0}] t WHERE t.[{1}] = c.Goods_No) ORDER BY c.Goods_No, c.ColorID, c.Long, c.Size",
                goodsTable, goodsNoField));
            command.Connection = connection;
            DataTable table = new DataTable("GoodsSizeCancel");
            using (IDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table;
        }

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
