using System.Collections.Generic;
using System.IO;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Services.Cloud.Box
{
    /// <summary>
    /// A signed-in Box account: its user, the enterprise's users and groups (admin accounts), folder
    /// listings (as another user when an admin picked one) and file downloads.
    /// </summary>
    public interface IBoxService
    {
        MigrationConfigPackage MigrationConfig { get; set; }

        /// <summary>The token of the sign-in (set by InitializeAccessToken).</summary>
        CloudToken BoxToken { get; set; }

        /// <summary>The signed-in user (set by GetCurrentUserDetails).</summary>
        BoxUserOrGroup LoginUser { get; set; }

        /// <summary>The user an admin browses as; empty for the admin's own items.</summary>
        string UserId { get; set; }

        /// <summary>Exchanges an authorization code (or refresh token) for a token: requestParameter is the token endpoint's form.</summary>
        CloudToken InitializeAccessToken(string requestParameter);

        /// <summary>Ends the sign-in: requestParameter is the revoke endpoint's form.</summary>
        void RevokeAccessToken(string requestParameter);

        BoxUserOrGroup GetCurrentUserDetails();

        /// <summary>The enterprise's users (and groups when includeGroups); a non-admin account gets a 403 WebException.</summary>
        List<BoxUserOrGroup> GetUsersOrGroups(bool includeGroups);

        /// <summary>The items of a folder (id "0" is the root), each with Parent set to it, read as asUserId (else UserId) when set.</summary>
        List<BoxItem> GetFolderItems(BoxItem folder, string asUserId = null);

        /// <summary>The content of a file, read as asUserId (else UserId) when set.</summary>
        Stream DownloadFile(BoxItem file, string asUserId = null);
    }
}
