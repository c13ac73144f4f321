/*
 * Loads the source and target columns in the background on construction. It fills SourceColumns
 * and DestinationColumns either by automatic matching or from the mapping saved under the lists'
 * key, and drag-and-drop or the remove actions then edit the pairs. A destination row holds its
 * pairing in three places: MappedColumn or MappedColumns for display, MappedFields for the result,
 * and the source row's IsMapped flag. Every edit updates these together. PublishColumnMappings
 * turns the destination rows into SKFieldMappingInfo entries, stores the whole state under the key
 * and answers the parent screen.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using StoredColumnMapping = Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// The list-to-list column mapping of the content options: each destination column of the
    /// target list takes the source list's columns dropped onto it. Columns are matched
    /// automatically (internal name, id, then display name, each of the same type) unless a
    /// mapping was saved for the pair of lists; OK saves it and answers a ColumnMappingMessage.
    /// </summary>
    public class ColumnMappingDialogViewModel : DialogBase, IDropTarget
    {
        /// <summary>
        /// Supplies the connections, site URLs and both lists; the constructor also builds the
        /// saved-mapping key from its two lists.
        /// </summary>
        private readonly ContentMigrationInputPackage _inputDataPackage;
        /// <summary>
        /// Under ContentMigration the source columns are reused as the targets, and the target site
        /// is not asked.
        /// </summary>
        private readonly MigrationModule _migrationModule;
        private readonly string _mappingKey;

        /// <summary>
        /// Replaced as a whole on each load, so the view follows the property notification and not
        /// the old collection.
        /// </summary>
        private BindableCollection<PropertiesColumnMapping> sourceColumns = new BindableCollection<PropertiesColumnMapping>();
        public BindableCollection<PropertiesColumnMapping> SourceColumns
        {
            get { return sourceColumns; }
            set { sourceColumns = value; NotifyOfPropertyChange(() => SourceColumns); }
        }

        private BindableCollection<PropertiesColumnMapping> destinationColumns = new BindableCollection<PropertiesColumnMapping>();
        public BindableCollection<PropertiesColumnMapping> DestinationColumns
        {
            get { return destinationColumns; }
            set { destinationColumns = value; NotifyOfPropertyChange(() => DestinationColumns); }
        }

        /// <summary>
        /// Null until PublishColumnMappings runs; after that it holds one entry per destination
        /// row.
        /// </summary>
        public List<SKFieldMappingInfo> ColumnMappings { get; private set; }

        /// <summary>The dialog that opened this one (currentVmId), and the screen the mappings are for (parentVmId).</summary>
        public Guid CurrentViewModelId { get; }

        /// <summary>
        /// migrationBaseFactory and an inputPackage holding both lists must be non-null, because
        /// the constructor reads them straight away.
        /// </summary>
        public ColumnMappingDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid currentVmId, Guid parentVmId,
            ContentMigrationInputPackage inputPackage, MigrationModule migrationModule)
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            EventAggregator = eventAggregator;
            CurrentViewModelId = currentVmId;
            ParentViewModelId = parentVmId;
            _inputDataPackage = inputPackage;
            _migrationModule = migrationModule;
            // The pair of lists the mapping is saved under: source site and list, "::", target site and list.
            _mappingKey = inputPackage.SourceList.SiteUrl + inputPackage.SourceList.Url + "::" + inputPackage.TargetList.SiteUrl + inputPackage.TargetList.Url;
            // The load starts without being awaited, so the dialog appears while the columns are
            // still loading; PopulateData catches and reports its own failures.
            _ = Task.Run(() => PopulateData(false));
        }

        /// <summary>The "reset to default mappings" link: matches the columns again, ignoring the saved mapping.</summary>
        public async Task PopulateData(bool isResetToDefault, MouseButtonEventArgs e)
        {
            // Marks the click as handled so it does not reach other handlers along its route
            // before the reload runs.
            e.Handled = true;
            await PopulateData(isResetToDefault);
        }

        public async Task PopulateData(bool isResetToDefault)
        {
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching column mappings started.");
                // Both field fetches run on worker threads, so the UI stays responsive during the
                // site calls.
                var srcColumns = await Task.Run(() => SPContentFactory(_inputDataPackage.SourceConnetion, _inputDataPackage.SourceSiteUrl, MigrationBaseFactory).GetColumnMappingFields(_inputDataPackage.SourceList.ID, true));
                // A content migration within one list maps the list's columns onto themselves.
                IEnumerable<SKField> targetColumns = _migrationModule != MigrationModule.ContentMigration
                    ? await Task.Run(() => SPContentFactory(_inputDataPackage.TargetConnection, _inputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(_inputDataPackage.TargetList.ID, false))
                    : srcColumns;

                // Both sides are sorted by display name, which sets the order the matcher scans
                // sources in and so decides which source wins a tie.
                var freshSource = srcColumns.Select(CreatePropertyColumn).OrderBy(s => s.Name).ToList();
                var freshDestination = targetColumns.Select(CreatePropertyColumn).OrderBy(s => s.Name).ToList();
                // The reset link skips the store, so automatic matching runs even when a mapping
                // was saved for these lists.
                var saved = isResetToDefault ? null : MappingsStore.GetSavedMappings<SKColumnMapping>(SKConstant.ColumnMappingPath, _mappingKey);
                if (saved == null)
                {
                    // Matching runs before the lists are wrapped, and it sets IsMapped on the same
                    // source objects that are then shown.
                    MatchColumns(freshSource, freshDestination);
                    SourceColumns = new BindableCollection<PropertiesColumnMapping>(freshSource);
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(freshDestination);
                }
                else
                {
                    // Sources are merged first because the destination merge checks saved pairs
                    // against SourceColumns, which must already hold this load's columns.
                    SourceColumns = new BindableCollection<PropertiesColumnMapping>(MergeSaved(saved.SourceColumns, freshSource, false));
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(MergeSaved(saved.DestinationColumns, freshDestination, true));
                }
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching column mappings completed.");
            }
            catch (Exception ex)
            {
                // The failure goes to the screen whose id is MigrationConfig.Id and is then
                // logged; the dialog stays open with the columns it already had.
                EventAggregator?.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = ex.Message });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Cleared on both paths, so a failed load does not leave the dialog busy.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pairs each destination with the first source column of the same type whose internal name,
        /// id or display name (in that order, case ignored) is the destination's.
        /// </summary>
        private static void MatchColumns(List<PropertiesColumnMapping> source, List<PropertiesColumnMapping> destination)
        {
            // Destinations are visited in name order, and each picks a source on its own, so one
            // source can be paired with several destinations.
            foreach (var item in destination)
            {
                // Each test also needs equal field types. A Text destination with internal name
                // Title matches a Text source with internal name title before the id or display
                // name is tried, but a Number source named Title never matches it.
                var match = source.FirstOrDefault(sc => string.Equals(sc.InternalName, item.InternalName, StringComparison.OrdinalIgnoreCase) && sc.Type == item.Type)
                            ?? source.FirstOrDefault(sc => sc.Id == item.Id && sc.Type == item.Type)
                            ?? source.FirstOrDefault(sc => string.Equals(sc.Name, item.Name, StringComparison.OrdinalIgnoreCase) && sc.Type == item.Type);
                if (match == null)
                    continue;
                // A new multi-value row holds one null placeholder at its end, and the name goes
                // in before it, so [null] becomes [Author, null] and the placeholder stays last.
                if (item.IsMulti)
                    item.MappedColumns.Insert(item.MappedColumns.Count - 1, match.Name);
                else
                    item.MappedColumn = match.Name;
                // MappedFields carries the source field that PublishColumnMappings sends on; the
                // names are only for display.
                item.MappedFields.Add(match.SourceField);
                match.IsMapped = true;
            }
        }

        /// <summary>
        /// The saved columns that the list still has (same internal name and type), then the list's
        /// columns added since; a destination keeps its saved pairs only while their source columns exist.
        /// </summary>
        private List<PropertiesColumnMapping> MergeSaved(List<StoredColumnMapping> saved, List<PropertiesColumnMapping> fresh, bool isDestination)
        {
            // Saved rows are turned back into view objects and kept, in saved order, only while a
            // fresh column with the same internal name and type exists.
            var merged = (saved ?? new List<StoredColumnMapping>()).MapCollectionTo<StoredColumnMapping, PropertiesColumnMapping>()
                .Where(c => c != null && fresh.Any(f => SameColumn(f, c))).ToList();
            // The list's new columns follow the saved ones. Saved [A, B] with fresh [B, C] gives
            // [B, C]: A is gone and C is appended.
            merged.AddRange(fresh.Where(f => !merged.Any(c => SameColumn(f, c))));
            if (isDestination)
            {
                foreach (var column in merged)
                {
                    // Saved rows may lack the collections; they are created here so later drops
                    // and removals can use them.
                    column.MappedColumns = column.MappedColumns ?? new BindableCollection<string>();
                    // A saved source field is dropped when no current source column has its
                    // internal name, case ignored.
                    column.MappedFields = (column.MappedFields ?? new List<SKField>())
                        .Where(f => SourceColumns.Any(s => string.Equals(s.InternalName, f.InternalName, StringComparison.OrdinalIgnoreCase))).ToList();
                    // A single-value row whose saved source name is no longer among the sources is
                    // cleared of both its name and its fields.
                    if (!column.IsMulti && column.MappedColumn != null && !SourceColumns.Any(s => string.Equals(s.Name, column.MappedColumn, StringComparison.OrdinalIgnoreCase)))
                    {
                        column.MappedColumn = null;
                        column.MappedFields = new List<SKField>();
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// Two columns count as the same when their internal names match in any case and their
        /// types are equal; display names and ids are ignored.
        /// </summary>
        private static bool SameColumn(PropertiesColumnMapping a, PropertiesColumnMapping b)
            => string.Equals(a.InternalName, b.InternalName, StringComparison.OrdinalIgnoreCase) && a.Type == b.Type;

        public PropertiesColumnMapping CreatePropertyColumn(SKField field)
        {
            // A null field gives an empty row with no placeholder and no collections.
            if (field == null) return new PropertiesColumnMapping();
            // Display names are HTML-decoded, so "R&amp;D" becomes "R&D". Unknown multi-value
            // support counts as single-value. The one null entry in MappedColumns is the trailing
            // placeholder that matching and drops insert before.
            return new PropertiesColumnMapping
            {
                Name = HttpUtility.HtmlDecode(field.DisplayName),
                InternalName = field.InternalName,
                Id = field.Id,
                IsMulti = field.AllowMultipleValues ?? false,
                Type = field.FieldTypeAsString,
                IsUnique = field.EnforceUniqueValues,
                IsRequired = field.Required,
                SourceField = field,
                MappedColumns = new BindableCollection<string>() { null },
                MappedFields = new List<SKField>()
            };
        }

        public void RemoveMapping(PropertiesColumnMapping column)
        {
            try
            {
                // The source is found by exact, case-sensitive display name, taken from the row's
                // single mapping.
                var source = SourceColumns.FirstOrDefault(s => s.Name == column.MappedColumn);
                if (source != null) source.IsMapped = false;
                // Rows are found by internal and display name, so the row passed in from the view
                // is matched even when it is a different instance.
                var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);
                if (destColumn != null)
                {
                    destColumn.MappedColumn = null;
                    // Reset to the one-placeholder state of a newly created row.
                    destColumn.MappedColumns = new BindableCollection<string>() { null };
                    destColumn.MappedFields = new List<SKField>();
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        public void RemoveMultiColumnMapping(string columnName, PropertiesColumnMapping column)
        {
            // Nothing happens without a name or a row.
            if (string.IsNullOrEmpty(columnName) || column == null)
                return;
            try
            {
                var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);
                if (destColumn == null)
                    return;
                // The field is found by display name with case ignored; if none matches, the
                // Remove below has nothing to remove.
                var field = destColumn.MappedFields.FirstOrDefault(f => string.Equals(f.DisplayName, columnName, StringComparison.InvariantCultureIgnoreCase));
                destColumn.MappedColumns.Remove(columnName);
                destColumn.MappedFields.Remove(field);
                var source = SourceColumns.FirstOrDefault(s => s.Name == columnName);
                // The source stays marked while any destination still names it, singly or in a
                // list, so removing it from one of two rows leaves it mapped.
                if (source != null)
                    source.IsMapped = DestinationColumns.Any(d => d.MappedColumn == columnName || d.MappedColumns.Contains(columnName));
                // Raised for the whole collection, so bindings on the rows read them again.
                NotifyOfPropertyChange(() => DestinationColumns);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// OK: one mapping a destination column (unmapped ones with no source field), answered to the
        /// screen. The mapping is also saved for the pair of lists; a failed save is only logged.
        /// </summary>
        public void PublishColumnMappings()
        {
            MigrationConfig.Logger.LogInfoMessage("PublishColumnMappings: saving column mappings started.");
            // DestField is the destination row's own field, kept in its SourceField property, and
            // MappedSourceFields is the row's own list assigned by reference.
            ColumnMappings = DestinationColumns.Select(d => new SKFieldMappingInfo { DestField = d.SourceField, MappedSourceFields = d.MappedFields }).ToList();
            try
            {
                // Both sides are stored under the lists' key, so reopening the dialog for the same
                // pair of lists merges them back in PopulateData.
                MappingsStore.SaveMappings(MappingFor.Column, new SKColumnMapping
                {
                    Key = _mappingKey,
                    SourceColumns = SourceColumns.MapCollectionTo<PropertiesColumnMapping, StoredColumnMapping>(),
                    DestinationColumns = DestinationColumns.MapCollectionTo<PropertiesColumnMapping, StoredColumnMapping>()
                }, SKConstant.ColumnMappingPath);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            // The message carries ParentViewModelId, so it names the screen the mappings are for
            // and not the dialog that opened this one.
            Proceed(new ColumnMappingMessage { ColumnMappings = ColumnMappings, ViewModelId = ParentViewModelId });
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Every drag over the grid is accepted and highlighted; Drop decides what actually
            // changes.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// A source column dropped on a destination row: a multi-value destination adds it (once), a
        /// single-value one is replaced by it.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                // Anything other than a column dropped onto a column row is ignored.
                var data = dropInfo.Data as PropertiesColumnMapping;
                var target = dropInfo.TargetItem as PropertiesColumnMapping;
                if (data == null || target == null)
                    return;
                var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == target.InternalName && t.Name == target.Name);
                if (destColumn == null)
                    return;
                if (destColumn.IsMulti)
                {
                    // A source that is already listed is not added a second time.
                    if (destColumn.MappedColumns.Contains(data.Name))
                        return;
                    // Inserted before the trailing placeholder; Math.Max keeps an empty list, such
                    // as one restored from a saved row, from giving index -1.
                    destColumn.MappedColumns.Insert(Math.Max(0, destColumn.MappedColumns.Count - 1), data.Name);
                    destColumn.MappedFields.Add(data.SourceField);
                }
                else
                {
                    if (destColumn.MappedColumn == data.Name)
                        return;
                    destColumn.MappedColumn = data.Name;
                    // A single-value row's pairing is replaced outright by the dropped column and
                    // its field.
                    destColumn.MappedFields = new List<SKField>() { data.SourceField };
                }
                // Set after either branch; the returns for repeated drops happen before this line.
                data.IsMapped = true;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }
    }
}
