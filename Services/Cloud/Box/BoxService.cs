/*
 * Talks to Box over HTTP for sign-in, user and group lookup, folder listing and file download.
 * Token calls replace BoxToken and clear LoginUser and UserId, and later requests carry BoxToken's
 * access token. UserId, when set, is sent as the As-User header unless a call names another user.
 * Listings go through ReadPages, which pages lazily, and the JSON entries are mapped to Box models
 * by the To helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Newtonsoft.Json.Linq;

namespace Cyrenex.SPMigrator.Services.Cloud.Box
{
    /// <summary>
    /// Box through its 2.0 REST API (CloudConfig.BoxConfig points at it). Lists are read a page at a
    /// time (limit/offset); an admin reads another user's items with the As-User header.
    /// </summary>
    public class BoxService : IBoxService
    {
        /// <summary>
        /// This is the limit sent with every page request.
        /// </summary>
        private const int PageSize = 1000;
        private const string ItemFields = "type,id,name,size,created_at,modified_at,created_by,modified_by,owned_by,shared_link,parent";

        public MigrationConfigPackage MigrationConfig { get; set; }

        public CloudToken BoxToken { get; set; }

        public BoxUserOrGroup LoginUser { get; set; }

        public string UserId { get; set; }

        private static CloudAppConfig Config => CloudConfig.BoxConfig;

        private string Api => Config.ApiBaseUrl + "/2.0";

        public CloudToken InitializeAccessToken(string requestParameter)
        {
            var reply = CloudRequest.PostForm(Config.AuthBaseUrl + "/oauth2/token", requestParameter);
            BoxToken = CloudRequest.ToCloudToken(reply);
            // A new token clears the previous account's user and browse-as id, so no listing runs
            // as a user from an earlier sign-in.
            LoginUser = null;
            UserId = string.Empty;
            return BoxToken;
        }

        public void RevokeAccessToken(string requestParameter)
        {
            CloudRequest.PostForm(Config.AuthBaseUrl + "/oauth2/revoke", requestParameter);
            BoxToken = null;
            LoginUser = null;
            UserId = string.Empty;
        }

        public BoxUserOrGroup GetCurrentUserDetails()
        {
            // The result is also stored in LoginUser. A reply that is not a JSON object leaves
            // LoginUser null.
            return LoginUser = ToUserOrGroup(CloudRequest.GetJson(Api + "/users/me", BoxToken?.AccessToken));
        }

        public List<BoxUserOrGroup> GetUsersOrGroups(bool includeGroups)
        {
            // Users come first and groups are appended after them. Both are read through every
            // page without an As-User header.
            var result = ReadPages(Api + "/users?fields=type,id,name,login,status,role", null).Select(ToUserOrGroup).ToList();
            if (includeGroups)
                result.AddRange(ReadPages(Api + "/groups?fields=type,id,name", null).Select(ToUserOrGroup));
            return result;
        }

        public List<BoxItem> GetFolderItems(BoxItem folder, string asUserId = null)
        {
            string asUser = string.IsNullOrEmpty(asUserId) ? UserId : asUserId;
            // An empty or missing folder id lists the root, id "0".
            string folderId = string.IsNullOrEmpty(folder?.Id) ? "0" : folder.Id;
            return ReadPages($"{Api}/folders/{Uri.EscapeDataString(folderId)}/items?fields={ItemFields}", asUser)
                .Select(entry =>
                {
                    var item = ToItem(entry);
                    item.Parent = folder;
                    // Each item records the user it was read as (null when none), and Parent links
                    // it to the folder object passed in.
                    item.AsUserId = string.IsNullOrEmpty(asUser) ? null : asUser;
                    return item;
                }).ToList();
        }

        public Stream DownloadFile(BoxItem file, string asUserId = null)
        {
            string asUser = string.IsNullOrEmpty(asUserId) ? UserId : asUserId;
            // The whole file content is read into memory before a stream over it is returned.
            return new MemoryStream(CloudRequest.GetBytes("GET", $"{Api}/files/{Uri.EscapeDataString(file.Id)}/content", BoxToken?.AccessToken, AsUserHeader(asUser)));
        }

        /// <summary>Every entry of a paged list (offset/limit until total_count is reached).</summary>
        private IEnumerable<JToken> ReadPages(string url, string asUser)
        {
            int offset = 0;
            while (true)
            {
                string separator = url.Contains("?") ? "&" : "?";
                // Iteration is lazy: each page is requested only when the caller enumerates past
                // the previous one.
                var reply = CloudRequest.GetJson($"{url}{separator}limit={PageSize}&offset={offset}", BoxToken?.AccessToken, AsUserHeader(asUser));
                var entries = reply["entries"] as JArray ?? new JArray();
                foreach (var entry in entries)
                    yield return entry;
                // For example, with total_count 2500 the offsets run 0, 1000 and 2000, and the
                // loop stops after the third page at offset 2500. A missing total_count equals the
                // offset, so only one page is read. An empty page stops the loop even when the
                // total is not reached.
                offset += entries.Count;
                int total = (int?)reply["total_count"] ?? offset;
                if (entries.Count == 0 || offset >= total)
                    yield break;
            }
        }

        private static Dictionary<string, string> AsUserHeader(string asUser)
        {
            // When no user is named, this returns null rather than an empty As-User header.
            return string.IsNullOrEmpty(asUser) ? null : new Dictionary<string, string> { ["As-User"] = asUser };
        }

        private static BoxUserOrGroup ToUserOrGroup(JToken json)
        {
            // A missing or null JSON value, such as an item without modified_by, maps to null
            // rather than to an empty object.
            if (json == null || json.Type != JTokenType.Object)
                return null;
            return new BoxUserOrGroup
            {
                Id = (string)json["id"],
                Type = (string)json["type"],
                Name = (string)json["name"],
                Login = (string)json["login"],
                Status = (string)json["status"],
                Role = (string)json["role"]
            };
        }

        private static BoxItem ToItem(JToken json)
        {
            // TryParse is case-sensitive here, so type text that matches no member leaves Type at
            // the enum's default value. A missing size becomes 0, and dates keep text form through
            // Text.
            Enum.TryParse((string)json["type"], out BoxModelItemType type);
            return new BoxItem
            {
                Id = (string)json["id"],
                Type = type,
                Name = (string)json["name"],
                Size = (long?)json["size"] ?? 0,
                Created_at = Text(json["created_at"]),
                Modified_at = Text(json["modified_at"]),
                Created_by = ToUserOrGroup(json["created_by"]),
                Modified_by = ToUserOrGroup(json["modified_by"]),
                Owned_By = ToUserOrGroup(json["owned_by"]),
                Shared_link = ToSharedLink(json["shared_link"])
            };
        }

        private static BoxSharedLink ToSharedLink(JToken json)
        {
            // Absent flags read as false; for example, a link with no permissions object can
            // neither download nor preview.
            if (json == null || json.Type != JTokenType.Object)
                return null;
            return new BoxSharedLink
            {
                Url = (string)json["url"],
                Access = (string)json["access"],
                UnsharedAt = (DateTime?)json["unshared_at"],
                IsPasswordEnabled = (bool?)json["is_password_enabled"] ?? false,
                Permissions = new BoxSharedLinkPermissions
                {
                    CanDownload = (bool?)json["permissions"]?["can_download"] ?? false,
                    CanPreview = (bool?)json["permissions"]?["can_preview"] ?? false
                }
            };
        }

        /// <summary>A date as the text Box sent (Json.NET reads ISO dates as dates: they are written back in ISO form).</summary>
        private static string Text(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;
            // Date tokens are written back to seconds precision with the K specifier's offset, and
            // other tokens are returned as their text.
            return value.Type == JTokenType.Date ? ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ssK") : (string)value;
        }
    }
}
