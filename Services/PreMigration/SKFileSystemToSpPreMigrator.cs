/*
 * Previews a file system import in a background task, without writing. For each local item it
 * first sends the item's inventory row and then a check row, so each item gives two notifications
 * in that order. Paths and path problems come from SKFileSystemInventory.CheckPath with the base
 * folder the importer uses. A folder is checked by looking up its path; a file is checked through
 * the shared helper's CanMigrateFileToSP, awaited one at a time. The target list is resolved and
 * turned into a model once, and its id is stamped on every check row.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>
    /// Tells, item by item, what importing the local tree into a library would do: each item is
    /// placed as the importer places it; a name SharePoint refuses or a path past the URL limit is an
    /// error, an item already there a warning (merged, replaced or skipped), anything else ready.
    /// Each item also gets its inventory row.
    /// </summary>
    public class SKFileSystemToSpPreMigrator : SKMigratorBase, ISKFileSystemToSpPreMigrator
    {
        public SKFileSystemToSpPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task FSToSPPreMigrationCheck(List<SKFileSystemTree> fileSystemTree, Resource destination, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template)
        {
            // No exception is caught inside, so an exception from a lookup or from the helper ends
            // the task and leaves the remaining items without rows.
            return Task.Run(async () =>
            {
                var config = OMigrationConfigPackage;
                var list = SKFileSystemToSPImporter.TargetList(config.DestinationConnection, destination, siteUrl, out string baseFolder);
                var destList = SharePointRequest.ToModel(list);
                using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
                {
                    foreach (var item in fileSystemTree ?? new List<SKFileSystemTree>())
                    {
                        config.CancellationToken.ThrowIfCancellationRequested();
                        // The inventory row goes out before any check, so an item whose path is
                        // rejected still appears in the inventory.
                        config.NotifyItemTransferred(SKFileSystemInventory.ToInventoryItem(item, helper, importOptions));

                        bool isFolder = SKFileSystemToSPImporter.IsFolder(item);
                        var kind = isFolder ? SharePointSiteObject.Folder : SharePointSiteObject.File;
                        var row = MigrationHelper.CreateItemDetails(item.SourceItemTitle ?? item.Name, kind.ToString(), kind, config, item.FullUrl, siteUrl,
                            destinationObjectId: destList.Id, sourceObjectPath: item.FullUrl, sourceItemId: item.ID);
                        row.Action = MigrateAction.Read;
                        // Folders report size 0, and files carry their local size.
                        row.Size = isFolder ? 0 : item.Size;
                        // A non-null problem comes before every existence check; destPath is
                        // recorded on the row in either case.
                        string problem = SKFileSystemInventory.CheckPath(item, helper, importOptions, baseFolder, out string destPath);
                        row.DestinationPath = destPath;
                        if (problem != null)
                            MigrationHelper.ItemErrorStatusInitializer(row, problem);
                        else if (isFolder)
                        {
                            // An existing folder is only a warning, because the import merges into
                            // it.
                            if (SharePointRequest.ItemAt(list.Web, destPath) != null)
                                MigrationHelper.ItemWarningInitializer(row, "The folder exists in the destination; its content will be merged.");
                            else
                                MigrationHelper.ItemSuccessInitializer(row, "Ready to import.");
                        }
                        else
                        {
                            // The full URL is the destination site URL followed by the path; if
                            // SiteUrl or the connection is null, the concatenation treats it as
                            // empty and gives the path alone.
                            var check = await helper.CanMigrateFileToSP(item, destPath, config.DestinationConnection?.SiteUrl + destPath, destList, template);
                            // An exception the helper reports is an error. Otherwise an existing
                            // file is a warning whose wording follows CanMigrateItem: true means
                            // replace, false means skip.
                            if (check.IsException)
                                MigrationHelper.ItemErrorStatusInitializer(row, check.ExceptionMessage);
                            else if (check.IsFileExistsInTarget)
                                MigrationHelper.ItemWarningInitializer(row, check.CanMigrateItem ? "The file exists in the destination and will be replaced."
                                    : "The file exists in the destination and will be skipped.");
                            else
                                MigrationHelper.ItemSuccessInitializer(row, "Ready to import.");
                        }
                        // Each item sends its check row after its inventory row.
                        config.NotifyItemTransferred(row);
                    }
                }
            });
        }
    }
}
