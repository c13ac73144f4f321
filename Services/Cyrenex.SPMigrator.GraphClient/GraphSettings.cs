using System.Configuration;

namespace Cyrenex.SPMigrator.GraphClient
{
    /// <summary>
    /// Where the Graph client sends its requests: the app setting "GraphBaseUrl" (the Graph address
    /// with its API version), else the Graph stand-in on this machine.
    /// </summary>
    public static class GraphSettings
    {
        private static string _baseUrl;

        public static string BaseUrl
        {
            get => _baseUrl ?? (_baseUrl = ConfigurationManager.AppSettings["GraphBaseUrl"] ?? "http://127.0.0.1:7800/v1.0");
            set => _baseUrl = value;
        }
    }
}
