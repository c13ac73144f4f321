/*
 * Builds the screen where a file system migration's source property names are linked to the target
 * list's columns by drag and drop. The constructor starts Initialize on a background task, which
 * resolves the mapping manager and calls PopulateData. PopulateData loads source names from a
 * saved column file or built-in defaults and fetches the target fields. It then either matches
 * them by name or merges the mapping saved under the target list's URL key. The drop and remove
 * methods keep each destination entry's MappedColumn, MappedColumns and MappedFields in step.
 * PublishColumnMappings sends the entries that have mapped fields to the parent view model and may
 * persist the source columns and the mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Messages;
using GongSolutions.Wpf.DragDrop;
using static System.String;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using PropertiesColumnMapping = Cyrenex.SPMigrator.WPF.App.Dialogs.PropertiesColumnMapping;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Templates;
using System.Windows.Input;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.Services.Extensions;
using Microsoft.Web.WebView2.Core;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemColumnMappings
{
    /// <summary>
    /// Implements the GongSolutions IDropTarget interface, so the drag-and-drop library calls
    /// DragOver and Drop when a source name is dragged onto a destination column row.
    /// </summary>
    public class FileSystemColumnMappingsViewModel : BaseWidgetScreen, IDropTarget
    {
        private BindableCollection<string> sourceColumns;

        public BindableCollection<string> SourceColumns
        {
            get => sourceColumns;
            set
            {
                sourceColumns = value;
                NotifyOfPropertyChange(() => SourceColumns);
            }
        }
        Guid CurrentVmId
        {
            get; set;
        }
        private ContentMigrationInputPackage InputDataPackage
        {
            get; set;
        }

        public FileSystemMigrationInputPackage FileSystemInputPackage { get; set; }

        private BindableCollection<PropertiesColumnMapping> destinationColumns;

        public BindableCollection<PropertiesColumnMapping> DestinationColumns
        {
            get => destinationColumns;
            set
            {
                destinationColumns = value;
                NotifyOfPropertyChange(() => DestinationColumns);
            }
        }


        IFileSystemMappingManager FileSystemMappingManager { get; set; }
        MigrationModule MigrationModule { get; set; }
        private Visibility showAddProperties;

        public Visibility ShowAddProperties
        {
            get => showAddProperties;
            set
            {
                showAddProperties = value;
                NotifyOfPropertyChange(() => ShowAddProperties);
            }
        }
        /// <summary>
        /// Target site URL followed by the target list URL, set in PopulateData; it is the key used
        /// both to read the saved mapping and to store it again on publish.
        /// </summary>
        private string MappingsListUrlKey { get; set; }

        public KeyValuePair<string, string> SelectedContentType { get; set; }

        private List<string> SourceColsByExcel { get; set; }

        public FileSystemColumnMappingsViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, System.Guid parentVmId, ContentMigrationInputPackage inputPackage, MigrationModule module)
            : base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            this.MigrationBaseFactory = migrationBaseFactory;
            this.EventAggregator = eventAggregator;
            this.MigrationConfig = migrationBaseFactory.MigrationConfig;
            this.InputDataPackage = inputPackage;
            this.MigrationModule = module;
            // Loading runs on a thread-pool task, so the constructor returns before any columns
            // exist; IsBusy reports the loading state meanwhile.
            Task.Run(() => Initialize(parentVmId));
        }

        public async Task Initialize(System.Guid parentVmId)
        {
            this.IsBusy = true;
            this.ParentViewModelId = parentVmId;
            CurrentVmId = Guid.NewGuid();

            // Must be resolved before PopulateData, because PopulateDefaultSourceColumns reads
            // saved columns through this manager.
            FileSystemMappingManager = IoC.Get<IFileSystemMappingManager>();
            await this.PopulateData(false);
            this.IsBusy = false;
        }





        /// <summary>
        /// Adds each key whose name is not already a source column, so duplicate names are skipped;
        /// the dictionary values are ignored.
        /// </summary>
        private void AddPropertiesFromFile(Dictionary<string, string> metadataProperyValue)
        {
            foreach (var metadataProperty in metadataProperyValue)
            {
                if (!SourceColumns.Contains(metadataProperty.Key))
                {
                    SourceColumns.Add(metadataProperty.Key);
                }
            }
        }


        /// <summary>
        /// Source names come from the manager's saved columns only when the json file under the
        /// user's AppData Cyrenex folder exists. If that yields null or no names, as with an
        /// existing file holding no columns, the built-in defaults are used instead.
        /// </summary>
        private void PopulateDefaultSourceColumns()
        {
            var columnMappingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex", "FileSystemColumnMapping.json");
            SourceColumns =
                File.Exists(columnMappingFilePath) ? new BindableCollection<string>(FileSystemMappingManager.GetAllColumns().Select(c => c.ColumnName).ToList()) : new BindableCollection<string>(SKConstant.FileSystemDefaultColumns);
            if (SourceColumns == null || SourceColumns.Count == 0)
                SourceColumns = new BindableCollection<string>(SKConstant.FileSystemDefaultColumns);
        }

        /// <summary>
        /// Marks the mouse event handled so it does not go on to other handlers, then reloads
        /// through the overload below.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault, MouseButtonEventArgs e)
        {
            e.Handled = true;
            await PopulateData(isResetToDefault);
        }

        /// <summary>
        /// Passing true discards any saved mapping and rebuilds the matches from names; false
        /// merges the saved mapping with the current target columns.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault)
        {
            try
            {
                this.IsBusy = true;
                this.MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching default mappings started.");

                PopulateDefaultSourceColumns();
                using (var commonServices = MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                {

                    // Target fields are read on a background task through the content factory for
                    // the target connection, site and list ID.
                    List<SKField> targetColumns = await Task.Run(() => SPContentFactory.Invoke(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.TargetList.ID, false));

                    // Each target field becomes an entry whose MappedColumns starts as a single
                    // null placeholder.
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(targetColumns.Select(CreatePropertyColumn).ToList());
                    MappingsListUrlKey = InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url;
                }

                var mappingResults = MappingsStore.GetSavedMappings<SKFileSystemPropertyMapping>(SKConstant.FileSystemPropPath, MappingsListUrlKey);


                if (mappingResults == null || isResetToDefault)
                {
                    // Kept in step with the foreach, so DestinationColumns[index] is the same
                    // entry as item.
                    var index = 0;
                    foreach (var item in DestinationColumns)
                    {
                        // The source name is lowercased and trimmed and compared with the
                        // lowercased internal name first, then the display name. For example, a
                        // source name of "Title " matches a column with internal name "title".
                        string clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Trim().Equals(item.InternalName.ToLower()));
                        if (clmName == null)
                            clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Trim().Equals(item.Name.ToLower()));

                        if (clmName != null)
                        {
                            // For a multi-value column the name goes in front of the null
                            // placeholder, turning [null] into [name, null].
                            if (item.IsMulti)
                            {
                                DestinationColumns[index].MappedColumns.Insert(0, clmName);
                                DestinationColumns[index].MappedColumn = clmName;
                            }
                            else
                                DestinationColumns[index].MappedColumn = clmName;

                            // The mapped field carries only the source name, stored as its
                            // InternalName.
                            DestinationColumns[index].MappedFields.Add(new SKField { InternalName = clmName });
                        }
                        index++;
                    }
                }
                else
                {
                    this.MigrationConfig.Logger.LogInfoMessage("PopulateData: Adding new columns to saved column mappings.");

                    // The freshly fetched target entries are kept aside while the saved entries
                    // become the displayed list.
                    BindableCollection<PropertiesColumnMapping> defaultDestColumns = DestinationColumns;
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(mappingResults.DestinationColumns.MapCollectionTo<SKModels.Mapping.PropertiesColumnMapping, PropertiesColumnMapping>().ToList());
                    foreach (var column in defaultDestColumns)
                    {
                        // A saved entry matches a target column when internal names are equal
                        // ignoring case and the Type strings are equal. Target columns with no
                        // match are matched by name (without trimming) and appended. Matched saved
                        // entries take the current display name.
                        var savedCol = DestinationColumns.FirstOrDefault(c => c.InternalName.ToLower().Equals(column.InternalName.ToLower()) && c.Type.Equals(column.Type));
                        if (savedCol == null)
                        {
                            string clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Equals(column.InternalName.ToLower()));

                            if (clmName == null)
                                clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Equals(column.Name.ToLower()));

                            if (clmName != null)
                            {
                                if (column.IsMulti)
                                {
                                    column.MappedColumns.Insert(0, clmName);
                                    column.MappedColumn = clmName;
                                }
                                else
                                    column.MappedColumn = clmName;

                                // The field list is replaced rather than appended to, so the new
                                // entry holds exactly one mapped field.
                                column.MappedFields = new List<SKField> { new SKField { InternalName = clmName } };
                            }

                            this.DestinationColumns.Add(column);
                        }
                        else
                        {
                            savedCol.Name = column.Name;
                        } 
                    }

                    // Saved entries whose column no longer exists in the target are pruned. For
                    // example, with 6 saved entries and 5 target columns, 6 > 5 triggers the pass
                    // and the stale entry is removed. The loop walks a copy because
                    // DestinationColumns is modified inside it.
                    if (defaultDestColumns.Count() < DestinationColumns.Count())
                    {

                        foreach (var column in DestinationColumns.ToList())
                        {
                            var exists = defaultDestColumns.FirstOrDefault(dc => dc.InternalName.ToLower().Equals(column.InternalName.ToLower()) && dc.Type.Equals(column.Type));
                            if (exists == null)
                                DestinationColumns.Remove(column);
                        }
                    }


                }

                this.MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching default mappings completed.");
            }
            catch (Exception ex)
            {
                // Failures go to the UI as an exception message tagged with the migration config
                // ID and are also logged; IsBusy is cleared in every case.
                this.EventAggregator.PublishOnUIThread(new ExceptionPublishMessage()
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = ex,
                    ExceptionMsg = ex.Message
                });
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Every drag is accepted and the row under the pointer is highlighted.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }


        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo.Data != null)
                {
                    // The dragged data is expected to be a source column name; data of another
                    // type raises an exception that the catch below logs.
                    string sourceString = (string)dropInfo.Data;
                    var targetCol = (PropertiesColumnMapping)dropInfo.TargetItem;
                    if (targetCol != null)
                    {
                        // The bound row is looked up again in DestinationColumns by both internal
                        // and display name.
                        var destinationColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == targetCol.InternalName && t.Name == targetCol.Name);
                        if (destinationColumn != null && destinationColumn.IsMulti)
                        {
                            // Multi-value columns ignore a name that is already mapped.
                            if (!destinationColumn.MappedColumns.Contains(sourceString))
                            {
                                // MappedColumn takes the first non-empty name already in the list,
                                // computed before the insert. For example, with [A, null] it
                                // becomes A, and B is then inserted at index 1, giving [A, B,
                                // null].
                                destinationColumn.MappedColumn = destinationColumn.MappedColumns.FirstOrDefault(s => !IsNullOrEmpty(s));
                                // Inserting at Count - 1 keeps the trailing null placeholder last.
                                destinationColumn.MappedColumns.Insert(destinationColumn.MappedColumns.Count - 1, sourceString);
                                destinationColumn.MappedFields.Add(new SKField { InternalName = sourceString });
                            }
                        }
                        else if (destinationColumn != null && (destinationColumn.MappedColumn != sourceString))
                        {
                            // A single-value column gets the new name as its only mapping;
                            // dropping the name it already has changes nothing.
                            destinationColumn.MappedColumn = sourceString;
                            destinationColumn.MappedFields = new List<SKField> { new SKField { InternalName = sourceString } };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
        }


        /// <summary>
        /// Resets the entry to the empty state CreatePropertyColumn builds: no mapped column, a
        /// one-null placeholder list and no mapped fields.
        /// </summary>
        public void RemoveMapping(PropertiesColumnMapping column)
        {
            var destinationColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);
            if (destinationColumn != null)
            {
                destinationColumn.MappedColumn = null;
                destinationColumn.MappedColumns = new BindableCollection<string> { null };
                destinationColumn.MappedFields = new List<SKField>();
            }
        }


        public void RemoveMultiColumnMapping(string columnName, PropertiesColumnMapping column)
        {
            if (!IsNullOrEmpty(columnName))
            {
                try
                {
                    // For "Enterprise Keywords" the field to drop is the one named
                    // "TaxKeywordTaxHTField". Otherwise it is the one whose display name, or
                    // internal name when that is null, equals the column name ignoring case.
                    var mappedField = column.MappedFields.FirstOrDefault(i => columnName == "Enterprise Keywords" ? "TaxKeywordTaxHTField".Equals(i.DisplayName ?? i.InternalName) : (i.DisplayName ?? i.InternalName ?? string.Empty).ToLowerInvariant() == columnName.ToLowerInvariant());
                    var destinationColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);
                    destinationColumn.MappedColumns.Remove(columnName);
                    // If the removed name was the displayed mapping, the displayed mapping is
                    // cleared.
                    if (!destinationColumn.MappedColumns.Contains(destinationColumn.MappedColumn)) destinationColumn.MappedColumn = null;
                    DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name).MappedFields.Remove(mappedField);
                    // Raised again so bindings on DestinationColumns refresh after the edits made
                    // inside its entries.
                    NotifyOfPropertyChange(() => DestinationColumns);
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex);
                }
            }
        }

        public void RemoveSourceProperty(string property)
        {
            // Built-in default source names cannot be removed; other names are removed from the
            // source list and from every destination entry.
            if (!SKConstant.FileSystemDefaultColumns.Contains(property))
            {
                SourceColumns.Remove(property);
                // The property is removed from every column's mapped lists and fields.
                foreach (var col in DestinationColumns)
                {
                    col.MappedColumns?.Remove(property);
                    col.MappedFields?.RemoveAll(f => f.InternalName == property);
                    if (col.MappedColumn == property)
                    {
                        // When the removed name was displayed, the first remaining non-empty name
                        // is shown, or null if none is left.
                        col.MappedColumn = col.MappedColumns?.FirstOrDefault(s => !IsNullOrEmpty(s));
                    }
                }
            }
        }

        /// <summary>
        /// A null field yields a blank entry; otherwise the entry copies the field's names, type
        /// and flags and keeps the field as SourceField for publishing.
        /// </summary>
        private PropertiesColumnMapping CreatePropertyColumn(SKField field)
        {
            return field == null ? new PropertiesColumnMapping() : (new PropertiesColumnMapping
            {
                Name = field.DisplayName,
                InternalName = field.InternalName,
                IsMulti = field.AllowMultipleValues.GetValueOrDefault(),
                Type = field.FieldTypeAsString,
                IsUnique = field.EnforceUniqueValues,
                IsRequired = field.Required,
                SourceField = field,
                MappedColumns = new BindableCollection<string> { null },
                MappedFields = new List<SKField>()
            });
        }

        public void PublishColumnMappings()
        {
            try
            {
                // The source column file is rewritten, deleting first and then saving the current
                // list. This is skipped for multiple-files migration and when SourceColsByExcel is
                // set.
                if (MigrationModule != MigrationModule.MultipleFilesMigration && SourceColsByExcel == null)
                {
                    FileSystemMappingManager.DeleteColumns();
                    FileSystemMappingManager.SaveColumns(SourceColumns.ToList());
                }
                var mappingsSelected = new FileSystemColumnMappingMessage();
                foreach (var item in DestinationColumns)
                {
                    // Only entries with at least one mapped field are sent, each pairing the
                    // target field with its mapped source fields.
                    if (item.MappedFields.Count > 0)
                        mappingsSelected.ColumnMappings.Add(new SKFieldMappingInfo { DestField = item.SourceField, MappedSourceFields = item.MappedFields });
                }
                // The message carries the parent's ID so the parent view model can recognise it.
                mappingsSelected.ViewModelId = ParentViewModelId;
                this.EventAggregator.PublishOnUIThread(mappingsSelected);
                SKFileSystemPropertyMapping fileSystemMap = new SKFileSystemPropertyMapping()
                {
                    Key = MappingsListUrlKey,
                    SourceColumns = SourceColumns.ToList(),
                    DestinationColumns = DestinationColumns.MapCollectionTo<PropertiesColumnMapping, SKModels.Mapping.PropertiesColumnMapping>().ToList()
                };
                // The mapping is stored under MappingsListUrlKey for later PopulateData calls,
                // except in the multiple-files and EFile modules.
                if (MigrationModule != MigrationModule.MultipleFilesMigration && MigrationModule != MigrationModule.EFile)
                    MappingsStore.SaveMappings(MappingFor.FileSystem, fileSystemMap, SKConstant.FileSystemPropPath);
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }

        }
    }
}
