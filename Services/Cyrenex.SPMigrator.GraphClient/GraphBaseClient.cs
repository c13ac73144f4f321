/*
 * Sends JSON requests to Microsoft Graph with the connection's bearer token. SendAsync is the path
 * every request takes: it checks the run's cancellation, builds the address, sends, and turns a
 * failed reply into GraphRequestException. GetCollectionAsync gathers a paged collection by
 * calling SendAsync until no next link is left. GetCurrentUser and GetRootsiteurl build on these.
 * The one HttpClient is shared by all calls and disposed with the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Teams;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.GraphClient
{
    /// <summary>
    /// Calls Microsoft Graph (v1.0 REST, at GraphSettings.BaseUrl) as the signed-in account of a
    /// Microsoft connection, sending its access token. A reply that is not a success throws
    /// GraphRequestException with Graph's error code.
    /// </summary>
    public class GraphBaseClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public GraphBaseClient(MicrosoftConnection microsoftConnection, CyrenexBaseConfig cyrenexBaseConfig)
        {
            MicrosoftConnection = microsoftConnection ?? throw new ArgumentNullException(nameof(microsoftConnection));
            Config = cyrenexBaseConfig;
            // The trailing slash is trimmed so that joining with "/" in SendAsync gives exactly
            // one slash, e.g. a base of ".../v1.0/" and "me" give ".../v1.0/me".
            _baseUrl = GraphSettings.BaseUrl.TrimEnd('/');
            _http = new HttpClient();
            // The token is read once, here; a token set on the connection later is not sent. A
            // null token sends an empty Bearer value.
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", microsoftConnection.PrivateAccessToken ?? string.Empty);
        }

        public MicrosoftConnection MicrosoftConnection { get; }
        public CyrenexBaseConfig Config { get; }

        /// <summary>The signed-in user, with the tenant id of its organization.</summary>
        public async Task<SKTeamsUser> GetCurrentUser()
        {
            var me = await SendAsync(HttpMethod.Get, "me");
            var user = ToUser(me);
            // With no organization returned, TenantId is left null.
            var organization = (await GetCollectionAsync("organization")).FirstOrDefault();
            user.TenantId = (string)organization?["id"];
            return user;
        }

        /// <summary>The address of the tenant's root SharePoint site.</summary>
        public async Task<string> GetRootsiteurl()
        {
            return (string)(await SendAsync(HttpMethod.Get, "sites/root"))["webUrl"];
        }

        /// <summary>Every page of a collection (following @odata.nextLink).</summary>
        public async Task<List<JObject>> GetCollectionAsync(string relativeUrl)
        {
            var items = new List<JObject>();
            string next = relativeUrl;
            // The loop ends at the first page without "@odata.nextLink"; a page without "value"
            // adds nothing.
            while (next != null)
            {
                var page = await SendAsync(HttpMethod.Get, next);
                items.AddRange(page["value"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>());
                // Next links are absolute addresses, which SendAsync uses unchanged.
                next = (string)page["@odata.nextLink"];
            }
            return items;
        }

        public Task<JObject> GetAsync(string relativeUrl) => SendAsync(HttpMethod.Get, relativeUrl);

        public Task<JObject> PostAsync(string relativeUrl, JObject body) => SendAsync(HttpMethod.Post, relativeUrl, body);

        public Task<JObject> PutAsync(string relativeUrl, JObject body) => SendAsync(HttpMethod.Put, relativeUrl, body);

        /// <summary>Sends one request; relativeUrl is below the base address, or absolute (a next link).</summary>
        public async Task<JObject> SendAsync(HttpMethod method, string relativeUrl, JObject body = null)
        {
            // Checked before each request, so a cancelled run also stops between pages of a
            // collection.
            Config?.CancellationToken.ThrowIfCancellationRequested();
            // Any address starting with "http" (so also "https") is taken as absolute. For
            // example, "/me" becomes the base address plus "/me".
            string url = relativeUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? relativeUrl : _baseUrl + "/" + relativeUrl.TrimStart('/');
            using (var request = new HttpRequestMessage(method, url))
            {
                if (body != null)
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                using (var response = await _http.SendAsync(request))
                {
                    string text = response.Content == null ? null : await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        JObject error = null;
                        // A body that is empty, is not JSON, or has no "error" object falls back
                        // below to the status name as code and the raw text as message.
                        try { error = string.IsNullOrEmpty(text) ? null : JObject.Parse(text)["error"] as JObject; } catch (Newtonsoft.Json.JsonException) { }
                        throw new GraphRequestException(response.StatusCode, (string)error?["code"] ?? response.StatusCode.ToString(), (string)error?["message"] ?? text);
                    }
                    // A success with an empty body gives an empty JObject, so callers can index
                    // the result without a null check.
                    return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                }
            }
        }

        /// <summary>
        /// A field missing from the JSON becomes null.
        /// </summary>
        public static SKTeamsUser ToUser(JObject user) => new SKTeamsUser
        {
            Id = (string)user["id"],
            DisplayName = (string)user["displayName"],
            UserPrincipalName = (string)user["userPrincipalName"],
            Mail = (string)user["mail"]
        };

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
