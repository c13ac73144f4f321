// Stand-in for the Slack Web API. It is not Slack: it listens on a base address on this machine
// (e.g. http://127.0.0.1:7901/api), holds one workspace in memory and answers the methods the
// Slack client calls (auth.test, team.info, users.list, usergroups.list, conversations.list,
// conversations.history, conversations.replies, conversations.members, files.list) in Slack's
// reply shape ({"ok": true, ...} or {"ok": false, "error": ...}). File contents are served at
// {base}/files/{id}. Every call needs one of the tokens in Tokens, but the sign-in: the browser's
// page {authority}/oauth/v2/authorize sends it straight back to redirect_uri with a code for the
// user SignInUserId (no form), and oauth.v2.access swaps that code, once, for a new token.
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

namespace SlackHost
{
    public class SlackServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private int _nextId = 1;
        private double _clock = 1600000000;

        public object SyncRoot { get; } = new object();
        public string BaseUrl { get; }
        public JObject Team { get; } = new JObject { ["id"] = "T0001", ["name"] = "Workspace", ["domain"] = "workspace" };
        public List<JObject> Users { get; } = new List<JObject>();
        public List<JObject> UserGroups { get; } = new List<JObject>();
        public List<JObject> Conversations { get; } = new List<JObject>();
        /// <summary>Messages per conversation id, oldest first; thread replies carry thread_ts.</summary>
        public Dictionary<string, List<JObject>> Messages { get; } = new Dictionary<string, List<JObject>>();
        public List<JObject> Files { get; } = new List<JObject>();
        public Dictionary<string, byte[]> FileContents { get; } = new Dictionary<string, byte[]>();
        /// <summary>Accepted tokens and the user id each one signs in as.</summary>
        public Dictionary<string, string> Tokens { get; } = new Dictionary<string, string>();
        /// <summary>The user a browser sign-in signs in as.</summary>
        public string SignInUserId { get; set; }
        /// <summary>The Slack app's id and secret a sign-in must name (not checked while null).</summary>
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        /// <summary>Codes handed out by the sign-in page and not yet swapped, with their user.</summary>
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();

