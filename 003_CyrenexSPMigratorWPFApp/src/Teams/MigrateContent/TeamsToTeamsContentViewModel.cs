/*
 * Drives an eight-step wizard that copies either whole Teams channels or selected files and
 * folders from a source team to a target team, either right away or saved as a scheduled job.
 * NavigateToScreen is the hub. Each screen builds its child view model on first visit and shows it
 * after CollapseAllControls hides the rest. A screen steps back when browser-auth cookies have
 * expired, a license check fails or an exception occurs. Child view models reach this class
 * through the event aggregator, and every handler except the auto-connect one filters by
 * ViewModelId. The mode decided when leaving the source items screen, stored in
 * _isChannelsSelectedInSource, removes or restores the channel-configuration step and picks the
 * channel or item path for mappings, review and migration, while MigrationConfig,
 * _contentMigrationInputPackage and _teamsToTeamsAdditionalInfo carry earlier choices forward to
 * the start and schedule methods.
 */
using Autofac;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsResourceDrilldownExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// Handles navigation, reset, auto-connect, dialog-close and delete-operation messages. The
    /// base screen supplies the shared state used throughout, such as MigrationConfig,
    /// MigrationBaseFactory, CurrentScreenNumber, the connection controls, the visibility flags and
    /// the mappings, global settings and review view models.
    /// </summary>
    public class TeamsToTeamsContentViewModel : TeamsToTeamsBaseScreen, IHandle<NavigationMessage>, IHandle<ResetTeamValuesMessage>, IHandle<AutoConnectMicrosoftConnectionMessage>, IHandle<CloseDialogMessage>, IHandle<OperationMessage>
    {
        #region Public Properties 

        /// <summary>
        /// Explorer for picking a source team and then its channels or items. It is kept across
        /// visits to the source-items screen so selections survive, and ResetScreen nulls it only
        /// when the user returns to the source connection screen.
        /// </summary>
        public TeamResourceExplorerViewModel TeamSourceResourceExplorerViewModel
        {
            get { return teamSourceResourceExplorerViewModel; }
            set
            {
                teamSourceResourceExplorerViewModel = value;
                NotifyOfPropertyChange(() => TeamSourceResourceExplorerViewModel);
            }
        }

        /// <summary>
        /// Explorer for the destination team, channel or folder. ResetScreen nulls it for the
        /// source connection, source items and destination connection screens, so it is rebuilt
        /// after any of those changes.
        /// </summary>
        public TeamResourceExplorerViewModel TeamTargetResourceExplorerViewModel
        {
            get { return teamTargetResourceExplorerViewModel; }
            set
            {
                teamTargetResourceExplorerViewModel = value;
                NotifyOfPropertyChange(() => TeamTargetResourceExplorerViewModel);
            }
        }

        /// <summary>
        /// Starts collapsed. NavigateToScreen makes it visible on the destination-items screen, and
        /// CollapseAllControls hides it again on every move.
        /// </summary>
        public System.Windows.Visibility TeamTargetExplorerVisibility
        {
            get { return teamTargetExplorerVisibility; }
            set
            {
                teamTargetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TeamTargetExplorerVisibility);
            }
        }

        /// <summary>
        /// Shown only on the channel-configuration screen, which is in the wizard only when
        /// channels were picked in the source.
        /// </summary>
        public System.Windows.Visibility ChannelSettingsVisibilty
        {
            get { return channelSettingsVisibilty; }
            set
            {
                channelSettingsVisibilty = value;
                NotifyOfPropertyChange(() => ChannelSettingsVisibilty);
            }
        }

        /// <summary>
        /// Holds the per-channel choices such as destination names and what to migrate. It is built
        /// on the channel-configuration screen and read by the review, schedule and run methods.
        /// </summary>
        public ChannelSettingsViewModel ChannelSettingsViewModel
        {
            get { return channelSettingsViewModel; }
            set
            {
                channelSettingsViewModel = value;
                NotifyOfPropertyChange(() => ChannelSettingsViewModel);
            }
        }

        /// <summary>
        /// Gets or sets BusyMessage value for loader.
        /// </summary>
        public string BusyMessage
        {
            get { return busyMessage; }
            set
            {
                busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        #endregion Public Properties

        #region Private Members

        private TeamResourceExplorerViewModel teamSourceResourceExplorerViewModel;
        private TeamResourceExplorerViewModel teamTargetResourceExplorerViewModel;
        private System.Windows.Visibility teamTargetExplorerVisibility = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility channelSettingsVisibilty = System.Windows.Visibility.Collapsed;
        private ChannelSettingsViewModel channelSettingsViewModel;
        private string busyMessage;
        /// <summary>
        /// Source and target lists and connections, built when the mappings screen is first
        /// created. Mapping creation, the query builder and the additional info for scheduled jobs
        /// all read it, so they depend on the mappings screen having run first.
        /// </summary>
        private ContentMigrationInputPackage _contentMigrationInputPackage;
        /// <summary>
        /// Set each time the destination-connection screen opens. It is true when the source
        /// explorer has channels chosen rather than being at item level, and it picks the channel
        /// or item path for every later screen.
        /// </summary>
        private bool _isChannelsSelectedInSource;
        /// <summary>
        /// Reused for each schedule instead of being rebuilt. A CamlQueryContext stored by
        /// ShowQueryBuilder stays in it until PrepareAndGetTeamsToTeamsAdditionalInfo fills the
        /// remaining fields.
        /// </summary>
        TeamsToTeamsAdditionalInfo _teamsToTeamsAdditionalInfo = new TeamsToTeamsAdditionalInfo();

        #endregion Private Members

        public TeamsToTeamsContentViewModel(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager) : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            // Subscribing lets the Handle methods receive messages; each of them except the
            // auto-connect handler ignores messages meant for other ViewModelIds.
            EventAggregator.Subscribe(this);

            // The module is also copied into MigrationConfig, because the config is what gets
            // passed on and serialized into scheduled items.
            MigrationModule = MigrationModule.TeamsContentMigration;
            MigrationConfig.MigrationModule = MigrationModule;

            // The wizard gets the full eight-step list. AddOrRemoveChannelSettings later edits
            // this same WizardSteps collection in place.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig);

            // Opens the first screen. That case only builds the connection control and makes it
            // visible, with no awaited call.
            NavigateToScreen(TeamsToTeamsContentScreen.SourceConnection);


        }

        /// <summary>
        /// Method for toi add wizard steps
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            // Step numbers run 1 to 8 and equal each step's index plus one. ActivateScreen relies
            // on this when it reaches the previous step at index StepNumber - 2, and
            // AddOrRemoveChannelSettings renumbers the steps to keep it true.
            return new List<WizardStep>
            {
                new WizardStep {Title = "Connect to Source", Description = "Connect to your source tenant", StepNumber = 1,TeamScreenName=TeamsToTeamsContentScreen.SourceConnection.ToString() },
                new WizardStep { Title = "Choose Source Content", Description = "Choose channels or files to migrate", StepNumber = 2,TeamScreenName=TeamsToTeamsContentScreen.SourceItems.ToString() },
                new WizardStep { Title = "Connect Destination", Description = "Connect to your target tenant", StepNumber = 3,TeamScreenName=TeamsToTeamsContentScreen.DestinationConnection.ToString() },
                new WizardStep { Title = "Choose Target location", Description = "Choose team or channel/folder where we migrate the content", StepNumber = 4,TeamScreenName=TeamsToTeamsContentScreen.DestinationItems.ToString() },
                new WizardStep { Title = "Channel Configurations", Description = "Plan how to migrate channels", StepNumber = 5,TeamScreenName=TeamsToTeamsContentScreen.ChannelConfiguration.ToString() },
                new WizardStep { Title = "Mappings", Description = "Plan your mappings", StepNumber = 6,TeamScreenName=TeamsToTeamsContentScreen.Mappings.ToString() },
                new WizardStep { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 7,TeamScreenName=TeamsToTeamsContentScreen.GlobalSettings.ToString() },
                new WizardStep { Title = "Review", Description = "Review and start your migration", StepNumber = 8,TeamScreenName=TeamsToTeamsContentScreen.ReviewScreen.ToString(),IsLastRecord=true }
            };
        }

        /// <summary>
        /// Updates the wizard header for a move to screenName. It compares against the old
        /// CurrentScreenNumber, because NavigateToScreen calls it before storing the new value.
        /// Moving back only moves the active marker. Moving forward also enables the target step
        /// and marks the one before it completed.
        /// </summary>
        private void ActivateScreen(TeamsToTeamsContentScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;

                    // The previous step sits at index StepNumber - 2, and its connector line turns
                    // white to link it to the active step. Step 1 has no predecessor, which is why
                    // StepNumber > 1 is checked.
                    if (step.IsActive && step.StepNumber > 1) WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                }
            }
            else
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // This only ever turns IsEnabled on, so steps the user has already reached
                    // stay enabled.
                    if (!step.IsEnabled) step.IsEnabled = GetScreenNameByStepNumber(step.StepNumber) == screenName;

                    // Exactly the step whose TeamScreenName parses to screenName becomes active;
                    // all others lose the flag.
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        var previousStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        previousStep.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        // Only a forward move marks the previous step completed; a backward move
                        // leaves completion flags untouched.
                        previousStep.IsCompleted = true;
                    }
                }
            }
        }


        /// <summary>
        /// Moves one step forward or back. Going back in item mode from a screen numbered above 5
        /// subtracts 2, because the channel-configuration step is gone and the screen numbers after
        /// it no longer match step numbers. Going forward always adds 1.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {

            CollapseAllControls();
            // The computed number is read as a step number by GetScreenNameByStepNumber.
            NavigateToScreen(GetScreenNameByStepNumber(isPrevious ? (_isChannelsSelectedInSource || CurrentScreenNumber <= 5 ? CurrentScreenNumber - 1 : CurrentScreenNumber - 2) : CurrentScreenNumber + 1));
        }

        /// <summary>
        /// Turns a step number into a screen by finding the step with that number and parsing its
        /// TeamScreenName. Number 9, or number 8 when the channel step is gone and only 7 steps
        /// remain, lies past the review step and maps to StartMigration.
        /// </summary>
        private TeamsToTeamsContentScreen GetScreenNameByStepNumber(int number)
        {
            if (number == 9 || (WizardInfoViewModel.WizardSteps.Count == 7 && number == 8)) return TeamsToTeamsContentScreen.StartMigration;

            // TryParse leaves the enum's default value in screenName when the name does not parse.
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out TeamsToTeamsContentScreen screenName);
            return screenName;
        }

        /// <summary>
        /// Finds the step whose TeamScreenName equals name and parses it, so only names of steps
        /// currently in the wizard are looked up.
        /// </summary>
        private TeamsToTeamsContentScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name).TeamScreenName, out TeamsToTeamsContentScreen screenName);
            return screenName;
        }

        /// <summary>
        /// canRemove true drops the channel-configuration step for item migrations, and false puts
        /// it back for channel migrations. Both edits keep StepNumber equal to index plus one.
        /// Example of removal: steps 5 to 8 are channel configuration, mappings, global settings
        /// and review. The channel step is removed and the other three become 5, 6 and 7, leaving 7
        /// steps.
        /// </summary>
        private void AddOrRemoveChannelSettings(bool canRemove = false)
        {
            if (canRemove)
            {
                // Acts only on the full eight-step list, so a second call does not remove or
                // renumber again.
                if (WizardInfoViewModel.WizardSteps.Count == 8)
                {
                    // ToList copies the steps from index 4 onward so Remove can change the
                    // collection during the loop. The channel step is at index 4, so every step
                    // after it is decremented.
                    foreach (var step in WizardInfoViewModel.WizardSteps.Skip(4).ToList())
                    {
                        if (step.TeamScreenName == TeamsToTeamsContentScreen.ChannelConfiguration.ToString())
                        {
                            WizardInfoViewModel.WizardSteps.Remove(step);
                        }
                        else
                        {
                            step.StepNumber -= 1;
                        }
                    }
                }
                // AlternateIndexCount follows the current step count, 7 after removal or 8 when
                // nothing was removed.
                WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
            }
            else
            {
                // The step is added back only if it is missing. It goes in at index 4 as step 5,
                // and every later step moves up by one; for example, mappings goes from 5 back to
                // 6.
                if (!WizardInfoViewModel.WizardSteps.Any(s => s.TeamScreenName == TeamsToTeamsContentScreen.ChannelConfiguration.ToString()))
                {
                    var channelSettings = new WizardStep
                    {
                        Title = "Channel Configurations",
                        Description = "Plan how to migrate channels",
                        StepNumber = 5,
                        TeamScreenName = TeamsToTeamsContentScreen.ChannelConfiguration.ToString()
                    };
                    WizardInfoViewModel.WizardSteps.Insert(4, channelSettings);
                    foreach (var step in WizardInfoViewModel.WizardSteps.Skip(5))
                    {
                        step.StepNumber += 1;
                    }
                    WizardInfoViewModel.AlternateIndexCount = WizardInfoViewModel.WizardSteps.Count;
                }
            }
        }

    

        /// <summary>
        /// Shows one wizard screen, building its view model on first visit and reusing it later
        /// unless ResetScreen has nulled it. It is async void, so callers do not await it. The
        /// finally block clears IsBusy on every return path, including the early returns that send
        /// the user back a step. An exception is logged, CurrentScreenNumber is set one below the
        /// failed screen, and SwitchToPreviousView takes over.
        /// </summary>
        private async void NavigateToScreen(TeamsToTeamsContentScreen screenName)
        {
            try
            {
                IsBusy = true;

                // Must run before CurrentScreenNumber changes, because ActivateScreen decides
                // forward or backward from the old value.
                ActivateScreen(screenName);

                // CurrentScreenNumber holds the screen's enum value, which can differ from its
                // step number once the channel step is removed.
                CurrentScreenNumber = (int)screenName;

                switch (screenName)
                {
                    case TeamsToTeamsContentScreen.SourceConnection:
                        // The connection control is kept across visits, so the selected connection
                        // survives going back; its connections are loaded only when it is first
                        // created.
                        if (SourceConnection is null)
                        {
                            SourceConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Source, ViewModelId, (int)TeamsToTeamsContentScreen.SourceItems, DialogManager);
                            SourceConnection.LoadConnections();
                        }
                        SourceConnectionControlVisibility = System.Windows.Visibility.Visible; break;
                    case TeamsToTeamsContentScreen.SourceItems:

                        NotifyOfPropertyChange(() => DisplayName);
                        // Expired browser-auth cookies on the source send the user back one step
                        // to the source connection screen to sign in again.
                        var isRequiredToEnterCredentials = await IsBrowserAuthCookiesExpired(SourceConnection.SelectedTeamConnection, MigrationConfig);
                        if (isRequiredToEnterCredentials)
                        {
                            NavigateToNextScreen(true);
                            return;
                        }
                        else if (TeamSourceResourceExplorerViewModel is null || TeamSourceResourceExplorerViewModel.Teams?.Count == 0)
                        {
                            // A source connection without a sufficient license steps back to the
                            // source connection screen instead of building the explorer.
                            bool hasSufficientLicense = await CheckTeamsHasLicense(SourceConnection.SelectedTeamConnection);

                            if (hasSufficientLicense)
                            {
                                // The destination-connection screen number is passed as the screen
                                // that follows this explorer.
                                TeamSourceResourceExplorerViewModel = new TeamResourceExplorerViewModel(EventAggregator, MigrationBaseFactory, ExplorerPosition.Source, ViewModelId, SourceConnection.SelectedTeamConnection, (int)TeamsToTeamsContentScreen.DestinationConnection, true)
                                {
                                    Title = "Choose Content",
                                    ScreenDescription = "Drill down to team and select the channels, folders or files to migrate them to your target team."
                                };

                                // Teams are fetched before the panel becomes visible, while IsBusy
                                // is still set.
                                await TeamSourceResourceExplorerViewModel.FetchTeamsAsync();
                                TeamSourceResourceExplorerViewModel.NextWarningMsgVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                NavigateToNextScreen(true);
                                return;
                            }
                        }



                        SourceResourceExplorerVMVisibility = System.Windows.Visibility.Visible; break;
                    case TeamsToTeamsContentScreen.DestinationConnection:
                        // Channel mode means the source has an items explorer that is not at item
                        // level. With no items explorer, or at item level, this is an item
                        // migration. The value is re-evaluated on every visit, so a changed source
                        // selection switches modes.
                        _isChannelsSelectedInSource = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel != null && !TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.IsInItemsLevel;
                        // Item migrations drop the channel-configuration step and channel
                        // migrations restore it, before the user reaches any step that depends on
                        // it.
                        AddOrRemoveChannelSettings(!_isChannelsSelectedInSource);
                        if (TargetConnection is null)
                        {
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Destination, ViewModelId, (int)TeamsToTeamsContentScreen.DestinationItems, DialogManager);
                            TargetConnection.LoadConnections();
                        }

                        TargetConnectionControlVisibility = System.Windows.Visibility.Visible;
                        break;
                    case TeamsToTeamsContentScreen.DestinationItems:
                        // Checks the target cookies; on expiry the user goes back one step to the
                        // destination connection screen.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            return;
                        }
                        NotifyOfPropertyChange(() => DisplayName);

                        // The target explorer is rebuilt only after ResetScreen has nulled it. Its
                        // next screen is channel configuration in channel mode and mappings
                        // otherwise, and it allows only one target to be selected.
                        if (TeamTargetResourceExplorerViewModel is null)
                        {
                            bool hasTargetSufficientLicense = await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection);

                            if (hasTargetSufficientLicense)
                            {
                                bool IsSourceChanged = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel != null;
                                // Per the screen text, channel mode only asks for a team, while
                                // item mode asks for a channel or folder inside a team.
                                TeamTargetResourceExplorerViewModel = new TeamResourceExplorerViewModel(EventAggregator, MigrationBaseFactory, ExplorerPosition.Destination, ViewModelId, TargetConnection.SelectedTeamConnection, _isChannelsSelectedInSource ? (int)TeamsToTeamsContentScreen.ChannelConfiguration : (int)TeamsToTeamsContentScreen.Mappings, true)
                                {
                                    AllowMultiResourceSelection = false,
                                    Title = "Choose Content",
                                    ScreenDescription = _isChannelsSelectedInSource ? "Choose the team where we migrate the selected channels." : "Drill down to team and select the channel or folder where we migrate the selected files and folders."
                                };
                                // Set before FetchTeamsAsync, so the mode is in place when the
                                // teams load.
                                TeamTargetResourceExplorerViewModel.IsChannelSelectedInSource = _isChannelsSelectedInSource;
                                await TeamTargetResourceExplorerViewModel.FetchTeamsAsync();
                            }
                            else
                            {
                                NavigateToNextScreen(true);
                                return;
                            }
                        }
                        TeamTargetExplorerVisibility = System.Windows.Visibility.Visible;
                        break;
                    case TeamsToTeamsContentScreen.ChannelConfiguration:

                        // Only the source connection's cookies are checked here; on expiry the
                        // user steps back to the destination-items screen.
                        if (await IsBrowserAuthCookiesExpired(SourceConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            return;
                        }

                        if (ChannelSettingsViewModel is null)
                        {
                            // Built once per target choice. Each selected source channel becomes a
                            // ChannelResource whose destination name starts as the channel's
                            // display name, and the target team's id and name tell the settings
                            // view where the channels go.
                            ChannelSettingsViewModel = new ChannelSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, TargetConnection.SelectedTeamConnection, (int)TeamsToTeamsContentScreen.Mappings, TeamTargetResourceExplorerViewModel.SelectedTeam.DisplayName, true);
                            await ChannelSettingsViewModel.FetchChannelsAsync(null, TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannels.Select(s => CreateChannelResource(s)).ToList(), TeamTargetResourceExplorerViewModel.SelectedTeam.Id);
                        }
                        ChannelSettingsVisibilty = System.Windows.Visibility.Visible; break;
                    case TeamsToTeamsContentScreen.Mappings:
                        if (MappingsViewModel is null)
                        {
                            // Fills the destination connection from the target explorer when it
                            // has no items explorer or the destination SiteUrl is still empty,
                            // since the destination content factory below is built from that site
                            // URL.
                            if (TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel == null || string.IsNullOrEmpty(MigrationConfig.DestinationConnection.SiteUrl))
                            {
                                await TeamTargetResourceExplorerViewModel.FetchAndFillConnection(true);
                            }

                            // Source and destination content factories are built from
                            // MigrationConfig's two connections and their site URLs.
                            MappingsViewModel = new MappingsViewModel(
                                                        ViewModelId,
                                                        EventAggregator,
                                                        SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, MigrationBaseFactory.MigrationConfig.SourceConnection?.SiteUrl, MigrationBaseFactory),
                                                        SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                                        MigrationBaseFactory, 0, 7);

                            // The input package must exist before the content-type and field
                            // mappings, which take it as input. Channel migrations skip those two
                            // mappings.
                            await PrepareContentMigrationInputPackage();
                            if (!_isChannelsSelectedInSource)
                            {
                                await MappingsViewModel.CreateContentTypeMappings(_contentMigrationInputPackage);
                                await MappingsViewModel.CreateFieldMappings(_contentMigrationInputPackage);
                            }
                            // The permission message is hidden, and the header text is set, before
                            // the saved mappings and the content load.
                            MappingsViewModel.PermissionMsVisibility = System.Windows.Visibility.Collapsed;
                            MappingsViewModel.HeaderDescription =
                            "Map the users and groups, content type and columns to handle unresolved users and groups, content types and columns in the destination";
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();

                            // Mapping collections are copied onto MigrationConfig right after
                            // loading, so later steps read them from the config.
                            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                            MigrationConfig.PermisssionLevelMappings = MappingsViewModel.TeamsPermissionLevelMappingsViewModel.PermissionLevelMappings;
                        }

                        // Runs on every visit to the mappings screen, not just when the view model
                        // is first created.
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();

                        MappingsViewModelVisibility = System.Windows.Visibility.Visible; break;
                    case TeamsToTeamsContentScreen.GlobalSettings:
                        if (GlobalSettingsViewModel == null)
                        {
                            // Item migrations get the CAML query option and channel migrations
                            // hide it; the review screen follows this screen.
                            GlobalSettingsViewModel = new GlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)TeamsToTeamsContentScreen.ReviewScreen, HasAzureConection)
                            {
                                IsItemMigration = !_isChannelsSelectedInSource,
                                CanShowCamlQuery = !_isChannelsSelectedInSource
                            };
                        }
                        GlobalSettingsViewModelVisibility = System.Windows.Visibility.Visible;
                        break;
                    case TeamsToTeamsContentScreen.ReviewScreen:
                        //alwasy create a new object.
                        TeamsToTeamsReviewViewModel = null;
                        // Rebuilt on each visit from the current global settings, so changes made
                        // since an earlier visit show up in the review.
                        TeamsToTeamsReviewViewModel = new TeamsToTeamsReviewViewModel(EventAggregator, ViewModelId, (int)TeamsToTeamsContentScreen.StartMigration, GlobalSettingsViewModel, true)
                        {
                            IsContentChannelMigration = _isChannelsSelectedInSource
                        };

                        // Channel mode lists each channel's ActionDescription. Item mode lists the
                        // selected rows as FileLeafRef and FSObjType pairs, the SharePoint
                        // file-name and file-or-folder fields, together with the source and target
                        // channel names.
                        if (_isChannelsSelectedInSource)
                        {
                            TeamsToTeamsReviewViewModel.ContentItemsInfo = new BindableCollection<string>(ChannelSettingsViewModel.ChannelConfigurationViewModel.Channels.Select(s => s.ActionDescription));
                        }
                        else
                        {
                            var selectedItemsInfo = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources.Select(i => new KeyValuePair<string, string>(i["FileLeafRef"]?.ToString(), i["FSObjType"]?.ToString())).ToList();
                            TeamsToTeamsReviewViewModel.PrepareFilesInfo(selectedItemsInfo, ((TeamsResource)TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel).DisplayName, ((TeamsResource)TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel).DisplayName);
                        }
                        TeamsToTeamsReviewViewModel.PrepareGeneralSettings();
                        TeamsToTeamsReviewScreenVisibility = System.Windows.Visibility.Visible;
                        break;
                    case TeamsToTeamsContentScreen.StartMigration:

                        // Both cookie checks run again just before starting. An expired source
                        // sends the user all the way back: CurrentScreenNumber is set first so
                        // ClearWizardSteps resets the right steps, and ResetScreen drops every
                        // view model built after the source connection.
                        if (await IsBrowserAuthCookiesExpired(SourceConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            CurrentScreenNumber = (int)TeamsToTeamsContentScreen.SourceConnection;
                            ResetScreen(TeamsToTeamsContentScreen.SourceConnection);
                            ClearWizardSteps(TeamsToTeamsContentScreen.SourceConnection);
                            // NavigateToScreen is called directly rather than through
                            // NavigateToNextScreen, because the jump goes back several screens at
                            // once.
                            NavigateToScreen(TeamsToTeamsContentScreen.SourceConnection);
                            return;
                        }
                        // An expired target keeps the source choices and resets only from the
                        // destination connection screen onward.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            CurrentScreenNumber = (int)TeamsToTeamsContentScreen.DestinationConnection;
                            ResetScreen(TeamsToTeamsContentScreen.DestinationConnection);
                            ClearWizardSteps(TeamsToTeamsContentScreen.DestinationConnection);
                            NavigateToScreen(TeamsToTeamsContentScreen.DestinationConnection);
                            return;
                        }
                        // Declining the low-disk warning returns to the review screen in both
                        // modes: back 1 from StartMigration with 8 steps, or back 2 with 7 steps.
                        if (!await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            NavigateToNextScreen(true);
                            return;
                        }
                        // The mode chosen on the destination-connection screen picks the migration
                        // method, and each method hands off to scheduling itself when scheduling
                        // is on.
                        if (_isChannelsSelectedInSource)
                        {
                            await StartChannelsMigration();
                        }
                        else
                        {
                            await StartTeamsContentMigration();
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                // Stored before SwitchToPreviousView navigates, so ActivateScreen compares the
                // previous screen against this value rather than against the failed screen.
                CurrentScreenNumber = (int)screenName - 1;
                // SwitchToPreviousView resets this screen's dependents and navigates back, so the
                // failed screen is not left showing.
                SwitchToPreviousView(ex, screenName);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region ICommand Implementation
        /// <summary>
        /// Keyboard entry point: only the Delete key triggers deletion.
        /// </summary>
        public void DeleteItem(System.Windows.Input.KeyEventArgs keyArgs, ExplorerPosition explorerPosition)
        {
            if (keyArgs.Key == System.Windows.Input.Key.Delete)
                DeleteItem(explorerPosition);
        }

        /// <summary>
        /// Deletes the rows selected in the source or target items explorer after a confirmation
        /// dialog, then reloads that explorer. errorMsg stays empty both on cancel and on success,
        /// so the explorer refreshes in both cases. The refresh is skipped only when the delete
        /// returned or threw an error.
        /// </summary>
        public async void DeleteItem(ExplorerPosition explorerPosition)
        {

            string errorMsg = string.Empty;
            // The selection, the content factory and the current list are all taken from the same
            // explorer side.
            var selectedItems = explorerPosition == ExplorerPosition.Source ?
                                           TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources :
                                           TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources;

            var spContentFactory = explorerPosition == ExplorerPosition.Source ?
                                           TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SrcContentFactory :
                                           TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.SrcContentFactory;

            var currentList = explorerPosition == ExplorerPosition.Source ?
                                           TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList :
                                           TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList;

            // With no selection nothing happens, not even the confirmation.
            if (selectedItems != null && selectedItems.Count > 0)
            {
                IsBusy = true;
                // IsBusy is set before the dialog and is cleared at the end of the method
                // whichever answer is given.
                MetroDialogResult result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, "Items will be permanently deleted.Are you sure you want to continue ?", 80), this);

                if (result == MetroDialogResult.Ok)
                {
                    try
                    {

                        BusyMessage = "Please wait while deleting the items...";

                        // Maps each row's FileRef to its ID. A repeated FileRef makes
                        // Dictionary.Add throw, which the catch turns into the error dialog.
                        var itemUrls = new Dictionary<string, string>();
                        foreach (var item in selectedItems)
                        {
                            itemUrls.Add(Convert.ToString(item["FileRef"]), Convert.ToString(item["ID"]));
                        }

                        // A non-empty returned string is treated as an error and shown in a
                        // dialog.
                        errorMsg = await spContentFactory.DeleteListItems(ModelConverter.ToResource(currentList), itemUrls);
                        if (!string.IsNullOrEmpty(errorMsg))
                            await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null, errorMsg), this);

                    }
                    catch (Exception ex)
                    {
                        // Keeping the message non-empty stops the refresh below.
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

                if (string.IsNullOrEmpty(errorMsg))
                {
                    if (explorerPosition == ExplorerPosition.Source)
                    {
                        await TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.FetchViewDetailsAndItems();
                    }
                    else
                    {
                        await TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.FetchViewDetailsAndItems();
                    }
                }
                // Also clears the busy flag on the cancel path, which never enters the try block.
                IsBusy = false;
            }
        }

        #endregion InterfaceImplementation

        #region Private Methods
        /// <summary>
        /// Wraps a selected channel for the channel settings, with its destination name starting as
        /// the source display name.
        /// </summary>
        private ChannelResource CreateChannelResource(SKChannel s)
        {
            return new ChannelResource
            {
                Resource = s,
                DestName = s.DisplayName,
                KindOfChannel = s.KindOfChannel
            };
        }

        /// <summary>
        /// Channel mode uses the shared document libraries of the two connections, and item mode
        /// uses the lists open in the two explorers. The source is resolved before the target.
        /// Errors are only logged, which leaves _contentMigrationInputPackage as it was.
        /// </summary>
        private async Task PrepareContentMigrationInputPackage()
        {
            try
            {
                var sourceList = _isChannelsSelectedInSource ? await GetSharedDocumentLibraryAsync(MigrationConfig.SourceConnection, true) : TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList;
                var destinationList = _isChannelsSelectedInSource ? await GetSharedDocumentLibraryAsync(MigrationConfig.DestinationConnection, false) : TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentList;

                _contentMigrationInputPackage = new ContentMigrationInputPackage
                {
                    SourceConnetion = MigrationConfig.SourceConnection,
                    TargetConnection = MigrationConfig.DestinationConnection,
                    SourceList = ModelConverter.ToResource(sourceList),
                    TargetList = ModelConverter.ToResource(destinationList)
                };

            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the CAML query builder for the source list and, on OK, stores the query in the
        /// global settings. It reads _contentMigrationInputPackage from the mappings screen. In
        /// item mode the builder is scoped to the selected item IDs and the current folder and
        /// view.
        /// </summary>
        public async void ShowQueryBuilder()
        {
            try
            {
                IsBusy = true;
                // The builder works on the source and target lists held in the input package.
                var qbvm = new QueryBuilderViewModel(MigrationBaseFactory, _contentMigrationInputPackage, EventAggregator);
                // The default view id is the source list's ID; in item mode it is replaced below
                // by the current view's id.
                qbvm.CAMLQueryView.SrcListViewId = _contentMigrationInputPackage.SourceList.ID;
                if (!_isChannelsSelectedInSource)
                {
                    // SelectedResources are DataRows of one table, so the ID column index is taken
                    // once from the first row and used for all rows. Example: columns Title, ID
                    // and FileRef give index 1, and each row's ItemArray[1] is its ID.
                    var iDColumnIndex = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                    qbvm.CAMLQueryView.SrcListItemsId = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList();
                    qbvm.CAMLQueryView.SrcFolderUrl = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl;
                    qbvm.CAMLQueryView.SrcListViewId = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.ViewDetail.ViewId;
                    qbvm.CAMLQueryView.ViewDetail = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.ViewDetail;
                    qbvm.CAMLQueryView.IsCmQueryOptionsVisible = true;
                }
                // Initialize runs after the item-level settings are set, so the builder starts
                // from the selected items and view.
                await qbvm.CAMLQueryView.Initialize();
                // A previously saved query is copied into the builder. Filters and order-bys are
                // cloned, so edits made in the dialog do not touch the saved query unless the user
                // confirms.
                if (GlobalSettingsViewModel.Query != null)
                {

                    qbvm.CAMLQueryView.Query.SelectedFields = new BindableCollection<SKField>(GlobalSettingsViewModel.Query.SelectedFields);
                    qbvm.CAMLQueryView.Query.AllFields = new BindableCollection<SKField>(GlobalSettingsViewModel.Query.AllFields);
                    qbvm.CAMLQueryView.Query.Filters = new BindableCollection<Filter>(GlobalSettingsViewModel.Query.Filters.Select(c => qbvm.CAMLQueryView.CloneFilters(c)));
                    qbvm.CAMLQueryView.Query.OrderBys = new BindableCollection<OrderBy>(GlobalSettingsViewModel.Query.OrderBys.Select(c => qbvm.CAMLQueryView.CloneOrderBys(c)));
                    // Only one content-migration option is carried over: AllFilesAndFolders when
                    // it is set, otherwise the OnlyFiles value.
                    if (qbvm.CAMLQueryView.IsCmQueryOptionsVisible)
                    {
                        if (GlobalSettingsViewModel.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders)
                        {
                            qbvm.CAMLQueryView.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders = GlobalSettingsViewModel.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders;
                        }
                        else
                            qbvm.CAMLQueryView.Query.QueryOptions.ContentMigrationQueryoptions.OnlyFiles = GlobalSettingsViewModel.Query.QueryOptions.ContentMigrationQueryoptions.OnlyFiles;
                    }
                    qbvm.CAMLQueryView.QueryOutput = GlobalSettingsViewModel.CAMLQuery;
                }
                // The dialog returns both a result and the CAML text as Data.
                ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(qbvm, this);
                // On OK the CAML text goes to both the global settings and the list copy options.
                // The view details are serialized into the shared additional info for scheduled
                // jobs.
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    GlobalSettingsViewModel.CAMLQuery = dialogResult.Data.ToString();
                    GlobalSettingsViewModel.ListCopyOption.CAMLQuery = GlobalSettingsViewModel.CAMLQuery;
                    _teamsToTeamsAdditionalInfo.CamlQueryContext = SerializationHelper.Serialize(new CAMLQueryContext() { ViewDetails = qbvm.CAMLQueryView.ViewDetail });

                    GlobalSettingsViewModel.Query = qbvm.CAMLQueryView.Query;
                }
                else
                {
                    // Cancel discards the builder's query, and the one saved in the global
                    // settings is left unchanged.
                    qbvm.CAMLQueryView.Query = null;
                }

            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Finds the document library to use on the given connection in a channel migration. Errors
        /// are logged and an empty SKListOrLibrary is returned.
        /// </summary>
        private async Task<SKListOrLibrary> GetSharedDocumentLibraryAsync(Connection connection, bool isPositionSource)
        {
            try
            {
                //when source swlectd only channels than frst find dedicated teams site document library which has forms folder.
                if (isPositionSource && _isChannelsSelectedInSource && ChannelSettingsViewModel.ChannelConfigurationViewModel.Channels.Count == 1 && TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannels.Count(s => s.KindOfChannel == KindOfChannel.Regular) == 1)
                {
                    // Special case for a source with one configured channel and exactly one
                    // regular channel selected. The site is resolved from that channel's URL and
                    // the list is read by the channel URL.
                    string dedicatedTeamsSiteUrl = ((TeamsResource)TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedChannel).Url;
                    string siteUrl = string.Empty;
                    using (var skWebService = new SKWebService(connection, dedicatedTeamsSiteUrl, MigrationConfig))
                    {
                        // The site URL is resolved with a web service scoped to the channel URL,
                        // before the data provider is created for that site.
                        siteUrl = skWebService.GetSiteUrl(dedicatedTeamsSiteUrl);

                    }

                    using (var spDataProvider = new SPDataProvider(connection, siteUrl, MigrationBaseFactory))
                    {
                        // Rewriting the source connection's SiteUrl and RootSiteUrl here affects
                        // every later user of MigrationConfig.SourceConnection, such as
                        // FillConnectionProps and PrepareCurrentWebs.
                        MigrationConfig.SourceConnection.SiteUrl = siteUrl;
                        MigrationConfig.SourceConnection.RootSiteUrl = siteUrl;
                        return await spDataProvider.GetListByUrl(dedicatedTeamsSiteUrl);
                    }
                }
                // In channel mode, a destination with no SiteUrl yet is filled from the target
                // explorer before the library lookup.
                if (_isChannelsSelectedInSource && string.IsNullOrEmpty(MigrationConfig.DestinationConnection.SiteUrl))
                {
                    await TeamTargetResourceExplorerViewModel.FetchAndFillConnection(false);
                }
                using (var spDataProvider = new SPDataProvider(connection, connection.SiteUrl, MigrationBaseFactory))
                {
                    // The library URL is looked up for the connection's site using its first
                    // Microsoft connection, then loaded as a list.
                    string teamsSharedDocumentLibraryUrl = await spDataProvider.GetSharePointSiteDocumentLibraryUrl(connection.SiteUrl, connection.MicrosoftConnections[0]);
                    return await spDataProvider.GetListByUrl(teamsSharedDocumentLibraryUrl);

                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                return new SKListOrLibrary();
            }
        }

        /// <summary>
        /// Copies the user name, password and authentication type of the two selected connections
        /// into MigrationConfig, then rebuilds the current webs from the connections' site URLs.
        /// </summary>
        private void FillConnectionProps()
        {
            MigrationConfig.SourceConnection.Credentials = new Basic { UserName = SourceConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = SourceConnection.SelectedTeamConnection.Password };
            MigrationConfig.SourceConnection.AuthenticationType = SourceConnection.SelectedTeamConnection.AuthenticationType;
            MigrationConfig.DestinationConnection.Credentials = new Basic { UserName = TargetConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = TargetConnection.SelectedTeamConnection.Password };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;
            PrepareCurrentWebs();
        }

        private void PrepareCurrentWebs()
        {

            // SKWebInfo gets the site URL with a trailing slash added when it is missing: sites/a
            // becomes sites/a/, while sites/a/ stays as it is.
            MigrationConfig.CurrentSourceWeb = new SKWebInfo(MigrationConfig.SourceConnection.SiteUrl.EndsWith("/") ? MigrationConfig.SourceConnection.SiteUrl : MigrationConfig.SourceConnection.SiteUrl + "/", MigrationConfig.SourceConnection.SiteName);
            MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl.EndsWith("/") ? MigrationConfig.DestinationConnection.SiteUrl : MigrationConfig.DestinationConnection.SiteUrl + "/", MigrationConfig.DestinationConnection.SiteName);
        }

        /// <summary>
        /// Moves a past scheduled date to now, and for the selected interval also moves an
        /// already-passed time of day to now. Example: with a date of yesterday, a Daily time of
        /// 08:00 and the clock at 10:30, the result is now's date and 10:30, while a Daily time of
        /// 14:00 is kept. Intervals not listed keep their times, and a future date changes nothing.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            //we are allowing user to provide past date time, if he choose current date,it needs to computed into future date time to run{}
            if (GlobalSettingsViewModel.IsScheduledMigration)
            {
                if (GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;
                    switch (GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {

                        case ScheduleInterval.Hourly:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Daily:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Weekly:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Monthly:
                            if (GlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                GlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the shared _teamsToTeamsAdditionalInfo with team ids, names, site URLs and list
        /// info from _contentMigrationInputPackage, so that package must already be built. Item
        /// migrations also add folder URLs, the source view id and the review's ContentItemsInfo,
        /// which needs the review screen to have been built.
        /// </summary>
        private TeamsToTeamsAdditionalInfo PrepareAndGetTeamsToTeamsAdditionalInfo(bool isChannelsMigration)
        {
            _teamsToTeamsAdditionalInfo.SourceTeamId = TeamSourceResourceExplorerViewModel.SelectedTeam.Id;
            _teamsToTeamsAdditionalInfo.DestTeamId = TeamTargetResourceExplorerViewModel.SelectedTeam.Id;
            _teamsToTeamsAdditionalInfo.SourceTeamName = TeamSourceResourceExplorerViewModel.SelectedTeam.DisplayName;
            _teamsToTeamsAdditionalInfo.DestTeamName = TeamTargetResourceExplorerViewModel.SelectedTeam.DisplayName;
            // Reset to false first because the object is reused; only the item branch sets it back
            // to true.
            _teamsToTeamsAdditionalInfo.IsItemsMigration = false;
            _teamsToTeamsAdditionalInfo.SourceSiteUrl = TeamSourceResourceExplorerViewModel.SiteUrl;
            _teamsToTeamsAdditionalInfo.DestSiteUrl = TeamTargetResourceExplorerViewModel.SiteUrl;
            _teamsToTeamsAdditionalInfo.SourceList = AutoMapperBootstrapper.ConvertReourceToListAdditionalInfo(_contentMigrationInputPackage.SourceList);
            _teamsToTeamsAdditionalInfo.DestList = AutoMapperBootstrapper.ConvertReourceToListAdditionalInfo(_contentMigrationInputPackage.TargetList);
            if (!isChannelsMigration)
            {
                _teamsToTeamsAdditionalInfo.IsItemsMigration = true;
                _teamsToTeamsAdditionalInfo.SourceRelativeUrl = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl;
                _teamsToTeamsAdditionalInfo.DestRelativeUrl = TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel.CurrentUrl;
                _teamsToTeamsAdditionalInfo.SrourceViewId = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.ViewDetail.ViewId;

                // ToList gives the scheduled job its own list of the review entries.
                _teamsToTeamsAdditionalInfo.ItemsInfo = TeamsToTeamsReviewViewModel.ContentItemsInfo.ToList();
            }

            return _teamsToTeamsAdditionalInfo;
        }

        /// <summary>
        /// Builds the scheduled item with the whole MigrationConfig and the additional info as JSON
        /// and the copy options through SerializationHelper. ParentId falls back to 0 and
        /// ParentName to empty when no master parent is chosen.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem()
        {
            // Called after MigrationConfig is prepared, because the snapshot below serializes it
            // as it stands.
            var teamsToTeamsAdditionalInfo = PrepareAndGetTeamsToTeamsAdditionalInfo(_isChannelsSelectedInSource);

            return new ScheduledItem
            {
                Name = TeamSourceResourceExplorerViewModel?.SelectedTeam?.DisplayName,
                // For now serialize whole the content and saving it into config.
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = _isChannelsSelectedInSource ? SharePointSiteObject.TeamsChannelsMigration : SharePointSiteObject.TeamsContentMigration,
                CreatedOn = DateTime.Now,
                MigrationModule = MigrationModule.TeamsContentMigration,
                MigrationStatus = ScheduledMigrationStatus.Pending,
                AditionalInfo = JsonConvert.SerializeObject(teamsToTeamsAdditionalInfo),
                CopyOptions = SerializationHelper.Serialize(GlobalSettingsViewModel.ContentMigrationTemplateMessage),
                // If it is manual run will provide 0 other wise master job id
                ParentId = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                ParentName = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                ScheduleInterval = GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = GlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                EndsOn = GlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,                
            };
        }

        /// <summary>
        /// Saves a channel migration as a scheduled item plus a master job instead of running it.
        /// When no channel has CanMigrate set, it does nothing and shows no dialog.
        /// </summary>
        private async Task StartChannelsScheduleMigration()
        {
            MigrationConfig.Logger.LogInfoMessage("Started: StartChannelsScheduleMigration");

            // Only channels marked CanMigrate are stored with the scheduled item.
            IEnumerable<ChannelResource> selectedChannels = ChannelSettingsViewModel.ChannelConfigurationViewModel.Channels.Where(s => s.CanMigrate);
            if (selectedChannels.Count() > 0)
            {
                bool isScheduled = true;
                ScheduleMasterItem masterJob = null;
                try
                {
                    IsBusy = true;
                    // Turbo mode, the template and the people mappings go into MigrationConfig
                    // before it is serialized into the scheduled item; a null mapping list becomes
                    // empty.
                    MigrationConfig.IsTurbo = GlobalSettingsViewModel.IsTurboEnabled;
                    MigrationConfig.Template = new SKMigrationTemplate(GlobalSettingsViewModel.SilentModeActionBehaviour, GlobalSettingsViewModel.ListCopyOption);
                    MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                    // Credentials and webs come first, then the root site URL and the schedule
                    // time, all before the item snapshot is taken.
                    FillConnectionProps();
                    await SetRootSiteUrl();
                    // acceptable only if future
                    SetScheduleTimeForMiration();
                    var scheduledItem = PrepareAndGetScheduleItem();
                    scheduledItem.IsParentJobIsMasterJob = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;
                    //to store all the chnnels information of given team
                    scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(selectedChannels.Select(s => CreateChannelConfiguredResource(s)));
                    // Channel jobs are always marked as run by a master job, unlike content jobs,
                    // where this depends on the interval.
                    scheduledItem.IsRunByMasterJob = true;
                    scheduledItem.ScheduledDate = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate;
                    // The item is saved before the master job is built, and the master job lists
                    // scheduledItem.Id as its single item with ScheduledJobsCount 1.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                    //Create Mastr Job if required
                    masterJob = new ScheduleMasterItem
                    {
                        Name = GetScheduleName(),
                        CreatedOn = DateTime.Now,
                        MigrationModule = MigrationModule,
                        SourceConnectionUrl = SourceConnection.SelectedTeamConnection.TenantName,
                        DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                        PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                        TemplateInfo = JsonConvert.SerializeObject(MigrationConfig.Template),
                        ScheduledItemsIds = new List<int> { scheduledItem.Id },
                        ScheduledJobsCount = 1,
                        ScheduledDate = scheduledItem.ScheduledDate,
                        ParentId = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                        ParentName = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                        ScheduleConfig = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = GlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                        EndsOn = GlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                        MigrationStatus = ScheduledMigrationStatus.Pending,
                        ScheduleInterval = GlobalSettingsViewModel.IsScheduledMigration ? GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.None
                    };

                    // The master job is saved last, after the item it references.
                    await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
                    MigrationConfig.Logger.LogInfoMessage("Completed: StartChannelsScheduleMigration");
                }
                catch (Exception ex)
                {
                    // Any failure while saving marks the schedule as failed, so the finally block
                    // shows the error dialog instead of the info one.
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                    // Scheduled-migration lists are refreshed only on success. The result dialog
                    // shows either way, and the tab is closed, with the master job attached, only
                    // after a successful schedule.
                    if (isScheduled)
                        EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                    //show dialog as oncomplte only
                    var messageDialog = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error
                                , isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                    // The dialog is awaited, so the tab closes only after the user dismisses it.
                    await DialogManager.ShowModalPopup(messageDialog, this);
                    if (isScheduled)
                        EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem = masterJob });
                }

            }
        }

        /// <summary>
        /// Uses the user's schedule name when scheduling is on and a name was given. Otherwise it
        /// joins the two tenant names with " :: ", as in tenantA :: tenantB.
        /// </summary>
        private string GetScheduleName()
        {
            if (GlobalSettingsViewModel.IsScheduledMigration && !string.IsNullOrEmpty(GlobalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleName))
            {
                return GlobalSettingsViewModel.ScheduleJobConfiguration?.ScheduleName;
            }
            else return SourceConnection.SelectedTeamConnection.TenantName + " :: " + TargetConnection.SelectedTeamConnection.TenantName;
        }

        /// <summary>
        /// Runs a channel migration right away, or hands off to StartChannelsScheduleMigration when
        /// scheduling is on. A listener task drains migration events while the importer runs.
        /// FinishAddItems then signals that no more events will come, and the listener is awaited
        /// on success, cancel and failure alike before the report is finalized.
        /// </summary>
        private async Task StartChannelsMigration()
        {
            if (GlobalSettingsViewModel.IsScheduledMigration)
            {
                await StartChannelsScheduleMigration();
                return;
            }
            List<string> listOfDestinationIds = new List<string>();
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartChannelsMigration");

                //Just need to notify the begin message and initilize progres value.fill connection props isnt required because SPHelpre alread exist,it wont call second time
                PrepareForMigration();

                // The turbo setting is stored both on this view model and on the config.
                IsTurboMode = MigrationConfig.IsTurbo = GlobalSettingsViewModel.IsTurboEnabled;

                await PrepareConfigForMigration(ActionType.Copy);

                NotifyOfPropertyChange(() => DisplayName);
                // The template is set after PrepareConfigForMigration, because that method resets
                // MigrationConfig.Template to null.
                MigrationConfig.Template = new SKMigrationTemplate(GlobalSettingsViewModel.SilentModeActionBehaviour, GlobalSettingsViewModel.ListCopyOption);
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();

                // Started before the importer, so events are consumed while the migration runs.
                BlockingCollectionHandle = Task.Run(StartListening);

                // The importer comes from the factory and is disposed when the channel migration
                // call returns.
                using (ITeamsToTeamsImporter teamsImporter = MigrationBaseFactory.GetInstance<ITeamsToTeamsImporter>())
                {
                    // Every configured channel is passed, including those with CanMigrate false;
                    // the flag travels inside each ChannelConfiguredResource.
                    await teamsImporter.StartChannelsMigration(channelSettingsViewModel.ChannelConfigurationViewModel.Channels.Select(s => CreateChannelConfiguredResource(s)).ToList(), TeamSourceResourceExplorerViewModel.SelectedTeam.Id, TeamSourceResourceExplorerViewModel.SiteUrl, TeamTargetResourceExplorerViewModel.SelectedTeam.Id, TeamTargetResourceExplorerViewModel.SiteUrl);
                }

                // Marks the event collection complete so the listener can end, and awaiting
                // BlockingCollectionHandle then waits for that listener task to finish.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                // Status is read from the config only on the success path; the catch blocks set
                // Cancelled or Failed themselves.
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartChannelsMigration");

            }
            catch (OperationCanceledException)
            {
                // Cancellation still closes and drains the listener before marking the report and
                // the status as cancelled. When IsCancelledByBehaviour is set,
                // CnvrtStartedToCancel is awaited as well.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError($"StartItemMigration: Migration Operation was Cancelled by User");
                MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // The error is logged as a migrate action on the channels object before the
                // listener is closed.
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.TeamsChannelsMigration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // The finally block always saves the final report with SaveMode.Complete, notifies
                // completion, refreshes recent sessions, shows the completion dialog and disposes
                // CancelSource.
                await GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Complete,
                    ControlType = SharePointSiteObject.TreeItem
                });
                NotifyMigrationCompleted();

                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });

                ShowMigrationCompletionDialog(ActionType);
                CancelSource.Dispose();
            }
        }


        /// <summary>
        /// Runs an item migration of the rows selected in the source explorer into the target's
        /// current folder, or hands off to StartContentScheduleMigration when scheduling is on. The
        /// listener handling matches StartChannelsMigration.
        /// </summary>
        private async Task StartTeamsContentMigration()
        {
            if (GlobalSettingsViewModel.IsScheduledMigration)
            {
                await StartContentScheduleMigration();
                return;
            }
            List<string> listOfDestinationIds = new List<string>();
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartTeamsContentMigration");

                //Just need to notify the begin message and initilize progres value.fill connection props isnt required because SPHelpre alread exist,it wont call second time
                PrepareForMigration();

                var sourceItemsExplorer = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel;
                var targetItemsExplorer = TeamTargetResourceExplorerViewModel.TeamItemsExplorerViewModel;
                string srcViewId = sourceItemsExplorer.ViewDetail.ViewId;
                // IDs come from the first row's table column index, which all selected rows share.
                var iDColumnIndex = sourceItemsExplorer.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");

                // Column and content-type mappings are copied into the template message that is
                // passed to the migrator.
                GlobalSettingsViewModel.ContentMigrationTemplateMessage.ColumnMappings = MappingsViewModel.FieldMappingsViewModel.ColumnMappings;
                GlobalSettingsViewModel.ContentMigrationTemplateMessage.ContentTypeMapping = MappingsViewModel.TeamsContentTypeMappingsViewModel.ContentTypeMappings;
                IsTurboMode = MigrationConfig.IsTurbo = GlobalSettingsViewModel.IsTurboEnabled;
                await PrepareConfigForMigration(ActionType.Copy);
                NotifyOfPropertyChange(() => DisplayName);
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                // Started before the migrator runs, so events are consumed during the copy.
                BlockingCollectionHandle = Task.Run(StartListening);

                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKContentMigrator>())
                {
                    // The selected IDs, the source and target lists, both folder URLs and the
                    // source view id define what is copied, and the items are handled as list
                    // items.
                    await skMigrator.StartContentMigration(sourceItemsExplorer.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()).ToList()
                                                            , GlobalSettingsViewModel.ContentMigrationTemplateMessage, ModelConverter.ToResource(sourceItemsExplorer.CurrentList)
                                                            , ModelConverter.ToResource(targetItemsExplorer.CurrentList), sourceItemsExplorer.CurrentUrl, targetItemsExplorer.CurrentUrl
                                                            , SharePointSiteObject.ListItem, srcViewId);
                }

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartTeamsContentMigration");

            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError($"StartItemMigration: Migration Operation was Cancelled by User");
                MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Same failure handling as the channel path, but logged against the content
                // object.
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Content); MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Complete,
                    ControlType = SharePointSiteObject.TreeItem
                });
                NotifyMigrationCompleted();

                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });

                ShowMigrationCompletionDialog(ActionType);
                CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Saves an item migration as a scheduled item and master job. Its caller in this class
        /// calls it only when scheduling is on, so the IsScheduledMigration tests below are true on
        /// that path.
        /// </summary>
        private async Task StartContentScheduleMigration()
        {

            bool isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;

                MigrationConfig.Logger.LogInfoMessage("Started: StartContentScheduleMigration");

                List<string> listOfDestinationIds = new List<string>();
                MigrationConfig.IsTurbo = GlobalSettingsViewModel.IsTurboEnabled;
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                // Mappings are copied into the template message before it is serialized as the
                // item's copy options.
                GlobalSettingsViewModel.ContentMigrationTemplateMessage.ColumnMappings = MappingsViewModel.FieldMappingsViewModel.ColumnMappings;
                GlobalSettingsViewModel.ContentMigrationTemplateMessage.ContentTypeMapping = MappingsViewModel.TeamsContentTypeMappingsViewModel.ContentTypeMappings;
                FillConnectionProps();
                await SetRootSiteUrl();
                SetScheduleTimeForMiration();
                // Replaces any CamlQueryContext left by ShowQueryBuilder with the current source
                // view details before the item snapshot is built.
                _teamsToTeamsAdditionalInfo.CamlQueryContext = SerializationHelper.Serialize(new CAMLQueryContext() { ViewDetails = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.ViewDetail });
                var scheduledItem = PrepareAndGetScheduleItem();
                scheduledItem.IsParentJobIsMasterJob = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;
                //to store all the folder source items
                var iDColumnIndex = TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources.FirstOrDefault().Table.Columns.IndexOf("ID");
                // Stored as a JSON array of the selected rows' ID strings.
                scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(TeamSourceResourceExplorerViewModel.TeamItemsExplorerViewModel.SelectedResources.Select(i => i.ItemArray[iDColumnIndex].ToString()));
                // Keeps the chosen date only if it is more than a minute ahead; otherwise the job
                // starts two minutes from now. Example: at 10:00, 10:05 is kept, while 10:00:30,
                // or a past date that SetScheduleTimeForMiration moved to now, becomes 10:02.
                scheduledItem.ScheduledDate = GlobalSettingsViewModel.IsScheduledMigration && GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0
                                              ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2);
                // Marked as run by a master job only when an interval other than None is chosen.
                scheduledItem.IsRunByMasterJob = GlobalSettingsViewModel.IsScheduledMigration && GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval != ScheduleInterval.None;
                // Falls back to the source team name when the snapshot has no name.
                scheduledItem.Name = string.IsNullOrEmpty(scheduledItem.Name) ? TeamSourceResourceExplorerViewModel.SelectedTeam.DisplayName : scheduledItem.Name;
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                //Create Mastr Job if required
                masterJob = new ScheduleMasterItem
                {
                    Name = GetScheduleName(),
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    SourceConnectionUrl = SourceConnection.SelectedTeamConnection.TenantName,
                    DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    TemplateInfo = JsonConvert.SerializeObject(MigrationConfig.Template),
                    ScheduledItemsIds = new List<int> { scheduledItem.Id },
                    ScheduledJobsCount = 1,
                    ScheduledDate = scheduledItem.ScheduledDate,
                    ParentId = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                    ParentName = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                    ScheduleConfig = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                    StartsFrom = GlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                    EndsOn = GlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                    MigrationStatus = ScheduledMigrationStatus.Pending,
                    ScheduleInterval = GlobalSettingsViewModel.IsScheduledMigration ? GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.None
                };

                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
                MigrationConfig.Logger.LogInfoMessage("Completed: StartContentScheduleMigration");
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
                //show dialog as oncomplte only
                var messageDialog = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error
                            , isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                // The result dialog is awaited before the close-tab message, so the tab closes
                // only after the user dismisses it.
                await DialogManager.ShowModalPopup(messageDialog, this);
                if (isScheduled)
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem = masterJob });
            }
        }

        /// <summary>
        /// Readies MigrationConfig for a run in this order: action type, current webs, cleared
        /// template and site-template mappings, the cancellation token and source, a fresh report
        /// saved as New, the people mappings and the root site URL. Errors are only logged, so the
        /// caller goes on with whatever had been set before the failure.
        /// </summary>
        private async Task PrepareConfigForMigration(ActionType actionType)
        {
            try
            {
                // The action type is stored both on this view model and on the config.
                ActionType = actionType;
                MigrationConfig.ActionType = actionType;

                PrepareCurrentWebs();

                MigrationConfig.Template = null;
                MigrationConfig.SiteTemplateMappings = null;


                // The token and CancelSource itself are handed to the config; the start methods
                // dispose CancelSource in their finally blocks.
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                // InitializeReport must come before GenerateReport, which saves the new report
                // with SaveMode.New; the start methods later save it again with SaveMode.Complete.
                MigrationConfig.InitializeReport();

                await GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.New,
                    ControlType = SharePointSiteObject.Pipeline
                });

                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;

                await SetRootSiteUrl();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Flattens a ChannelResource into the form passed to the importer and stored with
        /// scheduled jobs. It trims the destination name and copies global settings such as
        /// incremental load, start date and day count into every channel.
        /// </summary>
        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource s)
        {
            return new ChannelConfiguredResource
            {
                id = s.Resource.Id,
                ChannelName = s.Resource.DisplayName,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs,
                CanMigrateFiles = s.CanMigrateFiles,
                DestinationName = s.DestName?.Trim(),
                KindOfChannel = s.KindOfChannel,
                CanMigrate = s.CanMigrate,
                CanShowMigratedFromMsg = GlobalSettingsViewModel.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled = GlobalSettingsViewModel.IsIncrementalLoadEnabled,
                MigrationStartDate = GlobalSettingsViewModel.MigrationStartDate,
                NoOfDays = GlobalSettingsViewModel.NoOfDays,
                CanAddNonExistingMembers = GlobalSettingsViewModel.CanAddNonExistingMembers
            };
        }

        #endregion Private Methods

        #region Messaging Callbacks

        /// <summary>
        /// Recovers from a failure on a screen. It drops that screen's dependent view models, hides
        /// all panels and goes back one screen, or two from the mappings screen in item mode, where
        /// the channel-configuration step is absent. It then publishes the exception, tagged with
        /// MigrationConfig.Id, for display.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, TeamsToTeamsContentScreen teamsToTeamsContentScreen)
        {
            ResetScreen(teamsToTeamsContentScreen);
            CollapseAllControls();
            NavigateToScreen((TeamsToTeamsContentScreen)((int)teamsToTeamsContentScreen - ((!_isChannelsSelectedInSource && teamsToTeamsContentScreen == TeamsToTeamsContentScreen.Mappings) ? 2 : 1)));
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
        }

        /// <summary>
        /// Navigation requests for this tab. ScreenName wins when it is given. Otherwise
        /// ScreenNumber is a screen number, converted to a step number by subtracting 1 above 5 in
        /// item mode; for example, screen number 8 becomes step 7, the review step in the 7-step
        /// list.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen(string.IsNullOrEmpty(message.ScreenName) ? GetScreenNameByStepNumber(_isChannelsSelectedInSource || message.ScreenNumber <= 5 ? message.ScreenNumber : message.ScreenNumber - 1) : GetScreenNameByName(message.ScreenName));
            }
        }

        /// <summary>
        /// Hides every screen panel so that NavigateToScreen can show only the target one.
        /// </summary>
        private void CollapseAllControls()
        {
            SourceConnectionControlVisibility = SourceResourceExplorerVMVisibility = GlobalSettingsViewModelVisibility = MappingsViewModelVisibility =
                TargetConnectionControlVisibility = TeamTargetExplorerVisibility = ChannelSettingsVisibilty = TeamsToTeamsReviewScreenVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Resets the view models that depend on the screen named in the message and clears the
        /// wizard steps from CurrentScreenNumber onward; the message's number is cast straight to
        /// the enum.
        /// </summary>
        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                ResetScreen((TeamsToTeamsContentScreen)message.CurrentScreenNumber);
                ClearWizardSteps((TeamsToTeamsContentScreen)message.CurrentScreenNumber);
            }
        }

        /// <summary>
        /// Handle the dialog close event.
        /// </summary>
        /// <param name="message"></param>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                // Closing the completion dialog ends this tab: the cancellation flag and the
                // report are cleared and a close-tab message is published.
                if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = System.Windows.Visibility.Collapsed;
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId });
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    // Closing a failure dialog only hides it and keeps the user on the current
                    // screen.
                    ActionFailureDialogVisibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Nulls the view models built after the given screen, so NavigateToScreen rebuilds them
        /// from the new choices. The two source screens also restore the channel-configuration
        /// step. Screens from mappings onward keep everything.
        /// </summary>
        private void ResetScreen(TeamsToTeamsContentScreen teamsToTeamsContentScreen)
        {
            switch (teamsToTeamsContentScreen)
            {
                case TeamsToTeamsContentScreen.SourceConnection:
                    // Going back to the source connection drops everything built after it,
                    // including the target explorer.
                    TeamSourceResourceExplorerViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    TeamTargetResourceExplorerViewModel = null;
                    TeamsToTeamsReviewViewModel = null;
                    GlobalSettingsViewModel = null;
                    AddOrRemoveChannelSettings();
                    break;
                case TeamsToTeamsContentScreen.SourceItems:
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    TeamTargetResourceExplorerViewModel = null;
                    ChannelSettingsViewModel = null;
                    TeamsToTeamsReviewViewModel = null;
                    GlobalSettingsViewModel = null;
                    AddOrRemoveChannelSettings();
                    break;
                // Going back to the destination connection keeps the source explorer and drops the
                // target-side work.
                case TeamsToTeamsContentScreen.DestinationConnection:
                    TeamTargetResourceExplorerViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    ChannelSettingsViewModel = null;
                    GlobalSettingsViewModel = null;
                    TeamsToTeamsReviewViewModel = null;
                    break;
                // Destination items keep the target explorer and drop the channel settings and
                // every later screen.
                case TeamsToTeamsContentScreen.DestinationItems:
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    TeamsToTeamsReviewViewModel = null;
                    ChannelSettingsViewModel = null;
                    GlobalSettingsViewModel = null;
                    break;
                // The mappings screen and later ones reset nothing, so their view models are
                // reused when the user returns.
                case TeamsToTeamsContentScreen.Mappings:
                    break;
                case TeamsToTeamsContentScreen.GlobalSettings:
                    break;
                case TeamsToTeamsContentScreen.ReviewScreen:
                    break;
                case TeamsToTeamsContentScreen.StartMigration:
                    break;
            }
        }

        /// <summary>
        /// Greys the wizard from CurrentScreenNumber onward. Example: with CurrentScreenNumber 3,
        /// two steps are skipped; step 3 keeps its state but gets a grey line, and steps 4 and
        /// later become inactive, disabled and not completed.
        /// </summary>
        private void ClearWizardSteps(TeamsToTeamsContentScreen currentScreenName)
        {
            //StepNumber-1 is previous screen
            foreach (var step in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                // The current step keeps its active, enabled and completed flags; only its
                // connector line turns grey.
                if (CurrentScreenNumber == step.StepNumber)
                {
                    step.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
                else
                {
                    step.IsActive = step.IsEnabled = step.IsCompleted = false;
                    step.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Delete requests forwarded for this tab run the same path as the Delete key.
        /// </summary>
        public void Handle(OperationMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                DeleteItem(message.ExplorerPosition);
            }
        }

        /// <summary>
        /// Refreshes the connection lists after a browser-auth sign-in. A side whose selected
        /// connection has the same DisplayableId reloads its list and reselects the message's
        /// connection. A side with nothing selected just reloads. Source and target are handled
        /// independently.
        /// </summary>
        public void Handle(AutoConnectMicrosoftConnectionMessage message)
        {
            // Only messages carrying a browser-auth connection are handled; all others are
            // ignored.
            if (message != null && message.MicrosoftConnection != null && message.MicrosoftConnection.AuthenticationType == AuthenticationType.BrowserAuth)
            {
                if (SourceConnection != null && SourceConnection.SelectedTeamConnection?.DisplayableId == message.MicrosoftConnection.DisplayableId)
                {
                    SourceConnection.LoadConnections();
                    SourceConnection.SelectedTeamConnection = message.MicrosoftConnection;
                }
                else if (SourceConnection != null && SourceConnection.SelectedTeamConnection == null)
                {
                    SourceConnection.LoadConnections();
                }

                if (TargetConnection != null && TargetConnection.SelectedTeamConnection?.DisplayableId == message.MicrosoftConnection.DisplayableId)
                {
                    TargetConnection.LoadConnections();
                    TargetConnection.SelectedTeamConnection = message.MicrosoftConnection;
                }
                else if (TargetConnection != null && TargetConnection.SelectedTeamConnection == null)
                {
                    TargetConnection.LoadConnections();
                }
            }
        }

        #endregion Messaging Callbacks
    }
}
