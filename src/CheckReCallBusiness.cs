/*
 * Lists sales checks that carry a VIP card together with their recall follow-up data, and records
 * a recall result for one check, by building SQL batches as text and running them through
 * DataAccess. Both methods read the UsingPtDatabase app setting. When it is "true" they set the
 * connection string from the config file text; otherwise DataAccess keeps its default connection.
 * GetReCallList collects matching rows from [Check] and [CheckL] into a per-call global temp
 * table, selects that table and drops it, all in one batch. Save replaces the recall row for a
 * check. Each call builds its own DataAccess, so calls share no state.
 */
using System;
using System.Data;
using System.Configuration;

using Dorvitec;
using Dorvitec.DB;
using Torvoza.Core;
using System.Text;

namespace LorsaTix
{
    public class CheckReCallBusiness
    {
        [Obsolete("请使用Torvoza.Fgs.DAL.CheckReCall.dll中的CheckReCall.GetReCallList")]
        public static DataSet GetReCallList(string vip, DateTime dateBegin, DateTime dateEnd, string userNo, BoolState reCallStatus)
        {
            // The "##" prefix makes this a global temp table. Appending a GUID without hyphens (32
            // hex digits) gives each call its own table name.
            string tableName = "##" + Guid.NewGuid().ToString().Replace("-", "");
            string bizWhere = "";
            string reCallWhere = "";
            DataAccess dataAccess = new DataAccess();

            // Only the exact, case-sensitive text "true" selects the Pt connection. A missing key
            // or any other value keeps the default connection.
            bool usingPt = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";

            if (usingPt)
            {
                dataAccess.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }

            IDataParameter[] parameters;

            // The array has four slots when a VIP filter is given, with @vip in slot 3, and three
            // slots otherwise. Slots 0 to 2 are filled below in both cases.
            if (!string.IsNullOrEmpty(vip))
            {
                bizWhere = "       AND a.VIP_Card = @vip";
                parameters = new IDataParameter[4];
                parameters[3] = dataAccess.AddParameter("@vip", DataAccess.DataType.VarChar);
                parameters[3].Value = vip;
            }
            else
            {
                parameters = new IDataParameter[3];
            }

            // TrueValue keeps only checks that have a recall date. FalseValue keeps only checks
            // without one, which includes checks with no CheckRecall row because the LEFT JOIN
            // yields NULL. Any other value adds no filter.
            switch (reCallStatus)
            {
                case BoolState.TrueValue:
                    reCallWhere = "        AND c.ReCallDate IS NOT NULL";
                    break;
                case BoolState.FalseValue:
                    reCallWhere = "        AND c.ReCallDate IS  NULL";
                    break;
                default:
                    break;
            }


            parameters[0] = dataAccess.AddParameter("@DateBegin", DataAccess.DataType.SmallDateTime);
            parameters[0].Value = dateBegin;

            parameters[1] = dataAccess.AddParameter("@DateEnd", DataAccess.DataType.SmallDateTime);
            parameters[1].Value = dateEnd;

            parameters[2] = dataAccess.AddParameter("@UserNo", DataAccess.DataType.VarChar);
            parameters[2].Value = userNo;

            StringBuilder strBuilder = new StringBuilder();

            string rightTableName = string.Empty;

            // Only on the default database, a separate first round trip returns "RightCustEdit" if
            // that user table exists and "RightCust" otherwise. That name is spliced into both
            // permission filters below. On the Pt database rightTableName stays empty and is not
            // used, and @UserNo is passed but never referenced.
            if (!usingPt)
            {
                strBuilder.AppendLine("DECLARE @custRightTable VARCHAR(50)");
                strBuilder.AppendLine("IF EXISTS ( SELECT  *");
                strBuilder.AppendLine("            FROM    sys.objects");
                strBuilder.AppendLine("            WHERE   object_id = OBJECT_ID(N'[dbo].[RightCustEdit]')");
                strBuilder.AppendLine("                    AND type IN ( N'U' ) ) ");
                strBuilder.AppendLine("        SET @custRightTable = 'RightCustEdit'");
                strBuilder.AppendLine("ELSE ");
                strBuilder.AppendLine("        SET @custRightTable = 'RightCust'");
                strBuilder.AppendLine("SELECT @custRightTable");
                rightTableName = dataAccess.ExecuteScalar(strBuilder.ToString()).ToString();
            }

            // Clears the probe batch so that only the main query is sent below.
            strBuilder.Length = 0;
            strBuilder.AppendLine("SELECT  a.CheckDate, a.CheckID, a.Manual_ID,");
            strBuilder.AppendLine("        SUM(b.Quantity * b.DiscountPrice) AS Amount, c.ReCallUser,");
            strBuilder.AppendLine("        r.UserName AS ReCallUserName, c.ReCallDate, c.ReCallResult, a.Remark,");
            strBuilder.AppendLine("        a.Vip_card As VIP, v.Name, v.MobileTel");
            // SELECT INTO creates the temp table from this first query's columns. The INSERT below
            // must list the same columns in the same order.
            strBuilder.AppendLine("INTO    " + tableName);
            strBuilder.AppendLine("FROM    [Check] a");
            strBuilder.AppendLine("        INNER JOIN CheckGoods b ON a.CheckID = b.CheckID");
            strBuilder.AppendLine("        LEFT JOIN CheckRecall c ON a.CheckID = c.CheckID");
            strBuilder.AppendLine("        LEFT JOIN [Right] r ON r.UserNo = c.ReCallUser");
            strBuilder.AppendLine("        LEFT JOIN [CustomerVip] v ON a.Vip_Card = v.Vip");
            // Keeps only checks with a non-empty VIP card. BETWEEN includes both @DateBegin and
            // @DateEnd.
            strBuilder.AppendLine("WHERE   ISNULL(a.VIP_Card, '') <> ''");
            strBuilder.AppendLine("        AND a.CheckDate BETWEEN @DateBegin AND @DateEnd");
            // An empty bizWhere or reCallWhere only adds a blank line to the SQL.
            strBuilder.AppendLine(bizWhere);
            strBuilder.AppendLine(reCallWhere);

            if (!usingPt)
            {
                // Keeps a check only if the rights table has a row for @UserNo whose Customer_ID
                // is either the check's customer or the fixed literal value.
                strBuilder.AppendLine("        AND EXISTS (SELECT 1 FROM " + rightTableName + " WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)");
            }

            strBuilder.AppendLine("GROUP BY a.CheckDate, a.CheckID, a.Manual_ID, c.ReCallUser, r.UserName,");
            strBuilder.AppendLine("        c.ReCallDate, c.ReCallResult, a.Remark, a.Vip_card, v.Name, v.MobileTel");
            strBuilder.AppendLine();
            // Repeats the same query and filters for CheckL and CheckLGoods, appending those rows
            // to the temp table.
            strBuilder.AppendLine("INSERT INTO    " + tableName);
            strBuilder.AppendLine("SELECT  a.CheckDate, a.CheckID, a.Manual_ID,");
            strBuilder.AppendLine("        SUM(b.Quantity * b.DiscountPrice) AS Amount, c.ReCallUser,");
            strBuilder.AppendLine("        r.UserName AS ReCallUserName, c.ReCallDate, c.ReCallResult, a.Remark,");
            strBuilder.AppendLine("        a.Vip_card As VIP, v.Name, v.MobileTel");
            strBuilder.AppendLine("FROM    [CheckL] a");
            strBuilder.AppendLine("        INNER JOIN CheckLGoods b ON a.CheckID = b.CheckID");
            strBuilder.AppendLine("        LEFT JOIN CheckRecall c ON a.CheckID = c.CheckID");
            strBuilder.AppendLine("        LEFT JOIN [Right] r ON r.UserNo = c.ReCallUser");
            strBuilder.AppendLine("        LEFT JOIN [CustomerVip] v ON a.Vip_Card = v.Vip");
            strBuilder.AppendLine("WHERE   ISNULL(a.VIP_Card, '') <> ''");
            strBuilder.AppendLine("        AND a.CheckDate BETWEEN @DateBegin AND @DateEnd");
            strBuilder.AppendLine(bizWhere);
            strBuilder.AppendLine(reCallWhere);

            if (!usingPt)
            {
                strBuilder.AppendLine("        AND EXISTS (SELECT 1 FROM " + rightTableName + " WHERE (Customer_ID = a.Customer_ID OR Customer_ID = '全部') AND UserNo = @UserNo)");
            }

            strBuilder.AppendLine("GROUP BY a.CheckDate, a.CheckID, a.Manual_ID, c.ReCallUser, r.UserName,");
            strBuilder.AppendLine("        c.ReCallDate, c.ReCallResult, a.Remark, a.Vip_card, v.Name, v.MobileTel");
            strBuilder.AppendLine();


            // The rows of both sources are returned by this SELECT. p_DropTable then removes the
            // temp table within the same batch.
            strBuilder.AppendLine("SELECT * FROM " + tableName);
            strBuilder.AppendLine("EXEC p_DropTable " + tableName);

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();

            cs.CommandText = strBuilder.ToString();
            cs.Parameters = parameters;
            cs.CommandType = CommandType.Text;

            return dataAccess.ExecuteQueryDataSet(cs);
        }

