using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Cyrenex.SPMigrator.SKModels.Slack;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Slack
{
    /// <summary>
    /// Calls the Slack Web API (at SlackSettings.BaseUrl) with a connection's token. A reply with
    /// "ok": false throws SlackApiException carrying Slack's error.
    /// </summary>
    public class SlackClient : IDisposable
    {
        private readonly HttpClient _http = new HttpClient();
        private readonly string _baseUrl = SlackSettings.BaseUrl.TrimEnd('/');

        public SlackClient()
        {
        }

        public SlackClient(SlackConnection connection)
        {
            Connection = connection;
            string token = connection?.SlackToken ?? connection?.AdminUser?.AccessToken;
            if (!string.IsNullOrEmpty(token))
                _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        public SlackConnection Connection { get; }

        /// <summary>The workspace the token belongs to.</summary>
        public SlackWorkSpace GetWorkspace()
        {
            var team = (JObject)Call("team.info")["team"];
            return new SlackWorkSpace { Id = (string)team["id"], Name = (string)team["name"], Domain = (string)team["domain"] };
        }

        /// <summary>Every member of the workspace, bots and deactivated accounts left out.</summary>
        public List<SlackUser> GetWorkSpaceUsers()
        {
            return GetUsers(false);
        }

        /// <summary>The workspace's members; includeAll keeps bots and deactivated accounts.</summary>
        public List<SlackUser> GetUsers(bool includeAll)
        {
            return Call("users.list")["members"].OfType<JObject>().Select(ToUser)
                .Where(u => includeAll || (!u.IsBot && !u.IsDeleted)).ToList();
        }

        /// <summary>Conversations of the given types ("public_channel,private_channel", "im" ...).</summary>
        public List<T> GetConversations<T>(string types) where T : SlackChannel, new()
        {
            return Call("conversations.list", ("types", types))["channels"].OfType<JObject>().Select(c => new T
            {
                Id = (string)c["id"],
                Name = (string)c["name"],
                Purpose = (string)c["purpose"]?["value"],
                IsPrivate = (bool?)c["is_private"] ?? false,
                IsIm = (bool?)c["is_im"] ?? false,
                IsMpim = (bool?)c["is_mpim"] ?? false,
                IsArchived = (bool?)c["is_archived"] ?? false,
                IsExternallyShared = (bool?)c["is_ext_shared"] ?? false,
                User = (string)c["user"]
            }).ToList();
        }

        /// <summary>The ids of a conversation's members.</summary>
        public List<string> GetMembers(string channelId)
        {
            return Call("conversations.members", ("channel", channelId))["members"].Select(m => (string)m).ToList();
        }

        /// <summary>
        /// A conversation's top-level messages, oldest first, posted after oldest (all when null),
        /// each thread followed by its replies.
        /// </summary>
        public List<SlackMessage> GetMessages(string channelId, DateTime? oldest = null)
        {
            var args = new List<(string, string)> { ("channel", channelId) };
            if (oldest.HasValue)
                args.Add(("oldest", ToTs(oldest.Value)));
            var messages = new List<SlackMessage>();
            foreach (var top in Call("conversations.history", args.ToArray())["messages"].OfType<JObject>().Select(ToMessage).Reverse())
            {
                messages.Add(top);
                if (top.ReplyCount > 0)
                    messages.AddRange(Call("conversations.replies", ("channel", channelId), ("ts", top.Ts))["messages"]
                        .OfType<JObject>().Select(ToMessage).Where(r => r.Ts != top.Ts));
            }
            return messages;
        }

        /// <summary>The files shared in a conversation.</summary>
        public List<SlackFileInfo> GetFiles(string channelId)
        {
            return Call("files.list", ("channel", channelId))["files"].OfType<JObject>().Select(f => new SlackFileInfo
            {
                Id = (string)f["id"],
                Name = (string)f["name"],
                Title = (string)f["title"],
                User = (string)f["user"],
                Size = (long?)f["size"] ?? 0,
                UrlPrivate = (string)f["url_private"]
            }).ToList();
        }

        /// <summary>A file's content (its private URL, with the token).</summary>
        public byte[] DownloadFile(SlackFileInfo file)
        {
            return _http.GetByteArrayAsync(file.UrlPrivate).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Finishes a sign-in: posts the token request (the code, redirect address and the app's id
        /// and secret, form-encoded) to oauth.v2.access and builds the connection of the user who
        /// signed in: the workspace, that user as admin and current user, and the user's token.
        /// The connection's Id is the workspace's and the user's ids, so one user signing in again
        /// to the same workspace gives the same connection.
        /// </summary>
        public SlackConnection IntializeConnection(string tokenRequestBody)
        {
            var content = new StringContent(tokenRequestBody ?? string.Empty, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            string text = _http.PostAsync(_baseUrl + "/oauth.v2.access", content).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
            var reply = JObject.Parse(text);
            if (!((bool?)reply["ok"] ?? false))
                throw new SlackApiException("oauth.v2.access", (string)reply["error"]);

            string token = (string)reply["authed_user"]?["access_token"];
            string userId = (string)reply["authed_user"]?["id"];
            string teamId = (string)reply["team"]?["id"];
            using (var client = new SlackClient(new SlackConnection { SlackToken = token }))
            {
                var workspace = client.GetWorkspace();
                var admin = client.GetUsers(true).FirstOrDefault(u => u.Id == userId) ?? new SlackUser { Id = userId };
                admin.AccessToken = token;
                return new SlackConnection
                {
                    Id = (teamId ?? workspace.Id) + "_" + userId,
                    AppId = (string)reply["app_id"],
                    OrganizationID = (string)(reply["enterprise"] as JObject)?["id"] ?? workspace.Id,
                    WorkSpace = workspace,
                    AdminUser = admin,
                    CurrentUser = admin,
                    SlackToken = token
                };
            }
        }

        private JObject Call(string method, params (string Name, string Value)[] args)
        {
            string query = string.Join("&", args.Where(a => a.Value != null).Select(a => a.Name + "=" + Uri.EscapeDataString(a.Value)));
            string text = _http.GetStringAsync(_baseUrl + "/" + method + (query.Length > 0 ? "?" + query : "")).GetAwaiter().GetResult();
            var reply = JObject.Parse(text);
            if (!((bool?)reply["ok"] ?? false))
                throw new SlackApiException(method, (string)reply["error"]);
            return reply;
        }

        private static SlackUser ToUser(JObject u) => new SlackUser
        {
            Id = (string)u["id"],
            Name = (string)u["name"],
            LoginName = (string)u["name"],
            Type = "User",
            RealName = (string)u["real_name"] ?? (string)u["profile"]?["real_name"],
            Email = (string)u["profile"]?["email"],
            IsAdmin = (bool?)u["is_admin"] ?? false,
            IsOwner = (bool?)u["is_owner"] ?? false,
            IsPrimaryOwner = (bool?)u["is_primary_owner"] ?? false,
            IsBot = (bool?)u["is_bot"] ?? false,
            IsDeleted = (bool?)u["deleted"] ?? false,
            Profile = u["profile"] is JObject profile ? new Profile
            {
                DisplayName = (string)profile["display_name"],
                RealName = (string)profile["real_name"],
                Email = (string)profile["email"]
            } : null
        };

        private static SlackMessage ToMessage(JObject m)
        {
            string ts = (string)m["ts"];
            return new SlackMessage
            {
                Ts = ts,
                ThreadTs = (string)m["thread_ts"],
                User = (string)m["user"],
                Text = (string)m["text"],
                ReplyCount = (int?)m["reply_count"] ?? 0,
                CreatedOn = FromTs(ts)
            };
        }

        /// <summary>
        /// The direct (one-to-one) chats the token sees, each named after the member on the other
        /// side; Item2 lists, comma separated, the ids of chat partners not among the given users.
        /// </summary>
        public Tuple<List<SlackConversation>, string> GetAllUserChats(List<SlackUser> users)
        {
            var byId = (users ?? new List<SlackUser>()).GroupBy(u => u.Id).ToDictionary(g => g.Key, g => g.First());
            var missing = new List<string>();
            var chats = new List<SlackConversation>();
            foreach (var im in GetConversations<SlackChannel>("im").Where(c => !c.IsArchived))
            {
                if (!string.IsNullOrEmpty(im.User) && !byId.ContainsKey(im.User))
                {
                    missing.Add(im.User);
                    continue;
                }
                var partner = im.User != null ? byId[im.User] : null;
                chats.Add(new SlackConversation { Id = im.Id, Name = partner?.RealName ?? partner?.Name ?? im.Name, IsIm = true });
            }
            return Tuple.Create(chats, string.Join(",", missing));
        }

        /// <summary>The group chats (several members, no channel) the token sees, with their members.</summary>
        public List<SlackConversation> GetGroupChats(List<SlackUser> users)
        {
            var chats = GetConversations<SlackChannel>("mpim").Where(c => !c.IsArchived)
                .Select(c => new SlackConversation { Id = c.Id, Name = c.Name, IsMPIM = true, IsGroup = true }).ToList();
            LoadMembers(chats, users, true);
            return chats;
        }

        /// <summary>
        /// Fills each chat's Members with the given users who belong to it; for group chats
        /// (isGroupChats) a member not among the given users is kept by its id alone.
        /// </summary>
        public void LoadMembers(List<SlackConversation> conversations, List<SlackUser> users, bool isGroupChats = false)
        {
            var byId = (users ?? new List<SlackUser>()).GroupBy(u => u.Id).ToDictionary(g => g.Key, g => g.First());
            foreach (var conversation in conversations ?? new List<SlackConversation>())
            {
                conversation.Members = GetMembers(conversation.Id)
                    .Where(id => isGroupChats || byId.ContainsKey(id))
                    .Select(id => byId.TryGetValue(id, out var user) ? user : new SlackUser { Id = id }).ToList();
            }
        }

        /// <summary>Slack's "seconds.micro" stamp as a UTC time.</summary>
        public static DateTime FromTs(string ts) =>
            new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(double.Parse(ts, CultureInfo.InvariantCulture));

        public static string ToTs(DateTime time) =>
            (time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString("0.000000", CultureInfo.InvariantCulture);

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
