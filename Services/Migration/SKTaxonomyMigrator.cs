/*
 * Copies managed metadata between the run's source and destination term stores, and writes or
 * reads it as a spreadsheet. Each entry point resolves the stores from the run's configuration and
 * sends every group, set, term or sheet row through Copy. Copy reports a started row, runs the
 * copy delegate and appends the outcome, and the delegates use SKTaxonomyCopy for lookups and
 * merges. Source reads happen under the source server's lock and destination writes under the
 * destination's, one after the other and never nested. The work runs synchronously, so each
 * returned Task is already complete, except the import, which awaits its sheet reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Copies managed metadata from the run's source term store to its destination one (groups, sets and
    /// terms are matched by name and merged; under the Skip rule an existing group, set or term is left
    /// as it is), and exports/imports it as a sheet of rows: group, set, set description, term path
    /// (names joined by ';') and term description.
    /// </summary>
    public class SKTaxonomyMigrator : SKMigratorBase, ISKTaxonomyMigrator
    {
        /// <summary>
        /// The sheet layout shared by export and import; the import reads cells by these header
        /// names and requires only the first two.
        /// </summary>
        private static readonly string[] SheetColumns = { "Term Group", "Term Set", "Term Set Description", "Term", "Term Description" };

        public SKTaxonomyMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// True only when the run template's silent-mode rule for existing site objects is Skip; a
        /// missing template or behaviour gives false, so existing objects are merged.
        /// </summary>
        private bool SkipExisting => OMigrationConfigPackage.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip;

        /// <summary>
        /// The store arguments are not read; the stores come from the run's configuration. Each
        /// group is found in the source by id, else by name, and copied with all its sets into a
        /// destination group of the same name.
        /// </summary>
        public Task StartTermGroupsMigration(List<SKTermGroup> termGroups, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            try
            {
                var config = OMigrationConfigPackage;
                var source = SKTaxonomyCopy.SourceStore(config);
                var destination = SKTaxonomyCopy.DestinationStore(config);
                // Copy catches every failure inside the delegate, so a bad group only marks its
                // own row; what reaches the outer catch comes from outside a delegate, such as
                // cancellation, which Copy checks before each object.
                foreach (var group in termGroups ?? new List<SKTermGroup>())
                    Copy(group?.Name, "Term Group", SharePointSiteObject.TermGroup, () =>
                    {
                        SPTermGroup sourceGroup;
                        // The source group is read under the source server's lock, and that lock
                        // is released before the destination lock is taken, so the two are never
                        // held together.
                        lock (SKTaxonomyCopy.Lock(config, false))
                            sourceGroup = SKTaxonomyCopy.FindGroup(source, group.Id, group.Name)
                                          ?? throw new InvalidOperationException($"Term group '{group.Name}' does not exist in the source term store.");
                        lock (SKTaxonomyCopy.Lock(config, true))
                        {
                            // Under Skip, a destination group with the same name, compared without
                            // case, makes the row skipped, which the delegate reports by returning
                            // null.
                            if (SkipExisting && SKTaxonomyCopy.FindGroup(destination, Guid.Empty, sourceGroup.Name) != null)
                                return null;
                            var destGroup = SKTaxonomyCopy.EnsureGroup(destination, sourceGroup.Name, sourceGroup.Description, out bool created);
                            // ToList snapshots the source group's sets before each is merged by
                            // name; the row's answer says whether the group itself was new, not
                            // whether its sets were.
                            foreach (var set in sourceGroup.TermSets.ToList())
                                SKTaxonomyCopy.CopySet(set, destGroup, out _);
                            return created;
                        }
                    });
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying term groups", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets are gathered from every given group and all go into the single
        /// destinationTermGroup, which must already exist in the destination store; if it is
        /// missing, each set's row fails.
        /// </summary>
        public Task StartTermSetsMigration(List<SKTermGroup> termSetGroups, SKTermGroup destinationTermGroup, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            try
            {
                var config = OMigrationConfigPackage;
                var source = SKTaxonomyCopy.SourceStore(config);
                var destination = SKTaxonomyCopy.DestinationStore(config);
                foreach (var set in (termSetGroups ?? new List<SKTermGroup>()).SelectMany(g => g.TermSets ?? new List<SKTermSet>()))
                    Copy(set.Label, "Term Set", SharePointSiteObject.TermSet, () =>
                    {
                        SPTermSet sourceSet;
                        // This FindSet overload searches the sets of every source group, by id
                        // when the id is set, else by label.
                        lock (SKTaxonomyCopy.Lock(config, false))
                            sourceSet = SKTaxonomyCopy.FindSet(source, set) ?? throw new InvalidOperationException($"Term set '{set.Label}' does not exist in the source term store.");
                        lock (SKTaxonomyCopy.Lock(config, true))
                        {
                            var destGroup = SKTaxonomyCopy.FindGroup(destination, destinationTermGroup?.Id ?? Guid.Empty, destinationTermGroup?.Name)
                                            ?? throw new InvalidOperationException($"Term group '{destinationTermGroup?.Name}' does not exist in the destination term store.");
                            // Skip is judged only by a same-named set inside the target group, not
                            // elsewhere in the store.
                            if (SkipExisting && SKTaxonomyCopy.FindSet(destGroup.TermSets, Guid.Empty, sourceSet.Name) != null)
                                return null;
                            SKTaxonomyCopy.CopySet(sourceSet, destGroup, out bool created);
                            return created;
                        }
                    });
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying term sets", ex);
                throw;
            }
        }

        /// <summary>
        /// Terms are built from the given models rather than read from the source store, so no
        /// source lock is taken; each term and its child tree are merged by name into the
        /// destination set.
        /// </summary>
        public Task StartTermMigration(List<SKTerm> terms, SKTermSet destinationTermSet, SKTermStore sourceTermStore, SKTermStore destinationTermStore)
        {
            try
            {
                var config = OMigrationConfigPackage;
                var destination = SKTaxonomyCopy.DestinationStore(config);
                foreach (var term in terms ?? new List<SKTerm>())
                    Copy(term?.Label, "Term", SharePointSiteObject.Term, () =>
                    {
                        // A null entry is rejected inside the delegate so that it produces an
                        // error row instead of stopping the loop.
                        if (term == null)
                            throw new InvalidOperationException("Only terms can be copied into a term set.");
                        lock (SKTaxonomyCopy.Lock(config, true))
                        {
                            var destSet = SKTaxonomyCopy.FindSet(destination, destinationTermSet)
                                          ?? throw new InvalidOperationException($"Term set '{destinationTermSet?.Label}' does not exist in the destination term store.");
                            // Only the set's top-level terms are compared for Skip; once a term
                            // passes, its nested terms are merged.
                            if (SkipExisting && SKTaxonomyCopy.FindTerm(destSet.Terms, term.Label) != null)
                                return null;
                            SKTaxonomyCopy.CopyTerm(term.Label, term.Description, term.Terms, destSet.Terms, destSet.AddTerm, out bool created);
                            return created;
                        }
                    });
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying terms", ex);
                throw;
            }
        }

        /// <summary>
        /// Writes one row per selected set with an empty term cell, then one row per term in
        /// depth-first order; for example, a set holding A with child B gives term cells '', 'A'
        /// and 'A;B'. The report row is sent once, at the end.
        /// </summary>
        public Task ExportTerms(List<SKTermGroup> termGroups, string filePath)
        {
            var config = OMigrationConfigPackage;
            var source = SKTaxonomyCopy.SourceStore(config);
            var table = new DataTable("Managed Metadata");
            foreach (var column in SheetColumns)
                table.Columns.Add(column);
            var row = MigrationHelper.CreateItemDetails(System.IO.Path.GetFileName(filePath), "Managed Metadata", SharePointSiteObject.ManagedMetaData, config,
                config.SourceConnection?.SiteUrl, filePath);
            try
            {
                // The whole table is built under the source lock, and the file is written after
                // the lock is released; requested groups or sets that the store lacks are dropped
                // without a row.
                lock (SKTaxonomyCopy.Lock(config, false))
                {
                    // Every group of the store, or the groups named; a group named with term sets exports only those sets.
                    var groups = termGroups == null
                        ? source.Groups.Select(g => (Group: g, Sets: g.TermSets.ToList())).ToList()
                        : termGroups.Select(g => (Group: SKTaxonomyCopy.FindGroup(source, g.Id, g.Name), Named: g)).Where(g => g.Group != null)
                                    .Select(g => (g.Group, Sets: g.Named.TermSets == null || g.Named.TermSets.Count == 0
                                        ? g.Group.TermSets.ToList()
                                        : g.Named.TermSets.Select(s => SKTaxonomyCopy.FindSet(g.Group.TermSets, s.Id, s.Label)).Where(s => s != null).ToList())).ToList();
                    foreach (var (group, sets) in groups)
                        foreach (var set in sets)
                        {
                            table.Rows.Add(group.Name, set.Name, set.Description, string.Empty, string.Empty);
                            // TermAt resolves the path name by name from the set's top level down;
                            // among siblings that share a name, compared without case, the first
                            // one found supplies the description.
                            foreach (var path in SKTaxonomyCopy.Paths(set.Terms))
                                table.Rows.Add(group.Name, set.Name, set.Description, path, TermAt(set, path)?.Description);
                        }
                }
                using (var generator = new ExcelGenerator())
                    generator.CreateExcelDocument(table, filePath);
                // The count includes each set's own row as well as the term rows.
                MigrationHelper.ItemSuccessInitializer(row, $"{table.Rows.Count} rows written.");
            }
            catch (Exception ex)
            {
                // Failures are logged and recorded on the report row instead of rethrown, so the
                // returned task completes either way.
                config.Logger?.LogException(ex, $"ExportTerms: While writing '{filePath}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            config.NotifyItemTransferred(row);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the workbook's first sheet; for each row, the delegate creates the group and set
        /// when missing, then walks the term path and creates each missing level.
        /// </summary>
        public async Task ImportTermsFromExcel(TaxonomyImportOptions options, IExcelManager excelManager)
        {
            try
            {
                var config = OMigrationConfigPackage;
                var destination = SKTaxonomyCopy.DestinationStore(config);
                var sheet = (await excelManager.GetExcelSheetsAsync(options.ExcelFilePath)).FirstOrDefault();
                var table = await excelManager.GetExcelDataAsync(options.ExcelFilePath, sheet, 0);
                // Only the Term Group and Term Set headers are required; when another column is
                // absent, Cell returns null for it.
                var missing = SheetColumns.Take(2).Where(c => !table.Columns.Contains(c)).ToList();
                if (missing.Count > 0)
                    throw new InvalidOperationException($"The sheet has no column {string.Join(", ", missing)}.");
                // index starts at 1 and is raised before each row is handled, so the first data
                // row is reported as row 2.
                int index = 1;
                foreach (DataRow line in table.Rows)
                {
                    index++;
                    // Cancellation is checked here and again in Copy; either way, it escapes to
                    // the outer catch.
                    config.CancellationToken.ThrowIfCancellationRequested();
                    string Cell(int c) => table.Columns.Contains(SheetColumns[c]) ? line[SheetColumns[c]]?.ToString().Trim() : null;
                    var path = Cell(3);
                    // The report name joins group, set and path with '/'; for example, group G,
                    // set S and path 'A;B' give 'G/S/A/B', and a row with no path gives 'G/S'.
                    var title = string.IsNullOrEmpty(path) ? $"{Cell(0)}/{Cell(1)}" : $"{Cell(0)}/{Cell(1)}/{path.Replace(';', '/')}";
                    Copy(title, "Term", SharePointSiteObject.Term, () =>
                    {
                        if (string.IsNullOrEmpty(Cell(0)) || string.IsNullOrEmpty(Cell(1)))
                            throw new InvalidOperationException($"Row {index} names no term group or term set.");
                        lock (SKTaxonomyCopy.Lock(config, true))
                        {
                            var group = SKTaxonomyCopy.EnsureGroup(destination, Cell(0), null, out bool created);
                            var set = SKTaxonomyCopy.FindSet(group.TermSets, Guid.Empty, Cell(1));
                            // created now tells whether the group or the set was new, and it is
                            // the answer for a row that names no term.
                            created |= set == null;
                            // The set description from the third column is applied only when the
                            // set is made here; an existing set keeps its own.
                            set = set ?? group.AddTermSet(Cell(1), Cell(2));
                            if (string.IsNullOrEmpty(path))
                                return created;
                            // Each name is trimmed, so ' A ; B ' reaches the same terms as 'A;B'.
                            var names = path.Split(';').Select(n => n.Trim()).ToList();
                            List<SPTerm> siblings = set.Terms;
                            Func<string, string, SPTerm> add = set.AddTerm;
                            SPTerm term = null;
                            foreach (var name in names)
                            {
                                // Only a level whose name equals the path's last name gets the
                                // description cell; the other levels pass null, which CopyTerm
                                // treats as keeping an existing description.
                                bool last = name == names.Last();
                                term = SKTaxonomyCopy.CopyTerm(name, last ? Cell(4) : null, null, siblings, add, out bool isNew);
                                // After the loop, created tells only whether the deepest term was
                                // new, replacing the earlier group and set answer.
                                created = isNew;
                                siblings = term.Terms;
                                add = term.AddTerm;
                            }
                            return created;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Importing the term store", ex);
                throw;
            }
        }

        /// <summary>
        /// One report row for an object (sent as it starts, then its outcome as Append): the copy answers true (added), false (merged into an existing one)
        /// or null (skipped: it exists and the Skip rule holds); a failure is the row's error.
        /// </summary>
        private void Copy(string name, string objectType, SharePointSiteObject siteObject, Func<bool?> copy)
        {
            var config = OMigrationConfigPackage;
            // The check comes before the row is created, so a cancelled run sends no row for this
            // object and the exception leaves the caller's loop.
            config.CancellationToken.ThrowIfCancellationRequested();
            var row = MigrationHelper.CreateItemDetails(name, objectType, siteObject, config, config.SourceConnection?.SiteUrl, config.DestinationConnection?.SiteUrl);
            // This first send is the started row; the copy's outcome is appended to it afterwards.
            config.NotifyItemTransferred(row);
            try
            {
                var result = copy();
                if (result == null)
                    MigrationHelper.ItemSkipInitializer(name, siteObject, config.CurrentDestinationWeb?.SiteName, row);
                else
                {
                    // true maps to ADD and false to UPDATE, so a merge into an existing object is
                    // reported as an update.
                    row.Action = result.Value ? MigrateAction.ADD : MigrateAction.UPDATE;
                    MigrationHelper.ItemSuccessInitializer(row);
                }
            }
            catch (Exception ex)
            {
                config.Logger?.LogException(ex, $"TaxonomyMigration: While copying '{name}', following exception occurred: ");
                MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
            }
            // The row's final state, as the other migrators send it.
            config.NotifyItemTransferred(row, SaveMode.Append);
        }

        /// <summary>
        /// Follows the ';'-separated names down from the set's top terms and returns null as soon
        /// as a level lacks the next name.
        /// </summary>
        private static SPTerm TermAt(SPTermSet set, string path)
        {
            SPTerm term = null;
            var level = set.Terms;
            foreach (var name in path.Split(';'))
            {
                term = SKTaxonomyCopy.FindTerm(level, name);
                if (term == null)
                    return null;
                level = term.Terms;
            }
            return term;
        }
    }
}
