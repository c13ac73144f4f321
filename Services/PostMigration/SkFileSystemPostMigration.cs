/*
 * Verifies a file system import in a background task: each local tree item is read back at the
 * path the importer computes, and one row is sent for each item, in tree order. The target list
 * and base folder are resolved once. Each destination path comes from
 * SKFileSystemToSPImporter.DestinationPath with the same options, so the check looks where the
 * import wrote. A single helper from the factory serves the whole loop and is disposed when the
 * loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>
    /// After a file system import: each item is looked up where the importer placed it in the target
    /// library (or folder); a missing item is an error, a file whose bytes differ from the local
    /// file's a warning, and so is one whose columns do not hold its mapped properties when the
    /// Office/PDF check is asked for; anything else a success.
    /// </summary>
    public class SkFileSystemPostMigration : SKMigratorBase, ISkFileSystemPostMigration
    {
        public SkFileSystemPostMigration(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartFileSystemPostMigration(List<SKFileSystemTree> fileSystemTree, Resource destination, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template)
        {
            // The returned task covers the whole check; an exception outside the per-item catch,
            // such as one from TargetList or a cancellation, ends that task with the exception.
            return Task.Run(() =>
            {
                var config = OMigrationConfigPackage;
                // TargetList also gives baseFolder, which every DestinationPath call below builds
                // on.
                var list = SKFileSystemToSPImporter.TargetList(config.DestinationConnection, destination, siteUrl, out string baseFolder);
                using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
                {
                    foreach (var item in fileSystemTree ?? new List<SKFileSystemTree>())
                    {
                        config.CancellationToken.ThrowIfCancellationRequested();
                        // Folders are passed over by the size and property checks below.
                        bool isFolder = SKFileSystemToSPImporter.IsFolder(item);
                        var kind = isFolder ? SharePointSiteObject.Folder : SharePointSiteObject.File;
                        var row = MigrationHelper.CreateItemDetails(item.SourceItemTitle ?? item.Name, kind.ToString(), kind, config, item.FullUrl, siteUrl,
                            sourceObjectPath: item.FullUrl, sourceItemId: item.ID);
                        row.Action = MigrateAction.Read;
                        try
                        {
                            // Only InvalidOperationException is caught below; any other exception
                            // from here on ends the whole task without sending this row.
                            string destPath = SKFileSystemToSPImporter.DestinationPath(helper, item, baseFolder, importOptions);
                            row.DestinationPath = destPath;
                            var found = SharePointRequest.ItemAt(list.Web, destPath);
                            // This is null when the item, its file or its content is absent, as
                            // for a folder, and then the size test is passed over.
                            long? targetBytes = found?.File?.Content?.LongLength;
                            // With the Office/PDF option the mapped properties are checked against the target's columns.
                            var differs = found != null && !isFolder && importOptions?.CanExtractOfficeProperties == true
                                ? SharePointRequest.ServerValues(list, SKFileSystemToSPImporter.MappedValues(item, false, template, importOptions))
                                    .FirstOrDefault(v => !(found.Values.TryGetValue(v.Key, out string value) && value == v.Value))
                                : default;
                            // The order of the tests sets the priority: missing comes before a
                            // size mismatch, and a size mismatch before a property mismatch.
                            // differs is the default pair, with Key null, when no value disagrees
                            // or the check was not run. Example: a local file of 2048 bytes found
                            // with 2000 bytes gives a warning naming both sizes, even if a
                            // property also differs.
                            if (found == null)
                                MigrationHelper.ItemErrorStatusInitializer(row, $"'{destPath}' is not in the target.");
                            else if (!isFolder && targetBytes.HasValue && targetBytes.Value != (long)item.Size)
                                MigrationHelper.ItemWarningInitializer(row, $"The target file holds {targetBytes.Value} bytes, the local file {(long)item.Size}.");
                            else if (differs.Key != null)
                                MigrationHelper.ItemWarningInitializer(row, $"The target's '{differs.Key}' does not hold the local property value '{differs.Value}'.");
                            else
                                MigrationHelper.ItemSuccessInitializer(row);
                        }
                        catch (InvalidOperationException ex)
                        {
                            // Only the message is kept on the row; nothing is logged for these
                            // errors.
                            MigrationHelper.ItemErrorStatusInitializer(row, ex.Message);
                        }
                        // This is sent after the catch, so every item that reaches the try gets
                        // its row.
                        config.NotifyItemTransferred(row);
                    }
                }
            });
        }
    }
}
