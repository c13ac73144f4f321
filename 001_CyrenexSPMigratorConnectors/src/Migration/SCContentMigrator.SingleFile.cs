/*
 * Completes the per-file step of moving a cloud file into a SharePoint list and records the result
 * on a TransferredItem. MigrateFile uploads the file through an overload. On success it checks
 * required fields, writes metadata and, when the template asks for unique permissions, copies item
 * permissions using the list item id that the metadata update returns. CheckUrlLimitation turns
 * the rename and URL-length flags of an FsFileCreationInfo into a warning or success status. Both
 * methods report their TransferredItem through NotifyItemTransferred in a finally block, so the
 * item is saved to CSV even after an early return or an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.PostMigration.FileSystem;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    #region SCContentMigrator
    /// <summary>
    /// Class SCContentMigrator.
    /// Implements the <see cref="SKMigratorBase" />
    /// Implements the <see cref="ISCContentMigrator" />]
    /// </summary>
    /// <seealso cref="SKMigratorBase" />
    /// <seealso cref="ISCContentMigrator" />]
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator

    {
        /// <summary>
        /// Migrates the file to sp.
        /// </summary>
        /// <param name="cloudResource">The cloud resource.</param>
        /// <param name="srcSiteUrl">The source site URL.</param>
        /// <param name="srcSiteName">Name of the source site.</param>
        /// <param name="fsFileCreationInfo">The fs file creation information.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="trItem">The tr item.</param>
        private async Task MigrateFile(SKCloudResource cloudResource, string srcSiteUrl, string srcSiteName, FsFileCreationInfo fsFileCreationInfo, SKFileSystemTree fileInfo, TransferredItem trItem)
        {
            try
            {
                OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileToSP: Migrating the File '{fileInfo?.Name}' from Could to Destination SharePoint List '{cloudResource.DestList?.Title}' Started (MigrateFile)");
                // The overload's result carries error text in Item2, which is empty on success.
                // Item1 is handed on to UpdateMetaDataOfFile together with the destination list
                // and the source URL.
                Tuple<string, string> migrationResult = await MigrateFile(cloudResource.DestList, fsFileCreationInfo.DestFileUrlFromLibrary, fileInfo, null, null);
                OMigrationConfigPackage.Logger.LogInfoMessage($"MigrateFileToSP: Migrating the File '{fileInfo?.Name}' from Could to Destination SharePoint List '{cloudResource.DestList?.Title}' Completed (MigrateFile)");

                // Action is set to Create before the outcome is known, so it holds on the success
                // path and the failure path alike.
                trItem.Action = MigrateAction.Create;
                if (string.IsNullOrEmpty(migrationResult.Item2))
                {
                    using (ISKFileSystemToSPHelper objHelper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
                    {                        
                        var metaData = await GetItemMetaData(cloudResource, fileInfo, srcSiteUrl, srcSiteName, false, null);
                        // If a required destination field has no value, the method returns at once
                        // and skips metadata, permissions and Size. trItem is left as
                        // IsRequiredFieldsHasValue leaves it, and the finally block still saves
                        // it.
                        if (!objHelper.IsRequiredFieldsHasValue(fileInfo, cloudResource.DestList, cloudResource.MigrationTemplate, cloudResource.DestListContentTypes, metaData, trItem))
                        {
                            return;
                        }
                        // Item1 of this result is used below as the list item id for permission
                        // migration.
                        Tuple<int, string> metadtaresult = await objHelper.UpdateMetaDataOfFile(cloudResource.DestList, fileInfo.Url, migrationResult.Item1, metaData);

                        // Cancellation is checked only after the metadata write. The
                        // OperationCanceledException it throws is caught below like any other
                        // exception, so a cancelled file is recorded as Failed.
                        OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();

                        if (string.IsNullOrEmpty(migrationResult.Item2) && cloudResource.MigrationTemplate.IsUniquePermissions)
                        {
                            var permissionResult = await GetItemUniquePermissions(ActionType.MigrateFile, fileInfo.ID);
                            var objPermissionInfo = permissionResult.Item1;
                            // Permission migration runs only when the source item has at least one
                            // permission entry.
                            if (objPermissionInfo.Count > 0)
                            {
                                using (ISKPermissionMigrator permissionMigrator = MigrationBaseFactory.GetInstance<ISKPermissionMigrator>())
                                {
                                    await permissionMigrator.MigrateItemPermission(cloudResource.DestList,
                                        objPermissionInfo, metadtaresult.Item1, fileInfo.Name,
                                        fileInfo.FullUrl, fileInfo.AbsoluteUrl, false);
                                }
                            }
                        }
                    }
                    // Size is recorded only for a file whose upload succeeded and that passed the
                    // required-field check.
                    trItem.Size = fileInfo.Size;
                }
                else
                {
                    // A non-empty Item2 from the upload becomes the error text of the item's
                    // failure status.
                    MigrationHelper.ItemErrorStatusInitializer(trItem, migrationResult.Item2);
                }
            }
            catch (Exception e)
            {
                // Any exception from the upload, metadata or permission steps is logged here. The
                // item is then marked Failed, with the exception message in Details.
                OMigrationConfigPackage.Logger.LogException(e, $"MigrateFiletoSP: While migrating file '{fileInfo.Url}' to destination list '{cloudResource.DestList.Title}', following exception occurred: ");

                trItem.Action = MigrateAction.Create;
                trItem.Status = ItemMigrationStatus.Failed;
                trItem.Details = $"While migrating file '{fileInfo.Url}' to destination list '{cloudResource.DestList.Title}', following exception occurred: {e.Message}";
            }
            finally
            {
                //Save to log 
                OMigrationConfigPackage.NotifyItemTransferred(trItem, SaveMode.Csv);
            }
        }

        /// <summary>
        /// Checks the URL limitation.
        /// </summary>
        /// <param name="fsFileCreationInfo">The fs file creation information.</param>
        /// <param name="trItem">The tr item.</param>
        /// <param name="urlLimit">The URL limit.</param>
        /// <param name="fileName">Name of the file.</param>
        private async Task CheckUrlLimitation(FsFileCreationInfo fsFileCreationInfo, TransferredItem trItem, int urlLimit, string fileName)
        {
            // Holds warning text chosen by the later branches. It stays null when one of the first
            // two branches has already set a warning directly.
            string logMessage = null;
            try
            {
                // A renamed file that stayed within the URL limit. IsInitialUrlLimitExceeded
                // chooses between the URL-length text and the duplicate-name text.
                if (fsFileCreationInfo.IsFileRenamed && !fsFileCreationInfo.IsFileUrlLimited)
                {
                    MigrationHelper.ItemWarningInitializer(trItem, fsFileCreationInfo.IsInitialUrlLimitExceeded ?
                        $"File Url Length Exceeds {urlLimit} Characters, File is renamed to {fsFileCreationInfo.RandomFileName} and it is moved to here ({fsFileCreationInfo.AbsoluteDestFileUrl})" :
                        $"File Name \"{fileName}\" has  duplicate name . So, it is Renamed to \"{fsFileCreationInfo.RandomFileName}\". File imported successfully ");
                }
                else if (fsFileCreationInfo.IsFileUrlLimited && fsFileCreationInfo.IsFileRenamed)
                {
                    // A renamed file whose URL was also limited. This gives the same URL-length
                    // text, or otherwise a text saying the name exceeded the on-premises name
                    // limit.
                    MigrationHelper.ItemWarningInitializer(trItem, fsFileCreationInfo.IsInitialUrlLimitExceeded ?
                        $"File Url Length Exceeds {urlLimit} Characters, File is renamed to {fsFileCreationInfo.RandomFileName} and it is moved to here ({fsFileCreationInfo.AbsoluteDestFileUrl})" :
                        $"File Name \"{fileName}\" exceeds {SKConstant.OnpremFolderNameLimit} characters. So, it is Renamed to \"{fsFileCreationInfo.RandomFileName}\"");
                }
                else if (fsFileCreationInfo.IsFileUrlLimited)
                {
                    // The URL was limited without a rename, so the message points to the
                    // AbsoluteDestFileUrl where the file was placed.
                    logMessage = $"File Url Length Exceeds {urlLimit} Characters, So File Moved to here ({fsFileCreationInfo.AbsoluteDestFileUrl})";
                }
                else if (fsFileCreationInfo.IsFileRenamed && OMigrationConfigPackage.DestinationConnection.SPVersion != SharePointVersion.SPO)
                {
                    logMessage = $"File Imported Successfully\nFile Name \"{fileName}\" exceeds {SKConstant.OnpremFolderNameLimit} characters. So, it is Renamed to \"{fsFileCreationInfo.RandomFileName}\"";
                }

                if (!string.IsNullOrEmpty(logMessage))
                {
                    // Text already in trItem.Details takes precedence over logMessage, so an
                    // earlier message is not overwritten.
                    MigrationHelper.ItemWarningInitializer(trItem,trItem.Details!=null? trItem.Details : logMessage);
                }
                else if (!fsFileCreationInfo.IsFileRenamed)
                {
                    // Reached only when no warning text was composed and the file was not renamed.
                    // Renamed files have already received a warning in the first two branches.
                    MigrationHelper.ItemSuccessInitializer(trItem, "File Imported Successfully");
                }
            }
            catch (Exception ex)
            {
                // Failures here are recorded on trItem as Failed, but unlike MigrateFile they are
                // not written to the logger.
                trItem.Action = MigrateAction.Create;
                trItem.Status = ItemMigrationStatus.Failed;
                trItem.Details = $"While checking URL Limitations following exception occured, {ex.Message}";
            }
            finally
            {
                //Save to log 
                OMigrationConfigPackage.NotifyItemTransferred(trItem, SaveMode.Csv);
            }
        }
    } 
    #endregion
}
