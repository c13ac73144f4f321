/*
 * Backs the Slack users step of a migration wizard: it holds the selectable Slack users, opens a
 * settings panel for one user's conversations, and checks the selection before moving on.
 * OpenUsersGroupsSettings builds a connection that acts as the chosen user and creates a fresh
 * SlackUserGroupSettingsViewModel, which loads that user's conversations. NavigateToNextScreen
 * first loads conversations for selected users that have none, reusing the same settings view
 * model. It publishes a NavigationMessage only when every selected user has some conversations.
 * The settings view model is shared state: Handle clears it when a close message for the same
 * parent arrives, and later calls create a new one.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackUsersConfigurationExplorer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Services.Extensions;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Slack;
    using Cyrenex.SPMigrator.WPF.App.Messages;
    using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackToTeamsChatControls;
    using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackUserGroupSettings;

    /// <summary>
    /// The slack users migration view model.
    /// </summary>
    public class SlackTeamsUsersConfigurationViewModel : BaseWidgetScreen,
        IHandle<CloseAddDialogMessage>
    {
        /// <summary>
        /// The user settings visibility.
        /// </summary>
        private Visibility userSettingsVisibility = Visibility.Collapsed;

        /// <summary>
        /// The previous btn visibility.
        /// </summary>
        private Visibility previousBtnVisibility = Visibility.Visible;

        /// <summary>
        /// The delay timer.
        /// </summary>
        private Timer delayTimer;

        private SlackConnection slackConnection;

        private SlackUserGroupSettingsViewModel slackUserGroupSettingsViewModel;

        private BindableCollection<SlackUserViewModel> slackUsers;

        private bool isSlackUserConversationError;

        private string _conversationValidationErrorMessage;

        /// <summary>
        /// The event aggregator subscription routes CloseAddDialogMessage to Handle. A null user
        /// list becomes an empty collection, and HasItems reflects only the list passed in here,
        /// not later changes to SlackUsers.
        /// </summary>
        public SlackTeamsUsersConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId, int nextScreenNumber, SlackConnection slackConnection, List<SlackUserViewModel> slackUsers = null)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            this.NextScreenNumber = nextScreenNumber;
            this.ParentViewModelId = parentId;
            this.EventAggregator.Subscribe(this);

            this.delayTimer = new Timer(600);

            this.SlackUsers = new BindableCollection<SlackUserViewModel>(slackUsers ?? new List<SlackUserViewModel>());
            this.EncryptionService = new EncryptionService(SKConstant.EncryptionKey, this.MigrationConfig);
            this.SlackConnection = slackConnection;
            this.HasItems = this.SlackUsers.Any();
        }

        /// <summary>
        /// Gets or sets the user settings visibility.
        /// </summary>
        public Visibility UserSettingsVisibility
        {
            get
            {
                return this.userSettingsVisibility;
            }

            set
            {
                this.userSettingsVisibility = value;
                this.NotifyOfPropertyChange(() => this.UserSettingsVisibility);
            }
        }

        /// <summary>
        /// Gets or sets the current resource.
        /// </summary>
        public SlackUserViewModel CurrentResource { get; set; }

        /// <summary>
        /// Gets or sets the previous btn visibility.
        /// </summary>
        public Visibility PreviousBtnVisibility
        {
            get
            {
                return this.previousBtnVisibility;
            }

            set
            {
                this.previousBtnVisibility = value;
                this.NotifyOfPropertyChange(() => this.PreviousBtnVisibility);
            }
        }

        public SlackConnection SlackConnection
        {
            get
            {
                return this.slackConnection;
            }

            set
            {
                this.slackConnection = value;
                this.NotifyOfPropertyChange(() => this.SlackConnection);
            }
        }

        public SlackUserGroupSettingsViewModel SlackUserGroupSettingsViewModel
        {
            get
            {
                return this.slackUserGroupSettingsViewModel;
            }

            set
            {
                this.slackUserGroupSettingsViewModel = value;
                this.NotifyOfPropertyChange(() => this.SlackUserGroupSettingsViewModel);
            }
        }

        public BindableCollection<SlackUserViewModel> SlackUsers
        {
            get
            {
                return this.slackUsers;
            }

            set
            {
                this.slackUsers = value;
                this.NotifyOfPropertyChange(() => this.SlackUsers);
            }
        }

        private EncryptionService EncryptionService { get; set; }

        public bool IsSlackUserConversationError
        {
            get => this.isSlackUserConversationError;

            set
            {
                this.isSlackUserConversationError = value;
                this.NotifyOfPropertyChange(() => this.IsSlackUserConversationError);
            }
        }

        public string ConversationValidationErrorMessage
        {
            get => this._conversationValidationErrorMessage;
            set
            {
                this._conversationValidationErrorMessage = value;
                this.NotifyOfPropertyChange(() => this.ConversationValidationErrorMessage);
            }
        }

        /// <summary>
        /// Called on open user settings.
        /// </summary>
        /// <param name="slackUserResource">The Slack User resource.</param>
        /// <returns>Open users groups settings.</returns>
        public async Task OpenUsersGroupsSettings(SlackUserViewModel slackUserResource)
        {
            try
            {
                // Busy is set here and again inside LoadUsersGroupsConfiguration, whose own
                // finally clears it first; this finally clears it again after the load finishes or
                // fails.
                this.SetBusy(true);
                // The panel is shown before loading starts and stays visible even if the load
                // throws; Handle hides it when the settings dialog closes.
                this.UserSettingsVisibility = Visibility.Visible;
                var selectedUserConncetion = this.PrepareSelectedSlackUserConnection(slackUserResource);

                await this.LoadUsersGroupsConfiguration(slackUserResource, selectedUserConncetion);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the awaiting caller always sees a
                // completed task.
                this.MigrationConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        private SlackConnection PrepareSelectedSlackUserConnection(SlackUserViewModel selectedSlackUser)
        {
            // A null user, or the connection's own admin user, needs no substitution, so the
            // shared connection is returned unchanged.
            if (selectedSlackUser == null || selectedSlackUser.Id == this.SlackConnection.AdminUser.Id)
            {
                return this.SlackConnection;
            }
            else
            {
                // Otherwise the copy returned by CloneObject, not this.SlackConnection, receives
                // the selected user's token, email, id, name and profile as its admin user. For
                // example, selecting user U2 while the admin is U1 yields a connection whose
                // AdminUser.Id is U2.
                var selectedSlackUserConnection = this.SlackConnection.CloneObject();
                selectedSlackUserConnection.AdminUser.AccessToken = selectedSlackUser.AccessToken;
                selectedSlackUserConnection.AdminUser.Email = selectedSlackUser.Email;
                selectedSlackUserConnection.AdminUser.Id = selectedSlackUser.Id;
                selectedSlackUserConnection.AdminUser.Name = selectedSlackUser.Name;
                selectedSlackUserConnection.AdminUser.Profile = selectedSlackUser.Profile;

                return selectedSlackUserConnection;
            }
        }

        private async Task LoadUsersGroupsConfiguration(SlackUserViewModel selectedSlackUser, SlackConnection selectedUserConncetion)
        {
            try
            {
                this.SetBusy(true);
                // Each call builds a new settings view model, replacing any earlier one. It is
                // assigned, and the change notification raised, before the pause and the load, so
                // bindings receive the new instance first.
                this.SlackUserGroupSettingsViewModel = new SlackUserGroupSettingsViewModel(this.EventAggregator, this.MigrationBaseFactory, this.ParentViewModelId, 5);
                await Task.Delay(100);

                await this.SlackUserGroupSettingsViewModel.LoadConversations(selectedUserConncetion, selectedSlackUser, false);
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Returns true when validation fails, that is, when at least one selected user still has
        /// neither user nor group conversations after loading. With no selected users it returns
        /// false.
        /// </summary>
        private async Task<bool> EnsureSelectedSlackUsersHaveConversationsAsync()
        {
            var selectedUsers = this.SlackUsers.Where(u => u.IsSelected).ToList();

            // An instance is created only when none exists, for instance after Handle has cleared
            // it, because the loads below need one.
            if (this.SlackUserGroupSettingsViewModel == null)
            {
                this.SlackUserGroupSettingsViewModel = new SlackUserGroupSettingsViewModel(
                    this.EventAggregator,
                    this.MigrationBaseFactory,
                    this.ParentViewModelId,
                    5);
            }

            foreach (var user in selectedUsers)
            {
                // Only users lacking both lists are loaded; a user with group conversations but no
                // user conversations is left alone. A null list counts as empty.
                bool missingBoth =
                    (user.UserConversations == null || !user.UserConversations.Any()) &&
                    (user.GroupConversations == null || !user.GroupConversations.Any());

                if (missingBoth)
                {
                    var selectedUserConnection = this.PrepareSelectedSlackUserConnection(user);
                    // Loads run one after another, each through a connection acting as that user.
                    // The check below reads every user's lists again, so a user whose load leaves
                    // both lists empty still counts as invalid.
                    await this.SlackUserGroupSettingsViewModel.LoadConversations(selectedUserConnection, user, true);
                }
            }

            // Example: with three selected users, one having only group conversations, one filled
            // by its load and one still empty afterwards, the result is true because of the third.
            bool hasInvalidUsers = selectedUsers.Any(u =>
                (u.UserConversations == null || !u.UserConversations.Any()) &&
                (u.GroupConversations == null || !u.GroupConversations.Any()));

            if (hasInvalidUsers)
            {
                // The message is assigned only on failure; a passing check leaves its text as it
                // was.
                ConversationValidationErrorMessage = "Please check. One or more selected users do not have user conversations or group conversations. Deselect them to move forward.";
            }

            return hasInvalidUsers;
        }

        /// <summary>
        /// Called to navigate to the next screen.
        /// </summary>
        public async void NavigateToNextScreen()
        {
            // As an async void method nothing can await it, so every exception is caught and
            // logged here. The early return on failure still runs the finally that clears busy.
            try
            {
                this.SetBusy(true);

                // The flag keeps this result until a later call passes or Handle resets it.
                this.IsSlackUserConversationError = await this.EnsureSelectedSlackUsersHaveConversationsAsync();

                if (this.IsSlackUserConversationError)
                {
                    return;
                }

                // The message names the target by the NextScreenNumber given to the constructor
                // and by the parent id.
                this.EventAggregator.PublishOnCurrentThread(
                    new NavigationMessage()
                    { ScreenNumber = this.NextScreenNumber, ViewModelId = this.ParentViewModelId });
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex, string.Empty);
            }
            finally
            {
                this.SetBusy(false);
            }
        }

        public void Handle(CloseAddDialogMessage message)
        {
            // Only messages carrying this wizard's parent id are handled; null messages and all
            // others are ignored.
            if (message != null && message.ViewModelId == this.ParentViewModelId)
            {
                // The error reset and panel hiding happen only when the closed dialog is the
                // settings view model and an instance currently exists.
                if (message.DialogType == typeof(SlackUserGroupSettingsViewModel))
                {
                    if (this.SlackUserGroupSettingsViewModel != null)
                    {
                        this.IsSlackUserConversationError = false;
                        this.UserSettingsVisibility = Visibility.Collapsed;
                    }
                }

                // For any dialog type under the same parent id, the settings view model is
                // dropped, so the next open or validation creates a fresh one.
                this.SlackUserGroupSettingsViewModel = null;
            }
        }
    }
}
