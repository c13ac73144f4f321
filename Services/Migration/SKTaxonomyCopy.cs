using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// What the managed metadata copy, its checks and its export share: finding the run's source and
    /// destination term stores, a group, set or term in them (by id, else by name), and copying a term
    /// tree under a set or term. Callers take the store's server lock.
    /// </summary>
    internal static class SKTaxonomyCopy
    {
        /// <summary>The term store of the run's source connection's server.</summary>
        public static SPTermStore SourceStore(MigrationConfigPackage config) =>
            SharePointServer.At(config.SourceConnection?.SiteUrl ?? config.CurrentSourceWeb?.SiteUrl).TermStore;

        /// <summary>The term store of the run's destination connection's server.</summary>
        public static SPTermStore DestinationStore(MigrationConfigPackage config) =>
            SharePointServer.At(config.DestinationConnection?.SiteUrl ?? config.CurrentDestinationWeb?.SiteUrl).TermStore;

        public static object Lock(MigrationConfigPackage config, bool destination) =>
            SharePointServer.At(destination ? config.DestinationConnection?.SiteUrl ?? config.CurrentDestinationWeb?.SiteUrl
                                            : config.SourceConnection?.SiteUrl ?? config.CurrentSourceWeb?.SiteUrl).SyncRoot;

        public static SPTermGroup FindGroup(SPTermStore store, Guid id, string name) =>
            store.Groups.FirstOrDefault(g => id != Guid.Empty && g.Id == id) ?? store.Groups.FirstOrDefault(g => Same(g.Name, name));

        public static SPTermSet FindSet(IEnumerable<SPTermSet> sets, Guid id, string name) =>
            sets.FirstOrDefault(s => id != Guid.Empty && s.Id == id) ?? sets.FirstOrDefault(s => Same(s.Name, name));

        /// <summary>A term set anywhere in the store, by id, else by name.</summary>
        public static SPTermSet FindSet(SPTermStore store, SKTermSet set) =>
            set == null ? null : FindSet(store.Groups.SelectMany(g => g.TermSets), set.Id, set.Label);

        public static SPTerm FindTerm(IEnumerable<SPTerm> terms, string name) => terms.FirstOrDefault(t => Same(t.Name, name));

        /// <summary>The group of the destination store named as the source's, made when missing; created tells which.</summary>
        public static SPTermGroup EnsureGroup(SPTermStore store, string name, string description, out bool created)
        {
            var group = FindGroup(store, Guid.Empty, name);
            created = group == null;
            group = group ?? store.AddGroup(name, description);
            group.Description = description ?? group.Description;
            return group;
        }

        /// <summary>Copies the set (its settings and term tree) into the group, merging into a set of the same name; created tells which.</summary>
        public static SPTermSet CopySet(SPTermSet source, SPTermGroup destination, out bool created)
        {
            var set = FindSet(destination.TermSets, Guid.Empty, source.Name);
            created = set == null;
            set = set ?? destination.AddTermSet(source.Name, source.Description);
            set.Description = source.Description;
            set.Contact = source.Contact;
            set.IsAvailableForTagging = source.IsAvailableForTagging;
            set.IsOpenForTermCreation = source.IsOpenForTermCreation;
            set.CustomSortOrder = source.CustomSortOrder;
            foreach (var holder in source.Stakeholders.Where(h => !set.Stakeholders.Contains(h)))
                set.Stakeholders.Add(holder);
            foreach (var property in source.CustomProperties)
                set.CustomProperties[property.Key] = property.Value;
            foreach (var term in source.Terms)
                CopyTerm(term.Name, term.Description, term.Terms.Select(ToModel), set.Terms, set.AddTerm, out _);
            return set;
        }

        /// <summary>
        /// Adds the term (and its children) under the siblings, merging into a term of the same name;
        /// returns whether it was new.
        /// </summary>
        public static SPTerm CopyTerm(string name, string description, IEnumerable<SKTerm> children, List<SPTerm> siblings,
            Func<string, string, SPTerm> add, out bool created)
        {
            var term = FindTerm(siblings, name);
            created = term == null;
            term = term ?? add(name, description);
            term.Description = description ?? term.Description;
            foreach (var child in children ?? Enumerable.Empty<SKTerm>())
                if (child != null)
                    CopyTerm(child.Label, child.Description, child.Terms, term.Terms, term.AddTerm, out _);
            return term;
        }

        public static SKTerm ToModel(SPTerm term) => new SKTerm
        {
            Id = term.Id,
            Label = term.Name,
            Description = term.Description,
            TermSet = term.TermSet?.Name,
            Terms = new System.Collections.Concurrent.ConcurrentBag<SKTerm>(term.Terms.Select(ToModel))
        };

        /// <summary>The names the source holds and the destination lacks (the destination's names compared without case).</summary>
        public static List<string> Missing(IEnumerable<string> source, IEnumerable<string> destination)
        {
            var present = new HashSet<string>(destination, StringComparer.OrdinalIgnoreCase);
            return source.Where(n => !present.Contains(n)).ToList();
        }

        /// <summary>Every term of the tree as its path of names joined by ';'.</summary>
        public static IEnumerable<string> Paths(IEnumerable<SPTerm> terms, string prefix = null)
        {
            foreach (var term in terms)
            {
                var path = prefix == null ? term.Name : prefix + ";" + term.Name;
                yield return path;
                foreach (var child in Paths(term.Terms, path))
                    yield return child;
            }
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
