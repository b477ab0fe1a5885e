/*
 * Keeps a ClientInfo table of application clients and checks clients against it. Register writes a
 * client row whose Enabled value comes from the AutoPostClient option. VerifyClient checks for an
 * enabled row and stamps that client's last login time. ExistEnabledClient makes the same check
 * without writing anything. Each method opens its own DataAccess and binds its values as named
 * parameters, so the three share no state and can be called in any order.
 */
using System.Data;
using System.Text;
using Dorvitec.DB;

namespace LorsaTix
{
    /// <summary>
    /// 客户端配置管理
    /// </summary>
    public class RegisterClient
    {
        /// <summary>
        /// 注册或更新客户端记录
        /// </summary>
        /// <param name="appID">应用程序标识</param>
        /// <param name="clientID">客户端标识，请将数据库以及SQL服务器的名称一起传入</param>
        /// <param name="clientName">客户端名字</param>
        /// <param name="computerName">计算机名字</param>
        /// <param name="description">备注说明(例如： SQL服务器—数据库名称 专卖店名称)</param>
        public static void Register(string appID, string clientID, string clientName, string computerName, string description)
        {
            // The option counts as on only when at least one Options row named AutoPostClient has
            // DATA exactly '1'. The double cast assumes the scalar comes back as a boxed int,
            // which COUNT gives.
            DataAccess DA = new DataAccess();
            //判断配置中心设置是否允许自动认证
            bool allow = (int)(object)DA.ExecuteScalar("SELECT COUNT(0) FROM Options WHERE Name='AutoPostClient' AND DATA='1'") >= 1;

            StringBuilder strSql = new StringBuilder();
            // The whole block runs only when no enabled row exists for this AppID and ClientID, so
            // an enabled client keeps its stored name, computer and description. Any disabled row
            // for the pair is deleted first, so the insert never leaves two rows for it.
            strSql.AppendLine("IF NOT EXISTS(SELECT * FROM ClientInfo WHERE AppID=@AppID AND ClientID=@ClientID AND Enabled=1)");
            strSql.AppendLine("BEGIN");
            strSql.AppendLine("     DELETE FROM ClientInfo WHERE AppID=@AppID AND ClientID=@ClientID");
            strSql.AppendLine("     INSERT INTO ClientInfo (AppID,ClientID,ClientName,Description,ComputerName,Enabled)");
            strSql.AppendLine("         VALUES(@AppID,@ClientID,@ClientName,@Description,@ComputerName,@Enabled)");
            strSql.AppendLine("END");
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = strSql.ToString(),
                CommandType = CommandType.Text
            };
            cs.Parameters = new IDataParameter[6];
            cs.Parameters[0] = DA.AddParameter("@AppID", DataAccess.DataType.VARCHAR);
            cs.Parameters[0].Value = appID;
            cs.Parameters[1] = DA.AddParameter("@ClientID", DataAccess.DataType.VARCHAR);
            cs.Parameters[1].Value = clientID;
            cs.Parameters[2] = DA.AddParameter("@ClientName", DataAccess.DataType.VARCHAR);
            cs.Parameters[2].Value = clientName;
            cs.Parameters[3] = DA.AddParameter("@ComputerName", DataAccess.DataType.VARCHAR);
            cs.Parameters[3].Value = computerName;
            cs.Parameters[4] = DA.AddParameter("@Description", DataAccess.DataType.VARCHAR);
            cs.Parameters[4].Value = description;
            cs.Parameters[5] = DA.AddParameter("@Enabled", DataAccess.DataType.INT);
            // With the option off, a new client is stored with Enabled 0, and VerifyClient refuses
            // it until Enabled becomes 1.
            cs.Parameters[5].Value = allow ? 1 : 0;
            DA.ExecuteNonQuery(cs);
        }

        /// <summary>
        /// 认证访问客户端
        /// </summary>
        /// <param name="appID">应用程序标识</param>
        /// <param name="clientID">客户端标识</param>
        /// <returns></returns>
        public static bool VerifyClient(string appID, string clientID)
        {
            DataAccess DA = new DataAccess();
            StringBuilder strSql = new StringBuilder();
            // Only rows with Enabled=1 are counted, so a registered but disabled client fails the
            // check.
            strSql.AppendLine("SELECT COUNT(0) FROM ClientInfo WHERE AppID=@AppID AND ClientID=@ClientID AND Enabled=1");
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = strSql.ToString(),
                CommandType = CommandType.Text
            };
            cs.Parameters = new IDataParameter[3];
            cs.Parameters[0] = DA.AddParameter("@AppID", DataAccess.DataType.VARCHAR);
            cs.Parameters[0].Value = appID;
            cs.Parameters[1] = DA.AddParameter("@ClientID", DataAccess.DataType.VARCHAR);
            cs.Parameters[1].Value = clientID;
            cs.Parameters[2] = DA.AddParameter("@Row", DataAccess.DataType.INT);
            cs.Parameters[2].Value = 0;
            //是否存在可用的帐户
            bool success = (int)(object)DA.ExecuteScalar(cs) >= 1;
            // The login time is written only for a client that passed the check, and it uses the
            // database server's clock through GETDATE.
            if (success)
            {
                //更新最后登录时间
                strSql.Length = 0;
                strSql.AppendLine("UPDATE ClientInfo SET LastLoginDate=GETDATE()");
                strSql.AppendLine("WHERE AppID=@AppID AND ClientID=@ClientID");
                DataAccess.CommandStruct CS = new DataAccess.CommandStruct()
                {
                    CommandText = strSql.ToString(),
                    CommandType = CommandType.Text
                };
                CS.Parameters = new IDataParameter[2];
                CS.Parameters[0] = DA.AddParameter("@AppID", DataAccess.DataType.VARCHAR);
                CS.Parameters[0].Value = appID;
                CS.Parameters[1] = DA.AddParameter("@ClientID", DataAccess.DataType.VARCHAR);
                CS.Parameters[1].Value = clientID;
                DA.ExecuteNonQuery(CS);
            }
            // Returns true when one or more enabled rows matched, whatever the update did.
            return success;
        }

        /// <summary>
        /// 是否已认证过
        /// </summary>
        /// <param name="appID">应用程序标识</param>
        /// <param name="clientID">客户端标识</param>
        /// <returns></returns>
        public static bool ExistEnabledClient(string appID, string clientID)
        {
            DataAccess DA = new DataAccess();
            StringBuilder strSql = new StringBuilder();
            // Runs the same enabled-row count as VerifyClient but leaves LastLoginDate alone, so
            // it can check a client without recording a login.
            strSql.AppendLine("SELECT COUNT(0) FROM ClientInfo WHERE AppID=@AppID AND ClientID=@ClientID AND Enabled=1");
            DataAccess.CommandStruct cs = new DataAccess.CommandStruct()
            {
                CommandText = strSql.ToString(),
                CommandType = CommandType.Text
            };
            cs.Parameters = new IDataParameter[2];
            cs.Parameters[0] = DA.AddParameter("@AppID", DataAccess.DataType.VARCHAR);
            cs.Parameters[0].Value = appID;
            cs.Parameters[1] = DA.AddParameter("@ClientID", DataAccess.DataType.VARCHAR);
            cs.Parameters[1].Value = clientID;
            //是否存在可用的帐户
            return (int)(object)DA.ExecuteScalar(cs) >= 1;
        }
    }
}
