/*
 * Reads and writes salesman records, mostly through stored procedures and partly through direct
 * SQL on the BuisnessMan table. SaveSalesMan turns an object's edit state into a numeric action
 * code and sends every field to one save procedure. The list and single-record readers call query
 * procedures and copy each result row into SalesMan objects with the same column-to-property
 * mapping. ParseFilter turns a SalesManFilter into a string of AND clauses, which
 * GetSalesManListByFilter passes to the list procedure as a single parameter. The class has no
 * fields, and each public method creates its own DataAccess.
 */
using System;
using System.Data;
using System.Data.Common;
using Dorvitec.DB;
using Dorvitec.Io;

using LorsaTix.Base;
using LorsaTix.Filter;
using Torvoza.Core;
using Dorvitec.TCommons;
using System.Text;

namespace LorsaTix
{
    /// <summary>
    /// Every method works only from its arguments and the database, so an instance carries nothing
    /// from one call to the next.
    /// </summary>
    public class SalesManBusiness
    {
        /// <summary>
        /// Saves one salesman with the pn_SaveSalesMan procedure and returns the id held on the
        /// object. The object's ObjectState decides whether anything is sent at all and which
        /// action code the procedure receives.
        /// </summary>
        public string SaveSalesMan(SalesMan salesMan)
        {
            int billState = 0;
            // The state becomes the @billState code: Added gives 1, Modified gives 2 and Deleted
            // gives 3. For example, an object marked Deleted is sent with billState 3 along with
            // all its other fields.
            switch (salesMan.ObjectState)
            {
                case ObjectState.Added:
                    billState = 1;
                    break;
                case ObjectState.Modified:
                    billState = 2;
                    break;
                case ObjectState.Deleted:
                    billState = 3;
                    break;
                default:
                    // Any other state returns the current id at once, with no database call and no
                    // log entry.
                    return salesMan.SalesManId;
            }

            DataAccess accessHandler = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();

            // Parameters
            IDataParameter[] parameters = new IDataParameter[22];
            // The 22 slots are filled in a fixed order. Adding or removing a field means changing
            // both the array size and the index sequence.
            parameters[0] = accessHandler.AddParameter("@billState", DataAccess.DataType.IntType);
            parameters[0].Value = billState;
            parameters[1] = accessHandler.AddParameter("@salesManId", DataAccess.DataType.VarcharType);
            parameters[1].Value = salesMan.SalesManId;
            parameters[2] = accessHandler.AddParameter("@salesManName", DataAccess.DataType.VarcharType);
            parameters[2].Value = salesMan.SalesManName;
            parameters[3] = accessHandler.AddParameter("@sex", DataAccess.DataType.VarcharType);
            parameters[3].Value = salesMan.Sex;
            parameters[4] = accessHandler.AddParameter("@workDate", DataAccess.DataType.DatetimeType);
            // A WorkDate that is not later than DateTime.MinValue counts as "not set", so no Value
            // is assigned to the parameter. BirthDate on the next lines follows the same rule.
            if (salesMan.WorkDate > DateTime.MinValue) parameters[4].Value = salesMan.WorkDate;
            parameters[5] = accessHandler.AddParameter("@birthDate", DataAccess.DataType.DatetimeType);
            if (salesMan.BirthDate > DateTime.MinValue) parameters[5].Value = salesMan.BirthDate;
            parameters[6] = accessHandler.AddParameter("@customerId", DataAccess.DataType.VarcharType);
            parameters[6].Value = salesMan.CustomerId;
            parameters[7] = accessHandler.AddParameter("@englishName", DataAccess.DataType.VarcharType);
            parameters[7].Value = salesMan.EnglishName;
            parameters[8] = accessHandler.AddParameter("@nativePlace", DataAccess.DataType.VarcharType);
            parameters[8].Value = salesMan.NativePlace;
            parameters[9] = accessHandler.AddParameter("@people", DataAccess.DataType.VarcharType);
            parameters[9].Value = salesMan.People;
            parameters[10] = accessHandler.AddParameter("@marriage", DataAccess.DataType.VarcharType);
            // The boolean is sent as the text "1" or "0" in a varchar parameter, not as a bit.
            parameters[10].Value = salesMan.Marriage ? "1" : "0";
            parameters[11] = accessHandler.AddParameter("@idCard", DataAccess.DataType.VarcharType);
            parameters[11].Value = salesMan.IdCard;
            parameters[12] = accessHandler.AddParameter("@learning", DataAccess.DataType.VarcharType);
            parameters[12].Value = salesMan.Learning;
            parameters[13] = accessHandler.AddParameter("@speciality", DataAccess.DataType.VarcharType);
            parameters[13].Value = salesMan.Speciality;
            parameters[14] = accessHandler.AddParameter("@accomplished", DataAccess.DataType.VarcharType);
            parameters[14].Value = salesMan.Accomplished;
            parameters[15] = accessHandler.AddParameter("@tel1", DataAccess.DataType.VarcharType);
            parameters[15].Value = salesMan.Tel1;
            parameters[16] = accessHandler.AddParameter("@tel2", DataAccess.DataType.VarcharType);
            parameters[16].Value = salesMan.Tel2;
            parameters[17] = accessHandler.AddParameter("@address", DataAccess.DataType.VarcharType);
            parameters[17].Value = salesMan.Address;
            parameters[18] = accessHandler.AddParameter("@department", DataAccess.DataType.VarcharType);
            parameters[18].Value = salesMan.Department;
            parameters[19] = accessHandler.AddParameter("@type", DataAccess.DataType.VarcharType);
            parameters[19].Value = salesMan.Type;
            parameters[20] = accessHandler.AddParameter("@status", DataAccess.DataType.VarcharType);
            parameters[20].Value = salesMan.Status;
            parameters[21] = accessHandler.AddParameter("@remark", DataAccess.DataType.VarcharType);
            parameters[21].Value = salesMan.Remark;

            // The command runs as a stored procedure, so the parameter names above must match the
            // procedure's declared parameters.
            cs.CommandText = "pn_SaveSalesMan";
            cs.Parameters = parameters;
            cs.CommandType = CommandType.StoredProcedure;

            // The DB-level log entry is written before the procedure runs. It therefore appears
            // even when the call that follows throws.
            if (GlobalResource.IoLogDB)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行了pn_SaveSalesMan。");
            }

