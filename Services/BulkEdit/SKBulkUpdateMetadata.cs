using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.BulkEdit
{
    /// <summary>Each chosen item takes the template's values (columns without a value are left alone).</summary>
    public class SKBulkUpdateMetadata : SKBulkEditBase, ISKBulkUpdateMetadata
    {
        public SKBulkUpdateMetadata(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartBulkUpdate(List<string> itemIds, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template)
        {
            var destList = FindList(list, siteUrl);
            var values = Columns(template).Where(c => c.Value != null || c.EnterPriseKeywords?.Count > 0).Select(c => FieldValue(c, c.Value)).ToList();
            if (values.Count == 0 || itemIds == null)
                return;
            using (var itemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>())
                foreach (var itemId in itemIds)
                {
                    MigrationConfig?.CancellationToken.ThrowIfCancellationRequested();
                    await itemMigrator.CreateOrUpdateItem(MigrationConfig?.SourceConnection, destList.SiteUrl, destList, values, int.Parse(itemId));
                    Logger?.LogInfoMessage($"StartBulkUpdate: item {itemId} of '{destList.Title}' updated.");
                }
        }
    }
}
