/*
 * Reads the role assignments in force on the resources checked in a site tree, shows them in three
 * filtered grids and acts on the ticked rows. The view model has no frame of its own: busy state,
 * notifications, reports and child dialogs all go through the SecurityManagerDialogBase host. Each
 * edit, removal, copy, move or user-removal action returns early when the host is null.
 * CheckPermissionsAsync fetches rows into _allRows, and ShowRows projects them into the grids, so
 * the inheritance toggle only refilters while the list-level toggle fetches again. Each action
 * that gets past its dialog and goes on to the change ends by calling CheckPermissionsAsync, so
 * the grids show the server's state afterwards.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserActionsDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.QACheckPermissionDialog
{
    /// <summary>
    /// The permissions in force on the sites (and, at list level, the lists) checked in a site tree,
    /// shown inside a dialog (the host): every user and group with its levels, the rows held through
    /// groups, and those of Microsoft 365 groups. For external users (isExternalUserPermissions) only
    /// the guests' permissions are listed. The selected rows can be edited, removed, or their users
    /// copied, moved or removed between groups.
    /// </summary>
    public class QACheckPermissionDialogViewModel : Screen, IHandle<SiteChangedMessage>
    {
        /// <summary>Login names of Microsoft 365 groups carry this claim provider.</summary>
        private const string O365GroupClaim = "federateddirectoryclaimprovider";

        private readonly IMigrationBaseFactory _migrationBaseFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly Connection _connection;
        /// <summary>
        /// May be null: actions then return without doing anything, and failures during a check are
        /// not shown.
        /// </summary>
        private readonly SecurityManagerDialogBase _host;
        /// <summary>
        /// When true, GetAssignments reads only the guests' permissions, and the user dialogs are
        /// opened as ExternalUserPermissions.
        /// </summary>
        private readonly bool _isExternalUserPermissions;
        /// <summary>
        /// The construction-time level, handed unchanged to the edit dialog; the toggle below
        /// starts from the same value but can change.
        /// </summary>
        private readonly bool _isListLevel;
        /// <summary>
        /// The unfiltered rows of the last successful check, kept so the inheritance toggle can
        /// refilter without another server call.
        /// </summary>
        private List<RoleAssignment> _allRows = new List<RoleAssignment>();
        private SiteTreeViewModel siteTreeViewModel;
        private BindableCollection<RoleAssignment> roleAssignments = new BindableCollection<RoleAssignment>();
        private BindableCollection<RoleAssignment> usersDataGrid = new BindableCollection<RoleAssignment>();
        private BindableCollection<RoleAssignment> onlineGroupsDataGrid = new BindableCollection<RoleAssignment>();
        /// <summary>
        /// Assigned directly in the constructor, so the ListLibraryLevel setter, which starts a
        /// check, does not run during construction.
        /// </summary>
        private bool listLibraryLevel;
        private bool showInheritCbBx = true;
        private bool isTreeCollapsed;

        public QACheckPermissionDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection,
            Guid parentVMId, SiteTreeViewModel siteTreeViewModel, bool isListLvl, SecurityManagerDialogBase host, bool isExternalUserPermissions = false)
        {
            _migrationBaseFactory = migrationBaseFactory;
            _eventAggregator = eventAggregator;
            _connection = connection;
            _host = host;
            _isExternalUserPermissions = isExternalUserPermissions;
            _isListLevel = isListLvl;
            ParentViewModelId = parentVMId;
            SiteTreeViewModel = siteTreeViewModel;
            listLibraryLevel = isListLvl;
            // A title already set on the host is kept; only a null title gets the default for the
            // mode.
            if (host != null)
                host.PopupTitle = host.PopupTitle ?? (isExternalUserPermissions ? Constant.ExternalUserPermissions : "Check Permissions");
            // Needed for Handle to receive SiteChangedMessage; without it, checking sites in the
            // tree would not trigger a read.
            _eventAggregator.Subscribe(this);
        }

        public Guid ParentViewModelId { get; }

        public SiteTreeViewModel SiteTreeViewModel
        {
            get { return siteTreeViewModel; }
            set { siteTreeViewModel = value; NotifyOfPropertyChange(() => SiteTreeViewModel); }
        }

        /// <summary>Every row (RoleAssignmentType.UserAndGroups).</summary>
        public BindableCollection<RoleAssignment> RoleAssignments
        {
            get { return roleAssignments; }
            set { roleAssignments = value; NotifyOfPropertyChange(() => RoleAssignments); }
        }

        /// <summary>The rows of SharePoint groups, or held through one (RoleAssignmentType.Groups).</summary>
        public BindableCollection<RoleAssignment> UsersDataGrid
        {
            get { return usersDataGrid; }
            set { usersDataGrid = value; NotifyOfPropertyChange(() => UsersDataGrid); }
        }

        /// <summary>The rows of Microsoft 365 groups (RoleAssignmentType.O365Groups).</summary>
        public BindableCollection<RoleAssignment> OnlineGroupsDataGrid
        {
            get { return onlineGroupsDataGrid; }
            set { onlineGroupsDataGrid = value; NotifyOfPropertyChange(() => OnlineGroupsDataGrid); }
        }

        /// <summary>Also lists the permissions of the checked sites' lists and libraries.</summary>
        public bool ListLibraryLevel
        {
            get { return listLibraryLevel; }
            set
            {
                listLibraryLevel = value;
                NotifyOfPropertyChange(() => ListLibraryLevel);
                // List rows are fetched only while this is on, so a change needs a new read, not
                // just a refilter.
                CheckPermissionsOnSelection();
            }
        }

        /// <summary>Off: only the rows of objects that hold their own permissions.</summary>
        public bool ShowInheritCbBx
        {
            get { return showInheritCbBx; }
            set
            {
                showInheritCbBx = value;
                NotifyOfPropertyChange(() => ShowInheritCbBx);
                // Works on _allRows already in memory; no server call.
                ShowRows();
            }
        }

        public bool IsTreeCollapsed
        {
            get { return isTreeCollapsed; }
            set { isTreeCollapsed = value; NotifyOfPropertyChange(() => IsTreeCollapsed); }
        }

        /// <summary>A change of the checked sites in this view's tree checks them again.</summary>
        public void Handle(SiteChangedMessage message)
        {
            // The id is compared with the tree's ViewModelId, not with this view model's own, and
            // messages from other trees are ignored.
            if (SiteTreeViewModel == null || message.ViewModelId != SiteTreeViewModel.ViewModelId)
                return;
            CheckPermissionsOnSelection();
        }

        /// <summary>
        /// Lets the property setters and Handle start a check without awaiting it.
        /// </summary>
        private async void CheckPermissionsOnSelection()
        {
            await CheckPermissionsAsync();
        }

        /// <summary>Folds the site tree away or back.</summary>
        public void LeftBtn()
        {
            IsTreeCollapsed = !IsTreeCollapsed;
        }

        /// <summary>Reads the permissions of the sites (and lists) checked in the tree.</summary>
        public async Task CheckPermissionsAsync()
        {
            // With no tree or nothing checked the list is empty, so the check stores no rows and
            // all three grids are cleared.
            var resources = SiteTreeViewModel?.GetSelectedResources() ?? new List<Resource>();
            SetBusy(true);
            try
            {
                var rows = new List<SKMRoleAssignment>();
                // One security manager serves every resource in turn and is disposed after the
                // loop.
                using (ISecurityManager securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    foreach (var resource in resources)
                        rows.AddRange(await GetAssignments(securityManager, resource));
                }
                // Replaced only after every resource was read, so an exception leaves the previous
                // rows and grids in place.
                _allRows = rows.Select(r => new RoleAssignment { SKMRoleAssignment = r }).ToList();
                ShowRows();
            }
            catch (Exception ex)
            {
                // Shown through the host only; with no host the failure goes unreported.
                _host?.NotifyError(ex, ex.Message, _host.PopupTitle);
                _host?.ShowNotification();
            }
            finally
            {
                SetBusy(false);
            }
        }

        private async Task<List<SKMRoleAssignment>> GetAssignments(ISecurityManager securityManager, Resource resource)
        {
            var result = new List<SKMRoleAssignment>();
            // Lists and libraries are read with their own list id instead of at site level.
            bool isList = resource.NodeType == SharePointSiteObject.List || resource.NodeType == SharePointSiteObject.Library;
            if (_isExternalUserPermissions)
            {
                // The guests of the site, and what each may do there (directly or through groups).
                var guests = await securityManager.GetExternalUsers(_connection, resource.SiteUrl);
                if (guests.Count > 0)
                    result.AddRange(await securityManager.StartCheckPermissions(_connection, guests.Cast<SMPrincipal>().ToList(), resource));
                return result;
            }
            // A list node whose ID does not parse as a GUID falls through to the site-level read
            // below.
            if (isList && Guid.TryParse(resource.ID, out Guid listId))
                return await securityManager.GetRoleAssignments(_connection, resource.SiteUrl, listId);
            // A null list id reads the site's own assignments.
            result.AddRange(await securityManager.GetRoleAssignments(_connection, resource.SiteUrl, null));
            if (ListLibraryLevel)
            {
                // Each list's rows are appended after the site's, so a site with two lists costs
                // three reads.
                foreach (var list in await securityManager.GetLists(_connection, resource.SiteUrl))
                    result.AddRange(await securityManager.GetRoleAssignments(_connection, resource.SiteUrl, list.Id));
            }
            return result;
        }

        /// <summary>Fills the three grids from the rows read, leaving out inherited ones unless shown.</summary>
        private void ShowRows()
        {
            // With the toggle on every row passes; with it off only rows whose object breaks
            // inheritance remain, e.g. ten rows of which three have unique assignments leave
            // three.
            var rows = _allRows.Where(r => ShowInheritCbBx || r.SKMRoleAssignment.HasUniqueRoleAssignments).ToList();
            // The same row objects can sit in more than one grid; this grid takes all rows that
            // passed the filter.
            RoleAssignments = new BindableCollection<RoleAssignment>(Rows(rows, RoleAssignmentType.UserAndGroups));
            UsersDataGrid = new BindableCollection<RoleAssignment>(Rows(rows, RoleAssignmentType.Groups));
            OnlineGroupsDataGrid = new BindableCollection<RoleAssignment>(Rows(rows, RoleAssignmentType.O365Groups));
        }

        private static IEnumerable<RoleAssignment> Rows(IEnumerable<RoleAssignment> rows, RoleAssignmentType type)
        {
            switch (type)
            {
                case RoleAssignmentType.Groups:
                    // A row counts if its member is a group or if it is held through one
                    // (GroupUser set).
                    return rows.Where(r => r.SKMRoleAssignment.Member is SMGroup || r.SKMRoleAssignment.GroupUser != null);
                case RoleAssignmentType.O365Groups:
                    // A case-insensitive substring test; a null member or login name makes the
                    // lifted comparison false, so such rows are left out.
                    return rows.Where(r => r.SKMRoleAssignment.Member?.LoginName?.IndexOf(O365GroupClaim, StringComparison.OrdinalIgnoreCase) >= 0);
                default:
                    return rows;
            }
        }

        /// <summary>The ticked rows of the three grids (a row stands once).</summary>
        private List<RoleAssignment> SelectedRows()
        {
            // A row ticked in two grids is the same object, so Distinct keeps it once.
            return RoleAssignments.Concat(UsersDataGrid).Concat(OnlineGroupsDataGrid).Where(r => r.IsSelected).Distinct().ToList();
        }

        private List<RoleAssignment> SelectedRowsOrTell(string title)
        {
            var rows = SelectedRows();
            if (rows.Count == 0)
            {
                // Callers test the count; this only tells the user why nothing happened.
                _host?.NotifyInformation("Select the permissions to act on.", title);
                _host?.ShowNotification();
            }
            return rows;
        }

        /// <summary>Changes the levels the selected rows' users and groups hold.</summary>
        public async void EditPermissions()
        {
            var rows = SelectedRowsOrTell(Constant.EditPermissions);
            if (rows.Count == 0 || _host == null)
                return;
            // Rows without a member are dropped; the title joins distinct names, e.g. rows for
            // Owners, Owners and Visitors give "Owners, Visitors".
            var assignments = rows.Select(r => r.SKMRoleAssignment).Where(a => a.Member != null).ToList();
            var dialog = new GroupSettingsDialog.GroupSettingsDialogViewModel(_migrationBaseFactory, _eventAggregator, assignments, _connection, ParentViewModelId,
                CreateGroupVMFrom.GroupSettings, SiteTreeViewModel?.SelectedResourceNodes, _isListLevel)
            {
                PopupTitle = string.Format(Constant.EditPermissionsTitle, string.Join(", ", assignments.Select(a => a.Member.Name).Distinct())),
                DialogManager = _host.DialogManager
            };
            // Set on the inner create-group view before the permissions are loaded and the dialog
            // is shown.
            dialog.CreateGroupViewModel.IsPermissionsOnly = true;
            await dialog.GetPermissions();
            // The check is repeated only when the dialog ends with Ok.
            if (await Show(dialog))
                await CheckPermissionsAsync();
        }

        /// <summary>
        /// Takes the selected rows' permissions away: on the objects only (each site's assignments),
        /// or on the objects and their contents (every level of those principals on the sites and the sites below).
        /// </summary>
        public async void StartRemovePermissions()
        {
            var rows = SelectedRowsOrTell("Remove Permissions");
            if (rows.Count == 0 || _host == null)
                return;
            // The choice dialog decides the scope through IsPermissionSelectedOnly; cancelling it
            // ends the action before any report is created.
            var choice = new RemoveCheckPermissionsDialog.RemoveCheckPermissionsDialogViewModel(rows) { DialogManager = _host.DialogManager, PopupTitle = "Remove Permissions" };
            if (!await Show(choice))
                return;
            string title = "Remove Permissions";
            SetBusy(true);
            try
            {
                await _host.CreateReport(SecurityActionType.RemovePermissions, SecuritySessionType.CustomizePermissions);
                bool done = true;
                using (ISecurityManager securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // One call per site URL, e.g. rows from two sites lead to two removal calls.
                    foreach (var site in rows.Select(r => r.SKMRoleAssignment).GroupBy(a => a.SiteUrl))
                    {
                        if (choice.IsPermissionSelectedOnly)
                            done &= await securityManager.RemoveRoleAssignments(_connection, site.Key, site.ToList(), true);
                        else
                            done &= await securityManager.RemovePermissions(_connection, new List<SMResource> { new SMResource { Url = site.Key, SiteUrl = site.Key } },
                                site.Select(a => a.Member).Where(m => m != null).ToList(), null, true, new SMOptions { CanIncludeSubSites = true });
                    }
                }
                // One summary covers all sites; a single failed site turns it into the error
                // message.
                if (done)
                    _host.NotifySuccess("The selected permissions were removed.", title);
                else
                    _host.NotifyError(null, "Some of the selected permissions could not be removed.", title);
                await _host.UpdateReport();
            }
            catch (Exception ex)
            {
                _host.NotifyError(ex, ex.Message, title);
            }
            finally
            {
                SetBusy(false);
                _host.ShowNotification();
            }
            // Re-read after the notification so the grids show what is left.
            await CheckPermissionsAsync();
        }

        /// <summary>Adds the selected rows' users to the groups picked.</summary>
        public async void CopyUserAsync()
        {
            await UserAction("Copy User(s)", "COPY", copy: true, removeFromCurrent: false);
        }

        /// <summary>Adds the selected rows' users to the groups picked and takes them out of the groups they hold the rows through.</summary>
        public async void MoveUserAsync()
        {
            await UserAction("Move User(s)", "MOVE", copy: true, removeFromCurrent: true);
        }

        /// <summary>Takes the selected rows' users out of the groups picked.</summary>
        public async void RemoveUserAsync()
        {
            await UserAction("Remove User(s)", "REMOVE", copy: false, removeFromCurrent: false);
        }

        private async Task UserAction(string title, string buttonText, bool copy, bool removeFromCurrent)
        {
            var rows = SelectedRowsOrTell(title);
            // Keeps only user members, one per login name, so group rows add nothing; computed
            // before the guard and empty when nothing is ticked.
            var users = rows.Select(r => r.SKMRoleAssignment.Member).OfType<SMUser>().GroupBy(u => u.LoginName).Select(g => g.First()).ToList();
            if (rows.Count == 0 || _host == null)
                return;
            // Rows were ticked but none of them is a user, e.g. only group rows.
            if (users.Count == 0)
            {
                _host.NotifyInformation("Select rows of users, not of groups.", title);
                _host.ShowNotification();
                return;
            }
            // The distinct site URLs of the ticked rows; the first also serves groups picked
            // without a site collection URL.
            var siteCollectionUrls = rows.Select(r => r.SKMRoleAssignment.SiteUrl).Distinct().ToList();
            // canDeleteUsers is true only for the remove action.
            var dialog = new UserActionsDialogViewModel(_migrationBaseFactory, _eventAggregator, title, users.Cast<SMPrincipal>().ToList(), _connection, siteCollectionUrls,
                canDeleteUsers: !copy, openedFrom: _isExternalUserPermissions ? AddUsersOpenedFrom.ExternalUserPermissions : AddUsersOpenedFrom.CheckPermissions,
                pickerLabel: "Group(s)", buttonTxt: buttonText) { DialogManager = _host.DialogManager };
            if (!await Show(dialog))
                return;
            // The users still ticked in the dialog, possibly fewer than were offered.
            var chosenUsers = dialog.UserActionItems.Where(i => i.IsSelected).Select(i => i.SMPrincipal).OfType<SMUser>().ToList();
            var groups = dialog.PeoplePicker.SelectedItems.OfType<SMGroup>().ToList();
            // With rows from two sites, such groups get the URL of the first row's site.
            foreach (var group in groups.Where(g => string.IsNullOrEmpty(g.SiteCollectionUrl)))
                group.SiteCollectionUrl = siteCollectionUrls.FirstOrDefault();
            SetBusy(true);
            try
            {
                // The report type follows copy: AddMembers for copy and move, RemoveMembers for
                // remove.
                await _host.CreateReport(copy ? SecurityActionType.AddMembers : SecurityActionType.RemoveMembers, SecuritySessionType.CustomizePermissions);
                bool done;
                using (ISecurityManager securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    done = copy ? await securityManager.AddUsersToGroups(_connection, chosenUsers, groups)
                        : await securityManager.DeleteUsersFromGroups(_connection, chosenUsers, groups);
                    // Users leave their current groups only after the add succeeded and only for a
                    // move.
                    if (done && removeFromCurrent)
                    {
                        // A moved user leaves the groups through which the selected rows were held.
                        foreach (var row in rows.Where(r => r.SKMRoleAssignment.GroupUser is SMGroup && chosenUsers.Any(u => u.LoginName == r.SKMRoleAssignment.Member?.LoginName)))
                        {
                            var from = (SMGroup)row.SKMRoleAssignment.GroupUser;
                            // A source group that is also a target, matched by name, is skipped,
                            // so a move into the same group does not take the user out again.
                            if (groups.Any(g => g.Name == from.Name))
                                continue;
                            // Falls back to the row's site when the group has no site collection
                            // URL.
                            if (string.IsNullOrEmpty(from.SiteCollectionUrl))
                                from.SiteCollectionUrl = row.SKMRoleAssignment.SiteUrl;
                            // Only this row's user is taken out of its group, not the other chosen
                            // users.
                            done &= await securityManager.DeleteUsersFromGroups(_connection, chosenUsers.Where(u => u.LoginName == row.SKMRoleAssignment.Member.LoginName).ToList(), new List<SMGroup> { from });
                        }
                    }
                }
                // Reports the number of users the dialog returned, not the number of groups.
                if (done)
                    _host.NotifySuccess($"{title}: done for {chosenUsers.Count} user(s).", title);
                else
                    _host.NotifyError(null, $"{title}: some users could not be changed.", title);
                // Runs only when no exception occurred; the catch skips it.
                await _host.UpdateReport();
            }
            catch (Exception ex)
            {
                _host.NotifyError(ex, ex.Message, title);
            }
            finally
            {
                SetBusy(false);
                _host.ShowNotification();
            }
            // The grids are refreshed after the notification, whatever the outcome.
            await CheckPermissionsAsync();
        }

        /// <summary>Shows a dialog over the host; true when it ended with Ok.</summary>
        private async Task<bool> Show(WPF.App.Dialogs.DialogBase dialog)
        {
            // A null result counts as not Ok, the same as a cancel.
            var result = await _host.DialogManager.ShowModalPopup(dialog, _host);
            return result?.Result == MetroDialogResult.Ok;
        }

        private void SetBusy(bool isBusy)
        {
            // Without a host there is no busy flag to set, so this does nothing.
            if (_host != null)
                _host.IsBusy = isBusy;
        }
    }
}
