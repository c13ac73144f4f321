using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Deployment;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.Deployment
{
    /// <summary>
    /// Reads the latest release from the update server ({server}/version) and offers it when its
    /// version is above the running program's (SKConstant.CurrentVersion). The server is the app
    /// setting "UpdateServerUrl", else VersionInfo.ServerUrl (the update server on this machine).
    /// An unreachable server or an unreadable reply is no update: the program starts as it is.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly Version currentVersion;

        public UpdateService()
            : this(SKConstant.CurrentVersion)
        {
            var serverUrl = ConfigurationManager.AppSettings["UpdateServerUrl"];
            if (!string.IsNullOrEmpty(serverUrl))
                VersionInfo.ServerUrl = serverUrl.TrimEnd('/');
        }

        public UpdateService(Version currentVersion)
        {
            this.currentVersion = currentVersion;
        }

        public async Task<VersionInfo> GetNewVersionAsync()
        {
            try
            {
                var reply = await httpClient.GetStringAsync(VersionInfo.ServerUrl + "/version").ConfigureAwait(false);
                var latest = JsonConvert.DeserializeObject<VersionInfo>(reply);
                if (latest == null || !Version.TryParse(latest.Version, out var latestVersion))
                    return null;
                return latestVersion > currentVersion ? latest : null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
