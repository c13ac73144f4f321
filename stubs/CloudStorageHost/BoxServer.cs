// Stand-in for the Box 2.0 REST API. It is not Box: it holds an enterprise's users and groups and a
// folder tree in memory (the root folder is "0"), and answers users/me, users (admins and co-admins
// only: others get 403), groups, folders/{id}/items (limit/offset pages; the As-User header lets an
// admin read as a user that is not itself an admin) and files/{id}/content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace CloudStorageHost
{
    public class BoxServer : CloudServerBase
    {
        private int _nextId = 100;

        public List<JObject> Users { get; } = new List<JObject>();
        public List<JObject> Groups { get; } = new List<JObject>();
        /// <summary>Files and folders; "parent" holds the folder's id, "owned_by" the owner.</summary>
        public List<JObject> Items { get; } = new List<JObject>();
        public Dictionary<string, byte[]> Contents { get; } = new Dictionary<string, byte[]>();

        private BoxServer(string baseUrl) : base(baseUrl) { }

        public static BoxServer Start(string baseUrl)
        {
            var server = new BoxServer(baseUrl);
            server.StartListening();
            return server;
        }

        /// <summary>Adds a user (role "admin", "coadmin" or "user") and returns its id.</summary>
        public string AddUser(string name, string login, string role = "user")
        {
            lock (SyncRoot)
            {
                string id = (_nextId++).ToString();
                Users.Add(new JObject { ["type"] = "user", ["id"] = id, ["name"] = name, ["login"] = login, ["status"] = "active", ["role"] = role });
                return id;
            }
        }

        public string AddGroup(string name)
        {
            lock (SyncRoot)
            {
                string id = (_nextId++).ToString();
                Groups.Add(new JObject { ["type"] = "group", ["id"] = id, ["name"] = name });
                return id;
            }
        }

        /// <summary>Adds a folder created (and last modified) now.</summary>
        public string AddFolder(string parentId, string name, string ownerId)
        {
            return AddItem("folder", parentId, name, ownerId, null, null);
        }

        public string AddFile(string parentId, string name, string ownerId, byte[] content, JObject sharedLink = null)
        {
            return AddItem("file", parentId, name, ownerId, content, sharedLink);
        }

        private string AddItem(string type, string parentId, string name, string ownerId, byte[] content, JObject sharedLink)
        {
            var createdAt = DateTimeOffset.Now;
            lock (SyncRoot)
            {
                string id = (_nextId++).ToString();
                var owner = Mini(ownerId);
                Items.Add(new JObject
                {
                    ["type"] = type, ["id"] = id, ["name"] = name, ["size"] = content?.Length ?? 0,
                    ["created_at"] = createdAt.ToString("yyyy-MM-ddTHH:mm:sszzz"), ["modified_at"] = createdAt.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                    ["created_by"] = owner, ["modified_by"] = owner, ["owned_by"] = owner,
                    ["shared_link"] = sharedLink, ["parent"] = new JObject { ["type"] = "folder", ["id"] = parentId }
                });
                if (content != null) Contents[id] = content;
                return id;
            }
        }

        private JObject Mini(string userId)
        {
            var user = Users.FirstOrDefault(u => (string)u["id"] == userId);
            return new JObject { ["type"] = "user", ["id"] = userId, ["name"] = (string)user?["name"], ["login"] = (string)user?["login"] };
        }

        private bool IsAdmin(string userId)
        {
            string role = (string)Users.FirstOrDefault(u => (string)u["id"] == userId)?["role"];
            return role == "admin" || role == "coadmin";
        }

        protected override void Answer(HttpListenerContext ctx, string path, string body, string userId)
        {
            string asUser = ctx.Request.Headers["As-User"];
            if (!string.IsNullOrEmpty(asUser))
            {
                // Only an admin may read as another user, and never as another admin.
                if (!IsAdmin(userId) || (asUser != userId && IsAdmin(asUser)))
                {
                    ReplyJson(ctx, 403, new JObject { ["type"] = "error", ["status"] = 403, ["code"] = "access_denied_insufficient_permissions" });
                    return;
                }
                userId = asUser;
            }
            var query = ctx.Request.QueryString;
            int limit = IntArg(query, "limit", 100), offset = IntArg(query, "offset", 0);
            string[] parts = path.Trim('/').Split('/');
            if (path == "/2.0/users/me")
            {
                ReplyJson(ctx, 200, Users.First(u => (string)u["id"] == userId));
                return;
            }
            if (path == "/2.0/users" || path == "/2.0/groups")
            {
                if (!IsAdmin(userId))
                {
                    ReplyJson(ctx, 403, new JObject { ["type"] = "error", ["status"] = 403, ["code"] = "access_denied_insufficient_permissions" });
                    return;
                }
                ReplyJson(ctx, 200, Page(path == "/2.0/users" ? Users : Groups, limit, offset));
                return;
            }
            if (parts.Length == 4 && parts[1] == "folders" && parts[3] == "items")
            {
                string folderId = parts[2];
                // At the root each user sees what it owns and what was shared with it (a shared link).
                var children = Items.Where(i => (string)i["parent"]["id"] == folderId)
                    .Where(i => folderId != "0" || (string)i["owned_by"]["id"] == userId || i["shared_link"] is JObject)
                    .ToList();
                ReplyJson(ctx, 200, Page(children, limit, offset));
                return;
            }
            if (parts.Length == 4 && parts[1] == "files" && parts[3] == "content" && Contents.TryGetValue(parts[2], out var bytes))
            {
                ReplyBytes(ctx, bytes);
                return;
            }
            ReplyJson(ctx, 404, new JObject { ["type"] = "error", ["status"] = 404, ["code"] = "not_found" });
        }

        private static JObject Page(List<JObject> all, int limit, int offset)
        {
            return new JObject { ["total_count"] = all.Count, ["offset"] = offset, ["limit"] = limit, ["entries"] = new JArray(all.Skip(offset).Take(limit)) };
        }
    }
}
