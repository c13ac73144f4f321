using System.Configuration;

namespace Cyrenex.SPMigrator.Slack
{
    /// <summary>
    /// Where the Slack client sends its Web API calls: the app setting "SlackApiBaseUrl", else the
    /// Slack stand-in on this machine.
    /// </summary>
    public static class SlackSettings
    {
        private static string _baseUrl;

        public static string BaseUrl
        {
            get => _baseUrl ?? (_baseUrl = ConfigurationManager.AppSettings["SlackApiBaseUrl"] ?? "http://127.0.0.1:7900/api");
            set => _baseUrl = value;
        }
    }
}
