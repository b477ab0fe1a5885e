/*
 * Reads VIP card data from a SQL Server database: discount rates, balances, points, consumption
 * records, birthdays and card-holder records. Each public method builds its own DataAccess object.
 * All methods except GetUserDiscount and the two existence checks switch that object to a second
 * connection string when the UsingPtDatabase app setting is exactly "true". Simple lookups pass
 * typed parameters to a stored procedure or a short query, then turn a scalar, an output parameter
 * or the first row into a decimal or bool, giving 0 or false on empty or null results. The
 * DataTable overload of GetVipInfo does the most work. It gathers matching cards into a uniquely
 * named global temp table, has stored procedures write points and balances into further temp
 * tables, and joins them all with store, staff and photo tables on one held connection.
 */
using System;
using System.Text;
using System.Data;
using System.Configuration;
using System.Collections.Generic;

using Dorvitec.DB;
using Torvoza.Core;
using LorsaTix;

namespace LorsaTix
{
    /// <summary>
    /// The class has no fields, so calls share no state and an instance can be created per use.
    /// Each method opens its own DataAccess, and the private EscapeSqlLiteral helper is used only
    /// by the filtered GetVipInfo.
    /// </summary>
    public class VipBusiness
    {
        /// <summary>
        /// 根据用户编号，获得该用户的折扣率
        /// </summary>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public decimal GetUserDiscount(string userNo)
        {
            // This lookup makes no UsingPtDatabase check, so the query always runs on the
            // connection DataAccess uses by default.
            DataAccess da = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = da.AddParameter("@userNo", DataAccess.DataType.Char);
            parameters[0].Value = userNo;
            // The output @discount gets a size of 50 so the rate comes back as text; it is parsed
            // into a decimal after the command runs.
            parameters[1] = da.AddParameter("@discount", DataAccess.DataType.Char, 50);
            parameters[1].Direction = ParameterDirection.Output;
            // The SELECT assigns Rebate into the output variable instead of returning a row, which
            // is why ExecuteNonQuery is enough. RIGHT is bracketed because it is also a T-SQL
            // function name. If no row matches userNo, the variable is never assigned and comes
            // back as DBNull.
            cs.CommandText = "SELECT @discount=Rebate FROM [RIGHT] WHERE userNo=@userNo";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.Text;
            da.ExecuteNonQuery(cs);
            decimal discount = 0;
            // A DBNull result and text that is not a number both end as 0, because TryParse sets
            // its out value to zero on failure. For example, an output of "0.85" yields 0.85m,
            // while an empty or non-numeric string yields 0. Parsing follows the current culture's
            // decimal separator.
            if (parameters[1].Value != DBNull.Value)
                decimal.TryParse(parameters[1].Value.ToString(), out discount);
            return discount;
        }

        /// <summary>
        /// 通过VIP卡卡号，获取该卡的折扣率
        /// </summary>
        /// <param name="customer_id"></param>
        /// <param name="vip"></param>
        /// <param name="goods_no"></param>
        /// <param name="colorid"></param>
        /// <param name="glong"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public decimal GetVipDiscount(string customer_id, string vip, string goods_no, string colorid, string glong, string size)
        {
            DataAccess da = new DataAccess();
            // The comparison is exact and case-sensitive, so "True" or a missing key keeps the
            // default connection. On a match, the connection string is rebuilt from the
            // configuration file text; the same block is repeated in the methods below.
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            // There are seven slots: six inputs (customer_id, vip, goods_no, colorid, glong, size)
            // plus the output @discount at index 6. The index read after execution must match the
            // slot where the output was placed.
            IDataParameter[] parameters = new IDataParameter[7];
            parameters[0] = da.AddParameter("@customer_id", DataAccess.DataType.Char);
            parameters[0].Value = customer_id;
            parameters[1] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[1].Value = vip;
            parameters[2] = da.AddParameter("@goods_no", DataAccess.DataType.Char);
            parameters[2].Value = goods_no;
            parameters[3] = da.AddParameter("@colorid", DataAccess.DataType.Char);
            parameters[3].Value = colorid;
            parameters[4] = da.AddParameter("@glong", DataAccess.DataType.Char);
            parameters[4].Value = glong;
            parameters[5] = da.AddParameter("@size", DataAccess.DataType.Char);
            parameters[5].Value = size;
            parameters[6] = da.AddParameter("@discount", DataAccess.DataType.Char, 50);
            parameters[6].Direction = ParameterDirection.Output;
            cs.CommandText = "pn_GetVipDiscount";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            // pn_GetVipDiscount hands back its result only through @discount; no rows are read.
            da.ExecuteNonQuery(cs);
            decimal discount = 0;
            // The conversion is the same as in GetUserDiscount: DBNull or non-numeric text gives
            // 0.
            if (parameters[6].Value != DBNull.Value)
                decimal.TryParse(parameters[6].Value.ToString(), out discount);
            return discount;
        }
        /// <summary>
        /// 通过VIP卡卡号，获取该卡的折扣率
        /// </summary>
        /// <param name="useVipSystem"></param>
        /// <param name="customer_id"></param>
        /// <param name="vip"></param>
        /// <param name="goods_no"></param>
        /// <param name="colorid"></param>
        /// <param name="glong"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public decimal GetVipDiscount(bool useVipSystem, string customer_id, string vip, string goods_no, string colorid, string glong, string size)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[8];
            parameters[0] = da.AddParameter("@customer_id", DataAccess.DataType.Char);
            parameters[0].Value = customer_id;
            parameters[1] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[1].Value = vip;
            parameters[2] = da.AddParameter("@goods_no", DataAccess.DataType.Char);
            parameters[2].Value = goods_no;
            parameters[3] = da.AddParameter("@colorid", DataAccess.DataType.Char);
            parameters[3].Value = colorid;
            parameters[4] = da.AddParameter("@glong", DataAccess.DataType.Char);
            parameters[4].Value = glong;
            parameters[5] = da.AddParameter("@size", DataAccess.DataType.Char);
            parameters[5].Value = size;
            parameters[6] = da.AddParameter("@discount", DataAccess.DataType.Char, 50);
            parameters[6].Direction = ParameterDirection.Output;
            // This is the only difference from the six-item overload. The flag goes as 1 or 0
            // through a Logic-typed parameter, so pn_GetVipDiscount has to declare @useVipSystem,
            // while the shorter overload calls the same procedure without it.
            parameters[7] = da.AddParameter("@useVipSystem", DataAccess.DataType.Logic);
            parameters[7].Value = useVipSystem == true ? 1 : 0;
            cs.CommandText = "pn_GetVipDiscount";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            da.ExecuteNonQuery(cs);
            decimal discount = 0;
            if (parameters[6].Value != DBNull.Value)
                decimal.TryParse(parameters[6].Value.ToString(), out discount);
            return discount;
        }
        /// <summary>
        /// 通过卡号，获取该卡信息
        /// </summary>
        /// <param name="vip"></param>
        /// <returns></returns>
        public DataSet GetVipAmount(string vip)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vip;
            // The result sets of pn_GetVipAmount are returned as they are; nothing is converted or
            // checked here.
            cs.CommandText = "pn_GetVipAmount";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// 是否存在卡余额存储过程
        /// </summary>
        /// <returns></returns>
        public bool IsExistPGetVipAmount()
        {
            // IsExistObject is asked whether an object named p_GetVipAmount of kind "IsProcedure"
            // exists. The filtered GetVipInfo makes the same check before adding balances to its
            // output.
            return new GenericBusiness().IsExistObject("p_GetVipAmount", "IsProcedure");
        }

