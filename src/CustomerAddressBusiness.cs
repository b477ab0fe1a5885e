/*
 * Reads rows of the CustomerAddress table through Dorvitec's DataAccess. One method lists
 * addresses, optionally filtered by customer, and the other looks up a single address text by
 * customer and address id. Each call builds its own DataAccess and parameter array, so no state is
 * shared between calls.
 */
using System;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class CustomerAddressBusiness
    {

        #region 业务方法
        /// <summary>
        /// 获取指定客户的地址
        /// </summary>
        /// <param name="customerId">客户代码</param>
        /// <returns>客户地址数组</returns>
        public Base.CustomerAddress[] GetCustomerAddressList(string customerId)
        {
            // Starts as a zero-length array, so a query with no rows returns an empty array rather
            // than null.
            Base.CustomerAddress[] customerAddress = new Base.CustomerAddress[0];
            DataAccess dataAccess = new DataAccess();
            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "SELECT Customer_Id,AddressId,Address FROM CustomerAddress";
            command.CommandType = CommandType.Text;
            // A null or empty customerId leaves the WHERE clause off, so every row in
            // CustomerAddress is returned. A value such as "C001" appends the filter and binds it
            // as a Char parameter.
            if (!string.IsNullOrEmpty(customerId))
            {
                command.CommandText += " WHERE Customer_Id=@customerId";
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = dataAccess.AddParameter("@customerId", DataAccess.DataType.Char);
                parameters[0].Value = customerId;
                command.Parameters = parameters;
            }
            DataTable dataTable = dataAccess.ExecuteQueryDataTable(command);
            if (dataTable.Rows.Count >= 1)
            {
                customerAddress = new Base.CustomerAddress[dataTable.Rows.Count];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    customerAddress[i] = new Base.CustomerAddress();
                    // DataRow column lookup by name falls back to a case-insensitive match, so
                    // Customer_ID and AddressID find the selected Customer_Id and AddressId
                    // columns. DBNull cells become empty strings through ToString.
                    customerAddress[i].Customer_ID = dataTable.Rows[i]["Customer_ID"].ToString();
                    customerAddress[i].AddressID = dataTable.Rows[i]["AddressID"].ToString();
                    customerAddress[i].Address = dataTable.Rows[i]["Address"].ToString();
                }
            }
            return customerAddress;
        }

        public string GetCustomerAddressName(string customer_Id, string addressId)
        {
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = dataAccess.AddParameter("@customerId", DataAccess.DataType.Char);
            parameters[0].Value = customer_Id;
            parameters[1] = dataAccess.AddParameter("@addressId", DataAccess.DataType.Char);
            parameters[1].Value = addressId;

            DataAccess.CommandStruct command;
            command = new DataAccess.CommandStruct();
            command.CommandText = "SELECT Address FROM CustomerAddress WHERE Customer_Id=@customerId AND AddressId=@addressId";
            command.CommandType = CommandType.Text;
            command.Parameters = parameters;
            object obj = dataAccess.ExecuteScalar(command);
            // Returns null both when the scalar result is null and when the Address value is
            // DBNull, so callers only need to test for null.
            if (obj == null || obj == DBNull.Value)
                return null;
            else
                return obj.ToString();
        }
        #endregion

    }
}
