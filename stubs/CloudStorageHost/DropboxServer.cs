// Stand-in for the Dropbox v2 HTTP API. It is not Dropbox: it holds one account's files and folders
// in memory, keyed by path, and answers files/list_folder (PageSize entries a page, recursive or not),
// files/list_folder/continue and files/download (path in the Dropbox-API-Arg header); an unknown path
// answers 409 with a path/not_found error, as Dropbox does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudStorageHost
{
    public class DropboxServer : CloudServerBase
    {
        private int _nextId = 1;

        /// <summary>Entries as list_folder returns them (".tag", name, path_display, path_lower, id, size, client_modified ...).</summary>
        public List<JObject> Entries { get; } = new List<JObject>();
        public Dictionary<string, byte[]> Contents { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public int PageSize { get; set; } = 100;

        private DropboxServer(string baseUrl) : base(baseUrl) { }

        public static DropboxServer Start(string baseUrl)
        {
            var server = new DropboxServer(baseUrl);
            server.StartListening();
            return server;
        }

        public JObject AddFolder(string path, bool shared = false)
        {
            return Add("folder", path, null, shared);
        }

        /// <summary>Adds a file its client (and the server) last modified now.</summary>
        public JObject AddFile(string path, byte[] content, bool shared = false)
        {
            return Add("file", path, content, shared);
        }

        private JObject Add(string tag, string path, byte[] content, bool shared)
        {
            lock (SyncRoot)
            {
                var entry = new JObject
                {
                    [".tag"] = tag, ["name"] = path.Substring(path.LastIndexOf('/') + 1), ["path_display"] = path,
                    ["path_lower"] = path.ToLowerInvariant(), ["id"] = "id:" + (_nextId++)
                };
                // File entries carry no rev, which Dropbox's file metadata always has, and
                // sharing_info holds only read_only.
                if (tag == "file")
                {
                    entry["size"] = content.Length;
                    entry["client_modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    entry["server_modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    Contents[path] = content;
                }
                if (shared)
                    entry["sharing_info"] = new JObject { ["read_only"] = false };
                Entries.Add(entry);
                return entry;
            }
        }

        protected override void Answer(HttpListenerContext ctx, string path, string body, string userId)
        {
            if (path == "/2/files/list_folder" || path == "/2/files/list_folder/continue")
            {
                var args = JObject.Parse(string.IsNullOrEmpty(body) ? "{}" : body);
                string folder, cursor = (string)args["cursor"];
                bool recursive;
                int offset = 0;
                if (cursor != null)
                {
                    var parts = Encoding.UTF8.GetString(Convert.FromBase64String(cursor)).Split('|');
                    offset = int.Parse(parts[0]);
                    recursive = parts[1] == "1";
                    folder = parts[2];
                }
                else
                {
                    folder = ((string)args["path"] ?? "").ToLowerInvariant();
                    recursive = (bool?)args["recursive"] ?? false;
                }
                // A path that names a file also answers not_found here, where Dropbox answers
                // not_folder.
                if (folder != "" && !Entries.Any(e => (string)e["path_lower"] == folder && (string)e[".tag"] == "folder"))
                {
                    NotFound(ctx);
                    return;
                }
                var listed = Entries.Where(e =>
                {
                    string p = (string)e["path_lower"];
                    if (!p.StartsWith(folder + "/")) return false;
                    return recursive || p.IndexOf('/', folder.Length + 1) < 0;
                }).ToList();
                // The request's limit argument is ignored and each page holds PageSize entries,
                // unlike Dropbox, which reads limit.
                var page = listed.Skip(offset).Take(PageSize).ToList();
                bool hasMore = offset + page.Count < listed.Count;
                string next = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{offset + page.Count}|{(recursive ? 1 : 0)}|{folder}"));
                ReplyJson(ctx, 200, new JObject { ["entries"] = new JArray(page), ["cursor"] = next, ["has_more"] = hasMore });
                return;
            }
            if (path == "/2/files/download")
            {
                var arg = JObject.Parse(ctx.Request.Headers["Dropbox-API-Arg"] ?? "{}");
                // Only a path is looked up here, where Dropbox also accepts an id: or rev: form
                // for the file.
                if (Contents.TryGetValue((string)arg["path"] ?? "", out var bytes))
                {
                    ReplyBytes(ctx, bytes);
                    return;
                }
                NotFound(ctx);
                return;
            }
            ReplyJson(ctx, 404, new JObject { ["error_summary"] = "unknown_endpoint" });
        }

        private static void NotFound(HttpListenerContext ctx)
        {
            ReplyJson(ctx, 409, new JObject { ["error_summary"] = "path/not_found/", ["error"] = new JObject { [".tag"] = "path", ["path"] = new JObject { [".tag"] = "not_found" } } });
        }
    }
}
