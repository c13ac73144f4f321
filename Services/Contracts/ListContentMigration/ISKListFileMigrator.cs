using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.Services.Contracts.ListContentMigration
{
    /// <summary>Version-level work on the files of a destination library.</summary>
    public interface ISKListFileMigrator : IDisposable
    {
        /// <summary>Turns minor versions of the library on or off; true when the setting was applied.</summary>
        Task<bool> ToggleMajorToMinor(Connection connection, string siteUrl, SKListOrLibrary destList, bool enableMinorVersions);

        /// <summary>The file's current version number (major * 512 + minor), 0 when there is no such file.</summary>
        Task<int> GetListItemVersion(Connection connection, string siteUrl, string fileUrl, SKListOrLibrary destList);

        /// <summary>
        /// Writes, for each migrated file, every version's author and time stamps onto the
        /// destination version with the same number, without adding versions.
        /// </summary>
        Task UpdateMetadatInTask(SKListOrLibrary srcList, SKListOrLibrary destList, string srcSiteUrl, string destSiteUrl,
            List<List<FileVersionInfo>> fileVersions, List<MigratedItemInfo> migratedItems, bool isModerationEnabled);

        /// <summary>Deletes the versions listed in each migrated item from its file.</summary>
        Task DeleteFileVersionsInTask(string siteUrl, List<MigratedItemInfo> migratedItems);
    }
}
