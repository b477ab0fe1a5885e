/*
 * Looks up a user's channel with one parameterized scalar query on a DataAccess that opens and
 * closes its own connection.
 */
using System;
using System.Data;
using Dorvitec.DB;

namespace LorsaTix
{
    public static class RightBusiness
    {
        /// <summary>
        /// 用户所属渠道: the ChannelID of the user's row in [Right]; "" when the user has none.
        /// </summary>
        public static string GetChannelByUserNo(string userNo)
        {
            DataAccess dao = new DataAccess();
            // Declared without new, so all three fields must be assigned before the struct is
            // used.
            DataAccess.CommandStruct cmdstru;
            cmdstru.CommandText = "SELECT ChannelID FROM [Right] WHERE UserNo=@UserNo";
            cmdstru.CommandType = CommandType.Text;
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = dao.AddParameter("@UserNo", DataAccess.DataType.AnsiString);
            parameters[0].Value = userNo;
            cmdstru.Parameters = parameters;
            return Common.ToString(dao.ExecuteScalar(cmdstru)).Trim();
        }
    }
}
