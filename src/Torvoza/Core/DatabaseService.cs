using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using Dorvitec.DB;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace Torvoza.Core
{
    /// <summary>
    /// 数据库服务: the system's database (connection string "LorsaTix", as DataAccess reads it) and the Pt
    /// database, both through the Enterprise Library data block, and the temporary tables that callers share
    /// across connections.
    /// </summary>
    public static class DatabaseService
    {
        public static Database NewDatabase()
        {
            return new SqlDatabase(new DataAccess().ConnectionString);
        }

        public static Database NewPtDatabase()
        {
            return new SqlDatabase(CommonService.GetPtConnectionString(GetConfigFileText()));
        }

        /// <summary>The text of the caller's configuration file.</summary>
        public static string GetConfigFileText()
        {
            return File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        }

        /// <summary>
        /// A new name for a global (##) temporary table: the callers' later commands run on connections of their
        /// own, which see a global table while the connection that made it is open.
        /// </summary>
        public static string NewTempTableName()
        {
            return "##" + Guid.NewGuid().ToString("N");
        }

        /// <summary>Runs a query on a connection of its own, with the tables' primary keys in the result.</summary>
        public static DataSet ExecuteDataSetWithKey(DbCommand command)
        {
            DataSet dataSet = new DataSet();
            using (SqlConnection connection = new SqlConnection(new DataAccess().ConnectionString))
            {
                command.Connection = connection;
                SqlDataAdapter adapter = new SqlDataAdapter((SqlCommand)command);
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.Fill(dataSet);
                command.Connection = null;
            }
            return dataSet;
        }

        public static string DataTableToSqlTmpTable(Database db, DbConnection connection, DataTable table)
        {
            return DataTableToSqlTmpTable(db, connection, null, table);
        }

        /// <summary>
        /// Copies a DataTable into a new global temporary table on the caller's open connection (in its
        /// transaction, when given) and returns the table's name.
        /// </summary>
        public static string DataTableToSqlTmpTable(Database db, DbConnection connection, DbTransaction transaction, DataTable table)
        {
            DataAccess dataAccess = new DataAccess();
            dataAccess.ManualConnection = true;
            dataAccess.Connection = connection;
            return dataAccess.DataTableToSqlTmpTable(NewTempTableName(), table, transaction);
        }
    }
}
