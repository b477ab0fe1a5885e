/*
 * Returns the companies available to a user by running the pn_GetCompanyByUser stored procedure
 * with the user id as its only parameter; the DataSet from the data layer is passed back without
 * renaming or checks.
 */
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class CompanyBusiness
    {
        public DataSet GetCompanyListByUser(string userId)
        {
            DataAccess obj = new DataAccess();
            IDataParameter[] parameter = new IDataParameter[1];
            parameter[0] = obj.AddParameter("@userId", DataAccess.DataType.geString);
            parameter[0].Value = userId;

            DataAccess.CommandStruct cmd;
            cmd.CommandText = "pn_GetCompanyByUser";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameter;
            return obj.ExecuteQueryDataSet(cmd);
        }
    }
}