            // Any exception from ExecuteNonQuery leaves this method uncaught. In that case the
            // success log entry below is not written.
            accessHandler.ExecuteNonQuery(cs);

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行SaveSalesMan(salesMan:object)。");

            // The id comes from the object as it was passed in. Nothing the procedure does to the
            // row is read back here.
            return salesMan.SalesManId;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        private string ParseFilter(SalesManFilter filter)
        {
            // These pieces are joined to form the operators. s6 and s7 wrap a value as like
            // '%value%', and s1, s2 and s10 combine into >= and <=.
            string s6 = " like '%";
            string s7 = "%'";
            string s10 = "=";
            string s1 = ">";
            string s2 = "<";
            string s3 = "'";

            // When no criterion is set, the filter stays an empty string and adds no condition.
            string strFilter = "";

            // Text criteria are applied only when they are non-null and non-empty. Each one is a
            // substring match, so "12" matches ids such as A123 or 9912.
            if (filter.SalesManId != null)
            {
                if (!filter.SalesManId.Equals(""))
                    strFilter = strFilter + " AND SalesManId" + s6 + EscapeSqlValue(filter.SalesManId) + s7;
            }

            if (filter.SalesManName != null)
            {
                if (!filter.SalesManName.Equals(""))
                    strFilter = strFilter + " AND SalesManName" + s6 + EscapeSqlValue(filter.SalesManName) + s7;
            }

            if (filter.Sex != null)
            {
                if (!filter.Sex.Equals(""))
                    strFilter = strFilter + " AND sex" + s6 + EscapeSqlValue(filter.Sex) + s7;
            }

            // Date bounds are inclusive and drop the time of day. The value is formatted as
            // yyyy-MM-dd inside quotes, so a begin date produces workDate>='<day>' and an end date
            // produces workDate<='<day>'. A bound at DateTime.MinValue is treated as unset.
            if (filter.BeginWorkDate > DateTime.MinValue)
                strFilter = strFilter + " AND workDate" + s1 + s10 + s3 + filter.BeginWorkDate.ToString("yyyy-MM-dd") + s3;
            if (filter.EndWorkDate > DateTime.MinValue)
                strFilter = strFilter + " AND workDate" + s2 + s10 + s3 + filter.EndWorkDate.ToString("yyyy-MM-dd") + s3;

            if (filter.BeginBirthDate > DateTime.MinValue)
                strFilter = strFilter + " AND birthDate" + s1 + s10 + s3 + filter.BeginBirthDate.ToString("yyyy-MM-dd") + s3;
            if (filter.EndBirthDate > DateTime.MinValue)
                strFilter = strFilter + " AND birthDate" + s2 + s10 + s3 + filter.EndBirthDate.ToString("yyyy-MM-dd") + s3;

            // When PosCustomerID is given, the customer's BusinessManGroup is looked up first.
            // Results are then limited to salesmen whose CustomerId belongs to any customer in
            // that same group.
            if (!string.IsNullOrEmpty(filter.PosCustomerID))
            {
                // Asks for the BusinessManGroup column of the Customer table, restricted by the
                // extra "AND Customer_ID=..." condition, and uses the first table of the returned
                // set.
                DataTable dtCust = Torvoza.Common.Dal.Commons.GetTableData("Customer", "BusinessManGroup", string.Format("AND Customer_ID='{0}'", EscapeSqlValue(filter.PosCustomerID))).Tables[0];
                if (dtCust.Rows.Count >= 1)
                {
                    // Only the first row's first column is used. If no row is found, or the group
                    // is blank after trimming, no group clause is added.
                    string disCusid = ConvertService.ConvertToString(dtCust.Rows[0][0]).Trim();
                    if (!string.IsNullOrEmpty(disCusid))
                        strFilter += string.Format(" AND CustomerId IN (SELECT Customer_Id FROM Customer WHERE BusinessManGroup='{0}')", EscapeSqlValue(disCusid));
                }
            }

            // CustomerId is a substring match as well. It is added independently of the group
            // clause above, so both can apply together.
            if (!string.IsNullOrEmpty(filter.CustomerId))
            {
                strFilter = strFilter + " AND CustomerId" + s6 + EscapeSqlValue(filter.CustomerId) + s7;
            }

            if (filter.EnglishName != null)
            {
                if (!filter.EnglishName.Equals(""))
                    strFilter = strFilter + " AND EnglishName" + s6 + EscapeSqlValue(filter.EnglishName) + s7;
            }

            if (filter.NativePlace != null)
            {
                if (!filter.NativePlace.Equals(""))
                    strFilter = strFilter + " AND nativePlace" + s6 + EscapeSqlValue(filter.NativePlace) + s7;
            }

            if (filter.People != null)
            {
                if (!filter.People.Equals(""))
                    strFilter = strFilter + " AND People" + s6 + EscapeSqlValue(filter.People) + s7;
            }

            // Married adds marriage=1 and Unmarried adds marriage<>1. Any other MarriageState
            // value adds no marriage condition.
            switch (filter.MarriageState)
            {
                case MarriageState.Married:
                    strFilter += " AND marriage=1";
                    break;
                case MarriageState.Unmarried:
                    strFilter += " AND marriage<>1";
                    break;
            }

            if (filter.IdCard != null)
            {
                if (!filter.IdCard.Equals(""))
                    strFilter = strFilter + " AND idCard" + s6 + EscapeSqlValue(filter.IdCard) + s7;
            }

            if (filter.Learning != null)
            {
                if (!filter.Learning.Equals(""))
                    strFilter = strFilter + " AND learning" + s6 + EscapeSqlValue(filter.Learning) + s7;
            }

            if (filter.Speciality != null)
            {
                if (!filter.Speciality.Equals(""))
                    strFilter = strFilter + " AND speciality" + s6 + EscapeSqlValue(filter.Speciality) + s7;
            }

            if (filter.Accomplished != null)
            {
                if (!filter.Accomplished.Equals(""))
                    strFilter = strFilter + " AND Accomplished" + s6 + EscapeSqlValue(filter.Accomplished) + s7;
            }

            if (filter.Tel1 != null)
            {
                if (!filter.Tel1.Equals(""))
                    strFilter = strFilter + " AND tel1" + s6 + EscapeSqlValue(filter.Tel1) + s7;
            }

            if (filter.Tel2 != null)
            {
                if (!filter.Tel2.Equals(""))
                    strFilter = strFilter + " AND tel2" + s6 + EscapeSqlValue(filter.Tel2) + s7;
            }

            if (filter.Address != null)
            {
                if (!filter.Address.Equals(""))
                    strFilter = strFilter + " AND address" + s6 + EscapeSqlValue(filter.Address) + s7;
            }

            if (filter.Department != null)
            {
                if (!filter.Department.Equals(""))
                    strFilter = strFilter + " AND Department" + s6 + EscapeSqlValue(filter.Department) + s7;
            }

            if (filter.Status != null)
            {
                if (!filter.Status.Equals(""))
                    strFilter = strFilter + " AND Status" + s6 + EscapeSqlValue(filter.Status) + s7;
            }

            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    strFilter = strFilter + " AND remark" + s6 + EscapeSqlValue(filter.Remark) + s7;
            }

