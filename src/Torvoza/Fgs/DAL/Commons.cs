/*
 * Reads one per-user flag from [Right] with a parameterized query on a DataAccess that opens and
 * closes its own connection.
 */
using System;
using System.Data;
using Dorvitec.DB;

namespace Torvoza.Fgs.DAL
{
    public static class Commons
    {
        /// <summary>
        /// 判断指定用户是否允许更新单据日期: the user's AllowUpdateBillDate flag in [Right]; a missing user is not allowed.
        /// </summary>
        /// <param name="userNo">用户编号</param>
        public static bool IsAllowUpdateBillDate(string userNo)
        {
            DataAccess dao = new DataAccess();
            // Declared without new, so all three fields must be assigned before use.
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "SELECT AllowUpdateBillDate FROM [Right] WHERE UserNo=@UserNo";
            cmdstru.CommandType = CommandType.Text;
            IDataParameter[] parameters = new IDataParameter[1];
            // DataType.String maps to NVarChar, so the user number is sent as Unicode text.
            parameters[0] = dao.AddParameter("@UserNo", DataAccess.DataType.String);
            parameters[0].Value = userNo;
            cmdstru.Parameters = parameters;
            return Torvoza.Core.ConvertService.ConvertToBool(dao.ExecuteScalar(cmdstru));
        }
    }
}
