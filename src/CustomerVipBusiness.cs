/*
 * Reads and writes customer VIP card records in the CustomerVip table through the DataAccess
 * helper. Saving, listing and single-card lookups go through stored procedures, while the
 * existence checks, password updates, card exchange and validation use inline parameterized SQL.
 * Every method builds its own DataAccess and runs its own commands, so nothing is shared between
 * calls. All but GetBrandConsumeToVip switch the connection string when the UsingPtDatabase
 * setting is "true". In the lookup pairs, the version without a trailing 2 passes true to a shared
 * worker, which then also filters on and copies the extended member fields (postal code,
 * nationality, flag, loss-report time and so on), while the "2" version passes false.
 */
using System;
using System.Data;
using Dorvitec.Io;
using LorsaTix.Filter;
using LorsaTix.Base;
using Dorvitec.DB;
using System.Text;


namespace LorsaTix
{
    /// <summary>
    /// Has no fields, so an instance carries no state between calls and one instance can serve any
    /// number of requests.
    /// </summary>
    public class CustomerVipBusiness
    {
        public string SaveCustomerVip2(CustomerVip customerVip, bool autoNo)
        {
            // flag becomes @billState: 1 for Added, 2 for Modified, 3 for Deleted; it stays 0 only
            // on the early-return path, which never reaches the database.
            int flag = 0;
            switch (customerVip.ObjectState)
            {
                // Unchanged and any state outside the four listed return the current VipId at once
                // with no database work, so passing an untouched object costs nothing and changes
                // nothing.
                case ObjectState.Unchanged:
                default:
                    return customerVip.VipId;
                case ObjectState.Added:
                    flag = 1;
                    break;
                case ObjectState.Modified:
                    flag = 2;
                    break;
                case ObjectState.Deleted:
                    flag = 3;
                    break;
            }
            // A fresh DataAccess per call. Its default connection string is replaced only when the
            // setting equals exactly the lowercase text "true"; a missing setting, "True" or "1"
            // all leave the default in place because the comparison is ordinal.
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            // transBegin records whether BeginTransaction completed, so the catch block calls
            // Rollback only on a transaction that exists; a failure while creating or opening the
            // connection skips the rollback and just rethrows.
            bool transBegin = false;
            System.Data.IDbTransaction dbTransaction = null;
            try
            {
                // The connection is created and opened here so both commands below can run on it
                // under one transaction; the finally block closes it and clears ManualConnection
                // whether the save succeeded or failed.
                dataAccess.ManualConnection = true;
                dataAccess.Connection = dataAccess.NewConnection();
                dataAccess.Connection.Open();
                // The transaction starts before any parameter is built, so everything up to
                // Commit, including the optional postal-code update, belongs to it.
                dbTransaction = dataAccess.Connection.BeginTransaction();
                transBegin = true;
                
                // vipId starts as the caller's number and is replaced by the procedure's output
                // when one comes back. It is also the key for the postal-code update, which is why
                // that update must run after the procedure.
                string vipId = customerVip.VipId;

                DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
                // The length 37 must match the number of parameters filled below; adding a
                // parameter without raising it throws IndexOutOfRangeException at the new index.
                System.Data.IDataParameter[] param = new System.Data.IDataParameter[37];
                param[0] = dataAccess.AddParameter("@billState", DataAccess.DataType.dtInteger);
                param[0].Value = flag;                
                // @vipId is InputOutput with size 50: the caller's number goes in, and the
                // procedure may write a different value back, which is read after execution. The
                // size bounds how many characters can come back.
                param[1] = dataAccess.AddParameter("@vipId", DataAccess.DataType.dtString, 50);
                param[1].Direction = ParameterDirection.InputOutput;
                param[1].Value = customerVip.VipId;
                param[2] = dataAccess.AddParameter("@vipName", DataAccess.DataType.dtString);
                param[2].Value = customerVip.VipName;
                param[3] = dataAccess.AddParameter("@discount", DataAccess.DataType.dtCurrency);
                param[3].Value = customerVip.Discount;
                param[4] = dataAccess.AddParameter("@beginDate", DataAccess.DataType.dtDateTime);
                // A date equal to DateTime.MinValue counts as not entered, and the parameter is
                // left without a value instead of sending year 1, which also lies outside the
                // range SQL Server's datetime type accepts. The same rule applies to expire, birth
                // and input dates below.
                if (customerVip.BeginDate > System.DateTime.MinValue)
                    param[4].Value = customerVip.BeginDate;
                param[5] = dataAccess.AddParameter("@expireDate", DataAccess.DataType.dtDateTime);
                if (customerVip.ExpireDate > System.DateTime.MinValue)
                    param[5].Value = customerVip.ExpireDate;
                param[6] = dataAccess.AddParameter("@sex", DataAccess.DataType.dtString);
                param[6].Value = customerVip.Sex;
                param[7] = dataAccess.AddParameter("@birthDate", DataAccess.DataType.dtDateTime);
                if (customerVip.BirthDate > System.DateTime.MinValue)
                    param[7].Value = customerVip.BirthDate;
                param[8] = dataAccess.AddParameter("@height", DataAccess.DataType.dtString);
                param[8].Value = customerVip.Height;
                param[9] = dataAccess.AddParameter("@weight", DataAccess.DataType.dtString);
                param[9].Value = customerVip.Weight;
                param[10] = dataAccess.AddParameter("@shoeSize", DataAccess.DataType.dtString);
                param[10].Value = customerVip.ShoeSize;
                param[11] = dataAccess.AddParameter("@tel", DataAccess.DataType.dtString);
                param[11].Value = customerVip.Tel;
                param[12] = dataAccess.AddParameter("@email", DataAccess.DataType.dtString);
                param[12].Value = customerVip.Email;
                param[13] = dataAccess.AddParameter("@address", DataAccess.DataType.dtString);
                param[13].Value = customerVip.Address;
                param[14] = dataAccess.AddParameter("@remark", DataAccess.DataType.dtString);
                param[14].Value = customerVip.Remark;
                param[15] = dataAccess.AddParameter("@engName", DataAccess.DataType.dtString);
                param[15].Value = customerVip.EngName;
                param[16] = dataAccess.AddParameter("@idCard", DataAccess.DataType.dtString);
                param[16].Value = customerVip.IdCard;
                param[17] = dataAccess.AddParameter("@work", DataAccess.DataType.dtString);
                param[17].Value = customerVip.Work;
                param[18] = dataAccess.AddParameter("@earning", DataAccess.DataType.dtString);
                param[18].Value = customerVip.Earning;
                param[19] = dataAccess.AddParameter("@mobileTel", DataAccess.DataType.dtString);
                param[19].Value = customerVip.MobileTel;
                param[20] = dataAccess.AddParameter("@encryptVip", DataAccess.DataType.dtString);
                param[20].Value = customerVip.EncryptVIP;
                param[21] = dataAccess.AddParameter("@frockSize", DataAccess.DataType.dtString);
                param[21].Value = customerVip.FrockSize;
                param[22] = dataAccess.AddParameter("@downSize", DataAccess.DataType.dtString);
                param[22].Value = customerVip.DownSize;
                param[23] = dataAccess.AddParameter("@leiBie", DataAccess.DataType.dtString);
                param[23].Value = customerVip.LeiBie;
                param[24] = dataAccess.AddParameter("@waistLine", DataAccess.DataType.dtString);
                param[24].Value = customerVip.WaistLine;
                param[25] = dataAccess.AddParameter("@customerId", DataAccess.DataType.dtString);
                param[25].Value = customerVip.CustomerId;
                param[26] = dataAccess.AddParameter("@group", DataAccess.DataType.dtString);
                param[26].Value = customerVip.Group;
                param[27] = dataAccess.AddParameter("@vipGrade", DataAccess.DataType.dtString);
                param[27].Value = customerVip.VipGrade;
                param[28] = dataAccess.AddParameter("@rgUser", DataAccess.DataType.dtString);
                param[28].Value = customerVip.RgUser;
                param[29] = dataAccess.AddParameter("@jbUser", DataAccess.DataType.dtString);
                param[29].Value = customerVip.JbUser;
                param[30] = dataAccess.AddParameter("@payCardUser", DataAccess.DataType.dtString);
                param[30].Value = customerVip.PayCardUser;
                param[31] = dataAccess.AddParameter("@useStatus", DataAccess.DataType.dtString);
                param[31].Value = customerVip.UseStatus;
                param[32] = dataAccess.AddParameter("@hisIntegral", DataAccess.DataType.dtString);
                param[32].Value = customerVip.HisIntegral;
                param[33] = dataAccess.AddParameter("@information", DataAccess.DataType.dtString);
                param[33].Value = customerVip.Information;
                param[34] = dataAccess.AddParameter("@imprest", DataAccess.DataType.dtString);
                param[34].Value = customerVip.Imprest;
                param[35] = dataAccess.AddParameter("@inputDate", DataAccess.DataType.dtDateTime);
                if (customerVip.InputDate > System.DateTime.MinValue)
                    param[35].Value = customerVip.InputDate;
                // @AutoNo is 1 when autoNo is true and 0 otherwise; the integer form is what the
                // procedure receives.
                param[36] = dataAccess.AddParameter("@AutoNo", DataAccess.DataType.dtInteger);
                param[36].Value = (autoNo ? 1 : 0);
                // Runs as a stored procedure call, so the name here must match the procedure in
                // the database.
                cmd.CommandText = "pn_SaveCustomerVip2";
                cmd.Parameters = param;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                // Runs the procedure on the opened connection within dbTransaction, so its writes
                // are not committed until Commit below and are undone if a later step fails.
                dataAccess.NewCommand(cmd, dataAccess.Connection, dbTransaction).ExecuteNonQuery();

                // The output value is read only after execution. DBNull or null means no number
                // came back, and the caller's VipId is kept. Example: sending "A100" with output
                // "A100" returns "A100", and sending "A100" with output DBNull also returns
                // "A100".
                if (param[1].Value != System.DBNull.Value && param[1].Value != null)
                    vipId = param[1].Value.ToString();

                //更新邮编
                if (!string.IsNullOrEmpty(customerVip.PostalCode))
                {
                    // The postal code is written by a separate statement because
                    // pn_SaveCustomerVip2 receives no postal-code parameter. A null or empty code
                    // skips this update and leaves any stored code unchanged.
                    DataAccess.CommandStruct cmdUpdateRecord = new DataAccess.CommandStruct();

                    IDataParameter[] parms6 = new IDataParameter[2];
                    parms6[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.dtString);
                    parms6[1] = dataAccess.AddParameter("@PostalCode", DataAccess.DataType.dtString);
                    parms6[0].Value = vipId;
                    parms6[1].Value = customerVip.PostalCode;

                    // Matches on Vip using the number returned by the procedure. If no row has
                    // that number, zero rows change and no error is raised.
                    cmdUpdateRecord.CommandText = string.Format("UPDATE CustomerVip SET PostalCode=@PostalCode WHERE Vip=@Vip");
                    cmdUpdateRecord.Parameters = parms6;
                    cmdUpdateRecord.CommandType = System.Data.CommandType.Text;

                    dataAccess.NewCommand(cmdUpdateRecord, dataAccess.Connection, dbTransaction).ExecuteNonQuery();
                }
                // Commit is reached only after both statements succeed; an exception from either
                // jumps to the catch, which rolls both back.
                dbTransaction.Commit();

                return vipId;
            }
            catch (Exception ex)
            {
                // Rollback runs only when BeginTransaction ran. The exception is then rethrown, so
                // a failed save always reaches the caller as an exception and never as a return
                // value.
                if (transBegin)
                    dbTransaction.Rollback();

                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, after the commit or rollback, so the
                // connection opened above is closed on every path.
                dataAccess.Close();
                dataAccess.ManualConnection = false;
            }
        }

        public string SaveCustomerVip(CustomerVip customerVip)
        {
            // Uses the same state-to-@billState mapping and the same early return for unchanged
            // objects as SaveCustomerVip2.
            int flag = 0;
            switch (customerVip.ObjectState)
            {
                case ObjectState.Unchanged:
                default:
                    return customerVip.VipId;
                case ObjectState.Added:
                    flag = 1;
                    break;
                case ObjectState.Modified:
                    flag = 2;
                    break;
                case ObjectState.Deleted:
                    flag = 3;
                    break;
            }
            
            // Same connection choice as in SaveCustomerVip2, but the helper manages the connection
            // itself here; no connection or transaction is opened in this method.
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }

