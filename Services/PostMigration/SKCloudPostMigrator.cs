using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>
    /// After a cloud import: each item is looked up at its place in the target library (or folder);
    /// found items get a success row, missing ones an error row.
    /// </summary>
    public class SKCloudPostMigrator : SKMigratorBase, ISKColudPostMigrator
    {
        public SKCloudPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartCloudPostMigration(List<SKCloudItemInfo> items, Resource target, string siteUrl,
            ImportCopyOptionsMessage importOptions, ContentMigrationTemplateMessage template, CloudStorageServices services)
        {
            return Task.Run(() =>
            {
                var config = OMigrationConfigPackage;
                // As the importer places the tree: in the chosen (or opened) folder, else the library's root.
                var list = SKFileSystemToSPImporter.TargetList(config.DestinationConnection, target, siteUrl, out string baseFolder);
                foreach (var item in items ?? new List<SKCloudItemInfo>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    var siteObject = SKCloudToSPImport.IsFolder(item) ? SharePointSiteObject.Folder : SharePointSiteObject.File;
                    string destPath = baseFolder.TrimEnd('/') + item.Url;
                    var row = MigrationHelper.CreateItemDetails(item.Name, siteObject.ToString(), siteObject, config, item.AbsoluteUrl, siteUrl,
                        sourceObjectPath: item.FullUrl, destinationObjectPath: destPath);
                    config.NotifyItemTransferred(row);
                    if (SharePointRequest.ItemAt(list.Web, destPath) != null)
                        MigrationHelper.ItemSuccessInitializer(row);
                    else
                        MigrationHelper.ItemErrorStatusInitializer(row, $"'{destPath}' is not in the target.");
                    config.NotifyItemTransferred(row, SaveMode.Append);
                }
            });
        }
    }
}
