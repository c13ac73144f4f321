/*
 * Previews managed metadata copies at three levels, groups, sets and terms, sending one report row
 * for each entry through a shared Check routine. Each public method passes Check a closure that
 * looks the entry up through SKTaxonomyCopy and answers with an error text, an empty string when
 * the destination already has a match, or null when it is ready. The stores are fetched inside
 * each closure, so every lookup runs under the lock that Check takes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>
    /// Checks, before a managed metadata copy, each group, set or term: failed when the source no longer
    /// holds it or the destination set/group it goes to is missing; a warning when the destination already
    /// has one of its name (it is merged, or skipped under the Skip rule); ready otherwise. Nothing is written.
    /// </summary>
    public class SKTaxonomyPreMigrator : SKMigratorBase, ISKTaxonomyPreMigrator
    {
        public SKTaxonomyPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartTermGroupPreMigrationCheck(List<SKTermGroup> termGroups, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            var config = OMigrationConfigPackage;
            // The source lookup passes the group's id and name, while the destination lookup
            // passes only the name, with Guid.Empty.
            foreach (var group in termGroups ?? new List<SKTermGroup>())
                Check(group.Name, "Term Group", SharePointSiteObject.TermGroup, () =>
                    SKTaxonomyCopy.FindGroup(SKTaxonomyCopy.SourceStore(config), group.Id, group.Name) == null ? $"Term group '{group.Name}' does not exist in the source term store."
                    : SKTaxonomyCopy.FindGroup(SKTaxonomyCopy.DestinationStore(config), Guid.Empty, group.Name) != null ? "" : null);
            return Task.CompletedTask;
        }

        public Task StartTermSetPreMigrationCheck(List<SKTermGroup> termSetGroups, SKTermGroup destinationTermGroup, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            var config = OMigrationConfigPackage;
            // Sets are gathered from every group given, and a group whose TermSets is null adds
            // none; every set is checked against the single destinationTermGroup.
            foreach (var set in (termSetGroups ?? new List<SKTermGroup>()).SelectMany(g => g.TermSets ?? new List<SKTermSet>()))
                Check(set.Label, "Term Set", SharePointSiteObject.TermSet, () =>
                {
                    if (SKTaxonomyCopy.FindSet(SKTaxonomyCopy.SourceStore(config), set) == null)
                        return $"Term set '{set.Label}' does not exist in the source term store.";
                    // The destination group is looked up again for each set; a null
                    // destinationTermGroup passes Guid.Empty and a null name, and a null result
                    // fails the row.
                    var destGroup = SKTaxonomyCopy.FindGroup(SKTaxonomyCopy.DestinationStore(config), destinationTermGroup?.Id ?? Guid.Empty, destinationTermGroup?.Name);
                    if (destGroup == null)
                        return $"Term group '{destinationTermGroup?.Name}' does not exist in the destination term store.";
                    // The existence test passes Guid.Empty with the set's label.
                    return SKTaxonomyCopy.FindSet(destGroup.TermSets, Guid.Empty, set.Label) != null ? "" : null;
                });
            return Task.CompletedTask;
        }

        public Task StartTermPreMigrationCheck(ConcurrentBag<SKTerm> terms, SKTermSet sourceTermSet, SKTermSet destinationTermSet, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            var config = OMigrationConfigPackage;
            // A ConcurrentBag enumerates a snapshot in no fixed order, so rows need not follow the
            // order in which terms were added.
            foreach (var term in terms ?? new ConcurrentBag<SKTerm>())
                Check(term?.Label, "Term", SharePointSiteObject.Term, () =>
                {
                    // A null entry still gets a row, with a null name, that fails with this text.
                    if (term == null)
                        return "Only terms can be copied into a term set.";
                    // For terms only the destination is looked up: the destination set, then a
                    // term with the same label.
                    var destSet = SKTaxonomyCopy.FindSet(SKTaxonomyCopy.DestinationStore(config), destinationTermSet);
                    if (destSet == null)
                        return $"Term set '{destinationTermSet?.Label}' does not exist in the destination term store.";
                    return SKTaxonomyCopy.FindTerm(destSet.Terms, term.Label) != null ? "" : null;
                });
            return Task.CompletedTask;
        }

        /// <summary>One report row: the check answers an error text, "" (exists in the destination: a warning) or null (ready).</summary>
        private void Check(string name, string objectType, SharePointSiteObject siteObject, Func<string> check)
        {
            var config = OMigrationConfigPackage;
            // This is checked for each entry before its row exists, so a cancellation ends the
            // calling loop with no row for that entry.
            config.CancellationToken.ThrowIfCancellationRequested();
            // Both URLs come from the connections and are null when a connection is null.
            var row = MigrationHelper.CreateItemDetails(name, objectType, siteObject, config, config.SourceConnection?.SiteUrl, config.DestinationConnection?.SiteUrl);
            try
            {
                string result;
                // The lock object comes from SKTaxonomyCopy.Lock, and the whole closure, store
                // fetches included, runs while it is held.
                lock (SKTaxonomyCopy.Lock(config, true))
                    result = check();
                // Example: a result of "" for group Finance gives the warning "'Finance' already
                // exists in the destination term store.", while a non-empty result becomes the
                // error text as it stands.
                if (result == null)
                    MigrationHelper.ItemSuccessInitializer(row);
                else if (result.Length == 0)
                    MigrationHelper.ItemWarningInitializer(row, $"'{name}' already exists in the destination term store.");
                else
                    MigrationHelper.ItemErrorStatusInitializer(row, result);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Failures are logged with the entry's name and also reported on its row.
                config.Logger?.LogException(ex, $"PreMigration: While checking '{name}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            // This is sent after the catch, so every entry that gets past the cancellation check
            // yields one row.
            config.NotifyItemTransferred(row);
        }
    }
}
