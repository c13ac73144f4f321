/*
 * A view model for a dialog in which the user maps source metadata column names onto the fields of
 * a target SharePoint list, mostly by drag and drop. The source names come from a
 * spreadsheet-supplied list, a saved column list, built-in defaults, or properties read from a
 * chosen Office or PDF file. Initialize resolves the mapping and Excel managers and then calls
 * PopulateData. PopulateData fills both sides and either matches columns by name or merges
 * previously saved mappings. Drop, the Remove methods and the add-property dialogs edit the shared
 * SourceColumns and DestinationColumns collections. PublishColumnMappings then saves the result
 * and sends the mapped fields to the parent view model.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class FileSystemPropertyMappingDialogViewModel : DialogBase, IDropTarget
    {
        #region Properties
        /// <summary>
        /// Backing field for the list of source column names shown for dragging; it is replaced
        /// wholesale in several places, so the setter raises change notification.
        /// </summary>
        private BindableCollection<string> sourceColumns;
        public BindableCollection<string> SourceColumns
        {
            get { return sourceColumns; }
            set
            {
                sourceColumns = value;
                NotifyOfPropertyChange(() => SourceColumns);
            }
        }
        /// <summary>
        /// Backing field for the target-side rows, one per target list field, each holding the
        /// source columns mapped onto it.
        /// </summary>
        private BindableCollection<PropertiesColumnMapping> destinationColumns;

        /// <summary>
        /// Generated in Initialize and handed to the add-property dialog it opens.
        /// </summary>
        private Guid CurrentVmId { get; set; }
        private ContentMigrationInputPackage InputDataPackage { get; set; }
        public FileSystemMigrationInputPackage FileSystemInputPackage { get; set; }
        public BindableCollection<PropertiesColumnMapping> DestinationColumns
        {
            get { return destinationColumns; }
            set
            {
                destinationColumns = value;
                NotifyOfPropertyChange(() => DestinationColumns);
            }
        }
        private AddPropertyDialogViewModel addPropertyDialog;
        public AddPropertyDialogViewModel AddPropertyDialog
        {
            get { return addPropertyDialog; }
            set
            {
                addPropertyDialog = value;
                NotifyOfPropertyChange(() => AddPropertyDialog);
            }
        }
        /// <summary>
        /// Resolved through IoC in Initialize, so it is only set once Initialize has run.
        /// </summary>
        private IFileSystemMappingManager FileSystemMappingManager { get; set; }
        private MigrationModule MigrationModule { get; set; }
        private Visibility showAddProperties;
        public Visibility ShowAddProperties
        {
            get { return showAddProperties; }
            set { showAddProperties = value; NotifyOfPropertyChange(() => ShowAddProperties); }
        }
        /// <summary>
        /// Key under which mappings are saved and looked up, built as the target list's site URL
        /// followed by its list URL.
        /// </summary>
        private string MappingsListUrlKey { get; set; }
        public KeyValuePair<string, string> SelectedContentType { get; set; }
        /// <summary>
        /// When not null, this list replaces the computed source columns, and PublishColumnMappings
        /// skips saving columns to the mapping manager.
        /// </summary>
        private List<string> SourceColsByExcel { get; set; }
        private IExcelManager ExcelManager { get; set; }
        #endregion

        #region Constructor        
        /// <summary>
        /// Stores its arguments and starts Initialize on a thread-pool task without awaiting it, so
        /// the constructor returns before any data is loaded.
        /// </summary>
        public FileSystemPropertyMappingDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid parentVmId, ContentMigrationInputPackage inputPackage, MigrationModule migrationModule, List<string> srcColsByExcel)
        {
            MigrationBaseFactory = migrationBaseFactory;
            EventAggregator = eventAggregator;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            InputDataPackage = inputPackage;
            SourceColsByExcel = srcColsByExcel;
            MigrationModule = migrationModule;
            Task.Run(() => Initialize(parentVmId));
        }

        /// <summary>
        /// Only stores its arguments, including the content type whose fields PopulateData reads on
        /// the document-library path; it does not start Initialize.
        /// </summary>
        public FileSystemPropertyMappingDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, FileSystemMigrationInputPackage inputPackage, MigrationModule migrationModule, KeyValuePair<string, string> selectedContentType)
        {
            MigrationBaseFactory = migrationBaseFactory;
            EventAggregator = eventAggregator;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            FileSystemInputPackage = inputPackage;
            MigrationModule = migrationModule;
            SelectedContentType = selectedContentType;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Marks the dialog busy and resolves the managers before PopulateData runs, because
        /// PopulateDefaultSourceColumns calls the Excel manager and the mapping manager.
        /// </summary>
        public async Task Initialize(Guid parentVmId)
        {
            this.IsBusy = true;
            this.ParentViewModelId = parentVmId;
            this.CurrentVmId = Guid.NewGuid();
            this.FileSystemMappingManager = IoC.Get<IFileSystemMappingManager>();
            this.ExcelManager = IoC.Get<IExcelManager>();
            await PopulateData(false);
            this.IsBusy = false;
        }

        /// <summary>
        /// Adds each property name (the dictionary key) that is not already a source column; the
        /// values are ignored.
        /// </summary>
        private void AddPropertiesFromFile(Dictionary<string, string> metadataProperyValue)
        {
            foreach (var item in metadataProperyValue)
            {
                if (!SourceColumns.Contains(item.Key))
                {
                    SourceColumns.Add(item.Key);
                }
            }
        }

        /// <summary>
        /// Chooses source columns by module. For FileSystemToDocLibrary they are read from the
        /// input package's spreadsheet sheet. For the IQ2, Avedas, TLV and VEDocMgr modules only
        /// the add-properties control is hidden. Otherwise they are loaded from the saved column
        /// list or the defaults.
        /// </summary>
        private async Task PopulateDefaultSourceColumns()
        {
            if (MigrationModule == MigrationModule.FileSystemToDocLibrary)
            {
                ShowAddProperties = Visibility.Collapsed;
                var columns = await ExcelManager.GetExcelColumnsAsync(FileSystemInputPackage.FilePath, FileSystemInputPackage.SheetName);
                this.SourceColumns = new BindableCollection<string>(columns);
            }
            else
            {
                if (MigrationModule == MigrationModule.FileSystemIQ2Library || MigrationModule == MigrationModule.FileSystemAvedas2Library || MigrationModule == MigrationModule.FileSystemVEDocMgrTLVToLibrary || MigrationModule == MigrationModule.VEDocMgrToLibrary)
                {
                    ShowAddProperties = Visibility.Collapsed;
                }
                else
                {
                    // The saved list from the mapping manager is used only if this JSON file
                    // exists under the user's application data folder; otherwise
                    // SKConstant.FileSystemDefaultColumns is used.
                    var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex", "FileSystemColumnMapping.json");
                    this.SourceColumns = File.Exists(filePath) ? new BindableCollection<string>(FileSystemMappingManager.GetAllColumns().Select(c => c.ColumnName).ToList()) : new BindableCollection<string>(SKConstant.FileSystemDefaultColumns);
                }
                // Fallback for the non-spreadsheet branches: if nothing was loaded, including the
                // modules above that never set SourceColumns here, the defaults are used.
                if (SourceColumns == null || SourceColumns.Count == 0) SourceColumns = new BindableCollection<string>(SKConstant.FileSystemDefaultColumns);
            }
        }

        /// <summary>
        /// Overload bound to a mouse event; marking the routed event handled stops it from
        /// travelling further before the reload starts.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault, MouseButtonEventArgs e)
        {
            e.Handled = true;
            await PopulateData(isResetToDefault);
        }

        /// <summary>
        /// Reloads both sides. Failures are published to the UI as an ExceptionPublishMessage and
        /// logged, and the busy flag is always cleared in finally.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault)
        {
            try
            {
                this.IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching default mappings started.");
                // Spreadsheet-supplied columns take priority over anything
                // PopulateDefaultSourceColumns would compute.
                if (SourceColsByExcel != null) SourceColumns = new BindableCollection<string>(SourceColsByExcel);
                else await PopulateDefaultSourceColumns();
                if (MigrationModule == MigrationModule.FileSystemToDocLibrary)
                {
                    // Target fields for the document-library module come from
                    // FileSystemInputPackage; the other modules read InputDataPackage instead.
                    var targetNodes = await Task.Run(() => SPContentFactory.Invoke(FileSystemInputPackage.TargetConnection, FileSystemInputPackage.TargetSiteUrl, this.MigrationBaseFactory).GetColumnMappingFields(FileSystemInputPackage.TargetList.ID));
                    // Hidden fields are dropped unless their internal name is in
                    // SKConstant.FieldItemsMigrationRequired.
                    targetNodes = targetNodes.Where(node => !node.Hidden || SKConstant.FieldItemsMigrationRequired.Contains(node.InternalName)).ToList();
                    var destContentTypeFields = await Task.Run(() => SPContentFactory.Invoke(FileSystemInputPackage.TargetConnection, FileSystemInputPackage.TargetSiteUrl, this.MigrationBaseFactory).GetContentTypeFields(FileSystemInputPackage.TargetList, SelectedContentType.Value));
                    // The fields of the selected content type are passed with the list fields to
                    // SKHelper.SetReqAttrForMappings, and its result replaces the list before the
                    // rows are built.
                    targetNodes = SKHelper.SetReqAttrForMappings(targetNodes, destContentTypeFields);
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(targetNodes.Select(CreatePropertyColumn).ToList());
                    MappingsListUrlKey = FileSystemInputPackage.TargetList.SiteUrl + FileSystemInputPackage.TargetList.Url;
                }
                else
                {
                    using (var migrationHelper = this.MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                    {
                        // Non-document-library path: all column-mapping fields of the input
                        // package's target list become rows, with no hidden-field filter.
                        var targetColumns = await Task.Run(() => SPContentFactory.Invoke(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, this.MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.TargetList.ID));
                        DestinationColumns = new BindableCollection<PropertiesColumnMapping>(targetColumns.Select(CreatePropertyColumn).ToList());
                        MappingsListUrlKey = InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url;
                    }
                }

                // Loads any mappings saved earlier under MappingsListUrlKey.
                var mappingResults = MappingsStore.GetSavedMappings<SKFileSystemPropertyMapping>(SKConstant.FileSystemPropPath, MappingsListUrlKey);
                // Automatic name matching runs when nothing is saved, when a reset is requested,
                // or for the two modules FileSystemToDocLibrary and FileSystemLibraryToLibrary,
                // which always ignore saved mappings.
                if (mappingResults == null || isResetToDefault || MigrationModule == MigrationModule.FileSystemToDocLibrary || MigrationModule == MigrationModule.FileSystemLibraryToLibrary)
                {
                    int i = 0;
                    foreach (var item in DestinationColumns)
                    {
                        // A source column matches if, lower-cased and trimmed, it equals the
                        // field's internal name; the display name is tried only when no internal
                        // name matches. For example, source "  Title " matches a field with
                        // internal name "Title".
                        var clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Trim().Equals(item.InternalName.ToLower()));
                        if (clmName == null) clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Trim().Equals(item.Name.ToLower()));
                        if (clmName != null)
                        {
                            // Multi-value rows start with MappedColumns as {null}, so inserting at
                            // index 0 gives {"Title", null} and keeps the empty slot last.
                            if (item.IsMulti)
                            {
                                DestinationColumns[i].MappedColumns.Insert(0, clmName);
                                DestinationColumns[i].MappedColumn = clmName;
                            }
                            else DestinationColumns[i].MappedColumn = clmName;
                            // Each match also records the source name as an SKField, which is what
                            // PublishColumnMappings sends.
                            DestinationColumns[i].MappedFields.Add(new SKField() { InternalName = clmName });
                        }
                        i++;
                    }
                }
                else
                {
                    MigrationConfig.Logger.LogInfoMessage("PopulateData: Adding new columns to saved column mappings.");
                    // Add the new column(s) from default mappings to the actual mappings
                    var defaultDestColumns = DestinationColumns;
                    // Saved rows, converted from the stored model type to the UI type, replace the
                    // freshly built rows; the fresh rows are kept in defaultDestColumns for
                    // comparison.
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(mappingResults.DestinationColumns.MapCollectionTo<SKModels.Mapping.PropertiesColumnMapping, PropertiesColumnMapping>().ToList());
                    foreach (var column in defaultDestColumns)
                    {
                        // A saved row counts as the same field when its internal name matches
                        // case-insensitively and its type matches exactly.
                        var savedCol = DestinationColumns.FirstOrDefault(c => c.InternalName.ToLower().Equals(column.InternalName.ToLower()) && c.Type.Equals(column.Type));

                        if (savedCol == null)
                        {
                            // try search in all source columns.                            
                            var clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Equals(column.InternalName.ToLower()));
                            // Fields new to the target list are auto-matched like the reset path,
                            // except that source names are not trimmed here, and are then
                            // appended.
                            if (clmName == null) clmName = SourceColumns.FirstOrDefault(sc => sc.ToLower().Equals(column.Name.ToLower()));
                            if (clmName != null)
                            {
                                if (column.IsMulti)
                                {
                                    column.MappedColumns.Insert(0, clmName);
                                    column.MappedColumn = clmName;
                                }
                                else column.MappedColumn = clmName;
                                column.MappedFields = new List<SKField>() { new SKField() { InternalName = clmName } };
                            }

                            DestinationColumns.Add(column);
                        }
                        else
                        {
                            // For a field that already has a saved row, only its display name is
                            // refreshed from the target list; its saved mappings are kept.
                            savedCol.Name = column.Name;
                        }
                    }

                    // Remove if any old column that no longer exists
                    if (defaultDestColumns.Count() < DestinationColumns.Count())
                    {
                        // Runs only when saved rows outnumber the current target fields. It then
                        // removes saved rows whose internal name and type no longer exist on the
                        // target list, iterating over a copy so removal is allowed.
                        foreach (var column in DestinationColumns.ToList())
                        {
                            if (defaultDestColumns.FirstOrDefault(dc => dc.InternalName.ToLower().Equals(column.InternalName.ToLower()) && dc.Type.Equals(column.Type)) == null)
                                DestinationColumns.Remove(column);
                        }
                    }
                }

                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching default mappings completed.");
            }
            catch (Exception ex)
            {
                // Errors are reported against the migration configuration's Id, not against this
                // dialog's view model ids.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = ex.Message });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// async void so it can be bound directly as a UI action. On OK, the returned
        /// AddPropertyMessage's property name becomes a source column unless it is already present.
        /// </summary>
        public async void ShowAddPropertyDialog()
        {
            AddPropertyDialog = new AddPropertyDialogViewModel(CurrentVmId);
            var dialogResult = await this.DialogManager.ShowModalPopup(AddPropertyDialog, this);
            if (dialogResult.Result == MetroDialogManager.MetroDialogResult.Ok)
            {
                var message = (AddPropertyMessage)dialogResult.Data;
                if (!SourceColumns.Contains(message.Property))
                {
                    SourceColumns.Add(message.Property);
                }
            }
        }

        /// <summary>
        /// Lets the user pick one document and adds its property names as source columns. Any
        /// exception, such as a duplicate key from ReadOfficeFileProperties, is published to the UI
        /// with a prefixed message and logged.
        /// </summary>
        public void ShowWindowsDialog()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    Filter = "Office Document Files|*.doc;*.docx;*.docm;*.dot;*.dotx;*.xls;*.xlsx;*.xlsm;*.xlsb;*.xla;*.xlam;*.ppt;*.pptx;*.pptm;*.vsd|PDF Files |*.pdf*|All Files (*.*)|*.*",
                    Title = "Select File",
                    Multiselect = false
                };
                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    // The extension is compared exactly, so only a lowercase ".pdf" goes to the
                    // PDF reader; every other file is opened as an Office document.
                    var metadataDictionary = Path.GetExtension(openFileDialog.FileName) == ".pdf" ? ReadPDFCustomProperties(openFileDialog.FileName) : ReadOfficeFileProperties(openFileDialog.FileName);
                    if (metadataDictionary != null)
                    {
                        AddPropertiesFromFile(metadataDictionary);
                    }


                }
            }

            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = "Unable to read custom properties. Error details: " + ex.Message });
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the document's custom properties through the COM component created from the CLSID
        /// below, then adds every name in SKConstant.FileSummaryProperties with an empty value.
        /// Dictionary.Add throws if a name appears twice, and this method does not catch that.
        /// </summary>
        private Dictionary<string, string> ReadOfficeFileProperties(string filePath)
        {
            Dictionary<string, string> summaryProperties = new Dictionary<string, string>();
            DSOFile.OleDocumentProperties docProperties;
            //Type representing the CLSID of the SummaryProperties COM object.
            Type oType = Marshal.GetTypeFromCLSID(new Guid("58968145-CF05-4341-995F-2EE093F6ABA3"));
            //Instatiating SummaryProperties with the CLSID.
            docProperties = (DSOFile.OleDocumentProperties)Activator.CreateInstance(oType);
            // Opened with the second argument false and the default open options.
            docProperties.Open(filePath, false,
            DSOFile.dsoFileOpenOptions.dsoOptionDefault);
            // Values are turned into strings with Convert.ToString, but the caller uses only the
            // names.
            foreach (DSOFile.CustomProperty metadata in docProperties.CustomProperties)
            {
                summaryProperties.Add(metadata.Name, Convert.ToString(metadata.get_Value()));
            }
            foreach (string metadata in SKConstant.FileSummaryProperties)
            {
                summaryProperties.Add(metadata, string.Empty);
            }
            return summaryProperties;
        }

        /// <summary>
        /// Copies the PDF's document information dictionary (reader.Info). Errors are only logged,
        /// and whatever dictionary has been built so far is returned, which is empty if reading
        /// fails early.
        /// </summary>
        private Dictionary<string, string> ReadPDFCustomProperties(string filePath)
        {
            var properties = new Dictionary<string, string>();
            try
            {
                PdfReader reader = new PdfReader(filePath);

                // The stamper writes to an in-memory stream that is discarded, so the source file
                // is not modified.
                using (var stream = new MemoryStream())
                {
                    using (var stamper = new PdfStamper(reader, stream))
                    {
                        properties = new Dictionary<string, string>(reader.Info);
                        stamper.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }

            return properties;
        }

        /// <summary>
        /// Accepts every drag over a target and highlights it, so rejection happens only inside
        /// Drop.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// The dragged data must be a source column name (string) and the drop target a mapping
        /// row. A failed cast lands in the catch and is only logged.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo.Data != null)
                {
                    var sourceItem = (string)dropInfo.Data;
                    var srcColumn = (PropertiesColumnMapping)dropInfo.TargetItem;
                    if (srcColumn != null)
                    {
                        // The row is found again in DestinationColumns by matching both internal
                        // name and display name.
                        var column = DestinationColumns.FirstOrDefault(t => t.InternalName == srcColumn.InternalName && t.Name == srcColumn.Name);
                        if (column != null && column.IsMulti)
                        {
                            if (!column.MappedColumns.Contains(sourceItem))
                            {
                                // For multi-value rows a name already present is ignored;
                                // otherwise MappedColumn is set to the first non-empty existing
                                // entry.
                                column.MappedColumn = column.MappedColumns.FirstOrDefault(s => !string.IsNullOrEmpty(s));
                                // Inserting at Count - 1 keeps the trailing placeholder last:
                                // {null} becomes {"Author", null}, then {"Author", "Date", null}.
                                column.MappedColumns.Insert(column.MappedColumns.Count - 1, sourceItem);
                                column.MappedFields.Add(new SKField() { InternalName = sourceItem });
                            }
                        }
                        else if (column != null && column.MappedColumn != sourceItem)
                        {
                            // A single-value row is overwritten, and its field list is replaced so
                            // it holds only the new source. Dropping the name that is already
                            // mapped changes nothing.
                            column.MappedColumn = sourceItem;
                            column.MappedFields = new List<SKField>() { new SKField() { InternalName = sourceItem } };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Resets a row to the same empty state CreatePropertyColumn gives a new row: no mapped
        /// column, a single null placeholder, and no fields.
        /// </summary>
        public void RemoveMapping(PropertiesColumnMapping column)
        {
            var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);
            if (destColumn != null)
            {
                destColumn.MappedColumn = null;
                destColumn.MappedColumns = new BindableCollection<string>() { null };
                destColumn.MappedFields = new List<SKField>();
            }
        }

        /// <summary>
        /// Removes one source name from a multi-value row. The matching SKField is looked up by
        /// display name, or by internal name if there is none, compared case-insensitively.
        /// "Enterprise Keywords" is matched against "TaxKeywordTaxHTField" instead.
        /// </summary>
        public void RemoveMultiColumnMapping(string columnName, PropertiesColumnMapping column)
        {
            if (!string.IsNullOrEmpty(columnName))
            {
                try
                {
                    var removedValue = column.MappedFields.FirstOrDefault(i => columnName == "Enterprise Keywords" ? "TaxKeywordTaxHTField".Equals(i.DisplayName ?? i.InternalName) : (i.DisplayName ?? i.InternalName ?? string.Empty).ToLowerInvariant() == columnName.ToLowerInvariant());
                    var destColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);

                    destColumn.MappedColumns.Remove(columnName);
                    // MappedColumn is cleared only when it no longer appears among the remaining
                    // entries.
                    if (!destColumn.MappedColumns.Contains(destColumn.MappedColumn)) destColumn.MappedColumn = null;
                    DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name).MappedFields.Remove(removedValue);
                    // Raised explicitly because item changes inside the collection do not trigger
                    // the property's setter.
                    NotifyOfPropertyChange(() => DestinationColumns);
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Names in SKConstant.FileSystemDefaultColumns are never removed. For any other name,
        /// every row that uses it is unmapped: multi-value rows lose just that entry, and
        /// single-value rows are fully reset.
        /// </summary>
        public void RemoveSourceProperty(string property)
        {
            if (!SKConstant.FileSystemDefaultColumns.Contains(property))
            {
                SourceColumns.Remove(property);
                foreach (var column in DestinationColumns)
                {
                    if (column.IsMulti && column.MappedColumns != null && column.MappedColumns.Contains(property))
                    {
                        RemoveMultiColumnMapping(property, column);
                    }
                    else if (column.MappedColumn == property)
                    {
                        column.MappedColumn = null;
                        column.MappedColumns = new BindableCollection<string>() { null };
                        column.MappedFields = new List<SKField>();
                    }
                }
            }
        }

        /// <summary>
        /// Builds an empty mapping row from a target field. A null field gives a blank row, and a
        /// null AllowMultipleValues counts as single-value. The original field is kept as
        /// SourceField so it can be sent as the destination.
        /// </summary>
        private PropertiesColumnMapping CreatePropertyColumn(SKField field)
        {
            if (field == null) return new PropertiesColumnMapping();
            else return new PropertiesColumnMapping()
            {
                Name = field.DisplayName,
                InternalName = field.InternalName,
                IsMulti = field.AllowMultipleValues ?? false,
                Type = field.FieldTypeAsString,
                IsUnique = field.EnforceUniqueValues,
                IsRequired = field.Required,
                MappedColumns = new BindableCollection<string>() { null },
                MappedFields = new List<SKField>(),
                SourceField = field
            };
        }

        /// <summary>
        /// Errors are only logged here, so a failure leaves the dialog open with nothing published.
        /// </summary>
        public void PublishColumnMappings()
        {
            try
            {
                // The source column list is replaced (deleted, then saved) only for modules other
                // than FileSystemToDocLibrary and only when the columns did not come from a
                // spreadsheet. That saved list is what PopulateDefaultSourceColumns reads next
                // time.
                if (MigrationModule != MigrationModule.FileSystemToDocLibrary && SourceColsByExcel == null)
                {
                    FileSystemMappingManager.DeleteColumns();
                    FileSystemMappingManager.SaveColumns(SourceColumns.ToList());
                }
                FileSystemColumnMappingMessage message = new FileSystemColumnMappingMessage();
                foreach (var item in DestinationColumns)
                {
                    // Only rows with at least one mapped field are sent; each pairs the target
                    // field with its mapped source fields.
                    if (item.MappedFields.Count > 0)
                        message.ColumnMappings.Add(new SKFieldMappingInfo() { DestField = item.SourceField, MappedSourceFields = item.MappedFields });
                }
                message.ViewModelId = this.ParentViewModelId;

                SKFileSystemPropertyMapping saveMapping = new SKFileSystemPropertyMapping()
                {
                    Key = MappingsListUrlKey,
                    SourceColumns = SourceColumns.ToList(),
                    DestinationColumns = DestinationColumns.MapCollectionTo<PropertiesColumnMapping, SKModels.Mapping.PropertiesColumnMapping>().ToList()
                };
                // Mappings are saved under MappingsListUrlKey except for the two modules that
                // PopulateData always re-matches automatically.
                if (MigrationModule != MigrationModule.FileSystemToDocLibrary && MigrationModule != MigrationModule.FileSystemLibraryToLibrary) MappingsStore.SaveMappings(MappingFor.FileSystemToLibrary, saveMapping, SKConstant.FileSystemPropPath);
                // The message, addressed to the parent view model id, is handed to Proceed from
                // DialogBase.
                Proceed(message);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }
        #endregion
    }

}
