/*
 * Checks groups, term sets and terms after a managed metadata copy, with one report row per
 * object. Each public method builds a lambda that looks up the object in the destination store and
 * returns what is absent. Check runs that lambda under the taxonomy lock and turns the answer into
 * a success or error row. An empty answer means success, so a source object that can't be found on
 * its own side still reports success as long as its destination counterpart exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>
    /// Checks, after a managed metadata copy, that the destination holds each group, set or term of the
    /// source with everything below it (term sets, term paths); a row names what is missing.
    /// </summary>
    public class SKTaxonomyPostMigrator : SKMigratorBase, ISKTaxonomyPostMigrator
    {
        public SKTaxonomyPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartTermGroupPostMigrationCheck(List<SKTermGroup> termGroups, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            var config = OMigrationConfigPackage;
            foreach (var group in termGroups ?? new List<SKTermGroup>())
                Check(group.Name, "Term Group", SharePointSiteObject.TermGroup, () =>
                {
                    // The source group is looked up with its ID and name, and the destination
                    // group with Guid.Empty and the name.
                    var source = SKTaxonomyCopy.FindGroup(SKTaxonomyCopy.SourceStore(config), group.Id, group.Name);
                    var dest = SKTaxonomyCopy.FindGroup(SKTaxonomyCopy.DestinationStore(config), Guid.Empty, group.Name);
                    if (dest == null)
                        return new List<string> { group.Name };
                    return source == null ? new List<string>() : SKTaxonomyCopy.Missing(source.TermSets.Select(s => s.Name), dest.TermSets.Select(s => s.Name));
                });
            return Task.CompletedTask;
        }

        public Task StartTermSetPostMigrationCheck(List<SKTermGroup> termSetGroups, SKTermGroup destinationTermGroup, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            var config = OMigrationConfigPackage;
            // Term sets of all given groups are flattened, and each is sought in the one
            // destinationTermGroup, which is looked up with its ID and name.
            foreach (var set in (termSetGroups ?? new List<SKTermGroup>()).SelectMany(g => g.TermSets ?? new List<SKTermSet>()))
                Check(set.Label, "Term Set", SharePointSiteObject.TermSet, () =>
                {
                    var source = SKTaxonomyCopy.FindSet(SKTaxonomyCopy.SourceStore(config), set);
                    var destGroup = SKTaxonomyCopy.FindGroup(SKTaxonomyCopy.DestinationStore(config), destinationTermGroup?.Id ?? Guid.Empty, destinationTermGroup?.Name);
                    var dest = destGroup == null ? null : SKTaxonomyCopy.FindSet(destGroup.TermSets, Guid.Empty, set.Label);
                    if (dest == null)
                        return new List<string> { set.Label };
                    return source == null ? new List<string>() : SKTaxonomyCopy.Missing(SKTaxonomyCopy.Paths(source.Terms), SKTaxonomyCopy.Paths(dest.Terms));
                });
            return Task.CompletedTask;
        }

        public Task StartTermPostMigrationCheck(List<SKTerm> terms, SKTermSet sourceTermSet, SKTermSet destinationTermSet, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            var config = OMigrationConfigPackage;
            foreach (var term in (terms ?? new List<SKTerm>()).Where(t => t != null))
                Check(term.Label, "Term", SharePointSiteObject.Term, () =>
                {
                    var destSet = SKTaxonomyCopy.FindSet(SKTaxonomyCopy.DestinationStore(config), destinationTermSet);
                    // The term is matched by its label within the destination set; its child terms
                    // are then compared as paths.
                    var dest = destSet == null ? null : SKTaxonomyCopy.FindTerm(destSet.Terms, term.Label);
                    if (dest == null)
                        return new List<string> { term.Label };
                    // The source side uses the local Paths over the in-memory term's children, and
                    // the destination side uses SKTaxonomyCopy.Paths over the store's terms.
                    return SKTaxonomyCopy.Missing(Paths(term.Terms), SKTaxonomyCopy.Paths(dest.Terms));
                });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists every term below the given ones in depth-first order as a semicolon-joined path: a
        /// term A with child B, which has child C, gives "A", "A;B", "A;B;C". A null collection
        /// gives nothing.
        /// </summary>
        private static IEnumerable<string> Paths(IEnumerable<SKTerm> terms, string prefix = null)
        {
            foreach (var term in terms ?? Enumerable.Empty<SKTerm>())
            {
                var path = prefix == null ? term.Label : prefix + ";" + term.Label;
                yield return path;
                foreach (var child in Paths(term.Terms, path))
                    yield return child;
            }
        }

        /// <summary>One report row: the check answers what the destination lacks (nothing: the copy is complete).</summary>
        private void Check(string name, string objectType, SharePointSiteObject siteObject, Func<List<string>> check)
        {
            var config = OMigrationConfigPackage;
            // Cancellation is checked before each row, so a cancelled run stops between objects
            // and sends no partial row.
            config.CancellationToken.ThrowIfCancellationRequested();
            var row = MigrationHelper.CreateItemDetails(name, objectType, siteObject, config, config.SourceConnection?.SiteUrl, config.DestinationConnection?.SiteUrl);
            try
            {
                List<string> missing;
                // The lookup runs while holding the object SKTaxonomyCopy.Lock returns for this
                // configuration, so it does not interleave with other code locking that object.
                lock (SKTaxonomyCopy.Lock(config, true))
                    missing = check();
                if (missing.Count == 0)
                    MigrationHelper.ItemSuccessInitializer(row);
                else
                    MigrationHelper.ItemErrorStatusInitializer(row, $"Missing in the destination term store: {string.Join(", ", missing)}.");
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Any failure but cancellation is logged and becomes an error row carrying the
                // exception's message; cancellation escapes and ends the whole loop.
                config.Logger?.LogException(ex, $"PostMigration: While checking '{name}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            // The row is sent whether the check succeeded, found gaps or threw.
            config.NotifyItemTransferred(row);
        }
    }
}
