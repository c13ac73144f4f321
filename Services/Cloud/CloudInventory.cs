using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>
    /// The inventory of a cloud source: one row per file and folder read (its path, size, and for a
    /// folder the number of its items), queued on the run's report (MigrationConfigPackage.InventoryItems).
    /// </summary>
    public class CloudInventory : SKMigratorBase
    {
        public CloudInventory(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>The signed-in service the items were read through.</summary>
        public CloudStorageServices CloudStorageServices { get; set; }

        public Task StartPrepareCloudInventoryData(List<SKCloudItemInfo> items, ImportCopyOptionsMessage importOptions)
        {
            return Task.Run(() =>
            {
                var config = OMigrationConfigPackage;
                foreach (var item in items ?? new List<SKCloudItemInfo>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    bool folder = SKCloudToSPImport.IsFolder(item);
                    var siteObject = folder ? SharePointSiteObject.Folder : SharePointSiteObject.File;
                    var row = MigrationHelper.CreateItemDetails(item.Name, item.Type.ToString(), siteObject, config, item.AbsoluteUrl, item.Url,
                        sourceObjectPath: item.FullUrl, destinationObjectPath: item.Url);
                    row.Size = item.Size;
                    row.Details = folder ? $"{item.ItemsCount} items" : $"Modified {item.Modified}";
                    MigrationHelper.ItemSuccessInitializer(row, row.Details);
                    config.NotifyItemTransferred(row);
                }
            });
        }
    }
}
