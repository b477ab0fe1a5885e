/*
 * Loads retail payment methods, either all of them or the set that applies to one customer. Both
 * methods check for a NoIntegral column and, where it is missing, add a constant 0 in its place,
 * so consumers always find that column. Both order default methods first, then those that return
 * change.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public class RetailPaymentBusiness
    {
        /// <summary>
        /// Get all RetailPayment rows
        /// </summary>
        /// <param name="timestamp">Not used</param>
        public DataSet GetRetailPaymentDataSetByTimestamp(Int64 timestamp)
        {
            bool hasColumn = new GenericBusiness().IsExistColumn("RetailPayment", "UpdateTimeStamp");
            bool hasNoIntegral = new GenericBusiness().IsExistColumn("RetailPayment", "NoIntegral");

            StringBuilder sql = new StringBuilder();
            if (hasNoIntegral)
                sql.AppendLine("SELECT * FROM RetailPayment");
            else
                sql.AppendLine("SELECT *,0 NoIntegral FROM RetailPayment");

            // Descending order puts rows with SetDefault set first and, among equals, rows with
            // ReturnChange set.
            sql.AppendLine("ORDER BY SetDefault DESC,ReturnChange DESC");
            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdRetailPayment = default(DataAccess.CommandStruct);
            
            cmdRetailPayment.CommandText = sql.ToString();
            cmdRetailPayment.CommandType = CommandType.Text;

            DataSet ds = obj.ExecuteQueryDataSet(cmdRetailPayment);
            if (ds == null)
                return null;

            ds.Tables[0].TableName = "RetailPayment";

            return ds;
        }

        /// <summary>
        /// 为客户生成的付款方式集
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <returns></returns>
        public static DataSet GetCustomerRetailPayment(string customer_ID)
        {
            bool hasNoIntegral = new GenericBusiness().IsExistColumn("RetailPayment", "NoIntegral");
            StringBuilder sql = new StringBuilder();
            if (hasNoIntegral)
                sql.AppendLine("SELECT a.* FROM RetailPayment a");
            else
                sql.AppendLine("SELECT a.*,0 NoIntegral FROM RetailPayment a");

            // A customer with any CustomerRetailPayment rows gets only the methods linked to it,
            // and a customer with none gets every method. For example, links to two payments
            // return those two rows, while no links return the whole table.
            sql.AppendLine("WHERE EXISTS(SELECT 0 FROM CustomerRetailPayment WHERE a.PaymentID=PaymentID AND Customer_ID=@Customer_ID) ");
            sql.AppendLine("     OR NOT EXISTS(SELECT 0 FROM CustomerRetailPayment WHERE Customer_ID=@Customer_ID)");
            sql.AppendLine("ORDER BY SetDefault DESC,ReturnChange DESC");

            DataAccess obj = new DataAccess();
            DataAccess.CommandStruct cmdDataSet;

            cmdDataSet.CommandText = sql.ToString();
            cmdDataSet.CommandType = CommandType.Text;
            cmdDataSet.Parameters = new IDataParameter[] { obj.AddParameter("@Customer_ID", DataAccess.DataType.geString) };
            cmdDataSet.Parameters[0].Value = customer_ID;

            DataSet dataSet = obj.ExecuteQueryDataSet(cmdDataSet);
            // The table is renamed so callers find it as RetailPayment, matching
            // GetRetailPaymentDataSetByTimestamp.
            dataSet.Tables[0].TableName = "RetailPayment";

            //新增的支付方式没有排序号时会显示在最前面，默认设置为【9999】
            for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
            {
                System.Data.DataRow dr = dataSet.Tables[0].Rows[i];
                // Rows are only touched when the result has a SortID column; otherwise the loop
                // leaves them as they are.
                if (dataSet.Tables[0].Columns.Contains("SortID"))
                    if (String.IsNullOrWhiteSpace(dr["SortID"].ToString()) || Torvoza.Core.ConvertService.ConvertToInt(dr["SortID"]) == 0)
                        dr["SortID"] = 9999;
            }

            return dataSet;
        }
    }
}
