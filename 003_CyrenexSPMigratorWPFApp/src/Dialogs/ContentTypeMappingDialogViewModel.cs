/*
 * Runs a dialog in which the user pairs each source content type with a destination content type
 * by dragging, then saves the pairs. The constructor builds a storage key from the migration
 * module and the list URLs, then starts PopulateMappings in the background. That method fills
 * SourceContentTypes with fixed File/Folder rows, Alfresco aspect rows or the source list's
 * content types, and fills TargetContentTypes from the target list or, for groups migration, from
 * the source types. It then either auto-matches the rows or merges a previously saved mapping.
 * Drop and RemoveMapping edit the pairs and the IsMapped flags on the shared target objects, and
 * PublishMapping saves the pairs under the key and hands them to Proceed.
 */
using AutoMapper;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class ContentTypeMappingDialogViewModel : DialogBase, IDropTarget
    {
        private Guid ContentMigrationVmId { get; set; }
        private ContentMigrationInputPackage InputPackage { get; set; }
        private BindableCollection<ContentTypeMapping> sourceContentTypes;
        public BindableCollection<ContentTypeMapping> SourceContentTypes
        {
            get { return sourceContentTypes; }
            set
            {
                sourceContentTypes = value;
                NotifyOfPropertyChange(() => SourceContentTypes);
            }
        }
        private BindableCollection<VMContentType> targetContentTypes;
        public BindableCollection<VMContentType> TargetContentTypes
        {
            get { return targetContentTypes; }
            set
            {
                targetContentTypes = value;
                NotifyOfPropertyChange(() => TargetContentTypes);
            }
        }
        /// <summary>
        /// Computed once in the constructor. The same key looks up saved mappings in
        /// PopulateMappings and tags the record that PublishMapping saves, so a saved mapping is
        /// reused only for the same key.
        /// </summary>
        private string _mappingKey;
        private MigrationModule MigrationModule { get; set; }
        /// <summary>
        /// Aspect names with everything up to the first colon removed. This stays null unless the
        /// constructor received a non-empty aspect list; in Alfresco mode each name becomes one
        /// folder row.
        /// </summary>
        private List<string> _alfrescoAspectNames;
        /// <summary>
        /// For groups migration the right-hand list holds the source list's own types rather than a
        /// destination list's, so both headers change wording.
        /// </summary>
        public string MappedListHeadear { get; set; }
        public string DestListHeader { get; set; }
        /// <summary>
        /// MigrationConfig, InputPackage and MigrationModule are assigned before GetMappingkey,
        /// because the key reads all three; the groups case reads MigrationConfig.MigrationModule.
        /// </summary>
        public ContentTypeMappingDialogViewModel(IMigrationBaseFactory migrationBaseFactory, ContentMigrationInputPackage inputPackage, MigrationModule migrationModule)
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            InputPackage = inputPackage;
            MigrationModule = migrationModule;
            _mappingKey = GetMappingkey();
            DestListHeader = MigrationModule == MigrationModule.SharePointGroupsMigration ? "All List Content Types" : "Destination List Content Types";
            MappedListHeadear = MigrationModule == MigrationModule.SharePointGroupsMigration ? "Mapped Content Types" : "Destination List Mapped Content Types";
        }
        /// <summary>
        /// Aspects are prepared before population starts so that PrepareAlfrescoMappings can see
        /// them. Population then runs on a thread-pool task that is not awaited, so the constructor
        /// returns while the collections are still being built, and IsBusy reports progress.
        /// </summary>
        public ContentTypeMappingDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid parentVmId, Guid contentMigrationVm, ContentMigrationInputPackage inputPackage, MigrationModule migrationModule, List<string> alfrescoAspects = null)
            : this(migrationBaseFactory, inputPackage, migrationModule)
        {
            EventAggregator = eventAggregator;
            ParentViewModelId = parentVmId;
            ContentMigrationVmId = contentMigrationVm;
            if (alfrescoAspects?.Count > 0)
            {
                PrepareAspects(alfrescoAspects);
            }

            _ = Task.Run(() => PopulateMappings(false));
        }
        /// <summary>
        /// Keeps only the text after the first colon. For example, "ns:name" becomes "name".
        /// Entries with no colon, or with a colon at position 0, are dropped.
        /// </summary>
        private void PrepareAspects(List<string> aspects)
        {
            _alfrescoAspectNames = new List<string>();
            foreach (var aspect in aspects)
            {
                var index = aspect.IndexOf(":");
                if (index > 0)
                {
                    _alfrescoAspectNames.Add(aspect.Substring(index + 1));
                }
            }

        }
        /// <summary>
        /// Groups migration keys on the configured module plus the target site URL and list URL
        /// joined. EngDrop keys on source site+list and target site+list, separated by "::".
        /// Alfresco keys on the source site URL and the target site+list. Every other module keys
        /// on the target site+list alone; for example, SiteUrl "A" and Url "B" give "AB".
        /// </summary>
        private string GetMappingkey()
        {
            switch (MigrationModule)
            {
                case MigrationModule.SharePointGroupsMigration:
                    return String.Format("{0}::{1}", MigrationConfig.MigrationModule, InputPackage.TargetList.SiteUrl + InputPackage.TargetList.Url);
                case MigrationModule.EngDropToSharePoint:
                    return (InputPackage.SourceList.SiteUrl + InputPackage.SourceList.Url) + "::" + (InputPackage.TargetList.SiteUrl + InputPackage.TargetList.Url);
                case MigrationModule.AlfrescoToSharePoint:
                    return (InputPackage.SourceList.SiteUrl) + "::" + (InputPackage.TargetList.SiteUrl + InputPackage.TargetList.Url);
                default:
                    return InputPackage.TargetList.SiteUrl + InputPackage.TargetList.Url;
            }
        }
        /// <summary>
        /// File-based modules have no source list to query, so the source side is two fixed rows:
        /// File marked as an item and Folder marked as not an item. Drop accepts only destinations
        /// with the same IsItem value.
        /// </summary>
        private void FetchFileSystemSourceContentType()
        {
            SourceContentTypes = new BindableCollection<ContentTypeMapping>();

            var file = new ContentTypeMapping();
            file.SourceContentType = new VMContentType { Name = "File", IsItem = true, Id = "0x01" };
            SourceContentTypes.Add(file);

            var folder = new ContentTypeMapping();
            folder.SourceContentType = new VMContentType { Name = "Folder", IsItem = false, Id = "0x0120" };
            SourceContentTypes.Add(folder);
        }
        /// <summary>
        /// A destination with the same name, ignoring case, wins only when both ids agree on
        /// IsFolder. Otherwise, if the source id's Parent value is a key in the built-in table, the
        /// first destination whose Parent value equals it is returned. For example, a source
        /// "Contract" that has no name match but a built-in parent maps to the first destination
        /// sharing that parent.
        /// </summary>
        private VMContentType GetMappedDestContentType(VMContentType srcListContentType, List<VMContentType> destListContentTypes)
        {
            if ((srcListContentType == null || destListContentTypes == null || !destListContentTypes.Any()))
                return null;

            var contentType = destListContentTypes.FirstOrDefault(content => content.Name.Equals(srcListContentType.Name, StringComparison.InvariantCultureIgnoreCase));
            var srcCtypeId = new SKContentTypeId(srcListContentType.Id);
            if (contentType != null && (srcCtypeId.IsFolder == new SKContentTypeId(contentType.Id).IsFolder))
            {
                return contentType;
            }

            return BuiltInContentTypes.SharePointBuiltInContentTypes.ContainsKey(srcCtypeId.Parent.Value) ? destListContentTypes.FirstOrDefault(tct => new SKContentTypeId(tct.Id).Parent.Value.EqualsInvariantNullCompatible(srcCtypeId.Parent.Value, StringComparison.InvariantCultureIgnoreCase)) : null;
        }
        /// <summary>
        /// Fills every source row's target from GetMappedDestContentType; a row with no match gets
        /// a null target. Failures are only logged.
        /// </summary>
        private void PreContentTypeMapping()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("PreContentTypeMapping: mapping content type started");

                if (SourceContentTypes != null && TargetContentTypes != null)
                {
                    foreach (var srcListContentType in SourceContentTypes)
                    {
                        // ToList makes a new list that holds the same VMContentType objects, so
                        // setting IsMapped marks the item shown in the destination list.
                        var matchedContentType = GetMappedDestContentType(srcListContentType.SourceContentType, TargetContentTypes.ToList());
                        if (matchedContentType != null)
                            matchedContentType.IsMapped = true;

                        srcListContentType.TargetContentType = matchedContentType;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }
        /// <summary>
        /// The target starts as an empty VMContentType, not null. Auto-matching or the
        /// saved-mapping merge replaces it afterwards.
        /// </summary>
        private ContentTypeMapping CreateContentTypeMapping(SKContentTypeBase skContentType)
        {
            var contentTypeDisplayItem = new ContentTypeMapping()
            {
                SourceContentType = skContentType.MapTo<VMContentType>(),
                TargetContentType = new VMContentType(),
            };
            return contentTypeDisplayItem;
        }
        /// <summary>
        /// Marks the mouse event handled so the click does not route further, then runs the normal
        /// population.
        /// </summary>
        public async Task PopulateMappings(bool isResetToDefault, MouseButtonEventArgs e)
        {
            e.Handled = true;
            await PopulateMappings(isResetToDefault);
        }
        /// <summary>
        /// Source rows are built first by module, then target rows, then either auto-matching or a
        /// merge with the saved mapping. Note that srcContentTypes stays empty for file-based and
        /// Alfresco modules.
        /// </summary>
        public async Task PopulateMappings(bool isResetToDefault)
        {
            MigrationConfig.Logger.LogInfoMessage("PopulateMappings: Populate mappings started.");

            try
            {
                IsBusy = true;
                bool IsFileSystem = false;
                List<SKContentTypeBase> srcContentTypes = new List<SKContentTypeBase>();
                switch (MigrationModule)
                {
                    case MigrationModule.FileSystemToSharePoint:
                    case MigrationModule.FileSystemToDrive:
                    case MigrationModule.FileSystemToSPFolder:
                    case MigrationModule.SPToFileSystem:
                    case MigrationModule.SPtoMSTeams:
                    case MigrationModule.MSTeamstoSP:
                        IsFileSystem = true;
                        break;

                    case MigrationModule.AlfrescoToSharePoint:
                        PrepareAlfrescoMappings();
                        break;
                    default:
                        // The default branch also covers SharePointGroupsMigration, which later
                        // reuses srcContentTypes as its target list.
                        srcContentTypes = await Task.Run(() =>
                       SPContentFactory(InputPackage.SourceConnetion, InputPackage.SourceSiteUrl, MigrationBaseFactory).GetListContentTypes(new Guid(InputPackage.SourceList.ID), InputPackage.SourceList.Name));
                        SourceContentTypes = new BindableCollection<ContentTypeMapping>(srcContentTypes
                            .Select(CreateContentTypeMapping).ToList());
                        break;
                }


                if (IsFileSystem)
                {
                    FetchFileSystemSourceContentType();
                }
                if (MigrationModule != MigrationModule.SharePointGroupsMigration)
                {
                    var targetContentTypes = await Task.Run(() =>
                   SPContentFactory(InputPackage.TargetConnection, InputPackage.TargetSiteUrl, MigrationBaseFactory).GetListContentTypes(new Guid(InputPackage.TargetList.ID), InputPackage.TargetList.Name));
                    TargetContentTypes = new BindableCollection<VMContentType>(targetContentTypes.Select(c => c.MapTo<VMContentType>()).ToList());

                }
                else
                {
                    // For groups migration, the targets are fresh VMContentType copies of the same
                    // source types rather than the source rows' own objects.
                    TargetContentTypes = new BindableCollection<VMContentType>(srcContentTypes.Select(c => c.MapTo<VMContentType>()).ToList());
                }

                var mappingResults = MappingsStore.GetSavedMappings<SKContentTypeMapping>(SKConstant.ContentMappingPath, _mappingKey);
                // Auto-matching runs when nothing was saved under the key, or when the caller asks
                // to reset; otherwise the saved pairs are merged with what was just fetched.
                bool isPreMappingRequired = mappingResults == null || isResetToDefault;

                if (isPreMappingRequired)
                    PreContentTypeMapping();
                else
                {
                    MigrationConfig.Logger.LogInfoMessage("PopulateMappings: Adding New content types.");

                    // The freshly fetched rows are kept aside while SourceContentTypes is replaced
                    // by the saved rows, so the two can be reconciled by name plus Id.
                    var defaultSourceContentTypes = SourceContentTypes;
                    SourceContentTypes = new BindableCollection<ContentTypeMapping>(mappingResults.SourceContentTypes.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.ContentTypeMapping, ContentTypeMapping>().ToList());


                    // A fetched type missing from the saved rows is appended, taking a target with
                    // the same name and IsItem if one exists. For every fetched type, a same-name,
                    // same-IsItem target is flagged IsMapped and fills a saved row whose target is
                    // null.
                    foreach (var contentType in defaultSourceContentTypes)
                    {
                        var newSourceCntType = SourceContentTypes.FirstOrDefault(c =>
                        c.SourceContentType.Name == contentType.SourceContentType.Name
                        && c.SourceContentType.Id == contentType.SourceContentType.Id);
                        if (newSourceCntType == null)
                        {
                            var mapContentType = TargetContentTypes.FirstOrDefault(c => c.Name == contentType?.SourceContentType?.Name && c.IsItem == contentType?.SourceContentType?.IsItem);

                            if (mapContentType != null)
                            {
                                contentType.TargetContentType = mapContentType;
                            }
                            SourceContentTypes.Add(contentType);
                        }

                        var destContentType = TargetContentTypes.FirstOrDefault(c => c.Name == contentType?.SourceContentType?.Name && c.IsItem == contentType?.SourceContentType?.IsItem);

                        if (destContentType != null)
                        {
                            destContentType.IsMapped = true;

                            if (newSourceCntType != null && newSourceCntType.TargetContentType == null)
                                newSourceCntType.TargetContentType = destContentType;
                        }
                    }

                    // The loop iterates over a ToList snapshot because it removes rows from
                    // SourceContentTypes. Saved rows whose type was not fetched again are dropped.
                    // Targets not present in TargetContentTypes by name and Id are cleared.
                    foreach (var contentType in SourceContentTypes.ToList())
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
                // The error is published on the UI thread and logged, and the dialog stays open
                // with whatever collections were built before the failure. The finally block
                // always clears IsBusy.
                EventAggregator.PublishOnUIThread(
                    new ExceptionPublishMessage()
                    {
                        ViewModelId = MigrationConfig.Id,
                        Exception = ex,
                        ExceptionMsg = ex.Message
                    }); ;

                //// app should continue while logging error
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage("PopulateMappings: Populate mappings completed.");
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each aspect becomes a folder row with the fixed id "0x0120" and IsItem false. With no
        /// aspects, the source list stays empty.
        /// </summary>
        private void PrepareAlfrescoMappings()
        {
            SourceContentTypes = new BindableCollection<ContentTypeMapping>();

            if (_alfrescoAspectNames != null)
            {

                foreach (var item in _alfrescoAspectNames)
                {
                    var folder = new ContentTypeMapping();
                    folder.SourceContentType = new VMContentType { Name = item, IsItem = false, Id = "0x0120" };
                    SourceContentTypes.Add(folder);
                }


            }
        }
        /// <summary>
        /// Looks up the target by Id and clears its IsMapped flag, then clears the row's target. A
        /// row without a target is left untouched, and errors are only logged.
        /// </summary>
        public void RemoveMapping(ContentTypeMapping contentType)
        {
            try
            {
                if (contentType.TargetContentType != null)
                {
                    if (TargetContentTypes.FirstOrDefault(s => s.Id == contentType.TargetContentType.Id) != null)
                        TargetContentTypes.FirstOrDefault(s => s.Id == contentType.TargetContentType.Id).IsMapped = false;

                    SourceContentTypes.FirstOrDefault(c => c == contentType).TargetContentType = null;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Keys are the source types. An unmapped row contributes a null value.
        /// </summary>
        public XmlDictionary<SKContentTypeBase, SKContentTypeBase> GetMappings()
        {
            var contentTypeMappings = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();

            foreach (var srcContentType in SourceContentTypes)
            {
                contentTypeMappings.Add(srcContentType.SourceContentType.MapTo<SKContentTypeBase>(), srcContentType.TargetContentType != null ? srcContentType.TargetContentType.MapTo<SKContentTypeBase>() : null);
            }

            return contentTypeMappings;
        }

        /// <summary>
        /// Does nothing when the source rows are not built yet. Otherwise it saves the pairs and
        /// the whole target list, including the IsMapped flags, under _mappingKey. It then passes
        /// the pairs, tagged with ParentViewModelId, to Proceed.
        /// </summary>
        public void PublishMapping()
        {
            MigrationConfig.Logger.LogInfoMessage("PublishMapping: saving content type mappings started.");

            try
            {
                if (SourceContentTypes != null)
                {

                    var contentTypeMappings = GetMappings();

                    var skContentType = new SKContentTypeMapping()
                    {
                        SourceContentTypes = SourceContentTypes.MapCollectionTo<ContentTypeMapping, Cyrenex.SPMigrator.SKModels.Mapping.ContentTypeMapping>().ToList(),
                        DestContentType = TargetContentTypes.ToList(),
                        Key = _mappingKey
                    };
                    MappingsStore.SaveMappings<SKContentTypeMapping>(MappingFor.ContentType, skContentType, SKConstant.ContentMappingPath);

                    // Notify that the user has saved the mappings
                    var mappingArgs = new ContentTypeMappingMessage(ParentViewModelId, contentTypeMappings);
                    Proceed(mappingArgs);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage("PublishMapping: saving content type mappings started.");
            }
        }
        /// <summary>
        /// Every drag is highlighted and allowed here; Drop decides whether a drop is accepted.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// The dragged data is cast to VMContentType and the target row to ContentTypeMapping; a
        /// failed cast is caught and logged.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo.Data != null)
                {
                    var dragElement = (VMContentType)dropInfo.Data;
                    var srcContentType = (ContentTypeMapping)dropInfo.TargetItem;

                    // When no row is under the pointer, the comparison is null and false, so
                    // nothing happens. Otherwise a target is accepted only if its IsItem matches
                    // the source row's, and it is then assigned and flagged IsMapped.
                    if (srcContentType?.SourceContentType.IsItem == dragElement.IsItem)
                    {
                        SourceContentTypes.FirstOrDefault(c => c == srcContentType).TargetContentType = dragElement;

                        if (TargetContentTypes.FirstOrDefault(s => s == dragElement) != null)
                            TargetContentTypes.FirstOrDefault(s => s == dragElement).IsMapped = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }
    }
}
