/*
 * Previews a permission level copy. Each selected level's name is mapped through the configured
 * level mappings, the source name is looked up in the source web, the mapped name in the
 * destination web, and one row is sent. Both webs are fetched once, before the loop. Each row is
 * sent after its try/catch, so a lookup error still yields a failed row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Checks, before a permission level copy, what would happen to each selected level; nothing is written.</summary>
    public class SKPermissionPreMigrator : SKMigratorBase, ISKPermissionPreMigrator
    {
        public SKPermissionPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One report row a level: failed when the source web no longer has it; a warning when the
        /// destination web already has its mapped name (the copy skips it); successful otherwise.
        /// </summary>
        public Task StartPermissionLevelsPreMigrationCheck(List<SKPermission> permissions)
        {
            var config = OMigrationConfigPackage;
            string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
            // The webs are fetched outside the try, so a failure here ends the method before any
            // row is sent.
            var sourceWeb = SharePointRequest.Web(config.SourceConnection, srcUrl);
            var destWeb = SharePointRequest.Web(config.DestinationConnection, destUrl);
            foreach (var permission in permissions ?? new List<SKPermission>())
            {
                // This runs outside the try, so a cancellation ends the loop instead of being
                // caught as a failed row.
                config.CancellationToken.ThrowIfCancellationRequested();
                // The destination name can differ from the source name, and the row records both
                // as its paths.
                string destName = SKSiteObjectMappings.MapPermissionLevel(config.PermisssionLevelMappings, permission);
                var row = MigrationHelper.CreateItemDetails(permission.Name, "Permission Level", SharePointSiteObject.SPPermissions, config, srcUrl, destUrl,
                    sourceObjectPath: permission.Name, destinationObjectPath: destName);
                try
                {
                    // A level missing from the source comes before an existing one in the
                    // destination.
                    if (SKSiteObjectMappings.FindLevel(sourceWeb, permission.Name) == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"Permission level '{permission.Name}' does not exist in the source site.");
                    else if (SKSiteObjectMappings.FindLevel(destWeb, destName) != null)
                        MigrationHelper.ItemWarningInitializer(row, $"Permission level '{destName}' already exists in the destination site.");
                    else
                        MigrationHelper.ItemSuccessInitializer(row);
                }
                catch (Exception ex)
                {
                    // The log prefix names this method, so these entries can be told apart from
                    // those of other checks.
                    config.Logger?.LogException(ex, $"StartPermissionLevelsPreMigrationCheck: While checking '{permission.Name}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                config.NotifyItemTransferred(row);
            }
            // The loop runs on the caller's thread, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
