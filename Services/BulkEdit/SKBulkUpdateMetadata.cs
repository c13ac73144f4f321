/*
 * Applies one fixed set of template values to each chosen list item and records every edit in the
 * migration report. The field values are built once, then each item id is parsed and sent through
 * the list item migrator on the source connection. Each item's report row is sent when it starts
 * and appended again with its outcome. A failure on one item only marks its row as an error. A
 * cancellation or any failure outside the per-item handling reports the run as failed and is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.BulkEdit
{
    /// <summary>Each chosen item takes the template's values (columns without a value are left alone); each gets a report row.</summary>
    public class SKBulkUpdateMetadata : SKBulkEditBase, ISKBulkUpdateMetadata
    {
        public SKBulkUpdateMetadata(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task StartBulkUpdate(List<string> itemIds, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template)
        {
            try
            {
                var destList = FindList(list, siteUrl);
                // Only columns with a value or keywords are written, so template fields left blank
                // leave the items' current values untouched.
                var values = Columns(template).Where(c => c.Value != null || c.EnterPriseKeywords?.Count > 0).Select(c => FieldValue(c, c.Value)).ToList();
                // If there is nothing to write or no item list, the call ends without report rows
                // or a run failure notice.
                if (values.Count == 0 || itemIds == null)
                    return;
                var config = MigrationConfig;
                var helper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>();
                using (var itemMigrator = MigrationBaseFactory.GetInstance<ISKListItemMigrator>())
                    foreach (var itemId in itemIds)
                    {
                        // A cancellation seen here falls outside the item's try block, so no row
                        // is made for that item and control goes straight to the outer handler.
                        config?.CancellationToken.ThrowIfCancellationRequested();
                        // Each item's edit is a report row: first as it starts, then its outcome (Append).
                        var row = helper.CreateItemDetails(itemId, "List Item", SharePointSiteObject.ListItem, config, destList.SiteUrl, destList.SiteUrl,
                            sourceObjectId: destList.Id, destinationObjectId: destList.Id, sourceItemId: itemId);
                        config?.NotifyItemTransferred(row);
                        try
                        {
                            // int.Parse throws on a non-numeric id such as "x1". The general catch
                            // turns that into an error row, and the next item still runs.
                            await itemMigrator.CreateOrUpdateItem(config?.SourceConnection, destList.SiteUrl, destList, values, int.Parse(itemId));
                            row.Action = MigrateAction.UPDATE;
                            helper.ItemSuccessInitializer(row);
                            Logger?.LogInfoMessage($"StartBulkUpdate: item {itemId} of '{destList.Title}' updated.");
                        }
                        catch (OperationCanceledException)
                        {
                            helper.ItemAbortStatusInitializer(row);
                            throw;
                        }
                        catch (Exception itemEx)
                        {
                            Logger?.LogException(itemEx, $"StartBulkUpdate: item {itemId} of '{destList.Title}' was not updated: ");
                            helper.ItemErrorStatusInitializer(row, itemEx.GetExceptionMessage());
                        }
                        finally
                        {
                            // This runs on success, error and cancellation alike, so the outcome
                            // row is appended before a cancellation propagates.
                            config?.NotifyItemTransferred(row, SaveMode.Append);
                        }
                    }
            }
            catch (Exception ex)
            {
                Migration.SKMigratorBase.NotifyRunFailed(MigrationConfig, "Bulk edit", ex);
                throw;
            }
        }
    }
}
