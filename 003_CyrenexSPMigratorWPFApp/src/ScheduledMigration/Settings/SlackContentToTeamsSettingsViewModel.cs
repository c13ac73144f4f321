/*
 * Lets the user edit the settings of an existing scheduled Slack-to-Teams migration through a
 * step-by-step wizard. The constructor reads the first scheduled item's JSON, builds either a
 * three-step or a four-step wizard depending on IsContentMigration, and opens the first screen.
 * After that, NavigateToNextScreen or a NavigationMessage with this ViewModelId moves between
 * screens. Each screen's child view model is created on first visit and its panel is made visible.
 * Reaching StartMigration copies the edited settings back into every scheduled item, saves them
 * through the migration history manager and closes the dialog. CurrentScreenNumber holds the
 * current screen's enum value and steers all navigation.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    public class SlackContentToTeamsSettingsViewModel : SettingsBaseScreen, IHandle<NavigationMessage>, IHandle<BusyMessage>
    {
        #region Properties

        /// <summary>
        /// Supplies the PeopleInfo JSON that seeds the people and group mappings before the
        /// Mappings screen replaces them.
        /// </summary>
        private ScheduleMasterItem _scheduleMasterItem;
        /// <summary>
        /// Deserialized from the first scheduled item's AditionalInfo. Its saved values seed every
        /// screen. On save, the edited settings are written into it and it is serialized back into
        /// each scheduled item.
        /// </summary>
        private SlackToTeamsAdditionalInfo _slackToTeamsAdditionalInfo;
        private SlackChannelConfigurationViewModel slackConfigurationViewModel;
        private SlackGlobalSettingsViewModel slackGlobalSettingsViewModel;
        private SlackToTeamsReviewViewModel slackToTeamsReviewViewModel;
        private Visibility slackConfigurationViewModelVisibility = Visibility.Collapsed;
        private Visibility globalSettingsViewModelVisibility = Visibility.Collapsed;
        private Visibility slackToTeamsReviewViewModelVisibility = Visibility.Collapsed;
        private ContentMigrationInputPackage _contentMigrationInputPackage;
        /// <summary>
        /// Filled only for channel migrations, from the saved SelectedSourceItems. It is handed to
        /// the channel configuration screen when that screen is first built.
        /// </summary>
        private List<ChannelResource> _channelResources;
        /// <summary>
        /// Always the inverse of IsContentMigration. It decides whether the review screen lists
        /// configured channels or the saved content item descriptions.
        /// </summary>
        private bool _isChannelsSelectedInSource;

        public SlackChannelConfigurationViewModel SlackConfigurationViewModel
        {
            get => slackConfigurationViewModel;
            set
            {
                slackConfigurationViewModel = value;
                NotifyOfPropertyChange(() => SlackConfigurationViewModel);
            }
        }
        public SlackGlobalSettingsViewModel SlackGlobalSettingsViewModel
        {
            get => slackGlobalSettingsViewModel;
            set
            {
                slackGlobalSettingsViewModel = value;
                NotifyOfPropertyChange(() => SlackGlobalSettingsViewModel);
            }
        }
        public Visibility SlackConfigurationViewModelVisibility
        {
            get { return slackConfigurationViewModelVisibility; }
            set
            {
                slackConfigurationViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackConfigurationViewModelVisibility);
            }
        }
        public Visibility GlobalSettingsViewModelVisibility
        {
            get { return globalSettingsViewModelVisibility; }
            set
            {
                globalSettingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => GlobalSettingsViewModelVisibility);
            }
        }
        public SlackToTeamsReviewViewModel SlackToTeamsReviewViewModel
        {
            get => slackToTeamsReviewViewModel;
            set
            {
                slackToTeamsReviewViewModel = value;
                NotifyOfPropertyChange(() => SlackToTeamsReviewViewModel);
            }
        }
        public Visibility SlackToTeamsReviewViewModelVisibility
        {
            get { return slackToTeamsReviewViewModelVisibility; }
            set
            {
                slackToTeamsReviewViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackToTeamsReviewViewModelVisibility);
            }
        }
        /// <summary>
        /// Loaded just before saving and used to look up the source conversation for each
        /// configured channel. If the fetch fails, it keeps whatever value it had before.
        /// </summary>
        public List<SlackChannel> SlackConversations { get; set; }

        #endregion
        #region Constructor
        /// <summary>
        /// DeserializeObjects must run first because GetWizardSteps and the starting screen both
        /// read _slackToTeamsAdditionalInfo. GetWizardSteps also sets CurrentScreenNumber to the
        /// first screen, and ActivateScreen compares against that value on the first navigation.
        /// </summary>
        public SlackContentToTeamsSettingsViewModel(ScheduleMasterItem scheduleMasterItem, List<ScheduledItem> scheduledItems, Guid parentId) : base(scheduledItems, parentId)
        {
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            DeserializeObjects();
            WizardInfoViewModel = new Cyrenex.SPMigrator.WPF.App.Teams.Controls.WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.ContentMigrationSlackToTeams, ViewModelId, MigrationConfig, true);
            // Content migrations have no channel configuration step, so they open on Mappings.
            // Channel migrations open on ChannelConfiguration.
            NavigateToScreen(_slackToTeamsAdditionalInfo.IsContentMigration ? SlackContentsToTeamsScreen.Mappings : SlackContentsToTeamsScreen.ChannelConfiguration);
        }

        /// <summary>
        /// Builds the step list shown by the wizard header and sets CurrentScreenNumber to the
        /// first screen as a side effect. StepNumber counts from 1 and does not equal the enum
        /// value, so TeamScreenName holds the enum name. Other methods match on that name to
        /// convert between the two. For example, Mappings is step 1 in content mode but step 2 in
        /// channel mode.
        /// </summary>
        private List<Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep> GetWizardSteps()
        {
            List<Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep> wizardSteps;
            if (_slackToTeamsAdditionalInfo.IsContentMigration)
            {
                CurrentScreenNumber = (int)SlackContentsToTeamsScreen.Mappings;
                wizardSteps = new List<Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep>
                {
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Mappings", Description = "Plan your mappings", StepNumber = 1, TeamScreenName = SlackContentsToTeamsScreen.Mappings.ToString()},
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 2, TeamScreenName = SlackContentsToTeamsScreen.GlobalSettings.ToString() },
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Review", Description = "Review and start your migration", StepNumber = 3, TeamScreenName = SlackContentsToTeamsScreen.ReviewScreen.ToString(), IsLastRecord = true },
                };
            }
            else
            {
                CurrentScreenNumber = (int)SlackContentsToTeamsScreen.ChannelConfiguration;
                wizardSteps = new List<Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep>
                {
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Channel Configurations", Description = "Plan how to migrate Channel(s) or file(s)", StepNumber = 1, TeamScreenName = SlackContentsToTeamsScreen.ChannelConfiguration.ToString() },
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Mappings", Description = "Plan your mappings", StepNumber = 2, TeamScreenName = SlackContentsToTeamsScreen.Mappings.ToString() },
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Global Settings", Description = "Plan your global settings", StepNumber = 3, TeamScreenName = SlackContentsToTeamsScreen.GlobalSettings.ToString() },
                    new Cyrenex.SPMigrator.WPF.App.Teams.Models.WizardStep() { Title = "Review", Description = "Review and start your migration", StepNumber = 4, TeamScreenName = SlackContentsToTeamsScreen.ReviewScreen.ToString(), IsLastRecord = true },
                };
            }

            return wizardSteps;
        }

        /// <summary>
        /// Only the first scheduled item is read, and its settings stand for the whole list. An
        /// empty list or malformed JSON throws inside the try, and the exception is only logged.
        /// </summary>
        private void DeserializeObjects()
        {
            try
            {
                var scheduledItem = ScheduledItems[0];
                _slackToTeamsAdditionalInfo = JsonConvert.DeserializeObject<SlackToTeamsAdditionalInfo>(scheduledItem.AditionalInfo);

                // Channel migrations keep their channel list in SelectedSourceItems, so it is
                // rebuilt here into the resources the configuration screen edits.
                if (!_slackToTeamsAdditionalInfo.IsContentMigration)
                {
                    _channelResources = new List<ChannelResource>(
                        JsonConvert.DeserializeObject<List<ChannelConfiguredResource>>(ScheduledItems[0].SelectedSourceItems)
                            .Select(CreateChannel));
                }

                // Starts with the master item's saved mappings. The Mappings screen later replaces
                // this list with its own on every visit.
                MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
                _contentMigrationInputPackage = new ContentMigrationInputPackage()
                {
                    SourceConnetion = MigrationConfig.SourceConnection,
                    TargetConnection = MigrationConfig.DestinationConnection,
                };
                _isChannelsSelectedInSource = !_slackToTeamsAdditionalInfo.IsContentMigration;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Turns a saved channel entry into the editable resource used by the configuration screen.
        /// CreateChannelConfiguredResource performs the reverse mapping when saving. The
        /// description is copied onto both the inner SKChannel and the resource.
        /// </summary>
        private ChannelResource CreateChannel(ChannelConfiguredResource s)
        {
            return new ChannelResource()
            {
                Resource = new SKChannel()
                {
                    Id = s.id,
                    DisplayName = s.ChannelName,
                    Description = s.Description,
                },
                DestName = s.DestinationName,
                KindOfChannel = s.KindOfChannel,
                Description = s.Description,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateFiles = s.CanMigrateFiles,
                CanMigrate = s.CanMigrate,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs
            };
        }

        #endregion

        #region Methods

        #region Navigation
        /// <summary>
        /// Declared async void, so callers do not wait for it and every exception is caught and
        /// logged here. ActivateScreen runs before CurrentScreenNumber changes so it can compare
        /// the old step with the new one. The finally block records the requested screen even if
        /// loading failed, so the next or previous move is computed from it.
        /// </summary>
        private async void NavigateToScreen(SlackContentsToTeamsScreen screenName)
        {
            try
            {
                IsBusy = true;
                ActivateScreen(screenName);

                switch (screenName)
                {
                    case SlackContentsToTeamsScreen.ChannelConfiguration:
                        // Created once and then reused, so edits made on this screen survive
                        // moving back and forth through the wizard.
                        if (SlackConfigurationViewModel == null)
                        {
                            SlackConfigurationViewModel = new SlackChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, _channelResources, 
                                false, true, 6);

                            SlackConfigurationViewModel.TeamName = _slackToTeamsAdditionalInfo.SlackMigrationInfo.Team.DisplayName;
                            // The target team's existing Teams channels are fetched before
                            // validation, so the configured destination names can be checked
                            // against them.
                            await SlackConfigurationViewModel.FetchTeamsChannels(_slackToTeamsAdditionalInfo.SlackMigrationInfo.Team.Id, _slackToTeamsAdditionalInfo.SlackMigrationInfo.MicrosoftConnection);
                            SlackConfigurationViewModel.ValidateChannels();
                            SlackConfigurationViewModel.PreviousBtnVisibility = Visibility.Collapsed;
                        }
                        // Runs on every visit, so a search typed earlier does not hide channels
                        // when the user returns.
                        SlackConfigurationViewModel?.ClearSearchText();
                        SlackConfigurationViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.Mappings:
                        // MappingsViewModel comes from the base screen and is built only on the
                        // first visit.
                        if (MappingsViewModel == null)
                        {
                            MappingsViewModel = new MappingsViewModel(
                                ViewModelId,
                                EventAggregator,
                                SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                MigrationBaseFactory,
                                0,
                                (int)SlackContentsToTeamsScreen.Mappings + 1, false, _slackToTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection,false)
                            {
                                PermissionMsVisibility = Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                        }

                        // When Mappings is the first step there is nothing to go back to, so its
                        // Previous button is hidden.
                        if (_slackToTeamsAdditionalInfo.IsContentMigration) MappingsViewModel.PreviousBtnVisibility = Visibility.Collapsed;
                        // Saved mappings and content are reloaded on every visit, not only when
                        // the view model is created.
                        await MappingsViewModel.FillSavedMappings();
                        await MappingsViewModel.LoadContent();

                        // MigrationConfig takes the mapping dialog's list itself, so later edits
                        // in the dialog show up there too.
                        MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                        // Searching with an empty string resets both user and group filters before
                        // the panel is shown.
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();

                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.GlobalSettings:
                        // The settings are seeded from the saved SlackMigrationInfo only when the
                        // view model is first created. After that, the user's edits are kept
                        // across visits.
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 8, HasAzureConection)
                            {
                                ImportCopyOptionsMessage = _slackToTeamsAdditionalInfo.SlackMigrationInfo.ImportOptions,
                                ContentMigrationTemplateMessage = _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationTemplate,
                                IsFromSettings = true, 
                                CanShowMigratedFromMsg = _slackToTeamsAdditionalInfo.SlackMigrationInfo.CanShowMigratedFromMsg,
                                IsIncrementalLoadEnabled = _slackToTeamsAdditionalInfo.SlackMigrationInfo.IsIncrementalLoadEnabled,
                                MigrationStartDate = _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationStartDate,
                                NoOfDays = _slackToTeamsAdditionalInfo.SlackMigrationInfo.NoOfDays,
                                IncrementalCreatedDateEnum = _slackToTeamsAdditionalInfo.SlackMigrationInfo.NoOfDays > 0 ? IncrementalCreatedDate.Last : IncrementalCreatedDate.Custom,
                                CanAddNonExistingMembers = _slackToTeamsAdditionalInfo.SlackMigrationInfo.CanAddNonExistingMembers
                            };
                            // A positive NoOfDays means a relative window. For example, NoOfDays 7
                            // gives Last with the text box showing "7". A value of 0 gives Custom,
                            // which relies on MigrationStartDate instead.
                            if (SlackGlobalSettingsViewModel.IncrementalCreatedDateEnum == IncrementalCreatedDate.Last)
                            {
                                SlackGlobalSettingsViewModel.NoOfDaysInput = _slackToTeamsAdditionalInfo.SlackMigrationInfo.NoOfDays.ToString();
                            }
                        }

                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackContentsToTeamsScreen.ReviewScreen:
                        // Rebuilt on every visit so it shows the latest edits. It receives
                        // SlackGlobalSettingsViewModel, which exists because the Global Settings
                        // step comes before Review in both layouts.
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId, 9, SlackGlobalSettingsViewModel, true);
                        SlackToTeamsReviewViewModel.IsContentChannelMigration = _isChannelsSelectedInSource;
                        SlackToTeamsReviewViewModel.IsFromSettings = true;
                        // Channel migrations list the channels as currently configured. Content
                        // migrations list the saved ContentItemsInfo strings instead.
                        if (_isChannelsSelectedInSource)
                        {
                            SlackToTeamsReviewViewModel.ChannelResources = SlackConfigurationViewModel.ChannelResources.ToList();
                        }
                        else
                        {
                            SlackToTeamsReviewViewModel.ContentItemsInfo = new BindableCollection<string>(_slackToTeamsAdditionalInfo.ContentItemsInfo);
                        }
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();

                        SlackToTeamsReviewViewModelVisibility = Visibility.Visible;
                        break;
                    // StartMigration has no wizard step. Moving forward from Review reaches it,
                    // and that is what triggers the save.
                    case SlackContentsToTeamsScreen.StartMigration:
                        await UpdateScheduleItems();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                CurrentScreenNumber = (int)screenName;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the global settings into SlackMigrationInfo, refreshes the Slack conversations,
        /// and rewrites each scheduled item's JSON before persisting all of them. The close message
        /// is published only after the save succeeds. Any exception is logged and leaves the dialog
        /// open.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                MigrationConfig.IsTurbo = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled;
                // A null mapping list is replaced with an empty one, so the serialized
                // MigrationConfig carries a list rather than null.
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ??
                                                    new List<SKPeopleOrGroupInfo>();
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.CanAddNonExistingMembers = SlackGlobalSettingsViewModel.CanAddNonExistingMembers;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.NoOfDays = SlackGlobalSettingsViewModel.NoOfDays;

                // Must finish before the loop because CreateSkChannelMigrationInfo looks up each
                // channel's conversation in SlackConversations.
                await FetchSlackConversationsAsync();
                foreach (var item in ScheduledItems)
                {
                    item.ModifiedOn = DateTime.Now;
                    // Only channel migrations rewrite the channel data. It is rebuilt on each pass
                    // of the loop, so every item receives the same channel list and the same
                    // SelectedSourceItems.
                    if (!_slackToTeamsAdditionalInfo.IsContentMigration)
                    {
                        _slackToTeamsAdditionalInfo.SlackMigrationInfo.ChannelMigrationInfos = SlackConfigurationViewModel.ChannelResources.Select(CreateSkChannelMigrationInfo).ToList();
                        item.SelectedSourceItems = JsonConvert.SerializeObject(SlackConfigurationViewModel.ChannelResources.Select(s => CreateChannelConfiguredResource(s)));
                    }
                    item.AditionalInfo =
                        JsonConvert.SerializeObject(_slackToTeamsAdditionalInfo);
                    // The whole MigrationConfig, including the updated IsTurbo flag and mappings,
                    // is stored on each item.
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                }
                var migrationHistory = IoC.Get<IMigrationHistoryManager>();
                await migrationHistory.UpdateScheduleItemsAsync(ScheduledItems);
                // This is sent without the extra flag that Close passes, which distinguishes
                // closing after a save from a plain close.
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType()));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reverse of CreateChannel, used when saving. An empty description on the resource falls
        /// back to the inner channel's description. For example, "" and "General chat" saves as
        /// "General chat".
        /// </summary>
        private ChannelConfiguredResource CreateChannelConfiguredResource(ChannelResource s)
        {
            return new ChannelConfiguredResource()
            {
                id = s.Resource.Id,
                ChannelName = s.Resource.DisplayName,
                Description = string.IsNullOrEmpty(s.Description) ? s.Resource.Description : s.Description,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs,
                CanMigrateFiles = s.CanMigrateFiles,
                DestinationName = s.DestName,
                KindOfChannel = s.KindOfChannel,
                CanMigrate = s.CanMigrate,
            };
        }

        /// <summary>
        /// Describes the target Teams channel using the destination name, the description, the kind
        /// and the saved team id. It pairs that with the Slack conversation that has the same id.
        /// If no conversation matches, the cast of null leaves Conversation as null.
        /// </summary>
        private SKChannelMigrationInfo CreateSkChannelMigrationInfo(ChannelResource slackChannelResource)
        {
            return new SKChannelMigrationInfo()
            {
                Channel = new SKChannel()
                {
                    DisplayName = slackChannelResource.DestName,
                    Description = slackChannelResource.Description,
                    KindOfChannel = slackChannelResource.KindOfChannel,
                    TeamId = _slackToTeamsAdditionalInfo.SlackMigrationInfo.Team.Id
                },
                Conversation = (SlackConversation) GetSlackConversationById(slackChannelResource.Id),
                CanMigrateConversationsAsPosts = slackChannelResource.CanMigrateConversations,
                CanMigrateFiles = slackChannelResource.CanMigrateFiles
            };
        }

        /// <summary>
        /// The client call is synchronous, so it runs on a thread-pool thread to keep the UI
        /// responsive. It requests both public and private channels. The client is disposed once
        /// the list is returned. A failure is logged, and SlackConversations keeps its previous
        /// value.
        /// </summary>
        private async Task FetchSlackConversationsAsync()
        {
            try
            {
                using (var client = new SlackClient(_slackToTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection))
                {
                    SlackConversations = await Task.Run(() => client.GetConversations<SlackChannel>("public_channel,private_channel"));
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        private SlackChannel GetSlackConversationById(string id)
        {
            // Returns the first conversation whose id matches exactly, or null when none does.
            return SlackConversations.FirstOrDefault(s => s.Id.Equals(id));
        }

        /// <summary>
        /// Updates the wizard header flags for the screen being opened. StartMigration is skipped
        /// because it has no step. Moving backward only moves the active marker. Moving forward, or
        /// to the same step, also enables the target step and marks the step before it completed.
        /// For example, going from Mappings (step 1) to Global Settings (step 2) in content mode
        /// enables and activates step 2 and completes step 1.
        /// </summary>
        private void ActivateScreen(SlackContentsToTeamsScreen screenName)
        {
            if (screenName != SlackContentsToTeamsScreen.StartMigration)
            {
                // CurrentScreenNumber still holds the screen being left, so this test tells
                // whether the user is moving backward.
                if (GetStepNumberByScreenName((SlackContentsToTeamsScreen)CurrentScreenNumber) > WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == screenName.ToString()).StepNumber)
                {
                    foreach (var item in WizardInfoViewModel.WizardSteps)
                    {
                        item.IsActive = item.StepNumber == GetStepNumberByScreenName(screenName);
                        if (item.IsActive && item.StepNumber > 1)
                        {
                            // Step numbers start at 1 and the list is in step order, so index
                            // StepNumber - 2 is the previous step.
                            WizardInfoViewModel.WizardSteps[item.StepNumber - 2].LineBrush = new SolidColorBrush(Colors.White);
                        }
                    }
                }
                else
                {
                    foreach (var item in WizardInfoViewModel.WizardSteps)
                    {
                        // A step that is already enabled stays enabled. Steps reached earlier
                        // therefore remain clickable when the user jumps forward again.
                        if (!item.IsEnabled)
                        {
                            item.IsEnabled = item.StepNumber == GetStepNumberByScreenName(screenName);
                        }

                        item.IsActive = item.StepNumber == GetStepNumberByScreenName(screenName);
                        if (item.IsActive && item.StepNumber > 1)
                        {
                            var previousStep = WizardInfoViewModel.WizardSteps[item.StepNumber - 2];
                            previousStep.LineBrush = new SolidColorBrush(Colors.White);
                            previousStep.IsCompleted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a screen into its step number by matching the enum name. A screen with no step
        /// throws, such as ChannelConfiguration in content mode.
        /// </summary>
        private int GetStepNumberByScreenName(SlackContentsToTeamsScreen teamsToTeamsContentScreen)
        {
            return WizardInfoViewModel.WizardSteps
                   .FirstOrDefault(s => s.TeamScreenName == teamsToTeamsContentScreen.ToString())
                   .StepNumber;
        }

        /// <summary>
        /// Steps by enum value rather than step number, so the next screen is the member whose
        /// value is one above or below the current one.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            NavigateToScreen((SlackContentsToTeamsScreen)(isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1));
        }

        /// <summary>
        /// Messages for other wizards are ignored by comparing ViewModelId. A screen name takes
        /// precedence, and the screen number is used only when no name is given.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                CollapseAllControls();
                if (string.IsNullOrEmpty(message.ScreenName))
                    NavigateToScreen((SlackContentsToTeamsScreen)message.ScreenNumber);
                else
                    NavigateToScreen(GetScreenNameByName(message.ScreenName));
            }
        }

        /// <summary>
        /// Hides every panel before a new screen is shown, so only the target panel ends up
        /// visible.
        /// </summary>
        private void CollapseAllControls()
        {
            MappingsViewModelVisibility = GlobalSettingsViewModelVisibility = SlackToTeamsReviewViewModelVisibility = SlackConfigurationViewModelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The name must match one of the wizard steps. Otherwise TryParse receives null, fails,
        /// and the enum's default value is returned.
        /// </summary>
        private SlackContentsToTeamsScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name)?.TeamScreenName, out SlackContentsToTeamsScreen slackContentToTeamsScreen);
            return slackContentToTeamsScreen;
        }

        #endregion

        #region Button Clicks
        /// <summary>
        /// The trailing true marks this as a plain close, unlike the message sent after a
        /// successful save.
        /// </summary>
        public void Close()
        {
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), true));
        }

        #endregion
        #region Busy Handler
        /// <summary>
        /// Busy state from child screens with the same ViewModelId drives this screen's IsBusy
        /// indicator.
        /// </summary>
        public void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
            }
        }
        #endregion

        #endregion
    }
}