        /// <summary>
        /// 是否存在卡余额用户表
        /// </summary>
        /// <returns></returns>
        public bool IsExistTCheckVipAmount()
        {
            // This is the same existence check with kind "IsUserTable", for the table
            // CheckVipAmount.
            return new GenericBusiness().IsExistObject("CheckVipAmount", "IsUserTable");
        }

        /// <summary>
        /// Passes the card number to pn_GetVipIntegral and returns its result sets unchanged.
        /// </summary>
        public DataSet GetVipIntegral(string vip)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vip;
            cs.CommandText = "pn_GetVipIntegral";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// Looks up records through pn_GetVipConsume by card number, holder name and mobile, with
        /// an optional date range sent as text.
        /// </summary>
        public DataSet GetVipConsume(string vipID, string vipName, string vipMobile, DateTime dtBegin, DateTime dtEnd)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[5];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vipID;
            parameters[1] = da.AddParameter("@vipName", DataAccess.DataType.Char);
            parameters[1].Value = vipName;
            parameters[2] = da.AddParameter("@vipMobile", DataAccess.DataType.Char);
            parameters[2].Value = vipMobile;
            parameters[3] = da.AddParameter("@dtBegin", DataAccess.DataType.Char);
            // DateTime.MinValue marks an open bound and is sent as an empty string, leaving the
            // procedure to decide what an empty bound means. Any other value is formatted as
            // year-month-day text, so the time of day in dtBegin or dtEnd never reaches the
            // database.
            if (dtBegin != DateTime.MinValue)
            {
                parameters[3].Value = dtBegin.ToString("yyyy-MM-dd");
            }
            else
            {
                parameters[3].Value = "";
            }

