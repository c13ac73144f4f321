/*
 * Edits the stored settings of an already scheduled Slack-to-Teams chat migration and saves them
 * back. The constructor restores chats, people mappings and extra settings from JSON kept on the
 * first scheduled item and the master item. It then drives a four-step wizard: Mappings, Chat
 * Configurations, Global Settings and Review. Each child view model is built on its first visit.
 * Navigation arrives through NavigationMessage or NavigateToNextScreen, and both end in
 * NavigateToScreen. When that method reaches StartMigration, UpdateScheduleItems copies the edited
 * values into every scheduled item, persists them through the migration history manager and asks
 * the parent to close the dialog.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using Application = System.Windows.Application;
using System.Windows.Media;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Implements IHandle for NavigationMessage and BusyMessage, but handles only messages whose
    /// ViewModelId matches this instance's ViewModelId. Other open wizards on the same
    /// EventAggregator therefore do not drive this one.
    /// </summary>
    public class SlackConversationSettingsViewModel : SettingsBaseScreen, IHandle<NavigationMessage>, IHandle<BusyMessage>
    {
        /// <summary>
        /// All four panel visibilities start collapsed. CollapseAllControls resets them before each
        /// navigation, so only the panel chosen in NavigateToScreen ends up visible.
        /// </summary>
        private Visibility slackConfigurationViewModelVisibility = Visibility.Collapsed;
        private Visibility globalSettingsViewModelVisibility = Visibility.Collapsed;
        /// <summary>
        /// Kept only for its PeopleInfo JSON, which seeds the people and group mappings in
        /// DeserializeObjects.
        /// </summary>
        private ScheduleMasterItem _scheduleMasterItem;
        private Visibility groupsConfigurationVisibility = Visibility.Collapsed;
        private Visibility slackToTeamsReviewViewModelVisibility = Visibility.Collapsed;
        /// <summary>
        /// Deserialized from the first scheduled item's AditionalInfo. UpdateScheduleItems writes
        /// the edited global settings back into this one instance and serializes it into every
        /// scheduled item.
        /// </summary>
        private SlackToTeamsAdditionalInfo _slackToTeamsAdditionalInfo;
        private SlackGlobalSettingsViewModel slackGlobalSettingsViewModel;
        private SlackToTeamsReviewViewModel slackToTeamsReviewViewModel;
        private GroupsConfigurationViewModel groupsConfigurationViewModel;

        public SlackGlobalSettingsViewModel SlackGlobalSettingsViewModel
        {
            get => slackGlobalSettingsViewModel; set
            {
                slackGlobalSettingsViewModel = value; NotifyOfPropertyChange(() => SlackGlobalSettingsViewModel);
            }
        }

        public Visibility SlackConfigurationViewModelVisibility
        {
            get => slackConfigurationViewModelVisibility;
            set
            {
                slackConfigurationViewModelVisibility = value; NotifyOfPropertyChange(() => SlackConfigurationViewModelVisibility);
            }
        }

        public Visibility GlobalSettingsViewModelVisibility
        {
            get => globalSettingsViewModelVisibility;
            set
            {
                globalSettingsViewModelVisibility = value; NotifyOfPropertyChange(() => GlobalSettingsViewModelVisibility);
            }
        }

        public SlackToTeamsReviewViewModel SlackToTeamsReviewViewModel
        {
            get => slackToTeamsReviewViewModel; set
            {
                slackToTeamsReviewViewModel = value; NotifyOfPropertyChange(() => SlackToTeamsReviewViewModel);
            }
        }

        public GroupsConfigurationViewModel GroupsConfigurationViewModel
        {
            get => groupsConfigurationViewModel;
            set
            {
                groupsConfigurationViewModel = value; NotifyOfPropertyChange(() => GroupsConfigurationViewModel);
            }
        }

        public Visibility GroupsConfigurationVisibility
        {
            get => groupsConfigurationVisibility; set
            {
                groupsConfigurationVisibility = value; NotifyOfPropertyChange(() => GroupsConfigurationVisibility);
            }
        }
        public Visibility SlackToTeamsReviewViewModelVisibility
        {
            get => slackToTeamsReviewViewModelVisibility; set
            {
                slackToTeamsReviewViewModelVisibility = value; NotifyOfPropertyChange(() => SlackToTeamsReviewViewModelVisibility);
            }
        }
        private ContentMigrationInputPackage _contentMigrationInputPackage;
        /// <summary>
        /// Conversation view models built from the first item's SelectedSourceItems. They seed the
        /// group configuration screen and are iterated again on save, where each one's CanMigrate
        /// flag is overwritten.
        /// </summary>
        private List<SlackConversationViewModel> _skChats;
        /// <summary>
        /// DeserializeObjects must run before the wizard view model is built, because it fills
        /// MigrationConfig mappings and the child screens' inputs. The wizard must exist before
        /// NavigateToScreen, because ActivateScreen reads its steps. NavigateToScreen is async
        /// void, so the constructor returns at its first await while Mappings is still loading.
        /// </summary>
        public SlackConversationSettingsViewModel(ScheduleMasterItem scheduleMasterItem,
            List<ScheduledItem> scheduledItems, Guid parentId)
            : base(scheduledItems, parentId)
        {
            _scheduleMasterItem = scheduleMasterItem;
            ScheduledItems = scheduledItems;
            DeserializeObjects();
            WizardInfoViewModel = new WizardInfoViewModel(EventAggregator, GetWizardSteps(), MigrationModule.Slack_To_Teams, ViewModelId, MigrationConfig, true);
            NavigateToScreen(SlackToTeamsChatMigrationScreen.Mappings);            
        }

        /// <summary>
        /// Sets CurrentScreenNumber to GroupConfiguration as a side effect. The first
        /// ActivateScreen call for Mappings then compares step 2 with step 1, takes the backward
        /// branch and only marks Mappings active.
        /// </summary>
        private List<WizardStep> GetWizardSteps()
        {
            CurrentScreenNumber = (int)SlackToTeamsChatMigrationScreen.GroupConfiguration;
            return new List<WizardStep>
            {
                new WizardStep
                {
                    // StepNumber values must equal list position plus one, because ActivateScreen
                    // reaches the previous step with WizardSteps[StepNumber - 2]. TeamScreenName
                    // holds the enum member name, which GetStepNumberByScreenName and
                    // GetScreenNameByName match as strings.
                    Title = "Mappings",
                    Description = "Plan your mappings",
                    StepNumber = 1,
                    TeamScreenName = SlackToTeamsChatMigrationScreen.Mappings.ToString()
                },
                new WizardStep
                {
                    Title = "Chat Configurations",
                    Description = "Plan your chat configurations",
                    StepNumber = 2,TeamScreenName = SlackToTeamsChatMigrationScreen.GroupConfiguration.ToString()
                },
                new WizardStep
                {
                    Title = "Global Settings",
                     Description = "Plan your global settings",
                    StepNumber = 3,
                    TeamScreenName = SlackToTeamsChatMigrationScreen.GlobalSettings.ToString()
                },               
                new WizardStep
                {
                    Title = "Review",
                    Description = "Review and start your migration",
                    StepNumber = 4,
                    TeamScreenName = SlackToTeamsChatMigrationScreen.ReviewScreen.ToString(),IsLastRecord=true
                }
            };
        }

        /// <summary>
        /// Reads only ScheduledItems[0]; its chat list and additional info are later written to
        /// every item. An empty list or bad JSON throws here, and the exception is logged and
        /// swallowed. The fields then stay null, and later screens fail inside NavigateToScreen's
        /// own catch.
        /// </summary>
        private void DeserializeObjects()
        {
            try
            {
                var scheduledItem = ScheduledItems[0];
                _slackToTeamsAdditionalInfo = JsonConvert.DeserializeObject<SlackToTeamsAdditionalInfo>(scheduledItem.AditionalInfo);
                // The stored JSON is read as a list of SKChannelMigrationInfo, and only each
                // entry's Conversation is used to build the view models.
                _skChats = JsonConvert.DeserializeObject<List<SKChannelMigrationInfo>>(ScheduledItems[0].SelectedSourceItems).
                    Select(s => CreateConversationsViewModel(s.Conversation)).ToList();
                // These mappings from the master item are replaced once the Mappings screen has
                // loaded its own list.
                MigrationConfig.PeopleOrGroupMappings = JsonConvert.DeserializeObject<List<SKPeopleOrGroupInfo>>(_scheduleMasterItem.PeopleInfo);
                _contentMigrationInputPackage = new ContentMigrationInputPackage
                {
                    SourceConnetion = MigrationConfig.SourceConnection,
                    TargetConnection = MigrationConfig.DestinationConnection
                };
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }

        }
        /// <summary>
        /// Copies the conversation's identity, type flags, members and creation value. MembersIds
        /// stays null, not an empty list, when Members is null.
        /// </summary>
        private SlackConversationViewModel CreateConversationsViewModel(SlackConversation s)
        {
            var chat = new SlackConversationViewModel
            {
                Id = s.Id,
                IsIM = s.IsIm,
                IsMPIM = s.IsMPIM,
                Name = s.Name,
                Members = s.Members,
                Created = s.Created,
                MembersIds = s.Members != null ? s.Members.Select(member => member.Id).ToList() : null
            };
            return chat;
        }

        /// <summary>
        /// As async void, this method cannot be awaited and must contain its own errors; any
        /// exception is logged here. The finally block always records the requested screen as
        /// current and clears IsBusy, even when building the screen failed.
        /// </summary>
        private async void NavigateToScreen(SlackToTeamsChatMigrationScreen screenName)
        {
            try
            {
                IsBusy = true;
                // Runs before CurrentScreenNumber is updated, so ActivateScreen compares the
                // previous screen with the requested one to decide between a backward and a
                // forward move.
                ActivateScreen(screenName);
                switch (screenName)
                {
                    case SlackToTeamsChatMigrationScreen.Mappings:
                        // The view model is created once and reused, but FillMappingsFromSettings
                        // and LoadContent run on every visit to this screen.
                        if (MappingsViewModel == null)
                        {
                            MappingsViewModel = new MappingsViewModel(ViewModelId, EventAggregator,
                                SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null,
                                    MigrationBaseFactory),
                                SPContentFactory(MigrationConfig?.DestinationConnection,
                                    MigrationConfig.DestinationConnection?.SiteUrl, MigrationBaseFactory),
                                MigrationBaseFactory, (int)SlackToTeamsChatMigrationScreen.Mappings,
                                (int)SlackToTeamsChatMigrationScreen.GroupConfiguration, true,
                                _slackToTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection, false)
                            {
                                PermissionMsVisibility = Visibility.Collapsed,
                                HeaderDescription = "Perform User & Group mappings to handle unresolved users, if any."
                            };
                        }

                        // The Previous button is hidden only when the stored info flags a content
                        // migration; otherwise its visibility is left as MappingsViewModel sets
                        // it.
                        if (_slackToTeamsAdditionalInfo.IsContentMigration)
                            MappingsViewModel.PreviousBtnVisibility = Visibility.Collapsed;
                        MappingsViewModel.FillMappingsFromSettings();
                        await MappingsViewModel.LoadContent();
                        // From here on the dialog's loaded mappings, not the PeopleInfo ones, are
                        // the config's mappings.
                        MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings;
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchSourceUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SearchDestUsersOrGroups(string.Empty);
                        MappingsViewModel.UsersGrpsMappingDialogView.SetEmptyUserorGroup();
                        MappingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.GroupConfiguration:
                        // Creation, fetching destination chats and loading the groups happen only
                        // on the first visit, so edits to the groups survive moving back and
                        // forth. The destination chats fetched here are matched against MPIM names
                        // on save.
                        if (GroupsConfigurationViewModel == null)
                        {
                            GroupsConfigurationViewModel = new GroupsConfigurationViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                            SPContentFactory(MigrationBaseFactory.MigrationConfig.SourceConnection, null, MigrationBaseFactory),
                                    SPContentFactory(MigrationConfig?.DestinationConnection, MigrationConfig?.DestinationConnection?.SiteUrl, MigrationBaseFactory)
                                , (int)SlackToTeamsChatMigrationScreen.GroupConfiguration, _slackToTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection);
                            await GroupsConfigurationViewModel.FetchDestinationChats();
                            GroupsConfigurationViewModel.LoadGroups(_skChats);
                        }

                        GroupsConfigurationVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.GlobalSettings:
                        // Seeded from the stored additional info only when first created; later
                        // visits keep whatever the user changed.
                        if (SlackGlobalSettingsViewModel == null)
                        {
                            SlackGlobalSettingsViewModel = new SlackGlobalSettingsViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                                (int)SlackToTeamsChatMigrationScreen.GlobalSettings, HasAzureConection)
                            {
                                ImportCopyOptionsMessage = _slackToTeamsAdditionalInfo.SlackMigrationInfo.ImportOptions,
                                ContentMigrationTemplateMessage = _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationTemplate,
                                IsFromSettings = true,
                                TurboModeVisibility = Visibility.Collapsed,
                                SiteObjectsVisibility = Visibility.Collapsed,
                                CanShowMigratedFromMsg = _slackToTeamsAdditionalInfo.SlackMigrationInfo.CanShowMigratedFromMsg,
                                IsIncrementalLoadEnabled = _slackToTeamsAdditionalInfo.SlackMigrationInfo.IsIncrementalLoadEnabled,
                                MigrationStartDate = _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationStartDate,
                                NoOfDays = _slackToTeamsAdditionalInfo.SlackMigrationInfo.NoOfDays
                            };
                        }

                        GlobalSettingsViewModelVisibility = Visibility.Visible;
                        break;
                    case SlackToTeamsChatMigrationScreen.ReviewScreen:
                        // Rebuilt on every visit so the summary reflects the current settings. It
                        // reads GroupsConfigurationViewModel, which is null if the Chat
                        // Configurations screen was never opened; the resulting exception is
                        // logged by the catch below.
                        SlackToTeamsReviewViewModel = new SlackToTeamsReviewViewModel(EventAggregator, MigrationBaseFactory, ViewModelId,
                             (int)SlackToTeamsChatMigrationScreen.ReviewScreen, SlackGlobalSettingsViewModel);
                        SlackToTeamsReviewViewModel.IsFromSettings = true;
                        SlackToTeamsReviewViewModel.PrepareGeneralSettings();
                        // One summary line per configured group conversation, taken from its
                        // ActionDescription.
                        SlackToTeamsReviewViewModel.ChatConfigurationsSummary = GroupsConfigurationViewModel.GrpsConversations.Select(s => s.ActionDescription).ToList();
                        SlackToTeamsReviewViewModelVisibility = Visibility.Visible;
                        break;
                    // ActivateScreen leaves the wizard steps untouched for this screen; the save
                    // runs and CurrentScreenNumber still becomes StartMigration in the finally
                    // block.
                    case SlackToTeamsChatMigrationScreen.StartMigration:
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
        /// Copies the edited settings into the shared additional info, rebuilds each scheduled
        /// item's chat list, and saves all items in one call. Turbo mode is forced off, and null
        /// mappings are stored as an empty list.
        /// </summary>
        private async Task UpdateScheduleItems()
        {
            try
            {
                MigrationConfig.IsTurbo = false;                
                MigrationConfig.PeopleOrGroupMappings = MappingsViewModel.UsersGrpsMappingDialogView.PeopleOrGroupMappings ?? new List<SKPeopleOrGroupInfo>();
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationTemplate = SlackGlobalSettingsViewModel.ContentMigrationTemplateMessage;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.ImportOptions = SlackGlobalSettingsViewModel.ImportCopyOptionsMessage;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.CanShowMigratedFromMsg = SlackGlobalSettingsViewModel.CanShowMigratedFromMsg;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.IsIncrementalLoadEnabled = SlackGlobalSettingsViewModel.IsIncrementalLoadEnabled;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.MigrationStartDate = SlackGlobalSettingsViewModel.MigrationStartDate;
                _slackToTeamsAdditionalInfo.SlackMigrationInfo.NoOfDays = SlackGlobalSettingsViewModel.NoOfDays;
				// This first list is replaced at the start of each item's loop, so every item gets
				// its own freshly built list.
				var skChatMigrationInfo = new List<SKChatMigrationInfo>();
                foreach (var item in ScheduledItems)
                {
                    // Stamped with local time, not UTC.
                    item.ModifiedOn = DateTime.Now;
                    skChatMigrationInfo = new List<SKChatMigrationInfo>();
                    // Only Id, the two type flags and Name are copied into the saved conversation.
                    // A chat with no matching entry in GrpsConversations is left out of the saved
                    // list entirely.
                    foreach (var chat in _skChats)
                    {
                        var chatMigrationInfo = new SKChatMigrationInfo
                        {
                            Conversation = new SlackConversation
                            {
                                Id = chat.Id,
                                IsMPIM = chat.IsMPIM,
                                IsIm = chat.IsIM,
                                Name = chat.Name
                            }
                        };
                        var groupConfiguration = GroupsConfigurationViewModel.GrpsConversations.FirstOrDefault(s => s.Id == chat.Id);
                        if (groupConfiguration != null)
                        {
                            // The chained assignment updates both the in-memory view model and the
                            // record that will be serialized.
                            chat.CanMigrate = chatMigrationInfo.CanMigrate = groupConfiguration.CanMigrate;
                            // Only MPIM chats get a destination Chat. It is the fetched
                            // destination chat whose Topic matches DestName under EqualInvariant,
                            // or else a new SKChat carrying just that topic. Other chats leave
                            // Chat unset.
                            if (groupConfiguration.IsMPIM && GroupsConfigurationViewModel.DestinationChats != null)
                            {
                                var destChat = GroupsConfigurationViewModel.DestinationChats.FirstOrDefault(s => s.Topic.EqualInvariant(groupConfiguration.DestName));
                                chatMigrationInfo.Chat = destChat ?? new SKChat { Topic = groupConfiguration.DestName };
                            }

                            chatMigrationInfo.CanMigrateFiles = groupConfiguration.CanMigrateFiles;
                            chatMigrationInfo.CanMigrateConversationsAsPosts = groupConfiguration.CanMigrateConversations;
                            skChatMigrationInfo.Add(chatMigrationInfo);
                        }
                    }

                    // Serialized after the chat loop, so each item stores the full list built for
                    // it.
                    item.SelectedSourceItems = JsonConvert.SerializeObject(skChatMigrationInfo);
                    // The same additional info and MigrationConfig are serialized into every
                    // scheduled item.
                    item.AditionalInfo = JsonConvert.SerializeObject(_slackToTeamsAdditionalInfo);
                    item.MigrationConfig = JsonConvert.SerializeObject(MigrationConfig);
                }

                // The dialog is asked to close only after the save succeeds. If any step throws,
                // the error is logged and the dialog stays open.
                var migrationHistory = IoC.Get<IMigrationHistoryManager>();
                await migrationHistory.UpdateScheduleItemsAsync(ScheduledItems);
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType()));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Updates wizard step flags for the screen being entered. On a backward move, only
        /// IsActive and the previous step's line colour change. On a forward or same-step move, the
        /// target is also enabled if disabled, and the step before it is marked completed. Example:
        /// going from Mappings (1) to GroupConfiguration (2), 1 &gt; 2 is false, so step 2 becomes
        /// enabled and active, and step 1 turns white and is completed.
        /// </summary>
        private void ActivateScreen(SlackToTeamsChatMigrationScreen screenName)
        {
            if (screenName != SlackToTeamsChatMigrationScreen.StartMigration)
            {
                if (GetStepNumberByScreenName((SlackToTeamsChatMigrationScreen)CurrentScreenNumber) >
                    WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == screenName.ToString()).StepNumber)
                {
                    foreach (var wizardStep in WizardInfoViewModel.WizardSteps)
                    {
                        wizardStep.IsActive = wizardStep.StepNumber == GetStepNumberByScreenName(screenName);
                        if (wizardStep.IsActive && wizardStep.StepNumber > 1)
                        {
                            WizardInfoViewModel.WizardSteps[wizardStep.StepNumber - 2].LineBrush =
                                new SolidColorBrush(Colors.White);
                        }

                    }
                }
                else
                {
                    foreach (var wizardStep in WizardInfoViewModel.WizardSteps)
                    {
                        // Only disabled steps are reassigned, so a step enabled earlier is never
                        // disabled again.
                        if (!wizardStep.IsEnabled)
                        {
                            wizardStep.IsEnabled = wizardStep.StepNumber == GetStepNumberByScreenName(screenName);
                        }

                        wizardStep.IsActive = wizardStep.StepNumber == GetStepNumberByScreenName(screenName);
                        if (wizardStep.IsActive && wizardStep.StepNumber > 1)
                        {
                            var previousWizardStep = WizardInfoViewModel.WizardSteps[wizardStep.StepNumber - 2];
                            previousWizardStep.LineBrush =
                                new SolidColorBrush(Colors.White);
                            previousWizardStep.IsCompleted = true;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the enum's ToString against TeamScreenName. A screen with no wizard step, such
        /// as StartMigration, makes FirstOrDefault return null, and reading StepNumber then throws.
        /// </summary>
        private int GetStepNumberByScreenName(SlackToTeamsChatMigrationScreen teamsToTeamsContentScreen)
        {
            return WizardInfoViewModel.WizardSteps
                .FirstOrDefault(s => s.TeamScreenName == teamsToTeamsContentScreen.ToString()).StepNumber;
        }
        /// <summary>
        /// Steps one enum value up or down from CurrentScreenNumber, so the screen order follows
        /// the enum's numeric values, not the wizard list.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            CollapseAllControls();
            int nextScreenNumber = isPrevious ? CurrentScreenNumber - 1 : CurrentScreenNumber + 1;
            NavigateToScreen((SlackToTeamsChatMigrationScreen)nextScreenNumber);
        }

        /// <summary>
        /// A non-empty ScreenName takes priority over ScreenNumber. Other wizards' messages are
        /// ignored by the ViewModelId check.
        /// </summary>
        public void Handle(NavigationMessage message)
        {
            if (message == null || ViewModelId != message.ViewModelId)
            {
                return;
            }

            CollapseAllControls();
            var screenName = string.IsNullOrEmpty(message.ScreenName)
                ? (SlackToTeamsChatMigrationScreen)message.ScreenNumber
                : GetScreenNameByName(message.ScreenName);
            NavigateToScreen(screenName);
        }

        private void CollapseAllControls()
        {
            MappingsViewModelVisibility = GroupsConfigurationVisibility = SlackToTeamsReviewViewModelVisibility = GlobalSettingsViewModelVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// A name with no matching wizard step passes null to TryParse, which fails and yields the
        /// enum's default value.
        /// </summary>
        private SlackToTeamsChatMigrationScreen GetScreenNameByName(string name)
        {
            Enum.TryParse(
                WizardInfoViewModel.WizardSteps.FirstOrDefault(s => s.TeamScreenName == name)?.TeamScreenName,
                out SlackToTeamsChatMigrationScreen screenName);
            return screenName;
        }

        /// <summary>
        /// Publishes the close message with the extra true flag, unlike the close sent after a
        /// successful save.
        /// </summary>
        public void Close()
        {
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentId, GetType(), true));
        }
        /// <summary>
        /// Lets child view models sharing this ViewModelId switch the wizard's busy state.
        /// </summary>
        public void Handle(BusyMessage message)
        {
            if (message == null || ViewModelId != message.ViewModelId)
            {
                return;
            }

            IsBusy = message.IsBusy;
        }
    }
}
