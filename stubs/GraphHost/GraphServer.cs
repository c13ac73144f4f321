// Stand-in for Microsoft Graph. It is not Graph: it listens on a base address on this machine
// (e.g. http://127.0.0.1:7801/v1.0), keeps its objects as JSON in memory, and answers the v1.0
// REST calls the Teams services make: /me, /users, /groups, /groups/{id}/team, /groups/{id}/sites/root,
// /teams/{id}/channels (and filesFolder, messages, replies, members), /chats and their messages,
// /me/memberOf and /users/{id}/memberOf (the directory roles and groups a user belongs to),
// POST /invitations (a guest user for an address the tenant lacks), and the drive paths of OneDrive
// (GraphServer.Drives.cs). A group made through POST /groups gets its team site (/sites/{mailNickname}
// with its "Shared Documents" library) on the SharePoint stand-in running at SharePointRootUrl.
// Every request needs a bearer token; /me (and a message posted without a "from") is the user the
// token names: the identity stand-in's tokens are JWT-shaped and carry the user's oid and upn.
// An unknown path answers 404 in Graph's error shape.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SharePointHost;

namespace GraphHost
{
    public partial class GraphServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, List<JObject>> _collections = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private int _nextId = 1;

        public object SyncRoot { get; } = new object();
        /// <summary>The address clients use, ending in the API version (".../v1.0").</summary>
        public string BaseUrl { get; }
        /// <summary>The SharePoint address team sites are given (a team's site is SharePointRootUrl/sites/alias).</summary>
        public string SharePointRootUrl { get; set; }
        /// <summary>
        /// The id of the user /me answers for when the token is not one the identity stand-in
        /// issued (an opaque string a test hands the client); a JWT-shaped token names its own user.
        /// </summary>
        public string SignedInUserId { get; set; }
        /// <summary>Every request seen, as "METHOD path".</summary>
        public List<string> Requests { get; } = new List<string>();

