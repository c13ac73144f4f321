/*
 * Copies the site columns the explorer rows name from the run's source web to its destination web,
 * using SKSchemaCopy both to find each column and to write it. Each column gets one report row,
 * announced before the copy and appended with its final state after. An error fails only its own
 * row. A cancellation marks the row aborted and ends the call through the outer catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Copies site columns from the run's source web to its destination web.</summary>
    public class SKSiteColumnMigrator : SKMigratorBase, ISKSiteColumnMigrator
    {
        public SKSiteColumnMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Each column still in the source web is created in the destination web with the source's
        /// type, title, group, schema and required flag. A column the destination already holds (same
        /// internal name) is skipped under the Skip rule, or else takes the source's title, group,
        /// description and required flag.
        /// </summary>
        public Task StartMigrateSiteColumns(List<SKField> fields)
        {
            // Failures while opening the two webs reach the outer catch, together with
            // cancellations rethrown from a row. NotifyRunFailed shows nothing for a cancellation,
            // and both are rethrown.
            try
            {
                var config = OMigrationConfigPackage;
                string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
                var srcWeb = SharePointServer.At(srcUrl).GetWeb(srcUrl);
                var destWeb = SharePointServer.At(destUrl).GetWeb(destUrl);
                foreach (var field in fields ?? new List<SKField>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    // The row's name falls back from display name to title to internal name. The
                    // internal name serves as both the source and the destination path.
                    var row = MigrationHelper.CreateItemDetails(field.DisplayName ?? field.Title ?? field.InternalName, "Site Column", SharePointSiteObject.SiteColums,
                        config, srcUrl, destUrl, sourceObjectId: field.Id, sourceObjectPath: field.InternalName, destinationObjectPath: field.InternalName);
                    config.NotifyItemTransferred(row);
                    try
                    {
                        // A column is matched by internal name in any case, else by id when the
                        // row's id is not empty.
                        var source = SKSchemaCopy.FindField(srcWeb, field)
                                     ?? throw new InvalidOperationException($"Site column '{field.InternalName}' does not exist in the source web.");
                        var existing = SKSchemaCopy.FindField(destWeb, field);
                        // Without a template, or under any rule other than Skip, a column found in
                        // the destination is reported as UPDATE and copied over.
                        if (existing != null && config.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip)
                        {
                            MigrationHelper.ItemSkipInitializer(field.InternalName, SharePointSiteObject.SiteColums, config.CurrentDestinationWeb.SiteName, row);
                            // The finally block still runs on this continue, so skipped rows are
                            // appended with their final state.
                            continue;
                        }
                        row.Action = existing == null ? MigrateAction.ADD : MigrateAction.UPDATE;
                        SKSchemaCopy.CopyField(source, destWeb);
                        MigrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation marks only the current row aborted; columns not yet reached
                        // get no row.
                        MigrationHelper.ItemAbortStatusInitializer(row);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        config.Logger?.LogException(ex, $"StartMigrateSiteColumns: While copying the site column '{field.InternalName}', following exception occurred: ");
                        MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                    }
                    finally
                    {
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying site columns", ex);
                throw;
            }
        }
    }
}
