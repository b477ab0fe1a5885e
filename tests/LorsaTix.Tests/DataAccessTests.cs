/*
 * Exercises Dorvitec.DB.DataAccess without a working database: parameter types, turning a
 * CommandStruct into a command, where the connection string comes from, and ManualConnection mode.
 * The last two tests only expect SqlException, which shows the business call got as far as the
 * server.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.DB;
using LorsaTix;
using Xunit;

namespace LorsaTix.Tests
{
    public class DataAccessTests
    {
        /// <summary>
        /// Builds a parameter of the given DataType and reads back the SqlDbType it was mapped to;
        /// the cast expects AddParameter to return a SqlParameter.
        /// </summary>
        private static SqlDbType TypeOf(DataAccess.DataType type)
        {
            return ((SqlParameter)new DataAccess().AddParameter("@p", type)).SqlDbType;
        }

        [Fact]
        public void EachNamingSchemeGivesItsSqlType()
        {
            // One name from each of the enum's naming schemes is checked against the SqlDbType it
            // must map to.
            Assert.Equal(SqlDbType.Char, TypeOf(DataAccess.DataType.adChar));
            Assert.Equal(SqlDbType.VarChar, TypeOf(DataAccess.DataType.varchar_type));
            Assert.Equal(SqlDbType.NVarChar, TypeOf(DataAccess.DataType.dtString));
            Assert.Equal(SqlDbType.Int, TypeOf(DataAccess.DataType.geInt));
            Assert.Equal(SqlDbType.Decimal, TypeOf(DataAccess.DataType.NUMBER));
            Assert.Equal(SqlDbType.Money, TypeOf(DataAccess.DataType.Currency));
            Assert.Equal(SqlDbType.DateTime, TypeOf(DataAccess.DataType.adDBTimeStamp));
            Assert.Equal(SqlDbType.Bit, TypeOf(DataAccess.DataType.Logic));
        }

        [Fact]
        public void CommandStructBecomesCommandWithItsParameters()
        {
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs;
            cs.CommandText = "pn_GetCompanyByUser";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = new IDataParameter[] { da.AddParameter("@userId", DataAccess.DataType.String),
                da.AddParameter("@billId", DataAccess.DataType.CHAR, 50, ParameterDirection.Output) };
            // A null value has to become DBNull.Value on the command, because ADO.NET treats a
            // parameter whose Value is null as not supplied.
            cs.Parameters[0].Value = null;

            // NewCommand gets no connection and no transaction here, so only the command's text,
            // type and parameters are checked.
            IDbCommand command = da.NewCommand(cs, null, null);

            Assert.Equal("pn_GetCompanyByUser", command.CommandText);
            Assert.Equal(CommandType.StoredProcedure, command.CommandType);
            Assert.Equal(2, command.Parameters.Count);
            Assert.Equal(DBNull.Value, ((IDataParameter)command.Parameters[0]).Value);
            Assert.Equal(50, ((SqlParameter)command.Parameters[1]).Size);
        }

        [Fact]
        public void ManualConnectionRunsOnTheCallersConnection()
        {
            DataAccess da = new DataAccess();
            // A connection of its own would fail on this string before reaching any server.
            da.ConnectionString = "not a connection string";
            Assert.Throws<ArgumentException>(() => da.ExecuteNonQuery("SELECT 1"));

            SqlConnection callers = new SqlConnection("Data Source=127.0.0.1,1433;Connect Timeout=2");
            // With ManualConnection on, DataAccess runs on the Connection it is given. The
            // SqlException, with nothing answering at that address within two seconds, shows it
            // tried that connection, and Assert.Same shows it neither replaced nor cleared it.
            da.ManualConnection = true;
            da.Connection = callers;
            Assert.Throws<SqlException>(() => da.ExecuteNonQuery("SELECT 1"));
            Assert.Same(callers, da.Connection);
        }

        [Fact]
        public void ConnectionStringComesFromConfigurationUnlessSet()
        {
            DataAccess da = new DataAccess();
            // The default comes from the "LorsaTix" entry of the test configuration; setting
            // ConnectionString overrides it for connections made afterwards.
            Assert.Equal(ConfigurationManager.ConnectionStrings["LorsaTix"].ConnectionString, da.ConnectionString);
            da.ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=Pt";
            Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=Pt", ((SqlConnection)da.NewConnection()).ConnectionString);
        }

        [Fact]
        public void DatabaseJobStopsWhereTheServerStarts()
        {
            Assert.Throws<SqlException>(() => new CompanyBusiness().GetCompanyListByUser("admin"));
        }

        [Fact]
        public void LoginWithAPasswordOutsideTheCodeTableReachesTheServer()
        {
            // The expected SqlException shows that VerifyUser went on to query the server for this
            // password rather than settling it locally.
            Assert.Throws<SqlException>(() => new UserBusiness().VerifyUser("admin", "密码1"));
        }
    }
}
