using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Helper.Cloud
{
    /// <summary>
    /// What the cloud import screens share around a sign-in: the authorization code a sign-in page
    /// sent the browser back with, and reading a REST address with the token it gave.
    /// </summary>
    public class CloudHelperMethods : IDisposable
    {
        /// <summary>How often a throttled (429) or failing (5xx) call is tried again.</summary>
        private const int MaxRetries = 3;

        public MigrationConfigPackage MigrationConfig { get; set; }

        /// <summary>The "code" of a redirect address (…?code=abc&amp;state=…); empty when it has none.</summary>
        public string GetAuthCode(Uri uri)
        {
            if (uri == null)
                return string.Empty;
            return HttpUtility.ParseQueryString(uri.Query)["code"] ?? string.Empty;
        }

        /// <summary>
        /// The text of a GET of url with the token under scheme and the extra headers. A throttled or
        /// failing reply is tried again after a pause (retryCount is the tries made so far); any other
        /// error reply throws its WebException.
        /// </summary>
        public object GetData(string url, CloudToken token, HeaderScheme scheme, IDictionary<string, string> headers, int retryCount)
        {
            var allHeaders = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            allHeaders["Authorization"] = $"{scheme} {token?.AccessToken}";
            try
            {
                return Encoding.UTF8.GetString(CloudRequest.GetBytes("GET", url, null, allHeaders));
            }
            catch (WebException ex) when (retryCount < MaxRetries && IsTransient(ex))
            {
                MigrationConfig?.Logger?.LogInfoMessage($"GetData: {url} answered {(int?)(ex.Response as HttpWebResponse)?.StatusCode}; trying again.");
                Thread.Sleep(RetryDelay(ex, retryCount));
                return GetData(url, token, scheme, headers, retryCount + 1);
            }
        }

        private static bool IsTransient(WebException ex)
        {
            var status = (ex.Response as HttpWebResponse)?.StatusCode;
            return status == (HttpStatusCode)429 || (status.HasValue && (int)status.Value >= 500);
        }

        /// <summary>The pause the reply asks for (Retry-After seconds), else 1, 2, 4 ... seconds.</summary>
        private static TimeSpan RetryDelay(WebException ex, int retryCount)
        {
            string retryAfter = (ex.Response as HttpWebResponse)?.Headers["Retry-After"];
            if (int.TryParse(retryAfter, out int seconds) && seconds >= 0)
                return TimeSpan.FromSeconds(Math.Min(seconds, 60));
            return TimeSpan.FromSeconds(Math.Pow(2, retryCount));
        }

        public void Dispose()
        {
        }
    }
}
