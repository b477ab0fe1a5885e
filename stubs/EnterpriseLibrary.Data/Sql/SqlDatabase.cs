// Stand-in for Enterprise Library's SQL Server database class (see Database.cs): System.Data.SqlClient does the work.
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
            : base(connectionString, SqlClientFactory.Instance)
        {
        }
    }
}
