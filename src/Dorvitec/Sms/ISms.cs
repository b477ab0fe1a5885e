namespace Dorvitec.Sms
{
    /// <summary>
    /// 短信平台接口: what an SMS gateway plug-in implements. SmsUtils loads the plug-in named in its ini file from
    /// the sms folder and sends through it.
    /// </summary>
    public interface ISms
    {
        string Account { get; set; }
        string Password { get; set; }
        void SendMessage(string mobile, string content, string extra);
    }
}
