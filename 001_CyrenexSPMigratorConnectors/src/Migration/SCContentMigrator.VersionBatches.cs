/*
 * Migrates file versions to a destination library in passes that alternate between minor and major
 * versions, grouped by VersionNumber / 512. PrepareFileTasks builds each pass and hands it to
 * MigrateFileInTasks, which runs FileVersionsMigration once per file in parallel; the
 * MigratedItemInfo results build up across passes. After each major pass that had files, metadata
 * is rewritten, either with moderation switched off and author info reapplied, or with library
 * versioning switched off. Only after every pass are marked versions deleted and destination items
 * set as records.
 */
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Action = System.Action;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    /// <summary>
    /// Provides file migration helper methods
    /// </summary>
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {


        /// <summary>
        /// Works through the versions in ascending group order so that earlier versions of a file
        /// reach the destination before later ones. The results of each pass decide which files
        /// take part in the next.
        /// </summary>
        private async Task PrepareFileTasks(List<FileVersionInfo> fileVersionCollection, IList<SCFile> batchFiles,
            SKListOrLibrary destList, SKCloudResource cloudResource,
            string srcSiteUrl, string destSiteUrl, Dictionary<TransferredItem, string> reportItems,
            string destinationLibraryUrl)
        {

            // Collects the migrated entries that carry VersionsToDelete; the deletion is deferred
            // until every pass has finished.
            var deleteVersions = new List<MigratedItemInfo>();

            // Sorting makes Last() the highest VersionNumber. It also keeps each file's group in
            // ascending order, so t[0] below is the lowest version of that file in the pass. An
            // empty collection makes Last() throw.
            fileVersionCollection = fileVersionCollection.OrderBy(x => x.VersionNumber).ToList();
            FileVersionInfo lastItem = fileVersionCollection.Last();

            // Holds every MigratedItemInfo from all passes; later passes use it to filter files,
            // and it feeds the record step at the end.
            var migratedItems = new List<MigratedItemInfo>();

            // Ceiling of the highest VersionNumber / 512: for 1536 it gives 3, and for 1030 it
            // gives 1030 / 512 = 2, plus 1 for the remainder, so 3.
            int indexer = lastItem.VersionNumber % 512 == 0 ? lastItem.VersionNumber / 512 : (lastItem.VersionNumber / 512) + 1;
            int j = 0;
            // False means the next pass takes minor versions and true means it takes major ones.
            bool runMojor = false;
            using (var fileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
            using (var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>())
            using (var listFileMigrator = MigrationBaseFactory.GetInstance<ISKListFileMigrator>())
            {
                // For indexer 3 the passes run as minor 0, major 1, minor 1, major 2, minor 2,
                // major 3. The minor pass raises j before the major pass runs, so minor group j is
                // followed by major group j + 1.
                while (j <= indexer)
                {
                    List<FileVersionInfo> filesTorun;
                    if (!runMojor)
                    {
                        filesTorun = fileVersionCollection.Where(x => x.VersionNumber / 512 == j && !x.IsMajorVersion).ToList();
                        j++;
                        runMojor = true;
                    }
                    else
                    {
                        filesTorun = fileVersionCollection.Where(x => x.VersionNumber / 512 == j && x.IsMajorVersion).ToList();
                        // At the last group, raising j past indexer ends the loop after this major
                        // pass.
                        if (j == indexer) j++;
                        runMojor = false;
                    }

                    // Keeps a file when at least one earlier entry for it is migrated, or when it
                    // has no entry yet. A file whose earlier versions all failed is dropped from
                    // later passes.
                    if (migratedItems.Count > 0)
                    {
                        filesTorun = filesTorun.Where(f => migratedItems.Any(m => m.AlfrescoSrcItemID == f.FileId && m.IsMigrated) || !migratedItems.Any(m => m.AlfrescoSrcItemID == f.FileId)).ToList();
                    }
                    // Each inner list holds the versions of one FileId within this pass, so
                    // MigrateFileInTasks starts one task per file.
                    var results = filesTorun.GroupBy(c => new { c.FileId }).Select(group => group.ToList()).ToList();
                    var migratedItemInfo = await MigrateFileInTasks(cloudResource, batchFiles, destList, results, srcSiteUrl, destSiteUrl, reportItems, destinationLibraryUrl);
                    // Checked after every pass, so a cancellation stops the run before metadata is
                    // rewritten or versions are deleted.
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                    migratedItems.AddRange(migratedItemInfo);

                    // runMojor is false again only right after a major pass, so metadata is
                    // rewritten once per major pass that had files.
                    if (!runMojor && filesTorun.Count > 0)
                    {
                        if (cloudResource.DestList.EnableModeration)
                        {
                            // Rewrites metadata with the moderation flag set to true, before
                            // moderation is switched off for the author updates below.
                            await listFileMigrator.UpdateMetadatInTask(new SKListOrLibrary(), cloudResource.DestList, srcSiteUrl,
                            destSiteUrl, results, migratedItemInfo, true);
                            using (var disableModerationClient = new SKClient(OMigrationConfigPackage.DestinationConnection, cloudResource.DestList.SiteUrl, OMigrationConfigPackage))
                            {
                                await Task.Run(() =>
                                {
                                    disableModerationClient.ToggleModeration(cloudResource.DestList, false);
                                });
                            }
                            // Only files with a migrated entry in this pass get author info. Each
                            // file runs in its own task, and a failure is logged per file instead
                            // of stopping the others.
                            await Task.WhenAll(results.Where(f => migratedItemInfo.Any(it => it.AlfrescoSrcItemID == f[0].FileId && it.IsMigrated)).ToList()
                                .Select(t => Task.Run(async () =>
                                {
                                    try
                                    {
                                        string sideUrl = SKHelper.GetAbsoultePathFromUrl(cloudResource.DestList.SiteUrl, DecodeType.FileName);
                                        var fileRelativeUrl = MigrationHelper.UrlCombine(sideUrl, t[0].DestItemUrlFromList);
                                        using (var authorInfoClient = new SKClient(OMigrationConfigPackage.DestinationConnection, cloudResource.DestList.SiteUrl, OMigrationConfigPackage))
                                        {
                                            // The moderation comments field is appended to
                                            // AuthorInfo, so it is written in the same update as
                                            // the editor fields.
                                            var info = t[0].ModerationInfo.FirstOrDefault(f => f.Name.EqualInvariant("_ModerationComments"));
                                            if (info != null)
                                            {
                                                t[0].AuthorInfo.Add(info);
                                            }
                                            // Skips the call when there is nothing to write, for
                                            // example when a file has no author info and no
                                            // moderation comment.
                                            if (t[0].AuthorInfo.Count > 0)
                                            {
                                                await Task.Run<int>(() =>
                                                {
                                                    return authorInfoClient.UpdateEditorInfoStatusO365(t[0].AuthorInfo, fileRelativeUrl);
                                                });
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Records the failed metadata update as a failed File
                                        // Metadata item detail; the exception is not rethrown.
                                        var migrationItemDetails = MigrationHelper.CreateItemDetails("File Metadata", SKConstant.SiteObjectTypes[SharePointSiteObject.File],
                                            SharePointSiteObject.File, OMigrationConfigPackage, srcSiteUrl, cloudResource.DestList.SiteUrl, null, cloudResource.DestList?.Id,
                                            srcSiteUrl, destSiteUrl, "", "");
                                        MigrationHelper.ModifyItemDetails(migrationItemDetails, MigrateAction.Read,
                                            ItemMigrationStatus.Failed, "Unable to update metadata of file " + t[0].DestItemUrlFromList + " in " + (cloudResource.DestList.Url));
                                        SKHelper.ExceptionLog(migrationItemDetails, OMigrationConfigPackage, SaveMode.Append,
                                            new ReportLogParams { Ex = ex });
                                    }
                                })).ToArray());
                            // Moderation is switched back on only after every author update task
                            // has completed.
                            using (var enableModerationClient = new SKClient(OMigrationConfigPackage.DestinationConnection, destSiteUrl, OMigrationConfigPackage))
                            {
                                await Task.Run(() =>
                                {
                                    enableModerationClient.ToggleModeration(cloudResource.DestList, true);
                                });
                            }
                        }
                        else
                        {
                            OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks: Toggling of Library '" + cloudResource.DestList.Title + "' Versioning Started (ToggleLibVersioning)");
                            // Without moderation, versioning is switched off while metadata is
                            // rewritten and switched back on afterwards.
                            await listItemHelper.ToggleLibVersioning(cloudResource.DestList,
                                OMigrationConfigPackage.DestinationConnection, destSiteUrl, false);
                            OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks: Toggling of Library '" + cloudResource.DestList.Title + "' Versioning Completed (ToggleLibVersioning)" +
                                "\nPrepareFileTasks: Updation of File MetaData with Tasks Started (UpdateMetadatInTask)");
                            await listFileMigrator.UpdateMetadatInTask(new SKListOrLibrary(), cloudResource.DestList, srcSiteUrl,
                            destSiteUrl, results, migratedItemInfo, false);
                            OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks: Updation of File MetaData with Tasks Completed (UpdateMetadatInTask)" +
                                "\nPrepareFileTasks: Toggling of Library '" + cloudResource.DestList.Title + "' Versioning Started (ToggleLibVersioning)");
                            await listItemHelper.ToggleLibVersioning(cloudResource.DestList,
                                OMigrationConfigPackage.DestinationConnection, destSiteUrl, true);
                            OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks: Toggling of Library '" + cloudResource.DestList.Title + "' Versioning Completed (ToggleLibVersioning)");
                            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                        }
                    }

                    // Only migrated entries that have versions to delete are kept.
                    deleteVersions.AddRange(migratedItemInfo.Where(m => m.IsMigrated && m.VersionsToDelete?.Count > 0));

                }
                OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks: Deletion of File Version Started (DeleteFileVersionsInTask)");

                // Runs once, after every pass, over the entries collected from all of them.
                await listFileMigrator.DeleteFileVersionsInTask(destSiteUrl, deleteVersions);
                OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks: Deletion of File Version Completed (DeleteFileVerisonInTasks)");

                OMigrationConfigPackage.Logger.LogInfoMessage("PrepareFileTasks : Setting of Files as Records if source item is a Record started (SetItemAsRecord)");

                // Each destination item is handled once, and entries with DestItemId 0 are
                // skipped. The source Item comes from the first version with the same FileId and
                // is null when no version matches.
                foreach (var migratedItem in migratedItems.Where(mi => mi.DestItemId != 0).DistinctBy(mi => mi.DestItemId).ToList())
                    await listItemHelper.SetItemAsRecord(fileVersionCollection.FirstOrDefault(fvc => fvc.FileId.Equals(migratedItem.AlfrescoSrcItemID))?.Item, migratedItem.DestItemId,
                        cloudResource.DestList, destSiteUrl, srcSiteUrl);

            }

        }

        /// <summary>
        /// Runs FileVersionsMigration for each file group on its own task and returns their results
        /// in the same order as filesInfo.
        /// </summary>
        private async Task<List<MigratedItemInfo>> MigrateFileInTasks(SKCloudResource cloudResource, IList<SCFile> batchFiles, SKListOrLibrary destList,
            List<List<FileVersionInfo>> filesInfo, string srcSiteUrl, string destSiteUrl, Dictionary<TransferredItem, string> reportItems, string destinationLibraryUrl)
        {
            List<MigratedItemInfo> result = new List<MigratedItemInfo>();
            // A null or empty filesInfo returns an empty list without starting any task.
            if (filesInfo != null && filesInfo.Count > 0)
            {
                var tasks = filesInfo.Select(file => Task.Run(() => FileVersionsMigration(file, batchFiles, destList, cloudResource, srcSiteUrl, destSiteUrl, reportItems)))
                   .ToArray();
                // If any task throws, WhenAll rethrows and no result from this batch is returned.
                await Task.WhenAll(tasks.ToList());
                result.AddRange(tasks.Select(item => item.Result));
            }
            return result;
        }
    }
}
