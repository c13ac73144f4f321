using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Graph;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>
    /// The OAuth 2.0 sign-in of one app registration at the Microsoft identity platform
    /// (IdentitySettings.Authority): its sign-in page with the account's user name and password,
    /// the consent page, and the token endpoint that turns a code, a refresh token or a password
    /// into a MicrosoftConnection. Replies are read as they come (redirects are not followed), so a
    /// 302 Found hands back the code.
    /// </summary>
    public abstract class OAuth2
    {
        public const string GraphResource = "https://graph.microsoft.com";
        private const string SignInScopes = "offline_access openid profile";

        protected OAuth2(AuthenticationModule authenticationModule, MigrationModule? migrationModule = null)
        {
            AuthenticationModule = authenticationModule;
            MigrationModule = migrationModule;
        }

        public AuthenticationModule AuthenticationModule { get; }

        /// <summary>The module the sign-in is made for; the connections made carry it.</summary>
        public MigrationModule? MigrationModule { get; }

        public string ClientId => IdentitySettings.ClientId(AuthenticationModule);

        /// <summary>The permissions (resource/permission) the app asks the account to consent to.</summary>
        public virtual List<string> Scopes => new List<string>();

        /// <summary>What a sign-in without scopes asks for: every permission the app holds on Graph.</summary>
        protected virtual string DefaultScope => GraphResource + "/.default";

        /// <summary>
        /// The address of the sign-in page under tenantPath ("common/oauth2", "{tenant}/oauth2") for
        /// scope, sending the code to the native client address.
        /// </summary>
        public string GetAuthorizeUrl(string tenantPath, string scope)
        {
            return $"{IdentitySettings.Authority}/{tenantPath.Trim('/')}/v2.0/authorize?client_id={Uri.EscapeDataString(ClientId)}" +
                   $"&response_type=code&response_mode=query&redirect_uri={Uri.EscapeDataString(IdentitySettings.NativeClientRedirectUri)}" +
                   $"&scope={Uri.EscapeDataString(((string.IsNullOrEmpty(scope) ? DefaultScope : scope) + " " + SignInScopes).Trim())}";
        }

        /// <summary>
        /// Signs the account in on the sign-in page for scope (the app's default when null), asking
        /// for the consent page when isConsentRequired. A 302 Found carries the code; a 200 is the
        /// consent page. Wrong credentials or a refused sign-in throw.
        /// </summary>
        public SKPageResponse Login(string userName, string password, string scope, bool isConsentRequired)
        {
            return LoginAt("common/oauth2", userName, password, scope, isConsentRequired ? "consent" : null);
        }

        protected SKPageResponse LoginAt(string tenantPath, string userName, string password, string scope, string prompt)
        {
            string url = GetAuthorizeUrl(tenantPath, scope) + "&login_hint=" + Uri.EscapeDataString(userName ?? string.Empty) +
                         (prompt == null ? string.Empty : "&prompt=" + prompt);
            var page = Send("GET", url, null);
            if (page.StatusCode != HttpStatusCode.OK)
                throw new InvalidOperationException("The sign-in page could not be opened: " + ErrorOf(page));
            var form = ReadForm(page, out string action);
            form["login"] = userName;
            form["passwd"] = password;
            var response = Send("POST", action, form);
            ThrowOnError(response);
            return response;
        }

        /// <summary>Accepts the consent page and returns the authorization code the sign-in then sends.</summary>
        public static string Consent(SKPageResponse response)
        {
            var form = ReadForm(response, out string action);
            form["accept"] = "yes";
            var result = Send("POST", action, form);
            ThrowOnError(result);
            string code = result.StatusCode == HttpStatusCode.Found ? HttpUtility.ParseQueryString(new Uri(result.Headers["Location"]).Query).Get("code") : null;
            return code ?? throw new InvalidOperationException("The consent was not accepted: " + ErrorOf(result));
        }

        /// <summary>The permissions the consent page asks for.</summary>
        public static List<ADPermissionScope> GetScopes(SKPageResponse response)
        {
            return Regex.Matches(response?.Content ?? string.Empty, "<li class=\"scope\" data-scope=\"([^\"]*)\">([^<]*)</li>")
                .Cast<Match>()
                .Select(m => new ADPermissionScope { Value = HttpUtility.HtmlDecode(m.Groups[1].Value), Description = HttpUtility.HtmlDecode(m.Groups[2].Value) })
                .ToList();
        }

        /// <summary>
        /// An app-only token of the program's app for resource (the Office management API for the
        /// audit reports) in the tenant: it needs the tenant admin's consent.
        /// </summary>
        public static MicrosoftConnection GetAuditReportsToken(string resource, string tenantId)
        {
            var token = RequestToken(tenantId, AppOnlyForm(AuthenticationModule.ClientCredentials, resource.TrimEnd('/') + "/.default"));
            var connection = ToConnection(token, resource, AuthenticationModule.ClientCredentials, default(SKModels.MigrationModule));
            connection.TenantId = connection.TenantId ?? tenantId;
            return connection;
        }

        public Task<MicrosoftConnection> GetAuthContextAsync(AuthorizeParameters parameters, MigrationModule? migrationModule = null)
        {
            return Task.Run(() => GetAuthContext(parameters, migrationModule ?? MigrationModule ?? default(SKModels.MigrationModule)));
        }

        /// <summary>
        /// The sign-in the parameters allow: a code; else the refresh token (when useRefreshToken);
        /// else, or when the refresh token is refused, the user name and password (when usePassword).
        /// </summary>
        public MicrosoftConnection GetAuthContext(AuthorizeParameters parameters, MigrationModule migrationModule, bool usePassword = true, bool useRefreshToken = true)
        {
            string scope = ScopeOf(parameters);
            string resource = ResourceOf(scope);
            string tenant = string.IsNullOrEmpty(parameters.TenantId) ? "common" : parameters.TenantId;
            var form = new NameValueCollection { ["client_id"] = ClientId, ["scope"] = scope + " " + SignInScopes };
            JObject token = null;
            if (!string.IsNullOrEmpty(parameters.Code))
            {
                form["grant_type"] = "authorization_code";
                form["code"] = parameters.Code;
                form["redirect_uri"] = IdentitySettings.NativeClientRedirectUri;
                token = RequestToken(tenant, form);
            }
            else
            {
                bool canUsePassword = usePassword && !string.IsNullOrEmpty(parameters.UserName) && !string.IsNullOrEmpty(parameters.Password);
                if (useRefreshToken && !string.IsNullOrEmpty(parameters.RefreshToken))
                {
                    form["grant_type"] = "refresh_token";
                    form["refresh_token"] = parameters.RefreshToken;
                    try { token = RequestToken(tenant, form); }
                    catch (OAuth2Exception) when (canUsePassword) { form.Remove("refresh_token"); }
                }
                if (token == null)
                {
                    if (!canUsePassword)
                        throw new InvalidOperationException("No code, refresh token or password to sign in with.");
                    form["grant_type"] = "password";
                    form["username"] = parameters.UserName;
                    form["password"] = parameters.Password;
                    token = RequestToken(tenant, form);
                }
            }
            var connection = ToConnection(token, resource, AuthenticationModule, migrationModule);
            if (string.IsNullOrEmpty(connection.DisplayableId))
                connection.DisplayableId = parameters.UserName;
            if (!string.IsNullOrEmpty(parameters.Password))
                connection.Password = parameters.Password;
            return connection;
        }

        private string ScopeOf(AuthorizeParameters parameters)
        {
            if (parameters.Scopes != null && parameters.Scopes.Count > 0)
                return string.Join(" ", parameters.Scopes);
            return string.IsNullOrEmpty(parameters.Resource) ? DefaultScope : parameters.Resource.TrimEnd('/') + "/.default";
        }

        /// <summary>The resource of the first scope ("https://graph.microsoft.com/User.Read" is Graph's).</summary>
        private static string ResourceOf(string scope)
        {
            string first = scope.Split(' ').FirstOrDefault(s => s.Contains("/")) ?? DefaultGraph;
            return first.Substring(0, first.LastIndexOf('/'));
        }

        private const string DefaultGraph = GraphResource + "/.default";

        protected static NameValueCollection AppOnlyForm(AuthenticationModule module, string scope)
        {
            var form = new NameValueCollection { ["grant_type"] = "client_credentials", ["client_id"] = IdentitySettings.ClientId(module), ["scope"] = scope };
            string secret = IdentitySettings.ClientSecret(module);
            if (!string.IsNullOrEmpty(secret))
                form["client_secret"] = secret;
            return form;
        }

        /// <summary>Posts a token request to the tenant's token endpoint; an error reply throws OAuth2Exception.</summary>
        protected static JObject RequestToken(string tenant, NameValueCollection form)
        {
            var response = Send("POST", $"{IdentitySettings.Authority}/{tenant}/oauth2/v2.0/token", form);
            JObject json;
            try { json = JObject.Parse(response.Content ?? "{}"); }
            catch (Newtonsoft.Json.JsonException) { json = new JObject(); }
            if (response.StatusCode != HttpStatusCode.OK || json["access_token"] == null)
                throw new OAuth2Exception((string)json["error"] ?? response.StatusCode.ToString(), (string)json["error_description"] ?? response.Content);
            return json;
        }

        /// <summary>A Microsoft connection from a token reply: its tokens, expiry and granted scopes, and the account and tenant its id token (or access token) names.</summary>
        protected static MicrosoftConnection ToConnection(JObject token, string resource, AuthenticationModule authenticationModule, MigrationModule migrationModule)
        {
            var claims = ReadClaims((string)token["id_token"] ?? (string)token["access_token"]);
            return new MicrosoftConnection
            {
                Id = Guid.NewGuid().ToString(),
                PrivateAccessToken = (string)token["access_token"],
                PrivateRefreshToken = (string)token["refresh_token"],
                Expire = DateTime.Now.AddSeconds((double?)token["expires_in"] ?? 3600),
                Scopes = ((string)token["scope"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                Resource = resource,
                TenantId = (string)claims["tid"],
                UniqueId = (string)claims["oid"],
                DisplayableId = (string)claims["preferred_username"] ?? (string)claims["upn"],
                DisplayName = (string)claims["name"],
                AuthenticationType = AuthenticationType.OAuth2,
                AuthenticationModule = authenticationModule,
                MigrationModule = migrationModule,
                ConnectedDate = DateTime.Now
            };
        }

        /// <summary>The claims of a JWT (its middle part); an empty set for anything else.</summary>
        public static JObject ReadClaims(string token)
        {
            var parts = (token ?? string.Empty).Split('.');
            if (parts.Length < 2)
                return new JObject();
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            try { return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload))); }
            catch (Exception ex) when (ex is FormatException || ex is Newtonsoft.Json.JsonException) { return new JObject(); }
        }

        private static void ThrowOnError(SKPageResponse response)
        {
            if (response.StatusCode == HttpStatusCode.Found)
            {
                var query = HttpUtility.ParseQueryString(new Uri(response.Headers["Location"]).Query);
                if (query.Get("error") != null)
                    throw new OAuth2Exception(query.Get("error"), query.Get("error_description"));
            }
            else if (response.StatusCode != HttpStatusCode.OK)
                throw new OAuth2Exception(response.StatusCode.ToString(), ErrorOf(response));
        }

        /// <summary>The error text of a page (its "error" paragraph), else the page itself.</summary>
        private static string ErrorOf(SKPageResponse page)
        {
            var match = Regex.Match(page.Content ?? string.Empty, "<p class=\"error\">([^<]*)</p>");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : page.Content;
        }

        /// <summary>The form of a page: its hidden fields and the absolute address it posts to.</summary>
        private static NameValueCollection ReadForm(SKPageResponse page, out string action)
        {
            string html = page?.Content ?? string.Empty;
            var formMatch = Regex.Match(html, "<form [^>]*action=\"([^\"]*)\"");
            if (!formMatch.Success)
                throw new InvalidOperationException("The page holds no form to send.");
            action = new Uri(page.ResponseUri, HttpUtility.HtmlDecode(formMatch.Groups[1].Value)).AbsoluteUri;
            var form = new NameValueCollection();
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\""))
                form[HttpUtility.HtmlDecode(m.Groups[1].Value)] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            return form;
        }

        private static SKPageResponse Send(string method, string url, NameValueCollection form)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.AllowAutoRedirect = false;
            if (form != null)
            {
                var body = Encoding.UTF8.GetBytes(string.Join("&", form.AllKeys.Where(k => form[k] != null).Select(k => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(form[k]))));
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse error) { response = error; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
            {
                return new SKPageResponse
                {
                    StatusCode = response.StatusCode,
                    Headers = response.Headers,
                    Content = reader.ReadToEnd(),
                    ResponseUri = new Uri(url)
                };
            }
        }
    }
}
