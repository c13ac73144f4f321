/*
 * Reads a OneDrive account through Graph's drive paths. InitializeAccessToken exchanges the
 * sign-in form for a token and stores it in OneDriveToken. Every later call gets its bearer token
 * from AccessToken, which first renews the token with its refresh token when it ends within a
 * minute. GetFolderItemsAsync picks the start address (the root's children, sharedWithMe, or a
 * folder in its own or another drive), follows NextLink page by page and tags each item with the
 * folder it came from. DownloadFile buffers a file's content into memory.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Services.Cloud.OneDrive
{
    /// <summary>
    /// OneDrive through Graph's drive REST paths (CloudConfig.OneDriveConfig points at them):
    /// /me/drive/root/children, /me/drive/sharedWithMe, /me/drive/items/{id}/children,
    /// /drives/{driveId}/items/{id}/children and .../content. Lists are read page by page
    /// (@odata.nextLink); an expired token is renewed with its refresh token first.
    /// </summary>
    public class OneDriveService : IOneDriveService
    {
        /// <summary>
        /// Dates reach the model as the text Graph sent, not converted to DateTime first.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public MigrationConfigPackage MigrationConfig { get; set; }

        public CloudToken OneDriveToken { get; set; }

        private static CloudAppConfig Config => CloudConfig.OneDriveConfig;

        /// <summary>
        /// The v2.0 token endpoint under the sign-in base; both the first exchange and renewals
        /// post here.
        /// </summary>
        private static string TokenUrl => Config.AuthBaseUrl + "/oauth2/v2.0/token";

        public CloudToken InitializeAccessToken(string requestParameter)
        {
            // requestParameter is posted as the complete form, with no bearer token.
            return OneDriveToken = CloudRequest.ToCloudToken(CloudRequest.PostForm(TokenUrl, requestParameter));
        }

        public async Task<OneDriveRootObject> GetFolderItemsAsync(OneDriveItem folder, bool isSharedView)
        {
            // A null folder starts at the top (shared items or the root's children); any other
            // folder lists its children through ItemUrl.
            string url = folder == null
                ? Config.ApiBaseUrl + (isSharedView ? "/me/drive/sharedWithMe" : "/me/drive/root/children")
                : ItemUrl(folder) + "/children";
            var result = new OneDriveRootObject();
            while (!string.IsNullOrEmpty(url))
            {
                // The lambda captures pageUrl, which holds this page's address, instead of url,
                // which the loop reassigns.
                string pageUrl = url;
                // Read blocks on the HTTP call, so it runs on a worker thread.
                var page = await Task.Run(() => Read<OneDriveRootObject>(pageUrl));
                if (page?.Items != null)
                    foreach (var item in page.Items)
                    {
                        // ParentItem is the folder argument, which is null for top-level items.
                        item.ParentItem = folder;
                        result.Items.Add(item);
                    }
                // A missing NextLink gives null and ends the loop.
                url = page?.NextLink;
            }
            return result;
        }

        public Stream DownloadFile(string itemId, string driveId = null)
        {
            // A driveId reads from that drive by id; without one the account's own drive is used.
            string drive = string.IsNullOrEmpty(driveId) ? "/me/drive" : "/drives/" + Uri.EscapeDataString(driveId);
            return new MemoryStream(CloudRequest.GetBytes("GET", $"{Config.ApiBaseUrl}{drive}/items/{Uri.EscapeDataString(itemId)}/content", AccessToken()));
        }

        /// <summary>
        /// The address of a folder: a shared (remote) folder and a folder of another drive are read
        /// from their own drive, the account's folders from /me/drive.
        /// </summary>
        private static string ItemUrl(OneDriveItem folder)
        {
            // A shared folder's RemoteItem id and drive are preferred, so its children come from
            // the owner's drive and not from /me/drive.
            string id = folder.RemoteItem?.Id ?? folder.Id;
            string driveId = folder.RemoteItem?.Parent?.DriveId ?? folder.Parent?.DriveId;
            return string.IsNullOrEmpty(driveId)
                ? $"{Config.ApiBaseUrl}/me/drive/items/{Uri.EscapeDataString(id)}"
                : $"{Config.ApiBaseUrl}/drives/{Uri.EscapeDataString(driveId)}/items/{Uri.EscapeDataString(id)}";
        }

        private T Read<T>(string url)
        {
            // AccessToken is called for every page, so a long listing renews the token once it
            // nears expiry.
            var bytes = CloudRequest.GetBytes("GET", url, AccessToken());
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), JsonSettings);
        }

        /// <summary>The token's access token, renewed first when it ends within a minute and a refresh token is held.</summary>
        private string AccessToken()
        {
            var token = OneDriveToken;
            // For example, ExpiresOn 10:00:30 at 09:59:45 is within the minute and triggers
            // renewal; without a refresh token the held token is returned unchanged.
            if (token != null && !string.IsNullOrEmpty(token.RefreshToken) && token.ExpiresOn <= DateTime.Now.AddMinutes(1))
            {
                string form = $"client_id={Uri.EscapeDataString(Config.ClientId)}&redirect_uri={Uri.EscapeDataString(Config.RedirectUri.ToString())}" +
                              $"&client_secret={Uri.EscapeDataString(Config.ClientSecret)}&refresh_token={Uri.EscapeDataString(token.RefreshToken)}&grant_type=refresh_token";
                var renewed = CloudRequest.ToCloudToken(CloudRequest.PostForm(TokenUrl, form));
                // A renewal reply without a new refresh token keeps the old one, so later renewals
                // stay possible.
                if (string.IsNullOrEmpty(renewed.RefreshToken))
                    renewed.RefreshToken = token.RefreshToken;
                // Stored back so the following calls use the renewed token.
                OneDriveToken = token = renewed;
                MigrationConfig?.Logger?.LogInfoMessage("OneDrive: the access token was renewed.");
            }
            return token?.AccessToken;
        }
    }
}
