using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Services.Cloud.GoogleDrive
{
    /// <summary>Signs in to a Google Drive account, lists its folders and downloads its files.</summary>
    public interface IGoogleDriveService
    {
        MigrationConfigPackage MigrationConfig { get; set; }

        CloudToken Token { get; set; }

        /// <summary>The signed-in account's e-mail address (set by the explorer from GetCurrentUserDetails).</summary>
        string LoginEmailAddress { get; set; }

        /// <summary>A valid token: the one held while it lasts, else a new one from the user's sign-in in the default browser.</summary>
        Task<CloudToken> GetAccessToken(int retryCount, bool forceSignIn);

        GDAbout GetCurrentUserDetails();

        /// <summary>The items of a folder (id "0" is the top: My Drive, or the items shared with the account when sharedWithMe).</summary>
        GDItemList GetFolderItems(GDItem folder, bool sharedWithMe);

        Stream DownloadFile(GDItem file);
    }
}
