/*
 * Sends text messages through a provider plug-in chosen at run time, and writes a row to Sms_Log
 * for sends made through the three-argument SendMessage. The provider ID, account and encoded
 * password come from sms\DorvitecSms.ini under the application base directory. The provider ID
 * selects a Sms_Provider row. Its AssemblyFile and ClassName name a DLL in the sms folder and a
 * type inside it, which is loaded once and cast to ISms. Each public send sets Account and
 * Password on that shared instance just before it sends. Only the three-argument SendMessage
 * catches send errors and logs.
 */
using System;
using System.Text;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using Dorvitec.Sms;
namespace Dorvitec
{
    /// <summary>
    /// 短信工具类
    /// 类名：SmsUtils
    /// </summary>
    public class SmsUtils
    {
        private static string _SmsPlugsIniFile = string.Empty;
        /// <summary>
        /// The provider table and plug-in instance are static and loaded once for each application
        /// domain, so editing SmsProviderID in the ini has no effect after first use. Account and
        /// password are read again on every send.
        /// </summary>
        private static DataTable _SmsTable;
        private static ISms _Sms;

        #region ini interop
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(
            string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
            string section, string key, string def, StringBuilder retVal,
            int size, string filePath);

        /// <summary>
        /// 读取INI文件内容
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static string GetProfileString(string section, string key,
            int size)
        {
            // The buffer capacity is the most characters the API may write, and every caller
            // passes 500. A missing key or file yields the empty default.
            StringBuilder buffer = new StringBuilder(size);

            GetPrivateProfileString(section, key, string.Empty, buffer, size, SmsPlugsIniFile);
            return buffer.ToString();
        }
        #endregion
        /// <summary>
        /// 短信平台表
        /// </summary>
        private static DataTable SmsTable
        {
            get
            {
                if (_SmsTable == null)
                {
                    DB.DataAccess da = new DB.DataAccess();
                    // SmsProviderID is an int and is formatted straight into the SQL; a missing or
                    // non-numeric ini value makes the query ask for ID=0.
                    string sql = string.Format("SELECT * FROM Sms_Provider WHERE ID={0}", SmsProviderID);
                    // A non-null table is cached even when it has no rows, so a provider missing
                    // at first use stays missing.
                    _SmsTable = da.ExecuteQueryDataTable(sql);
                }
                return _SmsTable;
            }
        }
        /// <summary>
        /// 配置文件绝对架构
        /// </summary>
        private static string SmsPlugsIniFile
        {
            get
            {
                if (string.IsNullOrEmpty(_SmsPlugsIniFile))
                    _SmsPlugsIniFile = AppDomain.CurrentDomain.BaseDirectory + "\\sms\\DorvitecSms.ini";
                return _SmsPlugsIniFile;
            }
        }
        /// <summary>
        /// 当前短信平台
        /// </summary>
        private static int SmsProviderID
        {
            get
            {
                int iSmsProviderID = 0;
                // TryParse sets the out value to 0 on failure.
                int.TryParse(GetProfileString("DorvitecSms", "SmsProviderID", 500), out iSmsProviderID);
                return iSmsProviderID;
            }
        }
        /// <summary>
        /// 短信平台账号
        /// </summary>
        private static string SmsAccount
        {
            get
            {
                return GetProfileString("DorvitecSms", "SmsAccount", 500);
            }        
        }
        /// <summary>
        /// 短信平台密码
        /// </summary>
        private static string SmsPassword
        {
            get
            {
                string encodePassword = GetProfileString("DorvitecSms", "SmsPassword", 500);
                // The ini holds the password encoded, and it is decoded on every read, so a
                // changed file takes effect at the next send.
                return Dorvitec.TCommons.TSecurity.Decode(encodePassword);
            }           
        }
        /// <summary>
        /// 当前短信平台对像
        /// </summary>
        private static ISms Sms
        {
            get
            {
                if (_Sms == null)
                {
                    // With no provider row this returns null and leaves _Sms unset, so the load is
                    // tried again on the next access; only the first row is used.
                    if (SmsTable == null || SmsTable.Rows.Count == 0) return null;
                    DataRow dr = SmsTable.Rows[0];
                    string dllPath = string.Format("{0}\\sms\\{1}",
                        AppDomain.CurrentDomain.BaseDirectory,
                        dr["AssemblyFile"]);//读取dll文件
                    string classPath = dr["ClassName"].ToString();//类名
                    // LoadFile needs an absolute path, which BaseDirectory supplies. The named
                    // type needs a public parameterless constructor for CreateInstance and must
                    // implement ISms for the cast.
                    Assembly ass = Assembly.LoadFile(dllPath);
                    Type typeSms = ass.GetType(classPath);
                    _Sms = (ISms)Activator.CreateInstance(typeSms);
                }
                return _Sms;
            }
        }

