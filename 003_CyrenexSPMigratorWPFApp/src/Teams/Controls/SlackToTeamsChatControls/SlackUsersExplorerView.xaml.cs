/*
 * Lists a Slack workspace's users for selection, marks each one by whether a stored database
 * record exists for it, and checks the selection before moving to the next migration screen.
 * LoadSlackUsers first refreshes the connection token through GenerateToken. It then merges the
 * stored users from the API with the live Slack workspace users into ordered SlackUserViewModel
 * rows. Search text is debounced by a timer and then filters the full list into a second list.
 * Both lists hold the same row objects, so selection survives filtering. Every selection change
 * publishes a reset message. The isSelectAllChecked flag stops the IsAllSelected setter from
 * re-running bulk selection while code is updating it.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackToTeamsChatControls
{
    /// <summary>
    /// Interaction logic for SlackUsersExplorerView.xaml
    /// </summary>
    public partial class SlackUsersExplorerView : UserControl
    {
        public SlackUsersExplorerView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Screen model behind the users explorer. It owns the full and filtered user lists, the
    /// selection counters, the search debounce timer and the navigation checks.
    /// </summary>
    public class SlackUsersExplorerViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// Complete list of user rows from the last load, ordered by Name. Search results and
        /// select-all work on these same objects.
        /// </summary>
        private List<SlackUserViewModel> _rawConversations = new List<SlackUserViewModel>();
        private Cyrenex.SPMigrator.SKModels.Slack.SlackConnection slackConnection;

        private Caliburn.Micro.BindableCollection<SlackUserViewModel> slackUsers;
        private bool isAllSelected;
        /// <summary>
        /// Re-entrancy guard. While it is true, both ResourceChecked overloads do nothing, so
        /// setting IsAllSelected from code does not select or clear every row.
        /// </summary>
        private bool isSelectAllChecked;
        private bool _isSearchApplied;
        private bool showErrorMsg;
        private int totalItemsCount;
        private int selectedItemsCount;
        private bool isGroupsView;
        /// <summary>
        /// Debounce timer for search input. Its Elapsed handler is attached on the first
        /// SearchTextChanged call.
        /// </summary>
        private readonly System.Timers.Timer delayTimer;
        /// <summary>
        /// Ensures DelayTimer_Elapsed is subscribed only once; without it every keystroke would add
        /// another handler and run the search repeatedly.
        /// </summary>
        private bool _isFirstTimeSearched;
        private List<SlackUserViewModel> _allViewsConversations = new List<SlackUserViewModel>();
        /// <summary>
        /// Subset of _rawConversations matching the current search text. It is only used while
        /// _isSearchApplied is true.
        /// </summary>
        private List<SlackUserViewModel> _rawSearchConversations = new List<SlackUserViewModel>();
        private bool _isInit;
        /// <summary>
        /// Set from outside through SetIsAnyUserSelected. In groups view, NavigateToNextScreen
        /// accepts it in place of a selected row.
        /// </summary>
        private bool _isAnyUserSelected;

        public Cyrenex.SPMigrator.SKModels.Slack.SlackConnection SlackConnection
        {
            get { return slackConnection; }
            set { slackConnection = value; NotifyOfPropertyChange(() => SlackConnection); }
        }
        Cyrenex.SPMigrator.SKModels.AzureConnection SlackAccessConnection { get; set; }
        private Caliburn.Micro.BindableCollection<Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls.SlackConversationViewModel> conversations;
        public Caliburn.Micro.BindableCollection<SlackUserViewModel> SlackUsers
        {
            get => slackUsers;
            set
            {
                slackUsers = value;
                NotifyOfPropertyChange(() => SlackUsers);
            }
        }

        /// <summary>
        /// Bound to the select-all checkbox. Setting it also applies the value to every row in the
        /// active list, unless isSelectAllChecked is already true.
        /// </summary>
        public bool IsAllSelected
        {
            get => isAllSelected;
            set
            {
                isAllSelected = value;
                ResourceChecked(value);
                NotifyOfPropertyChange(() => IsAllSelected);
            }
        }

        public bool ShowErrorMsg
        {
            get => showErrorMsg;
            set { showErrorMsg = value; NotifyOfPropertyChange(() => ShowErrorMsg); }
        }

        public int TotalItemsCount
        {
            get { return totalItemsCount; }
            set { totalItemsCount = value; NotifyOfPropertyChange(() => TotalItemsCount); }
        }

        public int SelectedItemsCount
        {
            get { return selectedItemsCount; }
            set { selectedItemsCount = value; NotifyOfPropertyChange(() => SelectedItemsCount); }
        }

        Cyrenex.SPMigrator.Services.Extensions.EncryptionService EncryptionService { get; set; }
        public bool IsGroupsView
        {
            get { return isGroupsView; }
            set { isGroupsView = value; NotifyOfPropertyChange(() => IsGroupsView); }
        }

        private Cyrenex.SPMigrator.Services.Registration.ILicensingService _licensingSerivce { get; set; }

        private string errorMessage = string.Empty;
        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        protected Cyrenex.SPMigrator.WPF.App.MetroDialogManager.IMetroDialogManager DialogManager { get; set; }

        /// <summary>
        /// Stores the screen number and connection and creates the 650 ms search timer. The
        /// licensing service is resolved from the IoC container and given this screen's
        /// MigrationConfig, so GenerateToken can use it.
        /// </summary>
        public SlackUsersExplorerViewModel(
            Caliburn.Micro.IEventAggregator eventAggregator,
            Cyrenex.SPMigrator.Services.Factory.IMigrationBaseFactory migrationBaseFactory,
            Guid parentId,
            int nextScreenNumber,
            Cyrenex.SPMigrator.SKModels.Slack.SlackConnection slackConnection,
            Cyrenex.SPMigrator.WPF.App.MetroDialogManager.IMetroDialogManager metroDialogManager)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            SlackConnection = slackConnection;

            delayTimer = new System.Timers.Timer(650);
            _licensingSerivce = Caliburn.Micro.IoC.Get<Cyrenex.SPMigrator.Services.Registration.ILicensingService>();
            EncryptionService = new Cyrenex.SPMigrator.Services.Extensions.EncryptionService(SKConstant.EncryptionKey, MigrationConfig);


            _licensingSerivce.MigrationConfig = this.MigrationConfig;
            DialogManager = metroDialogManager;
        }


        /// <summary>
        /// Marks the screen busy for the whole load and clears busy in finally, even if a step
        /// throws. The order matters: GenerateToken must run first, because the API and Slack calls
        /// read SlackToken from the connection it updates. Any exception is logged and not
        /// rethrown, so a failed load leaves the previous lists in place.
        /// </summary>
        public async Task LoadSlackUsers(bool isAnyUserSelected = false)
        {
            try
            {
                SetBusy();
                List<SPMigrator.SKModels.SlackDBUser> slackUsers = new List<SPMigrator.SKModels.SlackDBUser>();
                await GenerateToken();
                using (var apiClient = new SharePoint.Client.APIClient(MigrationConfig))
                {
                    // Stored users for this admin and workspace. Their access tokens arrive
                    // encrypted and are decrypted in place before rows are built.
                    var usersInDB = await apiClient.GetSlackUsers(SlackConnection.AdminUser.Id, slackConnection.WorkSpace.Id, slackConnection.SlackToken);
                    slackUsers = usersInDB.ToList();
                    if (slackUsers != null)
                    {
                        foreach (var user in slackUsers)
                        {
                            user.AccessToken = EncryptionService.Decrypt(user.AccessToken);
                        }
                    }
                }

                using (var client = new Slack.SlackClient(SlackConnection))
                {
                    // Each workspace user becomes one row, matched against the stored users by
                    // UserId. The rows are sorted by Name into the full list, which also clears
                    // any earlier search subset state.
                    var workspaceUsers = await Task.Run(() => client.GetWorkSpaceUsers());
                    var conversationTasks = workspaceUsers.Select(s => CreateConversationsViewModel(s, slackUsers));

                    _rawConversations = conversationTasks.OrderBy(s => s.Name).ToList();
                }

                // A fresh bindable collection is built from the full list, so the view shows all
                // users even if a search was active before the reload.
                SlackUsers = new Caliburn.Micro.BindableCollection<SlackUserViewModel>(_rawConversations);
                HasItems = SlackUsers?.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                SetBusy(false);
            }

        }

        /// <summary>
        /// Asks the API for a token using the current license and the Slack access key, which is
        /// passed as null when there is no access connection. When a token comes back, the token
        /// and organization ID are written onto the shared connection. A null result or an
        /// exception is only logged, so callers continue with whatever token the connection already
        /// had.
        /// </summary>
        public async Task GenerateToken()
        {
            try
            {
                var azureConnectionManager = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Connections.IAzureConnectionManager>();
                SlackAccessConnection = azureConnectionManager.GetSlackAccessConnection();
                var license = _licensingSerivce.LicenseObject();
                string SASToken = SlackAccessConnection?.SlackAccessKey ?? null;
                SlackToken slackToken;
                using (var apiClient = new SharePoint.Client.APIClient(MigrationConfig))
                {
                    slackToken = await Task.Run(() => apiClient.GenerateToken(license, SASToken));
                }
                if (slackToken != null)
                {
                    slackConnection.SlackToken = slackToken.Token;
                    slackConnection.OrganizationID = slackToken.OrganizationID;
                }
                else
                {
                    MigrationConfig.Logger.LogInfoMessage("GenerateToken method gave null result");
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Records whether a user is selected elsewhere. A true value also hides any shown
        /// validation error, because the "select at least one user" condition is now met.
        /// </summary>
        public void SetIsAnyUserSelected(bool isAnyUserSelected)
        {
            _isAnyUserSelected = isAnyUserSelected;
            if (_isAnyUserSelected)
            {
                ShowErrorMsg = false;
            }
        }


        public Caliburn.Micro.BindableCollection<Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls.SlackConversationViewModel> Conversations
        {
            get => conversations;
            set
            {
                conversations = value;
                NotifyOfPropertyChange(() => Conversations);
            }
        }

        /// <summary>
        /// Builds one row from a workspace user. AuthenticationStatus is "101" when a stored record
        /// with the same UserId exists and "102" otherwise; NavigateToNextScreen checks against
        /// these values. Email falls back to the profile email when the top-level email is null.
        /// </summary>
        private SlackUserViewModel CreateConversationsViewModel(Cyrenex.SPMigrator.SKModels.Slack.SlackUser slackUser, List<Cyrenex.SPMigrator.SKModels.SlackDBUser> slackUsers)
        {
            var userInDb = slackUsers.FirstOrDefault(s => s.UserId == slackUser.Id);
            string accessToken = null;

            if (userInDb != null)
            {
                try
                {
                    accessToken = userInDb.AccessToken;
                }
                catch (Exception ex)
                {
                    MigrationConfig?.Logger?.LogException(ex);
                }
            }

            SlackUserViewModel conversationsFromSlack = new SlackUserViewModel()
            {
                Id = slackUser.Id,
                Name = slackUser.Name,
                DisplayName = GetSlackUserName(slackUser),
                Email = slackUser.Email ?? slackUser.Profile?.Email,
                Profile = slackUser.Profile,
                AuthenticationStatus = userInDb != null ? "101" : "102",
                AccessToken = accessToken
            };

            return conversationsFromSlack;
        }

        /// <summary>
        /// Get display name if not available than gets the real name else gets the user name
        /// </summary>
        /// <param name="slackUser">Slack user object</param>
        /// <returns>Fully qualified slack user name</returns>
        private string GetSlackUserName(Cyrenex.SPMigrator.SKModels.Slack.SlackUser slackUser)
        {
            // Example: a profile with an empty DisplayName and a RealName of "Ana Lee" returns
            // "Ana Lee". A null profile skips both checks and returns Name.
            if (slackUser.Profile != null)
            {
                if (!string.IsNullOrEmpty(slackUser.Profile.DisplayName)) return slackUser.Profile.DisplayName;
                if (!string.IsNullOrEmpty(slackUser.Profile.RealName)) return slackUser.Profile.RealName;
            }

            return slackUser.Name;
        }

        /// <summary>
        /// Loads the workspace users, then loads either direct user chats or group chats, depending
        /// on IsGroupsView. It throws when the workspace returns no users, so an empty workspace
        /// surfaces as an exception rather than an empty list.
        /// </summary>
        private async Task<List<Cyrenex.SPMigrator.SKModels.Slack.SlackConversation>> FetchSlackConversations()
        {

            using (var client = new Slack.SlackClient(SlackConnection))
            {
                MigrationConfig.Logger.LogInfoMessage("Fetching workspace users started.");
                var users = await Task.Run(() => client.GetWorkSpaceUsers());
                MigrationConfig.Logger.LogInfoMessage("Fetching workspace users completed.");

                if (users.Count > 0)
                {
                    if (!IsGroupsView)
                    {
                        MigrationConfig.Logger.LogInfoMessage("Fetching user chats started.");
                        // The tuple holds the chat list in Item1 and a string of users that could
                        // not be found in Item2. Members are loaded only when at least one chat
                        // exists, and a non-empty Item2 is logged as an error.
                        var ConversationsTuple = await Task.Run(() => client.GetAllUserChats(users));
                        MigrationConfig.Logger.LogInfoMessage("Fetching user chats completed.");

                        if (ConversationsTuple.Item1?.Count > 0)
                        {
                            MigrationConfig.Logger.LogInfoMessage("Loading members of all user chats started.");
                            await Task.Run(() => client.LoadMembers(ConversationsTuple.Item1, users));
                            MigrationConfig.Logger.LogInfoMessage("Loading members of all user chats completed.");
                        }
                        if (!string.IsNullOrEmpty(ConversationsTuple.Item2))
                        {
                            MigrationConfig.Logger.LogError("Following users in chat not found " + ConversationsTuple.Item2 + " ");
                        }

                        return ConversationsTuple.Item1;
                    }
                    else
                    {
                        MigrationConfig.Logger.LogInfoMessage("Fetching group chats started.");
                        var groupConversations = await Task.Run(() => client.GetGroupChats(users));
                        MigrationConfig.Logger.LogInfoMessage("Fetching group chats completed.");
                        return groupConversations;
                    }

                }
                else
                    throw new Exception("Unable to retreive users from workspace.");
            }
        }

        /// <summary>
        /// Check all resource
        /// </summary>
        /// <param name="checkAll"></param>
        public void ResourceChecked(bool checkAll)
        {


            if (!isSelectAllChecked)
            {
                ShowErrorMsg = false;
                isSelectAllChecked = true;
                ResetValues();
                // Only the visible list is changed: with a search active, rows hidden by the
                // filter keep their selection.
                if (_isSearchApplied)
                {
                    foreach (var item in _rawSearchConversations)
                    {
                        item.IsSelected = checkAll;
                    }
                    // When clearing, the count is set straight to zero. When checking, it equals
                    // the number of rows in the active list.
                    SelectedItemsCount = checkAll ? _rawSearchConversations.Count(s => s.IsSelected) : 0;
                }
                else
                {
                    foreach (var item in _rawConversations)
                    {
                        item.IsSelected = checkAll;
                    }
                    SelectedItemsCount = checkAll ? _rawConversations.Count(s => s.IsSelected) : 0;
                }

                isSelectAllChecked = false;
            }

        }

        /// <summary>
        /// Check selected resource
        /// </summary>
        /// <param name="conversationViewModel"></param>
        /// <param name="canSelect"></param>

        public void ResourceChecked(SlackUserViewModel conversationViewModel, bool canSelect)
        {
            if (!isSelectAllChecked)
            {
                ShowErrorMsg = false;
                isSelectAllChecked = true;
                ResetValues();
                conversationViewModel.IsSelected = canSelect;
                if (_isSearchApplied)
                    IsAllSelected = canSelect ? _rawSearchConversations.All(s => s.IsSelected) : false;
                else
                    IsAllSelected = canSelect ? _rawConversations.All(s => s.IsSelected) : false;
                // Counter is changed by one instead of recounted. Example: with 3 selected,
                // clearing one row gives 2. This assumes canSelect differs from the row's previous
                // state.
                SelectedItemsCount += canSelect ? 1 : -1;
                isSelectAllChecked = false;
            }
        }

        /// <summary>
        /// Tells subscribers that the current screen, numbered one below NextScreenNumber, has
        /// changed. For example, a NextScreenNumber of 3 publishes CurrentScreenNumber 2.
        /// </summary>
        private void ResetValues()
        {
            EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage
            {
                CurrentScreenNumber = NextScreenNumber - 1,
                ViewModelId = ParentViewModelId
            });
        }

        /// <summary>
        /// Stops the debounce timer and then either filters or restores the full list. Matching is
        /// a case-insensitive substring test on Name, and rows with no name are left out. Example:
        /// "an" matches both "dana" and "ANNE".
        /// </summary>
        public void SearchResources()
        {
            delayTimer.Enabled = false;
            if (!string.IsNullOrEmpty(SearchText))
            {
                _isSearchApplied = true;
                _rawSearchConversations = _rawConversations.Where(c => !string.IsNullOrEmpty(c.Name) && c.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)).ToList();
                SlackUsers = new Caliburn.Micro.BindableCollection<SlackUserViewModel>(_rawSearchConversations);

                // The guard is raised around the count update so that no select-all side effects
                // run during filtering.
                isSelectAllChecked = true;
                SelectedItemsCount = _rawSearchConversations.Count(s => s.IsSelected);
                isSelectAllChecked = false;
            }
            else
            {
                // With an empty search, the full list is restored. Select-all is then ticked only
                // if every row is selected, for example 5 of 5, and the guard keeps that
                // assignment from selecting or clearing rows.
                _isSearchApplied = false;
                SlackUsers = new Caliburn.Micro.BindableCollection<SlackUserViewModel>(_rawConversations);
                SelectedItemsCount = _rawConversations.Count(s => s.IsSelected);
                isSelectAllChecked = true;
                IsAllSelected = SelectedItemsCount == _rawConversations.Count;
                isSelectAllChecked = false;
            }

            HasItems = SlackUsers.Count > 0;
        }

        /// <summary>
        /// Empties the search, clears the select-all box without touching the rows, then reloads.
        /// Because this method is async void, load failures are not seen by the caller;
        /// LoadSlackUsers logs them itself.
        /// </summary>
        public async void RefreshSlackExplorer()
        {
            ClearSearchText();
            isSelectAllChecked = true;
            IsAllSelected = false;
            isSelectAllChecked = false;
            await LoadSlackUsers();
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        /// <summary>
        /// Restarts the 650 ms wait on each keystroke, so the search runs only after the input has
        /// been quiet for that long.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                _isFirstTimeSearched = true;
            }
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                // Setting AutoReset to false makes the timer fire once per restart. Switching
                // Enabled off and on restarts the interval from zero.
                delayTimer.AutoReset = false; // To reset the time 
                delayTimer.Enabled = false; // Set it to false so that if theres is a repetition then it can start again
                delayTimer.Enabled = true; // Then finally start it again.
            }
        }

        /// <summary>
        /// Disables the timer before searching, so one pause in typing runs one search.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            SearchResources();
        }

        /// <summary>
        ///  Validate that users are selected and authenticated before navigating to the next screen
        /// </summary>
        public async void NavigateToNextScreen()
        {
            if (IsGroupsView)
            {
                if (!_isAnyUserSelected && !_rawConversations.Any(s => s.IsSelected))
                {
                    ErrorMessage = "Please select at least one user";
                    ShowErrorMsg = true;
                    return;
                }
                else if (_rawConversations.Any(s => s.IsSelected && s.AuthenticationStatus != "101"))
                {
                    if (SlackUsers.All(s => s.AuthenticationStatus == "102"))
                    {
                        await DialogManager.ShowModalPopup(new WPF.App.Dialogs.ConfirmDialogViewModel(Constant.ASTRWarningHeader, Constant.SlackDMNavigateToSiteError, "OK", SKModels.DialogButtons.Ok, uri: new Uri(Constant.ASTRSite), uriText: "Click here"), this);
                    }
                    ErrorMessage = Constant.SlackDMNonLicenseError;
                    ShowErrorMsg = true;
                    return;
                }

            }
            // Published only after validation passes. It asks the parent identified by
            // ParentViewModelId to show the screen at NextScreenNumber.
            EventAggregator.PublishOnCurrentThread(new Cyrenex.SPMigrator.WPF.App.Messages.NavigationMessage
            {
                ScreenNumber = NextScreenNumber,
                ViewModelId = ParentViewModelId
            });

        }

        /// <summary>
        /// Opens the site constant through the shell's default handler for that target.
        /// </summary>
        public void NavigateToBrowser()
        {
            System.Diagnostics.Process.Start(Constant.ASTRSite);
        }
    }

    /// <summary>
    /// Bindable row for one Slack user. The same instance is shared by the full and filtered lists,
    /// so its IsSelected value carries across searches.
    /// </summary>
    public class SlackUserViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private string name;
        private bool isIM;
        private bool isMPIM;
        private bool isSelected;
        private string authenticationStatus;
        private List<SlackConversationViewModel> userConversations;
        private List<SlackConversationViewModel> groupConversations;
        public string Id { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public bool IsIM
        {
            get => isIM;
            set
            {
                isIM = value;
                NotifyOfPropertyChange(() => IsIM);
            }
        }

        public bool IsMPIM
        {
            get => isMPIM;
            set
            {
                isMPIM = value;
                NotifyOfPropertyChange(() => IsMPIM);
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public string AuthenticationStatus
        {
            get => authenticationStatus;
            set
            {
                authenticationStatus = value;
                NotifyOfPropertyChange(() => AuthenticationStatus);
            }
        }

        public List<string> MembersIds { get; set; }

        /// <summary>
        /// Excluded from Newtonsoft.Json serialization, while MembersIds is still written.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<SPMigrator.SKModels.Slack.SlackUser> Members { get; set; }
        public string CreatedBy { get; set; }
        public SKModels.Slack.Profile Profile { get; set; }
        public string Email { get; set; }
        public string Created { get; set; }
        /// <summary>
        /// Holds the decrypted token copied from the matching stored user, or null when no stored
        /// record exists.
        /// </summary>
        public string AccessToken { get; set; }

        public List<SlackConversationViewModel> UserConversations
        {
            get => userConversations; set
            {
                userConversations = value;
                NotifyOfPropertyChange(() => UserConversations);
            }
        }

        public List<SlackConversationViewModel> GroupConversations
        {
            get => groupConversations; set
            {
                groupConversations = value;
                NotifyOfPropertyChange(() => GroupConversations);
            }
        }

        private string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}
