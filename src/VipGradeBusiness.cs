/*
 * Reads member grade data from the database through DataAccess. A stored procedure returns the
 * full grade list as VipGrade objects. Parameterized SQL text looks up one member's grade,
 * discount and check cycle. Each method creates its own DataAccess and CommandStruct, sets the
 * command text, type and parameters, then runs it, so no state is shared between calls.
 */
using System;
using System.Data;
using System.Text;

using Dorvitec.DB;
using LorsaTix.Base;
using Io = Dorvitec.Io;
namespace LorsaTix
{
    /// <summary>
    /// 会员等级管理
    /// </summary>
    public class VipGradeBusiness
    {
        /// <summary>
        /// 得到会员等级信息
        /// </summary>
        /// <returns></returns>
        public VipGrade[] GetVipGradeList()
        {
            // Starting with an empty array means a query with no rows returns a zero-length array,
            // not null.
            VipGrade[] vips = new VipGrade[0];

            DataAccess da = new DataAccess();
            IDataParameter[] ps = new IDataParameter[0];
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct();
            cs.CommandText = "pn_GetVipGradeList";
            cs.CommandType = CommandType.StoredProcedure;
            cs.Parameters = ps;
            if (Io.GlobalResource.IoLogDB) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(), "执行存储过程pn_GetVipGradeList()。");

            DataTable dt = da.ExecuteQueryDataTable(cs);
            if (dt.Rows.Count >= 1)
            {
                vips = new VipGrade[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    vips[i] = new VipGrade();
                    // A null VipGradeSn, discount or step column leaves that property at the
                    // object's default. A non-null value is parsed from its string form.
                    if (dt.Rows[i]["VipGradeSn"] != DBNull.Value) vips[i].VipGradeSn = int.Parse(dt.Rows[i]["VipGradeSn"].ToString());
                    // The grade name is read without a DBNull check, so a null column becomes an
                    // empty string.
                    vips[i].VipGradeName = dt.Rows[i]["vipGrade"].ToString();
                    if (dt.Rows[i]["discount"] != DBNull.Value) vips[i].Discount = decimal.Parse(dt.Rows[i]["discount"].ToString());
                    if (dt.Rows[i]["step"] != DBNull.Value) vips[i].Step = int.Parse(dt.Rows[i]["step"].ToString());
                }
            }
            if (Io.GlobalResource.IoLogBusinessMethod) Io.IoLog.WriteLog(Io.GlobalResource.IoLogFile, ToString(), "成功执行GetVipGradeListByUser()。");

            return vips;
        }




        public static int GetVipCheckCycle(string vip)
        {
            int value = 0;
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Length = 0;

            // ISNULL makes a member whose grade has no matching VipGrade row report 0.
            sqlQuery.AppendLine("SELECT  ISNULL(b.CheckCycle, 0) AS CheckCycle");
            sqlQuery.AppendLine("FROM    customervip a");
            sqlQuery.AppendLine("        LEFT JOIN VipGrade b ON a.VipGrade = b.VipGrade");
            sqlQuery.AppendLine("WHERE   a.VIP = @vip");

            DataAccess da = new DataAccess();
            IDataParameter[] ps = new IDataParameter[1];
            ps[0] = da.AddParameter("@vip", DataAccess.DataType.String);
            ps[0].Value = vip;
            
            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = sqlQuery.ToString();
            cs.Parameters = ps;
            cs.CommandType = CommandType.Text;

            object objValue = da.ExecuteScalar(cs);
            // If no row comes back or the value is null, value stays 0.
            if (objValue != null && objValue != DBNull.Value)
            {
                value = Convert.ToInt32(objValue);
            }

            return value;
        }


        public string GetLowestVipGrade()
        {
            DataAccess da = new DataAccess();
            // The descending order puts the grade with the largest VipGradeSN first, and only that
            // first value is returned.
            return Common.ToString(da.ExecuteScalar("SELECT VipGrade FROM dbo.VipGrade ORDER BY VipGradeSN DESC"));
        }


        /// <summary>
        /// 通过会员编号得到会员的等级和折扣
        /// </summary>
        /// <param name="vip"></param>
        /// <returns></returns>
        public DataTable GetVipGradeInfoByVip(string vip)
        {
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.AppendLine("");
            // Because of the LEFT JOIN, a member whose grade has no VipGrade row still appears.
            // VipGrade and Discount are then DBNull, while NotAllowExchange and CheckCycle fall
            // back to 0, so callers must check those two columns for DBNull.
            sqlQuery.AppendLine("SELECT  a.vip, b.VipGrade, b.Discount,");
            sqlQuery.AppendLine("        ISNULL(b.NotAllowExchange, 0) AS NotAllowExchange,");
            sqlQuery.AppendLine("        ISNULL(b.CheckCycle, 0) AS CheckCycle");
            sqlQuery.AppendLine("FROM    CustomerVIP a");
            sqlQuery.AppendLine("        LEFT JOIN VipGrade b ON a.VipGrade = b.VipGrade");
            sqlQuery.AppendLine("WHERE   a.VIP = @VIP");

            DataAccess da = new DataAccess();
            IDataParameter[] ps = new IDataParameter[1];
            ps[0] = da.AddParameter("@VIP", DataAccess.DataType.String);
            ps[0].Value = vip;

            DataAccess.CommandStruct cs;
            cs = new DataAccess.CommandStruct();
            cs.CommandText = sqlQuery.ToString();
            cs.CommandType = CommandType.Text;
            cs.Parameters = ps;

            // The table holds one row per matching CustomerVIP record and is empty when the member
            // number is not found.
            DataTable dt = da.ExecuteQueryDataTable(cs);
            return dt;
        }


    }
}
