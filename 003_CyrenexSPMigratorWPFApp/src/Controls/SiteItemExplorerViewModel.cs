/*
 * Lists a SharePoint site's groups, users or permission levels in an explorer pane, fetching them
 * through an ISPDataProvider. The constructor starts PoppulateSiteItems, which refreshes
 * connection cookies, loads the list for the chosen object kind on a worker thread, and stores it
 * in both SiteItemsListView (the bound list) and RawUserGroupList (the unfiltered copy).
 * Double-clicking a group drills into its members, and RollUp returns to the cached GroupsInfo.
 * SearchData filters the cached lists into SiteItemsListView, and CloseSearch restores
 * RawUserGroupList. Selection from the view fills SelectedItems, which drives the visibility
 * properties, the details messages and DeleteItem, which reloads the list afterwards.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    public class SiteItemExplorerViewModel : ExplorerViewBase, IDropTarget
    {
        /// <summary>
        /// Bound list source; most paths replace it with a new collection rather than mutating it,
        /// so the setter's notification is what refreshes the view.
        /// </summary>
        private BindableCollection<object> siteItemsListView;
        private object selectedItem;
        private BindableCollection<object> selectedItems;
        private int selectedItemsCount;
        private Visibility selectedItemsVisibility;
        private Visibility selectedItemPropertiesVisibility;
        private string siteItemImage;
        private string propImage;
        private string siteUrl;
        private SharePointVersion currentSharePintVersion;
        private bool isGroupTab;
        private bool isDrillDown;
        SKPeopleOrGroupInfo selectedGroup;
        private string groupName;

        public BindableCollection<object> SiteItemsListView
        {
            get => siteItemsListView;
            set
            {
                siteItemsListView = value;
                NotifyOfPropertyChange(() => SiteItemsListView);
            }
        }

        /// <summary>
        /// Last full, unfiltered list, usually the same reference as SiteItemsListView. CloseSearch
        /// and the SearchData catch restore from it; CreateExceptionObject does not update it.
        /// </summary>
        BindableCollection<object> RawUserGroupList { get; set; }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                // CanDeleteItem is the Caliburn.Micro guard for DeleteItem, so it is re-raised
                // whenever the selection changes.
                NotifyOfPropertyChange(() => CanDeleteItem);
            }
        }

        public BindableCollection<object> SelectedItems
        {
            get => selectedItems;
            set
            {
                selectedItems = value;
                NotifyOfPropertyChange(() => SelectedItems);
                // SelectedItemsVisibility is computed from SelectedItems, so raising it makes the
                // binding read it again.
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        public int SelectedItemsCount
        {
            get => selectedItemsCount; set
            {
                selectedItemsCount = value;
                NotifyOfPropertyChange(() => SelectedItemsCount);
                // Both visibility getters depend on the selection, so both are re-raised whenever
                // the count changes.
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
                NotifyOfPropertyChange(() => SelectedItemPropertiesVisibility);
            }
        }

        public Visibility SelectedItemsVisibility
        {
            // The getter ignores any value set earlier and recomputes it on each read: two or more
            // selected items give Visible, while zero or one gives Hidden.
            get => selectedItemsVisibility = SelectedItems.Count() > 1 ? Visibility.Visible : Visibility.Hidden;
            set
            {
                selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        public Visibility SelectedItemPropertiesVisibility
        {
            // Visible only for exactly one selected item; zero or three give Collapsed, which,
            // unlike Hidden above, frees the layout space.
            get => selectedItemPropertiesVisibility = SelectedItemsCount == 1 ? Visibility.Visible : Visibility.Collapsed ;
            set
            {
                selectedItemPropertiesVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemPropertiesVisibility);
            }
        }
        public string SiteItemImage
        {
            get => siteItemImage;
            set
            {
                siteItemImage = value;
                NotifyOfPropertyChange(() => SiteItemImage);
            }
        }

        public string PropImage
        {
            get => propImage;
            set
            {
                propImage = value;
                NotifyOfPropertyChange(() => PropImage);
            }
        }

        /// <summary>
        /// All loads and deletes go through this provider; PoppulateSiteItems replaces its
        /// Connection after refreshing cookies.
        /// </summary>
        private ISPDataProvider SPContentManager { get; set; }

        /// <summary>
        /// Kind of object the pane shows. Drilling into a group sets it to SPUsers and RollUp sets
        /// it back to SPGroups. It selects the branch taken in SearchData, ViewItemDetailsDialog,
        /// OpenUrl and reloads.
        /// </summary>
        public SharePointSiteObject ObjectType { get; set; }

        /// <summary>
        /// Cached groups, kept during a drill-down so RollUp can show them again without fetching.
        /// </summary>
        private List<SKPeopleOrGroupInfo> GroupsInfo { get; set; }

        /// <summary>
        /// Cached users, or a group's members while drilled down; SearchData filters this list.
        /// </summary>
        private List<SKPeopleOrGroupInfo> PeopleInfo { get; set; }

        private List<SKPermission> PermissionList { get; set; }

        /// <summary>
        /// Unlike most properties here, the setter raises no change notification.
        /// </summary>
        public string SiteUrl
        {
            get => siteUrl;
            set
            {
                siteUrl = value;
            }
        }

        /// <summary>
        /// Runs the base lookup first, then reads the web id through the same provider.
        /// </summary>
        protected override async Task GetCurrentWeb(Cyrenex.SPMigrator.Helper.Common.Connection connection)
        {
            await base.GetCurrentWeb(connection);
            ReadWebId(SPContentManager);
        }

        public SharePointVersion CurrentSharePointVersion
        {
            get => currentSharePintVersion; set
            {
                currentSharePintVersion = value;
                NotifyOfPropertyChange(() => CurrentSharePointVersion);
            }
        }

        /// <summary>
        /// Once a groups load sets this, later loads asked for SPUsers are redirected to SPGroups.
        /// </summary>
        public bool IsGroupTab
        {
            get => isGroupTab; set
            {
                isGroupTab = value;
                NotifyOfPropertyChange(() => IsGroupTab);
            }
        }

        /// <summary>
        /// True while the pane lists one group's members instead of the groups.
        /// </summary>
        public bool IsDrillDown
        {
            get => isDrillDown;
            set
            {
                isDrillDown = value;
                NotifyOfPropertyChange(() => IsDrillDown);
            }
        }

        /// <summary>
        /// Group whose members are shown. Reloads fetch its users, and member deletion uses its ID.
        /// </summary>
        public SKPeopleOrGroupInfo SelectedGroup
        {
            get => selectedGroup;
            set
            {
                selectedGroup = value;
                NotifyOfPropertyChange(() => SelectedGroup);
            }
        }
        public string GroupName
        {
            get => groupName;
            set
            {
                groupName = value;
                NotifyOfPropertyChange(() => GroupName);
            }
        }

        /// <summary>
        /// Stores the provider and subscribes to the aggregator, then starts loading.
        /// Connection-derived properties and the placeholder images are set afterwards.
        /// </summary>
        public SiteItemExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, ISPDataProvider spContentManager,
            SharePointSiteObject siteObject,
            IMetroDialogManager dialogManager, IEventAggregator eventAggregator, Guid parentViewModelId,
            ExplorerPosition position) : base(migrationBaseFactory, eventAggregator, position, parentViewModelId)
        {
           
            SPContentManager = spContentManager;
            ObjectType = siteObject;
            EventAggregator.Subscribe(this);
            CookieHelper = new Services.ConnectionCookieHelper(MigrationBaseFactory);

            // Not awaited: the constructor continues once PoppulateSiteItems reaches its first
            // await, and the list arrives later while IsBusy is true.
            PoppulateSiteItems(spContentManager, siteObject);
            // GetCurrentWeb runs on a thread-pool task that is not awaited here.
            Task.Run(() => GetCurrentWeb(SPContentManager.Connection));
            SelectedItems = new BindableCollection<object>();
            SiteUrl = spContentManager.Connection.SiteUrl;
            CurrentSharePointVersion = spContentManager.Connection.SPVersion;
            DialogManager = dialogManager;
            SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/empty.png";
            PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/empty.png";

        }

        /// <summary>
        /// Callers must pass a provider, since its Connection is read straight away despite the
        /// null default. On success the result goes to the matching cache, SiteItemsListView, the
        /// images and RawUserGroupList. On failure the list holds one error row.
        /// </summary>
        private async Task PoppulateSiteItems(ISPDataProvider spContentManager = null, SharePointSiteObject siteObject = 0)
        {
            try
            {
                IsBusy = true;
                HasErrors = false;
                // The refreshed connection is written back to the provider before any fetch.
                // HasErrors was reset just above, so the next branch runs unless this call raises
                // it.
                spContentManager.Connection = await GetConnectionCookies(spContentManager.Connection);

                if (!HasErrors)
                {
                    // With IsGroupTab true, a reload while drilled in (ObjectType SPUsers) becomes
                    // SPGroups, and IsDrillDown then fetches SelectedGroup's members instead of
                    // all site users.
                    siteObject = IsGroupTab && siteObject == SharePointSiteObject.SPUsers ? SharePointSiteObject.SPGroups : siteObject;
                    switch (siteObject)
                    {
                        case SharePointSiteObject.SPGroups:
                            IsGroupTab = true;

                            if (IsDrillDown)
                            {
                                PeopleInfo = null;
                                // Uses the stored provider and SelectedGroup, so a reload
                                // re-fetches the members of the group that was opened.
                                PeopleInfo = new List<SKPeopleOrGroupInfo>(await Task.Run(() => SPContentManager.GetGroupUsers(SPContentManager.Connection, SelectedGroup)));
                                SiteItemsListView = new BindableCollection<object>(PeopleInfo);
                                SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User20.png";
                                PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User64.png";
                            }
                            else
                            {
                                // GroupsInfo is replaced only here, so RollUp always shows the
                                // groups from the last load.
                                GroupsInfo = new List<SKPeopleOrGroupInfo>(await Task.Run(() => spContentManager.GetGroups()));
                                SiteItemsListView = new BindableCollection<object>(GroupsInfo);
                                SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Group20.png";
                                PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Group64.png";
                            }
                            break;
                        case SharePointSiteObject.SPUsers:
                            PeopleInfo = new List<SKPeopleOrGroupInfo>(await Task.Run(() => spContentManager.GetUsers()));
                            SiteItemsListView = new BindableCollection<object>(PeopleInfo);
                            SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User20.png";
                            PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User64.png";
                            break;
                        case SharePointSiteObject.SPPermissions:
                            PermissionList = new List<SKPermission>(await Task.Run(() => spContentManager.GetPermissions()));
                            SiteItemsListView = new BindableCollection<object>(PermissionList);
                            SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Permission20.png";
                            PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Permission64.png";
                            break;
                    }
                    
                    // Any other siteObject matches no case, leaving SiteItemsListView as it was;
                    // whatever it holds becomes the unfiltered copy.
                    RawUserGroupList = SiteItemsListView;
                    HasItems = SiteItemsListView.Count > 0;
                    IsBusy = false;
                }
                else
                {
                    // The cookie step reported an error, so the list shows one message row instead
                    // of data.
                    CreateExceptionObject(new System.Exception("The Cyrenex App requires permissions. Please review and Consent to perform the migrations."));
                }
            }
            catch (System.Exception e)
            {
                // Failures in the cookie refresh or the fetch are logged, flagged in HasErrors and
                // shown as a row.
                MigrationConfig.Logger.LogException(e,"");
                HasErrors = true;
                CreateExceptionObject(e);
            }
        }

        /// <summary>
        /// Replaces the list with one anonymous object whose Name is the message, so a template
        /// that binds Name can display it. HasItems and RawUserGroupList are left unchanged.
        /// </summary>
        void CreateExceptionObject(System.Exception e)
        {
            SiteItemsListView = new BindableCollection<object>();
            var exceptionMessage = new { Name = e.Message };
            SiteItemsListView.Add(exceptionMessage);
            SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Error25.png";
            IsBusy = false;
        }

        public async void OnItemDoubleClicked(SKPeopleOrGroupInfo selectedItem)
        {
            // Acts only on the group tab, when not already drilled in, and never for SPModernGroup
            // items.
            if (selectedItem != null && IsGroupTab && !IsDrillDown && selectedItem.SPSiteObject != SharePointSiteObject.SPModernGroup)
            {
               
                try
                {
                    IsBusy = true;
                    // Members are fetched before any state changes, so a failed fetch leaves the
                    // group list on screen.
                    PeopleInfo = new List<SKPeopleOrGroupInfo>(await Task.Run(() => SPContentManager.GetGroupUsers(SPContentManager.Connection, selectedItem)));
                    GroupName = selectedItem.Name;
                    SelectedGroup = selectedItem;
                    IsDrillDown = true;
                    ObjectType = SharePointSiteObject.SPUsers;
                    SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User20.png";
                    PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/User64.png";
                    // Both references point to the members list, so CloseSearch returns to members
                    // rather than groups.
                    RawUserGroupList = SiteItemsListView = new BindableCollection<object>(PeopleInfo);
                   
                }
                catch (System.Exception e)
                {
                    // Keeps the pane in group mode after a failed drill-down.
                    ObjectType = SharePointSiteObject.SPGroups;
                    MigrationConfig.Logger.LogException(e, "");
                    await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null, e.Message), this);
                }
                finally
                {
                    IsSearchEnabled = IsBusy = false;
                    HasItems = SiteItemsListView != null && SiteItemsListView.Count > 0;
                    // An empty result shows "No users found"; otherwise the text is "No items
                    // found".
                    NoItemsText = HasItems ? "No items found" : "No users found";
                }
            }
        }

        /// <summary>
        /// Returns from a group's members to the cached GroupsInfo without fetching. Clearing
        /// IsDrillDown and setting ObjectType to SPGroups restores group-mode search, refresh and
        /// deletion.
        /// </summary>
        public async Task RollUp()
        {
            IsBusy = true;
            IsSearchEnabled = IsDrillDown = false;
            ObjectType = SharePointSiteObject.SPGroups;
            await Task.Run(() =>
            {
                SiteItemsListView = null;
                RawUserGroupList = SiteItemsListView = new BindableCollection<object>(GroupsInfo);
                SiteItemImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Group20.png";
                PropImage = "/Cyrenex.SPMigrator.WPF.App;component/Images/Group64.png";
                HasItems = SiteItemsListView.Count > 0;
            });
            IsBusy = false;
        }

        public void OnItemSelected(IList selectedItems)
        {
            // Refills the existing collection in place, so the SelectedItems setter and its
            // notifications do not fire here.
            SelectedItems.Clear();
            SelectedItems.AddRange(selectedItems.Cast<object>());
            // Example: three selected rows give SelectedItem null and a count of 3, so
            // SelectedItemsVisibility is Visible and the properties panel is Collapsed. Setting
            // the count last raises both visibility notifications.
            SelectedItem = SelectedItems.Count == 1 ? SelectedItems.FirstOrDefault() : null;
            SelectedItemsCount = SelectedItems.Count();
        }

        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SiteItemsListView = null;
            // The list stays null and IsBusy stays true for one second, but only when a search
            // with text ran over a non-empty list.
            if (HasItems && !string.IsNullOrEmpty(SearchText)) await Task.Delay(1000);
            // Restores the unfiltered list saved by the last load or drill-down.
            SiteItemsListView = RawUserGroupList;
            HasItems = SiteItemsListView.Count > 0;
            IsBusy = false;
        }

        public override void Search()
        {
            // The search box opens only when there are items, and any earlier text is cleared.
            if (HasItems) IsSearchEnabled = true;
            SearchText = null;
        }

        public void SearchData(KeyEventArgs e)
        {
            try
            {
                // Only Enter with non-blank text filters; other keys leave the list alone, though
                // the finally block still recomputes HasItems.
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                {
                    // SearchText itself is lowercased, so the bound box shows lowercase text, and
                    // each Name is lowercased for a case-insensitive substring match.
                    SearchText = SearchText.ToLower();
                    SiteItemsListView = null;

                    switch (ObjectType)
                    {
                        case SharePointSiteObject.SPGroups:
                            // During a drill-down a member also matches on its SPSiteObject name,
                            // so typing "users" lists every member whose kind is SPUsers.
                            SiteItemsListView = IsDrillDown ? new BindableCollection<object>(PeopleInfo.Where(x => x.Name.ToLower().Contains(SearchText) || x.SPSiteObject.ToString().ToLower().Contains(SearchText)))
                                : new BindableCollection<object>(GroupsInfo.Where(x => x.Name.ToLower().Contains(SearchText)));
                            break;
                        case SharePointSiteObject.SPUsers:
                            SiteItemsListView = new BindableCollection<object>(PeopleInfo.Where(x => x.Name.ToLower().Contains(SearchText)));
                            break;
                        case SharePointSiteObject.SPPermissions:
                            SiteItemsListView = new BindableCollection<object>(PermissionList.Where(x => x.Name.ToLower().Contains(SearchText)));
                            break;
                        // Any other ObjectType leaves the list null, so HasItems becomes false.
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                // Any exception while filtering restores the unfiltered list.
                SiteItemsListView = RawUserGroupList;
            }
            finally
            {
                HasItems = SiteItemsListView != null && SiteItemsListView.Count > 0;
            }
        }

        public async void ViewItemDetailsDialog()
        {
            try
            {
                // Groups need a server round trip for full properties, which are then published
                // for another view to display.
                if (ObjectType == SharePointSiteObject.SPGroups && !HasErrors)
                {
                    SKGroup result;

                    result = await Task.Run(() => SPContentManager.GetGroupProperty((SKPeopleOrGroupInfo)SelectedItem, true));
                    EventAggregator.PublishOnUIThread(new ShowGroupPropertiesMessage() { SKGroup = result, ViewModelId = MigrationConfig.Id });
                }
                else if (ObjectType == SharePointSiteObject.SPUsers || ObjectType == SharePointSiteObject.SPFarmAccounts || ObjectType == SharePointSiteObject.SPTenantAccounts || ObjectType == SharePointSiteObject.SPPermissions && !HasErrors)
                {
                    // These kinds are published as they are, with ObjectType telling the receiver
                    // how to show the item.
                    EventAggregator.PublishOnUIThread(new ShowSiteItemPropertiesMessage() { Item = SelectedItem, ObjectType = ObjectType, ViewModelId = MigrationConfig.Id });
                }
            }
            catch (System.Exception ex)
            {
                await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, ex, ""), this);
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        public async void RefreshCollection()
        {
            // Closes any search, then reloads the current kind; during a drill-down this fetches
            // the group's members again.
            IsSearchEnabled = false;
            await PoppulateSiteItems(SPContentManager, ObjectType);
        }

        public async void DeleteItem(KeyEventArgs keyArgs)
        {
            // Keyboard entry point; only the Delete key triggers the confirmed delete.
            if (keyArgs.Key == Key.Delete)
                await DeleteItem();
        }

        /// <summary>
        /// Asks for confirmation first. Cancelling only clears IsBusy, while Ok deletes the
        /// selection and then reloads the list.
        /// </summary>
        public async Task DeleteItem()
        {
            IsBusy = true;
            var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);
            if (result == MetroDialogResult.Ok)
            {
                try
                {
                    if (SelectedItems.Count > 0)
                    {
                        var items = SelectedItems.ToList();
                        var selectedItems = SelectedItems.Cast<SKSiteObject>();

                        // The Count check guarantees a first item. Its kind selects the deletion
                        // call, and the whole selection is cast to the type that call needs.
                        switch (selectedItems.FirstOrDefault().SPSiteObject)
                        {
                            case SharePointSiteObject.SPGroups:
                                var groups = new List<SKPeopleOrGroupInfo>();
                                groups = SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList();
                                await Task.Run(() => SPContentManager.DeleteGroups(groups));
                                break;
                            case SharePointSiteObject.SPUsers:
                                // Outside a drill-down users are removed from the site by
                                // LoginName. Inside one they are removed only from SelectedGroup,
                                // by its ID.
                                if (!isDrillDown)
                                {
                                    var userNames = new List<string>();
                                    foreach (var item in selectedItems)
                                    {
                                        var user = item as SKPeopleOrGroupInfo;
                                        userNames.Add(user.LoginName);
                                    }
                                    await Task.Run(() => SPContentManager.DeleteUsers(userNames));
                                }
                                else
                                {
                                    var grpUsers = SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList();
                                    await Task.Run(() => SPContentManager.DeleteGroupUsers(grpUsers,SelectedGroup.ID));
                                }
                                break;
                            case SharePointSiteObject.SPPermissions:
                                var permissions = new List<SKPermission>();
                                permissions = SelectedItems.Cast<SKPermission>().ToList();
                                await Task.Run(() => SPContentManager.DeletePermissionLevels(permissions));
                                break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Delete failures are published as a message instead of shown here, then
                    // logged.
                    EventAggregator.PublishOnUIThread(new ExceptionPublishMessage(ex, MigrationConfig.Id));
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    // The reload runs whether the delete succeeded or not, so the list matches the
                    // server afterwards.
                    await PoppulateSiteItems(SPContentManager, ObjectType);
                    IsBusy = false;
                }

            }
            IsBusy = false;
        }

        public bool CanDeleteItem
        {
            // True once the constructor has assigned SelectedItems, whatever its count.
            get => SelectedItems != null;
        }

        /// <summary>
        /// Function to Open the Site Url in your deafult browser
        /// </summary>
        /// <param name="url"></param>
        public void OpenUrl(string url)
        {
            try
            {
                if (!String.IsNullOrEmpty(url))
                {
                    // SP2010 and SP2013 use the plain _layouts path, and every other version uses
                    // _layouts/15. The url is joined directly, so it must end with a slash: "X/"
                    // on a newer version with SPGroups opens "X/_layouts/15/groups.aspx".
                    if (CurrentSharePointVersion == SharePointVersion.SP2010 || CurrentSharePointVersion == SharePointVersion.SP2013)
                    {
                        switch (ObjectType)
                        {
                            case SharePointSiteObject.SPUsers:
                                System.Diagnostics.Process.Start(url + "_layouts/people.aspx?MembershipGroupId=0");
                                break;
                            case SharePointSiteObject.SPGroups:
                                System.Diagnostics.Process.Start(url + "_layouts/groups.aspx");
                                break;
                            case SharePointSiteObject.SPPermissions:
                                System.Diagnostics.Process.Start(url + "_layouts/role.aspx");
                                break;
                            // Other object kinds open nothing.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        switch (ObjectType)
                        {
                            case SharePointSiteObject.SPUsers:
                                System.Diagnostics.Process.Start(url + "_layouts/15/people.aspx?MembershipGroupId=0");
                                break;
                            case SharePointSiteObject.SPGroups:
                                System.Diagnostics.Process.Start(url + "_layouts/15/groups.aspx");
                                break;
                            case SharePointSiteObject.SPPermissions:
                                System.Diagnostics.Process.Start(url + "_layouts/15/role.aspx");
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Failures to start the browser are logged only.
                MigrationConfig.Logger.LogException(e, "");
            }
        }

        #region IDropTarget implementation

        /// <summary>
        /// Highlights the pane and allows any drop effect only when IsDragSource is false, so a
        /// drag that started in this pane cannot be dropped on it.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = IsDragSource == false ? System.Windows.DragDropEffects.All : System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// No dragged data is read here. The pane publishes a DraggedMessage carrying its id and
        /// current ObjectType, and subscribers react to it.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (IsDragSource == false)
            {
                var message = new DraggedMessage()
                {
                    ViewModelId = MigrationConfig.Id,
                    SharePointSiteObject = ObjectType

                };
                EventAggregator.PublishOnUIThread(message);
            }
        }

        #endregion
    }
}
