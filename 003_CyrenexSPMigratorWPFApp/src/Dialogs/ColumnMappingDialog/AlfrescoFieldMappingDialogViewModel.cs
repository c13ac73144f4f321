/*
 * Backs a dialog where Alfresco source properties are mapped onto SharePoint target list columns,
 * either by automatic name matching or by drag and drop. PopulateData loads the target list's
 * fields as destination columns and reads any mapping saved under a key built from the source and
 * target lists. It then rebuilds the source columns from the Alfresco aspects and properties
 * passed in, and either auto-maps them or restores the saved destination columns. The unfiltered
 * source list is kept aside so the content type selector can show all columns or one aspect's
 * columns. Drop and the two remove methods edit the mapping state in place, and
 * PublishColumnMappings saves both column lists and sends the target and source field pairs to the
 * parent view model.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ColumnMappingDialog
{
    using GongSolutions.Wpf.DragDrop;
    using Constant = Cyrenex.SPMigrator.Alfresco.Constant;
    using Cyrenex.SPMigrator.Alfresco.Models;
    using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
    using Cyrenex.SPMigrator.Helper;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
    using Cyrenex.SPMigrator.Helper.ViewModel;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Mapping;
    using Cyrenex.SPMigrator.SKModels.SharePoint;
    using Cyrenex.SPMigrator.Services.Extensions;
    using Caliburn.Micro;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Cyrenex.SPMigrator.WPF.App.Messages;
    using Cyrenex.SPMigrator.Helper.Common;
    using PropertiesColumnMapping = Cyrenex.SPMigrator.WPF.App.Dialogs.PropertiesColumnMapping;

    /// <summary>
    /// Implements the GongSolutions IDropTarget interface so the view's drag-and-drop handler calls
    /// DragOver and Drop on this view model.
    /// </summary>
    public class AlfrescoFieldMappingDialogViewModel : DialogBase, IDropTarget
    {
        #region Private Fields

        private ContentMigrationInputPackage _inputDataPackage;
        /// <summary>
        /// Full, unfiltered list of source columns; ContentTypeSelectionChanged builds
        /// SourceColumns from it, so anything added only to SourceColumns is lost on the next
        /// selection change.
        /// </summary>
        private List<PropertiesColumnMapping> _rawSourceColumns;
        /// <summary>
        /// Key that mappings are saved and loaded under; built once in the constructor from the
        /// source and target lists.
        /// </summary>
        private string _mppingKey;
        /// <summary>
        /// Aspect names that are fetched one by one from the Alfresco service; null means only the
        /// default columns are offered.
        /// </summary>
        private List<string> _alfrescoAspects;
        /// <summary>
        /// Extra properties appended after the aspects; when this list is empty, the default
        /// columns are appended instead.
        /// </summary>
        private List<Cyrenex.SPMigrator.Alfresco.Models.Property> _aspectsProperties;
        private IAlfrescoService _alfrescoService;
        /// <summary>
        /// Rebuilt by PrepareMappings just before publishing.
        /// </summary>
        private List<SKFieldMappingInfo> _columnMappings;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Content type currently chosen in the selector; ContentTypeSelectionChanged filters
        /// SourceColumns by it.
        /// </summary>
        private ContentType selectedContentType;

        public ContentType SelectedContentType
        {
            get { return selectedContentType; }
            set
            {
                selectedContentType = value;
                NotifyOfPropertyChange(() => SelectedContentType);
            }
        }

        /// <summary>
        /// Always starts with an "All" entry; PopulateSourceColumns appends one entry per aspect
        /// that has properties.
        /// </summary>
        private BindableCollection<ContentType> contentTypes;

        public BindableCollection<ContentType> ContentTypes
        {
            get { return contentTypes; }
            set
            {
                contentTypes = value;
                NotifyOfPropertyChange(() => ContentTypes);
            }
        }

        /// <summary>
        /// The visible and possibly filtered source columns, shown as the drag sources.
        /// </summary>
        private BindableCollection<PropertiesColumnMapping> sourceColumns;

        public BindableCollection<PropertiesColumnMapping> SourceColumns
        {
            get { return sourceColumns; }
            set
            {
                sourceColumns = value;
                NotifyOfPropertyChange(() => SourceColumns);
            }
        }

        /// <summary>
        /// Target list columns; each one holds its mapped source names and fields.
        /// </summary>
        private BindableCollection<PropertiesColumnMapping> destinationColumns;

        public BindableCollection<PropertiesColumnMapping> DestinationColumns
        {
            get { return destinationColumns; }
            set
            {
                destinationColumns = value;
                NotifyOfPropertyChange(() => DestinationColumns);
            }
        }

        /// <summary>
        /// Toggled by MenuDisplay; MenuImage follows it.
        /// </summary>
        private bool isMenuExpandend;

        public bool IsMenuExpandend
        {
            get { return isMenuExpandend; }
            set
            {
                isMenuExpandend = value;
                NotifyOfPropertyChange(() => IsMenuExpandend);
            }
        }

        private string menuImage;

        public string MenuImage
        {
            get { return menuImage; }
            set
            {
                menuImage = value;
                NotifyOfPropertyChange(() => MenuImage);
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

        #endregion Public Properties

        #region Constructor

        public AlfrescoFieldMappingDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, System.Guid parentVmId, ContentMigrationInputPackage inputPackage, MigrationModule module, IAlfrescoService alfrescoService, List<string> alfrescoAspects, List<Alfresco.Models.Property> aspectProperties)
        {
            this.EventAggregator = eventAggregator;
            this._alfrescoAspects = alfrescoAspects;
            this._aspectsProperties = aspectProperties;
            this.EventAggregator.Subscribe(this);

            this.ParentViewModelId = parentVmId;
            this.MigrationBaseFactory = migrationBaseFactory;
            this.MigrationConfig = MigrationBaseFactory.MigrationConfig;
            this._alfrescoService = alfrescoService;

            this._inputDataPackage = inputPackage;
            this.MenuImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/left-round-arrow.png";
            // The key concatenates the source site URL and list ID, then "::", then the target
            // site URL and list URL, with no separator inside each half.
            this._mppingKey = _inputDataPackage.SourceList.SiteUrl + _inputDataPackage.SourceList.ID + "::" + _inputDataPackage.TargetList.SiteUrl + _inputDataPackage.TargetList.Url;
            // Only an "All" entry for now; PopulateData resets this list before adding aspect
            // entries.
            ContentTypes = new BindableCollection<ContentType> { new ContentType { Id = "All", Name = "All" } };
        }

        #endregion Constructor

        #region Public Methods

        public async void PopulateData(bool isResetToDefault, MouseButtonEventArgs e)
        {
            // Marks the mouse event handled before the asynchronous load, so the click does not
            // travel further up the view.
            e.Handled = true;
            await PopulateData(isResetToDefault);
        }

        #endregion Public Methods

        #region Private Methods

        private async Task PopulateSourceColumns()
        {
            // Starts from the default columns unless "cm:auditable" is among the aspects, in which
            // case that aspect's branch below can add them. When there are no aspects at all, the
            // list holds only the default columns.
            _rawSourceColumns = _alfrescoAspects != null ? (_alfrescoAspects.Contains("cm:auditable") ? new List<PropertiesColumnMapping>() : new List<PropertiesColumnMapping>(Constant.DefaultColumns.Select(s => CreatePropertyColumn(s)))) : new List<PropertiesColumnMapping>(Constant.DefaultColumns.Select(s => CreatePropertyColumn(s)));

            // Replaced by a copy of the raw list at the end, so the name checks inside the loop
            // look at this new, empty collection.
            SourceColumns = new BindableCollection<PropertiesColumnMapping>();
            if (_alfrescoAspects != null)
            {
                foreach (string aspectName in _alfrescoAspects)
                {
                    // Each aspect is wrapped on its own, so one failing aspect is logged and the
                    // rest are still loaded.
                    try
                    {
                        Alfresco.Models.Aspect aspect = await GetAspectColumns(aspectName);

                        // A null Properties collection makes the comparison false, so an aspect
                        // returned empty after a failed fetch takes the else branch.
                        if (aspect.Properties?.Count() > 0)
                        {
                            // Each aspect with properties becomes a selectable content type, keyed
                            // by the aspect Id.
                            ContentTypes.Add(new ContentType { Id = aspect.Id, Name = Alfresco.Models.Aspect.GetAspectName(aspect.Id), Aspect = aspect });

                            foreach (Alfresco.Models.Property item in aspect.Properties)
                            {
                                if (!sourceColumns.Any(s => s.Name.EqualInvariant(item.Title)))
                                    _rawSourceColumns.Add(CreatePropertyColumn(item, item.Id));
                            }
                        }
                        else
                        {
                            // An attachable aspect without properties becomes a single column of
                            // data type "Attachable", titled by the aspect.
                            if (aspect.Id.EqualInvariant("cm:attachable"))
                            {
                                if (!sourceColumns.Any(s => s.Name.EqualInvariant(aspect.Title)))
                                    _rawSourceColumns.Add(CreatePropertyColumn(new Cyrenex.SPMigrator.Alfresco.Models.Property { Title = aspect.Title, Id = aspect.Id, DataType = "Attachable" }, aspect.Id));
                            }
                            else if (aspectName.EqualInvariant("cm:auditable"))
                            {
                                if (!sourceColumns.Any(s => s.Name.EqualInvariant(aspect.Title)))
                                    _rawSourceColumns.AddRange(new List<PropertiesColumnMapping>(Constant.DefaultColumns.Select(s => CreatePropertyColumn(s))));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.MigrationConfig.Logger.LogException(ex);
                    }
                }
                // Extra properties are added only if no column already has their title as its
                // name, compared without regard to case.
                if (_aspectsProperties?.Count > 0)
                {
                    foreach (var item in _aspectsProperties)
                    {
                        if (!_rawSourceColumns.Any(S => S.Name.EqualInvariant(item.Title)))
                        {
                            _rawSourceColumns.Add(CreatePropertyColumn(item, item.Id));
                        }
                    }
                }
                else _rawSourceColumns.AddRange(Constant.DefaultColumns.Select(s => CreatePropertyColumn(s)).Where(c => !_rawSourceColumns.Any(r => r.Name.EqualInvariant(c.Name))).ToList());
            }

            SourceColumns = new BindableCollection<PropertiesColumnMapping>(_rawSourceColumns);
        }

        private async Task<List<SKField>> GetDestinationFields()
        {
            try
            {
                // Runs on a worker thread and fetches the mapping fields of the target list
                // through a content factory built for the target connection and site.
                return await Task.Run(() => SPContentFactory(_inputDataPackage.TargetConnection, _inputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(_inputDataPackage.TargetList.ID, false));
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
                // On failure the dialog opens with no destination columns instead of failing.
                return new List<SKField>();
            }
        }

        /// <summary>
        /// Turns a SharePoint field into a destination column; a null AllowMultipleValues counts as
        /// single-valued.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(SKField field)
        {
            return new PropertiesColumnMapping
            {
                Name = field.DisplayName,
                InternalName = field.InternalName,
                Id = field.Id,
                Type = field.FieldTypeAsString,
                IsMulti = field.AllowMultipleValues.GetValueOrDefault(),
                IsUnique = field.EnforceUniqueValues,
                SourceField = field,
                MappedColumns = new BindableCollection<string> { null },
                MappedFields = new List<SKField>()
            };
        }

        /// <summary>
        /// Turns an Alfresco property into a source column. Name falls back to the property Id when
        /// there is no title. The SourceField gets a new Guid, its internal name is the aspectId
        /// or, when that is empty, the title, and its SharePoint type kind comes from the Alfresco
        /// data type.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(Alfresco.Models.Property field, string aspectId = "")
        {
            var column = new PropertiesColumnMapping
            {
                Name = field.Title ?? field.Id,
                InternalName = aspectId,
                Type = field.DataType,
                IsMulti = field.IsMultiValued,
                SourceField = new SKField
                {
                    Id = Guid.NewGuid(),
                    InternalName = string.IsNullOrEmpty(aspectId) ? field.Title : aspectId,
                    Title = field.Title,
                    FieldTypeKind = Constant.GetSPFieldTypeByAlfrescoType(field.DataType)
                },
                MappedColumns = new BindableCollection<string>(),
                NodeType = field.NodeType
            };
            // FieldTypeAsString is taken from the kind set just above, so the two always agree.
            column.SourceField.FieldTypeAsString = column.SourceField.FieldTypeKind.ToString();
            column.MappedFields = new List<SKField>();
            column.MappedColumns.Add(null);
            return column;
        }

        /// <summary>
        /// Loads the whole dialog state; destination columns are loaded first, then source columns,
        /// then the mapping is applied, then the "All" filter.
        /// </summary>
        public async Task PopulateData(bool isResetToDefault)
        {
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching saved mappings started.");

                DestinationColumns = new BindableCollection<PropertiesColumnMapping>((await GetDestinationFields()).Select(CreatePropertyColumn));
                var mappingResults = MappingsStore.GetSavedMappings<SKColumnMapping>(SKConstant.AlfrescoColumnMappingPath, _mppingKey);

                // Resetting the content types here keeps a repeated call from adding each aspect a
                // second time.
                ContentTypes = new BindableCollection<ContentType> { new ContentType { Id = "All", Name = "All" } };
                await PopulateSourceColumns();

                // The non-short-circuit "|" evaluates both sides. Auto-mapping runs when nothing
                // was saved under this key or when a reset is requested; otherwise the saved
                // destination columns replace the freshly loaded ones.
                if (mappingResults == null | isResetToDefault)
                {
                    MapSourceAndTargetFields();
                }
                else
                {
                    DestinationColumns = new BindableCollection<PropertiesColumnMapping>(AutoMapperExtensions.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping, PropertiesColumnMapping>(mappingResults.DestinationColumns).ToList());
                }
                // Selects the "All" entry and applies it, so SourceColumns shows the whole raw
                // list.
                SelectedContentType = ContentTypes.Count > 0 ? ContentTypes[0] : null;
                ContentTypeSelectionChanged(SelectedContentType);
                MigrationConfig.Logger.LogInfoMessage("PopulateData: Fetching saved mappings completed.");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller; other errors are published to the UI
                // and logged.
                throw;
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = this.MigrationConfig.Id, Exception = ex, ExceptionMsg = ex.Message });
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Auto-maps each destination column to at most one source column, trying three passes in
        /// turn. Nothing excludes a source that is already mapped, so one source can be picked for
        /// several destinations.
        /// </summary>
        private void MapSourceAndTargetFields()
        {
            try
            {
                int i = 0;
                foreach (PropertiesColumnMapping item in destinationColumns)
                {
                    // A destination internal name of "author", in any case, is matched as
                    // "Creator".
                    string internalName = item.InternalName.EqualInvariant("author") ? "Creator" : item.InternalName;
                    string destTrimedName = item.Name?.Replace(" ", "");
                    // First pass: a source whose internal name, after the last ':', equals the
                    // destination internal name. The type comparison does not have to hold,
                    // because the second alternative alone is enough. Example: "cm:title" yields
                    // "title", which matches an internal name of "Title".
                    var mappedField = SourceColumns.FirstOrDefault(sc => (GetSPTypeByAlfrescoName(sc.InternalName).EqualInvariant(internalName) && GetSPTypeByAlfrescoName(sc.Type).EqualInvariant(item.Type)) || (GetSPTypeByAlfrescoName(sc.InternalName).EqualInvariant(internalName)));

                    if (mappedField == null)
                        mappedField = SourceColumns.FirstOrDefault(sc =>
                        {
                            // Second pass: the source name split by SKHelper, compared with the
                            // destination name without spaces, the destination name, or its
                            // internal name.
                            return (SKHelper.SplitColumnName(sc.InternalName, sc.NodeType) != null && (SKHelper.SplitColumnName(sc.InternalName, sc.NodeType).EqualInvariant(destTrimedName)
                                            || SKHelper.SplitColumnName(sc.InternalName, sc.NodeType).EqualInvariant(item.Name)
                                            || SKHelper.SplitColumnName(sc.InternalName, sc.NodeType).EqualInvariant(internalName)));
                        });

                    // Third pass: the source name translated to a SharePoint name is compared with
                    // the destination name or internal name, or the raw source name with the
                    // destination name.
                    if (mappedField == null)
                        mappedField = SourceColumns.FirstOrDefault(sc => (Constant.GetSPNameByAlfrescoName(sc.Name).EqualInvariant(item.Name) || Constant.GetSPNameByAlfrescoName(sc.Name).EqualInvariant(internalName) || sc.Name.EqualInvariant(item.Name)));
                    if (mappedField != null)
                    {
                        if (item.IsMulti)
                        {
                            // For a multi-valued column the name is appended after the initial
                            // null entry.
                            item.MappedColumns.Add(mappedField.Name);
                        }
                        else
                        {
                            item.MappedColumn = mappedField.Name;
                            destinationColumns[i].MappedColumn = mappedField.Name;
                        }
                        // Both sides record the link: the source keeps a field describing itself,
                        // and the destination keeps the source's SourceField, which
                        // PrepareMappings later publishes.
                        mappedField.MappedFields.Add(new SKField { InternalName = mappedField.Name, Title = mappedField.SourceField.Title, FieldTypeAsString = mappedField.Type });
                        destinationColumns[i].MappedFields.Add(mappedField.SourceField);
                        mappedField.IsMapped = true;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; mappings made before it are kept.
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the text after the last ':', for example "cm:created" gives "created". A string
        /// without ':' is returned unchanged, and null gives null.
        /// </summary>
        private string GetSPTypeByAlfrescoName(string type)
        {
            try
            {
                return type?.Split(':').Last();
            }
            catch (Exception)
            {
                return type;
            }
        }

        private async Task<Cyrenex.SPMigrator.Alfresco.Models.Aspect> GetAspectColumns(string aspectName)
        {
            try
            {
                // The second argument is passed to the service as it stands.
                return await _alfrescoService.GetAspectColumnsAsync(aspectName, 1);
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
                // An empty aspect lets PopulateSourceColumns go on; it has no properties, so it is
                // not added as a content type.
                return new Alfresco.Models.Aspect();
            }
        }

        /// <summary>
        /// Toggles the side menu and swaps the arrow image: right arrow when expanded, left arrow
        /// when collapsed.
        /// </summary>
        public void MenuDisplay()
        {
            IsMenuExpandend = !IsMenuExpandend;
            MenuImage = IsMenuExpandend ? "/Cyrenex.SPMigrator.WPF.App;component/Images/right-round-arrow.png" : "/Cyrenex.SPMigrator.WPF.App;component/Images/left-round-arrow.png";
        }

        /// <summary>
        /// A null selection leaves SourceColumns unchanged. "All", in any case, shows the whole raw
        /// list. Any other entry keeps only the columns whose internal name equals that content
        /// type's Id.
        /// </summary>
        public void ContentTypeSelectionChanged(ContentType selectedContentType)
        {
            try
            {
                IsBusy = true;
                if (selectedContentType != null)
                {
                    if (selectedContentType.Name.EqualInvariant("all"))
                    {
                        SourceColumns = new BindableCollection<PropertiesColumnMapping>(_rawSourceColumns);
                    }
                    else
                    {
                        SourceColumns = new BindableCollection<PropertiesColumnMapping>(_rawSourceColumns.Where(s => s.InternalName.EqualInvariant(selectedContentType.Id)));
                    }
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears a single-valued mapping. The source is found by exact, case-sensitive name and
        /// unflagged, and the destination found by internal name and name loses its mapped name and
        /// fields. The source's own MappedFields list is left as it is.
        /// </summary>
        public void RemoveMapping(PropertiesColumnMapping column)
        {
            try
            {
                var mappedColumn = SourceColumns.FirstOrDefault(s => s.Name == column.MappedColumn);

                if (mappedColumn != null)
                {
                    mappedColumn.IsMapped = false;
                }
                var destinationMappedColumn = DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name);
                if (destinationMappedColumn != null)
                {
                    destinationMappedColumn.MappedColumn = null;
                    destinationMappedColumn.MappedFields = new List<SKField>();
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
        }

        public void RemoveMultiColumnMapping(string columnName, PropertiesColumnMapping column)
        {
            // An empty or null name does nothing.
            if (!string.IsNullOrEmpty(columnName))
            {
                try
                {
                    // The field is looked up by display name (a source property's field has none:
                    // then its title, or an added property's internal name) ignoring case. Only the
                    // named entry is removed; other mapped names stay.
                    var mappedField = column.MappedFields.FirstOrDefault(i => (i.DisplayName ?? i.Title ?? i.InternalName).EqualInvariant(columnName));

                    // If no destination matches, the null dereference is caught and logged, and
                    // nothing after it runs.
                    DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name).MappedColumns.Remove(columnName);
                    DestinationColumns.FirstOrDefault(t => t.InternalName == column.InternalName && t.Name == column.Name).MappedFields.Remove(mappedField);
                    var sourceCol = SourceColumns.FirstOrDefault(s => s.InternalName == column.InternalName);
                    // The condition is true inside the if, so this always sets IsMapped to false
                    // for the source whose internal name equals the destination column's.
                    if (sourceCol != null) sourceCol.IsMapped = (sourceCol == null);

                    // Raised for whole collections because their items were changed in place
                    // rather than replaced.
                    NotifyOfPropertyChange(() => SourceColumns);
                    NotifyOfPropertyChange(() => DestinationColumns);
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Opens the add-property dialog and, on OK, adds a single-valued string column unless a
        /// visible source already has that name, compared without regard to case. It goes into
        /// SourceColumns only, so a content type change or a reload drops it. Its SourceField has
        /// only an internal name.
        /// </summary>
        public async void ShowAddPropertyDialog()
        {
            AddPropertyDialog = new AddPropertyDialogViewModel(ViewModelId);

            var dialogResult = await DialogManager.ShowModalPopup(AddPropertyDialog, this);
            if (dialogResult.Result == MetroDialogManager.MetroDialogResult.Ok)
            {
                var message = (AddPropertyMessage)dialogResult.Data;
                if (!SourceColumns.Any(s => s.Name.EqualInvariant(message.Property)))
                {
                    this.SourceColumns.Add(new PropertiesColumnMapping
                    {
                        Name = message.Property,
                        InternalName = message.Property,
                        Type = "string",
                        IsMulti = false,
                        SourceField = new SKField { InternalName = message.Property },
                        MappedColumns = new BindableCollection<string>(),
                        MappedFields = new List<SKField>()
                    });
                }
            }
        }

        private void PrepareMappings()
        {
            // A fresh list is created on each call.
            _columnMappings = new List<SKFieldMappingInfo>();

            foreach (var item in destinationColumns)
            {
                // The target field is paired with the destination's own MappedFields list, not a
                // copy.
                _columnMappings.Add(new SKFieldMappingInfo { DestField = item.SourceField, MappedSourceFields = item.MappedFields });
            }
        }

        #endregion Private Methods

        #region Drag & Drop

        /// <summary>
        /// Saves the mapping, then hands it on. The saved SourceColumns are the currently visible
        /// ones, so a content type filter other than "All" limits what is stored. If saving throws,
        /// Proceed is not called and the error is only logged.
        /// </summary>
        public void PublishColumnMappings(RoutedEventArgs e)
        {
            MigrationConfig.Logger.LogInfoMessage("PublishColumnMappings: saving column mappings started.");
            try
            {
                e.Handled = true;
                this.PrepareMappings();
                // The message is addressed to the parent view model, not to this dialog.
                var mappingMessage = new ColumnMappingMessage { ColumnMappings = this._columnMappings, ViewModelId = ParentViewModelId };

                var columnMapping = new SKColumnMapping()
                {
                    SourceColumns = AutoMapperExtensions.MapCollectionTo<PropertiesColumnMapping, Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping>(SourceColumns).ToList(),
                    DestinationColumns = AutoMapperExtensions.MapCollectionTo<PropertiesColumnMapping, Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping>(DestinationColumns).ToList(),
                    Key = _mppingKey
                };

                MappingsStore.SaveMappings<SKColumnMapping>(MappingFor.AlfrescoColumnMappings, columnMapping, SKConstant.AlfrescoColumnMappingPath);

                // Proceed runs only after the mapping has been saved.
                Proceed(mappingMessage);
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage("PublishColumnMappings: saving column mappings completed.");
            }
        }

        /// <summary>
        /// Accepts every drag over the target, with a highlight adorner and all effects allowed.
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
                    // A payload that is not a column mapping makes the cast throw, and the
                    // exception is caught and logged.
                    var sourceColumn = (PropertiesColumnMapping)dropInfo.Data;
                    // A null target item means the drop missed every destination row, and it is
                    // ignored.
                    var destinationColumn = (PropertiesColumnMapping)dropInfo.TargetItem;

                    if (destinationColumn != null)
                    {
                        // The target is looked up first under the SharePoint name translated from
                        // the drop row's name, then under that name as it stands.
                        var targetColumn = this.DestinationColumns.FirstOrDefault(t => t.Name == Constant.GetSPNameByAlfrescoName(destinationColumn.Name));
                        if (targetColumn == null) targetColumn = this.DestinationColumns.FirstOrDefault(t => t.Name == destinationColumn.Name);
                        if (targetColumn != null && targetColumn.IsMulti)
                        {
                            if (targetColumn != null && !targetColumn.MappedColumns.Contains(sourceColumn.Name))
                            {
                                // Inserting at Count - 1 keeps the initial null entry last.
                                // Example: [null] becomes ["Title", null], and a second drop of
                                // "Description" gives ["Title", "Description", null]. A name
                                // already in the list is not added again.
                                targetColumn.MappedColumns.Insert(targetColumn.MappedColumns.Count - 1, sourceColumn.Name);
                                targetColumn.MappedFields.Add(sourceColumn.SourceField); ;

                                // Flags the source with the dropped name as mapped, compared
                                // without regard to case.
                                var sourceField = this.SourceColumns.FirstOrDefault(s => s.Name.EqualInvariant(sourceColumn.Name) && (Constant.GetSPNameByAlfrescoName(destinationColumn.Name).EqualInvariant(targetColumn.Name) || destinationColumn.Name.EqualInvariant(targetColumn.Name)));

                                if (sourceField != null)
                                {
                                    sourceField.IsMapped = true;
                                }
                            }
                        }
                        else
                        {
                            if (targetColumn != null && targetColumn.MappedColumn != sourceColumn.Name)
                            {
                                // A single-valued column holds one source, so the new drop
                                // replaces both the mapped name and the field list. The source
                                // mapped before is not unflagged here.
                                targetColumn.MappedColumn = sourceColumn.Name;
                                targetColumn.MappedFields = new List<SKField>() { sourceColumn.SourceField };
                                var mappingSourceColumn = this.SourceColumns.FirstOrDefault(s => s.Name.EqualInvariant(sourceColumn.Name) && (Constant.GetSPNameByAlfrescoName(destinationColumn.Name).EqualInvariant(targetColumn.Name) || destinationColumn.Name.EqualInvariant(targetColumn.Name)));
                                if (mappingSourceColumn != null)
                                {
                                    mappingSourceColumn.IsMapped = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
        }

        #endregion Drag & Drop
    }
}
