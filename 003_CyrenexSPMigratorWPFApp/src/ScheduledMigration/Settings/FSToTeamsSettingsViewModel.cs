/*
 * Lets the user edit the saved settings of one or more scheduled file-system-to-Teams jobs through
 * a three-step wizard of mappings, global settings and review. All settings are kept inside each
 * job's serialized MigrationConfig. The constructor builds the steps, takes the plan's people
 * mappings when there are several jobs, and opens the mappings step. NavigateToScreen handles
 * every move: it builds each step's model from MigrationConfig on the first visit and sets
 * CurrentScreenNumber, from which Next, Previous and NavigationMessage moves are counted. Reaching
 * StartMigration writes the turbo flag, template and mappings back into MigrationConfig, copies
 * that config into every job, then saves and closes.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Navigation and busy messages are handled only when their ViewModelId matches this
    /// instance's.
    /// </summary>
    public class FSToTeamsSettingsViewModel : SettingsBaseScreen,
        IHandle<NavigationMessage>, IHandle<BusyMessage>
    {
        private FileSystemToTeamsReviewViewModel fileSystemToTeamsReviewViewModel;
        /// <summary>
        /// Replaced on every visit to the review step. The setter raises change notification so the
        /// view binds to the new instance.
        /// </summary>
        public FileSystemToTeamsReviewViewModel FileSystemToTeamsReviewViewModel
        {
            get { return fileSystemToTeamsReviewViewModel; }
            set { fileSystemToTeamsReviewViewModel = value; NotifyOfPropertyChange(() => FileSystemToTeamsReviewViewModel); }
        }

        FileSystemGlobalSettingsViewModel globalSettingsViewModel;
        /// <summary>
        /// Stays null until the global settings step is first shown, and is then reused by later
        /// visits and by the save.
        /// </summary>
        public FileSystemGlobalSettingsViewModel GlobalSettingsViewModel
        {
            get { return globalSettingsViewModel; }
            set { globalSettingsViewModel = value; NotifyOfPropertyChange(() => GlobalSettingsViewModel); }
        }

        readonly ScheduleMasterItem _scheduleMasterItem;
        /// <summary>
        /// Needs a non-null scheduleMasterItem only when there are several jobs, since
        /// DeserializeObjects reads PeopleInfo only in that case. The steps are built before the
        /// first navigation marks them.
        /// </summary>
        public FSToTeamsSettingsViewModel(ScheduleMasterItem scheduleMasterItem, List<ScheduledItem> scheduledItems, Guid parentId) : 
            base(scheduledItems,parentId)
        {
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.TeamsFS, ViewModelId, MigrationConfig, true);
            DeserializeObjects();
           
            // Not awaited, because NavigateToScreen is async void. The mappings may still be
            // loading after the constructor returns, with IsBusy set.
            NavigateToScreen(FileSystemContentToTeamsScreen.Mappings);
        }

        private List<WizardStep> GetWizardSteps()
        {
            // ActivateScreen compares the first target screen against this value to pick its
            // backward or forward branch.
            CurrentScreenNumber = 4;
            // ActivateScreen matches steps to screens by casting StepNumber to the enum, and
            // GetScreenNameByStepNumber parses TeamScreenName, so each StepNumber must equal its
            // screen's enum value.
            return new List<WizardStep>
            {
                new WizardStep {Title = "Mappings", Description = "User/permission level mappings", StepNumber = 2, TeamScreenName=
                FileSystemContentToTeamsScreen.Mappings.ToString()},
                new WizardStep {Title = "Global Settings", Description = "Generic settings", StepNumber = 3, TeamScreenName =   FileSystemContentToTeamsScreen.GlobalSettings.ToString()},
                new WizardStep { Title="Review Screen", StepNumber = 4, TeamScreenName = FileSystemContentToTeamsScreen.ReviewScreen.ToString(), IsLastRecord = true}
            };
        }
        /// <summary>
        /// The saved settings come back from the jobs' own config (MigrationConfig: its template and
        /// people mappings); several jobs of a plan share the plan's people mappings.
        /// </summary>
        private void DeserializeObjects()
        {
            // A single job keeps whatever mappings MigrationConfig already holds, and an empty
            // PeopleInfo also leaves them unchanged. Nothing else is read here, because the
            // template and turbo flag are taken from MigrationConfig when the global settings step
            // is built.
            if (ScheduledItems.Count > 1 && !string.IsNullOrEmpty(_scheduleMasterItem.PeopleInfo))
                MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
        }

        /// <summary>
        /// Run before each navigation, so that only the target step's panel is shown afterwards.
        /// </summary>
        private void CollapseAllControls()
        {
            ReviewScreenVisibility =
            GobalSettingsViewModelVisibility = MappingsViewModelVisibility =  Visibility.Collapsed;
        }
        /// <summary>
        /// Being async void, this method's errors cannot reach callers, so every exception is
        /// caught and logged here.
        /// </summary>
        private async void NavigateToScreen(FileSystemContentToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                // Runs before the switch, so it still compares against the previous screen's
                // number.
                ActivateScreen(screenName);
                switch (screenName)
                {
                    case FileSystemContentToTeamsScreen.Mappings:
                        // Created and loaded once. Returning to the step keeps the user's earlier
                        // mapping edits.
                        if (MappingsViewModel is null)
                        {
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null,
                                    MigrationBaseFactory), SPContentFactory(
                                    MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl,
                                    MigrationBaseFactory), MigrationBaseFactory, 0, (int)FileSystemContentToTeamsScreen.GlobalSettings, true, null, true)
                            {HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."};

                            // The job's mappings (MigrationConfig) are filled before content loads.
                            MappingsViewModel.FillMappingsFromSettings();
                            await MappingsViewModel.LoadContent();
                        }
                        // These calls repeat on every visit, not only when the model is first
                        // created.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;

                    case FileSystemContentToTeamsScreen.GlobalSettings:
                        if (GlobalSettingsViewModel == null)
                        {
                            // Built once. SilentModeActionBehaviour and ListCopyOption come from
                            // MigrationConfig.Template, or from new defaults when the config has
                            // no template.
                            GlobalSettingsViewModel = new FileSystemGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 7, HasAzureConection)
                            {
                                IsFromSettings = true,
                                SilentModeActionBehaviour = MigrationConfig.Template?.SilentModeActionBehaviour ?? new SilentModeActionBehaviour(),
                                ListCopyOption = MigrationConfig.Template?.ListCopyOption ?? new ListCopyOption()
                            };
                            // The turbo flag is stored on MigrationConfig, not in the template, so
                            // it is copied in after construction. If
                            // ContentMigrationTemplateMessage is null, the error goes to the catch
                            // below.
                            GlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled = MigrationConfig.IsTurbo;
                        }
                        GobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.ReviewScreen:
                        // A new review model is built on every visit from the current global
                        // settings model.
                        FileSystemToTeamsReviewViewModel = new FileSystemToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 8, GlobalSettingsViewModel);

                        ReviewScreenVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.StartMigration:
                        // Saves and closes. This screen has no panel of its own.
                        await UpdateScheduleItems();
                        break;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger.LogException(ex,"");
            }
            finally
            {
                // Runs even after a failure, so the failed screen becomes the one that Next and
                // Previous count from.
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Each step is active only if its StepNumber, cast to the enum, equals the target. Going
        /// back only moves the active mark and line colour. Going forward, or staying, also enables
        /// the target step, and an enabled step stays enabled.
        /// </summary>
        public void ActivateScreen(FileSystemContentToTeamsScreen screenName)
        {
            if (CurrentScreenNumber > (int)screenName)
            {
                foreach (WizardStep step in WizardInfoViewModel.WizardSteps)
                {
                    step.IsActive = (GetFSToTeamsScreen(step.StepNumber) == screenName);
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                    }
                }
            }
            else
            {
                foreach (WizardStep step in WizardInfoViewModel.WizardSteps)
                {
                    if (!step.IsEnabled)
                    {
                        step.IsEnabled = (GetFSToTeamsScreen(step.StepNumber) == screenName);
                    }
                    step.IsActive = (GetFSToTeamsScreen(step.StepNumber) == screenName);
                    if (step.IsActive && step.StepNumber > 1)
                    {
                        WizardStep preStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                        preStep.LineBrush = new SolidColorBrush(Colors.White);
                        preStep.IsCompleted = true;
                    }
                }
            }
        }
        private FileSystemContentToTeamsScreen GetFSToTeamsScreen(int value)
        {
            return (FileSystemContentToTeamsScreen)value;
        }
        /// <summary>
        /// Every job takes the settings of the global settings step (item-exists behaviour, list
        /// options, turbo) and the mappings step's people mappings in its config; the jobs are saved
        /// and the screen closes. On failure the error is logged and the screen stays open.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                // If either step model was never built, the null access here or below lands in the
                // catch, and no job is saved.
                MigrationConfig.IsTurbo = GlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
                // The template is rebuilt from the global settings step's current values,
                // replacing whatever was loaded.
                MigrationConfig.Template = new SKMigrationTemplate(GlobalSettingsViewModel.SilentModeActionBehaviour, GlobalSettingsViewModel.ListCopyOption);
                // A null mappings list becomes an empty list before the config is serialized.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                foreach (var item in ScheduledItems)
                {
                    // Every job receives the same serialized config. Apart from ModifiedOn, the
                    // jobs' other fields are left as they were.
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                    item.ModifiedOn = DateTime.Now;
                }
                await IoC.Get<IMigrationHistoryManager>().UpdateScheduleItemsAsync(ScheduledItems);
                // The close message is sent only after the save completes. An exception skips it
                // and leaves the dialog open.
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType()));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>Closes without saving.</summary>
        public void Close()
        {
            // Same message as the one sent after a successful save, with ParentId and this type,
            // but with isClose set.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), isClose: true));
        }
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            // Counts from CurrentScreenNumber. For example, from 3, Next requests screen 4 and
            // Previous requests screen 2.
            NavigateToScreen((FileSystemContentToTeamsScreen)(isPrevious ? (CurrentScreenNumber - 1) : (CurrentScreenNumber + 1)));
        }
        private FileSystemContentToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            // Parses the matching step's TeamScreenName into the enum. A name that fails to parse
            // leaves the enum's default value, because the TryParse result is not checked.
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out FileSystemContentToTeamsScreen screeName);
            return screeName;
        }
        public void Handle(NavigationMessage message)
        {
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                // When IsScreenNumberZigzag is set, ScreenNumber is a step number translated
                // through the step list. Otherwise it is used directly as the screen's enum value.
                NavigateToScreen((FileSystemContentToTeamsScreen)(message.IsScreenNumberZigzag ? (int)GetScreenNameByStepNumber(message.ScreenNumber) : message.ScreenNumber));
            }
        }

        public void Handle(BusyMessage message)
        {
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                // Lets any sender using this wizard's ViewModelId toggle its busy state.
                IsBusy = message.IsBusy;
            }
        }
    }
}
