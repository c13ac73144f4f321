/*
 * Runs the tenant-to-tenant Teams wizard as a chain of screens driven by CurrentScreenNumber. Step
 * controls publish NavigationMessage (next step) or ResetTeamValuesMessage (a choice changed); the
 * Handle methods collapse the panels and call NavigateToScreen, or drop later view models.
 * NavigateToScreen builds each step's view model the first time it is reached and keeps it for
 * later visits. ActivateScreen, NavigateToNextScreen and ClearWizardSteps all read
 * CurrentScreenNumber, so the order in which it is set against those calls matters. The final
 * StartMigration screen has no panel; it only checks both sign-ins and schedules the jobs.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// Wizard tab that copies whole teams from one tenant into another: source connection, the
    /// source team, target connection, team configuration, mappings, global settings and review.
    /// Its last step saves one scheduled job a team (MigrationModule.TeamToTeams, the team's
    /// TeamConfiguredResource in SelectedSourceItems) under a master job; the scheduler runs them
    /// through ITeamsToTeamsImporter. Handlers act only on messages carrying this tab's ViewModelId.
    /// </summary>
    public class TeamsToTeamsViewModel : TeamsToTeamsBaseScreen, IHandle<NavigationMessage>, IHandle<ResetTeamValuesMessage>
    {
        /// <summary>
        /// Built at the source items step; it is rebuilt when missing or when its list of loaded
        /// teams is empty.
        /// </summary>
        private TeamResourceExplorerViewModel teamSourceResourceExplorerViewModel;
        /// <summary>
        /// Built once at the team configuration step; ResetScreen clears it when either connection
        /// step is reset.
        /// </summary>
        private TeamsConfigurationViewModel teamsConfigurationViewModel;

        public TeamResourceExplorerViewModel TeamSourceResourceExplorerViewModel
        {
            get => teamSourceResourceExplorerViewModel;
            set { teamSourceResourceExplorerViewModel = value; NotifyOfPropertyChange(() => TeamSourceResourceExplorerViewModel); }
        }

        public TeamsConfigurationViewModel TeamsConfigurationViewModel
        {
            get => teamsConfigurationViewModel;
            set { teamsConfigurationViewModel = value; NotifyOfPropertyChange(() => TeamsConfigurationViewModel); }
        }

        /// <summary>Source tenant - target tenant; reading it also sets TabToolTip.</summary>
        public override string DisplayName
        {
            get
            {
                // Until a connection is picked, the fallback constants fill its half of the title.
                // The source items and team configuration steps raise a notification for this
                // property so the tab title updates after each connection is chosen.
                var name = (SourceConnection?.SelectedTeamConnection?.TenantName ?? Constant.Source) + " - " + (TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target);
                TabToolTip = name;
                return name;
            }
        }

        public TeamsToTeamsViewModel(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator,
            IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager)
            : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            // Subscribing lets both Handle methods receive messages; each handler then ignores any
            // message whose ViewModelId is not this tab's.
            EventAggregator.Subscribe(this);
            // Set before the wizard info, which receives MigrationConfig; the jobs serialize it.
            MigrationModule = MigrationModule.TeamToTeams;
            MigrationConfig.MigrationModule = MigrationModule;
            // Built from the seven-step list; the steps' flags are later changed in place by
            // ActivateScreen and ClearWizardSteps.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig);
            // NavigateToScreen is async void, so the constructor returns without waiting for the
            // first step to finish.
            NavigateToScreen(TeamsToTeamsScreen.SourceConnection);
        }

        /// <summary>StepNumber equals the TeamsToTeamsScreen value of the step (ActivateScreen casts it).</summary>
        private List<WizardStep> GetWizardSteps()
        {
            // The list order must match StepNumber, because ActivateScreen finds the step before
            // another as WizardSteps[StepNumber - 2]. StartMigration has no entry here, and
            // ActivateScreen returns early for it.
            return new List<WizardStep>
            {
                new WizardStep { Title = "Connect to Source", Description = "Connect to your source tenant", StepNumber = 1, TeamScreenName = TeamsToTeamsScreen.SourceConnection.ToString() },
                new WizardStep { Title = "Choose Source Teams", Description = "Choose the teams to migrate", StepNumber = 2, TeamScreenName = TeamsToTeamsScreen.SourceItems.ToString() },
                new WizardStep { Title = "Connect Destination", Description = "Connect to your target tenant", StepNumber = 3, TeamScreenName = TeamsToTeamsScreen.DestinationConnection.ToString() },
                new WizardStep { Title = "Teams Configurations", Description = "Plan how to migrate teams", StepNumber = 4, TeamScreenName = TeamsToTeamsScreen.TeamConfiguration.ToString() },
                new WizardStep { Title = "Mappings", Description = "Plan your mappings", StepNumber = 5, TeamScreenName = TeamsToTeamsScreen.Mappings.ToString() },
                new WizardStep { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 6, TeamScreenName = TeamsToTeamsScreen.GlobalSettings.ToString() },
                new WizardStep { Title = "Review", Description = "Review and start your migration", StepNumber = 7, TeamScreenName = TeamsToTeamsScreen.ReviewScreen.ToString(), IsLastRecord = true }
            };
        }

        /// <summary>
        /// async void: failures are logged and the wizard goes back one screen. Each step's view
        /// model is built once; a reset from an earlier step drops it.
        /// </summary>
        private async void NavigateToScreen(TeamsToTeamsScreen screenName)
        {
            try
            {
                // Cleared in the finally block on every path, including the early returns below.
                IsBusy = true;
                // Before CurrentScreenNumber changes: it tells a backward move from a forward one.
                ActivateScreen(screenName);
                // Set before the switch, so NavigateToNextScreen(true) inside a case goes back
                // from this screen: leaving the source items step this way returns to the source
                // connection step.
                CurrentScreenNumber = (int)screenName;
                switch (screenName)
                {
                    case TeamsToTeamsScreen.SourceConnection:
                        // Built once; its Next button is given the source items screen as its
                        // target.
                        if (SourceConnection is null)
                        {
                            SourceConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Source, ViewModelId, (int)TeamsToTeamsScreen.SourceItems, DialogManager);
                            SourceConnection.LoadConnections();
                        }
                        SourceConnectionControlVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.SourceItems:
                        NotifyOfPropertyChange(() => DisplayName);
                        // When the check reports an expired sign-in, the wizard goes back one
                        // screen to the source connection, and this panel is never shown.
                        if (await IsBrowserAuthCookiesExpired(SourceConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            return;
                        }
                        // A kept explorer is reused, so teams picked earlier stay selected when
                        // the user returns to this step.
                        if (TeamSourceResourceExplorerViewModel is null || TeamSourceResourceExplorerViewModel.Teams?.Count == 0)
                        {
                            // Without a license the wizard also goes back to the source connection
                            // step, and no explorer is built.
                            if (!await CheckTeamsHasLicense(SourceConnection.SelectedTeamConnection))
                            {
                                NavigateToNextScreen(true);
                                return;
                            }
                            // The explorer's own Next sends the wizard to the destination
                            // connection step.
                            TeamSourceResourceExplorerViewModel = new TeamResourceExplorerViewModel(EventAggregator, MigrationBaseFactory, ExplorerPosition.Source, ViewModelId, SourceConnection.SelectedTeamConnection, (int)TeamsToTeamsScreen.DestinationConnection, false)
                            {
                                Title = "Choose Team",
                                ScreenDescription = "Select the teams to migrate to your target tenant."
                            };
                            await TeamSourceResourceExplorerViewModel.FetchTeamsAsync();
                        }
                        // Revisiting the step starts with no search filter.
                        TeamSourceResourceExplorerViewModel.ClearSearchText();
                        SourceResourceExplorerVMVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.DestinationConnection:
                        // Built once, like the source picker; its Next targets the team
                        // configuration step.
                        if (TargetConnection is null)
                        {
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Destination, ViewModelId, (int)TeamsToTeamsScreen.TeamConfiguration, DialogManager);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnectionControlVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.TeamConfiguration:
                        NotifyOfPropertyChange(() => DisplayName);
                        // An expired target sign-in goes back one screen, to the destination
                        // connection step.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                            return;
                        }
                        // Loaded only on the first visit; the three awaits below run in this order
                        // and any failure goes to the catch block.
                        if (TeamsConfigurationViewModel is null)
                        {
                            if (!await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection))
                            {
                                NavigateToNextScreen(true);
                                return;
                            }
                            TeamsConfigurationViewModel = new TeamsConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                                SourceConnection.SelectedTeamConnection, TargetConnection.SelectedTeamConnection, (int)TeamsToTeamsScreen.Mappings);
                            // The target's group aliases first: Initailize checks the teams' aliases against them.
                            await TeamsConfigurationViewModel.FetchDestinationTeamsAsync();
                            // Every team picked in the source step (the one in focus when the grid reports none).
                            var sourceTeams = TeamSourceResourceExplorerViewModel.SelectedTeams.Count > 0 ? TeamSourceResourceExplorerViewModel.SelectedTeams : new List<SKTenantGroup> { TeamSourceResourceExplorerViewModel.SelectedTeam };
                            // The configuration grid gets its rows from the teams picked in the
                            // source step.
                            await TeamsConfigurationViewModel.Initailize(sourceTeams);
                            // Runs after Initailize, so the permission check applies to the rows
                            // it has just built.
                            await TeamsConfigurationViewModel.CheckUserPermissionsOnTeams();
                        }
                        TeamsConfigurationViewModel.ClearSearchText();
                        // This flag belongs to the base screen, and CollapseAllControls clears it
                        // too.
                        ConfigurationsVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.Mappings:
                        if (MappingsViewModel is null)
                        {
                            // One SharePoint data provider per side, each built from its
                            // connection's SiteUrl; the mappings' Next targets the global settings
                            // step.
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, MigrationBaseFactory.MigrationConfig.SourceConnection?.SiteUrl, MigrationBaseFactory),
                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                MigrationBaseFactory, 0, (int)TeamsToTeamsScreen.GlobalSettings);
                            // Permission mappings are not offered in this wizard.
                            MappingsViewModel.PermissionMsVisibility = Visibility.Collapsed;
                            // Saved mappings load before the content, and both finish before their
                            // lists are copied into MigrationConfig below.
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                            // These references are copied only when the view model is built;
                            // PrepareMigrationConfig sets the people mappings again just before
                            // scheduling.
                            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                            MigrationConfig.PermisssionLevelMappings = MappingsViewModel.TeamsPermissionLevelMappingsViewModel.PermissionLevelMappings;
                        }
                        // Runs on every visit, whether the view model is new or reused.
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.GlobalSettings:
                        // HasAzureConection is passed in when the settings screen is built; its
                        // Next targets the review step.
                        if (GlobalSettingsViewModel is null)
                            GlobalSettingsViewModel = new GlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)TeamsToTeamsScreen.ReviewScreen, HasAzureConection);
                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.ReviewScreen:
                        // Rebuilt on every visit, so it shows the current settings.
                        TeamsToTeamsReviewViewModel = new TeamsToTeamsReviewViewModel(EventAggregator, ViewModelId, (int)TeamsToTeamsScreen.StartMigration, GlobalSettingsViewModel, false)
                        {
                            Teams = TeamsConfigurationViewModel.Teams
                        };
                        TeamsToTeamsReviewViewModel.PrepareGeneralSettings();
                        TeamsToTeamsReviewScreenVisibility = Visibility.Visible;
                        break;

                    // No panel is made visible; the busy flag covers the sign-in checks and the
                    // scheduling.
                    case TeamsToTeamsScreen.StartMigration:
                        // Signed-in connections are checked once more; an expired one restarts the
                        // wizard at its connection step.
                        if (await IsBrowserAuthCookiesExpired(SourceConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            // An expired source sign-in restarts at the source connection, which
                            // drops every later step's view model.
                            RestartAt(TeamsToTeamsScreen.SourceConnection);
                            return;
                        }
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            // An expired target sign-in restarts at the destination connection;
                            // the source explorer is kept.
                            RestartAt(TeamsToTeamsScreen.DestinationConnection);
                            return;
                        }
                        await ScheduleTeamsMigrationAsync();
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure on any step logs the error, sets CurrentScreenNumber to the step
                // before it, and lets SwitchToPreviousView go back.
                MigrationConfig.Logger.LogException(ex);
                CurrentScreenNumber = (int)screenName - 1;
                SwitchToPreviousView(ex, screenName);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reached only from StartMigration, when a sign-in has expired.
        /// </summary>
        private void RestartAt(TeamsToTeamsScreen screen)
        {
            // Set before ResetScreen and ClearWizardSteps, which clear from CurrentScreenNumber.
            CurrentScreenNumber = (int)screen;
            // The view models of steps after this one are dropped, and those steps are re-enabled
            // only as the user walks forward again.
            ResetScreen(screen);
            ClearWizardSteps();
            CollapseAllControls();
            // CurrentScreenNumber already equals this screen, so ActivateScreen treats the move as
            // forward.
            NavigateToScreen(screen);
        }

        /// <summary>
        /// Saves one job a team marked to migrate, then the master job listing them. Without a
        /// schedule (or a one-time one) each job runs once, a minute from now or at the chosen date.
        /// </summary>
        private async Task ScheduleTeamsMigrationAsync()
        {
            // Only rows marked to migrate become jobs; with none, the method returns with no popup
            // and no message.
            var teams = TeamsConfigurationViewModel.Teams.Where(t => t.CanMigrate).ToList();
            if (teams.Count == 0)
                return;
            // Stays true unless an exception is thrown; the finally block uses it to choose the
            // popup and whether to close the tab.
            bool isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;
                // Both run before the loop because each job serializes MigrationConfig and reads
                // the schedule as it stands.
                PrepareMigrationConfig();
                SetScheduleTimeForMigration();
                var schedule = GlobalSettingsViewModel.ScheduleJobConfiguration;
                // Running once covers two cases: no schedule was set, or the schedule is OneTime.
                bool runsOnce = !GlobalSettingsViewModel.IsScheduledMigration || schedule.SelectedInterval == ScheduleInterval.OneTime;
                var jobIds = new List<int>();
                foreach (var team in teams)
                {
                    // Each job carries the whole serialized config plus its own team.
                    // ScheduledDate: with no schedule, a minute from now; OneTime with a date
                    // still ahead, that date; any repeating interval, the schedule's date, which
                    // SetScheduleTimeForMigration has already moved up to now if it had passed.
                    var scheduledItem = new ScheduledItem
                    {
                        Name = team.Team.DisplayName,
                        MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                        SharePointObect = SharePointSiteObject.Team,
                        MigrationModule = MigrationModule,
                        MigrationStatus = ScheduledMigrationStatus.Pending,
                        SelectedSourceItems = JsonConvert.SerializeObject(CreateTeamConfiguredResource(team)),
                        CreatedOn = DateTime.Now,
                        ParentId = schedule.ScheduleParent?.Id ?? 0,
                        ParentName = schedule.ScheduleParent?.Title ?? string.Empty,
                        ScheduleInterval = runsOnce ? ScheduleInterval.OneTime : schedule.SelectedInterval,
                        ScheduleConfig = runsOnce ? JsonConvert.SerializeObject(new OneTime { ParentName = string.Empty }) : schedule.ScheduleConfig,
                        ScheduledDate = runsOnce && !(GlobalSettingsViewModel.IsScheduledMigration && schedule.ScheduledDate > DateTime.Now) ? DateTime.Now.AddMinutes(1) : schedule.ScheduledDate,
                        StartsFrom = schedule.StartFrom,
                        EndsOn = schedule.EndsOn
                    };
                    // Saved one team at a time, and each item's Id is read right after its save.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                    jobIds.Add(scheduledItem.Id);
                }
                // The master name is the schedule's name when a named schedule is set, otherwise
                // "source tenant :: target tenant". Both connection URL fields hold tenant names.
                masterJob = new ScheduleMasterItem
                {
                    Name = GlobalSettingsViewModel.IsScheduledMigration && !string.IsNullOrEmpty(schedule.ScheduleName)
                        ? schedule.ScheduleName
                        : SourceConnection.SelectedTeamConnection.TenantName + " :: " + TargetConnection.SelectedTeamConnection.TenantName,
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    SourceConnectionUrl = SourceConnection.SelectedTeamConnection.TenantName,
                    DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    TemplateInfo = JsonConvert.SerializeObject(MigrationConfig.Template),
                    ScheduledItemsIds = jobIds,
                    ScheduledJobsCount = jobIds.Count
                };
                await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
            }
            catch (Exception ex)
            {
                // Jobs saved before the exception remain saved; this method deletes none of them.
                isScheduled = false;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
                // On success the scheduled-migrations list is asked to refresh, the info popup is
                // awaited, and only then is the tab asked to close. On failure the error popup
                // shows and the tab stays open.
                if (isScheduled)
                    EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                await DialogManager.ShowModalPopup(new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error,
                    isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage), this);
                if (isScheduled)
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem = masterJob });
            }
        }

        /// <summary>The template, mappings and both accounts go into the config each job serializes.</summary>
        private void PrepareMigrationConfig()
        {
            // The template is built from the global settings' silent-mode action and list copy
            // option.
            MigrationConfig.IsTurbo = GlobalSettingsViewModel.IsTurboEnabled;
            MigrationConfig.Template = new SKMigrationTemplate(GlobalSettingsViewModel.SilentModeActionBehaviour, GlobalSettingsViewModel.ListCopyOption);
            // A null mapping list becomes an empty one, so the serialized config always holds a
            // list.
            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
            // Each side gets basic credentials from the selected connection's displayable id and
            // password, along with its authentication type.
            MigrationConfig.SourceConnection.Credentials = new Basic { UserName = SourceConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = SourceConnection.SelectedTeamConnection.Password };
            MigrationConfig.SourceConnection.AuthenticationType = SourceConnection.SelectedTeamConnection.AuthenticationType;
            MigrationConfig.DestinationConnection.Credentials = new Basic { UserName = TargetConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = TargetConnection.SelectedTeamConnection.Password };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;
        }

        /// <summary>A schedule date already past moves to now (the interval's time of day too).</summary>
        private void SetScheduleTimeForMigration()
        {
            var schedule = GlobalSettingsViewModel.ScheduleJobConfiguration;
            // Nothing changes when there is no schedule or when its date is now or later.
            if (!GlobalSettingsViewModel.IsScheduledMigration || schedule.ScheduledDate.CompareTo(DateTime.Now) >= 0)
                return;
            // Example: a daily run at 09:00 with yesterday's date, checked at 14:30, gets today's
            // date and time 14:30. A daily time of 18:00 would keep 18:00. OneTime has no case
            // here.
            schedule.ScheduledDate = DateTime.Now;
            var now = DateTime.Now.TimeOfDay;
            switch (schedule.SelectedInterval)
            {
                case ScheduleInterval.Hourly: if (schedule.Hourly.Time < now) schedule.Hourly.Time = now; break;
                case ScheduleInterval.Daily: if (schedule.Daily.Time < now) schedule.Daily.Time = now; break;
                case ScheduleInterval.Weekly: if (schedule.Weekly.Time < now) schedule.Weekly.Time = now; break;
                case ScheduleInterval.Monthly: if (schedule.Monthly.Time < now) schedule.Monthly.Time = now; break;
            }
        }

        /// <summary>The team as the settings screen and the scheduled run read it.</summary>
        private TeamConfiguredResource CreateTeamConfiguredResource(TeamResourceViewModel team)
        {
            // Global settings are copied into every team and into every channel; destination names
            // are trimmed, and a team with no channel list gets no channel list.
            return new TeamConfiguredResource
            {
                TeamName = team.Team.DisplayName,
                Id = team.Team.Id,
                Description = team.Description,
                DestinationName = team.DestName?.Trim(),
                KindOfTeam = team.KindOfTeam,
                TeamGroupAliasName = team.GroupAlias,
                CanMigrate = team.CanMigrate,
                UserInfo = team.UserInfo,
                TeamTemplate = team.Team.TeamTemplate,
                CanShowMigratedFromMsg = GlobalSettingsViewModel.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled = GlobalSettingsViewModel.IsIncrementalLoadEnabled,
                MigrationStartDate = GlobalSettingsViewModel.MigrationStartDate,
                NoOfDays = GlobalSettingsViewModel.NoOfDays,
                Channels = team.Channels?.Select(c => new ChannelConfiguredResource
                {
                    id = c.Resource.Id,
                    ChannelName = c.Resource.DisplayName,
                    CanMergeNestedFolder = c.CanMergeNestedFolder,
                    CanMigrateConversations = c.CanMigrateConversations,
                    ConversationsMigrateAs = c.ConversationsMigrateAs,
                    CanMigrateFiles = c.CanMigrateFiles,
                    DestinationName = c.DestName?.Trim(),
                    KindOfChannel = c.KindOfChannel,
                    CanMigrate = c.CanMigrate,
                    CanAddNonExistingMembers = GlobalSettingsViewModel.CanAddNonExistingMembers
                }).ToList()
            };
        }

        /// <summary>
        /// Example: from screen 4 this moves to 5, or to 3 with isPrevious. The panels are
        /// collapsed first, so only the target screen's panel ends up visible.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((TeamsToTeamsScreen)(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }

        /// <summary>
        /// The exception is published under MigrationConfig.Id. On the source connection step there
        /// is no earlier screen, so the panels stay collapsed.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, TeamsToTeamsScreen screen)
        {
            // Only the view models past this step's thresholds in ResetScreen are dropped; a
            // failure on the mappings step, for example, drops the global settings and review view
            // models.
            ResetScreen(screen);
            CollapseAllControls();
            if (screen > TeamsToTeamsScreen.SourceConnection)
                NavigateToScreen(screen - 1);
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
        }

        /// <summary>Going back only moves the active marker; going forward also enables the step and completes the one before.</summary>
        private void ActivateScreen(TeamsToTeamsScreen screenName)
        {
            // StartMigration has no wizard step to mark.
            if (screenName == TeamsToTeamsScreen.StartMigration)
                return;
            // An equal value counts as forward, which is how RestartAt and the catch block
            // re-enter a step.
            bool isBackward = CurrentScreenNumber > (int)screenName;
            foreach (var step in WizardInfoViewModel.WizardSteps)
            {
                // Going forward enables the target step; steps already enabled stay enabled, and
                // going back enables nothing.
                if (!isBackward && !step.IsEnabled)
                    step.IsEnabled = step.StepNumber == (int)screenName;
                step.IsActive = step.StepNumber == (int)screenName;
                if (step.IsActive && step.StepNumber > 1)
                {
                    // Example: arriving at step 4 changes WizardSteps[2], which is step 3: its
                    // line turns white and, going forward, it is marked completed.
                    var previous = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                    previous.LineBrush = new SolidColorBrush(Colors.White);
                    if (!isBackward)
                        previous.IsCompleted = true;
                }
            }
        }

        /// <summary>The current step keeps its flags (with a gray line); later steps are cleared.</summary>
        private void ClearWizardSteps()
        {
            // Example: with CurrentScreenNumber 4, steps 4 to 7 get a gray line, and steps 5 to 7
            // lose enabled, active and completed.
            foreach (var step in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (step.StepNumber != CurrentScreenNumber)
                    step.IsEnabled = step.IsActive = step.IsCompleted = false;
                step.LineBrush = new SolidColorBrush(Colors.Gray);
            }
        }

        /// <summary>A change on one step drops the view models of the steps after it.</summary>
        private void ResetScreen(TeamsToTeamsScreen screen)
        {
            // Each threshold also clears everything after it. A reset from team configuration
            // drops the mappings, both mapping lists, global settings and review, and keeps the
            // source explorer and the configuration view model.
            if (screen <= TeamsToTeamsScreen.SourceConnection)
                TeamSourceResourceExplorerViewModel = null;
            if (screen <= TeamsToTeamsScreen.DestinationConnection)
                TeamsConfigurationViewModel = null;
            if (screen <= TeamsToTeamsScreen.TeamConfiguration)
            {
                MappingsViewModel = null;
                PermisssionLevelMappings = null;
                PeopleOrGroupMappings = null;
            }
            if (screen <= TeamsToTeamsScreen.Mappings)
                GlobalSettingsViewModel = null;
            // The review is dropped on every reset, whatever the step.
            TeamsToTeamsReviewViewModel = null;
        }

        private void CollapseAllControls()
        {
            // Also collapses ConfigurationsVisibility from the base screen, so no step's panel is
            // left showing.
            SourceConnectionControlVisibility = SourceResourceExplorerVMVisibility = TargetConnectionControlVisibility = ConfigurationsVisibility =
                MappingsViewModelVisibility = GlobalSettingsViewModelVisibility = TeamsToTeamsReviewScreenVisibility = Visibility.Collapsed;
        }

        public void Handle(NavigationMessage message)
        {
            // Messages from other wizard tabs, or null messages, are ignored.
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen((TeamsToTeamsScreen)message.ScreenNumber);
            }
        }

        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                // ResetScreen uses the step named in the message, while ClearWizardSteps clears
                // from the current CurrentScreenNumber; the wizard does not move.
                ResetScreen((TeamsToTeamsScreen)message.CurrentScreenNumber);
                ClearWizardSteps();
            }
        }
    }
}