        private SlackServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            _listener.Prefixes.Add(new Uri(BaseUrl).GetLeftPart(UriPartial.Authority) + "/");
        }

        public static SlackServer Start(string baseUrl)
        {
            var server = new SlackServer(baseUrl);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        public JObject AddUser(string name, string email, bool isAdmin = false)
        {
            lock (SyncRoot)
            {
                var user = new JObject
                {
                    ["id"] = "U" + (_nextId++).ToString("0000"), ["name"] = name, ["real_name"] = name, ["is_admin"] = isAdmin,
                    ["is_owner"] = isAdmin, ["is_primary_owner"] = false, ["is_bot"] = false, ["deleted"] = false,
                    ["profile"] = new JObject { ["email"] = email, ["real_name"] = name, ["display_name"] = name }
                };
                Users.Add(user);
                return user;
            }
        }

        /// <summary>Adds a conversation: a channel (isPrivate for a private one), or a direct chat when isIm.</summary>
        public JObject AddConversation(string name, bool isPrivate = false, bool isIm = false, params string[] memberIds)
        {
            lock (SyncRoot)
            {
                var conversation = new JObject
                {
                    ["id"] = (isIm ? "D" : isPrivate ? "G" : "C") + (_nextId++).ToString("0000"), ["name"] = name,
                    ["is_channel"] = !isIm && !isPrivate, ["is_private"] = isPrivate || isIm, ["is_im"] = isIm, ["is_mpim"] = false,
                    ["is_archived"] = false, ["is_ext_shared"] = false, ["created"] = (long)_clock,
                    ["purpose"] = new JObject { ["value"] = "" }, ["topic"] = new JObject { ["value"] = "" },
                    ["members"] = new JArray(memberIds)
                };
                if (isIm && memberIds.Length > 0) conversation["user"] = memberIds.Last();
                Conversations.Add(conversation);
                Messages[(string)conversation["id"]] = new List<JObject>();
                return conversation;
            }
        }

        /// <summary>Posts a message (a reply when threadTs is given) and returns it; ts grows by one second each time.</summary>
        public JObject AddMessage(string conversationId, string userId, string text, string threadTs = null)
        {
            lock (SyncRoot)
            {
                _clock += 1;
                var message = new JObject { ["type"] = "message", ["user"] = userId, ["text"] = text, ["ts"] = _clock.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture) };
                if (threadTs != null)
                {
                    message["thread_ts"] = threadTs;
                    var parent = Messages[conversationId].First(m => (string)m["ts"] == threadTs);
                    parent["thread_ts"] = threadTs;
                    parent["reply_count"] = ((int?)parent["reply_count"] ?? 0) + 1;
                }
                Messages[conversationId].Add(message);
                return message;
            }
        }

        public JObject AddFile(string conversationId, string userId, string name, byte[] content)
        {
            lock (SyncRoot)
            {
                string id = "F" + (_nextId++).ToString("0000");
                var file = new JObject
                {
                    ["id"] = id, ["name"] = name, ["title"] = name, ["user"] = userId, ["size"] = content.Length, ["created"] = (long)(_clock += 1),
                    ["channels"] = new JArray(conversationId), ["url_private"] = BaseUrl + "/files/" + id
                };
                Files.Add(file);
                FileContents[id] = content;
                return file;
            }
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { Reply(ctx, new JObject { ["ok"] = false, ["error"] = "internal_error", ["detail"] = ex.Message }); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string basePath = new Uri(BaseUrl).AbsolutePath.TrimEnd('/');
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) path = path.Substring(basePath.Length);
            path = path.Trim('/');

            var args = new NameValueCollection(ctx.Request.QueryString);
            if (ctx.Request.HasEntityBody)
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    args.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            if (path == "oauth/v2/authorize" || path == "oauth.v2.access")
            {
                SignIn(ctx, path, args);
                return;
            }
            string auth = ctx.Request.Headers["Authorization"];
            string token = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : args["token"];
            string userId;
            // Any token in Tokens opens every method. Slack also checks each token's scopes and
            // answers missing_scope, which this stub never does.
            lock (SyncRoot)
                if (token == null || !Tokens.TryGetValue(token, out userId))
                {
                    Reply(ctx, new JObject { ["ok"] = false, ["error"] = token == null ? "not_authed" : "invalid_auth" });
                    return;
                }

            lock (SyncRoot)
            {
                if (path.StartsWith("files/"))
                {
                    string id = path.Substring(6);
                    if (!FileContents.TryGetValue(id, out var bytes)) { ctx.Response.StatusCode = 404; ctx.Response.Close(); return; }
                    ctx.Response.ContentType = "application/octet-stream";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                    return;
                }
                switch (path)
                {
                    case "auth.test":
                        // Slack's auth.test also returns the user's name as user, which this stub
                        // leaves out.
                        Reply(ctx, Ok(new JObject { ["team"] = Team["name"], ["team_id"] = Team["id"], ["user_id"] = userId, ["url"] = "https://" + Team["domain"] + ".slack.com/" }));
                        return;
                    case "team.info":
                        Reply(ctx, Ok(new JObject { ["team"] = Team }));
                        return;
                    case "users.list":
                        // The whole list comes in one page with no response_metadata, while Slack
                        // pages users.list, conversations.list and conversations.members by limit
                        // and cursor.
                        Reply(ctx, Ok(new JObject { ["members"] = new JArray(Users) }));
                        return;
                    case "usergroups.list":
                        Reply(ctx, Ok(new JObject { ["usergroups"] = new JArray(UserGroups) }));
                        return;
                    case "conversations.list":
                        // limit, cursor and exclude_archived are ignored, and only types narrows
                        // the list.
                        var types = (args["types"] ?? "public_channel").Split(',');
                        var listed = Conversations.Where(c =>
                            (types.Contains("public_channel") && (bool)c["is_channel"]) ||
                            (types.Contains("private_channel") && !(bool)c["is_channel"] && !(bool)c["is_im"] && !(bool)c["is_mpim"]) ||
                            (types.Contains("im") && (bool)c["is_im"]) ||
                            (types.Contains("mpim") && (bool)c["is_mpim"]));
                        Reply(ctx, Ok(new JObject { ["channels"] = new JArray(listed) }));
                        return;
                    case "conversations.history":
                    case "conversations.replies":
                    case "conversations.members":
                    case "files.list":
                        string channel = args["channel"];
                        // Here files.list needs a known channel and answers channel_not_found
                        // without one, whereas Slack's files.list takes channel as an optional
                        // filter and lists all files when it is left out.
                        if (channel == null || !Messages.ContainsKey(channel)) { Reply(ctx, new JObject { ["ok"] = false, ["error"] = "channel_not_found" }); return; }
                        if (path == "conversations.members")
                            Reply(ctx, Ok(new JObject { ["members"] = Conversations.First(c => (string)c["id"] == channel)["members"] }));
                        else if (path == "files.list")
                            Reply(ctx, Ok(new JObject { ["files"] = new JArray(Files.Where(f => f["channels"].Any(c => (string)c == channel))) }));
                        else if (path == "conversations.history")
                        {
                            double oldest = double.TryParse(args["oldest"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var o) ? o : 0;
                            // latest, limit, inclusive and cursor are ignored, and has_more is
                            // always false, so every top-level message after oldest comes back in
                            // one answer, newest first.
                            var top = Messages[channel].Where(m => m["thread_ts"] == null || (string)m["thread_ts"] == (string)m["ts"])
                                .Where(m => double.Parse((string)m["ts"], System.Globalization.CultureInfo.InvariantCulture) > oldest)
                                .Reverse();
                            Reply(ctx, Ok(new JObject { ["messages"] = new JArray(top), ["has_more"] = false }));
                        }
                        else
                        {
                            string ts = args["ts"];
                            // A ts that matches no message gives ok with an empty list, where
                            // Slack answers thread_not_found.
                            var thread = Messages[channel].Where(m => (string)m["ts"] == ts || (string)m["thread_ts"] == ts);
                            Reply(ctx, Ok(new JObject { ["messages"] = new JArray(thread), ["has_more"] = false }));
                        }
                        return;
                }
            }
            Reply(ctx, new JObject { ["ok"] = false, ["error"] = "unknown_method" });
        }

        private void SignIn(HttpListenerContext ctx, string path, NameValueCollection args)
        {
            lock (SyncRoot)
            {
                // client_id and client_secret are read only from the arguments. Slack also takes
                // them in a Basic Authorization header, which this stub ignores.
                if (ClientId != null && args["client_id"] != ClientId)
                {
                    Reply(ctx, new JObject { ["ok"] = false, ["error"] = "invalid_client_id" });
                    return;
                }
                if (path == "oauth/v2/authorize")
                {
                    string code = "code-" + (_nextId++);
                    _codes[code] = SignInUserId;
                    // redirect_uri is used as given and is not checked against registered
                    // addresses as Slack checks it.
                    ctx.Response.Redirect(args["redirect_uri"] + "?code=" + code + "&state=" + Uri.EscapeDataString(args["state"] ?? ""));
                    ctx.Response.Close();
                    return;
                }
                if (ClientSecret != null && args["client_secret"] != ClientSecret)
                {
                    Reply(ctx, new JObject { ["ok"] = false, ["error"] = "bad_client_secret" });
                    return;
                }
                // Codes here never expire, while Slack's expire after ten minutes.
                if (args["code"] == null || !_codes.TryGetValue(args["code"], out var userId) || userId == null)
                {
                    Reply(ctx, new JObject { ["ok"] = false, ["error"] = "invalid_code" });
                    return;
                }
                _codes.Remove(args["code"]);
                string token = "xoxp-" + (_nextId++);
                Tokens[token] = userId;
                Reply(ctx, Ok(new JObject
                {
                    ["app_id"] = "A0001",
                    ["authed_user"] = new JObject { ["id"] = userId, ["scope"] = args["scope"] ?? "", ["access_token"] = token, ["token_type"] = "user" },
                    ["team"] = new JObject { ["id"] = Team["id"], ["name"] = Team["name"] },
                    ["enterprise"] = null
                }));
            }
        }

        private static JObject Ok(JObject body)
        {
            body["ok"] = true;
            return body;
        }

        private static void Reply(HttpListenerContext ctx, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
