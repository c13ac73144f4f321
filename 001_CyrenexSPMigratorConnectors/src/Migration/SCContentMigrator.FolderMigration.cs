/*
 * Moves source folders and files into a SharePoint list or library. MigrateFolders uses
 * PrepareFolderhierarchy to group folders by path depth. It creates each depth level in parallel
 * batches before starting the next, so parents are created before their children, and it reports
 * every folder through NotifyItemTransferred, first with Initialize and then with Save.
 * GetFileCreationInfo turns a source file path into destination URLs, cleaning names through
 * ReplaceSpecialsymbols and shortening paths through GetFilePath and RenameFile when limits are
 * hit. MigrateFile reads content through GetFileStream and either uploads it directly or, for
 * large cloud files, stages it in a local temporary file that DeleteFile removes.
 */
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Helper;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.PostMigration.FileSystem;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using File = System.IO.File;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        /// <summary>
        /// Versioning on the destination list is turned off for the whole run and restored in the
        /// outer finally. A failure in one folder marks only that item and is swallowed. A
        /// cancellation is rethrown, stops the remaining batches and levels, and is logged by the
        /// outer catch.
        /// </summary>
        private async Task MigrateFolders(
    List<SCFolder> folders,
    SKListOrLibrary destList,
    string destFolderUrl,
    ContentMigrationTemplateMessage CMTemplateMessage,
    SKCloudResource cloudResource,
    string srcSiteUrl,
    string srcSiteName)
        {
            // O365 and Azure destinations use the cloud URL length limit, and every other
            // SharePoint version uses the on-premises limit.
            int urlLimit = OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.O365 ||
                OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.Azure
                    ? SKConstant.O365UrlLimit
                    : SKConstant.OnPremUrlLimit;

            OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFolders: Migration of Folders Started");
            // The original versioning flag is captured before any toggling so the finally block
            // can put it back.
            bool versionEnabled = destList.EnableVersioning;
            // Levels come back shallowest first. Since each level is awaited before the next
            // starts, a folder's parent has already been attempted when the folder itself runs.
            List<List<SCFolder>> folderHierarchy = PrepareFolderhierarchy(folders);
            try
            {
                if (versionEnabled)
                {
                    using var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>();
                    await listItemHelper.ToggleLibVersioning(destList, OMigrationConfigPackage.DestinationConnection, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, false);
                }
                // One helper instance is shared by all parallel folder tasks across every level.
                using var fileSystemToSPHelper = this.MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>();
                foreach (var hierarchyFolders in folderHierarchy)
                {
                    // Each batch holds at most Max_Threads folders, which caps how many folders
                    // run at once.
                    foreach (var pageResult in hierarchyFolders.Batch(SKConstant.Max_Threads))
                    {
                        var folderTask = pageResult.Select(folder => Task.Run(async () =>
                        {
                            int itemId = 0;
                            var item = MigrationHelper.CreateItemDetails(folder.Name, SKConstant.SiteObjectTypes[SharePointSiteObject.Folder],
                                SharePointSiteObject.Folder, OMigrationConfigPackage, srcSiteUrl, destList.SiteUrl, null, destList.Id, folder.Url, destList.Url, string.Empty, OMigrationConfigPackage.CurrentDestinationWeb?.WebId);
                            item.SourceSiteName = srcSiteName;
                            // The item is registered before any work so that even a failed or
                            // cancelled folder gets a report row, which the finally block saves.
                            OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.Initialize);
                            SKFileSystemTree folderInfo = new SKFileSystemTree
                            {
                                ID = folder.Id,
                                Url = folder.Url,
                                Name = folder.Name,
                                FullUrl = folder.Url,
                                Author = folder.Author,
                                Created = folder.Created,
                                Modified = folder.Modified,
                                NameWithOutExtension = folder.Name
                            };
                            // This lazy projection covers every source folder, not just the
                            // current level, so the parent lookup can see the whole tree.
                            var allFolders = folders.Select(sourceFolder => new SKFileSystemTree
                            {
                                Url = sourceFolder.Url,
                                Name = sourceFolder.Name,
                            });
                            try
                            {
                                // The creation info decides whether the folder fits the URL limit
                                // and supplies the final name, path and absolute URL. Folders with
                                // CanMigrate false are saved with nothing created.
                                var fsFolderCreationInfo = GetFolderCreationInfo(destFolderUrl, folderInfo, destList, cloudResource.ImportOptions.IsLimitto256, urlLimit, cloudResource.ImportOptions);
                                item.DestinationPath = fsFolderCreationInfo.AbsoluteFolderFullUrl;
                                if (fsFolderCreationInfo.CanMigrate)
                                {
                                    // When the destination parent is missing, the folder is
                                    // skipped as failed instead of being created out of place. The
                                    // message shows the parent URL by cutting FolderFullUrl at its
                                    // last slash.
                                    if (!await fileSystemToSPHelper.IsParentFolderExists(folderInfo, allFolders, fsFolderCreationInfo.FolderFullUrl, destList.SiteUrl))
                                    {
                                        item.Status = ItemMigrationStatus.Failed;
                                        item.Action = MigrateAction.SkipItem;
                                        item.Details = $"We are unable to create the folder \"{folderInfo.Name}\" " +
                                                       $"since parent folder (Url - \"{fsFolderCreationInfo.FolderFullUrl.Substring(0, fsFolderCreationInfo.FolderFullUrl.LastIndexOf('/'))}\") does not exist in the destination";
                                        return;
                                    }
                                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFolderToSP: Creating the Folder with the Name '{fsFolderCreationInfo.FolderName}' (url - {fsFolderCreationInfo.FolderFullUrl}) in the Destination List '{destList.Title}' Started (CreateFolder)");
                                    // The returned item id is what the permission migration
                                    // targets.
                                    itemId = await CreateFolder(item, folderInfo, fsFolderCreationInfo.FolderFullUrl, fsFolderCreationInfo.FolderPathToMigrate, fsFolderCreationInfo.FolderName, cloudResource);
                                    OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFolderToSP: Creating the Folder with the Name '{fsFolderCreationInfo.FolderName}' in the Destination List '{destList.Title}' Completed (CreateFolder)");
                                    // Checking cancellation here stops the run before permission
                                    // work starts on an already created folder.
                                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                                    // Permissions are copied only when the template asks for
                                    // unique permissions and the source item actually has some
                                    // entries.
                                    if (CMTemplateMessage.IsUniquePermissions)
                                    {
                                        var permissions = (await GetItemUniquePermissions(ActionType.Group, folderInfo.ID)).Item1;
                                        if (permissions.Count > 0)
                                        {
                                            using ISKPermissionMigrator permissionMigrator = MigrationBaseFactory.GetInstance<ISKPermissionMigrator>();
                                            await permissionMigrator.MigrateItemPermission(cloudResource.DestList, permissions, itemId, folderInfo.Name, folderInfo.FullUrl, fsFolderCreationInfo.AbsoluteFolderFullUrl, false);
                                        }
                                    }
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                // The item is marked cancelled so the finally block saves that
                                // state, and the exception is rethrown to end the batch through
                                // Task.WhenAll.
                                item.Action = MigrateAction.SkipItem;
                                item.Status = ItemMigrationStatus.Cancelled;
                                item.Details = "Migration Cancelled";
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // Any other failure affects only this folder: it is marked failed
                                // with the exception message and the other folders continue.
                                OMigrationConfigPackage.Logger.LogException(ex, $"While migrating folder '{folderInfo.SourceItemTitle}' to SharePoint, following exception occurred: ");
                                item.Action = MigrateAction.SkipItem;
                                item.Status = ItemMigrationStatus.Failed;
                                item.Details = ex.Message;
                            }
                            finally
                            {
                                // This runs on success, skip, failure and cancellation alike, so
                                // every initialized item is saved exactly once more.
                                OMigrationConfigPackage.NotifyItemTransferred(item, SaveMode.Save);
                            }
                        }));
                        // The whole batch must finish before the next batch or the next depth
                        // level begins.
                        await Task.WhenAll(folderTask.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also receives a cancellation rethrown from a folder task, so
                // cancellation ends the migration without propagating to the caller.
                OMigrationConfigPackage.Logger.LogException(ex, "An error occurred during folder migration.");
            }
            finally
            {
                // Versioning is restored only when the list's EnableVersioning no longer matches
                // the value captured at the start.
                if (!versionEnabled.Equals(destList.EnableVersioning))
                {
                    using var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>();
                    await listItemHelper.ToggleLibVersioning(destList, OMigrationConfigPackage.DestinationConnection, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, versionEnabled);
                }
            }
        }
        /// <summary>
        /// Groups folders by how many '/' characters their Url contains. For example, "A", "A/B",
        /// "A/C" and "A/B/D" give depths 0, 1 and 2, and the result is [[A], [A/B, A/C], [A/B/D]].
        /// </summary>
        public List<List<SCFolder>> PrepareFolderhierarchy(List<SCFolder> srcListFolders)
        {
            List<int> hierarchyUrls = new List<int>();

            // A null or empty input gives an empty list of levels, so MigrateFolders processes
            // nothing.
            if (srcListFolders == null || srcListFolders.Count == 0)
                return new List<List<SCFolder>>();

            // This collects each distinct slash count once. Null folders and folders with a null
            // Url are skipped here and in the grouping below.
            foreach (SCFolder srcListFolder in srcListFolders.Where(
                         srcListFolder => srcListFolder?.Url != null && !hierarchyUrls.Any(hu => hu.Equals(srcListFolder.Url.Count(f => f.Equals('/'))))))
            {
                hierarchyUrls.Add(srcListFolder.Url.Count(f => f.Equals('/')));
            }
            // Ascending order makes shallower levels come first in the result.
            hierarchyUrls.Sort();

            // Each level keeps the input's original order of folders.
            return hierarchyUrls.Select(hierarcgyUrl => srcListFolders
                .Where(srcListFolder => srcListFolder?.Url != null && srcListFolder.Url.Count(f => f.Equals('/')).Equals(hierarcgyUrl)).ToList()).ToList();
        }

        /// <summary>
        /// Builds the destination paths for a file and decides whether it can be migrated within
        /// the URL and name limits. When hasDuplicateFileName is set, the file is renamed and the
        /// shortening branch is skipped.
        /// </summary>
        private async Task<FsFileCreationInfo> GetFileCreationInfo(SKFileSystemTree fileInfo, string destFolderUrl, int urlLimit, SKListOrLibrary destList, bool islimitTo256, ImportCopyOptionsMessage importCopyOptions, bool hasDuplicateFileName = false)
        {
            FsFileCreationInfo fileCreationInfo = new FsFileCreationInfo
            {
                RandomFileName = string.Empty,
                FileExtension = fileInfo.Extension
            };

            // This updates the caller's fileInfo.Url in place, so later users of the object see
            // the trimmed path.
            fileInfo.Url = CanTrimSpaces() ? fileInfo.Url.TrimSpacesAroundSlash() : fileInfo.Url;

            string destFolderName = ReplaceSpecialsymbols(importCopyOptions, fileInfo.Url);

            // This is the site's server-relative path. It is prefixed to the library-relative path
            // to measure the full URL length.
            string spSiteRelativeUrl = SKHelper.GetAbsoultePathFromUrl(destList.SiteUrl, DecodeType.SpRelativeUrl);

            // The site URL is stripped from destFolderUrl so the result is relative to the site,
            // then the cleaned file path is appended.
            fileCreationInfo.DestFileUrlFromLibrary = MigrationHelper.UrlCombine(SKHelper.Replace(destFolderUrl, destList.SiteUrl, String.Empty, false, true), destFolderName);
            fileCreationInfo.AbsoluteDestFileUrl = MigrationHelper.UrlCombine(spSiteRelativeUrl, fileCreationInfo.DestFileUrlFromLibrary);

            // The comparison is >=, so a URL exactly at the limit already counts as too long. With
            // a limit of 400, a 400-character URL is flagged.
            fileCreationInfo.IsInitialUrlLimitExceeded = fileCreationInfo.AbsoluteDestFileUrl.Length >= urlLimit;
            // SharePoint 2016 checks the name against its own limit, other on-premises versions
            // check against OnpremFolderNameLimit, and O365 or Azure never flag the name length.
            fileCreationInfo.IsFileNameExceeded = OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.Sharepoint2016 ? fileInfo.Name.Length > SKConstant.Onprem2016FolderNameLimit
                : OMigrationConfigPackage.DestinationConnection.SPVersion != SharePointVersion.O365 &&
                OMigrationConfigPackage.DestinationConnection.SPVersion != SharePointVersion.Azure &&
                fileInfo.Name.Length > SKConstant.OnpremFolderNameLimit;
            fileCreationInfo.CanMigrateFile = !fileCreationInfo.IsInitialUrlLimitExceeded && !fileCreationInfo.IsFileNameExceeded;

            if (hasDuplicateFileName)
            {
                RenameFile(fileCreationInfo, spSiteRelativeUrl);
            }

            // Shortening is attempted only when the caller allows limiting to 256. Without that
            // option an oversize file simply stays non-migratable.
            if (!fileCreationInfo.CanMigrateFile && islimitTo256 && !hasDuplicateFileName)
            {
                if (fileCreationInfo.IsInitialUrlLimitExceeded)
                {
                    // The first fallback moves the file up to the list root or to a root-level
                    // folder named after its immediate parent, if that folder exists.
                    fileCreationInfo.DestFileUrlFromLibrary =
                        await GetFilePath(MigrationHelper.UrlCombine(destList.Url, destFolderName), destList.Url);
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                    fileCreationInfo.AbsoluteDestFileUrl = MigrationHelper.UrlCombine(spSiteRelativeUrl, fileCreationInfo.DestFileUrlFromLibrary);
                    // If the URL is still too long, the file goes directly under the list root
                    // using only the last URL segment.
                    if (fileCreationInfo.AbsoluteDestFileUrl.Length >= urlLimit)
                    {
                        fileCreationInfo.DestFileUrlFromLibrary = MigrationHelper.UrlCombine(destList.Url, fileCreationInfo.AbsoluteDestFileUrl.GetLastSplitValue("/"));
                        fileCreationInfo.AbsoluteDestFileUrl = MigrationHelper.UrlCombine(spSiteRelativeUrl, fileCreationInfo.DestFileUrlFromLibrary);
                    }
                }

                // A rename is the last resort when the URL is still too long, or when an
                // on-premises name exceeds the folder-name limit.
                if (fileCreationInfo.AbsoluteDestFileUrl.Length >= urlLimit || OMigrationConfigPackage.DestinationConnection.SPVersion != SharePointVersion.O365 &&
                    OMigrationConfigPackage.DestinationConnection.SPVersion != SharePointVersion.Azure && fileInfo.Name.Length > SKConstant.OnpremFolderNameLimit)
                {
                    RenameFile(fileCreationInfo, spSiteRelativeUrl);
                }

                // After shortening, the decision rests only on the final URL length, and
                // IsFileUrlLimited records that shortening made the file migratable.
                fileCreationInfo.CanMigrateFile = !(fileCreationInfo.IsFinalProcessedUrlLimitExceed = fileCreationInfo.AbsoluteDestFileUrl.Length >= urlLimit);
                fileCreationInfo.IsFileUrlLimited = fileCreationInfo.CanMigrateFile;
            }

            // The full URL loses any trailing slash, and DestFilePathToMigrate is everything
            // before its last '/', which is the containing folder.
            fileCreationInfo.DestFileFullUrl = MigrationHelper.UrlCombine(destList.SiteUrl, fileCreationInfo.DestFileUrlFromLibrary).TrimEnd('/');
            fileCreationInfo.DestFilePathToMigrate = fileCreationInfo.DestFileFullUrl.Substring(0, fileCreationInfo.DestFileFullUrl.LastIndexOf('/'));

            // Only migratable files get restricted end fragments adjusted. The library-relative
            // and server-relative forms are then derived again from the adjusted full URL so all
            // four values agree.
            if (fileCreationInfo.CanMigrateFile)
            {
                fileCreationInfo.DestFileFullUrl = SKHelper.UrlCombine(destList.SiteUrl, UpdateRootFolderRestrictedEndFragments(fileCreationInfo.DestFileFullUrl.Replace(destList.SiteUrl, string.Empty), destList.Url));
                fileCreationInfo.DestFilePathToMigrate = SKHelper.UrlCombine(destList.SiteUrl, UpdateRootFolderRestrictedEndFragments(fileCreationInfo.DestFilePathToMigrate.Replace(destList.SiteUrl, string.Empty), destList.Url));
                fileCreationInfo.DestFileUrlFromLibrary = fileCreationInfo.DestFileFullUrl.Replace(destList.SiteUrl, "");
                // The domain is removed from the full URL and a '/' is prefixed to give the
                // server-relative URL.
                fileCreationInfo.AbsoluteDestFileUrl = "/" + fileCreationInfo.DestFileFullUrl.Replace(SKHelper.GetDomianUrl(destList.SiteUrl), string.Empty);
            }
            return fileCreationInfo;
        }

        private string ReplaceSpecialsymbols(ImportCopyOptionsMessage importCopyOptions, string fileUrl)
        {

            // Special characters are replaced only when the options enable it. The destination
            // connection's SharePoint version is preferred, and the one in the options is the
            // fallback.
            fileUrl = importCopyOptions.CanAllowSpecialChars ? fileUrl.ReplaceSpecialCharacters(importCopyOptions.ReplaceWith, OMigrationConfigPackage.DestinationConnection?.SPVersion ?? importCopyOptions.SPVersion) : fileUrl;
            // "vti_" sequences are always replaced, using ReplaceWith when it is set and an
            // underscore otherwise.
            fileUrl = SKHelper.Replace(fileUrl, "vti_", !string.IsNullOrEmpty(importCopyOptions.ReplaceWith) ? importCopyOptions.ReplaceWith : "_", false, false);
            return MigrationHelper.ReplaceFolderEndFragmentsAndBlockedTypes(fileUrl, OMigrationConfigPackage.DestinationConnection.SPVersion);
        }

        /// <summary>
        /// Flattens a file path to at most one folder under the list. For example,
        /// "Lib/A/B/doc.txt" becomes "Lib/B/doc.txt" when "Lib/B" exists in the destination, and
        /// "Lib/doc.txt" otherwise.
        /// </summary>
        public async Task<string> GetFilePath(string filePath, string destListUrl)
        {
            string[] arrvalue = filePath.Split('/');
            string fileName = arrvalue.LastOrDefault();
            bool isDestinationFolderExists = false;
            // A path with no '/' has no parent segment to check, so the file falls back to the
            // list root.
            if (arrvalue.Length > 1)
            {
                // The immediate parent segment is cleaned the same way as other destination names
                // before the lookup.
                string folderName = MigrationHelper.ReplaceFolderEndFragmentsAndBlockedTypes(arrvalue[arrvalue.Length - 2], OMigrationConfigPackage.DestinationConnection.SPVersion);
                filePath = MigrationHelper.UrlCombine(destListUrl, folderName);
                using var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>();
                isDestinationFolderExists = (await listFileHelper.CheckIsImportedItemExists(filePath, OMigrationConfigPackage.DestinationConnection, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl)).IsFileExistsInTarget;
            }
            if (isDestinationFolderExists)
            {
                return MigrationHelper.UrlCombine(filePath, fileName);
            }
            return MigrationHelper.UrlCombine(destListUrl, fileName);
        }

        /// <summary>
        /// Uploads one file version and returns the destination path plus an error message.
        /// On-premises files over the size limit return an empty path and the limit message without
        /// reading any content.
        /// </summary>
        private async Task<Tuple<string, string>> MigrateFile(SKListOrLibrary destList, string destFilePath, SKFileSystemTree skFile, string versionId = null, string versionComment = null)
        {
            OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFile: Fetching and Uploading the file '" + skFile.Url + "' Started ");
            string exceptionMessage = string.Empty;
            bool isLargeFile = false;
            // In O365 or Azure, size is compared in megabytes against the large-file threshold.
            // On-premises, it is compared in gigabytes against the maximum allowed size.
            if (OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.O365 || OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.Azure)
            {
                isLargeFile = (skFile.Size / 1024d / 1024d) >= SKConstant.MinLargeFileSize;
            }
            else
            {
                if (skFile.Size / 1024d / 1024d / 1024d > SKConstant.OnPremFileSize)
                {
                    return new Tuple<string, string>(string.Empty, string.Format(SKMessages.MaximumFileSizeExceeded, destFilePath));
                }
            }
            FileCopyOutput fileCopyOutput = null;
            // The stream is disposed when this method returns, after whichever upload path used
            // it.
            using var stream = await GetFileStream(string.Empty, skFile.ID, versionId);
            // Large cloud files are first copied to a local file because the large-file upload
            // reads from a file path rather than from the stream.
            if (isLargeFile)
            {
                fileCopyOutput = await Task.Run(() => SKHelper.CopyStreamToLocalPath(stream, string.Empty));
            }
            else
            {
                // Small or on-premises files are uploaded straight from the stream, and the call's
                // string result becomes the error message.
                using var service = new SKCloudCalls(OMigrationConfigPackage.DestinationConnection, OMigrationConfigPackage);
                exceptionMessage = await Task.Run(() => service.UploadFile(destList.SiteUrl, destFilePath, stream, null, versionComment));
            }
            if (fileCopyOutput != null)
            {
                if (string.IsNullOrEmpty(fileCopyOutput.ExceptionMessage))
                {
                    using SKClient client = new SKClient(OMigrationConfigPackage.DestinationConnection, OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, OMigrationConfigPackage);
                    // The upload returns the final destination path and an error text. The
                    // temporary local copy is then deleted whether or not the upload succeeded.
                    var filepathdetails = await Task.Run(() => client.UploadLargeFileFromFSToO365(fileCopyOutput.FullFilePath, skFile.Size, destFilePath, destList.Id, false));
                    if (!string.IsNullOrEmpty(fileCopyOutput.FullFilePath))
                    {
                        DeleteFile(fileCopyOutput.FullFilePath);
                    }
                    exceptionMessage = filepathdetails?.Item2;
                    destFilePath = filepathdetails.Item1;

                }
                else
                {
                    // When the local copy failed, nothing is uploaded and the copy error is
                    // reported against the intended path.
                    exceptionMessage = $"Unable to migrate the file {destFilePath}. Exception details - {fileCopyOutput?.ExceptionMessage}";
                }
            }
            else
            {
                // For the direct upload, the path is made server-relative by prefixing the site's
                // relative path, so both branches return a comparable form.
                destFilePath = SKHelper.UrlCombine(SKHelper.GetAbsoultePathFromUrl(OMigrationConfigPackage.CurrentDestinationWeb.SiteUrl, DecodeType.SpRelativeUrl), destFilePath);
            }
            // Cancellation is checked only after the upload finishes, so an in-flight upload is
            // never interrupted here.
            OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
            return new Tuple<string, string>(destFilePath, exceptionMessage);
        }
        /// <summary>
        /// Failures are logged and swallowed so that cleaning up a temporary file never fails the
        /// migration.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                OMigrationConfigPackage?.Logger.LogException(ex, $"While deleting the file '{filePath}', following exception occurred: ");
            }
        }

        /// <summary>
        /// The caller owns and disposes the returned stream.
        /// </summary>
        private async Task<Stream> GetFileStream(string fileUrl, string fileId, string versionId)
        {
            Stream stream;
            // Only the Alfresco module reads real content, using a fresh access token on each
            // call. Any other module gets an empty MemoryStream.
            if (OMigrationConfigPackage.MigrationModule == MigrationModule.Alfresco)
            {
                using IAlfrescoService alfrescoService = MigrationBaseFactory.GetInstance<IAlfrescoService>();
                alfrescoService.Token = await alfrescoService.InitializeAccessToken(OMigrationConfigPackage.AlfrescoConnection, 1);
                stream = await alfrescoService.GetFileContent(OMigrationConfigPackage.AlfrescoConnection.SiteUrl, fileId, versionId);

            }
            else
            {
                stream = new MemoryStream();
            }
            return stream;
        }

    }
}
