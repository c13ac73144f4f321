/*
 * Backs a Box explorer panel with two modes: a list of users and groups that an admin can pick
 * from, and the folder tree of one account. Each load calls IBoxService on a background task and
 * keeps unfiltered copies (_rawUsers, rawResources, rootLvlResources), so search, closing a search
 * and the All/Shared/other view switch rebuild the bound collections without fetching again.
 * InitializeResource picks the starting mode. OnUserItemDoubleClicked and OnItemDoubleClicked go
 * down a level, RollUp goes back up, and RefreshCollection reloads the current level. The
 * _isUsersView flag is the shared state that tells these methods which list is current.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.Box;

namespace Cyrenex.SPMigrator.WPF.App.Controls.BoxExplorer
{
    /// <summary>
    /// CheckItemsAvailable, CloseSearch, SearchData and RefreshCollection read _isUsersView to
    /// decide whether Users or Resources is the list they work on.
    /// </summary>
    public class BoxExplorerViewModel : ExplorerViewBase
    {
        /// <summary>
        /// The user or group the admin chose to browse as, set in OnUserItemDoubleClicked.
        /// </summary>
        private BoxUserOrGroup adminAsUser;
        BindableCollection<BoxUserOrGroup> boxUsers = new BindableCollection<BoxUserOrGroup>();
        private BindableCollection<BoxItem> _resources;
        /// <summary>
        /// Unfiltered users ordered by Type, used to restore the list after a search.
        /// PerpareItemBelongsTo also matches owners against it, and while it is empty every item
        /// not owned by the current id counts as Shared.
        /// </summary>
        private List<BoxUserOrGroup> _rawUsers = new List<BoxUserOrGroup>();
        private List<BoxItem> _selectedResources;
        private BoxItem _selectedResource;
        private int _selectedResourcesCount;
        private Visibility _selectedItemsVisibility;
        private Visibility _detailsVisibility;
        /// <summary>
        /// True when the panel started in users mode; RollUp at the root path returns to the users
        /// list only when this is set.
        /// </summary>
        private bool canFetchUserData = false;
        /// <summary>
        /// Decides whose id counts as the current owner: BoxService.UserId, the user picked to
        /// browse as, for an admin, otherwise the logged-in user's id.
        /// </summary>
        private bool _isadminAccount;
        private FileBelongsTo _drillDownRootItemBelongsTo;
        private bool _isUsersView;
        private Visibility usersVisibility = Visibility.Collapsed;
        private bool canShowsSelectedUser = false;
        private Visibility cloudViewTemplateVisibility;

        private IBoxService BoxService { get; set; }

        public BindableCollection<BoxItem> Resources
        {
            get => _resources;
            set
            {
                _resources = value;
                NotifyOfPropertyChange(() => Resources);
            }
        }

        public BindableCollection<BoxUserOrGroup> Users
        {
            get => boxUsers;
            set
            {
                boxUsers = value;
                NotifyOfPropertyChange(() => Users);
            }
        }

        public bool AllowMultiResourceSelection { get; set; }

        public List<BoxUserOrGroup> SelectedUsers { get; set; } = new List<BoxUserOrGroup>();

        public List<BoxItem> SelectedResources
        {
            get => _selectedResources;
            set
            {
                _selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => DetailsVisibility);
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        public BoxItem SelectedResource
        {
            get => _selectedResource;
            set
            {
                _selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }

        public int SelectedResourcesCount
        {
            get => _selectedResourcesCount;
            set
            {
                _selectedResourcesCount = value;
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        public Visibility SelectedItemsVisibility
        {
            // The getter recomputes and stores the value on every read, so a value given to the
            // setter lasts only until the next read: 3 selected items give Visible, 1 or 0 give
            // Hidden. SelectedResources must not be null here.
            get => _selectedItemsVisibility = (SelectedResources.Count > 1) ? Visibility.Visible : Visibility.Hidden;
            set
            {
                _selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        public Visibility DetailsVisibility
        {
            // Visible only for exactly one selected item; 0 or 2 or more give Hidden, so the
            // details pane and the multi-selection pane are never both visible.
            get => _detailsVisibility = (SelectedResources.Count == 1) ? Visibility.Visible : Visibility.Hidden;
            set
            {
                _detailsVisibility = value;
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }

        public BoxItem CurrentItem { get; set; }

        public string LoginUserName { get; private set; }

        /// <summary>
        /// Unfiltered contents of the current level that SearchData filters and CloseSearch
        /// restores. At the root it holds only the items passing the current view filter.
        /// </summary>
        private List<BoxItem> rawResources { get; set; }

        /// <summary>
        /// Keeps track of root lvl items and filters from it
        /// for personal,shared and owned filters
        /// </summary>
        private List<BoxItem> rootLvlResources { get; set; }

        public Visibility UsersVisibility
        {
            get { return usersVisibility; }
            set
            {
                usersVisibility = value;
                // Showing the users list also clears CanShowsSelectedUser, which collapses the
                // selected-user template through CloudViewTemplateVisibility.
                if (value == Visibility.Visible)
                    CanShowsSelectedUser = false;
                NotifyOfPropertyChange(() => UsersVisibility);
            }
        }

        public bool CanFetchUserData
        {
            get
            {
                return canFetchUserData;
            }
            set
            {
                canFetchUserData = value;
                NotifyOfPropertyChange(() => CanFetchUserData);
            }
        }


        public BoxUserOrGroup AdminAsUser
        {
            get
            {
                return adminAsUser;
            }
            set
            {
                adminAsUser = value;
                NotifyOfPropertyChange(() => AdminAsUser);
            }
        }

        /// <summary>
        /// Helps to detect if the admin user current view is for his own items or any other user
        /// </summary>
        public bool CanShowsSelectedUser
        {
            get
            {
                return canShowsSelectedUser;
            }
            set
            {
                canShowsSelectedUser = value;
                // Keeps the template visibility tied to this flag, so callers set only the flag.
                CloudViewTemplateVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                NotifyOfPropertyChange(() => CanShowsSelectedUser);
            }
        }

        public Visibility CloudViewTemplateVisibility
        {
            get
            {
                return cloudViewTemplateVisibility;
            }
            set
            {
                cloudViewTemplateVisibility = value;
                NotifyOfPropertyChange(() => CloudViewTemplateVisibility);
            }
        }
        public BoxExplorerViewModel(IBoxService boxService, IEventAggregator eventAggregator, System.Guid parentId, MigrationConfigPackage configPackage, bool isAdminAccount) : base(eventAggregator, ExplorerPosition.Left, parentId, configPackage)
        {
            BoxService = boxService;
            _isadminAccount = isAdminAccount;
            BoxService.MigrationConfig = MigrationConfig;
            // Both start as the same empty list so the visibility getters and OnItemSelected have
            // a non-null list. The first root load replaces rootLvlResources with its own list.
            rootLvlResources = SelectedResources = new List<BoxItem>();
            // "/" and the item with id "0" together mark the root; RollUp and LoadResources test
            // for these values.
            ActiveParent = "/";
            SetRootItem();
            NoItemsText = "No items found";
        }

        private void SetRootItem()
        {
            // A BoxItem with Id "0" stands for the Box root folder; LoadResources treats that id
            // as the root level.
            CurrentItem = new BoxItem { Id = "0" };
        }

        /// <summary>
        /// Rebuilds Resources from rootLvlResources for the chosen view. All keeps every item,
        /// Shared keeps items with no owner or an owner other than the current id, and any other
        /// view keeps items owned by the current id. With current id "42", an item owned by "42"
        /// appears only in the last view, and one owned by "7" appears in Shared. It also resets to
        /// the root and always clears IsBusy.
        /// </summary>
        public void OnViewChanged(CloudView view)
        {
            try
            {
                IsSearchEnabled = false;
                ActiveParent = "/";
                SetRootItem();
                if (view == CloudView.All)
                {
                    Resources = new BindableCollection<BoxItem>(rootLvlResources);
                }
                else if (view == CloudView.Shared)
                {
                    Resources = new BindableCollection<BoxItem>(rootLvlResources.Where(res => res.Owned_By == null || res.Owned_By.Id != (_isadminAccount ? BoxService.UserId : BoxService?.LoginUser?.Id)));
                }
                else
                {
                    Resources = new BindableCollection<BoxItem>(rootLvlResources.Where(res => res.Owned_By != null && res.Owned_By.Id == (_isadminAccount ? BoxService.UserId : BoxService.LoginUser.Id)));
                }

                // Snapshot of the filtered set, so a search and CloseSearch stay inside the
                // current view.
                rawResources = new List<BoxItem>(Resources);
                // In users mode HasItems follows the users list even though only Resources changed
                // here.
                HasItems = _isUsersView ? Users != null && Users.Count > 0 : Resources != null && Resources.Count > 0;
            }
            catch (System.Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task GetCurrentUserDetails()
        {
            try
            {
                // The service call runs off the UI thread. Only the name is kept; on failure the
                // exception is logged and LoginUserName keeps its earlier value.
                var userDetails = await Task.Run(() => BoxService.GetCurrentUserDetails());
                LoginUserName = userDetails.Name;
            }
            catch (System.Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        public async Task InitializeResource(bool canFetchhUsers)
        {
            // The flag is stored before branching because RollUp later reads it to decide where
            // going above the root leads.
            CanFetchUserData = canFetchhUsers;
            if (CanFetchUserData)
            {
                await FetchUsers();
            }
            else
            {
                SetRootItem();
                await LoadResources(CurrentItem);
            }
        }

        private async Task FetchUsers()
        {
            try
            {
                _isUsersView = true;
                UsersVisibility = Visibility.Visible;
                IsBusy = true;
                IsSearchEnabled = HasErrors = false;
                // Both lists are replaced before the fetch, so a failed fetch shows empty lists
                // and not the previous ones.
                Users = null;
                _rawUsers = null;
                Users = new BindableCollection<BoxUserOrGroup>();
                _rawUsers = new List<BoxUserOrGroup>();
                var users = await Task.Run(() => BoxService.GetUsersOrGroups(true));
                // Ordering by Type keeps users and groups grouped together in the list.
                _rawUsers.AddRange(users.OrderBy(i => i.Type).ToList());
                Users.AddRange(_rawUsers);
            }
            catch (WebException wex)
            {
                var response = wex.Response as HttpWebResponse;
                // Only a 403 sets an error message. Any other web failure leaves the lists empty,
                // shows its message as the no-items text and keeps HasErrors false.
                if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // HasItems is forced true along with HasErrors so the error message is shown,
                    // and the CheckItemsAvailable call in finally leaves both untouched while
                    // HasErrors is set.
                    HasItems = HasErrors = true;
                    ErrorMsg = "This is not an admin/co-admin account, so please login with admin/co-admin account or choose self option for personal accounts";
                }
                else
                {
                    NoItemsText = wex.Message;
                }
                MigrationConfig.Logger.LogException(wex);
            }
            catch (System.Exception ex)
            {
                NoItemsText = ex.Message;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                CheckItemsAvailable();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing while HasErrors is set, so an error state set by a catch block survives the
        /// finally blocks that call this.
        /// </summary>
        private void CheckItemsAvailable()
        {
            if (!HasErrors)
            {
                if (_isUsersView)
                {
                    HasItems = Users != null && Users.Count > 0;
                }
                else
                {
                    HasItems = Resources != null && Resources.Count > 0;
                }
            }
        }
        /// <summary>
        /// Clears both lists, fetches the folder's items on a background task, keeps only folders
        /// and files, and sorts them by FileBelongsTo descending and then by Type. A root load (id
        /// "0") becomes rootLvlResources and goes through the current view filter. Any other folder
        /// is shown whole.
        /// </summary>
        public async Task LoadResources(BoxItem item)
        {
            try
            {
                NoItemsText = "No items found";
                IsBusy = true;
                HasErrors = IsSearchEnabled = false;
                Resources = null;
                rawResources = null;
                rawResources = new List<BoxItem>();
                Resources = new BindableCollection<BoxItem>();
                var resources = await Task.Run(() => BoxService.GetFolderItems(item));
                rawResources.AddRange(resources.Where(i => i.Type == BoxModelItemType.folder || i.Type == BoxModelItemType.file).OrderByDescending(i => i.FileBelongsTo).ThenBy(i => i.Type).ToList());
                if (item.Id == "0")
                {
                    rootLvlResources = rawResources;
                    PerpareItemBelongsTo(rootLvlResources);
                    // OnViewChanged sets Resources and rawResources from the new root list and
                    // clears IsBusy in its own finally block; the finally block below then runs
                    // CheckItemsAvailable on the result.
                    await Task.Run(() => OnViewChanged(SelectedView));
                }
                else
                {
                    PerpareItemBelongsTo(rawResources);
                    Resources = new BindableCollection<BoxItem>(rawResources);
                }
            }
            catch (System.Exception ex)
            {
                NoItemsText = ex.Message;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                CheckItemsAvailable();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Labels each item by its owner. Items owned by the current id are Personal. Items with no
        /// owner, or any item while no users were fetched, are Shared. Otherwise an item is Owned
        /// when its owner id matches a fetched user and Shared when it does not. An admin browsing
        /// as "42" sees an item owned by "7" as Owned if "7" is in _rawUsers, and as Shared
        /// otherwise.
        /// </summary>
        private void PerpareItemBelongsTo(List<BoxItem> boxItems)
        {
            foreach (var item in boxItems)
            {
                if (item.Owned_By != null && item.Owned_By.Id == (_isadminAccount ? BoxService.UserId : BoxService.LoginUser?.Id))
                {
                    item.FileBelongsTo = FileBelongsTo.Personal;
                }
                else if (item.Owned_By == null || _rawUsers.Count == 0)
                {
                    item.FileBelongsTo = FileBelongsTo.Shared;
                }
                else
                {
                    item.FileBelongsTo = _rawUsers.Any(s => item.Owned_By != null && s.Id.EqualInvariant(item.Owned_By.Id)) ? FileBelongsTo.Owned : FileBelongsTo.Shared;
                }
            }
        }

        /// <summary>
        /// Waits one second, then restores the bound list from the unfiltered copy. Because this is
        /// async void, a caller such as RollUp continues before the restore happens.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            await Task.Delay(1000);
            if (_isUsersView)
            {
                Users = null;
                Users = new BindableCollection<BoxUserOrGroup>(_rawUsers);
                HasItems = _rawUsers?.Count > 0;
            }
            else
            {
                Resources = null;
                Resources = new BindableCollection<BoxItem>(rawResources);
                HasItems = rawResources?.Count > 0;
            }
            IsBusy = false;
        }

        public async void SearchData(KeyEventArgs e)
        {
            try
            {
                // Only the Return key with non-blank text starts a search; other keys still pass
                // through the finally block.
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                {
                    IsBusy = true;
                    // SearchText is lowercased in place, so the bound text box also shows the
                    // lowercase form; typing "Report" matches "q1 report.xlsx" after both sides
                    // are lowercased.
                    SearchText = SearchText.ToLower();
                    if (_isUsersView)
                    {
                        Users = null;
                        // Filters _rawUsers and not the current Users, so each search starts from
                        // the full list. A match can come from the name, the login or the status.
                        Users = await Task.Run(() => new BindableCollection<BoxUserOrGroup>(_rawUsers.Where(x => x.Name.ToLower().Contains(SearchText) || (x.Login != null && x.Login.ToLower().Contains(SearchText)) || (x.Status != null && x.Status.ToLower().Contains(SearchText)))));
                    }
                    else
                    {
                        Resources = null;
                        // Items match on name, creator or modifier name, or the created or
                        // modified timestamp text. Like the users search, it filters the
                        // unfiltered copy.
                        Resources = await Task.Run(() => new BindableCollection<BoxItem>(rawResources.Where(x => x.Name.ToLower().Contains(SearchText) || (x.Created_by != null && x.Created_by.Name.ToLower().Contains(SearchText)) || (x.Modified_by != null && x.Modified_by.Name.ToLower().Contains(SearchText)) || (x.Created_at != null && x.Created_at.ToLower().Contains(SearchText)) || (x.Modified_at != null && x.Modified_at.ToLower().Contains(SearchText)))));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // HasItems is cleared here, and CheckItemsAvailable in finally then recomputes it
                // unless HasErrors is set.
                HasItems = false;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                CheckItemsAvailable();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only folders can be opened. At a root path the folder name is appended directly and
        /// elsewhere a "/" comes first, so "/" plus "Docs" gives "/Docs" and then "Sub" gives
        /// "/Docs/Sub".
        /// </summary>
        public async Task OnItemDoubleClicked(BoxItem item)
        {
            try
            {
                if (item != null && item.Type == BoxModelItemType.folder)
                {
                    IsBusy = true;
                    ActiveParent = IsRootPath(ActiveParent) ? ActiveParent + item.Name : ActiveParent + "/" + item.Name;
                    // Gives the clicked folder's parent the current folder's parent as its own
                    // parent, building the chain RollUp walks through CurrentItem.Parent. This
                    // needs item.Parent to be set already; if it is null, the exception is caught
                    // and logged below.
                    if (CurrentItem?.Parent != null)
                        item.Parent.Parent = CurrentItem.Parent;
                    CurrentItem = item;
                    CurrentItem.Url = null;

                    if (item.Id == "0")
                    {
                        _drillDownRootItemBelongsTo = item.FileBelongsTo;
                    }
                    await LoadResources(item);
                }
            }
            catch (System.Exception ex)
            {
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Switches from the users list to the picked user's root folder. Setting BoxService.UserId
        /// makes later service calls and the ownership checks in PerpareItemBelongsTo and
        /// OnViewChanged use that user's id. _isUsersView is cleared only after the load returns.
        /// </summary>
        public async Task OnUserItemDoubleClicked(BoxUserOrGroup user)
        {
            try
            {
                if (user != null)
                {
                    HasErrors = false;
                    IsBusy = true;
                    CanShowsSelectedUser = true;
                    AdminAsUser = user;
                    BoxService.UserId = user.Id;
                    UsersVisibility = Visibility.Collapsed;
                    SetRootItem();
                    // Task.Run unwraps the Task returned by LoadResources, so this await waits for
                    // the whole load to finish.
                    await Task.Run(() => LoadResources(CurrentItem));
                    _isUsersView = false;
                }
            }
            catch (WebException wex)
            {
                var response = wex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
                {
                    HasItems = HasErrors = true;
                    ErrorMsg = "You cannot access another admin/co-admin accounts";
                }
            }
            catch (System.Exception ex)
            {
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Below the root it moves to CurrentItem.Parent, falling back to the root item when there
        /// is none, and trims the path after its last "/", so "/Docs/Sub" becomes "/Docs". A parent
        /// with id "0" resets the path to "/". At the root in users mode it returns to the users
        /// list instead.
        /// </summary>
        public async Task RollUp()
        {
            try
            {
                if (!IsRootPath(ActiveParent))
                {
                    IsBusy = true;
                    CurrentItem = CurrentItem.Parent;
                    if (CurrentItem == null)
                        SetRootItem();
                    ActiveParent = (CurrentItem == null || CurrentItem.Id == "0") ? "/" : ActiveParent.Substring(0, ActiveParent.LastIndexOf("/", System.StringComparison.Ordinal));
                    await LoadResources(CurrentItem);
                }
                else
                {
                    CurrentItem = null;
                    if (CanFetchUserData)
                    {
                        _isUsersView = true;
                        UsersVisibility = Visibility.Visible;
                        // Clearing UserId drops the browse-as user before the users list is shown
                        // again.
                        BoxService.UserId = string.Empty;
                        CloseSearch();
                        CheckItemsAvailable();
                    }
                }
            }
            catch (System.Exception ex)
            {
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The list is chosen by UsersVisibility, not _isUsersView. The selection lists are changed
        /// in place, so the SelectedResources setter and its notifications do not run. The setters
        /// of SelectedResource and SelectedResourcesCount still refresh both visibility properties:
        /// 1 selected item sets SelectedResource and shows details, while 3 clear it and set the
        /// count to 3.
        /// </summary>
        public void OnItemSelected(IList selectedItems)
        {
            if (UsersVisibility == Visibility.Visible)
            {
                SelectedUsers.Clear();
                SelectedUsers.AddRange(selectedItems.Cast<BoxUserOrGroup>());
                // SelectedUsers has no notifying setter, so this raises a change under the name
                // OnItemSelected for whatever listens to it.
                this.NotifyOfPropertyChange(nameof(OnItemSelected));
            }
            else
            {
                SelectedResources.Clear();
                SelectedResources.AddRange(selectedItems.Cast<BoxItem>());
                SelectedResource = (SelectedResources.Count == 1) ? _selectedResources.FirstOrDefault() : null;
                SelectedResourcesCount = SelectedResources.Count;
            }
        }

        /// <summary>
        /// In users mode the users are fetched again and CurrentItem is cleared. Otherwise the
        /// current folder is reloaded, or the root when no folder is set. Nothing happens when
        /// ActiveParent is null.
        /// </summary>
        public async Task RefreshCollection()
        {
            if (_isUsersView)
            {
                CurrentItem = null;
                await FetchUsers();
            }
            else if (ActiveParent != null)
            {
                if (CurrentItem == null) CurrentItem = new BoxItem() { Id = "0" };
                await LoadResources(CurrentItem);
            }
        }
    }
}
