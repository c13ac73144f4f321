using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.UsersGroupsMappingDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.WPF.App.Extensions;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.UserMappings
{
    /// <summary>
    /// The GongSolutions drag-drop handler of the mapping grid reaches this view model through
    /// IDropTarget, calling DragOver while dragging and Drop on release.
    /// </summary>
    public class TeamsUsersGroupsMappingsViewModel : BaseWidgetScreen, IDropTarget
    {
        /// <summary>
        /// RestoreDefaultMappings runs before _migrationModule is assigned; that works because
        /// AddDefaultMappings reads MigrationConfig.MigrationModule directly rather than the field.
        /// slackConnection defaults to null, and only the Slack search, import and auto-mapping
        /// paths hand it to SlackClient.
        /// </summary>
        public TeamsUsersGroupsMappingsViewModel(IEventAggregator eventAggregator, Guid parentVmId, ISPDataProvider srcContentFactory, ISPDataProvider destContentFactory, IMigrationBaseFactory migrationBaseFactory, SlackConnection slackConnection = null)
        : base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            SlackConnection = slackConnection;
            _srcContentFactory = srcContentFactory;
            _destContentFactory = destContentFactory;
            RestoreDefaultMappings();
            _migrationModule = MigrationConfig.MigrationModule;
            IsShowAllUnresolvedUsers = true;
            _excelManager = IoC.Get<IExcelManager>();
            // The action dropdown lists every MappingAction value, None included; ResetToSelect
            // puts the selection back to None.
            MappingActions =
                new List<MappingAction>(Enum.GetValues(typeof(MappingAction))
                        .Cast<MappingAction>()
                        .ToList<MappingAction>());
            MappingAction = MappingAction.None;
            // The save button is hidden only for SlackToTeams, and the auto-mapping button is
            // shown only for SlackToTeamsChannels and SlackToTeamsDMs.
            SaveMappingsVisbility = _migrationModule == MigrationModule.SlackToTeams ? Visibility.Collapsed : Visibility.Visible;
            AutoMappingVisibility = (_migrationModule == MigrationModule.SlackToTeamsChannels || _migrationModule == MigrationModule.SlackToTeamsDMs) ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Properties
        /// <summary>
        /// Left-hand search results; null when the source search text is blank, and each item is
        /// tagged LEFT at the end of a search so Drop treats it as a source.
        /// </summary>
        public BindableCollection<UsersOrGroupsResource> SourceUsersOrGroups
        {
            get { return sourceUsersOrGroups; }
            set { sourceUsersOrGroups = value; NotifyOfPropertyChange(() => SourceUsersOrGroups); }
        }

        /// <summary>
        /// Right-hand search results; null when the destination search text is blank, and each item
        /// is tagged RIGHT so Drop treats it as a destination.
        /// </summary>
        public BindableCollection<UsersOrGroupsResource> DestinationUsersOrGroups
        {
            get { return destinationUsersOrGroups; }
            set { destinationUsersOrGroups = value; NotifyOfPropertyChange(() => DestinationUsersOrGroups); }
        }

        /// <summary>
        /// Rows of the mapping grid. Positions 0 and 1 (and 2 for SlackToTeams) are treated as
        /// default rows by index in Drop, Save, UpdateMappings and RemoveGroupsIfModuleIsTeams, and
        /// the last row is expected to be the blank drop row.
        /// </summary>
        public BindableCollection<UsersOrGroupsResource> MappedUsersOrGroups
        {
            get { return mappedUsersOrGroups; }
            set { mappedUsersOrGroups = value; NotifyOfPropertyChange(() => MappedUsersOrGroups); }
        }
        /// <summary>
        /// Last saved or loaded mapping list, set by PrepareMappingsByOldMappings and by Save;
        /// later edits in the grid do not change it.
        /// </summary>
        public List<SKPeopleOrGroupInfo> PeopleOrGroupMappings { get; set; }

        public bool IsSearchDataEmpty
        {
            get
            {
                return isSearchDataEmpty;
            }
            set
            {
                isSearchDataEmpty = value;
                NotifyOfPropertyChange(() => IsSearchDataEmpty);
            }
        }

        public bool IsDestSearchDataEmpty
        {
            get
            {
                return isDestSearchDataEmpty;
            }
            set
            {
                isDestSearchDataEmpty = value;
                NotifyOfPropertyChange(() => IsDestSearchDataEmpty);
            }
        }

        /// <summary>
        /// ShowAllUnresolvedUsers clears this when it starts and sets it back to true only when it
        /// is cancelled or fails, so a successful load leaves it false until RestoreDefaultMappings
        /// sets it again.
        /// </summary>
        public bool IsShowAllUnresolvedUsers
        {
            get
            {
                return isShowAllUnresolvedUsers;
            }
            set
            {
                isShowAllUnresolvedUsers = value;
                NotifyOfPropertyChange(() => IsShowAllUnresolvedUsers);
            }
        }

        public string SourceSearchTxt
        {
            get
            {
                return sourceSearchTxt;
            }
            set
            {
                sourceSearchTxt = value;
                NotifyOfPropertyChange(() => SourceSearchTxt);
            }
        }

        public string DestinationSearchTxt
        {
            get
            {
                return destinationSearchTxt;
            }
            set
            {
                destinationSearchTxt = value;
                NotifyOfPropertyChange(() => DestinationSearchTxt);
            }
        }

        /// <summary>
        /// Kept apart from the inherited IsBusy: RestoreDefaultMappings, ExportUsersOrGroups and
        /// ShowAllUnresolvedUsers set this one, while searches, loads, UpdateMappings and Excel
        /// import use IsBusy.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        public List<MappingAction> MappingActions
        {
            get
            {
                return mappingActions;
            }
            set
            {
                mappingActions = value;
                NotifyOfPropertyChange(() => MappingActions);
            }
        }

        /// <summary>
        /// When true, Save puts the mappings into MigrationConfig.PeopleOrGroupMappings instead of
        /// writing them through MappingsStore.
        /// </summary>
        public bool SkipSaving { get; set; } = false;
        public MappingAction MappingAction
        {
            get
            {
                return mappingAction;
            }
            set
            {
                mappingAction = value;
                NotifyOfPropertyChange(() => MappingAction);
            }
        }

        public SlackConnection SlackConnection
        {
            get
            {
                return slackConnection;
            }
            set
            {
                slackConnection = value;
                NotifyOfPropertyChange(() => SlackConnection);
            }
        }
        public Visibility SaveMappingsVisbility
        {
            get { return saveMappingsVisbility; }
            set
            {
                saveMappingsVisbility = value;
                NotifyOfPropertyChange(() => SaveMappingsVisbility);
            }
        }

        public Visibility AutoMappingVisibility
        {
            get { return autoMappingsVisibility; }
            set
            {
                autoMappingsVisibility = value;
                NotifyOfPropertyChange(() => AutoMappingVisibility);
            }
        }

        #endregion Properties

        #region Private Members
        private ISPDataProvider _srcContentFactory;
        private ISPDataProvider _destContentFactory;
        private BindableCollection<UsersOrGroupsResource> sourceUsersOrGroups;
        private BindableCollection<UsersOrGroupsResource> destinationUsersOrGroups;
        private BindableCollection<UsersOrGroupsResource> mappedUsersOrGroups;
        /// <summary>
        /// Rows taken out of the grid by RemoveGroupsIfModuleIsTeams during UpdateMappings and
        /// appended again by AddRemovedGroups during Save; null when nothing is parked.
        /// </summary>
        private List<UsersOrGroupsResource> _removedGroupsForSPTeams;
        private bool isSearchDataEmpty;
        private bool isDestSearchDataEmpty;
        private bool isShowAllUnresolvedUsers;
        /// <summary>
        /// Resolved from the IoC container in the constructor and used for reading sheet names and
        /// sheet data during Excel import.
        /// </summary>
        private IExcelManager _excelManager;
        private string sourceSearchTxt;
        private string destinationSearchTxt;
        private bool isLoading;
        private List<MappingAction> mappingActions;
        private MappingAction mappingAction;
        private SlackConnection slackConnection;
        /// <summary>
        /// Result of the last successful GetUsersFromSystem query; it is returned again if a later
        /// WMI query throws.
        /// </summary>
        private List<UsersOrGroupsResource> _fileSystemUsersOrGroups;
        private Visibility saveMappingsVisbility;
        private MigrationModule _migrationModule;
        private Visibility autoMappingsVisibility;
        /// <summary>
        /// Slack users fetched on the first Slack source search or import and reused for every
        /// later search and import on this instance, so users added in Slack afterwards are not
        /// seen by this view model.
        /// </summary>
        private List<SKPeopleOrGroupInfo> _rawSlackUserorGroups;
        /// <summary>
        /// Workspace users fetched by the first PerformAutoMapping call and reused by later calls.
        /// </summary>
        private List<SlackUser> _rawSlackUsers;
        /// <summary>
        /// Replaced on each ShowAllUnresolvedUsers call; CancelGetUnresolvedUsers cancels whichever
        /// source is current, and token is its token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken token;
        #endregion Private Members

        #region Remove/Show Groups if group works
        /// <summary>
        /// Runs for every module. It moves each row after the first two whose source or destination
        /// Type equals the SharePointGroup enum name (case-sensitive) out of the grid into
        /// _removedGroupsForSPTeams. Iterating a ToList copy lets rows be removed from the live
        /// collection during the loop.
        /// </summary>
        private void RemoveGroupsIfModuleIsTeams()
        {
            _removedGroupsForSPTeams = new List<UsersOrGroupsResource>();
            foreach (var mapping in MappedUsersOrGroups.Skip(2).ToList())
            {
                if (mapping.SourceUserOrGroup?.Type == SharePointSiteObject.SharePointGroup.ToString() || mapping.DestUserOrGroup?.Type == SharePointSiteObject.SharePointGroup.ToString())
                {
                    _removedGroupsForSPTeams.Add(mapping);
                    MappedUsersOrGroups.Remove(mapping);
                }
            }
        }
        /// <summary>
        /// Appends the parked group rows at the end of the grid and clears the field, so a second
        /// call adds nothing.
        /// </summary>
        private void AddRemovedGroups()
        {
            if (_removedGroupsForSPTeams != null)
            {
                MappedUsersOrGroups.AddRange(_removedGroupsForSPTeams);
                _removedGroupsForSPTeams = null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks that SharePoint groups referenced by the remaining rows still exist. It drops a
        /// row whose group is gone on the source provider or, if the source passed, on the
        /// destination provider. Rows with the exact enum spelling were already parked by
        /// RemoveGroupsIfModuleIsTeams, so the checks here see only rows left in the grid.
        /// </summary>
        public async Task UpdateMappings()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("UpdateMappings: updating mappings started.");
                IsBusy = true;
                RemoveGroupsIfModuleIsTeams();
                // Skip(2) passes over the two default rows, and Take(Count - 3) also leaves out
                // the last row. With 6 rows, Take(3) visits rows 2, 3 and 4, which for
                // SlackToTeams includes the self-chat row. With three rows or fewer nothing is
                // visited, and the ToList copy allows removals inside the loop.
                foreach (var group in MappedUsersOrGroups.Skip(2).Take(MappedUsersOrGroups.Count() - 3).ToList())
                {
                    var isGroupAvailable = true;
                    if (SharePointSiteObject.SharePointGroup.ToString().Equals(group.SourceUserOrGroup?.Type, StringComparison.InvariantCultureIgnoreCase) || SKConstant.SharePointGroup.Equals(group.SourceUserOrGroup?.Type, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The provider lookup runs on a worker thread; the removal that follows
                        // runs after the await on the captured context.
                        isGroupAvailable = await Task.Run(() => _srcContentFactory.IsGroupAvailable(group.SourceUserOrGroup.ID));
                        if (!isGroupAvailable)
                            MappedUsersOrGroups.Remove(group);
                    }
                    // The destination check runs only if the source check kept the row, so a row
                    // is looked up and removed at most once.
                    if (isGroupAvailable && (SharePointSiteObject.SharePointGroup.ToString().Equals(group.DestUserOrGroup?.Type, StringComparison.InvariantCultureIgnoreCase) || SKConstant.SharePointGroup.Equals(group.DestUserOrGroup?.Type, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        isGroupAvailable = await Task.Run(() => _destContentFactory.IsGroupAvailable(group.DestUserOrGroup.ID));
                        if (!isGroupAvailable)
                            MappedUsersOrGroups.Remove(group);
                    }
                }
                MigrationConfig.Logger.LogInfoMessage("UpdateMappings: updating mappings completed.");
            }
            catch (Exception ex)
            {
                // Errors are published to the shell and logged; rows already removed before the
                // failure stay removed.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Adds a new blank row only when the last row has a source name and no destination name.
        /// An empty grid, or a last row that has a destination or no source, is left unchanged.
        /// </summary>
        public void SetEmptyUserorGroup()
        {
            var lastMap = MappedUsersOrGroups.LastOrDefault();
            if (lastMap != null && !string.IsNullOrEmpty(lastMap.MappedSourceUserOrGroup) && string.IsNullOrEmpty(lastMap.MappedDestUserOrGroup))
            {
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
            }
        }

        /// <summary>
        /// Fills the destination side of a row from a dropped right-hand item and clears its
        /// unresolved flag; the row's Type becomes the destination's type, replacing any source
        /// type. For SlackToTeams rows that have a source, the parent is told to reset team values
        /// for screen NextScreenNumber - 1.
        /// </summary>
        private void MapDestUserOrGroup(UsersOrGroupsResource mappedUserOrGroup, UsersOrGroupsResource dropUserOrGroup)
        {
            mappedUserOrGroup.MappedDestUserOrGroup = dropUserOrGroup.Name;
            mappedUserOrGroup.MappedDestTypeImage = dropUserOrGroup.TypeImage;
            mappedUserOrGroup.Type = dropUserOrGroup.Type;
            mappedUserOrGroup.DestUserOrGroup = dropUserOrGroup;
            mappedUserOrGroup.IsUnresolvedUser = false;
            if (_migrationModule == MigrationModule.SlackToTeams && !string.IsNullOrEmpty(mappedUserOrGroup.MappedSourceUserOrGroup))
            {
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = (NextScreenNumber - 1), ViewModelId = ParentViewModelId });
            }
        }

        /// <summary>
        /// Converts every row, default rows included, with the MapTo extension; callers prune
        /// unwanted rows first, as Save does.
        /// </summary>
        private List<SKPeopleOrGroupInfo> BuildUserOrGroupMapping()
        {
            var userOrGrps = new List<SKPeopleOrGroupInfo>(MappedUsersOrGroups.Select(u => u.MapTo<SKPeopleOrGroupInfo>()));

            return userOrGrps;
        }

        /// <summary>
        /// Removes the row only when both names are null; a row that still has one side stays so
        /// that side can be remapped.
        /// </summary>
        private void RemoveEmptyMappingRow(UsersOrGroupsResource mappedUserOrGrp)
        {
            if (mappedUserOrGrp.MappedSourceUserOrGroup == null && mappedUserOrGrp.MappedDestUserOrGroup == null)
                MappedUsersOrGroups.Remove(mappedUserOrGrp);
        }

        public void ResetToSelect()
        {
            MappingAction = MappingAction.None;
        }

        /// <summary>
        /// ImportFromExcel and ExportUsersOrGroups are async void, so this returns before they
        /// finish and their errors are handled inside them; None and any other value do nothing.
        /// </summary>
        public void SelectedActionChanged()
        {
            switch (MappingAction)
            {
                case MappingAction.ResetToDefault:
                    RestoreDefaultMappings();
                    break;
                case MappingAction.ImportFromExcel:
                    ImportFromExcel();
                    break;
                case MappingAction.ExportToCSV:
                    ExportUsersOrGroups();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills the left list for the current module. Being async void, it reports failures
        /// through an ExceptionPublishMessage instead of throwing to the caller, and a blank or
        /// whitespace search clears the list and text rather than searching.
        /// </summary>
        public async void SearchSourceUsersOrGroups(string sourceSearchTxt)
        {
            try
            {
                IsBusy = true;
                if (!string.IsNullOrWhiteSpace(sourceSearchTxt))
                {
                    List<SKPeopleOrGroupInfo> results = new List<SKPeopleOrGroupInfo>();

                    switch (_migrationModule)
                    {
                        case MigrationModule.SPGroups:
                        case MigrationModule.SPPermissions:
                            // For SPGroups and SPPermissions the source is local Windows accounts:
                            // the WMI query runs on a worker thread and assigns
                            // SourceUsersOrGroups directly, so results stays empty and the
                            // assignment after the switch is skipped for these modules.
                            await Task.Run(() => SourceUsersOrGroups = new BindableCollection<UsersOrGroupsResource>(GetUsersFromSystem(GetUsersQuery(null, sourceSearchTxt))));
                            break;
                        case MigrationModule.DocumentLibrary:
                            results = await Task.Run(() => _srcContentFactory.GetUserOrGroups(sourceSearchTxt));
                            break;
                        case MigrationModule.TeamsMessagingProvider:
                        case MigrationModule.TeamsUsersAndGroups:
                            using (var teamsDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                            {
                                // Searches through the first Microsoft connection of the source;
                                // the provider is disposed as soon as the search returns.
                                results = await teamsDataProvider.SearchUsers(MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault(), sourceSearchTxt);
                            }
                            break;
                        case MigrationModule.SlackToTeamsDMs:
                        case MigrationModule.SlackToTeamsChannels:
                        case MigrationModule.SlackToSharePoint:
                        case MigrationModule.SlackToSharePointChannels:
                        case MigrationModule.SlackToTeams:
                            // Slack users are loaded once and cached. Matching is a
                            // case-insensitive substring test on Name, LoginName or Email, so a
                            // search for "ann" matches a Name of "Joanna".
                            if (_rawSlackUserorGroups == null)
                            {
                                using var client = new SlackClient(SlackConnection);
                                _rawSlackUserorGroups = client.GetUsers(true).Cast<SKPeopleOrGroupInfo>().ToList();
                            }
                            results = _rawSlackUserorGroups.Where(c => 
                            (!string.IsNullOrEmpty(c.Name) && c.Name.Contains(sourceSearchTxt, StringComparison.InvariantCultureIgnoreCase))
                            || (!string.IsNullOrEmpty(c.LoginName) && c.LoginName.Contains(sourceSearchTxt, StringComparison.InvariantCultureIgnoreCase))
                            || (!string.IsNullOrEmpty(c.Email) && c.Email.Contains(sourceSearchTxt, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                    }

                    // SharePoint groups are filtered out of source results for these modules, so
                    // they cannot be dragged from the left. A module with no case in the switch
                    // ends with an empty list and the empty-result flag set.
                    if (_migrationModule != MigrationModule.SPGroups && _migrationModule != MigrationModule.SPPermissions)
                        SourceUsersOrGroups = new BindableCollection<UsersOrGroupsResource>(results.Select(u => new UsersOrGroupsResource(u, false)).Where(s => s.SPSiteObject != SharePointSiteObject.SharePointGroup).ToList());
                    IsSearchDataEmpty = SourceUsersOrGroups.Count() < 1;
                }
                else
                {
                    // With no search text the list is cleared and IsSearchDataEmpty is false, so
                    // no "no results" state is shown for a search that did not run.
                    SourceSearchTxt = string.Empty;
                    SourceUsersOrGroups = null;
                    IsSearchDataEmpty = false;
                }
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Recomputed here so a failed search also leaves a consistent flag; a null list
                // counts as not empty. Each item is tagged LEFT, which Drop reads to treat it as a
                // source.
                IsSearchDataEmpty = SourceUsersOrGroups != null && SourceUsersOrGroups.Count() < 1;
                if (SourceUsersOrGroups != null)
                {
                    foreach (UsersOrGroupsResource user in SourceUsersOrGroups)
                    {
                        user.DargFrom = ExplorerPosition.LEFT.ToString();
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces the whole grid, default rows included, with the pre-mapped pairs returned for
        /// the given Slack users against the destination's first Microsoft connection. Each pair
        /// becomes one row, and a blank row is appended last. If the call throws after Clear, the
        /// grid is left empty or partly filled without a trailing blank row.
        /// </summary>
        public async Task LoadSlackUsers(List<SlackUser> slackUsers)
        {
            try
            {
                IsBusy = true;
                using var slackDMMigrator = new SKSlackDMMigrator(MigrationBaseFactory);
                MappedUsersOrGroups.Clear();
                // No conversations are passed, so the pairs come from the user list alone.
                var skPeopleOrGrps= await slackDMMigrator.GetPreMappedUsers(SlackConnection, _destContentFactory.Connection.MicrosoftConnections[0], null, slackUsers);
                foreach (var skPeopleOrGroup in skPeopleOrGrps)
                {
                    var userOrGroupResource = new UsersOrGroupsResource
                    {
                        SourceUserOrGroup = new UsersOrGroupsResource(skPeopleOrGroup.SourceUserOrGroup, false),
                        DestUserOrGroup = skPeopleOrGroup.DestUserOrGroup != null ? new UsersOrGroupsResource(skPeopleOrGroup.DestUserOrGroup, false) : null,
                        MappedSourceUserOrGroup = skPeopleOrGroup.SourceUserOrGroup?.Name,
                        MappedDestUserOrGroup = skPeopleOrGroup.DestUserOrGroup?.Name,
                        MappedSourceTypeImage = GetImageType(skPeopleOrGroup.SourceUserOrGroup?.Type),
                        MappedDestTypeImage = GetImageType(skPeopleOrGroup.DestUserOrGroup?.Type),
                    };
                    // A pair with no destination is flagged unresolved so the row shows as still
                    // needing a destination.
                    if (userOrGroupResource.DestUserOrGroup == null)
                    {
                        userOrGroupResource.IsUnresolvedUser = true;
                    }
                    MappedUsersOrGroups.Add(userOrGroupResource);
                }
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appends pre-mapped pairs for the given Slack conversations after the default rows, using
        /// the same row-building steps as LoadSlackUsers but without clearing the grid first.
        /// </summary>
        public async Task LoadUsersAndGroups(List<SlackConversation> slackConversations)
        {
            try
            {
                // Removes the blank row that directly follows the default rows: index 3 for
                // SlackToTeams, which has three defaults, and 2 otherwise. This relies on the grid
                // holding only the default rows and the blank row, as RestoreDefaultMappings
                // leaves it.
                MappedUsersOrGroups.RemoveAt(_migrationModule == MigrationModule.SlackToTeams ? 3 : 2);
                IsBusy = true;
                using var slackDMMigrator = new SKSlackDMMigrator(MigrationBaseFactory);
                var skPeopleOrGrps = await slackDMMigrator.GetPreMappedUsers(SlackConnection, _destContentFactory.Connection.MicrosoftConnections[0], slackConversations, null);
                foreach (var skPeopleOrGroup in skPeopleOrGrps)
                {
                    var userOrGroupResource = new UsersOrGroupsResource
                    {
                        SourceUserOrGroup = new UsersOrGroupsResource(skPeopleOrGroup.SourceUserOrGroup, false),
                        DestUserOrGroup = skPeopleOrGroup.DestUserOrGroup != null ? new UsersOrGroupsResource(skPeopleOrGroup.DestUserOrGroup, false) : null,
                        MappedSourceUserOrGroup = skPeopleOrGroup.SourceUserOrGroup?.Name,
                        MappedDestUserOrGroup = skPeopleOrGroup.DestUserOrGroup?.Name,
                        MappedSourceTypeImage = GetImageType(skPeopleOrGroup.SourceUserOrGroup?.Type),
                        MappedDestTypeImage = GetImageType(skPeopleOrGroup.DestUserOrGroup?.Type),
                    };
                    if (userOrGroupResource.DestUserOrGroup == null)
                    {
                        userOrGroupResource.IsUnresolvedUser = true;
                    }
                    MappedUsersOrGroups.Add(userOrGroupResource);
                }
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds the grid from a saved list, which is expected to start with the default rows;
        /// they get IsDefault set again by position. A list shorter than two (three for
        /// SlackToTeams) throws from the indexer, and a null list leaves the grid unchanged.
        /// </summary>
        public void PrepareMappingsByOldMappings(List<SKPeopleOrGroupInfo> skPeopleOrGroupInfos)
        {
            if (skPeopleOrGroupInfos != null)
            {
                PeopleOrGroupMappings = skPeopleOrGroupInfos;
                MappedUsersOrGroups = new BindableCollection<UsersOrGroupsResource>(skPeopleOrGroupInfos.Select(u => new UsersOrGroupsResource(u, false)));
                MappedUsersOrGroups[0].IsDefault = true;
                MappedUsersOrGroups[1].IsDefault = true;
                if (_migrationModule == MigrationModule.SlackToTeams)
                {
                    MappedUsersOrGroups[2].IsDefault = true;
                }
                // Save prunes the trailing blank row before building its list, so one is appended
                // here.
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
            }
        }

        /// <summary>
        /// Fills the right list. Like the source search, it is async void, reports failures through
        /// an ExceptionPublishMessage, and treats a blank search as a reset.
        /// </summary>
        public async void SearchDestUsersOrGroups(string destSearchTxt)
        {
            try
            {
                IsBusy = true;
                if (!string.IsNullOrWhiteSpace(destSearchTxt))
                {
                    var searchReult = new List<UsersOrGroupsResource>();

                    // Destination users always come from the Teams user search on the
                    // destination's first Microsoft connection.
                    searchReult = (await GetTeamsUsers(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), destSearchTxt)).Select(u => new UsersOrGroupsResource(u, false)).ToList();
                    // For SlackToSharePointChannels and TeamsUsersAndGroups, SharePoint groups
                    // from the destination provider are added after the users; other results of
                    // that provider are discarded.
                    if (_migrationModule == MigrationModule.SlackToSharePointChannels || _migrationModule == MigrationModule.TeamsUsersAndGroups)
                    {
                        var siteUsersOrGroups = (await Task.Run(() => _destContentFactory.GetUserOrGroups(destSearchTxt))).Select(u => new UsersOrGroupsResource(u, false)).ToList();
                        searchReult.AddRange(siteUsersOrGroups.Where(s => s.SPSiteObject == SharePointSiteObject.SharePointGroup)?.ToList());
                    }
                    DestinationUsersOrGroups = new BindableCollection<UsersOrGroupsResource>(searchReult);
                    IsDestSearchDataEmpty = DestinationUsersOrGroups?.Count() < 1;
                }
                else
                {
                    DestinationSearchTxt = string.Empty;
                    DestinationUsersOrGroups = null;
                    IsDestSearchDataEmpty = false;
                }
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // With a null list the lifted comparison null < 1 is false, so the empty flag
                // stays off. Each item is tagged RIGHT for Drop.
                IsDestSearchDataEmpty = DestinationUsersOrGroups?.Count() < 1;
                if (DestinationUsersOrGroups != null)
                {
                    foreach (UsersOrGroupsResource user in DestinationUsersOrGroups)
                    {
                        user.DargFrom = ExplorerPosition.RIGHT.ToString();
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only the Return key triggers a search; other keys are ignored.
        /// </summary>
        public void SearchSourceForEnter(KeyEventArgs keyArgs, string sourceSearchTxt)
        {
            if (keyArgs.Key == Key.Return)
                SearchSourceUsersOrGroups(sourceSearchTxt);
        }

        public void SearchDestForEnter(KeyEventArgs keyArgs, string destSearchTxt)
        {
            if (keyArgs.Key == Key.Return)
                SearchDestUsersOrGroups(destSearchTxt);
        }

        /// <summary>
        /// Prunes incomplete rows, restores parked group rows, and either stores or keeps the
        /// resulting list. Exceptions are only logged, so a failed save is not reported to the user
        /// from here.
        /// </summary>
        public void Save()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Save: Saving user and group mappings started.");
                // For SlackToTeamsDMs and SlackToTeamsChannels, a row is kept only if it has a
                // DestUserOrGroup and is either first in the grid or has both names. This removes
                // the trailing blank row and every row without a destination object.
                if (_migrationModule == MigrationModule.SlackToTeamsChannels || _migrationModule == MigrationModule.SlackToTeamsDMs)
                {
                    foreach (var mapping in MappedUsersOrGroups.ToList())
                    {
                        // IndexOf is taken on the live collection, so after earlier rows are
                        // removed a later row can be at index 0 when it is checked.
                        if (!(MappedUsersOrGroups.IndexOf(mapping) == 0 || (mapping.MappedSourceUserOrGroup != null && mapping.MappedDestUserOrGroup != null)) || mapping.DestUserOrGroup == null)
                            MappedUsersOrGroups.Remove(mapping);
                    }
                }
                else
                {
                    // Other modules keep the two default rows unconditionally and drop later rows
                    // with no source name. That removes the trailing blank row and
                    // destination-only rows, while source-only rows stay.
                    foreach (var mapping in MappedUsersOrGroups.Skip(2).ToList())
                    {
                        if (mapping.MappedSourceUserOrGroup == null)
                            MappedUsersOrGroups.Remove(mapping);
                    }
                }
                // Parked group rows come back only after pruning, so the pruning rules do not
                // apply to them.
                AddRemovedGroups();

                var messageData = new UsersOrGroupsMappingMessage
                {
                    UserOrGroupMappings = BuildUserOrGroupMapping(),
                    ViewModelId = ParentViewModelId
                };

                // Writes through MappingsStore unless SkipSaving is set or the module is
                // SlackToTeams; in those cases the list goes to MigrationConfig instead.
                if (!SkipSaving && MigrationConfig.MigrationModule != MigrationModule.SlackToTeams)
                {
                    // The key joins a source identity and a destination identity with "::". The
                    // source part is the root site URL, the source account's DisplayableId or the
                    // Slack workspace ID, and the destination part is the destination account's
                    // DisplayName or DisplayableId plus the service address. SPPermissions gets no
                    // key and is not stored.
                    switch (MigrationConfig.MigrationModule)
                    {
                        case MigrationModule.DocumentLibrary:
                            // A slash is added only when the root URL lacks a trailing one, so a
                            // URL ending in "/" does not get two.
                            messageData.Key = $"{_srcContentFactory.Connection.RootSiteUrl}{(_srcContentFactory.Connection.RootSiteUrl.EndsWith("/") ? "" : "/")}::{_destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayName}:https://teams.microsoft.com";
                            break;
                        case MigrationModule.TeamsMessagingProvider:
                        case MigrationModule.TeamsUsersAndGroups:
                            messageData.Key = $"{_srcContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId}:https://teams.microsoft.com::{_destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId}:https://teams.microsoft.com";
                            break;
                        case MigrationModule.SPPermissions:
                            break;
                        case MigrationModule.SlackToSharePoint:
                        case MigrationModule.SlackToSharePointChannels:
                            messageData.Key = $"{SlackConnection.WorkSpace.Id}::{_destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId}:https://teams.microsoft.com";
                            break;
                        case MigrationModule.SlackToTeams:
                        case MigrationModule.SlackToTeamsChannels:
                        case MigrationModule.SlackToTeamsDMs:
                            messageData.Key = $"{SlackConnection.WorkSpace.Id}::{_destContentFactory.Connection.MicrosoftConnections.FirstOrDefault().DisplayableId}:https://teams.microsoft.com::{SKConstant.CyrenexSlackToTeams}";
                            break;
                    }

                    if (MigrationConfig.MigrationModule != MigrationModule.SPPermissions)
                        MappingsStore.SaveMappings<UsersOrGroupsMappingMessage>(MappingFor.PeopleOrGroup, messageData, SKConstant.UsersOrGroupsPath);
                }
                else
                {
                    MigrationConfig.PeopleOrGroupMappings = messageData.UserOrGroupMappings;
                }
                // The blank row is added back after saving so the grid can still take drops.
                PeopleOrGroupMappings = messageData.UserOrGroupMappings;
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
                MigrationConfig.Logger.LogInfoMessage("Save: Saving user and group mappings completed.");
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Clears one side of the first row whose source and destination names both equal those of
        /// the given row. Exactly "Source" (case-sensitive) clears the source side, and any other
        /// value clears the destination side.
        /// </summary>
        public void RemoveUserOrGroup(UsersOrGroupsResource usersGroupsResource, string sourceOrDest)
        {
            if (sourceOrDest == "Source")
            {
                var mappedUserOrGroup = MappedUsersOrGroups.FirstOrDefault(u => u.MappedSourceUserOrGroup == usersGroupsResource.MappedSourceUserOrGroup && u.MappedDestUserOrGroup == usersGroupsResource.MappedDestUserOrGroup);
                if (mappedUserOrGroup != null)
                {
                    mappedUserOrGroup.MappedSourceUserOrGroup = mappedUserOrGroup.MappedSourceTypeImage = null;
                    mappedUserOrGroup.SourceUserOrGroup = null;
                    RemoveEmptyMappingRow(mappedUserOrGroup);
                    if (MigrationConfig.MigrationModule == MigrationModule.SlackToTeams)
                    {
                        EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = (NextScreenNumber - 1), ViewModelId = ParentViewModelId });
                    }
                }
            }
            else
            {
                var mappedUserOrGroup = MappedUsersOrGroups.FirstOrDefault(u => u.MappedDestUserOrGroup == usersGroupsResource.MappedDestUserOrGroup && u.MappedSourceUserOrGroup == usersGroupsResource.MappedSourceUserOrGroup);
                if (mappedUserOrGroup != null)
                {
                    mappedUserOrGroup.MappedDestUserOrGroup = mappedUserOrGroup.MappedDestTypeImage = null;
                    mappedUserOrGroup.DestUserOrGroup = null;
                    // Clearing a destination re-flags the row as unresolved when its source object
                    // is flagged unresolved, as for rows added by ShowAllUnresolvedUsers.
                    if (mappedUserOrGroup.SourceUserOrGroup != null && mappedUserOrGroup.SourceUserOrGroup.IsUnresolvedUser)
                        mappedUserOrGroup.IsUnresolvedUser = true;
                    // The row is removed only if both sides are now empty; in SlackToTeams the
                    // parent is then told to reset team values, as after a destination change.
                    RemoveEmptyMappingRow(mappedUserOrGroup);
                    if (MigrationConfig.MigrationModule == MigrationModule.SlackToTeams)
                    {
                        EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = (NextScreenNumber - 1), ViewModelId = ParentViewModelId });
                    }
                }
            }
        }

        /// <summary>
        /// Marking the mouse event handled stops it from bubbling to parent elements after the
        /// reset.
        /// </summary>
        public void RestoreDefaultMappings(MouseButtonEventArgs e)
        {
            RestoreDefaultMappings();
            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// Replaces the grid with the default rows plus a blank row, discarding any mappings, and
        /// clears both search lists and search texts.
        /// </summary>
        public void RestoreDefaultMappings()
        {
            try
            {
                IsLoading = true;
                MigrationConfig.Logger.LogInfoMessage("RestoreDefaultMappings: Restore to default mappings.");

                AddDefaultMappings();
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
                DestinationUsersOrGroups = SourceUsersOrGroups = null;
                SourceSearchTxt = DestinationSearchTxt = null;
                IsShowAllUnresolvedUsers = true;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Creates a new collection rather than clearing the old one, so the setter raises a change
        /// notification for the new instance. SlackToTeamsDMs and SlackToTeamsChannels get no
        /// default rows, while SlackToTeams gets a third self-chat row; no blank row is added here.
        /// </summary>
        public void AddDefaultMappings()
        {
            MappedUsersOrGroups = new BindableCollection<UsersOrGroupsResource>();
            if (MigrationConfig.MigrationModule != MigrationModule.SlackToTeamsDMs && MigrationConfig.MigrationModule != MigrationModule.SlackToTeamsChannels)
            {
                var defMapping = new UsersOrGroupsResource
                {
                    MappedSourceUserOrGroup = SKConstant.UnresolvedUser,
                    IsDefault = true
                };
                MappedUsersOrGroups.Add(defMapping);

                defMapping = new UsersOrGroupsResource
                {
                    MappedSourceUserOrGroup = SKConstant.UnresolvedGroup,
                    IsDefault = true
                };
                MappedUsersOrGroups.Add(defMapping);

                if (MigrationConfig.MigrationModule == MigrationModule.SlackToTeams)
                {
                    defMapping = new UsersOrGroupsResource
                    {
                        MappedSourceUserOrGroup = SKConstant.SelfChatUser,
                        IsDefault = true
                    };
                    MappedUsersOrGroups.Add(defMapping);
                }
            }
        }

        /// <summary>
        /// Fetches the workspace users once and passes them to LoadSlackUsers, which replaces every
        /// row in the grid with the pre-mapped result.
        /// </summary>
        public async Task PerformAutoMapping()
        {
            if (_rawSlackUsers == null)
            {
                using var client = new SlackClient(SlackConnection);
                _rawSlackUsers = client.GetWorkSpaceUsers();
            }
            await LoadSlackUsers(_rawSlackUsers);
        }

        /// <summary>
        /// Writes every grid row, default rows and the trailing blank row included, as a two-column
        /// CSV behind a header line, after the user picks a file. Being async void, it reports
        /// errors itself.
        /// </summary>
        public async void ExportUsersOrGroups()
        {
            try 
            {
                IsLoading = true;
                // More than three rows are required: two defaults plus the blank row make three,
                // so a grid with one real mapping (four rows) is exported and a fresh one is not.
                // For SlackToTeams, three defaults plus the blank row already make four.
                if (MappedUsersOrGroups.Count > 3)
                {
                    var csvText = await Task.Run(() =>
                    {
                        var csv = new StringBuilder();
                        csv.Append("SourceUser,DestinationUser\n");

                        foreach (var mapping in MappedUsersOrGroups)
                        {
                            // Each value is wrapped in double quotes; a null name concatenates as
                            // an empty string, so the blank row is written as "","".
                            csv.Append("\"" + mapping.MappedSourceUserOrGroup + "\",\"" + mapping.MappedDestUserOrGroup + "\"\n");
                        }
                        return csv.ToString();
                    });
                    var dlg = new SaveFileDialog
                    {
                        FileName = "Users",
                        DefaultExt = ".csv",
                        Filter = "CSV documents (.csv)|*.csv",
                    };

                    // The file is written only when the user confirms the dialog; cancelling
                    // leaves the text unused.
                    bool? result = dlg.ShowDialog();
                    if (result == true)
                        File.WriteAllText(dlg.FileName, csvText);
                }
            }
            catch (Exception ex)
            {
                // Published on the current thread, which after the await is the captured context.
                EventAggregator.PublishOnCurrentThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = "Unable to save excel file. Error details: " + SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reads one sheet through IExcelManager and returns null after publishing the error when
        /// it cannot be read or has fewer than two columns. The finally block publishes HasErrors =
        /// false on every path, so after a failure subscribers receive true and then false.
        /// </summary>
        private async Task<DataTable> GetMappingsDataFromExcel(string ExcelFilePath, string Sheet)
        {
            try
            {
                var excelData = await _excelManager.GetExcelDataAsync(ExcelFilePath, Sheet, 0);
                // ImportUsersOrGroups reads column 0 as source and column 1 as destination, so at
                // least two columns are required; extra columns are ignored.
                if (excelData.Columns.Count < 2)
                {
                    throw new Exception("Provided data is not in correct format. Please try 'Export to CSV' option to get a sample file.");
                }
                return excelData;
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new SaveMappingsButtonMessage { HasErrors = true });
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
                return null;
            }
            finally
            {
                EventAggregator.PublishOnUIThread(new SaveMappingsButtonMessage { HasErrors = false });
            }
        }

        /// <summary>
        /// Creates and disposes a provider for each search; ImportUsersOrGroups calls this once or
        /// twice per sheet row.
        /// </summary>
        private async Task<List<SKPeopleOrGroupInfo>> GetTeamsUsers(MicrosoftConnection connection, string searchText)
        {
            using var teamsDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>();
            return await teamsDataProvider.SearchUsers(connection, searchText);
        }

        /// <summary>
        /// Turns each sheet row into a mapping: the source cell is searched on the source side for
        /// the current module, and the destination cell in destination Teams users. Default-row
        /// keys only set that default row's destination. Failures are logged and leave the rows
        /// added so far.
        /// </summary>
        public async Task ImportUsersOrGroups(string ExcelFilePath, string Sheet)
        {
            try
            {
                var excelData = await GetMappingsDataFromExcel(ExcelFilePath, Sheet);
                if (excelData != null)
                {
                    // The trailing blank row is removed first and added back at the end, including
                    // from the catch, so it stays last.
                    MappedUsersOrGroups.Remove(MappedUsersOrGroups.LastOrDefault());
                    var userMappings = new List<KeyValuePair<string, string>>();
                    for (int i = 0; i < excelData.Rows.Count; i++)
                    {
                        // Each cell is converted to text (a DBNull cell gives an empty string) and
                        // passed to the Trim extension with a double quote, matching the quoting
                        // that ExportUsersOrGroups writes.
                        userMappings.Add(new KeyValuePair<string, string>(excelData.Rows[i][0]?.ToString()?.Trim("\"", false), excelData.Rows[i][1]?.ToString()?.Trim("\"", false)));
                    }

                    foreach (var mapping in userMappings)
                    {
                        SKPeopleOrGroupInfo srcUser = null;
                        SKPeopleOrGroupInfo destUser = null;
                        // Keys naming the unresolved-user, unresolved-group or self-chat rows are
                        // not searched on the source side; they only supply a destination for the
                        // matching default row.
                        var isUnresolvedMapping = mapping.Key.EqualInvariant("All Unresolved Users") || mapping.Key.EqualInvariant("All Unresolved Groups") || mapping.Key.EqualInvariant(SKConstant.SelfChatUser);
                        if (!isUnresolvedMapping && !string.IsNullOrEmpty(mapping.Key))
                        {
                            var srcSearchResults = new List<SKPeopleOrGroupInfo>();
                            // Modules without a case here, such as SPGroups and SPPermissions,
                            // find no source user, so their rows can only be added through a found
                            // destination.
                            switch (MigrationConfig.MigrationModule)
                            {
                                case MigrationModule.DocumentLibrary:
                                    srcSearchResults = await Task.Run(() => _srcContentFactory.GetUserOrGroups(mapping.Key));
                                    break;
                                case MigrationModule.TeamsMessagingProvider:
                                case MigrationModule.TeamsUsersAndGroups:
                                    srcSearchResults = await GetTeamsUsers(MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault(), mapping.Key);
                                    break;
                                case MigrationModule.SlackToSharePoint:
                                case MigrationModule.SlackToSharePointChannels:
                                case MigrationModule.SlackToTeamsDMs:
                                case MigrationModule.SlackToTeamsChannels:
                                case MigrationModule.SlackToTeams:
                                    if (_rawSlackUserorGroups == null)
                                    {
                                        using var client = new SlackClient(SlackConnection);
                                        _rawSlackUserorGroups = client.GetUsers(true).Cast<SKPeopleOrGroupInfo>().ToList();
                                    }
                                    srcSearchResults = _rawSlackUserorGroups.Where(c =>
                                    (!string.IsNullOrEmpty(c.Name) && c.Name.Contains(mapping.Key, StringComparison.InvariantCultureIgnoreCase))
                                    || (!string.IsNullOrEmpty(c.LoginName) && c.LoginName.Contains(mapping.Key, StringComparison.InvariantCultureIgnoreCase))
                                    || (!string.IsNullOrEmpty(c.Email) && c.Email.Contains(mapping.Key, StringComparison.InvariantCultureIgnoreCase))).ToList();
                                    break;
                            }
                            // A search result counts as the source when its Email or Name equals
                            // the key through EqualInvariant, or its LoginName contains the key
                            // with an ordinal, case-sensitive test. For example, the key "jdoe"
                            // matches a LoginName of "DOMAIN\jdoe".
                            srcUser = srcSearchResults.FirstOrDefault(user => (!string.IsNullOrEmpty(user.Email) && user.Email.EqualInvariant(mapping.Key)) ||
                            (!string.IsNullOrEmpty(user.LoginName) && user.LoginName.Contains(mapping.Key)) ||
                            (!string.IsNullOrEmpty(user.Name) && user.Name.EqualInvariant(mapping.Key)));
                        }
                        if (!string.IsNullOrEmpty(mapping.Value))
                        {
                            // An empty destination cell skips the search, so destUser stays null
                            // for that row.
                            var destSearchResults = await GetTeamsUsers(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), mapping.Value);

                            destUser = destSearchResults.FirstOrDefault(user => (!string.IsNullOrEmpty(user.Email) && user.Email.EqualInvariant(mapping.Value)) ||
                            (!string.IsNullOrEmpty(user.LoginName) && user.LoginName.Contains(mapping.Value)) ||
                            (!string.IsNullOrEmpty(user.Name) && user.Name.EqualInvariant(mapping.Value)));
                        }
                        // A default row takes the destination only when the type fits. A
                        // destination of Type "User" is not applied to the unresolved-groups row,
                        // and a SharePoint group is not applied to the unresolved-users row; the
                        // self-chat key accepts either.
                        if (isUnresolvedMapping && destUser != null &&
                            !((destUser.Type == "User" && mapping.Key.EqualInvariant("All Unresolved Groups"))
                            || ((destUser.SPSiteObject == SharePointSiteObject.SharePointGroup || destUser.Type == SKConstant.SharePointGroup) && mapping.Key.EqualInvariant("All Unresolved Users"))))
                        {
                            var unResolvedMapping = MappedUsersOrGroups.FirstOrDefault(user => user.MappedSourceUserOrGroup.EqualInvariant(mapping.Key));
                            if (unResolvedMapping != null)
                            {
                                unResolvedMapping.MappedDestUserOrGroup = destUser.Name;
                                unResolvedMapping.DestUserOrGroup = new UsersOrGroupsResource(destUser, false);
                            }
                        }
                        if ((srcUser != null || destUser != null) && !isUnresolvedMapping)
                        {
                            // A row already matching the key by Email, LoginName, Name or source
                            // label only gets its destination replaced, and only when one was
                            // found; otherwise a new row is appended. Sheet rows where neither
                            // side was found add nothing.
                            var existingMapping = MappedUsersOrGroups.FirstOrDefault(user => user.MappedSourceUserOrGroup != null && (user.Email.EqualInvariant(mapping.Key) || user.LoginName.EqualInvariant(mapping.Key) || user.Name.EqualInvariant(mapping.Key) || user.MappedSourceUserOrGroup.EqualInvariant(mapping.Key)));
                            if (existingMapping == null)
                            {
                                // Imported rows are marked IsResolved = false, and their names
                                // come from the found users, so a row with only a destination
                                // found has a null source name.
                                var tempSrcUser = new SKPeopleOrGroupInfo
                                {
                                    MappedSourceUserOrGroup = srcUser?.Name,
                                    MappedDestUserOrGroup = destUser?.Name,
                                    LoginName = srcUser?.LoginName,
                                    IsResolved = false,
                                    Type = srcUser?.Type,
                                    Name = srcUser?.Name,
                                    Email = srcUser?.Email,
                                    DestUserOrGroup = destUser,
                                    SourceUserOrGroup = srcUser,
                                    MappedSourceTypeImage = GetImageType(srcUser?.Type),
                                    MappedDestTypeImage = GetImageType(destUser?.Type),
                                };
                                MappedUsersOrGroups.Add(new UsersOrGroupsResource(tempSrcUser, false));
                            }
                            else if (destUser != null)
                            {
                                existingMapping.MappedDestUserOrGroup = destUser?.Name;
                                existingMapping.DestUserOrGroup = new UsersOrGroupsResource(destUser, false);
                            }
                        }
                    }
                    MappedUsersOrGroups.Add(new UsersOrGroupsResource());
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
            }
        }

        /// <summary>
        /// Appends the source provider's unresolved users to the grid, flagging each as unresolved.
        /// It can be cancelled through CancelGetUnresolvedUsers, and on cancellation or error the
        /// show action is enabled again.
        /// </summary>
        public async void ShowAllUnresolvedUsers()
        {
            try
            {
                IsLoading = true;
                IsShowAllUnresolvedUsers = false;
                cancellationTokenSource = new CancellationTokenSource();
                token = cancellationTokenSource.Token;
                // The provider call runs on a worker thread with the token, and the loop below
                // also checks the token for each item, so a cancel can stop either stage.
                var unResolvedUsers = await Task.Run(() => new BindableCollection<UsersOrGroupsResource>(_srcContentFactory.UnReslovedUsersInfo(token).Select(u => new UsersOrGroupsResource(u, false)).ToList()));

                foreach (var item in unResolvedUsers.ToList())
                {
                    token.ThrowIfCancellationRequested();
                    item.MappedSourceTypeImage = GetImageType(item.Type);
                    item.IsUnresolvedUser = item.SourceUserOrGroup.IsUnresolvedUser = true;
                    // An unresolved user whose source name is already in the grid is not added
                    // again. The existing row is flagged unresolved only if it lacks a
                    // destination, and the item is dropped from the list to append.
                    foreach (var mappedUser in MappedUsersOrGroups)
                    {
                        if (mappedUser.MappedSourceUserOrGroup == item.MappedSourceUserOrGroup)
                        {
                            mappedUser.IsUnresolvedUser = mappedUser.MappedDestUserOrGroup == null;
                            mappedUser.SourceUserOrGroup.IsUnresolvedUser = true;
                            unResolvedUsers.Remove(item);
                        }
                    }
                }

                // The blank last row is removed before appending and added back afterwards so it
                // stays last.
                MappedUsersOrGroups.RemoveAt(MappedUsersOrGroups.Count - 1);
                MappedUsersOrGroups.AddRange(unResolvedUsers);
                MappedUsersOrGroups.Add(new UsersOrGroupsResource());
            }
            catch (OperationCanceledException ex)
            {
                MigrationConfig.Logger.LogException(ex);
                IsShowAllUnresolvedUsers = true;
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
                IsShowAllUnresolvedUsers = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Cancels the source created by the most recent ShowAllUnresolvedUsers call, so it must
        /// only be called after one has started; before that the field is null.
        /// </summary>
        public void CancelGetUnresolvedUsers()
        {
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Maps a type name to an icon path: "User" and "SecurityGroup" share one image, and
        /// "SharePointGroup" and "Group" share another. Any other value, null included, gives null.
        /// </summary>
        private string GetImageType(string type)
        {
            switch (type)
            {
                case "User":
                case "SecurityGroup":
                    return "/Cyrenex.SPMigrator.WPF.App;component/Images/User20.png";
                case "SharePointGroup":
                case "Group":
                    return "/Cyrenex.SPMigrator.WPF.App;component/Images/Group20.png";
                default:
                    return null;
            }
        }

        #region IDropTarget Implementation
        /// <summary>
        /// Accepts every drag over the grid with any effect and highlights the target; whether a
        /// drop changes anything is decided in Drop.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.All;
        }

        /// <summary>
        /// The dragged item's DargFrom tag, set by the two searches, selects the side: LEFT fills a
        /// source and RIGHT a destination, and items with neither tag do nothing. A failed cast of
        /// the data or the target throws inside the try and is only logged.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null)
            {
                try
                {
                    UsersOrGroupsResource data = (UsersOrGroupsResource)dropInfo.Data;
                    var param = (UsersOrGroupsResource)dropInfo.TargetItem;
                    if (param != null)
                    {
                        UsersOrGroupsResource map = new UsersOrGroupsResource();
                        // A left item is ignored when some row already has its name as source with
                        // the same LoginName, or when the target is the unresolved-user or
                        // unresolved-group row. So dropping the same source twice adds no second
                        // row, and the default labels are never overwritten.
                        if (data.DargFrom == ExplorerPosition.LEFT.ToString() && MappedUsersOrGroups.FirstOrDefault(u => u.MappedSourceUserOrGroup == data.Name && u.SourceUserOrGroup != null && u.SourceUserOrGroup.LoginName == data.LoginName) == null
                            && param.MappedSourceUserOrGroup != SKConstant.UnresolvedUser && param.MappedSourceUserOrGroup != SKConstant.UnresolvedGroup)
                        {

                            // Dropping on a row with either side filled updates that row's source.
                            // A destination-only target is found by its destination name among
                            // rows with no source; otherwise the first row with the target's
                            // source name is replaced.
                            if (param.MappedDestUserOrGroup != null || param.MappedSourceUserOrGroup != null)
                            {
                                var mapToUpdate = param.MappedSourceUserOrGroup == null ?
                                    MappedUsersOrGroups.FirstOrDefault(u => u.MappedDestUserOrGroup == param.MappedDestUserOrGroup && u.MappedSourceUserOrGroup == null) :
                                    MappedUsersOrGroups.FirstOrDefault(u => u.MappedSourceUserOrGroup == param.MappedSourceUserOrGroup);

                                mapToUpdate.MappedSourceUserOrGroup = data.Name;
                                mapToUpdate.MappedSourceTypeImage = data.TypeImage;
                                mapToUpdate.Type = data.Type;
                                mapToUpdate.SourceUserOrGroup = data;
                                mapToUpdate.IsUnresolvedUser = false;
                            }
                            else
                            {
                                // Dropping on the blank row inserts a new source-only row just
                                // before the last row, so the blank row stays last and can take
                                // the next drop.
                                map.MappedSourceUserOrGroup = data.Name;
                                map.MappedSourceTypeImage = data.TypeImage;
                                map.Type = data.Type;
                                map.SourceUserOrGroup = data;
                                MappedUsersOrGroups.Insert(MappedUsersOrGroups.Count - 1, map);
                            }
                        }

                        if (data.DargFrom == ExplorerPosition.RIGHT.ToString())
                        {
                            if (param.MappedDestUserOrGroup != null || param.MappedSourceUserOrGroup != null)
                            {
                                // The row to update is found by the target's names: no destination
                                // gives the first row with that source and no destination, no
                                // source gives the first row with that destination and no source,
                                // and both give the row matching both.
                                var mapToUpdate = param.MappedDestUserOrGroup == null ?
                                    MappedUsersOrGroups.FirstOrDefault(u => u.MappedSourceUserOrGroup == param.MappedSourceUserOrGroup && u.MappedDestUserOrGroup == null) : (param.MappedSourceUserOrGroup == null ?
                                    MappedUsersOrGroups.FirstOrDefault(u => u.MappedDestUserOrGroup == param.MappedDestUserOrGroup && u.MappedSourceUserOrGroup == null) : MappedUsersOrGroups.FirstOrDefault(u => u.MappedDestUserOrGroup == param.MappedDestUserOrGroup && u.MappedSourceUserOrGroup == param.MappedSourceUserOrGroup));

                                // A row with the first row's source label accepts only a "User",
                                // and one with the second row's label only a "SharePointGroup".
                                // The SlackToTeams self-chat row accepts only a "User", and
                                // SlackToTeamsDMs or SlackToTeamsChannels rows accept a "User".
                                // Any other row outside positions 0 and 1 (and 2 for SlackToTeams)
                                // accepts any type, so a SharePoint group dropped on the
                                // unresolved-users row changes nothing.
                                if (mapToUpdate.MappedSourceUserOrGroup == MappedUsersOrGroups.First().MappedSourceUserOrGroup && data.Type == "User")
                                {
                                    MapDestUserOrGroup(mapToUpdate, data);
                                }
                                else if (mapToUpdate.MappedSourceUserOrGroup == MappedUsersOrGroups.ElementAt(1).MappedSourceUserOrGroup && data.Type == "SharePointGroup")
                                {
                                    MapDestUserOrGroup(mapToUpdate, data);
                                }
                                else if (MigrationConfig.MigrationModule == MigrationModule.SlackToTeams && mapToUpdate.MappedSourceUserOrGroup == MappedUsersOrGroups.ElementAt(2).MappedSourceUserOrGroup && data.Type == "User")
                                {
                                    MapDestUserOrGroup(mapToUpdate, data);
                                }
                                else if ((MigrationConfig.MigrationModule == MigrationModule.SlackToTeamsDMs || MigrationConfig.MigrationModule == MigrationModule.SlackToTeamsChannels)
                                    && data.Type == "User")
                                {
                                    MapDestUserOrGroup(mapToUpdate, data);
                                }
                                else if (mapToUpdate != MappedUsersOrGroups.ElementAt(0) && mapToUpdate != MappedUsersOrGroups.ElementAt(1)
                                    && !(MigrationConfig.MigrationModule == MigrationModule.SlackToTeams && (mapToUpdate == MappedUsersOrGroups.ElementAt(2))))
                                {
                                    MapDestUserOrGroup(mapToUpdate, data);
                                }
                            }
                            else
                            {
                                // Dropping on the blank row inserts a destination-only row before
                                // the last row; for modules other than SlackToTeamsDMs and
                                // SlackToTeamsChannels, Save removes it unless a source is dropped
                                // onto it.
                                map.MappedDestUserOrGroup = data.Name;
                                map.MappedDestTypeImage = data.TypeImage;
                                map.Type = data.Type;
                                map.DestUserOrGroup = data;
                                MappedUsersOrGroups.Insert(MappedUsersOrGroups.Count - 1, map);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
            }
        }
        #endregion IDropTarget Implementation

        #region System User Search
        /// <summary>
        /// Runs a WMI query, normally one built by GetUsersQuery, and converts each
        /// Win32_UserAccount to a row. On failure it publishes the error and returns what the
        /// previous successful call stored, which is null if none has succeeded.
        /// </summary>
        public List<UsersOrGroupsResource> GetUsersFromSystem(string query)
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetAllUsersFromSystem: Getting all users from the system started.");

                var userSearcher = new ManagementObjectSearcher(query);
                var users = userSearcher.Get();
                var userCollection = users.Cast<ManagementObject>();
                _fileSystemUsersOrGroups = new List<UsersOrGroupsResource>(userCollection.Select(user => BuildFileSystemUsers(user)).ToList());
                MigrationConfig.Logger.LogInfoMessage("GetAllUsersFromSystem: Getting all users from the system completed.");
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = ex.Message });
                MigrationConfig.Logger.LogException(ex);
            }
            return _fileSystemUsersOrGroups;
        }

        /// <summary>
        /// Without filterColumns, builds a WQL query on Win32_UserAccount that matches searchText
        /// anywhere in FullName or Name with LIKE '%...%'. Backslashes and single quotes are
        /// escaped first, so a'b becomes a\'b inside the literal. A filterColumns string is
        /// appended unchanged as the whole WHERE clause.
        /// </summary>
        private string GetUsersQuery(string filterColumns, string searchText = null)
        {
            if (string.IsNullOrEmpty(filterColumns))
            {
                if (!string.IsNullOrEmpty(searchText))
                    searchText = searchText.Replace("\\", "\\\\").Replace("'", "\\'");
                return string.IsNullOrEmpty(searchText) ? @"SELECT * FROM Win32_UserAccount" : @"SELECT * FROM Win32_UserAccount Where FullName like '%" + searchText + @"%' OR Name like '%" + searchText + @"%'";
            }
            else
            {
                return @"SELECT * FROM Win32_UserAccount WHERE " + filterColumns;
            }
        }

        /// <summary>
        /// The display name is the account's full name, falling back to Name when that is empty,
        /// and LoginName is Domain\Name. SIDType 1 gives Type "User" and any other value "Group",
        /// which also picks the icon.
        /// </summary>
        private UsersOrGroupsResource BuildFileSystemUsers(ManagementObject user)
        {
            var uog = new UsersOrGroupsResource
            {
                Name = string.IsNullOrEmpty(user["fullname"].ToString()) ? user["Name"].ToString() : user["fullname"].ToString(),
                LoginName = $"{user["Domain"]}\\{user["Name"]}",
                Type = int.Parse(user["SIDType"].ToString()) == 1 ? "User" : "Group"
            };
            uog.TypeImage = GetImageType(uog.Type);
            return uog;
        }
        #endregion System User Search

        /// <summary>
        /// Lets the user pick a spreadsheet and imports its first sheet through
        /// ImportUsersOrGroups; cancelling the dialog changes nothing. SaveMappingsButtonMessage is
        /// published with HasErrors true on failure and always with false in finally, so a failure
        /// is followed by a reset.
        /// </summary>
        public async void ImportFromExcel()
        {
            try
            {
                IsBusy = true;
                var dialog = new OpenFileDialog();
                dialog.FilterSpreadSheets();

                var dr = dialog.ShowDialog();
                if (dr == true)
                {
                    var excelSheets = await _excelManager.GetExcelSheetsAsync(dialog.FileName);
                    await ImportUsersOrGroups(dialog.FileName, excelSheets.FirstOrDefault());
                }
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new SaveMappingsButtonMessage { HasErrors = true });
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                EventAggregator.PublishOnUIThread(new SaveMappingsButtonMessage { HasErrors = false });
                IsBusy = false;
            }
        }
        #endregion Public Methods
    }
}