        /// <summary>
        /// 获取消费客户的电话,获得Vip不为空的手机号,如果手机号为空则取座机
        /// </summary>
        /// <param name="vip"></param>
        /// <returns></returns>
        private static string GetMobile(string vip)
        {
            DB.DataAccess da = new DB.DataAccess();
            IDataParameter[] pars = new IDataParameter[1];
            pars[0] = da.AddParameter("@p1", DB.DataAccess.DataType.String, 255);
            pars[0].Value = vip;
            DB.DataAccess.CommandStruct objCommand = new DB.DataAccess.CommandStruct();
            // The CASE uses MobileTel unless it is NULL or empty, and then falls back to
            // MobileTel2; TOP 1 keeps a single value.
            objCommand.CommandText = "SELECT TOP 1 CASE WHEN ISNULL(MobileTel,'')='' THEN MobileTel2 ELSE MobileTel END FROM CustomerVip WHERE Vip=@p1";
            objCommand.CommandType = CommandType.Text;
            objCommand.Parameters = pars;
            object o = da.ExecuteScalar(objCommand);
            // No matching row gives null and a NULL phone gives DBNull; both become the empty
            // string, which is then sent on as the number.
            if (o == DBNull.Value || o == null)
                return string.Empty;
            else
                return (string)o;
        }
        /// <summary>
        /// 发送消费客户的短信
        /// </summary>
        /// <param name="vip"></param>
        /// <param name="content"></param>
        [Obsolete("请使用Torvoza.Sms.dll中的SmsUtils.SendMessageByVip")]
        public static void SendMessageByVip(string vip, string content)
        {
            // The same instance serves every caller, so its credentials are set again before each
            // send.
            Sms.Account = SmsAccount;
            Sms.Password = SmsPassword;
            Sms.SendMessage(GetMobile(vip), content, "");
        }

