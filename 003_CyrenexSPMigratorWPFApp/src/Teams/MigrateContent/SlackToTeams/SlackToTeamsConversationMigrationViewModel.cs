/*
 * Drives an eight-step wizard that moves Slack conversations into Microsoft Teams chats. The steps
 * are: connect Slack, connect the Teams tenant, pick user and group conversations, map users,
 * configure each chat, set global options, and review. It then either runs the migration now or
 * saves it as a scheduled job. All step changes go through NavigateToScreen, which builds each
 * step's child view model the first time the step is reached. ResetScreen nulls the view models
 * that depend on an earlier choice, so the next visit rebuilds them. Step numbers and
 * SlackToTeamsChatMigrationScreen values are swapped through int casts, and CurrentScreenNumber
 * holds the step shown. Event-aggregator messages carrying this ViewModelId handle navigation,
 * resets, the busy overlay and closing the tab.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Wizard host for the Slack-to-Teams chat module. It receives navigation, reset and
    /// dialog-close messages addressed to its ViewModelId and turns the choices made on each step
    /// into SKChatMigrationInfo entries for the migrator or the scheduler.
    /// </summary>
    public class SlackToTeamsConversationMigrationViewModel : SlackToTeamsBase, IHandle<NavigationMessage>, IHandle<ResetTeamValuesMessage>, IHandle<CloseDialogMessage>
    {
        #region Properties

        /// <summary>
        /// Backs SlackConversationExplorerViewModel, the group-conversations step (step 4), which
        /// is created with IsGroupsView set to true.
        /// </summary>
        SlackConversationExplorerViewModel chatHistoryExplorerViewModel;
        /// <summary>
        /// Backs SlackUserConversationsViewModel, the user-conversations step (step 3). Its
        /// selected conversations are combined with the group ones on the Mappings,
        /// GroupConfiguration and migration paths.
        /// </summary>
        SlackConversationExplorerViewModel slackUserConversationsViewModel;
        /// <summary>
        /// Backs GroupsConfigurationViewModel. Its GrpsConversations hold the per-chat CanMigrate,
        /// destination-name and file options that decide which selected conversations are actually
        /// migrated.
        /// </summary>
        GroupsConfigurationViewModel groupsConfigurationViewModel;
        private Visibility _slackHomeViewVisibility = Visibility.Collapsed;


        public Visibility SlackHomeViewVisibility
        {
            get { return _slackHomeViewVisibility; }
            set
            {
                _slackHomeViewVisibility = value;
                NotifyOfPropertyChange(() => SlackHomeViewVisibility);
            }
        }

        public SlackConversationExplorerViewModel SlackConversationExplorerViewModel
        {
            get { return chatHistoryExplorerViewModel; }
            set
            {
                chatHistoryExplorerViewModel = value;
                NotifyOfPropertyChange(() => SlackConversationExplorerViewModel);
            }
        }

        public SlackConversationExplorerViewModel SlackUserConversationsViewModel
        {
            get { return slackUserConversationsViewModel; }
            set
            {
                slackUserConversationsViewModel = value;
                NotifyOfPropertyChange(() => SlackUserConversationsViewModel);
            }
        }

        public GroupsConfigurationViewModel GroupsConfigurationViewModel
        {
            get { return groupsConfigurationViewModel; }
            set
            {
                groupsConfigurationViewModel = value;
                NotifyOfPropertyChange(() => GroupsConfigurationViewModel);
            }
        }


        private Visibility slackUserConversationsVisbility = Visibility.Collapsed;
        public Visibility SlackUserConversationsVisbility
        {
            get { return slackUserConversationsVisbility; }
            set
            {
                slackUserConversationsVisbility = value;
                NotifyOfPropertyChange(() => SlackUserConversationsVisbility);
            }
        }

        private Visibility groupsConfigurationVisibility = Visibility.Collapsed;
        public Visibility GroupsConfigurationVisibility
        {
            get { return groupsConfigurationVisibility; }
            set
            {
                groupsConfigurationVisibility = value;
                NotifyOfPropertyChange(() => GroupsConfigurationVisibility);
            }
        }

        private Visibility chatHistoryViewModelVisibility = Visibility.Collapsed;
        public Visibility SlackConversationViewModelVisibility
        {
            get { return chatHistoryViewModelVisibility; }
            set
            {
                chatHistoryViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackConversationViewModelVisibility);
            }
        }

        private Visibility _slackMigrateAsViewModelVisibility = Visibility.Collapsed;
        public Visibility SlackMigrateAsViewModelVisibility
        {
            get { return _slackMigrateAsViewModelVisibility; }
            set
            {
                _slackMigrateAsViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackMigrateAsViewModelVisibility);
            }
        }

        /// <summary>
        /// Cleared at the start of every navigation and passed as the prefix of the error text when
        /// a failed step falls back to the previous one.
        /// </summary>
        private string _customExceptionMessage;

        /// <summary>
        /// True only while NavigateToScreen runs. The BusyMessage handler reads it so that a
        /// child's "not busy" message cannot hide the overlay in the middle of a step change.
        /// </summary>
        bool _isNavigatingToScreen;

        public override string DisplayName
        {
            get
            {
                // Falls back to Constant.Source and Constant.Target when no connection has been
                // chosen yet, so the tab title never reads as empty text.
                string source = SourceConnection?.SelectedSlackConnection?.WorkSpace.Name ?? Constant.Source;
                string destination = TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target;
                Guid? migrationSessionId = MigrationConfig?.Report?.Id;
                // The session id is added only once a report exists with a non-empty id. For
                // example, with a report id, workspace "Acme" and tenant "contoso" the title is
                // "<id> - Acme - contoso"; before the migration starts it is just "Acme -
                // contoso".
                string title = migrationSessionId is not null && migrationSessionId != Guid.Empty ? $"{migrationSessionId.Value} - {source} - {destination}"
                    : $"{source} - {destination}";
                // The getter also copies the title into TabToolTip, so raising a change
                // notification for DisplayName keeps the tooltip in step with it.
                TabToolTip = title;
                return title;
            }
        }

        #endregion 

        #region Constructor

        public SlackToTeamsConversationMigrationViewModel(ILifetimeScope scope, IConnectionManager connectionManager,
            IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager) : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            // Subscribing here is what lets the Handle methods below receive NavigationMessage,
            // ResetTeamValuesMessage, CloseDialogMessage and BusyMessage at all.
            EventAggregator.Subscribe(this);
            MigrationModule = MigrationModule.SlackToTeams;
            // The module is set on both this view model and the shared MigrationConfig, because
            // the config is later serialized into scheduled items and read by the migrator.
            MigrationConfig.MigrationModule = MigrationModule.SlackToTeams;
            // The wizard panel is built from GetWizardSteps before the first navigation, because
            // ActivateScreen reads WizardInfoViewModel.WizardSteps.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId,
                MigrationConfig);
            // NavigateToScreen is async void, so the constructor returns before the
            // source-connection step has finished loading its connections.
            NavigateToScreen(SlackToTeamsChatMigrationScreen.SourceConnection);

        }

        #endregion

        #region Common methods
        /// <summary>
        /// The list is in StepNumber order from 1 to 8. ActivateScreen relies on this when it
        /// indexes WizardSteps[StepNumber - 2] to reach the previous step. Each TeamScreenName is
        /// an enum name that GetScreenNameByStepNumber parses back.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep() { Title = "Connect Slack", Description = "Connect to your slack", StepNumber = 1, TeamScreenName = SlackToTeamsChatMigrationScreen.SourceConnection.ToString() },
                new WizardStep() { Title = "Connect Destination", Description = "Connect to your target tenant", StepNumber = 2, TeamScreenName = SlackToTeamsChatMigrationScreen.DestinationConnection.ToString() },
                new WizardStep() { Title = "Users chats", Description = "Select users chats to migrate", StepNumber = 3, TeamScreenName = SlackToTeamsChatMigrationScreen.UsersConversations.ToString() },
                new WizardStep() { Title = "Group chats", Description = "Select groups chats to migrate", StepNumber = 4, TeamScreenName = SlackToTeamsChatMigrationScreen.GroupsConversations.ToString() },
                new WizardStep() { Title = "Mappings", Description = "Plan your mappings", StepNumber = 5, TeamScreenName = SlackToTeamsChatMigrationScreen.Mappings.ToString() },
                new WizardStep() { Title = "Chat Configurations", Description = "Plan your chat configurations", StepNumber = 6, TeamScreenName = SlackToTeamsChatMigrationScreen.GroupConfiguration.ToString() },
                new WizardStep() { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 7, TeamScreenName = SlackToTeamsChatMigrationScreen.GlobalSettings.ToString() },
                new WizardStep() { Title = "Review", Description = "Review and start your migration", StepNumber = 8,TeamScreenName = SlackToTeamsChatMigrationScreen.ReviewScreen.ToString(),IsLastRecord=true }
            };
        }

        /// <summary>
        /// Updates the wizard panel for a move to screenName. It must run before
        /// CurrentScreenNumber is overwritten, because it compares the old step with the target to
        /// tell a backward move from a forward one.
        /// </summary>
        public void ActivateScreen(SlackToTeamsChatMigrationScreen screenName)
        {
            // Backward move: only the active marker moves and the line before the target turns
            // white. Enabled and completed flags stay as they are, so later steps that were
            // already reached remain clickable.
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (WizardStep wizardStep in WizardInfoViewModel.WizardSteps)
                {
                    wizardStep.IsActive = GetScreenNameByStepNumber(wizardStep.StepNumber) == screenName;
                    if (wizardStep.IsActive && wizardStep.StepNumber > 1)
                    {
                        // StepNumber is 1-based and the list is 0-based, so StepNumber - 2 is the
                        // step just before. For example, activating step 3 recolors index 1, which
                        // is step 2.
                        WizardInfoViewModel.WizardSteps[wizardStep.StepNumber - 2].LineBrush =
                            new SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                // Forward move, or re-entering the same step: the target step is enabled if it was
                // not already, and the previous step is marked completed.
                foreach (WizardStep wizardStep in WizardInfoViewModel.WizardSteps)
                {
                    if (!wizardStep.IsEnabled)
                    {
                        wizardStep.IsEnabled = GetScreenNameByStepNumber(wizardStep.StepNumber) == screenName;
                    }
                    wizardStep.IsActive = GetScreenNameByStepNumber(wizardStep.StepNumber) == screenName;
                    if (wizardStep.IsActive && wizardStep.StepNumber > 1)
                    {
                        var previousWizardStep = WizardInfoViewModel.WizardSteps[wizardStep.StepNumber - 2];
                        previousWizardStep.LineBrush =
                            new SolidColorBrush(Colors.White);
                        // Only the immediate predecessor is marked completed. Earlier steps keep
                        // the flags they got when they were passed.
                        previousWizardStep.IsCompleted = true;

                    }
                }
            }
        }

        /// <summary>
        /// Shows one wizard step, creating its child view model the first time and re-showing it
        /// afterwards. If any step throws, the catch logs the error and falls back to the previous
        /// step. The finally always clears the busy flags. Callers do not wait for it, being async
        /// void.
        /// </summary>
        private async void NavigateToScreen(SlackToTeamsChatMigrationScreen screenName)
        {
            try
            {
                // IsBusy and _isNavigatingToScreen are raised together, so busy-off messages from
                // children are ignored until the finally below clears both.
                IsBusy = true;
                _isNavigatingToScreen = true;
                _customExceptionMessage = string.Empty;
                ActivateScreen(screenName);
                // From here on CurrentScreenNumber equals the target step. That is why
                // NavigateToNextScreen(true) inside a case returns to the step before this one.
                CurrentScreenNumber = (int)screenName;
                // Search boxes on both conversation explorers are cleared on every step change, so
                // returning to a list shows it unfiltered.
                SlackUserConversationsViewModel?.ClearSearchText();
                SlackConversationExplorerViewModel?.ClearSearchText();
                switch (screenName)
                {
                    case SlackToTeamsChatMigrationScreen.SourceConnection:
                        // Each case creates its view model only when the field is null.
                        // ResetScreen setting a field to null is therefore how a later step is
                        // forced to rebuild after an earlier choice changes.
                        if (SourceConnection == null)
                        {
                            // The last argument is the step to open next; the child is given
                            // DestinationConnection's number.
                            SourceConnection =
                                new SlackConnectionsControlViewModel(EventAggregator, MigrationBaseFactory,
                                    DialogManager, ViewModelId, (int)SlackToTeamsChatMigrationScreen.DestinationConnection);
                            SourceConnection.LoadConnections();
                        }
                        SourceConnection?.ClearSearchText();
                        SourceConnectionControlVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.DestinationConnection:
                        if (TargetConnection == null)
                        {
                            // The Teams connections control receives the chosen Slack connection,
                            // so SourceConnection must already have a selection when step 2 is
                            // first reached.
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory,
                                MigrationConfig, ExplorerPosition.Right, ViewModelId, (int)SlackToTeamsChatMigrationScreen.UsersConversations,
                                DialogManager, SourceConnection.SelectedSlackConnection);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnection?.ClearSearchText();
                        DestinationConnectionVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.UsersConversations:
                        // If the stored browser-auth cookies for the selected Teams connection
                        // have expired, the wizard steps back to the destination connection so the
                        // user can sign in again.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            return;
                        }

                        // A false result leaves the step without showing any control. On an
                        // exception FetchAndCheckSiteUrlValid has already navigated back itself.
                        if (!await FetchAndCheckSiteUrlValid())
                        {
                            return;
                        }
                        if (SlackUserConversationsViewModel == null)
                        {
                            // The user-conversations explorer is created only when the Teams
                            // account passes CheckTeamsHasLicense. Otherwise the wizard returns to
                            // the destination step and nothing is built, so the check runs again
                            // on the next visit.
                            if (await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection))
                            {
                                NotifyOfPropertyChange(() => DisplayName);
                                SlackUserConversationsViewModel = new SlackConversationExplorerViewModel(EventAggregator, MigrationBaseFactory,
                                    ViewModelId, (int)SlackToTeamsChatMigrationScreen.GroupsConversations, SourceConnection.SelectedSlackConnection);
                                // LoadConversations(false) is passed false on this step. The group
                                // step below passes whether any user conversation is selected.
                                await SlackUserConversationsViewModel.LoadConversations(false);
                            }
                            else
                            {
                                NavigateToNextScreen(true);
                                return;
                            }
                        }
                        SlackUserConversationsViewModel?.ClearSearchText();
                        SlackUserConversationsVisbility = Visibility.Visible;

                        break;
                    case SlackToTeamsChatMigrationScreen.GroupsConversations:

                        // The group explorer depends on the step-3 selection, so it is created
                        // only after SlackUserConversationsViewModel exists. ResetScreen for
                        // UsersConversations does not null it.
                        if (SlackConversationExplorerViewModel == null)
                        {
                            NotifyOfPropertyChange(() => DisplayName);
                            SlackConversationExplorerViewModel = new SlackConversationExplorerViewModel(EventAggregator, MigrationBaseFactory,
                                ViewModelId, (int)SlackToTeamsChatMigrationScreen.Mappings, SourceConnection.SelectedSlackConnection)
                            { IsGroupsView = true };
                            // The flag tells the group explorer whether at least one user
                            // conversation was picked, for example 2 selected items gives true.
                            await SlackConversationExplorerViewModel.LoadConversations(SlackUserConversationsViewModel.SelectedItemsCount > 0);
                        }
                        // The "any user selected" state is refreshed on every visit, not only at
                        // creation, because the user may change the step-3 selection and come
                        // back.
                        SlackConversationExplorerViewModel?.SetIsAnyUserSelected(SlackUserConversationsViewModel?.SelectedItemsCount > 0);
                        SlackConversationExplorerViewModel?.ClearSearchText();
                        SlackConversationViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.Mappings:
                        if (MappingsViewModel == null)
                        {
                            // Both content factories are built from MigrationConfig connections.
                            // The destination factory takes the DestinationConnection that
                            // FetchAndCheckSiteUrlValid replaced with the OneDrive-based
                            // connection on step 3.
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                MigrationBaseFactory, 0, (int)SlackToTeamsChatMigrationScreen.GroupConfiguration,slackConnection:SourceConnection.SelectedSlackConnection)
                            {
                                PermissionMsVisibility = Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                            await MappingsViewModel.LoadContent();
                            // Only Id, IsIm and IsMPIM are passed for mapping. The group
                            // selections come first and the user selections are appended.
                            var conversations = SlackConversationExplorerViewModel.Conversations.Where(s => s.IsSelected).Select(s => new SlackConversation() { Id = s.Id, IsIm=s.IsIM,IsMPIM=s.IsMPIM}).ToList();
                            conversations.AddRange(slackUserConversationsViewModel.Conversations.Where(s => s.IsSelected).Select(s => new SlackConversation() { Id = s.Id, IsIm = s.IsIM, IsMPIM = s.IsMPIM }).ToList());
                          // Users and groups are loaded only when the mappings view model is first
                          // created, so changing the conversation selection later has an effect
                          // only after ResetScreen clears MappingsViewModel.
                          await  MappingsViewModel.UsersGrpsMappingDialogView.LoadUsersAndGroups(conversations);
                        }
                        // A non-null GroupsConfigurationViewModel means the user came back from a
                        // later step, so the mappings saved in MigrationConfig are laid over the
                        // current mapping grid.
                        if (GroupsConfigurationViewModel != null && GroupsConfigurationViewModel.UsersGrpsMappingDialogView != null)
                        {
                            MappingsViewModel.UsersGrpsMappingDialogView.PrepareMappingsByOldMappings(MigrationConfig.PeopleOrGroupMappings);
                        }
                        // Empty search strings reset both source and destination filters of the
                        // mapping grid on every visit.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.GroupConfiguration:
                        if (GroupsConfigurationViewModel == null)
                        {
                            // The mappings chosen on step 5 are captured here, once, when the
                            // configuration step is first built. ResetScreen for Mappings nulls
                            // GroupsConfigurationViewModel so that edited mappings are picked up
                            // again.
                            PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                            GroupsConfigurationViewModel = new GroupsConfigurationViewModel(EventAggregator, MigrationBaseFactory,
                                ViewModelId, SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory), 
                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                (int)SlackToTeamsChatMigrationScreen.GlobalSettings,SourceConnection.SelectedSlackConnection);
                            // Destination chats are fetched before the groups load. The migration
                            // paths later match DestName against DestinationChats by topic to
                            // reuse an existing chat.
                            await GroupsConfigurationViewModel.FetchDestinationChats();
                            // The full selected conversation view models are passed here, group
                            // ones first and then user ones, unlike the id-only objects used for
                            // mappings.
                            var conversations= SlackConversationExplorerViewModel.Conversations.Where(s=>s.IsSelected).ToList();
                            conversations.AddRange(slackUserConversationsViewModel.Conversations.Where(s => s.IsSelected));
                          // LoadGroups runs on the thread pool and is awaited, so the
                          // configuration grid is filled before the step becomes visible.
                          await  Task.Run(()=> GroupsConfigurationViewModel.LoadGroups(conversations));
                        }
                        GroupsConfigurationVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.GlobalSettings:
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            // When the configuration step has its own mapping dialog, its mappings
                            // replace the ones captured from step 5. Later code reads
                            // PeopleOrGroupMappings, so the last writer wins.
                            if(GroupsConfigurationViewModel.UsersGrpsMappingDialogView!=null)
                            PeopleOrGroupMappings = GroupsConfigurationViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                            // Turbo mode and site-object options are hidden for this module.
                            // PrepareMigrationConfig also forces IsTurbo to false on the
                            // scheduling path.
                            SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator,MigrationBaseFactory, ViewModelId, (int)SlackToTeamsChatMigrationScreen.ReviewScreen,HasAzureConection)
                            { TurboModeVisibility = Visibility.Collapsed,SiteObjectsVisibility = Visibility.Collapsed,IsFromSettings=true };
                        }
                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.ReviewScreen:
                       
                        // The review view model is rebuilt on every visit, so its general settings
                        // and chat summary always reflect the current global settings and chat
                        // configuration.
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackToTeamsChatMigrationScreen.StartMigration,
                            SlackGlobalSettingsViewModel, true);
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();
                        // One summary line per configured conversation, taken from each entry's
                        // ActionDescription.
                        SlackToTeamsReviewViewModel.ChatConfigurationsSummary = new List<string>(GroupsConfigurationViewModel.GrpsConversations.Select(s => s.ActionDescription));
                        SlackToTeamsReviewViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.StartMigration:
                        // Expired cookies at start time throw away everything after the
                        // destination connection. The current step is set to 2, dependent view
                        // models are nulled, later wizard steps are reset, and step 2 is shown
                        // again.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            CurrentScreenNumber = (int)SlackToTeamsChatMigrationScreen.DestinationConnection;
                            ResetScreen(SlackToTeamsChatMigrationScreen.DestinationConnection);
                            ClearWizardSteps(SlackToTeamsChatMigrationScreen.DestinationConnection);
                            NavigateToScreen(SlackToTeamsChatMigrationScreen.DestinationConnection);
                            return;
                        }
                        // A true result starts the migration, immediate or scheduled. A false
                        // result returns the wizard to the review step.
                        if (await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            await StartChatsMigration();
                        }
                        else
                        {
                            NavigateToNextScreen(true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logger is reached through MigrationConfig?, so this line has no effect when
                // MigrationConfig is null.
                MigrationConfig?.Logger.LogException(ex, "");
                // CurrentScreenNumber is set to the previous step before falling back, so the
                // wizard panel and later ±1 navigation count from the step being returned to.
                CurrentScreenNumber = (int)screenName - 1;
                // _customExceptionMessage is passed as the message prefix; it is empty unless
                // something set it after navigation started.
                SwitchToPreviousView(ex, screenName, _customExceptionMessage);
            }
            finally
            {
                // Clearing the flag before IsBusy lets later BusyMessage handling set IsBusy
                // freely again.
                _isNavigatingToScreen = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true when the signed-in Teams account has a non-empty OneDrive URL. In that case
        /// MigrationConfig.DestinationConnection is replaced by the connection the Teams helper
        /// builds for that URL. On any exception it falls back from the user-conversations step and
        /// returns false.
        /// </summary>
        private async Task<bool> FetchAndCheckSiteUrlValid()
        {
            try
            {
                // Only the first entry of MicrosoftConnections is used to query the OneDrive URL.
                using (TeamsClient teamsClient = new(MigrationConfig.DestinationConnection.MicrosoftConnections[0], MigrationConfig))
                {
                    string siteUrl = await teamsClient.GetMyOneDriveUrl();
                    if (!string.IsNullOrEmpty(siteUrl))
                    {
                        using (ISKTeamsHelper teamsHelper = MigrationBaseFactory.GetInstance<ISKTeamsHelper>())
                        {
                            // This replacement is why later steps and PrepareConfigForMigration
                            // use the OneDrive site as the destination SiteUrl and SiteName.
                            MigrationConfig.DestinationConnection = await teamsHelper.FillAndGetConnection(siteUrl);
                        }
                    }
                    return !string.IsNullOrEmpty(siteUrl);
                }
            }
            catch (Exception ex)
            {
                // The step before UsersConversations is shown and an exception message starting
                // with this text is published.
                SwitchToPreviousView(ex, SlackToTeamsChatMigrationScreen.UsersConversations, "Unable to fetch OneDrive siteurl");
                return false;
            }
        }

        /// <summary>
        /// Fills the MigrationConfig fields the scheduling path needs before the config is
        /// serialized. It requires a selected Teams connection and a non-null
        /// DestinationConnection.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            // Both the view model flag and the config flag are turned off in one chained
            // assignment.
            IsTurboMode = MigrationConfig.IsTurbo = false;
            // A null mapping list becomes an empty list, so the serialized config always carries a
            // list.
            MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
            // The destination credentials are rebuilt from the selected Teams connection's
            // DisplayableId and Password, replacing whatever credentials the connection held.
            MigrationConfig.DestinationConnection.Credentials = new Basic()
            {
                UserName = TargetConnection.SelectedTeamConnection.DisplayableId,
                DecryptedPassword = TargetConnection.SelectedTeamConnection.Password
            };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;
        }

        /// <summary>
        /// Moves a schedule that is already in the past up to the current moment. Nothing changes
        /// for an immediate run or for a future ScheduledDate.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                // Only a ScheduledDate earlier than now triggers the adjustment. The recurring
                // time-of-day values are checked only inside this branch.
                if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;

                    // For recurring intervals the time of day is raised to now when it is earlier.
                    // For example, a daily time of 08:00 with now at 10:30 becomes 10:30, while
                    // 14:00 is kept. Once needs no time of day.
                    switch (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {
                        case ScheduleInterval.Once:
                            break;
                        case ScheduleInterval.Hourly:
                            var time = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time;
                            if (time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Daily:
                            time = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time;
                            if (time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Weekly:
                            time = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time;
                            if (time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;

                        case ScheduleInterval.Monthly:
                            time = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time;
                            if (time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time = DateTime.Now.TimeOfDay;

                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the scheduled job record. MigrationConfig is serialized at this call, so
        /// PrepareMigrationConfig, SetScheduleTimeForMiration and SetRootSiteUrl must already have
        /// run for their values to be stored.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem()
        {
            // ScheduledDate uses the chosen date only if it is more than one minute ahead;
            // otherwise now plus three minutes is used. For example, after
            // SetScheduleTimeForMiration moves a past date to now, the job gets now plus three
            // minutes.
            ScheduledItem scheduledItem = new()
            {
                Name = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleName,
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.Teams,
                MigrationModule = MigrationModule,
                CreatedOn = DateTime.Now,
                MigrationStatus = ScheduledMigrationStatus.Scheduled,
                ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty,
                ScheduleInterval = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                ScheduledDate = SlackGlobalSettingsViewModel.IsScheduledMigration && SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ?
                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(3),

            };
            return scheduledItem;
        }

        /// <summary>
        /// Copies the Slack and Teams connections and the global-setting values into a
        /// SlackMigrationInfo for the scheduled job's additional info. The immediate path builds
        /// the same object inline.
        /// </summary>
        private SlackMigrationInfo PrepareAndGetSlackMigrationInfo()
        {
            var slackMigrationInfo = new SlackMigrationInfo()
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
            return slackMigrationInfo;
        }

        /// <summary>
        /// Packs the SlackMigrationInfo and the serialized import-copy options into the object
        /// stored as the scheduled item's AditionalInfo.
        /// </summary>
        SlackToTeamsAdditionalInfo PrepareAndGetSlackToTeamsAdditionalInfo()
        {
            SlackToTeamsAdditionalInfo additionalInfo = new()
            {
                SlackMigrationInfo = PrepareAndGetSlackMigrationInfo(),
                ImportCopyOptionsMessage = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage.Serialize(),
            };
            return additionalInfo;
        }

        /// <summary>
        /// Saves the migration as a scheduled item plus a master job that lists that item's id,
        /// then reports success or failure in a modal dialog. Any exception only sets isScheduled
        /// to false and logs it. Publishing the schedule update and closing the tab happen only on
        /// success.
        /// </summary>
        private async Task ScheduleSlackConversationsMigration()
        {
            // Starts as true and is cleared only by the catch, so the finally block can choose the
            // dialog text and decide whether to close the tab.
            bool isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;
                List<string> listOfDestinationIds = new List<string>();
                // Called before SetRootSiteUrl and PrepareAndGetScheduleItem, so the serialized
                // config already holds the mappings and destination credentials.
                PrepareMigrationConfig();
                SetScheduleTimeForMiration();
                await SetRootSiteUrl();
                var scheduledItem = PrepareAndGetScheduleItem();
                List<SKChatMigrationInfo> skChatMigrationInfo = new List<SKChatMigrationInfo>();

                // Each selected user conversation defaults to a one-on-one chat. It is queued only
                // when the configuration grid has a CanMigrate entry with the same Id.
                foreach (SlackConversationViewModel userConversation in SlackUserConversationsViewModel.Conversations.Where(s => s.IsSelected))
                {
                    SKChatMigrationInfo chatMigrationInfo = new SKChatMigrationInfo()
                    {
                        Conversation = new SlackConversation()
                        {
                            Id = userConversation.Id,
                            IsMPIM = userConversation.IsMPIM,
                            IsIm = userConversation.IsIM,
                            Name = userConversation.Name,
                            Members = userConversation.Members,
                            Created = userConversation.Created
                        },
                        ChatType = ChatType.OneOnOne
                    };
                    // FirstOrDefault means that if several configuration entries share an Id, only
                    // the first with CanMigrate set is used.
                    var userConfiguration = GroupsConfigurationViewModel.GrpsConversations.FirstOrDefault(s => s.CanMigrate && s.Id == userConversation.Id);

                    if (userConfiguration != null)
                    {

                        // Converting to a group chat reuses an existing destination chat whose
                        // Topic matches DestName under EqualInvariant. Otherwise a new chat object
                        // is sent with only Topic set.
                        if (userConfiguration.CanMigrateAsGroupChat)
                        {
                            chatMigrationInfo.ChatType = ChatType.GroupChat;
                            var destChat = GroupsConfigurationViewModel.DestinationChats.FirstOrDefault(s => s.Topic.EqualInvariant(userConfiguration.DestName));

                            chatMigrationInfo.Chat = destChat ?? new SKChat()
                            {
                                Topic = userConfiguration.DestName
                            };
                        }
                        else
                        {
                            // A null Chat leaves the destination chat for a one-on-one migration
                            // to be chosen by the code that runs the job.
                            chatMigrationInfo.Chat = null;
                        }

                        chatMigrationInfo.CanMigrateFiles = userConfiguration.CanMigrateFiles;
                        chatMigrationInfo.CanMigrateConversationsAsPosts = userConfiguration.CanMigrateConversations;
                        // The scheduled run takes only the chats marked CanMigrate.
                        chatMigrationInfo.CanMigrate = true;
                        skChatMigrationInfo.Add(chatMigrationInfo);

                    }
                }

                // Selected group conversations always start as group chats and are matched to
                // their configuration by Id in the same way.
                foreach (SlackConversationViewModel groupConversation in SlackConversationExplorerViewModel.Conversations.Where(s => s.IsSelected))
                {
                    SKChatMigrationInfo chatMigrationInfo = new SKChatMigrationInfo()
                    {
                        Conversation = new SlackConversation()
                        {
                            Id = groupConversation.Id,
                            IsMPIM = groupConversation.IsMPIM,
                            IsIm = groupConversation.IsIM,
                            Name = groupConversation.Name,
                            Members = groupConversation.Members,
                            Created = groupConversation.Created
                        },
                        ChatType = ChatType.GroupChat
                    };
                    var groupConfiguration = GroupsConfigurationViewModel.GrpsConversations.FirstOrDefault(s => s.CanMigrate && s.Id == groupConversation.Id);
                    // Selected group conversations without a CanMigrate configuration are not
                    // queued, as in the immediate run.
                    if (groupConfiguration != null)
                    {
                        // The destination chat is reused when a fetched chat's Topic matches
                        // DestName. Otherwise a new SKChat carrying only that Topic is stored.
                        var destChat = GroupsConfigurationViewModel.DestinationChats.FirstOrDefault(s => s.Topic.EqualInvariant(groupConfiguration.DestName));
                        chatMigrationInfo.Chat = destChat ?? new SKChat() { Topic = groupConfiguration.DestName };
                        chatMigrationInfo.CanMigrateFiles = groupConfiguration.CanMigrateFiles;
                        chatMigrationInfo.CanMigrateConversationsAsPosts = groupConfiguration.CanMigrateConversations;
                        chatMigrationInfo.CanMigrate = true;
                        skChatMigrationInfo.Add(chatMigrationInfo);
                    }

                }
                // The chat list and additional info are stored as JSON strings on the item, next
                // to the MigrationConfig JSON captured earlier.
                scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(skChatMigrationInfo);
                SlackToTeamsAdditionalInfo additionalInfo = PrepareAndGetSlackToTeamsAdditionalInfo();
                scheduledItem.AditionalInfo = JsonConvert.SerializeObject(additionalInfo);
                // A job left without a schedule name is saved as "Conversations".
                if (string.IsNullOrEmpty(scheduledItem.Name))
                    scheduledItem.Name = "Conversations";

                // The scheduled item is saved before the master job, which reads scheduledItem.Id
                // from it afterwards.
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);

                // The master job is named "<workspace name> :: <tenant name>" and always covers
                // exactly this one scheduled item.
                masterJob = new()
                {
                    Name = SourceConnection.SelectedSlackConnection.WorkSpace.Name + " :: " + TargetConnection.SelectedTeamConnection.TenantName,
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                    ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                    SourceConnectionUrl = SourceConnection.SelectedSlackConnection.WorkSpace.Domain,
                    DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    ScheduledItemsIds = new List<int>() { scheduledItem.Id },
                    ScheduledJobsCount = 1
                };
                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
            }
            catch (Exception ex)
            {
                // The failure is only logged. The user is told through the error dialog shown in
                // the finally block.
                isScheduled = false;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
                // Success is announced with CanUpdateTeams set, on a background thread, before the
                // dialog appears.
                if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage()
                {
                    CanUpdateTeams = true
                });
                // The dialog shows Constant.Info with the scheduled message on success, or
                // Constant.Error with the failure message otherwise, and is awaited until closed.
                ScheduleInfoDialogViewModel messageDialog = new(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);
                await DialogManager.ShowModalPopup(messageDialog, this);
                // Only after a successful save does the wizard tab close, passing the master job
                // to the close message.
                if (isScheduled) EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage()
                {
                    MigrationModule = MigrationModule,
                    ViewModelId = ViewModelId,
                    ScheduleMasterItem = masterJob
                });
            }
        }

        /// <summary>
        /// Runs the migration now, or hands off to scheduling when the global settings ask for it.
        /// The immediate path prepares the config and report, starts the listener task, and builds
        /// one SKChatMigrationInfo per selected conversation that has a CanMigrate configuration.
        /// It then runs the DM migrator and always writes the final report and shows the completion
        /// dialog.
        /// </summary>
        public async Task StartChatsMigration()
        {
            // The scheduling path returns early, so none of the report, listener or CancelSource
            // handling below applies to it.
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                await ScheduleSlackConversationsMigration();
                return;
            }
            try
            {
                // PrepareForMigration is called before PrepareConfigForMigration, which reads
                // CancelSource and initializes the report the listener and final save use.
                PrepareForMigration();
                await PrepareConfigForMigration();
                NotifyOfPropertyChange(() => DisplayName);
                // StartListening runs on the thread pool while the migrator works. Every exit path
                // below calls FinishAddItems and then awaits this handle, so the listener is told
                // nothing more is coming before it is waited on.
                BlockingCollectionHandle = Task.Run(StartListening);
                var slackMigrationInfo = new SlackMigrationInfo()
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
                // The migration runs as the workspace admin user: CurrentUser is overwritten with
                // AdminUser on the selected Slack connection object itself.
                slackMigrationInfo.SlackConnection.CurrentUser = slackMigrationInfo.SlackConnection.AdminUser;
                List<SKChatMigrationInfo> skChatMigrationInfo = new List<SKChatMigrationInfo>();

                // Same selection rule as the scheduling path: only selected user conversations
                // with a matching CanMigrate configuration are migrated, and the rest are dropped
                // silently.
                foreach (SlackConversationViewModel conversation in SlackUserConversationsViewModel.Conversations.Where(s => s.IsSelected))
                {
                    SKChatMigrationInfo chatMigrationInfo = new SKChatMigrationInfo()
                    {
                        Conversation = new SlackConversation()
                        {
                            Id = conversation.Id,
                            IsMPIM = conversation.IsMPIM,
                            IsIm = conversation.IsIM,
                            Name = conversation.Name,
                            Members = conversation.Members,
                            Created = conversation.Created
                        },
                        ChatType = ChatType.OneOnOne
                    };
                    var userConfiguration = GroupsConfigurationViewModel.GrpsConversations.FirstOrDefault(s => s.CanMigrate && s.Id == conversation.Id);

                    if (userConfiguration != null)
                    {

                        if (userConfiguration.CanMigrateAsGroupChat)
                        {
                            chatMigrationInfo.ChatType = ChatType.GroupChat;
                            // An existing destination chat whose Topic matches DestName is reused.
                            // Otherwise a new chat marked as a group chat is requested with that
                            // topic.
                            var destChat = GroupsConfigurationViewModel.DestinationChats.FirstOrDefault(s => s.Topic.EqualInvariant(userConfiguration.DestName));

                            chatMigrationInfo.Chat = destChat ?? new SKChat()
                            {
                                Topic = userConfiguration.DestName,
                                ChatType = ChatType.GroupChat
                            };
                        }
                        else
                        {
                            chatMigrationInfo.Chat = null;
                        }

                        chatMigrationInfo.CanMigrateFiles = userConfiguration.CanMigrateFiles;
                        chatMigrationInfo.CanMigrateConversationsAsPosts = userConfiguration.CanMigrateConversations;
                        skChatMigrationInfo.Add(chatMigrationInfo);

                    }
                }

                // Every selected group conversation is sent as a group chat to a topic-matched
                // existing chat or a new one, provided its configuration allows migration.
                foreach (SlackConversationViewModel conversation in SlackConversationExplorerViewModel.Conversations.Where(s => s.IsSelected))
                {
                    SKChatMigrationInfo chatMigrationInfo = new SKChatMigrationInfo()
                    {
                        Conversation = new SlackConversation()
                        {
                            Id = conversation.Id,
                            IsMPIM = conversation.IsMPIM,
                            IsIm = conversation.IsIM,
                            Name = conversation.Name,
                            Members = conversation.Members,
                            Created = conversation.Created
                        },
                        ChatType = ChatType.GroupChat
                    };
                    var groupConfiguration = GroupsConfigurationViewModel.GrpsConversations.FirstOrDefault(s => s.CanMigrate && s.Id == conversation.Id);
                    if (groupConfiguration != null)
                    {
                        var destChat = GroupsConfigurationViewModel.DestinationChats.FirstOrDefault(s => s.Topic.EqualInvariant(groupConfiguration.DestName));
                        chatMigrationInfo.Chat = destChat ?? new SKChat()
                        {
                            Topic = groupConfiguration.DestName,
                            ChatType = ChatType.GroupChat
                        };
                        chatMigrationInfo.CanMigrateFiles = groupConfiguration.CanMigrateFiles;
                        chatMigrationInfo.CanMigrateConversationsAsPosts = groupConfiguration.CanMigrateConversations;
                        skChatMigrationInfo.Add(chatMigrationInfo);
                    }

                }

                // The migrator is resolved from the factory and disposed by the using block once
                // StartChatsMigrations completes or throws.
                using (ISKSlackDMMigrator slackMigrator =
                    MigrationBaseFactory.GetInstance<ISKSlackDMMigrator>())
                {
                    await slackMigrator.StartChatsMigrations(slackMigrationInfo, skChatMigrationInfo);
                }

                // Closing the item feed before awaiting the listener lets the listener finish
                // before the status is read from the config.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                // Cancellation is logged and recorded in both the report and MigrationStatus.
                // CnvrtStartedToCancel runs only when IsCancelledByBehaviour is set.
                MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // The error is recorded as a migrate failure for TeamsChatsContents before the
                // feed is closed and the exception is logged with its stack.
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.TeamsChatsContents);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                // The final report save runs on success, cancellation and error alike, followed by
                // the completion notice, the recent-sessions refresh and the completion dialog.
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Final });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions()
                {
                    IsUpdate = true
                });
                ShowMigrationCompletionDialog(ActionType);
                // CancelSource is disposed at the end, after the config has already been handed
                // its token and source.
                CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Sets up MigrationConfig for an immediate run: action type, source and destination web
        /// info, cancellation, mappings, root site URL and an initial report save. Any exception is
        /// logged and swallowed, so StartChatsMigration goes on with whatever was set before the
        /// failure.
        /// </summary>
        private async Task PrepareConfigForMigration()
        {
            try
            {
                // The action type is set both here and on MigrationConfig, and the completion
                // dialog later reads ActionType.
                ActionType = MigrationConfig.ActionType = ActionType.Export;
                // The source web points at the Slack web client for the workspace Id, with the
                // workspace name as title and an empty third value.
                MigrationConfig.CurrentSourceWeb = new SKWebInfo("https://app.slack.com/client/" +
                    SourceConnection.SelectedSlackConnection.WorkSpace.Id, SourceConnection.SelectedSlackConnection.WorkSpace.Name, "");
                // A trailing slash is added when SiteUrl lacks one, so an address ending in
                // "/sites/a" is stored as ending in "/sites/a/". An address already ending in "/"
                // is kept as it is.
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl.EndsWith("/") ? MigrationConfig.DestinationConnection.SiteUrl :
                    MigrationConfig.DestinationConnection.SiteUrl + "/",
                    MigrationConfig.DestinationConnection.SiteName
                    );
                // The config receives both the token and the source, so code holding only
                // MigrationConfig can observe or trigger cancellation.
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                await SetRootSiteUrl();
                // The report is created after the web and mapping fields are set, then saved once
                // in the initial mode. StartChatsMigration saves it again in the final mode.
                MigrationConfig.InitializeReport(MigrationSessionType.Migration);
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Intial });
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Discards the state of teamScreen and everything it depends on, hides every control, and
        /// shows the step before it. It then publishes the exception with text
        /// "&lt;msg&gt;-&lt;exception message&gt;", so an empty msg produces text starting with
        /// "-".
        /// </summary>
        public void SwitchToPreviousView(Exception ex, SlackToTeamsChatMigrationScreen teamScreen, string msg = "")
        {
            ResetScreen(teamScreen);
            CollapseAllControls();
            // The enum is decremented directly, so this assumes teamScreen is not the first step.
            // The new navigation is not awaited.
            NavigateToScreen(teamScreen - 1);
            // The message carries MigrationConfig.Id as its ViewModelId, not this view model's
            // ViewModelId.
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
            {
                ViewModelId = MigrationConfig.Id,
                Exception = ex,
                ExceptionMsg = msg + "-" + SKHelper.GetExceptionMessage(ex)
            });
        }

        /// <summary>
        /// Resets the wizard panel from the current step onward, using CurrentScreenNumber rather
        /// than the parameter.
        /// </summary>
        private void ClearWizardSteps(SlackToTeamsChatMigrationScreen currentScreenName)
        {
            // Skip(CurrentScreenNumber - 1) starts at the current step's index. For example, with
            // CurrentScreenNumber 2 it visits steps 2 to 8.
            foreach (var wizardStep in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                // The current step keeps its enabled, active and completed flags and only has its
                // line grayed. Every later step loses all three flags and is grayed too.
                if (CurrentScreenNumber == wizardStep.StepNumber)
                {
                    wizardStep.LineBrush = new SolidColorBrush(Colors.Gray);

                }
                else
                {
                    wizardStep.IsActive = wizardStep.IsCompleted = wizardStep.IsEnabled = false;
                    wizardStep.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Nulls the child view models and mappings that depend on slackToTeamsScreen, so the lazy
        /// checks in NavigateToScreen rebuild them on the next forward visit. Steps from
        /// GlobalSettings onward discard nothing.
        /// </summary>
        public void ResetScreen(SlackToTeamsChatMigrationScreen slackToTeamsScreen)
        {
            switch (slackToTeamsScreen)
            {
                // Changing the Slack connection invalidates everything, including the Teams
                // connection control, which was built with the previous Slack selection.
                case SlackToTeamsChatMigrationScreen.SourceConnection:
                    TargetConnection = null;
                    MappingsViewModel = null;
                    SlackUserConversationsViewModel = null;
                    SlackConversationExplorerViewModel = null;
                    GroupsConfigurationViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel = null;
                    break;
                case SlackToTeamsChatMigrationScreen.DestinationConnection:
                    MappingsViewModel = null;
                    SlackUserConversationsViewModel = null;
                    SlackConversationExplorerViewModel = null;
                    GroupsConfigurationViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel = null;
                    break;
                // A change to the group selection drops the mapping and configuration models built
                // from it but keeps both conversation explorers.
                case SlackToTeamsChatMigrationScreen.GroupsConversations:
                    GroupsConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackToTeamsChatMigrationScreen.UsersConversations:
                    GroupsConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                // Only the mapping lists are dropped here. The configuration view model itself is
                // kept and re-shown.
                case SlackToTeamsChatMigrationScreen.GroupConfiguration:
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackToTeamsChatMigrationScreen.Mappings:
                    GroupsConfigurationViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackToTeamsChatMigrationScreen.GlobalSettings:
                    break;
                case SlackToTeamsChatMigrationScreen.ReviewScreen:
                    break;

                case SlackToTeamsChatMigrationScreen.StartMigration:
                    break;
            }
        }

        /// <summary>
        /// Hides every step control in one chained assignment before another step is made visible.
        /// </summary>
        private void CollapseAllControls()
        {
            SourceConnectionControlVisibility =
                GroupsConfigurationVisibility =
                    SlackUserConversationsVisbility =
                        SlackConversationViewModelVisibility =
                            DestinationConnectionVisibility =
                                MappingsViewModelVisibility =
                                    GlobalSettingsViewModelVisibility =
                                        SlackToTeamsReviewViewModelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Steps one wizard step forward, or back when isPrevious is true, counting from
        /// CurrentScreenNumber.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen(GetScreenNameByStepNumber(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }

        /// <summary>
        /// Maps a 1-based step number to its screen by parsing that step's TeamScreenName.
        /// </summary>
        private SlackToTeamsChatMigrationScreen GetScreenNameByStepNumber(int number)
        {
            // Number 9 has no wizard step, so it is mapped straight to StartMigration. This is how
            // Next on the review step (8) starts the migration.
            if (number == 9)
                return SlackToTeamsChatMigrationScreen.StartMigration;
            // Any other number with no matching step leaves TryParse with a null name, so the
            // enum's default value is returned.
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number)?.TeamScreenName, out SlackToTeamsChatMigrationScreen screenName);
            return screenName;
        }

        /// <summary>
        /// Returns the screen whose wizard step has exactly this TeamScreenName. A name not in the
        /// step list gives the enum's default value.
        /// </summary>
        private SlackToTeamsChatMigrationScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name)?.TeamScreenName, out SlackToTeamsChatMigrationScreen screenName);
            return screenName;
        }
        #endregion

        #region Events

        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {

                CollapseAllControls();
                // A non-empty ScreenName takes priority over ScreenNumber when choosing the
                // target.
                NavigateToScreen(string.IsNullOrEmpty(message.ScreenName) ? GetScreenNameByStepNumber(message.ScreenNumber) : GetScreenNameByName(message.ScreenName));
            }
        }

        /// <summary>
        /// Closing the completion dialog clears the report and asks the shell to close this wizard
        /// tab. Closing the failure dialog only hides it.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    // The report is set to null only once the user has dismissed the completion
                    // dialog, after StartChatsMigration has already written the final report.
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage()
                    {
                        MigrationModule = MigrationModule,
                        ViewModelId = ViewModelId
                    });
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        public override void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                // The condition reduces to message.IsBusy || !_isNavigatingToScreen. A busy-on
                // message is always applied, while a busy-off message is ignored during
                // navigation. For example, a child sending IsBusy false mid-navigation leaves the
                // overlay up until NavigateToScreen clears it.
                if (!((!_isNavigatingToScreen || !message.IsBusy) && !message.IsBusy) || !_isNavigatingToScreen) IsBusy = message.IsBusy;
                // An empty or null message shows "Please wait...".
                BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
            }
        }

        /// <summary>
        /// Handles a reset request for the given step by discarding its dependent state and then
        /// clearing the wizard panel from CurrentScreenNumber onward.
        /// </summary>
        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                // The message's screen number is cast straight to the enum, relying on step
                // numbers and enum values matching.
                ResetScreen((SlackToTeamsChatMigrationScreen)message.CurrentScreenNumber);
                ClearWizardSteps((SlackToTeamsChatMigrationScreen)message.CurrentScreenNumber);
            }
        }
        #endregion
    }

}
