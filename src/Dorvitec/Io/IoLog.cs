using System;
using System.Configuration;
using System.IO;

namespace Dorvitec.Io
{
    /// <summary>
    /// 日志开关: read from the caller's appSettings (IoLogFile, IoLogDB, IoLogBusinessMethod); off when unset.
    /// </summary>
    public static class GlobalResource
    {
        public static string IoLogFile { get; set; } = ConfigurationManager.AppSettings["IoLogFile"];
        public static bool IoLogDB { get; set; } = IsOn("IoLogDB");
        public static bool IoLogBusinessMethod { get; set; } = IsOn("IoLogBusinessMethod");

        private static bool IsOn(string key)
        {
            bool on;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out on) && on;
        }
    }

    /// <summary>
    /// 日志: appends one dated line to the log file.
    /// </summary>
    public static class IoLog
    {
        private static readonly object sync = new object();

        public static void WriteLog(string logFile, string source, string message)
        {
            if (string.IsNullOrEmpty(logFile)) return;
            lock (sync)
            {
                File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, source, message, Environment.NewLine));
            }
        }
    }
}
