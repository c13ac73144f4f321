/*
 * Drives a nine-step wizard that plans a SharePoint-to-Teams migration and then saves it as
 * scheduled jobs. NavigateToScreen is the single route between steps. It marks the wizard step,
 * builds the child view model for that step on first visit and shows only that step's panel. If a
 * step fails, it resets later state and goes back one screen. Child view models publish
 * NavigationMessage, BusyMessage and ResetTeamValuesMessage, and the matching Handle methods act
 * only when the message's ViewModelId is this tab's. The last step fills MigrationConfig and a
 * shared additional-info object, then saves one scheduled item per library item, at most one item
 * for all lists, and a master job that holds their ids.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Connection = Cyrenex.SPMigrator.Helper.Common.Connection;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsSPResourceExplorer;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SharePointToTeams
{
    /// <summary>
    /// Inherits the connection manager, dialog manager, migration history and MigrationConfig from
    /// MigrationBaseScreen. It receives the four message types it implements IHandle for once the
    /// constructor subscribes it to the event aggregator.
    /// </summary>
    public class SPToTeamsMigrationViewModel : Cyrenex.SPMigrator.WPF.App.MigrateContent.MigrationBaseScreen,
        IHandle<NavigationMessage>, IHandle<Messages.BusyMessage>,
        IHandle<Messages.ResetTeamValuesMessage>, IHandle<SPMigrator.Helper.MessageType.AutoConnectMicrosoftConnectionMessage>
    {
        #region Fields
        private WizardInfoViewModel wizardInfoViewModel;
        private ConnectionsControlViewModel connectionsControlViewModel;
        private TeamsConnectionsControlViewModel teamsConnectionsControlViewModel;
        private bool isMigrationInProgress;
        private TeamsSPResourceExplorerViewModel teamsSPResourceExplorerViewModel;
        private ListLibraryConfigurationViewModel inventorySummaryViewModel;
        /// <summary>
        /// Each step panel has its own Visibility flag. CollapseAllControls hides the step panels
        /// before NavigateToScreen shows the one for the target step, so at construction only the
        /// source connections panel is visible.
        /// </summary>
        private Visibility teamsSPResourceExplorerViewModelVisibility = Visibility.Collapsed;
        private Visibility connectionsControlViewModelVisibility = Visibility.Visible;
        private Visibility teamsControlVisibility = Visibility.Collapsed;
        private Visibility usersConfigurationVisibility;
        /// <summary>
        /// Holds the numeric value of the TeamScreen last navigated to, starting at 1.
        /// ActivateScreen compares it with the target to tell backward from forward moves.
        /// NavigateToNextScreen and ClearWizardSteps also do arithmetic on it.
        /// </summary>
        private int currentScreenNumber = 1;
        /// <summary>
        /// Id of the team chosen in the team explorer. It is set when scheduling starts and is then
        /// used to fetch that team's channels and to add users to it.
        /// </summary>
        private string _teamId;
        private UsersConfigurationViewModel usersConfigurationViewModel;
        private Visibility usersConfigurationViewModelVisibility = Visibility.Collapsed;
        private Visibility lisLibraryConfigViewModelVisibility = Visibility.Collapsed;
        private MappingsViewModel mappingsViewModel;
        private Visibility mappingsViewModelVisibility = Visibility.Collapsed;
        private Visibility gobalSettingsViewModelVisibility = Visibility.Collapsed;
        private GlobalSettingsViewModel gobalSettingsViewModel;
        private SPToTeamsReviewViewModel reviewScreenViewModel;
        private TeamExplorerViewModel teamExplorerViewModel;
        private Visibility teamExplorerViewModelVisibility = Visibility.Collapsed;
        private Visibility reviewScreenViewModelVisibility = Visibility.Collapsed;
        /// <summary>
        /// Collects the team id, destination channel URL, channel name, review header and new-team
        /// flag. It is serialized into every scheduled item, so each field must be filled before
        /// PrepareScheduleItem or ScheduleLists runs.
        /// </summary>
        private SPToTeamAdditionalInfo _spToTeamAdditionalInfo;
        private string busyMsg;
        /// <summary>
        /// Channels of the target team, fetched only on the new-team path.
        /// FillChanneltoLibraryAsync looks up channel URLs by id in this list.
        /// </summary>
        private List<SKChannel> _rawSKChannels;
        #endregion Fields

        #region Properties

        public WizardInfoViewModel WizardInfoViewModel
        {
            get { return wizardInfoViewModel; }
            set
            {
                wizardInfoViewModel = value;
                NotifyOfPropertyChange(() => WizardInfoViewModel);
            }
        }

        public ConnectionsControlViewModel ConnectionsControlViewModel
        {
            get { return connectionsControlViewModel; }
            set
            {
                connectionsControlViewModel = value;
                NotifyOfPropertyChange(() => ConnectionsControlViewModel);
            }
        }

        public TeamsConnectionsControlViewModel TeamsConnectionsControlViewModel
        {
            get { return teamsConnectionsControlViewModel; }
            set
            {
                teamsConnectionsControlViewModel = value;
                NotifyOfPropertyChange(() => TeamsConnectionsControlViewModel);
            }
        }

        public override bool IsMigrationInProgress
        {
            get { return isMigrationInProgress; }
            set
            {
                isMigrationInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
            }
        }

        public Visibility TeamsSPResourceExplorerViewModelVisibility
        {
            get { return teamsSPResourceExplorerViewModelVisibility; }
            set
            {
                teamsSPResourceExplorerViewModelVisibility = value;
                NotifyOfPropertyChange(() => TeamsSPResourceExplorerViewModelVisibility);
            }
        }

        public Visibility ConnectionsControlViewModelVisibility
        {
            get { return connectionsControlViewModelVisibility; }
            set
            {
                connectionsControlViewModelVisibility = value;
                NotifyOfPropertyChange(() => ConnectionsControlViewModelVisibility);
            }
        }

        public Visibility TeamsConnectionControlVisibility
        {
            get { return teamsControlVisibility; }
            set
            {
                teamsControlVisibility = value;
                NotifyOfPropertyChange(() => TeamsConnectionControlVisibility);
            }
        }

        public TeamsSPResourceExplorerViewModel TeamsSPResourceExplorerViewModel
        {
            get { return teamsSPResourceExplorerViewModel; }
            set
            {
                teamsSPResourceExplorerViewModel = value;
                NotifyOfPropertyChange(() => TeamsSPResourceExplorerViewModel);
            }
        }

        public ListLibraryConfigurationViewModel ListLibraryConfigurationViewModel
        {
            get { return inventorySummaryViewModel; }
            set
            {
                inventorySummaryViewModel = value;
                NotifyOfPropertyChange(() => ListLibraryConfigurationViewModel);
            }
        }

        public Visibility UsersConfigurationVisibility
        {
            get { return usersConfigurationVisibility; }
            set
            {
                usersConfigurationVisibility = value;
                NotifyOfPropertyChange(() => UsersConfigurationVisibility);
            }
        }

        public int CurrentScreenNumber
        {
            get
            {
                return currentScreenNumber;
            }
            set
            {
                currentScreenNumber = value;
                NotifyOfPropertyChange(() => CurrentScreenNumber);
            }
        }

        public UsersConfigurationViewModel UsersConfigurationViewModel
        {
            get { return usersConfigurationViewModel; }
            set
            {
                usersConfigurationViewModel = value;
                NotifyOfPropertyChange(() => UsersConfigurationViewModel);
            }
        }

        public Visibility UsersConfigurationViewModelVisibility
        {
            get { return usersConfigurationViewModelVisibility; }
            set
            {
                usersConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => UsersConfigurationViewModelVisibility);
            }
        }

        public Visibility ListLibraryConfigViewModelVisibility
        {
            get { return lisLibraryConfigViewModelVisibility; }
            set
            {
                lisLibraryConfigViewModelVisibility = value;
                NotifyOfPropertyChange(() => ListLibraryConfigViewModelVisibility);
            }
        }

        public MappingsViewModel MappingsViewModel
        {
            get { return mappingsViewModel; }
            set
            {
                mappingsViewModel = value;
                NotifyOfPropertyChange(() => MappingsViewModel);
            }
        }

        public Visibility MappingsViewModelVisibility
        {
            get { return mappingsViewModelVisibility; }
            set
            {
                mappingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => MappingsViewModelVisibility);
            }
        }

        public GlobalSettingsViewModel GobalSettingsViewModel
        {
            get { return gobalSettingsViewModel; }
            set
            {
                gobalSettingsViewModel = value;
                NotifyOfPropertyChange(() => GobalSettingsViewModel);
            }
        }

        public SPToTeamsReviewViewModel ReviewScreenViewModel
        {
            get { return reviewScreenViewModel; }
            set
            {
                reviewScreenViewModel = value;
                NotifyOfPropertyChange(() => ReviewScreenViewModel);
            }
        }

        public Visibility GobalSettingsViewModelVisibility
        {
            get { return gobalSettingsViewModelVisibility; }
            set
            {
                gobalSettingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => GobalSettingsViewModelVisibility);
            }
        }

        public TeamExplorerViewModel TeamExplorerViewModel
        {
            get { return teamExplorerViewModel; }
            set
            {
                teamExplorerViewModel = value;
                NotifyOfPropertyChange(() => TeamExplorerViewModel);
            }
        }



        public Visibility TeamExplorerViewModelVisibility
        {
            get { return teamExplorerViewModelVisibility; }
            set
            {
                teamExplorerViewModelVisibility = value;
                NotifyOfPropertyChange(() => TeamExplorerViewModelVisibility);
            }
        }

        /// <summary>
        /// Set in the constructor to the same dialog manager that is passed to the base class.
        /// </summary>
        public MetroDialogManager.IMetroDialogManager _dialogManager { get; set; }

        public Visibility ReviewScreenViewModelVisibility
        {
            get { return reviewScreenViewModelVisibility; }
            set
            {
                reviewScreenViewModelVisibility = value;
                NotifyOfPropertyChange(() => ReviewScreenViewModelVisibility);
            }
        }

        public override string DisplayName
        {
            get
            {
                // Each side falls back to a constant until a connection is chosen, so before any
                // selection the title is the two constants joined by " - ".
                string sourceName = ConnectionsControlViewModel?.SelectedConnection?.SiteName ?? Constant.Source;
                string destinationName = TeamsConnectionsControlViewModel?.SelectedTeamConnection?.TenantName ?? Constant.Target;
                var name = sourceName + " - " + destinationName;
                // Reading the title also updates TabToolTip. The tooltip therefore changes only
                // when something reads DisplayName, which happens when NavigateToScreen raises its
                // change on the SourceItems and TeamExplorer steps.
                TabToolTip = name;
                return name;
            }
        }

        public string BusyMsg
        {
            get
            {
                return busyMsg;
            }
            set
            {
                busyMsg = value;
                NotifyOfPropertyChange(() => BusyMsg);
            }
        }
        #endregion Properties

        public SPToTeamsMigrationViewModel(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator,
      MetroDialogManager.IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager, IResourceExplorerBase resourceExplorerBase)
          : base(scope, connectionManager, metroDialogManager, migrationHistoryManager, eventAggregator)
        {
            // The resource explorer helper gets this screen's MigrationConfig and factory, so the
            // children it loads use the same connections as the wizard.
            ResourceExplorerBase = resourceExplorerBase;
            ResourceExplorerBase.MigrationConfig = MigrationConfig;
            ResourceExplorerBase.MigrationBaseFactory = MigrationBaseFactory;
            // The module is set, and copied into MigrationConfig, before WizardInfoViewModel is
            // built, because that constructor receives MigrationModule and MigrationConfig as they
            // stand at that moment.
            MigrationModule = MigrationModule.GraphTeams;
            MigrationConfig.MigrationModule = MigrationModule;
            _dialogManager = metroDialogManager;
            // The Handle methods below start receiving messages from here on. The navigation, busy
            // and reset handlers ignore any message whose ViewModelId differs, so several open
            // wizard tabs do not drive each other.
            EventAggregator.Subscribe(this);
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig);
            // Opens the first step at once. NavigateToScreen is async void, so the constructor
            // does not wait for it. The SourceConnection branch does not read
            // _spToTeamAdditionalInfo, which is created on the next line.
            NavigateToScreen(TeamScreen.SourceConnection);
            _spToTeamAdditionalInfo = new SPToTeamAdditionalInfo();
        }




        /// <summary>
        /// StepNumber runs from 1 to 9 in list order, and TeamScreenName holds the enum member's
        /// name. ActivateScreen matches steps by that name and indexes the list with StepNumber - 2
        /// to reach the previous step, so the order and the numbering must stay aligned.
        /// StartMigration has no step of its own. IsLastRecord marks the review step.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep{ Title="Connect Source",Description="Connect to your source tenant/site",StepNumber=1, TeamScreenName=TeamScreen.SourceConnection.ToString() },
                new WizardStep{ Title="Source Contents",Description="Select your site to migrate",StepNumber=2, TeamScreenName=TeamScreen.SourceItems.ToString(), },
                new WizardStep{ Title="Connect Target",Description="Conect to your target tenant",StepNumber=3, TeamScreenName=TeamScreen.DestinationConnection.ToString(), },
                new WizardStep{ Title="Migrate as Teams",Description="Plan how to migrate your site",StepNumber=4, TeamScreenName=TeamScreen.TeamExplorer.ToString(), },
                new WizardStep{ Title="Library Configurations",Description="Plan how to migrate list/libraries",StepNumber=5, TeamScreenName=TeamScreen.ListLibrayConfiguration.ToString(), },
                new WizardStep{ Title="Users Configuration",Description="Plan how to migrate users",StepNumber=6, TeamScreenName=TeamScreen.UserConfiguration.ToString(), },
                new WizardStep{ Title="Mappings",Description="Plan your user/permission level mappings",StepNumber=7, TeamScreenName=TeamScreen.Mappings.ToString(), },
                new WizardStep{ Title="Global Settings",Description="Plan your global settings",StepNumber=8,TeamScreenName=TeamScreen.GlobalSettings.ToString(),},
                new WizardStep{ Title="Review & Start Migration",Description="Review & start your migration",StepNumber=9, IsLastRecord=true, TeamScreenName=TeamScreen.ReviewScreen.ToString() },
             };
        }

        /// <summary>
        /// async void entry point for every step change, so callers cannot await it and its
        /// failures are handled by its own catch. Each case builds its child view model only while
        /// the field is null and reuses it afterwards, so moving back and forth keeps earlier
        /// choices until ResetScreen nulls them. Cases that cannot proceed return early after
        /// NavigateToNextScreen(isPrevious: true) has started the previous screen.
        /// </summary>
        private async void NavigateToScreen(TeamScreen screenName)
        {
            try
            {
                IsBusy = true;
                // ActivateScreen must run before CurrentScreenNumber changes, because it compares
                // the old number with the target to decide whether the move is backward or
                // forward.
                ActivateScreen(screenName);
                CurrentScreenNumber = (int)screenName;
                switch (screenName)
                {
                    case TeamScreen.SourceConnection:
                        {
                            // Connections are loaded only on the first visit. Later visits just
                            // clear the search box, so a selection made earlier stays in place.
                            if (ConnectionsControlViewModel == null)
                            {
                                ConnectionsControlViewModel = new ConnectionsControlViewModel(ConnectionsManager, EventAggregator, MigrationBaseFactory, viewModelId: ViewModelId, screenPosition: (int)TeamScreen.SourceItems);
                                ConnectionsControlViewModel.LoadConnections();
                            }
                            ConnectionsControlViewModel?.ClearSearchText();
                            ConnectionsControlViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.SourceItems:
                        {
                            // If the source connection's browser cookies have expired, the wizard
                            // returns to the connection step instead of loading site contents.
                            if (await IsBrowserAuthCookiesExpired(ConnectionsControlViewModel.SelectedConnection, MigrationConfig))
                            {
                                NavigateToNextScreen(isPrevious:true);
                                return;
                            }
                            NotifyOfPropertyChange(() => DisplayName);
                            // The explorer stays tied to the connection that was selected when it
                            // was built. ResetScreen(SourceConnection) nulls it, so picking
                            // another connection produces a fresh explorer.
                            if (ConnectionsControlViewModel.SelectedConnection != null && TeamsSPResourceExplorerViewModel == null)
                            {
                                // The chosen source connection is stored on the factory's
                                // MigrationConfig before the explorer is created. The
                                // child-loading lambda reads it from there each time a node is
                                // expanded.
                                MigrationBaseFactory.MigrationConfig.SourceConnection = ConnectionsControlViewModel.SelectedConnection;
                                TeamsSPResourceExplorerViewModel = new TeamsSPResourceExplorerViewModel(MigrationBaseFactory,
                                    async (input) => await ResourceExplorerBase.LoadChildren(input, MigrationBaseFactory.MigrationConfig.SourceConnection, true),
                                   EventAggregator, MigrationBaseFactory.MigrationConfig.SourceConnection, ViewModelId, screenPosition: (int)TeamScreen.DestinationConnection);
                                // Only the root resources are loaded now; deeper levels come
                                // through the lambda when nodes are expanded.
                                await TeamsSPResourceExplorerViewModel.LoadRootResources();
                            }
                            TeamsSPResourceExplorerViewModel?.ClearSearchText();
                            TeamsSPResourceExplorerViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.DestinationConnection:
                        {
                            if (TeamsConnectionsControlViewModel == null)
                            {
                                // Target connections are built and loaded once. The Right explorer
                                // position and the TeamExplorer screen number tell the control
                                // where it sits and which step follows it.
                                TeamsConnectionsControlViewModel = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory,
                                  MigrationConfig, ExplorerPosition.Right, ViewModelId,
                                  (int)TeamScreen.TeamExplorer, DialogManager);
                                TeamsConnectionsControlViewModel.LoadConnections();
                            }
                            TeamsConnectionsControlViewModel.ClearSearchText();
                            TeamsConnectionControlVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.TeamExplorer:
                        {                            
                            NotifyOfPropertyChange(() => DisplayName);
                            // Checks the target connection's cookies before any team work. If they
                            // have expired, the wizard goes back to the destination connection
                            // step.
                            if (await IsBrowserAuthCookiesExpired(TeamsConnectionsControlViewModel.SelectedTeamConnection, MigrationConfig))
                            {
                                NavigateToNextScreen(isPrevious: true);
                                return;
                            }
                            if (TeamExplorerViewModel == null)
                            {
                                // Building the team explorer depends on the licence check; without
                                // a licence the user is returned to the destination connection
                                // step. StartGraphApiOAuthRequest fills
                                // MigrationConfig.DestinationConnection from the selected team
                                // connection before teams are fetched. The selected source
                                // resource is handed to the team explorer as well.
                                if (await CheckTeamsHasLicense(TeamsConnectionsControlViewModel.SelectedTeamConnection))
                                {
                                    IsBusy = true;
                                    StartGraphApiOAuthRequest();
                                    TeamExplorerViewModel = new TeamExplorerViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                                        TeamsConnectionsControlViewModel.SelectedTeamConnection, screenPosition: (int)TeamScreen.ListLibrayConfiguration,TeamsSPResourceExplorerViewModel.SelectedResource.Resource);
                                    await TeamExplorerViewModel.FetchTeamsAsync();
                                }
                                else
                                {
                                    NavigateToNextScreen(isPrevious:true);
                                    return;
                                }
                            }
                            TeamExplorerViewModel?.ClearSearchText();
                            TeamExplorerViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.ListLibrayConfiguration:
                        {
                            // Covers an existing team whose content goes into an existing channel
                            // rather than a new one. When the selected channel node has no URL,
                            // the channel is fetched by id and its URL becomes the destination. A
                            // fetched channel with an empty URL shows an error and sends the user
                            // back. A failed fetch returns null, and the step carries on.
                            if (TeamExplorerViewModel.MigrateToExistingTeamsViewModel != null
                                && !TeamExplorerViewModel.MigrateToExistingTeamsViewModel.MigrateAsNewChannel)
                            {
                                Resource channelresource = TeamExplorerViewModel.MigrateToExistingTeamsViewModel.TeamsResourceExplorer.SelectedResource.Resource;
                                if (string.IsNullOrEmpty(channelresource.Url))
                                {
                                    var channel = await FillSelectedChannelUrl(channelresource.ID);
                                    if (channel != null)
                                    {
                                        _spToTeamAdditionalInfo.DestinationUrl = channel.Url;                                        
                                        if (string.IsNullOrEmpty(channel.Url))
                                        {
                                            ShowExceptionDetails(null, "Unable to fetch selected channel url");
                                            NavigateToNextScreen(isPrevious: true);
                                            return;                                                 
                                        }
                                    }
                                }
                            }
                            // On the first visit, the destination connection for the chosen team's
                            // site is resolved first, because the configuration and the later
                            // Mappings step rely on MigrationConfig.DestinationConnection. For a
                            // new team, its channels are fetched before Initialize runs.
                            if (ListLibraryConfigurationViewModel == null)
                            {
                                await FillDestinationConnection();
                                ListLibraryConfigurationViewModel = new ListLibraryConfigurationViewModel(EventAggregator,
                                    MigrationBaseFactory, ViewModelId, TeamExplorerViewModel.IsNewTeamCreated,
                                    nextScreenNumber: 6);
                                ListLibraryConfigurationViewModel.NewOrExistingChannelName = GetChannelName();
                                if (TeamExplorerViewModel.IsNewTeamCreated)
                                    await ListLibraryConfigurationViewModel.FetchTeamChannelsAsync(TeamExplorerViewModel.SelectedTeam.Resource.ID);
                                await ListLibraryConfigurationViewModel.Initialize(TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl,
                                    GetChannelName());
                                // General settings are created and prepared from the source site
                                // URL. The review and scheduling steps later read their
                                // ListCopyOptions.
                                ListLibraryConfigurationViewModel.GeneralSettingsViewModel = new GeneralSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId);
                                await ListLibraryConfigurationViewModel.GeneralSettingsViewModel.PrepareGeneralSettings(TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl);
                            }
                            ListLibraryConfigurationViewModel?.ClearSearchText();
                            ListLibraryConfigViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.UserConfiguration:
                        {
                            if (UsersConfigurationViewModel == null)
                            {
                                // Users are read from the source site selected on step two. They
                                // are loaded once and kept until an earlier screen is reset.
                                UsersConfigurationViewModel = new UsersConfigurationViewModel(EventAggregator, MigrationBaseFactory,
                                 TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl, ViewModelId, screenPosition: (int)TeamScreen.Mappings);
                                await UsersConfigurationViewModel.GetUsersAsync();
                            }
                            UsersConfigurationViewModel?.ClearSearchText();
                            UsersConfigurationViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.Mappings:
                        {
                            if (MappingsViewModel == null)
                            {
                                // Built once, with one content factory for the source site and one
                                // for the destination site resolved on the library step.
                                MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                      SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, TeamsSPResourceExplorerViewModel.SiteUrl, MigrationBaseFactory),
                                      SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                      MigrationBaseFactory, 0, nextScreenNumber: (int)TeamScreen.GlobalSettings);
                            }
                            // Saved mappings and content are reloaded on every visit. Both
                            // user/group searches are reset to empty strings and the empty user or
                            // group entry is set again, so returning here shows the full lists.
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                            MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                            MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                            MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                            MappingsViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.GlobalSettings:
                        {
                            if (GobalSettingsViewModel == null)
                            {
                                // The schedule and global options come from this view model.
                                // Whether an Azure connection exists is passed in when it is first
                                // built.
                                GobalSettingsViewModel = new GlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                                     nextScreenNumber: (int)TeamScreen.ReviewScreen, hasAzureConnection: HasAzureConection);
                            }
                            GobalSettingsViewModelVisibility = Visibility.Visible;
                        }
                        break;
                    case TeamScreen.ReviewScreen:
                        // Unlike the other steps, the review model is rebuilt on every visit so it
                        // reflects the latest choices. The library and list collections are copied
                        // into new lists, which gives the review its own snapshot.
                        ReviewScreenViewModel = new SPToTeamsReviewViewModel(EventAggregator, ViewModelId,
                        screenPosition: (int)TeamScreen.StartMigration, GobalSettingsViewModel,
                        ListLibraryConfigurationViewModel.GeneralSettingsViewModel, 
                        TeamExplorerViewModel.IsNewTeamCreated, ListLibraryConfigurationViewModel)
                        {
                            ChannelName = GetChannelName(),
                            LibraryAcionMsgs = new List<TeamLibraryItem>(ListLibraryConfigurationViewModel.LibraryItems),
                            ListAcionMsgs = new List<TeamLibraryItem>(ListLibraryConfigurationViewModel.ListItems),
                            ReviewHeader = PrepareReviewHeader()
                        };
                        // The channel name and review header are stored in the shared info object
                        // so they travel with every scheduled item.
                        _spToTeamAdditionalInfo.ChannelName = ReviewScreenViewModel.ChannelName;
                        _spToTeamAdditionalInfo.ReviewHeader = ReviewScreenViewModel.ReviewHeader;
                        ReviewScreenViewModel.PrepareGeneralSettings();
                        ReviewScreenViewModelVisibility = Visibility.Visible;
                        break;
                    case TeamScreen.StartMigration:
                        // Both connections are checked again right before scheduling. An expired
                        // source sends the wizard back to step one, and an expired target sends it
                        // to the destination connection step. In each case the later view models
                        // and wizard markers are reset.
                        if (await IsBrowserAuthCookiesExpired(ConnectionsControlViewModel.SelectedConnection, MigrationConfig))
                        {
                            // CurrentScreenNumber is set before ClearWizardSteps because that
                            // method skips steps relative to the current number.
                            CurrentScreenNumber = (int)TeamScreen.SourceConnection;
                            ResetScreen(TeamScreen.SourceConnection);
                            ClearWizardSteps(TeamScreen.SourceConnection);
                            NavigateToScreen(TeamScreen.SourceConnection);
                            return;
                        }
                        if (await IsBrowserAuthCookiesExpired(teamsConnectionsControlViewModel.SelectedTeamConnection, MigrationConfig))
                        {
                            CurrentScreenNumber = (int)TeamScreen.DestinationConnection;
                            ResetScreen(TeamScreen.DestinationConnection);
                            ClearWizardSteps(TeamScreen.DestinationConnection);
                            NavigateToScreen(TeamScreen.DestinationConnection);
                            return;
                        }
                        // Scheduling runs only when the disk-space check returns true; otherwise
                        // the wizard returns to the review step.
                        if (await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            await StartTeamMigratinAsync();
                        }
                        else
                        {
                            NavigateToNextScreen(isPrevious:true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the wizard steps back. The number is set one below the
                // failed screen, and SwitchToPreviousView resets later state and reopens the
                // screen before it. For example, a failure on the step numbered 6 leaves the
                // wizard on 5.
                MigrationConfig.Logger.LogException(ex);
                CurrentScreenNumber = (int)screenName - 1;
                SwitchToPreviousView(ex, screenName);
            }
            finally
            {
                // Runs on early returns as well. A navigation started from inside this call sets
                // the flag again for its own work.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the review title for two of the team modes. For a new channel in an existing team
        /// it uses the source site name and the team name. For the whole site as a new team, a site
        /// "Sales" and team name "Sales Team" give "Migrate Site 'Sales' as Team 'Sales Team' to
        /// destination". For an existing team migrated into an existing channel it returns null.
        /// </summary>
        private string PrepareReviewHeader()
        {
            if (TeamExplorerViewModel.MigrateToExistingTeamsViewModel != null && TeamExplorerViewModel.MigrateToExistingTeamsViewModel.MigrateAsNewChannel)
                return "Migrate Site ‘" + TeamExplorerViewModel.MigrateToExistingTeamsViewModel.MigrationConfig.SourceConnection.SiteName + "’ as new channel into the team ‘" + TeamExplorerViewModel.SelectedTeam.Resource.Name + "’";
            else if (TeamExplorerViewModel.IsNewTeamCreated)
                return "Migrate Site '" + TeamsSPResourceExplorerViewModel.SelectedResource.Resource.Name + "' as Team '" + TeamExplorerViewModel.TeamName + "' to destination";
            else
                return null;
        }

        /// <summary>
        /// Picks the destination channel name. A new team always targets "General". An existing
        /// team uses the typed new channel name, or, when migrating into an existing channel, the
        /// name of the root node above the channel selected in the team resource explorer. On the
        /// existing-team path, MigrateToExistingTeamsViewModel must be set.
        /// </summary>
        private string GetChannelName()
        {
            return TeamExplorerViewModel.IsNewTeamCreated ? "General" :
                TeamExplorerViewModel.MigrateToExistingTeamsViewModel.MigrateAsNewChannel ?
                TeamExplorerViewModel.MigrateToExistingTeamsViewModel.NewChannelName
                : GetRootResourceName();
        }

        /// <summary>
        /// Walks up from the selected node to its root in the team resource tree and returns that
        /// root's name, or an empty string when no root is found.
        /// </summary>
        private string GetRootResourceName()
        {
            Cyrenex.SPMigrator.WPF.App.Controls.ResourceNode channelResource = TeamExplorerViewModel.MigrateToExistingTeamsViewModel.TeamsResourceExplorer
                .GetRootResource(TeamExplorerViewModel.MigrateToExistingTeamsViewModel.TeamsResourceExplorer.SelectedResource);
            return channelResource != null ? channelResource.Resource.Name : string.Empty;
        }

        /// <summary>
        /// Asks the Teams data provider for the SharePoint site URL behind the selected team, then
        /// replaces MigrationConfig.DestinationConnection with a connection built for that URL.
        /// FillAndGetConnection still reads the old DestinationConnection's credentials and
        /// Microsoft connections while building the new one, so StartGraphApiOAuthRequest must have
        /// run first.
        /// </summary>
        private async Task FillDestinationConnection()
        {
            string siteUrl = string.Empty;
            using (var dataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
            {
                siteUrl = await dataProvider.GetSiteUrl(TeamsConnectionsControlViewModel.SelectedTeamConnection, TeamExplorerViewModel.SelectedTeam.Resource.ID);
            }
            MigrationConfig.DestinationConnection = await FillAndGetConnection(siteUrl);
        }

        /// <summary>
        /// Recovery path used by NavigateToScreen's catch. It discards view models later than the
        /// failed screen, hides every panel and opens the screen one below. It then publishes the
        /// exception for display under MigrationConfig.Id.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, TeamScreen teamScreen)
        {
            ResetScreen(teamScreen);
            CollapseAllControls();
            NavigateToScreen(teamScreen - 1);
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
            {
                ViewModelId = MigrationConfig.Id,
                Exception = ex,
                ExceptionMsg = SKHelper.GetExceptionMessage(ex),
            });
        }

        private void ActivateScreen(TeamScreen screenName)
        {
            // Backward move: only the active marker moves, and the line into the active step turns
            // white. Completion and enabled flags are left as they were.
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    step.IsActive = step.TeamScreenName == screenName.ToString();
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }
            }
            else
            {
                // Forward move, or a revisit of the current step. The target step is also enabled;
                // steps already enabled stay enabled.
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    step.IsActive = step.TeamScreenName.ToString() == screenName.ToString();
                    if (!step.IsEnabled)
                    {
                        step.IsEnabled = step.TeamScreenName.ToString() == screenName.ToString();
                    }
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        // StepNumber - 2 is the zero-based index of the step before the active
                        // one. Going forward to step 4 therefore whitens the line of index 2,
                        // which is step 3, and marks that step completed.
                        var wizardStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        wizardStep.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        wizardStep.IsCompleted = true;//Enable previous step point to completed
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the destination connection from the selected team connection. With no stored
        /// password, that connection becomes the only Microsoft connection of a fresh
        /// DestinationConnection. With a password, Basic credentials are put on the existing
        /// DestinationConnection instead, and FillAndGetConnection later reads them to choose
        /// UserNamePassword authentication. Exceptions are logged and not rethrown.
        /// </summary>
        public void StartGraphApiOAuthRequest()
        {
            try
            {
                if (TeamsConnectionsControlViewModel.SelectedTeamConnection != null)
                {
                    if (string.IsNullOrEmpty(TeamsConnectionsControlViewModel.SelectedTeamConnection.Password))
                    {
                        MigrationConfig.DestinationConnection = new Connection
                        {
                            MicrosoftConnections = new List<SPMigrator.Helper.Common.MicrosoftConnection>
                            {
                                TeamsConnectionsControlViewModel.SelectedTeamConnection
                            }
                        };
                    }
                    else
                    {
                        MigrationConfig.DestinationConnection.Credentials = new Basic
                        {
                            UserName = TeamsConnectionsControlViewModel.SelectedTeamConnection.DisplayableId,
                            DecryptedPassword = TeamsConnectionsControlViewModel.SelectedTeamConnection.Password
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Wraps scheduling with the busy flag. ScheduleTeamContentsAsync catches, logs and
        /// publishes its own errors.
        /// </summary>
        public async Task StartTeamMigratinAsync()
        {
            try
            {
                IsBusy = true;
                await ScheduleTeamContentsAsync();


            }
            catch (System.Exception)
            {


            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Creates a channel in the selected team, passing the typed new channel name for both text
        /// arguments. On failure it logs and returns null, and PrepareExistingTeamItems then leaves
        /// the library items and destination URL unchanged.
        /// </summary>
        private async Task<SKChannel> CreateChannel()
        {
            try
            {
                using (var teamsMigrator = MigrationBaseFactory.GetInstance<ISKSharepointToTeamsImporter>())
                {
                    return await teamsMigrator.CreateChannel(TeamsConnectionsControlViewModel.SelectedTeamConnection, TeamExplorerViewModel.MigrateToExistingTeamsViewModel.NewChannelName,
                        TeamExplorerViewModel.MigrateToExistingTeamsViewModel.NewChannelName, TeamExplorerViewModel.SelectedTeam.Resource.ID);
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
                return null;
            }
        }

        private async Task ScheduleTeamContentsAsync()
        {
            // isScheduled becomes false only in the catch. The finally block relies on it to
            // decide whether to announce success, show the info popup and close the tab. masterJob
            // stays null until every item has been saved.
            var isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;
                MigrationConfig.Logger.LogInfoMessage("Started: ScheduleTeamContentsAsync");
                // The team id goes into both the field and the shared info: the channel lookup
                // uses the field, and the serialized items carry the shared info.
                _spToTeamAdditionalInfo.TeamId = _teamId = TeamExplorerViewModel.SelectedTeam.Resource.ID;
                // The turbo flag from global settings is copied from right to left into the list
                // copy options, MigrationConfig and this screen, so every serialized config
                // carries the same value.
                IsTurboMode = MigrationConfig.IsTurbo = ListLibraryConfigurationViewModel.GeneralSettingsViewModel.ListCopyOptions.IsTurboEnabled = GobalSettingsViewModel.IsTurboEnabled;
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl, MigrationConfig.DestinationConnection.SiteName);
                // This template is what each library item's serialized MigrationConfig holds.
                // ScheduleLists replaces it later, after those items are saved.
                MigrationConfig.Template = new SKMigrationTemplate(GobalSettingsViewModel.SilentModeActionBehaviour, ListLibraryConfigurationViewModel.GeneralSettingsViewModel.ListCopyOptions);

                // Mappings and the root site URL must be on MigrationConfig before any item
                // serializes it.
                FillMappings();
                await SetRootSiteUrl();
                _spToTeamAdditionalInfo.IsNewTeam = TeamExplorerViewModel.IsNewTeamCreated;
                // A new team fills channel URLs for library items from the team's channels. An
                // existing team either creates a new channel or resolves the selected channel's
                // URL into the shared info.
                if (TeamExplorerViewModel.IsNewTeamCreated)
                {
                    await FillChanneltoLibraryAsync();
                }
                else
                {
                    await PrepareExistingTeamItems();
                }
                using (var groupMigrator = MigrationBaseFactory.GetInstance<ISKTenantGroupMigrator>())
                {
                    // Users chosen on the users step are added to the team before any job is
                    // saved. A failure here ends scheduling through the catch, and nothing is
                    // saved.
                    await groupMigrator.MigrateUsers(TeamsConnectionsControlViewModel.SelectedTeamConnection, _teamId, UsersConfigurationViewModel.TeamUserItems.ToList());
                }
                // The source web is fetched once. Its name and id are reused in every item's
                // CurrentSourceWeb.
                Resource currentWebDetails = await GetCurrentWeb(MigrationBaseFactory.MigrationConfig.SourceConnection, TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl);
                Dictionary<int, string> jobs = new Dictionary<int, string>();
                SetScheduleTimeForMiration();
                // Items migrated as grouped files are skipped here. Each remaining library item
                // becomes its own scheduled item, run by the master job.
                foreach (TeamLibraryItem item in ListLibraryConfigurationViewModel.LibraryItems.Where(s => s.SPObjectMigrateAs != SPObjectMigrateAs.GroupedFiles))
                {
                    // A site URL without a trailing slash gets one appended; a URL that already
                    // ends with one is used as is.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(
                        item.SKListBase.SiteUrl.EndsWith("/") ? item.SKListBase.SiteUrl : item.SKListBase.SiteUrl + "/",
                        currentWebDetails.Name,
                        currentWebDetails.ID);
                    // PrepareScheduleItem serializes MigrationConfig at this point, so this item's
                    // CurrentSourceWeb must already be set.
                    ScheduledItem scheduledItem = PrepareScheduleItem(item);
                    scheduledItem.IsRunByMasterJob = true;
                    // Replaces the name PrepareScheduleItem built, dropping its date suffix.
                    scheduledItem.Name = GetTeamName() + " : " + item.SKListBase.Title;
                    // One-time job, either because the migration is not scheduled or because no
                    // interval was chosen. The run time is the chosen date only when the migration
                    // is scheduled and that date is more than a minute ahead; otherwise it is two
                    // minutes from now. For example, a date 30 seconds ahead falls inside the
                    // one-minute window, so the job runs two minutes from now. Start, end and
                    // creation dates all take the same value.
                    if (!GobalSettingsViewModel.IsScheduledMigration
                        || GobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval == ScheduleInterval.None)
                    {
                        scheduledItem.ScheduleInterval = ScheduleInterval.None;
                        DateTime scheduledDate = GobalSettingsViewModel.IsScheduledMigration
                           && GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0
                           ? GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2);
                        scheduledItem.ScheduledDate = scheduledDate; scheduledItem.CreatedOn = scheduledDate;
                        scheduledItem.StartsFrom = scheduledDate; scheduledItem.EndsOn = scheduledDate;
                    }
                    else
                    {
                        // Recurring job: takes the configured date, which
                        // SetScheduleTimeForMiration may already have moved up to now.
                        scheduledItem.ScheduledDate = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate;
                    }
                    // The Id read after saving keys the jobs dictionary. A repeated id would make
                    // Add throw, and the catch would then report the whole schedule as failed.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                    jobs.Add(scheduledItem.Id, scheduledItem.Name);
                }
                // ScheduleLists returns 0 when there are no lists to move, and that 0 is left out
                // of the master job. The list entry is stored with an empty name.
                int listJobsId = await ScheduleLists(currentWebDetails);
                if (listJobsId != 0) jobs.Add(listJobsId, "");
                // The master job lists every saved item id and their count. It uses the same
                // one-minute rule for its date. Its TemplateInfo holds the template as
                // ScheduleLists left it.
                masterJob = new ScheduleMasterItem()
                {
                    Name = GetScheduleName(),
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    SourceConnectionUrl = ConnectionsControlViewModel.SelectedConnection.SiteUrl,
                    DestConnectionUrl = TeamsConnectionsControlViewModel.SelectedTeamConnection.TenantName,
                    TemplateInfo = JsonConvert.SerializeObject(MigrationConfig.Template),
                    ScheduledItemsIds = new List<int>(jobs.Select(s => s.Key)),
                    ScheduledJobsCount = jobs.Count,
                    ParentId = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                    ParentName = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent != null
                  ? GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty,
                    ScheduleConfig = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                    ScheduledDate = GobalSettingsViewModel.IsScheduledMigration
                           && GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0
                           ? GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2),
                    EndsOn = GobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                    StartsFrom = GobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                    MigrationStatus = ScheduledMigrationStatus.Scheduled,
                    ScheduleInterval = GobalSettingsViewModel.IsScheduledMigration ? GobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.None
                };
                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
                MigrationConfig.Logger.LogInfoMessage("Completed: ScheduleTeamContentsAsync");
            }
            catch (Exception ex)
            {
                // Logs the error and publishes it for display. Items already saved before the
                // failure are kept, and no master job is saved.
                isScheduled = false;
                MigrationConfig.Logger.LogException(ex);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = ex,
                    ExceptionMsg = SKHelper.GetExceptionMessage(ex),
                });
            }
            finally
            {
                IsBusy = false;
                // Only a successful run refreshes the scheduled-migrations list, shows the
                // scheduled message and asks for this Teams tab to be closed, passing the master
                // job along.
                if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage() { CanUpdateTeams = true });
                if (isScheduled)
                {
                    ScheduleInfoDialogViewModel messageDialog = new ScheduleInfoDialogViewModel(Constant.Info, SKConstant.MigrationScheduledMessage);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                }
                if (isScheduled) EventAggregator.PublishOnUIThread(new Messages.CloseTeamsTabMessage()
                {
                    MigrationModule = MigrationModule,
                    ViewModelId = ViewModelId,
                    ScheduleMasterItem = masterJob
                });
            }
        }

        /// <summary>
        /// Uses the user's schedule name when the migration is scheduled and a name was typed.
        /// Otherwise it builds "site :: tenant"; for example, site Sales and tenant T give "Sales
        /// :: T".
        /// </summary>
        private string GetScheduleName()
        {
            if (GobalSettingsViewModel.IsScheduledMigration
                && !string.IsNullOrEmpty(GobalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleName))
            {
                return GobalSettingsViewModel.ScheduleJobConfiguration?.ScheduleName;
            }
            else
                return ConnectionsControlViewModel.SelectedConnection.SiteName + " :: " + TeamsConnectionsControlViewModel.SelectedTeamConnection.TenantName;
        }

        private void FillMappings()
        {
            // A null mapping collection becomes an empty list, so the serialized config always
            // carries both lists.
            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
            MigrationConfig.PermisssionLevelMappings = MappingsViewModel.TeamsPermissionLevelMappingsViewModel.PermissionLevelMappings ?? new List<SKPermission>();
        }

        /// <summary>
        /// Snapshots the current MigrationConfig, the library item and the shared info as JSON. The
        /// schedule fields come straight from the global schedule configuration, and
        /// ScheduleTeamContentsAsync overrides the name and, for one-time jobs, the dates
        /// afterwards.
        /// </summary>
        private ScheduledItem PrepareScheduleItem(TeamLibraryItem item)
        {
            ScheduledItem scheduledItem = new ScheduledItem()
            {
                Name = GetTeamName() + " : " + item.SKListBase.Title + " " + DateTime.Now.Date.ToShortDateString(),
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.Library,
                MigrationModule = MigrationModule.GraphTeams,
                MigrationStatus = ScheduledMigrationStatus.Scheduled,
                SelectedSourceItems = JsonConvert.SerializeObject(item),
                AditionalInfo = JsonConvert.SerializeObject(_spToTeamAdditionalInfo),
                ParentId = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                ParentName = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent != null
                  ? GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty,
                ScheduleInterval = GobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = GobalSettingsViewModel.ScheduleJobConfiguration.StartFrom, EndsOn = GobalSettingsViewModel.ScheduleJobConfiguration.EndsOn
            };
            return scheduledItem;
        }

        private async Task PrepareExistingTeamItems()
        {
            // Does nothing when no existing-team choice was made. With a new channel, the channel
            // is created and the library items point to it. Otherwise the selected channel's URL
            // is used, or, when it is empty, the channel is fetched by id. Each path that finds a
            // channel sets the destination URL in the shared info.
            if (TeamExplorerViewModel.MigrateToExistingTeamsViewModel != null)
            {
                if (TeamExplorerViewModel.MigrateToExistingTeamsViewModel.MigrateAsNewChannel)
                {
                    var channel = await CreateChannel();
                    if (channel != null)
                    {
                        await FillChanneltoLibraryAsync(channel);
                        _spToTeamAdditionalInfo.DestinationUrl = channel.Url;
                    }
                }
                else
                {
                    Resource channelresource = TeamExplorerViewModel.MigrateToExistingTeamsViewModel.TeamsResourceExplorer.SelectedResource.Resource;
                    if (!string.IsNullOrEmpty(channelresource.Url))
                    {
                        _spToTeamAdditionalInfo.DestinationUrl = TeamExplorerViewModel.MigrateToExistingTeamsViewModel.TeamsResourceExplorer.SelectedResource.Resource.Url;
                    }
                    else
                    {
                        var channel = await FillSelectedChannelUrl(channelresource.ID);
                        if (channel != null)
                            _spToTeamAdditionalInfo.DestinationUrl = channel.Url;
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to scheduled migrations whose chosen date has already passed. The date
        /// moves to now, and for a recurring interval a run time of day earlier than now is raised
        /// to now. For example, a daily job set for 08:00 on a date already gone, saved at 14:30,
        /// gets the current moment as its date and 14:30 as its run time.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (GobalSettingsViewModel.IsScheduledMigration)
            {
                if (GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;
                    switch (GobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {
                        case ScheduleInterval.None:
                            break;
                        case ScheduleInterval.Hourly:
                            if (GobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Daily:
                            if (GobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Weekly:
                            if (GobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Monthly:
                            if (GobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        default:
                            break;
                    };
                }
            }
        }

        /// <summary>
        /// Looks up one channel of the selected team by id, using the first Microsoft connection of
        /// the destination connection. Any failure is logged and returns null.
        /// </summary>
        private async Task<SKChannel> FillSelectedChannelUrl(string channelId)
        {
            try
            {
                using (var teamDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    return await teamDataProvider.GetChannelById(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), TeamExplorerViewModel.SelectedTeam.Resource.ID, channelId, isDefaultWeb: true);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// With a channel given, every item migrated as Library points to it. Without one, the
        /// team's channels are fetched into _rawSKChannels, and each Library item's already
        /// selected channel gets its URL from the fetched channel with the same id.
        /// </summary>
        private async Task FillChanneltoLibraryAsync(SKChannel sKChannel = null)
        {
            if (sKChannel != null)
            {
                foreach (TeamLibraryItem item in ListLibraryConfigurationViewModel.LibraryItems.Where(s => s.SPObjectMigrateAs == SPObjectMigrateAs.Library))
                {
                    item.SelectedChannel = sKChannel;
                }
            }
            else
            {
                using (var teamDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    _rawSKChannels = new List<SKChannel>(await teamDataProvider.GetChannels(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(),
                    _teamId, isDefaultWeb: true));
                }
                foreach (TeamLibraryItem item in ListLibraryConfigurationViewModel.LibraryItems.Where(s => s.SPObjectMigrateAs == SPObjectMigrateAs.Library))
                {
                    item.SelectedChannel.Url = _rawSKChannels.Where(s => s.Id == item.SelectedChannel.Id).FirstOrDefault().Url;
                }
            }
        }
        /// <summary>
        /// A new team uses the name typed in the team explorer; an existing team uses the selected
        /// team's resource name.
        /// </summary>
        private string GetTeamName()
        {
            return TeamExplorerViewModel.IsNewTeamCreated ? TeamExplorerViewModel.TeamName : TeamExplorerViewModel.SelectedTeam.Resource.Name;
        }

        /// <summary>
        /// Serializes a single library item with Newtonsoft.Json's default settings.
        /// </summary>
        private string GetSerializeTeamLibraryItem(TeamLibraryItem item)
        {
            return JsonConvert.SerializeObject(item);
        }

        /// <summary>
        /// Builds at most one scheduled item covering every list not migrated as a tab, and returns
        /// its id, or 0 when there are no such lists. It replaces MigrationConfig.Template, so the
        /// library items saved earlier keep the earlier template, while this item and the master
        /// job carry this one.
        /// </summary>
        private async Task<int> ScheduleLists(Resource currentWebDetails)
        {
            List<TeamLibraryItem> lists = ListLibraryConfigurationViewModel.ListItems.Where(s => s.SPListMigrateAs != SPListMigrateAs.Tab).ToList();
            // A missing copy option or silent-mode behaviour is replaced by a new default
            // instance, so the template always has both.
            MigrationConfig.Template = new SKMigrationTemplate
            {
                ListCopyOption = ListLibraryConfigurationViewModel.GeneralSettingsViewModel.ListCopyOptions ?? new ListCopyOption(),
                SilentModeActionBehaviour = GobalSettingsViewModel.SilentModeActionBehaviour ?? new SilentModeActionBehaviour()
            };
            // Per-list choices are attached to the copy options; with no lists this is an empty
            // list.
            MigrationConfig.Template.ListCopyOption.AdditionalListInfos = new List<AdditionalListInfo>(lists.Select(CreateAdditionalListInfo).ToList());
            if (lists.Count > 0)
            {
                // The source web is the selected site, with a trailing slash added when missing,
                // named and identified as the fetched current web.
                MigrationConfig.CurrentSourceWeb = new SKWebInfo(
                       TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl.EndsWith("/") ? TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl : TeamsSPResourceExplorerViewModel.SelectedResource.Resource.SiteUrl + "/",
                       currentWebDetails.Name,
                       currentWebDetails.ID);
                // Same date rule as the library items: the chosen date only when scheduled and
                // more than one minute ahead, otherwise two minutes from now.
                DateTime scheduledDate = GobalSettingsViewModel.IsScheduledMigration
                          && GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0
                          ? GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2);
                ScheduledItem scheduledItem = new ScheduledItem
                {
                    Name = GetTeamName() + " : " + TeamsSPResourceExplorerViewModel.SiteUrl + scheduledDate.Date.ToShortDateString(),
                    ScheduledDate = scheduledDate,
                    CreatedOn = scheduledDate,
                    MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                    SharePointObect = SharePointSiteObject.GraphTeamsExchange,
                    MigrationModule = MigrationModule,
                    MigrationStatus = ScheduledMigrationStatus.Scheduled,
                    ParentId = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                    ParentName = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent != null
                  ? GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty,
                    AditionalInfo = JsonConvert.SerializeObject(_spToTeamAdditionalInfo),
                    SelectedSourceItems = JsonConvert.SerializeObject(lists.Select(list => list.SKListBase.Id)),
                    ScheduleInterval = GobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                    ScheduleConfig = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                    StartsFrom = GobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                    EndsOn = GobalSettingsViewModel.ScheduleJobConfiguration.EndsOn
                };
                // One-time item: interval None, start and end set to the run date, and the
                // schedule config replaced by a serialized OneTime with an empty parent name.
                if (!GobalSettingsViewModel.IsScheduledMigration
                    || GobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval == ScheduleInterval.None)
                {
                    scheduledItem.ScheduleInterval = ScheduleInterval.None;
                    scheduledItem.StartsFrom = scheduledDate;
                    scheduledItem.EndsOn = scheduledDate;
                    scheduledItem.ScheduleConfig = JsonConvert.SerializeObject(new OneTime
                    {
                        ParentName = string.Empty,
                    });
                }
                else
                {
                    // Recurring item: run by the master job, at the configured date.
                    scheduledItem.IsRunByMasterJob = true;
                    scheduledItem.ScheduledDate = GobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate;
                }
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                // Publishes a refresh as soon as the list item is saved. ScheduleTeamContentsAsync
                // publishes again only if the whole run succeeds.
                EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage() { CanUpdateTeams = true });
                return scheduledItem.Id;
            }
            return 0;
        }

        /// <summary>
        /// Copies one list's choices, namely attachments, custom name, title, file count, URL and
        /// migrate-as mode, into the form the list job reads by ListId.
        /// </summary>
        public AdditionalListInfo CreateAdditionalListInfo(TeamLibraryItem teamLibraryItem)
        {
            return new AdditionalListInfo()
            {
                ListId = teamLibraryItem.SKListBase.Id,
                CanMigrateAttachment = teamLibraryItem.IsListAttachmentsChecked,
                RenameAs = teamLibraryItem.CustomName,
                Title = teamLibraryItem.SKListBase.Title,
                FilesCounts = teamLibraryItem.FilesCount,
                Url = teamLibraryItem.SKListBase.Url,
                SPListMigrateAs = teamLibraryItem.SPListMigrateAs
            };
        }

        public async Task<Connection> FillAndGetConnection(string siteUrl)
        {
            List<System.Net.Cookie> newCookieColl = new List<System.Net.Cookie>();
            // For OAuth, each cookie of the selected team connection is copied with path "/" and
            // the online cookie domain derived from the team site URL, so it applies to that site.
            if (TeamsConnectionsControlViewModel.SelectedTeamConnection.AuthenticationType == AuthenticationType.OAuth)
            {
                foreach (var item in TeamsConnectionsControlViewModel.SelectedTeamConnection.Cookies.ToList())
                {
                    newCookieColl.Add(new System.Net.Cookie(item.Name, item.Value, "/", SKHelper.GetCookieDomainForOnline(siteUrl)));
                }
            }
            // OAuth is chosen when the current DestinationConnection has no credentials, which is
            // the case when StartGraphApiOAuthRequest found no stored password. Basic credentials
            // are added only when a password exists.
            Connection destinationConnection = new Connection
            {
                AuthenticationType = MigrationConfig.DestinationConnection.Credentials == null ? AuthenticationType.OAuth : AuthenticationType.UserNamePassword,
                Credentials = !string.IsNullOrEmpty(TeamsConnectionsControlViewModel.SelectedTeamConnection.Password) ?
                new Basic
                {
                    UserName = TeamsConnectionsControlViewModel.SelectedTeamConnection.DisplayableId,
                    DecryptedPassword = TeamsConnectionsControlViewModel.SelectedTeamConnection.Password,
                } : null,
                Domain = SKHelper.GetDomianUrl(siteUrl),
                Environment = SharePointEnvironment.Server,
                Id = new Guid().ToString(),
                IsAccessTokenAuth = true,
                IsCentralAdmin = false,
                IsFormsAuthentication = false,
                IsNetworkCredentials = false,
                IsNew = false,
                SiteUrl = siteUrl,
                RootSiteUrl = siteUrl,
                SharePointVersion = Cyrenex.SPMigrator.SKModels.SharePointVersion.SPO.ToString(),
                SPVersion = Cyrenex.SPMigrator.SKModels.SharePointVersion.SPO,
                SiteName = siteUrl,
                ServerExtentionVersion = "16.0.19520.12039",
                MicrosoftConnections = new List<SPMigrator.Helper.Common.MicrosoftConnection>(MigrationConfig.DestinationConnection.MicrosoftConnections),
                Cookies = newCookieColl.Count() > 0 ? newCookieColl : TeamsConnectionsControlViewModel.SelectedTeamConnection.Cookies,
            };
            using (var client = new Cyrenex.SharePoint.Client.SKClient(destinationConnection, siteUrl, MigrationConfig))
            {
                // Runs the synchronous site lookup on a worker thread. A result with a web
                // supplies the display name.
                var result = await Task.Run(() => client.GetSiteAndWeb());
                if (result != null && result.Item2 != null)
                    destinationConnection.SiteName = result.Item2.Name;
            }
            // No cookies yet: the authentication page is requested, and when it answers, cookies
            // are fetched with the connection's credentials. Each cookie gets the domain the page
            // returned, or the derived online domain if none came back.
            if (destinationConnection.Cookies == null)
            {
                using (var rpc = new Cyrenex.SharePoint.Client.SKRemoteCall(destinationConnection, MigrationConfig))
                {
                    var result = await Task.Run(() => rpc.GetAuthenticationPage(siteUrl));
                    if (result != null)
                    {
                        using (var skMigrationHelper = MigrationBaseFactory.GetInstance<Services.Common.ISKMigrationHelper>())
                        {
                            var cookies = await Task.Run(() => skMigrationHelper.GetCookiesForOnline(siteUrl, destinationConnection.Credentials));
                            if (cookies != null && cookies.Count > 0)
                            {
                                var domain = result.Value ?? SKHelper.GetCookieDomainForOnline(siteUrl);
                                foreach (var item in cookies)
                                    item.Domain = domain;
                                destinationConnection.Cookies = cookies;
                            }
                        }
                    }
                }
            }
            return destinationConnection;
        }

        /// <summary>
        /// Hides every step panel, then opens the screen whose number the message carries, provided
        /// the message is for this tab.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen((TeamScreen)message.ScreenNumber);
            }
        }

        /// <summary>
        /// Hides every step panel so that only the one NavigateToScreen shows next is visible.
        /// </summary>
        private void CollapseAllControls()
        {
            ConnectionsControlViewModelVisibility = TeamsSPResourceExplorerViewModelVisibility = TeamsConnectionControlVisibility =
            UsersConfigurationViewModelVisibility = ListLibraryConfigViewModelVisibility = TeamExplorerViewModelVisibility = GobalSettingsViewModelVisibility =
            MappingsViewModelVisibility = Visibility.Collapsed;
            ReviewScreenViewModelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Mirrors a child's busy state for this tab, with "Please wait..." when no message text is
        /// given.
        /// </summary>
        public void Handle(Messages.BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
                BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
            }
        }

        /// <summary>
        /// A child reports that its choice changed. Later view models are dropped, and the wizard
        /// markers after the current step are cleared. ClearWizardSteps works from
        /// CurrentScreenNumber.
        /// </summary>
        public void Handle(Messages.ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                ResetScreen((TeamScreen)message.CurrentScreenNumber);
                ClearWizardSteps((TeamScreen)message.CurrentScreenNumber);
            }
        }

        /// <summary>
        /// Resetting a screen nulls the view models of the screens after it, so the next visit
        /// rebuilds them from the new choice. The source connection step also drops the source
        /// explorer. From the library step onward only the review model is dropped, because the
        /// review is rebuilt anyway. The base class's mapping lists are cleared together with the
        /// view models up to the team explorer step.
        /// </summary>
        private void ResetScreen(TeamScreen teamScreen)
        {
            switch (teamScreen)
            {
                case TeamScreen.SourceConnection:
                    TeamsSPResourceExplorerViewModel = null;
                    TeamExplorerViewModel = null;
                    ListLibraryConfigurationViewModel = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    GobalSettingsViewModel = null;
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.SourceItems:
                    TeamExplorerViewModel = null;
                    ListLibraryConfigurationViewModel = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    GobalSettingsViewModel = null;
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.DestinationConnection:
                    TeamExplorerViewModel = null;
                    ListLibraryConfigurationViewModel = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    GobalSettingsViewModel = null;
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.TeamExplorer:
                    ListLibraryConfigurationViewModel = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    UsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    GobalSettingsViewModel = null;
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.ListLibrayConfiguration:
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.UserConfiguration:
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.Mappings:
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.GlobalSettings:
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.ReviewScreen:
                    ReviewScreenViewModel = null;
                    break;
                case TeamScreen.StartMigration:
                    ReviewScreenViewModel = null;
                    break;
            }
        }

        /// <summary>
        /// Steps by one on the enum's numeric value, so TeamScreen values must follow the wizard
        /// order. For example, going back from 5 opens 4.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((TeamScreen)(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }

        private void ClearWizardSteps(TeamScreen currentScreenName)
        {
            // Skips the steps before the current one. If CurrentScreenNumber is 3, steps 1 and 2
            // are untouched, step 3 only gets a gray line, and steps 4 to 9 lose their enabled,
            // active and completed marks.
            foreach (var stepItem in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == stepItem.StepNumber)
                {
                    stepItem.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
                else //For below steps set to default color
                {
                    stepItem.IsEnabled = stepItem.IsActive =
                    stepItem.IsCompleted = false;
                    stepItem.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Reacts only to OAuth connections. If the message is for the team connection already
        /// selected, the list is reloaded and the message's connection object is selected again. If
        /// none is selected, the list is just reloaded. Other connections are ignored.
        /// </summary>
        public void Handle(SPMigrator.Helper.MessageType.AutoConnectMicrosoftConnectionMessage message)
        {
            if (message != null && message.MicrosoftConnection != null && message.MicrosoftConnection.AuthenticationType == AuthenticationType.OAuth)
            {
                if (TeamsConnectionsControlViewModel != null && TeamsConnectionsControlViewModel.SelectedTeamConnection?.DisplayableId == message.MicrosoftConnection.DisplayableId)
                {
                    TeamsConnectionsControlViewModel.LoadConnections();
                    TeamsConnectionsControlViewModel.SelectedTeamConnection = message.MicrosoftConnection;
                }
                else if (TeamsConnectionsControlViewModel != null && TeamsConnectionsControlViewModel.SelectedTeamConnection == null)
                {
                    TeamsConnectionsControlViewModel.LoadConnections();
                }
            }
        }
    }
}
