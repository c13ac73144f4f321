/*
 * Loads the saved settings of a scheduled SharePoint-to-Teams migration into a four-step wizard so
 * they can be edited and saved back. The constructor deserializes the scheduled items' JSON into
 * team library items, a shared additional-info object and, in some cases, the master template and
 * people mappings, then opens the list/library step. Navigation arrives through
 * NavigateToNextScreen or NavigationMessage events filtered by ViewModelId. Each route collapses
 * every panel, updates the wizard step flags and lazily builds the child view model for the target
 * screen. Reaching StartMigration writes the edited options back into each ScheduledItem's JSON,
 * persists them and asks the parent dialog to close.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    public class SPToTeamsSettingsViewModel : SettingsBaseScreen, IHandle<NavigationMessage>, IHandle<BusyMessage>
    {
        private string _teamId;
        /// <summary>
        /// Each panel has its own visibility flag, all collapsed at first; CollapseAllControls
        /// resets them so only the panel chosen by NavigateToScreen is shown.
        /// </summary>
        private Visibility usersConfigurationViewModelVisibility = Visibility.Collapsed;
        private Visibility lisLibraryConfigViewModelVisibility = Visibility.Collapsed;
        private Visibility reviewScreenViewModelVisibility = Visibility.Collapsed;
        private UsersConfigurationViewModel usersConfigurationViewModel;
        private ListLibraryConfigurationViewModel inventorySummaryViewModel;
        private SPToTeamsReviewViewModel reviewScreenViewModel;
        public UsersConfigurationViewModel UsersConfigurationViewModel
        {
            get
            {
                return usersConfigurationViewModel;
            }

            set
            {
                usersConfigurationViewModel = value;
                NotifyOfPropertyChange(() => UsersConfigurationViewModel);
            }
        }

        public Visibility UsersConfigurationViewModelVisibility
        {
            get
            {
                return usersConfigurationViewModelVisibility;
            }

            set
            {
                usersConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => UsersConfigurationViewModelVisibility);
            }
        }

        public Visibility ListLibraryConfigViewModelVisibility
        {
            get
            {
                return lisLibraryConfigViewModelVisibility;
            }

            set
            {
                lisLibraryConfigViewModelVisibility = value;
                NotifyOfPropertyChange(() => ListLibraryConfigViewModelVisibility);
            }
        }

        public ListLibraryConfigurationViewModel ListLibraryConfigurationViewModel
        {
            get
            {
                return inventorySummaryViewModel;
            }

            set
            {
                inventorySummaryViewModel = value;
                NotifyOfPropertyChange(() => ListLibraryConfigurationViewModel);
            }
        }

        public Visibility ReviewScreenViewModelVisibility
        {
            get
            {
                return reviewScreenViewModelVisibility;
            }

            set
            {
                reviewScreenViewModelVisibility = value;
                NotifyOfPropertyChange(() => ReviewScreenViewModelVisibility);
            }
        }

        public SPToTeamsReviewViewModel ReviewScreenViewModel
        {
            get
            {
                return reviewScreenViewModel;
            }

            set
            {
                reviewScreenViewModel = value;
                NotifyOfPropertyChange(() => ReviewScreenViewModel);
            }
        }


        /// <summary>
        /// Built by DeserializerObjects from the scheduled items and handed to the list/library
        /// configuration view model when it is first created.
        /// </summary>
        List<TeamLibraryItem> _teamLibraryItems;
        private ScheduleMasterItem _scheduleMasterItem;
        /// <summary>
        /// Taken from the last Library or SiteContent scheduled item read, since each such item
        /// overwrites it; it stays null if none exist, hence the null-conditional reads below.
        /// </summary>
        private SPToTeamAdditionalInfo spToTeamAdditionalInfo;

        /// <summary>
        /// Order matters here: GetWizardSteps runs while building WizardInfoViewModel and sets
        /// CurrentScreenNumber as a side effect, and the items must be deserialized before the
        /// first navigation hands them to the list/library screen.
        /// </summary>
        public SPToTeamsSettingsViewModel(ScheduleMasterItem scheduleMasterItem, List<ScheduledItem> scheduledItems, Guid parentId) : base(scheduledItems, parentId)
        {
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.SPToTeams, ViewModelId, MigrationConfig, true);
            _teamLibraryItems = new List<TeamLibraryItem>();
            DeserializerObjects();
            // NavigateToScreen is async void, so the constructor returns before any awaited
            // channel fetch has finished.
            NavigateToScreen(TeamScreen.ListLibrayConfiguration);
        }

        /// <summary>
        /// A Library item stores one serialized TeamLibraryItem, while a SiteContent item stores a
        /// whole config package whose additional list infos each become a TeamLibraryItem. Items of
        /// any other kind are skipped. Any exception is logged and swallowed, leaving whatever was
        /// collected before it.
        /// </summary>
        private void DeserializerObjects()
        {
            try
            {
                _teamLibraryItems = new List<TeamLibraryItem>();
                foreach (var item in ScheduledItems)
                {
                    if (item.SharePointObect == SharePointSiteObject.Library)
                    {
                        _teamLibraryItems.Add(JsonConvert.DeserializeObject<TeamLibraryItem>(item.SelectedSourceItems));
                        spToTeamAdditionalInfo = JsonConvert.DeserializeObject<SPToTeamAdditionalInfo>(item.AditionalInfo);
                    }
                    else if (item.SharePointObect == SharePointSiteObject.SiteContent)
                    {
                        MigrationConfigPackage parentconfig = JsonConvert.DeserializeObject<MigrationConfigPackage>(item.MigrationConfig);
                        _teamLibraryItems.AddRange(parentconfig.Template.ListCopyOption.AdditionalListInfos.Select(s => CreateTeamLibrary(s)).ToList());
                        spToTeamAdditionalInfo = JsonConvert.DeserializeObject<SPToTeamAdditionalInfo>(item.AditionalInfo);
                    }
                }
                // The master template and people mappings are loaded only when more than one
                // library item was collected; with zero or one item, MigrationConfig keeps the
                // template it already had.
                if (_teamLibraryItems.Count > 1)
                {
                    MigrationConfig.Template = JsonConvert.DeserializeObject<SKMigrationTemplate>(_scheduleMasterItem.TemplateInfo);
                    MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Inverse of CreateAdditionalListInfo: the same seven fields are mapped back, and the item
        /// is tagged as SiteContent so it is kept apart from the library entries.
        /// </summary>
        private TeamLibraryItem CreateTeamLibrary(AdditionalListInfo s)
        {
            return new TeamLibraryItem
            {
                SKListBase = new SKListBase
                {
                    Title = s.Title,
                    Url = s.Url,
                    Id = s.ListId,
                    SPSiteObject = SharePointSiteObject.SiteContent
                },
                FilesCount = s.FilesCounts,
                CustomName = s.RenameAs,
                SPListMigrateAs = s.SPListMigrateAs,
                IsListAttachmentsChecked = s.CanMigrateAttachment
            };
        }

        /// <summary>
        /// Step numbers are 1-based and match list positions, which ActivateScreen relies on when
        /// it indexes the previous step with StepNumber - 2. TeamScreenName holds the enum name as
        /// text for the lookups below.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            CurrentScreenNumber = 5;
            List<WizardStep> wizardSteps = new List<WizardStep>
            {
                new WizardStep { Title = "Library Configurations", Description = "Choose how to migrate list/libraries", StepNumber = 1,TeamScreenName = TeamScreen.ListLibrayConfiguration.ToString()},
                new WizardStep { Title = "Mappings", Description = "User/permission level mappings", StepNumber = 2,TeamScreenName = TeamScreen.Mappings.ToString()},
                new WizardStep { Title = "Global Settings", Description = "Generic settings", StepNumber = 3,TeamScreenName = TeamScreen.GlobalSettings.ToString()},
                new WizardStep { Title = "Review & Save Settings", Description = "Review the process & save settings", StepNumber = 4,TeamScreenName = TeamScreen.ReviewScreen.ToString(), IsLastRecord = true },
            };

            return wizardSteps;
        }

        /// <summary>
        /// Steps work on the TeamScreen integer values, not on wizard step numbers. Going back from
        /// screen value 7 subtracts two, skipping the enum value between them. Every other move
        /// changes the value by one.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            int screenNumber;
            CollapseAllControls();
            if (isPrevious)
            {
                screenNumber = CurrentScreenNumber == 7 ? CurrentScreenNumber - 2 : CurrentScreenNumber - 1;
            }
            else
            {
                screenNumber = CurrentScreenNumber + 1;
            }
            NavigateToScreen((TeamScreen)screenNumber);
        }

        /// <summary>
        /// Messages carrying another ViewModelId are ignored, so several wizards can share one
        /// event aggregator. With IsScreenNumberZigzag, ScreenNumber is a wizard step number (1 to
        /// 4) translated through the step list; otherwise it is cast directly as a TeamScreen
        /// value.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message is object && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                var screenName = message.IsScreenNumberZigzag ? GetScreenNameByStepNumber(message.ScreenNumber) : (TeamScreen)message.ScreenNumber;
                NavigateToScreen(screenName);
            }
        }
        private void CollapseAllControls()
        {
            UsersConfigurationViewModelVisibility = ListLibraryConfigViewModelVisibility = GobalSettingsViewModelVisibility = MappingsViewModelVisibility = ReviewScreenViewModelVisibility = Visibility.Collapsed;
        }

        public void Handle(BusyMessage message)
        {
            if (message is object && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
            }
        }

        /// <summary>
        /// The screen must match one of the four wizard steps: FirstOrDefault returns null for any
        /// other screen, and reading StepNumber then throws.
        /// </summary>
        private int GetSetpNumberByScreenName(TeamScreen teamsToTeamsScreen)
        {
            return WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == teamsToTeamsScreen.ToString()).StepNumber;
        }

        /// <summary>
        /// The step number must exist in the list. The TryParse result is ignored, so an unparsable
        /// name yields the default TeamScreen value.
        /// </summary>
        private TeamScreen GetScreenNameByStepNumber(int number)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out TeamScreen screenName);
            return screenName;
        }

        /// <summary>
        /// StartMigration has no wizard step and is skipped. When the current step is later than
        /// the target (moving back), only the active marker moves. Otherwise the target is also
        /// enabled, and the step before it is marked completed. Enabled flags are never cleared, so
        /// steps once reached stay clickable. Example: moving forward to Global Settings (step 3)
        /// marks WizardSteps[1], Mappings, as completed and whitens its line.
        /// </summary>
        private void ActivateScreen(TeamScreen screenName)
        {
            if (screenName != TeamScreen.StartMigration)
            {
                if (GetSetpNumberByScreenName((TeamScreen)CurrentScreenNumber) > WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == screenName.ToString()).StepNumber)
                {
                    foreach (var stepModel in WizardInfoViewModel.WizardSteps)
                    {
                        stepModel.IsActive = stepModel.StepNumber == GetSetpNumberByScreenName(screenName);
                        if (stepModel.IsActive && stepModel.StepNumber > 1)
                        {
                            WizardInfoViewModel.WizardSteps[stepModel.StepNumber - 2].LineBrush = new SolidColorBrush(System.Windows.Media.Colors.White);
                        }
                    }
                }
                else
                {
                    foreach (var stepModel in WizardInfoViewModel.WizardSteps)
                    {
                        if (!stepModel.IsEnabled)
                        {
                            stepModel.IsEnabled = stepModel.StepNumber == GetSetpNumberByScreenName(screenName);
                        }
                        stepModel.IsActive = stepModel.StepNumber == GetSetpNumberByScreenName(screenName);

                        if (stepModel.IsActive && stepModel.StepNumber > 1)
                        {
                            var beforeStep = WizardInfoViewModel.WizardSteps[stepModel.StepNumber - 2];
                            beforeStep.LineBrush = new SolidColorBrush(System.Windows.Media.Colors.White);
                            beforeStep.IsCompleted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IsBusy is raised for the whole switch and cleared in finally, even on failure.
        /// Exceptions, including those rethrown from UpdateScheduleItems, are logged here because
        /// an async void method cannot pass them to a caller. CurrentScreenNumber changes only
        /// after the switch succeeds, so a failed step keeps the previous screen as current.
        /// </summary>
        private async void NavigateToScreen(TeamScreen screenName)
        {
            try
            {
                IsBusy = true;
                ActivateScreen(screenName);
                switch (screenName)
                {
                    case TeamScreen.ListLibrayConfiguration:
                        // Created once and then reused, so edits survive moving between steps. For
                        // a new team, channels must be fetched before Initialize receives the
                        // library items.
                        if (ListLibraryConfigurationViewModel is null)
                        {
                            ListLibraryConfigurationViewModel = new ListLibraryConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, spToTeamAdditionalInfo?.IsNewTeam ?? false, 7) { IsFromSettings = true };
                            if (spToTeamAdditionalInfo?.IsNewTeam ?? false) await ListLibraryConfigurationViewModel.FetchTeamChannelsAsync(spToTeamAdditionalInfo?.TeamId);
                            ListLibraryConfigurationViewModel.Initialize(_teamLibraryItems);
                            // The general settings start from the list copy options of the
                            // template that DeserializerObjects may have replaced.
                            ListLibraryConfigurationViewModel.GeneralSettingsViewModel = new GeneralSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId)
                            {
                                ListCopyOptions = MigrationConfig.Template.ListCopyOption
                            };
                        }
                        ListLibraryConfigViewModelVisibility = Visibility.Visible;
                        break;
                    case TeamScreen.Mappings:
                        // Unlike the other panels, the mappings are refilled from settings and
                        // reloaded on every visit, not only on creation.
                        if (MappingsViewModel is null)
                        {
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator, SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, MigrationBaseFactory.MigrationConfig.SourceConnection?.SiteUrl, MigrationBaseFactory), SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory), MigrationBaseFactory, 0, 8, true);
                        }
                        MappingsViewModel.FillMappingsFromSettings();
                        await MappingsViewModel.LoadContent();
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case TeamScreen.GlobalSettings:
                        if (GobalSettingsViewModel is null)
                        {
                            GobalSettingsViewModel = new GlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 9, HasAzureConection) { IsFromSettings = true, IsTurboEnabled = MigrationConfig.Template.ListCopyOption.IsTurboEnabled };
                        }
                        GobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    // The review model is rebuilt on every visit, so it reflects the current state
                    // of the list/library and global settings models. Its library and list
                    // messages are copied into new lists.
                    case TeamScreen.ReviewScreen:
                        ReviewScreenViewModel = new SPToTeamsReviewViewModel(EventAggregator, ViewModelId, 10, GobalSettingsViewModel, ListLibraryConfigurationViewModel.GeneralSettingsViewModel, spToTeamAdditionalInfo?.IsNewTeam ?? false, ListLibraryConfigurationViewModel);
                        ReviewScreenViewModel.IsFromSettings = true;
                        ReviewScreenViewModel.ChannelName = spToTeamAdditionalInfo?.ChannelName;
                        ReviewScreenViewModel.LibraryAcionMsgs = new List<TeamLibraryItem>(ListLibraryConfigurationViewModel.LibraryItems);
                        ReviewScreenViewModel.ListAcionMsgs = new List<TeamLibraryItem>(ListLibraryConfigurationViewModel.ListItems);
                        ReviewScreenViewModel.ReviewHeader = spToTeamAdditionalInfo?.ReviewHeader;
                        ReviewScreenViewModel.PrepareGeneralSettings();
                        ReviewScreenViewModelVisibility = Visibility.Visible;
                        break;
                    case TeamScreen.StartMigration:
                        await UpdateScheduleItems();
                        break;
                    default:
                        break;
                }
                CurrentScreenNumber = (int)screenName;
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
        /// For a Library item, the stored item is matched by list Id against the edited library
        /// items; if no match is found, the item is left unchanged. Every other item gets its list
        /// infos rebuilt from all list items. Its SelectedSourceItems becomes a JSON array holding
        /// only the Ids of lists migrated as SiteContent or MergeToList.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                MigrationConfig.IsTurbo = GobalSettingsViewModel.ListCopyOption.IsTurboEnabled;
                foreach (var item in ScheduledItems)
                {
                    if (item.SharePointObect == SharePointSiteObject.Library)
                    {
                        var libraryItem = ListLibraryConfigurationViewModel.LibraryItems.FirstOrDefault(t => t.SKListBase.Id == JsonConvert.DeserializeObject<TeamLibraryItem>(item.SelectedSourceItems).SKListBase.Id);
                        if (libraryItem is object)
                        {
                            item.SelectedSourceItems = JsonConvert.SerializeObject(libraryItem);
                            item.ModifiedOn = DateTime.Now;
                        }
                    }
                    else
                    {
                        var items = ListLibraryConfigurationViewModel.ListItems;
                        MigrationConfig.Template.ListCopyOption.AdditionalListInfos = new List<AdditionalListInfo>(items.Select(CreateAdditionalListInfo).ToList());
                        var selectedListIds = JsonConvert.DeserializeObject<List<Guid>>(item.SelectedSourceItems);
                        item.SelectedSourceItems = JsonConvert.SerializeObject(items.Where(s => s.SPListMigrateAs == SPListMigrateAs.SiteContent || s.SPListMigrateAs == SPListMigrateAs.MergeToList).Select(s => s.SKListBase.Id));
                    }

                    // The template is rebuilt inside the loop, and MigrationConfig is serialized
                    // into each item after that, so each item stores the configuration as it
                    // stands at that point.
                    MigrationConfig.Template = new SKMigrationTemplate(GobalSettingsViewModel.SilentModeActionBehaviour, ListLibraryConfigurationViewModel.GeneralSettingsViewModel.ListCopyOptions);
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                }
                // Saving happens only after every item is rewritten. The close message is
                // published only when the save did not throw.
                IMigrationHistoryManager migrationHistory = IoC.Get<IMigrationHistoryManager>();
                await migrationHistory.UpdateScheduleItemsAsync(ScheduledItems);
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType()));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                // Rethrown so that NavigateToScreen skips updating CurrentScreenNumber.
                throw;
            }
        }

        /// <summary>
        /// Mirrors CreateTeamLibrary, so list settings loaded from a package and saved back keep
        /// the same Id, title, URL, rename, file count, attachment flag and migrate-as choice.
        /// </summary>
        public AdditionalListInfo CreateAdditionalListInfo(TeamLibraryItem teamLibraryItem)
        {
            return new AdditionalListInfo
            {
                ListId = teamLibraryItem.SKListBase.Id,
                CanMigrateAttachment = teamLibraryItem.IsListAttachmentsChecked,
                RenameAs = teamLibraryItem.CustomName,
                Title = teamLibraryItem.SKListBase.Title,
                FilesCounts = teamLibraryItem.FilesCount,
                Url = teamLibraryItem.SKListBase.Url,
                SPListMigrateAs = teamLibraryItem.SPListMigrateAs,
            };
        }

        public void Close()
        {
            // Closes the dialog without saving; isClose tells the parent this is a cancel rather
            // than the post-save close sent by UpdateScheduleItems.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), isClose: true));
        }
    }
}
