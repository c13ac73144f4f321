/*
 * Runs a seven-step wizard that moves Slack direct messages and group conversations into Microsoft
 * Teams chats. NavigateToScreen is the hub: it marks the wizard step, creates each screen's child
 * view model the first time it is needed, and on failure calls SwitchToPreviousView, which uses
 * ResetScreen to discard state built for that screen and later ones. Event aggregator messages
 * drive navigation, resets, busy state and dialog closing, each filtered by ViewModelId. At the
 * last step the run is either scheduled, with the config and selected conversations saved as a
 * scheduled item under a master job, or started at once. An immediate run builds a Slack and a
 * Teams connection for each user from refreshed tokens and hands them to the DM migrator while a
 * listener task drains items. MigrationConfig, PeopleOrGroupMappings and CurrentScreenNumber hold
 * the state the steps share.
 */
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Alfresco;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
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
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackToTeamsChatControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackUsersConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Handles three message types itself and overrides the base BusyMessage handler; every handler
    /// acts only when the message's ViewModelId matches this tab.
    /// </summary>
    public class SlackToTeamsChatMigrationViewModel : SlackToTeamsBase, IHandle<WPF.App.Messages.NavigationMessage>, IHandle<CloseDialogMessage>, IHandle<Messages.ResetTeamValuesMessage>
    {
        private Visibility _slackHomeViewVisibility = Visibility.Collapsed;
        private SlackUsersExplorerViewModel chatHistoryExplorerViewModel;
        private SlackUsersExplorerViewModel _slackUserConversationsViewModel;
        private SlackTeamsUsersConfigurationViewModel slackTeamsUsersConfigurationViewModel;
        private Visibility slackTeamsUsersConfigurationViewVisibility = Visibility.Collapsed;
        private Visibility slackUserConversationsVisbility = Visibility.Collapsed;
        private Visibility groupsConfigurationVisibility = Visibility.Collapsed;
        private Visibility chatHistoryViewModelVisibility = Visibility.Collapsed;
        private string _customExceptionMessage;
        /// <summary>
        /// True while NavigateToScreen runs; the BusyMessage handler reads it so child view models
        /// cannot clear the busy indicator in the middle of a navigation.
        /// </summary>
        private bool _isNavigatingToScreen;
        private Visibility _slackMigrateAsViewModelVisibility = Visibility.Collapsed;

        public SlackToTeamsChatMigrationViewModel(

            #region
            ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager) : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
            #endregion
        {
            #region
            // Subscribing registers the IHandle implementations; without it no navigation, reset
            // or dialog message reaches this tab.
            EventAggregator.Subscribe(this);
            // The module is set on both the view model and MigrationConfig before
            // WizardInfoViewModel is built, because that constructor receives both.
            MigrationModule = MigrationModule.SlackToTeamsChatMigration;
            MigrationConfig.MigrationModule = MigrationModule.SlackToTeamsChatMigration;
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule, ViewModelId, MigrationConfig);

            // Used later in GetDBUsers to decrypt the stored Slack and Teams tokens of authorized
            // users.
            EncryptionService = new EncryptionService(SKConstant.EncryptionKey, MigrationConfig);
            // The wizard always opens on the Slack connection screen.
            NavigateToScreen(SlackToTeamsMigrationScreen.SourceConnection);
            #endregion
        }

        /// <summary>
        /// StepNumber must equal a step's position plus one, because ActivateScreen reaches the
        /// previous step as WizardSteps[StepNumber - 2]; TeamScreenName holds the enum name that
        /// GetScreenNameByStepNumber parses back.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            return new List<WizardStep>()
            {
                new WizardStep { Title = "Connect Slack", Description = "Connect to your slack", StepNumber = 1, TeamScreenName = SlackToTeamsMigrationScreen.SourceConnection.ToString() },
                new WizardStep { Title = "Connect Destination", Description = "Connect to your target tenant", StepNumber = 2, TeamScreenName = SlackToTeamsMigrationScreen.DestinationConnection.ToString()},
                new WizardStep { Title = "Users", Description = "Select users to migrate", StepNumber = 3, TeamScreenName = SlackToTeamsMigrationScreen.Users.ToString() },
                new WizardStep { Title = "Users Configuration", Description = "Configure Users/Groups settings", StepNumber = 4, TeamScreenName = SlackToTeamsMigrationScreen.UsersConfiguration.ToString() },
                new WizardStep { Title = "Mappings", Description = "Plan your mappings", StepNumber = 5, TeamScreenName = SlackToTeamsMigrationScreen.Mappings.ToString()},
                new WizardStep { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 6, TeamScreenName = SlackToTeamsMigrationScreen.GlobalSettings.ToString(), },
                new WizardStep { Title = "Review", Description = "Review and start your migration", StepNumber = 7, TeamScreenName = SlackToTeamsMigrationScreen
                    .ReviewScreen.ToString(), IsLastRecord = true},
            };
        }

        /// <summary>
        /// Updates the wizard bar for a move to screenName. Going back (CurrentScreenNumber greater
        /// than the target) only moves the active marker. Going forward also enables the target
        /// step and marks the step before it completed.
        /// </summary>
        public void ActivateScreen(SlackToTeamsMigrationScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // Exactly one step ends up active: the one whose step number maps back to
                    // screenName.
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        // Step numbers start at 1 and the list at 0, so StepNumber - 2 is the
                        // previous step; activating step 3 paints the line of index 1, which is
                        // step 2.
                        WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                foreach (var step in WizardInfoViewModel.WizardSteps)
                {
                    // IsEnabled never goes back to false here, so steps already reached stay
                    // clickable; only ClearWizardSteps disables them again.
                    if (!step.IsEnabled)
                    {
                        step.IsEnabled = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    }
                    step.IsActive = GetScreenNameByStepNumber(step.StepNumber) == screenName;
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        var previousStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        previousStep.LineBrush = new SolidColorBrush(Colors.White);
                        previousStep.IsCompleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and every failure must be handled
        /// inside. The busy flags are set first and cleared in finally, whichever branch runs.
        /// </summary>
        private async void NavigateToScreen(SlackToTeamsMigrationScreen screenName)
        {
            try
            {
                IsBusy = true;
                _isNavigatingToScreen = true;
                _customExceptionMessage = string.Empty;
                // ActivateScreen runs before CurrentScreenNumber is updated because it compares
                // the old number with the target to tell a forward move from a backward one.
                ActivateScreen(screenName);
                CurrentScreenNumber = (int)screenName;
                SlackUsersExplorerViewModel?.ClearSearchText();
                SlackUsersExplorerViewModel?.ClearSearchText();
                switch (screenName)
                {
                    case SlackToTeamsMigrationScreen.Users:
                        // Expired browser auth cookies send the user back one step, to the
                        // destination connection, so they can sign in again.
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            NavigateToNextScreen(true);
                        }
                        else if (await FetchAndCheckSiteUrlValid())
                        {

                            // The licence and admin checks and the user load run only when the
                            // explorer is first created; a later visit reuses the explorer and its
                            // selection.
                            if (SlackUsersExplorerViewModel == null)
                            {
                                if (await CheckTeamsHasLicense(TargetConnection.SelectedTeamConnection))
                                {
                                    if (await CheckTeamsHasAdminPrivileges(TargetConnection.SelectedTeamConnection.PrivateAccessToken))
                                    {
                                        NotifyOfPropertyChange(() => DisplayName);
                                        SlackUsersExplorerViewModel = new SlackUsersExplorerViewModel(
                                          EventAggregator,
                                          MigrationBaseFactory,
                                          ViewModelId,
                                          4,
                                          SourceConnection.SelectedSlackConnection,
                                          DialogManager);
                                        SlackUsersExplorerViewModel.IsGroupsView = true;
                                        // Loads the Slack users shown for selection; IsGroupsView
                                        // is set before the load.
                                        await SlackUsersExplorerViewModel.LoadSlackUsers(false);
                                    }
                                    else
                                    {
                                        await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.InvalidAdminConnection,"Connected Teams account is not a global admin, please login with global admin account", "OK"), this);
                                        NavigateToNextScreen(true);
                                    }
                                }
                                else
                                {
                                    NavigateToNextScreen(true);
                                }
                            }
                            SlackUsersExplorerViewModel?.ClearSearchText();
                            SlackUserConversationsVisbility = Visibility.Visible;
                        }
                        break;
                    case SlackToTeamsMigrationScreen.UsersConfiguration:
                        if (SlackTeamsUsersConfigurationViewModel == null)
                        {
                            // Only users ticked on the Users screen are passed on.
                            // ResetScreen(Users) nulls this view model, so after a reset it is
                            // rebuilt from the current selection.
                            var selcetdSourceItems = SlackUsersExplorerViewModel?.SlackUsers?.Where(user => user.IsSelected).ToList();
                            SlackTeamsUsersConfigurationViewModel = new SlackTeamsUsersConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 5, SourceConnection.SelectedSlackConnection, selcetdSourceItems);
                        }
                        SlackTeamsUsersConfigurationViewVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsMigrationScreen.Mappings:
                        if (MappingsViewModel == null)
                        {
                            // Two content factories are built, one for the source connection with
                            // no site URL and one for the destination site URL.
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator, SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory), MigrationBaseFactory, 0, 6,false, SourceConnection.SelectedSlackConnection, false)
                            {
                                PermissionMsVisibility = Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                            // Saved mappings are filled in before LoadContent, and both are
                            // awaited so the mapping dialog is ready before its search is cleared
                            // below.
                            await MappingsViewModel.FillSavedMappings();
                            await MappingsViewModel.LoadContent();
                        }
                        // Each visit clears the source and destination search filters and the
                        // current user or group selection, even when the view model is reused.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsMigrationScreen.GlobalSettings:
                        // Taking the mappings on each move to Global Settings means edits made
                        // after going back to Mappings are picked up again.
                        if (MappingsViewModel.UsersGrpsMappingDialogView != null)
                            PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 7, HasAzureConection)
                            {
                                TurboModeVisibility = Visibility.Collapsed,
                                SiteObjectsVisibility = Visibility.Collapsed,
                                IsFromSettings = true
                            };
                        }
                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsMigrationScreen.ReviewScreen:
                        // Built again on every visit, unlike the other screens, so the summary
                        // always reflects the current mappings and settings.
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 8, SlackGlobalSettingsViewModel)
                        {
                            IsSlackChatMigration = true
                        };
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();
                        // The first two mapping entries are treated as general settings and the
                        // rest as per-user lines. With five mappings, entries 3 to 5 each give a
                        // "'source' is migrated as 'dest'" line, and entries 1 and 2 are appended
                        // below only if their destination is not empty.
                        SlackToTeamsReviewViewModel.ChatConfigurationsSummary = PeopleOrGroupMappings?.Skip(2).Select(s => $"'{s.MappedSourceUserOrGroup}' is migrated as '{s.MappedDestUserOrGroup}' in destination")?.ToList();
                        if (SlackToTeamsReviewViewModel.ChatConfigurationsSummary is not null)
                        {
                            IEnumerable<string> generalSettingsMessages = PeopleOrGroupMappings?.Take(2)?.Where(s => !string.IsNullOrEmpty(s.MappedDestUserOrGroup))?.
                            Select(s => $"{s.MappedSourceUserOrGroup} are migrated as '{s.MappedDestUserOrGroup}' in destination");
                            SlackToTeamsReviewViewModel.ChatConfigurationsSummary.AddRange(generalSettingsMessages);
                        }

                        if (SlackToTeamsReviewViewModel.ChatConfigurationsSummary.Count == 0)
                        {
                            // With no lines produced the review shows a single placeholder
                            // message.
                            SlackToTeamsReviewViewModel.ChatConfigurationsSummary.Add("No User mappings found for migration");
                        }
                        SlackToTeamsReviewViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsMigrationScreen.StartMigration:
                        if (await IsBrowserAuthCookiesExpired(TargetConnection.SelectedTeamConnection, MigrationConfig))
                        {
                            // Moves back to the destination connection step number before the
                            // reset so ClearWizardSteps keeps steps up to that number and clears
                            // the ones after it.
                            CurrentScreenNumber = 2;
                            ResetScreen(SlackToTeamsMigrationScreen.DestinationConnection);
                            ClearWizardSteps(SlackToTeamsMigrationScreen.DestinationConnection);
                            NavigateToScreen(SlackToTeamsMigrationScreen.DestinationConnection);
                        }
                        else if (await CheckAndShowLowDiskSpaceWarningDialog())
                        {
                            await StartUsersMigration();
                        }
                        else
                        {
                            NavigateToNextScreen(true);
                        }
                        break;
                    case SlackToTeamsMigrationScreen.SourceConnection:
                        if (SourceConnection == null)
                        {
                            // The last argument is the screen the connection control moves to
                            // next.
                            SourceConnection = new SlackConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, DialogManager, ViewModelId, (int)SlackToTeamsMigrationScreen.DestinationConnection);
                            // Connections are loaded only when the control is first created; later
                            // visits reuse it and only clear the search text.
                            SourceConnection.LoadConnections();
                        }
                        SourceConnection?.ClearSearchText();
                        SourceConnectionControlVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsMigrationScreen.DestinationConnection:
                        // With the module set in the constructor, the first branch, which requires
                        // a Slack admin, applies to this wizard.
                        if (MigrationModule != MigrationModule.SlackToOneDrive)
                        {
                            // An account that is admin, primary owner or owner may continue; any
                            // other sees the dialog below and the source control stays visible.
                            if (SourceConnection.SelectedSlackConnection.AdminUser.IsAdmin || SourceConnection.SelectedSlackConnection.AdminUser.IsPrimaryOwner || SourceConnection.SelectedSlackConnection.AdminUser.IsOwner)
                            {
                                if (TargetConnection == null)
                                {
                                    TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Right, ViewModelId, (int)SlackToTeamsMigrationScreen.Users, DialogManager, SourceConnection.SelectedSlackConnection);
                                    TargetConnection.LoadConnections();
                                }
                                TargetConnection?.ClearSearchText();
                                DestinationConnectionVisibility = Visibility.Visible;
                            }
                            else
                            {
                                await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.InvalidAdminConnection, "Connected slack account is not an admin, please login with admin account", "OK"), this);
                                SourceConnectionControlVisibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (TargetConnection == null)
                            {
                                TargetConnection = new TeamsConnectionsControlViewModel(EventAggregator, MigrationBaseFactory, MigrationConfig, ExplorerPosition.Right, ViewModelId, (int)SlackToTeamsMigrationScreen.Users, DialogManager, SourceConnection.SelectedSlackConnection);
                                TargetConnection.LoadConnections();
                            }
                            TargetConnection?.ClearSearchText();
                            DestinationConnectionVisibility = Visibility.Visible;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger.LogException(ex);
                // Together with SwitchToPreviousView, which navigates to screenName - 1, this
                // returns the wizard to the step before the one that failed.
                CurrentScreenNumber = (int)screenName - 1;
                SwitchToPreviousView(ex, screenName);
            }
            finally
            {
                _isNavigatingToScreen = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Derives the tenant admin site URL from the root site URL of the first Microsoft
        /// connection of the destination, then replaces DestinationConnection with a connection
        /// filled for that admin URL. It returns true only when an admin URL was obtained.
        /// </summary>
        private async Task<bool> FetchAndCheckSiteUrlValid()
        {
            var siteUrl = string.Empty;
            try
            {
                using (TeamsClient teamsClient = new TeamsClient(MigrationConfig.DestinationConnection.MicrosoftConnections[0], MigrationConfig))
                {
                    var rootSiteUrl = await teamsClient.GetRootsiteurl();
                    siteUrl = SMHelper.GetAdminUrlFromRootUrl(rootSiteUrl);

                    if (!string.IsNullOrEmpty(siteUrl))
                    {
                        using (var teamsHelper = MigrationBaseFactory.GetInstance<ISKTeamsHelper>())
                        {
                            MigrationConfig.DestinationConnection = await teamsHelper.FillAndGetConnection(siteUrl);
                        }

                    }
                }
                return !string.IsNullOrEmpty(siteUrl);
            }
            catch (Exception ex)
            {
                // The message carries whatever siteUrl held when the exception happened, empty if
                // it came before the admin URL was derived.
                SwitchToPreviousView(ex, SlackToTeamsMigrationScreen.Users, $"Unable to fetch tenant admin siteurl - {siteUrl}");
                return false;
            }
        }

        /// <summary>
        /// Turbo mode is forced off for both the view model and the config. A missing mapping list
        /// becomes an empty list, and the destination credentials are copied from the selected
        /// Teams connection.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            IsTurboMode = MigrationConfig.IsTurbo = false;
            MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();

            MigrationConfig.DestinationConnection.Credentials = new Basic() { UserName = TargetConnection.SelectedTeamConnection.DisplayableId, DecryptedPassword = TargetConnection.SelectedTeamConnection.Password };
            MigrationConfig.DestinationConnection.AuthenticationType = TargetConnection.SelectedTeamConnection.AuthenticationType;
        }

        /// <summary>
        /// Only for scheduled runs whose date is already past: the date moves to now, and the time
        /// of day for the chosen interval is raised to the current time if it is earlier. Example:
        /// now 14:30, scheduled yesterday, daily time 08:00 gives date now and daily time 14:30.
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
                        case ScheduleInterval.Hour:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Hourly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Day:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Daily.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Week:
                            if (SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time.CompareTo(DateTime.Now.TimeOfDay) < 0)
                            {
                                SlackGlobalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time = DateTime.Now.TimeOfDay;
                            }
                            break;
                        case ScheduleInterval.Month:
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
        /// MigrationConfig is serialized at this point, so PrepareMigrationConfig,
        /// SetScheduleTimeForMiration and SetRootSiteUrl must run first, as
        /// ScheduleSlackConversationsMigration does.
        /// </summary>
        private ScheduledItem PrepareAndGetScheduleItem()
        {
            var scheduledItem = new ScheduledItem()
            {
                Name = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleName,
                MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                SharePointObect = SharePointSiteObject.Settings,
                MigrationModule = MigrationModule,
                CreatedOn = DateTime.Now,
                MigrationStatus = ScheduledMigrationStatus.Scheduled
            };
            // With no parent chosen, the parent id is 0 and the name is empty.
            scheduledItem.ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0;
            scheduledItem.ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent is not null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleParent.Title : string.Empty;
            scheduledItem.ScheduleInterval = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval;
            scheduledItem.ScheduleConfig = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleConfig;
            scheduledItem.StartsFrom = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.StartFrom;
            scheduledItem.EndsOn = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.EndsOn;
            // The chosen date is kept only if it is more than a minute ahead; otherwise the job
            // starts three minutes from now. Example: now 10:00 and date 10:00:30 gives 10:03. A
            // past date already moved to now by SetScheduleTimeForMiration also falls back to now
            // plus three minutes.
            scheduledItem.ScheduledDate = SlackGlobalSettingsViewModel.IsScheduledMigration && SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate.CompareTo(DateTime.Now.AddMinutes(1)) > 0 ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now.AddMinutes(3);
            return scheduledItem;
        }

        /// <summary>
        /// Building the Slack migration info here also fetches the authorized users and refreshes
        /// their Teams tokens, so scheduling makes the same service calls as an immediate run.
        /// </summary>
        private async Task<SlackToTeamsAdditionalInfo> PrepareAndGetSlackToTeamsAdditionalInfo()
        {
            SlackToTeamsAdditionalInfo slackToTeamsAdditionalInfo = new SlackToTeamsAdditionalInfo();

            slackToTeamsAdditionalInfo.SlackMigrationInfo = await PrepareAndGetSlackMigrationInfo();
            slackToTeamsAdditionalInfo.ImportCopyOptionsMessage =
                SerializationHelper.Serialize<ImportCopyOptionsMessage>(SlackGlobalSettingsViewModel.ImportCopyOptionsMessage);

            return slackToTeamsAdditionalInfo;
        }

        /// <summary>
        /// Saves the scheduled item before the master job, because the master job stores the item's
        /// Id in ScheduledItemsIds. Any failure is logged and turns the result dialog into an error
        /// message.
        /// </summary>
        private async Task ScheduleSlackConversationsMigration()
        {
            bool isScheduled = true;
            ScheduleMasterItem masterJob = null;
            try
            {
                IsBusy = true;

                PrepareMigrationConfig();

                SetScheduleTimeForMiration();

                await SetRootSiteUrl();

                var scheduledItem = PrepareAndGetScheduleItem();
                List<SKChatMigrationInfo> skChatMigrationInfo = new List<SKChatMigrationInfo>();

                // Each selected entry becomes one conversation marked as a group chat, copied
                // field by field from the row.
                foreach (var item in SlackUsersExplorerViewModel.SlackUsers.Where(s => s.IsSelected))
                {
                    SKChatMigrationInfo chatMigrationInfo = new SKChatMigrationInfo
                    {
                        Conversation = new Cyrenex.SPMigrator.SKModels.Slack.SlackConversation
                        {
                            Id = item.Id,
                            IsMPIM = item.IsMPIM,
                            IsIm = item.IsIM,
                            Name = item.Name,
                            Members = item.Members,
                            Created = item.Created,
                        },
                        ChatType = ChatType.GROUPS
                    };
                    skChatMigrationInfo.Add(chatMigrationInfo);
                }


                scheduledItem.SelectedSourceItems = JsonConvert.SerializeObject(skChatMigrationInfo);

                var slacksToTeamsAdditionalInfo = await PrepareAndGetSlackToTeamsAdditionalInfo();

                scheduledItem.AditionalInfo = JsonConvert.SerializeObject(slacksToTeamsAdditionalInfo);

                // A schedule with no name is saved as "Conversations".
                if (string.IsNullOrEmpty(scheduledItem.Name))
                    scheduledItem.Name = "Conversations";
                await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);

                masterJob = new ScheduleMasterItem()
                {
                    Name = SourceConnection.SelectedSlackConnection.WorkSpace.Name + " :: " + TargetConnection.SelectedTeamConnection.TenantName,
                    CreatedOn = DateTime.Now,
                    MigrationModule = MigrationModule,
                    ParentId = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent?.Id ?? 0,
                    ParentName = SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent is not null ? SlackGlobalSettingsViewModel.ScheduleJobConfiguration.ScheduleMasterParent.Title : string.Empty,
                    SourceConnectionUrl = SourceConnection.SelectedSlackConnection.WorkSpace.Domain,
                    DestConnectionUrl = TargetConnection.SelectedTeamConnection.TenantName,
                    PeopleInfo = MigrationConfig.PeopleOrGroupInfo,
                    ScheduledItemsIds = new List<int> { scheduledItem.Id },
                    ScheduledJobsCount = 1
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
                // The scheduled list is refreshed only on success; the info or error dialog is
                // shown in both cases.
                if (isScheduled) EventAggregator.PublishOnBackgroundThread(new WPF.App.Messages.UpdateScheduledMigrationsMessage { CanUpdateTeams = true });
                var messageDialog = new Teams.ScheduleInfoDialog.ScheduleInfoDialogViewModel(isScheduled ? Constant.Info : Constant.Error,
                   isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage);

                await DialogManager.ShowModalPopup(messageDialog, this);
                // On success the tab is closed once the dialog call returns, and the master job
                // goes along with the close message.
                if (isScheduled) EventAggregator.PublishOnUIThread(new CloseTeamsTabMessage() { MigrationModule = MigrationModule, ViewModelId = ViewModelId, ScheduleMasterItem = masterJob });
            }
        }

        /// <summary>
        /// Scheduled runs go to ScheduleSlackConversationsMigration and return. Otherwise the run
        /// prepares the config, starts the listener, builds one SKUserMigrationInfo per selected
        /// user and runs the DM migrator. Every exit path calls FinishAddItems and then awaits the
        /// listener so queued items are drained before the report is written.
        /// </summary>
        public async Task StartUsersMigration()
        {
            if (SlackGlobalSettingsViewModel.IsScheduledMigration)
            {
                await ScheduleSlackConversationsMigration();
                return;
            }

            try
            {
                PrepareForMigration();
                await PrepareConfigForMigration();
                NotifyOfPropertyChange(() => DisplayName);
                // The listener is started before any items are produced and is stored so each exit
                // path can wait for it to finish.
                BlockingCollectionHandle = Task.Run(StartListening);

                SlackMigrationInfo slackMigrationInfo = await PrepareAndGetSlackMigrationInfo();



                var skuserMigrationInfo = new List<SKUserMigrationInfo>();
                foreach (var user in SlackUsersExplorerViewModel?.SlackUsers
                    .Where(s => s.IsSelected))
                {
                    var destiantionUser = string.Empty;
                    // The destination email comes from the first mapping whose source NameOrId
                    // equals the Slack user id; with no match it stays empty.
                    if (MigrationConfig.PeopleOrGroupMappings != null)
                    {
                        foreach (var userMapping in MigrationConfig.PeopleOrGroupMappings)
                        {
                            if ((userMapping?.SourceUserOrGroup != null) && (userMapping?.DestUserOrGroup != null))
                            {
                                if ((userMapping?.SourceUserOrGroup?.NameOrId != null) && userMapping.SourceUserOrGroup.NameOrId.Equals(user.Id))
                                {
                                    destiantionUser = userMapping.DestUserOrGroup.Email;
                                    break;
                                }
                            }
                        }
                    }

                    SKUserMigrationInfo userMigrationInfo = new SKUserMigrationInfo
                    {
                        SlackUserConnection = PrepareUserSlackConnection(user, slackMigrationInfo),
                        ChatMigrationInfo = MapToChatMigrationInfo(user)
                    };

                    // If the mapped email equals the main Teams account, that connection is
                    // reused. Otherwise, including when no mapping was found, a per-user
                    // connection is built, which has no tokens unless an authorized Teams user
                    // matches the email.
                    if (!slackMigrationInfo.MicrosoftConnection.DisplayableId.EqualInvariant(destiantionUser))
                    {
                        userMigrationInfo.MicrosoftConnection = PrepareUserTeamConnection(destiantionUser, slackMigrationInfo);
                    }
                    else
                    {
                        userMigrationInfo.MicrosoftConnection = slackMigrationInfo.MicrosoftConnection;
                    }
                    skuserMigrationInfo.Add(userMigrationInfo);
                }

                using (ISKSlackDMMigrator slackMigrator = MigrationBaseFactory.GetInstance<ISKSlackDMMigrator>())
                {
                    await slackMigrator.StartUsersDMsMigrations(slackMigrationInfo, skuserMigrationInfo);
                }

                // The migrator has returned, so no more items will be queued; the listener can
                // finish once it has drained the rest.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartItemMigration: Migration Operation was Cancelled by User");
                MigrationConfig.Report.Status = MigrationConclusion.Cancelled;
                MigrationStatus = MigrationStatus.Cancelled;
                // The started items are converted to cancelled only when the cancel came through
                // IsCancelledByBehaviour.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();

            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.PreparingReport, SharePointSiteObject.Homepage);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                // The report created in PrepareConfigForMigration is saved again here in update
                // mode, whatever the outcome.
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Update });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new WPF.App.MigrateContent.UpdateRecentSessions() { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, false);
                // The cancel source is disposed after each run.
                CancelSource.Dispose();
            }
        }

        /// <summary>
        /// Joins the user's direct conversations and group conversations, treating either list as
        /// empty when null, and keeps only those with CanMigrate. Groups and channels become GROUPS
        /// chats and anything else becomes USER; a one-to-one IM, for example, is USER.
        /// </summary>
        private List<SKChatMigrationInfo> MapToChatMigrationInfo(SlackUserViewModel user)
        {
            var conversations = (user.UserConversations ?? Enumerable.Empty<SlackConversationViewModel>())
                .Concat(user.GroupConversations ?? Enumerable.Empty<SlackConversationViewModel>());

            var migrationInfoList = new List<SKChatMigrationInfo>();

            foreach (var conversation in conversations)
            {
                if (conversation.CanMigrate)
                {
                    var migrationInfo = new SKChatMigrationInfo
                    {
                        Conversation = new Cyrenex.SPMigrator.SKModels.Slack.SlackConversation
                        {
                            Id = conversation.Id,
                            IsMPIM = conversation.IsMPIM,
                            IsIm = conversation.IsIM,
                            Name = conversation.Name,
                            Members = conversation.Members,
                            Created = conversation.Created,
                            IsArchived = conversation.IsArchived,
                            IsOrgShared = conversation.IsOrgShared,
                            IsChannel = conversation.IsChannel,
                            IsGroup = conversation.IsGroup,

                        },
                        ChatType = conversation.IsGroup || conversation.IsChannel ? ChatType.GROUPS : ChatType.USER,
                        CanMigrateFiles = conversation.CanMigrateFiles,
                        CanMigrateConversationsAsPosts = conversation.CanMigrateConversations
                    };

                    migrationInfoList.Add(migrationInfo);
                }
            }

            return migrationInfoList;
        }


        /// <summary>
        /// Copies the listed fields of the selected Slack connection into a new connection object,
        /// bundles it with the selected Teams connection and the global settings, and then fills in
        /// the authorized Slack and Teams users.
        /// </summary>
        private async Task<SlackMigrationInfo> PrepareAndGetSlackMigrationInfo()
        {

            Cyrenex.SPMigrator.SKModels.Slack.SlackConnection slackConnection = new Cyrenex.SPMigrator.SKModels.Slack.SlackConnection()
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

            SlackMigrationInfo migrationInfo = new SlackMigrationInfo
            {
                SlackConnection = slackConnection,
                MicrosoftConnection = TargetConnection.SelectedTeamConnection,
                MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage,
                ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage,
                CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled,
                MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate,
                NoOfDays = SlackGlobalSettingsViewModel.NoOfDays
            };
            await GetDBUsers(slackConnection, migrationInfo);
            return migrationInfo;
        }

        /// <summary>
        /// Each failure is logged and never thrown. A failing Teams user is skipped and the loop
        /// goes on; a failure in the outer block leaves migrationInfo only partly filled, for
        /// example with Slack users but no Teams users.
        /// </summary>
        private async Task GetDBUsers(Cyrenex.SPMigrator.SKModels.Slack.SlackConnection slackConnection, SlackMigrationInfo migrationInfo)
        {
            try
            {
                using (APIClient client = new APIClient(MigrationConfig))
                {
                    migrationInfo.SlackAuthUsers = await client.GetSlackUsers(slackConnection.AdminUser.Id, slackConnection.WorkSpace.Id, slackConnection.SlackToken);

                    if (migrationInfo.SlackAuthUsers != null)
                    {
                        foreach (var user in migrationInfo.SlackAuthUsers)
                        {
                            // Slack tokens are stored encrypted and are decrypted in place so the
                            // per-user Slack connections can use them.
                            user.AccessToken = EncryptionService.Decrypt(user.AccessToken);
                        }
                    }

                    migrationInfo.TeamAuthUsers = await client.GetTeamsUsers(migrationInfo.MicrosoftConnection.Id.ToString(), migrationInfo.MicrosoftConnection.TenantId, slackConnection.SlackToken);

                    if (migrationInfo.TeamAuthUsers != null)
                    {
                        foreach (var user in migrationInfo.TeamAuthUsers)
                        {
                            try
                            {
                                if (user != null)
                                {
                                    EncryptionService.DecryptTokenObject(user);
                                    // The refresh request is made with the destination connection's
                                    // tenant id. On success, GetRefreshedAccesssToken replaces it
                                    // with the tenant returned by the auth context.
                                    user.TenantId = migrationInfo.MicrosoftConnection.TenantId;
                                    // GetRefreshedAccesssToken makes a blocking call, so it is run
                                    // on the thread pool and awaited one user at a time.
                                    await Task.Run(() => GetRefreshedAccesssToken(user));
                                }
                            }
                            catch (Exception ex)
                            {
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
        /// Exchanges the user's refresh token for new Microsoft Graph tokens and writes the new
        /// access token, refresh token, expiry and tenant back onto the same object. On failure it
        /// logs, records a failed Token item with reauthentication advice in the report, and
        /// returns the user with the old tokens.
        /// </summary>
        private SKModels.M365DBUser GetRefreshedAccesssToken(SKModels.M365DBUser result)
        {
            try
            {
                if (result is null)
                {
                    return result;
                }
                OAuth2 oauth2 = MicrosoftConnection.OAuth(AuthenticationModule.AD, MigrationConfig.MigrationModule);
                AuthorizeParameters authorizeParameters = new AuthorizeParameters
                {
                    UserName = result.Email,
                    Resource = "",
                    RefreshToken = result.RefreshToken,
                    Scopes = new List<string> { "https://graph.microsoft.com/.default" },
                    TenantId = result.TenantId
                };
                // The returned connection supplies all four values copied below.
                var teamsConnnection = oauth2.GetAuthContext(authorizeParameters, MigrationConfig.MigrationModule, false, true);
                result.AccessToken = teamsConnnection.PrivateAccessToken;
                result.RefreshToken = teamsConnnection.PrivateRefreshToken;
                result.ExpireDate = teamsConnnection.Expire;
                result.TenantId = teamsConnnection.TenantId;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                var itemDetails = SKHelper.CreateItemDetails(result.UserName + "-Token", SKConstant.SiteObjectTypes[SharePointSiteObject.Token], SharePointSiteObject.Token, MigrationConfig, string.Empty, string.Empty, MigrateAction.PreparingReport, ItemMigrationStatus.Failed);
                var actionDetail = $"While processing the Access Token of {result.UserName}  following exception occurred.Please revoke and reauthenticate using our secure authentication application. Exception details : {ex.Message}.";
                itemDetails.Action = MigrateAction.Error;
                SKHelper.ExceptionLog(itemDetails, MigrationConfig, ItemMigrationStatus.Error, SaveMode.Create, actionDetail, ex);
            }
            return result;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so StartUsersMigration goes on even if preparation
        /// stopped partway.
        /// </summary>
        private async Task PrepareConfigForMigration()
        {
            try
            {
                ActionType = MigrationConfig.ActionType = ActionType.Migration;
                // The source web is the Slack web client URL for the workspace id.
                MigrationConfig.CurrentSourceWeb = new SKWebInfo($"https://app.slack.com/client/{SourceConnection.SelectedSlackConnection.WorkSpace.Id}", SourceConnection.SelectedSlackConnection.WorkSpace.Name, "");
                // Ensures a trailing slash; a site URL ".../sites/x" becomes ".../sites/x/".
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl.EndsWith("/") ? MigrationConfig.DestinationConnection.SiteUrl : MigrationConfig.DestinationConnection.SiteUrl + "/", MigrationConfig.DestinationConnection.SiteName, null);
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;

                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();

                await SetRootSiteUrl();

                MigrationConfig.InitializeReport(MigrationSessionType.Slack);
                // The report is first saved in create mode; the finally block of
                // StartUsersMigration later updates it.
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.Create });
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Clones the shared Slack connection and swaps in the given user as both AdminUser and
        /// CurrentUser. The token is the user's own authorized token if one exists, else the
        /// admin's token if the user is the admin, else null. On error the clone is returned with
        /// the original admin user.
        /// </summary>
        private Cyrenex.SPMigrator.SKModels.Slack.SlackConnection PrepareUserSlackConnection(SlackUserViewModel user, SlackMigrationInfo slackMigrationInfo)
        {
            var userConnection = slackMigrationInfo.SlackConnection.CloneObject();
            try
            {
                var userData = slackMigrationInfo?.SlackAuthUsers?.FirstOrDefault(s => s.UserId.EqualInvariant(user.Id));
                var userTokenData = userData is not null ? userData.AccessToken : slackMigrationInfo.SlackConnection.AdminUser.Id == user.Id ? slackMigrationInfo.SlackConnection.AdminUser.AccessToken : null;
                userConnection.AdminUser = new Cyrenex.SPMigrator.SKModels.Slack.SlackAuthUser
                {
                    AccessToken = userTokenData,
                    Email = user.Email,
                    Id = user.Id,
                    Name = user.Name
                };
                userConnection.CurrentUser = userConnection.AdminUser;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            return userConnection;
        }

        /// <summary>
        /// Clones the selected Teams connection for a user found by email, compared without regard
        /// to case. With a match it takes that user's tokens, tenant, email and id; without one it
        /// clears both tokens. Both cases are marked as DM users with Office365 authentication and
        /// the Graph default scope.
        /// </summary>
        private MicrosoftConnection PrepareUserTeamConnection(string userEmail, SlackMigrationInfo slackMigrationInfo)
        {
            var userTeamConnection = TargetConnection.SelectedTeamConnection.CloneObject();
            try
            {
                var userData = slackMigrationInfo.TeamAuthUsers?.FirstOrDefault(s => s.Email.EqualInvariant(userEmail, StringComparison.InvariantCultureIgnoreCase));
                if (userData is not null)
                {
                    userTeamConnection.Expire = userData.ExpireDate;
                    userTeamConnection.PrivateAccessToken = userData.AccessToken;
                    userTeamConnection.PrivateRefreshToken = userData.RefreshToken;
                    userTeamConnection.TenantId = userData.TenantId;
                    userTeamConnection.DisplayableId = userData.Email;
                    userTeamConnection.AuthenticationType = AuthenticationType.Office365;
                    userTeamConnection.Scopes = new List<string> { "https://graph.microsoft.com/.default" };
                    userTeamConnection.IsDMUser = true;
                    userTeamConnection.Id = SKHelper.ParseGuid(userData.UserId).ToString();
                }
                else
                {
                    userTeamConnection.PrivateAccessToken = null;
                    userTeamConnection.PrivateRefreshToken = null;
                    userTeamConnection.AuthenticationType = AuthenticationType.Office365;
                    userTeamConnection.Scopes = new List<string> { "https://graph.microsoft.com/.default" };
                    userTeamConnection.IsDMUser = true;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            return userTeamConnection;
        }



        /// <summary>
        /// Order matters: state for the failed screen and later ones is reset first, then all
        /// controls are hidden, then the previous screen is opened. The published text is msg + "-"
        /// + the exception message, so an empty msg gives "-&lt;message&gt;".
        /// </summary>
        public void SwitchToPreviousView(Exception ex, SlackToTeamsMigrationScreen teamScreen, string msg = "")
        {
            ResetScreen(teamScreen);
            CollapseAllControls();
            // Enum arithmetic: the Users screen minus one gives the screen before it in the enum.
            NavigateToScreen(teamScreen - 1);
            EventAggregator.PublishOnUIThread(new WPF.App.Messages.ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = msg + "-" + SKHelper.GetExceptionMessage(ex) });
        }

        /// <summary>
        /// Works from CurrentScreenNumber. With CurrentScreenNumber 2, step 1 is skipped, step 2
        /// keeps its flags but gets a gray line, and steps 3 to 7 are disabled, deactivated and
        /// uncompleted.
        /// </summary>
        private void ClearWizardSteps(SlackToTeamsMigrationScreen currentScreenName)
        {
            foreach (var clearStep in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == clearStep.StepNumber)
                {
                    clearStep.LineBrush = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    clearStep.IsActive = clearStep.IsEnabled = clearStep.IsCompleted = false;
                    clearStep.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Nulls the view models and mappings built for screens after the given one; the earlier
        /// the screen, the more is cleared, and only SourceConnection also drops the target
        /// connection. Nulled view models make NavigateToScreen build them again, so later screens
        /// reflect changed earlier choices. Global Settings and later screens clear nothing.
        /// </summary>
        public void ResetScreen(SlackToTeamsMigrationScreen slackToTeamsScreen)
        {
            switch (slackToTeamsScreen)
            {
                case SlackToTeamsMigrationScreen.SourceConnection:
                    TargetConnection = null;
                    SlackTeamsUsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    SlackUsersExplorerViewModel = null;
                    SlackUsersExplorerViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel = null;
                    break;
                case SlackToTeamsMigrationScreen.DestinationConnection:
                    SlackTeamsUsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    SlackUsersExplorerViewModel = null;
                    SlackUsersExplorerViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    SlackGlobalSettingsViewModel = null;
                    break;
                case SlackToTeamsMigrationScreen.Users:
                    SlackTeamsUsersConfigurationViewModel = null;
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackToTeamsMigrationScreen.UsersConfiguration:
                    MappingsViewModel = null;
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackToTeamsMigrationScreen.Mappings:
                    PermisssionLevelMappings = null;
                    PeopleOrGroupMappings = null;
                    break;
                case SlackToTeamsMigrationScreen.GlobalSettings:
                    break;
                case SlackToTeamsMigrationScreen.ReviewScreen:
                    break;
                case SlackToTeamsMigrationScreen.StartMigration:
                    break;
            }
        }

        private void CollapseAllControls()
        {
            // A chained assignment that collapses these nine panels before a new one is shown.
            SourceConnectionControlVisibility =
            DestinationConnectionVisibility =
            SlackUserConversationsVisbility =
            GroupsConfigurationVisibility =
            SlackConversationViewModelVisibility =
            SlackTeamsUsersConfigurationViewVisibility =
            MappingsViewModelVisibility =
            GlobalSettingsViewModelVisibility =
            SlackToTeamsReviewViewModelVisibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Moves one step forward, or back when isPrevious is true, relative to
        /// CurrentScreenNumber.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen(GetScreenNameByStepNumber(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }
        private SlackToTeamsMigrationScreen GetScreenNameByStepNumber(int number)
        {
            // StartMigration has no wizard step, so its number is matched directly.
            if (number == (int)SlackToTeamsMigrationScreen.StartMigration) return SlackToTeamsMigrationScreen.StartMigration;
            // A number with no step makes TryParse fail, and the default enum value is returned.
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number)?.TeamScreenName, out SlackToTeamsMigrationScreen extractedValue);
            return extractedValue;
        }
        private SlackToTeamsMigrationScreen GetScreenNameByName(string name)
        {
            // Returns the screen named by the matching step; a name with no matching step gives
            // the default enum value.
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name)?.TeamScreenName, out SlackToTeamsMigrationScreen extractedValue);
            return extractedValue;
        }

        #region IHandle Messages


        #region
        public void Handle(WPF.App.Messages.NavigationMessage message)
        {
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                // A screen name in the message takes priority over its screen number.
                NavigateToScreen(string.IsNullOrEmpty(message.ScreenName) ? GetScreenNameByStepNumber(message.ScreenNumber) : GetScreenNameByName(message.ScreenName));
            }
        }

        public void Handle(CloseDialogMessage message)
        {
            if (message is not null && message.ViewModelId == ViewModelId)
            {
                // Closing the completion dialog clears the report and closes the whole tab;
                // closing the failure dialog only hides it.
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
        #endregion
        public override void Handle(WPF.App.Teams.Messages.BusyMessage message)
        {
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                // The condition reduces to message.IsBusy || !_isNavigatingToScreen. A busy
                // message is always applied, but a not-busy message is ignored during navigation,
                // so the indicator stays on until NavigateToScreen's finally clears it.
                if (!((!_isNavigatingToScreen || !message.IsBusy) && !message.IsBusy) || !_isNavigatingToScreen) IsBusy = message.IsBusy;
                // A message with no text shows "Please wait...".
                BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
            }
        }

        public void Handle(Messages.ResetTeamValuesMessage message)
        {
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                // The screen number in the message is cast to the screen enum to choose what to
                // reset; ClearWizardSteps still works from this view model's CurrentScreenNumber.
                ResetScreen((SlackToTeamsMigrationScreen)message.CurrentScreenNumber);
                ClearWizardSteps((SlackToTeamsMigrationScreen)message.CurrentScreenNumber);
            }
        }
        #endregion

        #region Properties

        private EncryptionService EncryptionService { get; set; }
        public Visibility SlackHomeViewVisibility { get => _slackHomeViewVisibility; set { _slackHomeViewVisibility = value; NotifyOfPropertyChange(() => SlackHomeViewVisibility); } }

        public SlackUsersExplorerViewModel SlackConversationExplorerViewModel
        {
            get => chatHistoryExplorerViewModel; set
            {
                chatHistoryExplorerViewModel = value;
                NotifyOfPropertyChange(() => SlackUsersExplorerViewModel);
            }
        }
        public SlackUsersExplorerViewModel SlackUsersExplorerViewModel { get => _slackUserConversationsViewModel; set { _slackUserConversationsViewModel = value; NotifyOfPropertyChange(() => SlackUsersExplorerViewModel); } }
        public SlackTeamsUsersConfigurationViewModel SlackTeamsUsersConfigurationViewModel
        {
            get => slackTeamsUsersConfigurationViewModel; set
            {
                slackTeamsUsersConfigurationViewModel = value;
                NotifyOfPropertyChange(() => SlackTeamsUsersConfigurationViewModel);
            }
        }
        public Visibility SlackTeamsUsersConfigurationViewVisibility { get => slackTeamsUsersConfigurationViewVisibility; set { slackTeamsUsersConfigurationViewVisibility = value; NotifyOfPropertyChange(() => SlackTeamsUsersConfigurationViewVisibility); } }
        public Visibility SlackUserConversationsVisbility { get => slackUserConversationsVisbility; set { slackUserConversationsVisbility = value; NotifyOfPropertyChange(() => SlackUserConversationsVisbility); } }
        public Visibility GroupsConfigurationVisibility { get => groupsConfigurationVisibility; set { groupsConfigurationVisibility = value; NotifyOfPropertyChange(() => GroupsConfigurationVisibility); } }
        public Visibility SlackConversationViewModelVisibility { get => chatHistoryViewModelVisibility; set { chatHistoryViewModelVisibility = value; NotifyOfPropertyChange(() => SlackConversationViewModelVisibility); } }
        public Visibility SlackMigrateAsViewModelVisibility { get => _slackMigrateAsViewModelVisibility; set { _slackMigrateAsViewModelVisibility = value; NotifyOfPropertyChange(() => SlackMigrateAsViewModelVisibility); } }

        /// <summary>
        /// Builds "&lt;workspace&gt; - &lt;tenant&gt;", using Constant.Source or Constant.Target
        /// for a side not chosen yet, and prefixes the report id once a non-empty one exists. The
        /// getter also sets TabToolTip, which is why NotifyOfPropertyChange(() =&gt; DisplayName)
        /// is raised after a connection is chosen and when the report is created.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                var source = SourceConnection?.SelectedSlackConnection?.WorkSpace.Name ?? Constant.Source;
                var destination = TargetConnection?.SelectedTeamConnection?.TenantName ?? Constant.Target;
                string header = MigrationConfig?.Report?.Id is Guid reportId && reportId != Guid.Empty ? $"{MigrationConfig.Report.Id} - {source} - {destination}" : $"{source} - {destination}";
                TabToolTip = header;
                return header;
            }
        }

        #endregion
    }
}
