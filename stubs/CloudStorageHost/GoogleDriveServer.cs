// Stand-in for the Google Drive v2 REST API. It is not Google Drive: it holds one account's files in
// memory and answers about, files (the queries "'<id>' in parents", "'root' in parents" and
// "sharedWithMe", each with "and trashed=false"; maxResults/pageToken pages), files/{id}?alt=media and,
// for Google's own documents (no binary content), files/{id}/export?mimeType=... from the exports seeded per document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CloudStorageHost
{
    public class GoogleDriveServer : CloudServerBase
    {
        public const string FolderMimeType = "application/vnd.google-apps.folder";
        private int _nextId = 1;

        public JObject About { get; } = new JObject { ["name"] = "Drive User", ["user"] = new JObject { ["displayName"] = "Drive User", ["emailAddress"] = "user@example.com" } };
        /// <summary>Files as files.list returns them; "parents" holds {id, isRoot}; "shared" marks items shared with the account.</summary>
        public List<JObject> Files { get; } = new List<JObject>();
        public Dictionary<string, byte[]> Contents { get; } = new Dictionary<string, byte[]>();
        /// <summary>A native document's exported content by target MIME type, keyed by file id.</summary>
        public Dictionary<string, Dictionary<string, byte[]>> Exports { get; } = new Dictionary<string, Dictionary<string, byte[]>>();

        private GoogleDriveServer(string baseUrl) : base(baseUrl) { }

        public static GoogleDriveServer Start(string baseUrl)
        {
            var server = new GoogleDriveServer(baseUrl);
            server.StartListening();
            return server;
        }

        /// <summary>
        /// Adds a folder (content null) or a file under parentId ("root" for My Drive) and returns its id; a mimeType (content null)
        /// makes a native document. A sharingUser ({displayName, emailAddress}) owns it and shared it with the account; the account
        /// (About) made its last change, now.
        /// </summary>
        public string Add(string parentId, string title, byte[] content, JObject sharingUser = null, string mimeType = null)
        {
            bool sharedWithMe = sharingUser != null;
            var createdDate = DateTime.UtcNow;
            lock (SyncRoot)
            {
                string id = "gd" + (_nextId++);
                var file = new JObject
                {
                    ["id"] = id, ["title"] = title, ["mimeType"] = mimeType ?? (content == null ? FolderMimeType : "application/octet-stream"),
                    ["createdDate"] = createdDate.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), ["modifiedDate"] = createdDate.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                    ["ownerNames"] = new JArray(sharedWithMe ? (string)sharingUser["displayName"] : (string)About["name"]), ["lastModifyingUserName"] = (string)About["name"],
                    ["parents"] = new JArray(new JObject { ["id"] = parentId, ["isRoot"] = parentId == "root" }), ["labels"] = new JObject { ["trashed"] = false },
                    ["shared"] = sharedWithMe
                };
                if (sharedWithMe) file["sharingUser"] = sharingUser;
                if (content != null) { file["fileSize"] = content.Length.ToString(); Contents[id] = content; }
                Files.Add(file);
                return id;
            }
        }

        protected override void Answer(HttpListenerContext ctx, string path, string body, string userId)
        {
            if (path == "/drive/v2/about")
            {
                ReplyJson(ctx, 200, About);
                return;
            }
            if (path == "/drive/v2/files")
            {
                string q = ctx.Request.QueryString["q"] ?? "";
                IEnumerable<JObject> listed = Files;
                var inParents = Regex.Match(q, @"'([^']+)' in parents");
                if (inParents.Success)
                    listed = listed.Where(f => f["parents"].Any(p => (string)p["id"] == inParents.Groups[1].Value));
                if (q.Contains("sharedWithMe"))
                    listed = listed.Where(f => (bool)f["shared"]);
                if (q.Contains("trashed=false"))
                    listed = listed.Where(f => !(bool)f["labels"]["trashed"]);
                var all = listed.ToList();
                int max = IntArg(ctx.Request.QueryString, "maxResults", 100), offset = IntArg(ctx.Request.QueryString, "pageToken", 0);
                var reply = new JObject { ["items"] = new JArray(all.Skip(offset).Take(max)) };
                if (offset + max < all.Count) reply["nextPageToken"] = (offset + max).ToString();
                ReplyJson(ctx, 200, reply);
                return;
            }
            if (path.StartsWith("/drive/v2/files/") && ctx.Request.QueryString["alt"] == "media" && Contents.TryGetValue(path.Substring(16), out var bytes))
            {
                ReplyBytes(ctx, bytes);
                return;
            }
            var export = Regex.Match(path, "^/drive/v2/files/([^/]+)/export$");
            if (export.Success && Exports.TryGetValue(export.Groups[1].Value, out var formats) && formats.TryGetValue(ctx.Request.QueryString["mimeType"] ?? "", out var exported))
            {
                ReplyBytes(ctx, exported);
                return;
            }
            ReplyJson(ctx, 404, new JObject { ["error"] = new JObject { ["code"] = 404, ["message"] = "File not found" } });
        }
    }
}
