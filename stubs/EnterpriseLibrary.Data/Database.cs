// Stand-in for Microsoft Enterprise Library's Data Access Block (Microsoft.Practices.EnterpriseLibrary.Data),
// which no package registry here serves: a small working replacement, written from what LorsaTix calls.
// It does the real ADO.NET work through the provider factory it is given.
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// A database reached through one connection string. A call given a transaction runs on the transaction's
    /// connection; any other call opens a connection of its own and closes it when done.
    /// </summary>
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        protected Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public virtual DbConnection CreateConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public DbDataAdapter GetDataAdapter()
        {
            return factory.CreateDataAdapter();
        }

        public virtual DbCommand GetSqlStringCommand(string query)
        {
            return NewCommand(query, CommandType.Text);
        }

        public virtual DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return NewCommand(storedProcedureName, CommandType.StoredProcedure);
        }

        public virtual void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = NewParameter(name, dbType, ParameterDirection.Input);
            parameter.Value = value ?? System.DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public virtual void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            DbParameter parameter = NewParameter(name, dbType, ParameterDirection.Output);
            parameter.Size = size;
            command.Parameters.Add(parameter);
        }

        public virtual object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[ParameterName(name)].Value;
        }

        public virtual DataSet ExecuteDataSet(DbCommand command)
        {
            return ExecuteDataSet(command, null);
        }

        public virtual DataSet ExecuteDataSet(DbCommand command, DbTransaction transaction)
        {
            DataSet dataSet = new DataSet();
            Run(command, transaction, delegate
            {
                DbDataAdapter adapter = GetDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
            });
            return dataSet;
        }

        public virtual object ExecuteScalar(DbCommand command)
        {
            return ExecuteScalar(command, null);
        }

        public virtual object ExecuteScalar(DbCommand command, DbTransaction transaction)
        {
            object result = null;
            Run(command, transaction, delegate { result = command.ExecuteScalar(); });
            return result;
        }

        public virtual object ExecuteScalar(CommandType commandType, string commandText)
        {
            return ExecuteScalar(NewCommand(commandText, commandType));
        }

        public virtual int ExecuteNonQuery(DbCommand command)
        {
            return ExecuteNonQuery(command, null);
        }

        public virtual int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(NewCommand(commandText, commandType));
        }

        public virtual int ExecuteNonQuery(DbTransaction transaction, CommandType commandType, string commandText)
        {
            return ExecuteNonQuery(NewCommand(commandText, commandType), transaction);
        }

        /// <summary>
        /// This overload is private in this stub, unlike Enterprise Library, where
        /// ExecuteNonQuery(DbCommand, DbTransaction) is public. Here only the overload that takes
        /// command text and type accepts a caller's transaction.
        /// </summary>
        private int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            int result = 0;
            Run(command, transaction, delegate { result = command.ExecuteNonQuery(); });
            return result;
        }

        private DbCommand NewCommand(string text, CommandType type)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = text;
            command.CommandType = type;
            return command;
        }

        private DbParameter NewParameter(string name, DbType dbType, ParameterDirection direction)
        {
            DbParameter parameter = factory.CreateParameter();
            parameter.ParameterName = ParameterName(name);
            parameter.DbType = dbType;
            parameter.Direction = direction;
            return parameter;
        }

        /// <summary>SQL Server names parameters with a leading '@'; callers may leave it out.</summary>
        private static string ParameterName(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }

        private delegate void Work();

        private void Run(DbCommand command, DbTransaction transaction, Work work)
        {
            if (transaction != null)
            {
                command.Connection = transaction.Connection;
                command.Transaction = transaction;
                work();
                return;
            }
            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                try { work(); }
                finally { command.Connection = null; }
            }
        }
    }
}