            // The ShutOut condition is added only when the BuisnessMan table actually has a
            // ShutOut column, so the filter also works against tables without it.
            if (GenericBusiness.IsExistsTableColumn("BuisnessMan", "ShutOut"))
            {
                if (filter.ShutOut != BoolState.All)
                {
                    string status = "";

                    // TrueValue maps to 1 and FalseValue to 0. BoolState.All has already been
                    // excluded by the check above.
                    if (filter.ShutOut == BoolState.TrueValue)
                    {
                        status = "1";
                    }
                    else if (filter.ShutOut == BoolState.FalseValue)
                    {
                        status = "0";
                    }

                    // ISNULL makes a NULL ShutOut count as 0. As a result, rows never set are
                    // returned when the filter asks for FalseValue.
                    strFilter += " AND ISNULL(ShutOut, 0) = " + status;
                }
            }

            // For example, a filter with only SalesManName "Li" and Married set returns " AND
            // SalesManName like '%Li%' AND marriage=1".
            return strFilter;
        }

        /// <summary>
        /// Returns the salesmen matching the filter. When nothing matches, the result is an empty
        /// array, never null.
        /// </summary>
        public SalesMan[] GetSalesManListByFilter(SalesManFilter filter)
        {
            SalesMan[] rtn = new SalesMan[0];

            DataAccess accessHandler = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[1];

            parameters[0] = accessHandler.AddParameter("@filter", DataAccess.DataType.VarcharType);
            // The whole filter is sent as one varchar value. The procedure, not this method,
            // decides how that text is applied.
            parameters[0].Value = this.ParseFilter(filter);

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetSalesManList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetSalesManList()。");

            // The result columns must include every name read below. DataRow lookup by name
            // ignores case when there is no exact match, so workDate and WorkDate find the same
            // column.
            DataTable dataTable = accessHandler.ExecuteQueryDataTable(cs);

            // The array is replaced only when rows exist, so zero rows leave the empty array
            // created above.
            if (dataTable.Rows.Count >= 1)
            {
                rtn = new SalesMan[dataTable.Rows.Count];

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    rtn[i] = new SalesMan();
                    rtn[i].SalesManId = dataTable.Rows[i]["salesManId"].ToString();
                    rtn[i].SalesManName = dataTable.Rows[i]["salesManName"].ToString();
                    rtn[i].Sex = dataTable.Rows[i]["sex"].ToString();
                    // A DBNull date leaves the property at its default. For a non-null value, the
                    // value is turned into text and parsed back. If parsing fails, TryParse sets
                    // the out value to DateTime.MinValue, and that value is stored.
                    if (dataTable.Rows[i]["workDate"] != DBNull.Value)
                    {
                        DateTime tempDataTime = rtn[i].WorkDate;
                        DateTime.TryParse(dataTable.Rows[i]["WorkDate"].ToString(), out tempDataTime);
                        rtn[i].WorkDate = tempDataTime;
                    }
                    if (dataTable.Rows[i]["birthDate"] != DBNull.Value)
                    {
                        DateTime tempDataTime = rtn[i].BirthDate;
                        DateTime.TryParse(dataTable.Rows[i]["BirthDate"].ToString(), out tempDataTime);
                        rtn[i].BirthDate = tempDataTime;
                    }
                    rtn[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    rtn[i].EnglishName = dataTable.Rows[i]["EnglishName"].ToString();
                    rtn[i].NativePlace = dataTable.Rows[i]["nativePlace"].ToString();
                    rtn[i].People = dataTable.Rows[i]["people"].ToString();
                    // Marriage is false for DBNull. Otherwise the value's text goes through
                    // bool.Parse, which accepts only "True" or "False" (in any letter case) and
                    // throws on anything else, such as "1".
                    rtn[i].Marriage = ((dataTable.Rows[i]["Marriage"] != DBNull.Value) && bool.Parse(dataTable.Rows[i]["Marriage"].ToString()));
                    rtn[i].IdCard = dataTable.Rows[i]["idCard"].ToString();
                    rtn[i].Learning = dataTable.Rows[i]["learning"].ToString();
                    rtn[i].Speciality = dataTable.Rows[i]["speciality"].ToString();
                    rtn[i].Accomplished = dataTable.Rows[i]["accomplished"].ToString();
                    rtn[i].Tel1 = dataTable.Rows[i]["Tel1"].ToString();
                    rtn[i].Tel2 = dataTable.Rows[i]["Tel2"].ToString();
                    rtn[i].Address = dataTable.Rows[i]["address"].ToString();
                    rtn[i].Department = dataTable.Rows[i]["department"].ToString();
                    rtn[i].Type = dataTable.Rows[i]["type"].ToString();
                    rtn[i].Status = dataTable.Rows[i]["status"].ToString();
                    rtn[i].Remark = dataTable.Rows[i]["remark"].ToString();
                }
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetSalesManListByFilter()。");

            return rtn;
        }

        /// <summary>
        /// Calls the same pn_GetSalesManList procedure with no parameters at all and applies the
        /// same row mapping as GetSalesManListByFilter.
        /// </summary>
        public SalesMan[] GetSalesManList()
        {
            SalesMan[] rtn = new SalesMan[0];

            DataAccess accessHandler = new DataAccess();

            // The zero-length array means the procedure receives no @filter argument.
            IDataParameter[] parameters = new IDataParameter[0];
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetSalesManList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetSalesManList()。");

            DataTable dataTable = accessHandler.ExecuteQueryDataTable(cs);

            // As in the filtered version, an empty result gives a zero-length array rather than
            // null.
            if (dataTable.Rows.Count >= 1)
            {
                rtn = new SalesMan[dataTable.Rows.Count];

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    rtn[i] = new SalesMan();
                    rtn[i].SalesManId = dataTable.Rows[i]["salesManId"].ToString();
                    rtn[i].SalesManName = dataTable.Rows[i]["salesManName"].ToString();
                    rtn[i].Sex = dataTable.Rows[i]["sex"].ToString();
                    if (dataTable.Rows[i]["workDate"] != DBNull.Value)
                    {
                        DateTime tempDataTime = rtn[i].WorkDate;
                        DateTime.TryParse(dataTable.Rows[i]["WorkDate"].ToString(), out tempDataTime);
                        rtn[i].WorkDate = tempDataTime;
                    }
                    if (dataTable.Rows[i]["birthDate"] != DBNull.Value)
                    {
                        DateTime tempDataTime = rtn[i].BirthDate;
                        DateTime.TryParse(dataTable.Rows[i]["BirthDate"].ToString(), out tempDataTime);
                        rtn[i].BirthDate = tempDataTime;
                    }
                    rtn[i].CustomerId = dataTable.Rows[i]["customerId"].ToString();
                    rtn[i].EnglishName = dataTable.Rows[i]["EnglishName"].ToString();
                    rtn[i].NativePlace = dataTable.Rows[i]["nativePlace"].ToString();
                    rtn[i].People = dataTable.Rows[i]["people"].ToString();
                    rtn[i].Marriage = ((dataTable.Rows[i]["Marriage"] != DBNull.Value) && bool.Parse(dataTable.Rows[i]["Marriage"].ToString()));
                    rtn[i].IdCard = dataTable.Rows[i]["idCard"].ToString();
                    rtn[i].Learning = dataTable.Rows[i]["learning"].ToString();
                    rtn[i].Speciality = dataTable.Rows[i]["speciality"].ToString();
                    rtn[i].Accomplished = dataTable.Rows[i]["accomplished"].ToString();
                    rtn[i].Tel1 = dataTable.Rows[i]["Tel1"].ToString();
                    rtn[i].Tel2 = dataTable.Rows[i]["Tel2"].ToString();
                    rtn[i].Address = dataTable.Rows[i]["address"].ToString();
                    rtn[i].Department = dataTable.Rows[i]["department"].ToString();
                    rtn[i].Type = dataTable.Rows[i]["type"].ToString();
                    rtn[i].Status = dataTable.Rows[i]["status"].ToString();
                    rtn[i].Remark = dataTable.Rows[i]["remark"].ToString();
                }
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetSalesManList()。");

            return rtn;
        }

        /// <summary>
        /// Loads one salesman by id through pn_GetSalesMan. Returns null when the procedure returns
        /// no rows.
        /// </summary>
        public SalesMan GetSalesMan(string salesManId)
        {
            SalesMan rtn = null;

            DataAccess accessHandler = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[1];

            parameters[0] = accessHandler.AddParameter("@salesManId", DataAccess.DataType.VarcharType);
            parameters[0].Value = salesManId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetSalesMan";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetSalesMan(@salesManId:" + salesManId + ")。");

            DataTable dataTable = accessHandler.ExecuteQueryDataTable(cs);

            // Only the first row is read. Any further rows are ignored.
            if (dataTable.Rows.Count >= 1)
            {
                rtn = new SalesMan();
                rtn.SalesManId = dataTable.Rows[0]["salesManId"].ToString();
                rtn.SalesManName = dataTable.Rows[0]["salesManName"].ToString();
                rtn.Sex = dataTable.Rows[0]["sex"].ToString();
                if (dataTable.Rows[0]["workDate"] != DBNull.Value)
                {
                    DateTime tempDataTime = rtn.WorkDate;
                    DateTime.TryParse(dataTable.Rows[0]["WorkDate"].ToString(), out tempDataTime);
                    rtn.WorkDate = tempDataTime;
                }
                if (dataTable.Rows[0]["birthDate"] != DBNull.Value)
                {
                    DateTime tempDataTime = rtn.BirthDate;
                    DateTime.TryParse(dataTable.Rows[0]["BirthDate"].ToString(), out tempDataTime);
                    rtn.BirthDate = tempDataTime;
                }
                rtn.CustomerId = dataTable.Rows[0]["customerId"].ToString();
                rtn.EnglishName = dataTable.Rows[0]["EnglishName"].ToString();
                rtn.NativePlace = dataTable.Rows[0]["nativePlace"].ToString();
                rtn.People = dataTable.Rows[0]["people"].ToString();
                rtn.Marriage = ((dataTable.Rows[0]["Marriage"] != DBNull.Value) && bool.Parse(dataTable.Rows[0]["Marriage"].ToString()));
                rtn.IdCard = dataTable.Rows[0]["idCard"].ToString();
                rtn.Learning = dataTable.Rows[0]["learning"].ToString();
                rtn.Speciality = dataTable.Rows[0]["speciality"].ToString();
                rtn.Accomplished = dataTable.Rows[0]["accomplished"].ToString();
                rtn.Tel1 = dataTable.Rows[0]["Tel1"].ToString();
                rtn.Tel2 = dataTable.Rows[0]["Tel2"].ToString();
                rtn.Address = dataTable.Rows[0]["address"].ToString();
                rtn.Department = dataTable.Rows[0]["department"].ToString();
                rtn.Type = dataTable.Rows[0]["type"].ToString();
                rtn.Status = dataTable.Rows[0]["status"].ToString();
                rtn.Remark = dataTable.Rows[0]["remark"].ToString();
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetSalesMan(salesManId:" + salesManId + ")。");

            return rtn;
        }

        /// <summary>
        /// Loads one salesman through pn_GetSalesManByCustomerGroup using both the salesman id and
        /// a customer id. Returns null when no row comes back, and uses only the first row
        /// otherwise.
        /// </summary>
        public SalesMan GetSalesManByCustomerGroup(string salesManId, string customerId)
        {
            SalesMan rtn = null;

            DataAccess accessHandler = new DataAccess();

            IDataParameter[] parameters = new IDataParameter[2];

            parameters[0] = accessHandler.AddParameter("@salesManId", DataAccess.DataType.VarcharType);
            parameters[0].Value = salesManId;
            parameters[1] = accessHandler.AddParameter("@customerId", DataAccess.DataType.VarcharType);
            parameters[1].Value = customerId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetSalesManByCustomerGroup";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = parameters;

            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "执行存储过程pn_GetSalesManByCustomerGroup(@salesManId:" + salesManId + ",@customerId:" + customerId + ")。");

            DataTable dataTable = accessHandler.ExecuteQueryDataTable(cs);

            if (dataTable.Rows.Count >= 1)
            {
                rtn = new SalesMan();
                rtn.SalesManId = dataTable.Rows[0]["salesManId"].ToString();
                rtn.SalesManName = dataTable.Rows[0]["salesManName"].ToString();
                rtn.Sex = dataTable.Rows[0]["sex"].ToString();
                if (dataTable.Rows[0]["workDate"] != DBNull.Value)
                {
                    DateTime tempDataTime = rtn.WorkDate;
                    DateTime.TryParse(dataTable.Rows[0]["WorkDate"].ToString(), out tempDataTime);
                    rtn.WorkDate = tempDataTime;
                }
                if (dataTable.Rows[0]["birthDate"] != DBNull.Value)
                {
                    DateTime tempDataTime = rtn.BirthDate;
                    DateTime.TryParse(dataTable.Rows[0]["BirthDate"].ToString(), out tempDataTime);
                    rtn.BirthDate = tempDataTime;
                }
                rtn.CustomerId = dataTable.Rows[0]["customerId"].ToString();
                rtn.EnglishName = dataTable.Rows[0]["EnglishName"].ToString();
                rtn.NativePlace = dataTable.Rows[0]["nativePlace"].ToString();
                rtn.People = dataTable.Rows[0]["people"].ToString();
                rtn.Marriage = ((dataTable.Rows[0]["Marriage"] != DBNull.Value) && bool.Parse(dataTable.Rows[0]["Marriage"].ToString()));
                rtn.IdCard = dataTable.Rows[0]["idCard"].ToString();
                rtn.Learning = dataTable.Rows[0]["learning"].ToString();
                rtn.Speciality = dataTable.Rows[0]["speciality"].ToString();
                rtn.Accomplished = dataTable.Rows[0]["accomplished"].ToString();
                rtn.Tel1 = dataTable.Rows[0]["Tel1"].ToString();
                rtn.Tel2 = dataTable.Rows[0]["Tel2"].ToString();
                rtn.Address = dataTable.Rows[0]["address"].ToString();
                rtn.Department = dataTable.Rows[0]["department"].ToString();
                rtn.Type = dataTable.Rows[0]["type"].ToString();
                rtn.Status = dataTable.Rows[0]["status"].ToString();
                rtn.Remark = dataTable.Rows[0]["remark"].ToString();
            }

            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetSalesManByCustomerGroup(salesManId:" + salesManId + ",customerId:" + customerId + ")。");

            return rtn;
        }

