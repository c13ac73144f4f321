// Stand-in for the Microsoft identity platform (its OAuth 2.0 v2.0 endpoints). It is not Microsoft's
// sign-in: it listens on a base address on this machine (e.g. http://127.0.0.1:7820), holds accounts,
// app registrations (each with the permissions it requires), the consents given and the codes and
// tokens it issued, and answers:
//   GET  /{tenant}/oauth2/v2.0/authorize   the sign-in page (a form asking for login and passwd)
//   POST /{tenant}/oauth2/v2.0/authorize   the sign-in: 302 to redirect_uri?code=... when every
//                                          permission asked for is consented, else the consent page
//   POST /{tenant}/oauth2/v2.0/consent     accepting (or declining) the consent page: 302 to redirect_uri
//   POST /{tenant}/oauth2/v2.0/token       grants authorization_code, refresh_token, password, client_credentials
//   GET  /{tenant}/oauth2/v2.0/logout      the sign-out: the page saying the account is signed out (the sign-in
//                                          keeps no browser session, so nothing else ends; a post_logout_redirect_uri
//                                          is followed only when it is one the app registered, and this stand-in
//                                          keeps no registered addresses)
// Tokens are JWT-shaped (header.payload.signature, base64url) with an unsigned signature part; the
// payload carries aud, tid, oid, upn, name, scp (or roles for app-only tokens) and exp.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace IdentityHost
{
    public class IdentityServer
    {
        private static readonly string[] Reserved = { "openid", "profile", "offline_access", "email" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<IdentityAccount> _accounts = new List<IdentityAccount>();
        private readonly Dictionary<string, List<string>> _applications = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        // Delegated consents: "upn|clientId" -> permissions granted.
        private readonly Dictionary<string, HashSet<string>> _consents = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        // Admin consents: "tenantId|clientId".
        private readonly HashSet<string> _adminConsents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Grant> _codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _refreshTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _pendingConsents = new Dictionary<string, Grant>();

        public object SyncRoot { get; } = new object();
        public string BaseUrl { get; }
        /// <summary>How long an access token lasts (its exp and the expires_in answered).</summary>
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);
        /// <summary>Every request seen, as "METHOD path".</summary>
        public List<string> Requests { get; } = new List<string>();

        private IdentityServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            _listener.Prefixes.Add(new Uri(BaseUrl).GetLeftPart(UriPartial.Authority) + "/");
        }

        public static IdentityServer Start(string baseUrl)
        {
            var server = new IdentityServer(baseUrl);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Adds an account of a tenant (a new tenant id when none is given) and returns it.</summary>
        public IdentityAccount AddAccount(string userPrincipalName, string password, string displayName, string tenantId = null)
        {
            var account = new IdentityAccount
            {
                UserPrincipalName = userPrincipalName,
                Password = password,
                DisplayName = displayName,
                ObjectId = Guid.NewGuid().ToString(),
                TenantId = tenantId ?? Guid.NewGuid().ToString()
            };
            lock (SyncRoot) _accounts.Add(account);
            return account;
        }

        /// <summary>Registers an app (its client id) with the permissions (full URIs: resource/permission) it requires.</summary>
        public void AddApplication(string clientId, IEnumerable<string> requiredPermissions)
        {
            lock (SyncRoot) _applications[clientId] = requiredPermissions.ToList();
        }

        /// <summary>The permissions an account has consented to for an app.</summary>
        public List<string> ConsentedPermissions(string userPrincipalName, string clientId)
        {
            lock (SyncRoot)
                return _consents.TryGetValue(userPrincipalName + "|" + clientId, out var set) ? set.ToList() : new List<string>();
        }

        /// <summary>Revokes every token issued so far (as after a password change): refreshing fails.</summary>
        public void RevokeRefreshTokens()
        {
            lock (SyncRoot) _refreshTokens.Clear();
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { ReplyJson(ctx, 500, Error("server_error", ex.Message)); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            var request = ctx.Request;
            string[] seg = request.Url.AbsolutePath.Trim('/').Split('/');
            lock (SyncRoot) Requests.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
            // {tenant}/oauth2/v2.0/{endpoint}
            if (seg.Length != 4 || seg[1] != "oauth2" || seg[2] != "v2.0")
            {
                ReplyJson(ctx, 404, Error("invalid_request", "AADSTS90002: unknown endpoint " + request.Url.AbsolutePath));
                return;
            }
            string tenant = seg[0];
            NameValueCollection form = request.HttpMethod == "POST" ? ReadForm(request) : request.QueryString;
            lock (SyncRoot)
            {
                switch (request.HttpMethod + " " + seg[3])
                {
                    case "GET authorize": SignInPage(ctx, tenant, form, null); return;
                    case "POST authorize": SignIn(ctx, tenant, form); return;
                    case "POST consent": Consent(ctx, form); return;
                    case "POST token": Token(ctx, tenant, form); return;
                    case "GET logout": ReplyHtml(ctx, 200, Page("Sign out", "<p>You signed out of your account. It's a good idea to close all browser windows.</p>")); return;
                }
            }
            ReplyJson(ctx, 405, Error("invalid_request", "Method not allowed."));
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
        }

        private void SignInPage(HttpListenerContext ctx, string tenant, NameValueCollection query, string error)
        {
            if (!_applications.ContainsKey(query["client_id"] ?? string.Empty))
            {
                ReplyHtml(ctx, 400, Page("Sign in", "<p class=\"error\">AADSTS700016: Application with identifier '" + Html(query["client_id"]) + "' was not found.</p>"));
                return;
            }
            var body = new StringBuilder();
            if (error != null) body.Append("<p class=\"error\">").Append(Html(error)).Append("</p>");
            body.Append("<form method=\"post\" action=\"").Append(Html($"/{tenant}/oauth2/v2.0/authorize")).Append("\">");
            foreach (string key in query.AllKeys.Where(k => k != null && k != "login" && k != "passwd"))
                body.Append(Hidden(key, query[key]));
            body.Append("<input type=\"text\" name=\"login\" value=\"").Append(Html(query["login_hint"])).Append("\" />");
            body.Append("<input type=\"password\" name=\"passwd\" value=\"\" />");
            body.Append("<input type=\"submit\" value=\"Sign in\" /></form>");
            ReplyHtml(ctx, error == null ? 200 : 401, Page("Sign in to your account", body.ToString()));
        }

        private void SignIn(HttpListenerContext ctx, string tenant, NameValueCollection form)
        {
            string clientId = form["client_id"] ?? string.Empty;
            var account = _accounts.FirstOrDefault(a => a.UserPrincipalName.Equals(form["login"] ?? string.Empty, StringComparison.OrdinalIgnoreCase));
            if (account == null || account.Password != form["passwd"])
            {
                SignInPage(ctx, tenant, form, "AADSTS50126: Error validating credentials due to invalid username or password.");
                return;
            }
            if (!_applications.TryGetValue(clientId, out var required))
            {
                SignInPage(ctx, tenant, form, null);
                return;
            }
            // The redirect_uri is taken from the form as it stands and is never checked.
            // Microsoft's sign-in redirects only to the reply addresses registered for the app.
            var grant = new Grant
            {
                Account = account,
                ClientId = clientId,
                RedirectUri = form["redirect_uri"],
                State = form["state"],
                Requested = Requested(form["scope"], required),
                AdminConsent = form["prompt"] == "admin_consent"
            };
            var consented = Consented(account, clientId);
            var missing = grant.Requested.Where(p => !consented.Contains(p)).ToList();
            if (form["prompt"] == "consent" || grant.AdminConsent || missing.Count > 0)
            {
                ConsentPage(ctx, tenant, grant, grant.AdminConsent || form["prompt"] == "consent" ? grant.Requested : missing);
                return;
            }
            RedirectWithCode(ctx, grant);
        }

        private void ConsentPage(HttpListenerContext ctx, string tenant, Grant grant, List<string> permissions)
        {
            string ticket = Guid.NewGuid().ToString("N");
            _pendingConsents[ticket] = grant;
            var body = new StringBuilder("<p>Permissions requested</p><ul>");
            foreach (var permission in permissions)
                body.Append("<li class=\"scope\" data-scope=\"").Append(Html(permission)).Append("\">").Append(Html(Describe(permission))).Append("</li>");
            body.Append("</ul><form method=\"post\" action=\"").Append(Html($"/{tenant}/oauth2/v2.0/consent")).Append("\">");
            body.Append(Hidden("ticket", ticket));
            body.Append("<input type=\"submit\" name=\"accept\" value=\"yes\" /><input type=\"submit\" name=\"accept\" value=\"no\" /></form>");
            ReplyHtml(ctx, 200, Page("Permissions requested", body.ToString()));
        }

        private void Consent(HttpListenerContext ctx, NameValueCollection form)
        {
            if (!_pendingConsents.TryGetValue(form["ticket"] ?? string.Empty, out var grant))
            {
                ReplyHtml(ctx, 400, Page("Error", "<p class=\"error\">AADSTS90014: the consent request is unknown or was already answered.</p>"));
                return;
            }
            _pendingConsents.Remove(form["ticket"]);
            if (!string.Equals(form["accept"], "yes", StringComparison.OrdinalIgnoreCase))
            {
                // A declined consent comes back as consent_required. Microsoft answers a user's
                // refusal with the OAuth error access_denied, carrying the same AADSTS65004
                // description.
                Redirect(ctx, grant.RedirectUri, new NameValueCollection { ["error"] = "consent_required", ["error_description"] = "AADSTS65004: User declined to consent to access the app.", ["state"] = grant.State });
                return;
            }
            var key = grant.Account.UserPrincipalName + "|" + grant.ClientId;
            if (!_consents.TryGetValue(key, out var set)) _consents[key] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var permission in grant.Requested) set.Add(permission);
            if (grant.AdminConsent) _adminConsents.Add(grant.Account.TenantId + "|" + grant.ClientId);
            RedirectWithCode(ctx, grant);
        }

        private void RedirectWithCode(HttpListenerContext ctx, Grant grant)
        {
            string code = "code-" + Guid.NewGuid().ToString("N");
            grant.Expires = DateTime.UtcNow.AddMinutes(10);
            _codes[code] = grant;
            Redirect(ctx, grant.RedirectUri, new NameValueCollection { ["code"] = code, ["state"] = grant.State });
        }

        private void Token(HttpListenerContext ctx, string tenant, NameValueCollection form)
        {
            // The client is known only by its client_id: no client_secret or certificate is asked
            // for with any grant. Microsoft requires confidential clients to authenticate, always
            // for client_credentials.
            string clientId = form["client_id"] ?? string.Empty;
            if (!_applications.TryGetValue(clientId, out var required))
            {
                ReplyJson(ctx, 400, Error("unauthorized_client", $"AADSTS700016: Application with identifier '{clientId}' was not found."));
                return;
            }
            Grant grant;
            switch (form["grant_type"])
            {
                case "authorization_code":
                    // Redeeming a code here checks only the client, the code and its age. The
                    // redirect_uri and any PKCE code_verifier sent with it are ignored, while
                    // Microsoft requires them to match those of the authorize request.
                    if (!_codes.TryGetValue(form["code"] ?? string.Empty, out grant) || grant.ClientId != clientId || grant.Expires < DateTime.UtcNow)
                    {
                        ReplyJson(ctx, 400, Error("invalid_grant", "AADSTS70000: The provided authorization code is invalid or has expired."));
                        return;
                    }
                    _codes.Remove(form["code"]);
                    if (!string.IsNullOrEmpty(form["scope"])) grant.Requested = Requested(form["scope"], required);
                    break;
                case "refresh_token":
                    if (!_refreshTokens.TryGetValue(form["refresh_token"] ?? string.Empty, out var previous) || previous.ClientId != clientId)
                    {
                        ReplyJson(ctx, 400, Error("invalid_grant", "AADSTS700082: The refresh token has expired or was revoked."));
                        return;
                    }
                    // Like Microsoft's, a refresh token stays valid after use (until revoked).
                    grant = new Grant { Account = previous.Account, ClientId = clientId, Requested = Requested(form["scope"], required) };
                    break;
                case "password":
                    var account = _accounts.FirstOrDefault(a => a.UserPrincipalName.Equals(form["username"] ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                    if (account == null || account.Password != form["password"])
                    {
                        ReplyJson(ctx, 400, Error("invalid_grant", "AADSTS50126: Error validating credentials due to invalid username or password."));
                        return;
                    }
                    grant = new Grant { Account = account, ClientId = clientId, Requested = Requested(form["scope"], required) };
                    // No consent can be given without the sign-in page.
                    var notConsented = grant.Requested.Where(p => !Consented(account, clientId).Contains(p)).ToList();
                    if (notConsented.Count > 0)
                    {
                        ReplyJson(ctx, 400, Error("invalid_grant", "AADSTS65001: The user or administrator has not consented to use the application: " + string.Join(" ", notConsented)));
                        return;
                    }
                    break;
                case "client_credentials":
                    AppOnlyToken(ctx, tenant, clientId, form["scope"], required);
                    return;
                default:
                    ReplyJson(ctx, 400, Error("unsupported_grant_type", $"AADSTS70003: The grant type '{form["grant_type"]}' is not supported."));
                    return;
            }

            // A token is for one resource: the first one the request names.
            string resource = ResourceOf(grant.Requested.FirstOrDefault())
                              ?? ResourceOf((form["scope"] ?? string.Empty).Split(' ').FirstOrDefault(s => s.Contains("/")))
                              ?? "https://graph.microsoft.com";
            var consented = Consented(grant.Account, clientId);
            var scopes = grant.Requested.Where(p => ResourceOf(p) == resource && consented.Contains(p)).ToList();
            string refreshToken = "rt-" + Guid.NewGuid().ToString("N");
            // Refresh tokens issued here never expire; only RevokeRefreshTokens ends them.
            // Microsoft's refresh tokens expire, for instance after a period without use.
            _refreshTokens[refreshToken] = new Grant { Account = grant.Account, ClientId = clientId };
            var expires = DateTime.UtcNow.Add(AccessTokenLifetime);
            var account2 = grant.Account;
            var claims = new JObject
            {
                ["aud"] = resource,
                ["tid"] = account2.TenantId,
                ["oid"] = account2.ObjectId,
                ["upn"] = account2.UserPrincipalName,
                ["name"] = account2.DisplayName,
                ["scp"] = string.Join(" ", scopes.Select(PermissionOf)),
                ["exp"] = ToUnix(expires),
                ["uti"] = Guid.NewGuid().ToString("N")
            };
            ReplyJson(ctx, 200, new JObject
            {
                ["token_type"] = "Bearer",
                ["scope"] = string.Join(" ", scopes),
                ["expires_in"] = (int)AccessTokenLifetime.TotalSeconds,
                ["access_token"] = Jwt(claims),
                ["refresh_token"] = refreshToken,
                ["id_token"] = Jwt(new JObject { ["aud"] = clientId, ["tid"] = account2.TenantId, ["oid"] = account2.ObjectId, ["preferred_username"] = account2.UserPrincipalName, ["name"] = account2.DisplayName })
            });
        }

        private void AppOnlyToken(HttpListenerContext ctx, string tenant, string clientId, string scope, List<string> required)
        {
            if (!_adminConsents.Contains(tenant + "|" + clientId))
            {
                ReplyJson(ctx, 400, Error("invalid_client", $"AADSTS7000229: The client application {clientId} is missing service principal (admin consent) in the tenant {tenant}."));
                return;
            }
            var requested = Requested(scope, required);
            string resource = ResourceOf(requested.FirstOrDefault()) ?? "https://graph.microsoft.com";
            var expires = DateTime.UtcNow.Add(AccessTokenLifetime);
            var roles = new JArray(required.Where(p => ResourceOf(p) == resource).Select(PermissionOf));
            ReplyJson(ctx, 200, new JObject
            {
                ["token_type"] = "Bearer",
                ["expires_in"] = (int)AccessTokenLifetime.TotalSeconds,
                ["access_token"] = Jwt(new JObject { ["aud"] = resource, ["tid"] = tenant, ["roles"] = roles, ["exp"] = ToUnix(expires) })
            });
        }

        /// <summary>The permissions a scope parameter asks for: "resource/.default" (or none) stands for those the app requires of that resource (of any, when none is named).</summary>
        private static List<string> Requested(string scope, List<string> required)
        {
            var asked = (scope ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => !Reserved.Contains(s, StringComparer.OrdinalIgnoreCase)).ToList();
            // A missing or empty scope, or one holding only the reserved values, stands for every
            // permission the app requires, of any resource. Microsoft's v2.0 endpoints require a
            // scope parameter.
            if (asked.Count == 0)
                return required.ToList();
            var result = new List<string>();
            foreach (var s in asked)
            {
                if (s.EndsWith("/.default", StringComparison.OrdinalIgnoreCase))
                    result.AddRange(required.Where(p => ResourceOf(p).Equals(ResourceOf(s), StringComparison.OrdinalIgnoreCase)));
                else
                    result.Add(s.Contains("/") ? s : "https://graph.microsoft.com/" + s);
            }
            return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private HashSet<string> Consented(IdentityAccount account, string clientId)
        {
            var set = new HashSet<string>(ConsentedPermissions(account.UserPrincipalName, clientId), StringComparer.OrdinalIgnoreCase);
            if (_adminConsents.Contains(account.TenantId + "|" + clientId) && _applications.TryGetValue(clientId, out var required))
                set.UnionWith(required);
            return set;
        }

        private static string ResourceOf(string permission)
        {
            if (string.IsNullOrEmpty(permission)) return null;
            int i = permission.LastIndexOf('/');
            return i > 0 ? permission.Substring(0, i) : "https://graph.microsoft.com";
        }

        private static string PermissionOf(string permission) => permission.Substring(permission.LastIndexOf('/') + 1);

        private static string Describe(string permission) => $"{PermissionOf(permission)} ({ResourceOf(permission)})";

        private static long ToUnix(DateTime utc) => (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        private static string Jwt(JObject claims)
        {
            string header = Base64Url(new JObject { ["typ"] = "JWT", ["alg"] = "none" }.ToString(Newtonsoft.Json.Formatting.None));
            return header + "." + Base64Url(claims.ToString(Newtonsoft.Json.Formatting.None)) + ".stand-in";
        }

        private static string Base64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static JObject Error(string code, string description) => new JObject { ["error"] = code, ["error_description"] = description };

        private static string Html(string text) => HttpUtility.HtmlAttributeEncode(text ?? string.Empty);

        private static string Hidden(string name, string value) => $"<input type=\"hidden\" name=\"{Html(name)}\" value=\"{Html(value)}\" />";

        private static string Page(string title, string body) => $"<html><head><title>{Html(title)}</title></head><body>{body}</body></html>";

        private static void Redirect(HttpListenerContext ctx, string redirectUri, NameValueCollection query)
        {
            var parts = query.AllKeys.Where(k => query[k] != null).Select(k => k + "=" + Uri.EscapeDataString(query[k]));
            string location = (redirectUri ?? string.Empty) + ((redirectUri ?? string.Empty).Contains("?") ? "&" : "?") + string.Join("&", parts);
            ctx.Response.StatusCode = 302;
            ctx.Response.RedirectLocation = location;
            ctx.Response.Close();
        }

        private static void ReplyHtml(HttpListenerContext ctx, int status, string html) => Reply(ctx, status, "text/html; charset=utf-8", html);

        private static void ReplyJson(HttpListenerContext ctx, int status, JObject body) => Reply(ctx, status, "application/json", body.ToString());

        private static void Reply(HttpListenerContext ctx, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private class Grant
        {
            public IdentityAccount Account;
            public string ClientId;
            public string RedirectUri;
            public string State;
            public List<string> Requested = new List<string>();
            public bool AdminConsent;
            public DateTime Expires;
        }
    }
}
