/*
 * Prepares one source file for upload to a SharePoint library, uploads it or collects its
 * versions, and records the outcome on that file's report entry. MigrateFileInVersions adds a
 * missing extension, builds a file-system node, and gets the destination path and target state. It
 * can delete an existing target item, then checks the parent folder and either gathers version
 * infos or uploads the file once. MigrateFileInTasks takes one file's version list, passes it to
 * MigrateFilesToSP and marks the report entry as migrated or failed. Both methods find the report
 * entry by file id and share OMigrationConfigPackage's logger, cancellation token and notifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.PostMigration.FileSystem;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;


namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator, IDisposable
    {

        /// <summary>
        /// Returns the versions for a later MigrateFileInTasks call. When versioning is off or no
        /// versions come back, the file is uploaded here and the returned list is empty. The list
        /// is also empty when the file was rejected, and then transItem holds the reason.
        /// </summary>
        public async Task<List<FileVersionInfo>> MigrateFileInVersions(SCFile @file, SKCloudResource cloudResource, Dictionary<TransferredItem, string> reportItems, string destFolderUrl, int urlLimit,
            string destinationLibraryUrl, string srcSiteUrl, string srcSiteName, bool isVersionEnabled, ISKFileSystemToSPHelper fileSystemToSPHelper)
        {
            var migratedVersions = new List<FileVersionInfo>();
            // The dictionary maps each report entry to a source file id, so the entry is found by
            // scanning values; the first entry with this id is used.
            var transItem = reportItems.FirstOrDefault(f => f.Value == file.Id).Key;
            // #1 - Create File
            string extension = Path.GetExtension(file.Url);
            // When the URL has no extension, the extension derived from the MIME type is appended
            // to both Url and Name, so "Folder/Notes" with a returned ".txt" becomes
            // "Folder/Notes.txt".
            if (String.IsNullOrEmpty(extension))
            {
                extension = GetFileExtensionByMimeType(file.MimeType);
                file.Url = $"{file.Url}{extension}";
                file.Name = $"{file.Name}{extension}";
            }

            // Url and FullUrl both take the source URL; this node carries the name, size and dates
            // that the destination and target checks read.
            SKFileSystemTree skFileSystem = new SKFileSystemTree
            {
                Url = file.Url,
                ID = file.Id,
                FullUrl = file.Url,
                Name = file.Name,
                Size = file.FileSizeInBytes,
                Extension = extension,
                Author = file.Author,
                Modified = file.Modified,
                Created = file.Created
            };


            // Builds the destination path under the URL length options of this resource; its
            // CanMigrateFile flag decides which of the two top branches runs.
            var destFileCreationInfo = await GetFileCreationInfo(skFileSystem, destFolderUrl, urlLimit,cloudResource.DestList, cloudResource.ImportOptions.IsLimitto256,cloudResource.ImportOptions);

            destinationLibraryUrl = destFileCreationInfo.DestFileUrlFromLibrary;
            if (destFileCreationInfo.CanMigrateFile)
            {
                transItem.Action = MigrateAction.Create;
                // Checks the target library for an existing file and applies the migration
                // template; the result supplies the final path, the existing item id and the
                // exception state.
                var destFileInfo = await fileSystemToSPHelper.CanMigrateFileToSP(skFileSystem, destFileCreationInfo.DestFileUrlFromLibrary, destFileCreationInfo.AbsoluteDestFileUrl, cloudResource.DestList, cloudResource.MigrationTemplate);
                if (destFileInfo.CanMigrateItem)
                {
                    // ReplaceItem: the file in the target is deleted and copied again with the source's history.
                    if (destFileInfo.IsFileExistsInTarget && cloudResource.MigrationTemplate.SilentModeActionBehaviour?.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.ReplaceItem)
                    {
                        using var listItemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>();
                        // The flag turns false only when DeleteItem reports success, so a failed
                        // delete still records the file as present; the flag is later copied onto
                        // every version.
                        destFileInfo.IsFileExistsInTarget = !await listItemMigrator.DeleteItem(OMigrationConfigPackage.DestinationConnection, cloudResource.DestList.SiteUrl,
                            cloudResource.DestList, destFileInfo.DestItemId);
                    }
                    // The path from the target check replaces the computed one and is used for the
                    // report path, the folder check and version lookup.
                    destFileCreationInfo.DestFileUrlFromLibrary = destFileInfo.DestFilePath;
                    transItem.DestinationPath = SKHelper.UrlCombine(SKHelper.GetAbsoultePathFromUrl(cloudResource.DestList.SiteUrl), destFileInfo.DestFilePath);

                    //Reporting an error when the parent folder does not exist in the destination
                    var isParentFolderExists =  await fileSystemToSPHelper.IsParentFolderExists(skFileSystem, cloudResource.Folders, destFileCreationInfo.DestFileUrlFromLibrary, cloudResource.DestList.SiteUrl);
                    if (!isParentFolderExists)
                    {
                        transItem.Status = ItemMigrationStatus.Error;
                        transItem.Action = MigrateAction.Create;
                        // The folder in the message is the path up to the last slash, so "Shared
                        // Documents/A/b.docx" reports "Shared Documents/A".
                        transItem.Details = $"We are unable to create the file \"{skFileSystem.Name}\" " +
                                            $"since parent folder (Url - \"{destFileCreationInfo.DestFileUrlFromLibrary.Substring(0, destFileCreationInfo.DestFileUrlFromLibrary.LastIndexOf('/'))}\") does not exists in the destination";
                        return migratedVersions;//Returning the empty list instead of throwing to reduce the exception propagation
                    }


                    // Runs after the folder check so the report entry reflects a URL limit result
                    // only for files that will actually be sent.
                    await CheckUrlLimitation(destFileCreationInfo,transItem,urlLimit,@file.Name); // URL Limit Check

                    OMigrationConfigPackage.Logger.LogInfoMessage($"GetFileVersionsInfo: Fetching of all Versions of File {skFileSystem.Name}");
                    if (isVersionEnabled)
                    {
                        // Versions are looked up only when versioning is on; otherwise the list
                        // stays empty and the single upload below runs.
                        migratedVersions = await GetFileVersionsInfo(skFileSystem.ID, destFileCreationInfo.DestFileUrlFromLibrary);
                    }

                    //If version is not enabled then we should only report 1 item where as when version enabled we should get more than 1 verision mostly
                    if (migratedVersions == null || migratedVersions.Count == 0)
                    {
                        // This runs when the version list is empty, either because versioning is
                        // disabled or because no versions were returned, so the file is still
                        // uploaded once.
                        await MigrateFile(cloudResource, srcSiteUrl,
                            srcSiteName, destFileCreationInfo, skFileSystem, transItem);
                    }

                    // Cancellation is checked after the upload or version lookup and before the
                    // version list is returned.
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                    foreach (var version in migratedVersions)
                    {
                        // Each version carries the target state found above, including the result
                        // of any delete in the replace case.
                        version.IsFileExistsInTarget = destFileInfo.IsFileExistsInTarget;
                        version.ModifiedDateOfDest = destFileInfo.ModifiedDateInDest;
                    }
                }
                else
                {
                    // IF CanMigrateItem false for any exception reasons or migrating in the same name scenarion..etc.
                    if (destFileInfo.IsException)
                    {
                        // The target check failed with an exception, so its message becomes the
                        // entry's error detail.
                        MigrationHelper.ItemErrorStatusInitializer(transItem, destFileInfo.ExceptionMessage);
                    }
                    else
                    {
                        // No exception but not allowed, so the entry is marked skipped with the
                        // intended destination path.
                        MigrationHelper.ItemSkipInitializer(skFileSystem.Name, SharePointSiteObject.DocFile,
                            destFileCreationInfo.DestFilePathToMigrate, transItem);
                    }
                }
            }
            else
            {
                // When the file creation info does not allow migrating the file
                transItem.Action = MigrateAction.Skipped;
                // The action is Skipped while the status is Error, so the file shows as failed in
                // the report.
                transItem.Status = ItemMigrationStatus.Error;

                //Explaining why the file not migrated due to exceeded characters with absolute destination url
                if (destFileCreationInfo.IsFinalProcessedUrlLimitExceed)
                {
                    transItem.Details = $"We are unable to shorten the file url(" +
                                        $"{destFileCreationInfo.AbsoluteDestFileUrl})" +
                                        $" since final url is too long even after the shorten process";
                }
                else
                {
                    // Joins whichever limits were exceeded; with urlLimit 400 and only the URL too
                    // long, the text starts "File Url Exceeds 400 Characters" followed by an empty
                    // name part, then the hint and the absolute URL.
                    transItem.Details = $"{(destFileCreationInfo.IsInitialUrlLimitExceeded ? $"File Url Exceeds {urlLimit} Characters" : "")} {(destFileCreationInfo.IsFileNameExceeded ? $" File name exceeds {SKConstant.OnpremFolderNameLimit}  characters" : "")}. Try the shorten file/folder URL option in copy popup to migrate this file.({destFileCreationInfo.AbsoluteDestFileUrl})";
                }
            }

            return migratedVersions;
        }
        /// <summary>
        /// Expects a non-empty version list for one file: the first entry finds the report item and
        /// the last entry supplies the final paths and the last-version flag.
        /// </summary>
        public async Task<MigratedItemInfo> MigrateFileInTasks(List<FileVersionInfo> t,
            IList<SCFile> batchFiles, SKListOrLibrary destList, SKCloudResource cloudResource, string srcSiteUrl, string destSiteUrl,Dictionary<TransferredItem, string> reportItems)
        {
            var transItem =
                reportItems.FirstOrDefault(k => k.Value == t[0].FileId)
                    .Key;

            try
            {
                //Migrator starts to migrate files to SharePoint
                MigratedItemInfo res = new MigratedItemInfo();

                OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileInTasks: Migration of Files in Task to the Destination '{cloudResource.DestList.Title}' Started (MigrateFileinTask)");
                // All versions in the list are uploaded in one call; IsMigrated and ExceptionMsg
                // in the result decide which report update follows.
                res = await MigrateFilesToSP(t, batchFiles, destList, cloudResource, srcSiteUrl, destSiteUrl, reportItems);
                OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileInTasks: Migration of Files in Task to the Destination '{cloudResource.DestList.Title}' Completed (MigrationFileinTask)");

                // The entry is marked migrated only when this list ends with the file's last
                // version; a successful call that ends earlier leaves the entry unchanged.
                if (t.Last().IsLastVersion && res.IsMigrated)
                {
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileInTasks: Updation of Files Report Log item Started after the Completion of all files versions");
                    //Reporting the migrated file with latest version assumption(1.0,2.0//withOut version)
                    transItem.Status = ItemMigrationStatus.Migrated;
                    transItem.DestinationPath = t.Last().DestFileAbsoluteUrl;
                    transItem.SourcePath = t.Last().SrcFileAbsoluteUrl;
                    // Keeps any detail set earlier, such as by the URL limit check, and uses the
                    // default description only when none exists.
                    transItem.Details = string.IsNullOrEmpty(transItem.Details) ? MigrationHelper.GetEnumDescription(MigrationItemDetail.Default) : transItem.Details;
                    OMigrationConfigPackage.NotifyItemTransferred(transItem, SaveMode.Info);
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileInTasks: Updation of Files Report Log item Completed after the completion of all files versions");

                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();


                }
                else if (!res.IsMigrated)
                {
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileInTasks: Updation of Files Report Log item Started if any File Verison Failed or the File Upload failed");
                    // On failure the entry still gets source and destination paths from the last
                    // version, so the report shows where the upload was headed.
                    transItem.SourcePath = t.Last().SrcFileAbsoluteUrl;
                    transItem.DestinationPath = t.Last().DestFileAbsoluteUrl;

                    transItem.Status = ItemMigrationStatus.Error;
                    transItem.Details = res.ExceptionMsg;


                    OMigrationConfigPackage.NotifyItemTransferred(transItem, SaveMode.Info);
                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileInTasks: Updation of Files Report Log item Completed if any File Versions Failed or the File Upload Failed");

                }

                return res;


            }
            catch (OperationCanceledException)
            {
                // A cancelled run marks the entry aborted and notifies before rethrowing, so the
                // report records it even though the exception propagates.
                MigrationHelper.ItemAbortStatusInitializer(transItem);
                OMigrationConfigPackage.NotifyItemTransferred(transItem, SaveMode.Info);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and null is returned, so callers must handle a
                // null result besides a failed one.
                OMigrationConfigPackage.Logger.LogException(ex,
                    $"While Migrating file {transItem.Title} following exception occurred.");
                return null;
            }
        }
    }
}
