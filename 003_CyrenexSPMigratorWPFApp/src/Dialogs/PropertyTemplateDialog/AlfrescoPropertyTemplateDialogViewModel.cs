/*
 * Collects the options and mappings for copying Alfresco content into a SharePoint list, then
 * hands them on as two messages. Column and content type mappings come from one of three sources:
 * a child dialog the user confirms (MapColumns, MapContentTypes), mappings saved under a key built
 * from the source and target lists, or defaults. Defaults are computed by matching Alfresco aspect
 * properties and aspect names against the target list's fields and content types.
 * StartContentMigration fills whichever mapping is still null, builds the template and copy-option
 * messages, unsubscribes from the event aggregator and passes both messages to Proceed.
 * ColumnMappings, ContentTypeMapping, SourceColumns and the aspect lists from the constructor are
 * the state shared by these steps.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ColumnMappingDialog;
using Cyrenex.SPMigrator.WPF.App.Models;
using NormeZo;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.Services.Factory;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ToastNotifications.Position;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PropertyTemplateDialog
{
    /// <summary>
    /// Options are bound properties that raise change notifications, except
    /// CanCreateColumnInDestination. The mapping properties are filled lazily, either by the child
    /// dialogs or by GetMappings just before migration starts.
    /// </summary>
    public class AlfrescoPropertyTemplateDialogViewModel : DialogBase
    {
        private string replaceWith;
        private string specialChars;
        private bool canAllowSpecialChars;
        private SilentModeActionBehaviour silentModeActionBehaviour;
        private MigrationModule migrationModule;
        private bool isDefaultUserOrGrpMappings;
        private bool isUniquePermissions;
        private bool canMigrateShortcuts;
        private string buttonText;
        /// <summary>
        /// Alfresco aspect names in "prefix:name" form. When this is null, GetSourceColumns uses
        /// Alfresco.Constant.DefaultColumns and GetSourceMappings yields no source content types.
        /// </summary>
        private List<string> _aspectNames;
        /// <summary>
        /// Extra properties appended to the source columns after the aspects are read. A property
        /// is skipped when a column with the same name is already present.
        /// </summary>
        private List<Property> _aspectProperties;
        private IAlfrescoService _alfrescoService;
        private bool isLimitto256;
        private bool canImportAttachments;
        /// <summary>
        /// Defaults to true and is copied into the template message as it stands. Its setter raises
        /// no change notification.
        /// </summary>
        private bool canCreateColumnInDestination = true;
        private bool showFilesOptions;
        private BindableCollection<PropertiesColumnMapping> sourceColumns;
        private BindableCollection<string> sourceNames;
        private string checkColumn;
        private bool isDataList;
        /// <summary>
        /// Rebuilt from scratch on every GetSourceColumns call and returned as that call's result.
        /// </summary>
        private List<PropertiesColumnMapping> _rawSourceColumns;

        /// <summary>
        /// Supplies the source and target lists and connections. It also forms the key under which
        /// saved column and content type mappings are looked up.
        /// </summary>
        private ContentMigrationInputPackage InputDataPackage { get; set; }

        public string ReplaceWith
        {
            get
            {
                return replaceWith;
            }
            set
            {
                // A value is accepted only when it is not ".", is not one of SpecialCharacters,
                // and is at most one character long. SpecialCharacters must also already be
                // populated. For example "_" is stored, while "#" or "ab" are dropped silently,
                // keeping the previous value and raising no notification.
                if (value != "." && SpecialCharacters != null && SpecialCharacters.FirstOrDefault(s => s == value) == null && value.Length <= 1)
                {
                    replaceWith = value;
                    NotifyOfPropertyChange(() => ReplaceWith);
                }
            }
        }

        /// <summary>
        /// Set once by PopulateSpecialCharacters. Until then every ReplaceWith assignment is
        /// ignored.
        /// </summary>
        private List<string> SpecialCharacters { get; set; }

        public string SpecialChars
        {
            get { return specialChars; }
            set
            {
                specialChars = value;
                NotifyOfPropertyChange(() => SpecialChars);
            }
        }

        public bool CanAllowSpecialChars
        {
            get
            {
                return canAllowSpecialChars;
            }
            set
            {
                canAllowSpecialChars = value;
                NotifyOfPropertyChange(() => CanAllowSpecialChars);
            }
        }

        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get { return silentModeActionBehaviour; }
            set
            {
                silentModeActionBehaviour = value;
                NotifyOfPropertyChange(() => SilentModeActionBehaviour);
            }
        }

        public List<SKFieldMappingInfo> ColumnMappings { get; set; }

        public XmlDictionary<SKContentTypeBase, SKContentTypeBase> ContentTypeMapping { get; set; }

        public MigrationModule MigrationModule
        {
            get { return migrationModule; }
            set
            {
                migrationModule = value;
                NotifyOfPropertyChange(() => MigrationModule);
            }
        }

        public bool IsDefaultUserOrGrpMappings
        {
            get
            {
                return isDefaultUserOrGrpMappings;
            }
            set
            {
                isDefaultUserOrGrpMappings = value;
                NotifyOfPropertyChange(() => IsDefaultUserOrGrpMappings);
            }
        }

        public bool IsUniquePermissions
        {
            get
            {
                return isUniquePermissions;
            }
            set
            {
                isUniquePermissions = value;
                NotifyOfPropertyChange(() => IsUniquePermissions);
            }
        }

        public bool CanMigrateShortcuts
        {
            get
            {
                return canMigrateShortcuts;
            }
            set
            {
                canMigrateShortcuts = value;
                NotifyOfPropertyChange(() => CanMigrateShortcuts);
            }
        }

        public bool CanCreateColumnInDestination
        {
            get
            {
                return canCreateColumnInDestination;
            }
            set
            {
                canCreateColumnInDestination = value;
            }
        }

        public string ButtonText
        {
            get
            {
                return buttonText;
            }
            set
            {
                buttonText = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        /// <summary>
        /// Passed to both child mapping dialogs as this dialog's own id, alongside
        /// ParentViewModelId.
        /// </summary>
        private Guid CurrentViewModelId { get; set; }

        public string DestFolderUrl { get; set; }

        public bool IsLimitto256
        {
            get
            {
                return isLimitto256;
            }
            set
            {
                isLimitto256 = value;
                NotifyOfPropertyChange(() => IsLimitto256);
            }
        }

        public bool CanImportAttachments
        {
            get
            {
                return canImportAttachments;
            }
            set
            {
                canImportAttachments = value;
                NotifyOfPropertyChange(() => CanImportAttachments);
            }
        }

        public bool ShowFilesOptions
        {
            get
            {
                return showFilesOptions;
            }

            set
            {
                showFilesOptions = value;
                NotifyOfPropertyChange(() => ShowFilesOptions);
            }
        }

        public BindableCollection<PropertiesColumnMapping> SourceColumns
        {
            get { return sourceColumns; }
            set
            {
                sourceColumns = value;
                // SourceNames is regenerated from the column names whenever a non-null collection
                // is assigned. Assigning null leaves SourceNames unchanged.
                if (value != null)
                    SourceNames = new BindableCollection<string>(sourceColumns.Select(s => s.Name));
                NotifyOfPropertyChange(() => SourceColumns);
            }
        }

        public BindableCollection<string> SourceNames
        {
            get { return sourceNames; }
            set
            {
                sourceNames = value;
                NotifyOfPropertyChange(() => SourceNames);
            }
        }

        public string CheckColumn
        {
            get { return checkColumn; }
            set { checkColumn = value; NotifyOfPropertyChange(() => CheckColumn); }
        }

        public bool IsDataList
        {
            get
            {
                return isDataList;
            }

            set
            {
                isDataList = value;
                NotifyOfPropertyChange(() => IsDataList);
            }
        }

        /// <summary>
        /// aspectNames and aspectProperties are optional. Without them, source columns fall back to
        /// the Alfresco default column set and no source content types are produced.
        /// </summary>
        public AlfrescoPropertyTemplateDialogViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            ContentMigrationInputPackage inputDataPackage,
            Guid parentViewModelId,
            MigrationModule migrationModule,
            IAlfrescoService alfrescoService,
            bool showFilesOptions,
            bool isDataList,
            List<string> aspectNames = null,
            List<Property> aspectProperties = null)
        {
            MigrationBaseFactory = migrationBaseFactory;
            ButtonText = "COPY";
            MigrationConfig = migrationBaseFactory.MigrationConfig;

            EventAggregator = eventAggregator;
            // The subscription stays active until StartContentMigration calls
            // UnsubscribeEventAggregator on the success path.
            EventAggregator.Subscribe(this);

            InputDataPackage = inputDataPackage;
            ParentViewModelId = parentViewModelId;
            MigrationModule = migrationModule;
            SilentModeActionBehaviour = new SilentModeActionBehaviour();

            // Unique permissions start off for the Document module and on for every other module.
            IsUniquePermissions = MigrationModule == MigrationModule.Document ? false : true;
            IsDefaultUserOrGrpMappings = true;

            ShowFilesOptions = showFilesOptions;
            IsDataList = isDataList;
            // Must run before the ReplaceWith assignment below, because the ReplaceWith setter
            // rejects every value while SpecialCharacters is null.
            PopulateSpecialCharacters();
            CanAllowSpecialChars = true;
            ReplaceWith = "_";

            //Alfresco related
            _aspectNames = aspectNames;
            _aspectProperties = aspectProperties;
            _alfrescoService = alfrescoService;
            // Removes AddNewVersions from the inherited ItemExistsCopyBehaviours collection for
            // this dialog.
            ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.AddNewVersions);
        }

        private void PopulateSpecialCharacters()
        {
            // These characters can never be chosen as the replacement character (see the
            // ReplaceWith setter).
            SpecialCharacters = new List<string> { "&", "/", @"\", ":", "*", "?", "\"", "<", ">", "|", "#", "{", "}", "%", "~", ";" };
            SpecialChars = string.Join(", ", SpecialCharacters.ToArray());
            // Produces a display string such as "(Ex: &, /, \, :, …)" by joining the list with ",
            // " and wrapping it.
            SpecialChars = "(Ex: " + SpecialChars + ")";
        }

        /// <summary>
        /// Uses saved column mappings when any exist for this source/target pair, and falls back to
        /// computing defaults otherwise. Saved mappings replace ColumnMappings entirely.
        /// </summary>
        public async Task FetchSavedColumnMappings()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetSavedColumnMappings: get saved column mappings started");

                // The key is the source site URL and list ID, then "::", then the target site URL
                // and list URL. A null result means nothing was saved for this pair.
                var savedColumnMappings = MappingsStore.GetSavedMappings<SKColumnMapping>(SKConstant.AlfrescoColumnMappingPath, $"{InputDataPackage.SourceList.SiteUrl}{InputDataPackage.SourceList.ID}::{InputDataPackage.TargetList.SiteUrl}{InputDataPackage.TargetList.Url}");

                if (savedColumnMappings == null)
                {
                    await GetDefaultColumnMappings();
                    return;
                }

                ColumnMappings = new List<SKFieldMappingInfo>();
                foreach (var item in savedColumnMappings?.DestinationColumns.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping, PropertiesColumnMapping>().ToList())
                {
                    // Each saved destination column becomes one entry whose DestField is the saved
                    // column's field and whose source fields are its mapped fields.
                    ColumnMappings.Add(new SKFieldMappingInfo { DestField = item.SourceField, MappedSourceFields = item.MappedFields });
                }

                MigrationConfig.Logger.LogInfoMessage("GetSavedColumnMappings: get saved column mappings completed");
            }
            catch (Exception ex)
            {
                // Errors propagate to the caller; StartContentMigration catches, publishes and
                // logs them.
                throw;
            }
        }

        /// <summary>
        /// Same lookup pattern as FetchSavedColumnMappings, but stored under ContentMappingPath,
        /// with defaults computed when nothing is saved.
        /// </summary>
        public async Task GetSavedContentTypeMappings()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetSavedContentTypeMappings: get saved content type mappings started");

                var savedContentTypeMappings = MappingsStore.GetSavedMappings<SKContentTypeMapping>(SKConstant.ContentMappingPath, $"{InputDataPackage.SourceList.SiteUrl}{InputDataPackage.SourceList.ID}::{InputDataPackage.TargetList.SiteUrl}{InputDataPackage.TargetList.Url}");

                if (savedContentTypeMappings == null)
                {
                    await GetDefaultContentTypeMappings();
                    return;
                }

                // Saved pairs are passed with isDefaultMappings false, so each stored
                // source/target pair is added as it is, without name matching.
                GetContentTypeMappings(savedContentTypeMappings?.SourceContentTypes.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.ContentTypeMapping, ContentTypeMapping>().ToList(), savedContentTypeMappings?.DestContentType.MapCollectionTo<VMContentType, SKContentTypeBase>().ToList());
                MigrationConfig.Logger.LogInfoMessage("GetSavedContentTypeMappings: get saved content type mappings completed");

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private async Task GetDefaultContentTypeMappings()
        {
            MigrationConfig.Logger.LogInfoMessage("GetDefaultContentTypeMappings: Fetching default content types mappings started");

            var sourceContentTypes = GetSourceMappings();
            // Target content types are read from the SharePoint list on a background thread; the
            // source side comes from the aspect names.
            var targetContentTypes = await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetListContentTypes(new Guid(InputDataPackage.TargetList.ID), InputDataPackage.TargetList.Name));

            GetContentTypeMappings(sourceContentTypes, targetContentTypes, true);
            MigrationConfig.Logger.LogInfoMessage("GetDefaultContentTypeMappings: Fetching default content types mappings completed");
        }

        /// <summary>
        /// Turns each aspect name into a source content type named by the text after its first
        /// colon. For example "cm:titled" becomes "titled". Names with no colon, or starting with
        /// one, are skipped.
        /// </summary>
        private List<ContentTypeMapping> GetSourceMappings()
        {
            var contentTypeList = new List<string>();
            if (_aspectNames != null)
            {
                foreach (var aspectName in _aspectNames)
                {
                    var indexOf = aspectName.IndexOf(":");
                    if (indexOf > 0)
                    {
                        contentTypeList.Add(aspectName.Substring(indexOf + 1));
                    }
                }
            }
            var sourceContentTypes = new List<ContentTypeMapping>();
            foreach (var item in contentTypeList)
            {
                var sourceMappings = new ContentTypeMapping();
                // Every source type gets the same fixed Id and IsItem false. TargetContentType
                // stays null, so default matching applies to it.
                var contentType = new VMContentType { Name = item, IsItem = false, Id = "0x0120" };
                sourceMappings.SourceContentType = contentType;
                sourceContentTypes.Add(sourceMappings);
            }
            return sourceContentTypes;
        }

        /// <summary>
        /// Adds into the existing ContentTypeMapping, creating it only if it is null. If either
        /// list is null, nothing is added.
        /// </summary>
        private void GetContentTypeMappings(List<ContentTypeMapping> sourceContentTypes, List<SKContentTypeBase> targetContentTypes, bool isDefaultMappings = false)
        {
            if (sourceContentTypes != null && targetContentTypes != null)
            {
                if (ContentTypeMapping == null)
                    ContentTypeMapping = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();

                foreach (var sourceContentType in sourceContentTypes)
                {
                    // Name matching runs only in default mode and only for sources without a
                    // target. Otherwise the supplied target is used directly.
                    if (sourceContentType.TargetContentType == null && isDefaultMappings)
                    {
                        // Exact name comparison using string.Equals, taking the first target with
                        // the same name.
                        var tgtCT = targetContentTypes.FirstOrDefault(tct => tct.Name.Equals(sourceContentType.SourceContentType.Name));

                        sourceContentType.TargetContentType = tgtCT.MapTo<VMContentType>();

                        if (tgtCT != null)
                        {
                            ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), tgtCT);
                        }
                        else if (new SKContentTypeId(sourceContentType.SourceContentType?.Id)?.Parent.Value != null &&
                            BuiltInContentTypes.SharePointBuiltInContentTypes.ContainsKey(new SKContentTypeId(sourceContentType.SourceContentType.Id)?.Parent.Value))
                        {
                            var contentType = targetContentTypes.FirstOrDefault(tct => tct.Id.Parent.Value.Equals(new SKContentTypeId(sourceContentType.SourceContentType.Id).Parent.Value, StringComparison.InvariantCultureIgnoreCase));
                            ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), contentType);
                        }
                        else
                            ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), null);// don't map anything, let the target automatically pick up default content type

                    }
                    else
                    {
                        ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), sourceContentType.TargetContentType.MapTo<SKContentTypeBase>());
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a content type as a source entry with no target chosen.
        /// </summary>
        private ContentTypeMapping CreateContentTypeMapping(SKContentTypeBase skContentType)
        {
            var contentMapping = new ContentTypeMapping
            {
                SourceContentType = skContentType.MapTo<VMContentType>(),
                TargetContentType = null
            };
            return contentMapping;
        }

        /// <summary>
        /// The flag is cleared when MapColumns finishes, or in catch if opening fails, so that a
        /// failure while opening does not leave further openings blocked.
        /// </summary>
        public void MapFields()
        {
            // A repeated call while the flag is set returns without opening another popup.
            if (!isAlreadyPopupOpened)
            {
                try
                {
                    isAlreadyPopupOpened = true;
                    MapColumns();
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                    isAlreadyPopupOpened = false;
                }
            }
        }

        /// <summary>
        /// Child dialog data is prepared on a background thread before the popup is shown. The
        /// finally block clears both the busy state and the popup flag, whatever the outcome.
        /// </summary>
        public async void MapColumns()
        {
            try
            {
                IsBusy = true;
                var columnMappingDialog = new AlfrescoFieldMappingDialogViewModel(MigrationBaseFactory, EventAggregator, CurrentViewModelId, InputDataPackage, MigrationModule, _alfrescoService, _aspectNames, _aspectProperties);
                await Task.Run(() => columnMappingDialog.PopulateData(false));
                var dialogResult = await DialogManager.ShowModalPopup(columnMappingDialog, this);

                // Only an Ok result replaces ColumnMappings with the dialog's mappings; any other
                // result keeps the previous mappings.
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    var message = (ColumnMappingMessage)dialogResult.Data;
                    ColumnMappings = message.ColumnMappings;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
                isAlreadyPopupOpened = false;
            }
        }

        /// <summary>
        /// Opens the content type mapping dialog. On Ok, ContentTypeMapping is replaced with the
        /// dialog's dictionary.
        /// </summary>
        public async void MapContentTypes()
        {
            IsBusy = true;

            var contentTypeMappingDialog = new ContentTypeMappingDialogViewModel(MigrationBaseFactory, EventAggregator, CurrentViewModelId, ParentViewModelId, InputDataPackage, MigrationModule, _aspectNames);
            var dialogResult = await DialogManager.ShowModalPopup(contentTypeMappingDialog, this);

            if (dialogResult.Result == MetroDialogResult.Ok)
            {
                var message = (ContentTypeMappingMessage)dialogResult.Data;
                ContentTypeMapping = message.ContentTypeMapping;
            }
            IsBusy = false;
        }

        public async Task FillSourceMappings()
        {
            // Assigning SourceColumns also regenerates SourceNames through its setter.
            SourceColumns = new BindableCollection<PropertiesColumnMapping>(await GetSourceColumns());
        }

        /// <summary>
        /// Builds one mapping entry per target list field and appends them to ColumnMappings. Each
        /// entry carries the first source column found by three progressively looser passes.
        /// </summary>
        public async Task GetDefaultColumnMappings()
        {
            MigrationConfig.Logger.LogInfoMessage("GetDefaultColumnMappings: Fetching default column mappings started");

            // When the target fields cannot be read, this returns an empty list and no entries are
            // added.
            var targetColumns = await GetDestinationFields();

            if (SourceColumns == null)
            {
                SourceColumns = new BindableCollection<PropertiesColumnMapping>(await GetSourceColumns());
            }

            // Destination columns use the SKField overload, so each starts with one null
            // placeholder in MappedColumns.
            var destinationColumns = new List<PropertiesColumnMapping>(targetColumns.Select(i => CreatePropertyColumn(i)));
            var index = 0;
            foreach (var item in destinationColumns)
            {
                var destInternalName = item.InternalName?.Replace(" ", "");
                // First pass: the text after the last colon of the source internal name, compared
                // with the destination internal name. For example "cm:description" gives
                // "description".
                var temp = SourceColumns.FirstOrDefault(sc => GetSPTypeByAlfrescoName(sc.InternalName).EqualInvariant(item.InternalName) && GetSPTypeByAlfrescoName(sc.Type).EqualInvariant(item.Type) || GetSPTypeByAlfrescoName(sc.InternalName).EqualInvariant(item.InternalName));
                // Second pass: SKHelper.SplitColumnName of the source is compared with the
                // destination internal name stripped of spaces, then with its display name, then
                // with its internal name.
                temp = temp == null ? SourceColumns.FirstOrDefault(sc => SKHelper.SplitColumnName(sc.InternalName, sc.NodeType) != null &&
                                                     (SKHelper.SplitColumnName(sc.InternalName, sc.NodeType).EqualInvariant(destInternalName) || SKHelper.SplitColumnName(sc.InternalName, sc.NodeType).EqualInvariant(item.Name) || SKHelper.SplitColumnName(sc.InternalName, sc.NodeType).EqualInvariant(item.InternalName))) : temp;
                // Third pass: the source display name, translated by GetSPNameByAlfrescoName, is
                // compared with the destination name or internal name; failing that, the raw
                // source name is compared with the destination name.
                temp = temp == null ? SourceColumns.FirstOrDefault(sc => Alfresco.Constant.GetSPNameByAlfrescoName(sc.Name).EqualInvariant(item.Name) || Alfresco.Constant.GetSPNameByAlfrescoName(sc.Name).EqualInvariant(item.InternalName) || sc.Name.EqualInvariant(item.Name)) : temp;
                if (temp != null)
                {
                    // Multi-value destinations append the source name; single-value ones set it.
                    // Either way the source field is recorded, and it is marked mapped.
                    if (item.IsMulti)
                        destinationColumns[index].MappedColumns.Add(temp.Name);
                    else
                        destinationColumns[index].MappedColumn = temp.Name;

                    destinationColumns[index].MappedFields.Add(temp.SourceField);
                    // Nothing checks IsMapped before matching, so one source column can be matched
                    // to several destinations.
                    temp.IsMapped = true;
                }
                index++;
            }

            if (ColumnMappings == null)
                ColumnMappings = new List<SKFieldMappingInfo>();

            // Unmatched destinations are still added, with an empty list of source fields.
            foreach (var item in destinationColumns)
            {
                ColumnMappings.Add(new SKFieldMappingInfo { DestField = item.SourceField, MappedSourceFields = item.MappedFields });
            }

            MigrationConfig.Logger.LogInfoMessage("GetDefaultColumnMappings: Fetching default column mappings completed");
        }

        private async Task<List<SKField>> GetDestinationFields()
        {
            try
            {
                // The target list fields are read on a background thread. Any failure is logged
                // and yields an empty list.
                return await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.TargetList.ID));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                return new List<SKField>();
            }
        }

        private string GetSPTypeByAlfrescoName(string type)
        {
            try
            {
                // Returns the last colon-separated segment: "cm:title" becomes "title", "name"
                // stays "name", and null stays null.
                return type?.Split(':').Last();
            }
            catch (Exception)
            {
                return type;
            }
        }

        /// <summary>
        /// Produces the source columns. Without aspect names these are the Alfresco default
        /// columns. With aspect names they are the properties of each aspect, followed by any extra
        /// aspect properties not already present by name.
        /// </summary>
        private async Task<List<PropertiesColumnMapping>> GetSourceColumns()
        {
            _rawSourceColumns = _aspectNames != null ? new List<PropertiesColumnMapping>() : new List<PropertiesColumnMapping>(Alfresco.Constant.DefaultColumns.Select(s => CreatePropertyColumn(s)));
            if (_aspectNames != null)
            {
                foreach (var aspectName in _aspectNames)
                {
                    try
                    {
                        var aspect = await GetAspectColumns(aspectName);
                        if (aspect.Properties != null && aspect.Properties.Count() > 0)
                        {
                            foreach (var item in aspect.Properties)
                            {
                                // This checks the bound sourceColumns field, not the list being
                                // built. On a first fill, when sourceColumns is null, same-titled
                                // properties from different aspects are all added.
                                if (sourceColumns == null || !sourceColumns.Any(s => s.Name.EqualInvariant(item.Title)))
                                    _rawSourceColumns.Add(CreatePropertyColumn(item, item.Id));
                            }
                        }
                        else
                        {
                            //If there are no custom properties, only below might work
                            if (aspect.Id == "cm:attachable")
                            {
                                if (sourceColumns == null || !sourceColumns.Any(s => s.Name.EqualInvariant(aspect.Title)))
                                    _rawSourceColumns.Add(CreatePropertyColumn(new Property { Title = aspect.Title, Id = aspect.Id, DataType = "Attachable" }, aspect.Id));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one aspect is logged and the remaining aspects are still
                        // processed.
                        MigrationConfig.Logger.LogException(ex);
                    }
                }

                if (_aspectProperties?.Count > 0)
                {
                    foreach (var item in _aspectProperties)
                    {
                        // Unlike the aspect loop, this duplicate check is against the columns
                        // gathered in this call.
                        if (!_rawSourceColumns.Any(S => S.Name.EqualInvariant(item.Title)))
                        {
                            _rawSourceColumns.Add(CreatePropertyColumn(item, item.Id));
                        }
                    }
                }
            }
            return _rawSourceColumns;
        }

        private async Task<Aspect> GetAspectColumns(string aspectName)
        {
            try
            {
                // Service failures are logged, and an empty Aspect is returned instead of
                // throwing.
                return await _alfrescoService.GetAspectColumnsAsync(aspectName, 1);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                return new Aspect();
            }
        }

        /// <summary>
        /// Builds a source column from an Alfresco property. The name falls back to the property Id
        /// when Title is null. The source field gets a fresh Guid, and its internal name is
        /// aspectId, or the title when aspectId is empty.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(Property field, string aspectId = "")
        {
            var column = new PropertiesColumnMapping
            {
                Name = field.Title ?? field.Id,
                InternalName = aspectId,
                Type = field.DataType,
                IsMulti = field.IsMultiValued,
                SourceField = new SKField()
                {
                    Id = Guid.NewGuid(),
                    InternalName = String.IsNullOrEmpty(aspectId) ? field.Title : aspectId,
                    Title = field.Title,
                    FieldTypeKind = Alfresco.Constant.GetSPFieldTypeByAlfrescoType(field.DataType)
                },
                MappedColumns = new BindableCollection<string>(),
                NodeType = field.NodeType
            };
            // The field type kind comes from the Alfresco data type, and its enum name is copied
            // into FieldTypeAsString.
            column.SourceField.FieldTypeAsString = column.SourceField.FieldTypeKind.ToString();

            column.MappedFields = new List<SKField>();
            // The column starts with one null entry in MappedColumns.
            column.MappedColumns.Add(null);
            return column;
        }

        /// <summary>
        /// Builds a destination column from a SharePoint field. The null placeholder in
        /// MappedColumns is added unless forFieleSystem is true. IsMulti treats a missing
        /// AllowMultipleValues as false.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(SKField field, bool forFieleSystem = false)
        {
            var column = new PropertiesColumnMapping
            {
                Name = field.DisplayName,
                InternalName = field.InternalName,
                Id = field.Id,
                Type = field.FieldTypeAsString,
                IsMulti = field.AllowMultipleValues.GetValueOrDefault(),
                IsUnique = field.EnforceUniqueValues,
                SourceField = field,
                MappedColumns = new BindableCollection<string>(),
            };
            if (!forFieleSystem)
                column.MappedColumns.Add(null);
            column.MappedFields = new List<SKField>();
            return column;
        }

        /// <summary>
        /// Used for the default Alfresco columns. Unlike the two-argument overload, it sets no Guid
        /// or field type and adds no null placeholder to MappedColumns.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(Property field)
        {
            var column = new PropertiesColumnMapping
            {
                Name = field.Title,
                InternalName = field.Id,
                Type = field.DataType,
                IsMulti = field.IsMultiValued,
                SourceField = new SKField()
                {
                    InternalName = field.Id,
                    Title = field.Title,
                },
                MappedColumns = new BindableCollection<string>(),
            };
            column.MappedFields = new List<SKField>();
            return column;
        }

        /// <summary>
        /// Order matters: mappings are filled before the template message is built, and
        /// unsubscribing happens just before Proceed. Any failure is published to the parent view
        /// model as an ExceptionPublishMessage and logged, and the busy state is always cleared.
        /// </summary>
        public async void StartContentMigration()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage($"StartContentMigration: started migration ");
                IsBusy = true;
                
                await GetMappings();
                var contentMigrationTemplateMessage = PrepareAndGetContentTemplateMessage();

                base.UnsubscribeEventAggregator();

                Proceed(contentMigrationTemplateMessage, PrepareAndGetImportCopyOptionsMessage());
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only mappings that are still null are fetched, so mappings confirmed in a child dialog
        /// are kept. Column mappings are resolved before content type mappings.
        /// </summary>
        private async Task GetMappings()
        {
            if (ColumnMappings == null)
                await FetchSavedColumnMappings();
            if (ContentTypeMapping == null)
                await GetSavedContentTypeMappings();
        }

        /// <summary>
        /// Carries the naming options and attachment flag. It is tagged with ParentViewModelId
        /// rather than this dialog's id, and also carries the destination SharePoint version from
        /// MigrationConfig.
        /// </summary>
        public ImportCopyOptionsMessage PrepareAndGetImportCopyOptionsMessage()
        {
            ImportCopyOptionsMessage importCopyOptionMessage;

            importCopyOptionMessage = new ImportCopyOptionsMessage
            {
                ReplaceWith = ReplaceWith,
                IsLimitto256 = IsLimitto256,
                CanAllowSpecialChars = CanAllowSpecialChars,
                ViewModelId = ParentViewModelId,
                SPVersion = MigrationConfig.DestinationConnection.SPVersion,
                CanImportAttachments = CanImportAttachments,
            };
            return importCopyOptionMessage;
        }

        /// <summary>
        /// Combines the mappings with the permission, shortcut and column-creation flags.
        /// CheckColumn is sent as BehaviourColumn.
        /// </summary>
        private ContentMigrationTemplateMessage PrepareAndGetContentTemplateMessage()
        {
            var contentMigrationTemplateMessage = new ContentMigrationTemplateMessage
            {
                ViewModelId = ParentViewModelId,
                ContentTypeMapping = ContentTypeMapping,
                ColumnMappings = ColumnMappings,
                SilentModeActionBehaviour = SilentModeActionBehaviour,
                IsUniquePermissions = IsUniquePermissions,
                CanCreateColumnInDestination = CanCreateColumnInDestination,
                CanMigrateShortcuts = CanMigrateShortcuts,
                IsDefaultUserOrGroupMappings = IsDefaultUserOrGrpMappings,
                BehaviourColumn = CheckColumn,
            };

            return contentMigrationTemplateMessage;
        }
    }
}
