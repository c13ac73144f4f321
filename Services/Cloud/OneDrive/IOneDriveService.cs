using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Services.Cloud.OneDrive
{
    /// <summary>
    /// A signed-in OneDrive account: the items of its drive (and those shared with it) through the
    /// drive REST paths, and the content of its files.
    /// </summary>
    public interface IOneDriveService
    {
        MigrationConfigPackage MigrationConfig { get; set; }

        /// <summary>The token of the sign-in (set by InitializeAccessToken, renewed when it runs out).</summary>
        CloudToken OneDriveToken { get; set; }

        /// <summary>Exchanges an authorization code for a token: requestParameter is the token endpoint's form.</summary>
        CloudToken InitializeAccessToken(string requestParameter);

        /// <summary>
        /// The items of a folder, each page read, each item's ParentItem set to the folder. A null folder
        /// is the drive's top: its root folder's items, or with isSharedView the items shared with the account.
        /// </summary>
        Task<OneDriveRootObject> GetFolderItemsAsync(OneDriveItem folder, bool isSharedView);

        /// <summary>The content of a file; driveId names another account's drive (a shared item), else the account's own.</summary>
        Stream DownloadFile(string itemId, string driveId = null);
    }
}
