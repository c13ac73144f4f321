/*
 * Loads the fields of a source and a target list, pairs them into column mappings, lets the user
 * edit the pairs by drag and drop or removal, and saves them. PopulateData fills SourceColumns and
 * DestinationColumns, either by default matching or by merging a saved mapping with the current
 * fields. Drop, RemoveMapping and RemoveMultiColumnMapping then edit MappedColumn, MappedColumns
 * and MappedFields on destination entries and the IsMapped flag on source entries.
 * PublishColumnMappings turns the destination entries into field mapping records and stores both
 * collections. Loading and saving share ContentTypeKeyUrl, which is built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Messages;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using PropertiesColumnMapping = Cyrenex.SPMigrator.WPF.App.Dialogs.PropertiesColumnMapping;
using StoredColumnMapping = Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FieldMappings
{
    /// <summary>
    /// Implements IDropTarget, so the drag-and-drop library calls DragOver and Drop when a source
    /// column is dragged onto a destination row.
    /// </summary>
    public class FieldMappingsViewModel : BaseWidgetScreen, IDropTarget
    {
        #region Properties

        /// <summary>
        /// Holds the source and target connections, site URLs and lists that every fetch and the
        /// mapping key are built from.
        /// </summary>
        private ContentMigrationInputPackage InputDataPackage { get; set; }

        /// <summary>
        /// Source entries are sorted by display name on a fresh load; saved or newly added entries
        /// keep their stored or appended order.
        /// </summary>
        private BindableCollection<PropertiesColumnMapping> sourceColumns = new BindableCollection<PropertiesColumnMapping>();

        public BindableCollection<PropertiesColumnMapping> SourceColumns
        {
            get => sourceColumns;
            set
            {
                sourceColumns = value;
                NotifyOfPropertyChange(() => SourceColumns);
            }
        }

        /// <summary>
        /// Rebuilt from DestinationColumns by PrepareMappings on each publish, so it is null until
        /// the first publish.
        /// </summary>
        public List<SKFieldMappingInfo> ColumnMappings { get; set; }
        private BindableCollection<PropertiesColumnMapping> destinationColumns = new BindableCollection<PropertiesColumnMapping>();

        public BindableCollection<PropertiesColumnMapping> DestinationColumns
        {
            get => destinationColumns;
            set
            {
                destinationColumns = value;
                NotifyOfPropertyChange(() => DestinationColumns);
            }
        }

        /// <summary>
        /// Key for the saved mapping: source site URL + source list URL + "::" + target site URL +
        /// target list URL. For site S, list /L, target site T and list /M this gives "S/L::T/M".
        /// </summary>
        private string ContentTypeKeyUrl { get; set; }

        /// <summary>
        /// Decides in PopulateData whether target fields are fetched separately or the source
        /// fields are reused.
        /// </summary>
        private MigrationModule MigrationModule { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Chains to the other constructor with the arguments reordered, then subscribes this
        /// instance to the event aggregator; the other constructor does not subscribe.
        /// </summary>
        public FieldMappingsViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid parentVmId,
            ContentMigrationInputPackage inputPackage, MigrationModule module)
            : this(migrationBaseFactory, eventAggregator,inputPackage, module, parentVmId)
        {
            EventAggregator = eventAggregator;
            EventAggregator.Subscribe(this);
            ParentViewModelId = parentVmId;
        }

        public FieldMappingsViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, ContentMigrationInputPackage inputPackage,
            MigrationModule module, Guid parentVmId) : base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            MigrationModule = module;
            InputDataPackage = inputPackage;
            // Reads SourceList and TargetList directly, so both must be set on the package before
            // construction.
            ContentTypeKeyUrl = InputDataPackage.SourceList.SiteUrl + InputDataPackage.SourceList.Url + "::" + InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Overload for a mouse-event binding; the event args are ignored.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault, MouseButtonEventArgs e)
        {
            await PopulateData(isResetToDefault);
        }

        /// <summary>
        /// Sets IsBusy for the whole load. Any exception is reported to the UI and logged instead
        /// of being rethrown, and IsBusy is cleared in finally.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault)
        {
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching saved mappings started.");

                // Get Source and Destination Columns
                var srcColumns = await Task.Run(() => SPContentFactory(InputDataPackage.SourceConnetion,InputDataPackage.SourceSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.SourceList.ID, true));
                // For content migration the source field sequence doubles as the target one.
                // CreatePropertyColumn still builds separate destination entries, but they share
                // the same SKField objects as SourceField.
                IEnumerable<SKField> targetColumns = (MigrationModule != MigrationModule.ContentMigration) ? 
                    await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.TargetList.ID, false)) : 
                        srcColumns;

                // The helper instance is only created and disposed around the collection building;
                // nothing in the block uses it.
                using (MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                {
                    SourceColumns = new BindableCollection<PropertiesColumnMapping>(srcColumns.Select(CreatePropertyColumn).OrderBy(s => s.Name).ToList());
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(targetColumns.Select(CreatePropertyColumn).OrderBy(s => s.MappedColumn).ToList());
                }

                // A null result means no mapping is stored under this list pair's key.
                SKColumnMapping mappingResults = MappingsStore.GetSavedMappings<SKColumnMapping>(SKConstant.ColumnMappingPath, ContentTypeKeyUrl);

                // If mapping results doesn't exists, fetch new mapping
                if (mappingResults == null || isResetToDefault)
                {
                    MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching default mappings started.");

                    // Counts the loop position so DestinationColumns[index] is the same entry as
                    // item.
                    int index = 0;
                    // Matching source and destination sharepoint column name or internal name
                    foreach (var item in DestinationColumns)
                    {
                        // Match priority: internal name case-insensitively, then field Id, then
                        // display name case-insensitively, each also requiring the same Type. For
                        // example, a destination with internal name "Title" of type Text matches a
                        // source with "title" of type Text. IsMapped is not checked, so one source
                        // can fill several destinations.
                        var temp = SourceColumns.FirstOrDefault(sc => sc.InternalName.ToLower().Equals(item.InternalName.ToLower()) && sc.Type.Equals(item.Type)) ??
                                   SourceColumns.FirstOrDefault(sc => sc.Id.Equals(item.Id) && sc.Type.Equals(item.Type)) ??
                                   SourceColumns.FirstOrDefault(sc => sc.Name.ToLower().Equals(item.Name.ToLower()) && sc.Type.Equals(item.Type));


                        if (temp != null)
                        {
                            // Multi-value destinations add the name to their list, which starts
                            // with a single null entry; single-value ones get MappedColumn set.
                            if (item.IsMulti)
                                DestinationColumns[index].MappedColumns.Add(temp.Name);
                            else
                                DestinationColumns[index].MappedColumn = temp.Name;

                            DestinationColumns[index].MappedFields.Add(temp.SourceField);
                            temp.IsMapped = true;
                        }
                        index++;
                    }

                    MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching default mappings completed.");
                }
                else // If saved mappings exists
                {
                    MigrationConfig.Logger.LogInfoMessage("PopulateData: Adding new columns to saved mappings.");

                    // Keeps the freshly fetched entries as the list's current fields before they
                    // are replaced by the saved ones.
                    var defaultSourceColumns = SourceColumns;
                    var defaultDestColumns = DestinationColumns;

                    // Converts the stored mapping type back into the type the view binds to.
                    SourceColumns = new BindableCollection<PropertiesColumnMapping>(mappingResults.SourceColumns.MapCollectionTo<StoredColumnMapping, PropertiesColumnMapping>());
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(mappingResults.DestinationColumns.MapCollectionTo<StoredColumnMapping, PropertiesColumnMapping>());

                    // Adding new columns to saved mappings if saved mappings found.
                    // source columns from savedMappings
                    foreach (var column in defaultSourceColumns)
                    {
                        // Adds current source fields missing from the saved mapping, compared by
                        // case-insensitive internal name and type.
                        if (!SourceColumns.Any(dc => dc.InternalName.ToLower().Equals(column.InternalName.ToLower()) && dc.Type.Equals(column.Type)))
                            SourceColumns.Add(column);
                    }
                    // Iterates a ToList snapshot because Remove changes the collection. Drops
                    // saved source entries whose field no longer exists in the list.
                    foreach (var column in SourceColumns.ToList())
                    {
                        if (!defaultSourceColumns.Any(dc => dc.InternalName.ToLower().Equals(column.InternalName.ToLower()) && dc.Type.Equals(column.Type)))
                            SourceColumns.Remove(column);
                    }

                    // destination columns from savedMappings
                    foreach (var column in defaultDestColumns)
                    {
                        // For each current destination field, looks for its saved entry by
                        // case-insensitive internal name and type.
                        var savedCol = DestinationColumns.FirstOrDefault(dc => dc.InternalName.ToLower().Equals(column.InternalName.ToLower()) && dc.Type.Equals(column.Type));
                        if (savedCol == null)
                        {
                            // A new destination is matched to a source entry with the same
                            // internal name, or with the same display name and type.
                            var temp = SourceColumns.FirstOrDefault(sc => sc.InternalName.ToLower().Equals(column.InternalName.ToLower()) || sc.Name.ToLower().Equals(column.Name.ToLower()) && sc.Type.Equals(column.Type));

                            if (temp != null)
                            {
                                if (column.IsMulti)
                                    column.MappedColumns.Add(temp.Name);
                                else
                                    column.MappedColumn = temp.Name;
                                column.MappedFields.Add(temp.SourceField);
                                temp.IsMapped = true;
                            }
                            else
                            {
                                // With no source match the new destination is added unmapped.
                                column.MappedColumn = null;
                                column.MappedFields = new List<SKField>();
                            }

                            DestinationColumns.Add(column);
                        }
                        else
                        {
                            // A saved destination keeps its saved mapping but takes the current
                            // display name.
                            savedCol.Name = column.Name;
                        }
                    }

                    // Snapshot again, because entries for fields no longer in the target are
                    // removed inside the loop.
                    foreach (var column in DestinationColumns.ToList())
                    {
                        if (!defaultDestColumns.Any(dc => dc.InternalName.ToLower().Equals(column.InternalName.ToLower()) && dc.Type.Equals(column.Type)))
                        {
                            DestinationColumns.Remove(column);
                        }

                        //Restoring selected SourceColumn
                        var temp = SourceColumns.FirstOrDefault(sc => (
                        column.MappedColumn != null && sc.Name.Equals(column.MappedColumn, StringComparison.InvariantCultureIgnoreCase)
                        ));

                        // A single-value destination whose MappedColumn names no current source
                        // entry is reset to unmapped. Multi-value destinations are left as saved.
                        if (temp == null)
                        {
                            if (!column.IsMulti)
                            {
                                column.MappedColumn = null;
                                column.MappedFields = new List<SKField>();
                            }
                        }
                    }
                }
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching saved mappings completed.");
            }
            catch (Exception ex)
            {
                // Publishes under MigrationConfig.Id rather than this view model's id, then logs.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = ex.Message });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A null field yields an empty entry. The display name is HTML-decoded, so "A &amp;amp; B"
        /// becomes "A &amp; B". MappedColumns starts with one null item; Drop inserts at Count - 1,
        /// so that null stays last.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(SKField field)
        {
            if (field == null) return new PropertiesColumnMapping();

            var columnMapping = new PropertiesColumnMapping
            {
                Name = HttpUtility.HtmlDecode(field.DisplayName),
                InternalName = field.InternalName,
                Id = field.Id,
                IsMulti = field.AllowMultipleValues ?? false,
                Type = field.FieldTypeAsString,
                IsUnique = field.EnforceUniqueValues,
                SourceField = field,
                IsRequired = field.Required,
                MappedColumns = new BindableCollection<string>() { null },
                MappedFields = new List<SKField>()
            };
            return columnMapping;
        }

        /// <summary>
        /// Clears IsMapped on the source entry whose Name equals the destination's MappedColumn. If
        /// none matches, the resulting NullReferenceException is caught and logged, and the
        /// destination is left mapped. The destination itself is found by internal name and display
        /// name.
        /// </summary>
        public void RemoveMapping(PropertiesColumnMapping column)
        {
            try
            {
                SourceColumns.FirstOrDefault(s => s.Name == column.MappedColumn).IsMapped = false;

                var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);

                if (destColumn != null)
                {
                    destColumn.MappedColumn = null;
                    destColumn.MappedFields = new List<SKField>();
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// An empty or null name does nothing. Otherwise the name is removed from the destination's
        /// MappedColumns, and the field with that display name is removed from its MappedFields.
        /// </summary>
        public void RemoveMultiColumnMapping(string columnName, PropertiesColumnMapping column)
        {
            if (!string.IsNullOrEmpty(columnName))
            {
                try
                {
                    var src = column.MappedFields.FirstOrDefault(i => i.DisplayName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
                    DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name).MappedColumns.Remove(columnName);
                    DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name).MappedFields.Remove(src);

                    // The source entry is looked up by the destination's internal name, not by the
                    // removed name.
                    var sourceField = SourceColumns.FirstOrDefault(s => s.InternalName == column.InternalName);
                    if (sourceField != null) sourceField.IsMapped = sourceField == null;
                    // Raised explicitly because only inner lists changed, not the collections the
                    // view is bound to.
                    NotifyOfPropertyChange(() => SourceColumns);
                    NotifyOfPropertyChange(() => DestinationColumns);
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Pairs each destination field with the source fields mapped to it; unmapped destinations
        /// get an empty source list.
        /// </summary>
        private void PrepareMappings()
        {
            ColumnMappings = null;
            ColumnMappings = new List<SKFieldMappingInfo>();
            foreach (var destinationColumn in DestinationColumns)
            {
                ColumnMappings.Add(new SKFieldMappingInfo() { DestField = destinationColumn.SourceField, MappedSourceFields = destinationColumn.MappedFields });
            }
        }

        /// <summary>
        /// Builds ColumnMappings first, then stores both collections under the list-pair key.
        /// Unlike PopulateData, failures are only logged, and the completion message is logged even
        /// after a failure.
        /// </summary>
        public void PublishColumnMappings()
        {
            MigrationConfig.Logger.LogInfoMessage("PublishColumnMappings: saving column mappings started.");
            try
            {
                PrepareMappings();

                // The stored type differs from the bound type, so both collections are converted
                // before saving.
                SKColumnMapping mappingResults = new SKColumnMapping()
                {
                    SourceColumns = SourceColumns.MapCollectionTo<PropertiesColumnMapping, StoredColumnMapping>().ToList(),
                    DestinationColumns = DestinationColumns.MapCollectionTo<PropertiesColumnMapping, StoredColumnMapping>().ToList(),
                    Key = ContentTypeKeyUrl
                };

                //just saving for later
                MappingsStore.SaveMappings<SKColumnMapping>(MappingFor.Column, mappingResults, SKConstant.ColumnMappingPath);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage("PublishColumnMappings: saving column mappings completed.");
            }
        }

        /// <summary>
        /// Accepts every drop with a highlight adorner; Drop does the checking.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = System.Windows.DragDropEffects.All;
        }

        /// <summary>
        /// The dragged data is the source entry and TargetItem is the destination row. Either is
        /// cast directly, so other item types throw, and the exception is caught and logged. The
        /// destination is looked up by internal name and display name.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo.Data != null)
                {
                    var data = (PropertiesColumnMapping)dropInfo.Data;
                    var sourceColumn = (PropertiesColumnMapping)dropInfo.TargetItem;
                    if (sourceColumn != null)
                    {
                        var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == sourceColumn.InternalName && t.Name == sourceColumn.Name);

                        if (destColumn != null && destColumn.IsMulti)
                        {
                            // A multi-value destination ignores a name it already lists. New names
                            // go before the trailing null item, and their field is appended.
                            if (destColumn != null && !destColumn.MappedColumns.Contains(data.Name))
                            {
                                destColumn.MappedColumns.Insert(destColumn.MappedColumns.Count - 1, data.Name);
                                destColumn.MappedFields.Add(data.SourceField);
                                SourceColumns.FirstOrDefault(s => s.InternalName == data.InternalName && s.Name == data.Name).IsMapped = true;
                            }
                        }
                        else
                        {
                            // A single-value destination replaces its mapping with the dropped
                            // column and a one-field list; dropping the column it already has does
                            // nothing.
                            if (destColumn != null && destColumn.MappedColumn != data.Name)
                            {
                                destColumn.MappedColumn = data.Name;
                                destColumn.MappedFields = new List<SKField>() { data.SourceField };
                                SourceColumns.FirstOrDefault(s => s.InternalName == data.InternalName && s.Name == data.Name).IsMapped = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        #endregion Methods
    }
}