        private GraphServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            var uri = new Uri(BaseUrl);
            SharePointRootUrl = "http://127.0.0.1:" + uri.Port;
            _listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            // The organization is fixed: a fresh GUID id and a constant displayName, with none of
            // the other properties Graph returns for a tenant's organization.
            Add("organization", new JObject { ["id"] = Guid.NewGuid().ToString(), ["displayName"] = "Contoso" });
        }

        public static GraphServer Start(string baseUrl)
        {
            var server = new GraphServer(baseUrl);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Adds a user (id, displayName, userPrincipalName, mail) and returns it.</summary>
        public JObject AddUser(string displayName, string userPrincipalName)
        {
            var user = new JObject { ["displayName"] = displayName, ["userPrincipalName"] = userPrincipalName, ["mail"] = userPrincipalName };
            Add("users", user);
            return user;
        }

        /// <summary>Adds a team (its group, its site and a General channel) and returns the team.</summary>
        public JObject AddTeam(string displayName, string description = null, string visibility = "Public")
        {
            var group = CreateGroup(new JObject { ["displayName"] = displayName, ["description"] = description, ["visibility"] = visibility, ["mailNickname"] = displayName.Replace(" ", "") });
            return CreateTeam((string)group["id"], new JObject());
        }

        /// <summary>Adds a directory role ("Global Administrator" ...) held by these users and returns it.</summary>
        public JObject AddDirectoryRole(string displayName, params string[] memberUserIds)
        {
            lock (SyncRoot)
            {
                var role = Add("directoryRoles", new JObject { ["@odata.type"] = "#microsoft.graph.directoryRole", ["displayName"] = displayName });
                foreach (string userId in memberUserIds) Add("directoryRoles/" + role["id"] + "/members", new JObject { ["id"] = userId });
                return role;
            }
        }

        /// <summary>The directory roles and groups (teams' groups included) the user is a member of.</summary>
        private JObject MemberOf(string userId)
        {
            var roles = Items("directoryRoles").Where(r => Items("directoryRoles/" + r["id"] + "/members").Any(m => (string)m["id"] == userId));
            var groups = Items("groups").Where(g => Items("groups/" + g["id"] + "/members").Any(m => (string)m["id"] == userId)
                                                    || Items("teams/" + g["id"] + "/members").Any(m => (string)m["userId"] == userId))
                                        .Select(g => { var copy = (JObject)g.DeepClone(); copy["@odata.type"] = "#microsoft.graph.group"; return copy; });
            return new JObject { ["value"] = new JArray(roles.Concat(groups)) };
        }

        /// <summary>Adds a channel to a team and returns it.</summary>
        public JObject AddChannel(string teamId, string displayName, string membershipType = "standard")
        {
            lock (SyncRoot)
                return CreateChannel(teamId, new JObject { ["displayName"] = displayName, ["membershipType"] = membershipType });
        }

        /// <summary>Adds a message (and returns it) to a collection path such as "teams/{t}/channels/{c}/messages".</summary>
        public JObject AddMessage(string messagesPath, string fromUserId, string text, DateTime? created = null)
        {
            var user = Items("users").FirstOrDefault(u => (string)u["id"] == fromUserId);
            var message = new JObject
            {
                ["body"] = new JObject { ["contentType"] = "text", ["content"] = text },
                ["from"] = new JObject { ["user"] = new JObject { ["id"] = fromUserId, ["displayName"] = user?["displayName"] } },
                ["createdDateTime"] = (created ?? DateTime.UtcNow).ToString("o")
            };
            return Add(messagesPath, message);
        }

        /// <summary>The objects held at a collection path ("teams", "teams/{id}/channels" ...).</summary>
        public List<JObject> Items(string path)
        {
            lock (SyncRoot)
                return _collections.TryGetValue(path.Trim('/'), out var list) ? list.ToList() : new List<JObject>();
        }

        private JObject Add(string path, JObject item)
        {
            lock (SyncRoot)
            {
                path = path.Trim('/');
                if (item["id"] == null || item["id"].Type == JTokenType.Null) item["id"] = NewId();
                if (item["createdDateTime"] == null) item["createdDateTime"] = DateTime.UtcNow.ToString("o");
                if (!_collections.TryGetValue(path, out var list)) _collections[path] = list = new List<JObject>();
                list.Add(item);
                return item;
            }
        }

        /// <summary>
        /// Ids here are a new GUID with a running counter appended (for example a GUID followed by
        /// "-3"). Graph's object ids for users and groups are plain GUIDs, so code that parses or
        /// validates ids sees a different shape here.
        /// </summary>
        private string NewId() => Guid.NewGuid().ToString() + "-" + (_nextId++);

        private JObject CreateGroup(JObject body)
        {
            lock (SyncRoot)
            {
                var group = Add("groups", body);
                string alias = (string)group["mailNickname"] ?? ((string)group["displayName"] ?? "group").Replace(" ", "");
                if (group["mail"] == null) group["mail"] = alias + "@" + new Uri(SharePointRootUrl).Host;
                Add("groups/" + group["id"] + "/sites", new JObject { ["id"] = NewId(), ["name"] = alias, ["webUrl"] = SharePointRootUrl + "/sites/" + alias });
                AddTeamSite(alias, (string)group["displayName"]);
                return group;
            }
        }

        private JObject CreateTeam(string groupId, JObject body)
        {
            lock (SyncRoot)
            {
                var group = Items("groups").FirstOrDefault(g => (string)g["id"] == groupId);
                if (group == null) return null;
                var team = new JObject
                {
                    ["id"] = groupId,
                    ["displayName"] = group["displayName"],
                    ["description"] = group["description"],
                    ["visibility"] = group["visibility"],
                    ["webUrl"] = SiteOf(groupId)
                };
                foreach (var p in body.Properties()) team[p.Name] = p.Value;
                Add("teams", team);
                CreateChannel(groupId, new JObject { ["displayName"] = "General", ["membershipType"] = "standard" });
                return team;
            }
        }

        private JObject CreateChannel(string teamId, JObject body)
        {
            if (body["membershipType"] == null) body["membershipType"] = "standard";
            var channel = Add("teams/" + teamId + "/channels", body);
            channel["webUrl"] = SiteOf(teamId) + "/Shared Documents/" + channel["displayName"];
            return channel;
        }

        /// <summary>
        /// The group's site on the SharePoint stand-in at SharePointRootUrl, with the "Documents"
        /// library at "Shared Documents" (channel folders go there), when a SharePoint stand-in runs
        /// there and has no such site yet.
        /// </summary>
        private void AddTeamSite(string alias, string title)
        {
            SharePointServer sharePoint;
            try { sharePoint = SharePointServer.At(SharePointRootUrl); }
            catch (WebException) { return; }
            lock (sharePoint.SyncRoot)
            {
                var web = sharePoint.FindWeb("/sites/" + alias) ?? sharePoint.AddWeb("/sites/" + alias, title ?? alias);
                if (web.GetListByUrl("Shared Documents") == null)
                    web.AddList("Documents", "Shared Documents", true);
            }
        }

        /// <summary>
        /// The id of the user the bearer token was issued to: a JWT-shaped token (as the identity
        /// stand-in issues) names it by oid or upn; any other token stands for SignedInUserId.
        /// Null when the token names no user of this tenant.
        /// </summary>
        private string CallerOf(string token)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 3)
                return SignedInUserId;
            JObject claims;
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                // The JWT payload is decoded without checking its signature, expiry or audience. A
                // token that fails to decode falls back to SignedInUserId instead of the 401 Graph
                // would answer.
                claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (Exception) { return SignedInUserId; }
            string oid = (string)claims["oid"], upn = (string)claims["upn"] ?? (string)claims["preferred_username"];
            var user = Items("users").FirstOrDefault(u => (string)u["id"] == oid)
                       ?? Items("users").FirstOrDefault(u => upn != null && (string.Equals((string)u["userPrincipalName"], upn, StringComparison.OrdinalIgnoreCase)
                                                                              || string.Equals((string)u["mail"], upn, StringComparison.OrdinalIgnoreCase)));
            return (string)user?["id"];
        }

        /// <summary>
        /// POST /invitations: a guest user for an address the tenant lacks (its sign-in name the
        /// address with #EXT#), or the user who already has it, with the invitation's redeem link.
        /// </summary>
        private JObject Invite(JObject body)
        {
            string email = (string)body["invitedUserEmailAddress"];
            var user = Items("users").FirstOrDefault(u => string.Equals((string)u["mail"], email, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                user = Add("users", new JObject
                {
                    ["displayName"] = (string)body["invitedUserDisplayName"] ?? email,
                    ["userPrincipalName"] = email.Replace('@', '_') + "#EXT#@" + new Uri(SharePointRootUrl).Host,
                    ["mail"] = email,
                    ["userType"] = "Guest"
                });
            }
            return Add("invitations", new JObject
            {
                ["invitedUserEmailAddress"] = email,
                ["invitedUserDisplayName"] = user["displayName"],
                ["inviteRedirectUrl"] = body["inviteRedirectUrl"],
                ["inviteRedeemUrl"] = BaseUrl + "/redeem?user=" + user["id"],
                ["sendInvitationMessage"] = body["sendInvitationMessage"] ?? false,
                ["status"] = "PendingAcceptance",
                ["invitedUser"] = new JObject { ["id"] = user["id"] }
            });
        }

        private string SiteOf(string groupId) => (string)Items("groups/" + groupId + "/sites").FirstOrDefault()?["webUrl"];

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { Reply(ctx, 500, Error("InternalServerError", ex.Message)); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            var request = ctx.Request;
            string basePath = new Uri(BaseUrl).AbsolutePath.TrimEnd('/');
            string path = request.Url.AbsolutePath;
            if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) path = path.Substring(basePath.Length);
            path = Uri.UnescapeDataString(path).Trim('/');
            lock (SyncRoot) Requests.Add(request.HttpMethod + " " + path);

            string auth = request.Headers["Authorization"];
            // Only the header's shape is checked: any non-empty bearer value gets through. Graph
            // answers 401 InvalidAuthenticationToken for a token that fails validation.
            if (string.IsNullOrEmpty(auth) || !auth.StartsWith("Bearer ") || auth.Length <= 7)
            {
                Reply(ctx, 401, Error("InvalidAuthenticationToken", "Access token is empty."));
                return;
            }
            string callerId = CallerOf(auth.Substring(7));
            JObject body = null;
            if (request.HasEntityBody)
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                }
            string[] seg = path.Split('/');

            lock (SyncRoot)
            {
                switch (request.HttpMethod)
                {
                    case "GET":
                        if (AnswerDrive(ctx, path, request.QueryString["$skiptoken"], callerId)) return;
                        // This is a fixed answer: the id is always "root" and only webUrl is
                        // given. Graph returns the tenant's root site with its composite site id
                        // and further properties.
                        if (path == "sites/root") { Reply(ctx, 200, new JObject { ["id"] = "root", ["webUrl"] = SharePointRootUrl }); return; }
                        if (path == "me") { ReplyItem(ctx, Items("users").FirstOrDefault(u => (string)u["id"] == callerId)); return; }
                        if (seg.Last().Equals("memberOf", StringComparison.OrdinalIgnoreCase) && (seg.Length == 2 && seg[0] == "me" || seg.Length == 3 && seg[0] == "users"))
                        {
                            string userId = seg[0] == "me" ? callerId : seg[1];
                            if (!Items("users").Any(u => (string)u["id"] == userId)) { ReplyItem(ctx, null); return; }
                            Reply(ctx, 200, MemberOf(userId));
                            return;
                        }
                        if (seg.Length == 4 && seg[0] == "groups" && seg[2] == "sites" && seg[3] == "root") { ReplyItem(ctx, Items("groups/" + seg[1] + "/sites").FirstOrDefault()); return; }
                        if (seg.Length == 5 && seg[0] == "teams" && seg[4] == "filesFolder")
                        {
                            var channel = Items("teams/" + seg[1] + "/channels").FirstOrDefault(c => (string)c["id"] == seg[3]);
                            ReplyItem(ctx, channel == null ? null : new JObject { ["id"] = seg[3], ["name"] = channel["displayName"], ["webUrl"] = channel["webUrl"] });
                            return;
                        }
                        if (_collections.ContainsKey(path) || seg.Length % 2 == 1 || path == "users" || path == "groups" || path == "teams" || path == "chats")
                        {
                            var items = Items(path).AsEnumerable();
                            string filter = request.QueryString["$filter"];
                            if (!string.IsNullOrEmpty(filter)) items = items.Where(i => Matches(i, filter));
                            // Every matching item comes back in one response with no
                            // @odata.nextLink. Graph pages large collections, so client paging
                            // code is not exercised here outside the drive paths.
                            Reply(ctx, 200, new JObject { ["value"] = new JArray(items) });
                            return;
                        }
                        ReplyItem(ctx, Find(path));
                        return;
                    case "POST":
                        if (path == "groups") { Reply(ctx, 201, CreateGroup(body)); return; }
                        if (path == "invitations")
                        {
                            if (string.IsNullOrEmpty((string)body["invitedUserEmailAddress"])) { Reply(ctx, 400, Error("BadRequest", "invitedUserEmailAddress is required.")); return; }
                            Reply(ctx, 201, Invite(body));
                            return;
                        }
                        if ((seg.Last() == "messages" || seg.Last() == "replies") && body["from"] == null && callerId != null)
                        {
                            var caller = Items("users").First(u => (string)u["id"] == callerId);
                            body["from"] = new JObject { ["user"] = new JObject { ["id"] = callerId, ["displayName"] = caller["displayName"] } };
                        }
                        if (seg.Length == 3 && seg[0] == "teams" && seg[2] == "channels")
                        {
                            if (!Items("teams").Any(t => (string)t["id"] == seg[1])) { Reply(ctx, 404, Error("NotFound", "No team with id " + seg[1])); return; }
                            if (Items(path).Any(c => string.Equals((string)c["displayName"], (string)body["displayName"], StringComparison.OrdinalIgnoreCase)))
                            { Reply(ctx, 400, Error("NameAlreadyExists", "Channel name already existed, please use other name.")); return; }
                            Reply(ctx, 201, CreateChannel(seg[1], body));
                            return;
                        }
                        if (seg.Length == 3 && seg[0] == "teams" && seg[2] == "members")
                        {
                            string bind = (string)body["user@odata.bind"];
                            string userId = bind?.Split('\'').Skip(1).FirstOrDefault();
                            var user = Items("users").FirstOrDefault(u => (string)u["id"] == userId || string.Equals((string)u["userPrincipalName"], userId, StringComparison.OrdinalIgnoreCase));
                            if (user == null) { Reply(ctx, 404, Error("NotFound", "No user " + userId)); return; }
                            if (Items(path).Any(m => (string)m["userId"] == (string)user["id"])) { Reply(ctx, 409, Error("Conflict", "Already a member")); return; }
                            Reply(ctx, 201, Add(path, new JObject { ["userId"] = user["id"], ["displayName"] = user["displayName"], ["email"] = user["mail"], ["roles"] = body["roles"] ?? new JArray() }));
                            return;
                        }
                        // Any other POST path is accepted, and its body is stored as a new item in
                        // the collection at that path. Graph answers an error for a path it does
                        // not know.
                        Reply(ctx, 201, Add(path, body));
                        return;
                    case "PUT":
                        if (seg.Length == 3 && seg[0] == "groups" && seg[2] == "team")
                        {
                            var team = CreateTeam(seg[1], body);
                            if (team == null) Reply(ctx, 404, Error("NotFound", "No group with id " + seg[1])); else Reply(ctx, 201, team);
                            return;
                        }
                        break;
                    case "PATCH":
                        var existing = Find(path);
                        if (existing == null) { ReplyItem(ctx, null); return; }
                        foreach (var p in body.Properties()) existing[p.Name] = p.Value;
                        Reply(ctx, 204, null);
                        return;
                    case "DELETE":
                        var parent = string.Join("/", seg.Take(seg.Length - 1));
                        if (_collections.TryGetValue(parent, out var list) && list.RemoveAll(i => (string)i["id"] == seg.Last()) > 0) { Reply(ctx, 204, null); return; }
                        ReplyItem(ctx, null);
                        return;
                }
            }
            Reply(ctx, 400, Error("BadRequest", "Unsupported request " + request.HttpMethod + " " + path));
        }

        private JObject Find(string path)
        {
            int cut = path.LastIndexOf('/');
            if (cut < 0) return null;
            return Items(path.Substring(0, cut)).FirstOrDefault(i => (string)i["id"] == path.Substring(cut + 1));
        }

        /// <summary>Only "prop eq 'value'" clauses joined by "and" (prop may be a/b).</summary>
        private static bool Matches(JObject item, string filter)
        {
            foreach (var clause in filter.Split(new[] { " and " }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = clause.Split(new[] { " eq " }, 2, StringSplitOptions.None);
                // A clause without " eq " is skipped, so it filters nothing. Graph also applies
                // operators such as ne, or and startswith, and rejects a $filter it cannot parse.
                if (parts.Length != 2) continue;
                var token = item.SelectToken(parts[0].Trim().Replace('/', '.'));
                string expected = parts[1].Trim().Trim('\'');
                if (!string.Equals(token?.ToString(), expected, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        private void ReplyItem(HttpListenerContext ctx, JObject item)
        {
            if (item == null) Reply(ctx, 404, Error("NotFound", "Resource not found")); else Reply(ctx, 200, item);
        }

        private static JObject Error(string code, string message) =>
            new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };

        private static void Reply(HttpListenerContext ctx, int status, JObject body)
        {
            ctx.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }
    }
}
