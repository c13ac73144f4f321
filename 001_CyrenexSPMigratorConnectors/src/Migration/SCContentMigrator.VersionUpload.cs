/*
 * Uploads the successive versions of one source file to a SharePoint library in order, replaying
 * each one as an upload followed by check-out, metadata update and check-in so that the
 * destination builds a matching version history. A running version number, encoded as major * 512
 * + minor, follows the destination history: it is read from the destination and advanced after
 * each successful check-in. Destination versions with no matching source version, and versions the
 * source marks as deleted, are collected for later removal. A failed upload or an exception stops
 * work on the remaining versions, and the outcome is returned in a MigratedItemInfo with the
 * destination item id and the version numbers to delete. Cancellation is rethrown rather than
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Threading.Tasks;

using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Services.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using ResourceFolder = Cyrenex.SPMigrator.Services.Properties.Resources;
using SharepointClient = Cyrenex.SharePoint.Client;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {


        /// <summary>
        /// Processes the version list of one file from oldest to newest; the first entry's
        /// destination URL names the file for progress and logging, and each entry's FileId selects
        /// its content from batchFiles. The result carries the migration flag, any error text, the
        /// last destination item id and the version numbers the caller should delete.
        /// </summary>
        private async Task<MigratedItemInfo>
       MigrateFilesToSP(List<FileVersionInfo> fileversions,
           IList<SCFile> batchFiles,
           SKListOrLibrary destList,
           SKCloudResource cloudResource,
           string srcSiteUrl,
           string destSiteUrl,
           Dictionary<TransferredItem, string> reportItems)
        {
            // Destination version numbers, in the same 512-based encoding, that exist only as
            // by-products of the replay or stand for deleted source versions.
            List<int> versionToDelete = new List<int>();

            // Starts as migrated; the first failed upload or caught exception sets this to false,
            // and every later version is then skipped by the check inside the loop.
            MigratedItemInfo migratedItemInfo = new MigratedItemInfo() { IsMigrated = true };
            // Mirror of the destination's current version number, kept in sync by the increments
            // after each check-in so it can be compared with the source version numbers.
            int currentVersionNumber = 0;
            this.OMigrationConfigPackage.NotifyProgress(String.Concat("Processing versions of the file \"", fileversions[0].DestItemUrlFromList, "\""));
            using (ISKListFileMigrator listFileMigrator = this.MigrationBaseFactory.GetInstance<ISKListFileMigrator>())
            using (ISKListFileHelper listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
            using (ISKFileSystemToSPHelper fileSystemToSPHelper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
            {
                try
                {
                    if (fileversions.Count > 0)
                    {

                        // When the batch continues a file whose first version was uploaded
                        // earlier, the counter must start from the version already present at the
                        // destination.
                        if (fileversions[0].IsFirstVersion == false)
                        {
                            currentVersionNumber = await Task.Run(async () =>
                                 await listFileMigrator.GetListItemVersion(this.OMigrationConfigPackage.DestinationConnection,
                                 cloudResource.DestList.SiteUrl, fileversions[0].DestItemUrlFromList, cloudResource.DestList)
                                );
                        }

                        // Shared across iterations: UpdateMetaData returns the item id, and
                        // versions with no field values keep the previous id instead of resetting
                        // it.
                        Int32 destItemId = 0;
                        foreach (FileVersionInfo file in fileversions)
                        {
                            // Matches the version to its file in the batch by id to get the URL
                            // and size that the upload uses.
                            SCFile sCFile = batchFiles.FirstOrDefault(f => f.Id == file.FileId);
                            SKFileSystemTree fileInfo = new SKFileSystemTree() { ID = file.FileId, Url = sCFile.Url, Size = sCFile.FileSizeInBytes };
                            // The report entry whose value is this file's id; its Action is set to
                            // Add once the content is uploaded.
                            TransferredItem trItem = reportItems.FirstOrDefault(f => f.Value == fileInfo.ID).Key;

                            // Once a version has failed, the remaining ones are still iterated but
                            // not migrated, because later versions build on the failed one.
                            if (migratedItemInfo.IsMigrated)
                            {
                                migratedItemInfo.AlfrescoSrcItemID = file.FileId;
                                migratedItemInfo.FileUrl = file.DestItemUrlFromList;

                                // Set only for the first version, from the result of its
                                // check-out, and passed into the extra check-in below so that
                                // check-in can overwrite.
                                bool overwriteCheckin = false;

                                try
                                {
                                    string version = string.Empty;
                                    string mappedVersion = string.Empty;

                                    // A later version needs the existing destination file checked
                                    // out before new content is uploaded over it.
                                    if (file.IsFirstVersion == false)
                                    {

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: First Version of the  File '" + file.DestItemUrlFromList + "' is Already Created. Checking Out the file Started (CheckOutFile)");

                                        await listFileHelper.CheckOutFile(this.OMigrationConfigPackage.DestinationConnection,
                                            cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, cloudResource.DestList);

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking Out the File '" + file.DestItemUrlFromList + "' Completed (CheckoutFile)");

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                                    }

                                    if (file.IsLastVersion == false && file.IsDeletedVersion == false)
                                    {
                                        version = Convert.ToString(file.VersionNumber);
                                    }


                                    // The source version number packs major and minor as major *
                                    // 512 + minor; for example 1026 gives 1026 / 512 = 2 and 1026
                                    // % 512 = 2, so "2.2", and 512 gives "1.0".
                                    int fileVersion = Convert.ToInt32(file.VersionNumber);
                                    int major = fileVersion / 512;
                                    int minor = fileVersion % 512;
                                    version = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", major, minor);

                                    // The check-in comment carries the source version comment, so
                                    // each replayed version keeps its own comment.
                                    SKDocumentInfo docInfo = new SKDocumentInfo() { Message = string.Empty, IsException = false, CheckInComments = file.VersionComment };

                                    // Content is uploaded for every live version and for a deleted
                                    // first version, which must still exist at the destination
                                    // before later versions can stack on it.
                                    if (!file.IsDeletedVersion || file.IsFirstVersion)
                                    {
                                        Tuple<string, string> result = await MigrateFile(cloudResource.DestList, file.DestItemUrlFromList, fileInfo, version, file.VersionComment);
                                        docInfo.IsException = !string.IsNullOrEmpty(result.Item2);
                                        docInfo.Message = result.Item2;
                                        docInfo.FileSize = (long)fileInfo.Size;
                                        trItem.Action = SKModels.MigrateAction.Add;
                                    }

                                    // A non-empty error from MigrateFile marks the whole file as
                                    // failed; continue skips metadata and check-in for this
                                    // version.
                                    if (docInfo.IsException)
                                    {
                                        migratedItemInfo.IsMigrated = false;
                                        migratedItemInfo.ExceptionMsg = "\n" + docInfo.Message;
                                        continue;
                                    }

                                    SharepointClient.SKClient spClient = null;

                                    // Get Item metadata.
                                    FileMetadata sourceItemMetaData = await GetItemMetaData(cloudResource, fileInfo, srcSiteUrl, null, false, file);

                                    // A version missing a required destination field is skipped
                                    // without marking the file as failed, so later versions are
                                    // still processed.
                                    if (!fileSystemToSPHelper.IsRequiredFieldsHasValue(fileInfo, cloudResource.DestList, cloudResource.MigrationTemplate,
                                        cloudResource.DestListContentTypes, sourceItemMetaData, trItem))
                                    {
                                        continue;
                                    }

                                    // A deleted later version gets no field values, so the
                                    // metadata updates below are skipped for it and destItemId
                                    // keeps its previous value.
                                    file.FieldInfo = file.IsDeletedVersion && !file.IsFirstVersion ? new List<SKListItemFieldInfo>() : sourceItemMetaData.FieldValues;

                                    // Deleted versions get no author or timestamp values to stamp
                                    // on the check-in.
                                    file.AuthorInfo = file.IsDeletedVersion ? new List<SKListItemFieldInfo>() : sourceItemMetaData.AuthorTimeStamps;

                                    // Only live versions add to the migrated size total.
                                    if (!file.IsDeletedVersion)
                                    {
                                        this.OMigrationConfigPackage.SetItemSize(docInfo.FileSize);
                                    }

                                    // Later versions go through a single check-in without
                                    // overwrite; only the first version uses the check-out result
                                    // to overwrite.
                                    if (!file.IsFirstVersion)
                                    {
                                        if (!file.IsDeletedVersion)
                                        {
                                            // Fields are written while the file is still checked
                                            // out, so they become part of the version the check-in
                                            // creates.
                                            destItemId = file.FieldInfo.Count > 0 ? await listFileHelper.UpdateMetaData(cloudResource.DestList,
                                                   srcSiteUrl, cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, file.FieldInfo,
                                                   file.DestFileAbsoluteUrl, file.SrcFileAbsoluteUrl) : destItemId;

                                            this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                                        }

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: File '" + file.DestItemUrlFromList + "' is not the First Version. Checking In the File Started (CheckInFile)");

                                        Tuple<bool, string> result = await listFileHelper.CheckInFile(this.OMigrationConfigPackage.DestinationConnection,
                                              cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, docInfo.CheckInComments, false, file.AuthorInfo, file.IsMajorVersion, cloudResource.DestList);

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking In the File '" + file.DestItemUrlFromList + "' Completed (CheckInFile)");

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                                        // The counter moves only when the check-in succeeded: a
                                        // minor check-in adds one, and a major one jumps to the
                                        // next multiple of 512.
                                        if (!file.IsMajorVersion && result.Item1)
                                        {
                                            currentVersionNumber++;
                                        }
                                        else if (result.Item1)
                                        {
                                            // Rounds up to the next major version, for example 513
                                            // (1.1) gives (1 + 1) * 512 = 1024 (2.0), and 1024
                                            // (2.0) gives 1536 (3.0).
                                            currentVersionNumber = ((currentVersionNumber / 512) + 1) * 512;
                                        }
                                        this.OMigrationConfigPackage.Logger.LogInfoMessage(string.Format("currentVersionNumber of {0} : {1}", fileInfo.Name, currentVersionNumber));
                                    }
                                    else
                                    {
                                        // For the first version the upload just created or
                                        // replaced the file, so the counter is reset to whatever
                                        // version the destination now reports.
                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Fetching the File '" + file.DestItemUrlFromList + "' Current Version Number Started (GetListItemVersion)");
                                        currentVersionNumber = await listFileMigrator.GetListItemVersion(this.OMigrationConfigPackage.DestinationConnection,
                                           cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, cloudResource.DestList);
                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask : Fetching the File '" + file.DestItemUrlFromList + "' Current Version Number Completed (GetListItemVersion)");

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking Out of the File '" + file.DestItemUrlFromList + "' First Version Started (CheckOutFile)");
                                        // The returned flag decides whether the extra check-in
                                        // below may overwrite the current version instead of
                                        // adding one.
                                        overwriteCheckin = await listFileHelper.CheckOutFile(this.OMigrationConfigPackage.DestinationConnection,
                                            cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, cloudResource.DestList);
                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking Out of the File '" + file.DestItemUrlFromList + "' Last Version Completed (CheckOutFile)");

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                                        // destItemId is taken from the metadata update when there
                                        // are fields, and stays 0 otherwise until the permission
                                        // step looks it up.
                                        destItemId = file.FieldInfo.Count > 0 ? await listFileHelper.UpdateMetaData(cloudResource.DestList,
                                            srcSiteUrl, cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, file.FieldInfo,
                                            file.DestFileAbsoluteUrl, file.SrcFileAbsoluteUrl) : destItemId;

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                                    }


                                    // If the destination's current number matches none of the
                                    // source version numbers, the file is checked out and in once
                                    // more so that a version with the source metadata exists; the
                                    // numbers this leaves behind are queued for deletion below.
                                    if (fileversions.Any(f => f.VersionNumber == currentVersionNumber) == false)
                                    {
                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking Out the File '" + file.DestItemUrlFromList + "' Stareted to Create new Version as Present Version is to be Deleted (CheckOutFile)");

                                        await listFileHelper.CheckOutFile(this.OMigrationConfigPackage.DestinationConnection,
                                            cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, cloudResource.DestList);

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask : Checking Out the File '" + file.DestItemUrlFromList + "' Completed to Create new Version as Present Version is to be Deleted (CheckOutFile)");


                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                                        destItemId = file.FieldInfo.Count > 0 ? await listFileHelper.UpdateMetaData(cloudResource.DestList,
                                            srcSiteUrl, cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, file.FieldInfo,
                                            file.DestFileAbsoluteUrl, file.SrcFileAbsoluteUrl) : destItemId;

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking In the File '" + file.DestItemUrlFromList + "' Started (CheckInFile)");

                                        // Uses the overwrite flag from the first version's
                                        // check-out; for a later version that flag is still false
                                        // here.
                                        Tuple<bool, string> result = await listFileHelper.CheckInFile(this.OMigrationConfigPackage.DestinationConnection,
                                             cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, docInfo.CheckInComments, overwriteCheckin, file.AuthorInfo, file.IsMajorVersion, cloudResource.DestList);

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking In the File '" + file.DestItemUrlFromList + "' Completed (CheckInFile)");

                                        this.OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                                        // An overwriting check-in that succeeded leaves the
                                        // version numbered before the increment unwanted, so it is
                                        // queued before the counter moves.
                                        if (overwriteCheckin && result.Item1)
                                        {
                                            versionToDelete.Add(currentVersionNumber);
                                        }


                                        // Same bump rule as for later versions: a major check-in
                                        // rounds up to the next multiple of 512, a minor one adds
                                        // one, and a failed check-in leaves the counter unchanged.
                                        if (file.IsMajorVersion && result.Item1)
                                        {
                                            currentVersionNumber = ((currentVersionNumber / 512) + 1) * 512;
                                        }
                                        else if (result.Item1)
                                        {
                                            currentVersionNumber++;
                                        }

                                        // After the bump, a first-version number that still
                                        // matches no source version is also queued for deletion.
                                        if (file.IsFirstVersion)
                                        {
                                            if (fileversions.All(f => f.VersionNumber != currentVersionNumber))
                                            {
                                                versionToDelete.Add(currentVersionNumber);
                                            }
                                        }

                                    }
                                    else if (file.IsFirstVersion)
                                    {
                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: File is First Version. Checking In the File '" + file.DestItemUrlFromList + "' Started (CheckInFile)");

                                        Tuple<bool, string> result = new Tuple<bool, string>(false, "");
                                        // When the library does not force checkout, the first
                                        // attempt is an overwriting minor check-in; if that is
                                        // skipped or fails, a normal check-in with the version's
                                        // own major flag is tried.
                                        if (cloudResource.DestList.ForceCheckout == false)
                                        {
                                            result = await listFileHelper.CheckInFile(this.OMigrationConfigPackage.DestinationConnection,
                                               cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, docInfo.CheckInComments, true, file.AuthorInfo, false, cloudResource.DestList);
                                        }

                                        // The outcome of this branch does not move the counter;
                                        // the next later version starts from the number read after
                                        // the upload.
                                        if (result.Item1 == false)
                                        {
                                            result = await listFileHelper.CheckInFile(this.OMigrationConfigPackage.DestinationConnection,
                                               cloudResource.DestList.SiteUrl, file.DestItemUrlFromList, docInfo.CheckInComments, false, file.AuthorInfo, file.IsMajorVersion, cloudResource.DestList);
                                        }

                                        this.OMigrationConfigPackage.Logger.LogInfoMessage("MigrateFileinTask: Checking In the File '" + file.DestItemUrlFromList + "' Completed. (CheckInFile)");
                                    }

                                    // True only when this version's number was queued in this
                                    // iteration, so moderation is not written to a version that
                                    // will be removed.
                                    bool versionMarkedForDeletion = false;
                                    if (file.IsDeletedVersion)
                                    {
                                        // The list may already hold this number from the overwrite
                                        // or first-version cases, and it is kept free of
                                        // duplicates.
                                        if (!versionToDelete.Any(n => n == currentVersionNumber))
                                        {
                                            versionToDelete.Add(currentVersionNumber);
                                            versionMarkedForDeletion = true;
                                        }
                                    }

                                    // Moderation status is replayed only for versions that stay,
                                    // that carry moderation data, and whose destination list has
                                    // content approval on.
                                    if (!versionMarkedForDeletion && file.ModerationInfo != null && cloudResource.DestList.EnableModeration)
                                    {
                                        // Applies only to SharePoint 2013/2016-style connections
                                        // (v15 or v16), to non-empty moderation data, and to minor
                                        // versions.
                                        if ((this.OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.v16 ||
                                            this.OMigrationConfigPackage.DestinationConnection.SPVersion == SharePointVersion.v15) && file.ModerationInfo.Count > 0 && !file.IsMajorVersion)
                                        {
                                            using (spClient = new SharepointClient.SKClient(this.OMigrationConfigPackage.DestinationConnection, cloudResource.DestList.SiteUrl, this.OMigrationConfigPackage))
                                            {
                                                await Task.Run<int>(() => (spClient.UpdateModerationAndAuthorTimeStampsForO365(file.AuthorInfo, file.ModerationInfo, file.DestFileAbsoluteUrl)));
                                            }
                                        }
                                    }

                                    // Unique permissions are copied once, on the first version,
                                    // and only after a destination item id is known: with no
                                    // column mapped, it is read from the uploaded file.
                                    if (file.IsFirstVersion && cloudResource.MigrationTemplate.IsUniquePermissions && destItemId == 0)
                                    {
                                        // The lookup returns the id as text; text that is not a
                                        // number leaves destItemId at 0, and the permission step
                                        // below is then skipped.
                                        int.TryParse((await listFileHelper.CheckIsImportedItemExists(file.DestItemUrlFromList, this.OMigrationConfigPackage.DestinationConnection, cloudResource.DestList.SiteUrl)).DestItemID, out destItemId);
                                    }
                                    if (file.IsFirstVersion && cloudResource.MigrationTemplate.IsUniquePermissions && destItemId != 0) // migrating file/folder permission
                                    {
                                        // Permissions are read for the source file id; Item1 is
                                        // the list of entries to apply to the destination item.
                                        var resultPermissions = await GetItemUniquePermissions(ActionType.File, fileInfo.ID);

                                        List<PermissionInfo> permissions = resultPermissions.Item1;
                                        // Files with no unique permissions at the source are left
                                        // inheriting at the destination.
                                        if (permissions.Count > 0)
                                        {
                                            using (var permissionMigrator = MigrationBaseFactory.GetInstance<ISKPermissionMigrator>())
                                            {
                                                await permissionMigrator.MigrateItemPermission(cloudResource.DestList, permissions, destItemId, fileInfo.Name, fileInfo.FullUrl, fileInfo.AbsoluteUrl, false);
                                            }
                                        }

                                    }
                                }
                                catch (OperationCanceledException) { throw; }
                                catch (Exception ex)
                                {
                                    // The error is logged with the version number; setting
                                    // IsMigrated to false makes the loop skip all later versions
                                    // of this file.
                                    this.OMigrationConfigPackage.Logger.LogException(ex, string.Format("While migrating file '{0}' Version '{1}' following exception occurred", file.DestItemUrlFromList, file.VersionNumber));
                                    migratedItemInfo.IsMigrated = false;
                                    migratedItemInfo.ExceptionMsg = "\n" + ex.Message;
                                }
                            }
                        }

                        // Filled in only when the loop finishes; destItemId is the last id set by
                        // any version.
                        migratedItemInfo.DestItemId = destItemId;
                        migratedItemInfo.VersionsToDelete = versionToDelete;
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    // This catch covers failures outside the per-version handler, such as reading
                    // the starting version number; the deletion list collected so far is still
                    // returned, while DestItemId is not set here.
                    this.OMigrationConfigPackage.Logger.LogException(ex, "While migrating file " + fileversions[0]?.DestItemUrlFromList + " following exception occurred - ");
                    migratedItemInfo.IsMigrated = false;
                    migratedItemInfo.VersionsToDelete = versionToDelete;
                    migratedItemInfo.ExceptionMsg = "\n" + ex.Message;
                }
            }
            // The caller reads IsMigrated and ExceptionMsg for the result, and VersionsToDelete
            // for the destination versions still to be removed.
            return migratedItemInfo;
        }
    }
}
