/*
 * Gives Dropbox access through a bearer token held in Token. GetAccessToken hands back that token
 * while it has not expired; otherwise it runs the browser code flow through CloudSignIn with a
 * fresh state value, exchanges the code at the token endpoint and stores the result. It tries
 * three times in all, skipping cancellations. GetFolderContents and DownloadFile both read Token,
 * so GetAccessToken has to run first, or the calls go out without an Authorization header. Listing
 * follows the has_more/cursor pages and links each entry to its parent folder through a path-keyed
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Services.Cloud.DropBox
{
    /// <summary>
    /// Dropbox through its v2 HTTP API (CloudConfig.DropboxConfig points at it): the sign-in is the
    /// OAuth code flow in the default browser, answered on the redirect address; folders are read with
    /// files/list_folder (and its continue pages) and files with files/download.
    /// </summary>
    public class DropboxService : IDropboxService
    {
        /// <summary>
        /// Counts the first attempt: with retryCount 0 and 1 a failure is retried, and at 2 the
        /// exception propagates.
        /// </summary>
        private const int MaxSignInAttempts = 3;

        public MigrationConfigPackage MigrationConfig { get; set; }

        public CloudToken Token { get; set; }

        private static CloudAppConfig Config => CloudConfig.DropboxConfig;

        public async Task<CloudToken> GetAccessToken(int retryCount, bool forceSignIn)
        {
            // forceSignIn skips this check, so a retry never hands back the token held.
            if (!forceSignIn && Token != null && !string.IsNullOrEmpty(Token.AccessToken) && Token.ExpiresOn > DateTime.Now)
                return Token;
            try
            {
                // A random 32-hex-digit value, sent in the authorize URL and also given to
                // GetAuthorizationCode along with that URL.
                string state = Guid.NewGuid().ToString("N");
                string code = await CloudSignIn.GetAuthorizationCode(Config,
                    $"{Config.AuthBaseUrl}/oauth2/authorize?response_type=code&client_id={Uri.EscapeDataString(Config.ClientId)}&redirect_uri={Uri.EscapeDataString(Config.RedirectUri.ToString())}&state={state}",
                    state);
                // The code is exchanged on a worker thread because PostForm blocks; redirect_uri
                // repeats the one in the authorize request, as the OAuth code exchange requires.
                var reply = await Task.Run(() => CloudRequest.PostForm($"{Config.ApiBaseUrl}/oauth2/token",
                    $"grant_type=authorization_code&code={Uri.EscapeDataString(code)}&client_id={Uri.EscapeDataString(Config.ClientId)}&client_secret={Uri.EscapeDataString(Config.ClientSecret)}&redirect_uri={Uri.EscapeDataString(Config.RedirectUri.ToString())}"));
                // Stored in Token so the listing and download calls use it.
                return Token = CloudRequest.ToCloudToken(reply);
            }
            catch (Exception ex) when (retryCount + 1 < MaxSignInAttempts && !(ex is OperationCanceledException))
            {
                // Only failures that will be retried reach this point; the last failure and any
                // cancellation escape the filter and go to the caller unlogged.
                MigrationConfig?.Logger?.LogException(ex, "Dropbox sign-in failed, trying again: ");
                // forceSignIn is true so the retry runs the sign-in again.
                return await GetAccessToken(retryCount + 1, true);
            }
        }

        public Task<List<FileSystemObject>> GetFolderContents(FileSystemObject folder, bool recursive)
        {
            return Task.Run(() =>
            {
                var items = new List<FileSystemObject>();
                // Keys are matched ignoring case, so a child's parent path finds its folder even
                // when the letter case differs.
                var byPath = new Dictionary<string, FileSystemObject>(StringComparer.OrdinalIgnoreCase);
                // null or "/" becomes "" for the root, and "Docs" becomes "/Docs".
                string folderPath = NormalizePath(folder?.Path);
                if (folder != null)
                    byPath[folderPath] = folder;
                var reply = CloudRequest.PostJson($"{Config.ApiBaseUrl}/2/files/list_folder", Token?.AccessToken,
                    new JObject { ["path"] = folderPath, ["recursive"] = recursive });
                while (true)
                {
                    foreach (var entry in reply["entries"] ?? new JArray())
                    {
                        var item = ToItem(entry);
                        if (item == null)
                            continue;
                        // The parent is the folder listed, or (recursive) the listed folder holding it.
                        string parentPath = ParentPath(item.Path);
                        // For example, listing "/Docs" recursively, "/Docs/Sub/a.txt" gets the Sub
                        // item if Sub was already seen, otherwise the Docs folder itself.
                        item.Parent = byPath.TryGetValue(parentPath, out var parent) ? parent : folder;
                        // Only folders are registered, since only they can be parents of later
                        // entries.
                        if (item.ItemType == SKFileSystemObjectType.Folder)
                            byPath[item.Path] = item;
                        items.Add(item);
                    }
                    // A missing has_more counts as false, which ends the loop after the first
                    // page.
                    if (!((bool?)reply["has_more"] ?? false))
                        break;
                    // A continue call takes only the cursor; the path and recursive setting travel
                    // inside it.
                    reply = CloudRequest.PostJson($"{Config.ApiBaseUrl}/2/files/list_folder/continue", Token?.AccessToken,
                        new JObject { ["cursor"] = (string)reply["cursor"] });
                }
                return items;
            });
        }

        public Task<Stream> DownloadFile(string path)
        {
            return Task.Run<Stream>(() =>
            {
                // The download arguments go in the Dropbox-API-Arg header as compact JSON, because
                // the POST carries no body.
                var headers = new Dictionary<string, string> { ["Dropbox-API-Arg"] = new JObject { ["path"] = NormalizePath(path) }.ToString(Newtonsoft.Json.Formatting.None) };
                // The whole file is read into memory before the stream is returned.
                return new MemoryStream(CloudRequest.GetBytes("POST", $"{Config.ApiBaseUrl}/2/files/download", Token?.AccessToken, headers));
            });
        }

        /// <summary>A list_folder entry as an item; entries other than files and folders (deleted ones) are skipped.</summary>
        private static FileSystemObject ToItem(JToken entry)
        {
            // Any other tag (such as "deleted") returns null, and the caller skips that entry.
            string tag = (string)entry[".tag"];
            SKFileSystemObjectType type;
            if (tag == "folder") type = SKFileSystemObjectType.Folder;
            else if (tag == "file") type = SKFileSystemObjectType.File;
            else return null;
            return new FileSystemObject
            {
                Id = (string)entry["id"],
                Name = (string)entry["name"],
                Path = (string)entry["path_display"],
                ItemType = type,
                Size = (long?)entry["size"],
                ClientModified = (DateTime?)entry["client_modified"],
                ServerModified = (DateTime?)entry["server_modified"],
                SharingInfo = entry["sharing_info"] is JObject sharing ? sharing : null
            };
        }

        /// <summary>Dropbox names the root "" and every other folder "/a/b".</summary>
        private static string NormalizePath(string path)
        {
            if (string.IsNullOrEmpty(path) || path == "/")
                return string.Empty;
            // A leading slash is added to relative paths so they match Dropbox's "/a/b" form.
            return path.StartsWith("/") ? path : "/" + path;
        }

        private static string ParentPath(string path)
        {
            // "/Docs/a.txt" has its last slash at 5 and gives "/Docs"; "/a.txt" (slash at 0) and
            // null (-1) both give "", the root.
            int index = path?.LastIndexOf('/') ?? -1;
            return index <= 0 ? string.Empty : path.Substring(0, index);
        }
    }
}