        [Obsolete("请使用Torvoza.Fgs.DAL.CheckReCall.dll中的CheckReCall.Save")]
        public static void Save(string checkID, string reCallDate, string reCallResult, string reCallUser)
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Length = 0;
            // Deleting and then inserting in one batch replaces any existing rows for the CheckID
            // with exactly one new row.
            strBuilder.AppendLine("DELETE FROM CheckReCall WHERE CheckID = @CheckID");
            strBuilder.AppendLine("INSERT INTO CheckReCall");
            strBuilder.AppendLine("(CheckID, ReCallDate, ReCallUser, ReCallResult)");
            strBuilder.AppendLine("VALUES (@CheckID, @ReCallDate, @ReCallUser, @ReCallResult)");
            DataAccess dataAccess = new DataAccess();

            bool usingPt = ConfigurationManager.AppSettings.Get("UsingPtDatabase") == "true";

            if (usingPt)
            {
                dataAccess.ConnectionString = CommonService.GetPtConnectionString(DatabaseService.GetConfigFileText());
            }


            IDataParameter[] parameters = new IDataParameter[4];
            parameters[0] = dataAccess.AddParameter("@CheckID", DataAccess.DataType.VarChar);
            parameters[0].Value = checkID;

            parameters[1] = dataAccess.AddParameter("@ReCallDate", DataAccess.DataType.SmallDateTime);
            parameters[1].Value = reCallDate;

            parameters[2] = dataAccess.AddParameter("@ReCallResult", DataAccess.DataType.VarChar);
            parameters[2].Value = reCallResult;

            parameters[3] = dataAccess.AddParameter("@ReCallUser", DataAccess.DataType.VarChar);
            parameters[3].Value = reCallUser;

            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();

            cs.CommandText = strBuilder.ToString();
            cs.Parameters = parameters;
            cs.CommandType = CommandType.Text;

            dataAccess.ExecuteNonQuery(cs);
        }
    }
}
