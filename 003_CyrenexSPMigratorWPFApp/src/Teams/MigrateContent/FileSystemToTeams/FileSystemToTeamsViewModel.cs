/*
 * Drives a six-step wizard that schedules migrations of file-system content into Microsoft Teams:
 * pick source items, connect a target tenant, configure teams and channels, map users and groups,
 * set global options, then review. Each step's child view model is built the first time its screen
 * is visited and kept until a reset message nulls it, so returning to a step keeps earlier
 * choices. CurrentScreenNumber holds the active step, and the wizard step list is kept in sync
 * with it by casting step numbers to the screen enum. On the final step, every team marked for
 * migration becomes a saved scheduled item, and a master item groups them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Credentials;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Extensions;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsFileSystemExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    /// <summary>
    /// Handles wizard navigation and reset messages only when their ViewModelId matches this
    /// instance, so several open wizard tabs do not affect each other.
    /// </summary>
    public class FileSystemToTeamsViewModel : FileSystemToTeamsBase,
                                     IHandle<NavigationMessage>,
                                     IHandle<Messages.ResetTeamValuesMessage>
    {
        private FSTeamsConfigurationViewModel fSTeamsConfigurationViewModel;
        /// <summary>
        /// Holds the team and channel configuration step; it stays null until the target connection
        /// has passed the license check.
        /// </summary>
        public FSTeamsConfigurationViewModel FSTeamsConfigurationViewModel
        {
            get => fSTeamsConfigurationViewModel;
            set
            {
                fSTeamsConfigurationViewModel = value;
                NotifyOfPropertyChange(() => FSTeamsConfigurationViewModel);
            }
        }

        private Visibility fileSystemConfigurationVisibility;
        /// <summary>
        /// Shows the file-system configuration panel; it is set to Visible on that screen and
        /// collapsed with the other panels by CollapseAllControls.
        /// </summary>
        public Visibility FileSystemConfigurationVisibility
        {
            get => fileSystemConfigurationVisibility;
            set
            {
                fileSystemConfigurationVisibility = value;
                NotifyOfPropertyChange(() => FileSystemConfigurationVisibility);
            }
        }

        public FileSystemToTeamsViewModel(ILifetimeScope scope,
                                         Cyrenex.SPMigrator.Services.Connections.IConnectionManager connectionManager,
                                         IEventAggregator eventAggregator,
                                         IMetroDialogManager metroDialogManager,
                                         Cyrenex.SPMigrator.Services.MigrationHistory.IMigrationHistoryManager migrationHistoryManager,
                                         Cyrenex.SPMigrator.Services.FileSystem.IFileSystemManager fileSystemManager) : base(scope,
                                             connectionManager,
                                             eventAggregator,
                                             metroDialogManager,
                                             migrationHistoryManager)
        {
            // The module is set before the wizard info view model is built, because that view
            // model receives MigrationConfig and MigrationModule.
            MigrationConfig.MigrationModule = MigrationModule.FileSystemToTeams;
            // The final constructor argument is left as shown; the step list below defines the
            // screens the wizard shows.
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig, false);
            // NavigateToScreen is async void and is not awaited here; the source-content branch
            // has no awaits, so it finishes before the constructor returns.
            NavigateToScreen(FileSystemToTeamsScreen.SourceContent);
        }

        /// <summary>
        /// Step numbers must run 1 to 6 in list order, because ActivateScreen reaches a step's
        /// predecessor with WizardSteps[StepNumber - 2] and casts StepNumber to the screen enum.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>
            {
                new WizardStep
                {
                    Title="FileSystem Content",
                    Description="Select Files or Folders",
                    StepNumber=1,
                    TeamScreenName=FileSystemToTeamsScreen.SourceContent.ToString()
                },
                new WizardStep
                {
                    Title="Connect Destination",
                    Description="Connect to your target tenant",
                    StepNumber=2,
                     TeamScreenName=FileSystemToTeamsScreen.TargetConnection.ToString()

                },new WizardStep
                {
                    Title= "File System Configurations",
                    Description="Plan how to migrate Folders and File(s)",
                    StepNumber=3,
                     TeamScreenName=FileSystemToTeamsScreen.FileSytemConfiguration.ToString()
                },
                new WizardStep
                {
                    Title="Mappings",
                Description="Plan your mappings",
                    StepNumber=4,
                     TeamScreenName=FileSystemToTeamsScreen.Mappings.ToString()

                },
                 new WizardStep
                {
                    Title="Global Settings",
                    Description="Plan your global settings",
               StepNumber=5,
                    TeamScreenName=FileSystemToTeamsScreen.GlobalSettings.ToString()
                },
                 new WizardStep
                {
                    Title="Review",
                    Description="Review and start your migration",
                    StepNumber=6,
                    TeamScreenName=FileSystemToTeamsScreen.ReviewScreen.ToString(),
                    IsLastRecord=true
                }
            };
        }

        /// <summary>
        /// Activates the wizard step, lazily creates and shows the matching panel, and records the
        /// screen in CurrentScreenNumber in the finally block, even when an exception is logged and
        /// swallowed. Callers collapse all panels first, so only the panel shown here stays
        /// visible.
        /// </summary>
        private async void NavigateToScreen(FileSystemToTeamsScreen screenName)
        {
            try
            {
                // IsBusy stays true until the finally block, covering any awaited loading in the
                // branch below.
                IsBusy = true;

                // This runs before CurrentScreenNumber is updated, so ActivateScreen can still
                // compare the old screen number with the new one to tell forward from backward
                // moves.
                ActivateScreen(screenName);

                switch (screenName)
                {
                    case FileSystemToTeamsScreen.SourceContent:

                        // The explorer is kept across visits, so its selection survives going back
                        // and forward.
                        if (SourceExplorer == null)
                        {
                            SourceExplorer = new TeamsFileSystemExplorerViewModel(MigrationBaseFactory, EventAggregator, ViewModelId, 2, false);
                        }
                        // Each visit clears the search filter, so the full list is shown again.
                        SourceExplorer?.ClearSearchText();

                        SourceConnectionControlVisibility = Visibility.Visible;

                        break;

                    case FileSystemToTeamsScreen.TargetConnection:

                        // The connections are loaded only when the control is first created; a
                        // reset for the source step nulls it so that it is rebuilt.
                        if (TargetConnection == null)
                        {
                            NotifyOfPropertyChange(() => DisplayName);

                            TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Target, ViewModelId, 3, DialogManager, null);
                            TargetConnection.LoadConnections();
                        }
                        TargetConnection?.ClearSearchText();

                        DestinationConnectionVisibility = Visibility.Visible;
                        break;

                    case FileSystemToTeamsScreen.FileSytemConfiguration:

                        // Building this step needs a licensed target, so the check runs only while
                        // the configuration model does not yet exist.
                        if (FSTeamsConfigurationViewModel == null)
                        {
                            // Assumes a target connection has been selected on the previous step;
                            // TargetConnection is dereferenced without a null check.
                            var hasLicense = await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection);
                            if (hasLicense)
                            {
                                NotifyOfPropertyChange(() => DisplayName);
                                // The selected source resources are copied with ToList, so later
                                // changes in the source explorer reach this step only after a
                                // reset nulls it and it is rebuilt.
                                FSTeamsConfigurationViewModel = new FSTeamsConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 4, SourceExplorer.SelectedResources.ToList());
                                await FSTeamsConfigurationViewModel.LoadResources();
                            }
                            else
                            {
                                // Without a license the wizard returns to the previous screen.
                                // CurrentScreenNumber is set to this screen so that
                                // NavigateToNextScreen(true) steps back by one, and screenName is
                                // lowered so the finally block also records the previous screen.
                                // For example, from screen 3 the code navigates to screen 2 and
                                // finishes with CurrentScreenNumber = 2.
                                CurrentScreenNumber = (int)screenName;
                                screenName = screenName - 1;
                                // The nested navigation runs synchronously up to its first await;
                                // the target-connection branch has none, so it completes before
                                // this method's finally block runs.
                                NavigateToNextScreen(true);
                                return;
                            }
                        }
                        FSTeamsConfigurationViewModel?.ClearSearchText();

                        FileSystemConfigurationVisibility = Visibility.Visible;
                        break;

                    case FileSystemToTeamsScreen.Mappings:

                        // The source content factory is built from the factory's own
                        // MigrationConfig, and the destination factory from this view model's
                        // MigrationConfig with its site URL.
                        if (MappingsViewModel == null)
                        {
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator, SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory), SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory), MigrationBaseFactory, 0, 5, false, null, true)
                            {
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };

                            // Saved mappings are filled before the content is loaded, and both are
                            // awaited in that order.
                            await MappingsViewModel.FillSavedMappings();

                            await MappingsViewModel.LoadContent();
                        }
                        // On every visit both user and group searches are cleared and the
                        // empty-entry state is reset, even when the mappings model was reused.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;

                    case FileSystemToTeamsScreen.GlobalSettings:
                        // Kept between visits; resets from the source, target, configuration or
                        // mappings steps null it so it is rebuilt.
                        if (GlobalSettingsViewModel == null)
                        {
                            GlobalSettingsViewModel = new FileSystemGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 6, HasAzureConection);
                        }
                        GlobalSettingsViewModelVisibility = Visibility.Visible;

                        break;

                    case FileSystemToTeamsScreen.ReviewScreen:
                        // The review model is rebuilt on every visit, so it always reflects the
                        // current global settings.
                        FileSystemToTeamsReviewViewModel = new FileSystemToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 7, GlobalSettingsViewModel, false);
                        ReviewViewModelVisibility = Visibility.Visible;
                        break;

                    case FileSystemToTeamsScreen.StartMigration:
                        await StartFileSystemToTeamsMigration();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, because this async void method has no
                // caller that could observe them.
                MigrationConfig?.Logger.LogException(ex);
            }
            finally
            {
                // This also runs after the license fallback's early return, recording the screen
                // stored in screenName at that point.
                CurrentScreenNumber = (int)screenName;

                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetch And Fill Connection
        /// </summary>
        /// <returns></returns>
        public async Task FetchAndFillConnection()
        {
            try
            {
                using (var teamsManager = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    // Builds a destination connection for the selected team account's displayable
                    // id and stores it. Errors are logged and leave the previous destination
                    // connection in place.
                    MigrationConfig.DestinationConnection = await FillAndGetConnection(TargetConnection.SelectedTeamConnection.DisplayableId);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fill And Get Connection
        /// </summary>
        /// <returns></returns>
        public async Task<Connection> FillAndGetConnection(string siteUrl)
        {
            // Builds a SharePoint Online connection for siteUrl, copying credentials, cookies and
            // Microsoft connections from MigrationConfig.DestinationConnection. That connection
            // must already be set and hold at least one Microsoft connection. The site name is
            // resolved from the site where possible, and cookies are fetched if none were copied.
            var connection = new Connection
            {
                Domain = SKHelper.GetDomianUrl(siteUrl),
                Environment = SharePointEnvironment.SPO,

                Id = new Guid().ToString(),
                IsAccessTokenAuth = true,
                IsCentralAdmin = false,
                IsFormsAuthentication = false,
                IsNetworkCredentials = false,
                IsNew = false,
                SiteUrl = siteUrl,
                RootSiteUrl = siteUrl,
                SharePointVersion = SharePointVersion.SP2019.ToString(),
                SPVersion = SharePointVersion.SP2019,
                SiteName = siteUrl,
                ServerExtentionVersion = "16.0.19520.12039"
            };
            // The authentication type follows whether the current destination connection has
            // credentials: none gives AppPermission, otherwise RealmPermission.
            connection.AuthenticationType = MigrationConfig.DestinationConnection.Credentials == null ? AuthenticationType.AppPermission : AuthenticationType.RealmPermission;

            connection.Credentials = MigrationConfig.DestinationConnection.Credentials != null ? new Cyrenex.SPMigrator.SKModels.Credentials.Basic
            {
                UserName = MigrationConfig.DestinationConnection.Credentials.UserName,
                DecryptedPassword = MigrationConfig.DestinationConnection.Credentials.Password
            } : null;
            // Cookies come only from the first Microsoft connection; index 0 throws if the list is
            // empty.
            connection.Cookies = MigrationConfig.DestinationConnection.MicrosoftConnections[0].Cookies;
            // A new list is made, so adding or removing entries later does not change the source
            // connection's list; the entries themselves are shared.
            connection.MicrosoftConnections = new List<MicrosoftConnection>(MigrationConfig.DestinationConnection.MicrosoftConnections);

            using (var client = new SKClient(connection, siteUrl, MigrationConfig))
            {
                // GetSiteAndWeb is run on the thread pool so the UI thread is not blocked.
                var siteWebInfo = await Task.Run(() => client.GetSiteAndWeb());

                // SiteName starts as the URL and is replaced by the web name only when the second
                // element of the returned pair is present.
                if (siteWebInfo != null && siteWebInfo.Item2 != null) connection.SiteName = siteWebInfo.Item2.Name;
            }

            // Cookies are fetched only when none were copied from the first Microsoft connection.
            if (connection.Cookies == null)
            {
                using (var rpc = new SKRemoteCall(connection, MigrationConfig))
                {
                    // Cookies are requested only when an authentication page was found for the
                    // site.
                    var authorizationUrlInfo = await Task.Run(() => rpc.GetAuthenticationPage(siteUrl));
                    if (authorizationUrlInfo != null)
                    {
                        using (var skMigrationHelper = MigrationBaseFactory.GetInstance<Services.Common.ISKMigrationHelper>())
                        {
                            var cookies = await Task.Run(() => skMigrationHelper.GetCookiesForOnline(siteUrl, connection.Credentials));
                            if (cookies != null && cookies.Count > 0)
                            {
                                // Each cookie's domain is set to the value returned with the
                                // authentication page, or to a domain computed from siteUrl when
                                // that value is null.
                                var cookieDomain = authorizationUrlInfo.Value == null ? SKHelper.GetCookieDomainForOnline(siteUrl) : authorizationUrlInfo.Value;

                                foreach (var c in cookies)
                                    c.Domain = cookieDomain;

                                connection.Cookies = cookies;
                            }
                        }
                    }
                }
            }

            return connection;
        }

        /// <summary>
        /// Turns each team marked CanMigrate into a saved scheduled item, saves a master item
        /// listing all of them, then shows a result dialog. On success it also publishes an update
        /// message and closes the tab. With no team marked, it does nothing and shows no dialog.
        /// </summary>
        private async Task StartFileSystemToTeamsMigration()
        {
            MigrationConfig.Logger.LogInfoMessage("Started: StartFSToTeamsMigration");

            // This is a deferred query, so CanMigrate is checked again when the loop below
            // enumerates it.
            var items = FSTeamsConfigurationViewModel.FileSystemResources.Where(s => s.CanMigrate == true);

            if (items.Count() > 0)
            {
                bool isScheduled = true;
                Services.ScheduledMigration.ScheduleMasterItem masterJob = null;
                try
                {
                    #region Arrange

                    IsBusy = true;
                    // Awaited before the config is prepared and serialized, so the root site URL
                    // is set in the snapshot each item stores.
                    await SetRootSiteUrl(); // for maintaing site URL
                    Dictionary<int, string> jobs = new Dictionary<int, string>();
                    int count = 0;
                    // Must run before the loop, because every scheduled item serializes
                    // MigrationConfig when it is created; settings applied later would miss the
                    // stored snapshots.
                    PrepareMigrationConfig();
                    // Moves past schedule dates and times up to now before the loop reads them.
                    SetScheduleTimeForMiration();

                    #endregion Arrange

                    #region Migrate

                    // jobs collects each saved item's Id and name in save order, so later items
                    // can be chained after earlier ones and the master item can list them all.
                    foreach (var team in items)
                    {
                        count++;

                        var item = PrepareAndGetTeamConfiguredResource(team);
                        // Starts from the shared schedule settings; the branches below then fill
                        // in the per-team details.
                        var scheduledItem = PrepareAndGetScheduleItem();
                        // Stores this team's configuration as JSON in the scheduled item.
                        scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(item);

                        if (!GlobalSettingsViewModel.IsScheduledMigration || GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval == ScheduleInterval.OneTime)
                        {
                            // Immediate runs and one-time schedules are both stored as OneTime
                            // items chained after the job two places back in jobs; recurring
                            // schedules keep their interval and the shared schedule date.
                            scheduledItem.ScheduleInterval = ScheduleInterval.OneTime;
                            // Configure scheduled item prepare
                            scheduledItem = PrepareAndGetScheduleItem(scheduledItem, item, GetParentDetails(jobs, 2), count);
                        }
                        else
                        {
                            // Recurring items take the schedule date that
                            // SetScheduleTimeForMiration has already moved to now if it was in the
                            // past.
                            scheduledItem.ScheduledDate = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate;
                            scheduledItem.Name = item.TeamName;
                        }
                        // The item is saved before its Id is added to jobs, so the dictionary key
                        // is the Id the item carries after saving; a repeated Id would make Add
                        // throw and fail the whole run.
                        await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                        jobs.Add(scheduledItem.Id, scheduledItem.Name);
                    }

                    // Prepare Master Item
                    masterJob = new Services.ScheduledMigration.ScheduleMasterItem
                    {
                        Name = Constant.MyComputer + " :: " + TargetConnection.SelectedTeamConnection.TenantName,
                        CreatedOn = DateTime.Now,
                        MigrationModule = MigrationModule,
                        SourceConnectionUrl = Constant.MyComputer,
                        DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                        PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                        ScheduledItemsIds = jobs.Select(s => s.Key).ToList(),
                        ScheduledJobsCount = jobs.Count()
                    };
                    // The master item is saved only after every team item was saved, so any
                    // failure before this point leaves no master item.
                    await MigrationHistoryManager.SaveScheduledMasterItemAsync(masterJob);
                    MigrationConfig.Logger.LogInfoMessage("Completed: StartFSToTeamsMigration");

                    #endregion Migrate
                }
                catch (Exception ex)
                {
                    // Any failure during saving switches the dialog to the error message and
                    // suppresses both the update and close-tab messages.
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                    // The update message is published on a background thread before the modal
                    // dialog is shown.
                    if (isScheduled)
                        EventAggregator.PublishOnBackgroundThread(
                            new UpdateScheduledMigrationsMessage { CanUpdateTeams = true }
                        );
                    // The result dialog is shown in both outcomes, only with different title and
                    // message constants.
                    var messageDialog = new ScheduleInfoDialogViewModel(
                        isScheduled ? Constant.Info : Constant.Error,
                        isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage
                    );

                    await DialogManager.ShowModalPopup(messageDialog, this);

                    // The tab is closed only after the dialog is dismissed; masterJob is passed
                    // along so the receiver gets the saved master item.
                    if (isScheduled)
                    {
                        EventAggregator.PublishOnUIThread(new Messages.CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem = masterJob });
                    }
                }
            }
        }

        /// <summary>
        /// Copies the turbo flag, people mappings and destination credentials into MigrationConfig
        /// ahead of serialization. A null mappings list becomes an empty one, so the stored config
        /// always carries a list.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            IsTurboMode = MigrationConfig.IsTurbo = GlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;

            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();

            // Replaces any earlier destination credentials with the selected team account's id and
            // password.
            MigrationConfig.DestinationConnection.Credentials = new Basic
            {
                UserName = TargetConnection.SelectedTeamConnection.DisplayableId,
                DecryptedPassword = TargetConnection.SelectedTeamConnection.Password
            };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;
        }

        /// <summary>
        /// For scheduled migrations whose date has passed, moves the date to now, and moves the
        /// selected interval's time of day to now if it is earlier. For example, a Daily schedule
        /// dated yesterday at 08:00 run at 14:30 becomes today at 14:30. A OneTime schedule only
        /// has its date moved.
        /// </summary>
        private void SetScheduleTimeForMiration()
        {
            if (GlobalSettingsViewModel.IsScheduledMigration)
            {
                // Validation: If schedule time past time than from now and scheduled time
                if (GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) < 0)
                {
                    // Update Schedule Date to current date
                    GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate = DateTime.Now;

                    // Only the time of the selected interval is checked; times in the other
                    // interval settings are left unchanged.
                    switch (GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                    {
                        case ScheduleInterval.OneTime: break;
                        case ScheduleInterval.Hourly:
                            // Compares time of day only; a time later than now, such as 18:00 when
                            // now is 14:30, is kept.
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
        /// Builds a Pending scheduled item from the shared schedule settings and a JSON snapshot of
        /// MigrationConfig taken at this moment. Without a schedule parent, the parent id is 0 and
        /// the parent name empty.
        /// </summary>
        private Services.ScheduledMigration.ScheduledItem PrepareAndGetScheduleItem()
        {
            return new Services.ScheduledMigration.ScheduledItem
            {
                Name = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleName,
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.ListItem,
                MigrationModule = MigrationModule,
                MigrationStatus = ScheduledMigrationStatus.Pending,
                ParentId = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                ParentName = (GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent != null) ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty,
                ScheduleInterval = GlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval,
                ScheduleConfig = GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig,
                StartsFrom = GlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                EndsOn = GlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn
            };
        }

        /// <summary>
        /// Maps a configured team view model to the stored team resource; a null channel list stays
        /// null, and each channel is converted by CreateChannelConfiguredResource.
        /// </summary>
        private TeamConfiguredResource PrepareAndGetTeamConfiguredResource(TeamResourceViewModel team)
        {
            return new TeamConfiguredResource
            {

                TeamName = team.Team.DisplayName,
                Id = team.Team.Id,
                Description = team.Description,
                DestinationName = team.DestName,
                KindOfTeam = team.KindOfTeam,
                TeamGroupAliasName = team.GroupAlias,
                Channels = team.Channels?.Select(CreateChannelConfiguredResource).ToList(),
                CanMigrate = team.CanMigrate

            };
        }

        /// <summary>
        /// Create Channel Configured Resource
        /// </summary>
        /// <param name="channelResource"></param>
        /// <returns></returns>
        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource channelResource)
        {
            // Copies the channel's id, name, migration flags and destination name into the stored
            // channel resource.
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
                CanMigrate = channelResource.CanMigrate
            };
        }

        /// <summary>
        /// Completes a OneTime item in place and returns the same instance. The run time is the
        /// schedule date when a schedule is set and that date is still ahead, otherwise one minute
        /// from now. parentItemDetails and count decide which earlier job the item waits on.
        /// </summary>
        private Services.ScheduledMigration.ScheduledItem PrepareAndGetScheduleItem(Services.ScheduledMigration.ScheduledItem scheduledItem, TeamConfiguredResource item, KeyValuePair<int, string> parentItemDetails, int count)
        {
            // With no schedule, or a schedule date already moved to now, the item is set to start
            // one minute later.
            var time = (GlobalSettingsViewModel.IsScheduledMigration && GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now) > 0) ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(1);
            Services.ScheduledMigration.ScheduledItem scheduleItem = scheduledItem;

            scheduleItem.Name = item.TeamName;
            scheduleItem.ScheduledDate = time;
            scheduleItem.CreatedOn = DateTime.Now;
            // The first three items keep the configured schedule parent's title or an empty name;
            // from the fourth on, the name of the chained job is used.
            scheduledItem.ParentName = count <= 3 ? (GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent != null) ? GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty : parentItemDetails.Value;
            // Example with ids a, b, c already saved: the fourth item gets parent b. Items one to
            // three keep the configured schedule parent's id, or 0 if there is none.
            scheduledItem.ParentId = count > 3 ? parentItemDetails.Key : GlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0;
            // The OneTime config always records the chained job, which is (0, empty) for the first
            // two items and the first job for the third, even where ParentId above uses the
            // schedule parent.
            scheduledItem.ScheduleConfig = JsonConvert.SerializeObject(new Services.ScheduledMigration.OneTime
            {
                ParentId = parentItemDetails.Key,
                ParentName = parentItemDetails.Value ?? string.Empty
            });
            scheduledItem.StartsFrom = GlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom;
            scheduledItem.EndsOn = GlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn;
            return scheduledItem;
        }

        /// <summary>
        /// Returns the entry parallelJobsCount places from the end of jobs, or a default pair (0,
        /// null) when there are fewer entries. With parallelJobsCount 2 and three saved jobs, this
        /// is the second job.
        /// </summary>
        private KeyValuePair<int, string> GetParentDetails(Dictionary<int, string> jobs, int parallelJobsCount)
        {
            return jobs.Count < parallelJobsCount ? new KeyValuePair<int, string>() : jobs.ElementAt(jobs.Count - parallelJobsCount);
        }

        /// <summary>
        /// Updates the wizard step flags for a move to screenName. Going back only moves the active
        /// flag; going forward also enables the target step and marks the step before it completed.
        /// The predecessor's connector line is turned white in both cases.
        /// </summary>
        public void ActivateScreen(FileSystemToTeamsScreen screenName)
        {
            // This compares with the screen number recorded before this navigation, because
            // NavigateToScreen updates CurrentScreenNumber only afterwards.
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var item in WizardInfoViewModel.WizardSteps)
                {
                    item.IsActive = GetSlackToTeamsScreen(item.StepNumber) == screenName;

                    if (item.IsActive && item.StepNumber > 1)
                    {
                        // StepNumber - 2 is the list index of the previous step, because list
                        // index equals StepNumber - 1.
                        WizardInfoViewModel.WizardSteps[item.StepNumber - 2].LineBrush = new System.Windows.Media.SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                // A step that is already enabled stays enabled, so steps reached earlier remain
                // clickable.
                foreach (var item in WizardInfoViewModel.WizardSteps)
                {
                    if (item.IsEnabled is false)
                    {
                        // Enables only the target step; steps beyond it stay disabled until they
                        // are reached.
                        item.IsEnabled = GetSlackToTeamsScreen(item.StepNumber) == screenName;
                    }
                    item.IsActive = GetSlackToTeamsScreen(item.StepNumber) == screenName;

                    if (item.IsActive && item.StepNumber > 1)
                    {
                        var itm = WizardInfoViewModel.WizardSteps[item.StepNumber - 2];
                        itm.LineBrush = new System.Windows.Media.SolidColorBrush(Colors.White);
                        // Reaching a step by moving forward marks the step before it completed.
                        itm.IsCompleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Casts a wizard step number straight to the screen enum, so step N is the screen whose
        /// enum value is N.
        /// </summary>
        private FileSystemToTeamsScreen GetSlackToTeamsScreen(int value)
        {
            return (FileSystemToTeamsScreen)value;
        }

        /// <summary>
        /// Resets the current step and every step after it in the wizard list. The current step
        /// only has its line turned gray; later steps also lose their active and completed flags.
        /// CurrentScreenNumber decides where the reset starts, not the argument.
        /// </summary>
        public void ClearWizardSteps(FileSystemToTeamsScreen currentScreenName)
        {
            // Skip(CurrentScreenNumber - 1) starts at the current step, because list index equals
            // StepNumber - 1.
            foreach (var item in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == item.StepNumber)
                {
                    item.LineBrush = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    item.IsCompleted = false;
                    item.IsActive = false;
                    item.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }
        /// <summary>
        /// Discards the child view models of every step after the screen in the message, so
        /// NavigateToScreen rebuilds them from fresh inputs on the next visit. Resets from the
        /// global settings screen onward discard nothing.
        /// </summary>
        public void Handle(Messages.ResetTeamValuesMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                // Each case nulls the models that depend on that screen's choices; an earlier
                // screen clears more of them.
                switch ((FileSystemToTeamsScreen)message.CurrentScreenNumber)
                {
                    case FileSystemToTeamsScreen.SourceContent:

                        // Changing the source content also discards the target connection, so its
                        // connection list is loaded again.
                        TargetConnection = null;
                        FSTeamsConfigurationViewModel = null;
                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;


                    case FileSystemToTeamsScreen.TargetConnection:

                        FSTeamsConfigurationViewModel = null;
                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;

                    case FileSystemToTeamsScreen.FileSytemConfiguration:

                        MappingsViewModel = null;
                        PermisssionLevelMappings = null;
                        PeopleOrGroupMappings = null;
                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;

                    case FileSystemToTeamsScreen.Mappings:

                        GlobalSettingsViewModel = null;
                        FileSystemToTeamsReviewViewModel = null;
                        break;

                    // The review model is rebuilt on every visit, so nothing needs clearing from
                    // here on.
                    case FileSystemToTeamsScreen.GlobalSettings:
                        break;
                    case FileSystemToTeamsScreen.ReviewScreen:
                        break;
                    case FileSystemToTeamsScreen.StartMigration:
                        break;
                }
                // The wizard steps are reset for every matching message, even when no model was
                // cleared.
                ClearWizardSteps(((FileSystemToTeamsScreen)message.CurrentScreenNumber));
            }
        }

        /// <summary>
        /// Hides every step panel; NavigateToScreen then shows only the panel for the new screen.
        /// </summary>
        private void CollapseAllControls()
        {
            ReviewViewModelVisibility = GlobalSettingsViewModelVisibility = MappingsViewModelVisibility = FileSystemConfigurationVisibility = DestinationConnectionVisibility = SourceConnectionControlVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Moves one screen forward, or back when isPrevious is true, relative to
        /// CurrentScreenNumber. From the review screen, going forward reaches the start-migration
        /// screen, which schedules the jobs.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((FileSystemToTeamsScreen)(isPrevious ? (CurrentScreenNumber - 1) : (CurrentScreenNumber + 1)));
        }
        /// <summary>
        /// Jumps straight to the screen number in a navigation message meant for this wizard.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen((FileSystemToTeamsScreen)message.ScreenNumber);
            }
        }

        /// <summary>
        /// Handles dialogs closing for this wizard: closing the migration-complete dialog resets
        /// the cancellation flag and report and closes the tab, while closing the failure dialog
        /// only hides it.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    // The report is cleared before the close-tab message is published.
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                    EventAggregator.PublishOnUIThread(new Messages.CloseTeamsTabMessage { MigrationModule = MigrationModule, ViewModelId = ViewModelId });
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

    }
}
