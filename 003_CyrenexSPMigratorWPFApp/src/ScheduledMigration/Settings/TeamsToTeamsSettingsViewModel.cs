/*
 * Lets a user reopen a saved Teams-to-Teams schedule and edit it as a four-step wizard (team
 * configuration, mappings, global settings, review). The saved per-team JSON from each scheduled
 * item and the master item's template and mappings are deserialized first. They then seed child
 * view models that are built lazily the first time their screen is shown. Navigation comes from
 * NavigateToNextScreen or from NavigationMessage events and always goes through NavigateToScreen,
 * which updates wizard step state, shows one panel and records the current screen. Reaching
 * StartMigration writes the edited teams and config back into the scheduled items, persists them
 * and asks the parent dialog to close.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Wpf = Cyrenex.SPMigrator.WPF.App;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Schedule settings view model for teams to teams migration
    /// </summary>
    public class TeamsToTeamsSettingsViewModel : SettingsBaseScreen, IHandle<NavigationMessage>, IHandle<Wpf.Teams.Messages.BusyMessage>
    {
        /// <summary>
        /// Null until the team configuration screen is first shown; after that the same instance is
        /// reused, so user edits survive moving between steps.
        /// </summary>
        private TeamsConfigurationViewModel? teamsConfigurationViewModel;
        public TeamsConfigurationViewModel? TeamsConfigurationViewModel
        {
            get => teamsConfigurationViewModel;
            set
            {
                teamsConfigurationViewModel = value;
                NotifyOfPropertyChange(() => TeamsConfigurationViewModel);
            }
        }

        private TeamsToTeamsReviewViewModel teamsToTeamsReviewViewModel;
        public TeamsToTeamsReviewViewModel TeamsToTeamsReviewViewModel
        {
            get => teamsToTeamsReviewViewModel;
            set
            {
                teamsToTeamsReviewViewModel = value;
                NotifyOfPropertyChange(() => TeamsToTeamsReviewViewModel);
            }
        }

        /// <summary>
        /// One entry per scheduled item, deserialized from its SelectedSourceItems; seeds the team
        /// configuration screen and, through its first entry, the global settings defaults.
        /// </summary>
        private List<TeamConfiguredResource>? _teamConfiguredResources;
        /// <summary>
        /// Supplies the template and people mappings JSON that are shared across the schedule's
        /// items.
        /// </summary>
        private ScheduleMasterItem _scheduleMasterItem;

        public TeamsToTeamsSettingsViewModel(ScheduleMasterItem scheduleMasterItem, List<ScheduledItem> scheduledItems, Guid parentId) : base(scheduledItems, parentId)
        {
            // The order matters: the wizard steps must exist before navigation looks them up, and
            // the saved resources must be deserialized before the first screen reads them.
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            WizardInfoViewModel = new Wpf.Teams.Controls.WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.Teams_To_Teams, ViewModelId, MigrationConfig, true);
            DeserializeObjects();
            // NavigateToScreen is async void, so the constructor returns at its first await,
            // before the team data has finished loading.
            NavigateToScreen(TeamsToTeamsScreen.TeamConfiguration);
        }

        private void DeserializeObjects()
        {
            // Each item's SelectedSourceItems must hold a serialized TeamConfiguredResource; the
            // resulting list keeps the order of ScheduledItems.
            _teamConfiguredResources = new List<TeamConfiguredResource>(ScheduledItems.Select(s => JsonConvert.DeserializeObject<TeamConfiguredResource>(s.SelectedSourceItems)));

            // The master item's template and people mappings are loaded only when there is more
            // than one item; with a single item, MigrationConfig keeps whatever Template and
            // mappings it already had.
            if (_teamConfiguredResources.Count > 1)
            {
                MigrationConfig.Template = JsonConvert.DeserializeObject<SKMigrationTemplate>(_scheduleMasterItem.TemplateInfo);
                MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
            }
        }

        private List<Teams.Models.WizardStep> GetWizardSteps()
        {
            // The first ActivateScreen call reads this value as the screen being left;
            // NavigateToScreen then overwrites it with the first screen's enum value.
            CurrentScreenNumber = 4;
            // The list is built in step order so that step N sits at index N - 1; ActivateScreen
            // relies on this when it indexes WizardSteps[StepNumber - 2] to reach the previous
            // step.
            return new()
            {
                new Wpf.Teams.Models.WizardStep()
                {
                    Title = "Teams Configurations",
                    Description = "Choose how to migrate teams",
                    StepNumber = 1,
                    TeamScreenName = TeamsToTeamsScreen.TeamConfiguration.ToString()
                },
                  new Wpf.Teams.Models.WizardStep()
                {
                    Title = "Mappings",
                    Description = "User/permission level mappings",
                    StepNumber = 2,
                    TeamScreenName = TeamsToTeamsScreen.Mappings.ToString()
                },

                   new Wpf.Teams.Models.WizardStep()
                {
                    Title = "Global Settings",
                    Description = "Generic settings",
                    StepNumber = 3,
                    TeamScreenName = TeamsToTeamsScreen.GlobalSettings.ToString()
                },

                    new Wpf.Teams.Models.WizardStep()
                {
                    Title = "Review Screen",
                    StepNumber = 4,
                    TeamScreenName = TeamsToTeamsScreen.ReviewScreen.ToString(), IsLastRecord = true
                }
            };
        }

        /// <summary>
        /// To Navigate next screen
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            // Moves by one in the enum's numeric values, so the order of TeamsToTeamsScreen
            // members sets the wizard order.
            NavigateToScreen(isPrevious ? (TeamsToTeamsScreen)(CurrentScreenNumber - 1) : (TeamsToTeamsScreen)(CurrentScreenNumber + 1));
        }

        private int GetSetpNumberByScreenName(TeamsToTeamsScreen teamsToTeamsScreen)
        {
            // Each screen passed here must have a wizard step whose TeamScreenName equals the enum
            // member's name.
            return WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName ==
                    teamsToTeamsScreen.ToString()).StepNumber;
        }

        private TeamsToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            // The TryParse result is ignored; if the name does not parse, the default enum value
            // is returned.
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber ==
                    number).TeamScreenName, out TeamsToTeamsScreen team);

            return team;
        }

        private void ActivateScreen(TeamsToTeamsScreen screenName)
        {
            // StartMigration has no wizard step, so step highlighting is skipped for it.
            if (screenName != TeamsToTeamsScreen.StartMigration)
            {
                // A current step higher than the target means the user went back: only the active
                // marker moves, and completion and enabled flags are left as they were.
                if (GetSetpNumberByScreenName((TeamsToTeamsScreen)CurrentScreenNumber) > WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName ==
                           screenName.ToString()).StepNumber)
                {
                    foreach (var row in WizardInfoViewModel.WizardSteps)
                    {
                        row.IsActive = row.StepNumber == GetSetpNumberByScreenName(screenName);
                        if (row.IsActive && row.StepNumber > 1)
                        {
                            // Whitens the connector line of the step just before the active one,
                            // found by index because step N sits at index N - 1.
                            WizardInfoViewModel.WizardSteps[row.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                        }
                    }
                }
                else
                {
                    // Forward or same-step navigation: the target is enabled (already-enabled
                    // steps stay enabled), made active, and the step before it is marked
                    // completed. Example: moving from step 2 to step 3 enables and activates step
                    // 3, then sets IsCompleted and a white line on WizardSteps[1], which is step
                    // 2.
                    foreach (var row in WizardInfoViewModel.WizardSteps)
                    {
                        if (!row.IsEnabled)
                        {
                            row.IsEnabled = row.StepNumber == GetSetpNumberByScreenName(screenName);
                        }
                        row.IsActive = row.StepNumber == GetSetpNumberByScreenName(screenName);

                        if (row.IsActive && row.StepNumber > 1)
                        {
                            var step = WizardInfoViewModel.WizardSteps[row.StepNumber - 2];
                            step.LineBrush = new SolidColorBrush(Colors.White);
                            step.IsCompleted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single entry point for showing a screen: it sets busy, updates wizard state, builds the
        /// screen's view model if needed, and makes its panel visible. Callers collapse the other
        /// panels first.
        /// </summary>
        private async void NavigateToScreen(TeamsToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                ActivateScreen(screenName);
                switch (screenName)
                {
                    case TeamsToTeamsScreen.TeamConfiguration:
                        if (TeamsConfigurationViewModel == null)
                        {
                            // The first source and destination Microsoft connections are passed to
                            // the team configuration view model.
                            TeamsConfigurationViewModel = new Wpf.Teams.Controls.TeamsConfigurationExplorer.TeamsConfigurationViewModel(
                                         EventAggregator,
                                         MigrationBaseFactory, ViewModelId,
                                           MigrationConfig.SourceConnection.MicrosoftConnections[0],
                                         MigrationConfig.DestinationConnection.MicrosoftConnections[0], 5, false)
                            {
                                IsFromSettings = true
                            };
                            // The destination teams are fetched before the saved resources are
                            // applied, then user permissions are checked last on the initialized
                            // teams.
                            await TeamsConfigurationViewModel.FetchDestinationTeamsAsync();
                            await TeamsConfigurationViewModel.Initailize(this._teamConfiguredResources);
                            // Enumerable.All returns true for an empty list, so an empty saved
                            // list also ticks "migrate all".
                            TeamsConfigurationViewModel.MigrateAllChecked = _teamConfiguredResources != null && _teamConfiguredResources.All(t => t.CanMigrate);
                            await TeamsConfigurationViewModel.CheckUserPermissionsOnTeams();
                        }
                        TeamsConfigurationViewModelVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.Mappings:
                        if (MappingsViewModel == null)
                        {
                            // The mappings view model is given content factories for the source
                            // and destination site URLs.
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                this.SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection,
                                MigrationBaseFactory.MigrationConfig.SourceConnection?.SiteUrl, MigrationBaseFactory),
                                  this.SPContentFactory(MigrationConfig?.DestinationConnection,
                                MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                MigrationBaseFactory, 0, 6, true);
                            MappingsViewModel.PermissionMsVisibility = Visibility.Collapsed;
                            // Saved mappings are filled in before LoadContent runs, and
                            // MigrationConfig then takes its mapping lists from the loaded view
                            // model.
                            MappingsViewModel.FillMappingsFromSettings();

                            await MappingsViewModel.LoadContent();
                            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                            MigrationConfig.PermisssionLevelMappings = MappingsViewModel.TeamsPermissionLevelMappingsViewModel.PermissionLevelMappings;
                        }
                        // Runs on every visit, not only when the mappings view model is first
                        // created.
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;

                        break;

                    case TeamsToTeamsScreen.GlobalSettings:
                        if (GobalSettingsViewModel == null)
                        {
                            // The defaults come from the template and from the first saved team's
                            // incremental and message settings.
                            GobalSettingsViewModel = new Wpf.Teams.Controls.GlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 7, HasAzureConection)
                            {
                                ListCopyOption = MigrationConfig.Template.ListCopyOption,
                                SilentModeActionBehaviour = MigrationConfig.Template.SilentModeActionBehaviour,
                                IsFromSettings = true,
                                IsTurboEnabled = (MigrationConfig.Template.ListCopyOption.IsTurboEnabled),
                                CanShowMigratedFromMsg = _teamConfiguredResources.FirstOrDefault().CanShowMigratedFromMsg,
                                IsIncrementalLoadEnabled = _teamConfiguredResources.FirstOrDefault().IsIncrementalLoadEnabled,
                                MigrationStartDate = _teamConfiguredResources.FirstOrDefault().MigrationStartDate,
                                NoOfDays = _teamConfiguredResources.FirstOrDefault().NoOfDays,
                                IncrementalCreatedDateEnum = _teamConfiguredResources.FirstOrDefault().NoOfDays > 0 ? IncrementalCreatedDate.CreateFromToday : IncrementalCreatedDate.ByLastRun
                            };

                            // A positive NoOfDays selects CreateFromToday and fills the input with
                            // the day count. Example: NoOfDays 7 gives NoOfDaysInput "7", while
                            // NoOfDays 0 selects ByLastRun and leaves the input untouched.
                            if (GobalSettingsViewModel.IncrementalCreatedDateEnum == IncrementalCreatedDate.CreateFromToday)
                            {
                                GobalSettingsViewModel.NoOfDaysInput = _teamConfiguredResources.FirstOrDefault().NoOfDays.ToString();
                            }
                        }
                        GobalSettingsViewModelVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.ReviewScreen:
                        // The review screen is rebuilt on every visit so it shows the current
                        // Teams list and global settings.
                        this.TeamsToTeamsReviewViewModel = null;
                        TeamsToTeamsReviewViewModel = new TeamsToTeamsReviewViewModel(EventAggregator, ViewModelId, 8, GobalSettingsViewModel, false)
                        {
                            Teams = TeamsConfigurationViewModel.Teams,
                            IsFromSettings = true
                        };
                        TeamsToTeamsReviewViewModel.PrepareGeneralSettings();
                        TeamsToTeamsReviewScreenVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsScreen.StartMigration:
                        // Persists the edits; no panel is shown for this screen.
                        await UpdateScheduleItems();
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the wizard stays on screen without showing an
                // error.
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // Runs even after a failure, so CurrentScreenNumber always holds the target
                // screen's enum value (not its step number), and the busy indicator is cleared.
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes the wizard's current state back into every scheduled item, saves them and closes
        /// the dialog. If any step throws, the exception is logged and no close message is sent.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                foreach (var item in ScheduledItems)
                {
                    // The template is rebuilt from the global settings on each iteration and
                    // yields the same values for every item.
                    MigrationConfig.Template = new SKMigrationTemplate(GobalSettingsViewModel.SilentModeActionBehaviour, GobalSettingsViewModel.ListCopyOption);
                    // Matches the edited team to the item through the Id stored in the item's
                    // existing JSON.
                    var team = TeamsConfigurationViewModel.Teams.FirstOrDefault(t => t.Team.Id == JsonConvert.DeserializeObject<TeamConfiguredResource>(item.SelectedSourceItems).Id);
                    // An item whose team is no longer in the list keeps its old
                    // SelectedSourceItems and ModifiedOn, but still receives the new
                    // MigrationConfig below.
                    if (team != null)
                    {
                        TeamConfiguredResource scheduledTeam = new TeamConfiguredResource()
                        {
                            TeamName = team.Team.DisplayName,
                            Id = team.Team.Id,
                            Description = team.Description,
                            DestinationName = team.DestName,
                            KindOfTeam = team.KindOfTeam,
                            TeamGroupAliasName = team.GroupAlias,
                            CanMigrate = team.CanMigrate,
                            UserInfo = team.UserInfo,
                            TeamTemplate = team.Team.TeamTemplate,
                            CanShowMigratedFromMsg = GobalSettingsViewModel.CanShowMigratedFromMsg,
                            IsIncrementalLoadEnabled = GobalSettingsViewModel.IsIncrementalLoadEnabled,
                            MigrationStartDate = GobalSettingsViewModel.MigrationStartDate,
                            NoOfDays = GobalSettingsViewModel.NoOfDays,
                            Channels = team.Channels.Select(s => CreateChannelConfiguredResource(s)).ToList()
                        };
                        item.SelectedSourceItems = JsonConvert.SerializeObject(scheduledTeam);
                        item.ModifiedOn = DateTime.Now;
                    }
                    // The same serialized MigrationConfig is stored on every item.
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                }
                var migrationHistory = IoC.Get<IMigrationHistoryManager>(null);
                // The history manager is resolved from the IoC container and saves all items in
                // one call once the loop has finished.
                await migrationHistory.UpdateScheduleItemsAsync(ScheduledItems);
                // Sent with false after a save, whereas Close sends true.
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, this.GetType(), false));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource s)
        {
            return new ChannelConfiguredResource()
            {
                id = s.Resource.Id,
                ChannelName = s.Resource.DisplayName,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs,
                CanMigrateFiles = s.CanMigrateFiles,
                DestinationName = s.DestName?.Trim(),
                KindOfChannel = s.KindOfChannel,
                CanMigrate = s.CanMigrate
            };
        }

        public void Handle(NavigationMessage message)
        {
            // Messages for other view models are ignored by comparing ViewModelId.
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                // A zigzag message carries a wizard step number, which is mapped to its screen;
                // otherwise ScreenNumber is cast directly to the enum.
                NavigateToScreen(message.IsScreenNumberZigzag ?
                    GetScreenNameByStepNumber(message.ScreenNumber) : (TeamsToTeamsScreen)message.ScreenNumber);
            }
        }

        private Visibility teamConfigurationViewModelVisibility = Visibility.Collapsed;
        public Visibility TeamsConfigurationViewModelVisibility
        {
            get { return teamConfigurationViewModelVisibility; }
            set
            {
                teamConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => TeamsConfigurationViewModelVisibility);
            }
        }

        private Visibility teamsToTeamsReviewScreenVisibility = Visibility.Collapsed;
        public Visibility TeamsToTeamsReviewScreenVisibility
        {
            get { return teamsToTeamsReviewScreenVisibility; }
            set
            {
                teamsToTeamsReviewScreenVisibility = value;
                NotifyOfPropertyChange(() => TeamsToTeamsReviewScreenVisibility);
            }
        }

        private void CollapseAllControls()
        {
            // Hides all four panels; NavigateToScreen then shows only the target one.
            TeamsConfigurationViewModelVisibility = TeamsToTeamsReviewScreenVisibility = MappingsViewModelVisibility = GobalSettingsViewModelVisibility = Visibility.Collapsed;
        }

        public void Close()
        {
            // Sends the close request with true, in contrast to the false sent after saving.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, this.GetType(), true));
        }

        public void Handle(Wpf.Teams.Messages.BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                // Lets child view models that share this ViewModelId toggle the busy indicator.
                IsBusy = message.IsBusy;
            }
        }

        private void ClearWizardSteps(TeamsToTeamsScreen currentScreenName)
        {
            // Visits the steps from position CurrentScreenNumber onward. Example: with
            // CurrentScreenNumber 3, step 3 keeps its flags but gets a gray line, and step 4 loses
            // its completed and active flags.
            foreach (var row in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == row.StepNumber)
                {
                    row.LineBrush = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    row.IsCompleted = false;
                    row.IsActive = false;
                    row.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }
    }
}
