/*
 * Reads and writes token coil records: TokenCoil rows, their TokenCoilCust customer links and
 * goods conditions, and, through SaveApiData, DiscountTicket records as well. The instance methods
 * use DataAccess and the pn_ stored procedures to save a single TokenCoil object, list by filter,
 * fetch by ID, post and depose. The static methods build SQL text on a Database connection. They
 * first copy incoming DataTables into temporary tables, then join those tables to TokenCoil.
 * Several methods check GenericBusiness for optional tables, or for a TokenCoilUseID column on
 * both TokenCoil and TokenCoilCust, and change their SQL accordingly. When that column exists,
 * customer and goods-condition rows link to a coil by a shared TokenCoilUseID and carry an empty
 * TokenCoilID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Dorvitec.Io;

using Torvoza;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using Torvoza.Central;
using Torvoza.Core;
using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// 代用券及订金 类
    /// </summary>
    public class TokenCoilBusiness
    {
        /// <summary>
        /// 保存代用券及订金
        /// </summary>
        /// <param name="tokenCoil">代用券及订金</param>
        /// <returns>代用券及订金编号</returns>
        public string SaveTokenCoil(Base.TokenCoil tokenCoil)
        {
            // billState tells pn_SaveTokenCoil which action to take: 1 for Added, 2 for Modified,
            // 3 for Deleted. Unchanged and any other state return at once with the current
            // TokenCoilId and never open a connection, so saving an untouched object costs no
            // database round trip.
            int billState = 0;
            switch (tokenCoil.ObjectState)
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
                case ObjectState.Unchanged:
                default:
                    return tokenCoil.TokenCoilId;
            }

            // Each call makes its own DataAccess. No connection or state is shared between calls
            // of this method.
            DataAccess da = new DataAccess();

            DataAccess.CommandStruct CS = new DataAccess.CommandStruct();

            // The array order fixes the indexes used below: paras[0] is billState, paras[1]
            // TokenCoilId, and so on up to paras[15] IsOverlay. Adding or reordering an entry
            // means shifting every index in the assignments that follow.
            IDataParameter[] paras =
                 {
                     da.AddParameter("@billState", DataAccess.DataType.INT),
                     da.AddParameter("@tokenCoilId", DataAccess.DataType.CHAR),
                     da.AddParameter("@paymentId", DataAccess.DataType.CHAR),
                     da.AddParameter("@amount",DataAccess.DataType.NUMBER),
                     da.AddParameter("@takeEffectDt",DataAccess.DataType.DATETIME),
                     da.AddParameter("@lapseDate",DataAccess.DataType.DATETIME),
                     da.AddParameter("@customerDefault",DataAccess.DataType.CHAR),
                     da.AddParameter("@userId",DataAccess.DataType.CHAR),
                     da.AddParameter("@inputDate",DataAccess.DataType.DATETIME),
                     da.AddParameter("@discount",DataAccess.DataType.NUMBER),
                     da.AddParameter("@customerId",DataAccess.DataType.CHAR),
                     da.AddParameter("@remark",DataAccess.DataType.CHAR),
                     da.AddParameter("@manualId",DataAccess.DataType.CHAR),
                     da.AddParameter("@number",DataAccess.DataType.INT),
                     da.AddParameter("@lowerlimit",DataAccess.DataType.NUMBER),   //下限金额
                     da.AddParameter("@isoverlay",DataAccess.DataType.INT)     
                 };
            // The values are filled in the array order. All sixteen are sent for every action,
            // including a delete, where only the ID and billState are likely to matter to the
            // procedure.
            paras[0].Value = billState;
            paras[1].Value = tokenCoil.TokenCoilId;
            paras[2].Value = tokenCoil.PaymentId;
            paras[3].Value = tokenCoil.Amount;
            // DateTime.MinValue is the default of an unset DateTime property, so a date still at
            // that value counts as not given. Its parameter is then left without a value assigned
            // here. The same test guards LapseDate and InputDate.
            if (tokenCoil.TakeEffectDt > DateTime.MinValue)
                paras[4].Value = tokenCoil.TakeEffectDt;
            if (tokenCoil.LapseDate > DateTime.MinValue)
                paras[5].Value = tokenCoil.LapseDate;
            paras[6].Value = tokenCoil.CustomerDefault;
            paras[7].Value = tokenCoil.UserId;
            if (tokenCoil.InputDate > DateTime.MinValue)
                paras[8].Value = tokenCoil.InputDate;
            paras[9].Value = tokenCoil.Discount;
            paras[10].Value = tokenCoil.CustomerId;
            paras[11].Value = tokenCoil.Remark;
            paras[12].Value = tokenCoil.ManualId;
            paras[13].Value = tokenCoil.Number;
            paras[14].Value = tokenCoil.LowerLimit;
            paras[15].Value = tokenCoil.IsOverlay;
            // A stored procedure binds these parameters by the names given to AddParameter.
            // Renaming one here without renaming it in the procedure breaks the call.
            CS.CommandText = "pn_SaveTokenCoil";
            CS.Parameters = paras;
            CS.CommandType = CommandType.StoredProcedure;
            // The two log flags are independent. IoLogDB logs before the call, and
            // IoLogBusinessMethod logs after it, so the success message appears only when
            // ExecuteNonQuery returned without throwing.
            if (GlobalResource.IoLogDB)
            {
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行了pn_SaveTokenCoil。");
            }
            da.ExecuteNonQuery(CS);
            if (GlobalResource.IoLogBusinessMethod)
                IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行SaveTokenCoil(tokenCoil:object)。");
            // The ID returned is the one passed in. Nothing is read back from the procedure, so no
            // server-assigned ID reaches the caller on this path.
            return tokenCoil.TokenCoilId;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">字符串</param>
        /// <returns>转义后的字符串</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubling each single quote keeps the value inside the quoted literal that
            // ParseFilter puts around it; for example ab'c becomes ab''c. A null value would
            // throw, which is why ParseFilter calls this only after its null checks.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 根据过滤器参数，组成查找条件字符串
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>返回sql查找条件串</returns>
        private string ParseFilter(Filter.TokenCoilFilter filter)
        {
            // The pieces are concatenated into a string of conditions, each starting with " AND ".
            // An empty filter gives an empty string. Text fields become substring matches: for
            // example, PaymentId P1 adds " AND PaymentId like '%P1%'".
            string like = " like '%";
            string likeEnd = "%'";
            string et = "=";
            string gt = ">";
            string lt = "<";
            string apos = "'";

            // fil grows only by appending, so the order of the checks below decides the order of
            // the conditions but not the result set.
            string fil = "";

            // Null and empty both mean the field is not filtered. Only a non-empty value adds a
            // clause, and it is escaped first.
            if (filter.TokenCoilId != null)
            {
                if (!filter.TokenCoilId.Equals(""))
                    fil += " AND TokenCoilId" + like + EscapeSqlValue(filter.TokenCoilId) + likeEnd;
            }

            if (filter.PaymentId != null)
            {
                if (!filter.PaymentId.Equals(""))
                    fil += " AND PaymentId" + like + EscapeSqlValue(filter.PaymentId) + likeEnd;
            }

            // Each date bound is added only when it is later than DateTime.MinValue. It is written
            // as a yyyy-MM-dd literal, so the time of day is dropped and the string compares
            // against the column as that day at midnight. Begin bounds use >= and End bounds use
            // <=.
            if (filter.BeginTakeEffectDt > DateTime.MinValue)
                fil += " AND TakeEffectDt" + gt + et + apos + filter.BeginTakeEffectDt.ToString("yyyy-MM-dd") + apos;
            if (filter.EndTakeEffectDt > DateTime.MinValue)
                fil += " AND TakeEffectDt" + lt + et + apos + filter.EndTakeEffectDt.ToString("yyyy-MM-dd") + apos;
            if (filter.BeginLapseDate > DateTime.MinValue)
                fil += " AND LapseDate" + gt + et + apos + filter.BeginLapseDate.ToString("yyyy-MM-dd") + apos;
            if (filter.EndLapseDate > DateTime.MinValue)
                fil += " AND LapseDate" + lt + et + apos + filter.EndLapseDate.ToString("yyyy-MM-dd") + apos;
            if (filter.BeginDeposeDate > DateTime.MinValue)
                fil += " AND DeposeDate" + gt + et + apos + filter.BeginDeposeDate.ToString("yyyy-MM-dd") + apos;
            if (filter.EndDeposeDate > DateTime.MinValue)
                fil += " AND DeposeDate" + lt + et + apos + filter.EndDeposeDate.ToString("yyyy-MM-dd") + apos;
            if (filter.BeginInputDate > DateTime.MinValue)
                fil += " AND InputDate" + gt + et + apos + filter.BeginInputDate.ToString("yyyy-MM-dd") + apos;
            if (filter.EndInputDate > DateTime.MinValue)
                fil += " AND InputDate" + lt + et + apos + filter.EndInputDate.ToString("yyyy-MM-dd") + apos;
            if (filter.BeginPostedDate > DateTime.MinValue)
                fil += " AND PostedDate" + gt + et + apos + filter.BeginPostedDate.ToString("yyyy-MM-dd") + apos;
            if (filter.EndPostedDate > DateTime.MinValue)
                fil += " AND PostedDate" + lt + et + apos + filter.EndPostedDate.ToString("yyyy-MM-dd") + apos;

            // Operator and poster fields are matched by substring, both for the stored ID and for
            // the stored name.
            if (filter.DeposeOperator != null)
            {
                if (!filter.DeposeOperator.Equals(""))
                    fil += " AND DeposeOperator" + like + EscapeSqlValue(filter.DeposeOperator) + likeEnd;
            }

            if (filter.DeposeOperatorName != null)
            {
                if (!filter.DeposeOperatorName.Equals(""))
                    fil += " AND DeposeOperatorName" + like + EscapeSqlValue(filter.DeposeOperatorName) + likeEnd;
            }

            if (filter.PostedUser != null)
            {
                if (!filter.PostedUser.Equals(""))
                    fil += " AND PostedUser" + like + EscapeSqlValue(filter.PostedUser) + likeEnd;
            }

            if (filter.PostedUserName != null)
            {
                if (!filter.PostedUserName.Equals(""))
                    fil += " AND PostedUserName" + like + EscapeSqlValue(filter.PostedUserName) + likeEnd;
            }

            // CustomerId is the one text field matched exactly with = instead of like, so a
            // partial customer ID finds nothing.
            if (filter.CustomerId != null)
            {
                if (!filter.CustomerId.Equals(""))
                    fil += " AND customerId='" + EscapeSqlValue(filter.CustomerId) + "'";
            }

            if (filter.CustomerAbbrev != null)
            {
                if (!filter.CustomerAbbrev.Equals(""))
                    fil += " AND CustomerAbbrev" + like + EscapeSqlValue(filter.CustomerAbbrev) + likeEnd;
            }

            if (filter.Remark != null)
            {
                if (!filter.Remark.Equals(""))
                    fil += " AND Remark" + like + EscapeSqlValue(filter.Remark) + likeEnd;
            }

            if (filter.ManualId != null)
            {
                if (!filter.ManualId.Equals(""))
                    fil += " AND ManualId" + like + EscapeSqlValue(filter.ManualId) + likeEnd;
            }

            if (filter.SalesId != null)
            {
                if (!filter.SalesId.Equals(""))
                    fil += " AND SalesId" + like + EscapeSqlValue(filter.SalesId) + likeEnd;
            }

            // Any PostState other than the two handled adds nothing and leaves posted and unposted
            // rows together. The unposted test is posted<>1, and in SQL that comparison is not
            // true for a NULL posted, so such rows are not returned by it.
            switch (filter.PostedState)
            {
                case PostState.Posted:
                    fil += " AND posted=1";
                    break;
                case PostState.Unposted:
                    fil += " AND posted<>1";
                    break;
            }

            // DeposeState works the same way: Deposed keeps depose=1, usable keeps depose<>1, and
            // any other state applies no test.
            switch (filter.DeposeState)
            {
                case DeposeState.Deposed:
                    fil += " AND depose=1";
                    break;
                case DeposeState.usable:
                    fil += " AND depose<>1";
                    break;
            }
            // The string is returned with its leading " AND ", so whatever receives it must
            // already hold a WHERE clause to append to.
            return fil;
        }

        /// <summary>
        /// 获取满足过滤器的代用券及订金列表
        /// </summary>
        /// <param name="filter">过滤器</param>
        /// <returns>代用券及订金列表</returns>
        public Base.TokenCoil[] GetTokenCoilListByFilter(Filter.TokenCoilFilter filter)
        {
            // Starting with an empty array means a query with no rows returns a zero-length array
            // rather than null.
            Base.TokenCoil[] tokenCoilList = new Base.TokenCoil[0];
            DataAccess da = new DataAccess();
            IDataParameter[] paras =
            {
                da.AddParameter("@filter",DataAccess.DataType.CHAR)
            };
            // The whole condition text from ParseFilter travels as the single @filter parameter.
            paras[0].Value = ParseFilter(filter);

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetTokenCoilList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = paras;
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetTokenCoilList()。");
            // The query result comes back as a DataTable. Every column named in the loop below
            // must be present, or the indexer throws.
            DataTable dt = da.ExecuteQueryDataTable(cs);

            // Each row is copied field by field into a new TokenCoil. Text columns use ToString,
            // which turns DBNull into an empty string, so the string properties set here are never
            // null.
            if (dt.Rows.Count >= 1)
            {
                tokenCoilList = new Base.TokenCoil[dt.Rows.Count];
                for (int iIndex = 0; iIndex < dt.Rows.Count; iIndex++)
                {
                    // A new object is made for each row, so the array holds no shared instances.
                    tokenCoilList[iIndex] = new Base.TokenCoil();
                    tokenCoilList[iIndex].TokenCoilId = dt.Rows[iIndex]["TokenCoilId"].ToString();
                    tokenCoilList[iIndex].PaymentId = dt.Rows[iIndex]["PaymentId"].ToString();

                    // Amount and Discount are parsed from their text form only when not DBNull. A
                    // NULL column leaves the property at 0.
                    if (dt.Rows[iIndex]["Amount"] != DBNull.Value)
                        tokenCoilList[iIndex].Amount = decimal.Parse(dt.Rows[iIndex]["Amount"].ToString());
                    if (dt.Rows[iIndex]["TakeEffectDt"] != DBNull.Value)
                    {
                        // TryParse overwrites _takeEffectDt whatever it held, and on a failed
                        // parse it sets DateTime.MinValue. That is also the default on a fresh
                        // TokenCoil, so an unparsable date reads the same as a missing one.
                        DateTime _takeEffectDt = tokenCoilList[iIndex].TakeEffectDt;
                        DateTime.TryParse(dt.Rows[iIndex]["TakeEffectDt"].ToString(), out _takeEffectDt);
                        tokenCoilList[iIndex].TakeEffectDt = _takeEffectDt;
                    }
                    if (dt.Rows[iIndex]["LapseDate"] != DBNull.Value)
                    {
                        DateTime _lapseDate = tokenCoilList[iIndex].LapseDate;
                        DateTime.TryParse(dt.Rows[iIndex]["LapseDate"].ToString(), out _lapseDate);
                        tokenCoilList[iIndex].LapseDate = _lapseDate;
                    }

                    // The default customer's abbreviation and the user's name come back from the
                    // procedure next to their IDs, so callers need no second lookup.
                    tokenCoilList[iIndex].CustomerDefault = dt.Rows[iIndex]["CustomerDefault"].ToString();
                    tokenCoilList[iIndex].CustomerDefaultAbbrev = dt.Rows[iIndex]["CustomerDefaultAbbrev"].ToString();
                    tokenCoilList[iIndex].UserId = dt.Rows[iIndex]["UserId"].ToString();
                    tokenCoilList[iIndex].UserName = dt.Rows[iIndex]["UserName"].ToString();

                    if (dt.Rows[iIndex]["InputDate"] != DBNull.Value)
                    {
                        DateTime _inputDate = tokenCoilList[iIndex].InputDate;
                        DateTime.TryParse(dt.Rows[iIndex]["InputDate"].ToString(), out _inputDate);
                        tokenCoilList[iIndex].InputDate = _inputDate;
                    }

                    // bool.Parse accepts only the text True or False, in any case and with
                    // surrounding spaces trimmed, which is what a bit column gives through
                    // ToString. A NULL Depose is read as false.
                    if (dt.Rows[iIndex]["Depose"] != DBNull.Value)
                        tokenCoilList[iIndex].Depose = bool.Parse(dt.Rows[iIndex]["Depose"].ToString());
                    else
                        tokenCoilList[iIndex].Depose = false;

                    if (dt.Rows[iIndex]["DeposeDate"] != DBNull.Value)
                    {
                        DateTime _deposeDate = tokenCoilList[iIndex].DeposeDate;
                        DateTime.TryParse(dt.Rows[iIndex]["DeposeDate"].ToString(), out _deposeDate);
                        tokenCoilList[iIndex].DeposeDate = _deposeDate;
                    }

                    tokenCoilList[iIndex].DeposeOperator = dt.Rows[iIndex]["DeposeOperator"].ToString();
                    tokenCoilList[iIndex].DeposeOperatorName = dt.Rows[iIndex]["DeposeOperatorName"].ToString();

                    // Posted follows the same rule as Depose: its text must be True or False, and
                    // NULL becomes false.
                    if (dt.Rows[iIndex]["Posted"] != DBNull.Value)
                        tokenCoilList[iIndex].Posted = bool.Parse(dt.Rows[iIndex]["Posted"].ToString());
                    else
                        tokenCoilList[iIndex].Posted = false;

                    tokenCoilList[iIndex].PostedUser = dt.Rows[iIndex]["PostedUser"].ToString();
                    tokenCoilList[iIndex].PostedUserName = dt.Rows[iIndex]["PostedUserName"].ToString();

                    if (dt.Rows[iIndex]["PostedDate"] != DBNull.Value)
                    {
                        DateTime _postedDate = tokenCoilList[iIndex].PostedDate;
                        DateTime.TryParse(dt.Rows[iIndex]["PostedDate"].ToString(), out _postedDate);
                        tokenCoilList[iIndex].PostedDate = _postedDate;
                    }

                    // SalesId and the customer fields are plain strings. Discount, like Amount,
                    // stays 0 when NULL.
                    tokenCoilList[iIndex].SalesId = dt.Rows[iIndex]["SalesId"].ToString();
                    if (dt.Rows[iIndex]["Discount"] != DBNull.Value)
                        tokenCoilList[iIndex].Discount = decimal.Parse(dt.Rows[iIndex]["Discount"].ToString());
                    tokenCoilList[iIndex].CustomerId = dt.Rows[iIndex]["CustomerId"].ToString();
                    tokenCoilList[iIndex].CustomerAbbrev = dt.Rows[iIndex]["CustomerAbbrev"].ToString();
                    tokenCoilList[iIndex].Remark = dt.Rows[iIndex]["Remark"].ToString();
                    tokenCoilList[iIndex].ManualId = dt.Rows[iIndex]["ManualId"].ToString();
                }
            }
            // Only the success path is logged. An exception from the query or from a parse leaves
            // the method before this point.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetTokenCoilListByFilter()。");
            return tokenCoilList;
        }

        /// <summary>
        /// 根据ID获取代用券及订金
        /// </summary>
        /// <param name="tokenCoilId">代用券及订金编号</param>
        /// <returns>代用券及订金</returns>
        public Base.TokenCoil GetTokenCoil(string tokenCoilId)
        {
            DataAccess da = new DataAccess();
            IDataParameter[] paras =
            {
                da.AddParameter("@tokenCoilId",DataAccess.DataType.CHAR)
            };
            // The ID is passed as given. A null ID becomes the parameter's null value, and no
            // check is made here.
            paras[0].Value = tokenCoilId;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetTokenCoil";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = paras;
            // The ID is included in the log text so a trace shows which coil was read.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetTokenCoil(@tokenCoilId:" + tokenCoilId + ")。");
            DataTable dt = da.ExecuteQueryDataTable(cs);

            // tokenCoil stays null when no row matches, so callers must check the result before
            // use.
            Base.TokenCoil tokenCoil = null;

            // Only row 0 is read, so any further rows the procedure returns are ignored. The
            // mapping copies one iteration of the GetTokenCoilListByFilter loop.
            if (dt.Rows.Count >= 1)
            {
                tokenCoil = new Base.TokenCoil();
                tokenCoil.TokenCoilId = dt.Rows[0]["TokenCoilId"].ToString();
                tokenCoil.PaymentId = dt.Rows[0]["PaymentId"].ToString();

                // The NULL handling matches the list method: 0 for missing numbers,
                // DateTime.MinValue for missing or unparsable dates, false for missing flags.
                if (dt.Rows[0]["Amount"] != DBNull.Value)
                    tokenCoil.Amount = decimal.Parse(dt.Rows[0]["Amount"].ToString());
                if (dt.Rows[0]["TakeEffectDt"] != DBNull.Value)
                {
                    DateTime _takeEffectDt = tokenCoil.TakeEffectDt;
                    DateTime.TryParse(dt.Rows[0]["TakeEffectDt"].ToString(), out _takeEffectDt);
                    tokenCoil.TakeEffectDt = _takeEffectDt;
                }
                if (dt.Rows[0]["LapseDate"] != DBNull.Value)
                {
                    DateTime _lapseDate = tokenCoil.LapseDate;
                    DateTime.TryParse(dt.Rows[0]["LapseDate"].ToString(), out _lapseDate);
                    tokenCoil.LapseDate = _lapseDate;
                }

                tokenCoil.CustomerDefault = dt.Rows[0]["CustomerDefault"].ToString();
                tokenCoil.CustomerDefaultAbbrev = dt.Rows[0]["CustomerDefaultAbbrev"].ToString();
                tokenCoil.UserId = dt.Rows[0]["UserId"].ToString();
                tokenCoil.UserName = dt.Rows[0]["UserName"].ToString();

                if (dt.Rows[0]["InputDate"] != DBNull.Value)
                {
                    DateTime _inputDate = tokenCoil.InputDate;
                    DateTime.TryParse(dt.Rows[0]["InputDate"].ToString(), out _inputDate);
                    tokenCoil.InputDate = _inputDate;
                }

                // A Depose text other than True or False throws FormatException and no object is
                // returned.
                if (dt.Rows[0]["Depose"] != DBNull.Value)
                    tokenCoil.Depose = bool.Parse(dt.Rows[0]["Depose"].ToString());
                else
                    tokenCoil.Depose = false;

                if (dt.Rows[0]["DeposeDate"] != DBNull.Value)
                {
                    DateTime _deposeDate = tokenCoil.DeposeDate;
                    DateTime.TryParse(dt.Rows[0]["DeposeDate"].ToString(), out _deposeDate);
                    tokenCoil.DeposeDate = _deposeDate;
                }

                tokenCoil.DeposeOperator = dt.Rows[0]["DeposeOperator"].ToString();
                tokenCoil.DeposeOperatorName = dt.Rows[0]["DeposeOperatorName"].ToString();

                if (dt.Rows[0]["Posted"] != DBNull.Value)
                    tokenCoil.Posted = bool.Parse(dt.Rows[0]["Posted"].ToString());
                else
                    tokenCoil.Posted = false;

                tokenCoil.PostedUser = dt.Rows[0]["PostedUser"].ToString();
                tokenCoil.PostedUserName = dt.Rows[0]["PostedUserName"].ToString();

                if (dt.Rows[0]["PostedDate"] != DBNull.Value)
                {
                    DateTime _postedDate = tokenCoil.PostedDate;
                    DateTime.TryParse(dt.Rows[0]["PostedDate"].ToString(), out _postedDate);
                    tokenCoil.PostedDate = _postedDate;
                }

                tokenCoil.SalesId = dt.Rows[0]["SalesId"].ToString();
                if (dt.Rows[0]["Discount"] != DBNull.Value)
                    tokenCoil.Discount = decimal.Parse(dt.Rows[0]["Discount"].ToString());
                tokenCoil.CustomerId = dt.Rows[0]["CustomerId"].ToString();
                tokenCoil.CustomerAbbrev = dt.Rows[0]["CustomerAbbrev"].ToString();
                tokenCoil.Remark = dt.Rows[0]["Remark"].ToString();
                tokenCoil.ManualId = dt.Rows[0]["ManualId"].ToString();
            }
            // The ID is logged again on success. On failure the exception passes to the caller
            // unlogged.
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行GetTokenCoil(tokenCoilId:" + tokenCoilId + ")。");
            return tokenCoil;
        }

        /// <summary>
        /// 审核代用券及订金
        /// </summary>
        /// <param name="billId">代用券及订金编号</param>
        /// <param name="postedUser">审核人</param>
        /// <param name="posted">审核标志</param>
        public void PostedTokenCoil(string billId, string postedUser, bool posted)
        {
            // The DataAccess is switched to a caller-managed connection so the procedure can run
            // inside an explicit transaction. The finally block closes it and restores
            // ManualConnection, and the same pattern recurs in every transactional method here.
            DataAccess da = new DataAccess();
            bool inTransaction = false;
            // trans stays null until BeginTransaction returns. The catch block relies on
            // inTransaction, not on trans, to decide whether to roll back.
            IDbTransaction trans = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                trans = da.Connection.BeginTransaction();
                // inTransaction is set only after BeginTransaction succeeds. A failure while
                // creating or opening the connection therefore skips the rollback, because trans
                // would still be null.
                inTransaction = true;

                IDataParameter[] paras =
                    {
                     da.AddParameter("@billId", DataAccess.DataType.CHAR),
                     da.AddParameter("@postedUser", DataAccess.DataType.CHAR),
                     da.AddParameter("@posted", DataAccess.DataType.INT)
                     
                 };
                paras[0].Value = billId;
                paras[1].Value = postedUser;
                // True is sent as 1 and false as -1, not 0, so the procedure gets -1 when a coil
                // is to be un-posted.
                paras[2].Value = posted ? 1 : -1;

                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
                CS.CommandText = "pn_PostedTokenCoil";
                CS.CommandType = CommandType.StoredProcedure;
                CS.Parameters = paras;

                // The command is built on da.Connection with trans, so the procedure's changes
                // join the transaction committed on the next line.
                da.NewCommand(CS, da.Connection, trans).ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Rollback runs only while the transaction is open. The exception is then rethrown
                // to the caller.
                if (inTransaction)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                // Closing in finally releases the manual connection on both success and failure,
                // and resetting ManualConnection returns the DataAccess to its default mode.
                da.Close();
                da.ManualConnection = false;
            }
        }


        /// <summary>
        /// 作废代用券及订金
        /// </summary>
        /// <param name="billId">代用券及订金编号</param>
        /// <param name="deposeUser">作废人编号</param>
        /// <param name="depose">作废标志</param>
        public void DeposeTokenCoil(string billId, string deposeUser, bool depose)
        {
            // Unlike PostedTokenCoil, this runs without an explicit transaction, as one
            // ExecuteNonQuery through DataAccess.
            DataAccess da = new DataAccess();
            IDataParameter[] paras =
                 {
                     da.AddParameter("@billId", DataAccess.DataType.CHAR),
                     da.AddParameter("@deposeUser", DataAccess.DataType.CHAR),
                     da.AddParameter("@depose", DataAccess.DataType.INT)
                     
                 };
            paras[0].Value = billId;
            paras[1].Value = deposeUser;
            // The depose flag uses the same mapping as posting: true becomes 1 and false becomes
            // -1.
            paras[2].Value = depose ? 1 : -1;

            DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
            CS.CommandText = "pn_DeposeTokenCoil";
            CS.CommandType = CommandType.StoredProcedure;
            CS.Parameters = paras;
            // The log records the bill, the user and the flag before the call, and the second log
            // after it records success.
            if (GlobalResource.IoLogDB) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "执行存储过程pn_DeposeTokenCoil(@billId:" + billId + ",@deposeUser:" + deposeUser + ",@depose:" + depose.ToString() + ")。");
            da.ExecuteNonQuery(CS);
            if (GlobalResource.IoLogBusinessMethod) IoLog.WriteLog(GlobalResource.IoLogFile, ToString(), "成功执行DeposeTokenCoil(acceptId:" + billId + ",deposeUser:" + deposeUser + ",depose:" + depose.ToString() + ")。");
        }

        /// <summary>
        /// 获取代用券的可用金额
        /// </summary>
        /// <param name="customer_ID">客户ID</param>
        /// <param name="tokenCoilID">代用券ID</param>
        /// <param name="retInfo">返回信息</param>
        public decimal GetReturnTokenCoilAmount(string customer_ID, string tokenCoilID, out string retInfo)
        {
            // The query shape depends on whether a TokenCoilCust table exists. Without it, the
            // customer must equal CustomerDefault. With it, the customer must be listed for the
            // coil, or the coil must have no listed customers.
            bool isExistsTable = GenericBusiness.ExistsTable("TokenCoilCust");
            // retInfo stays empty on success and carries a message only when -1 is returned.
            retInfo = "";
            DataAccess da = new DataAccess();
            IDataParameter[] paras =
                {
                     da.AddParameter("@TokenCoilID",  DataAccess.DataType.CHAR),
                     da.AddParameter("@Customer_ID", DataAccess.DataType.CHAR)
                 };
            // The IDs are sent as parameters, so the SQL text below stays fixed for the same
            // schema.
            paras[0].Value = tokenCoilID;
            paras[1].Value = customer_ID;

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT Amount FROM TokenCoil");
            // Only posted coils whose ReturnCheckID is NULL or empty qualify, because ISNULL folds
            // both cases into one test.
            sql.AppendLine("WHERE TokenCoilID=@TokenCoilID AND ISNULL(ReturnCheckID,'')='' AND Posted=1");
            if (!isExistsTable)
            {
                sql.AppendLine("AND CustomerDefault=@Customer_ID");
            }
            else
            {
                // The EXISTS / NOT EXISTS pair leaves a coil with no TokenCoilCust rows open to
                // any customer. For example, a coil linked under its TokenCoilID to customers C1
                // and C2 returns its Amount for C1 but gives -1 for C3.
                sql.AppendLine("AND (EXISTS(SELECT 1 FROM TokenCoilCust WHERE TokenCoilID=TokenCoil.TokenCoilID AND Customer_ID=@Customer_ID)");
                sql.AppendLine(" OR NOT EXISTS(SELECT 1 FROM TokenCoilCust WHERE TokenCoilID=TokenCoil.TokenCoilID) )");

                // When both tables have TokenCoilUseID, the same rule is applied again through the
                // UseID link. Customer rows stored with an empty TokenCoilID and the coil's UseID
                // then restrict the coil too, and both conditions must hold.
                if (GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") && GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID"))
                {
                    sql.AppendLine("AND (EXISTS(SELECT 1 FROM TokenCoilCust WHERE TokenCoilUseID=TokenCoil.TokenCoilUseID AND Customer_ID=@Customer_ID)");
                    sql.AppendLine(" OR NOT EXISTS(SELECT 1 FROM TokenCoilCust WHERE TokenCoilUseID=TokenCoil.TokenCoilUseID) )");
                }                
            }

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = sql.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = paras;

            // ExecuteScalar reads the first column of the first row. If several rows qualified,
            // only one Amount would be returned.
            object objRet = da.ExecuteScalar(cs);
            // No qualifying row, or a NULL Amount, gives -1 with a message, so -1 means "not
            // usable", not a negative balance. The cast below requires Amount to arrive as
            // decimal; any other boxed type throws InvalidCastException.
            if (objRet == DBNull.Value || objRet == null)
            {
                retInfo = "符合条件的代用券不存在!";
                return -1;
            }
            else
                return (decimal)objRet;
        }

        #region 查询代用券列表

        /// <summary>
        /// 根据查询条件查询代用券列表
        /// </summary>
        /// <param name="dsFindCondition">代用券查询条件</param>
        /// <returns>代用券列表</returns>
        public static DataSet Find(DataSet dsFindCondition)
        {
            // Page index 0 takes the unpaged branch of FindByPageIndex, which returns every
            // matching row.
            return FindByPageIndex(dsFindCondition, 0, 0);
        }

        /// <summary>
        /// 根据查询条件查询代用券列表
        /// </summary>
        /// <param name="dsFindCondition">代用券查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns>代用券列表</returns>
        public static DataSet FindByPageIndex(DataSet dsFindCondition, int pageIndex, int pageSize)
        {
            // Page numbers start at 1 and pageIndex 0 returns all rows without the RowNumber
            // wrapper. Negative values fall into the paged branch and give an empty or negative
            // range.
            StringBuilder sbSql = new StringBuilder();

            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = null;
            string sql = "";

            DataSet dsRetData = null;

            // The connection is opened here because GetFindSQL runs its SELECT ... INTO on it
            // before the final query is built. The using block disposes it when the result has
            // been read.
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                // GetFindSQL sets cmd through its ref parameter. Both branches leave cmd pointing
                // at a command with no parameters whose text is then overwritten.
                if (pageIndex == 0)
                    sql = GetFindSQL(dsFindCondition, db, conn, ref cmd);
                else
                {
                    sbSql.Length = 0;
                    sbSql.AppendLine("SELECT *");
                    sbSql.AppendLine("FROM (");
                    // isPage true makes GetFindSQL add a ROW_NUMBER() ordered by TokenCoilID, and
                    // the outer WHERE slices that number.
                    sbSql.AppendLine("      " + GetFindSQL(dsFindCondition, db, conn, ref cmd, true));
                    sbSql.AppendLine("     ) A");
                    sbSql.AppendLine("WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd");

                    sql = sbSql.ToString();
                }

                cmd.CommandText = sql;
                // PageBegin and PageEnd bound RowNumber as an open-closed range. For example,
                // pageIndex 3 with pageSize 20 gives 40 and 60, which returns rows 41 to 60. Both
                // parameters are also added on the unpaged path, where the SQL does not refer to
                // them.
                db.AddInParameter(cmd, "PageBegin", DbType.Int32, pageSize * (pageIndex - 1));
                db.AddInParameter(cmd, "PageEnd", DbType.Int32, pageSize * pageIndex);

                dsRetData = db.ExecuteDataSet(cmd);

                // The first result table is renamed so callers can find it as TokenCoil whatever
                // the query produced.
                dsRetData.Tables[0].TableName = "TokenCoil";
            }

            // RowNumber exists only on the paged path. Removing it gives callers the same column
            // set either way.
            if (dsRetData.Tables[0].Columns.Contains("RowNumber")) dsRetData.Tables[0].Columns.Remove("RowNumber");

            return dsRetData;
        }

        /// <summary>
        /// 根据查询条件查询代用券数量
        /// </summary>
        /// <param name="dsFindCondition">代用券查询条件</param>
        /// <returns>代用券数量</returns>
        public static int FindCount(DataSet dsFindCondition)
        {
            // The method counts the rows that GetFindSQL's final select returns by wrapping it as
            // a derived table. The filter parameters were already used when the temporary table
            // was filled, so the count command needs none.
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = null;
            string sql = string.Empty;

            int retCount = 0;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                // The derived table needs the alias A, because SQL Server requires a name for a
                // subquery in FROM.
                sql = "SELECT COUNT(1) FROM (" + GetFindSQL(dsFindCondition, db, conn, ref cmd) + ") A ";
                cmd.CommandText = sql;
                cmd.Connection = conn;
                // COUNT returns int in SQL Server, which matches the unboxing cast.
                retCount = (int)cmd.ExecuteScalar();
            }

            return retCount;
        }

        /// <summary>
        /// 生成代用券列表SQL
        /// </summary>
        /// <param name="dsFindCondition">查询条件</param>
        /// <param name="db">数据库对象</param>
        /// <param name="conn">数据库链接</param>
        /// <param name="comm">数据命令</param>
        /// <param name="isPage">是否分页</param>
        /// <returns>SQL语句</returns>
        private static string GetFindSQL(DataSet dsFindCondition, Database db, DbConnection conn, ref DbCommand comm, bool isPage = false)
        {
            #region DECLARE

            // The query is built in two steps. A SELECT ... INTO a newly named table applies the
            // joins and filters and runs with the filter parameters; then a plain SELECT reads
            // that table. Only the second select's text is returned, and comm is replaced by a
            // command for it.
            string gtid = DatabaseService.NewTempTableName();
            
            List<string> lstSelCol = new List<string>();
            List<string> lstGroupCol = new List<string>();
            StringBuilder sbSql = new StringBuilder();
            // The first table of the condition set is read as rows with ID and DATA columns, plus
            // an optional CompareType column.
            DataTable dtDataCondition = dsFindCondition.Tables[0];

            bool isRCEdit = true;

            #endregion

            #region BUILD1
            string tmpTabName = DatabaseService.DataTableToSqlTmpTable(db, conn, dsFindCondition.Tables[0]);

            sbSql.Clear();
            // The LEFT JOINs add display columns (sender abbreviation, user names, check customer)
            // without dropping TokenCoil rows whose references are missing. The filter clauses
            // below refer to the aliases a, ct, ro, rp, rr, ck and ct2 defined here.
            sbSql.AppendLine("SELECT a.*, ct.Abbrev AS SendCardCustAbv, ck.Customer_ID As UserCustomer_ID, ct2.Abbrev As UserCustomer_Abbrev, ");
            sbSql.AppendLine("       ro.UserName As OperatorName, rp.UserName As PostUserName, rr.UserName As DeposeOperatorName");
            sbSql.AppendLine("INTO " + gtid);
            sbSql.AppendLine("FROM TokenCoil a");
            sbSql.AppendLine("         LEFT JOIN [Customer] ct ON ct.Customer_ID = a.SendCardCust");
            sbSql.AppendLine("         LEFT JOIN [RIGHT] ro ON ro.UserNO = a.Operator");
            sbSql.AppendLine("         LEFT JOIN [RIGHT] rp ON rp.UserNO = a.PostUser");
            sbSql.AppendLine("         LEFT JOIN [RIGHT] rr ON rr.UserNO = a.DeposeOperator");
            sbSql.AppendLine("         LEFT JOIN [vn_Check] ck ON a.CheckID = ck.CheckID");
            sbSql.AppendLine("         LEFT JOIN [Customer] ct2 ON ct2.Customer_ID = ck.Customer_ID");
            // WHERE 1 = 1 lets every filter be appended the same way, as " AND ...".
            sbSql.AppendLine("WHERE 1 = 1 ");

            // The command is created now so parameters can be attached while the text is still
            // growing. Its text is replaced with the full SQL just before it runs.
            comm = db.GetSqlStringCommand(sbSql.ToString());

            #endregion

            #region PARAMETER
            if (dsFindCondition != null)
            {
                foreach (DataRow rows in dsFindCondition.Tables[0].Rows)
                {
                    // The ID is compared in lower case, so condition IDs are not case-sensitive.
                    // IDs that match no case are ignored without error.
                    string id = rows["ID"].ToString().ToLower();
                    object data = rows["DATA"];

                    // Text values are wrapped as %value% for substring matching unless CompareType
                    // is 1. In that case the LIKE clauses below get the value unwrapped and match
                    // it whole. For example, TokenCoilID DY12 matches any ID containing DY12 by
                    // default, but only DY12 with CompareType 1. A table without a CompareType
                    // column always wraps.
                    int compareType = 0;
                    if (dsFindCondition.Tables[0].Columns.Contains("CompareType"))
                    {
                        compareType = ConvertService.ConvertToInt(rows["CompareType"]);
                    }
                    string str = ConvertService.ConvertToString(data);
                    string compareWord = "LIKE";
                    if (compareType == 1)
                    {
                        compareWord = "=";
                    }
                    else
                    {
                        str = "%" + str + "%";
                    }

                    switch (id)
                    {
                        #region CASES

                        // When a RightCustEdit table exists it is used in place of RightCust to
                        // decide which sending customers the user may see. A rights row whose
                        // Customer_ID is the literal in the clause matches any SendCardCust.
                        case "__userno":
                            string couName = "RightCust";
                            if (GenericBusiness.ExistsTable("RightCustEdit")) { couName = "RightCustEdit"; }
                            // DATA is cast straight to string, so it must hold a string or null
                            // here. An empty value adds no restriction.
                            if (!string.IsNullOrEmpty((string)data))
                            {
                                sbSql.AppendFormat("  AND EXISTS (SELECT 1 FROM [{0}] WHERE (Customer_ID = a.SendCardCust OR Customer_ID = '全部') AND UserNo = @UserNo) \n", couName);
                                db.AddInParameter(comm, "UserNo", DbType.AnsiString, data.ToString());
                            }
                            break;
                        // Each text case appends its clause and a parameter of the same name.
                        // Repeating an ID in the condition rows would add the same parameter name
                        // twice.
                        case "tokencoilid":
                            sbSql.AppendLine(" AND a.TokenCoilID LIKE @TokenCoilID");
                            db.AddInParameter(comm, "TokenCoilID", DbType.AnsiString, str);
                            break;

                        case "manual_id":
                            sbSql.AppendLine(" AND a.Manual_ID LIKE @Manual_ID");
                            db.AddInParameter(comm, "Manual_ID", DbType.AnsiString, str);
                            break;

                        // posted and depose compare the flag with NULL treated as 0, so passing
                        // false selects rows where the column is 0 or NULL.
                        case "posted":
                            sbSql.AppendLine(" AND ISNULL(a.Posted,0) = @Posted");
                            db.AddInParameter(comm, "Posted", DbType.Boolean, ConvertService.ConvertToBool(data));

                            break;

                        // ischecked needs no parameter: true keeps rows with a non-empty CheckID,
                        // and false keeps rows where it is NULL or empty.
                        case "ischecked":
                            bool isChecked = Common.ToBool(data);
                            if (isChecked)
                            {
                                sbSql.AppendLine(" AND ISNULL(a.CheckID, '') <> ''");
                            }
                            else
                            {
                                sbSql.AppendLine(" AND ISNULL(a.CheckID, '') = ''");
                            }

                            break;

                        case "checkid":

                            sbSql.AppendLine(" AND a.CheckID LIKE @CheckID");
                            db.AddInParameter(comm, "CheckID", DbType.AnsiString, str);

                            break;

                        case "remarks":
                            sbSql.AppendLine(" AND a.Remarks LIKE @Remarks");
                            db.AddInParameter(comm, "Remarks", DbType.AnsiString, str);

                            break;

                        case "customerdefault":
                            sbSql.AppendLine(" AND a.CustomerDefault LIKE @CustomerDefault");
                            db.AddInParameter(comm, "CustomerDefault", DbType.AnsiString, str);

                            break;

                        case "sendcardcust":
                            sbSql.AppendLine(" AND a.SendCardCust LIKE @SendCardCust");
                            db.AddInParameter(comm, "SendCardCust", DbType.AnsiString, str);

                            break;

                        // The sender abbreviation filter reads ct.Abbrev from the joined Customer
                        // row. Coils without a matching customer have NULL there and fail the
                        // LIKE.
                        case "sendcardcustabv":
                            sbSql.AppendLine(" AND ct.Abbrev LIKE @SendCardCustAbv");
                            db.AddInParameter(comm, "SendCardCustAbv", DbType.AnsiString, str);

                            break;

                        // Date bounds are sent as DbType.Date, which carries only the date part.
                        // Each Begin/End pair forms an inclusive range on its column.
                        case "takeeffectdtbegin":
                            sbSql.AppendLine(" AND a.TakeEffectDt >= @TakeEffectDtBegin");
                            db.AddInParameter(comm, "TakeEffectDtBegin", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "takeeffectdtend":
                            sbSql.AppendLine(" AND a.TakeEffectDt <= @TakeEffectDtEnd");
                            db.AddInParameter(comm, "TakeEffectDtEnd", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "inputdatebegin":
                            sbSql.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                            db.AddInParameter(comm, "InputDateBegin", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "inputdateend":
                            sbSql.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                            db.AddInParameter(comm, "InputDateEnd", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "lapsedatebegin":
                            sbSql.AppendLine(" AND a.LapseDate >= @LapseDateBegin");
                            db.AddInParameter(comm, "LapseDateBegin", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "lapsedateend":
                            sbSql.AppendLine(" AND a.LapseDate <= @LapseDateEnd");
                            db.AddInParameter(comm, "LapseDateEnd", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "deposedatebegin":
                            sbSql.AppendLine(" AND a.DeposeDate >= @DeposeDateBegin");
                            db.AddInParameter(comm, "DeposeDateBegin", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "deposedateend":
                            sbSql.AppendLine(" AND a.DeposeDate <= @DeposeDateEnd");
                            db.AddInParameter(comm, "DeposeDateEnd", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "posteddatebegin":
                            sbSql.AppendLine(" AND a.PostedDate >= @PostedDateBegin");
                            db.AddInParameter(comm, "PostedDateBegin", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        // The end bound for PostedDate uses the parameter name PostDateEnd; the
                        // clause and the parameter name agree.
                        case "posteddateend":
                            sbSql.AppendLine(" AND a.PostedDate <= @PostDateEnd");
                            db.AddInParameter(comm, "PostDateEnd", DbType.Date, ConvertService.ConvertToDateTime(data));

                            break;

                        case "operator":
                            sbSql.AppendLine(" AND a.Operator LIKE @Operator");
                            db.AddInParameter(comm, "Operator", DbType.AnsiString, str);

                            break;

                        // Name filters run on the joined user rows, while operator filters run on
                        // the stored user numbers.
                        case "operatorname":
                            sbSql.AppendLine(" AND ro.UserName LIKE @OperatorName");
                            db.AddInParameter(comm, "OperatorName", DbType.AnsiString, str);

                            break;

                        case "postuser":
                            sbSql.AppendLine(" AND a.PostUser LIKE @PostUser");
                            db.AddInParameter(comm, "PostUser", DbType.AnsiString, str);

                            break;

                        case "postusername":
                            sbSql.AppendLine(" AND rp.UserName LIKE @PostUserName");
                            db.AddInParameter(comm, "PostUserName", DbType.AnsiString, str);

                            break;

                        case "depose":
                            sbSql.AppendLine(" AND ISNULL(a.Depose, 0) = @Depose");
                            db.AddInParameter(comm, "Depose", DbType.Boolean, ConvertService.ConvertToBool(data));

                            break;

                        // Only the text 1, after trimming, adds the NOT EXISTS test, which drops
                        // coils already referenced in VIPIntegralExchange. Any other value leaves
                        // the filter off.
                        case "notexistvipintegralexchange":

                            if (data.ToString().Trim() == "1")
                            {
                                sbSql.AppendLine(" AND NOT EXISTS ( SELECT 1");
                                sbSql.AppendLine("                  FROM   VIPIntegralExchange");
                                sbSql.AppendLine("                  WHERE  TokenCoilID = a.TokenCoilID )");
                            }
                            break;

                        // ISNULL turns a missing check or user into an empty string, so the
                        // default %% pattern from empty DATA still keeps rows that have no check
                        // or user.
                        case "usercustomer_id":
                            sbSql.AppendLine(" AND ISNULL(ck.Customer_ID, '') LIKE @UserCustomer_ID");
                            db.AddInParameter(comm, "UserCustomer_ID", DbType.AnsiString, str);

                            break;

                        case "usercustomer_abbrev":
                            sbSql.AppendLine(" AND ISNULL(ct2.Abbrev, '') LIKE @UserCustomer_Abbrev");
                            db.AddInParameter(comm, "UserCustomer_Abbrev", DbType.AnsiString, str);

                            break;

                        case "deposeoperatorname":
                            sbSql.AppendLine(" AND ISNULL(rr.UserName, '') LIKE @DeposeOperatorName");
                            db.AddInParameter(comm, "DeposeOperatorName", DbType.AnsiString, str);

                            break;

                        #endregion
                    }

                }
            }

            #endregion

            #region BUILD2
            // The accumulated text replaces the command text only now, after all parameters are
            // attached. Running it fills the table named gtid.
            comm.CommandText = sbSql.ToString();
            comm.Connection = conn;

            comm.ExecuteNonQuery();

            // sbSql is reused for the second statement. Clearing it keeps the INTO statement out
            // of the returned SQL.
            sbSql.Clear();
            sbSql.AppendLine("SELECT * ");
            // With isPage, ROW_NUMBER over TokenCoilID numbers the rows from 1. That gives
            // FindByPageIndex a fixed order to slice.
            if (isPage)
                sbSql.AppendLine("       , ROW_NUMBER() OVER (ORDER BY a.TokenCoilID ) AS RowNumber");
            sbSql.AppendLine("FROM " + gtid + " a ");

            // A fresh command replaces comm and discards the filter parameters. The returned
            // SELECT reads only from gtid and needs none.
            comm = db.GetSqlStringCommand(sbSql.ToString());

            comm.Connection = conn;
            comm.ExecuteNonQuery();
            #endregion

            // The returned text is the plain SELECT on gtid. Callers embed it in their own wrapper
            // or count query.
            return sbSql.ToString();
        }

        /// <summary>
        /// Builds a WHERE clause, starting with WHERE 1=1, from the same condition IDs as
        /// GetFindSQL. Parameters are collected in lstPs as DataAccess parameters instead of being
        /// attached to a command. Text values are always wrapped as %value%, and posted, depose and
        /// the date bounds pass DATA through unconverted. A null table returns an empty string. The
        /// clause refers to aliases a, ct, ro, rp, rr, ck and ct2, so the query that uses it must
        /// define them.
        /// </summary>
        private static string GetWherString(DataTable dtFindCondition, ref List<IDataParameter> lstPs, ref Dorvitec.DB.DataAccess da)
        {
            StringBuilder sbSql = new StringBuilder();

            if (dtFindCondition != null)
            {
                sbSql.AppendLine("WHERE 1=1");
                foreach (DataRow row in dtFindCondition.Rows)
                {
                    string id = row["ID"].ToString().ToLower();
                    object data = row["DATA"];

                    switch (id)
                    {
                        #region CASES

                        case "__userno":
                            string couName = "RightCust";
                            if (GenericBusiness.ExistsTable("RightCustEdit")) { couName = "RightCustEdit"; }
                            // As in GetFindSQL, DATA is cast directly to string here, so it must
                            // be a string or null. An empty value adds no clause and no parameter.
                            if (!string.IsNullOrEmpty((string)data))
                            {
                                sbSql.AppendFormat("  AND EXISTS (SELECT 1 FROM [{0}] WHERE (Customer_ID = a.SendCardCust OR Customer_ID = '全部') AND UserNo = @UserNo) \n", couName);
                                IDataParameter pUserNo = da.AddParameter("@UserNo", Dorvitec.DB.DataAccess.DataType.CHAR);
                                pUserNo.Value = data.ToString();
                                lstPs.Add(pUserNo);
                            }
                            break;
                        case "tokencoilid":
                            sbSql.AppendLine(" AND a.TokenCoilID LIKE @TokenCoilID");
                            IDataParameter pTokenCoilID = da.AddParameter("@TokenCoilID", Dorvitec.DB.DataAccess.DataType.CHAR);
                            // Each text parameter gets its wildcards in the value, so the clause
                            // text itself stays fixed.
                            pTokenCoilID.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pTokenCoilID);

                            break;

                        case "manual_id":
                            sbSql.AppendLine(" AND a.Manual_ID LIKE @Manual_ID");
                            IDataParameter pManual_ID = da.AddParameter("@Manual_ID", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pManual_ID.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pManual_ID);

                            break;

                        case "posted":
                            sbSql.AppendLine(" AND ISNULL(a.Posted,0) = @Posted");
                            IDataParameter pPosted = da.AddParameter("@Posted", Dorvitec.DB.DataAccess.DataType.INT);
                            // posted goes out as an INT parameter holding DATA as given, whereas
                            // GetFindSQL converts it to bool first.
                            pPosted.Value = data;
                            lstPs.Add(pPosted);

                            break;

                        case "ischecked":
                            bool isChecked = Common.ToBool(data);
                            if (isChecked)
                            {
                                sbSql.AppendLine(" AND ISNULL(a.CheckID, '') <> ''");
                            }
                            else
                            {
                                sbSql.AppendLine(" AND ISNULL(a.CheckID, '') = ''");
                            }

                            break;

                        case "checkid":

                            sbSql.AppendLine(" AND a.CheckID LIKE @CheckID");
                            IDataParameter pCheckID = da.AddParameter("@CheckID", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pCheckID.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pCheckID);

                            break;

                        case "remarks":
                            sbSql.AppendLine(" AND a.Remarks LIKE @Remarks");
                            IDataParameter pRemarks = da.AddParameter("@Remarks", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pRemarks.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pRemarks);

                            break;

                        case "customerdefault":
                            sbSql.AppendLine(" AND a.CustomerDefault LIKE @CustomerDefault");
                            IDataParameter pCustomerDefault = da.AddParameter("@CustomerDefault", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pCustomerDefault.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pCustomerDefault);

                            break;

                        case "sendcardcust":
                            sbSql.AppendLine(" AND a.SendCardCust LIKE @SendCardCust");
                            IDataParameter pSendCardCust = da.AddParameter("@SendCardCust", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pSendCardCust.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pSendCardCust);

                            break;

                        case "sendcardcustabv":
                            sbSql.AppendLine(" AND ct.Abbrev LIKE @SendCardCustAbv");
                            IDataParameter pSendCardCustAbv = da.AddParameter("@SendCardCustAbv", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pSendCardCustAbv.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pSendCardCustAbv);

                            break;

                        case "takeeffectdtbegin":
                            sbSql.AppendLine(" AND a.TakeEffectDt >= @TakeEffectDtBegin");
                            IDataParameter pTakeEffectDtBegin = da.AddParameter("@TakeEffectDtBegin", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            // Date bounds keep whatever DATA holds, with the time included when
                            // present, and are typed DATETIME.
                            pTakeEffectDtBegin.Value = data;
                            lstPs.Add(pTakeEffectDtBegin);

                            break;

                        case "takeeffectdtend":
                            sbSql.AppendLine(" AND a.TakeEffectDt <= @TakeEffectDtEnd");
                            IDataParameter pTakeEffectDtEnd = da.AddParameter("@TakeEffectDtEnd", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pTakeEffectDtEnd.Value = data;
                            lstPs.Add(pTakeEffectDtEnd);

                            break;

                        case "inputdatebegin":
                            sbSql.AppendLine(" AND a.Input_Date >= @InputDateBegin");
                            IDataParameter pInputDateBegin = da.AddParameter("@InputDateBegin", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pInputDateBegin.Value = data;
                            lstPs.Add(pInputDateBegin);

                            break;

                        case "inputdateend":
                            sbSql.AppendLine(" AND a.Input_Date <= @InputDateEnd");
                            IDataParameter pInputDateEnd = da.AddParameter("@InputDateEnd", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pInputDateEnd.Value = data;
                            lstPs.Add(pInputDateEnd);

                            break;

                        case "lapsedatebegin":
                            sbSql.AppendLine(" AND a.LapseDate >= @LapseDateBegin");
                            IDataParameter pLapseDateBegin = da.AddParameter("@LapseDateBegin", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pLapseDateBegin.Value = data;
                            lstPs.Add(pLapseDateBegin);

                            break;

                        case "lapsedateend":
                            sbSql.AppendLine(" AND a.LapseDate <= @LapseDateEnd");
                            IDataParameter pLapseDateEnd = da.AddParameter("@LapseDateEnd", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pLapseDateEnd.Value = data;
                            lstPs.Add(pLapseDateEnd);

                            break;

                        case "deposedatebegin":
                            sbSql.AppendLine(" AND a.DeposeDate >= @DeposeDateBegin");
                            IDataParameter pDeposeDateBegin = da.AddParameter("@DeposeDateBegin", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pDeposeDateBegin.Value = data;
                            lstPs.Add(pDeposeDateBegin);

                            break;

                        case "deposedateend":
                            sbSql.AppendLine(" AND a.DeposeDate <= @DeposeDateEnd");
                            IDataParameter pDeposeDateEnd = da.AddParameter("@DeposeDateEnd", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pDeposeDateEnd.Value = data;
                            lstPs.Add(pDeposeDateEnd);

                            break;

                        case "posteddatebegin":
                            sbSql.AppendLine(" AND a.PostedDate >= @PostedDateBegin");
                            IDataParameter pPostedDateBegin = da.AddParameter("@PostedDateBegin", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pPostedDateBegin.Value = data;
                            lstPs.Add(pPostedDateBegin);

                            break;

                        case "posteddateend":
                            sbSql.AppendLine(" AND a.PostedDate <= @PostDateEnd");
                            IDataParameter pPostDateEnd = da.AddParameter("@PostDateEnd", Dorvitec.DB.DataAccess.DataType.DATETIME);
                            pPostDateEnd.Value = data;
                            lstPs.Add(pPostDateEnd);

                            break;

                        case "operator":
                            sbSql.AppendLine(" AND a.Operator LIKE @Operator");
                            IDataParameter pOperator = da.AddParameter("@Operator", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pOperator.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pOperator);

                            break;

                        case "operatorname":
                            sbSql.AppendLine(" AND ro.UserName LIKE @OperatorName");
                            IDataParameter pOperatorName = da.AddParameter("@OperatorName", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pOperatorName.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pOperatorName);

                            break;

                        case "postuser":
                            sbSql.AppendLine(" AND a.PostUser LIKE @PostUser");
                            IDataParameter pPostUser = da.AddParameter("@PostUser", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pPostUser.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pPostUser);

                            break;

                        case "postusername":
                            sbSql.AppendLine(" AND rp.UserName LIKE @PostUserName");
                            IDataParameter pPostUserName = da.AddParameter("@PostUserName", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pPostUserName.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pPostUserName);

                            break;

                        case "depose":
                            sbSql.AppendLine(" AND ISNULL(a.Depose, 0) = @Depose");
                            IDataParameter pDepose = da.AddParameter("@Depose", Dorvitec.DB.DataAccess.DataType.INT);
                            pDepose.Value = data;
                            lstPs.Add(pDepose);

                            break;

                        case "notexistvipintegralexchange":

                            // Only the text 1 adds the VIPIntegralExchange exclusion, exactly as
                            // in GetFindSQL.
                            if (data.ToString().Trim() == "1")
                            {
                                sbSql.AppendLine(" AND NOT EXISTS ( SELECT 1");
                                sbSql.AppendLine("                  FROM   VIPIntegralExchange");
                                sbSql.AppendLine("                  WHERE  TokenCoilID = a.TokenCoilID )");
                            }
                            break;

                        case "usercustomer_id":
                            sbSql.AppendLine(" AND ISNULL(ck.Customer_ID, '') LIKE @UserCustomer_ID");
                            IDataParameter pUserCustomer_ID = da.AddParameter("@UserCustomer_ID", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pUserCustomer_ID.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pUserCustomer_ID);

                            break;

                        case "usercustomer_abbrev":
                            sbSql.AppendLine(" AND ISNULL(ct2.Abbrev, '') LIKE @UserCustomer_Abbrev");
                            IDataParameter pUserCustomer_Abbrev = da.AddParameter("@UserCustomer_Abbrev", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pUserCustomer_Abbrev.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pUserCustomer_Abbrev);

                            break;

                        case "deposeoperatorname":
                            sbSql.AppendLine(" AND ISNULL(rr.UserName, '') LIKE @DeposeOperatorName");
                            IDataParameter pDeposeOperatorName = da.AddParameter("@DeposeOperatorName", Dorvitec.DB.DataAccess.DataType.CHAR);
                            pDeposeOperatorName.Value = "%" + data.ToString() + "%";
                            lstPs.Add(pDeposeOperatorName);

                            break;

                        #endregion
                    }

                }
            }

            // The clause is returned together with lstPs. Both must be used together, or the named
            // parameters go unbound.
            return sbSql.ToString();
        }
        #endregion

        /// <summary>
        /// Posts one coil by setting Posted, PostUser and PostedDate, writes an audit log entry and
        /// queues a dispatch task. All of this happens before a single commit.
        /// </summary>
        public static int Post(string tokenCoilID, string userNo)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            bool inTransaction = false;
            IDbTransaction trans = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                trans = da.Connection.BeginTransaction();
                inTransaction = true;

                StringBuilder sbSql = new StringBuilder();

                sbSql.AppendLine("UPDATE TokenCoil");
                // PostedDate takes the server time, time of day included. Depose, by contrast,
                // stores the date only.
                sbSql.AppendLine("SET Posted=1, PostUser = @UserNo, PostedDate = GETDATE()");
                sbSql.AppendLine("WHERE TokenCoilID = @TokenCoilID");

                IDataParameter[] paras =
                 {
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.CHAR),
                    da.AddParameter("@UserNo",DataAccess.DataType.CHAR)
                 };

                paras[0].Value = tokenCoilID;
                paras[1].Value = userNo;


                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
                CS.CommandText = sbSql.ToString();
                CS.Parameters = paras;
                CS.CommandType = CommandType.Text;


                // rowsAffected is what ExecuteNonQuery reported for the UPDATE; 0 means no coil
                // has that ID. The log entry and the task are still written in that case.
                int rowsAffected = da.NewCommand(CS, da.Connection, trans).ExecuteNonQuery();

                GenericBusiness gb = new GenericBusiness();
                gb.WriteLog("服务端", userNo, "智能POS", "审核", "审核代用券", "智能POS", tokenCoilID, "", "", "");

                #region 增加任务
                // Task.AddTask receives da and trans, so the task row is written in the same
                // transaction as the update, and a rollback removes both.
                int taskID = Task.AddTask(da, trans, "coupon", tokenCoilID, Task.TaskType.DisPatch);
                #endregion

                trans.Commit();
                // inTransaction is cleared right after the commit. An exception from ExecuteTask
                // below then skips the rollback of a transaction that is already committed.
                inTransaction = false;

                // The task is run only after the commit, so the posted coil and the task row are
                // already stored when it starts. A failure here still reaches the catch and is
                // rethrown, even though the post is saved.
                CentralAPI.ExecuteTask(taskID);

                return rowsAffected;
            }
            catch (Exception ex)
            {
                if (inTransaction)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }
        /// <summary>
        /// Posts every coil whose TokenCoilID appears in dtTokenCoilID, in one UPDATE, so the table
        /// must have a TokenCoilID column. Unlike the single post, no task is queued and the log
        /// entry names no coil.
        /// </summary>
        public static int Post(DataTable dtTokenCoilID, string userNo)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            bool inTransaction = false;
            IDbTransaction trans = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();

                // The IDs are copied to a temporary table before the transaction starts, so that
                // copy is not part of any rollback.
                string tmpTbName = da.DataTableToSqlTmpTable(string.Empty, dtTokenCoilID);

                trans = da.Connection.BeginTransaction();
                inTransaction = true;

                StringBuilder sbSql = new StringBuilder();

                sbSql.AppendLine("UPDATE  a");
                sbSql.AppendLine("SET Posted=1, PostUser = @UserNo, PostedDate =  GETDATE()");
                sbSql.AppendLine("FROM TokenCoil a");
                // EXISTS against the temporary table updates each matching coil once, even if an
                // ID appears twice in the input.
                sbSql.AppendFormat("WHERE EXISTS (SELECT 1 FROM {0} ft WHERE ft.TokenCoilID = a.TokenCoilID) \n", tmpTbName);

                IDataParameter[] paras =
                 {
                    da.AddParameter("@UserNo",DataAccess.DataType.CHAR)
                 };

                // Every coil in the batch gets the same PostUser and the same GETDATE value.
                paras[0].Value = userNo;

                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
                CS.CommandText = sbSql.ToString();
                CS.CommandType = CommandType.Text;
                CS.Parameters = paras;

                // The count covers all coils updated by the single statement. IDs with no coil add
                // nothing to it.
                int rowsAffected = da.NewCommand(CS, da.Connection, trans).ExecuteNonQuery();

                GenericBusiness gb = new GenericBusiness();
                gb.WriteLog("服务端", userNo, "智能POS", "审核", "批量审核代用券", "智能POS", "", "", "", "");

                trans.Commit();

                return rowsAffected;
            }
            catch (Exception ex)
            {
                if (inTransaction)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }

        /// <summary>
        /// Saves coils from dsTokenCoil, which must hold a TokenCoil table with at least one row.
        /// With isModify, it updates the coil tokenCoilID from that table. Otherwise it creates new
        /// coils from the first-table rows combined with generated IDs and returns one of the new
        /// IDs.
        /// </summary>
        public static string Save(DataSet dsTokenCoil, bool isModify, string tokenCoilID, string userNo, int billCount)
        {
            string sendCardCust = dsTokenCoil.Tables["TokenCoil"].Rows[0]["SendCardCust"].ToString();
            // CustomerVip and TokenCoilCust are optional input tables, and each one switches on
            // extra SQL below.
            bool isExistsTokenCoilCust = dsTokenCoil.Tables.Contains("TokenCoilCust");
            bool isExistsCustomerVip = dsTokenCoil.Tables.Contains("CustomerVip");
            // UseID linking is used only when both TokenCoil and TokenCoilCust have the column,
            // since the SQL below refers to it in both tables.
            bool isExistColumnTokenCoilUseID = GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") && GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID");

            string tokenCoilTable = string.Empty;
            string tokenCoilCustTable = string.Empty;
            string customerVipTable = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            #region 逻辑事务处理
            DbTransaction trans;
            bool inTransaction = false;


            DbCommand cmd;
            Database db = DatabaseService.NewDatabase();

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // The temporary copies are made on conn before BeginTransaction. Every later
                // command on this connection can read them, and a rollback does not undo them.
                tokenCoilTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsTokenCoil.Tables["TokenCoil"]);
                if (isExistsTokenCoilCust)
                {
                    tokenCoilCustTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsTokenCoil.Tables["TokenCoilCust"]);
                }
                if (isExistsCustomerVip)
                {
                    customerVipTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsTokenCoil.Tables["CustomerVip"]);
                }
                trans = conn.BeginTransaction();
                inTransaction = true;
                try
                {
                    if (isModify)
                    {
                        sbSql.Length = 0;
                        // The CTE picks one RetailPayment flagged IsTokenCoil and fills any empty
                        // PaymentID in the temporary TokenCoil rows before they are copied. With
                        // no such payment the subquery yields NULL. TOP 1 has no ORDER BY, so
                        // which flagged payment is picked is not fixed.
                        sbSql.AppendLine("WITH cteData ");
                        sbSql.AppendLine("AS (");
                        sbSql.AppendLine("    SELECT TOP 1 PaymentID ");
                        sbSql.AppendLine("    FROM RetailPayment ");
                        sbSql.AppendLine("    WHERE IsTokenCoil = 1 ");
                        sbSql.AppendLine(")");
                        sbSql.AppendLine("UPDATE a SET PaymentID = (SELECT PaymentID FROM cteData)");
                        sbSql.AppendLine("FROM " + tokenCoilTable + " a ");
                        sbSql.AppendLine("WHERE ISNULL(a.PaymentID,'') =  ''");
                        sbSql.AppendLine("UPDATE b");
                        // CONVERT style 120 into VARCHAR(10) keeps only the yyyy-mm-dd part, which
                        // drops the time from both dates. Operator is set to the saving user, not
                        // taken from the input.
                        sbSql.AppendLine("SET PaymentID = a.PaymentID, Amount = a.Amount, TakeEffectDt = CONVERT(VARCHAR(10),a.TakeEffectDt,120), ");
                        sbSql.AppendLine("    LapseDate = CONVERT(VARCHAR(10),a.LapseDate,120), CustomerDefault = a.CustomerDefault, Operator = @UserNo,");
                        sbSql.AppendLine("    Discount = a.Discount, SendCardCust = a.SendCardCust, Remarks = a.Remarks,");
                        sbSql.AppendLine("    Manual_ID = a.Manual_ID, TokenCoilType = a.TokenCoilType");

                        // Posted, PostUser and PostedDate are copied from the input, so saving an
                        // edit can also change the coil's posting state.
                        sbSql.AppendLine("   ,Posted = a.Posted, PostUser = a.PostUser, PostedDate = a.PostedDate");

                        sbSql.AppendLine("   ,LowerLimit = a.LowerLimit");
                        sbSql.AppendLine("   ,IsOverlay  = a.IsOverlay ");
                        sbSql.AppendLine("FROM TokenCoil b");
                        sbSql.AppendLine("     INNER JOIN " + tokenCoilTable + " a ON a.TokenCoilID = b.TokenCoilID");
                        // The join on TokenCoilID, together with this WHERE, limits the update to
                        // the edited coil. The temporary row's TokenCoilID must equal tokenCoilID,
                        // or nothing is updated.
                        sbSql.AppendLine("WHERE b.TokenCoilID = @TokenCoilID");

                        if (isExistsTokenCoilCust)
                        {
                            // Customer rows stored under the coil's TokenCoilID are always removed
                            // first. What is inserted next depends on whether the UseID column
                            // exists.
                            sbSql.AppendLine("DELETE FROM TokenCoilCust");
                            sbSql.AppendLine("WHERE TokenCoilID = @TokenCoilID");

                            if (isExistColumnTokenCoilUseID)
                            {
                                sbSql.AppendLine("UPDATE b");
                                sbSql.AppendLine("SET TokenCoilUseID = NEWID() ");
                                sbSql.AppendLine("FROM TokenCoil b");
                                sbSql.AppendLine("     INNER JOIN " + tokenCoilTable + " A ON A.TokenCoilID = B.TokenCoilID");
                                // A coil without a TokenCoilUseID gets a NEWID here, so the delete
                                // and insert that follow have a key. CAST to VARCHAR lets a
                                // uniqueidentifier column be compared with an empty string.
                                sbSql.AppendLine("WHERE B.TokenCoilID = @TokenCoilID AND ISNULL(CAST(B.TokenCoilUseID AS VARCHAR(50)),'') = '' ");
                                sbSql.AppendLine("DELETE TokenCoilCust ");
                                sbSql.AppendLine("WHERE TokenCoilUseID = (SELECT TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");
                                sbSql.AppendLine("INSERT INTO TokenCoilCust(TokenCoilID, Customer_ID, TokenCoilUseID)");
                                // New customer rows carry an empty TokenCoilID and reach the coil
                                // only through its UseID. Rows with a NULL or empty Customer_ID
                                // are skipped.
                                sbSql.AppendLine(" SELECT '', Customer_ID, (SELECT TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");
                                sbSql.AppendLine("FROM " + tokenCoilCustTable);
                                sbSql.AppendLine("WHERE ISNULL(Customer_ID,'') <> ''");
                            }
                            else
                            {
                                // Without UseID columns, customer rows are stored directly under
                                // @TokenCoilID, again skipping empty Customer_IDs.
                                sbSql.AppendLine("INSERT INTO TokenCoilCust(TokenCoilID, Customer_ID)");
                                sbSql.AppendLine("     SELECT @TokenCoilID, Customer_ID");
                                sbSql.AppendLine("FROM " + tokenCoilCustTable);
                                sbSql.AppendLine("WHERE ISNULL(Customer_ID,'') <> ''");
                            }
                        }

                        cmd = db.GetSqlStringCommand(sbSql.ToString());

                        db.AddInParameter(cmd, "TokenCoilID", DbType.AnsiString, tokenCoilID);
                        db.AddInParameter(cmd, "UserNo", DbType.AnsiString, userNo);

                        cmd.Connection = conn;
                        // ADO.NET measures CommandTimeout in seconds.
                        cmd.CommandTimeout = 60000;
                        cmd.Transaction = trans;

                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // tokenCoilID is cleared so the returned value comes only from the IDs
                        // generated below.
                        tokenCoilID = string.Empty;
                        sbSql.Clear();
                        sbSql.AppendLine("WITH cteData ");
                        sbSql.AppendLine("AS (");
                        sbSql.AppendLine("    SELECT TOP 1 PaymentID ");
                        sbSql.AppendLine("    FROM RetailPayment ");
                        sbSql.AppendLine("    WHERE IsTokenCoil = 1 ");
                        sbSql.AppendLine(")");
                        sbSql.AppendLine("UPDATE a SET PaymentID = (SELECT PaymentID FROM cteData)");
                        sbSql.AppendLine("FROM " + tokenCoilTable + " a ");
                        sbSql.AppendLine("WHERE ISNULL(a.PaymentID,'') =  ''");
                        // The PaymentID fill runs as its own command here, because the generated
                        // IDs must exist before the insert can be written.
                        cmd = db.GetSqlStringCommand(sbSql.ToString());
                        cmd.Connection = conn;
                        cmd.CommandTimeout = 60000;
                        cmd.Transaction = trans;
                        cmd.ExecuteNonQuery();

                        string tmpTbNew = DatabaseService.NewTempTableName();
                        sbSql.Clear();
                        // Each generated ID is DY followed by the first four characters of one
                        // NEWID and the last four of another, ten characters in all. One ID is
                        // made per BigIntData row with ID <= @BillCount, and when CustomerVip is
                        // supplied, once for each of its rows through the comma cross join. For
                        // example, if BigIntData holds IDs 1 to 3 or more, billCount 3 with 2 VIP
                        // rows gives 6 IDs, each paired with a Vip.
                        sbSql.AppendLine("SELECT 'DY' + LEFT(CAST(NEWID() AS VARCHAR(36)),4) + RIGHT(CAST(NEWID() AS VARCHAR(36)),4) AS TokenCoilID");
                        if (isExistsCustomerVip)
                        {
                            sbSql.AppendLine(",B.VIP AS Vip ");
                        }

                        sbSql.AppendLine("INTO [" + tmpTbNew + "]");
                        sbSql.AppendLine("FROM BigIntData A ");
                        if (isExistsCustomerVip)
                        {
                            sbSql.AppendLine("," + customerVipTable + " B ");
                        }
                        sbSql.AppendLine("WHERE A.ID <= @BillCount ");

                        cmd = db.GetSqlStringCommand(sbSql.ToString());

                        db.AddInParameter(cmd, "BillCount", DbType.Int32, billCount);
                        cmd.Connection = conn;
                        cmd.CommandTimeout = 60000;
                        cmd.Transaction = trans;
                        cmd.ExecuteNonQuery();

                        sbSql.Clear();
                        // ExecuteScalar takes the first row's NEWID, so every coil created in this
                        // call shares one TokenCoilUseID. One set of TokenCoilCust rows then
                        // applies to all of them.
                        sbSql.AppendLine("SELECT NEWID() FROM [" + tmpTbNew + "] ");
                        cmd = db.GetSqlStringCommand(sbSql.ToString());
                        cmd.Connection = conn;
                        cmd.Transaction = trans;
                        string tokenCoilUseID = db.ExecuteScalar(cmd, trans).ToString();

                        sbSql.Clear();
                        sbSql.AppendLine("INSERT INTO TokenCoil ( TokenCoilID,  PaymentID, Amount, TakeEffectDt, Discount, ");
                        sbSql.AppendLine("                         LapseDate, CustomerDefault, Operator, Input_Date,");
                        sbSql.AppendLine("                         SendCardCust, Remarks,");
                        sbSql.AppendLine("                         Manual_ID, TokenCoilType ");
                        sbSql.AppendLine("                        ,Posted,PostUser,PostedDate, LowerLimit ,IsOverlay");

                        if (isExistColumnTokenCoilUseID)
                            sbSql.AppendLine(", TokenCoilUseID");

                        if (isExistsCustomerVip)
                            sbSql.AppendLine(",Vip");

                        sbSql.AppendLine(" )");

                        // The comma between the temporary TokenCoil rows and the generated IDs is
                        // a cross join, so every source row is inserted once per new ID.
                        // Input_Date is the current date without time, and Operator is @UserNo.
                        sbSql.AppendLine("SELECT B.TokenCoilID, A.PaymentID, A.Amount, A.TakeEffectDt, A.Discount, ");
                        sbSql.AppendLine("      CAST(CONVERT(VARCHAR(10),A.LapseDate,120) AS DATETIME), A.CustomerDefault, @UserNo, CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME), ");
                        sbSql.AppendLine("        A.SendCardCust, A.Remarks,");
                        sbSql.AppendLine("        A.Manual_ID, A.TokenCoilType ");
                        sbSql.AppendLine("       ,A.posted, A.postUser, A.postedDate,A.LowerLimit ,A.IsOverlay");

                        if (isExistColumnTokenCoilUseID)
                        {
                            // The UseID is written into the SQL as a quoted literal. It is the
                            // NEWID string read back from the server above.
                            sbSql.AppendFormat(", '{0}' \n", tokenCoilUseID);
                        }
                        if (isExistsCustomerVip)
                            sbSql.AppendLine(",B.Vip");
                        sbSql.AppendLine("FROM " + tokenCoilTable + " A ");
                        sbSql.AppendLine("," + tmpTbNew + " B ");

                        // Without UseID columns, each new coil gets its own copy of every
                        // non-empty customer row. With them, one set of rows carries the shared
                        // UseID and an empty TokenCoilID.
                        if (isExistsTokenCoilCust && !isExistColumnTokenCoilUseID)
                        {
                            sbSql.AppendLine("INSERT INTO TokenCoilCust(TokenCoilID, Customer_ID)");
                            sbSql.AppendFormat("     SELECT B.TokenCoilID, A.Customer_ID \n", tokenCoilID);
                            sbSql.AppendLine("FROM " + tokenCoilCustTable + " A ");
                            sbSql.AppendLine("    ," + tmpTbNew + " B ");
                            sbSql.AppendLine("WHERE ISNULL(Customer_ID,'') <> ''");
                        }

                        if (isExistsTokenCoilCust && isExistColumnTokenCoilUseID)
                        {
                            sbSql.AppendLine("INSERT INTO TokenCoilCust(TokenCoilID, Customer_ID, TokenCoilUseID)");
                            sbSql.AppendFormat("     SELECT '', Customer_ID, '{0}'\n", tokenCoilUseID);
                            sbSql.AppendLine("FROM " + tokenCoilCustTable);
                        }
                        // The insert and the optional customer insert run as one batch inside
                        // trans.
                        cmd = db.GetSqlStringCommand(sbSql.ToString());
                        db.AddInParameter(cmd, "UserNo", DbType.AnsiString, userNo);
                        cmd.Connection = conn;
                        cmd.CommandTimeout = 60000;
                        cmd.Transaction = trans;
                        cmd.ExecuteNonQuery();

                        sbSql.Clear();
                        // With several new coils, only one ID is returned, picked by TOP 1 without
                        // an ORDER BY.
                        sbSql.AppendLine("SELECT TOP 1 TokenCoilID FROM [" + tmpTbNew + "] ");
                        cmd = db.GetSqlStringCommand(sbSql.ToString());
                        cmd.Connection = conn;
                        cmd.Transaction = trans;
                        DataTable dtTmp = db.ExecuteDataSet(cmd, trans).Tables[0];
                        tokenCoilID = dtTmp.Rows[0]["TokenCoilID"].ToString();
                    }
                    GenericBusiness gb = new GenericBusiness();
                    // The log entry is written before the commit. If it throws, the catch rolls
                    // the save back.
                    gb.WriteLog("服务端", userNo, "智能POS", "保存", isModify ? "修改代用券（订金）" : "新增代用券（订金）", "智能POS", tokenCoilCustTable, "", "", "");

                    trans.Commit();
                    inTransaction = false;
                }
                catch (Exception ex)
                {
                    // The catch rolls back only while the transaction is open. The temporary
                    // tables, made earlier on conn, go away with the connection when the using
                    // block ends.
                    if (inTransaction)
                        trans.Rollback();
                    throw ex;
                }
                finally
                {

                }
            }

            #endregion
            // The edit path returns the ID passed in, and the create path returns the generated ID
            // read inside the transaction.
            return tokenCoilID;
        }


        /// <summary>
        /// Asks pn_GetRedimID for a new value for FieldName in TableName with the given Header. The
        /// value comes back through the fourth parameter, declared as a 10-character output.
        /// </summary>
        public static string GetReDimID(string TableName, string FieldName, string Header)
        {
            string retBillID = string.Empty;

            StringBuilder sbSql = new StringBuilder();
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();


            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();

                IDataParameter[] paras =
                 {
                    da.AddParameter("@TableName",DataAccess.DataType.CHAR), 
                    da.AddParameter("@FieldName",DataAccess.DataType.CHAR), 
                    da.AddParameter("@Header",DataAccess.DataType.CHAR), 
                    da.AddParameter("@BillID",DataAccess.DataType.CHAR, 10)
                 };

                paras[0].Value = TableName;
                paras[1].Value = FieldName;
                paras[2].Value = Header;
                // Only the fourth parameter is an output, and its Value is read after
                // ExecuteNonQuery returns.
                paras[3].Direction = ParameterDirection.Output;

                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
                CS.CommandText = "pn_GetRedimID";
                CS.CommandType = CommandType.StoredProcedure;
                CS.Parameters = paras;

                da.ExecuteNonQuery(CS);
                retBillID = paras[3].Value.ToString();

            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // The manual connection is closed in finally, whether the call succeeded or threw.
                da.Close();
                da.ManualConnection = false;
            }

            return retBillID;
        }

        /// <summary>
        /// Deletes one coil and its customer rows in one batch and one transaction. With UseID
        /// columns, customer rows linked by the coil's TokenCoilUseID are removed only when no
        /// other coil shares that UseID, since coils created together by Save share one set of
        /// rows.
        /// </summary>
        public static int DeleteByID(string tokenCoilID, string userNo)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            StringBuilder sbSql = new StringBuilder();
            bool inTransaction = false;
            IDbTransaction trans = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                trans = da.Connection.BeginTransaction();
                inTransaction = true;

                IDataParameter[] paras =
                {
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.CHAR)
                 };
                paras[0].Value = tokenCoilID;
                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();

                sbSql.Clear();
                // This delete looks the UseID up on the TokenCoil row, so it must come before the
                // TokenCoil delete below.
                if ( GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") && GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID"))
                {
                    sbSql.AppendLine("DELETE TokenCoilCust ");
                    sbSql.AppendLine("WHERE TokenCoilUseID = (SELECT TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");
                    sbSql.AppendLine("AND NOT EXISTS (SELECT 1 FROM TokenCoil ");
                    sbSql.AppendLine("WHERE TokenCoilUseID = (SELECT TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID) ");
                    sbSql.AppendLine("AND TokenCoilID <> @TokenCoilID ) ");
                }

                sbSql.AppendLine("DELETE FROM TokenCoil WHERE TokenCoilID = @TokenCoilID ");
                // Customer rows stored under the TokenCoilID are removed after the coil itself, in
                // the same batch.
                sbSql.AppendLine("DELETE FROM TokenCoilCust WHERE TokenCoilID = @TokenCoilID ");

                CS.CommandText = sbSql.ToString();
                CS.Parameters = paras;
                CS.CommandType = CommandType.Text;
                // The count is what ExecuteNonQuery reports for the whole batch, not just the
                // TokenCoil delete.
                int rowsAffected = da.NewCommand(CS, da.Connection, trans).ExecuteNonQuery();

                GenericBusiness gb = new GenericBusiness();
                gb.WriteLog("服务端", userNo, "智能POS", "删除", "删除代用券", "智能POS", tokenCoilID, "", "", "");

                trans.Commit();
                inTransaction = false;

                return rowsAffected;

            }
            catch (Exception ex)
            {
                if (inTransaction)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }
        /// <summary>
        /// Returns a DataSet named TokenCoil with a TokenCoil table, plus a TokenCoilCust table
        /// when that table exists. LEFT JOINs keep the coil even when its customers, users or
        /// payment are missing, and an unknown ID gives an empty TokenCoil table, not null.
        /// </summary>
        public static DataSet SelectByID(string tokenCoilID)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            DataSet dataSetData = new DataSet("TokenCoil");
            StringBuilder sbSql = new StringBuilder();

            IDataParameter[] paras =
                 {
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.CHAR)
                 };

            paras[0].Value = tokenCoilID;

            DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
            CS.CommandType = CommandType.Text;
            CS.Parameters = paras;

            sbSql.Length = 0;
            // The joins add names for display: sender and default customer abbreviations,
            // operator, poster, modifying operator, and the payment name.
            sbSql.AppendLine("SELECT a.*,b.PaymentName, ct.Abbrev AS SendCardCustAbv,ctd.Abbrev AS CustomerDefaultAbv, ro.UserName AS OperatorName,rp.UserName AS PostUserName,mp.UserName AS Modi_OperatorName");
            sbSql.AppendLine("FROM TokenCoil a");
            sbSql.AppendLine("     LEFT JOIN Customer ct on ct.Customer_ID = a.SendCardCust");
            sbSql.AppendLine("     LEFT JOIN Customer ctd on ctd.Customer_ID = a.CustomerDefault");
            sbSql.AppendLine("     LEFT JOIN [Right] ro ON ro.UserNo = a.Operator");
            sbSql.AppendLine("     LEFT JOIN [Right] rp ON rp.UserNo = a.PostUser");
            sbSql.AppendLine("     LEFT JOIN [Right] mp ON mp.UserNo = a.Modi_Operator");
            sbSql.AppendLine("     LEFT JOIN RetailPayment b ON a.PaymentID=b.PaymentID");
            sbSql.AppendLine("WHERE a.TokenCoilID = @TokenCoilID");
            CS.CommandText = sbSql.ToString();

            // Copy gives a separate table that can be added to dataSetData, whatever DataSet the
            // returned table may already belong to.
            DataTable dt = da.ExecuteQueryDataTable(CS).Copy();
            dt.TableName = "TokenCoil";

            dataSetData.Tables.Add(dt);

            if (GenericBusiness.ExistsTable("TokenCoilCust"))
            {
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT b.*, ct.Abbrev ");
                sbSql.AppendLine("FROM TokenCoilCust b");
                // The INNER JOIN to Customer drops customer rows whose Customer_ID has no Customer
                // record.
                sbSql.AppendLine("     INNER JOIN Customer ct ON ct.Customer_ID = b.Customer_ID");
                sbSql.AppendLine("WHERE b.TokenCoilID = @TokenCoilID ");
                // With UseID columns, rows match by TokenCoilID or by the coil's UseID, which
                // covers both forms that Save writes.
                if (GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") && GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID"))
                    sbSql.AppendLine("OR B.TokenCoilUseID = (SELECT TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");

                CS.CommandText = sbSql.ToString();

                // A new parameter object is created for the second query instead of reusing the
                // one already bound to the first.
                paras[0] = da.AddParameter("@TokenCoilID", DataAccess.DataType.CHAR);
                paras[0].Value = tokenCoilID;

                CS.Parameters = paras;

                DataTable dtCus = da.ExecuteQueryDataTable(CS).Copy();
                dtCus.TableName = "TokenCoilCust";

                dataSetData.Tables.Add(dtCus);
            }



            return dataSetData;

        }

        /// <summary>
        /// Marks one coil as deposed, stamped with the current date without time, in its own
        /// transaction, and logs it. Returns the updated row count, which is 0 when the ID is
        /// unknown.
        /// </summary>
        public static int Depose(string tokenCoilID, string userNo)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            bool inTransaction = false;
            IDbTransaction trans = null;
            try
            {
                da.ManualConnection = true;
                da.Connection = da.NewConnection();
                da.Connection.Open();
                trans = da.Connection.BeginTransaction();
                inTransaction = true;

                StringBuilder sbSql = new StringBuilder();

                sbSql.AppendLine("UPDATE TokenCoil");
                // DeposeDate keeps the date only, through the same CONVERT style 120 truncation
                // used when saving.
                sbSql.AppendLine("SET Depose = 1, DeposeOperator = @UserNo, DeposeDate = CAST(CONVERT(VARCHAR(10), GETDATE(), 120) AS DATETIME)");
                sbSql.AppendLine("WHERE TokenCoilID = @TokenCoilID");

                IDataParameter[] paras =
                 {
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.CHAR),
                    da.AddParameter("@UserNo",DataAccess.DataType.CHAR)
                 };

                paras[0].Value = tokenCoilID;
                paras[1].Value = userNo;


                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
                CS.CommandText = sbSql.ToString();
                CS.Parameters = paras;
                CS.CommandType = CommandType.Text;


                int rowsAffected = da.NewCommand(CS, da.Connection, trans).ExecuteNonQuery();

                GenericBusiness gb = new GenericBusiness();
                gb.WriteLog("服务端", userNo, "智能POS", "作废", "作废代用券", "智能POS", tokenCoilID, "", "", "");


                trans.Commit();
                // The flag is cleared after the commit, so an error after that point does not try
                // to roll back.
                inTransaction = false;

                return rowsAffected;

            }
            catch (Exception ex)
            {
                if (inTransaction)
                    trans.Rollback();
                throw ex;
            }
            finally
            {
                da.Close();
                da.ManualConnection = false;
            }
        }
        /// <summary>
        /// Same as SelectByID, except the sender customer is an INNER JOIN. A coil whose
        /// SendCardCust has no Customer row therefore gives an empty TokenCoil table, and the
        /// modifying operator's name is not returned.
        /// </summary>
        public static DataSet GetPrintDataByID(string tokenCoilID)
        {
            Dorvitec.DB.DataAccess da = new Dorvitec.DB.DataAccess();
            DataSet dataSetData = new DataSet("TokenCoil");
            StringBuilder sbSql = new StringBuilder();

            IDataParameter[] paras =
                 {
                    da.AddParameter("@TokenCoilID",DataAccess.DataType.CHAR)
                 };

            paras[0].Value = tokenCoilID;

            DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
            CS.CommandType = CommandType.Text;
            CS.Parameters = paras;

            sbSql.Length = 0;
            sbSql.AppendLine("SELECT a.*,b.PaymentName, ct.Abbrev AS SendCardCustAbv,ctd.Abbrev AS CustomerDefaultAbv, ro.UserName AS OperatorName,rp.UserName AS PostUserName");
            sbSql.AppendLine("FROM TokenCoil a");
            sbSql.AppendLine("     INNER JOIN Customer ct on ct.Customer_ID = a.SendCardCust");
            sbSql.AppendLine("     LEFT JOIN Customer ctd on ctd.Customer_ID = a.CustomerDefault");
            sbSql.AppendLine("     LEFT JOIN [Right] ro ON ro.UserNo = a.Operator");
            sbSql.AppendLine("     LEFT JOIN [Right] rp ON rp.UserNo = a.PostUser");
            sbSql.AppendLine("     LEFT JOIN RetailPayment b ON a.PaymentID=b.PaymentID");
            sbSql.AppendLine("WHERE a.TokenCoilID = @TokenCoilID");
            CS.CommandText = sbSql.ToString();

            DataTable dt = da.ExecuteQueryDataTable(CS).Copy();
            dt.TableName = "TokenCoil";

            dataSetData.Tables.Add(dt);

            // The customer table is added only when TokenCoilCust exists, so print layouts must
            // handle a DataSet holding one table.
            if (GenericBusiness.ExistsTable("TokenCoilCust"))
            {
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT b.*, ct.Abbrev ");
                sbSql.AppendLine("FROM TokenCoilCust b");
                sbSql.AppendLine("     INNER JOIN Customer ct ON ct.Customer_ID = b.Customer_ID");
                sbSql.AppendLine("WHERE b.TokenCoilID = @TokenCoilID ");
                if (GenericBusiness.IsExistsTableColumn("TokenCoil", "TokenCoilUseID") && GenericBusiness.IsExistsTableColumn("TokenCoilCust", "TokenCoilUseID"))
                    sbSql.AppendLine("OR B.TokenCoilUseID = (SELECT TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");
                CS.CommandText = sbSql.ToString();

                // As in SelectByID, a fresh parameter is made for the second query.
                paras[0] = da.AddParameter("@TokenCoilID", DataAccess.DataType.CHAR);
                paras[0].Value = tokenCoilID;

                CS.Parameters = paras;

                DataTable dtCus = da.ExecuteQueryDataTable(CS).Copy();
                dtCus.TableName = "TokenCoilCust";

                dataSetData.Tables.Add(dtCus);
            }



            return dataSetData;

        }

        #region 销售接口处理
        /// <summary>
        /// 代用券和优惠券保存
        /// </summary>
        /// <param name="dsTokenCoil">代用券和优惠券</param>
        /// <param name="userNo">操作员编号</param>
        /// <returns>代用券号或优惠券号</returns>
        public static string SaveApiData(DataSet dsTokenCoil, string userNo)
        {
            // Saves data arriving through the sales interface. A single TokenCoil row is saved as
            // a token coil when its Type is 1, or as a discount ticket when it is 2. With several
            // rows, only Type 1 rows are kept, each is given a new ID, and they are saved
            // together. An absent or empty TokenCoil table does nothing and returns an empty
            // string.
            string retBillNo = string.Empty;
            string tokenCoilCustTable = string.Empty;
            string goodsConditionTable = string.Empty;

            // billType defaults to 1 and is read from Type only in the single-row branch. Goods
            // conditions in the multi-row branch therefore always go to the token coil table.
            int billType = 1;

            Database db = DatabaseService.NewDatabase();
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();

                #region 逻辑事务处理
                DbTransaction trans = null;


                try
                {
                    // Dataset, table and row-count checks come first, so the temporary tables
                    // below are made only when there is data to save.
                    if (dsTokenCoil != null && dsTokenCoil.Tables.Contains("TokenCoil") && dsTokenCoil.Tables["TokenCoil"].Rows.Count > 0)
                    {
                        string tokenCoilTable = string.Empty;

                        // These temporary tables are created before any transaction and serve both
                        // branches.
                        if (dsTokenCoil.Tables.Contains("TokenCoilCust"))
                            tokenCoilCustTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsTokenCoil.Tables["TokenCoilCust"]);
                        if (dsTokenCoil.Tables.Contains("GoodsConditionTable"))
                            goodsConditionTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsTokenCoil.Tables["GoodsConditionTable"]);
                        if (dsTokenCoil.Tables["TokenCoil"].Rows.Count == 1)
                        {
                            tokenCoilTable = DatabaseService.DataTableToSqlTmpTable(db, conn, dsTokenCoil.Tables["TokenCoil"]);

                            // A Type other than 1 or 2 saves no bill. The transaction still
                            // commits, and any goods conditions are still saved.
                            billType = ConvertService.ConvertToInt( dsTokenCoil.Tables["TokenCoil"].Rows[0]["Type"] );
                            // In the single-row branch the temporary tables exist before
                            // BeginTransaction, so the transaction covers only the bill insert,
                            // the goods conditions and the log.
                            trans = conn.BeginTransaction();
                            if (billType == 1)
                                retBillNo = SaveTokenCoil(db, conn, trans, dsTokenCoil.Tables["TokenCoil"], tokenCoilTable, tokenCoilCustTable);
                            else if (billType == 2)
                                retBillNo = SaveDiscountTicket(db, conn, trans, dsTokenCoil.Tables["TokenCoil"], tokenCoilTable, tokenCoilCustTable);
                        }
                        else
                        {
                            trans = conn.BeginTransaction();

                            // Select("Type = 1") filters with a DataTable expression and drops
                            // rows of other types. Clone copies only the schema, and ImportRow
                            // adds copies, so the caller's table keeps its own IDs.
                            DataRow[] rows = dsTokenCoil.Tables["TokenCoil"].Select("Type = 1");
                            if (rows != null && rows.Length != 0)
                            {
                                DataTable dtTmp = dsTokenCoil.Tables["TokenCoil"].Clone();
                                foreach (DataRow row in rows)
                                {
                                    dtTmp.ImportRow(row);
                                }

                                foreach (DataRow row in dtTmp.Rows)
                                {
                                    // Each copied row gets its own new DY ID inside the
                                    // transaction before the table is copied to the server,
                                    // because SaveTokenCoilList inserts the IDs as given.
                                    row["TokenCoilID"] = GetNewRedimID(db, conn, trans, "TokenCoil", "TokenCoilID", "DY");
                                }
                                // A transaction is already open on conn here, so the overload that
                                // takes trans is used to copy the table.
                                tokenCoilTable = DatabaseService.DataTableToSqlTmpTable(db, conn, trans, dtTmp);
                                retBillNo = SaveTokenCoilList(db, conn, trans, dtTmp, tokenCoilTable, tokenCoilCustTable);
                            }
                        }

                        // Goods conditions link to bills only through their UseID, so they can be
                        // saved after either branch, in the same transaction.
                        if (!string.IsNullOrWhiteSpace(goodsConditionTable))
                            SaveGoodsCondition(db, conn, trans, goodsConditionTable, billType);

                        GenericBusiness gb = new GenericBusiness();
                        gb.WriteLog("服务端", userNo, "智能POS", "保存", "根据接口数据新增代用券（订金）", "智能POS", retBillNo, "", "", "");

                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // trans is null when the failure came before BeginTransaction, for example
                    // while creating the temporary tables. In that case nothing is rolled back.
                    if (trans != null)
                        trans.Rollback();
                    throw ex;
                }
                finally
                {

                }

                #endregion
            }
            // The returned number is empty when no bill was saved.
            return retBillNo;
        }

        /// <summary>
        /// 保存代用券
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="tran">数据事务</param>
        /// <param name="dtTokenCoil">代用券</param>
        /// <param name="tbTokenCoil">临时代用券表</param>
        /// <param name="tbTokenCoilCust">代用券适用客户临时表</param>
        /// <returns>保存成功的代用券号</returns>
        private static string SaveTokenCoil(Database db, DbConnection conn, DbTransaction tran, DataTable dtTokenCoil, string tbTokenCoil, string tbTokenCoilCust)
        {
            // Replaces any coil with the same Manual_ID by a new one. The old coil and its
            // customer and goods-condition rows are deleted, then the first temporary row is
            // inserted under a fresh DY ID, with its customer rows and an optional VIP link.
            StringBuilder sbSql = new StringBuilder();
            // CouponSource is copied only when both the TokenCoil table and the input DataTable
            // have the column.
            bool isExistsCouponSource = GenericBusiness.IsExistsTableColumn("TokenCoil", "CouponSource") && dtTokenCoil.Columns.Contains("CouponSource");

            sbSql.AppendLine("SELECT TokenCoilID FROM TokenCoil WHERE Manual_ID IN (SELECT Manual_ID FROM [" + tbTokenCoil + "])");
            DbCommand command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            // ExecuteScalar returns the first matching ID, so when several coils share the
            // Manual_ID only one is removed below. No match gives an empty string and skips the
            // first cleanup block.
            string tokenCoilID = ConvertService.ConvertToString(command.ExecuteScalar());

            // The new ID is drawn inside the same transaction, so its collision check sees this
            // transaction's earlier writes.
            string newNobillNo = GetNewRedimID(db, conn, tran, "TokenCoil", "TokenCoilID", "DY");

            #region 清理重复单据

            sbSql.Clear();
            if (!string.IsNullOrWhiteSpace(tokenCoilID))
            {
            sbSql.AppendLine("DELETE FROM TokenCoilCust WHERE TokenCoilID = '" + tokenCoilID + "' ");
            // Rows linked by UseID are found through the UseID still on the TokenCoil row. These
            // deletes must therefore run before the TokenCoil delete at the end of the block.
            sbSql.AppendLine("DELETE FROM TokenCoilCust WHERE TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = '" + tokenCoilID + "')");
            sbSql.AppendLine("DELETE FROM TokenCoilGoodsCondition WHERE TokenCoilID = '" + tokenCoilID + "' ");
            sbSql.AppendLine("DELETE FROM TokenCoilGoodsCondition WHERE TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = '" + tokenCoilID + "')");
            sbSql.AppendLine("DELETE FROM TokenCoil WHERE TokenCoilID = '" + tokenCoilID + "' ");
            }
            // The leading semicolon ends whatever statement precedes the CTE in this batch, which
            // SQL Server requires before WITH.
            sbSql.AppendLine(";WITH cteData ");
            sbSql.AppendLine("AS (");
            sbSql.AppendLine("    SELECT TOP 1 PaymentID ");
            sbSql.AppendLine("    FROM RetailPayment ");
            sbSql.AppendLine("    WHERE IsTokenCoil = 1 ");
            sbSql.AppendLine(")");
            sbSql.AppendLine("UPDATE a SET PaymentID = (SELECT PaymentID FROM cteData)");
            sbSql.AppendLine("FROM " + tbTokenCoil + " a ");
            sbSql.AppendLine("WHERE ISNULL(a.PaymentID,'') =  ''");
            // The same cleanup runs for the new ID and clears anything already stored under it.
            sbSql.AppendLine("DELETE FROM TokenCoilCust WHERE TokenCoilID = '" + newNobillNo + "' ");
            sbSql.AppendLine("DELETE FROM TokenCoilCust WHERE TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = '" + newNobillNo + "')");
            sbSql.AppendLine("DELETE FROM TokenCoilGoodsCondition WHERE TokenCoilID = '" + newNobillNo + "' ");
            sbSql.AppendLine("DELETE FROM TokenCoilGoodsCondition WHERE TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = '" + newNobillNo + "')");
            sbSql.AppendLine("DELETE FROM TokenCoil WHERE TokenCoilID = '" + newNobillNo + "' ");

            #endregion

            #region 单据单身插入

            sbSql.AppendLine("INSERT INTO TokenCoil ( TokenCoilID, PaymentID, Amount, TakeEffectDt, Discount, Vip, ");
            sbSql.AppendLine("                         LapseDate, CustomerDefault, Operator, Input_Date, Input_Time, Depose,");
            sbSql.AppendLine("                         SendCardCust, Remarks,");
            sbSql.AppendLine("                         Manual_ID, TokenCoilType ");
            sbSql.AppendLine("                        ,Posted,PostUser,PostedDate, LowerLimit ,IsOverlay, TokenCoilUseID");
            if (isExistsCouponSource)
                sbSql.AppendLine("         , CouponSource");
            sbSql.AppendLine(" )");

            // TOP 1 inserts a single coil even if the temporary table holds more rows. Input_Time
            // copies Input_Date, and a missing TokenCoilUseID is replaced by a new NEWID string.
            sbSql.AppendFormat("SELECT TOP 1 '{0}', PaymentID, Amount, TakeEffectDt, Discount, Vip, \n", newNobillNo);
            sbSql.AppendLine("      CAST(CONVERT(VARCHAR(10),LapseDate,120) AS DATETIME), CustomerDefault, Operator, Input_Date, Input_Date Input_Time, Depose,");
            sbSql.AppendLine("        SendCardCust, Remarks,");
            sbSql.AppendLine("        Manual_ID, TokenCoilType ");
            sbSql.AppendLine("       ,posted, postUser, postedDate,LowerLimit ,IsOverlay, CASE WHEN ISNULL(TokenCoilUseID,'') = '' THEN CAST(NEWID() AS VARCHAR(36)) ELSE TokenCoilUseID END");
            if (isExistsCouponSource)
                sbSql.AppendLine("         , CouponSource");
            sbSql.AppendLine("FROM " + tbTokenCoil);

            #endregion

            #region 单据适用客户资料

            // Customer rows take their TokenCoilUseID from the customer temporary table, so they
            // attach to the new coil only when that value equals the coil's UseID. DISTINCT drops
            // duplicate rows.
            if (!string.IsNullOrWhiteSpace(tbTokenCoilCust))
            {
                sbSql.AppendLine("INSERT INTO TokenCoilCust(TokenCoilID, Customer_ID, TokenCoilUseID)");
                sbSql.AppendLine("     SELECT DISTINCT '', Customer_ID, TokenCoilUseID");
                sbSql.AppendLine("FROM " + tbTokenCoilCust);
            }

            #endregion

            // Everything from the cleanup to the customer insert runs as one batch inside the
            // caller's transaction.
            command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();

            #region VIP
            // When the input has MobileTel, the VIP of the CustomerVIP row with the first
            // temporary row's number is written onto the new coil.
            if (dtTokenCoil.Columns.Contains("MobileTel"))
            {
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT VIP FROM CustomerVIP WHERE MobileTel = (SELECT TOP 1 MobileTel FROM [" + tbTokenCoil + "])");
                command = db.GetSqlStringCommand(sbSql.ToString());
                command.Connection = conn;
                command.Transaction = tran;
                string vip = ConvertService.ConvertToString(command.ExecuteScalar()).Trim();

                sbSql.Length = 0;
                // The VIP value and the new ID are placed in the UPDATE as quoted literals.
                sbSql.AppendFormat("UPDATE TokenCoil SET Vip = '{0}'", vip);
                sbSql.AppendFormat(" WHERE  TokenCoilID = '{0}' ", newNobillNo);

                command = db.GetSqlStringCommand(sbSql.ToString());
                command.Connection = conn;
                command.Transaction = tran;
                command.ExecuteNonQuery();
            }

            #endregion

            // The returned ID is the newly generated one, not the ID of any coil that was
            // replaced.
            return newNobillNo;
        }

        /// <summary>
        /// 保存优惠券
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="tran">数据事务</param>
        /// <param name="dtTokenCoil">优惠券</param>
        /// <param name="tbTokenCoil">临时优惠券表</param>
        /// <param name="tbTokenCoilCust">优惠券适用客户临时表</param>
        /// <returns>保存成功的优惠券号</returns>
        private static string SaveDiscountTicket(Database db, DbConnection conn, DbTransaction tran, DataTable dtTokenCoil, string tbTokenCoil, string tbTokenCoilCust)
        {
            // Follows SaveTokenCoil step for step against the DiscountTicket tables. Differences:
            // a T prefix for new IDs, SendCardCust stored as SendCustomer_ID, an added UpperLimit,
            // PriceType taken from the input or set to 0, and GoodsQuantity copied when the input
            // has it.
            StringBuilder sbSql = new StringBuilder();
            bool isExistsCouponSource = GenericBusiness.IsExistsTableColumn("DiscountTicket", "CouponSource") && dtTokenCoil.Columns.Contains("CouponSource");
            bool isExistsGoodsQuantity = dtTokenCoil.Columns.Contains("GoodsQuantity");
            sbSql.AppendLine("SELECT DiscountTicketID FROM DiscountTicket WHERE Manual_ID IN (SELECT Manual_ID FROM [" + tbTokenCoil + "])");
            DbCommand command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            // As for token coils, the first ticket sharing a Manual_ID with the input is the one
            // replaced.
            string tokenCoilID = ConvertService.ConvertToString(command.ExecuteScalar());

            // GetNewRedimID checks DiscountTicketID for collisions, since the table and field are
            // passed through.
            string newNobillNo = GetNewRedimID(db, conn, tran, "DiscountTicket", "DiscountTicketID", "T");

            #region 清理重复单据

            sbSql.Clear();
            if (!string.IsNullOrWhiteSpace(tokenCoilID))
            {
            sbSql.AppendLine("DELETE FROM DiscountTicketCust WHERE DiscountTicketID = '" + tokenCoilID + "' ");
            sbSql.AppendLine("DELETE FROM DiscountTicketCust WHERE DiscountTicketUseID = (SELECT TOP 1 DiscountTicketUseID FROM DiscountTicket WHERE DiscountTicketID = '" + tokenCoilID + "')");
            sbSql.AppendLine("DELETE FROM DiscountTicketGoodsCondition WHERE DiscountTicketID = '" + tokenCoilID + "' ");
            sbSql.AppendLine("DELETE FROM DiscountTicketGoodsCondition WHERE DiscountTicketUseID = (SELECT TOP 1 DiscountTicketUseID FROM DiscountTicket WHERE DiscountTicketID = '" + tokenCoilID + "')");
            sbSql.AppendLine("DELETE FROM DiscountTicket WHERE DiscountTicketID = '" + tokenCoilID + "' ");
            }

            // These statements clear any rows already stored under the new ticket ID before the
            // insert.
            sbSql.AppendLine("DELETE FROM DiscountTicketCust WHERE DiscountTicketID = '" + newNobillNo + "' ");
            sbSql.AppendLine("DELETE FROM DiscountTicketCust WHERE DiscountTicketUseID = (SELECT TOP 1 DiscountTicketUseID FROM DiscountTicket WHERE DiscountTicketID = '" + newNobillNo + "')");
            sbSql.AppendLine("DELETE FROM DiscountTicketGoodsCondition WHERE DiscountTicketID = '" + newNobillNo + "' ");
            sbSql.AppendLine("DELETE FROM DiscountTicketGoodsCondition WHERE DiscountTicketUseID = (SELECT TOP 1 DiscountTicketUseID FROM DiscountTicket WHERE DiscountTicketID = '" + newNobillNo + "')");
            sbSql.AppendLine("DELETE FROM DiscountTicket WHERE DiscountTicketID = '" + newNobillNo + "' ");

            #endregion

            #region 单据单身插入

            sbSql.AppendLine("INSERT INTO DiscountTicket ( DiscountTicketID, TakeEffectDt, Discount, Vip, ");
            sbSql.AppendLine("                         LapseDate, Operator, Input_Date, Depose,");
            sbSql.AppendLine("                         SendCustomer_ID, Remarks,");
            sbSql.AppendLine("                         Manual_ID, PriceType ");
            sbSql.AppendLine("                        ,Posted,PostUser,PostedDate, UpperLimit, LowerLimit, DiscountTicketUseID");
            if (isExistsCouponSource)
                sbSql.AppendLine(" , CouponSource");
            if (isExistsGoodsQuantity)
                sbSql.AppendLine(" , GoodsQuantity");
            sbSql.AppendLine(" )");

            sbSql.AppendFormat("SELECT TOP 1 '{0}', TakeEffectDt, Discount, Vip, \n", newNobillNo);
            sbSql.AppendFormat("      CAST(CONVERT(VARCHAR(10),LapseDate,120) AS DATETIME), Operator,  Input_Date, Depose,");
            sbSql.AppendLine("        SendCardCust, Remarks, ");
            // When the input lacks PriceType, the literal 0 is selected in its place, so the
            // column list and the select list keep the same length.
            sbSql.AppendFormat("      Manual_ID, {0} ", dtTokenCoil.Columns.Contains("PriceType") ? "PriceType" : "0");
            // A missing TokenCoilUseID in the input becomes a new NEWID string stored as
            // DiscountTicketUseID.
            sbSql.AppendLine("       ,posted, postUser, postedDate, UpperLimit, LowerLimit, CASE WHEN ISNULL(TokenCoilUseID,'') = '' THEN CAST(NEWID() AS VARCHAR(36)) ELSE TokenCoilUseID END");
            if (isExistsCouponSource)
                sbSql.AppendLine(", CouponSource");
            if (isExistsGoodsQuantity)
                sbSql.AppendLine(" , GoodsQuantity");
            sbSql.AppendLine("FROM " + tbTokenCoil);

            #endregion

            #region 单据适用客户资料

            if (!string.IsNullOrWhiteSpace(tbTokenCoilCust))
            {
                sbSql.AppendLine("INSERT INTO DiscountTicketCust(DiscountTicketID, Customer_ID, DiscountTicketUseID)");
                // The customer temporary table's column is still named TokenCoilUseID, and its
                // value fills DiscountTicketUseID.
                sbSql.AppendLine("     SELECT DISTINCT '', Customer_ID, TokenCoilUseID");
                sbSql.AppendLine("FROM " + tbTokenCoilCust);
            }

            #endregion

            command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();

            #region VIP
            // The VIP lookup by MobileTel matches SaveTokenCoil, but writes to DiscountTicket.
            if (dtTokenCoil.Columns.Contains("MobileTel"))
            {
                sbSql.Length = 0;
                sbSql.AppendLine("SELECT VIP FROM CustomerVIP WHERE MobileTel = (SELECT TOP 1 MobileTel FROM [" + tbTokenCoil + "])");
                command = db.GetSqlStringCommand(sbSql.ToString());
                command.Connection = conn;
                command.Transaction = tran;
                string vip = ConvertService.ConvertToString(command.ExecuteScalar()).Trim();

                sbSql.Length = 0;
                sbSql.AppendFormat("UPDATE DiscountTicket SET Vip = '{0}'", vip);
                sbSql.AppendFormat(" WHERE  DiscountTicketID = '{0}' ", newNobillNo);

                command = db.GetSqlStringCommand(sbSql.ToString());
                command.Connection = conn;
                command.Transaction = tran;
                command.ExecuteNonQuery();
            }

            #endregion

            return newNobillNo;
        }

        /// <summary>
        /// 保存优惠条件
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="tran">数据事务</param>
        /// <param name="tbGoods">临时优惠条件</param>
        /// <param name="billType">优惠券类型 1-代用券 2-优惠券</param>
        private static void SaveGoodsCondition(Database db, DbConnection conn, DbTransaction tran, string tbGoods, int billType)
        {
            // Inserts goods-condition rows linked only by UseID, with an empty bill ID. billType 1
            // targets TokenCoilGoodsCondition and 2 targets DiscountTicketGoodsCondition. The
            // source table must have GroupID, FieldName, Value and UseID columns.
            StringBuilder sbSql = new StringBuilder();
            if (billType == 1)
                sbSql.AppendLine("INSERT INTO TokenCoilGoodsCondition(TokenCoilID, GroupID, FieldName, Value, TokenCoilUseID) ");
            else if(billType == 2)
                sbSql.AppendLine("INSERT INTO DiscountTicketGoodsCondition(DiscountTicketID, GroupID, FieldName, Value, DiscountTicketUseID) ");
            // Value is right-trimmed and DISTINCT removes duplicate rows. The empty bill ID means
            // a row reaches its bill only when UseID equals that bill's stored UseID.
            sbSql.AppendLine("SELECT DISTINCT '', GroupID, FieldName, RTRIM(Value), UseID ");
            sbSql.AppendLine("FROM [" + tbGoods + "] A");

            DbCommand command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// 检查优惠条件
        /// </summary>
        /// <param name="tokenCoilId">单据编号</param>
        /// <param name="dsGoods">优惠条件</param>
        /// <returns>数据集</returns>
        public static DataSet CheckTokenCoilGoodsCondition(string tokenCoilId, DataSet dsGoods)
        {
            // Returns a DataSet with one table of input goods (GoodsID) that fail the coil's goods
            // conditions, but only when every input item fails. If any item passes, or the coil
            // has no conditions, or the input is empty, the table is empty.
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            // The condition table must exist and the input must have rows. Otherwise an empty
            // table with no columns is returned.
            if (dsGoods.Tables[0].Rows.Count > 0 && GenericBusiness.ExistsTable("TokenCoilGoodsCondition"))
            {
                Database db = DatabaseService.NewDatabase();
                using (DbConnection conn = db.CreateConnection())
                {
                    conn.Open();

                    // GetGoodsWhereString gives an empty string when the coil has no condition
                    // rows. No goods are then checked.
                    string strWhere = GetGoodsWhereString(tokenCoilId);
                    if (!string.IsNullOrEmpty(strWhere))
                    {
                        string tmpTableName = DatabaseService.DataTableToSqlTmpTable(db, conn, dsGoods.Tables[0]);
                        string gtid = DatabaseService.NewTempTableName();

                        // Goods matching the conditions are collected into a newly named table, so
                        // the next query can find input items missing from it.
                        string strSql = string.Format("SELECT G.Goods_No INTO [{0}] FROM Goods G WHERE ({1})", gtid, strWhere);
                        DbCommand comm = db.GetSqlStringCommand(strSql);
                        comm.Connection = conn;
                        comm.ExecuteNonQuery();

                        // The input's GoodsID is compared with Goods_No. Items not found among the
                        // matching goods are the ones that fail.
                        strSql = string.Format("SELECT A.GoodsID Goods_No FROM [{0}] A WHERE NOT EXISTS (SELECT 1 FROM [{1}] WHERE A.GoodsID = Goods_No)", tmpTableName, gtid);
                        comm = db.GetSqlStringCommand(strSql);
                        comm.Connection = conn;
                        dt = db.ExecuteDataSet(comm).Tables[0].Copy();

                        // For example, 3 input items with 1 failing give 1 row, not 3, so the list
                        // is cleared; 3 failing items return all 3.
                        if (dt.Rows.Count != dsGoods.Tables[0].Rows.Count)
                        {
                            dt.Rows.Clear();
                        }
                       

                    }
                }
            }
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// 获取优惠条件文本
        /// </summary>
        /// <param name="tokenCoilID">单据编号</param>
        /// <returns>优惠条件文本</returns>
        public static string GetGoodsWhereString(string tokenCoilID)
        {
            // Builds a SQL condition on goods alias g from TokenCoilGoodsCondition rows matched by
            // coil ID or the coil's UseID. Within a group, each field becomes g.[Field] IN(values)
            // joined by AND, and groups are joined by OR. For example, group 1 with Brand A and B
            // and Color R, and group 2 with Brand C, gives ( g.[Brand] IN('A','B') AND g.[Color]
            // IN('R') )OR ( g.[Brand] IN('C') ).
            string str = string.Empty;

            StringBuilder sbSql = new StringBuilder();
            Database db = DatabaseService.NewDatabase();

            sbSql.Clear();
            sbSql.AppendLine("SELECT COUNT(0) FROM TokenCoilGoodsCondition");
            sbSql.AppendLine("WHERE TokenCoilID = @TokenCoilID");
            sbSql.AppendLine(" OR TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");
            DbCommand comm = db.GetSqlStringCommand(sbSql.ToString());
            db.AddInParameter(comm, "TokenCoilID", DbType.AnsiString, tokenCoilID);
            // The count check returns the empty string early, before a connection is opened for
            // the detailed reads.
            if (ConvertService.ConvertToInt(db.ExecuteScalar(comm)) == 0)
                return str;
            List<string> lstGroup;

            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                DataTable dtGroup = null;

                #region

                sbSql.Clear();
                sbSql.AppendLine("SELECT DISTINCT GroupID FROM TokenCoilGoodsCondition");
                sbSql.AppendLine("WHERE TokenCoilID = @TokenCoilID");
                sbSql.AppendLine(" OR TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID)");

                comm = db.GetSqlStringCommand(sbSql.ToString());
                db.AddInParameter(comm, "TokenCoilID", DbType.AnsiString, tokenCoilID);
                comm.Connection = conn;
                // Each distinct GroupID becomes one OR branch. The rows are matched by coil ID or
                // by the UseID read from the coil.
                dtGroup = db.ExecuteDataSet(comm).Tables[0];

                StringBuilder sbGroup = new StringBuilder();
                foreach (DataRow rowGroup in dtGroup.Rows)
                {
                    StringBuilder sbChildGroup = new StringBuilder();

                    int GroupID = ConvertService.ConvertToInt(rowGroup[0]);
                    DataTable dtField = new DataTable();
                    dtField.Columns.Add("FieldName");


                    sbSql.Clear();
                    sbSql.AppendLine("SELECT DISTINCT FieldName FROM [TokenCoilGoodsCondition]");
                    sbSql.AppendLine("WHERE GroupID=@GroupID AND (TokenCoilID = @TokenCoilID");
                    sbSql.AppendLine(" OR TokenCoilUseID = (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID))");

                    comm = db.GetSqlStringCommand(sbSql.ToString());
                    db.AddInParameter(comm, "TokenCoilID", DbType.AnsiString, tokenCoilID);
                    db.AddInParameter(comm, "GroupID", DbType.Int32, GroupID);
                    comm.Connection = conn;
                    // Each distinct field in the group becomes one IN list, with all of its values
                    // joined by commas.
                    dtField = db.ExecuteDataSet(comm).Tables[0];
                    foreach (DataRow rowField in dtField.Rows)
                    {
                        string FieldName = rowField[0].ToString();
                        StringBuilder sbValue = new StringBuilder();
                        lstGroup = new List<string>();


                        sbSql.Clear();
                        sbSql.AppendLine("SELECT Value FROM [TokenCoilGoodsCondition]");
                        sbSql.AppendLine("WHERE GroupID=@GroupID AND FieldName=@FieldName");
                        sbSql.AppendLine(" AND (TokenCoilID = @TokenCoilID OR TokenCoilUseID = ");
                        sbSql.AppendLine("     (SELECT TOP 1 TokenCoilUseID FROM TokenCoil WHERE TokenCoilID = @TokenCoilID))");

                        comm = db.GetSqlStringCommand(sbSql.ToString());
                        db.AddInParameter(comm, "TokenCoilID", DbType.AnsiString, tokenCoilID);
                        db.AddInParameter(comm, "GroupID", DbType.Int32, GroupID);
                        db.AddInParameter(comm, "FieldName", DbType.AnsiString, FieldName);
                        comm.Connection = conn;
                        DbDataReader Rs = comm.ExecuteReader();
                        while (Rs.Read())
                        {
                            // Values are written into the SQL as quoted literals with their single
                            // quotes doubled.
                            sbValue.AppendFormat(",'{0}'", Rs[0].ToString().Replace("'", "''"));
                        }
                        // The reader is closed before the next command runs on the same
                        // connection, so only one reader is open on it at a time.
                        Rs.Close();
                        // Remove(0, 1) drops the leading comma from the value list, and ] in field
                        // names is doubled inside the brackets.
                        sbChildGroup.AppendFormat("AND g.[{0}] IN({1}) ", FieldName.Replace("]", "]]"), sbValue.Remove(0, 1));
                    }
                    if (sbChildGroup.Length >= 1)
                    {
                        // Remove(0, 3) drops the group's first AND. The final Remove(0, 2) drops
                        // the first OR.
                        sbGroup.AppendFormat("OR ({0})", sbChildGroup.Remove(0, 3));
                    }
                }
                if (sbGroup.Length >= 1)
                {
                    str = sbGroup.Remove(0, 2).ToString();
                }
                #endregion

                return str;
            }
        }

        /// <summary>
        /// 保存优惠券
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="tran">数据库事务</param>
        /// <param name="dtTokenCoil">优惠券</param>
        /// <param name="tbTokenCoil">优惠券临时表</param>
        /// <param name="tbTokenCoilCust">优惠条件临时表</param>
        /// <returns>单据号</returns>
        private static string SaveTokenCoilList(Database db, DbConnection conn, DbTransaction tran, DataTable dtTokenCoil, string tbTokenCoil, string tbTokenCoilCust)
        {
            // Saves several coils whose IDs are already set. Existing coils sharing any input
            // Manual_ID are deleted with their customer and goods-condition rows. Every input row
            // is then inserted, customer rows are added, and Vip is set from MobileTel. Returns
            // the first input row's ID.
            StringBuilder sbSql = new StringBuilder();
            bool isExistsCouponSource = GenericBusiness.IsExistsTableColumn("TokenCoil", "CouponSource") && dtTokenCoil.Columns.Contains("CouponSource");
            string saveTempTable = DatabaseService.NewTempTableName();

            #region 清理重复单据

            // Old IDs and UseIDs are saved first, so their customer and goods rows can still be
            // found after the TokenCoil rows are deleted.
            sbSql.AppendLine("SELECT TokenCoilID, TokenCoilUseID INTO [" + saveTempTable + "] FROM TokenCoil WHERE Manual_ID IN (SELECT Manual_ID FROM [" + tbTokenCoil + "])");
            DbCommand command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();

            sbSql.Clear();
            sbSql.AppendLine("DELETE A FROM TokenCoil A WHERE EXISTS (SELECT 1 FROM [" + saveTempTable + "] WHERE TokenCoilID = A.TokenCoilID) ");
            // Customer and goods rows are removed when either their TokenCoilID or their
            // TokenCoilUseID matches a saved pair.
            sbSql.AppendLine("DELETE A FROM TokenCoilCust A WHERE EXISTS (SELECT 1 FROM [" + saveTempTable + "] WHERE TokenCoilID = A.TokenCoilID OR TokenCoilUseID = A.TokenCoilUseID) ");
            sbSql.AppendLine("DELETE A FROM TokenCoilGoodsCondition A WHERE EXISTS (SELECT 1 FROM [" + saveTempTable + "] WHERE TokenCoilID = A.TokenCoilID OR TokenCoilUseID = A.TokenCoilUseID) ");

            command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();

            // The leading semicolon ends any earlier statement in the same batch, which SQL Server
            // requires before a CTE.
            sbSql.AppendLine(";WITH cteData ");
            sbSql.AppendLine("AS (");
            sbSql.AppendLine("    SELECT TOP 1 PaymentID ");
            sbSql.AppendLine("    FROM RetailPayment ");
            sbSql.AppendLine("    WHERE IsTokenCoil = 1 ");
            sbSql.AppendLine(")");
            sbSql.AppendLine("UPDATE a SET PaymentID = (SELECT PaymentID FROM cteData)");
            sbSql.AppendLine("FROM " + tbTokenCoil + " a ");
            sbSql.AppendLine("WHERE ISNULL(a.PaymentID,'') =  ''");
            command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();

            // Rows already stored under the incoming IDs or UseIDs are cleared before the insert.
            sbSql.AppendLine("DELETE A FROM TokenCoil A WHERE EXISTS (SELECT 1 FROM [" + tbTokenCoil + "] WHERE TokenCoilID = A.TokenCoilID) ");
            sbSql.AppendLine("DELETE A FROM TokenCoilCust A WHERE EXISTS (SELECT 1 FROM [" + tbTokenCoil + "] WHERE TokenCoilID = A.TokenCoilID OR TokenCoilUseID = A.TokenCoilUseID) ");
            sbSql.AppendLine("DELETE A FROM TokenCoilGoodsCondition A WHERE EXISTS (SELECT 1 FROM [" + tbTokenCoil + "] WHERE TokenCoilID = A.TokenCoilID OR TokenCoilUseID = A.TokenCoilUseID) ");

            #endregion

            #region 单据单身插入

            sbSql.AppendLine("INSERT INTO TokenCoil ( TokenCoilID, PaymentID, Amount, TakeEffectDt, Discount, Vip, ");
            sbSql.AppendLine("                         LapseDate, CustomerDefault, Operator, Input_Date, Depose,");
            sbSql.AppendLine("                         SendCardCust, Remarks,");
            sbSql.AppendLine("                         Manual_ID, TokenCoilType ");
            sbSql.AppendLine("                        ,Posted,PostUser,PostedDate, LowerLimit ,IsOverlay, TokenCoilUseID");
            if (isExistsCouponSource)
                sbSql.AppendLine("         , CouponSource");
            sbSql.AppendLine(" )");

            // Every row is inserted with its own TokenCoilID and TokenCoilUseID exactly as given.
            // Unlike SaveTokenCoil, there is no NEWID fallback for an empty UseID.
            sbSql.AppendLine("SELECT TokenCoilID, PaymentID, Amount, TakeEffectDt, Discount, Vip, ");
            sbSql.AppendLine("      CAST(CONVERT(VARCHAR(10),LapseDate,120) AS DATETIME), CustomerDefault, Operator,  Input_Date, Depose,");
            sbSql.AppendLine("        SendCardCust, Remarks,");
            sbSql.AppendLine("        Manual_ID, TokenCoilType ");
            sbSql.AppendLine("       ,posted, postUser, postedDate,LowerLimit ,IsOverlay, TokenCoilUseID");
            if (isExistsCouponSource)
                sbSql.AppendLine("         , CouponSource");
            sbSql.AppendLine("FROM " + tbTokenCoil);

            #endregion

            #region 单据适用客户资料

            if (!string.IsNullOrWhiteSpace(tbTokenCoilCust))
            {
                sbSql.AppendLine("INSERT INTO TokenCoilCust(TokenCoilID, Customer_ID, TokenCoilUseID)");
                sbSql.AppendLine("     SELECT DISTINCT '', Customer_ID, TokenCoilUseID");
                sbSql.AppendLine("FROM " + tbTokenCoilCust);
            }

            #endregion

            command = db.GetSqlStringCommand(sbSql.ToString());
            command.Connection = conn;
            command.Transaction = tran;
            command.ExecuteNonQuery();

            #region VIP
            if (dtTokenCoil.Columns.Contains("MobileTel"))
            {
                sbSql.Length = 0;
                // The VIP is set for all new coils in one UPDATE joined through MobileTel. Coils
                // whose number has no CustomerVIP row keep the Vip they were inserted with.
                sbSql.AppendLine("UPDATE A SET Vip = RTRIM(C.VIP) ");
                sbSql.AppendLine(" FROM TokenCoil A");
                sbSql.AppendLine(" INNER JOIN [" + tbTokenCoil + "] B ON A.TokenCoilID = B.TokenCoilID");
                sbSql.AppendLine(" INNER JOIN CustomerVIP C ON B.MobileTel = C.MobileTel");

                command = db.GetSqlStringCommand(sbSql.ToString());
                command.Connection = conn;
                command.Transaction = tran;
                command.ExecuteNonQuery();
            }
            #endregion

            // The first row's ID is returned even when several coils were saved.
            return ConvertService.ConvertToString(dtTokenCoil.Rows[0]["TokenCoilID"]);
        }

        /// <summary>
        /// 取新的单据号
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="tran">数据库事务</param>
        /// <param name="TableName">表名</param>
        /// <param name="FieldName">字段名</param>
        /// <param name="Header">单据号前缀</param>
        /// <returns>单据号</returns>
        private static string GetNewRedimID(Database db, DbConnection conn, DbTransaction tran, string TableName, string FieldName, string Header)
        {
            // Produces an ID of up to 15 characters: Header plus the last 15 - LEN(Header) hex
            // characters of a dashless NEWID. For example, Header DY gives DY plus 13 characters.
            // The batch counts rows with that value in TableName.FieldName and jumps back to
            // ReBuild until the count is zero.
            string retBillID = string.Empty;

            StringBuilder sbSql = new StringBuilder();

            try
            {
                #region 执行SQL参数
                sbSql.Length = 0;
                sbSql.AppendLine("DECLARE @BillID VARCHAR(15)"); //储存单据名
                // @Header is VARCHAR(2), so a prefix longer than two characters is cut to two.
                sbSql.AppendLine("DECLARE @Header VARCHAR(2)");  //储存单据前缀
                sbSql.AppendLine("DECLARE @RecCount INT");   //储存单号计数
                sbSql.AppendLine("DECLARE @SQL NVARCHAR(MAX)");  //储存单数字符串

                sbSql.AppendLine("SET @Header = '" + Header + "'");
                sbSql.AppendLine("ReBuild:");
                sbSql.AppendLine("SELECT @BillID = @Header + RIGHT(REPLACE(CAST(NEWID() AS VARCHAR(36)),'-',''),15-LEN(@Header))");
                sbSql.AppendLine("SET @SQL = ''");
                // The table and field names are inserted into the dynamic SQL inside brackets, and
                // the candidate ID is inserted as a quoted literal.
                sbSql.AppendLine("SET @SQL = dbo.FormatSQL(@SQL, 'SELECT @Count = COUNT(*) FROM [" + TableName + "] WHERE [" + FieldName + "] = ''' + @BillID + '''')");
                sbSql.AppendLine("EXECUTE sp_executesql @SQL, N'@Count INT OUTPUT', @RecCount OUTPUT");
                sbSql.AppendLine("IF (@RecCount > 0)");
                sbSql.AppendLine("BEGIN");
                sbSql.AppendLine("     GOTO ReBuild");
                sbSql.AppendLine("END");
                sbSql.AppendLine("SELECT @BillID");
                DbCommand comm = db.GetSqlStringCommand(sbSql.ToString());
                comm.Connection = conn;
                // The transaction is attached when one is given, so the lookup runs inside it
                // alongside the caller's earlier writes on this connection.
                if (tran != null)
                    comm.Transaction = tran;
                retBillID = ConvertService.ConvertToString(comm.ExecuteScalar());

                #endregion
            }
            catch (Exception ex)
            {
                // On error, the caller's transaction is rolled back here before the exception is
                // rethrown.
                if (tran != null)
                    tran.Rollback();
                throw ex;
            }
            finally
            {
            }

            return retBillID;
        }
        #endregion

        /// <summary>
        /// 以代用券券号后8位递增作为VIP积分兑换的代用券号
        /// </summary>
        /// <param name="customer_ID">客户ID</param>
        /// <param name="tokenCoilID">代用券编号</param>
        /// <returns>代用券号</returns>
        private static string GetMaxTokenCoilID(string customer_ID, string tokenCoilID)
        {
            // Without a current ID, the next number comes from the database: the largest 8-digit
            // suffix among IDs that start with the branch prefix, plus 1, zero-padded to 8. For
            // example, prefix A01DY with largest suffix 41 gives A01DY00000042, and with no match
            // it gives A01DY00000001.
            StringBuilder sbSql = new StringBuilder();

            if (String.IsNullOrEmpty(tokenCoilID))
            {
                string pre = GetBillPre(customer_ID);
                sbSql.Length = 0;
                sbSql.AppendLine("            DECLARE @max INT  ");
                // The CAST to INT requires the last 8 characters of every matching ID to be
                // numeric.
                sbSql.AppendLine("            SELECT  @max = MAX(CAST(RIGHT(tokencoilId, 8) AS INT))");
                sbSql.AppendLine("            FROM    tokenCoil");
                sbSql.AppendLine("            WHERE   tokenCoilId LIKE @pre + '%'  ");
                sbSql.AppendLine("            IF @max IS NULL ");
                sbSql.AppendLine("                SET @max = 0 ;  ");
                sbSql.AppendLine("            SET @max = @max + 1  ");
                sbSql.AppendLine("            SET @billId = @pre + REPLICATE('0', 8 - LEN(@max))");
                sbSql.AppendLine("                        + CAST(@max AS VARCHAR) ");
                DataAccess da = new DataAccess();
                IDataParameter[] paras =
		         {
			           da.AddParameter("@pre",DataAccess.DataType.CHAR),
                       da.AddParameter("@billId",DataAccess.DataType.CHAR, 50, ParameterDirection.Output)
		         };
                // The prefix goes in as a parameter, and the result comes back in the @billId
                // output of up to 50 characters.
                paras[0].Value = pre;
                DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
                CS.CommandType = CommandType.Text;
                CS.Parameters = paras;
                CS.CommandText = sbSql.ToString();
                da.ExecuteNonQuery(CS);
                tokenCoilID = paras[1].Value.ToString();
            }
            else
            {
                // With a current ID, its last 8 digits are incremented locally and its first 5
                // characters kept, so A01DY00000042 becomes A01DY00000043. The ID must therefore
                // be a 5-character prefix followed by 8 digits. Prepending eight zeros and keeping
                // the last 8 characters pads the number, and a result of 100000000 keeps only its
                // last 8 digits.
                string s = "00000000" + (System.Convert.ToInt32(tokenCoilID.Substring(tokenCoilID.Length - 8)) + 1).ToString();
                tokenCoilID = tokenCoilID.Substring(0, 5) + s.Substring(s.Length - 8);
            }
            return tokenCoilID;
        }

        /// <summary>
        /// 获取单据前缀
        /// </summary>
        /// <param name="customer_ID">分店号</param>
        /// <returns>分店区号+DY</returns>
        private static string GetBillPre(string customer_ID)
        {
            // The zone comes from CustomerZone for the customer when that table exists, and
            // otherwise from the options row named zone. It is trimmed, upper-cased and
            // right-padded with 0 to three characters, so a1 becomes A10, and a NULL zone becomes
            // 000. DY is then appended, giving a 5-character prefix.
            StringBuilder sbSql = new StringBuilder();

            sbSql.Length = 0;
            sbSql.AppendLine("IF EXISTS ( SELECT  *");
            sbSql.AppendLine("                        FROM    dbo.sysobjects");
            sbSql.AppendLine("                        WHERE   id = OBJECT_ID(N'[dbo].[CustomerZone]')");
            sbSql.AppendLine("                                AND OBJECTPROPERTY(id, N'IsUserTable') = 1 ) ");
            // REPLICATE with a negative count returns NULL. A zone longer than three characters
            // therefore makes @zone NULL, and the options row is tried next.
            sbSql.AppendLine("                SELECT  @zone = UPPER(LTRIM(RTRIM([zone]))) + REPLICATE('0',");
            sbSql.AppendLine("                                                              3");
            sbSql.AppendLine("                                                              - LEN(LTRIM(RTRIM([zone]))))");
            sbSql.AppendLine("                FROM    [CustomerZone]");
            sbSql.AppendLine("                WHERE   [Customer_ID] = @Customer_ID ");
            sbSql.AppendLine();
            sbSql.AppendLine("            IF ISNULL(@zone, '') = '' ");
            sbSql.AppendLine("                SELECT  @zone = UPPER(LTRIM(RTRIM([data]))) + REPLICATE('0',");
            sbSql.AppendLine("                                                              3");
            sbSql.AppendLine("                                                              - LEN(LTRIM(RTRIM([data]))))");
            sbSql.AppendLine("                FROM    [options]");
            sbSql.AppendLine("                WHERE   [name] = 'zone'");
            sbSql.AppendLine();
            sbSql.AppendLine("            IF ISNULL(@zone, '') = '' ");
            sbSql.AppendLine("                SET @zone = ISNULL(@zone, '000')");

            DataAccess da = new DataAccess();
            IDataParameter[] paras =
               {
           da.AddParameter("@zone",DataAccess.DataType.CHAR, 3, ParameterDirection.Output),
           da.AddParameter("@Customer_ID",DataAccess.DataType.CHAR)
         };
            // Only @Customer_ID is an input. @zone is read back as an output of three characters.
            paras[1].Value = customer_ID;

            DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
            CS.CommandType = CommandType.Text;
            CS.Parameters = paras;

            CS.CommandText = sbSql.ToString();

            da.ExecuteNonQuery(CS);

            // The zone is read from the output parameter after ExecuteNonQuery, and DY is appended
            // in C#.
            return paras[0].Value.ToString() + "DY";
        }


        /// <summary>
        /// 获取下一个单号
        /// </summary>
        /// <param name="pre">单号前缀</param>
        /// <param name="tableName">表名称</param>
        /// <param name="fieldName">字段名称</param>
        /// <param name="customer_ID">分店</param>
        /// <returns>单号</returns>
        private static string GetNewBillNo(string pre, string tableName, string fieldName, string customer_ID)
        {
            // Asks pn_GetMaxBillIdByCustomerID for the next ID with the given prefix, table, field
            // and customer. The result comes back through a 50-character output parameter.
            DataAccess da = new DataAccess();
            IDataParameter[] paras =
		         {
			           da.AddParameter("@PreFix",DataAccess.DataType.CHAR),
			           da.AddParameter("@TableName",DataAccess.DataType.CHAR),
                       da.AddParameter("@FieldName",DataAccess.DataType.CHAR),
                       da.AddParameter("@Customer_ID",DataAccess.DataType.CHAR),
                       da.AddParameter("@MaxBillId",DataAccess.DataType.CHAR, 50, ParameterDirection.Output)
		         };
            paras[0].Value = pre;
            paras[1].Value = tableName;
            paras[2].Value = fieldName;
            paras[3].Value = customer_ID;



            DataAccess.CommandStruct CS = new DataAccess.CommandStruct();
            CS.CommandText = "pn_GetMaxBillIdByCustomerID";
            CS.CommandType = CommandType.StoredProcedure;
            CS.Parameters = paras;
            da.ExecuteNonQuery(CS);

            // The output value goes through ConvertService, so a DBNull result becomes whatever
            // that conversion returns rather than an exception from ToString.
            return ConvertService.ConvertToString(paras[4].Value);
        }
        
    }
}
