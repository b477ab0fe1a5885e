using System;
using System.Data;
using Dorvitec.DB;

namespace Torvoza.Fgs.DAL
{
    public static class Customer
    {
        /// <summary>
        /// 取客户的经营方式 (Customer.Mathod, e.g. 自营, 专柜), trailing blanks trimmed; "" when the customer is
        /// not found or has none.
        /// </summary>
        public static string GetCustomerMathod(string customerId)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[] { da.AddParameter("@Customer_ID", DataAccess.DataType.AnsiString) };
            parameters[0].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "SELECT RTRIM(Mathod) FROM Customer WHERE Customer_ID = @Customer_ID";
            cs.CommandType = CommandType.Text;
            cs.Parameters = parameters;

            object mathod = da.ExecuteScalar(cs);
            if (mathod == null || mathod == DBNull.Value) return "";
            return mathod.ToString();
        }
    }
}
