// Stand-in base for the cloud storage servers (Box, Dropbox, Google Drive). It is none of them: it
// listens on a base address on this machine, keeps accepted tokens in memory, answers the OAuth code
// flow (an authorize page that sends the browser straight back to redirect_uri with a code for DefaultUserId, a token
// endpoint that trades codes and refresh tokens for tokens, a revoke endpoint) and hands every other
// request, with the signed-in user's id, to the server that derives from it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CloudStorageHost
{
    public abstract class CloudServerBase
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private int _nextToken = 1;

        public object SyncRoot { get; } = new object();
        public string BaseUrl { get; }
        /// <summary>Accepted access tokens (and refresh tokens) and the user id each one signs in as.</summary>
        public Dictionary<string, string> Tokens { get; } = new Dictionary<string, string>();
        /// <summary>The user the authorize page signs in.</summary>
        public string DefaultUserId { get; set; }
        /// <summary>Every request seen, as "METHOD path".</summary>
        public List<string> Requests { get; } = new List<string>();

        protected CloudServerBase(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            _listener.Prefixes.Add(new Uri(BaseUrl).GetLeftPart(UriPartial.Authority) + "/");
        }

        protected void StartListening()
        {
            _listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Adds a token that signs in as userId and returns it.</summary>
        public string IssueToken(string userId)
        {
            lock (SyncRoot)
            {
                string token = "token-" + (_nextToken++);
                Tokens[token] = userId;
                return token;
            }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Dispatch(ctx); }
                catch (Exception ex) { ReplyJson(ctx, 500, new JObject { ["error"] = "internal_error", ["message"] = ex.Message }); }
            }
        }

        private void Dispatch(HttpListenerContext ctx)
        {
            string basePath = new Uri(BaseUrl).AbsolutePath.TrimEnd('/');
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) path = path.Substring(basePath.Length);
            path = "/" + path.Trim('/');
            string body = string.Empty;
            if (ctx.Request.HasEntityBody)
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
            lock (SyncRoot)
                Requests.Add(ctx.Request.HttpMethod + " " + path);

            if (path.EndsWith("/authorize") || path.EndsWith("/oauth2/auth"))
            {
                // The user signs in at once: back to the app with a code. Without an address to go back to
                // the request is refused, as an OAuth server does (no redirect to an unknown place).
                var query = ctx.Request.QueryString;
                if (string.IsNullOrEmpty(query["redirect_uri"]))
                {
                    ReplyJson(ctx, 400, new JObject { ["error"] = "invalid_request", ["error_description"] = "The redirect_uri parameter is missing." });
                    return;
                }
                string code = Guid.NewGuid().ToString("N");
                lock (SyncRoot)
                    _codes[code] = DefaultUserId;
                string redirect = query["redirect_uri"] + (query["redirect_uri"].Contains("?") ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(query["state"] ?? "");
                ctx.Response.StatusCode = 302;
                ctx.Response.RedirectLocation = redirect;
                ctx.Response.Close();
                return;
            }
            if (path.EndsWith("/oauth2/token"))
            {
                var form = HttpUtility.ParseQueryString(body);
                string userId = null;
                lock (SyncRoot)
                {
                    if (form["grant_type"] == "authorization_code" && form["code"] != null && _codes.TryGetValue(form["code"], out userId))
                        _codes.Remove(form["code"]);
                    else if (form["grant_type"] == "refresh_token" && form["refresh_token"] != null)
                        Tokens.TryGetValue(form["refresh_token"], out userId);
                }
                if (userId == null)
                {
                    ReplyJson(ctx, 400, new JObject { ["error"] = "invalid_grant" });
                    return;
                }
                ReplyJson(ctx, 200, new JObject { ["access_token"] = IssueToken(userId), ["refresh_token"] = IssueToken(userId), ["token_type"] = "bearer", ["expires_in"] = 3600 });
                return;
            }
            if (path.EndsWith("/oauth2/revoke"))
            {
                var form = HttpUtility.ParseQueryString(body);
                lock (SyncRoot)
                    if (form["token"] != null)
                        Tokens.Remove(form["token"]);
                ReplyJson(ctx, 200, new JObject());
                return;
            }

            string auth = ctx.Request.Headers["Authorization"];
            string token = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7) : null;
            string user;
            lock (SyncRoot)
                if (token == null || !Tokens.TryGetValue(token, out user))
                {
                    ReplyJson(ctx, 401, new JObject { ["error"] = "unauthorized" });
                    return;
                }
            lock (SyncRoot)
                Answer(ctx, path, body, user);
        }

        /// <summary>Answers an API request of the signed-in user; path starts with '/', below the base address.</summary>
        protected abstract void Answer(HttpListenerContext ctx, string path, string body, string userId);

        protected static void ReplyJson(HttpListenerContext ctx, int status, JToken body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        protected static void ReplyBytes(HttpListenerContext ctx, byte[] bytes)
        {
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        protected static int IntArg(NameValueCollection query, string name, int fallback)
        {
            return int.TryParse(query[name], out int value) ? value : fallback;
        }
    }
}
