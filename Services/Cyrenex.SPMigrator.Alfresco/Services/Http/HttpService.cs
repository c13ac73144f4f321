using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Alfresco.Models;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Alfresco.Services.Http
{
    /// <summary>
    /// The repository's REST client. The ticket goes as HTTP Basic authorization (the ticket,
    /// base64-encoded, as Alfresco takes it); a reply other than success becomes a WebException
    /// naming the status, as the repository's other calls report their failures.
    /// </summary>
    public class HttpService : IHttpService, IDisposable
    {
        private readonly HttpClient _client = new HttpClient();

        public async Task<JObject> GetJsonAsync(string url, AlfrescoToken token)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                if (!string.IsNullOrEmpty(token?.AccessToken))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(token.AccessToken)));
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using (var response = await _client.SendAsync(request).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new WebException($"The remote server returned an error: ({(int)response.StatusCode}) {response.ReasonPhrase}. {url}", WebExceptionStatus.ProtocolError);
                    // Dates stay text, as the repository wrote them.
                    using (var reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(body)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })
                        return JObject.Load(reader);
                }
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