            DataAccess.CommandStruct cmd = new DataAccess.CommandStruct();
            // The length 45 must equal the highest index filled below plus one.
            System.Data.IDataParameter[] param = new System.Data.IDataParameter[45];
            param[0] = dataAccess.AddParameter("@billState", DataAccess.DataType.dtInteger);
            param[0].Value = flag;
            // InputOutput, so a number chosen by the procedure comes back in param[1].Value after
            // execution.
            param[1] = dataAccess.AddParameter("@vipId", DataAccess.DataType.dtString, 50);
            param[1].Direction = ParameterDirection.InputOutput;
            param[1].Value = customerVip.VipId;
            param[2] = dataAccess.AddParameter("@vipName", DataAccess.DataType.dtString);
            param[2].Value = customerVip.VipName;
            param[3] = dataAccess.AddParameter("@discount", DataAccess.DataType.dtCurrency);
            param[3].Value = customerVip.Discount;
            param[4] = dataAccess.AddParameter("@beginDate", DataAccess.DataType.dtDateTime);
            if (customerVip.BeginDate > System.DateTime.MinValue)
                param[4].Value = customerVip.BeginDate;
            param[5] = dataAccess.AddParameter("@expireDate", DataAccess.DataType.dtDateTime);
            if (customerVip.ExpireDate > System.DateTime.MinValue)
                param[5].Value = customerVip.ExpireDate;
            param[6] = dataAccess.AddParameter("@sex", DataAccess.DataType.dtString);
            param[6].Value = customerVip.Sex;
            param[7] = dataAccess.AddParameter("@birthDate", DataAccess.DataType.dtDateTime);
            if (customerVip.BirthDate > System.DateTime.MinValue)
                param[7].Value = customerVip.BirthDate;
            param[8] = dataAccess.AddParameter("@height", DataAccess.DataType.dtString);
            param[8].Value = customerVip.Height;
            param[9] = dataAccess.AddParameter("@weight", DataAccess.DataType.dtString);
            param[9].Value = customerVip.Weight;
            param[10] = dataAccess.AddParameter("@shoeSize", DataAccess.DataType.dtString);
            param[10].Value = customerVip.ShoeSize;
            param[11] = dataAccess.AddParameter("@tel", DataAccess.DataType.dtString);
            param[11].Value = customerVip.Tel;
            param[12] = dataAccess.AddParameter("@email", DataAccess.DataType.dtString);
            param[12].Value = customerVip.Email;
            param[13] = dataAccess.AddParameter("@address", DataAccess.DataType.dtString);
            param[13].Value = customerVip.Address;
            param[14] = dataAccess.AddParameter("@remark", DataAccess.DataType.dtString);
            param[14].Value = customerVip.Remark;
            param[15] = dataAccess.AddParameter("@engName", DataAccess.DataType.dtString);
            param[15].Value = customerVip.EngName;
            param[16] = dataAccess.AddParameter("@idCard", DataAccess.DataType.dtString);
            param[16].Value = customerVip.IdCard;
            param[17] = dataAccess.AddParameter("@work", DataAccess.DataType.dtString);
            param[17].Value = customerVip.Work;
            param[18] = dataAccess.AddParameter("@earning", DataAccess.DataType.dtString);
            param[18].Value = customerVip.Earning;
            param[19] = dataAccess.AddParameter("@mobileTel", DataAccess.DataType.dtString);
            param[19].Value = customerVip.MobileTel;
            param[20] = dataAccess.AddParameter("@encryptVip", DataAccess.DataType.dtString);
            param[20].Value = customerVip.EncryptVIP;
            param[21] = dataAccess.AddParameter("@frockSize", DataAccess.DataType.dtString);
            param[21].Value = customerVip.FrockSize;
            param[22] = dataAccess.AddParameter("@downSize", DataAccess.DataType.dtString);
            param[22].Value = customerVip.DownSize;
            param[23] = dataAccess.AddParameter("@leiBie", DataAccess.DataType.dtString);
            param[23].Value = customerVip.LeiBie;
            param[24] = dataAccess.AddParameter("@waistLine", DataAccess.DataType.dtString);
            param[24].Value = customerVip.WaistLine;
            param[25] = dataAccess.AddParameter("@customerId", DataAccess.DataType.dtString);
            param[25].Value = customerVip.CustomerId;
            param[26] = dataAccess.AddParameter("@group", DataAccess.DataType.dtString);
            param[26].Value = customerVip.Group;
            param[27] = dataAccess.AddParameter("@vipGrade", DataAccess.DataType.dtString);
            param[27].Value = customerVip.VipGrade;
            param[28] = dataAccess.AddParameter("@rgUser", DataAccess.DataType.dtString);
            param[28].Value = customerVip.RgUser;
            param[29] = dataAccess.AddParameter("@jbUser", DataAccess.DataType.dtString);
            param[29].Value = customerVip.JbUser;
            param[30] = dataAccess.AddParameter("@payCardUser", DataAccess.DataType.dtString);
            param[30].Value = customerVip.PayCardUser;
            param[31] = dataAccess.AddParameter("@useStatus", DataAccess.DataType.dtString);
            param[31].Value = customerVip.UseStatus;
            param[32] = dataAccess.AddParameter("@hisIntegral", DataAccess.DataType.dtString);
            param[32].Value = customerVip.HisIntegral;
            param[33] = dataAccess.AddParameter("@information", DataAccess.DataType.dtString);
            param[33].Value = customerVip.Information;
            param[34] = dataAccess.AddParameter("@imprest", DataAccess.DataType.dtString);
            param[34].Value = customerVip.Imprest;
            param[35] = dataAccess.AddParameter("@inputDate", DataAccess.DataType.dtDateTime);
            if (customerVip.InputDate > System.DateTime.MinValue)
                param[35].Value = customerVip.InputDate;
            // The extended fields start here. They are sent even when null or empty, so unlike
            // SaveCustomerVip2, a blank PostalCode reaches the procedure instead of being skipped.
            param[36] = dataAccess.AddParameter("@PostalCode", DataAccess.DataType.dtString);
            param[36].Value = customerVip.PostalCode;
            param[37] = dataAccess.AddParameter("@Nationality", DataAccess.DataType.dtString);
            param[37].Value = customerVip.Nationality;
            param[38] = dataAccess.AddParameter("@MobileTel2", DataAccess.DataType.dtString);
            param[38].Value = customerVip.MobileTel2;
            param[39] = dataAccess.AddParameter("@MarketCodeType", DataAccess.DataType.dtString);
            param[39].Value = customerVip.MarketCodeType;
            param[40] = dataAccess.AddParameter("@Status", DataAccess.DataType.dtString);
            param[40].Value = customerVip.Status;
            param[41] = dataAccess.AddParameter("@FeedBackMode", DataAccess.DataType.dtString);
            param[41].Value = customerVip.FeedBackMode;
            param[42] = dataAccess.AddParameter("@OriginalCustomer", DataAccess.DataType.dtString);
            param[42].Value = customerVip.OriginalCustomer;
            param[43] = dataAccess.AddParameter("@AgeBound", DataAccess.DataType.dtString);
            param[43].Value = customerVip.AgeBound;
            // The password is passed exactly as held in the object; this method does not transform
            // it.
            param[44] = dataAccess.AddParameter("@Passwords", DataAccess.DataType.dtString);
            param[44].Value = customerVip.Passwords;
            cmd.CommandText = "pn_SaveCustomerVip";
            cmd.Parameters = param;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            // One call with no transaction opened here, so whether the save is all-or-nothing
            // depends on the procedure itself.
            dataAccess.ExecuteNonQuery(cmd);

            // Writes the returned number into the caller's object before returning it; DBNull or
            // null keeps the existing VipId.
            if (param[1].Value != System.DBNull.Value && param[1].Value != null)
                customerVip.VipId = param[1].Value.ToString();

            return customerVip.VipId;
        }

