/*
 * Lets the user reopen and edit the saved settings of one or more scheduled file-system-to-Teams
 * jobs through a three-step wizard of mappings, global settings and review. The constructor builds
 * the wizard steps and reads the saved settings back from the first job, plus the plan's people
 * mappings when there are several jobs. It then shows the mappings step. Every move goes through
 * NavigateToScreen, called from NavigateToNextScreen or from a NavigationMessage carrying this
 * ViewModelId. NavigateToScreen updates the step bar, builds the step's model on its first visit
 * and records the screen in CurrentScreenNumber, from which the next move is counted. Reaching
 * StartMigration writes the edited settings into every job, saves the jobs and asks the parent to
 * close the dialog.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams;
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
    /// <summary>
    /// Both handlers ignore messages whose ViewModelId differs from this instance's.
    /// </summary>
    public class FSContentToTeamsSettingsViewModel : SettingsBaseScreen,
        IHandle<NavigationMessage>, IHandle<BusyMessage>
    {
        private FileSystemToTeamsReviewViewModel fileSystemToTeamsReviewViewModel;
        /// <summary>
        /// A new instance is assigned on every visit to the review step, and the setter raises
        /// change notification so the bound view picks up that instance.
        /// </summary>
        public FileSystemToTeamsReviewViewModel FileSystemToTeamsReviewViewModel
        {
            get { return fileSystemToTeamsReviewViewModel; }
            set { fileSystemToTeamsReviewViewModel = value; NotifyOfPropertyChange(() => FileSystemToTeamsReviewViewModel); }
        }

        FileSystemGlobalSettingsViewModel globalSettingsViewModel;
        /// <summary>
        /// Stays null until the global settings step is first shown. After that the same instance
        /// is kept for later visits and is read by the save.
        /// </summary>
        public FileSystemGlobalSettingsViewModel GlobalSettingsViewModel
        {
            get { return globalSettingsViewModel; }
            set { globalSettingsViewModel = value; NotifyOfPropertyChange(() => GlobalSettingsViewModel); }
        }

        /// <summary>
        /// Source of the plan-level PeopleInfo that DeserializeObjects reads when the plan has
        /// several jobs.
        /// </summary>
        readonly ScheduleMasterItem _scheduleMasterItem;
        /// <summary>
        /// ScheduledItems must hold at least one job, because DeserializeObjects reads index 0. The
        /// order matters: the wizard steps must exist before NavigateToScreen marks them, and the
        /// mappings must be read into MigrationConfig before the mappings step fills from it.
        /// </summary>
        public FSContentToTeamsSettingsViewModel(ScheduleMasterItem scheduleMasterItem, List<ScheduledItem> scheduledItems, Guid parentId) : 
            base(scheduledItems,parentId)
        {
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.TeamsFS, ViewModelId, MigrationConfig, true);
            DeserializeObjects();
           
            // NavigateToScreen is async void, so the constructor returns while the mappings
            // content may still be loading. IsBusy stays true until that load ends.
            NavigateToScreen(FileSystemContentToTeamsScreen.Mappings);
        }

        private List<WizardStep> GetWizardSteps()
        {
            // Starting value that ActivateScreen compares the first target screen against, to
            // choose its backward or forward branch.
            CurrentScreenNumber = 4;
            // Steps are tied to screens in two ways. ActivateScreen casts StepNumber to the screen
            // enum, and GetScreenNameByStepNumber parses TeamScreenName. Each StepNumber therefore
            // has to equal its screen's enum value.
            return new List<WizardStep>
            {
                new WizardStep {Title = "Mappings", Description = "User/permission level mappings", StepNumber = 2, TeamScreenName=
                FileSystemContentToTeamsScreen.Mappings.ToString()},
                new WizardStep {Title = "Global Settings", Description = "Generic settings", StepNumber = 3, TeamScreenName =   FileSystemContentToTeamsScreen.GlobalSettings.ToString()},
                new WizardStep { Title="Review Screen", StepNumber = 4, TeamScreenName = FileSystemContentToTeamsScreen.ReviewScreen.ToString(), IsLastRecord = true}
            };
        }
        /// <summary>The job's saved content template (CopyOptions) and copy options (AditionalInfo), read back for the global settings step.</summary>
        private ContentMigrationTemplateMessage _contentMigrationTemplateMessage;
        private ImportCopyOptionsMessage _importCopyOptionsMessage;

        /// <summary>
        /// The saved settings come back from the first job: its content template, its copy options
        /// (the second half of its AditionalInfo, beside the channel folder) and, for several jobs,
        /// the plan's people mappings.
        /// </summary>
        private void DeserializeObjects()
        {
            // Only the first job is read. The save later writes one template and one set of copy
            // options into every job.
            _contentMigrationTemplateMessage = ScheduledItems[0].CopyOptions.DeserializeTo<ContentMigrationTemplateMessage>();
            // AditionalInfo holds a (Resource, ImportCopyOptionsMessage) pair as JSON. A missing
            // value is replaced by the JSON text null, which Json.NET deserializes to null, so
            // ?.Item2 leaves the field null instead of throwing.
            _importCopyOptionsMessage = JsonConvert.DeserializeObject<Tuple<Resource, ImportCopyOptionsMessage>>(ScheduledItems[0].AditionalInfo ?? "null")?.Item2;
            // With a single job the mappings stay whatever MigrationConfig already holds. Only a
            // plan with several jobs and a non-empty PeopleInfo replaces them.
            if (ScheduledItems.Count > 1 && !string.IsNullOrEmpty(_scheduleMasterItem.PeopleInfo))
                MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
        }

        /// <summary>
        /// Callers run this before navigating, so that only the target step's panel ends up
        /// visible.
        /// </summary>
        private void CollapseAllControls()
        {
            ReviewScreenVisibility =
            GobalSettingsViewModelVisibility = MappingsViewModelVisibility =  Visibility.Collapsed;
        }
        /// <summary>
        /// Because this is async void, callers can neither await it nor observe its errors. Every
        /// exception is therefore caught and logged here.
        /// </summary>
        private async void NavigateToScreen(FileSystemContentToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                // The step bar is updated first, while CurrentScreenNumber still holds the
                // previous screen.
                ActivateScreen(screenName);
                switch (screenName)
                {
                    case FileSystemContentToTeamsScreen.Mappings:
                        // The mappings model is created and loaded only on the first visit. Later
                        // visits reuse it together with the user's edits.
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
                        // These three calls run on every visit to the step, not only after the
                        // model is created.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;

                    case FileSystemContentToTeamsScreen.GlobalSettings:
                        // The model is built only once. The saved template and copy options
                        // replace its defaults only where DeserializeObjects found them, so a null
                        // keeps the constructor's values.
                        if (GlobalSettingsViewModel == null)
                        {
                            GlobalSettingsViewModel = new FileSystemGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 7, HasAzureConection) { IsFromSettings = true };
                            if (_contentMigrationTemplateMessage != null)
                                GlobalSettingsViewModel.ContentMigrationTemplateMessage = _contentMigrationTemplateMessage;
                            if (_importCopyOptionsMessage != null)
                                GlobalSettingsViewModel.ImportCopyOptionsMessage = _importCopyOptionsMessage;
                        }
                        GobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.ReviewScreen:
                        // Rebuilt on every visit from the same global settings model, so it is
                        // created from that model's current state.
                        FileSystemToTeamsReviewViewModel = new FileSystemToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 8, GlobalSettingsViewModel);

                        ReviewScreenVisibility = Visibility.Visible;
                        break;
                    case FileSystemContentToTeamsScreen.StartMigration:
                        // Saves the jobs and closes the dialog. No panel is made visible for this
                        // screen.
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
                // A screen whose setup failed still becomes the current one, so Next and Previous
                // count from it.
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Each step is matched to the target by casting its StepNumber to the screen enum, and at
        /// most the matching step becomes active. Moving back, meaning the target is below
        /// CurrentScreenNumber, only moves the active mark and line colour. Moving forward, or
        /// staying on the same screen, also enables the target step. An enabled step is never
        /// disabled again.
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
        /// Every job takes the global settings step's content template (CopyOptions) and copy
        /// options (beside its channel folder in AditionalInfo), and the mappings step's people
        /// mappings in its config; the jobs are saved and the screen closes. On failure the error is
        /// logged and the screen stays open.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                // A step model that was never built is null here. The resulting exception goes to
                // the catch below, and nothing is saved.
                MigrationConfig.IsTurbo = GlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
                // A null mappings list is stored as an empty list, so every job's config carries a
                // list.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                foreach (var item in ScheduledItems)
                {
                    // Each job keeps its own destination (Item1), and only the copy options half
                    // is replaced. A missing AditionalInfo, or one holding JSON null, throws here
                    // and ends in the catch before the save call.
                    var destination = JsonConvert.DeserializeObject<Tuple<Resource, ImportCopyOptionsMessage>>(item.AditionalInfo).Item1;
                    item.CopyOptions = SerializationHelper.Serialize(GlobalSettingsViewModel.ContentMigrationTemplateMessage);
                    item.AditionalInfo = JsonConvert.SerializeObject(Tuple.Create(destination, GlobalSettingsViewModel.ImportCopyOptionsMessage));
                    // The same MigrationConfig, already updated with the turbo flag and mappings
                    // above, is serialized into every job.
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                    item.ModifiedOn = DateTime.Now;
                }
                // The close message is published only after the save completes. A failed save
                // skips it and leaves the dialog open.
                await IoC.Get<IMigrationHistoryManager>().UpdateScheduleItemsAsync(ScheduledItems);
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
            // Carries ParentId and this type, like the message sent after a successful save, but
            // with isClose set.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), isClose: true));
        }
        /// <summary>
        /// Moves one screen by arithmetic on CurrentScreenNumber. For example, from 3, Next asks
        /// for screen 4 and Previous asks for screen 2.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((FileSystemContentToTeamsScreen)(isPrevious ? (CurrentScreenNumber - 1) : (CurrentScreenNumber + 1)));
        }
        /// <summary>
        /// Finds the step by its number and parses its TeamScreenName back to the enum. The
        /// TryParse result is ignored, so a name that fails to parse gives the enum's default
        /// value.
        /// </summary>
        private FileSystemContentToTeamsScreen GetScreenNameByStepNumber(int number)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out FileSystemContentToTeamsScreen screeName);
            return screeName;
        }
        public void Handle(NavigationMessage message)
        {
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                // When IsScreenNumberZigzag is set, ScreenNumber is a step number that is looked
                // up in the step list. Otherwise it is already the screen's enum value.
                NavigateToScreen((FileSystemContentToTeamsScreen)(message.IsScreenNumberZigzag ? (int)GetScreenNameByStepNumber(message.ScreenNumber) : message.ScreenNumber));
            }
        }

        public void Handle(BusyMessage message)
        {
            // Lets any sender using this wizard's ViewModelId switch its busy state.
            if (message is not null && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
            }
        }
    }
}
