/*
 * Loads a Slack workspace's direct chats or group chats through SlackClient and wraps each one as
 * a SlackConversationViewModel row. The full list is kept apart from the search-filtered list the
 * view binds to. The header and row check boxes pick rows, publish a reset to the wizard's later
 * steps and recount picks over the full list. A shared flag stops the header setter and the row
 * handler from re-entering each other. Next publishes a navigation message to the parent wizard,
 * unless the groups view has nothing picked and no direct chat was picked on the step before.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls
{
    /// <summary>
    /// A step of the Slack conversations wizard: the workspace's direct chats (users view) or its
    /// group chats (IsGroupsView), picked for migration. The groups step may go on with nothing
    /// picked only when some direct chat was picked on the step before.
    /// </summary>
    public class SlackConversationExplorerViewModel : BaseWidgetScreen
    {
        private readonly SlackConnection _slackConnection;
        /// <summary>
        /// Every chat of the last successful load, whatever the search shows; the pick count and
        /// the Next check read this list, not the shown one.
        /// </summary>
        private List<SlackConversationViewModel> _rawConversations = new List<SlackConversationViewModel>();
        private BindableCollection<SlackConversationViewModel> conversations = new BindableCollection<SlackConversationViewModel>();
        private bool isGroupsView;
        private bool isAllSelected;
        /// <summary>
        /// Set while a check box change is applied. IsAllSelected's setter calls ResourceChecked,
        /// so without this flag the row handler setting IsAllSelected would pick or unpick every
        /// shown row.
        /// </summary>
        private bool _isSelecting;
        /// <summary>
        /// Set by LoadConversations or SetIsAnyUserSelected; only the groups view's Next check
        /// reads it.
        /// </summary>
        private bool _isAnyUserSelected;
        private int totalItemsCount;
        private int selectedItemsCount;
        private bool showErrorMsg;
        private string errorMessage = string.Empty;

        public SlackConversationExplorerViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId,
            int nextScreenNumber, SlackConnection slackConnection)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            _slackConnection = slackConnection;
        }

        /// <summary>The chats shown (the search filters them); every loaded chat stays in the full list.</summary>
        public BindableCollection<SlackConversationViewModel> Conversations
        {
            get => conversations;
            set { conversations = value; NotifyOfPropertyChange(() => Conversations); }
        }

        public bool IsGroupsView
        {
            get => isGroupsView;
            set { isGroupsView = value; NotifyOfPropertyChange(() => IsGroupsView); }
        }

        public bool IsAllSelected
        {
            get => isAllSelected;
            set
            {
                isAllSelected = value;
                // ResourceChecked(bool) does nothing while _isSelecting is set, so code that only
                // brings the header in step sets that flag first.
                ResourceChecked(value);
                NotifyOfPropertyChange(() => IsAllSelected);
            }
        }

        public int TotalItemsCount
        {
            get => totalItemsCount;
            set { totalItemsCount = value; NotifyOfPropertyChange(() => TotalItemsCount); }
        }

        public int SelectedItemsCount
        {
            get => selectedItemsCount;
            set { selectedItemsCount = value; NotifyOfPropertyChange(() => SelectedItemsCount); }
        }

        public bool ShowErrorMsg
        {
            get => showErrorMsg;
            set { showErrorMsg = value; NotifyOfPropertyChange(() => ShowErrorMsg); }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        /// <summary>Lists the workspace's direct chats, or its group chats in the groups view.</summary>
        public async Task LoadConversations(bool isAnyUserSelected)
        {
            // Kept so RefreshSlackExplorer can reload with the same value.
            _isAnyUserSelected = isAnyUserSelected;
            try
            {
                SetBusy(true, IsGroupsView ? "Loading group chats..." : "Loading user chats...");
                List<SlackConversation> chats;
                using (var client = new SlackClient(_slackConnection))
                {
                    // Read first because every chat call below takes the user list.
                    var users = await Task.Run(() => client.GetWorkSpaceUsers());
                    if (IsGroupsView)
                    {
                        chats = await Task.Run(() => client.GetGroupChats(users));
                    }
                    else
                    {
                        // Item1 holds the chats. A non-empty Item2 names chat users that were not
                        // found; it is only logged and does not stop the load.
                        var userChats = await Task.Run(() => client.GetAllUserChats(users));
                        chats = userChats.Item1;
                        await Task.Run(() => client.LoadMembers(chats, users));
                        if (!string.IsNullOrEmpty(userChats.Item2))
                            MigrationConfig?.Logger?.LogError("Following users in chat not found " + userChats.Item2 + " ");
                    }
                }
                // New row objects on each load, so a load or refresh starts with nothing picked;
                // rows are sorted by name with every migrate option on.
                _rawConversations = chats.OrderBy(c => c.Name).Select(c => new SlackConversationViewModel
                {
                    Id = c.Id,
                    Name = c.Name,
                    IsIM = c.IsIm,
                    IsMPIM = c.IsMPIM,
                    IsGroup = c.IsGroup,
                    IsChannel = c.IsChannel,
                    IsArchived = c.IsArchived,
                    IsOrgShared = c.IsOrgShared,
                    Members = c.Members,
                    MembersIds = c.Members?.Select(m => m.Id).ToList(),
                    Created = c.Created,
                    CanMigrate = true,
                    CanMigrateConversations = true,
                    CanMigrateFiles = true
                }).ToList();
                // Counts the whole load, not the rows the search shows.
                TotalItemsCount = _rawConversations.Count;
                SelectedItemsCount = 0;
                SearchResources();
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                // The parent wizard shows the error. The rows stay as they were, since
                // _rawConversations is only replaced after the load succeeds.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>Whether a direct chat was picked on the users step (the groups step may then be left empty).</summary>
        public void SetIsAnyUserSelected(bool isAnyUserSelected)
        {
            _isAnyUserSelected = isAnyUserSelected;
            // A direct chat picked on the users step satisfies the groups step, so any shown
            // "select at least one" error is hidden.
            if (_isAnyUserSelected)
                ShowErrorMsg = false;
        }

        /// <summary>The header check box: picks or unpicks every chat shown.</summary>
        public void ResourceChecked(bool checkAll)
        {
            if (_isSelecting)
                return;
            _isSelecting = true;
            ShowErrorMsg = false;
            // Any change of picks resets the wizard steps after this one, before the rows change.
            ResetValues();
            // Only the rows the search shows change. For example, with 10 chats loaded and 3
            // shown, checking the header picks those 3, and SelectedItemsCount counts picks over
            // all 10.
            foreach (var item in Conversations)
                item.IsSelected = checkAll;
            SelectedItemsCount = _rawConversations.Count(s => s.IsSelected);
            _isSelecting = false;
        }

        /// <summary>A row's check box.</summary>
        public void ResourceChecked(SlackConversationViewModel conversation, bool canSelect)
        {
            if (_isSelecting || conversation == null)
                return;
            _isSelecting = true;
            ShowErrorMsg = false;
            ResetValues();
            conversation.IsSelected = canSelect;
            SelectedItemsCount = _rawConversations.Count(s => s.IsSelected);
            // The header is checked only when every shown row is picked. _isSelecting is still
            // set, so this does not touch the rows.
            IsAllSelected = Conversations.Count > 0 && Conversations.All(s => s.IsSelected);
            _isSelecting = false;
        }

        public void SearchResources()
        {
            var text = SearchText ?? string.Empty;
            Conversations = new BindableCollection<SlackConversationViewModel>(string.IsNullOrEmpty(text)
                ? _rawConversations
                : _rawConversations.Where(c => (c.Name ?? string.Empty).IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0));
            HasItems = Conversations.Count > 0;
            // The filter changes which rows are shown, so the header is worked out again; for
            // example, a search showing 2 rows, both picked, checks it. The flag keeps the setter
            // from picking or unpicking rows.
            _isSelecting = true;
            IsAllSelected = HasItems && Conversations.All(s => s.IsSelected);
            _isSelecting = false;
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchText = string.Empty;
                SearchResources();
            }
        }

        /// <summary>
        /// async void so the view can call it; load failures are caught inside LoadConversations.
        /// </summary>
        public async void RefreshSlackExplorer()
        {
            ClearSearchText();
            await LoadConversations(_isAnyUserSelected);
        }

        /// <summary>
        /// Next: the users step always goes on; the groups step needs a picked group chat, or a
        /// direct chat picked on the users step.
        /// </summary>
        public void NavigateToNextScreen()
        {
            // For example, in the groups view with no group chat picked but a direct chat picked
            // on the users step, the check passes and the wizard moves on.
            if (IsGroupsView && !_isAnyUserSelected && !_rawConversations.Any(s => s.IsSelected))
            {
                ErrorMessage = "Please select at least one conversation";
                ShowErrorMsg = true;
                return;
            }
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

        private void ResetValues()
        {
            // Carries NextScreenNumber - 1 (3 when the next step is 4) and the parent wizard's id.
            EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = NextScreenNumber - 1, ViewModelId = ParentViewModelId });
        }
    }
}
