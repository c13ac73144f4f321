// Stand-in for the OneDrive paths of Microsoft Graph (driveItem REST). Each user has one drive
// ("drive-{userId}") holding folders and files in memory; items can be shared with other users.
// Answers: /me/drive (its webUrl the user's OneDrive library on the SharePoint stand-in), /me/drive/root/children, /me/drive/sharedWithMe,
// /me/drive/items/{id}/children and /content, /drives/{driveId}/items/{id}/children and /content.
// A listing answers PageSize items a page, with @odata.nextLink ($skiptoken) while more follow.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace GraphHost
{
    public partial class GraphServer
    {
        private readonly Dictionary<string, List<JObject>> _driveItems = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> _driveContent = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, List<JObject>> _sharedWithMe = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>How many items a drive listing answers a page.</summary>
        public int DrivePageSize { get; set; } = 200;

        public static string DriveIdOf(string userId) => "drive-" + userId;

        /// <summary>
        /// Adds a folder (content null) or a file to a user's drive under parentId (null: the root) and returns it.
        /// </summary>
        public JObject AddDriveItem(string userId, string parentId, string name, byte[] content = null, DateTime? modified = null)
        {
            lock (SyncRoot)
            {
                var user = Items("users").FirstOrDefault(u => (string)u["id"] == userId);
                string driveId = DriveIdOf(userId);
                var items = DriveItems(driveId);
                string parent = parentId ?? "root";
                var parentItem = items.FirstOrDefault(i => (string)i["id"] == parent);
                string parentPath = parent == "root" ? "/drive/root:" : (string)parentItem?["parentReference"]?["path"] + "/" + parentItem?["name"];
                string when = (modified ?? DateTime.UtcNow).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                var who = new JObject { ["user"] = new JObject { ["id"] = userId, ["displayName"] = user?["displayName"] } };
                var item = new JObject
                {
                    ["id"] = NewId(),
                    ["name"] = name,
                    ["size"] = content?.Length ?? 0,
                    ["createdDateTime"] = when,
                    ["lastModifiedDateTime"] = when,
                    ["createdBy"] = who,
                    ["lastModifiedBy"] = who.DeepClone(),
                    ["fileSystemInfo"] = new JObject { ["createdDateTime"] = when, ["lastModifiedDateTime"] = when },
                    ["parentReference"] = new JObject { ["driveId"] = driveId, ["id"] = parent, ["path"] = parentPath },
                    ["webUrl"] = SharePointRootUrl + "/personal/" + userId + "/Documents" + parentPath.Substring("/drive/root:".Length) + "/" + name
                };
                if (content == null)
                    item["folder"] = new JObject { ["childCount"] = 0 };
                else
                {
                    // Every file is typed application/octet-stream here, whatever its name, while
                    // Graph gives each file the MIME type of its content.
                    item["file"] = new JObject { ["mimeType"] = "application/octet-stream" };
                    _driveContent[(string)item["id"]] = content;
                    // This download address is only the plain /content path of this server, with
                    // no time limit. Graph's downloadUrl is a short-lived address that needs no
                    // authorization header.
                    item["@microsoft.graph.downloadUrl"] = $"{BaseUrl}/drives/{driveId}/items/{item["id"]}/content";
                }
                items.Add(item);
                return item;
            }
        }

        /// <summary>Shares an item of ownerId's drive with a user: it shows in that user's sharedWithMe.</summary>
        public void ShareDriveItem(string ownerId, string itemId, string withUserId)
        {
            lock (SyncRoot)
            {
                string driveId = DriveIdOf(ownerId);
                var item = DriveItems(driveId).First(i => (string)i["id"] == itemId);
                if (!_sharedWithMe.TryGetValue(withUserId, out var list)) _sharedWithMe[withUserId] = list = new List<JObject>();
                var remote = new JObject { ["id"] = item["id"], ["name"] = item["name"], ["size"] = item["size"], ["parentReference"] = new JObject { ["driveId"] = driveId } };
                if (item["folder"] != null) remote["folder"] = new JObject(); else remote["file"] = item["file"].DeepClone();
                list.Add(new JObject
                {
                    ["id"] = item["id"],
                    ["name"] = item["name"],
                    ["size"] = item["size"],
                    ["createdDateTime"] = item["createdDateTime"],
                    ["lastModifiedDateTime"] = item["lastModifiedDateTime"],
                    ["createdBy"] = item["createdBy"].DeepClone(),
                    ["lastModifiedBy"] = item["lastModifiedBy"].DeepClone(),
                    ["fileSystemInfo"] = item["fileSystemInfo"].DeepClone(),
                    ["parentReference"] = new JObject { ["driveId"] = driveId },
                    ["webUrl"] = item["webUrl"],
                    ["remoteItem"] = remote
                });
            }
        }

        /// <summary>
        /// The address of the user's OneDrive library (SharePointRootUrl/personal/{userId}/Documents);
        /// its site and "Documents" library are made on the SharePoint stand-in running there, when
        /// one runs and has none yet.
        /// </summary>
        private string AddPersonalSite(string userId, string displayName)
        {
            string site = "/personal/" + userId;
            try
            {
                var sharePoint = SharePointHost.SharePointServer.At(SharePointRootUrl);
                lock (sharePoint.SyncRoot)
                {
                    var web = sharePoint.FindWeb(site) ?? sharePoint.AddWeb(site, displayName ?? userId);
                    if (web.GetListByUrl("Documents") == null)
                        web.AddList("Documents", "Documents", true);
                }
            }
            catch (WebException) { }
            return SharePointRootUrl + site + "/Documents";
        }

        private List<JObject> DriveItems(string driveId)
        {
            if (!_driveItems.TryGetValue(driveId, out var items)) _driveItems[driveId] = items = new List<JObject>();
            return items;
        }

        /// <summary>Answers a drive path (true), or leaves the request to the other paths (false).</summary>
        private bool AnswerDrive(HttpListenerContext ctx, string path, string skipToken, string callerId)
        {
            string[] seg = path.Split('/');
            string driveId, rest;
            if (seg.Length >= 2 && seg[0] == "me" && seg[1] == "drive")
            {
                if (callerId == null) return false;
                driveId = DriveIdOf(callerId);
                rest = string.Join("/", seg.Skip(2));
            }
            else if (seg.Length >= 2 && seg[0] == "drives")
            {
                // Any caller may name any drive id here, including another user's, and read its
                // listings and content. Graph answers only drives the caller can access.
                driveId = seg[1];
                rest = string.Join("/", seg.Skip(2));
            }
            else
                return false;

            var r = rest.Split('/');
            if (rest == "" && seg[0] == "me")
            {
                var user = Items("users").FirstOrDefault(u => (string)u["id"] == callerId);
                Reply(ctx, 200, new JObject
                {
                    ["id"] = driveId,
                    ["driveType"] = "business",
                    ["webUrl"] = AddPersonalSite(callerId, (string)user?["displayName"]),
                    ["owner"] = new JObject { ["user"] = new JObject { ["id"] = callerId, ["displayName"] = user?["displayName"] } }
                });
                return true;
            }
            if (rest == "sharedWithMe" && seg[0] == "me")
            {
                _sharedWithMe.TryGetValue(callerId, out var shared);
                ReplyPage(ctx, path, shared ?? new List<JObject>(), skipToken);
                return true;
            }
            string itemId = null, action = null;
            if (r.Length == 2 && r[0] == "root" && r[1] == "children") { itemId = "root"; action = "children"; }
            else if (r.Length == 3 && r[0] == "items") { itemId = r[1]; action = r[2]; }
            if (itemId == null) { Reply(ctx, 404, Error("itemNotFound", "The resource could not be found.")); return true; }

            var items = DriveItems(driveId);
            if (itemId != "root" && !items.Any(i => (string)i["id"] == itemId)) { Reply(ctx, 404, Error("itemNotFound", "Item not found: " + itemId)); return true; }
            if (action == "children")
            {
                var children = items.Where(i => (string)i["parentReference"]["id"] == itemId).Select(i =>
                {
                    var copy = (JObject)i.DeepClone();
                    if (copy["folder"] != null) copy["folder"]["childCount"] = items.Count(c => (string)c["parentReference"]["id"] == (string)i["id"]);
                    return copy;
                }).ToList();
                ReplyPage(ctx, path, children, skipToken);
                return true;
            }
            // The bytes are sent straight back with 200. Graph answers /content with a 302
            // redirect to the item's download address.
            if (action == "content" && _driveContent.TryGetValue(itemId, out var bytes))
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                return true;
            }
            Reply(ctx, 404, Error("itemNotFound", "The resource could not be found."));
            return true;
        }

        private void ReplyPage(HttpListenerContext ctx, string path, List<JObject> items, string skipToken)
        {
            // The skip token is just the item offset: "200" starts at the 201st item, and a token
            // that does not parse starts again at the first page. Graph's $skiptoken is an opaque
            // value.
            int.TryParse(skipToken, out int skip);
            var reply = new JObject { ["value"] = new JArray(items.Skip(skip).Take(DrivePageSize)) };
            if (skip + DrivePageSize < items.Count)
                reply["@odata.nextLink"] = $"{BaseUrl}/{path}?$skiptoken={skip + DrivePageSize}";
            Reply(ctx, 200, reply);
        }
    }
}
