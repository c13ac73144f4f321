/*
 * Backs a dialog that lists one Slack user's direct-message chats and multi-party chats on two
 * tabs, each with per-conversation and select-all checkboxes for migrating, migrating files and
 * migrating messages. LoadConversations either reuses lists already stored on the user view model
 * or fetches them through a SlackClient, splits them by IM and MPIM, and keeps full copies that
 * searching filters from. A shared _isSelectAllChecked flag guards the select-all and per-item
 * handlers so that one handler's property writes don't set off another. Typing restarts a timer
 * that runs the search, and Save writes the full lists back to the user before publishing a close
 * message.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Timers;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackToTeamsChatControls;


namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackUserGroupSettings
{
    /// <summary>
    /// SetBusy, HasItems, SearchText, NextScreenNumber, EventAggregator and ParentViewModelId are
    /// used here but not declared in this class.
    /// </summary>
    public class SlackUserGroupSettingsViewModel : BaseWidgetScreen
    {
        #region Variables declaration

        private SlackConnection slackConnection;
        private SlackUserViewModel slackUser;
        private BindableCollection<SlackConversationViewModel> grpConversations;
        private BindableCollection<SlackConversationViewModel> userConversations;
        private bool isSelectAllChecked;
        private bool isGroupsView;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so searches started by it
        /// run off the UI thread.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// An index of 1 means the groups tab, and any other value means the users tab.
        /// </summary>
        private int _tabSelectedIndex;
        /// <summary>
        /// The six named flags back the select-all properties. _isSelectAllChecked is not a
        /// checkbox state but a reentrancy guard: while it is true, every
        /// Migrate/Content/Conversation handler returns without doing anything.
        /// </summary>
        private bool isAllUsersSelected, _isSelectAllChecked, isAllUsersContentSelected, isAllUsersConversationsSelected,
            isAllGroupsSelected, isAllGroupsContentSelected, isAllGroupsConversationsSelected;
        /// <summary>
        /// Ensures the Elapsed handler is attached only once, on the first call to
        /// SearchTextChanged.
        /// </summary>
        private bool _isFirstTimeSearched;
        #endregion
        #region Properties

        public SlackConnection SlackConnection
        {
            get
            {
                return slackConnection;
            }
            set
            {
                slackConnection = value;
                NotifyOfPropertyChange(() => SlackConnection);
            }
        }

        public SlackUserViewModel SlackUser
        {
            get
            {
                return slackUser;
            }
            set
            {
                slackUser = value;
                NotifyOfPropertyChange(() => SlackUser);
            }
        }

        public BindableCollection<SlackConversationViewModel> GrpsConversations
        {
            get
            {
                return grpConversations;
            }
            set
            {
                grpConversations = value;
                NotifyOfPropertyChange(() => GrpsConversations);
            }
        }

        public BindableCollection<SlackConversationViewModel> UserConversations
        {
            get
            {
                return userConversations;
            }
            set
            {
                userConversations = value;
                NotifyOfPropertyChange(() => UserConversations);
            }
        }

        public bool IsGroupsView
        {
            get { return isGroupsView; }
            set
            {
                isGroupsView = value;
                NotifyOfPropertyChange(() => IsGroupsView);
            }
        }

        public int TabSelectedIndex
        {
            get => _tabSelectedIndex;
            set
            {
                _tabSelectedIndex = value;
                // IsGroupsView must change before ClearSearch, because SearchResources filters
                // whichever list IsGroupsView picks, so switching tabs resets the filter on the
                // tab now shown.
                IsGroupsView = value == 1;
                ClearSearch();
                NotifyOfPropertyChange(() => TabSelectedIndex);
            }
        }
        /// <summary>
        /// Both the user and group select-all properties call the same helpers, and those helpers
        /// act on the list chosen by IsGroupsView rather than on the list in the property's name.
        /// </summary>
        public bool CanMigrateUsersAllChecked
        {
            get { return isAllUsersSelected; }
            set
            {
                isAllUsersSelected = value;
                // The field is stored first. When MigrateChecked assigns this property, the guard
                // is already raised, so MigrateAllChecked returns without touching items and only
                // the checkbox value and its notification change.
                MigrateAllChecked(value);
                NotifyOfPropertyChange(() => CanMigrateUsersAllChecked);
            }
        }

        public bool CanMigrateUsersFilesAllChecked
        {
            get { return isAllUsersContentSelected; }
            set
            {
                isAllUsersContentSelected = value;
                ContentAllChecked(value);
                NotifyOfPropertyChange(() => CanMigrateUsersFilesAllChecked);
            }
        }

        public bool CanMigrateUsersConversationsAllChecked
        {
            get { return isAllUsersConversationsSelected; }
            set
            {
                isAllUsersConversationsSelected = value;
                ConversationsAllChecked(value);
                NotifyOfPropertyChange(() => CanMigrateUsersConversationsAllChecked);
            }
        }

        public bool CanMigrateGroupsAllChecked
        {
            get { return isAllGroupsSelected; }
            set
            {
                isAllGroupsSelected = value;
                MigrateAllChecked(value);
                NotifyOfPropertyChange(() => CanMigrateGroupsAllChecked);
            }
        }

        public bool CanMigrateGroupsFilesAllChecked
        {
            get { return isAllGroupsContentSelected; }
            set
            {
                isAllGroupsContentSelected = value;
                ContentAllChecked(value);
                NotifyOfPropertyChange(() => CanMigrateGroupsFilesAllChecked);
            }
        }

        public bool CanMigrateGroupsConversationsAllChecked
        {
            get { return isAllGroupsConversationsSelected; }
            set
            {
                isAllGroupsConversationsSelected = value;
                ConversationsAllChecked(value);
                NotifyOfPropertyChange(() => CanMigrateGroupsConversationsAllChecked);
            }
        }

        #endregion
        #region Constructor

        public SlackUserGroupSettingsViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId, int nextScreenNumber = 0) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            // The timer is neither subscribed nor started here; SearchTextChanged does both.
            delayTimer = new Timer(650); // delay in milliseconds
        }

        #endregion
        #region Methods

        /// <summary>
        /// Holds every fetched conversation, converted and sorted by name. It is only set on the
        /// fetch path, including items that end up on neither tab.
        /// </summary>
        private List<SlackConversationViewModel> _rawConversations = new List<SlackConversationViewModel>();
        private bool _isFirstLoadDone = false;
        // Store complete lists for both tabs
        private List<SlackConversationViewModel> _allUserConversations = new List<SlackConversationViewModel>();
        /// <summary>
        /// These unfiltered lists are what search filters from and what Save writes back, whereas
        /// UserConversations and GrpsConversations may hold only a filtered subset.
        /// </summary>
        private List<SlackConversationViewModel> _allGroupConversations = new List<SlackConversationViewModel>();

        /// <summary>
        /// selectedSlackUser is dereferenced at once, so it must not be null. Any exception is
        /// logged and the lists keep their earlier values. With isFromNavigate, fetched lists are
        /// stored on the user instead of updating HasItems and the checkbox states.
        /// </summary>
        public async Task LoadConversations(SlackConnection selectedUserConncetion, SlackUserViewModel selectedSlackUser, bool isFromNavigate = false)
        {
            SlackConnection = selectedUserConncetion;
            SlackUser = selectedSlackUser;
            try
            {
                SetBusy(true);
                // One non-empty list is enough to take the cached path; a user whose stored lists
                // are both empty or null is fetched again.
                if (selectedSlackUser.UserConversations?.Count > 0 ||  selectedSlackUser.GroupConversations?.Count > 0)
                {
                        // Load existing conversations from the selected user
                        UserConversations = new BindableCollection<SlackConversationViewModel>(
                            selectedSlackUser.UserConversations?.OrderBy(c => c.Name));
                        GrpsConversations = new BindableCollection<SlackConversationViewModel>(
                            selectedSlackUser.GroupConversations?.OrderBy(c => c.Name));

                        // Store the original lists
                        _allUserConversations = UserConversations.ToList();
                        // ToList copies the lists, so later filtering cannot shrink the master
                        // copies. The items are shared, though, so a checkbox change on a filtered
                        // item is also seen here and on the user's stored lists.
                        _allGroupConversations = GrpsConversations.ToList();

                        // Initialize checkbox states based on current selections
                        InitializeCheckboxStates();
                    }
                    else
                    {
                        var conversationsList = await FetchSlackConversations();

                        // For example, fetched chats named "b" and "a" become view models ordered
                        // "a", "b", each starting with CanMigrate true.
                        _rawConversations = conversationsList.Select(s => CreateConversationsViewModel(s)).OrderBy(s => s.Name).ToList();
                        conversationsList = null;

                        var imConversations = new List<SlackConversationViewModel>();
                        var mpImConversations = new List<SlackConversationViewModel>();
                        // IsIM is tested first, so an item flagged both ways goes only to the user
                        // list. Items flagged neither way stay in _rawConversations but show on
                        // neither tab.
                        foreach (var conversation in _rawConversations)
                        {
                            if (conversation.IsIM) imConversations.Add(conversation);
                            else if (conversation.IsMPIM) mpImConversations.Add(conversation);
                        }

                        _allUserConversations = imConversations;
                        _allGroupConversations = mpImConversations;

                        UserConversations = new BindableCollection<SlackConversationViewModel>(
                            imConversations.OrderBy(gc => gc.Name));
                        GrpsConversations = new BindableCollection<SlackConversationViewModel>(
                            mpImConversations.OrderBy(gc => gc.Name));

                        // Storing the results on SlackUser makes the next load for this user take
                        // the cached path.
                        if (isFromNavigate)
                        {
                            SlackUser.UserConversations = UserConversations.ToList();
                            SlackUser.GroupConversations = GrpsConversations.ToList();
                        }
                        else
                        {
                            // The count covers all raw conversations, including ones shown on
                            // neither tab.
                            HasItems = _rawConversations?.Count > 0;

                            InitializeCheckboxStates();
                        }

                        imConversations = null;
                        mpImConversations = null;
                    }
              
            }
            catch (Exception ex)
            {
                // For example, the exception thrown when the workspace returns no users ends here;
                // SetBusy(false) still runs afterwards.
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                SetBusy(false);                
            }            
        }


        /// <summary>
        /// Writes the backing fields directly rather than the properties, so no item flags are
        /// overwritten. For example, user chats with CanMigrate true, true, false leave the users'
        /// migrate select-all unchecked. An empty list makes All return true, so its boxes show
        /// checked.
        /// </summary>
        private void InitializeCheckboxStates()
        {
            // Raised while the notifications go out, so if a binding writes a select-all value
            // back, the handlers return early and leave the items unchanged.
            _isSelectAllChecked = true;
            isAllUsersSelected = UserConversations.All(c => c.CanMigrate);
            isAllUsersContentSelected = UserConversations.All(c => c.CanMigrateFiles);
            isAllUsersConversationsSelected = UserConversations.All(c => c.CanMigrateConversations);
            isAllGroupsSelected = GrpsConversations.All(c => c.CanMigrate);
            isAllGroupsContentSelected = GrpsConversations.All(c => c.CanMigrateFiles);
            isAllGroupsConversationsSelected = GrpsConversations.All(c => c.CanMigrateConversations);
            NotifyOfPropertyChange(() => CanMigrateUsersAllChecked);
            NotifyOfPropertyChange(() => CanMigrateUsersFilesAllChecked);
            NotifyOfPropertyChange(() => CanMigrateUsersConversationsAllChecked);
            NotifyOfPropertyChange(() => CanMigrateGroupsAllChecked);
            NotifyOfPropertyChange(() => CanMigrateGroupsFilesAllChecked);
            NotifyOfPropertyChange(() => CanMigrateGroupsConversationsAllChecked);
            _isSelectAllChecked = false;
        }

        /// <summary>
        /// New items start with CanMigrate true while the files and messages flags keep their
        /// defaults. MembersIds stays null when the conversation has no member list.
        /// </summary>
        private SlackConversationViewModel CreateConversationsViewModel(SlackConversation slackConversation)
        {
            var conversation = new SlackConversationViewModel
            {
                Id = slackConversation.Id,
                IsIM = slackConversation.IsIm,
                IsMPIM = slackConversation.IsMPIM,
                Name = slackConversation.Name,
                CanMigrate = true,
                Members = slackConversation.Members,
                Created = slackConversation.Created,
                IsGroup = slackConversation.IsGroup,
                IsChannel = slackConversation.IsChannel,
                IsArchived = slackConversation.IsArchived,
                IsOrgShared = slackConversation.IsOrgShared,
                MembersIds = slackConversation.Members != null ? slackConversation.Members.Select(member => member.Id).ToList() : null
            };

            // Any conversation flagged MPIM must be a SlackMPIM instance; otherwise the cast
            // throws InvalidCastException, which LoadConversations catches and logs.
            if (conversation.IsMPIM)
            {
                conversation.CreatedBy = ((SlackMPIM)slackConversation).CreatedBy;
            }
            return conversation;
        }

        /// <summary>
        /// The workspace users are fetched first because both chat queries and LoadMembers take
        /// that list. User chats, with their members loaded, come before group chats in the result.
        /// Each blocking client call runs through Task.Run so the UI thread is not held.
        /// </summary>
        private async Task<List<SlackConversation>> FetchSlackConversations()
        {
            try
            {
                SetBusy(true);
                using (var client = new SlackClient(SlackConnection))
                {
                    MigrationConfig.Logger.LogInfoMessage($"Fetching workspace users started.");
                    var users = await Task.Run(() => client.GetWorkSpaceUsers());
                    MigrationConfig.Logger.LogInfoMessage($"Fetching workspace users completed.");
                    // An empty user list throws, and LoadConversations catches and logs that.
                    if (users.Count > 0)
                    {
                        // First group and direct
                        var groupAndDirectConversations = new List<SlackConversation>();
                        MigrationConfig.Logger.LogInfoMessage($"Fetching user chats started.");
                        var ConversationsTuple = await Task.Run(() => client.GetAllUserChats(users));
                        MigrationConfig.Logger.LogInfoMessage($"Fetching user chats completed.");
                        // Members are loaded only for this first batch; the chats from
                        // GetGroupChats are added exactly as returned.
                        if (ConversationsTuple?.Item1 != null && ConversationsTuple.Item1?.Count > 0)
                        {
                            MigrationConfig.Logger.LogInfoMessage($"Loading members of all user chats started.");
                            await Task.Run(() => client.LoadMembers(ConversationsTuple.Item1, users, false));
                            MigrationConfig.Logger.LogInfoMessage($"Loading members of all user chats completed.");
                            groupAndDirectConversations.AddRange(ConversationsTuple.Item1);
                        }

                        // Item2 reports users that could not be matched. It is logged as an error
                        // but does not stop the load.
                        if (!string.IsNullOrEmpty(ConversationsTuple.Item2))
                        {
                            MigrationConfig.Logger.LogError($"Following users in chat not found {ConversationsTuple.Item2} ");
                        }

                        // Then MPIMS
                        MigrationConfig.Logger.LogInfoMessage($"Fetching group chats started.");
                        var mPIMSConversations = await Task.Run(() => client.GetGroupChats(users));
                        MigrationConfig.Logger.LogInfoMessage($"Fetching group chats completed.");
                        if(mPIMSConversations?.Count > 0)
                        {
                            groupAndDirectConversations.AddRange(mPIMSConversations);
                        }

                        // The order here does not matter for display, because LoadConversations
                        // sorts everything by name.
                        return groupAndDirectConversations;
                    }
                    else
                    {
                        throw new Exception("Unable to retreive users from workspace.");
                    }
                }
            }
            finally
            {
                SetBusy(false);
            }
        }       

        /// <summary>
        /// Acts only on the list currently shown, so during a search, items hidden by the filter
        /// keep their flag. For example, if "ann" shows 2 of 5 chats, unchecking select-all changes
        /// just those 2. If setting an item's flag leads back into MigrateChecked, the raised guard
        /// makes that call return at once.
        /// </summary>
        public void MigrateAllChecked(bool canMigrate)
        {
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                var conversations = IsGroupsView ? GrpsConversations : UserConversations;
                foreach (SlackConversationViewModel conversation in conversations)
                {
                    conversation.CanMigrate = canMigrate;
                }
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Sets the item, then recomputes the tab's select-all. Unchecking always clears it, while
        /// checking sets it only if every shown item is now checked. For example, with three shown
        /// and two already checked, checking the third makes select-all true.
        /// </summary>
        public void MigrateChecked(SlackConversationViewModel conversation, bool canMigrate)
        {
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                conversation.CanMigrate = canMigrate;
                var conversations = IsGroupsView ? GrpsConversations : UserConversations;
                // The property assignment below calls MigrateAllChecked, which the raised guard
                // turns into a no-op, so only the checkbox itself changes.
                if (IsGroupsView)
                    CanMigrateGroupsAllChecked = canMigrate ? conversations.All(c => c.CanMigrate) : false;
                else
                    CanMigrateUsersAllChecked = canMigrate ? conversations.All(c => c.CanMigrate) : false;
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Same guarded pattern as MigrateAllChecked, applied to CanMigrateFiles on the shown list.
        /// </summary>
        public void ContentAllChecked(bool canMigrateFiles)
        {
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                var conversations = IsGroupsView ? GrpsConversations : UserConversations;
                foreach (SlackConversationViewModel conversation in conversations)
                {
                    conversation.CanMigrateFiles = canMigrateFiles;
                }
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Same rule as MigrateChecked for the files flag: unchecking clears the tab's files
        /// select-all, and checking sets it only when all shown items are checked.
        /// </summary>
        public void ContentChecked(SlackConversationViewModel conversation, bool canMigrateFiles)
        {
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                conversation.CanMigrateFiles = canMigrateFiles;
                var conversations = IsGroupsView ? GrpsConversations : UserConversations;
                if (IsGroupsView)
                    CanMigrateGroupsFilesAllChecked = canMigrateFiles ? conversations.All(c => c.CanMigrateFiles) : false;
                else
                    CanMigrateUsersFilesAllChecked = canMigrateFiles ? conversations.All(c => c.CanMigrateFiles) : false;
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Same guarded pattern for CanMigrateConversations on the shown list.
        /// </summary>
        private void ConversationsAllChecked(bool canMigrateConversations)
        {
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                var conversations = IsGroupsView ? GrpsConversations : UserConversations;
                foreach (SlackConversationViewModel conversation in conversations)
                {
                    conversation.CanMigrateConversations = canMigrateConversations;
                }
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Same rule as MigrateChecked for the messages flag, judged over the shown list only.
        /// </summary>
        public void ConversationChecked(SlackConversationViewModel conversation, bool canMigrateConversation)
        {
            if (!_isSelectAllChecked)
            {
                _isSelectAllChecked = true;
                conversation.CanMigrateConversations = canMigrateConversation;
                var conversations = IsGroupsView ? GrpsConversations : UserConversations;
                if (IsGroupsView)
                    CanMigrateGroupsConversationsAllChecked = canMigrateConversation ? conversations.All(c => c.CanMigrateConversations) : false;
                else
                    CanMigrateUsersConversationsAllChecked = canMigrateConversation ? conversations.All(c => c.CanMigrateConversations) : false;
                _isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Debounces typing. Each call restarts the 650 ms countdown, and the filter uses
        /// SearchText as it stands when the timer fires.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isFirstTimeSearched)
            {
                // Attaching more than once would run the search once per subscription on every
                // tick.
                delayTimer.Elapsed += DelayTimer_Elapsed;  // Set the Elapsed event to DelayTimer_Elapsed
                _isFirstTimeSearched = true;
            }

            // Check if the timer is currently enabled
            if (!delayTimer.Enabled)
            {
                // If it's not enabled, start the timer
                delayTimer.Enabled = true; // Start the timer
            }
            else
            {
                // If the timer is already running, reset it
                delayTimer.AutoReset = false; // Prevent auto-reset
                // Disabling and re-enabling restarts the full interval, so typing "abc" quickly
                // produces one search about 650 ms after the "c".
                delayTimer.Enabled = false;   // Stop the timer (reset)
                delayTimer.Enabled = true;    // Start the timer again
            }
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping here makes each pause fire only once, even on the first start, when
            // AutoReset is still at its default of true.
            delayTimer.Enabled = false; // Stop the timer
            SearchResources(); // Execute the search
        }

        /// <summary>
        /// Filters the current tab's master list by a case-insensitive substring match on the
        /// trimmed text. For example, "  Ann " becomes "Ann" and matches "joanna". Conversations
        /// without a name never match a non-empty search. The select-all checkbox values are not
        /// recomputed for the new subset.
        /// </summary>
        public void SearchResources()
        {
            try
            {
                delayTimer.Enabled = false; // Stop the timer
                var searchText = SearchText?.Trim();

                if (IsGroupsView)
                {
                    // With empty search text, the full master list is shown again.
                    var filteredGrpsConversations = _allGroupConversations;
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        filteredGrpsConversations = _allGroupConversations
                            .Where(c => !string.IsNullOrEmpty(c.Name) && c.Name.Contains(searchText, StringComparison.InvariantCultureIgnoreCase))
                            .ToList();
                    }
                    GrpsConversations = new BindableCollection<SlackConversationViewModel>(filteredGrpsConversations);
                    // HasItems reflects the filtered count on the shown tab only.
                    HasItems = GrpsConversations.Count > 0;
                }
                else
                {
                    // Directly filtering from _allUserConversations
                    var filteredUserConversations = _allUserConversations;
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        filteredUserConversations = _allUserConversations
                            .Where(c => !string.IsNullOrEmpty(c.Name) && c.Name.Contains(searchText, StringComparison.InvariantCultureIgnoreCase))
                            .ToList();
                    }
                    UserConversations = new BindableCollection<SlackConversationViewModel>(filteredUserConversations);
                    HasItems = UserConversations.Count > 0;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the shown collection keeps its earlier contents.
                MigrationConfig.Logger.LogException(ex);
            }
        }


        private void ClearSearch()
        {
            SearchText = string.Empty;
            // Runs at once, bypassing the timer, so a tab switch shows the full list immediately.
            SearchResources(); // Clear the filters
        }


        /// <summary>
        /// Writes the unfiltered lists, so chats hidden by a search are kept along with whatever
        /// flags they have.
        /// </summary>
        public void Save()
        {
            SlackUser.UserConversations = _allUserConversations.ToList();
            SlackUser.GroupConversations = _allGroupConversations.ToList();
            // Close publishes the same message, so Save differs from Close only by writing the
            // lists back.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(SlackUserGroupSettingsViewModel), true));
        }

        public void Close()
        {
            // Does not restore item flags. On the cached path the items are the user's own
            // objects, so checkbox changes made before closing stay on them.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(SlackUserGroupSettingsViewModel), true));
        }
        #endregion


    }
}