        /// <summary>
        /// 判断是否有业务员资料
        /// </summary>
        /// <param name="salesManId"></param>
        /// <returns></returns>
        public bool IsExistsSalesMan(string salesManId)
        {
            // Unlike the other lookups, this one uses direct SQL against BuisnessMan, with the id
            // passed as a parameter instead of being concatenated into the text.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT COUNT(0) FROM BuisnessMan");
            strSql.AppendLine("WHERE BuisnessManid=@BuisnessManid");

            DataAccess db = new DataAccess();
            IDataParameter[] paras = new IDataParameter[1];
            paras[0] = db.AddParameter("@BuisnessManid", DataAccess.DataType.VarcharType);
            paras[0].Value = salesManId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = strSql.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = paras;

            // A null or DBNull scalar counts as "does not exist".
            object obj = db.ExecuteScalar(cs);
            if (obj == DBNull.Value || obj == null) return false;
            // The unboxing cast requires the scalar to be a boxed int. Any count of one or more
            // returns true.
            return (int)obj >= 1;
        }

        /// <summary>
        /// 取业务员资料
        /// </summary>
        /// <returns></returns>
        public DataSet GetBuisnessManDataSetByTimestamp(long timestamp)
        {
            // Checks whether the table has an UpdateTimeStamp column. The query text below and the
            // meaning of the timestamp argument both depend on this.
            bool hastimestamp = new GenericBusiness().IsExistColumn("BuisnessMan", "UpdateTimeStamp");

            StringBuilder strSql = new StringBuilder();
            // CustomerID is returned upper-cased with trailing spaces removed. When the stamp
            // column exists, it is returned twice: raw, and cast to BIGINT as _UpdateTimeStamp, so
            // callers can compare it with the long argument.
            strSql.AppendLine("SELECT BuisnessManID,Name,UPPER(RTRIM(CustomerID)) CustomerID,Sex,ShutOut" + (hastimestamp ? ",UpdateTimeStamp,CAST(UpdateTimeStamp AS BIGINT) _UpdateTimeStamp" : "") + " FROM BuisnessMan");
            if (hastimestamp)
            {
                // Only rows whose stamp, read as a number, is strictly greater than the argument
                // are returned, in ascending stamp order. Passing back the largest
                // _UpdateTimeStamp from one call therefore skips those rows on the next call.
                // Without the column, every row is returned unordered and the argument is ignored.
                strSql.AppendFormat("WHERE CAST(UpdateTimeStamp AS BIGINT)>{0} \n", timestamp);
                strSql.AppendLine("ORDER BY UpdateTimeStamp");
            }

            DataAccess db = new DataAccess();
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = strSql.ToString();
            cs.CommandType = CommandType.Text;

            // When ExecuteQueryDataSet gives null, null is returned. Otherwise the first table is
            // renamed BuisnessMan so callers can find it by that name.
            DataSet ds = db.ExecuteQueryDataSet(cs);
            if (ds == null)
                return null;
            else
            {
                ds.Tables[0].TableName = "BuisnessMan";
                return ds;
            }
        }
    }
}
