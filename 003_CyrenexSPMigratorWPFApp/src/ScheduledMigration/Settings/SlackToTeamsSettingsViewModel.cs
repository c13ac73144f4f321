/*
 * Reopens a saved Slack-to-Microsoft Teams schedule as a four-step wizard: Teams configuration,
 * mappings, global settings and review. The constructor deserializes the saved team selections,
 * people mappings and Slack options from the scheduled items, then opens the first step. Each
 * navigation request comes from the Next/Previous buttons or a NavigationMessage carrying this
 * ViewModelId. It collapses every panel, updates the wizard step markers, lazily builds that
 * step's child view model and shows it. Stepping past the review screen writes the edited settings
 * back into every scheduled item, saves them through the migration history manager and closes the
 * dialog.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Teams.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    public class SlackToTeamsSettingsViewModel : SettingsBaseScreen, Caliburn.Micro.IHandle<NavigationMessage>, Caliburn.Micro.IHandle<BusyMessage>
    {
        /// <summary>
        /// Saved master record for the schedule; only its PeopleInfo JSON is read, to restore the
        /// user and group mappings.
        /// </summary>
        private Services.ScheduledMigration.ScheduleMasterItem _scheduleMasterItem;
        /// <summary>
        /// Each panel starts hidden and is shown only by the NavigateToScreen case for its step.
        /// </summary>
        private Visibility slackConfigurationViewModelVisibility = Visibility.Collapsed;
        public Visibility SlackConfigurationViewModelVisibility
        {
            get { return slackConfigurationViewModelVisibility; }
            set
            {
                slackConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackConfigurationViewModelVisibility);
            }
        }

        private Visibility globalSettingsViewModelVisibility = Visibility.Collapsed;
        public Visibility GlobalSettingsViewModelVisibility
        {
            get { return globalSettingsViewModelVisibility; }
            set
            {
                globalSettingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => GlobalSettingsViewModelVisibility);
            }
        }

        private Visibility slackToTeamsReviewViewModelVisibility = Visibility.Collapsed;
        public Visibility SlackToTeamsReviewViewModelVisibility
        {
            get { return slackToTeamsReviewViewModelVisibility; }
            set
            {
                slackToTeamsReviewViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackToTeamsReviewViewModelVisibility);
            }
        }

        private SlackGlobalSettingsViewModel slackGlobalSettingsViewModel;
        public SlackGlobalSettingsViewModel SlackGlobalSettingsViewModel
        {
            get => slackGlobalSettingsViewModel;
            set
            {
                slackGlobalSettingsViewModel = value;
                NotifyOfPropertyChange(() => SlackGlobalSettingsViewModel);
            }
        }

        private SlackToTeamsReviewViewModel slackToTeamsReviewViewModel;
        public SlackToTeamsReviewViewModel SlackToTeamsReviewViewModel
        {
            get => slackToTeamsReviewViewModel;
            set
            {
                slackToTeamsReviewViewModel = value;
                NotifyOfPropertyChange(() => SlackToTeamsReviewViewModel);
            }
        }

        private SlackTeamsConfigurationViewModel slackTeamsConfigurationViewModel;
        public SlackTeamsConfigurationViewModel SlackTeamsConfigurationViewModel
        {
            get => slackTeamsConfigurationViewModel;
            set
            {
                slackTeamsConfigurationViewModel = value;
                NotifyOfPropertyChange(() => SlackTeamsConfigurationViewModel);
            }
        }

        /// <summary>
        /// Slack options shared by the whole schedule, read from the first scheduled item's
        /// AditionalInfo and later written back to every item.
        /// </summary>
        SPMigrator.Teams.Helper.SlackMigrationInfo _slackMigrationInfo;
        /// <summary>
        /// One saved team selection per scheduled item, used to preload the Teams configuration
        /// step.
        /// </summary>
        List<Cyrenex.SPMigrator.SKModels.Teams.TeamConfiguredResource> _teamConfiguredResources;
        /// <summary>
        /// Order matters: the wizard steps must exist before DeserializeObjects and navigation, and
        /// DeserializeObjects must fill the Slack info before the first screen reads it.
        /// NavigateToScreen is async void, so the constructor returns before the first screen
        /// finishes loading.
        /// </summary>
        public SlackToTeamsSettingsViewModel(Services.ScheduledMigration.ScheduleMasterItem scheduleMasterItem, System.Collections.Generic.List<Services.ScheduledMigration.ScheduledItem> scheduledItems, Guid parentId) : base(scheduledItems, parentId)
        {
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), SKModels.MigrationModule.SlackToMSTeams, ViewModelId, MigrationConfig, true);
            DeserializeObjects();
            NavigateToScreen(SlackToTeamsScreen.SlackConfiguration);
        }

        private void DeserializeObjects()
        {
            // Each scheduled item holds one team as JSON in SelectedSourceItems, so a schedule of
            // three items yields three configured resources in item order.
            _teamConfiguredResources = new List<SKModels.Teams.TeamConfiguredResource>(ScheduledItems.Select(s => JsonConvert.DeserializeObject<SKModels.Teams.TeamConfiguredResource>(s.SelectedSourceItems)));
            // With no scheduled items, the mappings and Slack info are not loaded and
            // _slackMigrationInfo stays null.
            if (_teamConfiguredResources.Count > 0)
            {

                // A null or "null" PeopleInfo deserializes to null, so it falls back to an empty
                // list so later code can read the mappings without a null check.
                MigrationConfig.PeopleOrGroupMappings = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SKModels.SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo) ?? new List<SKModels.SKPeopleOrGroupInfo>();
                // Only the first item is read because UpdateScheduleItems writes the same
                // serialized Slack info into every item.
                _slackMigrationInfo = JsonConvert.DeserializeObject<SPMigrator.Teams.Helper.SlackMigrationInfo>(ScheduledItems.FirstOrDefault().AditionalInfo);
            }
        }

        /// <summary>
        /// Hides all four step panels so that only the one NavigateToScreen makes visible is on
        /// screen.
        /// </summary>
        private void CollapseAllControls()
        {
            SlackConfigurationViewModelVisibility = SlackToTeamsReviewViewModelVisibility = GlobalSettingsViewModelVisibility = MappingsViewModelVisibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Used when a NavigationMessage gives a wizard step number, not an enum value. Example:
        /// step 2 finds TeamScreenName "Mappings" and parses it to SlackToTeamsScreen.Mappings. If
        /// the name does not parse, TryParse leaves the enum's default value.
        /// </summary>
        private SlackToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            System.Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out SlackToTeamsScreen screen);
            return screen;
        }

        /// <summary>
        /// StepNumber is 1-based and matches each step's position in the list plus one;
        /// ActivateScreen relies on this when it indexes the list with StepNumber - 2.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            // This is set as a side effect before the first navigation, so ActivateScreen compares
            // its first target against (SlackToTeamsScreen)3.
            CurrentScreenNumber = 3;
            return new List<WizardStep>()
            {
                new WizardStep()
                {
                    Title = "Teams Configurations",
                    Description = "Plan how to migrate Workspace and Channel(s)",
                    StepNumber=1,
                    TeamScreenName = SlackToTeamsScreen.SlackConfiguration.ToString()
                },
                new WizardStep()
                {
                    Title = "Mappings",
                    Description = "Plan your mappings",
                    StepNumber=2,
                    TeamScreenName = SlackToTeamsScreen.Mappings.ToString()
                },
            new WizardStep()
            {
                Title = "Global Settings",
                Description = "Plan your global settings",
                StepNumber=3,
                TeamScreenName = SlackToTeamsScreen.GlobalSettings.ToString()
            },
            new WizardStep()
            {
                Title = "Review",
                Description = "Review and start your migration",
                StepNumber=4,
                TeamScreenName = SlackToTeamsScreen.ReviewScreen.ToString(),IsLastRecord=true
            },
            };
        }

        /// <summary>
        /// Called without await from the constructor, the navigation methods and the message
        /// handler. Any exception is logged instead of propagating. The finally block still records
        /// the target screen and clears the busy flag.
        /// </summary>
        private async void NavigateToScreen(SlackToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                // Wizard step markers are updated before the step's content loads, so the step
                // indicator changes even if the loading below fails.
                ActivateScreen(screenName);
                SlackTeamsConfigurationViewModel?.ClearSearchText();
                switch (screenName)
                {
                    // The configuration view model is created once and reused. On every visit it
                    // fetches the destination teams again and reapplies the saved selections.
                    case SlackToTeamsScreen.SlackConfiguration:
                        {
                            if (SlackTeamsConfigurationViewModel == null)
                            {
                                SlackTeamsConfigurationViewModel = new SlackTeamsConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackToTeamsScreen.Mappings, true);
                            }
                            SlackTeamsConfigurationViewModel.PreviousBtnVisibility = System.Windows.Visibility.Collapsed;
                            await SlackTeamsConfigurationViewModel.FetchDestinationTeamsAsync();
                            // The workspace-as-team choice comes from the saved Slack info, so
                            // _slackMigrationInfo must already be loaded here.
                            SlackTeamsConfigurationViewModel.MigrateWorkSpaceAsTeam = _slackMigrationInfo.IsWorkSpaceAsTeam;
                            // Initialization with the saved team selections runs on a thread-pool
                            // thread, so the UI thread stays responsive while it runs.
                            await System.Threading.Tasks.Task.Run(() => this.SlackTeamsConfigurationViewModel.Initailize(_teamConfiguredResources));
                            SlackTeamsConfigurationViewModel?.ClearSearchText();
                            SlackConfigurationViewModelVisibility = Visibility.Visible;
                            break;
                        }

                    case SlackToTeamsScreen.Mappings:
                        {
                            // Saved mappings are filled before the content loads. The mapping
                            // dialog's resulting list then replaces the one deserialized from
                            // PeopleInfo, and the save step reads it from there.
                            if (MappingsViewModel == null)
                            {
                                MappingsViewModel = new MappingsViewModel(ViewModelId,
                                                             EventAggregator, SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                                             SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                                             MigrationBaseFactory, 0, (int)SlackToTeamsScreen.GlobalSettings, false, _slackMigrationInfo.SlackConnection, false)
                                { PermissionMsVisibility = Visibility.Collapsed, HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any." };

                                await MappingsViewModel.FillSavedMappings();
                                await MappingsViewModel.LoadContent();
                                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                            }
                            // Runs on every visit: empty search strings clear both user filters,
                            // and the unresolved user or group state is reset.
                            MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                            MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                            MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                            MappingsViewModelVisibility = System.Windows.Visibility.Visible;
                            break;
                        }

                    case SlackToTeamsScreen.GlobalSettings:
                        {

                            if (SlackGlobalSettingsViewModel == null)
                            {
                                // Built once from the saved Slack info, so later visits keep the
                                // user's edits. The incremental mode is derived from NoOfDays:
                                // NoOfDays 7 selects NoOfDays mode, and 0 or less selects
                                // ActualStartDate.
                                SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackToTeamsScreen.ReviewScreen, HasAzureConection)
                                {
                                    IsFromSettings = true,
                                    ImportCopyOptionsMessage = _slackMigrationInfo.ImportOptions,
                                    ContentMigrationTemplateMessage = this._slackMigrationInfo.MigrationTemplate,
                                    CanShowMigratedFromMsg = _slackMigrationInfo.CanShowMigratedFromMsg,
                                    IsIncrementalLoadEnabled = _slackMigrationInfo.IsIncrementalLoadEnabled,
                                    MigrationStartDate = _slackMigrationInfo.MigrationStartDate,
                                    NoOfDays = _slackMigrationInfo.NoOfDays,
                                    IncrementalCreatedDateEnum = (_slackMigrationInfo.NoOfDays > 0) ? SKModels.IncrementalCreatedDate.NoOfDays : SKModels.IncrementalCreatedDate.ActualStartDate
                                };
                                // Fills the text input only in day-count mode; with NoOfDays 7 the
                                // box shows "7".
                                if (SlackGlobalSettingsViewModel.IncrementalCreatedDateEnum == SPMigrator.SKModels.IncrementalCreatedDate.NoOfDays)
                                {
                                    SlackGlobalSettingsViewModel.NoOfDaysInput = _slackMigrationInfo.NoOfDays.ToString();
                                }
                            }
                            GlobalSettingsViewModelVisibility = Visibility.Visible;

                            break;
                        }

                    case SlackToTeamsScreen.ReviewScreen:
                        {
                            // The review model is rebuilt on every visit so it reflects the latest
                            // team resources and global settings. It reads
                            // SlackTeamsConfigurationViewModel directly, so the configuration step
                            // must have run first.
                            SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, (int)SlackToTeamsScreen.StartMigration, SlackGlobalSettingsViewModel, false)
                            {
                                Teams = SlackTeamsConfigurationViewModel.SlackResources,
                            };
                            SlackToTeamsReviewViewModel.PrepareGeneralSettings();

                            SlackToTeamsReviewViewModel.IsFromSettings = true;
                            SlackToTeamsReviewViewModelVisibility = System.Windows.Visibility.Visible;
                            break;
                        }
                    // StartMigration is not a wizard step: reaching it by going forward from the
                    // review saves the schedule and sets no panel visible.
                    case SlackToTeamsScreen.StartMigration:
                        {
                            await UpdateScheduleItems();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Navigation failures, including those from the save, are only logged, and the
                // previous panels stay collapsed.
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // This runs even after a failure, so the next Next or Previous press counts from
                // the target screen, not from the last screen that loaded.
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads MappingsViewModel, SlackGlobalSettingsViewModel and
        /// SlackTeamsConfigurationViewModel, so all three steps must have been visited. An
        /// exception is logged and the close message below is not published, so the dialog stays
        /// open.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateScheduleItems()
        {
            try
            {
                // Copies the edited global settings and workspace choice back into the shared
                // Slack info and migration config before they are serialized into the items.
                MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
                this._slackMigrationInfo.MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage;
                // A null mapping list is stored as an empty list.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKModels.SKPeopleOrGroupInfo>();
                this._slackMigrationInfo.ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage;
                this._slackMigrationInfo.IsWorkSpaceAsTeam = SlackTeamsConfigurationViewModel.MigrateWorkSpaceAsTeam;
                _slackMigrationInfo.CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg;
                _slackMigrationInfo.IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled;
                _slackMigrationInfo.MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate;
                _slackMigrationInfo.NoOfDays = SlackGlobalSettingsViewModel.NoOfDays;

                foreach (Services.ScheduledMigration.ScheduledItem item in ScheduledItems)
                {
                    // Matches the item to an edited team by comparing the Id in the item's saved
                    // JSON with Team.Id. Items whose team is no longer among the resources keep
                    // their old selection and ModifiedOn.
                    TeamResourceViewModel team = SlackTeamsConfigurationViewModel.SlackResources.FirstOrDefault(t => t.Team.Id == JsonConvert.DeserializeObject<SKModels.Teams.TeamConfiguredResource>(item.SelectedSourceItems).Id);
                    if (team != null)
                    {
                        item.SelectedSourceItems = JsonConvert.SerializeObject(PrepareAndGetTeamConfiguredResource(team));
                        item.ModifiedOn = DateTime.Now;
                    }
                    // The Slack info and migration config are written to every item, matched or
                    // not, and each item gets the same JSON.
                    item.AditionalInfo = JsonConvert.SerializeObject(_slackMigrationInfo);
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                }

                // The history manager is resolved from the Caliburn.Micro IoC container, not
                // injected.
                var migrationHistory = Caliburn.Micro.IoC.Get<Services.MigrationHistory.IMigrationHistoryManager>();
                await migrationHistory.UpdateScheduleItemsAsync(ScheduledItems);
                // The close request is published only after the items are saved successfully. Its
                // flag is false, while Close publishes the same message with true.
                EventAggregator.PublishOnUIThread(new Messages.CloseAddDialogMessage(ParentId, GetType(), false));
            }
            catch (Exception ex)
            {

                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Converts the edited team view model back into the JSON shape stored in
        /// SelectedSourceItems. If the team has no Channels, Channels stays null and is not an
        /// empty list.
        /// </summary>
        private SKModels.Teams.TeamConfiguredResource PrepareAndGetTeamConfiguredResource(TeamResourceViewModel team)
        {
            var tcr = new SKModels.Teams.TeamConfiguredResource()
            {
                TeamName = team.Team.DisplayName,
                Id = team.Team.Id,
                Description = team.Description,
                DestinationName = team.DestName,
                KindOfTeam = team.KindOfTeam,
                TeamGroupAliasName = team.GroupAlias,
                CanMigrate = team.CanMigrate,
                TeamTemplate = team.Team.TeamTemplate,
                Channels = team.Channels?.Select(s => new SKModels.Teams.ChannelConfiguredResource()
                {
                    id = s.Resource.Id,
                    ChannelName = s.Resource.DisplayName,
                    Description = s.Description,
                    CanMergeNestedFolder = s.CanMergeNestedFolder,
                    CanMigrateConversations = s.CanMigrateConversations,
                    ConversationsMigrateAs = s.ConversationsMigrateAs,
                    CanMigrateFiles = s.CanMigrateFiles,
                    DestinationName = s.DestName,
                    KindOfChannel = s.KindOfChannel,
                    CanMigrate = s.CanMigrate
                })?.ToList()

            };

            return tcr;
        }

        /// <summary>
        /// Closes the dialog without saving. ParentId and this type identify which dialog should
        /// close.
        /// </summary>
        public void Close() => EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), true));

        /// <summary>
        /// Finds the step by comparing TeamScreenName with the enum's name. If no step has that
        /// name, FirstOrDefault returns null and reading StepNumber throws.
        /// </summary>
        private int GetSetpNumberByScreenName(SlackToTeamsScreen teamsToTeamsScreen)
        {
            return WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == teamsToTeamsScreen.ToString()).StepNumber;
        }

        /// <summary>
        /// Updates the wizard step indicators for the target screen. StartMigration has no step, so
        /// it is skipped.
        /// </summary>
        private void ActivateScreen(SlackToTeamsScreen screenName)
        {
            if (screenName != SlackToTeamsScreen.StartMigration)
            {
                // Going back: only the target step becomes active, and the completed and enabled
                // flags from earlier steps are left unchanged.
                if (GetSetpNumberByScreenName((SlackToTeamsScreen)CurrentScreenNumber) > WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == screenName.ToString()).StepNumber)
                {
                    foreach (var step in WizardInfoViewModel.WizardSteps)
                    {
                        step.IsActive = step.StepNumber == GetSetpNumberByScreenName(screenName);
                        if (step.IsActive && step.StepNumber > 1)
                        {
                            // StepNumber - 2 is the list index of the step before the target.
                            // Example: going to step 3 turns the line of the step at index 1,
                            // Mappings, white.
                            WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                    }
                }
                else
                {
                    foreach (var step in WizardInfoViewModel.WizardSteps)
                    {
                        // Going forward or staying: a step that is already enabled is never
                        // disabled, and a disabled step is enabled only if it is the target.
                        if (!step.IsEnabled)
                        {
                            step.IsEnabled = step.StepNumber == GetSetpNumberByScreenName(screenName);
                        }
                        step.IsActive = step.StepNumber == GetSetpNumberByScreenName(screenName);
                        if (step.IsActive && step.StepNumber > 1)
                        {
                            // The step before the target is marked completed. Example: reaching
                            // Review, step 4, completes Global Settings at index 2.
                            var stp = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                            stp.LineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                            stp.IsCompleted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves by one enum value from the current screen, so the screen order follows the integer
        /// values of SlackToTeamsScreen. Going forward from the review reaches StartMigration and
        /// saves the schedule.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((SlackToTeamsScreen)(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }

        /// <summary>
        /// Only messages carrying this dialog's ViewModelId are handled, so other wizards open at
        /// the same time do not move this one.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                // When IsScreenNumberZigzag is set, ScreenNumber is a wizard step number and is
                // mapped through the steps. Otherwise it is cast directly to the enum.
                NavigateToScreen(message.IsScreenNumberZigzag ? GetScreenNameByStepNumber(message.ScreenNumber) : (SlackToTeamsScreen)message.ScreenNumber);
            }
        }

        /// <summary>
        /// Takes the busy state from child view models that publish with this ViewModelId, such as
        /// during long loads.
        /// </summary>
        public void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
            }

        }
    }
}
