/*
 * Reads a Google Drive account through its v2 REST API with the bearer token held in Token.
 * GetAccessToken reuses that token until ExpiresOn; otherwise it gets a code through CloudSignIn
 * with a read-only Drive scope, exchanges it at the token endpoint and stores the result, trying
 * three times in all. GetCurrentUserDetails, GetFolderItems and DownloadFile are blocking calls
 * that all read Token, so sign-in comes first. Listing builds a Drive search query for a folder,
 * the top of My Drive or the shared items, and collects every page. Downloads pick the export
 * endpoint for Google-native documents and alt=media for all other files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Services.Cloud.GoogleDrive
{
    /// <summary>
    /// Google Drive through its v2 REST API (CloudConfig.GoogleDriveConfig points at it): files are
    /// listed with a parents query a page at a time (nextPageToken), trashed ones left out.
    /// </summary>
    public class GoogleDriveService : IGoogleDriveService
    {
        /// <summary>
        /// Three attempts in all: a failure at retryCount 0 or 1 is retried, and one at 2
        /// propagates.
        /// </summary>
        private const int MaxSignInAttempts = 3;

        public MigrationConfigPackage MigrationConfig { get; set; }

        public CloudToken Token { get; set; }

        public string LoginEmailAddress { get; set; }

        private static CloudAppConfig Config => CloudConfig.GoogleDriveConfig;

        /// <summary>
        /// Every data call below is built on this v2 prefix.
        /// </summary>
        private string Api => Config.ApiBaseUrl + "/drive/v2";

        public async Task<CloudToken> GetAccessToken(int retryCount, bool forceSignIn)
        {
            // The held token is reused while unexpired unless forceSignIn asks for a new sign-in.
            if (!forceSignIn && Token != null && !string.IsNullOrEmpty(Token.AccessToken) && Token.ExpiresOn > DateTime.Now)
                return Token;
            try
            {
                string state = Guid.NewGuid().ToString("N");
                // Only the drive.readonly scope is requested, so the token can list and download
                // but not change files.
                string code = await CloudSignIn.GetAuthorizationCode(Config,
                    $"{Config.AuthBaseUrl}/o/oauth2/auth?response_type=code&client_id={Uri.EscapeDataString(Config.ClientId)}&redirect_uri={Uri.EscapeDataString(Config.RedirectUri.ToString())}&scope={Uri.EscapeDataString("https://www.googleapis.com/auth/drive.readonly")}&state={state}",
                    state);
                // The code is exchanged at AuthBaseUrl's token path on a worker thread, since
                // PostForm blocks.
                var reply = await Task.Run(() => CloudRequest.PostForm($"{Config.AuthBaseUrl}/oauth2/token",
                    $"grant_type=authorization_code&code={Uri.EscapeDataString(code)}&client_id={Uri.EscapeDataString(Config.ClientId)}&client_secret={Uri.EscapeDataString(Config.ClientSecret)}&redirect_uri={Uri.EscapeDataString(Config.RedirectUri.ToString())}"));
                return Token = CloudRequest.ToCloudToken(reply);
            }
            catch (Exception ex) when (retryCount + 1 < MaxSignInAttempts && !(ex is OperationCanceledException))
            {
                MigrationConfig?.Logger?.LogException(ex, "Google Drive sign-in failed, trying again: ");
                // forceSignIn makes the retry sign in afresh; cancellations and the third failure
                // are not caught.
                return await GetAccessToken(retryCount + 1, true);
            }
        }

        public GDAbout GetCurrentUserDetails()
        {
            // The reply's name and user become the GDAbout; a user that is not an object comes
            // back as null.
            var reply = CloudRequest.GetJson(Api + "/about", Token?.AccessToken);
            return new GDAbout { Name = (string)reply["name"], User = ToUser(reply["user"]) };
        }

        public GDItemList GetFolderItems(GDItem folder, bool sharedWithMe)
        {
            // A null folder, an empty id or the id "0" all mean the top level.
            string folderId = folder == null || string.IsNullOrEmpty(folder.Id) || folder.Id == "0" ? null : folder.Id;
            // Single quotes in an id are backslash-escaped inside the quoted literal, e.g. ab'c
            // gives 'ab\'c' in parents.
            string query = folderId != null ? $"'{folderId.Replace("'", "\\'")}' in parents"
                : sharedWithMe ? "sharedWithMe" : "'root' in parents";
            // Every query excludes trash, e.g. "sharedWithMe and trashed=false".
            query += " and trashed=false";
            var list = new GDItemList();
            string pageToken = null;
            do
            {
                // The query is URL-escaped and asks for up to 1000 items per page; pages after the
                // first add the token from the previous reply.
                string url = $"{Api}/files?maxResults=1000&q={Uri.EscapeDataString(query)}" + (pageToken == null ? "" : "&pageToken=" + Uri.EscapeDataString(pageToken));
                var reply = CloudRequest.GetJson(url, Token?.AccessToken);
                foreach (var entry in reply["items"] ?? new JArray())
                    list.Items.Add(ToItem(entry));
                // A missing or empty nextPageToken ends the loop, so a single-page folder costs
                // one call.
                pageToken = (string)reply["nextPageToken"];
            } while (!string.IsNullOrEmpty(pageToken));
            return list;
        }

        /// <summary>Google's own Docs, Sheets and Slides hold no binary content: Drive serves them only exported, here to the Office format whose extension the imported file takes.</summary>
        private static readonly Dictionary<string, (string MimeType, string Extension)> ExportFormats = new Dictionary<string, (string, string)>
        {
            ["application/vnd.google-apps.document"] = ("application/vnd.openxmlformats-officedocument.wordprocessingml.document", ".docx"),
            ["application/vnd.google-apps.spreadsheet"] = ("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ".xlsx"),
            ["application/vnd.google-apps.presentation"] = ("application/vnd.openxmlformats-officedocument.presentationml.presentation", ".pptx")
        };

        /// <summary>The extension a file of this MIME type is imported with when Drive exports it; null for files with binary content.</summary>
        public static string ExportExtension(string mimeType) => mimeType != null && ExportFormats.TryGetValue(mimeType, out var format) ? format.Extension : null;

        public Stream DownloadFile(GDItem file)
        {
            // For example, a Google Doc goes to /files/{id}/export with the .docx MIME type, while
            // a PDF goes to /files/{id}?alt=media.
            string url = $"{Api}/files/{Uri.EscapeDataString(file.Id)}" + (file.MimeType != null && ExportFormats.TryGetValue(file.MimeType, out var format)
                ? "/export?mimeType=" + Uri.EscapeDataString(format.MimeType) : "?alt=media");
            // The content is buffered in full in memory before the stream is returned.
            return new MemoryStream(CloudRequest.GetBytes("GET", url, Token?.AccessToken));
        }

        private static GDItem ToItem(JToken json)
        {
            string mimeType = (string)json["mimeType"];
            // Each parent becomes a stub GDItem holding only its id, isRoot flag and parentLink.
            var parents = (json["parents"] as JArray ?? new JArray())
                .Select(p => new GDItem { Id = (string)p["id"], IsRoot = (bool?)p["isRoot"] ?? false, Url = (string)p["parentLink"] })
                .ToList();
            // Type is Folder for any MIME type containing "folder"
            // (application/vnd.google-apps.folder); ParentUrl is the first parent's link, or null
            // with no parents.
            return new GDItem
            {
                Id = (string)json["id"],
                Title = (string)json["title"],
                MimeType = mimeType,
                Type = mimeType != null && mimeType.Contains("folder") ? ItemType.Folder : ItemType.File,
                FileSize = (long?)json["fileSize"],
                CreatedDate = Text(json["createdDate"]),
                ModifiedDate = Text(json["modifiedDate"]),
                OwnerNames = (json["ownerNames"] as JArray ?? new JArray()).Select(o => (string)o).ToList(),
                LastModifyingUserName = (string)json["lastModifyingUserName"],
                Parents = parents,
                ParentUrl = parents.FirstOrDefault()?.Url,
                SharingUser = ToUser(json["sharingUser"]),
                Url = (string)json["selfLink"]
            };
        }

        private static GDUser ToUser(JToken json)
        {
            // A missing, null or non-object token gives null instead of an empty user.
            if (json == null || json.Type != JTokenType.Object)
                return null;
            return new GDUser { DisplayName = (string)json["displayName"], EmailAddress = (string)json["emailAddress"] };
        }

        private static string Text(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;
            // CloudRequest's parse turns ISO date strings into Date tokens, so they are written
            // back as text with milliseconds and the zone (K); other values are returned as their
            // string.
            return value.Type == JTokenType.Date ? ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fffK") : (string)value;
        }
    }
}
