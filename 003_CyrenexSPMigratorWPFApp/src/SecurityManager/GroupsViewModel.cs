/*
 * Lists the permission entries on a selected SharePoint site, web, list or item as selectable
 * rows, and lets the user search them, expand group memberships, remove users from groups and
 * start permission operations. The screen first resolves whether the node has unique permissions
 * (GetCurrentWebPermissions). UpdateButtonNames then uses that to set labels, tooltips and
 * HasUniquePermission before loading rows through GetGroups. Operations that change permissions
 * are not run here: they are published as PermissionsMessage or WebPermissionOperationsMessage
 * tagged with ParentId. A GroupPermissionsUpdatedMessage carrying this instance's own ViewModelId
 * triggers a reload. Two lists are kept per level, an unfiltered source (_rawGroups, and each
 * group's rawUsers) and a displayed collection rebuilt from it for searching and paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using AutoMapper;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.Helper;
using System.Data;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
using Microsoft.WindowsAzure.Storage.Table.Protocol;
using Cyrenex.SPMigrator.SKModels.Notifications;
using System.Windows.Media.TextFormatting;
using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public class GroupsViewModel : ManageBaseScreen, IHandle<GroupPermissionsUpdatedMessage>
    {
        #region Class level variables
        private BindableCollection<SecurityGroup> groups;
        private string inheritBtnName;
        private string removePermissionBtnName;
        private string inheritanceCheckBtnName;
        private bool hasUniquePermission;
        private bool canEnableInheritBtns;
        private string inheritPermisonTooltip;
        private string inheritanceCheckTooltip;
        private string grantPrmsnTooltip;
        private string editPermissionTooltip;
        private string removeUserPermissionsTooltip;
        private bool canRemovePermissions;
        /// <summary>
        /// Re-entrancy guard: while true, GroupSelected and SelectGroupLevelPermissions skip their
        /// work, so bulk selection changes are not recounted row by row.
        /// </summary>
        private bool _isGroupBySelectAllChecked;
        private bool canShowSelectAll;
        private string _siteUrl;
        /// <summary>
        /// True for any node type other than List or DocumentLibrary; set once in the constructor.
        /// </summary>
        public bool isSeletedWeb;
        private string listId;
        /// <summary>
        /// Mirrors SelectedSite.HasUniquePermission; null means the root site or a node type whose
        /// inheritance state is not looked up here.
        /// </summary>
        private bool? siteHasUniquePermissions;
        private bool isSelectAllChecked;
        /// <summary>
        /// Stored as given; the SelectedGroupsCount getter turns a stored 0 into null.
        /// </summary>
        private int? selectedGroupsCount;
        private int groupsCount;

        #endregion

        #region Properties
        /// <summary>
        /// Assigning null also drops _rawGroups, so any code that clears the displayed list but
        /// still needs the unfiltered source must save and restore it (see SearchData).
        /// </summary>
        public BindableCollection<SecurityGroup> Groups { get { return groups; } set { groups = value; if (value == null) _rawGroups = null; NotifyOfPropertyChange(() => Groups); } }
        /// <summary>
        /// Unfiltered, name-ordered rows from the last successful load; Groups is rebuilt from this
        /// when a search is opened or closed.
        /// </summary>
        private List<SecurityGroup> _rawGroups { get; set; }
        public string InheritBtnName { get { return inheritBtnName; } set { inheritBtnName = value; NotifyOfPropertyChange(() => InheritBtnName); } }
        public string RmovePermissionBtnName { get { return removePermissionBtnName; } set { removePermissionBtnName = value; NotifyOfPropertyChange(() => RmovePermissionBtnName); } }
        public string InheritanceCheckBtnName { get { return inheritanceCheckBtnName; } set { inheritanceCheckBtnName = value; NotifyOfPropertyChange(() => InheritanceCheckBtnName); } }
        public bool HasUniquePermission { get { return hasUniquePermission; } set { hasUniquePermission = value; NotifyOfPropertyChange(() => HasUniquePermission); } }
        public bool CanEnableInheritBtn { get { return canEnableInheritBtns; } set { canEnableInheritBtns = value; NotifyOfPropertyChange(() => CanEnableInheritBtn); } }
        public string InheritPermisonTooltip { get { return inheritPermisonTooltip; } set { inheritPermisonTooltip = value; NotifyOfPropertyChange(() => InheritPermisonTooltip); } }
        public string InheritanceCheckTooltip { get { return inheritanceCheckTooltip; } set { inheritanceCheckTooltip = value; NotifyOfPropertyChange(() => InheritanceCheckTooltip); } }
        public string GrantPrmsnTooltip { get { return grantPrmsnTooltip; } set { grantPrmsnTooltip = value; NotifyOfPropertyChange(() => GrantPrmsnTooltip); } }
        public string EditPermissionTooltip { get { return editPermissionTooltip; } set { editPermissionTooltip = value; NotifyOfPropertyChange(() => EditPermissionTooltip); } }
        public string RemoveUserPermissionsTooltip { get { return removeUserPermissionsTooltip; } set { removeUserPermissionsTooltip = value; NotifyOfPropertyChange(() => RemoveUserPermissionsTooltip); } }
        public bool CanRemovePermissions { get { return canRemovePermissions; } set { canRemovePermissions = value; NotifyOfPropertyChange(() => CanRemovePermissions); } }
        public bool CanShowSelectAll { get { return canShowSelectAll; } set { canShowSelectAll = value; NotifyOfPropertyChange(() => CanShowSelectAll); } }
        /// <summary>
        /// Besides storing the id, this chooses the remove button label: a null or empty id means
        /// the pane shows a web, so the label says "Remove Web Permissions".
        /// </summary>
        public string ListId { get { return listId; } set { listId = value; RmovePermissionBtnName = string.IsNullOrEmpty(value) ? "Remove Web Permissions" : "Remove Permissions"; NotifyOfPropertyChange(() => ListId); } }
        public bool? SiteHasUniquePermissions { get { return siteHasUniquePermissions; } set { siteHasUniquePermissions = value; NotifyOfPropertyChange(() => SiteHasUniquePermissions); } }
        public bool IsSelectAllChecked { get { return isSelectAllChecked; } set { isSelectAllChecked = value; NotifyOfPropertyChange(() => IsSelectAllChecked); } }
        /// <summary>
        /// Returns null instead of 0, so a bound count can show nothing when no row is selected;
        /// for example 3 selected returns 3, 0 selected returns null.
        /// </summary>
        public int? SelectedGroupsCount { get { return selectedGroupsCount == 0 ? null : selectedGroupsCount; } set { selectedGroupsCount = value; NotifyOfPropertyChange(() => SelectedGroupsCount); } }
        public int GroupsCount { get { return groupsCount; } set { groupsCount = value; NotifyOfPropertyChange(() => GroupsCount); } }
        #endregion

        #region Constructors
        /// <summary>
        /// ViewModelId is a fresh Guid matched by Handle for reloads, while ParentId is the id this
        /// screen stamps on the messages it publishes.
        /// </summary>
        public GroupsViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, IMetroDialogManager dialogManager, Connection connection, Resource selectedNode, Guid parentId, string listId = null) : base(eventAggregator, connection)
        {
            ViewModelId = Guid.NewGuid();
            // Subscribing here is what routes GroupPermissionsUpdatedMessage to Handle.
            EventAggregator.Subscribe(this);
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            DialogManager = dialogManager;
            SelectedSite = selectedNode;
            NoItemsMsg = "No items found";
            // Going through the property, not the field, so the remove button label is set at
            // construction.
            ListId = listId;
            isSeletedWeb = SelectedSite.NodeType != SharePointSiteObject.List && SelectedSite.NodeType != SharePointSiteObject.DocumentLibrary;
            _siteUrl = selectedNode.SiteUrl;
            ParentId = parentId;
        }
        #endregion

        #region Methods        
        #region Methods For Display Info  
        /// <summary>
        /// Only a Site node below the root is queried; on failure the exception is logged and
        /// HasUniquePermission keeps its previous value.
        /// </summary>
        public async Task GetCurrentWebPermissions()
        {
            if (SelectedSite.NodeType == SharePointSiteObject.Site)
            {
                // The root site has no parent to inherit from, so it is not queried and is marked
                // null instead.
                if (Connection.RootSiteUrl != SelectedSite.SiteUrl)
                {
                    try
                    {
                        IsBusy = true;
                        using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                        {
                            var hasUniqueRoleAssignments = await securityMngr.WebHasUniqueRoleAssignments(Connection, _siteUrl);
                            // Writes the same answer to the node and to this screen so both agree
                            // on the inheritance state.
                            SelectedSite.HasUniquePermission = SiteHasUniquePermissions = hasUniqueRoleAssignments;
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
                else
                {
                    SelectedSite.HasUniquePermission = null;
                }
            }
            // These node types are not queried here; both flags are reset to null, which
            // UpdateButtonNames treats like unique permissions.
            if (SelectedSite.NodeType == SharePointSiteObject.Web || SelectedSite.NodeType == SharePointSiteObject.List || SelectedSite.NodeType == SharePointSiteObject.Item || SelectedSite.NodeType == SharePointSiteObject.ListFolder)
            {
                SelectedSite.HasUniquePermission = null;
                SiteHasUniquePermissions = null;
            }
        }
        /// <summary>
        /// Must run after GetCurrentWebPermissions, because it reads
        /// SelectedSite.HasUniquePermission. It must also finish setting HasUniquePermission before
        /// GetGroups, since each SecurityGroup row is built with that flag.
        /// </summary>
        public async Task UpdateButtonNames(string listId)
        {
            try
            {
                IsBusy = true;

                // Null (root or unqueried node) and true both get the unique-permission labels;
                // only an explicit false gets the break-inheritance labels.
                if (SelectedSite.HasUniquePermission == null || (bool)SelectedSite.HasUniquePermission)
                {
                    InheritBtnName = "Inherit Permissions";
                    InheritanceCheckBtnName = "Compare Inheritance";
                    EditPermissionTooltip = "Edit permissions for the selected users or groups";
                    InheritanceCheckTooltip = "Compare permissions with parent web";
                    InheritPermisonTooltip = "Delete all unique permissions and inherit permissions from parent";
                    GrantPrmsnTooltip = "Grant permissions to users and groups";
                    RemoveUserPermissionsTooltip = "Remove permissions for the selected users or groups";
                    HasUniquePermission = true;
                }
                else
                {
                    InheritBtnName = "Break With Permissions";
                    InheritanceCheckBtnName = "Break Without Permissions";
                    InheritanceCheckTooltip = "Stop inheriting parent permissions. Changes made to the parent permissions in the future will not apply";
                    InheritPermisonTooltip = "Copy permissions from parent and then stop inheriting permissions. Changes made to the parent permissions in the future will not apply";
                    // One message fills all three tooltips; the word is "site" when listId is null
                    // and "list/library" otherwise.
                    RemoveUserPermissionsTooltip = GrantPrmsnTooltip = EditPermissionTooltip = string.Format("This {0} is using the same permissions as its parent site. To manage permissions directly for this {0}, use break permissions option", (listId == null ? "site" : "list/library"));
                    HasUniquePermission = false;
                }
                SiteHasUniquePermissions = SelectedSite.HasUniquePermission;
                // Inherit and break buttons stay disabled when the state is null, which covers the
                // root site.
                CanEnableInheritBtn = SelectedSite.HasUniquePermission != null;//Root site has null. therefore disable
                await GetGroups(listId);
                // Select-all is offered only when rows exist and permissions are unique, because
                // selection drives editing and removal that inherited permissions don't allow.
                CanShowSelectAll = HasItems && HasUniquePermission;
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
        /// Reloads all rows and resets the search text, the select-all box and the context buttons.
        /// Passing null or empty for listId queries the web's own role assignments, since GetListId
        /// turns that into a null Guid.
        /// </summary>
        public async Task GetGroups(string listId = null)
        {
            try
            {
                IsBusy = true;
                using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    InitializeCancellationToken();
                    SearchText = string.Empty;
                    // Clears selection-dependent buttons before the reload, because the new rows
                    // start unselected.
                    EnableContextLvlFeatures(false);
                    var permissions = await securityMngr.GetRoleAssignments(Connection, _siteUrl, GetListId(listId));
                    // Rows are sorted by member name and each is built with the current
                    // HasUniquePermission and ListId, so those must be set before this call.
                    _rawGroups = new List<SecurityGroup>(permissions.OrderBy(s => s.Member.Name).Select(s => new SecurityGroup(s, HasUniquePermission, ListId)));
                    Groups = new BindableCollection<SecurityGroup>(_rawGroups);
                    IsSelectAllChecked = false;
                }
            }
            catch (OperationCanceledException ex)
            {
                // On cancellation Groups keeps whatever it held before; the finally block still
                // recomputes counts from it.
                OperationCancelled();
                NotifyOperationCancelledMsg();
                ShowNotification();
                MigrationConfig.Logger.LogException(ex, "");
            }
            catch (Exception ex)
            {
                // Any other failure shows the error text in place of the empty-list message and
                // replaces the rows with an empty collection.
                HasItems = false;
                NoItemsMsg = ex.GetExceptionMessage();
                CanShowSelectAll = false;
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
                Groups = new BindableCollection<SecurityGroup>();
            }
            finally
            {
                // Runs on every path so HasItems, CanShowSelectAll and GroupsCount always match
                // what Groups holds after the attempt.
                HasItems = Groups != null && Groups.Count > 0;
                CanShowSelectAll = HasItems && HasUniquePermission;
                GroupsCount = Groups != null ? Groups.Count : 0;
                IsBusy = false;
            }
        }

        /// <summary>
        /// async void, so the caller is not held up and exceptions after the await are not observed
        /// by the caller.
        /// </summary>
        public async void RefreshCollection()
        {
            InitializeCancellationToken();
            await GetGroups(ListId);
            // For a web-level pane, an empty SiteObjectSelectedMessage with ParentId is published
            // after the reload; list panes skip this.
            if (string.IsNullOrEmpty(ListId))
                EventAggregator.PublishOnCurrentThread(new SiteObjectSelectedMessage(new List<Resource>(), ParentId));
        }

        #endregion

        #region Search Methods
        /// <summary>
        /// Only opens the search box; filtering happens in SearchData when Enter is pressed.
        /// </summary>
        public virtual void Search()
        {
            IsSearchEnabled = true;
            SearchText = null;
        }

        /// <summary>
        /// The one-second delay runs with IsBusy set, then the full unfiltered list is restored; if
        /// nothing was ever loaded, Groups is left as it is.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            await Task.Delay(1000);
            if (_rawGroups != null)
                Groups = new BindableCollection<SecurityGroup>(_rawGroups);
            HasItems = Groups != null && Groups.Count > 0;
            CanShowSelectAll = HasItems && HasUniquePermission;
            IsBusy = false;
        }
        /// <summary>
        /// Filters only on Enter with non-blank text and a loaded source, so other keys do nothing.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            try
            {
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText) && _rawGroups != null)
                {
                    IsBusy = true;
                    // The search text is lower-cased and written back, so the box shows the
                    // lowered form.
                    SearchText = SearchText.ToLower();
                    // Setting Groups to null also clears _rawGroups, so the source is kept in a
                    // local and put back before the filter reads it.
                    var rawGroups = _rawGroups;
                    Groups = null;
                    _rawGroups = rawGroups;
                    // A row matches when the text occurs, ignoring case, in the member name, the
                    // owner title or the role definition text. For example "own" matches a member
                    // named "Site Owners". The filter runs on a pool thread and only the result is
                    // assigned back.
                    Groups = await Task.Run(() => new BindableCollection<SecurityGroup>(_rawGroups.Where(x => x.PermissionInfo.Member.Name.ToLower().Contains(SearchText, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(x.OwnerTitle) && x.OwnerTitle.Contains(SearchText, StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrEmpty(x.PermissionInfo.RoleDefs) && x.PermissionInfo.RoleDefs.Contains(SearchText, StringComparison.OrdinalIgnoreCase))).ToList()));
                    HasItems = Groups.Count > 0;
                    CanShowSelectAll = HasItems && HasUniquePermission;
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

        #region Select & customize group methods
        /// <summary>
        /// Pushes the select-all box state to every displayed row. The guard flag keeps
        /// GroupSelected from recounting for each row, so the count and buttons are set once
        /// afterwards.
        /// </summary>
        public void SelectAllGroups()
        {
            _isGroupBySelectAllChecked = true;
            foreach (var item in Groups)
            {
                item.IsSelected = IsSelectAllChecked;
                item.IsSelectAllChecked = IsSelectAllChecked;
            }
            // Counts only the displayed rows, so after a search this is the number of matching
            // rows selected.
            SelectedGroupsCount = Groups.Count(s => s.IsSelected);
            EnableContextLvlFeatures(IsSelectAllChecked);
            _isGroupBySelectAllChecked = false;
        }
        /// <summary>
        /// Handles the checkbox on a grouping header: every row in that CollectionViewGroup takes
        /// the box's checked state. It does nothing while a bulk change is running or when
        /// permissions are inherited.
        /// </summary>
        public void SelectGroupLevelPermissions(CheckBox obj, object source)
        {
            if (!_isGroupBySelectAllChecked && HasUniquePermission)
            {
                _isGroupBySelectAllChecked = true;
                bool isChecked = false;
                var checkboxGroup = source as System.Windows.Data.CollectionViewGroup;
                foreach (var item in checkboxGroup.Items)
                {
                    var group = item as SecurityGroup;
                    group.IsSelected = obj.IsChecked.Value;
                    isChecked = group.IsSelected;
                }
                _isGroupBySelectAllChecked = false;
                // Passing null is enough, since GroupSelected recomputes from all rows and ignores
                // its argument.
                GroupSelected(null);
            }
        }
        /// <summary>
        /// Null or empty gives null, which the security manager calls receive for web-level
        /// queries; anything else goes through ParseGuid.
        /// </summary>
        public Guid? GetListId(string listId)
        {
            return string.IsNullOrEmpty(listId) ? null : (Guid?)listId.ParseGuid();
        }
        /// <summary>
        /// Recomputes the select-all box, the context buttons and the selected count from the whole
        /// displayed list, and collapses every row.
        /// </summary>
        public void GroupSelected(SecurityGroup securityGroup)
        {
            if (!_isGroupBySelectAllChecked)
            {
                bool isGroupSelected = false;
                // Checked only when no row is unselected; an empty list also gives true, because
                // Any finds nothing.
                IsSelectAllChecked = !Groups.Any(p => !p.IsSelected);
                foreach (var item in Groups)
                {
                    item.IsExpanded = false;
                    if (item.IsSelected)
                        isGroupSelected = true;
                }
                EnableContextLvlFeatures(isGroupSelected);

                SelectedGroupsCount = Groups.Count(s => s.IsSelected);
            }
        }
        /// <summary>
        /// With a selection, remove is enabled and the inherit buttons are disabled. With none,
        /// remove is disabled and inherit is enabled unless the inheritance state is null (the root
        /// site).
        /// </summary>
        private void EnableContextLvlFeatures(bool canEnable)
        {
            CanRemovePermissions = canEnable;
            CanEnableInheritBtn = !canEnable ? (SelectedSite.HasUniquePermission != null ? true : false) : !canEnable;
        }
        #endregion

        #region Users methods
        /// <summary>
        /// Loads members only for SharePoint group rows that are not expanded yet; other principal
        /// types and already expanded rows are left unchanged.
        /// </summary>
        public async void GetUsers(SecurityGroup selectedGroup)
        {
            if (selectedGroup.IsExpanded)
                return;
            if (selectedGroup.PermissionInfo.Member.PrincipalType == PrincipalType.SharePointGroup)
            {
                string exceptionMsg = string.Empty;
                try
                {
                    using (MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        selectedGroup.Message = "Please wait while fetching users...";
                        InitializeCancellationToken();
                        // One call refreshes the current user's view, edit and manage rights on
                        // the group and returns its users.
                        var group = await GetCurrentUserPermissionsOnGroupAndUsers(selectedGroup);
                        if (group.CanCurrentUserViewMembership)
                        {
                            var grpUsers = group.Users;
                            // Each user is wrapped with a back reference to its group; the full
                            // sorted list goes in rawUsers for later paging and search.
                            selectedGroup.rawUsers = new List<SecurityUser>(grpUsers.OrderBy(s => s.Name).Select(s => new SecurityUser(s, selectedGroup)));
                            selectedGroup.HasMoreUsers = selectedGroup.rawUsers.Count > 10;
                            // Only the first 10 users are shown. For example 23 members show 10
                            // with HasMoreUsers true, while exactly 10 show all with HasMoreUsers
                            // false.
                            selectedGroup.Users = new BindableCollection<SecurityUser>(selectedGroup.rawUsers.Take(10));
                            selectedGroup.CanRemove = false;
                            selectedGroup.CanEditPermissions = selectedGroup.CanVisibleCB && HasUniquePermission;
                            // listId here is the field behind ListId, so the wording says "site"
                            // for a web pane and "list/library" otherwise.
                            selectedGroup.EditPrmsnTooltip = selectedGroup.CanEditPermissions ? "Edit permissions for the selected groups" : string.Format("This {0} site is using the same permissions as its parent site. To manage permissions directly for this {0}, use break permissions option", (listId == null ? "site" : "list/library"));
                            // Editing the member list is allowed only when the current user may
                            // edit the group's membership.
                            selectedGroup.CanEnableUsersLstView = group.CanCurrentUserEditMembership;
                            selectedGroup.SetBtnTooltips(ListId);
                        }
                        else
                        {
                            // Without view rights, Users is set to null so the finally block shows
                            // this message instead of "No users found".
                            exceptionMsg = "Access Denied, You do not have permission to view the membership of the group";
                            selectedGroup.Users = null;
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    OperationCancelled();
                    NotifyOperationCancelledMsg();
                    ShowNotification();
                    MigrationConfig.Logger.LogException(ex, "");
                }
                catch (Exception ex)
                {
                    MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
                    exceptionMsg = ex.GetExceptionMessage();
                }
                finally
                {
                    // An empty but non-null list shows "No users found"; otherwise the collected
                    // message appears, which is empty after success.
                    selectedGroup.Message = selectedGroup.Users != null && !selectedGroup.Users.Any() ? "No users found" : exceptionMsg;
                }
            }
        }

        /// <summary>
        /// Replaces the row's member with the freshly returned group, so later calls and casts work
        /// on the updated SMGroup, and copies its three current-user rights onto the row.
        /// </summary>
        private async Task<SMGroup> GetCurrentUserPermissionsOnGroupAndUsers(SecurityGroup selectedGroup)
        {
            using (ISecurityManager secuMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
            {
                var group = await secuMgr.GetCurrentUserPermissionsOnGroupAndUsers(Connection, SelectedSite.SiteUrl, (SMGroup)selectedGroup.PermissionInfo.Member);
                selectedGroup.PermissionInfo.Member = group;
                selectedGroup.CanEnableAddPermission = group.CanCurrentUserEditMembership;
                selectedGroup.CanEnableGrpSettings = group.CanCurrentUserManageGroup;
                selectedGroup.CanEnableViewPermission = group.CanCurrentUserViewMembership;
                return group;
            }
        }

        /// <summary>
        /// Same as the method above but calls GetCurrentUserPermissionsOnGroup; unlike GetUsers,
        /// its callers here don't read users from the result.
        /// </summary>
        private async Task<SMGroup> GetCurrentUserPermissionsOnGroup(SecurityGroup selectedGroup)
        {
            using (ISecurityManager secuMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
            {
                var group = await secuMgr.GetCurrentUserPermissionsOnGroup(Connection, SelectedSite.SiteUrl, (SMGroup)selectedGroup.PermissionInfo.Member);
                selectedGroup.PermissionInfo.Member = group;
                selectedGroup.CanEnableAddPermission = group.CanCurrentUserEditMembership;
                selectedGroup.CanEnableGrpSettings = group.CanCurrentUserManageGroup;
                selectedGroup.CanEnableViewPermission = group.CanCurrentUserViewMembership;
                return group;
            }
        }

        public async void RemoveUser(SecurityGroup selectedGroup)
        {
            // Proceeds only when the row has a loaded user list and at least one user in rawUsers
            // is selected; otherwise no dialog is shown.
            bool isConfirmed = selectedGroup.Users != null && selectedGroup.rawUsers.Count(s => s.IsSelected) > 0;

            if (isConfirmed)
                isConfirmed = await DialogManager.ShowModalPopup(
                    new ConfirmDialogViewModel(SKConstant.Confirm, string.Format("Are you sure you want to remove user(s) from group {0} ?", selectedGroup.PermissionInfo.Member.Name), 80),
                    this) == MetroDialogResult.Ok;
            if (isConfirmed)
            {
                string msg = string.Empty;
                try
                {
                    IsBusy = true;
                    using (ISecurityManager secuMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        InitializeCancellationToken();
                        // The report entry is opened before the deletion and completed in the
                        // finally block by UpdateReport, so failed or cancelled removals are
                        // reported too.
                        await CreateReport(SecurityActionType.RemoveUsersFromGroup, SecuritySessionType.CustomizePermissions);
                        // The selected users are removed on a pool thread; the method's boolean
                        // result decides between the success and error notices.
                        var isSuccess = await Task.Run(() => secuMgr.DeleteGroupUsers(Connection, _siteUrl, selectedGroup.rawUsers.Where(s => s.IsSelected).Select(s => s.User).ToList(), (SMGroup)selectedGroup.PermissionInfo.Member));
                        if (isSuccess)
                        {
                            NotifySuccess(string.Format(SMNotificationMessages.SuccessRemoveUserFromGroup, selectedGroup.PermissionInfo.Member.Name), "Remove User(s)",new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                            // After a successful delete, rights are re-read and the removed users
                            // are dropped from the local list, so the group is not fetched again.
                            msg = await CheckCurrentUserPermissionsOnGroup(selectedGroup);
                        }
                        else
                            NotifyError(null, string.Format(SMNotificationMessages.ErrorRemoveUserFromGroup, selectedGroup.PermissionInfo.Member.Name), "Remove User(s)",new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                        selectedGroup.SetBtnTooltips(ListId);
                    }
                }
                catch (OperationCanceledException ex)
                {
                    OperationCancelled();
                    NotifyOperationCancelledMsg();
                    MigrationConfig.Logger.LogException(ex, "");
                }
                catch (Exception)
                {
                    NotifyError(null, string.Format("While removing user(s) from the group '{0}' error occured.", selectedGroup.PermissionInfo.Member.Name), "Remove User(s)",new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                }
                finally
                {
                    await UpdateReport();
                    ShowNotification();
                    // The user message is set only for SharePoint group rows, using the same
                    // empty-list rule as GetUsers.
                    if (selectedGroup.PermissionInfo.Member.PrincipalType == PrincipalType.SharePointGroup)
                        selectedGroup.Message = selectedGroup.Users != null && !selectedGroup.Users.Any() ? "No users found" : msg;
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Returns an empty string on success and otherwise a message for display; exceptions are
        /// caught and turned into that message, never rethrown.
        /// </summary>
        private async Task<string> CheckCurrentUserPermissionsOnGroup(SecurityGroup selectedGroup)
        {
            string msg = string.Empty;

            try
            {
                SMGroup group = await GetCurrentUserPermissionsOnGroup(selectedGroup);
                if (group.CanCurrentUserViewMembership)
                {
                    // Keeps only the unselected users, which removes those just deleted, and then
                    // re-applies the 10-row page.
                    selectedGroup.rawUsers = new List<SecurityUser>(selectedGroup.rawUsers.Where(s => !s.IsSelected));
                    selectedGroup.HasMoreUsers = selectedGroup.rawUsers.Count > 10;
                    selectedGroup.Users = new BindableCollection<SecurityUser>(selectedGroup.rawUsers.Take(10));
                    selectedGroup.CanRemove = false;
                    // CanRemove was just set false, so this amounts to HasUniquePermission.
                    selectedGroup.CanEditPermissions = !selectedGroup.CanRemove && HasUniquePermission;
                    selectedGroup.CanEnableUsersLstView = group.CanCurrentUserEditMembership;
                }
                else
                {
                    msg = "Access Denied, You do not have permission to view the membership of the group";
                    selectedGroup.Users = null;
                    selectedGroup.CanRemove = false;
                }
            }
            catch (Exception ex)
            {
                msg = string.Format("Unable to retrieve current user permissions on group {0}. Error Details :{1}", selectedGroup.GroupName, ex.GetExceptionMessage());
            }
            return msg;

        }
        /// <summary>
        /// These four actions publish a PermissionsMessage synchronously through OpenView, so
        /// IsBusy is only set while the message is delivered.
        /// </summary>
        public void EditPermissions(SecurityGroup selectedGroup)
        {
            IsBusy = true;
            OpenView(selectedGroup, PermissionAction.EditPermission, Connection, _siteUrl);
            IsBusy = false;
        }
        public void ViewPermissions(SecurityGroup selectedGroup)
        {
            IsBusy = true;
            OpenView(selectedGroup, PermissionAction.ViewPermission, Connection, _siteUrl);
            IsBusy = false;
        }
        public void SetGroupSettings(SecurityGroup selectedGroup)
        {
            IsBusy = true;
            OpenView(selectedGroup, PermissionAction.GroupSettings, Connection, _siteUrl);
            IsBusy = false;
        }
        public void AddUser(SecurityGroup selectedGroup)
        {
            IsBusy = true;
            OpenView(selectedGroup, PermissionAction.AddUser, Connection, _siteUrl);
            IsBusy = false;
        }
        /// <summary>
        /// Only opens the group's user search box; filtering waits for Enter in SearchUsersData.
        /// </summary>
        public virtual void SearchUsers(SecurityGroup grp)
        {
            grp.IsSearchEnabled = true;
            grp.UserSearchText = null;
        }

        /// <summary>
        /// After the one-second delay the group's first 10 unfiltered users are restored and its
        /// flags are recomputed from the full list.
        /// </summary>
        public async void CloseUsersSearch(SecurityGroup grp)
        {
            grp.IsSearchEnabled = false;
            IsBusy = true;
            grp.UserSearchText = string.Empty;
            await Task.Delay(1000);
            grp.Users = new BindableCollection<SecurityUser>(grp.rawUsers.Take(10));
            grp.HasItems = grp.Users != null && grp.Users.Count > 0;
            grp.HasMoreUsers = grp.rawUsers.Count > 10;
            IsBusy = false;
        }
        /// <summary>
        /// Filters by user name, ignoring case, against the lower-cased text, on Enter with
        /// non-blank input. HasMoreUsers comes from the full match count before the result is cut
        /// to 10. For example 14 matches set HasMoreUsers and show 10.
        /// </summary>
        public async void SearchUsersData(SecurityGroup grp, KeyEventArgs e, string search)
        {
            try
            {
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(search))
                {
                    IsBusy = true;
                    grp.UserSearchText = search.ToLower();
                    grp.Users = null;
                    grp.Users = await Task.Run(() => new BindableCollection<SecurityUser>(grp.rawUsers.Where(x => x.User.Name.ToLower().Contains(grp.UserSearchText, StringComparison.OrdinalIgnoreCase)).ToList()));
                    grp.HasMoreUsers = grp.Users.Count > 10;
                    grp.Users = new BindableCollection<SecurityUser>(grp.Users.Take(10));
                    grp.HasItems = grp.Users.Count > 0;
                    grp.Message = grp.HasItems ? "" : "No users found";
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
        /// <summary>
        /// Toggles paging. When the button reads "ViewMore" every user (or every search match) is
        /// shown; otherwise only the first 10. The button text then follows from the count shown:
        /// 23 users go to 23 shown and "ViewLess", the next click back to 10 and "ViewMore".
        /// </summary>
        public void ViewMoreUsers(SecurityGroup group)
        {
            IsBusy = true;
            // This checks the group's own search flag and that a user search text has been entered.
            if (group.IsSearchEnabled && !string.IsNullOrEmpty(group.UserSearchText))
            {
                group.Users = new BindableCollection<SecurityUser>(group.ViewMoreBtnName == "ViewMore" ? group.rawUsers.Where(x => x.User.Name.ToLower().Contains(group.UserSearchText, StringComparison.OrdinalIgnoreCase)) : group.rawUsers.Where(x => x.User.Name.ToLower().Contains(group.UserSearchText, StringComparison.OrdinalIgnoreCase)).Take(10));
            }
            else
            {
                group.Users = new BindableCollection<SecurityUser>(group.ViewMoreBtnName == "ViewMore" ? group.rawUsers : group.rawUsers.Take(10));
            }
            // With 10 or fewer users the text stays "ViewMore", because showing all of them never
            // exceeds 10.
            group.ViewMoreBtnName = group.Users.Count > 10 ? "ViewLess" : "ViewMore";
            IsBusy = false;
        }
        #endregion

        #region Menu-Toggle Buttons Method
        /// <summary>
        /// When a group row's menu opens on a collapsed row, the current user's rights are re-read
        /// so the menu items and tooltips reflect them; errors are only logged.
        /// </summary>
        public async void MenuToggleBtnClicked(SecurityGroup selectedGroup)
        {
            try
            {
                IsBusy = true;
                if (selectedGroup.IsGroup && !selectedGroup.IsExpanded)
                {
                    await GetCurrentUserPermissionsOnGroup(selectedGroup);
                    selectedGroup.SetBtnTooltips(ListId);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region Publish Methods
        /// <summary>
        /// Builds the message every per-row and selection action uses. The row's menu toggle is
        /// unchecked first, and ViewModelId is set to ParentId, so the receiver is addressed by the
        /// parent's id rather than this screen's.
        /// </summary>
        private void OpenView(SecurityGroup selectedGroup, PermissionAction action, Connection connection, string siteUrl, List<SecurityGroup> groups = null)
        {
            if (selectedGroup != null)
                selectedGroup.IsMenuButtonChecked = false;

            var message = new PermissionsMessage()
            {
                PermissionAction = action,
                SecurityGroup = selectedGroup,
                Connection = connection,
                SiteUrl = siteUrl,
                ViewModelId = ParentId,
                ListId = ListId,
                SecurityGroups = groups
            };
            EventAggregator.PublishOnCurrentThread(message);
        }
        public void EditWebPermissions()
        {
            // Passes no single row but every selected displayed row, so only rows matching an
            // active search are included.
            OpenView(null, PermissionAction.EditPermission, Connection, _siteUrl, Groups.Where(grp => grp.IsSelected).ToList());
        }
        public void SetInheritPermissions()
        {
            // Fire-and-forget: the receiver performs the inheritance change and presumably
            // triggers a reload via GroupPermissionsUpdatedMessage.
            EventAggregator.PublishOnUIThread(new WebPermissionOperationsMessage(WebPermissionOperations.InheritPermissions, ParentId) { ListId = ListId });
        }
        public void RemoveUserPermissions()
        {
            try
            {
                var message = new WebPermissionOperationsMessage(WebPermissionOperations.RemovePermissions, ParentId);
                // Only displayed rows are considered, so hidden rows selected before a search are
                // not sent.
                message.SecurityGroups = Groups.Where(grp => grp.IsSelected).ToList();
                message.ListId = ListId;
                EventAggregator.PublishOnUIThread(message);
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
        /// <summary>Opens Grant Permissions on the pane's site or list.</summary>
        public void GrantPermissions()
        {
            // Published on the UI thread and tagged with ParentId and ListId, like the other web
            // permission operations.
            EventAggregator.PublishOnUIThread(new WebPermissionOperationsMessage(WebPermissionOperations.GrantPermissions, ParentId) { ListId = ListId });
        }
        public void CheckPermissions(bool canGrantPermissions)
        {
            // The flag picks the variant: true sends CheckPermissionsGrant, false sends
            // CheckPermissions.
            EventAggregator.PublishOnUIThread(new WebPermissionOperationsMessage(canGrantPermissions ? WebPermissionOperations.CheckPermissionsGrant : WebPermissionOperations.CheckPermissions, ParentId) { ListId = ListId });
        }
        /// <summary>
        /// With unique permissions this requests InheritanceCheck; while inheriting it requests
        /// BreakWithPermissions.
        /// </summary>
        public void InheritanceCheck()
        {
            if (HasUniquePermission)
            {
                EventAggregator.PublishOnUIThread(new WebPermissionOperationsMessage(WebPermissionOperations.InheritanceCheck, ParentId) { ListId = ListId });
            }
            else
            {
                EventAggregator.PublishOnUIThread(new WebPermissionOperationsMessage(WebPermissionOperations.BreakWithPermissions, ParentId) { ListId = ListId });
            }
        }
        /// <summary>
        /// Kept separate so the view can bind another action, but it behaves the same as
        /// EditPermissions.
        /// </summary>
        public void EditOtherPermissions(SecurityGroup selectedGroup)
        {
            EditPermissions(selectedGroup);
        }
        #endregion        
        #endregion

        #region Handlers
        /// <summary>
        /// Compares the message with this instance's own ViewModelId, not ParentId, so only the
        /// matching screen reloads, for the list id the message carries.
        /// </summary>
        public async void Handle(GroupPermissionsUpdatedMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                IsBusy = true;
                await GetGroups(message.ListId);
                // The null-conditional keeps this safe when Groups is null; after a reload every
                // row starts unselected, so this usually stores 0, which the getter shows as null.
                SelectedGroupsCount = Groups?.Count(s => s.IsSelected);
                IsBusy = false;
            }
        }
        #endregion
    }
}