        /// <summary>
        /// 装换成字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string ConvertToString(Object obj)
        {
            if (obj.Equals(DBNull.Value) || obj == null)
            {
                return string.Empty;
            }
            else
            {
                return Convert.ToString(obj);
            }
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="tel">电话</param>
        /// <param name="content">内容</param>
        /// <param name="dtLog">日志</param>
        /// <returns>succeed为成功,其它报错信息</returns>
        [Obsolete("请使用Torvoza.Sms.dll中的SmsUtils.SendMessage")]
        public static string SendMessage(string tel, string content, DataTable dtLog)
        {
            Sms.Account = SmsAccount;
            Sms.Password = SmsPassword;
            string succeed = string.Empty;
            // Only the send is guarded. Its exception becomes the returned message, and the
            // attempt is still logged.
            try
            {
                Sms.SendMessage(tel, content, "");
                succeed = "succeed";
            }
            catch (Exception ex)
            {
                succeed = ex.Message;
            }
            string user = string.Empty;//用户
            string vip = string.Empty;//会员ID
            string vipName = string.Empty;//会员姓名
            string smsType = string.Empty;//短信类型
            string customer_ID = string.Empty;//客户ID
            // dtLog is read as key/value rows: ID names the field and Data holds the value. Each
            // key is looked up by RowFilter and the first match is taken, and an absent key leaves
            // its field empty. A single row with ID='Vip' and Data='V001' sets only vip.
            if (dtLog != null)
            {
                DataView dv = new DataView(dtLog);

                dv.RowFilter = "ID='User'";
                if (dv.Count >= 1)
                {
                    user = ConvertToString(dv[0]["Data"]);
                }

                dv.RowFilter = "ID='Vip'";
                if (dv.Count >= 1)
                {
                    vip = ConvertToString(dv[0]["Data"]);
                }

                dv.RowFilter = "ID='VipName'";
                if (dv.Count >= 1)
                {
                    vipName = ConvertToString(dv[0]["Data"]);
                }

                dv.RowFilter = "ID='SmsType'";
                if (dv.Count >= 1)
                {
                    smsType = ConvertToString(dv[0]["Data"]);
                }

                dv.RowFilter = "ID='Customer_ID'";
                if (dv.Count >= 1)
                {
                    customer_ID = ConvertToString(dv[0]["Data"]);
                }
            }
            bool isSucceed = succeed == "succeed";
            StringBuilder logSql = new StringBuilder();
            logSql.AppendLine("INSERT INTO Sms_Log([Operator],[Tel],[Vip],[VipName],[MsgContent],[Succeed],[Status],[SmsType],[Account],[Customer_ID])");
            logSql.AppendLine("VALUES(@Operator,@Tel,@Vip,@VipName,@Msg,@Succeed,@Status,@SmsType,@Account,@Customer_ID)");
            DB.DataAccess logDa = new DB.DataAccess();
            DB.DataAccess.CommandStruct logCs = new DB.DataAccess.CommandStruct();
            logCs.CommandText = logSql.ToString();
            logCs.CommandType = CommandType.Text;
            IDataParameter[] logPars = new IDataParameter[10];
            logPars[0] = logDa.AddParameter("@Operator", DB.DataAccess.DataType.String);
            logPars[0].Value = user;
            logPars[1] = logDa.AddParameter("@Tel", DB.DataAccess.DataType.String);
            logPars[1].Value = tel;
            logPars[2] = logDa.AddParameter("@Vip", DB.DataAccess.DataType.String);
            logPars[2].Value = vip;
            logPars[3] = logDa.AddParameter("@VipName", DB.DataAccess.DataType.String);
            logPars[3].Value = vipName;
            logPars[4] = logDa.AddParameter("@Msg", DB.DataAccess.DataType.String);
            logPars[4].Value = content;
            logPars[5] = logDa.AddParameter("@Succeed", DB.DataAccess.DataType.Int);
            logPars[5].Value = isSucceed ? 1 : 0;
            logPars[6] = logDa.AddParameter("@Status", DB.DataAccess.DataType.String);
            // Status holds a fixed success text or the exception message, and Succeed stores the
            // same outcome as 1 or 0.
            logPars[6].Value = isSucceed ? "发送成功" : succeed;
            logPars[7] = logDa.AddParameter("@SmsType", DB.DataAccess.DataType.String);
            logPars[7].Value = smsType;
            logPars[8] = logDa.AddParameter("@Account", DB.DataAccess.DataType.String);
            // Account was assigned at the top of this method, so the log records the account used
            // for the send.
            logPars[8].Value = Sms.Account;
            logPars[9] = logDa.AddParameter("@Customer_ID", DB.DataAccess.DataType.String);
            logPars[9].Value = customer_ID;
            logCs.Parameters = logPars;
            // The insert is outside the try, so a logging error reaches the caller even after a
            // successful send.
            logDa.ExecuteNonQuery(logCs);
            return succeed;
        }
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="tel"></param>
        /// <param name="content"></param>
        [Obsolete("请使用Torvoza.Sms.dll中的SmsUtils.SendMessage")]
        public static void SendMessage(string tel, string content)
        {
            // Nothing is caught or logged here, so send errors go straight to the caller.
            Sms.Account = SmsAccount;
            Sms.Password = SmsPassword;
            Sms.SendMessage(tel, content, "");
        }
    }
}
