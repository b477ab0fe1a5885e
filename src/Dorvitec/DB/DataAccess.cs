/*
 * Wraps SQL Server access behind a small command record. Callers fill a CommandStruct with text,
 * type and parameters made by AddParameter, and the Execute methods turn it into a SqlCommand
 * through NewCommand and run it through Run, which picks between the shared Connection and one
 * opened and closed for that call. ExecuteTran runs a list of such records in one transaction.
 * DataTableToSqlTmpTable builds a CREATE TABLE from a DataTable's columns and bulk-copies its rows
 * into it. The only state is the optional connection string and the Connection field, which every
 * call on one object shares.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Dorvitec.DB
{
    /// <summary>
    /// 数据访问类: runs commands on SQL Server through System.Data.SqlClient.
    /// The connection string is the caller's configuration entry &lt;connectionStrings&gt;/"LorsaTix";
    /// ConnectionString replaces it for one object.
    /// With ManualConnection false every call opens and closes a connection of its own; with it true
    /// every call runs on Connection (opened on first use when the caller has not), which stays open for
    /// the caller's transactions and temporary tables until the caller closes it.
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// 参数类型. The callers name the SQL types in several schemes; each name has the value of its SqlDbType.
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// Many names share one value, so casting a DataType to SqlDbType is exact, but
            /// Enum.ToString on such a value may give any of its names; for example DataType.Var
            /// equals DataType.VARCHAR.
            /// </summary>
            String = SqlDbType.NVarChar, AnsiString = SqlDbType.VarChar, Char = SqlDbType.Char, CHAR = SqlDbType.Char,
            _char = SqlDbType.Char, adChar = SqlDbType.Char, VarChar = SqlDbType.VarChar, Varchar = SqlDbType.VarChar,
            VARCHAR = SqlDbType.VarChar, varchar = SqlDbType.VarChar, Var = SqlDbType.VarChar, varchar_type = SqlDbType.VarChar,
            VarcharType = SqlDbType.VarChar, NVarChar = SqlDbType.NVarChar, Nvarchar = SqlDbType.NVarChar,
            ADNVARCHAR = SqlDbType.NVarChar, dtString = SqlDbType.NVarChar, ddtString = SqlDbType.NVarChar,
            geString = SqlDbType.NVarChar, ftString = SqlDbType.NVarChar, StringType = SqlDbType.NVarChar,
            DT_String = SqlDbType.NVarChar, SqlString = SqlDbType.NVarChar, Text = SqlDbType.Text, TEXT = SqlDbType.Text,
            NText = SqlDbType.NText,
            Int = SqlDbType.Int, INT = SqlDbType.Int, Int32 = SqlDbType.Int, Integer = SqlDbType.Int, adInteger = SqlDbType.Int,
            dtInteger = SqlDbType.Int, ddtInt = SqlDbType.Int, geInt = SqlDbType.Int, int_type = SqlDbType.Int,
            IntType = SqlDbType.Int, IntegerType = SqlDbType.Int, DT_Int32 = SqlDbType.Int,
            Decimal = SqlDbType.Decimal, DECIMAL = SqlDbType.Decimal, adDecimal = SqlDbType.Decimal, DT_Decimal = SqlDbType.Decimal,
            Numeric = SqlDbType.Decimal, NumericType = SqlDbType.Decimal, NUMBER = SqlDbType.Decimal, Number = SqlDbType.Decimal,
            Money = SqlDbType.Money, Currency = SqlDbType.Money, money_type = SqlDbType.Money, ddtMoney = SqlDbType.Money,
            dtCurrency = SqlDbType.Money, Double = SqlDbType.Float, Float = SqlDbType.Float,
            DateTime = SqlDbType.DateTime, DATETIME = SqlDbType.DateTime, adDBTimeStamp = SqlDbType.DateTime,
            dtDateTime = SqlDbType.DateTime, geDateTime = SqlDbType.DateTime, ddtDate = SqlDbType.DateTime,
            datetime_type = SqlDbType.DateTime, DatetimeType = SqlDbType.DateTime, DateTimeType = SqlDbType.DateTime,
            DT_DateTime = SqlDbType.DateTime, SmallDateTime = SqlDbType.SmallDateTime, Date = SqlDbType.Date,
            Bit = SqlDbType.Bit, bit = SqlDbType.Bit, SqlBit = SqlDbType.Bit, Boolean = SqlDbType.Bit, Logic = SqlDbType.Bit
        }

        /// <summary>
        /// 命令结构: a struct with public fields, so a local declared without new is assigned field by field.
        /// </summary>
        public struct CommandStruct
        {
            public string CommandText;
            public CommandType CommandType;
            /// <summary>
            /// May be null, and NewCommand skips null entries; each parameter object is moved into
            /// a command for one call and detached again afterwards.
            /// </summary>
            public IDataParameter[] Parameters;
        }

        /// <summary>
        /// Null means the configuration entry is read again on every get.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Every call on this object shares it; it stays null until Open or the Connection setter
        /// supplies one.
        /// </summary>
        private IDbConnection connection;

        /// <summary>
        /// Each call reads this before opening, so it decides who closes. A call made while it is
        /// false closes Connection, even one the caller opened.
        /// </summary>
        public bool ManualConnection { get; set; }

        public string ConnectionString
        {
            get
            {
                // A value given through the setter wins; setting null goes back to the
                // configuration entry.
                if (connectionString != null) return connectionString;
                ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["LorsaTix"];
                if (setting == null)
                    throw new ConfigurationErrorsException("The configuration file has no connection string named \"LorsaTix\".");
                return setting.ConnectionString;
            }
            set { connectionString = value; }
        }

        public IDbConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        public IDbConnection NewConnection()
        {
            // The connection is unopened and is not stored in Connection, so the caller owns it.
            return new SqlConnection(ConnectionString);
        }

        public void Open()
        {
            // Reuses the stored connection and reopens it after Close, so one object keeps one
            // connection object across calls.
            if (connection == null) connection = NewConnection();
            if (connection.State != ConnectionState.Open) connection.Open();
        }

        public void Close()
        {
            // Closes the connection but keeps the object, so a later Open reopens the same one; a
            // second Close, or a Close before any Open, does nothing.
            if (connection != null && connection.State != ConnectionState.Closed) connection.Close();
        }

        public IDbDataParameter AddParameter(string name, DataType type)
        {
            // Only creates the parameter; it is attached to no command. The enum value is cast
            // straight to SqlDbType, so DataType.Var becomes SqlDbType.VarChar.
            return new SqlParameter(name, (SqlDbType)type);
        }

        public IDbDataParameter AddParameter(string name, DataType type, int size)
        {
            return new SqlParameter(name, (SqlDbType)type, size);
        }

        public IDbDataParameter AddParameter(string name, DataType type, int size, ParameterDirection direction)
        {
            // The direction is needed for output parameters, whose value the caller reads from
            // this same object after the call.
            IDbDataParameter parameter = AddParameter(name, type, size);
            parameter.Direction = direction;
            return parameter;
        }

        public IDbCommand NewCommand(CommandStruct command, IDbConnection connection, IDbTransaction transaction)
        {
            IDbCommand result = NewCommand(command.CommandText, connection, transaction);
            result.CommandType = command.CommandType;
            if (command.Parameters != null)
            {
                foreach (IDataParameter parameter in command.Parameters)
                {
                    // Null slots are skipped, so a caller may size the array larger than it fills.
                    if (parameter == null) continue;
                    // SqlClient treats a null Value as a parameter not supplied, so input values
                    // left null are sent as SQL NULL instead. Output and return-value parameters
                    // keep null because the server fills them.
                    if (parameter.Value == null && parameter.Direction != ParameterDirection.Output && parameter.Direction != ParameterDirection.ReturnValue)
                        parameter.Value = DBNull.Value;
                    result.Parameters.Add(parameter);
                }
            }
            return result;
        }

        public IDbCommand NewCommand(string sql, IDbConnection connection, IDbTransaction transaction)
        {
            // The casts require SqlClient objects. A null connection or transaction passes through
            // and leaves the command without one.
            SqlCommand command = new SqlCommand(sql, (SqlConnection)connection);
            command.Transaction = (SqlTransaction)transaction;
            return command;
        }

        public IDataAdapter NewDataAdapater(string sql, IDbConnection connection)
        {
            return new SqlDataAdapter(sql, (SqlConnection)connection);
        }

        public IDataAdapter NewDataAdapater(IDbCommand command)
        {
            return new SqlDataAdapter((SqlCommand)command);
        }

        public int ExecuteNonQuery(CommandStruct command)
        {
            // Run handles opening, detaching the parameters and closing; the delegate only
            // executes the command.
            return Run(command, delegate(IDbCommand cmd) { return cmd.ExecuteNonQuery(); });
        }

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(TextCommand(sql));
        }

        public object ExecuteScalar(CommandStruct command)
        {
            return Run(command, delegate(IDbCommand cmd) { return cmd.ExecuteScalar(); });
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(TextCommand(sql));
        }

        public DataSet ExecuteQueryDataSet(CommandStruct command)
        {
            return Run(command, delegate(IDbCommand cmd)
            {
                DataSet dataSet = new DataSet();
                // The connection is already open here, so Fill leaves it open. Each result set
                // becomes its own table, named Table, Table1 and so on.
                new SqlDataAdapter((SqlCommand)cmd).Fill(dataSet);
                return dataSet;
            });
        }

        public DataSet ExecuteQueryDataSet(string sql)
        {
            return ExecuteQueryDataSet(TextCommand(sql));
        }

        public DataTable ExecuteQueryDataTable(CommandStruct command)
        {
            DataSet dataSet = ExecuteQueryDataSet(command);
            // Returns null instead of throwing when the command returns no result set, such as a
            // plain UPDATE.
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
        }

        public DataTable ExecuteQueryDataTable(string sql)
        {
            return ExecuteQueryDataTable(TextCommand(sql));
        }

        /// <summary>
        /// 事务执行: runs every CommandStruct of the list in one transaction; a failure rolls all of them back.
        /// </summary>
        public void ExecuteTran(ArrayList commands)
        {
            // Read before Open, so that a connection this call opens is also closed by it.
            bool own = !ManualConnection;
            Open();
            IDbTransaction transaction = connection.BeginTransaction();
            try
            {
                // Each element is unboxed as a CommandStruct, and an element of another type
                // throws inside the try, which rolls back what already ran. An empty list commits
                // an empty transaction.
                foreach (CommandStruct command in commands)
                {
                    IDbCommand cmd = NewCommand(command, connection, transaction);
                    // Parameters are cleared after every command, even one that fails, so the same
                    // parameter objects can go into a later command.
                    try { cmd.ExecuteNonQuery(); }
                    finally { cmd.Parameters.Clear(); }
                }
                transaction.Commit();
            }
            catch
            {
                // Undoes every command already run, then rethrows the original error.
                transaction.Rollback();
                throw;
            }
            finally
            {
                if (own) Close();
            }
        }

        /// <summary>
        /// 生成临时表: creates a table with the DataTable's columns (a ## global temporary table when tableName is
        /// empty), copies its rows into it and returns the table's name.
        /// </summary>
        public string DataTableToSqlTmpTable(string tableName, DataTable table)
        {
            return DataTableToSqlTmpTable(tableName, table, null);
        }

        internal string DataTableToSqlTmpTable(string tableName, DataTable table, IDbTransaction transaction)
        {
            // An empty name gives "##" plus the 32 hex digits of a new Guid, 34 characters in all.
            if (string.IsNullOrEmpty(tableName)) tableName = "##" + Guid.NewGuid().ToString("N");
            bool own = !ManualConnection;
            Open();
            try
            {
                // The CREATE runs in the given transaction, or in none when it is null, and the
                // bulk copy below joins the same transaction.
                NewCommand(CreateTableSql(tableName, table), connection, transaction).ExecuteNonQuery();
                using (SqlBulkCopy copy = new SqlBulkCopy((SqlConnection)connection, SqlBulkCopyOptions.Default, (SqlTransaction)transaction))
                {
                    copy.DestinationTableName = "[" + tableName + "]";
                    foreach (DataColumn column in table.Columns)
                        copy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                    copy.WriteToServer(table);
                }
            }
            finally
            {
                if (own) Close();
            }
            return tableName;
        }

        /// <summary>
        /// The CREATE TABLE statement for a DataTable's columns: each column takes the SQL type of its .NET type,
        /// strings with the database's collation so that they join with its tables.
        /// </summary>
        private static string CreateTableSql(string tableName, DataTable table)
        {
            StringBuilder sql = new StringBuilder();
            // Doubling each ] keeps a name that contains ] inside its brackets, so a]b becomes
            // [a]]b].
            sql.AppendFormat("CREATE TABLE [{0}] (", tableName.Replace("]", "]]"));
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                if (i > 0) sql.Append(", ");
                // Every column is nullable, so DBNull cells copy too. Columns Id (Int32) and Name
                // (String, MaxLength 20) give CREATE TABLE [T] ([Id] INT NULL, [Name] NVARCHAR(20)
                // COLLATE DATABASE_DEFAULT NULL).
                sql.AppendFormat("[{0}] {1} NULL", column.ColumnName.Replace("]", "]]"), SqlTypeOf(column));
            }
            sql.Append(")");
            return sql.ToString();
        }

        private static string SqlTypeOf(DataColumn column)
        {
            // Types whose TypeCode is Object, such as Guid and byte[], fall past the switch to the
            // checks below.
            switch (Type.GetTypeCode(column.DataType))
            {
                case TypeCode.Boolean: return "BIT";
                case TypeCode.Byte: return "TINYINT";
                case TypeCode.Int16: return "SMALLINT";
                case TypeCode.Int32: return "INT";
                case TypeCode.Int64: return "BIGINT";
                // Holds up to 20 digits before the decimal point and 8 after.
                case TypeCode.Decimal: return "DECIMAL(28,8)";
                case TypeCode.Single:
                case TypeCode.Double: return "FLOAT";
                case TypeCode.DateTime: return "DATETIME";
                case TypeCode.String:
                case TypeCode.Char:
                    // MaxLength is -1 when no limit is set, which gives NVARCHAR(MAX), as does any
                    // limit over 4000; MaxLength 50 gives NVARCHAR(50).
                    return (column.MaxLength > 0 && column.MaxLength <= 4000 ? "NVARCHAR(" + column.MaxLength + ")" : "NVARCHAR(MAX)")
                        + " COLLATE DATABASE_DEFAULT";
            }
            if (column.DataType == typeof(Guid)) return "UNIQUEIDENTIFIER";
            if (column.DataType == typeof(byte[])) return "VARBINARY(MAX)";
            // Any other type, such as UInt32 or TimeSpan, becomes SQL_VARIANT.
            return "SQL_VARIANT";
        }

        private static CommandStruct TextCommand(string sql)
        {
            // Parameters stay null, so NewCommand adds none.
            CommandStruct command = new CommandStruct();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;
            return command;
        }

        private delegate T Work<T>(IDbCommand command);

        /// <summary>
        /// Runs one command on Connection (manual mode) or on a connection of its own, and hands its parameters
        /// back, so that the caller can read output values and use them again.
        /// </summary>
        private T Run<T>(CommandStruct command, Work<T> work)
        {
            bool own = !ManualConnection;
            Open();
            IDbCommand cmd = NewCommand(command, connection, null);
            try
            {
                return work(cmd);
            }
            finally
            {
                // Clearing in finally detaches the parameters even when the command fails; output
                // values stay on the parameter objects for the caller to read.
                cmd.Parameters.Clear();
                if (own) Close();
            }
        }
    }
}
