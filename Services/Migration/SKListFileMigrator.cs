/*
 * Applies version settings and version-level values to a destination library through the server
 * object that SharePointServiceBase provides. List and item state is read and written under the
 * server's SyncRoot. UpdateMetadatInTask needs the destination versions to exist already: it
 * matches each source version to a destination version by number, then writes the author values
 * and, when moderation is on, the moderation values. DeleteFileVersionsInTask removes the version
 * numbers that each migrated item lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Version settings and version-level writes on a destination library.</summary>
    public class SKListFileMigrator : SharePointServiceBase, ISKListFileMigrator
    {
        public SKListFileMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>Minor versions need versioning: turning them on in a library without versioning is refused (false).</summary>
        public Task<bool> ToggleMajorToMinor(Connection connection, string siteUrl, SKListOrLibrary destList, bool enableMinorVersions)
        {
            var web = Web(connection, siteUrl);
            var list = SharePointRequest.List(web, destList);
            // The versioning check and the switch share one lock, so no other writer holding the
            // same lock can change versioning between them.
            lock (web.Server.SyncRoot)
            {
                if (enableMinorVersions && !list.EnableVersioning)
                    return Task.FromResult(false);
                list.EnableMinorVersions = enableMinorVersions;
            }
            // The model is updated only after the server accepted the change, so a refused request
            // leaves it unchanged. Turning minor versions off is never refused.
            destList.EnableMinorVersions = enableMinorVersions;
            return Task.FromResult(true);
        }

        public Task<int> GetListItemVersion(Connection connection, string siteUrl, string fileUrl, SKListOrLibrary destList)
        {
            var web = Web(connection, siteUrl);
            var item = SharePointRequest.List(web, destList).GetItemByUrl(fileUrl);
            // A file not found in the list yields 0 instead of an error.
            return Task.FromResult(item?.UIVersion ?? 0);
        }

        public Task UpdateMetadatInTask(SKListOrLibrary srcList, SKListOrLibrary destList, string srcSiteUrl, string destSiteUrl,
            List<List<FileVersionInfo>> fileVersions, List<MigratedItemInfo> migratedItems, bool isModerationEnabled)
        {
            // No connection is passed here. When destSiteUrl is empty, the list's own site URL is
            // used instead.
            var web = Web(null, string.IsNullOrEmpty(destSiteUrl) ? destList.SiteUrl : destSiteUrl);
            var list = SharePointRequest.List(web, destList);
            foreach (var versions in fileVersions ?? new List<List<FileVersionInfo>>())
            {
                // Each inner list holds the versions of one file, and its first entry supplies the
                // file id and destination URL for all of them. A file is written only when a
                // migrated item with that source id is marked as migrated.
                if (versions == null || versions.Count == 0 || !(migratedItems ?? new List<MigratedItemInfo>()).Any(m => m.AlfrescoSrcItemID == versions[0].FileId && m.IsMigrated))
                    continue;
                var item = list.GetItemByUrl(versions[0].DestItemUrlFromList);
                if (item == null)
                    continue;
                foreach (var version in versions)
                {
                    var values = SharePointRequest.ServerValues(list, version.AuthorInfo);
                    if (isModerationEnabled)
                        values.AddRange(SharePointRequest.ServerValues(list, version.ModerationInfo));
                    lock (web.Server.SyncRoot)
                    {
                        // A source version with no destination version of the same number is
                        // skipped, so values go only to versions that already exist in the
                        // destination.
                        var destVersion = item.Versions.FirstOrDefault(v => v.Id == version.VersionNumber);
                        if (destVersion == null)
                            continue;
                        foreach (var value in values)
                            destVersion.Values[value.Key] = value.Value;
                        // The last destination version is the current one, so its values are also
                        // set on the item itself. For versions 1, 2 and 3, only version 3's values
                        // reach the item.
                        if (destVersion == item.Versions.Last())
                            foreach (var value in values)
                                item.Values[value.Key] = value.Value;
                    }
                }
            }
            return Task.CompletedTask;
        }

        public Task DeleteFileVersionsInTask(string siteUrl, List<MigratedItemInfo> migratedItems)
        {
            var web = Web(null, siteUrl);
            foreach (var migrated in migratedItems ?? new List<MigratedItemInfo>())
            {
                // The file is looked up by its URL within the web, not within one list.
                var item = SharePointRequest.ItemAt(web, migrated.FileUrl);
                if (item == null)
                {
                    Logger?.LogError($"DeleteFileVersionsInTask: File '{migrated.FileUrl}' not found, its versions are not deleted.");
                    continue;
                }
                // DeleteVersion returns false for the current version or an absent one. Either
                // case is only logged, and the loop goes on with the next number.
                foreach (int versionId in migrated.VersionsToDelete ?? new List<int>())
                    if (!item.DeleteVersion(versionId))
                        Logger?.LogInfoMessage($"DeleteFileVersionsInTask: Version {versionId} of '{migrated.FileUrl}' is the current one or absent, so it is kept.");
            }
            return Task.CompletedTask;
        }
    }
}
