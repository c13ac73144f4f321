/*
 * Runs a wizard that moves Slack content into Microsoft Teams, either as whole channels or as
 * selected files placed in a Teams channel folder. NavigateToScreen is the one route between
 * screens: it marks the wizard step, builds the child view model for that screen the first time it
 * is reached, and shows it. Navigation messages, NavigateToNextScreen and failure recovery all end
 * up there. The source mode read from the Slack explorer decides whether the channel configuration
 * step exists, which shifts the numbers of the later steps by one. At the last screen the code
 * either runs the migration now, with a background listener that is awaited after FinishAddItems,
 * or saves a scheduled item plus a master job to the migration history. ResetScreen drops the
 * child view models that depend on an earlier choice, so they are rebuilt from the new selection.
 */
using Autofac;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Graph;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Listens for navigation, reset, dialog-close and explorer operation messages from the event
    /// aggregator; each handler compares the message's ViewModelId with this tab's id so that
    /// messages meant for other open wizard tabs are ignored.
    /// </summary>
    public class SlackContentsToTeamsViewModel : SlackToTeamsBase,
        IHandle<NavigationMessage>,
        IHandle<ResetTeamValuesMessage>,
        IHandle<CloseDialogMessage>,
        IHandle<OperationMessage>
    {
        #region Controls

        /// <summary>
        /// Source explorer for the selected Slack workspace, created on the first visit to
        /// SourceItems. Its IsRollUpEnabled flag picks channel or file mode, and its selected
        /// channels and files feed the later screens.
        /// </summary>
        private SlackExplorerViewModel _slackExplorerViewModel;
        public SlackExplorerViewModel SlackExplorerViewModel
        {
            get { return _slackExplorerViewModel; }
            set
            {
                _slackExplorerViewModel = value;
                NotifyOfPropertyChange(() => SlackExplorerViewModel);
            }
        }

        /// <summary>
        /// Every visibility flag starts collapsed. CollapseAllControls collapses all of them again
        /// before each navigation, so only the control of the current screen is shown.
        /// </summary>
        private Visibility _slackExplorerViewModelVisibility = Visibility.Collapsed;
        public Visibility SlackExplorerViewModelVisibility
        {
            get { return _slackExplorerViewModelVisibility; }
            set
            {
                _slackExplorerViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackExplorerViewModelVisibility);
            }
        }

        /// <summary>
        /// Target team picker, created on the first visit to DestinationItems and only when the
        /// tenant passes the license check. Its SelectedTeam and TeamItemsExplorerViewModel feed
        /// channel configuration, the migrators and item deletion.
        /// </summary>
        private TeamResourceExplorerViewModel _teamResourceExplorerViewModel;
        public TeamResourceExplorerViewModel TeamResourceExplorerViewModel
        {
            get { return _teamResourceExplorerViewModel; }
            set
            {
                _teamResourceExplorerViewModel = value;
                NotifyOfPropertyChange(() => TeamResourceExplorerViewModel);
            }
        }

        /// <summary>
        /// Visibility of the team picker screen (DestinationItems); collapsed together with the
        /// others by CollapseAllControls.
        /// </summary>
        private Visibility _slackTeamExplorerVisibility = Visibility.Collapsed;
        public Visibility SlackTeamExplorerVisibility
        {
            get { return _slackTeamExplorerVisibility; }
            set
            {
                _slackTeamExplorerVisibility = value;
                NotifyOfPropertyChange(() => SlackTeamExplorerVisibility);
            }
        }

        /// <summary>
        /// Per-channel settings screen, used only in channel mode. Its ChannelResources list is the
        /// single source of per-channel choices for both the immediate and the scheduled channel
        /// migration.
        /// </summary>
        private SlackChannelConfigurationViewModel _slackChannelConfigurationViewModel;
        public SlackChannelConfigurationViewModel SlackChannelConfigurationViewModel
        {
            get { return _slackChannelConfigurationViewModel; }
            set
            {
                _slackChannelConfigurationViewModel = value;
                NotifyOfPropertyChange(() => SlackChannelConfigurationViewModel);
            }
        }

        /// <summary>
        /// Visibility of the channel configuration screen; collapsed together with the others by
        /// CollapseAllControls.
        /// </summary>
        private Visibility _slackConfigurationViewModelVisibility = Visibility.Collapsed;
        public Visibility SlackConfigurationViewModelVisibility
        {
            get { return _slackConfigurationViewModelVisibility; }
            set
            {
                _slackConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackConfigurationViewModelVisibility);
            }
        }
        #endregion Controls
        #region Properties

        /// <summary>
        /// Tab title built on every read, with TabToolTip set to the same text as a side effect.
        /// Connection names fall back to Constant.Source and Constant.Target until connections are
        /// chosen, which is why NotifyOfPropertyChange on DisplayName is raised after each
        /// connection step.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var sourceName = SourceConnection?.SelectedSlackConnection?.WorkSpace.Name ?? Constant.Source;
                var destName = TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target;
                var reportId = MigrationConfig?.Report?.Id;
                // A report id is put in front only when it is set and not Guid.Empty. Without one
                // the text is "workspace - tenant"; with one it becomes "id - workspace - tenant".
                var str = (reportId.HasValue && reportId.Value != Guid.Empty) ? $"{reportId.Value} - {sourceName} - {destName}" : sourceName + " - " + destName;
                TabToolTip = str;
                return str;
            }
        }
        #endregion Properties


        /// <summary>
        /// True when the Slack explorer was left with roll-up off (channel mode), false in file
        /// mode. It is set each time DestinationConnection is entered and is read by the
        /// back-navigation arithmetic, the review screen and the start step.
        /// </summary>
        private bool _isChannelsSelectedInSource;
        /// <summary>
        /// Snapshot of the explorer's conversations, taken only when TargetConnection is first
        /// created. GetSlackConversationById resolves each configured channel's conversation from
        /// this list.
        /// </summary>
        private List<SlackChannel> _rawSlackConversations;
        /// <summary>
        /// Subscribes before anything else so the Handle methods receive messages, sets the Teams
        /// module on both this object and MigrationConfig, builds the eight-step wizard and opens
        /// the first screen. NavigateToScreen is async void, so the constructor returns before that
        /// screen finishes loading.
        /// </summary>
        public SlackContentsToTeamsViewModel(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager) : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            EventAggregator.Subscribe(this);
            MigrationModule = MigrationModule.MsTeams;
            MigrationConfig.MigrationModule = MigrationModule.MsTeams;

            // The step list passed here is the same collection that AddOrRemoveChannelSettings
            // later edits in place.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig, ConnectionCategory.Slack == ConnectionCategory.Microsoft);
            NavigateToScreen(SlackContentsToTeamsScreen.SourceConnection);
        }

        /// <summary>
        /// Eight steps, numbered 1 to 8 in list order. Each TeamScreenName is the name of an enum
        /// member, because GetScreenNameByStepNumber and GetScreenNameByName turn it back into the
        /// enum with Enum.TryParse; titles and descriptions can change freely, but these names must
        /// match. Step 5 is taken out in file mode.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>()
            {
                new WizardStep() { Title = "Connect Slack",Description = "Connect to your slack",StepNumber = 1, TeamScreenName=SlackContentsToTeamsScreen.SourceConnection.ToString() },
                new WizardStep(){ Title = "Choose Source Content",Description = "Choose channels or files to migrate",StepNumber = 2, TeamScreenName = SlackContentsToTeamsScreen.SourceItems.ToString() },
                new WizardStep(){ Title = "Connect Destination",Description = "Connect to your target tenant",StepNumber = 3, TeamScreenName = SlackContentsToTeamsScreen.DestinationConnection.ToString() },
                new WizardStep(){ Title = "Select Target Location",Description = "Choose team or channel/folder where we migrate the content",StepNumber = 4,TeamScreenName=SlackContentsToTeamsScreen.DestinationItems.ToString()},
                new WizardStep(){ Title = "Content Configurations",Description = "Plan how to migrate channel(s) or file(s)",StepNumber = 5,TeamScreenName=SlackContentsToTeamsScreen.ChannelConfiguration.ToString()},
                new WizardStep(){ Title = "Mappings",Description="Plan your mappings",StepNumber=6,TeamScreenName=SlackContentsToTeamsScreen.Mappings.ToString() },
                new WizardStep(){ Title = "Global Settings", Description="Plan your global settings", StepNumber = 7, TeamScreenName=SlackContentsToTeamsScreen.GlobalSettings.ToString() },
                new WizardStep(){ Title = "Review", Description = "Review and start your migration",StepNumber = 8,TeamScreenName=SlackContentsToTeamsScreen.ReviewScreen.ToString(),IsLastRecord=true },
            };
        }


        /// <summary>
        /// Updates the wizard flags for the screen being opened. When CurrentScreenNumber is
        /// greater than the target's enum value, the move is treated as backwards: only the active
        /// flag moves and the connector of the step before is turned white. Otherwise the target
        /// step is enabled (an enabled step stays enabled) and the step before it is marked
        /// completed. WizardSteps[StepNumber - 2] depends on the list staying in StepNumber order
        /// from 1 with no gaps; for example, activating step 6 in channel mode marks index 4, step
        /// 5, as completed.
        /// </summary>
        public void ActivateScreen(SlackContentsToTeamsScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // Exactly one step becomes active: the one whose screen name maps to the
                    // target screen.
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // The check keeps steps that were enabled on earlier visits clickable, so the
                    // user can still jump back to them.
                    if (!step.IsEnabled)
                    {
                        step.IsEnabled = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    }

                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        var prevStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        prevStep.LineBrush = new SolidColorBrush(Colors.White);
                        prevStep.IsCompleted = true;
                    }
                }
            }

        }

        /// <summary>
        /// True while NavigateToScreen is running. Handle(BusyMessage) reads it so that a child
        /// view model cannot switch off the busy indicator in the middle of a screen load.
        /// </summary>
        bool _isNavigatingToScreen = false;
        /// <summary>
        /// Extra text set by FillConnection or AddOwnerIfNotExists just before they rethrow. It is
        /// passed to SwitchToPreviousView and cleared at the start of every navigation so an old
        /// message is not reused.
        /// </summary>
        string _customExceptionMessage = string.Empty;
        /// <summary>
        /// Single entry point for changing screens. It is async void, so callers never wait for it
        /// and every exception is handled here. Each screen's child view model is built only when
        /// it is null, which keeps the user's selections when a screen is revisited. Any failure
        /// goes through the catch below, which moves the wizard back one screen.
        /// </summary>
        private async void NavigateToScreen(SlackContentsToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                _isNavigatingToScreen = true;
                _customExceptionMessage = string.Empty;
                // ActivateScreen must run before CurrentScreenNumber is overwritten, because it
                // compares the old value with the target to tell a forward move from a backward
                // one.
                ActivateScreen(screenName);
                CurrentScreenNumber = (int)screenName;
                SlackExplorerViewModel?.ClearSearchText();
                SlackChannelConfigurationViewModel?.ClearSearchText();
                TeamResourceExplorerViewModel?.ClearSearchText();
                switch (screenName)
                {
                    case SlackContentsToTeamsScreen.SourceConnection:
                        // The connection control is created once; its last argument is the screen
                        // number it asks for when the user moves on.
                        if (SourceConnection == null)
                        {
                            SourceConnection = new SlackConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, DialogManager,ViewModelId,(int)SlackContentsToTeamsScreen.SourceItems);
                            SourceConnection.LoadConnections();
                        }
                        SourceConnection?.ClearSearchText();
                        SourceConnectionControlVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.SourceItems:
                        if (SlackExplorerViewModel == null)
                        {
                            // Raised here because a Slack connection has just been chosen, so the
                            // tab title can now show the workspace name.
                            NotifyOfPropertyChange(() => DisplayName);
                            SlackExplorerViewModel = new SlackExplorerViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackContentsToTeamsScreen.DestinationConnection, SourceConnection.SelectedSlackConnection);
                            await SlackExplorerViewModel.LoadResources();
                        }
                        SlackExplorerViewModel?.ClearSearchText();
                        SlackExplorerViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.DestinationConnection:
                        // The mode is read each time this screen is entered, so going back to
                        // SourceItems and toggling roll-up changes the mode and, through the next
                        // call, the wizard's step list.
                        _isChannelsSelectedInSource = SlackExplorerViewModel.IsRollUpEnabled ? false : true;
                        // In file mode the ChannelConfiguration step is removed; in channel mode
                        // it is put back if it is missing.
                        AddOrRemoveChannelSettings(!_isChannelsSelectedInSource);
                        if (TargetConnection == null)
                        {
                            // The conversations are copied only when TargetConnection is first
                            // made. ResetScreen for SourceConnection or SourceItems sets
                            // TargetConnection to null, so the next visit here takes a fresh copy.
                            _rawSlackConversations = SlackExplorerViewModel.SlackConversations;
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Target, ViewModelId, (int)SlackContentsToTeamsScreen.DestinationItems, DialogManager);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnection?.ClearSearchText();
                        DestinationConnectionVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.DestinationItems:
                        // When IsBrowserAuthCookiesExpired reports true for the chosen tenant, the
                        // user is sent back one screen instead of loading teams.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            break;
                        }
                        if (TeamResourceExplorerViewModel == null)
                        {
                            // Without a license the wizard goes back one screen and the method
                            // returns; the finally block still clears the busy flags.
                            var hasLicense = await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection);
                            if (hasLicense)
                            {
                                NotifyOfPropertyChange(() => DisplayName);
                                // The next screen follows the source mode: channel mode goes to
                                // ChannelConfiguration, file mode to Mappings.
                                var nextScreenNumber = _isChannelsSelectedInSource ? (int)SlackContentsToTeamsScreen.ChannelConfiguration : (int)SlackContentsToTeamsScreen.Mappings;
                                TeamResourceExplorerViewModel = new TeamResourceExplorerViewModel(EventAggregator, MigrationBaseFactory, ExplorerPosition.Target, ViewModelId, TargetConnection.SelectedTeamConnection, nextScreenNumber, true)
                                {
                                    Title = "Choose Content",
                                    ScreenDescription = "Choose the team where we migrate the selected channels.",
                                    AllowMultiResourceSelection = false
                                };
                                // The explorer gets the source mode as well; in file mode it also
                                // shows the warning text next to its Next button.
                                TeamResourceExplorerViewModel.IsChannelSelectedInSource = _isChannelsSelectedInSource;
                                if (!TeamResourceExplorerViewModel.IsChannelSelectedInSource)
                                    TeamResourceExplorerViewModel.NextWarningMsgVisibility = Visibility.Visible;
                                await TeamResourceExplorerViewModel.FetchTeamsAsync();
                            }
                            else
                            {
                                NavigateToNextScreen(true);
                                return;
                            }
                        }
                        TeamResourceExplorerViewModel?.ClearSearchText();
                        SlackTeamExplorerVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.ChannelConfiguration:
                        // The same cookie check as DestinationItems; when it reports true, the
                        // user returns to the team picker.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            break;
                        }
                        // Built only once per team choice; ResetScreen for DestinationItems or
                        // earlier sets it to null so that a new team is loaded.
                        if (SlackChannelConfigurationViewModel == null)
                        {
                            // Runs before the configuration view model is created. If it fails, it
                            // sets the owner message and rethrows, so the catch block returns the
                            // user to the team picker.
                            await AddOwnerIfNotExists();
                            // Receives a copy of the selected Slack channels, Mappings as the
                            // screen to move on to, and the chosen team's display name.
                            SlackChannelConfigurationViewModel = new SlackChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory,
                                ViewModelId, SlackExplorerViewModel.SelectedSlackChannels.ToList(), false, true,(int)SlackContentsToTeamsScreen.Mappings, false, TeamResourceExplorerViewModel.SelectedTeam.DisplayName);
                            await SlackChannelConfigurationViewModel.FetchTeamsChannels(TeamResourceExplorerViewModel.SelectedTeam.Id, TargetConnection.SelectedTeamConnection);
                            // Validation runs on the thread pool but is awaited, so the screen is
                            // shown only after the channels have been checked.
                            await Task.Run(() => SlackChannelConfigurationViewModel.ValidateChannels());
                        }
                        SlackChannelConfigurationViewModel?.ClearSearchText();
                        SlackConfigurationViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.Mappings:
                        // FillConnection runs first so the target explorer's connection is filled
                        // before the two data providers are made from the factory's source
                        // connection and MigrationConfig's destination connection.
                        if (MappingsViewModel is null)
                        {
                            await FillConnection(screenName);
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator, SPContentFactory(
                                                MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                                MigrationBaseFactory,0,(int)SlackContentsToTeamsScreen.GlobalSettings, false,SourceConnection.SelectedSlackConnection)
                            {
                                PermissionMsVisibility = Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                            // Saved mappings are loaded before the content, so both are in place
                            // when the screen appears.
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                        }
                        // Runs on every visit, even when the view model is reused: both search
                        // boxes are emptied and the empty user or group entries are set again.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.GlobalSettings:
                        // Created once; later visits keep the user's settings. It moves on to
                        // ReviewScreen and is told whether an Azure connection exists.
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackContentsToTeamsScreen.ReviewScreen, HasAzureConection);
                        }
                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.ReviewScreen:
                        // Rebuilt on every visit, unlike the other screens, so the review always
                        // shows the current choices. Channel mode passes the configured channels;
                        // file mode passes the file names, the Slack channel name and the target
                        // channel name.
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackContentsToTeamsScreen.StartMigration, SlackGlobalSettingsViewModel, true);
                        SlackToTeamsReviewViewModel.IsContentChannelMigration = _isChannelsSelectedInSource;
                        if (_isChannelsSelectedInSource)
                            SlackToTeamsReviewViewModel.ChannelResources = SlackChannelConfigurationViewModel.ChannelResources.ToList();
                        else
                            SlackToTeamsReviewViewModel.PrepareFilesInfo(SlackExplorerViewModel.SelectedSlackFiles.Select(s => s.SlackFileInfo.Name).ToList(), SlackExplorerViewModel.SelectedChannel.Resource.DisplayName, TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel.DisplayName);
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();
                        SlackToTeamsReviewViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.StartMigration:
                        // If the cookie check reports true at start time, the wizard goes back to
                        // DestinationConnection. CurrentScreenNumber is set first, because
                        // ClearWizardSteps uses it as the point from which steps are reset; the
                        // later child view models are dropped so they are rebuilt after
                        // reconnecting.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            CurrentScreenNumber = (int)SlackContentsToTeamsScreen.DestinationConnection;
                            ResetScreen(SlackContentsToTeamsScreen.DestinationConnection);
                            ClearWizardSteps(SlackContentsToTeamsScreen.DestinationConnection);
                            NavigateToScreen(SlackContentsToTeamsScreen.DestinationConnection);
                            break;
                        }
                        // When the disk space check returns false, the user stays in the wizard
                        // and is returned to the review screen.
                        if (await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            // The mode chosen in the Slack explorer picks the migrator: channels
                            // through StartChannelsMigration, files through StartContentMigration.
                            if (_isChannelsSelectedInSource)
                                await StartChannelsMigration();
                            else
                                await StartContentMigration();
                        }
                        else
                            NavigateToNextScreen(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                // On failure CurrentScreenNumber is set to one below the failed screen's value
                // before SwitchToPreviousView drops that screen's state and navigates back.
                MigrationConfig?.Logger.LogException(ex);
                CurrentScreenNumber = (int)screenName - 1;
                SwitchToPreviousView(ex, screenName,_customExceptionMessage);
            }
            finally
            {
                // Runs on every exit, including the early return and the break statements above,
                // so the busy indicator never stays on after a navigation.
                _isNavigatingToScreen = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the target explorer's connection only when its TeamItemsExplorerViewModel has
        /// not been created yet. On failure it stores a message saying ownership takes time to
        /// apply, then rethrows so NavigateToScreen's catch shows it with the error text.
        /// </summary>
        private async Task FillConnection(SlackContentsToTeamsScreen screenName)
        {
            try
            {
                if (TeamResourceExplorerViewModel.TeamItemsExplorerViewModel == null)
                    await TeamResourceExplorerViewModel.FetchAndFillConnection(true);

            }
            catch (Exception ex)
            {
                _customExceptionMessage = "It will take some time to reflect current user as owner. please try after some time";
                throw ex;
            }
        }

        /// <summary>
        /// Asks the Teams data provider to add the connected user as an owner of the chosen team,
        /// passing the connection, the team id and the connection's UniqueId. The provider is
        /// disposed after the call; on failure the owner message is stored and the exception
        /// rethrown.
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
        /// Clears the state that ResetScreen lists for the failed screen, collapses all controls
        /// and opens the previous screen. In file mode a failure on Mappings goes to
        /// DestinationItems, because ChannelConfiguration is not in that flow. The error is
        /// published as msg + "-" + exception text; with an empty msg that is "-" followed by the
        /// exception message. NavigateToScreen is not awaited, so the message is published while
        /// the previous screen is still loading.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, SlackContentsToTeamsScreen teamScreen, string msg = "")
        {
            ResetScreen(teamScreen);
            CollapseAllControls();
            NavigateToScreen(!_isChannelsSelectedInSource && teamScreen == SlackContentsToTeamsScreen.Mappings ? SlackContentsToTeamsScreen.DestinationItems : (SlackContentsToTeamsScreen)((int)teamScreen - 1));
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = msg + "-" + SKHelper.GetExceptionMessage(ex) });
        }


        /// <summary>
        /// Runs the channel migration now, or hands it to ScheduleChannelsMigration; that early
        /// return happens before the try, so no report or completion dialog is produced for
        /// scheduled runs. The listener task starts before the migrator produces items, and every
        /// path calls FinishAddItems before awaiting the listener so it can finish. The finally
        /// block always saves the report, shows the completion dialog and disposes CancelSource.
        /// </summary>
        private async Task StartChannelsMigration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                await ScheduleChannelsMigration();
                return;
            }
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartChannelsMigration");
                // PrepareForMigration and PrepareConfigForMigration set up MigrationConfig,
                // including the cancellation token and the first saved report, before any item is
                // migrated.
                PrepareForMigration();
                await PrepareConfigForMigration();
                NotifyOfPropertyChange(() => DisplayName);
                // The listener must be running before MigrateChannels starts adding items for it
                // to consume.
                BlockingCollectionHandle = Task.Run(StartListening);
                var migrationInfo = PrepareAndGetSlackMigrationInfo();

                migrationInfo.ChannelMigrationInfos = GetChannelMigrationInfo();
                // When the team description is empty, the display name is used instead; for
                // example, a team with an empty description gets its name as the description.
                migrationInfo.Team = new SKTeam { Id = TeamResourceExplorerViewModel.SelectedTeam.Id, DisplayName = TeamResourceExplorerViewModel.SelectedTeam.DisplayName,Description=!string.IsNullOrEmpty(TeamResourceExplorerViewModel.SelectedTeam.Description)? TeamResourceExplorerViewModel.SelectedTeam.Description : TeamResourceExplorerViewModel.SelectedTeam.DisplayName };

                // Both this list and migrationInfo.ChannelMigrationInfos come from the same
                // ChannelResources, so they are in the same order and include channels whose
                // CanMigrate is false.
                var channelConfiguredResources = new List<ChannelConfiguredResource>(
                    SlackChannelConfigurationViewModel.ChannelResources.Select(CreateChannelConfiguredResource)
                );
                using (ISlackToTeamsImporter migrator = MigrationBaseFactory.GetInstance<ISlackToTeamsImporter>())
                {
                    // The migrator runs on the thread pool so the UI thread stays free; it is
                    // disposed when the call ends.
                    await Task.Run(()=>migrator.MigrateChannels(channelConfiguredResources, migrationInfo));
                }
                // Marks the end of added items so the listener can drain what is left and finish
                // before the status is read.
                MigrationConfig.FinishAddItems();
          
                await BlockingCollectionHandle;

                // The final status is taken from MigrationConfig only after the listener has
                // processed every item.
                SetMigrationStatusFromConfig();

                MigrationConfig.Logger.LogInfoMessage("Completed: StartChannelsMigration");
            }
            catch (OperationCanceledException)
            {
                // Cancellation: the listener is drained first, then the report is marked Stopped
                // and the status Cancelled; CnvrtStartedToCancel runs only when
                // IsCancelledByBehaviour is set.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                MigrationConfig.Report.Status = MigrationConclusion.Stopped;
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Any other failure is logged as SkippedV2 against the Teams object, then the
                // listener is drained and the status set to Failure.
                LogError(ex.Message, MigrateAction.SkippedV2, SharePointSiteObject.Teams);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failure;
            }
            finally
            {
                // Saved in Edit mode because PrepareConfigForMigration already added this report
                // at the start.
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Edit });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType);
                CancelSource.Dispose();
            }
        }


        /// <summary>
        /// Builds the settings shared by the channel run and both scheduled runs. The Slack
        /// connection is a new object that copies only seven properties of the selected one, and
        /// the Teams connection and global settings values are attached as they are. The immediate
        /// file migration does not use this method; it builds its own info from the selected
        /// connection and leaves CanAddNonExistingMembers unset.
        /// </summary>
        private SlackMigrationInfo PrepareAndGetSlackMigrationInfo()
        {
            SlackConnection updatedSlackConnection = new SlackConnection()
            {
                AdminUser = SourceConnection.SelectedSlackConnection.AdminUser,
                AppId = SourceConnection.SelectedSlackConnection.AppId,
                ConnectedDate = SourceConnection.SelectedSlackConnection.ConnectedDate,
                CurrentUser = SourceConnection.SelectedSlackConnection.CurrentUser,
                IsMenuButtonChecked = SourceConnection.SelectedSlackConnection.IsMenuButtonChecked,
                IsThrottledOrServiceUnavailable = SourceConnection.SelectedSlackConnection.IsThrottledOrServiceUnavailable,
                WorkSpace = SourceConnection.SelectedSlackConnection.WorkSpace,
            };
            var migrationInfo = new SlackMigrationInfo
            {
                SlackConnection = updatedSlackConnection,
                MicrosoftConnection = TargetConnection.SelectedTeamConnection,
                MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage,
                ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage,
                CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled,
                MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate,
                NoOfDays = SlackGlobalSettingsViewModel.NoOfDays,
                CanAddNonExistingMembers = SlackGlobalSettingsViewModel.CanAddNonExistingMembers
            };
            return migrationInfo;
        }

        /// <summary>
        /// Creates one entry per ChannelResource, in list order; resources are not filtered by
        /// CanMigrate here.
        /// </summary>
        private List<SKChannelMigrationInfo> GetChannelMigrationInfo()
        {

            return SlackChannelConfigurationViewModel.ChannelResources.Select(CreateSkChannelMigrationInfo).ToList();
        }

        /// <summary>
        /// The target channel is named after DestName, and its description falls back to DestName
        /// when the resource has none. TeamId comes from the team picker, and the conversation is
        /// looked up by the source channel id in the snapshot.
        /// </summary>
        private SKChannelMigrationInfo CreateSkChannelMigrationInfo(ChannelResource slackChannelResource)
        {
            var skChannelMigrationInfo = new SKChannelMigrationInfo
            {
                Channel = new SKChannel
                {
                    DisplayName = slackChannelResource.DestName,
                    Description = !string.IsNullOrEmpty(slackChannelResource.Description) ? slackChannelResource.Description : slackChannelResource.DestName,
                    KindOfChannel = slackChannelResource.KindOfChannel,
                    TeamId = TeamResourceExplorerViewModel.SelectedTeam.Id,
                    SlackUser = slackChannelResource.SlackChannelUserData,
                },
                Conversation = GetSlackConversationById(slackChannelResource.Id),
                CanMigrateConversationsAsPosts = slackChannelResource.CanMigrateConversations,
                CanMigrateFiles = slackChannelResource.CanMigrateFiles
            };

            return skChannelMigrationInfo;
        }

        /// <summary>
        /// Case-sensitive, ordinal match on the id. It returns null when no conversation in the
        /// snapshot has that id.
        /// </summary>
        private SlackChannel GetSlackConversationById(string id)
        {
            return _rawSlackConversations.FirstOrDefault(s => s.Id.Equals(id));
        }

        /// <summary>
        /// Saves a scheduled channel job only when at least one configured channel has CanMigrate
        /// set; otherwise nothing is saved and no dialog appears. The scheduled item is saved
        /// before the master job because the master job is built afterwards from scheduledItem.Id.
        /// The finally block always shows a result dialog, and only a successful save refreshes the
        /// scheduled list and closes the tab with the master job.
        /// </summary>
        private async Task ScheduleChannelsMigration()
        {
            if (SlackChannelConfigurationViewModel.ChannelResources.Any(s => s.CanMigrate))
            {
                var isScheduled = true;
                ScheduleMasterItem masterJob = null;
                try
                {
                    IsBusy = true;

                    MigrationConfig.Logger.LogInfoMessage("Started: ScheduleChannelsMigration");
                    // MigrationConfig must be complete here, because PrepareAndGetScheduleItem
                    // serializes it a few lines later.
                    PrepareMigrationConfig();
                    await SetRootSiteUrl();
                    // Moves a past schedule date and time forward before the scheduled item copies
                    // them.
                    SetScheduleTimeForMiration();

                    var migrationInfo = PrepareAndGetSlackMigrationInfo();
                    migrationInfo.ChannelMigrationInfos = GetChannelMigrationInfo();
                    migrationInfo.Team = new SKTeam { Id = TeamResourceExplorerViewModel.SelectedTeam.Id, DisplayName = TeamResourceExplorerViewModel.SelectedTeam.DisplayName,Description=!string.IsNullOrEmpty(TeamResourceExplorerViewModel.SelectedTeam.Description) ? TeamResourceExplorerViewModel.SelectedTeam.Description : TeamResourceExplorerViewModel.SelectedTeam.DisplayName };

                  

                    var scheduledItem = PrepareAndGetScheduleItem();
                    // The comparison is lifted to int?, so a null parent gives null != 0, which is
                    // true; only a parent with Id 0 gives false.
                    scheduledItem.IsParentJobIsMasterJob = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;
                    var listOfResources = SlackChannelConfigurationViewModel.ChannelResources.Select(CreateChannelConfiguredResource);
                    // Every configured channel is stored, including those with CanMigrate false,
                    // together with the full migration info as JSON.
                    scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(listOfResources);
                    scheduledItem.AditionalInfo = JsonConvert.SerializeObject(new SlackToTeamsAdditionalInfo() { SlackMigrationInfo = migrationInfo });
                    scheduledItem.IsRunByMasterJob = true;
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);

                     // SourceConnectionUrl holds the workspace name here; the file variant stores
                     // the workspace domain instead.
                     masterJob = new ScheduleMasterItem()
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
                        ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                        ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                        EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                        MigrationStatus = ScheduledMigrationStatus.Pending,
                        ScheduleInterval = SlackGlobalSettingsViewModel.IsScheduledMigration ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.OneTime
                    };

                    await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);

                    MigrationConfig.Logger.LogInfoMessage("Completed: ScheduleChannelsMigration");
                }
                catch (Exception ex)
                {
                    // Failures are only logged; the dialog in the finally block then shows the
                    // failure message and the tab stays open.
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                    if (isScheduled)
                        EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                    var messageDialog = new ScheduleInfoDialogViewModel(
                  isScheduled ? Constant.Info : Constant.Error,
                  isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                    if (isScheduled)
                        EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage() { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem = masterJob });
                }
            }
        }

        /// <summary>
        /// Uses the schedule name the user typed when the run is scheduled and that name is not
        /// empty. Otherwise it returns "workspace :: tenant", for example "ws :: tenant".
        /// </summary>
        private string GetScheduleName()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration && !string.IsNullOrEmpty(SlackGlobalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleName))
            {
                return SlackGlobalSettingsViewModel.ScheduleJobConfiguration?.ScheduleName;
            }
            return SourceConnection.SelectedSlackConnection.WorkSpace.Name + " :: " + TargetConnection.SelectedTeamConnection.TenantName;
        }

        /// <summary>
        /// Used only by the two scheduling paths. It copies the turbo flag, the people mappings (an
        /// empty list when null), and the Teams connection's user name, password and authentication
        /// type into MigrationConfig. It does not create a report or a cancellation token;
        /// PrepareConfigForMigration does that for immediate runs.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            IsTurboMode = MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
            MigrationConfig.DestinationConnection.Credentials = new Basic()
            {
                UserName = TargetConnection.SelectedTeamConnection.DisplayableId,
                DecryptedPassword = TargetConnection.SelectedTeamConnection.Password
            };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;

        }

        /// <summary>
        /// Copies one channel's choices into the form sent to the migrator and stored in scheduled
        /// jobs. id and ChannelName are the source channel's; DestinationName is the target name.
        /// Description falls back to the source display name here, whereas
        /// CreateSkChannelMigrationInfo falls back to DestName.
        /// </summary>
        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource channelResource)
        {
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
                Description = !string.IsNullOrEmpty(channelResource.Description) ? channelResource.Description : channelResource.Resource.DisplayName,
                SlackChannelUserData=channelResource.SlackChannelUserData,
                IsKindOfChannelChanged=channelResource.IsKindOfChannelChanged,
            };
        }

        /// <summary>
        /// With canRemove true (file mode) it removes the ChannelConfiguration step and renumbers
        /// the later steps, but only while the list still has 8 steps. For example, Mappings goes
        /// 6→5, GlobalSettings 7→6 and Review 8→7. With the default false it puts the step back at
        /// index 4 if it is missing and moves the later numbers up by one. ResetScreen relies on
        /// that default to restore the full list.
        /// </summary>
        private void AddOrRemoveChannelSettings(bool canRemove = false)
        {
            if (canRemove)
            {
                if (WizardInfoViewModel.WizardSteps.Count == 8)
                {
                    // Skip(4).ToList() takes a copy because Remove changes the collection while it
                    // is being looped over. Steps 1–4 keep their numbers.
                    foreach (var wizardStep in WizardInfoViewModel.WizardSteps.Skip(4).ToList())
                    {
                        if (wizardStep.TeamScreenName == SlackContentsToTeamsScreen.ChannelConfiguration.ToString())
                        {
                            WizardInfoViewModel.WizardSteps.Remove(wizardStep);
                        }
                        else
                        {
                            wizardStep.StepNumber -= 1;
                        }
                    }
                }
                // Set whether or not a step was removed, so it always equals the current number of
                // steps.
                WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
            }
            else
            {
                if (WizardInfoViewModel.WizardSteps.All(s => s.TeamScreenName != SlackContentsToTeamsScreen.ChannelConfiguration.ToString()))
                {
                    // The restored step is titled "Channel Configurations", which differs from the
                    // title of the initial step 5.
                    WizardStep channelViewToTeamsStep = new WizardStep() { Title = "Channel Configurations", Description = "Plan how to migrate channels(s)", StepNumber = 5, TeamScreenName = SlackContentsToTeamsScreen.ChannelConfiguration.ToString() };
                    WizardInfoViewModel.WizardSteps.Insert(4, channelViewToTeamsStep);
                    // Only numbers change in this loop, so it can run over the live collection
                    // after the insert.
                    foreach (var wizardStep in WizardInfoViewModel.WizardSteps.Skip(5))
                    {
                        wizardStep.StepNumber += 1;
                    }
                    WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
                }
            }
        }

        /// <summary>
        /// Looks up the document library at the channel's URL on the destination site; the list
        /// helper is disposed once the call returns.
        /// </summary>
        private async Task<SKListOrLibrary> GetSharedDocumentLibraryAsync(string channelUrl)
        {
            using (ISKListHelper listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                return await listHelper.GetListbyUrl(MigrationConfig.DestinationConnection, MigrationConfig.DestinationConnection.SiteUrl, channelUrl);
            }
        }

        /// <summary>
        /// Starts at index CurrentScreenNumber - 1. The step whose number equals
        /// CurrentScreenNumber only gets a gray connector and keeps its flags; every later step is
        /// also turned gray and loses its active, enabled and completed flags. For example, with
        /// CurrentScreenNumber 3, steps 4 to 8 become unreachable until the wizard reaches them
        /// again.
        /// </summary>
        private void ClearWizardSteps(SlackContentsToTeamsScreen currentScreenName)
        {
            foreach (var step in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == step.StepNumber)
                {
                    step.LineBrush = new SolidColorBrush(Colors.Gray);
                    continue;
                }
                step.LineBrush = new SolidColorBrush(Colors.Gray);
                step.IsActive = step.IsEnabled = step.IsCompleted = false;
            }

        }

        /// <summary>
        /// Sets to null the child view models that depend on a choice made on the given screen;
        /// earlier screens drop more, and the last three screens drop nothing. NavigateToScreen
        /// rebuilds anything that is null on the next visit. The SourceConnection and SourceItems
        /// cases also put the ChannelConfiguration step back, since the mode will be read again.
        /// </summary>
        public void ResetScreen(SlackContentsToTeamsScreen slackToTeamsScreen)
        {
            switch (slackToTeamsScreen)
            {
                case SlackContentsToTeamsScreen.SourceConnection:
                    SlackExplorerViewModel = null;
                    SlackChannelConfigurationViewModel = null;
                    TargetConnection = null;
                    TeamResourceExplorerViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    AddOrRemoveChannelSettings();
                    break;
                case SlackContentsToTeamsScreen.SourceItems:
                    TargetConnection = null;
                    TeamResourceExplorerViewModel = null;
                    MappingsViewModel = null;
                    SlackChannelConfigurationViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    AddOrRemoveChannelSettings();
                    break;
                case SlackContentsToTeamsScreen.DestinationConnection:
                    TeamResourceExplorerViewModel = null;
                    SlackChannelConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackContentsToTeamsScreen.DestinationItems:
                    SlackChannelConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackContentsToTeamsScreen.ChannelConfiguration:
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackContentsToTeamsScreen.Mappings:
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackContentsToTeamsScreen.GlobalSettings:
                    break;
                case SlackContentsToTeamsScreen.ReviewScreen:
                    break;
                case SlackContentsToTeamsScreen.StartMigration:
                    break;
            }
        }

        /// <summary>
        /// Collapses all eight screen controls; NavigateToScreen then makes just the target screen
        /// visible.
        /// </summary>
        private void CollapseAllControls()
        {
            SourceConnectionControlVisibility = SlackExplorerViewModelVisibility = DestinationConnectionVisibility = SlackTeamExplorerVisibility = MappingsViewModelVisibility = GlobalSettingsViewModelVisibility = SlackToTeamsReviewViewModelVisibility = SlackConfigurationViewModelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Going forward asks for step CurrentScreenNumber + 1. Going back subtracts 1, or 2 in
        /// file mode once the value is above 5, because one step is missing. For example, with
        /// CurrentScreenNumber 7 a back move asks for step 5, which is Mappings in file mode; in
        /// channel mode it asks for step 6.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen(GetScreenNameByStepNumber(isPrevious ? (_isChannelsSelectedInSource == false && CurrentScreenNumber > 5 ? CurrentScreenNumber - 2 : CurrentScreenNumber - 1) : CurrentScreenNumber + 1));
        }


        /// <summary>
        /// Runs the file migration now, or hands it to ScheduleSlackContentMigration before the try
        /// block. It follows the same listener order as the channel run: start the listener,
        /// migrate, FinishAddItems, then await. The finally block saves the report, shows the
        /// completion dialog and disposes CancelSource.
        /// </summary>
        public async Task StartContentMigration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                await ScheduleSlackContentMigration();
                return;
            }
            try
            {
                PrepareForMigration();
                await PrepareConfigForMigration();
                NotifyOfPropertyChange(() => DisplayName);

                BlockingCollectionHandle = Task.Run(StartListening);
                // Built here instead of by PrepareAndGetSlackMigrationInfo: it carries the
                // selected Slack connection object itself and leaves CanAddNonExistingMembers
                // unset.
                var slackMigrationInfo = new SlackMigrationInfo
                {
                    SlackConnection = SourceConnection.SelectedSlackConnection,
                    MicrosoftConnection = TargetConnection.SelectedTeamConnection,
                    MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage,
                    ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage,
                    CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg,
                    IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled,
                    MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate,
                    NoOfDays = SlackGlobalSettingsViewModel.NoOfDays
                };

                using (ISKSlackFileMigrator slackMigrator = MigrationBaseFactory.GetInstance<ISKSlackFileMigrator>())
                {
                    // The library for the selected channel is looked up and awaited before
                    // MigrateContent starts; the files go to the folder at CurrentUrl in that
                    // channel.
                    await slackMigrator.MigrateContent(SlackExplorerViewModel.SelectedSlackFiles.Select(s => s.SlackFileInfo).ToList(),
                    slackMigrationInfo, await GetSharedDocumentLibraryAsync(TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel.Url),
                    TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl,
                    TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel);
                }
                MigrationConfig.FinishAddItems();
               
                await BlockingCollectionHandle;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is handled as in the channel run: the listener is drained, the
                // report set to Stopped and the status to Cancelled.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                MigrationConfig.Report.Status = MigrationConclusion.Stopped;
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Failures here are logged against the File object, unlike the Teams object used
                // by the channel run.
                LogError(ex.Message, MigrateAction.SkippedV2, SharePointSiteObject.File);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failure;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Edit });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, true);
                CancelSource.Dispose();
            }
        }


        /// <summary>
        /// Prepares MigrationConfig for an immediate run. The source web URL is the Slack client
        /// address followed by the workspace id; the destination site URL gets a trailing slash
        /// when it lacks one, so ".../sites/a" becomes ".../sites/a/". The report is created and
        /// saved in Add mode so the final save can use Edit. Exceptions are logged and not
        /// rethrown, so the caller continues even if setup stops partway.
        /// </summary>
        private async Task PrepareConfigForMigration()
        {
            try
            {
                ActionType = MigrationConfig.ActionType = ActionType.Migrate;
                MigrationConfig.CurrentSourceWeb = new SKWebInfo("https://app.slack.com/client/" + SourceConnection.SelectedSlackConnection.WorkSpace.Id, SourceConnection.SelectedSlackConnection.WorkSpace.Name, "");
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl.EndsWith("/") ? MigrationConfig.DestinationConnection.SiteUrl : MigrationConfig.DestinationConnection.SiteUrl + "/", MigrationConfig.DestinationConnection.SiteName, null);
                // The token and its source are both stored in MigrationConfig, so the listener and
                // the migrators observe the same cancellation.
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;

                IsTurboMode = MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
                // Unlike PrepareMigrationConfig, no empty-list fallback is applied here, so
                // MigrationConfig gets whatever the mapping dialog holds, including null.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                await SetRootSiteUrl();
                MigrationConfig.InitializeReport();
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Add });
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }


        /// <summary>
        /// Saves a scheduled file job: the selected Slack file infos go into SelectedSourceItems,
        /// and the folder URL, target channel, import options and review items go into the
        /// additional info. As in the channel variant, the item is saved first and the master job
        /// reads its Id. The finally block always shows a result dialog and closes the tab only on
        /// success.
        /// </summary>
        private async Task ScheduleSlackContentMigration()
        {
            var isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;

                PrepareMigrationConfig();
                SetScheduleTimeForMiration();
                await SetRootSiteUrl();
                var scheduledItem = PrepareAndGetScheduleItem();
                scheduledItem.IsParentJobIsMasterJob = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;
                scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(SlackExplorerViewModel.SelectedSlackFiles.Select(s => s.SlackFileInfo).ToList());
                // Reads ContentItemsInfo from the review view model, which NavigateToScreen
                // rebuilds on every visit to the review screen before the start step.
                SlackToTeamsAdditionalInfo slackToTeamsAdditionalInfo = PrepareAndGetSlackToTeamsAdditionalInfo();
                scheduledItem.AditionalInfo = JsonConvert.SerializeObject(slackToTeamsAdditionalInfo);
                scheduledItem.IsRunByMasterJob = true;
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);

                 masterJob = new ScheduleMasterItem()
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
                    ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                    ScheduledDate = scheduledItem.ScheduledDate,
                    ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                    StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                    EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                    MigrationStatus = ScheduledMigrationStatus.Pending,
                    ScheduleInterval = SlackGlobalSettingsViewModel.IsScheduledMigration ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.OneTime
                };

                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
            }
            catch (Exception ex)
            {
                isScheduled = false;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
                if (isScheduled)
                    EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });

                var messageDialog = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage); 
                await DialogManager.ShowModalPopup(messageDialog, this);
                if (isScheduled)
                {
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage()
                    {
                        MigrationModule = this.MigrationModule,
                        ViewModelId = ViewModelId,
                        ScheduleMasterItem = masterJob
                    });
                }
            }

        }

        /// <summary>
        /// Acts only for scheduled runs whose date is already in the past. The date becomes now,
        /// and the time of day for the chosen interval is moved up to the current time if it is
        /// earlier. For example, a Daily job set for 09:00 yesterday, saved at 14:30, gets today's
        /// date and Daily.Time 14:30. OneTime changes only the date. The settings view model itself
        /// is changed, not a copy.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;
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
        /// Serializes MigrationConfig as it is at this moment, so PrepareMigrationConfig must run
        /// before this. The chosen date is kept only when the run is scheduled and the date is more
        /// than one minute ahead; otherwise the item starts two minutes from now. For example, a
        /// date 30 seconds ahead becomes now plus 2 minutes.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem()
        {
            var scheduledItem = new ScheduledItem
            {
                Name = SourceConnection?.SelectedSlackConnection?.WorkSpace?.Name,
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.File,
                MigrationModule = MigrationModule.MsTeams,
                CreatedOn = DateTime.Now,
                MigrationStatus = ScheduledMigrationStatus.Pending,
                ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                ScheduleInterval = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                ScheduledDate = SlackGlobalSettingsViewModel.IsScheduledMigration &&
                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2),
            };
            return scheduledItem;
        }

        /// <summary>
        /// Adds the file-mode target details to the shared migration info. The import options are
        /// stored again as their own serialized string, and ContentItemsInfo is copied from the
        /// review view model.
        /// </summary>
        private SlackToTeamsAdditionalInfo PrepareAndGetSlackToTeamsAdditionalInfo()
        {
            var slackMigrationInfo = PrepareAndGetSlackMigrationInfo();
            var slackToTeamsAdditionalInfo = new SlackToTeamsAdditionalInfo()
            {
                SlackMigrationInfo = slackMigrationInfo,
                FolderUrl = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl,
                ImportCopyOptionsMessage = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage.Serialize(),
                SelectedChannel = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel,
                IsContentMigration = true,
                ContentItemsInfo = SlackToTeamsReviewViewModel.ContentItemsInfo.ToList()
            };
            return slackToTeamsAdditionalInfo;
        }


        private KeyValuePair<int, string> GetParentDetails(Dictionary<int, string> jobs, int parallelJobsCount)
        {
            return jobs.Count < parallelJobsCount ? new KeyValuePair<int, string>() : jobs.ElementAt(jobs.Count - parallelJobsCount);
        }

        private ScheduledItem PrepareAndGetScheduleItem(ScheduledItem scheduledItem, ChannelResource channelResource, KeyValuePair<int, string> parentItemDetails, int count)
        {
            var time = DateTime.Now.AddMinutes(3);
            scheduledItem.Name = channelResource.Resource.DisplayName;
            scheduledItem.ScheduledDate = time;
            scheduledItem.CreatedOn = time;
            scheduledItem.ParentName = count <= 3 ? (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty) : parentItemDetails.Value;
            scheduledItem.ParentId = count <= 3 ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0 : parentItemDetails.Key;
            scheduledItem.ScheduleConfig = JsonConvert.SerializeObject(new OneTime() { ParentId = parentItemDetails.Key, ParentName = parentItemDetails.Value ?? string.Empty });
            scheduledItem.StartsFrom = scheduledItem.EndsOn = time;
            return scheduledItem;
        }


        /// <summary>
        /// Step number 9 is past the last step with eight steps; with seven steps (file mode) 8 is
        /// past it, and either case means StartMigration. Otherwise the step with that number is
        /// parsed back to the enum by its TeamScreenName. When no step matches, TryParse gets null,
        /// fails and leaves the enum's default value. For example, Next from file-mode step 7 asks
        /// for 8 and starts the migration.
        /// </summary>
        private SlackContentsToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            if (number == 9 || (WizardInfoViewModel.WizardSteps.Count == 7 && number == 8))
                return SlackContentsToTeamsScreen.StartMigration;

            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number)?.TeamScreenName, out SlackContentsToTeamsScreen screen);
            return screen;
        }

        /// <summary>
        /// Matches by screen name. A name with no step in the current list, such as
        /// ChannelConfiguration in file mode, yields the enum's default value.
        /// </summary>
        private SlackContentsToTeamsScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name)?.TeamScreenName, out SlackContentsToTeamsScreen screen);
            return screen;
        }

        /// <summary>
        /// A screen name takes precedence over a number. Numbers above 5 are reduced by one in file
        /// mode, so a message carrying 6 opens step 5, which is Mappings in that mode.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen(string.IsNullOrEmpty(message.ScreenName) ? GetScreenNameByStepNumber((_isChannelsSelectedInSource == false && message.ScreenNumber > 5) ? message.ScreenNumber - 1 : message.ScreenNumber) : GetScreenNameByName(message.ScreenName));
            }
        }

        /// <summary>
        /// Closing the completion dialog clears the report and asks the shell to close this tab;
        /// closing the failure dialog only hides it.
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
        /// While a screen is loading, a child can only switch the busy indicator on; a message with
        /// IsBusy false is ignored until navigation ends. At other times either value is applied.
        /// An empty message text is shown as "Please wait...".
        /// </summary>
        public override void Handle(Messages.BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                if ((_isNavigatingToScreen && message.IsBusy) || !_isNavigatingToScreen)
                    IsBusy = message.IsBusy;
                BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
            }

        }

        /// <summary>
        /// Deletes the selected items in the target team explorer after the user confirms. Only the
        /// Target position fills the selection, so for any other position nothing happens. Items
        /// are keyed by their file reference, with the item ID as the value. Delete errors, whether
        /// returned as text or thrown, are shown in a dialog. The list is fetched again when no
        /// error was recorded, which includes the case where the user declined.
        /// </summary>
        public async void DeleteItem(ExplorerPosition explorerPosition)
        {
            try
            {
                List<DataRow> selectedItems = null;
                ISPDataProvider spContentFactory = null;
                SKListOrLibrary currentList = null;
                string errorMsg = string.Empty;
                if (explorerPosition == ExplorerPosition.Target)
                {
                    selectedItems = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources;
                    spContentFactory = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.SrcContentFactory;
                    currentList = TeamResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList;
                }

                // An empty or missing selection ends the method without a dialog.
                if (selectedItems != null && selectedItems.Count > 0)
                {
                    IsBusy = true;
                    var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, "Items will be permanently deleted.Are you sure you want to continue ?", 80), this);
                    if (result == MetroDialogResult.Ok)
                    {
                        try
                        {
                            BusyMessage = "Please wait while deleting the items...";
                            Dictionary<string, string> itemUrls = new Dictionary<string, string>();
                            foreach (var item in selectedItems)
                            {
                                // Dictionary.Add throws when two rows have the same file
                                // reference; the inner catch then shows that error and no refetch
                                // follows.
                                itemUrls.Add(Convert.ToString(item["ows_fileref"]), Convert.ToString(item["ID"]));
                            }
                            errorMsg = await spContentFactory.DeleteListItems(currentList.ToResource(), itemUrls);
                            if (!string.IsNullOrEmpty(errorMsg))
                                await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator,ViewModelId, null, errorMsg), this);
                        }
                        catch (Exception ex)
                        {
                            errorMsg = ex.Message;
                            await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null, SKHelper.GetExceptionMessage(ex)), this);
                            MigrationConfig.Logger.LogException(ex);
                        }
                        finally
                        {
                            BusyMessage = string.Empty;
                            IsBusy = false;
                        }
                    }
                    // errorMsg stays empty when the user cancels the dialog, so the list is
                    // fetched again in that case too.
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        if (explorerPosition == ExplorerPosition.Source)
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
        /// Text set while items are being deleted; DeleteItem clears it in both of its finally
        /// blocks.
        /// </summary>
        private string busyMessage = null;
        public string BusyMessage
        {
            get { return busyMessage; }
            set
            {
                busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        /// <summary>
        /// Treats the message's screen number as a screen value: the state that depends on that
        /// screen is dropped and the wizard steps after the current one are cleared.
        /// ClearWizardSteps works from this view model's CurrentScreenNumber, not the message's
        /// value.
        /// </summary>
        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                ResetScreen((SlackContentsToTeamsScreen)message.CurrentScreenNumber);
                ClearWizardSteps((SlackContentsToTeamsScreen)message.CurrentScreenNumber);
            }

        }

        /// <summary>
        /// Forwards explorer operations for this tab to DeleteItem, which is async void, so this
        /// handler returns before the deletion finishes.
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