        #region 获取客户VIP名单
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlValue(string value)
        {
            // Doubles each single quote so the value stays inside the surrounding '...' literal;
            // for example, it's becomes it''s. Null is returned unchanged. LIKE wildcards such as
            // % and _ are left as they are, so a value containing them acts as a pattern.
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// BaseParseFilter
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="useVip"></param>
        /// <returns></returns>
        private string BaseParseFilter(CustomerVipFilter filter, bool useVip)
        {
            // Builds a SQL condition fragment from every populated filter property, in the order
            // the properties appear below. Each clause begins with " AND ", so the result is
            // either empty or text meant to follow an existing WHERE condition. Text fields match
            // as substrings with LIKE '%value%', and date bounds are inclusive. Example: VipName
            // "abc" plus BeginInputDate 2020-01-05 gives " AND name like '%abc%' AND
            // Input_Date>='2020-01-05'".
            string style1 = " like '%";
            string style2 = "%'";
            string equal = "=";
            string moreThan = ">";
            string lessThan = "<";
            string quote = "'";
            string str = "";
            // For every string criterion, both null and empty mean no restriction; only a
            // non-empty value adds a clause.
            if (filter.VipId != null)
            {
                if (!filter.VipId.Equals(""))
                    str += " AND Vip" + style1 + SqlValue(filter.VipId) + style2;
            }
            if (filter.VipName != null)
            {
                if (!filter.VipName.Equals(""))
                    str += " AND name" + style1 + SqlValue(filter.VipName) + style2;
            }
            // Discount is matched as text with LIKE, so a value of 8 matches any discount whose
            // text form contains the digit 8, such as 0.8 or 18.
            if (filter.Discount != null)
            {
                if (!filter.Discount.Equals(""))
                    str += " AND Discount" + style1 + SqlValue(filter.Discount) + style2;
            }
            // The column name begaindate is kept as written in the table. Dates become
            // 'yyyy-MM-dd' literals, which stand for midnight at the start of that day.
            if (filter.BeginBeginDate > System.DateTime.MinValue)
                str += " AND begaindate" + moreThan + equal + quote + filter.BeginBeginDate.ToString("yyyy-MM-dd") + quote;
            // An upper bound compares against midnight at the start of the given day. If the
            // column holds times, a value of 2020-01-05 14:00 fails <= '2020-01-05'.
            if (filter.EndBeginDate > System.DateTime.MinValue)
                str += " AND begaindate" + lessThan + equal + quote + filter.EndBeginDate.ToString("yyyy-MM-dd") + quote;
            if (filter.BeginExpireDate > System.DateTime.MinValue)
                str += " AND ExpireDate" + moreThan + equal + quote + filter.BeginExpireDate.ToString("yyyy-MM-dd") + quote;
            if (filter.EndExpireDate > System.DateTime.MinValue)
                str += " AND ExpireDate" + lessThan + equal + quote + filter.EndExpireDate.ToString("yyyy-MM-dd") + quote;
            // Birthday bounds compare month and day only: CONVERT style 112 gives yyyymmdd,
            // RIGHT(...,4) keeps mmdd, and that is compared with the filter date formatted as
            // MMdd. Example: a birth date of 1990-03-15 becomes '0315' and passes a 0301 to 0331
            // range in any year. A range spanning the year end, such as 1225 to 0105, selects
            // nothing, since no mmdd is both >= 1225 and <= 0105.
            if (filter.BeginBirthDate > System.DateTime.MinValue)
                str += " AND RIGHT(CONVERT(CHAR(8),BirthDate,112),4)>='" + filter.BeginBirthDate.ToString("MMdd") + "'";
            if (filter.EndBirthDate > System.DateTime.MinValue)
                str += " AND RIGHT(CONVERT(CHAR(8),BirthDate,112),4)<='" + filter.EndBirthDate.ToString("MMdd") + "'";
            if (filter.Sex != null)
            {
                if (!filter.Sex.Equals(""))
                    str += " AND Sex" + style1 + SqlValue(filter.Sex) + style2;
            }
            if (filter.Height != null)
            {
                if (!filter.Height.Equals(""))
                    str += " AND Height" + style1 + SqlValue(filter.Height) + style2;
            }
            if (filter.Weight != null)
            {
                if (!filter.Weight.Equals(""))
                    str += " AND Weight" + style1 + SqlValue(filter.Weight) + style2;
            }
            if (filter.ShoeSize != null)
            {
                if (!filter.ShoeSize.Equals(""))
                    str += " AND ShoeSize" + style1 + SqlValue(filter.ShoeSize) + style2;
            }
            if (filter.Tel != null)
            {
                if (!filter.Tel.Equals(""))
                    str += " AND Tel" + style1 + SqlValue(filter.Tel) + style2;
            }
            if (filter.Email != null)
            {
                if (!filter.Email.Equals(""))
                    str += " AND Email" + style1 + SqlValue(filter.Email) + style2;
            }
            if (filter.Address != null)
            {
                if (!filter.Address.Equals(""))
                    str += " AND Address" + style1 + SqlValue(filter.Address) + style2;
            }
            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    str += " AND Remark" + style1 + SqlValue(filter.Remark) + style2;
            }
            if (filter.EngName != null)
            {
                if (!filter.EngName.Equals(""))
                    str += " AND EngName" + style1 + SqlValue(filter.EngName) + style2;
            }
            if (filter.IdCard != null)
            {
                if (!filter.IdCard.Equals(""))
                    str += " AND IdCard" + style1 + SqlValue(filter.IdCard) + style2;
            }
            if (filter.Work != null)
            {
                // Work and Group are bracketed because both are reserved words in T-SQL and would
                // otherwise break the statement.
                if (!filter.Work.Equals(""))
                    str += " AND [Work]" + style1 + SqlValue(filter.Work) + style2;
            }
            if (filter.Earning != null)
            {
                if (!filter.Earning.Equals(""))
                    str += " AND Earning" + style1 + SqlValue(filter.Earning) + style2;
            }
            if (filter.MobileTel != null)
            {
                // One mobile value searches both MobileTel and MobileTel3. ISNULL turns NULL
                // columns into '' before the LIKE, and the parentheses keep the OR inside its own
                // clause, so it does not loosen the rest of the AND chain.
                if (!filter.MobileTel.Equals(""))
                    str += " AND (ISNULL(MobileTel,'')" + style1 + SqlValue(filter.MobileTel) + style2 + " OR ISNULL(MobileTel3,'')" + style1 + SqlValue(filter.MobileTel) + style2 + ")";
            }
            if (filter.EncryptVIP != null)
            {
                if (!filter.EncryptVIP.Equals(""))
                    str += " AND EncryptVIP" + style1 + SqlValue(filter.EncryptVIP) + style2;
            }
            if (filter.FrockSize != null)
            {
                if (!filter.FrockSize.Equals(""))
                    str += " AND FrockSize" + style1 + SqlValue(filter.FrockSize) + style2;
            }
            if (filter.DownSize != null)
            {
                if (!filter.DownSize.Equals(""))
                    str += " AND DownSize" + style1 + SqlValue(filter.DownSize) + style2;
            }
            if (filter.LeiBie != null)
            {
                if (!filter.LeiBie.Equals(""))
                    str += " AND LeiBie" + style1 + SqlValue(filter.LeiBie) + style2;
            }
            if (filter.WaistLine != null)
            {
                if (!filter.WaistLine.Equals(""))
                    str += " AND WaistLine" + style1 + SqlValue(filter.WaistLine) + style2;
            }
            if (filter.CustomerId != null)
            {
                // The filter property CustomerId maps to the column Customer_Id.
                if (!filter.CustomerId.Equals(""))
                    str += " AND Customer_Id" + style1 + SqlValue(filter.CustomerId) + style2;
            }
            if (filter.Group != null)
            {
                // Bracketed for the same reason as [Work]: GROUP is a T-SQL keyword.
                if (!filter.Group.Equals(""))
                    str += " AND [Group]" + style1 + SqlValue(filter.Group) + style2;
            }
            if (filter.VipGrade != null)
            {
                if (!filter.VipGrade.Equals(""))
                    str += " AND VipGrade" + style1 + SqlValue(filter.VipGrade) + style2;
            }
            if (filter.RgUser != null)
            {
                if (!filter.RgUser.Equals(""))
                    str += " AND RgUser" + style1 + SqlValue(filter.RgUser) + style2;
            }
            if (filter.JbUser != null)
            {
                if (!filter.JbUser.Equals(""))
                    str += " AND JbUser" + style1 + SqlValue(filter.JbUser) + style2;
            }
            if (filter.PayCardUser != null)
            {
                if (!filter.PayCardUser.Equals(""))
                    str += " AND PayCardUser" + style1 + SqlValue(filter.PayCardUser) + style2;
            }
            if (filter.UseStatus != null)
            {
                if (!filter.UseStatus.Equals(""))
                    str += " AND UseStatus" + style1 + SqlValue(filter.UseStatus) + style2;
            }
            if (filter.HisIntegral != null)
            {
                if (!filter.HisIntegral.Equals(""))
                    str += " AND HisIntegral" + style1 + SqlValue(filter.HisIntegral) + style2;
            }
            if (filter.Information != null)
            {
                if (!filter.Information.Equals(""))
                    str += " AND Information" + style1 + SqlValue(filter.Information) + style2;
            }
            // Input-date bounds follow the same inclusive 'yyyy-MM-dd' rule as the begin and
            // expire dates above.
            if (filter.BeginInputDate > System.DateTime.MinValue)
                str += " AND Input_Date" + moreThan + equal + quote + filter.BeginInputDate.ToString("yyyy-MM-dd") + quote;

            if (filter.EndInputDate > System.DateTime.MinValue)
                str += " AND Input_Date" + lessThan + equal + quote + filter.EndInputDate.ToString("yyyy-MM-dd") + quote;

            // Posted adds a clause only for 0 or 1; any other value, such as -1, means no
            // restriction. A NULL Posted in the table counts as 0.
            if (filter.Posted == 1 || filter.Posted == 0)
                str += " AND ISNULL(Posted,0)=" + filter.Posted.ToString();

            // The clauses in this block are added only on the ParseFilter path. ParseFilter2
            // ignores Flag, OldVip, MobileTel2 and the loss-report bounds even when they are set.
            if (useVip)
            {
                // Flag follows the same 0-or-1 rule as Posted, with NULL counting as 0.
                if (filter.Flag == 1 || filter.Flag == 0)
                    str += " AND ISNULL(Flag,0)=" + filter.Flag.ToString();
                if (filter.OldVip != null)
                {
                    if (!string.IsNullOrEmpty(filter.OldVip))
                        str += " AND OldVip" + style1 + SqlValue(filter.OldVip) + style2;
                }
                if (filter.MobileTel2 != null)
                {
                    if (!string.IsNullOrEmpty(filter.MobileTel2))
                        str += " AND MobileTel2" + style1 + SqlValue(filter.MobileTel2) + style2;
                }
                // Loss-report bounds use DATEDIFF(DAY, bound, LossReportTime), which counts day
                // boundaries, so the whole bound day is included at both ends. Example: a bound of
                // 2020-01-05 10:00 and a report at 2020-01-05 08:00 give 0 and pass. The bound is
                // written with DateTime.ToString() in the current culture, so the database server
                // must be able to read that format.
                if (filter.BeginLossReportTime > System.DateTime.MinValue)
                    str += " AND DATEDIFF(DAY," + quote + filter.BeginLossReportTime.ToString() + quote + ",LossReportTime)>=0";
                if (filter.EndLossReportTime > System.DateTime.MinValue)
                    str += " AND DATEDIFF(DAY," + quote + filter.EndLossReportTime.ToString() + quote + ",LossReportTime)<=0";
            }

            //营业员
            if (filter.BusinessManID != null)
            {
                // Salesperson ID is matched as a substring, like the other text fields.
                if (!filter.BusinessManID.Equals(""))
                    str += " AND BusinessManID" + style1 + SqlValue(filter.BusinessManID) + style2;
            }

            //营业员名称
            if (filter.BusinessManName != null)
            {
                // The salesperson name is matched through an EXISTS subquery on the table
                // BuisnessMan (spelled this way in the SQL), linked on z.BusinessManID. The
                // fragment therefore works only where the query receiving it gives the alias z to
                // the rows that carry BusinessManID.
                if (!filter.BusinessManName.Equals(""))
                    str += " AND EXISTS( SELECT 1 FROM BuisnessMan WHERE Name" + style1 + SqlValue(filter.BusinessManName) + style2 + " AND BuisnessManID = z.BusinessManID )";
            }

            // Returns "" when no criterion is set; callers still pass that empty string on as
            // @filter.
            return str;
        }
        /// <summary>
        /// 对CustomerVipFilter实例进行解析，得到vip查询语句
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string ParseFilter2(CustomerVipFilter filter)
        {
            // The base condition without the VIP-only clauses; GetBaseCustomerVipListByFilter uses
            // it when userVip is false.
            return BaseParseFilter(filter, false);
        }
        /// <summary>
        /// 对CustomerVipFilter实例进行解析，得到vip查询语句 
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string ParseFilter(CustomerVipFilter filter)
        {
            // The full condition, including the Flag, OldVip, MobileTel2 and loss-report clauses.
            return BaseParseFilter(filter, true);
        }
        /// <summary>
        /// 获取VIP客户资料，根据过滤条件
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private CustomerVip[] GetBaseCustomerVipListByFilter(string userNo, CustomerVipFilter filter, bool userVip)
        {
            // Starts as an empty array, so a query with no rows returns a zero-length array rather
            // than null.
            CustomerVip[] customerVipArray = new CustomerVip[0];
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            // The caller's user number goes to the procedure unchanged, alongside the built
            // condition.
            IDataParameter[] parms = new IDataParameter[2];
            parms[0] = dataAccess.AddParameter("@UserNo", DataAccess.DataType.dtString);
            parms[0].Value = userNo;
            parms[1] = dataAccess.AddParameter("@filter", DataAccess.DataType.dtString);
            // userVip picks which condition builder runs; the same flag later decides which
            // columns are copied.
            parms[1].Value = userVip ? ParseFilter(filter) : ParseFilter2(filter);
            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetCustomerVipList";
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters = parms;
            // Every column named below must exist in the returned table, because indexing a
            // DataRow with a missing column name throws ArgumentException, even inside the DBNull
            // checks.
            DataTable dt = dataAccess.ExecuteQueryDataTable(command);
            // One CustomerVip is built per returned row, in the order the procedure returns them.
            if (dt.Rows.Count >= 1)
            {
                customerVipArray = new CustomerVip[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    customerVipArray[i] = new CustomerVip();
                    // vip, name and sex are read with ToString and no DBNull check; a NULL becomes
                    // an empty string, because DBNull.ToString() returns "".
                    customerVipArray[i].VipId = dt.Rows[i]["vip"].ToString();
                    customerVipArray[i].VipName = dt.Rows[i]["name"].ToString();
                    // decimal.Parse on the text form uses the current culture; a DBNull discount
                    // leaves Discount at its default.
                    if (dt.Rows[i]["discount"] != System.DBNull.Value)
                        customerVipArray[i].Discount = decimal.Parse(dt.Rows[i]["discount"].ToString());
                    if (dt.Rows[i]["begaindate"] != System.DBNull.Value)
                    {
                        // If parsing fails, TryParse sets tempDate to DateTime.MinValue, so the
                        // value loaded beforehand is overwritten either way. MinValue then reads
                        // as "no date" in the save and filter code of this class.
                        DateTime tempDate = customerVipArray[i].BeginDate;
                        System.DateTime.TryParse(dt.Rows[i]["begaindate"].ToString(), out tempDate);
                        customerVipArray[i].BeginDate = tempDate;
                    }
                    if (dt.Rows[i]["expiredate"] != System.DBNull.Value)
                    {
                        DateTime tempDate = customerVipArray[i].ExpireDate;
                        System.DateTime.TryParse(dt.Rows[i]["ExpireDate"].ToString(), out tempDate);
                        customerVipArray[i].ExpireDate = tempDate;
                    }
                    customerVipArray[i].Sex = dt.Rows[i]["sex"].ToString();
                    if (dt.Rows[i]["birthDate"] != System.DBNull.Value)
                    {
                        DateTime tempDate = customerVipArray[i].BirthDate;
                        System.DateTime.TryParse(dt.Rows[i]["BirthDate"].ToString(), out tempDate);
                        customerVipArray[i].BirthDate = tempDate;
                    }
                    // A DataRow column lookup ignores case when there is no exact-case match, so
                    // "Height" in the check and "height" in the read address the same column. The
                    // same holds for the other mixed-case pairs below.
                    if (dt.Rows[i]["Height"] != System.DBNull.Value && dt.Rows[i]["Height"] != null)
                        customerVipArray[i].Height = dt.Rows[i]["height"].ToString();
                    if (dt.Rows[i]["weight"] != System.DBNull.Value && dt.Rows[i]["weight"] != null)
                        customerVipArray[i].Weight = dt.Rows[i]["weight"].ToString();
                    if (dt.Rows[i]["shoeSize"] != System.DBNull.Value && dt.Rows[i]["shoeSize"] != null)
                        customerVipArray[i].ShoeSize = dt.Rows[i]["shoeSize"].ToString();
                    if (dt.Rows[i]["tel"] != System.DBNull.Value && dt.Rows[i]["tel"] != null)
                        customerVipArray[i].Tel = dt.Rows[i]["tel"].ToString();
                    if (dt.Rows[i]["email"] != System.DBNull.Value && dt.Rows[i]["email"] != null)
                        customerVipArray[i].Email = dt.Rows[i]["email"].ToString();
                    if (dt.Rows[i]["address"] != System.DBNull.Value && dt.Rows[i]["address"] != null)
                        customerVipArray[i].Address = dt.Rows[i]["address"].ToString();
                    if (dt.Rows[i]["remark"] != System.DBNull.Value && dt.Rows[i]["remark"] != null)
                        customerVipArray[i].Remark = dt.Rows[i]["remark"].ToString();
                    if (dt.Rows[i]["engName"] != System.DBNull.Value && dt.Rows[i]["engName"] != null)
                        customerVipArray[i].EngName = dt.Rows[i]["engName"].ToString();
                    if (dt.Rows[i]["idCard"] != System.DBNull.Value && dt.Rows[i]["idCard"] != null)
                        customerVipArray[i].IdCard = dt.Rows[i]["idCard"].ToString();
                    if (dt.Rows[i]["work"] != System.DBNull.Value && dt.Rows[i]["work"] != null)
                        customerVipArray[i].Work = dt.Rows[i]["work"].ToString();
                    if (dt.Rows[i]["earning"] != System.DBNull.Value && dt.Rows[i]["earning"] != null)
                        customerVipArray[i].Earning = dt.Rows[i]["earning"].ToString();
                    if (dt.Rows[i]["mobileTel"] != System.DBNull.Value && dt.Rows[i]["mobileTel"] != null)
                        customerVipArray[i].MobileTel = dt.Rows[i]["mobileTel"].ToString();
                    if (dt.Rows[i]["encryptVip"] != System.DBNull.Value && dt.Rows[i]["encryptVip"] != null)
                        customerVipArray[i].EncryptVIP = dt.Rows[i]["encryptVip"].ToString();
                    if (dt.Rows[i]["frockSize"] != System.DBNull.Value && dt.Rows[i]["frockSize"] != null)
                        customerVipArray[i].FrockSize = dt.Rows[i]["frockSize"].ToString();
                    if (dt.Rows[i]["downSize"] != System.DBNull.Value && dt.Rows[i]["downSize"] != null)
                        customerVipArray[i].DownSize = dt.Rows[i]["downSize"].ToString();
                    if (dt.Rows[i]["leiBie"] != System.DBNull.Value && dt.Rows[i]["leiBie"] != null)
                        customerVipArray[i].LeiBie = dt.Rows[i]["leiBie"].ToString();
                    if (dt.Rows[i]["waistLine"] != System.DBNull.Value && dt.Rows[i]["waistLine"] != null)
                        customerVipArray[i].WaistLine = dt.Rows[i]["waistLine"].ToString();
                    // The column customer_Id fills CustomerId, mirroring the Customer_Id name used
                    // by the filter.
                    if (dt.Rows[i]["customer_Id"] != System.DBNull.Value && dt.Rows[i]["customer_Id"] != null)
                        customerVipArray[i].CustomerId = dt.Rows[i]["customer_Id"].ToString();
                    if (dt.Rows[i]["waistLine"] != System.DBNull.Value && dt.Rows[i]["waistLine"] != null)
                        customerVipArray[i].WaistLine = dt.Rows[i]["waistLine"].ToString();
                    if (dt.Rows[i]["group"] != System.DBNull.Value && dt.Rows[i]["group"] != null)
                        customerVipArray[i].Group = dt.Rows[i]["group"].ToString();
                    if (dt.Rows[i]["vipGrade"] != System.DBNull.Value && dt.Rows[i]["vipGrade"] != null)
                        customerVipArray[i].VipGrade = dt.Rows[i]["vipGrade"].ToString();
                    if (dt.Rows[i]["rgUser"] != System.DBNull.Value && dt.Rows[i]["rgUser"] != null)
                        customerVipArray[i].RgUser = dt.Rows[i]["rgUser"].ToString();
                    if (dt.Rows[i]["jbUser"] != System.DBNull.Value && dt.Rows[i]["jbUser"] != null)
                        customerVipArray[i].JbUser = dt.Rows[i]["jbUser"].ToString();
                    if (dt.Rows[i]["payCardUser"] != System.DBNull.Value && dt.Rows[i]["payCardUser"] != null)
                        customerVipArray[i].PayCardUser = dt.Rows[i]["payCardUser"].ToString();
                    if (dt.Rows[i]["useStatus"] != System.DBNull.Value && dt.Rows[i]["useStatus"] != null)
                        customerVipArray[i].UseStatus = dt.Rows[i]["useStatus"].ToString();
                    if (dt.Rows[i]["hisIntegral"] != System.DBNull.Value && dt.Rows[i]["hisIntegral"] != null)
                        customerVipArray[i].HisIntegral = dt.Rows[i]["hisIntegral"].ToString();
                    if (dt.Rows[i]["information"] != System.DBNull.Value && dt.Rows[i]["information"] != null)
                        customerVipArray[i].Information = dt.Rows[i]["information"].ToString();
                    if (dt.Rows[i]["imprest"] != System.DBNull.Value && dt.Rows[i]["imprest"] != null)
                        customerVipArray[i].Imprest = dt.Rows[i]["imprest"].ToString();
                    if (dt.Rows[i]["input_Date"] != System.DBNull.Value)
                    {
                        System.DateTime tempDate = customerVipArray[i].InputDate;
                        System.DateTime.TryParse(dt.Rows[i]["input_Date"].ToString(), out tempDate);
                        customerVipArray[i].InputDate = tempDate;
                    }

                    // The extended columns are read only when userVip is true; with false they
                    // stay at their defaults even if the procedure returned them.
                    if (userVip)
                    {
                        if (dt.Rows[i]["PostalCode"] != System.DBNull.Value && dt.Rows[i]["PostalCode"] != null)
                            customerVipArray[i].PostalCode = dt.Rows[i]["PostalCode"].ToString();
                        if (dt.Rows[i]["Nationality"] != System.DBNull.Value && dt.Rows[i]["Nationality"] != null)
                            customerVipArray[i].Nationality = dt.Rows[i]["Nationality"].ToString();
                        if (dt.Rows[i]["MobileTel2"] != System.DBNull.Value && dt.Rows[i]["MobileTel2"] != null)
                            customerVipArray[i].MobileTel2 = dt.Rows[i]["MobileTel2"].ToString();
                        if (dt.Rows[i]["MarketCodeType"] != System.DBNull.Value && dt.Rows[i]["MarketCodeType"] != null)
                            customerVipArray[i].MarketCodeType = dt.Rows[i]["MarketCodeType"].ToString();
                        if (dt.Rows[i]["Status"] != System.DBNull.Value && dt.Rows[i]["Status"] != null)
                            customerVipArray[i].Status = dt.Rows[i]["Status"].ToString();
                        if (dt.Rows[i]["FeedBackMode"] != System.DBNull.Value && dt.Rows[i]["FeedBackMode"] != null)
                            customerVipArray[i].FeedBackMode = dt.Rows[i]["FeedBackMode"].ToString();
                        if (dt.Rows[i]["OriginalCustomer"] != System.DBNull.Value && dt.Rows[i]["OriginalCustomer"] != null)
                            customerVipArray[i].OriginalCustomer = dt.Rows[i]["OriginalCustomer"].ToString();
                        // Flag is cast straight to bool, so the column must arrive as bit; an int
                        // column would throw InvalidCastException. A true value becomes 1 and
                        // false becomes 0.
                        if (dt.Rows[i]["Flag"] != System.DBNull.Value && dt.Rows[i]["Flag"] != null)
                            customerVipArray[i].Flag = (((bool)dt.Rows[i]["Flag"]) ? 1 : 0);
                        if (dt.Rows[i]["HisIntegral"] != System.DBNull.Value && dt.Rows[i]["HisIntegral"] != null)
                            customerVipArray[i].HisIntegral = dt.Rows[i]["HisIntegral"].ToString();
                        // Integral, UpdateTime and LossReportTime are unboxed directly, so the
                        // columns must be exactly decimal and datetime; a float Integral, for
                        // example, would throw InvalidCastException.
                        if (dt.Rows[i]["Integral"] != System.DBNull.Value && dt.Rows[i]["Integral"] != null)
                            customerVipArray[i].Integral = (decimal)dt.Rows[i]["Integral"];
                        if (dt.Rows[i]["UpdateTime"] != System.DBNull.Value && dt.Rows[i]["UpdateTime"] != null)
                            customerVipArray[i].UpdateTime = (System.DateTime)dt.Rows[i]["UpdateTime"];
                        if (dt.Rows[i]["LossReportTime"] != System.DBNull.Value && dt.Rows[i]["LossReportTime"] != null)
                            customerVipArray[i].LossReportTime = (System.DateTime)dt.Rows[i]["LossReportTime"];
                        if (dt.Rows[i]["OldVip"] != System.DBNull.Value && dt.Rows[i]["OldVip"] != null)
                            customerVipArray[i].OldVip = (string)dt.Rows[i]["OldVip"];
                        if (dt.Rows[i]["AgeBound"] != System.DBNull.Value && dt.Rows[i]["AgeBound"] != null)
                            customerVipArray[i].AgeBound = (string)dt.Rows[i]["AgeBound"];
                        if (dt.Rows[i]["MobileTel3"] != System.DBNull.Value && dt.Rows[i]["MobileTel3"] != null)
                            customerVipArray[i].MobileTel3 = dt.Rows[i]["MobileTel3"].ToString();
                    }
                }
            }

            // Logging runs only after every row is mapped, and only when IoLogBusinessMethod is
            // on; an exception during the query or the mapping skips it.
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, this.ToString(), "成功执行GetCustomerVipListByFilter()。");
            return customerVipArray;
        }
        /// <summary>
        /// 根据条件取VipCustomer数据集(userVip:true)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public CustomerVip[] GetCustomerVipListByFilter(string userNo, CustomerVipFilter filter)
        {
            // The extended variant: full filter plus the extended fields in each object.
            return GetBaseCustomerVipListByFilter(userNo, filter, true);
        }
        /// <summary>
        /// 根据条件取VipCustomer数据集(userVip:false)
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public CustomerVip[] GetCustomerVipListByFilter2(string userNo, CustomerVipFilter filter)
        {
            // The base variant: base filter only, with the extended fields left at their defaults.
            return GetBaseCustomerVipListByFilter(userNo, filter, false);
        }
        #endregion

        #region 获取指定的客户VIP资料
        /// <summary>
        /// 获取指定的客户VIP资料
        /// </summary>
        /// <param name="vipId"></param>
        /// <returns></returns>
        public CustomerVip GetBaseCustomerVip(string vipId, bool userVip)
        {
            // 数据库访问对象
            DataAccess dataAccess = new DataAccess();
            // Looks up one card by number through pn_GetCustomerVip, with the same
            // connection-string switch used throughout this class.
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            // 访问数据库参数
            IDataParameter[] parms = new IDataParameter[1];
            parms[0] = dataAccess.AddParameter("@vipId", DataAccess.DataType.dtString);
            parms[0].Value = vipId;
            // 数据库访问命令公共参数设置
            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetCustomerVip";
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters = parms;
            // The result may hold several rows, but only the first is mapped.
            DataTable dt = dataAccess.ExecuteQueryDataTable(command);
            CustomerVip customerVip = null;
            // An unknown number leaves customerVip null, so callers must check the return value
            // before using it.
            if (dt.Rows.Count >= 1)
            {
                customerVip = new CustomerVip();

                // vip and name are read with ToString and no DBNull check, so NULL becomes an
                // empty string.
                customerVip.VipId = dt.Rows[0]["vip"].ToString();
                customerVip.VipName = dt.Rows[0]["name"].ToString();

                if (dt.Rows[0]["discount"] != System.DBNull.Value)
                    customerVip.Discount = decimal.Parse(dt.Rows[0]["discount"].ToString());
                if (dt.Rows[0]["begaindate"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.BeginDate;
                    System.DateTime.TryParse(dt.Rows[0]["begaindate"].ToString(), out tempDate);
                    customerVip.BeginDate = tempDate;
                }
                if (dt.Rows[0]["expiredate"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.ExpireDate;
                    System.DateTime.TryParse(dt.Rows[0]["ExpireDate"].ToString(), out tempDate);
                    customerVip.ExpireDate = tempDate;
                }
                customerVip.Sex = dt.Rows[0]["sex"].ToString();
                if (dt.Rows[0]["birthDate"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.BirthDate;
                    System.DateTime.TryParse(dt.Rows[0]["BirthDate"].ToString(), out tempDate);
                    customerVip.BirthDate = tempDate;
                }
                if (dt.Rows[0]["Height"] != System.DBNull.Value && dt.Rows[0]["Height"] != null)
                    customerVip.Height = dt.Rows[0]["height"].ToString();
                if (dt.Rows[0]["weight"] != System.DBNull.Value && dt.Rows[0]["weight"] != null)
                    customerVip.Weight = dt.Rows[0]["weight"].ToString();
                if (dt.Rows[0]["shoeSize"] != System.DBNull.Value && dt.Rows[0]["shoeSize"] != null)
                    customerVip.ShoeSize = dt.Rows[0]["shoeSize"].ToString();
                if (dt.Rows[0]["tel"] != System.DBNull.Value && dt.Rows[0]["tel"] != null)
                    customerVip.Tel = dt.Rows[0]["tel"].ToString();
                if (dt.Rows[0]["email"] != System.DBNull.Value && dt.Rows[0]["email"] != null)
                    customerVip.Email = dt.Rows[0]["email"].ToString();
                if (dt.Rows[0]["address"] != System.DBNull.Value && dt.Rows[0]["address"] != null)
                    customerVip.Address = dt.Rows[0]["address"].ToString();
                if (dt.Rows[0]["remark"] != System.DBNull.Value && dt.Rows[0]["remark"] != null)
                    customerVip.Remark = dt.Rows[0]["remark"].ToString();
                if (dt.Rows[0]["engName"] != System.DBNull.Value && dt.Rows[0]["engName"] != null)
                    customerVip.EngName = dt.Rows[0]["engName"].ToString();
                if (dt.Rows[0]["idCard"] != System.DBNull.Value && dt.Rows[0]["idCard"] != null)
                    customerVip.IdCard = dt.Rows[0]["idCard"].ToString();
                if (dt.Rows[0]["work"] != System.DBNull.Value && dt.Rows[0]["work"] != null)
                    customerVip.Work = dt.Rows[0]["work"].ToString();
                if (dt.Rows[0]["earning"] != System.DBNull.Value && dt.Rows[0]["earning"] != null)
                    customerVip.Earning = dt.Rows[0]["earning"].ToString();
                if (dt.Rows[0]["mobileTel"] != System.DBNull.Value && dt.Rows[0]["mobileTel"] != null)
                    customerVip.MobileTel = dt.Rows[0]["mobileTel"].ToString();
                if (dt.Rows[0]["encryptVip"] != System.DBNull.Value && dt.Rows[0]["encryptVip"] != null)
                    customerVip.EncryptVIP = dt.Rows[0]["encryptVip"].ToString();

                if (dt.Rows[0]["frockSize"] != System.DBNull.Value && dt.Rows[0]["frockSize"] != null)
                    customerVip.FrockSize = dt.Rows[0]["frockSize"].ToString();
                if (dt.Rows[0]["downSize"] != System.DBNull.Value && dt.Rows[0]["downSize"] != null)
                    customerVip.DownSize = dt.Rows[0]["downSize"].ToString();
                if (dt.Rows[0]["leiBie"] != System.DBNull.Value && dt.Rows[0]["leiBie"] != null)
                    customerVip.LeiBie = dt.Rows[0]["leiBie"].ToString();
                if (dt.Rows[0]["waistLine"] != System.DBNull.Value && dt.Rows[0]["waistLine"] != null)
                    customerVip.WaistLine = dt.Rows[0]["waistLine"].ToString();
                if (dt.Rows[0]["customer_Id"] != System.DBNull.Value && dt.Rows[0]["customer_Id"] != null)
                    customerVip.CustomerId = dt.Rows[0]["customer_Id"].ToString();
                if (dt.Rows[0]["waistLine"] != System.DBNull.Value && dt.Rows[0]["waistLine"] != null)
                    customerVip.WaistLine = dt.Rows[0]["waistLine"].ToString();
                if (dt.Rows[0]["group"] != System.DBNull.Value && dt.Rows[0]["group"] != null)
                    customerVip.Group = dt.Rows[0]["group"].ToString();
                if (dt.Rows[0]["vipGrade"] != System.DBNull.Value && dt.Rows[0]["vipGrade"] != null)
                    customerVip.VipGrade = dt.Rows[0]["vipGrade"].ToString();
                if (dt.Rows[0]["rgUser"] != System.DBNull.Value && dt.Rows[0]["rgUser"] != null)
                    customerVip.RgUser = dt.Rows[0]["rgUser"].ToString();
                if (dt.Rows[0]["jbUser"] != System.DBNull.Value && dt.Rows[0]["jbUser"] != null)
                    customerVip.JbUser = dt.Rows[0]["jbUser"].ToString();
                if (dt.Rows[0]["payCardUser"] != System.DBNull.Value && dt.Rows[0]["payCardUser"] != null)
                    customerVip.PayCardUser = dt.Rows[0]["payCardUser"].ToString();
                if (dt.Rows[0]["useStatus"] != System.DBNull.Value && dt.Rows[0]["useStatus"] != null)
                    customerVip.UseStatus = dt.Rows[0]["useStatus"].ToString();
                if (dt.Rows[0]["hisIntegral"] != System.DBNull.Value && dt.Rows[0]["hisIntegral"] != null)
                    customerVip.HisIntegral = dt.Rows[0]["hisIntegral"].ToString();
                if (dt.Rows[0]["information"] != System.DBNull.Value && dt.Rows[0]["information"] != null)
                    customerVip.Information = dt.Rows[0]["information"].ToString();
                if (dt.Rows[0]["imprest"] != System.DBNull.Value && dt.Rows[0]["imprest"] != null)
                    customerVip.Imprest = dt.Rows[0]["imprest"].ToString();

                // Extended fields are copied with the same casts and type requirements as in the
                // list mapping; Flag, for example, must come back as bit.
                if (userVip)
                {
                    if (dt.Rows[0]["PostalCode"] != System.DBNull.Value && dt.Rows[0]["PostalCode"] != null)
                        customerVip.PostalCode = dt.Rows[0]["PostalCode"].ToString();
                    if (dt.Rows[0]["Nationality"] != System.DBNull.Value && dt.Rows[0]["Nationality"] != null)
                        customerVip.Nationality = dt.Rows[0]["Nationality"].ToString();
                    if (dt.Rows[0]["MobileTel2"] != System.DBNull.Value && dt.Rows[0]["MobileTel2"] != null)
                        customerVip.MobileTel2 = dt.Rows[0]["MobileTel2"].ToString();
                    if (dt.Rows[0]["MarketCodeType"] != System.DBNull.Value && dt.Rows[0]["MarketCodeType"] != null)
                        customerVip.MarketCodeType = dt.Rows[0]["MarketCodeType"].ToString();
                    if (dt.Rows[0]["Status"] != System.DBNull.Value && dt.Rows[0]["Status"] != null)
                        customerVip.Status = dt.Rows[0]["Status"].ToString();
                    if (dt.Rows[0]["FeedBackMode"] != System.DBNull.Value && dt.Rows[0]["FeedBackMode"] != null)
                        customerVip.FeedBackMode = dt.Rows[0]["FeedBackMode"].ToString();
                    if (dt.Rows[0]["OriginalCustomer"] != System.DBNull.Value && dt.Rows[0]["OriginalCustomer"] != null)
                        customerVip.OriginalCustomer = dt.Rows[0]["OriginalCustomer"].ToString();
                    if (dt.Rows[0]["Flag"] != System.DBNull.Value && dt.Rows[0]["Flag"] != null)
                        customerVip.Flag = (((bool)dt.Rows[0]["Flag"]) ? 1 : 0);

                    if (dt.Rows[0]["HisIntegral"] != System.DBNull.Value && dt.Rows[0]["HisIntegral"] != null)
                        customerVip.HisIntegral = dt.Rows[0]["HisIntegral"].ToString();
                    if (dt.Rows[0]["Integral"] != System.DBNull.Value && dt.Rows[0]["Integral"] != null)
                        customerVip.Integral = (decimal)dt.Rows[0]["Integral"];
                    if (dt.Rows[0]["UpdateTime"] != System.DBNull.Value && dt.Rows[0]["UpdateTime"] != null)
                        customerVip.UpdateTime = (System.DateTime)dt.Rows[0]["UpdateTime"];
                    if (dt.Rows[0]["LossReportTime"] != System.DBNull.Value && dt.Rows[0]["LossReportTime"] != null)
                        customerVip.LossReportTime = (System.DateTime)dt.Rows[0]["LossReportTime"];
                    if (dt.Rows[0]["OldVip"] != System.DBNull.Value && dt.Rows[0]["OldVip"] != null)
                        customerVip.OldVip = (string)dt.Rows[0]["OldVip"];
                    if (dt.Rows[0]["AgeBound"] != System.DBNull.Value && dt.Rows[0]["AgeBound"] != null)
                        customerVip.AgeBound = (string)dt.Rows[0]["AgeBound"];
                }

                // IsExchange is optional in the result: it is read only if the procedure returns
                // that column, and otherwise the property keeps its default. Common.ToBool does
                // the conversion.
                if (dt.Columns.Contains("IsExchange"))
                    customerVip.IsExchange = Common.ToBool(dt.Rows[0]["IsExchange"]);

                // input_date is read after the extended block, so it is set whether userVip is
                // true or false.
                if (dt.Rows[0]["input_date"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.InputDate;
                    System.DateTime.TryParse(dt.Rows[0]["input_date"].ToString(), out tempDate);
                    customerVip.InputDate = tempDate;
                }
            }
            return customerVip;
        }
        /// <summary>
        /// 获取指定的客户VIP资料(userVip:true)
        /// </summary>
        /// <param name="vipId"></param> 
        /// <returns></returns>
        public CustomerVip GetCustomerVip(string vipId)
        {
            // Single lookup including the extended fields.
            return GetBaseCustomerVip(vipId, true);
        }
        /// <summary>
        /// 获取指定的客户VIP资料(userVip:false)
        /// </summary>
        /// <param name="vipId"></param> 
        /// <returns></returns>
        public CustomerVip GetCustomerVip2(string vipId)
        {
            // Single lookup with the extended fields left at their defaults.
            return GetBaseCustomerVip(vipId, false);
        }
        /// <summary>
        /// 根据LT3加密卡号取得一个客户VIP资料
        /// </summary>
        /// <param name="encryptVIP"></param>
        /// <returns></returns>
        public CustomerVip GetBaseCustomerVipByEncryptVIP(string encryptVIP, bool useVip)
        {
            // 数据库访问对象
            DataAccess dataAccess = new DataAccess();
            // Finds a card by its encrypted number through pn_GetCustomerVipByEncryptVIP, which
            // may return several rows for one value.
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            // 访问数据库参数
            IDataParameter[] parms = new IDataParameter[1];
            parms[0] = dataAccess.AddParameter("@encryptVIP", DataAccess.DataType.dtString);
            parms[0].Value = encryptVIP;
            // 数据库访问命令公共参数设置
            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = "pn_GetCustomerVipByEncryptVIP";
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.Parameters = parms;
            // The whole result is loaded first so that a row can be chosen from it in memory.
            DataTable dt = dataAccess.ExecuteQueryDataTable(command);
            // No rows returns null before any row is chosen.
            if (dt.Rows.Count < 1)
                return null;
            DataRow row;
            // DataTable.Select filters in memory and prefers a row whose status is the normal
            // value and whose flag is 0; ExchangeVip sets flag 1 on replaced cards. If no row
            // qualifies, the first row is used anyway, so the result may be a blocked or lost
            // card. Example: an old card (lost, flag 1) and its replacement (normal, flag 0) both
            // match, and the replacement is returned whatever the row order.
            DataRow[] rows = dt.Select("status='正常' AND flag=0");
            if (rows.Length == 0 && dt.Rows.Count >= 1)
                row = dt.Rows[0];
            else
                row = rows[0];

            // The chosen row is mapped with the same rules as GetBaseCustomerVip, including
            // ToString on possibly NULL vip, name and sex.
            CustomerVip customerVip = null;
            {
                customerVip = new CustomerVip();
                customerVip.VipId = row["vip"].ToString();
                customerVip.VipName = row["name"].ToString();
                if (row["discount"] != System.DBNull.Value)
                    customerVip.Discount = decimal.Parse(row["discount"].ToString());
                if (row["begaindate"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.BeginDate;
                    System.DateTime.TryParse(row["begaindate"].ToString(), out tempDate);
                    customerVip.BeginDate = tempDate;
                }
                if (row["expiredate"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.ExpireDate;
                    System.DateTime.TryParse(row["ExpireDate"].ToString(), out tempDate);
                    customerVip.ExpireDate = tempDate;
                }
                customerVip.Sex = row["sex"].ToString();
                if (row["birthDate"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.BirthDate;
                    System.DateTime.TryParse(row["BirthDate"].ToString(), out tempDate);
                    customerVip.BirthDate = tempDate;
                }
                // Mixed-case column names resolve through the case-insensitive DataRow lookup, as
                // in the other mappers.
                if (row["Height"] != System.DBNull.Value && row["Height"] != null)
                    customerVip.Height = row["height"].ToString();
                if (row["weight"] != System.DBNull.Value && row["weight"] != null)
                    customerVip.Weight = row["weight"].ToString();
                if (row["shoeSize"] != System.DBNull.Value && row["shoeSize"] != null)
                    customerVip.ShoeSize = row["shoeSize"].ToString();
                if (row["tel"] != System.DBNull.Value && row["tel"] != null)
                    customerVip.Tel = row["tel"].ToString();
                if (row["email"] != System.DBNull.Value && row["email"] != null)
                    customerVip.Email = row["email"].ToString();
                if (row["address"] != System.DBNull.Value && row["address"] != null)
                    customerVip.Address = row["address"].ToString();
                if (row["remark"] != System.DBNull.Value && row["remark"] != null)
                    customerVip.Remark = row["remark"].ToString();
                if (row["engName"] != System.DBNull.Value && row["engName"] != null)
                    customerVip.EngName = row["engName"].ToString();
                if (row["idCard"] != System.DBNull.Value && row["idCard"] != null)
                    customerVip.IdCard = row["idCard"].ToString();
                if (row["work"] != System.DBNull.Value && row["work"] != null)
                    customerVip.Work = row["work"].ToString();
                if (row["earning"] != System.DBNull.Value && row["earning"] != null)
                    customerVip.Earning = row["earning"].ToString();
                if (row["mobileTel"] != System.DBNull.Value && row["mobileTel"] != null)
                    customerVip.MobileTel = row["mobileTel"].ToString();
                if (row["encryptVip"] != System.DBNull.Value && row["encryptVip"] != null)
                    customerVip.EncryptVIP = row["encryptVip"].ToString();
                if (row["frockSize"] != System.DBNull.Value && row["frockSize"] != null)
                    customerVip.FrockSize = row["frockSize"].ToString();
                if (row["downSize"] != System.DBNull.Value && row["downSize"] != null)
                    customerVip.DownSize = row["downSize"].ToString();
                if (row["leiBie"] != System.DBNull.Value && row["leiBie"] != null)
                    customerVip.LeiBie = row["leiBie"].ToString();
                if (row["waistLine"] != System.DBNull.Value && row["waistLine"] != null)
                    customerVip.WaistLine = row["waistLine"].ToString();
                if (row["customer_Id"] != System.DBNull.Value && row["customer_Id"] != null)
                    customerVip.CustomerId = row["customer_Id"].ToString();
                if (row["waistLine"] != System.DBNull.Value && row["waistLine"] != null)
                    customerVip.WaistLine = row["waistLine"].ToString();
                if (row["group"] != System.DBNull.Value && row["group"] != null)
                    customerVip.Group = row["group"].ToString();
                if (row["vipGrade"] != System.DBNull.Value && row["vipGrade"] != null)
                    customerVip.VipGrade = row["vipGrade"].ToString();
                if (row["rgUser"] != System.DBNull.Value && row["rgUser"] != null)
                    customerVip.RgUser = row["rgUser"].ToString();
                if (row["jbUser"] != System.DBNull.Value && row["jbUser"] != null)
                    customerVip.JbUser = row["jbUser"].ToString();
                if (row["payCardUser"] != System.DBNull.Value && row["payCardUser"] != null)
                    customerVip.PayCardUser = row["payCardUser"].ToString();
                if (row["useStatus"] != System.DBNull.Value && row["useStatus"] != null)
                    customerVip.UseStatus = row["useStatus"].ToString();
                if (row["hisIntegral"] != System.DBNull.Value && row["hisIntegral"] != null)
                    customerVip.HisIntegral = row["hisIntegral"].ToString();
                if (row["information"] != System.DBNull.Value && row["information"] != null)
                    customerVip.Information = row["information"].ToString();
                if (row["imprest"] != System.DBNull.Value && row["imprest"] != null)
                    customerVip.Imprest = row["imprest"].ToString();
                if (row["input_Date"] != System.DBNull.Value)
                {
                    DateTime tempDate = customerVip.InputDate;
                    System.DateTime.TryParse(row["Input_Date"].ToString(), out tempDate);
                    customerVip.InputDate = tempDate;
                }

                // useVip controls the extended fields and their strict casts, as in the other
                // lookups.
                if (useVip)
                {
                    if (row["PostalCode"] != System.DBNull.Value && row["PostalCode"] != null)
                        customerVip.PostalCode = row["PostalCode"].ToString();
                    if (row["Nationality"] != System.DBNull.Value && row["Nationality"] != null)
                        customerVip.Nationality = row["Nationality"].ToString();
                    if (row["MobileTel2"] != System.DBNull.Value && row["MobileTel2"] != null)
                        customerVip.MobileTel2 = row["MobileTel2"].ToString();
                    if (row["MarketCodeType"] != System.DBNull.Value && row["MarketCodeType"] != null)
                        customerVip.MarketCodeType = row["MarketCodeType"].ToString();
                    if (row["Status"] != System.DBNull.Value && row["Status"] != null)
                        customerVip.Status = row["Status"].ToString();
                    if (row["FeedBackMode"] != System.DBNull.Value && row["FeedBackMode"] != null)
                        customerVip.FeedBackMode = row["FeedBackMode"].ToString();
                    if (row["OriginalCustomer"] != System.DBNull.Value && row["OriginalCustomer"] != null)
                        customerVip.OriginalCustomer = row["OriginalCustomer"].ToString();
                    if (row["Flag"] != System.DBNull.Value && row["Flag"] != null)
                        customerVip.Flag = (((bool)row["Flag"]) ? 1 : 0);
                    if (row["HisIntegral"] != System.DBNull.Value && row["HisIntegral"] != null)
                        customerVip.HisIntegral = row["HisIntegral"].ToString();
                    if (row["Integral"] != System.DBNull.Value && row["Integral"] != null)
                        customerVip.Integral = (decimal)row["Integral"];
                    if (row["UpdateTime"] != System.DBNull.Value && row["UpdateTime"] != null)
                        customerVip.UpdateTime = (System.DateTime)row["UpdateTime"];
                    if (row["LossReportTime"] != System.DBNull.Value && row["LossReportTime"] != null)
                        customerVip.LossReportTime = (System.DateTime)row["LossReportTime"];
                    if (row["OldVip"] != System.DBNull.Value && row["OldVip"] != null)
                        customerVip.OldVip = (string)row["OldVip"];
                    if (row["AgeBound"] != System.DBNull.Value && row["AgeBound"] != null)
                        customerVip.AgeBound = (string)row["AgeBound"];
                }

                // IsExchange is read only when the column exists.
                if (dt.Columns.Contains("IsExchange"))
                    customerVip.IsExchange = Common.ToBool(row["IsExchange"]);
            }

            return customerVip;
        }
        /// <summary>
        /// 根据LT3加密卡号取得一个客户VIP资料(useVip=true)
        /// </summary>
        /// <param name="encryptVIP"></param>
        /// <returns></returns>
        public CustomerVip GetCustomerVipByEncryptVIP(string encryptVIP)
        {
            // Lookup by encrypted number including the extended fields.
            return GetBaseCustomerVipByEncryptVIP(encryptVIP, true);
        }
        /// <summary>
        ///  根据LT3加密卡号取得一个客户VIP资料(useVip=false)
        /// </summary>
        /// <param name="encryptVIP"></param>
        /// <returns></returns>
        public CustomerVip GetCustomerVipByEncryptVIP2(string encryptVIP)
        {
            // Lookup by encrypted number without the extended fields.
            return GetBaseCustomerVipByEncryptVIP(encryptVIP, false);
        }
        #endregion

        #region 是否存在会员
        /// <summary>
        /// 是否存在会员手机号
        /// </summary>
        /// <param name="mobileTel"></param>
        /// <param name="telType">1:手机1 2:手机2 3:固定电话</param>
        /// <returns></returns>
        public bool IsExistsVipByMobileTel(string mobileTel, string password, int telType)
        {
            // Counts active cards whose chosen phone field equals mobileTel and whose password
            // equals password. Active means Flag is not 1 and Status is empty or the normal value.
            // A stored NULL password compares as '', so an empty password matches cards that have
            // none.
            string passwords = password;
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            // ISNULL maps NULL Flag to 0 and NULL Status to '', so rows with unset values still
            // count as active.
            cmdText.AppendLine("WHERE ISNULL(Passwords,'')=@Passwords AND ISNULL(Flag,0)<>1 AND (ISNULL([Status],'')='' OR ISNULL([Status],'')='正常')");
            // telType picks the column: 1 is MobileTel, 2 is MobileTel2, 3 is Tel. Any other value
            // returns false without touching the database; the other phone checks below use the
            // same mapping.
            switch (telType)
            {
                case 1:
                    // 手机1
                    cmdText.AppendLine("AND MobileTel=@MobileTel");
                    break;
                case 2:
                    // 手机2
                    cmdText.AppendLine("AND MobileTel2=@MobileTel");
                    break;
                case 3:
                    // 固定电话
                    cmdText.AppendLine("AND Tel=@MobileTel");
                    break;
                default:
                    return false;
            }
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[2];

            // Both the password and the phone number are bound as parameters, so neither is placed
            // into the SQL text.
            parms[0] = dataAccess.AddParameter("@Passwords", DataAccess.DataType.dtString);
            parms[0].Value = passwords;
            parms[1] = dataAccess.AddParameter("@MobileTel", DataAccess.DataType.dtString);
            parms[1].Value = mobileTel;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            // COUNT returns an int, so the unboxing cast holds. Any count of 1 or more gives true,
            // so several matching cards look the same as one.
            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }
        /// <summary>
        /// 是否存在会员手机号
        /// </summary>
        /// <param name="mobileTel"></param>
        /// <param name="telType">1:手机1 2:手机2 3:固定电话</param>
        /// <returns></returns>
        public bool IsExistsVipByMobileTel(string mobileTel, int telType)
        {
            // Same as the overload above without the password condition: true if any active card
            // uses the number in the chosen field.
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            // The activity rule is the same as in the password overload: Flag not 1, Status empty
            // or normal.
            cmdText.AppendLine("WHERE ISNULL(Flag,0)<>1 AND (ISNULL([Status],'')='' OR ISNULL([Status],'')='正常')");
            switch (telType)
            {
                case 1:
                    // 手机1
                    cmdText.AppendLine("AND MobileTel=@MobileTel");
                    break;
                case 2:
                    // 手机2
                    cmdText.AppendLine("AND MobileTel2=@MobileTel");
                    break;
                case 3:
                    // 固定电话
                    cmdText.AppendLine("AND Tel=@MobileTel");
                    break;
                default:
                    return false;
            }
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[1];
            parms[0] = dataAccess.AddParameter("@MobileTel", DataAccess.DataType.dtString);
            parms[0].Value = mobileTel;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }
        #endregion

        #region 检查会员是否即用到手机又用到卡号
        /// <summary>
        /// Counts active cards other than vip that use mobileTel in the chosen field, so true means
        /// a different card already holds the number. With vip null, Vip&lt;&gt;NULL is unknown for
        /// every row under the default ANSI_NULLS setting, and the result is false.
        /// </summary>
        public bool IsExistsVipByMobileTel(string mobileTel, int telType, string vip)
        {
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            // Excluding the card's own number lets a card keep its current phone without being
            // reported as a clash.
            cmdText.AppendLine("WHERE Vip<>@vip AND ISNULL(Flag,0)<>1 AND (ISNULL([Status],'')='' OR ISNULL([Status],'')='正常')");
            switch (telType)
            {
                case 1:
                    // 手机1
                    cmdText.AppendLine("AND MobileTel=@MobileTel");
                    break;
                case 2:
                    // 手机2
                    cmdText.AppendLine("AND MobileTel2=@MobileTel");
                    break;
                case 3:
                    // 固定电话
                    cmdText.AppendLine("AND Tel=@MobileTel");
                    break;
                default:
                    return false;
            }
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[2];

            parms[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            parms[0].Value = vip;
            parms[1] = dataAccess.AddParameter("@MobileTel", DataAccess.DataType.dtString);
            parms[1].Value = mobileTel;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }
        #endregion

        #region 检查卡号和手机相互是否对应
        /// <summary>
        /// True when the row with this card number carries mobileTel in the chosen field and has
        /// Flag other than 1. Unlike the IsExistsVipByMobileTel overloads, Status is not checked,
        /// so a blacklisted card still matches.
        /// </summary>
        public bool IsExistsVipByVipAndTel(string mobileTel, int telType, string vip)
        {
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            // Flag is the only activity condition here; the Status condition used by the other
            // phone checks is absent.
            cmdText.AppendLine("WHERE Vip=@vip AND ISNULL(Flag,0)<>1");
            switch (telType)
            {
                case 1:
                    // 手机1
                    cmdText.AppendLine("AND MobileTel=@MobileTel");
                    break;
                case 2:
                    // 手机2
                    cmdText.AppendLine("AND MobileTel2=@MobileTel");
                    break;
                case 3:
                    // 固定电话
                    cmdText.AppendLine("AND Tel=@MobileTel");
                    break;
                default:
                    return false;
            }
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[2];

            parms[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            parms[0].Value = vip;
            parms[1] = dataAccess.AddParameter("@MobileTel", DataAccess.DataType.dtString);
            parms[1].Value = mobileTel;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;
            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }
        #endregion

        #region 是否存在已挂失的卡号
        /// <summary>
        /// True when a row with this number has Flag 1, the value ExchangeVip writes on a replaced
        /// card. A NULL Flag counts as 0, so such a card is not treated as cancelled.
        /// </summary>
        public bool IsCanceledVipById(string vip)
        {
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            // The number is bound as a parameter; an unknown number simply counts 0 and returns
            // false.
            cmdText.AppendLine("WHERE ISNULL(FLAG,0)=1 AND Vip=@vip");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[1];
            parms[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            parms[0].Value = vip;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }
        #endregion

        #region 是否存在卡号与密码
        /// <summary>
        /// Checks a number and password pair with no Flag or Status condition, so lost or blocked
        /// cards still pass. A NULL stored password matches an empty password.
        /// </summary>
        public bool IsExistsVipByPassword(string vip, string password)
        {
            string passwords = password;
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            // Vip is compared under Chinese_PRC_CI_AS_WS, which ignores case, so 'ab01' matches
            // 'AB01'. The password comparison uses the column's own collation.
            cmdText.AppendLine("WHERE Vip COLLATE Chinese_PRC_CI_AS_WS =@vip AND ISNULL(Passwords,'')=@Passwords");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[2];

            parms[0] = dataAccess.AddParameter("@Vip", DataAccess.DataType.dtString);
            parms[0].Value = vip;
            parms[1] = dataAccess.AddParameter("@Passwords", DataAccess.DataType.dtString);
            parms[1].Value = passwords;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;
            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }
        #endregion

        #region 更改密码
        /// <summary>
        /// Sets Passwords for the given number, storing the text exactly as passed.
        /// WriteVipPasswords runs the same statement.
        /// </summary>
        public void ChangeVipPassword(string vip, string newpassword)
        {
            string passwords = newpassword;
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("UPDATE CustomerVip");
            cmdText.AppendLine("SET Passwords=@Passwords");
            cmdText.AppendLine("WHERE Vip=@vip");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[2];

            parms[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            parms[0].Value = vip;
            parms[1] = dataAccess.AddParameter("@Passwords", DataAccess.DataType.dtString);
            parms[1].Value = passwords;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            // The affected-row count is not examined, so an unknown number changes nothing and
            // raises no error.
            dataAccess.ExecuteNonQuery(command);
        }
        #endregion

        #region 更换会员卡号
        /// <summary>
        /// Replaces card oldvip with newvip in one SQL batch sent as a single text command. It
        /// optionally generates the new number first. Then, inside BEGIN TRAN, it deletes any
        /// existing newvip row, copies the old row under the new number, marks the old row lost,
        /// moves references in the related tables, stamps dates and commits. Returns the number
        /// actually used, which differs from newvip only when generation assigned one.
        /// </summary>
        public string ExchangeVip(string oldvip, string newvip, bool updateInputDate, string newpassword, bool autoNewVipNo)
        {
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();

            // Generation needs both autoNewVipNo here and the OPTIONS row UseVipPrefix set to '1';
            // otherwise @newvip keeps the caller's value.
            if (autoNewVipNo)
            {
                // Finds the highest numeric serial among numbers that start with VipPrefix and are
                // exactly prefix length plus VipSerialLength long, adds 1 and left-pads it with
                // zeros. Example: prefix 'VP', length 4, highest existing 'VP0041' gives 41+1=42,
                // REPLICATE('0', 4-2) gives '00', result 'VP0042'. With no matching numbers the
                // serial starts at 1, giving 'VP0001'. This runs before BEGIN TRAN.
                cmdText.AppendLine("IF EXISTS(SELECT *  FROM   OPTIONS  WHERE  NAME = 'UseVipPrefix' AND DATA = '1')\r\n                    BEGIN\r\n                            --VIP前缀  \r\n                                        DECLARE @VipPrefix VARCHAR(50)  \r\n                                        SELECT  @VipPrefix = RTRIM(DATA)\r\n                                        FROM    OPTIONS\r\n                                        WHERE   NAME = 'VipPrefix'  \r\n                                        SET @VipPrefix = ISNULL(@VipPrefix, '')  \r\n\r\n\t\t                    --VIP流水号长度  \r\n                                        DECLARE @VipSerialLength INT  \r\n                                        SELECT  @VipSerialLength = CAST(DATA AS INT)\r\n                                        FROM    OPTIONS\r\n                                        WHERE   NAME = 'VipSerialLength'  \r\n                                        SET @VipSerialLength = ISNULL(@VipSerialLength, 0)  \r\n\r\n                                        DECLARE @VipSerialNo INT  \r\n                                        SELECT  @VipSerialNo = MAX(CAST(SUBSTRING(VIP,\r\n                                                                                  LEN(@VipPrefix)\r\n                                                                                  + 1, 50) AS INT))\r\n                                        FROM    CUSTOMERVIP\r\n                                        WHERE   LEN(VIP) = LEN(@VipPrefix) + @VipSerialLength\r\n                                                AND ISNUMERIC(SUBSTRING(VIP, LEN(@VipPrefix) + 1,\r\n                                                                        50)) = 1\r\n                                                AND vip LIKE @VipPrefix + '%'  \r\n                                        SET @VipSerialNo = ISNULL(@VipSerialNo, 0) + 1  \r\n                    \t\t  \r\n                                        DECLARE @VipSerial VARCHAR(50)  \r\n                                        SET @VipSerial = @VipPrefix + REPLICATE('0',\r\n                                                                                @VipSerialLength\r\n                                                                                - LEN(@VipSerialNo))\r\n                                            + CAST(@VipSerialNo AS VARCHAR)  \r\n                                        SET @newvip = @VipSerial\r\n                    END\r\n                ");
            }

            // The batch carries its own BEGIN TRAN and COMMIT. Each IF @@ERROR<>0 line tests only
            // the statement just before it, then rolls back and RETURNs, which ends the batch.
            cmdText.AppendLine("BEGIN TRAN");
            // Any row already holding the new number is removed first, so the INSERT below cannot
            // collide with it. That row's data is replaced by the copy of the old card.
            cmdText.AppendLine("DELETE FROM CustomerVip WHERE Vip=@newvip");
            // Copies every listed column from the old row. Columns not listed, such as Flag,
            // Integral, UpdateTime and LossReportTime, get the table's default or NULL on the new
            // row. The copy exists only if a row with @oldvip exists.
            cmdText.AppendLine("INSERT INTO CustomerVip");
            cmdText.AppendLine("(vip,[name],discount,begaindate,expiredate,sex");
            cmdText.AppendLine(",birthDate,height,weight,shoeSize,tel,email,address,remark,engName,idCard");
            cmdText.AppendLine(",[work],earning,mobileTel,encryptVip,frockSize,downSize,leiBie,waistLine");
            cmdText.AppendLine(",customer_id,[group],vipGrade,rgUser,jbUser,payCardUser");
            cmdText.AppendLine(",hisIntegral,information,imprest,input_date");
            cmdText.AppendLine(",PostalCode,Nationality,MobileTel2,MarketCodeType,FeedBackMode,OriginalCustomer");
            cmdText.AppendLine(",AgeBound,Passwords,OldVip,useStatus,status)");
            cmdText.AppendLine("SELECT");
            cmdText.AppendLine("@newvip,[name],discount,begaindate,expiredate,sex");
            cmdText.AppendLine(",birthDate,height,weight,shoeSize,tel,email,address,remark,engName,idCard");
            cmdText.AppendLine(",[work],earning,mobileTel,encryptVip,frockSize,downSize,leiBie,waistLine");
            cmdText.AppendLine(",customer_id,[group],vipGrade,rgUser,jbUser,payCardUser");
            cmdText.AppendLine(",hisIntegral,information,imprest,input_date");
            cmdText.AppendLine(",PostalCode,Nationality,MobileTel2,MarketCodeType,FeedBackMode,OriginalCustomer");
            // The password becomes @newpassword, OldVip records @oldvip, and status is set to the
            // normal value rather than copied.
            cmdText.AppendLine(",AgeBound,@newpassword,@oldvip,useStatus,'正常'");
            cmdText.AppendLine("FROM CustomerVip");
            cmdText.AppendLine("WHERE vip=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            // The old card is marked lost with Flag 1 and the current time. Its encryptVip is
            // cleared, so a lookup by encrypted number finds only the new row, which received the
            // copied value.
            cmdText.AppendLine("UPDATE CustomerVip");
            cmdText.AppendLine("SET Status = '挂失', Flag = 1, LossReportTime = GETDATE(),encryptVip=''");
            cmdText.AppendLine("WHERE Vip=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            // Sales lines in Check and CheckL, plus the stored-value and points tables, are
            // re-pointed to the new number, so their history follows the card.
            cmdText.AppendLine("UPDATE [Check]");
            cmdText.AppendLine("SET VIP_Card=@newvip");
            cmdText.AppendLine("WHERE VIP_Card=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [CheckL]");
            cmdText.AppendLine("SET VIP_Card=@newvip");
            cmdText.AppendLine("WHERE VIP_Card=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [CheckVipAmount]");
            cmdText.AppendLine("SET Vip=@newvip");
            cmdText.AppendLine("WHERE Vip=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [VIPAddIntegral]");
            cmdText.AppendLine("SET VIP=@newvip");
            cmdText.AppendLine("WHERE VIP=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [VipAddValue]");
            cmdText.AppendLine("SET VIP=@newvip");
            cmdText.AppendLine("WHERE VIP=@oldvip");
            cmdText.AppendLine("UPDATE [VIPIntegralExchange]");
            cmdText.AppendLine("SET VIP=@newvip");
            cmdText.AppendLine("WHERE VIP=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            // With updateInputDate, the new card's Input_Date is reset to today. CONVERT style 120
            // into CHAR(10) yields 'yyyy-mm-dd', a date without a time.
            if (updateInputDate == true)
            {
                cmdText.AppendLine("UPDATE [CustomerVip]");
                cmdText.AppendLine("SET Input_Date=CONVERT(CHAR(10),GETDATE(),120)");
                cmdText.AppendLine("WHERE VIP=@newvip");
                cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            }
            // Both rows get today's date, without a time, in UpdateTime and LossReportTime. On the
            // old row this replaces the full GETDATE() timestamp written a few statements earlier,
            // and the new row also receives a LossReportTime.
            cmdText.AppendLine("UPDATE [CustomerVip]");
            cmdText.AppendLine("SET UpdateTime=CONVERT(CHAR(10),GETDATE(),120)");
            cmdText.AppendLine(",lossreporttime=CONVERT(CHAR(10),GETDATE(),120)");
            cmdText.AppendLine("WHERE VIP=@newvip OR VIP=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            // Turns a NULL Flag into 0, which matters for the new row because Flag is not in the
            // INSERT column list; the old row already holds 1.
            cmdText.AppendLine("UPDATE [CustomerVip]");
            cmdText.AppendLine("SET Flag=ISNULL(Flag,0)");
            cmdText.AppendLine("WHERE VIP=@newvip");
            cmdText.AppendLine("UPDATE [CustomerVip]");
            cmdText.AppendLine("SET Flag=ISNULL(Flag,0)");
            cmdText.AppendLine("WHERE VIP=@oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            // Points-history and amount-history rows, both sides of the points and recharge
            // transfer records, and the photo row are re-pointed to the new number.
            cmdText.AppendLine("UPDATE [VipIntegralHis]");
            cmdText.AppendLine("SET VIP = @newvip");
            cmdText.AppendLine("WHERE VIP = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [VipAmountHis]");
            cmdText.AppendLine("SET VIP = @newvip");
            cmdText.AppendLine("WHERE VIP = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [IntegralTurnCard]");
            cmdText.AppendLine("SET TurnOutCard = @newvip");
            cmdText.AppendLine("WHERE TurnOutCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [IntegralTurnCard]");
            cmdText.AppendLine("SET TurnInCard = @newvip");
            cmdText.AppendLine("WHERE TurnInCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [RechargeTurnCard]");
            cmdText.AppendLine("SET TurnOutCard = @newvip");
            cmdText.AppendLine("WHERE TurnOutCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [RechargeTurnCard]");
            cmdText.AppendLine("SET TurnInCard = @newvip");
            cmdText.AppendLine("WHERE TurnInCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [CustomerVIPPhoto]");
            cmdText.AppendLine("SET VIP = @newvip");
            cmdText.AppendLine("WHERE VIP = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [RechargeTurnCard]");
            cmdText.AppendLine("SET TurnOutCard = @newvip");
            cmdText.AppendLine("WHERE TurnOutCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [RechargeTurnCard]");
            cmdText.AppendLine("SET TurnInCard = @newvip");
            cmdText.AppendLine("WHERE TurnInCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [IntegralTurnCard]");
            cmdText.AppendLine("SET TurnOutCard = @newvip");
            cmdText.AppendLine("WHERE TurnOutCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            cmdText.AppendLine("UPDATE [IntegralTurnCard]");
            cmdText.AppendLine("SET TurnInCard = @newvip");
            cmdText.AppendLine("WHERE TurnInCard = @oldvip");
            cmdText.AppendLine("IF @@ERROR<>0 BEGIN ROLLBACK RETURN END");
            // COMMIT is reached only if no checked statement triggered the rollback-and-return
            // above.
            cmdText.AppendLine("COMMIT");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[3];

            parms[0] = dataAccess.AddParameter("@oldvip", DataAccess.DataType.dtString);
            parms[0].Value = oldvip;
            // @newvip is InputOutput with size 100, so a generated number can be read back after
            // execution.
            parms[1] = dataAccess.AddParameter("@newvip", DataAccess.DataType.dtString, 100, ParameterDirection.InputOutput);
            parms[1].Value = newvip;
            parms[2] = dataAccess.AddParameter("@newpassword", DataAccess.DataType.dtString);
            parms[2].Value = newpassword;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            dataAccess.ExecuteNonQuery(command);
            // When the output is DBNull or null, the caller's newvip is returned unchanged.
            if (parms[1].Value != System.DBNull.Value && parms[1].Value != null)
                newvip = parms[1].Value.ToString();
            return newvip;
        }
        #endregion

        #region 核对VIP卡制度
        /// <summary> 
        /// 核对VIP卡制度
        /// </summary>
        public bool VerifyVip(bool useEncryptVip, string vip, System.DateTime dateCheck, string customer_id, out string status)
        {
            // Checks whether a card may be used on dateCheck. Returns false with a message in
            // status at the first failed rule, or true with status left as the normal value. The
            // rules run in this order: the card exists, Flag is not set, Status is not
            // blacklisted, lost or returned, the begin date is not after dateCheck, the expiry is
            // not before it, and, when the VIPCannotUseWhenUnPosted option is "1", the record is
            // posted.
            status = "正常";

            StringBuilder cmdText = new StringBuilder();
            cmdText.Length = 0;
            // SELECT * is used so the optional Flag and Posted columns can be detected with
            // Columns.Contains.
            cmdText.AppendLine("SELECT * FROM CustomerVIP");
            // useEncryptVip chooses whether vip is matched against EncryptVIP or VIP. Only the
            // first returned row is examined when several match.
            if (useEncryptVip)
            {
                cmdText.AppendLine("WHERE EncryptVIP=@vip");
            }
            else
            {
                cmdText.AppendLine("WHERE VIP=@vip");
            }
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            DataTable table = null;
            IDataParameter[] param = new IDataParameter[1];
            param[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            param[0].Value = vip;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = param;
            // 表
            table = dataAccess.ExecuteQueryDataTable(command);
            // No row means the number does not exist, and status says so.
            if (table.Rows.Count <= 0)
            {
                status = "没有此VIP卡号!";
                return false;
            }
            else
            {
                // 是否挂失
                if (table.Columns.Contains("Flag"))
                {
                    // The Flag check runs only when the table has that column; otherwise it is
                    // skipped.
                    bool isFlag = false;
                    DateTime beginDate = System.DateTime.MinValue;
                    object objIsFlag = table.Rows[0]["Flag"];
                    // Flag text is parsed with Boolean.TryParse, so only "True" and "False" (the
                    // text form of a bit value) are recognised. An integer 1 gives "1", fails to
                    // parse and counts as not flagged.
                    if (objIsFlag != null && objIsFlag != System.DBNull.Value)
                        System.Boolean.TryParse(objIsFlag.ToString(), out isFlag);
                    if (isFlag)
                    {
                        status = "此VIP已挂失或作废!";
                        return false;
                    }
                }

                // 状态
                switch (Common.ToString(table.Rows[0]["Status"]))
                {
                    // The Status cell is converted with Common.ToString. The three listed values
                    // (blacklist, lost, returned) reject the card; any other value, including
                    // empty, falls through to the date checks.
                    case "黑名单":
                        status = "此VIP已经列入黑名单!";
                        return false;
                    case "挂失":
                        status = "此VIP已经挂失!";
                        return false;
                    case "退回":
                        status = "此VIP已经退回!";
                        return false;
                }
                // 起始日期
                DateTime beginDateTemp = System.DateTime.MinValue;
                // A missing or unparsable begin date stays MinValue and never exceeds dateCheck,
                // so the card counts as already started.
                object objBeginDate = table.Rows[0]["BegainDate"];
                if (objBeginDate != System.DBNull.Value && objBeginDate != null)
                    System.DateTime.TryParse(objBeginDate.ToString(), out beginDateTemp);
                if (beginDateTemp > dateCheck)
                {
                    status = "此VIP尚未生效!";
                    return false;
                }
                // 过期日期
                DateTime expireDate = System.DateTime.MinValue;
                object objExpireDate = table.Rows[0]["Expiredate"];
                // A missing or unparsable expiry stays MinValue, which is earlier than any
                // dateCheck, so such a card is reported as expired. The comparison includes the
                // time: an expiry of 2020-01-05 00:00 checked at 2020-01-05 10:00 fails.
                if (objExpireDate != System.DBNull.Value && objExpireDate != null)
                    System.DateTime.TryParse(objExpireDate.ToString(), out expireDate);
                if (expireDate < dateCheck)
                {
                    status = "此VIP已过期!";
                    return false;
                }
                
                // 未审核的VIP不能积分、使用
                GenericBusiness genericBll = new GenericBusiness();
                // The option is read and trimmed on every call; only the exact text "1" turns the
                // posted check on.
                string vipCannotUseWhenUnPosted = genericBll.GetOptions("VIPCannotUseWhenUnPosted").Trim();
                if (vipCannotUseWhenUnPosted == "1")
                {
                    // If the table has no Posted column, the check is skipped. A NULL or
                    // unparsable Posted counts as not posted and rejects the card.
                    if (table.Columns.Contains("Posted"))
                    {
                        bool posted = false;
                        object objPosted = table.Rows[0]["Posted"];
                        if (objPosted != System.DBNull.Value && objPosted != null)
                            bool.TryParse(objPosted.ToString(), out posted);
                        if (!posted)
                        {
                            status = "此VIP未审核!";
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        #endregion

        #region 修改密码
        /// <summary>
        /// Same update as ChangeVipPassword: sets Passwords for one number and ignores how many
        /// rows changed.
        /// </summary>
        public void WriteVipPasswords(string vip, string passwords)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendLine("UPDATE CustomerVIP SET Passwords=@Passwords");
            cmdText.AppendLine("WHERE VIP=@vip");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] param = new IDataParameter[2];
            param[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            param[0].Value = vip;
            param[1] = dataAccess.AddParameter("@Passwords", DataAccess.DataType.dtString);
            param[1].Value = passwords;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = param;
            dataAccess.ExecuteNonQuery(command);
        }
        #endregion
        
        #region 汇总网站购物商品品牌消费转换为VIP
        /// <summary>
        /// Returns all BrandConsumeToVip rows for one brand, highest Amount first, as a DataSet. No
        /// connection string is set here, so the query uses whatever DataAccess holds by default,
        /// whatever UsingPtDatabase says.
        /// </summary>
        public System.Data.DataSet GetBrandConsumeToVip(string brand)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendLine("SELECT * FROM BrandConsumeToVip");
            cmdText.AppendLine("WHERE Brand=@Brand");
            cmdText.AppendLine("ORDER BY Amount DESC");
            DataAccess dataAccess = new DataAccess();
            IDataParameter[] param = new IDataParameter[1];
            param[0] = dataAccess.AddParameter("@brand", DataAccess.DataType.dtString);
            param[0].Value = brand;
            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = param;
            return dataAccess.ExecuteQueryDataSet(command);
        }
        #endregion

        #region 检查会员是否即使用到二维码VIP又使用到其它卡号

        /// <summary>
        /// 检查会员是否即使用到二维码VIP又使用到其它卡号
        /// </summary>
        /// <param name="encryptVIP"></param>
        /// <param name="vip"></param>
        /// <returns></returns>
        public bool IsExistsVipByEncryptVIP(string encryptVIP, string vip)
        {
            // A null or empty encrypted number returns false without a query, so blank codes never
            // count as duplicates.
            if (string.IsNullOrEmpty(encryptVIP))
                return false;

            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            // Counts cards other than vip, with Flag not 1, that hold the same encrypted number;
            // Status is not checked here.
            cmdText.AppendLine("SELECT COUNT(0) FROM CustomerVip");
            cmdText.AppendLine("WHERE Vip<>@vip AND ISNULL(Flag,0)<>1");
            cmdText.AppendLine("AND EncryptVIP=@EncryptVIP");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }
            IDataParameter[] parms = new IDataParameter[2];

            parms[0] = dataAccess.AddParameter("@vip", DataAccess.DataType.dtString);
            parms[0].Value = vip;
            parms[1] = dataAccess.AddParameter("@EncryptVIP", DataAccess.DataType.dtString);
            parms[1].Value = encryptVIP;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;
            object reValue = dataAccess.ExecuteScalar(command);
            if (reValue == System.DBNull.Value || reValue == null)
                return false;
            else
                return (((int)reValue) >= 1);
        }

        #endregion


        /// <summary>
        /// 判断会员手机号是否更换过
        /// </summary>
        /// <param name="vip"></param>
        /// <returns></returns>
        public bool IsExchange(string vip)
        {
            // Returns the IsExchange value for one card. It returns false when the card does not
            // exist (ExecuteScalar then yields null) and when the column is NULL.
            bool bExchange = false;
            System.Text.StringBuilder cmdText = new System.Text.StringBuilder();
            cmdText.AppendLine("SELECT IsExchange FROM CustomerVIP");
            cmdText.AppendLine("WHERE VIP = @VIP");
            DataAccess dataAccess = new DataAccess();
            if (System.Configuration.ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true")
            {
                dataAccess.ConnectionString = Torvoza.Core.CommonService.GetPtConnectionString(Torvoza.Core.DatabaseService.GetConfigFileText());
            }

            IDataParameter[] parms = new IDataParameter[1];
            parms[0] = dataAccess.AddParameter("@VIP", DataAccess.DataType.dtString);
            parms[0].Value = vip;

            DataAccess.CommandStruct command = new DataAccess.CommandStruct();
            command.CommandText = cmdText.ToString();
            command.CommandType = System.Data.CommandType.Text;
            command.Parameters = parms;

            object reValue = dataAccess.ExecuteScalar(command);
            // Convert.ToBoolean accepts bit, bool and numeric values; any non-zero number means
            // true.
            if (reValue != null && reValue.GetType() != typeof(System.DBNull))
            {
                bExchange = Convert.ToBoolean(reValue);
            }
            return bExchange;
        }
    }
}
