/*
 * Drives a six-step wizard that migrates a Slack workspace into Microsoft Teams and ends by saving
 * scheduled jobs rather than migrating directly. NavigateToScreen is the single entry for moving
 * between screens: it lazily builds each screen's child view model, shows only that screen's panel
 * and updates the wizard step bar through ActivateScreen. ResetScreen and ClearWizardSteps undo
 * downstream screens when an earlier choice changes, so those screens are rebuilt on the next
 * visit. On the last step, StartSlackToTeamsMigration turns every migratable Slack resource into a
 * ScheduledItem, groups them under one ScheduleMasterItem and closes the tab once that succeeds.
 */
using System;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Autofac;

using Newtonsoft.Json;

using Caliburn.Micro;

using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Teams.Helper;

using TeamConfiguredResource = Cyrenex.SPMigrator.SKModels.Teams.TeamConfiguredResource;
using ChannelConfiguredResource = Cyrenex.SPMigrator.SKModels.Teams.ChannelConfiguredResource;

using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Handles both navigation and reset messages from the shared event aggregator, and acts only
    /// on those whose ViewModelId matches this tab.
    /// </summary>
    public class SlackToTeamsViewModel :SlackToTeamsBase, IHandle<NavigationMessage>, IHandle<ResetTeamValuesMessage>
    {
        /// <summary>
        /// Backing field for SlackHomeViewVisibility; nothing else in this class reads or writes
        /// it.
        /// </summary>
        private System.Windows.Visibility _slackHomeViewVisibility;
        /// <summary>
        /// Holds the configuration screen's view model; null until that screen is first reached,
        /// and set back to null by ResetScreen for the connection screens.
        /// </summary>
        private SlackTeamsConfigurationViewModel _slackMigrateAsViewModel;

        public System.Windows.Visibility SlackHomeViewVisibility
        {
            get => _slackHomeViewVisibility;
            set
            {
                _slackHomeViewVisibility = value;
                NotifyOfPropertyChange(() => SlackHomeViewVisibility);
            }
        }

        public SlackTeamsConfigurationViewModel SlackMigrateAsViewModel
        {
            get => _slackMigrateAsViewModel;
            set
            {
                _slackMigrateAsViewModel = value;
                NotifyOfPropertyChange(() => SlackMigrateAsViewModel);
            }
        }

        /// <summary>
        /// Toggled by CollapseAllControls and by NavigateToScreen when the configuration screen is
        /// shown; it starts Collapsed through its initialiser.
        /// </summary>
        public System.Windows.Visibility SlackMigrateAsViewModelVisibility
        {
            get => _slackMigrateAsViewModelVisibility;
            set
            {
                _slackMigrateAsViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackMigrateAsViewModelVisibility);
            }
        }
        /// <summary>
        /// Built on every read from the selected workspace and tenant names, falling back to
        /// constants while either connection is missing, e.g. "Source - Target" before anything is
        /// chosen. Each read also copies the text into TabToolTip, so the tooltip follows the
        /// header.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var src = SourceConnection?.SelectedSlackConnection?.WorkSpace.Name ?? Constant.Source;
                var target = TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target;
                var temp = $"{src} - {target}";
                TabToolTip = temp;
                return temp;
            }
        }

        /// <summary>
        /// Starts Collapsed so the configuration panel stays hidden until NavigateToScreen reaches
        /// that screen.
        /// </summary>
        private System.Windows.Visibility _slackMigrateAsViewModelVisibility = System.Windows.Visibility.Collapsed;
     

        /// <summary>
        /// Wires the view model to the event aggregator, fixes the module on both the view model
        /// and MigrationConfig, builds the step bar and opens the first screen.
        /// </summary>
        public SlackToTeamsViewModel(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager) : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
            // Subscribing registers both IHandle implementations; without it no navigation or
            // reset messages arrive.
            EventAggregator.Subscribe(this);
            MigrationModule = MigrationModule.SlackToTeams;
            MigrationConfig.MigrationModule = MigrationModule.SlackToTeams;
            // The module must be set before this line because WizardInfoViewModel receives both
            // MigrationModule and MigrationConfig here.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig);
            // NavigateToScreen is async void, so the constructor does not wait for it. The
            // source-connection branch contains no await, so it completes before the constructor
            // returns.
            NavigateToScreen(SlackToTeamsScreen.SourceConnection);

        }
        /// <summary>
        /// Six steps numbered 1 to 6. ActivateScreen casts each StepNumber to SlackToTeamsScreen
        /// and indexes the list by StepNumber - 2. The list order and the numbers must therefore
        /// match the enum values. StartMigration has no step of its own, and Review carries
        /// IsLastRecord.
        /// </summary>
        List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep
                {
                    Title = "Connect Slack",
                    Description = "Connect to your slack",
                    StepNumber = 1,
                    TeamScreenName = SlackToTeamsScreen.SourceConnection.ToString()
                },
                new WizardStep
                {
                    Title = "Connect Destination",
                    Description = "Connect to your target tenant",
                    StepNumber = 2,
                    TeamScreenName = SlackToTeamsScreen.TargetConnection.ToString()
                },
                new WizardStep
                {
                    Title = "Teams Configurations",
                    Description = "Plan how to migrate workspace and channel(s)",
                    StepNumber = 3,
                    TeamScreenName = SlackToTeamsScreen.SlackConfiguration.ToString()

                },
                new WizardStep
                {
                    Title = "Mappings",
                    Description = "Plan your mappings",
                    StepNumber = 4,
                    TeamScreenName = SlackToTeamsScreen.Mappings.ToString()

                },
                new WizardStep
                {
                    Title = "Global Settings",
                    Description = "Plan your global settings",
                    StepNumber = 5,
                    TeamScreenName = SlackToTeamsScreen.GlobalSettings.ToString()

                },
                new WizardStep
                {
                    Title = "Review",
                    Description = "Review and start your migration",
                    StepNumber = 6,
                    TeamScreenName = SlackToTeamsScreen.ReviewScreen.ToString(),
                    IsLastRecord = true
                }
            };
        }

        /// <summary>
        /// Moves one enum value forward or back from CurrentScreenNumber. For example, going
        /// forward from Review reaches StartMigration, which schedules the jobs. Going back from
        /// SlackConfiguration returns to TargetConnection.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((SlackToTeamsScreen)(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }
        /// <summary>
        /// Hides every screen panel so that only the one NavigateToScreen shows afterwards is
        /// visible.
        /// </summary>
        private void CollapseAllControls()
        {
            SourceConnectionControlVisibility =
            DestinationConnectionVisibility =
            SlackMigrateAsViewModelVisibility =
            GlobalSettingsViewModelVisibility=
            MappingsViewModelVisibility=
            GlobalSettingsViewModelVisibility=
            SlackToTeamsReviewViewModelVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a screen and reuses its view model if one already exists, so returning to a screen
        /// keeps earlier choices until ResetScreen drops them. IsBusy covers the asynchronous
        /// loading. Any exception is logged and leads back to the previous screen with an error
        /// message.
        /// </summary>
        private async void NavigateToScreen(SlackToTeamsScreen screenName)
        {
            try
            {
                // IsBusy stays true across the awaits below and is cleared only in finally,
                // whichever branch returns.
                IsBusy = true;
                // ActivateScreen must run before CurrentScreenNumber is updated, because it
                // compares the old number with the target to tell whether the user is moving back
                // or forward.
                ActivateScreen(screenName);
                CurrentScreenNumber = (int)screenName;
                // Clears any search filter on the configuration screen whenever any screen is
                // shown, so the list is unfiltered on the next visit.
                SlackMigrateAsViewModel?.ClearSearchText();
                switch (screenName)
                {
                    case SlackToTeamsScreen.SourceConnection:
                        // The source connection list is built and loaded once only. Later visits
                        // just clear the search and show the panel.
                        if (SourceConnection == null)
                        {
                            SourceConnection = new SlackConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, DialogManager, ViewModelId, 2);
                            SourceConnection.LoadConnections();
                        }
                        SourceConnection?.ClearSearchText();
                        SourceConnectionControlVisibility = System.Windows.Visibility.Visible;
                        break;
                    case SlackToTeamsScreen.TargetConnection:
                        // DisplayName is refreshed here because the Slack connection has just been
                        // chosen, so the tab header can now show the workspace name.
                        if (TargetConnection == null)
                        {
                            NotifyOfPropertyChange(() => DisplayName);
                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator,
                            MigrationBaseFactory, MigrationConfig, ExplorerPosition.Destination, ViewModelId, 3, DialogManager);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnection?.ClearSearchText();
                        DestinationConnectionVisibility = System.Windows.Visibility.Visible;
                        break;

                    case SlackToTeamsScreen.SlackConfiguration:
                        // If the destination's browser cookies have expired, the user is sent back
                        // to the target connection screen before any Teams data is fetched.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true); return;
                        }
                        // First visit only: the tenant must pass the Teams licence check. The
                        // destination teams are fetched before the Slack resources of the chosen
                        // workspace are loaded.
                        if (SlackMigrateAsViewModel == null)
                        {
                            if (await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection))
                            {
                                NotifyOfPropertyChange(() => DisplayName);
                                SlackMigrateAsViewModel = new SlackTeamsConfigurationViewModel(EventAggregator,
                               MigrationBaseFactory, ViewModelId, 4);
                                await SlackMigrateAsViewModel.FetchDestinationTeamsAsync();
                                await SlackMigrateAsViewModel.LoadResources(SourceConnection.SelectedSlackConnection);
                            }
                            else
                            {
                                // CurrentScreenNumber already holds SlackConfiguration here, so
                                // stepping back lands on TargetConnection.
                                NavigateToNextScreen(true);return;
                            }

                        }
                        SlackMigrateAsViewModel?.ClearSearchText();
                        SlackMigrateAsViewModelVisibility = System.Windows.Visibility.Visible;

                        break;
                    case SlackToTeamsScreen.Mappings:
                        // Built once with a source content factory that has no site URL and a
                        // destination factory bound to the destination site URL. Saved mappings
                        // are filled before the content is loaded.
                        if (MappingsViewModel == null)
                        {
                            MappingsViewModel = new MappingsViewModel(ViewModelId,
                            EventAggregator,
                            SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                            SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                            MigrationBaseFactory,
                            0,
                            5,
                             isFromSettings: false,
                            SourceConnection.SelectedSlackConnection)
                            {
                                PermissionMsVisibility = System.Windows.Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                        }
                        // Runs on every visit: both search boxes are reset with an empty filter
                        // and the empty user or group selection is restored, so no stale filter
                        // survives from an earlier visit.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = System.Windows.Visibility.Visible;
                        break;
                    case SlackToTeamsScreen.GlobalSettings:
                        // HasAzureConection is read only when the settings view model is first
                        // created. Later changes take effect only after ResetScreen drops this
                        // view model.
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            SlackGlobalSettingsViewModel = new GlobalSettings.SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 6, hasAzureConnection: HasAzureConection);
                        }
                        GlobalSettingsViewModelVisibility = System.Windows.Visibility.Visible;
                        break;
                    
                    case SlackToTeamsScreen.ReviewScreen:
                        // Unlike the other screens, the review view model is rebuilt on every
                        // visit so it always reflects the current configuration and settings.
                        // Action descriptions are refreshed first because the review reads them.
                        SlackMigrateAsViewModel.UpdateAllItemsActionDescription();
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator,
                        MigrationBaseFactory,
                        ViewModelId, 7, SlackGlobalSettingsViewModel, !SlackMigrateAsViewModel.MigrateWorkSpaceAsTeam);
                        // With workspace-as-team, the review gets the resources themselves.
                        // Otherwise it gets only their action descriptions as text. The
                        // constructor's last argument receives the inverse of the same flag.
                        if (SlackMigrateAsViewModel.MigrateWorkSpaceAsTeam)
                            SlackToTeamsReviewViewModel.Teams = SlackMigrateAsViewModel.SlackResources;
                        else
                            SlackToTeamsReviewViewModel.ContentItemsInfo = new BindableCollection<string>(SlackMigrateAsViewModel.SlackResources.Select(s => s.ActionDescription).ToList());
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();
                        SlackToTeamsReviewViewModelVisibility = System.Windows.Visibility.Visible;
                        break;
                    case SlackToTeamsScreen.StartMigration:
                        // An expired cookie session at launch sends the user back to
                        // TargetConnection. The steps after it are reset and their step markers
                        // cleared so they must be completed again.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            // Set before ClearWizardSteps, which picks the steps to clear from
                            // CurrentScreenNumber rather than from its argument. Step 2 is the
                            // target connection step in GetWizardSteps.
                            CurrentScreenNumber = 2;
                            ResetScreen(SlackToTeamsScreen.TargetConnection);
                            ClearWizardSteps(SlackToTeamsScreen.TargetConnection);
                            NavigateToScreen(SlackToTeamsScreen.TargetConnection);
                            return;
                        }

                        // Jobs are scheduled only when the disk space check returns true.
                        // Otherwise the user goes back one screen from StartMigration to Review.
                        if (await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            await StartSlackToTeamsMigration(); 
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
                // Logged with an empty message; the exception itself carries the detail.
                MigrationConfig?.Logger.LogException(ex, "");
                CurrentScreenNumber = (int)screenName - 1;
                // Resets the failed screen's downstream state, navigates one screen back and
                // publishes the exception so the tab can show it.
                SwitchToPreviousView(ex, screenName);
            }
            finally
            {
                // Runs after every branch, including the early returns and the catch path, leaving
                // CurrentScreenNumber equal to the screen this call was asked to show.
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Steps back exactly one enum value from the failed screen. A failure on SourceConnection
        /// would cast to the value before it, which has no case in NavigateToScreen, so nothing is
        /// shown.
        /// </summary>
        public void SwitchToPreviousView(Exception ex, SlackToTeamsScreen teamScreen)
        {
            ResetScreen(teamScreen);
            CollapseAllControls();
            NavigateToScreen((SlackToTeamsScreen)((int)teamScreen - 1));
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
        }

        /// <summary>
        /// Drops the view models of every screen after the one given, so they are rebuilt from
        /// fresh input on their next visit. The screen itself and the ones before it are kept.
        /// </summary>
        public void ResetScreen(SlackToTeamsScreen slackToTeamsScreen)
        {
            switch (slackToTeamsScreen)
            {
                // Changing the Slack connection invalidates everything that follows, starting with
                // the target connection.
                case SlackToTeamsScreen.SourceConnection:
                    TargetConnection = null;
                    SlackMigrateAsViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel= null;
                    SlackToTeamsReviewViewModel = null;
                    break;
                case SlackToTeamsScreen.TargetConnection:
                    SlackMigrateAsViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel = null;
                    SlackToTeamsReviewViewModel = null;
                    break;
                case SlackToTeamsScreen.SlackConfiguration:
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel = null;
                    SlackToTeamsReviewViewModel = null;
                    break;
                case SlackToTeamsScreen.Mappings:
                    SlackGlobalSettingsViewModel = null;
                    SlackToTeamsReviewViewModel = null;
                    break;
                // Nothing follows Global Settings that outlives a visit: the review model is
                // rebuilt each time and StartMigration holds no state, so the last three cases
                // clear nothing.
                case SlackToTeamsScreen.GlobalSettings:
                    break;
                case SlackToTeamsScreen.ReviewScreen:
                    break;
                case SlackToTeamsScreen.StartMigration:
                    break;
            }
        }



        /// <summary>
        /// Turns the chosen resources into scheduled jobs. Each resource becomes its own
        /// ScheduledItem and all of them are tied to one ScheduleMasterItem. A confirmation or
        /// error dialog follows, and the tab closes only on success. If no resource can be
        /// migrated, nothing is saved and no dialog is shown.
        /// </summary>
        private async Task StartSlackToTeamsMigration()
        {
            MigrationConfig.Logger.LogInfoMessage("Started: StartSlackToTeamsMigration");

            // A deferred query; Count() and the foreach below each run it again over the current
            // SlackResources.
            var items = SlackMigrateAsViewModel.SlackResources.Where(s => s.CanMigrate);
            
            // Guards the whole scheduling path, including the busy flag and the dialogs.
            if (items.Count() > 0)
            {
                bool isScheduled = true; 
                ScheduleMasterItem masterJob=null;
                try
                {
                    IsBusy = true;
                    // The steps before the loop run in this order because
                    // PrepareAndGetScheduleItem serialises MigrationConfig into every item. The
                    // config must therefore be complete, and the schedule times moved forward,
                    // before any item is built.
                    await SetRootSiteUrl();
                    Dictionary<int, string> jobs = new Dictionary<int, string>();
                    // Requires MappingsViewModel and TargetConnection to exist, which holds once
                    // the Mappings screen has been visited.
                    PrepareMigrationConfig();
                    // Moves a scheduled date that is already past up to now, so the date rules
                    // below start from a current time.
                    SetScheduleTimeForMiration();
                    var slackMigrationInfo = PrepareAndGetSlackMigrationInfo();

                    // One ScheduledItem per migratable resource. The same SlackMigrationInfo is
                    // serialised into each item's AditionalInfo.
                    foreach (var team in items)
                    {
                        var teamConfiguredResource = PrepareAndGetTeamConfiguredResource(team);
                        var scheduledItem = PrepareAndGetScheduleItem();
                        // When no parent is chosen, ScheduleMasterParent?.Id is null and null != 0
                        // is true, so the flag is set. It is false only for a parent whose Id is
                        // 0.
                        scheduledItem.IsParentJobIsMasterJob = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id != 0;

                        scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(teamConfiguredResource);
                        scheduledItem.AditionalInfo = JsonConvert.SerializeObject(slackMigrationInfo);
                        // Replaces the schedule name set by PrepareAndGetScheduleItem with the
                        // team name, so each job is listed under its team.
                        scheduledItem.Name = teamConfiguredResource.TeamName;
                        // An unscheduled run and a one-time schedule both become one-time jobs.
                        // Only recurring schedules keep the chosen interval and date as they are.
                        if (!SlackGlobalSettingsViewModel.IsScheduledMigration || SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval == ScheduleInterval.OneTime)
                        {
                            scheduledItem.ScheduleInterval = ScheduleInterval.OneTime;
                            // The chosen date is kept only if it is more than one minute ahead;
                            // otherwise the job runs two minutes from now. For example, at
                            // 10:00:00 a chosen 10:00:30 is not after 10:01:00, so the job gets
                            // 10:02:00. StartsFrom and EndsOn are both pinned to that same moment.
                            DateTime scheduledDate =
                             SlackGlobalSettingsViewModel.IsScheduledMigration && SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ?
                             SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2);

                            scheduledItem.ScheduledDate = scheduledDate;
                            scheduledItem.CreatedOn = DateTime.Now;
                            scheduledItem.StartsFrom = scheduledDate;
                            scheduledItem.EndsOn = scheduledDate;
                        }
                        else
                        {
                            // Recurring jobs take the date as chosen (already moved to now if it
                            // was past), together with the interval, start and end that
                            // PrepareAndGetScheduleItem copied.
                            scheduledItem.ScheduledDate = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate;
                        }
                        // Each item is marked as run through the master job created after this
                        // loop.
                        scheduledItem.IsRunByMasterJob = true;
                        await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                        // The Id is read after the save and collected for the master item.
                        // Dictionary.Add throws on a repeated Id, and the catch turns that into
                        // the failure dialog.
                        jobs.Add(scheduledItem.Id, scheduledItem.Name);
                    }
                    // Groups the saved items by Id. Its scheduled date follows the same one-minute
                    // and two-minute rule as the one-time items. Its interval is OneTime unless a
                    // scheduled migration was chosen.
                    masterJob = new ScheduleMasterItem
                    {
                        Name = GetScheduleName(),
                        CreatedOn = DateTime.Now,
                        MigrationModule = MigrationModule,
                        SourceConnectionUrl = SourceConnection.SelectedSlackConnection.WorkSpace.Name,
                        DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                        ScheduledItemsIds = new List<int>(jobs.Select(s => s.Key)),
                        ScheduledJobsCount = jobs.Count,
                        PeopleInfo=MigrationConfig.PeopleOrGroupInfo,
                        ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                        ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                        ScheduledDate = SlackGlobalSettingsViewModel.IsScheduledMigration && SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ?
                        SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2),
                        ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                        EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
                        MigrationStatus = ScheduledMigrationStatus.Scheduled,
                        ScheduleInterval = SlackGlobalSettingsViewModel.IsScheduledMigration ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval : ScheduleInterval.OneTime,
                    };
                    // Saved only after all child items, because it needs their Ids. A failure here
                    // leaves the child items saved but shows the failure dialog.
                    await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
                   
                    MigrationConfig.Logger.LogInfoMessage("Completed: StartSlackToTeamsMigration");
                }
                catch (Exception ex)
                {
                    // Any exception in building or saving lands here. It suppresses the refresh
                    // message and the tab close, and shows the error dialog instead.
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                    // Other views are told to refresh their scheduled migration lists only after a
                    // successful save.
                    if(isScheduled)
                    EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage { CanUpdateTeams=true });
                    // The dialog title and text are chosen by the outcome: Info with the scheduled
                    // message, or Error with the failure message.
                    var messageDialog = new ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error, isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);

                    // Awaited so that the tab is closed only after the user dismisses the dialog.
                    await DialogManager.ShowModalPopup(messageDialog, this);
                    // On failure the tab stays open, so the user can adjust the settings and try
                    // again.
                    if (isScheduled)
                        EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem= masterJob });
                }
            }

        }

        /// <summary>
        /// A user-supplied schedule name is used only for a scheduled migration with a non-empty
        /// name. Otherwise the name is the workspace name, " :: ", and the tenant name.
        /// </summary>
        string GetScheduleName()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration && !string.IsNullOrEmpty(SlackGlobalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleName))
            {
                return SlackGlobalSettingsViewModel.ScheduleJobConfiguration?.ScheduleName;
            }
            else
                return SourceConnection.SelectedSlackConnection.WorkSpace.Name + " :: " + TargetConnection.SelectedTeamConnection.TenantName;

        }
        /// <summary>
        /// Collects the connections and global options shared by every job. The incremental-load
        /// flag, start date and day count are copied as they are, without checks.
        /// </summary>
        SlackMigrationInfo PrepareAndGetSlackMigrationInfo()
        {
          return  new SlackMigrationInfo
           {
              SlackConnection = SourceConnection.SelectedSlackConnection,
              MicrosoftConnection = TargetConnection.SelectedTeamConnection,
              ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage,
              MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage,
              IsWorkSpaceAsTeam = SlackMigrateAsViewModel.MigrateWorkSpaceAsTeam,
              CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg,
              IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled,
               MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate,
               NoOfDays = SlackGlobalSettingsViewModel.NoOfDays
           };
        }
        /// <summary>
        /// Maps one Slack resource row to the serialisable team description stored in a job. An
        /// empty description falls back to the team's display name. A null Channels list stays null
        /// instead of becoming empty.
        /// </summary>
        private TeamConfiguredResource PrepareAndGetTeamConfiguredResource(TeamResourceViewModel team)
        {
            var teamConfiguredResource = new TeamConfiguredResource
            {
                TeamName = team.Team.DisplayName,
                Id=team.Team.Id,
                Description = !string.IsNullOrEmpty(team.Description) ? team.Description : team.Team.DisplayName,
                DestinationName = team.DestName,
                KindOfTeam = team.KindOfTeam,
                TeamGroupAliasName = team.GroupAlias,
                CanMigrate = team.CanMigrate,
                TeamTemplate=team.Team.TeamTemplate,
                Channels = team.Channels?.Select(CreateChannelConfiguredResource).ToList()
            };
            return teamConfiguredResource;
        }

        /// <summary>
        /// Fills the fields common to every job from the schedule settings.
        /// StartSlackToTeamsMigration later overwrites Name, and for one-time runs also the
        /// interval and dates.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem()
        {
            var scheduledItem = new ScheduledItem
            {
                Name = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleName,
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.SlackTeams,
                MigrationModule = MigrationModule.SlackToTeams,
                MigrationStatus = ScheduledMigrationStatus.Scheduled,
                ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent != null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                ScheduleInterval = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn,
            };
            return scheduledItem;
        }

        /// <summary>
        /// Acts only for a scheduled migration whose date has already passed. The date moves to
        /// now, and for a recurring interval a time of day that is already past today is also
        /// raised to now. For example, a daily time of 09:00 read at 10:15 becomes 10:15. The
        /// settings view model itself is changed, so the screen shows the new values.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                // A future date is left untouched, and so are the interval times in that case.
                if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = System.DateTime.Now;
                    switch (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {
                        case ScheduleInterval.OneTime:
                            break;
                        case ScheduleInterval.Hourly:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time.CompareTo(System.DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = System.DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Daily:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.CompareTo(System.DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = System.DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Weekly:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time.CompareTo(System.DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = System.DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Monthly:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time.CompareTo(System.DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time = System.DateTime.Now.TimeOfDay;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the final settings into the MigrationConfig that is serialised into each job. It
        /// must run before any ScheduledItem is built.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            // The turbo flag from the content template is stored both on this view model and on
            // the config.
            IsTurboMode = MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
            // A missing mapping list is stored as an empty list, so the saved config never carries
            // null mappings.
            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
            // Destination credentials come from the selected Teams connection's account name and
            // password.
            MigrationConfig.DestinationConnection.Credentials = new Cyrenex.SPMigrator.SKModels.Credentials.Basic
            {
                UserName = TargetConnection.SelectedTeamConnection.DisplayableId,
                DecryptedPassword = TargetConnection.SelectedTeamConnection.Password
            };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;

        }
        /// <summary>
        /// Alternative job builder for a one-time child of a parent job. It applies the same date
        /// rule as the one-time branch: the chosen date if scheduled and more than a minute ahead,
        /// otherwise now plus two minutes.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem(ScheduledItem scheduledItem, TeamConfiguredResource item, KeyValuePair<int, string> parentItemDetails, int count)
        {
            DateTime scheduledDate =
                            this.SlackGlobalSettingsViewModel.IsScheduledMigration && this.SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ?
                            SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(2);

            scheduledItem.Name = item.TeamName;
            scheduledItem.ScheduledDate = scheduledDate;
            scheduledItem.CreatedOn = DateTime.Now;
            // The parent's Id and name are stored as a serialised OneTime config; a null name
            // becomes an empty string.
            scheduledItem.ScheduleConfig = (JsonConvert.SerializeObject(new OneTime { ParentId = parentItemDetails.Key, ParentName = parentItemDetails.Value ?? string.Empty }));
            scheduledItem.StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom;
            scheduledItem.EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn;
            return scheduledItem;
        }

        /// <summary>
        /// Maps one Slack channel row to its serialisable form. An empty description falls back to
        /// the channel's display name.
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
                Description = !string.IsNullOrEmpty(channelResource.Description) ? channelResource.Description : channelResource.Resource.DisplayName,
                CanMigrate = channelResource.CanMigrate
            };
        }

        /// <summary>
        /// Builds a SharePoint connection for siteUrl from the selected Teams connection. It reads
        /// the site and web to fill SiteName, and obtains cookies only when none could be carried
        /// over.
        /// </summary>
        public async Task<Connection> FillAndGetConnection(string siteUrl)
        {
            List<Cookie> newCookieColl = new List<Cookie>();
            // For OnPremisesClaim, the existing cookies are copied with path "/" and the domain
            // that SKHelper derives from siteUrl, so they apply to the requested site.
            if (TargetConnection.SelectedTeamConnection.AuthenticationType == AuthenticationType.OnPremisesClaim)
            {
                newCookieColl.AddRange(TargetConnection.SelectedTeamConnection.Cookies.ToList().Select(c => new Cookie(c.Name, c.Value, "/", SKHelper.GetCookieDomainForOnline(siteUrl))));
            }
            // The authentication type depends on whether PrepareMigrationConfig has already set
            // destination credentials: OnlineClaim if it has, OnPremisesClaim if not.
            var connection = new Connection() { AuthenticationType = MigrationConfig.DestinationConnection.Credentials == null ? AuthenticationType.OnPremisesClaim : AuthenticationType.OnlineClaim };

            // Basic credentials are attached only when a password is stored; otherwise Credentials
            // stays null.
            connection.Credentials = !string.IsNullOrEmpty(TargetConnection.SelectedTeamConnection.Password) ? new Cyrenex.SPMigrator.SKModels.Credentials.Basic
            {
                UserName = TargetConnection.SelectedTeamConnection.DisplayableId,
                DecryptedPassword = TargetConnection.SelectedTeamConnection.Password
            } : null;
            connection.Domain = SKHelper.GetDomianUrl(siteUrl);
            connection.Environment = SharePointEnvironment.Server16;
            connection.Id = new System.Guid().ToString();
            connection.IsAccessTokenAuth = true;
            connection.IsCentralAdmin = false;
            connection.IsFormsAuthentication = false;
            connection.IsNetworkCredentials = false;
            connection.IsNew = false;
            connection.SiteUrl = siteUrl;
            connection.RootSiteUrl = siteUrl;
            connection.SharePointVersion = SharePointVersion.Server16.ToString();
            connection.SPVersion = SharePointVersion.Server16;
            connection.SiteName = siteUrl;
            connection.ServerExtentionVersion = "16.0.19520.12039";

            connection.MicrosoftConnections = new System.Collections.Generic.List<MicrosoftConnection>(MigrationConfig.DestinationConnection.MicrosoftConnections);
            // Uses the re-scoped copies when there are any; otherwise it uses the selected
            // connection's cookies as they are, which may be null.
            connection.Cookies = newCookieColl.Any() ? newCookieColl : TargetConnection.SelectedTeamConnection.Cookies;
            using (var client = new SharePoint.Client.SKClient(connection, siteUrl, MigrationConfig))
            {
                // The site read runs on the thread pool so the UI thread is not blocked. SiteName
                // keeps siteUrl unless a web is returned.
                var result = await Task.Run(() => client.GetSiteAndWeb());
                if (result != null && result.Item2 != null)
                    connection.SiteName = result.Item2.Name;
            }

            // Only reachable when nothing was re-scoped and the selected connection had no
            // cookies. An authentication page is then fetched, and fresh cookies are requested
            // only if that fetch returns something.
            if (connection.Cookies == null)
            {
                using (var rpc = new SharePoint.Client.SKRemoteCall(connection, MigrationConfig))
                {
                    var r = await Task.Run(() => rpc.GetAuthenticationPage(siteUrl));
                    if (r != null)
                    {
                        using (var helper = MigrationBaseFactory.GetInstance<Services.Common.ISKMigrationHelper>())
                        {
                            var cookies = await Task.Run(() => helper.GetCookiesForOnline(siteUrl, connection.Credentials));
                            if (cookies != null && cookies.Count > 0)
                            {
                                // The domain reported with the authentication page takes
                                // precedence; the one derived from the URL is the fallback. Each
                                // cookie is rewritten to that domain before it is stored.
                                string domain = r.Value ?? SKHelper.GetCookieDomainForOnline(siteUrl);
                                foreach (Cookie c in cookies)
                                    c.Domain = domain;
                                connection.Cookies = cookies;
                            }
                        }
                    }
                }
            }

            return connection;
        }

      
        /// <summary>
        /// Resets the screens after the one named in the message and clears their step markers, for
        /// this tab only.
        /// </summary>
        public void Handle(ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                ResetScreen((SlackToTeamsScreen)message.CurrentScreenNumber);
                ClearWizardSteps((SlackToTeamsScreen)message.CurrentScreenNumber);
            }
        }

        /// <summary>
        /// Clears the step markers from CurrentScreenNumber onward. For example, with
        /// CurrentScreenNumber 3, steps 1 and 2 are skipped. Step 3 only gets a gray line, and
        /// steps 4 to 6 also lose their completed and active state.
        /// </summary>
        public void ClearWizardSteps(SlackToTeamsScreen currentScreenName)
        {
            foreach (var wizardStep in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                // The current step keeps its completed and active flags; only its connecting line
                // is grayed.
                if (CurrentScreenNumber == wizardStep.StepNumber)
                {
                    wizardStep.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
                else
                {
                    wizardStep.IsCompleted = false;
                    wizardStep.IsActive = false;
                    wizardStep.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Moves to the screen named in a step-bar click or another navigation request, after
        /// hiding all panels. Messages meant for other tabs are ignored.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen((SlackToTeamsScreen)message.ScreenNumber);
            }
        }
        /// <summary>
        /// Plain cast from a step number to the screen enum; it holds only while step numbers equal
        /// the enum values.
        /// </summary>
        private SlackToTeamsScreen GetSlackToTeamsScreen(int value)
        {
            return (SlackToTeamsScreen)value;
        }
        /// <summary>
        /// Updates the step bar for a move to screenName. Moving back changes only which step is
        /// active. Moving forward also enables the target step and marks the step before it as
        /// completed.
        /// </summary>
        public void ActivateScreen(SlackToTeamsScreen screenName)
        {
            // CurrentScreenNumber still holds the old screen here, because NavigateToScreen calls
            // this before updating it.
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var wizardStep in WizardInfoViewModel.WizardSteps)
                {

                    wizardStep.IsActive = GetSlackToTeamsScreen(wizardStep.StepNumber) == screenName;
                    if (wizardStep.IsActive && wizardStep.StepNumber > 1)
                    {
                        // StepNumber - 2 is the zero-based index of the step before this one. For
                        // example, step 3 sets the white line on index 1, which is step 2.
                        WizardInfoViewModel.WizardSteps[wizardStep.StepNumber - 2].LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                }
            }
            else
            {
                foreach (var wizardStep in WizardInfoViewModel.WizardSteps)
                {
                    // Steps are only ever enabled here, never disabled, so steps already reached
                    // stay clickable.
                    if (!wizardStep.IsEnabled)
                    {
                        wizardStep.IsEnabled = GetSlackToTeamsScreen(wizardStep.StepNumber) == screenName;
                    }
                    wizardStep.IsActive = GetSlackToTeamsScreen(wizardStep.StepNumber) == screenName;
                    if (wizardStep.IsActive && wizardStep.StepNumber > 1)
                    {
                        // The previous step is marked completed only on a forward move; moving
                        // back leaves completion flags alone.
                        WizardStep temp = WizardInfoViewModel.WizardSteps[wizardStep.StepNumber - 2];
                        temp.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        temp.IsCompleted = true;
                    }
                }
            }


        }
        /// <summary>
        /// Reacts when a dialog in this tab closes. Closing the migration-complete dialog resets
        /// the cancellation and report state and closes the tab. Closing the action-failure dialog
        /// only hides it.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if(message!=null && message.ViewModelId== ViewModelId)
            {
                // Dialogs are told apart by their view model type; any other dialog type is
                // ignored.
                if (message.DialogType == typeof(WPF.App.Dialogs.MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = System.Windows.Visibility.Collapsed;
                    EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId });
                }
                else if (message.DialogType == typeof(WPF.App.Dialogs.ActionFailureDialog.ActionFailureDialogViewModel))
                {
                    ActionFailureDialogVisibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
    }

}