            parameters[4] = da.AddParameter("@dtEnd", DataAccess.DataType.Char);
            if (dtEnd != DateTime.MinValue)
            {
                parameters[4].Value = dtEnd.ToString("yyyy-MM-dd");
            }
            else
            {
                parameters[4].Value = "";
            }
            cs.CommandText = "pn_GetVipConsume";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }

        public DataSet GetVipInfo(string vipID, string vipName, string vipTel, string vipMobile)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[4];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vipID;
            parameters[1] = da.AddParameter("@vipName", DataAccess.DataType.Char);
            parameters[1].Value = vipName;
            parameters[2] = da.AddParameter("@vipTel", DataAccess.DataType.Char);
            parameters[2].Value = vipTel;
            parameters[3] = da.AddParameter("@vipMobile", DataAccess.DataType.Char);
            parameters[3].Value = vipMobile;
            cs.CommandText = "pn_GetVipInfo";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }

        public DataSet GetVipInfo(string vipID, string vipName, string vipTel, string vipMobile, string userNo)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[5];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vipID;
            parameters[1] = da.AddParameter("@vipName", DataAccess.DataType.Char);
            parameters[1].Value = vipName;
            parameters[2] = da.AddParameter("@vipTel", DataAccess.DataType.Char);
            parameters[2].Value = vipTel;
            parameters[3] = da.AddParameter("@vipMobile", DataAccess.DataType.Char);
            parameters[3].Value = vipMobile;
            parameters[4] = da.AddParameter("@userNo", DataAccess.DataType.Char);
            parameters[4].Value = userNo;
            cs.CommandText = "pn_GetVipInfo";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }


        public DataSet GetVipInfo(string vipID, string vipName, string vipTel, string vipMobile, string userNo, string customerId)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[6];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vipID;
            parameters[1] = da.AddParameter("@vipName", DataAccess.DataType.Char);
            parameters[1].Value = vipName;
            parameters[2] = da.AddParameter("@vipTel", DataAccess.DataType.Char);
            parameters[2].Value = vipTel;
            parameters[3] = da.AddParameter("@vipMobile", DataAccess.DataType.Char);
            parameters[3].Value = vipMobile;
            parameters[4] = da.AddParameter("@userNo", DataAccess.DataType.Char);
            parameters[4].Value = userNo;
            parameters[5] = da.AddParameter("@customerId", DataAccess.DataType.Char);
            parameters[5].Value = customerId;
            cs.CommandText = "pn_GetVipInfo";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }

        /// <summary>
        /// Returns every Integral and Amount pair from IntegralAmount, ordered by Integral
        /// ascending, with no parameters.
        /// </summary>
        public DataSet GetIntegralAmount()
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            return da.ExecuteQueryDataSet("SELECT Integral,Amount FROM IntegralAmount ORDER BY Integral");
        }

        /// <summary>
        /// Reads a card's balance from the first row p_GetVipAmount returns.
        /// </summary>
        public decimal GetVipAmountByVip(string vip)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vip;
            cs.CommandText = "p_GetVipAmount";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            DataTable dt = da.ExecuteQueryDataTable(cs);
            decimal result = 0.0m;
            // No rows, DBNull or null in Amount all give 0. Otherwise the boxed value is unboxed
            // directly to decimal, so Amount must come back as a SQL decimal or money type; an int
            // or float column would throw InvalidCastException. Rows after the first are ignored.
            if (dt.Rows.Count <= 0) return result;
            object value = dt.Rows[0]["Amount"];
            if (value == System.DBNull.Value || value == null) return result;
            return (decimal)value;
        }

        public decimal GetVipIntegralByVip(string vip)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vip;
            cs.CommandText = "p_VipGetIntegral";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            DataTable dt = da.ExecuteQueryDataTable(cs);
            decimal result = 0.0m;
            if (dt.Rows.Count <= 0) return result;
            // The same unboxing rule applies: IntegralAmount has to arrive as a decimal.
            object value = dt.Rows[0]["IntegralAmount"];
            if (value == System.DBNull.Value || value == null) return result;
            return (decimal)value;
        }
        /// <summary>
        /// Sends one sale line (date, store, card, item fields, discounted price, points discount
        /// and a promotion flag) to p_CalcVipIntegralByCheck and returns the points it reports in
        /// its output parameter.
        /// </summary>
        public decimal GetVipIntegralByCheck(DateTime checkdate, string customer_id, string vip, string goods_no, string colorid, string glong, string gsize, decimal discountprice, decimal integraldiscount, bool isspromo)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[11];
            parameters[0] = da.AddParameter("@checkdate", DataAccess.DataType.Char);
            // The check date is sent as year-month-day text, so only the calendar day reaches the
            // procedure.
            parameters[0].Value = checkdate.ToString("yyyy-MM-dd");
            parameters[1] = da.AddParameter("@customer_id", DataAccess.DataType.Char);
            parameters[1].Value = customer_id;
            parameters[2] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[2].Value = vip;
            parameters[3] = da.AddParameter("@goods_no", DataAccess.DataType.Char);
            parameters[3].Value = goods_no;
            parameters[4] = da.AddParameter("@colorid", DataAccess.DataType.Char);
            parameters[4].Value = colorid;
            // The procedure parameter is @long although the method argument is glong; renaming the
            // SQL side alone breaks the call.
            parameters[5] = da.AddParameter("@long", DataAccess.DataType.Char);
            parameters[5].Value = glong;
            parameters[6] = da.AddParameter("@size", DataAccess.DataType.Char);
            parameters[6].Value = gsize;
            parameters[7] = da.AddParameter("@discountprice", DataAccess.DataType.Decimal);
            parameters[7].Value = discountprice;
            parameters[8] = da.AddParameter("@integraldiscount", DataAccess.DataType.Decimal);
            parameters[8].Value = integraldiscount;
            parameters[9] = da.AddParameter("@isspromo", DataAccess.DataType.Logic);
            parameters[9].Value = (isspromo == true ? 1 : 0);
            // This is an output decimal of size 16, and the cast below sets Scale to 4 so up to
            // four fractional digits are kept (for example 12.3456). The cast needs AddParameter
            // to return a SqlClient.SqlParameter; any other parameter type throws
            // InvalidCastException at that point.
            parameters[10] = da.AddParameter("@IntegralValue", DataAccess.DataType.Decimal, 16);
            parameters[10].Direction = ParameterDirection.Output;
            ((System.Data.SqlClient.SqlParameter)parameters[10]).Scale = 4;
            cs.CommandText = "p_CalcVipIntegralByCheck";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            da.ExecuteNonQuery(cs);
            decimal result = 0.0m;
            object value = parameters[10].Value;
            // A null output gives 0. Otherwise the value is unboxed as decimal, matching the
            // Decimal parameter type.
            if (value == System.DBNull.Value || value == null) return result;
            return (decimal)value;
        }

        /// <summary>
        /// Returns true when the card's BirthDate falls on today's month and day.
        /// </summary>
        public bool IsBirthdayByVip(string vip)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vip;
            // Today is GETDATE() on the database server, so the server's clock and time zone
            // decide the day, not the caller's. Only month and day are compared, so the birth year
            // plays no part, and a null BirthDate never matches.
            cs.CommandText = @"SELECT COUNT(0) FROM CustomerVip WHERE vip=@vip 
                AND DATEPART(MONTH,GETDATE())=DATEPART(MONTH,BirthDate)
                AND DATEPART(DAY,GETDATE())=DATEPART(DAY,BirthDate)";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.Text;
            // COUNT yields an int, which is what the unboxing cast expects. A count of 0 (an
            // unknown card, or not the birthday) returns false, and two or more matching rows
            // still return true.
            object value = da.ExecuteScalar(cs);
            if (value == System.DBNull.Value || value == null) return false;
            return (int)value >= 1;
        }
        /// <summary>
        /// Passes card, store, date and goods number to pn_GetIntegralByVipIntegralSet and returns
        /// its result sets.
        /// </summary>
        public DataSet GetIntegralByVipIntegralSet(string vip, string customer_ID, DateTime date, string goods_No)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[4];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vip;
            parameters[1] = da.AddParameter("@customer_ID", DataAccess.DataType.Char);
            parameters[1].Value = customer_ID;
            parameters[2] = da.AddParameter("@date", DataAccess.DataType.DateTime);
            // A date at or below DateTime.MinValue is sent as SQL NULL. This differs from
            // GetVipConsume, which sends an empty string; here the parameter is a real DateTime,
            // so the time of day is kept.
            if (date <= DateTime.MinValue)
                parameters[2].Value = DBNull.Value;
            else
                parameters[2].Value = date;
            parameters[3] = da.AddParameter("@goods_No", DataAccess.DataType.Char);
            parameters[3].Value = goods_No;
            cs.CommandText = "pn_GetIntegralByVipIntegralSet";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }
        public DataSet GetVipInfo(string vipID, string vipName, string vipTel, string vipMobile, string userNo, string customerId,string iDCard)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            IDataParameter[] parameters = new IDataParameter[7];
            parameters[0] = da.AddParameter("@vip", DataAccess.DataType.Char);
            parameters[0].Value = vipID;
            parameters[1] = da.AddParameter("@vipName", DataAccess.DataType.Char);
            parameters[1].Value = vipName;
            parameters[2] = da.AddParameter("@vipTel", DataAccess.DataType.Char);
            parameters[2].Value = vipTel;
            parameters[3] = da.AddParameter("@vipMobile", DataAccess.DataType.Char);
            parameters[3].Value = vipMobile;
            parameters[4] = da.AddParameter("@userNo", DataAccess.DataType.Char);
            parameters[4].Value = userNo;
            parameters[5] = da.AddParameter("@customerId", DataAccess.DataType.Char);
            parameters[5].Value = customerId;
            parameters[6] = da.AddParameter("@IDCard", DataAccess.DataType.Char);
            parameters[6].Value = iDCard;
            cs.CommandText = "pn_GetVipInfo";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;
            return da.ExecuteQueryDataSet(cs);
        }

        public DataSet GetVipInfo(DataTable dtFilter)
        {
            DataAccess da = new DataAccess();
            if (ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                da.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }
            // ManualConnection is set before the first command and reset in finally after Close.
            // Every later step reads global temp tables (## names) created earlier in this method.
            // SQL Server drops such a table once its creating session ends and no other session is
            // using it, so the steps depend on running in one live session.
            try
            {
                /*
                 * 散客，允许查询所有客户VIP卡资料，插入客户VIP列表
                 */
                da.ManualConnection = true;
                string customerNo = string.Empty;

                // Guid format "N" gives 32 hex digits with no hyphens, so each call builds its own
                // global temp table name and concurrent searches don't share a table.
                string vipCustomerTable = "##" + Guid.NewGuid().ToString("N");
                StringBuilder sbSql = new StringBuilder();
                /*
                 * 散客，允许查询所有客户VIP卡资料，插入客户VIP列表，控制为散客时，使用的容器还是VIP表，
                 * 取数速度会稍慢些，先使用对应的实体VIP表，
                 * 放到临时表里进行筛选，再从临时表中进行选择
                 */
                bool fkBlurAndGrpEqual = false;
                //筛选条件中的FKBlurAndGrpEqual的值为真时，所属分组相同的门店的VIP卡资料都要显示（散客与正常客户都为真）
                DataRow[] drf = dtFilter.Select("ID='FKBlurAndGrpEqual' AND DATA='1'");
                // The filter table needs ID and DATA columns, one row per condition. Group mode is
                // requested by a row with ID FKBlurAndGrpEqual and DATA exactly '1'; any other
                // DATA value leaves it off.
                fkBlurAndGrpEqual = drf.Length >= 1;

                // Without a Customer_ID row, group mode is turned off even when requested, because
                // both of its queries are anchored on that store. When several Customer_ID rows
                // exist, only the first is used.
                DataRow[] dr = dtFilter.Select("ID='Customer_ID'");
                if (dr.Length >= 1)
                {
                    customerNo = ConvertService.ConvertToString(dr[0]["DATA"]);
                }
                else
                {
                    //当条件中没有Customer_ID时，
                    //FKBlurAndGrpEqual未作用，保持为假
                    fkBlurAndGrpEqual = false;
                }

                // Group mode fills the temp table in two passes: first the store's own cards with
                // contains-matching, then other stores' cards with exact matching. Cards whose
                // Flag is non-zero are excluded in both passes; a null Flag counts as 0.
                if (fkBlurAndGrpEqual)
                {
                    sbSql.Length = 0;
                    // SELECT INTO creates the temp table with exactly these columns. The final
                    // query reads these columns from it, so a column removed here has to be
                    // removed there and from the INSERT below.
                    sbSql.AppendFormat(@"SELECT a.VIP,a.EncryptVip,a.Name,a.VipGrade,a.Customer_ID,a.BirthDate
                                ,a.Sex,a.Tel,a.MobileTel,a.Information,a.Address,a.Remark
                                ,a.MobileTel2,a.MobileTel3, a.Integral,a.Email,a.DevBuisnessManID,a.MaiBuisnessManID
                            INTO [{0}] FROM CustomerVip a WHERE a.Customer_ID=@Customer_ID AND ISNULL(a.Flag,0)=0 ", vipCustomerTable);

                    List<IDataParameter> ilist = new List<IDataParameter>();
                    IDataParameter ipm = da.AddParameter("@Customer_ID", DataAccess.DataType.Char);
                    ipm.Value = customerNo;
                    ilist.Add(ipm);
                    if (dtFilter != null)
                    {
                        foreach (DataRow drFilter in dtFilter.Rows)
                        {
                            string key = drFilter["ID"].ToString().ToLower();
                            object value = drFilter["DATA"];
                            // Rows with empty DATA are skipped, so a blank field adds no
                            // condition. Keys are lower-cased first, so "MobileTel" and
                            // "mobiletel" pick the same case. IDs with no case, such as
                            // FKBlurAndGrpEqual and Customer_ID themselves, fall to default and
                            // add nothing.
                            if (string.IsNullOrEmpty(Common.ToString(drFilter["DATA"])))
                            {
                                continue;
                            }
                            switch (key)
                            {
                                case "vip":
                                    // Text values are wrapped in % for a contains-match: a typed
                                    // value 123 becomes %123% and matches any card number
                                    // containing 123. The COLLATE clause makes the Vip comparison
                                    // case-insensitive whatever the column's own collation is.
                                    sbSql.AppendLine(" AND a.Vip COLLATE Chinese_PRC_CI_AS_WS LIKE @Vip");
                                    IDataParameter ip = da.AddParameter("@Vip", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "name":
                                    sbSql.AppendLine(" AND a.Name LIKE @Name");
                                    ip = da.AddParameter("@Name", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "tel":
                                    sbSql.AppendLine(" AND a.Tel LIKE @Tel");
                                    ip = da.AddParameter("@Tel", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel":
                                    sbSql.AppendLine(" AND a.MobileTel LIKE @MobileTel");
                                    ip = da.AddParameter("@MobileTel", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel2":
                                    sbSql.AppendLine(" AND a.MobileTel2 LIKE @MobileTel2");
                                    ip = da.AddParameter("@MobileTel2", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "idcard":
                                    sbSql.AppendLine(" AND a.IDCard LIKE @IDCard");
                                    ip = da.AddParameter("@IDCard", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel3":
                                    sbSql.AppendLine(" AND a.MobileTel3 LIKE @MobileTel3");
                                    ip = da.AddParameter("@MobileTel3", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "beginbirth":
                                    // Birthday bounds compare month and day only. Style 12 renders
                                    // BirthDate as yymmdd, and SUBSTRING from position 3 keeps the
                                    // mmdd part, which is compared as text with the filter date
                                    // formatted MMdd. The range does not wrap at year end: a begin
                                    // bound later in the year than the end bound matches nothing
                                    // when both are given.
                                    sbSql.AppendLine(" AND SUBSTRING(CONVERT(varchar(10), BirthDate, 12),3,10) >= @BeginBirth");
                                    ip = da.AddParameter("@BeginBirth", DataAccess.DataType.Char);
                                    //处理生日日期条件
                                    ip.Value = Common.ToDateTime(value).ToString("MMdd");
                                    ilist.Add(ip);
                                    break;
                                case "endbirth":
                                    sbSql.AppendLine(" AND SUBSTRING(CONVERT(varchar(10), BirthDate, 12),3,10) <= @EndBirth");
                                    ip = da.AddParameter("@EndBirth", DataAccess.DataType.Char);
                                    //处理生日日期条件
                                    ip.Value = Common.ToDateTime(value).ToString("MMdd");
                                    ilist.Add(ip);
                                    break;
                                case "email":
                                    sbSql.AppendLine(" AND a.Email LIKE @Email");
                                    ip = da.AddParameter("@Email", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    DataAccess.CommandStruct csAdd = new DataAccess.CommandStruct();
                    csAdd.CommandText = sbSql.ToString();
                    csAdd.Parameters = ilist.ToArray();
                    csAdd.CommandType = CommandType.Text;
                    // The first pass runs here and creates the temp table; the INSERT below needs
                    // the table to exist already.
                    da.ExecuteNonQuery(csAdd);

                    //插入别的门店的VIP资料
                    sbSql.Length = 0;
                    // The second pass takes cards from every store other than this one. Its
                    // columns are in the same order as the SELECT INTO above, because INSERT INTO
                    // without a column list matches columns by position.
                    sbSql.AppendFormat(@"INSERT INTO [{0}] SELECT a.VIP,a.EncryptVip,a.Name,a.VipGrade,a.Customer_ID,a.BirthDate
                                ,a.Sex,a.Tel,a.MobileTel,a.Information,a.Address,a.Remark
                                ,a.MobileTel2,a.MobileTel3, a.Integral,a.Email,a.DevBuisnessManID,a.MaiBuisnessManID FROM CustomerVip a WHERE a.Customer_ID<>@Customer_ID AND ISNULL(a.Flag,0)=0 ", vipCustomerTable);
                    //VIP分组相同的门店
                    object gobj = GenericBusiness.GetColumnValue("Customer", "VipUseGroup", string.Format("WHERE Customer_ID = '{0}'", EscapeSqlLiteral(customerNo)));
                    string grp = Common.ToString(gobj);

                    //VIP共享，否则不共享
                    if (!string.IsNullOrEmpty(grp))
                    {
                        // When the store has a group, only stores with the same VipUseGroup
                        // contribute cards. When its value is empty, no restriction is added and
                        // cards from all other stores pass, subject to the exact-match filters.
                        sbSql.AppendFormat(" AND EXISTS (SELECT 1 FROM Customer WHERE ISNULL(VipUseGroup, '') = '{0}' AND a.Customer_ID=Customer_ID) \n", EscapeSqlLiteral(grp));
                    }

                    // New parameter objects are built for the second command instead of reusing
                    // the first list; @Customer_ID is needed again for the <> condition.
                    ilist = new List<IDataParameter>();
                    ipm = da.AddParameter("@Customer_ID", DataAccess.DataType.Char);
                    ipm.Value = customerNo;
                    ilist.Add(ipm);
                    if (dtFilter != null)
                    {
                        foreach (DataRow drFilter in dtFilter.Rows)
                        {
                            string key = drFilter["ID"].ToString().ToLower();
                            object value = drFilter["DATA"];
                            if (string.IsNullOrEmpty(Common.ToString(drFilter["DATA"])))
                            {
                                continue;
                            }
                            switch (key)
                            {
                                case "vip":
                                    // Other stores' cards need an exact value, not a
                                    // contains-match: 123 finds only card 123 here, while the
                                    // own-store pass also found 41234. Email is the exception and
                                    // stays a LIKE match, and the birthday bounds behave as in the
                                    // first pass.
                                    sbSql.AppendLine(" AND a.Vip COLLATE Chinese_PRC_CI_AS_WS = @Vip");
                                    IDataParameter ip = da.AddParameter("@Vip", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "name":
                                    sbSql.AppendLine(" AND a.Name = @Name");
                                    ip = da.AddParameter("@Name", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "tel":
                                    sbSql.AppendLine(" AND a.Tel = @Tel");
                                    ip = da.AddParameter("@Tel", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel":
                                    sbSql.AppendLine(" AND a.MobileTel = @MobileTel");
                                    ip = da.AddParameter("@MobileTel", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel2":
                                    sbSql.AppendLine(" AND a.MobileTel2 = @MobileTel2");
                                    ip = da.AddParameter("@MobileTel2", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "idcard":
                                    sbSql.AppendLine(" AND a.IDCard = @IDCard");
                                    ip = da.AddParameter("@IDCard", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel3":
                                    sbSql.AppendLine(" AND a.MobileTel3 = @MobileTel3");
                                    ip = da.AddParameter("@MobileTel3", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                case "beginbirth":
                                    sbSql.AppendLine(" AND SUBSTRING(CONVERT(varchar(10), BirthDate, 12),3,10) >= @BeginBirth");
                                    ip = da.AddParameter("@BeginBirth", DataAccess.DataType.Char);
                                    //处理生日日期条件
                                    ip.Value = Common.ToDateTime(value).ToString("MMdd");
                                    ilist.Add(ip);
                                    break;
                                case "endbirth":
                                    sbSql.AppendLine(" AND SUBSTRING(CONVERT(varchar(10), BirthDate, 12),3,10) <= @EndBirth");
                                    ip = da.AddParameter("@EndBirth", DataAccess.DataType.Char);
                                    //处理生日日期条件
                                    ip.Value = Common.ToDateTime(value).ToString("MMdd");
                                    ilist.Add(ip);
                                    break;
                                case "email":
                                    sbSql.AppendLine(" AND a.Email LIKE @Email");
                                    ip = da.AddParameter("@Email", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    csAdd = new DataAccess.CommandStruct();
                    csAdd.CommandText = sbSql.ToString();
                    csAdd.Parameters = ilist.ToArray();
                    csAdd.CommandType = CommandType.Text;
                    // The second pass appends to the same temp table. The two passes cannot return
                    // the same CustomerVip row, since one requires Customer_ID equal to the store
                    // and the other requires it to differ.
                    da.ExecuteNonQuery(csAdd);
                }
                else
                {
                    sbSql.Length = 0;
                    // Default mode copies all CustomerVip columns in a single SELECT INTO, and
                    // WHERE 1=1 lets every added condition begin with AND. The Flag filter is
                    // added only when CustomerVip has that column.
                    sbSql.AppendFormat("SELECT a.* INTO [{0}] FROM CustomerVip a WHERE 1=1 ", vipCustomerTable);
                    if (new GenericBusiness().IsExistColumn("CustomerVip", "Flag"))
                        sbSql.AppendLine("AND ISNULL(a.Flag,0)=0");
                    List<IDataParameter> ilist = new List<IDataParameter>();
                    if (dtFilter != null)
                    {
                        foreach (DataRow drFilter in dtFilter.Rows)
                        {
                            string key = drFilter["ID"].ToString().ToLower();
                            object value = drFilter["DATA"];
                            if (string.IsNullOrEmpty(Common.ToString(drFilter["DATA"])))
                            {
                                continue;
                            }
                            switch (key)
                            {
                                // fkcustomer_id limits the result to cards issued by exactly that
                                // store.
                                case "fkcustomer_id":
                                    //当并表时，不需要控制Customer_ID
									sbSql.AppendLine(" AND a.customer_id COLLATE Chinese_PRC_CI_AS_WS = @fkcustomer_id");
                                    IDataParameter ip = da.AddParameter("@fkcustomer_id", DataAccess.DataType.Char);
                                    ip.Value = value.ToString();
                                    ilist.Add(ip);
                                    break;
                                // When Customer has a VipUseGroup column and the store has a
                                // value, cards of every store in that group pass. When the store's
                                // value is empty, no condition is added and cards of all stores
                                // pass.
                                case "customer_id":
                                    //VIP分组相同的门店
                                    if (GenericBusiness.IsExistsTableColumn("Customer", "VipUseGroup"))
                                    {
                                        object gobj = GenericBusiness.GetColumnValue("Customer", "VipUseGroup", string.Format("WHERE Customer_ID = '{0}'", EscapeSqlLiteral(value.ToString())));
                                        string grp = Common.ToString(gobj);

                                        //VIP共享，否则不共享
                                        if (!string.IsNullOrEmpty(grp))
                                        {
                                            sbSql.AppendFormat(" AND Exists (SELECT 1 FROM Customer WHERE ISNULL(VipUseGroup, '') = '{0}' AND a.Customer_ID=Customer_ID) \n", EscapeSqlLiteral(grp));
                                        }
                                    }
                                    else
                                    {
                                        //VIP分组判断（必选项），与发卡门店一致
                                        sbSql.AppendLine(" AND (Exists(SELECT * FROM Customer ct");
                                        // Together with the line above: without the VipUseGroup
                                        // column, a card passes if its Group equals the store's
                                        // Group (nulls read as empty) or if its own Group is
                                        // empty.
                                        sbSql.AppendLine(" WHERE ct.Customer_ID=@Customer_ID");
                                        sbSql.AppendLine("     AND ISNULL(ct.[Group],'')=ISNULL(a.[Group],''))");
                                        sbSql.AppendLine(" OR ISNULL(a.[Group],'')='')");//当发卡门店组为空时，因为当初没处理分组，也应显示出来

                                        // ip, declared in the fkcustomer_id case, is reused here.
                                        // @Customer_ID is added only on this branch, because the
                                        // VipUseGroup branch writes its value into the SQL text
                                        // instead.
                                        ip = da.AddParameter("@Customer_ID", DataAccess.DataType.Char);
                                        ip.Value = value.ToString();
                                        ilist.Add(ip);
                                    }
                                    break;
                                // The remaining keys build the same contains-match and birthday
                                // conditions as the own-store pass of group mode.
                                case "vip":
                                    sbSql.AppendLine(" AND a.Vip COLLATE Chinese_PRC_CI_AS_WS LIKE @Vip");
                                    ip = da.AddParameter("@Vip", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "name":
                                    sbSql.AppendLine(" AND a.Name LIKE @Name");
                                    ip = da.AddParameter("@Name", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "tel":
                                    sbSql.AppendLine(" AND a.Tel LIKE @Tel");
                                    ip = da.AddParameter("@Tel", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel":
                                    sbSql.AppendLine(" AND a.MobileTel LIKE @MobileTel");
                                    ip = da.AddParameter("@MobileTel", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel2":
                                    sbSql.AppendLine(" AND a.MobileTel2 LIKE @MobileTel2");
                                    ip = da.AddParameter("@MobileTel2", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "idcard":
                                    sbSql.AppendLine(" AND a.IDCard LIKE @IDCard");
                                    ip = da.AddParameter("@IDCard", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "mobiletel3":
                                    sbSql.AppendLine(" AND a.MobileTel3 LIKE @MobileTel3");
                                    ip = da.AddParameter("@MobileTel3", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                case "beginbirth":
                                    sbSql.AppendLine(" AND SUBSTRING(CONVERT(varchar(10), BirthDate, 12),3,10) >= @BeginBirth");
                                    ip = da.AddParameter("@BeginBirth", DataAccess.DataType.Char);
                                    //处理生日日期条件
                                    ip.Value = Common.ToDateTime(value).ToString("MMdd");
                                    ilist.Add(ip);
                                    break;
                                case "endbirth":
                                    sbSql.AppendLine(" AND SUBSTRING(CONVERT(varchar(10), BirthDate, 12),3,10) <= @EndBirth");
                                    ip = da.AddParameter("@EndBirth", DataAccess.DataType.Char);
                                    //处理生日日期条件
                                    ip.Value = Common.ToDateTime(value).ToString("MMdd");
                                    ilist.Add(ip);
                                    break;
                                case "email":
                                    sbSql.AppendLine(" AND a.Email LIKE @Email");
                                    ip = da.AddParameter("@Email", DataAccess.DataType.Char);
                                    ip.Value = "%" + value.ToString() + "%";
                                    ilist.Add(ip);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    DataAccess.CommandStruct csAdd = new DataAccess.CommandStruct();
                    csAdd.CommandText = sbSql.ToString();
                    csAdd.Parameters = ilist.ToArray();
                    csAdd.CommandType = CommandType.Text;
                    // After this command the temp table holds every matching card. It exists even
                    // when nothing matched, so the following steps can always join against it.
                    da.ExecuteNonQuery(csAdd);
                }

                // p_VipGetIntegral receives the card table's name and a fresh name. The final
                // query joins that fresh name on VIP and reads IntegralAmount, so the procedure
                // has to create it with those columns.
                string integralDataTable = "##" + Guid.NewGuid().ToString("N");
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = da.AddParameter("@VipTable", DataAccess.DataType.Char);
                parameters[0].Value = vipCustomerTable;
                parameters[1] = da.AddParameter("@DataTable", DataAccess.DataType.Char);
                parameters[1].Value = integralDataTable;
                DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
                cs.CommandText = "p_VipGetIntegral";
                cs.Parameters = parameters;
                cs.CommandType = CommandType.StoredProcedure;
                da.ExecuteNonQuery(cs);

                string amountDataTable = string.Empty;
                // The balance step runs only if IsExistObject reports p_GetVipAmount as a
                // procedure. It then calls p_VipGetAmount using the same two-name convention.
                // Otherwise amountDataTable stays empty, and the final query uses that to choose
                // its Amount column and joins.
                if (new GenericBusiness().IsExistObject("p_GetVipAmount", "IsProcedure"))
                {
                    amountDataTable = "##" + Guid.NewGuid().ToString("N");
                    parameters = new IDataParameter[2];
                    parameters[0] = da.AddParameter("@VipTable", DataAccess.DataType.Char);
                    parameters[0].Value = vipCustomerTable;
                    parameters[1] = da.AddParameter("@DataTable", DataAccess.DataType.Char);
                    parameters[1].Value = amountDataTable;
                    cs = new DataAccess.CommandStruct();
                    cs.CommandText = "p_VipGetAmount";
                    cs.Parameters = parameters;
                    cs.CommandType = CommandType.StoredProcedure;
                    da.ExecuteNonQuery(cs);
                }

                sbSql.Length = 0;
                sbSql.AppendLine(@"SELECT a.VIP,a.EncryptVip,a.Name,a.VipGrade,a.Customer_ID,ct.Abbrev");
                sbSql.AppendLine("     ,rt.Customer_ID AS OriginalCustomer, rt.Abbrev AS OriginalCustomerAbbrev, cv.Input_Date ");
                sbSql.AppendLine(@"     ,CONVERT(CHAR(10),a.BirthDate,120) BirthDate");
                sbSql.AppendLine(@"     ,a.Sex,a.Tel,a.MobileTel,a.Information,a.Address,a.Remark");
                sbSql.AppendLine(@"     ,vi.IntegralAmount,vpt.Photo,a.MobileTel2,a.MobileTel3, a.Integral,a.Email,a.DevBuisnessManID,bu.Name as DevName,a.MaiBuisnessManID,bi.Name as MaiName");
                // Without a balance table, a constant 0 Amount column is emitted, so callers get
                // the same column set either way.
                if (string.IsNullOrEmpty(amountDataTable))
                    sbSql.AppendLine(",0 Amount");
                else
                    sbSql.AppendLine(",va.Amount");
                // Every join is a LEFT JOIN, so each temp-table row appears even without points,
                // balance, staff, store or photo data; those columns then come back NULL. A card
                // with several matching photo, CustomerVip or store rows appears once per match.
                sbSql.AppendFormat("FROM [{0}] a \n", vipCustomerTable);
                sbSql.AppendFormat("LEFT JOIN [{0}] vi ON a.VIP=vi.VIP \n", integralDataTable);
                if (!string.IsNullOrEmpty(amountDataTable))
                    sbSql.AppendFormat("LEFT JOIN [{0}] va ON a.VIP=va.VIP \n", amountDataTable);
                // Input_Date and OriginalCustomer come from CustomerVip itself, because the
                // group-mode temp table holds only the columns listed in its SELECT INTO.
                sbSql.AppendLine("LEFT JOIN CustomerVip cv ON cv.Vip = a.Vip ");
                sbSql.AppendLine("LEFT JOIN BuisnessMan bu ON bu.BuisnessManID = a.DevBuisnessManID ");
                sbSql.AppendLine("LEFT JOIN BuisnessMan bi ON bi.BuisnessManID = a.MaiBuisnessManID ");
                sbSql.AppendLine("LEFT JOIN Customer rt ON cv.OriginalCustomer = rt.Customer_ID ");
                sbSql.AppendLine("LEFT JOIN Customer ct ON a.Customer_ID=ct.Customer_ID");
                sbSql.AppendLine("LEFT JOIN CustomerVIPPhoto vpt ON vpt.VIP = A.VIP");
                // The DataSet is filled inside the try, before finally closes the connection that
                // the temp tables depend on.
                return da.ExecuteQueryDataSet(sbSql.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs on success and on error: it closes the held connection and returns
                // DataAccess to its default mode.
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: ab'c becomes
        /// ab''c. A null input returns null.
        /// </summary>
        private static string EscapeSqlLiteral(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
