/*
 * Lets a user pair each content type of a source SharePoint list with a content type of a
 * destination list, either by automatic matching or by dragging a destination type onto a source
 * row. PopulateMappings loads both lists' content types through the content service. It then
 * either runs the automatic pre-mapping or merges a previously saved mapping with the freshly
 * loaded types. RemoveMapping and Drop edit single pairs and toggle IsMapped on destination types,
 * while GetMappings and PublishMapping turn the pairs into a dictionary and store them.
 * MappingKey, built in the constructor from both lists, is the lookup key for both loading and
 * saving, and most methods log exceptions instead of rethrowing them.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Messages;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.Services.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ContentTypeMapping = Cyrenex.SPMigrator.WPF.App.Dialogs.ContentTypeMapping;
using SPContentFactory = Cyrenex.SPMigrator.Services.Factory.ConnectionFactory<Cyrenex.SPMigrator.IServices.ISPContentService, Cyrenex.SPMigrator.Connectors.SPWebContent>;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.ContentTypeMappings
{
    /// <summary>
    /// Acts as its own drag-and-drop target: destination content types are dragged onto source
    /// rows, and Drop records the pairing.
    /// </summary>
    public class TeamsContentTypeMappingsViewModel : Cyrenex.SPMigrator.WPF.App.BaseWidgetScreen, IDropTarget
    {
        /// <summary>
        /// Content migration instance GUID
        /// </summary>
        private Guid ContentMigrationVmId { get; set; }

        /// <summary>
        /// User's input including source/destination sites and lists
        /// </summary>
        private ContentMigrationInputPackage InputPackage { get; set; }

        /// <summary>
        /// Source content types
        /// </summary>
        public BindableCollection<ContentTypeMapping> SourceContentTypes
        {
            get => _sourceContentTypes;
            set
            {
                _sourceContentTypes = value;
                // The view is bound to the property, so replacing the whole collection reaches the
                // view only through this notification.
                NotifyOfPropertyChange(() => SourceContentTypes);
            }
        }

        /// <summary>
        /// Destination content types
        /// </summary>
        public BindableCollection<VMContentType> TargetContentTypes
        {
            get => _targetContentTypes;
            set
            {
                _targetContentTypes = value;
                NotifyOfPropertyChange(() => TargetContentTypes);
            }
        }

        /// <summary>
        /// Mapping data of source and destination content types for the current source and destination lists.
        /// </summary>
        public XmlDictionary<SKContentTypeBase, SKContentTypeBase> ContentTypeMappings { get; set; }

        /// <summary>
        /// Current Migration work model bound against view
        /// </summary>
        private MigrationModule MigrationModule { get;set; }

        /// <summary>
        /// Header texts shown in the view; both are set once in the constructor and never changed
        /// here.
        /// </summary>
        public string MappedListHeadear { get; set; }

        public string DestListHeader { get; set; }

        /// <summary>
        /// Mapping key for source and destination site pair lists mapping
        /// </summary>
        private string MappingKey { get; set; }

        /// <summary>
        /// MigrationCenter Mapping Instance
        /// </summary>
        public TeamsContentTypeMappingsViewModel(Services.Factory.IMigrationBaseFactory migrationBaseFactory, Caliburn.Micro.IEventAggregator eventAggregator, Guid parentVmId, Guid contentMigrationVm, ContentMigrationInputPackage inputPackage, MigrationModule migrationModule) : this(migrationBaseFactory, eventAggregator, inputPackage, migrationModule, parentVmId)
        {
            ParentViewModelId = parentVmId;
            ContentMigrationVmId = contentMigrationVm;

            // Only this constructor creates the dictionary; the other constructor leaves it null
            // until PublishMapping assigns it.
            ContentTypeMappings = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="migrationBaseFactory">MigrationBaseFactory instance</param>
        /// <param name="eventAggregator">EventAggregator instance</param>
        /// <param name="inputPackage">Source and destination input package</param>
        /// <param name="migrationModule">MigrationModule instance</param>
        /// <param name="parentVmId">Parent View Model's GUID</param>
        public TeamsContentTypeMappingsViewModel(Services.Factory.IMigrationBaseFactory migrationBaseFactory, Caliburn.Micro.IEventAggregator eventAggregator, ContentMigrationInputPackage inputPackage, MigrationModule migrationModule, Guid parentVmId) : base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            #region Class Level Fields
            InputPackage = inputPackage;
            MigrationModule = migrationModule;
            #endregion

            // The key joins each side's site URL and list URL with "::", e.g. source "/sites/a" +
            // "/Docs" and target "/sites/b" + "/Tasks" give "/sites/a/Docs::/sites/b/Tasks";
            // without both lists the key stays null.
            if(InputPackage.SourceList!=null && InputPackage.TargetList != null)
            MappingKey = $"{InputPackage.SourceList?.SiteUrl}{InputPackage.SourceList?.Url}::{InputPackage.TargetList?.SiteUrl}{InputPackage.TargetList?.Url}";

            DestListHeader = "Destination List Content Types";
            MappedListHeadear = "Destination List Mapped Content Types";
        }

        BindableCollection<ContentTypeMapping> _sourceContentTypes = new BindableCollection<ContentTypeMapping>();
        BindableCollection<VMContentType> _targetContentTypes = new BindableCollection<VMContentType>();

        /// <summary>
        /// Prepares a temp content type mapping
        /// </summary>
        private VMContentType GetMappedDestContentType(VMContentType srcListContentType, List<VMContentType> destListContentTypes)
        {

            // Picks a destination in two steps: first a case-insensitive name match of the same
            // folder kind, otherwise, when the source's parent ID is a SharePoint built-in type,
            // the first destination with that same parent. It returns null when neither step finds
            // one or when either input is null or empty.
            if (srcListContentType != null && destListContentTypes != null && destListContentTypes.Any())
            {
                VMContentType destCont = destListContentTypes.FirstOrDefault(content => content.Name.Equals(srcListContentType.Name, StringComparison.InvariantCultureIgnoreCase));
                SKContentTypeId sourceCntTypeId = new SKContentTypeId(srcListContentType.Id);
                // A same-named type is rejected when exactly one of the pair is a folder type, and
                // the built-in parent fallback is tried instead.
                if (destCont != null && sourceCntTypeId.IsFolder == new SKContentTypeId(destCont.Id).IsFolder) //Check if folder content types are getting mapped
                {
                    return destCont;
                }
                else if (BuiltInContentTypes.SharePointBuiltInContentTypes.ContainsKey(sourceCntTypeId.Parent.Value))
                {
                    // finds the content type which inherits from the same built-in content type.
                    return destListContentTypes.FirstOrDefault(tct => new SKContentTypeId(tct.Id).Parent.Value.EqualsInvariantNullCompatible(sourceCntTypeId.Parent.Value, StringComparison.InvariantCultureIgnoreCase));
                }
            }
            return null;
        }

        /// <summary>
        /// ContentTypes Mapping pre mapping 
        /// </summary>
        private void PreContentTypeMapping()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("PreContentTypeMapping: mapping content type started");
                // Overwrites every row's target, so rows with no match get null instead of the
                // placeholder set by CreateContentTypeMapping.
                if (SourceContentTypes != null && TargetContentTypes != null)
                {
                    foreach (ContentTypeMapping contentType in SourceContentTypes)
                    {
                        // ToList copies the references only, so setting IsMapped on the result
                        // marks the same object the view shows in TargetContentTypes.
                        VMContentType mappedDestContentType = GetMappedDestContentType(contentType.SourceContentType, TargetContentTypes.ToList());
                        if (mappedDestContentType != null)
                            mappedDestContentType.IsMapped = true;

                        contentType.TargetContentType = mappedDestContentType;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Creates a mapping object to map source content type to destination content type.
        /// </summary>
        private ContentTypeMapping CreateContentTypeMapping(SKContentTypeBase skContentType) => new ContentTypeMapping()
        {
            SourceContentType = skContentType.MapTo<VMContentType>(),
            TargetContentType = new VMContentType()
        };

        /// <summary>
        /// Intializes the source and destination content type lists used by Content Mapping tab.
        /// source - available Custom Content types from source list.
        /// destination - available Custom Content types from destination list.
        /// </summary>
        public async System.Threading.Tasks.Task PopulateMappings(bool isResetToDefault, MouseButtonEventArgs e) => await PopulateMappings(isResetToDefault);
        /// <summary>
        /// Loads the source types as rows and the destination types as a flat list. It then either
        /// auto-maps them or rebuilds the rows from the mapping saved under MappingKey, reconciled
        /// against what the lists now contain. The overload taking MouseButtonEventArgs ignores the
        /// event and calls this one.
        /// </summary>
        public async System.Threading.Tasks.Task PopulateMappings(bool isResetToDefault)
        {
            MigrationConfig.Logger.LogInfoMessage("PopulateMappings: Populate mappings started.");
            try
            {
                // Reset in the finally block, so the busy state clears even when loading fails.
                IsBusy = true;
                var srcContentTypes = new List<SKContentTypeBase>();

                // new Guid throws when the list ID is not a GUID string; that exception is handled
                // by the catch below, like any service failure.
                srcContentTypes = await SPContentFactory.Invoke(InputPackage.SourceConnetion,InputPackage.SourceSiteUrl,MigrationBaseFactory)
                                                        .GetListContentTypes(new Guid(InputPackage.SourceList.ID),InputPackage.SourceList.Name);

                // Every row starts with an empty VMContentType as its target rather than null.
                SourceContentTypes = new BindableCollection<ContentTypeMapping>(srcContentTypes.Select(CreateContentTypeMapping).ToList());

                var targetContentTypes = await SPContentFactory.Invoke(InputPackage.TargetConnection,InputPackage.TargetSiteUrl,MigrationBaseFactory)
                                                                .GetListContentTypes(new Guid(InputPackage.TargetList.ID),InputPackage.TargetList.Name);

                TargetContentTypes = new BindableCollection<VMContentType>(targetContentTypes.Select(c => c.MapTo<VMContentType>()).ToList());
                // Finds a saved mapping only when it was stored with the same source and
                // destination list URLs.
                SKContentTypeMapping mappingResults = Services.Extensions.MappingsStore.GetSavedMappings<SKContentTypeMapping>(SKConstant.ContentMappingPath, MappingKey);

                // A reset discards any saved mapping and rebuilds all pairs automatically.
                if (mappingResults == null || isResetToDefault)
                {
                    PreContentTypeMapping();
                }
                else
                {
                    MigrationConfig.Logger.LogInfoMessage("PopulateMappings: Adding New content types.");
                    // Keeps the freshly loaded rows so the saved rows can be compared with the
                    // list's current content types.
                    var defaultSourceContentTypes = SourceContentTypes;
                    SourceContentTypes = new BindableCollection<ContentTypeMapping>(mappingResults.SourceContentTypes.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.ContentTypeMapping, ContentTypeMapping>().ToList());

                    // A loaded type that has no saved row (compared by name and Id) is appended.
                    // Its target is the destination with exactly the same name and IsItem value;
                    // this is case-sensitive, unlike GetMappedDestContentType, and has no built-in
                    // fallback. When nothing matches, the row keeps its empty placeholder target.
                    foreach (ContentTypeMapping contentType in defaultSourceContentTypes)
                    {
                        ContentTypeMapping newSourceCntType = SourceContentTypes.FirstOrDefault(c => c.SourceContentType.Name == contentType.SourceContentType.Name && c.SourceContentType.Id == contentType.SourceContentType.Id);
                        if (newSourceCntType == null)
                        {
                            VMContentType mapContentType = TargetContentTypes.FirstOrDefault(c => c.Name == contentType?.SourceContentType?.Name && c.IsItem == contentType?.SourceContentType?.IsItem);
                            if (mapContentType != null)
                            {
                                contentType.TargetContentType = mapContentType;
                            }
                            SourceContentTypes.Add(contentType);
                        }

                        // Every destination that matches a loaded type by name and IsItem is
                        // flagged as mapped, and a saved row whose target is null takes it.
                        var destContentType = TargetContentTypes.FirstOrDefault(c => c.Name == contentType?.SourceContentType?.Name && c.IsItem == contentType?.SourceContentType?.IsItem);
                        if (destContentType != null)
                        {
                            destContentType.IsMapped = true;
                            if (newSourceCntType != null && newSourceCntType.TargetContentType == null)
                                newSourceCntType.TargetContentType = destContentType;
                        }
                    }

                    // Iterates over a snapshot so rows can be removed during the loop. A saved row
                    // whose type no longer exists in the source list is dropped, e.g. a type
                    // deleted after the last save. A target whose name and Id are no longer among
                    // the destination types is cleared.
                    foreach (ContentTypeMapping contentType in SourceContentTypes.ToList())
                    {
                        if (defaultSourceContentTypes.FirstOrDefault(c => c.SourceContentType.Name == contentType.SourceContentType.Name && c.SourceContentType.Id == contentType.SourceContentType.Id) == null)
                            SourceContentTypes.Remove(contentType);

                        if (TargetContentTypes.FirstOrDefault(c => c.Name == contentType?.TargetContentType?.Name && c.Id == contentType?.TargetContentType?.Id) == null)
                            contentType.TargetContentType = null;

                    }
                }
            }
            catch (Exception ex)
            {
                // Reports the failure to the UI through the event aggregator, tagged with
                // MigrationConfig.Id, and also logs it.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = ex.Message });
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage("PopulateMappings: Populate mappings completed.");
                IsBusy = false;
            }
        }

        /// <summary>
        /// Removes mapping of the specified source and destination content types pair.
        /// </summary>
        public void RemoveMapping(ContentTypeMapping contentType)
        {
            try
            {
                // Rows without a target are left unchanged.
                if (contentType.TargetContentType != null)
                {
                    // The destination is found by Id, not by reference, so a restored mapping
                    // whose target object differs from the listed one still clears the listed
                    // type's flag.
                    if (TargetContentTypes.FirstOrDefault(s => s.Id == contentType.TargetContentType.Id) != null)
                        TargetContentTypes.FirstOrDefault(s => s.Id == contentType.TargetContentType.Id).IsMapped = false;

                    // The row is found by reference, so only the instance held in
                    // SourceContentTypes is changed.
                    SourceContentTypes.FirstOrDefault(c => c == contentType).TargetContentType = null;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Generates source and destination mapping info by matching and comparing source and destination lists
        /// </summary>
        public XmlDictionary<SKContentTypeBase, SKContentTypeBase> GetMappings()
        {
            // Each key is the source type converted to SKContentTypeBase. The value is the
            // converted target, or null for an unmapped row, so every row appears in the result.
            var mappings = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();

            foreach (ContentTypeMapping sourceNode in SourceContentTypes)
            {
                mappings.Add(sourceNode.SourceContentType.MapTo<SKContentTypeBase>(), sourceNode.TargetContentType != null ? sourceNode.TargetContentType.MapTo<SKContentTypeBase>() : null);
            }

            return mappings;
        }

        /// <summary>
        /// Saves mapping to document directory for history purposes
        /// </summary>
        public void PublishMapping()
        {
            MigrationConfig.Logger.LogInfoMessage("PublishMapping: saving content type mappings started.");
            try
            {
                if (SourceContentTypes != null)
                {
                    // Refreshes the public dictionary from the current rows before they are saved.
                    ContentTypeMappings = GetMappings();

                    // Stores the rows, all destination types with their IsMapped flags, and
                    // MappingKey. This is what PopulateMappings reads back with GetSavedMappings
                    // under the same key.
                    SKContentTypeMapping skContentTypeMapping = new SKContentTypeMapping()
                    {
                        SourceContentTypes = SourceContentTypes.MapCollectionTo<ContentTypeMapping, Cyrenex.SPMigrator.SKModels.Mapping.ContentTypeMapping>().ToList(),
                        DestContentType = TargetContentTypes.ToList(),
                        Key = MappingKey
                    };
                    Services.Extensions.MappingsStore.SaveMappings<SKContentTypeMapping>(MappingFor.SKContentType, skContentTypeMapping, SKConstant.ContentMappingPath);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage("PublishMapping: saving content type mappings completed.");
            }
        }

        /// <summary>
        /// Triggered while an item is dragged over the target
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            // Accepts every drag and highlights the target; whether the drop changes anything is
            // decided in Drop.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// Triggered when an item is dropped on the target
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo.Data != null)
                {
                    // The casts expect a VMContentType being dragged onto a ContentTypeMapping
                    // row; any other data makes the cast throw, and the exception is logged below.
                    VMContentType dragElement = (VMContentType)dropInfo.Data;
                    ContentTypeMapping srcContentType = (ContentTypeMapping)dropInfo.TargetItem;
                    // Pairs only types of the same IsItem kind. Dropping onto no row yields null,
                    // which is not equal to a bool, so the drop is ignored; a non-item type
                    // dropped on an item row also does nothing.
                    if (srcContentType?.SourceContentType.IsItem == dragElement.IsItem)
                    {
                        // Replaces the row's current target. IsMapped of a previously assigned
                        // destination is left as it was; only the dropped type is flagged.
                        SourceContentTypes.FirstOrDefault(c => c == srcContentType).TargetContentType = dragElement;
                        if (TargetContentTypes.FirstOrDefault(s => s == dragElement) != null)
                            TargetContentTypes.FirstOrDefault(s => s == dragElement).IsMapped = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }
    }
}
