/*
 * Works out the discount rate for a discount ticket and returns the ticket's details with that
 * rate. GetInfo picks the lookup by which identifier it was given. A ticket ID goes to the
 * three-argument GetDiscount; otherwise the manual number goes, with the goods table, to the
 * four-argument one. That one copies the goods into a temporary table on a dedicated connection so
 * the stored procedure can read them. Both lookups call pn_GetDiscountTicketDiscount and throw
 * when it returns no value.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Dorvitec.DB;

namespace LorsaTix
{
    public class DiscountTicketBusiness
    {
        /// <summary>
        /// 取得折扣券信息
        /// </summary>
        /// <param name="billID">折扣券券号</param>
        /// <param name="manualID">优惠券号</param>
        /// <param name="customerID">客户店号</param>
        /// <param name="date">日期</param>
        /// <param name="dtGoods">商品信息</param>
        /// <returns></returns>
        public DataTable GetInfo(string billID, string manualID, string customerID, DateTime date, DataTable dtGoods)
        {

            // The starting value of 1.0 is always replaced by one of the two lookups; if a lookup
            // throws, GetInfo throws before querying the ticket row.
            decimal discount = 1.0m;
            if (String.IsNullOrEmpty(billID))
            {
                discount = GetDiscount(manualID, customerID, date, dtGoods);
            }
            else
            {
                discount = GetDiscount(billID, customerID, date);
            }


            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT DiscountTicketID,DiscountByUnitPrice,Discount,PriceType FROM DiscountTicket");
            if (String.IsNullOrEmpty(billID))
            {
                sql.AppendFormat("WHERE Manual_ID=@Manual_ID");
            }
            else
            {
                sql.AppendFormat("WHERE DiscountTicketID=@DiscountTicketID");
            }


            DataAccess obj = new DataAccess();
            // Both parameters are sent every time, though the WHERE clause references only the one
            // matching the chosen branch.
            IDataParameter[] parameter = new IDataParameter[2];
            parameter[0] = obj.AddParameter("@DiscountTicketID", DataAccess.DataType.geString);
            parameter[0].Value = billID;
            parameter[1] = obj.AddParameter("@Manual_ID", DataAccess.DataType.geString);
            parameter[1].Value = manualID;

            DataAccess.CommandStruct cmdSql;
            cmdSql.CommandText = sql.ToString();
            cmdSql.CommandType = CommandType.Text;
            cmdSql.Parameters = parameter;

            DataTable dtInfo = obj.ExecuteQueryDataTable(cmdSql);

            // The stored Discount of the first matching row is overwritten with the computed rate,
            // so callers see the rate for this customer, date and goods rather than the ticket's
            // stored value. An empty result is returned untouched.
            if (dtInfo.Rows.Count >= 1)
            {
                dtInfo.Rows[0]["Discount"] = discount;
            }

            return dtInfo;
        }

        #region 根据优惠券号和客户店号取得折扣信息

        /// <summary>
        /// 根据优惠券号取得折扣信息
        /// </summary>
        /// <param name="discountTicketManual_ID">优惠券号</param>
        /// <param name="customer_Id">客户店号,为空时参加促销门店折扣,不为空时参加促销门店折扣及促销门店组折扣</param>
        /// <param name="date">日期</param>
        /// <param name="dtGoods">商品信息</param>
        /// <returns></returns>
        public decimal GetDiscount(string discountTicketManual_ID, string customer_Id, DateTime date, DataTable dtGoods)
        {
            DataAccess obj = null;
            try
            {
                obj = new DataAccess();
                // ManualConnection keeps one open connection across the calls, so the temporary
                // table created next is still visible to the stored procedure in the same session.
                obj.ManualConnection = true;
                obj.Connection = obj.NewConnection();
                obj.Open();

                // The goods rows are written into a temporary table, and only its name is passed
                // to the procedure, as the string @GoodsTable.
                string goodsTable = obj.DataTableToSqlTmpTable(String.Empty, dtGoods);

                IDataParameter[] parameter = new IDataParameter[4];
                parameter[0] = obj.AddParameter("@DiscountTicketManual_ID", DataAccess.DataType.geString);
                parameter[0].Value = discountTicketManual_ID;
                parameter[1] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
                parameter[1].Value = customer_Id;
                parameter[2] = obj.AddParameter("@CheckDate", DataAccess.DataType.geDateTime);
                parameter[2].Value = date;
                parameter[3] = obj.AddParameter("@GoodsTable", DataAccess.DataType.geString);
                parameter[3].Value = goodsTable;

                DataAccess.CommandStruct cmd;
                cmd.CommandText = "pn_GetDiscountTicketDiscount";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters = parameter;
                object val = obj.ExecuteScalar(cmd);

                if (val == DBNull.Value || val == null)
                {
                    throw new Exception("符合条件的电子扣券不存在!");
                }

                // The unboxing cast requires the procedure to return a decimal or numeric value.
                return (decimal)val;
            }
            catch (SqlException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Closing the session also drops the temporary goods table.
                if (obj != null) obj.Close();
            }
        }

        /// <summary>
        /// 根据优惠券号取得折扣信息
        /// </summary>
        /// <param name="discountTicketId">电子扣券ID</param>
        /// <param name="customer_Id">客户店号,为空时参加促销门店折扣,不为空时参加促销门店折扣及促销门店组折扣</param>
        /// <param name="date">日期</param>
        /// <returns></returns>
        public decimal GetDiscount(string discountTicketId, string customer_Id, DateTime date)
        {

            // Same procedure keyed by ticket ID, without a goods table and with the data layer's
            // default connection handling.
            DataAccess obj = new DataAccess();
            IDataParameter[] parameter = new IDataParameter[3];
            parameter[0] = obj.AddParameter("@DiscountTicketID", DataAccess.DataType.geString);
            parameter[0].Value = discountTicketId;
            parameter[1] = obj.AddParameter("@Customer_ID", DataAccess.DataType.geString);
            parameter[1].Value = customer_Id;
            parameter[2] = obj.AddParameter("@CheckDate", DataAccess.DataType.geDateTime);
            parameter[2].Value = date;

            DataAccess.CommandStruct cmd;
            cmd.CommandText = "pn_GetDiscountTicketDiscount";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters = parameter;
            object val = obj.ExecuteScalar(cmd);

            if (val == DBNull.Value || val == null)
            {
                throw new Exception("符合条件的折扣券不存在!");
            }

            return (decimal)val;
        }
        #endregion
    }
}
