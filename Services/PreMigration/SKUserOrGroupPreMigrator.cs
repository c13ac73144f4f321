/*
 * Builds a dry-run report for selected users or groups: both entry points run the same Check loop,
 * and the flag they pass only switches between user and group lookup. Check maps each entry's
 * login through the configured people-or-group mappings, builds one report row, classifies it
 * against the source and destination servers, and hands it to NotifyItemTransferred before moving
 * to the next entry. Cancellation is checked once per entry and escapes the loop. Any other
 * exception is logged and marks only that entry's row as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Checks, before a user or group copy, what would happen to each selected user or group; nothing is written.</summary>
    public class SKUserOrGroupPreMigrator : SKMigratorBase, ISKUserOrGroupPreMigrator
    {
        public SKUserOrGroupPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// Runs synchronously: the whole check has finished before the already-completed task is
        /// returned, so awaiting it adds no concurrency.
        /// </summary>
        public Task StartPreMigrationForUsers(List<SKPeopleOrGroupInfo> users)
        {
            Check(users, false);
            return Task.CompletedTask;
        }

        public Task StartPreMigrationForGroups(List<SKPeopleOrGroupInfo> groups)
        {
            // Group mode also gathers the group's members and owner, so a group row can turn into
            // a warning about accounts still to be added.
            Check(groups, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// One report row each: failed when the source no longer holds it; a warning when the
        /// destination already holds its mapped account (the copy skips or updates it), or when a
        /// group's members or owner will be added to the destination as new accounts; successful
        /// (ready to copy) otherwise.
        /// </summary>
        private void Check(List<SKPeopleOrGroupInfo> rows, bool groups)
        {
            var config = OMigrationConfigPackage;
            // Both sites are resolved once and reused for every row, so all entries are checked
            // against the same source and destination.
            string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
            var srcServer = SharePointServer.At(srcUrl);
            var destServer = SharePointServer.At(destUrl);
            var siteObject = groups ? SharePointSiteObject.SPGroups : SharePointSiteObject.SPUsers;
            // A null list is treated as empty, so no rows are built and nothing is notified.
            foreach (var entry in rows ?? new List<SKPeopleOrGroupInfo>())
            {
                // The catch below excludes OperationCanceledException, so cancelling stops the
                // whole loop instead of marking a single row failed.
                config.CancellationToken.ThrowIfCancellationRequested();
                // The destination checks look up this mapped name rather than the source login, so
                // a mapping that renames an account is honoured.
                string destName = SKSiteObjectMappings.MapPrincipal(config.PeopleOrGroupMappings, entry.LoginName, entry.Name);
                var row = MigrationHelper.CreateItemDetails(entry.Name, groups ? "Group" : "User", siteObject, config, srcUrl, destUrl,
                    sourceObjectPath: entry.LoginName, destinationObjectPath: destName);
                try
                {
                    var source = SKSiteObjectMappings.FindSource(srcServer, entry, groups);
                    if (source == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"'{entry.LoginName ?? entry.Name}' does not exist in the source site.");
                    else if (destServer.ResolvePrincipal(destName, groups) != null)
                        MigrationHelper.ItemWarningInitializer(row, $"'{destName}' already exists in the destination site.");
                    else
                    {
                        List<string> newAccounts;
                        // The source server's SyncRoot is held only while the members and owner
                        // are enumerated. A null owner, or a group that owns itself, adds nothing,
                        // and a user entry yields no accounts, so it always ends as ready.
                        // Example: members a and b with owner o give three mapped names.
                        lock (srcServer.SyncRoot)
                            newAccounts = (groups ? source.Members.Concat(source.Owner == null || source.Owner == source ? new SPPrincipal[0] : new[] { source.Owner }) : new SPPrincipal[0])
                                .Select(m => SKSiteObjectMappings.MapPrincipal(config.PeopleOrGroupMappings, m.LoginName, m.Title))
                                .ToList();
                        // A name counts as present when the destination resolves it as either a
                        // user or a group. Distinct drops repeats, such as an owner who is also a
                        // member. Example: names a, b, a where only b resolves gives missing =
                        // [a].
                        var missing = newAccounts.Where(n => destServer.ResolvePrincipal(n, false) == null && destServer.ResolvePrincipal(n, true) == null).Distinct().ToList();
                        if (missing.Count > 0)
                            MigrationHelper.ItemWarningInitializer(row, $"These members will be added to the destination site: {string.Join(", ", missing)}");
                        else
                            MigrationHelper.ItemSuccessInitializer(row);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // The logger may be absent; the row is still marked as an error either way.
                    config.Logger?.LogException(ex, $"PreMigration: While checking '{entry.Name}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                // Every outcome reaches this line except cancellation, which propagates out of the
                // try and leaves the current row unreported.
                config.NotifyItemTransferred(row);
            }
        }
    }
}
