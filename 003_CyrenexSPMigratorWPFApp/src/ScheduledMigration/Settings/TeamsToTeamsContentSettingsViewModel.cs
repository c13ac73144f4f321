/*
 * Reopens a saved Teams-to-Teams content migration schedule as an editable wizard and writes the
 * edited settings back to the stored schedule. The constructor takes its starting values from the
 * first scheduled item and the master item, builds either a three-step wizard for an item
 * migration or a four-step wizard for a channel migration, and opens its first screen. Each move,
 * whether from NavigateToNextScreen or a NavigationMessage, first hides every panel, then updates
 * the wizard step flags and shows one child view model. Channel settings, mappings and global
 * settings are built once and kept, so later visits show earlier edits. The review is rebuilt on
 * every visit, and reaching StartMigration saves every scheduled item and closes the dialog.
 */
using Autofac;
using Caliburn.Micro;
using DocumentFormat.OpenXml;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Hosts the schedule settings wizard. CurrentScreenNumber holds the numeric value of the
    /// TeamsToTeamsContentScreen on display, not a wizard step number.
    /// </summary>
    public class TeamsToTeamsContentSettingsViewModel : SettingsBaseScreen,
        IHandle<NavigationMessage>, IHandle<BusyMessage>
    {
        /// <summary>
        /// Source of the saved people and group mappings that DeserializeObjects loads.
        /// </summary>
        ScheduleMasterItem _scheduleMasterItem;
        Visibility channelSettingsVisibilty = Visibility.Collapsed;
        ChannelSettingsViewModel channelSettingsViewModel;
        Visibility teamsToTeamsReviewScreenVisibility = Visibility.Collapsed;
        TeamsToTeamsReviewViewModel teamsToTeamsReviewViewModel;
        /// <summary>
        /// Saved channel choices, filled only for a channel migration and null for an item
        /// migration.
        /// </summary>
        private List<ChannelResource> _channels;
        TeamsToTeamsAdditionalInfo _teamsToTeamsAdditionalInfo;
        ContentMigrationTemplateMessage _contentMigrationTemplateMessage;
        /// <summary>
        /// Source and target connections and lists, shared by the mappings screen and the query
        /// builder.
        /// </summary>
        ContentMigrationInputPackage _contentMigrationInputPackage;
        public Visibility ChannelSettingsVisibilty
        {
            get { return channelSettingsVisibilty; }
            set
            {
                channelSettingsVisibilty = value; NotifyOfPropertyChange(() => ChannelSettingsVisibilty);
            }
        }
        public ChannelSettingsViewModel ChannelSettingsViewModel
        {
            get { return channelSettingsViewModel; }
            set { channelSettingsViewModel = value; NotifyOfPropertyChange(() => ChannelSettingsViewModel); }
        }
        public TeamsToTeamsReviewViewModel TeamsToTeamsReviewViewModel
        {
            get { return teamsToTeamsReviewViewModel; }
            set { teamsToTeamsReviewViewModel = value; NotifyOfPropertyChange(() => TeamsToTeamsReviewViewModel); }
        }

        public Visibility TeamsToTeamsReviewScreenVisibility
        {
            get { return teamsToTeamsReviewScreenVisibility; }
            set
            {
                teamsToTeamsReviewScreenVisibility = value; NotifyOfPropertyChange(() => TeamsToTeamsReviewScreenVisibility);
            }
        }
        /// <summary>
        /// The call order matters. DeserializeObjects must run first because GetWizardSteps reads
        /// the migration kind. GetWizardSteps also sets CurrentScreenNumber, and the wizard must
        /// exist before NavigateToScreen because ActivateScreen reads its steps.
        /// </summary>
        public TeamsToTeamsContentSettingsViewModel(ScheduleMasterItem scheduleMasterItem, List<ScheduledItem> scheduledItems, Guid parentId) : base(scheduledItems, parentId)
        {

            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems= scheduledItems;
            DeserializeObjects();
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.ToTeams,
                ViewModelId, MigrationConfig, true);
            // NavigateToScreen is async void, so the constructor returns before the first screen
            // has finished loading. An item migration starts on Mappings because it has no channel
            // step.
            NavigateToScreen(_teamsToTeamsAdditionalInfo.IsItemsMigration? TeamsToTeamsContentScreen.Mappings: TeamsToTeamsContentScreen.ChannelConfiguration);
        }
        /// <summary>
        /// Treats the first scheduled item as representative of the whole schedule, so at least one
        /// item is required. If any step throws, the exception is only logged and the fields after
        /// that step stay unset.
        /// </summary>
        private void DeserializeObjects()
        {
            try
            {
                var scheduledItem = ScheduledItems[0];
                _teamsToTeamsAdditionalInfo = JsonConvert.DeserializeObject<TeamsToTeamsAdditionalInfo>(scheduledItem.AditionalInfo);
                _contentMigrationTemplateMessage = scheduledItem.CopyOptions.DeserializeTo<ContentMigrationTemplateMessage>();
                if (!_teamsToTeamsAdditionalInfo.IsItemsMigration)
                {
                    // In a channel migration, SelectedSourceItems holds JSON for the configured
                    // channels. Each entry is turned into a ChannelResource for the channel
                    // settings screen.
                    _channels = new List<ChannelResource>(JsonConvert.DeserializeObject<List<ChannelConfiguredResource>>(ScheduledItems[0].SelectedSourceItems).Select(channel => CreateChnnel(channel)).ToList());
                }
                // These loaded mappings are replaced by the mappings screen's own list the first
                // time that screen loads.
                MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
                _contentMigrationInputPackage = new ContentMigrationInputPackage
                {
                    SourceConnetion = MigrationConfig.SourceConnection,
                    TargetConnection = MigrationConfig.DestinationConnection,
                    SourceList = AutoMapperBootstrapper.ConvertListAdditionalInfoToReource(_teamsToTeamsAdditionalInfo.SourceList),
                    TargetList = AutoMapperBootstrapper.ConvertListAdditionalInfoToReource(_teamsToTeamsAdditionalInfo.DestList),
                };
            }
            catch (Exception exp)
            {
                MigrationConfig.Logger.LogException(exp);
            }
        }
        /// <summary>
        /// Maps one stored channel entry onto the editable ChannelResource. The destination name is
        /// trimmed, and a null name stays null. CreateChannelConfiguredResource performs the
        /// reverse mapping when the schedule is saved.
        /// </summary>
        private ChannelResource CreateChnnel(ChannelConfiguredResource s)
        {
            return new ChannelResource
            {
                Resource = new SKChannel()
                {
                    Id = s.id,
                    DisplayName = s.ChannelName,

                },
                DestName = s.DestinationName?.Trim(),
                KindOfChannel = s.KindOfChannel,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateFiles = s.CanMigrateFiles,
                CanMigrate = s.CanMigrate,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs,
                CanShowMigratedFromMsg = s.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled = s.IsIncrementalLoadEnabled,
                MigrationStartDate = s.MigrationStartDate,
                NoOfDays = s.NoOfDays,
                CanAddNonExistingMembers = s.CanAddNonExistingMembers,
            };
        }

        /// <summary>
        /// Builds the step list and sets CurrentScreenNumber to the first screen as a side effect.
        /// The list index must equal StepNumber minus one, because ActivateScreen reaches the
        /// previous step with WizardSteps[StepNumber - 2].
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            if(_teamsToTeamsAdditionalInfo.IsItemsMigration)
            {
                // Item migration: Mappings, Global Settings and Review become steps 1 to 3, with
                // no channel step.
                CurrentScreenNumber = (int)TeamsToTeamsContentScreen.Mappings;
                return new List<WizardStep>
                { 
                    new WizardStep
                    {
                        Title = "Mappings",
                        Description = "Plan your mappings",
                        StepNumber = 1,
                        TeamScreenName = TeamsToTeamsContentScreen.Mappings.ToString(),
                    },
                   new WizardStep
                    {
                        Title = "Global Settings",
                        Description = "Plan your global settings",
                        StepNumber = 2,
                        TeamScreenName = TeamsToTeamsContentScreen.GlobalSettings.ToString()
                    },
                    new WizardStep
                    {
                        Title = "Review",
                        Description = "Review and start your migration",
                        StepNumber = 3,
                        TeamScreenName = TeamsToTeamsContentScreen.ReviewScreen.ToString(),
                        IsLastRecord = true
                    }
                };
            }
            else
            {
                // Channel migration: Channel Configurations, Mappings, Global Settings and Review
                // become steps 1 to 4.
                CurrentScreenNumber = (int)TeamsToTeamsContentScreen.ChannelConfiguration;
                return new List<WizardStep>
                {
                    new WizardStep
                    {
                        Title = "Channel Configurations",
                        Description = "Plan how to migrate Channels",
                        StepNumber = 1,
                        TeamScreenName = TeamsToTeamsContentScreen.ChannelConfiguration.ToString()
                    },
                    new WizardStep
                    {
                        Title = "Mappings",
                        Description = "Plan your mappings",
                        StepNumber = 2,
                        TeamScreenName = TeamsToTeamsContentScreen.Mappings.ToString(),
                    },
                    new WizardStep
                    {
                        Title = "Global Settings",
                        Description = "Plan your global settings",
                        StepNumber = 3,
                        TeamScreenName = TeamsToTeamsContentScreen.GlobalSettings.ToString()
                    },
                    new WizardStep
                    {
                        Title = "Review",
                        Description = "Review and start your migration",
                        StepNumber = 4,
                        TeamScreenName = TeamsToTeamsContentScreen.ReviewScreen.ToString(),
                        IsLastRecord = true
                    }
                };
            }
            
        }

        /// <summary>
        /// Moves by adding or subtracting one from the current screen's enum value, so the target
        /// is whichever TeamsToTeamsContentScreen member has the adjacent number. Panels are hidden
        /// first so only the new screen becomes visible.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen(isPrevious ? (TeamsToTeamsContentScreen)(CurrentScreenNumber - 1) : (TeamsToTeamsContentScreen)(CurrentScreenNumber + 1));
        }
        /// <summary>
        /// Returns the wizard step number for a screen. The screen must appear in the current step
        /// list, because FirstOrDefault returns null for a missing name and the StepNumber read
        /// would then throw.
        /// </summary>
        private int GetSetpNumberByScreenName(TeamsToTeamsContentScreen teamsToTeamsContentScreen)
        {
            return WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == teamsToTeamsContentScreen.ToString()).StepNumber;
        }
        /// <summary>
        /// Maps a step number back to its screen through the step's TeamScreenName. If parsing
        /// fails, TryParse leaves the enum's default value.
        /// </summary>
        private TeamsToTeamsContentScreen GetScreenNameByStepNumber(int number)
        {
            TeamsToTeamsContentScreen teamsScreenName;
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.StepNumber == number).TeamScreenName, out teamsScreenName);
            return teamsScreenName;
        }

        /// <summary>
        /// StartMigration has no wizard step, so it leaves the step flags untouched.
        /// </summary>
        private void ActivateScreen(TeamsToTeamsContentScreen screenName)
        {
            if (screenName != TeamsToTeamsContentScreen.StartMigration)
            {
                // Going back, from a later step to an earlier one: only the active flag moves, and
                // the previous step's connector turns white. Enabled and completed flags from
                // earlier progress are kept.
                if (GetSetpNumberByScreenName((TeamsToTeamsContentScreen)CurrentScreenNumber) > WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == screenName.ToString()).StepNumber)
                {
                    foreach (var step in WizardInfoViewModel.WizardSteps)
                    {
                        step.IsActive = (step.StepNumber == GetSetpNumberByScreenName(screenName));
                        if (step.IsActive && step.StepNumber > 1)
                        {
                            WizardInfoViewModel.WizardSteps[step.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                        }
                    }
                }
                else
                {
                    // Going forward, or reopening the same step: the target step is enabled, steps
                    // already enabled stay enabled, and the step before the target is marked
                    // completed. For example, in a channel migration moving from Channel
                    // Configurations (step 1) to Mappings (step 2), step 2 becomes enabled and
                    // active, and step 1 gets a white line and IsCompleted.
                    foreach (var step in WizardInfoViewModel.WizardSteps)
                    {
                        if (!step.IsEnabled)
                        {
                            step.IsEnabled = (step.StepNumber == GetSetpNumberByScreenName(screenName));
                        }
                        step.IsActive = (step.StepNumber == GetSetpNumberByScreenName(screenName));
                        if (step.IsActive && step.StepNumber > 1)
                        {
                            var previousStep = WizardInfoViewModel.WizardSteps[step.StepNumber - 2];
                            previousStep.LineBrush = new SolidColorBrush(Colors.White);
                            previousStep.IsCompleted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows one screen and creates its view model lazily. The finally block records the screen
        /// in CurrentScreenNumber even when loading throws, so the next relative move counts from
        /// the requested screen.
        /// </summary>
        private async void NavigateToScreen(TeamsToTeamsContentScreen screenName)
        {
            try
            {
                IsBusy = true;
                ActivateScreen(screenName);
                switch (screenName)
                {
                    case TeamsToTeamsContentScreen.ChannelConfiguration:

                        // Built only on the first visit, with the saved channels and the
                        // destination team. Mappings is passed as this screen's next screen
                        // number, and the Previous button is hidden because this is the first
                        // step.
                        if (ChannelSettingsViewModel == null)
                        {
                            ChannelSettingsViewModel = new ChannelSettingsViewModel(EventAggregator, MigrationBaseFactory,
                               ViewModelId, MigrationConfig.DestinationConnection.MicrosoftConnections[0],
                                (int)TeamsToTeamsContentScreen.Mappings, _teamsToTeamsAdditionalInfo.DestTeamName, true)
                            { PreviousBtnVisibility = Visibility.Collapsed };

                            await ChannelSettingsViewModel.FetchChannelsAsync(null, _channels, _teamsToTeamsAdditionalInfo.DestTeamId);
                        }

                        ChannelSettingsVisibilty = Visibility.Visible;
                        break;

                    case TeamsToTeamsContentScreen.Mappings:
                        // Built once. For an item migration, content type and field mappings are
                        // created from the input package before the people mappings load, and the
                        // Previous button is hidden because Mappings is the first step.
                        if (MappingsViewModel == null)
                        {
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator, SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection,
                                MigrationBaseFactory.MigrationConfig.SourceConnection?.SiteUrl, MigrationBaseFactory),
                             SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig.DestinationConnection?.SiteUrl,
                               MigrationBaseFactory),
                             MigrationBaseFactory, 0, (int)TeamsToTeamsContentScreen.GlobalSettings,
                             true, null, false)
                            { PreviousBtnVisibility = _teamsToTeamsAdditionalInfo.IsItemsMigration ? Visibility.Collapsed : Visibility.Visible };
                            if (_teamsToTeamsAdditionalInfo.IsItemsMigration)
                            {
                                await MappingsViewModel.CreateContentTypeMappings(_contentMigrationInputPackage);
                                await MappingsViewModel.CreateFieldMappings(_contentMigrationInputPackage);
                            }

                            MappingsViewModel.PermissionMsVisibility = Visibility.Collapsed;
                            MappingsViewModel.HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any.";
                            MappingsViewModel.FillMappingsFromSettings();
                            await MappingsViewModel.LoadContent();

                            // From here on, MigrationConfig shares the mapping list that the
                            // mappings dialog edits, so the later serialization in
                            // UpdateScheduleItems picks up the user's changes.
                            MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                        }

                        // Runs on every visit, not only when the view model is first created.
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsContentScreen.GlobalSettings:
                        // Built once from the saved copy options. IsItemMigration is true when no
                        // channel settings screen was created, which happens only in an item
                        // migration.
                        if (GobalSettingsViewModel == null)
                        {
                            GobalSettingsViewModel = new GlobalSettingsViewModel(EventAggregator, MigrationBaseFactory,
                               ViewModelId, (int)TeamsToTeamsContentScreen.ReviewScreen, HasAzureConection)
                            {
                                SilentModeActionBehaviour = _contentMigrationTemplateMessage.SilentModeActionBehaviour,
                                IsFromSettings = true,
                                IsTurboEnabled = _contentMigrationTemplateMessage.IsTurboEnabled,
                                ContentMigrationTemplateMessage = _contentMigrationTemplateMessage,
                                IsItemMigration = ChannelSettingsViewModel == null,
                                CanShowCamlQuery = true,
                            };

                            // The channel-level options are written identically into every channel
                            // on save (see CreateChannelConfiguredResource), so the first channel
                            // is enough to restore them. A positive NoOfDays selects the
                            // created-date option; zero or a negative value selects the
                            // modified-date option.
                            if (_channels?.Count > 0)
                            {
                                GobalSettingsViewModel.CanShowMigratedFromMsg = _channels[0].CanShowMigratedFromMsg;
                                GobalSettingsViewModel.CanAddNonExistingMembers = _channels[0].CanAddNonExistingMembers;
                                GobalSettingsViewModel.IsIncrementalLoadEnabled = _channels[0].IsIncrementalLoadEnabled;
                                GobalSettingsViewModel.MigrationStartDate = _channels[0].MigrationStartDate;
                                GobalSettingsViewModel.NoOfDays = _channels[0].NoOfDays;
                                GobalSettingsViewModel.IncrementalCreatedDateEnum = _channels[0].NoOfDays > 0 ? IncrementalCreatedDate.CreatedDate : IncrementalCreatedDate.ModifiedDate;
                            }

                            // Fills the text box for the day count. For example, NoOfDays 30 shows
                            // "30".
                            if (GobalSettingsViewModel.IncrementalCreatedDateEnum == IncrementalCreatedDate.CreatedDate)
                            {
                                GobalSettingsViewModel.NoOfDaysInput = _channels[0].NoOfDays.ToString();
                            }

                            // An item migration refills its options from the content migration
                            // message. A channel migration hides the CAML query and takes the list
                            // copy option and silent mode from the saved template, replacing the
                            // silent mode set in the initializer above.
                            if(_teamsToTeamsAdditionalInfo.IsItemsMigration)
                            {
                                GobalSettingsViewModel.FillItemFromContentMigration();
                            }
                            else
                            {
                                GobalSettingsViewModel.CanShowCamlQuery=false;
                                GobalSettingsViewModel.ListCopyOption = MigrationConfig.Template.ListCopyOption;
                                GobalSettingsViewModel.SilentModeActionBehaviour = MigrationConfig.Template.SilentModeActionBehaviour;
                            }
                        }

                        GobalSettingsViewModelVisibility = Visibility.Visible;
                        break;

                    case TeamsToTeamsContentScreen.ReviewScreen:
                        // Rebuilt on every visit so the summary reflects the current global
                        // settings.
                        TeamsToTeamsReviewViewModel = null;
                        TeamsToTeamsReviewViewModel = new TeamsToTeamsReviewViewModel(EventAggregator, ViewModelId, (int)TeamsToTeamsContentScreen.StartMigration, GobalSettingsViewModel, true)
                        { IsFromSettings = true };
                        // For channels, the summary lists each channel's action description. For
                        // items, it uses the item descriptions saved in the schedule.
                        if (ChannelSettingsViewModel != null)
                        {
                            TeamsToTeamsReviewViewModel.IsContentChannelMigration = true;
                            TeamsToTeamsReviewViewModel.ContentItemsInfo = new BindableCollection<string>(ChannelSettingsViewModel.ChannelConfigurationViewModel.Channels.Select(s => s.ActionDescription));
                        }
                        else
                        {
                            TeamsToTeamsReviewViewModel.ContentItemsInfo = new BindableCollection<string>(_teamsToTeamsAdditionalInfo.ItemsInfo);
                        }
                        TeamsToTeamsReviewViewModel.PrepareGeneralSettings();
                        TeamsToTeamsReviewScreenVisibility = Visibility.Visible;
                        break;
                    // Final step: saves all edits. This screen has no view model of its own.
                    case TeamsToTeamsContentScreen.StartMigration:
                        await UpdateScheduleItems();
                        break;
                }
              
            }
            catch (Exception exp)
            {
                MigrationConfig.Logger.LogException(exp);
            }
            finally
            {
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Writes the wizard state into every scheduled item, persists all of them in one call, and
        /// then asks the parent to close the dialog. On an exception the error is logged and no
        /// close message is sent.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                // The mappings go into the template message before it is serialized into
                // CopyOptions below. Either mapping becomes null if its view model is absent.
                if(_teamsToTeamsAdditionalInfo.IsItemsMigration)
                {
                    GobalSettingsViewModel.ContentMigrationTemplateMessage.ColumnMappings = MappingsViewModel.FieldMappingsViewModel?.ColumnMappings;
                    GobalSettingsViewModel.ContentMigrationTemplateMessage.ContentTypeMapping = MappingsViewModel.TeamsContentTypeMappingsViewModel?.ContentTypeMappings;
                }
                
                foreach (var item in ScheduledItems)
                {
                    // For a channel migration, the channel list is re-serialized with the current
                    // global options, and the template is rebuilt from the global settings. Every
                    // item receives the same channel list and the same MigrationConfig.
                    if (!_teamsToTeamsAdditionalInfo.IsItemsMigration)
                    {
                        item.SelectedSourceItems = JsonConvert.SerializeObject(ChannelSettingsViewModel.ChannelConfigurationViewModel.Channels.Select(s => CreateChannelConfiguredResource(s)));
                        MigrationConfig.Template = new SKMigrationTemplate(GobalSettingsViewModel.SilentModeActionBehaviour, GobalSettingsViewModel.ListCopyOption);
                    }
                    MigrationConfig.IsTurbo = GobalSettingsViewModel.IsTurboEnabled;
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                    item.CopyOptions = GobalSettingsViewModel.ContentMigrationTemplateMessage.Serialize();
                }

                var migrationHistory = IoC.Get<IMigrationHistoryManager>();
                await migrationHistory.UpdateScheduleItemsAsync(ScheduledItems);
                // Close publishes the same message type with true instead of false.
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), false));
            }
            catch (Exception exp)
            {
                MigrationConfig.Logger.LogException(exp);
            }
        }

        /// <summary>
        /// Copies the per-channel choices from the channel itself and the five shared options from
        /// the global settings, so every saved channel carries the same shared values.
        /// </summary>
        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource s)
        {
            return new ChannelConfiguredResource
            {
                id = s.Resource.Id,
                ChannelName = s.Resource.DisplayName,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs,
                CanMigrateFiles = s.CanMigrateFiles,
                DestinationName = s.DestName,
                KindOfChannel = s.KindOfChannel,
                CanMigrate = s.CanMigrate,
                CanShowMigratedFromMsg=GobalSettingsViewModel.CanShowMigratedFromMsg,
                IsIncrementalLoadEnabled=GobalSettingsViewModel.IsIncrementalLoadEnabled,
                MigrationStartDate=GobalSettingsViewModel.MigrationStartDate,
                NoOfDays=GobalSettingsViewModel.NoOfDays,
                CanAddNonExistingMembers=GobalSettingsViewModel.CanAddNonExistingMembers,
            };
        }

        /// <summary>
        /// Opens the CAML query builder in a modal dialog, starting from the saved query. On Ok,
        /// the built query is stored back into the global settings.
        /// </summary>
        public async void ShowQueryBuilder()
        {
            try
            {
                IsBusy = true;
                // Context saved when the schedule was created. It can be null, in which case the
                // saved view details are not applied.
                var camlQueryContext = _teamsToTeamsAdditionalInfo.CamlQueryContext.DeserializeTo<CAMLQueryContext>();
                QueryBuilderViewModel qbvm = new QueryBuilderViewModel(MigrationBaseFactory, _contentMigrationInputPackage, EventAggregator);
                qbvm.CAMLQueryView.SrcListViewId = _contentMigrationInputPackage.SourceList.ID;
                if (_teamsToTeamsAdditionalInfo.IsItemsMigration)
                {
                    // In an item migration, SelectedSourceItems holds the chosen item ids rather
                    // than channels.
                    qbvm.CAMLQueryView.SrcListItemsId = JsonConvert.DeserializeObject<List<string>>(ScheduledItems[0].SelectedSourceItems);
                    qbvm.CAMLQueryView.SrcFolderUrl = _teamsToTeamsAdditionalInfo.SourceRelativeUrl;
                    
                    if (camlQueryContext != null) qbvm.CAMLQueryView.ViewDetail = camlQueryContext.ViewDetails;
                    // The view id is taken from the view details, overriding the list-level view
                    // id set above.
                    qbvm.CAMLQueryView.SrcListViewId = qbvm.CAMLQueryView.ViewDetail.ViewId;
                    qbvm.CAMLQueryView.IsCmQueryOptionsVisible = true;
                }
                // The query text is set only after Initialize completes.
                await qbvm.CAMLQueryView.Initialize();
                // Starts from the query saved in the schedule: the template message for items, or
                // the list copy option for channels.
                qbvm.CAMLQueryView.QueryOutput = _teamsToTeamsAdditionalInfo.IsItemsMigration? _contentMigrationTemplateMessage.CAMLQuery:GobalSettingsViewModel.ListCopyOption.CAMLQuery;
                // A query already built in this session takes precedence. Fields are copied into
                // new collections, and filters and order-bys pass through the builder's clone
                // methods, so the dialog starts from the last edited state.
                if (GobalSettingsViewModel.Query != null)
                {
                    qbvm.CAMLQueryView.Query.SelectedFields = new BindableCollection<Cyrenex.SPMigrator.SKModels.SharePoint.SKField>(GobalSettingsViewModel.Query.SelectedFields);
                    qbvm.CAMLQueryView.Query.AllFields = new BindableCollection<Cyrenex.SPMigrator.SKModels.SharePoint.SKField>(GobalSettingsViewModel.Query.AllFields);

                    qbvm.CAMLQueryView.Query.Filters = new BindableCollection<Filter>(GobalSettingsViewModel.Query.Filters.Select(c => qbvm.CAMLQueryView.CloneFilters(c)));

                    qbvm.CAMLQueryView.Query.OrderBys = new BindableCollection<OrderBy>(GobalSettingsViewModel.Query.OrderBys.Select(c => qbvm.CAMLQueryView.CloneOrderBys(c)));
                    
                    if (qbvm.CAMLQueryView.IsCmQueryOptionsVisible)
                    {
                        // Copies only one of the two content options. AllFilesAndFolders is copied
                        // when it is true; otherwise OnlyFiles is copied.
                        if (GobalSettingsViewModel.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders)
                        {
                            qbvm.CAMLQueryView.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders =
                                GobalSettingsViewModel.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders;
                        }
                        else
                            qbvm.CAMLQueryView.Query.QueryOptions.ContentMigrationQueryoptions.OnlyFiles =
                                GobalSettingsViewModel.Query.QueryOptions.ContentMigrationQueryoptions.OnlyFiles;
                    }
                    qbvm.CAMLQueryView.QueryOutput = GobalSettingsViewModel.CAMLQuery;
                }

                var dialogManager = IoC.Get<IMetroDialogManager>();
                var dialogResult = await dialogManager.ShowModalPopup(qbvm, this);
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    // The result is kept in two places, CAMLQuery and ListCopyOption.CAMLQuery, so
                    // it is present whichever one the later save or reopen reads.
                    GobalSettingsViewModel.CAMLQuery = dialogResult.Data.ToString();
                    GobalSettingsViewModel.ListCopyOption.CAMLQuery = GobalSettingsViewModel.CAMLQuery;
                    GobalSettingsViewModel.Query = qbvm.CAMLQueryView.Query;
                }
                else
                {
                    qbvm.CAMLQueryView.Query = null;
                }
            }
            catch (Exception exp)
            {
                MigrationConfig.Logger.LogException(exp);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Reacts only to messages addressed to this wizard's ViewModelId. A screen name, when
        /// given, takes precedence over the screen number.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                NavigateToScreen(string.IsNullOrEmpty(message.ScreenName) ? (TeamsToTeamsContentScreen)message.ScreenNumber : GetScreenNameByName(message.ScreenName));
            }
        }
        /// <summary>
        /// Accepts only a name that matches a step in the current list; for a missing name
        /// FirstOrDefault returns null and reading TeamScreenName throws.
        /// </summary>
        private TeamsToTeamsContentScreen GetScreenNameByName(string name)
        {
            TeamsToTeamsContentScreen screenName;
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name).TeamScreenName, out screenName);
            return screenName;
        }
        private void CollapseAllControls()
        {
            // A chained assignment that hides all four panels at once.
            GobalSettingsViewModelVisibility = ChannelSettingsVisibilty = MappingsViewModelVisibility = TeamsToTeamsReviewScreenVisibility = Visibility.Collapsed;
        }

        public void Close()
        {
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), true));
        }
        /// <summary>
        /// Lets child view models addressed to this wizard toggle its busy state.
        /// </summary>
        public void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
            }
        }

        /// <summary>
        /// Skips the first CurrentScreenNumber minus one steps. The step whose StepNumber equals
        /// CurrentScreenNumber keeps its flags but gets a gray line, and every later step is reset
        /// to inactive and not completed.
        /// </summary>
        private void ClearWizardSteps(TeamsToTeamsContentScreen currentScreenName)
        {
            foreach (var step in WizardInfoViewModel.WizardSteps.Skip(CurrentScreenNumber - 1))
            {
                if (CurrentScreenNumber == step.StepNumber)
                {
                    step.LineBrush = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    step.IsCompleted = false;
                    step.IsActive = false;
                    step.LineBrush = new SolidColorBrush(Colors.Gray);
                }
            }
        }
    }
}
