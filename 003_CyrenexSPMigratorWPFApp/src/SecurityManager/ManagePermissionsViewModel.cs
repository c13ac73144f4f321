/*
 * Backs a two-tab permissions screen for one site: tab 0 shows the site's lists and libraries
 * fetched through ISecurityManager, and any other tab builds a GroupsViewModel for the site's web
 * permissions. Loaded nodes are kept unfiltered in RawResources, and Resources is rebuilt from
 * them whenever the unique/inheriting checkboxes or the search text change. Checkbox handlers
 * record picks in _selectedItems and then publish a SiteObjectSelectedMessage tagged with ParentId
 * through the event aggregator. The select-all, per-item and filter paths share the
 * _isCheckboxChecked flag, so setting one checkbox from code does not re-run the other handlers.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public class ManagePermissionsViewModel : ManageBaseScreen
    {
        #region Fields

        private BindableCollection<ResourceNode> resources;
        private int selectedIndex;
        private GroupsViewModel groupsView;

        private string siteUrl;
        /// <summary>
        /// Nodes the user has ticked, matched by Resource.ID. The list survives filtering and
        /// searching and is reset only when lists are reloaded.
        /// </summary>
        List<ResourceNode> _selectedItems;

        private bool isUniquePermissionChecked, isInheritPermissionChecked;
        private bool hasAnyPermissionSelected;

        private int? selectedResouresCount;
        private int resourcesCount;
        private bool isSelectAllChecked;
        /// <summary>
        /// Re-entrancy guard. While it is true, SelectAllChecked and ItemChecked return at once, so
        /// code can set IsSelectAllChecked or item states without cascading selection changes.
        /// </summary>
        private bool _isCheckboxChecked = false;

        #endregion

        #region Properties

        public BindableCollection<ResourceNode> Resources
        {
            get { return resources; }
            set
            {
                resources = value;
                // Clearing Resources also drops the unfiltered copy, so FilterResources, which
                // checks RawResources, does nothing until lists are loaded again.
                if (value == null)
                    RawResources = null;
                NotifyOfPropertyChange(() => Resources);
            }
        }

        public List<ResourceNode> RawResources { get; set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                // Tab handling runs before the change notification. Index 0 republishes the list
                // selection; any other index builds a fresh GroupsViewModel.
                TabSelectionChanged();
                NotifyOfPropertyChange(() => SelectedIndex);
            }
        }

        public GroupsViewModel GroupsView
        {
            get { return groupsView; }
            set
            {
                groupsView = value;
                NotifyOfPropertyChange(() => GroupsView);
            }
        }

        public bool IsUniquePermissionChecked
        {
            get { return isUniquePermissionChecked; }
            set
            {
                isUniquePermissionChecked = value;
                // Each toggle rebuilds Resources from RawResources, and FilterResources reads both
                // checkbox flags itself.
                FilterResources(value);
                NotifyOfPropertyChange(() => IsUniquePermissionChecked);
            }
        }

        public bool IsInheritPermissionChecked
        {
            get { return isInheritPermissionChecked; }
            set
            {
                isInheritPermissionChecked = value;
                FilterResources(value);
                NotifyOfPropertyChange(() => IsInheritPermissionChecked);
            }
        }

        public bool HasAnyPermissionSelected
        {
            get { return hasAnyPermissionSelected; }
            set
            {
                hasAnyPermissionSelected = value;
                NotifyOfPropertyChange(() => HasAnyPermissionSelected);
            }
        }

        public int? SelectedResouresCount
        {
            // Zero is exposed as null, so a bound count shows nothing instead of 0. For example,
            // after PublishMessage sets 0, the getter yields null.
            get { return selectedResouresCount == 0 ? null : selectedResouresCount; }
            set
            {
                selectedResouresCount = value;
                NotifyOfPropertyChange(() => SelectedResouresCount);
            }
        }

        public int ResourcesCount
        {
            get { return resourcesCount; }
            set
            {
                resourcesCount = value;
                NotifyOfPropertyChange(() => ResourcesCount);
            }
        }

        public bool IsSelectAllChecked
        {
            get { return isSelectAllChecked; }
            set
            {
                isSelectAllChecked = value;
                // Select-all pushes the new state to every visible item, unless the change came
                // from code that holds the _isCheckboxChecked guard.
                SelectAllChecked(value);
                NotifyOfPropertyChange(() => IsSelectAllChecked);
            }
        }

        public bool IsSearchApplied { get; set; }

        #endregion

        #region Constructor

        public ManagePermissionsViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            IMetroDialogManager dialogManager,
            Connection connection,
            Resource selectedNode,
            Guid parentId)
            : base(eventAggregator, connection)
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            EventAggregator.Subscribe(this);
            DialogManager = dialogManager;
            SelectedSite = selectedNode;
            siteUrl = selectedNode.SiteUrl;
            ParentId = parentId;
            // The chained assignment runs right to left: IsInheritPermissionChecked, then
            // HasAnyPermissionSelected, then IsUniquePermissionChecked. Both checkbox setters call
            // FilterResources, which skips its work here because RawResources is still null until
            // it is assigned below.
            IsUniquePermissionChecked = HasAnyPermissionSelected = IsInheritPermissionChecked = true;
            _selectedItems = new List<ResourceNode>();
            RawResources = new List<ResourceNode>();
            Resources = new BindableCollection<ResourceNode>();
        }

        #endregion

        #region Methods

        public async Task GetLists(bool showBusy = true)
        {
            try
            {
                // Clearing the selection and both collections before the fetch drops picks tied to
                // the previous load. Resources = null also nulls RawResources through its setter.
                _selectedItems = new List<ResourceNode>();
                IsBusy = showBusy;
                RawResources = null;
                Resources = null;
                Resources = new BindableCollection<ResourceNode>();
                using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    var lists = (await securityMngr.GetLists(Connection, siteUrl)).Select(s => s.ToResource()).ToList();

                    Resources = new BindableCollection<ResourceNode>(lists.Select(s => new ResourceNode(s, null, false)));
                    // RawResources gets its own list holding the same node objects. Later
                    // filtering can replace Resources without losing the full set, and selection
                    // state set on a node shows in both.
                    RawResources = Resources.ToList();
                }
                // Resetting select-all runs SelectAllChecked(false), which unticks every node and
                // publishes the now empty selection.
                IsSelectAllChecked = false;
            }
            catch (Exception ex)
            {
                // On failure, the error text becomes the empty-state message and
                // HasAnyPermissionSelected is cleared.
                HasAnyPermissionSelected = false;
                NoItemsMsg = ex.GetExceptionMessage();
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // Resources was set to an empty collection before the fetch, so the count is 0
                // when loading failed.
                ResourcesCount = Resources.Count;
                IsBusy = false;
            }
        }

        public void OpenPermissions(ResourceNode node)
        {
            try
            {
                IsBusy = false;
                // Publishes a request to show this list's permissions, then marks only the opened
                // node as selected. IsSelected is set directly here, so _selectedItems and the
                // published selection are not updated.
                EventAggregator.PublishOnCurrentThread(new ShowListPermsMessage(node.Resource, node.Resource.ID, ParentId));
                foreach (var item in Resources)
                    item.IsSelected = false;
                node.IsSelected = true;
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Because this is async void, callers resume at the first await, before Resources is
        /// rebuilt, and its exceptions are caught inside. Example: with unique ticked and
        /// inheriting unticked, only nodes whose HasUniquePermission is true remain; with both
        /// unticked, the result is empty.
        /// </summary>
        public async void FilterResources(bool isPermissionTypeChecked = false)
        {
            if (RawResources != null)
            {
                try
                {
                    IsBusy = true;
                    await Task.Run(() =>
                    {
                        // Every node must carry a HasUniquePermission value, since .Value is read.
                        var lst = RawResources.Where(res => (res.Resource.HasUniquePermission.Value && IsUniquePermissionChecked)
                        || (!res.Resource.HasUniquePermission.Value && IsInheritPermissionChecked));

                        //If search is enabled apply the search criteria on the updated list pased on check box filtering 
                        if (IsSearchEnabled)
                            Resources = new BindableCollection<ResourceNode>(lst.Where(x => x.Resource.Name.Contains(SearchText ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToList());
                        else
                            Resources = new BindableCollection<ResourceNode>(lst);

                        // The guard is held while select-all is derived from the visible items, so
                        // SelectAllChecked does not re-select or unselect them. Select-all ends
                        // true only when every visible node is already selected.
                        _isCheckboxChecked = true;
                        if (Resources.Count > 0)
                            IsSelectAllChecked = !Resources.Any(p => !p.IsSelected);
                        else
                            IsSelectAllChecked = false;
                        _isCheckboxChecked = false;

                    });
                }
                catch (Exception ex)
                {
                    MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    // Picks the empty-state text. An active search with no hits comes first, then
                    // whichever checkbox is ticked, and otherwise a prompt to tick a category.
                    if (Resources != null && Resources.Count > 0)
                        HasAnyPermissionSelected = true;
                    else
                    {
                        if (Resources.Count == 0 && !string.IsNullOrEmpty(SearchText))
                        {
                            NoItemsMsg = "No lists/libraries found";
                        }
                        else
                        {
                            if (IsUniquePermissionChecked)
                            {
                                NoItemsMsg = "Lists with unique permissions are not found";
                            }
                            else if (IsInheritPermissionChecked)
                            {
                                NoItemsMsg = "Lists with inheriting permissions are not found";
                            }
                            else
                                NoItemsMsg = "Select at least one permission category to display lists and libraries of its type";
                        }

                    }
                    // Recomputed after the branch and followed by PublishMessage, so the counts
                    // and the published selection match the new visible list.
                    HasAnyPermissionSelected = Resources != null && Resources.Count > 0;
                    PublishMessage();
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Skipped while the guard is held, so programmatic IsSelectAllChecked updates do not
        /// change items. Otherwise every visible node takes the new state and _selectedItems is
        /// synced; nodes hidden by the filter or search keep their state.
        /// </summary>
        public void SelectAllChecked(bool canSelectAll)
        {
            if (!_isCheckboxChecked)
            {
                _isCheckboxChecked = true;

                foreach (var item in Resources)
                {
                    item.IsSelected = canSelectAll;
                    ItemSelected(item, canSelectAll);
                }
                _isCheckboxChecked = false;
                PublishMessage();
            }
        }

        public void OpenUrl(ResourceNode resource)
        {
            var redirectUrl = getNodeRedirectUrl(resource);

            // Nothing is started when no URL was derived.
            if (!string.IsNullOrEmpty(redirectUrl))
                Process.Start(redirectUrl);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Folders get no URL, so OpenUrl opens nothing. List, library, item and page types open
        /// the node's SiteUrl, and any other type opens SiteUrl joined with the node's Url.
        /// </summary>
        private string getNodeRedirectUrl(ResourceNode resource)
        {
            if (resource?.Resource == null)
                return string.Empty;

            switch (resource.Resource.NodeType)
            {
                case SharePointSiteObject.FolderObject:
                    return string.Empty;
                case SharePointSiteObject.Library:
                case SharePointSiteObject.ListObject:
                case SharePointSiteObject.GenericList:
                case SharePointSiteObject.GenericListItem:
                case SharePointSiteObject.PublishingPages:
                case SharePointSiteObject.DefaultPageObject:
                    return resource.Resource.SiteUrl;
                default:
                    return SKHelper.UrlCombine(resource.Resource.SiteUrl, resource.Resource.Url);
            }
        }

        private void TabSelectionChanged()
        {
            if (SelectedIndex == 0)
            {
                PublishMessage();
            }
            else
            {
                GetPermissions();
            }
        }

        /// <summary>
        /// Each call builds a new GroupsViewModel for the selected site, loads the current web's
        /// permissions and button names, and then publishes an empty selection to subscribers.
        /// </summary>
        private async void GetPermissions()
        {
            GroupsView = new GroupsViewModel(MigrationBaseFactory, EventAggregator, DialogManager, Connection, SelectedSite, ParentId, null);
            await GroupsView.GetCurrentWebPermissions();
            await GroupsView.UpdateButtonNames(null);
            EventAggregator.PublishOnCurrentThread(new SiteObjectSelectedMessage(new List<Resource>(), ParentId));
        }

        /// <summary>
        /// Opens the search box with no text. Filtering happens only when SearchData sees Return.
        /// </summary>
        public virtual void Search()
        {
            IsSearchEnabled = true;
            SearchText = null;
        }

        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            IsSearchApplied = false;
            // After a one-second pause, the text is cleared and the list is refiltered by the
            // checkbox flags alone.
            await Task.Delay(1000);
            SearchText = string.Empty;
            FilterResources();
            HasAnyPermissionSelected = (Resources != null && Resources.Count > 0);
            IsBusy = false;
        }

        public void SearchData(KeyEventArgs e)
        {
            try
            {
                // Only Return with non-blank text starts a search. Lowering the text does not
                // change matching, which is already case-insensitive.
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                {
                    IsBusy = true;
                    SearchText = SearchText.ToLower();
                    FilterResources();
                    HasAnyPermissionSelected = Resources.Count > 0;
                    NoItemsMsg = HasItems ? NoItemsMsg : "No items found";
                    // IsSearchApplied keeps ItemChecked from turning select-all on while results
                    // are narrowed by a search.
                    IsSearchApplied = true;
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Page 0

        /// <summary>
        /// Tab 0, or canLoadLists, reloads lists, clears the selection and ticks both categories
        /// (each tick refilters), then publishes an empty selection. Any other tab discards
        /// GroupsView and rebuilds it through GetPermissions.
        /// </summary>
        public async Task RefreshCollection(bool canLoadLists = false, bool showBusy = true)
        {
            InitializeCancellationToken();
            if (SelectedIndex == 0 || canLoadLists)
            {
                _selectedItems = new List<ResourceNode>();
                await GetLists(showBusy);
                IsUniquePermissionChecked = IsInheritPermissionChecked = true;
                EventAggregator.PublishOnCurrentThread(new SiteObjectSelectedMessage(new List<Resource>(), ParentId));
            }
            else
            {
                GroupsView = null;
                GetPermissions();
            }
        }

        /// <summary>
        /// Guarded like SelectAllChecked. The node's state changes, select-all is set while the
        /// guard is held so it leaves other items alone, then _selectedItems and the published
        /// message are updated. Example: ticking the last unselected node of 3 visible ones sets
        /// select-all true, unless a search is applied.
        /// </summary>
        public void ItemChecked(ResourceNode node, bool isChecked)
        {
            if (!_isCheckboxChecked)
            {
                _isCheckboxChecked = true;
                node.IsSelected = isChecked;
                IsSelectAllChecked = !Resources.Any(p => !p.IsSelected) && !IsSearchApplied;
                ItemSelected(node, isChecked);
                PublishMessage();
                _isCheckboxChecked = false;
            }
        }

        #endregion

        #region Selection Helpers

        private void ItemSelected(ResourceNode node, bool isChecked)
        {
            // Membership is checked by Resource.ID, so a node is added at most once even if ticked
            // again. Removal uses the node reference.
            var isAlreadyAdded = _selectedItems.Any(s => s.Resource.ID == node.Resource.ID);
            if (isChecked && !isAlreadyAdded)
            {
                _selectedItems.Add(node);
            }
            else if (!isChecked & isAlreadyAdded)
            {
                _selectedItems.Remove(node);
            }
        }

        private void SetSelectedCount()
        {
            // Counts cover only visible nodes. For example, after filtering the count can read 2
            // of 5 even if more nodes were picked earlier.
            SelectedResouresCount = Resources.Count(s => s.IsSelected);
            ResourcesCount = Resources.Count;
        }

        private void PublishMessage()
        {
            SetSelectedCount();
            // A non-empty message is sent only if some picked node is in a ticked category, and it
            // then carries every picked resource, including those in unticked categories.
            // Otherwise subscribers get an empty list and the selected count becomes 0.
            if (_selectedItems.Any(res => (res.Resource.HasUniquePermission.Value && IsUniquePermissionChecked)
                        || (!res.Resource.HasUniquePermission.Value && IsInheritPermissionChecked)))
            {
                EventAggregator.PublishOnCurrentThread(new SiteObjectSelectedMessage(_selectedItems.Select(s => s.Resource).ToList(), ParentId));
            }
            else
            {
                EventAggregator.PublishOnCurrentThread(new SiteObjectSelectedMessage(new List<Resource>(), ParentId));
                SelectedResouresCount = 0;
            }
        }

        /// <summary>
        /// Computes counts from _selectedItems and RawResources per ticked category instead of from
        /// the visible list. With both categories unticked, or no visible nodes, the counts are
        /// left unchanged.
        /// </summary>
        private void UpdateSelectAll()
        {
            if (Resources != null && Resources.Count > 0)
            {
                if (IsUniquePermissionChecked && IsInheritPermissionChecked)
                {
                    SelectedResouresCount = _selectedItems.Count;
                    ResourcesCount = RawResources.Count;
                }
                else if (IsUniquePermissionChecked)
                {
                    SelectedResouresCount = _selectedItems.Count(s => s.Resource.HasUniquePermission.Value);
                    ResourcesCount = RawResources.Count(res => res.Resource.HasUniquePermission.Value && IsUniquePermissionChecked);
                }
                else if (IsInheritPermissionChecked)
                {
                    SelectedResouresCount = _selectedItems.Count(s => !s.Resource.HasUniquePermission.Value);
                    ResourcesCount = RawResources.Count(res => !res.Resource.HasUniquePermission.Value && IsInheritPermissionChecked);
                }
            }
        }

        #endregion
    }
}
