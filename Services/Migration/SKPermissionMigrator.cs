/*
 * Gives destination items the permissions of their source items, and copies permission level
 * definitions from the run's source web to its destination web. MigrateItemPermission sets one
 * item's role assignments from a list of principals and level names. StartMigratePermissions
 * writes one report row per level: it announces the row before the work and appends its final
 * state after. Only cancellation ends that loop early. Both methods return an already completed
 * task, since all their work is done before they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Gives destination items the permissions their source items had.</summary>
    public class SKPermissionMigrator : SharePointServiceBase, ISKPermissionMigrator
    {
        public SKPermissionMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// The item (by id, else at destItemUrl) stops inheriting and each principal, found by its
        /// login name, email or name (and added when unknown), gets its permission levels. A level
        /// the destination web does not have is logged and left out.
        /// </summary>
        public Task MigrateItemPermission(SKListOrLibrary destList, List<PermissionInfo> permissions, int itemId, string itemName,
            string sourceItemUrl, string destItemUrl, bool keepInheritedAssignments)
        {
            var web = Web(null, destList.SiteUrl);
            // An id above zero is looked up first. When the id is zero or less, or that lookup
            // gives null, the item is looked up at destItemUrl, and the call throws only when both
            // fail.
            var item = (itemId > 0 ? SharePointRequest.List(web, destList).GetItemById(itemId) : null) ?? SharePointRequest.ItemAt(web, destItemUrl)
                       ?? throw new InvalidOperationException($"Item '{itemName}' ({itemId}) does not exist in '{destList.Title}'.");
            if (keepInheritedAssignments)
            {
                lock (web.Server.SyncRoot)
                    item.HasUniqueRoleAssignments = true;
            }
            else
                item.BreakRoleInheritance();

            foreach (var permission in permissions ?? new List<PermissionInfo>())
            {
                bool isGroup = permission.PrincipalType == PrincipalType.Group;
                // The first of login name, email and name that is neither null nor empty
                // identifies the principal. A permission with all three empty is passed over with
                // no log entry.
                string name = new[] { permission.LoginName, permission.Email, permission.Name }.FirstOrDefault(n => !string.IsNullOrEmpty(n));
                if (name == null)
                    continue;
                var principal = web.Server.EnsurePrincipal(name, isGroup);
                // PermissionLevels may hold several names split by commas or semicolons; for
                // example "Read; Edit" gives "Read" and "Edit", and a null value gives none.
                foreach (var level in (permission.PermissionLevels ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
                {
                    // Only InvalidOperationException is caught per level, so the remaining levels
                    // and principals are still assigned; any other exception ends the call.
                    try
                    {
                        item.AddRoleAssignment(principal, level);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logger?.LogException(ex, $"MigrateItemPermission: '{itemName}' could not give '{name}' the level '{level}': ");
                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each permission level still in the source web is added to the run's destination web
        /// under its mapped name; a level the destination already has is skipped.
        /// </summary>
        public Task StartMigratePermissions(List<SKPermission> permissions)
        {
            // The outer catch gets setup failures and cancellations rethrown from a row.
            // NotifyRunFailed shows nothing for a cancellation, and the exception is rethrown
            // either way.
            try
            {
                var config = MigrationConfig;
                string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
                var sourceWeb = Web(config.SourceConnection, srcUrl);
                var destWeb = Web(null, destUrl);
                var migrationHelper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>();
                foreach (var permission in permissions ?? new List<SKPermission>())
                {
                    // Cancellation is checked before the row is created, so a level reached after
                    // cancelling gets no row.
                    config.CancellationToken.ThrowIfCancellationRequested();
                    string destName = SKSiteObjectMappings.MapPermissionLevel(config.PermisssionLevelMappings, permission);
                    var row = migrationHelper.CreateItemDetails(permission.Name, "Permission Level", SharePointSiteObject.SPPermissions, config, srcUrl, destUrl,
                        sourceObjectPath: permission.Name, destinationObjectPath: destName);
                    config.NotifyItemTransferred(row);
                    try
                    {
                        // The level must still exist in the source under its source name. The
                        // destination check below uses the mapped name, matched trimmed and in any
                        // case.
                        if (SKSiteObjectMappings.FindLevel(sourceWeb, permission.Name) == null)
                            throw new InvalidOperationException($"Permission level '{permission.Name}' does not exist in the source site.");
                        if (SKSiteObjectMappings.FindLevel(destWeb, destName) != null)
                        {
                            // The finally block still runs on this continue, so skipped rows are
                            // appended with their final state too.
                            migrationHelper.ItemSkipInitializer(destName, SharePointSiteObject.SPPermissions, config.CurrentDestinationWeb.SiteName, row);
                            continue;
                        }
                        lock (destWeb.Server.SyncRoot)
                            destWeb.RoleDefinitions.Add(destName);
                        row.Action = MigrateAction.ADD;
                        migrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled row is marked aborted and the loop ends. Other errors are
                        // logged on the row, and the next level is still copied.
                        migrationHelper.ItemAbortStatusInitializer(row);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogException(ex, $"StartMigratePermissions: While copying the permission level '{permission.Name}', following exception occurred: ");
                        migrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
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
                SKMigratorBase.NotifyRunFailed(MigrationConfig, "Copying permission levels", ex);
                throw;
            }
        }
    }
}
