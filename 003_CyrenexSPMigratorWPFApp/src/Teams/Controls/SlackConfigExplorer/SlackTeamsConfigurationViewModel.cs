/*
 * Loads the Slack source of a Slack-to-Teams migration and lets the user choose what becomes a
 * Team. The source is either every Slack channel, each as its own team, or the whole workspace as
 * one team. Conversations come from a JSON cache store or straight from the Slack client. They are
 * turned into TeamResourceViewModel rows, kept as master lists, and shown through a filtered,
 * sorted copy in SlackResources. FetchDestinationTeamsAsync must run before any validation,
 * because alias checks compare against the destination aliases it collects. Navigation publishes a
 * NavigationMessage only after selected rows and their channel settings pass validation.
 */
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Slack;
using WorkSpace = Cyrenex.SPMigrator.SKModels.Slack.SlackWorkSpace;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Timers;
using System.Text.RegularExpressions;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;


namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer
{
    /// <summary>
    /// Screen widget for the Slack source step; it handles CloseAddDialogMessage to take back
    /// channel edits made in the child channel-settings dialog.
    /// </summary>
    public class SlackTeamsConfigurationViewModel : BaseWidgetScreen, IHandle<CloseAddDialogMessage>
    {
        #region Variables

        /// <summary>
        /// Mode switch: true treats the workspace as a single team, false treats each channel as a
        /// team; _rawResources and every action description depend on it.
        /// </summary>
        private bool migrateWorkSpaceAsTeam;
        /// <summary>
        /// Master list of channel rows; SlackResources only ever holds a filtered or reordered copy
        /// of this or of the workspace list.
        /// </summary>
        private List<TeamResourceViewModel> _rawSlackChannels;
        /// <summary>
        /// Master list for workspace mode; when loaded from Slack it holds exactly one row.
        /// </summary>
        private List<TeamResourceViewModel> _rawSlackWorkSpaces;
        private BindableCollection<TeamResourceViewModel> slackResources;
        private SlackChannelConfigurationViewModel slackChannelConfigurationViewModel;
        private Visibility channelSettingsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Local parts of the destination groups' mail addresses, filled by
        /// FetchDestinationTeamsAsync and read by IsValidGroupAlias.
        /// </summary>
        private List<string> _destGoupAliases;
        private string sourceName;
        private Visibility previousBtnVisibility = Visibility.Visible;
        private bool canDisableWorkspace;
        private bool canDisableChannels;
        private object selectedPrivacyLvl = null;
        /// <summary>
        /// Raw Slack conversations shared by both modes: they become channel rows and also the
        /// channel list of the workspace row.
        /// </summary>
        private List<SlackChannel> _rawConversations;
        /// <summary>
        /// Debounce timer for search; its Elapsed handler is attached lazily on the first
        /// keystroke.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// Ensures DelayTimer_Elapsed is subscribed only once, so one elapsed tick runs one search.
        /// </summary>
        private bool _isFirstTimeSearched;
        private bool migrateAllChecked;
        /// <summary>
        /// Guard around programmatic MigrateAllChecked updates, so a MigrateAllFilter call that
        /// arrives while the flag is set leaves each row's CanMigrate untouched.
        /// </summary>
        private bool _isInProcess;
        private int totalItemsCount;
        private int selectedItemsCount = 0;
        private ViewItemType selectedViewItemType;
        private bool isSlackExplorerRefreshed = false;
        private SlackConnection slackConnection;
        private bool isFromScheduledSettings;
        /// <summary>
        /// Set while SelectedViewChanged clears SearchText, so SearchTextChanged does not start a
        /// debounced search in the middle of a view switch.
        /// </summary>
        private bool _isSearchDisabled = false;
        /// <summary>
        /// Last write time of the workspace cache file; stays null on the API-only path.
        /// </summary>
        private DateTime? _cacheLastUpdated;
        private bool lastRefereshedDateVisible;

        public bool MigrateWorkSpaceAsTeam
        {
            get { return migrateWorkSpaceAsTeam; }
            // Changing the mode does not rebuild SlackResources; ChangeControl and
            // UpdateAllItemsActionDescription have to be called for the list and texts to follow.
            set
            {
                migrateWorkSpaceAsTeam = value;
                // Label used by the view, e.g. true gives "Workspace".
                SourceName = value ? "Workspace" : "Channel";

                NotifyOfPropertyChange(() => MigrateWorkSpaceAsTeam);
                // Raised here because IsRefreshButtonVisible is computed from this property and
                // has no setter of its own.
                NotifyOfPropertyChange(() => IsRefreshButtonVisible);
            }
        }
        public BindableCollection<TeamResourceViewModel> SlackResources
        {
            get { return slackResources; }
            set
            {
                slackResources = value;
                NotifyOfPropertyChange(() => SlackResources);
            }
        }
        public SlackChannelConfigurationViewModel SlackChannelConfigurationViewModel
        {
            get { return slackChannelConfigurationViewModel; }
            set
            {
                slackChannelConfigurationViewModel = value;
                NotifyOfPropertyChange(() => SlackChannelConfigurationViewModel);
            }
        }
        public Visibility ChannelSettingsVisibility
        {
            get { return channelSettingsVisibility; }
            set
            {
                channelSettingsVisibility = value;
                NotifyOfPropertyChange(() => ChannelSettingsVisibility);
            }
        }
        public TeamResourceViewModel CurrentResource { get; set; }
        public string SourceName
        {
            get { return sourceName; }
            set
            {
                sourceName = value;
                NotifyOfPropertyChange(() => SourceName);
            }
        }
        public bool CanDisableWorkspace
        {
            get { return canDisableWorkspace; }
            set
            {
                canDisableWorkspace = value;
                NotifyOfPropertyChange(() => CanDisableWorkspace);
            }
        }
        public bool CanDisableChannels
        {
            get { return canDisableChannels; }
            set
            {
                canDisableChannels = value;
                NotifyOfPropertyChange(() => CanDisableChannels);
            }
        }
        public Visibility PreviousBtnVisibility
        {
            get { return previousBtnVisibility; }
            set
            {
                previousBtnVisibility = value;
                NotifyOfPropertyChange(() => PreviousBtnVisibility);
            }
        }
        public bool MigrateAllChecked
        {
            get { return migrateAllChecked; }
            set
            {
                migrateAllChecked = value;
                NotifyOfPropertyChange(() => MigrateAllChecked);
            }
        }
        /// <summary>
        /// Bulk privacy selector; a non-null value is pushed onto every row currently shown.
        /// </summary>
        public object SelectedPrivacyLvl
        {
            get { return selectedPrivacyLvl; }
            set
            {
                selectedPrivacyLvl = value;
                // The value is cast to KindOfTeam, so only boxed KindOfTeam values may be bound
                // here; any other type throws InvalidCastException.
                if (value != null)
                    PrivacyLevelFilterSelectionChanged((KindOfTeam)value);
                NotifyOfPropertyChange(() => SelectedPrivacyLvl);
            }
        }
        public int TotalItemsCount
        {
            get { return totalItemsCount; }
            set
            {
                totalItemsCount = value;
                NotifyOfPropertyChange(() => TotalItemsCount);
            }
        }
        public int SelectedItemsCount
        {
            get { return selectedItemsCount; }
            set
            {
                selectedItemsCount = value;
                NotifyOfPropertyChange(() => SelectedItemsCount);
            }
        }
        public ViewItemType SelectedViewItemType
        {
            get { return selectedViewItemType; }
            set
            {
                selectedViewItemType = value;
                NotifyOfPropertyChange(() => SelectedViewItemType);
            }
        }
        public bool IsSlackExplorerRefreshed
        {
            get { return isSlackExplorerRefreshed; }
            set
            {
                isSlackExplorerRefreshed = value;
                NotifyOfPropertyChange(() => IsSlackExplorerRefreshed);
            }
        }
        public SlackConnection SlackConnection
        {
            get { return slackConnection; }
            set
            {
                slackConnection = value;
                NotifyOfPropertyChange(() => SlackConnection);
            }
        }
        public bool IsFromScheduledSettings
        {
            // True unless the screen was built from the Slack-to-Teams settings view model, as set
            // in the constructor.
            get => isFromScheduledSettings;
            set
            {
                isFromScheduledSettings = value;
                NotifyOfPropertyChange(() => IsFromScheduledSettings);
                NotifyOfPropertyChange(() => IsRefreshButtonVisible);
            }
        }
        /// <summary>
        /// Refresh is offered only in channel mode and outside the settings flow, e.g. channel mode
        /// with IsFromScheduledSettings true shows it, while workspace mode always hides it.
        /// </summary>
        public bool IsRefreshButtonVisible
        {
            get => !MigrateWorkSpaceAsTeam && IsFromScheduledSettings;
        }
        public DateTime? CacheLastUpdated
        {
            get => _cacheLastUpdated;
            set
            {
                _cacheLastUpdated = value;
                NotifyOfPropertyChange(() => CacheLastUpdated);
                NotifyOfPropertyChange(() => CacheLastUpdatedDisplay);
            }
        }
        /// <summary>
        /// "g" is the culture's short date and short time pattern; before any cache load the text
        /// is "N/A".
        /// </summary>
        public string CacheLastUpdatedDisplay => CacheLastUpdated?.ToString("g") ?? "N/A";
        public bool LastRefereshedDateVisible
        {
            get { return lastRefereshedDateVisible; }
            set
            {
                lastRefereshedDateVisible = value;
                NotifyOfPropertyChange(() => LastRefereshedDateVisible);
            }
        }

        /// <summary>
        /// Single entry point for validation, counting and filtering, so those operations follow
        /// the current mode without branching.
        /// </summary>
        private List<TeamResourceViewModel> _rawResources => MigrateWorkSpaceAsTeam ? _rawSlackWorkSpaces : _rawSlackChannels;
        #endregion

        public SlackTeamsConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId, int nextScreenNumber, bool isFromSlackToTeamsSettingsViewModel = false) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            ParentViewModelId = parentId;
            // Subscribing is what routes CloseAddDialogMessage to Handle.
            EventAggregator.Subscribe(this);
            SourceName = "Channel";
            // Debounce interval of 600 ms; the timer is created stopped.
            delayTimer = new Timer(600);
            SlackResources = new BindableCollection<TeamResourceViewModel>();
            // Inverted flag: being opened from the settings view model means not scheduled
            // settings.
            IsFromScheduledSettings = !isFromSlackToTeamsSettingsViewModel;
            LastRefereshedDateVisible = false;
        }
        #region DataLoad

        /// <summary>
        /// Picks the cache path when SKConstant.IsSlackCachLoggingEnabled is on, otherwise the API
        /// path; failures are logged and not rethrown.
        /// </summary>
        public async Task LoadResources(SlackConnection slackConnection)
        {
            try
            {
                SlackConnection = slackConnection;
                if (SKConstant.IsSlackCachLoggingEnabled)
                {
                    await LoadResourcesUsingCache(slackConnection);
                }
                else
                {
                    await LoadResourcesUsingApi(slackConnection);

                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, string.Empty);
            }

        }

        /// <summary>
        /// Fetches all conversations from Slack and saves them to the cache store, keyed by the
        /// admin user and workspace. If the fetch throws, the error is published and
        /// _rawConversations keeps its previous value, which the caller then converts.
        /// </summary>
        private async Task FetchAndCacheSlackConversations(string workspaceFileName, SlackConnection slackConnection)
        {
            try
            {
                _rawConversations = await FetchConversationsAsync(slackConnection);

                var cache = new SlackChannelCache
                {
                    SlackUserID = slackConnection?.AdminUser.Id,
                    SlackUserName = slackConnection?.AdminUser.Name,
                    WorkspaceID = slackConnection?.WorkSpace.Id,
                    WorkspaceName = slackConnection?.WorkSpace.Name,
                    ChannelResource = _rawConversations
                };

                SlackCacheStore.SaveSlackChannelsInWorkspaceJsonFile(cache, false);
            }
            catch (Exception exception)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = exception, ExceptionMsg = exception.GetExceptionMessage() });
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
        }

        /// <summary>
        /// Cache-backed load, e.g. workspace "T1" and admin "U9" use the file "T1_U9.json".
        /// </summary>
        public async Task LoadResourcesUsingCache(SlackConnection slackConnection)
        {
            try
            {
                SetBusy(true);

                var workspaceFileName = slackConnection.WorkSpace.Id + "_" + slackConnection.AdminUser.Id + ".json";

                LastRefereshedDateVisible = SKConstant.IsSlackCachLoggingEnabled;

                //Checking with the json cache. Get from API if not available in cache
                var fileExists = SlackCacheStore.SlackWorkspaceCacheFileExist(workspaceFileName, false);

                // Equivalent to IsSlackExplorerRefreshed || !fileExists: a missing file or an
                // explicit refresh goes to Slack and rewrites the cache, any other case reads the
                // file. Nothing in this class sets the refresh flag back to false.
                if ((IsSlackExplorerRefreshed && fileExists) || !fileExists)
                {
                    await FetchAndCacheSlackConversations(workspaceFileName, slackConnection);

                }
                else
                {
                    var loadedCache = SlackCacheStore.LoadSlackChannelsFromWorkspaceJsonFile(workspaceFileName, false);
                    // An unreadable cache yields null here, so the Select below throws and the
                    // error is reported by the catch.
                    _rawConversations = loadedCache?.ChannelResource;
                }
                // Must come after conversations are loaded, because the workspace row copies
                // _rawConversations as its channels.
                _rawSlackWorkSpaces = await FetchWorkSpaceAsync(slackConnection);
                // The master list keeps Slack's order; only the displayed copy is sorted by
                // display name.
                _rawSlackChannels = _rawConversations.Select(ConvertToTeamResource).ToList();
                SlackResources = new BindableCollection<TeamResourceViewModel>(_rawSlackChannels.OrderBy(s => s.Team.DisplayName));
                HasItems = SlackResources.Count > 0;
                // Validation runs on a worker thread and needs _destGoupAliases to be filled
                // already.
                await Task.Run(() => ValidateGroups());
                // ValidateGroups() without an argument forces MigrateAllChecked to false; this
                // call sets it back. Every freshly converted row has CanMigrate true, so the
                // result is true.
                SetMigrateAllChecked();
                // Right after a load nothing is filtered and all rows are selected, so both
                // counters equal the row count.
                TotalItemsCount = SelectedItemsCount = SlackResources.Count;

                CacheLastUpdated = SlackCacheStore.GetSlackCacheLastModified(workspaceFileName, false);
            }
            catch (Exception exception)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = exception, ExceptionMsg = exception.GetExceptionMessage() });
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Same load as the cache path but always from Slack; reached through LoadResources the
        /// cache flag is off, so the timestamp stays hidden.
        /// </summary>
        public async Task LoadResourcesUsingApi(SlackConnection slackConnection)
        {
            try
            {
                SetBusy(true);

                LastRefereshedDateVisible = SKConstant.IsSlackCachLoggingEnabled;

                _rawConversations = await FetchConversationsAsync(slackConnection);
                _rawSlackWorkSpaces = await FetchWorkSpaceAsync(slackConnection);
                _rawSlackChannels = _rawConversations.Select(ConvertToTeamResource).ToList();
                SlackResources = new BindableCollection<TeamResourceViewModel>(_rawSlackChannels.OrderBy(s => s.Team.DisplayName));
                HasItems = SlackResources.Count > 0;
                await Task.Run(() => ValidateGroups());

                SetMigrateAllChecked();
                TotalItemsCount = SelectedItemsCount = SlackResources.Count;
            }
            catch (Exception exception)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = exception, ExceptionMsg = exception.GetExceptionMessage() });
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Clears the search and forces the cache path to refetch from Slack before reloading.
        /// </summary>
        public async void RefreshSlackExplorer()
        {
            ClearSearchText();
            IsSlackExplorerRefreshed = true;
            await LoadResources(SlackConnection);
        }
        /// <summary>
        /// Select-all state is judged on the rows shown, while the count covers all rows of the
        /// current mode. For example, 3 visible rows all selected out of 10 gives true, with the
        /// count taken over all 10.
        /// </summary>
        private void SetMigrateAllChecked()
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                // All() over an empty list returns true, so an empty view shows select-all as
                // checked.
                MigrateAllChecked = SlackResources.All(s => s.CanMigrate);
                _isInProcess = false;
            }

            SetSelectedCount();
        }
        private void SetSelectedCount()
        {
            SelectedItemsCount = _rawResources.Count(s => s.CanMigrate);
        }
        /// <summary>
        /// Asks for public and private channels only; the client is disposed once the awaited call
        /// completes.
        /// </summary>
        private async Task<List<SlackChannel>> FetchConversationsAsync(SlackConnection slackConnection)
        {
            using (var client = new SlackClient(slackConnection))
            {
                return await Task.Run(() => client.GetConversations<SlackChannel>("public_channel,private_channel"));
            }
        }

        /// <summary>
        /// Wraps the single workspace in a one-item list so both modes share the same list
        /// handling.
        /// </summary>
        private async Task<List<TeamResourceViewModel>> FetchWorkSpaceAsync(SlackConnection slackConnection)
        {
            using (var client = new SlackClient(slackConnection))
            {
                var workSpace = await Task.Run(() => client.GetWorkspace());

                return new List<TeamResourceViewModel> { ConvertToTeamResource(workSpace) };
            }
        }
        #endregion DataLoad

        #region Custom
        public async Task FetchDestinationTeamsAsync()
        {
            try
            {
                SetBusy(true);

                using (var teamsDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {

                    var destTeams = (await Task.Run(() => teamsDataProvider.GetGroups(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), false))).ToList();
                    _destGoupAliases = destTeams.Select(team => team.Mail.Split('@')[0]).ToList();
                }
            }
            catch (Exception exception)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exception, string.Empty);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = exception, ExceptionMsg = exception.GetExceptionMessage() });
            }
            finally
            {
                SetBusy(false);
            }
        }
        #endregion Custom

        #region Methods
        /// <summary>
        /// Rebuilds the list after a mode switch: it tells the parent to reset values for the
        /// previous screen number, shows the current mode's master list sorted by name, and
        /// revalidates.
        /// </summary>
        public async void ChangeControl()
        {
            try
            {
                SetBusy(true);
                HasErrors = false;
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage() { CurrentScreenNumber = NextScreenNumber - 1, ViewModelId = ParentViewModelId });
                SlackResources = new BindableCollection<TeamResourceViewModel>(_rawResources.OrderBy(s => s.Team.DisplayName));
                HasItems = SlackResources.Count > 0;
                ClearSearchText();
                // Passing true lets MigrateAllChecked become true when every row of the new mode
                // is selected.
                await Task.Run(() => ValidateGroups(true));
            }
            catch (Exception exception)
            {
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Rebuilds rows from a saved configuration into the master list of the current mode only.
        /// It also raises the CanDisable flag of the mode not in use.
        /// </summary>
        public async void Initailize(List<TeamConfiguredResource> teamConfiguredResources)
        {
            try
            {
                SetBusy(true);

                if (MigrateWorkSpaceAsTeam)
                {
                    CanDisableChannels = true;
                    // Sorted before storing, so the master list and the displayed list start in
                    // the same order.
                    _rawSlackWorkSpaces = teamConfiguredResources.Select(CreateTeamViewModel).OrderBy(s => s.Team.DisplayName).ToList();
                    SlackResources = new BindableCollection<TeamResourceViewModel>(_rawSlackWorkSpaces);
                }
                else
                {
                    CanDisableWorkspace = true;
                    _rawSlackChannels = teamConfiguredResources.Select(CreateTeamViewModel).OrderBy(s => s.Team.DisplayName).ToList();
                    SlackResources = new BindableCollection<TeamResourceViewModel>(_rawSlackChannels);
                }
                HasItems = SlackResources.Count > 0;
                await Task.Run(() => ValidateGroups(true));
            }
            catch (Exception exception)
            {
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Each Slack channel becomes one team. The alias is the name without spaces, e.g. "sales
        /// team" gives "salesteam", and privacy follows IsPrivate.
        /// </summary>
        private TeamResourceViewModel ConvertToTeamResource(SlackChannel conversation)
        {
            TeamResourceViewModel resource = new TeamResourceViewModel()
            {
                Team = new SKTenantGroup { DisplayName = conversation.Name, Id = conversation.Id },
                GroupAlias = conversation.Name?.Replace(" ", string.Empty),
                KindOfTeam = conversation.IsPrivate ? KindOfTeam.Private : KindOfTeam.Public,
                DestName = conversation.Name,
                CanMigrate = true,
                Description = conversation.MetaData.Description,
                Channels = GetGeneralChannel(conversation.Id)
            };

            UpdateActionDescription(resource);
            return resource;
        }

        /// <summary>
        /// Copies a saved channel setting back into a ChannelResource; DestinationName is trimmed,
        /// so it must not be null.
        /// </summary>
        private ChannelResource CreateChannel(ChannelConfiguredResource s)
        {
            return new ChannelResource
            {
                Resource = new SKChannel { Id = s.id, DisplayName = s.ChannelName },
                DestName = s.DestinationName.Trim(),
                Description = s.Description,
                KindOfChannel = s.KindOfChannel,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateFiles = s.CanMigrateFiles,
                CanMigrate = s.CanMigrate,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs
            };
        }

        /// <summary>
        /// Saved team settings become a row; CanMigrate is not copied here and keeps the row's
        /// default.
        /// </summary>
        private TeamResourceViewModel CreateTeamViewModel(TeamConfiguredResource team)
        {
            TeamResourceViewModel resource = new TeamResourceViewModel
            {
                Team = new SKTenantGroup { DisplayName = team.TeamName, Id = team.Id },
                DestName = team.DestinationName.Trim(),
                Description = team.Description,
                KindOfTeam = team.KindOfTeam,
                GroupAlias = team.TeamGroupAliasName,
                Channels = team.Channels.Select(s => CreateChannel(s)).ToList(),
            };

            UpdateActionDescription(resource);
            return resource;
        }

        /// <summary>
        /// Gives a channel-as-team exactly one public "General" channel that reuses the
        /// conversation id, with migration of conversations and files switched on.
        /// </summary>
        private List<ChannelResource> GetGeneralChannel(string convesationId)
        {
            return new List<ChannelResource>
            {
                new ChannelResource
                {
                    Resource=new SKChannel
                    {
                        Id=convesationId,
                        DisplayName="General"
                    },
                    DestName="General",
                    CanMigrate=true,
                    CanMigrateConversations=true,
                    CanMigrateFiles=true,
                    KindOfChannel=KindOfChannel.Public
                }
            };
        }


        /// <summary>
        /// The workspace becomes one team whose channels are all loaded conversations. Its action
        /// description is filled later by ValidateGroups.
        /// </summary>
        private TeamResourceViewModel ConvertToTeamResource(WorkSpace workSpace)
        {
            return new TeamResourceViewModel
            {
                Team = new SKTenantGroup { DisplayName = workSpace.Name, Id = workSpace.Id },
                DestName = workSpace.Name?.Trim(),
                GroupAlias = workSpace.Name?.Replace(" ", string.Empty),
                CanMigrate = true,
                Channels = new List<ChannelResource>(_rawConversations.Select(ConvertoToChannelResource))
            };
        }


        /// <summary>
        /// Recomputes the alias message, name validity and action text for every row of the current
        /// mode, not only the visible ones. With isChecked false, select-all is forced off; with
        /// true, it is on only if every row is selected.
        /// </summary>
        public void ValidateGroups(bool isChecked = false)
        {
            foreach (var item in _rawResources)
            {
                item.GroupAliasesMsg = IsValidGroupAlias(item);
                item.IsValidName = IsValidName(item);
                UpdateActionDescription(item);
            }
            if (!_isInProcess)
            {
                _isInProcess = true;
                MigrateAllChecked = isChecked && _rawResources.All(s => s.CanMigrate);
                _isInProcess = false;
            }
            SetSelectedCount();
        }

        /// <summary>
        /// A clash with an existing destination alias wins over a local duplicate. The destination
        /// check uses Equals on the exact string, while the duplicate check uses EqualInvariant.
        /// </summary>
        public string IsValidGroupAlias(TeamResourceViewModel resourceViewModel)
        {
            if (_destGoupAliases.Any(s => s.Equals(resourceViewModel.GroupAlias)))
            {
                return "Team with same name already exists at destination. Proceeding further will merge the team with the existing team";
            }
            else
            {
                // The count includes the row itself when it is selected. Two selected rows with
                // alias "hr" give 2 and the warning; if one of them is deselected, the selected
                // one counts 1 and gets no message.
                return IsDuplicateGroup(resourceViewModel) > 1 ? "Duplicate Name. Proceeding further will merge both the teams into one" : string.Empty;
            }
        }
        /// <summary>
        /// One edit can create or clear duplicates on other rows, so messages are refreshed for all
        /// rows, while validity and the action text are refreshed for the edited row only.
        /// </summary>
        public void OnGroupAliasTextChanged(TeamResourceViewModel resourceViewModel)
        {
            foreach (var item in _rawResources)
            {
                item.GroupAliasesMsg = IsValidGroupAlias(item);
                resourceViewModel.IsValidName = IsValidName(resourceViewModel);
                UpdateActionDescription(resourceViewModel);
            }
        }

        /// <summary>
        /// Counts selected rows sharing this row's alias; a row without a Team counts as 0.
        /// </summary>
        private int IsDuplicateGroup(TeamResourceViewModel item)
        {
            int count = 0;
            if (item.Team != null)
                count = _rawResources.Where(c => c.CanMigrate).Count(s => s.GroupAlias.EqualInvariant(item.GroupAlias));

            return count;
        }

        /// <summary>
        /// An alias is valid when it is non-empty, has no spaces, uses only letters, digits,
        /// underscore, apostrophe, dot or hyphen, and has at most 64 characters. For example
        /// "team.one" passes, while "team one" or a 65-character alias fails.
        /// </summary>
        public bool IsValidName(TeamResourceViewModel teamResourceViewModel)
        {
            var name = teamResourceViewModel.GroupAlias;
            if (string.IsNullOrEmpty(name))
                return false;
            else if (name.Trim().Contains(" "))
            {
                return false;
            }

            return Regex.IsMatch(name, @"^[a-zA-Z0-9_'.-]*$") && !(name.Length > 64);
        }

        /// <summary>
        /// Only rows currently shown are changed, and their action descriptions are not refreshed
        /// here.
        /// </summary>
        public void PrivacyLevelFilterSelectionChanged(KindOfTeam kindOfTeam)
        {
            foreach (var item in SlackResources)
            {
                item.KindOfTeam = kindOfTeam;
            }
        }
        /// <summary>
        /// Applies the select-all checkbox to the visible rows unless a programmatic update is in
        /// progress; the count is then taken over all rows.
        /// </summary>
        public void MigrateAllFilter(bool canMigrate)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                foreach (var item in SlackResources)
                {
                    item.CanMigrate = canMigrate;
                }
                _isInProcess = false;
            }

            SetSelectedCount();
        }
        /// <summary>
        /// Wording depends on the current mode, e.g. an unselected channel "random" reads "Skip
        /// this Channel “random” from the migration".
        /// </summary>
        public void UpdateActionDescription(TeamResourceViewModel teamResourceViewModel)
        {
            if (teamResourceViewModel.CanMigrate)
            {
                teamResourceViewModel.ActionDescription = $"Migrate “{teamResourceViewModel.Team.DisplayName}” {(MigrateWorkSpaceAsTeam ? "Workspace" : "Channel")} to the destination tenant as “{teamResourceViewModel.DestName}” team with Group alias as “{teamResourceViewModel.GroupAlias}” and Privacy level as “{teamResourceViewModel.KindOfTeam}”";
            }
            else
            {
                teamResourceViewModel.ActionDescription = "Skip this " + (MigrateWorkSpaceAsTeam ? "Workspace" : "Channel") + " “" + teamResourceViewModel.Team.DisplayName + "” from the migration";
            }
        }

        /// <summary>
        /// Maps a conversation to a channel of the workspace team. Externally shared wins over
        /// private, so a private shared conversation becomes Shared.
        /// </summary>
        private ChannelResource ConvertoToChannelResource(SlackChannel conversation)
        {
            return new ChannelResource
            {
                Resource = new SKChannel { DisplayName = conversation.Name, Id = conversation.Id },
                DestName = conversation.Name,
                KindOfChannel =
                    conversation.IsExternallyShared ? KindOfChannel.Shared :
                    conversation.IsPrivate ? KindOfChannel.Private : KindOfChannel.Public,
                CanMigrate = true,
                Description = conversation.MetaData.Description
            };
        }
        /// <summary>
        /// Shows the channel settings panel for one team row. Handle later writes the edits into
        /// CurrentResource, so CurrentResource must point at this same row.
        /// </summary>
        public void OpenChannelSettings(TeamResourceViewModel teamResource)
        {
            try
            {
                SetBusy(true);
                ChannelSettingsVisibility = Visibility.Visible;
                // LoadChannelConfiguration is async void, so this returns at its first await and
                // SetBusy(false) runs while destination channels may still be loading.
                LoadChannelConfiguration(teamResource);
            }
            catch (Exception exception)
            {
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Builds the child editor over the row's channel list, fetches the destination Teams
        /// channels for the team name, then validates off the UI thread.
        /// </summary>
        private async void LoadChannelConfiguration(TeamResourceViewModel teamResource)
        {


            SlackChannelConfigurationViewModel = new SlackChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, ParentViewModelId, teamResource.Channels, true, false, 0, !MigrateWorkSpaceAsTeam, teamResource.Team.DisplayName);
            await SlackChannelConfigurationViewModel.FetchTeamsChannels(teamResource.Team.DisplayName, MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault());
            await Task.Run(() => SlackChannelConfigurationViewModel.ValidateChannels());
        }

        /// <summary>
        /// Shows the current mode's rows, or with showErrors only rows whose alias fails
        /// IsValidName. Rows come in master-list order, which is unsorted for channels loaded from
        /// Slack.
        /// </summary>
        public void ShowAllItems(bool showErrors = false)
        {
            try
            {
                SetBusy(true);
                if (MigrateWorkSpaceAsTeam)
                {
                    var items = !showErrors ? _rawSlackWorkSpaces : _rawSlackWorkSpaces.Where(s => !s.IsValidName);
                    SlackResources = new BindableCollection<TeamResourceViewModel>(items);
                }
                else
                {
                    var items = !showErrors ? _rawSlackChannels : _rawSlackChannels.Where(s => !s.IsValidName);
                    SlackResources = new BindableCollection<TeamResourceViewModel>(items);
                }
                HasItems = SlackResources.Count > 0;
            }
            catch (Exception exception)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Debounces typing: the first keystroke starts the timer, and a later one before it
        /// elapses restarts the 600 ms interval. For example, keys at 0 ms and 300 ms search once
        /// at about 900 ms.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isSearchDisabled)
            {
                if (!_isFirstTimeSearched)
                {
                    delayTimer.Elapsed += DelayTimer_Elapsed;
                    _isFirstTimeSearched = true;
                }

                if (!delayTimer.Enabled)
                {
                    delayTimer.Enabled = true;
                }
                else
                {
                    // Stopping and starting again restarts the countdown; AutoReset false keeps a
                    // single tick.
                    delayTimer.AutoReset = false;
                    delayTimer.Enabled = false;
                    delayTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so the search below runs off the
        /// UI thread.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            SearchResources();
        }

        /// <summary>
        /// Resets the list to the selected view while keeping SearchText, then narrows it. A row
        /// matches when its display name, description, alias or destination name contains the text,
        /// ignoring case.
        /// </summary>
        public void SearchResources()
        {
            try
            {
                delayTimer.Enabled = false;
                SelectedViewChanged(true);

                if (!string.IsNullOrEmpty(SearchText))
                {
                    // && binds tighter than ||, so each null or empty check guards only its own
                    // Contains call.
                    SlackResources = new BindableCollection<TeamResourceViewModel>(SlackResources.Where(c =>
                        c.Team != null && !string.IsNullOrEmpty(c.Team.DisplayName) &&
                        c.Team.DisplayName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                        !string.IsNullOrEmpty(c.Description) &&
                        c.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                        !string.IsNullOrEmpty(c.GroupAlias) &&
                        c.GroupAlias.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase) ||
                        !string.IsNullOrEmpty(c.DestName) &&
                        c.DestName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)));
                }

                HasItems = SlackResources.Count > 0;
            }
            catch (Exception exception)
            {
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
        }

        /// <summary>
        /// Clears the search only when there is text, then recomputes select-all and the selected
        /// count.
        /// </summary>
        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText)) SearchText = string.Empty;
            SetMigrateAllChecked();
        }
        /// <summary>
        /// Needed after a mode switch, because every description names the current mode.
        /// </summary>
        public void UpdateAllItemsActionDescription()
        {
            foreach (var item in _rawResources)
            {
                UpdateActionDescription(item);
            }
        }
        /// <summary>
        /// Rebuilds the list from the master list for the chosen view, sorted by name. A call that
        /// is not from search also clears the search text.
        /// </summary>
        public void SelectedViewChanged(bool isFromSearch = false)
        {
            try
            {
                SetBusy(true);
                if (!isFromSearch)
                {
                    _isSearchDisabled = true;
                    SearchText = string.Empty;
                    _isSearchDisabled = false;
                }
                switch (SelectedViewItemType)
                {
                    case ViewItemType.All:
                        SlackResources = new BindableCollection<TeamResourceViewModel>(_rawResources.OrderBy(s => s.Team.DisplayName));
                        break;
                    case ViewItemType.InvalidName:
                        SlackResources = new BindableCollection<TeamResourceViewModel>(_rawResources.Where(s => !s.IsValidName).OrderBy(s => s.Team.DisplayName));
                        break;
                    // Any non-empty alias message counts as a duplicate here, so destination
                    // clashes appear in this view as well.
                    case ViewItemType.DuplicateName:
                        SlackResources = new BindableCollection<TeamResourceViewModel>(_rawResources.Where(s => !string.IsNullOrEmpty(s.GroupAliasesMsg)).OrderBy(s => s.Team.DisplayName));
                        break;
                }

                HasItems = SlackResources.Count > 0;
                SetMigrateAllChecked();
            }
            catch (Exception exception)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }


        #endregion Methods

        #region Navigations
        /// <summary>
        /// Moves on only when at least one row is selected. Every selected row must have a valid
        /// alias and a destination name, and its channels must validate; otherwise HasErrors is
        /// set. With nothing selected, nothing happens.
        /// </summary>
        public async void NavigateToNextScreen()
        {
            try
            {
                SetBusy(true);
                var items = _rawResources.Where(s => s.CanMigrate);
                if (items.Count() > 0)
                {
                    // Only the property changes; the displayed list is not rebuilt here.
                    SelectedViewItemType = ViewItemType.All;
                    var isChannelsInValid = await IsChannelSettingsInvalid();
                    // Duplicate or destination alias messages do not block here; they only warn
                    // that teams will merge.
                    if (!items.Any(s => !s.IsValidName || string.IsNullOrEmpty(s.DestName)) && !isChannelsInValid)
                    {
                        HasErrors = false;
                        EventAggregator.PublishOnCurrentThread(new NavigationMessage() { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
                    }
                    else
                        HasErrors = true;
                }
            }
            catch (Exception exception)
            {
                MigrationConfig.Logger.LogException(exception, string.Empty);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Validates channel settings team by team, in order, and stops at the first team with
        /// invalid channel names. Each pass replaces SlackChannelConfigurationViewModel, which
        /// afterwards holds the last team checked.
        /// </summary>
        private async Task<bool> IsChannelSettingsInvalid()
        {
            foreach (var teamResource in _rawResources.Where(s => s.CanMigrate).ToList())
            {
                SlackChannelConfigurationViewModel = new SlackChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, ParentViewModelId, teamResource.Channels, true, false, 0, !MigrateWorkSpaceAsTeam, teamResource.Team.DisplayName);
                await SlackChannelConfigurationViewModel.FetchTeamsChannels(teamResource.Team.DisplayName, MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault());
                await Task.Run(() => SlackChannelConfigurationViewModel.ValidateChannels());
                if (SlackChannelConfigurationViewModel.HasInvalidResourceNames())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the closing channel dialog only for this screen's parent. Its channel list is
        /// copied into CurrentResource, and its errors are taken over only if none are recorded
        /// yet. The child view model is dropped for any dialog type.
        /// </summary>
        public void Handle(CloseAddDialogMessage message)
        {
            if (message != null && message.ViewModelId == ParentViewModelId)
            {
                if (message.DialogType == typeof(SlackChannelConfigurationViewModel) && SlackChannelConfigurationViewModel != null)
                {
                    CurrentResource.Channels = SlackChannelConfigurationViewModel.RawSlackChannelResources.ToList();
                    if (!HasErrors)
                        HasErrors = SlackChannelConfigurationViewModel.HasErrors;
                    ChannelSettingsVisibility = Visibility.Collapsed;
                }
                SlackChannelConfigurationViewModel = null;
            }
        }

        #endregion Navigations
    }
}
