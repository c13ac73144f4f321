using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Services.Cloud.DropBox
{
    /// <summary>Signs in to a Dropbox account, lists its folders and downloads its files.</summary>
    public interface IDropboxService
    {
        MigrationConfigPackage MigrationConfig { get; set; }

        /// <summary>The token the calls are made with (set by GetAccessToken).</summary>
        CloudToken Token { get; set; }

        /// <summary>
        /// A valid token: the one held while it lasts, else a new one from the user's sign-in in the
        /// default browser. retryCount counts the attempts already made; forceSignIn ignores the token held.
        /// </summary>
        Task<CloudToken> GetAccessToken(int retryCount, bool forceSignIn);

        /// <summary>The folder's files and folders (every level below it when recursive), each with Parent set to the folder.</summary>
        Task<List<FileSystemObject>> GetFolderContents(FileSystemObject folder, bool recursive);

        /// <summary>The content of the file at path.</summary>
        Task<Stream> DownloadFile(string path);
    }
}
