/*
 * Copies a list of source files into a SharePoint list or library in batches and keeps a per-file
 * report up to date as each batch runs. MigrateFiles turns on minor versions on the destination
 * list if needed and turns them back off at the end. For each batch it creates one report row per
 * file and asks GetAndMigrateFiles to decide, version by version, whether each file is added,
 * updated or skipped. The versions it collects are then passed to PrepareFileTasks. The report
 * dictionary, the URL length limit and the collected version list are shared by reference between
 * the two methods, so GetAndMigrateFiles must finish filling them before the caller reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        /// <summary>
        /// Migrates the given files batch by batch into destList, with destFolderUrl as the target
        /// folder. A failure inside one batch is reported as a single error row, and the remaining
        /// batches still run. Any exception that escapes the batch loop, including a rethrown
        /// cancellation, is only logged here and does not reach the caller.
        /// </summary>
        private async Task MigrateFiles(List<SCFile> files, SKListOrLibrary destList, string destFolderUrl, SKCloudResource cloudResource, string srcSiteUrl, string srcSiteName, List<SCFolder> folders)
        {
            // Becomes true only when ToggleMajorToMinor reports that it changed the list, so the
            // finally block reverts only a change this call made.
            var isMinorVersionEnabled = false;
            // Read once before the loop; this value decides the warning row below and is passed to
            // every batch.
            var isVersionEnabled = destList.EnableVersioning;

            try
            {
                // Minor versions are switched on for the duration of the copy when the list does
                // not already have them; the matching switch-off is in the outer finally block.
                if (!destList.EnableMinorVersions)
                {
                    using var listFileMigrator = MigrationBaseFactory.GetInstance<ISKListFileMigrator>();
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Toggling the Setting, Major Version to Minor for the Destination List '{destList.Title}' Started (ToggleMajorToMinor)");
                    isMinorVersionEnabled = await listFileMigrator.ToggleMajorToMinor(OMigrationConfigPackage.DestinationConnection, destList.SiteUrl.ToLower(), destList, true);
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Toggling the Setting, Major Version to Minor for the Destination List '{destList.Title}' Completed (ToggleMajorToMinor)");
                }
                // Missing versioning does not stop the migration; it only adds a warning row to
                // the report.
                if (!isVersionEnabled)
                {
                    var detail = MigrationHelper.CreateItemDetails(destList.Title, SKConstant.SiteObjectTypes[SharePointSiteObject.ListAndLibrary], SharePointSiteObject.ListAndLibrary, OMigrationConfigPackage, srcSiteUrl, destList.SiteUrl, Guid.Empty, destList.Id, null, destList.AbsoluteUrl);
                    detail.Action = MigrateAction.ADD;
                    detail.Status = ItemMigrationStatus.WARN;
                    detail.Details = "Destination version settings is turned off. To ensure versions are migrated, please enable versions in the settings.";
                    OMigrationConfigPackage.NotifyItemTransferred(detail, SaveMode.INSERT);
                }
                // SharePoint Online and NoCoOnline destinations use the O365 path-length limit,
                // and every other version uses the on-premises limit. GetAndMigrateFiles compares
                // each file's destination path against this value.
                var urlLimit = OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.ONLINE || OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.NoCoOnline ? SKConstant.O365UrlLimit : SKConstant.OnPremUrlLimit;
                // Each batch runs all of its files concurrently in GetAndMigrateFiles, so
                // Max_Threads also limits how many files are in flight at once.
                foreach (var batch in files.Batch(SKConstant.Max_Threads))
                {
                    var reportItems = new Dictionary<TransferredItem, string>();
                    try
                    {
                        // Materialising the batch once stops the sequence from being enumerated
                        // again by each later pass over it.
                        var batchFiles = batch as IList<SCFile> ?? batch.ToList();
                        var destinationLibraryUrl = string.Empty;
                        var fileVersionCollection = new List<FileVersionInfo>();
                        var fileCollection = new List<SCFile>();
                        // Every file gets a report row with action ADD. The row maps to the source
                        // file id, which is how later steps match the row back to its file.
                        foreach (var file in batchFiles)
                        {
                            var item = MigrationHelper.CreateItemDetails(file.Name, SKConstant.SiteObjectTypes[SharePointSiteObject.File], SharePointSiteObject.File, OMigrationConfigPackage, srcSiteUrl ?? OMigrationConfigPackage.CurrentSourceWeb?.SiteUrl, cloudResource.DestList.SiteUrl, null, cloudResource.DestList.Id, file.Url, cloudResource.DestList.Url, string.Empty, OMigrationConfigPackage.CurrentDestinationWeb?.WebId);
                            item.SourceSiteName = srcSiteName;
                            item.Action = MigrateAction.ADD;
                            reportItems.Add(item, file.Id);
                        }
                        // Rows are sent before any content moves, so each file appears in the
                        // report even if the batch fails later.
                        OMigrationConfigPackage.NotifyItemTransferred(reportItems.Select(s => s.Key).ToList());
                        // Fills fileVersionCollection and updates the actions and statuses in
                        // reportItems. Both are read by the checks and the PrepareFileTasks call
                        // that follow.
                        await this.GetAndMigrateFiles(batchFiles, cloudResource, reportItems, destFolderUrl, urlLimit, destinationLibraryUrl, fileVersionCollection, fileCollection, srcSiteUrl, srcSiteName, isVersionEnabled);
                        // Each of the three checks below resends the full set of rows for the
                        // batch as an UPDATE, not only the matching rows. A batch with both
                        // skipped and failed files is therefore sent more than once. Cancellation
                        // is checked after each send.
                        if (reportItems.Any(s => s.Key.Action.Equals(MigrateAction.NONE)))
                        {
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Updation of Report Item for Files already available in Destination Library '{cloudResource.DestList.Title}' Started");
                            var transferredItems = new List<TransferredItem>();
                            foreach (var item in reportItems)
                            {
                                transferredItems.Add(item.Key);
                            }
                            OMigrationConfigPackage.NotifyItemTransferred(transferredItems, SaveMode.UPDATE);
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Updation of Report Item for Files already available in Destination Library '{cloudResource.DestList.Title}' Completed");
                            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                        }

                        // Rows marked ERROR by GetAndMigrateFiles are written back so the report
                        // shows the failure before any content task runs.
                        if (reportItems.Any(s => s.Key.Status.Equals(ItemMigrationStatus.ERROR)))
                        {
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Updation of Report Item for Files with Errors Stated");
                            var transferredItems = new List<TransferredItem>();
                            foreach (var item in reportItems)
                            {
                                transferredItems.Add(item.Key);
                            }
                            OMigrationConfigPackage.NotifyItemTransferred(transferredItems, SaveMode.UPDATE);
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Updation of Report Item for Files with Errors Completed");
                            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                        }

                        // Same update for rows that ended in WARN status.
                        if (reportItems.Any(s => s.Key.Status.Equals(ItemMigrationStatus.WARN)))
                        {
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Updation of Report Item for Files with Warning status Stated");
                            var transferredItems = new List<TransferredItem>();
                            foreach (var item in reportItems)
                            {
                                transferredItems.Add(item.Key);
                            }
                            OMigrationConfigPackage.NotifyItemTransferred(transferredItems, SaveMode.UPDATE);
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Updation of Report Item for Files with Warning statuss Completed");
                            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                        }

                        // Only versions that still need transfer reach PrepareFileTasks. When
                        // every file in the batch was skipped as already current, this step is not
                        // run.
                        if (fileVersionCollection.Count > 0)
                        {
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Migration of Files to the Destination List '{cloudResource.DestList.Title}' with Tasks Started (PrepareFileTasks)");
                            await PrepareFileTasks(fileVersionCollection, batchFiles, destList, cloudResource, srcSiteUrl, destList.SiteUrl, reportItems, destinationLibraryUrl);
                            OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Migration of Files to the Destination List '{cloudResource.DestList.Title}' with Tasks Completed (PrepareFileTasks)");
                            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                        }
                        // Drops the references to the batch data before the next batch starts.
                        batchFiles = null;
                        fileVersionCollection = null;
                    }
                    catch (OperationCanceledException)
                    {
                        // On cancellation, only rows already in ABORTED status are reset and sent
                        // as updates.
                        foreach (var item in reportItems.Where(item => item.Key.Status == ItemMigrationStatus.ABORTED))
                        {
                            MigrationHelper.ItemAbortStatusInitializer(item.Key);
                            OMigrationConfigPackage.NotifyItemTransferred(item.Key, SaveMode.UPDATE);
                        }
                        // The rethrown cancellation ends the batch loop. It is caught by the outer
                        // handler, which logs it, so the minor-version setting is still reverted.
                        throw;
                    }
                    catch (Exception e)
                    {
                        // A non-cancellation failure becomes one ERROR row for the whole batch,
                        // built with the Alfresco connection as source. The loop then moves on to
                        // the next batch.
                        var detail = MigrationHelper.CreateItemDetails("Files", SKConstant.SiteObjectTypes[SharePointSiteObject.Content], SharePointSiteObject.Content, OMigrationConfigPackage, OMigrationConfigPackage.AlfrescoConnection.SiteUrl, cloudResource.DestList.SiteUrl, Guid.Empty, cloudResource.DestList?.Id, string.Empty, string.Empty);
                        MigrationHelper.ModifyItemDetails(detail, MigrateAction.ADD, ItemMigrationStatus.ERROR, "Exception occurred while migrating files.");
                        SKHelper.ExceptionLog(detail, OMigrationConfigPackage, SaveMode.INSERT, new ReportLogParams { Ex = e });
                    }
                    finally
                    {
                        reportItems = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single batch, such as a failure while toggling minor versions,
                // are logged and not rethrown.
                OMigrationConfigPackage.Logger.LogException(ex, "While migrating Content to sharepoint, following exception occured:");
            }
            finally
            {
                // Runs after success, failure or cancellation, so the destination list gets back
                // its original minor-version setting.
                if (isMinorVersionEnabled)
                {
                    using var listFileMigrator = MigrationBaseFactory.GetInstance<ISKListFileMigrator>();
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Toggling the Setting, Major Version to Minor for the Destination List '{destList.Title}' Started (ToggleMajorToMinor)");
                    isMinorVersionEnabled = await listFileMigrator.ToggleMajorToMinor(OMigrationConfigPackage.DestinationConnection, destList.SiteUrl.ToLower(), destList, false);
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFilesWithToggling: Toggling the Setting, Major Version to Minor for the Destination List '{destList.Title}' Completed (ToggleMajorToMinor)");
                }
            }
        }

        /// <summary>
        /// Works out the target path, report entry and migration action for each file in the batch.
        /// It appends the versions that still need copying to fileVersionCollection, which the
        /// caller owns.
        /// </summary>
        private async Task GetAndMigrateFiles(IList<SCFile> batchFiles, SKCloudResource cloudResource, Dictionary<TransferredItem, string> reportItems,
            string destFolderUrl, int urlLimit, string destinationLibraryUrl, List<FileVersionInfo> fileVersionCollection,
            List<SCFile> fileCollection, string srcSiteUrl, string srcSiteName, bool isVersionEnabled)
        {
            // Both helpers are shared by all the per-file tasks of the batch and are disposed only
            // after every task has finished.
            using var fileSystemToSPHelper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>();
            using var alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>();
            // Each file's lambda returns on the first version it processes, so each per-file list
            // holds at most one FileVersionInfo, while an empty version set gives an empty list.
            // Alfresco files are resolved by MigrateFileInVersions, which reads every version of the
            // node and checks the destination path; other sources use the lambda below.
            var tasks = OMigrationConfigPackage.MigrationModule == MigrationModule.Alfresco
                ? batchFiles.Select(file => MigrateFileInVersions(file, cloudResource, reportItems, destFolderUrl, urlLimit, destinationLibraryUrl, srcSiteUrl, srcSiteName, isVersionEnabled, fileSystemToSPHelper))
                : batchFiles.Select(async file =>
            {
                // fileName keeps the original name because file.Name may be replaced below by an
                // encoded form taken from the URL.
                file.SrcSiteUrl = srcSiteUrl;
                var fileName = file.Name;
                file.ExternalFileName = file.Name;
                var fileUrl = file.Url;
                // The last URL segment, after the final PathSplitter, becomes the encoded
                // destination name only when IsValidName accepts it; otherwise file.Name stays
                // unchanged.
                if (fileSystemToSPHelper.IsValidName(fileUrl.Substring(fileUrl.LastIndexOf(SKConstant.PathSplitter) + 1),false))
                {
                    file.Name = fileSystemToSPHelper.EncodePath(fileUrl.Substring(fileUrl.LastIndexOf(SKConstant.PathSplitter) + 1));
                }
                // A single leading separator is removed so the flattened name below does not start
                // with an underscore.
                if (file.Path.StartsWith(SKConstant.PathSplitter))
                {
                    file.Path = file.Path.Substring(1);
                }
                // Flattens the folder path into a file name. For example, Path "docs/2020" with
                // name "a.txt" gives "docs_2020_a.txt". This is used as the fallback name when the
                // validated name still has separators.
                var path = $"{file.Path.Replace('/', '_')}_{fileName}";
                var length = cloudResource.DestList.DefaultViewUrl.Length;
                // A plain name is joined to the list URL with a slash. A name that already
                // contains "/" is appended to the list URL as it is.
                var destFilePath = cloudResource.DestList.AbsoluteUrl + (!file.Name.Contains("/")
                                                                         ? $"/{file.Name}" : file.Name);
                // For a name containing "/", the target folder also takes the folder part of the
                // name. For example, "sub/a.txt" gives destFolderUrl + "/sub".
                var destUrl = !file.Name.Contains("/") ? $"{destFolderUrl}/{file.Name}" : $"{destFolderUrl}/{file.Name.Substring(0, file.Name.LastIndexOf("/"))}";
                file.CurrentVersion = 1.0;
                file.DestPath = destFilePath;
                file.DestUrl = destUrl;
                file.DestSiteName = destUrl;
                file.DestSiteUrl = destUrl;
                // DestVersion is 2.0 for paths longer than urlLimit and 1.0 otherwise. The same
                // length test decides below whether a matching file is still returned for update.
                file.DestVersion = file.DestPath.Length > urlLimit ? 2.0 : 1.0;
                if (!string.IsNullOrEmpty(OMigrationConfigPackage.ItemRollBackToken))
                {
                    file.MigrationGroupToken = OMigrationConfigPackage.ItemRollBackToken;
                }

                // Each branch inside this loop returns, so only the first version returned by
                // GetAllVersions is ever examined.
                var versions = await alfrescoService.GetAllVersions(file);
                foreach (var version in versions)
                {
                    // For a version other than 1.0, the URL is cut right after "?versionNumber=",
                    // which is 15 characters long, and the version number is appended. For
                    // example, "...?versionNumber=1.0" with version 2.0 becomes
                    // "...?versionNumber=2.0".
                    version.FileUrl = !file.CurrentVersion.Equals(version.FileVersion) ? $"{version.FileUrl.Substring(0, version.FileUrl.IndexOf("?versionNumber=") + 15)}{version.FileVersion}"
                            : $"{version.FileUrl}";
                    // Files with no folder path are looked up in the destination list by modified
                    // date to decide between skip, update and add.
                    if (string.IsNullOrEmpty(file.Path))
                    {
                        var fileInfo = await GetFileInfoViaModifiedDate(file, cloudResource.DestList.Title, OMigrationConfigPackage.DestinationConnection);
                        if (fileInfo != null)
                        {
                            // A destination version of 0 marks a file that was not found in the
                            // target.
                            version.DestinationVersion = fileInfo.IsFileExistsInTarget ? fileInfo.DestinationVersion : 0;
                            // A missing Alfresco modified date becomes the default DateTimeOffset.
                            // Its UTC time is then compared with the source time recorded for the
                            // item.
                            DateTimeOffset dateTimeOffset = version.ModifieddAteInAlfresco != null ? (DateTimeOffset)version.ModifieddAteInAlfresco : default(DateTimeOffset);
                            var modifiedTime = dateTimeOffset.UtcDateTime;
                            if (fileInfo.ItemModifiedTimeInSource == modifiedTime)
                            {
                                var sourceVersion = fileInfo.FileVersionInSource.ToString();
                                var siteUri = cloudResource.DestList.AbsoluteUrl;
                                // When the modified times match, the destination name is rebuilt,
                                // and then the path length decides whether the file is skipped or
                                // updated.
                                if (!file.Path.Contains(file.Name))
                                {
                                    var fName = file.Name;
                                    if (destinationLibraryUrl.Equals(String.Empty))
                                    {
                                        var uri = new Uri(siteUri);
                                        destinationLibraryUrl = uri.Host + uri.AbsolutePath;
                                    }
                                    // Only Item2 of the tuple from ValidateName is used as the
                                    // candidate name.
                                    var fileArrange = fileSystemToSPHelper.ValidateName(file.Name, fileName, path, destinationLibraryUrl);
                                    fName = fileSystemToSPHelper.EncodePath(fileArrange.Item2);
                                    // A name that still has separators, or a source version other
                                    // than "1.0", is replaced by the flattened path with the
                                    // version appended. For example, "docs_a.txt" at version "2.0"
                                    // becomes "docs_a.txt_2.0".
                                    if (fName.Contains("\\") || fName.Contains("/") || sourceVersion != "1.0")
                                    {
                                        fName = fileSystemToSPHelper.EncodePath(path);
                                        fName = $"{path}_{sourceVersion}";
                                    }
                                    // The destination path is the default view URL with its last
                                    // four characters removed, followed by the computed name;
                                    // length was read from that same URL before this point.
                                    reportItems.ReplaceKey(version, new TransferredItem
                                    {
                                        SourceObjectId = file.Id,
                                        SourcePath = file.Url,
                                        DestinationPath = $"{cloudResource.DestList.DefaultViewUrl.Substring(0, length - 4)}/{fName}",
                                    });
                                }
                                else
                                {
                                    reportItems.ReplaceKey(version, new TransferredItem
                                    {
                                        SourceObjectId = file.Id,
                                        SourcePath = file.Url,
                                        DestinationPath = $"{cloudResource.DestList.DefaultViewUrl.Substring(0, length - 4)}/{file.Name}",
                                    });
                                }
                                // A matching file whose path is over the limit is still returned
                                // for update. Otherwise the file is marked as done with no action,
                                // and null is returned, which the filters below skip.
                                if (file.DestPath.Length > urlLimit)
                                {
                                    version.Action = MigrateAction.UPDATE;
                                    return new List<FileVersionInfo>() { version };
                                }
                                else
                                {
                                    reportItems.NotifyStatus(version, MigrateAction.NONE, ItemMigrationStatus.SUCCESSFULL);
                                    return null;
                                }
                            }
                            else
                            {
                                // The modified dates differ, so the version is sent as an update,
                                // and it records whether the file exists in the target. The
                                // SKIP_MERGE step below relies on that flag.
                                version.IsFileExistsInTarget = fileInfo.IsFileExistsInTarget;
                                version.Action = MigrateAction.UPDATE;
                                return new List<FileVersionInfo>() { version };
                            }
                        }
                        else
                        {
                            // No destination match was found, so the version is added under a name
                            // built the same way as above. Here the library URL is taken from
                            // destFolderUrl instead of the list URL.
                            var fName = file.Name;
                            
                            if (destinationLibraryUrl.Equals(String.Empty))
                            {
                                var uri = new Uri(destFolderUrl);
                                destinationLibraryUrl = uri.Host + uri.AbsolutePath;
                            }
                            var fileArrange = fileSystemToSPHelper.ValidateName(file.Name, fileName, path, destinationLibraryUrl);
                            fName = fileSystemToSPHelper.EncodePath(fileArrange.Item2);
                            if (fName.Contains("\\") || fName.Contains("/")) 
                            {
                                fName = fileSystemToSPHelper.EncodePath(path);
                            }
                            // FileInfo is used only to read the extension, which is the part after
                            // the last dot. If it differs from the version's extension, that
                            // extension is appended. For example, "report" with ".pdf" becomes
                            // "report.pdf", while "report.pdf" stays unchanged.
                            FileInfo fi = new FileInfo(fName);
                            string fileExtension = fi.Extension;
                            string cloudFileExtension = version.FileExtension;
                            if(!fileExtension.Equals(cloudFileExtension))
                            {
                                fName = $"{fName}{cloudFileExtension}";
                            }
                            reportItems.ReplaceKey(version, new TransferredItem
                            {
                                SourceObjectId = file.Id,
                                SourcePath = file.Url,
                                DestinationPath = $"{cloudResource.DestList.DefaultViewUrl.Substring(0, length - 4)}/{fName}",
                            });
                            // The ADD action is set on the version itself so PrepareFileTasks can
                            // tell new files from updates.
                            version.Action = MigrateAction.ADD;
                            return new List<FileVersionInfo>() { version };
                        }
                    }
                    // Files that have a folder path skip the destination lookup. Over-limit paths
                    // are returned without a status change, while the others are marked ADD in the
                    // report first.
                    if (file.DestPath.Length > urlLimit)
                    {
                        return new List<FileVersionInfo>() { version };
                    }
                    else
                    {
                        reportItems.NotifyStatus(version, MigrateAction.ADD);
                        return new List<FileVersionInfo>() { version };
                    }
                }
                // Reached only when GetAllVersions returns no versions.
                return new List<FileVersionInfo>() { };

            });
            // Select is lazy, so ToArray starts every file's task of the batch together, and
            // WhenAll waits for all of them. The result has one list per file, and a list may be
            // null.
            var fileVersions = await Task.WhenAll(tasks.ToArray());
            // Deduplication based on ModifiedDate
            if (cloudResource.MigrationTemplate.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.SKIP_MERGE)
                using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
                {
                    // Only under SKIP_MERGE, each file already in the target keeps at most one
                    // version. That is the newest source version modified after the destination
                    // copy; if there is none, the list is emptied and the file is not copied.
                    foreach (var version in fileVersions)
                    {
                        if (version != null && version.Count > 0)
                        {
                            if (version[0].IsFileExistsInTarget)
                            {
                                // DateTimeOffset.Parse throws on a missing or unparsable date. The
                                // exception leaves this method and ends up in the caller's
                                // batch-level error handler.
                                var latestVersion = version.Where(v =>
                                {
                                    DateTime srcDateTime = DateTimeOffset.Parse(v.ModifiedDateOfSrc).UtcDateTime;
                                    DateTime dstDateTime = DateTimeOffset.Parse(v.ModifiedDateOfDest).UtcDateTime;

                                    return (srcDateTime > dstDateTime);
                                }).ToList().OrderByDescending(v =>
                                    DateTimeOffset.Parse(v.ModifiedDateOfSrc).UtcDateTime).FirstOrDefault();
                                // The list is cleared in place, so an empty list is skipped by the
                                // final loop below.
                                version.Clear();
                                if (latestVersion != null) version.Add(latestVersion);
                            }
                        }
                    }
                }

            // Null and empty lists are filtered out. The caller's fileVersionCollection receives
            // only versions that still need transfer, in file order.
            foreach (var version in fileVersions)
            {
                if (version != null && version.Count > 0)
                    fileVersionCollection.AddRange(version);
            }
        }
    }
}
