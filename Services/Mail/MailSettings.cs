using System.Configuration;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>
    /// The mail server the program's mails go through: the app settings "SmtpHost" and "SmtpPort",
    /// else a mail server on this machine (the real one is not rebuilt).
    /// </summary>
    public static class MailSettings
    {
        private static string host;
        private static int? port;

        public static string Host
        {
            get => host ?? (host = ConfigurationManager.AppSettings["SmtpHost"] ?? "127.0.0.1");
            set => host = value;
        }

        public static int Port
        {
            get => port ?? (port = int.TryParse(ConfigurationManager.AppSettings["SmtpPort"], out var p) ? p : 25).Value;
            set => port = value;
        }
    }
}
