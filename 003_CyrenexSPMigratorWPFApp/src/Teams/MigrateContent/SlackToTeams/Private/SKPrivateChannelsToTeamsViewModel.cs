/*
 * Runs a step-by-step wizard that moves Slack private channels, or files picked in Slack, into a
 * Microsoft Teams team, and ends by starting the migration now or saving it as a scheduled job.
 * NavigateToScreen is the hub: each screen builds its child view model the first time it is shown
 * and keeps it on later visits, while ActivateScreen, AddOrRemoveChannelSettings and
 * ClearWizardSteps keep the wizard step list in line with the current screen. Messages from the
 * event aggregator, filtered by ViewModelId, feed back into the same navigation and reset logic.
 * The flag _isChannelsSelectedInSource, set once the Slack explorer is left, decides whether the
 * channel configuration step exists and which migration path runs at the end. Immediate runs share
 * MigrationConfig, a listener task held in BlockingCollectionHandle and CancelSource, while
 * scheduled runs save a serialized item and a master job instead.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackToTeamsChatControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;


namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams.Private
{
    public class SKPrivateChannelsToTeamsViewModel : SlackToTeamsBase, IHandle<Cyrenex.SPMigrator.WPF.App.Messages.NavigationMessage>,
           IHandle<ResetTeamValuesMessage>, IHandle<CloseDialogMessage>, IHandle<OperationMessage>
    {
        /// <summary>
        /// Built on the SourceItems screen. It stays null until the Slack admin check passes and a
        /// shared token has been generated, and ResetScreen sets it back to null so it is rebuilt.
        /// </summary>
        SlackExplorerViewModel _slackExplorerViewModel;
        TeamResourceExplorerViewModel _teamResourceExplorerViewModel;
        SlackChannelConfigurationViewModel _slackChannelConfigurationViewModel;
        SlackUsersExplorerViewModel _slackUserConversationsViewModel;
        /// <summary>
        /// The three visibility fields start collapsed. CollapseAllControls collapses them again
        /// before each move, and only the case for the target screen sets its own control back to
        /// Visible.
        /// </summary>
        Visibility _slackExplorerViewModelVisibility = Visibility.Collapsed;
        Visibility _slackTeamExplorerVisibility = Visibility.Collapsed;
        Visibility _slackConfigurationViewModelVisibility = Visibility.Collapsed;
        /// <summary>
        /// Set on every visit to DestinationConnection to the inverse of
        /// SlackExplorerViewModel.IsRollUpEnabled. True selects the channel path
        /// (ChannelConfiguration step, StartChannelsMigration); false selects the file path, where
        /// that step is removed and back-navigation skips over it.
        /// </summary>
        bool _isChannelsSelectedInSource;
        /// <summary>
        /// Snapshot of the explorer's conversation list, taken only when the target connection is
        /// first created. GetSlackConversationById searches this list, so the list must be filled
        /// before any channel migration info is built.
        /// </summary>
        private List<SlackChannel> _rawSlackConversations;
        private string busyMessage;
        /// <summary>
        /// Cleared at the start of every navigation. FillConnection or AddOwnerIfNotExists set it
        /// just before they rethrow, and the catch in NavigateToScreen passes it to
        /// SwitchToPreviousView as the prefix of the error text.
        /// </summary>
        private string _customExceptionMessage;
        /// <summary>
        /// True only while NavigateToScreen runs. Handle(BusyMessage) checks it so that child view
        /// models cannot switch the busy indicator off in the middle of a navigation.
        /// </summary>
        private bool _isNavigatingToScreen;

        /// <summary>
        /// Each child view model and visibility property below raises a change notification on set,
        /// so the bound view swaps its content as soon as NavigateToScreen assigns a new instance
        /// or sets it to null.
        /// </summary>
        public SlackExplorerViewModel SlackExplorerViewModel
        {
            get => _slackExplorerViewModel;
            set { _slackExplorerViewModel = value; NotifyOfPropertyChange(() => SlackExplorerViewModel); }
        }

        public Visibility SlackExplorerViewModelVisibility
        {
            get => _slackExplorerViewModelVisibility;
            set
            {
                _slackExplorerViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackExplorerViewModelVisibility);
            }
        }

        public TeamResourceExplorerViewModel TeamResourceExplorerViewModel
        {
            get => _teamResourceExplorerViewModel;
            set { _teamResourceExplorerViewModel = value; NotifyOfPropertyChange(() => TeamResourceExplorerViewModel); }
        }

        public Visibility SlackTeamExplorerVisibility
        {
            get => _slackTeamExplorerVisibility;
            set { _slackTeamExplorerVisibility = value; NotifyOfPropertyChange(() => SlackTeamExplorerVisibility); }
        }

        public SlackChannelConfigurationViewModel SlackChannelConfigurationViewModel
        {
            get => _slackChannelConfigurationViewModel;
            set
            {
                _slackChannelConfigurationViewModel = value;
                NotifyOfPropertyChange(() => SlackChannelConfigurationViewModel);
            }
        }

        public Visibility SlackConfigurationViewModelVisibility
        {
            get => _slackConfigurationViewModelVisibility;
            set
            {
                _slackConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackConfigurationViewModelVisibility);
            }
        }

        public SlackUsersExplorerViewModel SlackUsersExplorerViewModel
        {
            get => _slackUserConversationsViewModel;
            set
            {
                _slackUserConversationsViewModel = value;
                NotifyOfPropertyChange(() => SlackUsersExplorerViewModel);
            }
        }

        /// <summary>
        /// Recomputed on every read, so callers raise NotifyOfPropertyChange for DisplayName after
        /// the connections or the report change. Reading it also updates TabToolTip as a side
        /// effect.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Both names fall back to the shared Source and Target constants while no
                // connection has been chosen yet.
                string sourceSpace = SourceConnection?.SelectedSlackConnection?.WorkSpace.Name ?? Constant.Source;
                string destSpace = TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target;
                var reportId = MigrationConfig?.Report?.Id;
                // The report id is prefixed only once a report exists with a non-empty Guid. For
                // example, a report id G with workspace "Acme" and tenant "contoso" gives "G -
                // Acme - contoso"; without a report the result is "Acme - contoso".
                string headerName = (reportId.HasValue && reportId.Value != Guid.Empty) ? string.Format("{0} - {1} - {2}", reportId.Value, sourceSpace, destSpace) : sourceSpace + " - " + destSpace;
                TabToolTip = headerName;
                return headerName;
            }
        }

        /// <summary>
        /// Created in the constructor from SKConstant.EncryptionKey and MigrationConfig. GetDBUsers
        /// uses it to decrypt the user tokens that the API returns.
        /// </summary>
        private EncryptionService EncryptionService { get; set; }

        /// <summary>
        /// Text shown while DeleteItem works. It is separate from BusyMsg, which
        /// Handle(BusyMessage) sets.
        /// </summary>
        public string BusyMessage
        {
            get
            {
                return busyMessage;
            }
            set
            {
                busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        /// <summary>
        /// Subscribing to the aggregator lets the IHandle methods receive messages. The module is
        /// set on both this object and MigrationConfig before WizardInfoViewModel is built, because
        /// that view model receives both values. NavigateToScreen is async void, so the constructor
        /// returns before the first screen has finished loading.
        /// </summary>
        public SKPrivateChannelsToTeamsViewModel(ILifetimeScope scope, IConnectionManager connectionManager,
            IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager,
            IMigrationHistoryManager migrationHistoryManager)
            : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            EventAggregator.Subscribe(this);
            MigrationModule = MigrationModule.SLACKPRIVATECHANNELS;
            MigrationConfig.MigrationModule = MigrationModule.SLACKPRIVATECHANNELS;
            // The wizard is built from the full eight-step list. The ChannelConfiguration step is
            // dropped or restored later by AddOrRemoveChannelSettings, depending on what was
            // chosen in the Slack explorer.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig);
            // The key and the config given here are the only inputs the service gets. Later
            // decryption in GetDBUsers depends on this instance.
            EncryptionService = new EncryptionService(SKConstant.EncryptionKey, MigrationConfig);
            // The wizard always opens on the Slack connection screen.
            NavigateToScreen(SKPrivateChannelsToTeamsScreen.SourceConnection);
        }

        /// <summary>
        /// Returns eight steps numbered 1 to 8 in wizard order. Each TeamScreenName is the ToString
        /// of a screen enum value, which is what lets GetScreenNameByStepNumber and
        /// GetScreenNameByName parse it back with Enum.TryParse. Step 5 is the one
        /// AddOrRemoveChannelSettings removes or reinserts, and only the last step is marked
        /// IsLastRecord.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep
                {
                    Title = "Connect Slack",
                    Description = "Connect to your slack",
                    StepNumber = 1,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.SourceConnection.ToString()
                },
                new WizardStep
                {
                    Title = "Choose Source Channels",
                    Description = "Choose channels to migrate",
                    StepNumber = 2,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.SourceItems.ToString()
                },
                new WizardStep
                {
                    Title = "Connect Destination",
                    Description = "Connect to your target tenant",
                    StepNumber = 3,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.DestinationConnection.ToString()
                },
                new WizardStep
                {
                    Title = "Select Target Location",
                    Description = "Choose channel from where we migrate the content",
                    StepNumber = 4,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.DestinationItems.ToString()
                },
                new WizardStep
                {
                    Title = "Content Configurations",
                    Description = "Plan how to migrate channel(s)",
                    StepNumber = 5,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.ChannelConfiguration.ToString()
                },
                new WizardStep
                {
                    Title = "Mappings",
                    Description = "Plan your mappings",
                    StepNumber = 6,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.Mappings.ToString()
                },
                new WizardStep
                {
                    Title = "Global Settings",
                    Description = "Plan your global settings",
                    StepNumber = 7,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.GlobalSettings.ToString()
                },
                new WizardStep
                {
                    Title = "Review",
                    Description = "Review and start your migration",
                    StepNumber = 8,
                    TeamScreenName = SKPrivateChannelsToTeamsScreen.ReviewScreen.ToString(),
                    IsLastRecord = true
                }
            };
        }

        /// <summary>
        /// Updates the step bar for a move to screenName. Moving back, when CurrentScreenNumber is
        /// greater than the target, only changes which step is active and leaves enabled and
        /// completed flags alone, so later steps can still be clicked. Moving forward also enables
        /// the target step and marks the step before it completed.
        /// </summary>
        public void ActivateScreen(SKPrivateChannelsToTeamsScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // Exactly one step becomes active: the one whose step number maps back to the
                    // target screen. Every other step is set inactive.
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        // WizardSteps[StepNumber - 2] is the step before this one, because step
                        // numbers start at 1 and list indexes at 0. For step 3 the index is 1,
                        // which holds step 2. This depends on the list order matching the step
                        // numbers, which AddOrRemoveChannelSettings keeps true.
                        WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // A step that is already enabled is never disabled here, so steps reached
                    // earlier stay clickable. Only the target step is newly enabled.
                    if (!step.IsEnabled)
                    {
                        step.IsEnabled = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    }
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        // The step just before the new active step gets a white connector and is
                        // marked completed.
                        var sourceConnection = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        sourceConnection.LineBrush = new SolidColorBrush(Colors.White);
                        sourceConnection.IsCompleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Async void, so callers do not wait for it and its exceptions are handled inside. It
        /// marks the view busy, sets the navigation flag, updates the step bar, and records
        /// CurrentScreenNumber before any loading, so the catch block knows which screen failed.
        /// Child view models are built only when null, which keeps the user's choices when a screen
        /// is visited again; ResetScreen sets them to null to force a rebuild.
        /// </summary>
        private async void NavigateToScreen(SKPrivateChannelsToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                _isNavigatingToScreen = true;
                _customExceptionMessage = string.Empty;
                // ActivateScreen runs before CurrentScreenNumber is updated, because it compares
                // the old number with the target to tell forward from back.
                ActivateScreen(screenName);
                CurrentScreenNumber = (int)screenName;
                // The search boxes of the explorers that already exist are cleared on every move,
                // so a filter typed on one screen does not carry over to the next.
                SlackExplorerViewModel?.ClearSearchText();
                SlackChannelConfigurationViewModel?.ClearSearchText();
                TeamResourceExplorerViewModel?.ClearSearchText();
                switch (screenName)
                {
                    case SKPrivateChannelsToTeamsScreen.SourceConnection:
                        // The Slack connection control is created only once and is given the
                        // SourceItems screen number. Its connection list is loaded right after it
                        // is created.
                        if (SourceConnection == null)
                        {
                            SourceConnection = new SlackConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, DialogManager, ViewModelId, (int)SKPrivateChannelsToTeamsScreen.SourceItems);
                            SourceConnection.LoadConnections();
                        }
                        SourceConnection?.ClearSearchText();
                        SourceConnectionControlVisibility = Visibility.Visible;

                        break;
                    case SKPrivateChannelsToTeamsScreen.SourceItems:
                        if (SlackExplorerViewModel == null)
                        {
                            // The Slack explorer is built only when the selected connection's
                            // admin user is an admin, a primary owner or an owner.
                            if (SourceConnection.SelectedSlackConnection.AdminUser.IsAdmin || SourceConnection.SelectedSlackConnection.AdminUser.IsPrimaryOwner ||
                                SourceConnection.SelectedSlackConnection.AdminUser.IsOwner)
                            {
                                NotifyOfPropertyChange(() => DisplayName);
                                SlackExplorerViewModel = new SlackExplorerViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SKPrivateChannelsToTeamsScreen.DestinationConnection, SourceConnection.SelectedSlackConnection);
                                // A shared token is generated before any resources are loaded. On
                                // a null result or an empty token, the error dialog is shown and
                                // the explorer is set back to null, so the next visit tries again.
                                var result = await SlackExplorerViewModel.GenerateToken();
                                if (result == null || string.IsNullOrEmpty(result.Token))
                                {
                                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.SlackSharedTokenTitle, Constant.SlackSharedTokenError,
                                        "OK", DialogButtons.Ok), this);
                                    SlackExplorerViewModel = null;
                                    SourceConnectionControlVisibility = Visibility.Visible;
                                    // This break leaves the switch early, so the explorer
                                    // visibility below is not set and the source connection
                                    // control stays visible.
                                    break;
                                }

                                // The token and organization id are stored on the selected
                                // connection. PrepareAndGetSlackMigrationInfo copies them from
                                // there later, for both immediate and scheduled runs.
                                SourceConnection.SelectedSlackConnection.SlackToken = result.Token;
                                SourceConnection.SelectedSlackConnection.OrganizationID = result.OrganizationID;
                                await SlackExplorerViewModel.LoadResources();
                            }
                            else
                            {
                                // Without admin rights the explorer stays null and the source
                                // connection control is shown again. The ?. on the next lines
                                // makes the clear-search call do nothing in that case.
                                await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.InvalidAdminConnection,
                                    "Connected slack account is not an admin, please login with admin account", "OK", DialogButtons.Ok), this);
                                SourceConnectionControlVisibility = Visibility.Visible;
                            }
                        }
                        SlackExplorerViewModel?.ClearSearchText();
                        SlackExplorerViewModelVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.DestinationConnection:
                        // Roll-up mode in the explorer means files were picked, so the channel
                        // flag is false. The wizard steps are then adjusted on every visit, so
                        // changing the choice in the explorer and coming back updates the step
                        // list.
                        _isChannelsSelectedInSource = !SlackExplorerViewModel.IsRollUpEnabled;
                        // Passes true, which removes ChannelConfiguration, when files were picked,
                        // and false, which restores it, when channels were picked.
                        AddOrRemoveChannelSettings(!_isChannelsSelectedInSource);
                        if (TargetConnection == null)
                        {
                            // The conversation list is copied only here, the first time the target
                            // connection is created. Resetting SourceItems or SourceConnection
                            // sets TargetConnection to null, so a new source choice refreshes this
                            // snapshot.
                            _rawSlackConversations = SlackExplorerViewModel.SlackConversations;
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory,
                            MigrationConfig, ExplorerPosition.Right, ViewModelId, (int)SKPrivateChannelsToTeamsScreen.DestinationItems, DialogManager);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnection?.ClearSearchText();
                        DestinationConnectionVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.DestinationItems:
                        // When the stored browser authentication cookies have expired, the wizard
                        // goes back one screen instead of loading Teams resources. The same check
                        // guards ChannelConfiguration and StartMigration.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            // Starts a nested navigation back. The break then skips showing this
                            // screen.
                            NavigateToNextScreen(isPrevious: true);
                            break;
                        }
                        if (TeamResourceExplorerViewModel == null)
                        {
                            // The Teams explorer is built only after two checks on the target
                            // connection: a license check and a global admin check on its private
                            // access token. Failing either one sends the wizard back one screen.
                            var haslicense = await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection);
                            if (haslicense)
                            {
                                if (await CheckTeamsHasAdminPrivileges(TargetConnection.SelectedTeamConnection.PrivateAccessToken))
                                {
                                    NotifyOfPropertyChange(() => DisplayName);
                                    // Its next screen is ChannelConfiguration on the channel path
                                    // and Mappings on the file path. AllowMultiResourceSelection
                                    // is false, so exactly one team is chosen as the destination.
                                    TeamResourceExplorerViewModel = new TeamResourceExplorerViewModel(EventAggregator, MigrationBaseFactory, ExplorerPosition.Right,
                                        ViewModelId, TargetConnection.SelectedTeamConnection, _isChannelsSelectedInSource ? (int)SKPrivateChannelsToTeamsScreen.ChannelConfiguration :
                                        (int)SKPrivateChannelsToTeamsScreen.Mappings, true)
                                    {
                                        Title = "Choose Content",
                                        ScreenDescription = "Choose the team where we migrate the selected channels.",
                                        AllowMultiResourceSelection = false
                                    };

                                    // Tells the explorer which path is active. On the file path it
                                    // also shows the extra warning before Next.
                                    TeamResourceExplorerViewModel.IsChannelSelectedInSource = _isChannelsSelectedInSource;

                                    if (!TeamResourceExplorerViewModel.IsChannelSelectedInSource)
                                    {
                                        TeamResourceExplorerViewModel.NextWarningMsgVisibility = Visibility.Visible;
                                    }
                                    // Loads the team list only once, when the explorer is first
                                    // created. Later visits reuse it.
                                    await TeamResourceExplorerViewModel.FetchTeamsAsync();
                                }
                                else
                                {
                                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.InvalidAdminConnection, "Connected Teams account is not a global admin, please login with global admin account", "OK", DialogButtons.Ok), this);
                                    NavigateToNextScreen(isPrevious: true);
                                    break;
                                }
                            }
                            else
                            {
                                NavigateToNextScreen(isPrevious: true);
                                break;
                            }
                        }
                        TeamResourceExplorerViewModel?.ClearSearchText();
                        SlackTeamExplorerVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.ChannelConfiguration:
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(isPrevious: true);
                            break;
                        }
                        if (SlackChannelConfigurationViewModel == null)
                        {
                            // The current user is made an owner of the chosen team before its
                            // channels are read. If that call fails, it leaves a custom message
                            // for the error shown by SwitchToPreviousView.
                            await AddOwnerIfNotExists();
                            // Fed with a copy of the channels selected in the Slack explorer, the
                            // Mappings screen number as its next screen, and the display name of
                            // the destination team.
                            SlackChannelConfigurationViewModel = new SlackChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                                SlackExplorerViewModel.SelectedSlackChannels.ToList(), false, true, (int)SKPrivateChannelsToTeamsScreen.Mappings, false, TeamResourceExplorerViewModel.SelectedTeam.DisplayName);
                            // The team's existing channels are fetched before validation runs.
                            // ValidateChannels then runs on the thread pool so the UI thread is
                            // not blocked.
                            await SlackChannelConfigurationViewModel.FetchTeamsChannels(TeamResourceExplorerViewModel.SelectedTeam.Id, TargetConnection.SelectedTeamConnection);
                            await Task.Run(() => SlackChannelConfigurationViewModel.ValidateChannels());
                        }
                        SlackChannelConfigurationViewModel?.ClearSearchText();
                        SlackConfigurationViewModelVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.Mappings:
                        if (MappingsViewModel == null)
                        {
                            // FillConnection runs before the mappings view model is built, and its
                            // failure carries the message about owner rights taking time to apply.
                            await FillConnection(screenName);
                            // The source content factory is built from the factory's source
                            // connection with no site URL. The destination factory uses
                            // MigrationConfig's destination connection and its site URL.
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                MigrationBaseFactory, 0, (int)SKPrivateChannelsToTeamsScreen.GlobalSettings, false,
                                SourceConnection.SelectedSlackConnection,false)
                            {
                                PermissionMsVisibility = Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                            // Saved mappings are filled in before LoadContent runs.
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                        }
                        // On every visit, including visits that reuse an existing view model, both
                        // user and group search filters are reset and the empty user/group entry
                        // is set.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.GlobalSettings:
                        // Global settings are built once and never set to null by ResetScreen, so
                        // the user's settings survive going back and forth in the wizard.
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                                (int)SKPrivateChannelsToTeamsScreen.ReviewScreen, HasAzureConection);
                            SlackGlobalSettingsViewModel.IsFromSettings = true;
                        }
                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.ReviewScreen:
                        // The review view model is rebuilt on every visit, unlike the other
                        // screens, so it always reflects the latest choices. It receives the
                        // global settings view model and the StartMigration screen number.
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator,
                            MigrationBaseFactory, ViewModelId, (int)SKPrivateChannelsToTeamsScreen.StartMigration, SlackGlobalSettingsViewModel, true);
                        SlackToTeamsReviewViewModel.IsContentChannelMigration = _isChannelsSelectedInSource;
                        // On the channel path the review lists a copy of the configured channel
                        // resources. On the file path it gets the names of the selected files, the
                        // source Slack channel name and the destination Teams channel name.
                        if (_isChannelsSelectedInSource)
                        {
                            SlackToTeamsReviewViewModel.ChannelResources = new List<ChannelResource>(SlackChannelConfigurationViewModel.ChannelResources);
                        }
                        else
                        {
                            var filesInfo = SlackExplorerViewModel.SelectedSlackFiles.Select(s => s.SlackFileInfo.Name).ToList();
                            var sourceSite = SlackExplorerViewModel.SelectedChannel.Resource.DisplayName;
                            var destinationSite = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel.DisplayName;
                            SlackToTeamsReviewViewModel.PrepareFilesInfo(filesInfo, sourceSite, destinationSite);
                        }
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();
                        SlackToTeamsReviewViewModelVisibility = Visibility.Visible;
                        break;
                    case SKPrivateChannelsToTeamsScreen.StartMigration:
                        // If the cookies have expired at start time, the wizard jumps back to the
                        // destination connection rather than one screen back, because the team
                        // explorer, channel configuration and mappings all depend on a valid
                        // target login.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            // CurrentScreenNumber is set first because ClearWizardSteps reads that
                            // field, not its argument, to decide which steps to clear.
                            CurrentScreenNumber = (int)SKPrivateChannelsToTeamsScreen.DestinationConnection;
                            ResetScreen(SKPrivateChannelsToTeamsScreen.DestinationConnection);
                            ClearWizardSteps(SKPrivateChannelsToTeamsScreen.DestinationConnection);
                            // A nested, non-awaited navigation that rebuilds the destination
                            // screens from scratch.
                            NavigateToScreen(SKPrivateChannelsToTeamsScreen.DestinationConnection);
                            break;
                        }
                        // Migration starts only when the low disk space check returns true.
                        // Otherwise the wizard goes back one screen.
                        if (await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            if (_isChannelsSelectedInSource)
                            {

                                await StartChannelsMigration();
                            }
                            else
                            {

                                await StartContentMigration();
                            }
                        }
                        else
                        {
                            NavigateToNextScreen(isPrevious: true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure on a screen is logged, and CurrentScreenNumber is set to one less
                // than the failed screen, so the back-navigation that follows is treated as a move
                // back.
                MigrationConfig?.Logger.LogException(ex);
                CurrentScreenNumber = (int)screenName - 1;
                // Resets the failed screen, goes back, and publishes the error together with any
                // custom message set during this navigation.
                SwitchToPreviousView(ex, screenName, _customExceptionMessage);
            }
            finally
            {
                // Always clears the navigation flag and the busy state, including after a failure
                // or an early break.
                _isNavigatingToScreen = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches and fills the Teams item explorer connection only when that explorer does not
        /// exist yet. On failure it records a message saying the owner change may take time to
        /// apply, then rethrows so NavigateToScreen's catch can show it.
        /// </summary>
        private async Task FillConnection(SKPrivateChannelsToTeamsScreen screenName)
        {
            try
            {
                if (TeamResourceExplorerViewModel.TeamItemsExplorerViewModel == null)
                {
                    await TeamResourceExplorerViewModel.FetchAndFillConnection(true);
                }
            }
            catch (System.Exception ex)
            {
                _customExceptionMessage = "It will take some time to reflect current user as owner. please try after some time";
                throw ex;
            }
        }

        /// <summary>
        /// Adds the connected account, identified by the connection's UniqueId, as an owner of the
        /// selected team through a data provider that is disposed afterwards. On failure it records
        /// a custom message and rethrows.
        /// </summary>
        private async Task AddOwnerIfNotExists()
        {
            try
            {
                using (ITeamsDataProvider teamsDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    await teamsDataProvider.AddOwnerIfNotExists(TargetConnection.SelectedTeamConnection, TeamResourceExplorerViewModel.SelectedTeam.Id, TargetConnection.SelectedTeamConnection.UniqueId);
                }
            }
            catch (Exception ex)
            {
                _customExceptionMessage = "Unable to add current user as owner to the team";
                throw ex;
            }
        }

        /// <summary>
        /// Called from NavigateToScreen's catch. It resets the state of the failed screen, hides
        /// all controls, and navigates back. Subtraction on the enum treats its values as following
        /// wizard order. On the file path a failure on Mappings goes back two screens, to
        /// DestinationItems, because ChannelConfiguration is not part of that path.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, SKPrivateChannelsToTeamsScreen teamScreen, string msg = "")
        {
            ResetScreen(teamScreen);
            CollapseAllControls();
            NavigateToScreen(!_isChannelsSelectedInSource && teamScreen == SKPrivateChannelsToTeamsScreen.Mappings ? teamScreen - 2 : teamScreen - 1);
            // The published text is the custom message, a dash, then the exception text. With an
            // empty custom message the text starts with "-".
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
            {
                ViewModelId = MigrationConfig.Id,
                Exception = ex,
                ExceptionMsg = msg + "-" + SKHelper.GetExceptionMessage(ex)
            });
        }

        /// <summary>
        /// Channel path at start time. A scheduled migration is handed to
        /// ScheduleChannelsMigration. Otherwise the order is: prepare the config and report, start
        /// the listener task, build the migration info, run the importer on the thread pool, then
        /// call FinishAddItems and await the listener. Every catch path also calls FinishAddItems
        /// and awaits the listener, so the task started at the beginning is awaited on every path.
        /// </summary>
        private async Task StartChannelsMigration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                await ScheduleChannelsMigration();
            }
            else
            {
                List<string> listOfDestinationIds = new List<string>();
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("Started: StartChannelsMigration");
                    PrepareForMigration();
                    await PrepareConfigForMigration();
                    // The report id exists only after PrepareConfigForMigration, so the tab title
                    // is refreshed here to include it.
                    NotifyOfPropertyChange(() => DisplayName);
                    // The listener is started on the thread pool before the importer runs and is
                    // awaited only after FinishAddItems.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    // This info includes Slack and Teams user tokens fetched and refreshed by
                    // GetDBUsers.
                    var migrationInfo = await PrepareAndGetSlackMigrationInfo();
                    migrationInfo.ChannelMigrationInfos = GetChannelMigrationInfo();
                    // An empty team description is replaced by the team's display name.
                    migrationInfo.Team = new SKTeam()
                    {
                        Id = TeamResourceExplorerViewModel.SelectedTeam.Id,
                        DisplayName = TeamResourceExplorerViewModel.SelectedTeam.DisplayName,
                        Description = string.IsNullOrEmpty(TeamResourceExplorerViewModel.SelectedTeam.Description) ? TeamResourceExplorerViewModel.SelectedTeam.DisplayName : TeamResourceExplorerViewModel.SelectedTeam.Description
                    };
                    // The same mapping, CreateChannelConfiguredResource, produces the JSON saved
                    // for scheduled runs, so immediate and scheduled runs receive the same shape.
                    var channelConfiguredResources = new List<ChannelConfiguredResource>(SlackChannelConfigurationViewModel.ChannelResources.Select(CreateChannelConfiguredResource));
                    using (var migrator = MigrationBaseFactory.GetInstance<ISlackToTeamsImporter>())
                    {
                        await Task.Run(() => migrator.MigrateChannels(channelConfiguredResources, migrationInfo));
                    }
                    // Called before the listener is awaited, in the success path and in each catch
                    // path.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                    MigrationConfig.Logger.LogInfoMessage("Completed: StartChannelsMigration");
                }
                catch (OperationCanceledException)
                {
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                    // A user cancellation marks both the report and this view model as cancelled.
                    // CnvrtStartedToCancel runs only when IsCancelledByBehaviour is set.
                    MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                    MigrationStatus = MigrationStatus.Cancelled;
                    if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
                }
                catch (Exception ex)
                {
                    // Any other failure is logged as a channel creation error, and the status is
                    // set to Compliance.
                    LogError(ex.Message, MigrateAction.CREATE, SharePointSiteObject.CHANNEL);
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex);
                    MigrationStatus = MigrationStatus.Compliance;
                }
                finally
                {
                    // The report, first saved in ADD mode by PrepareConfigForMigration, is saved
                    // again in EDIT mode whatever the outcome. Recent sessions are then refreshed,
                    // the completion dialog is shown, and CancelSource is disposed.
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.EDIT });
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    ShowMigrationCompletionDialog(ActionType, false);
                    CancelSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a new SlackConnection that holds only the listed fields of the selected
        /// connection, including the token and organization id stored on SourceItems. It combines
        /// that with the target Teams connection and the global settings, then adds user tokens
        /// through GetDBUsers.
        /// </summary>
        private async Task<SlackMigrationInfo> PrepareAndGetSlackMigrationInfo()
        {
            var slackConnection = new SlackConnection()
            {
                AdminUser = SourceConnection.SelectedSlackConnection.AdminUser,
                AppId = SourceConnection.SelectedSlackConnection.AppId,
                ConnectedDate = SourceConnection.SelectedSlackConnection.ConnectedDate,
                CurrentUser = SourceConnection.SelectedSlackConnection.CurrentUser,
                IsMenuButtonChecked = SourceConnection.SelectedSlackConnection.IsMenuButtonChecked,
                IsThrottledOrServiceUnavailable = SourceConnection.SelectedSlackConnection.IsThrottledOrServiceUnavailable,
                WorkSpace = SourceConnection.SelectedSlackConnection.WorkSpace,
                SlackToken = SourceConnection.SelectedSlackConnection.SlackToken,
                OrganizationID = SourceConnection.SelectedSlackConnection.OrganizationID
            };
            var migrationInfo = new SlackMigrationInfo()
            {
                SlackConnection = slackConnection,
                MicrosoftConnection = TargetConnection.SelectedTeamConnection,
                MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage,
                ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage,
                CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled,
                MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate,
                CanAddNonExistingMembers = SlackGlobalSettingsViewModel.CanAddNonExistingMembers,
                NoOfDays = SlackGlobalSettingsViewModel.NoOfDays
            };
            // GetDBUsers logs and swallows its own errors, so the returned info may lack either
            // user list.
            await GetDBUsers(slackConnection, migrationInfo);
            return migrationInfo;
        }

        /// <summary>
        /// Loads users stored for this Slack admin and workspace and for the Teams connection, then
        /// makes their tokens usable. Each Slack user's access token is decrypted. Each Teams user
        /// is decrypted and refreshed one at a time, and a failure for one user is logged without
        /// stopping the loop. Any failure outside the loop is logged and swallowed.
        /// </summary>
        private async Task GetDBUsers(SlackConnection slackConnection, SlackMigrationInfo migrationInfo)
        {
            try
            {
                // The API client is disposed once both lists are loaded and processed.
                using (var client = new APIClient(MigrationConfig))
                {
                    // Slack users are looked up by the admin user id, the workspace id and the
                    // Slack token.
                    migrationInfo.SlackAuthUsers = await client.GetSlackUsers(slackConnection.AdminUser.Id, slackConnection.WorkSpace.Id, slackConnection.SlackToken);
                    if (migrationInfo.SlackAuthUsers != null)
                    {
                        foreach (var user in migrationInfo.SlackAuthUsers)
                        {
                            // Null entries are skipped. Decryption replaces the stored access
                            // token on the same user object.
                            if (user != null)
                                user.AccessToken = EncryptionService.Decrypt(user.AccessToken);
                        }
                    }
                    // Teams users are looked up by the string form of the Microsoft connection id
                    // and its tenant id. The Slack token is passed here as well.
                    migrationInfo.TeamAuthUsers = await client.GetTeamsUsers(migrationInfo.MicrosoftConnection.Id.ToString(),
                        migrationInfo.MicrosoftConnection.TenantId, slackConnection.SlackToken);
                    if (migrationInfo.TeamAuthUsers != null)
                    {
                        foreach (var user in migrationInfo.TeamAuthUsers)
                        {
                            try
                            {
                                if (user != null)
                                {
                                    EncryptionService.DecryptTokenObject(user);
                                    // The destination connection's tenant is sent for the
                                    // refresh request. After a successful refresh, TenantId is
                                    // replaced by the one on the returned connection.
                                    user.TenantId = migrationInfo.MicrosoftConnection.TenantId;
                                    // The refresh runs on the thread pool. Its return value is not
                                    // used, because GetRefreshedAccesssToken updates the user
                                    // object in place.
                                    await Task.Run(() => GetRefreshedAccesssToken(user));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only this user's entry is affected. Its tokens stay as they were
                                // after decryption.
                                MigrationConfig.Logger.LogException(ex);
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

        /// <summary>
        /// Uses a Microsoft Graph refresh-token request to get new tokens for one stored Teams user
        /// and writes the new access token, refresh token, expiry and tenant back onto the same
        /// object. A null user is returned unchanged. On failure the user keeps the tokens it had,
        /// and a failed access-token item is logged so the report shows which user needs to
        /// authenticate again.
        /// </summary>
        private M365DBUser GetRefreshedAccesssToken(M365DBUser result)
        {
            try
            {
                if (result == null)
                {
                    return result;
                }
                // Builds an AAD OAuth object for the current migration module.
                var ouathObject = MicrosoftConnection.OAuth(AuthenticationModule.AAD, MigrationConfig.MigrationModule);
                // The request carries the user's email and refresh token, the tenant set by the
                // caller, and only the Graph default scope. Resource is left empty.
                var authorizeParameters = new AuthorizeParameters
                {
                    UserName = result.Email,
                    Resource = "",
                    RefreshToken = result.RefreshToken,
                    Scopes = new List<string>
                                        {
                                            "https://graph.microsoft.com/.default"
                                        },
                    TenantId = result.TenantId,
                };

                // GetAuthContext runs synchronously, which is why the caller wraps this method in
                // Task.Run.
                var connection = ouathObject.GetAuthContext(authorizeParameters, MigrationConfig.MigrationModule);
                result.AccessToken = connection.PrivateAccessToken;
                result.RefreshToken = connection.PrivateRefreshToken;
                result.ExpireDate = connection.Expire;
                result.TenantId = connection.TenantId;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                // The report item is named after the user with a "-Token" suffix and filed under
                // the users database object type, then moved to the ACCESS_TOKEN action before it
                // is logged as failed.
                var item = SKHelper.CreateItemDetails(result.UserName + "-Token", SKConstant.SiteObjectTypes[SharePointSiteObject.USERS_DB],
                SharePointSiteObject.USERS_DB, MigrationConfig, string.Empty, string.Empty, MigrateAction.CREATE,
                ItemMigrationStatus.Completed_with_errors);

                var message = $"While processing the Access Token of {result.UserName} " +
                    $" following exception occurred." +
                    $"Please revoke and reauthenticate using our secure authentication application. " +
                    $"Exception details : {ex.Message}.";
                item.Action = MigrateAction.ACCESS_TOKEN;
                SKHelper.ExceptionLog(item, MigrationConfig, ItemMigrationStatus.Failed, SaveMode.UPDATE, message, ex);
            }
            return result;
        }



        private List<SKChannelMigrationInfo> GetChannelMigrationInfo()
        {
            // Produces one entry for every configured channel resource, including entries whose
            // CanMigrate is false.
            return SlackChannelConfigurationViewModel.ChannelResources.Select(CreateSkChannelMigrationInfo).ToList();
        }

        private SKChannelMigrationInfo CreateSkChannelMigrationInfo(ChannelResource slackChannelResource)
        {
            // The Teams channel takes its name from DestName and its team from the selected team.
            // The Slack conversation is looked up by the resource id in the snapshot taken on
            // DestinationConnection; if no conversation matches, it is null.
            return new SKChannelMigrationInfo
            {
                Channel = new SKChannel
                {
                    DisplayName = slackChannelResource.DestName,
                    Description = slackChannelResource.Description,
                    KindOfChannel = slackChannelResource.KindOfChannel,
                    TeamId = TeamResourceExplorerViewModel.SelectedTeam.Id,
                    SlackUser = slackChannelResource.SlackChannelUserData
                },
                Conversation = GetSlackConversationById(slackChannelResource.Id),
                CanMigrateConversationsAsPosts = slackChannelResource.CanMigrateConversations,
                CanMigrateFiles = slackChannelResource.CanMigrateFiles
            };
        }

        private SlackChannel GetSlackConversationById(string id)
        {
            // Returns the first conversation whose id matches exactly, using case-sensitive string
            // equality, or null when none matches.
            return _rawSlackConversations.FirstOrDefault(s => s.Id.Equals(id));
        }

        /// <summary>
        /// Saves the channel migration as one scheduled item plus one master job. It does nothing,
        /// and shows no dialog, unless at least one configured channel has CanMigrate set. The item
        /// is saved first because the master job lists the item's id.
        /// </summary>
        private async Task ScheduleChannelsMigration()
        {
            if (SlackChannelConfigurationViewModel.ChannelResources.Any(s => s.CanMigrate))
            {
                bool isScheduled = true;
                ScheduleMasterItem masterJob = null;
                try
                {
                    IsBusy = true;
                    MigrationConfig.Logger.LogInfoMessage("Started: ScheduleChannelsMigration");
                    // Copies turbo mode, mappings and destination credentials into MigrationConfig
                    // before it is serialized into the scheduled item.
                    PrepareMigrationConfig();
                    await SetRootSiteUrl();
                    // Moves a schedule date that is already in the past up to now before the item
                    // is built.
                    SetScheduleTimeForMiration();
                    // The refreshed tokens end up inside the serialized additional info, so the
                    // scheduled run can use them.
                    var migrationInfo = await PrepareAndGetSlackMigrationInfo();
                    migrationInfo.ChannelMigrationInfos = GetChannelMigrationInfo();
                    migrationInfo.Team = new SKTeam()
                    {
                        Id = TeamResourceExplorerViewModel.SelectedTeam.Id,
                        DisplayName = TeamResourceExplorerViewModel.SelectedTeam.DisplayName,
                        Description = string.IsNullOrEmpty(TeamResourceExplorerViewModel.SelectedTeam.Description) ? TeamResourceExplorerViewModel.SelectedTeam.DisplayName : TeamResourceExplorerViewModel.SelectedTeam.Description
                    };
                    var scheduledItem = PrepareAndGetScheduleItem();
                    // When no parent master is selected, null != 0 compares as true in C#, so this
                    // flag is true both for a parent with a non-zero id and for no parent at all.
                    // It is false only for a parent whose id is 0.
                    scheduledItem.IsParentJobIsMasterJob = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;
                    // Stores the configured channels, mapped the same way as for an immediate run,
                    // as JSON.
                    scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(SlackChannelConfigurationViewModel.ChannelResources.Select(CreateChannelConfiguredResource));
                    scheduledItem.AditionalInfo = JsonConvert.SerializeObject(new SlackToTeamsAdditionalInfo { SlackMigrationInfo = migrationInfo });
                    scheduledItem.IsRunByMasterJob = true;
                    // Saving the item first fills scheduledItem.Id, which ScheduledItemsIds below
                    // reads.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                    // The master job groups the single item and copies the timing and recurrence
                    // from the schedule settings. With no parent, its parent id is 0 and its
                    // parent name is empty.
                    masterJob = new ScheduleMasterItem
                    {
                        Name = GetScheduleName(),
                        CreatedOn = DateTime.Now,
                        MigrationModule = MigrationModule,
                        SourceConnectionUrl = SourceConnection.SelectedSlackConnection.WorkSpace.Name,
                        DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                        PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                        ScheduledItemsIds = new List<int>() { scheduledItem.Id },
                        ScheduledJobsCount = 1,
                        ScheduledDate = scheduledItem.ScheduledDate,
                        ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                        ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ?
                            SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                        ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                        EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                        MigrationStatus = ScheduledMigrationStatus.Scheduled,
                        ScheduleInterval = SlackGlobalSettingsViewModel.IsScheduledMigration ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.OneTime
                    };
                    await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
                    MigrationConfig.Logger.LogInfoMessage("Completed: ScheduleChannelsMigration");
                }
                catch (Exception ex)
                {
                    // Any failure, including a failure while saving either record, turns the final
                    // dialog into the error dialog and keeps the tab open.
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                    // The scheduled migrations list is refreshed only on success. After the dialog
                    // is closed, the tab is closed and handed the master job.
                    if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                    var show = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                    _ = await DialogManager.ShowModalPopup(show, this);
                    if (isScheduled) EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ScheduleMasterItem = masterJob, ViewModelId = ViewModelId });
                }
            }
        }

        private string GetScheduleName()
        {
            // A custom schedule name is used only for a scheduled migration that has a non-empty
            // name. Otherwise the name is "workspace :: tenant", for example "Acme :: contoso".
            if (SlackGlobalSettingsViewModel.IsScheduledMigration && !string.IsNullOrEmpty(SlackGlobalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleName))
            {
                return SlackGlobalSettingsViewModel.ScheduleJobConfiguration?.ScheduleName;
            }
            return SourceConnection.SelectedSlackConnection.WorkSpace.Name + " :: " + TargetConnection.SelectedTeamConnection.TenantName;
        }

        /// <summary>
        /// Fills the MigrationConfig fields a scheduled run needs. A null mapping list becomes an
        /// empty list here, and the destination gets Basic credentials built from the Teams
        /// connection's displayable id and password, plus its authentication type.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            IsTurboMode = MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
            MigrationConfig.DestinationConnection.Credentials = new Basic { UserName = TargetConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = TargetConnection.SelectedTeamConnection.Password };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;
        }

        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource channelResource)
        {
            // Copies a ChannelResource into the flat ChannelConfiguredResource. The id and the
            // channel name come from the source resource, and the destination name comes from
            // DestName.
            return new ChannelConfiguredResource
            {
                id = channelResource.Resource.Id,
                ChannelName = channelResource.Resource.DisplayName,
                CanMergeNestedFolder = channelResource.CanMergeNestedFolder,
                CanMigrateConversations = channelResource.CanMigrateConversations,
                ConversationsMigrateAs = channelResource.ConversationsMigrateAs,
                CanMigrateFiles = channelResource.CanMigrateFiles,
                DestinationName = channelResource.DestName,
                KindOfChannel = channelResource.KindOfChannel,
                CanMigrate = channelResource.CanMigrate,
                Description = channelResource.Description,
                SlackChannelUserData = channelResource.SlackChannelUserData,
                IsKindOfChannelChanged = channelResource.IsKindOfChannelChanged
            };
        }

        /// <summary>
        /// Keeps the step list in line with the path. With canRemove true and all eight steps
        /// present, it removes ChannelConfiguration and shifts later steps down. With canRemove
        /// false it reinserts the step when it is missing. The default is false, so the calls in
        /// ResetScreen restore the channel path layout.
        /// </summary>
        private void AddOrRemoveChannelSettings(bool canRemove = false)
        {
            if (canRemove)
            {
                // Removal is done only while the list still has all eight steps, so repeated calls
                // with true do not renumber twice.
                if (WizardInfoViewModel.WizardSteps.Count == 8)
                {
                    // Iterates over a copy made with ToList, because the loop removes from the
                    // list it walks. Starting at index 4 covers steps 5 to 8.
                    foreach (var step in WizardInfoViewModel.WizardSteps.Skip(4).ToList())
                    {
                        if (step.TeamScreenName == SKPrivateChannelsToTeamsScreen.ChannelConfiguration.ToString())
                        {
                            WizardInfoViewModel.WizardSteps.Remove(step);
                        }
                        else
                        {
                            // Steps after the removed one move down by one: Mappings 6 to 5,
                            // Global Settings 7 to 6, Review 8 to 7.
                            step.StepNumber -= 1;
                        }
                    }
                }
                // Updated after a removal and also when no removal happened.
                WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
            }
            else
            {
                // Reinserts only when no step has the ChannelConfiguration name, so repeated calls
                // do not add duplicates. The restored step's title differs from the one in
                // GetWizardSteps.
                if (WizardInfoViewModel.WizardSteps.All(s => s.TeamScreenName != SKPrivateChannelsToTeamsScreen.ChannelConfiguration.ToString()))
                {
                    var channelsConfigStep = new WizardStep
                    {
                        Title = "Channel Configurations",
                        Description = "Plan how to migrate channels(s)",
                        StepNumber = 5,
                        TeamScreenName = SKPrivateChannelsToTeamsScreen.ChannelConfiguration.ToString()
                    };
                    // Inserted at index 4 as step 5. Every step after it is then moved up by one:
                    // 5 to 6, 6 to 7 and 7 to 8, which restores the numbering 1 to 8.
                    WizardInfoViewModel.WizardSteps.Insert(4, channelsConfigStep);
                    foreach (var step in WizardInfoViewModel.WizardSteps.Skip(5))
                    {
                        step.StepNumber += 1;
                    }
                    WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
                }
            }
        }

        /// <summary>
        /// Resolves the destination document library for a Teams channel URL on the destination
        /// site. The list helper is disposed when the lookup finishes.
        /// </summary>
        private async Task<SKListOrLibrary> GetSharedDocumentLibraryAsync(string channelUrl)
        {
            using (ISKListHelper listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                return await listHelper.GetListbyUrl(MigrationConfig.DestinationConnection,
                    MigrationConfig.DestinationConnection.SiteUrl, channelUrl);
            }
        }

        /// <summary>
        /// Clears wizard progress from CurrentScreenNumber onwards. It reads the field, not the
        /// argument. The step numbered CurrentScreenNumber keeps its flags and only gets a gray
        /// connector. Every later step is disabled, set inactive, marked not completed and grayed.
        /// </summary>
        private void ClearWizardSteps(SKPrivateChannelsToTeamsScreen currentScreenName)
        {
            // Skip(CurrentScreenNumber - 1) starts at the current step by index. With
            // CurrentScreenNumber 3 it starts at index 2 (step 3) and resets steps 4 onwards.
            foreach (var step in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == step.StepNumber)
                {
                    step.LineBrush = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    step.IsActive = step.IsEnabled = step.IsCompleted = false;
                    step.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Drops the state that depends on the choices made on the given screen, so
        /// NavigateToScreen rebuilds it. The earlier the screen, the more is cleared.
        /// </summary>
        public void ResetScreen(SKPrivateChannelsToTeamsScreen slackToTeamsScreen)
        {
            switch (slackToTeamsScreen)
            {
                // Going back to the source connection clears everything built downstream and
                // restores the ChannelConfiguration step.
                case SKPrivateChannelsToTeamsScreen.SourceConnection:
                    SlackExplorerViewModel = null;
                    TargetConnection = null;
                    TeamResourceExplorerViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    AddOrRemoveChannelSettings();
                    break;
                // A new source selection also clears the channel configuration and restores the
                // step, since the channel or file choice may change.
                case SKPrivateChannelsToTeamsScreen.SourceItems:
                    TargetConnection = null;
                    TeamResourceExplorerViewModel = null;
                    MappingsViewModel = null;
                    SlackChannelConfigurationViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    AddOrRemoveChannelSettings();
                    break;
                // A new target connection invalidates the team explorer and everything built from
                // the chosen team.
                case SKPrivateChannelsToTeamsScreen.DestinationConnection:
                    TeamResourceExplorerViewModel = null;
                    SlackChannelConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                // A new destination team invalidates its channel configuration and mappings.
                case SKPrivateChannelsToTeamsScreen.DestinationItems:
                    SlackChannelConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                // These screens clear only the permission and people mappings.
                case SKPrivateChannelsToTeamsScreen.ChannelConfiguration:
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SKPrivateChannelsToTeamsScreen.Mappings:
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                // The last three screens keep all state. The review view model is rebuilt on every
                // visit anyway.
                case SKPrivateChannelsToTeamsScreen.GlobalSettings:
                    break;
                case SKPrivateChannelsToTeamsScreen.ReviewScreen:
                    break;
                case SKPrivateChannelsToTeamsScreen.StartMigration:
                    break;
            }
        }

        private void CollapseAllControls()
        {
            // Collapses every screen control at once. The case for each screen sets only its own
            // control back to Visible.
            SourceConnectionControlVisibility = SlackExplorerViewModelVisibility = DestinationConnectionVisibility =
                SlackTeamExplorerVisibility = MappingsViewModelVisibility = GlobalSettingsViewModelVisibility =
                    SlackToTeamsReviewViewModelVisibility = SlackConfigurationViewModelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Moves one step forward or back. Going forward uses CurrentScreenNumber + 1. Going back
        /// subtracts one, or two on the file path once CurrentScreenNumber is above 5, to skip the
        /// missing configuration step. For example, 7 on the file path goes back to step number 5.
        /// The number is then mapped to a screen by GetScreenNameByStepNumber.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen(GetScreenNameByStepNumber(isPrevious ? (!_isChannelsSelectedInSource && CurrentScreenNumber > 5 ? CurrentScreenNumber - 2 : CurrentScreenNumber - 1) : CurrentScreenNumber + 1));
        }

        /// <summary>
        /// File path at start time. It follows the same pattern as StartChannelsMigration, but
        /// passes the selected Slack connection as it is, without the copied fields and without
        /// GetDBUsers, and sends the selected files to the file migrator. A scheduled migration is
        /// handed to ScheduleSlackContentMigration instead.
        /// </summary>
        public async Task StartContentMigration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                await ScheduleSlackContentMigration();
            }
            else
            {
                try
                {
                    PrepareForMigration();
                    await PrepareConfigForMigration();
                    // Started before the migrator runs and awaited after FinishAddItems in every
                    // path.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    var slackMigrationInfo = new SlackMigrationInfo
                    {
                        SlackConnection = SourceConnection.SelectedSlackConnection,
                        MicrosoftConnection = TargetConnection.SelectedTeamConnection,
                        MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage,
                        ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage,
                        CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg,
                        IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled,
                        MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate,
                        NoOfDays = SlackGlobalSettingsViewModel.NoOfDays,
                        CanAddNonExistingMembers = SlackGlobalSettingsViewModel.CanAddNonExistingMembers
                    };
                    // The destination library is resolved from the selected Teams channel's URL
                    // before the migrator is called. The explorer's current folder URL and the
                    // selected channel are also passed in.
                    using (var slackMigrator = MigrationBaseFactory.GetInstance<ISKSlackFileMigrator>())
                    {
                        await slackMigrator.MigrateContent(SlackExplorerViewModel.SelectedSlackFiles.Select(s => s.SlackFileInfo).ToList(), slackMigrationInfo,
                            await GetSharedDocumentLibraryAsync(TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel.Url),
                            TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl,
                            TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel);
                    }
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation and other failures are handled as in StartChannelsMigration.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                    MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                    MigrationStatus = MigrationStatus.Cancelled;
                    if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
                }
                catch (Exception ex)
                {
                    LogError(ex.Message, MigrateAction.CREATE, SharePointSiteObject.CHANNEL);
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex);
                    MigrationStatus = MigrationStatus.Compliance;
                }
                finally
                {
                    // Saves the report in EDIT mode whatever the outcome, then notifies, refreshes
                    // recent sessions, shows the completion dialog and disposes CancelSource.
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.EDIT });
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    ShowMigrationCompletionDialog(ActionType, true);
                    CancelSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills MigrationConfig for an immediate run: action type, source and destination web
        /// info, cancellation, turbo mode and mappings. It then creates the report and saves it
        /// once in ADD mode. Any exception is logged and swallowed, so the caller goes on even if
        /// setup stopped partway.
        /// </summary>
        private async Task PrepareConfigForMigration()
        {
            try
            {
                ActionType = MigrationConfig.ActionType = ActionType.Migration;
                // The source web info is built from a Slack client address formed from the
                // workspace id, with the workspace name as its title.
                MigrationConfig.CurrentSourceWeb = new SKWebInfo("https://app.slack.com/client/" + SourceConnection.SelectedSlackConnection.WorkSpace.Id, SourceConnection.SelectedSlackConnection.WorkSpace.Name, "");
                // Adds a trailing slash when missing, so "sites/team" becomes "sites/team/" and an
                // address that already ends in "/" stays as it is.
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl.EndsWith("/")
                        ? MigrationConfig.DestinationConnection.SiteUrl : MigrationConfig.DestinationConnection.SiteUrl + "/", MigrationConfig.DestinationConnection.SiteName);
                // Both the token and its source are stored on the config, so the migration code
                // reads its cancellation from MigrationConfig.
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                IsTurboMode = MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
                // Unlike PrepareMigrationConfig, this copies the mapping list as it is, without
                // replacing null by an empty list.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                await SetRootSiteUrl();
                // The report is initialized before its first save, and the ADD save here is what
                // later EDIT saves update.
                MigrationConfig.InitializeReport(MigrationSessionType.PermissionMapping);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.ADD
                });
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Saves the file migration as one scheduled item plus one master job. Unlike the channel
        /// version, it runs without checking for a selection, serializes the selected file infos,
        /// and stores additional info that includes the review's content item list. The dialog and
        /// close logic is the same as in ScheduleChannelsMigration.
        /// </summary>
        private async Task ScheduleSlackContentMigration()
        {
            bool isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;
                List<string> listOfDestinationIds = new List<string>();
                // Copies config fields, corrects a past schedule time, and resolves the root site
                // URL before MigrationConfig is serialized into the item.
                PrepareMigrationConfig();
                SetScheduleTimeForMiration();
                await SetRootSiteUrl();
                var scheduledItem = PrepareAndGetScheduleItem();
                // Same flag rule as in the channel version: true also when no parent master is
                // selected.
                scheduledItem.IsParentJobIsMasterJob = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;
                scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(SlackExplorerViewModel.SelectedSlackFiles.Select(s => s.SlackFileInfo).ToList());
                // Needs the review view model, which is built on every visit to the review screen.
                var migrationInfo = await PrepareAndGetSlackToTeamsAdditionalInfo();
                scheduledItem.AditionalInfo = JsonConvert.SerializeObject(migrationInfo);
                scheduledItem.IsRunByMasterJob = true;
                // Saved first so the master job can list scheduledItem.Id.
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                // Unlike the channel version, the source URL here is the workspace domain.
                masterJob = new ScheduleMasterItem
                {
                    Name = GetScheduleName(),
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    SourceConnectionUrl = SourceConnection.SelectedSlackConnection.WorkSpace.Domain,
                    DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    ScheduledItemsIds = new List<int>() { scheduledItem.Id },
                    ScheduledJobsCount = 1,
                    ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                    ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ?
                        SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                    ScheduledDate = scheduledItem.ScheduledDate,
                    ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                    StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                    EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                    MigrationStatus = ScheduledMigrationStatus.Scheduled,
                    ScheduleInterval = SlackGlobalSettingsViewModel.IsScheduledMigration ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.OneTime
                };
                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
            }
            catch (Exception ex)
            {
                // A failure shows the error dialog and leaves the tab open.
                isScheduled = false;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
                if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                var show = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                _ = await DialogManager.ShowModalPopup(show, this);
                if (isScheduled) EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ScheduleMasterItem = masterJob, ViewModelId = ViewModelId });
            }
        }

        /// <summary>
        /// Only for a scheduled migration whose date is already past. The date is moved up to now,
        /// and for a recurring interval the time of day is raised to the current time when it is
        /// earlier. For example, a daily job set for yesterday at 09:00 and saved at 14:30 gets
        /// today's date and time 14:30.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                // A date in the future is left untouched, including its time of day.
                if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;
                    // OneTime needs only the date change. Each recurring interval keeps its own
                    // time field, which is checked against the current time of day.
                    switch (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {
                        case ScheduleInterval.OneTime:
                            break;
                        case ScheduleInterval.Hourly:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Daily:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Weekly:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Monthly:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the single scheduled item from the serialized MigrationConfig and the schedule
        /// settings. The run date is the chosen date only when it is a scheduled migration and that
        /// date is more than one minute ahead; otherwise it is now plus two minutes. For example, a
        /// date 30 seconds ahead becomes now plus two minutes.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem()
        {
            var scheduledItem = new ScheduledItem
            {
                Name = SourceConnection?.SelectedSlackConnection?.WorkSpace?.Name,
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.TEAMS,
                MigrationModule = MigrationModule.SLACKPRIVATECHANNELS,
                CreatedOn = DateTime.Now,
                MigrationStatus = ScheduledMigrationStatus.Scheduled,
                ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ?
                    SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                ScheduleInterval = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                ScheduledDate = SlackGlobalSettingsViewModel.IsScheduledMigration ?
                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ?
                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2) : DateTime.Now.AddMinutes(2)
            };
            return scheduledItem;
        }

        private async Task<SlackToTeamsAdditionalInfo> PrepareAndGetSlackToTeamsAdditionalInfo()
        {
            // Combines the migration info, including refreshed tokens, with the current folder
            // URL, the selected channel, the serialized import options and a copy of the review's
            // content items.
            var slackToTeamsAdditionalInfo = new SlackToTeamsAdditionalInfo();
            slackToTeamsAdditionalInfo.SlackMigrationInfo = await PrepareAndGetSlackMigrationInfo();
            slackToTeamsAdditionalInfo.FolderUrl = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl;
            slackToTeamsAdditionalInfo.ImportCopyOptionsMessage = SerializationHelper.Serialize(SlackGlobalSettingsViewModel.ImportCopyOptionsMessage);
            slackToTeamsAdditionalInfo.SelectedChannel = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel;
            slackToTeamsAdditionalInfo.IsContentMigration = true;
            slackToTeamsAdditionalInfo.ContentItemsInfo = SlackToTeamsReviewViewModel.ContentItemsInfo.ToList();
            return slackToTeamsAdditionalInfo;
        }
        /// <summary>
        /// Picks the parent for a job from the jobs already created. With fewer jobs than
        /// parallelJobsCount, the result is the default pair with key 0 and value null. Otherwise
        /// it is the element at index Count - parallelJobsCount; for example 5 jobs and 3 in
        /// parallel give index 2.
        /// </summary>
        private KeyValuePair<int, string> GetParentDetails(Dictionary<int, string> jobs, int parallelJobsCount)
        {
            return jobs.Count < parallelJobsCount ? new KeyValuePair<int, string>() : jobs.ElementAt(jobs.Count - parallelJobsCount);
        }

        /// <summary>
        /// Fills a per-channel scheduled item that runs three minutes from now as a one-time job,
        /// with start, end, creation and run dates all equal. For the first three items (count up
        /// to 3) the parent is the selected master parent, or 0 and an empty name when none is
        /// selected. Later items take the parent passed in parentItemDetails.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem(ScheduledItem scheduledItem, ChannelResource channelResource, KeyValuePair<int, string> parentItemDetails, int count)
        {
            var scheduleDate = DateTime.Now.AddMinutes(3);
            scheduledItem.Name = channelResource.Resource.DisplayName;
            scheduledItem.ScheduledDate = scheduleDate;
            scheduledItem.CreatedOn = scheduleDate;
            scheduledItem.ParentName = count <= 3 ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ?
                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty : parentItemDetails.Value;
            scheduledItem.ParentId = count <= 3 ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0 : parentItemDetails.Key;
            // The one-time config always records parentItemDetails, even for the first three
            // items. A null parent name is stored as an empty string.
            scheduledItem.ScheduleConfig = JsonConvert.SerializeObject(new OneTime { ParentId = parentItemDetails.Key, ParentName = parentItemDetails.Value ?? string.Empty });
            scheduledItem.StartsFrom = scheduleDate;
            scheduledItem.EndsOn = scheduleDate;
            return scheduledItem;
        }

        /// <summary>
        /// Maps a step number to a screen. Number 9, or number 8 when only seven steps remain, is
        /// one past the last step and means StartMigration. Otherwise the step with that number is
        /// found and its name is parsed. When no step matches, TryParse gets null, fails, and the
        /// enum's default value is returned.
        /// </summary>
        private SKPrivateChannelsToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            if (number == 9
                || WizardInfoViewModel.WizardSteps.Count == 7 && number == 8)
                return SKPrivateChannelsToTeamsScreen.StartMigration;
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number)?.TeamScreenName, out SKPrivateChannelsToTeamsScreen value);
            return value;
        }

        /// <summary>
        /// Returns the screen for a step name only if a step with that name is in the list. A name
        /// that is not there, such as ChannelConfiguration after it was removed, gives the enum's
        /// default value.
        /// </summary>
        private SKPrivateChannelsToTeamsScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name)?.TeamScreenName, out SKPrivateChannelsToTeamsScreen value);
            return value;
        }

        /// <summary>
        /// Handles navigation requests from child view models and the step bar for this wizard
        /// only. A screen name, when given, wins over a number. On the file path a step number
        /// above 5 is reduced by one before the lookup; for example 6 becomes step 5.
        /// </summary>
        public void Handle(Cyrenex.SPMigrator.WPF.App.Messages.NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen(string.IsNullOrEmpty(message.ScreenName) ? GetScreenNameByStepNumber(!_isChannelsSelectedInSource && message.ScreenNumber > 5 ? message.ScreenNumber - 1 : message.ScreenNumber) :
                    GetScreenNameByName(message.ScreenName));
            }
        }

        /// <summary>
        /// Closing the migration complete dialog ends the session: the report is set to null, the
        /// dialog is hidden, and the tab is asked to close. Closing the action failure dialog only
        /// hides it.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage() { MigrationModule = MigrationModule, ViewModelId = ViewModelId });
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Async void, started from Handle(OperationMessage). Only the Right position collects
        /// selected rows, the list and the content factory from the Teams item explorer. For any
        /// other position nothing is selected and the method only clears the busy state at the end.
        /// </summary>
        public async void DeleteItem(ExplorerPosition explorerPosition)
        {
            try
            {
                List<DataRow> selectedItems = null;
                ISPDataProvider spContentFactory = null;
                SKListOrLibrary currentList = null;
                string errorMsg = string.Empty;
                if (explorerPosition == ExplorerPosition.Right)
                {
                    selectedItems = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources;
                    spContentFactory = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SrcContentFactory;
                    currentList = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList;
                }
                if (selectedItems != null && selectedItems.Count > 0)
                {
                    IsBusy = true;
                    // Nothing changes unless the user confirms with OK in the dialog.
                    MetroDialogResult result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm,
                        "Items will be permanently deleted.Are you sure you want to continue ?"), this);
                    if (result == MetroDialogResult.Ok)
                    {
                        try
                        {
                            BusyMessage = "Please wait while deleting the items...";
                            var itemUrls = new Dictionary<string, string>();
                            foreach (var item in selectedItems)
                            {
                                // Each selected row's "ows_fileref" value becomes a key and its
                                // "ID" value the paired value. Dictionary.Add throws on a repeated
                                // key, which the catch below shows in the exception dialog.
                                itemUrls.Add(Convert.ToString(item["ows_fileref"]), Convert.ToString(item["ID"]));
                            }
                            if (!string.IsNullOrEmpty(errorMsg))
                                await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null, errorMsg), this);

                        }
                        catch (Exception ex)
                        {
                            // Keeping the error text stops the item explorer from being refreshed
                            // below.
                            errorMsg = ex.Message;
                            _ = await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null, SKHelper.GetExceptionMessage(ex)), this);
                            MigrationConfig.Logger.LogException(ex);
                        }
                        finally
                        {
                            BusyMessage = string.Empty;
                            IsBusy = false;
                        }
                    }
                    // The Teams item explorer reloads its view and items only when no error
                    // occurred, and also when the user did not confirm.
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        if (explorerPosition == ExplorerPosition.Left)
                        {
                            await TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.FetchViewDetailsAndItems();
                        }
                        else
                        {
                            await TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.FetchViewDetailsAndItems();
                        }
                    }
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);

            }
            finally
            {
                BusyMessage = string.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Applies busy messages meant for this wizard. While a navigation is running, a message
        /// that clears the busy state is ignored, so the overlay stays until NavigateToScreen's
        /// finally block clears it; a message that sets the busy state always applies. An empty
        /// message text shows "Please wait...".
        /// </summary>
        public override void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                if (!(_isNavigatingToScreen && !message.IsBusy))
                {
                    IsBusy = message.IsBusy;
                }
                BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
            }
        }

        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                // The screen number in the message is cast straight to the screen enum. State is
                // reset for that screen, then ClearWizardSteps clears steps based on the current
                // CurrentScreenNumber.
                ResetScreen((SKPrivateChannelsToTeamsScreen)message.CurrentScreenNumber);
                ClearWizardSteps((SKPrivateChannelsToTeamsScreen)message.CurrentScreenNumber);
            }
        }

        /// <summary>
        /// Routes operation requests for this wizard to DeleteItem, which is async void, so this
        /// handler returns before the work finishes.
        /// </summary>
        public void Handle(OperationMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                DeleteItem(message.ExplorerPosition);
            }
        }
    }
}
